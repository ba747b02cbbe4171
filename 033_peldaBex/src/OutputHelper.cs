/*
 * Turns lab output (HL7 results, billing and ADT messages, and PDFs made from Crystal reports,
 * flex grids or bitmaps) into DSQueue records and writes each one through DSQueueHelper. Local
 * printers and faxes are handled at once and recorded as Complete. Remote targets get the bytes
 * wrapped in an envelope that is queued with status New. The sendersGuid given to the constructor
 * is parsed into the sending id of every envelope. The shared APFileIO instance handles stream,
 * byte and temp-file conversions and local PDF printing, and flexHeaderList feeds the headers of
 * grid and image PDFs.
 */
using C1.Win.C1FlexGrid;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Security.Cryptography;
using xEngine.Framework;

namespace peldaBex
{
    public class OutputHelper
    {
        private string faxFileName;
        /// <summary>
        /// Built once in the constructor with the same logger. It is shared by EncryptPdfStream and
        /// printStream for temp files, stream-to-byte copies and local PDF printing.
        /// </summary>
        private APFileIO apfileio;

        /// <summary>
        /// Must hold a valid GUID string, because every envelope built here calls Guid.Parse on it.
        /// A bad value throws FormatException only when an envelope is built, which happens after
        /// the report or HL7 rendering has already run.
        /// </summary>
        public string sendersGuid { get; set; }
        /// <summary>
        /// Read only by printFlex, which uses it as the printed header text of the grid.
        /// </summary>
        public string flexHeader { get; set; }

        /// <summary>
        /// Starts empty in the constructor. Callers fill it before printFlexGrid, printImage or
        /// faxFlexGrid, which pass it to PdfCreator for the PDF headers.
        /// </summary>
        public List<PdfHeader> flexHeaderList { get; set; }
        public delegate void _printPage(object sender, PrintPageEventArgs e);

        Logger m_log;
        /// <summary>
        /// log_ may be omitted. The null value is then stored and handed to APFileIO unchanged,
        /// here and in eMailStream.
        /// </summary>
        public OutputHelper(string sendersGuid_, Logger log_ = null)
        {
            m_log = log_;
            flexHeaderList = new List<PdfHeader>();
            sendersGuid = sendersGuid_;
            apfileio = new APFileIO(m_log);
        }

