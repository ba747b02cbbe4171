/*
 * Defines plain record classes for drug analytes and cutoffs, medications and their metabolite
 * links, drug families, medication-to-drug links, specimen validity ranges, a nested relationship
 * tree and drug ordering. Most classes carry an eStatus field that their constructor sets to New.
 * Column values live in container objects (NullableInt32Container, StringContainer,
 * DecimalContainer, BoolConverter) created by field initialisers, so they are not null after
 * construction. The int? and string properties of the status-carrying classes forward to Get and
 * Set on those containers, so a property and its public field read the same stored value.
 * Relationship, Rparents and Rmetabolites carry no status and hold plain properties plus child
 * lists.
 */
using System.Collections.Generic;

namespace peldaBex {
    /// <summary>
    /// Holds one analyte row: index and text columns in containers, an embedded ResultDto that
    /// starts empty, and a cutoffList that also starts empty.
    /// </summary>
    public class Drugs {
        #region Variables
        public eStatus status;
        public NullableInt32Container sdrug_idx = new NullableInt32Container();
        public NullableInt32Container sdrug_rsid = new NullableInt32Container();
        public StringContainer sdrug_detectionwin = new StringContainer();
        public StringContainer sdrug_noana_rx = new StringContainer();
        public StringContainer sdrug_norx_ana = new StringContainer();
        public NullableInt32Container sdrug_drgf_idx = new NullableInt32Container();
        public BoolConverter sdrug_isparent = new BoolConverter();
        public NullableInt32Container sdrug_hrs = new NullableInt32Container();
        public NullableInt32Container sdrug_decttnglow = new NullableInt32Container();
        public NullableInt32Container sdrug_dectrnghigh = new NullableInt32Container();
        public NullableInt32Container sdrug_order = new NullableInt32Container();
        public ResultDto analyte = new ResultDto();
        public List<CutOff> cutoffList = new List<CutOff>();
        #endregion
        public Drugs() {
            status = eStatus.New;
        }
    }
    /// <summary>
    /// Links a parent index to a metabolite index. idx, parent and metabolite are views over the
    /// three containers, so writing through a property or through the field changes the same value.
    /// </summary>
    public class DrugxParentMeta {
        public eStatus status;
        public NullableInt32Container drugx_idx = new NullableInt32Container();
        public NullableInt32Container drugx_parent = new NullableInt32Container();
        public NullableInt32Container drugx_metabolite = new NullableInt32Container();
        public int? idx {
            get { return drugx_idx.Get(); }
            set { drugx_idx.Set(value); }
        }
        public int? parent {
            get { return drugx_parent.Get(); }
            set { drugx_parent.Set(value); }
        }
        public int? metabolite {
            get { return drugx_metabolite.Get(); }
            set { drugx_metabolite.Set(value); }
        }
        public DrugxParentMeta() {
            status = eStatus.New;
        }
    }
    /// <summary>
    /// Holds one cutoff as a decimal in a DecimalContainer, alongside two index containers. A Drugs
    /// record gathers these in its cutoffList.
    /// </summary>
    public class CutOff {
        public eStatus status;
        public NullableInt32Container cutoff_dsrug_idx = new NullableInt32Container();
        public NullableInt32Container cutoff_st_idx = new NullableInt32Container();
        public DecimalContainer cutoff_value = new DecimalContainer();
        public CutOff() {
            status = eStatus.New;
        }
    }
    public class Medications {
        public eStatus status;
        public NullableInt32Container pmed_idx = new NullableInt32Container();
        public StringContainer pmed_name = new StringContainer();
        public NullableInt32Container pmed_class = new NullableInt32Container();
        /// <summary>
        /// Has no property wrapper and is the one field Medications has that MedicationSetup lacks.
        /// </summary>
        public BoolConverter pmed_all = new BoolConverter();
        public List<MedToMetabolite> medToMetabolite = new List<MedToMetabolite>();
        public List<Drugs> metaboliteList = new List<Drugs>();
        public int? idx {
            get { return pmed_idx.Get(); }
            set { pmed_idx.Set(value); }
        }
        public string name {
            get { return pmed_name.Get(); }
            set { pmed_name.Set(value); }
        }
        /// <summary>
        /// A plain auto-property with no container behind it, unlike idx, name and mClass. It
        /// starts at 0.
        /// </summary>
        public int count { get; set; }
        public int? mClass {
            get { return pmed_class.Get(); }
            set { pmed_class.Set(value); }
        }
        public Medications() {
            status = eStatus.New;
        }
    }
    /// <summary>
    /// Treats two Medications as equal when their names match, whatever their idx or class.
    /// Distinct or a HashSet using this comparer keeps one entry per name.
    /// </summary>
    public class MedicationsComparer : IEqualityComparer<Medications> {
        public bool Equals(Medications x, Medications y) {
           return x.name == y.name;
        }

        public int GetHashCode(Medications obj) {
            // A null name hashes to 0. Two null names are equal under ==, so they also share a
            // hash, which keeps the hash consistent with Equals.
            return obj.name == null ? 0 : obj.name.GetHashCode();
        }
    }
    /// <summary>
    /// Has the same columns and lists as Medications without pmed_all. Its count is likewise a
    /// plain auto-property starting at 0.
    /// </summary>
    public class MedicationSetup {
        public eStatus status;
        public NullableInt32Container pmed_idx = new NullableInt32Container();
        public StringContainer pmed_name = new StringContainer();
        public NullableInt32Container pmed_class = new NullableInt32Container();
        public List<MedToMetabolite> medToMetabolite = new List<MedToMetabolite>();
        public List<Drugs> metaboliteList = new List<Drugs>();
        
