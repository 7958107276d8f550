/*
 * Tests the Oracle connection that DatabaseConnectionFactory builds for an OraOLEDB.Oracle
 * connection string, over a PO table of three rows. The tests check the connection type and
 * database file, queries with positional parameters, a scalar, a stored procedure call with a
 * DbParameter, and commands inside transactions. The last test checks how OracleProvider reads a
 * connect descriptor or a TNS alias into DatabaseConnectionInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using ICAL.Framework.Database;
using ICAL.Framework.Oracle;
using Xunit;

namespace ICAL.Tests.Oracle
{
    public class OracleConnectionTests
    {
        private static IDatabaseConnection Connect(string dataSource)
        {
            // Callers pass either a full connect descriptor or a file path as the data source.
            IDatabaseConnection db = new DatabaseConnectionFactory().GetDatabaseConnection("Provider=OraOLEDB.Oracle;Data Source=" + dataSource + ";User Id=scott;Password=tiger");
            db.ExecuteNonQueryConnection("CREATE TABLE PO (PONumber VARCHAR2(20), Line NUMBER(5), Amount NUMBER(12,2), Vendor VARCHAR2(40))", null);
            foreach (var row in new[] { new object[] { "4500001", 10, 99.5m, "ACME" }, new object[] { "4500001", 20, 12.25m, "ACME" }, new object[] { "4500002", 10, 1m, null } })
            {
                db.ExecuteNonQueryConnection("INSERT INTO PO VALUES (@0, @1, @2, @3)", new List<object>(row));
            }
            return db;
        }

        /// <summary>
        /// Rows takes ownership of the reader and disposes it after reading every row.
        /// </summary>
        private static List<string> Rows(DbDataReader reader)
        {
            var rows = new List<string>();
            using (reader)
            {
                while (reader.Read())
                {
                    // Invariant formatting prints amounts with a dot, for example 12.25, whatever
                    // the current culture.
                    rows.Add(FormattableString.Invariant($"{reader["PONumber"]}/{reader["Line"]}/{reader["Amount"]}"));
                }
            }
            return rows;
        }

        [Fact]
        public void TheFactoryLoadsTheOracleProviderByNameForAnOracleConnectionString()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            using (var db = Connect("(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=" + folder + ")(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=ora.db)))"))
            {
                Assert.IsType<OracleDatabaseConnection>(db);
                // With a descriptor, the database file takes its name from SERVICE_NAME, inside
                // the folder given as HOST.
                Assert.True(File.Exists(Path.Combine(folder, "ora.db")));
            }
        }

        [Fact]
        public void QueriesScalarsAndStoredProceduresRun()
        {
            using (var db = Connect(Path.Combine(Directory.CreateTempSubdirectory().FullName, "ora.db")))
            {
                db.ExecuteNonQueryConnection("CREATE VIEW GET_PO_LINES AS SELECT * FROM PO", null);
                var parameters = new List<DbParameter> { db.BuildDbParameter("PONumber", DbType.String, 20, ParameterDirection.Input, "4500002") };

                Assert.Equal(new List<string> { "4500001/20/12.25" }, Rows(db.ExecuteQueryConnection("SELECT * FROM PO WHERE PONumber = @0 AND Line > @1", new List<object> { "4500001", 10 })));
                // 99.5 + 12.25 = 111.75; the row with a null vendor does not match.
                Assert.Equal(111.75, Convert.ToDouble(db.ExecuteScalarFunction("SELECT SUM(Amount) FROM PO WHERE Vendor = @0", new List<object> { "ACME" })));
                // Called with PONumber 4500002, the procedure returns that order's single line.
                Assert.Equal(new List<string> { "4500002/10/1" }, Rows(db.ExecuteStoredProcedure("GET_PO_LINES", parameters)));
            }
        }

        [Fact]
        public void CommandsRunInTheOpenTransaction()
        {
            using (var db = Connect(Path.Combine(Directory.CreateTempSubdirectory().FullName, "ora.db")))
            {
                Assert.True(db.BeginTrans());
                db.ExecuteNonQueryTransConnection("DELETE FROM PO WHERE PONumber = @0", new List<object> { "4500002" });
                // The rollback undoes the delete, so order 4500002 stays.
                db.RollbackTrans();
                Assert.True(db.BeginTrans());
                db.ExecuteNonQueryTransConnection("DELETE FROM PO WHERE Line = @0", new List<object> { 20 });
                db.CommitTrans();

                Assert.Equal(new List<string> { "4500001/10/99.5", "4500002/10/1" }, Rows(db.ExecuteQueryConnection("SELECT * FROM PO ORDER BY PONumber", null)));
            }
        }

        [Fact]
        public void ConnectionInfoTellsADescriptorFromATnsAlias()
        {
            var provider = new OracleProvider();

            // The third argument replaces the password in the string; Provider is dropped, and the
            // result ends with a semicolon.
            DatabaseConnectionInfo descriptor = provider.CreateConnectionInfo(null, "Provider=OraOLEDB.Oracle;Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=dbhost)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=ORCL)));User Id=scott;Password=old", "tiger");
            // A Data Source that is no descriptor is taken as a TNS alias; Integrated Security
            // sets WindowsAuthentication and leaves UserName null.
            DatabaseConnectionInfo alias = provider.CreateConnectionInfo(null, "Data Source=ORCL;Integrated Security=true", null);

            Assert.Equal("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=dbhost)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=ORCL)));User Id=scott;Password=tiger;", descriptor.ConnectionString);
            Assert.False(descriptor.UseTNSNames);
            Assert.Equal(new[] { "dbhost", "1521", "ORCL", "scott", "tiger" }, new[] { descriptor.Host, descriptor.Port, descriptor.ServiceName, descriptor.UserName, descriptor.Password });
            Assert.True(alias.UseTNSNames);
            Assert.True(alias.WindowsAuthentication);
            Assert.Null(alias.UserName);
        }
    }
}
