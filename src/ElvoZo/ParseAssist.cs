/*
 * A forward-only cursor over a UTF-8 JSON byte array, with extension methods that recognise
 * punctuation, strings and integers. Each matcher tests the byte at Index and advances only when
 * it matches, so callers can try alternatives in turn and fall through on false. The extension
 * matchers also skip the whitespace after a consumed token, which leaves Index on the next
 * significant byte. ParseAssist is a struct, so the extensions take it by ref; that way their
 * moves reach the caller's copy.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace ElvoZo
{
	[DebuggerDisplay("{DebugHoverSummary,nq}")]
	internal struct ParseAssist
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParseAssist(byte[] document, int index)
		{
			Document = document;
			Index = index;
			// Cached once. Document is readonly, so its length cannot change under the cursor.
			documentLength = Document.Length;
		}
		public readonly byte[] Document;
		private readonly int documentLength;
		/// <summary>
		/// Public and writable, so code can set it directly, as StringKind does to commit a match.
		/// </summary>
		public int Index;
		public int RemainingLength { get { return documentLength - Index; } }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SkipWhitespace()
		{
			// Treats every byte up to 32 as whitespace, including all ASCII control characters,
			// which is wider than JSON's four whitespace characters. Bytes of multi-byte UTF-8
			// sequences are all above 127 and are never skipped.
			while (Index < documentLength && Document[Index] <= 32)// 32 is the space character in ASCII
				Index++;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int Peek()
		{
			// Returns -1 at the end, so the result can't be confused with any byte value 0..255.
			return (Index >= documentLength ) ? -1 : Document[Index];
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsNextChar(char ch)
		{
			if (Index < documentLength && Document[Index] == ch)
			{
				Index++;
				return true;
			}
			return false;
		}
		public delegate bool AsciiCharMatchFunction(byte b);
		public bool MatchAsciiCharUsing(AsciiCharMatchFunction f)
		{
			if (Index < documentLength && f(Document[Index]))
			{
				Index++;
				return true;
			}
			return false;
		}
		public bool IsLiteralAsciiText(string s)
		{
			int i = Index;
			// don't use 'for' because we might need to update the index
			int start = i;
			int end = i + s.Length;
			// A literal running past the end fails without reading, which keeps Document[i] in
			// range.
			if (end > documentLength)
				return false;
			while (i < end)
			{
				// Compares each char with one byte, so s must be ASCII. Index is written only
				// after the whole text matched, so a partial match leaves the cursor where it was.
				if (s[i - start] != (char)Document[i])
					return false;
				i++;
			}
			Index = i;
			return true;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsLookahead(char ch)
		{
			return (Index < documentLength && Document[Index] == (byte)ch);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int NextChar()
		{
			if (Index >= documentLength)
				return -1;
			Index++;
			return Document[Index - 1];
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsNextCharInRange(byte start, byte inclusiveEnd, ref byte result)
		{
			// On failure result is zeroed and Index is unchanged. For example, with start '0' and
			// inclusiveEnd '9', a byte '7' is stored and consumed while 'x' is not.
			if (Index >= Document.Length)
				result = 0;
			else
			{
				var ch = Document[Index];
				if (ch >= start && ch <= inclusiveEnd)
				{
					result = ch;
					Index++;
					return true;
				}
			}
			result = 0;
			return false;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Advance()
		{
			if (Index < documentLength)
				Index++;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Advance(int count)
		{
			// Moves only when count is positive and strictly less than RemainingLength. Any other
			// count leaves Index unchanged.
			if (count > 0 && count < RemainingLength)
				Index += count;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void AdvanceUntilCharOrEnd(char ch)
		{
			// Stops on the character without consuming it, or at the end of the document.
			while (Index < documentLength && Document[Index] != (byte)ch)
				Index++;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool AtEnd()
		{
			return Index >= documentLength;
		}
		
		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		internal string DebugHoverSummary
		{
			get
			{
				// Shows up to 10 bytes before the cursor and 80 after it, with <|> marking Index
				// and ellipses where the window is cut.
				int indexStart = Math.Max(Index - 10, 0);
				int indexEnd = Math.Min(Index + 80, documentLength);
				var before = DocumentOperations.Cutout(Document, indexStart, Index);
				var after = DocumentOperations.Cutout(Document, Index, indexEnd);
				var ellipsisBefore = indexStart>0 ? "..." : "";
				var ellipsisAfter = indexEnd<documentLength ? "..." : "";
				return $"Parser index [{Index}], at (line,col={PositionString}):  {ellipsisBefore}{before}<|>{after}{ellipsisAfter}";
			}
		}

		// This is much more expensive than Index!
		internal string PositionString
		{
			get
			{
				(var c,var l) = DocumentOperations.OffsetToColumnAndLine(Document, Index);
				return $"({l},{c})";
			}
		}
	}
	internal static class ParseAssistCharExtensions
	{
		internal static bool IsCharSymbol(this ref ParseAssist parser, char ch)
		{
			// Consumes ch and any whitespace after it. On a mismatch nothing moves.
			if (parser.IsNextChar(ch))
			{
				parser.SkipWhitespace();
				return true;
			}
			return false;
		}
	}
	internal static class ParseAssistStringExtensions
	{
		internal enum StringIdentification { NotAString, OrdinaryString, StringWithBackslash }
		internal static StringIdentification StringKind(this ref ParseAssist clientParser, out int endIndex)
		{
			// Scanning works on a copy, so the caller's Index moves only on a complete,
			// well-formed string. Every failure path returns without touching clientParser.
			var parser = clientParser; // copy
			if (parser.IsNextChar('"'))
			{
				var result = StringIdentification.OrdinaryString;
				while (!parser.AtEnd())
				{
					if (parser.IsNextChar('"'))
					{
						// endIndex is the position of the closing quote, so the content runs from
						// the opening quote plus one up to endIndex, exclusive.
						endIndex = parser.Index - 1;
						parser.SkipWhitespace();
						clientParser.Index = parser.Index;
						return result;
					}
					// Only escapes are checked. Other bytes, including raw control characters, are
					// accepted as they are.
					if (parser.IsNextChar('\\'))
					{
						result = StringIdentification.StringWithBackslash;
						switch (parser.NextChar())
						{
							case '"':
							case '\\':
							case '/':
							case 'b':
							case 'f':
							case 'n':
							case 'r':
							case 't':
							continue; // while
							case 'u': // \ u four-hex-digits
								if (parser.MatchAsciiCharUsing(IsHex))
									if (parser.MatchAsciiCharUsing(IsHex))
										if (parser.MatchAsciiCharUsing(IsHex))
											if (parser.MatchAsciiCharUsing(IsHex))
												continue; // while
								break;
						}
						break;
					}
					parser.Advance();
				}
			}
			endIndex = -1;
			return StringIdentification.NotAString;
		}
		public static bool IsHex(byte c)
		{
			if (c >= '0' && c <= '9') return true;
			if (c >= 'A' && c <= 'F') return true;
			if (c >= 'a' && c <= 'f') return true;
			return false;
		}
		// Response should examine Index to determine what was returned. Index is always moved if successful,
		// is never moved if fail.
		public static bool IsString(this ref ParseAssist parser, out string str)
		{
			// Assumes Index is on the opening quote. The start is read before StringKind moves
			// Index.
			var start = parser.Index + 1;
			var kind = parser.StringKind(out var end);
			if (kind == StringIdentification.OrdinaryString)
			{
				// Content bytes are decoded as UTF-8 before escapes are processed. For the content
				// a\nb the decoded text is 4 chars, and unescaping yields 3.
				str = Encoding.UTF8.GetString(parser.Document, start, end - start);
				return true;
			}
			if (kind == StringIdentification.StringWithBackslash)
			{
				str = UnescapeJsonString(Encoding.UTF8.GetString(parser.Document, start, end - start));
				return true;
			}
			str = null;
			return false;
		}

		private static string UnescapeJsonString(string sourceString)
		{
			var sourceLength = sourceString.Length;
			// Tighter than parser.RemainingLength - we can't ever store more characters than we started with 
			var tempArray = new char[sourceLength];
			var targetIndex = 0;
			int c = 0;
			while (c < sourceLength)
			{
				var ch = sourceString[c];
				if (ch != '\\')
				{
					tempArray[targetIndex++] = ch;
					c++;
				}
				else
				{
					// c + 1 is in range because StringKind already rejected any string whose
					// backslash has no following escape character.
					var ch2 = sourceString[c + 1];
					if (ch2 == '"')
						tempArray[targetIndex++] = '"';
					else if (ch2 == '\\')
						tempArray[targetIndex++] = '\\';
					else if (ch2 == '/')
						tempArray[targetIndex++] = '/';
					else if (ch2 == 'b')
						tempArray[targetIndex++] = '\b';
					else if (ch2 == 'f')
						tempArray[targetIndex++] = '\f';
					else if (ch2 == 'n')
						tempArray[targetIndex++] = '\n';
					else if (ch2 == 'r')
						tempArray[targetIndex++] = '\r';
					else if (ch2 == 't')
						tempArray[targetIndex++] = '\t';
					else if (ch2 == 'u')
					{
						tempArray[targetIndex++] = (char)int.Parse(sourceString.AsSpan(c + 2, 4), NumberStyles.HexNumber);
						c += 4;
					}
					else
						throw new Exception($"Unrecognised JSON string escape sequence character '{ch2}' at index {c+1} in '{sourceString}'.");
					c += 2;
				}
			}
			return new(tempArray.AsSpan(0, targetIndex));
		}
	}
	internal static class ParseAssistIntegerExtensions
	{
		// returns 0 if not a 64 bit integer
		internal static bool IsLong(this ref ParseAssist parser, out Int64 value)
		{
			// Reads an optional '-' and digits only, with no fraction or exponent. So 12.5 yields
			// 12, with Index left on the '.'.
			var index0 = parser.Index;
			ulong result = 0;
			var hasMinus = parser.IsNextChar('-');
			while (!parser.AtEnd())
			{
				// Subtracting '0' and casting to uint maps every non-digit, including bytes below
				// '0', to a value of 10 or more.
				uint d = (uint)(parser.Peek() - '0');
				if (d >= 10)
					break;
				parser.Advance();
				try
				{
					// The magnitude is accumulated unsigned so that 2^63 fits, which lets
					// -9223372036854775808 (long.MinValue) be read. A magnitude above
					// ulong.MaxValue fails.
					result = checked(result * 10 + d);
				}
				catch (System.OverflowException)
				{
					value = 0;
					return false;
				}
			}
			Int64 intRes;
			if (hasMinus)
			{
				// A lone '-' with no digits fails, as does a negative magnitude above 2^63.
				if (parser.Index == index0 + 1 || result > Int64.MaxValue + (ulong)1)
				{
					value = 0;
					return false;
				}
				intRes = -unchecked((Int64)result);
			}
			else
			{
				if (result > Int64.MaxValue)
				{
					value = 0;
					return false;
				}
				intRes = unchecked((Int64)result);
			}
			// With neither a minus sign nor digits, Index hasn't moved and nothing is read.
			if (parser.Index > index0)
			{
				parser.SkipWhitespace();
				value = intRes;
				return true;
			}
			value = 0;
			return false;
		}
		internal static bool IsULong(this ref ParseAssist parser, out UInt64 value)
		{
			// Same digit loop as IsLong but without a sign, so the full range up to ulong.MaxValue
			// is accepted.
			var index0 = parser.Index;
			ulong result = 0;
			while (!parser.AtEnd())
			{
				uint d = (uint)(parser.Peek() - '0');
				if (d >= 10)
					break;
				parser.Advance();
				try
				{
					result = checked(result * 10 + d);
				}
				catch (System.OverflowException)
				{
					value = 0;
					return false;
				}
			}
			if (parser.Index > index0)
			{
				parser.SkipWhitespace();
				value = result;
				return true;
			}
			value = 0;
			return false;
		}
	}
}
