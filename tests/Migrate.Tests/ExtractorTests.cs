/*
 * Builds small zip files with ZipFile and extracts them with Extractor.ExtractAsync into an out
 * folder. Checks the files written, the progress calls made with state, message, total and done
 * count, and the result of the task.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Enterprise.Tests;
using FileExtractor;
using Xunit;

namespace Migrate.Tests
{
    public class ExtractorTests
    {
        private static string MakeZip(string dir_, params string[] names_)
        {
            string zip = Path.Combine(dir_, "in.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                foreach (string name in names_)
                {
                    using (var w = new StreamWriter(archive.CreateEntry(name).Open()))
                        w.Write("content of " + name);
                }
            }
            return zip;
        }

        [Fact]
        public void ExtractsEveryEntryAndReportsTheCount()
        {
            string dir = TestUtil.NewTempDir();
            string zip = MakeZip(dir, "xLab.exe", "lib/a.dll");
            var states = new List<string>();
            // The expected progress is one Start with 0 of 2, then one Work per entry counting 1
            // and 2, then Stop with 2 of 2. Entries in subfolders, like lib/a.dll, get their
            // folder made.
            bool ok = new Extractor().ExtractAsync(zip, Path.Combine(dir, "out"), (state, msg, total, done) => states.Add(state + " " + done + "/" + total)).Result;
            Assert.True(ok);
            Assert.Equal("content of lib/a.dll", File.ReadAllText(Path.Combine(dir, "out", "lib", "a.dll")));
            Assert.Equal("content of xLab.exe", File.ReadAllText(Path.Combine(dir, "out", "xLab.exe")));
            Assert.Equal(new[] { "Start 0/2", "Work 1/2", "Work 2/2", "Stop 2/2" }, states);
        }

        [Fact]
        public void AnEntryOutsideTheFolderWritesNothing()
        {
            string dir = TestUtil.NewTempDir();
            // "../evil.txt" resolves to the folder above out, so it would land at dir/evil.txt.
            string zip = MakeZip(dir, "good.txt", "../evil.txt");
            var states = new List<string>();
            bool ok = new Extractor().ExtractAsync(zip, Path.Combine(dir, "out"), (state, msg, total, done) => states.Add(state + " " + msg)).Result;
            Assert.False(ok);
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
            // good.txt comes first in the archive and is still not written, so the bad entry has
            // to be rejected before any file is extracted. The task result is false, and an Error
            // progress call says why.
            Assert.False(File.Exists(Path.Combine(dir, "out", "good.txt")));
            Assert.Contains(states, s => s.StartsWith("Error") && s.Contains("outside the destination"));
        }
    }
}
