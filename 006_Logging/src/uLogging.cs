/*
 * Sends each message both to the console and to a Logger, which receives this object as its
 * context and so gets its caller name, log directory and maximum level from it. It also hides or
 * shows the console window through Win32 calls, and offers a fatal-exit path that prints an error,
 * waits for a key when interactive, then ends the process.
 */
using System;
using xEngine.Framework;
using System.Runtime.InteropServices;

namespace Logging
{
    public class uLogging : IProvideLoggerContext
    {
        public const int SW_HIDE = 0;
        public const int SW_SHOW = 5;
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        public string LogFile { get; set; }
        Logger m_log = null;
        private bool debug { get; set; }
        public uLogging()
        {
            m_log = new Logger(this);
        }
        public void createLog(bool debug_ = false)
        {

            debug = debug_;
        }
        public void logDebug(string s)
        {

            Console.WriteLine(s);
            m_log.Debug4(s);

        }
        public void log(string s)
        {
            // Forwards to logDebug, so plain messages are also written at the Debug4 level.
            logDebug(s);
        }

        /// <summary>
        /// Expects SW_HIDE or SW_SHOW and acts on the window returned for this process's console.
        /// </summary>
        public static void ShowHideWindow(int nCmdShow)
        {
            var handle = GetConsoleWindow();
            ShowWindow(handle, nCmdShow);

        }


        public void errorExit(string err, int exit_)
        {
            Console.Write(err);
            // Unless input is redirected, blocks until a key is pressed so the message stays
            // readable before the console closes.
            if (!Console.IsInputRedirected)
            {
                try
                {
                    // ReadKey can still throw when no console is attached; ignoring it lets the
                    // exit proceed.
                    Console.ReadKey();
                }
                catch (InvalidOperationException)
                {
                }
            }
            Environment.Exit(exit_);
        }

        public string CallerName => "InstallLog";
        public string LogDirectory => "InstallLog";
        /// <summary>
        /// Explicitly implemented, so this member is reachable only through the interface.
        /// </summary>
        LL IProvideLoggerContext.MaxLogLevel => LL.Debug4;
    }
}
