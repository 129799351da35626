using System;

namespace Intuit.Spc.Foundations.Primary.Config
{
    /// <summary>
    /// Read access to a module's settings.
    /// </summary>
    public interface ISpcfImmutableConfiguration
    {
        bool ContainsKey(String key);
        String GetString(String key);
        bool GetBoolean(String key);
    }
}
