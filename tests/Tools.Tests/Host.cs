using System.Diagnostics;

namespace Tools.Tests
{
    /// <summary>
    /// Shell commands the tests use to lay the host programs (launcher scripts, sqlite3 links) beside the tools.
    /// </summary>
    static class Host
    {
        public static void Sh(string command_)
        {
            var psi = new ProcessStartInfo("/bin/sh") { UseShellExecute = false, Arguments = "-c \"" + command_.Replace("\"", "\\\"") + "\"" };
            using (var p = Process.Start(psi))
                p.WaitForExit();
        }
    }
}
