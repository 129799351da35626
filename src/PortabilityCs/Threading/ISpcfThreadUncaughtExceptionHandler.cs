using System;

namespace Intuit.Spc.Foundations.Portability.Threading
{
    /// <summary>
    /// Receives the exceptions that no code catches, with the thread they were raised on.
    /// </summary>
    public interface ISpcfThreadUncaughtExceptionHandler
    {
        void HandleException(SpcfThread thread, Exception exception);
    }
}
