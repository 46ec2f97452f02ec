using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static System.Byte;
using System.Runtime.CompilerServices;
using static System.Diagnostics.DebuggerBrowsableState;
using System.Diagnostics;
using QuariLia;

namespace ElvoZo
{
    /// <summary>
    /// The debugger shows DebugHoverSummary as the hover text, without quotes because of nq.
    /// </summary>
    [DebuggerDisplay("{DebugHoverSummary,nq}")]
    public class ZALSATRAJsonReader
    {
        /// <summary>
        /// After construction the cursor sits on the first token, past any byte order mark and
        /// leading whitespace, so the first Header or ObjectStart call needs no skipping of its
        /// own.
        /// </summary>
        public ZALSATRAJsonReader(string compilerName, byte[] utf8FileImage, ZALSATRADeserialiserBase userDeserialisationContext, string errorPrefixMessage)
        {
            m_compilerName = compilerName;
            m_userDeserialisationContext = userDeserialisationContext;
            // Scratch buffer handed to every numeric parse of this reader (IsNumericCandidate,
            // IsFloat, IsDouble), so those calls do not allocate one each time.
            m_numericEvaluationArray = new char[50];
            m_errorPrefixMessage = errorPrefixMessage;

            ParseAssist parser = new(utf8FileImage, 0); // Will always be UTF8 now

            parser.SkipByteOrderMark();
            parser.SkipWhitespace();

            // Both the document and the start index are taken from the parser, not from the
            // arguments, so the cursor begins after what the skips consumed.
            m_document = parser.Document;
            m_index = parser.Index;
        }

        public byte[] Document => m_document;

        /// <summary>
        /// Decodes the whole byte image on every evaluation, so it is only suited to inspection in
        /// the debugger.
        /// </summary>
        public string DocumentDebugVisualisation => Encoding.UTF8.GetString(m_document);

        public int Position => m_index;
        
        public bool ParsingDeveloperLeniencyMode { get; set; }

        private string m_compilerName;

        [DebuggerBrowsable(RootHidden)]
        internal string DebugHoverSummary
        {
            get
            {
                // The window is 10 bytes before the cursor and 80 after, e.g. index 200 gives
                // 190..280 and index 5 gives 0..85; the <|> marker shows where the cursor sits.
                int startCutout = Math.Max(m_index - 10, 0);
                int endCutout = m_index + 80;
                string beforeCut = DocumentOperations.Cutout(m_document, startCutout, m_index);
                string afterCut = DocumentOperations.Cutout(m_document, m_index, endCutout);

                // An ellipsis is added only on a side where the window was cut short of the
                // document's start or end.
                string ellipsisStart = startCutout > 0 ? "..." : "", ellipsisEnd = endCutout < m_document.Length ? "..." : "";
                return $"Parser index [{m_index}], at (line,col={PositionString}):  {ellipsisStart}{beforeCut}<|>{afterCut}{ellipsisEnd}";
            }
        }

        public string PositionString
        {
            get
            {
                var (col, lin) = DocumentOperations.OffsetToColumnAndLine(m_document, m_index);
                return $"({lin},{col})"; // Line before column due to visual studio's Go To Line supporting that format.
            }
        }

        /// <summary>
        /// Push and Pop are left to the caller to balance; Pop on an empty stack makes
        /// List.RemoveAt throw because the index becomes -1.
        /// </summary>
        public List<object> ParentageStack => m_parentageStack;

        public void Push(object o)
        {
            m_parentageStack.Add(o);
        }

        public void Pop()
        {
            m_parentageStack.RemoveAt(m_parentageStack.Count - 1);
        }

        public ZALSATRADeserialiserBase UserDeserialisationContext => m_userDeserialisationContext;

        #region Error Handling

        /// <summary>
        /// Returns the exception instead of throwing it, so call sites write "throw
        /// ParseFailException(...)"; the reported position is m_index at that moment, which is why
        /// callers holding a local parser copy its Index into m_index first.
        /// </summary>
        public ZALSATRAJsonReaderException ParseFailException(string message)
        {
            var (col, lin) = DocumentOperations.OffsetToColumnAndLine(m_document, m_index);
            var parser = new ParseAssist(m_document, m_index);
            // GIT conflict detection:
            if (col == 1 && (parser.IsLiteralAsciiText("<<<<") || parser.IsLiteralAsciiText("====") || parser.IsLiteralAsciiText(">>>>")))
            {
                var exceptionString = $"{m_errorPrefixMessage}{PositionString}: Error: GIT conflict marker seen in file. Resolve conflicts and remove markers to continue.";
                return new ZALSATRAJsonReaderGitException(m_errorPrefixMessage, lin, exceptionString);
            }

            string exceptionMessage = $"{m_errorPrefixMessage}{PositionString}: Error: {message}";
            return new ZALSATRAJsonReaderException(m_errorPrefixMessage, col, lin, exceptionMessage);
        }

