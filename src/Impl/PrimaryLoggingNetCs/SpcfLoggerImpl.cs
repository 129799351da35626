/*
 * Adapts the library-neutral SpcfLogger API onto a log4net ILogger. Each log call checks its level
 * and converts the SpcfLevel to the matching log4net Level before forwarding it. When the static
 * SwallowNewLine switch is on, the message and exception are first flattened into one line through
 * the repository's renderers. Level conversion runs both ways, so SetLevel and Level can write and
 * read the level on the underlying log4net Logger. Failures inside these calls are caught and
 * reported through the internal error channel rather than thrown to the caller. Loggers classed as
 * security loggers keep their level fixed and do not hand out the log4net logger they wrap.
 */
using System;
using System.Linq;
using System.Text;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.Portability;
using System.Reflection;

namespace Intuit.Spc.Foundations.PrimarySpecific.Logging
{
    public class SpcfLoggerImpl : SpcfLogger
    {
        /// <summary>
        /// The wrapped log4net logger. Every call is forwarded to it, and its Name decides
        /// IsSecurityLogger.
        /// </summary>
        private ILogger mSpecificLogger;
        private SpcfLoggerImpl(): this(null)
        {
            //Do not allow external instantiation without passing in a logger
        }
        /// <summary>
        /// Being protected internal, instances are only built inside this assembly or by
        /// subclasses, around a log4net logger supplied by the caller.
        /// </summary>
        protected internal SpcfLoggerImpl(ILogger logger)
        {
            mSpecificLogger = logger;
        }
        
        /// <summary>
        /// A null level is reported and dropped. GetType() is passed as log4net's caller boundary
        /// type, so location info points at the frame that called into this wrapper.
        /// </summary>
        public override void Log(SpcfLevel level, object obj, Exception e)
        {
            try
            {
                if (level == null)
                {
                    SpcfLogManagerImpl.InternalLogError("Null level parameter not allowed in SpcfLogger.Log.", null);
                    return;
                }

                // SwallowNewLine is a static setting on SpcfLogManager, so switching it changes
                // the behaviour of every logger at once.
                if (SpcfLogManager.SwallowNewLine)
                {
                    //get the object and exception into a string and get rid of newlines
                    LogAfterSwallowingNewLine(level, obj, e);
                }
                else
                {
                    mSpecificLogger.Log(GetType(), ConvertLevel(level), obj, e);
                }
            }
            catch (System.Exception ex)
            {
                SpcfLogManagerImpl.InternalLogError("Exception thrown logging: ", ex);
            }
        }

        /// <summary>
        /// Joins the rendered object and the rendered exception with a space, then replaces line
        /// breaks with spaces. Example, with SpcfSystem.NewLine as "\r\n": "a\r\nb\nc" becomes "a
        /// b\nc" after the first Replace and "a b c" after the second. The exception is then passed
        /// to log4net as null, because its text is already part of the message.
        /// </summary>
        private void LogAfterSwallowingNewLine(SpcfLevel level, object obj, Exception e)
        {
            //extract the object and exception into a string first. This will apply renderers, so for example,
            //if it's an exception, it will spit out the stack trace in a one-exception one-liner.  In other words, the 
            //newlines will be swallowed
            StringBuilder buf = new StringBuilder();
            if (obj != null)
            {
                buf.Append(mSpecificLogger.Repository.RendererMap.FindAndRender(obj));
            }
            if (e != null)
            {
                // When obj was null, this leading space is removed by the Trim below.
                buf.Append(" " + mSpecificLogger.Repository.RendererMap.FindAndRender(e));
            }
            String finalString = buf.ToString();

            //because this is still platform dependent, hardcode the newline chars
            finalString = finalString.Replace(SpcfSystem.NewLine, " ").Trim();
            // This second pass catches lone "\n" breaks that remain when the platform newline is
            // "\r\n".
            finalString = finalString.Replace("\n", " ").Trim();
            //we're done, now log the new string
            mSpecificLogger.Log(GetType(), ConvertLevel(level), finalString, null);
        }

