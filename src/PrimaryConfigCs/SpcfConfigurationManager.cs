using System;
using System.Collections.Generic;

namespace Intuit.Spc.Foundations.Primary.Config
{
    /// <summary>
    /// Holds the settings of each module by the module's name.
    /// </summary>
    public class SpcfConfigurationManager
    {
        private Dictionary<String, SpcfInMemoryConfiguration> mModules = new Dictionary<String, SpcfInMemoryConfiguration>();

        /// <summary>
        /// The module's settings, empty on the first request, for the caller to fill.
        /// </summary>
        public SpcfInMemoryConfiguration GetConfiguration(String moduleName)
        {
            SpcfInMemoryConfiguration config;
            if (!mModules.TryGetValue(moduleName, out config))
            {
                config = new SpcfInMemoryConfiguration();
                mModules.Add(moduleName, config);
            }
            return config;
        }
    }
}