        /// <summary>
        /// Renders the patient by the host device type, then queues a wire message only when the
        /// host is Remote. A Local host gets its results serialized, but nothing is written and
        /// null is returned. A device type outside the four cases leaves results null, which also
        /// returns null.
        /// </summary>
        public DSQueue printHL7Results(Host thisHost, Patient thisPatient, DSQMessageType type, Stream stream)
        {
            xHL7Helper hl7Helper = new xHL7Helper();
            // Indexes the first sample directly, so the patient must have at least one sample in
            // samplist or this throws before any rendering.
            int? hostID = thisPatient.samplist[0].s_hostid.Get();
            xHL7Storage results = null;
            DSQueue dsq = null;
            DSQMessageType dsqmt = DSQMessageType.None;
            switch (thisHost.device.dev_type)
            {
                case kvDeviceType.HL7:
                    // Only the HL7 and xPortal renders receive the caller's stream; billing and
                    // ADT renders work from the patient and host alone.
                    results = hl7Helper.renderHL7Results(thisPatient, thisHost, stream);
                    dsqmt = DSQMessageType.HostResult;
                    break;
                case kvDeviceType.Billing:
                    results = hl7Helper.renderHL7Billing(thisPatient, thisHost);
                    dsqmt = DSQMessageType.HostBilling;
                    break;
                case kvDeviceType.ADT:
                    results = hl7Helper.renderHL7Adt(thisPatient, thisHost);
                    dsqmt = DSQMessageType.HostAdt;
                    break;
                case kvDeviceType.xPortal:
                    results = hl7Helper.renderHL7Results(thisPatient, thisHost, stream);
                    dsqmt = DSQMessageType.xPortalResults;
                    break;
            }
            if (results == null)
                return dsq;
            PacketBuffer buffer = new PacketBuffer();
            // Set before Serialize below so that the serialized buffer carries timestamps in this
            // format rather than the default one.
            results.DateTimeFormat = "yyyyMMddHHmmss.ffffzzzz"; //For interfacce it needs more specifciy. I assume it will be converted by l level
            results.Serialize(buffer);
            DSQStatus status = DSQStatus.New;
            string exceptions = string.Empty;
            if (thisHost.dev_location == DeviceLocation.Remote)
            {
                xDeviceHelper deviceHelper = new xDeviceHelper();
                HostHelper hosthelper = new HostHelper();
                Host originHost = null;
                byte[] wmBytes = null;
                Guid uid = Guid.NewGuid();
                string destination = string.Empty;

                //check HostAttributes.SendResultsOnlyIfOrigin
                if ((thisHost.host_attributes.Get() & (int)kvHostAttributes.SendResultsOnlyIfOrigin) != 0)
                {
                    xDevice originDevice = deviceHelper.ReadByName(thisHost.host_group.Get());
                    if (originDevice != null)
                        originHost = hosthelper.readHostByDevid(originDevice.dev_ID);
                    // since we know that there should also be a remote host now we can make sure the sample was ordered by this host.
                    if (originDevice == null || originHost == null)
                    {
                        status = DSQStatus.Error;
                        exceptions = "Results were not sent: This patient order did not come from " + thisHost.dev_name.Get() + "\n" +
                                     "and the Host is marked to send only results where this host has placed the order";
                    }
                }

                // This switch can only see the same four device types as the render switch,
                // because any other type has already returned null. So wmBytes is always assigned.
                // Each envelope shares uid with dsq_sourceUID, copies the whole serialized buffer,
                // and gets a fresh random SourceDeviceUid.
                switch (thisHost.device.dev_type)
                {
                    case kvDeviceType.HL7:
                        destination = thisHost.device.dev_guid.Get();
                        xwmResults results_ = new xwmResults
                        {
                            MessageUid = uid,
                            SendingEntityUidType = kvKey.LisInstanceGuid,
                            SendingEntityUid = Guid.Parse(sendersGuid),
                            RecipientEntityUidType = kvKey.DeviceInstanceGuid,
                            RecipientEntityUid = Guid.Parse(destination),
                            SourceDeviceUid = Guid.NewGuid(),
                            BlobType = kvKey.HL7String,
                            BinaryBlob = buffer.GetRangeCopy(0, buffer.Length),
                        };
                        wmBytes = results_; //this still got conversted to old Packet buffer automatically!!
                        break;
                    case kvDeviceType.Billing:
                        destination = thisHost.device.dev_guid.Get();
                        xwmBilling wmbill = new xwmBilling
                        {
                            MessageUid = uid,
                            SendingEntityUidType = kvKey.LisInstanceGuid,
                            SendingEntityUid = Guid.Parse(sendersGuid),
                            RecipientEntityUidType = kvKey.DeviceInstanceGuid,
                            RecipientEntityUid = Guid.Parse(destination),
                            SourceDeviceUid = Guid.NewGuid(),
                            BlobType = kvKey.HL7String,
                            BinaryBlob = buffer.GetRangeCopy(0, buffer.Length),
                        };
                        wmBytes = wmbill;
                        break;
                    case kvDeviceType.ADT:
                        destination = thisHost.device.dev_guid.Get();
                        xwmADT wmadt = new xwmADT
                        {
                            MessageUid = uid,
                            SendingEntityUidType = kvKey.LisInstanceGuid,
                            SendingEntityUid = Guid.Parse(sendersGuid),
                            RecipientEntityUidType = kvKey.DeviceInstanceGuid,
                            RecipientEntityUid = Guid.Parse(destination),
                            SourceDeviceUid = Guid.NewGuid(),
                            BlobType = kvKey.HL7String,
                            BinaryBlob = buffer.GetRangeCopy(0, buffer.Length),
                        };
                        wmBytes = wmadt;
                        break;
                    case kvDeviceType.xPortal:
                        dsqmt = DSQMessageType.xPortalResults;
                        // The client device is looked up by the host device's GUID, and the
                        // recipient is that record's GUID. ClientUid comes from dev_guid, and the
                        // recipient type marks an xPortal instance instead of a device.
                        string clientUID = thisHost.device.dev_Guid;
                        xDeviceHelper dh = new xDeviceHelper();
                        xDevice clientDevice = dh.readDeviceByGuid(clientUID);
                        destination = clientDevice.dev_Guid;
                        xwmPortalResults portalResults = new xwmPortalResults
                        {
                            MessageUid = uid,
                            ClientUid = Guid.Parse(thisHost.device.dev_guid.Get()),
                            SendingEntityUidType = kvKey.LisInstanceGuid,
                            SendingEntityUid = Guid.Parse(sendersGuid),
                            RecipientEntityUidType = kvKey.xPortalInstanceGUID,
                            RecipientEntityUid = Guid.Parse(destination),
                            SourceDeviceUid = Guid.NewGuid(),
                            BlobType = kvKey.HL7String,
                            StatusCode = kvStatusCode.OK,
                            BinaryBlob = buffer.GetRangeCopy(0, buffer.Length),
                        };
                        wmBytes = portalResults;
                        break;
                }
                // The record carries the status from the origin check, so an Error message is
                // stored but marked as not to be sent. dsq_dtdstry starts equal to dsq_dtadd, and
                // no completion time is set because delivery happens later.
                dsq = new DSQueue();
                dsq.dsq_status = status; //this message should not be sent if it did not "come from this host" so error;
                dsq.dsq_type = DSQDirection.Outbound;
                dsq.dsq_messagetype = dsqmt;
                dsq.dsq_typeid = 0;
                dsq.dsq_dtadd.Set(DateTime.Now);
                dsq.dsq_destdevice.Set(destination.ToString());
                dsq.dsq_sourcedevice.Set(sendersGuid);
                dsq.dsq_exceptions.Set(exceptions);
                dsq.dsq_datatype = DSQDataType.WireMessage;
                dsq.dsq_data = wmBytes;
                dsq.dsq_sourceUID.Set(uid.ToString());
                dsq.dsq_dtdstry.Set(dsq.dsq_dtadd.Get());
                DSQueueHelper helper = new DSQueueHelper();
                helper.writeDSQueue(dsq);
            }
            // Null for Local hosts; otherwise the record that was just written.
            return dsq;
        }

