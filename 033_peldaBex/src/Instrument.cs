/*
 * Instrument models an analyser record: its id, type, workstation type, linked device and an
 * attribute field, plus two lists of equates that map instrument codes to result and test ids.
 * InstAttributes holds single-bit flag values. ResultEquate and TestEquate each pair an instrument
 * id with a result or test id, a code string and a download flag, and every record starts with
 * status New.
 */
using System.Collections.Generic;

namespace peldaBex {
    public class Instrument {
        public NullableInt32Container inst_id = new NullableInt32Container();
        public InstrumentType inst_type {
            get;
            set;
        }
        public WorkstationType inst_wstype {
            get;
            set;
        }
        public WorkstationRefBy inst_referenceby;

        public xDevice device;
        public NullableInt32Container inst_devid = new NullableInt32Container();
        public NullableInt32Container inst_attributes = new NullableInt32Container();

        public eStatus status;

        /// <summary>
        /// A fresh instrument gets type None and status New, and its id is explicitly set to null.
        /// </summary>
        public Instrument() {
            inst_type = InstrumentType.None;
            status = eStatus.New;
            inst_id.Set( null );
        }
        public ABList<ResultEquate> insttestlist = new ABList<ResultEquate>();
        public List<TestEquate> instTestEquList = new List<TestEquate>();
    }
    /// <summary>
    /// Each constant is a distinct bit, so several can be OR-ed into one int. DWN_Mask is
    /// 0x0200|0x0400|0x0800, so for example 0x0430 &amp; DWN_Mask gives 0x0400 (DWN_Batch_Auto),
    /// while the 0x0030 part carries USEINSTRANGE and USEINSTUNITS.
    /// </summary>
    public class InstAttributes {
        public const int UNK_SAVEUNMATCHED = 0x0001;
        public const int UNK_SAVEASPATIENT = 0x0002;
        public const int UNK_IGNORE = 0x0004;
        public const int UNK_LOG = 0x0008;
        public const int USEINSTRANGE = 0x0010;
        public const int USEINSTUNITS = 0x0020;
        public const int ALLOWEXTRARESULTS = 0x0040;
        public const int SAVEEXTRARESULTS = 0x0080;
        public const int LOGUNKICODE = 0x0100;
        public const int DWN_Query = 0x0200;
        public const int DWN_Batch_Auto = 0x0400;
        public const int DWN_Batch_Manual = 0x0800;
        public const int DWN_Mask = 0x0E00;
    }

    public class ResultEquate {
        public NullableInt32Container reid = new NullableInt32Container();
        public NullableInt32Container instid = new NullableInt32Container();
        public NullableInt32Container rsid = new NullableInt32Container();
        public StringContainer icode = new StringContainer();
        public BoolConverter download = new BoolConverter();
        public eStatus status;

        public ResultEquate() {
            status = eStatus.New;
        }

    }

    public class TestEquate {
        public NullableInt32Container teid = new NullableInt32Container();
        public NullableInt32Container instid = new NullableInt32Container();
        public NullableInt32Container tsid = new NullableInt32Container();
        public StringContainer icode = new StringContainer();
        public BoolConverter download = new BoolConverter();
        public eStatus status;

        public TestEquate() {
            status = eStatus.New;
        }
    }
}
