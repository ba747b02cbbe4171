/*
 * Tests MySqlClientProxy calls that go through the fixture's query server to MariaDB. They cover
 * building parameters, insert ids, scalar defaults on no row, blobs, error messages, record
 * check-out locks and a transaction spread over several requests. They also cover QueryClient
 * rejecting a response blob of another type, a socket request failing when no answer comes, and
 * TestMySqlConnection on an open port and on a closed one. Each test opens its own proxy in a
 * using block. The CheckOut helper builds the lock's SET clause and sends it with the record
 * number or id through one call.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Enterprise.Tests;
using MySqlClient;
using xEngine.Framework;
using xEngine.Connector.ClientSocket;
using Xunit;

namespace QueryPath.Tests
{
    /// <summary>
    /// MySqlClientProxy against the query-server stand-in and MariaDB, and TestMySqlConnection.
    /// </summary>
    public class QueryPathTests : IClassFixture<QueryServerFixture>
    {
        private readonly QueryServerFixture m_fx;

        public QueryPathTests(QueryServerFixture fx_)
        {
            m_fx = fx_;
        }

        /// <summary>
        /// Explicit values, so an enum parameter can be checked as its number: amount 12.5 plus
        /// Kind.B gives 19.5 below.
        /// </summary>
        enum Kind { A = 3, B = 7 }

        [Fact]
        public void InsertUpdateAndDtQueryRoundTripValues()
        {
            using (var dbSQL = new MySqlClientProxy())
            {
                // SetAndAdd registers each value and returns its placeholder; the quotes test
                // escaping and the null must arrive as NULL.
                string q = "INSERT INTO notes SET txt = " + dbSQL.SetAndAdd("@txt", "it's \"x\"", dbSQL)
                    + ", n = " + dbSQL.SetAndAdd("@n", null, dbSQL) + ", d = " + dbSQL.SetAndAdd("@d", new DateTime(2024, 5, 6, 7, 8, 9), dbSQL)
                    + ", amt = " + dbSQL.SetAndAdd("@amt", 12.5m, dbSQL) + ", flag = " + dbSQL.SetAndAdd("@flag", true, dbSQL);
                // Insert returns the new row's id.
                int id = dbSQL.Insert(q);
                Assert.True(id > 0);
                // Sending the same query with the same parameters gives the next id, so the
                // parameters stay set after a call.
                Assert.Equal(id + 1, dbSQL.Insert(q));

                // The insert parameters are dropped before the update sets its own.
                dbSQL.ClearParameters();
                dbSQL.AddWithValue("@kind", Kind.B);
                dbSQL.AddWithValue("@id", id);
                Assert.True(dbSQL.Update("UPDATE notes SET amt = amt + @kind WHERE id = @id"));

                // @id is still set from the update, so the query reads the row just changed.
                DataTable dt = dbSQL.DtQuery("SELECT * FROM notes WHERE id = @id");
                DataRow row = dt.Rows[0];
                Assert.Equal("it's \"x\"", row["txt"]);
                Assert.Equal(DBNull.Value, row["n"]);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), row["d"]);
                Assert.Equal(19.5m, row["amt"]);
                Assert.Equal(true, row["flag"]);
            }
        }

        [Fact]
        public void ScalarsGiveTheValueOrMinusOneAndEmptyOnNoRow()
        {
            using (var dbSQL = new MySqlClientProxy())
            {
                Assert.Equal(42, dbSQL.GetScalarInt("SELECT 42"));
                Assert.Equal("a b", dbSQL.GetScalarString("SELECT 'a b'"));
                // No row gives -1 for an int scalar and "" for a string one.
                Assert.Equal(-1, dbSQL.GetScalarInt("SELECT id FROM notes WHERE id < 0"));
                Assert.Equal("", dbSQL.GetScalarString("SELECT txt FROM notes WHERE id < 0"));
            }
        }

        [Fact]
        public void BlobParameterArrivesIntact()
        {
            // A fixed seed gives the same 200000 bytes on every run.
            var blob = new byte[200000];
            new Random(3).NextBytes(blob);
            using (var dbSQL = new MySqlClientProxy())
            {
                // The bytes travel on the request itself, not as a parameter value.
                dbSQL.ClientRequest.BinaryBlob = blob;
                // The Data_Blob parameter goes in unquoted, while the query refers to @DataBlob.
                dbSQL.AddWithValue("Data_Blob", "true", eStringAfiOptions.OmitQuotes);
                int id = dbSQL.Insert("INSERT INTO notes SET txt = 'blob' ,data = @DataBlob");
                // The stored column is read directly from the database and compared byte for byte.
                Assert.Equal(blob, (byte[])m_fx.Db.Scalar("SELECT data FROM notes WHERE id = " + id));
            }
        }

        [Fact]
        public void ServerErrorsThrowAndTheProxyGoesOn()
        {
            using (var dbSQL = new MySqlClientProxy())
            {
                // Each call's failure is raised as an Exception whose message starts with the
                // call's name and includes the server's text.
                var ex = Assert.Throws<Exception>(() => dbSQL.DtQuery("SELECT nope FROM notes"));
                Assert.StartsWith("QueryDt Error: ", ex.Message);
                Assert.Contains("nope", ex.Message);
                ex = Assert.Throws<Exception>(() => dbSQL.Insert("INSERT INTO missing SET a = 1"));
                Assert.StartsWith("Insert Error: ", ex.Message);
                // After two failures the same proxy still answers.
                Assert.Equal(5, dbSQL.GetScalarInt("SELECT 5"));
            }
        }

        [Fact]
        public void ResponseHoldingAnotherTypeIsNotDeserialized()
        {
            var ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, new Hashtable { { "a", 1 } });
            // The response claims a successful data-reader query, but its blob holds a Hashtable.
            var response = new xwmQueryServerResponse { QueryType = kvQueryType.DataReader, ErrorCode = kvErrorCode.Success, BinaryBlob = ms.ToArray() };
            // handleMessage is private, so it is called through reflection.
            MethodInfo handleMessage = typeof(QueryClient).GetMethod("handleMessage", BindingFlags.Instance | BindingFlags.NonPublic);
            // Invoke wraps the method's exception in TargetInvocationException; the
            // SerializationException underneath is the refusal.
            var ex = Assert.Throws<TargetInvocationException>(() => handleMessage.Invoke(new QueryClient(), new object[] { response }));
            Assert.IsType<SerializationException>(ex.InnerException);
        }

        [Fact]
        public void RequestThatIsNeverAnsweredFailsInsteadOfWaitingForever()
        {
            // A server that accepts the connection but never answers.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // One connection try, with limits of one second, so connecting does not slow the
                // test.
                var socket = new PooledSocket().Connect(new xParamDictionary
                {
                    { "host_name", "127.0.0.1" }, { "port_number", ((IPEndPoint)listener.LocalEndpoint).Port.ToString() },
                    { "connect_try_count", "1" }, { "connect_try_wait", "1000" }, { "connect_timeout", "1000" }, { "dns_timeout", "1000" }
                });
                // Sent on another task so the test can bound how long it waits.
                Task send = Task.Run(() => socket.SendRequest(new xwmQueryServerRequest { QueryType = kvQueryType.ScalarInt, QueryString = "SELECT 5" }));
                // The send must fail within 90 seconds; Wait wraps its exception in
                // AggregateException.
                var ex = Assert.Throws<AggregateException>(() => send.Wait(90000));
                Assert.Contains("No response", ex.InnerException.Message);
            }
            finally
            {
                // Stopped in finally so the port is freed even when an assertion fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// The calls of LockingModel.recordLock and releaseLock.
        /// </summary>
        private static DataTable CheckOut(int recNo_, string recId_, int user_)
        {
            // A negative recNo_ stores lockrecno as NULL, so the lock is keyed by recId_ alone.
            using (var dbSQL = new MySqlClientProxy())
            {
                string q = " Set Lockrectype = " + dbSQL.SetAndAdd("@LockRecType", Kind.A, dbSQL)
                    + " ,lockrecno = " + dbSQL.SetAndAdd("@RecNo", recNo_ < 0 ? (int?)null : recNo_, dbSQL)
                    + " ,lockrecid = " + dbSQL.SetAndAdd("@LockRecId", recId_, dbSQL)
                    + " ,lockedby = " + dbSQL.SetAndAdd("@LockedBy", user_, dbSQL)
                    + " ,lockdt = " + dbSQL.SetAndAdd("@LockDT", DateTime.Now, dbSQL)
                    + " ,lockguid = " + dbSQL.SetAndAdd("@GUID", Guid.NewGuid().ToString(), dbSQL);
                // Returns the lock row: lockedby is -1 when this caller was granted the lock,
                // otherwise the user already holding it.
                return dbSQL.CheckOut(recNo_, recId_, q);
            }
        }

        [Fact]
        public void CheckOutGrantsALockOnceUntilItIsReleased()
        {
            // User 1 is granted record 11, shown by -1.
            DataTable first = CheckOut(11, null, 1);
            Assert.Equal(-1, first.Rows[0]["lockedby"]);
            int lockid = (int)first.Rows[0]["lockidx"];

            // User 2 is refused: the row names user 1 and the same lockidx.
            DataTable second = CheckOut(11, null, 2);
            Assert.Equal(1, second.Rows[0]["lockedby"]);
            Assert.Equal(lockid, second.Rows[0]["lockidx"]);
            // The string id "11" is locked apart from record number 11, so user 2 gets it, and
            // user 3 then sees user 2.
            Assert.Equal(-1, CheckOut(-1, "11", 2).Rows[0]["lockedby"]);
            Assert.Equal(2, CheckOut(-1, "11", 3).Rows[0]["lockedby"]);

            // Releasing by lockidx frees record 11 for the next caller.
            using (var dbSQL = new MySqlClientProxy())
                dbSQL.ReleaseLock(lockid);
            Assert.Equal(-1, CheckOut(11, null, 2).Rows[0]["lockedby"]);
        }

        [Fact]
        public void TransactionSpreadOverRequestsStaysOnOneConnection()
        {
            // Counter 1 starts at 100.
            m_fx.Db.Exec("INSERT INTO autonum VALUES (1, 100)");
            using (var dbSQL = new MySqlClientProxy())
            {
                // The transaction is opened and the row locked in one request.
                DataTable dt = dbSQL.DtQuery("START TRANSACTION; SELECT an_next FROM autonum WHERE an_type = 1 FOR UPDATE");
                dbSQL.AddWithValue("@next", (int)dt.Rows[0]["an_next"] + 1);
                Assert.True(dbSQL.Update("UPDATE autonum SET an_next = @next WHERE an_type = 1"));
                // Another connection still sees 100, so the update is held in the open
                // transaction.
                Assert.Equal(100, Convert.ToInt32(m_fx.Db.Scalar("SELECT an_next FROM autonum WHERE an_type = 1")));
                // The COMMIT must run on the connection that opened the transaction, or the update
                // would not be kept.
                Assert.True(dbSQL.NonQuery("COMMIT"));
            }
            // After the commit, other connections see 101.
            Assert.Equal(101, Convert.ToInt32(m_fx.Db.Scalar("SELECT an_next FROM autonum WHERE an_type = 1")));
        }

        private static TestMySqlConnection.TestMySqlConnection TestConnection(int port_, out bool ok_)
        {
            var test = new TestMySqlConnection.TestMySqlConnection();
            // Two connection tries, each with limits of one second.
            ok_ = test.TestConnection(new xParamDictionary
            {
                { "host_name", "127.0.0.1" }, { "port_number", port_.ToString() }, { "connect_try_count", "2" },
                { "connect_try_wait", "1000" }, { "connect_timeout", "1000" }, { "dns_timeout", "1000" }
            });
            return test;
        }

        [Fact]
        public void TestMySqlConnectionReachesTheRunningServer()
        {
            bool ok;
            TestConnection(m_fx.Port, out ok);
            Assert.True(ok);
        }

        [Fact]
        public void TestMySqlConnectionReportsAClosedPort()
        {
            bool ok = true;
            TestMySqlConnection.TestMySqlConnection test = null;
            // TestConnection waits without a limit: a refused connect must end its wait.
            Assert.True(Task.Run(() => test = TestConnection(TestUtil.FreePort(), out ok)).Wait(5000));
            Assert.False(ok);
            // The failure leaves a message in the response.
            Assert.NotEqual("", test.m_response.message);
        }
    }
}
