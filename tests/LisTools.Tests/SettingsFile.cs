using System;
using System.IO;
using Enterprise.Tests;

namespace LisTools.Tests
{
    /// <summary>
    /// A settings file at the fixed path a program reads (under CommonAppData), written for one test;
    /// what was there before is put back at Dispose.
    /// </summary>
    sealed class SettingsFile : IDisposable
    {
        public readonly string Path;
        private readonly byte[] m_old;

        public SettingsFile(string company_, string product_, string file_, string text_)
        {
            Path = System.IO.Path.Combine(TestUtil.CommonAppData, company_, product_, file_);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            m_old = File.Exists(Path) ? File.ReadAllBytes(Path) : null;
            if (text_ == null)
                File.Delete(Path);
            else
                File.WriteAllText(Path, text_);
        }

        /// <summary>
        /// The db section readXML reads, for the local server and user lis; ds_ goes before it.
        /// </summary>
        public static string DbXml(string root_, string database_, int port_ = TestDb.Port, string ds_ = "")
        {
            return "<" + root_ + ">" + ds_ + "<db><url>" + TestDb.Host + "</url><user>" + TestDb.User + "</user><database>" + database_ +
                "</database><port>" + port_ + "</port><password>" + TestDb.Password + ";SslMode=Disabled</password></db></" + root_ + ">";
        }

        /// <summary>
        /// A test database with the tables of 033_peldaBex/sql/xlab.sql.
        /// </summary>
        public static TestDb XLabDb(string prefix_)
        {
            var tdb = new TestDb(prefix_);
            tdb.LoadScript(System.IO.Path.Combine(TestUtil.Root, "033_peldaBex", "sql", "xlab.sql"));
            return tdb;
        }

        public void Dispose()
        {
            if (m_old == null)
                File.Delete(Path);
            else
                File.WriteAllBytes(Path, m_old);
        }
    }
}
