/*
 * Keeps a process-wide cache of qcwestgard rows and writes single rows back to the database.
 * ReadPersistent refreshes the cache incrementally: it fetches only rows whose lastmodified is
 * null or not older than the newest timestamp seen so far, and merges them by qcw_id.
 * InsertOrUpdate acts on a dto according to its Status, then updates the same static list and
 * broadcasts the change. Lookups such as FromInstMaterial therefore read the cache without
 * touching the database. Reset clears both the list and the timestamp, so the next read loads the
 * whole table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using xEngine.Framework;
using static QSEnv;
using MySqlClient;

namespace peldaBex
{
	public class QcWestgardModel
	{
		/// <summary>
		/// Watermark for incremental reads; MinValue makes the first query match every row.
		/// </summary>
		static DateTime DbLastModified = DateTime.MinValue;
		public static List<QcWestgardDto> Persistent = new List<QcWestgardDto>();
		public List<QcWestgardDto> lDto = new List<QcWestgardDto>();
		
        public static void Reset()
        {
			DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        public static List<QcWestgardDto> ReadPersistent()
        {
            try
            {
                using (MySqlClientProxy dbSql_ = new MySqlClientProxy())
                {
                    QcWestgardModel model_ = new QcWestgardModel();
                    
                    // first construct last read into model
                    if (Persistent.Count > 0)
                        model_.lDto = Persistent.ToList();

                    // The test is >=, so rows stamped exactly at the watermark come back on every
                    // read, and rows with a null lastmodified always come back; the merge below
                    // absorbs these repeats.
                    DataTable dt_ = dbSql_.DtQuery(
                        "Select * from qcwestgard " +
                            "\r\nWhere lastmodified IS NULL OR\r\n" +
                            "lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + "' ");
                    
                    if (dt_.Rows.Count > 0)
                    {
                        object obj_ = dt_.Compute("MAX(lastmodified)", null);
						
						// When every returned row has a null lastmodified, MAX yields DBNull and
						// the watermark moves to the local clock instead.
						DbLastModified = (obj_ == DBNull.Value ? 
							DateTime.Now : (DateTime) obj_);
						
						// Init appends the returned rows to the copy of the cache; a row already
						// cached and read again is then kept once, as last read.
						model_.Init(dt_);
						// GroupBy keeps groups in order of first appearance, so a re-read row
						// stays in its old place but carries the new values; e.g. cache [A1, B1]
						// plus read [B2] gives [A1, B1, B2], then [A1, B2].
						model_.lDto = model_.lDto.GroupBy(d => d.qcw_id).Select(g => g.Last()).ToList();
                    }

					Persistent = model_.lDto.ToList();
					
                    return Persistent;
                }
            }
            catch (Exception Ex)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "QcDef-Persistent", Ex.Message);
                
                // On failure the cache is left as it was and the caller gets an empty list.
                return new List<QcWestgardDto>();
            }
        }
		
		//  -------------------------------------------------
		//  This is specifically for transaction processing.
		//  -------------------------------------------------
		public static List<QcWestgardDto> FromInstMaterial(int? instId_, int? materialId_)
		{
			// Searches the cache only, so it depends on ReadPersistent having filled it.
			return Persistent.FindAll((w) => (
				w.qcw_instid == instId_ &&
				w.qcw_qcmid == materialId_)
			);			
		}
		
		public static bool InsertOrUpdate(QcWestgardDto dto_)
        {
			//  -------------------------------
			//  @2018-03-25 - for QC Westgard.
			//  -------------------------------
			try {
				using (MySqlClientProxy dbSql_ = new MySqlClientProxy()) {
					
					// A dto in any other status falls through, and the method returns true without
					// any database work.
					switch (dto_.Status) {
						case eStatus.New:
							dto_.lastmodified = DateTime.Now;
							dto_.qcw_id = dbSql_.Insert(setQuery(dto_, 
								dbSql_, "Insert Into qcwestgard ", true));
							// A negative id means the insert failed; the dto then keeps its New
							// status and is not cached.
							if (dto_.qcw_id < 0)
								return false;
							
							dto_.Status = eStatus.Existing;
							
							AddPersistent(dto_);
							break;
						case eStatus.Dirty:
							dto_.lastmodified = DateTime.Now;
							if (!dbSql_.Update(setQuery(dto_, dbSql_, "Update qcwestgard ", false)))
								return false;
							
							dto_.Status = eStatus.Existing;
							
							UpdatePersistent(dto_);
							break;
						case eStatus.Delete:
							// The incremental query cannot return a deleted row, so the cache
							// entry is dropped here directly.
							if (!dbSql_.Delete(string.Format("Delete From qcwestgard Where qcw_id={0}", dto_.qcw_id)))
								return false;
							
							DeletePersistent(dto_);
							break;	
					}

					return true;
				}
			}
			catch (Exception Ex) {
                xLog.logEvnt(xLogger.ErrorType.Database, "qcmaterialModel-InsertOrUpdate", Ex.Message);
				return false;
			}	
		}

		/// <summary>
		/// Builds MySQL's INSERT/UPDATE ... SET form; each value goes through SetAndAdd, whose
		/// result is spliced into the text, and only updates get a Where clause on qcw_id.
		/// </summary>
		static string setQuery(QcWestgardDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {

			sQuery += " Set qcw_wgid = "
					+ dbSQL.SetAndAdd("@qcw_wgid", Dto_.qcw_wgid , dbSQL);
			
			sQuery += " ,qcw_instid = "
							+ dbSQL.SetAndAdd("@qcw_instid", Dto_.qcw_instid, dbSQL);
			
			sQuery += " ,qcw_qcmid = "
							+ dbSQL.SetAndAdd("@qcw_qcmid", Dto_.qcw_qcmid, dbSQL);

			sQuery += " ,lastmodified = "
					  + dbSQL.SetAndAdd("@DTlastModified", Dto_.lastmodified, dbSQL);

            if (!fNew)
				sQuery += " Where qcw_id = " 
							+ dbSQL.SetAndAdd("@ID", Dto_.qcw_id, dbSQL);

            return sQuery;
        }
		
		private static void AddPersistent(QcWestgardDto dto_)
        {
            Persistent.Add(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.qcwestgard);
        }
        private static void DeletePersistent(QcWestgardDto dto_)
        {
            Persistent.Remove(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.qcwestgard);
        }
		
		/// <summary>
		/// Removing and then re-adding moves the entry to the end of the list and sends a single
		/// broadcast, through AddPersistent.
		/// </summary>
		private static void UpdatePersistent(QcWestgardDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }		
	}
}
