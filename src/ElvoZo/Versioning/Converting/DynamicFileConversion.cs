using ElvoZo.Versioning;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace ElvoZo.Versioning.Converting
{
	public static class DynamicFileConversion
	{
		/// <summary>
		/// Applies the registered version step functions to a record, one version at a time,
		/// until it reaches the version given for its type in the version list.
		/// </summary>
		/// <param name="record">A record of one of the project's data files</param>
		/// <returns>The converted record and the file system updates gathered on the way.</returns>
		public static
			(RenveLix.GMRecord, List<VersionChangeFileSystemUpdate>)
		ConvertRecordToTargetVersion(
			TypeVersionList versionList,
			IVersionStepFunctionLocator conversionFunctionLocator,
			RenveLix.GMRecord record,
			string dollarType,
			int versionFrom,
			VersionChangeApplyMode applyMode)
		{
			// SingleOrDefault throws if more than one entry matches the tag; if none matches,
			// ClassNotFoundException is thrown below.
			var typeAndVersion =
				versionList.List.SingleOrDefault(tav => tav.MatchesSerialisationTypeTag(dollarType));

			if (typeAndVersion == null)
			{
				throw new ClassNotFoundException(dollarType);
			}

			var versionTo = typeAndVersion.Version;

			// Already at the target: no steps run and the record isn't re-stamped.
			if (versionFrom == versionTo)
			{
				var emptyUpdates = new List<VersionChangeFileSystemUpdate>(); // Empty!
				return (record, emptyUpdates);
			}

			var step = versionFrom < versionTo ? +1 : -1;

			var direction =
				versionFrom < versionTo ?
				VersionChangeStepDirection.UpgradeToHigherVersions :
				VersionChangeStepDirection.DowngradeToLowerVersions;

			var temp = new List<VersionChangeFileSystemUpdate>();

			// One step per version. E.g. from 3 to 5 looks up (type, 3, up), then (type, 4, up),
			// stamping v4 then v5; from 2 down to 0 stamps v1 then an empty tag.
			while (versionFrom != versionTo)
			{
				var wasVersionFrom = versionFrom;
				var wasVersionTo = versionFrom + step;

				var typeName = typeAndVersion.TypeName;

				// Converting one version to the next - find the versioning routine:
				var functionKey =
					new VersionChangeFunctionRegistration(
						typeName,
						versionFrom,
						direction);

				var conversionFunction = conversionFunctionLocator.Find(functionKey);

				if (conversionFunction == null)
				{
					throw new VersionChangingFunctionNotFoundException(direction,
						$"Cannot find function to change {typeName} version from " +
							$"v{wasVersionFrom} to v{wasVersionTo}.");
				}

				var request = new VersionChangeRequest(
					record,
					applyMode);

				var conversionResult = conversionFunction.Invoke(request);
					
				var conversionStepLog = conversionResult.UpdatedFile;

				// A step that returns no record is an error, never a silently dropped record.
				if (conversionStepLog == null)
				{
					throw new RootJsonRecordMissingException();
				}

				record = conversionStepLog.Record;

				// Re-stamp after every step so the record's tag always matches the version just
				// reached, whatever the step function wrote.
				EnsureVersionStamped(record, versionFrom, wasVersionTo);

				versionFrom += step;

				if (conversionResult.FileSystemUpdate != null)
				{
					var fsUpdate = conversionResult.FileSystemUpdate;

					temp.Add(fsUpdate);
				}
			}

			return (record, temp);
		}

		/// <summary>
		/// Parses a file image, converts its tree to the versions given by the version list and
		/// reports whether the resulting file image differs from the original one.
		/// </summary>
		/// <returns></returns>
		public static (DynamicVersionConvertResult, bool, byte[])
		ConvertFileImageWithVersioningHelper(
			byte[] fileImage,
			string pathToReportIfError,
			TypeVersionList typeVersionList,
			IVersionStepFunctionLocator conversionFunctionLocator,
			string rootRecordDollarTagOrNull,
			VersionChangeApplyMode applyMode)
		{
			var rootNode =
				ZALSATRAJsonReader.ParseToDynamicTree(
					fileImage,
					pathToReportIfError);

			// Taken before conversion, which changes the tree in place. It comes from the parsed
			// tree, not the raw bytes, so formatting differences alone never count as a change.
			var originalFileImage = rootNode.ToUtf8JsonFileImage();

			var result =
				DynamicFileConversion.ConvertFileTreeToVersionGivenByVersioningHelper(
					rootNode,
					typeVersionList,
					conversionFunctionLocator,
					rootRecordDollarTagOrNull,
					pathToReportIfError,
					applyMode);

			var afterFileImage = result.ResultTree.ToUtf8JsonFileImage();

			var versionDidChange = !originalFileImage.SequenceEqual(afterFileImage);

			return (result, versionDidChange, afterFileImage);
		}

		/// <summary>
		/// Converts a dynamic json tree to the target versions: every record carrying a dollar type tag,
		/// at any depth, is converted by the version step functions, innermost records first.
		/// </summary>
		/// <param name="fileTree">The json tree of one of the project's data files.</param>
		/// <param name="typeVersionList"></param>
		/// <param name="conversionFunctionLocator"></param>
		/// <param name="rootRecordDollarTagOrNull"></param>
		/// <param name="pathToReportIfError"></param>
		/// <returns></returns>
		public static DynamicVersionConvertResult
		ConvertFileTreeToVersionGivenByVersioningHelper(
			RenveLix.GMNode fileTree,
			TypeVersionList typeVersionList,
			IVersionStepFunctionLocator conversionFunctionLocator,
			string rootRecordDollarTagOrNull,
			string pathToReportIfError,
			VersionChangeApplyMode applyMode)
		{
			var fileSystemChangesMasterList = new List<VersionChangeFileSystemUpdate>();

			var conversionLog = new List<RenveLix.GMRecord>();

			RenveLix.GMNode recurse(RenveLix.GMNode node, string defaultDollarTag)
			{
				if (node is RenveLix.GMRecord dyn)
				{
					GMNodePatternMatching.GetTypeAndVersion(dyn, out var type, out var version);
					// Only the root may get a default tag; version 0 makes it convert up from 0,
					// and the first step stamps the tag.
					if (type == null && defaultDollarTag != null)
					{
						type = defaultDollarTag;
						version = 0; // to trigger 'ensure version tag present' see below.
					}

					// recurse over previous top level fields
					var fields = dyn.ToArray();
					for (var i = 0;
						i < fields.Length;
						++i)
					{
						// no default type accidentally passed downwards:
						var replacement = recurse(fields[i].Node, null);
						dyn.Replace(fields[i].Name, replacement);
					}

					// A record without a type tag is left as it is, apart from its converted
					// children.
					if (type != null)
					{
						var (resultNode, fileUpdates) =
							DynamicFileConversion
								.ConvertRecordToTargetVersion(
									typeVersionList,
									conversionFunctionLocator,
									dyn,
									type,
									version,
									applyMode);

						// and this is how conversion steps are returned
						fileSystemChangesMasterList.AddRange(fileUpdates);
						conversionLog.Add(resultNode?.Record);

						return resultNode;
					}
				}
				else if (node is RenveLix.GMArray arr)
				{
					for (var i = 0;
						i < arr.Length;
						++i)
					{
						// defaults do not cross array barrier:
						var originalElement = arr.ElementAt(i);
						var replacement = recurse(originalElement, null);
						arr.ReplaceAt(i, replacement);
					}
				}
				return node;
			}

			// Without a default tag, the root itself must carry the $ tag and version.
			if (rootRecordDollarTagOrNull == null && !GMNodePatternMatching.IsDollarVersioned(fileTree.Record))
			{
				throw new DynamicVersionConverterException(
					$"{pathToReportIfError}: Error: Dollar $ tag and version field is missing on the root json record.");
			}

			// Set before recursion so a request for the root record can report this file.
			fileTree.Record.ContainedInFile = pathToReportIfError;

			return new DynamicVersionConvertResult(
				recurse(fileTree, rootRecordDollarTagOrNull),
				conversionLog,
				fileSystemChangesMasterList.ToImmutableList());
		}

		private static void EnsureVersionStamped(
			RenveLix.GMRecord record,
			int versionFrom,
			int versionTo)
		{
			var tagFrom = VersionTagFor(versionFrom);
			var tagTo = VersionTagFor(versionTo);

			if (record.IsClassAndVersionTagPresent(out var tagName, out var currentValue))
			{
				record.Replace(tagName, RenveLix.GMString.Of(tagTo));
			}
			else
			{
				record.Add("$", RenveLix.GMString.Of(tagTo));
			}
		}

		/// <summary>
		/// Version 0 is written as an empty tag and higher versions as v1, v2 and so on; negatives
		/// throw.
		/// </summary>
		private static string VersionTagFor(int version)
		{
			if (version == 0)
			{
				return "";
			}
			if (version > 0)
			{
				return $"v{version}";
			}
			throw new Exception("Invalid negative version tag number");
		}
	}
}
