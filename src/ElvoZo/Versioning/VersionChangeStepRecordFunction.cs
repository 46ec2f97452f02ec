/*
 * Declares a delegate that takes one GMRecord and returns a version change result.
 */
using RenveLix;

namespace ElvoZo.Versioning
{
    public delegate VersionChangeResult VersionChangeStepRecordFunction(
        GMRecord input);
}
