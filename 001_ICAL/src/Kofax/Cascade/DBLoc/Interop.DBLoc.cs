namespace Kofax.Cascade.DBLoc
{
    #region Kofax.Cascade.DBLoc.CscDatabaseLocator
    /// <summary>
    /// Declared from what 010 calls, with only those members; the engine's id for it isn't known
    /// here, so it carries no COM attributes.
    /// </summary>
    public interface CscDatabaseLocator : ICscExtractionMethod
    {
        /// <summary>
        /// The name of the project database that the locator searches.
        /// </summary>
        string DatabaseName { get; }
        double MinConfidence { get; }
    }

    #endregion Kofax.Cascade.DBLoc.CscDatabaseLocator
}
