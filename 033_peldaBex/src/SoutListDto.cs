/*
 * Defines the soutlist row and the extension methods that persist it for SoutListModel. The
 * single-row methods work on the model's Dto and open their own connection. Write instead goes
 * through lDto and acts on each item's Status. None of these methods catch exceptions, so database
 * errors reach the caller and SoutListModel.Status is not changed.
 */
using System;
using System.Data;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    public class SoutListDto
    {
        public int? so_idx { get; set; }
        public int? so_sid { get; set; }
        public int? so_devid { get; set; }
        public DateTime so_dt { get; set; } = DateTime.MinValue;
        public OutType so_outtype { get; set; }
        public OutRptType so_rpttype { get; set; }
        public eStatus Status { get; set; }
    }

    public static class SoutListModelExtensions
    {
        /// <summary>
        /// Casts the stored integers straight to OutType and OutRptType, and appends to lDto
        /// without clearing it.
        /// </summary>
        public static void Init(this SoutListModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new SoutListDto
                {
                    so_idx = dr.ToInt("so_idx", true),
                    so_sid = dr.ToInt("so_sid", true),
                    so_devid = dr.ToInt("so_devid", true),
                    so_dt = dr.DbToDateTime("so_dt"),
                    so_outtype = (OutType)dr.ToInt("so_outtype", true),
                    so_rpttype = (OutRptType)dr.ToInt("so_rpttype", true),
                    Status = eStatus.Existing
                });
            }
        }
        /// <summary>
        /// Replaces the model's Dto with an unreported row, with so_dt at DateTime.MinValue and
        /// report type None, and inserts it at once. The key Insert returns isn't read back, so
        /// Dto.so_idx stays null.
        /// </summary>
        public static void AddNew(this SoutListModel model_, int? sid_, OutType type_, int? dev_)
        {
            model_.Dto = new SoutListDto
            {
                so_sid = sid_,
                so_devid = dev_,
                so_dt = DateTime.MinValue,
                so_outtype = type_,
                so_rpttype = OutRptType.None
            };
            model_.Insert();
        }
        /// <summary>
        /// InitQuery's Where matches so_sid, so_devid and so_idx together, so Dto must carry all
        /// three from a loaded row.
        /// </summary>
        public static void Update(this SoutListModel model_)
        {
            using (var dbSQL = new MySqlClientProxy())
                dbSQL.Update(SoutListModel.InitQuery(model_.Dto, dbSQL, "Update soutlist ", false));
        }

        public static void Insert(this SoutListModel model_)
        {
            using (var dbSQL = new MySqlClientProxy())
                dbSQL.Insert(SoutListModel.InitQuery(model_.Dto, dbSQL, "Insert Into soutlist ", true));
        }

        /// <summary>
        /// Deletes by the Dto's so_idx alone. The overloads below delete every row for a device and
        /// sample, or every row for a sample.
        /// </summary>
        public static void Delete(this SoutListModel model_)
        {
            using (var dbSQL = new MySqlClientProxy())
            {
                var query = "Delete From soutlist Where so_idx = @IDX";
                dbSQL.AddWithValue("@IDX", model_.Dto.so_idx);
                dbSQL.Delete(query);
            }
        }

        public static void Delete(this SoutListModel model_, int? devid, int sid)
        {
            using (var dbSQL = new MySqlClientProxy())
            {
                var query = "Delete From soutlist Where so_devid = @Devid AND so_sid = @SID;";
                dbSQL.AddWithValue("@Devid", devid);
                dbSQL.AddWithValue("@SID", sid);
                dbSQL.Delete(query);
            }
        }

        public static void Delete(this SoutListModel model_, int sid)
        {
            using (var dbSQL = new MySqlClientProxy())
            {
                var query = "Delete From soutlist Where so_sid = @SID;";
                dbSQL.AddWithValue("@SID", sid);
                dbSQL.Delete(query);
            }
        }

        public static void InsertSoutlist(this SoutListModel model_)
        {
            using (var dbSQL = new MySqlClientProxy())
                dbSQL.Insert(SoutListModel.InitQuery(model_.Dto, dbSQL, "Insert Into soutlist ", true));
        }

        /// <summary>
        /// New items become Existing only when the insert returns a positive key, and Dirty items
        /// only when the update succeeds. A Delete item removes every row with its sample and
        /// device, not only its own, and keeps its Delete status.
        /// </summary>
        public static void Write(this SoutListModel model_)
        {
            using (var dbSQL = new MySqlClientProxy())
            {
                foreach (var Dto in model_.lDto)
                {
                    switch (Dto.Status)
                    {
                        case eStatus.New:
                            if (dbSQL.Insert(SoutListModel.InitQuery(Dto, dbSQL, "Insert Into soutlist ", true)) > 0)
                                Dto.Status = eStatus.Existing;
                            break;
                        case eStatus.Dirty:
                            if (dbSQL.Update(SoutListModel.InitQuery(Dto, dbSQL, "Update soutlist ", false)))
                                Dto.Status = eStatus.Existing;
                            break;
                        case eStatus.Delete:
                            dbSQL.Delete($"Delete From soutlist Where so_sid={Dto.so_sid} And so_devid={Dto.so_devid}");
                            break;
                    }
                }
                return;
            }
        }
    }
}
