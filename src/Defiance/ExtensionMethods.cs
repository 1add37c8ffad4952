/*
 * Miscellaneous helpers: enum names spaced at capitals, English-style list joining, vowel and
 * parity checks, and reflection utilities. The reflection helpers produce readable type names,
 * detect built-in numeric, bool and char types, and create a default instance of a type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;

namespace Defiance
{
	public static class ExtensionMethods
	{
		//Only looks at capital letters, no number handling but could add
		public static string ToSpacedString(this Enum name, char separator = ' ')
		{
			return name.ToString().SpaceByCapitals(separator);
		}

		/// <summary>
		/// Joins items as English prose: [] gives "none", [a] gives "a", [a, b] gives "a and b",
		/// and [a, b, c] gives "a, b, and c". Count() is re-evaluated for each item, so the
		/// sequence is enumerated many times.
		/// </summary>
		public static string ToStringHumanReadable<T>(this IEnumerable<T> list)
		{
			if ( list.Count() == 0 ) return "none";
			string result = "";
			int i = 0;
			foreach ( var item in list )
			{
				//dont append the leading delimiter or append it for the last one
				if ( list.Count() > 2 && i > 0 ) result += ", ";
				if ( list.Count() > 1 && i == list.Count() - 1 )
				{
					if ( list.Count() == 2 ) result += " ";
					result += "and ";
				}
				result += item.ToString();
				i++;
			}
			return result;
		}
		/// <summary>
		/// Only A, E, I, O and U count; Y never does.
		/// </summary>
		public static bool IsVowel(this char letter)
		{
			letter = char.ToUpper(letter);
			switch ( letter )
			{
				case 'A':
				case 'E':
				case 'I':
				case 'O':
				case 'U':
					return true;

				default:
					return false;
			}
		}
		public static bool IsEven(this int number)
		{
			// For negatives, % gives -1 rather than 1, but the == 0 test still classifies them
			// correctly.
			return number % 2 == 0;
		}
		public static bool IsOdd(this int number)
		{
			return !number.IsEven();
		}

		/// <summary>
		/// Nested type '+' becomes '.', and generic arguments are rendered recursively. For
		/// example, Dictionary&lt;string,int&gt; gives
		/// "System.Collections.Generic.Dictionary&lt;System.String,System.Int32&gt;", with the
		/// backtick arity suffix and its bracketed arguments cut off.
		/// </summary>
		public static string GetFriendlyName( this Type type )
		{
			var friendlyName = ( type.FullName ?? type.Name ).Replace( '+', '.' );
			if ( type.IsGenericType )
			{
				int backtick = friendlyName.IndexOf( '`' );
				if ( backtick > 0 )
					friendlyName = friendlyName.Remove( backtick );
				friendlyName += "<";
				Type[] typeParameters = type.GetGenericArguments();
				for ( int i = 0; i < typeParameters.Length; ++i )
				{
					string typeParamName = typeParameters[i].GetFriendlyName();
					friendlyName += ( i == 0 ? typeParamName : "," + typeParamName );
				}
				friendlyName += ">";
			}
			return friendlyName;
		}

		public static bool IsSimple( this Type type )
		{
			// string is not counted as simple, though decimal is.
			if ( type == typeof( int ) ) return true;
			else if ( type == typeof( float ) ) return true;
			else if ( type == typeof( bool ) ) return true;
			else if ( type == typeof( char ) ) return true;
			else if ( type == typeof( long ) ) return true;
			else if ( type == typeof( sbyte ) ) return true;
			else if ( type == typeof( byte ) ) return true;
			else if ( type == typeof( short ) ) return true;
			else if ( type == typeof( ushort ) ) return true;
			else if ( type == typeof( uint ) ) return true;
			else if ( type == typeof( ulong ) ) return true;
			else if ( type == typeof( double ) ) return true;
			else if ( type == typeof( decimal ) ) return true;
			else return false;
		}

		/// <summary>
		/// Tried in order: string gives "", Type and abstract types (including interfaces) give
		/// null, then a parameterless constructor (public or not) is invoked. Failing all of those,
		/// GetUninitializedObject returns an object with zeroed fields and no constructor run.
		/// </summary>
		public static object GetDefaultInstance(this Type type) {
			if ( type == typeof( string ) ) return "";
			if ( type == typeof(Type) ) return null;
			if (type.IsAbstract)
				return null;

			ConstructorInfo defaultConstructor = type.GetConstructor(
				BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
				null, CallingConventions.HasThis, Type.EmptyTypes, null);
			if ( defaultConstructor != null )
				return defaultConstructor.Invoke( null );

			return FormatterServices.GetUninitializedObject( type );
		}
	}
}
