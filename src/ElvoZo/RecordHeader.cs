using System;

using RenveLix;

namespace ElvoZo
{
    /// <summary>
    /// Captures the state of a parse of a class opening,
    /// including class tag if present and version if present.
    /// </summary>
    public struct RecordHeader
    {
        /// <summary>
        /// See ParseAssistUtf8Extensions for checking the document is actually UTF-8.
        /// </summary>
        public readonly byte[] Document;

        public readonly bool IsJsonNull;
        public readonly int RecordStartPosition;
        /// <summary>
        /// A TagPosition of -1 means there is no tag; IsTagged depends on that sentinel.
        /// </summary>
        public readonly int TagPosition;
        public readonly int Version;

        public RecordHeader(bool isJsonNull, int recordStartPosition, int tagPosition, int version, byte[] document)
        {
            Document = document;
            IsJsonNull = isJsonNull;
            RecordStartPosition = recordStartPosition;
            TagPosition = tagPosition;
            Version = version;
        }

        /// <summary>
        /// Seeing a tag but no version?  Means the json is talking about a version zero object.
        /// </summary>
        public bool IsTagged { get { return TagPosition != -1; } }

        /// <summary>
        /// Assert a tag match.
        /// </summary>
        /// <param name="asciiTagString"></param>
        /// <param name="versionRequired"></param>
        /// <returns></returns>
        /// <exception cref="ZALSATRAFastReaderRecordVersionMismatchException"></exception>
        public bool IsTag(string asciiTagString,  int versionRequired, ZALSATRAJsonReader rdr)
        {
            // The tag is compared byte by byte with the document starting at TagPosition, so
            // asciiTagString has to be ASCII for the (byte) casts to be correct.
            int count = asciiTagString.Length;
            int tp = TagPosition;

            // This can't be tagged then.
            if (tp < 0)
                return false;

            byte[] doc = Document;
            int i = 0; 

            // Must match the ascii-only part of the class tag parameter (which is left open ended, for tags that end with '<' 
            // for the purposes of type reconciliation in the player.

            for (; i < count; i++)
            {
                if ((byte)asciiTagString[i] != doc[tp + i])
                    return false;
            }


            // Ensure we didn't abort early because we actually matched up to the end of what we expect to see, but some of the
            // tag remains.  That means it doesn't match.
            // eg we check for '<' but we find '<foo/file.mvc?4>"' -->  we don't match because we weren't sure it was actually at the end.
            if (doc[tp + i] != (byte)'"')
                return false;

            // Once the tag matches, a version different from versionRequired throws instead of
            // returning false, so a matching tag is never treated as a non-match.
            if (this.Version != versionRequired)
                throw rdr.MismatchException(this, versionRequired);

            return true;
        }


        /// <summary>
        /// Returns true if the header version number is greater than 0.
        /// </summary>
        public bool IsVersioned { get { return Version > 0; } }

        /// <summary>
        /// is the Version 0, which means it is an unversioned class.
        /// </summary>
        public bool IsUnversionedRevision { get { return Version == 0; } }
    }
}
