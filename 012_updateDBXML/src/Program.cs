/*
 * Writes an XML settings file for one named application or reads a database port back from it, and
 * reports the result through the process exit code. Main first checks the argument count and logs
 * the arguments with the password hidden. It then derives the file path from the application name
 * and branches on the action in args[0]. UPDATE builds a root element named after the application,
 * holding a db node plus an optional ds or params node, and saves it only when no file exists yet.
 * READ returns the port of the db node whose url matches args[2].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;

namespace updateDBXML
{
    //Params:
    //  1  action
    //  2 application
    //  3 url
    //  4 user
    //  5 database
    //  6 port
    //  7 password
    //  8 logging
    class Program
    {
        /// <summary>
        /// Holds args[7]; the value "1" turns on console pauses and debug logging.
        /// </summary>
        static string debugLevel;
        public static Logging.uLogging m_log;

        static void Main(string[] args)
        {
            bool doDebug = false;
            int returnPort = 0;
            XElement doc = null;

            // This read is guarded so that a short argument list still reaches the count check
            // below instead of failing here.
            debugLevel = args.Length > 7 ? args[7] : null;
            m_log = new Logging.uLogging();

            try
            {
                if (debugLevel == "1")
                {
                    doDebug = true;
                    Console.Write("updateDBXML" + Environment.NewLine);
                    Console.ReadKey();
                }
            }
            catch (Exception e)
            {
                Console.Write(e.Message + Environment.NewLine);
                Console.ReadKey();
            }

            try
            {
                // The log has to be created before any m_log.log call that follows.
                m_log.createLog(doDebug);
                // Fewer than 8 arguments ends the process with exit code 2.
                if (args.Length < 8)
                {
                    m_log.log("Incorrect Number of Parameters Passed.");
                    System.Environment.Exit(2);
                }
                m_log.log("Parameters Passed: ");
                StringBuilder sb = new StringBuilder(4096);
                int idx = 0;
                foreach (string arg in args)
                {
                    // Index 6 is the password, so it is written to the log as asterisks.
                    sb.Append("Arg[" + idx.ToString() + "] " + (idx == 6 ? "********" : arg) + "\n");
                    idx++;
                }
                m_log.log(sb.ToString());
            }
            catch (Exception e)
            {
                m_log.errorExit("EXCEPTION: \n" + e.Message, 5);
            }

            string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // For example, args[1] = "xLab" gives the folder <common application data>\<fixed
            // folder>\xLab and the file xLab.xml inside it.
            string xmlFolder = string.Format("{0}\\{1}\\{2}", commonFolder, "TORSALOR", args[1]);
            string xmlPathName = string.Format("{0}\\{1}.xml", xmlFolder, args[1]);
            try
            {
                m_log.log("Setup to create XLM File: " + xmlPathName);
                // see if Folder Exists
                if (!Directory.Exists(xmlFolder))
                {
                    m_log.log("Path Does Not Exist: " + xmlFolder);
                    // The folder must already exist; it is not created here, and its absence gives
                    // exit code 3.
                    System.Environment.Exit(3);
                }
            }
            catch (Exception e)
            {
                m_log.errorExit("EXCEPTION: \n" + e.Message, 5);
            }

            try
            {
                // load xml file
                if (File.Exists(xmlPathName))
                {
                    // When there is no file, doc stays null, and UPDATE takes that as permission
                    // to create one.
                    doc = XElement.Load(xmlPathName);
                }

                switch (args[0])
                {
                    case "UPDATE":
                        // UPDATE never overwrites an existing file; in that case returnPort stays
                        // 0, so the process exits with 0.
                        if (doc != null)
                        {
                            m_log.log("XML File already exists");
                            break;
                        }

                        m_log.log("Creating Root Node: " + args[1]);
                        XElement root = new XElement(args[1]);

                        // scope Elements
                        XElement url = new XElement("url", args[2]);
                        XElement user = new XElement("user", args[3]);
                        XElement database = new XElement("database", args[4]);
                        XElement port = new XElement("port", args[5]);
                        XElement password = new XElement("password", args[6]);

                        // add the DataServer
                        if (args[1] == "xDataServer")
                        {
                            m_log.log("Setting Up xDataServer ds node Elements");
                            m_log.log("    dsip" + args[8]);
                            m_log.log("    dsport" + args[9]);
                            XElement dsip = new XElement("dsip", args[8]);
                            XElement dsport = new XElement("dsport", args[9]);
                            XElement ds = new XElement("ds");
                            ds.Add(dsip);
                            ds.Add(dsport);
                            root.Add(ds);
                        }
                        m_log.log("Initializing Elements for db Node");
                        // The db children are added in the order url, database, user, port,
                        // password, which differs from the argument order.
                        XElement db = new XElement("db");
                        db.Add(url);
                        db.Add(database);
                        db.Add(user);
                        db.Add(port);
                        db.Add(password);
                        root.Add(db);

                        // The params node is added only for xLab and only when at least 10
                        // arguments were passed.
                        if (args[1] == "xLab" && args.Length > 9)
                        {
                            m_log.log("Setting Up xLab params node Elements");
                            m_log.log("    dsurl" + args[8]);
                            m_log.log("    dsport" + args[9]);
                            XElement dsurl = new XElement("dsurl", args[8]);
                            XElement dsport = new XElement("dsport", args[9]);
                            XElement ds = new XElement("params");
                            ds.Add(dsurl);
                            ds.Add(dsport);
                            root.Add(ds);
                        }

                        // assemble and save doc in XML directory
                        root.Save(xmlPathName);
                        // The port text must parse as an integer. For example, "5432" makes the
                        // process exit with 5432, while non-numeric text throws and ends up at
                        // exit code 4.
                        returnPort = Convert.ToInt32(args[5]);
                        m_log.log("Saving " + args[1] + ".xml");
                        m_log.log("Returning db port " + returnPort.ToString());
                        break;

                    case "READ":
                        m_log.log("Reading db port");
                        IEnumerable<XElement> url_data =
                            from el in doc.Descendants("db")
                            select el;

                        // Only the first db node whose url text equals args[2] exactly is used.
                        foreach (XElement el in url_data)
                            if (el.Element("url").Value == args[2])
                            {
                                returnPort = Convert.ToInt32(el.Element("port").Value);
                                break;
                            }

                        // When no url matches, returnPort is still 0 and is replaced by 2, the
                        // same code used for a wrong argument count.
                        if (returnPort == 0)
                            returnPort = 2;
                        break;
                }
            }
            catch (Exception e)
            {
                // Exit code 4 covers failures while loading, building, saving or reading the XML.
                m_log.errorExit("EXCEPTION: \n" + e.Message, 4);
            }

            if (args[7] == "1")
            {
                Console.Write("Returning " + returnPort.ToString() + Environment.NewLine);
                Console.Write("Press Any Key");
                Console.ReadKey();
            }

            // The exit code carries the port, or a status code. Any action other than UPDATE or
            // READ leaves it at 0.
            System.Environment.Exit(returnPort);

        }
    }
}
