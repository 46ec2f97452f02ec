namespace ElvoZo.Versioning
{
	/// <summary>
	/// Input to a single version step: the record at its current version plus the caller's apply
	/// mode.
	/// </summary>
	public readonly struct VersionChangeRequest
	{
		/// <summary>
		/// Moved this into the request, for the simple main reason that we will need it when the resource
		/// is being updated and the filenames are written to the log file (especially in such cases
		/// as when the resolved/nested elements are being updated to arrive at the current most recent
		/// version).
		/// </summary>
		public readonly RenveLix.GMRecord JsonTree;
		/// <summary>
		/// Gives null when there is no tree, rather than throwing.
		/// </summary>
		public string ContainedInFile => JsonTree?.ContainedInFile;

		/// <summary>
		/// The application's given 'in place' versus 'side by side copy' options.
		/// </summary>
		public readonly VersionChangeApplyMode ApplyMode;

		public VersionChangeRequest(RenveLix.GMRecord jsonTree, VersionChangeApplyMode applyMode)
		{
			JsonTree = jsonTree;
			ApplyMode = applyMode;
		}
	}
}
