namespace xEngine.Framework
{
    /// <summary>
    /// Tags of wire messages: the kind of an entity uid or blob, and e-mail address kinds.
    /// </summary>
    public enum kvKey
    {
        None = 0,
        UidIdx,
        UidGuid,
        UidType,
        LisInstanceGuid,
        DeviceInstanceGuid,
        xPortalInstanceGUID,
        kvEnt_DS,
        kvEnt_Dev,
        kvWMT_AstmOrder,
        HL7String,
        LabelCommandBlob,
        xLabWorksType,
        LiquidLogic,
        Portal,
        email,
        SMTPToEMAIL,
        SMTPCCEMAIL,
        SMTPBCCEMAIL
    }

    /// <summary>
    /// Outcome of a request carried in a message. SUCCESS, Ok and OK are one value.
    /// </summary>
    public enum kvStatusCode
    {
        SUCCESS = 0,
        Ok = SUCCESS,
        OK = SUCCESS
    }

    /// <summary>
    /// The message kind written in the first byte of a frame.
    /// </summary>
    public enum kvMessageType : byte
    {
        None = 0,
        xwmQueryServerRequest = 1,
        xwmQueryServerResponse = 2,
        xwmInfoResponse = 3,
        Email = 4,
        xwmWebPortalInit = 5,
        xwmPrint = 6,
        xwmOrder = 7,
        xwmResults = 8,
        xwmBilling = 9,
        xwmADT = 10,
        xwmPortalResults = 11
    }

    /// <summary>
    /// How a value is turned into parameter text (ToSqlParamString).
    /// </summary>
    public enum eStringAfiOptions
    {
        None = 0,
        NotSet,
        DelimitParams,
        Sql,
        OmitQuotes,
        ConvertEmptyAndTrim
    }
}
