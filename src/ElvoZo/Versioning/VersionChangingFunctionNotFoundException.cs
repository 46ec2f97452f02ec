/*
 * Exception that carries a caller-supplied message together with the version step direction it
 * concerns, kept as a public readonly field.
 */
using System;

namespace ElvoZo.Versioning
{
    public class VersionChangingFunctionNotFoundException : Exception
    {
        public readonly VersionChangeStepDirection VersionChangeStepDirection;

        public VersionChangingFunctionNotFoundException(VersionChangeStepDirection versionChangeStepDirection, string? message)
            : base(message)
        {
            this.VersionChangeStepDirection = versionChangeStepDirection;
        }
    }
}
