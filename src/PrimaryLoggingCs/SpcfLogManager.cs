/*
 * Static entry point for getting loggers, configuring them and reading or writing the logging
 * context. Every public static call goes through a lazily created singleton, SpcfLogManagerImpl by
 * default, and forwards to one of its abstract Do methods. Any exception is caught, reported
 * through the internal error channel, and turned into a null or false result. Internal diagnostics
 * reach the system output or error stream only while InternalDebugging is on. The singleton
 * created here also registers as the uncaught thread exception handler, logging such exceptions at
 * Error.
 */
using System;
using System.Linq;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Threading;
using Intuit.Spc.Foundations.PrimarySpecific.Logging;
using Intuit.Spc.Foundations.Portability.Reflect;

namespace Intuit.Spc.Foundations.Primary.Logging
{
    public abstract class SpcfLogManager : ISpcfThreadUncaughtExceptionHandler
    {
        /// <summary>
        /// Declared volatile so the double-checked lock in LogMgrInstance sees a fully constructed
        /// instance published by another thread.
        /// </summary>
        private static volatile SpcfLogManager sLogMgr = null;
        /// <summary>
        /// String.Copy yields a distinct string instance, so this lock is not shared with other
        /// code that locks on the same interned literal.
        /// </summary>
        private static readonly String SyncObj = String.Copy("SpcfLogManager-Sync-Object"); //for getting this instance
        private static bool sInternalDebugging = false;
        private static bool sSwallowNewLine = false; //swallow new lines from all log statements?
        private static bool sUseSharedRepository = false; //applies only to .NET implementation right now

        /// <summary>
        /// Logs at Error through the Logger property, passing the thread as the message object.
        /// </summary>
        public virtual void HandleException(SpcfThread thread, Exception exception)
        {
            SpcfLogger specificLogger = Logger;
            if (specificLogger != null)
            {
                specificLogger.Error(thread, exception);
            }
        }

        /// <summary>
        /// Falls back to a SpcfNullLoggerImpl when the implementation returns null or throws.
        /// Callers therefore get a usable logger unless building the null logger fails as well.
        /// </summary>
        public static SpcfLogger GetLogger(String loggerName)
        {
            SpcfLogger logger = null;
            try
            {
                logger = LogMgrInstance.DoGetLogger(loggerName);
            }
            catch (System.Exception e)
            {
                InternalLogError("Exception thrown getting platform specific instance of SpcfLogger: ", e);
            }
            try
            {
                if (logger == null)
                {
                    logger = new SpcfNullLoggerImpl(loggerName);
                }
            }
            catch (System.Exception e)
            {
                InternalLogError("Exception thrown getting null version of SpcfLogger: ", e);
            }
            return logger;
        }

        /// <summary>
        /// A null type gives the Logger property's logger. Nested-type separators become dots, so
        /// on .NET "A.Outer+Inner" becomes "A.Outer.Inner" and nested classes fit the same dotted
        /// name hierarchy as namespaces.
        /// </summary>
        public static SpcfLogger GetLogger(Type loggerClass)
        {
            if (loggerClass == null)
            {
                return Logger; //get the root logger
            }
            String loggerName = SpcfClass.GetFullName(loggerClass);
            if (SpcfSystem.IsJavaPlatform())
            {
                loggerName = loggerName.Replace('$', '.'); //Java uses dots to separate inner classes and actual packages
            }
            else
            {
                loggerName = loggerName.Replace('+', '.'); //.NET uses pluses to separate inner classes and actual packages
            }
            return GetLogger(loggerName);
        }

        //not for public use. doesn't seem to apply to java or .net logging.  it is used for the unit tests to delete all existing appenders
        protected static void ResetConfiguration()
        {
            try
            {
                LogMgrInstance.DoResetConfiguration();
            }
            catch (System.Exception e)
            {
                InternalLogError("Exception thrown in SpcfLogManager.setConfiguration ", e);
            }
        }

        //not for public use. doesn't seem to apply to java or .net logging.  it is used for the unit tests to change levels quickly
        public static SpcfLevel SetThreshold(SpcfLevel level)
        {
            // A null level is rejected with a null result. Otherwise the value returned is
            // whatever DoSetThreshold returns.
            try
            {
                if (level == null)
                {
                    InternalLogError("Null level parameter not allowed in SpcfLogManager.setThreshold.", null);
                    return null;
                }
                return LogMgrInstance.DoSetThreshold(level);
            }
            catch (Exception e)
            {
                InternalLogError("Exception thrown in SpcfLogManager.setThreshold ", e);
                return null;
            }
        }

        /// <summary>
        /// Messages are dropped unless InternalDebugging is on.
        /// </summary>
        public static void InternalLogOut(String logOutStr)
        {
            if (sInternalDebugging)
            {
                SpcfLogManagerInternalLog.InternalLogOut(logOutStr);
            }
        }

        public static void InternalLogError(String logErrorStr, Exception e)
        {
            if (sInternalDebugging)
            {
                SpcfLogManagerInternalLog.InternalLogError(logErrorStr, e);
            }
        }

        /// <summary>
        /// Called from the UseSharedRepository setter when the value changes. The base version does
        /// nothing.
        /// </summary>
        protected virtual void OnChangeRepository() { } //re-hook up the loggers. Applies for NET implementation only, but this method must exist with a default implementation for Java too

        public static bool ConfigureLogger(String loggerName, String fullFilePath, SpcfLevel level, bool outputToConsole)
        {
            try
            {
                // Returns false if the implementation throws.
                return LogMgrInstance.DoConfigureLogger(loggerName, fullFilePath, level, outputToConsole);
            }
            catch (System.Exception e)
            {
                InternalLogError("Exception thrown in SpcfLogManager.configureLogger", e);
                return false;
            }
        }

