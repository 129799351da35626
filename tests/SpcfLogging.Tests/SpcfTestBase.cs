using System;
using System.IO;
using Intuit.Spc.Foundations.Primary.Config;
using Intuit.Spc.Foundations.Primary.Logging;
using Intuit.Spc.Foundations.PrimarySpecific.Logging;
using Xunit;

// The library keeps one manager per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpcfLogging.Tests
{
    /// <summary>
    /// Resets the manager around each test and gives each test a fresh folder.
    /// </summary>
    public abstract class SpcfTestBase : IDisposable
    {
        /// <summary>
        /// The default file is shared by every test and is not cleared between them, so assertions
        /// on it look for lines tagged with mId.
        /// </summary>
        protected static readonly String DefaultLog = Path.Combine(Path.GetTempPath(), "Intuit", "SpcfLogging", "DefaultFileLog.log");
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty folder and
        /// files from earlier runs cannot match.
        /// </summary>
        protected readonly String mFolder = Path.Combine(Path.GetTempPath(), "SpcfLoggingTests", Guid.NewGuid().ToString("N"));
        protected readonly String mId = Guid.NewGuid().ToString("N");

        protected SpcfTestBase()
        {
            Directory.CreateDirectory(mFolder);
            // Start from the default configuration, whatever an earlier test or a test that failed
            // part way left behind.
            ResettingManager.Reset();
        }

        public void Dispose()
        {
            // These switches are static. They are put back here so the next test starts with them
            // off.
            SpcfLogManager.InternalDebugging = false;
            SpcfLogManager.UseSharedRepository = false;
            ResettingManager.Reset();
        }

        protected String PathOf(String fileName)
        {
            return Path.Combine(mFolder, fileName);
        }

        protected static String ReadText(String file)
        {
            // A missing file reads as empty, so the assertion reports the absent lines instead of
            // the read throwing.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        protected static String[] ReadLines(String file)
        {
            return File.Exists(file) ? File.ReadAllLines(file) : new String[0];
        }

        /// <summary>
        /// Runs the action with standard output or error captured, and returns what it wrote there.
        /// </summary>
        protected static String Capture(bool error, Action action)
        {
            // Keep the original writer so the finally block can put it back even when the action
            // throws.
            TextWriter original = error ? Console.Error : Console.Out;
            StringWriter writer = new StringWriter();
            if (error) Console.SetError(writer); else Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                if (error) Console.SetError(original); else Console.SetOut(original);
            }
            return writer.ToString();
        }

        /// <summary>
        /// log4net XML for a logger at the level that writes the pattern to the file.
        /// </summary>
        protected static String LoggerXml(String loggerName, String level, String file, String pattern)
        {
            // The values are pasted into the XML as they are, so they must not hold quotes or
            // markup characters.
            return "<log4net><appender name=\"" + loggerName + "Appender\" type=\"log4net.Appender.FileAppender\">"
                + "<file value=\"" + file + "\" /><layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"" + pattern + "\" /></layout></appender>"
                + "<logger name=\"" + loggerName + "\"><level value=\"" + level + "\" /><appender-ref ref=\"" + loggerName + "Appender\" /></logger></log4net>";
        }

        /// <summary>
        /// Configures the logger through SpcfLogManagerImpl.SetConfiguration and returns its file.
        /// </summary>
        protected String ConfigureXml(String loggerName, String level, String pattern)
        {
            String file = PathOf(loggerName + ".log");
            SpcfInMemoryConfiguration config = new SpcfInMemoryConfiguration();
            config.SetString(SpcfLogManagerImpl.PlatformSpecificConfigStr, LoggerXml(loggerName, level, file, pattern));
            SpcfLogManagerImpl.SetConfiguration(config);
            return file;
        }

        /// <summary>
        /// This subclass exists only so the tests can call ResetConfiguration through inheritance.
        /// </summary>
        protected class ResettingManager : SpcfLogManagerImpl
        {
            public static void Reset()
            {
                ResetConfiguration();
            }
        }
    }
}
