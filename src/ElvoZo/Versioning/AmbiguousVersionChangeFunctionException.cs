/*
 * Exception for a second version-change step function claiming a registration that is already
 * taken; it keeps that registration and names its type in the message.
 */
using System;

using QuariLia;

namespace ElvoZo.Versioning
{
    public class AmbiguousVersionChangeFunctionException : Exception
    {
        public readonly VersionChangeFunctionRegistration Registration;

        public AmbiguousVersionChangeFunctionException(VersionChangeFunctionRegistration registration)
            : base($"The system already has a VersionChangeStepFunction registered for type '{registration.TypeName}'.")
        {
            Registration = registration;
        }
    }
}
