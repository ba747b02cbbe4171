/*
 * Exercises the xMySql wrapper on a test database: a plain command, a parameterised insert,
 * queries, and how failures are reported.
 */
using System;
using Enterprise.Tests;
using MySql.Data.MySqlClient;
using MySql19;
using Xunit;

namespace Tools.Tests
{
    public class MySql19Tests
    {
        [Fact]
        public void RunsCommandsAndQueriesAndReportsErrors()
        {
            using (var tdb = new TestDb("t007"))
            {
                var db = new xMySql(tdb.Connection);
                Assert.True(db.NonQuery("create table versions(ver varchar(10))"));
                db.command.Parameters.Add(new MySqlParameter("@Ver", "2.0"));
                Assert.True(db.NonQuery("insert into versions values(@Ver)"));
                // Clears the parameters added to the shared command so the next query does not
                // carry @Ver.
                xMySql.clearParameters(db);
                Assert.Equal("2.0", db.dtQuery("select * from versions").Rows[0]["ver"]);

                // A failing query returns an empty table instead of throwing, and the error shows
                // up in dbError and dbstrError.
                Assert.Equal(0, db.dtQuery("select * from nosuch").Rows.Count);
                Assert.True(db.dbError);
                Assert.Contains("doesn't exist", db.dbstrError);
                db.Disconnect();
            }
        }

        [Fact]
        public void BadPasswordThrows()
        {
            // A login failure in the constructor surfaces as a plain Exception carrying the
            // server's message.
            var e = Assert.Throws<Exception>(() => new xMySql(TestDb.ServerConnection.Replace("password=lis", "password=wrong")));
            Assert.Contains("Access denied", e.Message);
        }
    }
}
