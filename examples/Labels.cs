using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using peldaBex;
using xEngine.Framework;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// labels &lt;accession&gt; &lt;label printer alias&gt; [connection string]: prints the labels of one
        /// sample's cups as the application does on a workstation whose label printer is the one
        /// named (LabelHelper.printSampleLabels: each container's label script, the instrument's or
        /// the default one, in ZPL), and prints the label text as the printer got it: from the
        /// printer stand-in's spool for a local printer, from the xwmPrint queued in dsqueue for a
        /// remote one. Exit 0 printed, 2 no sample, no label or a script error.
        /// </summary>
        public static int Labels(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Examples.exe labels <accession> <label printer alias> [connection string]");
                return 1;
            }
            if (!UseDatabase(args, 3))
                return 2;

            PatientHelper ph = new PatientHelper();
            if (ph.readSample(args[1], null).s_id.Get() < 0)
            {
                Console.WriteLine("no sample " + args[1]);
                return 2;
            }
            // The workstation's settings: labels switched on, its label printer, its own id.
            GlobalData.Instance.xClientFlags = GlobalData.Instance.XLABELS;
            GlobalData.Instance.xClientLabelPrinter = args[2];
            GlobalData.Instance.xLabGUID = Guid.NewGuid().ToString();

            LabelHelper labels = new LabelHelper(LabelHelper.LabelState.Print);
            labels.fThisPatient = ph.readBySample(args[1]);
            labels.fThisSample = labels.fThisPatient.samplist[0];
            xLabelPrinter printer = labels.getLabelPrinter();
            string spool = Path.Combine(Environment.GetEnvironmentVariable(Printer.Spooler.SpoolVariable) ?? ".", printer.device.dev_name.Get() ?? "default");
            List<string> spooled = Directory.Exists(spool) ? Directory.GetFiles(spool).ToList() : new List<string>();
            DSQueueHelper dsq = new DSQueueHelper();
            List<int?> queued = dsq.readQueueList(true).Select(q => q.dsq_id.Get()).ToList();

            List<LabelsToPrint> scripts;
            string error = labels.printSampleLabels(out scripts);
            Console.WriteLine("{0} to {1} printer {2}", args[1], printer.device.dev_location, printer.device.dev_name.Get());
            int count = 0;
            foreach (string file in Directory.Exists(spool) ? Directory.GetFiles(spool).Except(spooled).OrderBy(f => f) : Enumerable.Empty<string>())
            {
                Console.Write(File.ReadAllText(file));
                count++;
            }
            foreach (DSQueue q in dsq.readQueueList(true).Where(q => q.dsq_messagetype == DSQMessageType.Label && !queued.Contains(q.dsq_id.Get())))
            {
                xwmPrint print = (xwmPrint)QueuedMessage(q);
                Console.WriteLine("xwmPrint {0} to {1}:", q.dsq_status, q.dsq_destdevice.Get());
                Console.Write(print.StringBlob);
                count++;
            }
            if (error.Trim() != string.Empty)
                Console.WriteLine(error.Trim());
            Console.WriteLine("{0} labels", count);
            return count > 0 && error.Trim() == string.Empty ? 0 : 2;
        }
    }
}
