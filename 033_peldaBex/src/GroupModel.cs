/*
 * Keeps a process-wide cache of user groups and their menu rights in GroupModel.Persistent, loaded
 * incrementally from the groups, xgrptomenu and mainmenu tables. ReadPersistent starts from a copy
 * of the cache and reads only the groups changed since the last watermark. It rebuilds each one as
 * a GroupDto with its GroupToMenuDto rows through the GroupModelExtensions.Init row overload, then
 * swaps the result in. InsertOrUpdate writes a group and then its menu rights according to each
 * object's eStatus, and updates the cache with a GROUP broadcast. Lookups and combo box options
 * read only the cache, so ReadPersistent has to run before they can see anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using static QSEnv;
using xEngine.Framework;
using xLogger = peldaBex.xLogger;

namespace peldaBex
{
    /// <summary>
    /// Carries one group row plus its menu rights; Status tells InsertOrUpdate whether to insert,
    /// update or skip it.
    /// </summary>
    public class GroupDto
    {
        #region Special Folder Group(s)
        /// <summary>
        /// Shared placeholder groups whose ids are eBsAdditions values rather than database ids;
        /// MakeCbOptions passes Select as the extra combo entry when no other options are given.
        /// They are static and mutable, so a change to one is seen by every user of it.
        /// </summary>
        public static GroupDto Select = new GroupDto
        {
            grp_id = (int)xWidgets.eBsAdditions.Select,
            grp_name = xWidgets.ModelBs.FromType( xWidgets.eBsAdditions.Select ),

        };
        public static GroupDto New = new GroupDto
        {
            grp_id = (int)xWidgets.eBsAdditions.New,
            grp_name = xWidgets.ModelBs.FromType( xWidgets.eBsAdditions.New ),
        };
        public static GroupDto Default = new GroupDto
        {
            grp_id = (int)xWidgets.eBsAdditions.Default,
            grp_name = xWidgets.ModelBs.FromType( xWidgets.eBsAdditions.Default ),
        };
        public static GroupDto None = new GroupDto
        {
            grp_id = (int)xWidgets.eBsAdditions.None,
            grp_name = xWidgets.ModelBs.FromType( xWidgets.eBsAdditions.None ),
        };
        #endregion

        #region Properties
        public string grp_name { get; set; } = string.Empty;
        public int? grp_id { get; set; }
        public int? grp_permissions { get; set; }
        public eStatus Status { get; set; }
        /// <summary>
        /// Stays at DateTime.MaxValue until it is read from a row, or set to DateTime.Now by
        /// InsertOrUpdate for a New or Dirty group.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.MaxValue;
        #endregion

        #region Contructors
        public GroupDto()
        {
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Filled by ReadPersistent from the joined rows; InsertOrUpdate writes each entry
        /// according to its own Status and stamps x_grp with the group id before inserting.
        /// </summary>
        public List<GroupToMenuDto> GroupToMenu = new List<GroupToMenuDto>( );
        #endregion
    }


    /// <summary>
    /// One group-to-menu link from xgrptomenu; MenuName comes from mainmenu.m_text and is only
    /// read, since SetQuery writes just x_grp and x_menu.
    /// </summary>
    public class GroupToMenuDto
    {
        #region Properties
        public int? x_id { get; set; }
        public int? x_grp { get; set; }
        public int? x_menu { get; set; }
        public eStatus Status { get; set; }

        public string MenuName { get; set; } = string.Empty;
        #endregion

        #region Contructors
        public GroupToMenuDto()
        {
        }
        #endregion
    }


    public static class GroupModelExtensions
    {
        /// <summary>
        /// Appends one Existing GroupDto per row to lDto without checking for groups already in it;
        /// menu rights are not read here.
        /// </summary>
        public static void Init(this GroupModel model, DataTable dt_ )
        {
            foreach( DataRow dr in dt_.Rows)
                model.lDto.Add( new GroupDto
                {
                    grp_id = dr.ToInt( "grp_id" ),
                    grp_name = dr.ToDbString( "grp_name" ),
                    grp_permissions = dr.ToInt( "grp_permissions" ),
                    lastmodified = dr.ToDbDateTime( "lastmodified" ),
                    Status = eStatus.Existing,
                } );

        }

        /// <summary>
        /// Replaces model.Dto rather than adding to lDto, so ReadPersistent must store each Dto
        /// before the next call overwrites it.
        /// </summary>
        public static void Init(this GroupModel model, DataRow dr)
        {
            model.Dto = new GroupDto
            {
                grp_id = dr.ToInt("grp_id"),
                grp_name = dr.ToDbString("grp_name"),
                grp_permissions = dr.ToInt("grp_permissions"),
                lastmodified = dr.ToDbDateTime( "lastmodified" ),
                Status = eStatus.Existing,
            };

        }


    }


    /// <summary>
    /// Instance members are a scratch holder used while reading; all cached state lives in the
    /// static members.
    /// </summary>
    public class GroupModel
    {
        /// <summary>
        /// Clears the cache and the watermark together, so the next ReadPersistent reloads every
        /// group from the database.
        /// </summary>
        public static void Reset()
        {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        #region Properties
        public GroupDto Dto { get; set; }
        public List<GroupDto> lDto { get; set; } = new List<GroupDto>( );

        #endregion

        #region Persistent
        /// <summary>
        /// Watermark for incremental reads: the largest lastmodified seen by the last
        /// ReadPersistent that returned rows.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;
        public static List<GroupDto> Persistent = new List<GroupDto>( );
        /// <summary>
        /// Outcome of the latest ReadPersistent or InsertOrUpdate; each call replaces it with a
        /// fresh DataBaseStatus and marks it Error only when an exception is caught.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        
        public static List<GroupDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();

                using (var dbSql = new MySqlClientProxy())
                {
                    var model_ = new GroupModel();

                    // Starting from a copy means groups not returned by the incremental query keep
                    // their cached entries.
                    if (Persistent.Count > 0)
                        model_.lDto = Persistent.ToList();

                    // The >= comparison rereads rows stamped exactly at the watermark: if the
                    // newest row held time T, the next call asks for lastmodified >= T and reloads
                    // that row, which then replaces its cached copy. Groups with a NULL
                    // lastmodified are read on every call.
                    var qry = "SELECT mm.m_text, g.*, xg.*\r\n" +
                              "FROM groups g\r\n" +
                              "LEFT JOIN xgrptomenu xg ON xg.x_grp = g.grp_id\r\n" +
                              "LEFT JOIN mainmenu mm ON mm.m_ID = xg.x_menu\r\n" + 
                              "WHERE g.lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "' OR g.lastmodified IS NULL\r\n" +
                              "ORDER BY g.grp_name";

                    var dt_ = dbSql.DtQuery( qry );

                    if (0 < dt_.Rows.Count)
                    {
                        var maxDate = dt_.Compute("MAX(lastmodified)", null);
                        // When every returned lastmodified is NULL, MAX yields DBNull and the
                        // watermark moves to the current local time instead.
                        DbLastModified = maxDate == DBNull.Value ? DateTime.Now : (DateTime)maxDate;
                        // The join yields one row per menu right, so rows are collapsed to one per
                        // grp_name before groups are built; a group with two menu rights arrives
                        // as two rows and becomes one.
                        var distinceDt = dt_.AsEnumerable().Distinct(new DataRowComparer("grp_name")).CopyToDataTable();
                        
                        foreach ( DataRow dr in distinceDt.Rows ) 
                        {
                            model_.Init( dr );

                            // Get GroupToMenu Info
                            var dtGroupToMenu = dt_.AsEnumerable().Where( g => g.Field<string>( "grp_name" ) == model_.Dto.grp_name ).ToList();

                            // Each distinct row came from dt_, so this always finds at least that
                            // row; a group with no menu rights still contributes its single LEFT
                            // JOIN row whose xgrptomenu columns are NULL, and that row is
                            // converted like any other.
                            if ( dtGroupToMenu.Any() )
                            {
                                var dt = dtGroupToMenu.CopyToDataTable();

                                foreach ( DataRow drr in dt.Rows )
                                    model_.Dto.GroupToMenu.Add( new GroupToMenuDto
                                    {
                                        x_id = drr.ToInt( "x_id" ),
                                        x_grp = drr.ToInt( "x_grp" ),
                                        x_menu = drr.ToInt( "x_menu" ),
                                        MenuName = drr.ToDbString( "m_text" ),
                                        Status = eStatus.Existing
                                    } );
                                
                            }
                            
                            
                            // An updated group replaces its older cached copy.
                            var grpId_ = model_.Dto.grp_id;
                            // Matching on grp_id drops the cached copy of a reread group, so each
                            // group appears once, and the fresh object goes to the end of the
                            // list.
                            model_.lDto.RemoveAll( g => g.grp_id == grpId_ );
                            model_.lDto.Add( model_.Dto );
                        }
                    }

                    // The cache is replaced only after the whole read succeeds; on an exception
                    // the old cache stays and an empty list is returned.
                    Persistent = model_.lDto.ToList();

                    return (Persistent);
                }
            }
            catch (Exception ex)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "GroupModel-Persistent", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "GroupModel-Persistent, " + ex.Message;
                return new List<GroupDto>();
            }
        }

        /// <summary>
        /// Looks up the cached group whose grp_id matches the row's; returns null when none does.
        /// </summary>
        public static GroupDto FromDataRow(DataRow dr)
        {
            return Persistent.Find(delegate (GroupDto p) { return p.grp_id == dr.ToInt("grp_id"); });
        }

        /// <summary>
        /// Builds combo box settings bound to grp_name and grp_id; each of the three string
        /// arguments overrides its default only when non-empty. For groups FacilityCol stays empty
        /// and FacilityId null.
        /// </summary>
        public static xWidgets.ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<GroupDto> opts = null)
        {
            var excb_ = new xWidgets.ExCb
            {
                DisplayMember = "grp_name",
                ValueMember = "grp_id",
                DropDownColumns = "grp_name",
                DropDownColumnsHeaders = "Group Name",
                FacilityCol = string.Empty,
                FacilityId = null,
            };

            if (opts == null)
            {
                excb_.Opts = new List<int> { (int)GroupDto.Select.grp_id };
                excb_.Bs = xWidgets.ModelBs.MakeBs( Persistent, new List<GroupDto> { GroupDto.Select } );
            }
            else
            {
                // Opts holds the ids of the extra entries; each opts item needs a grp_id, since
                // casting a null int? to int throws.
                var ints = new List<int>();
                foreach (var dto in opts)
                    ints.Add((int)dto.grp_id);

                excb_.Opts = ints;
                excb_.Bs = xWidgets.ModelBs.MakeBs( Persistent, opts );
            }

            if ( !string.IsNullOrEmpty( DisplayMember ) )
                excb_.DisplayMember = DisplayMember;

            if ( !string.IsNullOrEmpty( DropDownColumns ) )
                excb_.DropDownColumns = DropDownColumns;

            if ( !string.IsNullOrEmpty( DropDownColumnsHeaders ) )
                excb_.DropDownColumnsHeaders = DropDownColumnsHeaders;

            return ( excb_ );
        }

        #endregion

        #region Static Members
        /// <summary>
        /// Exact, case-sensitive name match against the cache; returns the first match or null.
        /// </summary>
        public static GroupDto FromName(string name_)
        {
            return Persistent.Find(delegate (GroupDto p) { return p.grp_name == name_; });
        }

        /// <summary>
        /// Same match as FromName, reduced to whether any cached group has that name.
        /// </summary>
        public static bool Exists(string name_)
        {
            if (Persistent.Find(delegate (GroupDto p) { return p.grp_name == name_; } ) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Writes the group and its menu rights; errors are logged and recorded in Status, so
        /// callers can tell whether the save succeeded.
        /// </summary>
        public static void InsertOrUpdate(GroupDto dto_)
        {
            try
            {
                // A fresh status per call, so a failure from an earlier call is not reported
                // again.
                Status = new DataBaseStatus();
                using (var dbSql = new MySqlClientProxy())
                {
                    // Parameters added through SetAndAdd are cleared before each statement because
                    // names such as @IDX recur across statements.
                    dbSql.ClearParameters();
                    switch ( dto_.Status )
                    {
                        case eStatus.New:
                            dto_.lastmodified = DateTime.Now;
                            // Insert returns the new row id; a negative value is treated as
                            // failure and the catch block records it.
                            dto_.grp_id = dbSql.Insert( SetQuery( dto_, dbSql, "Insert Into groups ") );
                            if ( dto_.grp_id < 0 )
                                throw new Exception( "Failed to insert Group " + dto_.grp_name );

                            dto_.Status = eStatus.Existing;
                            foreach (var groupToMenu in dto_.GroupToMenu)
                            {
                                dbSql.ClearParameters();
                                // Each right is stamped with the group id just assigned, so the
                                // links point at the new row.
                                groupToMenu.x_grp = dto_.grp_id;
                                groupToMenu.x_id = dbSql.Insert( SetQuery( groupToMenu, dbSql, "Insert Into xgrptomenu") );
                                if ( groupToMenu.x_id < 0 )
                                    throw new Exception( "Failed to insert Cross Reference " + dto_.grp_name );

                                groupToMenu.Status = eStatus.Existing;
                            }
                           
                            AddPersistent( dto_ );
                            break;
                        case eStatus.Dirty:
                            dto_.lastmodified = DateTime.Now;
                            if (!dbSql.Update( SetQuery( dto_, dbSql, "Update groups ", false )))
                                throw new Exception( "Failed to Update Group " + dto_.grp_name );

                            dto_.Status = eStatus.Existing;
                            foreach ( var groupToMenu in dto_.GroupToMenu )
                            {
                                dbSql.ClearParameters();
                                switch ( groupToMenu.Status )
                                {
                                    case eStatus.New:
                                        groupToMenu.x_grp = dto_.grp_id;
                                        groupToMenu.x_id = dbSql.Insert( SetQuery( groupToMenu, dbSql, "Insert Into xgrptomenu") );
                                        if ( groupToMenu.x_id < 0 )
                                            throw new Exception( "Failed to insert Cross Reference " + dto_.grp_name );

                                        groupToMenu.Status = eStatus.Existing;
                                        break;
                                    case eStatus.Dirty:
                                        if (!dbSql.Update( SetQuery(groupToMenu, dbSql, "Update xgrptomenu", false )))
                                            throw new Exception( "Failed to Update Cross Reference " + dto_.grp_name );

                                        groupToMenu.Status = eStatus.Existing;
                                        break;
                                    case eStatus.Delete:
                                        // The right is removed by x_id alone.
                                        if (!dbSql.Delete("Delete From xgrptomenu Where x_id = " + 
                                                          dbSql.SetAndAdd( "@IDX", groupToMenu.x_id, dbSql )))
                                            throw new Exception( "Failed to Delete Cross Reference item for " + dto_.grp_name );
                                        
                                        break;
                                }
                            }

                            // Moves the group to the end of the cache and broadcasts the change.
                            UpdatePersistent(dto_);
                            break;
                        // A group marked Delete causes no statement and leaves the cache
                        // untouched.
                        case eStatus.Delete:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any thrown failure stops the remaining statements and is only logged and
                // recorded in Status; nothing is rethrown to the caller.
                xLog.logEvnt(xLogger.ErrorType.Database, "GroupModel-InsertOrUpdate", ex.Message);

                Status.Status = eDbStatus.Error;
                Status.Message = "GroupModel-InsertOrUpdate, " + ex.Message;
            }
        }

        /// <summary>
        /// Builds the SET form shared by INSERT and UPDATE; with fNew false a Where on grp_id is
        /// appended, so an update reads Update groups set grp_name = …, grp_permissions = …,
        /// lastmodified = … Where grp_id = …, with each … being what SetAndAdd returns for that
        /// value.
        /// </summary>
        private static string SetQuery(GroupDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery += " set grp_name = " + dbSQL.SetAndAdd("@Name", Dto.grp_name, dbSQL);
            sQuery += ", grp_permissions = " + dbSQL.SetAndAdd("@Permission", Dto.grp_permissions, dbSQL);
            sQuery += ", lastmodified = " + dbSQL.SetAndAdd("@LastModified", Dto.lastmodified, dbSQL);
            
            if (!fNew)
                sQuery += " Where grp_id = " + dbSQL.SetAndAdd("@IDX", Dto.grp_id, dbSQL);

            return (sQuery);
        }

        /// <summary>
        /// Same pattern for xgrptomenu: only x_grp and x_menu are written, keyed by x_id on update.
        /// </summary>
        private static string SetQuery(GroupToMenuDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery += " set x_grp = " + dbSQL.SetAndAdd("@Group", Dto.x_grp, dbSQL);
            sQuery += ", x_menu = " + dbSQL.SetAndAdd("@Menu", Dto.x_menu, dbSQL );

            if ( !fNew )
                sQuery += " Where x_id = " + dbSQL.SetAndAdd("@IDX", Dto.x_id, dbSQL );

            return ( sQuery );
        }

        #endregion

        #region Broadcast
        /// <summary>
        /// Each cache change broadcasts kvPersistent.GROUP so listeners can refresh.
        /// </summary>
        private static void AddPersistent(GroupDto dto_)
        {
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast( kvPersistent.GROUP );
        }

        private static void DeletePersistent(GroupDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast( kvPersistent.GROUP );
        }

        /// <summary>
        /// Remove matches this same instance, since GroupDto keeps reference equality; the entry is
        /// then re-added at the end with a single broadcast.
        /// </summary>
        private static void UpdatePersistent(GroupDto dto_)
        {
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
        #endregion
    }
}
