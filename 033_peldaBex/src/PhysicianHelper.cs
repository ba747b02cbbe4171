/*
 * Reads a single physicians row, by id or by code, into a PHYSICIANS holder of container fields,
 * and builds a display name and a practice address from it. Each public reader goes through the
 * private readPhysician(column, value). That method opens its own MySQLHelper, runs a
 * one-parameter query and fills the holder from the first row via setPhysician. It disconnects in
 * finally. Callers get null when no row matches or the read fails. makePhysicianName and
 * makePhyPracticeInfo turn that null into an empty string or a blank Practice.
 */
using System;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// One physicians row, read by PhysicianHelper.
    /// </summary>
    public class PHYSICIANS
    {
        /// <summary>
        /// The constructor sets New, and setPhysician changes it to Existing only after every
        /// column has been copied.
        /// </summary>
        public eStatus status;

        public StringContainer doc_code = new StringContainer();
        public StringContainer doc_prefix = new StringContainer();
        public StringContainer doc_fname = new StringContainer();
        public StringContainer doc_middlename = new StringContainer();
        public StringContainer doc_lname = new StringContainer();
        public StringContainer doc_suffix = new StringContainer();
        public StringContainer doc_addr1 = new StringContainer();
        public StringContainer doc_addr2 = new StringContainer();
        public StringContainer doc_city = new StringContainer();
        public StringContainer doc_state = new StringContainer();
        public StringContainer doc_zip = new StringContainer();
        public StringContainer doc_fax = new StringContainer();
        public BoolConverter doc_faxvalidate = new BoolConverter();
        public StringContainer doc_email = new StringContainer();
        public StringContainer doc_upin = new StringContainer();
        public StringContainer doc_password = new StringContainer();
        public StringContainer doc_practice = new StringContainer();

        public PHYSICIANS()
        {
            status = eStatus.New;
        }
    }

    /// <summary>
    /// Reads physicians rows. Each call owns one MySQLHelper and disconnects it in finally.
    /// Database errors are logged, not thrown.
    /// </summary>
    public class PhysicianHelper
    {
        private xLogger logger = xLogger.Instance;

        /// <summary>
        /// Returns null when no physician has this id or the read fails.
        /// </summary>
        public PHYSICIANS readPhysician(int? id)
        {
            // A null id returns before any connection is opened.
            if (id == null)
                return null;
            return readPhysician("doc_id", id);
        }

        /// <summary>
        /// Looks up by doc_code; null when nothing is found.
        /// </summary>
        public PHYSICIANS readPhysician(string code)
        {
            return readPhysician("doc_code", code);
        }

        /// <summary>
        /// "Last, First" of the physician; an empty string when there is none.
        /// </summary>
        public string makePhysicianName(int? id)
        {
            PHYSICIANS doc = readPhysician(id);
            if (doc == null)
                return string.Empty;
            // Same "Last, First" rule as PhysicianDto.PhysicianName, but read from the database on
            // each call.
            if (string.IsNullOrEmpty(doc.doc_fname.Get()))
                return doc.doc_lname.Get();
            return doc.doc_lname.Get() + ", " + doc.doc_fname.Get();
        }

        /// <summary>
        /// The practice name and address of the physician; blank lines when there is none.
        /// </summary>
        public Practice makePhyPracticeInfo(int? id)
        {
            Practice prac = new Practice();
            PHYSICIANS doc = readPhysician(id);
            if (doc == null)
                return prac;
            // The ?? keeps each line non-null even if a container returns null.
            prac.practice_Name = doc.doc_practice.Get() ?? string.Empty;
            prac.practice_address = doc.doc_addr1.Get() ?? string.Empty;
            prac.practice_addr2 = doc.doc_addr2.Get() ?? string.Empty;
            // Trimming spaces and commas drops empty parts at the ends. Example: city "Austin",
            // state "TX", zip "" gives "Austin, TX " and then "Austin, TX". All three empty give
            // ",  " and then "".
            prac.practice_CityStZip = string.Format("{0}, {1} {2}", doc.doc_city.Get(), doc.doc_state.Get(), doc.doc_zip.Get()).Trim(' ', ',');
            return prac;
        }

        /// <summary>
        /// Only value_ is a parameter; column_ is pasted into the SQL text, and the overloads pass
        /// the fixed names doc_id and doc_code. When several rows match, only the first is used.
        /// </summary>
        private PHYSICIANS readPhysician(string column_, object value_)
        {
            MySQLHelper dbSQL = null;
            PHYSICIANS thisPhysician = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Value", value_);
                DataTable dt = dbSQL.dtQuery(string.Format("Select * From physicians Where {0}=@Value", column_));
                // Zero rows leave thisPhysician null, which is the "not found" result.
                if (dt.Rows.Count > 0)
                {
                    thisPhysician = new PHYSICIANS();
                    setPhysician(dt.Rows[0], thisPhysician);
                }
            }
            catch (Exception ex)
            {
                // If setPhysician throws after the object is created, the partly filled object is
                // returned with status still New.
                logger.logEvnt(xLogger.ErrorType.Database, "PhysicianHelper", ex.Message.ToString());
            }
            finally
            {
                // The finally block disconnects on a normal return and on a logged error alike.
                if (dbSQL != null)
                {
                    dbSQL.Disconnect();
                }
            }
            return thisPhysician;
        }

        /// <summary>
        /// Reads columns by name, so a missing column throws inside readPhysician's try and is
        /// logged there. Only the columns listed here are copied.
        /// </summary>
        private void setPhysician(DataRow dr, PHYSICIANS doc)
        {
            doc.doc_code.Set(dr["doc_code"]);
            doc.doc_prefix.Set(dr["doc_prefix"]);
            doc.doc_fname.Set(dr["doc_fname"]);
            doc.doc_middlename.Set(dr["doc_middlename"]);
            doc.doc_lname.Set(dr["doc_lname"]);
            doc.doc_suffix.Set(dr["doc_suffix"]);
            doc.doc_addr1.Set(dr["doc_addr1"]);
            doc.doc_addr2.Set(dr["doc_addr2"]);
            doc.doc_city.Set(dr["doc_city"]);
            doc.doc_state.Set(dr["doc_state"]);
            doc.doc_zip.Set(dr["doc_zip"]);
            doc.doc_fax.Set(dr["doc_fax"]);
            doc.doc_faxvalidate.Set(dr["doc_faxvalidate"]);
            doc.doc_email.Set(dr["doc_email"]);
            doc.doc_upin.Set(dr["doc_upin"]);
            doc.doc_password.Set(dr["doc_password"]);
            doc.doc_practice.Set(dr["doc_practice"]);
            doc.status = eStatus.Existing;
        }
    }
}
