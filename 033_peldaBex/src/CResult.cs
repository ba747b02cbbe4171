/*
 * Hold the result records and the cup records of a sample, with each field wrapped in a container
 * object that is read with Get and written with Set. A Cup owns two lists, crlist of cresults and
 * ctlist of ctests, and each cresults carries its own DResult in resultdata. Copying moves values
 * one by one through Set(Get()), so a copy gets fresh container objects and never shares the
 * source's. DResult, Cup and the parameterless cresults constructor set status to eStatus.New.
 * ctests has no constructor, so its status keeps the enum's default.
 */
namespace peldaBex
{
    /// <summary>
    /// One result record. Every value lives in its own container, created by a field initializer,
    /// so no two DResult objects share a container. r_type is the only plain value, assigned
    /// directly rather than wrapped.
    /// </summary>
    public class DResult
    {
        public NullableInt32Container r_id = new NullableInt32Container();
        public Int32Container r_rsid = new Int32Container();
        public StringContainer r_status = new StringContainer();
        public StringContainer r_resultinfrom = new StringContainer();
        public NullableInt32Container r_resultinby = new NullableInt32Container();
        public DateTimeContainer r_dtresultin = new DateTimeContainer();
        public DateTimeContainer r_dtverified = new DateTimeContainer();
        public NullableInt32Container r_verifiedby = new NullableInt32Container();
        public StringContainer r_units = new StringContainer();
        public StringContainer r_refflag = new StringContainer();
        public StringContainer r_range = new StringContainer();
        public StringContainer r_deltaflag = new StringContainer();
        public StringContainer r_deltarange = new StringContainer();
        public NullableFloatContainer r_fltres = new NullableFloatContainer();
        public StringContainer r_raw = new StringContainer();
        public NullableInt32Container r_sid = new NullableInt32Container();
        public NullableInt32Container r_ctests = new NullableInt32Container();
        public StringContainer r_comment = new StringContainer();
        public ResultTypes r_type;
        public NullableInt32Container r_ancil = new NullableInt32Container();
        public BoolConverter r_resultsrequired = new BoolConverter();

        /// <summary>
        /// Marks a new result as eStatus.New. Clone builds its copy through this constructor, so a
        /// clone is New whatever the source's status is.
        /// </summary>
        public DResult()
        {
            status = eStatus.New;
        }

        /// <summary>
        /// Builds a second DResult and moves each value across with Set(Get()) into that object's
        /// own containers. A later Set on either object therefore leaves the other untouched.
        /// </summary>
        public DResult Clone()
        {
            // deep copy
            var c = new DResult();
            c.r_id.Set(r_id.Get());
            c.r_rsid.Set(r_rsid.Get());
            c.r_status.Set(r_status.Get());
            c.r_resultinfrom.Set(r_resultinfrom.Get());
            c.r_resultinby.Set(r_resultinby.Get());
            c.r_dtresultin.Set(r_dtresultin.Get());
            c.r_dtverified.Set(r_dtverified.Get());
            c.r_verifiedby.Set(r_verifiedby.Get());
            c.r_units.Set(r_units.Get());
            c.r_refflag.Set(r_refflag.Get());
            c.r_range.Set(r_range.Get());
            c.r_deltaflag.Set(r_deltaflag.Get());
            c.r_deltarange.Set(r_deltarange.Get());
            c.r_fltres.Set(r_fltres.Get());
            c.r_raw.Set(r_raw.Get());
            c.r_sid.Set(r_sid.Get());
            c.r_ctests.Set(r_ctests.Get());
            c.r_comment.Set(r_comment.Get());
            // r_type is not a container, so it is assigned directly instead of going through
            // Set(Get()).
            c.r_type = r_type;
            c.r_ancil.Set(r_ancil.Get());
            c.r_resultsrequired.Set(r_resultsrequired.Get());

            return c;
        }

        /// <summary>
        /// Tracks the record's eStatus separately from r_status, which is a string container. The
        /// constructor sets it to New.
        /// </summary>
        public eStatus status { get; set; }

    }

    /// <summary>
    /// One cup of a sample: scalar values in containers plus two child lists, crlist and ctlist.
    /// Both lists are created by field initializers, so a new Cup already has both list objects.
    /// </summary>
    public class Cup
    {
        public eStatus status;
        public NullableInt32Container cup_idx = new NullableInt32Container();
        public NullableInt32Container cup_sid = new NullableInt32Container();
        public NullableInt32Container cup_container = new NullableInt32Container();
        public StringContainer cup_id = new StringContainer();
        public StringContainer cup_seq = new StringContainer();
        public StringContainer cup_traycup = new StringContainer();
        public NullableInt32Container cup_wid = new NullableInt32Container();        
        public DateTimeContainer cup_dtcollected = new DateTimeContainer();
        public BoolConverter cup_collected = new BoolConverter();
        public StringContainer cup_status = new StringContainer();
        public NullableInt32Container cup_stype = new NullableInt32Container();
        public StringContainer compositResStatus = new StringContainer();
        public NullableInt32Container cup_referenceby = new NullableInt32Container();
        public NullableInt32Container cup_instrument = new NullableInt32Container();

        public ABList<cresults> crlist = new ABList<cresults>();
        public ABList<ctests> ctlist = new ABList<ctests>();
        public Cup()
        {
            // Only status is set here; every other member is built by its initializer before this
            // body runs.
            status = eStatus.New;
        }
    }