        /// <summary>
        /// Builds, but does not throw, the exception for a record whose parsed version differs from
        /// the one the caller needs; the message includes the compiler name given to the
        /// constructor.
        /// </summary>
        public ZALSATRAFastReaderRecordVersionMismatchException MismatchException(RecordHeader header, int versionRequired)
        {
            string exceptionMessage = @$"{m_errorPrefixMessage}{PositionString
                }: {m_compilerName} Error: Record version {header.Version} is different than that of this release: {versionRequired}";
            return new ZALSATRAFastReaderRecordVersionMismatchException(this, header.Version, versionRequired, exceptionMessage);
        }

        #endregion // Error Handling

        #region Other Static Public Methods

        public static RenveLix.GMNode ParseToDynamicTree(string filePath)
        {
            // The file path doubles as the error prefix, so parse errors name the file.
            return ParseToDynamicTree(File.ReadAllBytes(filePath), filePath);
        }

        public static RenveLix.GMNode ParseToDynamicTree(byte[] utf8FileImage, string pathToReportIfError)
        { 
            // A fresh, empty context is enough here, because the generic tree parse never consults
            // user deserialisation state.
            ZALSATRADeserialiserBase userContext = new();
            ZALSATRAJsonReader reader = new ZALSATRAJsonReader("ZALSATRA ParseToDynamicTree", utf8FileImage, userContext, pathToReportIfError);
            return reader.ParseToDynamicTree();
        }

        /// <summary>
        /// Recursive descent from the cursor that builds a dynamic node tree, testing null, bool,
        /// string, number, record and array in that order and throwing if none matches. The local
        /// parser is captured by the nested function and m_index is written only before a throw or
        /// once at the end, so errors point at the failing byte.
        /// </summary>
        public RenveLix.GMNode ParseToDynamicTree()
        {
            ParseAssist parser = new(m_document, m_index);
            RenveLix.GMNode output = recurse();

            RenveLix.GMNode recurse()
            {
                if (parser.IsKeyword("null"))
                    return null;

                {
                    var b = parser.IsBool(out bool value);
                    if (b)
                        return RenveLix.GMBool.Of(value);
                }

                {
                    var b = parser.IsString(out string value);
                    if (b)
                        return RenveLix.GMString.Of(value);
                }
            
                {
                    // The candidate check reports only the literal's length; the cursor is moved
                    // by len here, and the raw bytes are kept as text, so the number is stored as
                    // written rather than converted.
                    var b = parser.IsNumericCandidate(m_numericEvaluationArray, out int len);
                    if (b)
                    {
                        int startIndex = parser.Index;
                        parser.Index += len;
                        parser.SkipWhitespace();
                        string literalText = Encoding.UTF8.GetString(parser.Document, startIndex, len);
                        return RenveLix.GMNumber.OfLiterally(literalText);
                    }
                }

                if (parser.IsCharSymbol('{'))
                {
                    // The loop accepts an empty record, comma-separated properties and one
                    // trailing comma before the brace; for example {"a":1,"b":2,} ends when ",}"
                    // is matched after the 2.
                    var record = new RenveLix.GMRecord();
                    if (!parser.IsCharSymbol('}'))
                    {
                        for (; ; )
                        {
                            if(!parser.IsPropertyKeyWithAnyName(out string name))
                            {
                                m_index = parser.Index;
                                throw ParseFailException("Property key name expected in JSON record.");
                            }
                            RenveLix.GMNode value = recurse();
                            record.Add(name, value);

                            // The trailing-comma test has to run before the plain comma test,
                            // otherwise the comma would be consumed and the following } would then
                            // fail as a missing property key.
                            if (parser.IsNonStandardCommaThen('}'))
                                break;
                            if (!parser.IsCharSymbol('}'))
                            {
                                if (parser.IsCharSymbol(','))
                                    continue;
                                m_index = parser.Index;
                                // Reached when a value is followed by neither a comma nor the
                                // closing bracket, e.g. {"a":1 "b":2}.
                                throw ParseFailException("Comma expected.");
                            }
                            break;
                        }
                    }
                    return record;
                }

                if (parser.IsCharSymbol('['))
                {
                    // Same loop shape as for records, with elements in place of key/value pairs,
                    // so [1,2,] and [] are both accepted.
                    var array = new RenveLix.GMArray();
                    if (!parser.IsCharSymbol(']'))
                    {
                        for (; ; )
                        {
                            RenveLix.GMNode value = recurse();
                            array.Append(value);

                            if (parser.IsNonStandardCommaThen(']'))
                                break;
                            if (!parser.IsCharSymbol(']'))
                            {
                                if (parser.IsCharSymbol(','))
                                    continue;
                                m_index = parser.Index;
                                throw ParseFailException("Comma expected.");
                            }
                            break;
                        }
                    }
                    return array;
                }

                m_index = parser.Index;
                throw ParseFailException("Unrecognised content in tree");
            }

            // The whole tree has been consumed, so the shared cursor moves to just past it and the
            // reader can continue from there.
            m_index = parser.Index;
            return output;
        }

