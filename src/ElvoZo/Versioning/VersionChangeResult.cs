/*
 * Pairs a converted record with an optional file system updater function; a bare GMRecord converts
 * implicitly to a result with no updater.
 */
using System.Diagnostics.CodeAnalysis;
using RenveLix;

namespace ElvoZo.Versioning;

public struct VersionChangeResult
{
    public readonly GMRecord UpdatedFile;
    public readonly VersionChangeFileSystemUpdaterFunction? FileSystemUpdater;
    public VersionChangeResult(GMRecord updatedFile, VersionChangeFileSystemUpdaterFunction? fileSystemUpdater)
    {
        UpdatedFile = updatedFile;
        FileSystemUpdater = fileSystemUpdater;
    }
    public static implicit operator VersionChangeResult(GMRecord updatedFileTree)
    {
        return new VersionChangeResult(updatedFileTree);
    }
    /// <summary>
    /// Backs the implicit conversion, so a step function can simply return its record.
    /// </summary>
    private VersionChangeResult(GMRecord updatedFile)
    {
        UpdatedFile = updatedFile;
        FileSystemUpdater = null;
    }
}
