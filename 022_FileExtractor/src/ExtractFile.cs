/*
 * Unpacks a zip archive into a folder on a background task and reports progress through a callback
 * supplied by the caller. Both extraction methods first reject any entry whose resolved path would
 * leave the destination. They then extract everything and overwrite existing files. The run's
 * state and counts live in instance fields, which the library's progress events update as entries
 * are extracted. The first method turns failures into an Error report and a false result, while
 * the second lets exceptions reach its awaiter.
 */
using Ionic.Zip;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;



namespace FileExtractor
{
    public class Extractor
    {
        public enum State { None, Extracting, Cancelled, Complete };
        private State state;

        private int totalFiles;
        private int filesExtracted;

        /// <summary>
        /// State is set before the task starts, so it reads Extracting as soon as the call returns.
        /// The task yields true on success and false after any failure.
        /// </summary>
        public Task<bool> ExtractAsync(string from_, string saveTo_, Action<AsyncTypes.State, string, long, long> progress_)
        {
            state = State.Extracting;

            return Task.Run(() => {

                try
                {
                    using (var zip = ZipFile.Read(from_))
                    {
                        totalFiles = zip.Count();
                        filesExtracted = 0;
                        progress_.Invoke(AsyncTypes.State.Start, "Extracting " + totalFiles + " files", totalFiles, 0);

                        zip.ExtractProgress += (object sender, ExtractProgressEventArgs args) =>
                        {
                            // Stop is sent once, after all entries, and carries the final count.
                            if (args.EventType == ZipProgressEventType.Extracting_AfterExtractAll)
                            {
                                state = State.Complete;
                                progress_.Invoke(AsyncTypes.State.Stop, string.Empty, totalFiles, filesExtracted);
                            }
                            else if (args.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry)
                            {
                                filesExtracted++;

                                // The count rises before each entry is written, so the last count
                                // is reported while the last file is still being unpacked.
                                progress_.Invoke(AsyncTypes.State.Work, string.Empty, totalFiles, filesExtracted);
                            }
                        };

                        // This runs before ExtractAll, so a bad entry throws before any file is
                        // written.
                        EnsureEntriesWithin(zip, saveTo_);
                        zip.ExtractAll(saveTo_, ExtractExistingFileAction.OverwriteSilently);
                        return true;
                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure, including a rejected entry path, is reported and becomes false
                    // instead of an exception.
                    progress_.Invoke(AsyncTypes.State.Error, ex.Message, totalFiles, filesExtracted);
                    return false;
                }
            });
        }
		
        /// <summary>
        /// Reports whole-number percentages instead of counts. There is no catch, so a failure
        /// faults the returned task, and the finally block still disposes the archive.
        /// </summary>
        public async Task<bool> ExtractAsync2(string from_, string saveTo_, Action<State, int> progress_)
        {
            state = State.Extracting;

            ZipFile zip = null;
            try
            {
                zip = ZipFile.Read(from_);
                totalFiles = zip.Count;
                filesExtracted = 0;

                zip.ExtractProgress += (object sender, ExtractProgressEventArgs args) =>
                {
                    if (args.EventType == ZipProgressEventType.Extracting_AfterExtractAll)
                    {
                        state = State.Complete;
                    }
                    else if (args.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry)
                    {
                        filesExtracted++;

                        // The division truncates: 1 of 3 entries gives 33, and 3 of 3 gives 100.
                        // An empty archive raises no per-entry events, so this never divides by
                        // zero.
                        progress_.Invoke(State.Extracting, (int)((100f * filesExtracted) / totalFiles));
                    }
                };

                await Task.Run(() =>
                {
                    EnsureEntriesWithin(zip, saveTo_);
                    zip.ExtractAll(saveTo_, ExtractExistingFileAction.OverwriteSilently);
                });
                return true;
            }
            finally
            {
                zip?.Dispose();
            }
        }

		
		DateTime m_LastPost = DateTime.MinValue;

        /// <summary>
        /// Throws InvalidOperationException naming the first entry that would resolve outside the
        /// destination.
        /// </summary>
        private static void EnsureEntriesWithin(ZipFile zip, string saveTo_)
        {
            // A null or empty destination means the current directory.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(saveTo_) ? "." : saveTo_);
            // The trailing separator stops a sibling folder such as "out2" from passing the prefix
            // check against "out".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;

            foreach (ZipEntry entry in zip)
            {
                // Leading slashes are stripped because Path.Combine would otherwise let a rooted
                // name replace the base entirely.
                string name = entry.FileName.TrimStart('/', '\\');
                string target = Path.GetFullPath(Path.Combine(baseDir, name));
                // For example, base "/home/a/out/" and entry "../x.txt" resolve to
                // "/home/a/x.txt", which fails this prefix test. The comparison ignores case.
                if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Archive entry '" + entry.FileName + "' lies outside the destination folder.");
            }
        }
    }
}
