/*
 * Keeps a process-wide cache of fax printers, read from the faxes table joined with its doctor and
 * location link table, and writes single printers back. ReadPersistent fills Persistent
 * incrementally, using DbLastModified as a watermark. The lookup methods only search that cached
 * list, so they find nothing until a read has run. InsertOrUpdate chooses an insert, update or
 * delete from the DTO's Status, writes the link rows through InsertDocsLocs, then changes
 * Persistent and broadcasts the change. Status holds the outcome of the latest read or write, and
 * Reset empties the cache so the next read loads every row again.
 */
using MySqlClient;
using xEngine.Framework;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace peldaBex
{
    public class FaxPrinterModel
    {
        public FaxPrinterModel()
        {
            
        }
        public FaxPrinterDto Dto { get; set; }
        public List<FaxPrinterDto> lDto { get; set; } = new List<FaxPrinterDto>();
       
        /// <summary>
        /// Watermark of the newest lastmodified seen so far; MinValue makes the next query match
        /// every row.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;
        public static List<FaxPrinterDto> Persistent = new List<FaxPrinterDto>();
        /// <summary>
        /// Replaced at the start of each ReadPersistent and InsertOrUpdate, so it only describes
        /// the latest call; after a failure it holds eDbStatus.Error and the exception message.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// The watermark and the list have to be cleared together: clearing only the list would
        /// leave later reads fetching just the rows newer than the old watermark.
        /// </summary>
        public static void Reset() 
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }
        public static List<FaxPrinterDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClient.MySqlClientProxy())
                {
                    var model = new FaxPrinterModel();
                    // The model starts from a copy of the cache, so Init gets the cached printers
                    // along with the new rows, and the shared list is not touched until the final
                    // assignment.
                    if(Persistent.Count > 0) model.lDto = Persistent.ToList();
                    // Rows whose lastmodified is NULL match every time, and the comparison is >=,
                    // so rows stamped exactly at the watermark are read again. Through the left
                    // join, a printer with two links gives two rows, and one with no links gives
                    // one row with NULL link columns.
                    var dt = dbSql.DtQuery($@"Select * from faxes fp
                                        LEFT JOIN xfptodocloc xf ON xf.xdlf_fpid = fp.fax_id
                                        Where lastmodified IS NULL OR
                                        lastmodified >= '{DbLastModified.ToMySqlDateTimeString()}'");
                    // No changed rows: the cache is returned as it is and the watermark stays put.
                    if (dt.Rows.Count == 0)
                        return Persistent;
                    if (dt.Rows.Count > 0)
                    {                     
                        // Example: rows stamped 10:00 and 10:05 set the watermark to 10:05. If
                        // every matched row has a NULL stamp, the aggregate gives DBNull and the
                        // local clock is used instead.
                        var max = dt.Compute("MAX(lastmodified)", null);
                        DbLastModified = (max == DBNull.Value) ? DateTime.Now : (DateTime)max;
                        FaxPrinterModelExtensions.Init(model, dt);
                    }
                
                    // Back-links each device to its fax printer so callers can reach the printer
                    // from the device; a printer whose device is not in the device cache is skipped.
                    foreach (var f in model.lDto)
                        if (f.device != null)
                            f.device.faxPrinter = f;

                    // Persistent gets a new list instance rather than being filled in place, so
                    // lists handed out earlier keep their old contents.
                    Persistent = model.lDto.ToList();
                   return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "FaxPrinterModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "FaxPrinterModel-Persistent, " + e.Message;
                // On failure the cache keeps its previous contents; only the caller gets an empty
                // list.
                return new List<FaxPrinterDto>();
            }
        }
        public static List<FaxPrinterDto> ReadFaxPrinters(int? facility_)
        {
            // A null facility returns the cache list itself; a facility id returns a new list,
            // built by FindAll, of the printers whose dev_facility matches.
            return facility_ == null ? Persistent : Persistent.FindAll(d => d.dev_facility == facility_);
        }
        public static bool LabelPrinterExists(string name_)
        {
            // Compares the device name of each cached printer by ordinal string equality.
            return Persistent.Find(r => r.device.dev_name == name_) != null;
        }
        public static bool LabelPrinterAliasExists(string alias_)
        {
            return Persistent.Find(r => r.device.dev_alias == alias_) != null;
        }
        public static FaxPrinterDto FromId(int id_)
        {
            // Returns null when no cached printer has the id.
            return Persistent.Find(f => f.fax_id == id_);
        }

        
        /// <summary>
        /// Turns joined rows into doctor and location links on dto_. A row whose xdlf_type is null,
        /// as the left join gives for a printer with no links, is skipped, and a type that is
        /// neither Doctor nor Location is dropped. Links start as Existing, so InsertDocsLocs will
        /// not insert them again.
        /// </summary>
        public static void createXref(DataTable dt, FaxPrinterDto dto_)
        {
            foreach (DataRow dr in dt.Rows)
            {
                fDocLocDto item;
                if (dr.ToInt("xdlf_type").HasValue )
                {
                    item = new fDocLocDto
                    {
                        xdlf_fpid = dr.ToInt("xdlf_fpid"),
                        xdlf_type = (DocLocType)dr.ToInt("xdlf_type"),
                        xdif_dlid = dr.ToInt("xdif_dlid"),
                        Status = eStatus.Existing
                    };
                    switch ((DocLocType) dr.ToInt("xdlf_type"))
                    {
                        case DocLocType.Doctor:
                            dto_.docList.Add(item);
                            break;
                        case DocLocType.Location:
                            dto_.locList.Add(item);
                            break;
                    }
                }
            }
        }
        #region Queries
        /// <summary>
        /// Returns the printer id after an insert or update, 0 after a delete and -1 on any
        /// failure, with the message left in Status. A DTO whose Status is none of New, Dirty or
        /// Delete writes nothing and just returns its id.
        /// </summary>
        public static int InsertOrUpdate(FaxPrinterDto Dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClient.MySqlClientProxy())
                {
                    switch (Dto_.Status)
                    {
                        case eStatus.New:
                            // Insert returns the new key; a negative value is turned into an
                            // exception so that the catch below reports it as -1.
                            Dto_.fax_id = dbSql.Insert(setQuery(Dto_, dbSql, "Insert Into faxes ", true));
                            if (Dto_.fax_id < 0) throw new Exception("Failed to Insert Fax Printer:");
                            Dto_.Status = eStatus.Existing;
                            // Links are written after the printer insert because new links take
                            // their xdlf_fpid from the freshly assigned fax_id.
                            InsertDocsLocs(Dto_.docList, Dto_.fax_id, dbSql);
                            InsertDocsLocs(Dto_.locList, Dto_.fax_id, dbSql);
                            AddPersistent(Dto_);
                            break;
                        case eStatus.Dirty:
                            if (!dbSql.Update(setQuery(Dto_, dbSql, "Update faxes ", false)))
                                throw new Exception("Failed to Update Fax Printer:");
                            Dto_.Status = eStatus.Existing;
                            InsertDocsLocs(Dto_.docList, Dto_.fax_id, dbSql);
                            InsertDocsLocs(Dto_.locList, Dto_.fax_id, dbSql);
                            UpdatePersistent(Dto_);
                            break;
                        case eStatus.Delete:
                            // Rows that point at the printer or its device are deleted first and
                            // the faxes row last. The soutlist and ooutlist deletes use the device
                            // id, so Dto_.device must be set for a delete.
                            if (!dbSql.Delete($"Delete From xfptodocloc Where xdlf_fpid={Dto_.fax_id}"))
                                throw new Exception("Failed to Delete Fax Printer: xfptodocloc");
                            if (!dbSql.Delete($"Delete From soutlist Where so_devid={Dto_.device.dev_id}"))
                                throw new Exception("Failed to Delete Fax Printer: Soutlist");
                            if (!dbSql.Delete($"Delete From ooutlist Where oo_devid ={Dto_.device.dev_id}"))
                                throw new Exception("Failed to Delete Fax Printer: ooutlist");
                            if (!dbSql.Delete($"Delete From faxes where fax_id={Dto_.fax_id}"))
                                throw new Exception("Failed to Delete Fax Printer:");
                            DeletePersistent(Dto_);
                            return 0;
                    }
                    return Dto_.fax_id.Value;
                }
                
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "FaxPrinterModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "FaxPrinterModel-Persistent, " + e.Message;
                return -1;
            }
        }
        #endregion
        #region PrivateMethods

        /// <summary>
        /// Builds a MySQL INSERT ... SET or UPDATE ... SET statement whose values are added as
        /// parameters through SetAndAdd. Only an update gets the WHERE on fax_id, since an insert
        /// lets the database assign it.
        /// </summary>
        private static string setQuery(FaxPrinterDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set fax_devid = " + dbSQL.SetAndAdd("@Devid", Dto_.fax_devid, dbSQL);
            sQuery += " ,fax_auto = " + dbSQL.SetAndAdd("@Auto", Dto_.fax_auto, dbSQL);
            sQuery += " ,fax_flags = " + dbSQL.SetAndAdd("@Flags", Dto_.fax_flags, dbSQL);
            sQuery += " ,fax_dt = " + dbSQL.SetAndAdd("@DT", Dto_.fax_dt, dbSQL);
            sQuery += " ,fax_port = " + dbSQL.SetAndAdd("@RegName", Dto_.fax_port, dbSQL);
            if (!fNew)
                sQuery += " Where fax_id = " + dbSQL.SetAndAdd("@IDX", Dto_.fax_id, dbSQL);
            return sQuery;
        }

        private static void InsertDocsLocs(List<fDocLocDto> items_, int? fpid_, MySqlClient.MySqlClientProxy dbSQL)
        {
            var query = string.Empty;
            // Iterates over a copy because the Delete case removes items from items_, which would
            // break a foreach over the list itself.
            foreach (var dto in items_.ToList())
            {
                // Every link reuses the names @RID, @Type and @DlId, so the previous link's
                // parameters are cleared first.
                dbSQL.ClearParameters();
                switch (dto.Status)
                {
                    case eStatus.New:
                        // Stamps the printer id on new links; for a printer inserted in the same
                        // call, that id is only known now. Links in any status other than New or
                        // Delete are not written.
                        dto.xdlf_fpid = fpid_;
                        if(dbSQL.Insert(SetXfpParams(dto,dbSQL,"Insert Into xfptodocloc ")) < 0 )
                            throw new Exception("Failed to Insert: xfptodocloc");
                        dto.Status = eStatus.Existing;
                        break;
                    case eStatus.Delete:
                        // The delete matches the link row on its printer, type and doctor or location id.
                        if (!dbSQL.Delete("Delete From xfptodocloc Where xdlf_fpid = " + dbSQL.SetAndAdd("@RID", dto.xdlf_fpid, dbSQL)
                            + " And xdlf_type = " + dbSQL.SetAndAdd("@Type", dto.xdlf_type, dbSQL)
                            + " And xdif_dlid = " + dbSQL.SetAndAdd("@DlId", dto.xdif_dlid, dbSQL)))
                             throw new Exception("Failed to Delete: xfptodocloc");
                        items_.Remove(dto);
                        break;                    
                }
            }
        }
        /// <summary>
        /// Builds the SET clause for one link row; it is used only for inserts.
        /// </summary>
        private static string SetXfpParams(fDocLocDto Dto, MySqlClientProxy dbSQL, string query_)
        {
            query_ += " Set xdlf_fpid = " + dbSQL.SetAndAdd("@RID", Dto.xdlf_fpid, dbSQL); 
            query_ += " ,xdlf_type =  " + dbSQL.SetAndAdd("@Type", Dto.xdlf_type, dbSQL);
            query_ += " ,xdif_dlid =  " + dbSQL.SetAndAdd("@DlId", Dto.xdif_dlid, dbSQL);
            return query_;
        }
        private static void AddPersistent(FaxPrinterDto dto_)
        {
            Persistent.Add(dto_);
            // Each cache change is followed by a broadcast of the FaxPrinter key.
            PersistentBroadcast.Broadcast(kvPersistent.FaxPrinter);
        }
        private static void DeletePersistent(FaxPrinterDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.FaxPrinter);
        }
        private static void UpdatePersistent(FaxPrinterDto dto_)
        {
            // Remove followed by AddPersistent moves the entry to the end and broadcasts once; if
            // dto_ was not in the cache, it is simply appended.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
        #endregion
    }
}
