/*
 * Builds a database path from two command-line arguments, opens that configuration database,
 * stores a newly generated Guid in it, and ends the process with a status code. Main logs the
 * arguments, then exits with the value returned by writexEngineGuid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Logging;
using xEngine.Framework;

namespace WriteGuid
{
    class Program
    {
        public static uLogging m_log;
        static void Main(string[] args)
        {
            m_log = new uLogging();
            // With fewer than two arguments the process ends with code 1 before anything is
            // logged.
            if (args.Length < 2)
            {
                System.Environment.Exit(1);
            }

            m_log.log("WriteGuid: Argument List;");
            int c = 0;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(4096);
            foreach (string arg in args)
            {
                sb.Append("Arg[" + c.ToString() + "] " + arg + "\n");
                c++;
            }
            m_log.logDebug(sb.ToString());
            System.Environment.Exit(writexEngineGuid(args[0], args[1]));
        }
        private static int writexEngineGuid(string path_, string dbname_)
        {
            try
            {
                // For arguments "a" and "b.db" this gives the common application data folder, then
                // TorsaLor\a\b.db.
                string dbname = Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), 
                    "TorsaLor", path_, dbname_);

                m_log.log("Opening Db : " + dbname + "\n");

                //Open Guid instance
                xEngine.Framework.ConfigDb.OpenInstance(dbname);

                Guid m_NewClientID;
                m_NewClientID = Guid.NewGuid();
                m_log.log(String.Format("Updating Guid: {0}\n", m_NewClientID));
                // Instance is used only after OpenInstance has opened the database above.
                xEngine.Framework.ConfigDb.Instance.UpdateInfoGuid(m_NewClientID);
                m_log.log("Created new Guid for eXmr xEmrxEngine " + m_NewClientID.ToString() + "\n");
               
            }
            catch (Exception e)
            {
                // Failures are passed to errorExit with code 1.
                m_log.errorExit("Could not create new Guid for " + dbname_ + ": " + e.Message + "\n" + e.StackTrace, 1);
            }
            return 0;
        }
    }
}
