/*
 * Loads form-field defaults from the database table "defaults" into a lazily created singleton and
 * applies them to patient, visit and sample objects. The first Instance access runs
 * initializeDefaults, which queries the table once per group (PATIENT, SAMPLE, VISIT), maps each
 * row through setClass and appends it to that group's list. Each setDefaults method walks one list
 * and writes each non-empty value, converted by convertValue according to its function code, into
 * the target under the field name plus an underscore. refreshDefaults reloads all three lists in
 * place after the table changes.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace peldaBex
{
    public class Defaults
    {
        /// <summary>
        /// One row of the defaults table, filled by setClass; taborder comes from def_order and
        /// function from def_ptype.
        /// </summary>
        public class fields
        {
            public string fieldname { get; set; }
            public bool required { get; set; }
            public string fieldtype { get; set; }
            public string value { get; set; }
            public bool visable { get; set; }
            public int taborder { get; set; }
            public string labeltext { get; set; }
            public string errortext { get; set; }
            public string function { get; set; }
        }

        private static Defaults instance;
        /// <summary>
        /// These public lists are cleared and refilled in place on each load, so a reference a
        /// caller holds sees the reloaded contents.
        /// </summary>
        public List<fields> patientDefaults = new List<fields>();
        public List<fields> sampleDefaults = new List<fields>();
        public List<fields> visitDefaults = new List<fields>();
        private xLogger logger = xLogger.Instance;

        private Defaults()
        {
            initializeDefaults();
        }

        public static Defaults Instance
        {
            get
            {
                // Construction runs the database queries while this lock is held, so concurrent
                // first callers wait until loading finishes and all get the same instance.
                lock (syncroot)
                {
                    if (instance == null)
                    {
                        instance = new Defaults();
                    }

                    return instance;
                }
            }
        }

        private void initializeDefaults()
        {
            // Clearing first keeps a refresh from appending duplicates of rows already loaded.
            patientDefaults.Clear();
            DataTable dt = new DataTable();

            sampleDefaults.Clear();
            DataTable dts = new DataTable();

            visitDefaults.Clear();
            DataTable dtv = new DataTable();

            MySQLHelper msqlh = null;
            // One helper and connection serves all three queries, and the finally block
            // disconnects it even when a query fails.
            try
            {
                msqlh = new MySQLHelper();

                string query = "Select * From defaults Where def_group = 'PATIENT'";
                dt = msqlh.dtQuery(query);

                foreach (DataRow dr in dt.Rows)
                {
                    patientDefaults.Add(setClass(dr));
                }


                query = "Select * From defaults Where def_group = 'SAMPLE'";
                dts = msqlh.dtQuery(query);

                foreach (DataRow dr in dts.Rows)
                {
                    sampleDefaults.Add(setClass(dr));
                }

                query = "Select * From defaults Where def_group = 'VISIT'";
                dtv = msqlh.dtQuery(query);

                foreach (DataRow dr in dtv.Rows)
                {
                    visitDefaults.Add(setClass(dr));
                }
            }
            catch (System.Exception e)
            {
                // A failed query or row conversion is only logged; lists keep whatever rows were
                // added before the failure, and later groups stay empty.
                logger.logEvnt(xLogger.ErrorType.Database, "Defaults", e.Message.ToString());
            }
            finally
            {
                if(msqlh != null)
                {
                    msqlh.Disconnect();
                }
            }
        }

        private fields setClass(DataRow dr)
        {
            fields f = new fields();

            f.fieldname = dr["def_field"].ToString();
            // Any nonzero integer means true, so 2 gives true and 0 gives false; a value
            // Convert.ToInt32 cannot handle throws and ends the load in the catch block.
            f.required = Convert.ToInt32(dr["def_required"]) == 0 ? false : true;
            f.fieldtype = dr["def_type"].ToString();
            f.value = dr["def_value"].ToString();
            f.visable = Convert.ToInt32(dr["def_visable"]) == 0 ? false : true;
            f.taborder = Convert.ToInt32(dr["def_order"]);
            f.labeltext = dr["def_labletext"].ToString();
            f.errortext = dr["def_errortext"].ToString();
            f.function = dr["def_ptype"].ToString();
            return f;
        }

        /// <summary>
        ///     Call this method befor accessing this object after a change in the database defaults.  
        ///     Changes will not be reflected in this object otherwise.
        /// </summary>
        public void refreshDefaults()
        {
            initializeDefaults();
        }

        public void setDefaultsPatient(Patient patient)
        {
            foreach (fields field in patientDefaults)
            {
                // Rows with an empty value are skipped, so the target keeps its own value for that
                // field.
                if (field.value != string.Empty)
                {
                    // The key is the field name with "_" appended, so field "abc" is written as
                    // "abc_"; a null from convertValue is still assigned.
                    patient[field.fieldname + "_"] = convertValue(field);
                }
            }
        }

        public void setDefaultsVisit(Visit visit)
        {
            foreach (fields field in visitDefaults)
            {
                if (field.value != string.Empty)
                {
                    visit[field.fieldname + "_"] = convertValue(field);
                }
            }
        }

        public void setDefaultsSample(Sample sample)
        {
            foreach (fields field in sampleDefaults)
            {
                if (field.value != string.Empty)
                {
                    sample[field.fieldname + "_"] = convertValue(field);
                }
            }
        }

        private object convertValue(fields field)
        {
            switch (field.function)
            {
                case "Vty":  //Visit Type              
                case "Usr":  //Users
                case "Spc":  //Specimen Type
                case "Rel":  //Religions
                case "Rac":  //Races
                case "Phy":  //Physicians
                case "Loc":  //Location
                case "Ins":  //Insurance
                case "Bil":  //Bill Type Idx
                    // Lookup codes expect an integer index: value "12" returns 12, while "x" fails
                    // TryParse and returns null.
                    int outdata = -1;
                    if (int.TryParse(field.value, out outdata))
                    {
                        return outdata;
                    }
                    else
                    {
                        return null;
                    }

                case "TF":  //Boolean
                    // The comparison is case-sensitive, so "True" or "1" yields false.
                    if (field.value == "true")
                        return true;
                    else
                        return false;

                case "DT": //Dates
                    // "now" in any case gives the current time at the moment defaults are applied;
                    // any other text, including a literal date, gives null.
                    if (field.value.ToUpper() == "NOW")
                        return DateTime.Now;
                    else
                        return null;
                case "Aut": // Auto Gen
                    return field.value;
                case "Sex":  //Sex
                    return field.value;
            }
            // Any function code not listed above yields null.
            return null;

        }

        /// <summary>
        /// Static lock object shared by every Instance call.
        /// </summary>
        private static object syncroot = new object();


    }
}
