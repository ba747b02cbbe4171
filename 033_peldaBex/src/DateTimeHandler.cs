/*
 * Converts dates and times between DateTime values and text in three styles: the display formats
 * read from system parameters, the MySQL format and the compact HL7 format. getDateFormat and
 * getTimeFormat look up the SysParms settings on each call, so every display conversion follows
 * the current settings and falls back to yyyy-MM-dd and HH:mm when those settings are empty.
 * Validation methods split display strings on '/' and ' ' and parse them with
 * globalData.DateTimeFormat. The database converters turn DBNull, empty values and
 * DateTime.MinValue into empty strings.
 */
using System;
using System.Globalization;

namespace peldaBex
{
    public class DateTimeHandler
    {
        SysParms sysparms = SysParms.Instance;
        GlobalData globalData = GlobalData.Instance;

        /// <summary>
        /// Filled by convertDTToString; they hold the last converted value and its display date and
        /// time parts.
        /// </summary>
        public DateTime datetime { get; set; }
        public string sDate { get; set; }
        public string sTime { get; set; }

        string mSQLDateFormat = "yyyy-MM-dd";
        string mHL7DateFormat = "yyyyMMdd";
        string mSQLTimeFormat = "HH:mm";
        string mSQLDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        string mHL7DateTimeFormat = "yyyyMMddHHmmss";

        public string ReturnCurrentDate()
        { return DateTime.Now.ToString(getDateFormat()); }

        public string ReturnCurrentTime()
        { return DateTime.Now.ToString(getTimeFormat()); }

        /// <summary>
        /// Formats with the display date and time formats joined by a space, for example MM/dd/yyyy
        /// hh:mm tt.
        /// </summary>
        public string ReturnCurrentDataTime()
        { return DateTime.Now.ToString(string.Format("{0} {1}", getDateFormat(), getTimeFormat())); }

        /// <summary>
        /// Takes the first space-separated piece as the date and the second as the time; any
        /// further pieces, such as an AM/PM marker, are not examined. Future dates fail because
        /// CheckValidStrDate is called with allowfuture false.
        /// </summary>
        public bool isValidDateTime(string mDateTime)
        {
            string[] dt = mDateTime.Split(' ');
            if (dt.Length < 2) return false;

            if (CheckValidStrDate(dt[0], false))
            {
                DateTime tempDate = DateTime.MinValue;
                if (DateTime.TryParse(dt[1], out tempDate)) return true;
            }
            return false;
        }//isValidDateTime

        /// <summary>
        /// Needs three non-empty parts separated by '/', so a date in the yyyy-MM-dd fallback
        /// format fails here. Month and day ranges are checked only for the two slash formats in
        /// the switch; other formats go straight to parsing.
        /// </summary>
        public bool CheckValidStrDate(string mDate, bool allowfuture, int maxyears = 120)
        {
            string[] parts = mDate.Split('/');
            if (parts.Length < 3) return false;
            if (parts[0] == string.Empty || parts[1] == string.Empty || parts[2] == string.Empty) return false;

            switch (getDateFormat())
            {
                case "MM/dd/yyyy":
                    // Convert.ToInt32 throws FormatException on a non-numeric part, and that
                    // exception is not caught in this method.
                    if (Convert.ToInt32(parts[0]) < 1 || Convert.ToInt32(parts[0]) > 12) return false;
                    if (Convert.ToInt32(parts[1]) < 1 || Convert.ToInt32(parts[1]) > 32) return false;
                    break;
                case "dd/MM/yyyy":
                    if (Convert.ToInt32(parts[1]) < 1 || Convert.ToInt32(parts[1]) > 12) return false;
                    if (Convert.ToInt32(parts[0]) < 1 || Convert.ToInt32(parts[0]) > 31) return false;
                    break;
            }

            // A year part of one or three characters is rejected; two or four digits pass on to
            // parsing.
            if (parts[2].Length < 2 || parts[2].Length == 3) return false;

            DateTime outputdate;

            try
            { outputdate = DateTime.Parse(mDate, globalData.DateTimeFormat); }
            catch
            { return false; }

            //don't allow dates more than maxyears years old
            int years = 0;
            // The age test uses whole calendar years, so with maxyears 120 a date 121 years back
            // fails while one 120 years back passes, whatever its month.
            if (!dateToYears(mDate, out years)) return false;
            if (years > maxyears) return false;
                        
            //not allow future dates
            if (!allowfuture)
            {
                DateTime today = DateTime.Now;
                if (DateTime.Compare(outputdate, today) > 0) return false;
            }
            return true;
        }//CheckValidStrDate
        /// <summary>
        /// Subtracts only the year numbers, so a date in December of last year gives 1. When
        /// parsing fails, years is 0 and the result is false.
        /// </summary>
        public bool dateToYears(string mDate, out int years)
        {
            years = 0;
            DateTime compareDate;
            try
            { compareDate = DateTime.Parse(mDate, globalData.DateTimeFormat); }
            catch
            { return false; }

            DateTime CurrTime = DateTime.Now;
            years = CurrTime.Year - compareDate.Year;
            return true;
        }//dateToYears

        /// <summary>
        /// compare follows DateTime.Compare: negative when mDate1 is earlier, zero when equal,
        /// positive when later. Returns false if either string does not parse.
        /// </summary>
        public bool compareDates(string mDate1, string mDate2, out int compare)
        {
            compare = 0;
            DateTime oDate1;
            try
            { oDate1 = DateTime.Parse(mDate1, globalData.DateTimeFormat); }
            catch
            { return false; }

            DateTime oDate2;
            try
            { oDate2 = DateTime.Parse(mDate2, globalData.DateTimeFormat); }
            catch
            { return false; }

            compare = DateTime.Compare(oDate1, oDate2);
            return true;
        }//compareDates

