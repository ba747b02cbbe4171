/*
 * Defines the patient record, a lighter patient search hit with its visit ids and samples, and
 * extension methods that fill these shapes from query rows. Init builds one PatientDto from a
 * single row and marks it Existing, so PatientModel.InsertOrUpdate leaves it unwritten until its
 * status changes. FindInit appends one search hit per row to the model's lFpDvo list, while
 * VisitInit and SampleInit append to the hit they are given. None of the methods clear a list
 * before adding to it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// An offset and a row cap; the cap is 10000 unless a caller sets another value.
    /// </summary>
    public class ReadLimit
    {
        public int offset { get; set; }
        public int limit { get; set; } = 10000;
    }

    public class PatientDto
    {
        #region properties
        /// <summary>
        /// Built as "last, first middle" on each read. With pt_lname "Lee", pt_fname "Ann" and an
        /// empty pt_mi the result is "Lee, Ann " with a trailing space. A null part adds nothing to
        /// the text.
        /// </summary>
        public string FullName
        {
            get
            {
                return (pt_lname + ", " + pt_fname + " " + pt_mi);
            }
        }

        public string pt_mrn { get; set; } = string.Empty;
        public string pt_ssn { get; set; } = string.Empty;
        public string pt_emrmrn { get; set; } = string.Empty;
        public string pt_fname { get; set; } = string.Empty;
        public string pt_lname { get; set; } = string.Empty;
        public string pt_mi { get; set; } = string.Empty;
        public string pt_sex { get; set; } = string.Empty;
        /// <summary>
        /// DateTime.MinValue stands for a date that has not been set, because the type cannot hold
        /// null.
        /// </summary>
        public DateTime pt_dob { get; set; } = DateTime.MinValue;
        public DateTime pt_tob { get; set; } = DateTime.MinValue;
        public DateTime pt_dtcreate { get; set; } = DateTime.MinValue;
        /// <summary>
        /// The nullable ints stay null until a row or a caller gives them a value.
        /// </summary>
        public int? pt_createby { get; set; } = null;
        public string pt_addr1 { get; set; } = string.Empty;
        public string pt_addr2 { get; set; } = string.Empty;
        public string pt_city { get; set; } = string.Empty;
        public string pt_city2 { get; set; } = string.Empty;
        public string pt_state { get; set; } = string.Empty;
        public string pt_zip { get; set; } = string.Empty;
        public string pt_country { get; set; } = string.Empty;
        public string pt_hphone { get; set; } = string.Empty;
        public string pt_wphone { get; set; } = string.Empty;
        public string pt_email { get; set; } = string.Empty;
        public string pt_cell { get; set; } = string.Empty;
        public int? pt_race { get; set; } = null;
        public int? pt_species { get; set; } = null;
        public string pt_comments { get; set; } = string.Empty;
        public string pt_maidenname { get; set; } = string.Empty;
        public int? pt_primaryphysician { get; set; } = null;
        public int? pt_primarylocation { get; set; } = null;
        public string pt_placermrn { get; set; } = string.Empty;
        public string pt_fillermrn { get; set; } = string.Empty;
        public int? pt_facility { get; set; } = null;
        /// <summary>
        /// No initializer, so this holds the enum's zero value until it is set. Init sets Existing,
        /// and PatientModel.Read sets New when it finds nothing.
        /// </summary>
        public eStatus status { get; set; }
        /// <summary>
        /// PatientModel.Read fills this only when its flags include Visit; otherwise the list stays
        /// empty.
        /// </summary>
        public List<VisitDto> Visits { get; set; } = new List<VisitDto>();
        #endregion properties
    }

    /// <summary>
    /// A search hit carrying just the identifying columns. Its Visits and Samples start empty and
    /// are filled by VisitInit and SampleInit.
    /// </summary>
    public class FindByPatientDvo
    {
        #region properties
        public string pt_mrn { get; set; } = string.Empty;
        public string pt_fname { get; set; } = string.Empty;
        public string pt_lname { get; set; } = string.Empty;
        public string pt_mi { get; set; } = string.Empty;
        public string pt_sex { get; set; } = string.Empty;
        public DateTime pt_dob { get; set; } = DateTime.MinValue;
        public List<VisitsDvo> Visits { get; set; } = new List<VisitsDvo>();
        public List<SamplesDvo> Samples { get; set; } = new List<SamplesDvo>();
        #endregion properties
    }

    public class VisitsDvo
    {
        public string v_id { get; set; }
    }

    public class SamplesDvo
    {
        public int? s_id { get; set; }
        public string s_accno { get; set; }
        public string s_status { get; set; }
    }

    public static class PatientModelExtensions
    {
        /// <summary>
        /// The model_ receiver only gives the call its extension form; the result is returned
        /// rather than stored. PatientModel.Read assigns it to Dto itself.
        /// </summary>
        public static PatientDto Init(this PatientModel model_, DataRow dr)
        {
            // Each column is read by name, so a row missing one of these columns fails here.
            // PatientModel.Read catches that and records it as an error.
            PatientDto dto = new PatientDto()
            {
                pt_mrn = dr.ToDbString("pt_mrn"),
                pt_ssn = dr.ToDbString("pt_ssn"),
                pt_emrmrn = dr.ToDbString("pt_emrmrn"),
                pt_fname = dr.ToDbString("pt_fname"),
                pt_lname = dr.ToDbString("pt_lname"),
                pt_mi = dr.ToDbString("pt_mi"),
                pt_sex = dr.ToDbString("pt_sex"),
                pt_dob = dr.DbToDateTime("pt_dob"),
                pt_tob = dr.DbToDateTime("pt_tob"),
                pt_createby = dr.ToInt("pt_createby", true),
                pt_addr1 = dr.ToDbString("pt_addr1"),
                pt_addr2 = dr.ToDbString("pt_addr2"),
                pt_city = dr.ToDbString("pt_city"),
                pt_city2 = dr.ToDbString("pt_city2"),
                pt_state = dr.ToDbString("pt_state"),
                pt_zip = dr.ToDbString("pt_zip"),
                pt_country = dr.ToDbString("pt_country"),
                pt_hphone = dr.ToDbString("pt_hphone"),
                pt_wphone = dr.ToDbString("pt_wphone"),
                pt_email = dr.ToDbString("pt_email"),
                pt_cell = dr.ToDbString("pt_cell"),
                pt_race = dr.ToInt("pt_race", true),
                pt_species = dr.ToInt("pt_species", true),
                pt_comments = dr.ToDbString("pt_comments"),
                pt_maidenname = dr.ToDbString("pt_maidenname"),
                pt_primaryphysician = dr.ToInt("pt_primaryphysician", true),
                pt_primarylocation = dr.ToInt("pt_primarylocation", true),
                pt_placermrn = dr.ToDbString("pt_placermrn"),
                pt_fillermrn = dr.ToDbString("pt_fillermrn"),
                pt_dtcreate = dr.DbToDateTime("pt_dtcreate"),
                pt_facility = dr.ToInt("pt_facility", true),
                status = eStatus.Existing
            };
            return dto;
        }

        /// <summary>
        /// Adds to lFpDvo without clearing it, so two calls on the same model give the hits of both
        /// tables. Only six columns are copied, and each hit's Visits and Samples remain empty.
        /// </summary>
        public static void FindInit(this PatientModel model_, DataTable dt_)
        {
            foreach (DataRow r in dt_.Rows)
            {
                model_.lFpDvo.Add(new FindByPatientDvo()
                {
                    pt_mrn = r.ToDbString("pt_mrn"),
                    pt_lname = r.ToDbString("pt_lname"),
                    pt_fname = r.ToDbString("pt_fname"),
                    pt_mi = r.ToDbString("pt_mi"),
                    pt_sex = r.ToDbString("pt_sex"),
                    pt_dob = r.ToDbDateTime("pt_dob"),
                });
            }
        }

        /// <summary>
        /// Adds one visit id per row to the Dvo passed in, not to any list on the model.
        /// </summary>
        public static void VisitInit(this PatientModel model_, DataTable dt_, FindByPatientDvo Dvo)
        {
            foreach (DataRow r in dt_.Rows)
            {
                Dvo.Visits.Add(new VisitsDvo()
                {
                    v_id = r.ToDbString("v_id"),
                });
            }
        }

        /// <summary>
        /// Adds one sample entry per row to Dvo.Samples, with s_id read as a nullable int.
        /// </summary>
        public static void SampleInit(this PatientModel model_, DataTable dt_, FindByPatientDvo Dvo)
        {
            foreach (DataRow r in dt_.Rows)
            {
                Dvo.Samples.Add(new SamplesDvo()
                {
                    s_accno = r.ToDbString("s_accno"),
                    s_status = r.ToDbString("s_status"),
                    s_id = r.ToInt("s_id", true)
                });
            }
        }
    }
}
