/*
 * Reads and writes racestatic rows, where race and species entries share one table and are told
 * apart by sr_type. The public Race and Species methods forward to private readdt, readByID and
 * readAll with a RaceType, or to the same saveRace. Every method creates its own MySQLHelper,
 * disconnects it in finally, and logs exceptions through xLogger instead of rethrowing. Each
 * method then returns a fallback of its own: false, null, an empty string, an empty table or list,
 * or true for isUsed and codeExists. getScalarInt's -1 is treated throughout as "no row".
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace peldaBex
{
    public class RaceHelper
    {
        /// <summary>
        /// Shared logger instance. Every catch block here writes the exception message to it.
        /// </summary>
        xLogger logger = xLogger.Instance;
        
        /// <summary>
        /// Returns race rows as a DataTable, and false only when the query throws.
        /// </summary>
        public bool readRaces(out DataTable thisdt)
        {
            thisdt = new DataTable();
            return readdt(out thisdt, RaceType.Race);
        }

        /// <summary>
        /// Looks up sr_idx by code. The query has no sr_type filter, so a species code matches too.
        /// A -1 from getScalarInt is turned into null, and an exception also leaves null.
        /// </summary>
        public int? readRace(string code_)
        {
            int? raceId = null;

            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();

                string QueryString = "Select sr_idx from racestatic Where sr_code = @Code";
                // Cleared first so no earlier parameter is left on the helper's command.
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Code", code_);
                raceId = dbSQL.getScalarInt(QueryString);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "Race", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            if (raceId == -1)
            {
                raceId = null;
            }

            return raceId;
        }

        public string readRaceByID(int? id)
        {
            return readByID(id, RaceType.Race);
        }

        /// <summary>
        /// Checks whether an sr_idx is referenced: patient.pt_race first, then
        /// refrngnum.refrng_species, then deltarng.delta_species, stopping at the first nonzero
        /// count. For example, idx 5 with 0 patients and 2 refrngnum rows returns true without
        /// querying deltarng. A database error also returns true, so a failure reads as in use.
        /// </summary>
        public bool isUsed(int idx)
        {
            bool isUsed = false;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = String.Format("Select Count(*) from patient Where pt_race={0}", idx);
                if (dbSQL.getScalarInt(query) != 0)
                {
                    isUsed = true;
                }
                else
                {
                    query = String.Format("Select Count(*) from refrngnum Where refrng_species={0}", idx);
                    if (dbSQL.getScalarInt(query) != 0)
                    {
                        isUsed = true;
                    }
                    else
                    {
                        query = String.Format("Select Count(*) From deltarng Where delta_species={0}", idx);
                        if (dbSQL.getScalarInt(query) != 0)
                        {
                            isUsed = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "cRace", ex.Message.ToString());
                isUsed = true;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return isUsed;
        }

        /// <summary>
        /// Starts true, and only a -1 from getScalarInt (no matching sr_code of any sr_type) turns
        /// it false. An exception leaves it true, so a failed lookup reads as an existing code.
        /// </summary>
        public bool codeExists(string code)
        {
            bool codeExists = true;
            MySQLHelper dbSQL = null;
            string query = "Select sr_idx From racestatic Where sr_code = @Code";

            try
            {
                dbSQL = new MySQLHelper();
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Code", code);

                if (dbSQL.getScalarInt(query) == -1)
                {
                    codeExists = false;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "cRace", ex.Message.ToString());
                codeExists = true;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return codeExists;
        }

        /// <summary>
        /// Persists one RACE according to its status and returns whether the statement succeeded.
        /// </summary>
        public bool saveRace(RACE localRace)
        {
            MySQLHelper dbSQL = null;

            bool sts = true;

            try
            {
                dbSQL = new MySQLHelper();

                string query;

                // Existing, or any other status, matches no case, runs no SQL and returns true.
                switch (localRace.status)
                {
                    // InsertQuery returns the new key or -1. On success the key goes into sr_idx
                    // and status becomes Existing, which matches no case, so a later save runs
                    // nothing.
                    case eStatus.New:
                        query = "Insert into racestatic ";
                        query = setRaceQuery(query, true, localRace);
                        setRaceParameters(localRace, dbSQL);
                        int i = dbSQL.InsertQuery(query);
                        if (i == -1)
                        {
                            sts = false;
                        }
                        else
                        {
                            localRace.sr_idx.Set(i);
                            localRace.status = eStatus.Existing;
                        }
                        break;
                    // The update is keyed on @Idx. Status returns to Existing only if NonQuery
                    // reports success, so a failed update stays Dirty.
                    case eStatus.Dirty:
                        query = "Update racestatic ";
                        query = setRaceQuery(query, false, localRace);
                        setRaceParameters(localRace, dbSQL);
                        sts = dbSQL.NonQuery(query);
                        if (sts == true)
                            localRace.status = eStatus.Existing;

                        break;
                    // sr_idx is formatted into the SQL text, and status is left as Delete.
                    case eStatus.Delete:
                        query = String.Format("Delete From racestatic where sr_idx={0}", localRace.sr_idx.Get());
                        sts = dbSQL.NonQuery(query);
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "cRace", ex.Message.ToString());
                sts = false;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return sts;
        }

        public ABList<RACE> readRaceAll()
        {
            return readAll(RaceType.Race);
        }

        private string setRaceQuery(string query, bool newflag, RACE thisRace)
        {
            query = String.Format("{0} Set sr_code = @Code,", query);
            query = String.Format("{0} sr_desc = @Desc,", query);
            query = String.Format("{0} sr_type = @Type", query);

            if (!newflag)
            {
                query = String.Format("{0} Where sr_idx = @Idx", query);
            }

            return query;
        }

        private void setRaceParameters(RACE thisRace, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Code", thisRace.sr_code.Get());
            dbSQL.command.Parameters.AddWithValue("@Desc", thisRace.sr_desc.Get());
            dbSQL.command.Parameters.AddWithValue("@Type", thisRace.sr_type);
            dbSQL.command.Parameters.AddWithValue("@Idx", thisRace.sr_idx.Get());
        }

        /// <summary>
        /// Count is read once and index 0 is removed each time, so a collection of 3 loses items at
        /// 0, 0 and 0 and ends empty. Looping on the live Count instead would leave items behind.
        /// </summary>
        private void clearParameters(MySQLHelper dbSQL)
        {
            int count = dbSQL.command.Parameters.Count;
            for (int i = 0; i < count; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

        public bool readSpecies(out DataTable thisdt)
        {
            return readdt(out thisdt, RaceType.Species);
        }

        public string readSpeciesByID(int? id)
        {
            return readByID(id, RaceType.Species);
        }

        /// <summary>
        /// Same path as saveRace. The sr_type written comes from localRace.sr_type, so the caller
        /// must set it.
        /// </summary>
        public bool saveSpecies(RACE localRace)
        {
            return saveRace(localRace);
        }

        public ABList<RACE> readSpeciesAll()
        {
            return readAll(RaceType.Species);
        }

        /// <summary>
        /// Filters on sr_type equal to 1 as well as on the code. A -1 comes back as null, whether
        /// it came from no match or from an exception leaving the initial value.
        /// </summary>
        public int? getSpeciesIdByCode(string code)
        {
            int speciesId = -1;

            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();

                string QueryString = String.Format("Select sr_idx from racestatic Where sr_code=@Code And sr_type={0}", 1);
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Code", code);
                speciesId = dbSQL.getScalarInt(QueryString);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "cRace", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            if (speciesId == -1)
            {
                return null;
            }

            return speciesId;
        }

        /// <summary>
        /// Shared by readRaces and readSpecies. It selects sr_idx, plus sr_code and sr_desc renamed
        /// to Code and Description, for the given type. On an exception thisdt stays the empty
        /// table created at the start and the result is false.
        /// </summary>
        private bool readdt(out DataTable thisdt, RaceType type)
        {
            thisdt = new DataTable();
            bool sts = true;
            string query = String.Format("Select sr_idx, sr_code as Code, sr_desc as Description from racestatic Where sr_type={0}", Convert.ToInt32(type));

            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                thisdt = dbSQL.dtQuery(query);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "cRace", ex.Message.ToString());
                sts = false;
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return sts;
        }

        /// <summary>
        /// Returns sr_code for the id and type. A null id returns an empty string without opening a
        /// connection, and an exception also returns an empty string.
        /// </summary>
        private string readByID(int? id, RaceType type)
        {
            string sex_value = String.Empty;

            MySQLHelper dbSQL = null;

            if (id == null)
            {
                return String.Empty;
            }

            try
            {
                dbSQL = new MySQLHelper();

                string QueryString = String.Format("Select sr_code from racestatic Where sr_idx={0} And sr_type={1}", id, Convert.ToInt32(type));
                sex_value = dbSQL.getScalarString(QueryString);
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "cRace", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return sex_value;
        }

        /// <summary>
        /// Loads one row of the given type into a new RACE, or returns null when no row matches or
        /// the query throws. The returned object keeps status New from its constructor, so passing
        /// it straight to saveRace would take the insert branch.
        /// </summary>
        public RACE readRace(int? raceId_, RaceType type)
        {
            RACE localRace = null;

            DataTable dt = new DataTable();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                // A null raceId_ formats as nothing, leaving the sr_idx comparison empty in the
                // SQL text.
                string query = String.Format("Select * from racestatic Where sr_type={0} And sr_idx={1}",
                                            Convert.ToInt32(type), raceId_);
                dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count > 0)
                {
                    localRace = new RACE();
                    localRace.sr_idx.Set(dt.Rows[0]["sr_idx"]);
                    localRace.sr_code.Set(dt.Rows[0]["sr_code"]);
                    localRace.sr_desc.Set(dt.Rows[0]["sr_desc"]);
                    // An unboxing cast, so the column must come back boxed as the enum's
                    // underlying type or it throws.
                    localRace.sr_type = (RaceType)dt.Rows[0]["sr_type"];
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "RaceHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return localRace;
        }
        
        /// <summary>
        /// Builds one RACE per row of the given type, each with status New. If a row throws
        /// mid-loop, the exception is logged and the rows already added are still returned.
        /// </summary>
        private ABList<RACE> readAll(RaceType type)
        {
            DataTable dt = new DataTable();
            ABList<RACE> races = new ABList<RACE>();
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                string query = String.Format("Select * From racestatic Where sr_type={0}", Convert.ToInt32(type));
                dt = dbSQL.dtQuery(query);
                foreach (DataRow dr in dt.Rows)
                {
                    RACE localRace = new RACE();
                    localRace.sr_idx.Set(dr["sr_idx"]);
                    localRace.sr_code.Set(dr["sr_code"]);
                    localRace.sr_desc.Set(dr["sr_desc"]);
                    localRace.sr_type = (RaceType)dr["sr_type"];
                    races.Add(localRace);
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "RaceHelper", ex.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }

            return races;
        }

    }
}