        /// <summary>
        /// Writes the stream to a temp PDF first, and returns the original stream when the password
        /// is empty. Otherwise iTextSharp encrypts with the strong-encryption flag set, the same
        /// user and owner password, and only printing allowed. The encrypted file is read back into
        /// a new memory stream and both temp files are deleted.
        /// </summary>
        public System.IO.Stream EncryptPdfStream(Stream es, string password_)
        {
            APFileIO.FileInfo fi = apfileio.StreamToFile(es, "pdf");
            string pdfnom = fi.fullFile;
            if (string.IsNullOrEmpty(password_))
                return es;
            string path = System.IO.Path.Combine(fi.path, fi.nameonly + ".encr.pdf");
            // Both files are closed by these using blocks before the encrypted file is read back
            // below. The output is opened with FileShare.None, so reading it while it is still
            // open would fail. FileMode.Create overwrites any leftover .encr.pdf of the same name.
            using (var input = new FileStream(pdfnom, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    PdfReader reader = new PdfReader(input);
                    PdfEncryptor.Encrypt(reader, output, true, password_, password_, PdfWriter.ALLOW_PRINTING);

                }
            }
            es = apfileio.FileToMemoryStream(path);
            apfileio.DeleteFile(pdfnom);
            apfileio.DeleteFile(path);
            return es;
        }
        /// <summary>
        /// Reads the configured email device and stores the stream bytes as the xEmail blob, which
        /// changes the caller's object. That xEmail is serialized and wrapped in an envelope whose
        /// source is the email device. The record names the email device as both source and
        /// destination, has status New and has its completion time set at once.
        /// </summary>
        public DSQueue eMailStream(Stream fs, xEmail email_)
        {
            eMailHelper eHelper = new eMailHelper();
            eMail em = eHelper.readEmail();
            APFileIO f = new APFileIO(m_log);

            email_.blob = f.StreamToByte(fs);

            PacketBuffer buffer = new PacketBuffer();
            // Serialize returns the buffer it wrote into, so the reassignment keeps the same
            // filled buffer that is copied into BinaryBlob below.
            buffer = email_.Serialize(buffer);

            xwmEmail em1 = new xwmEmail
            {
                MessageUid = Guid.NewGuid(),
                SendingEntityUidType = kvKey.LisInstanceGuid,
                SendingEntityUid = Guid.Parse(sendersGuid),
                RecipientEntityUidType = kvKey.DeviceInstanceGuid,
                SourceDeviceUid = Guid.Parse(em.device.dev_guid.Get()),
                BlobType = kvKey.xLabWorksType,
                BinaryBlob = buffer.GetRangeCopy(0, buffer.Length),
            };
            byte[] data = em1;
            DSQueue dsq = new DSQueue();
            dsq.dsq_status = DSQStatus.New;
            dsq.dsq_type = DSQDirection.Outbound;
            dsq.dsq_messagetype = DSQMessageType.Email;
            dsq.dsq_typeid = 0;
            dsq.dsq_dtadd.Set(DateTime.Now);
            dsq.dsq_dtcomplete.Set(DateTime.Now);
            dsq.dsq_destdevice.Set(em.device.dev_guid.Get().ToString());
            dsq.dsq_sourcedevice.Set(em.device.dev_guid.Get().ToString());
            dsq.dsq_sourceUID.Set(Guid.NewGuid().ToString());
            dsq.dsq_data = data;
            dsq.dsq_dtdstry.Set(dsq.dsq_dtadd.Get());
            // The exceptions text starts as "Queued\n" and gains ";address" for each address whose
            // type is email. For example, two such addresses a@x and b@y give "Queued\n;a@x;b@y",
            // and addresses of other types are left out.
            dsq.dsq_exceptions.Set(("Queued\n"));
            foreach (EmailAddressInfo address in email_.emailAddresses)
            {
                if (address.EmailType == kvKey.email)
                {
                    dsq.dsq_exceptions.Set(dsq.dsq_exceptions.Get() + ";" + address.EmailAddress);
                }
            }
            DSQueueHelper helper = new DSQueueHelper();
            helper.writeDSQueue(dsq);

            return dsq;
        }
        /// <summary>
        /// Exports the report as PDF and emails it. The cast assumes the export returns a
        /// MemoryStream. The DSQueue built by eMailStream is not returned to the caller.
        /// </summary>
        public void eMailCrystal(ReportDocument crDoc,  xEmail email_)
        {
            MemoryStream  crStream = (MemoryStream)crDoc.ExportToStream(ExportFormatType.PortableDocFormat);
            eMailStream(crStream, email_);
        }
        /// <summary>
        /// Exports the report as PDF and hands it to printStream, which decides between local
        /// printing and queueing.
        /// </summary>
        public DSQueue printCrystal(ReportDocument crDoc, xReportPrinter thisPrinter, DSQMessageType type)
        {
            MemoryStream crStream = (MemoryStream)crDoc.ExportToStream(ExportFormatType.PortableDocFormat);
            return printStream(crStream, thisPrinter, type);
        }

