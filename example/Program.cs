/*
 * Configures a logger named Example on the one file argument, then logs at several levels while a
 * user context value is set, and prints where the log went.
 */
using System;
using System.IO;
using Intuit.Spc.Foundations.Primary.Logging;

// Logs a few lines through the SPCF logging library into the file named on the command line.
class Program
{
    static int Main(String[] args)
    {
        // Exactly one argument is required; any other count prints usage and exits with 1.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <log file>");
            return 1;
        }
        // A relative path is resolved against the current directory, so the final message shows
        // the file's absolute location.
        String logFile = Path.GetFullPath(args[0]);

        SpcfLogManager.ConfigureLogger("Example", logFile, SpcfLevel.Info, false);
        SpcfLogger logger = SpcfLogManager.GetLogger("Example");

        SpcfLogManager.PutContext("user", "bob");
        logger.Debug("not written: under the logger's level Info");
        logger.Info("started for user " + SpcfLogManager.GetContext("user"));
        logger.Warn("disk almost full");
        try
        {
            throw new InvalidOperationException("the order could not be saved");
        }
        catch (Exception e)
        {
            logger.Error("saving failed", e);
        }
        SpcfLogManager.RemoveContext("user");

        Console.WriteLine("Logged to " + logFile);
        return 0;
    }
}
