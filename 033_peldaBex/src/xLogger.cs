/*
 * A process-wide logger that writes entries either to an errorlog database table or to a text file
 * opened for append. Instance builds the single object under a lock, switches its output to the
 * database and calls openLog, which opens a file only in File mode. logerror and logEvnt can push
 * a status line to the UI through GlobalData before recordError picks where the entry goes. A
 * failed database insert falls back to the file, and a failed file write then goes to the Windows
 * event log.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace peldaBex
{
    public class xLogger
    {
        public enum ErrorType { Database, Instrument, Host, Application};
        public enum logOutput { File, DataBase, Never};
        /// <summary>
        /// Stays null until openErrorFile succeeds, and also serves as the lock object for every
        /// file write.
        /// </summary>
        public StreamWriter sw { get; set; }
        public string logDirectory { get; set; }
        public logOutput logTo { get; set; }
        public string dbError { get; set; }
        /// <summary>
        /// Set to false by initializeDefaults. When it is true, logEvnt updates the UI status, and
        /// it records nothing while dSetStatus is still null.
        /// </summary>
        public bool isXlab { get; set; }
        static xLogger instance;
        static object syncroot = new object();

        /// <summary>
        /// The constructor sets File mode, and this getter then overrides it with database output
        /// and another path, so in this setup the file is used only for the fallback.
        /// </summary>
        public static xLogger Instance
        {
            get
            {
                lock (syncroot)
                {
                    if (instance == null)
                    {
                        instance = new xLogger();
                        instance.logDirectory = @"C:\Temp\Socket.log";
                        instance.logTo = xLogger.logOutput.DataBase;
                        instance.openLog();
                    }
                    return instance;
                }
            }
        }

        xLogger()
        {
            initializeDefaults();
        }
        private GlobalData globalData
        {
            get
            {
                return GlobalData.Instance;
            }
        }

        public bool openLog()
        {
            
            if (logTo == logOutput.DataBase)
            {
                return true;
            }
            else
            {
                return openErrorFile();
            }
        }

        /// <summary>
        /// Creates the file if it is missing, then opens it for append; any failure returns false
        /// and leaves sw unchanged.
        /// </summary>
        private bool openErrorFile()
        {
            try
            {
                if (!File.Exists(logDirectory))
                {
                    FileStream fs = File.Create(logDirectory);
                    fs.Close();
                }

                sw = File.AppendText(logDirectory);
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// The status update goes through InvokeIfRequired on globalData.main before the entry is
        /// recorded.
        /// </summary>
        public void logerror(string statline, ErrorType type, string name, string msg, StatusState state)
        {

            globalData.main.InvokeIfRequired(me =>
            {
                globalData.dSetStatus(statline, state);
            });
            recordError(statline, type, name, msg);
        }

        public void logerror(string statline, ErrorType type, string name, string msg)
        {
            recordError(statline, type, name, msg);
        }

        /// <summary>
        /// Every entry logged this way is recorded with "SystemFault" as its status line.
        /// </summary>
        public void logEvnt(ErrorType type, string name, string msg)
        {
            if(isXlab)
            {
                if (globalData.dSetStatus == null)
                {
                    return;
                }

                globalData.main.InvokeIfRequired(me =>
                {
                    globalData.dSetStatus("SystemFault", StatusState.Error);
                });
            }
            recordError("SystemFault", type, name, msg);
        }

        /// <summary>
        /// In File mode, a null sw makes lock(sw) throw ArgumentNullException; the empty catch then
        /// drops the entry without any notice.
        /// </summary>
        private void recordError(string statline, ErrorType type, string name, string msg)
        {
           
            // Gives the enum member's name, for example "Database" for ErrorType.Database.
            string etype = Enum.GetName(typeof(ErrorType), type);
            if (logTo == logOutput.File)
            {
                try
                {
                    lock (sw)
                    {
                        sw.Write("{0} : ", DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss:fff"));
                        sw.Write("{0} : ", statline);
                        sw.Write("{0} :", etype);
                        sw.Write("{0} :", name);
                        sw.Write("{0}\r\n", msg);
                        sw.Flush();
                    }
                }
                catch { }
            }
            else
            {
                InsertLog(etype, name, msg,statline);
            }


        }

        private void initializeDefaults()
        {

            logDirectory = @"C:\Temp\LogFile.log";
            logTo = logOutput.File;
            isXlab = false;
        }
        /// <summary>
        /// Opens a new connection for each entry. Every exception, including a failed connection or
        /// a -1 from InsertQuery turned into a throw, reaches the file fallback.
        /// </summary>
        private void InsertLog(string type, string name, string message,string statline)
        {
            MySQLHelper dbHelper = null;
            try
            {
                 dbHelper = new MySQLHelper();

                string squery = "insert into errorlog set err_dtlogged = @Date, err_type = @Device, err_name = @Name, err_msg = @Message, err_statline = @Statline";

                // The timestamp is sent as a string in 24-hour format with milliseconds.
                dbHelper.command.Parameters.AddWithValue("@Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                dbHelper.command.Parameters.AddWithValue("@Device", type);
                dbHelper.command.Parameters.AddWithValue("@Name", name);
                dbHelper.command.Parameters.AddWithValue("@Message", message);
                dbHelper.command.Parameters.AddWithValue("@Statline", statline);

                if (dbHelper.InsertQuery(squery) == -1)
                {
                    throw new Exception("Failed to insert into error log DataBase");
                }
            }
            catch (Exception ex)
            {
                //Error trying to log to DB Failover to Windows file
                string eventlog;
                // The first fallback opens the StreamWriter; later fallbacks reuse the open sw.
                if (sw != null || openErrorFile())
                {
                    try
                    {
                        // The fallback writes the exception text followed by the original entry.
                        lock (sw)
                        {
                            sw.Write("{0} : ", DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss:fff"));
                            sw.Write("{0} :", "DataBase");
                            sw.Write("{0} :", "Logger");
                            sw.Write("{0}\r\n", ex.Message.ToString());
                            sw.Write("{0} : ", DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss:fff"));
                            sw.Write("{0} : ", statline);
                            sw.Write("{0} :", type);
                            sw.Write("{0} :", name);
                            sw.Write("{0}\r\n", message);
                            sw.Flush();
                        }
                    }
                    catch (Exception exErrLogger)
                    {
                        // This is reached only when the fallback file write also fails; the
                        // message goes to the event log under the source "xReportServer".
                        eventlog = string.Format("Exception: Cannot write to DataBase: {0}", exErrLogger.Message);
                        EventLog.WriteEntry("xReportServer", eventlog);
                        return;
                    }

                }

            }
            finally
            {
                if (dbHelper != null)
                {
                    dbHelper.Disconnect();
                }
            }
        }

    }
}
