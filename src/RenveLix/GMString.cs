/*
 * A string node with a private constructor and value-based equality; it converts implicitly to
 * string, so a GMString can be passed where a string is expected.
 */
using System.Diagnostics;

namespace RenveLix;

[DebuggerDisplay("{DebugBrowserSummary,nq}")]
public class GMString : GMNode
{
    public readonly string Value = string.Empty;
    GMString(string value)
    {
        Value = value;
    }

    /// <summary>
    /// Returns null rather than a node for a null string, so no GMString ever holds null.
    /// </summary>
    public static GMNode? Of(string? value) => value == null ? null : new GMString(value);
    public static implicit operator string(GMString gmString) => gmString.Value;
        
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal override string DebugBrowserSummary => $"GMString {Value ?? "null"}";

    public override string ToString() => Value;
    public override int GetHashCode() => Value.GetHashCode();
        
    public override bool Equals(object? obj)
    {
        var other = obj as GMString;
        if (other is null)
        {
            return false;
        }

        return Value == other.Value;
    }

    public static bool operator ==(GMString? left, GMString? right) => left?.Value == right?.Value;
    public static bool operator !=(GMString? left, GMString? right) => !(left == right);
}
