using System;

namespace ElvoZo.Versioning;

public readonly record struct VersionChangeFunctionRegistration
{
    public string TypeName { get; }
    public int FromVersion { get; }
    public int ToVersion { get; }
    public VersionChangeStepDirection StepDirection { get; }

    public VersionChangeFunctionRegistration(string typeName, int fromVersion, VersionChangeStepDirection stepDirection)
    {
        TypeName = typeName;
        FromVersion = fromVersion;
        StepDirection = stepDirection;
        // ToVersion is derived, never passed in: a step always moves by exactly one version, so
        // registering type "X" from 3 VersionUp yields ToVersion 4, and VersionDown yields 2.
        ToVersion = stepDirection is VersionChangeStepDirection.VersionUp ? fromVersion + 1 : fromVersion - 1;
    }

    /// <summary>
    /// ToVersion is left out of the hash because it follows from FromVersion and StepDirection, so
    /// hashing it would add nothing.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(TypeName, FromVersion, StepDirection);
}
