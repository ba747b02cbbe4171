/*
 * Command-line tool that installs, uninstalls, starts and stops Windows services through xEngine's
 * ServiceInstaller. The first argument picks the command and the second names the service. Main
 * logs the arguments, then dispatches on the command. A failing step hands its message and a
 * step-specific code to the shared logger's errorExit, and a normal run ends with
 * Environment.Exit(ret). The updateini command chains the helpers: it stops the service, rewrites
 * an ini file through UpdateIni and InsertOrReplace into apv.ini beside it, points the service's
 * registry ImagePath at that file through UpdateMySqlIni, and then starts the service again.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.ServiceProcess;
using System.Text;
using System.Security.Principal;
using System.IO;
using Microsoft.Win32;
using xEngine.Framework;
using ServiceInstaller = xEngine.Framework.ServiceInstaller;

namespace xInstallService
{

    class Program
    {
        /// <summary>
        /// Exit code passed to Environment.Exit at the end of Main. It stays 0 unless install finds
        /// the service already present, which sets it to 2.
        /// </summary>
        static int ret = 0;
        /// <summary>
        /// Logger shared by Main and UpdateMySqlIni. Main assigns it first, so UpdateMySqlIni
        /// depends on Main having run.
        /// </summary>
        static Logging.uLogging m_log;

        static void Main(string[] args)
        {
            m_log = new Logging.uLogging();
            try
            {
                m_log.createLog(false);

                // Every command reads args[1] as the service name, so fewer than two arguments
                // exits with code 1.
                if (args.Length < 2)
                {
                    m_log.logDebug("Incorrect number of Arguments");
                    Environment.Exit(1);
                }

                int i = 0;
                // Arguments are gathered into one text block, one "Arg[n] value" line each, so a
                // single debug entry shows the whole command line.
                var sb = new StringBuilder(4096);
                foreach (var arg in args)
                {
                    sb.Append("Arg[" + i.ToString() + "] " + arg + "\n");
                    i++;

                }
                m_log.logDebug(sb.ToString());

                m_log.logDebug("Processing Command: " + args[0]);

            }
            catch (Exception e)
            {
                m_log.errorExit(e.Message, 5);
            }

            try
            {
                // Command matching is exact and case-sensitive; an unknown command falls to
                // default and exits with ret, normally 0.
                switch (args[0])
                {
                    case "install":

                        // install reads args[1] through args[4], so it needs five arguments.
                        if(args.Length < 5)
                        {
                            m_log.log("Incorrect number of Arguments");
                            Environment.Exit(1);
                        }

                        // Verify that the passed in service name has not already been installed
                        try
                        {
                            m_log.log("Checking if Service already " + args[1] + " installed");
                            if (ServiceInstaller.ServiceIsInstalled(args[1]))
                            {
                                m_log.log("Service" + args[1] + "Already installed");
                                ret = 2;
                                // This break leaves the switch, skipping install and start, so
                                // Environment.Exit returns 2 for a service that is already
                                // installed.
                                break;
                            }
                        }
                        catch (ApplicationException ae)
                        {
                            m_log.errorExit("EXCEPTION: install-  \n " + ae.Message, 5);
                        }

                        try
                        {
                            m_log.log("Installing " + args[1] + " Service" );
                            // Arguments 1 to 4 are passed to Install unchanged and in order.
                            ServiceInstaller.Install(args[1], args[2], args[3], args[4], false);
                            m_log.log("Service Install Successful");

                        }
                        catch (ApplicationException se)
                        {
                            m_log.errorExit("EXCEPTION: install-  \n " + se.Message, 3);
                        }

                        // Start the service just installed
                        try
                        {
                            m_log.log("Starting " + args[1] + " Service" );
                            // The service is started right after it is installed. A start failure
                            // reports code 4, distinct from 3 for an install failure, so callers
                            // can tell which step failed.
                            ServiceInstaller.StartService(args[1]);
                            m_log.log("Service " + args[1] + " Started");
                        }
                        catch (ApplicationException sc)
                        {
                            m_log.errorExit("EXCEPTION: install-  \n " + sc.Message, 4);
                        }

                        break;

                    case "uninstall":
                        try
                        {
                            m_log.log("Stopping and un-installing " + args[1] + " Service");
                            
                            ServiceInstaller.Uninstall(args[1]);
                            m_log.log("Un-install successful");
                        }
                        catch (ApplicationException ue)
                        {
                            m_log.errorExit("EXCEPTION: ininstall-  \n " + ue.Message, 2);
                        }
                        break;

                   
                    case "stop":
                        try
                        {
                            m_log.log("Stopping " + args[1] + " Service");

                            ServiceInstaller.StopService(args[1]);
                            m_log.log("Service Stopped");
                        }
                        catch (ApplicationException ae)
                        {
                            m_log.errorExit("EXCEPTION: stop-  \n " + ae.Message, 2);
                        }
                        break;

                    case "start":
                        try
                        {
                            m_log.log("Starting " + args[1] + " Service");
                            ServiceInstaller.StartService(args[1]);
                            m_log.log("Service Started");
                        }
                        catch (ApplicationException se)
                        {
                            m_log.errorExit("EXCEPTION: start-  \n " + se.Message, 2);
                        }
                        break;

                    case "updateini":
                        // updateini reads args[3] as an ini file name, resolved relative to the
                        // directory that ServicePath returns for the service.
                        if (args.Length < 4)
                        {
                            m_log.errorExit("Incorrect number of Arguments", 1);
                        }

                        var servicePath = ServiceInstaller.ServicePath(args[1]);
                        var iniPath = Path.Combine(servicePath, args[3]);

                        m_log.log("Checking for " + iniPath);
                        if (!File.Exists(iniPath))
                        {
                            m_log.errorExit("my,ini does not exist", 6);
                        }

                        // Stop Service
                        try
                        {
                            m_log.log("Stopping " + args[1] + " Service");
                            ServiceInstaller.StopService(args[1]);
                            m_log.log("Service Stopped");
                        }
                        catch (ApplicationException se)
                        {
                            m_log.errorExit("EXCEPTION: stop-  \n " + se.Message, 2);
                        }
                        // Update INI
                        try
                        {
                            m_log.log("Updating my.ini from " + iniPath);
                            string iniOut;
                            int iniRet = UpdateIni(iniPath, out iniOut);
                            // The source ini is left untouched. The rewritten text goes to apv.ini
                            // in the same directory, replacing any file already there.
                            iniPath = Path.Combine(servicePath, "apv.ini");
                            m_log.log("Writing " + iniPath);
                            File.WriteAllText(iniPath, iniOut);
                        }
                        catch (Exception ae)
                        {
                            m_log.errorExit("EXCEPTION: stop-  \n " + ae.Message, 2);
                        }

                        // Update Service Path
                        m_log.log("Updating Registry for " + args[1]);
                        // The name must match the apv.ini file just written, because this is the
                        // name placed into the service's ImagePath.
                        int updateRet = UpdateMySqlIni(args[1], "apv.ini");
                        // A non-zero result means no installed service has this name.
                        if (updateRet != 0)
                        {
                            m_log.errorExit("EXCEPTION: updateini-  \n Failed to update", 6);
                        }

                        // Start Service
                        try
                        {
                            m_log.log("Starting " + args[1] + " Service");
                            ServiceInstaller.StartService(args[1]);
                            m_log.log("Service Started");
                        }
                        catch (ApplicationException se)
                        {
                            m_log.errorExit("EXCEPTION: start-  \n " + se.Message, 2);
                        }
                        break;

                    case "stoppath":
                        // args[3] is read outside the inner try, so with fewer than four arguments
                        // the IndexOutOfRangeException reaches the outer catch and exits with code
                        // 5.
                        m_log.log("Stopping AP Service using " + args[3] + " Path");
                        try
                        {
                            // Only services returned for the "AP-" filter are checked. Each one
                            // whose exepath equals args[3] exactly (ordinal, case-sensitive) is
                            // stopped, so several services may stop, or none.
                            List<APService> serviceList = ServiceInstaller.ServiceList("AP-");
                            foreach(APService service in serviceList)
                            {
                                if(service.exepath == args[3])
                                {
                                    m_log.log( "Stopping " + service.displayname);
                                    ServiceInstaller.StopService(service.name);
                                    m_log.log(service.displayname + " Stopped");
                                }
                            }
                        }
                        catch (ApplicationException se)
                        {
                            m_log.errorExit("EXCEPTION: stoppath-stopping  \n " + se.Message, 2);
                        }
                        catch (Exception e)
                        {
                            // Errors other than ApplicationException are reported with code 5
                            // instead of 2.
                            m_log.errorExit("EXCEPTION: stoppath-stopping  \n " + e.Message, 5);
                        }
                        break;

                    default: break;
                }
                Environment.Exit(ret);
            }
            catch (Exception e)
            {
                m_log.errorExit("EXCEPTION: unknown- \n " + e.Message, 5);
            }
        }


        /// <summary>
        /// Scan INI file for [mysqld] section and insert the runtime parameters needed by xEngine
        /// </summary>
        /// <returns>0 if update succeeds, error code otherwise.</returns>
        public static int UpdateIni(string iniPath, out string newini)
        {
            /* Load the file, get the line number for [mysqld] */
            string[] lines = File.ReadAllLines(iniPath);
            // The lines are copied into a List so that keys can be inserted at arbitrary
            // positions.
            List<string> list = new List<string>(lines);

            // FindIndex returns -1 when the section header is absent, so a [mysql] header is
            // appended at the end of the file and the key goes under it. Header matching is exact,
            // so a header with surrounding spaces counts as absent.
            int mysqlLine = list.FindIndex(x => x == "[mysql]");
            if (mysqlLine < 0)
            {
                list.Add("[mysql]");
                mysqlLine = list.Count - 1;
            }
            InsertOrReplace(mysqlLine + 1, list, "wait_timout", "68400");

            // This index is looked up only after the [mysql] edits, because those can insert or
            // append lines and shift it. If [mysqld] is absent, FindIndex gives -1, the offset
            // becomes 0, and the four keys below go at the top of the file, before any section
            // header.
            int myLine = list.FindIndex(x => x == "[mysqld]");

            // Each new key is inserted directly after the header. Keys that were all missing
            // therefore end up in reverse call order: wait-timeout, net-read-timeout,
            // connect_timeout, max_allowed_packet.
            InsertOrReplace(myLine + 1, list, "max_allowed_packet", "16M");

            InsertOrReplace(myLine + 1, list, "connect_timeout", "60");
            InsertOrReplace(myLine + 1, list, "net-read-timeout", "60");
            InsertOrReplace(myLine + 1, list, "wait-timeout", "144000");

            // Lines are joined with Environment.NewLine, including one after the last line.
            StringBuilder newfile = new StringBuilder();
            foreach (string line in list)
            {
                newfile.Append(line).Append(Environment.NewLine);
            }

            newini = newfile.ToString();

            // The shown code always returns 0; read failures surface as exceptions to the caller's
            // catch.
            return 0;
        }

        /// <summary>
        /// Searches the whole list, not just the section starting at offset_, so a key found under
        /// any section is replaced in place; only a missing key is inserted at offset_. For
        /// example, "max_allowed_packet=4M" becomes "max_allowed_packet=16M", but
        /// "max_allowed_packet = 4M" with spaces does not match, and a second line is inserted.
        /// </summary>
        public static void InsertOrReplace(int offset_, List<string> list_, string itm_, string value_)
        {
            var str = itm_ + "=" + value_;
            // A line matches either as the bare key or as "key=" followed by anything; the null
            // check guards StartsWith.
            var index = list_.FindIndex(x => x == itm_ || (x != null && x.StartsWith(itm_ + "=")));
            if (index < 0)
            {
                list_.Insert(offset_, str);
            }
            else
            {
                list_[index] = str;
            }
        }

        /// <summary>
        /// Update Registry with new ini path
        /// </summary>
        /// <returns>0 if ini path is updated, otherwise error</returns>
        public static int UpdateMySqlIni(string serviceName, string ini_)
        {
            bool found = false;
            // This is a snapshot of the services installed at the moment of the call.
            System.ServiceProcess.ServiceController[] services = System.ServiceProcess.ServiceController.GetServices();
            try
            {
                m_log.log("Check for " + serviceName);
                foreach (System.ServiceProcess.ServiceController sc1 in services)
                {
                    // The service name comparison is ordinal and case-sensitive.
                    if (sc1.ServiceName == serviceName)
                    {

                        m_log.log("Found: " + serviceName);
                        found = true;
                        // Replace my.ini in the service's ImagePath with the new ini file
                        string RegPath = string.Empty;
                        m_log.log("Getting Registry Entry for: " + serviceName);
                        // Registry.GetValue returns the default "None" when the key exists but has
                        // no ImagePath value. That string lacks "my.ini", so nothing is written.
                        var value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" +
                            sc1.ServiceName, "ImagePath", "None");
                        m_log.log("Registry Image: " + (string)value);
                        // Replace substitutes every occurrence, case-sensitively. For example,
                        // "--defaults-file=...\my.ini" becomes "--defaults-file=...\apv.ini". If
                        // ImagePath has no "my.ini", nothing changes, yet found is already true
                        // and 0 is returned.
                        if (((string)value).Contains("my.ini"))
                        {
                            value = ((string)value).Replace("my.ini", ini_);
                            m_log.log(string.Format("Updating Registry: {0}",value));
                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" +
                                sc1.ServiceName, "ImagePath", value);
                            // Stops scanning after the first service whose ImagePath was
                            // rewritten.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_log.errorExit("Registry Exception: " + e.Message, 6);
            }
            // -1 means no service had the name, which Main reports with code 6.
            if (!found)
            {
                return -1;
            }
            return 0;
        }

    }
}
