/*
 * UserHelper reads and writes rows of the users table. Each database method creates its own
 * MySQLHelper, runs one query, and disconnects in finally; most also log exceptions to xLogger.
 * Rows are copied into User objects by setUserClass, which marks them Existing. The write methods
 * choose INSERT or UPDATE from User.status, build the statement with setUsersQuery and bind its
 * values on the same helper's command with setUserParameters. String inputs put into quoted SQL
 * literals go through escapeValue. On failure the readers return null, an empty string, -1, false
 * or an empty list.
 */
using System;
using System.Linq;
using System.Data;
using System.Transactions;


namespace peldaBex
{
    public class UserHelper
    {
        #region Private Members

        /// <summary>
        /// Shared logger; catch blocks record the exception message under ErrorType.Database with
        /// the source "UserHelper".
        /// </summary>
        xLogger logger = xLogger.Instance;

        #endregion

        #region Public Methods

		// The class constructor
        public UserHelper() { }

		// Read a user record by its id
        public User readUser(int localid)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            User localUser = null;
            MySQLHelper dbSQL = null;
            
            try
            {
                dbSQL  = new MySQLHelper();
                // localid is an int, so it is formatted straight into the SQL; 42 gives "Select *
                // from users Where UID=42".
                string query = string.Format("Select * from users Where UID={0}", localid);
                dt = dbSQL.dtQuery(query);
                // Returning inside try still runs the finally block, so the connection is closed
                // on the not-found path too.
                if (dt.Rows.Count == 0)
                    return null;
                // Just return the first found
                DataRow dr = dt.Rows[0];
                localUser = new User();
                setUserClass(localUser, dr);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                // dbSQL stays null when the MySQLHelper constructor itself threw, and then there
                // is nothing to disconnect.
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return localUser;
        }

		// Read a user record by its id, but return string
        public string readUserName(int? id)
        {
            User localUser = new User();
            // fullName stays empty when readUser finds no row or fails. A null id makes id.Value
            // throw before any query runs, outside any catch.
            string fullName = string.Empty;
            //Get Users' Full Name
            localUser = readUser(id.Value);
            // First and last name are joined by one space.
            if (localUser != null)
                fullName = string.Format("{0} {1}", localUser.UFname.Get(), localUser.ULname.Get());
            return fullName;
        }

		// Read a user record by its code, but return string
        public string readUserCode(int? id)
        {
            // The nullable id is formatted directly; an id of 7 gives "Select ucode From users
            // Where UID=7".
            string query = string.Format("Select ucode From users Where UID={0}",id);
            string code = string.Empty;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();                
                // code keeps string.Empty if the query throws.
                code = dbSQL.getScalarString(query);              

            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return code;
        }

		// Read a user record by full name
        public User ReadUserByName(string lname_, string fname_)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            User localUser = null;
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                // Both names are escaped and wrapped in single quotes, and a row must match both.
                // If several rows match, only the first one returned is used.
                string query =
                @"
SELECT
    *
FROM
    `users`
WHERE
    `ULname` = '" + escapeValue(lname_) + @"'
AND
    `UFname` = '" + escapeValue(fname_) + @"'";
                dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count == 0)
                    return null;
                // Just return the first found
                DataRow dr = dt.Rows[0];
                localUser = new User();
                setUserClass(localUser, dr);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return localUser;
        }

		// Read a user by its last name
        public User readUserByLname(string lname_)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            User localUser = null;
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                // Only the last name is compared, so users sharing a last name give whichever row
                // the database returns first; the query sets no order.
                string query =
                @"
SELECT
    *
FROM
    `users`
