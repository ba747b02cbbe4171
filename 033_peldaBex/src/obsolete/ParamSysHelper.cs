/*
 * Reads and writes key/value settings stored in a paramsys table that groups rows by a type
 * column, and builds report file paths under the common application data folder. The constant
 * classes hold names that serve as those type groups and keys. readParamSys loads rows into a
 * parameter dictionary, and updateOrInsertParamSys writes a dictionary back one key at a time. The
 * has checks each read one flag from a single type group.
 */
using System.IO;

using xEngine.Framework;
using xLab.Common;
using xLab.Enums;
using System;
using System.Data;
using System.Windows.Forms;
using MySqlClient;

namespace peldaBex.obsolete
{
    /// <summary>
    /// String constants used as paramsys type values; ReportType's value is the same type string
    /// that readParamReport filters on.
    /// </summary>
    public class eParamSysTypes
    {
        public const string ReportOrder = "report_order";
        public const string ReportType = "report_type";
        public const string xLab = "Pain_Management";
        public const string drugScreen = "Drug_Screen";
        public const string headerfooter = "header_footer";
        public const string pm_header = "pm_header";
        public const string pm_prescribed = "pm_prescribed";
        public const string pm_consistent = "pm_consistent";
        public const string pm_notconsistent = "pm_notconsistent";
        public const string pm_present = "pm_present";
        public const string pm_notreported = "pm_notreported";
        public const string pm_specimenvalidity = "pm_specimenvalidity";
        public const string screen_header = "screen_header";
        public const string screen_prescribed = "screen_prescribed";
        public const string screen_specimenValidity = "screen_specimenValidity";
        public const string fax = "fax_cover";
        public const string faxValidation = "fax_validation";
        public const string logger = "logger";
        public const string screen_type = "screen_type";
        public const string cum_params = "cum_params";
        public const string lookup_params = "lookup_params";
        public const string que_params = "que_params";
    }//eParamSysTypes

    public class eCumParams
    {
        public const string inconsistentOnly = "inconsistentOnly";
        public const string includeScreens = "includeScreens";
        public const string includeSV = "includeSV";
    }//eCumParams

    public class eLooupParms
    {
        public const string locationby = "locationby";
        public const string physicianby = "physicianby";
    }//eLooupParms

    public class eQueParams
    {
        public const string fax_action = "fax_action";
        public const string fax_count = "fax_count";
        public const string dsq_action = "dsq_action";
        public const string dsq_count = "dsq_count";
    }//eQueParms

    public class ParamSysHelper
    {
        xLogger logger = xLogger.Instance;
        /// <summary>
        /// Only the relative part; the constructor prefixes it with the CommonApplicationData
        /// folder, and the leading backslash joins the two.
        /// </summary>
        string reportPath = "\\TorsaLor\\ReportCache";

        public ParamSysHelper()
        {
            // CommonApplicationData resolves to the machine-wide folder shared by all users.
            var localData = Environment.SpecialFolder.CommonApplicationData;

            reportPath = Environment.GetFolderPath(localData) + reportPath;
        }

        /// <summary>
        /// Returns a key/value pair parameter dictionary from the Paramsys mysql table.
        /// </summary>
        /// <returns></returns>
        public xParamDictionary readParamSys()
        {
            using (MySqlClientProxy dbSQL = new MySqlClientProxy())
            {
                xParamDictionary dict = new xParamDictionary();
                // Rows of all types are loaded together, so a key stored under two types reaches
                // Add twice.
                DataTable dt = dbSQL.DtQuery("Select * From paramsys");
                foreach (DataRow row in dt.Rows)
                {
                    // Values go through ToString, so a database null becomes an empty string.
                    dict.Add(row["key"].ToString(), row["value"].ToString());
                }
                return dict;
            }
        }

        /// <summary>
        /// Returns the parameters for the given type from a Paramsys mysql table.
        /// </summary>
        /// <param name="type_">Type to filter by.</param>
        /// <returns></returns>
        public xParamDictionary readParamSys(string type_)
        {
            using (MySqlClientProxy dbSQL = new MySqlClientProxy())
            {
                xParamDictionary dict = new xParamDictionary();
                dbSQL.AddWithValue("@Type", type_, eStringAfiOptions.Sql);
                DataTable dt = dbSQL.DtQuery("Select * From paramsys Where `type`=@Type");
                foreach (DataRow row in dt.Rows)
                {
                    dict.Add(row["key"].ToString(), row["value"].ToString());
                }
                return dict;
            }
        }//readParamSys

