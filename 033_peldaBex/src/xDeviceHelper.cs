/*
 * Reads and writes device records in a MySQL devices table and the per-type rows tied to them:
 * report printers with their doctor and location links, file output settings, label printers with
 * location links, fax printers, and the instrument and host rows created on registration. Database
 * work runs through a fresh MySQLHelper per call: the method runs string-built or parameterised
 * SQL, maps rows to objects through setupDeviceClass and the other row mappers, logs exceptions
 * under the Database error type, and disconnects in a finally block. Callers therefore mostly see
 * empty lists, null, false or -1 rather than exceptions. Writes follow each object's eStatus: New
 * inserts, Dirty updates, and success moves the object to Existing. registerDevice ties the pieces
 * together: it sets the direction from the device type, then either inserts an unknown guid with
 * its matching child row or updates a known one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// Keeps no connection between calls. Its only fields are the shared logger and the two name
    /// arrays, so separate instances, such as the one created during fax registration, behave
    /// alike.
    /// </summary>
    public class xDeviceHelper
    {
        /// <summary>
        /// Every catch block in the class writes the exception message through this singleton. It
        /// uses the Database error type and the "Devices" category, then carries on with a default
        /// result.
        /// </summary>
        xLogger logger = xLogger.Instance;

        /// <summary>
        /// Filters in memory rather than in SQL. It loads every device through readAllDevices and
        /// keeps report printers, COM port devices and the two HL7 host types that registerDevice
        /// marks Outbound. If the load fails, the error is already logged and the list comes back
        /// empty.
        /// </summary>
        public List<xDevice> readAllOutputDevices()
        {
            var LstDevices = readAllDevices();
            List<xDevice> lst = new List<xDevice>();
            foreach (var device in LstDevices)
            {
                if (device.dev_type == kvDeviceType.reportPrinter ||
                    device.dev_type == kvDeviceType.deviceComPort ||
                    device.dev_type == kvDeviceType.HL7HostOutCharges ||
                    device.dev_type == kvDeviceType.HL7HostOutResults)
                {
                    lst.Add(device);
                }
            }
            return lst;
        }

        /// <summary>
        /// Null passes through unchanged. Any other value goes through the MySQL connector's
        /// EscapeString so it can sit inside single quotes in the string-built queries below. For
        /// example, a'b becomes a\'b, which keeps the quote from ending the SQL literal.
        /// </summary>
        private static string sqlEscape(string value)
        {
            return value == null ? null : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Returns the first device whose alias matches, or null when none matches or the query
        /// fails. readDeviceSQL does the work and ignores any further matching rows.
        /// </summary>
        public xDevice readDeviceBy(string alias)
        {
            string sql = string.Format("Select * from devices where dev_alias = '{0}'", sqlEscape(alias));
            return readDeviceSQL(sql);
        }

        /// <summary>
        /// Same lookup as the alias overload, but on dev_name. The value is escaped before it is
        /// wrapped in quotes.
        /// </summary>
        public xDevice ReadByName(string name)
        {
            string sql = "Select * From devices Where dev_name = '" + sqlEscape(name) + "'";
            return readDeviceSQL(sql);
        }

        /// <summary>
        /// Guid lookup through readDeviceSQL. It returns null both for an unknown guid and for a
        /// database error, so the result alone does not separate the two.
        /// </summary>
        public xDevice readDeviceByGuid(string guid)
        {
            string sql = string.Format("Select * From devices where dev_guid='{0}'", sqlEscape(guid));
            return readDeviceSQL(sql);
        }

        /// <summary>
        /// The id is formatted into the SQL as a bare number, without quotes.
        /// </summary>
        public xDevice readDeviceBy(int? devid)
        {
            string sql = string.Format("Select * from devices where dev_id = {0}", devid);
            return readDeviceSQL(sql);
        }

        /// <summary>
        /// The where argument is appended verbatim after "Where", so it must be a complete SQL
        /// condition; it is not escaped. Any nonzero count makes the result true, and so does any
        /// exception, so a lookup error reads the same as an existing device.
        /// </summary>
        public bool deviceExists( string where)
        {
            bool DevExists = false;
            MySQLHelper dbSQL = null;
            
            string sqlString = "Select Count(*) From devices Where " + where;

            try
            {
                dbSQL = new MySQLHelper();

                int devcnt = dbSQL.getScalarInt(sqlString);
               
                // Equivalent to devcnt != 0: a negative value from getScalarInt is also taken as
                // existing.
                if ((devcnt > 0) || (devcnt < 0))
                {
                    DevExists = true;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                DevExists = true;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return DevExists;
        }

        /// <summary>
        /// Shared by all single-device lookups. It runs the query on a new helper, maps only the
        /// first row, and returns null on no rows or on any exception. The finally block
        /// disconnects whenever the helper was created.
        /// </summary>
        private xDevice readDeviceSQL(string query)
        {
            xDevice localDevice = null;
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(query);
                // When several rows match, such as duplicate aliases, only the first row the
                // server returns is used.
                if (dt.Rows.Count != 0)
                {
                    localDevice = setupDeviceClass(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return localDevice;
        }

        /// <summary>
        /// Reads every row of devices and maps each through setupDeviceClass with status Existing.
        /// The query sits in the try, but the mapping runs after finally on the in-memory
        /// DataTable. If the query throws, dt is still the empty table created above, so the loop
        /// adds nothing and an empty list is returned.
        /// </summary>
        public List<xDevice> readAllDevices()
        {
            List<xDevice> devList = new List<xDevice>();
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();

                string sqlString = "Select * From devices";
                dt = dbSQL.dtQuery(sqlString);
                 
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            // Mapping after Disconnect works because the DataTable is already filled in memory. An
            // exception raised here by setupDeviceClass is outside the try and reaches the caller.
            foreach (DataRow dr in dt.Rows)
            {
                devList.Add(setupDeviceClass(dr));
            }
            return devList;
        }


        /// <summary>
        /// Returns devices whose dev_type is in the given list, or every device when the list is
        /// empty. The filter is an IN clause built from the enum integers. A null list throws at
        /// Count inside the try, so it is logged and an empty list comes back. Duplicate types only
        /// repeat a value in the IN list, which does not change the rows returned.
        /// </summary>
        public List<xDevice> ReadDevices(List<kvDeviceType> types_)
        {
            List<xDevice> localDeviceList = new List<xDevice>();
            MySQLHelper dbSQL = null;
            string mySql = string.Empty;
            string typeCriteria = string.Empty;

            try
            {
                DataTable dt = new DataTable();
                dbSQL = new MySQLHelper();
               
                if (types_.Count == 0)
                {
                    dt = dbSQL.dtQuery("Select * from devices");
                }
                else
                {
                    // Builds the clause one value at a time. For two types whose integer values
                    // are 3 and 8, the first pass gives "IN(3", the second "IN(3,8", and the
                    // parenthesis appended after the loop makes "IN(3,8)".
                    foreach (var x in types_)
                    {
                        if (string.IsNullOrWhiteSpace(typeCriteria))
                        {
                            typeCriteria = string.Format("IN({0}", (int)x);
                        }
                        else
                        {
                            typeCriteria = string.Format("{0},{1}", typeCriteria, (int)x);
                        }
                    }
                    typeCriteria += ")";
                    dt = dbSQL.dtQuery("Select * from devices where dev_type " + typeCriteria);
                }
                // The early return still runs the finally block, so the helper is disconnected on
                // this path too.
                if (dt.Rows.Count == 0)
                {
                    return localDeviceList;
                }
                foreach (DataRow dr in dt.Rows)
                {
                    localDeviceList.Add(setupDeviceClass(dr));
                }

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return localDeviceList;

        }


        /// <summary>
        /// Same shape as readAllDevices, but filtered by one type's integer value. Rows are mapped
        /// after disconnecting, and a query failure leaves an empty list.
        /// </summary>
        public List<xDevice> readDevicesByType(kvDeviceType type)
        {
            List<xDevice> localDeviceList = new List<xDevice>();
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
              
                string sqlString = string.Format("Select * from devices where dev_type = {0}", Convert.ToInt32(type));
                dt = dbSQL.dtQuery(sqlString);
                 
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            foreach (DataRow dr in dt.Rows)
            {
                localDeviceList.Add(setupDeviceClass(dr));
            }
            return localDeviceList;
        }

        /// <summary>
        /// Looks up thisDevice's guid and returns the stored copy through localDevice. The return
        /// value only reports whether the query ran. An unknown guid still returns true, with
        /// localDevice left as a new, empty xDevice; an exception returns false with the same empty
        /// object. A null thisDevice fails inside the try and also yields false.
        /// </summary>
        public bool readDevice(xDevice thisDevice, out xDevice localDevice)
        {
            localDevice = new xDevice();
            DataTable dt = new DataTable();
            bool rc = true;
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                string sqlString = string.Format("Select * from devices where dev_guid = '{0}'", sqlEscape(thisDevice.dev_guid.Get()));
                dt = dbSQL.dtQuery(sqlString);
                if (dt.Rows.Count != 0)
                {
                    localDevice = setupDeviceClass(dt.Rows[0]);
                }

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                rc = false;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return rc;
        }

        /// <summary>
        /// Saves a device according to its status and returns its dev_id, or -1. New runs an INSERT
        /// and copies the generated id back into dev_id; Dirty runs an UPDATE keyed by dev_id and
        /// returns that id. Both move the status to Existing only on success. Any other status,
        /// Existing included, runs nothing and returns -1, as does any exception.
        /// </summary>
        public int writeDevice(xDevice thisDevice)
        {
            int idx = (int)-1;
            MySQLHelper dbSQL = null;
            string dbString = String.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                switch (thisDevice.status)
                {
                    case eStatus.New:
                        {
                            dbString = "Insert into Devices ";
                            // Statement text and parameters are built separately, so the
                            // placeholder names in setDeviceQuery and setDeviceParameters must
                            // stay in step. @IDX is bound on inserts too, but the insert text
                            // never refers to it.
                            dbString = setDeviceQuery(dbString, true);
                            setDeviceParameters(thisDevice, dbSQL);
                            // The value returned by InsertQuery becomes the new dev_id. -1 is
                            // treated as failure and leaves dev_id and status untouched.
                            idx = dbSQL.InsertQuery(dbString);
                            if (idx != -1)
                            {
                                thisDevice.dev_id.Set(idx);
                                thisDevice.status = eStatus.Existing;
                            }
                            break;
                        }
                    case eStatus.Dirty:
                        {
                            dbString = "Update Devices ";
                            dbString = setDeviceQuery(dbString, false);
                            setDeviceParameters(thisDevice, dbSQL);
                            if (dbSQL.NonQuery(dbString))
                            {
                                // The update path has no generated id, so the dev_id already held
                                // by the object is returned.
                                idx = Convert.ToInt32(thisDevice.dev_id.Get());
                                thisDevice.status = eStatus.Existing;
                            }
                            else
                            {
                                idx = -1;
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                idx = -1;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return idx;
        }

        /// <summary>
        /// Runs any caller-supplied query and hands back the raw table. On failure the error is
        /// logged and an empty DataTable is returned, never null, so callers check Rows.Count.
        /// </summary>
        public DataTable readDeviceDTQuery(string query)
        {
            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return dt;
        }

        /// <summary>
        /// Registers a device by guid. It first sets dev_dir from the device type and picks the
        /// child-table join; types with no case here return false before any database work. If the
        /// guid is not yet in devices, it writes the device and creates the child row for its type.
        /// Otherwise it reloads dev_id, marks the device Dirty, and updates the device and, for
        /// some types, the child row. Returns false only for those unhandled types or on an
        /// exception.
        /// </summary>
        public bool registerDevice(xDevice thisDevice)
        {
            DataTable dt = new DataTable();
            string queryString = String.Empty;
            String joinString = String.Empty;
            int idx = -1;
            bool rc = true;
            MySQLHelper dbSQL = null;

            // Direction is set on the object before anything is written, so both the insert path
            // and the update path store it. Example: HL7HostInOrders gets Inbound, HL7HostInADT
            // gets Both, and HL7HostOutResults and HL7HostOutCharges get Outbound.
            switch (thisDevice.dev_type)
            {
                case kvDeviceType.instrument:
                    joinString = "LEFT JOIN instruments ON inst_devid = dev_id";
                    thisDevice.dev_dir = DeviceDirection.Both;
                    break;
                case kvDeviceType.HL7HostInOrders:
                case kvDeviceType.HL7HostOutResults:
                case kvDeviceType.HL7HostInADT:
                case kvDeviceType.HL7HostOutCharges:
                    joinString = "LEFT JOIN hosts ON host_devid = dev_id";
                    if (thisDevice.dev_type == kvDeviceType.HL7HostInADT)
                    {
                        thisDevice.dev_dir = DeviceDirection.Both;
                    }
                    else if (thisDevice.dev_type == kvDeviceType.HL7HostInOrders)
                    {
                        thisDevice.dev_dir = DeviceDirection.Inbound;
                    }
                    else
                    {
                        thisDevice.dev_dir = DeviceDirection.Outbound;
                    }
                    break;
                case kvDeviceType.reportPrinter:
                    joinString = "LEFT JOIN reportprinters ON rpd_devid = dev_id";
                    thisDevice.dev_dir = DeviceDirection.Outbound;
                    break;
                case kvDeviceType.labelPrinter:
                    joinString = "LEFT JOIN labels ON lpd_devid = dev_id";
                    thisDevice.dev_dir = DeviceDirection.Outbound;
                    break;
                case kvDeviceType.Fax:
                    joinString = "LEFT JOIN faxes ON fax_devid = dev_id";
                    thisDevice.dev_dir = DeviceDirection.Outbound;
                    break;
                case kvDeviceType.referenceLab:
                    // Any non-empty value lets reference labs pass the empty check below. On the
                    // update path this string is placed after the table name in the FROM part of
                    // the dev_id query.
                    joinString = "None";
                    thisDevice.dev_dir = DeviceDirection.Both;
                    break;
            }
            // joinString stays empty only for types without a case above, which ends registration
            // here with false and no database access.
            if (joinString == string.Empty)
            {
                return false;
            }
            try
            {
                dbSQL = new MySQLHelper();
                // The escaped guid decides between first registration and re-registration.
                queryString = string.Format("Select dev_id from devices Where dev_guid = '{0}'",
                                                          sqlEscape(thisDevice.dev_guid.Get()));
                idx = dbSQL.getScalarInt(queryString);
                // A negative scalar is taken to mean the guid is not in devices yet.
                if (idx < 0)
                {
                    // writeDevice only inserts when thisDevice.status is New. With any other
                    // status it returns -1, so no child row is created and registration still
                    // returns true.
                    idx = writeDevice(thisDevice);
                    if (idx != -1)
                    {
                        switch (thisDevice.dev_type)
                        {
                            // These device types get no child row after the insert.
                            case kvDeviceType.referenceLab:
                            case kvDeviceType.wrkGroup:
                            case kvDeviceType.device:
                            case kvDeviceType.deviceComPort:
                            case kvDeviceType.deviceNetWork:
                                break;
                            // Creates the linked instrument row from the new dev_id, with the
                            // fixed attribute value 261 and every type field set to None. Only
                            // that row is saved, through WorkstationHelper.
                            case kvDeviceType.instrument:
                                {
                                    WorkstationHelper wh = new WorkstationHelper();
                                    Instrument inst = new Instrument();
                                    inst.inst_devid.Set(idx);
                                    inst.inst_attributes.Set(261);
                                    inst.inst_type = InstrumentType.None;
                                    inst.inst_referenceby = WorkstationRefBy.None;
                                    inst.inst_wstype = WorkstationType.None;
                                    wh.writeInstrumentOnly(inst);
                                    break;
                                }
                            case kvDeviceType.HL7HostInADT:
                                // Each HL7 device type maps to one host row: ADT and orders are
                                // inbound, charges and results outbound. registerHost writes it
                                // with the new dev_id.
                                registerHost(idx, HostDirection.Inbound, HostType.ADT);
                                break;
                            case kvDeviceType.HL7HostOutCharges:
                                registerHost(idx, HostDirection.Outbound, HostType.Charges);
                                break;
                            case kvDeviceType.HL7HostInOrders:
                                registerHost(idx, HostDirection.Inbound, HostType.Orders);
                                break;
                            case kvDeviceType.HL7HostOutResults:
                                registerHost(idx, HostDirection.Outbound, HostType.Results);
                                break;
                            case kvDeviceType.reportPrinter:
                                {
                                    // The report printer row gets only rpd_devid. Every other
                                    // field keeps whatever a new ReportPrinter starts with.
                                    PrintOrderHelper poh = new PrintOrderHelper();
                                    ReportPrinter rpt = new ReportPrinter();
                                    rpt.rpd_devid.Set(idx);
                                    poh.saveReportPrinter(rpt);
                                    break;
                                }
                            case kvDeviceType.labelPrinter:
                                {
                                    // The label printer is marked New explicitly so
                                    // writeLabelPrinter takes its insert branch, and it gets a
                                    // fixed default model string.
                                    xLabelPrinter lbl = new xLabelPrinter();
                                    lbl.status = eStatus.New;
                                    lbl.lpd_devid.Set(idx);
                                    lbl.lpd_model.Set("Zebra");
                                    writeLabelPrinter(lbl);
                                    break;
                                }
                            case kvDeviceType.Fax:
                                {
                                    // The fax row is written through a second xDeviceHelper. The
                                    // class keeps no per-instance state beyond the shared logger
                                    // and the name arrays, so this acts like calling
                                    // writeFaxPrinter here. fax_flags starts at 0.
                                    xDeviceHelper xdh = new xDeviceHelper();
                                    xFaxPrinter faxp = new xFaxPrinter();
                                    faxp.fax_devid.Set(idx);
                                    faxp.fax_flags.Set(0);
                                    xdh.writeFaxPrinter(faxp);
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // Now update device info
                    queryString = string.Format("Select dev_id from devices {0} Where dev_guid = '{1}'",
                                                                        joinString, sqlEscape(thisDevice.dev_guid.Get()));
                    // The query joins the type's child table but still selects dev_id by guid, so
                    // idx is the stored device id. It is copied into the object so the UPDATE in
                    // writeDevice targets that row.
                    idx = dbSQL.getScalarInt(queryString);
                    thisDevice.dev_id.Set(idx);
                    // Setting Dirty forces writeDevice into its update branch whatever status the
                    // caller passed in. Its return value is not checked here.
                    thisDevice.status = eStatus.Dirty;
                    writeDevice(thisDevice);
                    switch (thisDevice.dev_type)
                    {
                        // The instrument is re-read by the device guid, pointed at idx again and
                        // written back as Dirty, so its stored inst_devid matches the device.
                        case kvDeviceType.instrument:
                            {
                                WorkstationHelper wh = new WorkstationHelper();
                                var result = wh.readInstrumentByGUID(thisDevice.dev_guid.Get());
                                result.status = eStatus.Dirty;
                                result.inst_devid.Set(idx);
                                wh.writeInstrumentOnly(result);
                                break;
                            }
                        case kvDeviceType.HL7HostInADT:
                        case kvDeviceType.HL7HostOutCharges:
                        case kvDeviceType.HL7HostInOrders:
                        case kvDeviceType.HL7HostOutResults:
                            {
                                // Host rows are re-read by guid and rewritten as Dirty. Unlike
                                // instruments and report printers, host_devid is not reset here.
                                HostHelper hh = new HostHelper();
                                var result = hh.readHostByGUID(thisDevice.dev_guid.Get());
                                result.status = eStatus.Dirty;
                                hh.writeHost(result, true);
                                break;
                            }
                        // Report printers get the same treatment as instruments: re-read by guid,
                        // rpd_devid set to idx, and saved as Dirty.
                        case kvDeviceType.reportPrinter:
                            {
                                PrintOrderHelper ph = new PrintOrderHelper();
                                ReportPrinter rpt = ph.readReportPrinterByGuid(thisDevice.dev_guid.Get());
                                rpt.rpd_devid.Set(idx);
                                rpt.status = eStatus.Dirty;
                                ph.saveReportPrinter(rpt);
                                break;
                            }
                        // Label printers, faxes and reference labs keep their child rows as they
                        // are on re-registration; only the devices row is updated.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                rc = false;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return rc;
        }
        /// <summary>
        /// Creates one host row linked to devID with the given direction and type and attributes 0.
        /// It writes the row with false as the second argument, where the update path in
        /// registerDevice passes true.
        /// </summary>
        private void registerHost(int devID, HostDirection devDir, HostType hosttype)
        {
            HostHelper hh = new HostHelper();
            Host host = new Host();
            host.host_devid.Set(devID);
            host.host_type = hosttype;
            host.host_dir = devDir;
            host.host_attributes.Set(0);
            hh.writeHost(host, false);
        }


        /// <summary>
        /// Names read by getDeviceType, with the index used as given. There are ten entries, so
        /// only 0 to 9 are accepted.
        /// </summary>
        private string[] typeofdevice = new string[] { "None", "Instrument", "Label Printer", "Report Printer", "Host Orders", "Host Results", "Host ADT", "Host Billing", "Fax", "Reference Lab" };

        /// <summary>
        /// Four names read by getDeviceDir; valid indexes are 0 to 3.
        /// </summary>
        private string[] directionofdevice = new string[] { "None", "Inbound", "Outbound", "Both" };
        /// <summary>
        /// Plain array lookup. A negative or too-large index throws IndexOutOfRangeException, which
        /// is not caught here.
        /// </summary>
        public string getDeviceType(int idx)
        {
            return typeofdevice[idx];
        }
        /// <summary>
        /// Same direct lookup on the four direction names; an index outside 0 to 3 throws.
        /// </summary>
        public string getDeviceDir(int idx)
        {
            return directionofdevice[idx];
        }

        private string setDeviceQuery(string query, bool newflag)
        {
            query = String.Format("{0} Set dev_guid = @Guid,", query);
            query = String.Format("{0} dev_alias = @Alias,", query);
            query = String.Format("{0} dev_name = @Name,", query);
            query = String.Format("{0} dev_status = @Status,", query);
            query = String.Format("{0} dev_location = @Location,", query);
            query = String.Format("{0} dev_type = @DType,", query);
            query = String.Format("{0} dev_parent = @Parent,", query);
            query = String.Format("{0} dev_dir = @Dir", query);

            if (!newflag)
            {
                query = string.Format("{0} Where dev_id= @IDX", query);
            }
            return query;
        }

        /// <summary>
        /// Binds a value for every placeholder setDeviceQuery can emit. It clears the command first
        /// because the same MySQLHelper command may still hold parameters from an earlier
        /// statement.
        /// </summary>
        private void setDeviceParameters(xDevice localDevice, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Guid", localDevice.dev_guid.Get());
            dbSQL.command.Parameters.AddWithValue("@Alias", localDevice.dev_alias.Get());
            dbSQL.command.Parameters.AddWithValue("@Name", localDevice.dev_name.Get());
            dbSQL.command.Parameters.AddWithValue("@Status", localDevice.dev_status);
            dbSQL.command.Parameters.AddWithValue("@Location", localDevice.dev_location);
            dbSQL.command.Parameters.AddWithValue("@DType", localDevice.dev_type);
            dbSQL.command.Parameters.AddWithValue("@Parent", localDevice.dev_parent.Get());
            dbSQL.command.Parameters.AddWithValue("@Dir", localDevice.dev_dir);
            dbSQL.command.Parameters.AddWithValue("@IDX", localDevice.dev_id.Get());
        }

        /// <summary>
        /// Takes the count once, then removes index 0 that many times. Each removal shifts the rest
        /// down, so with three parameters, three passes empty the collection. Writes that run
        /// several statements on one helper, such as a printer row followed by its links, rely on
        /// this so each statement starts with only its own parameters.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            int x = dbSQL.command.Parameters.Count;
            for (int i = 0; i < x; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

        /// <summary>
        /// Maps one row holding the dev_ columns into an xDevice with status Existing, so a later
        /// writeDevice does nothing until the caller marks it Dirty. The four enum columns turn
        /// DBNull into 0, the enum's zero value; the other fields go straight into Set. Rows from
        /// joined queries must include every dev_ column, or the DataRow indexer throws.
        /// </summary>
        private xDevice setupDeviceClass(DataRow dr)
        {
            xDevice localDevice = new xDevice();

            localDevice.dev_id.Set(dr["dev_id"]);
            localDevice.dev_guid.Set(dr["dev_guid"]);
            localDevice.dev_alias.Set(dr["dev_alias"]);
            localDevice.dev_name.Set(dr["dev_name"]);
            localDevice.dev_status = (DeviceStatus)(dr["dev_status"] == System.DBNull.Value ? 0 : Convert.ToInt32(dr["dev_status"]));
            localDevice.dev_type = (kvDeviceType)(dr["dev_type"] == System.DBNull.Value ? 0 : Convert.ToInt32(dr["dev_type"]));
            localDevice.dev_location = (DeviceLocation)(dr["dev_location"] == System.DBNull.Value ? 0 : Convert.ToInt32(dr["dev_location"]));
            localDevice.dev_parent.Set(dr["dev_parent"]);
            localDevice.dev_dir = (DeviceDirection)(dr["dev_dir"] == System.DBNull.Value ? 0 : Convert.ToInt32(dr["dev_dir"]));
            localDevice.status = eStatus.Existing;

            return localDevice;
        }

        /// <summary>
        /// Builds a report printer from a row that joins reportprinters and devices. It then loads
        /// the doctor and location links with a second query on the caller's helper, so dbSQL must
        /// still be connected. Links are keyed by rpd_devid, the device id, not by rpd_id;
        /// deleteReportPrinter uses the same key. Link rows of any other type are skipped.
        /// </summary>
        private xReportPrinter setReportPrinterClass(DataRow dr, MySQLHelper dbSQL)
        {

            xReportPrinter rp = new xReportPrinter();

            rp.rpd_id.Set(dr["rpd_id"]);
            rp.rpd_devid.Set(dr["rpd_devid"]);
            rp.dev_name.Set(dr["dev_name"]);
            rp.rpd_auto.Set(dr["rpd_auto"]);
            rp.rpd_flags.Set(dr["rpd_flags"]);
            rp.rpd_dt.Set(dr["rpd_dt"]);
            rp.rpd_regname.Set(dr["rpd_regname"]);
            rp.rpd_regvalue.Set(dr["rpd_regvalue"]);
            rp.rpd_regset.Set(dr["rpd_regset"]);
            rp.device = setupDeviceClass(dr);

            string queryString = string.Format("Select * From xrptodocloc Where xdl_rpid={0}", rp.rpd_devid.Get());
            DataTable dt = dbSQL.dtQuery(queryString);
            foreach (DataRow r in dt.Rows)
            {
                // The cast unboxes the column value directly, so xdl_type must come back as the
                // enum's underlying integer type. Otherwise an InvalidCastException is raised and
                // logged by the calling method's catch.
                DocLocType type = (DocLocType)r["xdl_type"];
                switch (type)
                {
                    case DocLocType.Doctor:
                        xPhysician doc = new xPhysician();
                        doc.xdl_rpid.Set(r["xdl_rpid"]);
                        doc.xdl_dlid.Set(r["xdl_dlid"]);
                        doc.xdl_type = DocLocType.Doctor;
                        doc.status = eStatus.Existing;

                        rp.docList.Add(doc);
                        break;

                    case DocLocType.Location:
                        xLocation loc = new xLocation();
                        loc.xdl_rpid.Set(r["xdl_rpid"]);
                        loc.xdl_dlid.Set(r["xdl_dlid"]);
                        loc.xdl_type = DocLocType.Location;
                        loc.status = eStatus.Existing;

                        rp.loclist.Add(loc);
                        break;
                }
            }
            return rp;
        }

        /// <summary>
        /// Returns report printers whose device has the given dev_parent. Only printers whose
        /// dev_name matches a printer installed on the machine running this code are kept. If an
        /// exception occurs partway, the printers already added are still returned.
        /// </summary>
        public List<xReportPrinter> readReportPrinter(string parent)
        {
            string sqlString = "Select * from reportprinters Left Join devices on dev_id = rpd_devid Where dev_parent = '" + sqlEscape(parent) + "'";
            MySQLHelper dbSQL = null;
            DataTable dt = new DataTable();
            List<xReportPrinter> repPrinterList = new List<xReportPrinter>();

            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(sqlString);
                foreach (DataRow dr in dt.Rows)
                {
                    xReportPrinter rp = setReportPrinterClass(dr, dbSQL);
                    if (PrinterExists(rp.dev_name.Get()))
                    {
                        repPrinterList.Add(rp);

                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return repPrinterList;

        }

        /// <summary>
        /// Deletes a report printer and what points to it, in this order: its links, the soutlist
        /// and ooutlist entries for its device id, the reportprinters row, then the devices row.
        /// Each statement runs on its own. If one throws, the rest are skipped and the error is
        /// only logged; nothing is returned to the caller.
        /// </summary>
        public void deleteReportPrinter(xReportPrinter rp)
        {
            MySQLHelper dbSQL = null;
            string queryString = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                queryString = string.Format("Delete From xrptodocloc Where xdl_rpid={0}", rp.rpd_devid.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From soutlist Where so_devid={0}", rp.rpd_devid.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From ooutlist Where oo_devid={0}", rp.rpd_devid.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From reportprinters where rpd_id={0}", rp.rpd_id.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From devices Where dev_id={0}", rp.device.dev_id.Get());
                dbSQL.NonQuery(queryString);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }

        /// <summary>
        /// Loads the report printer attached to device id devid_. With fCheckExists true, the row
        /// is kept only when its dev_name is an installed printer; with false, it is always kept.
        /// If several rows match, the last one wins. Null means no row, not installed, or an error.
        /// </summary>
        public xReportPrinter readReportPrinter(int devid_, bool fCheckExists = true)
        {
            xReportPrinter thisPrinter = null;
            string sqlString = String.Format("Select * from reportprinters Left Join devices On dev_id = rpd_devid Where rpd_devid={0}", devid_);
            MySQLHelper dbSQL = null;
            DataTable dt = new DataTable();
            DataTable dt2 = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(sqlString);
                foreach (DataRow dr in dt.Rows)
                {
                    var lp = setReportPrinterClass(dr, dbSQL);
                    if (fCheckExists)
                    {
                        if (PrinterExists(lp.dev_name.Get()))
                        {
                            thisPrinter = setReportPrinterClass(dr, dbSQL);
                        }
                    }
                    else
                    {
                        thisPrinter = setReportPrinterClass(dr, dbSQL);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return thisPrinter;
        }

        public enum ePrinterLocation
        { All, Local, Remote }

        /// <summary>
        /// Loads report printers, optionally limited to Local or Remote devices by dev_location. A
        /// printer whose device is Local is kept only if it is installed on this machine; all
        /// others are kept as stored. Example: a Remote printer not installed here stays in the
        /// list, while a Local one not installed is dropped, also under All.
        /// </summary>
        public List<xReportPrinter> readReportPrinterAll(ePrinterLocation location = ePrinterLocation.All)
        {
            List<xReportPrinter> repPrinterList = new List<xReportPrinter>();
            MySQLHelper dbSQL = null;
            string sqlString = string.Empty;
            DataTable dt = new DataTable();
            DataTable dt2 = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();

                switch (location)
                {
                    case ePrinterLocation.All:
                        sqlString = "Select * from reportprinters Left Join devices On dev_id = rpd_devid ";
                        break;
                    case ePrinterLocation.Local:
                        sqlString = "Select * from reportprinters Left Join devices On dev_id = rpd_devid Where dev_location = " + Convert.ToInt32(DeviceLocation.Local);
                        break;
                    case ePrinterLocation.Remote:
                        sqlString = "Select * from reportprinters Left Join devices On dev_id = rpd_devid Where dev_location = " + Convert.ToInt32(DeviceLocation.Remote);
                        break;
                }
                dt = dbSQL.dtQuery(sqlString);
                foreach (DataRow dr in dt.Rows)
                {
                    var lp = setReportPrinterClass(dr, dbSQL);
                    if (lp.device.dev_location != DeviceLocation.Local || PrinterExists(lp.dev_name.Get()))
                    {
                        repPrinterList.Add(lp);
                    }

                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return repPrinterList;
        }


        /// <summary>
        /// Inserts or updates the reportprinters row by status, then saves each doctor and location
        /// link through the same helper. Links are written whatever the printer's status;
        /// saveReportDocs and saveReportLocs skip links that are neither New nor Delete. Returns 0
        /// unless an exception occurs, then -1, so a failed insert shows only as a null rpd_id.
        /// </summary>
        public int writeReportPrinter(xReportPrinter thisReportPrinter)
        {
            int rc = 0;
            MySQLHelper dbSQL = null;
            string dbString = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                switch (thisReportPrinter.status)
                {
                    case eStatus.New:
                        {
                            dbString = "Insert Into reportprinters ";
                            dbString = setReportPrinterQuery(dbString, true);
                            setReportPrinterParameters(thisReportPrinter, dbSQL);
                            // A -1 from InsertQuery is turned into a null rpd_id, so afterwards
                            // rpd_id holds either a real id or nothing.
                            thisReportPrinter.rpd_id.Set(dbSQL.InsertQuery(dbString));
                            if (thisReportPrinter.rpd_id.Get() == -1)
                            {
                                thisReportPrinter.rpd_id.Set(null);
                            }
                            else
                            {
                                thisReportPrinter.status = eStatus.Existing;
                            }
                            break;
                        }
                    case eStatus.Dirty:
                        {
                            dbString = "Update reportprinters ";
                            dbString = setReportPrinterQuery(dbString, false);
                            setReportPrinterParameters(thisReportPrinter, dbSQL);
                            if (dbSQL.NonQuery(dbString))
                            {
                                thisReportPrinter.status = eStatus.Existing;

                            }
                            break;
                        }
                }
                // Save doctors and locations
                foreach (xPhysician doc in thisReportPrinter.docList)
                {
                    // Each link is keyed by its own xdl_rpid, not by the printer row just written,
                    // so that field must already be filled on every New or Delete link.
                    saveReportDocs(doc, dbSQL, kvDeviceType.reportPrinter);
                }
                foreach (xLocation loc in thisReportPrinter.loclist)
                {
                    saveReportLocs(loc, dbSQL, kvDeviceType.reportPrinter);
                }

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                rc = -1;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return rc;
        }

        /// <summary>
        /// Same SET-list pattern as setDeviceQuery, for reportprinters. The Where on rpd_id is
        /// added only for updates.
        /// </summary>
        private string setReportPrinterQuery(string query, bool newflag)
        {

            query = String.Format("{0} set rpd_devid = @Devid,", query);
            query = String.Format("{0} rpd_auto = @Auto,", query);
            query = String.Format("{0} rpd_flags = @Flags,", query);
            query = String.Format("{0} rpd_dt = @DT,", query);
            query += " rpd_regname = @RegName,";
            query += " rpd_regvalue = @RegValue,";
            query += " rpd_regset = @RegSet";


            if (!newflag)
            {
                query = string.Format("{0} Where rpd_id=@ID", query);
            }
            return query;
        }


        private void setReportPrinterParameters(xReportPrinter thisPrinter, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Devid", thisPrinter.rpd_devid.Get());
            dbSQL.command.Parameters.AddWithValue("@Auto", thisPrinter.rpd_auto.Get());
            dbSQL.command.Parameters.AddWithValue("@Flags", thisPrinter.rpd_flags.Get());
            dbSQL.command.Parameters.AddWithValue("@DT", thisPrinter.rpd_dt.Get());
            dbSQL.command.Parameters.AddWithValue("@RegName", thisPrinter.rpd_regname.Get());
            dbSQL.command.Parameters.AddWithValue("@RegValue", thisPrinter.rpd_regvalue.Get());
            dbSQL.command.Parameters.AddWithValue("@RegSet", thisPrinter.rpd_regset.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", thisPrinter.rpd_id.Get());
        }

        /// <summary>
        /// Compares the name with each printer installed on the local machine using exact,
        /// case-sensitive string equality. A null or unmatched name returns false.
        /// </summary>
        public bool PrinterExists(string printername)
        {
            for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++)
            {
                if (System.Drawing.Printing.PrinterSettings.InstalledPrinters[i] == printername)
                {
                    return true;
                }
            }
            return false;
        }

       #region File IO 

        public List<xFileIO> readFileIo(string parent)
        {
            string sqlString = "Select * from reportprinters Left Join devices on dev_id = rpd_devid Where dev_parent = '" + sqlEscape(parent) + "'";
            MySQLHelper dbSQL = null;
            DataTable dt = new DataTable();
            List<xFileIO> repPrinterList = new List<xFileIO>();

            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(sqlString);
                foreach (DataRow dr in dt.Rows)
                {
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return repPrinterList;

        }

        /// <summary>
        /// Same delete order and keys as deleteReportPrinter, applied to the report printer fields
        /// an xFileIO carries.
        /// </summary>
        public void deleteFileIo(xFileIO rp)
        {
            MySQLHelper dbSQL = null;
            string queryString = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                queryString = string.Format("Delete From xrptodocloc Where xdl_rpid={0}", rp.rpd_devid.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From soutlist Where so_devid={0}", rp.rpd_devid.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From ooutlist Where oo_devid={0}", rp.rpd_devid.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From reportprinters where rpd_id={0}", rp.rpd_id.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From devices Where dev_id={0}", rp.device.dev_id.Get());
                dbSQL.NonQuery(queryString);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }

        /// <summary>
        /// Loads one file-output printer by its fileio idx. idx is an int, so interpolating it adds
        /// only a number to the text. The WHERE on f.idx drops rows where the fileio join found
        /// nothing, so only report printers with a fileio row can match. Only the first row is
        /// mapped; null means not found or an error.
        /// </summary>
        public xFileIO readFileIo(int idx)
        {
            xFileIO thisPrinter = null;
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();

                string sqlString = $@"
SELECT
    r.*, f.*, d.*
FROM reportprinters r
LEFT JOIN fileio f ON f.rpidx = r.rpd_id
LEFT JOIN devices d ON d.dev_id = r.rpd_devid
WHERE f.idx = {idx} 
";


                var dt = dbSQL.dtQuery(sqlString);
                if (dt.Rows.Count != 0)
                {
                    thisPrinter = setFileIoPrinterClass(dt.Rows[0], dbSQL);
                }
        
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return thisPrinter;
        }

 
        /// <summary>
        /// The IS NOT NULL filter keeps just the report printers that have a fileio row. Each row
        /// becomes one xFileIO, with its links loaded on the same helper before it disconnects.
        /// </summary>
        public List<xFileIO> readFileIoAll()
        {
            List<xFileIO> repPrinterList = new List<xFileIO>();
            MySQLHelper dbSQL = null;
           

            try
            {
                dbSQL = new MySQLHelper();

                string sqlString = @"
SELECT
        r.*, f.*, d.*
FROM reportprinters r
LEFT JOIN fileio f ON f.rpidx = r.rpd_id
LEFT JOIN devices d ON d.dev_id = r.rpd_devid
WHERE f.idx IS NOT NULL      
";

                var dt = dbSQL.dtQuery(sqlString);
                foreach (DataRow dr in dt.Rows)
                {
                    repPrinterList.Add(setFileIoPrinterClass(dr, dbSQL));
                 

                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return repPrinterList;
        }

        /// <summary>
        /// Fills the same report printer fields, device and links as setReportPrinterClass, keyed
        /// the same way by rpd_devid. It then adds the file path, user name, password and domain
        /// columns, read with ToDbString.
        /// </summary>
        private xFileIO setFileIoPrinterClass(DataRow dr, MySQLHelper dbSQL)
        {

            xFileIO rp = new xFileIO();

            rp.rpd_id.Set(dr["rpd_id"]);
            rp.rpd_devid.Set(dr["rpd_devid"]);
            rp.dev_name.Set(dr["dev_name"]);
            rp.rpd_auto.Set(dr["rpd_auto"]);
            rp.rpd_flags.Set(dr["rpd_flags"]);
            rp.rpd_dt.Set(dr["rpd_dt"]);
            rp.rpd_regname.Set(dr["rpd_regname"]);
            rp.rpd_regvalue.Set(dr["rpd_regvalue"]);
            rp.rpd_regset.Set(dr["rpd_regset"]);
            rp.device = setupDeviceClass(dr);

            string queryString = string.Format("Select * From xrptodocloc Where xdl_rpid={0}", rp.rpd_devid.Get());
            DataTable dt = dbSQL.dtQuery(queryString);
            foreach (DataRow r in dt.Rows)
            {
                DocLocType type = (DocLocType)r["xdl_type"];
                switch (type)
                {
                    case DocLocType.Doctor:
                        xPhysician doc = new xPhysician();
                        doc.xdl_rpid.Set(r["xdl_rpid"]);
                        doc.xdl_dlid.Set(r["xdl_dlid"]);
                        doc.xdl_type = DocLocType.Doctor;
                        doc.status = eStatus.Existing;

                        rp.docList.Add(doc);
                        break;

                    case DocLocType.Location:
                        xLocation loc = new xLocation();
                        loc.xdl_rpid.Set(r["xdl_rpid"]);
                        loc.xdl_dlid.Set(r["xdl_dlid"]);
                        loc.xdl_type = DocLocType.Location;
                        loc.status = eStatus.Existing;

                        rp.loclist.Add(loc);
                        break;
                }
            }

            // File IO added
            rp.filepath.Set( dr.ToDbString("filepath"));
            rp.username.Set(dr.ToDbString("username"));
            rp.password.Set(dr.ToDbString("password"));
            rp.domain.Set(dr.ToDbString("domain"));

            return rp;
        }

        /// <summary>
        /// Saves an xFileIO in two steps. First writeReportPrinter stores the reportprinters row
        /// and links through its own helper; then the fileio row is inserted or updated here. For
        /// New, the insert uses the rpd_id just set by writeReportPrinter. Returns the fileio idx
        /// on success, and -1 on failure, on an exception, or when the status is neither New nor
        /// Dirty.
        /// </summary>
        public int writeFileIo(xFileIO dto_)
        {
            int rc = -1;
            MySQLHelper dbSQL = null;
            string dbString = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                switch (dto_.status)
                {
                   

                    case eStatus.New:
                        {
                            // Insert the report printer record
                            var result = writeReportPrinter(dto_);

                            dbString = @"
INSERT INTO
    fileio
SET rpidx = @RPidx,
filepath = @Filepath,
username = @Username,
password = @Password
";

                            // The static clearParameters on MySQLHelper resets this helper's
                            // command before the four fileio values are bound.
                            MySQLHelper.clearParameters(dbSQL);
                            dbSQL.command.Parameters.AddWithValue("@RPidx", dto_.rpd_id.Get());
                            dbSQL.command.Parameters.AddWithValue("@Filepath", dto_.filepath.Get());
                            dbSQL.command.Parameters.AddWithValue("@Username", dto_.username.Get());
                            dbSQL.command.Parameters.AddWithValue("@Password", dto_.password.Get());


                            dto_.idx.Set(dbSQL.InsertQuery(dbString));
                            // Only a positive idx counts as success. Anything else, including -1
                            // from InsertQuery, leaves rc at -1 and the status as
                            // writeReportPrinter left it.
                            if (dto_.idx.Get() > 0)
                            {
                                dto_.status = eStatus.Existing;
                                rc = dto_.idx.Get().Value;
                            }
                            break;
                        }
                    case eStatus.Dirty:
                        {
                            // Update the report printer record
                            writeReportPrinter(dto_);

                            dbString = @"
UPDATE
    fileio
SET 
    rpidx = @RPidx,
    filepath = @Filepath,
    username = @Username,
    password = @Password
WHERE idx = @IDX
";
                            // Now update the file IO record...
                            MySQLHelper.clearParameters(dbSQL);
                            dbSQL.command.Parameters.AddWithValue("@RPidx", dto_.rpd_id.Get());
                            dbSQL.command.Parameters.AddWithValue("@Filepath", dto_.filepath.Get());
                            dbSQL.command.Parameters.AddWithValue("@Username", dto_.username.Get());
                            dbSQL.command.Parameters.AddWithValue("@Password", dto_.password.Get());
                            // @IDX binds the fileio idx already held by the object, so a Dirty
                            // object needs the idx from readFileIo or from an earlier insert.
                            dbSQL.command.Parameters.AddWithValue("@IDX", dto_.idx.Get());

                            if (dbSQL.NonQuery(dbString))
                            {
                                dto_.status = eStatus.Existing;
                                rc = dto_.idx.Get().Value;
                            }

                            break;
                        }
                }
     
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                rc = -1;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return rc;
        }
        #endregion;
        #region Label Printers
        /// <summary>
        /// Loads every label printer and its location links with one query. The two LEFT JOINs give
        /// one row per printer-and-link pair, or one row with null link columns when a printer has
        /// no links. Rows are grouped by lpd_id in memory: the first row of each group supplies the
        /// printer and device fields, and every row with a link adds a location. Example: printer 5
        /// with two links yields two rows and one printer with two locations.
        /// </summary>
        public List<xLabelPrinter> readLabelPrinterAll()
        {
            List<xLabelPrinter> lblList = new List<xLabelPrinter>();
            MySQLHelper dbSQL = null;
            String sqlString = String.Empty;
            DataTable dt = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                sqlString = "SELECT * \r\nFROM labels\r\nLEFT JOIN devices ON dev_id = lpd_devid\r\nLEFT JOIN xltodocloc ON xlp_lpid = lpd_id";
                dt = dbSQL.dtQuery(sqlString);
                // Distinct on an anonymous type compares by value, so each lpd_id appears once, in
                // the order first seen.
                var lst2 = dt.AsEnumerable().Select(r => new { lid = r.Field<int>("lpd_id") }).Distinct().ToList();
                foreach (var itm in lst2)
                {
                    // CopyToDataTable throws on an empty sequence, but every id here came from dt,
                    // so each filter finds at least one row.
                    var dtFiltered = dt.AsEnumerable().Where(r => (r.Field<int>("lpd_id") == itm.lid)).CopyToDataTable();

                    DataRow dr = dtFiltered.Rows[0];
                    xLabelPrinter lpd = new xLabelPrinter();
                    lpd.lpd_id.Set(dr.ToInt("lpd_id"));
                    lpd.lpd_devid.Set(dr.ToInt("lpd_devid"));
                    lpd.lpd_model.Set(dr.ToDbString("lpd_model"));
                    lpd.device = setupDeviceClass(dr);
                    lpd.status = eStatus.Existing;
                    lblList.Add(lpd);

                    foreach (DataRow l in dtFiltered.Rows)
                    {
                        // If ther is a Doc Id then add it to the list
                        if (l.ToInt("xlp_lpid") != null)
                        {
                            // Links loaded from the database are marked Existing, so
                            // writeLabelPrinter leaves them alone until their status changes.
                            xLabelPrinterLocations xloc = new xLabelPrinterLocations()
                            {
                                xlp_lpid = l.ToInt("xlp_lpid").Value,
                                xlp_type = (DocLocType)l.ToInt("xlp_type").Value,
                                xlp_dlid = l.ToInt("xlp_dlid").Value,
                                Status = eStatus.Existing
                            };
                            lpd.locationList.Add(xloc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return lblList;
        }

        /// <summary>
        /// Deletes the location links first, then the labels row, then its devices row. A failing
        /// statement stops the rest and is only logged.
        /// </summary>
        public void deleteLabelPrinter(xLabelPrinter pr)
        {
            MySQLHelper dbSQL = null;
            string queryString = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                queryString = string.Format("Delete From xltodocloc Where xlp_lpid = {0}", pr.lpd_id.Get());
                dbSQL.NonQuery(queryString);

                queryString = string.Format("Delete From labels where lpd_id={0}", pr.lpd_id.Get());
                dbSQL.NonQuery(queryString);

                queryString = string.Format("Delete From devices Where dev_id={0}", pr.device.dev_id.Get());
                dbSQL.NonQuery(queryString);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }

        /// <summary>
        /// Loads every label printer and returns the first with a matching lpd_id. Returns null
        /// when none matches or the load failed.
        /// </summary>
        public xLabelPrinter readLabelPrinter(int id)
        {
            var lbs = readLabelPrinterAll();

            return lbs.Find(l => (l.lpd_id.Get() == id));
        }

        /// <summary>
        /// Same full load, matched on the device's dev_Alias with exact, case-sensitive string
        /// equality.
        /// </summary>
        public xLabelPrinter readLabelPrinter(string alias)
        {
            var lbs = readLabelPrinterAll();

            return lbs.Find(l => (l.device.dev_Alias == alias));
        }

        /// <summary>
        /// Inserts or updates the labels row by status, then applies each location link's status on
        /// the same helper: New inserts, Dirty updates, Delete removes. Links are handled only when
        /// the printer statement succeeded. Returns 0 unless an exception occurs, then -1.
        /// </summary>
        public int writeLabelPrinter(xLabelPrinter thisLabelPrinter)
        {
            int rc = 0;
            MySQLHelper dbSQL = null;
            string dbString = String.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                switch (thisLabelPrinter.status)
                {
                    case eStatus.New:
                        {
                            dbString = "Insert Into labels ";
                            dbString = setLabelPrinterQuery(dbString, true);
                            setLabelPrinterParameters(thisLabelPrinter, dbSQL);
                            thisLabelPrinter.lpd_id.Set(dbSQL.InsertQuery(dbString));
                            // A -1 from InsertQuery becomes a null lpd_id, and all link work is
                            // skipped.
                            if (thisLabelPrinter.lpd_id.Get() == -1)
                            {
                                thisLabelPrinter.lpd_id.Set(null);
                            }
                            else
                            {
                                thisLabelPrinter.status = eStatus.Existing;

                                foreach (var loc in thisLabelPrinter.locationList)
                                {
                                    switch (loc.Status)
                                    {
                                        case eStatus.New:
                                            // New links take the printer id just assigned, so
                                            // links added before the first save point at the new
                                            // row.
                                            loc.xlp_lpid = thisLabelPrinter.lpd_id.Get().Value;
                                            // setLableLocation builds the text and binds the
                                            // parameters in one call, replacing those of the
                                            // printer statement. It must therefore run right
                                            // before the statement it feeds.
                                            dbSQL.InsertQuery(setLableLocation(loc, dbSQL, "Insert Into xltodocloc ", true));
                                            break;
                                        case eStatus.Dirty:
                                            dbSQL.NonQuery(setLableLocation(loc, dbSQL, "Update xltodocloc ", false));
                                            break;
                                        case eStatus.Delete:
                                            // A link has no id of its own; it is matched by
                                            // printer id, type and linked id together.
                                            dbString = "Delete From xltodocloc Where xlp_lpid = @Pid And xlp_type = @LpType And xlp_dlid = @LpLid";
                                            clearParameters(dbSQL);
                                            dbSQL.command.Parameters.AddWithValue("@Pid", loc.xlp_lpid);
                                            dbSQL.command.Parameters.AddWithValue("@LpType", loc.xlp_type);
                                            dbSQL.command.Parameters.AddWithValue("@LpLid", loc.xlp_dlid);
                                            dbSQL.NonQuery(dbString);
                                            break;
                                    }
                                }

                            }
                            break;
                        }
                    case eStatus.Dirty:
                        {
                            dbString = "Update labels ";
                            dbString = setLabelPrinterQuery(dbString, false);
                            setLabelPrinterParameters(thisLabelPrinter, dbSQL);
                            if (dbSQL.NonQuery(dbString))
                            {
                                thisLabelPrinter.status = eStatus.Existing;
                                foreach (var loc in thisLabelPrinter.locationList)
                                {
                                    switch (loc.Status)
                                    {
                                        case eStatus.New:
                                            // On the update path lpd_id already exists, so New
                                            // links take the stored id.
                                            loc.xlp_lpid = thisLabelPrinter.lpd_id.Get().Value;
                                            dbSQL.InsertQuery(setLableLocation(loc, dbSQL, "Insert Into xltodocloc ", true));
                                            break;
                                        case eStatus.Dirty:
                                            dbSQL.NonQuery(setLableLocation(loc, dbSQL, "Update xltodocloc ", false));
                                            break;
                                        case eStatus.Delete:
                                            dbString = "Delete From xltodocloc Where xlp_lpid = @Pid And xlp_type = @LpType And xlp_dlid = @LpLid";
                                            clearParameters(dbSQL);
                                            dbSQL.command.Parameters.AddWithValue("@Pid", loc.xlp_lpid);
                                            dbSQL.command.Parameters.AddWithValue("@LpType", loc.xlp_type);
                                            dbSQL.command.Parameters.AddWithValue("@LpLid", loc.xlp_dlid);
                                            dbSQL.NonQuery(dbString);
                                            break;
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                rc = -1;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return rc;
        }
        /// <summary>
        /// Builds the SET part and fills its parameters. For updates a WHERE on the same three
        /// values is added.
        /// </summary>
        private string setLableLocation(xLabelPrinterLocations loc_, MySQLHelper dbSQL, string query, bool fNew)
        {
            query = String.Format("{0} Set xlp_lpid = @Pid,", query);
            query = String.Format("{0} xlp_type = @LpType,", query);
            query = String.Format("{0} xlp_dlid = @LpLid", query);
            if (!fNew)
            {
                query = string.Format("{0} Where xlp_lpid = @Pid And xlp_type = @LpType And xlp_dlid = @LpLid", query);
            }

            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Pid", loc_.xlp_lpid);
            dbSQL.command.Parameters.AddWithValue("@LpType", loc_.xlp_type);
            dbSQL.command.Parameters.AddWithValue("@LpLid", loc_.xlp_dlid);
            return query;
        }


        /// <summary>
        /// SET-list builder for labels. The Where on lpd_id is added only for updates.
        /// </summary>
        private string setLabelPrinterQuery(string query, bool newflag)
        {

            query = String.Format("{0} set lpd_devid = @Devid,", query);
            query = String.Format("{0} lpd_model = @Model", query);
            if (!newflag)
            {
                query = string.Format("{0} Where lpd_id=@ID", query);
            }
            return query;
        }

        private void setLabelPrinterParameters(xLabelPrinter thisPrinter, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Devid", thisPrinter.lpd_devid.Get());
            dbSQL.command.Parameters.AddWithValue("@Model", thisPrinter.lpd_model.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", thisPrinter.lpd_id.Get());
        }
        #endregion
        #region Fax Printers
        /// <summary>
        /// Loads one fax printer by fax_id with its device fields, then its doctor and location
        /// links from xfptodocloc, keyed by fax_id. Each link's xdl_rpid is set to fax_id, the key
        /// saveReportDocs and saveReportLocs use for the fax table. If several rows match, the last
        /// one wins; null means not found or an error.
        /// </summary>
        public xFaxPrinter readFaxPrinter(int idx)
        {
            MySQLHelper dbSQL = null;
            xFaxPrinter localPrinter = null;
            string sqlString = string.Empty;
            DataTable dt = new DataTable();
            DataTable dt2 = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();

                sqlString = string.Format("Select * from faxes Left Join devices On dev_id = fax_devid Where fax_id={0}", idx);

                dt = dbSQL.dtQuery(sqlString);
                foreach (DataRow dr in dt.Rows)
                {
                    localPrinter = new xFaxPrinter();

                    localPrinter.fax_id.Set(dr["fax_id"]);
                    localPrinter.fax_devid.Set(dr["fax_devid"]);
                    localPrinter.fax_auto.Set(dr["fax_auto"]);
                    localPrinter.fax_flags.Set(dr["fax_flags"]);
                    localPrinter.fax_port.Set(dr["fax_port"]);
                    localPrinter.fax_dt.Set(dr["fax_dt"]);
                    localPrinter.device = setupDeviceClass(dr);

                    sqlString = string.Format("Select * From xfptodocloc Where xdlf_fpid={0}", localPrinter.fax_id.Get());
                    dt2 = dbSQL.dtQuery(sqlString);
                    foreach (DataRow r in dt2.Rows)
                    {
                        // Direct unboxing cast, so xdlf_type must come back as the enum's
                        // underlying integer type. Any other type raises an exception that the
                        // outer catch logs.
                        switch ((DocLocType)r["xdlf_type"])
                        {
                            case DocLocType.Doctor:
                                {
                                    xPhysician doc = new xPhysician();
                                    doc.xdl_rpid.Set(localPrinter.fax_id.Get());
                                    doc.xdl_dlid.Set(r["xdlf_dlid"]);
                                    doc.xdl_type = DocLocType.Doctor;
                                    doc.status = eStatus.Existing;
                                    localPrinter.docList.Add(doc);

                                    break;
                                }
                            case DocLocType.Location:
                                {
                                    xLocation loc = new xLocation();
                                    loc.xdl_rpid.Set(localPrinter.fax_id.Get());
                                    loc.xdl_dlid.Set(r["xdlf_dlid"]);
                                    loc.xdl_type = DocLocType.Location;
                                    loc.status = eStatus.Existing;
                                    localPrinter.locList.Add(loc);
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return localPrinter;
        }

        /// <summary>
        /// Loads every fax printer with its device, copies the device name into dev_name, and loads
        /// its links on the same helper. Each printer is added to the list before its links are
        /// read; the list holds the same object, so the links still appear there. On an exception,
        /// the printers already added are returned.
        /// </summary>
        public List<xFaxPrinter> readFaxPrinterAll() 
        {
            List<xFaxPrinter> faxList = new List<xFaxPrinter>();
            MySQLHelper dbSQL = null;
            string sqlString = string.Empty;
            DataTable dt = new DataTable();
            DataTable dt2 = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();

                sqlString = "Select * from faxes Left Join devices On dev_id = fax_devid ";
                dt = dbSQL.dtQuery(sqlString);
                foreach (DataRow dr in dt.Rows)
                {
                    xFaxPrinter localPrinter = new xFaxPrinter();

                    localPrinter.fax_id.Set(dr["fax_id"]);
                    localPrinter.fax_devid.Set(dr["fax_devid"]);
                    localPrinter.fax_auto.Set(dr["fax_auto"]);
                    localPrinter.fax_flags.Set(dr["fax_flags"]);
                    localPrinter.fax_port.Set(dr["fax_port"]);
                    localPrinter.fax_dt.Set(dr["fax_dt"]);
                    localPrinter.device = setupDeviceClass(dr);
                    localPrinter.dev_name.Set(localPrinter.device.dev_name.Get());
                    
                    faxList.Add(localPrinter);

                    sqlString = string.Format("Select * From xfptodocloc Where xdlf_fpid={0}", localPrinter.fax_id.Get());
                    dt2 = dbSQL.dtQuery(sqlString);
                    foreach (DataRow r in dt2.Rows)
                    {
                        switch ((DocLocType)r["xdlf_type"])
                        {
                            case DocLocType.Doctor:
                                {
                                    xPhysician doc = new xPhysician();
                                    doc.xdl_rpid.Set(localPrinter.fax_id.Get());
                                    doc.xdl_dlid.Set(r["xdlf_dlid"]);
                                    doc.xdl_type = DocLocType.Doctor;
                                    doc.status = eStatus.Existing;
                                    localPrinter.docList.Add(doc);

                                    break;
                                }
                            case DocLocType.Location:
                                {
                                    xLocation loc = new xLocation();
                                    loc.xdl_rpid.Set(localPrinter.fax_id.Get());
                                    loc.xdl_dlid.Set(r["xdlf_dlid"]);
                                    loc.xdl_type = DocLocType.Location;
                                    loc.status = eStatus.Existing;
                                    localPrinter.locList.Add(loc);
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return faxList;
        }

        /// <summary>
        /// Deletes, in order: the fax's links, its soutlist and ooutlist entries by device id, the
        /// faxes row, queued faxes addressed to its device guid, and finally the devices row.
        /// Statements run one at a time; a failure stops the rest and is only logged.
        /// </summary>
        public void deleteFaxPrinter(xFaxPrinter fp)
        {
            MySQLHelper dbSQL = null;
            string queryString = string.Empty;
            try
            {
                dbSQL = new MySQLHelper();

                queryString = string.Format("Delete From xfptodocloc Where xdlf_fpid={0}", fp.fax_id.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From soutlist Where so_devid={0}", fp.device.dev_id.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From ooutlist Where oo_devid={0}", fp.device.dev_id.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From faxes where fax_id={0}", fp.fax_id.Get());
                dbSQL.NonQuery(queryString);
                queryString = "Delete From faxque Where fax_destdevice=@DestDev";
                // The guid is bound as a parameter rather than formatted into the text.
                dbSQL.command.Parameters.AddWithValue("@DestDev", fp.device.dev_guid.Get());
                dbSQL.NonQuery(queryString);
                queryString = string.Format("Delete From devices Where dev_id={0}", fp.device.dev_id.Get());
                dbSQL.NonQuery(queryString);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
        }

        /// <summary>
        /// Same flow as writeReportPrinter, on the faxes table: insert or update by status, a null
        /// fax_id after a failed insert, then links saved into xfptodocloc. Returns 0 unless an
        /// exception occurs, then -1.
        /// </summary>
        public int writeFaxPrinter(xFaxPrinter thisFaxPrinter)
        {
            int rc = 0;
            MySQLHelper dbSQL = null;
            string dbString = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                switch (thisFaxPrinter.status)
                {
                    case eStatus.New:
                        {
                            dbString = "Insert Into faxes ";
                            dbString = setFaxPrinterQuery(dbString, true);
                            setFaxPrinterParameters(thisFaxPrinter, dbSQL);
                            thisFaxPrinter.fax_id.Set(dbSQL.InsertQuery(dbString));
                            if (thisFaxPrinter.fax_id.Get() == -1)
                            {
                                thisFaxPrinter.fax_id.Set(null);
                            }
                            else
                            {
                                thisFaxPrinter.status = eStatus.Existing;
                            }
                            break;
                        }
                    case eStatus.Dirty:
                        {
                            dbString = "Update faxes ";
                            dbString = setFaxPrinterQuery(dbString, false);
                            setFaxPrinterParameters(thisFaxPrinter, dbSQL);
                            if (dbSQL.NonQuery(dbString))
                            {
                                thisFaxPrinter.status = eStatus.Existing;
                            }
                            break;
                        }
                }
                // Save doctors and locations
                foreach (xPhysician doc in thisFaxPrinter.docList)
                {
                    saveReportDocs(doc, dbSQL, kvDeviceType.Fax);
                }
                foreach (xLocation loc in thisFaxPrinter.locList)
                {
                    saveReportLocs(loc, dbSQL, kvDeviceType.Fax);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                rc = -1;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return rc;
        }

        /// <summary>
        /// SET-list builder for faxes. Only updates get the Where on fax_id.
        /// </summary>
        private string setFaxPrinterQuery(string query, bool newflag)
        {

            query = string.Format("{0} set fax_devid = @Devid,", query);
            query = string.Format("{0} fax_auto = @Auto,", query);
            query = string.Format("{0} fax_flags = @Flags,", query);
            query = string.Format("{0} fax_port = @Port,", query);
            query = string.Format("{0} fax_dt = @DT", query);

            if (!newflag)
            {
                query = string.Format("{0} Where fax_id=@ID", query);
            }
            return query;
        }

        private void setFaxPrinterParameters(xFaxPrinter thisPrinter, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Devid", thisPrinter.fax_devid.Get());
            dbSQL.command.Parameters.AddWithValue("@Auto", thisPrinter.fax_auto.Get());
            dbSQL.command.Parameters.AddWithValue("@Flags", thisPrinter.fax_flags.Get());
            dbSQL.command.Parameters.AddWithValue("@Port", thisPrinter.fax_port.Get());
            dbSQL.command.Parameters.AddWithValue("@DT", thisPrinter.fax_dt.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", thisPrinter.fax_id.Get());
        }
        #endregion


        private string setdoclocQuery(string query, bool newflag, kvDeviceType etype)
        {
            switch (etype)
            {
                case kvDeviceType.reportPrinter:
                    query = String.Format("{0} Set xdl_rpid = @Rpid,", query);
                    query = String.Format("{0} xdl_type = @Type,", query);
                    query = String.Format("{0} xdl_dlid = @ID", query);
                    if (!newflag)
                    {
                        query = string.Format("{0} Where xdl_rpid=@Rpid AND xdl_type = @Type AND xdl_dlid = @ID", query);
                    }
                    break;
                case kvDeviceType.Fax:
                    query = String.Format("{0} Set xdlf_fpid = @Rpid,", query);
                    query = String.Format("{0} xdlf_type = @Type,", query);
                    query = String.Format("{0} xdlf_dlid = @ID", query);
                    if (!newflag)
                    {
                        query = string.Format("{0} Where xdlf_fpid=@Rpid AND xdlf_type = @Type AND xdlf_dlid = @ID", query);
                    }
                    break;
            }
            return query;
        }
        /// <summary>
        /// Writes one location link for a report printer or fax. New inserts, Delete removes by all
        /// three key values, and any other status does nothing. Any type other than reportPrinter
        /// goes to the fax table. The key comes from xdl_rpid, which the read methods fill with
        /// rpd_devid for report printers and with fax_id for faxes.
        /// </summary>
        private void saveReportLocs(xLocation thisLoc, MySQLHelper dbSQL, kvDeviceType etype)
        {
            string dbString = string.Empty;

            switch (thisLoc.status)
            {
                case eStatus.New:
                    if (etype == kvDeviceType.reportPrinter)
                    {
                        dbString = "Insert Into xrptodocloc ";
                        dbString = setdoclocQuery(dbString, true, kvDeviceType.reportPrinter);
                    }
                    else
                    {
                        dbString = "Insert Into xfptodocloc ";
                        dbString = setdoclocQuery(dbString, true, kvDeviceType.Fax);
                    }
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Rpid", thisLoc.xdl_rpid.Get());
                    dbSQL.command.Parameters.AddWithValue("@Type", thisLoc.xdl_type);
                    dbSQL.command.Parameters.AddWithValue("@ID", thisLoc.xdl_dlid.Get());
                    dbSQL.InsertQuery(dbString);
                    break;
                case eStatus.Delete:
                    if (etype == kvDeviceType.reportPrinter)
                    {
                        dbString = "Delete From xrptodocloc Where xdl_rpid=@Rpid AND xdl_type = @Type AND xdl_dlid = @ID ";
                    }
                    else
                    {
                        dbString = "Delete From xfptodocloc Where xdlf_fpid=@Rpid AND xdlf_type = @Type AND xdlf_dlid = @ID ";
                    }
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Rpid", thisLoc.xdl_rpid.Get());
                    dbSQL.command.Parameters.AddWithValue("@Type", thisLoc.xdl_type);
                    dbSQL.command.Parameters.AddWithValue("@ID", thisLoc.xdl_dlid.Get());
                    dbSQL.NonQuery(dbString);
                    break;
            }
        }
        /// <summary>
        /// Same rules as saveReportLocs, for doctor links. Doctor and location links share one
        /// table per device type and differ only in the xdl_type value they carry.
        /// </summary>
        private void saveReportDocs(xPhysician thisDoc, MySQLHelper dbSQL, kvDeviceType etype)
        {
            string dbString = string.Empty;

            switch (thisDoc.status)
            {
                case eStatus.New:
                    if (etype == kvDeviceType.reportPrinter)
                    {
                        dbString = "Insert Into xrptodocloc ";
                        dbString = setdoclocQuery(dbString, true, kvDeviceType.reportPrinter);
                    }
                    else
                    {
                        dbString = "Insert Into xfptodocloc ";
                        dbString = setdoclocQuery(dbString, true, kvDeviceType.Fax);
                    }
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Rpid", thisDoc.xdl_rpid.Get());
                    dbSQL.command.Parameters.AddWithValue("@Type", thisDoc.xdl_type);
                    dbSQL.command.Parameters.AddWithValue("@ID", thisDoc.xdl_dlid.Get());
                    dbSQL.InsertQuery(dbString);
                    break;
                case eStatus.Delete:
                    if (etype == kvDeviceType.reportPrinter)
                    {
                        dbString = "Delete From xrptodocloc Where xdl_rpid=@Rpid AND xdl_type = @Type AND xdl_dlid = @ID ";
                    }
                    else
                    {
                        dbString = "Delete From xfptodocloc Where xdlf_fpid=@Rpid AND xdlf_type = @Type AND xdlf_dlid = @ID ";
                    }
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Rpid", thisDoc.xdl_rpid.Get());
                    dbSQL.command.Parameters.AddWithValue("@Type", thisDoc.xdl_type);
                    dbSQL.command.Parameters.AddWithValue("@ID", thisDoc.xdl_dlid.Get());
                    dbSQL.NonQuery(dbString);
                    break;
            }
        }

    }
}
