/*
 * Dictionary and hash set helpers. They look up a key with a fallback, sum numeric values per key,
 * merge one dictionary into another with overwrite, invert key/value pairs, and render all entries
 * as one string with configurable brackets and separators.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Defiance
{
	public static class ExtensionMethodDictionary
	{
		/// <summary>
		/// Returns the caller's fallback when the key is absent, instead of throwing.
		/// </summary>
		public static TValue GetIfExists<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue or)
		{
			if ( !dictionary.ContainsKey( key ) ) return or;
			return dictionary[key];
		}
		/// <summary>
		/// Adds v to the value already stored for k, or stores v if k is absent, e.g. {a:2} with
		/// (a, 3) becomes {a:5}.
		/// </summary>
		public static void AddAccumulate<TKey, TValue>(this Dictionary<TKey, float> d, TKey k, float v)
		{
			if ( d.ContainsKey( k ) ) d[k] = v + d[k];
			else d[k] = v;
		}
		public static void AddAccumulate<TKey, TValue>(this Dictionary<TKey, int> d, TKey k, int v)
		{
			if ( d.ContainsKey( k ) ) d[k] = v + d[k];
			else d[k] = v;
		}
		/// <summary>
		/// On an equal key, the entry from them overwrites ours; them itself is not changed.
		/// </summary>
		public static void Merge<TKey, TValue>(this Dictionary<TKey, TValue> us, Dictionary<TKey, TValue> them)
		{
			foreach ( var (key, value) in them )
				us[key] = value;
		}
		public static Dictionary<TValue, TKey> SwapKeysAndValues<TKey, TValue>(this Dictionary<TKey, TValue> d)
		{
			var result = new Dictionary<TValue, TKey>();
			foreach ( var item in d )
				result.Add( item.Value, item.Key );
			return result;
		}
		public static string ToStringDictionary<TKey, TValue>(this Dictionary<TKey, TValue> d, string encloseStart = "[", string prefix = "[", string separator = ", ", string suffix = "]", string delimiter = ", ", string encloseEnd = "]")
		{
			var sb = new StringBuilder( encloseStart );
			for ( int i = 0; i < d.Count; i++ )
			{
				var kv = d.ElementAt( i );
				// The delimiter goes only before the second and later entries, so with the
				// defaults {x:1, y:2} renders as "[[x, 1], [y, 2]]".
				sb.AppendFormat( "{0}{1}{2}{3}{4}{5}", i > 0 ? delimiter : "", prefix, kv.Key.ToString(), separator, kv.Value.ToString(), suffix );
			}
			sb.Append( encloseEnd );
			return sb.ToString();
		}
	}

	public static class ExtensionMethodHashSet
	{
		public static void Add<T>( this HashSet<T> set, IEnumerable<T> items )
		{
			// Items already in the set, and repeats within items, are ignored by UnionWith.
			set.UnionWith( items );
		}
	}
}
