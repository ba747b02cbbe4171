/*
 * Models a sample and the small records attached to it. Sample keeps its scalar values in
 * container fields and its children in lists: cups, results, ICD codes, panels, copy-to entries,
 * containers, output entries, drugs, attachments and the orders property. Clone and Equals cover
 * the same 28 scalar fields, and Clone also deep-copies orders and resultList through Order.Clone
 * and DResult.Clone. The string indexer reaches members by reflection, which sees only properties.
 * The trailing-underscore wrappers therefore expose selected containers as plain typed values for
 * that lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace peldaBex
{
    /// <summary>
    /// A sample record. status and orders are auto-properties, unlike the container fields, so the
    /// reflection indexer can find them.
    /// </summary>
    public class Sample
    {
        public Int32Container s_id = new Int32Container();
        public StringContainer s_accno = new StringContainer();
        public DateTimeContainer s_dtcreate = new DateTimeContainer();
        public NullableInt32Container s_bycreated = new NullableInt32Container();
        public DateTimeContainer s_dtordered = new DateTimeContainer();
        public NullableInt32Container s_byordered = new NullableInt32Container();
        public BoolConverter s_collected = new BoolConverter();
        public DateTimeContainer s_dtcollected = new DateTimeContainer();
        public NullableInt32Container s_bycollected = new NullableInt32Container();
        public DateTimeContainer s_dtreceived = new DateTimeContainer();
        public NullableInt32Container s_byreceived = new NullableInt32Container();
        public BoolConverter s_fasting = new BoolConverter();
        public DecimalContainer s_fastinghrs = new DecimalContainer();
        public NullableInt32Container s_orderphysician = new NullableInt32Container();
        public NullableInt32Container s_orderlocation = new NullableInt32Container();
        public StringContainer s_visit = new StringContainer();
        public StringContainer s_volunit = new StringContainer();
        public DecimalContainer s_vol = new DecimalContainer();
        public StringContainer s_comments = new StringContainer();
        public StringContainer s_status = new StringContainer();
        public BoolConverter s_billed = new BoolConverter();
        public DateTimeContainer s_dtbilled = new DateTimeContainer();
        public StringContainer s_placersample = new StringContainer();
        public StringContainer s_fillersample = new StringContainer();
        public NullableInt32Container s_hostid = new NullableInt32Container();
        public StringContainer s_clientUid = new StringContainer();
        public BoolConverter s_reviewed = new BoolConverter();
        public DateTimeContainer s_dtreviewed = new DateTimeContainer();
        public NullableInt32Container s_reviewedby = new NullableInt32Container();
        public StringContainer s_msh4 = new StringContainer();

        public ABList<Cup> cuplist = new ABList<Cup>();
        public ABList<DResult> resultList = new ABList<DResult>();
        public ABList<ICD> ICDlist = new ABList<ICD>();
        public ABList<SPANELS> panels = new ABList<SPANELS>();
        public List<DOCSELECT> copyTo = new List<DOCSELECT>();

        public List<DContainer> containerList = new List<DContainer>();

        public List<solist> OutList = new List<solist>();
        public List<SampleDrugs> sampleMeds = new List<SampleDrugs>();
        public List<Sample_Pdf> SampleAttachments = new List<Sample_Pdf>();

        /// <summary>
        /// orders is an auto-property with no initializer, so this assignment is what gives a new
        /// Sample a list object. Clone relies on it when it adds copied orders to c.orders.
        /// </summary>
        public Sample()
        {
            orders = new ABList<Order>();
            status = eStatus.New;
        }

        /// <summary>
        /// Copies the 28 scalar values with Set(Get()) into the fresh containers of a new Sample,
        /// then appends a clone of each order and each result. The copy shares no container or
        /// order or result object with the source, and its status is New from the constructor.
        /// </summary>
        public Sample Clone()
        {
            // deep copy
            var c = new Sample();
            c.s_accno.Set(s_accno.Get());
            c.s_dtcreate.Set(s_dtcreate.Get());
            c.s_bycreated.Set(s_bycreated.Get());
            c.s_dtordered.Set(s_dtordered.Get());
            c.s_byordered.Set(s_byordered.Get());
            c.s_collected.Set(s_collected.Get());
            c.s_dtcollected.Set(s_dtcollected.Get());
            c.s_bycollected.Set(s_bycollected.Get());
            c.s_dtreceived.Set(s_dtreceived.Get());
            c.s_byreceived.Set(s_byreceived.Get());
            c.s_fasting.Set(s_fasting.Get());
            c.s_fastinghrs.Set(s_fastinghrs.Get());
            c.s_orderphysician.Set(s_orderphysician.Get());
            c.s_orderlocation.Set(s_orderlocation.Get());
            c.s_visit.Set(s_visit.Get());
            c.s_volunit.Set(s_volunit.Get());
            c.s_vol.Set(s_vol.Get());
            c.s_comments.Set(s_comments.Get());
            c.s_status.Set(s_status.Get());
            c.s_billed.Set(s_billed.Get());
            c.s_dtbilled.Set(s_dtbilled.Get());
            c.s_placersample.Set(s_placersample.Get());
            c.s_fillersample.Set(s_fillersample.Get());
            c.s_hostid.Set(s_hostid.Get());
            c.s_reviewed.Set(s_reviewed.Get());
            c.s_dtreviewed.Set(s_dtreviewed.Get());
            c.s_reviewedby.Set(s_reviewedby.Get());
            c.s_msh4.Set(s_msh4.Get());
            // Orders are cloned in source order, so positions in c.orders match those in orders.
            foreach (var o in orders)
            {
                c.orders.Add(o.Clone());
            }
            // Results go through DResult.Clone and land in the list that the new Sample's
            // initializer created.
            foreach(var r in resultList)
            {
                c.resultList.Add(r.Clone());
            }

            return c;
        }

		/// <summary>
		/// Compares the same 28 values that Clone copies, joined with &amp;&amp;, so evaluation
		/// stops at the first difference. Child lists and status are not compared. This overloads
		/// object.Equals rather than overriding it, so it is used only when the argument's
		/// compile-time type is Sample.
		/// </summary>
		public bool Equals(Sample compare_)
		{
			// A null argument is never equal, and this check keeps compare_ from being
			// dereferenced below.
			if (compare_ == null) return false;
			bool Same = false;
			if (s_accno.Get() == compare_.s_accno.Get()
				&& s_dtcreate.Get() == compare_.s_dtcreate.Get()
				&& s_bycreated.Get() == compare_.s_bycreated.Get()
				&& s_dtordered.Get() == compare_.s_dtordered.Get()
				&& s_byordered.Get() == compare_.s_byordered.Get()
				&& s_collected.Get() == compare_.s_collected.Get()
				&& s_dtcollected.Get() == compare_.s_dtcollected.Get()
				&& s_bycollected.Get() == compare_.s_bycollected.Get()
                && s_dtreceived.Get() == compare_.s_dtreceived.Get()
                && s_byreceived.Get() == compare_.s_byreceived.Get()
                && s_fasting.Get() == compare_.s_fasting.Get()
                && s_fastinghrs.Get() == compare_.s_fastinghrs.Get()
                && s_orderphysician.Get() == compare_.s_orderphysician.Get()
                && s_orderlocation.Get() == compare_.s_orderlocation.Get()
                && s_visit.Get() == compare_.s_visit.Get()
                && s_volunit.Get() == compare_.s_volunit.Get()
                && s_vol.Get() == compare_.s_vol.Get()
                && s_comments.Get() == compare_.s_comments.Get()
                && s_status.Get() == compare_.s_status.Get()
                && s_billed.Get() == compare_.s_billed.Get()
                && s_dtbilled.Get() == compare_.s_dtbilled.Get()
                && s_placersample.Get() == compare_.s_placersample.Get()
                && s_fillersample.Get() == compare_.s_fillersample.Get()
                && s_hostid.Get() == compare_.s_hostid.Get()
                && s_msh4.Get() == compare_.s_msh4.Get()
                && s_reviewed.Get() == compare_.s_reviewed.Get()
                && s_dtreviewed.Get() == compare_.s_dtreviewed.Get()
                && s_reviewedby.Get() == compare_.s_reviewedby.Get()
                )
			{
				Same = true;
			}
			return Same;
		}

		/// <summary>
		/// Reads or writes a public property of Sample by exact, case-sensitive name through
		/// reflection. Fields such as s_accno are not properties, so sample["s_accno"] gives null
		/// while sample["s_accno_"] returns the string through the wrapper.
		/// </summary>
		public object this[string propertyName]
        {
            get
            {
                try
                {
                    Type myType = typeof(Sample);
                    // GetProperty returns null for an unknown name, so the next line throws
                    // NullReferenceException and the catch turns it into null. A null propertyName
                    // throws ArgumentNullException and ends the same way.
                    System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                    return myPropInfo.GetValue(this, null);
                }
                catch
                {
                    // Every failure reads as null, so a caller cannot tell a missing property from
                    // a property whose value is null.
                    return null;
                }
            }
            set
            {
                try
                {
                    Type myType = typeof(Sample);
                    System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                    // Failures are swallowed. An unknown name, or a value of the wrong type such
                    // as a string for s_orderlocation_, leaves the sample unchanged without an
                    // error. A boxed int is accepted for the Nullable<int> wrappers.
                    myPropInfo.SetValue(this, value, null);
                }
                catch { }
            }
        }
        /// <summary>
        /// The trailing-underscore properties forward to Get and Set on the matching container,
        /// which gives the reflection indexer a property to find. Of the containers, only the eight
        /// wrapped here are reachable by name.
        /// </summary>
        public string s_accno_
        {
            get { return s_accno.Get(); }
            set { s_accno.Set(value); }
        }
        public Nullable<int> s_orderlocation_
        {
            get { return s_orderlocation.Get(); }
            set { s_orderlocation.Set(value); }
        }
        public Nullable<int> s_orderphysician_
        {
            get { return s_orderphysician.Get(); }
            set { s_orderphysician.Set(value); }
        }
        public bool s_collected_
        {
            get { return s_collected.Get(); }
            set { s_collected.Set(value); }
        }
        public bool s_fasting_
        {
            get { return s_fasting.Get(); }
            set { s_fasting.Set(value); }
        }
        public Nullable<int>s_byreceived_
        {
            get { return s_byreceived.Get(); }
            set { s_byreceived.Set(value); }
        }
        public Nullable<int> s_byordered_
        {
            get { return s_byordered.Get(); }
            set { s_byordered.Set(value); }
        }
        public Nullable<int> s_bycollected_
        {
            get { return s_bycollected.Get(); }
            set { s_bycollected.Set(value); }
        }

        /// <summary>
        /// Because these are properties, the indexer can also read and write them by name, for
        /// example sample["status"].
        /// </summary>
        public eStatus status { get; set; }
        public ABList<Order> orders { get; set; }
    }

    /// <summary>
    /// One drug entry for a sample, held in Sample.sampleMeds. Its constructor marks it New.
    /// </summary>
    public class SampleDrugs
    {
        public eStatus status;
        public NullableInt32Container sd_idx = new NullableInt32Container();
        public NullableInt32Container sd_sid = new NullableInt32Container();
        public NullableInt32Container sd_mid = new NullableInt32Container();
        public NullableInt32Container sd_hrs = new NullableInt32Container();
        public SampleDrugs()
        {
            status = eStatus.New;
        }
    }

    /// <summary>
    /// An ICD entry with code, description and seq. Sample and Order each hold an ABList of these,
    /// and here status is a property rather than a field.
    /// </summary>
    public class ICD
    {
        public StringContainer icd_code = new StringContainer();
        public StringContainer icd_desc = new StringContainer();
        public NullableInt32Container seq = new NullableInt32Container();
        public ICD()
        {
            status = eStatus.New;
        }
        public eStatus status { get; set; }
    }

    public class SPANELS
    {
        public eStatus status;
        public NullableInt32Container pan_id = new NullableInt32Container();
        public SPANELS()
        {
            status = eStatus.New;
        }
    }

    /// <summary>
    /// A copy-to entry in Sample.copyTo that uses a plain int and a plain string instead of
    /// containers. doc_id starts at 0.
    /// </summary>
    public class DOCSELECT
    {
        public int doc_id = 0;
        public string doc_name;
        public eStatus status;
        public DOCSELECT()
        {
            status = eStatus.New;
        }
    }
}
