/*
 * Holds one converted file's path, new image bytes and resource folder, plus the file system
 * updates gathered while converting it, and replays those updates against that folder.
 */
using ElvoZo.Versioning;
using System.Collections.Immutable;

namespace ElvoZo.Versioning.Converting
{
	public class ConvertedJsonFileInfo
	{
		public readonly string FilePath;
		public readonly byte[] FileImage;
		public readonly string ResourceFolderPath;
		public readonly ImmutableList<VersionChangeFileSystemUpdate> FileSystemChanges;

		public ConvertedJsonFileInfo(
			string filePath,
			byte[] fileImage,
			string resourceFolderPath,
			ImmutableList<VersionChangeFileSystemUpdate> fileSystemChanges)
		{
			FilePath = filePath;
			FileImage = fileImage;
			ResourceFolderPath = resourceFolderPath;
			FileSystemChanges = fileSystemChanges;
		}

		public void ApplyFileSystemChanges(
			VersionChangeApplyMode applyMode)
		{
			// Updates run in list order, each given the same folder; each checks the apply mode
			// itself, so only ApplyInPlace runs updates not flagged for all modes.
			foreach (var change in this.FileSystemChanges)
			{
				change.ApplyIfPermitted(
					this.ResourceFolderPath,
					applyMode);
			}
		}
	}
}