WHERE
    `ULname` = '" + escapeValue(lname_) + "'";
                dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count == 0)
                    return null;
                // Just return the first found
                DataRow dr = dt.Rows[0];
                localUser = new User();
                setUserClass(localUser, dr);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return localUser;
        }

		// Get User by username and password
        public User readUser(string uname, string upass)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            User localUser = null;
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                // Login and password are compared in SQL with the stored values as given. A null
                // result means either no match or a logged database error, and callers cannot tell
                // which.
                string query = string.Format("Select * from users Where ULogin='{0}' And UPassword='{1}'",escapeValue(uname),escapeValue(upass));
                dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count == 0)
                    return null;
                // Just return the first found
                DataRow dr = dt.Rows[0];
                localUser = new User();
                setUserClass(localUser, dr);
            }
            catch (Exception e)
            {                
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return localUser;
        }

		// Get a user by its code
        public User readUser(string ucode)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            User localUser = null;
            MySQLHelper dbSQL  = null;

            try
            {
                dbSQL = new MySQLHelper();
                // Selecting by ucode; this overload is picked for a single string argument, while
                // the two-string overload does the login check.
                string query = string.Format("Select * from users Where ucode='{0}' ", escapeValue(ucode));
                dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count == 0)
                    return null;
                // Just return the first found
                DataRow dr = dt.Rows[0];
                localUser = new User();
                setUserClass(localUser, dr);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return localUser;
        }

		// Get an xPortal user record by ucode
        public User readxPortalUser(string ucode, string clientUid_)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            User localUser = null;
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                // Both ucode and clientUid must match the row.
                string query = "Select * from users Where ucode='" + escapeValue(ucode) + "' AND clientUid = '" + escapeValue(clientUid_) + "'";
                dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count == 0)
                    return null;
                // Just return the first found
                DataRow dr = dt.Rows[0];
                localUser = new User();
                setUserClass(localUser, dr);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return localUser;
        }

		// Save an xPortal user
        public int writexPortalUser(User localUser)
        {
            string query = string.Empty;
            int rowsaffected = -1;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                switch (localUser.status)
                {
                    case UserStatus.New:
                        query = "Insert Into users ";
                        // Inserts get no WHERE clause, so no uid is passed.
                        query = setUsersQuery(query, true, null);
                        // Parameters must be bound on the same dbSQL whose command runs the query.
                        setUserParameters(localUser, dbSQL);
                       
                        // InsertQuery's result is used as the new UID. The method therefore
                        // returns the new id on insert, 1 or -1 on update, and -1 after an
                        // exception or for a status matching neither case.
                        rowsaffected = dbSQL.InsertQuery(query);
                        if(rowsaffected!=-1)
                            localUser.UID.Set(rowsaffected);

                        break;
                    case UserStatus.Existing:
                        query = "Update users ";
                        query = setUsersQuery(query, false, localUser.UID.Get());                       
                        setUserParameters(localUser, dbSQL);                       
                        rowsaffected = dbSQL.NonQuery(query) ? 1 : -1;
                        break;
                }  

                
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }


            return rowsaffected;
        }

		// Get the ID of a user
        public int readUserId(string ucode)
        {
            MySQLHelper dbSQL = null;
            int Returnvalue = -1;
            try
            {
                dbSQL = new MySQLHelper();
                string query = string.Format("Select UID from users where ucode='{0}'", escapeValue(ucode));
                // Returns -1 if the query throws; otherwise it returns whatever getScalarInt
                // yields for the first UID with this ucode.
                Returnvalue = dbSQL.getScalarInt(query);               
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return Returnvalue;
        }

		// Read all users (eventually filtered) from the DB
        public ABList<User> readUsersAll(int startup, int group)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            ABList<User> uc = new ABList<User>();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                // Both filters are ints and are formatted straight in; a row must match startup
                // and group.
                string query = string.Format("Select * From users Where ustartup={0} AND ugroup={1}", startup, group);
                dt = dbSQL.dtQuery(query);               
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            foreach (DataRow dr in dt.Rows)
            {
                User lUser = new User();
                setUserClass(lUser, dr);
                uc.Add(lUser);
            }

            return uc;
        }

		// Read all users (eventually filtered) from the DB
        public ABList<User> readUsersAll(int startup)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            ABList<User> uc = new ABList<User>();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                // Filters on ustartup only; the loop below behaves the same as in the two-filter
                // overload.
                string query = string.Format("Select * From users Where ustartup={0}", startup);
                dt = dbSQL.dtQuery(query);              
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            foreach (DataRow dr in dt.Rows)
            {
                User lUser = new User();
                setUserClass(lUser, dr);
                uc.Add(lUser);
            }

            return uc;
        }

		// Read all users (eventually filtered) from the DB
        public ABList<User> readUsersAll()
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            ABList<User> uc = new ABList<User>();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                // No filter and no format arguments, so every users row is loaded.
                string query = string.Format("Select * From users");
                dt = dbSQL.dtQuery(query);             
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            foreach (DataRow dr in dt.Rows)
            {
                User lUser = new User();
                setUserClass(lUser, dr);
                uc.Add(lUser);
            }

            return uc;
        }

		// Check the permissions of a user, if it's an administrator
        public bool isAdministrator(int ucode)
        {
            // The int argument selects readUser(int), so despite its name the value is looked up
            // as a UID, not a ucode.
            User lUser = readUser(ucode);
            MySQLHelper dbSQL = null;
            bool query = false;
            try
            {
                dbSQL = new MySQLHelper();
                // A user counts as an administrator when their group's row in groups has
                // grp_permissions = 1.
                string sqlQuery = string.Format("Select Count(*) from groups Where grp_id = {0} and grp_permissions = 1",lUser.ugroup.Get());
                if (dbSQL.getScalarInt(sqlQuery) > 0)
                    query = true;
                else
                    query=false;
            }
            catch (Exception o)
            {
                
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            // Any exception leaves the result false without logging it.
            return query;

        }

		// True if admin user exists
        public bool adminExists()
        {
            MySQLHelper dbSQL = null;            
            bool query=false;
            try
            {
                dbSQL = new MySQLHelper();
                // Counts users whose UPermission is the string '0'. This is a different test from
                // isAdministrator's group check.
                string sqlQuery = "Select Count(*) from users Where UPermission='0'";
                if (dbSQL.getScalarInt(sqlQuery)>0)
                    query = true;
                else
                    query = false;
            }
            catch (Exception o)
            {

            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return query;
        }

		// Save or Update user into the DB
        public bool writeUser(User localUser)
        {
            string query = string.Empty;
            // j starts true and becomes false when the insert returns -1, the update reports
            // failure, or an exception occurs. A status matching neither case leaves it true.
            bool j = true;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                switch (localUser.status)
                {
                    case UserStatus.New:
                        query = "Insert Into users ";
                        query = setUsersQuery(query, true, null);
                        setUserParameters(localUser, dbSQL);
                        // On success the new id is stored in UID. status is left as it was.
                        int id = dbSQL.InsertQuery(query);
                        if (id == -1)
                            j = false;
                        else
                            localUser.UID.Set(id);

                        break;
                    case UserStatus.Existing:
                        query = "Update users ";
                        query = setUsersQuery(query, false, localUser.UID.Get());
                        setUserParameters(localUser, dbSQL);
                        j=dbSQL.NonQuery(query);
                        break;
                }

                
                
            }
            catch (Exception e)
            {
                j = false;
                logger.logEvnt(xLogger.ErrorType.Database, "UserHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }


            return j;
        }

		// Create the SQL string (query) for managing a user
        private string setUsersQuery(string query, bool newuser, int? uid)
        {

            // The same SET list serves MySQL's INSERT ... SET and UPDATE ... SET forms. "Insert
            // Into users " becomes "Insert Into users  Set UFname = @UFname, ... uDNU = @Disable".
            query = string.Format("{0} Set UFname = @UFname,", query);
            query = string.Format("{0} ULname = @ULname,", query);
            query = string.Format("{0} ULogin = @ULogin,", query);
            query = string.Format("{0} UPassword = @UPassword,", query);
            query = string.Format("{0} UPermission = @UPermission,", query);
            query = string.Format("{0} UType = @UType,", query);
            query = string.Format("{0} USignPass = @USignPass,", query);
            query = string.Format("{0} USignature = @USignature,", query);
            query = string.Format("{0} ucode = @UCode,", query);
            query = string.Format("{0} ugroup = @UGroup,", query);
            query = string.Format("{0} ustartup = @UStartup,", query);
            query = string.Format("{0} clientUid = @ClientUid,", query);
            query = string.Format("{0} uDNU = @Disable", query);

            // Updates add the key; uid 5 appends " Where UID=5".
            if (!newuser)
                query = string.Format("{0} Where UID={1}",query,uid);

            return query;
        }

		// Set the parameters of a user
        private void setUserParameters(User thisUser, MySQLHelper dbSQL)
        {
            // Existing parameters are removed first, so names from an earlier call on this command
            // are not added twice.
            clearParameters(dbSQL);
            // Names must match the placeholders in setUsersQuery exactly. Note that @UCode,
            // @UGroup, @UStartup, @ClientUid and @Disable fill the columns ucode, ugroup,
            // ustartup, clientUid and uDNU.
            dbSQL.command.Parameters.AddWithValue("@UFname", thisUser.UFname.Get());
            dbSQL.command.Parameters.AddWithValue("@ULname", thisUser.ULname.Get());
            dbSQL.command.Parameters.AddWithValue("@ULogin", thisUser.ULogin.Get());
            dbSQL.command.Parameters.AddWithValue("@UPassword", thisUser.UPassword.Get());
            dbSQL.command.Parameters.AddWithValue("@UPermission", thisUser.UPermission.Get());
            dbSQL.command.Parameters.AddWithValue("@UType", thisUser.UType.Get());
            dbSQL.command.Parameters.AddWithValue("@USignPass", thisUser.USignPass.Get());
            dbSQL.command.Parameters.AddWithValue("@USignature", thisUser.USignature.Get());
            dbSQL.command.Parameters.AddWithValue("@UCode", thisUser.ucode.Get());
            dbSQL.command.Parameters.AddWithValue("@UGroup", thisUser.ugroup.Get());
            dbSQL.command.Parameters.AddWithValue("@UStartup", thisUser.ustartup.Get());
            dbSQL.command.Parameters.AddWithValue("@ClientUid", thisUser.clientUid.Get());
            dbSQL.command.Parameters.AddWithValue("@Disable", thisUser.uDNU.Get());
        }

		// Create a new user from a DB record
        private void setUserClass(User localUser, System.Data.DataRow dr)
        {
            // Every listed column must be in the row. DataRow's string indexer throws
            // ArgumentException for a missing column, which the callers catch and log.
            localUser.UID.Set(dr["UID"]);
            localUser.UFname.Set(dr["UFname"]);
            localUser.ULname.Set(dr["ULname"]);
            localUser.ULogin.Set(dr["ULogin"]);
            localUser.UPassword.Set(dr["UPassword"]);
            localUser.UPermission.Set(dr["UPermission"]);
            localUser.UType.Set(dr["UType"]);
            localUser.USignPass.Set(dr["USignPass"]);
            localUser.USignature.Set(dr["USignature"]);
            localUser.ucode.Set(dr["ucode"]);
            localUser.ugroup.Set(dr["ugroup"]);
            localUser.ustartup.Set(dr["ustartup"]);
            localUser.clientUid.Set(dr["clientUid"]);
            localUser.uDNU.Set(dr["uDNU"]);
            // Existing sends a later writeUser or writexPortalUser down the UPDATE branch for this
            // UID.
            localUser.status = UserStatus.Existing;
        }

		// Clear the User parameters
        private void clearParameters(MySQLHelper dbSQL)
        {
            // The count is taken once, because each removal shrinks Parameters.Count. Removing
            // index 0 that many times empties the collection; three parameters mean three
            // removals.
            int count = dbSQL.command.Parameters.Count;
            for (int i = 0; i < count; ++i)
            {
                
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

		// To debug the users
        private void debugParameters(MySQLHelper dbSQL)
        {
            int count = dbSQL.command.Parameters.Count;
            for (int i = 0; i < count; ++i)
            {
                
            }
        }

		// Escape a value for use inside a quoted SQL literal
        private static string escapeValue(string value)
        {
            // null is returned unchanged. Once concatenated or formatted into the query it becomes
            // empty text, so a null name compares against ''.
            if (value == null)
                return null;
            // EscapeString escapes quotes and backslashes, but callers still add the surrounding
            // single quotes themselves.
            return MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }
        #endregion
    }
}