        public int? idx {
            get { return pmed_idx.Get(); }
            set { pmed_idx.Set(value); }
        }
        public int count { get; set; }
        public int? mClass {
            get { return pmed_class.Get(); }
            set { pmed_class.Set(value); }
        }
        public string name {
            get { return pmed_name.Get(); }
            set { pmed_name.Set(value); }
        }
        public MedicationSetup() {
            status = eStatus.New;
        }
    }
    public class DrugFamily {
        public eStatus status;
        public NullableInt32Container drgf_idx = new NullableInt32Container();
        public StringContainer drgf_name = new StringContainer();
        public NullableInt32Container drgf_order = new NullableInt32Container();
        /// <summary>
        /// The underscore-prefixed properties forward to the drgf_ containers, so _drgf_idx and
        /// drgf_idx read and write one stored value.
        /// </summary>
        public int? _drgf_idx {
            get { return drgf_idx.Get(); }
            set { drgf_idx.Set(value); }
        }
        public string _drgf_name {
            get { return drgf_name.Get(); }
            set { drgf_name.Set(value); }
        }
        public int? _drgf_order {
            get { return drgf_order.Get(); }
            set { drgf_order.Set(value); }
        }
        /// <summary>
        /// A plain auto-property, not stored in a container. It starts at 0.
        /// </summary>
        public int parentCount { get; set; }
        public DrugFamily() {
            status = eStatus.New;
        }
    }
    /// <summary>
    /// Pairs a medication index with a metabolite index as plain non-nullable ints, so an unset
    /// link reads as 0 rather than null.
    /// </summary>
    public class MedToMetabolite {
        public eStatus status;
        public int med { get; set; }
        public int met { get; set; }
        public MedToMetabolite() {
            status = eStatus.New;
        }
    }
    /// <summary>
    /// Only the two index containers have property wrappers. medication, drugclass and parent are
    /// text containers reached through the fields.
    /// </summary>
    public class MedToDrug {
        public eStatus status;
        public NullableInt32Container xmd_pmed_idx = new NullableInt32Container();
        public NullableInt32Container xmd_drugp_idx = new NullableInt32Container();
        public StringContainer medication = new StringContainer();
        public StringContainer drugclass = new StringContainer();
        public StringContainer parent = new StringContainer();
        public int? midx {
            get { return xmd_pmed_idx.Get(); }
            set { xmd_pmed_idx.Set(value); }
        }
        public int? pidx {
            get { return xmd_drugp_idx.Get(); }
            set { xmd_drugp_idx.Set(value); }
        }
        public MedToDrug() {
            status = eStatus.New;
        }
    }
    /// <summary>
    /// A validity result identified by two index containers and a result code and name. Its
    /// interpretation bands go in a list that starts empty.
    /// </summary>
    public class SpecimenValidity {
        public eStatus status;
        public NullableInt32Container dsv_idx = new NullableInt32Container();
        public NullableInt32Container dsv_rsid = new NullableInt32Container();
        public StringContainer resultCode = new StringContainer();
        public StringContainer resultName = new StringContainer();
        public List<SpecimeValidityInterp> interpretation = new List<SpecimeValidityInterp>();
        public SpecimenValidity() {
            status = eStatus.New;
        }
    }
    /// <summary>
    /// One interpretation band: a decimal low and high bound and a comment, plus two index
    /// containers.
    /// </summary>
    public class SpecimeValidityInterp {
        public eStatus status;
        public NullableInt32Container dsvi_idx = new NullableInt32Container();
        public NullableInt32Container dsvi_dsv_idx = new NullableInt32Container();
        public DecimalContainer dsvi_rnglow = new DecimalContainer();
        public DecimalContainer dsvi_rnghigh = new DecimalContainer();
        public StringContainer dsvi_comment = new StringContainer();
        public SpecimeValidityInterp() {
            status = eStatus.New;
        }
    }

    /// <summary>
    /// Root of a three-level tree: a medication holds its parent drugs, and each parent holds its
    /// metabolites. None of the three levels tracks status.
    /// </summary>
    public class Relationship {
        public NullableInt32Container pmed_idx = new NullableInt32Container();
        public StringContainer pmed_name = new StringContainer();
        public List<Rparents> parents = new List<Rparents>();
    }

    public class Rparents {
        public int? idx { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string family { get; set; }
        public List<Rmetabolites> metabolites = new List<Rmetabolites>();
    }

    public class Rmetabolites {
        public string code { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// Unlike the other classes, status here is an auto-property set in the constructor. The int
    /// columns are non-nullable and default to 0.
    /// </summary>
    public class DrugOrder {
        public DrugOrder() {
            status = eStatus.New;
        }
        public int idx { get; set; }
        public int class_idx { get; set; }
        public int metabolite_idx { get; set; }
        public int order { get; set; }
        public eStatus status { get; set; }
    }
}
