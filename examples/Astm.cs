using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using peldaBex;
using xEngine.Framework;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// astm &lt;workstation id&gt; [connection string]: sends the workstation's cups to its instrument
        /// as the data server does (DownloadAstm.DownloadCups: Generate_xAstm builds each cup's ASTM
        /// order from the tests and results the instrument takes, queued in dsqueue as an xwmOrder,
        /// and the cup's tests and results are stamped as sent) and prints the ASTM records of each
        /// queued order. Exit 0 queued, 2 no workstation or nothing to send.
        /// </summary>
        public static int Astm(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Examples.exe astm <workstation id> [connection string]");
                return 1;
            }
            if (!UseDatabase(args, 2))
                return 2;

            WorkstationHelper wh = new WorkstationHelper();
            Workstation ws = wh.readWorkstation(int.Parse(args[1]));
            if (ws == null)
            {
                Console.WriteLine("no workstation " + args[1]);
                return 2;
            }
            List<Cup> cups = new List<Cup>();
            PatientHelper ph = new PatientHelper();
            MySQLHelper db = new MySQLHelper();
            foreach (DataRow row in wh.readWorkstationDT("Select * From cups Where cup_wid=" + ws.w_id.Get()).Rows)
                cups.Add(ph.setupCupClass(row, db));
            db.Disconnect();

            DSQueueHelper dsq = new DSQueueHelper();
            List<int?> queued = dsq.readQueueList(true).Select(q => q.dsq_id.Get()).ToList();
            new DownloadAstm().DownloadCups(cups);
            int count = 0;
            foreach (DSQueue q in dsq.readQueueList(true).Where(q => q.dsq_messagetype == DSQMessageType.InstOrder && !queued.Contains(q.dsq_id.Get())))
            {
                xWireMessageBase order = QueuedMessage(q);
                Console.WriteLine("{0} {1} for cup {2} to {3}:", order.GetType().Name, q.dsq_status, q.dsq_typeid, q.dsq_destdevice.Get());
                Console.WriteLine(Encoding.UTF8.GetString(order.BinaryBlob).TrimEnd('\r').Replace("\r", Environment.NewLine));
                count++;
            }
            Console.WriteLine("{0} of {1} cups of workstation {2} queued for {3}", count, cups.Count, ws.w_name.Get(), ws.instrument == null ? "-" : ws.instrument.device.dev_name.Get());
            return count > 0 ? 0 : 2;
        }
    }
}
