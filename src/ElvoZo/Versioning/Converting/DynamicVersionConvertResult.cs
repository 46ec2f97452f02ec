/*
 * Bundles a converted tree with its records in conversion order, innermost first, and the gathered
 * file system updates.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace ElvoZo.Versioning.Converting
{
	public record DynamicVersionConvertResult (
		RenveLix.GMNode ResultTree,
		List<RenveLix.GMRecord> ConversionOrderLog,
		ImmutableList<VersionChangeFileSystemUpdate> FileSystemChanges);
}
