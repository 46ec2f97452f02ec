using RenveLix;

namespace ElvoZo.Versioning;

/// <summary>
/// Signature of a delegate for a function that is used to change a serialised object from one version to the next in a chain up or down.
/// </summary>
/// <param name="input">The json record to be changed in some way to account for version differences.</param>
/// <returns>A record of the changed input.</returns>
public delegate VersionChangeResult VersionChangeStepFunction(GMRecord input);
