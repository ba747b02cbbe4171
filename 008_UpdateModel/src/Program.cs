/*
 * Command-line tool that takes one model name, checks it against two accepted values, and writes
 * it to a configuration database under the machine's common application-data folder. Main turns
 * the outcome into the process exit code: 1 for a wrong argument count, 2 for an unknown model, 3
 * when the database update throws, and 0 on success. Other exceptions go to the logger's errorExit
 * with code 5.
 */
using System;
using System.IO;

namespace UpdateModel
{
    class Program
    {
        private static int ret = 0;
        private static Logging.uLogging m_log;
        class eModels
        {
            public const string eEmr = "xEmr";
            public const string eEmrPlus = "xEmrPlus";
        }
        static void Main(string[] args)
        {
            m_log = new Logging.uLogging();
            try
            {
                // The log is created first because every later path, including argument errors,
                // writes to it.
                m_log.createLog(false);
                if (args.Length!=1)
                {
                    m_log.log("Incorrect number of Arguments");
                    System.Environment.Exit(1);
                }
                string model = args[0];
                if (model == eModels.eEmr || model == eModels.eEmrPlus)
                {
                    ret = updateModel(args[0]);
                }
                else
                {
                    m_log.log(args[0] + " is not a valid model");
                    ret = 2;
                }
            }
            catch (Exception exc)
            {
                m_log.errorExit(string.Format("EXCEPTION: \n{0}", exc.Message), 5);
            }
            System.Environment.Exit(ret);
        }
        private static int updateModel(string model_)
        {
            try
            {
                string dbPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "xEmr", "xEmr.db");
                // OpenInstance runs before Instance is read, so the update goes through the
                // database opened at dbPath.
                xEngine.Framework.xEmrConfigDb.OpenInstance(dbPath);
                xEngine.Framework.xEmrConfigDb.Instance.updatexEmrModel(model_);
                m_log.log("Updated Model to: " + model_);
            }
            catch (Exception exc)
            {
                m_log.log("Could not update Model: " + exc.Message);
                return 3;
            }
            return 0;
        }
    }
}
