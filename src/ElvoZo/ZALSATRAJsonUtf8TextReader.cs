namespace ElvoZo;

using System;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

using static ElvoZo.ByteCharIs;
using static ElvoZo.DocumentOperations;

using QuariLia;

[DebuggerDisplay("{DebugHoverSummary,nq}")]
public class ZALSATRAJsonUtf8TextReader
{
    #region "Header Section"

    /// <summary>
    /// The UTF-8 bytes being read; Index is the offset of the next unread byte and may reach
    /// Document.Length.
    /// </summary>
    private byte[] Document;
    private int Index;

    // Used for float and double tests and parsing.
    private char[] NumericEvaluationArray;

    public ZALSATRAJsonUtf8TextReader(byte[] text)
    {
        // Fifty chars bounds any numeric lexeme; longer runs are rejected by IsNumericCandidate
        // rather than truncated.
        NumericEvaluationArray = new char[50];
        Document = text;
        Index = 0;
        // The byte order mark must go before the whitespace skip, since its bytes are not
        // whitespace and would stop the skip at offset zero.
        SkipByteOrderMark();
        SkipWhitespace();
    }

    /// <summary>
    /// A reference to the main text document the reader is working through.
    /// </summary>
    public byte[] DocumentArray => Document;

    #endregion

    #region "Local Operations Section"

    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    internal string DebugHoverSummary
    {
        get
        {
            const int charsInEitherDirection = 10;
            int before = Math.Max(Index - charsInEitherDirection, 0);
            // The window after the cursor is eight times wider than before it, e.g. at Index 100
            // it shows bytes 90 to 180.
            int after = Index + charsInEitherDirection * 8;
            string earlier = Cutout(Document, before, Index);
            string later = Cutout(Document, Index, after);
            string extendLeft = before > 0 ? "..." : "";
            string extendRight = after < Document.Length ? "..." : "";
            return $"Parser index [{Index}], at (line,col={PositionString}):  {extendLeft}{earlier}<|>{later}{extendRight}";
        }
    }

    /// <summary>
    /// External code which wants to back up or move ahead or check where we are.
    /// </summary>
    public int Position { get => Index; set => Index = value; }

    /// <summary>
    /// Ask for the Column and Line at the current offset.
    /// </summary>
    public string PositionString
    {
        get
        {
            var (col, line) = OffsetToColumnAndLine(Document, Index);
            return $"({line},{col})";
        }
    }

    public enum TagFieldInfo { TagFieldAbsent, ParsedEmptyTag, ParsedTagPresent}
    

    /// <summary>
    /// Check to see if the "$" token has immediately followed the doublequote.
    /// </summary>
    public TagFieldInfo QuoteDollar()
    {
        try
        {
            byte[] doc = Document;
            int index = Index;
            // A document ending right after the quote throws IndexOutOfRange here, which is caught
            // and reported as no tag.
            if (doc[index] == '\"' && doc[index + 1] == '$')
            {
                if (doc[index + 2] == '\"')
                {
                    // Exact "$" found.
                    Index += 2;
                    return TagFieldInfo.ParsedEmptyTag;
                }
                // Skips only the quote and dollar sign; the rest of the tag name is left for the
                // caller to read.
                Index += 2;
                return TagFieldInfo.ParsedTagPresent;
            }
        }
        catch (IndexOutOfRangeException)
        {
            // bad indexing
        }
        return TagFieldInfo.TagFieldAbsent;
    }

