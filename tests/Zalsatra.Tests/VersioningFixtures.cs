/*
 * Fixture types for the versioning tests. Widget and Gadget each carry a version constant, a tag
 * property and static step methods whose names encode direction and version range. Each remaining
 * class breaks one registration or harvesting rule, so the tests can check the error it raises.
 * Folder changes are returned as deferred functions that all append to one log, so a test can read
 * back the order they ran in.
 */
using System.Runtime.Serialization;
using ElvoZo.Versioning;
using QuariLia;
using RenveLix;

namespace Zalsatra.Tests
{
    /// <summary>Appends a line to the log file in the converted file's resource folder.</summary>
    static class FolderLog
    {
        /// <summary>
        /// The returned function runs only when the converted file's folder changes are applied, so
        /// the log's line order records the step order.
        /// </summary>
        public static VersionChangeFileSystemUpdaterFunction Line(string line) =>
            folder => File.AppendAllText(Path.Combine(folder, "log.txt"), line + "\n");
    }

    [DataContract]
    public class Widget
    {
        /// <summary>
        /// Latest version 3 is reached from v0 by the three upgrades below, and one downgrade leads
        /// back to v2.
        /// </summary>
        public const int ZALSATRAVersion = 3;
        [ZALSATRATypeTag] public string Tag => "$Widget";

        /// <summary>
        /// Returning the record unchanged makes v0→v1 a pure version bump.
        /// </summary>
        public static VersionChangeResult Serialisation_Upgrade_v0_to_v1(GMRecord record) => record;
        public static VersionChangeResult Serialisation_Upgrade_v1_to_v2(GMRecord record)
        {
            var name = record.ValueOf("name");
            // The value under name moves to a new title field.
            return record.Remove("name").Add("title", name);
        }
        public static VersionChangeResult Serialisation_Upgrade_v2_to_v3(GMRecord record) =>
            new(record.Add("size", GMNumber.Of(1)), FolderLog.Line("Widget v3"));
        public static VersionChangeResult Serialisation_Downgrade_v3_to_v2(GMRecord record) => record.Remove("size");
    }

    [DataContract]
    public class Gadget
    {
        public const int ZALSATRAVersion = 2;
        [ZALSATRATypeTag] public string Tag => "$Gadget";

        public static VersionChangeResult Serialisation_Upgrade_v1_to_v2(GMRecord record) =>
            new(record.Add("wired", GMBool.True), FolderLog.Line("Gadget v2"));
    }

    [DataContract]
    public class Plain
    {
        /// <summary>
        /// With no version constant, harvesting reports this type as v0.
        /// </summary>
        [ZALSATRATypeTag] public string Tag => "$Plain";
    }

    /// <summary>
    /// Without [DataContract], harvesting leaves this type out despite its version.
    /// </summary>
    public class NotAContract
    {
        public const int ZALSATRAVersion = 1;
        [ZALSATRATypeTag] public string Tag => "$NotAContract";
    }

    public static class WrongParameter
    {
        /// <summary>
        /// Takes GMNode instead of GMRecord, so registration rejects it.
        /// </summary>
        public static VersionChangeResult Serialisation_Upgrade_v1_to_v2(GMNode node) => node.Record;
    }

    public static class WrongRange
    {
        /// <summary>
        /// The range runs downward in an upgrade, so it is rejected as invalid.
        /// </summary>
        public static VersionChangeResult Serialisation_Upgrade_v2_to_v1(GMRecord record) => record;
    }

    public static class NoRange
    {
        /// <summary>
        /// No vN_to_vM suffix, so registration reports a missing range.
        /// </summary>
        public static VersionChangeResult Serialisation_Downgrade_latest(GMRecord record) => record;
    }
}

namespace Zalsatra.Tests.One
{
    /// <summary>
    /// Shares its simple name with the other Twin, so registering both at once is ambiguous.
    /// </summary>
    public static class Twin
    {
        public static VersionChangeResult Serialisation_Upgrade_v1_to_v2(GMRecord record) => record;
    }
}

namespace Zalsatra.Tests.Two
{
    public static class Twin
    {
        public static VersionChangeResult Serialisation_Upgrade_v1_to_v2(GMRecord record) => record;
    }
}
