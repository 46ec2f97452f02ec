namespace QuariLia;

/// <summary>
/// The user deserialisation context that a reader carries; generated deserialisers derive from it.
/// </summary>
public class ZALSATRADeserialiserBase
{
}
