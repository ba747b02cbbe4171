// Stand-in for a printer and its spooler (the Windows print spooler, not on this machine). A job
// sent to a printer is written as one file into <PRINTER_SPOOL>/<printer name>/, where
// PRINTER_SPOOL is an environment variable naming the spool folder. With the variable unset
// there is no printer: nothing is written and the caller is told the job failed.
using System;
using System.IO;
using System.Threading;

namespace Printer
{
    public static class Spooler
    {
        public const string SpoolVariable = "PRINTER_SPOOL";

        private static int s_jobNo;

        /// <summary>
        /// Writes one print job; returns the path of the spooled file, or null when no spool folder
        /// is set or the job could not be written.
        /// </summary>
        public static string Write(string printerName_, string documentName_, byte[] data_)
        {
            string spool = Environment.GetEnvironmentVariable(SpoolVariable);
            if (string.IsNullOrEmpty(spool) || data_ == null)
                return null;
            try
            {
                string folder = Path.Combine(spool, SafeName(string.IsNullOrEmpty(printerName_) ? "default" : printerName_));
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, string.Format("{0:yyyyMMddHHmmssfff}_{1}_{2}.prn",
                    DateTime.Now, Interlocked.Increment(ref s_jobNo), SafeName(string.IsNullOrEmpty(documentName_) ? "job" : documentName_)));
                File.WriteAllBytes(file, data_);
                return file;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string SafeName(string name_)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name_ = name_.Replace(c, '_');
            return name_.Replace('\\', '_');
        }
    }
}
