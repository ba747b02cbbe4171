using System.IO;

namespace xUpdate.Framework
{
    /// <summary>
    /// File helpers of the updaters.
    /// </summary>
    public static class xUpdateHelper
    {
        /// <summary>
        /// True when appExe_ exists in appfolder_; false for empty arguments.
        /// </summary>
        public static bool ApplicationExists(string appfolder_, string appExe_)
        {
            if (string.IsNullOrEmpty(appfolder_) || string.IsNullOrEmpty(appExe_)) { return false; }
            return File.Exists(Path.Combine(appfolder_, appExe_));
        }

        /// <summary>
        /// Copies the files of source_ into dest_ (created where missing), replacing files already there unless
        /// skipExisting_; copySubDirs_ copies the subfolders the same way. Failures are thrown.
        /// </summary>
        public static void DirectoryCopy(string source_, string dest_, bool copySubDirs_, bool skipExisting_)
        {
            var dir = new DirectoryInfo(source_);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + source_);
            }
            Directory.CreateDirectory(dest_);
            foreach (var file in dir.GetFiles())
            {
                var target = Path.Combine(dest_, file.Name);
                if (skipExisting_ && File.Exists(target))
                {
                    continue;
                }
                file.CopyTo(target, true);
            }
            if (copySubDirs_)
            {
                foreach (var sub in dir.GetDirectories())
                {
                    DirectoryCopy(sub.FullName, Path.Combine(dest_, sub.Name), copySubDirs_, skipExisting_);
                }
            }
        }
    }
}
