/*
 * The class is both a reflabtests row (id, labid, testid, testcode) and the helper that reads and
 * writes such rows. Read(int) returns every row for a lab, Read(RefLabTests) finds one row by id,
 * and InsertOrUpdate uses that lookup to choose between insert and update. Each method opens its
 * own MySQLHelper, disconnects it in finally, and logs exceptions instead of rethrowing, so
 * callers see an empty list or null on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace peldaBex
{
    public class RefLabTests
    {
        xLogger logger = xLogger.Instance;
        public int id;
        public int labid;
        public int testid;
        public string testcode;

        /// <summary>
        /// GetClass can throw partway through the rows, and the list then holds the rows converted
        /// before the failure.
        /// </summary>
        public List<RefLabTests> Read(int labid_)
        {
            List<RefLabTests> rltList = new List<RefLabTests>();

            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                string sqlcommand = "Select * from reflabtests Where labid = @LabId;";

                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@LabId", labid_);
                DataTable dataTable = dbSQL.dtQuery(sqlcommand);

                foreach (DataRow row in dataTable.Rows)
                {
                    rltList.Add(GetClass(row));
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "HostHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return rltList;
        }

        public RefLabTests Read(RefLabTests rl_)
        {
            // Stays null for zero matches, more than one match or an exception. InsertOrUpdate
            // treats all of these alike.
            RefLabTests rlt = null;

            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                // This filters on the record's id, and a match is accepted only
                // when exactly one row comes back.
                string sqlcommand = "Select * from reflabtests Where id = @Id;";

                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Id", rl_.id);
                DataTable dataTable = dbSQL.dtQuery(sqlcommand);

                if (dataTable.Rows.Count == 1)
                {
                    rlt = GetClass(dataTable.Rows[0]);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "HostHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return rlt;
        }

        /// <summary>
        /// The (int) casts are unboxing casts, so a DBNull or non-Int32 column throws
        /// InvalidCastException. testcode uses ToString, which turns DBNull into an empty string.
        /// </summary>
        RefLabTests GetClass(DataRow row_)
        {
            RefLabTests rlt = new RefLabTests();

            rlt.id = (int)row_["id"];
            rlt.labid = (int)row_["labid"];
            rlt.testid = (int)row_["testid"];
            rlt.testcode = row_["testcode"].ToString();

            return rlt;
        }

        /// <summary>
        /// The lookup runs on its own connection while dbSQL is open. A null lookup, including one
        /// caused by a read error, leads to an insert whose returned key is written into itm.id;
        /// otherwise the row with itm.id is updated. Nothing is returned, so failures show only in
        /// the log.
        /// </summary>
        public void InsertOrUpdate(RefLabTests itm)
        {
            MySQLHelper dbSQL = null;
            string sqlcommand = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                if (Read(itm) == null)
                {
                    sqlcommand = "Insert Into reflabtests Set labid=@LabId,testid=@TestId,testcode=@TestCode";
                    SetParameters(dbSQL, itm);
                    itm.id = dbSQL.InsertQuery(sqlcommand);
                }
                else
                {
                    sqlcommand = "Update reflabtests Set labid=@LabId,testid=@TestId,testcode=@TestCode Where id=@IDX";
                    SetParameters(dbSQL, itm);
                    dbSQL.NonQuery(sqlcommand);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "HostHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }

        private void SetParameters(MySQLHelper dbSQL, RefLabTests itm)
        {
            MySQLHelper.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@LabId", itm.labid);
            dbSQL.command.Parameters.AddWithValue("@TestId", itm.testid);
            dbSQL.command.Parameters.AddWithValue("@TestCode", itm.testcode);
            dbSQL.command.Parameters.AddWithValue("@IDX", itm.id);
        }

    }


}
