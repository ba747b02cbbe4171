using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using MySqlClient;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Threading;

namespace peldaBex
{
    public class SampleModel
    {
        // =================================================================================================================================================
        public SampleDto Dto
        {
            get;
            set;
        }

        List<SampleDto> Samples = new List<SampleDto>();

        public List<SampleDto> lDto { get; set; } = new List<SampleDto>();

        public static DataBaseStatus Status = new DataBaseStatus();
        #region Create

        // ==========================================================================================================================================
        private SampleDto create(DataRow dr)
        {
            SampleDto localSample = new SampleDto()
            {
                s_id = dr.ToInt("s_id"),
                s_accno = dr.ToDbString("s_accno"),
                s_dtcreate = dr.DbToDateTime("s_dtcreate"),
                s_bycreated = dr.ToInt("s_bycreated"),
                s_dtordered = dr.DbToDateTime("s_dtordered"),
                s_byordered = dr.ToInt("s_byordered"),
                s_dtcollected = dr.DbToDateTime("s_dtcollected"),
                s_bycollected = dr.ToInt("s_bycollected"),
                s_collected = dr.ToBool("s_collected"),
                s_dtreceived = dr.DbToDateTime("s_dtreceived"),
                s_byreceived = dr.ToInt("s_byreceived"),
                s_fasting = dr.ToBool("s_fasting"),
                s_orderphysician = dr.ToInt("s_orderphysician"),
                s_orderlocation = dr.ToInt("s_orderlocation"),
                s_visit = dr.ToDbString("s_visit"),
                s_vol = dr.ToDecimal("s_vol"),
                s_volunit = dr.ToDbString("s_volunit"),
                s_comments = dr.ToDbString("s_comments"),
                s_status = dr.ToDbString("s_status"),
                s_billed = dr.ToBool("s_billed"),
                s_placersample = dr.ToDbString("s_placersample"),
                s_fillersample = dr.ToDbString("s_fillersample"),
                s_hostid = dr.ToInt("s_hostid"),
                s_clientUid = dr.ToDbString("s_clientUid"),
                s_reviewed = dr.ToBool("s_reviewed"),
                s_reviewedby = dr.ToInt("s_reviewedby"),
                Status = eStatus.Existing
            };

            return localSample;
        }
        // ==========================================================================================================================================
        public static List<SampleDto> Initialize(DataTable dtSamples, eModelFlags flags)
        {
            SampleModel m = new SampleModel();

            /// Get the distinct list of sample id's
            var q = from p in dtSamples.AsEnumerable()
                    where p.Field<int?>("s_id") != null
                    select new
                    {
                        sid = p.Field<int?>("s_id")
                    };
            // I. Make sure a sample with this id exists
            var sl = q.Distinct().AsEnumerable().ToList();

            if(sl.Count == 0)
            {
                return new List<SampleDto>();
            }

            // II. Process all samples, building the sample lists along the way
            foreach (var sample in sl)
            {
                /// Create a datatable with only 1 row with the unique sample id's contained in variable sample
                /// The ".Where"  reduces the datatable to only those rows corresponding to that id.
                /// To do this the original table  dtSamples is changed into an enumerable type, the
                /// the linq like  syntax  returns everything  that satisfies the condition of 
                /// "Where"  and  CopyToDataTable  takes the "Where"  object and returns a new 
                /// datatable  with only those rows.
                DataTable dtSample = (from s in dtSamples.AsEnumerable()
                                      where s.Field<int?>("s_id") == sample.sid
                                      select s)
                                      .Distinct(new DataRowComparer("s_id"))
                                      .CopyToDataTable();
                
                // III. Initialize the sample
                SampleDto l = m.Init(dtSample.Rows[0]);

                /// Go through the selected query result and build up a list of the sampl'es doctors field
                var d = from p in dtSamples.AsEnumerable()
                        where p.Field<int?>("x_docid") != null && p.Field<int?>("x_sid") == sample.sid
                        select new
                        {
                            pyid = p.Field<int?>("x_docid")
                        };
                // and then distill this list down to only have unique entries by using the LINQ distinct() method. Then
                // the linq object is changed back into a list.

                var dl = d.Distinct().AsEnumerable().ToList();
                /// Go through this new list, creating a new physician object for each physician doctor id and adding it to
                /// the copy to list of the sample object l 
                foreach (var p in dl)
                {
                    l.copyTo.Add(PhysicianModel.FromId(p.pyid, false));
                }

                // IV. Soutlist logic
                if (flags.HasFlag(eModelFlags.SoList))
                {
                    var soData = dtSamples.AsEnumerable().Where(s => s.Field<int?>("so_idx") != null && s.Field<int?>("s_id") == sample.sid).Distinct(new DataRowComparer("so_idx"));
                    if (soData.Any())
                        l.soutList.AddRange(SoutListModel.FromDt(soData.CopyToDataTable()));
                }

                // V. Logic for processing results
                if (flags.HasFlag(eModelFlags.Results))
                {
                    var resData = from s in dtSamples.AsEnumerable()
                                  where s.Field<int?>("r_id") != null && s.Field<int?>("s_id") == sample.sid
                                  select s;

                    DataTable dtResults = new DataTable();

                    var verRes = resData.Distinct(new DataRowComparer("r_id"));
                    if (verRes.Any())
                    {
                        dtResults = verRes.CopyToDataTable();
                        l.resultList.AddRange(DResultsModel.Initialize(dtResults));
                    }
                }

                // VI. Logic for processing meds
                if (flags.HasFlag(eModelFlags.Medications))
                {
                    // Medications and panels are derived from the sample object itself, so they
                    // see whatever has already been attached above.
                    l.medications = SampleMedicationsModel.FromSample(l);
                }

                // VII. Logic for processing Orders
                if (flags.HasFlag(eModelFlags.Orders))
                {
                    DataTable dtOrders = new DataTable();

                    var orderData = from s in dtSamples.AsEnumerable()
                                    where s.Field<int?>("o_id") != null && s.Field<int?>("s_id") == sample.sid
                                    select s;

                    // One row per order, result and out-list entry, so every order keeps its own
                    // results and out-list when two orders share a result.
                    var verOrders = orderData.Distinct(new DataRowComparer(new[] { "o_id", "r_id", "oo_idx" }));
                    if (verOrders.Any())
                    {
                        dtOrders = verOrders.CopyToDataTable();
                        l.orders.AddRange(OrderModel.Initialize(dtOrders, flags));
                    }
                }

                // VIII. Logic for processing panels
                if (flags.HasFlag(eModelFlags.Panels))
                {
                    l.panels.AddRange(SamplePanelsModel.FromSample(l));
                }

                // IX. Logic for processing cups
                if (flags.HasFlag(eModelFlags.Cups))
                {
                    l.cuplist.AddRange(CupModel.Initialize(l));
                }
            }

            // X. return samples
            return m.lDto;
        }

