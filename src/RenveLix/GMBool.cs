/*
 * Boolean node whose constructor is private, so instances come only from Of, True and False; it
 * converts implicitly to bool and compares by value.
 */
using System.Diagnostics;

namespace RenveLix;

[DebuggerDisplay("{DebugBrowserSummary,nq}")]
public class GMBool : GMNode
{
    public readonly bool Value;
    GMBool(bool b)
    {
        Value = b;
    }
        
    public static GMNode Of(bool b) => b ? True : False;
    /// <summary>
    /// Each read creates a new instance, so two True nodes are equal by value but are not the same
    /// reference, and ReferenceEquals does not tell them apart by value.
    /// </summary>
    public static GMNode True => new GMBool(true);
    public static GMNode False => new GMBool(false);
    public static implicit operator bool(GMBool gmBool) => gmBool.Value;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal override string DebugBrowserSummary => $"GMBool {Value}";
    public override string ToString() => Value.ToString();
    public override int GetHashCode() => Value.GetHashCode();

    public override bool Equals(object? obj)
    {
        var other = obj as GMBool;
        if (other is null)
        {
            return false;
        }
        return Value == other.Value;
    }

    public static bool operator==(GMBool? left, GMBool? right) => left?.Value == right?.Value;
    public static bool operator!=(GMBool? left, GMBool? right) => !(left == right);
}
