/*
 * Exercises the public logging API the way callers use it, with one xUnit fact for each use, from
 * plain named loggers to security logging, buffered appenders and replacing the manager. Each fact
 * starts from a manager reset by the base class. Facts that write to the shared default file tag
 * their messages with mId, so they find their own lines among any others already in that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Portability.Threading;
using Intuit.Spc.Foundations.Primary.Config;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.PrimarySpecific.Logging;
using Intuit.Spc.Foundations.PrimarySpecific.Logging.CustomAppender;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using Xunit;

namespace SpcfLogging.Tests
{
    /// <summary>
    /// One test for each way that a caller uses the library.
    /// </summary>
    public class UsageTests : SpcfTestBase
    {
        [Fact]
        public void NamedTypedAndRootLoggersWriteToTheDefaultFile()
        {
            // No configuration is set, so all four calls are expected to reach the default file.
            // The regexes pin the layout: the level padded to five characters, the logger name in
            // brackets, then a bracketed field before the message.
            SpcfLogManager.GetLogger("Named").Info("named " + mId);
            // The regex expects the nested type's name with a '.' where Type.FullName has a '+'.
            SpcfLogManager.GetLogger(typeof(Nested)).Log(SpcfLevel.Warn, "typed " + mId);
            // A null Type is expected to give the root logger, and a null level is expected to
            // write nothing.
            SpcfLogManager.GetLogger((Type)null).Error("root " + mId);
            SpcfLogManager.Logger.Log(null, "no level " + mId);

            String log = ReadText(DefaultLog);
            Assert.Matches(@"INFO  \[Named\] \[[^\]]+\] named " + mId, log);
            Assert.Matches(@"WARN  \[SpcfLogging\.Tests\.UsageTests\.Nested\] \[[^\]]+\] typed " + mId, log);
            Assert.Matches(@"ERROR \[root\] \[[^\]]+\] root " + mId, log);
            Assert.DoesNotContain("no level " + mId, log);
        }

        private class Nested
        {
        }

        [Fact]
        public void ConfigureLoggerGivesItsOwnFileAndConsole()
        {
            String file = PathOf("Configured.log");
            String console = Capture(false, () =>
            {
                // With the console flag on, the line goes both to the logger's own file and to
                // standard output, which Capture collects here; ConfigureLogger returns true when
                // it succeeds.
                Assert.True(SpcfLogManager.ConfigureLogger("Configured", file, SpcfLevel.Info, true));
                SpcfLogger logger = SpcfLogManager.GetLogger("Configured");
                logger.Debug("under the level");
                logger.Warn("own file " + mId);
            });

            // Only the WARN line reaches the file, since Debug lies below the Info level that was
            // configured. The line carries thread and process fields, and it must not also reach
            // the default file.
            String[] lines = ReadLines(file);
            Assert.Single(lines);
            Assert.Matches(@"WARN  \[Configured\] \[Thread: .+\]  \[Process: " + Environment.ProcessId + @"\] own file " + mId, lines[0]);
            Assert.Contains(lines[0], console);
            Assert.DoesNotContain("own file " + mId, ReadText(DefaultLog));
        }

        [Fact]
        public void ThresholdAndLevelDropLinesAndReturnThePreviousValue()
        {
            String file = PathOf("Threshold.log");
            SpcfLogManager.ConfigureLogger("Threshold", file, SpcfLevel.All, false);
            SpcfLogger logger = SpcfLogManager.GetLogger("Threshold");
            Assert.True(logger.IsTraceEnabled());

            // SetThreshold returns the threshold it replaces, All here. The new threshold then
            // applies on top of the logger's own All level, so the Debug line is dropped.
            Assert.Same(SpcfLevel.All, SpcfLogManager.SetThreshold(SpcfLevel.Info));
            Assert.Same(SpcfLevel.Info, SpcfLogManager.Threshold);
            Assert.False(logger.IsDebugEnabled());
            logger.Debug("under the threshold");
            logger.Info("at the threshold");

            SpcfLogManager.SetThreshold(SpcfLevel.All);
            // SetLevel likewise returns the level it replaces, which is the All given to
            // ConfigureLogger.
            Assert.Same(SpcfLevel.All, logger.SetLevel(SpcfLevel.Warn));
            Assert.False(logger.IsInfoEnabled());
            logger.Info("under the level");
            logger.Warn("at the level");

            String[] lines = ReadLines(file);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("at the threshold", lines[0]);
            Assert.EndsWith("at the level", lines[1]);
        }

        [Fact]
        public void BothContextApisShareOneContextAndEventIdsAreForOneLine()
        {
            // The pattern prints the 'user' and EventID context values before the message,
            // separated by bars.
            String file = ConfigureXml("Context", "ALL", "%X{user}|%X{EventID}|%m%n");
            SpcfLogger logger = SpcfLogManager.GetLogger("Context");

            SpcfLoggerContext.PutContext("user", "bob");
            Assert.Equal("bob", SpcfLogManager.GetContext("user"));
            // An event id passed with a message applies to that line only, so the EventID context
            // is empty again afterwards. When the context already holds a value, as set next, the
            // call's id wins for its own line, and the earlier value shows on the third line.
            logger.Info("first", null, "41");
            Assert.Null(SpcfLoggerContext.GetContext(SpcfLogger.EventIdContextKeyString));
            SpcfLogManager.PutContext(SpcfLogger.EventIdContextKeyString, "previous");
            logger.Log(SpcfLevel.Info, "second", null, "42");
            logger.Info("third");
            // A null value and a null key are both expected to be ignored, so 'user' stays 'bob'.
            SpcfLoggerContext.PutContext("user", null);
            SpcfLogManager.PutContext(null, "refused");
            Assert.Equal("bob", SpcfLoggerContext.GetContext("user"));

            // Removing a value through either API clears it for the other, since both share one
            // context.
            SpcfLogManager.RemoveContext("user");
            Assert.Null(SpcfLoggerContext.GetContext("user"));
            SpcfLogManager.PutContext("user", "ann");
            SpcfLoggerContext.RemoveContext("user");
            Assert.Null(SpcfLogManager.GetContext("user"));
            SpcfLogManager.RemoveContext(SpcfLogger.EventIdContextKeyString);

            Assert.Equal(new[] { "bob|41|first", "bob|42|second", "bob|previous|third" }, ReadLines(file));
        }

        [Fact]
        public void AnIncidentIsLoggedAtTheLevelOfItsPriority()
        {
            String file = ConfigureXml("Incidents", "ALL", "%p %m%n");
            SpcfLogger logger = SpcfLogManager.GetLogger("Incidents");
            // Each of the four priorities maps to the log4net level of the same name. A null
            // incident writes nothing, so the file holds four lines.
            logger.Log(new Incident(SpcfPriority.Error, "e"));
            logger.Log(new Incident(SpcfPriority.Fatal, "f"));
            logger.Log(new Incident(SpcfPriority.Info, "i"));
            logger.Log(new Incident(SpcfPriority.Warn, "w"));
            logger.Log((ISpcfIncident)null);

            Assert.Equal(new[] { "ERROR e", "FATAL f", "INFO i", "WARN w" }, ReadLines(file));
        }

        /// <summary>
        /// An incident whose ToString is its text and whose priority may be null or any subclass,
        /// which lets RuleTests try priorities that have no level.
        /// </summary>
        internal class Incident : ISpcfIncident
        {
            private String mText;

            public Incident(SpcfPriority priority, String text)
            {
                Priority = priority;
                mText = text;
            }

            public SpcfPriority Priority { get; private set; }

            public override String ToString()
            {
                return mText;
            }
        }

        [Fact]
        public void LogMethodWritesOneDebugLineOfNamesAndValues()
        {
            String file = ConfigureXml("Methods", "ALL", "%p %m%n");
            SpcfLoggerImpl logger = (SpcfLoggerImpl)SpcfLogManager.GetLogger("Methods");
            // LogMethod writes at DEBUG: the method name, then each parameter name with its value
            // in quotes, a null value shown as '<null>'. Given a MethodInfo, the names come from
            // reflection, and an array value shows as its element type with its length, as in
            // 'System.String[3]'.
            logger.LogMethod("Name", new[] { "a", "b" }, new Object[] { 1, null });
            logger.LogMethod(typeof(UsageTests).GetMethod("Sample", BindingFlags.NonPublic | BindingFlags.Static), new Object[] { 2, new String[3] });

            Assert.Equal(new[] { "DEBUG Name a: '1' b: '<null>'", "DEBUG Sample count: '2' names: 'System.String[3]'" }, ReadLines(file));
        }

        private static void Sample(int count, String[] names)
        {
        }

        [Fact]
        public void SettingsConfigureTheXmlAndTheThreeSwitches()
        {
            String file = PathOf("Settings.log");
            SpcfConfigurationManager manager = new SpcfConfigurationManager();
            // The test expects the logging settings under the module named 'SpcfLogger-2'. The
            // four keys hold the log4net XML and the three switches, whose strings are read as
            // booleans.
            SpcfInMemoryConfiguration config = manager.GetConfiguration("SpcfLogger-2");
            config.SetString("PlatformSpecificLoggerXml", LoggerXml("Settings", "WARN", file, "%p %m%n"));
            config.SetString("SPCFLoggingInternalDebugging", "true");
            config.SetString("SPCFLoggingSwallowNewLine", "true");
            config.SetString("SPCFUseSharedRepository", "true");
            SpcfLogManagerImpl.SetConfiguration(manager);

            Assert.True(SpcfLogManager.InternalDebugging);
            Assert.True(SpcfLogManager.SwallowNewLine);
            Assert.True(SpcfLogManager.UseSharedRepository);
            SpcfLogger logger = SpcfLogManager.GetLogger("Settings");
            logger.Info("under the level");
            logger.Warn("configured\nby XML");
            // The logger's WARN level drops the Info line, and SwallowNewLine turns the newline in
            // the message into a space.
            Assert.Equal(new[] { "WARN configured by XML" }, ReadLines(file));
        }

        [Fact]
        public void SwallowNewLineWritesMessageAndExceptionOnOneLine()
        {
            String file = ConfigureXml("Swallowed", "ALL", "%p %m%n");
            SpcfLogManager.SwallowNewLine = true;
            try
            {
                throw new InvalidOperationException("outer", new ArgumentException("inner"));
            }
            catch (Exception e)
            {
                // The newline in the message and the line breaks in the exception text must all
                // collapse into one line, which still holds the inner exception.
                SpcfLogManager.GetLogger("Swallowed").Error("first\nsecond", e);
            }

            String line = Assert.Single(ReadLines(file));
            Assert.StartsWith("ERROR first second System.InvalidOperationException: outer", line);
            Assert.Contains("inner", line);
        }

        [Fact]
        public void SharedRepositoryLogsIntoTheHostsRepository()
        {
            // The test assembly's own repository is configured with a MemoryAppender. With
            // UseSharedRepository on, the library is expected to log there and not to the default
            // file.
            ILoggerRepository host = LogManager.GetRepository(typeof(UsageTests).Assembly);
            MemoryAppender memory = new MemoryAppender();
            BasicConfigurator.Configure(host, memory);
            try
            {
                SpcfLogManager.UseSharedRepository = true;
                SpcfLogManager.GetLogger("Shared").Info("shared " + mId);

                Assert.Equal("shared " + mId, Assert.Single(memory.GetEvents()).RenderedMessage);
                Assert.DoesNotContain("shared " + mId, ReadText(DefaultLog));
            }
            finally
            {
                // Resetting the host repository removes the MemoryAppender, so it cannot catch
                // events from later facts.
                host.ResetConfiguration();
            }
        }

        [Fact]
        public void InternalDebuggingReportsTheLibrarysTrouble()
        {
            String blocked = PathOf("blocked.log");
            // A directory at the log path makes the file impossible to open, and the same failure
            // is captured twice. With InternalDebugging off nothing reaches standard error; with
            // it on, a message names the file.
            Directory.CreateDirectory(blocked);
            String off = Capture(true, () => SpcfLogManager.ConfigureLogger("Debugging.Off", blocked, SpcfLevel.All, false));
            SpcfLogManager.InternalDebugging = true;
            String on = Capture(true, () => SpcfLogManager.ConfigureLogger("Debugging.On", blocked, SpcfLevel.All, false));

            Assert.Equal("", off);
            Assert.Contains("SpcfLogging: Unable to acquire lock on file " + blocked, on);
        }

        [Fact]
        public void SecurityLoggingKeepsItsMinimumLevel()
        {
            String file = PathOf("Security.log");
            // The test message is expected once when security logging is configured and once when
            // it is validated, which gives the two identical first lines.
            SpcfLogManagerImpl.SecurityLoggingTestMessage = "Security test message";
            // The XML asks for ERROR, yet the Info passed here is expected to prevail, since the
            // INFO 'after' line reaches the file. Raising the logger's level, raising the
            // threshold, or reconfiguring the logger through ConfigureLogger or XML must all leave
            // Info in force and create neither of the other files.
            SpcfLogManagerImpl.SetSecurityLoggingConfiguration(SecurityXml("Security.Minimum", file), SpcfLevel.Info);
            SpcfLoggerImpl logger = (SpcfLoggerImpl)SpcfLogManager.GetLogger("Security.Minimum");

            Assert.True(SpcfLogManagerImpl.IsSecurityLogger("Security.Minimum"));
            Assert.True(logger.IsSecurityLogger());
            // A security logger keeps its log4net logger hidden, so ToSpecific gives null.
            Assert.Null(logger.ToSpecific());
            Assert.False(SpcfLogManager.ConfigureLogger("Security.Minimum", PathOf("other.log"), SpcfLevel.Off, false));
            logger.SetLevel(SpcfLevel.Fatal);
            SpcfLogManager.SetThreshold(SpcfLevel.Fatal);
            ConfigureXml("Security.Minimum", "FATAL", "%m%n");
            SpcfLogManagerImpl.ValidateSecurityLogging();
            logger.Info("after");

            Assert.Same(SpcfLevel.Info, logger.Level);
            Assert.Same(SpcfLevel.Info, SpcfLogManager.Threshold);
            String test = "INFO Security test message [Logger: \"Security.Minimum\"]";
            Assert.Equal(new[] { test, test, "INFO after" }, ReadLines(file));
            Assert.False(File.Exists(PathOf("other.log")) || File.Exists(PathOf("Security.Minimum.log")));
        }

        /// <summary>
        /// A security logger and appender at ERROR, with an appender threshold and a level range filter at ERROR too.
        /// </summary>
        internal static String SecurityXml(String loggerName, String file)
        {
            // The threshold and the filter are inserted before the layout element so that they sit
            // inside the appender. The logger's own level stays as the exact element that
            // RuleTests removes to build its incomplete case.
            return LoggerXml(loggerName, "ERROR", file, "%p %m%n").Replace("<layout",
                "<threshold value=\"ERROR\" /><filter type=\"log4net.Filter.LevelRangeFilter\"><levelMin value=\"ERROR\" /></filter><layout");
        }

        [Fact]
        public void BufferedLinesAreWrittenFirstAndInOrderWhenTheFileOpens()
        {
            String file = PathOf("Reopened.log");
            // The directory keeps the file from opening, so 'one' and 'two' stay buffered. Once it
            // is deleted, the next append opens the file and must write the buffered lines ahead
            // of 'three'.
            Directory.CreateDirectory(file);
            SpcfLogger logger = AddBufferedAppender("Reopened", file);
            logger.Info("one");
            logger.Info("two");
            Directory.Delete(file);
            logger.Info("three");

            Assert.Equal(new[] { "one", "two", "three" }, ReadLines(file));
        }

        /// <summary>
        /// Gives the logger an SpcfBufferedRollingFileAppender, made in code, that writes the message alone.
        /// </summary>
        internal static SpcfLogger AddBufferedAppender(String loggerName, String file, SpcfBufferedRollingFileAppender appender = null)
        {
            // Callers may pass an appender whose options are already set. The file and a
            // message-only layout are applied, then ActivateOptions, which a log4net appender
            // needs before use, and the appender is added straight to the log4net logger.
            appender = appender ?? new SpcfBufferedRollingFileAppender();
            appender.File = file;
            appender.Layout = new PatternLayout("%m%n");
            appender.ActivateOptions();
            SpcfLoggerImpl logger = (SpcfLoggerImpl)SpcfLogManager.GetLogger(loggerName);
            ((Logger)logger.ToSpecific()).AddAppender(appender);
            return logger;
        }

        [Fact]
        public void AnUncaughtExceptionIsLoggedOnTheRootLoggerWithItsThread()
        {
            Thread worker = new Thread(() => { });
            worker.Name = "Worker " + mId;
            // The worker thread is never started; its name appears in the logged line. A fresh
            // manager instance is expected to log the exception at ERROR on the root logger,
            // together with the exception text.
            new SpcfLogManagerImpl().HandleException(new SpcfThread(worker), new InvalidOperationException("uncaught " + mId));

            String log = ReadText(DefaultLog);
            Assert.Matches(@"ERROR \[root\] \[[^\]]+\] Thread Worker " + mId, log);
            Assert.Contains("System.InvalidOperationException: uncaught " + mId, log);
        }

        [Fact]
        public void ResetBringsTheDefaultBackAndInstanceReplacesTheManager()
        {
            SpcfLogManagerImpl.SetSecurityLoggingConfiguration(SecurityXml("Reset.Security", PathOf("Reset.log")), SpcfLevel.Error);
            SpcfLogManager.SetThreshold(SpcfLevel.Off);
            // Reset is expected to drop both the security logging and the Off threshold, so the
            // root logger writes to the default file again.
            ResettingManager.Reset();
            Assert.False(SpcfLogManagerImpl.IsSecurityLogger("Reset.Security"));
            SpcfLogManager.Logger.Info("default again " + mId);
            Assert.Contains("default again " + mId, ReadText(DefaultLog));

            NamingManager manager = new NamingManager();
            // Instance replaces the manager behind the static SpcfLogManager calls, so GetLogger
            // reaches NamingManager's DoGetLogger. Setting it back to null in finally keeps later
            // facts off the replacement.
            SpcfLogManager.Instance = manager;
            try
            {
                SpcfLogManager.GetLogger("Replaced");
                Assert.Equal(new[] { "Replaced" }, manager.mNames);
            }
            finally
            {
                SpcfLogManager.Instance = null;
            }
        }

        /// <summary>
        /// Records each name that is asked for, then leaves the logger itself to the base manager.
        /// </summary>
        private class NamingManager : SpcfLogManagerImpl
        {
            public List<String> mNames = new List<String>();

            protected override SpcfLogger DoGetLogger(String name)
            {
                mNames.Add(name);
                return base.DoGetLogger(name);
            }
        }
    }
}
