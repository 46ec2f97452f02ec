using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using QuariLia;
using RenveLix;

namespace ElvoZo.Versioning
{
    /// <summary>
    /// The dictionary key is made from type and starting version and direction to move in.
    /// Hence, for every type there can be up to 2x Version Changer Functions entries 
    /// for moving between one step.
    /// </summary>
    public class FileConversionFunctionDictionary
        : Dictionary<VersionChangeFunctionRegistration, VersionChangeStepFunction>
        , IVersionStepFunctionLocator
    {
        /// <summary>
        /// Methods with this prefix on their name will be added to the dictionary.
        /// </summary>
        private const string VersionChangerMethodNamePrefixForUpgrade = "Serialisation_Upgrade_";

        /// <summary>
        /// Methods with this prefix on their name will be added to the dictionary.
        /// </summary>
        private const string VersionChangerMethodNamePrefixForDowngrade = "Serialisation_Downgrade_";

        /// <summary>
        /// Matches names with the pattern v<Anum>_to_v<Anum>.
        /// </summary>
        private static Regex VersionRangeRegex = new Regex(@"v([0-9]+)_to_v([0-9]+)");

        /// <summary>
        /// Create a FCFD by merging any upgrade/downgrade methods from the given type.
        /// Uses unambiguous method naming conventions.
        /// </summary>
        /// <param name="types"></param>
        /// <returns></returns>
        public static FileConversionFunctionDictionary FromTypes(params Type[] types)
        {
            // Functions from all the given types go into one dictionary, so a duplicate across
            // types throws as well.
            FileConversionFunctionDictionary dict = new FileConversionFunctionDictionary();

            foreach (Type t in types)
                dict.AddFunctionsFromType(t);

            return dict;
        }

        /// <summary>
        /// Detects type to operation mappings using methods in the given type.
        /// </summary>
        /// <param name="type"></param>
        public void AddFunctionsFromType(Type type)
        {
            // Only public methods can be looked at.
            MethodInfo[] publicMethodsOfType = type.GetMethods();
            foreach (MethodInfo methodInfo in publicMethodsOfType)
            {
                // A method can carry only one prefix, so at most one of these two calls registers
                // it.
                IfVersionChangeFunctionDo(methodInfo, VersionChangerMethodNamePrefixForUpgrade, (method, fromVersion, toVersion) =>
                {
                    // The key uses the declaring type's simple name, so identically named types in
                    // different namespaces collide and throw.
                    string typeName = method.DeclaringType!.Name;
                    // CreateDelegate with no target instance only fits static methods; for an
                    // instance method it throws.
                    VersionChangeStepFunction function = method.CreateDelegate<VersionChangeStepFunction>();

                    // Only the start version goes into the key; the end version is already fixed
                    // as start ± 1.
                    VersionChangeFunctionRegistration registration = new VersionChangeFunctionRegistration(typeName, fromVersion, VersionChangeStepDirection.VersionUp);

                    if (this.ContainsKey(registration))
                        throw new AmbiguousVersionChangeFunctionException(registration);

                    this.Add(registration, function);
                });

                IfVersionChangeFunctionDo(methodInfo, VersionChangerMethodNamePrefixForDowngrade, (method, fromVersion, toVersion) =>
                {
                    string typeName = method.DeclaringType!.Name;
                    VersionChangeStepFunction function = method.CreateDelegate<VersionChangeStepFunction>();

                    VersionChangeFunctionRegistration registration = new VersionChangeFunctionRegistration(typeName, fromVersion, VersionChangeStepDirection.VersionDown);

                    if (this.ContainsKey(registration))
                        throw new AmbiguousVersionChangeFunctionException(registration);

                    this.Add(registration, function);
                });
            }

        }

        /// <summary>
        /// Checks the signature and the name of a prefixed method and throws on any mismatch, so a
        /// badly named or badly typed step fails loudly instead of being skipped.
        /// </summary>
        private static void IfVersionChangeFunctionDo(
                MethodInfo method, string prefix,
                Action<MethodInfo, int, int> action
            )
        {
            // We must be on a public method for this to be worth looking at - the class itself might not be public but we need not care.
            if (method.IsPublic && method.Name.StartsWith(prefix))
            {
                // Get the return type.  We need a VersionChangeResult.
                if (method.ReturnType != typeof(VersionChangeResult))
                    throw new Exception($"Serialisation version-change method '{method.Name}' must have return type {nameof(VersionChangeResult)}.");

                // Get the method parameters.  We need the single GMRecord in.
                var parameters = method.GetParameters();
                if (parameters.Length != 1)
                    throw new Exception($"Serialisation version-change method '{method.Name}' must have a single {nameof(GMRecord)} parameter.");

                if (parameters[0].ParameterType != typeof(GMRecord))
                    throw new Exception($"Serialisation version-change method '{method.Name}' parameter must be of type {nameof(GMRecord)}.");

                // Get the target version that this method purportedly converts to.  This can go one of two ways, so we determine using the method name.
                // Test for explicitness.  Better to be explicit, even when referring to 'v1_to_v2'.  Mostly because we can.
                // It should be plain to read the progression even from the name.
                (int fromVersion, int toVersion)? versionInfo = ParseVersionRange(method.Name, prefix);

                // No version range?  Must strictly be there.
                if (versionInfo == null)
                {
                    // Also reached when the suffix contains zero or several vN_to_vM matches.
                    throw new Exception("Serialisation version-change method '" + method.Name + "' is missing the version range, eg: Serialisation_Upgrade_v1_to_v2.");
                }

                // Integrity check the downgrade and upgrades corresponding to their naming convention.
                int from = versionInfo.Value.fromVersion;
                int to = versionInfo.Value.toVersion;

                // Upgrades have to go from N to N+1 and downgrades from N to N-1. For example,
                // Serialisation_Upgrade_v3_to_v2 is rejected.
                if (!IsValidVersionRangeForPrefix(prefix, from, to))
                {
                    throw new Exception("Serialisation version-change method '" + method.Name + "' has invalid version range.  Must step up or down by 1 version, corresponding to function kind.");
                }

                // Execute the action based on the type of VersionChangeFunction and ascendency.
                action(method, from, to);
            }
        }

        /// <summary>
        /// Returns null unless the part after the prefix contains exactly one vN_to_vM match. The
        /// match need not cover the whole suffix, so Serialisation_Upgrade_x_v1_to_v2 is accepted
        /// too.
        /// </summary>
        public static (int fromVersion, int toVersion)? ParseVersionRange(string methodName, string requiredPrefix)
        {
            if (!methodName.StartsWith(requiredPrefix))
                return null;

            string result = methodName.Substring(requiredPrefix.Length);
            var matches = VersionRangeRegex.Matches(result);
            if (matches.Count != 1)
                return null;

            var groups = matches[0].Groups;
            if (groups.Count != 3)                              // Group 0 is the entire match, group 1 and 2 are substrings x in  v(x)_to_v(x).
                return null;

            // TryParse returns false on digit runs that overflow int, so such names end up as
            // null.
            if (!int.TryParse(groups[1].Value, out int start))
                return null;

            if(!int.TryParse(groups[2].Value, out int end))
                return null;

            return (start, end);
        }

        /// <summary>
        /// Compare method name prefix with version numbers.
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static bool IsValidVersionRangeForPrefix(string prefix, int start, int end)
        {
            // With values near int limits this subtraction can wrap around, but then the
            // difference is neither 1 nor -1.
            int difference = end - start;
            if (difference == 1)
                return prefix == VersionChangerMethodNamePrefixForUpgrade;

            if (difference == -1)
                return prefix == VersionChangerMethodNamePrefixForDowngrade;

            return false;
        }

        public VersionChangeStepFunction? Find(string typeName, int versionFrom, VersionChangeStepDirection direction)
        {
            var registration = new VersionChangeFunctionRegistration(typeName, versionFrom, direction);
            return Find(registration);
        }

        /// <summary>
        /// Returns null when nothing is registered, and never throws.
        /// </summary>
        public VersionChangeStepFunction? Find(VersionChangeFunctionRegistration registration)
        {
            this.TryGetValue(registration, out VersionChangeStepFunction? function);
            return function;
        }
    }
}
