using ICAL.Invoices.Component;

namespace ICAL.Invoices.Custom
{
    /// <summary>
    /// Allows third parties to initialize a project context object when one is created through the <see cref="ProjectContextFactory"/> class.
    /// </summary>
    /// <example>
    /// To use this interface, create a new script package library that contains a class that implements this interface and create a master script module
    /// for your script package library. Add the interface's member function to the master script module that calls your custom initialization routines.
    /// <code source="..\ICAL.Invoice.Installer\CommonTypes\CustomInitializer.cs" region="CODE_listing_example_custominitializer" lang="cs" />
    /// </example>
    public interface ICustomInitializer
    {
        /// <summary>
        /// Initialize the project context with additional custom components as needed by your custom functionality.
        /// </summary>
        /// <param name="ctx">The object describing the Invoices project context.</param>
        void Initialize(ProjectContext ctx);
    }
}
