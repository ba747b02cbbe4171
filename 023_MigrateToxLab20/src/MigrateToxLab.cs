/*
 * Holds the shared state and data types for a version-migration form. These are a static list of
 * reference-range records, a base download URL, and string constants naming XML nodes and SQL
 * update scripts. It also defines plain property holders for MySQL connection settings and for
 * download and extract paths.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using peldaBex;
namespace MigrateToxLab20
{

    public partial class MigrateTo20 : Form
    {
       
        #region Variables
        

        /// <summary>
        /// Static, so every instance of the form shares one list, which starts empty rather than
        /// null.
        /// </summary>
        private static List<UpdateRR> m_UpdateRrList = new List<UpdateRR>();
        public static string oUrl = "http://www.downloads.example/downloads/";

        #endregion

        #region Custom Classes


        class XmlNames
        {
            public const string QueryServer = "QueryServer";
            public const string QueryClient = "QueryClient";
            public const string DataServer = "DataServer";
            public const string Xlab = "xLab";
        }

        class UpdateScripts
        {
            /// <summary>
            /// The script names form a version chain, each starting where the previous one ends:
            /// 7.5 to 19.9, 19.10, 19.11, then 20.0.
            /// </summary>
            public const string To19 = "7.5to19.9.sql"; //Update script
            public const string To10 = "19.9To19.10.sql"; //Update script
            public const string To11 = "19.10To19.11.sql"; //Update script
            public const string To20 = "19.11To20.0.sql"; //Update script
            public const string To11With10 = "19.11With19.10Attributes.sql";
        }

        class UpdateRR : ReferenceRangesDto
        {
            /// <summary>
            /// Nullable, so a record can carry no rs_id value.
            /// </summary>
            public int? rs_id { get; set; }
        }


        public class dbMySQLInfo
        {
            public string url { get; set; }
            public string user { get; set; }
            public string database { get; set; }
            public string port { get; set; }
            public string password { get; set; }
            public string connection { get; set; }
            public string exePath { get; set; }
        }

        public class xUpdateDownload
        {
            /// <summary>
            /// Starts as an empty string rather than null.
            /// </summary>
            public string ftpPath { get; set; } = String.Empty;
            public string dstPath { get; set; } = String.Empty;
            public string UnzipPath { get; set; } = String.Empty;
        }

        public class xUpdateExtract
        {
            public string srcPath { get; set; }
            public string fileName { get; set; }
            public string dstPath { get; set; }

            /// <summary>
            /// The constructor gives the same empty-string start as xUpdateDownload, using
            /// assignments instead of property initializers.
            /// </summary>
            public xUpdateExtract()
            {
                srcPath = string.Empty;
                fileName = string.Empty;
                dstPath = string.Empty;
            }
        }

#endregion
    }
}
