/*
 * Defines a closed set of eight logging levels as static instances, each with an int rank and a
 * display name, and maps incident priorities onto them. The private constructor allows no other
 * instances, so code elsewhere can compare levels by reference.
 */
using System;
using Intuit.Spc.Foundations.Portability;

namespace Intuit.Spc.Foundations.Primary.Logging
{
    /// <summary>
    /// Defines logging levels.
    /// </summary>
    public class SpcfLevel
    {
        private SpcfLevel(int level, String levelStr)
        {
            mLevel = level;
            mLevelStr = levelStr;
        }

        public virtual int LevelInt
        {
            get
            {
                return mLevel;
            }
        }

        public virtual String LevelString
        {
            get
            {
                return mLevelStr;
            }
        }

        /// <summary>
        /// Ranks rise with severity. Off and All take the extreme int values so they sort above and
        /// below every other level. These ranks are separate from log4net's own level values;
        /// conversion to log4net goes by instance, not by rank.
        /// </summary>
        internal static readonly int OffInt = Int32.MaxValue;
        internal const int FatalInt = 50000;
        internal const int ErrorInt = 40000;
        internal const int WarnInt = 30000;
        internal const int InfoInt = 20000;
        internal const int DebugInt = 10000;
        internal const int TraceInt = 5000;
        internal static readonly int AllInt = Int32.MinValue;

        private int mLevel;
        private String mLevelStr;

        public static readonly SpcfLevel Off = new SpcfLevel(OffInt, "OFF");
        public static readonly SpcfLevel Fatal = new SpcfLevel(FatalInt, "FATAL");
        public static readonly SpcfLevel Error = new SpcfLevel(ErrorInt, "ERROR");
        public static readonly SpcfLevel Warn = new SpcfLevel(WarnInt, "WARN");
        public static readonly SpcfLevel Info = new SpcfLevel(InfoInt, "INFO");
        public static readonly SpcfLevel Debug = new SpcfLevel(DebugInt, "DEBUG");
        public static readonly SpcfLevel Trace = new SpcfLevel(TraceInt, "TRACE");
        public static readonly SpcfLevel All = new SpcfLevel(AllInt, "ALL");

        public override String ToString()
        {
            return mLevelStr;
        }

        /// <summary>
        /// Only the priorities Error, Fatal, Info and Warn map to a level. Null gives null, and any
        /// other priority throws SpcfIllegalArgumentException.
        /// </summary>
        internal static SpcfLevel ConvertPriority(SpcfPriority priority)
        {
            if (priority == null)
            {
                return null;
            }
            else if (priority == SpcfPriority.Error)
            {
                return Error;
            }
            else if (priority == SpcfPriority.Fatal)
            {
                return Fatal;
            }
            else if (priority == SpcfPriority.Info)
            {
                return Info;
            }
            else if (priority == SpcfPriority.Warn)
            {
                return Warn;
            }
            else
            {
                throw new SpcfIllegalArgumentException();
            }
        }
    }
}
