/*
 * Runs the registration dialog as a child process and steers it from outside: xdotool finds
 * windows by title and sends keystrokes, and CloseWindow sends the close request through Xlib
 * directly. StartDialog builds hosts and resolver files in a fresh temporary folder, and Stop
 * kills the child and deletes that folder, so each test must call Stop once for the dialog it
 * started. The online test also runs RegistrationServer.exe, collects its output lines on a
 * background thread, and uses Posted to check them for the expected request while the dialog stays
 * open. Each test ends by checking that no folder was created for its company name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Enterprise.Tests;
using Xunit;

namespace Registration.Tests
{
    /// <summary>
    /// Runs ProductRegistration.exe and drives its dialog under Xvfb with xdotool. The child runs
    /// in a mount namespace of its own whose /etc/hosts and /etc/resolv.conf decide the
    /// connectivity check (the DNS lookup of www.google.com): offline it does not resolve,
    /// online it resolves to 127.0.0.1. The registration URL is reached through http_proxy,
    /// pointed at the registration server stand-in.
    /// </summary>
    public class ProductRegistrationTests
    {
        /// <summary>
        /// A random six-character hex suffix gives every test instance its own company name, so the
        /// folder checked under CommonAppData at the end cannot be one left by another run.
        /// </summary>
        private readonly string m_company = "RegTest" + Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// Temporary folder of the dialog most recently started by StartDialog, which Stop deletes.
        /// xUnit builds a new instance for each test, so one test's folder never replaces
        /// another's.
        /// </summary>
        private string m_dir;

        [Fact]
        public void WrongArgumentCountExits1()
        {
            // StartDialog passes three arguments (header, company, product), and with only two the
            // program exits with 1.
            var r = TestUtil.Run("ProductRegistration.exe", new[] { "Header", "Company" });
            Assert.Equal(1, r.ExitCode);
        }

        [Fact]
        public void OfflineProductCodeIsRefusedWithoutTheHardwareId()
        {
            Process dlg = StartDialog(false, 0);
            try
            {
                string w = WaitWindow("^Product Registration$", null);
                Xdo("type", "--window", w, "b05q-1234-5678");
                // Tab moves focus off the code field. Nothing else is sent, so the dialog must end
                // on its own within the 30 s that Finish allows.
                Xdo("key", "--window", w, "Tab");
                var r = TestUtil.Finish(dlg, "the dialog", 30000);
                Assert.Equal(2, r.ExitCode);
                // The exact text is matched, so any change to the message wording breaks this
                // check.
                Assert.Contains("Cound not Register Product The method or operation is not implemented.", r.Output);
            }
            finally
            {
                Stop(dlg);
            }
            // A refusal must leave nothing on disk: no folder for this test's company may exist
            // once the dialog is gone.
            Assert.False(Directory.Exists(Path.Combine(TestUtil.CommonAppData, m_company)));
        }

        [Fact]
        public void OnlineRegistrationIsRefusedByTheServer()
        {
            var lines = new List<string>();
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(TestUtil.Bin, "RegistrationServer.exe") + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process server = Process.Start(psi))
            {
                try
                {
                    // The server's first output line ends in ':<port>'. The text after the last
                    // colon is the port that the dialog's http_proxy will point at.
                    int port = int.Parse(server.StandardOutput.ReadLine().Split(':').Last());
                    // Later lines are read on a background thread into the shared list, always
                    // under its lock, because Posted reads the same list from the test thread.
                    // IsBackground keeps this thread from holding the test process open after the
                    // server is killed.
                    new Thread(() =>
                    {
                        string line;
                        while ((line = server.StandardOutput.ReadLine()) != null)
                        {
                            lock (lines) lines.Add(line);
                        }
                    }) { IsBackground = true }.Start();

                    Process dlg = StartDialog(true, port);
                    try
                    {
                        string w = WaitWindow("^Product Registration$", null);
                        // The OK windows already on screen are recorded first, so the wait below
                        // picks the message box this input opens and not an older one.
                        string[] oks = Xdo("search", "--name", "^OK$").Split('\n');
                        // An invalid product code shows a message box, and the code goes on to
                        // the server all the same when "Register On Line" is pressed.
                        Xdo("type", "--window", w, "x05q-1234-5678");
                        Xdo("key", "--window", w, "Tab");
                        Xdo("key", "--window", WaitWindow("^OK$", oks), "Return");
                        // Focus goes back to the dialog and is given half a second to settle
                        // before space presses its focused button.
                        Xdo("windowfocus", w);
                        Thread.Sleep(500);
                        Xdo("key", "--window", w, "space");
                        // Polls up to 100 times at 100 ms, about 10 s, for the server to log the
                        // request.
                        for (int i = 0; i < 100 && !Posted(lines); i++)
                        {
                            Thread.Sleep(100);
                        }
                        // On failure, the message lists every line the server printed.
                        Assert.True(Posted(lines), string.Join("\n", lines));
                        Thread.Sleep(500);
                        // Half a second after the post the dialog must still be open, because the
                        // server's refusal does not end it. That is why the window is closed
                        // explicitly below.
                        Assert.False(dlg.HasExited);

                        CloseWindow(w);
                        var r = TestUtil.Finish(dlg, "the dialog", 30000);
                        Assert.Equal(2, r.ExitCode);
                    }
                    finally
                    {
                        Stop(dlg);
                    }
                }
                finally
                {
                    server.Kill();
                }
            }
            Assert.False(Directory.Exists(Path.Combine(TestUtil.CommonAppData, m_company)));
        }

        /// <summary>
        /// True once any server line starts with the POST request line for the registration URL and
        /// ends with the form body. The body carries the code in upper case: the typed
        /// x05q-1234-5678 is expected as serial=X05Q-1234-5678, with an empty requestid.
        /// </summary>
        private static bool Posted(List<string> lines_)
        {
            lock (lines_)
            {
                return lines_.Any(l => l != null && l.StartsWith("POST http://www.registration-server.example/register.php ")
                    && l.EndsWith(" serial=X05Q-1234-5678&requestid="));
            }
        }

        private Process StartDialog(bool online_, int proxyPort_)
        {
            string dir = m_dir = TestUtil.NewTempDir();
            File.WriteAllText(Path.Combine(dir, "hosts"), "127.0.0.1 localhost\n" + (online_ ? "127.0.0.1 www.google.com\n" : ""));
            // Names not in hosts are sent to a resolver on the loopback address, not to the
            // machine's usual DNS servers.
            File.WriteAllText(Path.Combine(dir, "resolv.conf"), "nameserver 127.0.0.1\n");
            // exec makes mono replace the shell. The Process returned is therefore the program
            // itself, and Kill in Stop reaches it rather than a leftover shell.
            string script = string.Format("mount --bind {0}/hosts /etc/hosts && mount --bind {0}/resolv.conf /etc/resolv.conf && exec mono {1}/ProductRegistration.exe \"$@\"", dir, TestUtil.Bin);
            // After the quoted script, 'sh' fills $0, and Welcome, the company and Prod6 become
            // "$@", which are the program's three arguments.
            var psi = new ProcessStartInfo("unshare", "-m sh -c '" + script + "' sh Welcome " + m_company + " Prod6")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all asks Mono to map Windows-style paths, such as backslashes and
            // mismatched case, onto the file system.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + proxyPort_;
            Process p = Process.Start(psi);
            // Standard input is closed at once, so the child sees end-of-file if it reads input.
            p.StandardInput.Close();
            return p;
        }

        private void Stop(Process p_)
        {
            // Only a child that is still running is killed, and it is waited for before its folder
            // is deleted. After Finish the child has already exited, so only disposal and deletion
            // remain.
            if (!p_.HasExited)
            {
                p_.Kill();
                p_.WaitForExit();
            }
            p_.Dispose();
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Waits for a window whose name matches, other than those in before_.
        /// </summary>
        private static string WaitWindow(string name_, string[] before_)
        {
            // 300 tries at 100 ms allow about 30 s before a TimeoutException.
            for (int i = 0; i < 300; i++)
            {
                // Empty entries are dropped because a search with no match yields an empty string,
                // which splits into one empty id.
                string w = Xdo("search", "--name", name_).Split('\n').FirstOrDefault(x => x != "" && (before_ == null || !before_.Contains(x)));
                if (w != null)
                {
                    return w;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("no window " + name_);
        }

        private static string Xdo(params string[] args_)
        {
            // Each argument is wrapped in double quotes, so a pattern or text containing spaces
            // reaches xdotool as one argument.
            var psi = new ProcessStartInfo("xdotool", string.Join(" ", args_.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process p = Process.Start(psi))
            {
                // Standard error is drained in the background, so a full error pipe cannot stall
                // the child while standard output is read to the end.
                p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Trim drops the trailing newline. Output with several lines, such as several
                // window ids, stays newline-separated for callers to split.
                return output.Trim();
            }
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name_);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XInternAtom(IntPtr display_, string name_, bool onlyIfExists_);

        [DllImport("libX11.so.6")]
        private static extern int XSendEvent(IntPtr display_, IntPtr window_, bool propagate_, IntPtr mask_, IntPtr event_);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display_);

        /// <summary>
        /// Asks a window to close as a window manager's close button does: a WM_DELETE_WINDOW
        /// client message (XClientMessageEvent laid out for 64-bit Xlib).
        /// </summary>
        private static void CloseWindow(string window_)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            // xdotool prints window ids in decimal.
            IntPtr window = new IntPtr(long.Parse(window_));
            // 192 bytes is the size of Xlib's XEvent union on 64-bit. The buffer is zeroed first
            // so that serial, send_event and display are 0.
            IntPtr ev = Marshal.AllocHGlobal(192);
            for (int i = 0; i < 192; i += 8)
            {
                Marshal.WriteInt64(ev, i, 0);
            }
            // Offset 0 holds the event type, ClientMessage (33). Offset 32 is the window, 40 is
            // message_type (WM_PROTOCOLS), 48 is format (32), and the data starts at 56 with the
            // WM_DELETE_WINDOW atom in its first long.
            Marshal.WriteInt32(ev, 0, 33);
            Marshal.WriteIntPtr(ev, 32, window);
            Marshal.WriteIntPtr(ev, 40, XInternAtom(display, "WM_PROTOCOLS", false));
            Marshal.WriteInt32(ev, 48, 32);
            Marshal.WriteIntPtr(ev, 56, XInternAtom(display, "WM_DELETE_WINDOW", false));
            // With an event mask of zero, the event goes to the client that created the window,
            // which is the dialog itself.
            XSendEvent(display, window, false, IntPtr.Zero, ev);
            // XCloseDisplay flushes the queued request before closing, so no separate XFlush is
            // needed. The buffer is freed only after the send.
            XCloseDisplay(display);
            Marshal.FreeHGlobal(ev);
        }
    }
}
