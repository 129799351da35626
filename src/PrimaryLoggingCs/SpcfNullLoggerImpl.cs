/*
 * Fallback logger returned by SpcfLogManager.GetLogger when no real logger was obtained. Every
 * member only reports its logger name through InternalLogError, which shows only with
 * InternalDebugging on. It logs nothing and returns false or null.
 */
using System;
using Intuit.Spc.Foundations.Primary.Logging;

namespace Intuit.Spc.Foundations.Primary.Logging
{
    internal class SpcfNullLoggerImpl : SpcfLogger
    {
        /// <summary>
        /// Leaves the name null, so reports read "No logger obtained for: " with nothing after it.
        /// </summary>
        internal SpcfNullLoggerImpl()
        {
            //don't allow a default construction without a logger name
        }
        internal SpcfNullLoggerImpl(String loggerName)
        {
            mLoggerName = loggerName;
        }

        public override void Log(SpcfLevel level, object obj, Exception t)
        {
            SpcfLogManager.InternalLogError("No logger obtained for: " + mLoggerName, null);
        }

        /// <summary>
        /// Returning false makes guarded log statements skip their work.
        /// </summary>
        protected override bool IsEnabledFor(SpcfLevel level)
        {
            SpcfLogManager.InternalLogError("No logger obtained for: " + mLoggerName, null);
            return false;
        }

        //not for public use..
        public override SpcfLevel SetLevel(SpcfLevel newLevel)
        {
            SpcfLogManager.InternalLogError("No logger obtained for: " + mLoggerName, null);
            return null;
        }

        public override void LogMethod(String methodName, String[] parameterNames, Object[] parameterValues)
        {
            SpcfLogManager.InternalLogError("No logger obtained for: " + mLoggerName, null);
        }

        //not for public use..
        public override SpcfLevel Level
        {
            get
            {
                SpcfLogManager.InternalLogError("No logger obtained for: " + mLoggerName, null);
                return null;
            }
        }

        private String mLoggerName;
    }
}
