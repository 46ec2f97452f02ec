/*
 * Serializes a GMNode tree to JSON through ZALSATRAJsonWriter, returning either the writer's UTF-8
 * bytes or those bytes decoded as a string.
 */
using QuariLia;
using RenveLix;

namespace ElvoZo
{
    public static class GMNodeExtensions
    {
        public static byte[] ToUtf8JsonFileImage(this GMNode node)
        {
            ZALSATRAJsonWriter writer = new ZALSATRAJsonWriter("ZALSATRA", null);
            writer.WriteTree(node);
            return writer.FileImage;
        }

        public static string ToStringJsonFileImage(this GMNode node)
        {
            ZALSATRAJsonWriter writer = new ZALSATRAJsonWriter("ZALSATRA", null);
            writer.WriteTree(node);
            // Decodes the writer's UTF-8 image rather than building a separate string.
            return System.Text.Encoding.UTF8.GetString(writer.FileImage);
        }
    }
}
