/*
 * Builds tags like "$List<" from "List`1" or "$Foo" from "Foo": a dollar prefix, the name without
 * arity, and "<" only for generic names.
 */
namespace ElvoZo.Versioning
{
    public static class ComparisonTagFormatter
    {
        public static string FormatType(string typeName)
        {
            return "$" + CSharpTypeNameFormatter.TickRemove(typeName) + ArrowIfGeneric(typeName);
        }

        public static string ArrowIfGeneric(string typeName)
        {
            if (typeName.Contains('`'))
                return "<";
            else
                return string.Empty;
        }
    }
}
