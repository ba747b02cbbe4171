/*
 * Runs the final migration pass when Finish is clicked. It creates an administrator group and
 * user, and writes the facility picked in each grid row back onto users, devices, locations and
 * physicians. Then, table by table, it re-tags the existing configuration rows with facility -3
 * and inserts one copy per facility. The steps run in a fixed order inside one click handler, most
 * of them sizing their progress with ItemReset, counting with ItemInc and closing with FinishInc,
 * while rtbAdd writes the log shown on screen. Later steps read what earlier ones wrote: the super
 * user takes the new group's id, and the print order step reads the DefaultPO rows that the system
 * parameter step created. An exception in a guarded step is logged and ends the run, so later
 * steps are left undone and the finished panel stays hidden.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using C1.Win.C1FlexGrid;
using MySqlClient;
using xEngine.Framework;
using peldaBex;
using xWidgets;

namespace MigrateToxLab20
{
    public partial class MigrateTo20:Form
    {
        /// <summary>
        /// Patients that no location places get their facility from m_DefaultFacility or from the
        /// combo's selection, so one of the two must be usable before anything is written.
        /// </summary>
        private void btn_Finish_Click(object sender, EventArgs e)
        {
            // The eBsAdditions.Other entry counts as no choice. The error provider marks the combo
            // and the handler returns while the button is still enabled, so the user can pick
            // again.
            if (!m_DefaultFacility.HasValue)
            {
                if (gcb_DefaultFacility.GetSelected() == (int)eBsAdditions.Other)
                {
                    err.SetError(gcb_DefaultFacility, "You must select a Default Facility");
                    return;
                }
            }
            else
            {
                var id = m_DefaultFacility.Value;
            }
            // The button stays disabled for the rest of the run, including every return after an
            // exception, so a second click can never start a partial second run.
            btn_Finish.Enabled = false;
            
            //Setting up for migration
            FinishReset();
            // Two progress items: the first group save and the save that adds the menu links.
            ItemReset(2, "System Admin Group");
            var grp = new GroupDto {grp_name = "System Administrator", grp_permissions = 1};

            try
            {
                // GroupModel reports database errors through its Status property rather than by
                // throwing, so an error is turned into an exception here to reach the catch below.
                GroupModel.InsertOrUpdate(grp);
                if (GroupModel.Status.Status == eDbStatus.Error)
                    throw new Exception(GroupModel.Status.Message);
                ItemInc();

                // Marked Dirty, as every changed existing row is in this handler, before the
                // second save. That save now carries one GroupToMenu link for every persistent
                // menu, each link pointing at grp.grp_id.
                grp.Status = eStatus.Dirty;
                foreach (var item in MenuModel.Persistent)
                {
                    var gMnu = new GroupToMenuDto {x_menu = item.m_id, x_grp = grp.grp_id};
                    grp.GroupToMenu.Add(gMnu);
                }
                GroupModel.InsertOrUpdate(grp);
                if (GroupModel.Status.Status == eDbStatus.Error)
                    throw new Exception(GroupModel.Status.Message);
                ItemInc();
                // The group is read back from Persistent by name, and the super user below takes
                // its grp_id from there. With no match, grp is null and reading grp.grp_id in the
                // next step throws, which that step's catch logs.
                grp = GroupModel.Persistent.Find(p => p.grp_name == grp.grp_name);
                FinishInc();
            }
            catch (Exception xcp)
            {
                // A failure here stops the run before the super user exists. Every catch of this
                // form writes the message with false as rtbAdd's second argument.
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }

            ItemReset(1, "Creating Super User");
            try
            {
                // The start-up menu is found by its m_Item value. If no persistent menu has it,
                // Find returns null, reading m_id throws, and the catch ends the run before any
                // facility work.
                UserModel.InsertOrUpdate(new UserDto
                {
                    UFname = "System",
                    ULname = "Administrator",
                    ULogin = "System",
                    Password = "CHANGE_ME",
                    UPermission = "0",
                    UType = 4,
                    ucode = "SYSADMIN",
                    ugroup = grp.grp_id,
                    ustartup = MenuModel.Persistent.Find(p => p.m_Item == "cCompOrderEntry").m_id
                });
                ItemInc();
                FinishInc();
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }

            // One progress item per user collected in m_NewUsers; an empty list gives a step of
            // zero items and no inserts.
            ItemReset(m_NewUsers.Count, "Facility Administators");
            try
            {
                rtbAdd("Adding new Facility Administrators");
                foreach (var user in m_NewUsers)
                {
                    rtbAdd("Adding " + user.UFname + " " + user.ULname);
                    UserModel.InsertOrUpdate(user);
                    ItemInc();
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();

            // Row 0 of a C1FlexGrid is its fixed header row, so data rows run from 1 and the step
            // counts Rows.Count - 1 items. The device, location, physician and client loops below
            // use the same layout.
            ItemReset(fg_Users.Rows.Count - 1, "User Update");
            try
            {
                rtbAdd("Updating Users");
                for (var idx = 1; idx < fg_Users.Rows.Count; idx++)
                {
                    // The facility is matched by the grid's hidden FacilityId column.
                    var facility = FacilityModel.Persistent.Find(p => p.fid == fg_Users.Rows[idx]["FacilityId"].OtoInt());
                    // Each row keeps its UserDto in the "object" column. If no facility matches
                    // the row's id, facility is null and facility.fid throws, ending the run in
                    // the catch.
                    var usr = (UserDto)fg_Users.Rows[idx]["object"];
                    {
                        rtbAdd("Updating Uers " + usr.UFname + " " + usr.ULname);
                        usr.facility = facility.fid;
                        usr.Status = eStatus.Dirty;
                        UserModel.InsertOrUpdate(usr);
                        ItemInc();
                    }
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();

            CreateManualInstruments();
            FinishInc();

            ItemReset(fg_Devices.Rows.Count - 1, "Devices Update");
            try
            {
                rtbAdd("Updating Devices");
                for (var idx = 1; idx < fg_Devices.Rows.Count; idx++)
                {
                    // Devices resolve their facility through FacilityModel just as users do, so an
                    // id with no matching facility ends the run here too.
                    var facility = FacilityModel.Persistent.Find(p => p.fid == fg_Devices.Rows[idx]["FacilityId"].OtoInt());
                    var dev = (DeviceDto)fg_Devices.Rows[idx]["object"];
                    {
                        rtbAdd("Updating Device " + dev.dev_name);
                        dev.dev_facility = facility.fid;
                        dev.Status = eStatus.Dirty;
                        DeviceModel.InsertOrUpdate(dev);
                        ItemInc();
                    }
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();

            ItemReset(fg_Locations.Rows.Count - 1, "Locations Update");
            try
            {
                rtbAdd("Updating Locations");
                for (var idx = 1; idx < fg_Locations.Rows.Count; idx++)
                {
                    // Locations take the grid's FacilityId as it stands, with no lookup in
                    // FacilityModel; physicians below do the same.
                    var fid = fg_Locations.Rows[idx]["FacilityId"].OtoInt();
                    var loc = (LocationDto) fg_Locations.Rows[idx]["object"];
                    {
                        rtbAdd("Updating Location " + loc.loc_name);
                        loc.loc_facility = fid;
                        loc.Status = eStatus.Dirty;
                        LocationModel.InsertOrUpdate(loc);
                        ItemInc();
                    }
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();

            ItemReset(fg_Physicians.Rows.Count - 1, "Physicians Update");
            try
            {
                rtbAdd("Updating Physicians");
                for (var idx = 1; idx < fg_Physicians.Rows.Count; idx++)
                {
                    var fid = fg_Physicians.Rows[idx]["FacilityId"].OtoInt();
                    var phys = (PhysicianDto)fg_Physicians.Rows[idx]["object"];
                    {
                        rtbAdd("Updating Physician " + phys.doc_fname + " " + phys.doc_lname);
                        phys.doc_facility = fid;
                        phys.Status = eStatus.Dirty;
                        PhysicianModel.InsertOrUpdate(phys);
                        ItemInc();
                    }
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();

            // count is read once before the loop, so only the defaults present now are re-tagged.
            // The step size is one item per default plus one per facility copy.
            var count = DefaultsModel.Persistent.Count;
            ItemReset(DefaultsModel.Persistent.Count + FacilityModel.Persistent.Count, "Order Entry Defaults");
            try
            {
                rtbAdd("Updating Defaults");
                for (int ic = 0; ic < count; ic++)
                {
                    var dflt = DefaultsModel.Persistent[ic];
                    // Every existing default is moved to facility -3 and saved as a change.
                    dflt.def_facility = -3;
                    dflt.Status = eStatus.Dirty;
                    DefaultsModel.InsertOrUpdate(dflt);
                    ItemInc();
                }

                // One clone list is reused for all facilities, and each pass rewrites def_facility
                // and sets New on the same objects before saving them. With 4 defaults and 3
                // facilities, the 4 rows are saved three times, each time with a different fid.
                var defaults = DefaultsModel.Clone(DefaultsModel.Persistent);
                rtbAdd("Creating defaults for Facilities");
                foreach (FacilityDto facility in FacilityModel.Persistent)
                {
                    // ReSharper disable once ForCanBeConvertedToForeach
                    for (int idx1 = defaults.Count, ic = 0; ic < idx1; ic++)
                    {
                        var dflt = defaults[ic];
                        dflt.def_facility = facility.fid;
                        dflt.Status = eStatus.New;
                    }
                    rtbAdd("Creating Defaults for " + facility.fname);
                    DefaultsModel.InsertOrUpdate(defaults);
                    ItemInc();
                }
                rtbAdd("Updating Order Entry Test Selection");
                
                
                // Order entry test selections follow the same plan. Every current row is saved
                // with xoe_facility -3, then a clone of that list is re-tagged and saved as New
                // once per facility.
                var baseOrds = OETestModel.Clone(OETestModel.Persistent);
                // Restarts the progress bar for the per-facility saves, one item each.
                ItemReset(FacilityModel.Persistent.Count, "Order Entry Defaults");
                for (int ic = 0; ic < baseOrds.Count; ic++)
                {
                    baseOrds[ic].xoe_facility = -3;
                    baseOrds[ic].Status = eStatus.Dirty;
                }
                OETestModel.InsertOrUpdate(baseOrds);
                var ords = OETestModel.Clone(baseOrds);

                foreach (var facility in FacilityModel.Persistent)
                {
                    for (int ic = 0; ic < ords.Count; ic++)
                    {
                        var ord = ords[ic];
                        ord.xoe_facility = facility.fid;
                        ord.Status = eStatus.New;
                    }
                    rtbAdd("Creating Order Entry Test Selection " + facility.fname);
                    OETestModel.InsertOrUpdate(ords);
                    ItemInc();
                }

            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }

            FinishInc();

            //Parameters
            try
            {
                ItemReset(FacilityModel.Persistent.Count + 1, "Parameter System");
                //clean out params
                try
                {
                    // The paramsys rows are moved to facility -3 by one direct SQL update rather
                    // than through ParamSysModel. A failure here is written to QSEnv.xLog instead
                    // of the on-screen log, and ends the run.
                    var session = new MySqlClientProxy();
// ReSharper disable once UsingStatementResourceInitialization
                    using (session)
                        session.NonQuery(string.Format("Update paramsys{0}Set facility = {1} ;",
                            Environment.NewLine, -3));
                }
                catch (Exception ex)
                {
                    QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PatientModel-MrnExists", ex.Message);
                    return;
                }
                var pCount = ParamSysModel.Persistent.Count;
                ItemInc();
                // The per-facility copies are cloned from ParamSysModel.Persistent. The same clone
                // list is re-tagged and saved once for each facility.
                var params1 = ParamSysModel.Clone(ParamSysModel.Persistent);
                foreach (var facility in FacilityModel.Persistent)
                {
                    for (int ic = 0; ic < params1.Count; ic++)
                    {
                        var par = params1[ic];
                        par.facility = facility.fid;
                        par.Status = eStatus.New;
                    }
                    ParamSysModel.InsertOrUpdate(params1);
                    ItemInc();
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();

            //Result Flags
            try
            {
                ItemReset(ResultFlagModel.Persistent.Count + FacilityModel.Persistent.Count, "Result Flags");
                var rfCount = ResultFlagModel.Persistent.Count;
                // Result flags are re-tagged to -3 in memory first, then saved in one call with
                // the whole Persistent list.
                for (int ic = 0; ic < rfCount; ic++)
                {
                    var param = ResultFlagModel.Persistent[ic];
                    param.facility = -3;
                    param.Status = eStatus.Dirty;
                }

                ResultFlagModel.InsertOrUpdate(ResultFlagModel.Persistent);
                ItemInc();

                // Clone of the saved flags. For each facility, the same list gets that facility's
                // fid and New status and is saved again.
                var rflags = ResultFlagModel.Clone(ResultFlagModel.Persistent);
                foreach (var facility in FacilityModel.Persistent)
                {
                    for (int ic = 0; ic < rflags.Count; ic++)
                    {
                        var rfp = rflags[ic];
                        rfp.facility = facility.fid;
                        rfp.Status = eStatus.New;
                    }
                    ResultFlagModel.InsertOrUpdate(rflags);
                    ItemInc();
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();

            //SysParams
            try
            {
                ItemReset(SysParamsModel.Persistent.Count + FacilityModel.Persistent.Count, "System Parameters");
                var spcount = SysParamsModel.Persistent.Count;
                for (int ic = 0; ic < spcount; ic++)
                {
                    var param = SysParamsModel.Persistent[ic];
                    param.facility = -3;
                    param.Status = eStatus.Dirty;
                }
                // System parameters are moved to -3 the same way, but the list handed to
                // InsertOrUpdate is a new List built from Persistent.
                SysParamsModel.InsertOrUpdate(new List<SysParamDto>(SysParamsModel.Persistent));
                ItemInc();

                var sysParams = SysParamsModel.Clone(SysParamsModel.Persistent);
                foreach (var facility in FacilityModel.Persistent)
                {
                    var sysPCount = sysParams.Count;
                    // Unlike the defaults and flags steps, a fresh clone is made for each
                    // facility, so every save gets its own objects. These per-facility rows are
                    // the ones the print order step reads with GetParam("DefaultPO", fid).
                    var ssysParams = SysParamsModel.Clone(sysParams);
                    for (int ic = 0; ic < sysPCount; ic++)
                    {
                        var param = ssysParams[ic];
                        param.facility = facility.fid;
                        param.Status = eStatus.New;
                    }
                    SysParamsModel.InsertOrUpdate(ssysParams);
                    ItemInc();
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }

            FinishInc();

            //DefaultPO
            try
            {
                ItemReset(FacilityModel.Persistent.Count+1, "Print Order");
                // The DefaultPO parameter stored under -3 names the print order to keep. This step
                // must follow the system parameter step, which has just moved every parameter,
                // this one included, to -3.
                var defaultPrintOrder = SysParamsModel.GetParam("DefaultPO", -3).sys_int;
                PrintOrderDto po = PrintOrderModel.FromId(defaultPrintOrder);
                po.facility = -3;
                po.Status = eStatus.Dirty;
                PrintOrderModel.InsertOrUpdate(po);
                int max = PrintOrderModel.Persistent.Count;
                // Walks from the end, as each delete takes the order out of Persistent.
                for (int ic = max - 1; ic >= 0; ic--)
                {
                    var pOrder = PrintOrderModel.Persistent[ic];
                    // Only the kept order survives; every other print order is marked Delete and
                    // saved. With 5 orders, one of them the default, 4 deletes run.
                    if (pOrder.po_id == defaultPrintOrder) continue;
                    pOrder.Status = eStatus.Delete;
                    PrintOrderModel.InsertOrUpdate(pOrder);
                    ItemInc();
                }
                // The kept order, now at -3, serves as the template, and each facility gets its
                // own clone named after the facility.
                PrintOrderDto template = po.Clone(po);
                foreach (var facility in FacilityModel.Persistent)
                {
                    PrintOrderDto pOrder = po.Clone(template);
                    pOrder.facility = facility.fid;
                    pOrder.po_name = facility.fname;
                    pOrder.Status = eStatus.New;
                    PrintOrderModel.InsertOrUpdate(pOrder);
                    // After the insert, the facility's own DefaultPO row is set to the po_id the
                    // insert left on pOrder and saved. Each facility's default print order is then
                    // its own copy.
                    var param = SysParamsModel.GetParam("DefaultPO",pOrder.facility);
                    param.sys_int = pOrder.po_id;
                    param.Status = eStatus.Dirty;
                    SysParamsModel.InsertOrUpdate(param);
                    ItemInc();

                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();

            //Clean Result Equates
            List<InstrumentDto> instruments = DeviceModel.ReadInstruments();
            // The result equates of every instrument are cleared where they name a result that the
            // equated test itself contains.
            ItemReset(instruments.Count +1 , "Result Equate Cleanup");
            for (int id = 0; id < instruments.Count; id++)
                if (instruments[id] != null)
                {
                    // The full instrument is read again by id so that its TestEqu and resultEquate
                    // lists are loaded; null entries in the instrument list are skipped.
                    InstrumentDto instDto = InstrumentModel.ReadInstrument(instruments[id].inst_id);
                    foreach (TestEquateDto test in instDto.TestEqu)
                    {
                        List<ResultsDto> testResults = TestModel.readAllResultsForTest(test.tsid);
                        foreach (ResultEquateDto teRes in test.resultEquate)
                            if (
                                testResults.Find(
                                    (ResultsDto r) => r.rs_id == teRes.rsid) != null)
                            {
                                // Matching result equates are marked Delete and the instrument
                                // Dirty. The instrument is saved once per test equate, whether or
                                // not anything matched.
                                teRes.Status = eStatus.Delete;
                                instDto.Status = eStatus.Dirty;
                            }
                        InstrumentModel.InsertOrUpdate(instDto, true);
                        ItemInc();
                    }
                }
            //Label Scipts
            ItemReset(LabelScriptModel.Persistent.Count+1, "Update Lable Scripts");
            // The scripts as they were before the copies, which the inserts add to Persistent.
            var scripts = new List<LabelScriptDto>(LabelScriptModel.Persistent);
            for (int id = 0; id < scripts.Count; id++)
            {
                // A script tied to an instrument takes the facility of that instrument's device
                // and is updated in place.
                var bs = scripts[id].lbl_inst;
                if (bs != null)
                {
                    InstrumentDto inst = InstrumentModel.ReadInstrument(scripts[id].lbl_inst);
                    scripts[id].lbl_facility = DeviceModel.Persistent.Find(d => d.dev_id == inst.inst_devid).dev_facility;
                    scripts[id].Status = eStatus.Dirty;
                    LabelScriptModel.InsertOrUpdate(scripts[id]);
                    ItemInc();
                }
                else
                {
                    // A script with no instrument is copied, with its name, model and script text,
                    // once for each facility as a new row; the original row is left as it is.
                    foreach (var facility in FacilityModel.Persistent)
                    {
                        LabelScriptModel.InsertOrUpdate(new LabelScriptDto
                        {
                            lbl_name = scripts[id].lbl_name,
                            lbl_model = scripts[id].lbl_model,
                            lbl_facility = facility.fid,
                            lbl_script = scripts[id].lbl_script
                        });
                        ItemInc();
                    }
                }
            }
            //Fix up fax que for facility
            List<FaxPrinterDto> printers = DeviceModel.ReadFaxPrinters();
            // All queued faxes take the facility of the first fax printer's device; with no fax
            // printers the queue is left untouched.
            if (printers.Count > 0)
            {
                int? fac = printers[0].device.dev_facility;
                // The step size comes from FaxQueCount, while the loop walks the list returned by
                // Read.
                int total = FaxQueueModel.FaxQueCount();
                ItemReset(total, "Updating Fax Que");
                var faxque = FaxQueueModel.Read();

                int faxCount = faxque.Count;
                for (int id = 0; id < faxCount; id++)
                {
                    faxque[id].fax_facility = fac;
                    faxque[id].Status = eStatus.Dirty;
                    FaxQueueModel.InsertOrUpdate(faxque[id]);
                    ItemInc();
                }
            }
            rtbAdd("Updating Clients");
            ItemReset(ClientModel.Persistent.Count, "Client Workstations");
            // Each ClientDto held in the grid is saved as the grid left it, with one progress item
            // per row.
            for (int idx = 1; idx < fg_Clients.Rows.Count; idx++)
            {
                var client = (ClientDto)fg_Clients.Rows[idx]["object"];
                ClientModel.InsertOrUpdate(client);
                rtbAdd("Updating Client for " + client.xclient_name);
                ItemInc();
            }
            FinishInc();

            //Cutoffs and Limts and DeltaRange
            try
            {
                // One progress item per result, whether or not the result gets limits.
                ItemReset(ResultsModel.Persistent.Count, "Limits and Cutoffs");
                List<InstrumentDto> insts = DeviceModel.ReadInstruments();
                foreach (var result in ResultsModel.Persistent)
                {
                    var rt = ResultTypeModel.FromId(result.rs_type);
                    // Only results whose type code is D or TH get limit and cutoff rows; all other
                    // results just count progress.
                    if (rt == "D" || rt == "TH")
                    {
                        List<TestsDto> tests = TestModel.TestsContainsResult(result);
                        foreach (InstrumentDto inst in InstrumentModel.Persistent)
                        {
                            // For each instrument that equates this result, the first test that
                            // both contains the result and is equated by that instrument adds two
                            // rows: one for the instrument's device and one for -3. Both take
                            // rs_techrnglow as the cutoff and rs_techrnghigh as the upper limit.
                            // The break stops after that test, so a result equated by 2 such
                            // instruments gains 4 rows.
                            if (inst.ResultEqu.Find((ResultEquateDto re) => re.rsid == result.rs_id) != null)
                            {
                                foreach (TestsDto test in tests)
                                {
                                    if (inst.TestEqu.Find(
                                        (TestEquateDto te) => te.tsid == test.ts_id) !=
                                        null)
                                    {
                                        var rsg = new LimitCutoffValuesDto
                                        {
                                            Rsid = result.rs_id,
                                            Devid = inst.Device.dev_id,
                                            SampleType = test.SampleTypeId,
                                            Cutoff = result.rs_techrnglow,
                                            UpperLimit = result.rs_techrnghigh
                                        };
                                        result.LimitCutoffValues.Add(rsg);
                                        rsg = new LimitCutoffValuesDto
                                        {
                                            Rsid = result.rs_id,
                                            Devid = -3,
                                            SampleType = test.SampleTypeId,
                                            Cutoff = result.rs_techrnglow,
                                            UpperLimit = result.rs_techrnghigh
                                        };
                                        result.LimitCutoffValues.Add(rsg);
                                        break;
                                    }
                                }
                            }
                        }
                        // The result's whole LimitCutoffValues list is saved, including any rows
                        // it held before this step; continue keeps such results from being counted
                        // twice.
                        TestModel.InserOrUpdateLimitCutoff(result.LimitCutoffValues);
                        ItemInc();
                        continue;
                    }
                    ItemInc();
                }

                FinishInc();
                //Delta Rnages for facility
                ItemReset(ResultsModel.Persistent.Count, "Delta Ranges");
                foreach (var result in ResultsModel.Persistent)
                {
                    // deltaRngs is a snapshot taken before any copies are added, so copies come
                    // only from the original ranges. With 2 ranges and 3 facilities the list ends
                    // with 8 entries, the 2 originals and 6 New copies, all passed to
                    // InsertOrUpdateDeltaRange.
                    var deltaRngs = DeltaRangeModel.Clone(result.deltaRangeList);
                    if (deltaRngs.Count > 0)
                    {
                        foreach (var facility in FacilityModel.Persistent)
                        {
                            var facRngs = DeltaRangeModel.Clone(deltaRngs);
                            // ReSharper disable once ForCanBeConvertedToForeach
                            for (int ic = 0; ic < facRngs.Count; ic++)
                            {
                                var dRng = facRngs[ic];
                                dRng.delta_facility = facility.fid;
                                dRng.Status = eStatus.New;
                                result.deltaRangeList.Add(dRng);
                            }
                        }
                        result.Status = eStatus.Dirty;
                        TestModel.InsertOrUpdateDeltaRange(result.deltaRangeList);
                    }
                    ItemInc();
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }

            //Refrence ranges
            try
            {
                //Query Database Frst
                DataTable dt = new DataTable();
                var session = new MySqlClientProxy();
// ReSharper disable once UsingStatementResourceInitialization
                using (session)
                {
                    // The join gives one row per xrsref link, holding the result id and every
                    // refrngnum column, ordered by result.
                    dt = session.DtQuery(string.Format("SELECT rs.rs_id, rr.*{0}" +
                                                       "FROM xrsref xr{0}" +
                                                       "LEFT JOIN resultstatic rs ON rs.rs_id = xr.x_rs{0}" +
                                                       "LEFT JOIN refrngnum rr ON rr.refrng_id = xr.x_refrng{0}" +
                                                       "ORDER BY rs.rs_id;", Environment.NewLine));
                    ItemReset(dt.Rows.Count, "Updating Reference Ranges for Defaults");
                    // InitRR receives this table before m_UpdateRrList is walked, and each entry
                    // of that list is first saved back with an update statement.
                    InitRR(dt);

                    foreach (var rRange in m_UpdateRrList)
                    {
                        // Parameters are cleared before each SetReferenceRangeQuery call, which is
                        // given this same session, so each statement starts from an empty
                        // parameter set.
                        session.ClearParameters();
                        session.Update(SetReferenceRangeQuery(rRange, session, "Update refrngnum ", false));
                        ItemInc();
                    }
                    // Each instrument is walked through its result equates, with one progress item
                    // per equate.
                    ItemReset(dt.Rows.Count * InstrumentModel.Persistent.Count, "Updating Reference Ranges for Instruents");
                    foreach (var inst in InstrumentModel.Persistent)
                    {
                        foreach (var re in inst.ResultEqu)
                        {
                            // Every reference range of the result is copied to the instrument.
                            // Clearing refrng_id and setting New makes SetReferenceRangeQuery build
                            // an insert rather than overwrite the default.
                            foreach (UpdateRR uRR in m_UpdateRrList.FindAll((UpdateRR r) => r.refrng_rsid == re.rsid))
                            {
                                uRR.refrng_dev = inst.inst_devid;
                                uRR.refrng_id = null;
                                uRR.Status = eStatus.New;
                                session.ClearParameters();
                                session.Update(SetReferenceRangeQuery(uRR, session, "Insert Into refrngnum ", true));
                            }
                            ItemInc();
                        }
                    }
                }
            }


            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();
            //Alpha Results
            try
            {
                var session = new MySqlClientProxy();
// ReSharper disable once UsingStatementResourceInitialization
                using (session)
                {
                    // Every xrsars row is read into one DataTable, which serves both the default
                    // pass and the per-instrument pass.
                    DataTable alphaResults = session.DtQuery("Select * from xrsars; ");
                    ItemReset(alphaResults.Rows.Count, "Updating Alpha Results for Defaults");

                    foreach (DataRow row in alphaResults.Rows)
                    {
                        // Each xrsars row is first written for the -3 default. Then the rows of each
                        // equated result are copied for each instrument's device.
                        UpdateXrsars(row, session, -3);
                        ItemInc();
                    }
                    ItemReset(alphaResults.Rows.Count*InstrumentModel.Persistent.Count, "Updating Alpha Results for Instruments");
                    foreach (var inst in InstrumentModel.Persistent)
                    {
                        foreach (var re in inst.ResultEqu)
                        {
                            // DataTable.Select picks this result's rows by x_rsid, and the true
                            // argument is passed only for the per-device copies.
                            foreach (DataRow row in alphaResults.Select(String.Format("x_rsid = {0}", re.rsid)))
                                UpdateXrsars(row, session, (int) inst.inst_devid, true);
                            ItemInc();
                        }
                    }
                }
            }
            catch (Exception xcp)
            {
                rtbAdd("Exception " + xcp.Message, false);
                return;
            }
            FinishInc();
            //Patient Upd
            try
            {
                // Every patient is read by MRN, and a read that comes back New is skipped and not
                // counted.
                List<string> mrns = PatientModel.MrnList();
                ItemReset(mrns.Count, "Updating Patient Records");
                foreach (String item in mrns)
                {
                    PatientDto pat = PatientModel.Read(item,
                        ePatientRead.Mrn);
                    if (pat.status != eStatus.New)
                    {
                        // The primary location's facility is used when that location exists. Only
                        // when no location is found is the order location of the first sample of
                        // the first visit tried, and this needs an Existing patient with at least
                        // one visit and one sample.
                        LocationDto loc = LocationModel.FromId(pat.pt_primarylocation);
                        if (loc != null)
                        {
                            // A patient whose primary location has facility 5 gets 5. One whose
                            // location has no facility stays Existing and gets the default
                            // facility below.
                            if (loc.loc_facility != null)
                            {
                                pat.pt_facility = loc.loc_facility;
                                pat.status = eStatus.Dirty;
                            }
                        }
                        else
                        {
                            if (pat.status == eStatus.Existing && pat.Visits.Count > 0 &&
                                pat.Visits[0].Samples.Count > 0)
                            {
                                loc = LocationModel.FromId(pat.Visits[0].Samples[0].s_orderlocation);
                                if (loc != null)
                                {
                                    pat.pt_facility = loc.loc_facility;
                                    pat.status = eStatus.Dirty;
                                }
                            }
                        }
                        // A patient still Unchanged gets the default facility, or else the one
                        // picked in the combo, the selection checked at the start of the run.
                        if (pat.status == eStatus.Existing)
                        {
                            pat.pt_facility = m_DefaultFacility ?? gcb_DefaultFacility.GetSelected();
                            pat.status = eStatus.Dirty;
                        }
                        rtbAdd("Patient: " + pat.pt_lname + "," + pat.pt_fname + ",  " + pat.pt_mrn);
                        // The patient is saved with the true flag and counted once.
                        PatientModel.InsertOrUpdate(pat, true);
                        ItemInc();
                    }

                }
                // The four steps are two temp-table builds and two updates. The table `rrang` is
                // dropped and rebuilt between them, so the confirmation and screen passes each see
                // only their own result type, and dropped at the end.
                ItemReset(4, "Updating Result Records for Cutoff and Limit");
                var session = new MySqlClientProxy();
// ReSharper disable once UsingStatementResourceInitialization
                using (session)
                {
                    rtbAdd("Creating Temp Table for Confirmation Results");
                    // Results with r_type 10 get both r_limit and r_cutoff from the tech range of
                    // their static result.
                    session.NonQuery(
                        "DROP TABLE IF EXISTS `rrang`;\r\n" +
                        "CREATE TABLE `rrang` \r\n" +
                        "SELECT r.r_id,rs.rs_techrnglow, rs.rs_techrnghigh\r\n" +
                        "FROM results r\r\n" +
                        "LEFT JOIN resultstatic rs ON rs.rs_id = r.r_rsid\r\n" +
                        "WHERE r_type = 10;");
                    ItemInc();
                    rtbAdd("Updating Confirmation Results Cutoff and Limit");
                    session.NonQuery(
                        "UPDATE results r\r\n" +
                        "INNER JOIN rrang t ON t.r_id = r.r_id\r\n" +
                        "SET r.r_limit = t.rs_techrnghigh, r.r_cutoff = t.rs_techrnglow;");
                    ItemInc();
                    rtbAdd("Creating temp table for screen results");
                    session.NonQuery(
                        "DROP TABLE IF EXISTS `rrang`;\r\n" +
                        "CREATE TABLE `rrang` \r\n" +
                        "SELECT r.r_id,rs.rs_techrnglow, rs.rs_techrnghigh\r\n" +
                        "FROM results r\r\n" +
                        "LEFT JOIN resultstatic rs ON rs.rs_id = r.r_rsid\r\n" +
                        "WHERE r_type = 11;");
                    ItemInc();
                    rtbAdd("Updating Screen results Cutoff");
                    // Results with r_type 11 get only r_cutoff, taken from rs_techrnglow, and the
                    // temporary table is dropped afterward.
                    session.NonQuery(
                        "UPDATE results r\r\n" +
                        "INNER JOIN rrang t ON t.r_id = r.r_id\r\n" +
                        "SET r.r_cutoff = t.rs_techrnglow;");
                    session.NonQuery("DROP TABLE `rrang`;");
                    ItemInc();
                }
            }
            catch (Exception xcp)
            {
                // Failures in the patient and result updates go to QSEnv.xLog rather than the
                // on-screen log.
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PatientModel-MrnExists", xcp.Message);
                return;
            }
            FinishInc();

            // The done panel appears only when no step has returned early.
            gb_Finish.Visible = false;
            gb_MigrationDone.Visible = true;
        }
    }
}
