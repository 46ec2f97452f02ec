using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using RenveLix;

namespace ElvoZo.Versioning
{
    public class TypeVersionList
    {
        public interface ITypeVersionInfo
        {
            bool IsFatal();
            string Message();
            TypeAndVersion TypeVersionInfo();
            TypeAndVersion TargetTypeVersionInfo();
        }

        public class TypeVersionWarning : ITypeVersionInfo
        {
            string mMessage;
            TypeAndVersion mTypeVersionInfo;
            TypeAndVersion mTargetTypeVersionInfo;

            public TypeVersionWarning(string _message, TypeAndVersion _info, TypeAndVersion _target)
            {
                mMessage = _message;
                mTypeVersionInfo = _info;
                mTargetTypeVersionInfo = _target;
            }

            public bool IsFatal() { return false; }
            public string Message() { return mMessage; }
            public TypeAndVersion TypeVersionInfo() { return mTypeVersionInfo; }
            public TypeAndVersion TargetTypeVersionInfo() { return mTargetTypeVersionInfo; }
        }

        public class TypeVersionTooHigh : ITypeVersionInfo
        {
            string mMessage;
            TypeAndVersion mTypeVersionInfo;
            TypeAndVersion mTargetTypeVersionInfo;

            public TypeVersionTooHigh(string _message, TypeAndVersion _info, TypeAndVersion _target)
            {
                mMessage = _message;
                mTypeVersionInfo = _info;
                mTargetTypeVersionInfo = _target;
            }

            public bool IsFatal() { return true; }
            public string Message() { return mMessage; }
            public TypeAndVersion TypeVersionInfo() { return mTypeVersionInfo; }
            public TypeAndVersion TargetTypeVersionInfo() { return mTargetTypeVersionInfo; }
        }

        public class TypeVersionError : ITypeVersionInfo
        {
            string mMessage;
            TypeAndVersion mTypeVersionInfo;
            TypeAndVersion mTargetTypeVersionInfo;

            public TypeVersionError(string _message, TypeAndVersion _info, TypeAndVersion _target)
            {
                mMessage = _message;
                mTypeVersionInfo = _info;
                mTargetTypeVersionInfo = _target;
            }

            public bool IsFatal() { return true; }
            public string Message() { return mMessage; }
            public TypeAndVersion TypeVersionInfo() { return mTypeVersionInfo; }
            public TypeAndVersion TargetTypeVersionInfo() { return mTargetTypeVersionInfo; }
        }

        public ImmutableList<TypeAndVersion> List { get; }

        public TypeVersionList(ImmutableList<TypeAndVersion> list)
        {
            List = list;
        }

        /// <summary>
        /// Returns an enumerator containing an entry for every problem the control honstead is having with the 
        /// 'version setting'.  Initially this means "types that really are too high" and "types that don't exist
        /// by name".  Returns empty if everything's fine.
        /// </summary>
        /// <param name="targetList"></param>
        /// <returns></returns>
        public ImmutableList<ITypeVersionInfo> GetListOfMismatchErrorsWhenTargetting(TypeVersionList targetList)
        {
            // The result holds one entry per problem type, and it is empty when this list fits the
            // target.
            var resultantWarningList = new System.Collections.Generic.List<ITypeVersionInfo>();

            // Anything that the host is capable of is all that is looked at.
            foreach (var typeAndVersion in this.List)
            {
                // Find anything in the target list by name.
                var targetInfo = targetList.TryFind(typeAndVersion.TypeName);
                if (targetInfo == null)
                {
                    string message = "Type '" + typeAndVersion.TypeName + "' is not known by the target.";
                    // The target argument is null for unknown types, so TargetTypeVersionInfo
                    // returns null for these warnings.
                    resultantWarningList.Add(new TypeVersionWarning(message, typeAndVersion, null!));
                }
                else
                {
                    // Look at version of it - it may be too high
                    if (typeAndVersion.Version > targetInfo.Version)
                    {
                        string message = $"Type '{typeAndVersion.TypeName}' can only be supported up to version {targetInfo.Version}. " 
                            + $"Requested version {typeAndVersion.Version} is too high.";

                        resultantWarningList.Add(new TypeVersionTooHigh(message, typeAndVersion, targetInfo));
                    }
                }
            }

            return resultantWarningList.ToImmutableList();
        }

