/*
 * Dumps a MySQL database into a zip from a dialog that closes itself when the dump ends. When the
 * form is first shown, the Shown handler runs Backup on a worker thread and awaits it. Backup
 * writes a single UTF-8 entry (no byte-order mark) to the zip. For each base table listed by
 * Tables, that entry gets a DROP, the server's own CREATE statement and one INSERT per row, with
 * every value formatted by SqlValue. While this runs, the label is updated through BeginInvoke,
 * and the two result properties are set before Close so the caller can read them once the dialog
 * is gone.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace xdbBackup
{
    /// <summary>
    /// The backup dialog: dumps the database of the connection (each table's CREATE TABLE and its
    /// rows as INSERTs) into a zip named database-yyyyMMddHHmmss.zip in the folder, and closes.
    /// exitCondition is null when the backup succeeded, else the error; TargetFile is the zip.
    /// </summary>
    public class dbBackup : Form
    {
        private readonly string m_connection;
        private readonly string m_folder;
        private readonly Label m_label;

        /// <summary>
        /// The initial text keeps this non-null, so null means only that Backup returned without
        /// throwing.
        /// </summary>
        public string exitCondition { get; private set; } = "Backup not run";
        public string TargetFile { get; private set; }

        /// <summary>
        /// The two flags are taken as the callers pass them (false, false); the dump has no options.
        /// </summary>
        public dbBackup(string connection_, string folder_, bool flag1_, bool flag2_)
        {
            m_connection = connection_;
            m_folder = folder_;
            Text = "Database Backup";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 80);
            MaximizeBox = false;
            MinimizeBox = false;
            m_label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Backing up the database..." };
            Controls.Add(m_label);
            Shown += async (s, e) =>
            {
                try
                {
                    // Task.Run keeps the database work off the UI thread. The await resumes on the
                    // UI thread, so the properties and Close are set there.
                    TargetFile = await Task.Run(() => Backup());
                    exitCondition = null;
                }
                catch (Exception ex)
                {
                    exitCondition = ex.Message;
                }
                // Reached on both success and failure, so the dialog always closes once the work
                // ends.
                Close();
            };
        }

        private string Backup()
        {
            using (MySqlConnection conn = new MySqlConnection(m_connection))
            {
                conn.Open();
                string database = conn.Database;
                Directory.CreateDirectory(m_folder);
                string zip = Path.Combine(m_folder, database + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
                // The writer is disposed before the archive, so its bytes are flushed into the
                // entry before the archive finishes the zip.
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                using (StreamWriter sw = new StreamWriter(archive.CreateEntry(database + ".sql").Open(), new UTF8Encoding(false)))
                {
                    // With checks off, a restore can drop, create and fill the tables in any
                    // order, whatever references link them. They are turned back on at the end.
                    sw.WriteLine("SET FOREIGN_KEY_CHECKS=0;");
                    foreach (string table in Tables(conn))
                    {
                        // This runs on the worker thread, so the label change is posted to the UI
                        // thread without waiting for it.
                        BeginInvoke(new Action(() => m_label.Text = "Backing up " + table));
                        using (MySqlCommand cmd = new MySqlCommand("SHOW CREATE TABLE `" + table + "`", conn))
                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // SHOW CREATE TABLE gives one row: column 0 is the name and column 1
                            // is the CREATE statement.
                            rdr.Read();
                            sw.WriteLine("DROP TABLE IF EXISTS `" + table + "`;");
                            sw.WriteLine(rdr.GetString(1) + ";");
                        }
                        // The using blocks close the previous reader before this command runs,
                        // since a MySQL connection allows one open reader at a time.
                        using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM `" + table + "`", conn))
                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                string[] values = new string[rdr.FieldCount];
                                for (int i = 0; i < rdr.FieldCount; i++)
                                    values[i] = SqlValue(rdr.GetValue(i));
                                // A row (1, NULL, 'a') of table t becomes INSERT INTO `t` VALUES
                                // ('1',NULL,'a'); numbers are quoted too.
                                sw.WriteLine("INSERT INTO `" + table + "` VALUES (" + string.Join(",", values) + ");");
                            }
                        }
                    }
                    sw.WriteLine("SET FOREIGN_KEY_CHECKS=1;");
                }
                return zip;
            }
        }

        private static string[] Tables(MySqlConnection conn_)
        {
            var tables = new System.Collections.Generic.List<string>();
            // The filter on Table_type leaves views out, so only real tables are dumped.
            using (MySqlCommand cmd = new MySqlCommand("SHOW FULL TABLES WHERE Table_type = 'BASE TABLE'", conn_))
            using (MySqlDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                    tables.Add(rdr.GetString(0));
            }
            return tables.ToArray();
        }

        private static string SqlValue(object value_)
        {
            if (value_ == null || value_ is DBNull)
                return "NULL";
            // Bytes become a hex literal, e.g. {0x0A, 0xFF} gives 0x0AFF. An empty array becomes
            // '' rather than a bare 0x.
            if (value_ is byte[] bytes)
                return bytes.Length == 0 ? "''" : "0x" + BitConverter.ToString(bytes).Replace("-", "");
            if (value_ is bool b)
                return b ? "1" : "0";
            // Invariant culture with six fraction digits keeps microseconds and fixed separators,
            // whatever the machine's locale.
            if (value_ is DateTime dt)
                return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'";
            // Numbers are formatted invariantly, so 1.5 is written '1.5' under any locale. Enums
            // go to the last branch, which writes their name.
            if (value_ is IFormattable f && !(value_ is Enum))
                return "'" + f.ToString(null, CultureInfo.InvariantCulture) + "'";
            // All other values are escaped, then quoted.
            return "'" + MySqlHelper.EscapeString(value_.ToString()) + "'";
        }
    }
}
