/*
 * Copies four files (two report files, a logo and a signature image) from the folder given as the
 * first argument into the reports table, one row per ReportDataType value. Main first sets the log
 * path and loads the database settings, then calls the four save methods in turn. Each save method
 * reads its file with ReadFile, opens its own MySQLHelper, counts the rows for its type, and then
 * inserts or updates the row before disconnecting. The process exits with code 1 if any save
 * returned a message; a missing file is only logged.
 */
using System;
using System.IO;
using System.Security.AccessControl;

using peldaBex;

namespace InstReports {
    class Program {
        /// <summary>
        /// Shared log path used by every log call; Main sets it before the first call to log,
        /// because log builds its directory from this value.
        /// </summary>
        private static String LogFile;
        //
        //  Expects a single parameter: folder path to the reports/images for SampleReport, CumReport, Logo, Signature.
        static void Main(String[] args) {
            int rc = 0;

            String CommonDataFolder = Environment.GetFolderPath(
                                    Environment.SpecialFolder.CommonApplicationData);
            // The log lives under the machine-wide application data folder, in
            // TorsaLor\InstallLog\InstallLog.txt.
            LogFile = String.Format("{0}\\TorsaLor\\InstallLog\\InstallLog.txt", CommonDataFolder);

            // Without an argument this throws IndexOutOfRangeException before anything is logged.
            String rootPath = args[0];
            log("Path to Report files = " + rootPath, LogFile);
            // MySQLHelper connects with the settings of xLab.xml, as in 028 and 029.
            readXML.Instance.readDBxml("TorsaLor", "xLab", "xLab.xml");

            // Each call overwrites errmsg, so only rc records whether any step failed; the
            // messages themselves are already written to the log by the save methods.
            String errmsg = String.Empty;
            if ((errmsg = saveSampleReport(rootPath + "\\samplereport.rpt")) != String.Empty) {
                rc = 1;
            }
            if ((errmsg = saveCumReport(rootPath + "\\cumreport.rpt")) != String.Empty) {
                rc = 1;
            }
            if ((errmsg = saveLogo(rootPath + "\\logo.jpg")) != String.Empty) {
                rc = 1;
            }
            if ((errmsg = saveSignature(rootPath + "\\signature.jpg")) != String.Empty) {
                rc = 1;
            }

			// Exit code 0 means every item was written or skipped as missing; 1 means at least one
			// database step reported an error.
			Environment.Exit(rc);
		}

