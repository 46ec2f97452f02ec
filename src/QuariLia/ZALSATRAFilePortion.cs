namespace QuariLia;

/// <summary>
/// A small record type indicating the position in and length of a portion
/// of a UTF8 text file.
/// </summary>
public record ZALSATRAFilePortion(int Start, int Length)
{ }
