using System;

namespace QuariLia;

/// <summary>
/// Marks the property that holds a type's tag; with [DataContract], the type takes part in tag versioning.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ZALSATRATypeTagAttribute : Attribute
{
}
