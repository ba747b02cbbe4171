using System;
using System.Collections.Generic;
using System.Text;
using peldaBex;
using xEngine.Framework;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// hl7 &lt;accession&gt; &lt;host device id&gt; [connection string]: queues the final results of one
        /// sample for a host, as the data server does (PrintReportOut.outputReportFinal: a results
        /// host gets an HL7 ORU^R01 with the rendered report embedded, a billing host a DFT^P03, an
        /// ADT host an ADT message, queued in dsqueue as a wire message), and prints the HL7 text of
        /// each queued message. Exit 0 queued, 2 nothing queued.
        /// </summary>
        public static int Hl7(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Examples.exe hl7 <accession> <host device id> [connection string]");
                return 1;
            }
            if (!UseDatabase(args, 3))
                return 2;

            Sample sample = new PatientHelper().readSample(args[1], null);
            Host host = new HostHelper().readHostByDevid(int.Parse(args[2]));
            if (sample.s_id.Get() < 0 || host == null)
            {
                Console.WriteLine(sample.s_id.Get() < 0 ? "no sample " + args[1] : "no host for device " + args[2]);
                return 2;
            }
            List<DSQueue> queued = new PrintReportOut(new Logger(new EmailLogContext())).outputReportFinal(sample.s_id.Get(), host, RReportType.Final);
            int count = 0;
            foreach (DSQueue dsq in queued ?? new List<DSQueue>())
            {
                if (dsq == null)
                    continue;
                xWireMessageBase xwm = QueuedMessage(dsq);
                Console.WriteLine("{0} {1} to {2}:", xwm.GetType().Name, dsq.dsq_status, dsq.dsq_destdevice.Get());
                Console.WriteLine(Encoding.UTF8.GetString(xwm.BinaryBlob).Replace("\r", Environment.NewLine));
                count++;
            }
            return count > 0 ? 0 : 2;
        }
    }
}
