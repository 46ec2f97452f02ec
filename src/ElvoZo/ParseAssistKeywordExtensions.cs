/*
 * Matches an exact ASCII literal and, only on a match, also skips the whitespace after it before
 * returning true.
 */
namespace ElvoZo
{
    internal static class ParseAssistKeywordExtensions
    {
        internal static bool IsKeyword(this ref ParseAssist parser, string keyword)
        {
            if (parser.IsLiteralAsciiText(keyword))
            {
                parser.SkipWhitespace();
                return true;
            }
            return false;
        }

    }
}
