/*
 * Keeps a process-wide, name-sorted cache of xclient rows and writes single rows back to MySQL.
 * ReadPersistent loads incrementally: it copies the cached list, asks only for rows changed since
 * the stored DbLastModified watermark, merges them by xclient_id through the Init extension, then
 * replaces Persistent and moves the watermark forward. InsertOrUpdate saves a DTO according to its
 * Status, then adds it to Persistent or re-sorts it there and broadcasts the change. Reset empties
 * the cache and sets the watermark back to its minimum, so the next ReadPersistent reloads the
 * whole table. Each database method first replaces the shared Status and records any exception in
 * it.
 */
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// One xclient row; Status tells InsertOrUpdate whether to insert it, update it, or leave it
    /// alone.
    /// </summary>
    public class UserStationDto
    {
        /// <summary>
        /// Null until InsertOrUpdate inserts the row and stores the id that Insert returns.
        /// </summary>
        public int? xclient_id { get; set; }
        public string xclient_guid { get; set; } = string.Empty;
        public DateTime xclient_dtcreated { get; set; } = DateTime.MinValue;
        public string xclient_name { get; set; } = string.Empty;
        public string xclient_code { get; set; } = string.Empty;
        public int? xclient_facility { get; set; }
        public string xclient_labelprinter { get; set; } = string.Empty;
        public int? xclient_flags { get; set; } = 0;
        public string xclient_printer { get; set; } = string.Empty;
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public eStatus Status { get; set; }
    }
    public static class UserStationModelExtensions
    {
        /// <summary>
        /// Merges rows into lDto by xclient_id instead of only appending, so a row fetched again
        /// replaces its older copy.
        /// </summary>
        public static void Init(this UserStationModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                int? id = dr.ToInt("xclient_id");
                // Example: lDto holds id 5 named "A" and the table brings id 5 named "B"; the old
                // entry is removed and the new one is appended at the end, so merged entries are
                // not re-sorted by name here.
                model_.lDto.RemoveAll(d => d.xclient_id == id);
                model_.lDto.Add(new UserStationDto
                {
                    xclient_id = dr.ToInt("xclient_id"),
                    xclient_guid = dr.ToDbString("xclient_guid"),
                    xclient_dtcreated = dr.DbToDateTime("xclient_dtcreated"),
                    xclient_name = dr.ToDbString("xclient_name"),
                    xclient_code = dr.ToDbString("xclient_code"),
                    xclient_facility = dr.ToInt("xclient_facility"),
                    xclient_labelprinter = dr.ToDbString("xclient_labelprinter"),
                    xclient_flags = dr.ToInt("xclient_flags"),
                    xclient_printer = dr.ToDbString("xclient_printer"),
                    lastmodified = dr.DbToDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }
    public class UserStationModel
    {
        /// <summary>
        /// Watermark for incremental reads: the highest lastmodified seen so far, or
        /// DateTime.MinValue to fetch everything.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// Shared cache read by FromId and kept sorted by AddPersistent; ReadPersistent swaps in a
        /// new list rather than changing this one in place.
        /// </summary>
        public static List<UserStationDto> Persistent = new List<UserStationDto>();
        /// <summary>
        /// Result of the last database call in this class, replaced at the start of each call.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        public static void Reset()
        {   // Equivalente a cargar por primera vez. Igualar la fecha a la mínima provoca
            // que se vuelvan a cargar todos los datos.
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }
        /// <summary>
        /// Returns the merged cache, or an empty list on failure while Persistent keeps its
        /// previous contents.
        /// </summary>
        public static List<UserStationDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {   // Para find debe obtener la persistencia existente y
                    // agregarle los nuevos registros o actualizar los actualizados.
                    UserStationModel Model = new UserStationModel();
                    // The merge works on a copy, so an exception during the query or Init leaves
                    // Persistent as it was.
                    if (UserStationModel.Persistent.Count > 0)
                    {
                        Model.lDto = UserStationModel.Persistent.ToList();
                    }
                    // Uses >= rather than >, so rows stamped exactly at the watermark come back on
                    // the next call; Init's RemoveAll keeps them from being duplicated, and rows
                    // with a NULL lastmodified are fetched on every call.
                    var sQuery = "Select * From xclient\r\n" +
                        "                        Where (lastmodified Is NULL OR lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "')\r\n" +
                        "                        Order By xclient_name";
                    DataTable dt = dbSQL.DtQuery(sQuery);
                    if (dt.Rows.Count > 0)
                    {
                        // Mayor Fecha de Modificación de la Base de Datos
                        object dtmax = dt.Compute("MAX(lastmodified)", null);
                        // MAX ignores NULLs, so DBNull means every fetched row had a NULL
                        // lastmodified; the current time is used as the watermark instead.
                        DbLastModified = (dtmax == DBNull.Value) ? DateTime.Now : (DateTime)dtmax;
                        Model.Init(dt);
                    }
                    // Publishes the merged copy as the new cache, already in the order Init
                    // produced.
                    UserStationModel.Persistent = Model.lDto.ToList();
                    return UserStationModel.Persistent;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "UserStationModel-Persistent", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "UserStationModel-Persistent, " + ex.Message;
                return new List<UserStationDto>();
            }
        }
        public UserStationDto Dto { get; set; }
        public List<UserStationDto> lDto { get; set; } = new List<UserStationDto>();
        /// <summary>
        /// Returns null when no cached row has this id, including when the cache has not been
        /// loaded yet.
        /// </summary>
        public static UserStationDto FromId(int? id_)
        {
            return Persistent.Find(u => u.xclient_id == id_);
        }
        /// <summary>
        /// Returns the row's xclient_id on success and -1 on any failure; Status values other than
        /// New and Dirty skip the database and just return the id.
        /// </summary>
        public static int InsertOrUpdate(UserStationDto dto_)
        {
            int ret;
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // The timestamp is set before SetQuery so that it is written with the
                            // row and later read back by ReadPersistent's watermark filter.
                            dto_.lastmodified = DateTime.Now;
                            // SetQuery never sets xclient_id on insert, so the database assigns it
                            // and Insert's return value becomes the id; a negative value means the
                            // insert failed.
                            dto_.xclient_id = dbSQL.Insert(SetQuery(dto_, dbSQL, "Insert Into xclient ", true));
                            if (dto_.xclient_id < 0)
                                return -1;
                            dto_.Status = eStatus.Existing;
                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            if (!dbSQL.Update(SetQuery(dto_, dbSQL, "Update xclient ", false)))
                                return -1;
                            // Re-sorts the cached entry because the update may have changed
                            // xclient_name.
                            UpdatePersistent(dto_);
                            break;
                    }
                    ret = dto_.xclient_id.Value;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "UserStationModel-InsertOrUpdate", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "UserStationModel-InsertOrUpdate, " + ex.Message;
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Appends a MySQL "Set col = ..." list to the Insert or Update prefix, passing every value
        /// through dbSQL.SetAndAdd under a fixed name; fNew suppresses the Where clause.
        /// </summary>
        private static string SetQuery(UserStationDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += $" Set xclient_guid = {dbSQL.SetAndAdd("@Guid", Dto.xclient_guid)}";
            sQuery += $" ,xclient_dtcreated =  {dbSQL.SetAndAdd("@DTcreated",Dto.xclient_dtcreated)}";
            sQuery += $" ,xclient_name =  {dbSQL.SetAndAdd("@Name",Dto.xclient_name)}";
            sQuery += $" ,xclient_code =  {dbSQL.SetAndAdd("@Code", Dto.xclient_code)}";
            sQuery += $" ,xclient_facility =  {dbSQL.SetAndAdd("@Facility", Dto.xclient_facility)}";
            sQuery += $" ,xclient_labelprinter =  {dbSQL.SetAndAdd("@Label", Dto.xclient_labelprinter)}";
            sQuery += $" ,xclient_flags =  {dbSQL.SetAndAdd("@Flags", Dto.xclient_flags)}";
            sQuery += $" ,xclient_printer =  {dbSQL.SetAndAdd("@Printer", Dto.xclient_printer)}";
            sQuery += $" ,lastmodified =  {dbSQL.SetAndAdd("@DTlastmodified", Dto.lastmodified)}";
            if (!fNew)
            {   // No le agregamos el 'Where' solo lo recibe cuando si va, el insert/update
                // Update targets the single row whose key is the DTO's xclient_id.
                sQuery += $" Where xclient_id = {dbSQL.SetAndAdd("@IDX", Dto.xclient_id)}";
            }
            return sQuery;
        }
        /// <summary>
        /// Appends and then re-sorts the whole list by name with string.CompareTo, so Persistent
        /// stays alphabetical after each insert.
        /// </summary>
        private static void AddPersistent(UserStationDto dto_)
        {
            Persistent.Add(dto_);
            Persistent.Sort((x, y) => x.xclient_name.CompareTo(y.xclient_name));
            PersistentBroadcast.Broadcast(kvPersistent.UserStation);
        }
        private static void DeletePersistent(UserStationDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.UserStation);
        }
        /// <summary>
        /// Removing and then re-adding puts the entry back in sorted order and triggers the same
        /// broadcast as an insert.
        /// </summary>
        private static void UpdatePersistent(UserStationDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
