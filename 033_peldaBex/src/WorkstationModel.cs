/*
 * Keeps a static in-memory list of workstations, each with its linked tests and results, and
 * writes changes back to MySQL. ReadPersistent fills and refreshes the list, fetching only
 * workstations whose lastmodified is at or after the DbLastModified watermark and merging them in
 * by Id. The lookup methods then answer from the list alone, without a query. InsertOrUpdate and
 * Delete change the workstations table and its link tables xref_wstotest and xwsres, then add,
 * re-sort or remove the cached entry and broadcast kvPersistent.Workstation. Instrument objects
 * come from InstrumentModel.Persistent, so that cache needs to be loaded first.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;

using MySqlClient;
using xEngine.Framework;


namespace peldaBex
{
  /// <summary>
  /// Workstation Model Class
  /// </summary>
  public class WorkstationModel
  {
    /// <summary>
    /// Watermark for incremental reads. MinValue makes the next ReadPersistent fetch every
    /// workstation.
    /// </summary>
    static DateTime DbLastModified = DateTime.MinValue;
    public WorkstationDto Dto { get; set; }
    public List<WorkstationDto> lDto = new List<WorkstationDto>();
    public static WorkstationModel Create()
    {
      return new WorkstationModel();
    }
    /// <summary>
    /// Clears both the watermark and the list, so the next ReadPersistent rebuilds the cache from
    /// scratch instead of merging into it.
    /// </summary>
    public static void Reset()
    {
      DbLastModified = DateTime.MinValue;
      Persistent.Clear();
    }
    /// <summary>
    /// Merges workstations changed since the last read into the cache. A changed workstation
    /// replaces its earlier entry with the same id as a new object. On any exception this logs,
    /// sets Status to Error and returns an empty list, leaving Persistent as it was.
    /// </summary>
    public static List<WorkstationDto> ReadPersistent()
    {
      try
      {
        Status = new DataBaseStatus();


        // The left joins yield one row per combination of workstation, linked test and linked
        // result, ordered by code so that a workstation's rows sit together. The >= comparison
        // refetches rows stamped exactly at the watermark, and rows with a NULL lastmodified are
        // fetched on every read.
        string query_ = @"Select ws.w_id,ws.w_code,ws.w_name,ws.w_instrument,ws.w_status,ws.w_facility,
ws.w_download,ws.w_referenceby,ws.w_sampletype,ws.w_type,ws.lastmodified,
ins.inst_id,ins.inst_type,ins.inst_referenceby,ins.inst_attributes,ins.inst_devid,ins.inst_wstype,
wst.x_testid,wst.x_wstotestid,wst.x_wid,
wsr.x_rsid,wsr.x_id,wsr.x_wid,
ts.ts_code,ts.ts_name,
rs.rs_code, rs.rs_name,
f.fcode,f.fname,f.ftype
From workstations ws
Left Join instruments ins on ins.inst_id = ws.w_instrument
Left Join xref_wstotest wst on wst.x_wid = ws.w_id
Left Join xwsres wsr on wsr.x_wid = ws.w_id
Left Join teststatic ts on ts.ts_id = wst.x_testid
Left Join resultstatic rs on rs.rs_id = wsr.x_rsid
LEFT JOIN facilities f ON f.fid = ws.w_facility
Where (ws.lastmodified Is NULL OR ws.lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + @"')
order by ws.w_code,ts.ts_code,rs.rs_code";

        using (MySqlClientProxy _sqlClient = new MySqlClientProxy())
        {
          WorkstationModel avm = new WorkstationModel();


          // Changes are merged into a copy of the cache, and that copy replaces Persistent only at
          // the end.
          if (Persistent.Count > 0)
          {
            avm.lDto = Persistent.ToList();
          }
          DataTable dataTable = _sqlClient.DtQuery(query_);
          if (dataTable.Rows.Count > 0)
          {
            // The newest lastmodified among the fetched rows becomes the next watermark: rows
            // stamped 10:00 and 10:05 set it to 10:05. If every fetched row has NULL there,
            // Compute returns DBNull and the current time is used instead.
            object maxValue = dataTable.Compute("MAX(lastmodified)", null);
            DbLastModified = maxValue == DBNull.Value ? DateTime.Now : (DateTime)maxValue;

            // Groups the rows by w_code. The workstation's own columns are read from the group's
            // first row, because the joins repeat them on every row.
            List<string> csws = (from DataRow r in dataTable.AsEnumerable() select r.Field<string>("w_code")).Distinct().ToList();
            foreach (var ws in csws)
            {
              var wscodeDT = dataTable.AsEnumerable().Where(r => r.Field<string>("w_code") == ws).CopyToDataTable();
              var newRow = wscodeDT.Rows[0];
              WorkstationDto wsDto = new WorkstationDto
              {
                Id = newRow.ToInt("w_id"),
                Code = newRow.ToDbString("w_code"),
                Name = newRow.ToDbString("w_name"),
                InstrumentId = newRow.ToInt("w_instrument"),
                DownloadType = (WorkstationDownloadType)newRow.ToInt("w_type"),
                WsStatus = (WorkstationStatus)newRow.ToInt("w_status"),
                WsFacility = newRow.ToInt("w_facility"),
                Download = newRow.ToBool("w_download"),
                SampleType = newRow.ToInt("w_sampletype"),
                ReferenceBy = (WorkstationRefBy)newRow.ToInt("w_referenceby"),
                Facility = newRow.ToDbString("fname"),
                Status = eStatus.Existing
              };
              // A cached entry with the same Id is dropped and replaced by this new object, so its
              // tests and results are rebuilt rather than merged.
              avm.lDto.RemoveAll(d => d.Id == wsDto.Id);
              avm.lDto.Add(wsDto);

              // Instrument stays null when InstrumentModel.Persistent has no match, and
              // ReadWorkstations then leaves this workstation out for users who are not super
              // users.
              InstrumentDto instr = InstrumentModel.Persistent.Find(i => i.inst_id == wsDto.InstrumentId);
              if (instr != null)
              {
                wsDto.Instrument = instr;
              }

              foreach (DataRow row in wscodeDT.Rows)
              {
                // The join repeats each test once per result, so tests are de-duplicated by
                // TestId. With no linked test the join columns are NULL and the row adds no test.
                if (row.ToInt("x_testid") != null && wsDto.testlist.Find(ts => ts.TestId == row.ToInt("x_testid")) == null)
                {
                  WorkstationTestsDto tDto = new WorkstationTestsDto()
                  {
                    WsToTestId = row.ToInt("x_wstotestid"),
                    WsId = row.ToInt("x_wid").Value,
                    TestId = row.ToInt("x_testid").Value,
                    Status = eStatus.Existing,
                    TestCode = row.ToDbString("ts_code"),
                    TestName = row.ToDbString("ts_name"),
                  };
                  wsDto.testlist.Add(tDto);
                }
                // Results are de-duplicated by ResultId in the same way, because the join repeats
                // each result once per test.
                if (wsDto.resultList.Find(rs => rs.ResultId == row.ToInt("x_rsid")) == null)
                {
                  WorkstationResultsDto resultsDto = new WorkstationResultsDto()
                  {
                    Id = row.ToInt("x_id"),
                    WsId = row.ToInt("x_wid"),
                    ResultId = row.ToInt("x_rsid"),
                    Status = eStatus.Existing,
                    ResultCode = row.ToDbString("rs_code"),
                    ResultName = row.ToDbString("rs_name")
                  };
                  wsDto.resultList.Add(resultsDto);
                }
              }
            }
          }
          // Persistent now refers to the merged list, and that same list object is returned to the
          // caller.
          Persistent = avm.lDto;
          return Persistent;
        }
      }
      catch (System.Exception ex)
      {
        QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "WorkstationModel-Persistent", ex.Message);
        Status.Status = eDbStatus.Error;
        Status.Message = "WorkstationModel-Persistent, " + ex.Message;
        return new List<WorkstationDto>();
      }
    }

    /// <summary>
    /// A null instrument_ matches workstations whose InstrumentId is also null.
    /// </summary>
    public static List<WorkstationDto> ReadByInstrument(int? instrument_)
    {
      return Persistent.FindAll(ws => ws.InstrumentId == instrument_);
    }
    /// <summary>
    /// Returns the cached workstations whose test list contains testid_, in cache order. The list
    /// is empty when none do.
    /// </summary>
    public static List<WorkstationDto> ReadByTest(int testid_)
    {
      List<WorkstationDto> ret_ = new List<WorkstationDto>();
      foreach (WorkstationDto ws in Persistent)
      {
        var test = ws.testlist.Find(tl => tl.TestId == testid_);
        if (test != null)
        {
          ret_.Add(ws);
        }
      }
      return ret_;
    }

    /// <summary>
    /// Returns the cached workstation with this Id, or null when none matches.
    /// </summary>
    public static WorkstationDto ReadWorkstation(int? wid_)
    {
      return Persistent.Find(ws => ws.Id == wid_);
    }
    /// <summary>
    /// Super users get every cached workstation. Everyone else gets only those whose instrument's
    /// device belongs to the given facility. Entries with no Instrument are left out; Device is
    /// assumed set when Instrument is.
    /// </summary>
    public static List<WorkstationDto> ReadWorkstations(int? user_, int? facility_)
    {
      if (UserModel.IsSuperUser(user_))
      {
        // Returns the cache list itself rather than a copy, so any change a caller makes to it
        // changes Persistent.
        return Persistent;
      }
      return Persistent.FindAll((WorkstationDto p) => p.Instrument != null && p.Instrument.Device.dev_facility == facility_);
    }
    /// <summary>
    /// Returns the cached workstations that list the test and sit either in facility_ or in the
    /// facility of the test's CommonLab entry. For example, facility_ 2 with a CommonLab facility
    /// of 5 selects workstations in facility 2 or 5 that list the test. With no CommonLab entry,
    /// testFacility is -1 and only facility 2 counts.
    /// </summary>
    public static List<WorkstationDto> Worklist4TestFacility(TestsDto testDto, int? facility_)
    {
      CommonLabDto commonLabDto = CommonLabModel.Persistent.Find(c => c.Test == testDto.ts_id);

      int? testFacility = commonLabDto != null ? commonLabDto.Facility : -1;

      List<WorkstationDto> ret_ = new List<WorkstationDto>();
      foreach (WorkstationDto ws in Persistent)
      {
        if ((ws.WsFacility == facility_) || ((testFacility != -1) && (ws.WsFacility == testFacility)))
        {
          var find = ws.testlist.Find(t => t.TestId == testDto.ts_id);
          if (find != null)
          {
            ret_.Add(ws);
          }
        }
      }
      return ret_;
    }

    /// <summary>
    /// True when Worklist4TestFacility finds at least one workstation for the test.
    /// </summary>
    public static bool TestOnAnyWorklist(TestsDto testDto, int? facility_)
    {
      List<WorkstationDto> wsList = Worklist4TestFacility(testDto, facility_);
      if (wsList.Count == 0)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// True only when each result of the test appears on at least one matching workstation,
    /// counting distinct result ids. For example, with results 7 and 8, workstation A listing 7 and
    /// workstation B listing 8, 2 of 2 are found and the answer is true. A test with no results but
    /// a matching workstation returns true, since 0 equals 0.
    /// </summary>
    public static bool AllResultsOnAnyWorklist(TestsDto testDto, int? facility_)
    {
      List<WorkstationDto> wsList = Worklist4TestFacility(testDto, facility_);
      if (wsList.Count == 0)
      {
        return false;
      }
      List<int> foundResults = new List<int>();
      foreach (ResultsDto res in testDto.resultsList)
      {
        foreach (WorkstationDto ws in wsList)
        {
          var find = ws.resultList.Find(r => r.ResultId == res.rs_id);
          if (find != null)
          {
            if (!foundResults.Contains(res.rs_id.Value))
            {
              foundResults.Add(res.rs_id.Value);
            }
          }
        }
      }
      return testDto.resultsList.Count == foundResults.Count;
    }

    /// <summary>
    /// The link rows are deleted before the workstation row, then the cache entry is removed;
    /// failures are only logged in Status.
    /// </summary>
    public static void Delete(WorkstationDto ws)
    {
      try
      {
        Status = new DataBaseStatus();

        using (MySqlClientProxy _sqlClient = new MySqlClientProxy())
        {
          _sqlClient.Delete($"Delete From xref_wstotest Where x_wid = {ws.Id}");
          _sqlClient.Delete($"Delete From xwsres Where x_wid = {ws.Id}");
          _sqlClient.Delete($"Delete From workstations where w_id = {ws.Id}");
          // The cached instance is looked up by Id because List.Remove matches by reference. The
          // passed object is used when the cache has no entry with that Id.
          DeletePersistent(Persistent.Find(p => p.Id == ws.Id) ?? ws);
        }
      }
      catch (System.Exception ex)
      {
        QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "WorkstationModel-Delete", ex.Message);
        Status.Status = eDbStatus.Error;
        Status.Message = "WorkstationModel-Delete, " + ex.Message;
      }
    }

    /// <summary>
    /// Returns false when any step reports failure. Only exceptions are written to Status, so a
    /// false from a failed step leaves Status clear. A DTO whose Status is neither New nor Dirty
    /// writes nothing and returns true.
    /// </summary>
    public static bool InsertOrUpdate(WorkstationDto ws_)
    {
      try
      {
        Status = new DataBaseStatus();

        using (MySqlClientProxy _sqlClient = new MySqlClientProxy())
        {
          switch (ws_.Status)
          {
            case eStatus.New:
            {
              ws_.Id = _sqlClient.Insert(setWSQuery(ws_, _sqlClient, "Insert Into workstations "));
              if (ws_.Id < 0)
              {
                return false;
              }
              // Marked Dirty as soon as the row exists, so if writing the links fails, a later
              // call updates this row instead of inserting a second one.
              ws_.Status = eStatus.Dirty;
              if (!writeWSTests(ws_, _sqlClient))
              {
                return false;
              }
              if (!writeWSResults(ws_, _sqlClient))
              {
                return false;
              }
              ws_.Status = eStatus.Existing;
              // The new workstation enters the cache only after every link has been written.
              AddPersistent(ws_);
            }
            break;
            case eStatus.Dirty:
            {
              if (!_sqlClient.Update(setWSQuery(ws_, _sqlClient, "Update workstations ", false)))
              {
                return false;
              }
              // Marked Existing only after the links are written, so a failure leaves it Dirty.
              if (!writeWSTests(ws_, _sqlClient))
              {
                return false;
              }
              if (!writeWSResults(ws_, _sqlClient))
              {
                return false;
              }
              ws_.Status = eStatus.Existing;
              UpdatePersistent(ws_);
            }
            break;
          }
          return true;
        }
      }
      catch (System.Exception ex)
      {
        QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "WorkstationModel-InsertOrUpdate", ex.Message);
        Status.Status = eDbStatus.Error;
        Status.Message = "WorkstationModel-InsertOrUpdate, " + ex.Message;
        return false;
      }
    }
    /// <summary>
    /// Column values are passed as parameters named in the SET list. For updates, the Id is written
    /// directly into the WHERE text.
    /// </summary>
    private static string setWSQuery(WorkstationDto localWS, MySqlClientProxy dbSQL, string query, bool fNew = true)
    {
      query = string.Format("{0} Set w_code = @Wcode,", query);
      query = string.Format("{0} w_name = @Wname,", query);
      query = string.Format("{0} w_instrument = @Winstrument,", query);
      query = string.Format("{0} w_type = @Wtype,", query);
      query = string.Format("{0} w_status = @Wstatus,", query);
      query = string.Format("{0} w_facility = @Wfacility,", query);
      query = string.Format("{0} w_download = @Wdownload,", query);
      query = string.Format("{0} w_sampletype = @Sampletype,", query);
      query = string.Format("{0} w_referenceby = @Wreferenceby", query);
      if (!fNew)
      {
        query = string.Format("{0} Where w_id={1}", query, localWS.Id);
      }
      dbSQL.AddWithValue("@Wcode", localWS.Code);
      dbSQL.AddWithValue("@Wname", localWS.Name);
      dbSQL.AddWithValue("@Winstrument", localWS.InstrumentId);
      dbSQL.AddWithValue("@Wtype", localWS.DownloadType);
      dbSQL.AddWithValue("@Wstatus", localWS.WsStatus);
      dbSQL.AddWithValue("@Wfacility", localWS.WsFacility);
      dbSQL.AddWithValue("@Wdownload", localWS.Download);
      dbSQL.AddWithValue("@Sampletype", localWS.SampleType);
      dbSQL.AddWithValue("@Wreferenceby", localWS.ReferenceBy);
      return query;
    }
    /// <summary>
    /// Parameters are cleared on every pass, because each statement adds the same parameter names
    /// again. Entries marked Delete are dropped from resultList once every row is written.
    /// </summary>
    private static bool writeWSResults(WorkstationDto localWS, MySqlClientProxy dbSQL)
    {
      foreach (WorkstationResultsDto rs in localWS.resultList)
      {
        dbSQL.ClearParameters();
        switch (rs.Status)
        {
          case eStatus.New:
          {
            // A new link takes the parent's Id first, so after an insert it points at the
            // workstation just created.
            rs.WsId = localWS.Id;
            rs.Id = dbSQL.Insert(setWSResultQuery(rs, dbSQL, "Insert into xwsres "));
            if (rs.Id == -1)
            {
              // Returning early skips the entries after this one and also skips the removal of
              // Delete entries below.
              return false;
            }
            rs.Status = eStatus.Existing;
          }
          break;
          case eStatus.Dirty:
          {
            if (!dbSQL.Update(setWSResultQuery(rs, dbSQL, "Update xwsres", false)))
            {
              return false;
            }
            rs.Status = eStatus.Existing;
          }
          break;
          case eStatus.Delete:
          {
            if (!dbSQL.Delete(string.Format("Delete From xwsres Where x_id={0}", rs.Id)))
            {
              return false;
            }
          }
          break;
        }
      }
      localWS.resultList.RemoveAll(r => r.Status == eStatus.Delete);
      return true;
    }
    /// <summary>
    /// Runs the same pass as writeWSResults for the test links in xref_wstotest, keyed by
    /// x_wstotestid. Entries already Existing are skipped.
    /// </summary>
    private static bool writeWSTests(WorkstationDto localWS, MySqlClientProxy dbSQL)
    {
      foreach (WorkstationTestsDto test in localWS.testlist)
      {
        dbSQL.ClearParameters();
        switch (test.Status)
        {
          case eStatus.New:
          {
            test.WsId = localWS.Id;
            test.WsToTestId = dbSQL.Insert(setWSTestQuery(test, dbSQL, "Insert Into xref_wstotest "));
            if (test.WsToTestId < 0)
            {
              return false;
            }
            test.Status = eStatus.Existing;
          }
          break;
          case eStatus.Dirty:
          {
            if (!dbSQL.Update(setWSTestQuery(test, dbSQL, "Update xref_wstotest ", fNew: false)))
            {
              return false;
            }
            test.Status = eStatus.Existing;
          }
          break;
          case eStatus.Delete:
          {
            if (!dbSQL.Delete(string.Format("Delete From xref_wstotest Where x_wstotestid={0}", test.WsToTestId)))
            {
              return false;
            }
          }
          break;
        }
      }
      localWS.testlist.RemoveAll(t => t.Status == eStatus.Delete);
      return true;
    }
    private static string setWSTestQuery(WorkstationTestsDto test_, MySqlClientProxy dbSQL, string query, bool fNew = true)
    {
      query = string.Format("{0} Set x_wid = @Xwid,", query);
      query = string.Format("{0} x_testid = @Xtestid", query);
      if (!fNew)
      {
        query = string.Format("{0} Where x_wstotestid= @ID", query);
      }
      dbSQL.AddWithValue("@Xwid", test_.WsId);
      dbSQL.AddWithValue("@Xtestid", test_.TestId);
      dbSQL.AddWithValue("@ID", test_.WsToTestId);
      return query;
    }
    private static string setWSResultQuery(WorkstationResultsDto result_, MySqlClientProxy dbSQL, string query, bool fNew = true)
    {
      query = string.Format("{0} set x_wid = @Xwid,", query);
      query = string.Format("{0} x_rsid = @XRsid", query);
      if (!fNew)
      {
        query = string.Format("{0} Where x_id = @ID", query);
      }
      dbSQL.AddWithValue("@Xwid", result_.WsId);
      dbSQL.AddWithValue("@XRsid", result_.ResultId);
      dbSQL.AddWithValue("@ID", result_.Id);
      return query;
    }
    private static void AddPersistent(WorkstationDto dto_)
    {
      Persistent.Add(dto_);
      // The list is re-sorted by Name on every add so the cache stays in name order. A null Name
      // on the left side of a comparison makes CompareTo throw.
      Persistent.Sort((x, y) => x.Name.CompareTo(y.Name));
      PersistentBroadcast.Broadcast(kvPersistent.Workstation);
    }
    private static void DeletePersistent(WorkstationDto dto_)
    {
      Persistent.Remove(dto_);
      PersistentBroadcast.Broadcast(kvPersistent.Workstation);
    }
    /// <summary>
    /// Remove matches this exact object. Re-adding it re-sorts the list by its possibly changed
    /// Name and broadcasts.
    /// </summary>
    private static void UpdatePersistent(WorkstationDto dto_)
    {
      Persistent.Remove(dto_);
      AddPersistent(dto_);
    }
    /// <summary>
    /// Shared cache read by every lookup method here. ReadPersistent, Reset and the Add, Delete and
    /// Update helpers change it.
    /// </summary>
    public static List<WorkstationDto> Persistent = new List<WorkstationDto>();
    /// <summary>
    /// Shared by all callers and replaced at the start of each database method.
    /// </summary>
    public static DataBaseStatus Status = new DataBaseStatus();
  }
}
