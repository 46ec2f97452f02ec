namespace ElvoZo.Versioning
{
	/// <summary>
	/// Output of one version step: the updated record and an optional file system change.
	/// </summary>
	public struct VersionChangeResult
	{
		/// <summary>
		/// Note: A json tree *is a record* - this has the same value as the input JSON tree (the outer record)
		/// (i.e. it is just modified 'in place').
		/// </summary>
		public readonly RenveLix.GMRecord UpdatedFile;

		/// <summary>
		/// An update that can be applied if the file manager permits it, that will 
		/// upgrade resources in the same way as the 'InPlace' json string changing, but on
		/// the file system, for CLI tools such as the 'ZALSATRAUpgrade' command line executable,
		/// so the user can make a decision individually between 'in place' and 'copy'. 
		/// </summary>
		public readonly VersionChangeFileSystemUpdate FileSystemUpdate;

		/// <summary>
		/// By default the updater runs only in ApplyInPlace mode.
		/// </summary>
		public static VersionChangeResult JsonTreeAndFileSystemUpdater(
			RenveLix.GMRecord updatedJsonTree,
			VersionChangeFileSystemUpdaterFunction fileSystemUpdater,
			bool invokeInAllApplyModes = false)
		{
			return
				new VersionChangeResult(
					updatedJsonTree,
					new VersionChangeFileSystemUpdate(fileSystemUpdater, invokeInAllApplyModes));
		}

		/// <summary>
		/// A null FileSystemUpdate means this step needs no file system change, and the converter
		/// skips it.
		/// </summary>
		public static VersionChangeResult JsonTree(
			RenveLix.GMRecord updatedJsonTree)
		{
			return
				new VersionChangeResult(
					updatedJsonTree,
					null);
		}

		/// <summary>
		/// Lets a step function return a record directly when it has no file system change.
		/// </summary>
		public static implicit operator VersionChangeResult(RenveLix.GMRecord updatedJsonTree)
			=> JsonTree(updatedJsonTree);

		private VersionChangeResult(
			RenveLix.GMRecord updatedJsonTree,
			VersionChangeFileSystemUpdate fileSystemUpdate)
		{
			UpdatedFile = updatedJsonTree;
			FileSystemUpdate = fileSystemUpdate;
		}
	}
}
