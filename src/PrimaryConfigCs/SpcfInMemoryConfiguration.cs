using System;
using System.Collections.Generic;

namespace Intuit.Spc.Foundations.Primary.Config
{
    /// <summary>
    /// A module's settings, held in memory.
    /// </summary>
    public class SpcfInMemoryConfiguration : ISpcfImmutableConfiguration
    {
        private Dictionary<String, String> mValues;

        public SpcfInMemoryConfiguration()
        {
            mValues = new Dictionary<String, String>();
        }

        private SpcfInMemoryConfiguration(Dictionary<String, String> values)
        {
            mValues = new Dictionary<String, String>(values);
        }

        public void SetString(String key, String value)
        {
            mValues[key] = value;
        }

        public bool ContainsKey(String key)
        {
            return mValues.ContainsKey(key);
        }

        public String GetString(String key)
        {
            String value;
            mValues.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Reads a "true" or "false" value.
        /// </summary>
        public bool GetBoolean(String key)
        {
            return Boolean.Parse(GetString(key));
        }

        /// <summary>
        /// A copy of these settings that later changes to this one do not reach.
        /// </summary>
        public ISpcfImmutableConfiguration ToImmutable()
        {
            return new SpcfInMemoryConfiguration(mValues);
        }
    }
}
