namespace ElvoZo.Versioning
{
    public interface IVersionStepFunctionLocator
    {
        VersionChangeStepFunction? Find(string typeName, int versionFrom, VersionChangeStepDirection direction);
        VersionChangeStepFunction? Find(VersionChangeFunctionRegistration registration);

        /// <summary>
        /// Every access creates a new locator that never finds anything.
        /// </summary>
        public static IVersionStepFunctionLocator NullLocator => new NullLocatorClass();

        /// <summary>
        /// A null locator represents the inability to find a version change function.
        /// The system then resorts to use 'assigned-default-value' semanticas on the typed GameMaker data object
        /// instead of upgrading/downgrading the data.
        /// </summary>
        private class NullLocatorClass : IVersionStepFunctionLocator
        {
            public VersionChangeStepFunction? Find(string typeName, int versionFrom, VersionChangeStepDirection direction) { return null; }
            public VersionChangeStepFunction? Find(VersionChangeFunctionRegistration registration) { return null; }
        }
    }
}