        /// <summary>
        /// Loads one sample by id through the patient, visit, order, container and result joins.
        /// Returns an empty SampleDto when nothing matches or on error, never null. The error is
        /// recorded in the static Status. sid_ must have a value or .Value throws, which is caught.
        /// </summary>
        public static SampleDto Read(int? sid_, eModelFlags flags)
        {

            try
            {
                SampleModel.Status = new DataBaseStatus();

                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    SampleDto l = new SampleDto();

                    string sQuery =
                        $@"Select *
                            From patient pt
                            Left Join visit vs on vs.v_ptmrn = pt.pt_mrn
                            Left Join visitins vi on vi.vins_vid = vs.v_id
                            Left Join samples s on s.s_visit = vs.v_id
                            Left Join soutlist so on so.so_sid = s.s_id
                            Left Join orders o On o.o_sid = s.s_id
                            LEFT JOIN ooutlist oo ON oo.oo_oid = o.o_id
                            Left Join container c on c.cont_sid = s.s_id
                            Left Join xtsrs xts on xts.x_ts = o.o_testid
                            Left Join results rsl on rsl.r_rsid = xts.x_rs AND rsl.r_sid = s.s_id
                            LEFT JOIN xsamptodoc xs ON xs.x_sid = s.s_id 
                            Where s.s_id = { sid_.Value }
                            Order By vs.v_id,s.s_accno,o.o_testid,rsl.r_rsid";

                    DataTable dt = dbSQL.DtQuery(sQuery);

                    var response = Initialize(dt,flags);

                    if (response.Count > 0)
                    {
                        l = response[0];
                    }
                    return l;


                }
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleModel-Read", Exc.Message);
                SampleModel.Status.Status = eDbStatus.Error;
                SampleModel.Status.Message = "SampleModel-Read, " + Exc.Message;
                return new SampleDto();
            }
        }

        /// <summary>
        /// Returns false when the record is already locked by someone else. The sample is returned
        /// either way. Read never returns null, so the null check does not catch a missing sample.
        /// </summary>
        public static bool LockAndRead(int? Id_, LockType lockType, UserDto user, eModelFlags flags_, out LockingDto locking, out SampleDto sample)
        {
            locking = new LockingDto();
            sample = SampleModel.Read(Id_, flags_); 

            if (sample == null)
            {
                return false;
            }

            locking = LockingModel.Lock(sample.s_id, lockType, user);

            if (locking.Lockstatus == LockStatus.IsLocked)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the most recent other sample for the patient that has verified results, with
        /// those results. An empty SampleDto means there are none.
        /// </summary>
        public static SampleDto PreviousResults(string mrn_, string excludeSample_)
        {
            try
            {
                SampleModel.Status = new DataBaseStatus();

                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string sQuery = 
                        $@"Select s.*,r.*
                        From visit v
                        Left Join samples s ON s.s_visit = v.v_id
                        Left Join results r ON r.r_sid = s.s_id
                        WHERE v.v_ptmrn = {dbSQL.SetAndAdd("@Mrn", mrn_, dbSQL)}
                        AND r.r_status = 'V'
                        AND s.s_accno != {dbSQL.SetAndAdd("@ExcludeAccno", excludeSample_, dbSQL)}
                        Order By s.s_dtordered DESC";

                    DataTable dt = dbSQL.DtQuery(sQuery);

                    if(dt.Rows.Count == 0)
                    {
                        return new SampleDto();
                    }

                    SampleModel m = new SampleModel();

                    // After deduplicating on s_id, ordered by date descending, row 0 is the newest
                    // sample.
                    DataTable ds = dt.AsEnumerable().Distinct(new DataRowComparer("s_id")).CopyToDataTable();

               
                    SampleDto s = m.Init(ds.Rows[0]);


                    // Results are built from every result row of that sample.
                    s.resultList.AddRange(DResultsModel.InitializeNoTest(dt.AsEnumerable().Where(r => r.Field<int?>("s_id") == s.s_id).CopyToDataTable()));
                
                    return s;  
                }
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleModel-PreviousResults", Exc.Message);
                SampleModel.Status.Status = eDbStatus.Error;
                SampleModel.Status.Message = "SampleModel-PreviousResults, " + Exc.Message;
                return new SampleDto();
            }
        }

        public static SampleDto AddNewSample( VisitDto visitDto)
        {
            SampleDto s = new SampleDto();

            visitDto.Samples.Add(s);

            return s;
        }

