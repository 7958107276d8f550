/*
 * Plain data holder pairing a connection group with table and field column names.
 */
using ICAL.Framework.Logger;

namespace ICAL.Invoices.Util
{
    public class DBConnectionTableColumnInfo
    {
        public string ConnectionGroup { get; set; }
        public string TableColumn { get; set; }
        public string FieldColumn { get; set; }
    }
}
