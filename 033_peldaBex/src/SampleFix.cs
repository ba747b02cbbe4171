/*
 * Repairs the statuses of one sample's results, of its orders and of the sample itself in the
 * database, keyed by sample id. FixSample loads the sample's V, R, S and C results into the shared
 * resultList and marks orders with no live result D. For each result code that occurs more than
 * once, it keeps one result and marks the rest D through SetToDeleted. It writes the changed
 * entries back, then recomputes each order from its results and the sample from its orders. If the
 * reread sample is V, FixVerifiedSample marks D every remaining non-V result that no live order
 * covers.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex;
public static class SampleFix
{
    /// <summary>
    /// These are working state shared by every call. FixSample clears resultList before loading and
    /// SetToDeleted reads it, so SetToDeleted only sees entries loaded by the current FixSample
    /// call.
    /// </summary>
    static PatientHelper ph = new PatientHelper();
    static string query = string.Empty;
    static Sample sample;
    static List<ResultList> resultList = [];

    /// <summary>
    /// The steps run in a fixed order: results are deduplicated before orders are recomputed, and
    /// orders before the sample, because each step reads the statuses the one before it wrote.
    /// </summary>
    public static void FixSample(int sid)
    {
        resultList.Clear();
        sample = ph.readSample(sid);
        query = $"Select Count(*) From orders where o_sid ={sid}";
        // A sample with no order rows at all is marked D, both on the loaded object and in the
        // table, and none of the later steps run.
        if (ph.genericCountQuery(query) == 0)
        {
            sample.s_status.Set("D");
            ph.genericNonQuery($"Update samples Set s_status='D' Where s_id={sid} ");
            return;
        }
        query = "Select rs_code, r_status, r_id, r_sid, r_raw, r_dtresultin FROM results LEFT JOIN resultstatic ON rs_id = r_rsid " +
            $"WHERE r_sid = {sample.s_id.Get()} AND r_status IN('V', 'R', 'S','C') ";
        var results = ph.genericDtQuery(query);
        // Each row becomes an Existing entry, and only entries later switched to Dirty are written
        // back. The as-casts turn null rs_code or r_raw into null, while the direct casts need
        // non-null r_status, r_id and r_dtresultin.
        foreach (System.Data.DataRow drow in results.Rows)
        {
            ResultList RList = new()
            {
                rs_code = drow["rs_code"] as string,
                r_status = (string)drow["r_status"],
                r_id = (int)drow["r_id"],
                r_sid = sid,
                r_raw = drow["r_raw"] as string,
                r_dtresulin = (DateTime)drow["r_dtresultin"],
                status = eStatus.Existing,
            };
            resultList.Add(RList);
        }

        query = "SELECT o_id, o_testid, o_sid FROM orders LEFT JOIN xtsrs ON x_ts = o_testid " +
            $"Where o_sid = {sid} " +
            "GROUP BY o_id";
        var orderList = ph.genericDtQuery(query);
        // An order whose test maps through xtsrs to no non-D result of this sample is marked D
        // here, before deduplication.
        foreach (System.Data.DataRow drow in orderList.Rows)
        {
            query = "SELECT Count(*) FROM results " +
                $"LEFT JOIN xtsrs ON x_ts = {(int)drow["o_testid"]} " +
                $"WHERE r_sid = {(int)drow["o_sid"]} AND r_rsid = x_rs And r_status != 'D'";
            var count = ph.genericCountQuery(query);
            if (count == 0)
            {
                query = $"Update orders Set o_status = 'D' Where o_id = {(int)drow["o_id"]}";
                ph.genericNonQuery(query);
            }
        }

        // Only result codes with more than one V, R, S or C row come back here; a code with a
        // single result is left untouched.
        query = "SELECT rs_code,r_id, r_sid, COUNT(*) FROM results LEFT JOIN resultstatic ON rs_id = r_rsid " +
                $"WHERE r_sid = {sample.s_id.Get()} AND r_status IN('V', 'R', 'S','C') " +
                "GROUP BY rs_code HAVING COUNT(*) > 1 ";
        results = ph.genericDtQuery(query);
        foreach (System.Data.DataRow rrow in results.Rows)
        {
            // The entries in foundRRows are the same objects as in resultList, so changes made
            // through this list are what the write-back loop later finds as Dirty.
            var foundRRows = resultList.FindAll(rl => rl.rs_code == rrow["rs_code"].ToString());
            // If V exist, set any others to dirty
            var foundVs = foundRRows.FindAll(dl=> dl.r_status == "V");
            // The priority is V, then S, then C. Once a V is kept, SetToDeleted has already marked
            // every other entry of the code D, so the S and C searches below find nothing. A code
            // with only R rows matches no branch.
            if (foundVs.Count > 0)
            {
                // If we found more than 1 V result and one has data, all the others need to be set to dirty
                if (foundVs.Count > 1)
                {
                    // Among several V results, the last one with raw data wins. V results without
                    // raw data are marked D; if no V has data, the first V is kept.
                    bool foundVwData = false;
                    int VwDatadRid = -1;
                    // Example: Vs with ids 5 (no raw), 7 (raw) and 9 (raw). Id 5 is marked D,
                    // VwDatadRid ends at 9, and SetToDeleted then marks 7 and every non-V entry D.
                    foreach (ResultList foundV in foundVs)
                    {
                        // Check to see if it has raw data
                        if (!string.IsNullOrEmpty(foundV.r_raw))
                        {
                            foundVwData = true;
                            VwDatadRid = foundV.r_id;
                        }
                        else
                        {
                            foundV.r_status = "D";
                            foundV.status = eStatus.Dirty;
                        }
                    }
                    // we only dirty them if we found a V with raw data already existing.
                    if (foundVwData)
                    {
                        SetToDeleted(foundRRows, VwDatadRid);
                        continue;
                    }
                    // The loop above marked every V D, so the first one has to be switched back
                    // here. Otherwise SetToDeleted would spare it while it still carried D.
                    foundVs[0].r_status = "V";
                    foundVs[0].status = eStatus.Existing;
                }
                // If we only have 1 foundV we need to dirty all other results but it
                SetToDeleted(foundRRows, foundVs[0].r_id);
            }

            // If S exists, set all others to dirty
            var foundSs = foundRRows.FindAll(dl => dl.r_status == "S");
            if (foundSs.Count > 0)
            {
                if (foundSs.Count > 1)
                {
                    bool foundS = false;
                    int foundSrid = -1;
                    foreach (ResultList S in foundSs)
                    {
                        // Keep the first S result
                        if (!foundS)
                        {
                            foundS = true;
                            foundSrid = S.r_id;
                        }
                        else
                        {
                            // the rest get set to Dirty.
                            S.r_status = "D";
                            S.status = eStatus.Dirty;
                        }
                    }
                    if (foundS)
                    {
                        // Every other entry of the code, R and C included, becomes D, and continue
                        // skips the C search for this code.
                        SetToDeleted(foundRRows, foundSrid);
                        continue;
                    }
                }
                // If we only have 1 S we need to dirty all other results but it
                SetToDeleted(foundRRows, foundSs[0].r_id);
            }

            // If C exists, set all others to dirty
            var foundCs = foundRRows.FindAll(dl => dl.r_status == "C");
            if (foundCs.Count > 0)
            {
                if (foundCs.Count > 1)
                {
                    bool foundC = false;
                    int foundCrid = -1;
                    foreach (ResultList C in foundCs)
                    {
                        // Keep the first C result
                        if (!foundC)
                        {
                            foundC = true;
                            foundCrid = C.r_id;
                        }
                        else
                        {
                            // the rest get set to Dirty.
                            C.r_status = "D";
                            C.status = eStatus.Dirty;
                        }
                    }
                    if (foundC)
                    {
                        // This is reached only when no V or S is left for the code. Example: rows
                        // C, C and R keep the first C and mark the other two D.
                        SetToDeleted(foundRRows, foundCrid);
                        continue;
                    }
                }
                // If we only have 1 C we need to dirty all other results but it
                SetToDeleted(foundRRows, foundCs[0].r_id);
            }
        }
        //We want to udpate all affected results in res, not just the one we did not find in results.
        var sampleResults = ph.readResults4SampleID(sid);
        // Each Dirty entry is copied onto the record with the same r_id from readResults4SampleID,
        // and that record is flagged Dirty before WriteDresult. Entries with no matching record
        // are skipped.
        foreach (var itm in resultList)
        {
            if (itm.status == eStatus.Dirty)
            {
                var rlist = sampleResults.Find(dr => dr.r_id.Get() == itm.r_id);
                if (rlist != null)
                {
                    rlist.r_status.Set(itm.r_status);
                    rlist.status = eStatus.Dirty;
                    ph.WriteDresult(rlist);
                }
            }
        }

        query = "SELECT o_id, o_testid, o_sid, o_status FROM orders LEFT JOIN xtsrs ON x_ts = o_testid " +
            $"Where o_sid = {sample.s_id.Get()} " +
            "GROUP BY o_id";
        orderList = ph.genericDtQuery(query);
        foreach (System.Data.DataRow drow in orderList.Rows)
        {
            query = "SELECT r_status, r_rsid FROM results " +
                $"LEFT JOIN xtsrs ON x_ts = {(int)drow["o_testid"]} " +
                $"WHERE r_sid = {sample.s_id.Get()} AND r_rsid = x_rs AND r_status != 'D' ";
            var resCount = ph.genericDtQuery(query);
            if (resCount.Rows.Count >= 1)
            {
                // An order becomes V only when every remaining result is V. Two V results give V;
                // V plus C leaves the order unchanged here.
                if (resCount.Select("r_status = 'V'").Length == resCount.Rows.Count)
                {
                    query = $"Update orders Set o_status = 'V' Where o_id = {(int)drow["o_id"]}";
                    ph.genericNonQuery(query);
                }
                // If the order is V, set its results that are not V to dirty
                if (drow["o_status"].ToString() == "V")
                {
                    var foundings = resCount.Select("r_status <> 'V'");
                    if (foundings.Length > 0)
                    {
                        foreach (var found in foundings)
                        {
                            query = $"Update results Set r_status='D' Where r_rsid={found["r_rsid"]} AND r_sid={sample.s_id.Get()}";
                            ph.genericNonQuery(query);
                        }
                    }
                }
                // Need to filter out all results that are not 'D'

                query = "SELECT r_status, r_rsid FROM results " +
                    $"LEFT JOIN xtsrs ON x_ts = {(int)drow["o_testid"]} " +
                    $"WHERE r_sid = {sample.s_id.Get()} AND r_rsid = x_rs AND r_status != 'D' ";
                resCount = ph.genericDtQuery(query);
                // The order takes its status by priority. Any S or R gives S; otherwise C without
                // V gives C; otherwise O without V gives O; otherwise no O, C or V gives D.
                // Results {C, V} match no branch and the order keeps its status.
                if (resCount.Select("r_status = 'S'").Length != 0 || resCount.Select("r_status = 'R'").Length != 0)
                {
                    query = $"Update orders Set o_status = 'S' Where o_id = {(int)drow["o_id"]}";
                    ph.genericNonQuery(query);
                }
                else if (resCount.Select("r_status = 'C'").Length != 0 && resCount.Select("r_status = 'V'").Length == 0)
                {
                    query = $"Update orders Set o_status = 'C' Where o_id = {(int)drow["o_id"]}";
                    ph.genericNonQuery(query);
                }
                else if (resCount.Select("r_status = 'O'").Length != 0 && resCount.Select("r_status = 'V'").Length == 0)
                {
                    query = $"Update orders Set o_status = 'O' Where o_id = {(int)drow["o_id"]}";
                    ph.genericNonQuery(query);
                }
                else if (resCount.Select("r_status = 'O'").Length == 0 && resCount.Select("r_status = 'C'").Length == 0 && resCount.Select("r_status = 'V'").Length == 0)
                {
                    query = $"Update orders Set o_status = 'D' Where o_id = {(int)drow["o_id"]}";
                    ph.genericNonQuery(query);
                }
            }
        }
        query = "SELECT o_id, o_testid, o_sid, o_status FROM orders LEFT JOIN xtsrs ON x_ts = o_testid " +
                    $"Where o_sid = {sample.s_id.Get()} " +
                    $"And o_status != 'D' GROUP BY o_id";
        orderList = ph.genericDtQuery(query);

        // With no live orders the sample is not V; it falls through to D below.
        if (orderList.Rows.Count > 0 && orderList.Select("o_status = 'V'").Length == orderList.Rows.Count)
        {
            query = $"Update samples Set s_status = 'V' where s_id ={sample.s_id.Get()}";
            ph.genericNonQuery(query);
        }
        else if (orderList.Select("o_status = 'S'").Length != 0)
        {
            query = $"Update samples Set s_status = 'S' where s_id ={sample.s_id.Get()}";
            ph.genericNonQuery(query);
        }
        else if (orderList.Select("o_status = 'C'").Length != 0 && orderList.Select("o_status = 'V'").Length == 0)
        {
            query = $"Update samples Set s_status = 'C' where s_id ={sample.s_id.Get()}";
            ph.genericNonQuery(query);
        }
        else if (orderList.Select("o_status = 'O'").Length != 0 && orderList.Select("o_status = 'V'").Length == 0)
        {
            query = $"Update samples Set s_status = 'O' where s_id ={sample.s_id.Get()}";
            ph.genericNonQuery(query);
        }
        else if (orderList.Select("o_status = 'O'").Length == 0 && orderList.Select("o_status = 'C'").Length == 0 && orderList.Select("o_status = 'V'").Length == 0)
        {
            query = $"Update samples Set s_status = 'D' where s_id ={sample.s_id.Get()}";
            ph.genericNonQuery(query);
        }


        // Now we need to check that every Order has a result and vice versa
        sample = ph.readSample(sid);
        if (sample.s_status.Get() == "V")
        {
            FixVerifiedSample(sid);
        }
    }
    /// <summary>
    /// This method does not check the sample's status itself, and it uses its own helper and locals
    /// rather than the static fields. If no non-D order exists, nothing changes.
    /// </summary>
    public static void FixVerifiedSample(int sid)
    {
        var ph = new PatientHelper();
        string query = "SELECT o_id, o_testid, o_sid, o_status FROM orders LEFT JOIN xtsrs ON x_ts = o_testid " +
                    $"Where o_sid = {sid} " +
                    $"And o_status != 'D' ";
        var dtOrders = ph.genericDtQuery(query);
        if (dtOrders.Rows.Count == 0)
            return;

        query = $"SELECT r_id, r_status, x_ts FROM results LEFT JOIN xtsrs on x_rs = r_rsid WHERE r_sid = {sid} AND r_status NOT IN('V','D')";
        var dtResults = ph.genericDtQuery(query);
        foreach (System.Data.DataRow drow in dtResults.Rows)
        {
            // A result survives only when x_ts names the test of a live order. A null x_ts,
            // meaning no mapping, or a test that is not ordered marks the result D.
            if (drow["x_ts"] != DBNull.Value)
            {
                var filt = $"o_testid = {drow["x_ts"]}";
                if (dtOrders.Select(filt).Length != 0)
                    continue;
            }

            ph.genericNonQuery($"UPDATE results set r_status = 'D' WHERE r_id = {drow["r_id"]}");
        }
    }
    /// <summary>
    /// Marks every entry except the one with r_id rid as D and Dirty, and makes the same change on
    /// the resultList entry with that id. Example: ids {3, 4, 8} with rid 4 mark 3 and 8.
    /// </summary>
    private static void SetToDeleted(List<ResultList> list, int rid)
    {
        foreach (var itm in list)
        {
            if (itm.r_id != rid)
            {
                var foundRa = resultList.Find(rl => rl.r_id == itm.r_id);
                if (foundRa != null)
                {
                    foundRa.r_status = "D";
                    foundRa.status = eStatus.Dirty;

                }
                itm.r_status = "D";
                itm.status = eStatus.Dirty;
            }
        }
    }
    /// <summary>
    /// An in-memory copy of one results row. status starts Existing and turns Dirty when
    /// deduplication changes r_status, which is what selects the entry for write-back.
    /// </summary>
    private class ResultList
    {
        public string rs_code { get; set; }
        public string r_status { get; set; }
        public int r_id { get; set; }
        public int r_sid { get; set; }

        public string r_raw { get; set; }

        public DateTime r_dtresulin { get; set; }
        public eStatus status { get; set; }
    }
}
