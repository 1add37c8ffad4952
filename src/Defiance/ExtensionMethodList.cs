/*
 * List helpers for random picking and removal, bulk or conditional adding, cloning, in-place
 * shuffling, and finding or removing items by runtime type. Random operations forward to utility
 * using utility.random unless a System.Random is passed, so a seeded instance gives repeatable
 * results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;

namespace Defiance
{
	public static class ExtensionMethodList
	{
		public static T ChooseOne<T>(this List<T> list)
		{
			return list.ChooseOne(utility.random);
		}
		public static T ChooseOne<T>(this List<T> list, System.Random r)
		{
			return utility.ChooseOne( r, list );
		}
		public static T ChooseWeighted<T>(this List<T> list)
		{
			return list.ChooseWeighted(utility.random);
		}
		public static T ChooseWeighted<T>( this List<T> list, System.Random random )
		{
			return utility.ChooseWeighted( random, list );
		}
		public static T Take<T>( this List<T> list )
		{
			return list.Take( utility.random );
		}
		public static T Take<T>(this List<T> list, System.Random random)
		{
			return utility.Take( random, list );
		}
		public static T TakeFirst<T>(this List<T> list)
		{
			return utility.TakeAt(list, 0);
		}
		public static List<T> ChooseMultiple<T>( this List<T> list, int number )
		{
			return ChooseMultiple(list, utility.random, number);
		}
		public static List<T> ChooseMultiple<T>(this List<T> list, System.Random random, int number)
		{
			return utility.ChooseMultiple(random, list, number);
		}

		/// <summary>
		/// Returns default(T) when there are fewer than two items, instead of throwing.
		/// </summary>
		public static T Second<T>( this List<T> list )
		{
			if ( list.Count > 1 ) return list[1];
			return default( T );
		}

		/// <summary>
		/// List.Remove drops only the first match, so each entry in toRemove removes at most one
		/// occurrence and duplicates remove that many.
		/// </summary>
		public static void Remove<T>( this List<T> list, List<T> toRemove)
		{
			foreach ( var item in toRemove )
				list.Remove( item );
		}
		public static void Add<T>(this List<T> list, T value, params T[] additionalValues)
		{
			list.Add( value );
			if ( additionalValues.Length > 0 ) list.AddRange( additionalValues );
		}

		public static void AddMany<T>( this List<T> list, T value, int times )
		{
			for ( int i = 0; i < times; i++ )
				list.Add( value );
		}

		/// <summary>
		/// value is always among the candidates, so there is at least one choice; only the single
		/// chosen item is appended.
		/// </summary>
		public static void AddRandom<T>(this List<T> list, T value, params T[] valueChoices)
		{
			var candidates = new List<T>();
			candidates.Add( value );
			candidates.AddRange( valueChoices );
			var chosen = candidates.ChooseOne();
			list.Add( chosen );
		}

		public static void AddIfDistinct<T>( this List<T> list, T addition )
		{
			if ( !list.Contains( addition ) ) list.Add( addition );
		}
		public static void AddRangeDistinct<T>(this List<T> list, IEnumerable<T> additions)
		{
			// The set is built before adding and never updated, so repeats within additions are
			// all added: [1] plus (2, 2) gives [1, 2, 2].
			HashSet<T> set = list.ToHashSet();
			foreach ( var addition in additions )
				if ( !set.Contains( addition ) ) list.Add( addition );
		}

		public static List<T> Clone<T>(this List<T> listToClone) where T : ICloneable
		{
			// Each item's own Clone decides how deep the copy goes.
			return listToClone.Select(item => (T)item.Clone()).ToList();
		}

		//I'm putting this up here because it seems like there should be a built-in way to shuffle a list without
		//being super creative, but I don't see one
		public static void Shuffle<T>( this IList<T> list )
		{
			list.Shuffle( utility.random );
		}
		/// <summary>
		/// Fisher–Yates shuffle in place. It walks down from the last index and swaps each position
		/// with one chosen from 0 to that index inclusive, since r.Next(length + 1) excludes its
		/// bound.
		/// </summary>
		public static void Shuffle<T>( this IList<T> list, System.Random r)
		{
			int length = list.Count;
			while ( length > 1 )
			{
				length--;
				int swapIndex = r.Next(length + 1);
				T swap = list[swapIndex];
				list[swapIndex] = list[length];
				list[length] = swap;
			}
		}

		public static bool ContainsType( this IList list, Type type )
		{
			if ( list == null ) return false;
			foreach ( var item in list )
				if ( type.IsAssignableFrom( item.GetType() ) ) return true;

			return false;
		}
		public static bool ContainsType<T>( this IList list )
		{
			return list.ContainsType( typeof( T ) );
		}
		public static void RemoveType( this IList list, Type type )
		{
			if ( list == null ) return;
			// Walks backwards so that RemoveAt shifts only indices already visited.
			for ( int i = list.Count - 1; i >= 0; i-- )
				if ( list[i] != null && type.IsAssignableFrom( list[i].GetType() ) ) list.RemoveAt( i );
		}
		public static void RemoveType<T>(this IList list)
		{
			list.RemoveType( typeof( T ) );
		}

		/// <summary>
		/// Does nothing when the list already matches shouldExist.
		/// </summary>
		public static void AddOrRemove<T>(this IList<T> list, T value, bool shouldExist)
		{
			//remove
			if (list.Contains(value) && !shouldExist) list.Remove(value);
			//add
			else if (!list.Contains(value) && shouldExist) list.Add(value);
		}
	}
}
