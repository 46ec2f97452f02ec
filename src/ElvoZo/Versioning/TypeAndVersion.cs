using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using ElvoZo;
using RenveLix;

namespace ElvoZo.Versioning
{
    [DebuggerDisplay("{DebugBrowserSummary,nq}")]
    public class TypeAndVersion
    {
        public TypeAndVersion(string typeName, int version)
        {
            TypeName = typeName;
            Version = version;
            // The tag is computed once here, so TypeName should be treated as fixed.
            ComparisonTag = ComparisonTagFormatter.FormatType(typeName);
        }

        /// <summary>
        /// Read the version for the given type from its static constant, which is stored in its 
        /// member fields as a compile time constant.  This involves much reflection but hopefully
        /// there will not be a large number of these in play at any given moment.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static TypeAndVersion FromType(Type t)
        {
            // HasFlag needs every listed flag to be set. FamANDAssem | Family together make up the
            // Public access value, so this picks out public const fields named ZALSATRAVersion.
            var fieldInfoArray = t.GetRuntimeFields()
                .Where((fieldInfo) => fieldInfo.Name == "ZALSATRAVersion"
                            && fieldInfo.Attributes.HasFlag(
                               System.Reflection.FieldAttributes.HasDefault
                               | System.Reflection.FieldAttributes.Static
                               | System.Reflection.FieldAttributes.FamANDAssem
                               | System.Reflection.FieldAttributes.Family
                               | System.Reflection.FieldAttributes.Literal))
                .ToArray();

            // Found it - Framework types designate all these as being the sum total of what a compile-time const
            // field looks like to reflection onlookers.
            if (fieldInfoArray.Length == 1)
            {
                object? value = fieldInfoArray[0].GetRawConstantValue();
                if (value is int version)
                    return new TypeAndVersion(t.Name, version);

                // A const whose type is not int lands here.
                throw new Exception("Cannot get ZALSATRAVersion const value from class?");
            }

            // More than one result?  Cannot decide.
            if (fieldInfoArray.Length != 0)
                throw new Exception("Unrecognised number of ZALSATRAVersion fields?");

            // No version available.
            return new TypeAndVersion(t.Name, 0);
        }

        /// <summary>
        /// Throws if Type or Version is missing or if Version does not parse as an int.
        /// </summary>
        public static TypeAndVersion FromNode(GMNode node)
        {
            var record = node.Record;
            string typeName = record.ValueOf("Type").String.Value;
            int version = int.Parse(record.ValueOf("Version").Number.Value);

            return new TypeAndVersion(typeName, version);
        }

        public static GMNode ToNode(TypeAndVersion typeVersion)
        {
            return GMRecord.Of.Add("Type", GMString.Of(typeVersion.TypeName)).Add("Version", GMNumber.Of(typeVersion.Version));
        }

        public override bool Equals(object? obj)
        {
            if (obj is TypeAndVersion that)
                return that.Version.Equals(this.Version) && that.TypeName == this.TypeName;

            return false;
        }

        public override int GetHashCode()
        {
            // Only the name is hashed, so entries that differ only in version share a bucket,
            // which is still consistent with Equals.
            return TypeName.GetHashCode();
        }

        public string TypeName { get; }
        public string ComparisonTag { get; }

        public bool MatchesSerialisationTypeTag(string dollarType)
        {
            // Generic tags end in '<', so they match by prefix; all other tags need an exact
            // match.
            if (ComparisonTag.EndsWith('<'))
                return dollarType.StartsWith(ComparisonTag);
            else
                return dollarType == ComparisonTag;
        }

        public int Version { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
#pragma warning disable IDE1006 // Naming Styles
        public string DebugBrowserSummary => $"{TypeName} | {ComparisonTag} | v{Version}";
#pragma warning restore IDE1006 // Naming Styles
    }
}
