using System;

namespace ElvoZo
{
	/// <summary>
	/// Returns the exception instead of throwing it, leaving the throw to the caller.
	/// </summary>
	public delegate Exception AccessCheckDelegate<TFilePath>(TFilePath referrer, TFilePath referee);
}
