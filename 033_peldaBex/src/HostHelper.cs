/*
 * Loads and saves host links with raw MySQL queries. readHost sits behind the three public
 * readers. It fetches the first hosts row that matches a where clause, with its device name and
 * guid, and then, on the same connection, its parameters row, its hostparam defaults, eight host
 * code maps and its device. writeHost inserts or updates the hosts row and then, on the same
 * connection, the hostparameters row keyed by the host id. Both keep their parameters on one
 * shared command, so each step clears and re-adds them, and the host id must be known before the
 * later queries run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// Reads and writes hosts rows with their hostparameters row. Each call owns one MySQLHelper
    /// and disconnects it in finally. Database errors are logged, not thrown.
    /// </summary>
    public class HostHelper
    {
        /// <summary>
        /// Shared logger instance; each caught database exception is written to it.
        /// </summary>
        private xLogger logger = xLogger.Instance;

        /// <summary>
        /// The host of a device; null when the device has no host or the read fails.
        /// </summary>
        public Host readHostByDevid(int? devid)
        {
            // devid is bound as @Value, and only the first matching host is used.
            return readHost("host_devid=@Value", devid);
        }

        /// <summary>
        /// The orders host of the interface the device's host belongs to: the host of type Orders
        /// in the same host group. Null when there is none.
        /// </summary>
        public Host ReadHostOrderingHostOf(int? devid)
        {
            Host thisHost = readHostByDevid(devid);
            // A host with no group has no interface to search, so it gets null, the same as a
            // missing host.
            if (thisHost == null || string.IsNullOrEmpty(thisHost.host_group.Get()))
                return null;
            // The device's own host is already the orders host, so no second query is needed.
            if (thisHost.host_type == HostType.Orders)
                return thisHost;
            // Example: a results host in group "A" yields the host whose group is "A" and whose
            // type is Orders, and if several rows match, the first one returned wins. Only the
            // group is bound as a parameter; the type is a fixed integer in the query text.
            return readHost("host_group=@Value And host_type=" + (int)HostType.Orders, thisHost.host_group.Get());
        }

        /// <summary>
        /// The host whose device has this guid; null when there is none.
        /// </summary>
        public Host readHostByGUID(string guid)
        {
            // dev_guid comes from the joined devices row, so a host whose device row is missing is
            // never found this way.
            return readHost("dev_guid=@Value", guid);
        }

        /// <summary>
        /// Inserts (status New) or updates (status Dirty) the hosts row; unless fHostOnly is set the
        /// host's parameters row is written as well. Returns false when a write fails.
        /// </summary>
        public bool writeHost(Host thisHost, bool fHostOnly)
        {
            MySQLHelper dbSQL = null;
            // Stays true unless an exception occurs or the parameters write fails; failed host
            // writes return false directly.
            bool rc = true;
            try
            {
                dbSQL = new MySQLHelper();
                // One Set list serves both the MySQL "Insert Into hosts Set" and "Update hosts
                // Set" forms, so the parameters are added once, before the status switch.
                string query = "Set host_devid=@Devid, host_type=@Type, host_dir=@Dir, host_group=@Group, host_attributes=@Attrib, host_auto=@Auto, host_dt=@Dt, lastmodified=@Now";
                dbSQL.command.Parameters.AddWithValue("@Devid", thisHost.host_devid.Get());
                dbSQL.command.Parameters.AddWithValue("@Type", (int)thisHost.host_type);
                dbSQL.command.Parameters.AddWithValue("@Dir", (int)thisHost.host_dir);
                dbSQL.command.Parameters.AddWithValue("@Group", thisHost.host_group.Get());
                dbSQL.command.Parameters.AddWithValue("@Attrib", thisHost.host_attributes.Get());
                dbSQL.command.Parameters.AddWithValue("@Auto", thisHost.host_auto.Get());
                // A MinValue date is stored as NULL.
                dbSQL.command.Parameters.AddWithValue("@Dt", thisHost.host_dt.Get() == DateTime.MinValue ? (object)DBNull.Value : thisHost.host_dt.Get());
                dbSQL.command.Parameters.AddWithValue("@Now", DateTime.Now);
                // Any other status, such as Existing, writes no hosts row but still goes on to the
                // parameters below.
                switch (thisHost.status)
                {
                    case eStatus.New:
                        int id = dbSQL.InsertQuery("Insert Into hosts " + query);
                        // A return here still runs the finally block, so the connection is closed.
                        if (id == -1)
                            return false;
                        // The new id is stored before writeHostParameters runs, because that
                        // method copies it into hostparmhostid.
                        thisHost.host_id.Set(id);
                        thisHost.status = eStatus.Existing;
                        break;
                    case eStatus.Dirty:
                        // Added only for updates, because the insert text has no @Id.
                        dbSQL.command.Parameters.AddWithValue("@Id", thisHost.host_id.Get());
                        if (!dbSQL.NonQuery("Update hosts " + query + " Where host_id=@Id"))
                            return false;
                        thisHost.status = eStatus.Existing;
                        break;
                }
                // Parameters are written only after the host, so a new host already has its id.
                // With fHostOnly set or parms null they are skipped and rc stays true.
                if (!fHostOnly && thisHost.parms != null)
                    rc = writeHostParameters(thisHost, dbSQL);
            }
            catch (Exception ex)
            {
                // Logged rather than thrown, so the caller sees false.
                logger.logEvnt(xLogger.ErrorType.Database, "HostHelper", ex.Message.ToString());
                rc = false;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return rc;
        }

        /// <summary>
        /// Writes the host's hostparameters row on the caller's connection, keyed by the host id.
        /// </summary>
        private bool writeHostParameters(Host thisHost, MySQLHelper dbSQL)
        {
            HostParameters p = thisHost.parms;
            // Keeps the parameters row pointing at the host even when the host was just inserted.
            p.hostparmhostid.Set(thisHost.host_id.Get());
            // Drops the host parameters still on the shared command, so names such as @Attrib can
            // be added again with the parameters' values.
            MySQLHelper.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Host", p.hostparmhostid.Get());
            dbSQL.command.Parameters.AddWithValue("@Encoding", p.hostparmencoding.Get());
            dbSQL.command.Parameters.AddWithValue("@SendApp", p.hostparmsendapp.Get());
            dbSQL.command.Parameters.AddWithValue("@SendFac", p.hostparmsendfacility.Get());
            dbSQL.command.Parameters.AddWithValue("@RecApp", p.hostparmrecapp.Get());
            dbSQL.command.Parameters.AddWithValue("@RecFac", p.hostparmrecfacility.Get());
            dbSQL.command.Parameters.AddWithValue("@Test", p.hostparmtest.Get());
            dbSQL.command.Parameters.AddWithValue("@Ack", p.hostparmack.Get());
            dbSQL.command.Parameters.AddWithValue("@Conn", (int)p.hostparmconnection);
            dbSQL.command.Parameters.AddWithValue("@Path", p.hostparmpath.Get());
            dbSQL.command.Parameters.AddWithValue("@NameType", (int)p.hostparmnametype);
            dbSQL.command.Parameters.AddWithValue("@ExtType", (int)p.hostparmexttype);
            dbSQL.command.Parameters.AddWithValue("@ExtName", p.hostparmextname.Get());
            dbSQL.command.Parameters.AddWithValue("@Ip", p.hostparmip.Get());
            dbSQL.command.Parameters.AddWithValue("@Port", p.hostparmport.Get());
            dbSQL.command.Parameters.AddWithValue("@Orc", p.hostparmorc.Get());
            dbSQL.command.Parameters.AddWithValue("@Attrib", p.hostparmAttrib.Get());
            dbSQL.command.Parameters.AddWithValue("@Last", p.hostparmLastName.Get());
            dbSQL.command.Parameters.AddWithValue("@First", p.hostparmFirstName.Get());
            dbSQL.command.Parameters.AddWithValue("@Label", p.hostparmlabel.Get());
            string query = "hostparameters Set hostparmhostid=@Host, hostparmencoding=@Encoding, hostparmsendapp=@SendApp, hostparmsendfacility=@SendFac, " +
                "hostparmrecapp=@RecApp, hostparmrecfacility=@RecFac, hostparmtest=@Test, hostparmack=@Ack, hostparmconnection=@Conn, hostparmpath=@Path, " +
                "hostparmnametype=@NameType, hostparmexttype=@ExtType, hostparmextname=@ExtName, hostparmip=@Ip, hostparmport=@Port, hostparmorc=@Orc, " +
                "hostparmAttrib=@Attrib, hostparmLastName=@Last, hostparmFirstName=@First, hostparmlabel=@Label";
            bool rc;
            // Only New inserts; any other status updates the row that has this host id.
            if (p.status == eStatus.New)
                rc = dbSQL.InsertQuery("Insert Into " + query) != -1;
            else
                rc = dbSQL.NonQuery("Update " + query + " Where hostparmhostid=@Host");
            // On a failed write the status stays as it was, so a retry repeats the same kind of
            // write.
            if (rc)
                p.status = eStatus.Existing;
            return rc;
        }

        private Host readHost(string where_, object value_)
        {
            MySQLHelper dbSQL = null;
            Host thisHost = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Value", value_);
                // The left join keeps a host whose device row is missing, with dev_name and
                // dev_guid then DBNull.
                DataTable dt = dbSQL.dtQuery("Select hosts.*, dev_name, dev_guid From hosts Left Join devices On dev_id=host_devid Where " + where_);
                if (dt.Rows.Count == 0)
                    return null;
                DataRow dr = dt.Rows[0];
                thisHost = new Host();
                thisHost.host_id.Set(dr["host_id"]);
                thisHost.host_group.Set(dr["host_group"]);
                thisHost.host_attributes.Set(dr["host_attributes"]);
                thisHost.host_devid.Set(dr["host_devid"]);
                thisHost.host_auto.Set(dr["host_auto"]);
                thisHost.host_dt.Set(dr["host_dt"]);
                thisHost.host_guid.Set(dr["dev_guid"]);
                thisHost.dev_name.Set(dr["dev_name"]);
                // host_type and host_dir are converted directly, so a NULL in either column makes
                // Convert.ToInt32 throw and the read fails.
                thisHost.host_type = (HostType)Convert.ToInt32(dr["host_type"]);
                thisHost.host_dir = (HostDirection)Convert.ToInt32(dr["host_dir"]);
                thisHost.status = eStatus.Existing;

                // The host id replaces @Value on the command and stays there as @Host for every
                // query below, including each readMap call.
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Host", thisHost.host_id.Get());
                DataTable dp = dbSQL.dtQuery("Select * From hostparameters Where hostparmhostid=@Host");
                // Without a parameters row, parms stays null.
                if (dp.Rows.Count != 0)
                    thisHost.parms = setHostParameters(dp.Rows[0]);

                // The host's defaults, device and code maps, which the HL7 and output code read.
                thisHost.hostDefaults = new xParamDictionary();
                foreach (DataRow d in dbSQL.dtQuery("Select * From hostparam Where param_host=@Host").Rows)
                    thisHost.hostDefaults[d["param_key"].ToString()] = d["param_Value"].ToString();
                thisHost.x_order = readMap<HxOrder>(dbSQL, "hxorder", "hxo_host");
                thisHost.x_panel = readMap<HxPanel>(dbSQL, "hxpanel", "hxp_host");
                thisHost.x_result = readMap<hxResult>(dbSQL, "hxresults", "hxr_host");
                thisHost.x_doctor = readMap<hxDoctor>(dbSQL, "hxdoctors", "hxd_host");
                // The location and race tables name their host column plain host.
                thisHost.x_location = readMap<hxLocation>(dbSQL, "hxlocations", "host");
                thisHost.x_race = readMap<hxRace>(dbSQL, "hxraces", "host");
                thisHost.x_techcode = readMap<HxTechCode>(dbSQL, "hxtech", "hxt_host");
                thisHost.x_relationship = readMap<HxRelationship>(dbSQL, "hxrelationship", "hxrel_host");
                // Reads through a separate helper, not this connection. When a device is found,
                // its dev_location is copied onto the host.
                thisHost.device = new xDeviceHelper().readDeviceBy(thisHost.host_devid.Get());
                if (thisHost.device != null)
                    thisHost.dev_location = thisHost.device.dev_location;
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "HostHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            // Null when nothing matched; otherwise the host as built so far.
            return thisHost;
        }

        /// <summary>
        /// The rows of one code-map table for the host in @Host; each column goes to the record's
        /// container field of the same name.
        /// </summary>
        private List<T> readMap<T>(MySQLHelper dbSQL, string table_, string hostColumn_) where T : new()
        {
            // Empty when the host has no rows in the table.
            List<T> list = new List<T>();
            // Table and column names are joined into the text, and readHost passes only fixed
            // names. The host id comes from @Host, which is already set on the command.
            DataTable dt = dbSQL.dtQuery("Select * From " + table_ + " Where " + hostColumn_ + "=@Host");
            foreach (DataRow dr in dt.Rows)
            {
                T item = new T();
                foreach (DataColumn col in dt.Columns)
                {
                    // Looks up a public field with exactly the column's name; columns without such
                    // a field are skipped.
                    FieldInfo field = typeof(T).GetField(col.ColumnName);
                    // The field's type must have a public Set(object) method; fields without one
                    // are skipped too.
                    MethodInfo set = field == null ? null : field.FieldType.GetMethod("Set", new[] { typeof(object) });
                    // Set is invoked on the object the field already holds, so each mapped field
                    // must hold an instance once new T() has run.
                    if (set != null)
                        set.Invoke(field.GetValue(item), new[] { dr[col] });
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Maps a hostparameters row to a HostParameters marked Existing.
        /// </summary>
        private HostParameters setHostParameters(DataRow dr)
        {
            HostParameters p = new HostParameters();
            p.hostparmhostid.Set(dr["hostparmhostid"]);
            p.hostparmencoding.Set(dr["hostparmencoding"]);
            p.hostparmsendapp.Set(dr["hostparmsendapp"]);
            p.hostparmsendfacility.Set(dr["hostparmsendfacility"]);
            p.hostparmrecapp.Set(dr["hostparmrecapp"]);
            p.hostparmrecfacility.Set(dr["hostparmrecfacility"]);
            p.hostparmtest.Set(dr["hostparmtest"]);
            p.hostparmack.Set(dr["hostparmack"]);
            // The three enum columns turn NULL into 0 instead of throwing; the other columns go
            // through Set.
            p.hostparmconnection = (HostConnection)(dr["hostparmconnection"] == DBNull.Value ? 0 : Convert.ToInt32(dr["hostparmconnection"]));
            p.hostparmpath.Set(dr["hostparmpath"]);
            p.hostparmnametype = (HostFileType)(dr["hostparmnametype"] == DBNull.Value ? 0 : Convert.ToInt32(dr["hostparmnametype"]));
            p.hostparmexttype = (HostFileType)(dr["hostparmexttype"] == DBNull.Value ? 0 : Convert.ToInt32(dr["hostparmexttype"]));
            p.hostparmextname.Set(dr["hostparmextname"]);
            p.hostparmip.Set(dr["hostparmip"]);
            p.hostparmport.Set(dr["hostparmport"]);
            p.hostparmorc.Set(dr["hostparmorc"]);
            p.hostparmAttrib.Set(dr["hostparmAttrib"]);
            p.hostparmLastName.Set(dr["hostparmLastName"]);
            p.hostparmFirstName.Set(dr["hostparmFirstName"]);
            p.hostparmlabel.Set(dr["hostparmlabel"]);
            p.status = eStatus.Existing;
            return p;
        }
    }
}
