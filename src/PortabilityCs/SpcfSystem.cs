/*
 * Answers platform questions for the portable layer from .NET: the newline and path separator, the
 * process ID as text, console output and the temporary directory. IsJavaPlatform always reports
 * false on this side.
 */
using System;
using System.IO;

namespace Intuit.Spc.Foundations.Portability
{
    /// <summary>
    /// Platform services: the newline, the console, the process and the common directories.
    /// </summary>
    public static class SpcfSystem
    {
        public static String NewLine
        {
            get
            {
                return Environment.NewLine;
            }
        }

        public static String FileSeparator
        {
            get
            {
                return Path.DirectorySeparatorChar.ToString();
            }
        }

        public static String CurrentProcessID
        {
            get
            {
                return Environment.ProcessId.ToString();
            }
        }

        public static bool IsJavaPlatform()
        {
            return false;
        }

        public static void SystemWriteOut(String str)
        {
            Console.Out.WriteLine(str);
        }

        public static void SystemWriteError(String str)
        {
            Console.Error.WriteLine(str);
        }

        public static String GetCommonDirectory(SpcfCommonDirectoryEnum directory)
        {
            if (directory == SpcfCommonDirectoryEnum.Temporary)
            {
                // Path.GetTempPath ends with a separator, which is trimmed so joining with
                // FileSeparator does not double it, e.g. "/tmp/" becomes "/tmp".
                return Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
            }
            // Any other value, including an undefined one cast to the enum, is rejected.
            throw new SpcfIllegalArgumentException();
        }
    }

    public enum SpcfCommonDirectoryEnum
    {
        Temporary
    }
}
