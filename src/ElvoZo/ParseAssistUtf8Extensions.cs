namespace ElvoZo
{
    internal static class ParseAssistUtf8Extensions
    {
        /// <summary>
        /// Useful in the case where a parser MUST receive
        /// UTF-8 content.
        /// Skip any optional BOM at the start of UTF-8 content.
        /// </summary>
        /// <param name="parser"></param>
        internal static void SkipByteOrderMark(this ref ParseAssist parser)
        {
            // The BOM is skipped only at index 0 and only when at least 3 bytes exist, so calling
            // this again or part-way through does nothing.
            var doc = parser.Document;
            if (
                parser.Index == 0
                && parser.Document.Length >= 3
                && doc[0] == 0xEF
                && doc[1] == 0xBB
                && doc[2] == 0xBF
            )
            {
                // Sets the position to just after the three BOM bytes.
                parser.Index = 3;
            }
        }
    }
}
