/*
 * Replaces an application's identifying GUID with a newly generated one, reporting the outcome
 * through the log and the process exit code. With two arguments, the second is used directly as a
 * database path, opened through ConfigDb and given a new info GUID. With one argument, the value
 * picks a fixed location under the common application data folder and a writer method for it. Most
 * writers open a config-database singleton and then update it through Instance, so OpenInstance
 * must come first. Two names instead write the GUID as text to an Application.id file.
 */
using System;
using System.IO;
using Logging;
using xEngine.Framework;
using xPortalDbConfig;

namespace UpdateGuid
{
	class Program
	{
		/// <summary>
		/// Shared logger for Main and every writer; Main assigns it before anything else, so the
		/// writers must not run before Main does.
		/// </summary>
		static public uLogging m_log;

		static void Main(string[] args)
		{
			m_log = new uLogging();

			try
			{
				// The log is created before the argument check so that a wrong argument count can
				// still be logged.
				m_log.createLog(false);
				// Only one or two arguments are accepted; zero or three or more end the process
				// with exit code 1.
				if(args.Length < 1 || args.Length > 2)
				{
					m_log.log("Incorrect number of Parameters");
					Environment.Exit(1);
				}
				// In the two-argument form args[0] is never read, and Exit(0) below ends the
				// process so the switch is skipped.
				if(args.Length ==2)
				{
					m_log.log("Updating Guid for: "+args[1]);
					m_log.log("Opening Db : "+args[1]+"\n");
					xEngine.Framework.ConfigDb.OpenInstance(args[1]);
					Guid tguid = Guid.NewGuid();
					// The "B" format wraps the GUID in braces, unlike the "D" format used for
					// Application.id files.
					m_log.log("Updating Guid to: "+tguid.ToString("B")+"\n");
					xEngine.Framework.ConfigDb.Instance.UpdateInfoGuid(tguid);
					m_log.log("Created new Guid for "+args[1]+" "+tguid.ToString("B")+"\n");
					Environment.Exit(0);
				}
				// Each writer returns 0 on success; any other value is passed on unchanged as the
				// process exit code.
				int retval = 0;
				switch(args[0])
				{
					case "xLab":
						// writeGuid can return 2 when the target directory is missing, which
						// becomes the exit code here.
						retval = writeGuid(args[0]);
						if(retval != 0)
							Environment.Exit(retval);
						break;
					case "xEngine":
						retval = writexEngineGuid(args[0]);
						if(retval != 0)
							Environment.Exit(retval);
						break;
					case "xPortalxEngine":
						retval = writexPortalxEngineGuid();
						if(retval != 0)
							Environment.Exit(retval);
						break;
					case "xEmrxEngine":
						retval = writexEmrxEngineGuid();
						if(retval != 0)
							Environment.Exit(retval);
						break;
					case "xDataServer":
						retval = writeGuid(args[0]);
						if(retval != 0)
							Environment.Exit(retval);
						break;
					// Both names fall through to the same writer and so update the same database.
					case "xEmrPlus":
					case "xEmr":
						retval = writexEmrGuid();
						if(retval != 0)
							Environment.Exit(retval);
						break;
					case "xPortal":
						m_log.log("Updating Guid for: "+args[0]);
						retval = writexPortalGuid();
						if(retval != 0)
						 	Environment.Exit(retval);
						break;
					case "xEmrCorexEngine":
						retval = writexEmrCorexEngineGuid();
						if(retval != 0)
							Environment.Exit(retval);
						break;
					case "xDpiPrint":
                        retval = writexDPIGuid();
                        if (retval != 0)
                            Environment.Exit(retval);
                        break;
					case "xDPIxEngine":
						retval = writexDPIxEngineGuid();
                        if (retval != 0)
                            Environment.Exit(retval);
                        break;
					// Any name not listed ends the process with code 4 after logging the bad
					// value.
					default:
						m_log.log("Invalid Parameter ["+args[0]+"]");
						Environment.Exit(4);
						break;
				}
			}
			catch(Exception ex)
			{
				// Exceptions not caught inside a writer reach here and are handed to errorExit
				// with code 5.
				m_log.errorExit("EXCEPTION: \n"+ex.Message,5);
			}
			// Reached only after the selected writer returned 0.
			Environment.Exit(0);
		}