    /// <summary>
    /// A test entry for a cup. It has no constructor, so status holds the enum's default until a
    /// caller assigns one.
    /// </summary>
    public class ctests
    {
        public eStatus status;
        public NullableInt32Container ct_idx = new NullableInt32Container();
        public NullableInt32Container ct_tsid = new NullableInt32Container();
        public NullableInt32Container ct_oid = new NullableInt32Container();
        public NullableInt32Container ct_cup = new NullableInt32Container();
        public StringContainer ct_dwn = new StringContainer();
        public StringContainer ct_status = new StringContainer();
        public NullableInt32Container ct_wid = new NullableInt32Container();
        public DateTimeContainer ct_dtdwn = new DateTimeContainer();
    }

    /// <summary>
    /// A result entry for a cup that combines its own cr_ fields, the rs_ fields and a nested
    /// DResult. The DResult is created together with the object.
    /// </summary>
    public class cresults
    {
        public eStatus status;
        public NullableInt32Container cr_idx = new NullableInt32Container();
        public NullableInt32Container cr_cup = new NullableInt32Container();
        public NullableInt32Container cr_rid = new NullableInt32Container();
        public StringContainer cr_status = new StringContainer();
        public StringContainer cr_dwn = new StringContainer();
        public NullableInt32Container cr_rsid = new NullableInt32Container();
        public StringContainer cr_rstatus = new StringContainer();
        public NullableInt32Container cr_wid = new NullableInt32Container();
        public StringContainer cr_comment = new StringContainer();
        public StringContainer cr_refrng = new StringContainer();
        public StringContainer cr_resflag = new StringContainer();
        public StringContainer cr_units = new StringContainer();
        public NullableInt32Container cr_ctest = new NullableInt32Container();
        public StringContainer cr_raw = new StringContainer();
        public DateTimeContainer cr_dtdwn = new DateTimeContainer();
        public BoolConverter cr_resultsrequired = new BoolConverter();
        /// <summary>
        /// Created by the initializer, so each cresults owns a separate DResult. The copy
        /// constructor fills this instance rather than replacing it.
        /// </summary>
        public DResult resultdata = new DResult();

        public NullableInt32Container rs_type = new NullableInt32Container();
        public StringContainer rs_name = new StringContainer();
        public StringContainer rs_code = new StringContainer();

        public cresults()
        {
            status = eStatus.New;
        }
        /// <summary>
        /// Copies a cresults value by value. Field initializers have already created fresh
        /// containers and a fresh resultdata before this body runs, so the new object shares no
        /// container with fromcopy. A null fromcopy throws NullReferenceException at the first
        /// line.
        /// </summary>
        public cresults(cresults fromcopy)
        {
            cr_idx.Set(fromcopy.cr_idx.Get());
            cr_cup.Set(fromcopy.cr_cup.Get());
            cr_rid.Set(fromcopy.cr_rid.Get());
            cr_status.Set(fromcopy.cr_status.Get());
            cr_dwn.Set(fromcopy.cr_dwn.Get());
            cr_rstatus.Set(fromcopy.cr_rstatus.Get());
            cr_rsid.Set(fromcopy.cr_rsid.Get());
            cr_wid.Set(fromcopy.cr_wid.Get());

            rs_name.Set(fromcopy.rs_name.Get());
            rs_type.Set(fromcopy.rs_type.Get());
            rs_code.Set(fromcopy.rs_code.Get());

            cr_comment.Set(fromcopy.cr_comment.Get());
            cr_refrng.Set(fromcopy.cr_refrng.Get());
            cr_resflag.Set(fromcopy.cr_resflag.Get());
            cr_units.Set(fromcopy.cr_units.Get());
            cr_ctest.Set(fromcopy.cr_ctest.Get());
            cr_raw.Set(fromcopy.cr_raw.Get());
            cr_dtdwn.Set(fromcopy.cr_dtdwn.Get());
            cr_resultsrequired.Set(fromcopy.cr_resultsrequired.Get());
            // The nested DResult is filled with the same members DResult.Clone copies. The two
            // cresults end up with separate DResult objects that hold equal values.
            resultdata.r_id.Set(fromcopy.resultdata.r_id.Get());
            resultdata.r_rsid.Set(fromcopy.resultdata.r_rsid.Get());
            resultdata.r_status.Set(fromcopy.resultdata.r_status.Get());
            resultdata.r_resultinfrom.Set(fromcopy.resultdata.r_resultinfrom.Get());
            resultdata.r_resultinby.Set(fromcopy.resultdata.r_resultinby.Get());
            resultdata.r_dtresultin.Set(fromcopy.resultdata.r_dtresultin.Get());
            resultdata.r_dtverified.Set(fromcopy.resultdata.r_dtverified.Get());
            resultdata.r_verifiedby.Set(fromcopy.resultdata.r_verifiedby.Get());
            resultdata.r_units.Set(fromcopy.resultdata.r_units.Get());
            resultdata.r_refflag.Set(fromcopy.resultdata.r_refflag.Get());
            resultdata.r_range.Set(fromcopy.resultdata.r_range.Get());
            resultdata.r_deltaflag.Set(fromcopy.resultdata.r_deltaflag.Get());
            resultdata.r_deltarange.Set(fromcopy.resultdata.r_deltarange.Get());
            resultdata.r_fltres.Set(fromcopy.resultdata.r_fltres.Get());
            resultdata.r_raw.Set(fromcopy.resultdata.r_raw.Get());
            resultdata.r_sid.Set(fromcopy.resultdata.r_sid.Get());
            resultdata.r_ctests.Set(fromcopy.resultdata.r_ctests.Get());
            resultdata.r_comment.Set(fromcopy.resultdata.r_comment.Get());
            resultdata.r_type = fromcopy.resultdata.r_type;
            resultdata.r_ancil.Set(fromcopy.resultdata.r_ancil.Get());
            resultdata.r_resultsrequired.Set(fromcopy.resultdata.r_resultsrequired.Get());
        }
    }
}
