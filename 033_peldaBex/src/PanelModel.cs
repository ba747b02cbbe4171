/*
 * Keeps a static in-memory cache of panels with their linked tests, and writes changes to the
 * panels and xpantotest tables. ReadPersistent loads panels joined to their tests and merges them
 * into the cache. FromId, FromCode and Read answer only from that cache, so they find nothing
 * until a read or a save has filled it. The save methods pick insert, update or delete from each
 * DTO's Status and build statements with SetQuery. They then adjust the cache through
 * AddPersistent, UpdatePersistent or DeletePersistent, which broadcast a Panels change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using xEngine.Framework;
using MySqlClient;
using System.Data;


namespace peldaBex
{
    public class PanelModel
    {
        private static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// ReadPersistent replaces this list object, so references taken before a reload keep the
        /// old list.
        /// </summary>
        public static List<PanelDto> Persistent = new List<PanelDto>();
        /// <summary>
        /// Reset and set to Error by ReadPersistent and the single-panel InsertOrUpdate; the list
        /// InserOrUpdate never touches it.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        public PanelDto Dto { get; set; }

        public static PanelModel Create()
        {
            return new PanelModel();
        }

        public List<PanelDto> lDto = new List<PanelDto>();

        /// <summary>
        /// Maps only panel columns, so any row of a panel's join result gives the same DTO;
        /// testlist starts empty for the caller to fill.
        /// </summary>
        private static PanelDto PanelModelcreate(DataRow dr)
        {
            PanelDto dto = new PanelDto
            {
                pan_id = dr.ToInt("pan_id", true),
                pan_code = dr.ToDbString("pan_code"),
                pan_cpt = dr.ToDbString("pan_cpt"),
                pan_loinc = dr.ToDbString("pan_loinc"),
                pan_name = dr.ToDbString("pan_name"),
                pan_uid = dr.ToDbString("pan_uid"),
                lastmodified = dr.DbToDateTime("lastmodified"),
                facility = dr.ToInt("facility", true),
                Status = eStatus.Existing
            };

            return dto;
        }

        /// <summary>
        /// Callers skip rows whose ts_id is null, which the LEFT JOIN yields for a panel with no
        /// tests.
        /// </summary>
        private static PanelTestDto PanelTestModelcreate(DataRow dr)
        {
            PanelTestDto dto = new PanelTestDto
            {
                ts_id = dr.ToInt("ts_id", true),
                ts_code = dr.ToDbString("ts_code"),
                ts_name = dr.ToDbString("ts_name"),
                Status = eStatus.Existing
            };
            return dto;
        }

        /// <summary>
        /// Both id and facility must match; a null facility_ matches only panels whose facility is
        /// also null. Returns null when nothing matches.
        /// </summary>
        public static PanelDto FromId(int id_, int? facility_)
        {
            return Persistent.Find(p => p.pan_id == id_ && p.facility == facility_);
        }

        /// <summary>
        /// Ignores facility and returns the first cached panel with this code, or null; reloaded or
        /// saved panels sit at the end of the cache.
        /// </summary>
        public static PanelDto FromCode(string code_)
        {
            return Persistent.Find(p => p.pan_code == code_);
        }

        /// <summary>
        /// With no facility the cache list itself is returned, so a caller's changes to it alter
        /// the cache; with a facility, FindAll builds a new list.
        /// </summary>
        public static List<PanelDto> Read(int? facility_)
        {
            if (!facility_.HasValue)
                return Persistent;

            return Persistent.FindAll(p => p.facility == facility_);
        }

        public static List<PanelDto> ReadPersistent()
        {
            try
            {
                PanelModel.Status = new DataBaseStatus();
                List<PanelDto> lDto = new List<PanelDto>();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    PanelModel model = new PanelModel();
                    // Starts from a copy of the current cache so rows from the query are added to
                    // it. A cached panel returned again is replaced by the reloaded one.
                    if (PanelModel.Persistent.Count > 0)
                    {
                        model.lDto = PanelModel.Persistent.ToList();
                    }
                    DateTime dateTime = PanelModel.DbLastModified;
                    // Both joins are LEFT JOINs, so a panel without tests still enters the cache
                    // with an empty testlist.
                    string sQuery = "SELECT p.pan_id,p.pan_code,p.pan_name,p.pan_cpt,\r\np.pan_loinc,p.pan_uid,p.lastmodified,p.facility,\r\nts.ts_id, ts.ts_code, ts.ts_name\r\nFROM panels p\r\nLEFT JOIN xpantotest ptt ON ptt.x_panid = p.pan_id\r\nLEFT JOIN teststatic ts ON ts.ts_id = ptt.x_testid\r\nWHERE p.lastmodified IS NULL OR p.lastmodified >= '" + dateTime.ToMySqlDateTimeString() + "'\r\nORDER BY p.pan_code,ts.ts_code";
                    DataTable dt = dbSQL.DtQuery(sQuery);
                    // Anonymous types compare by value, so the Distinct below leaves one pid per
                    // panel; a panel with three linked tests gives three rows but one pid.
                    var result = from p in dt.AsEnumerable()
                                 where p.Field<int?>("pan_id").HasValue
                                 select new { pid = p.Field<int?>("pan_id") };
                    var list2 = result.AsEnumerable().Distinct().ToList();
                    foreach (var itm in list2)
                    {
                        // CopyToDataTable throws on an empty sequence, but this one always has a
                        // row because the pid came from this same table.
                        DataTable dt2 = dt.AsEnumerable().Where(delegate (DataRow d)
                        {
                            int num = d.Field<int>("pan_id");
                            int? pid = itm.pid;
                            return num == pid;
                        }).CopyToDataTable();
                        // The first row supplies the panel columns; rows are ordered by pan_code
                        // then ts_code, so tests are added in code order.
                        PanelDto dto = PanelModel.PanelModelcreate(dt2.Rows[0]);
                        foreach (DataRow dr in dt2.Rows)
                        {
                            if (dr.IsNull("ts_id"))
                                continue;
                            PanelTestDto pdto = PanelModel.PanelTestModelcreate(dr);
                            dto.testlist.Add(pdto);
                        }
                        // Matching is by pan_id, not by reference, and the reloaded panel is
                        // appended at the end of the list.
                        model.lDto.RemoveAll(p => p.pan_id == dto.pan_id);
                        model.lDto.Add(dto);
                    }
                    // The cache is swapped in one assignment after every panel is merged, so an
                    // exception before this leaves the old cache untouched.
                    PanelModel.Persistent = model.lDto.ToList();
                    return PanelModel.Persistent;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PanelModel-Persistent", ex.Message);
                PanelModel.Status.Status = eDbStatus.Error;
                PanelModel.Status.Message = "PanelModel-Persistent, " + ex.Message;
                return new List<PanelDto>();
            }
        }

        /// <summary>
        /// Returns true unless an exception escapes; a false Insert, Update or Delete result is not
        /// reported. An exception stops the loop with earlier panels already written and skips the
        /// testlist cleanup below.
        /// </summary>
        public static bool InserOrUpdate(List<PanelDto> lDto_)
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    foreach (PanelDto Dto in lDto_)
                    {
                        // Names such as @IDX and @ID are reused for every statement, so parameters
                        // are cleared before each panel and each link row.
                        dbSQL.ClearParameters();
                        switch (Dto.Status)
                        {
                            case eStatus.New:
                                {
                                    Dto.lastmodified = DateTime.Now;
                                    Dto.pan_id = dbSQL.Insert(SetQuery(Dto, dbSQL, "Insert Into panels ", fNew: true));
                                    // A failed insert leaves the DTO New, writes no link rows and
                                    // keeps it out of the cache.
                                    if (Dto.pan_id > 0)
                                    {
                                        Dto.Status = eStatus.Existing;
                                        // For a new panel every listed test is linked whatever its
                                        // own Status, and each is then marked Existing.
                                        foreach (PanelTestDto pDto in Dto.testlist)
                                        {
                                            dbSQL.ClearParameters();
                                            dbSQL.Insert("Insert Into xpantotest\r\n                                        Set x_panid = " + dbSQL.SetAndAdd("@IDX", Dto.pan_id) + ",\r\n                                        x_testid = " + dbSQL.SetAndAdd("@ID", pDto.ts_id));
                                            pDto.Status = eStatus.Existing;
                                        }
                                        AddPersistent(Dto);
                                    }

                                    break;
                                }
                            case eStatus.Dirty:
                                Dto.lastmodified = DateTime.Now;
                                if (dbSQL.Update(SetQuery(Dto, dbSQL, "Update panels ")))
                                {
                                    Dto.Status = eStatus.Existing;
                                    // Only tests marked Add or Delete change link rows; other
                                    // states are left alone.
                                    foreach (PanelTestDto Xdto in Dto.testlist)
                                    {
                                        dbSQL.ClearParameters();
                                        switch (Xdto.Status)
                                        {
                                            case eStatus.Add:
                                                dbSQL.Insert("Insert Into xpantotest\r\n                                                Set x_panid = " + dbSQL.SetAndAdd("@IDX", Dto.pan_id) + ",\r\n                                                x_testid = " + dbSQL.SetAndAdd("@ID", Xdto.ts_id));
                                                Xdto.Status = eStatus.Existing;
                                                break;
                                            case eStatus.Delete:
                                                dbSQL.Delete("Delete From xpantotest \r\n                                                Where x_testid = " + dbSQL.SetAndAdd("@ID", Xdto.ts_id) + "\r\n                                                AND\r\n                                                x_panid = " + dbSQL.SetAndAdd("@IDX", Dto.pan_id));
                                                break;
                                        }
                                    }
                                    // Link changes and the cache update run only when the panel
                                    // update succeeded.
                                    UpdatePersistent(Dto);
                                }

                                break;
                            case eStatus.Delete:
                                // Link rows are removed only for tests still listed in testlist,
                                // and only after the panel delete succeeds.
                                if (dbSQL.Delete("Delete From panels Where pan_id = " + dbSQL.SetAndAdd("@IDX", Dto.pan_id)))
                                {
                                    foreach (PanelTestDto Xdto2 in Dto.testlist)
                                    {
                                        dbSQL.ClearParameters();
                                        dbSQL.Delete("Delete From xpantotest \r\n                                                Where x_testid = " + dbSQL.SetAndAdd("@ID", Xdto2.ts_id) + "\r\n                                                AND\r\n                                                x_panid = " + dbSQL.SetAndAdd("@IDX", Dto.pan_id));
                                    }
                                    DeletePersistent(Dto);
                                }
                                break;
                        }
                    }
                }
                // Runs after all writes and drops tests marked Delete from panels that are not
                // themselves deleted. It walks backwards so RemoveAt does not shift unvisited
                // items: with indexes 0 and 2 marked, 2 is removed, then 0.
                foreach (PanelDto Dto2 in lDto_)
                {
                    if (Dto2.Status != eStatus.Delete)
                    {
                        for (int i = Dto2.testlist.Count - 1; i >= 0; i--)
                        {
                            if (Dto2.testlist[i].Status == eStatus.Delete)
                                Dto2.testlist.RemoveAt(i);
                        }
                    }
                    
                }
                return true;
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PanelModel-InsertOrUpdate", ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Single-panel save that returns pan_id, or null on error with Status set. It writes to
        /// panels and leaves links untouched.
        /// </summary>
        public static int? InsertOrUpdate(PanelDto dto_)
        {
            try
            {
                PanelModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // lastmodified is stamped for every status, Delete included.
                    dto_.lastmodified = DateTime.Now;
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.pan_id = dbSQL.Insert(PanelModel.SetQuery(dto_, dbSQL, "Insert Into panels ", fNew: true));
                            if (dto_.pan_id > 0)
                            {
                                dto_.Status = eStatus.Existing;
                                PanelModel.AddPersistent(dto_);
                            }

                            break;
                        case eStatus.Dirty:
                            if (dbSQL.Update(PanelModel.SetQuery(dto_, dbSQL, "Update panels ")))
                            {
                                dto_.Status = eStatus.Existing;
                                PanelModel.UpdatePersistent(dto_);
                            }

                            break;
                        case eStatus.Delete:
                            if (dbSQL.Delete("Delete From panels Where pan_id = " + dbSQL.SetAndAdd("@IDX", dto_.pan_id)))
                            {
                                PanelModel.DeletePersistent(dto_);
                            }

                            break;
                    }
                    // Only an exception yields null; a failed insert returns whatever Insert gave.
                    return dto_.pan_id;
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PainManagementModel-InsertOrUpdate", ex.Message);
                PanelModel.Status.Status = eDbStatus.Error;
                PanelModel.Status.Message = "PainManagementModel-InsertOrUpdate, " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Builds INSERT ... SET or UPDATE ... SET from the prefix, appending each column with
        /// SetAndAdd's text for its parameter. fNew leaves out the Where pan_id clause.
        /// </summary>
        private static string SetQuery(PanelDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = false)
        {
            sQuery = sQuery + " Set pan_code = " + dbSQL.SetAndAdd("@Code", Dto.pan_code);
            sQuery = sQuery + ",pan_name = " + dbSQL.SetAndAdd("@Name", Dto.pan_name);
            sQuery = sQuery + ",pan_uid = " + dbSQL.SetAndAdd("@Uid", Dto.pan_uid);
            sQuery = sQuery + ",pan_loinc = " + dbSQL.SetAndAdd("@Loinc", Dto.pan_loinc);
            sQuery = sQuery + ",pan_cpt = " + dbSQL.SetAndAdd("@Cpt", Dto.pan_cpt);
            sQuery = sQuery + ",lastmodified = " + dbSQL.SetAndAdd("@lastmodified", Dto.lastmodified);
            sQuery = sQuery + ",facility = " + dbSQL.SetAndAdd("@Facility", Dto.facility);
            if (!fNew)
            {
                sQuery = sQuery + " Where pan_id = " + dbSQL.SetAndAdd("@IDX", Dto.pan_id);
            }

            return sQuery;
        }

        /// <summary>
        /// Builds a SET clause for the test columns with no Where; the prefix decides the statement
        /// and table.
        /// </summary>
        private static string SetXquery(PanelTestDto Dto, MySqlClientProxy dbSQL, string sQuery)
        {
            sQuery = sQuery + " Set ts_id = " + dbSQL.SetAndAdd("@ID", Dto.ts_id);
            sQuery = sQuery + ",ts_code = " + dbSQL.SetAndAdd("@Code", Dto.ts_code);
            sQuery = sQuery + ",ts_name = " + dbSQL.SetAndAdd("@Name", Dto.ts_name);

            return sQuery;
        }

        /// <summary>
        /// Appends without checking for an entry with the same pan_id, then broadcasts.
        /// </summary>
        private static void AddPersistent(PanelDto dto_)
        {
            PanelModel.Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Panels);
        }

        /// <summary>
        /// PanelDto does not override Equals, so Remove finds only this exact instance; another
        /// object with the same pan_id stays cached.
        /// </summary>
        private static void DeletePersistent(PanelDto dto_)
        {
            PanelModel.Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Panels);
        }

        /// <summary>
        /// Moves the same instance to the end of the cache; AddPersistent broadcasts once.
        /// </summary>
        private static void UpdatePersistent(PanelDto dto_)
        {
            PanelModel.Persistent.Remove(dto_);
            PanelModel.AddPersistent(dto_);
        }
    }
}
