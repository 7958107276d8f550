using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ICAL.CascadeAccess.StorageTableDto
{
    /// <summary>
    /// Datastructure for JSON serialization of a table
    /// </summary>
    [DataContract]
    public class Row
    {
        /// <summary>
        /// The short name "C" is part of the stored format and must not change.
        /// </summary>
        [DataMember(Name = "C")]
        public List<Cell> Cells { get; set; }
    }
}
