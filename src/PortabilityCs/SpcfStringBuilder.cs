/*
 * Wraps StringBuilder; the internal constructor keeps creation inside this assembly, as
 * SpcfFactory does, and Append returns the same builder so calls can be chained.
 */
using System;
using System.Text;

namespace Intuit.Spc.Foundations.Portability
{
    public class SpcfStringBuilder
    {
        private StringBuilder mBuilder;

        internal SpcfStringBuilder(String str)
        {
            mBuilder = new StringBuilder(str);
        }

        public SpcfStringBuilder Append(String str)
        {
            mBuilder.Append(str);
            return this;
        }

        public override String ToString()
        {
            return mBuilder.ToString();
        }
    }
}
