/*
 * Caches rows of the insurance table in the static Persistent list and writes new or changed
 * companies back to it. ReadPersistent refreshes the cache incrementally from a lastmodified
 * watermark and merges fetched rows in by ins_id. Reset clears both the watermark and the cache,
 * so the next read starts over. InsertOrUpdate inserts or updates according to the entry's Status,
 * then patches Persistent and broadcasts the Insurance key. MakeCbOptions builds a combo-box
 * description over Persistent, and the From... lookups and Exists search only that cached list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using xWidgets;
using MySqlClient;
using System.Windows.Forms;

namespace peldaBex
{
    public class InsuranceCompanyDto : IEquatable<InsuranceCompanyDto>
    {
        public eStatus Status { get; set; } = eStatus.New;

        public int? ins_id { get; set; } = null;

        public int? ins_billtype { get; set; } = null;
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Compares name, both address lines, city and state only; zip, phone, ids and the other
        /// fields are ignored. List.Remove on Persistent uses this, so it removes the first entry
        /// with the same name and address.
        /// </summary>
        public bool Equals(InsuranceCompanyDto other_)
        {
            if (ReferenceEquals(this, other_))
                return true;

            return other_ != null &&
                ins_name == other_.ins_name &&
                ins_addr1 == other_.ins_addr1 &&
                ins_addr2 == other_.ins_addr2 &&
                ins_city == other_.ins_city &&
                ins_state == other_.ins_state;
        }
        public string ins_name { get; set; } = String.Empty;
        public string ins_addr1 { get; set; } = String.Empty;
        public string ins_addr2 { get; set; } = String.Empty;
        public string ins_city { get; set; } = String.Empty;
        public string ins_state { get; set; } = String.Empty;
        public string ins_zip { get; set; } = String.Empty;
        public string ins_phone { get; set; } = String.Empty;
        public string ins_fax { get; set; } = String.Empty;
        public string ins_contact { get; set; } = String.Empty;
        public string ins_carriercode { get; set; } = String.Empty;

        public InsuranceCompanyDto()
        { }

        /// <summary>
        /// Shared sentinel entries with negative ins_id values; only ins_name is set, so the
        /// address fields stay empty. MakeCbOptions passes Select as the extra entry when no
        /// options are given.
        /// </summary>
        public static InsuranceCompanyDto Select = new InsuranceCompanyDto()
        {
            ins_id = -2,
            ins_name = "Select Insurance Company"
        };

        public static InsuranceCompanyDto New = new InsuranceCompanyDto()
        {
            ins_id = -1,
            ins_name = "New Insurance Company"
        };

        public static InsuranceCompanyDto Default = new InsuranceCompanyDto()
        {
            ins_id = -3,
            ins_name = "Default Insurance Company"
        };

        public static InsuranceCompanyDto None = new InsuranceCompanyDto()
        {
            ins_id = -4,
            ins_name = ""
        };
    }

    public static class InsuranceCompanyModelExtensions
    {
        /// <summary>
        /// Appends one Existing entry per row after whatever lDto holds, with no duplicate check;
        /// ReadPersistent removes matching ins_id values first.
        /// </summary>
        public static void Init(this InsuranceCompanyModel model_, DataTable dt_)
        {
            foreach (DataRow dr_ in dt_.Rows)
            {
                model_.lDto.Add(new InsuranceCompanyDto()
                {
                    ins_id = dr_.ToInt("ins_id"),
                    ins_name = dr_.ToDbString("ins_name"),
                    ins_addr1 = dr_.ToDbString("ins_addr1"),
                    ins_addr2 = dr_.ToDbString("ins_addr2"),
                    ins_city = dr_.ToDbString("ins_city"),
                    ins_state = dr_.ToDbString("ins_state"),
                    ins_zip = dr_.ToDbString("ins_zip"),
                    ins_phone = dr_.ToDbString("ins_phone"),
                    ins_fax = dr_.ToDbString("ins_fax"),
                    ins_contact = dr_.ToDbString("ins_contact"),
                    ins_billtype = dr_.ToInt("ins_billtype"),
                    ins_carriercode = dr_.ToDbString("ins_carriercode"),
                    lastmodified = dr_.DbToDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }

    public class InsuranceCompanyModel
    {
        /// <summary>
        /// Newest lastmodified from the last non-empty fetch; DateTime.MinValue makes the next
        /// ReadPersistent read the whole table.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;

        public static List<InsuranceCompanyDto> Persistent = new List<InsuranceCompanyDto>();

        public static DataBaseStatus Status = new DataBaseStatus();

        public InsuranceCompanyDto Dto { get; set; }

        public static InsuranceCompanyModel Create()
        {
            return new InsuranceCompanyModel();
        }

        public List<InsuranceCompanyDto> lDto = new  List<InsuranceCompanyDto>();

        /// <summary>
        /// Matches on ins_name only, so a company with the same name but a different address still
        /// counts as existing; Equals, by contrast, also compares the address.
        /// </summary>
        public static bool Exists(InsuranceCompanyDto dto_)
        {
            InsuranceCompanyDto dto = Persistent.Find(i => i.ins_name == dto_.ins_name);
            if (dto == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the given query and maps its rows into a new model; the result is not merged into
        /// Persistent.
        /// </summary>
        public static InsuranceCompanyModel FromQuery(MySqlClientProxy dbSQL_, String query_)
        {
            InsuranceCompanyModel model = new InsuranceCompanyModel();
            DataTable dt = dbSQL_.DtQuery(query_);
            model.Init(dt);
            return model;
        }

        /// <summary>
        /// Clear empties the list in place, so any caller still holding the reference that
        /// ReadPersistent returned sees it empty as well.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        public static List<InsuranceCompanyDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    InsuranceCompanyModel model = new InsuranceCompanyModel();
                    if (Persistent.Count > 0)
                    {
                        model.lDto = Persistent.ToList();
                    }
                    // Rows at exactly the watermark and rows with a null lastModified are fetched
                    // again on later calls; the removal by ins_id below stops them from being
                    // duplicated. Only the fetched rows are ordered by name, and they are appended
                    // after the cached ones.
                    DataTable dt_ = dbSQL.DtQuery(@"
Select * from insurance
Where lastModified IS NULL OR
lastModified >= '" + DbLastModified.ToMySqlDateTimeString() + @"' Order By ins_name
");
                    if (dt_.Rows.Count > 0)
                    {
                        object max_lm = dt_.Compute("MAX(lastmodified)", null);
                        // If every fetched row has a null lastmodified, MAX gives DBNull and the
                        // local clock becomes the watermark.
                        DbLastModified = (max_lm == DBNull.Value) ? DateTime.Now : (DateTime)max_lm;
                        // For each cached entry this scans all fetched rows for a matching ins_id,
                        // so a changed row replaces its old copy when Init appends it.
                        model.lDto.RemoveAll(d => dt_.Rows.Cast<DataRow>().Any(r => r.ToInt("ins_id") == d.ins_id));
                        model.Init(dt_);
                    }
                    // Persistent is replaced only once the merge has finished, so an exception
                    // leaves the old cache in place; the returned list is the cache itself.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "InsuranceCompanyModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "InsuranceCompanyModel-Persistent, " + e.Message;
                return new List<InsuranceCompanyDto>();
            }
        }

        public static InsuranceCompanyDto FromDataRow(DataRow dr)
        {
            // Returns the cached instance with the row's ins_id, or null if the cache has none.
            return Persistent.Find(p => p.ins_id == dr.ToInt( "ins_id"));
        }

        /// <summary>
        /// Starts from fixed defaults: name as display, ins_id as value, name, city and state as
        /// columns, and an empty FacilityCol with a null FacilityId. It overrides each default only
        /// with a non-empty argument. With no opts, Opts holds just Select's id (-2) and Bs is
        /// built from Persistent plus Select; otherwise Opts holds each given entry's ins_id.
        /// </summary>
        public static ExCb MakeCbOptions(
            int? facility,
            String DisplayMember = "",
            String DropDownColumns = "",
            String DropDownColumnsHeaders = "",
            List<InsuranceCompanyDto> opts = null)
        {
            ExCb cb = new ExCb()
            {
                DisplayMember = "ins_name",
                ValueMember = "ins_id",
                DropDownColumns = "ins_name,ins_city,ins_state",
                DropDownColumnsHeaders = "Company" + Environment.NewLine +
                "City" + Environment.NewLine +
                "State",
                FacilityCol = String.Empty,
                FacilityId = null
            };
            if (opts == null)
            {
                cb.Opts = new List<int>() { (int)InsuranceCompanyDto.Select.ins_id }; // Select
                cb.Bs = ModelBs.MakeBs(Persistent, new List<InsuranceCompanyDto>() { InsuranceCompanyDto.Select });
            }
            else
            {
                List<int> iopts = new List<int>();
                foreach (InsuranceCompanyDto o in opts)
                {
                    // The cast needs a non-null ins_id; an entry with a null id throws
                    // InvalidOperationException.
                    iopts.Add((int)o.ins_id);
                }
                cb.Opts = iopts;
                cb.Bs = ModelBs.MakeBs(Persistent, opts);
            }

            if (!String.IsNullOrEmpty(DisplayMember))
            {
                cb.DisplayMember = DisplayMember;
            }
            if (!String.IsNullOrEmpty(DropDownColumns))
            {
                cb.DropDownColumns = DropDownColumns;
            }
            if (!String.IsNullOrEmpty(DropDownColumnsHeaders))
            {
                cb.DropDownColumnsHeaders = DropDownColumnsHeaders;
            }
            return cb;
        }


        public static InsuranceCompanyDto FromName(String name_)
        {
            return Persistent.Find(i => i.ins_name == name_);
        }

        public static InsuranceCompanyDto FromId(int? Id_)
        {
            return Persistent.Find(i => i.ins_id == Id_);
        }

        public static DataTable ToDataTable(String name = "")
        {
            // Converts the cached list, not a fresh query, so it reflects the state after the last
            // ReadPersistent or InsertOrUpdate.
            return Persistent.ToDataTable(name);
        }

        /// <summary>
        /// Failed inserts and updates are raised as exceptions so that the single catch logs them,
        /// sets Status to Error and returns false. Status is not reset on entry, so an earlier
        /// Error stays until ReadPersistent replaces it. Statuses other than New and Dirty return
        /// true with no database work.
        /// </summary>
        public static bool InsertOrUpdate(InsuranceCompanyDto dto_)
        {
            try
            {
                using (MySqlClientProxy MSCclient_ = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // A negative id from Insert is treated as failure; the id is still
                            // stored on the dto and Status stays New, so calling again retries the
                            // insert.
                            dto_.ins_id = MSCclient_.Insert(SetQuery(dto_, "Insert Into insurance ", MSCclient_));
                            if (dto_.ins_id < 0)
                            {
                                throw new Exception("Failed to Insert: " + dto_.ins_name);
                            }
                            AddPersistent(dto_);
                            dto_.Status = eStatus.Existing;
                            break;

                        case eStatus.Dirty:
                            if (!MSCclient_.Update(SetQuery(dto_, "Update insurance ", MSCclient_, false)))
                            {
                                throw new Exception("Failed to Update: " + dto_.ins_name);
                            }
                            // UpdatePersistent removes by Equals, so the cached entry matching the
                            // dto's current name and address is the one replaced; the list is not
                            // re-sorted afterwards.
                            UpdatePersistent(dto_);
                            dto_.Status = eStatus.Existing;
                            break;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "ClientModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "ClientModel- InsertOrUpdate, " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the MySQL INSERT ... SET form shared by insert and update. lastmodified is
        /// written as DateTime.Now here, while the dto's own lastmodified is left unchanged. Only
        /// an update gets the WHERE on ins_id.
        /// </summary>
        static String SetQuery(InsuranceCompanyDto Dto_, String sQuery, MySqlClientProxy dbSQL, bool fNew = true)
        {
            sQuery += " Set ins_name = " + dbSQL.SetAndAdd("@Name", Dto_.ins_name, dbSQL);
            sQuery += " ,ins_addr1 = " + dbSQL.SetAndAdd("@Addr1", Dto_.ins_addr1, dbSQL);
            sQuery += " ,ins_addr2 = " + dbSQL.SetAndAdd("@Addr2", Dto_.ins_addr2, dbSQL);
            sQuery += " ,ins_city = " + dbSQL.SetAndAdd("@City", Dto_.ins_city, dbSQL);
            sQuery += " ,ins_state = " + dbSQL.SetAndAdd("@State", Dto_.ins_state, dbSQL);
            sQuery += " ,ins_zip = " + dbSQL.SetAndAdd("@Zip", Dto_.ins_zip, dbSQL);
            sQuery += " ,ins_phone = " + dbSQL.SetAndAdd("@Phone", Dto_.ins_phone, dbSQL);
            sQuery += " ,ins_fax = " + dbSQL.SetAndAdd("@Fax", Dto_.ins_fax, dbSQL);
            sQuery += " ,ins_billtype = " + dbSQL.SetAndAdd("@Billtype", Dto_.ins_billtype, dbSQL);
            sQuery += " ,ins_carriercode = " + dbSQL.SetAndAdd("@CarrierCode", Dto_.ins_carriercode, dbSQL);
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@xLastModified", DateTime.Now, dbSQL);
            if (!fNew)
            {
                sQuery += " Where ins_id = " + dbSQL.SetAndAdd("@xIDX", Dto_.ins_id, dbSQL);
            }
            return sQuery;
        }
        private static void AddPersistent(InsuranceCompanyDto dto_)
        {
            // Appends without sorting, so a new company ends up after those read by ReadPersistent
            // rather than in name order.
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Insurance);
        }

        private static void DeletePersistent(InsuranceCompanyDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Insurance);
        }

        private static void UpdatePersistent(InsuranceCompanyDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }

}