        /// <summary>
        /// The destination GUID comes from the device read by rpd_devid, while the Local or Remote
        /// choice follows the printer's own device. Both branches write exactly one record. A local
        /// print is recorded as Complete with the raw PDF bytes; a remote one is recorded as New
        /// with an envelope.
        /// </summary>
        public DSQueue printStream(System.IO.Stream ms, xReportPrinter thisPrinter, DSQMessageType type)
        {
            DSQueue dsq;

            xDeviceHelper deviceHelper = new xDeviceHelper();
            xDevice device = deviceHelper.readDeviceBy(thisPrinter.rpd_devid.Get());

            // The bytes are taken before either branch so that the record stores the PDF in both
            // cases, including when it is printed locally.
            byte[] data = apfileio.StreamToByte(ms);
            // so when printing a file, if we initiate a print from outside the lab then we send to printserver
            // if from the lab we do it directly.

            if (thisPrinter.device.dev_location == DeviceLocation.Local)
            {
                apfileio.PrintPdf(ms, thisPrinter.device.dev_name.Get());
                dsq = new DSQueue();
                dsq.dsq_status = DSQStatus.Complete;
                dsq.dsq_type = DSQDirection.Outbound;
                dsq.dsq_messagetype = type;
                dsq.dsq_typeid = 0;
                dsq.dsq_dtadd.Set(DateTime.Now);
                dsq.dsq_dtcomplete.Set(DateTime.Now);
                dsq.dsq_destdevice.Set(device.dev_guid.Get());
                dsq.dsq_sourcedevice.Set(thisPrinter.device.dev_guid.Get());
                dsq.dsq_sourceUID.Set(Guid.NewGuid().ToString());
                dsq.dsq_data = data;
                dsq.dsq_dtdstry.Set(dsq.dsq_dtadd.Get());
            }
            else
            {
                // dsq_sourceUID below is set to this MessageUid, which links the queue record to
                // the envelope it carries.
                xwmResults wmResults = new xwmResults
                {
                    MessageUid = Guid.NewGuid(),
                    SendingEntityUidType = kvKey.LisInstanceGuid,
                    SendingEntityUid = Guid.Parse(sendersGuid),
                    RecipientEntityUidType = kvKey.DeviceInstanceGuid,
                    SourceDeviceUid = Guid.Parse(device.dev_guid.Get()),
                    BlobType = kvKey.xLabWorksType,
                };
                wmResults.BinaryBlob = data;
                byte[] wmBytes = wmResults; //this still got conversted to old Packet buffer automatically!!
                dsq = new DSQueue();
                dsq.dsq_status = DSQStatus.New;
                dsq.dsq_type = DSQDirection.Outbound;
                dsq.dsq_messagetype = type;
                dsq.dsq_typeid = 0;
                dsq.dsq_dtadd.Set(DateTime.Now);
                dsq.dsq_destdevice.Set(device.dev_guid.Get());
                dsq.dsq_sourcedevice.Set(thisPrinter.device.dev_guid.Get());
                dsq.dsq_datatype = DSQDataType.WireMessage;
                dsq.dsq_sourceUID.Set(wmResults.MessageUid.ToString());
                dsq.dsq_data = wmBytes;
                dsq.dsq_dtdstry.Set(dsq.dsq_dtadd.Get());
            }
            DSQueueHelper helper = new DSQueueHelper();
            helper.writeDSQueue(dsq);
            return dsq;
        }


