/*
 * Collects the converted files of one scan with the count of files scanned, sorted by path, and
 * applies each file's file system updates in that order.
 */
using ElvoZo.Versioning;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace ElvoZo.Versioning.Converting
{
	public class ConvertedResourceFiles
	{
		public readonly int TotalFilesScanned;
		public readonly ImmutableList<ConvertedJsonFileInfo> ConvertedFiles;

		public ConvertedResourceFiles(
			int totalFilesScanned,
			IEnumerable<ConvertedJsonFileInfo> fileImages)
		{
			TotalFilesScanned = totalFilesScanned;
			// The sort uses the default string comparer, which is culture-sensitive.
			ConvertedFiles = fileImages.OrderBy(x => x.FilePath).ToImmutableList();
		}

		/// <summary>
		/// One path per line, empty when nothing was converted.
		/// </summary>
		public string FilePathsMessage =>
			string.Join('\n', ConvertedFiles.Select(x => x.FilePath));

		public void ApplyAnyFileSystemChanges(
			VersionChangeApplyMode applyMode)
		{
			foreach (var fileInfo in ConvertedFiles)
			{
				fileInfo.ApplyFileSystemChanges(applyMode);
			}
		}
	}
}