        public List<DeferredLinkAction> LinkingActions => m_deferredLinkingActions;

        /// <summary>
        /// Stores the action together with the current cursor position; nothing in this class runs
        /// these actions, they are only exposed through LinkingActions.
        /// </summary>
        public void DeferToLinkPhase(Action<object> linkAction)
        {
            m_deferredLinkingActions.Add(new DeferredLinkAction(linkAction, m_index));
        }

        public List<object> UserNotes => m_userNotes;

        public void RecordNotes(object o)
        {
            // Null notes are dropped silently, so UserNotes never holds a null entry.
            if(o != null)
                m_userNotes.Add(o);
        }

        #endregion

        #region Using the Parser
        public void ExpectPropertyKeyWithAnyName(out string propertyName)
        {
            // A leading comma is skipped first, so callers can ask for each field without handling
            // separators themselves.
            SkipCommaIfPresent();
            if(!IsPropertyKeyWithAnyName(out propertyName))
                throw ParseFailException("JSON property key (no particular name) expected.");
        }

        /// <summary>
        /// Reads the start of a record: either '{' followed by an optional "$tag": "vN" field, or
        /// json null. versionRequired -1 means the tag is mandatory and any version is accepted, 0
        /// accepts a record with no tag, and any other value must match exactly. For example
        /// {"$Foo":"v2", with required 2 returns version 2 and leaves the cursor on the next field.
        /// </summary>
        public RecordHeader Header(int versionRequired)
        {
            int startIndex = m_index;
            if (IsCharSymbol('{'))
            {
                int tagLoc = -1;
                TagFieldInfo tagFieldInfo = QuoteDollar();
                switch (tagFieldInfo)
                {
                    case TagFieldInfo.ParsedTagPresent:
                        // QuoteDollar leaves the cursor just after "$", so tagLoc marks where the
                        // tag name begins in the document.
                        tagLoc = m_index;
                        break;
                    case TagFieldInfo.TagFieldAbsent:
                    {
                        // With no tag the cursor stays just after '{', and the header carries
                        // version 0 and tag location -1.
                        var hdr = new RecordHeader(false, startIndex, -1, 0, m_document);
                        switch (versionRequired)
                        {
                            case 0:
                                return hdr;
                            case -1:
                                throw ParseFailException("A type tag field is required at the start of the JSON record, eg: \"$MyTypeName\": ...");
                            default:
                                throw MismatchException(hdr, versionRequired);
                        }
                    }
                    // An empty tag, "$", keeps tagLoc at -1 but still goes on to read the version
                    // field.
                    case TagFieldInfo.ParsedEmptyTag:
                        break;
                    default:
                        throw new Exception("Unrecognised return from \"$ parsing");
                }

                int versionParsed = ParseVersionField();
                if (versionParsed >= 0)
                {
                    var hdr = new RecordHeader(false, startIndex, tagLoc, versionParsed, m_document);
                    // With versionRequired -1 any parsed version is accepted; otherwise an
                    // untagged-version 0 ("") also has to equal the required value.
                    if (versionRequired != -1 && versionParsed != versionRequired)
                        throw MismatchException(hdr, versionRequired);
                    return hdr;
                }
                throw ParseFailException("Failed to parse tag-and-version field.");
            }
            // A null record consumes the keyword and returns a header with no document reference.
            if (IsNull())
                return new RecordHeader(true, startIndex, -1, 0, null);

            throw ParseFailException("Failed to parse record start.  \'{\' expected, or json 'null'.");
        }

