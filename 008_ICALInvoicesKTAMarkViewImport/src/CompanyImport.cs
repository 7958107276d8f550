using System.Data;
using System.Linq;
using ICAL.Invoices.Connector;

namespace ICAL.Invoices.KTA.MarkView.Import
{
    /// <summary>
    /// Imports the company codes with their name and address into BRWCompanyAddressMaster, the
    /// table that the company code search reads. The table has no partitions: each MarkView
    /// connection group that an export profile sends to is read whole.
    /// </summary>
    public class CompanyImport : ImportBase, IMarkViewCompanyImport
    {
        public override string IpaTableName { get; set; } = "BRWCompanyAddressMaster";

        public override string IpaIndex => "CompanyCode";
        public override string MarkViewQuery => "MVAPI_ERP_COMPANY.GetCompaniesAll";
        public override string MarkViewIndex => "COMPANYCODE";
        public override string PartitionColumnName => null;
        public override object PartitionValue => null;

        public CompanyImport()
        {
            // The key goes first in the map so that, in UpdateRow, the key value binds to @0.
            IpaColumnsToMvColumns.Add("CompanyCode", "COMPANYCODE");
            IpaColumnsToMvColumns.Add("Name", "NAME");
            IpaColumnsToMvColumns.Add("Address", "ADDRESS");
        }

        /// <summary>
        /// Runs one Synchronize for each connection group of the export profiles that send to
        /// MarkView. A negative group is skipped, as in VendorImport.
        /// </summary>
        public void UpdateCompanies()
        {
            var companySettingsSql = @"SELECT DISTINCT e.MarkviewConnectionGroup
FROM BRWClient c JOIN BRWEXP e ON c.ExportProfileID = e.EXPProfileID
WHERE e.ExportToMarkview = 1
";
            var profileGroupName = "GRL";
            using (var settingsDb = GetConnectionByGroupName(profileGroupName))
            using (var reader = settingsDb.ExecuteQueryConnection(companySettingsSql, null, null))
            {
                while (reader.Read())
                {
                    var sqlConnectionGroup = reader.GetInt32(0);
                    Logger.Info($"Start UpdateCompanies(sqlConnectionGroup: {sqlConnectionGroup})");
                    using (var logger = new TimeLogger(Logger, $"UpdateCompanies(sqlConnectionGroup: {sqlConnectionGroup})"))
                    {
                        if (sqlConnectionGroup < 0)
                        {
                            Logger.Info($"Not configured to run.");
                            continue;
                        }

                        Synchronize(profileGroupName, sqlConnectionGroup);
                    }
                }
            }
        }

        protected override void UpdateMarkViewData(DataTable table)
        {
            // The company code is kept as text, as the key is compared as text. The address is one
            // line that the bill-to address of an invoice is searched against, e.g.
            // "100 Main Road, Springfield, IL, 62701, US".
            table.Columns.Add("COMPANYCODE", typeof(string));
            table.Columns.Add("ADDRESS", typeof(string));

            var addressColumns = new[] { "ADDRESSLINE1", "ADDRESSLINE2", "CITY", "REGION", "POSTALCODE", "COUNTRY" };
            foreach (DataRow row in table.Rows)
            {
                row["COMPANYCODE"] = row["ERPORGID"].ToString();
                row["ADDRESS"] = string.Join(", ", addressColumns.Select(column => row[column].ToString()).Where(part => part.Length > 0));
            }
        }
    }
}
