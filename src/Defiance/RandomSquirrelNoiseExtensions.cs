/*
 * Range helpers over RandomSquirrelNoise. Each Random overload uses maxValue + 1 as the span,
 * either by passing it to r.Next or by scaling it with GeneratePercent for one or two position
 * inputs. RandomRange, d20, Roll and ChooseOne build on those overloads by shifting, comparing or
 * indexing with the draw. GetHashSQN5 turns a value's ToString text into an int through
 * StringToInt.
 */
using System.Collections.Generic;
using System.Linq;
using SquirrelNoise5;

namespace Defiance
{
    public static class RandomSquirrelNoiseExtensions
    {
        public static int Random(this RandomSquirrelNoise r, int maxValue)
        {
            // The bound passed is maxValue + 1, so a maxValue of int.MaxValue wraps to
            // int.MinValue in the default unchecked context.
            return r.Next(maxValue + 1);
        }

        public static int Random(this RandomSquirrelNoise r, int maxValue, int x)
        {
            // The int cast truncates toward zero; for example, maxValue 100 with a percent of
            // 0.995 gives 101 * 0.995 = 100.495, which becomes 100.
            return (int) ((maxValue + 1) * r.GeneratePercent(x));
        }

        public static int Random(this RandomSquirrelNoise r, int maxValue, int x, int y)
        {
            return (int) ((maxValue + 1) * r.GeneratePercent(x, y));
        }

        /// <summary>
        /// Returns 'true' if the random value is less than or equal to 'against'
        /// </summary>
        /// <param name="against">0-100; 0%-100%</param>
        /// <returns></returns>
        public static bool Roll(this RandomSquirrelNoise r, int against, int x)
        {
            // The draw comes from Random(100, x); with draws of 0 to 100, an against of 30
            // succeeds on the 31 values 0 to 30, and an against of 100 succeeds on all of them.
            return against >= r.Random(100, x);
        }

        /// <summary>
        /// Returns 'true' if the random value is less than or equal to 'against'
        /// </summary>
        /// <param name="against">0-100; 0%-100%</param>
        /// <returns></returns>
        public static bool Roll(this RandomSquirrelNoise r, int against, int x, int y)
        {
            return against >= r.Random(100, x, y);
        }

        public static int d20(this RandomSquirrelNoise r, int x)
        {
            // RandomRange(1, 20) gives span 19, so the draw from Random(19, x) is shifted up by 1;
            // for example, a draw of 19 gives 20.
            return r.RandomRange(1, 20, x);
        }

        /// <summary>
        /// Get a random number between 'minInclusive' and 'maxInclusive'
        /// </summary>
        public static int RandomRange(this RandomSquirrelNoise r, int minInclusive, int maxInclusive)
        {
            // For example, minInclusive 5 and maxInclusive 8 give span 3; a draw of 0 to 3 then
            // yields 5 to 8.
            int range = maxInclusive - minInclusive;
            int result = r.Random(range);
            return minInclusive + result;
        }

        public static int RandomRange(this RandomSquirrelNoise r, int minInclusive, int maxInclusive, int x)
        {
            int range = maxInclusive - minInclusive;
            int result = r.Random(range, x);
            return minInclusive + result;
        }

        public static int RandomRange(this RandomSquirrelNoise r, int minInclusive, int maxInclusive, int x, int y)
        {
            int range = maxInclusive - minInclusive;
            int result = r.Random(range, x, y);
            return minInclusive + result;
        }

        /// <summary>
        /// Selects a single item from the list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static T ChooseOne<T>(this IReadOnlyCollection<T> list, RandomSquirrelNoise r)
        {
            if (!list.Any()) {
                return default;
            }

            // Count - 1 is the highest index because Random includes maxValue. The empty check
            // above keeps this from becoming -1.
            int index = r.Random(list.Count - 1);
            // For collections that are not lists, ElementAt walks the sequence up to the index.
            return list.ElementAt(index);
        }
    
        public static T ChooseOne<T>(this IReadOnlyCollection<T> list, RandomSquirrelNoise r, int x)
        {
            if (!list.Any()) {
                // For reference types, default is null, which a caller cannot tell apart from a
                // null element.
                return default;
            }

            int index = r.Random(list.Count - 1, x);
            return list.ElementAt(index);
        }
    
        public static T ChooseOne<T>(this IReadOnlyCollection<T> list, RandomSquirrelNoise r, int x, int y)
        {
            if (!list.Any()) {
                return default;
            }

            int index = r.Random(list.Count - 1, x, y);
            return list.ElementAt(index);
        }

        public static int GetHashSQN5<T>(this T value)
        {
            // The hash depends only on ToString text, so values with equal text hash equal. A null
            // reference value throws here when ToString is called.
            return RandomSquirrelNoise.StringToInt(value.ToString());
        }
    }
}
