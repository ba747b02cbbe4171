/*
 * Runs one sample's lab logic from the command line. After loading the database settings it reads
 * the sample by accession and runs each calculation against the patient's first visit. It then
 * applies the reflex rules with a console logger, prints the sample's orders as stored, and prints
 * an interpretive comment for every result. Exit code 1 means missing arguments, 2 an unknown
 * sample and 0 otherwise.
 */
using System;
using peldaBex;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// calc &lt;accno&gt;: for one sample (database from /usr/share/TorsaLor/xLab/xLab.xml) runs its
        /// calculations, its reflex rules (adding or deleting orders and saving the sample) and the
        /// interpretive comment of each result, and prints what came out.
        /// </summary>
        public static int Calc(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Examples.exe calc <accno>");
                return 1;
            }
            readXML.Instance.readDBxml("TorsaLor", "xLab", "xLab.xml");
            PatientHelper ph = new PatientHelper();
            Sample sample = ph.readSample(args[1], null);
            // An id of -1 marks an accession that was not found, so nothing below runs for it.
            if (sample.s_id.Get() == -1)
            {
                Console.WriteLine("no sample " + args[1]);
                return 2;
            }
            Patient patient = ph.readSampleOutputData(sample);
            Functions functions = new Functions();
            foreach (CALCRESULTS calc in functions.setupCalculation(sample))
            {
                // Every calculation, and the reflex and comment steps below, use visits[0], so the
                // patient needs at least one visit.
                functions.doCalculation(patient, patient.visits[0], sample, calc);
                Console.WriteLine("calculation {0} needs {1}: result '{2}' error '{3}'", calc.rsid, string.Join(",", calc.neededResults), calc.result, calc.error);
            }
            functions.selectReflex(patient, patient.visits[0], sample, new ConsoleLog(), false);
            // The sample is read again instead of reusing the one in memory, so the orders listed
            // are those stored after the reflex step.
            foreach (Order order in ph.readSampleOutputData(ph.readSample(args[1], null)).samplist[0].orders)
            {
                Console.WriteLine("order test {0} status {1}", order.o_testid.Get(), order.o_status.Get());
            }
            IntCmtHelper comments = new IntCmtHelper();
            foreach (DResult result in sample.resultList)
            {
                // These results come from the sample read before the reflex step, not from the one
                // read again above.
                Console.WriteLine("comment {0}: '{1}'", result.r_rsid.Get(), comments.makeInterpComment(patient, sample, patient.visits[0], result.r_rsid.Get()));
            }
            return 0;
        }

        /// <summary>
        /// Prints the reflex errors selectReflex reports.
        /// </summary>
        class ConsoleLog : xEngine.Framework.ILogger
        {
            public void Error(string msg_) { Console.WriteLine("error: " + msg_); }
            public void Warning(string msg_) { Console.WriteLine("warning: " + msg_); }
            public void Info(string msg_) { Console.WriteLine(msg_); }
            public void Debug(string msg_) { }
        }
    }
}
