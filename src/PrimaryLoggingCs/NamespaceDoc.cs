namespace Intuit.Spc.Foundations.Primary.Logging {
    // NamespaceDoc is never instantiated by application code; it is used to support documentation of the Primary.Logging namespace when using doxygen.
    class NamespaceDoc {
    }
}
