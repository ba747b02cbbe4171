/*
 * Caches rows of the params table in a static list and writes named values back to it.
 * ReadPersistent pulls rows changed since its last pull, passes them to Init on a model seeded
 * with the cached list, and moves the cutoff to the newest lastmodified it saw. ReadParams turns a
 * module's cached entries into a name-to-value dictionary. InserOrReplaceParams writes such a
 * dictionary back, inserting names it has not cached and updating the rest, then refreshes the
 * cache and broadcasts a PMParams change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;
using MySqlClient;

namespace peldaBex
{
    public class PmParmsModel
    {

        public static List<ParamsPmDto> Persistent = new List<ParamsPmDto>();

        /// <summary>
        /// Advances only when the query returns rows; because the filter uses &gt;=, rows with the
        /// newest timestamp are read again on the next call.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;

        public ParamsPmDto Dto { get; set; }

        public List<ParamsPmDto> lDto = new List<ParamsPmDto>();

        #region Initilization

        public static List<ParamsPmDto> ReadPersistent()
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    // Seeded with a copy, so Persistent is only replaced once the merged list is
                    // copied back.
                    PmParmsModel MTModel = new PmParmsModel();

                    //Read in the last modifed date form our Persistent info or set 
                    //the module type to forceing a complete pull of all data to initialize

                    if (Persistent.Count > 0)
                        MTModel.lDto = Persistent.ToList();

                    //*****************************************************
                    //  Read Database for cahnges
                    //*****************************************************

                    string sQuery = string.Format
                        (@"SELECT *
                    FROM params
    				Where (lastmodified Is NULL OR lastmodified >= '{0}')
", DbLastModified.ToMySqlDateTimeString());

                    DataTable dt = dbSQL.DtQuery(sQuery);

                    // With no rows, both the cutoff and the cache stay as they were.
                    if (dt.Rows.Count > 0)
                    {
                        // MAX skips nulls and gives DBNull only when every returned row has a null
                        // lastmodified; then the local clock time becomes the cutoff.
                        object LastModified = dt.Compute("MAX(lastmodified)", null);
                        DbLastModified = LastModified == DBNull.Value ?
                            DateTime.Now : (DateTime)LastModified;

                        MTModel.Init(dt);
                        Persistent = MTModel.lDto.ToList();
                    }

                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PainManagementModel-Persistent", ex.Message);
                // Errors are only logged and the caller gets an empty list; this class keeps no
                // Status to report them.
                return new List<ParamsPmDto>();

            }
            return Persistent;

        }
        /// <summary>
        /// With no facility, every cached param of this module is returned, whatever its
        /// facility. The dictionary is filled with Add, so a name repeated across the matches may
        /// fail there.
        /// </summary>
        public static xParamDictionary ReadParams(string module, int? facility_ = null)
        {
            // With a facility given, params stored with a null facility are left out, since null
            // equals only null.
            List<ParamsPmDto> matches =
                facility_ == null ? Persistent.FindAll(p => p.module == module) :
                Persistent.FindAll(
                p => p.module == module &&
                    p.facility == facility_);
            xParamDictionary PmxParams = new xParamDictionary();
            foreach (ParamsPmDto item in matches)
                PmxParams.Add(item.name, item.value);
            return PmxParams;
        }
        public static void InserOrReplaceParams(xParamDictionary params_,
            string module, int? facility_ = null)
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    foreach (var keyvalue in params_)
                    {
                        dbSQL.ClearParameters();
                        // Module, name and facility must all match; a null facility_ finds only
                        // entries whose facility is null.
                        ParamsPmDto itm = Persistent.Find(p => p.module == module && p.name == keyvalue.Key
                          && p.facility == facility_);
                        if (itm == null)
                        {
                            itm = new ParamsPmDto()
                            {
                                module = module,
                                name = keyvalue.Key,
                                value = keyvalue.Value,
                                lastmodified = DateTime.Now,
                                facility = facility_
                            };
                            itm.idx = dbSQL.Insert
                                (SetQuery(itm, dbSQL, "Insert Into params ", true));
                            // The throw goes to the catch below, which logs it; later keys in
                            // params_ are not written, while earlier ones stay saved.
                            if (itm.idx < 0)
                                throw new Exception("Insert Failed for PMParams" + module + ", " + keyvalue.Key + ", " + keyvalue.Value);

                            itm.Status = eStatus.Existing;
                            AddPersistent(itm);
                        }
                        else
                        {
                            // The cached instance changes before the update runs, so the cache
                            // shows the new value even when Update returns false.
                            itm.value = keyvalue.Value;
                            itm.lastmodified = DateTime.Now;
                            if (dbSQL.Update(SetQuery(itm, dbSQL, "Update params ", false)))
                            {
                                itm.Status = eStatus.Existing;
                                UpdatePersistent(itm);
                            }
                        }
                    }

                }

            }
            catch (Exception Ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PainManagementModel-InsertOrUpdate", Ex.Message);
            }

        }
        /// <summary>
        /// Builds INSERT ... SET or UPDATE ... SET, with Where idx only for updates; description is
        /// written from whatever the DTO holds.
        /// </summary>
        static private String SetQuery(ParamsPmDto Dto, MySqlClientProxy dbSQL, string query, bool fNew)
        {
            query += " Set module = " + dbSQL.SetAndAdd("@Module", Dto.module, dbSQL);
            query += " ,name =  " + dbSQL.SetAndAdd("@Name", Dto.name, dbSQL);
            query += " ,value =  " + dbSQL.SetAndAdd("@Value", Dto.value, dbSQL);
            query += " ,description =  " + dbSQL.SetAndAdd("@Desc", Dto.description, dbSQL);
            query += " ,facility =  " + dbSQL.SetAndAdd("@Facility", Dto.facility, dbSQL);
            query += " ,lastmodified =  " + dbSQL.SetAndAdd("@LastModified", Dto.lastmodified, dbSQL);
            if (!fNew)
                query += " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto.idx, dbSQL);
            return query;
        }
        static void AddPersistent(ParamsPmDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.PMParams);
        }
        static void DeletePersistent(ParamsPmDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.PMParams);
        }

        static void UpdatePersistent(ParamsPmDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
        #endregion
        public static PmParmsModel Create()
        {
            return new PmParmsModel();
        }
        public PmParmsModel()
        {
        }

    }
}
