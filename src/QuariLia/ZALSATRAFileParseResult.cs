/*
 * Holds what parsing one file produced: the tree, user notes, the deferred link actions still to
 * run against other files, the deserialiser used and the raw file bytes.
 */
using ElvoZo;

namespace QuariLia;

public class ZALSATRAFileParseResult<T>
{
    public readonly T Tree;
    public readonly List<object> UserNotes;
    public readonly List<DeferredLinkAction> OutwardLinkingActions;
    public readonly ZALSATRADeserialiserBase Deserialiser;
    byte[]? FileImage;

    public ZALSATRAFileParseResult(byte[] fileImage, T tree, List<object> userNotes, List<DeferredLinkAction> outwardLinkingActions, ZALSATRADeserialiserBase deserialiser)
    {
        Tree = tree;
        UserNotes = userNotes;
        Deserialiser = deserialiser;
        OutwardLinkingActions = outwardLinkingActions;
        FileImage = fileImage;
    }

    public int LinkingActionsCount => OutwardLinkingActions.Count;
    /// <summary>
    /// True when at least one outward link action is still pending.
    /// </summary>
    public bool RequiresFixes => OutwardLinkingActions.Count > 0;
}
