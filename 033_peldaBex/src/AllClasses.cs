using System;
using System.Collections.Generic;
using xEngine;


using System.Windows.Forms;
using MySql.Data.MySqlClient;




namespace peldaBex {
    /// <summary>
    /// One interpreted result row for a medication assurance report, carrying the result text plus
    /// the drug and section data needed to group, order and interpret it.
    /// </summary>
    public class Tresults {
        public string comment_Present = string.Empty;
        public string comment_Window = string.Empty;
        public string comment_inconsistent = string.Empty;
        public string test;
        public string result;
        public int dp;
        public string resultType;                   // Threshold | Quantitative
        public string units;                        // "" | ng/mL
        public string raw;
        public string r_comment;
        public int r_rsid;
        public int r_id;
        public string r_refflag;
        public string r_range;
        public string Parent;
        public bool parentConfim;

        /// <summary>
        /// this represents the raw value used to represent the metabolite cutoff for positive or negative 
        /// should be "-", "+" or some integer based cutoff
        /// </summary>
        public string cutoff;

        /// <summary>
        /// this typically represents the maximum threshold result interpretation: e.g. "<300" or "+"
        /// </summary>
        public string upperlimit;

        public bool present;

        /// <summary>
        /// Lets a pass over the result list mark rows it has already handled so a later pass skips
        /// them.
        /// </summary>
        public bool processed;


        /// <summary>
        /// idx of the metabolite drug in sampelDrug
        /// </summary>
        public int sdrug_idx;

        /// <summary>
        /// This holds the results value of the $Expression result (or any result that requires a calculator)
        /// </summary>
        public numericResult ores;

        /// <summary>
        /// This is the displayable value (e.g. p.co instead of p<cutoff)
        /// </summary>
        public string displayValue;

        /// <summary>
        /// This is the string representation of the interpretation:  Negative, Insufficient Drug/Specimen
        /// </summary>
        public string interpretation;

        /// <summary>
        /// Why the result was placed as inconsistent; only meaningful when consistent marks that
        /// section.
        /// </summary>
        public eInconsistentReason reason;


        /// <summary>
        /// Nullable so a drug with no hours value can be told apart from one whose value is zero.
        /// </summary>
        public int? sdrug_hrs;

        /// <summary>
        /// Low and high ends of the detection range; either may be null when the drug defines no
        /// range.
        /// </summary>
        public int? sdrug_dectrnglow;

        public int? sdrug_dectrngHigh;

        public string drgf_name;

        public int drgf_idx;

        public int drgf_order;

        public int sdrug_order;

        /// <summary>
        /// Sample id the result came from, used to group results by sample.
        /// </summary>
        public int sid;

        // assigns what section this belongs to usually (p,i,c)
        public eSection consistent;
    }// end class Tresults




    /// <summary>
    /// dynamic representation of medication sections
    /// </summary>
    public class MedicationSection {
        public int medicationIdx { get; set; }

        public string medicationName { get; set; }

        public string lastTaken { get; set; }

        // true if this medication has all _MET metabolites
        public bool allMetabolites { get; set; }


        // normally "MT" - present is "P", inconsistent is "I" 
        public string section { get; set; }
        public eInconsistentReason reason { get; set; }
        /// <summary>
        /// Results under this medication; created empty so callers can add without a null check.
        /// </summary>
        public List<Tresults> results = new List<Tresults>();


    }// end class MedicationSection

    /// <summary>
    /// contains the body of a positve medication assurance interpretation
    /// </summary>
    public class PMAResult {

        /// <summary>
        /// Always created empty by the constructor, so it is never null after construction.
        /// </summary>
        public List<PMAParent> parentList;

        /// <summary>
        /// interpretationType starts as an empty string rather than null, so callers can compare it
        /// without a null check.
        /// </summary>
        public PMAResult(string med) {
            this.medication = med;
            this.interpretationType = string.Empty;
            this.parentList = new List<PMAParent>();
        }

        public string medication { get; set; }

        public string interpretationType { get; set; }



    }


    /// <summary>
    /// contains the body of a positve medication assurance interpretation
    /// </summary>
    public class PMAParent {

        public string parent { get; set; }

        public string value { get; set; }

        public string cutoff { get; set; }

        public string interpretation { get; set; }

        public string comment { get; set; }

        public int? hrs { get; set; }

        public string interpretationType { get; set; }

    }




    /// <summary>
    /// dynamic representaion of the billing file to produce billing records for insurance
    /// </summary>
    public class billlist {
        public string insname;                  // name of the insurance co
        /// <summary>
        /// This list is private and has no accessor, so code outside the class cannot reach it.
        /// </summary>
        List<billPat> patList = new List<billPat>();
    }

    /// <summary>
    /// Nesting goes insurance, patient, visit, sample, order; each level starts with an empty list.
    /// </summary>
    public class billPat {
        public string name;                     //patient name
        public string dob;                      // date of birth
        public string pid;                      // medical rcord number
        public List<billVisit> visitList = new List<billVisit>();
    }
    public class billVisit {
        public string visitID;
        public string billType;
        public List<billSample> sampleList = new List<billSample>();
    }
    public class billSample {
        public string accno;
        public List<billOrder> orderList = new List<billOrder>();
    }
    public class billOrder {
        public string testName;
        /// <summary>
        /// Price is kept as text, so it must be parsed before any arithmetic.
        /// </summary>
        public string price;
        public string icd;


    }


    /// <summary>
    /// used for present
    /// </summary>
    class Present {
        public string parents { get; set; }
        public List<Tresults> metabolites = new List<Tresults>();

    }

    /// <summary>
    /// used for present to hold metabolite / cutoff information for printing
    /// </summary>
    class PresentResults {
        public string metabolite { get; set; }
        public string value { get; set; }
        public string cutoff { get; set; }
        public string interpretation { get; set; }
        /// <summary>
        /// Link key joining these rows to their parent rows in the report data.
        /// </summary>
        public int link { get; set; }

    }

    /// <summary>
    ///  temporary class used for binding order to results and results to resultstatic based on samples and orders
    /// </summary>
    class SampleMedications {

        public int sid { get; set; }
        public string accNo { get; set; }
        public DateTime collected { get; set; }
        public string medications { get; set; }

        /// <summary>
        /// Drug rows for this sample; not created here, so it stays null until it is assigned.
        /// </summary>
        public List<SampleDrugs> sampleMeds { get; set; }

    }

    /// <summary>
    /// search criteria: date range, doctor, location and search text
    /// </summary>
    public class SEARCH {
        /// <summary>
        /// Each criterion sits in a container type; all are created up front so none is null.
        /// </summary>
        public DateTimeContainer start = new DateTimeContainer();
        public DateTimeContainer end = new DateTimeContainer();
        public NullableInt32Container doc = new NullableInt32Container();
        public NullableInt32Container loc = new NullableInt32Container();
        public StringContainer search = new StringContainer();
    }
}