    /// <summary>
    /// Returns the version from a "v&lt;n&gt;" value with n in 1 to 1000, 0 for an empty "" value,
    /// or -1 when the field is malformed or the document ends.
    /// </summary>
    public int ParseVersionField()
    {
        try
        {
            byte[] doc = Document;
            int index = Index;
            // Expect that next field begins with "$v:".
            // note we already checked that the `"` `$` was stipping the version
            // [ NO `v` or `"$""`]
            // [has VER `"$v"` `"$"` `"$"``v``1``"`]
            // this skip ignores stuff like if firsly type then version.
            while (doc[index] != '"')
                index++;
            // we're on the quote
            index++;
            if (doc[index] == ':')
            {
                index++;
                FastSkipWhitespace(ref index, ref doc);
                if (doc[index] == '"')
                {
                    index++;
                    switch (doc[index])
                    {
                        case (byte)'v':
                            index++;
                            // IsULong reads from Index, so the local cursor is published first and
                            // read back after the digits.
                            Index = index;
                            if (IsULong(out ulong vvalue))
                            {
                                // Zero is excluded so it can mean the empty-string version, and
                                // values over 1000 count as malformed.
                                if (vvalue > 0 && vvalue <= ZALSATRATagAndVersionInfo.MaxVersion)
                                {
                                    index = Index;
                                    if (doc[index] == '\"')
                                    {
                                        index++;
                                        // Consumes the comma and whitespace that follow, leaving
                                        // Index on the next field.
                                        FastSkipFieldSeparator(ref index, ref doc);
                                        Index = index;
                                        return (int)vvalue;
                                    }
                                }
                            }
                            break;
                        case (byte)'"':
                            index++;
                            FastSkipFieldSeparator(ref index, ref doc);
                            Index = index;
                            return 0;
                    }
                }
            }
            // On failure Index still moves to where scanning stopped, so the caller does not get
            // back the original position.
            Index = index;
        }
        catch (IndexOutOfRangeException)
        {
            // bad indexing
        }
        return -1;
    }


    /// <summary>
    /// Checks to see if the next character is an exactly matching char ch.  If it is, then the
    /// char and any whitespace following it are consumed and true is returned.  Else, if no match,
    /// nothing is consumed and false is returned.
    /// 
    /// This is a good, general purpose function for separating any tokenized fields of the dump we
    /// want to grab.
    /// </summary>
    public bool IsChar(char ch)
    {
        // The cast keeps only the low byte, so callers should pass ASCII characters.
        byte b = (byte)ch;
        try
        {
            byte[] doc = Document;
            if (doc[Index] == b)
            {
                ++Index;
                try
                {
                    int count = Document.Length;
                    while (Index < count && ByteCharIs.Whitespace(doc[Index]))
                        Index++;
                }
                catch (IndexOutOfRangeException)
                {
                    // at the end.
                }
                return true;
            }
        }
        catch (IndexOutOfRangeException)
        {
            // Do not need to bother with more informative exception message in this case.
            // If this is thrown at the end of the function, the index does not change
            // and the next call will throw an informatively named exception.
        }
        return false;

    }

    /// <summary>
    /// Test function which looks for "," [ws] char[ws] spanning a ","
    /// </summary>
    public bool IsNonStandardCommaThen(char ch)
    {
        int start = Index;
        // Both must match in order; a comma alone is undone so the caller sees no change.
        if (IsChar(',') && IsChar(ch))
            return true;
        Index = start;
        return false;
    }

    /// <summary>
    /// True if the source contains a key/value pair and leaves the
    /// state AFTER the ':'
    /// </summary>
    public bool IsPropertyKeyWithAnyName(out string propertyName)
    {
        int start = Position;
        // A string not followed by a colon is a value, not a key, so the position is rolled back.
        if (IsString(out propertyName) && IsChar(':'))
            return true;
        Position = start;
        return false;
    }