        public static bool ConfigureLogger(String loggerName, String fullFilePath, SpcfLevel level, bool outputToConsole,
            int logFileSize)
        {
            try
            {
                // Same as the overload above, but also passes a log file size to the
                // implementation.
                return LogMgrInstance.DoConfigureLogger(loggerName, fullFilePath, level, outputToConsole, logFileSize);
            }
            catch (System.Exception e)
            {
                InternalLogError("Exception thrown in SpcfLogManager.configureLogger", e);
                return false;
            }
        }

        public static String GetContext(String key)
        {
            try
            {
                if (key == null)
                {
                    InternalLogError("Null key parameter not allowed in SpcfLoggerContext.getContext.", null);
                    return null;
                }
                // A null key is rejected above with a null result, before the implementation is
                // reached.
                return LogMgrInstance.DoGetContext(key);
            }
            catch (Exception e)
            {
                InternalLogError("Exception thrown in SpcfLoggerContext.getContext ", e);
                return null;
            }
        }

        public static void PutContext(String key, String val)
        {
            try
            {
                // A null value is rejected rather than clearing the key; RemoveContext is the way
                // to clear it.
                if ((key == null) || (val == null))
                {
                    InternalLogError("Null key or val parameter not allowed in SpcfLoggerContext.putContext.", null);
                    return;
                }
                LogMgrInstance.DoPutContext(key, val);
            }
            catch (Exception e)
            {
                InternalLogError("Exception thrown in SpcfLoggerContext.put ", e);
            }
        }

        public static void RemoveContext(String key)
        {
            try
            {
                if (key == null)
                {
                    InternalLogError("Null key parameter not allowed in SpcfLoggerContext.removeContext.", null);
                    return;
                }
                LogMgrInstance.DoRemoveContext(key);
            }
            catch (Exception e)
            {
                InternalLogError("Exception thrown in SpcfLoggerContext.remove ", e);
            }
        }

        /// <summary>
        /// The unlocked check skips the lock once the instance exists. The second check inside the
        /// lock stops two racing threads from both creating one. Only an instance created here is
        /// registered as the uncaught exception handler.
        /// </summary>
        private static SpcfLogManager LogMgrInstance
        {
            get
            {
                if (sLogMgr == null)
                {
                    lock (SyncObj)
                    {
                        if (sLogMgr == null)
                        {
                            sLogMgr = new SpcfLogManagerImpl();
                            SpcfThread.InitializeUncaughtExceptionHandler(sLogMgr);
                        }
                    }
                }
                return sLogMgr;
            }
        }

        /// <summary>
        /// Replaces the singleton without registering it as the uncaught exception handler. Setting
        /// null makes the next access create a fresh SpcfLogManagerImpl.
        /// </summary>
        public static SpcfLogManager Instance { set { lock (SyncObj) { sLogMgr = value; } } }

        /// <summary>
        /// The typed local selects the String overload of GetLogger. A bare null literal would be
        /// ambiguous with the Type overload.
        /// </summary>
        public static SpcfLogger Logger { get { String loggerName = null; return GetLogger(loggerName); } }

        public static SpcfLevel Threshold
        {
            get
            {
                try
                {
                    return LogMgrInstance.DoGetThreshold();
                }
                catch (Exception e)
                {
                    InternalLogError("Exception thrown in SpcfLogManager.getThreshold", e);
                    return null;
                }
            }
        }


        public static bool InternalDebugging { get { return sInternalDebugging; } set { sInternalDebugging = value; } }


        public static bool SwallowNewLine { get { return sSwallowNewLine; } set { sSwallowNewLine = value; } }


        public static bool UseSharedRepository
        {
            get { return sUseSharedRepository; }
            // Reading the flag never creates the singleton. The setter does, whenever the value
            // actually changes.
            set
            {
                if (value != sUseSharedRepository)
                {
                    sUseSharedRepository = value;
                    // Only a real change reaches OnChangeRepository, so setting the current value
                    // again has no effect.
                    LogMgrInstance.OnChangeRepository();
                }
            }
        }

        /// <summary>
        /// These hooks are reached only through the static wrappers above, which catch their
        /// exceptions.
        /// </summary>
        protected abstract SpcfLogger DoGetLogger(String loggerName);
        protected abstract void DoResetConfiguration();
        protected abstract SpcfLevel DoGetThreshold();
        protected abstract SpcfLevel DoSetThreshold(SpcfLevel level);
        protected abstract bool DoConfigureLogger(String loggerName, String fullFilePath, SpcfLevel level, bool outputToConsole);
        protected abstract bool DoConfigureLogger(String loggerName, String fullFilePath, SpcfLevel level, bool outputToConsole,
            int logFileSize);

        protected abstract String DoGetContext(String key);
        protected abstract void DoPutContext(String key, String val);
        protected abstract void DoRemoveContext(String key);
    }

    /// <summary>
    /// Writes internal diagnostics with a "SpcfLogging: " prefix.
    /// </summary>
    internal class SpcfLogManagerInternalLog
    {
        //Do not instantiate this class.
        internal SpcfLogManagerInternalLog()
        {
        }

        internal static void InternalLogOut(String logOutStr)
        {
            SpcfSystem.SystemWriteOut("SpcfLogging: " + logOutStr);
        }

        internal static void InternalLogError(String logErrorStr, Exception e)
        {
            String errorOut = "SpcfLogging: " + logErrorStr;
            if (e != null)
            {
                // The exception text is appended directly after the message with no separator,
                // which is why callers end their message with ": " or a space.
                errorOut += e.ToString();
            }
            SpcfSystem.SystemWriteError(errorOut);
        }
    }
}
