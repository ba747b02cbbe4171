/*
 * Registers this machine as a data server: it takes the port as its only argument, reads a GUID
 * from Application.id under the common application data folder, and inserts the GUID, host name
 * and port as one xDataServer row. Each failing step ends the process with its own exit code: 1
 * for a wrong argument count, 2 for no GUID, 4 for an unreadable XML, 3 for a failed insert and 0
 * for success. Exceptions go to errorExit with 5. The insert runs only after readDBxml succeeds.
 */
using System;
using System.IO;
using Logging;
using peldaBex;
using System.Net;
using MySql.Data.MySqlClient;

namespace DSDBUpdate
{
    class Program
    {
        private static uLogging m_log;

		static void Main(string[] args)
		{
			m_log = new uLogging();
			try
			{
				if (args.Length != 1)
				{
					// Exactly one argument is required because args[0] is used as the port.
					Environment.Exit(1);
				}
				m_log.createLog(false);

                string GUID = string.Empty;
				//
				// Read Guid
				//
				GUID = readGUID();
				if (string.IsNullOrEmpty(GUID))
				{
					Environment.Exit(2);
				}

				//
				// Convert Host Name to Hosts IP
				//
				string Url = "LocalHost";
				IPHostEntry host = Dns.GetHostEntry(Url);
				// Url ends up holding the local host name, not an address, and that name is stored
				// as xds_ip.
				Url = Dns.GetHostName();
				host = Dns.GetHostEntry(Url);

				//
				// Read XML for Database
				//
				readXML xml_reader = readXML.Instance;
				m_log.log("Reading DataServer XML");
				if (!xml_reader.readDBxml("TORSALOR","xDataServer","xDataServer.xml"))
				{
					m_log.log("Failed to read DataServer XML");
					Environment.Exit(4);
				}
				m_log.log("MySQL Connection String read");

				//
				// Write to Database
				//
				m_log.log("Writing DataServer:  GUID= " + GUID + "URL = " + Url + "Port = " + args[0]);
				if (!writeDataServer(GUID, Url, args[0]))
				{
					Environment.Exit(3);
				}
				else
				{
					Environment.Exit(0);
				}
			}
			catch (Exception e)
			{
				m_log.errorExit("EXCEPTION: \n" + e.Message, 5);
			}
		}

		private static string readGUID()
		{
			string GUID = string.Empty;

			m_log.log("Reading Application.id for DataServer");

			try
			{
				// get a well-known directory.
				string myPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

				// combind wth your company name
				string myAppPath = $"{myPath}\\{"TORSALOR"}\\{"xDataServer"}";
				if (!Directory.Exists(myAppPath))
				{
					m_log.log("Directory does not exist: " + myAppPath);
					return string.Empty;
				}

				// Only the first line is read; an empty file gives null, which Main's
				// IsNullOrEmpty check turns into exit code 2.
				StreamReader objReader = new StreamReader(string.Format("{0}\\Application.id", myAppPath));
				GUID = objReader.ReadLine();
				objReader.Close();
			}
			catch (Exception e)
			{
				m_log.log("Exception reading Application.id: " + e.Message);
				return string.Empty;
			}
			m_log.log("DataServer GUID Read: " + GUID);
			return GUID;
		}

        /// <summary>
        /// Returns false if InsertQuery reports -1 or anything throws; the exception message is
        /// logged, not rethrown.
        /// </summary>
        private static bool writeDataServer(string guid, string url, string port)
		{
			bool ret = true;
			MySQLHelper xDs = null;

			try
			{
				xDs = new MySQLHelper();
				xDs.command.Parameters.AddWithValue("@Guid", guid);
				xDs.command.Parameters.AddWithValue("@URL", url);
				xDs.command.Parameters.AddWithValue("@Port", port);
				xDs.command.Parameters.AddWithValue("@Create", DateTime.Now);
                xDs.command.Parameters.AddWithValue("@Name", Dns.GetHostName());
				string query = "Insert Into xDataServer Set xds_guid=@Guid,xds_ip=@URL,xds_port=@Port,xds_dtcreated=@Create,xds_name=@Name";
                if (xDs.InsertQuery(query) == -1)
				{
					ret = false;
				}
			}
			catch (Exception e)
			{
				m_log.log("Failed to write DataServer Record.  Exception: " + e.Message);
				ret = false;
			}
			finally
			{
				// Null-conditional because the MySQLHelper constructor itself may have thrown,
				// leaving xDs null.
				xDs?.Disconnect();
			}
			return ret;
		}
	}
}
