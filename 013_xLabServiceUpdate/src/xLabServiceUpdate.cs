/*
 * Updates the files of an installed xDataServer Windows service from an xLab installation. It
 * stops when xLab.exe is not found under the Program Files folder. Otherwise, if the service is
 * installed, it stops the service and copies the DataServer bin folder over the xDataServer bin
 * folder. It then sets the service's registry ImagePath to the copied DataServer.exe. All progress
 * and errors go to one shared log.
 */
using System;
using System.Linq;

namespace xLabServiceUpdate
{
    public class xLabServiceUpdate
    {
        private static class Program
        {
            /// <summary>
            /// Shared logger that every step of Main writes to; it is created at the start of Main,
            /// before any check runs.
            /// </summary>
            private static Logging.uLogging m_log;
            private static void Main()
            {

                var programFilesX86Path = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                var commonAppDataPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

                m_log = new Logging.uLogging();
                try
                {
                    m_log.createLog(false);
                    m_log.log("Checking if xLab is installed on this machine");
                    var xLabPath = System.IO.Path.Combine(programFilesX86Path, "TorsaLor", "xLab", "bin");
                    // Exiting with code 0 here treats a machine without xLab as a normal outcome
                    // with nothing to update.
                    if (!xUpdate.Framework.xUpdateHelper.ApplicationExists(xLabPath, "xLab.exe"))
                    {
                        m_log.log("xLab is not installed on this machine");
                        Environment.Exit(0);
                    }
                }
                catch (Exception e)
                {
                    // Failures while creating the log or checking the path go to errorExit with
                    // code 5 rather than the exit code 1 used by the later steps.
                    m_log.errorExit(string.Format("EXCEPTION: \n{0}", e.Message), 5);
                }

                m_log.log("Checking if xDataServer Service is Installed");
                // When the service is not installed, Main simply returns after logging, with no
                // copy and no registry change.
                if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("xDataServer"))
                {
                    m_log.log("xDataServer Service is installed");
                    try
                    {
                        m_log.log("Stopping xDataServer Service");
                        try
                        {
                            // The service is stopped before the copy because a running service
                            // holds its executable files open, and the copy could then fail to
                            // overwrite them.
                            xEngine.Framework.ServiceInstaller.StopService("xDataServer");
                        }
                        catch
                        {
                            m_log.log("Could not Stop xEngine Service");
                            Environment.Exit(1);
                        }

                        string sourceDirectoryName = System.IO.Path.Combine(new string[] { programFilesX86Path, "TorsaLor", "xLab", "DataServer", "bin" });
                        string destinationDirectoryName = System.IO.Path.Combine(new string[] { programFilesX86Path, "TorsaLor", "xDataServer", "bin" });
                        m_log.log("Copying Data from  " + sourceDirectoryName + " To " + destinationDirectoryName);
                        try
                        {
                            xUpdate.Framework.xUpdateHelper.DirectoryCopy(
                                sourceDirectoryName,
                                destinationDirectoryName,
                                true,
                                false
                                );
                        }
                        catch (Exception e)
                        {

                            m_log.log("Copy Directory Exception: " + e.Message);
                            Environment.Exit(1);
                        }
                        finally
                        {
                            m_log.log("Directory Copy Successful");
                        }
                        var datamanagerpath = System.IO.Path.Combine(new string[] { programFilesX86Path, "TorsaLor", "xDataServer", "bin", "DataServer.exe" });
                        // The key is opened writable (second argument true) because SetValue below
                        // needs write access; OpenSubKey returns null if the service key is
                        // absent.
                        using (
                            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey
                                ("SYSTEM\\CurrentControlSet\\Services\\xDataServer", true))
                        {
                            if (rk != null)
                            {
                                // ImagePath is the executable path the Windows service control
                                // manager launches, so the service will now start from the copied
                                // folder.
                                rk.SetValue(@"ImagePath", datamanagerpath);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Errors in this block are logged with their stack trace but not rethrown,
                        // so Main still returns normally.
                        m_log.log("Exception:");
                        m_log.log("    " + e.Message);
                        m_log.log(" StackTrace " + e.StackTrace);
                    }
                }
            }
        }
    }
}
