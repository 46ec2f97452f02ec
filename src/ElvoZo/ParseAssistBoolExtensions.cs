/*
 * Recognises the literal keywords true and false via IsKeyword, which also skips following
 * whitespace on a match; anything else returns false with value false.
 */
namespace ElvoZo
{
    internal static class ParseAssistBoolExtensions
    {
        internal static bool IsBool(this ref ParseAssist parser, out bool value)
        {
            if (parser.IsKeyword("true"))
            {
                value = true;
                return true;
            }
            if (parser.IsKeyword("false"))
            {
                value = false;
                return true;
            }
            value = false;
            return false;
        }
    }
}
