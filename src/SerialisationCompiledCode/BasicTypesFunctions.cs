/*
 * Pairs each built-in type, plus string and DateTime, with overloads that share a name: Read
 * forwards to the reader's matching Expect method, and Write formats the value and passes it to
 * the writer as quoted or unquoted content. Calling code picks the overload through the type of
 * the field it passes. String is the only type here whose overloads carry a JSON null both ways.
 * DateTime is written as quoted text in the round-trip "o" format. Dictionary keys arrive as text,
 * so ConvertDictionaryKey turns them back into typed keys, and TryAddToDictionary inserts each
 * pair and rejects a duplicate key.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using ElvoZo;

namespace SerialisationCompiledCode;

/// <summary>
/// Strongly-typed (by name) functions to Read/Write most language intrinsic types.
/// Symmetrical Write/Read code will hopefully facilitate a quick scan for names that don't appear in both.
/// </summary>
/// <remarks>
/// <p>
/// The C# compiler can bind at compile-time to these statically typed functions without the need for interface classes.
/// </p>
/// <p>
/// Look at classes implementing the read or write role to see these functions in use.
/// </p>
/// <p>
/// See <see cref="ZALSATRAJsonWriter"/> and <see cref="ZALSATRAJsonReader"/> for a closer look at the reader and writer classes.
/// </p>
/// </remarks>
public static class BasicTypesFunctions
{
    #region Read Basic Types, Language Intrinsic Types

    /// <summary>
    /// Each Read overload is a one-line forward, so the inlining hint lets the JIT fold it into the
    /// caller; any checking of the token happens inside the reader's Expect method.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out char result)
        => rdr.ExpectChar(out result);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out sbyte result)
        => rdr.ExpectSByte(out result);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out short result)
        => rdr.ExpectInt16(out result);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out int result)
        => rdr.ExpectInt32(out result);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out long result)
        => rdr.ExpectInt64(out result);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out byte result)
        => rdr.ExpectByte(out result);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out ushort result)
        => rdr.ExpectUint16(out result);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out uint result)
        => rdr.ExpectUint32(out result);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out ulong result)
        => rdr.ExpectUint64(out result);

    // ReSharper disable BuiltInTypeReferenceStyle  Can't apply ReSharper analysis as these type names are already allocated in serialisation class specifications.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out Single result)
        => rdr.ExpectSingle(out result);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out Double result)
        => rdr.ExpectDouble(out result);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out Boolean result)
        => rdr.ExpectBool(out result);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out String result)
    {
        // Null is tested first, so a JSON null gives a null string and only non-null tokens reach
        // ExpectString.
        if (!rdr.IsNull())
            rdr.ExpectString(out result);
        else
            result = null;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Read(ZALSATRAJsonReader rdr, out DateTime result)
        => rdr.ExpectDateTime(out result);

    // ReSharper restore BuiltInTypeReferenceStyle
    #endregion  // Read Types.

    #region Write Basic Types, Language Intrinsic Types

    // ReSharper disable BuiltInTypeReferenceStyle  Can't apply ReSharper analysis as these type names are already allocated in serialisation class specifications.

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref DateTime field)
        => wtr.FieldContentQuotedText(field.ToString("o"));
    /// <summary>
    /// Signed integers use the invariant culture, so the digits and the minus sign do not depend on
    /// the machine's locale; -5 is written as the unquoted token -5.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref sbyte field)
        => wtr.FieldContentUnquotedASCII(field.ToString(CultureInfo.InvariantCulture));
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref Int16 field)
        => wtr.FieldContentUnquotedASCII(field.ToString(CultureInfo.InvariantCulture));
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref Int32 field)
        => wtr.FieldContentUnquotedASCII(field.ToString(CultureInfo.InvariantCulture));
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref Int64 field)
        => wtr.FieldContentUnquotedASCII(field.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Unsigned values use the parameterless ToString and come out as bare digits, for example 255
    /// for the largest byte.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref byte field)
        => wtr.FieldContentUnquotedASCII(field.ToString());
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref ushort field)
        => wtr.FieldContentUnquotedASCII(field.ToString());
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref uint field)
        => wtr.FieldContentUnquotedASCII(field.ToString());
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref ulong field)
        => wtr.FieldContentUnquotedASCII(field.ToString());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref Single field)
        => wtr.FieldContentUnquotedASCII(TextFormatters.NSToString(field));
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref Double field)
        => wtr.FieldContentUnquotedASCII(TextFormatters.NSToString(field));

    /// <summary>
    /// JSON booleans must be the lowercase literals, and bool.ToString would give True or False, so
    /// the text is spelled out here.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref Boolean field)
        => wtr.FieldContentUnquotedASCII(field ? "true" : "false");

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref String field)
    {
        // A null string is written as the JSON null token, which is the case the string Read
        // overload tests for first.
        if (field is null)
            wtr.WriteNull();
        else
            wtr.FieldContentQuotedText(field);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(ZALSATRAJsonWriter wtr, ref char field)
        => wtr.FieldContentQuotedText(field.ToString());
    // ReSharper restore BuiltInTypeReferenceStyle

    #endregion  // Write Basic Types.

    #region Dictionary Keys

    // Dictionary key converters, Basic types
    // Dictionary key converters, String
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ConvertDictionaryKey(ZALSATRAJsonReader rdr, string keyAsString, out int key)
    {
        // int.TryParse accepts an optional sign and surrounding white space, so "42" gives 42 and
        // " -7 " gives -7. Text such as "4x", or a number outside the Int32 range, falls through
        // to the throw.
        if (int.TryParse(keyAsString, out key))
            return;
        // The reader builds the exception and this method throws it, so a bad key stops the parse
        // and the 0 that TryParse leaves in key is never used.
        throw rdr.ParseFailException("Failed to convert string to int-type dictionary key.");
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ConvertDictionaryKey(ZALSATRAJsonReader rdr, string keyAsString, out string key)
    {
        key = keyAsString;
    }

    #endregion  // Dictionary keys.

    #region Shared helpers

    /// <summary>
    /// keyAsString is the key as it appeared in the JSON and appears only in the error message. The
    /// report therefore shows the text that was read, not the converted key.
    /// </summary>
    public static void TryAddToDictionary<TKey, TValue>(ZALSATRAJsonReader rdr, Dictionary<TKey, TValue> dict,
        TKey key, TValue value, string keyAsString)
    {
        // A duplicate becomes the reader's own parse error and the first value is kept. For an int
        // key, "1" and "01" both convert to 1, so the second of them fails here.
        if (!dict.ContainsKey(key))
        {
            dict.Add(key, value);
            return;
        }

        throw rdr.ParseFailException($"Failed to add key '{keyAsString}'" +
                                     " to dictionary because it is a duplicate of one that already exists.");
    }

    #endregion
}
