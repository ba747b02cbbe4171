/*
 * Persists e-mail settings in the emailserver, email, emaillog and devices tables through
 * MySQLHelper, using a new helper for each public call and disconnecting it in finally. Each save
 * method switches on the object's eStatus: New builds an INSERT with a SET clause, Dirty builds an
 * UPDATE keyed by an id, and Delete, where handled, issues a DELETE. Each query builder has a
 * matching parameter binder, which must run on the same helper before execution. Mail servers are
 * tied to a row in devices: createNewDevice makes one whenever device_id is missing. Read methods
 * map DataRows into eMailServer, eMail and eMailLog objects marked Existing, and errors are mostly
 * logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Linq;

using System.Data.OleDb;
using System.Data.SqlClient;
using xEngine.Framework;
using xEngine.Connector.ServerSocket;

namespace peldaBex
{
    public class eMailHelper
    {
        /// <summary>
        /// Returns false when the insert yields -1 or an exception is caught; Dirty, Delete and
        /// Existing otherwise leave the result true.
        /// </summary>
        public bool saveEmailServer(eMailServer server_)
        {
            MySQLHelper dbSQL = null;
            bool nRetVal = true;
            string query = string.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                switch (server_.status)
                {
                    case eStatus.New:
                        // The device is created first so that the @DeviceId parameter bound next
                        // already holds the new device's id.
                        createNewDevice(server_);
                        query = "Insert Into emailserver ";
                        query = seteMailServerQuery(query, true);
                        // This is the parameter-binding overload, not the string builder; it needs
                        // the same dbSQL that executes the query.
                        seteMailServerQuery(server_, dbSQL);
                        server_.idx.Set(dbSQL.InsertQuery(query));
                        // A -1 insert result clears idx and keeps the status New, so the object
                        // still looks unsaved to the next call.
                        if (server_.idx.Get() == -1)
                        {
                            server_.idx.Set(null);
                            nRetVal = false;
                        }
                        else
                        {
                            server_.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        // A Dirty server without a device gets one before the update, so @DeviceId
                        // is written with the new id.
                        if( !server_.device_id.Get().HasValue)
                        {
                            createNewDevice(server_);
                        }
                        query = "Update emailserver ";
                        query = seteMailServerQuery(query, false);
                        seteMailServerQuery(server_, dbSQL);
                        // The status moves to Existing only when NonQuery reports success;
                        // otherwise it stays Dirty.
                        if (dbSQL.NonQuery(query))
                        {
                            server_.status = eStatus.Existing;
                        }
                        break;
                    // No database work happens for Delete or Existing; rows are removed through
                    // deleteEmailServer instead.
                    case eStatus.Delete:
                        break;
                    case eStatus.Existing:
                        break;
                }
                return nRetVal;
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                return false;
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
        /// Removes the emailserver row first and then the devices row, both matched by the server's
        /// device_id; a failure is logged and skips any delete not yet run.
        /// </summary>
        public void deleteEmailServer(eMailServer server_)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = string.Format("Delete From emailserver Where device_id = {0}", server_.device_id.Get());
                dbSQL.NonQuery(query);
                query = string.Format("Delete From devices Where dev_id = {0}", server_.device_id.Get());
                dbSQL.NonQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", ex.Message.ToString());
                return;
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
        /// Reads only the first row of the whole emailserver table and returns null when the table
        /// is empty or an error occurs before the object is created.
        /// </summary>
        public eMailServer readEmailServer()
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty;
            eMailServer server_ = null;
            DataTable infoTable_ = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                query = "Select * from emailserver ";
                infoTable_ = dbSQL.dtQuery(query);
                // Returning here still runs the finally block, so the helper is disconnected.
                if (infoTable_.Rows.Count == 0) return null;
                server_ = new eMailServer();
                DataRow drow_ = infoTable_.Rows[0];
                server_.idx.Set(drow_["idx"]);
                server_.device_id.Set(drow_["device_id"]);
                server_.name.Set(drow_["name"]);
                server_.emailaddress.Set(drow_["emailaddress"]);
                server_.server.Set(drow_["server"]);
                server_.port.Set(drow_["port"]);
                server_.username.Set(drow_["username"]);
                server_.password.Set(drow_["password"]);
                server_.ssl.Set(drow_["ssl"]);
                server_.status = eStatus.Existing;
                // A stored row without a device is repaired: a device is created, and marking the
                // object Dirty sends saveEmailServer down its update path, which writes the new
                // device_id back by idx.
                if( !server_.device_id.Get().HasValue)
                {
                    createNewDevice(server_);
                    server_.status = eStatus.Dirty;
                    // saveEmailServer uses its own MySQLHelper, and its result is not checked
                    // here, so the returned object carries the new device_id even if that update
                    // fails.
                    this.saveEmailServer(server_);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return server_;
        }

        /// <summary>
        /// Same mapping as the parameterless overload but filtered by device_id, and without
        /// creating a missing device; it returns null when no row matches or on error.
        /// </summary>
        public eMailServer readEmailServer(int? devid_)
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty;
            eMailServer server_ = null;
            DataTable infoTable_ = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                // The id is formatted directly into the SQL text rather than bound as a parameter.
                query = string.Format("Select * from emailserver \r\nWhere device_id = {0}", devid_);
                infoTable_ = dbSQL.dtQuery(query);
                if (infoTable_.Rows.Count == 0) return null;
                server_ = new eMailServer();
                DataRow drow_ = infoTable_.Rows[0];
                server_.idx.Set(drow_["idx"]);
                server_.device_id.Set(drow_["device_id"]);
                server_.name.Set(drow_["name"]);
                server_.emailaddress.Set(drow_["emailaddress"]);
                server_.server.Set(drow_["server"]);
                server_.port.Set(drow_["port"]);
                server_.username.Set(drow_["username"]);
                server_.password.Set(drow_["password"]);
                server_.ssl.Set(drow_["ssl"]);
                server_.status = eStatus.Existing;

            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Devices", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return server_;
        }

        private string seteMailServerQuery(string query, bool newflag)
        {
            query = query + "set `name` = @Name,";
            query = query + "`device_id`=@DeviceId,";
            query = query + "`emailaddress` = @EmailAddress,";
            query = query + "`server` = @Server,";
            query = query + "`port` = @Port,";
            query = query + "`username` = @UserName,";
            query = query + "`password` = @Password,";
            query = query + "`ssl` = @Ssl";
            if (!newflag)
            {
                query = query + " Where idx = @IDX";
            }
            return query;
        }

        private void seteMailServerQuery(eMailServer server, MySQLHelper dbSQL)
        {
            this.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@DeviceId", server.device_id.Get());
            dbSQL.command.Parameters.AddWithValue("@Name", server.name.Get());
            dbSQL.command.Parameters.AddWithValue("@EmailAddress", server.emailaddress.Get());
            dbSQL.command.Parameters.AddWithValue("@Server", server.server.Get());
            dbSQL.command.Parameters.AddWithValue("@Port", server.port.Get());
            dbSQL.command.Parameters.AddWithValue("@UserName", server.username.Get());
            dbSQL.command.Parameters.AddWithValue("@Password", server.password.Get());
            dbSQL.command.Parameters.AddWithValue("@Ssl", server.ssl.Get());
            dbSQL.command.Parameters.AddWithValue("@IDX", server.idx.Get());
        }

        /// <summary>
        /// The count is taken up front because each RemoveAt(0) shrinks the collection; with 9
        /// parameters, nine removals empty it.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            int count = dbSQL.command.Parameters.Count;
            for (int i = 0; i < count; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

        /// <summary>
        /// Deletes the soutlist and ooutlist rows for the e-mail's device, then the email row
        /// itself; the first two use email.device, so a null device throws before any delete and
        /// the error is only logged.
        /// </summary>
        public void deleteEmail(eMail email)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = string.Format("Delete From soutlist Where so_devid={0}", email.device.dev_id.Get());
                dbSQL.NonQuery(query);
                query = string.Format("Delete From ooutlist Where oo_devid={0}", email.device.dev_id.Get());
                dbSQL.NonQuery(query);
                query = string.Format("Delete From email Where email_id = {0}", email.email_id.Get());
                dbSQL.NonQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DeEmail", ex.Message.ToString());
                return;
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
        /// The device id is formatted into the WHERE clause, and the LEFT JOIN brings the device
        /// columns into the same row.
        /// </summary>
        public eMail readEmail(int? devid_)
        {
            MySQLHelper dbSQL = null;
            eMail email_ = null;

            try
            {
                dbSQL = new MySQLHelper();
                DataTable table_ = dbSQL.dtQuery(string.Format("Select * from email Left Join devices On dev_id = email_devid \r\nWhere email_devid = {0}", devid_));
                // Only a single match produces a result; zero or several matching rows both return
                // null.
                if (table_.Rows.Count == 1)
                {
                    email_ = setEmailClass(table_.Rows[0]);
                }
            }
            catch( Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DeEmail", e.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return email_;
        }

        /// <summary>
        /// Reads the whole email table joined to devices and returns an object only when it holds
        /// exactly one row; otherwise, including on error, the result is null.
        /// </summary>
        public eMail readEmail()
        {
            MySQLHelper dbSQL = null;
            eMail email_ = null;
            DataTable table_ = new DataTable();
            try
            {
                dbSQL = new MySQLHelper();
                table_ = dbSQL.dtQuery("Select * from email Left Join devices On dev_id = email_devid ");
                if (table_.Rows.Count == 1)
                {
                    email_ = setEmailClass(table_.Rows[0]);
                }
            }
            catch
            {
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return email_;
        }

        /// <summary>
        /// Email columns and the joined device columns come from the same row, so the row must
        /// contain both sets of names.
        /// </summary>
        private eMail setEmailClass(DataRow row)
        {
            eMail nRetVal = new eMail();
            nRetVal.email_id.Set(row["email_id"]);
            nRetVal.email_devid.Set(row["email_devid"]);
            nRetVal.email_attributes.Set(row["email_attributes"]);
            nRetVal.email_auto.Set(row["email_auto"]);
            nRetVal.email_dt.Set(row["email_dt"]);
            nRetVal.device = setupDevice(row);
            nRetVal.status = eStatus.Existing;
            return nRetVal;
        }

        /// <summary>
        /// Enum columns that are DBNull, as they are when the LEFT JOIN finds no device, become the
        /// enum value 0 instead of failing in Convert.ToInt32.
        /// </summary>
        private xDevice setupDevice(DataRow dr)
        {
            xDevice nRetVal_ = new xDevice();
            nRetVal_.dev_id.Set(dr["dev_id"]);
            nRetVal_.dev_guid.Set(dr["dev_guid"]);
            nRetVal_.dev_alias.Set(dr["dev_alias"]);
            nRetVal_.dev_name.Set(dr["dev_name"]);
            nRetVal_.dev_status = (DeviceStatus)(((dr["dev_status"] != DBNull.Value) ? Convert.ToInt32(dr["dev_status"]) : 0));
            nRetVal_.dev_type = (kvDeviceType)(((dr["dev_type"] != DBNull.Value) ? Convert.ToInt32(dr["dev_type"]) : 0));
            nRetVal_.dev_location = (DeviceLocation)(((dr["dev_location"] != DBNull.Value) ? Convert.ToInt32(dr["dev_location"]) : 0));
            nRetVal_.dev_parent.Set(dr["dev_parent"]);
            nRetVal_.dev_dir = (DeviceDirection)(((dr["dev_dir"] != DBNull.Value) ? Convert.ToInt32(dr["dev_dir"]) : 0));
            nRetVal_.status = eStatus.Existing;
            return nRetVal_;
        }

        /// <summary>
        /// Returns false when the insert id is below 1 or the update reports failure. On insert
        /// status is not changed to Existing, so a second call would insert again. Exceptions are
        /// logged and give false.
        /// </summary>
        public bool saveEmail(eMail email)
        {
            MySQLHelper dbSQL = null;
            bool nRetVal = true;
            string query = string.Empty;
            try
            {
                dbSQL = new MySQLHelper();
                switch (email.status)
                {
                    case eStatus.New:
                        query = "Insert Into email ";
                        query = setupEmailQuery(query, true);
                        setupEmailParameters(email, dbSQL);
                        int newid_ = dbSQL.InsertQuery(query);
                        // Any id below 1 counts as a failed insert, and email_id is then left
                        // unchanged.
                        if (newid_ < 1)
                        {
                            nRetVal = false;
                        }
                        else
                        {
                            email.email_id.Set(newid_);
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update email ";
                        query = setupEmailQuery(query, false);
                        setupEmailParameters(email, dbSQL);
                        // The update's success flag becomes the method's result.
                        nRetVal = dbSQL.NonQuery(query);
                        break;
                    case eStatus.Delete:
                        // The NonQuery result is ignored here, so a Delete reports true unless an
                        // exception is thrown.
                        query = string.Format("Delete from email Where email_id = {0}", email.email_id.Get());
                        dbSQL.NonQuery(query);
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "DeEmail", ex.Message.ToString());
                nRetVal = false;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return nRetVal;
        }

        private string setupEmailQuery(string query, bool newflag)
        {
            query += " set email_attributes = @Attributes,";
            query += " email_devid = @DeviceId,";
            query += " email_auto = @Auto,";
            query += " email_dt = @DT";
            if (!newflag)
            {
                query += " Where email_id = @IDX";
            }

            return query;
        }

        private void setupEmailParameters(eMail email, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Attributes", email.email_attributes.Get());
            dbSQL.command.Parameters.AddWithValue("@DeviceId", email.email_devid.Get());
            dbSQL.command.Parameters.AddWithValue("@Auto", email.email_auto.Get());
            dbSQL.command.Parameters.AddWithValue("@DT", email.email_dt.Get());
            dbSQL.command.Parameters.AddWithValue("@IDX", email.email_id.Get());
        }

        /// <summary>
        /// Log rows are keyed by email_id, so both the update and the delete branch of saveEmailLog
        /// match on it.
        /// </summary>
        private string setupEmailLogQuery(string query, bool newflag)
        {
            query = query + " set email_to=@To,";
            query = query + " email_status=@Status,";
            query = query + " email_message=@Message";

            if (!newflag)
            {
                query += " Where email_id=@IDX";
            }
            return query;
        }

        private void setupEmailLogParameters(eMailLog log_, MySQLHelper dbSQL)
        {
            this.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@To", log_.email_to.Get());
            // The status is bound as the enum value itself, not through a container's Get.
            dbSQL.command.Parameters.AddWithValue("@Status", log_.email_status);
            dbSQL.command.Parameters.AddWithValue("@Message", log_.email_message.Get());
            dbSQL.command.Parameters.AddWithValue("@IDX", log_.email_id.Get());
        }

        /// <summary>
        /// Like saveEmail, this logs errors and returns false on an exception.
        /// </summary>
        public bool saveEmailLog(eMailLog log_)
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty;
            bool nRetVal = true;

            try
            {
                dbSQL = new MySQLHelper();
                // Statuses with no case here, such as Existing, do nothing and return true.
                switch (log_.status)
                {
                    case eStatus.New:
                        query = "Insert Into emaillog ";
                        query = setupEmailLogQuery(query, true);
                        this.setupEmailLogParameters(log_, dbSQL);
                        log_.email_id.Set(dbSQL.InsertQuery(query));
                        // The insert result is stored before it is checked, so a failed insert
                        // leaves that value in email_id and the status New.
                        if (log_.email_id.Get() < 1)
                        {
                            nRetVal = false;
                        }
                        else
                        {
                            log_.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        query = setupEmailLogQuery("Update emaillog ", false);
                        this.setupEmailLogParameters(log_, dbSQL);
                        nRetVal = dbSQL.NonQuery(query);
                        break;
                    case eStatus.Delete:
                        query = string.Format("Delete From emaillog Where email_id = {0}", log_.email_id.Get());
                        // Unlike saveEmail, the delete's success flag is returned.
                        nRetVal = dbSQL.NonQuery(query);
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "emaillog", ex.Message.ToString());
                nRetVal = false;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return nRetVal;
        }

        /// <summary>
        /// Returns every log row in the order the database gives; on an error the rows already
        /// mapped are still returned.
        /// </summary>
        public List<eMailLog> readEmailLog()
        {
            List<eMailLog> log_ = new List<eMailLog>();
            MySQLHelper dbSQL = null;
            DataTable table_ = new DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                table_ = dbSQL.dtQuery("Select * From emaillog ");
                foreach (DataRow dr in table_.Rows)
                {
                    log_.Add(setEmailLogClass(dr));
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "emaillog", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return log_;
        }

        /// <summary>
        /// Takes the first matching row; null when none match or on error.
        /// </summary>
        public eMailLog readEmailLog(int id)
        {
            MySQLHelper dbSQL = null;
            DataTable table_ = new DataTable();
            eMailLog log_ = null;

            try
            {
                dbSQL = new MySQLHelper();
                table_ = dbSQL.dtQuery(string.Format("Select * From emaillog Where email_id={0} ", id));
                if (table_.Rows.Count > 0)
                {
                    log_ = setEmailLogClass(table_.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "emaillog", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return log_;
        }

        /// <summary>
        /// A DBNull status becomes eEmailStatus.None; otherwise the stored integer is cast to the
        /// enum. The object's eStatus is not set here.
        /// </summary>
        private eMailLog setEmailLogClass(DataRow row)
        {
            eMailLog nRetVal = new eMailLog();
            nRetVal.email_id.Set(row["email_id"]);
            nRetVal.email_message.Set(row["email_message"]);
            nRetVal.email_to.Set(row["email_to"]);
            nRetVal.email_status = eEmailStatus.None;
            if (row["email_status"] != DBNull.Value)
            {
                int status_ = Convert.ToInt32(row["email_status"]);
                nRetVal.email_status = (eEmailStatus)status_;
            }
            return nRetVal;
        }

        /// <summary>
        /// Needs a seekable stream, because it rewinds to 0 and sizes the array from Length. Read
        /// may return fewer bytes than asked for, so the loop advances index by each result until
        /// the whole length is filled; lengths above int.MaxValue make Convert.ToInt32 throw.
        /// </summary>
        public byte[] StreamToByteArray(Stream stream)
        {
            stream.Position = 0;
            byte[] nRetVal = new byte[stream.Length];
            int index = 0;
            while (index < stream.Length)
            {
                index += stream.Read(nRetVal, index, Convert.ToInt32(stream.Length) - index);
            }
            return nRetVal;
        }

        /// <summary>
        /// Validity is decided by whether MailMessage.To accepts the string; a null, empty or badly
        /// formed address throws and gives false.
        /// </summary>
        public bool ValidEmailAddress(string emailAdd)
        {
            System.Net.Mail.MailMessage objmail = new System.Net.Mail.MailMessage();
            try
            {
                objmail.To.Add(emailAdd);
            }
            catch(FormatException ex)
            {
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Registers an outbound local EMAILDEVICE named after the server and stores the value
        /// returned by writeDevice in the server's device_id.
        /// </summary>
        private void createNewDevice(eMailServer server_)
        {
            xDeviceHelper helper_ = new xDeviceHelper();
            xDevice dev_ = new xDevice();
            dev_.dev_guid.Set(Guid.NewGuid());
            dev_.dev_name.Set(server_.name.Get());
            // The alias is at most 8 characters: a name of "MainMailServer" gives the alias
            // "MainMail", while "Office" is used unchanged.
            if (dev_.dev_name.Get().Length > 8) dev_.dev_alias.Set(dev_.dev_name.Get().Substring(0, 8));
            else dev_.dev_alias.Set(server_.name.Get());
            dev_.dev_type = kvDeviceType.EMAILDEVICE;
            dev_.dev_dir = DeviceDirection.Outbound;
            dev_.dev_status = DeviceStatus.None;
            dev_.dev_location = DeviceLocation.Local;
            server_.device_id.Set(helper_.writeDevice(dev_));
        }

        private xLogger logger = xLogger.Instance;
    }

    /// <summary>
    /// The status starts as New, so the first saveEmailServer inserts the row and creates its
    /// device.
    /// </summary>
    public class eMailServer
    {
        public eMailServer()
        {
            this.status = eStatus.New;
        }

        public eStatus status;
        public NullableInt32Container idx = new NullableInt32Container();
        public NullableInt32Container device_id = new NullableInt32Container();
        public StringContainer name = new StringContainer();
        public StringContainer emailaddress = new StringContainer();
        public StringContainer server = new StringContainer();
        public NullableInt32Container port = new NullableInt32Container();
        public StringContainer username = new StringContainer();
        public StringContainer password = new StringContainer();
        public BoolConverter ssl = new BoolConverter();
    }

    /// <summary>
    /// With no constructor, status starts at the enum's default and device stays null until
    /// setEmailClass fills it.
    /// </summary>
    public class eMail
    {
        public xDevice device;
        public eStatus status;
        public NullableInt32Container email_id = new NullableInt32Container();
        public NullableInt32Container email_devid = new NullableInt32Container();
        public NullableInt32Container email_attributes = new NullableInt32Container();
        public BoolConverter email_auto = new BoolConverter();
        public DateTimeContainer email_dt = new DateTimeContainer();
    }

    /// <summary>
    /// email_id is the log row's own key in emaillog, used by saveEmailLog for both updates and
    /// deletes.
    /// </summary>
    public class eMailLog
    {
        public eEmailStatus email_status;
        public eStatus status;
        public NullableInt32Container email_id = new NullableInt32Container();
        public StringContainer email_to = new StringContainer();
        public StringContainer email_message = new StringContainer();
    }
}
