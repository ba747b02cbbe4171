/*
 * Reads and writes a settings XML file kept under the common application data folder, in a
 * CompanyName\ProductName subfolder. One shared instance, obtained through Instance, holds the
 * results: data server address, port and log values, a connection string and a MYSQLCONN.
 * readDBxml and writeDBxml first store the folder names in static properties, which later calls
 * keep using. doWriteXML reads MySQLConn, which only doReadXML creates, so a read must come before
 * any write.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace peldaBex
{
    public class readXML
    {
        private static readXML instance;
        /// <summary>
        /// Lock object guarding the lazy creation in Instance.
        /// </summary>
        private static object syncroot = new Object();
        /// <summary>
        /// Set by initializeDefaults in the constructor and overwritten by each readDBxml or
        /// writeDBxml call.
        /// </summary>
        static string CompanyName { get; set; }
        static string ProductName { get; set; }

        /// <summary>
        /// Null until doReadXML runs.
        /// </summary>
        public MYSQLCONN MySQLConn { get; set; }

        /// <summary>
        /// Semicolon-joined key=value pairs built by buildConnStr.
        /// </summary>
        public string connstr { get; set; }
        public string Error { get; set; }
        public string dsIP { get; set; }
        public string dsPort { get; set; }
        public int dsLog { get; set; }
        public int dsmaxlog { get; set; }
        int dbNode;

        readXML()
        {
            initializeDefaults();
        }

        public static readXML Instance
        {
            get
            {
                // Creation happens under the lock, so threads calling Instance at the same time
                // still get one object.
                lock (syncroot)
                {
                    if (instance == null)
                        instance = new readXML();
                }

                return instance;
            }
        }

        public bool readDBxml(string companyName, string productName, string xmlfile)
        {
            CompanyName = companyName;
            ProductName = productName;

            return doReadXML(xmlfile);
        }

        public bool writeDBxml(string companyName, string productName, string xmlfile, string rootelement)
        {
            CompanyName = companyName;
            ProductName = productName;

            return doWriteXML(xmlfile, rootelement);
        }

        /// <summary>
        /// Loads the file, edits it in memory and saves it back to the same path. Only when the
        /// root name equals rootelement, ignoring case, are dsip and dsport overwritten and dslog
        /// and dsmaxlog updated or added. The db port and url are written whatever the root. In the
        /// matching case the ds element and its dsip and dsport children must exist, or Element
        /// returns null and the assignment throws.
        /// </summary>
        bool doWriteXML(string xmlfile, string rootelement)
        {
            string applicationpath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // With CommonApplicationData at C:\ProgramData, folder names A and B and file x.xml,
            // the path is C:\ProgramData\A\B\x.xml.
            string sDir = string.Format("{0}\\{1}\\{2}", applicationpath, CompanyName, ProductName);
            string fileName = string.Format("{0}\\{1}", sDir, xmlfile);

            XElement xElement = XElement.Load(fileName);
            if (xElement != null)
            {
                if (xElement.Name.ToString().ToUpper() == rootelement.ToUpper())
                {
                    xElement.Element("ds").Element("dsip").Value = dsIP;
                    xElement.Element("ds").Element("dsport").Value = dsPort;
                    if (xElement.Element("ds").Element("dslog") == null)
                    {
                        XElement newElement = new XElement("dslog", dsLog);
                        xElement.Element("ds").Add(newElement);
                    }
                    else
                    {
                        xElement.Element("ds").Element("dslog").Value = dsLog.ToString();
                    }
                    if (xElement.Element("ds").Element("dsmaxlog") == null)
                    {
                        XElement newElement = new XElement("dsmaxlog", dsmaxlog);
                        xElement.Element("ds").Add(newElement);
                    }
                    else
                    {
                        xElement.Element("ds").Element("dsmaxlog").Value = dsmaxlog.ToString();
                    }
                }

                xElement.Element("db").Element("port").Value = MySQLConn.port;
                xElement.Element("db").Element("url").Value = MySQLConn.url;
                xElement.Save(fileName);
            }

            return false;
        }

        /// <summary>
        /// Resets connstr, Error and the log values, then loads the file. XElement.Load throws on a
        /// missing or malformed file, and nothing here catches it.
        /// </summary>
        public bool doReadXML(string xmlfile)
        {
            MySQLConn = new MYSQLCONN();

            string applicationpath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string sDir = string.Format("{0}\\{1}\\{2}", applicationpath, CompanyName, ProductName);
            string fileName = string.Format("{0}\\{1}", sDir, xmlfile);

            connstr = string.Empty;
            Error = string.Empty;
            dsLog = 4369;
            dsmaxlog = 10; //default to maximum 10 log entries per client

            XElement xElement = XElement.Load(fileName);
            if (xElement != null)
            {
                // The ds settings are read only when the root is XDATASERVER in any letter case.
                // The db settings below are read whatever the root.
                if (xElement.Name.ToString().ToUpper() == "XDATASERVER")
                {
                    IEnumerable<XElement> result1 = xElement.Descendants("ds");
                    // Every ds element is visited, so with several the last one's values win.
                    // dsport is required and throws if absent, while the other values keep their
                    // current ones when missing.
                    foreach (XElement itr in result1)
                    {
                        if (itr.Element("dsip") != null)
                        {
                            dsIP = itr.Element("dsip").Value.ToString();
                        }
                        dsPort = itr.Element("dsport").Value.ToString();
                        if (itr.Element("dslog") != null)
                        {
                            // Convert.ToInt32 throws on non-numeric text.
                            dsLog = Convert.ToInt32(itr.Element("dslog").Value.ToString());
                        }
                        if (itr.Element("dsmaxlog") != null)
                        {
                            dsmaxlog = Convert.ToInt32(itr.Element("dsmaxlog").Value.ToString());
                        }
                    }
                }

                // url, user, database, port and password are all required here. A missing one
                // makes Element return null and throws.
                IEnumerable<XElement> result = xElement.Descendants("db");
                foreach (XElement itr in result)
                {
                    // For url h, user u, database d, port 3306 and password p, this yields
                    // server=h;user=u;database=d;port=3306;password=p, since connstr was emptied
                    // at the start.
                    buildConnStr(itr.Element("url").Value.ToString(), "server");
                    buildConnStr(itr.Element("user").Value.ToString(), "user");
                    buildConnStr(itr.Element("database").Value.ToString(), "database");
                    buildConnStr(itr.Element("port").Value.ToString(), "port");
                    buildConnStr(itr.Element("password").Value.ToString(), "password");

                    MySQLConn.url = itr.Element("url").Value.ToString();
                    MySQLConn.user = itr.Element("user").Value.ToString();
                    MySQLConn.database = itr.Element("database").Value.ToString();
                    MySQLConn.port = itr.Element("port").Value.ToString();
                    MySQLConn.password = itr.Element("password").Value.ToString();

                    // Only the first db element is used.
                    break;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends one key=value pair, with a semicolon before it unless connstr is still empty.
        /// </summary>
        void buildConnStr(string value, string node)
        {
            dbNode++;
            if (connstr != string.Empty)
            {
                connstr = connstr + ";" + node + "=" + value;
            }
            else
            {
                connstr = node + "=" + value;
            }
        }

        /// <summary>
        /// Called from the constructor, so the folder names have values before any read or write
        /// sets them.
        /// </summary>
        private void initializeDefaults()
        {
            CompanyName = "TorsaLor";
            ProductName = "DataServer";
        }

    }
}
