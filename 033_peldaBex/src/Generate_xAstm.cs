/*
 * Builds an ASTM order message for one cup and returns it serialized in a PacketBuffer, or null
 * when there is nothing to send. The cup's pending results are selected first, then the
 * instrument, patient and sample lock are read. After that the header, patient, order and
 * terminator records are filled in one xAstmStorage tree. Tests and results are mapped to
 * instrument codes through the instrument's equate lists. The lock taken on the sample is released
 * on every exit after it is acquired. Errors go to the optional Logger and to the xLogger
 * singleton.
 */
using System;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
    //This is the class that constructs an ASTM Order for an instrument from the cup and instrument data
    public class Generate_xAstm
    {
        /// <summary>
        /// May be null, so every use is guarded by a null check.
        /// </summary>
        private Logger m_log;
        private xLogger logger = xLogger.Instance;
        private enum eCommentType
        {
            Order = 0,
            Patient
        }

        /// <summary>
        /// Accepts a null logger; logging is then skipped and only exceptions reach xLogger.
        /// </summary>
        public Generate_xAstm(Logger m_log_)
        {
            m_log = m_log_;
        }

        /// <summary>
        /// Returns null if the sample is locked, if no test code is added, or if an exception
        /// occurs; thisInst holds the instrument read for the cup once that read has happened.
        /// </summary>
        public PacketBuffer Generate_xAstmOrder(Cup thisCup, out Instrument thisInst)
        {
            if (m_log != null)
            {
                m_log.Debug4("Generating an ASTM Order for " + thisCup.cup_id.Get());
            }

            // The out parameter must be assigned before any return, so a caller that gets null
            // from the early exit also gets a null instrument.
            thisInst = null;
            
            // Find all crlist with RSTATUS that isn't a "D" or "O" and no date downloaded
            var dr = thisCup.crlist.FindAll(cr => cr.cr_rstatus.Get() != "D" && cr.cr_rstatus.Get() != "O" && cr.cr_dtdwn.Get() == DateTime.MinValue);
            if (dr == null)
                return null;
            
            // Read the instrument
            if (m_log != null)
            {
                m_log.Debug4("Reading Instrument Information");
            }
            var wtr = new WorkstationHelper();
            thisInst = wtr.readInstrument(thisCup.cup_instrument.Get());

            // Read the patient


            var pr = new PatientHelper();
            if (m_log != null)
            {
                m_log.Debug4("Reading Patient id " + thisCup.cup_sid.Get().ToString());
            }
            // The patient is read by sample id, and its first sample in samplist supplies the
            // physician, location and order timestamps used below.
            Patient thisPatient = pr.readBySample(thisCup.cup_sid.Get());
            var lh = new LockingHelper();
            //If we can't lock the sample then we don't shoudl be sending out the info
            var l = lh.lockRecord(thisCup.cup_sid.Get(), LockType.LSample);
            // A held lock stops the method before any record is built; every later exit calls
            // releaseLock when l is not null.
            if (l.lockstatus == LockStatus.IsLocked)
            {
                return null;
            }

            //Create our PacketBuffer
            try
            {
                // Each record is created with this storage passed in and then added to its
                // parent's list, forming the header, patient and order tree.
                var outputPacketBuffer = new xAstmStorage();
                
               // Configure the Header;
                var outputHeader = outputPacketBuffer.Header;
                
                outputHeader.f12_ProcessingID = "P"; //P = production F = debug Q = qc
                outputHeader.f05_SenderId.Add("xLab");
                outputHeader.f14_Timestamp = DateTime.Now;

                //Add a new patient to the Patient list
                xAstmPatient outputPatient = new xAstmPatient(outputPacketBuffer);
                outputHeader.Patients.Add(outputPatient);

                //Configure the Patient (Demographics)
                outputPatient.f03_PracticeId =  thisPatient.pt_mrn.Get();
                outputPatient.f04_LabId =  thisPatient.pt_mrn.Get();
                outputPatient.f06_Patient = new xAstmPatientInfo(outputPacketBuffer)
                    {
                        c01_LastName = thisPatient.pt_lname.Get(),
                        c02_FirstName = thisPatient.pt_fname.Get(),
                        c03_Initial = thisPatient.pt_mi.Get()
                    };
                outputPatient.f08_DOB = DateTime.MinValue;
                // TryParse sets the out value to DateTime.MinValue when parsing fails, so an
                // unparsable DOB stays at MinValue.
                DateTime.TryParse(thisPatient.pt_dob.Get().ToString(), out outputPatient.f08_DOB); 
                // The match is case-sensitive, so "m", "" or any other value is sent as "U".
                switch(thisPatient.pt_sex.Get())
                {
                    case "M":
                        outputPatient.f09_Sex = "M";
                        break;
                    case "F":
                        outputPatient.f09_Sex = "F";
                        break;
                    default:
                        outputPatient.f09_Sex = "U";
                        break;
                }

                // A physician record is added only when the first sample has an ordering physician
                // id.
                if (thisPatient.samplist[0].s_orderphysician.Get().HasValue)
                {
                    PhysicianHelper physicianHelper = new PhysicianHelper();
                    PHYSICIANS physicianEntity = physicianHelper.readPhysician(thisPatient.samplist[0].s_orderphysician.Get()) ;
                    outputPatient.f14_Physicians.Add(new xAstmPhysicianInfo(outputPacketBuffer)
                    {
                        c01_ID = physicianEntity.doc_upin.Get(),
                        c02_LastName = physicianEntity.doc_lname.Get(),
                        c03_FirstName = physicianEntity.doc_fname.Get(),
                        c04_Initial = physicianEntity.doc_middlename.Get()
                    });
                }

                if (thisPatient.samplist[0].s_orderlocation.Get().HasValue)
                {
                    LocationsHelper locationsHelper = new LocationsHelper();
                    LOCATIONS locationEntity = locationsHelper.readLocation(thisPatient.samplist[0].s_orderlocation.Get());
                    // The null-conditional leaves the location null when readLocation returns
                    // null.
                    outputPatient.f26_Location = locationEntity?.loc_name.Get();
                }

                outputPatient.f36x_PatientType = "00";

                // Configure the Order
                xAstmOrder outputOrder = new xAstmOrder(outputPacketBuffer);
                outputPatient.Orders.Add(outputOrder);
                // Only one order is built per message, so its sequence number is fixed at 1.
                outputOrder.f02_SequenceNr = 1;
                outputOrder.f03_SpecimenIds.Add(thisCup.cup_id.Get());

                // Tests that already have a download date are skipped; the rest are matched by
                // tsid against the instrument's test equates, and only equates with download set
                // add their instrument code.
                foreach (ctests thisTest in thisCup.ctlist)
                {
                    if (thisTest.ct_dtdwn.Get() != DateTime.MinValue)
                        continue;

                    TestEquate thisITest = thisInst.instTestEquList.Find(te => te.tsid.Get() == thisTest.ct_tsid.Get());
                    if (thisITest == null) continue;
                    if (thisITest.download.Get() == true)
                    { 
                        outputOrder.f05_TestIds.Add(new xAstmTestInfo(outputPacketBuffer)
                        {
                            c04_TestCode = thisITest.icode.Get()
                        });
                    }

                }

                // Each pending result is matched by rsid to a result equate, and its instrument
                // code is added as another test id on the same order.
                foreach (cresults thisCResult in dr)
                {
                    if (thisCResult.cr_dtdwn.Get() != DateTime.MinValue)
                        continue;
                    // find the instrument equate
                    ResultEquate thisIResult = thisInst.insttestlist.Find(rc => rc.rsid.Get() == thisCResult.cr_rsid.Get());
                    if (thisIResult == null) continue;
                    if (thisIResult.download.Get() == false)  //Only send the result if it's set for Auto
                    {
                        xAstmTestInfo testInfo = new xAstmTestInfo(outputPacketBuffer);
                        outputOrder.f05_TestIds.Add(testInfo);
                        testInfo.c04_TestCode = thisIResult.icode.Get();
                        }

                }

                // If every test was already downloaded and no result matched, no test ids were
                // added, so the lock is released and nothing is sent.
                if (outputOrder.f05_TestIds.Count == 0)
                {
                    if (l != null)  //We need to unlock the database record if we don't send the sample
                    {
                        lh.releaseLock(l);
                    }
                    return null; // Not sending any tests
                }
                
                // Configure the rest of the order
                outputOrder.f06_Priorities.Add("R");
                // Both timestamps come from the patient's first sample, not from the cup.
                outputOrder.f07_RequestedOrderedTimestamp = thisPatient.samplist[0].s_dtordered.Get();
                outputOrder.f08_SpecimenCollectionTimestamp = thisPatient.samplist[0].s_dtcollected.Get();
                outputOrder.f12_ActionCode = "N";
                var ch = new ContainerHelper();
                // The specimen type string is looked up from the cup's container id.
                outputOrder.f16_SpecimenDescriptor.c01_SpecimenType = ch.readContainerSampleTypeStr(thisCup.cup_container.Get());
                outputOrder.f26_RecordType = "O";

                // Configure the Terminator
                outputPacketBuffer.Terminator = new xAstmTerminator(outputPacketBuffer) { f02_SequenceNr = 1 };
                
                // The lock is released before serialization and l is set to null, so the catch
                // block does not release it a second time if Serialize throws.
                if (l != null)  //We need to unlock the database record when we are finished with it
                {
                    lh.releaseLock(l);
                    l = null;
                }
                // Serialize the packet buffer
                PacketBuffer outBuffer = new PacketBuffer();
                // The record tree is written into the new PacketBuffer, which is the value
                // returned.
                outputPacketBuffer.Serialize(outBuffer);

                return outBuffer;
                
            }
            catch (Exception e)
            {
                // Exceptions are logged and the lock is released, then control falls through to
                // return null.
                if (m_log != null)
                {
                    m_log.Error("Generate_xAstm Exception:");
                    m_log.Error(e.Message.ToString());
                }
                logger.logEvnt(xLogger.ErrorType.Application, "ASTM", e.Message);
                if (l != null)  //We need to unlock the database record if we don't send the sample
                {
                    lh.releaseLock(l);
                }
            }

            return null;
        }
    }
}
