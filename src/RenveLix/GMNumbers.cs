/*
 * A numeric node that keeps its number as text, plus extensions that read a node back as float or
 * double. Factory methods format integers and floating values into that text. NaN and the
 * infinities have no numeric literal here, so they are stored as GMString nodes holding "NaN",
 * "Infinity" or "-Infinity", and TryParseFloat and TryParseDouble recognise exactly those strings
 * when reading back. Equality and hashing compare the text, not the numeric value.
 */
using System.Diagnostics;
using System.Globalization;
using ElvoZo;

namespace RenveLix;

[DebuggerDisplay("{DebugBrowserSummary,nq}")]
public class GMNumber : GMNode
{
    /// <summary>
    /// The literal number text; equality depends on it character for character, so "1", "1.0" and
    /// "1e0" are three unequal nodes.
    /// </summary>
    public readonly string Value = string.Empty;
    GMNumber(string value)
    {
        Value = value;
    }
        
    public const string PositiveInfinity = "Infinity";
    public const string NegativeInfinity = "-Infinity";
    public const string NotANumber = "NaN";
        
    /// <summary>
    /// Stores the string without checking that it is a number, so a caller can keep the exact text
    /// read from a file.
    /// </summary>
    public static GMNode OfLiterally(string numericString) => new GMNumber(numericString); 
    /// <summary>
    /// Returns GMNode rather than GMNumber because the non-finite cases produce a GMString. For
    /// example, Of(double.NaN) gives GMString "NaN", while Of(2.5) gives a GMNumber holding
    /// TextFormatters.NSToString's text.
    /// </summary>
    public static GMNode Of(double value) => 
        double.IsNaN(value) ? 
            GMString.Of(NotANumber) : value switch
                                      {
                                          double.PositiveInfinity => GMString.Of(PositiveInfinity),
                                          double.NegativeInfinity => GMString.Of(NegativeInfinity),
                                          _ => GMNumber.OfLiterally(TextFormatters.NSToString(value))
                                      };
    /// <summary>
    /// A float NaN stays NaN when widened to double, so the NaN test matches the double overload;
    /// the infinity cases compare against the float constants.
    /// </summary>
    public static GMNode Of(float value) => 
        double.IsNaN(value) ? 
            GMString.Of(NotANumber) : value switch
                                      {
                                          float.PositiveInfinity => GMString.Of(PositiveInfinity),
                                          float.NegativeInfinity => GMString.Of(NegativeInfinity),
                                          _ => GMNumber.OfLiterally(TextFormatters.NSToString(value))
                                      };
    /// <summary>
    /// Signed integers are formatted with the invariant culture, so a negative value always starts
    /// with an ASCII '-' whatever the current culture's sign is.
    /// </summary>
    public static GMNode Of(sbyte value) => GMNumber.OfLiterally(value.ToString(CultureInfo.InvariantCulture));
    public static GMNode Of(short value) => GMNumber.OfLiterally(value.ToString(CultureInfo.InvariantCulture));
    public static GMNode Of(int value) => GMNumber.OfLiterally(value.ToString(CultureInfo.InvariantCulture));
    public static GMNode Of(long value) => GMNumber.OfLiterally(value.ToString(CultureInfo.InvariantCulture));
    public static GMNode Of(byte value) => GMNumber.OfLiterally(value.ToString());
    public static GMNode Of(ushort value) => GMNumber.OfLiterally(value.ToString());
    public static GMNode Of(uint value) => GMNumber.OfLiterally(value.ToString());
    public static GMNode Of(ulong value) => GMNumber.OfLiterally(value.ToString());
                
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal override string DebugBrowserSummary => $"GMNumber {Value ?? "null"}";
    public override string ToString() => Value;
    public override int GetHashCode() => Value.GetHashCode();

    public override bool Equals(object? obj)
    {
        var other = obj as GMNumber;
        if (other is null)
        {
            return false;
        }
        
        return Value == other.Value;
    }

    public static bool operator==(GMNumber? left, GMNumber? right) => left?.Value == right?.Value;
    public static bool operator!=(GMNumber? left, GMNumber? right) => !(left == right);
}

public static class GMNodeToFloatingPointExtensions
{
    /// <summary>
    /// Maps a node to a float: the three special strings give NaN or an infinity, a GMNumber is
    /// parsed, and anything else, including other strings and null, gives null. Parsing allows a
    /// leading sign, a decimal point and an exponent in the invariant culture, but not whitespace
    /// or thousands separators, so "-1.5e3" gives -1500 while " 12" and "1,000" give null.
    /// </summary>
    public static float? TryParseFloat(this GMNode node) => node switch
                                                            {
                                                                GMString { Value: "NaN" } => float.NaN,
                                                                GMString { Value: "Infinity" } => float.PositiveInfinity,
                                                                GMString { Value: "-Infinity" } => float.NegativeInfinity,
                                                                GMNumber num => float.TryParse(num.Value,
                                                                                               System.Globalization.NumberStyles.AllowLeadingSign |
                                                                                               System.Globalization.NumberStyles.AllowDecimalPoint |
                                                                                               System.Globalization.NumberStyles.AllowExponent,
                                                                                               System.Globalization.CultureInfo.InvariantCulture,
                                                                                               out var f)
                                                                                    ? f
                                                                                    : null,
                                                                _ => null
                                                            };

    /// <summary>
    /// Same mapping as TryParseFloat at double precision; for example, a GMString "Infinity" gives
    /// double.PositiveInfinity and a GMNumber "0.25" gives 0.25.
    /// </summary>
    public static double? TryParseDouble(this GMNode node) => node switch
                                                              {
                                                                  GMString { Value: "NaN" } => double.NaN,
                                                                  GMString { Value: "Infinity" } => double.PositiveInfinity,
                                                                  GMString { Value: "-Infinity" } => double.NegativeInfinity,
                                                                  GMNumber num => double.TryParse(num.Value,
                                                                                                  System.Globalization.NumberStyles.AllowLeadingSign |
                                                                                                  System.Globalization.NumberStyles.AllowDecimalPoint |
                                                                                                  System.Globalization.NumberStyles.AllowExponent,
                                                                                                  System.Globalization.CultureInfo.InvariantCulture,
                                                                                                  out var d)
                                                                                       ? d
                                                                                       : null,
                                                                  _ => null
                                                              };
}
