using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;

using RenveLix;
using QuariLia;

namespace ElvoZo.Versioning.Converting;

/// <summary>
/// Holds a json-file whose format conforms to Json From Tree Builder, and has been updated to the latest version (as identified by the <see cref="VersioningHelper"/> that selected it).
/// </summary>
public class ConvertedJsonFileInfo
{
    public readonly string FilePath;
    public readonly byte[] FileImage;
    public readonly string ResourceFolderPath;
    public readonly ImmutableList<VersionChangeFileSystemUpdaterFunction> FileSystemChangeFunctions;
    public ConvertedJsonFileInfo(string filePath, byte[] fileImage, string resourceFolderPath, ImmutableList<VersionChangeFileSystemUpdaterFunction> fileSystemChangeFunctions)
    {
        FilePath = filePath;
        FileImage = fileImage;
        ResourceFolderPath = resourceFolderPath;
        FileSystemChangeFunctions = fileSystemChangeFunctions;
    }
}
public class ConvertedResourceFiles
{
    public readonly int TotalFilesScanned;
    public readonly ImmutableList<ConvertedJsonFileInfo> ConvertedFiles;
    public ConvertedResourceFiles(int totalFilesScanned, IEnumerable<ConvertedJsonFileInfo> fileImages)
    {
        TotalFilesScanned = totalFilesScanned;
        // Sorted by path so that the message text and the order in which changes are applied do
        // not depend on scan order.
        ConvertedFiles = fileImages.OrderBy(x => x.FilePath).ToImmutableList();
    }
    public string FilePathsMessage => string.Join('\n', ConvertedFiles.Select(x => x.FilePath));
    /// <summary>
    /// Runs every queued change for each file against that file's resource folder, in the order the
    /// steps produced them. Call this only after the converted images are settled, since these
    /// changes act on the disk directly.
    /// </summary>
    public void ApplyAnyFileSystemChanges()
    {
        foreach (var f in ConvertedFiles)
            foreach (var fsChange in f.FileSystemChangeFunctions)
                fsChange(f.ResourceFolderPath);
    }
}
public static class DynamicFileConversion
{
    /// <summary>
    /// Walks the record one version at a time toward the version the type list holds for this tag,
    /// in either direction. It returns the final record plus any file-system changes in step order.
    /// An unknown tag throws, and a missing step function throws before any later step runs.
    /// </summary>
    public static (GMRecord, List<VersionChangeFileSystemUpdaterFunction>) ConvertRecordToTargetVersion(TypeVersionList versionList, IVersionStepFunctionLocator conversionFunctionLocator, GMRecord record, string dollarType, int versionFrom)
    {
        // SingleOrDefault also throws if two entries match the tag, so each tag must map to
        // exactly one type.
        var tav = versionList.List.SingleOrDefault(tav => tav.MatchesSerialisationTypeTag(dollarType));
        if (tav is null)
            throw new ClassNotFoundException(dollarType);
        int versionTo = tav.Version;
        if (versionFrom == versionTo)
        {
            var emptyList = new List<VersionChangeFileSystemUpdaterFunction>();   // An empty list (c.f. null) makes the caller clients simpler (and there is a singleton instance of the empty list that is free).
            return (record, emptyList);
        }
        // For example, from 2 to 5 the steps go 2→3, 3→4, 4→5, with a lookup keyed on the
        // from-version each time; from 5 to 3 the steps go 5→4, 4→3.
        int dir = versionFrom < versionTo ? +1 : -1;
        var stepDirection = versionFrom < versionTo ? VersionChangeStepDirection.VersionUp : VersionChangeStepDirection.VersionDown;

        var fileSystemChangeFunctions = new List<VersionChangeFileSystemUpdaterFunction>();
        while (versionFrom != versionTo)
        {
            int nextVersion = versionFrom + dir;
            var serialisationTypeName = tav.TypeName;
            var regId = new VersionChangeFunctionRegistration(serialisationTypeName, versionFrom, stepDirection);
            var conversionFunction = conversionFunctionLocator.Find(regId);
            // ReSharper disable once ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract
            if (conversionFunction is null)
                throw new VersionChangingFunctionNotFoundException(
                    stepDirection,
                    $"Cannot find function to change {serialisationTypeName} version from v{versionFrom} to v{nextVersion}.");

            var conversionResult = conversionFunction(record);
            var updatedFileTree = conversionResult.UpdatedFile;
            if (updatedFileTree is null)
                throw new RootJsonRecordMissingException();
            // Each step's output becomes the input of the next step.
            record = updatedFileTree.Record;
            // The version is restamped here rather than trusted to the step function, so the
            // record always carries nextVersion before the following step reads it.
            EnsureVersionStamped(record, versionFrom, nextVersion);
            versionFrom += dir;

            // Changes are queued, not run, so that the disk is only touched once all conversions
            // have succeeded.
            if (conversionResult.FileSystemUpdater is not null)
                fileSystemChangeFunctions.Add(conversionResult.FileSystemUpdater);
        }
        return (record, fileSystemChangeFunctions);
    }

