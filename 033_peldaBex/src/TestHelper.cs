using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace peldaBex
{
    /// <summary>
    /// A result value made ready for display. sResult is the text to show, dResult the number
    /// rounded to the result's decimal places (null when the value is not a number). For screen
    /// (TH) and drug (D) results cutOff/dCutOff hold the result's cutoff, sResult reads POSITIVE
    /// or NEGATIVE against it and drugResult holds the measured value.
    /// </summary>
    public class numericResult
    {
        public string sResult = string.Empty;
        public decimal? dResult = null;
        public bool notNumber = false;
        public string flag = string.Empty;
        public string sRefRng = string.Empty;
        public string cutOff = string.Empty;
        public decimal? dCutOff = null;
        public string drugResult = string.Empty;
    }

    /// <summary>
    /// Reads test and result definitions (teststatic, resultstatic, resulttypesstatic, flagstatic,
    /// calcustatic, limitcutoffvalues) and formats result values. Each call owns one MySQLHelper
    /// and disconnects it in finally. Database errors are logged, not thrown.
    /// </summary>
    public class TestHelper
    {
        private xLogger logger = xLogger.Instance;

        #region static formatting
        /// <summary>
        /// A range bound with dp decimal places; a null bound gives an empty string.
        /// </summary>
        public static string returnRefRange(decimal? value_, int dp_)
        {
            if (value_ == null)
                return string.Empty;
            return Math.Round(value_.Value, dp_ < 0 ? 0 : dp_, MidpointRounding.AwayFromZero).ToString("F" + (dp_ < 0 ? 0 : dp_), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses a raw value and rounds it to dp decimal places. A value that is not a number is
        /// returned as its own text with notNumber set.
        /// </summary>
        public static numericResult returnNumericResult(string raw_, int dp_)
        {
            numericResult nres = new numericResult();
            decimal dvalue;
            if (raw_ == null || !decimal.TryParse(raw_.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dvalue))
            {
                nres.notNumber = true;
                nres.sResult = raw_ ?? string.Empty;
                return nres;
            }
            nres.dResult = Math.Round(dvalue, dp_ < 0 ? 0 : dp_, MidpointRounding.AwayFromZero);
            nres.sResult = returnRefRange(dvalue, dp_);
            return nres;
        }

        /// <summary>
        /// A span of hours as text: "0" for none, else whole hours, days, months or years
        /// ("5 Hours", "2 Days", "3 Months", "1 Years"), with " ago" when fAgo is set. A null span
        /// gives an empty string.
        /// </summary>
        public static string returnAge(int? hours_, bool fAgo_)
        {
            if (hours_ == null)
                return string.Empty;
            int hours = Math.Abs(hours_.Value);
            if (hours == 0)
                return "0";
            string age;
            if (hours < 24)
                age = hours + " Hours";
            else if (hours < 24 * 30)
                age = (hours / 24) + " Days";
            else if (hours < 24 * 365)
                age = (hours / (24 * 30)) + " Months";
            else
                age = (hours / (24 * 365)) + " Years";
            return fAgo_ ? age + " ago" : age;
        }
        #endregion

        #region result definitions
        /// <summary>
        /// The display form of a result value: numeric types (N, C) rounded to rs_dp, alpha answers
        /// (A) as the answer's description, screen and drug results (TH, D) read against their
        /// cutoff. Other types come back as the raw text.
        /// </summary>
        public numericResult returnDisplayableResult(int? rsid_, string raw_, string flag_)
        {
            numericResult nres = new numericResult();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Rsid", rsid_);
                DataTable dt = dbSQL.dtQuery("Select rs_dp, rts_code From resultstatic Left Join resulttypesstatic On rts_id = rs_type Where rs_id = @Rsid");
                int dp = 0;
                string rtype = string.Empty;
                if (dt.Rows.Count != 0)
                {
                    dp = dt.Rows[0]["rs_dp"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[0]["rs_dp"]);
                    rtype = dt.Rows[0]["rts_code"].ToString();
                }
                switch (rtype)
                {
                    case "A":
                        nres.notNumber = true;
                        nres.sResult = raw_ ?? string.Empty;
                        int ars;
                        if (int.TryParse(raw_, out ars))
                        {
                            MySQLHelper.clearParameters(dbSQL);
                            dbSQL.command.Parameters.AddWithValue("@Ars", ars);
                            DataTable da = dbSQL.dtQuery("Select ars_desc From alpharesultstatic Where ars_id = @Ars");
                            if (da.Rows.Count != 0)
                                nres.sResult = da.Rows[0]["ars_desc"].ToString();
                        }
                        break;
                    case "TH":
                    case "D":
                        nres = returnNumericResult(raw_, dp);
                        MySQLHelper.clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Rsid", rsid_);
                        DataTable dc = dbSQL.dtQuery("Select cutoff From limitcutoffvalues Where rsid = @Rsid And cutoff Is Not Null Order By idx");
                        if (dc.Rows.Count != 0)
                        {
                            nres.dCutOff = Convert.ToDecimal(dc.Rows[0]["cutoff"]);
                            nres.cutOff = returnRefRange(nres.dCutOff, dp);
                        }
                        if (!nres.notNumber)
                        {
                            nres.drugResult = nres.sResult;
                            // At or above the cutoff is positive; with no cutoff any value above 0 is.
                            bool positive = nres.dCutOff == null ? nres.dResult > 0 : nres.dResult >= nres.dCutOff;
                            nres.sResult = positive ? "POSITIVE" : "NEGATIVE";
                        }
                        break;
                    case "N":
                    case "C":
                        nres = returnNumericResult(raw_, dp);
                        break;
                    default:
                        nres.notNumber = true;
                        nres.sResult = raw_ ?? string.Empty;
                        break;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            nres.flag = flag_ ?? string.Empty;
            return nres;
        }

        /// <summary>
        /// The code of a result type (resulttypesstatic.rts_code: N, A, C, T, P, D, TH ...); an
        /// unknown id gives an empty string.
        /// </summary>
        public string returnResultType(int rtsid_)
        {
            return scalarString("Select rts_code From resulttypesstatic Where rts_id = @P", rtsid_);
        }

        /// <summary>
        /// The display form of a reference flag (flagstatic.rfs_disp). A code with no display
        /// entry is shown as the code itself.
        /// </summary>
        public string returnDispFlag4Code(string code_)
        {
            if (string.IsNullOrEmpty(code_))
                return string.Empty;
            string disp = scalarString("Select rfs_disp From flagstatic Where rfs_code = @P", code_);
            return string.IsNullOrEmpty(disp) ? code_ : disp;
        }

        /// <summary>
        /// The flag code (flagstatic.rfs_code) of a displayed flag; a flag with no entry is taken as
        /// its own code.
        /// </summary>
        public string returnCode4DispFlag(string disp_)
        {
            if (string.IsNullOrEmpty(disp_))
                return string.Empty;
            string code = scalarString("Select rfs_code From flagstatic Where rfs_disp = @P", disp_);
            return string.IsNullOrEmpty(code) ? disp_ : code;
        }

        public string returnResultNameById(int rsid_)
        {
            return scalarString("Select rs_name From resultstatic Where rs_id = @P", rsid_);
        }

        /// <summary>
        /// The sample type code of the test's primary container; empty when it has none.
        /// </summary>
        public string GetSampleType(int tsid_)
        {
            int container = scalarInt("Select ts_primarycontainer From teststatic Where ts_id = @P", tsid_);
            if (container == -1)
                return string.Empty;
            return new ContainerHelper().readContainerSampleTypeStr(container);
        }

        /// <summary>
        /// Decimal places of a result; 0 when the result is unknown.
        /// </summary>
        public int returnDP(int? rsid_)
        {
            int dp = scalarInt("Select rs_dp From resultstatic Where rs_id = @P", rsid_);
            return dp < 0 ? 0 : dp;
        }

        /// <summary>
        /// The calculation script of a calculated result; empty when it has none.
        /// </summary>
        public string readCalculation(int rsid_)
        {
            return scalarString("Select calc_calc From calcustatic Where calc_rsid = @P", rsid_);
        }

        /// <summary>
        /// rs_id of a result code; -1 when the code is unknown.
        /// </summary>
        public int returnResultIDByCode(string code_)
        {
            return scalarInt("Select rs_id From resultstatic Where rs_code = @P", code_);
        }

        public string returnResultCodeById(int rsid_)
        {
            return scalarString("Select rs_code From resultstatic Where rs_id = @P", rsid_);
        }

        /// <summary>
        /// ts_id of a test code; -1 when the code is unknown.
        /// </summary>
        public int returnTestIDByCode(string code_)
        {
            return scalarInt("Select ts_id From teststatic Where ts_code = @P", code_);
        }

        public ResultDto getResultByCode(string code_)
        {
            return readResult("rs.rs_code = @P", code_);
        }

        public ResultDto resurnResultName(int rsid_)
        {
            return readResult("rs.rs_id = @P", rsid_);
        }

        /// <summary>
        /// The result definition; an unknown id gives an empty ResultDto so callers can read its
        /// code and name without a null check.
        /// </summary>
        public ResultDto readResultByID(int? rsid_)
        {
            return readResult("rs.rs_id = @P", rsid_) ?? new ResultDto();
        }

        /// <summary>
        /// A result definition from the resultstatic columns of a joined row; columns missing from
        /// the row, or NULL in a left join, keep their defaults.
        /// </summary>
        public ResultDto initResult(DataRow dr)
        {
            ResultDto res = new ResultDto();
            DataColumnCollection cols = dr.Table.Columns;
            if (cols.Contains("rs_id") && dr["rs_id"] != DBNull.Value) res.rs_id = Convert.ToInt32(dr["rs_id"]);
            if (cols.Contains("rs_type") && dr["rs_type"] != DBNull.Value) res.rs_type = Convert.ToInt32(dr["rs_type"]);
            if (cols.Contains("rs_code")) res.rs_code = dr["rs_code"].ToString();
            if (cols.Contains("rs_name")) res.rs_name = dr["rs_name"].ToString();
            if (cols.Contains("rs_units")) res.rs_units = dr["rs_units"].ToString();
            if (cols.Contains("rs_dp") && dr["rs_dp"] != DBNull.Value) res.rs_dp = Convert.ToInt32(dr["rs_dp"]);
            res.Status = res.rs_id == null ? eStatus.New : eStatus.Existing;
            return res;
        }

        /// <summary>
        /// The test with this id and its results; null when the id is unknown.
        /// </summary>
        public TestsDto readTest(int? tsid_)
        {
            return readTestData(scalarString("Select ts_code From teststatic Where ts_id = @P", tsid_));
        }

        /// <summary>
        /// The test with this code and the results it holds (xtsrs); null when the code is unknown.
        /// </summary>
        public TestsDto readTestData(string code_)
        {
            TestsDto test = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Code", code_);
                DataTable dt = dbSQL.dtQuery("Select ts.*, cs.cs_type, cs.cs_notes From teststatic ts Left Join containerstatic cs On cs.cs_id = ts.ts_primarycontainer Where ts.ts_code = @Code");
                if (dt.Rows.Count == 0)
                    return null;
                test = new TestModel().Init(dt.Rows[0]);
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Ts", test.ts_id);
                DataTable dtr = dbSQL.dtQuery("Select rs.*, rts_id, rts_code, rts_name From xtsrs Inner Join resultstatic rs On rs.rs_id = x_rs " +
                    "Left Join resulttypesstatic On rts_id = rs.rs_type Where x_ts = @Ts");
                ResultsModel results = new ResultsModel();
                results.Init(dtr);
                test.resultsList = results.lDto;
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return test;
        }
        #endregion

        #region queries
        private ResultDto readResult(string where_, object value_)
        {
            ResultDto res = null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@P", value_);
                DataTable dt = dbSQL.dtQuery("Select rs.* From resultstatic rs Where " + where_);
                if (dt.Rows.Count != 0)
                    res = initResult(dt.Rows[0]);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return res;
        }

        private string scalarString(string query_, object value_)
        {
            string temp = string.Empty;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@P", value_);
                temp = dbSQL.getScalarString(query_);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return temp;
        }

        private int scalarInt(string query_, object value_)
        {
            int temp = -1;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@P", value_);
                temp = dbSQL.getScalarInt(query_);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return temp;
        }
        #endregion
    }
}