        /// <summary>
        /// PdfCreator draws the grid with the current flexHeaderList into an in-memory PDF, and
        /// printStream then prints or queues it.
        /// </summary>
        public DSQueue printFlexGrid(C1FlexGrid _flex, xReportPrinter thisPrinter, DSQMessageType type)
        {
            PdfCreator pdfCreator = new PdfCreator();
            MemoryStream ms = pdfCreator.createFlexGridPdfStream(_flex, flexHeaderList);
            return printStream(ms, thisPrinter, type);

        }


        /// <summary>
        /// Renders the bitmap into a PDF with the same header list, then follows the printStream
        /// path.
        /// </summary>
        public DSQueue printImage(_printPage callback, Bitmap image, xReportPrinter thisPrinter, DSQMessageType type)
        {
            PdfCreator pdfCreator = new PdfCreator();
            MemoryStream ms = pdfCreator.createImagePdfStream(image,flexHeaderList);
            return printStream(ms, thisPrinter, type);
            
        }

        /// <summary>
        /// Exports the report as PDF and copies it into a byte array for the record. A local fax
        /// prints the report document itself and records it as Complete. A remote fax queues an
        /// envelope with status New. Nothing is returned, and the record is only written to the
        /// queue.
        /// </summary>
        public void faxCrystal(ReportDocument crDoc, xFaxPrinter thisFax, DSQMessageType type, string phone)
        {
            faxFileName = string.Empty;
            DSQueue dsq = null;

            xDeviceHelper deviceHelper = new xDeviceHelper();
            xDevice device = deviceHelper.readDeviceBy(thisFax.fax_devid.Get());

            Stream ms = (MemoryStream)crDoc.ExportToStream(ExportFormatType.PortableDocFormat);
            byte[] data = new byte[ms.Length];
            // CopyTo reads from the exported stream's current position, and ToArray gives exactly
            // the bytes copied, so data holds the exported PDF.
            using (MemoryStream stream = new MemoryStream())
            {
                ms.CopyTo(stream);
                data = stream.ToArray();
            }

            if (thisFax.device.dev_location == DeviceLocation.Local)
            {
                // When localFax returns false, the method leaves without printing and without
                // writing any queue record.
                if (!localFax())
                    return;
                // Prints one copy of the report, uncollated, with start and end page arguments of
                // 0.
                crDoc.PrintToPrinter(1, false, 0, 0);

                dsq = new DSQueue();
                dsq.dsq_status = DSQStatus.Complete;
                dsq.dsq_type = DSQDirection.Outbound;
                dsq.dsq_messagetype = type;
                dsq.dsq_typeid = 0;
                dsq.dsq_dtadd.Set(DateTime.Now);
                dsq.dsq_destdevice.Set(device.dev_guid.Get());
                dsq.dsq_sourcedevice.Set(thisFax.device.dev_guid.Get());
                dsq.dsq_sourceUID.Set(Guid.NewGuid().ToString());
                dsq.dsq_data = data;
                dsq.dsq_dtdstry.Set(dsq.dsq_dtadd.Get());
            }
            else
            {
                xwmResults wmResults = new xwmResults
                {
                    MessageUid = Guid.NewGuid(),
                    SendingEntityUidType = kvKey.LisInstanceGuid,
                    SendingEntityUid = Guid.Parse(sendersGuid),
                    RecipientEntityUidType = kvKey.DeviceInstanceGuid,
                    SourceDeviceUid = Guid.Parse(device.dev_guid.Get()),
                    BlobType = kvKey.xLabWorksType,
                };
                wmResults.BinaryBlob = data;
                byte[] wmBytes = wmResults; //this still got conversted to old Packet buffer automatically!!
                dsq = new DSQueue();
                dsq.dsq_status = DSQStatus.New;
                dsq.dsq_type = DSQDirection.Outbound;
                dsq.dsq_messagetype = type;
                dsq.dsq_typeid = 0;
                dsq.dsq_dtadd.Set(DateTime.Now);
                dsq.dsq_destdevice.Set(device.dev_guid.Get());
                dsq.dsq_sourcedevice.Set(thisFax.device.dev_guid.Get());
                dsq.dsq_datatype = DSQDataType.WireMessage;
                dsq.dsq_sourceUID.Set(wmResults.MessageUid.ToString());
                dsq.dsq_data = wmBytes;
                dsq.dsq_dtdstry.Set(dsq.dsq_dtadd.Get());
            }
            DSQueueHelper helper = new DSQueueHelper();
            helper.writeDSQueue(dsq);

        }

