/*
 * Runs the service tools as child processes against files that model the service manager. Each
 * service is a key=value file under sm, and its ImagePath sits in an XML values file under reg,
 * laid out the way Mono's registry stores it. Tests seed those files with AddService and
 * SetImagePath, then run a tool through Run, which points both environment variables at this
 * test's folder and uses that folder as the working directory. Afterwards they read the files
 * back. xUnit disposes the class after every test, which deletes the folder, so no state carries
 * over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Enterprise.Tests;
using Xunit;

namespace Services.Tests
{
    /// <summary>
    /// The service tools run against the service-manager stand-in: each test has its own service table
    /// (SERVICE_MANAGER_DIR) and registry (MONO_REGISTRY_PATH) in a temporary folder.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private readonly string m_dir = TestUtil.NewTempDir();

        public void Dispose() { Directory.Delete(m_dir, true); }

        private string Table(string name_) { return Path.Combine(m_dir, "sm", name_ + ".service"); }

        private void AddService(string name_, string exe_, string status_)
        {
            Directory.CreateDirectory(Path.Combine(m_dir, "sm"));
            // This helper always writes Arguments empty, using the same four-line layout that
            // install produces.
            File.WriteAllText(Table(name_), "DisplayName=" + name_ + "\nExePath=" + exe_ + "\nArguments=\nStatus=" + status_ + "\n");
        }

        private string RegistryFile(string name_)
        {
            // Names are lower-cased in the path: MYSQL-T maps to
            // reg/LocalMachine/system/currentcontrolset/services/mysql-t/values.xml.
            return Path.Combine(m_dir, "reg", "LocalMachine", "system", "currentcontrolset", "services", name_.ToLowerInvariant(), "values.xml");
        }

        private void SetImagePath(string name_, string value_)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(RegistryFile(name_)));
            // SecurityElement.Escape turns the quotes in an ImagePath into &quot;, which is why
            // later checks look for &quot; in the file.
            File.WriteAllText(RegistryFile(name_), "<values>\n<value name=\"ImagePath\" type=\"string\">" + SecurityElement.Escape(value_) + "</value>\n</values>\n");
        }

        private RunResult Run(string exe_, params string[] args_)
        {
            var env = new Dictionary<string, string> { { "SERVICE_MANAGER_DIR", Path.Combine(m_dir, "sm") }, { "MONO_REGISTRY_PATH", Path.Combine(m_dir, "reg") } };
            return TestUtil.Run(exe_, args_, env, m_dir);
        }

        [Fact]
        public void InstallAddsAndStartsTheServiceOnceOnly()
        {
            var r = Run("xInstallService.exe", "install", "AP-Test", "AP Test", "/opt/ap/x.exe", "desc");
            Assert.True(r.ExitCode == 0, r.ToString());
            // The fifth argument is stored as Arguments, and the service is Running after install.
            Assert.Equal("DisplayName=AP Test\nExePath=/opt/ap/x.exe\nArguments=desc\nStatus=Running\n", File.ReadAllText(Table("AP-Test")));
            // A second install under the same name exits 2 and leaves the first ExePath in place.
            Assert.Equal(2, Run("xInstallService.exe", "install", "AP-Test", "Other", "/opt/other.exe", "d").ExitCode);
            Assert.Contains("ExePath=/opt/ap/x.exe", File.ReadAllText(Table("AP-Test")));
        }

        [Fact]
        public void StopStopsARunningServiceAndFailsOnAnUnknownOne()
        {
            AddService("AP-Run", "/opt/x.exe", "Running");
            var r = Run("xInstallService.exe", "stop", "AP-Run");
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("Status=Stopped", File.ReadAllText(Table("AP-Run")));
            // Stopping a service that has no file exits 2.
            Assert.Equal(2, Run("xInstallService.exe", "stop", "AP-None").ExitCode);
        }

        [Fact]
        public void StopPathStopsOnlyTheAPServicesOfThatExecutable()
        {
            AddService("AP-One", "/opt/a/x.exe", "Running");
            AddService("AP-Two", "/opt/b/x.exe", "Running");
            AddService("XX-One", "/opt/a/x.exe", "Running");
            // Only AP-One matches both the AP- prefix and the executable /opt/a/x.exe. AP-Two runs
            // a different path, and XX-One has the right path but a different prefix.
            var r = Run("xInstallService.exe", "stoppath", "a", "b", "/opt/a/x.exe");
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("Status=Stopped", File.ReadAllText(Table("AP-One")));
            Assert.Contains("Status=Running", File.ReadAllText(Table("AP-Two")));
            Assert.Contains("Status=Running", File.ReadAllText(Table("XX-One")));
        }

        [Fact]
        public void UninstallRemovesTheService()
        {
            AddService("AP-Gone", "/opt/x.exe", "Running");
            var r = Run("xInstallService.exe", "uninstall", "AP-Gone");
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.False(File.Exists(Table("AP-Gone")));
            // Once the file is gone, a second uninstall exits 2.
            Assert.Equal(2, Run("xInstallService.exe", "uninstall", "AP-Gone").ExitCode);
        }

        [Fact]
        public void UpdateIniWritesApvIniAndPointsTheServiceAtIt()
        {
            string bin = Path.Combine(m_dir, "mysql", "bin");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "my.ini"), "[mysql]\nuser=x\n[mysqld]\nport=3306\nmax_allowed_packet=4M\n");
            AddService("MYSQL-T", Path.Combine(bin, "mysqld.exe"), "Running");
            // The ImagePath points --defaults-file at my.ini, and the successful run below
            // repoints it at apv.ini.
            SetImagePath("MYSQL-T", "\"" + bin + "/mysqld.exe\" --defaults-file=\"" + bin + "/my.ini\" MYSQL-T");

            // An ini name that does not exist in the folder makes the tool exit 6.
            Assert.Equal(6, Run("xInstallService.exe", "updateini", "MYSQL-T", "x", "none.ini").ExitCode);
            var r = Run("xInstallService.exe", "updateini", "MYSQL-T", "x", "my.ini");
            Assert.True(r.ExitCode == 0, r.ToString());
            // apv.ini is my.ini with settings added at the top of each group: [mysql] gains
            // wait_timout, [mysqld] gains three timeouts, and max_allowed_packet is raised in
            // place from 4M to 16M. All other lines from my.ini keep their order.
            Assert.Equal("[mysql]\nwait_timout=68400\nuser=x\n[mysqld]\nwait-timeout=144000\nnet-read-timeout=60\nconnect_timeout=60\nport=3306\nmax_allowed_packet=16M\n",
                File.ReadAllText(Path.Combine(bin, "apv.ini")));
            Assert.Contains("--defaults-file=&quot;" + bin + "/apv.ini&quot; MYSQL-T", File.ReadAllText(RegistryFile("MYSQL-T")));
            // The service is still Running afterwards.
            Assert.Contains("Status=Running", File.ReadAllText(Table("MYSQL-T")));
        }

        [Fact]
        public void UpdateIniAddsAMysqlGroupWhereTheIniHasNone()
        {
            string bin = Path.Combine(m_dir, "mysql", "bin");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "my.ini"), "[client]\nport=3306\n[mysqld]\nport=3306\n");
            AddService("MYSQL-N", Path.Combine(bin, "mysqld.exe"), "Running");
            SetImagePath("MYSQL-N", "\"" + bin + "/mysqld.exe\" --defaults-file=\"" + bin + "/my.ini\" MYSQL-N");

            var r = Run("xInstallService.exe", "updateini", "MYSQL-N", "x", "my.ini");
            Assert.True(r.ExitCode == 0, r.ToString());
            // Without a [mysql] group, one is appended at the end. [mysqld] had no
            // max_allowed_packet, so 16M is added after the timeouts, and [client] stays as it
            // was.
            Assert.Equal("[client]\nport=3306\n[mysqld]\nwait-timeout=144000\nnet-read-timeout=60\nconnect_timeout=60\nmax_allowed_packet=16M\nport=3306\n[mysql]\nwait_timout=68400\n",
                File.ReadAllText(Path.Combine(bin, "apv.ini")));
        }

        [Fact]
        public void StartDataServerStartsAStoppedServiceAndFailsOnAMissingOne()
        {
            // With no xDataServer file yet, the tool exits 1.
            Assert.Equal(1, Run("StartDataServer.exe").ExitCode);
            AddService("xDataServer", "/opt/ds/DataServer.exe", "Stopped");
            var r = Run("StartDataServer.exe");
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("Status=Running", File.ReadAllText(Table("xDataServer")));
        }

        [Fact]
        public void LabServiceUpdateStopsTheDataServerAndRefreshesItsBinaries()
        {
            string from = Path.Combine(m_dir, "TorsaLor", "xLab", "DataServer", "bin");
            Directory.CreateDirectory(Path.Combine(from, "sub"));
            Directory.CreateDirectory(Path.Combine(m_dir, "TorsaLor", "xLab", "bin"));
            // The tree models an install under the working folder: xLab/bin holds an empty
            // xLab.exe, xLab/DataServer/bin holds the new files including a subfolder, and
            // xDataServer/bin holds the old binary.
            File.WriteAllText(Path.Combine(m_dir, "TorsaLor", "xLab", "bin", "xLab.exe"), "");
            File.WriteAllText(Path.Combine(from, "DataServer.exe"), "new");
            File.WriteAllText(Path.Combine(from, "sub", "a.cfg"), "cfg");
            string to = Path.Combine(m_dir, "TorsaLor", "xDataServer", "bin");
            Directory.CreateDirectory(to);
            File.WriteAllText(Path.Combine(to, "DataServer.exe"), "old");
            AddService("xDataServer", "/opt/old/DataServer.exe", "Running");
            SetImagePath("xDataServer", "/opt/old/DataServer.exe");

            var r = Run("xLabServiceUpdate.exe");
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Contains("Status=Stopped", File.ReadAllText(Table("xDataServer")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(to, "DataServer.exe")));
            Assert.Equal("cfg", File.ReadAllText(Path.Combine(to, "sub", "a.cfg")));
            // The > and < around the value pin the whole ImagePath to this relative path, which
            // replaces /opt/old/DataServer.exe.
            Assert.Contains(">TorsaLor/xDataServer/bin/DataServer.exe<", File.ReadAllText(RegistryFile("xDataServer")));
        }
    }
}
