namespace ICAL.ComponentAccess
{
    /// <summary>
    /// Gives lookup of document classes by name and changes to settings at run time.
    /// </summary>
    public interface IProject : IComponentWrapper
    {
        /// <summary>
        /// Check this before calling GetDocClassByName when a class may be absent.
        /// </summary>
        bool ClassExists(string className);
        IDocClass GetDocClassByName(string className);

        /// <summary>
        /// NOTE: This method will not change the settings XML in the project file (.icfprj),
        /// but will have an effect on workdocs created afterwards via GetWorkdoc() or GetWorkDocFromPool()
        /// </summary>
        /// <param name="className">The document class this settings apply to</param>
        /// <param name="fieldName">The field in the document class this settings apply to</param>
        /// <param name="settings">The settings</param>
        void UpdateFormatAnalysisSettings(string className, string fieldName, FormatAnalysisSettings settings);
    }
}
