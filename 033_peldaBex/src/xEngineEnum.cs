/*
 * Declares the int-backed enumerations, the one-letter status constants and the two callback
 * delegate types used across the namespace. They are grouped into host and device settings,
 * communication and locking kinds, audit and facility kinds, and the status, message, data type
 * and direction values of a queue. Most enums start with a None member at zero, so a field left at
 * its default reads as None.
 */
namespace peldaBex
{
    #region Enums
   public enum HostConnection :int {None,FileIO,Socket}
   public enum HostDirection : int { None, Inbound, Outbound, Both }
   public enum HostFileType :int{None,Fixed,Julian,Unique,Sequential}
   public enum HostReadBy : int { GUID, ID, Device }
   public enum HostType : int {None,Results,Orders,ADT,Charges,Xportal}
    
   public enum DeviceStatus : int { None,OnLine,OffLine}
   public enum DeviceDirection :int{None,Inbound,Outbound,Both,Single}
   public enum DeviceLocation :int{None,Local,Remote,NotUsed,NotFound}
   public enum InstrumentType : int { None, Manual, Online, tox }
 
   public enum CommType :int{None,all,Patient,Sample,PatientAndSample,Result,QC,NoList}
   public enum LockType :int {None ,LPatient,Lvisit,LSample,LTest,LOrderOutListList,LSampleOutList}
   public  enum LockStatus : int { None, IsLocked, LockOK }
   /// <summary>
   /// The values are distinct powers of two, so they can be OR-ed into one mask. For example,
   /// InxEngine | OutxEngine gives 5. The enum carries no Flags attribute, so ToString on a
   /// combined value prints the number rather than member names.
   /// </summary>
   public enum Logmask :int { None = 0, InxEngine = 1, InxLab = 2, OutxEngine = 4, OutxLab = 8 }
   /// <summary>
   /// Holds one-letter status codes as string constants rather than as an enum, so they compare
   /// directly against text values; each letter is distinct.
   /// </summary>
   public static class GStatus
   {
       public const string GSOrdered = "O";
       public const string GSCollected = "C";
       public const string GSStarted = "S";
       public const string GSVerified = "V";
       public const string GSDeleted = "D";
       public const string GSEdited = "E";
       public const string GSRepeat = "R";
       public const string GSUnmatched = "U";
   }
   public enum FacilityTypes : int { Main = 0, RemoteLab = 1, ReferenceLab = 2 }
   public enum AuditIODevice : int { None, Printer, Fax, Email, Host,Screen }
   public enum AuditIOType : int { None, Billed,Report,Order,Viewed}
   public enum DocLocType : int { none,Doctor, Location}
   public enum DataListType :int
   {
       None,ORC,PID,PV1,IN1,GT1,OBR,OBX,FT1,DLR

   }
   public enum EmptyLineBehavior : int { NoColumns, EmptyColumn, Ignore, EndOfFile }
   public enum FERROR : int { None, ArgType, ArgNum, Paren }
    /// <summary>
    /// Delegate_setstatus receives a key and a StatusState value; Delegate_refreshStatus takes no
    /// arguments.
    /// </summary>
    public delegate void Delegate_setstatus(string key, StatusState state);
    public delegate void Delegate_refreshStatus();
#endregion

    #region DSQueue
    public enum DSQStatus { None, New, Started, Waiting, Processed, Error, Complete, Ready, Partial }
    public enum DSQMessageType {
        None,
        PrintSampleReport,
        FaxSamplePeport,
        Label,
        HostOrder,
        HostResult,
        InstOrder,
        ManagementReport,
        InstResults ,
        Email,
        xCompendium,
        xLicense,
        xPortalOrder,
        xPortalResults,
        SampleCollection,
        WebPortalInit ,
        HostAdt,
        HostBilling
    }
    public enum DSQDataType
    {
        None,
        PDF,
        ZPL,
        ASTM,
        HL7,
        WireMessage,
        xLabMessage
    }
    public enum DSQDirection { None, Inbound, Outbound };
    #endregion
}
