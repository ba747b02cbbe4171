/*
 * Starts the Windows service named "xDataServer" if it is stopped, waits up to 30 seconds for it
 * to run, and reports any failure through uLogging.errorExit with code 1.
 */
using System;
using System.ServiceProcess;
using Logging;
namespace StartDataServer
{
    class Program
    {
        static void Main(string[] args)
        {
            ServiceController DataService = new ServiceController();
            DataService.ServiceName = "xDataServer";
            TimeSpan timeout = TimeSpan.FromSeconds(30);
            uLogging ulog = new uLogging();
            try
            {
                ulog.log("Starting DataServer Service");
                // Any status other than Stopped, such as Running or a pending state, skips the
                // start but still reaches Exit(0).
                if (DataService.Status == ServiceControllerStatus.Stopped)
                {
                    DataService.Start();
                    // If Running isn't reached within the timeout, this throws a TimeoutException,
                    // which the general handler below catches.
                    DataService.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
            }
            catch (System.InvalidOperationException e2)
            {
                // ServiceController raises this when the service isn't installed or can't be
                // started.
                ulog.errorExit("InvalidOperationException: \n" + e2.Message, 1);
            }
            catch (Exception e)
            {
                ulog.errorExit("EXCEPTION: \n" + e.Message, 1);
            }
            Environment.Exit(0);
        }
    }
}
