// Stand-in for System.ServiceProcess.ServiceController and ServiceControllerStatus (the framework's talk to the
// Windows service manager and throw NotImplementedException under Mono). Reads and changes the service table
// of ServiceTable; the members are those the parts call, with the framework's exceptions.
using System;
using System.Linq;
using System.Threading;
using ServiceManager;

namespace System.ServiceProcess
{
    /// <summary>
    /// Keeps no state but the name: each member reads or writes that service's ServiceTable file.
    /// Status is read afresh on every get, unlike the framework, which caches it until Refresh.
    /// Start marks the entry Running at once, with no StartPending and no process started.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        public ServiceController()
        {
        }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; set; }

        public string DisplayName
        {
            get { return Entry().DisplayName; }
        }

        public ServiceControllerStatus Status
        {
            get { return Entry().Status; }
        }

        public static ServiceController[] GetServices()
        {
            return ServiceTable.List().Select(e => new ServiceController(e.Name)).ToArray();
        }

        public void Start()
        {
            var entry = Entry();
            if (entry.Status != ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException("Cannot start service " + ServiceName + ": an instance of the service is already running.");
            }
            entry.Status = ServiceControllerStatus.Running;
            ServiceTable.Write(entry);
        }

        public void Stop()
        {
            var entry = Entry();
            if (entry.Status == ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException("Cannot stop service " + ServiceName + ": the service has not been started.");
            }
            entry.Status = ServiceControllerStatus.Stopped;
            ServiceTable.Write(entry);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        private ServiceEntry Entry()
        {
            var entry = ServiceTable.Read(ServiceName);
            if (entry == null)
            {
                throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
            }
            return entry;
        }
    }
}
