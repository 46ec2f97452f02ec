/*
 * Declares up and down step directions and a delegate that turns a version change request into a
 * result.
 */
namespace ElvoZo.Versioning
{
    public enum VersionChangeStepDirection
    {
        VersionUp,
        VersionDown
    }
    public delegate VersionChangeResult VersionChangeStepFunction(
        VersionChangeRequest request);
}