        /// <summary>
        /// Stores samplereport.rpt as the SampleReport row and returns an empty string unless a
        /// database error occurs, in which case it returns that error's message.
        /// </summary>
        private static String saveSampleReport(String reportpath) {
            String errmsg = String.Empty;
            byte[] bits = ReadFile(reportpath);

            // A missing file and a zero-length file both come back as an empty array, so both are
            // logged and skipped without being counted as a failure.
            if (bits.Length == 0) {
                log("Failed to find: " + reportpath,LogFile);
                return errmsg;
            }

            MySQLHelper dbSQL = null;
            String query = String.Empty;
            try {
                dbSQL = new MySQLHelper();
                // The row count selects the write: 0 inserts a new row, 1 replaces the existing
                // one.
                query = "Select Count(*) From reports Where itemType = @Itype";
                // The same command object runs both queries, so the parameters are cleared before
                // each query and only that query's values are bound.
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.SampleReport);
                // A result of -1, or any count above 1, matches no writing case, so nothing is
                // stored for this type.
                switch (dbSQL.getScalarInt(query)) {
                case 0:
                    query = "Insert Into reports Set itemType = @Itype, item=@Data ";
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.SampleReport);
                    dbSQL.command.Parameters.AddWithValue("@Data", bits);
                    dbSQL.InsertQuery(query);
                    break;
                case 1:
                    // The Where clause and the Set both use @Itype, so the type value stays the
                    // same and only the item column changes.
                    query = "Update reports Set ItemType = @Itype, item=@Data Where itemType = @Itype ";
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.SampleReport);
                    dbSQL.command.Parameters.AddWithValue("@Data", bits);
                    dbSQL.NonQuery(query);
                    break;
                case -1:
                    break;
                }
                // The helper logs a failed query and sets dbError instead of throwing.
                if (dbSQL.dbError) {
                    throw new Exception(dbSQL.dbstrError ?? "Database query failed");
                }
            } catch (Exception ex) {
                // Database errors are logged and returned as the message; the remaining items are
                // still attempted.
                log("Exception writing samplereport: "+ex.Message, LogFile);
                errmsg = ex.Message;
            } finally {
                // Runs after success or failure; the null check covers a MySQLHelper constructor
                // that throws before dbSQL is assigned.
                dbSQL?.Disconnect();
            }

            return errmsg;
        }

        /// <summary>
        /// Same flow as saveSampleReport, storing cumreport.rpt under ReportDataType.CumReport.
        /// </summary>
        private static String saveCumReport(String reportpath) {
            String errmsg = String.Empty;
            byte[] bits = ReadFile(reportpath);

            if (bits.Length == 0) {
                log("Failed to find: " + reportpath, LogFile);
                return errmsg;
            }

            MySQLHelper dbSQL = null;
            String query = String.Empty;
            try {
                dbSQL = new MySQLHelper();
                query = "Select Count(*) From reports Where itemType = @Itype";
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.CumReport);
                switch (dbSQL.getScalarInt(query)) {
                case 0:
                    query = "Insert Into reports Set itemType = @Itype, item=@Data ";
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.CumReport);
                    dbSQL.command.Parameters.AddWithValue("@Data", bits);
                    dbSQL.InsertQuery(query);
                    break;
                case 1:
                    query = "Update reports Set ItemType = @Itype, item=@Data Where itemType = @Itype ";
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.CumReport);
                    dbSQL.command.Parameters.AddWithValue("@Data", bits);
                    dbSQL.NonQuery(query);
                    break;
                case -1:
                    break;
                }
                if (dbSQL.dbError) {
                    throw new Exception(dbSQL.dbstrError ?? "Database query failed");
                }
            } catch (Exception ex) {
                log("Exception writing cumreport: " + ex.Message, LogFile);
                errmsg = ex.Message;
            } finally {
                dbSQL?.Disconnect();
            }

            return errmsg;
        }

        /// <summary>
        /// Same flow as saveSampleReport, storing logo.jpg under ReportDataType.Logo.
        /// </summary>
        private static String saveLogo(String logopath) {
            String errmsg = String.Empty;
            byte[] bits = ReadFile(logopath);

            if (bits.Length == 0) {
                log("Failed to find: " + logopath,LogFile);
                return errmsg;
            }

            MySQLHelper dbSQL = null;
            String query = String.Empty;
            try {
                dbSQL = new MySQLHelper();
                query = "Select Count(*) From reports Where itemType = @Itype";
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Logo);
                switch (dbSQL.getScalarInt(query)) {
                case 0:
                    query = "Insert Into reports Set itemType = @Itype, item=@Data ";
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Logo);
                    dbSQL.command.Parameters.AddWithValue("@Data", bits);
                    dbSQL.InsertQuery(query);
                    break;
                case 1:
                    query = "Update reports Set ItemType = @Itype, item=@Data Where itemType = @Itype ";
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Logo);
                    dbSQL.command.Parameters.AddWithValue("@Data", bits);
                    dbSQL.NonQuery(query);
                    break;
                case -1:
                    break;
                }
                if (dbSQL.dbError) {
                    throw new Exception(dbSQL.dbstrError ?? "Database query failed");
                }
            } catch (Exception ex) {
                log("Exception writing Logo: " + ex.Message, LogFile);
                errmsg = ex.Message;
            } finally {
                dbSQL?.Disconnect();
            }

            return errmsg;
        }

        /// <summary>
        /// Same flow as saveSampleReport, storing signature.jpg under ReportDataType.Signature.
        /// </summary>
        private static String saveSignature(String signaturepath) {
            String errmsg = String.Empty;
            byte[] bits = ReadFile(signaturepath);

            if (bits.Length == 0) {
                log("Failed to find: " + signaturepath,LogFile);
                return errmsg;
            }

            MySQLHelper dbSQL = null;
            String query = String.Empty;
            try {
                dbSQL = new MySQLHelper();
                query = "Select Count(*) From reports Where itemType = @Itype";
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Signature);
                switch (dbSQL.getScalarInt(query)) {
                case 0:
                    query = "Insert Into reports Set itemType = @Itype, item=@Data ";
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Signature);
                    dbSQL.command.Parameters.AddWithValue("@Data", bits);
                    dbSQL.InsertQuery(query);
                    break;
                case 1:
                    query = "Update reports Set ItemType = @Itype, item=@Data Where itemType = @Itype ";
                    clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Itype", ReportDataType.Signature);
                    dbSQL.command.Parameters.AddWithValue("@Data", bits);
                    dbSQL.NonQuery(query);
                    break;
                case -1:
                    break;
                }
                if (dbSQL.dbError) {
                    throw new Exception(dbSQL.dbstrError ?? "Database query failed");
                }
            } catch (Exception ex) {
                log("Exception writing signature: " + ex.Message, LogFile);
                errmsg = ex.Message;
            } finally {
                dbSQL?.Disconnect();
            }

            return errmsg;
        }

        /// <summary>
        /// Empties the command's parameter collection from the front.
        /// </summary>
        private static void clearParameters(MySQLHelper dbSQL) {
            // Count is read once because it shrinks with every removal; with 2 parameters the loop
            // calls RemoveAt(0) twice and leaves none.
            int max = dbSQL.command.Parameters.Count;
            for(int i = 0;i<max;i++) {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }

        /// <summary>
        /// Returns the whole file as bytes, or an empty array when the path does not exist, which
        /// the save methods treat as "not found".
        /// </summary>
        public static byte[] ReadFile(String filePath) {
            if (!File.Exists(filePath)) {
                return new byte[0];
            }
            byte[] buffer;
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            try {
                // The cast to int limits the buffer to files smaller than 2 GB.
                int length = (int)fileStream.Length;  // get file length
                buffer = new byte[length];            // create buffer
                int count;                            // actual number of bytes read
                int sum = 0;                          // total number of bytes read

                // read until Read method returns 0 (end of the stream has been reached)
                while ((count = fileStream.Read(buffer, sum, length - sum)) > 0) {
                    sum += count;  // sum is a buffer offset for next reading
                }
            } finally {
                // Closing in finally releases the file handle even when a read throws.
                fileStream.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Appends one timestamped line to the log file, creating the log folder first if it is
        /// missing.
        /// </summary>
        private static void log(String s, String filename) {
            // The hh pattern is a 12-hour clock with no AM/PM marker, and semicolons separate the
            // time parts.
            String dttime = DateTime.Now.ToString("yyyy-MM-dd hh;mm;ss;fff");

            // Create (open) the file
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            // Passing true opens the file in append mode, and the file is reopened and closed for
            // every line, so earlier lines from this or previous runs are kept.
            using (StreamWriter sw = new StreamWriter(filename, true)) {
                // To write a line in a file
                sw.WriteLine(dttime + ": " + s);
            }
        }

    }

    public enum ReportDataType { 
        None, Logo, Signature, SampleReport, CumReport
    }
}
