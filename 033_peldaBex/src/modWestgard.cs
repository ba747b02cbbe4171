/*
 * Keeps a process-wide cache of Westgard rule rows read from the wgrules table. ReadPersistent
 * queries the table, turns each row into a WestgardDto through the Init extension, and stores the
 * result in the static Persistent list. When the query returns no rows the previous cache is kept.
 * On an error the exception is only logged and an empty list is returned, again leaving the cache
 * as it was.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using peldaBex;


namespace peldaBex {
    public class WestgardDto {
        public int? wg_id { get; set; }
        public string wg_code { get; set; } = string.Empty;
        public string wg_desc { get; set; } = string.Empty;
    }

    public static class WestgardModelExtensions {
        public static void Init(this WestgardModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows) {
                model_.lDto.Add(new WestgardDto {
                    wg_id = dr.ToInt("wg_id", true),
                    wg_code = dr.ToDbString("wg_code"),
                    wg_desc = dr.ToDbString("wg_desc")
                });
            }
        }


    }
    public class WestgardModel {
        public static List<WestgardDto> Persistent = new List<WestgardDto>();

        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }
        private static DateTime DbLastModified = DateTime.MinValue;

        public static List<WestgardDto> ReadPersistent()
        {
            try {
                using (var dbSql = new MySqlClient.MySqlClientProxy()) {
                    WestgardModel m = new WestgardModel();
                    // Copying the current cache first means an empty query result leaves
                    // Persistent unchanged.
                    if (Persistent.Count > 0)
                        m.lDto = Persistent.ToList();

                    var dt = dbSql.DtQuery("Select * from wgrules");
                    if (dt.Rows.Count > 0) {
                        m.lDto.Clear();
                        m.Init(dt);
                    }
                    Persistent = m.lDto.ToList();
                    // Callers receive the cache instance itself, so Reset's Clear empties it for
                    // them too.
                    return Persistent;
                }
            } catch (Exception ex) {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "Westgard-Persistent", ex.Message);
                return new List<WestgardDto>();
            }
        }
        public List<WestgardDto> lDto = new List<WestgardDto>();
    }
}
