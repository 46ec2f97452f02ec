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
/// Only the expected type is passed, so the message repeats that one name in both places.
/// </summary>
public class GMNodeTypeMismatchException(Type t) : GMNodeException($"Type mismatch in JSON tree: {t.Name} seen where {t.Name} expected");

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
