/*
 * Keeps users in the static Persistent cache and answers login, lookup and permission questions
 * from it without going to the database. ReadPersistent refreshes the cache incrementally: it
 * fetches only users changed since the DbLastModified watermark, joined with their group's menu
 * rows, and hands them to UserModelExtensions to merge into a copy of the current cache.
 * InsertOrUpdate writes one user to the users table, then adds, re-sorts or removes that same
 * object in Persistent and broadcasts the change. Reset must run first when the next load should
 * start from nothing.
 */
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    // Contiene la última fecha de modificación de la tabla.
    // Reset global, se ejecuta cuando hay cambio de login
    // para recargar tablas persistentes o limpiarlas.
    public class UserModel
    {
        /// <summary>
        /// Watermark for incremental loads. ReadPersistent fetches only users whose lastmodified is
        /// null or at or after this value, then raises it to the newest lastmodified among the rows
        /// it fetched.
        /// </summary>
        static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// Shared cache used by every lookup here. ReadPersistent replaces the list object, so a
        /// caller still holding an earlier reference keeps the old list.
        /// </summary>
        public static List<UserDto> Persistent = new List<UserDto>();
        public static void Reset()
        {   // Equivalente a cargar por primera vez. Igualar la fecha a la mínima provoca
            // que se vuelvan a cargar todos los datos.
            DbLastModified = DateTime.MinValue;
            // Clearing matters as much as the date, because ReadPersistent seeds its working list
            // from Persistent only when the cache is non-empty. An empty cache plus MinValue
            // therefore rebuilds from the whole table instead of merging into old entries.
            Persistent.Clear();
        }
        /// <summary>
        /// Returns null when the row's UID is not in the cache.
        /// </summary>
        public static UserDto FromDataRow(DataRow dr)
        {
            return Persistent.Find(p => p.UID == dr.ToInt("UID"));
        }

        /// <summary>
        /// Builds an ExCb describing a user picker. It displays FullName, stores UID, shows ucode
        /// and FullName as drop-down columns, and sets FacilityCol to facility and FacilityId to
        /// the given facility.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility,
            string DisplayMember="", string DropDownColumns="", string DropDownColumnsHeaders="", List<UserDto> opts=null)
        {
            ExCb _cb = new ExCb
            {
                DisplayMember = "FullName",
                ValueMember = "UID",
                DropDownColumns = "ucode,FullName",
                DropDownColumnsHeaders = "Code\r\nName",
                FacilityCol = "facility",
                FacilityId = facility
            };
            // With no opts, the allowed options hold only the UID of UserDto.Select, and MakeBs
            // receives the whole cache plus a one-item list of UserDto.Select.
            if (opts == null)
            {
                _cb.Opts = new List<int> { UserDto.Select.UID.Value };
                _cb.Bs = ModelBs.MakeBs(Persistent, new List<UserDto> { UserDto.Select });
            }
            else
            {
                // Otherwise the allowed options are the UIDs of the given users, in their order.
                // Every one must have a UID, since .Value throws on null.
                List<int> _lint = new List<int>();
                foreach(UserDto _dto in opts)
                {
                    _lint.Add(_dto.UID.Value);
                }
                _cb.Opts = _lint;
                _cb.Bs = ModelBs.MakeBs(Persistent, opts);
            }
            
            // Only non-empty arguments replace the defaults. For example, MakeCbOptions(2,
            // "ucode") displays ucode but keeps the columns "ucode,FullName" and the headers Code
            // and Name, which the default string separates with CRLF.
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                _cb.DisplayMember = DisplayMember;
            }
            if (!string.IsNullOrEmpty(DropDownColumns))
            {
                _cb.DropDownColumns = DropDownColumns;
            }
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
            {
                _cb.DropDownColumnsHeaders = DropDownColumnsHeaders;
            }
            return _cb;
        }
        /// <summary>
        /// Returns the refreshed cache, or a new empty list if anything throws. Persistent itself
        /// is reassigned only after every fetched row has been merged.
        /// </summary>
        public static List<UserDto> ReadPersistent()
        {
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {   // Para find debe obtener la persistencia existente y
                    // agregarle los nuevos registros o actualizar los actualizados.
                    UserModel Model = new UserModel();
                    if (UserModel.Persistent.Count > 0)
                    {
                        Model.lDto = UserModel.Persistent.ToList();
                    }
                    // The LEFT JOIN yields one row per user per matching xgrptomenu entry, or one
                    // row with null group columns when there is no match. Using >= refetches rows
                    // stamped exactly at the watermark, so a change saved with the same timestamp
                    // as the last maximum is not missed. Rows with a null lastmodified are fetched
                    // on every call.
                    var sQuery = "SELECT u.*, g.*\r\n" +
                        "                        FROM users u\r\n" +
                        "                        LEFT JOIN xgrptomenu g ON g.x_grp = u.ugroup \r\n" +
                        "\t\t\t\t\t\tWhere (u.lastmodified Is NULL OR u.lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "') \r\n" +
                        "\t\t\t\t\t\tOrder By ucode";
                    DataTable dt = dbSQL.DtQuery(sQuery);
                    // When nothing changed, the watermark stays where it is and the cache is
                    // rebuilt from the unchanged copy.
                    if (dt.Rows.Count > 0)
                    {
                        // Mayor Fecha de Modificación de la Base de Datos
                        object dtmax = dt.Compute("MAX(lastmodified)", null);
                        // MAX skips nulls, so the result is DBNull only when every fetched row has
                        // a null lastmodified, and the watermark then moves to the local clock.
                        // For example, rows stamped 10:00 and 10:05 set it to 10:05, so the next
                        // call fetches rows from 10:05 on plus the null-stamped ones.
                        DbLastModified = (dtmax == DBNull.Value) ? DateTime.Now : (DateTime)dtmax;

                        // Collapses the joined rows to one per UID, so Init sees each user once
                        // even when the join produced several rows for that user.
                        DataTable dtViews = dt.AsEnumerable().Distinct(new DataRowComparer(new[] { "UID" })).CopyToDataTable();
                        foreach (DataRow dr in dtViews.Rows)
                        {
                            UserModelExtensions.Init(Model, dr);

                            // Buscar todos los registros del DataTable original donde el UID
                            // sea igual al original.
                            List<DataRow> lmenu = dt.AsEnumerable().Where(d => d.Field<int?>("UID") == dr.ToInt("UID")).ToList();
                            // CopyToDataTable throws on an empty sequence, hence the check before
                            // handing the user's joined rows to InitGroup as one table.
                            if (lmenu.Any())
                            {
                                DataTable dtmenu = lmenu.CopyToDataTable();
                                UserModelExtensions.InitGroup(Model, dtmenu);
                            }
                        }
                    }
                    // The cache becomes a copy of the merged list rather than sharing lDto with
                    // the throwaway model.
                    UserModel.Persistent = Model.lDto.ToList();
                    return UserModel.Persistent;
                }
            }
            catch (Exception ex)
            { return new List<UserDto>(); }
        }
        /// <summary>
        /// Builds new user objects and new menu-group objects, all marked Existing, so edits to the
        /// copies leave the cached objects untouched. Only the properties listed are copied.
        /// </summary>
        public static List<UserDto> Clone(List<UserDto> other_)
        {
            List<UserDto> cDtos = new List<UserDto>();
            foreach (UserDto uDto in other_)
            {
                UserDto cDto = new UserDto
                {
                    UID = uDto.UID,
                    UFname = uDto.UFname,
                    ULname = uDto.ULname,
                    ULogin = uDto.ULogin,
                    UPassword = uDto.UPassword,
                    UPermission = uDto.UPermission,
                    UType = uDto.UType,
                    USignPass = uDto.USignPass,
                    USignature = uDto.USignature,
                    ucode = uDto.ucode,
                    ugroup = uDto.ugroup,
                    ustartup = uDto.ustartup,
                    clientUid = uDto.clientUid,
                    lastmodified = uDto.lastmodified,
                    facility = uDto.facility,
                    FacilityName = uDto.FacilityName,
                    Status = eStatus.Existing
                };
                foreach (MenuGroupDto gDto in uDto.Menues)
                {
                    cDto.Menues.Add(new MenuGroupDto
                    {
                        x_id = gDto.x_id,
                        x_grp = gDto.x_grp,
                        x_menu = gDto.x_menu,
                        Status = eStatus.Existing
                    });
                }
                cDtos.Add(cDto);
            }
            return cDtos;
        }
        public static List<UserDto> ReadUsers()
        {   // Se utiliza en el frmConfUser
            // A super user receives the cache list itself, while any other user gets a new list
            // holding only the users whose facility equals QSEnv.Facility.
            if (IsSuperUser(QSEnv.mUID))
                return Persistent;
            else
                return Persistent.FindAll(u => u.facility == QSEnv.Facility);
        }
        public static bool UserHasAccess(UserDto dto_, int menuItem_)
        {   // AccessUser
            // Determine if item x_menu exists in menu list
            if (dto_.UPermission == "0")
                return true;

            if (dto_.Menues.Find(m => m.x_menu == menuItem_) != null)
                return true;
            return false;
        }
        /// <summary>
        /// FromId and ReadUser(int?) perform the same lookup. A null id matches a cached user whose
        /// UID is also null, because lifted == treats two nulls as equal.
        /// </summary>
        public static UserDto FromId(int? id_)
        {
            return Persistent.Find(u => u.UID == id_);
        }
        public static UserDto ReadUser(int? id_)
        {
            return Persistent.Find(u => u.UID == id_);
        }
        /// <summary>
        /// Set only by ReadUser(login, pass): empty after a success and holding a message after a
        /// failure.
        /// </summary>
        public static string ErrorLogin { get; set; } = string.Empty;
        /// <summary>
        /// Matches the login and the user's Password against the cache only, so ReadPersistent must
        /// have run first. Permission "0" skips the facility check, and every other user must
        /// belong to QSEnv.Facility. For example, a matching user with permission "1" and facility
        /// 2 while QSEnv.Facility is 3 gets null and the facility message.
        /// </summary>
        public static UserDto ReadUser(string login_, string pass_)
        {
            // Cleared first so that a message from an earlier failed attempt does not survive a
            // success.
            ErrorLogin = string.Empty;
            UserDto dto = Persistent.Find(u =>
                u.ULogin == login_ &&
                u.Password == pass_);
            if (dto == null)
            {   
                ErrorLogin = "Invalid User ID or Password";
                return null;
            }
            if(dto.UPermission == "0")
            {
                return dto;
            }
            if(dto.facility == QSEnv.Facility)
            {
                return dto;
            }
            ErrorLogin = "User is not valid for this Facility";
            return null;
        }
        public static UserDto ReadUser(string code_)
        {
            return Persistent.Find(u => u.ucode == code_);
        }
        /// <summary>
        /// ReadUserName and ReadUserCode return an empty string, never null, when the id is not
        /// cached or the field is null.
        /// </summary>
        public static string ReadUserName(int? id_)
        {
            return ReadUser(id_)?.FullName ?? string.Empty;
        }
        public static string ReadUserCode(int? id_)
        {
            return ReadUser(id_)?.ucode ?? string.Empty;
        }
        /// <summary>
        /// Permission "0" or "1" counts, so every super user is also an administrator. An id that
        /// is not cached gives false.
        /// </summary>
        public static bool IsAdministrator(int? id_)
        {
            UserDto dto = Persistent.Find(u => (u.UPermission == "0" || u.UPermission == "1") && u.UID == id_);
            if (dto == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only permission "0" qualifies, the same level that bypasses the menu and facility checks
        /// in this class.
        /// </summary>
        public static bool IsSuperUser(int? id_)
        {
            UserDto dto = Persistent.Find(u => u.UPermission == "0" && u.UID == id_);
            if (dto == null)
            {
                return false;
            }
            return true;
        }
        public UserDto Dto { get; set; }
        /// <summary>
        /// Working list that ReadPersistent seeds from the cache and that UserModelExtensions fills
        /// from the fetched rows.
        /// </summary>
        public List<UserDto> lDto { get; set; } = new List<UserDto>();
        /// <summary>
        /// Returns the UID after an insert or update and 0 after a delete. It returns -1 when the
        /// write fails, when the status is not New, Dirty or Delete, or when anything throws. The
        /// cache is changed only after the database write reports success.
        /// </summary>
        public static int InsertOrUpdate(UserDto dto_)
        {
            int ret;
            try
            {
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // The timestamp is set before the query is built, so the stored row
                            // and the cached object carry the same lastmodified.
                            dto_.lastmodified = DateTime.Now;
                            dto_.UID = dbSQL.Insert(setUsersQuery(dto_, dbSQL, "Insert Into users ", true));
                            // On this path dto_.UID keeps the negative result and Status stays
                            // New.
                            if (dto_.UID < 0)
                                return -1;
                            dto_.Status = eStatus.Existing;
                            AddPersistent(dto_);
                            ret = dto_.UID.Value;
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            if (!dbSQL.Update(setUsersQuery(dto_, dbSQL, "Update users ", false)))
                                return -1;
                            // Removes and re-adds the same object, so the cache is sorted by ucode
                            // again after the edit and listeners are notified.
                            UpdatePersistent(dto_);
                            ret = dto_.UID.Value;
                            break;
                        case eStatus.Delete:
                            // Only the users row is deleted, and the cached object is removed only
                            // after Delete reports success.
                            if (!dbSQL.Delete($"Delete From users Where UID = {dto_.UID}"))
                                return -1;
                            DeletePersistent(dto_);
                            ret = 0;
                            break;
                        default:
                            ret = -1;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // This also covers a throw from the cache update after a write that already
                // succeeded, so -1 does not always mean the database is unchanged.
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Appends a SET entry for each of the fourteen columns to the given INSERT or UPDATE
        /// prefix. Each value is passed through dbSQL.SetAndAdd, and the text it returns follows
        /// the column name. For example, setUsersQuery(dto, db, "Update users ", false) yields
        /// "Update users  Set UFname = …,facility = … Where UID = …".
        /// </summary>
        private static string setUsersQuery(UserDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += $" Set UFname = {dbSQL.SetAndAdd("@UFname", Dto.UFname)}";
            sQuery += $" ,ULname =  {dbSQL.SetAndAdd("@ULname", Dto.ULname)}";
            sQuery += $" ,ULogin =  {dbSQL.SetAndAdd("@ULogin", Dto.ULogin)}";
            // The UPassword column is written from Dto.Password after Crypto.EncryptStringAES, not
            // from Dto.UPassword.
            sQuery += $" ,UPassword =  {dbSQL.SetAndAdd("@UPassword", Crypto.EncryptStringAES(Dto.Password, "<AES-KEY-PLACEHOLDER>"))}";
            sQuery += $" ,UPermission =  {dbSQL.SetAndAdd("@UPermission", Dto.UPermission)}";
            sQuery += $" ,UType =  {dbSQL.SetAndAdd("@UType", Dto.UType)}";
            sQuery += $" ,USignPass =  {dbSQL.SetAndAdd("@USignPass", Dto.USignPass)}";
            sQuery += $" ,USignature =  {dbSQL.SetAndAdd("@USignature", Dto.USignature)}";
            sQuery += $" ,ucode =  {dbSQL.SetAndAdd("@UCode", Dto.ucode)}";
            sQuery += $" ,ugroup =  {dbSQL.SetAndAdd("@UGroup", Dto.ugroup)}";
            sQuery += $" ,ustartup =  {dbSQL.SetAndAdd("@UStartup", Dto.ustartup)}";
            sQuery += $" ,clientUid =  {dbSQL.SetAndAdd("@ClientUid", Dto.clientUid)}";
            sQuery += $" ,lastmodified =  {dbSQL.SetAndAdd("@DTlastmodified", Dto.lastmodified)}";
            sQuery += $" ,facility =  {dbSQL.SetAndAdd("@Facility", Dto.facility)}";
            if (!fNew)
            {   // No le agregamos el 'Where' solo lo recibe cuando si va, el insert/update
                sQuery += $" Where UID = {dbSQL.SetAndAdd("@IDX", Dto.UID)}";
            }
            return sQuery;
        }
        /// <summary>
        /// Re-sorts by ucode after each addition, so every cached user needs a non-null ucode for
        /// CompareTo to be called on. The change is then announced through PersistentBroadcast with
        /// kvPersistent.Users.
        /// </summary>
        private static void AddPersistent(UserDto dto_)
        {
            Persistent.Add(dto_);
            Persistent.Sort((x, y) => x.ucode.CompareTo(y.ucode));
            PersistentBroadcast.Broadcast(kvPersistent.Users);
        }
        private static void DeletePersistent(UserDto dto_)
        {
            // Removal uses the list's equality test. If the object is not found, nothing is
            // removed but the broadcast still goes out.
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.Users);
        }
        private static void UpdatePersistent(UserDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
