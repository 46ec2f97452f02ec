/*
 * Tests two things: a three-way merge of parsed JSON records, and a loader that reads a set of
 * files which refer to each other. The merge test builds its inputs and expected trees from
 * literal JSON and compares whole trees. The loader tests use FileSet, which writes its files to a
 * new temporary folder and deletes it on Dispose. FileSet passes the loader a parse callback that
 * counts every load per path in a shared dictionary, a walker that reports each entry of a file's
 * "refs" array as a full path, and a check that vetoes any referee ending in secret.json.
 */
using System.Collections.Concurrent;
using System.Text;
using ElvoZo;
using QuariLia;
using RenveLix;
using Xunit;

namespace Zalsatra.Tests;

public class MergeAndLoadTests
{
    /// <summary>
    /// Parses under a fixed file name and takes Record, so the text must be a JSON object.
    /// </summary>
    static GMRecord Json(string text) => ZALSATRAJsonReader.ParseToDynamicTree(Encoding.UTF8.GetBytes(text), "test.yy").Record;

    [Fact]
    public void ChangesFromBothSidesMergeAndClashesGoToTheResolver()
    {
        // In A, a and n.x change, c becomes 3 and onlyA is added; in B, b and n.y change, c
        // becomes 4 and gone is dropped.
        var ancestor = Json("{\"a\":1,\"b\":1,\"c\":1,\"gone\":1,\"n\":{\"x\":1,\"y\":1}}");
        var a = Json("{\"a\":2,\"b\":1,\"c\":3,\"gone\":1,\"n\":{\"x\":2,\"y\":1},\"onlyA\":5}");
        var b = Json("{\"a\":1,\"b\":2,\"c\":4,\"n\":{\"x\":1,\"y\":2}}");

        // With the default resolver, a clash becomes a record marked "$Conflict" that holds the
        // value from each side. c clashes as 3 against 4. gone clashes because A kept it unchanged
        // while B erased it, and the erasure shows as an "$Erased" record. One-sided changes,
        // including those inside n, merge without a clash.
        Assert.Equal(
            Json("{\"a\":2,\"b\":2,\"c\":{\"$Conflict\":\"\",\"a\":3,\"b\":4},\"gone\":{\"$Conflict\":\"\",\"a\":1,\"b\":{\"$Erased\":\"\"}}," +
                 "\"n\":{\"x\":2,\"y\":2},\"onlyA\":5}"),
            JsonFileThreeWayMerge.GetMergeResult(ancestor, a, b));
        // ChooseAlwaysA settles every clash for A, so c is 3 and gone stays 1.
        Assert.Equal(
            Json("{\"a\":2,\"b\":2,\"c\":3,\"gone\":1,\"n\":{\"x\":2,\"y\":2},\"onlyA\":5}"),
            JsonFileThreeWayMerge.GetMergeResult(ancestor, a, b, JsonFileThreeWayMerge.ChooseAlwaysA));
        // With no ancestor there is no way to tell which side changed a value, so every differing
        // value clashes, down to n.x and n.y. A field present on only one side, onlyB, is still
        // taken.
        Assert.Equal(
            Json("{\"a\":{\"$Conflict\":\"\",\"a\":2,\"b\":1},\"b\":{\"$Conflict\":\"\",\"a\":1,\"b\":2},\"n\":{\"x\":{\"$Conflict\":\"\",\"a\":2,\"b\":1},\"y\":{\"$Conflict\":\"\",\"a\":1,\"b\":2}},\"onlyB\":true}"),
            JsonFileThreeWayMerge.GetMergeResult(null, Json("{\"a\":2,\"b\":1,\"n\":{\"x\":2,\"y\":1}}"), Json("{\"a\":1,\"b\":2,\"n\":{\"x\":1,\"y\":2},\"onlyB\":true}")));
    }

    sealed class FileSet : IDisposable
    {
        /// <summary>
        /// Each FileSet gets its own new temporary folder, which Dispose deletes recursively.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Counts parse-callback calls per full path; the concurrent dictionary keeps the counts
        /// right if callbacks overlap.
        /// </summary>
        public readonly ConcurrentDictionary<string, int> Loads = new();

        public FileSet(params (string Name, string Text)[] files)
        {
            foreach (var (name, text) in files)
                File.WriteAllText(Path(name), text);
        }

        public string Path(string name) => System.IO.Path.Combine(Folder, name);

