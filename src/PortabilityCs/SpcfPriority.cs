namespace Intuit.Spc.Foundations.Portability
{
    /// <summary>
    /// The priority of an incident. Instances are compared by reference.
    /// </summary>
    public class SpcfPriority
    {
        protected SpcfPriority()
        {
        }

        public static readonly SpcfPriority Error = new SpcfPriority();
        public static readonly SpcfPriority Fatal = new SpcfPriority();
        public static readonly SpcfPriority Info = new SpcfPriority();
        public static readonly SpcfPriority Warn = new SpcfPriority();
    }
}
