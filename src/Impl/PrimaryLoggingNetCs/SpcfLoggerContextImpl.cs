/*
 * Implements the logger context by forwarding each get, put and remove, with its key and value, to
 * the matching static SpcfLogManager method.
 */
using System;
using Intuit.Spc.Foundations.Primary.Logging;

namespace Intuit.Spc.Foundations.PrimarySpecific.Logging
{
    /// <summary>
    /// The .NET logger context: it shares SpcfLogManager's context (log4net's MDC).
    /// </summary>
    public class SpcfLoggerContextImpl : SpcfLoggerContext
    {
        /// <summary>
        /// Nothing to set up: there are no fields, since every call is passed straight on.
        /// </summary>
        public SpcfLoggerContextImpl()
        {
        }

        protected internal override String DoGetContext(String key)
        {
            return SpcfLogManager.GetContext(key);
        }

        protected internal override void DoPutContext(String key, String val)
        {
            SpcfLogManager.PutContext(key, val);
        }

        protected internal override void DoRemoveContext(String key)
        {
            SpcfLogManager.RemoveContext(key);
        }
    }
}
