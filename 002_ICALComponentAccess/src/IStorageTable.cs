namespace ICAL.ComponentAccess
{
    /// <summary>
    /// Access to additional data sent to the server but not extracted by any field 
    /// and that is not part of the project model
    /// </summary>
    public interface IStorageTable
    {
        /// <summary>
        /// RowCount is the number of rows the indexer accepts.
        /// </summary>
        int RowCount { get; }
        /// <summary>
        /// Indexer for ease of access
        /// </summary>
        string[] this[int row] { get; set; }
        /// <summary>
        /// Commit is a separate step from writing rows through the indexer.
        /// </summary>
        void Commit();
        /// <summary>
        /// Removes all rows.
        /// </summary>
        void Clear();
    }

}
