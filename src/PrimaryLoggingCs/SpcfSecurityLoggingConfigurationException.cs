using System;

namespace Intuit.Spc.Foundations.Primary.Logging
{
    /// <summary>
    /// Thrown when security logging cannot be configured as asked, or does not validate.
    /// </summary>
    public class SpcfSecurityLoggingConfigurationException : Exception
    {
        public SpcfSecurityLoggingConfigurationException(String message) : base(message)
        {
        }

        public SpcfSecurityLoggingConfigurationException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
