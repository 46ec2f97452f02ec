using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using ElvoZo;

using static ElvoZo.TextFormatters;

namespace SerialisationCompiledCode
{
	/// <summary>
	/// Read and Write overloads are picked by the type of the out or ref parameter, so generated
	/// serializers can use one name for every primitive.
	/// </summary>
	public static class BasicTypesFunctions
    {
		// Primitive types
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.Char result)
		{
			rdr.ExpectChar(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.SByte result)
		{
			rdr.ExpectSByte(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.Int16 result)
		{
			rdr.ExpectInt16(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.Int32 result)
		{
			rdr.ExpectInt32(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.Int64 result)
		{
			rdr.ExpectInt64(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.Byte result)
		{
			rdr.ExpectByte(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.UInt16 result)
		{
			rdr.ExpectUint16(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.UInt32 result)
		{
			rdr.ExpectUint32(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.UInt64 result)
		{
			rdr.ExpectUint64(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.Single result)
		{
			rdr.ExpectSingle(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.Double result)
		{
			rdr.ExpectDouble(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.Boolean result)
		{
			rdr.ExpectBool(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.String? result)
		{
			// A JSON null gives a null string; anything else must be a string.
			if (!rdr.IsNull())
			{
				rdr.ExpectString(out result);
			}
			else
			{
				result = null;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(ZALSATRAJsonReader rdr, out System.DateTime result)
		{
			rdr.ExpectDateTime(out result);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.DateTime field)
		{
			// write as string, not data structure, in system code.
			wtr.FieldContentQuotedText(field.ToString()); // - Quoted because it is actually a string.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.SByte field)
		{
			wtr.FieldContentUnquotedASCII(field.ToString()); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.Int16 field)
		{
			wtr.FieldContentUnquotedASCII(field.ToString()); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.Int32 field)
		{
			wtr.FieldContentUnquotedASCII(field.ToString()); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.Int64 field)
		{
			wtr.FieldContentUnquotedASCII(field.ToString()); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.Byte field)
		{
			wtr.FieldContentUnquotedASCII(field.ToString()); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.UInt16 field)
		{
			wtr.FieldContentUnquotedASCII(field.ToString()); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.UInt32 field)
		{
			wtr.FieldContentUnquotedASCII(field.ToString()); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.UInt64 field)
		{
			wtr.FieldContentUnquotedASCII(field.ToString()); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.Single field)
		{
			wtr.FieldContentUnquotedASCII(NSToString(field)); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.Double field)
		{
			wtr.FieldContentUnquotedASCII(NSToString(field)); // - Unquoted because it is a number.
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.Boolean field)
		{
			wtr.FieldContentUnquotedASCII(field ? "true" : "false"); // - Unquoted because it is a literal (not quoted because it is not a string).
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.String? field)
		{
			// Null is written as the JSON null literal, so Read gives back null rather than an
			// empty string.
			if (field == null)
				 wtr.WriteNull();
			else
				   wtr.FieldContentQuotedText(field);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(ZALSATRAJsonWriter wtr, ref System.Char field)
		{
			// A char is written as a one-character string and read back with ExpectChar.
			wtr.FieldContentQuotedText(field.ToString()); // - Quoted because it is a string.
		}

		//Dictionary-Int
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ConvertDictionaryKey(ZALSATRAJsonReader rdr, string keyAsString, out int key)
		{
			// JSON object keys are always strings, so int-keyed dictionaries parse each key back;
			// a key that isn't an int fails the whole read.
			if (int.TryParse(keyAsString, out key))
			{
				return;
			}
			// json key as string never got converted to int
			throw rdr.ParseFailException("Failed to convert string to int-type dictionary key.");
		}

		// Dictionary-String
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ConvertDictionaryKey(ZALSATRAJsonReader rdr, string keyAsString,
			out string key)
		{
			// String keys need no conversion; this overload lets generated code call
			// ConvertDictionaryKey for either key type.
			key = keyAsString;
		}

		/// <summary>
		/// Rejects a duplicate key instead of letting the later value overwrite the earlier one.
		/// keyAsString goes in the message because it is the key as written in the file.
		/// </summary>
		public static void TryAddToDictionary<TKey, TValue>(
			ZALSATRAJsonReader rdr, Dictionary<TKey, TValue> dict,
			TKey key, TValue value, string keyAsString)
		{
			if (!dict.ContainsKey(key))
			{
				dict.Add(key, value);
				return;
			}
			throw rdr.ParseFailException("Failed to add key '" + keyAsString +
				"' to dictionary because it is a duplicate of one that already exists.");
		}
	}
}
