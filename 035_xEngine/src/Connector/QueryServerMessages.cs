using xEngine.Framework;

namespace xEngine.Connector.ClientSocket
{
    /// <summary>
    /// What the query server does with a request's QueryString.
    /// </summary>
    public enum kvQueryType
    {
        DataReader = 0,
        NonQuery,
        Insert,
        ScalarInt,
        ScalarString,
        UpdateLock,
        ReleaseLock
    }

    /// <summary>
    /// Outcome of a query: Success, a database error, or another failure of the server.
    /// </summary>
    public enum kvErrorCode
    {
        Success = 0,
        DatabaseError,
        ServerError
    }

    /// <summary>
    /// A query sent to the query server: the SQL in QueryString, its parameters in Params (NULL
    /// values marked by "&lt;name&gt;_null"), a blob in BinaryBlob, and the lock key for UpdateLock and
    /// ReleaseLock.
    /// </summary>
    public class xwmQueryServerRequest : xWireMessageBase
    {
        public kvQueryType QueryType { get; set; }
        public string QueryString { get; set; }
        public string LockRecId { get; set; }
        public int LockRecNo { get; set; } = -1;

        public override kvMessageType MessageType
        {
            get { return kvMessageType.xwmQueryServerRequest; }
        }

        protected override void WriteBody(PacketBuffer pb_)
        {
            base.WriteBody(pb_);
            pb_.Write((int)QueryType);
            pb_.WriteStringWithLen(QueryString);
            pb_.WriteStringWithLen(LockRecId);
            pb_.Write(LockRecNo);
        }

        protected override void ReadBody(PacketBuffer pb_)
        {
            base.ReadBody(pb_);
            QueryType = (kvQueryType)pb_.ReadInt32();
            QueryString = pb_.ReadStringWithLen();
            LockRecId = pb_.ReadStringWithLen();
            LockRecNo = pb_.ReadInt32();
        }
    }

    /// <summary>
    /// The answer to a query: the query type echoed, the error code, and in BinaryBlob the
    /// BinaryFormatter form of the result (DataTable, int or string) or of the error message, which
    /// Params["ErrorMessage"] also holds.
    /// </summary>
    public class xwmQueryServerResponse : xWireMessageBase
    {
        public kvQueryType QueryType { get; set; }
        public kvErrorCode ErrorCode { get; set; }

        public override kvMessageType MessageType
        {
            get { return kvMessageType.xwmQueryServerResponse; }
        }

        protected override void WriteBody(PacketBuffer pb_)
        {
            base.WriteBody(pb_);
            pb_.Write((int)QueryType);
            pb_.Write((int)ErrorCode);
        }

        protected override void ReadBody(PacketBuffer pb_)
        {
            base.ReadBody(pb_);
            QueryType = (kvQueryType)pb_.ReadInt32();
            ErrorCode = (kvErrorCode)pb_.ReadInt32();
        }
    }
}
