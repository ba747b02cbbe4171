/*
 * Maps the rows of a DataTable into DsqDto objects and appends them to a DsqModel's lDto list.
 * Each row becomes one DTO marked Existing, and its payload bytes are decompressed only on
 * request.
 */
using System;
using System.Data;
using xEngine.Framework;
using MySqlClient;

namespace peldaBex
{
  /// <summary>
  /// Holds one dsqueue row in memory. A new instance takes DateTime.Now for its three timestamps
  /// and an empty string for most of its text fields.
  /// </summary>
  public class DsqDto
  {
    /// <summary>
    /// Nullable because a DTO built in code has no id until DsqModel.InsertOrUpdate stores the one
    /// returned by the insert.
    /// </summary>
    public int? dsq_id { get; set; }
    public DSQMessageType dsq_messagetype { get; set; }
    public string dsq_sourceUID { get; set; } = string.Empty;
    public DSQStatus dsq_status { get; set; }
    public DSQDirection dsq_type { get; set; }
    public int dsq_typeid { get; set; }
    public string dsq_exceptions { get; set; } = string.Empty;
    public byte[] dsq_data { get; set; }
    public DSQDataType dsq_datatype { get; set; }
    public DateTime dsq_dtadd { get; set; } = DateTime.Now;
    public DateTime dsq_dtdstry { get; set; } = DateTime.Now;
    public DateTime dsq_dtcomplete { get; set; } = DateTime.Now;
    public string dsq_destdevice { get; set; } = string.Empty;
    public string dsq_sourcedevice { get; set; } = string.Empty;
    public int? dsq_facility { get; set; }
    public eStatus Status { get; set; }
  }
  public static class DsqModelExtension
  {
    /// <summary>
    /// Appends rather than replaces, so calling Init twice on one model accumulates rows. If ToInt
    /// yields null for dsq_typeid, .Value throws and the remaining rows are not added.
    /// </summary>
    public static void Init(this DsqModel model_, DataTable dt_, bool fIncludeBytes = true)
    {
      foreach (DataRow row in dt_.Rows)
      {
        DsqDto dsq = new DsqDto
        {
          dsq_id = row.ToInt("dsq_id"),
          dsq_messagetype = (DSQMessageType)row.ToInt("dsq_messagetype"),
          dsq_exceptions = row.ToDbString("dsq_exceptions"),
          dsq_sourceUID = row.ToDbString("dsq_sourceUID"),
          dsq_status = (DSQStatus)row.ToInt("dsq_status"),
          dsq_typeid = row.ToInt("dsq_typeid").Value,
          dsq_dtadd = row.DbToDateTime("dsq_dtadd"),
          dsq_dtdstry = row.DbToDateTime("dsq_dtdstry"),
          dsq_dtcomplete = row.DbToDateTime("dsq_dtcomplete"),
          dsq_destdevice = row.ToDbString("dsq_destdevice"),
          dsq_sourcedevice = row.ToDbString("dsq_sourcedevice"),
          dsq_datatype = (DSQDataType)row.ToInt("dsq_datatype"),
          dsq_facility = row.ToInt("dsq_facility"),
          Status = eStatus.Existing
        };
        // When fIncludeBytes is false, dsq_data stays null.
        if(fIncludeBytes)
        {
          dsq.dsq_data = Compression.Decompress(row.ToByte("dsq_data"));
        }
        model_.lDto.Add(dsq);
      }
    }
  }
}
