/*
 * Holds string names for the paramsys settings table and the code that reads and writes it. The
 * constant classes supply type and key strings used as row values. ParamSysHelper loads rows
 * either as ParamSys objects or as key-to-value dictionaries, optionally filtered by type. Writes
 * go through InsertOrUpdateParamSys, which acts on each object's Status, or through
 * updateOrInsertParamSys, which matches rows by key and type. Each database method opens its own
 * connection, disconnects in finally, and logs errors under "ParamSys" instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// Values for the paramsys `type` column, passed to readParamSys(type_). hasPainManagement and
    /// hasDrugScreen use xLab and drugScreen both as the type and as the key within it.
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
        public const string sample_header = "sample_header";
        public const string screen_prescribed = "screen_prescribed";
        public const string sample_prescribed = "sample_prescribed";
        public const string screen_specimenValidity = "screen_specimenValidity";
        public const string fax = "fax_cover";
        public const string faxValidation = "fax_validation";
        public const string logger = "logger";
        public const string screen_type = "screen_type";
        public const string cum_params = "cum_params";
        public const string sample_cum_params = "sample_cum_params";
        public const string lookup_params = "lookup_params";
        public const string que_params = "que_params";
        public const string xlReport_params = "xlReport_params";
        public const string Web_Portal = "web_portal";
        public const string Range_Params = "range_params";
        public const string xEmrConnect = "xEmrConnect";
    }
    public class eReportType
    {
        public const string legacySample = "legacy_sample";
        public const string legacyScreen = "legacy_screen";
        public const string xl_Sample = "xl_sample";
        public const string xl_Screen = "xl_screen";
        public const string pm_Sample = "pm_sample";
        public const string pm_Screen = "pm_screen";
        public const string pm_Screencon = "pm_screencon";
        public const string pm_Summary = "pm_summary";
        public const string ds_Sample = "ds_sample";
        public const string ds_Screen = "ds_screen";
        public const string ds_Screencon = "ds_screencon";
        public const string pm_Millennium = "pm_Millennium";
        public const string fax_Cover = "fax_cover";
        public const string fax_Validation = "fax_Validation";
        public const string pm_Cum5 = "pm_cum5";
        public const string pm_Cum7 = "pm_cum7";
        public const string Cum5 = "patient_cum5";
        public const string Cum7 = "patient_cum7";
        public const string crfax_Cover = "crfax_cover";
        public const string crManagement = "crManagement";
        public const string crSample = "cr_Sample";
        public const string crPm = "cr_pm";
        public const string crSampleTrend = "crSampleTrend";
        public const string crPmTrend = "crPmTrend";
    }
    public class kRanges
    {
        public const string critical_low = "critical_low";
        public const string low = "low";
        public const string high = "high";
        public const string critical_high = "critical_high";
    }

    public class eXlReportParams
    {
        public const string usePracticeName = "use_practiceName";
        public const string usePracticeAddr = "use_practiceAddr";
        public const string useCopyTo = "use_copyto";
        public const string testFontSize = "test_font_size";
        public const string resultFontSize = "result_font_size";
        public const string commentFontSize = "comment_font_size";
        public const string patientInfoFontSize = "patient_font_size";
        public const string requesterInfoFontSize = "requester_font_size";
        public const string sampleIntoFontSize = "sample_font_size";
        public const string practiceInfoFontSize = "practice_font_size";
        public const string patientInfoFont = "patient_font";
        public const string requesterInfoFont = "requester_font";
        public const string sampleInfoFont = "sample_font";
        public const string testFont = "test_font";
        public const string resultFont = "result_font";
        public const string commentFont = "comment_font";
        public const string practiceInfoFont = "practice_font";
        public const string hf1Font = "hf1_font";
        public const string hf2Font = "hf2_font";
        public const string hf3Font = "hf3_font";
        public const string hf1FontSize = "hf1_fontsize";
        public const string hf2FontSize = "hf2_fontsize";
        public const string hf3FontSize = "hf3_fontsize";
    }
    public class eCumParams
    {
        public const string inconsistentOnly = "inconsistentOnly";
        public const string includeScreens = "includeScreens";
        public const string includeSV = "includeSV";
    }
    public class eLooupParms
    {
        public const string locationby = "locationby";
        public const string physicianby = "physicianby";
    }
    public class eQueParams
    {
        public const string fax_action = "fax_action";
        public const string fax_count = "fax_count";
        public const string dsq_action = "dsq_action";
        public const string dsq_count = "dsq_count";
    }

    /// <summary>
    /// These are static fields rather than const, unlike the other key classes, so they are read at
    /// run time and can't be used where a compile-time constant is required, such as a case label.
    /// </summary>
    public class emrConnectKeys
    {
        public emrConnectKeys()
        {
        }

        public static string Is_Enabled = "is_enabled";

        public static string Has_Orders = "has_orders";

        public static string Order_Automatch = "order_automatch";

        public static string Order_Match_Criteria = "order_match_criteria";

        public static string Auto_Accept_Type = "auto_accept_type";
    }

    /// <summary>
    /// One paramsys row. Status decides what InsertOrUpdateParamSys does with it, and idx stays
    /// null until the row has been read from or inserted into the database.
    /// </summary>
    public class ParamSys
    {
        public int? idx { get; set; } = null;
        public string type { get; set; } = string.Empty;
        public string key { get; set; } = string.Empty;
        public string value { get; set; } = string.Empty;
        public string report { get; set; } = string.Empty;
        public string description { get; set; } = string.Empty;
        /// <summary>
        /// Status has no initializer and holds default(eStatus) until set. ReadAllParamSys sets it
        /// to Existing, and InsertOrUpdateParamSys sets it to Existing after a write.
        /// </summary>
        public eStatus Status { get; set; }
    }
    public class ParamSysHelper
    {
        private xLogger logger = xLogger.Instance;
        /// <summary>
        /// ReadAllParamSys appends to this list without clearing it, so a second call on the same
        /// instance adds every row again. The list returned is this same object.
        /// </summary>
        public List<ParamSys> ParamSysList = new List<ParamSys>();

        public List<ParamSys> ReadAllParamSys()
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                DataTable dt = dbSQL.dtQuery("Select * From paramsys");
                foreach (DataRow dr in dt.Rows)
                {
                    this.ParamSysList.Add(new ParamSys()
                    {
                        idx = dr.ToInt("idx", true),
                        type = dr.ToDbString("type"),
                        key = dr.ToDbString("key"),
                        value = dr.ToDbString("value"),
                        report = dr.ToDbString("report"),
                        description = dr.ToDbString("description"),
                        Status = eStatus.Existing,
                    });
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ParamSys", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return this.ParamSysList;
        }

        /// <summary>
        /// Loads key/value pairs from all types into one dictionary, so keys are not qualified by
        /// their type.
        /// </summary>
        public xParamDictionary readParamSys()
        {
            xParamDictionary param_ = new xParamDictionary();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                DataTable dt = dbSQL.dtQuery("Select * From paramsys");
                foreach (DataRow row in dt.Rows)
                {
                    param_.Add(row["key"].ToString(), row["value"].ToString());
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ParamSys", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return param_;
        }
        /// <summary>
        /// Same load restricted to one type through a bound parameter. An unmatched type or a
        /// failed query gives an empty dictionary.
        /// </summary>
        public xParamDictionary readParamSys(string type_)
        {
            xParamDictionary param_ = new xParamDictionary();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Type", type_);
                DataTable dt = dbSQL.dtQuery("Select * From paramsys Where `type`=@Type");
                foreach (DataRow row in dt.Rows)
                {
                    param_.Add(row["key"].ToString(), row["value"].ToString());
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ParamSys", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return param_;
        }

        /// <summary>
        /// Looks up the report file name of the report_type row with this key and joins it to the
        /// report cache folder. If the lookup throws, report_ stays empty and Path.Combine returns
        /// just the folder.
        /// </summary>
        public string readParamReport(string key_)
        {
            string report_ = string.Empty;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Key", key_);
                report_ = dbSQL.getScalarString("Select `report` From paramsys Where `key`=@Key And `type`='report_type'");
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ParamSys", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return Path.Combine(this.reportPath, report_);
        }

        /// <summary>
        /// Writes each object according to its Status. New inserts and stores InsertQuery's return
        /// in idx, Dirty updates the row with that idx, and other statuses are skipped. Status
        /// becomes Existing after each statement without checking its result. An exception ends the
        /// loop, and earlier items keep their new state.
        /// </summary>
        public void InsertOrUpdateParamSys(List<ParamSys> list_)
        {
            MySQLHelper dbSQL = null;
            try
            {
                string sQuery;
                dbSQL = new MySQLHelper();
                foreach (ParamSys param_ in list_)
                {
                    switch (param_.Status)
                    {
                        case eStatus.New:
                            sQuery = SetQuery(param_, dbSQL, "INSERT INTO paramsys ", true);
                            int nRtn = dbSQL.InsertQuery(sQuery);
                            param_.idx = nRtn;
                            param_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            sQuery = SetQuery(param_, dbSQL, "UPDATE paramsys", false);
                            dbSQL.NonQuery(sQuery);
                            param_.Status = eStatus.Existing;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ParamSys", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
        }

        /// <summary>
        /// Syncs a dictionary into one type. For each key, a Count(*) of rows with that key and
        /// type chooses an insert when it is zero and an update otherwise. Inserted rows get only
        /// key, value and type, and the update changes value on every matching row.
        /// </summary>
        public void updateOrInsertParamSys(xParamDictionary dict, string type_)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                foreach (var d in dict)
                {
                    // The command is reused for both the count and the write, so parameters are
                    // cleared for each entry.
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Key", d.Key);
                    dbSQL.command.Parameters.AddWithValue("@Value", d.Value);
                    dbSQL.command.Parameters.AddWithValue("@Type", type_);
                    if (dbSQL.getScalarInt("Select Count(*) From paramsys where `key` = @Key And `type` = @Type") == 0)
                    {
                        dbSQL.InsertQuery("Insert Into paramsys set `key` = @Key, `value` = @Value, `type` = @Type");
                    }
                    else
                    {
                        dbSQL.NonQuery("Update paramsys set `value` = @Value Where `key` = @Key And `type`=@Type");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "ParamSys", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
        }

        /// <summary>
        /// Changes only the in-memory dictionary and writes nothing to the database. bool becomes
        /// "true" or "false" and string is stored as is. int and decimal go through ToString, which
        /// follows the current culture for decimal, so 1.5 may become "1,5".
        /// </summary>
        public void addOrUpdateParamSys(xParamDictionary param, string key, object value)
        {
            if (!param.ContainsKey(key))
            {
                param.Add(key, "");
            }
            // GetType compares exact types, so a null value throws here. A long or double matches
            // no branch and leaves the entry at "" when new, or unchanged when it already existed.
            if (value.GetType() == typeof(bool))
            {
                param[key] = ((bool)value) ? "true" : "false";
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
                param[key] = ((decimal)value).ToString();
            }
        }

        /// <summary>
        /// Reads the Pain_Management type, then checks the key of the same name with ParamBool,
        /// passing "false" as its second argument. An empty result returns false without calling
        /// ParamBool.
        /// </summary>
        public bool hasPainManagement()
        {
            xParamDictionary param_ = readParamSys(eParamSysTypes.xLab);
            if (param_.Count == 0)
                return false;
            if (param_.ParamBool(eParamSysTypes.xLab, "false"))
                return true;
            return false;
        }

        /// <summary>
        /// Same check as hasPainManagement, for the Drug_Screen type and key.
        /// </summary>
        public bool hasDrugScreen()
        {
            xParamDictionary param_ = readParamSys(eParamSysTypes.drugScreen);
            if (param_.Count == 0)
                return false;
            if (param_.ParamBool(eParamSysTypes.drugScreen, "false"))
                return true;
            return false;
        }

        private string SetQuery(ParamSys param_, MySQLHelper dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set `type` = @Type";
            sQuery += ", `key` = @Key";
            sQuery += ", `value` = @Value";
            sQuery += ", `report` = @Report";
            sQuery += ", `description` = @Description";
            if (!fNew)
                sQuery += " WHERE idx = @IDX";

            // Removes the previous list item's parameters before this item's are added, so no
            // earlier value is left on the command.
            clearParameters(dbSQL);

            dbSQL.command.Parameters.AddWithValue("@Type", param_.type);
            dbSQL.command.Parameters.AddWithValue("@Key", param_.key);
            dbSQL.command.Parameters.AddWithValue("@Value", param_.value);
            dbSQL.command.Parameters.AddWithValue("@Report", param_.report);
            dbSQL.command.Parameters.AddWithValue("@Description", param_.description);
            dbSQL.command.Parameters.AddWithValue("@IDX", param_.idx);
            return sQuery;
        }

        private void clearParameters(MySQLHelper dbSQL)
        {
            // Count is captured before the loop because each RemoveAt(0) shrinks it, and removing
            // index 0 that many times empties the collection.
            int iCount = dbSQL.command.Parameters.Count;
            for (int i = 0; i < iCount; i++)
                dbSQL.command.Parameters.RemoveAt(0);
        }

        /// <summary>
        /// Field initializers run at construction wherever they appear, so readParamReport can rely
        /// on this path. It sits under the machine-wide CommonApplicationData folder, not a
        /// per-user one.
        /// </summary>
        private string reportPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\TorsaLor\\ReportCache";

    }
}
