/*
 * Builds HL7 v2.3 message object trees inside an xHL7Storage for one patient and one host: billing
 * (DFT^P03), ADT update (ADT^A08) and results (ORU^R01). Each render method first stores the host
 * in thisHost, creates its helpers and reads the facility list, then builds the storage, MSH, PID,
 * patient NTEs and PV1. Attribute bits on the host then decide the optional insurance, diagnosis,
 * ZPS and PDF segments. The host's mapping lists translate internal ids into host codes, and an
 * unmapped item gets empty components or is left out. All of this runs through shared instance
 * fields, so the public Create methods depend on a render method having set thisHost, and one
 * instance can build only one message at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using xEngine.Framework;

namespace peldaBex
{
    public class xHL7Helper
    {
        /// <summary>
        /// Holds one Detail per row of the results query. fillHL7Results clears and refills it on
        /// each call, and the PDF OBR built later in that method reads its order and collection
        /// times from details[0].
        /// </summary>
        private List<Detail> details = new List<Detail>();
        /// <summary>
        /// These are shared singletons. The logger records failures in fillHL7Results, and sysparms
        /// supplies the default parameter whose integer value chooses which results query runs.
        /// </summary>
        private xLogger logger = xLogger.Instance;
        private GlobalData globalData = GlobalData.Instance;
        private SysParms sysparms = SysParms.Instance;

        /// <summary>
        /// Each render method sets this field before anything else. CreateStorage, CreateHeader,
        /// CreatePID, CreatePV1 and the private lookup helpers all read it, so calling them on a
        /// fresh instance without a render call ends in a NullReferenceException.
        /// </summary>
        private Host thisHost;
        private PatientHelper ph;
        private FacilityHelper fh;
        /// <summary>
        /// Each render call refills this list. facility takes the first entry only when the list is
        /// non-empty, so otherwise it keeps whatever an earlier call on this instance stored, or
        /// stays null.
        /// </summary>
        private ABList<FACILITIES> facilities;
        private FACILITIES facility;
        private DateTimeHandler dth;
        private UserHelper uh;
        /// <summary>
        /// The render methods assign this field through CreateStorage. NTE and DG1 segments in
        /// fillHL7Results and every xHL7TestInfo from GetHostTestInfo are built on this field
        /// rather than on the storage parameter. In the render path both refer to the same object.
        /// </summary>
        private xEngine.Framework.xHL7Storage Storage;
        /// <summary>
        /// This is created only when a PDF is embedded into the results message. It reads the
        /// report stream in chunks.
        /// </summary>
        private APFileIO apfileio;

        public xEngine.Framework.xHL7Storage CreateStorage()
        {
            // The host's encoding string supplies the delimiters by position: field, component,
            // repeat, escape, subcomponent. For "|^~\&" that gives field '|', component '^',
            // repeat '~', escape '\' and subcomponent '&'. A string shorter than five characters
            // makes the indexing below throw IndexOutOfRangeException.
            char[] vs = thisHost.parms.hostparmencoding.Get().ToCharArray();

            // The new storage is also kept in the Storage field, so methods that read the field
            // see the same object the render method goes on to fill.
            Storage = new xEngine.Framework.xHL7Storage
            {
                FieldDelimiter = vs[0],
                ComponentDelimiter = vs[1],
                RepeatDelimiter = vs[2],
                EscapeDelimiter = vs[3],
                SubComponentDelimiter = vs[4]
            };

            return Storage;
        }

        /// <summary>
        /// The host's configured receiving facility takes priority. Otherwise the facility code
        /// comes from the host's mapping of the sample's ordering location. A location with no
        /// mapping, or a sample with no ordering location, gives an empty facility code.
        /// </summary>
        private string GetReceivingFacility(Host host_, Sample sample_)
        {
            if (!string.IsNullOrWhiteSpace(thisHost.parms.hostparmrecfacility.Get()))
                return thisHost.parms.hostparmrecfacility.Get();

            LocationsHelper lh = new LocationsHelper();
            LOCATIONS loc = lh.readLocation(sample_.s_orderlocation_);

            // The search compares each host location mapping's locid with the loc_id of the
            // location just read. The null test on loc sits inside the predicate, so an unreadable
            // location matches no entry.
            hxLocation l = thisHost.x_location.Find(xl =>
            {
                return (loc != null && xl.locid.Get() == loc.loc_id.Get());
            });

            return l == null ? string.Empty : l.code.Get();
        }

        /// <summary>
        /// Builds the MSH header from the host parameters, with the message type supplied by the
        /// caller. MSH-6 is the first sample's s_msh4 when that is not blank; otherwise
        /// GetReceivingFacility decides it. Because of this, the patient must have at least one
        /// sample. The timestamp is the current local time with its offset, and the version is
        /// fixed at 2.3. The control id and the acknowledgement types come from host settings.
        /// </summary>
        public xEngine.Framework.xHL7Header CreateHeader(xEngine.Framework.xHL7Storage Storage, string f09, Patient patient)
        {
            xEngine.Framework.xHL7Header temp = new xEngine.Framework.xHL7Header(Storage);

            temp.f03_SendingApplication.NameSpaceID = thisHost.parms.hostparmsendapp.Get();
            temp.f04_SendingFacility.NameSpaceID = thisHost.parms.hostparmsendfacility.Get();
            temp.f05_ReceivingApplication.NameSpaceID = thisHost.parms.hostparmrecapp.Get();
            // Only samplist[0] is consulted. A whitespace-only s_msh4 counts as blank, and the
            // host's receiving facility or the location mapping is used in its place.
            temp.f06_ReceivingFacility.NameSpaceID = string.IsNullOrWhiteSpace(patient.samplist[0].s_msh4.Get())
                ? GetReceivingFacility(thisHost, patient.samplist[0])
                : patient.samplist[0].s_msh4.Get();
            temp.f07_Timestamp = DateTimeOffset.Now;
            temp.f09_MessageType = f09;
            temp.f11_ProcessingId = thisHost.parms.hostparmtest.Get();
            temp.f12_VersionId = "2.3";
            // When bit 0x200000 of the host attribute word is set, the control id is a new GUID
            // string. Otherwise it is a random four-digit number from getControlID, which can
            // repeat between messages.
            if ((thisHost.parms.hostparmAttrib.Get() & 0x200000) != 0x0)
            {
                temp.f10_MessageControlId = Guid.NewGuid().ToString();
            }
            else
            {
                temp.f10_MessageControlId = getControlID();
            }
            // When acknowledgements are enabled, both MSH-15 and MSH-16 become AL. When they are
            // disabled, both become NE, so the two fields always carry the same value.
            if (thisHost.parms.hostparmack.Get())
            {
                temp.f15_AcceptAckType = "AL";
                temp.f16_ApplicationAckType = "AL";
            }
            else
            {
                temp.f15_AcceptAckType = "NE";
                temp.f16_ApplicationAckType = "NE";
            }

            return temp;
        }

        /// <summary>
        /// Maps the patient record onto the PID fields and fixes the set id at 1. The race goes
        /// through the host race mapping in getRace. The date of birth is wrapped in a
        /// DateTimeOffset, which gives a Utc DateTime a zero offset and any other DateTime the
        /// local zone's offset.
        /// </summary>
        public xEngine.Framework.xHL7Patient CreatePID(xEngine.Framework.xHL7Storage Storage, Patient thisPatient)
        {
            xEngine.Framework.xHL7Patient temp = new xEngine.Framework.xHL7Patient(Storage)
            {
                f01_SequenceNr = 1,
                f02_PatientIdExternal = thisPatient.pt_emrmrn.Get().ToString(),
                f03_PatientIdInternal = thisPatient.pt_mrn.Get(),
                f05_Patient = new xEngine.Framework.xHL7PatientInfo(Storage)
                {
                    c01_LastName = thisPatient.pt_lname.Get(),
                    c02_FirstName = thisPatient.pt_fname.Get(),
                    c03_Initial = thisPatient.pt_mi.Get()
                },
                f06_MothersMaiden = new xEngine.Framework.xHL7PatientInfo(Storage)
                {
                    c01_LastName = thisPatient.pt_maidenname.Get()
                },
                f07_DOB = new DateTimeOffset(thisPatient.pt_dob.Get()),
                f08_sex = thisPatient.pt_sex.Get(),
                f10_Race = getRace(thisPatient.pt_race.Get(), Storage),
                f11_Address = new xEngine.Framework.xHL7AddressInfo(Storage)
                {
                    c01_Address = thisPatient.pt_addr1.Get(),
                    c02_Address2 = thisPatient.pt_addr2.Get(),
                    c03_City = thisPatient.pt_city.Get(),
                    c04_State = thisPatient.pt_state.Get(),
                    c05_Zip = thisPatient.pt_zip.Get(),
                    c06_Country = thisPatient.pt_country.Get()
                },
                f13_HomePhone = new xEngine.Framework.xHL7PhoneInfo(Storage)
                {
                    c07_PhoneNo = thisPatient.pt_hphone.Get()
                },
                f14_WorkPhone = new xEngine.Framework.xHL7PhoneInfo(Storage)
                {
                    c07_PhoneNo = thisPatient.pt_wphone.Get()
                },
                f19_SSN = thisPatient.pt_ssn.Get()
            };
            // PID-18 comes from the host default "account_num" and falls back to an empty string.
            // renderHL7Results writes this field again from the same setting.
            temp.f18_AccountNo = thisHost.hostDefaults.ParamString("account_num", "");

            return temp;
        }

        /// <summary>
        /// Builds PV1 from the first visit and the first sample. The attending doctor is the first
        /// sample's ordering physician, the referring doctor is the patient's primary physician,
        /// and the location is the first sample's ordering location. When a physician or location
        /// is missing or unreadable, the lookups return blank objects, so those components carry
        /// whatever values the blank objects hold.
        /// </summary>
        public xEngine.Framework.xHL7Visit CreatePV1(xEngine.Framework.xHL7Storage Storage, Patient thisPatient)
        {
            string scDoc = string.Empty;
            PHYSICIANS docAtt = HL7Doctor(thisPatient.samplist[0].s_orderphysician.Get(), out scDoc);
            string scRef = string.Empty;
            PHYSICIANS docRef = HL7Doctor(thisPatient.pt_primaryphysician.Get(), out scRef);
            string scHos = string.Empty;
            LOCATIONS locHos = HL7Location(thisPatient.samplist[0].s_orderlocation.Get(), out scHos);
            string placer = string.Empty;

            // Only an exactly empty placer visit falls back to the internal visit id. Any other
            // value, including one made only of spaces, is sent as PV1-19.
            if(thisPatient.visits[0].v_placerVisit.Get() == string.Empty)
            {
                placer = thisPatient.visits[0].v_id.Get();
            }
            else
            {
                placer = thisPatient.visits[0].v_placerVisit.Get();
            }

            // The coding system returned by HL7Doctor ("L" when mapped, "U" when not, empty when
            // absent) is placed in the seventh component of each doctor field.
            xEngine.Framework.xHL7Visit temp = new xEngine.Framework.xHL7Visit(Storage)
            {
                f01_SequenceNr = 1,
                f03_PatientLocation = new xEngine.Framework.xHL7LocationInfo(Storage)
                {
                    c02_Room = thisPatient.visits[0].v_room.Get(),
                    c04_FacilityName = locHos.loc_code.Get(),
                    c09_LocationsDescription = locHos.LocationName
                },
                f07_AttendingDoc = new xEngine.Framework.xHL7PhysicianInfo(Storage)
                {
                    c01_ID = docAtt.doc_code.Get(),
                    c02_LastName = docAtt.doc_lname.Get(),
                    c03_FirstName = docAtt.doc_fname.Get(),
                    c04_Initial = docAtt.doc_middlename.Get().Length == 0 ? string.Empty : docAtt.doc_middlename.Get().Substring(0, 1),
                    c05_Suffix = docAtt.doc_suffix.Get(),
                    c06_prefix = docAtt.doc_prefix.Get(),
                    c07_Degree = scDoc
                },
                f08_ReferringDoc = new xEngine.Framework.xHL7PhysicianInfo(Storage)
                {
                    c01_ID = docRef.doc_code.Get(),
                    c02_LastName = docRef.doc_lname.Get(),
                    c03_FirstName = docRef.doc_fname.Get(),
                    c04_Initial = docRef.doc_middlename.Get().Length == 0 ? string.Empty : docRef.doc_middlename.Get().Substring(0, 1),
                    c05_Suffix = docRef.doc_suffix.Get(),
                    c06_prefix = docRef.doc_prefix.Get(),
                    c07_Degree = scRef
                },
                f19_VisitId = placer,
                f20_FinancialClass = HL7BillType(thisPatient.visits[0].v_billtype.Get())
            };
            temp.f44_AdmitTimeStamp = new DateTimeOffset(thisPatient.visits[0].v_dtadmit.Get());

            return temp;
        }

        /// <summary>
        /// Adds one NTE to the PID for each line of the patient comment, numbered from 1, with
        /// source "P". An empty comment adds nothing. "a\nb" gives NTE 1 "a" and NTE 2 "b". A
        /// trailing newline adds an empty last NTE, and "\r\n" line ends leave a '\r' at the end of
        /// each line.
        /// </summary>
        public void CreatePatientNTE(xEngine.Framework.xHL7Storage Storage, Patient thisPatient, xEngine.Framework.xHL7Patient patient)
        {
            if (thisPatient.pt_comments.Get() != string.Empty)
            {
                List<string> comments = setNTE(thisPatient.pt_comments.Get());
                int seq = 1;
                foreach (string c in comments)
                {
                     xEngine.Framework.xHL7Comment NTE = new xEngine.Framework.xHL7Comment(Storage)
                    {
                        f01_SequenceNr = seq++,
                        f02_CommentSource = "P",
                        f03_CommentText = c
                    };

                    patient.NTE.Add(NTE);
                }

            }
        }

        /// <summary>
        /// Builds the primary IN1 from the carrier that the visit's primary insurance id points to.
        /// When that id finds no carrier, it returns null and the render methods skip the segment.
        /// The caller passes the set id, which is 1 for the primary carrier.
        /// </summary>
        public xEngine.Framework.xHL7Insurance CreatePrimaryIN1(xEngine.Framework.xHL7Storage Storage, Visit visit, int f01_SequenceNr, Host host_)
        {
            InsuranceCompanyDto insP = InsuranceCompanyModel.FromId(visit.insurance.vins_pinsurance.Get());

            if (insP == null)
                return null;

            return new xEngine.Framework.xHL7Insurance(Storage)
            {
                f01_SequenceNr = f01_SequenceNr,
                f03_CarrierCode = insP.ins_carriercode,
                f04_CompanyName = insP.ins_name,
                f05_CompanyAddress = new xEngine.Framework.xHL7AddressInfo(Storage)
                {
                    c01_Address = insP.ins_addr1,
                    c02_Address2 = insP.ins_addr2,
                    c03_City = insP.ins_city,
                    c04_State = insP.ins_state,
                    c05_Zip = insP.ins_zip
                },
                f07_Phone = new xEngine.Framework.xHL7PhoneInfo(Storage)
                {
                    c01_PhoneNumber = insP.ins_phone
                },
                f08_GroupNumber = visit.insurance.vins_pgroup.Get(),
                f15_PlanType = visit.insurance.vins_pplancode.Get(),
                f16_Insured = new xEngine.Framework.xHL7PatientInfo(Storage)
                {
                    c01_LastName = visit.insurance.vins_plname.Get(),
                    c02_FirstName = visit.insurance.vins_pfname.Get(),
                    c03_Initial = visit.insurance.vins_pmi.Get()
                },
                f17_Relationship = GetRelationship(Storage, visit.insurance.vins_prelationship.Get(), host_),
                f36_PolicyNo = visit.insurance.vins_ppolicy.Get()
            };
        }

        /// <summary>
        /// Mirrors CreatePrimaryIN1 but uses the secondary insurance fields, and the render methods
        /// pass set id 2. It returns null when no carrier is found for the secondary insurance id.
        /// </summary>
        public xEngine.Framework.xHL7Insurance CreateSecondaryIN1(xEngine.Framework.xHL7Storage Storage, Visit visit, int f01_SequenceNr, Host host_)
        {
            InsuranceCompanyDto insI = InsuranceCompanyModel.FromId(visit.insurance.vins_sinsurance.Get());

            if (insI == null)
                return null;

            return new xEngine.Framework.xHL7Insurance(Storage)
            {
                f01_SequenceNr = f01_SequenceNr,
                f03_CarrierCode = insI.ins_carriercode,
                f04_CompanyName = insI.ins_name,
                f05_CompanyAddress = new xEngine.Framework.xHL7AddressInfo(Storage)
                {
                    c01_Address = insI.ins_addr1,
                    c02_Address2 = insI.ins_addr2,
                    c03_City = insI.ins_city,
                    c04_State = insI.ins_state,
                    c05_Zip = insI.ins_zip
                },
                f07_Phone = new xEngine.Framework.xHL7PhoneInfo(Storage)
                {
                    c01_PhoneNumber = insI.ins_phone
                },
                f08_GroupNumber = visit.insurance.vins_sgroup.Get(),
                f15_PlanType = visit.insurance.vins_splancode.Get(),
                f16_Insured = new xEngine.Framework.xHL7PatientInfo(Storage)
                {
                    c01_LastName = visit.insurance.vins_slname.Get(),
                    c02_FirstName = visit.insurance.vins_sfname.Get(),
                    c03_Initial = visit.insurance.vins_smi.Get()
                },
                f17_Relationship = GetRelationship(Storage, visit.insurance.vins_srelationship.Get(), host_),
                f36_PolicyNo = visit.insurance.vins_spolocy.Get()
            };
        }

        /// <summary>
        /// Builds GT1 from the guarantor name, address and relationship stored on the visit
        /// insurance. No set id is assigned here, and the relationship is translated through the
        /// host mapping in GetRelationship.
        /// </summary>
        public xEngine.Framework.xHL7Guarantor CreateGT1(xEngine.Framework.xHL7Storage Storage, Visit visit, Host host_)
        {
            return new xEngine.Framework.xHL7Guarantor(Storage)
            {
                f03_GuarName = new xEngine.Framework.xHL7PatientInfo(Storage)
                {
                    c01_LastName = visit.insurance.vins_glname.Get(),
                    c02_FirstName = visit.insurance.vins_gfname.Get(),
                    c03_Initial = visit.insurance.vins_gmi.Get()
                },
                f05_GuarAddress = new xEngine.Framework.xHL7AddressInfo(Storage)
                {
                    c01_Address = visit.insurance.vins_gaddr1.Get(),
                    c02_Address2 = visit.insurance.vins_gaddr2.Get(),
                    c03_City = visit.insurance.vins_gcity.Get(),
                    c04_State = visit.insurance.vins_gstate.Get(),
                    c05_Zip = visit.insurance.vins_gzip.Get()
                },
                f11_GuarRelationship = GetRelationship(Storage, visit.insurance.vins_grelationship.Get(), host_)
            };
        }

        /// <summary>
        /// Builds one FT1 per order. The caller supplies the set id, and the transaction date is
        /// the order's collection time. The transaction code comes from the host order mapping and
        /// is left empty when the test has no mapping.
        /// </summary>
        public xEngine.Framework.xHL7FinancialTransaction CreateFT1(xEngine.Framework.xHL7Storage Storage, Sample sample, Order order, Host host_, int f01)
        {
            return new xEngine.Framework.xHL7FinancialTransaction(Storage)
            {
                f01_SequenceNr = f01,
                f04_TransactionDate = order.o_dtcollected.Get().ToDateTimeOffset(),
                f07_TransactionCode = GetHostTestInfo(Storage, host_, order)
            };
        }

        /// <summary>
        /// Builds a DFT^P03 billing message. The order is fixed: header, PID, patient NTEs, then
        /// PV1 attached to the patient, then optional DG1 and insurance segments, then one ORC and
        /// the FT1 list. The steps use the first visit and first sample throughout. A host without
        /// parameters is rejected before any helper is created.
        /// </summary>
        public xEngine.Framework.xHL7Storage renderHL7Billing(Patient thisPatient, Host thisHost_)
        {
            thisHost = thisHost_;

            if (thisHost.parms == null)
                throw (new Exception("Host Error: Host Parameters Not Initialized"));

            ph = new PatientHelper();
            dth = new DateTimeHandler();
            uh = new UserHelper();
            fh = new FacilityHelper();
            facilities = fh.readFacilitiesAll();

            if (facilities.Count != 0)
                facility = facilities[0];

            Storage = CreateStorage();
            // The message type is built from the storage's own component delimiter, so with '^'
            // MSH-9 reads "DFT^P03".
            Storage.Header = CreateHeader(Storage, $"DFT{Storage.ComponentDelimiter}P03", thisPatient);
            xEngine.Framework.xHL7Patient patient = CreatePID(Storage, thisPatient);
            Storage.Header.Patients.Add(patient);
            CreatePatientNTE(Storage, thisPatient, patient);
            xEngine.Framework.xHL7Visit thisVisit = CreatePV1(Storage, thisPatient);
            patient.PV1 = thisVisit;

            // When bit 0x10000000 is set, every ICD code of every order of every sample in the
            // first visit becomes a DG1 on the PV1. The set ids run on across orders, so orders
            // with two codes and one code give DG1 1, 2 and 3.
            if ((thisHost.parms.hostparmAttrib.Get() & 0x10000000) != 0x0)
            {
                int diagSeq = 1;

                foreach (Sample samp in thisPatient.visits[0].samples)
                {
                    foreach (Order order in samp.orders)
                    {
                        foreach (ICD dg1 in order.ICDlist)
                        {
                            xEngine.Framework.xHL7DG1 diag = new xEngine.Framework.xHL7DG1(Storage)
                            {
                                f01_SequenceNr = diagSeq++,
                                f03_coding = new xEngine.Framework.xHL7DG1Info(Storage)
                                {
                                    c01_Code = dg1.icd_code.Get(),
                                    c02_Description = dg1.icd_desc.Get()
                                }
                            };
                            thisVisit.DG1.Add(diag);
                        }
                    }
                }
            }

            // When bit 0x1000000 is set, the visit insurance is read first. An IN1 is added only
            // for a carrier id that is present and resolves to a carrier. GT1 is added whenever
            // the insurance object exists, even when neither carrier produced an IN1.
            if ((thisHost.parms.hostparmAttrib.Get() & 0x1000000) != 0x0)
            {
                ph.ReadVisitInsurance(thisPatient.visits[0]);

                if (thisPatient.visits[0].insurance != null)
                {
                    if (thisPatient.visits[0].insurance.vins_pinsurance_ != null)
                    {
                        xEngine.Framework.xHL7Insurance ins1 = CreatePrimaryIN1(Storage, thisPatient.visits[0], 1, thisHost);
                        if(ins1 != null)
                            patient.INX.Add(ins1);
                    }

                    if (thisPatient.visits[0].insurance.vins_sinsurance_ != null)
                    {
                        xEngine.Framework.xHL7Insurance ins2 = CreateSecondaryIN1(Storage, thisPatient.visits[0], 2, thisHost);
                        if (ins2 != null)
                            patient.INX.Add(ins2);
                    }

                    patient.GTX = CreateGT1(Storage, thisPatient.visits[0], thisHost);
                }
            }

            // ORC-2 uses the first sample's placer id when it is non-empty and otherwise stays
            // empty.
            string scFill = string.Empty;

            if (thisPatient.samplist[0].s_placersample.Get() != string.Empty)
            {
                scFill = thisPatient.samplist[0].s_placersample.Get();
            }

            string codingSystemDoc = string.Empty;
            PHYSICIANS docAtt = HL7Doctor(thisPatient.samplist[0].s_orderphysician.Get(), out codingSystemDoc);
            string codingSystemRef = string.Empty;
            PHYSICIANS docRef = HL7Doctor(thisPatient.pt_primaryphysician.Get(), out codingSystemRef);
            string codingSystemHos = string.Empty;
            LOCATIONS locHos = HL7Location(thisPatient.samplist[0].s_orderlocation.Get(), out codingSystemHos);

            // The ordering provider is built exactly as PV1-7 is built, from the first sample's
            // ordering physician and its coding system. ORC-3 carries the first sample's accession
            // number.
            xEngine.Framework.xHL7CommonOrderSegment orc = new xEngine.Framework.xHL7CommonOrderSegment(Storage)
            {
                f02_PlacerOrderNumber = scFill,
                f03_FillerOrderNumber = thisPatient.samplist[0].s_accno.Get(),
                f09_TransactionDateTime = DateTime.Now,
                f12_OrderingProvider = new xEngine.Framework.xHL7PhysicianInfo(Storage)
                {
                    c01_ID = docAtt.doc_code.Get(),
                    c02_LastName = docAtt.doc_lname.Get(),
                    c03_FirstName = docAtt.doc_fname.Get(),
                    c04_Initial = docAtt.doc_middlename.Get().Length == 0 ? string.Empty : docAtt.doc_middlename.Get().Substring(0, 1),
                    c05_Suffix = docAtt.doc_suffix.Get(),
                    c06_prefix = docAtt.doc_prefix.Get(),
                    c07_Degree = codingSystemDoc
                }
            };
            patient.ORC.Add(orc);

            // FT1 set ids run from 1 across every order of every sample in the first visit. For
            // example, samples with two orders and one order give FT1 1, 2 and 3.
            int i = 1;

            foreach (Sample samp in thisPatient.visits[0].samples)
            {
                foreach (Order order in samp.orders)
                {
                    patient.FT1.Add(CreateFT1(Storage, samp, order, thisHost, i++));
                }
            }

            return (Storage);
        }

        /// <summary>
        /// Builds an ADT^A08 message with the same opening steps as the billing message: header,
        /// PID, patient NTEs and PV1. After those it adds only the optional insurance and guarantor
        /// segments. No DG1, ORC or FT1 is produced here.
        /// </summary>
        public xEngine.Framework.xHL7Storage renderHL7Adt(Patient thisPatient, Host thisHost_)
        {
            thisHost = thisHost_;

            if (thisHost.parms == null)
                throw (new Exception("Host Error: Host Parameters Not Initialized"));

            ph = new PatientHelper();
            dth = new DateTimeHandler();
            uh = new UserHelper();
            fh = new FacilityHelper();
            facilities = fh.readFacilitiesAll();

            if (facilities.Count != 0)
                facility = facilities[0];

            Storage = CreateStorage();
            Storage.Header = CreateHeader(Storage, $"ADT{Storage.ComponentDelimiter}A08", thisPatient);
            xEngine.Framework.xHL7Patient patient = CreatePID(Storage, thisPatient);
            Storage.Header.Patients.Add(patient);
            CreatePatientNTE(Storage, thisPatient, patient);
            xEngine.Framework.xHL7Visit thisVisit = CreatePV1(Storage, thisPatient);
            patient.PV1 = thisVisit;

            // This branch reads the visit insurance first and adds an IN1 only for a carrier
            // that can be read.
            if ((thisHost.parms.hostparmAttrib.Get() & 0x1000000) != 0x0)
            {
                ph.ReadVisitInsurance(thisPatient.visits[0]);

                if (thisPatient.visits[0].insurance != null)
                {
                    if (thisPatient.visits[0].insurance.vins_pinsurance_ != null)
                    {
                        xEngine.Framework.xHL7Insurance ins1 = CreatePrimaryIN1(Storage, thisPatient.visits[0], 1, thisHost);
                        if (ins1 != null)
                            patient.INX.Add(ins1);
                    }

                    if (thisPatient.visits[0].insurance.vins_sinsurance_ != null)
                    {
                        xEngine.Framework.xHL7Insurance ins2 = CreateSecondaryIN1(Storage, thisPatient.visits[0], 2, thisHost);
                        if (ins2 != null)
                            patient.INX.Add(ins2);
                    }

                    patient.GTX = CreateGT1(Storage, thisPatient.visits[0], thisHost);
                }
            }

            return (Storage);
        }

        /// <summary>
        /// Builds an ORU^R01 results message. The patient part follows the same steps as the other
        /// messages, but the ZPS segment is built before PV1 and ORC. fillHL7Results then adds the
        /// OBR, OBX, NTE and DG1 segments and, when configured, the PDF. The stream holds the
        /// report that is embedded when bit 0x400000 is set.
        /// </summary>
        public xEngine.Framework.xHL7Storage renderHL7Results(Patient thisPatient, Host thisHost_, Stream stream)
        {
            thisHost = thisHost_;
            xEngine.Framework.xHL7ZPS temp = null;

            if (thisHost.parms == null)
                throw (new Exception("Host Error: Host Parameters Not Initialized"));

            ph = new PatientHelper();
            dth = new DateTimeHandler();
            uh = new UserHelper();
            fh = new FacilityHelper();
            facilities = fh.readFacilitiesAll();

            if (facilities.Count != 0)
                facility = facilities[0];

            Storage = CreateStorage();
            Storage.Header = CreateHeader(Storage, $"ORU{Storage.ComponentDelimiter}R01", thisPatient);
            xEngine.Framework.xHL7Patient patient = CreatePID(Storage, thisPatient);
            Storage.Header.Patients.Add(patient);

            CreatePatientNTE(Storage, thisPatient, patient);

            // When bit 0x1000000 is set, the insurance handling here matches the billing and ADT
            // messages: an IN1 for each carrier that resolves, and GT1 whenever visit insurance
            // exists.
            if ((thisHost.parms.hostparmAttrib.Get() & 0x1000000) != 0x0)
            {
                if ((thisHost.parms.hostparmAttrib.Get() & 0x1000000) != 0x0)
                {
                    ph.ReadVisitInsurance(thisPatient.visits[0]);

                    if (thisPatient.visits[0].insurance != null)
                    {
                        if (thisPatient.visits[0].insurance.vins_pinsurance_ != null)
                        {
                            xEngine.Framework.xHL7Insurance ins1 = CreatePrimaryIN1(Storage, thisPatient.visits[0], 1, thisHost);
                            if(ins1 != null)
                                patient.INX.Add(ins1);
                        }

                        if (thisPatient.visits[0].insurance.vins_sinsurance_ != null)
                        {
                            xEngine.Framework.xHL7Insurance ins2 = CreateSecondaryIN1(Storage, thisPatient.visits[0], 2, thisHost);
                            if(ins2 != null)
                               patient.INX.Add(ins2);
                        }

                        patient.GTX = CreateGT1(Storage, thisPatient.visits[0], thisHost);
                    }
                }
            }

            patient.f18_AccountNo = thisHost.hostDefaults.ParamString("account_num", "");

            // When bit 0x40000 is set, a ZPS is required. It must exist before fillHL7Results
            // runs, because each OBR-24 there is copied from Patients[0].ZPS[0]. A null facility
            // means no call on this instance has yet found a facility, and the message is refused.
            if ((thisHost.parms.hostparmAttrib.Get() & 0x40000) != 0x0)
            {
                if (facility == null)
                {
                    throw (new Exception("Host Error: Host requires a ZPS Segment but no Facility has been defined"));
                }

                temp = new xEngine.Framework.xHL7ZPS(Storage)
                {
                    f01_SequenceNr = 1,
                    f02_FacilityMnemonic = facility.fmnemonic.Get(),
                    f03_FacilityName = facility.fname.Get(),
                    f04_FacilityAddress = new xEngine.Framework.xHL7AddressInfo(Storage)
                    {
                        c01_Address = facility.faddr1.Get(),
                        c02_Address2 = facility.faddr2.Get(),
                        c03_City = facility.fcity.Get(),
                        c04_State = facility.fstate.Get(),
                        c05_Zip = facility.fzip.Get()
                    },
                    f05_FacilityPhone = facility.fphone.Get(),
                    f07_Director = new xEngine.Framework.xHL7DirectorInfo(Storage)
                    {
                        c01_Title = facility.fdirectortitle.Get(),
                        c02_LastName = facility.fdirlastname.Get(),
                        c03_FirstName = facility.fdirfirstname.Get(),
                        c04_Initial = facility.fdirinitial.Get()
                    },
                    f08_FacilityMneminic = facility.fmnemonic.Get(),
                    f09_CliaNumber = facility.fclianumber.Get()
                };
                patient.ZPS.Add(temp);
            }

            // PV1 is attached only after the ZPS step, so a host that requires a ZPS but has no
            // facility fails before any visit lookups run.
            xEngine.Framework.xHL7Visit thisVisit = CreatePV1(Storage, thisPatient);
            patient.PV1 = thisVisit;

            string scFill = string.Empty;
            if (thisPatient.samplist[0].s_placersample.Get() != string.Empty)
            {
                scFill = thisPatient.samplist[0].s_placersample.Get();
            }

            string codingSystemDoc = string.Empty;
            PHYSICIANS docAtt = HL7Doctor(thisPatient.samplist[0].s_orderphysician.Get(), out codingSystemDoc);
            string codingSystemRef = string.Empty;
            PHYSICIANS docRef = HL7Doctor(thisPatient.pt_primaryphysician.Get(), out codingSystemRef);
            string codingSystemHos = string.Empty;
            LOCATIONS locHos = HL7Location(thisPatient.samplist[0].s_orderlocation.Get(), out codingSystemHos);

            // Unlike the billing ORC, this one also carries ORC-13 from the ordering location's
            // code and name. Its placer, filler and ordering provider are copied into every OBR
            // that fillHL7Results builds.
            xEngine.Framework.xHL7CommonOrderSegment orc = new xEngine.Framework.xHL7CommonOrderSegment(Storage)
            {
                f02_PlacerOrderNumber = scFill,
                f03_FillerOrderNumber = thisPatient.samplist[0].s_accno.Get(),
                f09_TransactionDateTime = DateTime.Now,
                f12_OrderingProvider = new xEngine.Framework.xHL7PhysicianInfo(Storage)
                {
                    c01_ID = docAtt.doc_code.Get(),
                    c02_LastName = docAtt.doc_lname.Get(),
                    c03_FirstName = docAtt.doc_fname.Get(),
                    c04_Initial = docAtt.doc_middlename.Get().Length == 0 ? string.Empty : docAtt.doc_middlename.Get().Substring(0, 1),
                    c05_Suffix = docAtt.doc_suffix.Get(),
                    c06_prefix = docAtt.doc_prefix.Get(),
                    c07_Degree = codingSystemDoc
                },
                f13_EntersLocation = new xEngine.Framework.xHL7LocationInfo(Storage)
                {
                    c01_PointOfCare = locHos.LocationCode,
                    c02_Room = locHos.LocationName
                }
            };
            patient.ORC.Add(orc);

            // The ORC must already be attached, because fillHL7Results hangs its OBR segments on
            // it and reads its numbers and ordering provider.
            fillHL7Results(thisPatient, Storage, orc, thisHost, stream);

            return (Storage);
        }

        /// <summary>
        /// Splits a comment into one entry per '\n' and keeps empty entries. For example, "A\n\nB"
        /// gives "A", "" and "B".
        /// </summary>
        private List<string> setNTE(string comment)
        {
            List<string> comments = new List<string>();
            string[] hnComments = comment.Split(new char[] { '\n' });

            foreach (var single in hnComments)
                comments.Add(single);

            return comments;
        }

        /// <summary>
        /// Resolves a physician id for an HL7 field. A null id, or an id that cannot be read, gives
        /// a blank PHYSICIANS and an empty coding system. When the host maps the physician,
        /// doc_code is replaced by the host code and the coding system is "L". Otherwise the
        /// internal code is kept and the coding system is "U".
        /// </summary>
        private PHYSICIANS HL7Doctor(int? docid, out string codingsystem)
        {
            PHYSICIANS temp = new PHYSICIANS();
            codingsystem = string.Empty;

            if (docid == null)
                return (temp);

            PhysicianHelper ph = new PhysicianHelper();
            temp = ph.readPhysician(docid);

            if (temp == null)
                return new PHYSICIANS();

            hxDoctor hl7Doc = thisHost.x_doctor.Find(xd => { return (xd.hxd_docid.Get() == docid); });

            // HL7 code table for physician will be a User Defined (L)ocal Table
            if (hl7Doc != null)
            {
                temp.doc_code.Set(hl7Doc.hxd_code.Get());
                codingsystem = "L";

                return (temp);
            }

            codingsystem = "U";

            return (temp);
        }

        /// <summary>
        /// Returns the billing type code for a visit, or an empty string when the id is null or no
        /// billing type has that id.
        /// </summary>
        private string HL7BillType(int? id_)
        {

            if (id_ == null)
                return string.Empty;

            BillingTypeDto temp = BillingTypeModel.Persistent.Find(b => b.bt_id == id_);

            if (temp == null)
                return string.Empty;

            return temp.bt_code;
        }

        /// <summary>
        /// Resolves a location like HL7Doctor resolves a physician. A null or unreadable id gives a
        /// blank LOCATIONS with an empty coding system. A readable location gets coding system "L"
        /// whether or not the host maps it, and only a mapped one has its loc_code replaced by the
        /// host code.
        /// </summary>
        private LOCATIONS HL7Location(int? locid, out string codingsystem)
        {
            LOCATIONS temp = new LOCATIONS();
            codingsystem = string.Empty;

            if (locid == null)
                return (temp);

            LocationsHelper lh = new LocationsHelper();
            temp = lh.readLocation(locid);

            if (temp == null)
                return (new LOCATIONS());

            // HL7 code table for location will be a User Defined (L)ocal Table
            hxLocation hl7Loc = thisHost.x_location.Find(l => { return (l.locid.Get() == locid); });

            if (hl7Loc != null)
            {
                temp.loc_code.Set(hl7Loc.code.Get());
                codingsystem = "L";

                return (temp);
            }

            codingsystem = "L";

            return (temp);
        }

        /// <summary>
        /// Queries the verified results of the first sample and loads them into details. It then
        /// walks the rows: each new test opens an OBR under the ORC with that order's DG1 codes,
        /// and each mapped result adds an OBX with its NTE comments. Finally it drops OBRs that
        /// have no OBX and, when bit 0x400000 is set, appends a PDF OBR. Any error outside the PDF
        /// step is logged and rethrown.
        /// </summary>
        private void fillHL7Results(Patient thisPatient, xEngine.Framework.xHL7Storage storage_, xEngine.Framework.xHL7CommonOrderSegment orc, Host thisHost, Stream stream)
        {
            DataTable dtData = new DataTable();
            Int32 thisSample = thisPatient.samplist[0].s_id.Get();

            // facilities[0] is read directly, so an empty facility list throws here. The outer
            // catch then logs and rethrows that error.
            FACILITIES fac = facilities[0];

            MySQLHelper sqlProvider = null;

            try
            {
                string getOrders;
                sqlProvider = new MySQLHelper();
                PatientHelper ph = new PatientHelper();
                TestHelper testHelper = new TestHelper();
                TestsDto thisTest = new TestsDto();

                getOrders = string.Empty;

                // When the system default parameter holds an integer, the first query orders
                // results through that parameter's test and result ordering tables. Otherwise a
                // query ordered by test name and result name is used. Both queries keep only
                // verified orders and results and skip tests flagged as not reported.
                Parms p1 = sysparms.getParms(sysparms.SYSDefaultPO);

                if (p1.sys_int.Get() != null)
                {
                    getOrders = string.Format("SELECT ts_id, rs_id, rs_type, r_rsid, rs_name, r_units, r_verifiedby, r_dtverified, r_comment, r_refflag, r_range, r_raw, ts_name, rs_dp, o_id, o_dtcollected, o_collectedby," +
                         "o_dtverified, o_verifiedby, o_dtordered, o_orderedby, rs_loinc FROM orders" +
                    " LEFT JOIN teststatic ON ts_id = o_testid" +
                    " LEFT JOIN xtspo ON x_pts = ts_id AND x_pid={0} LEFT JOIN xrspr ON x_poid={0} AND x_tspid = ts_id" +
                    " LEFT JOIN results ON r_sid = {1} AND r_status = 'V' AND r_rsid = x_rs" +
                     " LEFT JOIN resultstatic ON rs_id = r_rsid " +
                     " WHERE o_sid = {1} AND o_status = 'V' AND rs_id IS NOT NULL AND " +
                     " ts_noreport IS FALSE " +
                     " ORDER BY x_ptsorder, ts_id, x_rsord", Convert.ToInt32(p1.sys_int.Get()), thisSample);
                }
                else
                {
                    getOrders = string.Format("SELECT DISTINCT o_id, rs_id, r_comment, rs_type, rs_name, r_rsid, r_units, r_verifiedby,r_dtverified,ts_id, r_refflag, r_range, r_raw, ts_name, rs_dp,o_dtordered,o_dtcollected,o_collectedby," +
                    "o_dtverified, o_verifiedby, o_dtordered, o_orderedby,s_dtreceived, s_accno,  rs_loinc FROM  zalnorel.xtsrs INNER JOIN zalnorel.orders ON (xtsrs.x_ts = orders.o_testid " +
                    "AND o_sid={0})" +
                    " INNER JOIN zalnorel.teststatic ON (orders.o_testid = teststatic.ts_id)" +
                    " INNER JOIN zalnorel.resultstatic ON (xtsrs.x_rs = resultstatic.rs_id)" +
                    " INNER JOIN zalnorel.results ON (results.r_rsid = resultstatic.rs_id)" +
                    " INNER JOIN zalnoRel.samples ON s_id = {0}" +
                    " WHERE " +
                    "(results.r_sid ={0} " +
                    " AND results.r_status = 'V') " +
                    " AND ts_noreport IS FALSE " +
                    "ORDER BY ts_name, rs_name", thisSample);
                }

                // The query reads the sample id from the first sample only, so results of other
                // samples on the patient are not reported in this message.
                dtData = sqlProvider.dtQuery(getOrders);
                int docSeq = 1;
                int obsSeq = 1;
                Detail detail;

                // The rows are added to the instance-level details list. That list is cleared
                // first, so rows from an earlier call on the same helper are not present in the
                // loop below.
                details.Clear();
                foreach (DataRow row in dtData.Rows)
                {
                    // Numeric columns pass through gInt, so a NULL or non-numeric value becomes
                    // -1. Date columns go through the DateTimeHandler conversion, and units are
                    // trimmed.
                    detail = new Detail
                    {
                        ts_id = gInt(row["ts_id"]),
                        ts_name = row["ts_name"].ToString(),
                        o_id = gInt(row["o_id"]),
                        o_dtcollected = dth.HL7ContvertDataTime(row["o_dtcollected"].ToString()),
                        o_collectedby = gInt(row["o_collectedby"]),
                        o_dtverified = dth.HL7ContvertDataTime(row["o_dtverified"].ToString()),
                        o_verifiedby = gInt(row["o_verifiedby"]),
                        o_dtordered = dth.HL7ContvertDataTime(row["o_dtordered"].ToString()),
                        o_orderedby = gInt(row["o_orderedby"]),
                        rs_id = gInt(row["rs_id"]),
                        rs_type = gInt(row["rs_type"]),
                        rs_name = row["rs_name"].ToString(),
                        rs_loinc = row["rs_loinc"].ToString(),
                        r_rsid = gInt(row["r_rsid"]),
                        r_units = row["r_units"].ToString().Trim(),
                        r_verifiedby = gInt(row["r_verifiedby"]),
                        r_dtverified = dth.HL7ContvertDataTime(row["r_dtverified"].ToString()),
                        r_comment = row["r_comment"].ToString(),
                        r_refflag = row["r_refflag"].ToString(),
                        r_range = row["r_range"].ToString(),
                        r_raw = row["r_raw"].ToString(),
                        rs_dp = gInt(row["rs_dp"])
                    };
                    details.Add(detail);
                }

                // A new OBR starts each time ts_id differs from the previous row's. The rows of
                // one test therefore have to be adjacent in the query result, or that test gets a
                // second OBR. currTest starts at -1 so the first row always opens an OBR.
                int currTest = -1;
                xEngine.Framework.xHL7ObservationRequest obr = null;
                xEngine.Framework.xHL7Result currObx = null;
                HL7OutTests hl7Test = new HL7OutTests();

                HL7OutResults hl7ResultList;
                xEngine.Framework.xHL7TestInfo currTestInfo;
                string fillerOrder;

                foreach (Detail d in details)
                {
                    if (d.ts_id != currTest)
                    {
                        thisTest = testHelper.readTest(d.ts_id);
                        currTest = d.ts_id;
                        xEngine.Framework.xHL7TestInfo testId = getTestInfo(storage_, thisTest, thisHost);

                        // When a test has no host order code, no OBR is built. currTest has
                        // already been set, so the rest of that test's rows still reach the OBX
                        // step below, where they are skipped because no OBR is open.
                        if (testId == null)
                        {
                            obr = null;
                            continue;
                        }

                        fillerOrder = thisPatient.samplist[0].s_fillersample.Get();
                        // OBR-16 copies the ORC ordering provider component by component. The
                        // requested, collected and reported times come from the first row of the
                        // test.
                        obr = new xEngine.Framework.xHL7ObservationRequest(storage_)
                        {
                            f01_SequenceNr = docSeq++,
                            f02_PlacerOrderNumber = orc.f02_PlacerOrderNumber,
                            f03_FillerOrderNumber = orc.f03_FillerOrderNumber,
                            f04_TestId = testId,
                            f06_RequestedTimeStamp = d.o_dtordered,
                            f07_CollectedTimeStamp = d.o_dtcollected,
                            f10_CollectorIndentifier = getTech(thisPatient.samplist[0].s_bycollected_, storage_),
                            f16_OrderingProvider = new xEngine.Framework.xHL7PhysicianInfo(storage_)
                            {
                                c01_ID = orc.f12_OrderingProvider.c01_ID,
                                c02_LastName = orc.f12_OrderingProvider.c02_LastName,
                                c03_FirstName = orc.f12_OrderingProvider.c03_FirstName,
                                c04_Initial = orc.f12_OrderingProvider.c04_Initial,
                                c05_Suffix = orc.f12_OrderingProvider.c05_Suffix,
                                c06_prefix = orc.f12_OrderingProvider.c06_prefix,
                                c07_Degree = orc.f12_OrderingProvider.c07_Degree
                            },
                            f19_Fasting = thisPatient.samplist[0].s_fasting.Get() ? "Y" : "N",
                            f20_Filler1 = fillerOrder,
                            f22_ResultsReported = d.o_dtverified,
                            f25_ResultStatus = "F"
                        };

                        // This uses the same bit as the ZPS step in renderHL7Results, so ZPS[0]
                        // exists whenever this line runs, and OBR-24 carries the facility
                        // mnemonic.
                        if ((thisHost.parms.hostparmAttrib.Get() & 0x40000) != 0x0)
                        {
                            obr.f24_DiagnosticServiceId = storage_.Header.Patients[0].ZPS[0].f02_FacilityMnemonic;
                        }

                        // OBR-14 is set only when the sample has a real received time;
                        // DateTime.MinValue means none was recorded.
                        if (thisPatient.samplist[0].s_dtreceived.Get() != DateTime.MinValue)
                        {
                            obr.f14_ReceivedTimeStamp = thisPatient.samplist[0].s_dtreceived.Get();
                        }

                        orc.OBR.Add(obr);

                        int diagSeq = 1;
                        // This finds the sample order for the current test so its ICD codes can be
                        // emitted as DG1 segments under the OBR. If the first sample has no order
                        // for this test, order is null and the outer catch logs and rethrows the error.
                        Order order = thisPatient.samplist[0].orders.Find(o => { return o.o_testid.Get() == thisTest.ts_id; });

                        // The DG1 set ids restart at 1 for each OBR. Each ICD code of the matching
                        // order adds one DG1.
                        foreach (ICD dg1 in order.ICDlist)
                        {

                            xEngine.Framework.xHL7DG1 diag = new xEngine.Framework.xHL7DG1(Storage)
                            {
                                f01_SequenceNr = diagSeq++,
                                f03_coding = new xEngine.Framework.xHL7DG1Info(Storage)
                                {
                                    c01_Code = dg1.icd_code.Get(),
                                    c02_Description = dg1.icd_desc.Get()
                                }
                            };
                            obr.DG1.Add(diag);
                        }

                        // testHandled is set only on the first row of each test that got an OBR,
                        // not on its later rows.
                        d.testHandled = true;

                        // The OBX set ids restart for each OBR, so a test with three mapped
                        // results numbers them 1, 2 and 3.
                        obsSeq = 1;
                    }

                    // The result type code from the row decides how getResult forms the value
                    // type, value, flag, units and range.
                    hl7ResultList = getResult(testHelper.returnResultType(d.rs_type), d);
                    currTestInfo = getResultInfo(storage_, d, thisHost);

                    // An OBX is added only when the host maps the result id and an OBR is open for
                    // the current test. Unmapped results, and results of tests without an OBR, are
                    // skipped.
                    if (currTestInfo != null && obr != null)
                    {
                        currObx = new xEngine.Framework.xHL7Result(storage_)
                        {
                            f01_SequenceNr = obsSeq++,
                            f02_ValueType = hl7ResultList.valuetype,
                            f03_TestIds = currTestInfo,
                            f05_ResultValues = hl7ResultList.observation,
                            f06_Units = new xEngine.Framework.xHL7UnitsInfo(storage_)
                            {
                                c01_Identifier = hl7ResultList.units
                            },
                            f07_ReferenceRanges = hl7ResultList.referenceRange,
                            f08_ResultAbnormal = new List<string>() { hl7ResultList.flag },
                            f11_ResultStatus = "F",
                            f14_ObservationTimestamp = d.r_dtverified,
                            f16_ObserverId = getTech(d.o_verifiedby, storage_)
                        };

                        // When bit 0x80000 is set and a facility exists, OBX-15 names the first
                        // facility as the producer, with its code, name, address, director and
                        // phone.
                        if ((thisHost.parms.hostparmAttrib.Get() & 0x80000) != 0x0)
                        {
                            if (facilities.Count > 0)
                            {
                                currObx.f15_ProducerId = new xEngine.Framework.xHL7ProducerInfo(storage_)
                                {
                                    c01_ID = facilities[0].fcode.Get(),
                                    c02_Name = facilities[0].fname.Get(),
                                    c03_Address = facilities[0].faddr1.Get(),
                                    c05_City = facilities[0].fcity.Get(),
                                    c06_State = facilities[0].fstate.Get(),
                                    c07_Zip = facilities[0].fzip.Get(),
                                    c08_Director = facilities[0].flabdirector.Get(),
                                    c09_Phone = facilities[0].fphone.Get()
                                };
                            }
                        }

                        // One counter numbers both the result comment lines and the interpretive
                        // comment lines. Two comment lines and one interpretive line therefore
                        // give NTE 1, 2 and 3.
                        int commentSeq = 1;

                        if (!string.IsNullOrEmpty(d.r_comment))
                        {
                            List<string> comments = setNTE(d.r_comment);
                            foreach (string c in comments)
                            {
                                // A comment line containing "Previous Value" sets this OBX and its
                                // OBR to status "C". No later line resets the OBR, so it stays "C"
                                // for the rest of that test.
                                if (c.Contains("Previous Value"))
                                {
                                    currObx.f11_ResultStatus = "C";
                                    obr.f25_ResultStatus = "C";
                                }

                                xEngine.Framework.xHL7Comment NTE = new xEngine.Framework.xHL7Comment(Storage)
                                {
                                    f01_SequenceNr = commentSeq++,
                                    f02_CommentSource = "P",
                                    f03_CommentText = c
                                };

                                currObx.NTE.Add(NTE);
                            }
                        }

                        IntCmtHelper cmtHelper = new IntCmtHelper();

                        // The interpretive comment is built per result id and split on '\n', and
                        // its lines follow the result comments in the same NTE sequence.
                        string intComment = cmtHelper.makeInterpComment(thisPatient, thisPatient.samplist[0], thisPatient.visits[0], d.r_rsid);

                        if (!string.IsNullOrEmpty(intComment))
                        {
                            var split = intComment.Split(new char[] { '\n' });

                            foreach (var single in split)
                            {
                                xEngine.Framework.xHL7Comment NTE = new xEngine.Framework.xHL7Comment(Storage)
                                {
                                    f01_SequenceNr = commentSeq++,
                                    f02_CommentSource = "P",
                                    f03_CommentText = single
                                };

                                currObx.NTE.Add(NTE);
                            }
                        }

                        d.resultHandled = true;
                        obr.OBX.Add(currObx);
                    }
                }

                // Remove OBR without OBX
                for (int cnt = 0; cnt < orc.OBR.Count; cnt++)
                {
                    if (orc.OBR[cnt].OBX.Count == 0)
                    {
                        // After a removal the next OBR moves down into index cnt. Stepping cnt
                        // back makes the loop examine that shifted entry instead of skipping it.
                        orc.OBR.RemoveAt(cnt);
                        cnt--;
                    }
                }

                // Errors in the PDF step are only logged, so the results message is still
                // returned. If reading the stream fails partway, the PDF OBR and OBX stay attached
                // with the ZEF chunks added up to that point.
                try
                {
                    if ((thisHost.parms.hostparmAttrib.Get() & 0x400000) != 0x0)
                    {
                        xEngine.Framework.xHL7ObservationRequest pdf =
                            new xEngine.Framework.xHL7ObservationRequest(storage_)
                            {
                                f01_SequenceNr = docSeq++,
                                f02_PlacerOrderNumber = orc.f02_PlacerOrderNumber,
                                f03_FillerOrderNumber = orc.f03_FillerOrderNumber,
                                f04_TestId = new xEngine.Framework.xHL7TestInfo(storage_)
                                {
                                    c01_TestId = "PDFReport",
                                    c02_TestName = "zalnoRel PDFReport",
                                    c03_CodingSystem = "L"
                                },
                                f06_RequestedTimeStamp = details[0].o_dtordered,
                                f07_CollectedTimeStamp = details[0].o_dtcollected,
                                f16_OrderingProvider = new xEngine.Framework.xHL7PhysicianInfo(storage_)
                                {
                                    c01_ID = orc.f12_OrderingProvider.c01_ID,
                                    c02_LastName = orc.f12_OrderingProvider.c02_LastName,
                                    c03_FirstName = orc.f12_OrderingProvider.c03_FirstName,
                                    c04_Initial = orc.f12_OrderingProvider.c04_Initial,
                                    c05_Suffix = orc.f12_OrderingProvider.c05_Suffix,
                                    c06_prefix = orc.f12_OrderingProvider.c06_prefix,
                                    c07_Degree = orc.f12_OrderingProvider.c07_Degree
                                },
                                f22_ResultsReported = DateTime.Now,
                                f25_ResultStatus = "F"
                            };
                        orc.OBR.Add(pdf);

                        xEngine.Framework.xHL7Result currPdf = new xEngine.Framework.xHL7Result(storage_)
                        {
                            f01_SequenceNr = obsSeq++,
                            f02_ValueType = "ED",
                            f03_TestIds = new xEngine.Framework.xHL7TestInfo(storage_)
                            {
                                c01_TestId = "PDFReport",
                                c02_TestName = "zalnoRel PDFReport",
                                c03_CodingSystem = "L"
                            },
                            f05_ResultValues =
                                $"zalnoRel{storage_.ComponentDelimiter}Image{storage_.ComponentDelimiter}PDF{storage_.ComponentDelimiter}Base64{storage_.ComponentDelimiter}EMBEDDED DOCUMENT",
                            f06_Units = new xEngine.Framework.xHL7UnitsInfo(storage_)
                            {
                                c01_Identifier = "00"
                            },
                            f11_ResultStatus = "F",
                            f15_ProducerId = new xEngine.Framework.xHL7ProducerInfo(storage_)
                            {
                                c01_ID = "01"
                            }
                        };
                        pdf.OBX.Add(currPdf);

                        RenderReport rpt = new RenderReport();
                        apfileio = new APFileIO(null);
                        // The stream is rewound before reading, and its position is not restored
                        // for the caller afterwards.
                        stream.Position = 0;
                        int bufferLength = 0;
                        long fileOffset = 0;
                        int fileSeq = 1;

                        // When bit 0x800000 is clear, the stream is split into ZEF segments of at
                        // most 50000 bytes, numbered from 1. A 120000-byte report gives three
                        // segments of 50000, 50000 and 20000 bytes. The loop ends when a read
                        // returns zero bytes, and the segment created for that read is discarded.
                        if ((thisHost.parms.hostparmAttrib.Get() & 0x800000) == 0x0)
                        {
                            while (true)
                            {
                                xEngine.Framework.xHL7ZEF seg = new xEngine.Framework.xHL7ZEF(storage_)
                                {
                                    f01_SequenceNr = fileSeq++
                                };

                                byte[] rb = apfileio.StreamToByte(stream, fileOffset, 50000, out bufferLength);

                                if (bufferLength == 0)
                                    break;

                                fileOffset += bufferLength;

                                // Only the first bufferLength bytes of rb are copied, so each ZEF
                                // holds exactly the bytes read in this pass.
                                seg.f02_EmbeddedFile = new byte[bufferLength];
                                Array.Copy(rb, 0, seg.f02_EmbeddedFile, 0, bufferLength);
                                currPdf.ZEF.Add(seg);
                            }
                        }
                        else
                        {
                            // When bit 0x800000 is set, the whole stream goes into one ZEF with
                            // set id 1, read from offset 0 with the stream's full length.
                            xEngine.Framework.xHL7ZEF seg = new xEngine.Framework.xHL7ZEF(storage_)
                            {
                                f01_SequenceNr = fileSeq++
                            };

                            byte[] rb = apfileio.StreamToByte(stream, 0, (int)stream.Length, out bufferLength);
                            seg.f02_EmbeddedFile = new byte[bufferLength];
                            Array.Copy(rb, 0, seg.f02_EmbeddedFile, 0, bufferLength);
                            currPdf.ZEF.Add(seg);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.logEvnt(xLogger.ErrorType.Database, "HL7Helper-Results", e.Message.ToString());
                }

                return;
            }
            catch (Exception e)
            {
                // The error is passed on, so no message is sent with missing results.
                logger.logEvnt(xLogger.ErrorType.Database, "HL7Helper-Results", e.Message.ToString());
                throw;
            }
            finally
            {
                // The connection is closed on every path, including the early returns in the try
                // and the rethrow in the catch. The null check covers the case where the MySQLHelper
                // constructor itself threw.
                sqlProvider?.Disconnect();
            }
        }

        /// <summary>
        /// Turns a data cell into an int, with -1 meaning missing. A DBNull cell gives an empty
        /// string from ToString, so it fails the parse just as text does: "42" gives 42, while
        /// "4.2" and NULL give -1.
        /// </summary>
        private int gInt(object value)
        {
            if (value == null)
                return (-1);

            int temp = -1;

            if (int.TryParse(value.ToString(), out temp))
                return temp;

            return -1;
        }

        /// <summary>
        /// Looks up the host order code for a test. It returns null when the host has no mapping,
        /// which fillHL7Results treats as "build no OBR". Otherwise it returns the host code with
        /// the internal test name and coding system "L".
        /// </summary>
        private xEngine.Framework.xHL7TestInfo getTestInfo(xEngine.Framework.xHL7Storage storage_, TestsDto test_, Host host_)
        {
            xEngine.Framework.xHL7TestInfo temp = new xEngine.Framework.xHL7TestInfo(storage_);
            HxOrder order = host_.x_order.Find(xo => { return (xo.hxo_tsid.Get() == test_.ts_id); });

            if (order == null)
            {
                return null;
            }

            return new xEngine.Framework.xHL7TestInfo(storage_)
            {
                c01_TestId = order.hxo_code.Get(),
                c02_TestName = test_.ts_name,
                c03_CodingSystem = "L"
            };
        }

        /// <summary>
        /// Looks up the host result code for a row's result id and returns null when there is none.
        /// The alternate identifier carries the row's rs_loinc value with alternate coding system
        /// "LN" and empty alternate text.
        /// </summary>
        private xEngine.Framework.xHL7TestInfo getResultInfo(xEngine.Framework.xHL7Storage storage_, Detail detail_, Host host_)
        {
            xEngine.Framework.xHL7TestInfo temp = new xEngine.Framework.xHL7TestInfo(storage_);
            hxResult res = host_.x_result.Find(xr => { return (xr.hxr_rsid.Get() == detail_.r_rsid); });

            if (res == null)
                return null;

            return new xEngine.Framework.xHL7TestInfo(storage_)
            {
                c01_TestId = res.hxr_code.Get(),
                c02_TestName = detail_.rs_name,
                c03_CodingSystem = "L",
                c04_AltId = detail_.rs_loinc,
                c05_AltText = string.Empty,
                c06_AltCodingSystem = "LN"
            };
        }

        /// <summary>
        /// Shapes one row into OBX values by result type. "N", "A" and "C" send the displayable
        /// result, typed "ST" when it is not a number and "NM" otherwise, together with the flag,
        /// units and reference range. "TH" and "D" take the value from host bits and the range from
        /// the cutoff. "T", "I", "P" and unknown codes leave every field at its default.
        /// </summary>
        private HL7OutResults getResult(string resultType, Detail detail_)
        {
            HL7OutResults temp = new HL7OutResults();
            numericResult num;
            string flag;
            TestHelper tHelper = new TestHelper();

            switch (resultType)
            {
                case "N":
                case "A":
                case "C":
                    num = tHelper.returnDisplayableResult(detail_.r_rsid, detail_.r_raw, detail_.r_refflag);

                    if (num.notNumber)
                    {
                        temp.valuetype = "ST";
                    }
                    else
                    {
                        temp.valuetype = "NM";
                    }

                    temp.flag = getFlag(false, detail_.r_refflag);

                    temp.units = detail_.r_units;
                    temp.observation = num.sResult;
                    temp.referenceRange = detail_.r_range;

                    break;
                case "TH":

                    numericResult sNum = tHelper.returnDisplayableResult(detail_.r_rsid, detail_.r_raw, detail_.r_refflag);
                    if (sNum.notNumber)
                    {
                        temp.valuetype = "ST";
                    }
                    else
                    {
                        temp.valuetype = "NM";
                    }

                    temp.flag = getFlag(false, detail_.r_refflag);
                    temp.units = detail_.r_units;

                    flag = string.Empty;

                    // When bits 0x4000000 and 0x8000000 are both set, the value joins both parts.
                    // For example, "Positive" and "Drug X" give "Positive - Drug X". With only one
                    // bit set, only that part is sent, and a null part becomes empty. With neither
                    // bit set, the value is empty.
                    if ((thisHost.parms.hostparmAttrib.Get() & 0x4000000) != 0x0 &&
                        (thisHost.parms.hostparmAttrib.Get() & 0x8000000) != 0x0)
                    {
                        flag = sNum.sResult + " - " + sNum.drugResult;
                    }
                    else if ((thisHost.parms.hostparmAttrib.Get() & 0x4000000) != 0x0)
                    {
                        flag = sNum.sResult ?? "";
                    }
                    else if ((thisHost.parms.hostparmAttrib.Get() & 0x8000000) != 0x0)
                    {
                        flag = sNum.drugResult ?? "";
                    }

                    // The range is "<" followed by the cutoff, so a cutoff of 50 gives "<50", and
                    // a null cutoff gives just "<".
                    temp.referenceRange = "<" + sNum.cutOff;
                    temp.observation = flag;

                    break;
                case "D":
                    numericResult cNum = tHelper.returnDisplayableResult(detail_.r_rsid, detail_.r_raw, detail_.r_refflag);
                    if (cNum.notNumber)
                    {
                        temp.valuetype = "ST";
                    }
                    else
                    {
                        temp.valuetype = "NM";
                    }
                    temp.flag = getFlag(false, detail_.r_refflag);
                    temp.units = detail_.r_units;

                    string tmp = string.Empty;

                    if ((thisHost.parms.hostparmAttrib.Get() & 0x4000000) != 0x0 &&
                        (thisHost.parms.hostparmAttrib.Get() & 0x8000000) != 0x0)
                    {
                        tmp = cNum.sResult + " - " + cNum.drugResult;
                    }
                    else if ((thisHost.parms.hostparmAttrib.Get() & 0x4000000) != 0x0)
                    {
                        tmp = cNum.sResult ?? "";
                    }
                    else if ((thisHost.parms.hostparmAttrib.Get() & 0x8000000) != 0x0)
                    {
                        tmp = cNum.drugResult ?? "";
                    }

                    temp.referenceRange = "<" + cNum.cutOff;
                    temp.observation = tmp;

                    break;
                case "T":
                    break;
                case "I":
                    break;
                case "P":
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Fills the race components only when the race id is set, the race record can be read, and
        /// the host maps that id. In every other case an empty race component is returned.
        /// </summary>
        private xEngine.Framework.xHL7RaceInfo getRace(int? raceid_, xEngine.Framework.xHL7Storage storage_)
        {
            xEngine.Framework.xHL7RaceInfo temp = new xEngine.Framework.xHL7RaceInfo(storage_);

            if (raceid_ != null)
            {
                RaceHelper race = new RaceHelper();
                RACE r = race.readRace(raceid_, RaceType.Race);

                if (r != null)
                {
                    hxRace hxr = thisHost.x_race.Find(xr => { return (xr.raceid.Get() == raceid_); });

                    if (hxr != null)
                    {
                        temp.c01_Identifier = hxr.code.Get();
                        temp.c02_Text = r.sr_desc.Get();
                        temp.c03_CodingSystem = "L";
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Builds a technician identifier from a user id. It returns empty info for a null id, an
        /// unreadable user, or a user with no host tech code. A row's -1 id from gInt is not null,
        /// so it is passed on to readUser. It relies on uh, which the render methods create.
        /// </summary>
        private xEngine.Framework.xHL7PhysicianInfo getTech(int? techid, xEngine.Framework.xHL7Storage storage_)
        {
            if (techid == null)
            {
                return new xEngine.Framework.xHL7PhysicianInfo(storage_);
            }

            User u = uh.readUser((int)techid);

            if (u == null)
            {
                return new xEngine.Framework.xHL7PhysicianInfo(storage_);
            }

            HxTechCode hxt = thisHost.x_techcode.Find(t => { return (t.hxt_UID.Get() == techid); });

            if (hxt == null)
            {
                return new xEngine.Framework.xHL7PhysicianInfo(storage_);
            }

            xEngine.Framework.xHL7PhysicianInfo tech = new xEngine.Framework.xHL7PhysicianInfo(storage_)
            {
                c01_ID = hxt.hxt_code.Get(),
                c02_LastName = u.ULname.Get(),
                c03_FirstName = u.UFname.Get()
            };

            return tech;
        }

        /// <summary>
        /// Maps the display flag from TestHelper onto OBX-8 codes: "L" and "H" stay as they are,
        /// "CL" becomes "LL", "CH" becomes "HH", and "A" stays "A". Any other code gives an empty
        /// flag. With alpha true, every non-empty flag would become "A"; every caller here passes
        /// false.
        /// </summary>
        private string getFlag(bool alpha, string flag)
        {
            string retFlag = string.Empty;
            TestHelper th = new TestHelper();

            switch (th.returnCode4DispFlag(flag))
            {
                case "L":
                    retFlag = "L";
                    break;
                case "CL":
                    retFlag = "LL";
                    break;
                case "H":
                    retFlag = "H";
                    break;
                case "CH":
                    retFlag = "HH";
                    break;
                case "A":
                    retFlag = "A";
                    break;
                default:
                    break;
            }

            if (alpha && retFlag != string.Empty)
                retFlag = "A";

            return retFlag;
        }

        /// <summary>
        /// One row of the results query. Integer fields hold -1 when the column was NULL or not
        /// numeric. testHandled and resultHandled are set while fillHL7Results walks the rows.
        /// </summary>
        private class Detail
        {
            public int ts_id;
            public string ts_name;
            public int o_id;
            public DateTime o_dtcollected;
            public int o_collectedby;
            public DateTime o_dtverified;
            public int o_verifiedby;
            public DateTime o_dtordered;
            public int o_orderedby;
            public int rs_id;
            public int rs_type;
            public string rs_loinc;
            public int r_rsid;
            public string rs_name;
            public string r_units;
            public int r_verifiedby;
            public DateTime r_dtverified;
            public string r_comment;
            public string r_refflag;
            public string r_range;
            public string r_raw;
            public int rs_dp;
            public bool testHandled;
            public bool resultHandled;
        }

        private string getControlID()
        {
            // Random.Next excludes its upper bound, so the id is a number from 1000 to 9998. A new
            // Random is created on each call, and the same id can come up again.
            Random r = new Random();
            string temp = r.Next(1000, 9999).ToString();

            return temp;
        }

        /// <summary>
        /// Translates a relationship id for IN1-17 and GT1-11. A null id, or an id the host does
        /// not map, gives an empty relationship. Otherwise the host code is paired with the
        /// rel_codecode of the matching relationship record, with coding system "L".
        /// </summary>
        private xEngine.Framework.xHL7RelationshipInfo GetRelationship(xEngine.Framework.xHL7Storage storage_, int? id_, Host host_)
        {
            if (id_ == null)
            {
                return new xEngine.Framework.xHL7RelationshipInfo(storage_);
            }

            RelationshipDto rel = RelationshipModel.Persistent.Find(r => r.rel_id == id_);

            HxRelationship hxr = host_.x_relationship.Find(r => { return (r.hxrel_relid.Get() == id_); });

            if (hxr == null)
            {
                return new xEngine.Framework.xHL7RelationshipInfo(storage_);
            }

            return new xEngine.Framework.xHL7RelationshipInfo(storage_)
            {
                c01_Identifier = hxr.hxrel_code.Get(),
                c02_Text = rel.rel_codecode,
                c03_CodingSystem = "L"
            };
        }

        /// <summary>
        /// Gives FT1-7 for an order. It returns an empty test info when the host has no order
        /// mapping for the test or the test cannot be read. Otherwise it returns the host code, the
        /// test name and coding system "L".
        /// </summary>
        private xEngine.Framework.xHL7TestInfo GetHostTestInfo(xEngine.Framework.xHL7Storage storage_, Host host_, Order order_)
        {
            HxOrder hxo = host_.x_order.Find(o => o.hxo_Tsid == order_.o_testid.Get());

            if (hxo == null)
            {
                return new xEngine.Framework.xHL7TestInfo(Storage);
            }

            TestHelper t = new TestHelper();
            TestsDto test = t.readTest(order_.o_testid.Get().Value);

            if (test == null)
            {
                return new xEngine.Framework.xHL7TestInfo(Storage);
            }
            return new xEngine.Framework.xHL7TestInfo(Storage)
            {
                c01_TestId = hxo.hxo_Code,
                c02_TestName = test.ts_name,
                c03_CodingSystem = "L"
            };
        }
    }
}
