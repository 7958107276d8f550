/*
 * Copies employee records from a source query into the BRWEmployeeMaster table, once for each
 * configured employee partition. UpdateEmployees reads the distinct pairs of partition and
 * connection group from the settings database, stores the partition in a field, and calls the
 * inherited Synchronize for each pair. PartitionValue and UpdateMarkViewData both read that field
 * during the call, so it must be set before each Synchronize runs.
 */
using System.Data;
using ICAL.Invoices.Connector;

namespace ICAL.Invoices.KTA.MarkView.Import
{
    /// <summary>
    /// Imports employees into BRWEmployeeMaster, once for each employee partition that has export
    /// switched on.
    /// </summary>
    public class EmployeeImport : ImportBase, IMarkViewEmployeeImport
    {
        /// <summary>
        /// Settable, unlike the other overrides, so the target table can be replaced after
        /// construction.
        /// </summary>
        public override string IpaTableName { get; set; } = "BRWEmployeeMaster";

        public override string IpaIndex => "IndexID";
        public override string MarkViewQuery => "MVAPI_ERP_EMPLOYEE.GetEmployeesAll";
        public override string MarkViewIndex => "IndexID";
        public override string PartitionColumnName => "PartitionID";
        /// <summary>
        /// Reads the field that UpdateEmployees sets for each pair; before the first pair is read
        /// it is 0.
        /// </summary>
        public override object PartitionValue => _employeePartitionId;

        int _employeePartitionId;

        public EmployeeImport()
        {
            // The key goes first in the map so that, in UpdateRow, the key value binds to @0.
            IpaColumnsToMvColumns.Add("IndexID", "INDEXID");
            IpaColumnsToMvColumns.Add("PartitionID", "PARTITIONID");

            // The remaining entries pair a target column (key) with a source column (value);
            // UpdateMarkViewData reads the employee id through the "ID" entry.
            IpaColumnsToMvColumns.Add("ID", "EMPLOYEEID");
            IpaColumnsToMvColumns.Add("Name", "NAME");
            IpaColumnsToMvColumns.Add("Address1", "ADDRESSLINE1");
            IpaColumnsToMvColumns.Add("Address2", "ADDRESSLINE2");
            IpaColumnsToMvColumns.Add("City", "CITY");
            IpaColumnsToMvColumns.Add("Zip", "POSTALCODE");
            IpaColumnsToMvColumns.Add("State", "REGION");
            IpaColumnsToMvColumns.Add("Country", "COUNTRY");
            IpaColumnsToMvColumns.Add("TelNo", "TELEPHONE");
        }

        /// <summary>
        /// Runs one Synchronize for each employee partition and connection group pair, as
        /// VendorImport does for vendor partitions.
        /// </summary>
        public void UpdateEmployees()
        {
            // GROUP BY merges clients that share an employee partition and connection group, so
            // each pair is synchronized once; only export profiles with ExportToMarkview = 1
            // contribute.
            var employeeSettingsSql = @"SELECT c.EmployeePartition, e.MarkviewConnectionGroup
FROM BRWClient c JOIN BRWEXP e ON c.ExportProfileID = e.EXPProfileID
WHERE e.ExportToMarkview = 1
GROUP BY c.EmployeePartition, e.MarkviewConnectionGroup
";
            // The same group name opens the settings connection and is passed to every Synchronize
            // call.
            var profileGroupName = "GRL";
            using (var settingsDb = GetConnectionByGroupName(profileGroupName))
            using (var reader = settingsDb.ExecuteQueryConnection(employeeSettingsSql, null, null))
            {
                while (reader.Read())
                {
                    _employeePartitionId = reader.GetInt32(0);
                    var sqlConnectionGroup = reader.GetInt32(1);
                    Logger.Info($"Start UpdateEmployees(employeePartitionId: {_employeePartitionId}, sqlConnectionGroup: {sqlConnectionGroup})");
                    using (var logger = new TimeLogger(Logger, $"UpdateEmployees(employeePartitionId: {_employeePartitionId}, sqlConnectionGroup: {sqlConnectionGroup})"))
                    {
                        // A negative partition or group marks a pair as not configured; continue
                        // leaves the using block, so the TimeLogger is still disposed before the
                        // next pair is read.
                        if (_employeePartitionId < 0 || sqlConnectionGroup < 0)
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
            // IndexID is the key the employee address search looks up: partition 3 and employee
            // 4711 give "3-4711".
            table.Columns.Add("IndexID", typeof(string));
            table.Columns.Add("PartitionID", typeof(long));

            foreach (DataRow row in table.Rows)
            {
                // The employee id comes from the column mapped to "ID" (EMPLOYEEID), and every row
                // in one call gets the same partition prefix.
                row["IndexID"] = $"{_employeePartitionId}-{row[IpaColumnsToMvColumns["ID"]]}";
                row["PartitionID"] = _employeePartitionId;
            }
        }
    }
}
