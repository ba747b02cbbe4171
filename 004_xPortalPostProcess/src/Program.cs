/*
 * Upgrades the local xPortal configuration database to the schema version named on the command
 * line and reports the outcome through the process exit code. Main opens the database, compares
 * its stored schema_version with the target, runs the matching steps, then writes the target back
 * as the new schema_version. UpdateTo50 holds the 5.0 data changes, and the 6.0 path reuses it
 * when the database is older than 5.0. Exit codes are 0 after an upgrade, 1 when nothing was done,
 * and 2 on a missing argument or any exception.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.IO;

using Logging;
using xEngine.Framework;
using xPortalDbConfig;

namespace xPortalPostProcess
{
    class Program
    {
        /// <summary>
        /// Shared logger, created first in Main so the exception handler can always use it.
        /// </summary>
        public static uLogging m_log;
        /// <summary>
        /// Target schema version from the first argument, kept as text because the branches compare
        /// it as a string.
        /// </summary>
        public static string m_dbVersion;

        /// <summary>
        /// Process exit code; set to 0 or 1 by the branch taken in Main.
        /// </summary>
        static int exitCondition;

        static void Main(string[] args)
        {
            m_log = new uLogging();
            m_dbVersion = string.Empty;

            try
            {
                // Without a target version there is nothing to do, so the process exits with 2
                // before logging starts.
                if (args.Length == 0)
                    Environment.Exit(2);

                m_dbVersion = args[0];

                // Logging
                m_log.createLog(false);

                string myDocument = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExampleVendor", "xPortal", "xPortal.db");

                m_log.log("Opening Db : " + myDocument);
                xPortalConfig m_db = xPortalConfig.OpenInstance(myDocument);

                // before updating, check for current schema version in the db
                // if already updated then return

                string cur_schemaVersion = xPortalConfig.Instance.Info.ParamString("schema_version", "1.0)");

                // Each TryParse leaves its value at 0 when the text does not parse, so an
                // unreadable stored version counts as older than any positive target.
                Decimal curDbVer = 0;
                Decimal targetDbVer = 0;
                Decimal minimumDbVer = 0;

                Decimal.TryParse("5.0", out minimumDbVer);
                Decimal.TryParse(m_dbVersion, out targetDbVer);
                Decimal.TryParse(cur_schemaVersion, out curDbVer);

                // Only the exact strings "5.0" and "6.0" are recognised; "5.00" or "6" falls
                // through to exit code 1.
                if ((m_dbVersion == "5.0") && (curDbVer < targetDbVer))
                {
                    UpdateTo50(m_db);

                    var info = new xPortalInfo
                    {
                        name = "schema_version",
                        value = m_dbVersion,
                        description = "schema version"
                    };
                    m_db.InsertOrReplaceInfoParam(info, false);

                    exitCondition = 0;
                }
                else if ((m_dbVersion == "6.0") && (curDbVer < targetDbVer))
                {
                    // A database older than 5.0 gets the 5.0 changes first, so upgrading 4.0 to
                    // 6.0 applies both steps.
                    if (curDbVer < minimumDbVer)
                        UpdateTo50(m_db);

                    // Required fields are read into memory before the drop, then written back one
                    // at a time with only tag, default and required flag.
                    var req = m_db.ReadRequiredFields();
                    m_db.DropRequiredFields();

                    foreach (var item in req)
                    {
                        Requiredfields rf = new Requiredfields
                        {
                            fdefault = item.fdefault,
                            frequired = item.frequired,
                            ftag = item.ftag
                        };
                        m_db.InsertOrUpdateRequiredFields(rf);
                    }

                    var info = new xPortalInfo
                    {
                        name = "schema_version",
                        value = m_dbVersion,
                        description = "schema version"
                    };
                    m_db.InsertOrReplaceInfoParam(info, false);
                    exitCondition = 0;
                }
                else
                {
                    // Reached when the database is already at or above the target or the target is
                    // not recognised.
                    exitCondition = 1;
                }
            }
            catch (Exception ex)
            {
                // The error is logged with code 5, but the process then exits with 2.
                m_log.errorExit("EXCEPTION: \n" + ex.Message, 5);
                Environment.Exit(2);
            }

            Environment.Exit(exitCondition);
        }

        private static void UpdateTo50(xPortalConfig m_db)
        {
            // Adds last_seq as "1" only if absent, so an existing sequence is kept.
            xParamDictionary p = m_db.ReadParams("xPortal");
            if (!p.ContainsKey("last_seq"))
                p.Add("last_seq", "1");

            xPortalClientInfo c = m_db.ReadClientInfo();

            // Both starting numbers take the client id as prefix; client "AB" gives "AB-2000001".
            p["starting_visitId"] = c.clientId + "-2000001";
            p["starting_mrn"] = c.clientId + "-2000001";

            m_db.InsertOrReplaceParams(p, "xPortal");


            // update all users to 4 chars otherwise login does not work
            var users = m_db.ReadUsers();
            foreach (var user in users)
            {
                // Codes longer than four characters are cut to their first four, so "ADMIN1"
                // becomes "ADMI"; shorter codes are left unsaved.
                if (user.user_code.Length > 4)
                {
                    user.user_code = user.user_code.Substring(0, 4);
                    m_db.UpdateUser(user);
                }
            }

            // add collections menu
            xmenu cu = new xmenu
            {
                enabled = true,
                ordinal = 1,
                menu_name = "Collections",
                menu_control_name = "CollectionUI",
                menu_parent = 0,
                menu_type = "C"
            };
            // Top-level entry (parent 0) at ordinal 1, between OrderEntryUI at 0 and InBox at 2
            // below.
            m_db.InsertOrUpdateMenu(cu);

            // re-order menu
            var menus = m_db.ReadMenus(0);
            foreach (var item in menus)
            {
                switch (item.menu_control_name)
                {
                    case "OrderEntryUI":
                        item.ordinal = 0;
                        break;
                    case "InBox":
                        item.ordinal = 2;
                        break;
                    case "Dashboard":
                        item.ordinal = 3;
                        break;
                    case "AboutBox":
                        item.enabled = false;
                        break;
                    case "LoginScreeng":
                        item.ordinal = 5;
                        break;
                    // The top-level Admin menu has no control name; its ordinal becomes 4 and its
                    // SystemSettings child is enabled and saved.
                    case null:
                        if (item.menu_name == "Admin")
                        {
                            item.ordinal = 4;

                            var amenus = m_db.ReadMenus(item.menu_id);
                            foreach (var am in amenus)
                            {
                                if (am.menu_control_name == "SystemSettings")
                                {
                                    am.enabled = true;
                                    m_db.InsertOrUpdateMenu(am);
                                }
                            }
                        }
                        break;
                }
                // Every top-level menu is saved again, including those no case matched.
                m_db.InsertOrUpdateMenu(item);
            }

            // replace all barcode39 labels to code128
            var labels = m_db.ReadLabels();
            foreach (var label in labels)
            {
                // Replace matches every occurrence of the text, including ones inside longer
                // tokens, and a label with a null script is skipped.
                if (label.script == null)
                    continue;
                label.script = label.script.Replace("BC39", "BC128");
                m_db.InsertOrUpdateLabelScript(label);
            }

            // replace all nulls with string.empty in icd tables
            var icd = m_db.ReadIcd();
            foreach (var item in icd)
            {
                // Only rows with a null description are changed and saved; the rest are not
                // written.
                if (item.icd_desc == null)
                {
                    item.icd_desc = string.Empty;
                    m_db.InsertOrUpdateIcd(item);
                }
            }
        }
    }
}
