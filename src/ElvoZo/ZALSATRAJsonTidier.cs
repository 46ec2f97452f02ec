using System.Reflection.Metadata;

using QuariLia;

namespace ElvoZo
{
    /// <summary>
    /// Tidies Json byte streams in a similar style to GameMaker project JSON's.
    /// </summary>
    public static class ZALSATRAJsonTidier
    {
        /// <summary>
        /// Take the given UTF8 encoded JSON byte stream, parse it and output it in a compact but standard appearance in the same UTF8 encoding.
        /// </summary>
        public static byte[] Format(byte[] utf8FileImage, string errorPrefixMessage, bool emitTrailingCommas = true)
        {
            // A fresh empty context is enough because only the dynamic tree is built and no user
            // deserialisers run.
            ZALSATRADeserialiserBase userContext = new ZALSATRADeserialiserBase();
            ZALSATRAJsonReader reader = new ZALSATRAJsonReader("ZALSATRA Format Tidier", utf8FileImage, userContext, errorPrefixMessage);
            var parsedRoot = reader.ParseToDynamicTree();

            var writer = new ZALSATRAJsonWriter("ZALSATRA Format Tidier", null);
            writer.EmitTrailingComma = emitTrailingCommas;
            // Trailing commas are written by default, which the reader accepts, so tidied output
            // re-reads without loss.
            writer.WriteTree(parsedRoot);
            return writer.FileImage;
        }


    }

}
