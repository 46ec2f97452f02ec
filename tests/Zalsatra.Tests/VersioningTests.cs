/*
 * Exercises the versioning pipeline against the fixture types: registering step methods,
 * harvesting and saving type versions, comparing version lists, and converting files up and down.
 * Steps is one shared dictionary, so every test sees the same five steps. Folder changes gathered
 * during conversion run only when ApplyAnyFileSystemChanges is called.
 */
using System.Collections.Immutable;
using System.Text;
using ElvoZo;
using ElvoZo.Versioning;
using ElvoZo.Versioning.Converting;
using RenveLix;
using Xunit;
using VersionChangeStepDirection = ElvoZo.Versioning.VersionChangeStepDirection;

namespace Zalsatra.Tests;

public class VersioningTests
{
    static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);
    /// <summary>
    /// Builds a version list from name and version pairs, kept in the given order.
    /// </summary>
    static TypeVersionList Types(params (string Name, int Version)[] list) =>
        new(list.Select(t => new TypeAndVersion(t.Name, t.Version)).ToImmutableList());

    static readonly FileConversionFunctionDictionary Steps = FileConversionFunctionDictionary.FromTypes(typeof(Widget), typeof(Gadget));

    [Fact]
    public void StepMethodsAreRegisteredByTypeVersionAndDirection()
    {
        // Widget's three upgrades and one downgrade plus Gadget's single upgrade make five.
        Assert.Equal(5, Steps.Count);
        Assert.NotNull(Steps.Find("Widget", 1, VersionChangeStepDirection.VersionUp));
        Assert.NotNull(Steps.Find("Gadget", 1, VersionChangeStepDirection.VersionUp));
        // A downgrade is keyed by its starting version, so starting at 3 targets 2.
        var down = new VersionChangeFunctionRegistration("Widget", 3, VersionChangeStepDirection.VersionDown);
        Assert.Equal(2, down.ToVersion);
        Assert.NotNull(Steps.Find(down));
        // No upward step leaves a type's latest version, and Gadget has no downgrade.
        Assert.Null(Steps.Find("Widget", 3, VersionChangeStepDirection.VersionUp));
        Assert.Null(Steps.Find("Gadget", 2, VersionChangeStepDirection.VersionDown));

        Assert.Contains("parameter must be of type GMRecord", Assert.Throws<Exception>(() => FileConversionFunctionDictionary.FromTypes(typeof(WrongParameter))).Message);
        Assert.Contains("invalid version range", Assert.Throws<Exception>(() => FileConversionFunctionDictionary.FromTypes(typeof(WrongRange))).Message);
        Assert.Contains("missing the version range", Assert.Throws<Exception>(() => FileConversionFunctionDictionary.FromTypes(typeof(NoRange))).Message);
        // The clash is reported under the simple name Twin, without namespace.
        var twin = Assert.Throws<AmbiguousVersionChangeFunctionException>(() => FileConversionFunctionDictionary.FromTypes(typeof(One.Twin), typeof(Two.Twin)));
        Assert.Equal("Twin", twin.Registration.TypeName);
    }

    [Fact]
    public void TypeVersionsAreHarvestedSavedAndCompared()
    {
        var harvested = TypeVersionList.HarvestFromAssembly(typeof(Widget).Assembly);
        // NotAContract is absent because it lacks [DataContract], Plain shows as v0, and the
        // expected order is by name.
        Assert.Equal(new[] { "Gadget v2", "Plain v0", "Widget v3" }, harvested.List.Select(t => $"{t.TypeName} v{t.Version}"));

        var image = harvested.ToJsonTree().ToUtf8JsonFileImage();
        Assert.Equal(harvested.List, TypeVersionList.LoadFromFileImage(image, "types.yy").List);
        // A file whose root tag is not the version list's own is refused.
        Assert.Throws<Exception>(() => TypeVersionList.LoadFromFileImage(Utf8("{\"$Other\":\"\",\"TypeVersionList\":[]}"), "other.yy"));

        // Widget differs (3 against 2) and is fatal, Extra is missing from the target and only
        // warns, and Gadget matches, so there are two problems.
        var problems = Types(("Widget", 3), ("Extra", 1), ("Gadget", 2)).GetListOfMismatchErrorsWhenTargetting(Types(("Widget", 2), ("Gadget", 2)));
        Assert.Equal(2, problems.Count);
        Assert.True(problems[0].IsFatal());
        Assert.Equal(2, problems[0].TargetTypeVersionInfo().Version);
        Assert.False(problems[1].IsFatal());
        Assert.Null(problems[1].TargetTypeVersionInfo());

        // Type.Name for List<int> is List`1, while the tag writes the argument out as <Int32>.
        var generic = new TypeAndVersion(typeof(List<int>).Name, 1);
        Assert.True(generic.MatchesSerialisationTypeTag("$List<Int32>"));
        Assert.False(generic.MatchesSerialisationTypeTag("$Lists"));
        // Matching is exact, not a prefix test.
        Assert.False(new TypeAndVersion("Widget", 1).MatchesSerialisationTypeTag("$Widgets"));
    }

    [Fact]
    public void FilesAreSteppedInnermostFirstAndTheirFolderChangesRunInStepOrder()
    {
        var types = TypeVersionList.HarvestFromAssembly(typeof(Widget).Assembly);
        // A v1 Widget holding a v1 Gadget in its parts array.
        var source = Utf8("{\"$Widget\":\"v1\",\"name\":\"w\",\"parts\":[{\"$Gadget\":\"v1\",\"id\":7}]}");

        var (result, changed, image) = DynamicFileConversion.ConvertFileImageWithVersioningHelper(source, "w.yy", types, Steps, null);

        Assert.True(changed);
        // Gadget gains wired, Widget gains size and title replaces name; fields appear in name
        // order with trailing commas.
        Assert.Equal(
            "{\n  \"$Widget\":\"v3\",\n  \"parts\":[\n    {\"$Gadget\":\"v2\",\"id\":7,\"wired\":true,},\n  ],\n  \"size\":1,\n  \"title\":\"w\",\n}",
            Encoding.UTF8.GetString(image));
        // The nested Gadget converts before the Widget containing it.
        Assert.Equal(new[] { "$Gadget", "$Widget" }, result.ConversionOrderLog.Select(r => r!.First().Name));
        // A second pass over output already at the latest versions changes nothing.
        Assert.False(DynamicFileConversion.ConvertFileImageWithVersioningHelper(image, "w.yy", types, Steps, null).HasChanged);

        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var files = new ConvertedResourceFiles(1, new[] { new ConvertedJsonFileInfo("w.yy", image, folder, result.FileSystemChangeFunctions) });
            files.ApplyAnyFileSystemChanges();
            // Gadget's line comes first, matching the conversion order.
            Assert.Equal("Gadget v2\nWidget v3\n", File.ReadAllText(Path.Combine(folder, "log.txt")));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ConversionStepsDownUsesADefaultRootTagAndReportsWhatItCannotDo()
    {
        // Targeting Widget v2 from v3 runs the downgrade, which drops size.
        var down = DynamicFileConversion.ConvertFileTreeToVersionGivenByVersioningHelper(
            ZALSATRAJsonReader.ParseToDynamicTree(Utf8("{\"$Widget\":\"v3\",\"size\":1,\"title\":\"w\"}"), "w.yy"),
            Types(("Widget", 2)), Steps, null, "w.yy");
        Assert.Equal(GMRecord.Of.Add("$Widget", GMString.Of("v2")).Add("title", GMString.Of("w")), down.ResultTree);

        // From version 0 with tag $Widget: v0→v1 keeps the record, v1→v2 renames name to title,
        // and v2→v3 adds size and the single folder updater. The version ends up under the bare $
        // key.
        var (record, updaters) = DynamicFileConversion.ConvertRecordToTargetVersion(
            Types(("Widget", 3)), Steps, GMRecord.Of.Add("name", GMString.Of("w")), "$Widget", 0);
        Assert.Equal(GMRecord.Of.Add("$", GMString.Of("v3")).Add("size", GMNumber.Of(1)).Add("title", GMString.Of("w")), record);
        Assert.Single(updaters);

        var untagged = Utf8("{\"name\":\"w\"}");
        // With $Widget as the default root tag, the untagged file upgrades to v2 and title sits at
        // index 1.
        var (defaulted, _, _) = DynamicFileConversion.ConvertFileImageWithVersioningHelper(untagged, "u.yy", Types(("Widget", 2)), Steps, "$Widget");
        Assert.Equal("title", defaulted.ResultTree.Record.FieldAtIndex(1)!.Value.Name);
        // Without a default tag the untagged root fails, with the file name leading the message.
        var noTag = Assert.Throws<DynamicVersionConverterException>(
            () => DynamicFileConversion.ConvertFileImageWithVersioningHelper(untagged, "u.yy", Types(("Widget", 2)), Steps, null));
        Assert.StartsWith("u.yy: Error:", noTag.Message);

        Assert.Equal("$Nope", Assert.Throws<ClassNotFoundException>(() => DynamicFileConversion.ConvertFileImageWithVersioningHelper(
            Utf8("{\"$Nope\":\"v1\"}"), "n.yy", Types(("Widget", 2)), Steps, null)).DollarType);
        // The Gadget's empty version counts as v0 and no Gadget v0→v1 step exists. Widget is
        // already at target v1, so it needs no step.
        var missing = Assert.Throws<VersionChangingFunctionNotFoundException>(() => DynamicFileConversion.ConvertFileImageWithVersioningHelper(
            Utf8("{\"$Widget\":\"v1\",\"name\":\"w\",\"g\":{\"$Gadget\":\"\"}}"), "m.yy", Types(("Widget", 1), ("Gadget", 2)), Steps, null));
        Assert.Equal(VersionChangeStepDirection.VersionUp, missing.VersionChangeStepDirection);
        Assert.Contains("Gadget version from v0 to v1", missing.Message);
    }
}
