/*
 * Exercises DBMLIC's query helpers against a fresh temporary SQLite file for each test. The
 * constructor points the static DBMLIC.conlic at that file, and Dispose releases the connection
 * and deletes the file. conlic is static state that other test classes also replace, so these
 * tests depend on parallel runs being disabled.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace ImageConverter.Tests
{
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which SQLite opens as a new, empty database.
        /// </summary>
        readonly string file = Path.GetTempFileName();

        public DatabaseTests()
        {
            DBMLIC.conlic = new SQLiteConnection("data source=" + file);
        }

        public void Dispose()
        {
            DBMLIC.conlic.Dispose();
            File.Delete(file);
        }

        [Fact]
        public void ExecuteMethod_changes_the_database_that_SelectMethod_reads_and_closes_the_connection()
        {
            DBMLIC.ExecuteMethod("create table t (id integer)");
            DBMLIC.ExecuteMethod("insert into t values (41)");

            // A successful ExecuteMethod leaves the connection closed; the failure case below
            // expects it to stay open.
            Assert.Equal(ConnectionState.Closed, DBMLIC.conlic.State);
            Assert.Equal(41L, DBMLIC.SelectMethod("select id from t").Rows[0][0]);
        }

        [Fact]
        public void ExecuteMethod_reports_a_failing_statement_and_leaves_the_connection_open()
        {
            var boxes = BoxTests.Answer("OK", () => DBMLIC.ExecuteMethod("insert into missing values (1)"));

            // The box text is "System Error :" followed by SQLite's own error message.
            Assert.Equal("Error: System Error :SQL logic error\nno such table: missing", Assert.Single(boxes));
            Assert.Equal(ConnectionState.Open, DBMLIC.conlic.State);
        }

        [Theory]
        [InlineData("select * from History1", "Error: DB002 Activation Problem")]
        [InlineData("select * from missing", "Error: DB002 SQL logic error\nno such table: missing")]
        public void SelectMethod_reports_a_failing_query_and_returns_an_empty_table(string query, string box)
        {
            DataTable table = null;

            var boxes = BoxTests.Answer("OK", () => table = DBMLIC.SelectMethod(query));

            Assert.Equal(box, Assert.Single(boxes));
            Assert.Equal(0, table.Rows.Count);
        }

        [Fact]
        public void GetLastID_gives_the_highest_value_plus_one_and_1_for_an_empty_table()
        {
            DBMLIC.ExecuteMethod("create table t (id integer)");
            // With no rows the result is 1.
            Assert.Equal(1, DBMLIC.GetLastID("t", "id"));

            DBMLIC.ExecuteMethod("insert into t values (7), (41), (3)");
            // The maximum is 41 whatever the insert order, so 41 + 1 = 42.
            Assert.Equal(42, DBMLIC.GetLastID("t", "id"));
        }
    }
}
