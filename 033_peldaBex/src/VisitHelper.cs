/*
 * VisitHelper reads the visittypestatic table into a list of VisitType objects, each holding an
 * id, a code and a description. The connection is always closed in finally, and errors are logged
 * under "VisitType".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace peldaBex
{
    public class VisitHelper
    {
        #region Private Members

        xLogger logger = xLogger.Instance;

        #endregion

        public List<VisitType> readVisitTypes()
        {
            List<VisitType> vtTypes = new List<VisitType>();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                DataTable dt = new DataTable();
                string query = string.Format("Select * from visittypestatic");
                dt = dbSQL.dtQuery(query);
                foreach (DataRow dr in dt.Rows)
                {
                    VisitType vt = new VisitType();
                    // The column vt_desc fills the field vt_descr. A DBNull value becomes an empty
                    // string through ToString.
                    vt.vt_code = dr["vt_code"].ToString();
                    vt.vt_descr = dr["vt_desc"].ToString();
                    // Convert.ToInt32 throws on DBNull; the exception is logged and the rows added
                    // before it are kept.
                    vt.vt_id = Convert.ToInt32(dr["vt_id"]);
                    vtTypes.Add(vt);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "VisitType", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            // Never null; on failure the list is empty or partial.
            return vtTypes;
        }
    }

    public class VisitType
    {
        public int vt_id;
        public string vt_code;
        public string vt_descr;
    }
}
