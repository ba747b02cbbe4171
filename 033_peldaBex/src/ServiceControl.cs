/*
 * Queries, starts, stops and restarts Windows services by name through ServiceController, waiting
 * up to the given number of milliseconds for the target state. Every failure is rethrown as a
 * plain Exception carrying only the original message.
 */
using System;
using System.ServiceProcess;

namespace peldaBex;
public class ServiceControl
{
    public ServiceStatus Status(string serviceName)
    {
        try
        {
            System.ServiceProcess.ServiceController sc = new ServiceController(serviceName);
            // Paused and the pause or continue pending states fall to default and give none.
            switch (sc.Status)
            {
                case ServiceControllerStatus.Stopped:
                    return ServiceStatus.Stopped;
                case ServiceControllerStatus.Running:
                    return ServiceStatus.Running;
                case ServiceControllerStatus.StopPending:
                case ServiceControllerStatus.StartPending:
                    return ServiceStatus.Pending;
                default:
                    return ServiceStatus.none;
            }
        }
        catch (Exception e)
        {
            throw new Exception(e.Message.ToString());
        }
    }

    public void Stop(string serviceName, int timeoutMilliseconds)
    {
        ServiceController service = new ServiceController(serviceName);
        try
        {
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
            service.Stop();
            // WaitForStatus throws when the timeout passes before the service reaches Stopped, and
            // the catch rethrows that.
            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
        }
        catch (Exception e)
        {
            throw new Exception(e.Message.ToString());
        }
    }

    public void Start(string serviceName, int timeoutMilliseconds)
    {
        ServiceController service = new ServiceController(serviceName);
        try
        {
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, timeout);
        }
        catch (Exception e)
        {
            throw new Exception(e.Message.ToString());
        }
    }

    public void Restart(string serviceName, int timeoutMilliseconds)
    {
        ServiceController service = new ServiceController(serviceName);
        try
        {
            // Stop and start share a single time budget. Example: a 30000 ms total with the stop
            // taking 12000 ms leaves 18000 ms for the start.
            int millisec1 = Environment.TickCount;
            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

            // count the rest of the timeout
            int millisec2 = Environment.TickCount;
            timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));

            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, timeout);
        }
        catch (Exception e)
        {
            throw new Exception(e.Message.ToString());
        }
    }
}
