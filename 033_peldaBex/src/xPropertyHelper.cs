/*
 * Reads the version resource and last write time of each .dll and .exe directly inside one folder
 * into xFileProperties records. getProperties scans the folder and calls processFile for each
 * match. processFile also widens two instance fields to the longest file name and file version
 * seen. getProperties then pads both fields to those widths so they line up as columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace peldaBex
{
    public class xPropertyHelper
    {
        #region Variables
        /// <summary>
        /// These only grow and are never reset, so a later call on the same instance pads to the
        /// longest value from earlier calls too.
        /// </summary>
        private int m_maxFileNameLen = 0;
        private int m_maxFileVersionLen = 0;
        #endregion  Variables

        #region Methods
        public List<xFileProperties> getProperties(string path_)
        {
            List<xFileProperties> ret = new List<xFileProperties>();

            try
            {
                // Subfolders are not searched, and sorting full paths sorts by file name because
                // all paths share one folder.
                var files = Directory.GetFiles(path_).OrderBy(file => file);

                foreach (string file in files)
                {
                    // Upper-casing makes the match ignore case, so B.Exe is taken, and a file with
                    // no extension gives an empty string and is skipped.
                    string extension = Path.GetExtension(Path.GetFileName(file));

                    //
                    //  EXE or DLL
                    //
                    if (string.Compare(extension.ToUpper(), ".DLL") == 0 || string.Compare(extension.ToUpper(), ".EXE") == 0)
                    {
                        ret.Add(processFile(file));
                    }
                }

                // This runs after every file is read, because only then are the widths final;
                // names a.dll (5) and core.exe (8) both come out 8 wide.
                foreach (xFileProperties xp in ret)
                {
                    //
                    //  File Name
                    //      pad all fileNames to the max fileName length
                    //
                    if (!string.IsNullOrEmpty(xp.filename))
                    {
                        xp.filename = xp.filename.PadRight(m_maxFileNameLen, ' ');
                    }
                    else
                    {
                        // A missing name becomes spaces of column width, or a single space while
                        // the width is zero.
                        xp.filename = " ".PadRight(m_maxFileNameLen, ' ');
                    }

                    //
                    //  File Version
                    //      pad all fileVersions to the max fileVersion length
                    //
                    if (!string.IsNullOrEmpty(xp.fileVersion))
                    {
                        xp.fileVersion = xp.fileVersion.PadRight(m_maxFileVersionLen, ' ');
                    }
                    else
                    {
                        xp.fileVersion = " ".PadRight(m_maxFileVersionLen, ' ');
                    }
                }
            }
            catch (Exception ex)
            {
                // The user sees the failure, and whatever was collected is returned, possibly
                // unpadded.
                MessageBox.Show(ex.Message);
            }

            return ret;
        }
        #endregion  Methods

        #region Utility Functions
        private xFileProperties processFile(string file)
        {
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(file);
            xFileProperties xp = new xFileProperties();

            xp.copyright = fvi.LegalCopyright;
            xp.fileDesc = fvi.FileDescription;
            xp.filename = Path.GetFileName(fvi.FileName);
            if (!string.IsNullOrEmpty(xp.filename))
            {
                if (xp.filename.Length > m_maxFileNameLen)
                {
                    m_maxFileNameLen = xp.filename.Length;
                }
            }

            xp.fileVersion = fvi.FileVersion;
            if (!string.IsNullOrEmpty(xp.fileVersion))
            {
                if (xp.fileVersion.Length > m_maxFileVersionLen)
                {
                    m_maxFileVersionLen = xp.fileVersion.Length;
                }
            }

            xp.productName = fvi.ProductName;
            xp.productVersion = fvi.ProductVersion;

            FileInfo fi = new FileInfo(file);
            // The slash and colon here are culture separators, so the current culture decides
            // them.
            xp.dateModified = fi.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss");
            
            return xp;
        }
        #endregion  Utility Functions
    }
}
