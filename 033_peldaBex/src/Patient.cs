/*
 * Holds one patient record as public containers, one per column, plus a few plain properties that
 * pass through to a container's Get and Set. The indexer finds members by name through reflection.
 * Because it uses GetProperty, it reaches only those wrapper properties, visits and status, and
 * not the container fields. A new Patient starts with an empty visits list and status New.
 */
using System;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public class Patient
    {
        public StringContainer pt_mrn = new StringContainer();
        /// <summary>
        /// Wrapper properties like this one let the string indexer and property-based binding reach
        /// a container; setting pt_mrn_ calls pt_mrn.Set.
        /// </summary>
        public string pt_mrn_ { get => this.pt_mrn.Get(); set => this.pt_mrn.Set(value); }
        public StringContainer pt_ssn = new StringContainer();
        public StringContainer pt_emrmrn = new StringContainer();
        public StringContainer pt_fname = new StringContainer();
        public StringContainer pt_lname = new StringContainer();
        public StringContainer pt_mi = new StringContainer();
        public StringContainer pt_sex = new StringContainer();
        public string pt_sex_ { get => this.pt_sex.Get(); set => this.pt_sex.Set(value); }
        public DateContainer pt_dob = new DateContainer();
        public TimeContainer pt_tob = new TimeContainer();
        public DateTimeContainer pt_dtcreate = new DateTimeContainer();
        public NullableInt32Container pt_createby = new NullableInt32Container();
        public StringContainer pt_addr1 = new StringContainer();
        public StringContainer pt_addr2 = new StringContainer();
        public StringContainer pt_city = new StringContainer();
        public StringContainer pt_city2 = new StringContainer();
        public StringContainer pt_state = new StringContainer();
        public StringContainer pt_zip = new StringContainer();
        public StringContainer pt_country = new StringContainer();
        public StringContainer pt_hphone = new StringContainer();
        public StringContainer pt_wphone = new StringContainer();
        public StringContainer pt_email = new StringContainer();
        public StringContainer pt_cell = new StringContainer();
        public NullableInt32Container pt_race = new NullableInt32Container();
        public int? pt_race_ { get => this.pt_race.Get(); set => this.pt_race.Set(value); }
        public NullableInt32Container pt_species = new NullableInt32Container();
        public int? pt_species_ { get => this.pt_species.Get(); set => this.pt_species.Set(value); }
        public StringContainer pt_comments = new StringContainer();
        public StringContainer pt_maidenname = new StringContainer();
        public NullableInt32Container pt_primaryphysician = new NullableInt32Container();
        public int? pt_primaryphysician_ { get => this.pt_primaryphysician.Get(); set => this.pt_primaryphysician.Set(value); }
        public NullableInt32Container pt_primarylocation = new NullableInt32Container();
        /// <summary>
        /// This property name starts with pr_ while its field is pt_primarylocation, so an indexer
        /// lookup must use "pr_primaryLocation_".
        /// </summary>
        public int? pr_primaryLocation_ { get => this.pt_primarylocation.Get(); set => this.pt_primarylocation.Set(value); }
        public StringContainer pt_placermrn = new StringContainer();
        public StringContainer pt_fillermrn = new StringContainer();
        /// <summary>
        /// visits is a property and so reachable through the indexer, while samplist is a field and
        /// is not.
        /// </summary>
        public ABList<Visit> visits { get; set; }
        public ABList<Sample> samplist = new ABList<Sample>();
        public eStatus status { get; set; }
        public Patient()
        {
            this.visits = new ABList<Visit>();
            this.status = eStatus.New;
        }
        /// <summary>
        /// Example: this["pt_sex_"] returns pt_sex.Get(), while this["pt_fname"] returns null
        /// because pt_fname is a field. The lookup is case-sensitive, and an unknown name or a
        /// failing getter returns null.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                try
                {
                    Type myType = typeof(Patient);
                    var myPropInfo = myType.GetProperty(propertyName);
                    return myPropInfo.GetValue(this, null);
                }
                catch
                {
                    return null;
                }
            }
            // An unknown name, a wrong value type or a read-only property makes SetValue throw,
            // and the empty catch drops the assignment without any error.
            set
            {
                try
                {
                    Type myType = typeof(Patient);
                    var myPropInfo = myType.GetProperty(propertyName);
                    myPropInfo.SetValue(this, value, null);
                }
                catch { }
            }
        }
    }
}
