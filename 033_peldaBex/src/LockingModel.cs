/*
 * Keeps record locks as rows of the locking table, each keyed by a record type plus either a
 * numeric record number or a string record id. Lock, LockAndReadSample and LockAndReadPatient all
 * go through recordLock, which fills a LockingDto, turns it into a Set fragment with SetQuery and
 * passes that to the proxy's CheckOut. The row CheckOut returns says whether the lock was granted
 * or who already holds it. IsLocked only queries, and the release methods delete rows by lock id,
 * by user, or for the whole xLabGUID. When any of these methods catches an exception, it logs it
 * and records the error in the shared static Status, which callers read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    ///  table to hold locked records
    /// </summary>
    public class LockingDto
    {
        public int? Lockid { get; set; }
        /// <summary>
        /// Lockrectype plus Lockrecno or Locrecid identifies the locked record; recordLock sets
        /// only one of the two keys and leaves the other at its default.
        /// </summary>
        public LockType Lockrectype { get; set; }
        public int? Lockrecno { get; set; }
        public string Locrecid { get; set; } = string.Empty;
        public int? Lockedby { get; set; }
        public DateTime Lockdt { get; set; } = DateTime.MinValue;
        /// <summary>
        /// recordLock sets this to QSEnv.xLabGUID, and both releaseAllLocks overloads delete by
        /// matching it.
        /// </summary>
        public string Locguid { get; set; } = string.Empty;
        public eStatus Status { get; set; }
        /// <summary>
        /// Init does not read this and SetQuery does not write it; only recordLock sets it, to
        /// LockOK or IsLocked.
        /// </summary>
        public LockStatus Lockstatus { get; set; }
    }

    public static class LockingModelExtensions
    {
        /// <summary>
        /// Replaces model_.Dto with a fresh dto built from one locking row and marked Existing;
        /// Lockstatus keeps its default because Init does not read it.
        /// </summary>
        public static void Init(this LockingModel model_, DataRow dr)
        {
            model_.Dto = new LockingDto
            {
                Lockid = dr.ToInt("lockid"),
                Lockrectype = (LockType)dr.ToInt("lockrectype"),
                Lockrecno = dr.ToInt("lockrecno"),                
                Locrecid = dr.ToDbString("lockrecid"),
                Lockedby = dr.ToInt("lockedby"),
                Lockdt = dr.ToDbDateTime("lockdt"),
                Locguid = dr.ToDbString("lockguid"),
                Status = eStatus.Existing
            };
        }
    }

    public class LockingModel
    {
        public LockingDto Dto { get; set; }
        public List<LockingDto> lDto { get; set; } = new List<LockingDto>();

        /// <summary>
        /// Shared by every caller of the static methods; Lock, IsLocked and the release methods
        /// replace it at entry, so it reflects only the most recent of those calls.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();

        public static LockingDto Lock(object oRec, LockType type, UserDto dtoUser)
        {
            try
            {
                Status = new DataBaseStatus();

                using (var dbSQL = new MySqlClientProxy())
                {
                    // Only an exact string takes the string path; anything else goes through
                    // OtoInt, so Lock(42, ...) calls recordLock(42, "") and Lock("A7", ...) calls
                    // recordLock(-1, "A7").
                    string sRec = string.Empty;
                    int iRec = -1;
                    if (oRec.GetType() == typeof(string))
                    {
                        sRec = oRec.OtoString();
                    } else
                    {
                        iRec = oRec.OtoInt();
                    }

                    return recordLock(iRec, sRec, type, dtoUser);
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LockingModel-Lock", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "LockingModel-Lock, " + e.Message;
                // A blank dto comes back, so callers must check Status to tell a failure from a
                // real result.
                return new LockingDto();
            }
        }

        public static bool IsLocked(object recordID, LockType type)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    string qry = string.Empty;

                    if (recordID.GetType() == typeof(string))
                    {
                        // Backslashes and single quotes are doubled so the id can sit inside the
                        // quoted literal, e.g. ab'c becomes ab''c.
                        string recId = recordID.ToString().Replace("\\", "\\\\").Replace("'", "''");
                        qry = $"Select lockid From locking Where lockrectype={(int)type} And lockrecid = '{recId}'";
                    }
                    else
                    {
                        qry = $"Select lockid From locking Where lockrectype={(int)type} And lockrecno = {recordID}";
                    }

                    int ix = dbSQL.GetScalarInt(qry);
                    // Any value other than -1 counts as a lock row, so -1 is the only "not locked"
                    // answer.
                    return (ix == -1? false: true);
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LockingModel-IsLocked", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "LockingModel-IsLocked, " + e.Message;
                /// If an unhandled exception happens anywhere in the app, assume its locked
                /// to prevent the user from cabbaging the read/save
                return true;
            }
        }

        public static void releaseLock(LockingDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();

                using (var dbSQL = new MySqlClientProxy())
                {
                    // A dto without a Lockid, such as one returned after a failed lock, makes
                    // Value throw InvalidOperationException, which the catch turns into an Error
                    // status.
                    DataTable dt = dbSQL.ReleaseLock(dto_.Lockid.Value);
                }

            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LockingModel-ReleaseLock", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "LockingModel-ReleaseLock, " + e.Message;
            }
        }

        public static void releaseAllLocks(int uid)
        {
            try
            {
                Status = new DataBaseStatus();

                using (var dbSQL = new MySqlClientProxy())
                {
                    // Deletes only this user's locks under the current xLabGUID; the same user's
                    // locks under another GUID remain.
                    dbSQL.Delete($"Delete From locking Where lockguid='{QSEnv.xLabGUID}' And lockedby = {uid}");
                }

            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LockingModel-ReleaseAllLocks(uid)", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "LockingModel-ReleaseAllLocks(uid), " + e.Message;
            }
        }

        public static void releaseAllLocks()
        {
            try
            {
                Status = new DataBaseStatus();

                using (var dbSQL = new MySqlClientProxy())
                {
                    
                    // Deletes every user's locks under the current xLabGUID.
                    dbSQL.Delete("Delete From locking Where lockguid='" + QSEnv.xLabGUID + "'");
                }

            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LockingModel-ReleaseAllLocks", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "LockingModel-ReleaseAllLocks, " + e.Message;
            }
        }

        /// <summary>
        /// For record types assoicated with a patient, this function is for reading patient record only
        /// and locking only the sample by itself.  The idea is that once a sample is lock, the user
        /// probably wont do anything else with the patient/visit.  This aids in giving multiple users
        /// the rights to edit insurnace,demographics
        /// </summary>
        public static bool LockAndReadSample(object oRec, UserDto dtoUser, out PatientDto patient, out SampleDto sample, out LockingDto lockItem)
        {
            // If the lock is refused, patient and sample stay null while lockItem still describes
            // the holder.
            patient = null;
            sample = null;
            lockItem = null;

            string sRec = string.Empty;
            int iRec = -1;

            ePatientRead pr = ePatientRead.None;
            if (oRec.GetType() == typeof(string))
            {
                // A string key means an accession number; any other key is cast straight to int,
                // so a boxed long throws InvalidCastException, which nothing here catches.
                sRec = (string)oRec;
                pr = ePatientRead.SampleAccno;
            }
            else
            {
                pr = ePatientRead.SampleId;
                iRec = (int)oRec;
            }

            // The lock is taken before the read, so no data is loaded for a record someone else
            // holds.
            lockItem = recordLock(iRec, sRec, LockType.LSample, dtoUser);
            if (lockItem.Lockstatus != LockStatus.LockOK)
                return false;

            // On success the lock stays held and the caller releases it with
            // releaseLock(lockItem); the sample is the first visit's first sample, so the read
            // must return at least one of each.
            patient = PatientModel.Read(oRec, pr, eModelFlags.All);
            sample = patient.Visits[0].Samples[0];
            return true;
        }

        public static bool LockAndReadPatient(object oRec, UserDto dtoUser, out PatientDto patient, out LockingDto lockItem)
        {
            patient = null;
            lockItem = null;

            string sRec = string.Empty;
            int iRec = -1;

            ePatientRead pr = ePatientRead.None;
            if (oRec.GetType() == typeof(string))
            {
                sRec = (string)oRec;
                pr = ePatientRead.Mrn;
            }
            else
            {
                // Rejects non-string keys before any lock row is attempted.
                throw new Exception("Can only lock patient records on Medical Record Number");
            }

            lockItem = recordLock(iRec, sRec, LockType.LPatient, dtoUser);
            if (lockItem.Lockstatus != LockStatus.LockOK)
                return false;

            patient = PatientModel.Read(oRec, pr, eModelFlags.All);
            return true;
        }

        /// <summary>
        /// Builds the lock request and reads the CheckOut result to decide between granting the
        /// lock and reporting its holder; unlike the public methods it does not reset Status.
        /// </summary>
        private static LockingDto recordLock(int lockRecNo, string lockRecId, LockType type, UserDto dtoUser)
        {
            try
            {
                using (var dbSQL = new MySqlClientProxy())
                {
                    LockingModel mdl = new LockingModel();
                    mdl.Dto = new LockingDto
                    {
                        Lockrectype = type,
                        Lockdt = DateTime.Now,
                        Locguid = QSEnv.xLabGUID,
                        Lockedby = dtoUser.UID,
                        Status = eStatus.Existing
                    };

                    // A negative number selects the string key, so a call with a negative record
                    // number is locked by its string id instead (empty when Lock passed an int).
                    if (lockRecNo < 0)
                    {
                        mdl.Dto.Locrecid = lockRecId;
                    }
                    else
                    {
                        mdl.Dto.Lockrecno = lockRecNo;
                    }

                    // fNew is true, so the fragment has no Where clause.
                    string qry =  SetQuery(mdl.Dto, dbSQL, "", true);

                    DataTable dt = dbSQL.CheckOut(lockRecNo, lockRecId, qry);
                    // An empty result is turned into an exception so the catch below reports the
                    // record as locked.
                    if (dt.Rows.Count == 0)
                        throw new Exception("Something went wrong");

                    int? iUId = dt.Rows[0].ToInt("lockedby");
                    int? iIdx = dt.Rows[0].ToInt("lockidx");

                    // A negative lockedby means nobody held the record, so the lock is granted and
                    // lockidx becomes its Lockid; otherwise Lockedby is overwritten with the
                    // current holder. A null lockedby makes the comparison false and counts as
                    // locked.
                    if (iUId < 0)
                    {
                        mdl.Dto.Lockstatus = LockStatus.LockOK;
                        mdl.Dto.Lockid = iIdx;
                        mdl.Dto.Status = eStatus.Existing;
                    }
                    else
                    {
                        mdl.Dto.Lockstatus = LockStatus.IsLocked;
                        mdl.Dto.Lockedby = iUId;
                        mdl.Dto.Status = eStatus.Existing;
                    }

                     return mdl.Dto;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "LockingModel-RecordLock", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "LockingModel-RecordLock, " + e.Message;
                // Failure reports IsLocked, matching IsLocked's own catch, so errors never grant a
                // lock.
                return new LockingDto
                {
                    Lockstatus = LockStatus.IsLocked
                };
            }
        }

        /// <summary>
        /// Returns a fragment starting with " Set" that assigns every lock column from Dto, each
        /// value going through SetAndAdd under its own parameter name; the caller supplies the
        /// statement text before it.
        /// </summary>
        static string SetQuery(LockingDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set Lockrectype = " + dbSQL.SetAndAdd("@LockRecType", Dto.Lockrectype, dbSQL);
            sQuery += " ,lockrecno = " + dbSQL.SetAndAdd("@RecNo", Dto.Lockrecno, dbSQL);
            sQuery += " ,lockrecid = " + dbSQL.SetAndAdd("@LockRecId", Dto.Locrecid, dbSQL);            
            sQuery += " ,lockedby = " + dbSQL.SetAndAdd("@LockedBy", Dto.Lockedby, dbSQL);
            sQuery += " ,lockdt = " + dbSQL.SetAndAdd("@LockDT", Dto.Lockdt, dbSQL);
            sQuery += " ,lockguid = " + dbSQL.SetAndAdd("@GUID", Dto.Locguid, dbSQL);

            // Updates of an existing lock (fNew false) get a Where clause on lockid.
            if (!fNew)
            {
                sQuery += "  Where lockid = " + dbSQL.SetAndAdd("LockId", Dto.Lockid, dbSQL);
            }
            return sQuery;
        }
    }
}
