using System;
using System.Globalization;
using peldaBex;

/// <summary>
/// Session globals of the running application, read by the models: the logger and the current
/// facility, user, instance GUID and date format, which are kept in GlobalData.
/// </summary>
public static class QSEnv
{
    private static xLogger m_xLog;

    public static xLogger xLog
    {
        get { return m_xLog ?? xLogger.Instance; }
        set { m_xLog = value; }
    }

    public static int? Facility
    {
        get { return GlobalData.Instance.Facility; }
    }

    public static int? mUID
    {
        get { return GlobalData.Instance.mUID; }
    }

    public static string xLabGUID
    {
        get { return GlobalData.Instance.xLabGUID; }
    }

    public static DateTimeFormatInfo DateTimeFormat
    {
        get { return GlobalData.Instance.DateTimeFormat; }
    }
}
