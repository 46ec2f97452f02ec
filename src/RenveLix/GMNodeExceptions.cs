/*
 * Exceptions raised by the node tree, all deriving from GMNodeException so callers can catch them
 * together; the field-related ones also keep the offending name in FieldName.
 */
namespace RenveLix;

public class GMNodeException : Exception
{
    public GMNodeException(string message)
        : base(message)
    {

    }
}

public class GMNodeNullException : GMNodeException
{
    public GMNodeNullException()
        : base($"Unexpected null JSON tree node.")
    {

    }
}

/// <summary>
/// For example, reading Record on a GMArray gives "Type mismatch in JSON tree: GMArray seen where
/// GMRecord expected".
/// </summary>
public class GMNodeTypeMismatchException(Type seen, Type expected) : GMNodeException($"Type mismatch in JSON tree: {seen.Name} seen where {expected.Name} expected");

public class GMNodeFieldNotFoundException : GMNodeException
{
    public readonly string FieldName;
        
    public GMNodeFieldNotFoundException(string fieldName)
        : base($"Cannot find field '{fieldName}' in GMRecord.")
    {
        FieldName = fieldName;
    }
}

public class GMNodeFieldAlreadyExistsException : GMNodeException
{
    public readonly string FieldName;
        
    public GMNodeFieldAlreadyExistsException(string fieldName) 
        : base($"Field '{fieldName}' already exists in GMRecord.  Field names must be unique.")
    {
        FieldName = fieldName;
    }
}
