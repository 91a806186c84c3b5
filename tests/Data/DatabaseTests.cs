/*
 * Checks the data layer against a live PostgreSQL server: inserting and merging rows, resolving
 * key collisions, and exporting a result table. Each test recreates a scratch table with
 * CreateTable, uses it through one connection from Connect, and drops it at the end. The theory
 * runs the same steps once for each kind of connection.
 */
using System;
using System.Data;
using System.IO;
using DalteNex.Data;
using Xunit;

namespace DalteNex.Tests.Data
{
    // Runs against the PostgreSQL that .ci/setup-database.sh starts: database daltenex_test,
    // DSN DalteNexTest, drivers "DalteNex Server"/"DalteNex", role reporter.
    public class DatabaseTests
    {
        static DatabaseConnection Connect(bool dsn)
        {
            // Both kinds of connection reach the same server, which is why the theory gives each
            // case its own table.
            return dsn ? new DatabaseConnection(new OdbcProvider("DSN=DalteNexTest"))
                : PostgresProvider.GetCodeReportsStandardConnection(false, "daltenex_test");
        }

        static void CreateTable(DatabaseConnection db, string table)
        {
            // The drop's failure is ignored, so the first run, with no table yet, still works, and
            // a table left by an earlier failed run is replaced.
            try { db.DropTable(table); } catch { }
            db.CreateTables("CREATE TABLE " + table + " (id int PRIMARY KEY, name varchar(40), at datetime)");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InsertsMergesAndReadsBack(bool dsn)
        {
            var table = dsn ? "data_test_dsn" : "data_test_std";
            var at = new DateTime(2009, 4, 2, 10, 30, 0, DateTimeKind.Utc);
            using (var db = Connect(dsn))
            {
                Assert.True(db.IsPostgres);
                CreateTable(db, table);

                using (var rows = db.GetTableUpdater(table))
                {
                    // A backslash path and a single quote check that values are stored unchanged.
                    rows.CreateRow(new object[] { 1, "C:\\src\\a.cs", at }, false);
                    rows.CreateRow(new object[] { 2, "it's", at }, false);
                    // With false and Flush, the rows are plain inserts.
                    rows.Flush();
                }
                using (var rows = db.GetTableUpdater(table))
                {
                    // With true and Merge, id 2 is updated and id 3 inserted. When the same key
                    // appears twice in one batch, the test expects the first row ("new") to be
                    // kept.
                    rows.CreateRow(new object[] { 2, "changed", at }, true);
                    rows.CreateRow(new object[] { 3, "new", at }, true);
                    rows.CreateRow(new object[] { 3, "same key again", at }, true);
                    rows.Merge();
                }

                var read = db.ExecuteDataSet("SELECT id, name, at FROM " + table + " ORDER BY id", 0).Tables[0];
                // Three rows: id 1 from the first batch, id 2 changed, and id 3 added.
                Assert.Equal(3, read.Rows.Count);
                Assert.Equal("C:\\src\\a.cs", read.Rows[0]["name"]);
                Assert.Equal("changed", read.Rows[1]["name"]);
                Assert.Equal("new", read.Rows[2]["name"]);
                // The datetime must come back equal to the UTC value written.
                Assert.Equal(at, (DateTime) read.Rows[2]["at"]);
                Assert.Equal(3, db.GetNumRows(table));
                db.DropTable(table);
            }
        }

        [Fact]
        public void FixKeyCollisionMovesToTheNextFreeKeyUnlessTheRowMatches()
        {
            using (var db = Connect(false))
            {
                CreateTable(db, "data_test_keys");
                db.ExecuteStatement("INSERT INTO data_test_keys VALUES (5, 'a', null); INSERT INTO data_test_keys VALUES (6, 'b', null)");
                // Rows match when their name column (index 1) is equal.
                DatabaseConnection.RowsMatchDelegate sameName = (existing, proposed) => existing[1].Equals(proposed[1]);

                // Key 5 already holds name "a", the same as the proposed row, so key 5 is kept.
                Assert.Equal(5, db.FixKeyCollision(5, "data_test_keys", "id", new object[] { 5, "a" }, sameName));
                // Name "c" differs from the row at key 5, and key 6 is also taken, so the next
                // free key is 7.
                Assert.Equal(7, db.FixKeyCollision(5, "data_test_keys", "id", new object[] { 5, "c" }, sameName));
                db.DropTable("data_test_keys");
            }
        }

        [Fact]
        public void ExportersWriteAResultTableInEachFormat()
        {
            DataTable result;
            using (var db = Connect(false))
                result = db.ExecuteDataSet("SELECT 1 AS id, 'a,\"b\"' AS name", 0).Tables[0];

            // The exporter names are expected in this order.
            Assert.Equal(new[] { "CSV (Comma Separated Value)", "XML (Data)", "XML (Schema)" }, DataExport.DataExporterNames);
            // One temp file is reused; each export overwrites it before it is read back.
            var path = Path.GetTempFileName();
            try
            {
                DataExport.GetExporterByName("CSV (Comma Separated Value)").Export(path, result);
                // The field is quoted because it contains a comma, and each inner quote is
                // doubled: a,"b" becomes "a,""b""".
                Assert.Equal(new[] { "id,name", "1,\"a,\"\"b\"\"\"" }, File.ReadAllLines(path));

                DataExport.GetExporterByName("XML (Data)").Export(path, result);
                var data = new DataSet();
                data.ReadXml(path);
                Assert.Equal("a,\"b\"", data.Tables[0].Rows[0]["name"]);

                DataExport.GetExporterByName("XML (Schema)").Export(path, result);
                var schema = new DataSet();
                schema.ReadXmlSchema(path);
                Assert.Equal(new[] { "id", "name" }, new[] { schema.Tables[0].Columns[0].ColumnName, schema.Tables[0].Columns[1].ColumnName });
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
