/*
 * Stores pairs in two parallel lists, where the item at an index of cacheA belongs with the item
 * at the same index of cacheB. Lookups in either direction are a linear search with object.Equals.
 * Add appends to both lists together, which keeps the indices aligned. The TryAdd methods and
 * GetOrAdd check for a match and add it in one step under cacheLock. The lock can be re-entered on
 * the same thread, so the nested Contains and IndexOf calls made while it is held do not block.
 */
using System;
using System.Collections.Generic;

namespace Defiance
{
    public class CacheHelper<A, B>
    {
        /// <summary>
        /// Must stay the same length as cacheB; an item's index here is its partner's index there.
        /// </summary>
        List<A> cacheA;
        List<B> cacheB;

        private readonly object cacheLock = new object();

        public CacheHelper()
        {
            // Clear replaces the lists instead of emptying them, which also gives the constructor
            // its first empty lists.
            Clear();
        }

        public void Clear()
        {
            lock (cacheLock)
            {
                cacheA = new List<A>();
                cacheB = new List<B>();
            }
        }

        /// <summary>
        /// Example: with (1, "x") cached, TryAddIfNeitherExists(2, "x") returns false and adds
        /// nothing, because "x" is already stored as a B.
        /// </summary>
        public bool TryAddIfNeitherExists(A a, B b)
        {
            lock (cacheLock)
            {
                if (!ContainsA(a) && !ContainsB(b))
                {
                    Add(a, b);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only a is checked, so b may repeat; GetAByB then returns the A paired with the lowest
        /// matching index.
        /// </summary>
        public bool TryAddIfANotExists(A a, B b)
        {
            lock (cacheLock)
            {
                if (!ContainsA(a))
                {
                    Add(a, b);
                    return true;
                }
            }
            return false;
        }
        public bool TryAddIfBNotExists(A a, B b)
        {
            lock (cacheLock)
            {
                if (!ContainsB(b))
                {
                    Add(a, b);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// valueFactory runs only on a miss and runs while cacheLock is held, so it must not wait
        /// on another thread that uses this cache.
        /// </summary>
        public B GetOrAdd(A a, Func<A, B> valueFactory)
        {
            lock (cacheLock)
            {
                int index = IndexOfA(a);
                if (index < 0)
                {
                    B b = valueFactory(a);
                    Add(a, b);
                    return b;
                }
                return cacheB[index];
            }
        }

        /// <summary>
        /// Add performs no duplicate check; a repeated A is stored, but lookups by A find only its
        /// earliest copy.
        /// </summary>
        public void Add(A a, B b)
        {
            lock (cacheLock)
            {
                cacheA.Add(a);
                cacheB.Add(b);
            }
        }

        /// <summary>
        /// Both throw a plain Exception when nothing matches; check with Contains or IndexOf first
        /// to avoid it.
        /// </summary>
        public B GetBByA(A instance) { return Get(instance, cacheA, cacheB); }
        public A GetAByB(B instance) { return Get(instance, cacheB, cacheA); }

        /// <summary>
        /// When A and B are the same type, calls to these GetBy, Contains and IndexOf overloads are
        /// ambiguous to the compiler, so the A- and B-suffixed names must be used.
        /// </summary>
        public B GetBy(A instance) { return GetBByA(instance); }
        public A GetBy(B instance) { return GetAByB(instance); }

        public bool ContainsA(A instance) { return Contains(instance, cacheA); }
        public bool ContainsB(B instance) { return Contains(instance, cacheB); }

        public bool Contains(A instance) { return ContainsA(instance); }
        public bool Contains(B instance) { return ContainsB(instance); }

        public int IndexOfA(A instance) { return IndexOf(instance, cacheA); }
        public int IndexOfB(B instance) { return IndexOf(instance, cacheB); }

        public int IndexOf(A instance) { return IndexOfA(instance); }
        public int IndexOf(B instance) { return IndexOfB(instance); }

        private bool Contains<Any>(Any instance, List<Any> cache) { return IndexOf(instance, cache) >= 0; }

        private int IndexOf<Any>(Any instance, List<Any> cache)
        {
            lock (cacheLock)
            {
                for (int i = 0; i < cache.Count; i++)
                {
                    // object.Equals compares values, and stays identity for classes that don't
                    // override Equals.
                    if (object.Equals(instance, cache[i])) return i;
                }
            }
            // Returns -1 for not found; otherwise it returns the first matching index.
            return -1;
        }

        private AnyB Get<AnyA, AnyB>(AnyA instance, List<AnyA> cacheAnyA, List<AnyB> cacheAnyB)
        {
            lock (cacheLock)
            {
                for (int i = 0; i < cacheAnyA.Count; i++)
                {
                    if (object.Equals(instance, cacheAnyA[i])) return cacheAnyB[i];

                }
                throw new Exception("Value not found in cache.");
            }
        }
    }
}
