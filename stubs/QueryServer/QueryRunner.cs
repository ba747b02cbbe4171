// Query-server stand-in (see Program.cs): runs the requests of every client on one shared MariaDB
// connection, one request at a time, so that a transaction a client spreads over several requests
// (START TRANSACTION ... COMMIT, sent on different pooled sockets) stays on one connection.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using MySql.Data.MySqlClient;
using xEngine.Connector.ClientSocket;
using xEngine.Framework;

namespace QueryServer
{
    public class QueryRunner
    {
        private readonly string m_connectionString;
        private readonly object m_sync = new object();
        private MySqlConnection m_cn;

        public QueryRunner(string connectionString_)
        {
            m_connectionString = connectionString_;
        }

        /// <summary>
        /// Answers the requests of one client socket until it closes.
        /// </summary>
        public void Serve(TcpClient client_)
        {
            xWireParseState ps = new xWireParseState();
            byte[] buffer = new byte[65536];
            try
            {
                using (client_)
                using (NetworkStream stream = client_.GetStream())
                {
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ps.AppendData(buffer, n);
                        while (ps.TryParseHeader())
                        {
                            xwmQueryServerRequest request = xWireMessageBase.Deserialize(ps) as xwmQueryServerRequest;
                            if (request == null)
                                continue;
                            byte[] answer = Execute(request).Serialize();
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("QueryServer: client dropped: " + ex.Message);
            }
        }

        public xwmQueryServerResponse Execute(xwmQueryServerRequest request_)
        {
            xwmQueryServerResponse response = new xwmQueryServerResponse
            {
                QueryType = request_.QueryType,
                RefMessageUid = request_.MessageUid,
                SendingEntityUidType = request_.RecipientEntityUidType,
                SendingEntityUid = request_.RecipientEntityUid,
                RecipientEntityUidType = request_.SendingEntityUidType,
                RecipientEntityUid = request_.SendingEntityUid
            };
            try
            {
                object result;
                lock (m_sync)
                {
                    result = Run(request_);
                }
                response.ErrorCode = kvErrorCode.Success;
                response.BinaryBlob = Serialize(result);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("QueryServer: " + request_.QueryType + " failed: " + ex.Message);
                response.ErrorCode = ex is MySqlException ? kvErrorCode.DatabaseError : kvErrorCode.ServerError;
                response.Params["ErrorMessage"] = ex.Message;
                response.BinaryBlob = Serialize(ex.Message);
            }
            return response;
        }

        private object Run(xwmQueryServerRequest request_)
        {
            MySqlConnection cn = Connection();
            switch (request_.QueryType)
            {
                case kvQueryType.DataReader:
                    {
                        DataTable dt = new DataTable();
                        using (MySqlCommand cmd = Command(cn, request_.QueryString, request_))
                        using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                        {
                            adapter.Fill(dt);
                        }
                        return dt;
                    }
                case kvQueryType.NonQuery:
                    using (MySqlCommand cmd = Command(cn, request_.QueryString, request_))
                    {
                        return cmd.ExecuteNonQuery();
                    }
                case kvQueryType.Insert:
                    using (MySqlCommand cmd = Command(cn, request_.QueryString, request_))
                    {
                        cmd.ExecuteNonQuery();
                        return (int)cmd.LastInsertedId;
                    }
                case kvQueryType.ScalarInt:
                    using (MySqlCommand cmd = Command(cn, request_.QueryString, request_))
                    {
                        object value = cmd.ExecuteScalar();
                        return value == null || value is DBNull ? -1 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    }
                case kvQueryType.ScalarString:
                    using (MySqlCommand cmd = Command(cn, request_.QueryString, request_))
                    {
                        object value = cmd.ExecuteScalar();
                        return value == null || value is DBNull ? String.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                case kvQueryType.UpdateLock:
                    return CheckOut(cn, request_);
                case kvQueryType.ReleaseLock:
                    using (MySqlCommand cmd = new MySqlCommand("DELETE FROM locking WHERE lockid = @lockid", cn))
                    {
                        cmd.Parameters.AddWithValue("@lockid", request_.LockRecNo);
                        cmd.ExecuteNonQuery();
                        return new DataTable("locking");
                    }
            }
            throw new InvalidOperationException("Unknown query type " + request_.QueryType);
        }

        /// <summary>
        /// Checks a record out in table locking: an existing lock of the same type and key answers
        /// (lockedby = holder, lockidx = its lockid); else a new row is inserted from the request's
        /// "Set ..." text and the answer is (lockedby = -1, lockidx = the new lockid). The key is
        /// LockRecNo when it is 0 or more, else LockRecId.
        /// </summary>
        private DataTable CheckOut(MySqlConnection cn_, xwmQueryServerRequest request_)
        {
            DataTable result = new DataTable("locking");
            result.Columns.Add("lockedby", typeof(int));
            result.Columns.Add("lockidx", typeof(int));

            new MySqlCommand("LOCK TABLES locking WRITE", cn_).ExecuteNonQuery();
            try
            {
                string where = request_.LockRecNo >= 0 ? "lockrecno = @lockkey" : "lockrecid = @lockkey";
                using (MySqlCommand cmd = new MySqlCommand("SELECT lockid, lockedby FROM locking WHERE lockrectype = @lockrectype AND " + where, cn_))
                {
                    cmd.Parameters.AddWithValue("@lockrectype", request_.Params.ParamString("@LockRecType", null));
                    cmd.Parameters.AddWithValue("@lockkey", request_.LockRecNo >= 0 ? (object)request_.LockRecNo : request_.LockRecId);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result.Rows.Add(Convert.ToInt32(reader["lockedby"]), Convert.ToInt32(reader["lockid"]));
                            return result;
                        }
                    }
                }
                using (MySqlCommand cmd = Command(cn_, "INSERT INTO locking " + request_.QueryString, request_))
                {
                    cmd.ExecuteNonQuery();
                    result.Rows.Add(-1, (int)cmd.LastInsertedId);
                }
                return result;
            }
            finally
            {
                new MySqlCommand("UNLOCK TABLES", cn_).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The request's SQL with its parameters bound: a value that is null, or empty with a
        /// "&lt;name&gt;_null" marker of "true", is NULL; the markers themselves are not bound. When
        /// Data_Blob is true, @DataBlob is the request's BinaryBlob.
        /// </summary>
        private static MySqlCommand Command(MySqlConnection cn_, string sql_, xwmQueryServerRequest request_)
        {
            MySqlCommand cmd = new MySqlCommand(sql_, cn_);
            bool blob = false;
            foreach (var param in request_.Params)
            {
                string name = param.Key;
                if (name.EndsWith("_null", StringComparison.OrdinalIgnoreCase) && request_.Params.ContainsKey(name.Substring(0, name.Length - 5)))
                    continue;
                if (name.TrimStart('@').Equals("Data_Blob", StringComparison.OrdinalIgnoreCase))
                {
                    blob = IsTrue(param.Value);
                    continue;
                }
                object value = param.Value;
                if (param.Value == null || (param.Value == String.Empty && IsTrue(request_.Params.ParamString(name + "_null", null))))
                    value = DBNull.Value;
                cmd.Parameters.AddWithValue(name, value);
            }
            if (blob)
                cmd.Parameters.Add("@DataBlob", MySqlDbType.LongBlob).Value = request_.BinaryBlob;
            return cmd;
        }

        private static bool IsTrue(string value_)
        {
            string text = (value_ ?? String.Empty).Trim().Trim('\'', '"');
            return text.Equals("true", StringComparison.OrdinalIgnoreCase) || text == "1";
        }

        private MySqlConnection Connection()
        {
            if (m_cn == null || m_cn.State != ConnectionState.Open)
            {
                if (m_cn != null)
                    m_cn.Dispose();
                m_cn = new MySqlConnection(m_connectionString);
                m_cn.Open();
            }
            return m_cn;
        }

        private static byte[] Serialize(object value_)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, value_);
                return ms.ToArray();
            }
        }
    }
}