    /// <summary>
    /// Advance and consume the given property (leaving the parser ready to read the text value)
    /// if the current docuemnt offset points to the opening quote mark of the expected property.
    /// </summary>
    public bool IsProperty(string expectedPropertyName)
    {
        byte[] doc = Document;
        int index = Index;
        try
        {
            if (doc[index] == '\"')
            {
                ++index;
                // good faith
                int nameStart = index;
                // Compares bytes against UTF-16 chars one to one, so only ASCII property names can
                // match.
                int nameEnd = index + expectedPropertyName.Length;
                while (index < nameEnd)
                {
                    if (expectedPropertyName[index - nameStart] != doc[index])
                        return false;
                    ++index;
                }
                // The colon must follow the closing quote directly; whitespace between them makes
                // the match fail.
                if (doc[index] == '\"' && doc[index + 1] == ':')
                {
                    index += 2;
                    try
                    {
                        while (ByteCharIs.Whitespace(doc[index]))
                            ++index;
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // We don't have to bother for this message, because the name
                        // has been found.
                        // So next call presumably would check something which would be illegal
                        // at the end.
                    }
                    Index = index;
                    return true;
                }
            }
        }
        catch (IndexOutOfRangeException)
        {
            // Bad indexing.
        }
        return false;
    }

    public enum StringIdentification { NotAString, OrdinaryString, StringWithBackslash };

    /// <summary>
    /// Check whether a UTF-8 encoded string starts at the current position, and what kind of string it is.
    /// If one is found, the reader moves past its closing quote and any following whitespace.
    /// </summary>
    /// <param name="endIndex">The index of the closing quote of the string, or -1 if no string was read.</param>
    /// <returns>The kind of string found, or NotAString.</returns>
    public StringIdentification StringKind(out int endIndex)
    {
        byte[] doc = Document;
        int index = Index;
        try
        {
            if (doc[index] == '\"')
            {
                StringIdentification result = StringIdentification.OrdinaryString;
                ++index;
                // Any backslash escape skips its following byte(s) here, so an escaped quote never
                // ends the string.
                while (doc[index] != 0x22)
                {
                    if (doc[index] == 0x5C)
                    {
                        result = StringIdentification.StringWithBackslash;
                        // We "check" the characters following the backslash, but we don't actuall
                        // decode the resulting utf8 yet.
                        byte following = doc[index + 1];
                        if (following == '\"' || following == '\\' || following == '/' || following == 'b' || following == 'f' || following == 'n' || following == 'r' || following == 't')
                        {
                            // Together with the increment below this moves past both bytes of a
                            // two-byte escape.
                            ++index;
                        }
                        else if (following == 'u'
                            && IsHex(doc[index + 2])
                            && IsHex(doc[index + 3])
                            && IsHex(doc[index + 4])
                            && IsHex(doc[index + 5]))
                        {
                            index += 5;
                        }
                        else
                        {
                            // An invalid escape rejects the whole string and leaves Index where it
                            // was.
                            endIndex = -1;
                            return StringIdentification.NotAString;
                        }
                    }
                    // This allows control charcaters (0-31) which is technically against the spec,
                    // but it's still perfectly readable if it turns up.
                    ++index;
                }
                // post-increment allows for continuing index through the string
                endIndex = index; // we want to point at the closing quote
                ++index; // though in the stream, we want to skip over it for further reads.
                try
                {
                    while (ByteCharIs.Whitespace(doc[index]))
                        ++index;
                }
                catch (IndexOutOfRangeException)
                {
                    // We don't have to bother for this message, because what we care about
                    // right now is scanning a string, which may be at the last character of
                    // the document (so we throw our own exception) or exactly one before (
                    // so there will be no whitespace to scan) or there are more productive
                    // tokens after it and finding that whitespace shouldn't be harmed by
                    // running off the end.
                }
                Index = index;
                return result;
            }
        }
        catch (IndexOutOfRangeException)
        {
            // We test doc[Index] to see if there's a start of a string,
            // but we only increment the Index when we find something.
        }
        // Reached when there is no opening quote, or the document ends before the closing quote;
        // Index is unchanged.
        endIndex = -1;
        return StringIdentification.NotAString;
    }


    public static bool IsHex(byte c)
    {
        if (c >= (byte)'0' && c <= (byte)'9')
            return true;
        if (c >= (byte)'A' && c <= (byte)'F')
            return true;
        if (c >= (byte)'a' && c <= (byte)'f')
            return true;
        return false;
    }

