using System;
using System.IO;
using System.Text;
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
            m_old = File.Exists(Path) ? File.ReadAllBytes(Path) : null;
            Write(Path, text_ == null ? null : Encoding.UTF8.GetBytes(text_));
        }

        /// <summary>
        /// Writes the file at exactly this path, making its folders, or removes it for null. Under
        /// MONO_IOMAP=all Mono writes a file into the first folder whose name matches in any case
        /// (TORSALOR for TorsaLor), so the shell does it.
        /// </summary>
        public static void Write(string path_, byte[] bytes_)
        {
            TestUtil.Sh(bytes_ == null ? "rm -f $0" : "mkdir -p ${0%/*} && cat > $0", path_, bytes_);
        }

        /// <summary>
        /// The db section readXML reads, for the local server and user lis; ds_ goes before it.
        /// </summary>
        public static string DbXml(string root_, string database_, int port_ = TestDb.Port, string ds_ = "")
        {
            return "<" + root_ + ">" + ds_ + "<db><url>" + TestDb.Host + "</url><user>" + TestDb.User + "</user><database>" + database_ +
                "</database><port>" + port_ + "</port><password>" + TestDb.Password + ";SslMode=Disabled</password></db></" + root_ + ">";
        }

        public void Dispose()
        {
            Write(Path, m_old);
        }
    }
}
