using System;
using System.Collections.Generic;
using System.Threading;
using peldaBex;
using xEngine.Framework;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// Log context of the output jobs (email, hl7): Examples-email.log under TorsaLor/Logs, errors only.
        /// </summary>
        private class EmailLogContext : IProvideLoggerContext
        {
            public string CallerName { get { return "Examples-email"; } }
            public string LogDirectory { get { return "Logs"; } }
            public LL MaxLogLevel { get { return LL.Error; } }
        }

        /// <summary>
        /// email &lt;accession&gt; [connection string]: queues the final report of one sample for the
        /// e-mail device, as the data server does (PrintReportOut.outputReportFinal: the report is
        /// rendered, encrypted with each recipient's password and queued in dsqueue), then sends
        /// the queued e-mails with eMailConnector through the SMTP server of table emailserver and
        /// prints each queue entry's outcome. Exit 0 all sent, 2 otherwise.
        /// </summary>
        public static int Email(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Examples.exe email <accession> [connection string]");
                return 1;
            }
            if (!UseDatabase(args, 2))
                return 2;

            Logger log = new Logger(new EmailLogContext());
            Sample sample = new PatientHelper().readSample(args[1], null);
            eMail device = new eMailHelper().readEmail();
            if (sample.s_id.Get() < 0 || device == null)
            {
                Console.WriteLine(sample.s_id.Get() < 0 ? "no sample " + args[1] : "no e-mail device");
                return 2;
            }
            new PrintReportOut(log).outputReportFinal(sample.s_id.Get(), device, RReportType.Final);

            DSQueueHelper dsq = new DSQueueHelper();
            List<DSQueue> queued = dsq.readQueueList(true).FindAll(q => q.dsq_messagetype == DSQMessageType.Email && q.dsq_status == DSQStatus.New);
            eMailConnector connector = new eMailConnector(log);
            foreach (DSQueue q in queued)
                connector.Add(q);
            // The connector sends one entry at a time on its own thread; wait for the outcomes.
            for (int i = 0; i < 300 && queued.Exists(q => dsq.readDSQueue(q.dsq_id.Get().Value).dsq_status == DSQStatus.New); i++)
                Thread.Sleep(100);
            connector.Stop();

            int failed = 0;
            foreach (DSQueue q in queued)
            {
                DSQueue done = dsq.readDSQueue(q.dsq_id.Get().Value);
                Console.WriteLine("{0} {1}: {2}", done.dsq_id.Get(), done.dsq_status, done.dsq_exceptions.Get().Replace("\n", " "));
                if (done.dsq_status != DSQStatus.Complete)
                    failed++;
            }
            Console.WriteLine("{0} e-mails queued, {1} not sent", queued.Count, failed);
            return queued.Count > 0 && failed == 0 ? 0 : 2;
        }
    }
}
