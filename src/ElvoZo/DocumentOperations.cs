using System;
using System.Text;

namespace ElvoZo
{
    public static class DocumentOperations
    {
        /// <summary>
        /// Convert a byte-offset within a UTF-8 Document byte array to column and line number *about* that position.  This should always be successful, but the interpretation might be confusing to the user in some edge cases.
        /// Throws if the offset is negative or position lies beyond the end of the document.
        /// Returns 1, 1 for the start of document.
        /// </summary>
        public static (uint column, uint line) OffsetToColumnAndLine(byte[] document, int offset)
        {
            // An offset equal to the length is allowed. It names the position just past the last
            // byte.
            if ((offset >= 0) && (offset <= document.Length))
            {
                uint lineNumber = 1;
                uint columnNumber = 1;
                int cursor = offset;
                bool nameNewline = false;
                // For example, the bytes "ab\nc" at offset 4 give column 2 and line 2.
                while (cursor > 0) // We're iterating backwards; every character before the nearest preceding newline increments the column number, every newline increments the line number.
                {
                    cursor--;
                    byte currentByte = document[cursor];
                    if (currentByte == 0x0A) // Single LF is a popular Linux new-line.
                    {
                        // Step past the CR as well, so a CRLF pair counts as one newline and not
                        // two.
                        if (cursor > 0) // Post-position before any previous CRLF
                            if (document[cursor - 1] == 0x0D)
                                cursor--;
                        lineNumber++;
                        nameNewline = true;
                    }
                    else if (currentByte == 0x0D) // Single CR is still treated as a newline by most text editors.
                    {
                        lineNumber++;
                        nameNewline = true;
                    }
                    // Only UTF-8 lead and ASCII bytes count. A two-byte character therefore adds
                    // one column, not two.
                    if (!nameNewline) // Once a newline has been passed, columns are no longer counted.
                        if ((currentByte & 0b11000000) != 0b10000000) // If the byte is not a continuation byte, it's the start of a character.
                            columnNumber++;
                }
                return (columnNumber, lineNumber);
            }
            else
            {
                throw new ArgumentOutOfRangeException("Cannot determine line number because offset does not lie within document");
            }
        }

        /// <summary>
        /// An empty or out-of-range span gives only the markers. For example, a span of (0, length)
        /// gives "(array-start)…(array-end)".
        /// </summary>
        public static string Cutout(byte[] document, int startIndex, int endIndex)
        {
            string resultUpToDocEnd = "";
            if ((0 <= startIndex) && (startIndex < endIndex) && (endIndex <= document.Length))
            {
                resultUpToDocEnd = BytesToDebugDescription(document, startIndex, endIndex);
            }
            string preceeding = (startIndex == 0) ? "(array-start)" : "";
            string trailing = (endIndex == document.Length) ? "(array-end)" : "";
            return preceeding + resultUpToDocEnd + trailing;
        }

        public static string BytesToDebugDescription(byte[] document, int startIndex, int endIndex)
        {
            StringBuilder resultSb = new StringBuilder();
            for (int ii = startIndex; ii < endIndex; ++ii)
            {
                byte byteValue = document[ii];
                // Printable ASCII is written as itself, a space becomes '·', and any other byte is
                // shown as its decimal value in brackets.
                if ((byteValue > 0x20) && (byteValue <= 126))
                    resultSb.Append((char)byteValue);
                else if (byteValue == 0x20)
                    resultSb.Append('·');
                else
                    resultSb.Append($"[{byteValue}]");
            }
            return resultSb.ToString();
        }
    }
}
