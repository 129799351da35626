/*
 * Checks the edge rules and error paths of the logging library in xUnit facts, each starting from
 * the reset manager and fresh folder that the base class gives. The areas covered are level
 * conversion to and from log4net, incidents whose priority maps to no level, LogMethod with
 * mismatched arrays, refusal of repeated or incomplete security logging, and the buffered rolling
 * file appender. Several facts reuse the Incident, SecurityXml and AddBufferedAppender helpers of
 * UsageTests, so changing those helpers moves these expectations too.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Intuit.Spc.Foundations.Portability;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.PrimarySpecific.Logging;
using Intuit.Spc.Foundations.PrimarySpecific.Logging.CustomAppender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace SpcfLogging.Tests
{
    /// <summary>
    /// The rules and error paths that those uses rest on.
    /// </summary>
    public class RuleTests : SpcfTestBase
    {
        /// <summary>
        /// Levels are compared with Assert.Same, so the threshold read back must be the very
        /// instance that was set. log4net levels with no SpcfLevel of their own are expected to map
        /// upward: Notice, which lies between Info and Warn, reads back as Warn, and Emergency,
        /// above Fatal, reads back as Off.
        /// </summary>
        [Fact]
        public void LevelsConvertBothWaysAndOtherLog4netLevelsRoundUp()
        {
            foreach (SpcfLevel level in new[] { SpcfLevel.Off, SpcfLevel.Fatal, SpcfLevel.Error, SpcfLevel.Warn,
                SpcfLevel.Info, SpcfLevel.Debug, SpcfLevel.Trace, SpcfLevel.All })
            {
                SpcfLogManager.SetThreshold(level);
                Assert.Same(level, SpcfLogManager.Threshold);
            }

            SpcfLoggerImpl logger = (SpcfLoggerImpl)SpcfLogManager.GetLogger("Levels");
            // ToSpecific gives the underlying log4net Logger. Setting its Level directly bypasses
            // SetLevel, so the value read back comes from the conversion alone.
            Logger specific = (Logger)logger.ToSpecific();
            specific.Level = Level.Notice;
            Assert.Same(SpcfLevel.Warn, logger.Level);
            specific.Level = Level.Emergency;
            Assert.Same(SpcfLevel.Off, logger.Level);
        }

        [Fact]
        public void AnIncidentWithoutAKnownPriorityLogsNothing()
        {
            // InternalDebugging is turned on so that the library's own failures reach standard
            // error, which Capture collects for the checks below.
            String file = ConfigureXml("Priorities", "ALL", "%p %m%n");
            SpcfLogger logger = SpcfLogManager.GetLogger("Priorities");
            SpcfLogManager.InternalDebugging = true;
            String errors = Capture(true, () =>
            {
                // Neither a null priority nor an unknown subclass may write a line. The null one
                // is expected to report the null-level message, and the unknown one an
                // SpcfIllegalArgumentException that the library catches and reports.
                logger.Log(new UsageTests.Incident(null, "no priority"));
                logger.Log(new UsageTests.Incident(new UnknownPriority(), "unknown priority"));
            });

            Assert.Empty(ReadLines(file));
            Assert.Contains("Null level parameter not allowed", errors);
            Assert.Contains("Exception thrown logging incident: " + typeof(SpcfIllegalArgumentException).FullName, errors);
        }

        /// <summary>
        /// Uses the protected constructor of SpcfPriority, giving an instance that matches none of
        /// the four static priorities by reference.
        /// </summary>
        private class UnknownPriority : SpcfPriority
        {
        }

        [Fact]
        public void LogMethodWithUnequalNamesAndValuesGivesTheNameAlone()
        {
            String file = ConfigureXml("Unequal", "ALL", "%m%n");
            // One name against two values: the expected line is the method name alone, so a count
            // mismatch drops the arguments instead of throwing.
            SpcfLogManager.GetLogger("Unequal").LogMethod("Name", new[] { "a" }, new Object[] { 1, 2 });

            Assert.Equal(new[] { "Name" }, ReadLines(file));
        }

        [Fact]
        public void SecurityLoggingIsRefusedWhenRepeatedOrIncomplete()
        {
            // With no security configuration yet, validation alone must throw.
            Assert.Throws<SpcfSecurityLoggingConfigurationException>(() => SpcfLogManagerImpl.ValidateSecurityLogging());
            String file = PathOf("Security.log");
            String complete = UsageTests.SecurityXml("Refused.Complete", file);
            // The first complete configuration is accepted, and applying the same XML a second
            // time must be refused.
            SpcfLogManagerImpl.SetSecurityLoggingConfiguration(complete, SpcfLevel.Info);
            AssertRefused(complete);

            // Three incomplete variants are built from the complete XML: the appender with no
            // logger, a logger with a level but no appender, and the full XML without the logger's
            // ERROR level. The loop resets before each one, so the refusal comes from the gap and
            // not from a repeated configuration.
            String appenderOnly = complete.Substring(0, complete.IndexOf("<logger")) + "</log4net>";
            String loggerOnly = "<log4net><logger name=\"Refused.NoAppender\"><level value=\"INFO\" /></logger></log4net>";
            String noLevel = UsageTests.SecurityXml("Refused.NoLevel", file).Replace("<level value=\"ERROR\" />", "");
            foreach (String xml in new[] { appenderOnly, loggerOnly, noLevel })
            {
                ResettingManager.Reset();
                AssertRefused(xml);
            }
        }

        private static void AssertRefused(String xml)
        {
            Assert.Throws<SpcfSecurityLoggingConfigurationException>(() => SpcfLogManagerImpl.SetSecurityLoggingConfiguration(xml, SpcfLevel.Info));
        }

        [Fact]
        public void BufferedLinesGoToABackupFilePastBufferSizeOrBufferTimeAndOnClose()
        {
            String file = PathOf("Buffered.log");
            // A directory at the log path keeps the file from opening, so the appender holds lines
            // and is expected to save them into '.backup.*.log' files beside it.
            Directory.CreateDirectory(file);
            SpcfBufferedRollingFileAppender appender = new SpcfBufferedRollingFileAppender();
            SpcfLogger logger = UsageTests.AddBufferedAppender("Buffered", file, appender);
            // A BufferSize of 5 is small enough that both short lines are expected in backups
            // without any wait.
            appender.BufferSize = 5;
            logger.Info("one");
            logger.Info("two");
            Assert.Equal(new[] { "one", "two" }, Backups(file));

            appender.BufferSize = 1000;
            // A large buffer with a BufferTime of 1 leaves the timer as the only trigger. The loop
            // polls up to 50 times at 100 ms, about 5 seconds, for the third line to arrive.
            appender.BufferTime = 1;
            logger.Info("three");
            for (int i = 0; i < 50 && Backups(file).Length < 3; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(new[] { "one", "two", "three" }, Backups(file));

            // The fourth line stays buffered until Close, which must save it.
            logger.Info("four");
            appender.Close();
            Assert.Equal(new[] { "one", "two", "three", "four" }, Backups(file));

            // BufferTime 0 sets the timer off while the line is still being appended: each line is saved once, in order.
            String timed = PathOf("Timed.log");
            Directory.CreateDirectory(timed);
            appender = new SpcfBufferedRollingFileAppender();
            appender.BufferTime = 0;
            logger = UsageTests.AddBufferedAppender("Timed", timed, appender);
            // Comparing the whole array of 2000 lines catches any line that is saved twice,
            // dropped or out of order.
            String[] lines = Enumerable.Range(0, 2000).Select(i => "line " + i).ToArray();
            foreach (String line in lines)
            {
                logger.Info(line);
            }
            appender.Close();
            Assert.Equal(lines, Backups(timed));
        }

        private static String[] Backups(String file)
        {
            // Joins the lines of every backup for the file, taking the files in name order; the
            // order assertions rely on name order matching save order.
            return Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(file) + ".backup.*.log")
                .OrderBy(name => name).SelectMany(name => File.ReadAllLines(name)).ToArray();
        }

        [Fact]
        public void TheBufferedFileRollsAtMaximumFileSize()
        {
            // This file is not blocked, so the lines go straight to it.
            String file = PathOf("Rolling.log");
            SpcfBufferedRollingFileAppender appender = new SpcfBufferedRollingFileAppender();
            // With a 1KB limit and one backup, 20 lines of 99 characters plus a newline come to
            // about 2000 bytes. That must roll the file once, leaving a '.1' backup and a current
            // file of at most 1024 bytes.
            appender.MaximumFileSize = "1KB";
            appender.MaxSizeRollBackups = 1;
            SpcfLogger logger = UsageTests.AddBufferedAppender("Rolling", file, appender);
            for (int i = 0; i < 20; i++)
            {
                logger.Info(new String('x', 99));
            }

            Assert.True(File.Exists(file + ".1"));
            Assert.True(new FileInfo(file).Length <= 1024);
        }
    }
}
