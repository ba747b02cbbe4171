using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace xEngine.Framework
{
    /// <summary>
    /// A service as ServiceInstaller.ServiceList reports it.
    /// </summary>
    public class APService
    {
        public string name;
        public string displayname;
        public string exepath;
    }

    /// <summary>
    /// Installs, removes, starts and stops Windows services through the service manager (its stand-in in
    /// stubs/ServiceManager where the OS is not Windows). Every failure is thrown as ApplicationException.
    /// </summary>
    public static class ServiceInstaller
    {
        private static readonly TimeSpan m_timeout = TimeSpan.FromSeconds(30);

        public static bool ServiceIsInstalled(string serviceName_)
        {
            return Call(() => ServiceController.GetServices().Any(s => s.ServiceName == serviceName_));
        }

        /// <summary>
        /// Starts the service unless it runs already and waits until it is running.
        /// </summary>
        public static void StartService(string serviceName_)
        {
            Call(() =>
            {
                var sc = new ServiceController(serviceName_);
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                }
                sc.WaitForStatus(ServiceControllerStatus.Running, m_timeout);
                return true;
            });
        }

        /// <summary>
        /// Stops the service unless it is stopped already and waits until it has stopped.
        /// </summary>
        public static void StopService(string serviceName_)
        {
            Call(() =>
            {
                var sc = new ServiceController(serviceName_);
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    return true;
                }
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                }
                sc.WaitForStatus(ServiceControllerStatus.Stopped, m_timeout);
                return true;
            });
        }

        /// <summary>
        /// Registers fileName_ (started with arguments_) as the service serviceName_; start_ starts it at once.
        /// </summary>
        public static void Install(string serviceName_, string displayName_, string fileName_, string arguments_, bool start_)
        {
            Call(() =>
            {
#if SERVICE_STANDIN
                ServiceManager.ServiceTable.Install(serviceName_, displayName_, fileName_, arguments_);
#else
                Sc(string.Format("create \"{0}\" binPath= \"\\\"{1}\\\" {2}\" DisplayName= \"{3}\" start= auto",
                    serviceName_, fileName_, arguments_, displayName_));
#endif
                return true;
            });
            if (start_)
            {
                StartService(serviceName_);
            }
        }

        /// <summary>
        /// Stops the service and removes it from the service manager.
        /// </summary>
        public static void Uninstall(string serviceName_)
        {
            StopService(serviceName_);
            Call(() =>
            {
#if SERVICE_STANDIN
                ServiceManager.ServiceTable.Uninstall(serviceName_);
#else
                Sc(string.Format("delete \"{0}\"", serviceName_));
#endif
                return true;
            });
        }

        /// <summary>
        /// The folder of the service's executable.
        /// </summary>
        public static string ServicePath(string serviceName_)
        {
            return Call(() => Path.GetDirectoryName(ExePath(serviceName_)));
        }

        /// <summary>
        /// The installed services whose names start with prefix_.
        /// </summary>
        public static List<APService> ServiceList(string prefix_)
        {
            return Call(() => ServiceController.GetServices()
                .Where(s => s.ServiceName.StartsWith(prefix_))
                .Select(s => new APService { name = s.ServiceName, displayname = s.DisplayName, exepath = ExePath(s.ServiceName) })
                .ToList());
        }

        private static string ExePath(string serviceName_)
        {
#if SERVICE_STANDIN
            var entry = ServiceManager.ServiceTable.Read(serviceName_);
            if (entry == null)
            {
                throw new InvalidOperationException("Service " + serviceName_ + " was not found on computer '.'.");
            }
            return entry.ExePath;
#else
            // ImagePath holds the command line: a quoted executable, or one ending in .exe, then the arguments.
            var image = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + serviceName_, "ImagePath", null);
            if (image == null)
            {
                throw new InvalidOperationException("Service " + serviceName_ + " was not found on computer '.'.");
            }
            if (image.StartsWith("\""))
            {
                return image.Substring(1, image.IndexOf('"', 1) - 1);
            }
            int exe = image.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe < 0 ? image : image.Substring(0, exe + 4);
#endif
        }

#if !SERVICE_STANDIN
        private static void Sc(string arguments_)
        {
            var psi = new ProcessStartInfo("sc.exe", arguments_) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException(output.Trim());
                }
            }
        }
#endif

        private static T Call<T>(Func<T> action_)
        {
            try
            {
                return action_();
            }
            catch (ApplicationException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.Message, e);
            }
        }
    }
}
