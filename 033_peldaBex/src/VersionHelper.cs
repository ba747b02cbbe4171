/*
 * VersionHelper loads every row of the versions table into dbVersion objects, newest first. It
 * opens a MySQLHelper, logs any exception under "VersionHelper", and disconnects in finally.
 * dbVersion holds one row, with its date in a DateTimeContainer and its version parts and author
 * in StringContainers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace peldaBex
{
    public class VersionHelper
    {
        #region Private Members

        xLogger logger = xLogger.Instance;

        #endregion

        public List<dbVersion> readLatestVersion()
        {
            MySQLHelper dbSQL = new MySQLHelper();
            List<dbVersion> dbV = null;
            try
            {
                dbSQL = new MySQLHelper();
                DataTable dt = new DataTable();
                // Sorting by date and then id, both descending, puts the latest version first;
                // rows with the same ver_dt go to the higher ver_id.
                string query = string.Format("Select * from versions Order By ver_dt DESC, ver_id DESC");
                dt = dbSQL.dtQuery(query);
                // The list exists only once the query has returned. A failing query yields null,
                // while a failure during conversion yields the rows added so far.
                dbV = new List<dbVersion>();
                foreach (DataRow dr in dt.Rows)
                {
                    dbVersion mdbv = new dbVersion();
                    mdbv.ver_dt.Set(dr["ver_dt"]);
                    mdbv.ver_who.Set(dr["ver_who"]);
                    mdbv.ver_major.Set(dr["ver_major"]);
                    mdbv.ver_minor.Set(dr["ver_minor"]);
                    mdbv.ver_build.Set(dr["ver_build"]);
                    mdbv.ver_revision.Set(dr["ver_revision"]);
                    dbV.Add(mdbv);
                }

                

            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VersionHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return dbV;
        
        }
    }

    public class dbVersion
    {
        /// <summary>
        /// ver_type is never filled from the row here.
        /// </summary>
        public int ver_type;
        public DateTimeContainer ver_dt = new DateTimeContainer();
        public StringContainer ver_who = new StringContainer();
        public StringContainer ver_major = new StringContainer();
        public StringContainer ver_minor = new StringContainer();
        public StringContainer ver_build = new StringContainer();
        public StringContainer ver_revision = new StringContainer();
    }
}
