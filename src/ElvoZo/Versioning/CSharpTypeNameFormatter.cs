/*
 * Renders reflection type names in C# style: the backtick arity suffix is cut and generic
 * arguments are formatted recursively, so Dictionary`2 of string, int gives Dictionary<String,
 * Int32>.
 */
using System;

namespace ElvoZo.Versioning
{
    public static class CSharpTypeNameFormatter
    {
        public static string FormatTypeName(Type type)
        {
            if (type.IsGenericType)
            {
                string result = TickRemove(type.Name);
                string separator = "";
                foreach (Type parameter in type.GenericTypeArguments)
                {
                    // Despite its name, separator accumulates the whole argument list; a comma is
                    // added only once it already holds text.
                    if (separator.Length > 0)
                        separator += ", ";

                    separator += FormatTypeName(parameter);
                }

                return result + "<" + separator + ">";
            }

            return type.Name;
        }

        public static string TickRemove(string typeName)
        {
            int index = typeName.IndexOf('`');
            if (index < 0)
                return typeName;

            return typeName.Substring(0, index);
        }
    }
}