        /// <summary>
        /// In leniency mode this may skip earlier unread fields to reach the name; in strict mode
        /// the name must be at the cursor. Either way false means nothing past an optional comma
        /// was consumed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsPropertyName(string fieldName)
        {
            SkipCommaIfPresent();
            if(ParsingDeveloperLeniencyMode)
                return FastForwardAlphabeticallyToFieldNameOrGreater(fieldName);
            return IsProperty(fieldName);
        }

        /// <summary>
        /// Strict mode throws when the field is missing, but leniency mode can still return false,
        /// so callers have to honour the result.
        /// </summary>
        public bool ExpectPropertyName(string fieldName)
        {
            SkipCommaIfPresent();
            if (ParsingDeveloperLeniencyMode)
                return FastForwardAlphabeticallyToFieldNameOrGreater(fieldName);
            Expect(IsProperty(fieldName), $"Field \"{fieldName}\":");
            return true;
        }

        /// <summary>
        /// Accepts either '{' or null, but when null is seen the cursor is restored to before it,
        /// so null stays unconsumed for a later check such as IsNull.
        /// </summary>
        public void ObjectStart()
        {
            int startIndex = m_index;
            if (!IsNull())
                Expect(IsCharSymbol('{'), "JSON record opening curly bracket {");
            else
                m_index = startIndex;
        }

        /// <summary>
        /// In leniency mode any fields the caller did not read are skipped before the closing brace
        /// is required again.
        /// </summary>
        public void ObjectEnd()
        {
            SkipCommaIfPresent();
            if (!IsCharSymbol('}'))
            {
                if (ParsingDeveloperLeniencyMode)
                {
                    FastForwardPastAllRemainingFields();
                    if (IsCharSymbol('}'))
                        return;
                }
                throw ParseFailException("End of JSON object bracket } expected.");
            }
        }

        public void ArrayStart() => Expect(IsCharSymbol('['), "JSON array open square bracket [");

