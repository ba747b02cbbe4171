/*
 * Runs ValidateServer.exe against a scratch database and checks its exit codes: 0 for the right
 * password, 2 for a wrong one, and 1 when arguments are missing.
 */
using System;
using Enterprise.Tests;
using Xunit;

namespace Tools.Tests
{
    public class ValidateServerTests
    {
        [Fact]
        public void ConnectsAsXLabAndRefusesABadPassword()
        {
            // ValidateServer always connects as user xLab: the test gives that user a password of its own.
            string password = "v" + Guid.NewGuid().ToString("N").Substring(0, 10);
            using (var tdb = new TestDb("t014"))
            {
                // CREATE OR REPLACE overwrites any xLab user already present, so it gets this
                // run's fresh password.
                tdb.Exec("CREATE OR REPLACE USER 'xLab'@'localhost' IDENTIFIED BY '" + password + "'");
                try
                {
                    tdb.Exec("GRANT ALL ON " + tdb.Name + ".* TO 'xLab'@'localhost'");
                    Assert.Equal(0, TestUtil.Run("ValidateServer.exe", new[] { TestDb.Host, "3306", password, tdb.Name }).ExitCode);
                    Assert.Equal(2, TestUtil.Run("ValidateServer.exe", new[] { TestDb.Host, "3306", "wrong", tdb.Name }).ExitCode);
                }
                finally
                {
                    // Runs in finally, so the user is dropped even when an assertion fails.
                    tdb.Exec("DROP USER 'xLab'@'localhost'");
                }
            }
        }

        [Fact]
        public void TooFewArgumentsExit1()
        {
            // Only host and port are passed, without the password and database.
            Assert.Equal(1, TestUtil.Run("ValidateServer.exe", new[] { TestDb.Host, "3306" }).ExitCode);
        }
    }
}
