/*
 * An array node wrapping an ordered, mutable list of child nodes. Its insert, delete and replace
 * helpers pass straight to List<GMNode>, so a bad index raises that list's
 * ArgumentOutOfRangeException. Equality and hashing follow the elements in order, each element
 * comparing itself through its own Equals.
 */
using System.Collections;
using System.Diagnostics;

namespace RenveLix;

public class GMArray :GMNode, IEnumerable<GMNode>
{
    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    public List<GMNode> Elements = [];
        
    public int Length => Elements.Count;
        
    public void Append(params GMNode[] nodes)
    {
        Elements.InsertRange(Length, nodes);
    }
        
    public void InsertAt(int index, params GMNode[] nodes)
    {
        Elements.InsertRange(index, nodes);
    }
        
    public void InsertAt(int index, IEnumerable<GMNode> collection)
    {
        Elements.InsertRange(index, collection);
    }
        
    public void DeleteAt(int index)
    {
        Elements.RemoveAt(index);
    }
        
    public void ReplaceAt(int index, GMNode replacement)
    {
        Elements[index] = replacement;
    }
        
    public void DeleteRange(int index, int count)
    {
        Elements.RemoveRange(index, count);
    }

    /// <summary>
    /// Copies the arguments into a new list, so later changes to the passed array do not reach the
    /// node.
    /// </summary>
    public static GMArray Of(params GMNode[] values)
    {
        return new GMArray {Elements = values.ToList()};
    }

    public static GMArray From(IEnumerable<GMNode> values)
    {
        return Of(values.ToArray());
    }
        
    public IEnumerator<GMNode> GetEnumerator()
    {
        return Elements.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Elements.GetEnumerator();
    }
        
    /// <summary>
    /// Also true for an empty array, since All holds over no elements.
    /// </summary>
    public bool IsNumeric => Elements.All(element => element is GMNumber);

    /// <summary>
    /// Combines element hashes in order, so [1,2] and [2,1] usually hash differently. Because the
    /// hash follows the contents, changing Elements while the array is a dictionary key changes its
    /// hash.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var element in Elements)
        {
            hash.Add(element);
        }
        return hash.ToHashCode();
    }

    public override bool Equals(object? obj)
    {
        var other = obj as GMArray;
        if (other is null)
        {
            return false;
        }
        return this == other;
    }

    public static bool operator==(GMArray? left, GMArray? right) 
    {
        if (left is null || right is null)
        {
            return left is null && right is null;
        }
            
        var count = left.Length;
        if (right.Length != count)
        {
            return false;
        }

        for (var i = 0; i < count; i = i + 1)
        {
            // Elements are typed GMNode, so this uses GMNode's operator. That operator treats two
            // nulls as equal and otherwise calls the left element's Equals, which compares nested
            // arrays and records deeply.
            if (left.Elements[i] != right.Elements[i])
            {
                return false;
            }
        }

        return true;
    }

    public static bool operator!=(GMArray? left, GMArray? right) => !(left == right);
}
