/*
 * Hands out the next value from named counters kept as rows of the autonum table, keyed by an_id,
 * and reads or writes those rows. Each GetNext method opens its own MySqlClientProxy, starts a
 * transaction and selects the counter row For Update so concurrent callers wait, derives the next
 * number, writes it back and commits. The Accno, MRN, visit, container and cup paths also skip
 * numbers already used in their own tables through the matching Exists check. The public methods
 * share the static Status, reset on entry and set to Error when one fails, and on failure they log
 * the error and, where they return a value, return a fallback instead of throwing.
 */
using xEngine.Framework;
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// Key values of autonum rows; the literal an_id strings queried by the GetNext methods of
    /// AutoNumberModel have the same text as these constants.
    /// </summary>
    public class AutoNumberType
    {
        public const string Accno = "ACCNO";

        public const string Container = "CONTAINER";

        public const string Cup = "CUP";

        public const string Mrn = "MRN";

        public const string Sequ = "SEQU";

        public const string Unmatched = "UNMATCHED";

        public const string Visit = "VISIT";
    }

    /// <summary>
    /// One autonum row, with its counter values carried as text just as read; an_num is the last
    /// value handed out, which each GetNext method writes back after issuing it, and an_max is the
    /// bound the increment is compared with.
    /// </summary>
    public class AutoNumberDto
    {
        public string an_id { get; set; } = string.Empty;

        public string an_num { get; set; } = string.Empty;

        public string an_max { get; set; } = string.Empty;

        public string an_start { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true for a DTO built without a row, which is also what GetAutoNum returns
        /// when its query fails.
        /// </summary>
        public bool an_wrap { get; set; } = true;
    }

    public static class AutoNumberModelExtensions
    {
        /// <summary>
        /// Appends one DTO per row of dt_ to model_.lDto without clearing what is already there;
        /// columns are read by their autonum names.
        /// </summary>
        public static void Init(this AutoNumberModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new AutoNumberDto
                {
                    an_id = dr.ToDbString("an_id"),
                    an_num = dr.ToDbString("an_num"),
                    an_max = dr.ToDbString("an_max"),
                    an_start = dr.ToDbString("an_start"),
                    an_wrap = dr.ToBool("an_wrap")
                });
            }
        }

        /// <summary>
        /// Builds a DTO from a single row and leaves model_ untouched; model_ only serves as the
        /// receiver of the extension call.
        /// </summary>
        public static AutoNumberDto Init(this AutoNumberModel model_, DataRow dr)
        {
            return new AutoNumberDto
            {
                an_id = dr.ToDbString("an_id"),
                an_num = dr.ToDbString("an_num"),
                an_max = dr.ToDbString("an_max"),
                an_start = dr.ToDbString("an_start"),
                an_wrap = dr.ToBool("an_wrap")
            };
        }
    }

    public class AutoNumberModel
    {
        //AutoNumber stuff
        public AutoNumberDto Dto { get; set; }
        /// <summary>
        /// Outcome of the most recent public call from any caller; every public method replaces it
        /// with a fresh instance on entry, so it has to be read right after the call it describes,
        /// and each Exists check run inside a GetNext loop replaces it again.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// Filled by the DataTable overload of Init.
        /// </summary>
        public List<AutoNumberDto> lDto { get; set; } = new List<AutoNumberDto>();

        /// <summary>
        /// Issues the next unmatched number as 'UNM' followed by the raw counter, with no padding
        /// and no bound check: an_num 41 is stored as 42 and 'UNM42' is returned.
        /// </summary>
        public static string GetNextUnmatchedno()
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // START TRANSACTION and the locking select go out as one query string, so the
                    // UNMATCHED row stays locked on this connection until COMMIT and a second
                    // caller blocks until then.
                    string qQuery = "START TRANSACTION; Select * from autonum Where an_id='UNMATCHED' For Update";
                    DataTable dt = dbSQL.DtQuery(qQuery);
                    // A missing UNMATCHED row makes Rows[0] throw, which lands in the catch and
                    // yields an empty string.
                    string noInc = incrementNextNum(dt.Rows[0]);
                    dbSQL.Update("Update autonum set an_num='" + noInc + "' Where an_id='UNMATCHED' ");
                    dbSQL.NonQuery("COMMIT");
                    return "UNM" + noInc;
                }
            }
            catch (Exception exception)
            {
                // Callers see only the empty return; the cause is in the log and in
                // Status.Message.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "GetNextUnmatchedno", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "GetNextUnmatchedno, " + exception.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Gives the next sequence value of one institution's counter row, left-padded with zeros
        /// to the digit count of that row's an_max. With an_max '9999' and an_num 41 the row is set
        /// to '0042' and '0042' is returned; when the increment reaches an_max it goes back to 1,
        /// or, with allowWrap false, nothing is written and an empty string comes back while Status
        /// is not set to Error.
        /// </summary>
        public static string GetNextInstSeq(int? instid_, bool allowWrap = true)
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // Each institution has its own row, named by makeAutoNumSeqId.
                    string autoNumId = makeAutoNumSeqId(instid_);
                    string qQuery = "START TRANSACTION; Select * from autonum Where an_id='" + autoNumId + "' For Update";
                    DataTable dt = dbSQL.DtQuery(qQuery);
                    string inc = incrementNextNum(dt.Rows[0], allowWrap);
                    if (inc != string.Empty)
                    {
                        // Pad width comes from an_max as text, so a bound of '9999' gives four
                        // digits and the stored an_num keeps that width too.
                        int iLength = dt.Rows[0]["an_max"].ToString().Length;
                        inc = inc.PadLeft(iLength, '0');
                        qQuery = $"Update autonum set an_num='{inc}' Where an_id='{autoNumId}' ";
                        dbSQL.Update(qQuery);
                    }
                    // COMMIT runs on both branches so the row lock taken above is released even
                    // when no number is issued.
                    qQuery = "COMMIT";
                    dbSQL.NonQuery(qQuery);
                    return inc;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "GetNextInstSeq", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "GetNextInstSeq, " + exception.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Issues the next accession number, skipping any that already exist in samples.s_accno.
        /// Each pass of the loop is a complete lock, increment, write and commit cycle, so a value
        /// found in use is already consumed in autonum and the next pass reads it back and moves
        /// one further: with an_num 1000 and sample 1001 present, the first pass stores 1001, the
        /// second stores and returns 1002.
        /// </summary>
        public static string GetNextAccno()
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string inc = string.Empty;
                    // The existence check runs after COMMIT, outside the row lock, and decides
                    // whether another full pass is needed.
                    do
                    {
                        string qQuery = "START TRANSACTION; Select * from autonum Where an_id='ACCNO' For Update";
                        DataTable dt = new DataTable();
                        dt = dbSQL.DtQuery(qQuery);
                        inc = incrementNextNum(dt.Rows[0]);
                        // Reaching an_max exactly ends the search: the lock is released with
                        // COMMIT before throwing and the catch returns an empty string; the row is
                        // not updated, so an_num stays one below the bound.
                        if (inc == dt.Rows[0]["an_max"].ToString())
                        {
                            inc = string.Empty;
                            qQuery = "COMMIT";
                            dbSQL.NonQuery(qQuery);
                            throw new Exception("Reached maximum Accession number range");
                        }
                        qQuery = $"Update autonum set an_num='{inc}' Where an_id='ACCNO' ";
                        dbSQL.Update(qQuery);
                        qQuery = "COMMIT";
                        dbSQL.NonQuery(qQuery);

                    }
                    while (AccnoExists(inc));

                    return inc;

                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "GetNextInstSeq", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "GetNextInstSeq, " + exception.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Issues the next MRN as a plain integer string, stepping past numbers already in
        /// patient.pt_mrn. The row is read and locked once, the loop only advances a local int, and
        /// only the first free value is written back: an_num 500 with 501 taken stores and returns
        /// '502'.
        /// </summary>
        public static string GetNextMRN()
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string qQuery = "START TRANSACTION; Select * from autonum Where an_id='MRN' For Update ";
                    DataTable dt = dbSQL.DtQuery(qQuery);
                    // an_num and an_max go through Convert.ToInt32, so a non-numeric value in
                    // either throws and the catch returns an empty string.
                    int iNextact = Convert.ToInt32(dt.Rows[0]["an_num"]);
                    // Since MrnExists answers true when its query fails, a lookup error counts as
                    // a taken number and the loop keeps stepping until it meets an_max.
                    do
                    {
                        iNextact++;
                        // The comparison is numeric here, unlike the text comparison in the other
                        // paths; the bound itself is never handed out.
                        if (iNextact == Convert.ToInt32(dt.Rows[0]["an_max"]))
                        {
                            qQuery = "COMMIT";
                            dbSQL.NonQuery(qQuery);
                            throw new Exception("Reached maximum Auto MRN number range");
                        }
                    }
                    while (AutoNumberModel.MrnExists(iNextact.ToString()));

                    qQuery = "Update autonum set an_num='" + iNextact.ToString() + "' Where an_id='MRN' ";
                    dbSQL.Update(qQuery);
                    qQuery = "COMMIT";
                    dbSQL.NonQuery(qQuery);
                    return iNextact.ToString();
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "GetNextMRN", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "GetNextMRN, " + exception.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Issues the next visit id, stepping past ids already in visit.v_id, and writes only the
        /// chosen value back to the locked VISIT row.
        /// </summary>
        public static string GetNextVisit()
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string inc = string.Empty;
                    string qQuery = "START TRANSACTION; Select * from autonum Where an_id='VISIT' For Update";
                    DataTable dt = dbSQL.DtQuery(qQuery);
                    // Each pass counts on from the number the last pass found in use.
                    do
                    {
                        inc = incrementNextNum(dt.Rows[0]);
                        dt.Rows[0]["an_num"] = inc;
                        // The match is textual and inc never has leading zeros, so it equals
                        // an_max only when an_max is stored the same way.
                        if (inc == dt.Rows[0]["an_max"].ToString())
                        {
                            inc = string.Empty;
                            qQuery = "COMMIT";
                            dbSQL.NonQuery(qQuery);
                            throw new Exception("Reached maximum Auto MRN number range");
                        }
                    }
                    while (AutoNumberModel.VisitExists(inc));

                    qQuery = $"Update autonum set an_num='{inc}' Where an_id='VISIT' ";
                    dbSQL.Update(qQuery);
                    qQuery = "COMMIT";
                    dbSQL.NonQuery(qQuery);
                    return inc;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "GetNextVisit", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "GetNextVisit, " + exception.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Issues the next container id with the same single-lock search as GetNextVisit, checked
        /// against container.cont_id.
        /// </summary>
        public static string GetNextContainer()
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string inc = string.Empty;
                    string qQuery = "START TRANSACTION; Select * from autonum WHere an_id = 'CONTAINER' For Update ";
                    DataTable dt = dbSQL.DtQuery(qQuery);
                    do
                    {
                        inc = incrementNextNum(dt.Rows[0]);
                        // Writing inc into the in-memory row lets the next incrementNextNum call
                        // start from it; the database row changes only once, after the loop.
                        dt.Rows[0]["an_num"] = inc;
                        if (inc == dt.Rows[0]["an_max"].ToString())
                        {
                            inc = string.Empty;
                            qQuery = "COMMIT";
                            dbSQL.NonQuery(qQuery);
                            throw new Exception("Reached maximum Auto MRN number range");
                        }
                    }
                    while (AutoNumberModel.ContainerExists(inc));
                    qQuery = $"Update autonum set an_num = '{inc}' Where an_id='CONTAINER' ";
                    dbSQL.Update(qQuery);
                    qQuery = "COMMIT";
                    dbSQL.NonQuery(qQuery);
                    return inc;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "GetNextContainer", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "GetNextContainer, " + exception.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Issues the next cup id; a value counts as taken only when the same cup_id exists for
        /// worklistId_, so the single CUP counter serves every worklist while the skip check looks
        /// at one worklist at a time.
        /// </summary>
        public static string GetNextCup(int? worklistId_)
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string inc = string.Empty;
                    string qQuery = "START TRANSACTION; Select * from autonum Where an_id='CUP' For Update ";
                    DataTable dt = dbSQL.DtQuery(qQuery);
                    do
                    {
                        inc = incrementNextNum(dt.Rows[0]);
                        dt.Rows[0]["an_num"] = inc;
                        if (inc == dt.Rows[0]["an_max"].ToString())
                        {
                            inc = string.Empty;
                            qQuery = "COMMIT";
                            dbSQL.NonQuery(qQuery);
                            throw new Exception("Reached maximum Auto MRN number range");
                        }
                    }
                    while (AutoNumberModel.CupExists(inc, worklistId_));
                    qQuery = $"Update autonum set an_num='{inc}' Where an_id='CUP' ";
                    dbSQL.Update(qQuery);
                    qQuery = "COMMIT";
                    dbSQL.NonQuery(qQuery);
                    return inc;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "GetNextCup", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "GetNextCup, " + exception.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads one autonum row by id through a bound parameter. Null marks a missing row; a query
        /// failure instead gives a fresh DTO with empty strings and an_wrap true.
        /// </summary>
        public static AutoNumberDto GetAutoNum(string anid_)
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    AutoNumberModel model = new AutoNumberModel();
                    dbSQL.AddWithValue("@anid", anid_);
                    DataTable dt = dbSQL.DtQuery("Select * from autonum where an_id = @anid");
                    if (dt.Rows.Count == 0) return null;
                    return model.Init(dt.Rows[0]);
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "GetNextCup", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "GetNextCup, " + exception.Message;
                return new AutoNumberDto();
            }
        }

        /// <summary>
        /// Creates the row for anid_ when GetAutoNum finds none, otherwise overwrites start, max,
        /// current value and wrap under a row lock. GetAutoNum runs on its own connection and
        /// resets Status first, so only this method's own failure stays recorded; when that lookup
        /// fails it returns a non-null DTO and the update branch is taken.
        /// </summary>
        public static void UpdateAutoNum(string anid_, AutoNumberDto autonum_)
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    AutoNumberDto dto = AutoNumberModel.GetAutoNum(anid_);
                    if (dto == null)
                    {
                        // Inserted without a transaction or lock, unlike the update branch.
                        string qQuery = "Insert Into autonum set an_id = @anid, an_start =@anstart, an_max= @anmax, an_num= @annum, an_wrap = @anwrap ";
                        dbSQL.AddWithValue("@anid", anid_);
                        dbSQL.AddWithValue("@anstart", autonum_.an_start);
                        dbSQL.AddWithValue("@anmax", autonum_.an_max);
                        dbSQL.AddWithValue("@annum", autonum_.an_num);
                        dbSQL.AddWithValue("@anwrap", autonum_.an_wrap);
                        dbSQL.Insert(qQuery);
                    }
                    else
                    {
                        // The locked select waits for any GetNext call holding the same row, so
                        // an_num is not overwritten in the middle of an issue.
                        string qQuery = "START TRANSACTION; Select * from autonum Where an_id = @lockid For Update";
                        dbSQL.AddWithValue("@lockid", anid_);
                        dbSQL.DtQuery(qQuery);
                        qQuery = "Update autonum set an_start =@anstart, an_max= @anmax, an_num= @annum, an_wrap = @anwrap Where an_id = @anid ";
                        dbSQL.AddWithValue("@anstart", autonum_.an_start);
                        dbSQL.AddWithValue("@anmax", autonum_.an_max);
                        dbSQL.AddWithValue("@annum", autonum_.an_num);
                        dbSQL.AddWithValue("@anwrap", autonum_.an_wrap);
                        dbSQL.AddWithValue("@anid", anid_);
                        dbSQL.Update(qQuery);
                        qQuery = "COMMIT";
                        dbSQL.NonQuery(qQuery);
                    }
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "UpdateAutoNum", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "UpdateAutoNum, " + exception.Message;
            }
        }

        /// <summary>
        /// Builds the counter id of an institution: 7 gives '0007_SEQ', 12345 gives '12345_SEQ'
        /// because '0000' sets only a minimum width, and null converts to 0, giving '0000_SEQ'.
        /// </summary>
        private static string makeAutoNumSeqId(int? instid_)
        {
            return Convert.ToInt32(instid_).ToString("0000") + "_SEQ";
        }

        /// <summary>
        /// Answers whether cup_ is already used on worklist worklistId_; a non-empty scalar means a
        /// row was found. On error it answers true, so a GetNext search treats the value as taken
        /// and moves on instead of issuing it.
        /// </summary>
        public static bool CupExists(string cup_, int? worklistId_)
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    dbSQL.AddWithValue("@cup", cup_);
                    dbSQL.AddWithValue("@wid", worklistId_);
                    return dbSQL.GetScalarString("Select cup_id From cups where cup_id = @cup And cup_wid = @wid") != string.Empty;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "CupExists", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "CupExists, " + exception.Message;
                return true;
            }
        }
        /// <summary>
        /// Same check against container.cont_id, answering true on error.
        /// </summary>
        public static bool ContainerExists(string container_)
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    dbSQL.AddWithValue("@cont", container_);
                    return dbSQL.GetScalarString("Select cont_id From container where cont_id = @cont") != string.Empty;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "ContainerExists", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "ContainerExists, " + exception.Message;
                return true;
            }
        }

        /// <summary>
        /// Same check against visit.v_id, answering true on error.
        /// </summary>
        public static bool VisitExists(string visit_)
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    dbSQL.AddWithValue("@visit", visit_);
                    return dbSQL.GetScalarString("Select v_id From visit where v_id = @visit") != string.Empty;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "VisitExists", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "VisitExists, " + exception.Message;
                return true;
            }
        }
        /// <summary>
        /// Same check against patient.pt_mrn, answering true on error.
        /// </summary>
        public static bool MrnExists(string mrn)
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    dbSQL.AddWithValue("@mrn", mrn);
                    return (dbSQL.GetScalarString("Select pt_mrn from patient Where pt_mrn = @mrn") != string.Empty);
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "MrnExists", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "MrnExists, " + exception.Message;
                return true;
            }
        }

        /// <summary>
        /// Same check against samples.s_accno, answering true on error.
        /// </summary>
        public static bool AccnoExists(string accno)
        {
            try
            {
                AutoNumberModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    dbSQL.AddWithValue("@accno", accno);
                    return dbSQL.GetScalarString("Select s_accno From samples Where s_accno = @accno") != string.Empty;
                }
            }
            catch (Exception exception)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "AccnoExists", exception.Message);
                AutoNumberModel.Status.Status = eDbStatus.Error;
                AutoNumberModel.Status.Message = "AccnoExists, " + exception.Message;
                return true;
            }
        }

        /// <summary>
        /// Adds one to an_num and wraps to 1 when the result equals an_max as text. With an_num 41
        /// and an_max 9999 it returns '42'; with an_num 9998 the sum is 9999, so it returns '1', or
        /// an empty string when allowWrap_ is false. an_max itself is never returned.
        /// </summary>
        private static string incrementNextNum(DataRow dr, bool allowWrap_)
        {
            int iNextact = Convert.ToInt32(dr["an_num"]);
            iNextact++;
            if (iNextact.ToString() == dr["an_max"].ToString())
            {
                iNextact = 1;
                if (!allowWrap_) return string.Empty;
            }
            return iNextact.ToString();
        }

        /// <summary>
        /// Plain increment with no bound; callers compare the result with an_max themselves. A
        /// non-numeric or out-of-range an_num makes Convert.ToInt32 throw, which the caller's catch
        /// turns into an empty result.
        /// </summary>
        private static string incrementNextNum(DataRow dr)
        {
            int iNextact = Convert.ToInt32(dr["an_num"]);
            iNextact++;
            return iNextact.ToString();
        }
    }
}
