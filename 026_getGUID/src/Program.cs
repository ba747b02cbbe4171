/*
 * Takes one command-line argument naming an application, generates a new GUID for it, stores it,
 * and exits with a status code the caller can test. For xLab and xDataServer the GUID goes into an
 * Application.id text file under the common application data folder. For xEngine and xEmr it is
 * written through a config database opened as a static instance. Each step appends a timestamped
 * line to a log file whose path createLog sets first.
 */
using System;
using System.IO;

using xEngine.Framework;


namespace getGUID
{
    class Program
    {
        /// <summary>
        /// Null until createLog succeeds; log depends on it being set.
        /// </summary>
        private static string LogFile;

        private static StreamWriter fs;

        static void Main(string[] args)
        {
            // Any argument count other than one exits with 1 before the log exists, so nothing is
            // logged.
            if (args.Length != 1)
                Environment.Exit(1);

            int ret = 0;

            // Must run before the switch because every write method calls log, which opens
            // LogFile.
            createLog();

            switch (args[0])
            {
                case ("xLab"):
                    // Helpers return 0 on success and a nonzero result becomes the exit code, e.g.
                    // a missing xLab folder ends the process with 2.
                    if ((ret = writeGuid(args[0])) != 0)
                        Environment.Exit(ret);
                    break;
                case ("xEngine"):
                    if ((ret = writexEngineGuid(args[0])) != 0)
                        Environment.Exit(ret);
                    break;
                case ("xDataServer"):
                    if ((ret = writeGuid(args[0])) != 0)
                        Environment.Exit(ret);
                    break;
                case ("xEmr"):
                    if ((ret = writexEmrGuid()) != 0)
                        Environment.Exit(ret);
                    break;

                default:
                    // Names match case-sensitively, so "xlab" exits here with 4.
                    Environment.Exit(4);
                    break;
            }
            Environment.Exit(0);
        }

        private static int writexEmrGuid()
        {
            try
            {
                string commonDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string dbFilename = Path.Combine(commonDataFolder, "TorsaLor", "xEmr", "xEmr.db");

                // OpenInstance must run before Instance is used on the update below.
                ConfigDbBase<xEmrConfigDb>.OpenInstance(dbFilename);
                Guid newID = Guid.NewGuid();
                ConfigDbBase<xEmrConfigDb>.Instance.updateInfoGuid(newID);

                log("Created new Guid for xEmr " + newID.ToString());
                return 0;
            }
            catch (Exception e)
            {
                log("Could not create new Guid for xEmr: " + e.Message);
                return 5;
            }
        }

        private static int writexEngineGuid(string app)
        {
            try
            {
                string commonDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string dbFilename = Path.Combine(commonDataFolder, "TorsaLor", "xEngine", "xEngine.db");


                ConfigDbBase<ConfigDb>.OpenInstance(dbFilename);
                Guid newID = Guid.NewGuid();
                ConfigDbBase<ConfigDb>.Instance.UpdateInfoGuid(newID);

                log("Created new Guid for xEngine " + newID.ToString());
                return 0;
            }
            catch (Exception e)
            {
                log("Could not create new Guid for xEngine: " + e.Message);
                return 5;
            }
        }

        private static int writeGuid(string app)
        {
            // Format "D" yields the hyphenated 8-4-4-4-12 hex form.
            string newGuid = System.Guid.NewGuid().ToString("D");
            string commonDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string filename = string.Format("{0}\\{1}\\{2}", commonDataFolder, "TORSALOR", app);

            try
            {
                log("Writing GUID: " + newGuid + " for: " + app);
                // The folder is never created here; returning 2 rather than 3 lets the caller tell
                // a missing folder from a failed write.
                if (!Directory.Exists(filename))
                {
                    log("Directory does not exist: " + filename);
                    return 2;
                }

                // Without an append flag any existing Application.id is overwritten, so each run
                // replaces the previous GUID.
                StreamWriter outputFile = new StreamWriter(string.Format("{0}\\Application.id", filename));
                outputFile.WriteLine(newGuid);
                outputFile.Close();
            }
            catch (Exception e)
            {
                log("Failed to write " + filename + "\\Application.id: " + e.Message);
                return 3;
            }

            return 0;
        }

        private static void createLog()
        {
            string commonDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            try
            {
                string logFolder = Path.Combine(commonDataFolder, "TorsaLor", "InstallLog");

                if (!Directory.Exists(logFolder))
                    Directory.CreateDirectory(logFolder);
                LogFile = Path.Combine(logFolder, "InstallLog.txt");
            }
            catch
            {
                // Failing to prepare the log folder exits with 5, the same code the database
                // writers return.
                Environment.Exit(5);
            }
        }

        private static void log(string s)
        {
            string curr_time = DateTime.Now.ToString("yyyy-MM-dd hh;mm;ss;fff");

            try
            {
                // Opening in append mode and closing on each call keeps lines from earlier runs.
                fs = new StreamWriter(LogFile, true);
                fs.WriteLine(curr_time + ": " + s);
                fs.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // After a logging failure the message is printed and the process waits for console
                // input before continuing.
                Console.Read();
            }
        }

    }
}
