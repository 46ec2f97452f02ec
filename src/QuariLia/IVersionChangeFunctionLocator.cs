using System;
using System.Collections.Immutable;


namespace QuariLia
{
    /// <summary>
    /// Goal here is to make a linear path from the current version to the required version.
    /// </summary>
    public interface IVersionChangeFunctionLocator
    {
        /// <summary>
        /// Returns the single step function that moves a tree of the given type one version up or
        /// down from versionFrom, or null when no such step exists.
        /// </summary>
        VersionChangeStepFunction Find(Type typeRequired, int versionFrom, VersionChangeStepDirection direction);

        
        /// <summary>
        /// Each access builds a new locator whose Find always returns null, so callers see every
        /// version step as unavailable.
        /// </summary>
        public static IVersionChangeFunctionLocator NullLocator => new NullLocatorClass();

        private class NullLocatorClass : IVersionChangeFunctionLocator
        {
            public VersionChangeStepFunction Find(Type typeRequired, int versionFrom, VersionChangeStepDirection direction)
            {
                return null;
            }
        }
    }
}
