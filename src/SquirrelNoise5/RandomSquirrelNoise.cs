/*
 * Wraps SquirrelNoise5 as a System.Random, where each value is a hash of a position and the seed,
 * so the same seed and position give the same number. Generate and GeneratePercent read any 1D to
 * 3D coordinate without changing state. Next moves an internal position forward by one on each
 * call. StringToInt turns string seeds into an int.
 */
using System;

namespace SquirrelNoise5 {
    public class RandomSquirrelNoise : Random  {
        
        private int position;
        private int seed;

        public RandomSquirrelNoise() {
            // With no seed given, one is drawn at random, and base Random is left unseeded.
            this.seed = new Random().Next(Int32.MinValue, Int32.MaxValue);
        }

        public RandomSquirrelNoise(int Seed) : base(Seed) {
            this.seed = Seed;
        }

        public RandomSquirrelNoise(string Seed) : base(RandomSquirrelNoise.StringToInt(Seed)) {
            this.seed = RandomSquirrelNoise.StringToInt(Seed);
        }

        public static int StringToInt(string str) {
             // Each character is added and scrambled in turn, so the result depends on the
             // characters and on their order.
             uint hash = SquirrelNoise5.SQ5_BIT_NOISE1;
             foreach (char c in str) {
               hash += c;
               hash = hash ^ hash >> 9;
               hash *= SquirrelNoise5.SQ5_BIT_NOISE2;
               hash = hash ^ hash >> 11;
             }
             hash *= SquirrelNoise5.SQ5_BIT_NOISE3;
             hash = hash ^ hash >> 17;
             return (int)hash;
        }

        /// <summary>
        /// Stateless: position is neither read nor moved, so calls can be repeated or made in any
        /// order.
        /// </summary>
        public int Generate(int x) {
            return (int)SquirrelNoise5.GetNoiseUint(x, this.seed);
        }

        public int Generate(int x, int y) {
            return (int)SquirrelNoise5.GetNoiseUint(x, y, this.seed);
        }

        public int Generate(int x, int y, int z) {
            return (int)SquirrelNoise5.GetNoiseUint(x, y, z, this.seed);
        }
        public float GeneratePercent(int x) {
            return SquirrelNoise5.GetNoiseZeroToOne(x, this.seed);
        }

        public float GeneratePercent(int x, int y) {
            return SquirrelNoise5.GetNoiseZeroToOne(x, y, this.seed);
        }

        public float GeneratePercent(int x, int y, int z) {
            return SquirrelNoise5.GetNoiseZeroToOne(x, y, z, this.seed);
        }

        /// <summary>
        /// Math.Abs of int.MinValue throws OverflowException, so a noise value of exactly that
        /// gives int.MaxValue instead.
        /// </summary>
        public override int Next() {
            // position starts at 0, so the first Next hashes position 1.
            position++;
            int value = this.Generate(position);
            // Results run from 0 to int.MaxValue inclusive.
            return value == int.MinValue ? int.MaxValue : Math.Abs(value);
        }

        public override double NextDouble()
        {
            // Advancing position keeps Next in step with the call count, but the value returned
            // comes from base Random.
            this.position++;
            return base.NextDouble();
        }
    }
}
