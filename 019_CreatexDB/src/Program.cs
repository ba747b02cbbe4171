/*
 * Creates a SQLite database file from command-line arguments and fills it by running a launcher
 * executable that calls sqlite3.exe with an SQL script. Main logs the five arguments, refuses to
 * touch an existing file, creates an empty file, then passes the paths to LaunchCommandLineApp.
 * That method runs the launcher, collects its output for the log and throws on a nonzero exit
 * code. A file still empty afterwards is reported through errorExit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;
using Logging;

namespace CreatexDB
{
    class Program
    {
        static uLogging m_log;

        static void Main(string[] args)
        {
            m_log = new uLogging();
            m_log.createLog(false);
            m_log.log("Create DataBase");

            Console.Write("Starting CreateDb.exe.\n");

            try
            {
                //Check args
                if (args.Length < 5)
                {
                    m_log.log("Incorrect Number of Arguments");
                    // Arguments used below: [0] folder, [1] database file name, [2] SQL script,
                    // [3] folder holding sqlite3.exe, [4] launcher executable.
                    Environment.Exit(1);
                }

                StringBuilder sb = new StringBuilder(4096);

                int i = 0;
                foreach (string arg_ in args)
                {
                    sb.Append("Arg[" + i.ToString() + "] " + arg_ + "\n");
                    ++i;
                }
                m_log.log(sb.ToString());
                Console.Write("Argument List\n" + sb.ToString());
            }
            catch(Exception e_)
            {
                m_log.errorExit(e_.Message,(int) UTILITY_CODES.UNCAUGHT_EXCEPTION);
                Console.Write("Exception" + e_.Message);
            }

            try
            {
                // Folder and name are joined with a backslash, so "C:\data" and "app.db" give
                // "C:\data\app.db".
                string fullPath = args[0] + "\\" + args[1];
                m_log.log("Attempting to create default db: "+fullPath);
                Console.Write("Attempting to create default db: "+fullPath);

                if (File.Exists(fullPath) == true)
                {
                    //Critical Error Exit;
                    m_log.log(fullPath + " already exists");
                    Console.Write(fullPath + " already exists");
                    // Exiting here, before File.Create, keeps an existing database from being
                    // truncated.
                    Environment.Exit(2);
                }

                //Create the file, close to flush
                File.Create(fullPath).Close();

                //Launch denpendent executable
                LaunchCommandLineApp(args[4],
                                        args[0] + "\\" + args[1],
                                        args[2]/*SQL script*/,
                                        args[3]);

                FileInfo fi = new FileInfo(fullPath);

                // A zero length after a clean launcher exit means sqlite wrote nothing into the
                // file, for example because the script was empty.
                if(fi.Length == 0)
                {
                    m_log.errorExit(fullPath + " Was created but no data was written",(int) UTILITY_CODES.UNCAUGHT_EXCEPTION);
                    Console.Write(fullPath + " Was created but no data was written");
                }
            }
            catch(Exception e_)
            {
                m_log.errorExit("EXCEPTION: "+e_.Message,(int) UTILITY_CODES.UNCAUGHT_EXCEPTION);
                Console.Write("Exception" + e_.Message);
            }
            Environment.Exit((int) UTILITY_CODES.OK);
        }

        private static void LaunchCommandLineApp(string batFile_, string dbPath_, string sqlScript, string sqlitePath_)
        {
            StringBuilder sb = new StringBuilder(4096);

            try
            {
                // Paths get forward slashes and quotes so that spaces survive as one argument,
                // e.g. C:\my dir\a.sql becomes "C:/my dir/a.sql".
                sqlScript = sqlScript.Replace('\\', '/');
                sqlScript = "\"" + sqlScript + "\"";

                dbPath_ = dbPath_.Replace('\\', '/');
                dbPath_ = "\"" + dbPath_ + "\"";

                string sqliteProgram = "\"" + sqlitePath_ + "\\sqlite3.exe\"";

                
                // The launcher receives three quoted tokens: the sqlite3 program, the database and
                // the script.
                string arguments = sqliteProgram + " " + dbPath_ + " " + sqlScript;

                m_log.log("Running: " + batFile_ + " with arguments\n  " + sqliteProgram + "\n" + dbPath_ + "\n" + sqlScript);

                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.FileName = batFile_;
                p.StartInfo.Arguments = arguments;
                p.Start();

                // Both streams are read asynchronously into the same builder, so a full pipe
                // cannot stall the child. Lines are joined without separators.
                p.OutputDataReceived += (sender_, args_) => { if (args_.Data != null) { sb.Append(args_.Data); } };
                p.BeginOutputReadLine();

                p.ErrorDataReceived += (sender_, args_) => { if (args_.Data != null) { sb.Append(args_.Data); } };
                p.BeginErrorReadLine();

                // The parameterless WaitForExit also waits for the asynchronous readers to finish,
                // so the builder is complete before it is logged.
                p.WaitForExit();

                m_log.log("Results: " + sb.ToString());

                if (p.ExitCode != 0)
                {
                    throw new Exception(batFile_ + " exited with code " + p.ExitCode.ToString());
                }
            }
            catch (Exception e_)
            {
                // Only the message is kept, and Main's catch logs it.
                throw new Exception(e_.Message);
            }
        }
    }
}
