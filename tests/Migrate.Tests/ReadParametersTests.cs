/*
 * Checks that ReadParameters merges the leaf values from the qs, params and db sections of an
 * xQueryServer.xml file into one key-value map, and that a key repeated across sections collapses
 * to a single entry without dropping the others.
 */
using System.IO;
using Enterprise.Tests;
using Xunit;

namespace Migrate.Tests
{
    public class ReadParametersTests
    {
        [Fact]
        public void ADuplicateKeyKeepsTheOtherParameters()
        {
            // port stands in qs and in db: the db value (read later) wins, nothing is lost.
            string file = Path.Combine(TestUtil.NewTempDir(), "xQueryServer.xml");
            File.WriteAllText(file, "<xQueryServer><qs><qsport>10003</qsport><port>1</port><params><loglevel>Info</loglevel></params></qs>"
                + "<db><url>127.0.0.1</url><port>3306</port></db></xQueryServer>");
            var p = new ReadQueryServerParameters.ReadQueryServerParameters().ReadParameters(file, null);
            // There are five leaf elements but only four distinct keys (qsport, port, loglevel,
            // url), so the count is 4.
            Assert.Equal(4, p.Count);
            Assert.Equal("10003", p["qsport"]);
            Assert.Equal("3306", p["port"]);
            Assert.Equal("127.0.0.1", p["url"]);
            Assert.Equal("Info", p["loglevel"]);
        }
    }
}
