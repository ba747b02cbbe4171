/*
 * Shared helpers for the tests: they find the solution root and its bin folder, run built programs
 * under Mono or shell commands as child processes and collect what they print, pick and poll
 * loopback ports, and give each test a MariaDB database of its own. Run starts a program with
 * every stream redirected and hands it to Finish, which drains both output streams while it waits.
 * TestDb creates its database in the constructor and drops it in Dispose, so it belongs in a using
 * block. StartQueryServer points bin/QueryServer.exe at that database and returns the running
 * process, which the caller must stop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;

namespace Enterprise.Tests
{
    /// <summary>
    /// What a program run returned.
    /// </summary>
    public class RunResult
    {
        public int ExitCode;
        public string Output;
        public string Error;
        public override string ToString() { return "exit " + ExitCode + "\n" + Output + "\n" + Error; }
    }

    /// <summary>
    /// Runs the built programs as child processes under Mono, the way a user starts them.
    /// </summary>
    public static class TestUtil
    {
        /// <summary>
        /// Set once, when the class is first used. If no folder above the base directory holds
        /// Enterprise.sln, Root is null and the Path.Combine for Bin throws, so the type fails to
        /// initialize.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static readonly string Bin = Path.Combine(Root, "bin");
        public static readonly string CommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// Climbs one parent at a time. TrimEnd removes a trailing separator, which makes
        /// GetDirectoryName return the parent: without it, "/src/bin/" would give back "/src/bin".
        /// Past the filesystem root GetDirectoryName returns null, and the loop stops there.
        /// </summary>
        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "Enterprise.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        public static string NewTempDir()
        {
            // The "N" format gives 32 hex digits with no dashes, so tests running at the same time
            // get different folders. Nothing here deletes the folder; callers remove it.
            string dir = Path.Combine(Path.GetTempPath(), "ent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs bin/&lt;exe&gt; under Mono with MONO_IOMAP=all and an empty stdin.
        /// </summary>
        public static RunResult Run(string exe, string[] args, IDictionary<string, string> env = null, string workDir = null, int timeoutMs = 120000)
        {
            // UseShellExecute must be false for the streams to be redirected. The working
            // directory defaults to Bin, so relative paths resolve next to the built programs.
            var psi = new ProcessStartInfo("mono")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workDir ?? Bin
            };
            // Each argument is quoted on its own, so one that contains spaces still reaches the
            // program as a single argument.
            psi.Arguments = Quote(Path.Combine(Bin, exe));
            foreach (string a in args)
                psi.Arguments += " " + Quote(a);
            // This is set before the caller's variables are copied in, so env can override it.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (env != null)
                foreach (var kv in env)
                    psi.EnvironmentVariables[kv.Key] = kv.Value;
            using (var p = Process.Start(psi))
            {
                // Closing stdin at once means any read by the program sees end of input, so a
                // program that asks for input ends instead of waiting until the timeout.
                p.StandardInput.Close();
                return Finish(p, exe, timeoutMs);
            }
        }

        /// <summary>
        /// Reads what a started program prints until it exits; kills it after timeoutMs_.
        /// </summary>
        public static RunResult Finish(Process p_, string name_, int timeoutMs_)
        {
            // Both streams are read asynchronously before the wait. A child that fills a pipe
            // blocks until someone reads it, and then WaitForExit would never return.
            var err = p_.StandardError.ReadToEndAsync();
            var output = p_.StandardOutput.ReadToEndAsync();
            if (!p_.WaitForExit(timeoutMs_))
            {
                // On timeout, whatever output was read so far is discarded, and only the exception
                // reaches the caller.
                p_.Kill();
                throw new TimeoutException(name_ + " did not finish");
            }
            return new RunResult { ExitCode = p_.ExitCode, Output = output.Result, Error = err.Result };
        }

        /// <summary>
        /// Runs a /bin/sh command with $0 set to arg_ and input_ on its stdin; returns what it printed.
        /// </summary>
        public static string Sh(string command_, string arg_ = "sh", byte[] input_ = null)
        {
            // With sh -c, the word after the command becomes $0, so a script can use a path as
            // "$0" without it being spliced into the command text.
            var psi = new ProcessStartInfo("/bin/sh", "-c " + Quote(command_) + " " + Quote(arg_))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                // The input is written only after both readers have started, for the same
                // pipe-buffer reason as in Finish. Closing stdin then gives the shell end of
                // input.
                if (input_ != null)
                    p.StandardInput.BaseStream.Write(input_, 0, input_.Length);
                p.StandardInput.Close();
                p.WaitForExit();
                // This wait has no timeout. A nonzero exit throws with the command and its stderr.
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(command_ + ": exit " + p.ExitCode + "\n" + err.Result);
                return output.Result;
            }
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port. It is read back, then released so a
            // server started by the caller can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Waits up to 20 s for a server process to listen on the loopback port; false if it did not.
        /// </summary>
        public static bool WaitForPort(int port_, Process server_)
        {
            // 200 tries with a 100 ms sleep after each refused connect gives the 20 s. The loop
            // ends early once the server has exited, so a server that failed at startup is
            // reported at once.
            for (int i = 0; i < 200 && !server_.HasExited; i++)
            {
                try
                {
                    // A connect that succeeds proves something is listening. The client is closed
                    // straight away.
                    using (new TcpClient("127.0.0.1", port_))
                        return true;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            return false;
        }

        private static string Quote(string a)
        {
            // The text is wrapped in double quotes, with backslashes and quotes escaped: say "hi"
            // becomes "say \"hi\"".
            return "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }

    /// <summary>
    /// A MariaDB database of a test's own on the server that .ci/run starts (user lis), dropped at the end.
    /// </summary>
    public sealed class TestDb : IDisposable
    {
        public const string Host = "127.0.0.1";
        public const string User = "lis";
        public const string Password = "lis";
        public const int Port = 3306;
        public readonly string Name;

        public TestDb(string prefix_)
        {
            // The prefix plus the first 8 hex digits of a GUID, lower-cased, for example
            // portalwiz_3f9a0c1b. The name goes into CREATE and DROP unquoted, so the prefix must
            // be a plain identifier.
            Name = (prefix_ + "_" + Guid.NewGuid().ToString("N").Substring(0, 8)).ToLowerInvariant();
            // This runs on the server connection, because the database cannot be named in the
            // connection string before it exists.
            Exec(ServerConnection, "CREATE DATABASE " + Name);
        }

        /// <summary>
        /// A test database with the tables of 033_peldaBex/sql/xlab.sql.
        /// </summary>
        public static TestDb XLab(string prefix_)
        {
            var tdb = new TestDb(prefix_);
            tdb.LoadScript(Path.Combine(TestUtil.Root, "033_peldaBex", "sql", "xlab.sql"));
            return tdb;
        }

        public static string ServerConnection
        {
            // Names no database; it is used for CREATE DATABASE and DROP DATABASE.
            get { return string.Format("server={0};port={1};user={2};password={3};SslMode=Disabled", Host, Port, User, Password); }
        }

        public string Connection
        {
            // AllowUserVariables=true lets scripts use @variables. Without it, MySql.Data treats
            // @name as a command parameter and fails when no such parameter is bound.
            get { return ServerConnection + ";database=" + Name + ";AllowUserVariables=true"; }
        }

        public void Exec(string sql_)
        {
            Exec(Connection, sql_);
        }

        public object Scalar(string sql_)
        {
            using (var cn = new MySqlConnection(Connection))
            {
                cn.Open();
                // Each call opens its own connection. ExecuteScalar returns the first column of
                // the first row: null when there are no rows, DBNull when the value is NULL.
                return new MySqlCommand(sql_, cn).ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs a script file (several statements) in this database.
        /// </summary>
        public void LoadScript(string path_)
        {
            using (var cn = new MySqlConnection(Connection))
            {
                cn.Open();
                // MySqlScript splits the text at its delimiter (by default the semicolon) and runs
                // the statements one at a time.
                new MySqlScript(cn, File.ReadAllText(path_)).Execute();
            }
        }

        /// <summary>
        /// Starts the query-server stand-in (bin/QueryServer.exe) serving this database on the
        /// loopback port_ and waits until it listens; throws with its output if it does not.
        /// </summary>
        public Process StartQueryServer(int port_)
        {
            // The element names are the ones Program in QueryServer reads: qs/qsport, and url,
            // database, user, port and password under db. Each call writes the file into a new
            // temp folder.
            string xml = Path.Combine(TestUtil.NewTempDir(), "xQueryServer.xml");
            File.WriteAllText(xml, string.Format("<xQueryServer><qs><qsport>{0}</qsport></qs><db><url>{1}</url><database>{2}</database><user>{3}</user><port>{4}</port><password>{5}</password></db></xQueryServer>",
                port_, Host, Name, User, Port, Password));
            var log = new StringBuilder();
            var server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestUtil.Bin, "QueryServer.exe") + "\" \"" + xml + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The output and error events can fire on different threads, hence the lock. Reading
            // both streams also keeps the server from blocking on a full pipe. The log appears
            // only in the exception message.
            server.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            server.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            if (!TestUtil.WaitForPort(port_, server))
                throw new InvalidOperationException("QueryServer did not start: " + log);
            return server;
        }

        private static void Exec(string connection_, string sql_)
        {
            using (var cn = new MySqlConnection(connection_))
            {
                cn.Open();
                new MySqlCommand(sql_, cn).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // IF EXISTS keeps Dispose from throwing when the database is already gone.
            Exec(ServerConnection, "DROP DATABASE IF EXISTS " + Name);
        }
    }
}
