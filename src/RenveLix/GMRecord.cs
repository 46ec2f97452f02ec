/*
 * A record node holding named fields in a list kept sorted by the nested Comparer, with names
 * unique by exact, case-sensitive match. Every mutator keeps that order: Add appends and re-sorts,
 * Replace and the removals keep positions, and the private constructor sorts the list. Because two
 * records with the same fields end up in the same order, equality and hashing walk both lists
 * position by position whatever order the fields were added in. Lookups go through the linear
 * TryFindIndexOf, which MustFind and MustNotFind turn into throwing checks.
 */
namespace RenveLix;

using System.Collections;
using System.Diagnostics;

public class GMRecord : GMNode, IEnumerable<GMRecord.Field>
{
    /// <summary>
    /// A property, not a method: each read returns a new empty record, so GMRecord.Of.Add("a", x)
    /// starts a fresh chain.
    /// </summary>
    public static GMRecord Of => new GMRecord();
        
    [DebuggerDisplay("{DebugBrowserSummary,nq}")]
    public struct Field
    {
        public readonly string Name;
        public readonly GMNode Node;

        public Field(string name, GMNode node)
        {
            Name = name;
            Node = node;
        }
            
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string DebugBrowserSummary => $"\"{Name}\": {Node?.DebugBrowserSummary ?? "null"}";

        /// <summary>
        /// Node is compared with GMNode's operator, so fields match when their names are equal and
        /// their nodes are equal by value, including when both nodes are null.
        /// </summary>
        public static bool operator ==(Field a, Field b) => a.Name == b.Name && a.Node == b.Node;
        public static bool operator !=(Field a, Field b) => !(a == b);
            
        /// <summary>
        /// Uses the record's ordering, so a field named "Alpha" sorts before "alpha", and both sort
        /// before "beta".
        /// </summary>
        public bool NameSortsBefore(Field other) => Comparer.Singleton.Compare(this, other) < 0;
    }
        
    List<GMRecord.Field> Fields = [];

    public static GMRecord From(IEnumerable<GMRecord.Field> fields) => new GMRecord(fields); 
        
    public GMRecord() { }
        
    GMRecord(IEnumerable<GMRecord.Field> fields)
    {
        var fieldList = fields.ToList();
        // The list is sorted here, which brings equal names together, and a repeated name is
        // rejected as Add rejects it.
        fieldList.Sort(Comparer.Singleton);
        for (int i = 1; i < fieldList.Count; i++)
            if (fieldList[i].Name == fieldList[i - 1].Name) throw new GMNodeFieldAlreadyExistsException(fieldList[i].Name);
        Fields = fieldList;
    }

    public int Count => Fields.Count;
    /// <summary>
    /// Returns null rather than throwing for an index outside 0 to Count-1; indices follow the
    /// sorted order, not insertion order.
    /// </summary>
    public GMRecord.Field? FieldAtIndex(int i) => i >= 0 && i < Count ? Fields[i] : null;

    public IEnumerable<string> Names => Fields.Select(field => field.Name);
        
    public GMNode ValueOf(string fieldName) => Fields[MustFind(fieldName)].Node;

    /// <summary>
    /// Takes the first field in sorted order whose name starts with "$" and returns its name as the
    /// class tag and its node's text as the version tag. That node must be a GMString, or the
    /// String accessor throws GMNodeTypeMismatchException.
    /// </summary>
    public bool IsClassAndVersionTagPresent(out string classTag, out string versionTag)
    {
        foreach (var field in Fields)
        {
            if (field.Name.StartsWith(@"$"))
            {
                classTag = field.Name;
                versionTag = field.Node.String;
                return true;
            }
        }

        classTag = "";
        versionTag = "";
        return false;
    }
        
    public bool ContainsFieldName(string fieldName) => TryFindIndexOf(fieldName) >= 0;
    public GMRecord Add(string fieldName, GMNode value)
    {
        MustNotFind(fieldName);
        Fields.Add(new Field(fieldName, value));
        // Re-sorting after each append keeps the order; adding "a" to a record holding "b" and "C"
        // gives the order a, b, C.
        Fields.Sort(Comparer.Singleton);
        return this;
    }
        
