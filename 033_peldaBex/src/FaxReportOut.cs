/*
 * Finds fax numbers for a sample from physician and location records, can let the user choose
 * among them in a dialog, and queues one fax entry per chosen number that carries the rendered
 * report bytes. The first faxReport overload locks the sample, reads the patient's output data,
 * passes them to the second overload, and releases the lock in a finally block. The second and
 * third overloads test the printer's fax_flags bits for each source and pass the numbers to
 * queueReport. queueReport renders the report once and writes a faxque record for each number. The
 * third overload always shows the dialog and takes no lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// One row offered in FaxReportDialog. The name is the physician's first and last name joined
    /// by a space, or the location name, with a null location name shown as an empty string.
    /// </summary>
    public class FaxDialogItem
    {
        public string faxNumber { get; set; }
        public string faxName { get; set; }
    }

    public class FaxReportOut
    {
        /// <summary>
        /// Debug and error log that every method here writes to. It is passed in by the
        /// constructor.
        /// </summary>
        private Logger m_log;
        private GlobalData globalData = GlobalData.Instance;

        private PatientHelper ph;
        private DateTimeHandler dth;
        /// <summary>
        /// Renders the report stream in queueReport, once per queued fax job.
        /// </summary>
        private RenderReport reporting;
        /// <summary>
        /// Records an application event when rendering returns no stream.
        /// </summary>
        private xLogger logger = xLogger.Instance;

        public FaxReportOut(Logger log_)
        {
            m_log = log_;
            ph = new PatientHelper();
            dth = new DateTimeHandler();
            reporting = new RenderReport();
        }
        /// <summary>
        /// Faxes the report.
        /// </summary>
        /// <param name="sid">The sid.</param>
        /// <param name="faxPrinter">The fax printer.</param>
        /// <param name="type">The type.</param>
        /// <param name="rtype">The rtype.</param>
        public bool faxReport(int sid, xFaxPrinter faxPrinter, OutType type, RReportType rtype, bool fDialog = false)
        {
            m_log.Debug3(string.Format("Locking Sample ID {0}", sid));
            Locking pLock = new Locking();
            // The lock comes back through the out parameter. Any status other than LockOK returns
            // false before output data is read, and no release is attempted in that case.
            Sample thisSample = ph.readSampleLock(sid, null, out pLock);
            if (pLock.lockstatus != LockStatus.LockOK)
            {
                m_log.Debug(string.Format("Failed to Lock SID {0}", sid));
                return false;
            }

            m_log.Debug4("Reading Output Data for " + thisSample.s_accno.Get());
            Patient thisPatient = ph.readSampleOutputData(thisSample);
            bool status;
            try
            {
                // The sample stays locked while destinations are gathered, while the dialog is
                // open if one is shown, and while the report is rendered and queued.
                status = faxReport(sid, faxPrinter, type, rtype, thisSample, thisPatient, fDialog);
            }
            finally
            {
                // The lock is released once the overload below returns or throws.
                ph.releaseLock(pLock);
            }
            return status;
        }

        public bool faxReport(int sid, xFaxPrinter faxPrinter, OutType type, RReportType rtype, Sample sample, Patient thisPatient, bool fDialog = false)
        {

            // This local PhysicianHelper hides the PatientHelper field of the same name inside
            // this method.
            PhysicianHelper ph = new PhysicianHelper();
            List<string> phoneNumbers = new List<string>();
            List<FaxDialogItem> faxdialoglist = new List<FaxDialogItem>();

            // Each block tests one fax_flags bit, so any mix of the five sources can be on. A
            // source adds an entry only when its record exists, its fax number is non-empty and
            // its validate flag is set. Entries are added in this order: ordering physician,
            // primary physician, copied physicians, ordering location, primary location.
            // Duplicates are kept, so if the same doctor is both ordering and primary and both
            // bits are set, the number is queued twice.
            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxOrderingPhysician) != 0)
            {
                //get ordering physician's fax number

                PHYSICIANS ord_phys = ph.readPhysician(thisPatient.samplist[0].s_orderphysician.Get());

                if (ord_phys != null && !(String.IsNullOrEmpty(ord_phys.doc_fax.Get())) && ord_phys.doc_faxvalidate.Get())
                {
                    phoneNumbers.Add((String)ord_phys.doc_fax.Get());
                    FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)ord_phys.doc_fax.Get(), faxName = ord_phys.doc_fname.Get() + " " + ord_phys.doc_lname.Get() };
                    faxdialoglist.Add(faxItem);
                }
            }

            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxPrimaryPhysician) != 0)
            {
                PHYSICIANS pri_phys = ph.readPhysician(thisPatient.pt_primaryphysician.Get());
                if (pri_phys != null && !(String.IsNullOrEmpty(pri_phys.doc_fax.Get())) && pri_phys.doc_faxvalidate.Get())
                {
                    phoneNumbers.Add((String)pri_phys.doc_fax.Get());
                    FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)pri_phys.doc_fax.Get(), faxName = pri_phys.doc_fname.Get() + " " + pri_phys.doc_lname.Get() };
                    faxdialoglist.Add(faxItem);
                }
            }
            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxCopiedPhysician) != 0)
            {
                // Copied physicians come from copyTo on the first sample in samplist. Each valid
                // one adds an entry, in copyTo order.
                foreach (DOCSELECT docselect in thisPatient.samplist[0].copyTo)
                {
                    PHYSICIANS cop_phys = ph.readPhysician(docselect.doc_id);
                    if (cop_phys != null && !(String.IsNullOrEmpty(cop_phys.doc_fax.Get())) && cop_phys.doc_faxvalidate.Get())
                    {
                        phoneNumbers.Add((String)cop_phys.doc_fax.Get());
                        FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)cop_phys.doc_fax.Get(), faxName = cop_phys.doc_fname.Get() + " " + cop_phys.doc_lname.Get() };
                        faxdialoglist.Add(faxItem);
                    }
                }
            }

            LocationsHelper lh = new LocationsHelper();
            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxOrderingLocation) != 0)
            {
                // The ordering location comes from the first sample, while the primary location
                // below comes from the patient record.
                LOCATIONS ord_loc = lh.readLocation(thisPatient.samplist[0].s_orderlocation.Get());

                if (ord_loc != null && !(String.IsNullOrEmpty(ord_loc.loc_fax.Get())) && ord_loc.loc_faxvalidate.Get())
                {
                    phoneNumbers.Add((String)ord_loc.loc_fax.Get());
                    FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)ord_loc.loc_fax.Get(), faxName = ord_loc.loc_name.Get() ?? "" };
                    faxdialoglist.Add(faxItem);
                }

            }
            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxPrimaryLocation) != 0)
            {
                LOCATIONS pri_loc = lh.readLocation(thisPatient.pt_primarylocation.Get());
                if (pri_loc != null && !(String.IsNullOrEmpty(pri_loc.loc_fax.Get())) && pri_loc.loc_faxvalidate.Get())
                {
                    phoneNumbers.Add((String)pri_loc.loc_fax.Get());
                    FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)pri_loc.loc_fax.Get(), faxName = pri_loc.loc_name.Get() ?? "" };
                    faxdialoglist.Add(faxItem);
                }
            }

            // With the dialog, the user's selected numbers and chosen priority are queued, and
            // selecting nothing returns false with nothing queued. Without it, every collected
            // number is queued at normal priority. An empty list still reaches queueReport, which
            // writes a failed record for it.
            if (fDialog)
            {
                FaxReportDialog faxDlg = new FaxReportDialog();
                faxDlg.SetFaxList(faxdialoglist);
                faxDlg.ShowDialog();
                if (faxDlg.chosenPhoneNumber.Count == 0)
                    return false;
                else
                    queueReport(faxPrinter, sample, type, rtype, faxDlg.chosenPhoneNumber, faxDlg.priority);
            }
            else
                queueReport(faxPrinter, sample, type, rtype, phoneNumbers, kvPriority.pNORMAL);
            return true;
        }

        /// <summary>
        /// Runs the same source checks as the second overload. It appends dialog rows to the
        /// caller's list and returns the matching numbers in the same order.
        /// </summary>
        List<string> GetPhoneNumbers(xFaxPrinter faxPrinter, int sid, List<FaxDialogItem> faxdialoglist, Sample sample, Patient thisPatient)
        {
            List<string> phoneNumbers = new List<string>();

            PhysicianHelper ph = new PhysicianHelper();
            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxOrderingPhysician) != 0)
            {
                //get ordering physician's fax number

                PHYSICIANS ord_phys = ph.readPhysician(thisPatient.samplist[0].s_orderphysician.Get());

                if (ord_phys != null && !(String.IsNullOrEmpty(ord_phys.doc_fax.Get())) && ord_phys.doc_faxvalidate.Get())
                {
                    phoneNumbers.Add((String)ord_phys.doc_fax.Get());
                    FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)ord_phys.doc_fax.Get(), faxName = ord_phys.doc_fname.Get() + " " + ord_phys.doc_lname.Get() };
                    faxdialoglist.Add(faxItem);
                }
            }

            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxPrimaryPhysician) != 0)
            {
                PHYSICIANS pri_phys = ph.readPhysician(thisPatient.pt_primaryphysician.Get());
                if (pri_phys != null && !(String.IsNullOrEmpty(pri_phys.doc_fax.Get())) && pri_phys.doc_faxvalidate.Get())
                {
                    phoneNumbers.Add((String)pri_phys.doc_fax.Get());
                    FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)pri_phys.doc_fax.Get(), faxName = pri_phys.doc_fname.Get() + " " + pri_phys.doc_lname.Get() };
                    faxdialoglist.Add(faxItem);
                }
            }
            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxCopiedPhysician) != 0)
            {
                foreach (DOCSELECT docselect in thisPatient.samplist[0].copyTo)
                {
                    PHYSICIANS cop_phys = ph.readPhysician(docselect.doc_id);
                    if (cop_phys != null && !(String.IsNullOrEmpty(cop_phys.doc_fax.Get())) && cop_phys.doc_faxvalidate.Get())
                    {
                        phoneNumbers.Add((String)cop_phys.doc_fax.Get());
                        FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)cop_phys.doc_fax.Get(), faxName = cop_phys.doc_fname.Get() + " " + cop_phys.doc_lname.Get() };
                        faxdialoglist.Add(faxItem);
                    }
                }
            }

            LocationsHelper lh = new LocationsHelper();
            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxOrderingLocation) != 0)
            {
                LOCATIONS ord_loc = lh.readLocation(thisPatient.samplist[0].s_orderlocation.Get());

                if (ord_loc != null && !(String.IsNullOrEmpty(ord_loc.loc_fax.Get())) && ord_loc.loc_faxvalidate.Get())
                {
                    phoneNumbers.Add((String)ord_loc.loc_fax.Get());
                    FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)ord_loc.loc_fax.Get(), faxName = ord_loc.loc_name.Get() ?? "" };
                    faxdialoglist.Add(faxItem);
                }

            }
            if ((faxPrinter.fax_flags.Get() & (int)FaxOptions.fxPrimaryLocation) != 0)
            {
                LOCATIONS pri_loc = lh.readLocation(thisPatient.pt_primarylocation.Get());
                if (pri_loc != null && !(String.IsNullOrEmpty(pri_loc.loc_fax.Get())) && pri_loc.loc_faxvalidate.Get())
                {
                    phoneNumbers.Add((String)pri_loc.loc_fax.Get());
                    FaxDialogItem faxItem = new FaxDialogItem { faxNumber = (String)pri_loc.loc_fax.Get(), faxName = pri_loc.loc_name.Get() ?? "" };
                    faxdialoglist.Add(faxItem);
                }
            }
            return phoneNumbers;
        }

        /// <summary>
        /// Always shows the dialog. The patient's first sample is the one rendered and queued.
        /// </summary>
        public bool faxReport(xFaxPrinter faxPrinter_, int sid, Stream stream_, OutType type_, RReportType rtype_, Patient patient)
        {
            List<FaxDialogItem> faxdialoglist = new List<FaxDialogItem>();
            // Only the dialog rows filled in here are used. What gets queued is the user's
            // selection, not the returned list.
            GetPhoneNumbers(faxPrinter_, sid, faxdialoglist, patient.samplist[0], patient);

            FaxReportDialog faxDlg = new FaxReportDialog();
            faxDlg.SetFaxList(faxdialoglist);
            faxDlg.ShowDialog();
            if (faxDlg.chosenPhoneNumber.Count == 0)
                return false;

            xDeviceHelper dh = new xDeviceHelper();
            xDevice thisDevice = dh.readDeviceBy(faxPrinter_.fax_devid.Get());
            // Returns queueReport's result, so it also gives false when rendering or writing
            // fails.
            return queueReport(faxPrinter_, patient.samplist[0], type_, rtype_, faxDlg.chosenPhoneNumber, faxDlg.priority);

        }

        /// <summary>
        /// Returns false when the list is empty or when an exception is caught and logged. It
        /// returns true when entries are queued.
        /// </summary>
        bool queueReport(xFaxPrinter thisFax, Sample sample, OutType type, RReportType rtype, List<String> phoneNumbers, kvPriority priority)
        {
            //
            // queue report to send
            //
            m_log.Debug4("Queuing Fax report for Accession: " + sample.s_accno.Get());

            // The device is read before the try block, so an exception here reaches the caller and
            // is not logged by the handler below. Its dev_Guid becomes fax_destdevice on every
            // record.
            xDeviceHelper dh = new xDeviceHelper();
            m_log.Debug4("Reading Device " + thisFax.dev_name.Get());
            xDevice thisDevice = dh.readDeviceBy(thisFax.fax_devid.Get());
            //
            // render report
            //
            try
            {
                // The fxChartReport bit of fax_flags selects chart rendering.
                bool chart = (thisFax.fax_flags.Get() & (int)FaxOptions.fxChartReport) != 0;
                m_log.Debug4("Rendering Fax Report");
                // The report is rendered once for all numbers. The using block disposes the stream
                // after it has been turned into bytes.
                using (Stream report = reporting.renderSeparateReports(sample.s_id.Get(), type, thisFax.device.dev_id.Get().Value, rtype, chart, true, true))
                {
                    //check that a report stream was returned
                    m_log.Debug4("Creating Output Helper");
                    // A null stream means nothing was rendered. An application event is logged,
                    // and the throw below is caught at the end of this method.
                    if (report == null)
                    {
                        //no report types selected in sysparms, throw an application warning
                        logger.logEvnt(xLogger.ErrorType.Application, "Reporting", "No Report types have been selected in System Parameters");
                        // This throw is caught by the handler at the end of this method. It is
                        // logged there, and the method returns false.
                        throw new Exception("Rendering Fax Report failed");
                    }
                    APFileIO aio = new APFileIO(m_log);

                    // This single byte array is given to every record written below, so every
                    // destination gets the same content.
                    byte[] bytes = aio.StreamToByte(report);
                    m_log.Debug4("Creating faxque entries");
                    //
                    // create faxque entries
                    //
                    if (phoneNumbers.Count == 0)
                    {
                        // With no numbers, one record is still written with status "Failed", an
                        // empty phone and an explaining message, so the sample's failure is
                        // recorded. The method then returns false.
                        faxque fq = new faxque()
                        {
                            fax_status = "Failed",
                            fax_priority = priority,
                            fax_dt = DateTime.Now,
                            fax_phone = string.Empty,
                            fax_sid = sample.s_id.Get(),
                            fax_destdevice = thisDevice.dev_Guid,
                            fax_message = "No Validated Fax Numbers for sample",
                            fax_messageUid = Guid.NewGuid().ToString()
                        };

                        fq.fax_data = bytes;
                        faxque faxQue = fq;
                        faxQue.Write(faxQue);
                        return false;
                    }

                    // Each number gets its own record with status "new" and a fresh message Guid.
                    // For example, two numbers give two records with the same data and device but
                    // different phone and uid.
                    foreach (string phoneNumber in phoneNumbers)
                    {
                        faxque fq = new faxque()
                        {
                            fax_status = "new",
                            fax_priority = priority,
                            fax_dt = DateTime.Now,
                            fax_phone = phoneNumber,
                            fax_sid = sample.s_id.Get(),
                            fax_destdevice = thisDevice.dev_Guid,
                            fax_message = string.Empty,
                            fax_messageUid = Guid.NewGuid().ToString()
                        };

                        fq.fax_data = bytes;
                        faxque faxque = fq;
                        faxque.Write(faxque);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and any records already written for
                // earlier numbers stay in place.
                m_log.Error("*** Exception ***");
                m_log.Error(e.Message);
                return false;
            }
            // Reached only after a record has been written for every number.
            return true;
        }
    }
}
