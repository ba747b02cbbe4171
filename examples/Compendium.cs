using System;
using System.IO;
using peldaBex;
using xEngine.Framework;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// compendium &lt;out folder&gt; [connection string]: builds the web portal compendium of the
        /// first xPortalClient with BuildCompendium.CreateCompendium, from the LIS database (the
        /// connection string given, else the one of TorsaLor/xLab/xLab.xml), and writes it as
        /// &lt;out folder&gt;/Compendium.dat, the file 016_xPortalInstallUI imports.
        /// </summary>
        public static int Compendium(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Examples.exe compendium <out folder> [connection string]");
                return 1;
            }
            if (!UseDatabase(args, 2))
                return 2;

            var clients = new xPortalHelper().ReadxPortalClients();
            if (clients.Count == 0)
            {
                Console.WriteLine("no xPortalClient rows");
                return 2;
            }
            xPortalClient client = clients[0];
            GlobalData.Instance.xLabGUID = Guid.NewGuid().ToString();

            xwmInfoResponse info = new BuildCompendium().CreateCompendium(client.ClientUid, client.ServerUid);
            Directory.CreateDirectory(args[1]);
            string file = Path.Combine(args[1], "Compendium.dat");
            File.WriteAllBytes(file, info);
            Console.WriteLine("client {0}: {1} tests, {2} billing types, {3} ICD codes, {4} medications, {5} races, {6} relationships, {7} physicians",
                client.ClientId, info.OrderableTests.Count, info.BillingType.Count, info.Icd.Count, info.medications.Count,
                info.Races.Count, info.Relationships.Count, info.AuthorizedPhysicians.Count);
            Console.WriteLine("wrote " + file);
            return 0;
        }
    }
}
