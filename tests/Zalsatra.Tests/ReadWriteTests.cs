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
            .Concat(Utf8("{\"b\":[1,2,],\"a\":\"x\\ty\\u0041\",}")).ToArray();

        GMNode tree = ZALSATRAJsonReader.ParseToDynamicTree(image, "first.yy");
        string text = tree.ToStringJsonFileImage();

        Assert.Equal("{\n  \"a\":\"x\\tyA\",\n  \"b\":[1,2,],\n}", text);
        Assert.Equal(tree, ZALSATRAJsonReader.ParseToDynamicTree(Utf8(text), "again.yy"));
    }
}
