using System;
using System.IO;
using System.Text;
using Enterprise.Tests;
using Xunit;

// The programs share fixed database paths under /usr/share, so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigDb.Tests
{
    /// <summary>
    /// Makes and reads the SQLite files the programs open, with the sqlite3 command-line tool.
    /// </summary>
    public static class Sqlite
    {
        /// <summary>
        /// A new database at path_ made from a shipped schema (a path under the repository root),
        /// then the extra statements.
        /// </summary>
        public static string Create(string path_, string schema_, string sql_ = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path_));
            File.Delete(path_);
            Exec(path_, File.ReadAllText(Path.Combine(TestUtil.Root, schema_)) + sql_);
            return path_;
        }

        public static string Exec(string path_, string sql_)
        {
            return TestUtil.Sh("sqlite3 \"$0\"", path_, Encoding.UTF8.GetBytes(sql_)).Trim();
        }

        public static string Info(string path_, string name_)
        {
            return Exec(path_, "select value from info where name='" + name_ + "';");
        }

        public static string Under(params string[] parts_)
        {
            return Path.Combine(TestUtil.CommonAppData, Path.Combine(parts_));
        }

        public static void AssertNewGuid(string value_)
        {
            Guid g;
            Assert.True(Guid.TryParse(value_, out g) && g != Guid.Empty, "not a new GUID: " + value_);
        }
    }
}