    /// <summary>
    /// Builds or returns a string as follows (if matching semantics occur):
    /// 
    /// 1. If an ordinary string is detected (with no escape sequences) a string is created from the
    /// utf8 bytes and reported.
    /// 
    /// 2. If there are escape sequences, unescape them on a best-effort (w/o gross UTF-16 errors)
    /// to fake up a readable string.
    /// 
    /// Why not do this? Why did I start here? If the application wants the process to just evaluate
    /// a string they control, it will almost always have some test that also uses their string 
    /// privately and repeatedly.  This implies they can do their own management of the string, and
    /// will be more efficient given some expertise to cache strings of interest or help the reader
    /// class to do so and return them as needed.  In this case, the reader allows them to scan
    /// as Utf-8 and decide whether or not they want it as string or bytes.
    /// </summary>
    public bool IsString(out string str)
    {
        // The opening quote has not been consumed yet, so the content starts one byte past Index.
        int start = Index + 1;
        StringIdentification sk = StringKind(out int endNotStart);
        if (sk == StringIdentification.OrdinaryString)
        {
            str = Encoding.UTF8.GetString(Document, start, endNotStart - start);
            return true;
        }
        if (sk == StringIdentification.StringWithBackslash)
        {
            // The bytes are decoded to UTF-16 first, so escapes are undone on chars rather than
            // bytes.
            str = UnescapeJsonString(Encoding.UTF8.GetString(Document, start, endNotStart - start));
            return true;
        }
        str = null;
        return false;
    }

    private static string UnescapeJsonString(string sourceString)
    {
        // The unescaped text is never longer than its source, so a buffer of the source length
        // always fits.
        char[] tempArray = new char[sourceString.Length];
        int targetIndex = 0;
        int index = 0;
        int count = sourceString.Length;
        while (index < count)
        {
            char c = sourceString[index];
            if (c != '\\')
            {
                // This allows control char. 0-31 which is technically against the spec, but
                // it's not a dramatic flaw to let some trickle in.
                AssignChar(c);
                ++index;
            }
            else
            {
                // StringKind has already checked that every backslash is followed by a valid
                // escape, so this index is in range for strings from IsString.
                char cc = sourceString[index + 1];
                if (cc == '\"')
                    AssignChar('\"');
                else if (cc == '\\')
                    AssignChar('\\');
                else if (cc == '/')
                    AssignChar('/');
                else if (cc == 'b')
                    AssignChar('\b');
                else if (cc == 'f')
                    AssignChar('\f');
                else if (cc == 'n')
                    AssignChar('\n');
                else if (cc == 'r')
                    AssignChar('\r');
                else if (cc == 't')
                    AssignChar('\t');
                else if (cc == 'u')
                {
                    // I don't know what happens if you run off the end doing something like \u123
                    // so this currently advances into the ' or whatever delimiter, but that
                    // should work at the level of JSON string syntax.
                    int num = int.Parse(sourceString.AsSpan(index + 2, 4), NumberStyles.HexNumber);
                    AssignChar((char)num);
                    index += 4; // unlike single-char escapes, causes us to advance 6 total, not 4. 
                }
                else
                    throw new Exception($"Unrecognised JSON string escape sequence character '{cc}' at index {index + 1} in '{sourceString}'.");
                index += 2;
            }
        }
        return new string(tempArray.AsSpan(0, targetIndex));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void AssignChar(char ch) => tempArray[targetIndex++] = ch;
    }


    /// <summary>
    /// Check that an ASCII-only based string literal is at the present position in the UTF8 document.
    /// </summary>
    public bool IsLiteralLeftMatch(string asciiOnlyString)
    {
        byte[] doc = Document;
        int count = asciiOnlyString.Length;
        int sIndex = 0;
        int index = Index;
        // The end of the literal, not of the document; running past the document is caught below.
        int docEnd = index + count;
        try
        {
            while (index < docEnd)
            {
                if ((byte)asciiOnlyString[sIndex] != doc[index])
                    return false;
                index++;
                sIndex++;
            }
            // Only a full match moves Index, and no whitespace after the literal is consumed here.
            Index = docEnd;
            return true;
        }
        catch (IndexOutOfRangeException)
        {
            // could throw an exception here, but it's easiest to cut off a document prematurely
            // in this case (but still continuing verification what happened).
        }
        return false;
    }

