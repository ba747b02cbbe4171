/*
 * Keeps an app-wide, in-memory cache of physicians and their location links, loaded from MySQL and
 * written back to it. ReadPersistent refreshes the static lists incrementally, using the
 * DbLastModified timestamp. The lookup helpers (FromId, FromCode, FromNpin) and the combo-box
 * builder read from that cache. InsertOrUpdate writes one physician by its Status, then its
 * phytolocs rows, then patches the cache and broadcasts the change. Database failures are logged
 * and recorded in the static Status rather than thrown, so callers check the return value or
 * Status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MySqlClient;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class PhysicianModel
    {
        /// <summary>
        /// Instance state exists for the Init extension, which ReadPersistent and SetPhysician call
        /// on a throwaway model and then read back through Dto and lDto.
        /// </summary>
        public PhysicianDto Dto { get; set; }
        public List<PhysicianDto> lDto { get; set; } = new List<PhysicianDto>();


        /// <summary>
        /// High-water mark for incremental reads: only physician rows whose lastModified is null or
        /// at least this value are fetched. MinValue means the next read fetches every row.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;

        /// <summary>
        /// Describes the outcome of the most recent ReadPersistent or InsertOrUpdate call; each
        /// call replaces it with a fresh instance at its start.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// These static lists are the shared cache, read directly by every lookup in this class and
        /// exposed to the rest of the program.
        /// </summary>
        public static List<PhysicianDto> Persistent = new List<PhysicianDto>();
        public static List<PhysicianSelectDto> SelectionPersistent = new List<PhysicianSelectDto>();
        public static List<PhyToLocDto> PhyToLoc = new List<PhyToLocDto>();

        /// <summary>
        /// Rewinding the timestamp makes the next ReadPersistent reload every physician into an
        /// empty Persistent. SelectionPersistent and PhyToLoc are not cleared here; ReadPersistent
        /// replaces their entries by doc_id and idx as rows come back.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        /// <summary>
        /// Looks the physician up in the cache by the row's doc_id instead of building a new
        /// object; List.Find returns null when that id is not cached.
        /// </summary>
        public static PhysicianDto FromDataRow(DataRow dr)
        {
            return Persistent.Find(p => p.doc_id == dr.ToInt("doc_id"));
        }

        /// <summary>
        /// Columns, headers and display member default to code and name, and each non-empty
        /// argument overrides its default. With opts null, Opts holds only the Select placeholder
        /// id, and the binding source is built from Persistent plus that placeholder. Otherwise
        /// Opts holds the id of every given entry, and each entry needs a non-null doc_id or .Value
        /// throws.
        /// </summary>
        public static ExCb MakeCbOptions(
            int? facility,
            string DisplayMember = "",
            string DropDownColumns = "",
            string DropDownColumnsHeaders = "",
            List<PhysicianDto> opts = null)
        {
            List<int> l = new List<int>();
            ExCb oCb = new ExCb
            {
                DisplayMember = "PhysicianName",
                ValueMember = "doc_id",
                DropDownColumns = "PhysicianCode,PhysicianName",
                DropDownColumnsHeaders = "Code\r\nName",
                FacilityCol = "doc_facility",
                FacilityId = facility
            };
            if (opts == null)
            {
                oCb.Opts = new List<int>
                {
                    PhysicianDto.Select.doc_id.Value
                };
                oCb.Bs = ModelBs.MakeBs(Persistent, new List<PhysicianDto> { PhysicianDto.Select });
            }
            else
            {
                foreach (PhysicianDto p in opts)
                {
                    l.Add(p.doc_id.Value);
                }
                oCb.Opts = l;
                oCb.Bs = ModelBs.MakeBs(Persistent, opts);
            }
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                oCb.DisplayMember = DisplayMember;
            }
            if (!string.IsNullOrEmpty(DropDownColumns))
            {
                oCb.DropDownColumns = DropDownColumns;
            }
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
            {
                oCb.DropDownColumnsHeaders = DropDownColumnsHeaders;
            }
            return oCb;
        }

        /// <summary>
        /// Returns the refreshed cache, or an empty list after logging when anything throws.
        /// </summary>
        public static List<PhysicianDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    PhysicianModel modc = new PhysicianModel();
                    if (Persistent.Count > 0)
                    {
                        // modc starts from a copy of the current cache, so physicians not returned
                        // by this incremental query survive the refresh.
                        modc.lDto = Persistent.ToList();
                    }
                    // The LEFT JOINs return one row per physician-location link, and a physician
                    // with no links returns one row with null link columns. Because the filter is
                    // >=, rows stamped exactly at the previous maximum come back on the next read,
                    // so the code below replaces entries instead of appending duplicates.
                    string sQuery = $@"SELECT * 
                                        FROM physicians p1
                                        LEFT JOIN phytolocs ON docid = doc_id 
                                        LEFT JOIN locations ON loc_id = locid 
                                        WHERE p1.lastModified IS NULL OR p1.lastModified >= '{DbLastModified.ToMySqlDateTimeString()}' 
                                        ORDER BY doc_lname";
                    DataTable dt = dbSQL.DtQuery(sQuery);
                    if (dt.Rows.Count > 0)
                    {
                        object om = dt.Compute("MAX(lastModified)", null);
                        // The new mark is the largest lastModified among the returned rows. If
                        // every returned row has a null lastModified, MAX yields DBNull and the
                        // current clock time is used instead.
                        DbLastModified = (om == System.DBNull.Value) ? DateTime.Now : (DateTime)om;
                        // Anonymous types compare by value, so Distinct leaves one entry per
                        // doc_id. For example, rows for ids 7, 7 and 9 give the two groups 7 and
                        // 9.
                        var LPhysicians = (from r in dt.AsEnumerable() select new { Did = r.Field<int?>("Doc_id") }).Distinct().ToList();
                        foreach (var itm in LPhysicians)
                        {
                            // All rows of one physician are gathered so the first row can build
                            // the physician and every row can add one location link.
                            DataTable dtl = dt.AsEnumerable().Where(r => r.Field<int?>("Doc_id") == itm.Did).CopyToDataTable();
                            PhysicianDto o = modc.Init(dtl.Rows[0]);
                            // Any selection entry for this id is removed before the new one is
                            // added, so a physician that is read again appears only once.
                            SelectionPersistent.RemoveAll(s => s.doc_id == o.doc_id);
                            SelectionPersistent.Add(new PhysicianSelectDto { doc_id = o.doc_id.Value, doc_name = o.PhysicianName, Status = eStatus.Existing });
                            foreach (DataRow r in dtl.Rows)
                            {
                                AddToPhyToLoc(r, o);
                            }
                        }
                    }
                    // Persistent is swapped for a copy of modc.lDto, so whatever Init did to that
                    // list becomes the new cache.
                    Persistent = modc.lDto.ToList();
                    SelectionPersistent.Sort((x, y) => x.doc_name.CompareTo(y.doc_name));
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PhysicianModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = $"PhysicianModel-Persistent, {e.Message}";
                return new List<PhysicianDto>();
            }
        }

        /// <summary>
        /// Builds new objects for each physician and each location link, so edits on the copy do
        /// not reach the cache. Only the listed fields are copied. The links get idx, docId and
        /// locId but not their Status, and fields such as Locations, FacilityName and lastModified
        /// are left at their defaults.
        /// </summary>
        public static List<PhysicianDto> Clone(List<PhysicianDto> other_)
        {
            List<PhysicianDto> L = new List<PhysicianDto>();
            foreach (PhysicianDto p in other_)
            {
                PhysicianDto o = new PhysicianDto
                {
                    doc_id = p.doc_id,
                    doc_addr1 = p.doc_addr1,
                    doc_addr2 = p.doc_addr2,
                    doc_city = p.doc_city,
                    doc_code = p.doc_code,
                    doc_country = p.doc_country,
                    doc_email = p.doc_email,
                    doc_fax = p.doc_fax,
                    doc_faxvalidate = p.doc_faxvalidate,
                    doc_fname = p.doc_fname,
                    doc_lname = p.doc_lname,
                    doc_middlename = p.doc_middlename,
                    doc_phone = p.doc_phone,
                    doc_prefix = p.doc_prefix,
                    doc_suffix = p.doc_suffix,
                    doc_state = p.doc_state,
                    doc_upin = p.doc_upin,
                    doc_zip = p.doc_zip,
                    doc_password = p.doc_password,
                    fullName = p.fullName,
                    doc_facility = p.doc_facility,
                    doc_location = p.doc_location,
                    doc_practice = p.doc_practice,
                    Status = p.Status
                };
                foreach (PhyToLocDto pl in p.phy2loc)
                {
                    o.phy2loc.Add(new PhyToLocDto { idx = pl.idx, docId = pl.docId, locId = pl.locId });
                }
                L.Add(o);
            }
            return L;
        }

        /// <summary>
        /// Optionally refreshes the cache first, then returns the first physician with a matching
        /// id, or null. The FromCode and FromNpin lookups below follow the same pattern for
        /// doc_code and doc_upin.
        /// </summary>
        public static PhysicianDto FromId(int? id_, bool fRead = false)
        {
            if (fRead)
            {
                ReadPersistent();
            }
            return Persistent.Find(d => d.doc_id == id_);
        }

        public static PhysicianDto FromCode(string code_, bool fRead = false)
        {
            if (fRead)
            {
                ReadPersistent();
            }
            return Persistent.Find(d => d.doc_code == code_);
        }
        public static PhysicianDto FromNpin(string npin_, bool fRead = false)
        {
            if (fRead)
            {
                ReadPersistent();
            }
            return Persistent.Find(d => d.doc_upin == npin_);
        }

        /// <summary>
        /// Builds a PhysicianDto from a row without touching the cache lookup, returning whatever
        /// Init left in Dto.
        /// </summary>
        public static PhysicianDto SetPhysician(DataRow dr_)
        {
            PhysicianModel phy = new PhysicianModel();
            phy.Init(dr_);
            return phy.Dto;
        }

        /// <summary>
        /// Checks the cache only, not the database, so a code added elsewhere since the last
        /// ReadPersistent is not seen. PhysicianExists gives the same answer in one expression.
        /// </summary>
        public static bool ExistsCode(string code_)
        {
            if (Persistent.Find(d => d.doc_code == code_) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool PhysicianExists(string code_)
        {
            return Persistent.Find(p => p.doc_code == code_) != null;
        }

        /// <summary>
        /// Writes each link by its Status: New rows are inserted, Dirty rows are updated and Delete
        /// rows are removed by idx, while Existing rows are skipped. The parameters are cleared
        /// before each link because SetXrefQuery adds them to the shared dbSQL.
        /// </summary>
        private static void UpdatexRef(PhysicianDto Dto, MySqlClientProxy dbSQL)
        {
            foreach (PhyToLocDto phl in Dto.phy2loc)
            {
                dbSQL.ClearParameters();
                switch (phl.Status)
                {
                    case eStatus.New:
                        // The value returned by Insert is stored as the link's idx. The link is
                        // marked Existing only when that value is positive, so a failed insert
                        // stays New and is tried again on the next save.
                        phl.idx = dbSQL.Insert(SetXrefQuery(phl, dbSQL, "Insert Into phytolocs ", true));
                        if (phl.idx > 0)
                        {
                            phl.Status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        if (dbSQL.Update(SetXrefQuery(phl, dbSQL, "Update phytolocs ", false)))
                        {
                            phl.Status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Delete:
                        dbSQL.Delete(
                            $"Delete From phytolocs Where idx = {phl.idx}");
                        break;
                }
            }
        }

        /// <summary>
        /// Produces MySQL's INSERT/UPDATE ... SET form, appending the text each SetAndAdd call
        /// returns after its column name. The Where clause on idx is added only for updates.
        /// </summary>
        private static string SetXrefQuery(PhyToLocDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set docId = " +
                      dbSQL.SetAndAdd("@DocId", Dto.docId, dbSQL);
            sQuery += " ,locId =  " +
                      dbSQL.SetAndAdd("@locId", Dto.locId, dbSQL);

            if (!fNew)
            {
                sQuery += " Where idx =  " +
                          dbSQL.SetAndAdd("@IDX", Dto.idx, dbSQL);
            }
            return sQuery;
        }

        /// <summary>
        /// Returns true when the row change succeeds, and also for any other Status, which performs
        /// no writes. It returns false on a failed physician write or an exception. The link rows
        /// are written only after the physician row succeeds, on the same connection.
        /// </summary>
        public static bool InsertOrUpdate(PhysicianDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // The timestamp is set before SetQuery runs, so the stored
                            // lastmodified matches the object and the next incremental
                            // ReadPersistent picks the row up.
                            dto_.lastModified = DateTime.Now;
                            dto_.doc_id =
                                dbSQL.Insert(SetQuery(dto_, dbSQL, "Insert Into physicians ", true));
                            // The id returned by Insert becomes doc_id, and a value below 1 is
                            // taken as a failed insert, leaving the DTO in the New state.
                            if (dto_.doc_id < 1)
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            UpdatexRef(dto_, dbSQL);
                            // FacilityName is filled here for the cache, because it is not one of
                            // the columns SetQuery writes.
                            FacilityDto fc = FacilityModel.FromId(dto_.doc_facility);
                            if (fc != null)
                            {
                                dto_.FacilityName = fc.fname;
                            }
                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            dto_.lastModified = DateTime.Now;
                            if (!dbSQL.Update(SetQuery(dto_, dbSQL, "Update physicians ",
                                false)))
                            {
                                return false;
                            }
                            dto_.Status = eStatus.Existing;
                            UpdatexRef(dto_, dbSQL);
                            UpdatePersistent(dto_);
                            break;
                        case eStatus.Delete:
                            if (!dbSQL.Delete(
                                $"Delete From physicians Where doc_id = {dto_.doc_id}"))
                            {
                                return false;
                            }
                            // The physician's links are deleted only after the physician row
                            // itself has been deleted, and the result of this second delete is not
                            // checked.
                            dbSQL.Delete(
                                $"Delete From phytolocs Where docId = {dto_.doc_id}");
                            DeletePersistent(dto_);
                            break;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PhysicianModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = $"PhysicianModel-InsertOrUpdate, {e.Message}";
                return false;
            }
        }

        /// <summary>
        /// Lists every stored column except doc_id, which on insert comes back from Insert and on
        /// update is used only in the Where clause.
        /// </summary>
        private static string SetQuery(PhysicianDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set doc_addr1 = " +
                      dbSQL.SetAndAdd("@Addr1", Dto.doc_addr1, dbSQL);
            sQuery += " ,doc_addr2 =  " +
                      dbSQL.SetAndAdd("@Addr2", Dto.doc_addr2, dbSQL);
            sQuery += " ,doc_city =  " +
                      dbSQL.SetAndAdd("@City", Dto.doc_city, dbSQL);
            sQuery += " ,doc_code =  " +
                      dbSQL.SetAndAdd("@Code", Dto.doc_code, dbSQL);
            sQuery += " ,doc_country =  " +
                      dbSQL.SetAndAdd("@Country", Dto.doc_country, dbSQL);
            sQuery += " ,doc_email =  " +
                      dbSQL.SetAndAdd("@Email", Dto.doc_email, dbSQL);
            sQuery += " ,doc_fax =  " +
                      dbSQL.SetAndAdd("@Fax", Dto.doc_fax, dbSQL);
            sQuery += " ,doc_faxvalidate =  " +
                      dbSQL.SetAndAdd("@FaxValidate", Dto.doc_faxvalidate, dbSQL);
            sQuery += " ,doc_fname =  " +
                      dbSQL.SetAndAdd("@Fname", Dto.doc_fname, dbSQL);
            sQuery += " ,doc_lname =  " +
                      dbSQL.SetAndAdd("@Lname", Dto.doc_lname, dbSQL);
            sQuery += " ,doc_middlename =  " +
                      dbSQL.SetAndAdd("@Middlename", Dto.doc_middlename, dbSQL);
            sQuery += " ,doc_phone =  " +
                      dbSQL.SetAndAdd("@Phone", Dto.doc_phone, dbSQL);
            sQuery += " ,doc_prefix =  " +
                      dbSQL.SetAndAdd("@Prefix", Dto.doc_prefix, dbSQL);
            sQuery += " ,doc_state =  " +
                      dbSQL.SetAndAdd("@State", Dto.doc_state, dbSQL);
            sQuery += " ,doc_suffix =  " +
                      dbSQL.SetAndAdd("@Suffix", Dto.doc_suffix, dbSQL);
            sQuery += " ,doc_upin =  " +
                      dbSQL.SetAndAdd("@Upin", Dto.doc_upin, dbSQL);
            sQuery += " ,doc_zip =  " +
                      dbSQL.SetAndAdd("@Zip", Dto.doc_zip, dbSQL);
            sQuery += " ,doc_location =  " +
                      dbSQL.SetAndAdd("@Loc", Dto.doc_location, dbSQL);
            sQuery += " ,doc_password =  " +
                      dbSQL.SetAndAdd("@Password", Dto.doc_password, dbSQL);
            sQuery += " ,doc_practice =  " +
                      dbSQL.SetAndAdd("@Practice", Dto.doc_practice, dbSQL);
            sQuery += " ,lastmodified =  " +
                      dbSQL.SetAndAdd("@DTlastmodified", Dto.lastModified, dbSQL);
            sQuery += " ,doc_facility =  " +
                      dbSQL.SetAndAdd("@Facility", Dto.doc_facility, dbSQL);
            if (!fNew)
            {
                sQuery +=
                    " Where doc_id = " +
                    dbSQL.SetAndAdd("@IDX", Dto.doc_id, dbSQL);
            }
            return sQuery;
        }

        public static List<PhysicianDto> ReadPhysicians()
        {
            // Super users get the cache list itself, not a copy; other users get a new list
            // filtered to the facility in QSEnv.Facility.
            if (UserModel.IsSuperUser(QSEnv.mUID))
            {
                return Persistent;
            }
            else
            {
                return Persistent.FindAll(p => p.doc_facility == QSEnv.Facility);
            }
        }

        /// <summary>
        /// Converts the whole cache, then projects it to just doc_id and fullName in a table named
        /// "Selected"; the false argument keeps duplicate rows.
        /// </summary>
        public static DataTable ToDataTable(string name = "", ePhysicianDtoType type = ePhysicianDtoType.Physiciandto)
        {
            DataTable dt = Persistent.ToDataTable(name);
            DataView view = new DataView(dt);
            return view.ToTable("Selected", false, "doc_id",
                "fullName");
        }

        private static void AddToPhyToLoc(DataRow dr, PhysicianDto phy)
        {
            // A DBNull idx is the LEFT JOIN row of a physician with no location links, so there is
            // nothing to add.
            if (dr["idx"] == System.DBNull.Value)
            {
                return;
            }
            // Links already on the physician are skipped by idx, which matters because
            // ReadPersistent can return the same physician again. For a new link, the global
            // PhyToLoc list has any entry with that idx replaced. The location added to Locations
            // comes from LocationModel's cache, and the lookup gives null when that location is
            // not cached.
            if (phy.phy2loc.Find(pl => pl.idx == dr.ToInt("idx").Value) == null)
            {
                PhyToLocDto pl = new PhyToLocDto
                {
                    idx = dr.ToInt("idx").Value,
                    locId = dr.ToInt("locId").Value,
                    docId = dr.ToInt("docId").Value,
                    Status = eStatus.Existing
                };
                phy.phy2loc.Add(pl);
                PhyToLoc.RemoveAll(x => x.idx == pl.idx);
                PhyToLoc.Add(pl);
                phy.Locations.Add(LocationModel.Persistent.Find(l => l.loc_id == dr.ToInt("locid")));
            }
        }

        /// <summary>
        /// Both lists are re-sorted after every add: selection entries by display name and the
        /// cache by last name. Listeners of the Physician key are then notified.
        /// </summary>
        private static void AddPersistent(PhysicianDto dto_)
        {
            Persistent.Add(dto_);
            SelectionPersistent.Add(new PhysicianSelectDto { doc_id = dto_.doc_id.Value, doc_name = dto_.PhysicianName, Status = eStatus.Existing });
            SelectionPersistent.Sort((x, y) => x.doc_name.CompareTo(y.doc_name));
            Persistent.Sort((x, y) => x.doc_lname.CompareTo(y.doc_lname));
            PersistentBroadcast.Broadcast(kvPersistent.Physician);
        }
        /// <summary>
        /// List.Remove matches by Equals; when no selection entry exists, Find yields null and the
        /// Remove simply returns false.
        /// </summary>
        private static void DeletePersistent(PhysicianDto dto_)
        {
            PhysicianSelectDto sPhy = SelectionPersistent.Find(sp => sp.doc_id == dto_.doc_id);
            SelectionPersistent.Remove(sPhy);
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Physician);
        }
        /// <summary>
        /// Removes the old entries and re-adds them through AddPersistent, so sort order, selection
        /// name and the broadcast reflect the edited values.
        /// </summary>
        private static void UpdatePersistent(PhysicianDto dto_)
        {
            PhysicianSelectDto sPhy = SelectionPersistent.Find(sp => sp.doc_id == dto_.doc_id);
            SelectionPersistent.Remove(sPhy);
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
