/*
 * A tree visitor that keeps nothing: array, element, field and record callbacks just invoke the
 * supplied action so traversal descends through the subtree, while leaf callbacks ignore their
 * values.
 */
using System;

using RenveLix;

namespace ElvoZo
{
    public class SubtreeSkippingVisitor
        : ITreeVisitor
    {
        /// <summary>
        /// Shared instance; the class holds no state, so one instance can serve every caller.
        /// </summary>
        public static readonly SubtreeSkippingVisitor StaticSubtreeSkippingVisitor = new SubtreeSkippingVisitor();

        public void Array(Action visitElements)
        {
            visitElements();
        }

        public void Bool(bool b)
        {
        }

        public void Element(Action visitElementValue)
        {
            visitElementValue();
        }

        public void Field(string fieldName, Action visitFieldValue)
        {
            visitFieldValue();
        }


        public void Null()
        {
        }

        public void Numeric(string numeric)
        {
        }

        public void Record(Action visitFields)
        {
            visitFields();
        }

        public void String(string s)
        {
        }
    }
}
