/*
 * Tests the low-level UTF-8 token reader, a cursor over a byte array. Each Is method either
 * consumes a token and returns true, or refuses and leaves the position unchanged. The first test
 * walks one tagged record token by token, reading strings, typed numbers, quoted non-finite
 * values, a boolean, a date, null and a trailing comma. The second checks tag fields and version
 * text, integer range limits per type, and which refusals keep the position.
 */
using System.Text;
using ElvoZo;
using Xunit;

namespace Zalsatra.Tests;

public class TokenReaderTests
{
    static ZALSATRAJsonUtf8TextReader Reader(string text) => new(Encoding.UTF8.GetBytes(text));

    [Fact]
    public void TaggedRecordIsTokenisedFieldByField()
    {
        // A record opening with the "$Item" tag field, holding escapes and a newline, and closing
        // with a trailing comma before the brace.
        var r = Reader("{\"$Item\":\"v12\", \"name\":\"a\\\"b\\u0041\",\n \"count\":-42, \"ratio\":1.5, \"big\":2.5e3, \"nan\":\"NaN\"," +
                       " \"on\":true, \"when\":\"2026-12-14T10:30:00Z\", \"none\":null, }");

        Assert.True(r.IsChar('{'));
        // QuoteDollar reads a key that starts with $; a name after the $ gives ParsedTagPresent.
        Assert.Equal(ZALSATRAJsonUtf8TextReader.TagFieldInfo.ParsedTagPresent, r.QuoteDollar());
        // The version text "v12" gives 12.
        Assert.Equal(12, r.ParseVersionField());
        Assert.True(r.IsProperty("name"));
        Assert.True(r.IsString(out string name));
        Assert.Equal("a\"bA", name);
        // False, and nothing is consumed, because another property rather than '}' follows the
        // comma, so IsChar(',') can still take the comma.
        Assert.False(r.IsNonStandardCommaThen('}'));
        Assert.True(r.IsChar(','));
        Assert.Equal("(2,2)", r.PositionString);
        Assert.True(r.IsPropertyKeyWithAnyName(out string key));
        Assert.Equal("count", key);
        Assert.True(r.IsLong(out long count));
        r.SkipCommaIfPresent();
        Assert.True(r.IsProperty("ratio"));
        Assert.True(r.IsFloat(out float ratio));
        r.SkipCommaIfPresent();
        Assert.True(r.IsProperty("big"));
        Assert.True(r.IsDouble(out double big));
        r.SkipCommaIfPresent();
        Assert.True(r.IsProperty("nan"));
        // The quoted string "NaN" is accepted as a double.
        Assert.True(r.IsDouble(out double nan));
        r.SkipCommaIfPresent();
        Assert.True(r.IsProperty("on"));
        Assert.True(r.IsBool(out bool on));
        r.SkipCommaIfPresent();
        Assert.True(r.IsProperty("when"));
        Assert.True(r.IsDateTime(out DateTime when));
        r.SkipCommaIfPresent();
        Assert.True(r.IsProperty("none") && r.IsNull());
        // A comma followed by '}' is recognised as a trailing comma. Both are consumed, which is
        // why the position then equals the document length.
        Assert.True(r.IsNonStandardCommaThen('}'));

        Assert.Equal((-42L, 1.5f, 2500.0, true), (count, ratio, big, on));
        Assert.True(double.IsNaN(nan));
        Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), when);
        Assert.Equal(r.DocumentArray.Length, r.Position);
    }

    [Fact]
    public void RefusalsLeaveThePositionWhereTheyPromise()
    {
        // A "$" key with no name gives ParsedEmptyTag; its empty version text reads as 0 and the
        // reader moves on to the next field.
        var empty = Reader("{\"$\":\"\", \"a\":1}");
        empty.IsChar('{');
        Assert.Equal(ZALSATRAJsonUtf8TextReader.TagFieldInfo.ParsedEmptyTag, empty.QuoteDollar());
        Assert.Equal(0, empty.ParseVersionField());
        Assert.True(empty.IsProperty("a"));
        // Versions 0 and 1001, and a version without the leading v, are refused with -1.
        foreach (var version in new[] { "v0", "v1001", "3" })
        {
            var r = Reader("{\"$T\":\"" + version + "\"}");
            r.IsChar('{');
            r.QuoteDollar();
            Assert.Equal(-1, r.ParseVersionField());
        }
        // Text that starts with a key lacking a $ is reported as having no tag field.
        Assert.Equal(ZALSATRAJsonUtf8TextReader.TagFieldInfo.TagFieldAbsent, Reader("\"a\":1").QuoteDollar());

        // The value overflows long, so it is refused and the position stays at 0.
        var overflow = Reader("99999999999999999999 ");
        Assert.False(overflow.IsLong(out _));
        Assert.Equal(0, overflow.Position);
        // -9223372036854775807 is -long.MaxValue, which fits in a long.
        Assert.True(Reader("-9223372036854775807 ").IsLong(out long min));
        Assert.Equal(-long.MaxValue, min);
        // A space between the sign and the digits is not a number.
        Assert.False(Reader("- 1").IsLong(out _));
        Assert.False(Reader("").IsLong(out _));
        // Each narrower type refuses a value just outside its range, and the unsigned types refuse
        // a minus sign. The last case shows uint.MaxValue still fits.
        Assert.False(Reader("3000000000 ").IsInt(out _));
        Assert.False(Reader("-40000 ").IsShort(out _));
        Assert.False(Reader("256 ").IsByte(out _));
        Assert.False(Reader("-1 ").IsULong(out _));
        Assert.True(Reader("4294967295 ").IsUInt(out uint maxUInt));
        Assert.Equal(uint.MaxValue, maxUInt);

        var notADate = Reader("\"soon\" ");
        Assert.False(notADate.IsDateTime(out _));
        Assert.Equal(0, notADate.Position);

        var badEscape = Reader("\"a\\qb\" ");
        // An unknown escape makes the text not a string: the end is -1 and the position stays 0.
        Assert.Equal(ZALSATRAJsonUtf8TextReader.StringIdentification.NotAString, badEscape.StringKind(out int end));
        Assert.Equal((-1, 0), (end, badEscape.Position));
        // \/ is a valid escape; the end is the index of the closing quote, which is 5 in "a\/b".
        Assert.Equal(ZALSATRAJsonUtf8TextReader.StringIdentification.StringWithBackslash, Reader("\"a\\/b\" ").StringKind(out end));
        Assert.Equal(5, end);
        Assert.False(Reader("\"unterminated").IsString(out _));
        // A string with no colon after it is not a property.
        Assert.False(Reader("\"ab\"").IsProperty("ab"));
        // The quoted "-Infinity" is accepted as a float.
        Assert.True(Reader("\"-Infinity\" ").IsFloat(out float negative) && float.IsNegativeInfinity(negative));
        Assert.True(Reader("2.5").IsDouble(out double atEnd) && atEnd == 2.5);
    }
}
