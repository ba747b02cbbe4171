/*
 * Loads and saves rows of the facilities table as FACILITIES objects. Each public method of
 * FacilityHelper creates its own MySQLHelper, runs one statement and, once the helper exists,
 * calls Disconnect in a finally block. Exceptions raised inside the try blocks are logged, not
 * rethrown, so callers get a list holding whatever rows were read before the failure, an empty
 * table, null or false. setFacility turns a row into an object and marks it Existing. saveFacility
 * reads that status to choose between an INSERT for New objects and an UPDATE by fid for Dirty
 * ones, and builds both from one SET list and one parameter set.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;
using System.Data;
using System.Data.SqlClient;

namespace peldaBex
{
    public class FacilityHelper
    {
        /// <summary>
        /// Shared xLogger instance; every catch block in this class reports through it with
        /// ErrorType.Database and only the exception message.
        /// </summary>
        xLogger logger = xLogger.Instance;

        /// <summary>
        /// Returns every facility row, in the order dtQuery hands them back, as an ABList. If a row
        /// fails in setFacility (for example a NULL ftype), the loop stops there and the rows added
        /// before it are still returned.
        /// </summary>
        public ABList<FACILITIES> readFacilitiesAll()
        {

            DataTable dt = new DataTable();
            ABList<FACILITIES> theFacilities = new ABList<FACILITIES>();
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();

                string sQuery = "Select * From facilities";

                dt = dbSQL.dtQuery(sQuery);

                // An empty table leaves the list empty; no row is skipped or filtered here.
                foreach (DataRow dr in dt.Rows)
                {
                    FACILITIES thisFacility = new FACILITIES();
                    setFacility(dr, thisFacility);
                    theFacilities.Add(thisFacility);
                }
            }
            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "FacilityHelper", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return theFacilities;
        }


        /// <summary>
        /// Runs the caller's query text exactly as given and returns the raw DataTable without
        /// mapping rows. On failure the fresh, empty DataTable made above is returned.
        /// </summary>
        public DataTable readFacilitiesDT (string query)
        {
            MySQLHelper dbSQL = null;
            DataTable dt = new DataTable();
            try
            {
                dbSQL = new MySQLHelper();
                dt = dbSQL.dtQuery(query);
            }
            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "CommentHelper", ex.Message.ToString());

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



        public List<FACILITIES> Read (FacilityTypes type_)
        {
            List<FACILITIES> theFacilities = new List<FACILITIES>();
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();

                string sQuery = "Select * From facilities where ftype = @Ftype";

                // Parameters are cleared through MySQLHelper's static method here, while the other
                // methods use this class's private clearParameters.
                MySQLHelper.clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Ftype", type_);

                DataTable dt = dbSQL.dtQuery(sQuery);

                foreach (DataRow dr in dt.Rows)
                {
                    FACILITIES thisFacility = new FACILITIES();
                    setFacility(dr, thisFacility);
                    theFacilities.Add(thisFacility);
                }
            }
            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "FacilityHelper", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return theFacilities;
        }

        /// <summary>
        /// Copies every facility column of the row into the object's containers by column name.
        /// Only ftype is converted directly: Convert.ToInt32 followed by an enum cast, so a column
        /// value of 2 becomes (FacilityTypes)2 whether or not that value is named in the enum.
        /// </summary>
        private void setFacility (DataRow dr, FACILITIES thisFacility)
        {
            thisFacility.fid.Set(dr["fid"]);
            thisFacility.fcode.Set(dr["fcode"]);
            thisFacility.fname.Set(dr["fname"]);
            thisFacility.faddr1.Set(dr["faddr1"]);
            thisFacility.faddr2.Set(dr["faddr2"]);
            thisFacility.fcity.Set(dr["fcity"]);
            thisFacility.fstate.Set(dr["fstate"]);
            thisFacility.fzip.Set(dr["fzip"]);
            thisFacility.fphone.Set(dr["fphone"]);
            thisFacility.ffax.Set(dr["ffax"]);
            thisFacility.femail.Set(dr["femail"]);
            thisFacility.fmedicaldir.Set(dr["fmedicaldir"]);
            thisFacility.flabdirector.Set(dr["flabdirector"]);
            thisFacility.fobs.Set(dr["fobs"]);
            // A DBNull in ftype makes Convert.ToInt32 throw; the calling method's catch then logs
            // it.
            thisFacility.ftype = (FacilityTypes)Convert.ToInt32(dr["ftype"]);
            thisFacility.fdirectortitle.Set(dr["fdirectortitle"]);
            thisFacility.fdirlastname.Set(dr["fdirlastname"]);
            thisFacility.fdirfirstname.Set(dr["fdirfirstname"]);
            thisFacility.fdirinitial.Set(dr["fdirinitial"]);
            thisFacility.fclianumber.Set(dr["fclianumber"]);
            thisFacility.fmnemonic.Set(dr["fmnemonic"]);
            // A loaded object counts as already stored, so passing it unchanged to saveFacility
            // writes nothing.
            thisFacility.status = eStatus.Existing;

        }

        /// <summary>
        /// Loads one facility by numeric id, or returns null when no row matches or the query
        /// fails.
        /// </summary>
        public FACILITIES ReadFacility (Nullable<int> fid_)
        {

            // A null id returns before any connection is made.
            if (fid_ == null)
                return null;

            MySQLHelper dbSQL = null;
            FACILITIES thisFacility = null;

            try
            {
                dbSQL = new MySQLHelper();

                // The id is an int, so string.Format writes it straight into the text; for
                // example, 7 gives "Where fid = 7".
                string sQuery = string.Format("Select * From facilities Where fid = {0}", fid_);

                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(sQuery);

                if (dt.Rows.Count != 0)      // only return first one for now.
                {
                    thisFacility = new FACILITIES();
                    setFacility(dt.Rows[0], thisFacility);

                }
            }
            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "CommentHelper", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return thisFacility;
        }

        public FACILITIES readFacility(string code)
        {

            MySQLHelper dbSQL = null;
            FACILITIES thisFacility = null;

            try
            {
                dbSQL = new MySQLHelper();

                string sQuery = "Select * From facilities Where fcode=@Code";

                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Code", code);

                DataTable dt = new DataTable();
                dt = dbSQL.dtQuery(sQuery);

                if (dt.Rows.Count != 0)      // only return first one for now.
                {
                    thisFacility = new FACILITIES();
                    setFacility(dt.Rows[0], thisFacility);

                }
            }
            catch (Exception ex)
            {

                logger.logEvnt(xLogger.ErrorType.Database, "CommentHelper", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return thisFacility;
        }

        /// <summary>
        /// Writes one facility according to its status and returns true on success. An object whose
        /// status is neither New nor Dirty sends no statement, and true is returned.
        /// </summary>
        public bool saveFacility (FACILITIES thisFacility)
        {
            MySQLHelper dbSQL = null;
            bool success = true;
            string sQueryi = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();

                // New uses the SET list without a WHERE clause, so the row is inserted; Dirty
                // appends "Where fid=@Fid", so only the matching row is updated.
                switch (thisFacility.status)
                {
                    case eStatus.New:
                        sQueryi = "Insert Into facilities ";

                        sQueryi = setupCommentQuery(sQueryi, true);
                        setupCommentParameters(thisFacility, dbSQL);

                        if (dbSQL.NonQuery(sQueryi) != true)
                            success = false;

                        // The status becomes Existing only when NonQuery reported success, so a
                        // retry on the same object writes again after a failure.
                        if (success)
                            thisFacility.status = eStatus.Existing;
                        break;

                    // As in the New branch, the status goes back to Existing only after NonQuery
                    // reports success.
                    case eStatus.Dirty:
                        sQueryi = "Update facilities ";

                        sQueryi = setupCommentQuery(sQueryi, false);
                        setupCommentParameters(thisFacility, dbSQL);

                        if (dbSQL.NonQuery(sQueryi) != true)
                            success = false;
                        if (success)
                            thisFacility.status = eStatus.Existing;

                        break;

                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from setting up the command, reports failure and
                // leaves the status unchanged.
                success = false;

                logger.logEvnt(xLogger.ErrorType.Database, "CommentHelper", ex.Message.ToString());

            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return success;
        }

        /// <summary>
        /// Appends one shared SET clause to the given verb, relying on MySQL's "INSERT INTO t SET
        /// col=value" form so that insert and update use the same column list.
        /// </summary>
        private string setupCommentQuery(string query, bool newflag)
        {
            // The parameter names here must match those bound in setupCommentParameters one for
            // one; @Title through @Mne come from the following line.
            query += " Set fcode=@Code, fname=@Name,faddr1=@Faddr1,faddr2=@Faddr2,fcity=@Fcity,fstate=@Fstate,fzip=@Fzip,fphone=@Fphone,ffax=@Ffax,femail=@Femail,fmedicaldir=@Fmedicaldir,flabdirector=@Flabdirector,ftype=@Ftype,fobs=@Fobs,";
            query += " fdirectortitle=@Title, fdirlastname=@LastName, fdirfirstname=@FirstName, fdirinitial=@Initial, fclianumber=@CliaNumber, fmnemonic=@Mne ";

            // For example, newflag false turns "Update facilities " into "... fmnemonic=@Mne
            // Where fid=@Fid;".
            if (!newflag)
                query += " Where fid=@Fid;";

            return query;

        }

        /// <summary>
        /// Clears the command first, then binds every column value of the object under the names
        /// used by setupCommentQuery. Values come from each container's Get; ftype is bound as the
        /// enum itself.
        /// </summary>
        private void setupCommentParameters(FACILITIES thisFacility, MySQLHelper dbSQL)
        {

            clearParameters(dbSQL);

            dbSQL.command.Parameters.AddWithValue("@Code", thisFacility.fcode.Get());
            dbSQL.command.Parameters.AddWithValue("@Name", thisFacility.fname.Get());
            dbSQL.command.Parameters.AddWithValue("@Faddr1", thisFacility.faddr1.Get());
            dbSQL.command.Parameters.AddWithValue("@Faddr2", thisFacility.faddr2.Get());
            dbSQL.command.Parameters.AddWithValue("@Fcity", thisFacility.fcity.Get());
            dbSQL.command.Parameters.AddWithValue("@Fstate", thisFacility.fstate.Get());
            dbSQL.command.Parameters.AddWithValue("@Fzip", thisFacility.fzip.Get());
            dbSQL.command.Parameters.AddWithValue("@Fphone", thisFacility.fphone.Get());
            dbSQL.command.Parameters.AddWithValue("@Ffax", thisFacility.ffax.Get());
            dbSQL.command.Parameters.AddWithValue("@Femail", thisFacility.femail.Get());
            dbSQL.command.Parameters.AddWithValue("@Fmedicaldir", thisFacility.fmedicaldir.Get());
            dbSQL.command.Parameters.AddWithValue("@Flabdirector", thisFacility.flabdirector.Get());
            dbSQL.command.Parameters.AddWithValue("@Ftype", thisFacility.ftype);
            dbSQL.command.Parameters.AddWithValue("@Fobs", thisFacility.fobs.Get());
            dbSQL.command.Parameters.AddWithValue("@Title", thisFacility.fdirectortitle.Get());
            dbSQL.command.Parameters.AddWithValue("@LastName", thisFacility.fdirlastname.Get());
            dbSQL.command.Parameters.AddWithValue("@FirstName", thisFacility.fdirfirstname.Get());
            dbSQL.command.Parameters.AddWithValue("@Initial", thisFacility.fdirinitial.Get());
            dbSQL.command.Parameters.AddWithValue("@CliaNumber", thisFacility.fclianumber.Get());
            dbSQL.command.Parameters.AddWithValue("@Mne", thisFacility.fmnemonic.Get());

            // @Fid is bound for inserts too, even though only the update text uses it.
            dbSQL.command.Parameters.AddWithValue("@Fid", thisFacility.fid.Get());
        }

        /// <summary>
        /// Empties the command's parameter list so that values from an earlier statement on the
        /// same helper are not sent again.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            // The count is read once and the item at index 0 is removed that many times, because
            // the list shrinks as it goes: 3 parameters means three RemoveAt(0) calls.
            int count = dbSQL.command.Parameters.Count;

            for (int i = 0; i < count; i++)
                dbSQL.command.Parameters.RemoveAt(0);
        }


    }
    /// <summary>
    /// One facility row held in typed containers. ftype and status are plain fields, while the
    /// other columns use containers that FacilityHelper fills with Set and reads with Get.
    /// </summary>
    public class FACILITIES
    {
        public FacilityTypes ftype;
        /// <summary>
        /// Steers saveFacility: New means insert, Dirty means update, and Existing means nothing to
        /// write.
        /// </summary>
        public eStatus status;

        public NullableInt32Container fid = new NullableInt32Container();
        public StringContainer fcode = new StringContainer();
        public StringContainer fname = new StringContainer();
        public StringContainer faddr1 = new StringContainer();
        public StringContainer faddr2 = new StringContainer();
        public StringContainer fcity = new StringContainer();
        public StringContainer fstate = new StringContainer();
        public StringContainer fzip = new StringContainer();
        public StringContainer fphone = new StringContainer();
        public StringContainer ffax = new StringContainer();
        public StringContainer femail = new StringContainer();
        public StringContainer fmedicaldir = new StringContainer();
        public StringContainer flabdirector = new StringContainer();
        public BoolConverter fobs = new BoolConverter();
        public StringContainer fdirectortitle = new StringContainer();
        public StringContainer fdirlastname = new StringContainer();
        public StringContainer fdirfirstname = new StringContainer();
        public StringContainer fdirinitial = new StringContainer();
        public StringContainer fclianumber = new StringContainer();
        public StringContainer fmnemonic = new StringContainer();



        /// <summary>
        /// A newly built object starts as New, so saving it inserts a row unless status is changed
        /// first.
        /// </summary>
        public FACILITIES()
        {
            status = eStatus.New;
        }

    }

    public class FACILITIESLIST
    {

        private ABList<FACILITIES> facilitiyList = new ABList<FACILITIES>(); 


    }
}
