using System;
using System.Collections.Generic;
using peldaBex;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// qc &lt;QC cup id&gt; &lt;result id&gt; &lt;value,value,...&gt; [connection string]: takes a run of QC
        /// values for one result of a QC cup as the application does when they come in (QAHelper:
        /// the deviation from the definition's mean with getQCSD, the Westgard rules it breaks with
        /// getViolationWG, the SD of the cup's results with calculateQCsd) and stores each in the
        /// QC history and on the cup. Exit 0 done, 2 no such cup or a value that is not a number.
        /// </summary>
        public static int Qc(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Examples.exe qc <QC cup id> <result id> <value,value,...> [connection string]");
                return 1;
            }
            if (!UseDatabase(args, 4))
                return 2;

            QAHelper qa = new QAHelper();
            QCCUP cup = qa.readQCCup(int.Parse(args[1]));
            int rsid = int.Parse(args[2]);
            QCM material = cup.qcc_id.Get() == null ? null : qa.readQCM(cup.qcc_qcmid.Get().Value);
            if (material == null)
            {
                Console.WriteLine("no QC cup " + args[1]);
                return 2;
            }
            QCDEF def = qa.getQCD(cup.qcc_qcmid.Get(), rsid, cup.qcc_instid.Get());
            Console.WriteLine("{0} lot {1} on instrument {2}, result {3}: mean {4}, 2 SD {5}", material.qcm_name.Get(), material.qcm_lotno.Get(), cup.qcc_instid.Get(), rsid, def.qcd_mean.Get(), def.qcd_2sd.Get());

            string[] values = args[3].Split(',');
            DateTime first = DateTime.Now.AddSeconds(1 - values.Length);
            foreach (string value in values)
            {
                double deviation, cupSd;
                if (!qa.getQCSD(cup.qcc_qcmid.Get(), cup.qcc_instid.Get(), rsid, value, out deviation, out def))
                {
                    Console.WriteLine("not a number: " + value);
                    return 2;
                }
                List<string> rules = qa.getViolationWG(cup.qcc_qcmid.Get(), cup.qcc_instid.Get(), rsid, double.Parse(value), deviation);
                bool hasSd = qa.calculateQCsd(cup.qcc_id.Get(), rsid, value, out cupSd);
                Console.WriteLine("{0,-8} deviation {1,6:+0.##;-0.##;0}  cup SD {2,-6} {3}", value, deviation, hasSd ? cupSd.ToString("0.###") : "-",
                    rules.Count == 0 ? "in control" : string.Join(" ", rules));

                QCRESULTS run = new QCRESULTS();
                run.qcr_qcmid.Set(cup.qcc_qcmid.Get());
                run.qcr_instid.Set(cup.qcc_instid.Get());
                run.qcr_rsid.Set(rsid);
                run.qcr_dtrun.Set(first);
                first = first.AddSeconds(1);
                run.qcr_status.Set("A");
                run.qcr_result.Set(value);
                run.qcr_sd.Set(deviation.ToString());
                run.qcr_wgviol.Set(string.Join(",", rules));
                QCCRESULTS cupResult = new QCCRESULTS();
                cupResult.qccr_rsid.Set(rsid);
                cupResult.qccr_status.Set("A");
                cupResult.qccr_result.Set(value);
                cupResult.qccr_dtrun.Set(run.qcr_dtrun.Get());
                cupResult.qccr_sd.Set(run.qcr_sd.Get());
                cupResult.qccr_wg.Set(run.qcr_wgviol.Get());
                cup.qcrlist.Add(cupResult);
                cup.status = eStatus.Dirty;
                if (!qa.saveQCR(run) || !qa.saveQCCup(cup))
                {
                    Console.WriteLine("could not store " + value);
                    return 2;
                }
            }
            return 0;
        }
    }
}
