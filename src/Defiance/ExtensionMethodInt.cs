/*
 * Integer counterparts of the float helpers: percent conversion (25 becomes 0.25), rolls against
 * utility.d100, widening to float arrays, and signed formatting with integer output forced on.
 */
using System;
using UnityEngine;

namespace Defiance
{
	public static class ExtensionMethodInt
	{
		public static float ToPercent(this int num)
		{
			return num / 100f;
		}
		public static bool Roll(this int chance)
		{
			return chance.Roll( utility.random );
		}
		public static bool Roll(this int chance, System.Random r)
		{
			return utility.d100(r) <= chance;
		}
		public static float[] ToFloatArray(this int[] array)
		{
			var ret = new float[array.Length];
			for ( int i = 0; i < array.Length; i++ ) ret[i] = array[i];
			return ret;
		}


		public static string ToStringPlusMinus( this int num, bool hideZero = false )
		{
			return utility.FormatStringPlusMinus( num, hideZero, true );
		}
	}
}
