namespace Intuit.Spc.Foundations.Portability
{
    /// <summary>
    /// Something that happened and is worth logging: its ToString() is the text, its priority gives the level.
    /// </summary>
    public interface ISpcfIncident
    {
        SpcfPriority Priority { get; }
    }
}
