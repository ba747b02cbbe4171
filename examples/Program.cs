/*
 * Entry point that dispatches on the first argument to one job of Jobs. It passes the whole
 * argument array, so each job reads its own parameters from args[1] on, and returns that job's
 * result as the process exit code. Main itself returns 1 when no job is given or the job is
 * unknown.
 */
using System;

namespace Examples
{
    /// <summary>
    /// One short run per library job: mono bin/Examples.exe &lt;job&gt; &lt;args&gt;.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Examples.exe <job> <args>");
                return 1;
            }
            // Job names are matched exactly, case included.
            switch (args[0])
            {
                case "clone":
                    return Jobs.Clone(args);
                case "runscript":
                    return Jobs.RunScript(args);
                case "query":
                    return Jobs.Query(args);
                case "reflag":
                    return Jobs.Reflag(args);
                case "calc":
                    return Jobs.Calc(args);
                case "persistent":
                    return Jobs.Persistent(args);
                case "qsparams":
                    return Jobs.QsParams(args);
                case "compendium":
                    return Jobs.Compendium(args);
                case "report":
                    return Jobs.Report(args);
                case "email":
                    return Jobs.Email(args);
                case "hl7":
                    return Jobs.Hl7(args);
                case "qc":
                    return Jobs.Qc(args);
                case "labels":
                    return Jobs.Labels(args);
                case "astm":
                    return Jobs.Astm(args);
                // fax and print share Output, which tells them apart by args[0].
                case "fax":
                case "print":
                    return Jobs.Output(args);
                case "portal":
                    return Jobs.Portal(args);
                case "sample":
                    return Jobs.Sample(args);
                case "login":
                    return Jobs.Login(args);
                // An unknown job returns 1, the same code as a missing job name.
                default:
                    Console.WriteLine("unknown job " + args[0]);
                    return 1;
            }
        }
    }
}
