/*
 * Property bag with no behaviour, holding rid, orderid, a received timestamp, and text for code,
 * name, flag, reference_range, units and value.
 */
using System;
using System.Windows.Forms;

namespace peldaBex
{
    public class WebResults
    {
        public int rid { get; set; }
        public int orderid { get; set; }
        public DateTime received_timestamp { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string flag { get; set; }
        public string reference_range { get; set; }
        public string units { get; set; }
        public string value { get; set; }
    }
}
