using System;
using System.Collections.Generic;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// A physicians row, old-style: every column in a container read with Get().
    /// </summary>
    public class PHYSICIANS
    {
        public eStatus status = eStatus.New;

        public NullableInt32Container doc_id = new NullableInt32Container();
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
    }

    /// <summary>
    /// Reads physicians rows. Each call owns one MySQLHelper and disconnects it in finally.
    /// Database errors are logged, not thrown.
    /// </summary>
    public class PhysicianHelper
    {
        private xLogger logger = xLogger.Instance;

        /// <summary>
        /// The physician with this doc_id; null when id is null, nothing is found or the query fails.
        /// </summary>
        public PHYSICIANS readPhysician(int? id)
        {
            if (!id.HasValue)
                return null;
            return readOne("Select * From physicians Where doc_id=@docId", "@docId", id.Value);
        }

        /// <summary>
        /// The physician with this doc_code; null when nothing is found or the query fails.
        /// </summary>
        public PHYSICIANS readPhysician(string code)
        {
            return readOne("Select * From physicians Where doc_code=@docCode", "@docCode", code);
        }

        /// <summary>
        /// Prefix, first, middle and last name and suffix, the empty ones left out; empty when id is
        /// null or no row is found.
        /// </summary>
        public string makePhysicianName(int? id)
        {
            PHYSICIANS doc = readPhysician(id);
            if (doc == null)
                return string.Empty;

            List<string> parts = new List<string>();
            foreach (string part in new[] { doc.doc_prefix.Get(), doc.doc_fname.Get(), doc.doc_middlename.Get(), doc.doc_lname.Get(), doc.doc_suffix.Get() })
            {
                if (!string.IsNullOrWhiteSpace(part))
                    parts.Add(part.Trim());
            }
            return string.Join(" ", parts);
        }

        /// <summary>
        /// The physician's practice: its name and the physician's address. Null when id is null or
        /// no row is found. City line example: "Springfield", "IL" and "62701" give
        /// "Springfield, IL  62701".
        /// </summary>
        public Practice makePhyPracticeInfo(int? id)
        {
            PHYSICIANS doc = readPhysician(id);
            if (doc == null)
                return null;

            Practice thisPractice = new Practice();
            thisPractice.practice_Name = doc.doc_practice.Get();
            thisPractice.practice_address = doc.doc_addr1.Get();
            thisPractice.practice_addr2 = doc.doc_addr2.Get();
            thisPractice.practice_CityStZip = doc.doc_city.Get() + ", " + doc.doc_state.Get() + "  " + doc.doc_zip.Get();
            return thisPractice;
        }

        /// <summary>
        /// Maps a physicians row; the result is marked Existing.
        /// </summary>
        public static PHYSICIANS setPhysician(DataRow dr, PHYSICIANS doc)
        {
            doc.doc_id.Set(dr["doc_id"]);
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
            return doc;
        }

        private PHYSICIANS readOne(string query, string param, object value)
        {
            MySQLHelper dbSQL = null;
            PHYSICIANS doc = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue(param, value);
                DataTable dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count > 0)
                    doc = setPhysician(dt.Rows[0], new PHYSICIANS());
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
            return doc;
        }
    }
}
