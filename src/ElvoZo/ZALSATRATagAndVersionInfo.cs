/*
 * Records where a tag was found while parsing and which version it carried. A parse position of -1
 * means no tag, and version 0 marks data from before versioning.
 */
namespace ElvoZo
{
	public struct ZALSATRATagAndVersionInfo
	{
		public const int MaxVersion = 1000;
		public bool TagPresent { get { return TagParsePosition != -1; } }
		public bool IsRevisionBeforeVersioning { get { return VersionNumber == 0; } }
		public ZALSATRATagAndVersionInfo(int tag, int version)
		{
			TagParsePosition = tag;
			VersionNumber = version;
		}
		public readonly int TagParsePosition; // -1 means tag is absent
		public readonly int VersionNumber; // may be 0 where TagPresent
		public static ZALSATRATagAndVersionInfo Absent { get { return new ZALSATRATagAndVersionInfo(-1, 0); } } 
	}
}
