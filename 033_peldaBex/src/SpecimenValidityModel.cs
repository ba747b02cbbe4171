/*
 * Caches specimen validity rules, each with its interpretation ranges, in the static Persistent
 * list and saves them to the drugspecimenvalidity and drugspecimeninterp tables. ReadPersistent
 * fetches rules changed since DbLastModified, joined with their interpretations and with
 * resultstatic for the result code and name, and rebuilds the dtos through the Init extension.
 * InsertOrUpdate and Delete write to the database first and then patch the cache through
 * AddPersistent, DeletePersistent and UpdatePersistent, each of which calls PersistentBroadcast
 * with the ModelSpecimenValidity key after changing the list. Failures are logged and recorded in
 * the static Status instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq; 
using MySqlClient;
using xEngine.Framework;


namespace peldaBex
{

    public class SpecimenValidityModel
    {

        /// <summary>
        /// High-water mark for ReadPersistent's delta query; MinValue, as set by Reset, makes the
        /// next read fetch every rule.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;
        public static List<SpecimenValidityDto> Persistent = new List<SpecimenValidityDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        public SpecimenValidityDto Dto { get; set; }

        public List<SpecimenValidityDto> lDto = new List<SpecimenValidityDto>();


        /// <summary>
        /// Clears the cache and rewinds the mark, so the next read is a full reload; it does not
        /// broadcast.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        #region Attributes and Properties

        public static SpecimenValidityModel Create()
        {
            return new SpecimenValidityModel();
        }

        #endregion

        public SpecimenValidityModel()
        {

        }

        #region Persistent Storage

        public static List<SpecimenValidityDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy proxy = new MySqlClientProxy())
                {
                    SpecimenValidityModel model = new SpecimenValidityModel();
                    // The new model starts from a copy of the cached rules, and Init appends the
                    // fetched rules after them.
                    if (Persistent.Count > 0)
                    {
                        model.lDto = Persistent.ToList();
                    }

                    // The left joins keep rules that have no interpretations or no matching
                    // result. Ordering by dsvi_rnglow makes each rule's interpretations arrive in
                    // range order. Rules with a null lastmodified are fetched on every read, and
                    // the >= test fetches rules stamped at the stored maximum again.
                    DataTable dt = proxy.DtQuery("SELECT v.dsv_idx,v.dsv_rsid,v.lastmodified,\r\n" +
                    "i.dsvi_idx,i.dsvi_dsv_idx,i.dsvi_rnglow,i.dsvi_rnghigh,i.dsvi_comment,\r\n" +
                    "r.rs_code AS 'ResultCode', r.rs_name AS 'ResultName'\r\n" +
                    "FROM drugspecimenvalidity v\r\n" +
                    "LEFT JOIN drugspecimeninterp i ON i.dsvi_dsv_idx = v.dsv_idx \r\n" +
                    "LEFT JOIN resultstatic r ON r.rs_id = v.dsv_rsid \r\n" +
                    "\t\t\t\t\t\tWhere (v.lastmodified Is NULL OR v.lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "')\r\n" +
                    "Order By i.dsvi_rnglow");
                    // When no row comes back, the cache is left as it is and returned unchanged.
                    if (dt.Rows.Count > 0)
                    {
                        // Example: if the newest fetched lastmodified is 09:30, the next read asks
                        // for rows at or after 09:30. If every fetched row has a null
                        // lastmodified, the current time is stored instead.
                        Object max = dt.Compute("MAX(lastmodified)", null);
                        DbLastModified = (max == DBNull.Value) ? DateTime.Now : (DateTime)max;

                        model.Init(dt);
                        Persistent = model.lDto.ToList();
                    }
                    // The returned list is the cache itself, not a copy.
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SpecimenValidityModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SpecimenValidityModel-Persistent, " + e.Message;
                return new List<SpecimenValidityDto>();
            }
        }

        /// <summary>
        /// Returns the first cached rule with this dsv_idx, or null.
        /// </summary>
        public static SpecimenValidityDto FromId(int? id_)
        {
            return Persistent.Find(s => s.dsv_idx == id_);
        }



        #endregion

        #region Database Input/Output

        /// <summary>
        /// Saves one rule and its interpretations. Only New and Dirty rules are written; any other
        /// status returns true without touching the database. It returns false when the rule's own
        /// insert or update fails, and also returns false, with Status set, when an exception
        /// occurs.
        /// </summary>
        public static bool InsertOrUpdate(SpecimenValidityDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy proxy = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.dsv_idx = proxy.Insert(SetQuery(dto_, proxy, "Insert Into drugspecimenvalidity ", true));
                            // Only a positive id counts as success. The interpretations are
                            // written only after the parent row exists, so they can carry its id.
                            if (dto_.dsv_idx > 0)
                            {
                                dto_.Status = eStatus.Existing;
                                foreach (SpecimenValidityInterp i in dto_.Interpretation)
                                {
                                    i.dsvi_dsv_idx = dto_.dsv_idx;
                                    // An interpretation counts as new when its id is null or -1;
                                    // the id that Insert returns is stored without being checked.
                                    if (i.dsvi_idx == -1 || i.dsvi_idx == null)
                                    {
                                        i.dsvi_idx = proxy.Insert(SetQueryInterp(i, proxy, "Insert Into drugspecimeninterp ", true));
                                    }
                                    else
                                    {
                                        proxy.Update(SetQueryInterp(i, proxy, "Update drugspecimeninterp ", false));
                                    }
                                }
                                AddPersistent(dto_);
                            }
                            else
                            {
                                return false;   // Assume the insert failed
                            }
                            break;
                        case eStatus.Dirty:
                            // If the update fails, the status stays Dirty, so the check below
                            // returns false and no interpretation is written.
                            if (proxy.Update(SetQuery(dto_, proxy, "Update drugspecimenvalidity ", false)))
                            {
                                dto_.Status = eStatus.Existing;
                            }
                            if (dto_.Status == eStatus.Existing)
                            {
                                // Unlike the New path, this path does not set dsvi_dsv_idx, so
                                // each interpretation must already hold this rule's id.
                                // Interpretations missing from the list are not deleted by this
                                // method.
                                foreach (SpecimenValidityInterp i in dto_.Interpretation)
                                {
                                    if (i.dsvi_idx == -1 || i.dsvi_idx == null)
                                    {
                                        i.dsvi_idx = proxy.Insert(SetQueryInterp(i, proxy, "Insert Into drugspecimeninterp ", true));
                                    }
                                    else
                                    {
                                        proxy.Update(SetQueryInterp(i, proxy, "Update drugspecimeninterp ", false));
                                    }
                                }
                                UpdatePersistent(dto_);
                            }
                            else
                            {
                                return false;   // Assume the Update failed
                            }
                            break;
                        default:
                            break;
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SpecimenValidityModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SpecimenValidityModel-InsertOrUpdate, " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes interpretation rows before their parent row. The record is looked up in the
        /// cache, so an id that is not cached fails with an exception and is only logged in Status.
        /// The deleted record is then removed from the cache.
        /// </summary>
        public static void Delete(int idx)
        {
            try
            {
                Status = new DataBaseStatus();
                SpecimenValidityDto Dto = FromId(idx);
                using (MySqlClientProxy proxy = new MySqlClientProxy())
                {
                    // The interpretation rows go first, so none is left pointing at a rule that no
                    // longer exists.
                    proxy.Delete("Delete From drugspecimeninterp Where dsvi_dsv_idx = " + proxy.SetAndAdd("@Idx", Dto.dsv_idx, proxy));
                    proxy.Delete("Delete From drugspecimenvalidity Where dsv_idx = " + proxy.SetAndAdd("@Idx", Dto.dsv_idx, proxy));
                }
                // Runs only after both deletes succeed; if either one throws, the rule stays in
                // the cache.
                DeletePersistent(Dto);
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SpecimenValidityModel-Delete", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SpecimenValidityModel-InserDeletetOrUpdate, " + e.Message;
            }
        }

        /// <summary>
        /// Writes only dsv_rsid, so lastmodified is not set by this statement. With fNew false, the
        /// Where clause limits the update to this rule's row.
        /// </summary>
        static string SetQuery(SpecimenValidityDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " set dsv_rsid = " + dbSQL.SetAndAdd("@Rsid", Dto_.dsv_rsid, dbSQL);
            if (!fNew)
            {
                sQuery += " Where dsv_idx = " + dbSQL.SetAndAdd("@Idx", Dto_.dsv_idx, dbSQL);
            }
            return sQuery;
        }

        /// <summary>
        /// Writes the parent id, both range bounds and the comment. With fNew false, the update is
        /// limited to the row with this dsvi_idx.
        /// </summary>
        static string SetQueryInterp(SpecimenValidityInterp Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " set dsvi_dsv_idx = " + dbSQL.SetAndAdd("@DsvIdx", Dto_.dsvi_dsv_idx, dbSQL);
            sQuery += " ,dsvi_rnglow = " + dbSQL.SetAndAdd("@Rnglow", Dto_.dsvi_rnglow, dbSQL);
            sQuery += " ,dsvi_rnghigh = " + dbSQL.SetAndAdd("@Rnghigh", Dto_.dsvi_rnghigh, dbSQL);
            sQuery += " ,dsvi_comment = " + dbSQL.SetAndAdd("@Comment", Dto_.dsvi_comment, dbSQL);
            if (!fNew)
            {
                sQuery += " Where dsvi_idx = " + dbSQL.SetAndAdd("@IDX", Dto_.dsvi_idx, dbSQL);
            }

            return sQuery;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Appends without sorting, so a newly added rule goes to the end of the cache.
        /// </summary>
        static void AddPersistent(SpecimenValidityDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.ModelSpecimenValidity);
        }

        static void DeletePersistent(SpecimenValidityDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.ModelSpecimenValidity);
        }

        /// <summary>
        /// Remove compares by reference here, since SpecimenValidityDto defines no equality, so
        /// dto_ is replaced only if it is the instance held in the cache. The change is broadcast
        /// twice, once for each step.
        /// </summary>
        static void UpdatePersistent(SpecimenValidityDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
        #endregion

    }
}
