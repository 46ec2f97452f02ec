/*
 * Chooses where results go; only ApplyInPlace runs updates not flagged for every mode.
 */
namespace ElvoZo.Versioning
{
	public enum VersionChangeApplyMode
	{
		ApplyInPlace,
		NoFileSystemWrites,
		ConvertingToSeparateDestination
	}
}