    /// <summary>
    /// A json document has some odd/borked handling of commas on the top levels of the data,
    /// so this call just says "this Json reader will optionally comprehend a comma here and
    /// if it's required you can treat it that way, while if it's not available it's a non-error"
    /// mostly used outside the array content loop.
    /// </summary>
    public void SkipCommaIfPresent() => IsChar(',');

    /// <summary>
    /// We'll strip this UTF-8 byte order mark if it appears at the start of the document
    /// because we only want to check for the ascii range later on, and never want the
    /// EF:BB:BF signalling that the doucument contains Utf-8 encoded chars.
    /// </summary>
    private void SkipByteOrderMark()
    {
        byte[] doc = Document;
        int index = Index;
        // The length check keeps a document shorter than three bytes from being indexed out of
        // range.
        if (((Document.Length - index) >= 3)
            && doc[index] == 0xEF
            && doc[index + 1] == 0xBB
            && doc[index + 2] == 0xBF)
        {
            Index = index + 3;
        }
    }

    public void SkipWhitespace()
    {
        byte[] doc = Document;
        try
        {
            while (Whitespace(doc[Index]))
            {
                ++Index;
            }
        }
        catch (IndexOutOfRangeException)
        {
            // no message required because the processing goes directly out of bounds, which we already
            // indicated with a throw, if it matters.
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void FastSkipWhitespace(ref int i, ref byte[] text)
    {
        // A cheap pre-check: only bytes up to space can be whitespace, so most non-space bytes
        // skip the loop.
        if (text[i] <= '\u0020')
        {
            while (ByteCharIs.Whitespace(text[i]))
                ++i;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void FastSkipFieldSeparator(ref int i, ref byte[] text)
    {
        // Check to see if the next bytes; first skip a following comma.
        if (text[i] == ',' && text[i + 1] > (byte)' ')
        {
            ++i;
            return;
        }
        // It's not as simple as a walk through whitespace followed by a comma.
        NotInlined_SkipWhitespaceCommaWhitespace(ref i, ref text);
    }

    static private void NotInlined_SkipWhitespaceCommaWhitespace(ref int i, ref byte[] text)
    {
        FastSkipWhitespace(ref i, ref text);
        if (text[i] == ',')
        {
            ++i;
            FastSkipWhitespace(ref i, ref text);
        }
    }
    #endregion

    // Probes the document for a run of number-like characters, copying them into the
    // numeric evaluation array so they can be handed to a parser.  Reports the length
    // of the run, or false if there is none or it does not fit in the array.
    internal bool IsNumericCandidate(out int lexemeLength)
    {
        byte[] doc = Document;
        int index = Index;
        char[] store = NumericEvaluationArray;
        int len = store.Length;
        int numLen = 0;
        try
        {
            // Stops at the buffer size or the document end; a run that fills all fifty slots is
            // rejected as too long.
            while (numLen < len && index < doc.Length)
            {
                byte ch = doc[index];
                // Only copies number-like bytes; whether they form a valid number is left to the
                // parser.
                if (!NumericChar(ch))
                    break;
                store[numLen] = (char)ch;
                ++numLen;
                ++index;
            }

            // We will claim we read at *least* this many characters.
            if (numLen < len)
            {
                lexemeLength = numLen;
                // Index is not moved here; the caller advances by lexemeLength only after parsing
                // succeeds.
                return numLen > 0;
            }
        }
        catch (IndexOutOfRangeException)
        {
            // Out of bounds test.
        }
        lexemeLength = 0;
        return false;
    }

    /// <summary>
    /// Check to see if we have an integer in the source document, and parse it to a long.
    /// If so, commit the change, if not don't, and return false.
    /// </summary>
    public bool IsLong(out long value)
    {
        byte[] doc = Document;
        int index = Index;
        int pos = index;
        long outValue = 0;
        bool isNeg = false;
        int tempIndex;
        try
        {
            // A single leading minus is allowed; a plus sign is not.
            if (index < doc.Length && doc[index] == '-')
            {
                isNeg = true;
                ++index;
            }
            while (true)
            {
                try
                {
                    // Bytes below '0' wrap round to large values, so one unsigned test rejects
                    // every non-digit.
                    byte n = (byte)(doc[index] - '0');
                    if (n >= 10) // signedly handles the case of a <48 input.
                        break; // break out of while each number.
                    // Checked arithmetic turns overflow into a false result with Index unchanged.
                    outValue = checked(outValue * 10 + n);
                    ++index;
                }
                catch (IndexOutOfRangeException)
                {
                    break;
                }
            }
            if (isNeg)
            {
                // A minus with no digits after it, as in "-x", is not a number.
                if (index == pos + 1)
                {
                    value = 0;
                    return false;
                }
                // Negation happens after building the positive value, so long.MinValue overflows
                // and is rejected.
                outValue = checked(0 - outValue);
            }
        }
        catch (OverflowException)
        {
            value = 0;
            return false;
        }
        tempIndex = index;
        try
        {
            while (Whitespace(doc[index]))
                index++;
        }
        catch (IndexOutOfRangeException)
        {
            // no message required because the processing goes directly out of bounds, which we already
            // indicated with a throw, if it matters.
        }
        // tempIndex marks the end of the digits; success needs at least one byte consumed.
        if (tempIndex > pos)
        {
            Index = index;
            value = outValue;
            return true;
        }
        value = 0;
        return false;

    }
    public bool IsInt(out int value)
    {
        if (IsLong(out long temp))
        {
            // Narrowing relies on a round trip: a value that changes when cast back is out of
            // range and rejected.
            int newinteger = (int)temp;
            // On a failed range check IsLong has already moved Index past the number, so it stays
            // consumed.
            if (newinteger == temp)
            {
                value = newinteger;
                return true;
            }
        }
        value = 0;
        return false;
    }

    public bool IsShort(out short value)
    {
        if (IsLong(out long temp))
        {
            short newshort = (short)temp;
            if (newshort == temp)
            {
                value = newshort;
                return true;
            }
        }
        value = 0;
        return false;
    }

    public bool IsSByte(out sbyte value)
    {
        if (IsLong(out long temp))
        {
            sbyte newsbyte = (sbyte)temp;
            if (newsbyte == temp)
            {
                value = newsbyte;
                return true;
            }
        }
        value = 0;
        return false;
    }

    /// <summary>
    /// No sign is accepted; a leading '-' gives false.
    /// </summary>
    public bool IsULong(out ulong value)
    {
        byte[] doc = Document;
        int index = Index;
        int pos = index;
        ulong outValue = 0;
        int tempIndex;
        try
        {
            while (true)
            {
                try
                {
                    byte n = (byte)(doc[index] - '0');
                    if (n >= 10) // signedly handles the case of a <48 input.
                        break; // break out of while each number.
                    // Overflow above ulong.MaxValue is caught below and reported as no number.
                    outValue = checked(outValue * 10 + n);
                    ++index;
                }
                catch (IndexOutOfRangeException)
                {
                    break;
                }
            }
        }
        catch (OverflowException)
        {
            value = 0;
            return false;
        }
        tempIndex = index;
        try
        {
            while (Whitespace(doc[index]))
                index++;
        }
        catch (IndexOutOfRangeException)
        {
            // no message required because the processing goes directly out of bounds, which we already
            // indicated with a throw, if it matters.
        }
        if (tempIndex > pos)
        {
            Index = index;
            value = outValue;
            return true;
        }
        value = 0;
        return false;

    }

    public bool IsUInt(out uint value)
    {
        if (IsULong(out ulong temp))
        {
            uint newinteger = (uint)temp;
            if (newinteger == temp)
            {
                value = newinteger;
                return true;
            }
        }
        value = 0;
        return false;
    }

    public bool IsUShort(out ushort value)
    {
        if (IsULong(out ulong temp))
        {
            ushort newshort = (ushort)temp;
            if (newshort == temp)
            {
                value = newshort;
                return true;
            }
        }
        value = 0;
        return false;
    }

    public bool IsByte(out byte value)
    {
        if (IsULong(out ulong temp))
        {
            byte newbyte = (byte)temp;
            if (newbyte == temp)
            {
                value = newbyte;
                return true;
            }
        }
        value = 0;
        return false;
    }
    private bool IsNan()
    {
        // Non-finite values are read only in quoted form, for example "NaN", because JSON numbers
        // cannot hold them.
        if (IsLiteralLeftMatch("\"NaN\""))
        {
            SkipWhitespace();
            return true;
        }
        return false;
    }
    private bool IsPositiveInfinity()
    {
        if (IsLiteralLeftMatch("\"Infinity\""))
        {
            SkipWhitespace();
            return true;
        }
        return false;
    }
    private bool IsNegativeInfinity()
    {
        if (IsLiteralLeftMatch("\"-Infinity\""))
        {
            SkipWhitespace();
            return true;
        }
        return false;
    }

    public bool IsFloat(out float value)
    {
        // The plain-number path is tried first; the quoted special names are checked only when no
        // numeric characters are present.
        if (IsNumericCandidate(out int evalLength))
        {
            if (float.TryParse(NumericEvaluationArray.AsSpan(0, evalLength),
                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                        NumberStyles.AllowExponent,
                    CultureInfo.InvariantCulture,
                    out value))
            {
                // The array held exactly evalLength bytes from Index, so this moves past the
                // parsed number.
                Index += evalLength;
                SkipWhitespace();
                return true;
            }
        }
        else
        {
            if (IsNan())
            {
                value = float.NaN;
                return true;
            }
            if (IsPositiveInfinity())
            {
                value = float.PositiveInfinity;
                return true;
            }
            if (IsNegativeInfinity())
            {
                value = float.NegativeInfinity;
                return true;
            }
        }
        value = 0.0f;
        return false;
    }
    public bool IsDouble(out double value)
    {
        if (IsNumericCandidate(out int evalLength))
        {
            if (double.TryParse(NumericEvaluationArray.AsSpan(0, evalLength),
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent,
                CultureInfo.InvariantCulture,
                out value))
            {
                Index += evalLength;
                SkipWhitespace();
                return true;
            }
        }
        else
        {
            if (IsNan())
            {
                value = double.NaN;
                return true;
            }
            if (IsPositiveInfinity())
            {
                value = double.PositiveInfinity;
                return true;
            }
            if (IsNegativeInfinity())
            {
                value = double.NegativeInfinity;
                return true;
            }
        }
        value = 0.0;
        return false;
    }
    public bool IsBool(out bool value)
    {
        if (IsLiteralLeftMatch("true"))
        {
            value = true;
            SkipWhitespace();
            return true;
        }
        if (IsLiteralLeftMatch("false"))
        {
            value = false;
            SkipWhitespace();
            return true;
        }
        value = false;
        return false;
    }
    public bool IsNull()
    {
        if (IsLiteralLeftMatch("null"))
        {
            SkipWhitespace();
            return true;
        }
        return false;

    }

    /// <summary>
    /// Reads a quoted date/time string, parsed with the invariant culture and adjusted to UTC.
    /// If no date/time is found, the position is left unchanged.
    /// </summary>
    public bool IsDateTime(out DateTime dateTime)
    {
        int start = Index;
        // A string that is not a date is still consumed by IsString, so the start position is
        // restored below.
        if (IsString(out string str) && DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dateTime))
        {
            return true;
        }
        Index = start;
        dateTime = default;
        return false;
    }
}