        /// <summary>
        /// Linear search returning the first match by name, or null when there is none.
        /// </summary>
        public TypeAndVersion TryFind(string resourceTypeName)
        {
            foreach (var infoCursor in List)
            if (infoCursor.TypeName == resourceTypeName)
                return infoCursor;

        return null!;

    }

    /// <summary>
    /// Parses a type and version list from a file image; throws if it could not be
    /// reliably worked out what the file was.
    /// </summary>
    /// <param name="fileImage"></param>
    /// <param name="pathToReportIfError"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static TypeVersionList LoadFromFileImage(byte[] fileImage, string pathToReportIfError)
        {
            Exception fail()
            {
                return new Exception("Failed to parse type and version list from " + pathToReportIfError);
            }

            // The root has to be a record; only the two class tags below, with an empty version
            // and the expected field count, are accepted.
            var packageInfoTree = ZALSATRAJsonReader.ParseToDynamicTree(fileImage, pathToReportIfError);
            GMRecord gmRecord = packageInfoTree.Record;

            // class tag?  defines dialect, or, in this case, nothing much at all.
            string classTag;
            string classVersion;
            bool isVersioned = gmRecord.IsClassAndVersionTagPresent(out classTag, out classVersion);
            if (!isVersioned)
                throw fail();

            // file image for package infol
            if (classTag == "$TypeVersionList" && classVersion == "" && gmRecord.Count == 2)
                return new TypeVersionList(gmRecord.ValueOf("TypeVersionList").Array.Elements.Select(TypeAndVersion.FromNode).ToImmutableList());

            // file image for *IDEResourceVersions
            if (classTag == "$IDEResourceVersionsList" && classVersion == "" && gmRecord.Count == 3)
                return new TypeVersionList(gmRecord.ValueOf("IDEResourceVersionsList").Array.Elements.Select(TypeAndVersion.FromNode).ToImmutableList());

            throw fail();
        }

        public GMNode ToJsonTree()
        {
            var array = GMArray.From(List.Select(TypeAndVersion.ToNode));
            // Writes the layout that LoadFromFileImage's first branch reads back.
            return GMRecord.Of.Add("$TypeVersionList", GMString.Of("")).Add("TypeVersionList", array);
        }

        private static Type DataContractAttributeType = typeof(DataContractAttribute);

        public static bool HasDataContractAttribute(Type type)
        {
            return type.GetCustomAttribute(DataContractAttributeType) != null;
        }

        public static bool HasTypeTag(Type type)
        {
            var maybeProp = TypeTagHarvesting.PossibleZALSATRATypeTagPropertyFromType(type);
            return maybeProp != null;
        }

        public static bool IsSerialisationTypeWithTag(Type t)
        {
            return HasDataContractAttribute(t) && HasTypeTag(t);
        }

        /// <summary>
        /// Harvest all the classes that are public contract-bound serialisation classes, and which support
        /// the new GameMaker tag-versioning serialisation scheme.
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static TypeVersionList HarvestFromAssembly(Assembly assembly)
        {
            return new TypeVersionList(HarvestTypesFromAssembly(assembly, IsSerialisationTypeWithTag));
        }

        /// <summary>
        /// Only exported types are examined, and the result is sorted by name so the output order
        /// does not depend on the order in the assembly.
        /// </summary>
        protected static ImmutableList<TypeAndVersion> HarvestTypesFromAssembly(
            Assembly assembly, 
            Func<Type,bool> typePredicate
        )
        {
            // These types must appear exported or public for the process to work.
            // Harvest all OnFile::* serialisation types and their embedded file versions, into 'TypesAndVersions'.
            var working = new System.Collections.Generic.List<TypeAndVersion>();

            foreach (Type type in assembly.ExportedTypes)
            {
                if (typePredicate(type))
                {
                    var typeMeta = TypeAndVersion.FromType(type);
                    working.Add(typeMeta);
                }
            }

            // The resultant list of type and version pairs.
            return working.OrderBy((x) => x.TypeName).ToImmutableList();
        }
    }
}