        /// <summary>
        /// Returns false instead of throwing, both for a null level and for any failure. Guards
        /// such as IsDebugEnabled therefore just skip the log statement.
        /// </summary>
        protected override bool IsEnabledFor(SpcfLevel level)
        {
            try
            {
                if (level == null)
                {
                    SpcfLogManagerImpl.InternalLogError("Null level parameter not allowed in SpcfLogger.IsEnabledFor.", null);
                    return false;
                }
                return mSpecificLogger.IsEnabledFor(ConvertLevel(level));
            }
            catch (System.Exception e)
            {
                SpcfLogManagerImpl.InternalLogError("Exception thrown determining if enabled for level: " + level.ToString() + ", exception: ", e);
                return false;
            }
        }

        /// <summary>
        /// Returns null for security loggers, so their log4net logger is not exposed. Otherwise it
        /// returns the wrapped logger itself.
        /// </summary>
        public ILogger ToSpecific()
        {
            if (IsSecurityLogger())
            {
                return null; //indicate null
            }
            else
            {
                return mSpecificLogger;
            }
        }

        /// <summary>
        /// Levels are compared by reference. SpcfLevel's constructor is private, so its eight
        /// static instances are the only values that can match. Null maps to null, which log4net
        /// treats as "inherit from the parent" when assigned to a Logger.
        /// </summary>
        internal static Level ConvertLevel(SpcfLevel level)
        {
            //NET SPECIFIC BELOW
            if (level == null)
            {
                return null;
            }
            if (level == SpcfLevel.Off)
            {
                return log4net.Core.Level.Off;
            }
            if (level == SpcfLevel.Debug)
            {
                return log4net.Core.Level.Debug;
            }
            if (level == SpcfLevel.Error)
            {
                return log4net.Core.Level.Error;
            }
            if (level == SpcfLevel.Fatal)
            {
                return log4net.Core.Level.Fatal;
            }
            if (level == SpcfLevel.Info)
            {
                return log4net.Core.Level.Info;
            }
            if (level == SpcfLevel.Trace)
            {
                return log4net.Core.Level.Trace;
            }
            if (level == SpcfLevel.Warn)
            {
                return log4net.Core.Level.Warn;
            }
            if (level == SpcfLevel.All)
            {
                return log4net.Core.Level.All;
            }
            throw new SpcfIllegalArgumentException();
        }

        /// <summary>
        /// Rounds a log4net level up to the first SpcfLevel whose log4net counterpart is at least
        /// as high, checking from lowest to highest. A log4net level with no SpcfLevel of its own,
        /// such as Notice between Info and Warn, therefore maps to Warn. Only Level.All itself maps
        /// to All, because its value is the smallest int.
        /// </summary>
        internal static SpcfLevel ConvertLevel(Level level)
        {
            if (level == null)
            {
                return null;
            }
            if (log4net.Core.Level.All.Value >= level.Value)
            {
                return SpcfLevel.All; //This includes they other SpcfLevels
            }
            if (log4net.Core.Level.Trace.Value >= level.Value)
            {
                return SpcfLevel.Trace;
            }
            if (log4net.Core.Level.Debug.Value >= level.Value)
            {
                return SpcfLevel.Debug;
            }
            if (log4net.Core.Level.Info.Value >= level.Value)
            {
                return SpcfLevel.Info;
            }
            if (log4net.Core.Level.Warn.Value >= level.Value)
            {
                return SpcfLevel.Warn;
            }
            if (log4net.Core.Level.Error.Value >= level.Value)
            {
                return SpcfLevel.Error;
            }
            if (log4net.Core.Level.Fatal.Value >= level.Value)
            {
                return SpcfLevel.Fatal;
            }
            if (log4net.Core.Level.Off.Value >= level.Value)
            {
                return SpcfLevel.Off; //This includes the other SpcfLevels
            }
            throw new SpcfIllegalArgumentException();
        }

