/*
 * Copies a small tree with DirectoryClone and records each progress callback, checking both the
 * copy itself and the sequence of states and counts.
 */
using System.Collections.Generic;
using System.IO;
using Enterprise.Tests;
using Xunit;

namespace Tools.Tests
{
    public class DirectoryCloneTests
    {
        [Fact]
        public void CopiesTheTreeAndCountsEachFileOnce()
        {
            string src = TestUtil.NewTempDir(), dst = Path.Combine(TestUtil.NewTempDir(), "copy");
            Directory.CreateDirectory(Path.Combine(src, "a", "b"));
            Directory.CreateDirectory(Path.Combine(src, "empty"));
            File.WriteAllText(Path.Combine(src, "f1"), "1");
            File.WriteAllText(Path.Combine(src, "a", "f2"), "2");
            File.WriteAllText(Path.Combine(src, "a", "b", "f3"), "3");
            var calls = new List<string>();

            // The callback receives the state, message, total and done count. The test keeps
            // everything except the message.
            bool ok = new DirectoryClone.DirectoryClone().CloneDir(src, dst, (s, m, total, done) => calls.Add(s + " " + total + " " + done));

            Assert.True(ok);
            Assert.Equal("3", File.ReadAllText(Path.Combine(dst, "a", "b", "f3")));
            Assert.True(Directory.Exists(Path.Combine(dst, "empty")));
            // Total is 3 from the first call, so files are counted before any copying. The empty
            // folder is copied but not counted, and each file adds one Information call.
            Assert.Equal(new[] { "Progress 3 0", "Information 3 1", "Information 3 2", "Information 3 3", "Completed 3 3" }, calls);
        }

        [Fact]
        public void MissingRootReportsAnError()
        {
            var calls = new List<AsyncTypes.State>();
            bool ok = new DirectoryClone.DirectoryClone().CloneDir("/nonexistent/clone-root", TestUtil.NewTempDir(), (s, m, t, d) => calls.Add(s));
            Assert.False(ok);
            // A missing source gives exactly one callback, Error, and a return value of false.
            Assert.Equal(AsyncTypes.State.Error, Assert.Single(calls));
        }
    }
}
