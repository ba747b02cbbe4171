/*
 * Plain data holders: an error record with a code, a message, an argument number and a position,
 * plus two row-like records for a queue entry and a lock, whose nullable fields are typed
 * containers such as NullableInt32Container.
 */
namespace peldaBex
{
    class xKeyWords
    {
    }

    public class FUNCERROR
    {
        public FERROR ferror { get; set; }
        public string serror { get; set; }
        public int argno { get; set; }
        public int pos { get; set; }
    }

    public class DSQueue
    {
        public DSQMessageType dsq_messagetype;
        public DSQStatus dsq_status;
        public DSQDirection dsq_type;
        public int dsq_typeid;
        public DSQDataType dsq_datatype;
        public byte[] dsq_data;
        public eStatus status;
        /// <summary>
        /// Each container is created here, so Set can be called at once. Until then dsq_id reads
        /// null, the string fields read empty and the date fields read DateTime.MinValue.
        /// </summary>
        public NullableInt32Container dsq_id = new NullableInt32Container();
        public StringContainer dsq_exceptions = new StringContainer();
        public StringContainer dsq_sourceUID = new StringContainer();
        public DateTimeContainer dsq_dtadd = new DateTimeContainer();
        public DateTimeContainer dsq_dtdstry = new DateTimeContainer();
        public DateTimeContainer dsq_dtcomplete = new DateTimeContainer();
        public StringContainer dsq_destdevice = new StringContainer();
        public StringContainer dsq_sourcedevice = new StringContainer();

        public DSQueue()
        {
            // New entries start as New; the enum fields not set here hold the enum value 0.
            status = eStatus.New;
        }
    }

    public class Locking
    {
        public LockType lockrectype;
        public eStatus status;
        public LockStatus lockstatus;
        public NullableInt32Container lockid = new NullableInt32Container();
        public NullableInt32Container lockrecno = new NullableInt32Container();
        public StringContainer locrecid = new StringContainer();
        public NullableInt32Container lockedby = new NullableInt32Container();
        public DateTimeContainer lockdt = new DateTimeContainer();
        public StringContainer locguid = new StringContainer();

        public Locking()
        {
            // Starts as New with no lock; lockid, lockrecno and lockedby read null and lockdt
            // reads DateTime.MinValue until Set is called.
            status = eStatus.New;
            lockstatus = LockStatus.None;
        }
    }

}
