/*
 * Imports MarkView vendor sites into BRWVendorMaster, one vendor partition at a time.
 * UpdateVendors reads each partition, connection group and site separator from the GRL settings
 * database and stores the partition and separator in fields before calling Synchronize. This order
 * matters because PartitionValue and UpdateMarkViewData read those fields during that call.
 * UpdateMarkViewData builds the row key from partition, vendor, separator and site.
 */
using System.Data;
using System.Text;
using ICAL.Framework.Database;
using ICAL.Invoices.Connector;

namespace ICAL.Invoices.KTA.MarkView.Import
{
    public class VendorImport : ImportBase, IMarkViewVendorImport
    {
        public override string IpaTableName { get; set; } = "BRWVendorMaster";

        public override string IpaIndex => "IndexID";
        public override string MarkViewQuery => "MVAPI_ERP_VENDOR.GetVendorSitesAll";
        public override string MarkViewIndex => "IndexID";
        public override string PartitionColumnName => "PartitionID";
        public override object PartitionValue => _vendorPartitionId;

        /// <summary>
        /// Set per configuration row by UpdateVendors; after the loop they keep the values of the
        /// last row read.
        /// </summary>
        int _vendorPartitionId;
        string _alphaNumSiteSeparator;

        public VendorImport()
        {
            // IndexID and PartitionID are filled by UpdateMarkViewData. Because IndexID is mapped
            // first, the key value comes first in UpdateRow's parameter list, matching its @0.
            // DataRow lookup by name is case-insensitive, so "INDEXID" finds the added "IndexID"
            // column.
            IpaColumnsToMvColumns.Add("IndexID", "INDEXID");
            IpaColumnsToMvColumns.Add("PartitionID", "PARTITIONID");

            IpaColumnsToMvColumns.Add("ID", "VENDORID");
            IpaColumnsToMvColumns.Add("SiteID", "VENDORSITEID");
            IpaColumnsToMvColumns.Add("Name", "NAME");
            IpaColumnsToMvColumns.Add("Address1", "ADDRESSLINE1");
            IpaColumnsToMvColumns.Add("Address2", "ADDRESSLINE2");
            IpaColumnsToMvColumns.Add("City", "CITY");
            IpaColumnsToMvColumns.Add("Zip", "POSTALCODE");
            IpaColumnsToMvColumns.Add("State", "REGION");
            IpaColumnsToMvColumns.Add("Country", "COUNTRY");
            IpaColumnsToMvColumns.Add("Currency", "INVOICECURRENCYCODE");
            IpaColumnsToMvColumns.Add("TaxID1", "TAXID");
            IpaColumnsToMvColumns.Add("VatRegNo", "VATREGNUM");
            IpaColumnsToMvColumns.Add("TelNo", "TELEPHONE");
            IpaColumnsToMvColumns.Add("CompanyCodes", "ERPORGID");
            IpaColumnsToMvColumns.Add("UtilityFlag", "VENDORTYPE");
            IpaColumnsToMvColumns.Add("ExternalVendorID", "VENDORNUMBER");
        }

        /// <summary>
        /// Runs one Synchronize for each partition and connection group pair. A row with a negative
        /// value is skipped and the later rows still run.
        /// </summary>
        public void UpdateVendors()
        {
            // Grouping by partition and connection group makes each pair run once; the separator
            // comes from the BRWVND profile with the lowest client ProfileID in the group.
            var vendorSettingsSql = @"SELECT c.VendorPartition, e.MarkviewConnectionGroup, 
       ( SELECT AlphNumSiteSeparator FROM BRWVND v WHERE MIN(c.ProfileID) = v.ProfileID) AlphNumSiteSeparator
FROM BRWClient c JOIN BRWEXP e ON c.ExportProfileID = e.EXPProfileID
WHERE e.ExportToMarkview = 1
GROUP BY c.VendorPartition, e.MarkviewConnectionGroup
";
            // GRL serves both to read this configuration and as the destination group passed to
            // Synchronize.
            var profileGroupName = "GRL";
            using (var settingsDb = GetConnectionByGroupName(profileGroupName))
            using (var reader = settingsDb.ExecuteQueryConnection(vendorSettingsSql, null, null))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        _vendorPartitionId = reader.GetInt32(0);
                        var sqlConnectionGroup = reader.GetInt32(1);
                        // A null separator column is read as an empty separator.
                        _alphaNumSiteSeparator = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                        Logger.Info($"Start UpdateVendors(vendorPartitionId: {_vendorPartitionId}, sqlConnectionGroup: {sqlConnectionGroup}, alphaNumSiteSeparator: {_alphaNumSiteSeparator})");
                        using (var logger = new TimeLogger(Logger, $"UpdateVendors(vendorPartitionId: {_vendorPartitionId}, sqlConnectionGroup: {sqlConnectionGroup}, alphaNumSiteSeparator: {_alphaNumSiteSeparator})"))
                        {
                            // The start message and timing are still logged for a skipped row.
                            if (_vendorPartitionId < 0 || sqlConnectionGroup < 0)
                            {
                                Logger.Info($"Not configured to run.");
                                continue;
                            }

                            // Synchronize rethrows failures, so an error in one pair ends the loop
                            // and the remaining pairs are not processed.
                            Synchronize(profileGroupName, sqlConnectionGroup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the key and partition columns to every MarkView row. For example, partition 5,
        /// vendor 100, separator "-" and site 20 give IndexID 5-100-20, and an empty separator
        /// gives 5-10020.
        /// </summary>
        protected override void UpdateMarkViewData(DataTable table)
        {
            table.Columns.Add("IndexID", typeof(string));
            table.Columns.Add("PartitionID", typeof(long));

            foreach (DataRow row in table.Rows)
            {
                var vendor = row[IpaColumnsToMvColumns["ID"]].ToString();
                var site = row[IpaColumnsToMvColumns["SiteID"]].ToString();
                row["IndexID"] = $"{_vendorPartitionId}-{vendor}{_alphaNumSiteSeparator}{site}";
                row["PartitionID"] = _vendorPartitionId;
            }
        }
    }
}
