/*
 * Hashes integer coordinates and a seed into pseudo-random 32-bit values, so an input always maps
 * to the same output and no state is kept. Overloads with more than one dimension fold their
 * coordinates into a single index using large prime multipliers and pass it to Generate.
 * GetNoiseZeroToOne scales that result into a float. The int-seed overloads reinterpret the seed's
 * bits as uint, so they match the uint-seed overloads for the same bit pattern.
 */
namespace SquirrelNoise5
{
    public static class SquirrelNoise5
	{
		// Constants
		public const uint SQ5_BIT_NOISE1 = 0xd2a80a3f;	// 11010010101010000000101000111111
		public const uint SQ5_BIT_NOISE2 = 0xa884f197;	// 10101000100001001111000110010111
		public const uint SQ5_BIT_NOISE3 = 0x6C736F4B; // 01101100011100110110111101001011
		public const uint SQ5_BIT_NOISE4 = 0xB79F3ABB;	// 10110111100111110011101010111011
		public const uint SQ5_BIT_NOISE5 = 0x1b56c4f5;	// 00011011010101101100010011110101
        /// <summary>
        /// These weight the axes when coordinates are folded: index = x + PRIME1*y + PRIME2*z +
        /// PRIME3*t.
        /// </summary>
        public const int PRIME1 = 198491317; // Large prime number with non-boring bits
        public const int PRIME2 = 6542989; // Large prime number with distinct and non-boring bits
        public const int PRIME3 = 357239; // Large prime number with distinct and non-boring bits
        /// <summary>
        /// About 1/2^32; it maps the full uint range onto 0 to 1.
        /// </summary>
        private const double ONE_OVER_MAX_UINT = 2.3283063e-10;

        public static uint GetNoiseUint( int indexX, uint seed)
		{
			return Generate((uint)indexX, seed);
		}

		public static uint GetNoiseUint(int indexX, int indexY, uint seed)
		{
			// Example: x = 1, y = 2 gives index 1 + 198491317*2 = 396982635. Larger sums overflow
			// int and wrap in an unchecked context, and the cast to uint keeps the bits, so
			// negative sums still become valid indices.
			return Generate((uint)(indexX + (PRIME1 * indexY)), seed);
		}

		public static uint GetNoiseUint(int indexX, int indexY, int indexZ, uint seed)
		{
			return Generate((uint)(indexX + (PRIME1 * indexY) + (PRIME2 * indexZ)), seed);
		}

		public static uint GetNoiseUint(int indexX, int indexY, int indexZ, int indexT, uint seed)
		{
			return Generate((uint)(indexX + (PRIME1 * indexY) + (PRIME2 * indexZ) + (PRIME3 * indexT)), seed);
		}

        public static uint GetNoiseUint(int indexX, int seed)
        {
            // Example: seed -1 becomes uint.MaxValue, so this returns the same value as the
            // uint-seed overload given uint.MaxValue.
            return Generate((uint)indexX, (uint)seed);
        }

        public static uint GetNoiseUint(int indexX, int indexY, int seed)
        {
            return Generate((uint)(indexX + (PRIME1 * indexY)), (uint)seed);
        }

        public static uint GetNoiseUint(int indexX, int indexY, int indexZ, int seed)
        {
            return Generate((uint)(indexX + (PRIME1 * indexY) + (PRIME2 * indexZ)), (uint)seed);
        }

        public static uint GetNoiseUint(int indexX, int indexY, int indexZ, int indexT, int seed)
        {
            return Generate((uint)(indexX + (PRIME1 * indexY) + (PRIME2 * indexZ) + (PRIME3 * indexT)), (uint)seed);
        }

        public static float GetNoiseZeroToOne(int indexX, uint seed)
        {
            // Output 0 maps to 0, and after the float cast the largest outputs round up to 1.0f,
            // so both ends of the range can occur.
            return (float)(ONE_OVER_MAX_UINT * Generate((uint)indexX, seed));
        }

        public static float GetNoiseZeroToOne(int indexX, int indexY, uint seed)
		{
			return (float)(ONE_OVER_MAX_UINT * GetNoiseUint(indexX, indexY, seed));
		}

		public static float GetNoiseZeroToOne(int indexX, int indexY, int indexZ, uint seed)
		{
			return (float)(ONE_OVER_MAX_UINT * GetNoiseUint(indexX, indexY, indexZ, seed));
		}

		public static float GetNoiseZeroToOne(int indexX, int indexY, int indexZ, int indexT, uint seed)
		{
			return (float)(ONE_OVER_MAX_UINT * GetNoiseUint(indexX, indexY, indexZ, indexT, seed));
		}

        public static float GetNoiseZeroToOne(int indexX, int seed)
        {
            return (float)(ONE_OVER_MAX_UINT * GetNoiseUint(indexX, seed));
        }

        public static float GetNoiseZeroToOne(int indexX, int indexY, int seed)
        {
            return (float)(ONE_OVER_MAX_UINT * GetNoiseUint(indexX, indexY, seed));
        }

        public static float GetNoiseZeroToOne(int indexX, int indexY, int indexZ, int seed)
        {
            return (float)(ONE_OVER_MAX_UINT * GetNoiseUint(indexX, indexY, indexZ, seed));
        }

        public static float GetNoiseZeroToOne(int indexX, int indexY, int indexZ, int indexT, int seed)
        {
            return (float)(ONE_OVER_MAX_UINT * GetNoiseUint(indexX, indexY, indexZ, indexT, seed));
        }

        /// <summary>
        /// Alternates multiply or add steps with xor-shifts by 9, 11, 13, 15 and 17 bits, so each
        /// input bit reaches many output bits. All arithmetic is uint and wraps mod 2^32 in an
        /// unchecked context. Changing any constant or shift changes every output, so stored
        /// results from this function would no longer match.
        /// </summary>
        public static uint Generate(uint indexX, uint seed)
        {
            uint mangledBits = indexX;
            mangledBits *= SQ5_BIT_NOISE1;
            mangledBits += seed;
            mangledBits ^= (mangledBits >> 9);
            mangledBits += SQ5_BIT_NOISE2;
            mangledBits ^= (mangledBits >> 11);
            mangledBits *= SQ5_BIT_NOISE3;
            mangledBits ^= (mangledBits >> 13);
            mangledBits += SQ5_BIT_NOISE4;
            mangledBits ^= (mangledBits >> 15);
            mangledBits *= SQ5_BIT_NOISE5;
            mangledBits ^= (mangledBits >> 17);
            return mangledBits;
        }
    }
}
