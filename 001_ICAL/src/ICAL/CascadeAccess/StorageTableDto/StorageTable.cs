/*
 * Serializes a table as a list of rows under member name R. The constructor presets an empty list,
 * so a newly built table has no null Rows.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ICAL.CascadeAccess.StorageTableDto
{
    [DataContract]
    public class StorageTable
    {
        public StorageTable()
        {
            this.Rows = new List<Row>();
        }

        [DataMember(Name = "R")]
        public List<Row> Rows { get; set; }

    }
}
