/*
 * Defines a lab test record with shared placeholder instances, extension methods that load such
 * records from database rows into a TestModel, and a workstation record. The table overload of
 * Init calls the row overload once per row, in table order. Each call builds a TestsDto marked
 * Existing, appends it to model_.lDto and returns it. Nothing here clears lDto, so loading the
 * same table twice adds every test twice.
 */
using System;
using System.Collections.Generic;

using System.Data;

using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
  public class TestsDto
  {
    public int? ts_id { get; set; }
    public string ts_code { get; set; } = string.Empty;
    public string ts_name { get; set; } = string.Empty;
    public int? ts_type { get; set; }
    public string ts_cpt { get; set; } = string.Empty;
    public string ts_billcode { get; set; } = string.Empty;
    public decimal? ts_volume { get; set; }
    public int? ts_primarycontainer { get; set; }
    public int? ts_alqcontainer { get; set; }
    public bool ts_confidential { get; set; }
    public string ts_note { get; set; } = string.Empty;
    public bool ts_noreport { get; set; }
    public string ts_uid { get; set; } = string.Empty;
    public string ts_loinc { get; set; } = string.Empty;
    public DateTime ts_lastmodified { get; set; } = DateTime.MinValue;
    public string cs_notes { get; set; } = string.Empty;
    public bool IsOrderable { get; set; }

    public int? SampleTypeId { get; set; }
    public eStatus Status { get; set; }

    /// <summary>
    /// These are public fields rather than properties and start as empty lists; Init never fills
    /// them, so callers must add results and workstations separately.
    /// </summary>
    public List<ResultsDto> resultsList = new List<ResultsDto>();
    public List<WorkStation> workstationList = new List<WorkStation>();

    public bool TestOnWorklist { get; set; }
    public bool AllResultsOnWorklist { get; set; }

    /// <summary>
    /// Each placeholder is a single static object created once and shared, so any change to one of
    /// them is seen by every user of it.
    /// </summary>
    public static TestsDto Select = new TestsDto { ts_id = (int)eBsAdditions.Select,  ts_code = ModelBs.FromType(eBsAdditions.Select), ts_name = "Select Test" };
    public static TestsDto New    = new TestsDto { ts_id = (int)eBsAdditions.New   ,  ts_code = ModelBs.FromType(eBsAdditions.New),    ts_name = "New Test" };
    public static TestsDto Default= new TestsDto { ts_id = (int)eBsAdditions.Default,  ts_code = ModelBs.FromType(eBsAdditions.Default),ts_name = "Default Test" };
    public static TestsDto None   = new TestsDto { ts_id = (int)eBsAdditions.None,  ts_code = ModelBs.FromType(eBsAdditions.None),    ts_name = "" };
  }

  public static class TestModelExtensions
  {
    public static void Init(this TestModel model_, DataTable dt_)
    {
      // The TestsDto returned for each row is discarded here; the rows are only reached through
      // model_.lDto afterwards.
      foreach (DataRow dr in dt_.Rows)
        Init(model_, dr);
    }

    public static TestsDto Init(this TestModel model_, DataRow dr)
    {
      // ts_cpt, ts_billcode, IsOrderable and both worklist flags are not read from the row and
      // keep their defaults. SampleTypeId is taken from the cs_type column, not a ts_ column.
      var test_ = new TestsDto
      {
        ts_id = dr.ToInt("ts_id", true), 
        ts_code = dr.ToDbString("ts_code"),
        ts_name = dr.ToDbString("ts_name"),
        ts_type = dr.ToInt("ts_type", true),  
        ts_volume = dr.ToDecimal("ts_volume"),
        ts_primarycontainer = dr.ToInt("ts_primarycontainer", true), 
        ts_alqcontainer = dr.ToInt("ts_alqcontainer", true),
        ts_confidential = dr.ToBool("ts_confidential"),  
        ts_note = dr.ToDbString("ts_note"),  
        ts_noreport = dr.ToBool("ts_noreport"), 
        ts_uid = dr.ToDbString("ts_uid"), 
        ts_loinc = dr.ToDbString("ts_loinc"),
        ts_lastmodified = dr.DbToDateTime("ts_lastmodified"),  
        cs_notes = dr.ToDbString("cs_notes"),
        SampleTypeId = dr.ToInt("cs_type", true), 
        Status = eStatus.Existing
      };

      model_.lDto.Add(test_);
      return test_;
    }
  }

 /// <summary>
 /// Unlike TestsDto, the string properties here have no initializer, so they stay null until set.
 /// </summary>
 public class WorkStation
  {
    public int? w_id { get; set; }
    public string w_code { get; set; }
    public string w_name { get; set; }
    public int? w_instrument { get; set; }
    public WorkstationDownloadType w_type { get; set; }
    public WorkstationStatus w_status { get; set; }
    public int? w_facility { get; set; }
    public bool w_download { get; set; }
    public int? w_sampletype { get; set; }
    public WorkstationRefBy w_referenceby { get; set; }
  }
}
