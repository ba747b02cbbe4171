/*
 * Runs checkMySQL.exe for its free-port search and its argument check. Both results come back
 * through the exit code, which keeps only the low byte.
 */
using Enterprise.Tests;
using Xunit;

namespace Tools.Tests
{
    public class CheckMySqlTests
    {
        [Fact]
        public void FindsTheFirstFreePortAfterTheRunningServer()
        {
            // MariaDB holds 127.0.0.1:3306, so localhost's first free port is 3307 (exit code cut to 235).
            var r = TestUtil.Run("checkMySQL.exe", new[] { "localhost" });
            Assert.Contains("Free Port Found: 3307", r.Output);
            Assert.Equal(3307 % 256, r.ExitCode);
        }

        [Fact]
        public void WrongArgumentCountExits10002()
        {
            var r = TestUtil.Run("checkMySQL.exe", new string[0]);
            // 10002 % 256 leaves 18.
            Assert.Equal(10002 % 256, r.ExitCode);
        }
    }
}
