using System;
using System.Collections.Generic;
using System.IO;
using peldaBex;
using xEngine.Framework;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// Log context of the fax, print and portal jobs: Examples-output.log under TorsaLor/Logs, errors only.
        /// </summary>
        private class OutputLogContext : IProvideLoggerContext
        {
            public string CallerName { get { return "Examples-output"; } }
            public string LogDirectory { get { return "Logs"; } }
            public LL MaxLogLevel { get { return LL.Error; } }
        }

        /// <summary>
        /// fax|print &lt;accession&gt; &lt;device id&gt; [connection string]: outputs the final report of
        /// one sample to a fax device or a report printer as the data server does
        /// (PrintReportOut.outputReportFinal). A fax is queued in faxque for each validated fax
        /// contact (FaxReportOut) and read back with FaxQueueModel through the query server; a
        /// report is spooled to the printer of the device's name (stubs/Printer), or for a remote
        /// printer queued in dsqueue as an xwmResults carrying the PDF. Exit 0 output,
        /// 2 no sample, no such device, nothing output (sample not ready, no validated fax number).
        /// </summary>
        public static int Output(string[] args)
        {
            int devid;
            if (args.Length < 3 || !int.TryParse(args[2], out devid))
            {
                Console.WriteLine("usage: Examples.exe fax|print <accession> <device id> [connection string]");
                return 1;
            }
            if (!UseDatabase(args, 3))
                return 2;

            Sample sample = new PatientHelper().readSample(args[1], null);
            xDeviceHelper dh = new xDeviceHelper();
            object device = args[0] == "fax"
                ? (object)dh.readFaxPrinterAll().Find(f => f.fax_devid.Get() == devid)
                : dh.readReportPrinter(devid, false);
            if (sample.s_id.Get() < 0 || device == null)
            {
                Console.WriteLine(sample.s_id.Get() < 0 ? "no sample " + args[1] : "no " + args[0] + " device " + devid);
                return 2;
            }
            List<int?> before = args[0] == "fax" ? FaxQueueModel.Read().ConvertAll(q => q.idx) : null;
            // The lab instance GUID the application sets at start; the printer output sends under it.
            GlobalData.Instance.xLabGUID = Guid.NewGuid().ToString();
            List<DSQueue> queued = new PrintReportOut(new Logger(new OutputLogContext())).outputReportFinal(sample.s_id.Get(), device, RReportType.Final);
            if (queued == null && args[0] == "print")
            {
                Console.WriteLine("sample " + args[1] + " is not ready for a final report");
                return 2;
            }

            if (args[0] == "fax")
            {
                // The fax overload queues in faxque and returns null whether or not it queued.
                List<FaxQueueDto> faxes = FaxQueueModel.Read().FindAll(q => !before.Contains(q.idx));
                foreach (FaxQueueDto q in faxes)
                    Console.WriteLine("fax {0} {1} to '{2}': {3} bytes{4} {5}", q.idx, q.fax_status, q.fax_phone,
                        q.fax_data == null ? 0 : q.fax_data.Length, IsPdf(q.fax_data) ? " PDF" : "", q.fax_message);
                int sent = faxes.FindAll(q => q.fax_status == eFaxStatus.eNew).Count;
                Console.WriteLine("{0} faxes queued for {1}", sent, args[1]);
                return sent > 0 ? 0 : 2;
            }

            foreach (DSQueue q in queued)
            {
                Console.WriteLine("dsqueue {0} {1} {2}", q.dsq_id.Get(), q.dsq_messagetype, q.dsq_status);
                // A remote printer's report goes to the print server as a wire message.
                if (q.dsq_datatype == DSQDataType.WireMessage)
                {
                    xWireMessageBase xwm = QueuedMessage(q);
                    Console.WriteLine("{0} to {1}: {2} bytes{3}", xwm.GetType().Name, q.dsq_destdevice.Get(),
                        xwm.BinaryBlob == null ? 0 : xwm.BinaryBlob.Length, IsPdf(xwm.BinaryBlob) ? " PDF" : "");
                }
            }
            if (((xReportPrinter)device).device.dev_location != DeviceLocation.Local)
                return queued.Count > 0 ? 0 : 2;
            string spool = Path.Combine(Environment.GetEnvironmentVariable(Printer.Spooler.SpoolVariable) ?? "", ((xReportPrinter)device).dev_name.Get());
            string[] jobs = Directory.Exists(spool) ? Directory.GetFiles(spool) : new string[0];
            foreach (string job in jobs)
                Console.WriteLine("spooled {0}: {1} bytes{2}", job, new FileInfo(job).Length, IsPdf(File.ReadAllBytes(job)) ? " PDF" : "");
            return queued.Count > 0 && jobs.Length > 0 ? 0 : 2;
        }

        private static bool IsPdf(byte[] data_)
        {
            return data_ != null && data_.Length > 4 && data_[0] == '%' && data_[1] == 'P' && data_[2] == 'D' && data_[3] == 'F';
        }
    }
}
