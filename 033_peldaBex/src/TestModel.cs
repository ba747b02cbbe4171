/*
 * Keeps a process-wide cache of test definitions and their linked result definitions, loaded from
 * teststatic and its joined result and container tables, and writes edited tests and their child
 * rows back to MySQL. ReadPersistent refreshes the cache incrementally: it remembers the newest
 * ts_lastmodified it has seen, re-reads only rows at or after that time, swaps those tests into
 * the static Persistent list and links each one to result objects taken from
 * ResultsModel.Persistent. Lookup helpers such as FromTid, FromRid, IsOrderable and HasResult
 * search those static lists, and some can refresh them first. InsertOrUpdate drives saving: each
 * DTO's Status (New, Dirty or Delete) selects an INSERT, UPDATE or DELETE built by the Set*Query
 * helpers, then child helpers save results, ranges, alpha codes, calculations and cutoffs before
 * the cache is updated and broadcast. Most write methods catch exceptions, log them, record them
 * in the static Status object and return false.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using xEngine;
using xEngine.Framework;
using xWidgets;
using MySqlClient;

using System.ComponentModel.DataAnnotations;


namespace peldaBex
{
    /// <summary>
    /// This class wraps all tests and their results into one object.
    /// All results associated with each test are also stored in a list of all results.
    /// </summary>
    public class TestModel
    {
        /// <summary>
        /// Kinds of result value, from None through NoResult; declaration order gives each name its
        /// underlying int, starting at 0 for None.
        /// </summary>
        public enum eResultTypes
        {
            None,
            Numeric,
            Alpha,
            Calculated,
            Text,
            PDF,
            Tiff,
            Jpg,
            BMP,
            Dicom,
            Drug,
            Threshold,
            NoResult
        }
        #region PROPERTIES
        public TestsDto Dto{ get; set; }

        /// <summary>
        /// Working list of tests for one ReadPersistent pass: it starts as a copy of Persistent,
        /// loses the tests being re-read, is filled by TestModelExtensions.Init, and is then copied
        /// back into Persistent.
        /// </summary>
        public List<TestsDto> lDto { get; set; } = new List<TestsDto>();
        /// <summary>
        /// Working list of result definitions for the same pass; ReadPersistent removes any entry
        /// with the same rs_id before adding one, so each id appears once.
        /// </summary>
        public List<ResultsDto> lrDto { get; set; } = new List<ResultsDto>();
        #endregion

        #region STATIC PROPERTIES
        /// <summary>
        /// High-water mark of ts_lastmodified from the last successful read. MinValue makes the
        /// next ReadPersistent fetch every test; otherwise it fetches only tests modified at or
        /// after this instant, plus any with no timestamp.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// Process-wide cache of every test read so far. Each successful ReadPersistent assigns a
        /// new list here, so code holding an earlier reference keeps the older snapshot.
        /// </summary>
        public static List<TestsDto> Persistent = new List<TestsDto>();
        /// <summary>
        /// Outcome of the most recent write call. Several write methods replace it with a new
        /// DataBaseStatus on entry; on an exception they set its Status to Error and put the method
        /// name and exception message in Message.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// Process-wide cache of result definitions, filled by ReadPersistent with the objects it
        /// finds in ResultsModel.Persistent.
        /// </summary>
        public static List<ResultsDto> PersistentResults = new List<ResultsDto>();
        #endregion

        /// <summary>
        /// Forces the next ReadPersistent to do a full read by rewinding the high-water mark and
        /// emptying the test cache. PersistentResults is left as it is; the next read replaces its
        /// entries one rs_id at a time.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        /// <summary>
        /// The static test in persistent.
        /// We read in the entire model of tests and orderabled
        /// </summary>
        /// <returns></returns>
        public static List<TestsDto> ReadPersistent()
        {
            // Saved so the catch block can roll the high-water mark back if anything below throws
            // after it has been advanced.
            var prevLastModified = DbLastModified;
            try
            {
                // The LEFT JOINs give one row per test and result pair, plus the primary
                // container's type and notes; a test with no results still yields one row with
                // null rs_* columns. Example: if the newest row of the last read was stamped
                // 10:05, this call fetches only rows stamped 10:05 or later, so tests stamped
                // exactly 10:05 come back again.
                var sQuery = $@"SELECT ts.*, rs.*, cs.cs_type,cs.cs_notes
FROM teststatic ts
LEFT JOIN xtsrs xt ON xt.x_ts = ts.ts_id
LEFT JOIN resultstatic rs ON rs.rs_id = xt.x_rs
LEFT JOIN containerstatic cs ON cs.cs_id = ts.ts_primarycontainer 
WHERE (ts_lastmodified >= '{DbLastModified.ToMySqlDateTimeString()}' OR ts_lastmodified IS NULL)";

                // One proxy per call; the using block disposes it on the normal return and when an
                // exception leaves the block.
                using (var dbSql = new MySqlClientProxy())
                {
                    // Used only as a holder for the two working lists during this pass.
                    var model = new TestModel();
                    // Copies, not the cached lists, so Persistent and PersistentResults stay
                    // untouched if the pass throws part way.
                    if (Persistent.Count > 0){ model.lDto = Persistent.ToList(); }
                    if (PersistentResults.Count > 0) { model.lrDto = PersistentResults.ToList(); }
                    var dt = dbSql.DtQuery(sQuery);
                    // With no changed rows, the high-water mark stays put and the copied caches
                    // are written straight back below.
                    if (dt.Rows.Count > 0)
                    {
                        // MAX over the fetched rows gives the new high-water mark. When every
                        // fetched row has a null ts_lastmodified, Compute returns DBNull and the
                        // current local time is used instead.
                        var max = dt.Compute("MAX(ts_lastmodified)", "");
                        DbLastModified = max == DBNull.Value ? DateTime.Now : (DateTime) max;
                        // Result objects come from ResultsModel's cache, so that cache has to be
                        // loaded already for the lookups below to find them.
                        var lResultsRead = ResultsModel.Persistent;
                        // Collapses the one-row-per-result join to one row per test. Example: a
                        // test with three results arrives as three rows and leaves as one, so Init
                        // sees each test once.
                        var dtAllTests = dt.AsEnumerable().Distinct(new DataRowComparer("ts_id")).CopyToDataTable();
                        // Cached copies of the tests read again are dropped, so Init's new entries
                        // replace them.
                        var readIds = dtAllTests.AsEnumerable().Select(r => r.ToInt("ts_id", true)).ToList();
                        model.lDto.RemoveAll(t => readIds.Contains(t.ts_id));
                        // Dependancies are created during Init.
                        TestModelExtensions.Init(model, dtAllTests);

                        // Walks every test in the working list, including cached tests not re-read
                        // this pass; for those, lDr below is empty because dt holds none of their
                        // rows.
                        foreach (var test in model.lDto)
                        {
                            // Only ever sets the flag to true; a test whose code OETestModel no
                            // longer knows keeps whatever value its DTO already had.
                            if (OETestModel.Exists(test.ts_code)) test.IsOrderable = true;

                            // This test's rows that carry a result, one per rs_id. Example: rows
                            // (ts 7, rs 3), (ts 7, rs 3) and (ts 7, null) reduce to a single row
                            // for rs 3.
                            var lDr = dt.AsEnumerable().Where(d => d.Field<int?>("ts_id") == test.ts_id)
                                .Where(d => d.Field<int?>("rs_id") != null)
                                .Distinct(new DataRowComparer("rs_id")).ToList(); 

                            // For all the tests results..
                            foreach (var itm in lDr)
                            {
                                // Let's just get the reference
                                var rTest = lResultsRead.Find(r => r.rs_id == itm.ToInt("rs_id"));

                                // The shared result object takes this test's sample type, so a
                                // result linked to several tests ends with the sample type of
                                // whichever of them is processed last.
                                rTest.SampleTypeId = test.SampleTypeId;

                                // Add all, let's not create new object in all cases.
                                test.resultsList.Add(lResultsRead.Find(r=>r.rs_id == itm.ToInt("rs_id")));
                                // Remove-then-add keeps a single entry per rs_id in the working
                                // results list and points it at the current ResultsModel object.
                                model.lrDto.RemoveAll(r => r.rs_id == rTest.rs_id);
                                model.lrDto.Add(rTest);
                            }
                        }
                    }
                    // We store all tests in persistent even if it was not dirty.
                    Persistent = model.lDto.ToList();
                    // Both caches are swapped in only after the whole pass has run; the returned
                    // list is the new Persistent itself, so changes a caller makes to it change
                    // the cache.
                    PersistentResults = model.lrDto.ToList(); 
                    return Persistent;
                }
            }
            catch (Exception ex)
            {
                // On any failure this returns an empty list and leaves Persistent as it was.
                // DbLastModified is put back to its value from before this read.
                DbLastModified = prevLastModified;
                // Only the exception message is logged; the caller gets an empty list, which looks
                // the same as a read that found no tests.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-Persistent", ex.Message);
                return new List<TestsDto>();
            }
        }
 
        /// <summary>
        /// Static, returns from list value out side if not null
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static TestsDto FromDataRow(DataRow dr)
        {
            // Looks the row's ts_id up in the cache and returns null when that test has not been
            // read.
            return Persistent.Find(p => p.ts_id == dr.ToInt("ts_id"));
        }
       
        /// <summary>
        /// Builds a combo box bound to the cached tests that shows ts_name, stores ts_id, lists
        /// code and name in its drop-down and filters rows on the facility column. Each of the
        /// three string parameters replaces its default only when it is non-empty.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "" , string DropDownColumnsHeaders = "", List<TestsDto> opts = null)
        {
            var cb = new ExCb()
            {
                DisplayMember = "ts_name",
                ValueMember = "ts_id",
                DropDownColumns = "ts_code,ts_name",
                DropDownColumnsHeaders = "Code\r\nName",
                FacilityCol = "facility",
                FacilityId = facility       
            };

            // With no explicit options, Opts holds only the id of TestsDto.Select, and that one
            // entry is also the option list passed to MakeBs.
            if (opts == null)
            {
                cb.Opts = new List<int>() {TestsDto.Select.ts_id.Value};
                cb.Bs = ModelBs.MakeBs(Persistent, new List<TestsDto>() { TestsDto.Select });
            }
            else
            {
                // Option ids keep the order of opts; every test in it needs a ts_id, since .Value
                // on a null id throws. Example: opts for tests 4 and 9 give Opts = [4, 9].
                var testIds = new List<int>();
                foreach (var test in opts)
                {
                    testIds.Add(test.ts_id.Value);
                }
                cb.Opts = testIds;
                cb.Bs = ModelBs.MakeBs(Persistent, opts);
            }

            if (!String.IsNullOrEmpty(DisplayMember))
                cb.DisplayMember = DisplayMember;

            if (!String.IsNullOrEmpty(DropDownColumns))
                cb.DropDownColumns = DropDownColumns;

            if (!String.IsNullOrEmpty(DropDownColumnsHeaders))
                cb.DropDownColumnsHeaders= DropDownColumnsHeaders;

            return cb;
        }
        /// <summary>
        /// Finds a test by id in the cache. With fRead the cache is refreshed incrementally first;
        /// a failed refresh leaves the old cache in place, so the lookup still runs against it.
        /// Returns null when nothing matches.
        /// </summary>
        public static TestsDto FromTid(int? testid_, bool fRead = false)
        {
            if(fRead) ReadPersistent();
            return Persistent.Find(t=>t.ts_id == testid_);
        }
        /// <summary>
        /// Same pattern as FromTid but matching ts_code; with duplicate codes the first cached test
        /// wins.
        /// </summary>
        public static TestsDto FromTcode(string code_, bool fRead = false)
        {
            if (fRead) ReadPersistent();
            return Persistent.Find(t => t.ts_code == code_);
        }
        /// <summary>
        /// Find all tests that contains the given result att[testid_]
        /// </summary>
        /// <param name="rDto_"></param>
        /// <returns></returns>
        public static List<TestsDto> TestsContainsResult(ResultsDto rDto_)
        {
            // Matches with ResultsDto's equality, which is reference equality unless that type
            // overrides Equals; ReadPersistent links every test that uses a given rs_id to the
            // same result object, so such a result is found in each of those tests.
            var checkList = new List<TestsDto>();
            foreach (var t in Persistent)
            {
                if (t.resultsList.Contains(rDto_)) checkList.Add(t);
            }
            return checkList;
        }
        /// <summary>
        /// Result Id
        /// </summary>
        /// <param name="rid_"></param>
        /// <param name="fRead"></param>
        /// <returns></returns>
        public static ResultsDto FromRid(int? rid_, bool fRead = false)
        {
            // Result counterpart of FromTid, searching PersistentResults by rs_id after an
            // optional refresh.
            if (fRead) ReadPersistent();
            return PersistentResults.Find(pr => pr.rs_id == rid_);
        }
        public static ResultsDto FromResCode(string code_, bool fRead = false)
        {
            // Result lookup by rs_code after an optional refresh; the first match wins.
            if (fRead) ReadPersistent();
            return PersistentResults.Find(pr => pr.rs_code == code_);
        }

        public static bool IsOrderable(string code_)
        {
            // True only when a cached test with this code has IsOrderable set, which
            // ReadPersistent does when OETestModel knows the code.
            var t = Persistent.Find(t_ =>t_.ts_code == code_ && t_.IsOrderable);
            return t != null;
        }

        public static List<TestsDto> Orderble()
        {
            // Returns a new list, but the DTOs in it are the cached objects themselves.
            return Persistent.FindAll(o => o.IsOrderable);
        }
        public static bool IsAllTestResultsOnAnyWs(int test_)
        {
            // An id that is not in the cache gives false rather than an error.
            var t = Persistent.Find(t_ => t_.ts_id == test_);
            return t == null ? false : t.AllResultsOnWorklist;
        }

        /// <summary>
        /// We want all results on any worklist, used by the results entry..
        /// </summary>
        /// <param name="testID_"></param>
        /// <returns></returns>
        public static List<ResultsDto> readAllResultsForTest(int? testId_)
        {
            // Expects the test to be cached; the returned list is the test's own resultsList, so
            // adding to or removing from it changes the cache.
            var t = Persistent.Find(t_ => t_.ts_id == testId_);
            return t.resultsList;
        }
        /// <summary>
        /// Retusn true if testid_ has the given resultid_
        /// </summary>
        /// <param name="testid_"></param>
        /// <param name="resultId_"></param>
        /// <returns></returns>
        public static bool HasResult(int? testid_, int? resultId_)
        {
            // Both ids are compared with nullable equality; the test must be in the cache because
            // tDto is used without a check.
            var tDto = Persistent.Find(t => t.ts_id == testid_);
            if(tDto.resultsList.Find(r=> r.rs_id == resultId_) != null)
            {
                return true;
            }
            return false;
        }

        public static DataTable ToDataTable(List<ReferenceRangesDto> list)
        {
            // Converts reference-range DTOs through the ToDataTable extension, passing an empty
            // string as its argument.
            return list.ToDataTable("");
        }

        public static DataTable SelectedColumns(string[] columns, string[] names, string[] newcols, string[] types)
        {
            // Mismatched column and name arrays give an empty table instead of an exception.
            if (columns.Length != names.Length)
                return new DataTable();
            // Builds a table from the whole cache, then the SelectedColumns extension picks,
            // renames and adds columns.
            var dt = Persistent.ToDataTable();
            var dtnew =  dt.SelectedColumns(columns, names, newcols, types);
            return dtnew;
        }

        public static DataTable SelectedColumns(string[] columns, string[] names)
        {
            if (columns.Length != names.Length)
                return new DataTable();

            var dt = Persistent.ToDataTable();
            var dv = new DataView(dt);
            // ToTable with distinct set to true keeps only the listed columns and drops rows that
            // become duplicates. Example: columns {ts_code, ts_name} with names {Code, Name} give
            // one row per distinct code and name pair under the new headers.
            dt = dv.ToTable(true, columns);

            for (var i = 0; i < columns.Length; i++)
            {
                // Renames by position, so names[i] has to belong to columns[i].
                dt.Columns[columns[i]].ColumnName = names[i];
            }
            return dt;
        }


        /// <summary>
        /// Writes one result definition according to its Status: New inserts and stores the
        /// returned key, Dirty updates by rs_id, Delete removes by rs_id, and any other status
        /// writes nothing and returns true. A successful insert or update marks the DTO Existing; a
        /// deleted DTO keeps Delete.
        /// </summary>
        public static bool InserOrUpdateResult(ResultDto dto_)
        {
            try
            {
                // Reset per call so Status reflects only this write.
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.rs_id = dbSql.Insert(SetResultQuery(dto_, dbSql, "Insert Into resultstatic ", true));
                            // A negative key from Insert counts as failure; the DTO then keeps
                            // status New with that negative value in rs_id.
                            if (dto_.rs_id < 0 )
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSql.Update(SetResultQuery(dto_, dbSql, "Update resultstatic ")))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            // Removes only the resultstatic row; ranges, cross-references and
                            // other child rows are not touched here.
                            if (!dbSql.Delete("Delete From resultstatic Where rs_id = " +
                                              dbSql.SetAndAdd("@IDX", dto_.rs_id, dbSql)))
                            {
                                return false;
                            }
                            break;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-InserOrUpdateResult", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "TestModel-InserOrUpdateResult, " + ex.Message;
                return false;
            }
        }
        
        /// <summary>
        /// Saves a list of reference ranges over one connection, row by row in list order, with the
        /// same per-Status rules as the single-row version. The first failure returns false at
        /// once: earlier rows stay written and marked Existing, later rows are not attempted.
        /// </summary>
        private static bool InsertOrUpdateReferenceRanges(List<ReferenceRangesDto> lDto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    // The count is read once, before the loop starts.
                    for (int i = lDto_.Count, j = 0; j < i; j++)
                    {
                        var dto_ = lDto_[j];
                        // Clears parameters the previous row left on the shared proxy, because
                        // every row reuses the same parameter names.
                        dbSql.ClearParameters();
                        switch (dto_.Status)
                        {
                            case eStatus.New:
                                dto_.refrng_id = dbSql.Insert(SetReferenceRangeQuery(dto_, dbSql, "Insert Into refrngnum ", true));
                                if (dto_.refrng_id < 0)
                                {
                                    return false;
                                }
                                dto_.Status = eStatus.Existing;
                                break;
                            case eStatus.Dirty:
                                if (!dbSql.Update(SetReferenceRangeQuery(dto_, dbSql, "Update refrngnum ")))
                                {
                                    return false;
                                }
                                dto_.Status = eStatus.Existing;
                                break;
                            case eStatus.Delete:
                                if (!dbSql.Delete("Delete From refrngnum Where refrng_id = " +
                                                  dbSql.SetAndAdd("@IDX", dto_.refrng_id, dbSql)))
                                {
                                    return false;
                                }
                                break;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-InsertOrUpdateReferenceRange", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "TestModel-InsertOrUpdateReferenceRange, " + ex.Message;
                return false;
            }
        }
        
        /// <summary>
        /// Single-row form that InsertOrUpdate calls for each reference range; every call opens its
        /// own connection.
        /// </summary>
        private static bool InsertOrUpdateReferenceRange(ReferenceRangesDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.refrng_id = dbSql.Insert(SetReferenceRangeQuery(dto_, dbSql, "Insert Into refrngnum ", true));
                            if (dto_.refrng_id < 0)
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSql.Update(SetReferenceRangeQuery(dto_, dbSql, "Update refrngnum ")))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            if (!dbSql.Delete("Delete From refrngnum Where refrng_id = " +
                                              dbSql.SetAndAdd("@IDX", dto_.refrng_id, dbSql)))
                            {
                                return false;
                            }
                            break;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-InsertOrUpdateReferenceRange", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "TestModel-InsertOrUpdateReferenceRange, " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Public list form for delta ranges, following the same row-by-row pattern as
        /// InsertOrUpdateReferenceRanges and stopping at the first failed row.
        /// </summary>
        public static bool InsertOrUpdateDeltaRange(List<DeltaRangesDto> lDto)
        {
            try
            {
                using (var dbSql = new MySqlClientProxy())
                {
                    for (int i = lDto.Count, j = 0; j < i; j++)
                    {
                        var dto_ = lDto[j];
                        // Cleared per row for the same reason as in InsertOrUpdateReferenceRanges:
                        // the parameter names repeat.
                        dbSql.ClearParameters();
                        switch (dto_.Status)
                        {
                            case eStatus.New:
                                dto_.delta_id = dbSql.Insert(SetDeltaRangeQuery(dto_, dbSql, "Insert Into deltarng ", true));
                                if (dto_.delta_id < 0)
                                {
                                    return false;
                                }
                                dto_.Status = eStatus.Existing;
                                break;
                            case eStatus.Dirty:
                                if (!dbSql.Update(SetDeltaRangeQuery(dto_, dbSql, "Update deltarng ")))
                                {
                                    return false;
                                }
                                dto_.Status = eStatus.Existing;
                                break;
                            case eStatus.Delete:
                                if (!dbSql.Delete("Delete From deltarng Where delta_id = " +
                                                  dbSql.SetAndAdd("@IDX", dto_.delta_id, dbSql)))
                                {
                                    return false;
                                }
                                break;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-InsertOrUpdateDeltaRange", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "TestModel-InsertOrUpdateDeltaRange, " + ex.Message;
                return false;
            }
        }
        
        /// <summary>
        /// Single-row delta range save that InsertOrUpdate calls for each entry in a result's
        /// deltaRangeList.
        /// </summary>
        private static bool InsertOrUpdateDeltaRange(DeltaRangesDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.delta_id = dbSql.Insert(SetDeltaRangeQuery(dto_, dbSql, "Insert Into deltarng ", true));
                            if (dto_.delta_id < 0)
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSql.Update(SetDeltaRangeQuery(dto_, dbSql, "Update deltarng ")))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            if (!dbSql.Delete("Delete From deltarng Where delta_id = " +
                                              dbSql.SetAndAdd("@IDX", dto_.delta_id, dbSql)))
                            {
                                return false;
                            }
                            break;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-InsertOrUpdateDeltaRange", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "TestModel-InsertOrUpdateDeltaRange, " + ex.Message;
                return false;
            }
        }
        
        /// <summary>
        /// Saves alpha result codes and, for each one, its cross-reference row in xrsars. The code
        /// row is written first because a newly inserted code's ars_id has to be copied into
        /// CrossRef.x_arsid before the cross-reference query is built.
        /// </summary>
        private static bool InsertOrUpdateAlphaResults(List<AlphaResultView> lDto_)
        {
            try
            {
                using (var dbSql = new MySqlClientProxy())
                {
                    for (int i = lDto_.Count, j = 0; j < i; j++)
                    {
                        var view_ = lDto_[j];
                        dbSql.ClearParameters();
                        switch (view_.Status)
                        {
                            case eStatus.New:
                                view_.ars_id = dbSql.Insert(SetAlphaResultsQuery(view_, dbSql, "Insert Into alpharesultstatic ", true));
                                if (view_.ars_id < 0)
                                {
                                    return false;
                                }
                                // Links the cross-reference to the new code row ahead of the
                                // cross-reference insert below.
                                view_.CrossRef.x_arsid = view_.ars_id;
                                view_.Status = eStatus.Existing;
                                break;
                            case eStatus.Dirty:
                                if (!dbSql.Update(SetAlphaResultsQuery(view_, dbSql, "Update alpharesultstatic ")))
                                {
                                    return false;
                                }
                                view_.Status = eStatus.Existing;
                                break;
                            case eStatus.Delete:
                                if (!dbSql.Delete("Delete From alpharesultstatic Where ars_id = " +
                                                  dbSql.SetAndAdd("@IDX", view_.ars_id, dbSql)))
                                {
                                    return false;
                                }
                                break;
                        }

                        // Cleared again because the cross-reference query reuses names such as
                        // @IDX and @Rsid.
                        dbSql.ClearParameters();
                        // Cross-reference writes never make this method return false: an insert
                        // marks the row Existing only when Insert returns a key above zero, and
                        // Update and Delete results are ignored and leave its Status unchanged.
                        switch (view_.CrossRef.Status)
                        {
                            case eStatus.New:
                                view_.CrossRef.x_idx = dbSql.Insert(SetAlphaCrossRefQuery(view_.CrossRef, dbSql, "INSERT INTO xrsars ", true));
                                if (view_.CrossRef.x_idx > 0)
                                {
                                    view_.CrossRef.Status = eStatus.Existing;
                                }
                                break;

                            case eStatus.Dirty:
                                dbSql.Update(SetAlphaCrossRefQuery(view_.CrossRef, dbSql, "UPDATE xrsars "));
                                break;

                            case eStatus.Delete:
                                dbSql.Delete("Delete From xrsars Where x_idx = " + dbSql.SetAndAdd("@IDX", view_.CrossRef.x_idx, dbSql));
                                break;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-InsertOrUpdateAlphaResults", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "TestModel-InsertOrUpdateAlphaResults, " + ex.Message;
                return false;
            }
        }
        
        /// <summary>
        /// Saves the calculation attached to a result. The row is keyed by calc_rsid, so there is
        /// one calculation per result id, and updates and deletes find it by that id.
        /// </summary>
        private static bool InsertOrUpdateCalculation(CalculatedDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // No key is stored from the insert: the row's key, calc_rsid, is
                            // already on the DTO and written by the Set clause.
                            dbSql.Insert(SetCalculatedResultQuery(dto_, dbSql, "Insert Into calcustatic ", true));
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSql.Update(SetCalculatedResultQuery(dto_, dbSql, "Update calcustatic ")))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            if (!dbSql.Delete("Delete From calcustatic Where calc_rsid = " +
                                              dbSql.SetAndAdd("@IDX", dto_.calc_rsid, dbSql)))
                            {
                                return false;
                            }
                            break;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-InsertOrUpdateCalculation", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "TestModel-InsertOrUpdateCalculation, " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Public list save for limit and cutoff rows over one connection, stopping at the first
        /// failed row. There is no try/catch here, so a database exception reaches the caller and
        /// Status is not touched.
        /// </summary>
        public static bool InserOrUpdateLimitCutoff(List<LimitCutoffValuesDto> lDto_)
        {
            using (var dbSql = new MySqlClientProxy())
            {
                for (int i = lDto_.Count, j = 0; j < i; j++)
                {
                    var dto_ = lDto_[j];
                    dbSql.ClearParameters();
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.Idx = dbSql.Insert(SetThresholdQuery(dto_, dbSql, "Insert Into limitcutoffvalues ", true));
                            if (dto_.Idx < 0)
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSql.Update(SetThresholdQuery(dto_, dbSql, "Update limitcutoffvalues ")))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            if (!dbSql.Delete("Delete From limitcutoffvalues Where idx = " +
                                              dbSql.SetAndAdd("@IDX", dto_.Idx, dbSql)))
                            {
                                return false;
                            }
                            break;
                    }
                }
                return true;
            }
        }
        
        /// <summary>
        /// Single-row limit and cutoff save that InsertOrUpdate calls for each of a new test's
        /// results.
        /// </summary>
        private static bool InsertOrUpdateThresholdValues(LimitCutoffValuesDto dto_)
        {
            try
            {
                using (var dbSql = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.Idx = dbSql.Insert(SetThresholdQuery(dto_, dbSql, "Insert Into limitcutoffvalues ", true));
                            if (dto_.Idx < 0)
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (!dbSql.Update(SetThresholdQuery(dto_, dbSql, "Update limitcutoffvalues ")))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            if (!dbSql.Delete("Delete From limitcutoffvalues Where idx = " +
                                              dbSql.SetAndAdd("@IDX", dto_.Idx, dbSql)))
                            {
                                return false;
                            }
                            break;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-InsertOrUpdateAlphaResults", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "TestModel-InsertOrUpdateAlphaResults, " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Saves a test and its whole tree of result data. For each result it writes, in order, the
        /// result row, reference ranges, delta ranges, alpha codes with cross-references, the
        /// calculation if there is one, and limit and cutoff values for new tests. Each child
        /// helper opens its own connection, so the first failure returns false with everything
        /// before it already saved.
        /// </summary>
        public static bool InsertOrUpdate(TestsDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    switch (dto_.Status) 
                    {
                        case eStatus.New:
                            // Stamped on the DTO before the insert; SetTestQuery does not include
                            // ts_lastmodified, so the stamp is not part of the INSERT.
                            dto_.ts_lastmodified = DateTime.Now;
                            // A negative key means the insert failed; nothing below runs and the
                            // test is not added to the cache.
                            dto_.ts_id = dbSql.Insert(SetTestQuery(dto_, dbSql, "Insert into teststatic ", true));
                            if (dto_.ts_id < 0)
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            foreach (var _resDto in dto_.resultsList)
                            {
                                if (!InserOrUpdateResult(_resDto))
                                {
                                    return false;
                                }
                                foreach (var _refDto in _resDto.referenceRangeList)
                                {
                                    if (!InsertOrUpdateReferenceRange(_refDto))
                                    {
                                        return false;
                                    }
                                    // Set again after the helper, which already marks New and
                                    // Dirty rows Existing; for a row marked Delete this is what
                                    // changes its status.
                                    _refDto.Status = eStatus.Existing;
                                }
                                foreach (var _delDto in _resDto.deltaRangeList)
                                {
                                    if (!InsertOrUpdateDeltaRange(_delDto))
                                    {
                                        return false;
                                    }
                                    _delDto.Status = eStatus.Existing;
                                }
           
                                // Called for every result; an empty alphaResultList simply returns
                                // true.
                                if (!InsertOrUpdateAlphaResults(_resDto.alphaResultList))
                                {
                                    return false;
                                }
                                if (_resDto.calculation != null)
                                {
                                    if (!InsertOrUpdateCalculation(_resDto.calculation))
                                    {
                                        return false;
                                    }
                                    _resDto.calculation.Status = eStatus.Existing;
                                }
                                // Limit and cutoff rows are written only on this New path; the
                                // Dirty branch below has no matching loop.
                                foreach (var lcv in _resDto.LimitCutoffValues)
                                {
                                    if (!InsertOrUpdateThresholdValues(lcv))
                                    {
                                        return false;
                                    }
                                    lcv.Status = eStatus.Existing;
                                }
                            }
                            // Now that we know we have some result ids we need to update persistent
                            PrintOrderModel.AddTest(dto_, true);
                            // Marked Existing again after the child saves, then added to the
                            // cache, which also broadcasts the Test change.
                            dto_.Status = eStatus.Existing;
                            AddPersistent(dto_);
                            break;

                        case eStatus.Dirty:
                            // Updates by ts_id; the children then follow the same order as for a
                            // new test.
                            if (!dbSql.Update(SetTestQuery(dto_, dbSql, "Update teststatic ")))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            foreach (var _resDto in dto_.resultsList)
                            {
                                if (!InserOrUpdateResult(_resDto))
                                {
                                    return false;
                                }
                                foreach (var _refDto in _resDto.referenceRangeList)
                                {
                                    if (!InsertOrUpdateReferenceRange(_refDto))
                                    {
                                        return false;
                                    }
                                    _refDto.Status = eStatus.Existing;
                                }
                                foreach (var _delDto in _resDto.deltaRangeList)
                                {
                                    if (!InsertOrUpdateDeltaRange(_delDto))
                                    {
                                        return false;
                                    }
                                    _delDto.Status = eStatus.Existing;
                                }
           
                                if (!InsertOrUpdateAlphaResults(_resDto.alphaResultList))
                                {
                                    return false;
                                }
                                if (_resDto.calculation != null)
                                {
                                    if (!InsertOrUpdateCalculation(_resDto.calculation))
                                    {
                                        return false;
                                    }
                                    _resDto.calculation.Status = eStatus.Existing;
                                }
                            }
                            // Remove then add moves this DTO to the end of Persistent and
                            // broadcasts the change.
                            UpdatePersistent(dto_);
                            break;
                        // Delete writes nothing and leaves the cache as it is, then reaches the
                        // return true below.
                        case eStatus.Delete:
                            break;
                    }
               
                    return true;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "TestModel-InsertOrUpdate", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "TestModel-InsertOrUpdate, " + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Insert or update a test 
        /// </summary>
        /// <param name="Dto"></param>
        /// <param name="dbSQL"></param>
        /// <param name="sQuery"></param>
        /// <param name="fNew"></param>
        /// <returns></returns>
        private static string SetTestQuery(TestsDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = false)
        {
            // Builds a MySQL SET list of column and placeholder pairs, where each SetAndAdd
            // registers a parameter on the proxy and returns its placeholder. The same clause
            // serves INSERT ... SET for new rows and, with the WHERE appended when fNew is false,
            // UPDATE for existing ones.
            sQuery += " Set ts_code = " + dbSQL.SetAndAdd("@Code", Dto.ts_code, dbSQL);
            sQuery += ", ts_name = " + dbSQL.SetAndAdd("@Name", Dto.ts_name, dbSQL);
            sQuery += ", ts_type = " + dbSQL.SetAndAdd("@Type", Dto.ts_type, dbSQL);
            sQuery += ", ts_volume = " + dbSQL.SetAndAdd("@Volumn", Dto.ts_volume, dbSQL);
            sQuery += ", ts_primarycontainer = " + dbSQL.SetAndAdd("@Primary", Dto.ts_primarycontainer, dbSQL);
            sQuery += ", ts_alqcontainer = " + dbSQL.SetAndAdd("@Aliquate", Dto.ts_alqcontainer, dbSQL);
            sQuery += ", ts_confidential = " + dbSQL.SetAndAdd("@Confidential", Dto.ts_confidential, dbSQL);
            sQuery += ", ts_cpt = " + dbSQL.SetAndAdd("@Cpt", Dto.ts_cpt, dbSQL);
            sQuery += ", ts_billcode = " + dbSQL.SetAndAdd("@Billcode", Dto.ts_billcode, dbSQL);
            sQuery += ", ts_uid = " + dbSQL.SetAndAdd("@UID", Dto.ts_uid, dbSQL);
            sQuery += ", ts_loinc = " + dbSQL.SetAndAdd("@Loinc", Dto.ts_loinc, dbSQL);
            sQuery += ", ts_noreport = " + dbSQL.SetAndAdd("@NoReport", Dto.ts_noreport, dbSQL);
            sQuery += ", ts_note = " + dbSQL.SetAndAdd("@IDX", Dto.ts_note, dbSQL);
            if (!fNew)
                sQuery += " where ts_id= " + dbSQL.SetAndAdd("@Note", Dto.ts_id, dbSQL);
            return sQuery;
        }
        /// <summary>
        /// Insert or update a result
        /// </summary>
        /// <param name="Dto"></param>
        /// <param name="dbSQL"></param>
        /// <param name="sQuery"></param>
        /// <param name="fNew"></param>
        /// <returns></returns>
        private static string SetResultQuery(ResultDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = false)
        {
            // Same Set-clause pattern as SetTestQuery, over the result columns; an update is keyed
            // by rs_id.
            sQuery += " Set rs_code = " + dbSQL.SetAndAdd("@Code", Dto.rs_code, dbSQL);
            sQuery += ",rs_name = " + dbSQL.SetAndAdd("@Name", Dto.rs_name, dbSQL);
            sQuery += ",rs_type = " + dbSQL.SetAndAdd("@Type", Dto.rs_type, dbSQL);
            sQuery += ",rs_dp = " + dbSQL.SetAndAdd("@Dp", Dto.rs_dp, dbSQL);
            sQuery += ",rs_techrnglow = " + dbSQL.SetAndAdd("@TrLow", Dto.rs_techrnglow, dbSQL);
            sQuery += ",rs_techrnghigh = " + dbSQL.SetAndAdd("@TrHi", Dto.rs_techrnghigh, dbSQL);
            sQuery += ",rs_urid = " + dbSQL.SetAndAdd("@Urid", Dto.rs_urid, dbSQL);
            sQuery += ",rs_loinc = " + dbSQL.SetAndAdd("@rs_loinc", Dto.rs_loinc, dbSQL);
            sQuery += ",rs_class = " + dbSQL.SetAndAdd("@Class", Dto.rs_class, dbSQL);
            sQuery += ",rs_alpharange = " + dbSQL.SetAndAdd("@Arng", Dto.rs_alpharange, dbSQL);
            sQuery += ",rs_resultrequired = " + dbSQL.SetAndAdd("@Required", Dto.rs_resultrequired, dbSQL);
            if (!fNew)
                sQuery += " Where rs_id = " + dbSQL.SetAndAdd("@IDX", Dto.rs_id, dbSQL);
            return sQuery;
        }
        /// <summary>
        /// The refrenc e range for a result
        /// </summary>
        /// <param name="Dto"></param>
        /// <param name="dbSQL"></param>
        /// <param name="sQuery"></param>
        /// <param name="fNew"></param>
        /// <returns></returns>
        private static string SetReferenceRangeQuery(ReferenceRangesDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = false)
        {
            // Same Set-clause pattern over the reference range columns; an update is keyed by
            // refrng_id.
            sQuery += " Set refrng_rsid = " + dbSQL.SetAndAdd("@Rsid", Dto.refrng_rsid, dbSQL);
            sQuery += ",refrng_criticallow = " + dbSQL.SetAndAdd("@CrLow", Dto.refrng_criticallow, dbSQL);
            sQuery += ",refrng_criticalhigh = " + dbSQL.SetAndAdd("@CrHi", Dto.refrng_criticalhigh, dbSQL);
            sQuery += ",refrng_sex = " + dbSQL.SetAndAdd("@Sex", Dto.refrng_sex, dbSQL);
            sQuery += ",refrng_agelow = " + dbSQL.SetAndAdd("@AgeLow", Dto.refrng_agelow, dbSQL);
            sQuery += ",refrng_agehigh = " + dbSQL.SetAndAdd("@AgeHi", Dto.refrng_agehigh, dbSQL);
            sQuery += ",refrng_low = " + dbSQL.SetAndAdd("@RRlow", Dto.refrng_low, dbSQL);
            sQuery += ",refrng_high = " + dbSQL.SetAndAdd("@RRhi", Dto.refrng_high, dbSQL);
            sQuery += ",refrng_species = " + dbSQL.SetAndAdd("@Species", Dto.refrng_species, dbSQL);
            sQuery += ",refrng_dev = " + dbSQL.SetAndAdd("@Devid", Dto.refrng_dev, dbSQL);
            if (!fNew)
                sQuery += " Where refrng_id = " + dbSQL.SetAndAdd("@IDX", Dto.refrng_id, dbSQL);
            return sQuery;
        }
        private static string SetCalculatedResultQuery(CalculatedDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = false)
        {
            // Writes only the result id and calc_calc; an update matches on calc_rsid, the same
            // value written into the Set list.
            sQuery += " Set calc_rsid = " + dbSQL.SetAndAdd("@Rsit", Dto.calc_rsid, dbSQL);
            sQuery += ",calc_calc = " + dbSQL.SetAndAdd("@Calc", Dto.calc_calc, dbSQL);
            if (!fNew)
                sQuery += " Where calc_rsid = " + dbSQL.SetAndAdd("@IDX", Dto.calc_rsid, dbSQL);
            return sQuery;

        }
        /// <summary>
        /// Alpha result. Dto and cross ref
        /// </summary>
        /// <param name="view_"></param>
        /// <param name="dbSQL"></param>
        /// <param name="sQuery"></param>
        /// <param name="fNew"></param>
        /// <returns></returns>
        private static string SetAlphaResultsQuery(AlphaResultView view_, MySqlClientProxy dbSQL, string sQuery, bool fNew = false)
        {
            // Writes only the code and description; the tie to a result lives in the xrsars row
            // built by SetAlphaCrossRefQuery.
            sQuery += " Set ars_code = " + dbSQL.SetAndAdd("@Code", view_.ars_code, dbSQL);
            sQuery += ",ars_desc = " + dbSQL.SetAndAdd("@Desc", view_.ars_desc, dbSQL);
            if (!fNew)
                sQuery += " Where ars_id = " + dbSQL.SetAndAdd("@IDX", view_.ars_id, dbSQL);
            return sQuery;
        }

        private static string SetAlphaCrossRefQuery(AlphaCrossRefDto dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew = false)
        {
            // Ties a result (x_rsid) to an alpha code (x_arsid) along with x_flagid and x_devid;
            // an update is keyed by x_idx.
            sQuery += " Set x_rsid = " + dbSQL.SetAndAdd("@Rsid", dto_.x_rsid, dbSQL);
            sQuery += ",x_arsid = " + dbSQL.SetAndAdd("@Arsid", dto_.x_arsid, dbSQL);
            sQuery += ",x_flagid = " + dbSQL.SetAndAdd("@Flag", dto_.x_flagid, dbSQL);
            sQuery += ",x_devid = " + dbSQL.SetAndAdd("@Devid", dto_.x_devid, dbSQL);
            if (!fNew)
                sQuery += " Where x_idx = " + dbSQL.SetAndAdd("@IDX", dto_.x_idx, dbSQL);
            return sQuery;
        }

        private static string SetDeltaRangeQuery(DeltaRangesDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = false)
        {
            // Same Set-clause pattern over the delta range columns; an update is keyed by
            // delta_id.
            sQuery += " Set delta_rsid = " + dbSQL.SetAndAdd("@Rsid", Dto.delta_rsid, dbSQL);
            sQuery += ",delta_agelow = " + dbSQL.SetAndAdd("@AgeLow", Dto.delta_agelow, dbSQL);
            sQuery += ",delta_agehigh = " + dbSQL.SetAndAdd("@AgeHi", Dto.delta_agehigh, dbSQL);
            sQuery += ",delta_sex = " + dbSQL.SetAndAdd("@Sex", Dto.delta_sex, dbSQL);
            sQuery += ",delta_rnga = " + dbSQL.SetAndAdd("@Rnga", Dto.delta_rnga, dbSQL);
            sQuery += ",delta_rngb = " + dbSQL.SetAndAdd("@Rngb", Dto.delta_rngb, dbSQL);
            sQuery += ",delta_typea = " + dbSQL.SetAndAdd("@TypeA", Dto.delta_typea, dbSQL);
            sQuery += ",delta_typeb = " + dbSQL.SetAndAdd("@Typeb", Dto.delta_typeb, dbSQL);
            sQuery += ",delta_species = " + dbSQL.SetAndAdd("@Species", Dto.delta_species, dbSQL);
            sQuery += ",delta_facility = " + dbSQL.SetAndAdd("@Devid", Dto.delta_facility, dbSQL);
            if (!fNew)
                sQuery += " Where delta_id = " + dbSQL.SetAndAdd("@IDX", Dto.delta_id, dbSQL);
            return sQuery;
        }
        
        private static string SetThresholdQuery(LimitCutoffValuesDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = false)
        {
            // Same Set-clause pattern over the limit and cutoff columns; an update is keyed by
            // idx.
            sQuery += " Set rsid = " + dbSQL.SetAndAdd("@Rsid", Dto.Rsid, dbSQL);
            sQuery += ",devid = " + dbSQL.SetAndAdd("@Devid", Dto.Devid, dbSQL);
            sQuery += ",sampletype = " + dbSQL.SetAndAdd("@SampleTYpe", Dto.SampleType, dbSQL);
            sQuery += ",cutoff = " + dbSQL.SetAndAdd("@Cutoff", Dto.Cutoff, dbSQL);
            sQuery += ",upperlimit = " + dbSQL.SetAndAdd("@Upper", Dto.UpperLimit, dbSQL);
            if (!fNew)
                sQuery += " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto.Idx, dbSQL);
            return sQuery;
        }

        #region HELPERS
        /// <summary>
        /// Adds to the cache and broadcasts kvPersistent.Test; ReadPersistent, by contrast,
        /// replaces the cache without broadcasting.
        /// </summary>
        private static void AddPersistent(TestsDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Test);
        }
        /// <summary>
        /// Remove matches by TestsDto equality, so dto_ has to be the cached object itself unless
        /// TestsDto overrides Equals.
        /// </summary>
        private static void DeletePersistent(TestsDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Test);
        }

        private static void UpdatePersistent(TestsDto dto_)
        {
            // If dto_ is not in the cache, Remove does nothing and the DTO is simply appended.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
        #endregion
    }
}
