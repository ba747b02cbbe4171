/*
 * Holds a process-wide, timestamp-driven cache of racestatic rows, which act as races or species
 * depending on sr_type. ReadPersistent fetches the rows changed since the last read, drops cached
 * entries with the same sr_idx and appends the fresh ones through the Init extension. The lookup
 * methods then search only that static list. InsertOrUpdate writes one dto according to its Status
 * and mirrors the change into the cache with a broadcast. MakeCbOptions builds an ExCb combo box
 * over the cached races or species, and IsUsed queries other tables for references to an id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using static QSEnv;
using MySqlClient;
using xEngine.Framework;
using xWidgets;


namespace peldaBex
{
    //--------------
    // Data Class
    //-------------
    public class RaceSpeciesDto
    {
		public int? sr_idx { get; set; }
		public string sr_code { get; set; } = string.Empty;
		public string sr_desc { get; set; } = string.Empty;
		public RaceType sr_type { get; set; }
		public DateTime lastmodified { get; set; } = DateTime.Now;
		
		public eStatus Status { get; set; }
		
		/// <summary>
		/// These entries carry negative ids (-2, -1, -3) and stand beside real rows as extra list
		/// entries; MakeCbOptions adds Select to its combo box.
		/// </summary>
		public static RaceSpeciesDto Select = new RaceSpeciesDto() { sr_idx = -2, sr_code = ModelBs.FromType(eBsAdditions.Select), sr_desc = "Select" };
		public static RaceSpeciesDto New = new RaceSpeciesDto() { sr_idx = -1, sr_code = ModelBs.FromType(eBsAdditions.New), sr_desc = "New" };
		public static RaceSpeciesDto Default = new RaceSpeciesDto() { sr_idx = -3, sr_code = ModelBs.FromType(eBsAdditions.Default), sr_desc = "Default" };
    }

    public static class RaceModelExtension
    {
        /// <summary>
        /// Appends one Existing dto per row to lDto without checking for duplicates, so
        /// ReadPersistent removes stale entries with the same ids before calling it.
        /// </summary>
        public static void Init(this RaceSpeciesModel model_, DataTable dt_)
        {
            foreach (DataRow dr_ in dt_.Rows)
            {
                model_.lDto.Add(new RaceSpeciesDto()
                {
                    sr_idx = dr_.ToInt("sr_idx", false),
                    sr_code = dr_.ToDbString("sr_code"),
                    sr_desc = dr_.ToDbString("sr_desc"),
                    sr_type = (RaceType)dr_.ToInt("sr_type", true).Value,
					lastmodified = dr_.DbToDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }

    //--------------
    // Model
    //--------------
    public class RaceSpeciesModel
    {
        /// <summary>
        /// Watermark for incremental reads; MinValue makes the first query match every row.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;
        public static List<RaceSpeciesDto> Persistent = new List<RaceSpeciesDto>();
		public static DataBaseStatus Status = new DataBaseStatus();
		public RaceSpeciesDto Dto{get;set;}
		public List<RaceSpeciesDto> lDto = new List<RaceSpeciesDto>();
		
		public static void Reset()
		{
			DbLastModified = DateTime.MinValue;
			Persistent.Clear();
		}

        public static List<RaceSpeciesDto> ReadPersistent()
        {
			try
			{
				Status = new DataBaseStatus();
				using (MySqlClientProxy dbSql_ = new MySqlClientProxy())
				{
					RaceSpeciesModel model_ = new RaceSpeciesModel()
					{
					};
					
					// first construct last read into model
					if (Persistent.Count > 0)
						model_.lDto = Persistent.ToList();
					
					// The Order By sorts only the changed rows; they are appended after the
					// entries kept from the cache, so the list as a whole is not re-sorted here.
					string qStr_ = "Select * From racestatic" +
								"\r\n\tWhere (lastmodified Is Null OR " +
								"\r\n\tlastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "') " +
								"\r\n\tOrder By sr_desc";
					
					DataTable dt_ = dbSql_.DtQuery(qStr_);
					
					if (dt_.Rows.Count > 0)
					{
						object obj_ = dt_.Compute("MAX(lastmodified)", null);
						// When all returned rows have a null lastmodified, MAX gives DBNull and
						// the watermark falls back to the local clock.
						DbLastModified = (obj_ == DBNull.Value ? 
							DateTime.Now : (DateTime) obj_);
						
						// Cached entries whose sr_idx appears in the new batch are removed before
						// Init appends the fresh copies, so an edited row ends up once, at the end
						// of the list; e.g. cache [1, 2, 3] plus changed row 2 gives [1, 3, 2].
						HashSet<int?> ids_ = new HashSet<int?>(dt_.Rows.Cast<DataRow>().Select(r_ => r_.ToInt("sr_idx", false)));
						model_.lDto.RemoveAll((RaceSpeciesDto d_) => ids_.Contains(d_.sr_idx));
						model_.Init(dt_);
					}
					
					Persistent = model_.lDto.ToList();
					return Persistent;
				}
			}
			catch (Exception Ex)
			{
				xLog.logEvnt(xLogger.ErrorType.Database, "RaceSpeciesModel-Persistent", Ex.Message);
				Status.Status = eDbStatus.Error;
				Status.Message = "RaceSpeciesModel-Persistent, " + Ex.Message;
				// On failure Persistent keeps its previous contents, Status records the message,
				// and the caller gets an empty list.
				return new List<RaceSpeciesDto>();
			}      
        }

        public static RaceSpeciesDto FromDataRow(DataRow dr)
        {
            // Compares the row's sr_idx, read with ToInt(..., true), to each cached id and returns
            // null when nothing matches.
            return Persistent.Find((RaceSpeciesDto p) => (p.sr_idx == dr.ToInt("sr_idx", true)));
        }
		
        public static ExCb MakeCbOptions(RaceType type, int? facility, string DisplayMember = "", string DropDownColumns = "", 
			string DropDownColumnsHeaders = "", List<RaceSpeciesDto> opts = null)
        {
            ExCb cb = new ExCb()
			{
				DisplayMember = "sr_desc",
				ValueMember = "sr_idx",
				DropDownColumns = "sr_code,sr_desc",
				DropDownColumnsHeaders = "Code\r\nDescription",
				FacilityCol = "facility",
				FacilityId = null
			};

			if (opts == null)
			{
				// Without explicit options, the Select entry (id -2) is the only addition to the
				// list.
				cb.Opts = new List<int> { RaceSpeciesDto.Select.sr_idx.Value };
				
				if (type == RaceType.Race )
					cb.Bs = ModelBs.MakeBs<RaceSpeciesDto>(ReadRaces(), new List<RaceSpeciesDto> { RaceSpeciesDto.Select });
				else
					cb.Bs = ModelBs.MakeBs<RaceSpeciesDto>(ReadSpecies(), new List<RaceSpeciesDto> { RaceSpeciesDto.Select });
			}
			else
			{
                // Each option's sr_idx is unwrapped with .Value, so every dto passed in opts must
                // carry an id.
                List<int> lopts = new List<int>();
				foreach (RaceSpeciesDto dto_ in opts)
					lopts.Add(dto_.sr_idx.Value);
				
				cb.Opts = lopts;
				
				if (type == RaceType.Race )
					cb.Bs = ModelBs.MakeBs<RaceSpeciesDto>(ReadRaces(), opts);
                else
					cb.Bs = ModelBs.MakeBs<RaceSpeciesDto>(ReadSpecies(), opts);
			}
			
			// Non-empty arguments override the defaults set in the initializer above; empty
			// strings keep those defaults.
			if (!string.IsNullOrEmpty(DisplayMember))
				cb.DisplayMember = DisplayMember;
			
			if (!string.IsNullOrEmpty(DropDownColumns))
				cb.DropDownColumns = DropDownColumns;
			
			if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
				cb.DropDownColumnsHeaders = DropDownColumnsHeaders;
			
			return cb;
        }
		
        public static RaceSpeciesDto FromCode(string code_, RaceType type_ = RaceType.Race)
        {
			// The match uses the code alone, so when a race and a species share a code, the one
			// earlier in the cache is returned.
			return Persistent.Find((RaceSpeciesDto r) => (r.sr_code == code_));
		}
		
        public static RaceSpeciesDto FromId(int? id_, RaceType type_ = RaceType.Race)
        {
			return Persistent.Find((RaceSpeciesDto r) => (r.sr_idx == id_));
		}		
		
        /// <summary>
        /// Checks patient, refrngnum and deltarng in that order and stops at the first non-zero
        /// count.
        /// </summary>
        public static bool IsUsed(int idx)
        {
            try
            {
				Status = new DataBaseStatus();
				using (MySqlClientProxy dbSql_ = new MySqlClientProxy())
				{
					string str_ = string.Format("Select Count(*) from patient Where pt_race={0}", idx);
					if (dbSql_.GetScalarInt(str_) != 0)
						return true;
					
					str_ = string.Format("Select Count(*) from refrngnum Where refrng_species={0}", idx);
					if (dbSql_.GetScalarInt(str_) != 0)
						return true;
						
					str_ = string.Format("Select Count(*) From deltarng Where delta_species={0}", idx);
					if (dbSql_.GetScalarInt(str_) != 0)
						return true;
					
					return false;
				}
			}
			catch (Exception Ex)
			{
				xLog.logEvnt(xLogger.ErrorType.Database, "RaceSpeciesModel-IsUsed", Ex.Message);
				Status.Status = eDbStatus.Error;
				Status.Message = "RaceSpeciesModel-IsUsed, " + Ex.Message;
				// A failed check answers true, the same answer as for an id that is referenced.
				return true;
			}			
        }

        public static bool Exists(string code_)
        {
            return Persistent.Find((RaceSpeciesDto r) => (r.sr_code == code_)) != null;
        }
		


        public static List<RaceSpeciesDto> ReadRaces()
        {
            return Persistent.FindAll((RaceSpeciesDto r) => (r.sr_type == RaceType.Race));
		}

        public static List<RaceSpeciesDto> ReadSpecies()
        {
            return Persistent.FindAll((RaceSpeciesDto r) => (r.sr_type == RaceType.Species));
		}
		
        /// <summary>
        /// Unlike FromId, this requires both the id and the type to match.
        /// </summary>
        public static RaceSpeciesDto Read(int? Id_, RaceType type_)
        {
			return Persistent.Find((RaceSpeciesDto s) => (s.sr_idx == Id_ && s.sr_type == type_));
		}
		
		public static List<RaceSpeciesDto> ReadAll(RaceType type_)
		{
			return Persistent.FindAll((RaceSpeciesDto s) => s.sr_type == type_);
		}

		public static RaceSpeciesModel Create()
		{
			return new RaceSpeciesModel();
		}
		
		public static bool InsertOrUpdate(RaceSpeciesDto itm)
		{
			try
			{
				Status = new DataBaseStatus();
				using (MySqlClientProxy dbSql_ = new MySqlClientProxy())
				{
					switch (itm.Status)
					{
						case eStatus.New:
							// The generated id replaces sr_idx; a negative value means the insert
							// failed and the status stays New. The query writes the dto's own
							// lastmodified, which for a new dto defaults to its construction time.
							itm.sr_idx = dbSql_.Insert(setQuery(itm, dbSql_, "Insert Into racestatic ", true));
							if (itm.sr_idx < 0)
								return false;
							
							itm.Status = eStatus.Existing;
							AddPersistent(itm);
							break;
						case eStatus.Dirty:
							if (!dbSql_.Update(setQuery(itm, dbSql_, "Update racestatic ", false)))
								return false;
							
							itm.Status = eStatus.Existing;
							UpdatePersistent(itm);
							break;
						case eStatus.Delete:
							// The Delete case returns its own result directly and skips the shared
							// return below.
							string qStr = string.Format("Delete From racestatic where sr_idx={0}", itm.sr_idx);
							if (dbSql_.Delete(qStr))
							{
								DeletePersistent(itm);
								return true;
							}
							return false;
					}
					
					return true;
				}
			}
			catch (Exception Ex)
			{
				xLog.logEvnt(xLogger.ErrorType.Database, "RaceSpeciesModel-InsertOrUpdate", Ex.Message);
				Status.Status = eDbStatus.Error;
				Status.Message = "RaceSpeciesModel-InsertOrUpdate, " + Ex.Message;
				return false;
			}
		}
		
		public static DataTable ToDataTable(string name = "")
		{
			return Persistent.ToDataTable(name);
		}
		
        /// <summary>
        /// Builds MySQL's INSERT/UPDATE ... SET text with each value routed through SetAndAdd; only
        /// the update form gets a Where clause on sr_idx.
        /// </summary>
        static string setQuery(RaceSpeciesDto Dto_, MySqlClientProxy dbSQL, string qString_, bool fNew)
        {
            qString_ = qString_ + " Set sr_code = "
                        + dbSQL.SetAndAdd("@Code", Dto_.sr_code, dbSQL);
            qString_ = qString_ + " ,sr_desc =  "
                        + dbSQL.SetAndAdd("@Desc", Dto_.sr_desc, dbSQL);
			qString_ = qString_ + " ,lastmodified =  "
                        + dbSQL.SetAndAdd("@DTlastmodified",Dto_.lastmodified, dbSQL);
			qString_ = qString_ + " ,sr_type =  "
                        + dbSQL.SetAndAdd("@SrType",Dto_.sr_type, dbSQL);
			
            if (!fNew)
                qString_ = qString_ + " Where sr_idx = " 
                            + dbSQL.SetAndAdd("@IDX", Dto_.sr_idx, dbSQL);
            
            return qString_;
        }		

        private static void AddPersistent(RaceSpeciesDto dto_)
        {
            Persistent.Add(dto_);
            // Each add re-sorts the whole cache by sr_code, so an updated entry returns to its
            // code position rather than staying at the end.
            Persistent.Sort((RaceSpeciesDto x, RaceSpeciesDto y) => x.sr_code.CompareTo(y.sr_code));
			PersistentBroadcast.Broadcast(kvPersistent.race);
        }
        private static void DeletePersistent(RaceSpeciesDto dto_)
        {
            Persistent.Remove(dto_);
			PersistentBroadcast.Broadcast(kvPersistent.race);
        }
        private static void UpdatePersistent(RaceSpeciesDto dto_)
        {
            // Remove followed by AddPersistent re-inserts the entry in sorted position and sends
            // one broadcast.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