        //not for public use..
        public override SpcfLevel SetLevel(SpcfLevel newLevel)
        {
            try
            {
                // The current level is read before the change so the caller can restore it later.
                // A security logger keeps its level but still returns it.
                SpcfLevel originalLevel = Level;
                // The cast requires the wrapped ILogger to be a log4net Hierarchy Logger. Any
                // other type throws, which the catch below turns into a null result.
                if (!IsSecurityLogger())
                {
                    ((Logger)mSpecificLogger).Level = ConvertLevel(newLevel);
                }
                return originalLevel;
            }
            catch (System.Exception e)
            {
                SpcfLogManagerImpl.InternalLogError("Exception thrown setting the level to the logger: ", e);
                return null;
            }
        }

        //not for public use..
        public override SpcfLevel Level
        {
            get
            {
                try
                {
                    // Logger.Level is only the level set directly on this logger, not the
                    // effective one. A logger that inherits its level from a parent yields null
                    // here.
                    Level level = ((Logger)mSpecificLogger).Level;
                    return ConvertLevel(level);
                }
                catch (System.Exception e)
                {
                    SpcfLogManagerImpl.InternalLogError("Exception thrown getting the level to the logger: ", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds text of the form "name p1: 'v1' p2: 'v2'" and logs it at Debug through Log, so
        /// the SwallowNewLine handling and the catch in Log both apply.
        /// </summary>
        public override void LogMethod(string methodName, string[] parameterNames, object[] parameterValues)
        {
            try
            {
                SpcfStringBuilder buf = SpcfFactory.Instance.CreateStringBuilder();
                if (methodName == null)
                {
                    buf.Append("<null>");
                }
                else
                {
                    buf.Append(methodName);
                }
                // Parameters are listed only when both arrays are present and have the same
                // length. Otherwise the entry holds just the method name.
                if (parameterNames != null && parameterValues != null &&
                    parameterNames.Length == parameterValues.Length)
                {
                    for (short i = 0; i < parameterValues.Length; ++i)
                    {
                        buf.Append(" ");
                        if (parameterNames[i] == null)
                        {
                            buf.Append("<null>");
                        }
                        else
                        {
                            buf.Append(parameterNames[i]);
                        }
                        buf.Append(": '");
                        Object val = parameterValues[i];
                        String valStr;
                        if (val == null)
                        {
                            valStr = "<null>";
                        }
                        else if (val.GetType().IsArray)
                        {
                            // .NET prints an array as its type name, such as "System.Int32[]".
                            // Replacing "[]" with the length turns this into "System.Int32[3]" for
                            // a three-element array.
                            String str = val.ToString();
                            int len = ((Array)val).Length;
                            valStr = str.Replace("[]", "[" + len + "]");
                        }
                        else
                        {
                            valStr = val.ToString();
                        }
                        buf.Append(valStr);
                        buf.Append("'");
                    }
                }
                Log(SpcfLevel.Debug, buf.ToString(), null);
            }
            catch (System.Exception ex)
            {
                SpcfLogManagerImpl.InternalLogError("Exception thrown logging method info: ", ex);
            }
        }

        /// <summary>
        /// Reads the method name and parameter names by reflection and passes them to the string
        /// overload. Values must be given in declaration order to line up with the names. A null
        /// methodBase leaves both null, so only "&lt;null&gt;" is logged.
        /// </summary>
        public void LogMethod(System.Reflection.MethodBase methodBase, Object[] parameterValues)
        {
            String methodName = null;
            String[] parameterNames = null;
            if (methodBase != null)
            {
                methodName = methodBase.Name;
                ParameterInfo[] parameterInfos = methodBase.GetParameters();
                parameterNames = new String[parameterInfos.Length];
                int i = 0;
                foreach (ParameterInfo info in parameterInfos)
                {
                    parameterNames[i++] = info.Name;
                }
            }
            LogMethod(methodName, parameterNames, parameterValues);
        }

        /// <summary>
        /// The decision is made by logger name in SpcfLogManagerImpl.
        /// </summary>
        public bool IsSecurityLogger()
        {
            return SpcfLogManagerImpl.IsSecurityLogger(mSpecificLogger.Name);
        }
    }
}