    public GMRecord Replace(string fieldName, GMNode value)
    {
        var index = MustFind(fieldName);
        // The name is unchanged, so the field can stay in place without re-sorting.
        Fields[index] = new Field(fieldName, value);
        return this;
    }

    public GMRecord Remove(string fieldName)
    {
        Fields.RemoveAt(MustFind(fieldName));
        return this;
    }

    /// <summary>
    /// Removing any existing field first means Add's duplicate check cannot fire; the new field is
    /// then sorted into place.
    /// </summary>
    public GMRecord AddOrReplace(string fieldName, GMNode value)
    {
        EnsureRemoved(fieldName);
        Add(fieldName, value);
        return this;
    }
        
    public GMRecord EnsureRemoved(string fieldName)
    {
        var index = TryFindIndexOf(fieldName);
        if (index >= 0)
        {
            Fields.RemoveAt(index);
        }
        return this;
    }
        
    int MustFind(string fieldName)
    {
        var index = TryFindIndexOf(fieldName);
        if (index >= 0)
        {
            return index;
        }
        throw new GMNodeFieldNotFoundException(fieldName);
    }

    void MustNotFind(string fieldName)
    {
        if (TryFindIndexOf(fieldName) != -1)
        {
            throw new GMNodeFieldAlreadyExistsException(fieldName);
        }
    }
        
    int TryFindIndexOf(string fieldName)
    {
        for (var i = 0; i < Fields.Count(); i = i + 1)
        {
            // Lookup is exact and case-sensitive, so "a" and "A" can both exist; the sort puts
            // them in ordinal order.
            if (Fields[i].Name == fieldName)
            {
                return i;
            }
        }
        return -1;
    }
        
    public bool TryFindValueOf(string fieldName, out GMNode? node)
    {
        var index = TryFindIndexOf(fieldName);
        if (index >= 0)
        {
            node = Fields[index].Node;
            return true;
        }
        node = null;
        return false;
    }

    public IEnumerator<Field> GetEnumerator() => ((IEnumerable<Field>) Fields).GetEnumerator();

    System.Collections.IEnumerator IEnumerable.GetEnumerator()
    {
        return ((IEnumerable) Fields).GetEnumerator();
    }

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var field in Fields)
        {
            hash.Add(field.Name);
            hash.Add(field.Node);
        }
        return hash.ToHashCode();
    }

    public override bool Equals(object obj)
    {
        var other = obj as GMRecord;
        if (other is null)
        {
            return false;
        }
        
        return this == other;
    }

    public static bool operator ==(GMRecord? left, GMRecord? right)
    {
        if (left is null || right is null)
        {
            return left is null && right is null;
        }
            
        var count = left.Fields.Count();
        if (right.Fields.Count() == count)
        {
            for (int i = 0; i < count; i = i + 1)
            {
                // Field's own operator compares both name and node at each position.
                if (left.Fields[i] != right.Fields[i])
                {
                    return false;
                }
            }
            return true;
        }
        return false;    
    }

    public static bool operator !=(GMRecord? left, GMRecord? right)
    {
        return !(left == right);
    }

    class Comparer : IComparer<Field>
    {
        public static Comparer Singleton = new Comparer();

        public int Compare(GMRecord.Field lhs, GMRecord.Field rhs)
        {
            // Ordinal ignore-case gives a result that does not depend on culture; names equal but
            // for case fall back to ordinal order, so the order never depends on insertion.
            int ignoringCase = string.Compare(lhs.Name, rhs.Name, StringComparison.OrdinalIgnoreCase);
            // For example, "Alpha" and "alpha" tie when case is ignored, and ordinal comparison
            // then puts "Alpha" first because 'A' (65) is below 'a' (97).
            return ignoringCase != 0 ? ignoringCase : string.CompareOrdinal(lhs.Name, rhs.Name);
        }
    }
}
