using System;

namespace ElvoZo
{
    /// <summary>
    /// Pairs a link step with its position in the parsed file, so steps can be run later in file
    /// order.
    /// </summary>
    public struct DeferredLinkAction
    {
        public readonly Action<object> LinkAction;
        /// <summary>
        /// Used for ordering the linking step, to resolve in the order specified in the file being parsed.
        /// </summary>
        public readonly int ParseIndex;

        public DeferredLinkAction(Action<object> linkAction, int parseIndex)
        {
            LinkAction = linkAction;
            ParseIndex = parseIndex;
        }
    }
}
