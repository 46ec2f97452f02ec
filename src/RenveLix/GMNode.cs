/*
 * Base of the node tree. The accessors Bool, Number, String, Record and Array cast this node to a
 * subclass. When the node is some other kind they throw GMNodeTypeMismatchException naming the
 * actual and expected types, so callers can chain node.Record.ValueOf("x").Number without checks.
 */
using System.Diagnostics;

namespace RenveLix;

[DebuggerDisplay("{DebugBrowserSummary,nq}")]
public abstract class GMNode
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public GMBool Bool => this as GMBool ?? ThrowNodeTypeMismatch<GMBool>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public GMNumber Number => this as GMNumber ?? ThrowNodeTypeMismatch<GMNumber>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public GMString String => this as GMString ?? ThrowNodeTypeMismatch<GMString>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public GMRecord Record => this as GMRecord ?? ThrowNodeTypeMismatch<GMRecord>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public GMArray Array => this as GMArray ?? ThrowNodeTypeMismatch<GMArray>();
    public bool StringIs(string s) => this is GMString str && str.String == s;
    public bool IsNull() => this is null;
        
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal virtual string DebugBrowserSummary => GetType().Name;

    T ThrowNodeTypeMismatch<T>() where T : GMNode =>
        this switch
        {
            null => throw new GMNodeNullException(),
            _ => throw new GMNodeTypeMismatchException(GetType(), typeof(T))
        };

    /// <summary>
    /// Chosen whenever both operands are typed GMNode: two nulls are equal and one null is not.
    /// Otherwise the left operand's overridden Equals decides, so comparison follows the runtime
    /// subclass.
    /// </summary>
    public static bool operator==(GMNode? left, GMNode? right)
    {
        return left switch
        {
            not null when right is not null => left.Equals(right),
            null when right is null => true,
            _ => false
        };
    }

    public static bool operator!=(GMNode? left, GMNode? right) => !(left == right);
}
