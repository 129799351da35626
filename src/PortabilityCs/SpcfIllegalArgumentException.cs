/*
 * ArgumentException subtype without a message; SpcfSystem.GetCommonDirectory throws it for
 * unsupported directories.
 */
using System;

namespace Intuit.Spc.Foundations.Portability
{
    public class SpcfIllegalArgumentException : ArgumentException
    {
        public SpcfIllegalArgumentException()
        {
        }
    }
}
