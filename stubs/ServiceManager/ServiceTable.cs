// Stand-in for the Windows service manager's service database, for machines that have none.
// Replaces what the service control manager keeps (name, display name, executable, start arguments, state):
// one file <name>.service per service, lines key=value, in the folder named by the environment variable
// SERVICE_MANAGER_DIR (default <CommonApplicationData>/ServiceManager). Starting a service only marks it Running.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace ServiceManager
{
    public class ServiceEntry
    {
        public string Name;
        public string DisplayName;
        public string ExePath;
        public string Arguments;
        public ServiceControllerStatus Status = ServiceControllerStatus.Stopped;
    }

    public static class ServiceTable
    {
        public static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("SERVICE_MANAGER_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceManager");
                }
                return dir;
            }
        }

        private static string FileOf(string name_)
        {
            return Path.Combine(Folder, name_ + ".service");
        }

        /// <summary>
        /// The service's entry, or null when no service has this name.
        /// </summary>
        public static ServiceEntry Read(string name_)
        {
            var file = FileOf(name_);
            if (string.IsNullOrEmpty(name_) || !File.Exists(file))
            {
                return null;
            }
            var entry = new ServiceEntry { Name = name_ };
            foreach (var line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                var value = line.Substring(eq + 1);
                switch (line.Substring(0, eq).Trim())
                {
                    case "DisplayName": entry.DisplayName = value; break;
                    case "ExePath": entry.ExePath = value; break;
                    case "Arguments": entry.Arguments = value; break;
                    case "Status": entry.Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), value.Trim()); break;
                }
            }
            return entry;
        }

        public static void Write(ServiceEntry entry_)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(FileOf(entry_.Name), new[]
            {
                "DisplayName=" + entry_.DisplayName,
                "ExePath=" + entry_.ExePath,
                "Arguments=" + entry_.Arguments,
                "Status=" + entry_.Status
            });
        }

        public static List<ServiceEntry> List()
        {
            if (!Directory.Exists(Folder))
            {
                return new List<ServiceEntry>();
            }
            return Directory.GetFiles(Folder, "*.service").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Read(Path.GetFileNameWithoutExtension(f))).ToList();
        }

        /// <summary>
        /// Adds a stopped service; a name already taken fails as the service manager does.
        /// </summary>
        public static void Install(string name_, string displayName_, string exePath_, string arguments_)
        {
            if (Read(name_) != null)
            {
                throw new InvalidOperationException("The specified service already exists: " + name_);
            }
            Write(new ServiceEntry { Name = name_, DisplayName = displayName_, ExePath = exePath_, Arguments = arguments_ });
        }

        public static void Uninstall(string name_)
        {
            if (Read(name_) == null)
            {
                throw new InvalidOperationException("The specified service does not exist as an installed service: " + name_);
            }
            File.Delete(FileOf(name_));
        }
    }
}
