using System;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// qsparams [xQueryServer.xml]: reads the query-server parameters file with
        /// ReadQueryServerParameters (without a file, /usr/share/TorsaLor/xQueryServer/xQueryServer.xml).
        /// </summary>
        public static int QsParams(string[] args)
        {
            var parms = new ReadQueryServerParameters.ReadQueryServerParameters().ReadParameters(args.Length > 1 ? args[1] : null, Print);
            foreach (var kv in parms)
            {
                Console.WriteLine(kv.Key + "=" + kv.Value);
            }
            return parms.Count > 0 ? 0 : 2;
        }
    }
}
