/*
 * Models a visit together with its insurance and its samples. Visit keeps scalar values in
 * container fields and owns samples, created by the constructor, and insurance, an auto-property.
 * Visit.Clone copies its scalars and deep-copies each Sample through Sample.Clone and the
 * insurance through VisitInsurance.Clone. A cloned visit therefore holds its own tree of samples,
 * orders and results. Both classes expose a string indexer that reads and writes public properties
 * by reflection, and the trailing-underscore wrappers make chosen containers reachable through it.
 */
using System;

namespace peldaBex
{
    /// <summary>
    /// A visit record. status, insurance and samples are auto-properties, while v_id, v_ptmrn and
    /// the other scalars sit in containers.
    /// </summary>
    public class Visit
    {
        public StringContainer v_id = new StringContainer();
        public StringContainer v_ptmrn = new StringContainer();
        public NullableInt32Container v_type = new NullableInt32Container();
        public DateTimeContainer v_dtadmit = new DateTimeContainer();
        public StringContainer v_emr = new StringContainer();
        public StringContainer v_ward = new StringContainer();
        public StringContainer v_room = new StringContainer();
        public StringContainer v_heightunits = new StringContainer();
        public DecimalContainer v_height = new DecimalContainer();
        public StringContainer v_weightunits = new StringContainer();
        public DecimalContainer v_weight = new DecimalContainer();
        public NullableInt32Container v_billtype = new NullableInt32Container();
        public StringContainer v_placerVisit = new StringContainer();

        /// <summary>
        /// samples has no initializer, so this gives every new Visit a list object for Clone to add
        /// to.
        /// </summary>
        public Visit()
        {
            samples = new ABList<Sample>();
            status = eStatus.New;
        }

        /// <summary>
        /// Copies the 13 scalar values with Set(Get()) into a new Visit. Its constructor has
        /// already created the samples list and set status to New.
        /// </summary>
        public Visit Clone()
        {
            // deep copy
            var c = new Visit();
            c.v_billtype.Set(v_billtype.Get());
            c.v_dtadmit.Set(v_dtadmit.Get());
            c.v_emr.Set(v_emr.Get());
            c.v_height.Set(v_height.Get());
            c.v_heightunits.Set(v_heightunits.Get());
            c.v_id.Set(v_id.Get());
            c.v_placerVisit.Set(v_placerVisit.Get());
            c.v_ptmrn.Set(v_ptmrn.Get());
            c.v_room.Set(v_room.Get());
            c.v_type.Set(v_type.Get());
            c.v_ward.Set(v_ward.Get());
            c.v_weight.Set(v_weight.Get());
            c.v_weightunits.Set(v_weightunits.Get());
            // Each Sample is cloned in order, and that clone in turn copies its orders and
            // results. Container edits on the copy's samples do not reach the source's samples.
            foreach (var s in samples)
            {
                c.samples.Add(s.Clone());
            }
            // VisitInsurance.Clone builds a separate insurance record, so the copy does not share
            // the source's insurance object.
            c.insurance = insurance.Clone();

            return c;
        }

        /// <summary>
        /// Typed wrappers over three containers so the indexer can reach them; for example,
        /// visit["v_dtadmit_"] returns a boxed DateTime. Containers without a wrapper, such as
        /// v_room, read as null by name.
        /// </summary>
        public string v_id_
        {
            get { return v_id.Get(); }
            set { v_id.Set(value); }
        }
        public DateTime v_dtadmit_
        {
            get { return v_dtadmit.Get(); }
            set { v_dtadmit.Set(value); }
        }
        public Nullable<int> v_billtype_
        {
            get { return v_billtype.Get(); }
            set { v_billtype.Set(value); }
        }

