using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ElvoZo
{
    /// <summary>
    /// Lexing helpers that read a float or double either as a plain number or as one of the quoted
    /// keywords that formatted output writes for NaN and the infinities.
    /// </summary>
    internal static class ParseAssistFloatingPointExtensions
    {
        /// <summary>
        /// The quotes are part of each keyword, so only the quoted form "NaN" is accepted, never a
        /// bare NaN.
        /// </summary>
        private const string NanKeyword = "\"NaN\"";
        private const string PositiveInfinityKeyword = "\"Infinity\"";
        private const string NegativeInfinityKeyword = "\"-Infinity\"";

        /// <summary>
        /// A true result means the number was successfully lexed.
        /// A false result means this was not a number, but might be a keyword.
        /// </summary>
        /// <param name="parser"></param>
        /// <param name="numericEvaluationArray"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsFloat(this ref ParseAssist parser, char[] numericEvaluationArray, out float value)
        {
            // The candidate is copied into the caller's buffer without moving the parser, so a
            // failed parse leaves the position where it was.
            int lexemeLength = parser.TryGetNumericCandidateAndLength(numericEvaluationArray);
            if (lexemeLength > 0)
            {
                // Only a sign, a decimal point and an exponent are allowed, with invariant
                // culture, so "1,5" and thousands separators fail and "1.5e3" parses as 1500.
                if (float.TryParse(numericEvaluationArray.AsSpan(0, lexemeLength),
                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out value))
                {
                    // The parser moves only after a successful parse; a failed parse returns false
                    // with the position unchanged.
                    parser.Advance(lexemeLength);
                    parser.SkipWhitespace();
                    return true;
                }
            }
            else
                if (parser.IsKeyword(NanKeyword))
                {
                    value = float.NaN;
                    return true;
                }                
                else
                    if (parser.IsKeyword(PositiveInfinityKeyword))
                    {
                        value = float.PositiveInfinity;
                        return true;
                    }
                    else
                        if (parser.IsKeyword(NegativeInfinityKeyword))
                        {
                            value = float.NegativeInfinity;
                            return true;
                        }

            // Return false, might be a keyword instead.
            value = 0;
            return false;
        }

        /// <summary>
        /// Same rules as IsFloat but parses to double precision.
        /// </summary>
        internal static bool IsDouble(this ref ParseAssist parser, char[] numericEvaluationArray, out double value)
        {
            int lexemeLength = parser.TryGetNumericCandidateAndLength(numericEvaluationArray);
            if (lexemeLength > 0)
            {
                if (double.TryParse(numericEvaluationArray.AsSpan(0, lexemeLength),
                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out value))
                {
                    parser.Advance(lexemeLength);
                    parser.SkipWhitespace();
                    return true;
                }
            }
            else
                if (parser.IsKeyword(NanKeyword))
                {
                    value = double.NaN;
                    return true;
                }
                else
                if (parser.IsKeyword(PositiveInfinityKeyword))
                {
                        value = double.PositiveInfinity;
                        return true;
                    }
                    else
                        if (parser.IsKeyword(NegativeInfinityKeyword))
                        {
                            value = double.NegativeInfinity;
                            return true;
                        }

            // Return false, might be a keyword instead.
            value = 0;
            return false;
        }

        /// <summary>
        /// Cleavings like:
        /// fooo [
        ///        123, 
        /// are assessed as numeric.
        /// Cleavings like;
        /// fooo [
        ///        "foo"
        /// ] will not be considered numeric candidates.
        /// Exactly consistent with TryGetNumericCandidateAndLength.
        /// </summary>
        /// <param name="parser"></param>
        /// <param name="buffer"></param>
        /// <param name="lexemeLength"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsNumericCandidate(this ref ParseAssist parser, char[] buffer, out int lexemeLength)
        {
            lexemeLength = parser.TryGetNumericCandidateAndLength(buffer);
            return lexemeLength > 0;
        }

        /// <summary>
        /// Copies the numeric characters at the parser position into the buffer and returns how
        /// many there are, or 0. The caller's parser is never moved because the scan works on a
        /// copy.
        /// </summary>
        internal static int TryGetNumericCandidateAndLength(this ref ParseAssist clientParser, char[] buffer)
        {
            // ParseAssist is a struct, so this copy lets NextChar move along without changing the
            // caller's position.
            ParseAssist parser = clientParser;

            int i = 0;
            // The scan is bounded by both the buffer size and the remaining input, so it never
            // writes beyond the buffer.
            int bufferCapacity = Math.Min(buffer.Length, parser.RemainingLength);

            while (i < bufferCapacity)
            {
                byte c = (byte)parser.NextChar();
                if (!ByteCharIs.NumericChar(c))
                {
                    break;
                }
                else
                    buffer[i++] = (char)c;
            }

            // There has to be some data, ending before the buffer is full; a run that fills the
            // buffer may be longer than it, and is rejected.
            if (i > 0 && i < buffer.Length)
                return i;

            return 0; // no lexeme
        }

    }
}
