/*
 * Tests the JSON tree node types and the helpers around them. Records keep their fields sorted
 * ignoring case and compare by value. Edits can be chained and throw typed exceptions that name
 * the field, and typed accessors throw on a node of the wrong kind. Array edits keep order, and
 * numbers keep their text, with non-finite values stored as strings. The last test covers
 * offset-to-line-and-column mapping, cutouts, number formatting and type-name formatting.
 */
using System.Text;
using ElvoZo;
using ElvoZo.Versioning;
using RenveLix;
using Xunit;

namespace Zalsatra.Tests;

public class TreeTests
{
    [Fact]
    public void RecordsKeepFieldsSortedIgnoringCaseAndCompareByValue()
    {
        // The same fields in a different insertion order.
        var first = GMRecord.Of.Add("beta", GMNumber.Of(2)).Add("Alpha", GMString.Of("a")).Add("$Tag", GMString.Of("v3"));
        var second = GMRecord.Of.Add("$Tag", GMString.Of("v3")).Add("beta", GMNumber.Of(2)).Add("Alpha", GMString.Of("a"));

        // Sorted ignoring case: $ comes before letters, and Alpha comes before beta.
        Assert.Equal(new[] { "$Tag", "Alpha", "beta" }, first.Names);
        Assert.Equal(first, second);
        Assert.True(first == second);
        // Equal records also hash equally, so they behave as dictionary keys.
        Assert.Equal(first.GetHashCode(), second.GetHashCode());
        Assert.NotEqual(first, GMRecord.Of.Add("beta", GMNumber.Of(2)));

        // Detects a $-prefixed field. The tag comes back with its $, and the version as raw text
        // such as "v3".
        Assert.True(first.IsClassAndVersionTagPresent(out var tag, out var version));
        Assert.Equal(("$Tag", "v3"), (tag, version));
        Assert.False(GMRecord.Of.Add("a", GMBool.True).IsClassAndVersionTagPresent(out _, out _));
    }

    [Fact]
    public void RecordEditsAndTheirErrors()
    {
        var record = GMRecord.Of.Add("a", GMNumber.Of(1)).Add("b", GMNumber.Of(2));

        // Each edit returns the record so calls chain. EnsureRemoved allows a missing field where
        // Remove throws, and AddOrReplace either adds or overwrites.
        record.Replace("a", GMString.Of("x")).Remove("b").AddOrReplace("a", GMNumber.Of(5)).AddOrReplace("c", GMBool.True)
              .EnsureRemoved("missing").EnsureRemoved("c");
        Assert.Equal(GMRecord.Of.Add("a", GMNumber.Of(5)), record);
        Assert.False(record.TryFindValueOf("b", out var none));
        Assert.Null(none);

        // The not-found and already-exists exceptions carry the field name.
        Assert.Equal("b", Assert.Throws<GMNodeFieldNotFoundException>(() => record.ValueOf("b")).FieldName);
        Assert.Throws<GMNodeFieldNotFoundException>(() => record.Replace("b", GMBool.True));
        Assert.Throws<GMNodeFieldNotFoundException>(() => record.Remove("b"));
        Assert.Equal("a", Assert.Throws<GMNodeFieldAlreadyExistsException>(() => record.Add("a", GMBool.True)).FieldName);

        // Typed accessors throw on a node of another kind, and the message names both node types.
        var mismatch = Assert.Throws<GMNodeTypeMismatchException>(() => GMString.Of("text").Number);
        Assert.Equal("Type mismatch in JSON tree: GMString seen where GMNumber expected", mismatch.Message);
        Assert.Throws<GMNodeTypeMismatchException>(() => record.Array);
        Assert.Throws<GMNodeTypeMismatchException>(() => GMNumber.Of(1).Record);
        Assert.Throws<GMNodeTypeMismatchException>(() => GMBool.True.String);
        Assert.Throws<GMNodeTypeMismatchException>(() => GMArray.Of().Bool);
    }

