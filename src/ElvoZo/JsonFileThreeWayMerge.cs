using ElvoZo;
using RenveLix;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ElvoZo
{
	public static class JsonFileThreeWayMerge
	{
		public delegate GMNode ResolveConflictDelegate(GMNode a, GMNode b);

		// Default the merge policy to conflict descriptions, but let the user choose from a small library of merge policies.
		public static GMNode GetMergeResult(GMRecord commonAncestor, GMRecord a, GMRecord b)
		{
			return GetMergeResult(commonAncestor, a, b, ConflictRecord);
		}

		// This merges the children of records (a high level way to merge file structure). The whole file structure is a record and fits the assumptions
		// about populating empty records. But I've never intended to use this on simple values, which appear as a GMNode.

		public static GMNode GetMergeResult(GMRecord commonAncestor, GMRecord a, GMRecord b, ResolveConflictDelegate resolve)
		{
			var mr = new List<GMRecord.Field>();

			// Strings shorter than are treated as shorter if all the characters are otherwise the same. Whole pile of lowercase translation is 
			// invisible also, so it's important to double check that one. Sorting performs case folding according to the remarks here :
			// https://learn.microsoft.com/en-us/dotnet/api/system.string.compare?view=net-9.0#system-string-compare(system-string-system-string-system-stringcomparison)

			int aIndex = 0;
			int bIndex = 0;

			GMNode sameNames(string fieldName, GMNode x, GMNode a)
			{
				// Not sure if this is tail recursion, but it is distinct from Compare in the way recursion terminates
				// because we're down to having the fields of interest which we know will yield == or a difference.
				return commonAncestor != null && commonAncestor.TryFindValueOf(fieldName, out var by) ? Compare(by, x,a, resolve) : Compare(null, x, a, resolve);
			}
			bool isPresentInCommon(GMRecord.Field field) { return commonAncestor != null && commonAncestor.ContainsFieldName(field.Name); }
			
			GMRecord.Field mergeFields(GMRecord.Field fa, GMRecord.Field fb) { aIndex++; bIndex++; return new GMRecord.Field(fa.Name, sameNames(fa.Name, fa.Node, fb.Node)); }

			// Common Ancestor should contain all fields in a, and all fields in b.
			// However contributions to the common ancestor don't require that b contain all fields in a or a contain all the fields in b, merely that where they're both present the common ancestor contains the right value.
			while (true)
			{
				var aField = a.FieldAtIndex(aIndex); // Note don't shadow a with something else, we need all values during iteration
				var bField = b.FieldAtIndex(bIndex);
				// These are convenience lambdas that join the state used with psuedo local variables (aIndex, etc)
				// Initially I also banned the erasure of a record, but it turns out this is a valid way to work and exercises the incorrect record from wins at the top level.
				// Users can more easily avoid that using two-way merge supressing erasures at lower levels 
				GMRecord.Field flushA() { aIndex++; return new GMRecord.Field(aField.Value.Name, isPresentInCommon(aField.Value) ? resolve(aField.Value.Node, EraseRecord) : aField.Value.Node); }
				GMRecord.Field flushB() { bIndex++; return new GMRecord.Field(bField.Value.Name, isPresentInCommon(bField.Value) ? resolve(EraseRecord, bField.Value.Node) : bField.Value.Node); }
				if (aField == null && bField == null) break;
				mr.Add(
							aField == null ? flushB() :
							bField == null ? flushA() :
							aField.Value.Name == bField.Value.Name ? mergeFields(aField.Value, bField.Value) :
							aField.Value.NameSortsBefore(bField.Value) ? flushA() :
							flushB()
							);
			}
			return GMRecord.From(mr);
		}

		// This is general now, and may be called with a,b both arrays, both records or any other node.
		// The point of the vertical dimension of recursion is to determine what was common ancestor to x and b.
		private static GMNode Compare(GMNode commonAncestor, GMNode a, GMNode b, ResolveConflictDelegate resolve)
		{
			if (a is GMRecord ar && b is GMRecord br)
			{
				var comm = commonAncestor as GMRecord;
				if (comm != null)
					return GetMergeResult(comm,ar, br, resolve);
				else if (commonAncestor is null)
					return JsonFileThreeWayMerge.GetMergeResult(null, ar, br, resolve);
				else
					return resolve(a, b);
			}
			// I'm not sure if inlining Object.ReferenceEquals is helpful, only having a compare nodes would be more awkward and easier to denaturate.
			if (a == b)
				return a;
			if (a == commonAncestor)
				return b;
			if (b == commonAncestor)
				return a;
			// If it's not made any difference to do the object equality operator nothing will have been resolved.
			return resolve(a,b);
		}

		public static GMNode ChooseAlwaysA(GMNode a, GMNode b) { return a; }

		public static GMNode ConflictRecord(GMNode a, GMNode b)
		{
			// The empty "$Conflict" field marks the record; the two competing values sit under "a"
			// and "b".
			return GMRecord.Of.Add("$Conflict", GMString.Of("")).Add("a", a).Add("b", b);
		}

		// Records containing the field "$Erased" are treated like non-present values.
		public static GMNode EraseRecord = GMRecord.Of.Add("$Erased", GMString.Of(""));
	}
}
