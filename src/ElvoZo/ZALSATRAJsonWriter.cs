/*
 * Builds indented JSON text byte by byte into a growing buffer, and serialises trees of GMNode
 * values. Callers drive it with StartRecord, then NamedField and a value write for each field,
 * then EndRecord, or with the array and dictionary helpers. Commas, newlines and indentation are
 * decided from the last non-whitespace byte already written and from an indent level that brackets
 * raise and lower. Inside array and dictionary bodies, line breaks come only from the element
 * loop, so records nested there are written on one line. A parentage stack that callers push and
 * pop is kept alongside the writer and never affects the output.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using QuariLia;



namespace ElvoZo
{
	[DebuggerDisplay("{DebugHoverSummary,nq}")]
	public class ZALSATRAJsonWriter
	{
		public ZALSATRAJsonWriter(string compilerName, Object fileRootNode)
		{
			m_compilerName = compilerName;
			m_fileRootNode = fileRootNode;
		}
		public ZALSATRAJsonWriterException WriteFailException(string s)
		{
			return new ZALSATRAJsonWriterException(this, s);
		}
		public Object FileRootNode { get { return m_fileRootNode; } }
		public List<Object> ParentageStack { get { return m_parentageStack; } }
		public void Push(Object o) { m_parentageStack.Add(o); }
		public void Pop() { m_parentageStack.RemoveAt(m_parentageStack.Count - 1); }
		public byte[] FileImage { get { 
				// Refuses to hand out the bytes while an array or dictionary body is still being
				// written, since the text is incomplete then.
				if (!m_OutsideAllArrays)
					throw new Exception("ZALSATRAJsonWriter: Unexpectedly still in array mode");
				return m_charBuffer.ToArray(); } }
		/// <summary>
		/// By default the last field or element keeps its comma. When this is false, that comma is
		/// overwritten with a space at the closing bracket.
		/// </summary>
		public bool EmitTrailingComma { get; set; } = true;
		private List<Object> m_parentageStack = new List<object>();
		private List<byte> m_charBuffer = new List<byte>(4000);
		private string m_compilerName;
		private int m_IndentDelta = 2;
		/// <summary>
		/// Nesting depth. Each level emits m_IndentDelta (2) spaces.
		/// </summary>
		private Int64 m_IndentCount = 0;
		/// <summary>
		/// False while an array or dictionary body is being written, which suppresses the automatic
		/// newlines of PossibleNewLineAndIndent.
		/// </summary>
		private bool m_OutsideAllArrays = true;
		private Object m_fileRootNode;
		private bool IndentPending { get {
				var i = m_charBuffer.Count;
				return i == 0 || m_charBuffer[i - 1] == '\n';
			} }
		private static bool IsWhitespace(byte b) { return b == ' ' || b == '\t' || b == '\r' || b == '\n'; }
		private int PreviousNonWhitespaceCharIndex { get {
				int i = m_charBuffer.Count;
				while (i > 0 && IsWhitespace(m_charBuffer[i - 1]))
					i--;
				// -1 when the buffer is empty or holds only whitespace. PreviousNonWhitespaceChar
				// then reports 0.
				return i == 0 ? -1 : i - 1;
			} }
		private byte PreviousNonWhitespaceChar { get {
				int i = PreviousNonWhitespaceCharIndex;
				return (i == -1) ? (byte)0 : m_charBuffer[i];
			} }
		private void EmitIndent()
		{
			Int64 n = m_IndentCount * m_IndentDelta;
			for (int i = 0; i < n; i++)
				m_charBuffer.Add((byte)' ');
		}
		private void EmitNewLineAndIndent()
		{
			AddAscii('\n');
			EmitIndent();
		}
		private void PossibleNewLineAndIndent()
		{
			// No newline at the very start of the buffer, so the output doesn't begin with a blank
			// line.
			if (m_OutsideAllArrays && m_charBuffer.Count > 0)
				EmitNewLineAndIndent();
		}
		private void AddAscii(char ch)
		{
			m_charBuffer.Add((byte)ch);
		}
		public static string EscapeForJson(string text)
		{
			// Backslashes are doubled first, so the backslashes added by later replacements aren't
			// doubled again. Other control characters below 32, and '/', pass through unchanged.
			return text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t").Replace("\b", "\\b").Replace("\f", "\\f").Replace("\"", "\\\"");
		}
		private void WithHorizontalFormattingDo<T>(IEnumerable<T> source, char openBracket, char closeBracket, Action<T> writeElementValue)
		{
			// The flag is saved and restored so that nested calls hand back the outer state.
			bool oldOutside = m_OutsideAllArrays;
			m_OutsideAllArrays = false;
			Bracket(openBracket);
			// Count() and the foreach both enumerate source, so it must yield the same items
			// twice.
			int nElements = source.Count();
			int i = 0;
			foreach (var item in source)
			{
				EmitNewLineAndIndent();
				writeElementValue(item);
				i++;
				if (EmitTrailingComma || i != nElements)
					AddAscii(',');
			}
			// The indent drops before the closing newline so the closer lines up with the opener.
			// An empty source gives [] or {} with no newline.
			m_IndentCount--;
			if (PreviousNonWhitespaceChar != openBracket)
				EmitNewLineAndIndent();
			CloseBracketWithHandlingOfPriorComma(closeBracket);
			m_OutsideAllArrays = oldOutside;
		}
		public void Array<T>(IEnumerable<T> source, Action<T> writeElementValue)
		{
			if (source != null)
			{
				var type = typeof(T);
				var isSpecialised = false;

				// Only these eight integral types take the compact numeric layout, and they ignore
				// writeElementValue. Other primitives, such as bool or double, go through
				// writeElementValue.
				if (type.IsPrimitive)
				{
					isSpecialised = true;
					if (typeof(T) == typeof(int)) WriteNumericArray((IEnumerable<int>)source);
					else
					if (typeof(T) == typeof(uint)) WriteNumericArray((IEnumerable<uint>)source);
				else
					if (typeof(T) == typeof(Int64)) WriteNumericArray((IEnumerable<Int64>)source);
				else
					if (typeof(T) == typeof(UInt64)) WriteNumericArray((IEnumerable<UInt64>)source);
				else
					if (typeof(T) == typeof(byte)) WriteNumericArray((IEnumerable<byte>)source);
				else
					if (typeof(T) == typeof(sbyte)) WriteNumericArray((IEnumerable<sbyte>)source);
				else
					if (typeof(T) == typeof(Int16)) WriteNumericArray((IEnumerable<Int16>)source);
				else
					if (typeof(T) == typeof(UInt16)) WriteNumericArray((IEnumerable<UInt16>)source);
				else
					isSpecialised = false;
				}

				if (!isSpecialised)
					WithHorizontalFormattingDo(source, '[', ']', writeElementValue);

			}  else
				WriteNull();
		}
		public void Dictionary<T>(Dictionary<Int32, T> source, Action<T> writeElementValue)
		{
			if (source != null)
				WithHorizontalFormattingDo(source, '{', '}', delegate(KeyValuePair<Int32, T> pair)
				{
					// Integer keys are written as quoted invariant-culture strings, since JSON
					// names must be strings.
					NamedFieldNoLeadComma(pair.Key.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writeElementValue(pair.Value);
				});
			else
				WriteNull();
		}
		public void Dictionary<T>(Dictionary<string, T> source, Action<T> writeElementValue)
		{
			if (source != null)
				WithHorizontalFormattingDo(source, '{', '}', delegate(KeyValuePair<string, T> pair)
				{
					NamedFieldNoLeadComma(pair.Key);
					writeElementValue(pair.Value);
				});
			else
				WriteNull();
		}

		// Good writers avoid General Array and write the appropriate write<type>Array:
		public void WriteNumericArray<T>(IEnumerable<T> source)
		{
			// Invariant culture keeps the minus sign ASCII whatever the current culture.
			WriteNumericArrayStrings(source.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
		}
		public void WriteNumericArrayStrings(IEnumerable<string> source)
		{
			AddAscii('[');
			int i = 0;
			var nElements = source.Count();

			var wrappingLimit = 100;
			var charactersOutput = wrappingLimit; // first scan will trigger new line and indent
			// Arrays under 25 elements stay on one line. Longer ones break whenever the text since
			// the last break reaches 100 chars, with each element counting its length plus one for
			// the comma. For example, 30 four-digit numbers add 5 each, so a new line starts every
			// 20 elements.
			var wrapping = nElements >= 25; // don't wrap short arrays at all

			// This method opens its bracket without Bracket, so it raises the indent itself.
			m_IndentCount++;
			foreach (var elementText in source)
			{
				if (wrapping && charactersOutput >= wrappingLimit)
				{
					charactersOutput = 0;
					EmitNewLineAndIndent();
				}
				FieldContentUnquotedASCII(elementText);
				charactersOutput += elementText.Length + 1;
				i++;
				if (EmitTrailingComma || i != nElements)
					AddAscii(',');
			}
			m_IndentCount--;
			if (wrapping)
				EmitNewLineAndIndent();
			CloseBracketWithHandlingOfPriorComma(']');
		}
		public void NamedField(string propertyName)
		{
			PossibleComma();
			NamedFieldNoLeadComma(propertyName);
		}
		/// <summary>
		/// The name is escaped and written as UTF-8, like a text value, so dictionary keys may hold
		/// any text.
		/// </summary>
		private void NamedFieldNoLeadComma(string propertyName)
		{
			// Inside array and dictionary bodies this adds nothing, keeping the name on the
			// current line.
			PossibleNewLineAndIndent();
			AddAscii('"');
			FieldContentText(propertyName);
			AddAscii('"');
			AddAscii(':');
		}
		public void FieldContentUnquotedASCII(string asciiContent)
		{
			int n = asciiContent.Length;
			for (int i = 0; i < n; i++)
				AddAscii(asciiContent[i]);
		}
		public void FieldContentText(string text)
		{
			var encodedText = EscapeForJson(text);
			var encodedBytes = System.Text.Encoding.UTF8.GetBytes(encodedText);
			m_charBuffer.AddRange(encodedBytes);
		}
		public void FieldContentQuotedText(string text)
		{
			AddAscii('"');
			var encodedText = EscapeForJson(text);
			var encodedBytes = System.Text.Encoding.UTF8.GetBytes(encodedText);
			m_charBuffer.AddRange(encodedBytes);
			AddAscii('"');
		}
		private void Bracket(char c) {
			// An opener right after another opener gets its own line. After ':' or ',' it stays on
			// the same line.
			var previous = PreviousNonWhitespaceChar;
			if (previous == '{' || previous == '[')
				PossibleNewLineAndIndent();
			AddAscii(c);
			m_IndentCount++;
		}
		private void PossibleComma()
		{
			var previous = PreviousNonWhitespaceChar;
			// No comma is needed straight after an opener. Otherwise one separates this field from
			// the previous value.
			if (!(previous == '{' || previous == '['))
				AddAscii(',');
		}
		private void CloseBracketWithHandlingOfPriorComma(char closeBracket)
		{
			if (!EmitTrailingComma)
			{
				// Only the last comma before the bracket is affected, and it is replaced in place
				// by a space.
				int i = PreviousNonWhitespaceCharIndex;
				if (i >= 0 && m_charBuffer[i] == ',')
					m_charBuffer[i] = (byte)' ';
			}
			AddAscii(closeBracket);
		}

		public void WriteNull()
		{
			FieldContentUnquotedASCII("null");
		}
		public void StartRecord()
		{
			Bracket('{');
		}
		public void WriteTagAndVersion(string tagWithoutDollar, int version)
		{
			// ("Foo", 2) writes "$Foo":"v2" and ("", 3) writes "$":"v3". ("Foo", -1) writes
			// "$Foo":"". An empty tag with a version of 0 or less writes nothing.
			bool alsoWriteTag = tagWithoutDollar.Length > 0;
			bool alsoWriteVersion = version > 0;
			if ( alsoWriteTag || alsoWriteVersion)
			{
				NamedField(alsoWriteTag ? ("$" + tagWithoutDollar) : "$");
				FieldContentQuotedText(alsoWriteVersion ? ("v" + version.ToString()) : "");
			}
		}
		public void WriteTag(string tagWithoutDollar)
		{
			WriteTagAndVersion(tagWithoutDollar, -1);
		}
		public void WriteVersion(int version)
		{
			WriteTagAndVersion("", version);
		}
		public void EndRecord()
		{
			// A non-empty record gets a comma after its last value here.
			// CloseBracketWithHandlingOfPriorComma then keeps or blanks it.
			PossibleComma();
			m_IndentCount--;
			var ch = PreviousNonWhitespaceChar;
			if (ch != '{' && ch != '[')
				PossibleNewLineAndIndent();
			CloseBracketWithHandlingOfPriorComma('}');
		}
		public void WriteTree(RenveLix.GMNode node)
		{
			if (node == null)
			{
				WriteNull();
				return;
			}
			if (node is RenveLix.GMBool)
			{ 
				FieldContentUnquotedASCII((bool)(RenveLix.GMBool)node ? "true" : "false");
				return;
			}
			if (node is RenveLix.GMString)
			{
				FieldContentQuotedText((RenveLix.GMString)node);
				return;
			}
			if (node is RenveLix.GMNumber)
			{
				// Numbers keep their stored text, so no formatting or culture conversion happens
				// here.
				FieldContentUnquotedASCII(((RenveLix.GMNumber)node).Value);
				return;
			}
			if (node is RenveLix.GMRecord)
			{
				StartRecord();
				foreach (var field in (RenveLix.GMRecord)node)
				{
					NamedField(field.Name);
					WriteTree(field.Node);
				}
				EndRecord();
				return;
			}
			if (node is RenveLix.GMArray)
			{
				var array = (RenveLix.GMArray)node;
				// Numeric arrays use the wrapped numeric layout. Other arrays recurse element by
				// element, each on its own line.
				if (array.IsNumeric)
					WriteNumericArrayStrings(from t in array.Elements select t.Number.Value);
				else
					WithHorizontalFormattingDo(array, '[', ']', WriteTree);
				return;
			}
			// Any non-null GMNode that is not one of these five kinds is rejected.
			throw new Exception("Unrecognised content in tree");
		}
	}

	public class ZALSATRAJsonWriterException : Exception, IExceptionHeading
	{
		public readonly ZALSATRAJsonWriter Writer;
		public ZALSATRAJsonWriterException(ZALSATRAJsonWriter wtr, string message)
			: base("Failed while writing file: " + message)
		{
			// Keeps the writer so a handler can inspect its state, such as ParentageStack.
			Writer = wtr;
		}
		public string GetHeading()
		{
			return "Errors when writing out the JSON resource files";
		}
	}
}