    /// <summary>
    /// Helper function for implementing command line switch on a parsing program to go from older versions of Json file resources to a later version.
    /// </summary>
    /// <param name="fileImage">The Utf8 image of the file being converted (presumed already read from the file system).</param>
    /// <param name="pathToReportIfError">The file path of the file being converted (for error reporting purposes).</param>
    /// <param name="typeVersionList">The 'pure' data object that contains the version numbers of each serialisable type of the program requiring versioning.</param>
    /// <param name="conversionFunctionLocator">The helper object used to find the conversion functions to convert between old versions of Json objects to new.</param>
    /// <param name="rootRecordDollarTagOrNull">If a valid string is given, it is used to allow absence of a root Json record type, instead of defaulting to an exception.</param>
    /// <returns>The converted tree, plus a flag indicating if the file needs to be re-written, plus the updated (possibly converted) file image.</returns>
    /// <exception cref="DynamicVersionConverterException">If the Json is not, or does not parse correctly.</exception>
    public static (DynamicVersionConvertResult, bool HasChanged, byte[] updatedJsonFileImage) ConvertFileImageWithVersioningHelper(byte[] fileImage, string pathToReportIfError, TypeVersionList typeVersionList, IVersionStepFunctionLocator conversionFunctionLocator, string? rootRecordDollarTagOrNull)
    {
        var fileTree = ZALSATRAJsonReader.ParseToDynamicTree(fileImage, pathToReportIfError);

        // The source is re-serialised from the parsed tree rather than compared with the raw
        // bytes, so formatting differences alone do not count as a change.
        var sourceImage = fileTree.ToUtf8JsonFileImage();
        var result = ConvertFileTreeToVersionGivenByVersioningHelper(fileTree, typeVersionList, conversionFunctionLocator, rootRecordDollarTagOrNull, pathToReportIfError);
    
        var updatedFileTree = result.ResultTree;
        var updatedFileImage = updatedFileTree.ToUtf8JsonFileImage();
        bool hasChanged = !sourceImage.SequenceEqual(updatedFileImage);
        return (result, hasChanged, updatedFileImage);
    }
    public static DynamicVersionConvertResult ConvertFileTreeToVersionGivenByVersioningHelper(GMNode fileTree, TypeVersionList typeVersionList, IVersionStepFunctionLocator conversionFunctionLocator, string? rootRecordDollarTagOrNull, string pathToReportIfError)
    {
        var fileSystemChangeFunctionsMasterList = new List<VersionChangeFileSystemUpdaterFunction>();
        var conversionLog = new List<GMRecord?>();
        // Children are converted before their parent, so a parent's step function always sees
        // nested records already at their current versions. Only the root may receive a default
        // tag, and every nested call passes null.
        GMNode recurse(GMNode node, string? defaultDollarTag)
        {
            if (node is GMRecord record)
            {
                record.GetTypeAndVersion(out var dollarTag, out var version);
                // A root record with no tag is treated as version 0 of the default type, so it
                // passes through every up-step from 0.
                if (dollarTag is null && defaultDollarTag is not null)
                {
                    dollarTag = defaultDollarTag;
                    version = 0;
                }
                // The fields are copied to an array first because the loop replaces entries in the
                // record while it walks them.
                var fields = record.ToArray();
                for (int i = 0; i < fields.Length; i++)
                {
                    var fieldValue = recurse(fields[i].Node, null);
                    record.Replace(fields[i].Name, fieldValue);
                }
                // Records without a tag are still recursed into, but they are returned unchanged
                // themselves.
                if (dollarTag is not null)
                {
                    (record, var fsChangeFunc) = ConvertRecordToTargetVersion(typeVersionList, conversionFunctionLocator, record, dollarTag, version);
                    fileSystemChangeFunctionsMasterList.AddRange(fsChangeFunc);
                    conversionLog.Add(record?.Record);
                    return record;
                }
            }
            else if (node is GMArray array)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    var elementValue = recurse(array.ElementAt(i), null);
                    array.ReplaceAt(i, elementValue);
                }
            }
            return node;
        }
        // The root must either carry a tag and version or be given a default tag; without one of
        // these the whole file is rejected.
        if (rootRecordDollarTagOrNull is null && !fileTree.Record.IsDollarVersioned())
            throw new DynamicVersionConverterException($"{pathToReportIfError}: Error: Dollar $ tag and version field is missing on the root json record.");

        var updatedTree = recurse(fileTree, rootRecordDollarTagOrNull);
        return new DynamicVersionConvertResult(updatedTree, conversionLog, fileSystemChangeFunctionsMasterList.ToImmutableList());
    }

    private static void EnsureVersionStamped(GMRecord record, int versionFrom, int versionTo)
    {
        // Called for its exception alone: a negative from-version fails here before anything is
        // written.
        VersionTagFor(versionFrom); // For error checking purposes only.
        var vTag = VersionTagFor(versionTo);
        if (record.IsClassAndVersionTagPresent(out var currentDollarField, out _))
            record.Replace(currentDollarField, GMString.Of(vTag));
        else
            record.Add("$", GMString.Of(vTag));
    }

    private static string VersionTagFor(int version)
    {
        // Version 0 is stamped as an empty tag, not "v0"; positive versions become "v" plus the
        // number, so 3 becomes "v3".
        if (version == 0)
            return string.Empty;
        if (version > 0)
            return $"v{version}";
        throw new Exception("Invalid negative version tag number");
    }
}

/// <summary>
/// Simple Exception class for errors that occur in relation to changing a versioned json file from one version to another.
/// </summary>
public class DynamicVersionConverterException : Exception, IExceptionHeading
{
    public DynamicVersionConverterException(string message) : base(message)
    {
    }

    public string GetHeading() => "Errors when trying to convert a resource file from one version to another.";
}
/// <summary>
///  Object that holds info on a specific conversion outcome.
/// </summary>
/// <param name="ResultTree">The result of the forward conversion operation.</param>
/// <param name="ConversionOrderLog">Record list of conversions done, for debugging purposes.</param>
public record DynamicVersionConvertResult(
    GMNode ResultTree,
    List<GMRecord?> ConversionOrderLog,
    ImmutableList<VersionChangeFileSystemUpdaterFunction> FileSystemChangeFunctions);
