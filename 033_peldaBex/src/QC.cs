/*
 * Plain data classes for the QC records and for the groupings built from them. No class has
 * methods besides constructors, so every rule about the values lives in the code that fills them.
 * Each class with a status field sets it to eStatus.New in its constructor. Every container and
 * list field is created with the instance, so none is null after construction. The classes nest:
 * QCRESULTS and QCRUNS carry QCCOMMENTS, QCCUP carries its QCCRESULTS, QCDATA gathers QCRESULTS
 * under one QCDEF, and QCCONDENSED gathers QCRUNS and QCCODES.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace peldaBex
{
    /// <summary>
    /// Column values are container objects created inline, so callers read and write through their
    /// Get and Set rather than assigning the fields.
    /// </summary>
    public class QCM
    {
        /// <summary>
        /// Starts as New. RaceHelper.saveRace shows how this status drives saving for RACE: New
        /// takes the insert branch, Dirty the update branch and Delete the delete branch.
        /// </summary>
        public eStatus status;
        public NullableInt32Container qcm_id = new NullableInt32Container();
        public StringContainer qcm_name = new StringContainer();
        public StringContainer qcm_lotno = new StringContainer();
        public DateContainer qcm_dtstart = new DateContainer();
        public DateContainer qcm_dtend = new DateContainer();

        public QCM()
        {
            status = eStatus.New;
        }
    }

    public class QCDEF
    {
        public eStatus status;
        public NullableInt32Container qcd_id = new NullableInt32Container();
        public NullableInt32Container qcd_qcmid = new NullableInt32Container();
        public NullableInt32Container qcd_instid = new NullableInt32Container();
        public NullableInt32Container qcd_rsid = new NullableInt32Container();
        /// <summary>
        /// qcd_mean, qcd_2sd, qcd_amean and qcd_a2sd are strings, not numbers, so any arithmetic on
        /// them needs a parse first.
        /// </summary>
        public StringContainer qcd_mean = new StringContainer();
        public StringContainer qcd_2sd = new StringContainer();
        public StringContainer qcd_amean = new StringContainer();
        public StringContainer qcd_a2sd = new StringContainer();
        public NullableInt32Container qcd_wid = new NullableInt32Container();
        public NullableInt32Container qcd_dp = new NullableInt32Container();

        public QCDEF()
        {
            status = eStatus.New;
        }
    }

    public class QCMAP
    {
        public eStatus status;
        public NullableInt32Container qcmap_id = new NullableInt32Container();
        public NullableInt32Container qcmap_instid = new NullableInt32Container();
        public StringContainer qcmap_cupl = new StringContainer();
        public StringContainer qcmap_cuph = new StringContainer();
        public NullableInt32Container qcmap_qcmid = new NullableInt32Container();
        public QCMAP()
        {
            status = eStatus.New;
        }
    }

    public class QCWG
    {
        public eStatus status;
        public NullableInt32Container qcw_id = new NullableInt32Container();
        public NullableInt32Container qcw_wgid = new NullableInt32Container();
        public NullableInt32Container qcw_instid = new NullableInt32Container();
        public NullableInt32Container qcw_qcmid = new NullableInt32Container();
        public QCWG()
        {
            status = eStatus.New;
        }
    }

    public class QCRESULTS
    {
        public eStatus status;
        public NullableInt32Container qcr_id = new NullableInt32Container();
        public NullableInt32Container qcr_qcmid = new NullableInt32Container();
        public NullableInt32Container qcr_rsid = new NullableInt32Container();
        public NullableInt32Container qcr_instid = new NullableInt32Container();
        /// <summary>
        /// Uses DateTimeContainer, while QCM's start and end fields use DateContainer.
        /// </summary>
        public DateTimeContainer qcr_dtrun = new DateTimeContainer();
        public StringContainer qcr_status = new StringContainer();
        public StringContainer qcr_result = new StringContainer();
        public StringContainer qcr_wgviol = new StringContainer();
        public StringContainer qcr_sd = new StringContainer();
        public NullableInt32Container qcr_user = new NullableInt32Container();
        /// <summary>
        /// Created empty with the instance, so comments can be added without a null check.
        /// </summary>
        public List<QCCOMMENTS> comments = new List<QCCOMMENTS>();
        /// <summary>
        /// The only field here without the qcr_ prefix, next to the comments list.
        /// </summary>
        public StringContainer code = new StringContainer();

        public QCRESULTS()
        {
            status = eStatus.New;
        }
    }

    public class QCCUP
    {
        /// <summary>
        /// Has no initializer, so it starts at the default of its type.
        /// </summary>
        public WorkstationRefBy qcc_referenceby;
        public eStatus status;
        public NullableInt32Container qcc_id = new NullableInt32Container();
        public NullableInt32Container qcc_qcmid = new NullableInt32Container();
        public NullableInt32Container qcc_instid = new NullableInt32Container();
        public StringContainer qcc_cup = new StringContainer();
        public StringContainer qcc_seq = new StringContainer();
        public StringContainer qcc_traycup = new StringContainer();
        public NullableInt32Container qcc_wid = new NullableInt32Container();
        public StringContainer qcc_status = new StringContainer();
        public DateTimeContainer qcc_dtcreated = new DateTimeContainer();
        /// <summary>
        /// ABList of the QCCRESULTS held by this QCCUP, empty at construction.
        /// </summary>
        public ABList<QCCRESULTS> qcrlist = new ABList<QCCRESULTS>();
        public QCCUP()
        {
            status = eStatus.New;
        }
    }

    public class QCCRESULTS
    {
        public eStatus status;
        /// <summary>
        /// Plain bool outside the containers, so it is false on construction until set.
        /// </summary>
        public bool isOut;
        public NullableInt32Container qccr_id = new NullableInt32Container();
        public NullableInt32Container qccr_qccid = new NullableInt32Container();
        public NullableInt32Container qccr_rsid = new NullableInt32Container();
        public StringContainer qccr_status = new StringContainer();
        public StringContainer qccr_result = new StringContainer();
        public DateTimeContainer qccr_dtrun = new DateTimeContainer();
        public StringContainer qccr_sd = new StringContainer();
        public StringContainer qccr_wg = new StringContainer();
        public StringContainer qccr_comments = new StringContainer();
        /// <summary>
        /// Has no qccr_ prefix.
        /// </summary>
        public NullableInt32Container dp = new NullableInt32Container();
        public QCCRESULTS()
        {
            status = eStatus.New;
        }
    }

    /// <summary>
    /// Unlike the other classes, it holds bare doubles and has no status, so both values start at
    /// 0.0.
    /// </summary>
    public class WGRESULTS
    {
        public double qcr_result;
        public double qcr_sd;
    }

    /// <summary>
    /// Pairs a string with a nullable id and has no status field.
    /// </summary>
    public class WGVIOLATIONS
    {
        public StringContainer strWG = new StringContainer();
        public NullableInt32Container wgid = new NullableInt32Container();
    }

    /// <summary>
    /// n, mean and sd are bare fields that start at 0. Nothing here computes them from qcdataList,
    /// so they agree with it only if the filling code keeps them in step.
    /// </summary>
    public class QCDATA
    {
        public int n;
        public double mean;
        public double sd;

        public ABList<QCRESULTS> qcdataList = new ABList<QCRESULTS>();
        /// <summary>
        /// A fresh QCDEF with status New, so every QCDATA has a definition object to fill.
        /// </summary>
        public QCDEF qcd = new QCDEF();
    }

    /// <summary>
    /// Groups runs and codes without status tracking. Each QCRUNS also carries its own codes list.
    /// </summary>
    public class QCCONDENSED
    {
        public ABList<QCRUNS> runs = new ABList<QCRUNS>();
        public ABList<QCCODES> codes = new ABList<QCCODES>();
    }

    public class QCRUNS
    {
        /// <summary>
        /// runNum uses Int32Container, not the nullable kind used for ids elsewhere in this file.
        /// </summary>
        public Int32Container runNum = new Int32Container();
        public DateTimeContainer runDT = new DateTimeContainer();
        public StringContainer status = new StringContainer();
        public ABList<QCCODES> codes = new ABList<QCCODES>();
        public ABList<QCRESULTS> values = new ABList<QCRESULTS>();
        public List<QCCOMMENTS> comments = new List<QCCOMMENTS>();
    }

    public class QCCODES
    {
        public StringContainer code = new StringContainer();
        public NullableInt32Container id = new NullableInt32Container();
    }

    public class QCCOMMENTS
    {
        /// <summary>
        /// An enum field with no initializer, so it starts at the enum's zero value.
        /// </summary>
        public QACommentType qcc_type;
        public eStatus status;

        public NullableInt32Container qcc_id = new NullableInt32Container();
        public NullableInt32Container qcc_qrcid = new NullableInt32Container();
        public NullableInt32Container qcc_user = new NullableInt32Container();
        public StringContainer qcc_status = new StringContainer();
        public StringContainer qcc_comment = new StringContainer();
        public DateTimeContainer qcc_dt = new DateTimeContainer();

        public QCCOMMENTS()
        {
            status = eStatus.New;
        }
    }

}