        /// <summary>
        /// Looks up the report file name for one key among the report_type rows and returns it as a
        /// full path in the cache folder.
        /// </summary>
        public string readParamReport(string key_)
        {
            using (MySqlClientProxy dbSQL = new MySqlClientProxy())
            {
                dbSQL.AddWithValue("@Key", key_, eStringAfiOptions.Sql);
                string reportName = dbSQL.GetScalarString("Select `report` From paramsys Where `key`=@Key And `type`='report_type'");
                // Path.Combine joins the stored name to the cache folder; a stored name that is
                // already an absolute path replaces the folder part.
                return Path.Combine(reportPath, reportName);
            }
        }//readParamReport

        /// <summary>
        /// Saves the parameters in the given dictionary to a Mysql Paramsys table using a "Key" for the value.
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="type_"></param>
        public void updateOrInsertParamSys(xParamDictionary dict, string type_)
        {
            using (MySqlClientProxy dbSQL = new MySqlClientProxy())
            {
                foreach (var param in dict)
                {
                    // Each key first runs a count query under the given type: zero rows means
                    // insert, and any other count means update.
                    dbSQL.AddWithValue("@Key", param.Key, eStringAfiOptions.Sql);
                    dbSQL.AddWithValue("@Type", type_, eStringAfiOptions.Sql);
                    if (dbSQL.GetScalarInt("Select Count(*) From paramsys where `key` = @Key And `type` = @Type") == 0)
                    {
                        dbSQL.AddWithValue("@Key", param.Key, eStringAfiOptions.Sql);
                        dbSQL.AddWithValue("@Value", param.Value, eStringAfiOptions.Sql);
                        dbSQL.AddWithValue("@Type", type_, eStringAfiOptions.Sql);
                        // The SQL text stays fixed and keys and values travel only as named
                        // parameters.
                        dbSQL.Insert("Insert Into paramsys set `key` = @Key, `value` = @Value, `type` = @Type");
                    }
                    else
                    {
                        dbSQL.AddWithValue("@Key", param.Key, eStringAfiOptions.Sql);
                        dbSQL.AddWithValue("@Value", param.Value, eStringAfiOptions.Sql);
                        dbSQL.AddWithValue("@Type", type_, eStringAfiOptions.Sql);
                        dbSQL.Update("Update paramsys set `value` = @Value Where `key` = @Key And `type`=@Type");
                    }
                }
            }
        }//updateorInsertSys(dict)

        /// <summary>
        /// Add or update the parameter dictionary with the key and values where you don't know the value type.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void addOrUpdateParamSys(xParamDictionary param, string key, object value)
        {
            // A missing key is added with an empty value first, so a value of an unsupported type
            // leaves the key present but empty.
            if (!param.ContainsKey(key))
            {
                param.Add(key, string.Empty);
            }

            // The type checks are exact: a bool becomes lowercase true or false, and a string, int
            // or decimal is stored as text. Any other type, such as a double, leaves the value
            // unchanged, and a null value throws on GetType.
            if (value.GetType() == typeof(bool))
            {
                param[key] = ((bool)value == true) ? "true" : "false";
            }
            else if (value.GetType() == typeof(string))
            {
                param[key] = (string)value;
            }
            else if (value.GetType() == typeof(int))
            {
                param[key] = ((int)value).ToString();
            }
            else if (value.GetType() == typeof(decimal))
            {
                // Formats with the current culture, so 1.5 may be written as 1,5.
                param[key] = ((decimal)value).ToString();
            }
        }//addorupdate

        /// <summary>
        /// Tests if has pain management entries in the Paramsys table.
        /// </summary>
        /// <returns></returns>
        public bool hasPainManagement()
        {
            // eParamSysTypes.xLab is the string Pain_Management, so the group and the key share
            // that name; an empty group returns false before ParamBool is called, and ParamBool
            // gets "false" as its default.
            xParamDictionary param = readParamSys(eParamSysTypes.xLab);
            if (param.Count == 0)
            {
                return false;
            }
            if (param.ParamBool("Pain_Management", "false"))
            {
                return true;
            }
            return false;
        }//hasPainManagement

        /// <summary>
        /// Tests if has new drug screen entries in the Paramsys table.
        /// </summary>
        /// <returns></returns>
        public bool hasDrugScreen()
        {
            // Same pattern as hasPainManagement, using Drug_Screen as both the group and the key.
            xParamDictionary param = readParamSys(eParamSysTypes.drugScreen);
            if (param.Count == 0)
            {
                return false;
            }
            if (param.ParamBool("Drug_Screen", "false"))
            {
                return true;
            }
            return false;
        }
    }//ParamSysHelper
}
