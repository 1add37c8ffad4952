/*
 * Float helpers: percent conversion, signed formatting, snapping a value to the closest of a set
 * of options, probability rolls and truncation to ints. Rolls and signed formatting hand off to
 * utility, and the parameterless Roll uses the shared utility.random.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Defiance
{
	public static class ExtensionMethodFloat
	{
		public static float ToPercent(this float num)
		{
			return num / 100f;
		}

		public static string ToStringPlusMinus( this float num, bool hideZero = false, bool toInt = false )
		{
			return utility.FormatStringPlusMinus( num, hideZero, toInt );
		}

		/// <summary>
		/// Ties keep the earlier option because of the &gt;= test, so 5 with options (4, 6) returns
		/// 4.
		/// </summary>
		public static float RoundToNearest( this float num, params float[] options )
		{
			if ( options.Length == 0 ) return num;

			int bestIndex = 0;
			float bestDistance = float.PositiveInfinity;
			for ( int i = 0; i < options.Length; i++ )
			{
				float dist = Math.Abs( num - options[i] );
				if ( dist >= bestDistance ) continue;
				bestDistance = dist;
				bestIndex = i;
			}
			return options[bestIndex];
		}

		public static float RoundDownToNearest( this float num, params float[] options )
		{
			if ( options.Length == 0 ) return num;

			int bestIndex = -1;
			float bestDistance = float.PositiveInfinity;
			for ( int i = 0, length = options.Length; i < length; i++ )
			{
				// Only options at or below num are candidates, so 7 with (5, 8, 10) gives 5, while
				// 3 with the same options falls back to the minimum, 5.
				if ( num < options[i] ) continue;

				float dist = Math.Abs( num - options[i] );
				if ( dist >= bestDistance ) continue;
				bestDistance = dist;
				bestIndex = i;
			}

			//value is less than any options found. just return the min instead
			if ( bestIndex == -1 )
				return options.Min();

			return options[bestIndex];
		}

		public static float RoundUpToNearest( this float num, params float[] options )
		{
			if ( options.Length == 0 ) return num;

			int bestIndex = -1;
			float bestDistance = float.PositiveInfinity;
			for ( int i = 0, length = options.Length; i < length; i++ )
			{
				// Only options at or above num are candidates, so 7 with (5, 8, 10) gives 8, while
				// 12 falls back to the maximum, 10.
				if ( num > options[i] ) continue;

				float dist = Math.Abs( num - options[i] );
				if ( dist >= bestDistance ) continue;
				bestDistance = dist;
				bestIndex = i;
			}

			//value is greater than any options found. just return the max instead
			if ( bestIndex == -1 )
				return options.Max();

			return options[bestIndex];
		}

		public static bool Roll( this float chance )
		{
			return chance.Roll(utility.random);
		}
		public static bool Roll( this float chance, System.Random random )
		{
			// Succeeds when the utility.d100 result is at or below chance, so chance is read on
			// that roll's scale and a larger chance passes more often.
			return utility.d100(random) <= chance;
		}
		public static int[] ToIntArray(this float[] array)
		{
			var ret = new int[array.Length];
			// The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
			for ( int i = 0; i < array.Length; i++ ) ret[i] = (int)array[i];
			return ret;
		}
	}
}
