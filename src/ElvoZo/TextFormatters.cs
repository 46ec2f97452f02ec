/*
 * Turns float and double values into invariant round-trip ("R") text, then a shared helper
 * replaces NaN and the infinities with quoted keywords and appends ".0" to integral text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace ElvoZo
{
    public static class TextFormatters
    {
        /// <summary>
        /// Round trip the warts of JSONXDR
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [SuppressMessage("Correctness", "CA1304:Specify CultureInfo", Justification = "<Pending>")]
        public static string NSToString(float value)
        {
            // Round trip safe.
            string text = value.ToString("R", CultureInfo.InvariantCulture);

            // Widening float to double is exact, so the NaN and infinity tests still hold, while
            // the float's own shorter text is kept.
            return InternalNSToString(value, text);
        }

        [SuppressMessage("Correctness", "CA1304:Specify CultureInfo", Justification = "<Pending>")]
        public static string NSToString(double value)
        {
            // Round trip safe.
            string text = value.ToString("R", CultureInfo.InvariantCulture);

            return InternalNSToString(value, text);
        }

        private static string InternalNSToString(double value, string text)
        {
            if (double.IsNaN(value))
                return "\"NaN\"";

            if (value == double.PositiveInfinity)
                return "\"Infinity\"";

            if (value == double.NegativeInfinity)
                return "\"-Infinity\"";

            if (text.IndexOf('.') != -1 || text.IndexOf('E') != -1 || text.IndexOf('e') != -1)
                return text;

            // Example: 5 formats as "5" and becomes "5.0"; "1E+20" and "2.5" are returned
            // unchanged.
            return text + ".0";
        }
    }
}