        /// <summary>
        /// Returns this so calls can be chained; DBNull or empty input resets datetime to
        /// DateTime.MinValue and both strings to empty.
        /// </summary>
        public DateTimeHandler convertDTToString(object value)
        {
            if (System.DBNull.Value.Equals(value) || value.ToString() == string.Empty)
            { datetime = DateTime.MinValue; sDate = string.Empty; sTime = string.Empty; return this; }
            datetime = Convert.ToDateTime(value.ToString());
            sDate = datetime.ToString(getDateFormat());
            sTime = datetime.ToString(getTimeFormat());
            return this;
        }//convertDTToString

        /// <summary>
        /// DBNull, empty text and DateTime.MinValue all produce an empty string, so unset database
        /// dates show as blank.
        /// </summary>
        public string convertdbDate2str(object value)
        {
            if (System.DBNull.Value.Equals(value) || value.ToString() == string.Empty) return string.Empty;
            DateTime dtvalue = Convert.ToDateTime(value.ToString());
            if(dtvalue == DateTime.MinValue)
                return string.Empty;
            return dtvalue.ToString(getDateFormat());
        }//convertdbDate2str
        public string convertdbTime2str(object value, bool fAlwaysIncludeSeconds = false)
        {
            if (System.DBNull.Value.Equals(value) || value.ToString() == string.Empty) return string.Empty;
            DateTime dtvalue = Convert.ToDateTime(value.ToString());
            if (dtvalue == DateTime.MinValue)
                return string.Empty;
            return dtvalue.ToString(getTimeFormat(fAlwaysIncludeSeconds));
        }//convertdbTime2str
        public string convertdbDateTime2str(object value, bool fAlwaysIncludeSeconds = false)
        {
            if (System.DBNull.Value.Equals(value) || value.ToString() == string.Empty) return string.Empty;
            DateTime dtvalue = Convert.ToDateTime(value.ToString());
            if (dtvalue == DateTime.MinValue)
                return string.Empty;
            return dtvalue.ToString(string.Format("{0} {1}", getDateFormat(), getTimeFormat(fAlwaysIncludeSeconds)));
        }//convertdbDateTime2str

        /// <summary>
        /// Both parts must match the current display formats exactly, and the time format used here
        /// has no seconds; on a mismatch DateTime.MinValue is returned.
        /// </summary>
        public DateTime returnDT(string sDate, string sTime)
        {
            DateTime dt;
            if (DateTime.TryParseExact(sDate + " " + sTime, getDateFormat() + " " + getTimeFormat(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return dt;
            else
                return DateTime.MinValue;
        }//returnDT

        public string DateToString(DateTime oDate)
        { return oDate.ToString(getDateFormat()); }

        /// <summary>
        /// Reads display text with globalData.DateTimeFormat and writes it as yyyy-MM-dd HH:mm:ss
        /// for SQL; returns an empty string when parsing fails.
        /// </summary>
        public string ReturnDatabaseDateTime(string mDateTimeToConvert)
        {
            string newDateTimeVal;
            try
            {
                DateTime dt = DateTime.Parse(mDateTimeToConvert, globalData.DateTimeFormat);
                newDateTimeVal = Convert.ToDateTime(dt).ToString(mSQLDateTimeFormat);
            }
            catch (Exception)
            { return ""; }
            return newDateTimeVal;
        }//ReturnDatabaseDateTime

        public string returnDBDateTime(DateTime value)
        {
            return value.ToString(mSQLDateTimeFormat);
        }//returnDBDateTime

        public DateTime HL7ContvertDataTime(string mDateTimeToConvert)
        {
            // A compact HL7 timestamp is read in the HL7 format; any other text, such as a
            // database date, goes through Parse.
            try
            {
                DateTime dt;
                if (DateTime.TryParseExact(mDateTimeToConvert, mHL7DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    return dt;
                // Parse uses the current culture; if it throws, the catch below returns
                // DateTime.MinValue.
                return DateTime.Parse(mDateTimeToConvert);
            }
            catch
            { return DateTime.MinValue; }
        }//HL7ContvertDataTime
        public string HL7DateTime(DateTime value)
        {
            return value.ToString(mHL7DateTimeFormat);
        }//HL7DateTime
        public string HL7Date(DateTime value)
        {
            return value.ToString(mHL7DateFormat);
        }//HL7Date

        /// <summary>
        /// A non-empty default_ replaces the yyyy-MM-dd fallback only when the setting is empty; a
        /// set value is returned unchanged.
        /// </summary>
        public string getDateFormat(string default_="")
        {
            Parms thisParm = sysparms.getParms(sysparms.SYSdateformat);
            string dateFormat = thisParm.sys_string.Get();
            if (dateFormat == string.Empty || dateFormat.Equals(System.DBNull.Value))
                if (string.IsNullOrWhiteSpace(default_))
                    return mSQLDateFormat;
                else
                    return default_;
            return dateFormat;
        }//getDateFormat
        public string getTimeFormat(bool fAlwaysIncludeSeconds = false)
        {
            Parms thisParm = sysparms.getParms(sysparms.SYStimeformat);
            string timeFormat = thisParm.sys_string.Get();
            if (timeFormat == string.Empty || timeFormat.Equals(System.DBNull.Value))
                return mSQLTimeFormat;

            // Any setting other than the exact text "24 hour" selects the 12-hour pattern with an
            // AM/PM marker.
            if (timeFormat == "24 hour")
                if (fAlwaysIncludeSeconds)
                    return "HH:mm:ss";
                else
                    return mSQLTimeFormat;
            else
                if (fAlwaysIncludeSeconds)
                    return "hh:mm:ss tt";
                else
                    return "hh:mm tt";
        }//getTimeFormat
    }//class DateTimeHandler
}
