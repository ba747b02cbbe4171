/*
 * Works out reference-range flags and range text for lab results, and loads patients and samples
 * with their orders, results and cups from MySQL tables into in-memory objects. calcRefRange fills
 * the shared rflag, rlow, rhigh and rrString properties, and updateReferenceRanges and
 * resetSampleReferenceRange read those properties right after calling it, so the call and the
 * reads must stay together on the same instance. resetReferenceRanges picks samples by result time
 * and hands each one to resetSampleReferenceRange, which writes back only the results whose flag
 * or range changed. Every database method opens its own MySQLHelper, disconnects it in a finally
 * block, and logs any exception instead of throwing. On error the result is a default value such
 * as an empty string, -1, 0, null or an empty table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.IO.Ports;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
namespace peldaBex
{
    #region Patient Helper Class
    public partial class PatientHelper
    {
        /// <summary>
        /// Shared logger that every catch block below writes to, tagged with a short method label.
        /// </summary>
        private xLogger logger = xLogger.Instance;
        /// <summary>
        /// Supplies the SYSUseRefRng switch, which decides whether a critical flag reports the
        /// normal limits or the critical limits.
        /// </summary>
        private SysParms sysparms = SysParms.Instance;
        private GlobalData global = GlobalData.Instance;

        public PatientHelper()
        {


        }
        #region Referene Range Properties
        public string removestate { get; set; }                	//(r) For removal
        /// <summary>
        /// calcRefRange clears rflag, rlow, rhigh and rrString at its start and refills them, so
        /// each call overwrites the previous result and callers must read them before the next
        /// call.
        /// </summary>
        public string rflag { get; set; }           			//(r) 0=no flag, 1=critical flag, 2=abnormal flag, 3=delta flag
        public string rlow { get; set; }               			//(r) Low range 
        public string rhigh { get; set; }               			//(r) High range   
        public string rrString { get; set; }               			//(r) The range string (do we reaaly need this anymore)
        
        public int numcontainers { get; set; }            		//(r) Number of containers for those instances where we don't have cups
        #endregion

        /// <summary>
        /// Leaves null as null and otherwise escapes the text with the connector's
        /// MySqlHelper.EscapeString, for values placed inside quoted literals in the queries below;
        /// numeric ids are formatted straight into the SQL without it.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        #region reference range methods
        /// <summary>
        /// Looks up a user's ucode by UID. A null id returns an empty string without opening a
        /// connection; if the query throws, the error is logged and the empty string is returned.
        /// </summary>
        public string returnTechCode(int? id)
        {
            string temp = string.Empty;
            if (id == null)
                return string.Empty;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                string query = string.Format("Select ucode From users Where UID={0}", id);
                temp = factory_connection.getScalarString(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-rtc", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;
        }
        /// <summary>
        /// Whole hours from oldest to newest. Convert.ToInt32 rounds the fractional hours to the
        /// nearest integer, with ties going to the even number: 30.5 hours gives 30 and 31.5 gives
        /// 32. An unset date (MinValue) on either side, or oldest after newest, gives 0.
        /// </summary>
        public int returnHourDiff(DateTime oldest, DateTime newest)
        {
            if ((newest == DateTime.MinValue) || (oldest == DateTime.MinValue))
                return 0;
            if (oldest > newest)
                return 0;
            return Convert.ToInt32((newest.Subtract(oldest)).TotalHours);
        }

        /// <summary>
        /// Chooses the reference band that fits the patient's age in hours, sex and race for result
        /// static id resid, then compares the value with that band's limits. The limits are checked
        /// in the order critical low, low, critical high, high, and the first hit sets the flag.
        /// Types N and C are numeric, A looks up a flag linked to an alpha code, and any other type
        /// leaves every output empty. If anything throws, the error is logged and the outputs keep
        /// whatever had been set up to that point.
        /// </summary>
        public void calcRefRange(DateTime dob, DateTime collected, string sex, int? race, int resid, string value, string rstype)
        {
            // Cleared first, so that an early return (an unparseable value or no matching band)
            // leaves no flag or range from an earlier call.
            rflag = string.Empty;
            rlow = string.Empty;
            rhigh = string.Empty;
            rrString = string.Empty;
            ParamSysHelper paramHelper = new ParamSysHelper();
            // Read once per call; its entries critical_low, low, critical_high and high name the
            // operator used for each limit check, with <= for the low checks and >= for the high
            // checks as defaults.
            xEngine.Framework.xParamDictionary rangeparams = paramHelper.readParamSys("range_params");

            // Age at collection in hours. It is 0 when either date is unset or the birth date is
            // after collection, and then only bands with a negative or NULL lower age limit pass
            // the query.
            int agediff = returnHourDiff(dob, collected);
            MySQLHelper factory_connection = null;
            TestHelper tHelper = new TestHelper();
            try
            {
                factory_connection = new MySQLHelper();
                decimal dvalue;
                switch (rstype)
                {
                    case "N":
                    case "C":
                        // A plain number is used as is. Otherwise one leading "<" or ">" is
                        // stripped, so "<0.5" is compared as 0.5, and an empty value, other text or
                        // an unparseable remainder ends with no flag and no range.
                        if (!decimal.TryParse(value, out dvalue))
                        {
                            // An empty string returns here, before Substring(0, 1) is reached.
                            // Returns inside the try still run the finally block and close the
                            // connection, but they skip the rrString code at the end, so rrString
                            // stays empty.
                            if (value.Length == 0)
                                return;
                            string odd = value.Substring(0, 1);
                            switch (odd)
                            {
                                case "<":
                                    string par = value.Substring(1);
                                    if (!decimal.TryParse(par, out dvalue))
                                        return;
                                    break;
                                case ">":
                                    string grr = value.Substring(1);
                                    if (!decimal.TryParse(grr, out dvalue))
                                        return;
                                    break;
                                default:
                                    return;
                            }
                        }
                        // so now we know how old the patient is, what the results value is
                        // we also know if we have a sex and race
                        // read all of the ranges for this result
                        string query = string.Format("SELECT rs_dp,x_refrng,refrng_agelow,refrng_agehigh,refrng_criticalhigh,refrng_criticallow,refrng_high,refrng_low,refrng_sex,refrng_species FROM xrsref LEFT JOIN refrngnum ON refrng_id=x_refrng LEFT JOIN resultstatic ON rs_id = {0} WHERE x_rs={0} AND (refrng_agelow < {1} OR refrng_agelow IS NULL)  and (refrng_sex='{2}' Or refrng_sex ='U' or refrng_sex='' )",
                            resid, agediff, EscapeSql(sex));
                        // At this point the query keeps the bands of this result whose lower age
                        // limit is below the age (or NULL) and whose sex is the patient's, 'U' or
                        // blank. With a race, bands for that species or with no species are also
                        // kept; without a race, only bands with no species are kept. The LEFT JOIN
                        // on resultstatic adds rs_dp to every row, and that value is passed to
                        // returnRefRange as an int.
                        if (race != null)
                            query = string.Format("{0} AND (refrng_species={1} Or refrng_species IS NULL)", query, race);
                        else
                            query = string.Format("{0} AND refrng_species IS NULL", query);
                        // Lowest lower age limit first, with NULLs sorted first by MySQL, so
                        // Rows[0] is the band used when only one row comes back.
                        query = string.Format("{0}  ORDER BY refrng_agelow", query);
                        DataTable dt = new DataTable();
                        dt = factory_connection.dtQuery(query);
                        // With no band there is no flag and no range, and rrString stays empty.
                        if (dt.Rows.Count == 0)
                            return;
                        DataRow row = dt.Rows[0];
                        // When several rows remain, rows for the patient's exact sex win. 'U' rows
                        // are used only if none match the exact sex, and blank-sex rows only if
                        // neither does.
                        if (dt.Rows.Count > 1)
                        {
                            // The filter reruns the sex preference in memory on the rows already
                            // fetched. The first step that finds any rows decides which rows are
                            // the candidates.
                            DataRow[] filter = dt.Select(string.Format("refrng_sex = '{0}'", sex));
                            if (filter.Length == 0)
                                filter = dt.Select("refrng_sex = 'U'");
                            if (filter.Length == 0)
                                filter = dt.Select("refrng_sex = ''");
                            // The upper age limit is checked only when more than one candidate
                            // remains; a single candidate is taken as it is, even if its
                            // refrng_agehigh is below the age.
                            if (filter.Length > 1)
                            {
                                bool good = false;
                                foreach (DataRow xrow in filter)
                                {
                                    // Column 3 is refrng_agehigh. The first band, by lower limit,
                                    // whose upper limit reaches the age is taken; a band with no
                                    // upper limit reaches any age. Example: age 8760 h with bands
                                    // 0-720 and 720-9000 picks the second.
                                    if (xrow.ItemArray[3] == DBNull.Value || Convert.ToInt32(xrow.ItemArray[3]) >= agediff)
                                    {
                                        row = xrow;
                                        good = true;
                                        break;
                                    }
                                }
                                // When no candidate's upper limit reaches the age, the first
                                // candidate is used if its species equals race, where a null
                                // species and a null race count as equal; otherwise the second
                                // candidate is used.
                                if (!good)
                                {
                                    if (filter[0]["refrng_species"] as int? == race)
                                        row = filter[0];
                                    else
                                        row = filter[1];
                                }
                            }
                            else
                                row = filter[0];
                        }

                        // Critical low is tested before low, so a value past both limits gets the
                        // critical flag. Example with the default operators, critical low 2 and
                        // low 3: the value 1.5 passes 1.5 <= 2 and gives CL, while 2.5 fails that
                        // test and then passes 2.5 <= 3, giving L.
                        if (!row["refrng_criticallow"].Equals(DBNull.Value) && RangeCompare(dvalue, row["refrng_criticallow"] as decimal?, rangeparams.ParamString("critical_low", "<=")))
                        {
                            this.rflag = tHelper.returnDispFlag4Code("CL");
                            // With SYSUseRefRng on, a critical result still reports the normal low
                            // and high limits; with it off, it reports the critical limits.
                            if (sysparms.getParms(sysparms.SYSUseRefRng).sys_bool.Get())
                            {
                                this.rlow = TestHelper.returnRefRange(row["refrng_low"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                                this.rhigh = TestHelper.returnRefRange(row["refrng_high"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                            }
                            else
                            {
                                this.rlow = TestHelper.returnRefRange(row["refrng_criticallow"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                                this.rhigh = TestHelper.returnRefRange(row["refrng_criticalhigh"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                            }
                        }
                        else if (!row["refrng_low"].Equals(DBNull.Value) && RangeCompare(dvalue, row["refrng_low"] as decimal?, rangeparams.ParamString("low", "<=")))
                        {
                            this.rflag = tHelper.returnDispFlag4Code("L");
                            this.rlow = TestHelper.returnRefRange(row["refrng_low"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                            this.rhigh = TestHelper.returnRefRange(row["refrng_high"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                        }
                        else if (!row["refrng_criticalhigh"].Equals(DBNull.Value) && RangeCompare(dvalue, row["refrng_criticalhigh"] as decimal?, rangeparams.ParamString("critical_high", ">=")))
                        {
                            this.rflag = tHelper.returnDispFlag4Code("CH");
                            if (sysparms.getParms(sysparms.SYSUseRefRng).sys_bool.Get())
                            {
                                this.rlow = TestHelper.returnRefRange(row["refrng_low"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                                this.rhigh = TestHelper.returnRefRange(row["refrng_high"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                            }
                            else
                            {
                                this.rlow = TestHelper.returnRefRange(row["refrng_criticallow"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                                this.rhigh = TestHelper.returnRefRange(row["refrng_criticalhigh"] as decimal?, Convert.ToInt32(row["rs_dp"]));

                            }
                        }
                        else if (!row["refrng_high"].Equals(DBNull.Value) && RangeCompare(dvalue, row["refrng_high"] as decimal?, rangeparams.ParamString("high", ">=")))
                        {
                            this.rflag = tHelper.returnDispFlag4Code("H");
                            this.rlow = TestHelper.returnRefRange(row["refrng_low"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                            this.rhigh = TestHelper.returnRefRange(row["refrng_high"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                        }
                        else
                        {
                            this.rlow = TestHelper.returnRefRange(row["refrng_low"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                            this.rhigh = TestHelper.returnRefRange(row["refrng_high"] as decimal?, Convert.ToInt32(row["rs_dp"]));
                        }


                        break;
                    // For alpha results the raw value is taken as an id, and text that does not
                    // parse leaves bval at 0. The flag is the rfs_code linked to that id and this
                    // result. No limits are set, so rrString stays empty.
                    case "A":
                        int bval = 0;
                        int.TryParse(value, out bval);
                        query = string.Format("Select rfs_code From xrsars Left Join flagstatic On rfs_id=x_flagid Where x_arsid={0} And x_rsid={1}", bval, resid);
                        this.rflag = factory_connection.getScalarString(query);

                        break;
                }
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-calcRefRange", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }

            // Builds the display text from whichever limits exist: only a high of 10 gives "< 10",
            // only a low of 2 gives "> 2", and both give "2 to 10". With neither, rrString stays
            // empty.
            if ((string.IsNullOrEmpty(rlow)) && (!string.IsNullOrEmpty(rhigh)))
            {
                this.rrString = "< " + rhigh;
                return;
            }
            if ((string.IsNullOrEmpty(rhigh)) && (!string.IsNullOrEmpty(rlow)))
            {
                this.rrString = "> " + rlow;
                return;
            }
            if ((!string.IsNullOrEmpty(rhigh)) && (!string.IsNullOrEmpty(rlow)))
            {
                this.rrString = rlow + " to " + rhigh;
                return;
            }

            return;
        }
        /// <summary>
        /// Applies the operator named in compairer_ to the value and the limit. A null limit always
        /// gives false, because the HasValue test fails whatever the value is, and an unrecognised
        /// operator string also gives false, so that check never fires.
        /// </summary>
        private bool RangeCompare(decimal dvalue_, decimal? toValue_, string compairer_)
        {
            switch (compairer_)
            {
                case "<":
                    return (dvalue_ < toValue_.GetValueOrDefault() && toValue_.HasValue);
                case "<=":
                    return (dvalue_ <= toValue_.GetValueOrDefault() && toValue_.HasValue);
                case ">":
                    return (dvalue_ > toValue_.GetValueOrDefault() && toValue_.HasValue);
                case ">=":
                    return (dvalue_ >= toValue_.GetValueOrDefault() && toValue_.HasValue);
                default:
                    return false;
            }
        }
        /// <summary>
        /// Recalculates the flag and range for each result of one sample, using the patient's birth
        /// date, sex and race. Only results whose stored flag or range differs are written back.
        /// When at least one result changed, the sample's status is V and reprint is set, the
        /// sample's soutlist rows are deleted.
        /// </summary>
        public void resetSampleReferenceRange(Sample sample, bool reprint)
        {
            MySQLHelper factory_connection = null;
            bool changed = false;
            try
            {
                factory_connection = new MySQLHelper();
                // The visit id is matched in the ON clause and the patient by the visit's mrn.
                // When no patient row comes back, the method returns without touching any result.
                string query = string.Format("Select pt_dob,pt_sex, pt_race From patient Left Join visit ON v_id = '{0}' Where pt_mrn = v_ptmrn", EscapeSql(Convert.ToString(sample.s_visit.Get())));
                DataTable dt = new DataTable();
                dt = factory_connection.dtQuery(query);
                if (dt.Rows.Count == 0)
                    return;
                DataRow dr = dt.Rows[0];
                query = string.Format("Select * from results where r_sid={0}", sample.s_id.Get());
                DataTable dts = new DataTable();
                dts = factory_connection.dtQuery(query);
                foreach (DataRow res in dts.Rows)
                {
                    DResult r = setDresultClass(res);
                    // Results with status C, D, O or U keep their stored flag and range; every
                    // other status is recalculated.
                    switch (r.r_status.Get())
                    {
                        case "C":
                        case "D":
                        case "O":
                        case "U":
                            // do nothing
                            break;
                        default:
                            // calculate the reference range values
                            TestHelper tHelper = new TestHelper();
                            DateTimeHandler DTHandler = new DateTimeHandler();


                            DateTime dob;
                            // A date that fails to parse leaves MinValue, which calcRefRange turns
                            // into an age of 0.
                            DateTime.TryParse(DTHandler.ReturnDatabaseDateTime(dr["pt_dob"].ToString()), out dob);
                            DateTime collected;
                            DateTime.TryParse(DTHandler.ReturnDatabaseDateTime(sample.s_dtcollected.Get().ToString()), out collected);
                            int agediff = returnHourDiff(dob, collected);

                            // Fills this.rflag, this.rlow, this.rhigh and this.rrString, which the
                            // comparison below reads at once.
                            this.calcRefRange(dob, collected, dr["pt_sex"].ToString(), dr["pt_race"] as int?, r.r_rsid.Get(), r.r_raw.Get(), tHelper.returnResultType((int)r.r_type));
                            // compare to existing values - are changed
                            string range = string.Empty;
                            // The range takes the form calcRefRange gives it ("2 to 10", "< 10",
                            // "> 2" or empty), and is written below in that same form, so results
                            // whose range is unchanged are not rewritten.
                            if ((this.rlow != string.Empty) || (this.rhigh != string.Empty))
                            {
                                range = this.rrString;
                            }

                            // Compared as strings with the stored values. Any difference marks the
                            // result Dirty and writes it through the connection already open in
                            // this method.
                            if ((r.r_refflag.Get() != this.rflag) || (r.r_range.Get() != range))
                            {
                                changed = true;
                                r.r_refflag.Set(this.rflag);
                                r.r_range.Set(range);
                                r.status = eStatus.Dirty;
                                this.writeDresult(r, factory_connection);
                            }
                            break;
                    }

                }
                // Runs once per sample, after all of its results have been handled.
                if ((changed) && ((sample.s_status.Get() == "V") & (reprint)))
                {
                    // remove all entries for this accession from the sout list
                    query = string.Format("Delete From soutlist where so_sid={0}", sample.s_id.Get());
                    factory_connection.NonQuery(query);
                }

                // Returning from inside the try still runs the finally block, which disconnects.
                return;
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-calcRefRange", eek.Message.ToString());
                return;
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }

        }
        /// <summary>
        /// Finds every sample with a result entered strictly after the given time and a status
        /// other than O, C, D or U, one row per sample through GROUP BY r_sid, and resets each one.
        /// The time is formatted as a MySQL datetime literal. resetSampleReferenceRange opens its
        /// own connection and catches its own errors, so a failure in one sample is logged there
        /// and the loop carries on.
        /// </summary>
        public void resetReferenceRanges(DateTime after, bool reprint)
        {
            DataTable dts = new DataTable();

            MySQLHelper factory_connection = null;
            try
            {
                string query = string.Format("SELECT r_sid, r_status, s_accno, s_status, s_dtcollected, v_id, pt_mrn, pt_dob , pt_sex, pt_race FROM results " +
                    " LEFT JOIN samples ON s_id = r_sid LEFT JOIN visit ON v_id = s_visit LEFT JOIN patient ON pt_mrn = v_ptmrn " +
                    "WHERE r_dtresultin > '{0}' AND r_status != 'O' AND r_status != 'C' AND r_status != 'D' AND r_status != 'U' GROUP BY r_sid", after.ToString("yyyy-MM-dd HH:mm:ss"));
                factory_connection = new MySQLHelper();
                dts = factory_connection.dtQuery(query);
                foreach (DataRow row in dts.Rows)
                {
                    // Only r_sid from the row is used; the sample is read again before its ranges
                    // are reset.
                    Sample sam = this.readSample(Convert.ToInt32(row["r_sid"]), null);
                    this.resetSampleReferenceRange(sam, reprint);
                }


                return;
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-calcRefRange", eek.Message.ToString());
                return;
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }
        }
        /// <summary>
        /// Sets the flag and range on the in-memory result only and writes nothing to the database;
        /// storing the change is left to the caller.
        /// </summary>
        public void updateReferenceRanges(Patient thisPatient, Sample thisSample, DResult thisResult)
        {
            // get the Dob of the Patient
            TestHelper tHelper = new TestHelper();
            DateTimeHandler DTHandler = new DateTimeHandler();
            DateTime dob;
            DateTime.TryParse(DTHandler.ReturnDatabaseDateTime(thisPatient.pt_dob.Get().ToString()), out dob);
            DateTime collected;
            DateTime.TryParse(DTHandler.ReturnDatabaseDateTime(thisSample.s_dtcollected.Get().ToString()), out collected);
            int agediff = returnHourDiff(dob, collected);
            // calculate the reference range for the current test
            this.calcRefRange(dob, collected, thisPatient.pt_sex.Get(), thisPatient.pt_race.Get(), thisResult.r_rsid.Get(), thisResult.r_raw.Get(), tHelper.returnResultType((int)thisResult.r_type));
            // Only a stored flag of exactly "I" is kept, as a prefix: "I" with a new flag of "H"
            // becomes "IH".
            if (thisResult.r_refflag.Get() == "I")
                this.rflag = "I" + this.rflag;
            thisResult.r_refflag.Set(this.rflag);
            // rrString is copied as it is, so an empty string clears any stored range.
            thisResult.r_range.Set(this.rrString);

        }
        #endregion

        #region General Methods
        /// <summary>
        /// Runs any statement on a new connection. It returns NonQuery's result, or false if
        /// NonQuery throws, and logs the query text together with the error message.
        /// </summary>
        public bool genericNonQuery(string query)
        {
            bool temp = true;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                temp = factory_connection.NonQuery(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-Generic", string.Format("{0} - {1}", eek.Message.ToString(), query));
                temp = false;
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();

            }

            return temp;

        }
        /// <summary>
        /// Returns getScalarInt's value, or 0 when it throws, so a failed query looks the same as a
        /// count of zero.
        /// </summary>
        public int genericCountQuery(string query)
        {
            int retval = 0;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                retval = factory_connection.getScalarInt(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-Generic", string.Format("{0} - {1}", eek.Message.ToString(), query));
                retval = 0;
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();

            }

            return retval;

        }
        /// <summary>
        /// Returns an empty table when the query throws, so callers see no rows rather than an
        /// error.
        /// </summary>
        public DataTable genericDtQuery(string query)
        {
            DataTable temp = new DataTable();
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                temp = factory_connection.dtQuery(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-Generic", string.Format("{0} - {1}", eek.Message.ToString(), query));

            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();

            }

            return temp;

        }
        #endregion

        #region reflex methods
        #endregion
        #region table methods
        /// <summary>
        /// Maps a relationship id to its rel_code. A null idx formats as an empty string, so the
        /// query fails, the error is logged, and an empty string is returned.
        /// </summary>
        public string returnRelationshipByID(int? idx)
        {
            string query = string.Format("Select rel_code From relationships Where rel_id={0}", idx);
            string temp = string.Empty;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                temp = factory_connection.getScalarString(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReturnInsurance", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;
        }
        /// <summary>
        /// Maps a rel_code to its rel_id. -1 is returned when the lookup throws; otherwise the
        /// value is whatever getScalarInt returns for the query.
        /// </summary>
        public int returnRelationshipByCode(string code)
        {
            string query;
            int temp = -1;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                query = string.Format("Select rel_id From relationships Where rel_code='{0}'", EscapeSql(code));
                temp = factory_connection.getScalarInt(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReturnRelationship", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;
        }
        /// <summary>
        /// Maps an insurance id to its name. As with returnRelationshipByID, a null idx makes the
        /// query fail and gives an empty string.
        /// </summary>
        public string returnInsuranceByID(int? idx)
        {
            string query = string.Format("Select ins_name From insurance Where ins_id={0}", idx);
            string temp = string.Empty;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                temp = factory_connection.getScalarString(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReturnInsurance", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;
        }
        /// <summary>
        /// Maps an insurance name to its id, returning -1 when the lookup throws.
        /// </summary>
        public int returnInsByName(string name)
        {
            string query;
            int temp = -1;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                query = string.Format("Select ins_id From insurance Where ins_name='{0}'", EscapeSql(name));
                temp = factory_connection.getScalarInt(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReturnRelationship", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;
        }
        /// <summary>
        /// Maps a physician code to doc_id, returning -1 when the lookup throws.
        /// </summary>
        public int returnPhysicisnByCode(string code)
        {
            string query;
            int temp = -1;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                query = string.Format("Select doc_id From physicians Where doc_code='{0}'", EscapeSql(code));
                temp = factory_connection.getScalarInt(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReturnRelationship", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;
        }
        /// <summary>
        /// Maps a location code to loc_id, returning -1 when the lookup throws.
        /// </summary>
        public int returnLocationByCode(string code)
        {
            string query;
            int temp = -1;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                query = string.Format("Select loc_id From locations Where loc_code='{0}'", EscapeSql(code));
                temp = factory_connection.getScalarInt(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReturnRelationship", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;
        }
        /// <summary>
        /// Maps a visit type id to its description; a null type makes the query fail and gives an
        /// empty string.
        /// </summary>
        public string returnVisitType(int? type)
        {
            string temp = string.Empty;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();

                string query = string.Format("Select vt_desc From visittypestatic Where vt_id={0}", type);
                temp = factory_connection.getScalarString(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-calcRefRange", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }
            return temp;
        }
        /// <summary>
        /// Maps a visit type code to its vt_id, returning -1 when the lookup throws.
        /// </summary>
        public int returnVisitType(string vtype)
        {
            int temp = -1;
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();

                string query = string.Format("Select vt_id From visittypestatic Where vt_code='{0}'", EscapeSql(vtype));
                temp = factory_connection.getScalarInt(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-visittype", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }
            return temp;
        }
        /// <summary>
        /// Each order adds "code(status) ", with a trailing space, so two orders give text like
        /// "GLU(F) NA(P) ". An order with no teststatic row shows an empty code before the bracket.
        /// </summary>
        public string listTests(int sid)
        {
            // instead of using lists for this use simple mySQL join
            string query = string.Format("SELECT ts_code, o_status FROM orders LEFT JOIN teststatic ON ts_id = o_testid WHERE o_sid = {0}", sid);
            DataTable dt = new DataTable();
            MySQLHelper factory_connection = null;
            string temp = string.Empty;
            try
            {
                factory_connection = new MySQLHelper();
                dt = factory_connection.dtQuery(query);
                foreach (DataRow row in dt.Rows)
                {
                    temp += row["ts_code"].ToString() + "(" + row["o_status"].ToString() + ") ";
                }
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReturnRelationship", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;

        }
        /// <summary>
        /// Each sample of the patient's visits adds "accno[status],", so the text ends with a
        /// comma, for example "A1[V],A2[P],". No samples give an empty string.
        /// </summary>
        public string listAccessions(string mrn)
        {
            // instead of using lists for this use simple mySQL join
            string query = string.Format("SELECT s_accno, s_status FROM samples LEFT JOIN visit ON v_id=s_visit WHERE v_ptmrn = '{0}'", EscapeSql(mrn));
            DataTable dt = new DataTable();
            MySQLHelper factory_connection = null;
            string temp = string.Empty;
            try
            {
                factory_connection = new MySQLHelper();
                dt = factory_connection.dtQuery(query);
                foreach (DataRow row in dt.Rows)
                {
                    temp += row["s_accno"].ToString() + "[" + row["s_status"].ToString() + "],";
                }
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReturnRelationship", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;

        }
        #endregion
        /// <summary>
        /// Deletes only the patient row with this mrn. An error is logged and not reported back to
        /// the caller.
        /// </summary>
        public void deletePatient(Patient thisPatient)
        {
            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                factory_connection.NonQuery(string.Format("Delete From patient Where pt_mrn = '{0}'", EscapeSql(thisPatient.pt_mrn.Get())));
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-DeletePatient", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


        }
        /// <summary>
        /// Reads the sample by id, then builds the patient around it through readSampleDataAll.
        /// </summary>
        public Patient readBySample(int? sid)
        {
            Sample tempsam = this.readSample(sid, null);
            Patient pat = this.readSampleDataAll(tempsam);

            return pat;
        }
        /// <summary>
        /// Same as the id overload, but the sample is found by accession number.
        /// </summary>
        public Patient readBySample(string thisAccno)
        {
            Sample tempsam = this.readSample(thisAccno, null);
            Patient pat = this.readSampleDataAll(tempsam);

            return pat;
        }
        /// <summary>
        /// Reads one sample, then adds its orders, results, cups and container, all on one
        /// connection. An exception stops the loading at that step, and the partly filled sample is
        /// still returned.
        /// </summary>
        public Sample ReadAllSampleData(int sid)
        {
            MySQLHelper factory_connection = null;
            // Called before the try, so an exception from readSample reaches the caller instead of
            // being logged here.
            Sample tempsam = this.readSample(sid);
            try
            {
                factory_connection = new MySQLHelper();
                string query = string.Format("Select * From orders Where o_sid={0}", sid);
                DataTable dt = new DataTable();
                dt = factory_connection.dtQuery(query);
                if (dt.Rows.Count != 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        Order ord = setOrderClass(row);
                        tempsam.orders.Add(ord);
                    }
                }
                query = string.Format("Select * from results Where r_sid={0}", sid);
                DataTable tres = new DataTable();
                tres = factory_connection.dtQuery(query);
                if (tres.Rows.Count != 0)
                {
                    foreach (DataRow res in tres.Rows)
                    {
                        DResult r = new DResult();
                        r.r_id.Set(res["r_id"]);
                        r.r_rsid.Set(res["r_rsid"]);
                        r.r_status.Set(res["r_status"]);
                        r.r_resultinfrom.Set(res["r_resultinfrom"]);
                        r.r_resultinby.Set(res["r_resultinby"]);
                        r.r_dtresultin.Set(res["r_dtresultin"]);
                        r.r_dtverified.Set(res["r_dtverified"]);
                        r.r_verifiedby.Set(res["r_verifiedby"]);
                        r.r_units.Set(res["r_units"]);
                        r.r_refflag.Set(res["r_refflag"]);
                        r.r_range.Set(res["r_range"]);
                        r.r_deltaflag.Set(res["r_deltaflag"]);
                        r.r_deltarange.Set(res["r_deltarange"]);
                        r.r_fltres.Set(res["r_fltres"]);
                        r.r_raw.Set(res["r_raw"]);
                        r.r_sid.Set(res["r_sid"]);
                        r.r_ctests.Set(res["r_ctests"]);
                        // An unboxing cast, which throws InvalidCastException unless the column
                        // value is boxed as the enum's underlying type; such a throw stops the
                        // loading of the remaining results.
                        r.r_type = (ResultTypes)res["r_type"];
                        r.r_comment.Set(res["r_comment"]);
                        r.r_ancil.Set(res["r_ancil"]);
                        r.r_resultsrequired.Set(res["r_resultrequired"]);
                        // Marked Existing so that the result is not taken for a new or changed
                        // record.
                        r.status = eStatus.Existing;
                        tempsam.resultList.Add(r);
                    }
                }
                query = string.Format("Select * from cups where cup_sid = {0}", sid);
                DataTable tres2 = new DataTable();
                tres2 = factory_connection.dtQuery(query);
                foreach (DataRow row in tres2.Rows)
                {
                    Cup cup = this.setupCupClass(row, factory_connection);
                    tempsam.cuplist.Add(cup);
                }
                // should be one containter
                this.readSampleContainer(tempsam, factory_connection);

            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReadPatient", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return tempsam;

        }
        /// <summary>
        /// Reads the sample's visit and patient, adds the visit and the sample to the patient, then
        /// loads the sample's orders, results and cups. readPatient gives null when no patient row
        /// matches, and the next line then throws to the caller, because it is outside the try.
        /// </summary>
        private Patient readSampleDataAll(Sample thisSample)
        {
            string query;
            Visit tvis = readVisit(thisSample.s_visit.Get(), null);
            Patient pat = this.readPatient(tvis.v_ptmrn.Get());
            pat.visits.Add(tvis);

            pat.samplist.Add(thisSample);

            MySQLHelper factory_connection = null;
            try
            {
                factory_connection = new MySQLHelper();
                query = string.Format("Select * From orders Where o_sid={0}", thisSample.s_id.Get());
                DataTable dt = new DataTable();
                dt = factory_connection.dtQuery(query);
                if (dt.Rows.Count != 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        Order ord = setOrderClass(row);
                        thisSample.orders.Add(ord);
                    }
                }
                query = string.Format("Select * from results Where r_sid={0}", thisSample.s_id.Get());
                DataTable tres = new DataTable();
                tres = factory_connection.dtQuery(query);
                if (tres.Rows.Count != 0)
                {
                    foreach (DataRow res in tres.Rows)
                    {
                        DResult r = new DResult();
                        r.r_id.Set(res["r_id"]);
                        r.r_rsid.Set(res["r_rsid"]);
                        r.r_status.Set(res["r_status"]);
                        r.r_resultinfrom.Set(res["r_resultinfrom"]);
                        r.r_resultinby.Set(res["r_resultinby"]);
                        r.r_dtresultin.Set(res["r_dtresultin"]);
                        r.r_dtverified.Set(res["r_dtverified"]);
                        r.r_verifiedby.Set(res["r_verifiedby"]);
                        r.r_units.Set(res["r_units"]);
                        r.r_refflag.Set(res["r_refflag"]);
                        r.r_range.Set(res["r_range"]);
                        r.r_deltaflag.Set(res["r_deltaflag"]);
                        r.r_deltarange.Set(res["r_deltarange"]);
                        r.r_fltres.Set(res["r_fltres"]);
                        r.r_raw.Set(res["r_raw"]);
                        r.r_sid.Set(res["r_sid"]);
                        r.r_ctests.Set(res["r_ctests"]);
                        r.r_type = (ResultTypes)res["r_type"];
                        r.r_comment.Set(res["r_comment"]);
                        r.r_ancil.Set(res["r_ancil"]);
                        r.r_resultsrequired.Set(res["r_resultrequired"]);
                        r.status = eStatus.Existing;
                        thisSample.resultList.Add(r);
                    }
                }
                query = string.Format("Select * from cups where cup_sid = {0}", thisSample.s_id.Get());
                DataTable tres2 = new DataTable();
                tres2 = factory_connection.dtQuery(query);
                foreach (DataRow row in tres2.Rows)
                {
                    Cup cup = this.setupCupClass(row, factory_connection);
                    thisSample.cuplist.Add(cup);
                }
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReadPatient", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            // Runs after the finally block, so the sample is attached even when loading orders,
            // results or cups failed part way. The sample ends up in both pat.samplist and
            // pat.visits[0].samples.
            pat.visits[0].samples.Add(thisSample);

            return pat;

        }
        /// <summary>
        /// Locks the mrn first. On any status other than LockOK it returns null with the failed
        /// status in locking, so the caller checks locking to tell a refused lock from a missing
        /// patient, which returns null with LockOK.
        /// </summary>
        public Patient readPatientLock(string mrn, out Locking locking)
        {
            LockingHelper lockhelper = new LockingHelper();
            // create a return object - but  
            Patient temp = null;
            locking = lockhelper.lockRecord(mrn, LockType.LPatient);
            if (locking.lockstatus != LockStatus.LockOK)
                return temp;

            // lockstatus is ok so create the patient object and return safely
            return this.readPatient(mrn);
        }
        /// <summary>
        /// Builds a patient from the first row matching the mrn. It returns null when no row
        /// matches or when the query throws; the error is logged.
        /// </summary>
        public Patient readPatient(string mrn)
        {
            MySQLHelper factory_connection = null;
            // create a return object - but be sure you lock the object before you r

            Patient temp = null;

            try
            {
                factory_connection = new MySQLHelper();
                string query = string.Format("Select * From patient Where pt_mrn='{0}'", EscapeSql(mrn));
                DataTable dt = new DataTable();
                dt = factory_connection.dtQuery(query);
                if (dt.Rows.Count != 0)
                {
                    DataRow row = dt.Rows[0];
                    temp = this.setPatientClass(row);
                }
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReadPatient", eek.Message.ToString());
            }
            finally
            {
                if (factory_connection != null)
                    factory_connection.Disconnect();
            }


            return temp;

        }
        #region get the data from the tables and assign it to the record is called
        #endregion

    } // END Patient Handler
    #endregion

}