		/// <summary>
		/// Uses xEmrConfigDb rather than ConfigDb, and calls its lower-case updateInfoGuid.
		/// </summary>
		static int writexEmrGuid()
		{
			try
			{
				// CommonApplicationData resolves per machine, for example to C:\ProgramData on a
				// default Windows install, and the database name is appended under two fixed
				// folders.
				string tpath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"TorsaLor","xEmr","xEmr.db"));
				m_log.log("Opening Db : "+tpath);
				xEngine.Framework.xEmrConfigDb.OpenInstance(tpath);
				Guid tguid = Guid.NewGuid();
				m_log.log($"Updating Guid: {tguid}");
				xEngine.Framework.xEmrConfigDb.Instance.updateInfoGuid(tguid);
				m_log.log("Created new Guid for xEmr "+tguid.ToString());
			}
			catch(Exception ex)
			{
				// Any failure opening or updating the database is handed to errorExit with code 3;
				// the return 0 below is reached only if errorExit returns.
				m_log.errorExit("Could not create new Guid for xEmr: "+ex.Message+"\n"+ex.StackTrace,3);
			}
			return 0;
		}

		/// <summary>
		/// Same open-then-update sequence as the other writers, but through the xPortalDbConfig
		/// singleton.
		/// </summary>
		static int writexPortalGuid()
		{
			try
			{
				string tpath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"TorsaLor","xPortal","xPortal.db"));
				m_log.log("Opening Db : "+tpath);
				xPortalDbConfig.xPortalConfig.OpenInstance(tpath);
				Guid tguid = Guid.NewGuid();
				m_log.log($"Updating Guid: {tguid}");
				xPortalDbConfig.xPortalConfig.Instance.updateInfoGuid(tguid);
				m_log.log("Created new Guid for xPortal "+tguid.ToString());
			}
			catch(Exception ex)
			{
				m_log.errorExit("Could not create new Guid for xEmr: "+ex.Message+"\n"+ex.StackTrace,3);
			}
			return 0;

		}

		/// <summary>
		/// Opens the database file in the print application's folder through the shared ConfigDb
		/// singleton, the same type used by the two-argument form.
		/// </summary>
		static int writexDPIGuid()
		{
            try
            {
                string tpath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "xDPIDirectPrint", "xDpiDirectPrint.db"));
                m_log.log("Opening Db : " + tpath);
                xEngine.Framework.ConfigDb.OpenInstance(tpath);
                Guid tguid = Guid.NewGuid();
                m_log.log($"Updating Guid: {tguid}");
                xEngine.Framework.ConfigDb.Instance.UpdateInfoGuid(tguid);
                m_log.log("Created new Guid for xEmr " + tguid.ToString());
            }
            catch (Exception ex)
            {
                m_log.errorExit("Could not create new Guid for xDpiDirectPrint: " + ex.Message + "\n" + ex.StackTrace, 3);
            }
            return 0;
        }

		/// <summary>
		/// The path is fixed, so the same database is updated whatever app value is passed in.
		/// </summary>
		static int writexEngineGuid(string app)
		{
			try
			{
				string tpath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"TorsaLor","xEngine","xEngine.db"));
				m_log.log("Opening Db : "+tpath);
				xEngine.Framework.ConfigDb.OpenInstance(tpath);
				Guid tguid = Guid.NewGuid();
				m_log.log($"Updating Guid: {tguid}");
				xEngine.Framework.ConfigDb.Instance.UpdateInfoGuid(tguid);
				m_log.log("Created new Guid for xEngine "+tguid.ToString());
			}
			catch(Exception ex)
			{
				m_log.errorExit("Could not create new Guid for xEngine: "+ex.Message+"\n"+ex.StackTrace,3);
			}
			return 0;
		}

		/// <summary>
		/// The embedded engine database sits one level under the host application's folder, e.g.
		/// ...\TorsaLor\xPortal\xEngine\xEngine.db.
		/// </summary>
		static int writexPortalxEngineGuid()
		{
			try
			{
				// Path.Combine inserts separators between the parts, so the result ends in
				// ...\xPortal\xEngine\xEngine.db.
				string tpath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"TorsaLor","xPortal","xEngine","xEngine.db"));
				m_log.log("Opening Db : "+tpath);
				xEngine.Framework.ConfigDb.OpenInstance(tpath);
				Guid tguid = Guid.NewGuid();
				m_log.log($"Updating Guid: {tguid}");
				xEngine.Framework.ConfigDb.Instance.UpdateInfoGuid(tguid);
				m_log.log("Created new Guid for xPortal xPortalxEngine "+tguid.ToString());
			}
			catch(Exception ex)
			{
				m_log.errorExit("Could not create new Guid for xPortalxEngine: "+ex.Message+"\n"+ex.StackTrace,3);
			}
			return 0;
		}

		static int writexEmrxEngineGuid()
		{
			try
			{
				// The engine database sits in an xEngine subfolder of the host folder, not in the
				// standalone engine folder.
				string tpath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"TorsaLor","xEmr","xEngine","xEngine.db"));
				m_log.log("Opening Db : "+tpath);
				xEngine.Framework.ConfigDb.OpenInstance(tpath);
				Guid tguid = Guid.NewGuid();
				m_log.log($"Updating Guid: {tguid}");
				xEngine.Framework.ConfigDb.Instance.UpdateInfoGuid(tguid);
				m_log.log("Created new Guid for eXmr xEmrxEngine "+tguid.ToString());
			}
			catch(Exception ex)
			{
				m_log.errorExit("Could not create new Guid for xEmrxEngine: "+ex.Message+"\n"+ex.StackTrace,3);
			}
			return 0;
		}

		static int writexDPIxEngineGuid()
		{
			try
            {
                // Same layout as the other embedded-engine writers: host folder, then
                // xEngine\xEngine.db.
                string tpath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "xDPIDirectPrint", "xEngine", "xEngine.db"));
                m_log.log("Opening Db : " + tpath);
                xEngine.Framework.ConfigDb.OpenInstance(tpath);
                Guid tguid = Guid.NewGuid();
                m_log.log($"Updating Guid: {tguid}");
                xEngine.Framework.ConfigDb.Instance.UpdateInfoGuid(tguid);
                m_log.log("Created new Guid for eXmr xEmrxEngine " + tguid.ToString());
            }
            catch (Exception ex)
            {
                m_log.errorExit("Could not create new Guid for xEmrxEngine: " + ex.Message + "\n" + ex.StackTrace, 3);
            }
            return 0;
        }

		static int writexEmrCorexEngineGuid()
		{
			try
			{
				// Same embedded-engine layout under the host folder, opened through ConfigDb.
				string tpath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"TorsaLor","xEmrCore","xEngine","xEngine.db"));
				m_log.log("Opening Db : "+tpath);
				xEngine.Framework.ConfigDb.OpenInstance(tpath);
				Guid tguid = Guid.NewGuid();
				m_log.log($"Updating Guid: {tguid}");
				xEngine.Framework.ConfigDb.Instance.UpdateInfoGuid(tguid);
				m_log.log("Created new Guid for eXmrCore xEngine "+tguid.ToString());
			}
			catch(Exception ex)
			{
				m_log.errorExit("Could not create new Guid for xEmrCorexEngine: "+ex.Message+"\n"+ex.StackTrace,3);
			}
			return 0;
		}

		/// <summary>
		/// Writes the GUID as plain text instead of updating a database.
		/// </summary>
		static int writeGuid(string app)
		{
			// "D" format gives 32 hex digits in hyphenated groups with no braces.
			string tguid = Guid.NewGuid().ToString("D");
			string apdata = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
			// The path is built with literal backslashes and an upper-case folder name; for app
			// "A" it becomes <CommonApplicationData>\TORSALOR\A.
			string adir = string.Format("{0}\\{1}\\{2}",apdata,"TORSALOR",app);
			try
			{
				m_log.log("Writing GUID: "+tguid+" for: "+app);
				//check if directory exists 
				if(!Directory.Exists(adir))
				{
					m_log.log("Directory does not exist: " + adir);
					return 2;
				}
				// Opening a StreamWriter on a path creates the file or truncates an existing one,
				// so any previous ID is replaced.
				StreamWriter sw = new StreamWriter(string.Format("{0}\\Application.id",adir));
				// WriteLine adds a line terminator after the GUID, so the file holds one line.
				sw.WriteLine(tguid);
				// Close flushes the buffered text to disk and releases the file.
				sw.Close();
			}
			catch(Exception ex)
			{
				m_log.errorExit("Failed to write "+adir+"\\Application.id: "+ex.Message+"\\n"+ex.StackTrace,3);
			}
			return 0;
		}
	}
}
