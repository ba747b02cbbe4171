/*
 * Resolves the single host argument, tries to bind TCP ports 3306 to 3309 on its first address,
 * and exits with the first port that binds as the exit code; 10001 means none bound, 10002 a wrong
 * argument count.
 */
using System;
using Logging;
using System.Net;
using System.Net.Sockets;

namespace checkMySQL
{
    class Program
    {
        static void Main(string[] args)
        {
            uLogging log = new uLogging();
            try
            {
                if(args.Length != 1)
                {
                    log.log("Incorrect number of arguments passes to function");
                    Environment.Exit(10002);
                }
                string hostname = args[0];
                int Port;
                IPAddress[] addresslist = Dns.GetHostAddresses(hostname);
                IPAddress ipa = addresslist[0];
                log.log("Checking for free port between 3306 and 3309");
                for (Port=3306; Port < 3310; Port++)
                {
                    if(CheckPortUsage(ipa,Port))
                    {
                        log.log("Free Port Found: " + Port.ToString());
                        // For example, if 3306 fails to bind and 3307 binds, the process exits
                        // with code 3307.
                        Environment.Exit(Port);
                    }
                }
                log.log("No open ports in the range of 3306 to 3309 found");
                Environment.Exit(10001);
            }
            catch(Exception e)
            {
                log.errorExit("EXCEPTION: \n" + e.Message, 1001);
            }
        }

        public static bool CheckPortUsage(IPAddress ipa,int port)
        {
            try
            {
                // Start succeeds only if the port can be bound; stopping at once releases it, and
                // any exception counts as in use.
                TcpListener l = new TcpListener(ipa,port);
                l.Start();
                l.Stop();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
