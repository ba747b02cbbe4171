/*
 * Reads and updates rows of the defaults table through MySQLHelper, mapping each row onto a
 * DEFAULTS object that has one value container per column. Both readers run a query, copy every
 * row through setDefault and close the connection in finally. Errors are logged, and whatever rows
 * were already added are returned. writeDefault takes the UPDATE text from setupDefaultsQuery and
 * binds values with setupDefaultsParameters, whose parameter names must match those placeholders.
 */
using System.Windows.Forms;

namespace peldaBex
{
    public class defaultHelper
    {
        xLogger logger = xLogger.Instance;
        /// <summary>
        /// Returns the rows of one group that have a def_name. The group is escaped before being
        /// placed in the quoted literal, and an empty list comes back when nothing matches or the
        /// query fails.
        /// </summary>
        public ABList<DEFAULTS> readDefaultsAll(string group)
        {
            ABList<DEFAULTS> value = new ABList<DEFAULTS>();
            System.Data.DataTable dt = new System.Data.DataTable();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = string.Format("Select * From defaults Where def_group='{0}' AND def_name IS NOT NULL ", MySql.Data.MySqlClient.MySqlHelper.EscapeString(group));
                dt = dbSQL.dtQuery(query);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    DEFAULTS def = new DEFAULTS();
                    setDefault(dr, def);
                    value.Add(def);
                }
            }
            catch (System.Exception ex)
            { logger.logEvnt(xLogger.ErrorType.Database, "DefaultsHelper", ex.Message.ToString()); }
            finally { if (dbSQL != null) dbSQL.Disconnect(); }
            return value;
        }//readDefaultsAll

        /// <summary>
        /// Runs the query text as given. Its result must contain every column setDefault reads;
        /// otherwise the indexer throws and the list is returned as filled so far.
        /// </summary>
        public System.Collections.Generic.List<DEFAULTS> readDefaults(string query)
        {
            System.Collections.Generic.List<DEFAULTS> value = new System.Collections.Generic.List<DEFAULTS>();
            System.Data.DataTable dt = new System.Data.DataTable();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(query);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    DEFAULTS def = new DEFAULTS();
                    setDefault(dr, def);
                    value.Add(def);
                }
            }
            catch (System.Exception ex)
            { logger.logEvnt(xLogger.ErrorType.Database, "DefaultsHelper", ex.Message.ToString()); }
            finally { if (dbSQL != null) dbSQL.Disconnect(); }
            return value;
        }//readDefaults

        /// <summary>
        /// Updates the row with the same def_id. def_field, def_group, def_type, def_name and
        /// def_ptype are not written. Returns false when NonQuery reports failure or an exception
        /// is logged.
        /// </summary>
        public bool writeDefault(DEFAULTS thisDefault)
        {
            MySQLHelper dbSQL = null;
            bool value = true;
            string query = string.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                query = "Update defaults ";
                query = setupDefaultsQuery(query);
                // Parameters are bound to the helper's command before NonQuery runs the text, so
                // this call must come after the helper is created and before NonQuery.
                setupDefaultsParameters(thisDefault, dbSQL);

                if (!dbSQL.NonQuery(query))
                    value = false;
            }
            catch (System.Exception ex)
            {
                value = false;
                logger.logEvnt(xLogger.ErrorType.Database, "physicianHelper", ex.Message.ToString());
            }
            finally { if (dbSQL != null) dbSQL.Disconnect(); }
            return value;
        }//writeDefault
        private string setupDefaultsQuery(string query)
        {
            // Each step appends one assignment, giving "Update defaults  Set
            // def_errortext=@Errortext, ... def_dvalue=@Dvalue Where def_id=@ID".
            query = string.Format("{0} Set def_errortext=@Errortext,", query);
            query = string.Format("{0} def_labletext=@Labletext,", query);
            query = string.Format("{0} def_order=@Order,", query);
            query = string.Format("{0} def_required=@Required,", query);
            query = string.Format("{0} def_value=@Value,", query);
            query = string.Format("{0} def_visable=@Visable,", query);
            query = string.Format("{0} def_dvalue=@Dvalue", query);

            query = string.Format("{0} Where def_id=@ID", query);
            return query;
        }//setupDefaultsQuery
        /// <summary>
        /// Clears earlier parameters first so a reused command carries only this row's eight
        /// values; each name matches a placeholder in setupDefaultsQuery.
        /// </summary>
        private void setupDefaultsParameters(DEFAULTS thisDefault, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Errortext", thisDefault.def_errortext.Get());
            dbSQL.command.Parameters.AddWithValue("@Labletext", thisDefault.def_labeltext.Get());
            dbSQL.command.Parameters.AddWithValue("@Order", thisDefault.def_order.Get());
            dbSQL.command.Parameters.AddWithValue("@Required", thisDefault.def_required.Get());
            dbSQL.command.Parameters.AddWithValue("@Value", thisDefault.def_value.Get());
            dbSQL.command.Parameters.AddWithValue("@Visable", thisDefault.def_visable.Get());
            dbSQL.command.Parameters.AddWithValue("@Dvalue", thisDefault.def_dvalue.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", thisDefault.def_id.Get());

        }//setupDefaultsParameters
        /// <summary>
        /// The table column is spelled def_labletext while the field is def_labeltext; both
        /// spellings must stay in step with the database and the UPDATE text.
        /// </summary>
        private void setDefault(System.Data.DataRow dr, DEFAULTS thisDefault)
        {
            thisDefault.def_id.Set(dr["def_id"]);
            thisDefault.def_errortext.Set(dr["def_errortext"]);
            thisDefault.def_field.Set(dr["def_field"]);
            thisDefault.def_group.Set(dr["def_group"]);
            thisDefault.def_labeltext.Set(dr["def_labletext"]);
            thisDefault.def_order.Set(dr["def_order"]);
            thisDefault.def_required.Set(dr["def_required"]);
            thisDefault.def_type.Set(dr["def_type"]);
            thisDefault.def_value.Set(dr["def_value"]);
            thisDefault.def_visable.Set(dr["def_visable"]);
            thisDefault.def_name.Set(dr["def_name"]);
            thisDefault.def_ptype.Set(dr["def_ptype"]);
            thisDefault.def_dvalue.Set(dr["def_dvalue"]);

        }//setDefault
        private void clearParameters(MySQLHelper dbSQL)
        {
            // The count is read once and index 0 is removed that many times, since each removal
            // shifts the remaining parameters down.
            int paramNum = dbSQL.command.Parameters.Count;
            for (int k = 0; k < paramNum; k++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }//clearParameters
    }//classdefaultHelper
    /// <summary>
    /// One container per defaults column; setDefault fills all thirteen, while writeDefault sends
    /// back only the eight named in the UPDATE.
    /// </summary>
    public class DEFAULTS
    {
        public NullableInt32Container def_id = new NullableInt32Container();
        public StringContainer def_errortext = new StringContainer();
        public StringContainer def_field = new StringContainer();
        public StringContainer def_group = new StringContainer();
        public StringContainer def_labeltext = new StringContainer();
        public NullableInt32Container def_order = new NullableInt32Container();
        public BoolConverter def_required = new BoolConverter();
        public StringContainer def_type = new StringContainer();
        public StringContainer def_value = new StringContainer();
        public BoolConverter def_visable = new BoolConverter();
        public StringContainer def_name = new StringContainer();
        public StringContainer def_ptype = new StringContainer();
        public StringContainer def_dvalue = new StringContainer();
    }
}
