/*
 * Throws ArgumentNullException carrying the parameter name when the value is null; otherwise
 * returns without effect.
 */
using System;

namespace Intuit.Spc.Foundations.Portability
{
    public static class SpcfParamValidator
    {
        public static void CheckIsNotNull(Object value, String name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
