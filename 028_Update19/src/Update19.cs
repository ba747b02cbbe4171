/*
 * Applies schema and data changes, listed one per row in a CSV file, to a MySQL database, and logs
 * each outcome to the progress box and to timestamped log files. When the form is shown it sets up
 * the log paths and loads connection settings through readxml. It then either waits for the user
 * to pick a file and press Process, or, when input is hidden, runs Process at once with the
 * constructor values and stores the result in HasErrors. Process points the shared connection
 * string at the chosen database and skips the header row. It hands each later row to a handler
 * chosen by its first column. A handler returns false on failure, which makes Process report
 * errors. Most handlers first query information_schema, so running the same CSV again skips work
 * that is already in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using peldaBex;

namespace Update19
{
    public partial class Update19 : Form
    {
        /// <summary>
        /// Path of the CSV to run; set by the constructor or by btn_Import_Click before Process
        /// reads it.
        /// </summary>
        private string _CsvFile { get; set; }
        private string _DataBaseName { get; set; }
        /// <summary>
        /// True shows the path and database inputs and waits for the user; false hides them and
        /// runs Process as soon as the form is shown.
        /// </summary>
        private bool _fShowInput { get; set; }
        public string LogFile { get; set; }
        public string ErrorFile { get; set; }
        /// <summary>
        /// Set only on the hidden-input path in Update19_Shown, from the return value of Process;
        /// true means the CSV was missing or something failed.
        /// </summary>
        public bool HasErrors { get; set; }
        /// <summary>
        /// Shared instance whose connstr Process rewrites for the length of a run and then points
        /// back at the default database.
        /// </summary>
        private readXML readxml = readXML.Instance;

        /// <summary>
        /// One foreign-key definition built from the columns of an FK row.
        /// </summary>
        class FKeys
        {
            public string constraint_name;
            public string unique_constraint_name;
            public string match_option;
            public string update_rule;
            public string delete_rule;
            public string table_name;
            public string reference_table_name;
            public string tableColumn;
            public string refcol;
        }

        /// <summary>
        /// Column positions in a CSV row. Column 0 always holds the command. Only FK rows use the
        /// later positions; every other command reads a complete SQL statement or script file name
        /// from column 1.
        /// </summary>
        class eHeader
        {
            public const int eCommand = 0;
            public const int eConstraint_name = 1;
            public const int eUnique_constraint_name = 2;
            public const int eMatch_option = 3;
            public const int eUpdate_rule = 4;
            public const int eDelete_rule = 5;
            public const int eTable_name = 6;
            public const int eReference_table_name = 7;
            public const int eTableColumn = 8;
            public const int eRefCol = 9;
        }

        List<FKeys> keyList = new List<FKeys>();
        List<string> indexList = new List<string>();
        /// <summary>
        /// Main passes empty strings with fShowInput_ true, so the user supplies the file and
        /// database through the form.
        /// </summary>
        public Update19(string csvFile_, string databaseName_, bool fShowInput_ = false)
        {
            InitializeComponent();
            _fShowInput = fShowInput_;
            _CsvFile = csvFile_;
            _DataBaseName = databaseName_;
        }

        /// <summary>
        /// The log paths are created first because rtbAdd appends to both files on every message
        /// and needs them set. A failed settings read only shows a message box, and the code still
        /// goes on.
        /// </summary>
        private void Update19_Shown(object sender, EventArgs e)
        {
            createLogFile();
            createErrorLogFile();

            if(!readxml.readDBxml("TorsaLor", "xLab", "xLab.xml"))
            {
                MessageBox.Show("Could not read xLab.xml");
            }

            progressBar1.Visible = false;
            if (_fShowInput)
            {
                tb_CSVPath.Enabled = true;
                tb_Database.Enabled = true;
                btn_cvsBrowsw.Visible = true;
                btn_Import.Visible = true;
            }
            else
            {
                btn_cvsBrowsw.Visible = false;
                btn_Import.Visible = false;
                tb_CSVPath.Enabled = false;
                tb_Database.Enabled = false;
                tb_CSVPath.Text = _CsvFile;
                tb_Database.Text = _DataBaseName;
                // Process returns true on errors, so HasErrors ends up true when the run failed.
                HasErrors = Process();
            }
        }

        /// <summary>
        /// Builds the log path under the common application data folder, creates that folder if
        /// needed, and stamps the name to the second with yyyyMMddHHmmss. Two runs in the same
        /// second therefore append to the same file.
        /// </summary>
        private void createLogFile()
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "logs");
            string logName = "FKLog-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            logFile = Path.Combine(logPath, logName);
        }

        /// <summary>
        /// Same folder and timestamp as createLogFile, with a separate name, so error lines are
        /// collected apart from the full log.
        /// </summary>
        private void createErrorLogFile()
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "logs");
            string logName = "FkErrorLog-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            errLogFile = Path.Combine(logPath, logName);
        }

        /// <summary>
        /// Both are null until Update19_Shown calls the create methods.
        /// </summary>
        string logFile, errLogFile;

        /// <summary>
        /// Writes every message to logFile. An error message is also written to errLogFile and
        /// shown in red. Passing newline false lets the next message continue on the same line of
        /// the box.
        /// </summary>
        private void rtbAdd(string text_, bool error_ = false, bool newline = true)
        {
            File.AppendAllText(logFile, text_ + Environment.NewLine);
            if(error_)
            {
                // The color is set before AppendText so the appended text takes it.
                rtb_Progress.SelectionColor = Color.Red;
                File.AppendAllText(errLogFile, text_ + Environment.NewLine);
            }
            rtb_Progress.AppendText(text_);
            if (newline)
                rtb_Progress.AppendText(Environment.NewLine);
            rtb_Progress.ScrollToCaret();
            // Process runs on the UI thread, so without this repaint the box would not update
            // until the whole run ended.
            rtb_Progress.Refresh();
        }

        private void btn_cvsBrowsw_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = @"C:\";
            ofd.Filter = "CSV Files(*.csv)|*.csv";

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                tb_CSVPath.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Copies the text boxes into the fields that Process and RunScript read. This path ignores
        /// the return value of Process, so HasErrors is not updated here.
        /// </summary>
        private void btn_Import_Click(object sender, EventArgs e)
        {
            if(String.IsNullOrEmpty(tb_CSVPath.Text))
            {
                MessageBox.Show("You must select the CSV File");
                return;
            }
            rtb_Progress.Clear();

            _CsvFile = tb_CSVPath.Text;
            _DataBaseName = tb_Database.Text;
            Process();
        }

        /// <summary>
        /// Returns true when the CSV file is missing or at least one command failed. The connection
        /// string is pointed at the chosen database for the run and pointed back at the end.
        /// </summary>
        private bool Process()
        {
            CsvFileReader reader = null;
            bool fErrors = false;
            MySQLHelper dbSQL = null;
            // Swaps the literal default database name for the chosen one. Example: with the chosen
            // name lab2, "...;database=xLab;..." becomes "...;database=lab2;...". If the
            // connection string names some other database, Replace finds nothing and leaves it as
            // it was.
            if(!readxml.connstr.Contains("database=" + _DataBaseName))
                readxml.connstr = readxml.connstr.Replace("database=xLab", "database=" + _DataBaseName);
            try
            {
                // The text box and _CsvFile hold the same path on both calling paths. The
                // connection string is restored before this early return because the restore at
                // the end of the method is skipped.
                if (!File.Exists(tb_CSVPath.Text))
                {
                    rtbAdd(tb_CSVPath.Text + " does not exist", true);
                    readxml.connstr = readxml.connstr.Replace("database=" + _DataBaseName, "database=xLab");
                    return true;
                }

                // The helper is created only after the file check, so an early return leaves dbSQL
                // null and the finally block has nothing to disconnect.
                dbSQL = new MySQLHelper();

                List<string> row;

                int rowCount = 0;
                reader = new CsvFileReader(tb_CSVPath.Text, EmptyLineBehavior.Ignore);
                progressBar1.Minimum = 0;
                // The bar counts rows against a fixed 200 rather than a share of the file.
                // Example: 50 data rows fill a quarter, and any file past 199 rows stays just
                // short of full.
                progressBar1.Maximum = 200;
                progressBar1.Value = 0;
                progressBar1.Visible = true;
                // ReadRow fills a new list for each row; empty lines are ignored by the reader.
                while (reader.ReadRow(row = new List<string>()))
                {
                    // The first row is treated as a header and never run, whatever it contains.
                    if (rowCount == 0)  // skip header
                    {
                        rowCount++;
                        continue;
                    }

                    // Commands must match exactly, upper case included. An FK row with fewer than
                    // ten columns throws on indexing, and the catch below ends the whole run.
                    switch (row[eHeader.eCommand])
                    {
                        case "FK":
                            FKeys fk = new FKeys
                            {
                                constraint_name = row[eHeader.eConstraint_name],
                                unique_constraint_name = row[eHeader.eUnique_constraint_name],
                                match_option = row[eHeader.eMatch_option],
                                update_rule = row[eHeader.eUpdate_rule],
                                delete_rule = row[eHeader.eDelete_rule],
                                table_name = row[eHeader.eTable_name],
                                reference_table_name = row[eHeader.eReference_table_name],
                                tableColumn = row[eHeader.eTableColumn],
                                refcol = row[eHeader.eRefCol],
                            };
                            if (!AddForeignKey(fk, dbSQL))
                                fErrors = true;
                            break;
                        case "ADDCOLUMN":
                            if (!AddColumn(row, dbSQL))
                                fErrors = true;
                            break;
                        case "CREATEINDEX":
                            if (!AddIndex(row, dbSQL))
                                fErrors = true;
                            break;
                        case "ADDCONSTRAINT":
                            if (!AddConstraint(row, dbSQL))
                                fErrors = true;
                            break;
                        case "RUNSCRIPT":
                            if (!RunScript(row, dbSQL))
                                fErrors = true;
                            break;
                        case "CHANGECOLUMN":
                            if (!ChangeColumn(row, dbSQL))
                                fErrors = true;
                            break;
                        case "UPDATE":
                            if (!UpdateTable(row, dbSQL))
                                fErrors = true;
                            break;
                        case "INSERT":
                            if (!Insert(row, dbSQL))
                                fErrors = true;
                            break;
                        // An unknown command is logged but does not set fErrors.
                        default:
                            rtbAdd("Unknown Command: " + row[eHeader.eCommand], false);
                            break;
                    }
                    if (progressBar1.Value < 199)
                        progressBar1.Value++;

                }
            }
            catch (Exception e_)
            {
                MessageBox.Show("Failed to import: " + e_.Message);
                fErrors = true;
            }
            finally
            {
                // Runs on the early return as well, so the reader is always released and the Done
                // button enabled.
                if (reader != null)
                    reader.Dispose();

                if (dbSQL != null)
                    dbSQL.Disconnect();

                progressBar1.Visible = false;
                btn_Done.Enabled = true;
            }

            if (fErrors)
            {
                // This summary is reported the same way whichever command types the CSV held.
                rtbAdd("There were errors updating.\nCheck " + errLogFile + " for errors.", true);

            }
            else
            {
                rtbAdd("All Foreign Keys added.");
            }

            if (!readxml.connstr.Contains("database = xLab"))
                readxml.connstr = readxml.connstr.Replace("database=" + _DataBaseName, "database=xLab");
            return fErrors;
        }

        /// <summary>
        /// Runs the SQL in column 1 as it stands, with no existence check. The second
        /// space-separated word is taken as the table name for messages only. Example: "UPDATE
        /// items SET a=1" gives items.
        /// </summary>
        private bool UpdateTable(List<string> row, MySQLHelper dbSQL)
        {
            bool success = true;
            string errMsg = String.Empty;
            // Splitting on single spaces means extra spaces create empty entries and shift the
            // word positions.
            string[] args = row[1].Split(' ');

            string tbl = args[1].Trim();

            if (dbSQL.NonQuery(row[1]))
            {
                rtbAdd(tbl + " Updated");
            }
            else
            {
                rtbAdd("Failed to Update " + tbl, true);
                success = false;
            }

            return success;

        }

        private bool Insert(List<string> row, MySQLHelper dbSQL)
        {
            bool success = true;
            string errMsg = String.Empty;
            string[] args = row[1].Split(' ');

            // Expects the "INSERT INTO tbl ..." word order, so the table name is the third word.
            string tbl = args[2].Trim();

            if (dbSQL.NonQuery(row[1]))
            {
                rtbAdd("Data Inserted into " + tbl);
            }
            else
            {
                rtbAdd("Failed to Insert into Table " + tbl, true);
                success = false;
            }

            return success;

        }

        private bool RunScript(List<string> row, MySQLHelper dbSQL)
        {
            bool success = true;
            string errMsg = String.Empty;
            string fileName = Path.Combine(Path.GetDirectoryName(_CsvFile), row[1]);
            if(!File.Exists(fileName))
            {
                rtbAdd(fileName + " does not exist",true);
                return false;
            }
            string script = File.ReadAllText(fileName);

            if (dbSQL.NonQuery(script, ref errMsg))
                rtbAdd("SQL Script " + row[1] + " run");
            else
            {
                // This failure is written without the error flag, so it reaches only the main log,
                // though false is still returned.
                rtbAdd("Script " + row[1] + " Failed\nError:" + errMsg);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Expects "ALTER TABLE tbl ADD CONSTRAINT name ..." in column 1, taking the table from
        /// word 2 and the constraint from word 5. It counts matching rows in TABLE_CONSTRAINTS for
        /// the schema typed in tb_Database and runs the statement only when the count is zero. An
        /// existing constraint counts as success.
        /// </summary>
        private bool AddConstraint(List<string> row, MySQLHelper dbSQL)
        {
            bool success = true;
            string errMsg = String.Empty;
            string[] args = row[1].Split(' ');

            string tbl = args[2].Trim();

            string constraint = args[5].Trim();

            string query = "Select Count(*) from information_schema.TABLE_CONSTRAINTS Where Constraint_name = '" + constraint + "' AND TABLE_NAME='" + tbl + "' AND table_schema = '" + tb_Database.Text + "';";

            int iRes = dbSQL.GetScalarInt(query, ref errMsg);
            // GetScalarInt reports failure through errMsg, so a non-empty message is checked
            // before the count is trusted.
            if(!String.IsNullOrEmpty(errMsg))
            {
                rtbAdd("Error in checking Constraint " + constraint + " on " + tbl + "\nError:" + errMsg, true);
                return false;
            }
            if(iRes > 0)
            {
                rtbAdd("Constraint " + constraint + " Already exists for Table " + tbl);
                return true;
            }

            query = row[1];
            if (dbSQL.NonQuery(query, ref errMsg))
                rtbAdd("Constraint " + constraint + " added to Table " + tbl);
            else
            {
                rtbAdd("Failed to add Constraint " + constraint + " to Table " + tbl + "\nError:" + errMsg);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Expects "CREATE INDEX idx ON tbl ..." and takes word 2 as the index and word 4 as the
        /// table. information_schema.statistics holds one row per indexed column, so a multi-column
        /// index gives a count above one; any count above zero means the index exists.
        /// </summary>
        private bool AddIndex(List<string> row, MySQLHelper dbSQL)
        {
            bool success = true;
            string errMsg = String.Empty;
            string[] sSplit = row[1].Split(' ');
            string idx = sSplit[2].Trim();
            string tbl = sSplit[4].Trim();

            string query = "SELECT COUNT(*) FROM information_schema.statistics WHERE table_name = '" + tbl + "' " +
                "AND index_name = '" + idx + "' AND table_schema = '" + tb_Database.Text + "'";

            int iRes = dbSQL.GetScalarInt(query, ref errMsg);
            if(!String.IsNullOrEmpty(errMsg))
            {
                rtbAdd("Error in checking Index " + idx + " on " + tbl+ "\nError:" + errMsg, true);
                return false;
            }
            else if(iRes > 0)
            {
                rtbAdd("Index " + idx +  " for table " + tbl + " already exists");
                return true;
            }

            if (dbSQL.NonQuery(row[1]))
            {
                rtbAdd(idx + " Index Created");
            }
            else
            {
                rtbAdd("Failed to create Index " + idx, true);
                success = false;
            }

            return success;

        }

        /// <summary>
        /// Expects "ALTER TABLE tbl CHANGE col ..." with the column at word 4. The statement is
        /// skipped only when that column is already in the table's PRIMARY index; otherwise it
        /// always runs.
        /// </summary>
        private bool ChangeColumn(List<string> row, MySQLHelper dbSQL)
        {
            bool success = true;
            string errMsg = String.Empty;
            string[] sSplit = row[1].Split(' ');
            string tbl = sSplit[2].Trim();
            string column = sSplit[4].Trim();

            string query = "SELECT COUNT(*) FROM information_schema.statistics WHERE table_schema = '" + tb_Database.Text + "' " +
                "AND table_name = '" + tbl + "' AND index_name = 'PRIMARY' AND COLUMN_NAME = '" + column + "'";

            int iRes = dbSQL.GetScalarInt(query, ref errMsg);
            if(!String.IsNullOrEmpty(errMsg))
            {
                rtbAdd("Error in changing Column " + column + " on " + tbl + "\nError:" + errMsg, true);
                return false;
            }
            else if (iRes > 0)
            {
                rtbAdd("Column Exists " + column + " in table " + tbl);
                return true;
            }

            if (dbSQL.NonQuery(row[1]))
            {
                rtbAdd(column + " changed");
            }
            else
            {
                rtbAdd("Failed to change " + column + " on Table " + tbl, true);
                success = false;
            }

            return success;

        }

        /// <summary>
        /// Expects "ALTER TABLE tbl ADD col ..." so that word 4 is the column name; with "ADD
        /// COLUMN col" word 4 would be "COLUMN". The column lookup is scoped to the table and to
        /// the schema in tb_Database.
        /// </summary>
        private bool AddColumn(List<string> row, MySQLHelper dbSql)
        {
            bool success = true;
            string errMsg = String.Empty;
            string[] sSplit = row[1].Split(' ');
            string tbl = sSplit[2].Trim();
            string column = sSplit[4].Trim();

            string query = "Select Count(*) from information_schema.COLUMNS where COLUMN_NAME='" + column + "' AND "
                + "TABLE_NAME = '" + tbl + "' AND table_schema = '" + tb_Database.Text + "';";

            int iRes = dbSql.GetScalarInt(query, ref errMsg);
            if(!String.IsNullOrEmpty(errMsg))
            {
                rtbAdd("Error in checking Column " + column + " on " + tbl + "\nError:" + errMsg, true);
                return false;
            }
            else if (iRes > 0)
            {
                rtbAdd("Column " + column + " for tabls " + tbl + " already exists");
                return true;
            }

            if (dbSql.NonQuery(row[1]))
                rtbAdd("Column " + column + " Created For Table " + tbl);
            else
            {
                rtbAdd("Failed to create Column " + column + " Created For Table " + tbl, true);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Works in up to three steps: skip if the constraint name already exists, remove orphaned
        /// child rows, then add the key. The first check matches the constraint name anywhere in
        /// the schema, not only on this table.
        /// </summary>
        private bool AddForeignKey(FKeys itm, MySQLHelper dbSQL)
        {
            string errMsg = String.Empty;
            // check to see if foreign key all ready exists
            string query = "Select Count(*) From information_schema.referential_constraints Where constraint_schema = '"
                        + tb_Database.Text + "' And constraint_name = '" + itm.constraint_name + "'";

            int iRes = dbSQL.GetScalarInt(query, ref errMsg);
            if(!String.IsNullOrEmpty(errMsg))
            {
                rtbAdd("Error in checking FK Constraints " + itm.constraint_name + "\nError:" + errMsg, true);
                return false;
            }
            if (iRes > 0)
            {
                rtbAdd("Foreign Key " + itm.constraint_name + " exists");
                return true;
            }

            // Counts child rows whose value has no match in the referenced table. Rows where the
            // child column is NULL need no match and are not counted.
            query = "Select Count(*) From `" + itm.table_name + "` p0 Left Join `" + itm.reference_table_name + "` p1 ON " +
                "p0.`" + itm.tableColumn + "` = p1.`" + itm.refcol + "` Where p1.`" + itm.refcol + "` IS NULL And p0.`" + itm.tableColumn + "` IS NOT NULL";

            // Errors from the orphan count stop this key before the table is touched.
            iRes = dbSQL.GetScalarInt(query, ref errMsg);
            if(!String.IsNullOrEmpty(errMsg))
            {
                rtbAdd("Error in analyzing references " + itm.constraint_name + "\nError:" + errMsg, true);
                return false;
            }
            if (iRes > 0)
            {
                // Rebuilds the table with only the rows that have a match or a NULL key, because the
                // foreign key cannot be added while orphans exist. Example: 10 rows with 3 orphans
                // leaves 7.
                // CREATE TABLE LIKE copies columns and indexes but not foreign keys, so keys
                // already on the table are lost. The table named tmp is replaced on every call.
                query = "DROP TABLE IF EXISTS tmp;CREATE TABLE tmp LIKE `" + itm.table_name + "`;" +
                        "INSERT tmp(Select p0.* From `" + itm.table_name + "` p0 Left Join `" + itm.reference_table_name +
                        "` p1 ON p1.`" + itm.refcol + "` = p0.`" + itm.tableColumn + "` Where p1.`" + itm.refcol + "` IS NOT NULL Or p0.`" + itm.tableColumn + "` IS NULL);" +
                        "Drop Table `" + itm.table_name + "`; Rename Table tmp To `" + itm.table_name + "`;";

                // The rebuild batch is sent as one call. This failure is logged without the error
                // flag, so it reaches only the main log, but false still sets fErrors in Process.
                if(!dbSQL.NonQuery(query, ref errMsg))
                {
                    rtbAdd("MySQL Error on query: " + query + "\nError:" + errMsg);
                    return false;
                }
            }
            // The update and delete rules come from the CSV.
            query = "ALTER TABLE `" + itm.table_name + "` ADD CONSTRAINT `" + itm.constraint_name + "` FOREIGN KEY(`"
                + itm.tableColumn + "`) REFERENCES `" + itm.reference_table_name + "` (`" + itm.refcol + "`)"
                + " ON UPDATE " + itm.update_rule + " ON DELETE " + itm.delete_rule;

            // Running this after the orphan cleanup lets the engine's own check of existing rows
            // pass.
            if(!dbSQL.NonQuery(query, ref errMsg))
            {
                rtbAdd("Error creating Foreign Key " + itm.constraint_name + "\nError:" + errMsg, true);
                return false;
            }

            rtbAdd(itm.constraint_name + " Added");
            return true;
        }

        /// <summary>
        /// The button is enabled in the finally block of Process once a run ends.
        /// </summary>
        private void btn_Done_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
