/*
 * Tests the round trip from bytes to a tree, to text and back, and the house style of the output.
 * Reader tests feed in a byte-order mark, trailing commas, escapes, number text, null and errors
 * that carry a path, line and column, including a git conflict marker. Writer tests build trees
 * directly and check the exact text: fields sorted, two-space indents, trailing commas, and which
 * arrays stay on one line. The tidier tests show that reparsing and rewriting messy input gives a
 * stable result, that trailing commas can be turned off, and that broken input surfaces the
 * reader's error.
 */
using System.Text;
using ElvoZo;
using RenveLix;
using Xunit;

namespace Zalsatra.Tests;

public class ReadWriteTests
{
    static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);

    [Fact]
    public void ParsedTextWritesBackInHouseStyleAndReparsesEqual()
    {
        var image = new byte[] { 0xEF, 0xBB, 0xBF }
            .Concat(Utf8("{\"b\":[1,2,],\"a\":\"x\\ty\\u0041\",\"é\\\"\":0,}")).ToArray();

        GMNode tree = ZALSATRAJsonReader.ParseToDynamicTree(image, "first.yy");
        string text = tree.ToStringJsonFileImage();

        Assert.Equal("{\n  \"a\":\"x\\tyA\",\n  \"b\":[1,2,],\n  \"é\\\"\":0,\n}", text);
        // Reparsing the written text gives an equal tree, so the style loses nothing that the tree
        // holds.
        Assert.Equal(tree, ZALSATRAJsonReader.ParseToDynamicTree(Utf8(text), "again.yy"));
    }

    [Fact]
    public void ParsingFromAFileKeepsNumberTextAndGivesNullForJsonNull()
    {
        string path = Path.GetTempFileName();
        try
        {
            // The numbers are chosen so that their text differs from a plain double's: 2.50 and
            // 3e2.
            File.WriteAllText(path, "{ \"n\": [2.50, 3e2, -1], \"z\": null, \"t\": true }\n");
            var record = ZALSATRAJsonReader.ParseToDynamicTree(path).Record;

            Assert.Equal(new[] { "2.50", "3e2", "-1" }, record.ValueOf("n").Array.Select(e => e.Number.Value));
            Assert.True(record.TryFindValueOf("z", out var z));
            // JSON null is kept as a field whose value is C# null: the lookup succeeds and gives
            // null.
            Assert.Null(z);
            Assert.Equal(GMBool.True, record.ValueOf("t"));
            // A bare number that ends the input, with no delimiter after it, still parses.
            Assert.Equal("-2.5", ZALSATRAJsonReader.ParseToDynamicTree(Utf8("-2.5"), "end.yy").Number.Value);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ReaderErrorsGiveThePathLineAndColumnAndSpotGitConflictMarkers()
    {
        var error = Assert.Throws<ZALSATRAJsonReaderException>(
            () => ZALSATRAJsonReader.ParseToDynamicTree(Utf8("{\n  \"a\":1\n  \"b\":2\n}"), "name.yy"));
        Assert.StartsWith("name.yy(3,3): Error: Comma expected.", error.Message);
        Assert.Equal((3u, 3u), (error.Line, error.Column));

        var conflict = Assert.Throws<ZALSATRAJsonReaderGitException>(
            () => ZALSATRAJsonReader.ParseToDynamicTree(Utf8("{\n<<<<<<< HEAD\n  \"a\":1,\n}"), "name.yy"));
        // A conflict marker at the start of a line raises the git-specific exception, placed at
        // column 1.
        Assert.StartsWith("name.yy(2,1): Error: GIT conflict marker", conflict.Message);
    }

    [Fact]
    public void WriterPutsRecordsInArraysAndShortNumericArraysOnOneLine()
    {
        // -2 is built under a culture with a non-ASCII minus sign, so the expected "-2" shows
        // GMNumber.Of ignores the current culture.
        var tree = GMRecord.Of
            .Add("list", GMArray.Of(GMRecord.Of.Add("k", GMNumber.Of(1)).Add("j", GMBool.False), GMString.Of("s")))
            .Add("nums", GMArray.Of(GMNumber.Of(1), TypedTests.UnderMinusSignCulture(() => GMNumber.Of(-2))))
            .Add("long", GMArray.From(Enumerable.Range(1000, 25).Select(i => GMNumber.Of(i))))
            .Add("text", GMString.Of("say \"hi\"\nbye"))
            .Add("f", GMNumber.Of(2.0))
            .Add("empty", GMArray.Of());

        // 25 four-digit numbers wrap after 20 per line, each line ending in a comma.
        string longLine1 = string.Join(",", Enumerable.Range(1000, 20)) + ",";
        string longLine2 = string.Join(",", Enumerable.Range(1020, 5)) + ",";
        // Records inside arrays stay on one line, as do short numeric arrays and the empty array.
        // Arrays with strings put one element per line, and 2.0 keeps its ".0".
        Assert.Equal(
            "{\n" +
            "  \"empty\":[],\n" +
            "  \"f\":2.0,\n" +
            "  \"list\":[\n" +
            "    {\"j\":false,\"k\":1,},\n" +
            "    \"s\",\n" +
            "  ],\n" +
            "  \"long\":[\n" +
            "    " + longLine1 + "\n" +
            "    " + longLine2 + "\n" +
            "  ],\n" +
            "  \"nums\":[1,-2,],\n" +
            "  \"text\":\"say \\\"hi\\\"\\nbye\",\n" +
            "}", tree.ToStringJsonFileImage());

        // Without trailing commas, the inline record closes with a space where its comma would
        // have been.
        var writer = new ZALSATRAJsonWriter("test", null) { EmitTrailingComma = false };
        writer.WriteTree(tree.ValueOf("list"));
        Assert.Equal("[\n  {\"j\":false,\"k\":1 },\n  \"s\"\n]", Encoding.UTF8.GetString(writer.FileImage));
    }

    [Fact]
    public void TidierFormatsMessyInputStablyAndReportsBrokenInput()
    {
        // Messy input: spaces around tokens, CRLF and a tab, and no trailing commas.
        var messy = Utf8("  {\"b\" :[ 1 ,2],\r\n\t\"a\":{ \"y\":\"v\" , \"x\":[true,null]} }");

        byte[] tidy = ZALSATRAJsonTidier.Format(messy, "messy.yy");
        // Only the all-numeric array [1,2] stays inline; the array holding true and null gets one
        // element per line.
        Assert.Equal(
            "{\n  \"a\":{\n    \"x\":[\n      true,\n      null,\n    ],\n    \"y\":\"v\",\n  },\n  \"b\":[1,2,],\n}",
            Encoding.UTF8.GetString(tidy));
        // Formatting tidy output again gives identical bytes.
        Assert.Equal(tidy, ZALSATRAJsonTidier.Format(tidy, "tidy.yy"));

        byte[] plain = ZALSATRAJsonTidier.Format(messy, "messy.yy", emitTrailingCommas: false);
        // No comma is left before a closing bracket or brace.
        Assert.DoesNotMatch(",\\s*[\\]}]", Encoding.UTF8.GetString(plain));
        // Both forms parse to the same tree.
        Assert.Equal(
            ZALSATRAJsonReader.ParseToDynamicTree(tidy, "tidy.yy"),
            ZALSATRAJsonReader.ParseToDynamicTree(plain, "plain.yy"));

        var error = Assert.Throws<ZALSATRAJsonReaderException>(() => ZALSATRAJsonTidier.Format(Utf8("{\"a\":}"), "broken.yy"));
        // Column 6 is the closing brace, where a value was expected.
        Assert.StartsWith("broken.yy(1,6): Error:", error.Message);
    }
}