    [Fact]
    public void ArrayEditsKeepOrderAndEqualityFollowsIt()
    {
        // Trace: [1], then [1,4,5], then [1,2,3,4,5], then ["one",2,3,4,5]. DeleteAt(4) removes 5,
        // and DeleteRange(1,2) removes 2 and 3.
        var array = GMArray.Of(GMNumber.Of(1));
        array.Append(GMNumber.Of(4), GMNumber.Of(5));
        array.InsertAt(1, GMNumber.Of(2), GMNumber.Of(3));
        array.ReplaceAt(0, GMString.Of("one"));
        array.DeleteAt(4);
        array.DeleteRange(1, 2);

        Assert.Equal(GMArray.Of(GMString.Of("one"), GMNumber.Of(4)), array);
        Assert.Equal(GMArray.Of(GMString.Of("one"), GMNumber.Of(4)).GetHashCode(), array.GetHashCode());
        // The same elements in another order are not equal.
        Assert.NotEqual(GMArray.Of(GMNumber.Of(4), GMString.Of("one")), array);
    }

    [Fact]
    public void NumbersKeepTheirTextAndNonFiniteValuesBecomeStrings()
    {
        // Integers keep exact text at their extremes, and 0.5f is written without float noise.
        Assert.Equal("255", GMNumber.Of((byte)255).Number.Value);
        Assert.Equal("-9223372036854775808", GMNumber.Of(long.MinValue).Number.Value);
        Assert.Equal("18446744073709551615", GMNumber.Of(ulong.MaxValue).Number.Value);
        Assert.Equal("0.5", GMNumber.Of(0.5f).Number.Value);

        // Non-finite values become string nodes, equal to the matching GMString.
        Assert.Equal(GMString.Of("NaN"), GMNumber.Of(double.NaN));
        Assert.Equal(GMString.Of("Infinity"), GMNumber.Of(float.PositiveInfinity));
        Assert.Equal(GMString.Of("-Infinity"), GMNumber.Of(double.NegativeInfinity));

        // TryParseFloat reads the non-finite names back from those strings, yet gives null for an
        // ordinary numeric string (see "12" below).
        Assert.True(float.IsNaN(GMNumber.Of(float.NaN).TryParseFloat()!.Value));
        Assert.Equal(double.NegativeInfinity, GMNumber.Of(double.NegativeInfinity).TryParseDouble());
        Assert.Equal(float.PositiveInfinity, GMNumber.Of(float.PositiveInfinity).TryParseFloat());
        Assert.Equal(-1250.0, GMNumber.OfLiterally("-1.25e3").TryParseDouble());
        // A group separator is not accepted, so the result is null.
        Assert.Null(GMNumber.OfLiterally("1,000").TryParseDouble());
        Assert.Null(GMString.Of("12").TryParseFloat());
    }

    [Fact]
    public void HelpersCountColumnsLinesAndFormatNumbersAndTypeNames()
    {
        // Bytes: a0 b1 \r2 \n3 c4, é at 5 and 6, and d7, so the document is 8 bytes long. Results
        // are (column, line).
        var document = Encoding.UTF8.GetBytes("ab\r\nc\u00e9d");
        Assert.Equal((1u, 1u), DocumentOperations.OffsetToColumnAndLine(document, 0));
        Assert.Equal((1u, 2u), DocumentOperations.OffsetToColumnAndLine(document, 4));
        // Offset 7 is d, at column 3: é counts as one column even though it takes two bytes.
        Assert.Equal((3u, 2u), DocumentOperations.OffsetToColumnAndLine(document, 7));
        Assert.Throws<ArgumentOutOfRangeException>(() => DocumentOperations.OffsetToColumnAndLine(document, 9));
        // The cutout shows the first three bytes, with \r shown by its code in brackets and a
        // marker for the start of the array.
        Assert.Equal("(array-start)ab[13]", DocumentOperations.Cutout(document, 0, 3));

        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, document);
            Assert.Equal((2u, 2u), new LazyFilePositionFinder(path).OffsetToColumnAndLine(5));
        }
        finally
        {
            File.Delete(path);
        }

        // A whole double keeps ".0", a large one uses exponent form, and NaN comes out as a quoted
        // string.
        Assert.Equal("3.0", TextFormatters.NSToString(3.0));
        Assert.Equal("1E+20", TextFormatters.NSToString(1e20));
        Assert.Equal("\"NaN\"", TextFormatters.NSToString(float.NaN));
        Assert.Equal("Dictionary<String, List<Int32>>", CSharpTypeNameFormatter.FormatTypeName(typeof(Dictionary<string, List<int>>)));
        // typeof(List<int>).Name is "List`1", which becomes "$List<".
        Assert.Equal("$List<", ComparisonTagFormatter.FormatType(typeof(List<int>).Name));
    }
}
