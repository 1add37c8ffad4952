/*
 * Sequence helpers: string conversion, random choice through utility, emptiness tests and
 * membership checks. The List overloads convert to arrays and forward to the params versions, and
 * ContainsNone and ContainsNeither are negations of ContainsAny.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Defiance
{
	public static class ExtensionMethodIEnumerable
	{
		public static string[] ToArrayOfStrings<T>(this IEnumerable<T> list, Func<T, string> logic = null)
		{
			// The sequence is counted first and then enumerated again, so it must yield the same
			// items on both passes.
			string[] result = new string[list.Count()];
			int i = 0;
			foreach ( var item in list ) {
				result[i] = logic != null ? logic(item) : item.ToString();
				i++;
			}
			return result;
		}

		public static string ToStringList<T>(this IEnumerable<T> list, string separator = ", ")
		{
			return utility.ListToString(list, separator);
		}

		public static T ChooseOne<T>(this IEnumerable<T> enumerable)
		{
			return utility.ChooseOne(enumerable.ToList());
		}

		public static T ChooseOne<T>(this IEnumerable<T> enumerable, System.Random random)
		{
			return utility.ChooseOne(random, enumerable.ToList());
		}

		public static bool IsEmpty<T>(this IEnumerable<T> list)
		{
			// Unlike None, a null sequence counts as empty here, whereas Any would throw on null.
			return list == null || !list.Any();
		}

		public static bool None<T>(this IEnumerable<T> list)
		{
			return !list.Any();
		}

		public static bool None<T>(this IEnumerable<T> list, Func<T, bool> predicate)
		{
			return !list.Any( predicate );
		}

		/// <summary>
		/// Returns false for a null list or an empty values array, so ContainsNone with no values
		/// is true.
		/// </summary>
		public static bool ContainsAny<T>( this IEnumerable<T> list, params T[] values )
		{
			//Don't error, just return false
			if ( list == null ) return false;

			foreach ( var value in values )
				if ( list.Contains( value ) ) return true;
			return false;
		}
		public static bool ContainsAny<T>( this IEnumerable<T> list, List<T> values)
		{
			return ContainsAny(list, values.ToArray());
		}
		/// <summary>
		/// An empty values array gives true, except for a null list, which always gives false.
		/// </summary>
		public static bool ContainsAll<T>( this IEnumerable<T> list, params T[] values )
		{
			//Don't error, just return false
			if ( list == null ) return false;

			foreach ( var value in values )
				if ( !list.Contains( value ) ) return false;
			return true;
		}
		public static bool ContainsAll<T>( this IEnumerable<T> list, List<T> values)
		{
			return ContainsAll(list, values.ToArray());
		}

		public static bool ContainsNone<T>( this IEnumerable<T> list, params T[] values )
		{
			return !ContainsAny(list, values);
		}
		public static bool ContainsNone<T>( this IEnumerable<T> list, List<T> values)
		{
			return ContainsNone(list, values.ToArray());
		}

		public static bool ContainsNeither<T>(this IEnumerable<T> list, T a, T b)
		{
			return list.ContainsNone(a, b);
		}
	}
}
