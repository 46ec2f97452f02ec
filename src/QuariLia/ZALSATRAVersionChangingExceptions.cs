/*
 * An exception type that carries only a message, with no inner exception or extra data.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace QuariLia
{
    public class ZALSATRAVersionChangingException : Exception
    {
        public ZALSATRAVersionChangingException(string message)
            : base(message) { }
    }
}
