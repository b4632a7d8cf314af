namespace Belvatia.Random
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A basic random number generator using the xorshift algorithm.
    /// </summary>
    public class RandomStream
    {
        /// <summary>
        /// Xorshift state. An all-zero state would make Next return 0 forever. SetSeed cannot
        /// produce it, because seed 0 still gives y = 1. The parameterless constructor keeps only
        /// the low 32 bits of Ticks.
        /// </summary>
        private uint x;
        private uint y;
        private uint z;
        private uint w;
        
        /// <summary>
        /// Creates new instance of RandomStream using seed = Datetime.Now.Tick
        /// </summary>
        /// <returns>New instance of RandomStream</returns>
        public RandomStream() : this((uint)System.DateTime.Now.Ticks) { }
        /// <summary>
        /// Creates new instance of RandomStream using the specified seed.
        /// </summary>
        /// <param name="seed">4-byte unsigned integer of seed</param>
        /// <returns>New instance of RandomStream</returns>
        public RandomStream(uint seed)
        {
            SetSeed(seed);
        }
        /// <summary>
        /// Creates new instance of RandomStream using the specified seed.
        /// </summary>
        /// <param name="seed">4-byte signed integer of seed</param>
        /// <returns>New instance of RandomStream</returns>
        public RandomStream(int seed)
        {
            SetSeed(seed);
        }
        /// <summary>
        /// Sets seed of Randomstream.
        /// </summary>
        /// <param name="seed">4-byte unsigned integer of seed</param>
        public void SetSeed(uint seed)
        {
            x = seed;
            // Multiplication wraps modulo 2^32. For example, seed 0 gives x = 0, y = 1 and z =
            // 3266489918.
            y = x * 3266489917 + 1;
            z = y * 3266489917 + 1;
            w = z * 3266489917 + 1;
        }
        /// <summary>
        /// Sets seed of Randomstream.
        /// </summary>
        /// <param name="seed">4-byte signed integer of seed</param>
        public void SetSeed(int seed)
        {
            // The cast keeps the bits of a negative seed, so -1 becomes 4294967295.
            SetSeed((uint)seed);
        }
        /// <summary>
        /// Return next int
        /// </summary>
        /// <returns>next int</returns>
        public uint Next()
        {
            // Xorshift step with shifts 11, 19 and 8. The order of the assignments rotates the
            // four state words.
            var t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            w = w ^ (w >> 19) ^ (t ^ (t >> 8));
            return w;
        }

        /// <summary>
        /// Return next int
        /// </summary>
        /// <returns>next int</returns>
        public int NextInt()
        {
            // The result lies in 0 to 2147483646 and is never negative.
            return (int)(Next() % int.MaxValue);
        }

        /// <summary>
        /// Return next float
        /// </summary>
        /// <returns>next float</returns>
        public float NextFloat()
        {
            // Float rounding can give exactly 1.0, so the range is 0 to 1 inclusive.
            return (float)Next() / uint.MaxValue;
        }

        /// <summary>
        /// Return next int in range (min, max-1)
        /// </summary>
        /// <param name="minIncluding">minIncluding</param>
        /// <param name="maxExcluding">maxExcluding</param>
        /// <returns>random int</returns>
        public int Range(int minIncluding, int maxExcluding)
        {
            // maxExcluding must be greater than minIncluding; equal values divide by zero and
            // throw. Range(3, 7) gives 3 + NextInt() % 4, which is 3 to 6.
            return minIncluding + (NextInt() % (maxExcluding - minIncluding));
        }

        /// <summary>
        /// Returns random element from list
        /// </summary>
        /// <param name="list">List of T</param>
        /// <typeparam name="T">Type of element</typeparam>
        /// <returns></returns>
        public T Choice<T>(IEnumerable<T> list)
        {
            // An empty sequence divides by zero and throws. Count and ElementAt each enumerate the
            // list, so a lazy sequence runs twice.
            return list.ElementAt<T>(NextInt() % list.Count());
        }
        
        /// <summary>
        /// Returns IEnumerable of random elements from list with duplicates allowed.
        /// </summary>
        /// <param name="num"></param>
        /// <param name="list"></param>
        /// <typeparam name="T">Type of element</typeparam>
        /// <returns>IEnumerable of random elements from list with duplicates allowed</returns>
        public IEnumerable<T> Choices<T>(int num, IEnumerable<T> list) {
            var result = new List<T>();
            for (int i = 0; i < num; i++) {
                // Picks are independent, so duplicates can appear. The list is enumerated again
                // for each pick.
                result.Add(this.Choice(list));
            }
            return result;
        }
        
        /// <summary>
        /// No duplicate choices
        /// </summary>
        /// <param name="num"></param>
        /// <param name="list"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IEnumerable<T> Sample<T>(int num, IEnumerable<T> list) {
            // If num is at or above the count, the list itself is returned, unshuffled and in its
            // original order.
            if (num <= 0) return new List<T>();
            if (num >= list.Count()) return list;
            // Taking from a shuffled copy gives num distinct positions.
            return this.Shuffle(list).Take(num);
        }
        
        /// <summary>
        /// Return shuffled IEnumerable form list
        /// </summary>
        /// <param name="list">list to be shuffled</param>
        /// <typeparam name="T">Type of element</typeparam>
        /// <returns>shuffled IEnumerable</returns>
        public IEnumerable<T> Shuffle<T>(IEnumerable<T> list)
        {
            // OrderBy draws one key per element and sorts stably, so equal keys keep their
            // original order. ToList fixes the draw now rather than on each enumeration.
            return list.OrderBy(_ => this.NextInt()).ToList();
        }
}
}
