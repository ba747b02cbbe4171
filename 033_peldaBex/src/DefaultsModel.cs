/*
 * Keeps the order-entry defaults in a static cache and writes changes back through
 * MySqlClientProxy. ReadPersistent reloads the whole table into Persistent, ordered by group and
 * then by order. InsertOrUpdate acts on a DTO according to its Status, adjusts Persistent and
 * broadcasts a Defaults change. Failures are logged and stored in the static Status rather than
 * thrown. Each database call first replaces Status, so it reflects only the most recent call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// One order-entry default of a facility (table defaults).
    /// </summary>
    public class DefaultsDto
    {
        public int? def_id { get; set; }
        public string def_group { get; set; } = string.Empty;
        public string def_name { get; set; } = string.Empty;
        public string def_field { get; set; } = string.Empty;
        public string def_type { get; set; } = string.Empty;
        public string def_ptype { get; set; } = string.Empty;
        public string def_labletext { get; set; } = string.Empty;
        public string def_errortext { get; set; } = string.Empty;
        public string def_value { get; set; } = string.Empty;
        public string def_dvalue { get; set; } = string.Empty;
        public int? def_order { get; set; }
        public bool def_required { get; set; }
        public bool def_visable { get; set; }
        public int? def_facility { get; set; }
        public eStatus Status { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every field is a string, nullable int, bool or
        /// enum, so the copy shares nothing that can be changed in place.
        /// </summary>
        public DefaultsDto Clone()
        {
            return (DefaultsDto)MemberwiseClone();
        }
    }

    public static class DefaultsModelExtensions
    {
        /// <summary>
        /// Appends one Existing DTO per row without checking lDto for ids already present, unlike
        /// the container model's Init, so duplicates appear unless the model starts empty.
        /// </summary>
        public static void Init(this DefaultsModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new DefaultsDto
                {
                    def_id = dr.ToInt("def_id"),
                    def_group = dr.ToDbString("def_group"),
                    def_name = dr.ToDbString("def_name"),
                    def_field = dr.ToDbString("def_field"),
                    def_type = dr.ToDbString("def_type"),
                    def_ptype = dr.ToDbString("def_ptype"),
                    def_labletext = dr.ToDbString("def_labletext"),
                    def_errortext = dr.ToDbString("def_errortext"),
                    def_value = dr.ToDbString("def_value"),
                    def_dvalue = dr.ToDbString("def_dvalue"),
                    def_order = dr.ToInt("def_order"),
                    def_required = dr.ToBool("def_required"),
                    def_visable = dr.ToBool("def_visable"),
                    def_facility = dr.ToInt("def_facility"),
                    Status = eStatus.Existing
                });
            }
        }
    }

    /// <summary>
    /// Cache of the defaults table.
    /// </summary>
    public class DefaultsModel
    {
        /// <summary>
        /// Shared by all callers. ReadPersistent swaps in a new list object, while InsertOrUpdate
        /// adds and removes in place, so a reference held from before a reload does not see later
        /// changes.
        /// </summary>
        public static List<DefaultsDto> Persistent = new List<DefaultsDto>();
        /// <summary>
        /// A fresh object is assigned at the start of each database call, so a reference kept from
        /// an earlier call is not updated.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        public List<DefaultsDto> lDto { get; set; } = new List<DefaultsDto>();

        public static List<DefaultsDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    DefaultsModel model = new DefaultsModel();
                    // The query's ordering by def_group and then def_order sets the cache order;
                    // entries added later by InsertOrUpdate are appended at the end, not sorted
                    // in.
                    model.Init(dbSQL.DtQuery("Select * From defaults Order By def_group, def_order"));
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DefaultsModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DefaultsModel-Persistent, " + e.Message;
                // On failure Persistent keeps its previous content, and the caller gets an empty
                // list; only Status tells an error apart from an empty table.
                return new List<DefaultsDto>();
            }
        }

        /// <summary>
        /// Each DTO is copied with Clone, so edits to the returned list leave the original objects
        /// untouched.
        /// </summary>
        public static List<DefaultsDto> Clone(List<DefaultsDto> other_)
        {
            return other_.Select(d => d.Clone()).ToList();
        }

        /// <summary>
        /// The results are ignored, and a failure in one DTO does not stop the rest. After the
        /// loop, Status holds only the outcome of the last DTO.
        /// </summary>
        public static void InsertOrUpdate(List<DefaultsDto> ldto_)
        {
            foreach (DefaultsDto dto in ldto_)
            {
                InsertOrUpdate(dto);
            }
        }

        /// <summary>
        /// Inserts a New default, updates a Dirty one or deletes one marked Delete, and keeps the
        /// cache in step. Returns false on failure.
        /// </summary>
        public static bool InsertOrUpdate(DefaultsDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // A DTO whose Status is Existing, or any other value not listed, does no
                    // database work but still broadcasts and returns true.
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // A negative id is treated as failure. Otherwise the new id and the
                            // Existing status are written into the caller's own object, which is
                            // then added to the cache.
                            int id = dbSQL.Insert(SetQuery(dto_, dbSQL, "Insert Into defaults ", true));
                            if (id < 0)
                            {
                                return false;
                            }
                            dto_.def_id = id;
                            dto_.Status = eStatus.Existing;
                            Persistent.Add(dto_);
                            break;
                        case eStatus.Dirty:
                            if (!dbSQL.Update(SetQuery(dto_, dbSQL, "Update defaults ", false)))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            if (!dbSQL.Delete("Delete From defaults Where def_id = " + dbSQL.SetAndAdd("@IDX", dto_.def_id, dbSQL)))
                            {
                                return false;
                            }
                            Persistent.Remove(dto_);
                            break;
                    }
                    // Reached only when no branch failed, because every failure returns before
                    // this point.
                    PersistentBroadcast.Broadcast(kvPersistent.DbEntryTypes_Defaults);
                    return true;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "DefaultsModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "DefaultsModel-InsertOrUpdate, " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Appends one Set clause covering all thirteen data columns, each followed by what
        /// SetAndAdd returns for its named value. def_id is never set here, so a new row's id comes
        /// from Insert's return value.
        /// </summary>
        private static string SetQuery(DefaultsDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set def_group = " + dbSQL.SetAndAdd("@Group", Dto_.def_group, dbSQL);
            sQuery += " ,def_name = " + dbSQL.SetAndAdd("@Name", Dto_.def_name, dbSQL);
            sQuery += " ,def_field = " + dbSQL.SetAndAdd("@Field", Dto_.def_field, dbSQL);
            sQuery += " ,def_type = " + dbSQL.SetAndAdd("@Type", Dto_.def_type, dbSQL);
            sQuery += " ,def_ptype = " + dbSQL.SetAndAdd("@Ptype", Dto_.def_ptype, dbSQL);
            sQuery += " ,def_labletext = " + dbSQL.SetAndAdd("@Labletext", Dto_.def_labletext, dbSQL);
            sQuery += " ,def_errortext = " + dbSQL.SetAndAdd("@Errortext", Dto_.def_errortext, dbSQL);
            sQuery += " ,def_value = " + dbSQL.SetAndAdd("@Value", Dto_.def_value, dbSQL);
            sQuery += " ,def_dvalue = " + dbSQL.SetAndAdd("@Dvalue", Dto_.def_dvalue, dbSQL);
            sQuery += " ,def_order = " + dbSQL.SetAndAdd("@Order", Dto_.def_order, dbSQL);
            sQuery += " ,def_required = " + dbSQL.SetAndAdd("@Required", Dto_.def_required, dbSQL);
            sQuery += " ,def_visable = " + dbSQL.SetAndAdd("@Visable", Dto_.def_visable, dbSQL);
            sQuery += " ,def_facility = " + dbSQL.SetAndAdd("@Facility", Dto_.def_facility, dbSQL);
            // Only updates get the Where on def_id, which limits the change to that one row; an
            // insert must not carry a Where clause.
            if (!fNew)
            {
                sQuery += " Where def_id = " + dbSQL.SetAndAdd("@IDX", Dto_.def_id, dbSQL);
            }
            return sQuery;
        }
    }
}
