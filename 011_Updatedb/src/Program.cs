using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace Updatedb
{
    class Program
    {
        public static Logging.uLogging m_log;
        static void Main(string[] args)
        {
            m_log = new Logging.uLogging();
            try
            {
                m_log.createLog(false);
                if (args.Length < 2)
                {
                    m_log.log("Incorrect number of arguments");
                    Environment.Exit(1);    //Failed, incorrect arguments
                }
            }
            catch (Exception ex)
            {
                m_log.errorExit(String.Format("EXCEPTION: \n{0}", ex.Message), 5);    //Unhandled exception occured at the highest level.  Fail!
            }

            // Reached only when at least two arguments were given, since Environment.Exit does not
            // return.
            int iRetVal = xEmrUpdate(args[0], args[1]);

            Environment.Exit(iRetVal);
        }

        //
        //  dbpath_ = Path to directory containing xEmr.db.
        //  The directory containing this executable also must contain these files:
        //                  Sqlite3.exe    -- Sqlite command line application
        //                  Update.bat     -- Used to run Sqlite3.exe and swallow the exception text output
        //  sqlpath_ = Path to directory containing the *.sql files to be run. 
        //
        private static int xEmrUpdate(string dbpath_, string sqlpath_)
        {
            string db = Path.Combine(dbpath_, "xEmr.db");
            // Exit code 2 means the database file is missing, 3 that the script folder is missing,
            // 4 that launching or waiting on a script threw, and 0 that every script was started.
            if (!File.Exists(db))
            {
                return 2;
            }

            if (!Directory.Exists(sqlpath_))
            {
                return 3;
            }

            // Sqlite3.exe and Update.bat are looked up beside this executable, not in the caller's
            // working directory.
            string updater = Assembly.GetExecutingAssembly().Location;
            string sqlite = Path.Combine(Path.GetDirectoryName(updater), "Sqlite3.exe");
            string updateapp = Path.Combine(Path.GetDirectoryName(updater), "Update.bat");
            
            try
            {
                //Process the .sql in the context of this executable rather than in the context of the calling application
                string[] sqlfiles = Directory.GetFiles(sqlpath_, "*.sql", SearchOption.TopDirectoryOnly);
                Array.Sort(sqlfiles, StringComparer.OrdinalIgnoreCase);
                foreach (string script in sqlfiles)
                {
                    // The exit code and the return value of the launch are not checked, so a
                    // script that fails inside Sqlite3.exe is still logged as run and does not
                    // stop the loop.
                    LaunchCommandLineApp(updateapp, sqlite, db, script);
                    m_log.log("Update Script Run: " + script);
                }
                
            }
            catch(Exception ex)
            {
                m_log.log("Script Run Exception:");
                m_log.log("     " + ex.Message);
                return 4;
            }
            return 0;
        }

        private static bool LaunchCommandLineApp(string updateApp_, string application_, string db_, string sqlScript)
        {
            // Forward slashes keep the script path usable by Sqlite3.exe, which would otherwise
            // read backslashes in the path as escapes.
            sqlScript = sqlScript.Replace('\\', '/');
            string arg = "\"" + application_ + "\" \"" + db_ + "\" \"" + sqlScript + "\"";

            // Use ProcessStartInfo class
            ProcessStartInfo StartInfo = new ProcessStartInfo();
            StartInfo.CreateNoWindow = false;
            // UseShellExecute must be false so the batch file starts directly with the given
            // arguments.
            StartInfo.UseShellExecute = false;
            StartInfo.FileName = updateApp_;
            StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            StartInfo.Arguments = arg;
            
            // Each script runs to completion before the next starts, so scripts apply one at a
            // time in name order.
            Process proc = Process.Start(StartInfo);
            try
            {
                proc.WaitForExit();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
