namespace Intuit.Spc.Foundations.PrimarySpecific.Logging {
    // NamespaceDoc is never instantiated by application code; it is used to support documentation of the PrimarySpecific.Logging namespace when using doxygen.
    class NamespaceDoc {
    }
}
