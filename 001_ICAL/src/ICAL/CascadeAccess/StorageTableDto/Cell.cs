/*
 * Serializes one cell's text under the short data member name T.
 */
using System.Runtime.Serialization;

namespace ICAL.CascadeAccess.StorageTableDto
{
    [DataContract]
    public class Cell
    {
        [DataMember(Name = "T")]
        public string Text { get; set; }
    }
}
