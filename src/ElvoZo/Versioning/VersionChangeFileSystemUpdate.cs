namespace ElvoZo.Versioning
{
	/// <summary>
	/// Specifies a function and a file path; while upgrading or downgrading a json
	/// file from version x to version y, QuariLia will call this function with the
	/// options given to the main upgrade process.
	/// 
	/// The function is given an instance of the VersionChangeFileSystemUpdateContext
	/// type, and any file changes that are necessary to be made can be enacted in any
	/// arbitrary way, somehow, and applied using the methods on that class.
	/// 
	/// This should obviously be done sparsely.
	/// </summary>
	/// <param name="context"></param>
	public delegate void VersionChangeFileSystemUpdaterFunction(VersionChangeFileSystemUpdateContext context);

	/// <summary>
	/// Pairs a file system step function with whether it may also run outside in-place conversion.
	/// </summary>
	public sealed class VersionChangeFileSystemUpdate
	{
		public readonly VersionChangeFileSystemUpdaterFunction Function;
		public readonly bool InvokeInAllApplyModes;

		public VersionChangeFileSystemUpdate(
			VersionChangeFileSystemUpdaterFunction function,
			bool invokeInAllApplyModes)
		{
			Function = function;
			InvokeInAllApplyModes = invokeInAllApplyModes;
		}

		public bool ShouldInvokeIn(VersionChangeApplyMode applyMode)
		{
			// ApplyInPlace always permits the function; NoFileSystemWrites and
			// ConvertingToSeparateDestination permit it only when InvokeInAllApplyModes was set.
			return InvokeInAllApplyModes ||
				applyMode == VersionChangeApplyMode.ApplyInPlace;
		}

		/// <summary>
		/// Invokes the function when the given apply mode permits it.
		/// </summary>
		/// <param name="applyMode"></param>
		public void ApplyIfPermitted(
			string resourceFolderPath,
			VersionChangeApplyMode applyMode)
		{
			if (!ShouldInvokeIn(applyMode))
			{
				return;
			}
			// Each call gets a new context carrying the resource folder and the mode it runs
			// under.
			Function.Invoke(
				new VersionChangeFileSystemUpdateContext(
					resourceFolderPath,
					applyMode));
		}
	}
}
