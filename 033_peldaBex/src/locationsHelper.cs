/*
 * Loads and saves rows of the locations table as LOCATIONS objects and derives display text from
 * them. Each public database method creates its own MySQLHelper, runs one statement, logs and
 * swallows any exception and disconnects in finally, so failures show up as empty results, null or
 * false. Every read that returns LOCATIONS objects goes through setLocation, and saveLocation
 * chooses insert or update from the record's status. Text lookups escape their argument before
 * placing it in quotes, while saves bind their values as command parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using System.Windows.Forms;

namespace peldaBex
{
    public class Practice
    {
        /// <summary>
        /// Each field defaults to empty, so a practice that is not found yields empty strings
        /// rather than null.
        /// </summary>
        public string practice_Name = string.Empty;
        public string practice_address = string.Empty;
        public string practice_addr2 = string.Empty;
        public string practice_CityStZip = string.Empty;
    }

    public class LocationsHelper
    {
        private xLogger logger = xLogger.Instance;
        /// <summary>
        /// Same query and order as readLocationsAll, returned as a List instead of an ABList.
        /// </summary>
        public List<LOCATIONS> readLocations()
        {
            List<LOCATIONS> retVal = new List<LOCATIONS>();

            MySQLHelper db = null;
            string query = "Select * From locations Order By loc_name ";
            DataTable dt = new DataTable();
            try
            {
                db = new MySQLHelper();
                dt = db.dtQuery(query);

                // Mapping runs inside the try, so if one row throws, the rows already added are
                // still returned.
                foreach (DataRow dr in dt.Rows)
                {
                    LOCATIONS loc = new LOCATIONS();
                    setLocation(dr, loc);

                    retVal.Add(loc);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "LocationHelper", ex.Message.ToString());
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Ordered by loc_name, the same as readLocations.
        /// </summary>
        public ABList<LOCATIONS> readLocationsAll()
        {
            DataTable dt = new DataTable();
            ABList<LOCATIONS> retVal = new ABList<LOCATIONS>();

            MySQLHelper db = null;
            string query = "Select * From locations Order By loc_name";
            try
            {
                db = new MySQLHelper();
                dt = db.dtQuery(query);

                foreach (DataRow dr in dt.Rows)
                {
                    LOCATIONS loc = new LOCATIONS();
                    setLocation(dr, loc);

                    retVal.Add(loc);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "LocationHelper", ex.Message.ToString());
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Fills dt with only id, code and name, the last two renamed Code and Description as
        /// column names. A false return means the query failed and dt is the empty table made
        /// first.
        /// </summary>
        public bool readLocationsDT(out DataTable dt)
        {
            // Assigned first because an out parameter must be set on every path, including the
            // failure path.
            dt = new DataTable();

            string query = "Select loc_id, loc_code as 'Code', loc_name as Description From locations Order By loc_name";

            bool fRetVal = true;
            MySQLHelper db = null;
            try
            {
                db = new MySQLHelper();
                dt = db.dtQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "LocationHelper", ex.Message.ToString());
                fRetVal = false;
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            return fRetVal;
        }

        public bool locationExists(string code)
        {
            bool fRetVal = false;

            // escapeText lets the code sit inside the quotes; for example O'Hare becomes O\'Hare.
            string query = string.Format("Select Count(*) from locations Where loc_code='{0}'", escapeText(code));

            MySQLHelper db = null;
            try
            {
                db = new MySQLHelper();
                // Any count above zero means the location exists; a failed query is logged and
                // returns false, the same as no match.
                if (db.getScalarInt(query) > 0)
                {
                    fRetVal = true;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "locationhelper", ex.Message.ToString());
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            return fRetVal;
        }



        /// <summary>
        /// Fills the given object in place and returns that same object. Every listed column must
        /// be in the row, or the DataRow indexer throws ArgumentException. It ends by marking the
        /// record Existing, so saveLocation does nothing with it until the caller marks it Dirty.
        /// </summary>
        public static LOCATIONS setLocation(DataRow dr, LOCATIONS thisLocation)
        {
            thisLocation.loc_id.Set(dr["loc_id"]);
            thisLocation.loc_addr1.Set(dr["loc_addr1"]);
            thisLocation.loc_addr2.Set(dr["loc_addr2"]);
            thisLocation.loc_city.Set(dr["loc_city"]);
            thisLocation.loc_code.Set(dr["loc_code"]);
            thisLocation.loc_country.Set(dr["loc_country"]);
            thisLocation.loc_email.Set(dr["loc_email"]);
            thisLocation.loc_fax.Set(dr["loc_fax"]);
            thisLocation.loc_faxvalidate.Set(dr["loc_faxvalidate"]);
            thisLocation.loc_name.Set(dr["loc_name"]);
            thisLocation.loc_phone.Set(dr["loc_phone"]);
            thisLocation.loc_state.Set(dr["loc_state"]);
            thisLocation.loc_zip.Set(dr["loc_zip"]);
            thisLocation.loc_password.Set(dr["loc_password"]);
            thisLocation.loc_guid.Set(dr["loc_guid"]);
            thisLocation.status = eStatus.Existing;

            return thisLocation;
        }

        /// <summary>
        /// A null id, or one with no location row, gives a Practice with every field empty. City
        /// line example: "Springfield", "IL" and "62701" give "Springfield, IL  62701", with two
        /// spaces before the zip.
        /// </summary>
        public Practice makePracticeInfo(int? id)
        {
            Practice thisPractice = new Practice();
            // Returns before any database call, so readLocation is never reached with a null id.
            if (!id.HasValue)
            {
                return thisPractice;
            }

            // Null here covers both a missing row and a logged database error.
            LOCATIONS loc = readLocation(id);
            if (loc == null)
            {
                return thisPractice;
            }

            thisPractice.practice_Name = loc.loc_name.Get();
            thisPractice.practice_address = loc.loc_addr1.Get();
            thisPractice.practice_addr2 = loc.loc_addr2.Get();
            thisPractice.practice_CityStZip = loc.loc_city.Get() + ", " + loc.loc_state.Get() + "  " + loc.loc_zip.Get();

            return thisPractice;
        }

        /// <summary>
        /// Returns the location's name for an id, or empty for a null id, a missing row or a
        /// database error.
        /// </summary>
        public string makeLocation(int? id)
        {
            string retVal = string.Empty;

            if (!id.HasValue)
            {
                return retVal;
            }

            LOCATIONS thisLocation = readLocation(id);
            if (thisLocation != null)
            {
                retVal = thisLocation.loc_name.Get();
            }

            return retVal;
        }

        /// <summary>
        /// Exact-match lookup on loc_name. When several rows share the name only the first one
        /// returned is used, and no match gives null.
        /// </summary>
        public LOCATIONS LocationByName(string name_)
        {
            MySQLHelper dbSQL = null;
            LOCATIONS thisLocation = null;

            try
            {
                dbSQL = new MySQLHelper();
                // Example: Main St gives Select * From locations Where loc_name='Main St'.
                string query = string.Format("Select * From locations Where loc_name='{0}'", escapeText(name_));

                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(query);

                if (dt.Rows.Count > 0)
                {
                    thisLocation = new LOCATIONS();
                    setLocation(dt.Rows[0], thisLocation);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PhysicianHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return thisLocation;
        }
        /// <summary>
        /// Id lookup used by makePracticeInfo and makeLocation, which both filter out null ids
        /// first.
        /// </summary>
        public LOCATIONS readLocation(int? id)
        {
            MySQLHelper dbSQL = null;
            LOCATIONS thisLocation = null;

            try
            {
                dbSQL = new MySQLHelper();
                // Example: 12 gives Select * From locations Where loc_id='12'.
                string query = string.Format("Select * From locations Where loc_id='{0}'", id);

                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(query);

                if (dt.Rows.Count > 0)
                {
                    thisLocation = new LOCATIONS();
                    setLocation(dt.Rows[0], thisLocation);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PhysicianHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return thisLocation;
        }
        /// <summary>
        /// Looks up by loc_code, or by loc_guid when fUseGuid is true. The first matching row is
        /// used, and no match gives null.
        /// </summary>
        public LOCATIONS readLocation(string code, bool fUseGuid = false)
        {
            MySQLHelper dbSQL = null;
            LOCATIONS thisLocation = null;

            try
            {
                dbSQL = new MySQLHelper();
                string query = string.Empty;

                if (fUseGuid)
                {
                    // A null code passes through escapeText unchanged and string.Format writes it
                    // as nothing, giving loc_guid=''.
                    query = string.Format("Select * From locations Where loc_guid='{0}'", escapeText(code));
                }
                else
                {
                    query = string.Format("Select * From locations Where loc_code='{0}'", escapeText(code));
                }

                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(query);

                if (dt.Rows.Count > 0)
                {
                    thisLocation = new LOCATIONS();
                    setLocation(dt.Rows[0], thisLocation);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PhysicianHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return thisLocation;
        }

        /// <summary>
        /// New records are inserted and take the id that InsertQuery returns; Dirty records are
        /// updated by loc_id. Returns false if the insert returns -1, the update reports failure or
        /// an exception is logged. Any other status runs nothing and returns true.
        /// </summary>
        public bool saveLocation(LOCATIONS thisLocation)
        {

            MySQLHelper db = null;

            bool fRetVal = true;
           string query = string.Empty;

            try
            {
                db = new MySQLHelper();

                switch (thisLocation.status)
                {
                    case eStatus.New:
                        {
                            query = "Insert Into locations ";
                            query = setupLocationQuery(query, true);
                            setupLocationParameters(thisLocation, db);
                            // The returned value is stored in loc_id before the -1 check, so the
                            // check reads it back through the container.
                            thisLocation.loc_id.Set(db.InsertQuery(query));

                            if (thisLocation.loc_id.Get() == -1)
                            {
                                fRetVal = false;
                            }

                            thisLocation.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        {
                            query = "Update locations ";
                            query = setupLocationQuery(query, false);
                            setupLocationParameters(thisLocation, db);
                            // NonQuery returns a bool, and false is reported to the caller as a
                            // failed save.
                            if (!db.NonQuery(query))
                            {
                                fRetVal = false;
                            }

                            thisLocation.status = eStatus.Existing;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "LocationHelper", ex.Message.ToString());
                fRetVal = false;
            }
            finally
            {
                if (db != null)
                {
                    db.Disconnect();
                }
            }

            return fRetVal;
        }

        private string setupLocationQuery(string query, bool newflag)
        {
            query = string.Format("{0} Set loc_addr1=@Addr1,", query);
            query = string.Format("{0} loc_addr2=@Addr2,", query);
            query = string.Format("{0} loc_city=@City,", query);
            query = string.Format("{0} loc_code=@lCode,", query);
            query = string.Format("{0} loc_country=@Country,", query);
            query = string.Format("{0} loc_email=@Email,", query);
            query = string.Format("{0} loc_fax=@Fax,", query);
            query = string.Format("{0} loc_faxvalidate=@FaxValidate,", query);
            query = string.Format("{0} loc_name=@lName,", query);
            query = string.Format("{0} loc_phone=@Phone,", query);
            query = string.Format("{0} loc_state=@State,", query);
            query = string.Format("{0} loc_zip=@Zip,", query);
            query = string.Format("{0} loc_password=@Password,", query);
            query = string.Format("{0} loc_guid = @Guid", query);

            if (!newflag)
            {
                query = string.Format("{0} Where loc_id = @ID", query);
            }

            return query;
        }

        private void setupLocationParameters(LOCATIONS thisLocation, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Addr1", thisLocation.loc_addr1.Get());
            dbSQL.command.Parameters.AddWithValue("@Addr2", thisLocation.loc_addr2.Get());
            dbSQL.command.Parameters.AddWithValue("@City", thisLocation.loc_city.Get());
            dbSQL.command.Parameters.AddWithValue("@lCode", thisLocation.loc_code.Get());
            dbSQL.command.Parameters.AddWithValue("@Country", thisLocation.loc_country.Get());
            dbSQL.command.Parameters.AddWithValue("@Email", thisLocation.loc_email.Get());
            dbSQL.command.Parameters.AddWithValue("@Fax", thisLocation.loc_fax.Get());
            dbSQL.command.Parameters.AddWithValue("@FaxValidate", thisLocation.loc_faxvalidate.Get());
            dbSQL.command.Parameters.AddWithValue("@lName", thisLocation.loc_name.Get());
            dbSQL.command.Parameters.AddWithValue("@Phone", thisLocation.loc_phone.Get());
            dbSQL.command.Parameters.AddWithValue("@State", thisLocation.loc_state.Get());
            dbSQL.command.Parameters.AddWithValue("@Zip", thisLocation.loc_zip.Get());
            dbSQL.command.Parameters.AddWithValue("@Password", thisLocation.loc_password.Get());
            dbSQL.command.Parameters.AddWithValue("@Guid", thisLocation.loc_guid.Get());
            dbSQL.command.Parameters.AddWithValue("@ID", thisLocation.loc_id.Get());
        }

        /// <summary>
        /// Count is read once because each RemoveAt(0) shrinks the collection; with four parameters
        /// the loop removes index 0 four times.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            int iParams = dbSQL.command.Parameters.Count;
            for (int idx = 0; idx < iParams; idx++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

        /// <summary>
        /// Null is returned unchanged. Otherwise MySql.Data's MySqlHelper.EscapeString, a different
        /// class from the project's MySQLHelper, backslash-escapes quote and backslash characters
        /// so the value can sit inside the single quotes of the built queries.
        /// </summary>
        private static string escapeText(string value)
        {
            if (value == null)
            {
                return value;
            }

            return MySqlHelper.EscapeString(value);
        }

    }
}
