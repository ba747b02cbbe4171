/*
 * Caches label printers in LabelPrinterModel.Persistent and keeps them in step with the labels and
 * xltodocloc tables. ReadPersistent loads rows changed since a watermark through the
 * LabelPrinterDto Init extensions and links each printer back to its device. Lookups, facility
 * filters and combo box options then work only on that cache. InsertOrUpdate writes a printer and
 * its doctor and location assignments by eStatus, returns the printer id, 0 for a delete or -1 on
 * failure, and updates the cache with a LabelPrinter broadcast.
 */
using System.Collections.Generic;
using xEngine.Framework;
using System;
using System.Linq;
using System.Data;
using MySqlClient;
using xWidgets;

namespace peldaBex
{
    public class LabelPrinterModel
    {
        /// <summary>
        /// Watermark for incremental reads, moved to the newest lastmodified that a read returns.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;

        public static List<LabelPrinterDto> Persistent = new List<LabelPrinterDto>();

        /// <summary>
        /// Result of the last ReadPersistent or InsertOrUpdate; each call replaces it and marks it
        /// Error only when an exception is caught.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        public LabelPrinterDto Dto { get; set; }

        public List<LabelPrinterDto> lDto {get;set;} = new List<LabelPrinterDto>();

        /// <summary>
        /// Clearing the watermark together with the cache makes the next read fetch every row
        /// again.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        public static List<LabelPrinterDto> ReadPersistent()
        {
            // Built before the try, so it captures the watermark as it stands at call time. The
            // LEFT JOIN returns one row per assignment, and a printer without assignments still
            // yields one row. The >= comparison rereads rows stamped exactly at the watermark.
            var dsQRY = @"Select * from labels rp
                                    LEFT JOIN xltodocloc xpr ON xpr.xlp_lpid = rp.lpd_id
                                    Where lastmodified IS NULL OR
                                    lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "'";
            try
            {
                Status = new DataBaseStatus();

                using (var dbSQL = new MySqlClientProxy())
                {
                    LabelPrinterModel mdl = new LabelPrinterModel();

                    // Starting from a copy keeps the printers that this read does not return.
                    if (LabelPrinterModel.Persistent.Count > 0)
                    {
                        mdl.lDto = LabelPrinterModel.Persistent.ToList();
                    }

                    DataTable dt = dbSQL.DtQuery(dsQRY);
                    // With no changed rows the current cache is returned as it is, without
                    // relinking devices.
                    if (dt.Rows.Count == 0)
                        return Persistent;

                    if (dt.Rows.Count > 0)
                    {
                        var lastModified = dt.Compute("MAX(lastmodified)", null);
                        // If every lastmodified is NULL, MAX gives DBNull and the watermark
                        // becomes the local current time.
                        DbLastModified = lastModified == DBNull.Value ? DateTime.Now : (DateTime) lastModified;

                        // Init adds each returned row to the copied list as a new printer.
                        mdl.Init(dt);
                    }

                    // the model is both a child and a parent

                    foreach (LabelPrinterDto pr in mdl.lDto)
                    {
                        // Every printer in the list, old or newly read, must have a device,
                        // because the back-reference is written through it.
                        pr.device.labelPrinter = pr;
                    }

                    // Only a completed read replaces the cache; on an exception the old cache
                    // stays and an empty list is returned.
                    LabelPrinterModel.Persistent = mdl.lDto.ToList();
                    return LabelPrinterModel.Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LabelPrinterModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "LabelPrinterModel-Persistent, " + e.Message;
                return new List<LabelPrinterDto>();
            }
        }

        /// <summary>
        /// Cached printer with the row's lpd_id, or null.
        /// </summary>
        public static LabelPrinterDto FromDataRow(DataRow dr)
        {
            return LabelPrinterModel.Persistent.Find(p => p.lpd_id == dr.ToInt("lpd_id"));
        }

        /// <summary>
        /// Bound to dev_name and lpd_id, with FacilityCol set to dev_facility and FacilityId to the
        /// given facility; non-empty string arguments override the defaults. Each opts item needs
        /// an lpd_id, since .Value throws on null.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<LabelPrinterDto> opts = null)
        {
            ExCb e = new ExCb()
            {
                DisplayMember = "dev_name",
                ValueMember = "lpd_id",
                DropDownColumns = "dev_name",
                DropDownColumnsHeaders = "Name",
                FacilityCol = "dev_facility",
                FacilityId = facility,
            };

            if (opts == null)
            {
                e.Opts = new List<int> { LabelPrinterDto.Select.lpd_id.Value };
                e.Bs = ModelBs.MakeBs(LabelPrinterModel.Persistent, new List<LabelPrinterDto> { LabelPrinterDto.Select });
            }
            else
            {
                var ii = new List<int>();
                foreach (var o in opts)
                    ii.Add(o.lpd_id.Value);

                e.Opts = ii;
                e.Bs = ModelBs.MakeBs(LabelPrinterModel.Persistent, opts);
            }

            if (!string.IsNullOrEmpty(DisplayMember))
                e.DisplayMember = DisplayMember;
            if (!string.IsNullOrEmpty(DropDownColumns))
                e.DropDownColumns = DropDownColumns;
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
                e.DropDownColumnsHeaders = DropDownColumnsHeaders;

            return e;
        }

        public static List<LabelPrinterDto> ReadLabelPrinters(int? facility_)
        {
            // Without a facility the cache list itself is returned, not a copy, so changes to it
            // change the cache.
            if (!facility_.HasValue)
                return LabelPrinterModel.Persistent;

            // A printer whose dev_facility is null never matches a given facility.
            return LabelPrinterModel.Persistent.FindAll(d => d.dev_facility == facility_);
        }

        public static bool LabelPrinterExists(string name_)
        {
            // Name and alias lookups read through device, so every cached printer needs one;
            // matching is exact and case-sensitive.
            var  rp = LabelPrinterModel.Persistent.Find(r=>r.device.dev_name == name_);
                    
            return (rp != null);
        }

        public static bool LabelPrinterAliasExists(string alias_)
        {
            var rp = LabelPrinterModel.Persistent.Find(r => r.device.dev_alias == alias_);

            return (rp != null);
        }

        public static LabelPrinterDto FromID(int id_)
        {
            return LabelPrinterModel.Persistent.Find(l => l.lpd_id == id_);
        }

        public static LabelPrinterDto FromAlias(string alias_)
        {
            return LabelPrinterModel.Persistent.Find(l => l.device.dev_alias == alias_);
        }

        /// <summary>
        /// Rows with a NULL xlp_type, such as a printer's LEFT JOIN row with no assignment, are
        /// skipped. Doctor rows go to docList, Location rows to loclist, and any other type is
        /// dropped.
        /// </summary>
        public static void createXref(DataTable dt, LabelPrinterDto dto_)
        {
            foreach (DataRow r in dt.Rows)
            {
                if (r.ToInt("xlp_type") != null)
                {
                    lDocLocDto dl = new lDocLocDto
                    {
                        xlp_lpid = r.ToInt("xlp_lpid"),
                        xlp_type = (DocLocType)r.ToInt("xlp_type").Value,
                        xlp_dlid = r.ToInt("xlp_dlid"),
                        Status = eStatus.Existing

                    };

                    switch ((DocLocType)r.ToInt("xlp_type").Value)
                    {
                        case DocLocType.Doctor:
                            dto_.docList.Add(dl);
                            break;
                        case DocLocType.Location:
                            dto_.loclist.Add(dl);
                            break;
                    }
                }
            }
        }

    

        /// <summary>
        /// Returns the printer id after an insert or update; on an exception it logs, marks Status
        /// as Error and returns -1.
        /// </summary>
        public static int InsertOrUpdate(LabelPrinterDto Dto_)
        {
            try
            {
                LabelPrinterModel.Status = new DataBaseStatus();

                using (var dbSQL = new MySqlClientProxy())
                {
                    switch (Dto_.Status)
                    { 
                        case eStatus.New:
                            // Insert returns the new lpd_id; a negative value counts as failure.
                            Dto_.lpd_id = dbSQL.Insert(SetQuery(Dto_, dbSQL, "Insert Into labels ", true));
                            if (Dto_.lpd_id < 0)
                            {
                                throw new Exception("Failed to Insert Labels: ");
                            }
                            // Assignments are written after the printer so that new ones can take
                            // its fresh id as xlp_lpid.
                            LabelPrinterModel.InsertDocsLocs(Dto_.loclist, Dto_.lpd_id, dbSQL);
                            LabelPrinterModel.InsertDocsLocs(Dto_.docList, Dto_.lpd_id, dbSQL);
                            AddPersistent(Dto_);
                            break;
                        case eStatus.Dirty:
                            if (!dbSQL.Update(SetQuery(Dto_, dbSQL, "Update labels ", false)))
                            {
                                throw new Exception("Failed to Update Labels");
                            }
                            // Dirty also goes through InsertDocsLocs, which acts only on
                            // assignments marked New or Delete.
                            LabelPrinterModel.InsertDocsLocs(Dto_.loclist, Dto_.lpd_id, dbSQL);
                            LabelPrinterModel.InsertDocsLocs(Dto_.docList, Dto_.lpd_id, dbSQL);
                            UpdatePersistent(Dto_);
                            break;
                        case eStatus.Delete:
                            // Assignments are deleted before the printer row, so no xltodocloc row
                            // is left pointing at a removed label.
                            if (!dbSQL.Delete($"Delete From xltodocloc Where xlp_lpid={Dto_.lpd_id}"))
                            {
                                throw new Exception("Failed to Delete xltodocloc");
                            }

                            if (!dbSQL.Delete($"Delete From labels where lpd_id={Dto_.lpd_id}"))
                            {
                                throw new Exception("Failed to Delete Label");
                            }
                            DeletePersistent(Dto_);
                            // Delete returns 0 rather than the id; other statuses write
                            // nothing and return the existing id.
                            return 0;
                    }
                    // A null lpd_id here makes .Value throw, which the catch turns into -1.
                    return Dto_.lpd_id.Value;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LabelPrinterModel-Persistent", e.Message);
                LabelPrinterModel.Status.Status = eDbStatus.Error;
                LabelPrinterModel.Status.Message = "LabelPrinterModel-Persistent, " + e.Message;
                return -1;
            }
        }

        /// <summary>
        /// Writes lpd_devid and lpd_model in SET form; with fNew false a Where on lpd_id makes it
        /// an update.
        /// </summary>
        static string SetQuery(LabelPrinterDto Dto, MySqlClientProxy dbSQL, string query, bool fNew)
        {
            query += " Set lpd_devid = " + dbSQL.SetAndAdd("@Devid", Dto.lpd_devid, dbSQL);
            query += " ,lpd_model =  " + dbSQL.SetAndAdd("@Model", Dto.lpd_model, dbSQL);


            if (!fNew)
            {
                query += " Where lpd_id = " + dbSQL.SetAndAdd("@IDX", Dto.lpd_id, dbSQL);
            }

            return query;
        }
        static void InsertDocsLocs(List<lDocLocDto> items_, int? lpid_, MySqlClientProxy dbSQL)
        {
            foreach (lDocLocDto Dto in items_)
            {
                dbSQL.ClearParameters();
                switch (Dto.Status)
                {
                    case eStatus.New:
                        // Stamping the printer id here links the assignments of a printer inserted
                        // just before.
                        Dto.xlp_lpid = lpid_;
                        if (dbSQL.Insert(SetXlpParams(Dto, dbSQL, "Insert Into xltodocloc ")) < 0)
                        {
                            throw new Exception("Failed to Insert: xltodocloc");
                        }
                        break;
                    case eStatus.Delete:
                        // The Delete statement matches the assignment on printer, type and target id.
                        if (!dbSQL.Delete("Delete From xltodocloc Where xlp_lpid = " + dbSQL.SetAndAdd("@RID", Dto.xlp_lpid, dbSQL)
                            + " And xlp_type = " + dbSQL.SetAndAdd("@Type", Dto.xlp_type, dbSQL)
                            + " And xlp_dlid = " + dbSQL.SetAndAdd("@Dlid", Dto.xlp_dlid, dbSQL)))
                        {
                            throw new Exception("Failed to Delete: xltodocloc");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the SET part of an xltodocloc insert from all three key columns.
        /// </summary>
        static string SetXlpParams(lDocLocDto Dto, MySqlClientProxy dbSQL, string query_)
        {
            query_ += " Set xlp_lpid = " + dbSQL.SetAndAdd("@RID", Dto.xlp_lpid, dbSQL);
            query_ += " ,xlp_type =  " + dbSQL.SetAndAdd("@Type", Dto.xlp_type, dbSQL);
            query_ += " ,xlp_dlid =  " + dbSQL.SetAndAdd("@Dlid", Dto.xlp_dlid, dbSQL);

            return query_;
        }
        /// <summary>
        /// Every cache change broadcasts kvPersistent.LabelPrinter so listeners can reload.
        /// </summary>
        static void AddPersistent(LabelPrinterDto dto_)
        {
            LabelPrinterModel.Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.LabelPrinter);
        }

        static void DeletePersistent(LabelPrinterDto dto_)
        {
            LabelPrinterModel.Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.LabelPrinter);
        }

        /// <summary>
        /// Remove matches this same instance, since LabelPrinterDto keeps reference equality; the
        /// printer is re-added at the end with a single broadcast.
        /// </summary>
        static void UpdatePersistent(LabelPrinterDto dto_)
        {
            LabelPrinterModel.Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
