/*
 * Tests the typed writer and reader that generated serialisers use, together with the
 * BasicTypesFunctions helpers. One record is written field by field under a culture with a
 * non-ASCII minus sign, checked as exact text, and read back in the same field order with the
 * values compared. Other tests cover Header's checks of the tag and version, strict versus lenient
 * field order, range and key errors with positions, and visitors that walk or skip a subtree.
 * Reader builds every reader with the same file name, so error messages start with "name.yy(".
 */
using System.Globalization;
using System.Text;
using ElvoZo;
using QuariLia;
using SerialisationCompiledCode;
using Xunit;

namespace Zalsatra.Tests;

public class TypedTests
{
    static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);
    /// <summary>
    /// Every error message from such a reader starts with "name.yy(line,column)".
    /// </summary>
    static ZALSATRAJsonReader Reader(string text) => new("test", Utf8(text), new ZALSATRADeserialiserBase(), "name.yy");

    /// <summary>
    /// Runs the function under a clone of the invariant culture whose minus sign is U+2212, then
    /// restores the saved culture in finally, even if the function throws. It is internal so that
    /// ReadWriteTests can use it too.
    /// </summary>
    internal static T UnderMinusSignCulture<T>(Func<T> run)
    {
        var saved = CultureInfo.CurrentCulture;
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NegativeSign = "\u2212";
        CultureInfo.CurrentCulture = culture;
        try { return run(); }
        finally { CultureInfo.CurrentCulture = saved; }
    }

    [Fact]
    public void WrittenRecordReadsBackFieldByField()
    {
        // The values cover negative keys, a quote, backslash and é in a key, a null string, a char
        // and a UTC date with milliseconds.
        var byId = new Dictionary<int, string> { [7] = "seven", [-2] = "two" };
        var byName = new Dictionary<string, int> { ["x\"\\é"] = 1 };
        int count = -42; double ratio = 0.25; bool flag = true; string title = "T\"1"; string missing = null;
        char initial = 'Q'; var when = new DateTime(2026, 12, 14, 10, 30, 0, 123, DateTimeKind.Utc);
        var names = new List<string> { "a", "b" };
        var numbers = new[] { 3, -4 };

        // A current culture whose minus sign is not ASCII must not reach the file.
        byte[] image = UnderMinusSignCulture(() =>
        {
            var w = new ZALSATRAJsonWriter("test", null);
            w.StartRecord();
            // Writes the tag field as "$Sample":"v3".
            w.WriteTagAndVersion("Sample", 3);
            // Int dictionary keys are written as strings, in insertion order: 7 before -2.
            w.NamedField("ById"); w.Dictionary(byId, v => BasicTypesFunctions.Write(w, ref v));
            w.NamedField("ByName"); w.Dictionary(byName, v => BasicTypesFunctions.Write(w, ref v));
            w.NamedField("Count"); BasicTypesFunctions.Write(w, ref count);
            w.NamedField("Flag"); BasicTypesFunctions.Write(w, ref flag);
            w.NamedField("Initial"); BasicTypesFunctions.Write(w, ref initial);
            w.NamedField("Missing"); BasicTypesFunctions.Write(w, ref missing);
            w.NamedField("Names"); w.Array(names, v => BasicTypesFunctions.Write(w, ref v));
            w.NamedField("Numbers"); w.Array(numbers, v => BasicTypesFunctions.Write(w, ref v));
            w.NamedField("Ratio"); BasicTypesFunctions.Write(w, ref ratio);
            w.NamedField("Title"); BasicTypesFunctions.Write(w, ref title);
            w.NamedField("When"); BasicTypesFunctions.Write(w, ref when);
            w.EndRecord();
            return w.FileImage;
        });
        // In the output, the char is a one-character string and the null string is null. The date
        // uses seven fraction digits and Z, the int array stays inline, the strings take one line
        // each, and every minus sign is ASCII.
        Assert.Equal(
            "{\n  \"$Sample\":\"v3\",\n  \"ById\":{\n    \"7\":\"seven\",\n    \"-2\":\"two\",\n  },\n  \"ByName\":{\n    \"x\\\"\\\\é\":1,\n  },\n" +
            "  \"Count\":-42,\n  \"Flag\":true,\n  \"Initial\":\"Q\",\n  \"Missing\":null,\n  \"Names\":[\n    \"a\",\n    \"b\",\n  ],\n" +
            "  \"Numbers\":[3,-4,],\n  \"Ratio\":0.25,\n  \"Title\":\"T\\\"1\",\n  \"When\":\"2026-12-14T10:30:00.1230000Z\",\n}",
            Encoding.UTF8.GetString(image));

        // The typed reader expects fields in the order they were written; see the strict test
        // below.
        var r = new ZALSATRAJsonReader("test", image, new ZALSATRADeserialiserBase(), "name.yy");
        // Header(3) consumes the opening brace and the tag field and checks that the version is 3.
        RecordHeader header = r.Header(3);
        Assert.True(header.IsTag("Sample", 3, r));
        Assert.True(r.ExpectPropertyName("ById"));
        var readById = new Dictionary<int, string>();
        // Dictionary pattern: read each key as text, convert it to the key type, read the value,
        // then add it. keyText is passed so that a duplicate can be reported with its text.
        r.ObjectStart();
        while (!r.IsObjectEnd())
        {
            r.ExpectPropertyKeyWithAnyName(out string keyText);
            BasicTypesFunctions.ConvertDictionaryKey(r, keyText, out int key);
            BasicTypesFunctions.Read(r, out string value);
            BasicTypesFunctions.TryAddToDictionary(r, readById, key, value, keyText);
        }
        r.ExpectPropertyName("ByName");
        var readByName = new Dictionary<string, int>();
        r.ObjectStart();
        while (!r.IsObjectEnd())
        {
            r.ExpectPropertyKeyWithAnyName(out string keyText);
            BasicTypesFunctions.ConvertDictionaryKey(r, keyText, out string key);
            BasicTypesFunctions.Read(r, out int value);
            BasicTypesFunctions.TryAddToDictionary(r, readByName, key, value, keyText);
        }
        r.ExpectPropertyName("Count"); BasicTypesFunctions.Read(r, out int readCount);
        r.ExpectPropertyName("Flag"); BasicTypesFunctions.Read(r, out bool readFlag);
        r.ExpectPropertyName("Initial"); BasicTypesFunctions.Read(r, out char readInitial);
        r.ExpectPropertyName("Missing"); BasicTypesFunctions.Read(r, out string readMissing);
        r.ExpectPropertyName("Names");
        var readNames = new List<string>();
        r.ArrayStart();
        while (!r.IsArrayEnd())
        {
            BasicTypesFunctions.Read(r, out string element);
            readNames.Add(element);
        }
        r.ExpectPropertyName("Numbers");
        var readNumbers = new List<int>();
        r.ArrayStart();
        while (!r.IsArrayEnd())
        {
            BasicTypesFunctions.Read(r, out int element);
            readNumbers.Add(element);
        }
        r.ExpectPropertyName("Ratio"); BasicTypesFunctions.Read(r, out double readRatio);
        r.ExpectPropertyName("Title"); BasicTypesFunctions.Read(r, out string readTitle);
        r.ExpectPropertyName("When"); BasicTypesFunctions.Read(r, out DateTime readWhen);
        // Consumes the closing brace, so the position ends at the image length.
        r.ObjectEnd();

        Assert.Equal(byId, readById);
        Assert.Equal(byName, readByName);
        Assert.Equal((count, flag, initial, missing, ratio, title, when), (readCount, readFlag, readInitial, readMissing, readRatio, readTitle, readWhen));
        Assert.Equal(names, readNames);
        Assert.Equal(numbers, readNumbers);
        Assert.Equal(image.Length, r.Position);
    }

    [Fact]
    public void HeaderChecksTheTagAndVersionAsRequired()
    {
        // Header(0) accepts a record with no tag and reports version 0.
        var untagged = Reader("{\"a\":1}").Header(0);
        Assert.False(untagged.IsTagged);
        Assert.Equal(0, untagged.Version);
        // Header(-1) requires a tag field, reported at column 2 where it was expected, but it
        // accepts any version.
        Assert.StartsWith("name.yy(1,2): Error: A type tag field is required", Assert.Throws<ZALSATRAJsonReaderException>(() => Reader("{\"a\":1}").Header(-1)).Message);
        Assert.Equal(7, Reader("{\"$T\":\"v7\",\"a\":1}").Header(-1).Version);

        // A file version older than the expected one needs an upgrade; a newer one needs a
        // downgrade.
        var upgrade = Assert.Throws<ZALSATRAFastReaderRecordVersionMismatchException>(() => Reader("{\"$T\":\"v2\"}").Header(3));
        Assert.True(upgrade.NeedUpgrade && !upgrade.NeedDowngrade);
        var downgrade = Assert.Throws<ZALSATRAFastReaderRecordVersionMismatchException>(() => Reader("{\"$T\":\"v2\"}").Header(1));
        Assert.True(downgrade.NeedDowngrade && !downgrade.NeedUpgrade);
        // A JSON null where the record should be is accepted and flagged.
        Assert.True(Reader("null").Header(3).IsJsonNull);

        // A field written with only a version reads as untagged yet passes Header(-1). A field
        // written with only a tag reads as tagged with version 0.
        foreach (var (write, tagged, version) in new (Action<ZALSATRAJsonWriter>, bool, int)[] { (w => w.WriteVersion(3), false, 3), (w => w.WriteTag("T"), true, 0) })
        {
            var writer = new ZALSATRAJsonWriter("test", null);
            writer.StartRecord();
            write(writer);
            writer.EndRecord();
            var read = new ZALSATRAJsonReader("test", writer.FileImage, new ZALSATRADeserialiserBase(), "name.yy");
            var written = read.Header(-1);
            Assert.Equal((tagged, version), (written.IsTagged, written.Version));
            // Header has already consumed the brace and the tag field, so only the closing brace
            // remains.
            read.ObjectEnd();
        }

        var reader = Reader("{\"$SampleX\":\"v1\",\"a\":1}");
        var header = reader.Header(1);
        // A name that is only a prefix does not match. A failed IsTag consumes nothing, so the
        // next field still reads.
        Assert.False(header.IsTag("Sample", 1, reader));
        Assert.True(header.IsTag("SampleX", 1, reader));
        Assert.True(reader.ExpectPropertyName("a"));
    }

    [Fact]
    public void FieldsOutOfOrderFailUnlessLenientWhichSkipsUnknownOnes()
    {
        var strict = Reader("{\"b\":1,\"a\":2}");
        strict.ObjectStart();
        // Strict mode needs fields in order: asking for "a" when "b" comes first fails at the
        // position of "b".
        Assert.StartsWith("name.yy(1,2): Error: Field \"a\": expected.", Assert.Throws<ZALSATRAJsonReaderException>(() => strict.ExpectPropertyName("a")).Message);

        // In lenient mode, ExpectPropertyName skips unknown fields, including nested values such
        // as "a", until it finds the name asked for.
        var lenient = Reader("{\"a\":[1,{\"q\":null}],\"b\":2,\"d\":4,\"z\":{\"y\":true}}");
        lenient.ParsingDeveloperLeniencyMode = true;
        lenient.ObjectStart();
        Assert.True(lenient.ExpectPropertyName("b"));
        lenient.ExpectInt32(out int b);
        // "c" is absent, so the call returns false and leaves the position at "d".
        Assert.False(lenient.ExpectPropertyName("c"));
        Assert.True(lenient.IsPropertyName("d"));
        lenient.ExpectInt32(out int d);
        lenient.ObjectEnd();
        Assert.Equal((2, 4), (b, d));
        // ObjectEnd also skipped the unread "z" field.
        Assert.Equal(lenient.Document.Length, lenient.Position);
    }

    [Fact]
    public void ValuesOutOfRangeAndBadKeysAreParseErrorsWithPosition()
    {
        var refusals = new (string Text, Action<ZALSATRAJsonReader> Read)[]
        {
            ("300", r => r.ExpectByte(out _)),
            ("200", r => r.ExpectSByte(out _)),
            ("40000", r => r.ExpectInt16(out _)),
            ("3000000000", r => r.ExpectInt32(out _)),
            ("9223372036854775808", r => r.ExpectInt64(out _)),
            ("-1", r => r.ExpectUint16(out _)),
            ("-1", r => r.ExpectUint32(out _)),
            ("-1", r => r.ExpectUint64(out _)),
            ("\"ab\"", r => r.ExpectChar(out _)),
            ("x", r => r.ExpectDouble(out _)),
            ("\"x\"", r => r.ExpectDateTime(out _)),
            ("1", r => r.ExpectString(out _)),
            ("1", r => r.ExpectBool(out _)),
            ("[", r => BasicTypesFunctions.ConvertDictionaryKey(r, "x", out int _)),
            ("[", r => BasicTypesFunctions.TryAddToDictionary(r, new Dictionary<int, int> { [1] = 1 }, 1, 2, "1")),
        };
        foreach (var (text, read) in refusals)
            Assert.StartsWith("name.yy(1,", Assert.Throws<ZALSATRAJsonReaderException>(() => read(Reader(text))).Message);

        var reader = Reader("[\n  \"ab\"]");
        reader.ArrayStart();
        // Column 7 is just past the closing quote: the whole string is read before its length is
        // checked.
        Assert.StartsWith("name.yy(2,7): Error: The string must be a single character", Assert.Throws<ZALSATRAJsonReaderException>(() => reader.ExpectChar(out _)).Message);
    }

    /// <summary>
    /// Records each callback. Record, Field, Array and Element receive actions that the visitor
    /// must call to descend into the children.
    /// </summary>
    class RecordingVisitor : ITreeVisitor
    {
        public readonly List<string> Seen = new();
        public void Null() => Seen.Add("null");
        public void Bool(bool b) => Seen.Add(b ? "true" : "false");
        public void String(string s) => Seen.Add("'" + s + "'");
        public void Numeric(string numeric) => Seen.Add(numeric);
        public void Record(Action visitFields) { Seen.Add("{"); visitFields(); Seen.Add("}"); }
        public void Field(string fieldName, Action visitFieldValue) { Seen.Add(fieldName + ":"); visitFieldValue(); }
        public void Array(Action visitElements) { Seen.Add("["); visitElements(); Seen.Add("]"); }
        public void Element(Action visitElementValue) { Seen.Add("-"); visitElementValue(); }
    }

    [Fact]
    public void VisitorsWalkOrSkipASubtreeAndTheReaderKeepsNotesAndLinks()
    {
        var reader = Reader("{\"a\":[1.5,\"s\",null,],\"b\":{\"c\":false}} [true]");
        var visitor = new RecordingVisitor();
        reader.VisitSubtree(visitor);
        // A trailing comma in the array is tolerated, and the number comes through as its raw
        // text.
        Assert.Equal("{ a: [ - 1.5 - 's' - null ] b: { c: false } }", string.Join(" ", visitor.Seen));

        // The second call continues after the first value; the skipping visitor consumes " [true]"
        // and reaches the end of the document.
        reader.VisitSubtree(SubtreeSkippingVisitor.StaticSubtreeSkippingVisitor);
        Assert.Equal(reader.Document.Length, reader.Position);

        var linking = Reader("[1, 2]");
        linking.ArrayStart();
        // Linking actions are stored with the parse position at the time of the call.
        linking.DeferToLinkPhase(_ => { });
        linking.RecordNotes("note");
        linking.RecordNotes(null);
        // ParseIndex is 1, the offset just after the '['.
        Assert.Equal(1, Assert.Single(linking.LinkingActions).ParseIndex);
        // Only "note" is kept, so the null note adds nothing.
        Assert.Equal(new object[] { "note" }, linking.UserNotes);
    }
}
