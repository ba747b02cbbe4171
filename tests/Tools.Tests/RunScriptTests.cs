/*
 * Runs a SQL file through RunSqlScript against a test database, checking the rows it creates, the
 * states its callback reports, and that a failed login ends aborted.
 */
using System.Collections.Generic;
using System.IO;
using Enterprise.Tests;
using xEngine.Framework;
using Xunit;

namespace Tools.Tests
{
    public class RunScriptTests
    {
        static xParamDictionary Params(TestDb tdb_, string password_)
        {
            // All connection settings are passed as strings, the port included.
            return new xParamDictionary { { "url", TestDb.Host }, { "database", tdb_.Name }, { "port", "3306" }, { "user", TestDb.User }, { "password", password_ + ";SslMode=Disabled" } };
        }

        [Fact]
        public void RunsEveryStatementOfTheScript()
        {
            using (var tdb = new TestDb("t015"))
            {
                string sql = Path.Combine(TestUtil.NewTempDir(), "s.sql");
                // The four lines hold three statements: the second insert spans two lines, and the
                // spaces after the first insert's semicolon do not make an extra statement.
                File.WriteAllText(sql, "create table t(a int);\ninsert into t values(1);  \ninsert into t\n values(2);\n");
                var calls = new List<string>();

                bool ok = new RunMySqlScript.RunSqlScript().ExecuteMySqlScript(sql, Params(tdb, TestDb.Password), (s, m, total, done) => calls.Add(s + " " + total + " " + done));

                Assert.True(ok);
                Assert.Equal(2L, tdb.Scalar("select count(*) from t"));
                // started reports a total of 3 before any statement runs, each statement adds a
                // running call with the count done, and the run ends with changed 0 0.
                Assert.Equal(new[] { "started 3 0", "running 3 1", "running 3 2", "running 3 3", "changed 0 0" }, calls);
            }
        }

        [Fact]
        public void BadPasswordAborts()
        {
            using (var tdb = new TestDb("t015"))
            {
                string sql = Path.Combine(TestUtil.NewTempDir(), "s.sql");
                File.WriteAllText(sql, "create table t(a int);\n");
                var states = new List<AsyncTypes.State>();
                Assert.False(new RunMySqlScript.RunSqlScript().ExecuteMySqlScript(sql, Params(tdb, "wrong"), (s, m, t, d) => states.Add(s)));
                // Only the last state is checked: whatever came before, the run must end aborted.
                Assert.Equal(AsyncTypes.State.aborted, states[states.Count - 1]);
            }
        }
    }
}