        /// <summary>
        /// Builds the PDF from the grid and flexHeaderList, then records it the same way faxCrystal
        /// does. The local branch stores the PDF bytes as Complete, and the remote branch queues an
        /// envelope with status New.
        /// </summary>
        public void faxFlexGrid(C1FlexGrid _flex, xFaxPrinter thisFax, DSQMessageType type, string phone)
        {
            PdfCreator pdfCreator = new PdfCreator();
            MemoryStream ms = pdfCreator.createFlexGridPdfStream(_flex, flexHeaderList);
            byte[] data = new byte[ms.Length];

            data = ms.ToArray();

            faxFileName = string.Empty;
            DSQueue dsq ;

            xDeviceHelper deviceHelper = new xDeviceHelper();
            xDevice device = deviceHelper.readDeviceBy(thisFax.fax_devid.Get());


            if (thisFax.device.dev_location == DeviceLocation.Local)
            {
                // Same gate as in faxCrystal: a false result returns before any record is written.
                if (!localFax())
                    return;

                dsq = new DSQueue();
                dsq.dsq_status = DSQStatus.Complete;
                dsq.dsq_type = DSQDirection.Outbound;
                dsq.dsq_messagetype = type;
                dsq.dsq_typeid = 0;
                dsq.dsq_dtadd.Set(DateTime.Now);
                dsq.dsq_destdevice.Set(device.dev_guid.Get());
                dsq.dsq_sourcedevice.Set(thisFax.device.dev_guid.Get());
                dsq.dsq_sourceUID.Set(Guid.NewGuid().ToString());
                dsq.dsq_data = data;
                dsq.dsq_dtdstry.Set(dsq.dsq_dtadd.Get());
            }
            else
            {
                xwmResults wmResults = new xwmResults
                {
                    MessageUid = Guid.NewGuid(),
                    SendingEntityUidType = kvKey.LisInstanceGuid,
                    SendingEntityUid = Guid.Parse(sendersGuid),
                    RecipientEntityUidType = kvKey.DeviceInstanceGuid,
                    SourceDeviceUid = Guid.Parse(device.dev_guid.Get()),
                    BlobType = kvKey.xLabWorksType,
                };
                wmResults.BinaryBlob = data;
                byte[] wmBytes = wmResults; //this still got conversted to old Packet buffer automatically!!
                dsq = new DSQueue();
                dsq.dsq_status = DSQStatus.New;
                dsq.dsq_type = DSQDirection.Outbound;
                dsq.dsq_messagetype = type;
                dsq.dsq_typeid = 0;
                dsq.dsq_dtadd.Set(DateTime.Now);
                dsq.dsq_destdevice.Set(device.dev_guid.Get());
                dsq.dsq_sourcedevice.Set(thisFax.device.dev_guid.Get());
                dsq.dsq_datatype = DSQDataType.WireMessage;
                dsq.dsq_sourceUID.Set(wmResults.MessageUid.ToString());
                dsq.dsq_data = wmBytes;
                dsq.dsq_dtdstry.Set(dsq.dsq_dtadd.Get());
            }
            DSQueueHelper helper = new DSQueueHelper();
            helper.writeDSQueue(dsq);

        }

