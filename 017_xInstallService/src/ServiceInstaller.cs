using System.Collections.Generic;

namespace xInstallService
{
    /// <summary>
    /// The service calls of this tool. Program.cs imports both System.ServiceProcess and xEngine.Framework, each
    /// with a ServiceInstaller; this class, in the tool's own namespace, is the one its calls reach, and it hands
    /// them to xEngine.Framework.ServiceInstaller (failures are thrown as ApplicationException).
    /// </summary>
    public static class ServiceInstaller
    {
        public static bool ServiceIsInstalled(string serviceName_)
        {
            return xEngine.Framework.ServiceInstaller.ServiceIsInstalled(serviceName_);
        }

        public static void Install(string serviceName_, string displayName_, string fileName_, string arguments_, bool start_)
        {
            xEngine.Framework.ServiceInstaller.Install(serviceName_, displayName_, fileName_, arguments_, start_);
        }

        public static void Uninstall(string serviceName_)
        {
            xEngine.Framework.ServiceInstaller.Uninstall(serviceName_);
        }

        public static void StartService(string serviceName_)
        {
            xEngine.Framework.ServiceInstaller.StartService(serviceName_);
        }

        public static void StopService(string serviceName_)
        {
            xEngine.Framework.ServiceInstaller.StopService(serviceName_);
        }

        public static string ServicePath(string serviceName_)
        {
            return xEngine.Framework.ServiceInstaller.ServicePath(serviceName_);
        }

        public static List<xEngine.Framework.APService> ServiceList(string prefix_)
        {
            return xEngine.Framework.ServiceInstaller.ServiceList(prefix_);
        }
    }
}
