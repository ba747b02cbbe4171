/*
 * Turns verified laboratory results for one sample into queued output for a device: a host
 * interface, report printer, file device, e-mail server or fax. The two public entry points first
 * run count queries to skip samples or orders that still have unverified results. They then lock
 * the sample record and call updateOutput, which marks the pending soutlist/ooutlist rows as
 * reported and decides the output type. Next they call a queueReport overload, chosen at runtime
 * from the device's actual type, and release the lock in a finally block. queueReport renders the
 * report through RenderReport and hands the stream to OutputHelper, which returns DSQueue entries.
 * GetFinalQuery and GetInterimQuery build the SQL that selects samples or orders still waiting for
 * output on a device.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using xEngine.Connector.ServerSocket;
using xEngine.Framework;




namespace peldaBex
{
    /// <summary>
    /// Holds one logger and three helpers created in the constructor, so an instance can serve any
    /// number of samples in sequence. Each public output call takes and releases its own sample
    /// lock.
    /// </summary>
    public class PrintReportOut
    {
        /// <summary>
        /// Bit flag tested against a file device's attribute word. When it is set, the file-device
        /// queries select samples by collection date and device only, and skip the physician and
        /// location lists.
        /// </summary>
        const int fileIOCollectedSamples = 1024;

        /// <summary>
        /// Supplied by the caller; used for debug and error tracing, and passed on to OutputHelper
        /// for printer and file output and to FaxReportOut.
        /// </summary>
        Logger m_log;
        /// <summary>
        /// Runs the generic count and data-table queries, reads sample and patient output data, and
        /// takes and releases sample record locks.
        /// </summary>
        PatientHelper ph;
        DateTimeHandler dth;
        /// <summary>
        /// Produces the rendered report stream for a sample. Every queueReport overload except fax
        /// goes through its renderSeparateReports call.
        /// </summary>
        RenderReport reporting;

        /// <summary>
        /// Process-wide singletons: globalData supplies the GUID strings given to OutputHelper, and
        /// logger records an application event when rendering yields no stream.
        /// </summary>
        GlobalData globalData = GlobalData.Instance;
        xLogger logger = xLogger.Instance;

        /// <summary>
        /// The constructor only stores the logger and creates helpers; no database work happens
        /// until an output method is called.
        /// </summary>
        public PrintReportOut(Logger log_)
        {
            m_log = log_;
            ph = new PatientHelper();
            dth = new DateTimeHandler();
            reporting = new RenderReport();
        }

        /// <summary>
        /// Returns the portal client of the sample's ordering location. It returns null when the
        /// sample, its location id, its location row or the location GUID is missing.
        /// </summary>
        static public xPortalClient IsOkToWeb(int sid, Host host)
        {
            // The method is static, so it cannot use the instance helper field and makes its own
            // PatientHelper.
            PatientHelper ph = new PatientHelper();
            Sample sample = ph.readSample(sid);

            if (sample == null)
                return null;

            // Checks the nullable ordering-location field before the location lookup, because
            // readLocation needs an actual id.
            if (sample.s_orderlocation_ == null)
                return null;

            LocationsHelper lh = new LocationsHelper();
            LOCATIONS location = lh.readLocation(sample.s_orderlocation_);

            // The location GUID is the key for the portal-client lookup, so a blank GUID ends the
            // search with null, the same as a missing row.
            if (location == null || string.IsNullOrWhiteSpace(location.loc_guid.Get()))
                return null;

            xPortalHelper ph1 = new xPortalHelper();
            return ph1.ReadxPortalClient(location.loc_guid.Get());
        }

        /// <summary>
        /// Handles interim output for one sample. It uses the rtype argument only to accept the
        /// call; all later steps are fixed to RReportType.Interim. Orders that qualify are
        /// collected first, and the sample is locked only when at least one remains.
        /// </summary>
        public List<DSQueue> outputReportIntrim(int sid, dynamic device_, RReportType rtype, List<object> oList = null)
        {
            // Replaced by the query result a few lines below; this first instance is never filled.
            DataTable dt = new DataTable();
            dynamic device = null;
            // Accepts report printers and hosts; both expose a device member, whose dev_id the
            // order query needs.
            if (device_.GetType() == typeof(xReportPrinter))
                device = (xReportPrinter)device_;
            else if (device_.GetType() == typeof(Host))
                device = (Host)device_;

            Locking locking = null;
            Sample sample = null;
            List<int> returnList = new List<int>();
            List<DSQueue> dsList = new List<DSQueue>();

            // Selects this sample's orders whose status is V while the sample itself is not yet V
            // or D, and which have an output row for this device. For example, dev_id 7 and sid 42
            // end the SQL with "oo_devid = 7 And o_sid=42;".
            string query = @"SELECT o_sid, o_id FROM orders LEFT JOIN samples ON s_id = o_sid LEFT JOIN ooutlist ON oo_oid = o_id ";
            string where = @"WHERE o_status = 'V' AND s_status NOT IN ('V','D') AND oo_devid = {0} And o_sid={1};";
            query = query + string.Format(where, device.device.dev_id.Get(), sid);
            // Runs before the try block, so a failing query goes to the caller instead of being
            // logged here.
            dt = ph.genericDtQuery(query);

            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Checks each order separately, so one order whose tests still have unverified
                    // results does not hold back the other orders of the sample.
                    int o_id = Convert.ToInt32(dr["o_id"]);
                    if (!isOrderRaceCondition(o_id))
                        returnList.Add(o_id);
                }

                // Returns before any lock is taken. At this point locking is still null, so the
                // finally block has nothing to release.
                if (returnList.Count == 0)
                    return new List<DSQueue>();

                locking = new Locking();
                m_log.Debug("Locking Sample Record");
                // readSampleLock hands back its own Locking object through the out parameter,
                // which replaces the one created just above. The lock status is read from that
                // returned object.
                sample = ph.readSampleLock(sid, null, out locking);

                if (locking.lockstatus == LockStatus.LockOK)
                {
                    // Loads the patient with the sample at samplist[0]. Both updateOutput and the
                    // queueReport overloads read index 0.
                    Patient patient = ph.readSampleOutputData(sample);
                    // With a non-null order list, the Interim branch stamps each order's pending
                    // ooutlist row. It returns Ammended if any of those rows was amended, and
                    // Interim otherwise.
                    OutType outputType = updateOutput(device, sid, patient, RReportType.Interim, returnList);
                    if (outputType == OutType.none)
                        m_log.Debug4("No new reports to output for this sample");
                    else
                    {
                        // device is dynamic, so the queueReport overload is picked at runtime from
                        // its real type: Host or xReportPrinter.
                        dsList = queueReport(device, sample, patient, RReportType.Interim, outputType);
                    }
                }
                else
                {
                    m_log.Debug4("Unable ot Lock Sample");
                }

            }
            catch(Exception ex)
            {
                // Exceptions are logged and swallowed. The caller receives whatever dsList held
                // when the error occurred, which is empty if the failure came before queueing.
                m_log.Error("*** Exception ***");
                m_log.Error(ex.Message);
            }
            finally
            {
                // Releases the lock on success, on a failed lock attempt and after an exception
                // alike, provided readSampleLock produced a Locking object.
                if (locking != null)
                    ph.releaseLock(locking);
            }

            // An empty list means no order qualified, the lock failed, nothing was rendered or an
            // exception occurred. The caller cannot tell these cases apart.
            return dsList;
        }

        /// <summary>
        /// Handles final and other non-interim output. rtype is passed through to updateOutput and
        /// queueReport, and oList is passed to queueReport; for e-mail, oList can carry a prepared
        /// xEmail.
        /// </summary>
        public List<DSQueue> outputReportFinal(int sid, dynamic device_, RReportType rtype, List<object> oList = null)
        {

            // Any unverified result or order on the sample stops final output before locking. This
            // path returns null, not an empty list, so callers must check for both.
            if (isSampleRaceCondition(sid))
                return null;

            Sample sample = null;
            Locking locking = null;
            List<DSQueue> dsList = new List<DSQueue>();

            try
            {
 
                m_log.Debug3(string.Format("Locking Sample ID {0}", sid));
                locking = new Locking();
                // The out parameter replaces the Locking created on the line above; its lockstatus
                // decides whether work goes on.
                sample = ph.readSampleLock(sid, null, out locking);

                // On a failed lock the method returns an empty list, and the finally block still
                // calls releaseLock on the returned Locking.
                if(locking.lockstatus != LockStatus.LockOK)
                {
                    m_log.Debug("Failed to Lock SID ", sid);
                    return new List<DSQueue>();
                }

                m_log.Debug4("Reading Output Data for " + sample.s_accno.Get());
                Patient patient = ph.readSampleOutputData(sample);
                // device_ is dynamic, so C# resolves the private updateOutput overload at runtime
                // from the device's type. That overload maps the device to the numeric id that
                // updateOutput tracks output under.
                OutType outputType = updateOutput(device_, sid, patient, rtype);
                m_log.Debug4("Queueing Report");
                // outputType can be OutType.none here, and it is still handed to queueReport and
                // the renderer.
                dsList = queueReport(device_, sample, patient, rtype, outputType, oList);
            }
            catch(Exception ex)
            {
                // Errors are logged and swallowed; callers get the list as it stood, usually
                // empty.
                m_log.Error("*** Exception ***");
                m_log.Error(ex.Message);
            }
            finally
            {
                if (locking != null)
                    ph.releaseLock(locking);
            }

            return dsList;
        }

        /// <summary>
        /// Records that output has been produced and reports what kind it was. The sample-level
        /// types (Final, BatchFinal) work from the soutlist row, and the order-level types
        /// (Interim, BatchInterim) work from ooutlist rows. The inquiry types only read the last
        /// reported type and change nothing. Rows are found by this device id, so the same sample
        /// can be reported once per device.
        /// </summary>
        public OutType updateOutput(int devid_, int sid, Patient patient, RReportType type, List<int> orderlist = null)
        {

            switch (type)
            {
                case RReportType.Final:
                    SoutList soutlist = new SoutList();
                    // Fetches the sample's newest soutlist row for this device that has not been
                    // reported. Its so_outtype becomes the method's result.
                    SoutList latestSout = soutlist.GetSoutNotReported(sid, devid_);
                    // With no pending row, or a row whose type is none, nothing is marked and
                    // OutType.none is returned.
                    if (latestSout == null || latestSout.so_outtype == OutType.none)
                        return OutType.none;

                    // The row is tagged as a sample-level report and timestamped before it is
                    // saved as reported.
                    latestSout.so_rpttype = OutRptType.sample;
                    latestSout.so_dt = DateTime.Now;
                    DateTime dtReported = DateTime.Now;
                    soutlist.SetSoutReported(latestSout);

                    OoutList ooutlist = new OoutList();
                    // Every order of the sample at samplist[0] gets the sample row's type and
                    // timestamp on its own pending ooutlist row, so the order rows match the
                    // sample row. Orders without a pending row for this device are left alone.
                    foreach (Order order in patient.samplist[0].orders)
                    {
                        OoutList latestOout = ooutlist.GetOoutNotReported(order.o_id.Get().Value, devid_);
                        if (latestOout != null)
                        {
                            latestOout.oo_outtype = latestSout.so_outtype;
                            latestOout.oo_dt = latestSout.so_dt;
                            ooutlist.SetOoutReported(latestOout);
                        }
                    }
                    // For example, a pending soutlist row of type Ammended makes the method return
                    // Ammended once all rows are marked.
                    return latestSout.so_outtype;

                // Interim works only from the orderlist the caller supplies; a null list drops to
                // the final return with none. Each id in the list that has a pending row is
                // stamped with the current time and saved as reported.
                case RReportType.Interim:
                    OoutList ooutList = new OoutList();
                    if(orderlist != null)
                    {
                        bool containsAmmended = false;
                        // The result is Ammended if any pending row was amended. For example, with
                        // orders 5 and 6 where only 6 is Ammended, the result is Ammended. The
                        // result is Interim even when none of the ids had a pending row.
                        foreach (int oid in orderlist)
                        {
                            OoutList ooutitem = ooutList.GetOoutNotReported(oid, devid_);
                            if (ooutitem != null)
                            {
                                if (ooutitem.oo_outtype == OutType.Ammended)
                                    containsAmmended = true;

                                ooutitem.oo_dt = DateTime.Now;
                                ooutList.SetOoutReported(ooutitem);
                            }
                        }

                        if (containsAmmended)
                            return OutType.Ammended;

                        return OutType.Interim;
                    }
                    break;

                // Reads the type most recently reported for the sample through the out parameter,
                // without changing any row. none is returned when the lookup sets nothing.
                case RReportType.FinalInquiry:
                    SoutList OutInquiry = new SoutList();
                    OutType typInquiry = OutType.none;
                    OutInquiry.GetLastReported(sid, out typInquiry);
                    return typInquiry;

                // Same read-only lookup as above, but on the order-level ooutlist rows of the
                // sample.
                case RReportType.InterimInquiry:
                    OoutList InquiryList = new OoutList();
                    OutType inq = OutType.none;
                    InquiryList.GetOoutLastReported(sid, out inq);
                    return inq;

                // Follows the same steps as Final: take the pending sample row, mark it reported,
                // then copy its type and timestamp onto each order's pending row.
                case RReportType.BatchFinal:
                    SoutList soutlist2 = new SoutList();
                    SoutList latestBatchSout = soutlist2.GetSoutNotReported(sid, devid_);
                    if (latestBatchSout == null || latestBatchSout.so_outtype == OutType.none)
                        return OutType.none;

                    latestBatchSout.so_rpttype = OutRptType.sample;
                    latestBatchSout.so_dt = DateTime.Now;
                    DateTime dtbReported = DateTime.Now;
                    soutlist2.SetSoutReported(latestBatchSout);

                    OoutList ooutlist2 = new OoutList();
                    foreach (Order order in patient.samplist[0].orders)
                    {
                        OoutList latestOout = ooutlist2.GetOoutNotReported(order.o_id.Get().Value, devid_);
                        if (latestOout != null)
                        {
                            latestOout.oo_outtype = latestBatchSout.so_outtype;
                            latestOout.oo_dt = latestBatchSout.so_dt;
                            ooutlist2.SetOoutReported(latestOout);
                        }
                    }
                    return latestBatchSout.so_outtype;

                // Follows the same steps as Interim, over the caller's order list.
                case RReportType.BatchInterim:
                    OoutList oualist = new OoutList();
                    if (orderlist != null)
                    {
                        bool containsAmmended = false;
                        foreach (int oid in orderlist)
                        {
                            OoutList ooutitem = oualist.GetOoutNotReported(oid, devid_);
                            if (ooutitem != null)
                            {
                                if (ooutitem.oo_outtype == OutType.Ammended)
                                    containsAmmended = true;

                                ooutitem.oo_dt = DateTime.Now;
                                oualist.SetOoutReported(ooutitem);
                            }
                        }

                        if (containsAmmended)
                            return OutType.Ammended;

                        return OutType.Interim;
                    }
                    break;
            }

            // Reached by the Interim cases when orderlist is null, and by any RReportType with no
            // case above.
            return OutType.none;
        }

        /// <summary>
        /// Private overloads like this one map each device type to the id that output is tracked
        /// under. They are chosen at runtime when the caller passes a dynamic device.
        /// </summary>
        OutType updateOutput(Host device, int sid, Patient patient, RReportType type, List<int> orderlist = null)  // overload
        {
            return this.updateOutput(device.host_Devid.Value, sid, patient, type, orderlist);
        }

        /// <summary>
        /// Report printers are tracked under rpd_devid; the overload needs it to have a value.
        /// </summary>
        OutType updateOutput(xReportPrinter device, int sid, Patient patient, RReportType type, List<int> orderlist = null)  // overload
        {
            return this.updateOutput(device.rpd_devid.Get().Value, sid, patient, type, orderlist);
        }

        /// <summary>
        /// File devices use the same rpd_devid field as report printers.
        /// </summary>
        OutType updateOutput(xFileIO device, int sid, Patient patient, RReportType type, List<int> orderlist = null) // overload
        {
            return this.updateOutput(device.rpd_devid.Get().Value, sid, patient, type, orderlist);
        }

        /// <summary>
        /// The e-mail device argument is not used for the id. The configured e-mail server's
        /// device_id is used instead, so all e-mail output shares one tracking id.
        /// </summary>
        OutType updateOutput(eMail device, int sid, Patient patient, RReportType type, List<int> orderlist = null)  // overload
        {
            eMailHelper eHelp = new eMailHelper();
            eMailServer server = eHelp.readEmailServer();

            return this.updateOutput(server.device_id.Get().Value, sid, patient, type, orderlist);
        }

        /// <summary>
        /// Fax devices are tracked under fax_devid.
        /// </summary>
        OutType updateOutput(xFaxPrinter device, int sid, Patient patient, RReportType type, List<int> orderlist = null)  // overload
        {
            return updateOutput(device.fax_devid.Get().Value, sid, patient, type, orderlist);
        }


        /// <summary>
        /// Chooses the HL7 message type from the host's device type. Only HOST_IMUTIL renders a
        /// report; billing and ADT hosts are queued with a null stream.
        /// </summary>
        List<DSQueue> queueReport(Host device, Sample sample, Patient patient, RReportType rtype, OutType type, List<object> list = null)  // overload
        {
            List<DSQueue> dsList = new List<DSQueue>();
            // Host and e-mail output create OutputHelper with the xDSGuid string and no logger;
            // printer and file output use xLabGUID and the instance logger.
            OutputHelper oHelper = new OutputHelper(globalData.xDSGuid.ToString(), null);

            Stream renderStream = null;
            // The three device-type checks are separate ifs, but dev_type matches at most one of
            // them, so the list holds at most one entry.
            if (device.device.dev_type == xEngine.Framework.kvDeviceType.HOST_IMUTIL)
            {
                // Renders with the sample id, output type, the host's device id and the report
                // type. The three boolean flags are all passed as false.
                renderStream = reporting.renderSeparateReports(sample.s_id.Get(), type, device.device.dev_id.Get().Value, rtype, false, false, false);
                // A null stream is treated as no report types being configured, so nothing is
                // queued and an empty list is returned.
                if (renderStream == null)
                {
                    logger.logEvnt(xLogger.ErrorType.Application, "Reporting", "No Report types have been selected in System Parameters");
                    return dsList;
                }

                DSQueue dsq = oHelper.printHL7Results(device, patient, DSQMessageType.HostResult, renderStream);
                dsList.Add(dsq);
            }

            if (device.device.dev_type == xEngine.Framework.kvDeviceType.HOST_BILLING)
            {
                DSQueue dsq = oHelper.printHL7Results(device, patient, DSQMessageType.HostBilling, renderStream);
                dsList.Add(dsq);
            }

            if (device.device.dev_type == xEngine.Framework.kvDeviceType.HOST_ADT)
            {
                DSQueue dsq = oHelper.printHL7Results(device, patient, DSQMessageType.HostAdt, renderStream);
                dsList.Add(dsq);
            }
            return dsList;
        }

        /// <summary>
        /// Renders the sample's report for a report printer and queues it as PrintSampleReport. The
        /// rendered stream lives only for the using block, which ends right after printStream
        /// returns.
        /// </summary>
        List<DSQueue> queueReport(xReportPrinter thisPrinter, Sample sample, Patient thisPatient, RReportType rtype, OutType type, List<object> list = null)  // overload
        {
            List<DSQueue> dsQList = new List<DSQueue>();

            m_log.Debug4("Queuing report for Accession: " + sample.s_accno.Get());

            // Loads the printer's xDevice record by rpd_devid before rendering.
            xDeviceHelper devHelp = new xDeviceHelper();
            m_log.Debug4("Reading Device " + thisPrinter.dev_name.Get());
            xDevice device = devHelp.readDeviceBy(thisPrinter.rpd_devid.Get());

            m_log.Debug4("Rendering Report");

            // Rendering uses the printer's device.dev_id, while tracking in updateOutput uses
            // rpd_devid.
            using (Stream renderStream = reporting.renderSeparateReports(sample.s_id.Get(), type, thisPrinter.device.dev_id.Get().Value, rtype, false, false, false))
            {
                if (renderStream == null)
                {
                    logger.logEvnt(xLogger.ErrorType.Application, "Reporting", "No Report types have been selected in System Parameters");
                    return dsQList;
                }

                m_log.Debug4("Creating Output Helper");
                if (renderStream == null)
                    throw new Exception("Rendering Report failed");

                // Printer and file output create OutputHelper with the lab GUID and pass the
                // logger along.
                OutputHelper oHelper = new OutputHelper(globalData.xLabGUID.ToString(), m_log);

                m_log.Debug4("Outputting Report");
                // The returned DSQueue is the only item in the result list.
                DSQueue dsQ = oHelper.printStream(renderStream, thisPrinter, DSQMessageType.PrintSampleReport);
                dsQList.Add(dsQ);
            }
            return dsQList;
        }

        /// <summary>
        /// File-device output follows the same steps as printer output: load the device record,
        /// render inside a using block and queue the stream as PrintSampleReport.
        /// </summary>
        List<DSQueue> queueReport(xFileIO thisPrinter, Sample sample, Patient thisPatient, RReportType rtype, OutType type, List<object> list = null)  // overload
        {
            List<DSQueue> dsQList = new List<DSQueue>();

            m_log.Debug4("Queuing report for Accession: " + sample.s_accno.Get());

            xDeviceHelper devHelp = new xDeviceHelper();
            m_log.Debug4("Reading Device " + thisPrinter.dev_name.Get());
            xDevice device = devHelp.readDeviceBy(thisPrinter.rpd_devid.Get());

            m_log.Debug4("Rendering Report");

            // The file device's device.dev_id is passed to the renderer; the stream is disposed
            // when the block ends.
            using (Stream renderStream = reporting.renderSeparateReports(sample.s_id.Get(), type, thisPrinter.device.dev_id.Get().Value, rtype, false, false, false))
            {
                if (renderStream == null)
                {
                    logger.logEvnt(xLogger.ErrorType.Application, "Reporting", "No Report types have been selected in System Parameters");
                    return dsQList;
                }

                m_log.Debug4("Creating Output Helper");
                if (renderStream == null)
                    throw new Exception("Rendering Report failed");

                OutputHelper oHelper = new OutputHelper(globalData.xLabGUID.ToString(), m_log);

                m_log.Debug4("Outputting Report");
                // The xFileIO object is passed as the printer argument, so printStream accepts
                // file devices as well as report printers.
                DSQueue dsQ = oHelper.printStream(renderStream, thisPrinter, DSQMessageType.PrintSampleReport);
                dsQList.Add(dsQ);
            }
            return dsQList;
        }

        /// <summary>
        /// Pairs a report stream with the xEmail message it belongs to.
        /// </summary>
        public class EmailClass
        {
            public Stream stream;
            public xEmail email;
        }

        /// <summary>
        /// Sends one sample report by e-mail. Recipients either come from configuration through
        /// getEmailList or are copied from a prepared xEmail passed as the first element of xemail.
        /// The server's own address is also added. Recipients are then grouped by password, and the
        /// PDF is encrypted with each group's password and sent to that group.
        /// </summary>
        List<DSQueue> queueReport(eMail email, Sample sample, Patient thisPatient, RReportType rtype, OutType type, List<object> xemail = null)  // overload
        {
            List<DSQueue> dsQList = new List<DSQueue>();

            m_log.Debug4("Queuing report for Accession: " + sample.s_accno.Get());

            xDeviceHelper devHelp = new xDeviceHelper();
            eMailHelper emHelp = new eMailHelper();

            // Uses the xDSGuid string and no logger, as host output does.
            OutputHelper oHelper = new OutputHelper(globalData.xDSGuid.ToString(), null);

            // The configured e-mail server gives the device record, the sender-side address added
            // to every group, and the device id used for tracking.
            eMailServer server = emHelp.readEmailServer();

            m_log.Debug4("Reading Device " + server.name.Get());
            xDevice device = devHelp.readDeviceBy(server.device_id.Get());

            xEmail email_ = null;
            List<EmailAddressInfo> emailAddresses;

            // A null xemail means the recipients and message text are built here. An empty
            // recipient list ends the method before any rendering.
            if (xemail == null)
            {
                emailAddresses = getEmailList(email, thisPatient);
                if (emailAddresses.Count == 0)
                    return dsQList;

                // The attachment is named after the accession number, so accession A100 gives
                // "A100.pdf". The subject starts with the report type name, as in "Final Sample
                // Report for LAST, FIRST".
                email_ = new xEmail()
                {
                    attachmentName = thisPatient.samplist[0].s_accno.Get() + ".pdf",
                    subject = Enum.GetName(typeof(RReportType), rtype) + " Sample Report for " + thisPatient.pt_lname.Get() + ", " + thisPatient.pt_fname.Get(),
                    body = "Email Report for," + thisPatient.pt_lname.Get() + ", " + thisPatient.pt_fname.Get() + " " + thisPatient.pt_mi.Get()
                };

                // The server's own address is added with type SMTPToEMAIL and an empty password.
                // It is pulled out again before grouping and then appended to each group.
                emailAddresses.Add(new EmailAddressInfo
                {
                    EmailType = kvKey.SMTPToEMAIL,
                    EmailAddress = server.emailaddress.Get(),
                    EmailPassword = string.Empty
                });
            }
            else
            {
                // Only the first element of the list is used, and it must be an xEmail or the cast
                // throws.
                xEmail temp = (xEmail)xemail[0];
                email_ = new xEmail()
                {
                    attachmentName = temp.attachmentName,
                    subject = temp.subject,
                    body = temp.body
                };

                // Copied recipients all take the single password stored on the prepared xEmail, so
                // this path forms one password group. The server entry is not added on this path,
                // so the later search for SMTPToEMAIL finds nothing.
                emailAddresses = new List<EmailAddressInfo>();
                foreach (EmailAddressInfo eai in temp.emailAddresses)
                {
                    emailAddresses.Add(new EmailAddressInfo
                    {
                        EmailType = eai.EmailType,
                        EmailAddress = eai.EmailAddress,
                        EmailPassword = temp.password

                    });
                }
            }

            string email_subj = thisPatient.pt_lname.Get() + ", " + thisPatient.pt_fname.Get() + " " + thisPatient.pt_mi.Get() + "  Accession: " + thisPatient.samplist[0].s_accno.Get();

            m_log.Debug4("Rendering Report");

            // The report is rendered once, and the same stream is encrypted separately for each
            // password group.
            using (Stream renderStream = reporting.renderSeparateReports(sample.s_id.Get(), type, email.device.dev_id.Get().Value, rtype, false, false, false))
            {
                if (renderStream == null)
                {
                    logger.logEvnt(xLogger.ErrorType.Application, "Reporting", "No Report types have been selected in System Parameters");
                    m_log.Error("Could not create report for " + sample.s_accno.Get());
                    return dsQList;
                }

                // a password exists for every email address, so we group emails by password and create the pdf, one for each password. 
                EmailAddressInfo ccEmail = emailAddresses.Find(ea => ea.EmailType == kvKey.SMTPToEMAIL);
                emailAddresses.Remove(ccEmail);    // remove the server's own entry

                // Each distinct password forms one group. For example, three recipients with
                // passwords p1, p1 and p2 give two groups and two encrypted PDFs.
                List<string> pwds = emailAddresses.Select(o => o.EmailPassword).Distinct().ToList();
                foreach (string itm in pwds)
                {
                    // email_ is reused for every group, so its password and address list are
                    // overwritten on each pass.
                    email_.password = itm;

                    // FindAll returns a new list, so adding the server entry below does not change
                    // the master emailAddresses list.
                    email_.emailAddresses = emailAddresses.FindAll(eai => eai.EmailPassword == itm);

                    // Collects the CC recipients of this group; the send below depends on how many
                    // there are.
                    List<EmailAddressInfo> temp = email_.emailAddresses.FindAll(eai => eai.EmailType == kvKey.SMTPCCEMAIL);
                    if (temp.Count > 1)
                    {
                        for (int i = 1; i < temp.Count - 1; i++)
                            emailAddresses.Remove(temp[i]);
                    }

                    // The server's own entry goes into every group's address list, so it is sent
                    // alongside each group's copy.
                    email_.emailAddresses.Add(ccEmail);

                    // A group is sent only if it holds at least one SMTPCCEMAIL address, so a
                    // group made only of BCC recipients is not sent.
                    if (temp.Count > 0)
                    {
                        // Each group receives the report encrypted with that group's password.
                        DSQueue dsQ = oHelper.eMailStream(oHelper.EncryptPdfStream(renderStream, email_.password), email_);
                    }
                    

                }
            }
            return dsQList;
        } // queueReport

        /// <summary>
        /// Fax output is handed to FaxReportOut, which renders and sends it itself. This overload
        /// returns null, so callers get null rather than a list for fax devices.
        /// </summary>
        List<DSQueue> queueReport(xFaxPrinter fax, Sample sample, Patient thisPatient, RReportType rtype, OutType type, List<object> list = null)  // overload
        {
            FaxReportOut fro = new FaxReportOut(m_log);
            fro.faxReport(sample.s_id.Get(), fax, type, rtype, sample, thisPatient,false);
            return null;
        }

        /// <summary>
        /// Builds the recipient list from the e-mail device's attribute bit flags. Each enabled
        /// source adds the address and password of the matching physician or location, and missing
        /// records are skipped. The same address can appear twice, for example when the ordering
        /// and primary physician are the same record. With only HomeLocation set, the list holds at
        /// most one entry.
        /// </summary>
        List<EmailAddressInfo> getEmailList(eMail email, Patient thisPatient)
        {
            string email_subj = thisPatient.pt_lname.Get() + ", " + thisPatient.pt_fname.Get() + " " + thisPatient.pt_mi.Get() + "  Accession: " + thisPatient.samplist[0].s_accno.Get() + ".pdf";
            PhysicianHelper pHelp = new PhysicianHelper();

            List<EmailAddressInfo> emailAddresses = new List<EmailAddressInfo>();

            // Ordering physician of the sample at samplist[0], added as a CC recipient with that
            // physician's own password.
            if ((email.email_attributes.Get() & (int)kvEmailConfig.HomeClinicianOrderPhysician) != 0)
            {
                PHYSICIANS docOrderPhy = pHelp.readPhysician(thisPatient.samplist[0].s_orderphysician.Get());
                if (docOrderPhy != null)
                    emailAddresses.Add(new EmailAddressInfo
                    {
                        EmailType = kvKey.SMTPCCEMAIL,
                        EmailAddress = docOrderPhy.doc_email.Get(),
                        EmailPassword = docOrderPhy.doc_password.Get()
                    });
            }

            // The patient's primary physician is also added as CC.
            if ((email.email_attributes.Get() & (int)kvEmailConfig.HomeClinicianPrimaryPhysician) != 0)
            {
                PHYSICIANS docPriPhy = pHelp.readPhysician(thisPatient.pt_primaryphysician.Get());
                if (docPriPhy != null)
                    emailAddresses.Add(new EmailAddressInfo
                    {
                        EmailType = kvKey.SMTPCCEMAIL,
                        EmailAddress = docPriPhy.doc_email.Get(),
                        EmailPassword = docPriPhy.doc_password.Get()
                    });
            }

            // Each copy-to doctor on the sample is added as BCC. Because the send step requires a
            // CC address in a group, a copy-to doctor whose password no CC recipient shares gets
            // nothing.
            if ((email.email_attributes.Get() & (int)kvEmailConfig.HomeClinicianDefaultDoctor) != 0)
            {
                foreach (DOCSELECT doc in thisPatient.samplist[0].copyTo)
                {
                    PHYSICIANS copyPhy = pHelp.readPhysician(doc.doc_id);
                    if (copyPhy == null)
                        continue;

                    emailAddresses.Add(new EmailAddressInfo
                    {
                        EmailType = kvKey.SMTPBCCEMAIL,
                        EmailAddress = copyPhy.doc_email.Get(),
                        EmailPassword = copyPhy.doc_password.Get()
                    });
                }
            }

            LocationsHelper lHelp = new LocationsHelper();

            // The sample's ordering location is added as CC with the location's password.
            if ((email.email_attributes.Get() & (int)kvEmailConfig.ClinicOrderingLaboratory) != 0)
            {
                LOCATIONS locOrder = lHelp.readLocation(thisPatient.samplist[0].s_orderlocation.Get());
                if (locOrder != null)
                    emailAddresses.Add(new EmailAddressInfo
                    {
                        EmailType = kvKey.SMTPCCEMAIL,
                        EmailAddress = locOrder.loc_email.Get(),
                        EmailPassword = locOrder.loc_password.Get()
                    });
            }

            // The patient's primary (home) location is added as CC.
            if ((email.email_attributes.Get() & (int)kvEmailConfig.HomeLocation) != 0)
            {
                LOCATIONS locHome = lHelp.readLocation(thisPatient.pt_primarylocation.Get());
                if (locHome != null)
                    emailAddresses.Add(new EmailAddressInfo
                    {
                        EmailType = kvKey.SMTPCCEMAIL,
                        EmailAddress = locHome.loc_email.Get(),
                        EmailPassword = locHome.loc_password.Get()
                    });
            }

            return emailAddresses;
        }

        /// <summary>
        /// Returns true when the sample still has any result, or any order, whose status is not V
        /// or D; in that case outputReportFinal skips the sample. For example, one result in status
        /// P makes the count at least 1, so the method returns true.
        /// </summary>
        public bool isSampleRaceCondition(int sid)
        {
            // The join pairs every result of the sample with every order of the same sample, so
            // the count is a number of pairs. Only whether it is zero matters.
            string query = "SELECT COUNT(*) FROM results LEFT JOIN orders ON o_sid = " + sid.ToString() + " WHERE (r_status NOT IN ('V','D') OR o_status NOT IN ('V','D')) AND r_sid = " + sid.ToString();
            int iRaced = ph.genericCountQuery(query);
            if (iRaced > 0)
                return true;
            else
                return false;
        }

        public bool isOrderRaceCondition(int? oid)
        {
            // A missing order id counts as a race, so outputReportIntrim leaves such an order out.
            if (oid == null)
                return true;

            // Joins the xtsrs rows for the order's test to that sample's results, counting results
            // whose status is not V or D. Any match means the order's tests are not all verified.
            string query = @"SELECT COUNT(*) FROM xtsrs  LEFT JOIN orders ON o_id = " + oid.ToString()
                + " LEFT JOIN results ON r_rsid = x_rs And r_sid = o_sid " +
                " WHERE x_ts = o_testid AND r_status NOT IN ('V','D')";

            return (ph.genericCountQuery(query) > 0);
        }

        /// <summary>
        /// Builds the SQL that lists samples waiting for final output on a device. The device's
        /// flags, id, start date and physician/location lists are read according to its type.
        /// Samples must have status V, be collected on or after that date, and have an unreported
        /// soutlist row for the device. The query ends in Group By s_id, so each sample appears
        /// once however many rows the joins produce.
        /// </summary>
        public string GetFinalQuery(dynamic device_)
        {
            dynamic device = null;
            int iChk = 0;
            int dev_Id = -1;
            string dt = string.Empty;
            List<xPhysician> thisDocs = new List<xPhysician>();
            List<xLocation> thisLocs = new List<xLocation>();
            PatientHelper ph = new PatientHelper();
            HostHelper hlpr = new HostHelper();
            Host host = null;

            // Devices of other types keep the defaults: flags 0, device id -1 and an empty date.
            if (device_.GetType() == typeof(xReportPrinter))
            {
                device = (xReportPrinter)device_;
                iChk = (int)(device.rpd_flags.Get().Value);
                dev_Id = (int)(device.rpd_devid.Get().Value);
                // The stored date keeps only its day; the time part becomes 00:00:00, so every
                // sample collected from the start of that day qualifies.
                dt = ((DateTime)(device.rpd_dt.Get())).ToString("yyyy-MM-dd 00:00:00");
                thisDocs = device.docList;
                thisLocs = device.loclist;
            }
            else if (device_.GetType() == typeof(Host))
            {
                device = (Host)device_;
                iChk = (int)(device.host_attributes.Get().Value);
                dev_Id = (int)(device.host_devid.Get().Value);
                dt = ((DateTime)(device.host_dt.Get())).ToString("yyyy-MM-dd 00:00:00");
                thisDocs = device.docList;
                thisLocs = device.locList;

                Host thisHost = (Host)device_;
                // For a host, looks up its ordering host. When one is found, the host query also
                // filters on that host's host_id through s_hostid.
                host = hlpr.ReadHostOrderingHostOf(thisHost.host_Devid);
            }
            else if (device_.GetType() == typeof(xFileIO))
            {
                device = (xFileIO)device_;
                iChk = (int)(device.host_attributes.Get().Value);
                dev_Id = (int)(device.host_devid.Get().Value);
                dt = ((DateTime)(device.host_dt.Get())).ToString("yyyy-MM-dd 00:00:00");
                thisDocs = device.docList;
                thisLocs = device.locList;
            }

            // determine if we need to check for review.
            bool reviewReq = getReviewRequired();

            string query = string.Empty;
            // File devices test the file-specific bit in the fileIOCollectedSamples constant;
            // hosts and other devices test kvOutputFinal.collectedSamples instead.
            if (device_.GetType() == typeof(xFileIO))
            {
                if ((iChk & fileIOCollectedSamples) != 0)
                {
                    // An so_dt equal to DateTime.MinValue written in the same format marks a
                    // soutlist row that has not been reported yet.
                    query = @"SELECT s_id FROM samples LEFT JOIN soutlist ON so_sid = s_id " +
                         @"WHERE s_status = 'V' " +
                         @"AND s_dtcollected >='" + dt + @"' " +
                         @"AND so_dt ='" + DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00") + @"' " +
                         @"AND so_devid =" + dev_Id + @" ";

                    // When the system review parameter is on, only reviewed samples are selected.
                    if (reviewReq)
                        query += " AND s_reviewed = TRUE ";

                    query += " Group By s_id;";
                }
                else
                {
                    // Looping through the docs and creating the wherin clause.
                    string wherinDoc = string.Empty;
                    // Builds an IN list from the physicians' xdl_dlid values. Ids 3 and 8 give "
                    // doc_id IN (3,8) " once the closing bracket is added below.
                    foreach (xPhysician itm in thisDocs)
                    {
                        if (wherinDoc == string.Empty)
                            wherinDoc = string.Format(" doc_id IN ({0}", itm.xdl_dlid.Get());
                        else    // not empty. needs comma
                            wherinDoc = string.Format("{0},{1}", wherinDoc, itm.xdl_dlid.Get());
                    }

                    if (wherinDoc != string.Empty)
                        wherinDoc += ") ";

                    // Looping through the locations and creating the wherin clause.
                    string wherinLoc = string.Empty;
                    foreach (xLocation itm in thisLocs)
                    {
                        if (wherinLoc == string.Empty)
                            wherinLoc = string.Format(" loc_id IN ({0}", itm.xdl_dlid.Get());
                        else    // not empty. needs comma
                            wherinLoc = string.Format("{0},{1}", wherinLoc, itm.xdl_dlid.Get());
                    }

                    if (wherinLoc != string.Empty)
                        wherinLoc += ") ";

                    // combine both wherin for doc and locations.
                    string wherin = string.Empty;
                    // Physician and location lists are ORed. With doctors 3 and 8 and location 2,
                    // the clause becomes " AND (  doc_id IN (3,8)  Or  loc_id IN (2) ) ". With
                    // both lists empty, no filter is added and every matching sample for the
                    // device qualifies.
                    if ((wherinDoc != string.Empty) || (wherinLoc != string.Empty))
                    {
                        wherin = " AND (";
                        if ((wherinDoc != string.Empty) && (wherinLoc == string.Empty))
                            wherin = wherin + " " + wherinDoc + ") ";
                        else if ((wherinDoc == string.Empty) && (wherinLoc != string.Empty))
                            wherin = wherin + " " + wherinLoc + ") ";
                        else    // both are not empty
                            wherin = wherin + " " + wherinDoc + " Or " + wherinLoc + ") ";

                    }


                    // Joins physicians and locations on the sample's ordering physician and
                    // location, so that the IN lists can filter on them.
                    query = @"SELECT s_id FROM samples LEFT JOIN soutlist ON so_sid = s_id LEFT JOIN physicians ON doc_id = s_orderphysician LEFT JOIN locations ON loc_id = s_orderlocation " +
                        @"WHERE s_status = 'V' " +
                        @"AND s_dtcollected >= '" + dt + @"' " +
                        @"AND so_dt = '" + DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00") + @"' " +
                        @"AND " + string.Format("so_devid = {0} ", dev_Id);

                    // if wherin isn't empty, add it. if wherin is empty, no need to add anything.
                    if (wherin != string.Empty)
                        query = query + " " + wherin;

                    // if review is required, add that in also. why else are we here.
                    if (reviewReq)
                        query += " AND s_reviewed = TRUE ";

                    query = query + @" Group By s_id;";
                }
            }
            else if (device_.GetType() == typeof(Host))
            {
                // A host yields a query only when its collectedSamples flag is set. Otherwise the
                // method returns an empty string, which callers must handle.
                if ((iChk & (int)kvOutputFinal.collectedSamples) != 0)
                {
                    query = @"SELECT
s_id, s_accno 
FROM samples 
LEFT JOIN soutlist ON so_sid = s_id 
WHERE s_status = 'V' 
AND s_dtcollected >='{0}' 
AND so_dt ='{1}' 
AND so_devid ={2} ";
                    // The placeholders take the start date, the unreported-marker timestamp and
                    // the device id, in that order.
                    query = string.Format(query, dt, DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00"), dev_Id);

                    // if a host is attached then...
                    if(host != null)
                        query = string.Format("{0} AND s_hostid = {1}", query, host.host_id.Get());

                    if (reviewReq)
                        query += " AND s_reviewed = TRUE ";
                    query += " Group By s_id;";

                }
            }
            else if ((iChk & (int)kvOutputFinal.collectedSamples) != 0)
            {
                // Report printers with the collected-samples flag select on date, device and
                // unreported rows only, with no physician or location filter.
                query = @"SELECT s_id, s_accno FROM samples LEFT JOIN soutlist ON so_sid = s_id " +
                                                        @"WHERE s_status = 'V' " +
                                                        @"AND s_dtcollected >='" + dt + @"' " +
                                                        @"AND so_dt ='" + DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00") + @"' " +
                                                        @"AND so_devid =" + dev_Id + @" ";

                // if a host is attached then...
                if (host != null)
                    query = string.Format("{0} AND s_hostid = {1}", query, host.host_id.Get());

                if (reviewReq)
                    query += " AND s_reviewed = TRUE ";

                query += " Group By s_id;";
            }
            else
            {
                // Looping through the docs and creating the wherin clause.
                string wherinDoc = string.Empty;
                // Same IN-list construction as the file-device branch, combined with OR below.
                foreach (xPhysician itm in thisDocs)
                {
                    if (wherinDoc == string.Empty)
                        wherinDoc = string.Format(" doc_id IN ({0}", itm.xdl_dlid.Get());
                    else    // not empty. needs comma
                        wherinDoc = string.Format("{0},{1}", wherinDoc, itm.xdl_dlid.Get());
                }

                if (wherinDoc != string.Empty)
                    wherinDoc += ") ";

                // Looping through the locations and creating the wherin clause.
                string wherinLoc = string.Empty;
                foreach (xLocation itm in thisLocs)
                {
                    if (wherinLoc == string.Empty)
                        wherinLoc = string.Format(" loc_id IN ({0}", itm.xdl_dlid.Get());
                    else    // not empty. needs comma
                        wherinLoc = string.Format("{0},{1}", wherinLoc, itm.xdl_dlid.Get());
                }

                if (wherinLoc != string.Empty)
                    wherinLoc += ") ";

                // combine both wherin for doc and locations.
                string wherin = string.Empty;
                if ((wherinDoc != string.Empty) || (wherinLoc != string.Empty))
                {
                    wherin = " AND (";
                    if ((wherinDoc != string.Empty) && (wherinLoc == string.Empty))
                        wherin = wherin + " " + wherinDoc + ") ";
                    else if ((wherinDoc == string.Empty) && (wherinLoc != string.Empty))
                        wherin = wherin + " " + wherinLoc + ") ";
                    else    // both are not empty
                        wherin = wherin + " " + wherinDoc + " Or " + wherinLoc + ") ";

                }


                // This branch also selects s_accno next to s_id.
                query = @"SELECT s_id, s_accno FROM samples LEFT JOIN soutlist ON so_sid = s_id LEFT JOIN physicians ON doc_id = s_orderphysician LEFT JOIN locations ON loc_id = s_orderlocation " +
                    @"WHERE s_status = 'V' " +
                    @"AND s_dtcollected >= '" + dt + @"' " +
                    @"AND so_dt = '" + DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00") + @"' " +
                    @"AND " + string.Format("so_devid = {0} ", dev_Id);

                // if a host is attached then...
                if (host != null)
                    query = string.Format("{0} AND s_hostid = {1}", query, host.host_id.Get());


                // if wherin isn't empty, add it. if wherin is empty, no need to add anything.
                if (wherin != string.Empty)
                    query = query + " " + wherin;


                // if review is required, add that in also. why else are we here.
                if (reviewReq)
                    query += " AND s_reviewed = TRUE ";

                query = query + @" Group By s_id;";
            }

            return query;
        }

        /// <summary>
        /// Builds the SQL that lists orders waiting for interim output on a device. Orders must
        /// have status V, their sample must not yet be V or D, and each needs an unreported
        /// ooutlist row for the device. The query groups by s_id, so the rows are per sample.
        /// Unlike the final query, the physician and location lists are added as two separate AND
        /// conditions, so with both present a sample must match both.
        /// </summary>
        public string GetInterimQuery(dynamic device_)
        {
            dynamic device = null;
            int iChk = 0;
            int dev_Id = -1;
            string dt = string.Empty;
            List<xPhysician> thisDocs = new List<xPhysician>();
            List<xLocation> thisLocs = new List<xLocation>();
            PatientHelper ph = new PatientHelper();
            HostHelper hlpr = new HostHelper();
            Host host = null;

            // Device fields are read as in GetFinalQuery, but here the host's ordering host is
            // looked up inside the Host query branch.
            if (device_.GetType() == typeof(xReportPrinter))
            {
                device = (xReportPrinter)device_;
                iChk = (int)(device.rpd_flags.Get().Value);
                dev_Id = (int)(device.rpd_devid.Get().Value);
                dt = ((DateTime)(device.rpd_dt.Get())).ToString("yyyy-MM-dd 00:00:00");
                thisDocs = device.docList;
                thisLocs = device.loclist;
            }
            else if (device_.GetType() == typeof(Host))
            {
                device = (Host)device_;
                iChk = (int)(device.host_attributes.Get().Value);
                dev_Id = (int)(device.host_devid.Get().Value);
                dt = ((DateTime)(device.host_dt.Get())).ToString("yyyy-MM-dd 00:00:00");
                thisDocs = device.docList;
                thisLocs = device.locList;
            }
            else if (device_.GetType() == typeof(xFileIO))
            {
                device = (xFileIO)device_;
                iChk = (int)(device.host_attributes.Get().Value);
                dev_Id = (int)(device.host_devid.Get().Value);
                dt = ((DateTime)(device.host_dt.Get())).ToString("yyyy-MM-dd 00:00:00");
                thisDocs = device.docList;
                thisLocs = device.locList;
            }

            // determine if we need to check for review.
            bool reviewReq = getReviewRequired();

            // Stays empty when a host lacks the collectedSamples flag; the method then returns an
            // empty string.
            string query = string.Empty;

            if (device_.GetType() == typeof(xFileIO))
            {
                // File devices with the collected-samples bit select by date, status, device and
                // the unreported-marker timestamp only.
                if ((iChk & fileIOCollectedSamples) != 0)
                {
                    query = @"SELECT s_accno, s_id, o_sid, o_id FROM orders LEFT JOIN samples ON s_id = o_sid LEFT JOIN ooutlist ON oo_oid = o_id " +
                    @"WHERE s_dtcollected >='" + dt + @"' " +
                    @"AND o_status = 'V' " +
                    @"AND s_status NOT IN ('V','D') " +
                    @"AND oo_dt = '" + DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00") + @"' " +
                    @"AND " + string.Format("oo_devid = {0} ", dev_Id);


                    // Review here is checked per order through o_reviewed, not per sample.
                    if (reviewReq)
                        query += " AND o_reviewed = TRUE ";

                    query = query + @" Group By s_id;";
                }
                else
                {
                    // Looping through the docs and creating the wherin clause.
                    string wherinDoc = string.Empty;
                    // Each list opens with its own " And ... IN (" and is closed when appended.
                    // Doctors 3 and 8 with location 2 add " And doc_id IN (3,8)) " and then " And
                    // loc_id IN (2)) ".
                    foreach (xPhysician itm in thisDocs)
                    {
                        if (wherinDoc == string.Empty)
                            wherinDoc = string.Format(" And doc_id IN ({0}", itm.xdl_dlid.Get());
                        else    // not empty. needs comma
                            wherinDoc = string.Format("{0},{1}", wherinDoc, itm.xdl_dlid.Get());
                    }

                    // Looping through the locations and creating the wherin clause.
                    string wherinLoc = string.Empty;
                    foreach (xLocation itm in thisLocs)
                    {
                        if (wherinLoc == string.Empty)
                            wherinLoc = string.Format(" And loc_id IN ({0}", itm.xdl_dlid.Get());
                        else    // not empty. needs comma
                            wherinLoc = string.Format("{0},{1}", wherinLoc, itm.xdl_dlid.Get());
                    }

                    // An empty physician or location list adds no condition, so with both empty
                    // only the date, status and device filters apply.
                    query = @"SELECT s_accno, s_id, o_sid, o_id FROM orders LEFT JOIN samples ON s_id = o_sid LEFT JOIN ooutlist ON oo_oid = o_id LEFT JOIN physicians ON doc_id = s_orderphysician LEFT JOIN locations ON loc_id = s_orderlocation " +
                            @"WHERE s_dtcollected >='" + dt + @"' " +
                            @"AND o_status = 'V' " +
                            @"AND s_status NOT IN ('V','D') " +
                            @"AND oo_dt = '" + DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00") + @"' " +
                            @"AND " + string.Format("oo_devid = {0} ", dev_Id);

                    // if wherin isn't empty, add it. if wherin is empty, no need to add anything.
                    if (wherinDoc != string.Empty)
                        query += wherinDoc + ") ";
                    // add location
                    if (wherinLoc != string.Empty)
                        query += wherinLoc + ") ";

                    if (reviewReq)
                        query += " AND o_reviewed = TRUE ";

                    // Grouping by s_id returns one row per sample, even though order columns are
                    // selected.
                    query = query + @" Group By s_id;";
                }
            }
            else if (device_.GetType() == typeof(Host))
            {
                Host thisHost = (Host)device_;
                // When the host has an ordering host, only samples with that host's s_hostid are
                // selected.
                host = hlpr.ReadHostOrderingHostOf(thisHost.host_Devid);


                if ((iChk & (int)kvOutputFinal.collectedSamples) != 0)
                {
                    query = @"SELECT s_accno, s_id, o_sid, o_id FROM orders LEFT JOIN samples ON s_id = o_sid LEFT JOIN ooutlist ON oo_oid = o_id " +
                    @"WHERE s_dtcollected >='" + dt + @"' " +
                    @"AND o_status = 'V' " +
                    @"AND s_status NOT IN ('V','D') " +
                    @"AND oo_dt = '" + DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00") + @"' " +
                    @"AND " + string.Format("oo_devid = {0} ", dev_Id);

                    if (host != null)
                        query = string.Format("{0} AND s_hostid = {1}", query, host.host_id.Get());

                    if (reviewReq)
                        query += " AND o_reviewed = TRUE ";

                    query += " Group By s_id;";
                }
            }
            else if ((iChk & (int)kvOutputFinal.collectedSamples) != 0)
            {
                // Report printers with the collected-samples flag get the date-and-device query
                // with no host filter.
                query = @"SELECT s_accno, s_id, o_sid, o_id FROM orders LEFT JOIN samples ON s_id = o_sid LEFT JOIN ooutlist ON oo_oid = o_id " +
                    @"WHERE s_dtcollected >='" + dt + @"' " +
                    @"AND o_status = 'V' " +
                    @"AND s_status NOT IN ('V','D') " +
                    @"AND oo_dt = '" + DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00") + @"' " +
                    @"AND " + string.Format("oo_devid = {0} ", dev_Id);

                if (reviewReq)
                    query += " AND o_reviewed = TRUE ";

                query += " Group By s_id;";
            }
            else
            {
                // Looping through the docs and creating the wherin clause.
                string wherinDoc = string.Empty;
                // Same separate AND clauses for physicians and locations as in the file-device
                // branch.
                foreach (xPhysician itm in thisDocs)
                {
                    if (wherinDoc == string.Empty)
                        wherinDoc = string.Format(" And doc_id IN ({0}", itm.xdl_dlid.Get());
                    else    // not empty. needs comma
                        wherinDoc = string.Format("{0},{1}", wherinDoc, itm.xdl_dlid.Get());
                }

                // Looping through the locations and creating the wherin clause.
                string wherinLoc = string.Empty;
                foreach (xLocation itm in thisLocs)
                {
                    if (wherinLoc == string.Empty)
                        wherinLoc = string.Format(" And loc_id IN ({0}", itm.xdl_dlid.Get());
                    else    // not empty. needs comma
                        wherinLoc = string.Format("{0},{1}", wherinLoc, itm.xdl_dlid.Get());
                }

                query = @"SELECT s_accno, s_id, o_sid, o_id FROM orders LEFT JOIN samples ON s_id = o_sid LEFT JOIN ooutlist ON oo_oid = o_id LEFT JOIN physicians ON doc_id = s_orderphysician LEFT JOIN locations ON loc_id = s_orderlocation " +
                        @"WHERE s_dtcollected >='" + dt + @"' " +
                        @"AND o_status = 'V' " +
                        @"AND s_status NOT IN ('V','D') " +
                        @"AND oo_dt = '" + DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00") + @"' " +
                        @"AND " + string.Format("oo_devid = {0} ", dev_Id);

                // if wherin isn't empty, add it. if wherin is empty, no need to add anything.
                if (wherinDoc != string.Empty)
                    query += wherinDoc + ") ";
                // add location
                if (wherinLoc != string.Empty)
                    query += wherinLoc + ") ";

                if (reviewReq)
                    query += " AND o_reviewed = TRUE ";

                query = query + @" Group By s_id;";
            }
            // The caller receives an empty string for a host without the collected-samples flag.
            return query;
        }


        /// <summary>
        /// Reads the SysReportReview system parameter. A missing parameter means review is not
        /// required, so the queries add no reviewed filter.
        /// </summary>
        private bool getReviewRequired()
        {
            SysParms parms = new SysParms();
            bool reviewReq = false;

            Parms reportReview = parms.getParms(parms.SysReportReview);
            if (reportReview != null)
                reviewReq = reportReview.sys_bool.Get();

            return reviewReq;
        }

        /// <summary>
        /// Returns true when no order of the sample is left unreviewed. IS NOT TRUE counts both
        /// false and NULL as unreviewed, and orders in status D are ignored. A sample with no
        /// orders returns true.
        /// </summary>
        public bool AllOrdersReviewed(int sid)
        {
            PatientHelper ph = new PatientHelper();
            string query = string.Format("Select Count(*) From orders where o_sid ={0} And o_reviewed IS NOT TRUE AND o_status != 'D'", sid);
            int orders = ph.genericCountQuery(query);

            // For example, two orders with one still unreviewed give a count of 1, so the method
            // returns false.
            return (orders == 0);
        }

    }

}