        /// <summary>
        /// The access check returns an exception to veto a reference, or null to allow it.
        /// </summary>
        public LoadedFileSet<ZALSATRAFileParseResult<GMNode>, string> Load(params string[] names) =>
            ConcurrentFileSetLoader.Load<ZALSATRAFileParseResult<GMNode>, string>(
                names.Select(Path), 3, _ => true,
                async path =>
                {
                    // Counted before the read, so a file that then fails to read or parse, such as
                    // missing.json, still shows up in Loads.
                    Loads.AddOrUpdate(path, 1, (_, n) => n + 1);
                    byte[] image = await File.ReadAllBytesAsync(path);
                    var reader = new ZALSATRAJsonReader("test", image, new ZALSATRADeserialiserBase(), path);
                    GMNode tree = reader.ParseToDynamicTree();
                    // Besides the image and the tree, the result keeps the reader's notes, linking
                    // actions and deserialisation context.
                    return new ZALSATRAFileParseResult<GMNode>(image, tree, reader.UserNotes, reader.LinkingActions, reader.UserDeserialisationContext);
                },
                (loaded, onReference) =>
                {
                    // ValueOf throws if "refs" is absent, so every file written here has one.
                    // Entries are bare names, resolved inside Folder.
                    foreach (var reference in loaded.Tree.Record.ValueOf("refs").Array)
                        onReference(Path(reference.String.Value));
                },
                (referrer, referee) => referee.EndsWith("secret.json")
                    ? new ConcurrentFileSetLoaderAccessException<string>("denied: " + System.IO.Path.GetFileName(referee), referrer, referee)
                    : null,
                System.IO.Path.GetFileName);

        public void Dispose() => Directory.Delete(Folder, true);
    }

    [Fact]
    public void FilesThatReferenceEachOtherInACycleAreEachLoadedOnce()
    {
        // a refers to b and c, b refers back to a, and c refers to both, so each file can be
        // reached along several cycles.
        using var files = new FileSet(
            ("a.json", "{\"refs\":[\"b.json\",\"c.json\"]}"),
            ("b.json", "{\"refs\":[\"a.json\"]}"),
            ("c.json", "{\"refs\":[\"a.json\",\"b.json\"],\"v\":1}"));

        var set = files.Load("a.json");

        Assert.Empty(set.FileFailures);
        set.ThrowFirstError();
        // Every file is parsed exactly once, however often it is referenced.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { "a.json", "b.json", "c.json" }.Select(n => files.Loads[files.Path(n)]));
        Assert.Equal(3, set.DictionaryOfParseResults.Count);
        Assert.Equal(3, set.ParseResultsOfAllLoadedFiles.Count());
        // TryParseDouble gives a nullable double, 1 here, from the kept number text.
        Assert.Equal(1, set.GetObjectForFile(files.Path("c.json")).Tree.Record.ValueOf("v").TryParseDouble());
    }

    [Fact]
    public void VetoedMissingAndBrokenFilesFailAndAreReportedInMessageOrder()
    {
        using var files = new FileSet(
            ("a.json", "{\"refs\":[]}"),
            ("d.json", "{\"refs\":[\"a.json\",\"secret.json\"]}"),
            ("e.json", "{\"refs\":[\"missing.json\"]}"),
            ("f.json", "{\"refs\":[}"),
            ("secret.json", "{\"refs\":[]}"));

        // d refers to a.json and the vetoed secret.json, e refers to a file that does not exist,
        // and f is malformed JSON.
        var set = files.Load("d.json", "e.json", "f.json");

        // Neither secret.json nor a.json is ever parsed: the veto fails d, and none of d's
        // references gets loaded.
        Assert.Equal(new[] { "d.json", "e.json", "f.json", "missing.json" }, files.Loads.Keys.Select(Path.GetFileName).Order());
        // The three failures are d (vetoed), missing.json (not found) and f (parse error); e
        // itself does not fail.
        Assert.Equal(3, set.FileFailures.Length);
        // Failures are expected in the order of their messages.
        Assert.Equal(set.FileFailures.Select(f => f.Exception.Message).Order(), set.FileFailures.Select(f => f.Exception.Message));
        Assert.IsType<ConcurrentFileSetLoaderAccessException<string>>(set.FileFailures.Single(f => f.FilePath == files.Path("d.json")).Exception);
        Assert.IsType<FileNotFoundException>(set.FileFailures.Single(f => f.FilePath == files.Path("missing.json")).Exception);
        Assert.IsType<ZALSATRAJsonReaderException>(set.FileFailures.Single(f => f.FilePath == files.Path("f.json")).Exception);
        // ThrowFirstError rethrows the exception of FileFailures[0].
        Assert.Equal(set.FileFailures[0].Exception, Assert.ThrowsAny<Exception>(set.ThrowFirstError));
        Assert.Equal(3, set.Exceptions.Count());

        // Looking up a single file that loaded works even though the set has failures.
        Assert.NotNull(set.GetObjectForFile(files.Path("e.json")));
        Assert.Contains("failed to load", Assert.Throws<ConcurrentFileSetLoaderException>(() => set.GetObjectForFile(files.Path("d.json"))).Message);
        Assert.Contains("not found", Assert.Throws<ConcurrentFileSetLoaderException>(() => set.GetObjectForFile(files.Path("a.json"))).Message);
        // The whole-set accessors throw once any file has failed.
        Assert.Throws<ConcurrentFileSetLoaderException>(() => set.ParseResultsOfAllLoadedFiles);
        Assert.Throws<ConcurrentFileSetLoaderException>(() => set.DictionaryOfParseResults);
    }
}
