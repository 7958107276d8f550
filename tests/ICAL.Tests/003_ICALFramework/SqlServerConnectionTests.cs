/*
 * Exercises the SQL Server connection that DatabaseConnectionFactory returns for an SQLOLEDB
 * connection string, with a new temporary folder as Data Source and a Vendor table created first.
 * The tests check positional @0/@1 parameters, typed reads, scalar results, and transactions that
 * either commit or roll back. They also check that a provider the factory does not know is refused
 * with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICAL.Framework.Database;
using Xunit;

namespace ICAL.Tests.Framework
{
    public class SqlServerConnectionTests
    {
        private static IDatabaseConnection Connect()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            var factory = new DatabaseConnectionFactory();
            // Each call takes a fresh temporary folder, so no two tests share a Vendor table or
            // its rows.
            IDatabaseConnection db = factory.GetDatabaseConnection("Provider=SQLOLEDB;Data Source=" + folder + ";Initial Catalog=test.db;User Id=sa;Password=x");
            db.ExecuteNonQueryConnection("CREATE TABLE Vendor (ID INT, Name NVARCHAR(50), Created DATETIME)", null);
            return db;
        }

        private static List<string> Names(IDatabaseConnection db)
        {
            var names = new List<string>();
            // Reads at most ten names in ID order; the reader is disposed before the list is
            // returned.
            using (var reader = db.ExecuteQueryConnection("SELECT TOP 10 Name FROM Vendor ORDER BY ID", null))
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(0));
                }
            }
            return names;
        }

        [Fact]
        public void InsertsWithParametersAndReadsBackTypedValues()
        {
            using (var db = (DatabaseConnection)Connect())
            {
                // Parameters bind by position, with @0 taking the list's first item and @1 its
                // second; the return value is the count of affected rows, 1 here.
                Assert.Equal(1, db.ExecuteNonQueryConnection("INSERT INTO Vendor VALUES (@0, @1, GETDATE())", new List<object> { 7, "ACME" }));
                // Null list items are stored as SQL NULL; the scalar query at the end reads this
                // Name back as DBNull.Value, not as null.
                db.ExecuteNonQueryConnection("INSERT INTO Vendor VALUES (@0, @1, @2)", new List<object> { 8, null, null });

                using (var reader = db.ExecuteQueryConnection("SELECT * FROM Vendor WHERE ID = @0", new List<object> { 7 }))
                {
                    Assert.True(reader.Read());
                    Assert.Equal(7, reader["ID"]);
                    Assert.Equal("ACME", reader["Name"]);
                    Assert.IsType<DateTime>(reader["Created"]);
                }
                // Convert.ToInt64 keeps the check independent of the integer type in which
                // COUNT(*) is returned.
                Assert.Equal(2L, Convert.ToInt64(db.ExecuteScalarFunction("SELECT COUNT(*) FROM Vendor", null)));
                Assert.Equal(DBNull.Value, db.ExecuteScalarFunction("SELECT Name FROM Vendor WHERE ID = @0", new List<object> { 8 }));
            }
        }

        [Fact]
        public void TransactionCommitsOrRollsBack()
        {
            using (var db = Connect())
            {
                Assert.True(db.BeginTrans());
                // Inside a transaction the insert goes through ExecuteNonQueryTransConnection, the
                // variant used between BeginTrans and CommitTrans or RollbackTrans.
                db.ExecuteNonQueryTransConnection("INSERT INTO Vendor (ID, Name) VALUES (@0, @1)", new List<object> { 1, "Kept" });
                db.CommitTrans();

                Assert.True(db.BeginTrans());
                db.ExecuteNonQueryTransConnection("INSERT INTO Vendor (ID, Name) VALUES (@0, @1)", new List<object> { 2, "Dropped" });
                db.RollbackTrans();

                // Only the committed row is left; the insert of ID 2 was undone by the rollback.
                Assert.Equal(new List<string> { "Kept" }, Names(db));
            }
        }

        [Fact]
        public void UnknownProviderIsRefused()
        {
            Assert.Throws<NotSupportedException>(() => new DatabaseConnectionFactory().GetDatabaseConnection("Provider=DB2;Data Source=x"));
        }
    }
}
