/*
 * Keeps a process-wide cache of print orders and writes changes to the printorder, xtspo and xrspr
 * tables. Each order holds an ordered list of tests, and each test holds an ordered list of
 * results. ReadPersistent fills the cache incrementally: it rereads only orders whose lastmodified
 * is at or after the stored watermark (or is null), drops their cached copies and rebuilds them
 * from one joined query. The lookup and combo helpers read only the cache, so they find nothing
 * until ReadPersistent or a write has put orders there. AddTest and InsertOrUpdate write through
 * one MySqlClientProxy per call, then update the cache, which broadcasts kvPersistent.PrintOrder;
 * failures are logged and recorded in the static Status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MySqlClient;
using xEngine.Framework;
using xWidgets;
using System.Data.SqlClient;
using static QSEnv;

namespace peldaBex
{
    #region Model

    public class PrintOrderModel
    {
        #region Declarations
        /// <summary>
        /// Watermark for incremental reads: the largest lastmodified seen in the last non-empty
        /// ReadPersistent result, or MinValue so that the next read loads every order.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;
        public PrintOrderDto Dto { get; set; }
        public List<PrintOrderDto> lDto { get; set; } = new List<PrintOrderDto>();
        #endregion
        #region Persistent Data (Static)

        /// <summary>
        /// Only rewinds the watermark and keeps the cache, so the next ReadPersistent rereads every
        /// order from the database.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
        }
        /// <summary>
        /// Appends, then re-sorts the whole cache by po_name so combo lists built from it stay
        /// alphabetical, then notifies listeners.
        /// </summary>
        private static void AddPersistent(PrintOrderDto dto_)
        {
            Persistent.Add(dto_);
            Persistent.Sort((x, y) => x.po_name.CompareTo(y.po_name));
            PersistentBroadcast.Broadcast(kvPersistent.PrintOrder);
            return;
        }

        /// <summary>
        /// Removal uses the list's default equality for PrintOrderDto, and listeners are notified
        /// even when nothing matched.
        /// </summary>
        private static void DeletePersistent(PrintOrderDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.PrintOrder);
            return;
        }

        /// <summary>
        /// Removing and re-adding re-sorts the entry if its name changed and sends one broadcast
        /// through AddPersistent; a DTO that was not cached is simply added.
        /// </summary>
        private static void UpdatePersistent(PrintOrderDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
            return;
        }
        /// <summary>
        /// Replaced at the start of each of ReadPersistent, AddTest and InsertOrUpdate, so it
        /// reflects only the most recent of those calls.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        public static List<PrintOrderDto> Persistent = new List<PrintOrderDto>();
        /// <summary>
        /// Returns the cache after merging in orders changed since the watermark, or an empty list
        /// on error.
        /// </summary>
        public static List<PrintOrderDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    var model_ = new PrintOrderModel();

                    // Works on a copy so that a failure partway through leaves Persistent
                    // untouched; the copy is swapped in only at the end.
                    if (Persistent.Count > 0)
                    {
                        model_.lDto = Persistent.ToList();
                    }

                    // One row per order, test and result combination; the LEFT JOINs keep orders
                    // with no tests and tests with no results, with null link columns. Results are
                    // joined on x_tspid = test id, which is what the insert code writes. The ORDER
                    // BY delivers each group's rows in display order, and rows with a null
                    // lastmodified come back on every read.
                    var dt = dbSQL.DtQuery($@"SELECT po.po_id,po.po_name,po.lastmodified,po.facility,
ts.ts_code,ts.ts_name,tp.x_idx,tp.x_pid,tp.x_pts,tp.x_ptsorder,
rs.rs_code,rs.rs_name,rp.x_idx,rp.x_poid,rp.x_rs,rp.x_rsord,rp.x_tspid
FROM printorder po
LEFT JOIN xtspo tp ON tp.x_pid = po.po_id
LEFT JOIN teststatic ts ON ts_id = tp.x_pts
LEFT JOIN xrspr rp ON rp.x_tspid = tp.x_pts AND rp.x_poid = po.po_id
LEFT JOIN resultstatic rs ON rs.rs_id = rp.x_rs
WHERE (po.lastmodified >= '{DbLastModified.ToMySqlDateTimeString()}' OR po.lastmodified IS NULL)
ORDER BY po.po_id, tp.x_ptsorder,rp.x_rsord");

                    if (dt.Rows.Count > 0)
                    {
                        // Next watermark: rows stamped 10:00 and 10:05 give 10:05. If every
                        // returned row has a null lastmodified, Compute yields DBNull and the
                        // current time is used. Because the WHERE uses >=, orders stamped exactly
                        // at the watermark are read again next time.
                        var objMaxdt = dt.Compute("MAX(lastmodified)", null);
                        var newLastModified = (objMaxdt == DBNull.Value ? DateTime.Now : (DateTime)objMaxdt);

                        // Anonymous types compare by value, so Distinct yields each order id once
                        // even though one order spans many joined rows.
                        var poIdList = (from t in dt.AsEnumerable()
                                        select new { poid = t.Field<int?>("po_id") }).Distinct().ToList();

                        foreach (var itm in poIdList)
                        {
                            // Never empty, because each id was taken from these same rows;
                            // CopyToDataTable throws on an empty sequence.
                            var _dtFilter1 =
                                (from t in dt.AsEnumerable()
                                 where t.Field<int?>("po_id") == itm.poid
                                 select t).CopyToDataTable();

                            // Drops the cached copy of this order so that the rows below rebuild
                            // it from current data.
                            model_.lDto.RemoveAll(p => p.po_id == itm.poid);
                            // The order's own columns repeat on every row of the group, so the
                            // first row is enough.
                            var dto1 = model_.Init(_dtFilter1.Rows[0]);
                            // An order with no tests yields a single group with a null x_pts; for
                            // int? the test null == null is true, so that group still finds its
                            // row.
                            var tsIdList = (from t in _dtFilter1.AsEnumerable()
                                            select new { tsid = t.Field<int?>("x_pts") }).Distinct().ToList();
                            foreach (var ts in tsIdList)
                            {
                                var _dtFilter2 =
                                    (from t in _dtFilter1.AsEnumerable()
                                     where t.Field<int?>("x_pts") == ts.tsid &&
                                           t.Field<int?>("po_id") == itm.poid
                                     select t).CopyToDataTable();

                                // InitTest takes the test columns from the group's first row.
                                // InitResult receives the whole group, already sorted by x_rsord,
                                // and what it returns is appended to that test's resultlist.
                                var dto2 = model_.InitTest(_dtFilter2.Rows[0]);
                                dto2.resultlist.AddRange(model_.InitResult(_dtFilter2));
                            }
                        }
                        // Advanced only after every order was rebuilt, so an exception above keeps
                        // the old watermark and the same rows are read again next time.
                        DbLastModified = newLastModified;
                    }

                    // When the query returned no rows, this is just the unchanged copy of the
                    // cache.
                    Persistent = model_.lDto;
                    return Persistent;
                }
            }
            catch (Exception e_)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PrintOrderModel-Persistent", e_.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = ("PrintOrderModel-Persistent, " + e_.Message);
            }

            // Reached only after an exception; Persistent keeps its previous contents.
            return new List<PrintOrderDto>();
        }

        /// <summary>
        /// Builds a new list with one Clone per entry, so adding to or removing from the result
        /// leaves the source list as it is.
        /// </summary>
        public static List<PrintOrderDto> Clone(List<PrintOrderDto> other_)
        {
            var cloneList = new List<PrintOrderDto>();
            foreach (var poDto in other_)
                cloneList.Add(poDto.Clone(poDto));

            return cloneList;
        }

        /// <summary>
        /// Cache lookup by the row's po_id; returns null when that order is not cached.
        /// </summary>
        public static PrintOrderDto FromDataRow(DataRow dr)
        {
            var results = Persistent.Find(p => p.po_id == dr.ToInt("po_id"));
            return results;
        }

        public static PrintOrderDto FromId(int? id_)
        {
            return Persistent.Find(p => p.po_id == id_);
        }

        /// <summary>
        /// Returns only the first cached order for the facility, or null if none matches.
        /// </summary>
        public static PrintOrderDto FromFacility(int? facility_)
        {
            return Persistent.Find(p => p.facility == facility_);
        }
        #region DropDownSets
        /// <summary>
        /// Builds combo options over the whole cache, showing name, facility, city and state, and
        /// passes the facility column and id to the widget. Without opts, the Select placeholder is
        /// the extra entry; otherwise the given DTOs are, and each must have a po_id. Non-empty
        /// string arguments override the default display settings.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "",
                                    string DropDownColumnsHeaders = "", List<PrintOrderDto> opts = null)
        {
            var ret_ = new ExCb();
            ret_.DisplayMember = "po_name";
            ret_.ValueMember = "po_id";
            ret_.DropDownColumns = "po_name,pofname,pofcity,pofstate";
            ret_.DropDownColumnsHeaders = "Name\r\nFacility\r\nCity\r\nState";
            ret_.FacilityCol = "facility";
            ret_.FacilityId = facility;

            if (opts == null)
            {
                ret_.Opts = new List<int>() { PrintOrderDto.Select.po_id.Value };
                ret_.Bs = ModelBs.MakeBs(Persistent, new List<PrintOrderDto>() { PrintOrderDto.Select });
            }
            else
            {
                var opts_ = new List<int>();
                foreach (var dt in opts)
                    opts_.Add(dt.po_id.Value);

                ret_.Opts = opts_;
                ret_.Bs = ModelBs.MakeBs(Persistent, opts);
            }

            if (!string.IsNullOrEmpty(DisplayMember))
                ret_.DisplayMember = DisplayMember;

            if (!string.IsNullOrEmpty(DropDownColumns))
                ret_.DropDownColumns = DropDownColumns;

            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
                ret_.DropDownColumnsHeaders = DropDownColumnsHeaders;

            return ret_;
        }

        /// <summary>
        /// Expects both the order and the test to be cached: Find returns null for a missing one,
        /// and the next member access then throws.
        /// </summary>
        public static int? TestOrder(int? po, int? testid)
        {
            var pye = Persistent.Find(p => p.po_id == po);
            return pye.testlist.Find(t => t.x_pts == testid).x_ptsorder;
        }

        /// <summary>
        /// Returns null when the test is not on the order, but the order itself and the result on
        /// that test must be present.
        /// </summary>
        public static int? ResultOrder(int? po, int? Tsid_, int? Rsid_)
        {
            var pye = Persistent.Find(p => p.po_id == po);
            var tye = pye.testlist.Find(t => t.x_pts == Tsid_);
            if (tye == null)
                return null;
            return tye.resultlist.Find(r => r.x_rs == Rsid_).x_rsord;
        }
        #endregion

        #endregion
        #region Database
        /// <summary>
        /// Appends one test to every cached order, placed after the order's highest test order
        /// (tests ordered 1, 2, 3 get 4). When fIncludeResults is set, it also links each of the
        /// test's results, numbered from 1 in resultsList order. Orders are saved and cached one at
        /// a time, so an exception partway leaves earlier orders updated and later ones not.
        /// </summary>
        public static void AddTest(TestsDto dtoTest, bool fIncludeResults = false)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    // Iterates over a copy because UpdatePersistent removes and re-adds entries in
                    // Persistent, which would break enumeration of the live list.
                    foreach (var dto in Persistent.ToList())
                    {
                        // Every statement reuses the same parameter names, so the previous
                        // statement's parameters are cleared first.
                        dbSQL.ClearParameters();

                        var dtoPoR = new TestPoDto()
                        {
                            x_pid = dto.po_id,
                            x_pts = dtoTest.ts_id
                        };

                        dtoPoR.x_ptsorder = dto.testlist.Max(t => t.x_ptsorder) + 1;

                        var sQuery =
                        $@"Insert Into xtspo 
Set x_pid={dbSQL.SetAndAdd("@Xpid", dtoPoR.x_pid, dbSQL)}
,x_pts={dbSQL.SetAndAdd("@Pts", dtoPoR.x_pts, dbSQL)}
,x_ptsorder={dbSQL.SetAndAdd("@Ptorder", dtoPoR.x_ptsorder, dbSQL)}";

                        // The key returned by Insert is kept as x_idx, the key that
                        // InsertOrUpdate's update statements match on.
                        dtoPoR.x_idx = dbSQL.Insert(sQuery);

                        if (fIncludeResults)
                        {
                            var iSeq = 1;
                            foreach (var result in dtoTest.resultsList)
                            {
                                dbSQL.ClearParameters();

                                // x_tspid holds the test id rather than the xtspo row key, which
                                // is how ReadPersistent's join pairs results with tests.
                                var dtoRsPok = new ResultPoDto()
                                {
                                    x_rs = result.rs_id,
                                    x_poid = dto.po_id,
                                    x_tspid = dtoTest.ts_id,
                                    x_rsord = iSeq++
                                };

                                sQuery = $@"Insert Into xrspr 
Set x_poid ={dbSQL.SetAndAdd("@Xpoid", dtoRsPok.x_poid, dbSQL)}
, x_tspid= {dbSQL.SetAndAdd("@Xtspid", dtoRsPok.x_tspid, dbSQL)}
, x_rs = {dbSQL.SetAndAdd("@Xrs", dtoRsPok.x_rs, dbSQL)}
, x_rsord = {dbSQL.SetAndAdd("@Xrsord", dtoRsPok.x_rsord, dbSQL)}";
                                dtoRsPok.x_idx = dbSQL.Insert(sQuery);
                                dtoPoR.resultlist.Add(dtoRsPok);
                            }
                        }

                        dto.testlist.Add(dtoPoR);
                        // Re-sorts and broadcasts once for each order touched.
                        PrintOrderModel.UpdatePersistent(dto);
                    }
                }
            }
            catch (Exception e_)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PrintOrderModel-AddTest", e_.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = ("PrintOrderModel-AddTest, " + e_.Message);
            }
        }


        /// <summary>
        /// Persists one order according to its Status, together with its tests and results, then
        /// updates the cache. New inserts the header, then each test link and its result links,
        /// marking each Existing once stored. Dirty updates each row by its key. Delete removes the
        /// link rows and then the header. Any other status does nothing.
        /// </summary>
        public static void InsertOrUpdate(PrintOrderDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // With fNew true, SetQuery adds no WHERE, giving an INSERT ... SET
                            // statement; the key returned by Insert becomes po_id.
                            dto_.po_id = dbSQL.Insert(SetQuery(dto_, dbSQL, "Insert Into printorder ", true));
                            if (dto_.po_id > 0)
                            {
                                dto_.Status = eStatus.Existing;

                                foreach (var tye in dto_.testlist)
                                {                                   
                                    dbSQL.ClearParameters(); 

                                    var sQuery = $@"Insert Into xtspo 
                                     Set x_pid = {dbSQL.SetAndAdd("@Pid", dto_.po_id, dbSQL)}
                                    , x_pts={dbSQL.SetAndAdd("@Pts", tye.x_pts, dbSQL)}
                                    , x_ptsorder = {dbSQL.SetAndAdd("@Ptorder", tye.x_ptsorder, dbSQL)}";

                                    tye.x_idx = dbSQL.Insert(sQuery);
                                    // A negative key ends the call here, so the order is not
                                    // cached and rows already inserted stay in place.
                                    if (tye.x_idx < 0)
                                        return;

                                    tye.Status = eStatus.Existing;


                                    foreach (var rye in tye.resultlist)
                                    {
                                        dbSQL.ClearParameters();

                                        sQuery = $" Insert Into xrspr "
                                                + Environment.NewLine
                                                 + $"         Set x_poid={dbSQL.SetAndAdd("@Xpoid", dto_.po_id, dbSQL)}"
                                                + Environment.NewLine
                                                 + $"        , x_tspid={dbSQL.SetAndAdd("@Xtspid", tye.x_pts, dbSQL)}"
                                                + Environment.NewLine
                                                 + $"        , x_rs={dbSQL.SetAndAdd("@Xrs", rye.x_rs, dbSQL)}"
                                                + Environment.NewLine
                                                + $"        , x_rsord={dbSQL.SetAndAdd("@Xrsord", rye.x_rsord, dbSQL)}";

                                        rye.x_idx = dbSQL.Insert(sQuery);
                                        if (rye.x_idx < 0)
                                            return;

                                        rye.Status = eStatus.Existing;
                                    }
                                }
                            }
                            AddPersistent(dto_);
                            break;

                        case eStatus.Dirty:
                            // Link rows are rewritten only if the header update succeeded, while
                            // the cache refresh below runs in either case.
                            if (dbSQL.Update(SetQuery(dto_, dbSQL, "Update printorder ", false)))
                            {
                                dto_.Status = eStatus.Existing;

                                foreach (var tye in dto_.testlist)
                                {
                                    dbSQL.ClearParameters();

                                    // Rows are matched on x_idx, the key stored when the link was
                                    // inserted, so each test here must already have an xtspo row.
                                    var sQuery = $@"Update xtspo 
                                     Set x_pid = {dbSQL.SetAndAdd("@Pid", dto_.po_id, dbSQL)}
                                    , x_pts={dbSQL.SetAndAdd("@Pts", tye.x_pts, dbSQL)}
                                    , x_ptsorder={dbSQL.SetAndAdd("@Ptorder", tye.x_ptsorder, dbSQL)}
                                    Where x_idx={dbSQL.SetAndAdd("@Idx", tye.x_idx, dbSQL)}";

                                    if (dbSQL.Update(sQuery) == false)
                                        return;

                                    tye.Status = eStatus.Existing;

                                    foreach (var rye in tye.resultlist)
                                    {
                                        dbSQL.ClearParameters();

                                        sQuery = $" update xrspr "
                                                + Environment.NewLine
                                                 + $"         Set x_poid={dbSQL.SetAndAdd("@Xpoid", dto_.po_id, dbSQL)}"
                                                + Environment.NewLine
                                                 + $"        , x_tspid={dbSQL.SetAndAdd("@Xtspid", tye.x_pts, dbSQL)}"
                                                + Environment.NewLine
                                                 + $"        , x_rs={dbSQL.SetAndAdd("@Xrs", rye.x_rs, dbSQL)}"
                                                + Environment.NewLine
                                                + $"        , x_rsord={dbSQL.SetAndAdd("@Xrsord", rye.x_rsord, dbSQL)}"
                                                + Environment.NewLine
                                                + $"        Where x_idx={dbSQL.SetAndAdd("@Idx", rye.x_idx, dbSQL)}";

                                        if (dbSQL.Update(sQuery) == false)
                                            return;

                                        rye.Status = eStatus.Existing;
                                    }
                                }
                            }
                            UpdatePersistent(dto_);
                            break;

                        case eStatus.Delete:
                            // Link rows are removed before the header row, and the cached DTO is
                            // dropped afterwards.
                            dbSQL.Delete($"Delete From xtspo Where x_pid = {dto_.po_id}");
                            dbSQL.Delete($"Delete From xrspr Where x_poid = {dto_.po_id}");
                            dbSQL.Delete($"Delete From printorder Where po_id = {dto_.po_id}");
                            DeletePersistent(dto_);
                            break;
                    }
                }
            }
            catch (Exception e_)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PrintOrderModel-InsertOrUpdate", e_.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = ("PrintOrderModel-InsertOrUpdate, " + e_.Message);
            }
        }

        /// <summary>
        /// Appends the SET list to the given INSERT or UPDATE prefix, using the placeholders
        /// SetAndAdd returns; only an update (fNew false) gets the WHERE on po_id.
        /// </summary>
        private static string SetQuery(PrintOrderDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += @" Set po_name = " + dbSQL.SetAndAdd("@Name", Dto_.po_name, dbSQL);
            sQuery += @" ,lastmodified = " + dbSQL.SetAndAdd("@DTlastmodified", Dto_.lastmodified, dbSQL);
            sQuery += @" ,facility = " + dbSQL.SetAndAdd("@Facility", Dto_.facility, dbSQL);
            if (fNew == false)
                sQuery += @" Where po_id = " + dbSQL.SetAndAdd("@ID", Dto_.po_id, dbSQL);
            return sQuery;
        }
        #endregion
    }
    #endregion
}
