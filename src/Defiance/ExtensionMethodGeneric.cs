/*
 * General extensions for any type. They wrap a value in a list, test inclusive ranges and
 * membership, hash a value's serialized bytes, append to and search arrays, pick a random element,
 * and loosely convert objects to bool or enum or test them for being numeric.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Defiance
{
	public static class ExtensionMethodGeneric
	{
		public static List<T> ToNewList<T>(this T item )
		{
			var list = new List<T>();
			list.Add( item );
			return list;
		}

		public static bool Between<T>( this T item, T start, T end )
		{
			// Inclusive at both ends and uses Comparer<T>.Default, so 5.Between(1, 5) is true.
			return Comparer<T>.Default.Compare(item, start) >= 0 && Comparer<T>.Default.Compare(item, end) <= 0;
		}
		public static bool Between<T>( this T item, (T, T) range )
		{
			return item.Between( range.Item1, range.Item2 );
		}


		public static bool IsOneOf<T>(this T item, params T[] list)
		{
			return list.Contains( item );
		}
		public static bool IsOneOf<T>( this T item, List<T> list )
		{
			return list.Contains( item );
		}


		public static bool IsNotOneOf<T>( this T item, params T[] list )
		{
			return !list.Contains( item );
		}
		public static bool IsNotOneOf<T>( this T item, List<T> list )
		{
			return !list.Contains( item );
		}

		/// <summary>
		/// Hashes the BinaryFormatter serialization of the value, so the value's type must be
		/// serializable or Serialize throws. Each byte is folded in as hash * 33 + byte, starting
		/// from a fixed seed, and ulong overflow simply wraps.
		/// </summary>
		public static ulong GetHashDJB2<T>(this T value)
		{
			byte[] bytes;
			var formatter = new BinaryFormatter();
			using ( var stream = new MemoryStream() )
			{
				formatter.Serialize(stream, value);
				bytes = stream.ToArray();
			}

			ulong hash = 9001ul;
			foreach ( var c in bytes.AsEnumerable() )
				hash = (hash << 5) + hash + c; // hash * 33 + c
			return hash;
		}

		public static T ChooseOne<T>(this T[] array)
		{
			return utility.ChooseOne(array.ToList());
		}

		/// <summary>
		/// Builds a new array with the original items first and the additions after them; the
		/// source array is left unchanged, so callers must keep the return value.
		/// </summary>
		public static T[] Add<T>( this T[] array, params T[] additions )
		{
			int originalLength = array.Length;

			var result = new T[originalLength + additions.Length];
			for ( int x = 0; x < originalLength; x++ ) result[ x ] = array[ x ];
			for ( int x = 0; x < additions.Length; x++ ) result[ originalLength + x ] = additions[ x ];

			return result;
		}

		public static int IndexOf<T>(this T[] array, T instance)
		{
			return array.ToList().IndexOf( instance );
		}

		public static bool ToBool( this object value )
		{
			// A real bool is returned as is. Any other value is trimmed and lowercased, so null,
			// "", " 0 " and "False" give false, while "no" or "1" give true.
			if ( value is bool ) return ( bool )value;

			if ( value == null ) return false;
			var val = value.ToString().Trim().ToLower();
			if ( val.IsEmpty() ) return false;
			if ( val == "false" ) return false;
			if ( val == "0" ) return false;
			return true;
		}

		public static T ToEnum<T>( this object value ) where T : struct
		{
			// A non-enum T logs error 718 and returns default instead of throwing.
			if ( !typeof( T ).IsEnum )
			{
				DLogger.Error( 718, "The value type T is not an enum." );
				return default( T );
			}

			if ( value is T ) return ( T )value;

			if ( value == null ) return default( T );
			// Parsing ignores case; text that does not parse falls back to default(T).
			if ( !Enum.TryParse<T>( value.ToString(), true, out var result ) )
				return default( T );

			return result;
		}

		public static bool IsNumber(this object obj)
		{
			// obj must not be null, since GetType is called on it; char and bool are not counted
			// as numbers.
			switch(Type.GetTypeCode(obj.GetType()))
			{
				case TypeCode.Byte:
				case TypeCode.Decimal:
				case TypeCode.Double:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.SByte:
				case TypeCode.Single:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64: return true;
				default: return false;
			}
		}
	}
}
