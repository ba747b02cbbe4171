/*
 * Keeps a process-wide, in-memory cache of portal clients and their child records (compendium
 * tests, physicians, users, required-field defaults and ICD codes), reads them from MySQL tables
 * and writes changes back. ReadPersistent refreshes incrementally: it fetches client rows changed
 * since a stored high-water mark, loads each child table in full, groups the rows by client uid in
 * memory and replaces each refreshed client's cache entry. InsertOrUpdatePortalClient saves the
 * client row, optionally walks every child list and inserts, updates or deletes each item by its
 * status flag, then updates the cache and broadcasts. The shared Status object is reset at the
 * start of each database call and carries any error afterwards, because exceptions are logged
 * rather than thrown. FromGuid, FromDataRow and MakeCbOptions read only Persistent, so they see
 * just what an earlier read or save has put there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class PortalClientModel
    {
        /// <summary>
        /// High-water mark for the incremental read. It starts at DateTime.MinValue, so the first
        /// call fetches every client, and then moves to the largest lastmodified value seen. The
        /// query uses &gt;=, so rows stamped exactly at the mark are read again on the next call
        /// and replace their cached entries.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;
        /// <summary>
        /// Outcome of the latest database call. It is replaced with a fresh object when
        /// ReadPersistent or InsertOrUpdatePortalClient starts and is set to Error with a message
        /// when either one catches an exception, so callers must check it afterwards.
        /// </summary>
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// Shared cache that every lookup in this class searches. ReadPersistent keeps one entry
        /// per ClientUid by removing before adding. AddPersistent appends without that check.
        /// </summary>
        public static List<PortalClientDto> Persistent = new List<PortalClientDto>();
        public static DataTable PortalDefaultBaseDt = new DataTable();

        /// <summary>
        /// On success returns the shared Persistent list itself, not a copy. On an exception
        /// returns a new empty list, but any clients already replaced before the failure stay
        /// replaced in Persistent.
        /// </summary>
        public static List<PortalClientDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();

                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                    {
                        // Clients with a null lastmodified match on every call, so they are
                        // reloaded on each refresh whatever the mark is.
                        string sQuery = @"
Select * From xportalclient
Where lastmodified Is Null Or lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + @"'
order by Name";

                        var dtClients = dbSQL.DtQuery(sQuery);
                        // When no client has changed, the cache is returned as it is and no child
                        // table is read. A child-row edit made in the database without touching
                        // the client's lastmodified is therefore not picked up.
                        if (!dtClients.HasRows())
                        {
                            return Persistent;
                        }

                        // MAX over the returned rows gives DBNull when every returned row has a
                        // null lastmodified. The mark then falls back to the local clock, and the
                        // next read still catches those rows through the Is Null branch.
                        var oPersistentObject = dtClients.Compute("MAX(lastModified)", null);
                        DbLastModified = oPersistentObject == DBNull.Value
                                             ? DateTime.Now
                                             : (DateTime) oPersistentObject;

                        // Child tables are read whole, without a client filter, and are matched to
                        // clients in memory below. They are loaded only once per refresh, on the
                        // same connection.
                        var dtProcedures     = dbSQL.DtQuery("Select * from xportalclientcompendium");
                        var dtPhysicians     = dbSQL.DtQuery("Select * from xportalphysicians");

                        var fDel     = dbSQL.Delete("Select * From xportalrequired");
                        var dtUsers  = dbSQL.DtQuery("Select * from xportalusers");

                        var dtDef = dbSQL.DtQuery("Select * From xportalrequired");
                        var dtIcd = dbSQL.DtQuery("Select * from xportalicd");
                        var dtRd = dbSQL.DtQuery("Select * from xportalrequireddefault");
                        foreach (DataRow dataRow in dtRd.Rows)
                        {
                            var dbo = new PortalDefaultsBaseDto()
                            {
                                idx = dataRow.ToInt("idx", true).Value,
                                clientUid = dataRow.ToDbString("clientUid"),
                                screen = dataRow.ToDbString("screen"),
                                field_description = dataRow.ToDbString("field_description"),
                                field_default     = dataRow.ToDbString("field_default"),
                                field_tag = dataRow.ToDbString("field_tag"),
                                field_required = dataRow.ToBool("field_required"),
                                Status = eStatus.Existing
                            };
                        }

                        // Anonymous types compare by their property values, so Distinct collapses
                        // repeated uids into one entry. Client rows with a null ClientUid are
                        // dropped and never cached.
                        var distinctList = dtClients.AsEnumerable()
                            .Where(p => p.Field<string>("ClientUid") != null)
                            .Select(p => new {cuid = p.Field<string>("ClientUid")})
                            .AsEnumerable().Distinct().ToList();

                        foreach (var itm in distinctList)
                        {
                            #region core client data
                            // The filter always finds at least one row, because cuid came from
                            // dtClients, so CopyToDataTable does not throw on an empty sequence.
                            // If several rows share a uid, only the first one in Name order is
                            // used.
                            var dtC   = dtClients.AsEnumerable()
                                .Where(d => d.Field<string>("ClientUid") == itm.cuid)
                                .CopyToDataTable();
                                var pdr = dtC.Rows[0];
                                // Physician and Attributes are read with .Value. If ToInt yields
                                // null for either one, .Value throws and the catch ends the whole
                                // refresh. The host is matched by device guid against ClientUid
                                // and stays null when HostModel.Persistent has no match, so hosts
                                // have to be loaded before this runs for the link to be made.
                                var me = new PortalClientDto()
                                {
                                    idx = pdr.ToInt("idx", true),
                                    ClientId = pdr.ToDbString("ClientId"),
                                    ClientUid = pdr.ToDbString("ClientUid"),
                                    Name = pdr.ToDbString("Name"),
                                    Addr1 = pdr.ToDbString("Addr1"),
                                    Addr2 = pdr.ToDbString("Addr2"),
                                    City = pdr.ToDbString("City"),
                                    State = pdr.ToDbString("State"),
                                    Zip = pdr.ToDbString("Zip"),
                                    InstDT = pdr.DbToDateTime("InstDt"),
                                    License = pdr.ToDbString("License"),
                                    LicenseExp = pdr.DbToDateTime("LicenseExp"),
                                    Physician = pdr.ToInt("Physician", true).Value,
                                    Attributes = pdr.ToInt("Attributes", true).Value,
                                    lastmodified = pdr.ToDbDateTime("lastmodified"),
                                    host = HostModel.Persistent.Find(h => h.device.dev_guid == pdr.ToDbString("ClientUid")),
                                    Status = eStatus.Existing
                                };
                                #endregion

                            #region compendium
                            // Each child table is filtered again for every client, so the work
                            // grows with the number of refreshed clients times the number of child
                            // rows. Rows whose clientUid matches no refreshed client are ignored.
                            if (dtProcedures.HasRows())
                            {
                                var dtCo = dtProcedures.AsEnumerable()
                                    .Where(d => d.Field<string>("clientUid") == itm.cuid)
                                    .ToList();
                                foreach (DataRow dataRow in dtCo)
                                {
                                    var dbo = new PortalCompendiumDto
                                    {
                                        idx = dataRow.ToInt("idx", true).Value,
                                        clientUid = dataRow.ToDbString("clientUid"),
                                        testid    = dataRow.ToInt("testid", true).Value,
                                        order     = dataRow.ToInt("order", true).Value,
                                        Status = eStatus.Existing
                                    };
                                    me.Compendium.Add(dbo);
                                }
                            }
                            #endregion

                            #region Physicians

                            // Same per-client grouping as the compendium block, keyed on the
                            // ClientUid column.
                            if (dtPhysicians.Rows.Count > 0)
                            {
                                var dtP = dtPhysicians.AsEnumerable().Where(d => d.Field<string>("ClientUid") == itm.cuid)
                                                   .ToList();
                                foreach (DataRow dataRow in dtP)
                                {
                                    var dbo = new PortalPhysiciansDto
                                    {
                                        idx = dataRow.ToInt("idx", true).Value,
                                        PhysicianId     = dataRow.ToInt("PhysicianId", true).Value,
                                        ClientUid       = dataRow.ToDbString("ClientUid"),
                                        PhysicianCode   = dataRow.ToDbString("PhysicianCode"),
                                        PhysicianNPI    = dataRow.ToDbString("PhysicianNPI"),
                                        PhysicianFirstName    = dataRow.ToDbString("PhysicianFirstName"),
                                        PhysicianLastName    = dataRow.ToDbString("PhysicianLastName"),
                                        PhysicianMiddle = dataRow.ToDbString("PhysicianMiddle"),
                                        Status = eStatus.Existing
                                    };
                                    me.Physicians.Add(dbo);
                                }
                            }
                            #endregion

                            #region users

                            // Users are grouped the same way. Each user's stored userPassword
                            // column is copied into the DTO as it is.
                            if (dtUsers.HasRows())
                            {
                                var dtU = dtUsers.AsEnumerable().Where(d => d.Field<string>("ClientUid") == itm.cuid)
                                                 .ToList();
                                foreach (DataRow dataRow in dtU)
                                {
                                    var dbo = new PortalUserInfoDto
                                    {
                                        idx = dataRow.ToInt("idx", true).Value,
                                        Uid = dataRow.ToInt("Uid", true).Value,
                                        ClientUid = dataRow.ToDbString("ClientUid"),
                                        userCode = dataRow.ToDbString("userCode"),
                                        userFname = dataRow.ToDbString("userFname"),
                                        userLname = dataRow.ToDbString("userLname"),
                                        userLogin = dataRow.ToDbString("userLogin"),
                                        userPassword = dataRow.ToDbString("userPassword"),
                                        Status = eStatus.Existing
                                    };
                                    me.Users.Add(dbo);
                                }
                            }
                            #endregion

                            #region portal defaults
                            // When the table has no rows at all, DefaultsDt is not assigned and
                            // keeps whatever value the new PortalClientDto starts with.
                            if (dtDef.HasRows())
                            {
                                #region datatable

                                //alias pdt indexof PersistentDataTable
                                var pdtRows = dtDef.AsEnumerable().Where(d => d.Field<string>("ClientUid") == itm.cuid).ToList();
                                // CopyToDataTable throws on an empty sequence, so a client with no
                                // rows gets an empty Clone that has the same columns.
                                var pdt = pdtRows.Count > 0 ? pdtRows.CopyToDataTable() : dtDef.Clone();
                                me.DefaultsDt = pdt.Copy(); //fix for resetting clients constant dependency
                                #endregion

                                #region Defaults
                                // Builds the typed Defaults list from the same rows that went into
                                // DefaultsDt, so the two start out matching.
                                foreach (DataRow dataRow in pdt.Rows)
                                {
                                    var dbo = new PortalDefaultsDto
                                    {
                                        idx = dataRow.ToInt("idx", true).Value,
                                        clientUid = dataRow.ToDbString("clientUid"),
                                        screen = dataRow.ToDbString("screen"),
                                        field_description = dataRow.ToDbString("field_description"),
                                        field_default     = dataRow.ToDbString("field_default"),
                                        field_tag = dataRow.ToDbString("field_tag"),
                                        field_required = dataRow.ToBool("field_required"),
                                        Status = eStatus.Existing
                                    };
                                    me.Defaults.Add(dbo);
                                }

                                #endregion
                            }
                            #endregion

                            #region ICD

                            // ICD rows are matched on ClientUid like the other child tables and
                            // added to Icds.
                            if (dtIcd.HasRows())
                            {
                                var dtI = dtIcd.AsEnumerable().Where(d => d.Field<string>("ClientUid") == itm.cuid)
                                               .ToList();
                                foreach (DataRow dataRow in dtI)
                                {
                                    var dbo = new PortalICDDto
                                    {
                                        idx = dataRow.ToInt("idx", true).Value,
                                        ClientUID = dataRow.ToDbString("ClientUID"),
                                        code = dataRow.ToDbString("code"),
                                        description = dataRow.ToDbString("description"),
                                        Status = eStatus.Existing
                                    };
                                    me.Icds.Add(dbo);
                                }
                            }

                            #endregion
                            
                            // The freshly built object replaces any cached one with the same uid
                            // and is appended at the end. References that callers still hold to
                            // the old object no longer reflect the cache, and after several
                            // refreshes the list order is refresh order rather than Name order.
                            Persistent.RemoveAll(p => p.ClientUid == me.ClientUid);
                            Persistent.Add(me);
                        }

                        return Persistent;
                    }
            }
            catch (Exception ex)
            {
                // Errors are logged and recorded in Status instead of being rethrown.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PortalClientModel-Persistent", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "PortalClientModel-Persistent, " + ex.Message;
                return new List<PortalClientDto>();
            }
        }

        /// <summary>
        /// Matches on the row's idx column and returns the first cached client with that idx, or
        /// null when none matches.
        /// </summary>
        public static PortalClientDto FromDataRow(DataRow dr)
        {
            return Persistent.Find(p => p.idx == dr.ToInt("idx", true));
        }

        /// <summary>
        /// Builds a combo box that shows Name and uses idx as its value. Each string argument
        /// replaces its default only when it is non-empty, so passing "" keeps the default.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "",
                                   string DropDownColumnsHeaders = "",
                                   List<PortalClientDto> opts = null)
        {
            var oCbo = new ExCb
                       {
                           DisplayMember = "Name",
                           ValueMember = "idx",
                           DropDownColumns = "Name,Addr1,City,State",
                           DropDownColumnsHeaders = "Name\r\nAddress\r\nCity\r\nState",
                           FacilityCol = "facility",
                           FacilityId = facility
                       };
            //if part of a combo group set opts, so they can share a single bs and update other cbos in that group
            if (opts == null)
            {
                // Without a group, Opts holds only the idx of PortalClientDto.Select, and that
                // entry is also the extra option passed to MakeBs. Select.idx must have a value or
                // .Value throws.
                oCbo.Opts = new List<int> { PortalClientDto.Select.idx.Value};
                oCbo.Bs = ModelBs.MakeBs(Persistent, new List<PortalClientDto> { PortalClientDto.Select });
            }
            else
            {
                // Each option's idx must be non-null, because .Value throws otherwise. The
                // resulting list keeps the order of opts.
                var lst = new List<int>();
                foreach (var t in opts)
                {
                    lst.Add(t.idx.Value);
                }
                oCbo.Opts = lst;
                oCbo.Bs = ModelBs.MakeBs(Persistent, opts);
            }

            if (!string.IsNullOrEmpty(DisplayMember))
                oCbo.DisplayMember = DisplayMember;

            if (!string.IsNullOrEmpty(DropDownColumns))
                oCbo.DropDownColumns = DropDownColumns;

            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
                oCbo.DropDownColumnsHeaders = DropDownColumnsHeaders;

            return oCbo;
        }

        /// <summary>
        /// Exact, case-sensitive uid comparison. Returns the first match or null.
        /// </summary>
        public static PortalClientDto FromGuid(string guid)
        {
            return Persistent.Find(p => p.ClientUid == guid);
        }

        /// <summary>
        /// An idx of -1 marks a new client to insert, and any other value takes the update path.
        /// With fAllData false, only the client row is written. Child saves share the same
        /// connection, and the cache is touched only after the client row succeeds. Errors go to
        /// Status, not to the caller.
        /// </summary>
        public static void InsertOrUpdatePortalClient(PortalClientDto client_, bool fAllData=true)
        {
            try
            {
                Status = new DataBaseStatus();

                using (var dbSQL = new MySqlClientProxy())
                {
                    if (client_.idx == -1)
                    {
                        //set idx to save viz widget
                        client_.idx = dbSQL.Insert(setClientParams(client_, dbSQL, "Insert Into xPortalClient ", true));
                        // The insert result is stored in client_.idx before it is checked. A
                        // result of zero or less skips the child saves and the cache, but
                        // client_.idx then no longer holds -1, so a later call takes the update
                        // path.
                        if (client_.idx > 0 && fAllData)
                        {
                            InsertOrUpdateCompendium(client_, dbSQL);
                            InsertOrUpdatePhysicians(client_, dbSQL);
                            InsertOrUpdateUsers(client_, dbSQL);
                            InsertOrUpdateDefaults(client_, dbSQL);
                            InsertOrUpdateIcds(client_, dbSQL);                            
                        }

                        if (client_.idx > 0)
                            AddPersistent(client_);
                    }
                    else
                    //update
                    {
                        // A false result from Update skips both the child saves and the cache
                        // update. The child saves do not affect whether the cache is updated.
                        var f = dbSQL.Update(setClientParams(client_, dbSQL, "Update xPortalClient ", false));
                        if (f)
                        {
                            if (fAllData)
                            {
                                InsertOrUpdateCompendium(client_, dbSQL);
                                InsertOrUpdatePhysicians(client_, dbSQL);
                                InsertOrUpdateUsers(client_, dbSQL);
                                InsertOrUpdateDefaults(client_, dbSQL);
                                InsertOrUpdateIcds(client_, dbSQL);
                            }
                        }

                        if (f)
                            UpdatePersistent(client_); //update persistent
                    }
                }
            }
            catch (Exception ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PortalClientModel-InsertOrUpdatePortalClient", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "PortalClientModel-InsertOrUpdatePortalClient, " + ex.Message;
            }
        }

        /// <summary>
        /// Builds one SET list for both INSERT and UPDATE, because MySQL accepts "INSERT INTO t SET
        /// col = ..." syntax. SetAndAdd registers each value as a named parameter on dbSQL, and its
        /// result is spliced in after the column. Every column is written, so an update overwrites
        /// all of them with the DTO's values. That includes lastmodified, which ReadPersistent uses
        /// for its high-water mark.
        /// </summary>
        private static string setClientParams(PortalClientDto Dto_, MySqlClientProxy dbSQL, string sQuery,
                                              bool fNew)
        {
                sQuery = sQuery + " Set ClientId = "      + dbSQL.SetAndAdd("@ClientId", Dto_.ClientId, dbSQL);
                sQuery = sQuery + " ,ServerUid = "        + dbSQL.SetAndAdd("@ServerUid", Dto_.ServerUid, dbSQL);
                sQuery = sQuery + " ,ClientUid = "        + dbSQL.SetAndAdd("@ClientUid", Dto_.ClientUid, dbSQL);
                sQuery = sQuery + " ,Name = "             + dbSQL.SetAndAdd("@Name", Dto_.Name, dbSQL);
                sQuery = sQuery + " ,License = "          + dbSQL.SetAndAdd("@License", Dto_.License, dbSQL);
                sQuery = sQuery + " ,LicenseExp = "       + dbSQL.SetAndAdd("@LicenseExp", Dto_.LicenseExp, dbSQL);
                sQuery = sQuery + " ,Physician = "        + dbSQL.SetAndAdd("@Physician", Dto_.Physician, dbSQL);
                sQuery = sQuery + " ,Addr1 = "            + dbSQL.SetAndAdd("@Addr1", Dto_.Addr1, dbSQL);
                sQuery = sQuery + " ,Addr2 = "            + dbSQL.SetAndAdd("@Addr2", Dto_.Addr2, dbSQL);
                sQuery = sQuery + " ,City = "             + dbSQL.SetAndAdd("@City", Dto_.City, dbSQL);
                sQuery = sQuery + " ,State = "            + dbSQL.SetAndAdd("@State", Dto_.State, dbSQL);
                sQuery = sQuery + " ,Zip = "              + dbSQL.SetAndAdd("@Zip", Dto_.Zip, dbSQL);
                sQuery = sQuery + " ,InstDT = "           + dbSQL.SetAndAdd("@InstDT", Dto_.InstDT, dbSQL);
                sQuery = sQuery + " ,Attributes = "       + dbSQL.SetAndAdd("@Attributes", Dto_.Attributes, dbSQL);
                sQuery = sQuery + " ,lastmodified = "     + dbSQL.SetAndAdd("@DTlastModified", Dto_.lastmodified, dbSQL);
                sQuery = sQuery + " ,facility = "         + dbSQL.SetAndAdd("@Facility", Dto_.facility, dbSQL); 

            // The WHERE on idx is added only for updates. An insert lets the database assign idx.
            if (! fNew)
                sQuery = sQuery + " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL);

            return sQuery;
        }

        /// <summary>
        /// Add Dto for data primarily generated by host
        /// </summary>
        /// <param name="dbSQL"></param>
        private static void InsertOrUpdateCompendium(PortalClientDto client_, MySqlClientProxy dbSQL)
        {
            var cpds = client_.Compendium;

            // Each item is handled by its status. New is inserted and gets its idx, Dirty is
            // updated, and both then become Existing. Delete is removed by idx, and any other
            // status is left alone. A failed insert (negative idx) or a failed update returns at
            // once, so the remaining items in this list keep their status and are not saved. The
            // caller still goes on to the next child list.
            foreach (var cpd in cpds)
            {
                switch (cpd.Status)
                {
                    case (eStatus.New):
                        cpd.idx = dbSQL.Insert(setCompendiumParams(cpd, dbSQL, "Insert Into xPortalClientCompendium ", true));
                        if (cpd.idx < 0)
                            return;
                        cpd.Status = eStatus.Existing;
                        break;
                    case (eStatus.Dirty):
                        if (!dbSQL.Update(setCompendiumParams(cpd, dbSQL, "Update xPortalClientCompendium ", false)))
                            return;
                        cpd.Status = eStatus.Existing;
                        break;
                    case (eStatus.Delete):
                        // The idx is put straight into the statement text. The delete result is
                        // not checked, and the item stays in the list with Delete status, so
                        // another save issues the same delete again.
                        dbSQL.Delete($@"Delete From xPortalClientCompendium Where
                                    idx = {cpd.idx}");
                        break;
                }
            }
        }

        /// <summary>
        /// The order column is backquoted because ORDER is a reserved word in MySQL. The WHERE
        /// clause is added only for updates.
        /// </summary>
        private static string setCompendiumParams(PortalCompendiumDto Dto_, MySqlClientProxy dbSQL, string sQuery,
                                                  bool fNew)
        {
                sQuery = sQuery + " Set clientUid = " + dbSQL.SetAndAdd("@ClientUid", Dto_.clientUid, dbSQL);
                sQuery = sQuery + " ,testid = "       + dbSQL.SetAndAdd("@Testid", Dto_.testid, dbSQL);
                sQuery = sQuery + " ,`order` = "      + dbSQL.SetAndAdd("@Order", Dto_.order, dbSQL);

            if (!fNew)
                sQuery = sQuery + " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL);

            return sQuery;
        }

        private static void InsertOrUpdatePhysicians(PortalClientDto client_, MySqlClientProxy dbSQL)
        {
            var phys = client_.Physicians;

            // Same status handling as the compendium. A negative insert idx or a failed update
            // stops the rest of this physician list.
            foreach (var physician in phys)
            {
                switch (physician.Status)
                {
                    case (eStatus.New):
                        physician.idx = dbSQL.Insert(setPhysicianParams(physician, dbSQL, "Insert Into xportalphysicians ", true));
                        if (physician.idx < 0)
                            return;
                        physician.Status = eStatus.Existing;
                        break;
                    case (eStatus.Dirty):
                        if (!dbSQL.Update(setPhysicianParams(physician, dbSQL, "Update xportalphysicians ", false)))
                            return;
                        physician.Status = eStatus.Existing;
                        break;
                    case (eStatus.Delete):
                        dbSQL.Delete($@"Delete From xportalphysicians Where
                                    idx = {physician.idx}");
                        break;
                }
            }
        }

        /// <summary>
        /// Writes all seven physician columns. Updates are keyed on the row idx, not on
        /// PhysicianId.
        /// </summary>
        private static string setPhysicianParams(PortalPhysiciansDto Dto_, MySqlClientProxy dbSQL, string sQuery,
                                                  bool fNew)
        {
                sQuery = sQuery + " Set PhysicianId = "      + dbSQL.SetAndAdd("@PhyId", Dto_.PhysicianId, dbSQL);
                sQuery = sQuery + " ,clientUid = "           + dbSQL.SetAndAdd("@CliId", Dto_.ClientUid, dbSQL);
                sQuery = sQuery + " ,PhysicianCode = "       + dbSQL.SetAndAdd("@PhyCode", Dto_.PhysicianCode, dbSQL);
                sQuery = sQuery + " ,PhysicianNPI = "        + dbSQL.SetAndAdd("@PhyNPI", Dto_.PhysicianNPI, dbSQL);
                sQuery = sQuery + " ,PhysicianLastName = "   + dbSQL.SetAndAdd("@Lname", Dto_.PhysicianLastName, dbSQL);
                sQuery = sQuery + " ,PhysicianFirstName = "  + dbSQL.SetAndAdd("@Fname", Dto_.PhysicianFirstName, dbSQL);
                sQuery = sQuery + " ,PhysicianMiddle = "     + dbSQL.SetAndAdd("@Mname", Dto_.PhysicianMiddle, dbSQL);

            if (!fNew)
                sQuery = sQuery + " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL);

            return sQuery;
        }

        private static void InsertOrUpdateUsers(PortalClientDto client_, MySqlClientProxy dbSQL)
        {
            var users = client_.Users;

            // Same status handling as the other child lists, applied to the client's users.
            foreach (var user in users)
            {
                switch (user.Status)
                {
                    case (eStatus.New):
                        user.idx = dbSQL.Insert(setUserParams(user, dbSQL, "Insert Into xportalusers ", true));
                        if (user.idx < 0)
                            return;
                        user.Status = eStatus.Existing;
                        break;
                    case (eStatus.Dirty):
                        if (!dbSQL.Update(setUserParams(user, dbSQL, "Update xportalusers ", false)))
                            return;
                        user.Status = eStatus.Existing;
                        break;
                    case (eStatus.Delete):
                        dbSQL.Delete($@"Delete From xportalusers Where
                                    idx = {user.idx}");
                        break;
                }
            }
        }

        private static string setUserParams(PortalUserInfoDto Dto_, MySqlClientProxy dbSQL, string sQuery,
                                                  bool fNew)
        {
                // Uid, login and password columns are written as they stand in the DTO on both
                // insert and update.
                sQuery = sQuery + " Set Uid = "      + dbSQL.SetAndAdd("@Uid", Dto_.Uid, dbSQL);
                sQuery = sQuery + " ,clientUid = "           + dbSQL.SetAndAdd("@ClientUid", Dto_.ClientUid, dbSQL);
                sQuery = sQuery + " ,userCode = "            + dbSQL.SetAndAdd("@Code", Dto_.userCode, dbSQL);
                sQuery = sQuery + " ,userLname = "           + dbSQL.SetAndAdd("@Lname", Dto_.userLname, dbSQL);
                sQuery = sQuery + " ,userFname = "           + dbSQL.SetAndAdd("@Fname", Dto_.userFname, dbSQL);
                sQuery = sQuery + " ,userLogin = "           + dbSQL.SetAndAdd("@Login", Dto_.userLogin, dbSQL);
                sQuery = sQuery + " ,userPassword = "        + dbSQL.SetAndAdd("@PassWord", Dto_.userPassword, dbSQL);

            if (!fNew)
                sQuery = sQuery + " Where idx = " + dbSQL.SetAndAdd("@ICD", Dto_.idx, dbSQL);

            return sQuery;
        }

        private static void InsertOrUpdateDefaults(PortalClientDto client_, MySqlClientProxy dbSQL)
        {
            var defs = client_.Defaults;

            // Only the typed Defaults list is saved here. Edits made only to DefaultsDt are not
            // written by this method.
            foreach (var def in defs)
            {
                switch (def.Status)
                {
                    case (eStatus.New):
                        def.idx = dbSQL.Insert(setRequiredParams(def, dbSQL, "Insert Into xportalrequired ", true));
                        if (def.idx < 0)
                            return;
                        def.Status = eStatus.Existing;
                        break;
                    case (eStatus.Dirty):
                        if (!dbSQL.Update(setRequiredParams(def, dbSQL, "Update xportalrequired ", false)))
                            return;
                        def.Status = eStatus.Existing;
                        break;
                    case (eStatus.Delete):
                        dbSQL.Delete($@"Delete From xportalrequired Where
                                    idx = {def.idx}");
                        break;
                }
            }
        }

        private static string setRequiredParams(PortalDefaultsDto Dto_, MySqlClientProxy dbSQL, string sQuery,
                                                  bool fNew)
        {

                // field_required is passed as the DTO's bool value. The other columns are strings.
                sQuery = sQuery + " Set clientUid = "      + dbSQL.SetAndAdd("@ClientUid", Dto_.clientUid, dbSQL);
                sQuery = sQuery + " ,screen = "           + dbSQL.SetAndAdd("@Screen", Dto_.screen, dbSQL);
                sQuery = sQuery + " ,field_description = "  + dbSQL.SetAndAdd("@Desc", Dto_.field_description, dbSQL);
                sQuery = sQuery + " ,field_tag = "        + dbSQL.SetAndAdd("@Tag", Dto_.field_tag, dbSQL);
                sQuery = sQuery + " ,field_default = "      + dbSQL.SetAndAdd("@Default", Dto_.field_default, dbSQL);
                sQuery = sQuery + " ,field_required = "        + dbSQL.SetAndAdd("@Required", Dto_.field_required, dbSQL);

            if (!fNew)
                sQuery = sQuery + " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL);

            return sQuery;
        }

        private static void InsertOrUpdateIcds(PortalClientDto client_, MySqlClientProxy dbSQL)
        {
            var icds     = client_.Icds;

            // Same status handling as the other child lists, applied to the client's ICD codes.
            foreach (var icd in icds)
            {
                switch (icd.Status)
                {
                    case (eStatus.New):
                        icd.idx = dbSQL.Insert(setIcdParameters(icd, dbSQL, "Insert Into xportalicd ", true));
                        if (icd.idx < 0)
                            return;
                        icd.Status = eStatus.Existing;
                        break;
                    case (eStatus.Dirty):
                        if (!dbSQL.Update(setIcdParameters(icd, dbSQL, "Update xportalicd ", false)))
                            return;
                        icd.Status = eStatus.Existing;
                        break;
                    case (eStatus.Delete):
                        dbSQL.Delete($@"Delete From xportalicd Where
                                    idx = {icd.idx}");
                        break;
                }
            }
        }

        private static string setIcdParameters(PortalICDDto Dto_, MySqlClientProxy dbSQL, string sQuery,
                                               bool fNew)
        {
                // The DTO's ClientUID property feeds the clientUid column. Code and Description
                // are written as given.
                sQuery = sQuery + " Set clientUid = " + dbSQL.SetAndAdd("@ClientUid", Dto_.ClientUID, dbSQL);
                sQuery = sQuery + " ,Code = " + dbSQL.SetAndAdd("@Code", Dto_.code, dbSQL);
                sQuery = sQuery + " ,Description = " + dbSQL.SetAndAdd("@Desc", Dto_.description, dbSQL);

            if (!fNew)
                sQuery = sQuery + " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL);

            return sQuery;
        }

        /// <summary>add persistent record and broadcast*** </summary>
        /// <param name="dto_"></param>
        private static void AddPersistent(PortalClientDto dto_)
        {
            // Appends without checking for an entry with the same uid or idx, then broadcasts the
            // PortalClient key.
            Persistent.Add(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.PortalClient);
        }

        /// <summary>delete persistent record*** </summary>
        /// <param name="dto_"></param>
        private static void DeletePersistent(PortalClientDto dto_)
        {
            // Removes the first entry that Remove finds equal to dto_, then broadcasts.
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast(kvPersistent.PortalClient);
        }

        /// <summary>update persistent and broadcast*** </summary>
        /// <param name="dto_"></param>
        private static void UpdatePersistent(PortalClientDto dto_)
        {
            // The entry is removed and then appended again through AddPersistent, which moves it
            // to the end of the list and broadcasts once. If Remove finds no match, the add still
            // appends it.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }
    }
}
