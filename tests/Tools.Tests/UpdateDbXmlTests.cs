/*
 * Runs updateDBXML.exe to write and read the database settings of one application, using the exit
 * code, which is the port's low byte, as the result.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Enterprise.Tests;
using Xunit;

namespace Tools.Tests
{
    public class UpdateDbXmlTests
    {
        [Fact]
        public void WritesTheXmlAndReadsThePortBack()
        {
            // The application name is the folder, file and root name under <CommonAppData>/TORSALOR.
            string app = "t012" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(TestUtil.CommonAppData, "TORSALOR", app);
            Directory.CreateDirectory(folder);
            try
            {
                // The arguments are: mode, application, host, user, database, port, password, and
                // a final 0. The XML check below shows lis stored as the user and xlab as the
                // database.
                var r = TestUtil.Run("updateDBXML.exe", new[] { "UPDATE", app, "localhost", "lis", "xlab", "3306", "secret", "0" });
                // 3306 % 256 is 234.
                Assert.Equal(3306 % 256, r.ExitCode);
                XElement db = XElement.Load(Path.Combine(folder, app + ".xml")).Element("db");
                Assert.Equal("localhost|xlab|lis|3306|secret", string.Join("|", db.Element("url").Value, db.Element("database").Value, db.Element("user").Value, db.Element("port").Value, db.Element("password").Value));

                // READ with the same host reports the stored port again.
                Assert.Equal(3306 % 256, TestUtil.Run("updateDBXML.exe", new[] { "READ", app, "localhost", "", "", "", "", "0" }).ExitCode);
                // With a different host, READ exits 2.
                Assert.Equal(2, TestUtil.Run("updateDBXML.exe", new[] { "READ", app, "otherhost", "", "", "", "", "0" }).ExitCode);
            }
            finally
            {
                // The folder is removed even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MissingFolderExits3()
        {
            var r = TestUtil.Run("updateDBXML.exe", new[] { "UPDATE", "t012nofolder", "localhost", "lis", "xlab", "3306", "secret", "0" });
            // When no folder under TORSALOR exists for the application, UPDATE exits 3.
            Assert.Equal(3, r.ExitCode);
        }
    }
}
