using System;
using System.IO;
using System.Linq;
using AsyncTypes;

namespace DirectoryClone
{
    public class DirectoryClone
    {
        private int m_totalCount;
        private int m_filesProcessed;

        /// <summary>
        /// Clone a complete directory tree to another location.
        /// All sub-directories within the root are recursively scanned and re-created under 
        /// the directories specified.
        /// All files are copied to the corresponding folders at the destination.
        /// All file names are copied to the new directory structure. 
        /// </summary>
        /// <param name="root">Root folder such as  C:\root</param>
        /// <param name="dest">Target directory such as C:\dest. This folder will be created if it's not exist.</param>
        /// <param name="progress_">Delegate function to pass back the progress</param>
        /// <returns>true if successful , false otherwise </returns>
        public bool CloneDir(string root, string dest, Action<AsyncTypes.State, string, long, long> progress_)
        {
            // Both counters are reset once per clone; the subfolders are walked by CloneTree.
            m_filesProcessed = 0;
            m_totalCount = 0;

            // Setup failures, such as a missing root or a destination that cannot be created, are
            // reported through the callback and end the call with false before any copying starts.
            try
            {
                // The total is computed once here, before anything is copied, so every later
                // progress call reports against the same figure.
                m_totalCount = TotalFileCount(root);

                if (progress_ != null)
                    progress_(AsyncTypes.State.Progress, string.Format("Total Files to copy {0}", m_totalCount), m_totalCount, 0);

                if (Directory.Exists(dest) == false)
                    Directory.CreateDirectory(dest);
            }
            catch (Exception exp)
            {
                if (progress_ != null)
                    progress_(AsyncTypes.State.Error, exp.Message, 0, 0);

                return false;
            }

            if (!CloneTree(root, dest, progress_))
                return false;

            if (progress_ != null)
                progress_(AsyncTypes.State.Completed, 
                                "Completed", 
                                m_totalCount, 
                                m_filesProcessed);

            return true;
        }

        /// <summary>
        /// Copies the subfolders, then the files, of one folder of the tree.
        /// </summary>
        private bool CloneTree(string root, string dest, Action<AsyncTypes.State, string, long, long> progress_)
        {
            #region Process Directories

            try
            {
                var directories = Directory.GetDirectories(root);

                // Subfolders are handled before the files of this folder, so a nested failure
                // stops the copy before this level's files are written.
                foreach (var directory in directories)
                {
                    var directoryName = Path.GetFileName(directory);
                    var destinationDir = Path.Combine(dest, directoryName);

                    if (Directory.Exists(destinationDir) == false)
                        Directory.CreateDirectory(destinationDir);
                    //Recursively process the sub-directories
                    if (!CloneTree(directory, destinationDir, progress_))
                        return false;
                }
            #endregion

            #region Process Files
                var files = Directory.GetFiles(root);

                foreach (var file in files)
                {
                    // The true flag overwrites a file that already exists at the destination
                    // instead of throwing.
                    File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
                    if (progress_ != null)
                        progress_(AsyncTypes.State.Information, 
                                      string.Concat(file, " copied"), 
                                      m_totalCount, 
                                   ++this.m_filesProcessed);
                }
            }
            #endregion
            catch (Exception exp)
            {
                // On error the total is sent in both numeric arguments.
                if (progress_ != null)
                    progress_(AsyncTypes.State.Error, 
                                    exp.Message, 
                                    m_totalCount, 
                                    m_totalCount);

                return false;
            }

            return true;
        }

        #region Utilities

        /// <summary>
        /// Counts all the files under the given root directory and its sub-directories.
        /// </summary>
        /// <param name="path">Root directory to start with</param>
        /// <returns>File count for the given root directory.</returns>
        private int TotalFileCount(string path)
        {
            int count = 0;

            count += GetFileCount(path);

            return count;
        }


        /// <summary>
        /// Get the number of files under given directory, 
        /// including all of its sub directories.
        /// </summary>
        /// <param name="directory">Directory to inspect</param>
        /// <returns>Number of files under given directory</returns>
        private int GetFileCount(string directory)
        {
            // A null directory is replaced with an empty string before enumeration, and any
            // exception from enumeration reaches the caller.
            var files = from file in Directory.EnumerateFiles(directory ?? "", "*.*", SearchOption.AllDirectories) 
                        select file;

            return files.Count();
        }
        #endregion
    }
}
