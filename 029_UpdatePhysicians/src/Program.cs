/*
 * Seeds physician-to-location links, but only when the phytolocs count is below one. It reads the
 * database settings first and exits with code 4 if that fails. It then loads all locations and
 * walks each physician's doc_id and doc_location, building one list of links per physician and
 * writing it. A failed write sets exit code 1 and the loop goes on; an exception stops it. The
 * connection is closed at the end in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using peldaBex;

namespace UpdatePhysicians
{
    class Program
    {
        private static Logging.uLogging m_log = null;

        static void Main(string[] args)
        {
            peldaBex.readXML rxml = peldaBex.readXML.Instance;
            m_log = new Logging.uLogging();
            m_log.createLog(false);
            m_log.log("Creating DB Connection");
            if (!rxml.readDBxml("TorsaLor", "xLab", "xLab.xml"))
            {
                m_log.log("Failed to make DB Connection");
                Environment.Exit(4);
            }

            peldaBex.MySQLHelper msql = null;

            try
            {
                msql = new peldaBex.MySQLHelper();
                // Any existing row skips the whole pass, so a rerun after a seed does nothing
                // here.
                if (msql.getScalarInt("Select Count(*) from phytolocs") < 1)
                {
                    List<peldaBex.LOCATIONS> locs = new peldaBex.LocationsHelper().readLocations();
                    foreach(System.Data.DataRow row in msql.dtQuery("Select doc_id,doc_location from physicians").Rows)
                    {
                        // The value -1 links a physician to every location. For example, with
                        // three locations, doc 7 gets three links, one per location ID, all
                        // written in one call.
                        if ((int)row["doc_location"] == -1)
                        {
                            List<peldaBex.PhyToLocDto> p2LList = new List<peldaBex.PhyToLocDto>();
                            peldaBex.PhyToLocDto p2l = null;
                            
                            foreach (peldaBex.LOCATIONS l in locs)
                            {
                                p2l = new peldaBex.PhyToLocDto();
                                p2l.docId = (int)row["doc_id"];
                                p2l.locId = l.LocationId;
                                p2LList.Add(p2l);
                            }
                            p2l = new peldaBex.PhyToLocDto();
                            // A failed write only marks the exit code, so the remaining physicians
                            // are still processed.
                            if (!p2l.Write(p2LList))
                                Environment.ExitCode = 1;
                        }
                        else
                        {
                            List<peldaBex.PhyToLocDto> p2LList = new List<peldaBex.PhyToLocDto>();
                            peldaBex.PhyToLocDto p2l = null;
                            // A physician whose location is not in the loaded list gets no link
                            // and no log entry.
                            peldaBex.LOCATIONS l = locs.Find(delegate (peldaBex.LOCATIONS lfp) { return lfp.LocationId == (int)row["doc_location"]; });
                            if (l != null)
                            {
                                p2l = new peldaBex.PhyToLocDto();
                                p2l.docId = (int)row["doc_id"];
                                p2l.locId = l.LocationId;
                                p2LList.Add(p2l);
                                if (!p2l.Write(p2LList))
                                    Environment.ExitCode = 1;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Any failure stops the loop, keeping rows already written, and the process
                // ends with a failure exit code.
                m_log.log("Exception: " + e.Message + "\n" + e.StackTrace);
                Environment.ExitCode = 1;
            }
            finally
            {
                // msql stays null if the constructor threw, so there is nothing to disconnect.
                if (msql != null)
                    msql.Disconnect();
            }
        }
    }
}
