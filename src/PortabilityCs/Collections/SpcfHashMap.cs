using System.Collections.Generic;

namespace Intuit.Spc.Foundations.Portability.Collections
{
    public class SpcfHashMap<K, V>
    {
        private Dictionary<K, V> mMap = new Dictionary<K, V>();

        /// <summary>
        /// Gets the value stored under the key, or the default (null) when there is none.
        /// </summary>
        public V GetItem(K key)
        {
            V value;
            mMap.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Stores the value under the key, replacing any value stored there before.
        /// </summary>
        public void Add(K key, V value)
        {
            mMap[key] = value;
        }

        public bool ContainsKey(K key)
        {
            return mMap.ContainsKey(key);
        }

        public void Clear()
        {
            mMap.Clear();
        }
    }
}
