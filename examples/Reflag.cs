using System;
using peldaBex;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// reflag &lt;mrn&gt;: recomputes the reference flags and ranges of every result of the
        /// patient's samples with ReFlagSample (database from /usr/share/TorsaLor/xLab/xLab.xml)
        /// and prints each result as it is stored afterwards.
        /// </summary>
        public static int Reflag(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Examples.exe reflag <mrn>");
                return 1;
            }
            readXML.Instance.readDBxml("TorsaLor", "xLab", "xLab.xml");
            PatientHelper ph = new PatientHelper();
            if (ph.getPatient(args[1]) == null)
            {
                Console.WriteLine("no patient " + args[1]);
                return 2;
            }
            bool failed = new ReFlagSample().reflagAll(args[1]);
            Patient pat = ph.getPatient(args[1]);
            foreach (Sample sample in pat.samplist)
            {
                foreach (DResult r in ph.readResults4SampleID(sample.s_id.Get()))
                {
                    Console.WriteLine("{0} result {1} raw {2} flag '{3}' range '{4}'", sample.s_accno.Get(), r.r_rsid.Get(), r.r_raw.Get(), r.r_refflag.Get(), r.r_range.Get());
                }
            }
            return failed ? 2 : 0;
        }
    }
}
