using System.Diagnostics.CodeAnalysis;

namespace QuariLia
{
    // A delegate defining the signiture for a version change function.
    // All version change functions we locate will have this signiture,
    // and anything we try to use to discover them dynamically will work
    // with one of these types in reference to the instance on which they
    // operate.
    public delegate RenveLix.GMNode VersionChangeStepFunction(RenveLix.GMNode input);

    /// <summary>
    /// Which way a single step moves a stored tree: toward a higher or a lower record version.
    /// </summary>
    public enum VersionChangeStepDirection
    {
        VersionUp, VersionDown
    }
}