        /// <summary>
        /// Reads or writes a public Visit property by exact name through reflection. As in Sample,
        /// the container fields are not properties and are not found.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                try
                {
                    Type myType = typeof(Visit);
                    // An unknown or null name makes this lookup or the following GetValue throw,
                    // and the catch returns null instead.
                    System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                    return myPropInfo.GetValue(this, null);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    Type myType = typeof(Visit);
                    System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                    // Failures are swallowed. A wrong name, or a value that cannot be assigned to
                    // the property's type such as a string for v_dtadmit_, leaves the visit
                    // unchanged.
                    myPropInfo.SetValue(this, value, null);
                }
                catch { }
            }
        }

        /// <summary>
        /// These are properties rather than fields, so visit["insurance"] and visit["samples"]
        /// return these objects through the indexer.
        /// </summary>
        public eStatus status { get; set; }
        public VisitInsurance insurance { get; set; }
        public ABList<Sample> samples { get; set; }
    }

    /// <summary>
    /// Insurance data for a visit, grouped by the vins_g, vins_p and vins_s prefixes. Here status
    /// is a field, so the indexer cannot reach it.
    /// </summary>
    public class VisitInsurance
    {
        public eStatus status;
        public NullableInt32Container vins_id = new NullableInt32Container();
        public StringContainer vins_vid = new StringContainer();
        public StringContainer vins_glname = new StringContainer();
        public StringContainer vins_gfname = new StringContainer();
        public StringContainer vins_gmi = new StringContainer();
        public StringContainer vins_gaddr1 = new StringContainer();
        public StringContainer vins_gaddr2 = new StringContainer();
        public StringContainer vins_gcity = new StringContainer();
        public StringContainer vins_gcity2 = new StringContainer();
        public StringContainer vins_gstate = new StringContainer();
        public StringContainer vins_gcountry = new StringContainer();
        public StringContainer vins_gzip = new StringContainer();
        public NullableInt32Container vins_grelationship = new NullableInt32Container();
        public BoolConverter vins_workmanscomp = new BoolConverter();
        public NullableInt32Container vins_pinsurance = new NullableInt32Container();
        public StringContainer vins_pgroup = new StringContainer();
        public StringContainer vins_pplancode = new StringContainer();
        public StringContainer vins_ppolicy = new StringContainer();
        public StringContainer vins_plname = new StringContainer();
        public StringContainer vins_pfname = new StringContainer();
        public StringContainer vins_pmi = new StringContainer();
        public NullableInt32Container vins_prelationship = new NullableInt32Container();
        public NullableInt32Container vins_sinsurance = new NullableInt32Container();
        public StringContainer vins_sgroup = new StringContainer();
        public StringContainer vins_splancode = new StringContainer();
        public StringContainer vins_spolocy = new StringContainer();
        public StringContainer vins_slname = new StringContainer();
        public StringContainer vins_sfname = new StringContainer();
        public StringContainer vins_smi = new StringContainer();
        public NullableInt32Container vins_srelationship = new NullableInt32Container();

        public VisitInsurance()
        {
            status = eStatus.New;
        }
        /// <summary>
        /// Same reflection indexer as Visit's, bound to VisitInsurance. Only its public properties,
        /// the six wrappers below, can be read or set by name; other names read as null and writes
        /// to them are ignored.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                try
                {
                    Type myType = typeof(VisitInsurance);
                    System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                    return myPropInfo.GetValue(this, null);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    Type myType = typeof(VisitInsurance);
                    System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                    myPropInfo.SetValue(this, value, null);
                }
                catch { }
            }
        }
        /// <summary>
        /// Each wrapper forwards to Get and Set on its container. The five Nullable&lt;int&gt;
        /// wrappers also accept null through the indexer.
        /// </summary>
        public Nullable<int> vins_grelationship_
        {
            get { return vins_grelationship.Get(); }
            set { vins_grelationship.Set(value); }
        }
        public Nullable<int> vins_prelationship_
        {
            get { return vins_prelationship.Get(); }
            set { vins_prelationship.Set(value); }
        }
        public Nullable<int> vins_srelationship_
        {
            get { return vins_srelationship.Get(); }
            set { vins_srelationship.Set(value); }
        }
        public bool vins_workmanscomp_
        {
            get { return vins_workmanscomp.Get(); }
            set { vins_workmanscomp.Set(value); }
        }
        public Nullable<int> vins_pinsurance_
        {
            get { return vins_pinsurance.Get(); }
            set { vins_pinsurance.Set(value); }
        }
        public Nullable<int> vins_sinsurance_
        {
            get { return vins_sinsurance.Get(); }
            set { vins_sinsurance.Set(value); }
        }

        /// <summary>
        /// Copies the 29 container values with Set(Get()) into a new VisitInsurance whose
        /// constructor sets status to New. The copy shares no container with the source.
        /// </summary>
        public VisitInsurance Clone()
        {
            // deep copy
            var c = new VisitInsurance();
            c.vins_gaddr1.Set(vins_gaddr1.Get());
            c.vins_gaddr2.Set(vins_gaddr2.Get());
            c.vins_gcity.Set(vins_gcity.Get());
            c.vins_gcity2.Set(vins_gcity2.Get());
            c.vins_gcountry.Set(vins_gcountry.Get());
            c.vins_gfname.Set(vins_gfname.Get());
            c.vins_glname.Set(vins_glname.Get());
            c.vins_gmi.Set(vins_gmi.Get());
            c.vins_grelationship.Set(vins_grelationship.Get());
            c.vins_gstate.Set(vins_gstate.Get());
            c.vins_gzip.Set(vins_gzip.Get());
            c.vins_pfname.Set(vins_pfname.Get());
            c.vins_pgroup.Set(vins_pgroup.Get());
            c.vins_pinsurance.Set(vins_pinsurance.Get());
            c.vins_plname.Set(vins_plname.Get());
            c.vins_pmi.Set(vins_pmi.Get());
            c.vins_pplancode.Set(vins_pplancode.Get());
            c.vins_ppolicy.Set(vins_ppolicy.Get());
            c.vins_prelationship.Set(vins_prelationship.Get());
            c.vins_sfname.Set(vins_sfname.Get());
            c.vins_sgroup.Set(vins_sgroup.Get());
            c.vins_sinsurance.Set(vins_sinsurance.Get());
            c.vins_slname.Set(vins_slname.Get());
            c.vins_smi.Set(vins_smi.Get());
            c.vins_splancode.Set(vins_splancode.Get());
            c.vins_spolocy.Set(vins_spolocy.Get());
            c.vins_srelationship.Set(vins_srelationship.Get());
            c.vins_vid.Set(vins_vid.Get());
            c.vins_workmanscomp.Set(vins_workmanscomp.Get());
            return c;
        }
    }

}