        /// <summary>
        /// Concatenates each order's test code and status with no separator, e.g. "GLU[C]NA[O]".
        /// Returns an empty string on error.
        /// </summary>
        public static string ListTests(int? sid_)
        {
            try
            {
                SampleModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string sQuery = "";
                    string list = string.Empty;
                    DataTable dt = new DataTable();

                    sQuery = $@"Select ts_code, o_status
                        From orders
                        Left Join teststatic on ts_id = o_testid
                        Where o_sid ={sid_}";

                    dt = dbSQL.DtQuery(sQuery);

                    foreach(DataRow dr in dt.Rows)
                    {
                        list = $"{list}{dr.ToDbString("ts_code")}[{dr.ToDbString("o_status")}]";
                    }

                    return list;
                }
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleModel-ListTests", Exc.Message);
                SampleModel.Status.Status = eDbStatus.Error;
                SampleModel.Status.Message = "SampleModel-ReListTestsad, " + Exc.Message;
                return string.Empty;
            }
        }

        public static eAddTestErrors AddOrderToSample(SampleDto localSample, int testid, bool fNewCup, int? Facility_ = null)
        {
            List<CupDto> cup = new List<CupDto>();
            
            return AddOrderToSample(localSample,testid, null,out cup, Facility_, fNewCup);
        }

        public static eAddTestErrors AddOrderToSample(SampleDto localSample, int testid, int? Facility_ = null)
        {
            List<CupDto> cup = new List<CupDto>();

            return AddOrderToSample(localSample, testid, null, out cup,Facility_ , false);
        }

        /// <summary>
        /// Adds one test to an in-memory sample: the order, the result rows, the cups per
        /// workstation, the containers and the report queue entries. Nothing is saved here. Returns
        /// NoWorklist or DuplicateTest without changing the sample; otherwise the new cups are
        /// returned through cup.
        /// </summary>
        public static eAddTestErrors AddOrderToSample(SampleDto sampleDto_, int test_, InstrumentDto instDto, out List<CupDto> cup, int? facility_ =  null, bool fNewCup = false)
        {
            cup = new List<CupDto>();
            List<DResultDto> admItems = new List<DResultDto>();

            List<WorkstationDto> wsList = WorkstationModel.ReadByTest(test_);

            if(wsList.Count == 0)
            {
                return eAddTestErrors.NoWorklist;
            }
            // I. Get Test
            TestsDto test = TestModel.FromTid(test_, false);

            // II. Has a collection already been done on this sample and if the order has been collected
            bool fOrderCollected = true;

            // A test without a report only needs an order, no cups, containers or results
            if (test.ts_noreport)
            {
                OrderDto noReportOrder;
                OrderDto existingOrder = sampleDto_.orders.Find(o => o.o_testid == test_);

                if (existingOrder != null)
                {
                    if (existingOrder.o_status != "D")
                    {
                        return eAddTestErrors.DuplicateTest;
                    }
                    noReportOrder = existingOrder;
                    noReportOrder.Status = eStatus.Dirty;
                }
                else
                {
                    noReportOrder = new OrderDto();
                }

                noReportOrder.o_testid = test_;

                if (sampleDto_.s_collected)
                {
                    noReportOrder.o_status = "C";
                    noReportOrder.o_dtcollected = sampleDto_.s_dtcollected;
                    noReportOrder.o_collected = true;
                    noReportOrder.o_collectedby = sampleDto_.s_bycollected;
                }
                else
                {
                    noReportOrder.o_status = "V";
                }

                noReportOrder.o_dtordered = System.DateTime.Now;
                noReportOrder.o_orderedby = QSEnv.mUID;
                noReportOrder.o_sid = sampleDto_.s_id;
                noReportOrder.o_vid = sampleDto_.s_visit;

                if (existingOrder == null)
                {
                    sampleDto_.orders.Add(noReportOrder);
                }
                return eAddTestErrors.None;
            }
       
            // III. Get The container from this test and all the worklists corresponding to that container
            ContainerDto cont = ContainerModel.FromId(test.ts_primarycontainer);
            List<WorkstationDto> tsws = WorkstationModel.Worklist4TestFacility(test, facility_);

            if (instDto != null)
            {
                // When an instrument is given, only its workstations are used. If none remain the
                // test cannot be added.
                tsws = tsws.FindAll(ws => ws.InstrumentId == instDto.inst_id);
            }

            if(tsws.Count == 0)
            {
                return eAddTestErrors.NoWorklist;
            }

            // IV. Create an order corresponding to this test
            OrderModel order = new OrderModel();
            order.Dto = new OrderDto();
            order.Dto.o_testid = test_;

            // V. Check to see if an order already exist
            OrderDto currentOrder = sampleDto_.orders.Find(o => o.o_testid == test_ && o.o_status != "D");
            
            if(currentOrder != null)
            {
                return eAddTestErrors.DuplicateTest;
            }

            foreach (WorkstationDto thisWs in tsws)
            {
                // With no facility given, it comes from the sample's ordering location. That
                // location is looked up only once, because facility_ is set after the first pass.
                if (facility_ == null)
                {
                    LocationDto loc = LocationModel.FromId(sampleDto_.s_orderlocation, false);
                    FacilityDto tFacility = FacilityModel.FromId(loc.loc_facility);
                    facility_ = tFacility?.fid;
                }

                // if dev location is not same as orderLocation - cannot collect
                if (facility_ != thisWs.Instrument.dev_facility)
                {
                    fOrderCollected = false;
                }
            }

            order.Dto.o_status = "O"; 
            order.Dto.o_collected = false;

            if(sampleDto_.s_collected)
            {
                if (fOrderCollected == false)
                {
                    order.Dto.o_collected = false;
                    order.Dto.o_status = "O";
                } else
                {
                    order.Dto.o_status = "C";
                    order.Dto.o_dtcollected = sampleDto_.s_dtcollected;
                    order.Dto.o_collected = true;
                    order.Dto.o_collectedby = sampleDto_.s_bycollected;
                }
            }

            order.Dto.o_dtordered = System.DateTime.Now;
            order.Dto.o_orderedby = QSEnv.mUID;
            order.Dto.o_sid = sampleDto_.s_id;
            order.Dto.o_vid = sampleDto_.s_visit;

            sampleDto_.orders.Add(order.Dto);

            // V.  Add each  result adm item for this test to the samples list - if the result adm item has not been dropped
            // after the test is realized in the final version the user will have the chance to choose. 
            List<ResultsDto> lr = TestModel.readAllResultsForTest(test_);
            foreach (ResultsDto res in lr)
            {
                // 1. Has the result already been drawn -- and  get.
                List<DResultDto> dr = sampleDto_.resultList.FindAll(rl => rl.r_rsid == res.rs_id);

                DResultDto r = null;
                // 2. If not create a result corresponding to this 
                if (dr.Count == 0)
                {
                    r = new DResultDto()
                    {
                        r_rsid = res.rs_id,
                        r_ctests = 1,
                        r_units = res.rs_units
                    };

                    if (fOrderCollected == false)
                    {
                        r.r_status = "O";
                    }
                    else if (order.Dto.o_collected == true)
                    {
                        r.r_status = "C";
                    }
                    else
                    {
                        r.r_status = "O";
                    }
                    r.r_sid = sampleDto_.s_id;
                    r.r_type = (ResultTypes)res.rs_type.Value;
                    r.r_resultrequired = res.rs_resultrequired;

                    sampleDto_.resultList.Add(r);
                    admItems.Add(r);
                }
                // 2. Else, if it exist increment the test counter for that result
                else
                {

                    r = dr[0];

                    switch (r.Status)
                    {
                        case eStatus.Existing:
                            // A previously deleted stored result is cleared and restarted at a
                            // count of 1, rather than incremented.
                            if (r.r_status == "D")
                            {
                                r.r_dtresultin = DateTime.MinValue;
                                r.r_dtverified = DateTime.MinValue;
                                r.r_verifiedby = null;
                                r.r_ctests = 1;
                                r.r_raw = string.Empty;
                                r.r_refflag = string.Empty;
                                r.r_units = res.rs_units;
                                r.r_resultrequired = res.rs_resultrequired;

                                if (fOrderCollected == false)
                                {
                                    r.r_status = "O";
                                }
                                else if (order.Dto.o_collected == true)
                                {
                                    r.r_status = "C";
                                }
                                else
                                {
                                    r.r_status = "O";
                                }

                                r.Status = eStatus.Dirty;
                                admItems.Add(r);
                            }
                            else
                            {
                                r.r_ctests = r.r_ctests + 1;
                                r.Status = eStatus.Dirty;
                                admItems.Add(r);
                            }
                            break;
                        case eStatus.Delete:
                            r.r_dtresultin = DateTime.MinValue;
                            r.r_dtverified = DateTime.MinValue;
                            r.r_verifiedby = null;
                            r.r_ctests = 1;
                            r.r_raw = string.Empty;
                            r.r_refflag = string.Empty;
                            r.r_units = res.rs_units;

                            if (fOrderCollected == false)
                            {
                                r.r_status = "O";
                            }
                            else if (order.Dto.o_collected == true)
                            {
                                r.r_status = "C";
                            }
                            else
                            {
                                r.r_status = "O";
                            }

                            r.Status = eStatus.Dirty;
                            admItems.Add(r);
                            break;
                        case eStatus.New:
                        case eStatus.Dirty:
                            r.r_ctests = r.r_ctests + 1;
                            admItems.Add(r);
                            break;
                    }

                    // If there are duplicates in the result list of existing samples these should be deleted to preserver
                    // referential integrity once the sample has been collected or placed in the database
                    if (dr.Count > 1)
                    {
                        for(int i=1; i < dr.Count; i++)
                        {
                            dr[i].Status = eStatus.Delete;
                        }
                    }

                }
            }

            // VI. Add a number to each cup for each test  and a results number for each result this cup for this test
            foreach (WorkstationDto thisWorkstation in tsws)

            {
                // 1.  See if this workstation has a container on the worklist for this sample that has the same container, and if there then
                //       a. Increment the cup test count
                //       b.increment a result for all the results for this cup for the test

                // 2. If a worklist+container combo does not exist for this result or if available volume is exceded, then create including
                //       a. cup, container, outlist

                // 3. Check to see if this workstation has been cupped already if not
                // 3. Make a cup for every output station based on the container for this test
                // 4. Calculate if we need more than ocycle of container - if we do create a new cup


                // I. Add a cup for this test if does not already exist 
                List<CupDto> cupsForThisTest = sampleDto_.cuplist.FindAll(
                                        c => c.cup_wid == thisWorkstation.Id && c.cup_container == test.ts_primarycontainer);
                CupDto currentCup = null;
                if (cupsForThisTest.Count == 0)
                {
                    currentCup = CreateCup(test, thisWorkstation, sampleDto_, facility_);

                    // 4. Create a sample container if one does not already exist - will never exist since this is a newly created cup
                    SampleContainerDto localSampleCont = createNewContainer(sampleDto_, test, thisWorkstation, fReceivedInLab: fOrderCollected);
                    order.Dto.containerGUID = localSampleCont.guid;

                    sampleDto_.cuplist.Add(currentCup);
                    cup.Add(currentCup);
                }
                else
                {
                    // A live cup on this instrument is preferred; a deleted one is used only when
                    // no live one exists. A new cup replaces a deleted one only when fNewCup is
                    // set; otherwise the deleted cup is revived below.
                    currentCup = cupsForThisTest.Find(c => c.cup_instrument == thisWorkstation.Instrument.inst_id && c.cup_container == test.ts_primarycontainer && c.Status != eStatus.Delete);

                    // if this cup corresponds to a matching instrument, but all the existing cups have been deleted
                    if (currentCup == null)
                    {
                        currentCup = cupsForThisTest.Find(c => c.cup_instrument == thisWorkstation.Instrument.inst_id && c.cup_container == test.ts_primarycontainer);
                    }

                    // currentCup is null if no cup matches this instrument, even when cups for the
                    // workstation exist, and this line would then throw.
                    if (currentCup.Status == eStatus.Delete && fNewCup)
                    {
                        currentCup = CreateCup(test, thisWorkstation, sampleDto_, facility_);

                        // 4. Create a sample container if one does not already exist - will never exist since this is a newly created cup
                        SampleContainerDto localSampleCont = createNewContainer(sampleDto_, test, thisWorkstation, fReceivedInLab: fOrderCollected);
                        order.Dto.containerGUID = localSampleCont.guid;

                        sampleDto_.cuplist.Add(currentCup);
                        cup.Add(currentCup);
                    }
                    else
                    {
                        // III. Add a container to the sample if it does not exist.
                        SampleContainerDto localSampleCont = sampleDto_.containerList.Find(
                                sc => sc.cont_contid == test.ts_primarycontainer);
                        if (localSampleCont == null)
                        {
                            localSampleCont = createNewContainer(sampleDto_, test, thisWorkstation, fReceivedInLab: fOrderCollected);
                            order.Dto.containerGUID = localSampleCont.guid;
                        }
                        else
                        {
                            // Shares a container while the test volume still fits. Example: 100
                            // capacity with 80 used and a 30 volume gives 110, so a new container
                            // is opened.
                            decimal? vol = localSampleCont.cont_usedvol + test.ts_volume;
                            // create the net container
                            if (vol > localSampleCont.cont_vol)
                            {
                                localSampleCont = createNewContainer(sampleDto_, test, thisWorkstation, fReceivedInLab: fOrderCollected);
                                order.Dto.containerGUID = localSampleCont.guid;
                            }
                            else
                            {
                                localSampleCont.cont_usedvol = localSampleCont.cont_usedvol + test.ts_volume;
                                order.Dto.containerGUID = localSampleCont.guid;
                            }
                        }

                        if (currentCup.Status == eStatus.Delete)
                        {
                            currentCup.Status = eStatus.Dirty;
                        }
                    }
                }

                // 4. Add a test object to the cup corresponding to this test - need to check for duplicate tests
                CtestsDto ct = new CtestsDto()
                {
                    ct_tsid = test.ts_id,
                    ct_wid = thisWorkstation.Id,
                    ct_oid = order.Dto.o_id
                };

                // ct_oid is still unset for a new order and must be linked when the order is
                // saved.
                ct.ct_status = (order.Dto.o_collected) ? "C" : "O";

                currentCup.ctlist.Add(ct);

                // 5. Populate the cupresult result for this test,  considering that a test may hav multiple result

                foreach (ResultsDto res in lr)
                {
                    // Calculated results are always put on the cup. Other types are put on only if the
                    // workstation has that result enabled.
                    if (res.rs_type == (int)ResultTypes.Calculated)
                    {
                        CresultsDto resCup = currentCup.crlist.Find(cr => cr.cr_rsid == res.rs_id);
                        if (resCup == null)
                        {
                            resCup = new CresultsDto()
                            {
                                cr_rsid = res.rs_id,
                                cr_wid = thisWorkstation.Id,
                                cr_ctest = test.ts_id,
                                cr_resultrequired = res.rs_resultrequired,
                                cr_rstatus = (order.Dto.o_collected == false) ? "O" : "C",
                                resultdata = admItems.Find(r => r.r_rsid == res.rs_id)
                            };

                            currentCup.crlist.Add(resCup);
                        }
                        else
                        {
                            resCup.cr_rsid = res.rs_id;
                            resCup.cr_rstatus = (order.Dto.o_collected == false) ? "O" : "C";
                            resCup.cr_wid = thisWorkstation.Id;
                            resCup.cr_ctest = test.ts_id;

                            resCup.resultdata = admItems.Find(r => r.r_rsid == res.rs_id);
                            
                            if (resCup.Status == eStatus.Delete)
                            {
                                resCup.Status = eStatus.Dirty;
                            }
                        }
                    }
                    else
                    {
                        // Need to make sure this result is enabled on this workstation
                        WorkstationResultsDto wsr = thisWorkstation.resultList.Find(w => w.ResultId == res.rs_id);

                        if (wsr != null)
                        {
                            CresultsDto resCup = currentCup.crlist.Find(cr => cr.cr_rsid == res.rs_id);
                            if (resCup == null)
                            {
                                resCup = new CresultsDto()
                                {
                                    cr_rsid = res.rs_id,
                                    cr_wid = thisWorkstation.Id,
                                    cr_ctest = test.ts_id,
                                    cr_resultrequired = res.rs_resultrequired,
                                    cr_rstatus = (order.Dto.o_collected == false) ? "O" : "C",
                                    resultdata = admItems.Find(r => r.r_rsid == res.rs_id)
                                };

                                currentCup.crlist.Add(resCup);
                            }
                            else
                            {
                                resCup.cr_rsid = res.rs_id;
                                resCup.cr_rsid = res.rs_id;
                                resCup.cr_rstatus = (order.Dto.o_collected == false) ? "O" : "C";
                                resCup.cr_wid = thisWorkstation.Id;
                                resCup.cr_ctest = test.ts_id;
                                resCup.resultdata = admItems.Find(r => r.r_rsid == res.rs_id);

                                if (resCup.Status == eStatus.Delete)
                                {
                                    resCup.Status = eStatus.Dirty;
                                }
                            }

                            
                        }
                    }
                }
            }

            // VII. Read all the devices with an output type of  eSoutType 
            List<DeviceDto> outputDevs = DeviceModel.ReadAllOutputDevices();
            // One unreported final queue entry per output device, however many tests are added.
            foreach (DeviceDto thisDevice in outputDevs)
            {
                if (sampleDto_.soutList.Exists(s => s.so_devid == thisDevice.dev_id && s.so_dt == DateTime.MinValue))
                    continue;
                SoutListDto sout = new SoutListDto()
                {
                    so_devid = thisDevice.dev_id,
                    so_dt = DateTime.MinValue,
                    so_outtype = OutType.Final,
                    so_rpttype = OutRptType.sample
                };
                sampleDto_.soutList.Add(sout);
            }
            return eAddTestErrors.None;
        }
        /// <summary>
        /// New containers start with this test's volume as used. A container type that cannot be
        /// found gets a capacity of 100. Receipt is copied from the sample only when received in
        /// the lab.
        /// </summary>
        private static SampleContainerDto createNewContainer(SampleDto localSample, TestsDto thisTest, WorkstationDto ws, bool fReceivedInLab = true)
        {
            SampleContainerDto localSampleCont = new SampleContainerDto()
            {
                cont_sid = localSample.s_id,
                cont_contid = thisTest.ts_primarycontainer,
                cont_usedvol = thisTest.ts_volume,
            };

            ContainerDto cont = ContainerModel.FromId(thisTest.ts_primarycontainer);
            localSampleCont.cont_vol = (cont == null) ? 100 : cont.Volume;

            if (fReceivedInLab)
            {
                localSampleCont.cont_dtreceived = localSample.s_dtreceived;
                localSampleCont.cont_receivedby = localSample.s_byreceived;
            }
            else
            {
                localSampleCont.cont_dtreceived = DateTime.MinValue;
                localSampleCont.cont_receivedby = null;
            }

            localSampleCont.cont_collected = localSample.s_collected ? true : false;
            localSampleCont.cont_dtcollected = localSample.s_dtcollected;
            localSampleCont.cont_bycollected = localSample.s_bycollected;
            localSampleCont.cont_dtordered = localSample.s_dtordered;
            localSampleCont.cont_orderedby = localSample.s_byordered;
            localSampleCont.guid = Guid.NewGuid().ToString();

            localSample.containerList.Add(localSampleCont);

            return localSampleCont;
        }

        private static CupDto CreateCup(TestsDto test_, WorkstationDto workStation_, SampleDto sample_, int ? facility_)
        {
            CupDto retCup = new CupDto();

            retCup.cup_container = test_.ts_primarycontainer;
            retCup.cup_wid = workStation_.Id;
            retCup.cup_sid = sample_.s_id;
            
            if(facility_ != workStation_.Instrument.dev_facility)
            {
                retCup.cup_collected = false;
                retCup.cup_status = "O";
            }
            else if (sample_.s_collected)
            {
                retCup.cup_dtcollected = sample_.s_dtcollected;
                retCup.cup_collected = true;
                retCup.cup_status = "C";
            }
            else
            {
                retCup.cup_status = "O";
            }

            ContainerDto cont = ContainerModel.FromId(test_.ts_primarycontainer);
            retCup.cup_stype = (cont == null) ? 0 : cont.SampleType;
            retCup.cup_instrument = workStation_.InstrumentId;
            retCup.cup_referenceby = (int)workStation_.ReferenceBy;
            return retCup;
        }

        /// <summary>
        /// Unlike createNewContainer, this neither adds the container to the sample nor checks for
        /// a null container, and cont_usedvol holds capacity minus the test volume.
        /// </summary>
        public static SampleContainerDto CreateContainer(TestsDto testDto, SampleDto sampleDto_, WorkstationDto ws, int? facility_)
        {
            ContainerDto cont = ContainerModel.FromId(testDto.ts_primarycontainer);
            
            // I. [Cont] Create the result container for this result
            SampleContainerDto localSampleCont = new SampleContainerDto()
            {
                cont_contid = cont.Id,
                cont_dtcollected = sampleDto_.s_dtcollected,
                cont_collected = sampleDto_.s_collected,
                cont_bycollected = sampleDto_.s_bycollected,
                cont_vol = cont.Volume,
                cont_usedvol = cont.Volume - testDto.ts_volume,
            };

            // II. [Cont] Assign guids to each container - this will be the link to the order into the order into the database and the containter into the database
            localSampleCont.guid = Guid.NewGuid().ToString();

            // I. [Cont] Read the facility for this instrument to determine if we have to receive the samples
            if (ws.Instrument.dev_facility == facility_)
            {
                localSampleCont.cont_dtordered = sampleDto_.s_dtordered;
                localSampleCont.cont_orderedby = sampleDto_.s_byordered;
                localSampleCont.cont_dtreceived = sampleDto_.s_dtreceived;
                localSampleCont.cont_receivedby = sampleDto_.s_byreceived;
            }

            return localSampleCont;
        }

        /// <summary>
        /// New orders are removed outright; stored orders and their children are marked deleted so
        /// the save can remove them. It returns true even when the test is not present.
        /// </summary>
        public static bool RemoveOrderFromSample(SampleDto Dto_, int test_)
        {
            // I. Find the sample to be deleted
            OrderDto order = Dto_.orders.Find(o => o.o_testid == test_);

            if(order == null)
            {
                return true;
            }

            // II. If it has never been IN the database prior it can be removed from all the lists.  Otherwise marked as deleted
            bool fDelete = (order.Status == eStatus.New) ? true : false;

            if (!fDelete)
            {
                foreach (OOutListDto o in order.OutList)
                {
                    o.Status = eStatus.Delete;
                }
            }

            // III. Remove Results results
            foreach (DResultDto res in order.Results)
            {
                res.r_status = "D";
                res.Status = eStatus.Dirty;
                // decrement the ctest counter for the test
                DResultDto sampleResult = Dto_.resultList.Find(r => r.r_id == res.r_id);

                if(sampleResult != null)
                {
                    // Shared results are decremented and marked "D" only when the last test using
                    // them is removed.
                    sampleResult.r_ctests = sampleResult.r_ctests - 1;

                    if (sampleResult.r_ctests == 0)
                    {
                        sampleResult.r_status = "D";
                    }
                    if (!fDelete)
                    {
                        sampleResult.Status = eStatus.Dirty;
                    }
                }
            }

            // IV. Remove cup results and any cups that have no matching tests.
            for (int i=0; i < Dto_.cuplist.Count; i++)
            {
                CupDto cc = Dto_.cuplist[i];
                CtestsDto t = cc.ctlist.Find(test => test.ct_tsid == test_);
                if (t != null)
                {
                    // Remove test
                    if (fDelete)
                    {
                        Dto_.cuplist[i].ctlist.Remove(t);
                    }
                    else
                    {
                        t.Status = eStatus.Dirty;
                        t.ct_status = "D";
                    }

                    // Remove cup results associated with the test
                    for (int j = 0; j < order.Results.Count; j++)
                    {
                        CresultsDto cr = Dto_.cuplist[i].crlist.Find(c => c.cr_rid == order.Results[j].r_id);

                        if (cr != null)
                        {
                            if (fDelete)
                            { 
                                Dto_.cuplist[i].crlist.Remove(cr);
                            }
                            else
                            {
                                cr.Status = eStatus.Delete;
                            }
                        }
                    }

                    // Remove cup if there are no tests associted with this cup
                    if (cc.ctlist.Count == 0)
                    {
                        if (fDelete)
                        {
                            // i-- offsets the RemoveAt so the loop does not skip the next cup.
                            Dto_.cuplist.Remove(Dto_.cuplist[i]);
                            i--;
                        }
                        else
                        {
                            Dto_.cuplist[i].Status = eStatus.Delete;
                        }
                    }
                }
            }

            // V. Remove the order itself - let the refederentiality sort out the results/cups/container
            if (fDelete)
            {
                Dto_.orders.Remove(order);
            }
            else
            {
                order.Status = eStatus.Dirty;
                order.o_status = "D";
            }

            return true;
        }

        /// <summary>
        /// Returns true on a database error, so callers treat the number as taken when the check
        /// fails.
        /// </summary>
        public static bool AccnoExists(string accno_)
        {
            try
            {
                SampleModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {

                    string sQuery = $@"Select s_id From samples 
                    Where s_accno={dbSQL.SetAndAdd("@Accno", accno_, dbSQL)}";

                    int s_id = dbSQL.GetScalarInt(sQuery);

                    return s_id == -1 ? false : true;
                }
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleModel-AccnoExists", Exc.Message);
                SampleModel.Status.Status = eDbStatus.Error;
                SampleModel.Status.Message = "SampleModel-AccnoExists, " + Exc.Message;
                return true;
            }
        }

        /// <summary>
        /// Returns the matching s_id, or -1 when none is found or on error.
        /// </summary>
        public static int PlacerExists(string placer)
        {
            try
            {
                SampleModel.Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {

                    string sQuery = $@"Select s_id From samples 
                    Where s_placersample={dbSQL.SetAndAdd("@Placer", placer, dbSQL)}";

                    return dbSQL.GetScalarInt(sQuery);
                }
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleModel-PlacerExists", Exc.Message);
                SampleModel.Status.Status = eDbStatus.Error;
                SampleModel.Status.Message = "SampleModel-PlacerExists, " + Exc.Message;
                return -1;
            }
        }

        /// <summary>
        /// Saves the sample tree. Statuses and flags are propagated first, then the sample and
        /// containers are written, then optionally the results, then the cups with their tests and
        /// results, in that order.
        /// </summary>
        public static void UpdateSample(SampleDto sample_, bool fWriteResults = false)
        {
            // method variables
            int? NewResult = 0;

            // Captured before propagation, so the review stamp below fires only when this save
            // moves the sample into "V".
            string s_status = sample_.s_status;

            // I. first we need to make sure the statuses on the sample, cup, tests, and results are
            // all consistent 
            SampleModel.propagateStatus(sample_);

            SampleModel.propagateResultFlags(sample_);

            SysParamDto sp = SysParamsModel.GetParam(SysParamsModel.SysReportReview);
            if (sp != null)
            {
                // When the report-review parameter is off, reaching "V" counts as reviewed by the
                // current user.
                if(sp.sys_bool == false)
                {
                    if(s_status != "V" && sample_.s_status == "V")
                    {
                        sample_.s_dtreviewed = DateTime.Now;
                        sample_.s_reviewedby = QSEnv.mUID;
                        sample_.s_reviewed = true;
                    }
                }
            }

            // Update the sample record. Nothing more is written when it fails.
            if (SampleModel.InsertOrUpdate(sample_) == -1)
            {
                return;
            }

            // Containers are saved here and again in UpdateChildren when the sample insert or
            // update succeeds.
            SampleContainerModel.InsertOrUpdateAll(sample_);

            // At this point we need for the results + cup structure to be complete since the userxapp level will need to print
            // a barcode before posting to the database
            if (fWriteResults)
            {

                foreach (DResultDto rdto in sample_.resultList)
                {
                    // For a new result, r_id is recorded before the insert and the cup result that
                    // points at it is retargeted to the id assigned on insert. This only works if
                    // the insert rewrites rdto.r_id, and it is skipped when the pre-insert id is
                    // 0.
                    NewResult = 0;
                    if (rdto.Status == eStatus.New)
                    {
                        NewResult = rdto.r_id;
                    }
                    DResultsModel.InsertOrUpdate(rdto);

                    if (NewResult != 0)
                    {
                        foreach (CupDto cc in sample_.cuplist)
                        {

                            CresultsDto crList = cc.crlist.Find(c => c.cr_rid == NewResult);
                            if (crList != null)
                            {
                                crList.cr_rid = rdto.r_id;
                            }
                        }
                    }
                }
            }

            foreach (CupDto c in sample_.cuplist)
            {
                CupModel.InsertOrUpdate(c, sample_);

                foreach (CtestsDto ct in c.ctlist)
                {
                    CupModel.InsertOrUpdateCtests(ct);
                }
                foreach (CresultsDto cr in c.crlist)
                {
                    CupModel.InsertOrUpdateCresults(cr);
                }

            }

            return ;
        }

        /// <summary>
        /// Writes the sample according to its Status. Returns s_id, or -1 on an exception, with the
        /// error recorded in the static Status. s_id.Value throws for a New sample that is never
        /// assigned an id, and that exception is caught and returns -1.
        /// </summary>
        public static int InsertOrUpdate(SampleDto sample_)
        {
            try
            {
                SampleModel.Status = new DataBaseStatus();

                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (sample_.Status)
                    {
                        case eStatus.New:
                            // The literal "<AUTO>" accession number is replaced with the next
                            // generated number before insert.
                            if (sample_.s_accno.ToUpper() == "<AUTO>")
                            {
                                sample_.s_accno = AutoNumberModel.GetNextAccno();
                            }
                            sample_.s_id = dbSQL.Insert(setSampleQuery(sample_, dbSQL, "Insert Into samples ", fNew: true));

                            // Children are written only after the sample id is known, since they
                            // are keyed to s_id.
                            if (sample_.s_id > 0)
                            {
                                sample_.Status = eStatus.Existing;

                                UpdateChildren(sample_, dbSQL);
                            }
                            break;
                        case eStatus.Dirty:
                            if (dbSQL.Update(setSampleQuery(sample_, dbSQL, "Update samples ", fNew: false)) == true)
                            {
                                sample_.Status = eStatus.Existing;
                                UpdateChildren(sample_, dbSQL);
                            }
                            break;
                        case eStatus.Delete:
                            // Delete removes only the sample row. Its children are not touched
                            // here.
                            dbSQL.Delete(string.Format("Delete From samples Where s_id = {0}", sample_.s_id));
                            break;
                        case eStatus.Existing:
                            break;
                    }
                }
                return sample_.s_id.Value;
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleModel-InsertOrUpdate", Exc.Message);
                SampleModel.Status.Status = eDbStatus.Error;
                SampleModel.Status.Message = "SampleModel-InsertOrUpdate, " + Exc.Message;
                return -1;
            }
        }

        /// <summary>
        /// Child save order: medications, report queue, containers, orders, results, cups. Orders
        /// follow containers because orders reference a container guid.
        /// </summary>
        private static void UpdateChildren(SampleDto sample_, MySqlClientProxy dbSQL)
        {
            SampleMedicationsModel.InsertOrUpdate(sample_);
            SoutListModel.InserOrUpdateAll(sample_);
            SampleContainerModel.InsertOrUpdateAll(sample_);

            OrderModel.InsertOrUpdateAll(sample_);

            DResultsModel.InsertOrUpdate(sample_);
            CupModel.InsertOrUpdate(sample_);
        }

        /// <summary>
        /// Builds the shared SET clause for both insert and update. A WHERE on s_id is added only
        /// for updates, so parameters stay named and bound through SetAndAdd.
        /// </summary>
        private static string setSampleQuery(SampleDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            // I. Set values
            sQuery += " Set s_accno = " + dbSQL.SetAndAdd("@Accno", Dto.s_accno, dbSQL);
            sQuery += " ,s_dtcreate = " + dbSQL.SetAndAdd("@DTcreated", Dto.s_dtcreate, dbSQL);
            sQuery += " ,s_bycreated = " + dbSQL.SetAndAdd("@BYcreated", Dto.s_bycreated, dbSQL);
            sQuery += " ,s_dtordered = " + dbSQL.SetAndAdd("@Dordered", Dto.s_dtordered, dbSQL);
            sQuery += " ,s_byordered = " + dbSQL.SetAndAdd("@BYordered", Dto.s_byordered, dbSQL);
            sQuery += " ,s_collected = " + dbSQL.SetAndAdd("@Collected", Dto.s_collected, dbSQL);
            sQuery += " ,s_dtcollected = " + dbSQL.SetAndAdd("@Dcollected", Dto.s_dtcollected, dbSQL);
            sQuery += " ,s_bycollected = " + dbSQL.SetAndAdd("@BYcollected", Dto.s_bycollected, dbSQL);
            sQuery += " ,s_dtreceived = " + dbSQL.SetAndAdd("@Dreceived", Dto.s_dtreceived, dbSQL);
            sQuery += " ,s_byreceived = " + dbSQL.SetAndAdd("@BYreceived", Dto.s_byreceived, dbSQL);
            sQuery += " ,s_fasting = " + dbSQL.SetAndAdd("@Fasting", Dto.s_fasting, dbSQL);
            sQuery += " ,s_fastinghrs = " + dbSQL.SetAndAdd("@Fastinghrs", Dto.s_fastinghrs, dbSQL);
            sQuery += " ,s_orderphysician = " + dbSQL.SetAndAdd("@Orderphysician", Dto.s_orderphysician, dbSQL);
            sQuery += " ,s_orderlocation = " + dbSQL.SetAndAdd("@Orderlocation", Dto.s_orderlocation, dbSQL);
            sQuery += " ,s_visit = " + dbSQL.SetAndAdd("@Visit", Dto.s_visit, dbSQL);
            sQuery += " ,s_volunit = " + dbSQL.SetAndAdd("@Volunit", Dto.s_volunit, dbSQL);
            sQuery += " ,s_vol = " + dbSQL.SetAndAdd("@Vol", Dto.s_vol, dbSQL);
            sQuery += " ,s_comments = " + dbSQL.SetAndAdd("@Comments", Dto.s_comments, dbSQL);
            sQuery += " ,s_billed = " + dbSQL.SetAndAdd("@Billed", Dto.s_billed, dbSQL);
            sQuery += " ,s_dtbilled = " + dbSQL.SetAndAdd("@DTbilled", Dto.s_dtbilled, dbSQL);
            sQuery += " ,s_placersample = " + dbSQL.SetAndAdd("@PlacerSample", Dto.s_placersample, dbSQL);
            sQuery += " ,s_fillersample = " + dbSQL.SetAndAdd("@FillerSample", Dto.s_fillersample, dbSQL);
            sQuery += " ,s_hostid = " + dbSQL.SetAndAdd("@Hostid", Dto.s_hostid, dbSQL);
            sQuery += " ,s_status = " + dbSQL.SetAndAdd("@Status", Dto.s_status, dbSQL);
            sQuery += " ,s_clientUid = " + dbSQL.SetAndAdd("@Uid", Dto.s_clientUid, dbSQL);
            sQuery += " ,s_reviewed = " + dbSQL.SetAndAdd("@Reviewed", Dto.s_reviewed, dbSQL);
            sQuery += " ,s_dtreviewed = " + dbSQL.SetAndAdd("@DTreviewed", Dto.s_dtreviewed, dbSQL);
            sQuery += " ,s_reviewedby = " + dbSQL.SetAndAdd("@ReviewedBy", Dto.s_reviewedby, dbSQL);

            // II. Set Parameters for these values
            if (fNew == false)
            {
                sQuery += " Where s_id = " + dbSQL.SetAndAdd("@Sid", Dto.s_id, dbSQL);
            }

            return sQuery;
        }

        // =============================================================================================================================================
        // By this point we've conducted our primary pass over the all the data structure.  Next we need to propagate the status upwards.  Within the sample process we need to do following
        // 1. First see if response, load test statuses.  Load each cup status from each test status
        // 2. Propagate up to sample

        private static void propagateStatus(SampleDto thisSample)
        {
            string compositeStatus = "O";
            string sampStatus = "O";

            foreach (CupDto thisCup in thisSample.cuplist)
            {
                // Cup composite status
                sampStatus = "O";
                    
                List<string> cupComposit = new List<string>();

                foreach (CtestsDto thisTest in thisCup.ctlist)
                {
                    // Test composite status
                    sampStatus = "O";
                    // Each test's status comes from its own results only.
                    List<string> testList = new List<string>();

                    // Result definitions are read from the database once per cup test, so this
                    // loop makes one query per test on every save.
                    List<ResultsDto> rsList = TestModel.readAllResultsForTest(Convert.ToInt32(thisTest.ct_tsid));
                    foreach (ResultsDto res in rsList)
                    {
                        List<CresultsDto> localRslist = thisCup.crlist.FindAll(cr => cr.cr_rsid == res.rs_id);
                        foreach (CresultsDto thisRs in localRslist)
                        {
                            testList.Add(thisRs.cr_rstatus);
                        }
                    }
                    sampStatus = SampleModel.compositStatus(testList);

                    cupComposit.Add(sampStatus);
                    // A cancelled test keeps its "D", and so does its order.
                    if (thisTest.ct_status == "D")
                    {
                        continue;
                    }
                    thisTest.ct_status = sampStatus;

                    if (thisTest.Status == eStatus.Existing)
                    {
                        thisTest.Status = eStatus.Dirty;
                    }

                    // Put the same status onto the master order
                    OrderDto localOrder = thisSample.orders.Find(ord => ord.o_testid == thisTest.ct_tsid);
                    if(localOrder != null)
                    {
                        // The order takes the composite of its cup test. If the test appears in
                        // several cups, the last cup visited wins.
                        string orderStatus = localOrder.o_status;
                        localOrder.o_status = sampStatus;

                        if(sampStatus == "V" && orderStatus != "V")
                        {
                            // Verification stamps the current user and time on the transition
                            // to "V" only, so a later save keeps the real verifier.
                            localOrder.o_verifyedby = QSEnv.mUID ;
                            localOrder.o_dtverified = DateTime.Now;
                        }

                        if (localOrder.Status == eStatus.Existing)
                        {
                            localOrder.Status = eStatus.Dirty;
                        }
                    }
                }

                compositeStatus = SampleModel.compositStatus(cupComposit);

                if(thisCup.cup_status != compositeStatus)
                {
                    // Check if any results change from 'O' to 'C' then update the cup and cresult tables to show
                    // that the cup has been collected at some point
                    if (thisCup.cup_status == "O")
                    {
                      // set the cup status to collected
                        thisCup.cup_collected = true;
                        if(thisCup.cup_dtcollected == DateTime.MinValue)
                        {
                            if (thisSample.s_dtcollected == DateTime.MinValue)
                            {
                                thisCup.cup_dtcollected = DateTime.Now;
                            }
                            else
                            {
                                thisCup.cup_dtcollected = thisSample.s_dtcollected;
                            }
                        }

                        // set any corresponding results to collected as well
                        foreach (CresultsDto thisRs in thisCup.crlist)
                        {
                            if (thisRs.cr_rstatus == "O")
                            {
                                thisRs.cr_rstatus = "C";
                                if (thisRs.Status != eStatus.New)
                                {
                                    thisRs.Status = eStatus.Dirty;
                                }

                                // resultdata is dereferenced without a null check, so every open
                                // cup result must carry its linked result here.
                                thisRs.resultdata.r_status = "C";
                                if (thisRs.resultdata.Status != eStatus.New)
                                {
                                    thisRs.resultdata.Status = eStatus.Dirty;
                                }
                            }
                        }
                    }

                    thisCup.cup_status = compositeStatus;
                }

                // A fully verified cup is marked Delete if it was already stored, and Existing if
                // it is new, so it is never inserted.
                if(thisCup.cup_status == "V")
                {
                    if (thisCup.Status != eStatus.New)
                    {
                        thisCup.Status = eStatus.Delete;
                    }
                    else
                    {
                        thisCup.Status = eStatus.Existing;
                    }
                }
            }

            List<string> orderStatusList = new List<string>();

            foreach (OrderDto on in thisSample.orders)
            {
                orderStatusList.Add(on.o_status);
            }

            // The sample status comes from all orders, including deleted ones. Those only count
            // through the all-"D" rule and the "D"-ignoring checks.
            string s_status = SampleModel.compositStatus(orderStatusList);

            if (thisSample.s_status != s_status)
            {
                thisSample.s_status = s_status;
                if (thisSample.Status == eStatus.Existing)
                {
                    thisSample.Status = eStatus.Dirty;
                }
            }
        }

        /// <summary>
        /// Folds child statuses into one, checked in this order: all "D" gives "D"; otherwise all
        /// "V" (deleted ignored) gives "V"; all "U" (deleted ignored) gives "U"; any "S", "R" or
        /// "V" gives "S"; any "C" gives "C"; else "O". An empty list passes the first test and
        /// returns "D". Example: {"V","D"} gives "V", {"V","C"} gives "S", {"C","O"} gives "C".
        /// </summary>
        private static string compositStatus(List<string> list)
        {
            if (IsAllstatus(list, "D"))
            {
                return "D";
            }
            if (IsAllstatus(list, "V", fIgnoreDeleted: true))
            {
                return "V";
            }
            if (IsAllstatus(list, "U", fIgnoreDeleted: true))
            {
                return "U";
            }
            if (list.Contains("S") || list.Contains("R") || list.Contains("V"))
            {
                return "S";
            }
            if (list.Contains("C"))
            {
                return "C";
            }

            return "O";
        }

        /// <summary>
        /// Returns true when every entry equals the status, so an empty list always returns true.
        /// With fIgnoreDeleted a list holding only "D" entries also returns true for any status.
        /// </summary>
        private static bool IsAllstatus(List<string> list, string status, bool fIgnoreDeleted = false)
        {
            foreach (string thisComponent in list)
            {
                if (fIgnoreDeleted == true)
                {
                    if (thisComponent == "D")
                    {
                        continue;
                    }
                }

                if (thisComponent != status)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Both running values restart at "N" for every cup, so each cup's res_composit reflects
        /// only its own results.
        /// </summary>
        private static void propagateResultFlags(SampleDto thisSample)
        {
            string resComposit = "N";
            string sampleComposit = "N";

            foreach (CupDto thisCup in thisSample.cuplist)
            {
                sampleComposit = "N";
                resComposit = "N";

                foreach (CtestsDto thisTest in thisCup.ctlist)
                {
                    // Only cup results tied to this test and to the cup's own workstation count
                    // toward the flag.
                    List<CresultsDto> crlist = thisCup.crlist.FindAll(
                            cr => cr.cr_ctest == thisTest.ct_tsid && cr.cr_wid == thisCup.cup_wid);

                    if (crlist.Count == 0)
                    {
                        continue;
                    }

                    foreach (CresultsDto thisrs in crlist)
                    {
                        // Determines a composit result flag for each result
                        resComposit = resultComposit(resComposit, thisrs.cr_resflag);
                    }

                    // Determine a composit result across all the results for a test
                    sampleComposit = resultComposit(sampleComposit, resComposit);
                }
                thisCup.res_composit = sampleComposit;
            }
        }

        /// <summary>
        /// Same per-cup flag roll-up as propagateResultFlags: both running values restart at "N"
        /// for every cup, so each cup's res_composit reflects only its own results.
        /// </summary>
        public static void CupCompositStatus(List<CupDto> cupList)
        {

            string resComposit = "N";
            string sampleComposit = "N";

            foreach (CupDto thisCup in cupList)
            {
                sampleComposit = "N";
                resComposit = "N";

                foreach (CtestsDto thisTest in thisCup.ctlist)
                {
                    List<CresultsDto> crlist = thisCup.crlist.FindAll(
                            cr => cr.cr_ctest == thisTest.ct_tsid && cr.cr_wid == thisCup.cup_wid);

                    if (crlist.Count == 0)
                    {
                        continue;
                    }

                    foreach (CresultsDto thisRs in crlist)
                    {
                        // Determines a composit result flag for each result
                        resComposit = resultComposit(resComposit, thisRs.cr_resflag);
                    }

                    // Determine a composit result across all the results for a test
                    sampleComposit = resultComposit(sampleComposit, resComposit);
                }

                // Now that we've determined the composit result flag across all tests for this cup
                // - Record it in the cup
                thisCup.res_composit = sampleComposit;
            }
        }
        /// <summary>
        /// Severity ladder for abnormal flags: "I" outranks critical ("C", "CL", "CH"), which
        /// outranks abnormal ("A", "L", "H"); anything else leaves the running value unchanged.
        /// Example: starting from "N", flags "H" then "CL" then "L" give "A", then "C", then stay
        /// "C".
        /// </summary>
        private static string resultComposit(string sResultComposit, string resflag)
        {
            switch (resflag)
            {
                case "I":
                    sResultComposit = "I";
                    break;

                case "L":
                case "H":
                case "A":
                    if (sResultComposit == "I" || sResultComposit == "C")
                    {
                        break;
                    }

                    sResultComposit = "A";
                    break;

                case "CL":
                case "CH":
                case "C":
                    if (sResultComposit != "I")
                    {
                        sResultComposit = "C";
                    }
                    break;
            }

            return sResultComposit;
        }

        /// <summary>
        /// Latest report time across all orders for the device. Entries still at MinValue are
        /// ignored, and MinValue means nothing has been reported yet.
        /// </summary>
        public static DateTime GetInterimLastReported(SampleDto dto_, int? devid_)
        {
            DateTime dt = DateTime.MinValue;
            DateTime lastRpt = DateTime.MinValue;
            
            foreach(OrderDto dto in dto_.orders)
            {
                // Make sure we're using the correct order for each instrument
                List<OOutListDto> dl = dto.OutList.FindAll(o => o.oo_devid == devid_).OrderByDescending(d => d.oo_dt).ToList();

                if(dl.Count > 0)
                {
                    dt = dl[0].oo_dt;
                    if(dt != DateTime.MinValue && lastRpt == DateTime.MinValue)
                    {
                        lastRpt = dt;
                    } else if(dt != DateTime.MinValue && lastRpt != DateTime.MinValue)
                    {
                        if(DateTime.Compare(dt, lastRpt) == 1)
                        {
                            lastRpt = dt;
                        }
                    }
                }
            }
            return lastRpt;
        }

        public static DateTime GetFinalLastReported(SampleDto dto_, int? devid_)
        {
            DateTime dt = DateTime.MinValue;
            DateTime lastRpt = DateTime.MinValue;

            // Make sure we're using the correct order for each instrument
            List<SoutListDto> dl = dto_.soutList.FindAll(s => s.so_devid == devid_).OrderByDescending(d => d.so_dt).ToList();

            if (dl.Count > 0)
            {
                return dl[0].so_dt;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// An entry still at MinValue is a pending report for that device.
        /// </summary>
        public static SoutListDto GetNotReported(SampleDto dto_, int? devid_)
        {
            return dto_.soutList.Find(s => s.so_devid == devid_ && s.so_dt == DateTime.MinValue);
        }
        public static OOutListDto GetNotReported(OrderDto dto_, int? devid_)
        {
            return dto_.OutList.Find(o => o.oo_devid == devid_ && o.oo_dt == DateTime.MinValue);
        }

        // if any of the results or orders are not finalized raise this flag through the LABRES flag

        public static bool IsRaceCondition(SampleDto dto_)
        {
            DResultDto dr = dto_.resultList.Find(r =>  r.r_status != "V" && r.r_status != "D");

            if(dr != null)
            {
                return true;
            }

           OrderDto or = dto_.orders.Find(o => o.o_status != "V" && o.o_status != "D");

            if(or != null)
            {
                return true;
            }


            return false;
        }

        #endregion
    }
}
