/*
 * Provides a Distinct overload that removes duplicates from a sequence by a key computed from each
 * element, using a comparer that compares and hashes only the selected keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace accelerlib.Extension
{
    public static class IEnumerableExtension
    {

        /// <summary>
        /// The first element seen for each key is kept. For example, "ab", "cd", "xyz" with the key
        /// Length yields "ab", "xyz".
        /// </summary>
        public static IEnumerable<T> Distinct<T, V>(this IEnumerable<T> source, Func<T, V> keySelector)
        {
            return source.Distinct(new CommonEqualityComparer<T, V>(keySelector));
        }
        public class CommonEqualityComparer<T, V> : IEqualityComparer<T>
        {
            private Func<T, V> keySelector;
            public CommonEqualityComparer(Func<T, V> keySelector)
            {
                this.keySelector = keySelector;
            }
            /// <summary>
            /// The key selector runs again on every comparison and hash, so it should be cheap and
            /// give the same key each time.
            /// </summary>
            public bool Equals(T x, T y)
            {
                return EqualityComparer<V>.Default.Equals(keySelector(x), keySelector(y));
            }
            public int GetHashCode(T obj)
            {
                return EqualityComparer<V>.Default.GetHashCode(keySelector(obj));
            }
        }
    }
}
