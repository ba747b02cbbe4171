/*
 * Keeps a process-wide cache of visit types read from the visittypestatic table, and serves
 * lookups and combo-box settings from it. ReadPersistent fills the static Persistent list through
 * the Init extension, which turns each row into a VisitTypeDto marked Existing. FromId, FromCode,
 * FromDataRow and MakeCbOptions all read that list, so they find no table entries until
 * ReadPersistent has succeeded, or after Reset. Read failures are reported through the static
 * Status rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using peldaBex;
using xWidgets;


namespace peldaBex {
    public class VisitTypeDto {
        public int? vt_id { get; set; }
        public eStatus Status { get; set; }
        public string vt_code { get; set; } = string.Empty;
        public string vt_desc { get; set; } = string.Empty;
        public DateTime lastmodified { get; set; } = DateTime.MinValue;

        /// <summary>
        /// These fixed entries come from eBsAdditions values, not table rows. MakeCbOptions passes
        /// them beside Persistent to ModelBs.MakeBs, and uses Select when no opts are given.
        /// </summary>
        public static VisitTypeDto Select = new VisitTypeDto { vt_id = (int)eBsAdditions.Select, vt_code = ModelBs.FromType(eBsAdditions.Select), vt_desc = "Select Visit Type" };
        public static VisitTypeDto New = new VisitTypeDto { vt_id = (int)eBsAdditions.New, vt_code = ModelBs.FromType(eBsAdditions.New), vt_desc = "New Visit Type" };
        public static VisitTypeDto Default = new VisitTypeDto { vt_id = (int)eBsAdditions.Default, vt_code = ModelBs.FromType(eBsAdditions.Default), vt_desc = "Default Visit Type" };
        public static VisitTypeDto None = new VisitTypeDto { vt_id = (int)eBsAdditions.None, vt_code = ModelBs.FromType(eBsAdditions.None), vt_desc = "" };
    }

    public static class VisitTypeModelExtension {
        public static void Init(this VisitTypeModel model_, DataTable dt_)
        {
            // Appends to lDto without clearing it, which is why ReadPersistent clears the list
            // before calling this.
            foreach (DataRow dr in dt_.Rows) {
                model_.lDto.Add(new VisitTypeDto {
                    vt_id = dr.ToInt("vt_id", false),
                    vt_code = dr.ToDbString("vt_code"),
                    vt_desc = dr.ToDbString("vt_desc"),
                    lastmodified = dr.DbToDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }


    public class VisitTypeModel {
        public VisitTypeDto Dto { get; set; }
        public List<VisitTypeDto> lDto = new List<VisitTypeDto>();

        private static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// The cache is shared by the whole process. ReadPersistent returns this instance itself,
        /// so a later Reset's Clear also empties lists that callers already hold.
        /// </summary>
        public static List<VisitTypeDto> Persistent = new List<VisitTypeDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        public static VisitTypeModel Create()
        {
            return new VisitTypeModel();
        }

        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }
        public static List<VisitTypeDto> ReadPersistent()
        {
            try {
                // A fresh status is created on each call, so an error from an earlier read does
                // not linger.
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClient.MySqlClientProxy()) {
                    VisitTypeModel m = VisitTypeModel.Create();
                    // Seeding with the current cache means a query that returns no rows leaves
                    // Persistent as it was instead of emptying it.
                    if (Persistent.Count > 0)
                        m.lDto = Persistent.ToList();

                    var dt = dbSql.DtQuery("Select * from visittypestatic ");
                    if (dt.Rows.Count > 0) {
                        object maxtime = dt.Compute("MAX(lastmodified)", null);
                        // MAX over a column whose values are all null yields DBNull, and in that
                        // case the current time is stored.
                        DbLastModified = maxtime == DBNull.Value ? DateTime.Now : (DateTime)maxtime;
                        m.lDto.Clear();
                        m.Init(dt);
                    }
                    Persistent = m.lDto.ToList();
                    return Persistent;
                }
            } catch (Exception ex) {
                // On failure the cache is left unchanged. Callers get an empty list, and Status
                // carries the message.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "VisitTypeModel-Persistent", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "VisitTypeModel-Persistent, " + ex.Message;
                return new List<VisitTypeDto>();
            }
        }


        /// <summary>
        /// Reads vt_id from the row and returns the first cached entry with that id, or null if
        /// there is none.
        /// </summary>
        public static VisitTypeDto FromDataRow(DataRow dr)
        {
            return Persistent.Find(p => p.vt_id == dr.ToInt("vt_id", true));
        }

        /// <summary>
        /// By default the combo box shows vt_desc, stores vt_id and lists code and description
        /// columns. A non-empty override replaces its default, and an empty one keeps it.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<VisitTypeDto> opts = null)
        {
            ExCb retcb = new ExCb { DisplayMember = "vt_desc", ValueMember = "vt_id", DropDownColumns = "vt_code,vt_desc", DropDownColumnsHeaders = "Code" + "\r\n" + "Description", FacilityCol = String.Empty, FacilityId = null };
            if (opts == null) {
                retcb.Opts = new List<int> { (int)VisitTypeDto.Select.vt_id };
                retcb.Bs = ModelBs.MakeBs(Persistent, new List<VisitTypeDto> { VisitTypeDto.Select });
            } else {
                List<int> ret = new List<int>();
                foreach (var opt in opts) {
                    // The cast throws InvalidOperationException for an entry whose vt_id is null.
                    ret.Add((int)opt.vt_id);
                }
                retcb.Opts = ret;
                retcb.Bs = ModelBs.MakeBs(Persistent, opts);
            }
            if (!String.IsNullOrEmpty(DisplayMember))
                retcb.DisplayMember = DisplayMember;
            if (!String.IsNullOrEmpty(DropDownColumns))
                retcb.DropDownColumns = DropDownColumns;
            if (!String.IsNullOrEmpty(DropDownColumnsHeaders))
                retcb.DropDownColumnsHeaders = DropDownColumnsHeaders;
            return retcb;
        }

        public static VisitTypeDto FromId(int? id_)
        {
            // This is a nullable comparison: a null id_ matches an entry whose vt_id is null, and
            // no match returns null.
            return Persistent.Find(v => v.vt_id == id_);
        }
        public static VisitTypeDto FromCode(string code_)
        {
            // String == is an exact, case-sensitive match.
            return Persistent.Find(v => v.vt_code == code_);
        }
    }
}
