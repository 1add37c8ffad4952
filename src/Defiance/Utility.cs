using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Defiance
{
	/// <summary>
	/// Shared helpers behind the extension methods: random picks, text formatting and safe parsing.
	/// </summary>
	public static class utility
	{
		/// <summary>
		/// The Random used by the extension methods when the caller passes none.
		/// </summary>
		public static System.Random random = new System.Random();

		/// <summary>
		/// A roll from 1 to 100, both included.
		/// </summary>
		public static int d100( System.Random r )
		{
			return r.Next( 1, 101 );
		}

		public static T ChooseOne<T>( List<T> list )
		{
			return ChooseOne( random, list );
		}
		/// <summary>
		/// An empty list gives default(T).
		/// </summary>
		public static T ChooseOne<T>( System.Random r, List<T> list )
		{
			if ( list.Count == 0 ) return default( T );
			return list[r.Next( list.Count )];
		}

		public static T Choose<T>( params T[] options )
		{
			return ChooseOne( random, new List<T>( options ) );
		}

		/// <summary>
		/// Earlier items are likelier: of n items, item i weighs n - i.
		/// </summary>
		public static T ChooseWeighted<T>( System.Random r, List<T> list )
		{
			int count = list.Count;
			if ( count == 0 ) return default( T );

			int roll = r.Next( count * ( count + 1 ) / 2 );
			for ( int i = 0; i < count; i++ )
			{
				roll -= count - i;
				if ( roll < 0 ) return list[i];
			}
			return list[count - 1];
		}

		/// <summary>
		/// Removes one item at random from the list and returns it.
		/// </summary>
		public static T Take<T>( System.Random r, List<T> list )
		{
			return TakeAt( list, r.Next( list.Count ) );
		}
		public static T TakeAt<T>( List<T> list, int index )
		{
			if ( list.Count == 0 ) return default( T );
			T item = list[index];
			list.RemoveAt( index );
			return item;
		}

		/// <summary>
		/// A new list of items from distinct places of the list, all of them when the list is
		/// shorter; the list itself is left as it is.
		/// </summary>
		public static List<T> ChooseMultiple<T>( System.Random r, List<T> list, int number )
		{
			var remaining = new List<T>( list );
			var chosen = new List<T>();
			while ( chosen.Count < number && remaining.Count > 0 )
				chosen.Add( Take( r, remaining ) );
			return chosen;
		}

		public static string ListToString<T>( IEnumerable<T> list, string separator )
		{
			return string.Join( separator, list );
		}

		public static string StripHTMLTagsRegex( string s )
		{
			return Regex.Replace( s, "<[^>]*>", string.Empty );
		}

		/// <summary>
		/// "a sword", "an apple".
		/// </summary>
		public static string WithArticle( string s )
		{
			return ( s.StartsWithVowel() ? "an " : "a " ) + s;
		}

		public static void While( Func<bool> condition, Action body )
		{
			while ( condition() ) body();
		}

		/// <summary>
		/// "+3", "-2.5"; zero gives "0", or "" when hideZero.
		/// </summary>
		public static string FormatStringPlusMinus( float value, bool hideZero, bool toInt )
		{
			if ( toInt ) value = (float)Math.Round( value );
			if ( value == 0 ) return hideZero ? "" : "0";
			return ( value > 0 ? "+" : "" ) + value.ToString();
		}

		/// <summary>
		/// Text that doesn't parse gives 0, reported through DLogger when logError is set.
		/// </summary>
		public static int ParseIntSafely( string text, bool logError )
		{
			if ( int.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result ) ) return result;
			if ( logError ) DLogger.Error( $"Couldn't parse \"{text}\" as an int.", ProcessTag.Core );
			return 0;
		}
		public static uint ParseUIntSafely( string text )
		{
			return uint.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint result ) ? result : 0;
		}
		public static float ParseFloatSafely( string text )
		{
			return float.TryParse( text, NumberStyles.Float, CultureInfo.InvariantCulture, out float result ) ? result : 0;
		}
		public static double ParseDoubleSafely( string text )
		{
			return double.TryParse( text, NumberStyles.Float, CultureInfo.InvariantCulture, out double result ) ? result : 0;
		}
		public static long ParseLongSafely( string text )
		{
			return long.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long result ) ? result : 0;
		}
		public static ulong ParseULongSafely( string text )
		{
			return ulong.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong result ) ? result : 0;
		}
		public static short ParseShortSafely( string text )
		{
			return short.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out short result ) ? result : (short)0;
		}
		public static ushort ParseUShortSafely( string text )
		{
			return ushort.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort result ) ? result : (ushort)0;
		}
		public static byte ParseByteSafely( string text )
		{
			return byte.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out byte result ) ? result : (byte)0;
		}
		public static sbyte ParseSByteSafely( string text )
		{
			return sbyte.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out sbyte result ) ? result : (sbyte)0;
		}
	}
}
