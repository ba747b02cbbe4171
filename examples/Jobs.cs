using System;
using xEngine.Framework;
using peldaBex;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// clone &lt;from&gt; &lt;to&gt;: copies a folder tree with DirectoryClone and prints its progress.
        /// </summary>
        public static int Clone(string[] args)
        {
            bool ok = new DirectoryClone.DirectoryClone().CloneDir(args[1], args[2], Print);
            Console.WriteLine("Result: " + ok);
            return ok ? 0 : 2;
        }

        /// <summary>
        /// runscript &lt;file.sql&gt; &lt;connection&gt;: runs a script with RunSqlScript; the connection is
        /// given as url=..;database=..;port=..;user=..;password=.. (the keys of a &lt;db&gt; element).
        /// </summary>
        public static int RunScript(string[] args)
        {
            var parms = new xParamDictionary();
            foreach (string pair in args[2].Split(new[] { ';' }, 5))
            {
                int eq = pair.IndexOf('=');
                parms.Add(pair.Substring(0, eq), pair.Substring(eq + 1));
            }
            bool ok = new RunMySqlScript.RunSqlScript().ExecuteMySqlScript(args[1], parms, Print);
            Console.WriteLine("Result: " + ok);
            return ok ? 0 : 2;
        }

        /// <summary>
        /// Points the old-generation helpers at the connection string args_[index_] when it is given,
        /// else at the database of TorsaLor/xLab/xLab.xml; false when that can't be read.
        /// </summary>
        static bool UseDatabase(string[] args_, int index_)
        {
            if (args_.Length > index_)
            {
                readXML.Instance.connstr = args_[index_];
                return true;
            }
            return readXML.Instance.readDBxml("TorsaLor", "xLab", "xLab.xml");
        }

        /// <summary>
        /// The wire message a dsqueue entry carries (its type in the first byte of the header).
        /// </summary>
        static xWireMessageBase QueuedMessage(DSQueue q_)
        {
            return xWireMessageBase.Deserialize((kvMessageType)q_.dsq_data[0], new PacketBuffer(q_.dsq_data, xWireMessageBase.HeaderLength));
        }

        static void Print(AsyncTypes.State state_, string msg_, long total_, long done_)
        {
            Console.WriteLine("{0}: {1} ({2} of {3})", state_, msg_, done_, total_);
        }
    }
}