        /// <summary>
        /// The gate used by both fax methods for local devices. As written it returns true, so
        /// local faxes always go ahead.
        /// </summary>
        private bool localFax()
        {
            return true;
        }
        private void faxPrint_PrintComplete()
        {
        }

        /// <summary>
        /// A grid with fewer than two rows is not printed at all. Otherwise the grid's own
        /// PrintDocument is pointed at the named printer, the header comes from flexHeader, and the
        /// grid is scaled to the page width.
        /// </summary>
        private void printFlex(C1.Win.C1FlexGrid.C1FlexGrid thisFG, string defaultPrinter)
        {
            string printer = string.Empty;
            if (thisFG.Rows.Count < 2)
                return;

            PrintDocument pd = thisFG.PrintParameters.PrintDocument;
            pd.PrinterSettings.PrinterName = defaultPrinter;
            thisFG.PrintParameters.Header = flexHeader;
            thisFG.PrintParameters.HeaderFont = new Font("Arial", 16, FontStyle.Bold);
            // string.Format fills only the first {0} with the time in the "f" pattern. The
            // appended text is an argument, not part of the format, so its placeholders stay
            // literal. The footer becomes "Printed on (date and time)\tPage{0} of {1}".
            thisFG.PrintParameters.Footer = string.Format("Printed on {0}", DateTime.Now.ToString("f") + "\tPage{0} of {1}");
            thisFG.PrintGrid("SampleList", PrintGridFlags.FitToPageWidth);
        }
    }
}
