using System;
using System.IO;
using peldaBex;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// report &lt;accession&gt; &lt;out.pdf&gt; [connection string]: renders the final report of one
        /// sample with RenderReport.renderSeparateReports (the reports enabled in paramsys
        /// report_type, in report_order, each through the Crystal Reports stand-in) and writes the
        /// merged PDF. The database is the one named by the connection string, else the one of
        /// TorsaLor/xLab/xLab.xml; exit 0 written, 2 no report.
        /// </summary>
        public static int Report(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Examples.exe report <accession> <out.pdf> [connection string]");
                return 1;
            }
            if (!UseDatabase(args, 3))
                return 2;

            Sample sample = new PatientHelper().readSample(args[1], null);
            if (sample == null || sample.s_id.Get() < 0)
            {
                Console.WriteLine("no sample " + args[1]);
                return 2;
            }
            using (Stream pdf = new RenderReport().renderSeparateReports(sample.s_id.Get(), OutType.Final, 0, RReportType.Final))
            {
                if (pdf == null)
                {
                    Console.WriteLine("no report for " + args[1]);
                    return 2;
                }
                using (FileStream fs = File.Create(args[2]))
                    pdf.CopyTo(fs);
            }
            Console.WriteLine("wrote " + args[2]);
            return 0;
        }
    }
}
