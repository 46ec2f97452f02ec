using System;
using System.Linq;
using RenveLix;
using static RenveLix.GMRecord;

namespace ElvoZo
{
    public static class GMNodePatternMatching
    {
        /// <summary>
        /// Only the first field is checked. A "$" followed by a digit still counts here, unlike in
        /// GetTypeAndVersion.
        /// </summary>
        public static bool IsDollarVersioned(this GMRecord record)
        {
            if (record.Count < 1)
                return false;
            if (record.First().Name.StartsWith("$"))
                return true;
            return false;
        }

        /// <summary>
        /// A record with no dollar tag, or with a "$" followed by a digit, leaves null and 0. A tag
        /// that is present but unparsable throws instead of returning.
        /// </summary>
        public static void GetTypeAndVersion(this GMRecord record, out string? dollarType, out int versionInt)
        {
            dollarType = null;
            versionInt = 0;
            if (record.Count > 0)
            {
                /* SIMPLE DOLLAR TYPE APPROACH */
                var first = record.First();
                if (first.Name.StartsWith("$"))
                {
                    // A digit directly after the dollar is not a dollar tagtype.
                    if ((first.Name.Length <= 1) || !Char.IsDigit(first.Name[1]))
                    {
                        dollarType = first.Name;
                        // This requires the tag field's node to hold a string value.
                        var gmString = first.Node.String;
                        string versionString = gmString.Value;
                        if (versionString == "")
                        {
                            // Dollar with empty tag value.  Version = 0.  The record should only have one field if not old-style encoded.
                            versionInt = 0;
                            return; // With dollar prefix and no value, v0 is implicit, and allowed as an optimization.
                        }
                        if (TryParseVersionTag(versionString, out int vi))
                        {
                            versionInt = vi;
                            return;
                        }
                        throw new Exception("Integer version stamp is missing from $ dollar tag: '" + first.Node.String.Value + "' seen in " + first.Name);
                    }
                }

            }
        }

        /// <summary>
        /// Parse a version statment like "v123".  Note that the zero case is subtle.
        /// </summary>
        public static bool TryParseVersionTag(string value, out int vi)
        {
            // If TryParse fails it overwrites vi with 0, so -1 survives only when there is no "v"
            // prefix. Also, "v" alone fails, and "v-3" or "v+3" parse.
            vi = -1;
            if (value.StartsWith("v") &&
                int.TryParse(value.Substring(1), out vi))
            {
                return true;
            }
            return false;
        }

    }
}
