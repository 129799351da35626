/*
 * Hands out one shared factory that builds the portable string builder, hash map and list
 * wrappers; each Create call returns a new object, empty or seeded with the given text.
 */
using System;
using Intuit.Spc.Foundations.Portability.Collections;

namespace Intuit.Spc.Foundations.Portability
{
    /// <summary>
    /// Creates the portable string builder and collections.
    /// </summary>
    public class SpcfFactory
    {
        /// <summary>
        /// Created once with the type; the private constructor means no other instance can be made.
        /// </summary>
        private static readonly SpcfFactory sInstance = new SpcfFactory();

        private SpcfFactory()
        {
        }

        public static SpcfFactory Instance
        {
            get
            {
                return sInstance;
            }
        }

        public SpcfStringBuilder CreateStringBuilder()
        {
            return new SpcfStringBuilder(String.Empty);
        }

        public SpcfStringBuilder CreateStringBuilder(String str)
        {
            return new SpcfStringBuilder(str);
        }

        public SpcfHashMap<K, V> CreateHashMap<K, V>()
        {
            return new SpcfHashMap<K, V>();
        }

        /// <summary>
        /// Despite the name, this returns an SpcfList, which wraps List&lt;T&gt;.
        /// </summary>
        public SpcfList<T> CreateArrayList<T>()
        {
            return new SpcfList<T>();
        }
    }
}
