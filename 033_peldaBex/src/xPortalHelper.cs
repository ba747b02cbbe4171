/*
 * Reads and writes the portal's per-client records in MySQL tables: client licence rows, test
 * compendium, required and default field settings, physicians, users and ICD codes. Each row is
 * mapped to a model object and back. Every public method opens its own MySQLHelper, runs its
 * statements and disconnects in finally. Any exception is logged as a Database event and not
 * rethrown, so callers get an empty list, null, or the result built before the error. Writes
 * insert when idx is -1 and store the returned key back into idx; otherwise they update by idx.
 * Insert and update text comes from the set*Params builders, which clear and refill the parameters
 * on dbSQL.command and return the query, so a builder must run right before the call that executes
 * its text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;

namespace peldaBex
{
    public class xPortalHelper
    {
        /// <summary>
        /// The shared xLogger.Instance is what every catch block in this class uses to record
        /// failures under ErrorType.Database with the source "xPortalHelper".
        /// </summary>
        private xLogger logger = xLogger.Instance;
        #region SQL Entries for xPortal License Information

        /// <summary>
        /// Returns every xPortalClient row mapped through setClient. If the query or a row
        /// conversion fails, the rows mapped before the error are kept and the error is only
        /// logged.
        /// </summary>
        public List<xPortalClient> ReadxPortalClients()
        {
            MySQLHelper dbSQL = null;
            List<xPortalClient> clientlist = new List<xPortalClient>();

            try
            {
                dbSQL = new MySQLHelper();
                DataTable dtClient = dbSQL.dtQuery("Select * from xPortalClient");
                foreach (DataRow row in dtClient.Rows)
                {
                    clientlist.Add(setClient(row));
                }

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

            return clientlist;
        }

        /// <summary>
        /// Works like the parameterless overload but keeps only rows whose serverUid matches. The
        /// value is escaped by sqlValue and placed inside quotes; a null id becomes '' and so
        /// matches only empty serverUid values.
        /// </summary>
        public List<xPortalClient> ReadxPortalClients(string serverUid_)
        {
            MySQLHelper dbSQL = null;
            List<xPortalClient> clientlist = new List<xPortalClient>();

            try
            {
                dbSQL = new MySQLHelper();
                DataTable dtClient = dbSQL.dtQuery("Select * from xPortalClient Where serverUid = '"+ sqlValue(serverUid_) + "'");
                foreach (DataRow row in dtClient.Rows)
                {
                    clientlist.Add(setClient(row));
                }

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

            return clientlist;
        }

        /// <summary>
        /// Looks up one client by ClientUid. If several rows match, the loop keeps overwriting
        /// client, so the last row returned wins. With no rows, or on error, the result stays null,
        /// so callers must check for null.
        /// </summary>
        public xPortalClient ReadxPortalClient(string clientUid_)
        {
            MySQLHelper dbSQL = null;
            xPortalClient client = null;

            try
            {
                dbSQL = new MySQLHelper();
                DataTable dtClient = dbSQL.dtQuery("Select * from xPortalClient Where ClientUid = '" + sqlValue(clientUid_) + "'");

                foreach (DataRow row in dtClient.Rows)
                {
                    client = setClient(row);
                }

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
            return client;
        }

        /// <summary>
        /// Reports whether any xPortalClient row has the given ClientId by reading the first column
        /// of the first match as a string.
        /// </summary>
        public bool xClientIdExists(string ClientId_)
        {
            bool fReturn = false;
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                string sResult = dbSQL.getScalarString("Select ClientId from xPortalClient Where ClientId='" + sqlValue(ClientId_) + "'");
                // An empty scalar result is taken to mean that no row matched.
                if (sResult != string.Empty) 
                    fReturn = true;

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
                // On any exception the method answers true, so a failed lookup is treated as the
                // id being present.
                fReturn = true;
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

            return fReturn;
        }

        /// <summary>
        /// Saves one client. An idx of -1 means the client is not yet stored, so the method inserts
        /// and writes the key returned by InsertQuery back into client_.idx; any other idx updates
        /// that row. A second call with the same object therefore updates instead of inserting
        /// again.
        /// </summary>
        public void InsertOrUpdatexPortalClient(xPortalClient client_)
        {
            MySQLHelper dbSQL = null;
            string sSQL = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                if (client_.idx == -1)
                {
                    // The builder runs as the argument, so the command's parameters are in place
                    // before InsertQuery executes the returned text.
                    client_.idx = dbSQL.InsertQuery(setClientParams(client_, dbSQL, "Insert Into xPortalClient ", true));
                }
                else
                {
                    dbSQL.NonQuery(setClientParams(client_, dbSQL, "Update xPortalClient ", false));
                }
            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

        }

        /// <summary>
        /// Performs the same insert-or-update as InsertOrUpdatexPortalClient: idx -1 inserts and
        /// stores the new key, and any other value updates the row with that idx.
        /// </summary>
        public void WritexPortalClient(xPortalClient client_)
        {
            MySQLHelper dbSQL = null;
            string sSQL = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                if (client_.idx == -1)
                {
                    client_.idx = dbSQL.InsertQuery(setClientParams(client_, dbSQL, "Insert Into xPortalClient ", true));
                }
                else
                {
                    dbSQL.NonQuery(setClientParams(client_, dbSQL, "Update xPortalClient ", false));
                }
            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

        }
        private string setClientParams(xPortalClient client_, MySQLHelper dbSQL, string query, bool newflag) //used in MYSQL
        {
            query += " set ClientId = @Client,";
            query += " ServerUid = @Server,";
            query += " ClientUid = @ClientUid,";
            query += " Name = @Name,";
            query += " License = @License,";
            query += " LicenseExp = @LicenseExp,";
            query += " Physician = @Physician,";
            query += " Addr1 = @Addr1,";
            query += " Addr2 = @Addr2,";
            query += " City = @City,";
            query += " State = @State,";
            query += " Zip = @Zip,";
            query += " InstDT = @InstDT,";
            query += " Attributes = @Attributes";

            if (!newflag)
            {
                query += " Where idx = @Idx";
            }
            // Parameters left from an earlier statement on the same helper are removed first, so
            // names such as @Idx are not added twice.
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Client", client_.ClientId);
            dbSQL.command.Parameters.AddWithValue("@Server", client_.ServerUid);
            dbSQL.command.Parameters.AddWithValue("@ClientUid", client_.ClientUid);
            dbSQL.command.Parameters.AddWithValue("@Name", client_.Name);
            dbSQL.command.Parameters.AddWithValue("@License", client_.License);
            dbSQL.command.Parameters.AddWithValue("@LicenseExp", client_.LicenseExp);
            dbSQL.command.Parameters.AddWithValue("@Physician", client_.Physician);
            dbSQL.command.Parameters.AddWithValue("@Addr1", client_.Addr1);
            dbSQL.command.Parameters.AddWithValue("@Addr2", client_.Addr2);
            dbSQL.command.Parameters.AddWithValue("@City", client_.City);
            dbSQL.command.Parameters.AddWithValue("@State", client_.State);
            dbSQL.command.Parameters.AddWithValue("@Zip", client_.Zip);
            dbSQL.command.Parameters.AddWithValue("@InstDT", client_.InstDT);
            dbSQL.command.Parameters.AddWithValue("@Attributes", client_.Attributes);
            // @Idx is added for inserts too, even though the insert text has no Where clause.
            dbSQL.command.Parameters.AddWithValue("@Idx", client_.idx);
            return query;

        }
        /// <summary>
        /// Builds an xPortalClient from an xPortalClient row. Integer columns go through
        /// Convert.ToInt32, which throws on DBNull and ends the calling read loop. Text columns use
        /// ToString, so a null becomes an empty string. Date columns are parsed by getDT, so null
        /// or unparseable values become DateTime.MinValue.
        /// </summary>
        private xPortalClient setClient(DataRow row)
        {
            xPortalClient client = new xPortalClient()
            {
                idx = Convert.ToInt32(row["idx"]),
                ClientId = row["ClientId"].ToString(),
                ServerUid = row["ServerUid"].ToString(),
                ClientUid = row["ClientUid"].ToString(),
                Name = row["Name"].ToString(),
                Addr1 = row["Addr1"].ToString(),
                Addr2 = row["Addr2"].ToString(),
                City = row["City"].ToString(),
                State = row["State"].ToString(),
                Zip = row["Zip"].ToString(),
                InstDT = getDT(row["InstDT"].ToString()),
                License = row["License"].ToString(),
                LicenseExp = getDT(row["LicenseExp"].ToString()),
                Physician = Convert.ToInt32(row["Physician"]),
                Attributes = Convert.ToInt32(row["Attributes"])
            };
            return client;
        }
        #endregion

        #region SQL Entries for xPortal Test Compedium
        /// <summary>
        /// Returns the compendium rows for one client, sorted by the order column. The column name
        /// is back-quoted because ORDER is a reserved word in MySQL.
        /// </summary>
        public List<xPortalCompendium> ReadxPortalCompendium(string clientUid_)
        {
            MySQLHelper dbSQL = null;
            List<xPortalCompendium> compedium = new List<xPortalCompendium>();

            try
            {
                dbSQL = new MySQLHelper();
                DataTable dtClient = dbSQL.dtQuery("Select * from xPortalClientCompendium Where clientUid = '" + sqlValue(clientUid_) + "'  Order By `order`");
                foreach (DataRow row in dtClient.Rows)
                {
                    compedium.Add(setCompendium(row));
                }

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
            return compedium;
        }
        /// <summary>
        /// Deletes every compendium row for the client. A null id is turned into '' by sqlValue, so
        /// only rows with an empty clientUid are removed.
        /// </summary>
        public void DeletexPortalCompendium(string clientUid)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.NonQuery("Delete From xPortalClientCompendium Where clientUid = '" + sqlValue(clientUid) + "'");

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
        }
        /// <summary>
        /// Saves each compendium item over one connection, inserting items whose idx is -1 and
        /// updating the rest. The loop sits inside the try block, so an exception stops it. Items
        /// before the failure are already written, and inserted ones carry their new idx; later
        /// items are not written, and the caller sees only the log entry.
        /// </summary>
        public void WritexPortalCompendium(List<xPortalCompendium> compendium_)
        {
            MySQLHelper dbSQL = null;
            string sSQL = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                foreach (xPortalCompendium item in compendium_)
                {
                    if (item.idx == -1)
                    {
                        item.idx = dbSQL.InsertQuery(setCompendiumParams(item, dbSQL, "Insert Into xPortalClientCompendium ", true));
                    }
                    else
                    {
                        dbSQL.NonQuery(setCompendiumParams(item, dbSQL, "Update xPortalClientCompendium ", false));
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
        }
        /// <summary>
        /// Maps a compendium row. idx, testid and order pass through Convert.ToInt32, so a null in
        /// any of them throws and ends the calling loop.
        /// </summary>
        private xPortalCompendium setCompendium(DataRow row)
        {
            xPortalCompendium compendium = new xPortalCompendium()
            {
                idx = Convert.ToInt32(row["idx"]),
                clientUid = row["clientUid"].ToString(),
                testid = Convert.ToInt32(row["testid"]),
                order = Convert.ToInt32(row["order"])
            };
            return compendium;
        }
        /// <summary>
        /// Follows the pattern of setClientParams for the three compendium columns. `order` is
        /// back-quoted here too, and the placeholder names must match the AddWithValue calls.
        /// </summary>
        private string setCompendiumParams(xPortalCompendium compendium, MySQLHelper dbSQL, string query, bool fNew)
        {
            query += " set clientUid = @ClientUid,";
            query += " testid = @Testid,";
            query += " `order` = @Order";

            if (!fNew)
            {
                query += " Where idx = @Idx";
            }
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@ClientUid", compendium.clientUid);
            dbSQL.command.Parameters.AddWithValue("@Testid", compendium.testid);
            dbSQL.command.Parameters.AddWithValue("@Order", compendium.order);
            dbSQL.command.Parameters.AddWithValue("@Idx", compendium.idx);
            return query;

        }
        #endregion

        #region SQL Required and Default values

        /// <summary>
        /// Returns all xportalrequireddefault rows as objects and also hands back the raw DataTable
        /// through dt. dt starts as an empty table named "defaults", so if the query throws, the
        /// caller still gets a non-null empty table. On success, dt is replaced by the table that
        /// dtQuery returned.
        /// </summary>
        public List<xPortalRequiredDefaults> readRequiredDefaults(out DataTable dt)
        {
            List<xPortalRequiredDefaults> list = new List<xPortalRequiredDefaults>();
            MySQLHelper dbSQL = null;
            dt = new DataTable("defaults");
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery("Select * from xportalrequireddefault ");
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(setxPortalDefaults(row));
                }

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

            return list;
        }
        /// <summary>
        /// Works like the parameterless overload but is limited to rows for one screen.
        /// </summary>
        public List<xPortalRequiredDefaults> readRequiredDefaults(string screen_, out DataTable dt)
        {
            List<xPortalRequiredDefaults> list = new List<xPortalRequiredDefaults>();
            MySQLHelper dbSQL = null;
            dt = new DataTable("defaults");
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery("Select * from xportalrequireddefault Where screen = '" + sqlValue(screen_) + "'");
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(setxPortalDefaults(row));
                }

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

            return list;
        }
        /// <summary>
        /// Filters xportalrequireddefault by both screen and clientUid. Both values are escaped,
        /// and a null in either one is matched as ''.
        /// </summary>
        public List<xPortalRequiredDefaults> readRequired(string screen_, string clientUid_, out DataTable dt)
        {
            List<xPortalRequiredDefaults> list = new List<xPortalRequiredDefaults>();
            MySQLHelper dbSQL = null;
            dt = new DataTable("defaults");
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery("Select * from xportalrequireddefault Where screen = '" + sqlValue(screen_) + "' AND clientUid = '"+ sqlValue(clientUid_) +"'");
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(setxPortalDefaults(row));
                }

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

            return list;
        }
        /// <summary>
        /// Reads xportalrequired, not xportalrequireddefault, for one client, but maps rows with
        /// the same setxPortalDefaults, so both tables need the columns that method reads.
        /// </summary>
        public List<xPortalRequiredDefaults> readRequired(string clientUid_, out DataTable dt)
        {
            List<xPortalRequiredDefaults> list = new List<xPortalRequiredDefaults>();
            MySQLHelper dbSQL = null;
            dt = new DataTable("defaults");
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery("Select * from xportalrequired Where clientUid = '" + sqlValue(clientUid_) + "'");
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(setxPortalDefaults(row));
                }

            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

            return list;
        }

        /// <summary>
        /// Writes each item to xportalrequired, inserting when idx is -1 and updating by idx
        /// otherwise. Each row's clientUid comes from the item itself, so it must be set on every
        /// item beforehand. An exception ends the batch, and earlier items stay written.
        /// </summary>
        public void insertOrUpdateRequired(List<xPortalRequiredDefaults> list, string clientUid)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                string sSQL = string.Empty;
                foreach (xPortalRequiredDefaults rd in list)
                {

                    if (rd.idx == -1)
                    {
                        rd.idx = dbSQL.InsertQuery(setRequiredParams(rd,dbSQL,"Insert Into xportalrequired ", true));
                    }
                    else
                    {
                        dbSQL.NonQuery(setRequiredParams(rd, dbSQL, "Update xportalrequired ", false));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }

        }

        /// <summary>
        /// Maps a row of xportalrequireddefault or xportalrequired. idx and field_required use
        /// direct casts, so those columns must come back as int and bool. A different type or a
        /// null throws InvalidCastException and ends the read loop, keeping the rows mapped so far.
        /// </summary>
        private xPortalRequiredDefaults setxPortalDefaults(DataRow row)
        {
            xPortalRequiredDefaults rd = new xPortalRequiredDefaults()
            {
                idx = (int)row["idx"],
                clientUid = row["clientUid"].ToString(),
                screen = row["screen"].ToString(),
                field_description = row["field_description"].ToString(),
                field_tag = row["field_tag"].ToString(),
                field_default = row["field_default"].ToString(),
                field_required = (bool)row["field_required"]
            };
            return rd;
        }
        /// <summary>
        /// Builds the set list for xportalrequired and reloads the command's parameters.
        /// field_required is passed as a bool, and the Where clause is added only for updates.
        /// </summary>
        private string setRequiredParams(xPortalRequiredDefaults itm, MySQLHelper dbSQL, string query, bool fNew)
        {
            query += " set clientUid = @ClientUid,";
            query += " screen = @Screen,";
            query += " field_description = @Fdesc,";
            query += " field_tag = @Ftag,";
            query += " field_default = @Fdefault,";
            query += " field_required = @Frequired";
            

            if (!fNew)
            {
                query += " Where idx = @Idx";
            }
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@ClientUid",itm.clientUid);
            dbSQL.command.Parameters.AddWithValue("@Screen", itm.screen);
            dbSQL.command.Parameters.AddWithValue("@Fdesc", itm.field_description);
            dbSQL.command.Parameters.AddWithValue("@Ftag", itm.field_tag);
            dbSQL.command.Parameters.AddWithValue("@Fdefault", itm.field_default);
            dbSQL.command.Parameters.AddWithValue("@Frequired", itm.field_required);
            dbSQL.command.Parameters.AddWithValue("@Idx", itm.idx);
            return query;

        }

        #endregion

        #region SQL Physical and User Information

        /// <summary>
        /// Saves each physician over one connection. Items with idx -1 are inserted and take their
        /// new keys; the others are updated. An exception ends the loop, and earlier items stay
        /// saved.
        /// </summary>
        public void writexPortalPhysicians(List<xPortalPhysicians> physicians_)
        {
            MySQLHelper dbSQL = null;
            string sSQL = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                foreach (xPortalPhysicians item in physicians_)
                {
                    if (item.idx == -1)
                    {
                        item.idx = dbSQL.InsertQuery(setPhysicianParams(item, dbSQL, "Insert Into xportalphysicians ", true));
                    }
                    else
                    {
                        dbSQL.NonQuery(setPhysicianParams(item, dbSQL, "Update xportalphysicians ", false));
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
        }

        /// <summary>
        /// Returns the physicians stored for one client, in whatever order the database returns
        /// them, because the query has no Order By.
        /// </summary>
        public List<xPortalPhysicians> readxPortalPhysicians(string clientUid_)
        {
            MySQLHelper dbSQL = null;
            List<xPortalPhysicians> list = new List<xPortalPhysicians>();

            try
            {
                dbSQL = new MySQLHelper();
                DataTable dt = dbSQL.dtQuery("Select * from xportalphysicians Where clientUid = '" + sqlValue(clientUid_) + "' ");
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(setxPortalPhysicians(row));
                }

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
            return list;
        }

        /// <summary>
        /// Removes every physician row for the client; a null id matches only rows with an empty
        /// ClientUid.
        /// </summary>
        public void deletexPortalPhysicians(string clientUid_)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.NonQuery("Delete From xportalphysicians Where ClientUid = '" + sqlValue(clientUid_) + "'");

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
        }
        /// <summary>
        /// Maps a doctor row that uses doc_ column names into an xPortalPhysicians, putting
        /// doc_upin into PhysicianNPI. idx is -1, so a later writexPortalPhysicians inserts it.
        /// ClientUid is empty, so the caller must fill it in for the row to belong to a client.
        /// doc_id is cast directly and must be an int column.
        /// </summary>
        public xPortalPhysicians ConvertFromxLab(DataRow row)
        {
            xPortalPhysicians phy = new xPortalPhysicians()
            {
                idx = -1,
                ClientUid = string.Empty,
                PhysicianId = (int)row["doc_id"],
                PhysicianCode = row["doc_code"].ToString(),
                PhysicianNPI = row["doc_upin"].ToString(),
                PhysicianLastName = row["doc_lname"].ToString(),
                PhysicianFirstName = row["doc_fname"].ToString(),
                PhysicianMiddle = row["doc_middlename"].ToString()
            };
            return phy;
        }
        /// <summary>
        /// Maps a stored xportalphysicians row. idx goes through Convert.ToInt32, while PhysicianId
        /// uses a direct cast and throws if that column is not an int.
        /// </summary>
        public xPortalPhysicians setxPortalPhysicians(DataRow row)
        { 
            
            xPortalPhysicians phy = new xPortalPhysicians()
            {
                idx = Convert.ToInt32(row["idx"]),
                ClientUid = row["clientUid"].ToString(),
                PhysicianId = (int)row["PhysicianId"],
                PhysicianCode = row["PhysicianCode"].ToString(),
                PhysicianNPI = row["PhysicianNPI"].ToString(),
                PhysicianLastName = row["PhysicianLastName"].ToString(),
                PhysicianFirstName = row["PhysicianFirstName"].ToString(),
                PhysicianMiddle = row["PhysicianMiddle"].ToString()
            };
            return phy;

        }
        /// <summary>
        /// Builds the set list for xportalphysicians and reloads the command's parameters, adding
        /// the Where clause only for updates.
        /// </summary>
        private string setPhysicianParams(xPortalPhysicians phy, MySQLHelper dbSQL, string query, bool fNew)
        {
            query += " set PhysicianId = @Phyid,";
            query += " clientUid = @ClientUid,";
            query += " PhysicianCode = @Code,";
            query += " PhysicianNPI = @NPI,";
            query += " PhysicianLastName = @Lname,";
            query += " PhysicianFirstName = @Fname,";
            query += " PhysicianMiddle = @Middle";

            if (!fNew)
            {
                query += " Where idx = @Idx";
            }
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Phyid", phy.PhysicianId);
            dbSQL.command.Parameters.AddWithValue("@ClientUid", phy.ClientUid);
            dbSQL.command.Parameters.AddWithValue("@Code", phy.PhysicianCode);
            dbSQL.command.Parameters.AddWithValue("@NPI", phy.PhysicianNPI);
            dbSQL.command.Parameters.AddWithValue("@Lname", phy.PhysicianLastName);
            dbSQL.command.Parameters.AddWithValue("@Fname", phy.PhysicianFirstName);
            dbSQL.command.Parameters.AddWithValue("@Middle", phy.PhysicianMiddle);
            dbSQL.command.Parameters.AddWithValue("@Idx", phy.idx);
            return query;

        }

        /// <summary>
        /// Saves each user the same way writexPortalPhysicians saves physicians: idx -1 inserts and
        /// takes the new key, other items are updated, and an exception ends the batch.
        /// </summary>
        public void writexPortalUsers(List<xPortalUserInfo> users_)
        {
            MySQLHelper dbSQL = null;
            string sSQL = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                foreach (xPortalUserInfo item in users_)
                {
                    if (item.idx == -1)
                    {
                        item.idx = dbSQL.InsertQuery(setUserParams(item, dbSQL, "Insert Into xportalusers ", true));
                    }
                    else
                    {
                        dbSQL.NonQuery(setUserParams(item, dbSQL, "Update xportalusers ", false));
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
        }

        /// <summary>
        /// Returns the users stored for one client. userPassword is read back as whatever text the
        /// column holds.
        /// </summary>
        public List<xPortalUserInfo> readxPortalUsers(string clientUid_)
        {
            MySQLHelper dbSQL = null;
            List<xPortalUserInfo> list = new List<xPortalUserInfo>();

            try
            {
                dbSQL = new MySQLHelper();
                DataTable dt = dbSQL.dtQuery("Select * from xportalusers Where clientUid = '" + sqlValue(clientUid_) + "' ");
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(setxPortalUsers(row));
                }

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
            return list;
        }

        /// <summary>
        /// Removes every user row for the client; a null id matches only rows with an empty
        /// ClientUid.
        /// </summary>
        public void deletexPortalUsers(string clientUid_)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.NonQuery("Delete From xportalusers Where ClientUid = '" + sqlValue(clientUid_) + "'");

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
        }




        /// <summary>
        /// Maps a stored xportalusers row. Uid is cast directly and must be an int column.
        /// </summary>
        public xPortalUserInfo setxPortalUsers(DataRow row)
        {
            xPortalUserInfo user = new xPortalUserInfo()
            {
                idx = Convert.ToInt32(row["idx"]),
                ClientUid = row["clientUid"].ToString(),
                Uid = (int)row["Uid"],
                userCode = row["userCode"].ToString(),
                userFname = row["userFname"].ToString(),
                userLname = row["userLname"].ToString(),
                userLogin = row["userLogin"].ToString(),
                userPassword = row["userPassword"].ToString()
            };
            return user;

        }
        /// <summary>
        /// Maps a user row with UID, ucode, ULogin, ULname, UFname and UPassword columns into an
        /// xPortalUserInfo. idx is -1, so a write inserts it, and ClientUid is empty, so the caller
        /// must set it.
        /// </summary>
        public xPortalUserInfo ConvertUserFromxLab(DataRow row)
        {
            xPortalUserInfo u = new xPortalUserInfo()
            {
                idx = -1,
                ClientUid = string.Empty,
                Uid = (int)row["UID"],
                userCode = row["ucode"].ToString(),
                userLogin = row["ULogin"].ToString(),
                userLname = row["ULname"].ToString(),
                userFname = row["UFname"].ToString(),
                userPassword = row["UPassword"].ToString()
            };

            return u;
        }
        /// <summary>
        /// Builds the set list for xportalusers. userPassword is bound exactly as held in the
        /// object; this method does not transform it.
        /// </summary>
        private string setUserParams(xPortalUserInfo usr, MySQLHelper dbSQL, string query, bool fNew)
        {
            query += " set Uid = @Uid,";
            query += " clientUid = @ClientUid,";
            query += " userCode = @Code,";
            query += " userLname = @Lname,";
            query += " userFname = @Fname,";
            query += " userLogin = @Login,";
            query += " userPassword = @PW";

            if (!fNew)
            {
                query += " Where idx = @Idx";
            }
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Uid", usr.Uid);
            dbSQL.command.Parameters.AddWithValue("@ClientUid", usr.ClientUid);
            dbSQL.command.Parameters.AddWithValue("@Code", usr.userCode);
            dbSQL.command.Parameters.AddWithValue("@Lname", usr.userLname);
            dbSQL.command.Parameters.AddWithValue("@Fname", usr.userFname);
            dbSQL.command.Parameters.AddWithValue("@Login", usr.userLogin);
            dbSQL.command.Parameters.AddWithValue("@PW", usr.userPassword);
            dbSQL.command.Parameters.AddWithValue("@Idx", usr.idx);
            return query;

        }




        #endregion


        #region SQL for Billing
        /// <summary>
        /// Returns the xPortalIcd rows whose clientuid matches the given id.
        /// </summary>
        public List<xPortalICD> readxPortalICD(string clientUid_)
        {
            MySQLHelper dbSQL = null;
            List<xPortalICD> compedium = new List<xPortalICD>();

            try
            {
                dbSQL = new MySQLHelper();
                DataTable dtClient = dbSQL.dtQuery("Select * from xPortalIcd Where clientuid = '" + sqlValue(clientUid_) + "'");
                foreach (DataRow row in dtClient.Rows)
                {
                    compedium.Add(setIcd(row));
                }

            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
            return compedium;
        }

        /// <summary>
        /// Inserts an ICD code unless a row with the same code already exists, then returns a key.
        /// The existence check counts rows by Code alone, not by client, so a code stored for one
        /// client is not inserted again for another. When the code already exists, or an error
        /// occurs, the result is the idx the caller passed in. Only an actual insert returns the
        /// new key from InsertQuery.
        /// </summary>
        public int insertIdc(xPortalICD icd_)
        {
            MySQLHelper dbSQL = null;
            string sSQL = string.Empty;
            int ret = icd_.idx;

            try
            {
                dbSQL = new MySQLHelper();
                sSQL = "Select Count(*) From xportalicd Where Code = '" + sqlValue(icd_.code) + "' ";

                if (dbSQL.getScalarInt(sSQL) == 0)
                {
                    // The parameters are cleared before the insert because the command may still
                    // hold parameters from an earlier statement.
                    clearParameters(dbSQL);
                    sSQL = "Insert Into xportalicd Set ClientUid = @ClientUid, Code = @Code, Description = @Desc";
                    // A null ClientUID or code is stored as an empty string; description is passed
                    // as it is.
                    dbSQL.command.Parameters.AddWithValue("@ClientUid", icd_.ClientUID ?? string.Empty);
                    dbSQL.command.Parameters.AddWithValue("@Code", icd_.code ?? string.Empty);
                    dbSQL.command.Parameters.AddWithValue("@Desc",icd_.description);
                    ret = dbSQL.InsertQuery(sSQL);
                }
            }
            catch (Exception ex)
            {
                this.logger.logEvnt(xLogger.ErrorType.Database, "xPortalHelper", ex.Message.ToString());
            }
            finally
            { if (dbSQL != null) dbSQL.Disconnect(); }
            return ret;
        }
        /// <summary>
        /// Maps an xPortalIcd row. idx uses a direct cast, so that column must be an int.
        /// </summary>
        private xPortalICD setIcd(DataRow row)
        {
            xPortalICD icd = new xPortalICD( );
            icd.idx =  (int)row["idx"];
            icd.code =row["code"].ToString();
            icd.ClientUID =  row["clientuid"].ToString();
            icd.description =  row["description"].ToString() ;
            return icd;
        }

        /// <summary>
        /// Parses date text with DateTime.TryParse using the current culture. Empty or unparseable
        /// text gives DateTime.MinValue; for example, "" gives MinValue. The initial DateTime.Now
        /// is always overwritten by TryParse's out argument.
        /// </summary>
        private DateTime getDT(string sDT_)
        {
            DateTime dt = DateTime.Now;
            if (DateTime.TryParse(sDT_, out dt))
            {
                return dt;
            }
            return DateTime.MinValue;
        }
        /// <summary>
        /// Empties dbSQL.command.Parameters by removing the first entry once per original count.
        /// Reading the count before the loop keeps it fixed while the collection shrinks; for
        /// example, 15 parameters lead to 15 removals of index 0.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            int iParams = dbSQL.command.Parameters.Count;
            for(int i = 0; i < iParams; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }
        /// <summary>
        /// Escapes a value with MySqlHelper.EscapeString from MySql.Data before it is placed inside
        /// single quotes in a query. A null becomes the empty string, so a null key filters on ''.
        /// </summary>
        private string sqlValue(string value_)
        {
            if (value_ == null) return string.Empty;
            return MySql.Data.MySqlClient.MySqlHelper.EscapeString(value_);
        }
        #endregion


    }

}