        public void ExpectComma() => Expect(IsCharSymbol(','), "Comma");

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsArrayEnd()
        {
            SkipCommaIfPresent();
            return IsCharSymbol(']');
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsObjectEnd()
        {
            SkipCommaIfPresent();
            return IsCharSymbol('}');
        }

        public void ExpectDateTime(out DateTime result)
        {
            if (!IsDateTime(out result))
                throw ParseFailException("Date+time expected.");
        }

        /// <summary>
        /// Narrowing is checked by casting and comparing: 200 becomes (sbyte)-56, which differs
        /// from 200 and fails, while -5 survives. On that failure the number has already been
        /// consumed, so the error position is just after it.
        /// </summary>
        public void ExpectSByte(out sbyte result)
        {
            if (IsLong(out long value))
            {
                var narrow = (sbyte)value;
                if (narrow == value)
                {
                    result = narrow;
                    return;
                }
            }
            throw ParseFailException("Signed 8-bit integer number expected.");
        }

        public void ExpectInt16(out Int16 result)
        {
            if (IsLong(out long value))
            {
                var narrow = (Int16)value;
                if (narrow == value)
                {
                    result = narrow;
                    return;
                }
            }
            throw ParseFailException("Signed 16-bit integer number expected.");
        }

        public void ExpectInt32(out int result)
        {
            if (IsLong(out long value))
            {
                var narrow = (int)value;
                if (narrow == value)
                {
                    result = narrow;
                    return;
                }
            }
            throw ParseFailException("Signed 32-bit integer number expected.");
        }

        /// <summary>
        /// Parses straight into long with a local parser, since no narrowing check is needed.
        /// </summary>
        public void ExpectInt64(out Int64 result)
        {
            var parser = new ParseAssist(m_document, m_index);
            if (parser.IsLong(out result))
            {
                m_index = parser.Index;
                return;
            }
            throw ParseFailException("Signed 64-bit integer number expected.");
        }

        /// <summary>
        /// Same cast-and-compare check on the unsigned value: 300 becomes (byte)44, which differs
        /// from 300 and fails.
        /// </summary>
        public void ExpectByte(out byte result)
        {
            if (IsULong(out ulong value))
            {
                var narrow = (byte)value;
                if (narrow == value)
                {
                    result = narrow;
                    return;
                }
            }
            throw ParseFailException("Unsigned 8-bit number expected.");
        }

        public void ExpectUint16(out UInt16 result)
        {
            if (IsULong(out ulong value))
            {
                var narrow = (UInt16)value;
                if (narrow == value)
                {
                    result = narrow;
                    return;
                }
            }
            throw ParseFailException("Unsigned 16-bit number expected.");
        }

        public void ExpectUint32(out uint result)
        {
            if (IsULong(out ulong value))
            {
                var narrow = (uint)value;
                if (narrow == value)
                {
                    result = narrow;
                    return;
                }
            }
            throw ParseFailException("Unsigned 32-bit number expected.");
        }

        public void ExpectUint64(out UInt64 result)
        {
            var parser = new ParseAssist(m_document, m_index);
            if (parser.IsULong(out result))
            {
                m_index = parser.Index;
                return;
            }
            throw ParseFailException("Unsigned 64-bit number expected.");
        }

        public void ExpectSingle(out float result)
        {
            var parser = new ParseAssist(m_document, m_index);
            if (parser.IsFloat(m_numericEvaluationArray, out result))
            {
                m_index = parser.Index;
                return;
            }
            throw ParseFailException("Floating point number (32-bit float) expected.");
        }

        public void ExpectDouble(out double result)
        {
            var parser = new ParseAssist(m_document, m_index);
            if (parser.IsDouble(m_numericEvaluationArray, out result))
            {
                m_index = parser.Index;
                return;
            }
            throw ParseFailException("Floating pointer number (64-bit double) expected.");
        }

        public void ExpectBool(out bool result)
        {
            var parser = new ParseAssist(m_document, m_index);
            if (parser.IsBool(out result))
            {
                m_index = parser.Index;
                return;
            }
            throw ParseFailException("true or false expected.");
        }

        public void ExpectString(out string result)
        {
            if (!IsString(out result))
                throw ParseFailException("A string enclosed in quotation marks is expected.");
        }

        /// <summary>
        /// Length is measured in UTF-16 code units, so a character outside the Basic Multilingual
        /// Plane (two units) is rejected along with multi-character strings.
        /// </summary>
        public void ExpectChar(out char result)
        {
            if (IsString(out string str))
            {
                if (str.Length == 1)
                {
                    result = str[0];
                    return;
                }
                throw ParseFailException("The string must be a single character, which can encode as a 16-bit character type.");
            }

            throw ParseFailException("A string containing a single character is expected.");
        }

        /// <summary>
        /// Consumes the keyword only on a match; otherwise the cursor is untouched.
        /// </summary>
        public bool IsNull()
        {
            var parser = new ParseAssist(m_document, m_index);
            if (parser.IsKeyword("null"))
            {
                m_index = parser.Index;
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Expect(bool condition, string message)
        {
            // The message is completed with " expected.", so callers pass only the noun, e.g.
            // "Comma".
            if (!condition)
                throw ParseFailException(message + " expected.");
        }

        #endregion
        #region Implementation Code

        /// <summary>
        /// Assumes fields are written in ascending case-insensitive ordinal order. Seeking "b"
        /// through "a":1,"c":2 reads "a", skips its value, then reads "c", which sorts after "b",
        /// so the cursor returns to before ",\"c\"" and the result is false.
        /// </summary>
        private bool FastForwardAlphabeticallyToFieldNameOrGreater(string fieldName)
        {
            // Will repeatedly skip fields until reaching a field whose name is equal, or comes after the field being sought in alphabetical order.
            for (;;)
            {
                // Captured before the comma skip, so restoring it also puts back the separator in
                // front of the key that sorted after.
                int startingPosition = m_index;
                SkipCommaIfPresent();
                if (!IsPropertyKeyWithAnyName(out string seenPropertyName))
                    return false;
                int comparison = string.Compare(seenPropertyName, fieldName, StringComparison.OrdinalIgnoreCase); // Case insensitive ordering will keep C# and JavaZALSATRA[1] compatible For now.
                if (comparison == 0)
                    return true;
                else if (comparison > 0)
                {
                    m_index = startingPosition;
                    return false;
                }

                // Values of unwanted fields, including nested records and arrays, are consumed by
                // walking them with a visitor that does nothing.
                VisitSubtree(SubtreeSkippingVisitor.StaticSubtreeSkippingVisitor);
            }
        }

	    /// <summary>
	    /// Skips every remaining key/value pair and stops at the first thing that is not a property
	    /// key, normally the closing brace.
	    /// </summary>
	    private void FastForwardPastAllRemainingFields()
	    {
            for(;;)
            {
                SkipCommaIfPresent();
                if (!IsPropertyKeyWithAnyName(out var ignore))
                    break;
                VisitSubtree(SubtreeSkippingVisitor.StaticSubtreeSkippingVisitor);
            }
	    }

        /// <summary>
        /// Detects the opening "$ of a tag field. The cursor moves only on a match, ending just
        /// after the $, and a quote right after the $ (checked without consuming it) marks an empty
        /// tag.
        /// </summary>
        private TagFieldInfo QuoteDollar()
        {
            ParseAssist parser = new(m_document, m_index);

            if (parser.IsNextChar('\"') && parser.IsNextChar('$'))
            {
                if (parser.IsLookahead('\"'))
                {
                    m_index = parser.Index;
                    return TagFieldInfo.ParsedEmptyTag;
                }
                m_index = parser.Index;
                return TagFieldInfo.ParsedTagPresent;
            }
            return TagFieldInfo.TagFieldAbsent;
        }
    
        /// <summary>
        /// Reads the rest of the tag field from the cursor: it skips to the quote closing the tag
        /// name, then expects ':' and a quoted version that is either "vN" or empty. It returns N,
        /// 0 for "", or -1 with the cursor unchanged.
        /// </summary>
        private int ParseVersionField()
        {
            int parseVersionFieldAndReturnState()
            {
                var parser = new ParseAssist(m_document, m_index);
                parser.AdvanceUntilCharOrEnd('\"');
                
                if (parser.AtEnd()) 
                    return -1;

                parser.IsNextChar('\"');
                parser.SkipWhitespace();
                if (!parser.IsNextChar(':')) 
                    return -1;
                parser.SkipWhitespace();
                if (!parser.IsNextChar('\"')) 
                    return -1;

                if (parser.IsNextChar('v'))
                {
                    // The subtraction is unsigned, so v0 wraps to the largest ulong and fails; the
                    // accepted range is 1 through MaxVersion.
                    if (parser.IsULong(out ulong version) && (version - 1) < ZALSATRATagAndVersionInfo.MaxVersion)
                    {
                        if (!parser.IsNextChar('\"'))
                            return -1;
                        parser.SkipWhitespace();

                        // Skip trailing comma if present
                        if (parser.IsNextChar(','))
                            parser.SkipWhitespace();

                        m_index = parser.Index;
                        return (int)version;
                    }
                }
                else
                {
                    if (parser.IsNextChar('\"'))
                    { 
                        parser.SkipWhitespace();
                        
                        // Skip trailing comma if present
                        if (parser.IsNextChar(','))
                            parser.SkipWhitespace();

                        m_index = parser.Index;
                        // Any other quoted text, such as "abc", falls through to -1 because
                        // neither branch matches it.
                        return 0; // \"\" version indicates "undefined version interpretation"
                    }
                }

                return -1;
            }
            return parseVersionFieldAndReturnState();
        }


        /// <summary>
        /// Single-token probe that commits the cursor only on a match; most private helpers below
        /// follow the same pattern.
        /// </summary>
        private bool IsCharSymbol(char ch)
        {
            var parser = new ParseAssist(m_document, m_index);
            if( parser.IsCharSymbol(ch) )
            {
                m_index = parser.Index;
                return true;
            }
            return false;
        }

        private bool IsPropertyKeyWithAnyName(out string propertyName)
        {
            var parser = new ParseAssist(m_document, m_index);
            // Both the quoted key and its colon must match, otherwise nothing is consumed.
            if (parser.IsString(out propertyName) && parser.IsCharSymbol(':'))
            {
                m_index = parser.Index;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches the name as literal ASCII bytes between quotes, with no escape handling. Because
        /// the closing quote is required right after the name, seeking "ab" does not match "abc".
        /// </summary>
        private bool IsProperty(string expectedPropertyName)
        {
            ParseAssist parser = new(m_document, m_index);
            if (!parser.IsNextChar('\"'))
            { 
                return false;
            }
            if (!parser.IsLiteralAsciiText(expectedPropertyName))
            {
                return false;
            }
            if (!parser.IsNextChar('\"'))
            { 
                return false;
            }

            parser.SkipWhitespace();

            if (!parser.IsNextChar(':'))
            {
                return false;
            }

            parser.SkipWhitespace();
            m_index = parser.Index;
            return true;
        }

        
        private bool IsString(out string str)
        {
            var parser = new ParseAssist(m_document, m_index);
            if (parser.IsString(out str))
            {
                m_index = parser.Index;
                return true;
            }
            // Set to null explicitly on failure, so callers see a defined value whatever the
            // parser left behind.
            str = null;
            return false;
        }

        /// <summary>
        /// The result is ignored, which makes a comma optional wherever this is called.
        /// </summary>
        private void SkipCommaIfPresent() => IsCharSymbol(',');

        private bool IsLong(out long value)
        {
            var parser = new ParseAssist(m_document, m_index);
            var b = parser.IsLong(out value);
            if (b)
                m_index = parser.Index;
            return b;
        }

        private bool IsULong(out ulong value)
        {
            var parser = new ParseAssist(m_document, m_index);
            var b = parser.IsULong(out value);
            if (b)
                m_index = parser.Index;
            return b;
        }

        private bool IsDateTime(out DateTime dateTime)
        {
            var parser = new ParseAssist(m_document, m_index);
            // The text must be both a JSON string and a date in invariant culture; otherwise
            // nothing is consumed, not even the string. The result is adjusted to UTC.
            if (parser.IsString(out string str) &&
                DateTime.TryParse(str, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out dateTime))
            {
                m_index = parser.Index;
                return true;
            }
            dateTime = default;
            return false;
        }
        

        
        /// <summary>
        /// Walks one value from the cursor and reports it to the visitor. Records and arrays hand
        /// the visitor a callback, and the parser moves through their contents only if the visitor
        /// invokes it; likewise each field and element is parsed only when the visitor calls the
        /// recurse callback it is given.
        /// </summary>
        public void VisitSubtree(ITreeVisitor visitor)
        {
            ParseAssist parser = new(m_document, m_index);

            void recurse()
            {
                if (parser.IsKeyword("null"))
                {
                    visitor.Null();
                    return;
                }
                
                if( parser.IsBool(out bool value) )
                { 
                    visitor.Bool(value);
                    return;
                }

                if( parser.IsString(out string str))
                {
                    visitor.String(str);
                    return;
                }

                // As in ParseToDynamicTree, numbers reach the visitor as their literal text, not
                // as converted values.
                if(parser.IsNumericCandidate(m_numericEvaluationArray, out int len))
                {
                    int startIndex = parser.Index;
                    parser.Index += len;
                    parser.SkipWhitespace();
                    string literalText = Encoding.UTF8.GetString(parser.Document, startIndex, len);
                    visitor.Numeric(literalText);
                    return;
                }

                if( parser.IsCharSymbol('{'))
                {
                    visitor.Record(recordRecurse);
                    return;
                }

                if( parser.IsCharSymbol('[') )
                {
                    visitor.Array(arrayRecurse);
                    return;
                }

                m_index = parser.Index;
                throw ParseFailException("Unrecognised content in tree");
            }

            void recordRecurse()
            {
                if (!parser.IsCharSymbol('}'))
                {
                    for(;;)
                    {
                        if(!parser.IsPropertyKeyWithAnyName(out string name))
                        { 
                            m_index = parser.Index;
                            throw ParseFailException("Property key name expected in JSON record.");
                        }

                        visitor.Field(name, recurse);

                        // Comma and trailing-comma handling matches ParseToDynamicTree, so both
                        // the tree builder and the visitors accept the same syntax.
                        if (parser.IsNonStandardCommaThen('}'))
                            break;
                        if (!parser.IsCharSymbol('}'))
                        {
                            if (parser.IsCharSymbol(','))
                                continue;
                            m_index = parser.Index;
                            throw ParseFailException("Comma expected.");
                        }
                        break;
                    }
                }
            }

            void arrayRecurse()
            {
                if (!parser.IsCharSymbol(']'))
                {
                    for (;;)
                    {
                        visitor.Element(recurse);

                        if (parser.IsNonStandardCommaThen(']'))
                            break;
                        if (!parser.IsCharSymbol(']'))
                        {
                            if (parser.IsCharSymbol(','))
                                continue;
                            m_index = parser.Index;
                            throw ParseFailException("Comma expected.");
                        }
                        break;
                    }
                }
            }

            recurse();
            // The cursor is committed only after the whole subtree has been walked.
            m_index = parser.Index;
        }

        #endregion
        #region Data

        /// <summary>
        /// The whole UTF-8 image; every probe reads it through a ParseAssist positioned at m_index.
        /// </summary>
        private byte[] m_document;
        /// <summary>
        /// The single cursor shared by all members; it only moves when a probe succeeds or when an
        /// error position is recorded.
        /// </summary>
        private int m_index;
        private ZALSATRADeserialiserBase m_userDeserialisationContext;

        private List<object> m_parentageStack = new();
        private List<DeferredLinkAction> m_deferredLinkingActions = new();
        private List<object> m_userNotes = new();
        private char[] m_numericEvaluationArray;
        private string m_errorPrefixMessage;

        #endregion
        #region Local Helper Types

        /// <summary>
        /// The three outcomes QuoteDollar can report to Header.
        /// </summary>
        private enum TagFieldInfo
        {
            TagFieldAbsent,
            ParsedEmptyTag,
            ParsedTagPresent
        }
        #endregion
    }

    internal static class ParseAssistJsonExtension
    {
        /// <summary>
        /// Works on a value copy of the caller's parser struct and copies back only the Index, so a
        /// string not followed by a colon leaves the caller's parser where it was.
        /// </summary>
        internal static bool IsPropertyKeyWithAnyName(this ref ParseAssist clientParser, out string  propertyName)
        {
            var parser = clientParser;
            if (parser.IsString(out propertyName) && parser.IsCharSymbol(':'))
            {
                clientParser.Index = parser.Index;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches a comma followed directly by the closing character, as in ",]". If the comma is
        /// followed by anything else, nothing is consumed and the caller's own comma test takes
        /// over.
        /// </summary>
        internal static bool IsNonStandardCommaThen(this ref ParseAssist clientParser, char ch)
        {
            var parser = clientParser;
            if (parser.IsCharSymbol(',') && parser.IsCharSymbol(ch))
            {
                clientParser.Index = parser.Index;
                return true;
            }
            return false;
        }
    }

    #region Parser Exceptions

    /// <summary>
    /// An exception object for representing the JsonReader grammar failed on the JSON file.
    /// </summary>
    public class ZALSATRAJsonReaderException : Exception, IExceptionHeading
    {
        /// <summary>
        /// Filled from the reader's error prefix, e.g. the file path when ParseToDynamicTree was
        /// given one.
        /// </summary>
        public readonly string Location;
        public readonly uint Column;
        public readonly uint Line;

        public ZALSATRAJsonReaderException(string location, uint column, uint line, string message)
            : base(message)
        {
            Location = location;
            Column = column;
            Line = line;
        }

        public string GetHeading() => "The JSON file reader encountered parsing errors";
    }

    public class ZALSATRAJsonReaderGitException : ZALSATRAJsonReaderException, IExceptionHeading
    {
        /// <summary>
        /// The column is fixed at 1 because conflict markers are only recognised at the start of a
        /// line.
        /// </summary>
        public ZALSATRAJsonReaderGitException(string location, uint line, string message) : base(location, 1, line, message) { }

        /// <summary>
        /// The class lists IExceptionHeading again, so calls through the interface reach this
        /// heading, while calls through a ZALSATRAJsonReaderException reference get the base
        /// heading.
        /// </summary>
        public new string GetHeading() => "The JSON file reader encountered GIT conflict markers";
    }

    public class ZALSATRAFastReaderRecordVersionMismatchException : Exception, IExceptionHeading
    {
        public readonly int VersionPresented;
        public readonly int VersionRequired;
        /// <summary>
        /// Presented version 3 with required version 2 gives NeedDowngrade; when the two are equal,
        /// neither property is true.
        /// </summary>
        public bool NeedDowngrade => VersionRequired < VersionPresented;
        public bool NeedUpgrade => VersionRequired > VersionPresented;

        public ZALSATRAFastReaderRecordVersionMismatchException(ZALSATRAJsonReader rdr, int versionPresented, int versionRequired, string message)
            : base(message)
        {
            VersionPresented = versionPresented;
            VersionRequired = versionRequired;
        }

        public string GetHeading() => "A resource or record version does not match the IDE you are using.";
    }
    #endregion
}
