/*
 * Reads and inserts rows of a client's patient table, using the client string as the database name
 * in the connection string from DatabaseXML. Each call opens its own MySQLHelper and disconnects
 * it in finally. Both Read overloads return the first matching row mapped by SetClass, or null
 * when nothing matches or any exception occurs, so a missing patient and a failed query look the
 * same to callers. InsertOrUpdate builds its statement through SetQuery, which binds parameters on
 * the helper's command before InsertQuery runs it. An instance serves both as record and accessor,
 * so Read is called on one object and returns another.
 */
using System;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
    public class WebPatient
    {
        /// <summary>
        /// Returns an object containing the patient data
        /// for the given patient id.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="patientid_"></param>
        /// <returns></returns>
        public WebPatient Read(string client, int patientid_)
        {
            MySQLHelper dbSQL = null;
            WebPatient Result = null;
            try
            {
                dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
                // patientid_ is an int, so it is formatted in without quotes; e.g. 42 gives
                // "Select * from patient Where patient_id = 42".
                System.Data.DataTable dt = dbSQL.dtQuery(string.Format("Select * from patient Where patient_id = {0}", patientid_));
                if (dt.Rows.Count > 0)
                {
                    Result = SetClass(dt.Rows[0]);
                }
            }
            catch (Exception )
            {

            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return Result;
        }

        public WebPatient Read(string client, string mrn_)
        {
            MySQLHelper dbSQL = null;
            WebPatient Result = null;
            try
            {
                dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
                // The MRN is escaped and single-quoted, and a null MRN is searched as the empty
                // string.
                System.Data.DataTable dt = dbSQL.dtQuery("Select * from patient Where patient_mrn = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(mrn_ ?? string.Empty) + "'");
                if (dt.Rows.Count > 0)
                {
                    Result = SetClass(dt.Rows[0]);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return Result;
        }

        /// <summary>
        /// Only patients with a negative patient_id are inserted and get the new id; others are
        /// left untouched. Any exception is swallowed and false is returned.
        /// </summary>
        public bool InsertOrUpdate(string client, WebPatient patient_)
        {
            MySQLHelper dbSQL = null;

            try
            {
                // Open the database
                dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));

                // Patient record                
                if (patient_.patient_id < 0)
                {
                    string sQuery = SetQuery(patient_, dbSQL, "Insert Into patient ",true);
                    // A negative result also overwrites patient_id, so after a failed insert the
                    // object is still treated as new on the next call.
                    patient_.patient_id = dbSQL.InsertQuery(sQuery);
                    if (patient_.patient_id < 0)
                        return false;
                }
            }
            catch (Exception )
            {
                return false;
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return true;
        }

        private string SetQuery(WebPatient patient_, MySQLHelper dbSQL, string sQuery, bool fNew)
        {
            string query = sQuery; 
            query += " Set patient_mrn = @MRN, patient_ssn = @SSN, patient_dob = @DOB,\r\n                " +
                        "patient_sex = @Sex, patient_maiden = @Maiden, patient_lname = @Lname, patient_fname = @Fname,\r\n                " +
                        "patient_initial = @Initial, patient_race = @RACE, addr1 = @Addr1, addr2 = @Addr2,\r\n                " +
                        "city = @City, state = @State, zip = @Zip, country = @Country, homephone = @HomePhone,\r\n                " +
                        "workphone = @Workphone, cellphone = @CellPhone, email = @Email, island=@Island";
            if (!fNew)
                query = " Where patient_id = @IDX";

            MySQLHelper.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@MRN", patient_.patient_mrn);
            dbSQL.command.Parameters.AddWithValue("@SSN", patient_.patient_ssn);
            dbSQL.command.Parameters.AddWithValue("@DOB", patient_.patient_dob);
            dbSQL.command.Parameters.AddWithValue("@Sex", patient_.patient_sex);
            dbSQL.command.Parameters.AddWithValue("@Maiden", patient_.patient_maiden);
            dbSQL.command.Parameters.AddWithValue("@Lname", patient_.patient_lname);
            dbSQL.command.Parameters.AddWithValue("@Fname", patient_.patient_fname);
            dbSQL.command.Parameters.AddWithValue("@Initial", patient_.patient_initial);
            dbSQL.command.Parameters.AddWithValue("@RACE", patient_.patient_race);
            dbSQL.command.Parameters.AddWithValue("@Addr1", patient_.addr1);
            dbSQL.command.Parameters.AddWithValue("@Addr2", patient_.addr2);
            dbSQL.command.Parameters.AddWithValue("@City", patient_.city);
            dbSQL.command.Parameters.AddWithValue("@State", patient_.state);
            dbSQL.command.Parameters.AddWithValue("@Zip", patient_.zip);
            dbSQL.command.Parameters.AddWithValue("@Country", patient_.country);
            dbSQL.command.Parameters.AddWithValue("@HomePhone", patient_.homephone);
            dbSQL.command.Parameters.AddWithValue("@Workphone", patient_.workphone);
            dbSQL.command.Parameters.AddWithValue("@CellPhone", patient_.cellphone);
            dbSQL.command.Parameters.AddWithValue("@Email", patient_.email);
            dbSQL.command.Parameters.AddWithValue("@Island", patient_.island);
            dbSQL.command.Parameters.AddWithValue("@IDX", patient_.patient_id);
            return query;
        }
        /// <summary>
        /// Maps one row to a new WebPatient. patient_id, patient_race and visits take .Value of a
        /// nullable result, so a null there throws, and the calling Read catches that and returns
        /// null. The date and string columns come straight from the helper's converters.
        /// </summary>
        private WebPatient SetClass(System.Data.DataRow row_)
        {
            WebPatient info = new WebPatient
            {
                patient_id = row_.ToInt("patient_id", true).Value,
                patient_mrn = row_.ToDbString("patient_mrn"),
                patient_dob = row_.DbToDateTime("patient_dob"),
                patient_fname = row_.ToDbString("patient_fname"),
                patient_lname = row_.ToDbString("patient_lname"),
                patient_initial = row_.ToDbString("patient_initial"),
                patient_maiden = row_.ToDbString("patient_maiden"),
                patient_race = row_.ToInt("patient_race",false).Value,
                patient_sex = row_.ToDbString("patient_sex"),
                patient_ssn = row_.ToDbString("patient_ssn"),
                addr1 = row_.ToDbString("addr1"),
                addr2 = row_.ToDbString("addr2"),
                city = row_.ToDbString("city"),
                state = row_.ToDbString("state"),
                zip = row_.ToDbString("zip"),
                cellphone = row_.ToDbString("cellphone"),
                country = row_.ToDbString("country"),
                email = row_.ToDbString("email"),
                homephone = row_.ToDbString("homephone"),
                workphone = row_.ToDbString("workphone"),
                island = row_.ToDbString("island"),
                visits = row_.ToInt("visits",false).Value
            };
            return info;
        }
        /// <summary>
        /// Property names match the patient table's columns, which SetClass and SetQuery spell out
        /// by hand, so a new column needs a line in both.
        /// </summary>
        public int patient_id { get; set; }
        public string patient_mrn { get; set; }
        public string patient_ssn { get; set; }
        public DateTime patient_dob { get; set; }
        public string patient_sex { get; set; }
        public string patient_maiden { get; set; }
        public string patient_lname { get; set; }
        public string patient_fname { get; set; }
        public string patient_initial { get; set; }
        public int patient_race { get; set; }
        public int visits { get; set; }
        public string addr1 { get; set; }
        public string addr2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string country { get; set; }
        public string homephone { get; set; }
        public string workphone { get; set; }
        public string cellphone { get; set; }
        public string email { get; set; }
        public string island { get; set; }
    }
}
