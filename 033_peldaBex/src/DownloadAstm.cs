using System;
using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// Turns cups into ASTM order messages, queues them for the instrument that runs them, and
    /// stamps the cup's results and tests as downloaded.
    /// </summary>
    public class DownloadAstm
    {
        private Generate_xAstm gen_xAstm;
        GlobalData globalData = GlobalData.Instance;
        private Logger m_log;
        private xLogger logger = xLogger.Instance;

        /// <summary>
        /// Constructor.  Once instanciated, Download Astm order strings can be obtained.
        /// </summary>
        /// <param name="m_log_">
        /// Optional, set to null if no logging required.  Provide an instance of 'Logger' otherwise.
        /// </param>
        public DownloadAstm(Logger m_log_ = null)
        {
            m_log = m_log_;
            gen_xAstm = new Generate_xAstm(m_log_);
        }

        /// <summary>
        ///     Receives a list of Cups.  The Cups are resulted with specimens that could be resulted on many connected devices.  The Cups are passed onto other methods that resolve the specimen to device.  Each Cup is formed into an Astm 'packet' (file) containing all relevant information needed by the connected device.  A later call for assembling all packets into a transmission 'frame' happens dynamically as the device calls back for pending orders.
        ///     If more than one Cup is in the list, a separate packet will be developed for each Cup - only specimens that resolve to the specific device will be included in each Cup.
        ///     WARNING - Each Cup in the list is assumed to be unique - that is
        ///     They all represent separate specimens that will be added or updated on the connected device.  Do not attempt to pass the same Cup with a 'clone' of itself to send an update to a device.  This will results in the device receiving two orders for the same specimen.
        /// </summary>
        /// <param name="listOfCups">A list of Cups.  Each Cup in the list is assumed to be unique.  
        /// To the extent that more than one device is capable of running a specimen, each Cup in the list will be resolved to the device, and new Cups will be formed.  Different specimens resolving to different devices will only be included in the appropriately formed Cups.
        /// Again, it's assumed that each Cup provided in the list is a unique order.
        ///</param>
        public void DownloadCups(List<Cup> listOfCups)
        {
            // Each cup is queued separately, so passing the same cup twice queues two orders for
            // the same specimen.
            foreach (var cup in listOfCups)
            {
                DownloadCup(cup);
            }
        }

        /// <summary>
        ///     Receives a single Cup.  The Cup is resulted with specimens that could be resulted on many connected devices.  The Cup is passed onto other methods that resolve the specimen to device.  The Cup is formed into an Astm 'packet' (file) containing all relevant information needed by the connected device.  A later call for assembling all packets into a transmission 'frame' happens dynamically as the device calls back for pending orders.
        ///     WARNING - The Cup is assumed to be unique - that is
        ///     It represents separate specimens that will be added or updated on the connected device.  Do not attempt to pass the same Cup with a 'clone' of itself to send an update to a device.  This will results in the device receiving two orders for the same specimen.
        /// </summary>
        /// <param name="cup">A single Cup for deposit (downloading) to connected devices.  If you only have one specimen to deposit, wrap it in a Cup object and pass it to this method.
        ///         Again, it's assumed that the Cup provided is a unique order.
        /// </param>
        public void DownloadCup(Cup cup)
        {
            PatientHelper patientHelper = new PatientHelper();
            Instrument instrument;
            // The generator also picks the target instrument. A null buffer means nothing is
            // queued and nothing is stamped.
            PacketBuffer pb = gen_xAstm.Generate_xAstmOrder(cup, out instrument);

            if (pb != null)
            {
                xwmOrder wm = new xwmOrder();

                // A fresh message id per call, and it is also stored as the queue row's source id
                // so the row can be matched to the message.
                wm.MessageUid = Guid.NewGuid();
                wm.SendingEntityUidType = kvKey.kvEnt_DS;
                wm.SendingEntityUid = globalData.xDSGuid;
                wm.RecipientEntityUidType = kvKey.kvEnt_Dev;
                wm.RecipientEntityUid = Guid.Parse(instrument.device.dev_guid.Get());
                wm.SourceDeviceUid = Guid.NewGuid();
                wm.BlobType = kvKey.kvWMT_AstmOrder;
                // Copies the whole buffer, from 0 to Length, into the message blob.
                wm.BinaryBlob = pb.GetRangeCopy(0, pb.Length);

                // The order message is converted to its byte form through an implicit conversion
                // for storage in the queue row.
                byte[] ba = wm;

                DSQueue q = new DSQueue();
                q.dsq_status = DSQStatus.New;
                q.dsq_type = DSQDirection.Outbound;
                q.dsq_messagetype = DSQMessageType.InstOrder;
                // Links the queue row back to the cup. This throws if the cup index is not
                // numeric.
                q.dsq_typeid = Convert.ToInt32(cup.cup_idx.Get());
                q.dsq_dtadd.Set(DateTime.Now);
                q.dsq_destdevice.Set(instrument.device.dev_guid.Get());
                q.dsq_sourcedevice.Set(globalData.xDSGuid.ToString());
                q.dsq_datatype = DSQDataType.WireMessage;
                q.dsq_sourceUID.Set(wm.MessageUid.ToString());
                q.dsq_data = ba;
                // The destroy time is set equal to the add time.
                q.dsq_dtdstry.Set(q.dsq_dtadd.Get());
                DSQueueHelper dsh = new DSQueueHelper();
                dsh.writeDSQueue(q);


                // Only rows never downloaded, with the MinValue stamp, are stamped and written.
                // Rows already sent keep their original time, so a re-download does not move it.
                foreach (cresults cr in cup.crlist)
                {
                    if (cr.cr_dtdwn.Get() == DateTime.MinValue)
                    {
                        cr.cr_dtdwn.Set(DateTime.Now);
                        // The row is marked dirty before writing so the helper treats it as
                        // changed.
                        cr.status = eStatus.Dirty;
                        patientHelper.writeCResult(cr, false);
                    }
                }
                // Tests follow the same rule as results. The queue row is written before either
                // loop, so a failure here leaves the order queued with some rows still unstamped.
                foreach (ctests ctst in cup.ctlist)
                {
                    if (ctst.ct_dtdwn.Get() == DateTime.MinValue)
                    {
                        ctst.ct_dtdwn.Set(DateTime.Now);
                        ctst.status = eStatus.Dirty;
                        patientHelper.writeCtest(ctst);
                    }
                }
            }
        }
    }
}
