/*
 * Lets the user give each workstation a facility in a grid, then writes those choices back to the
 * client objects and moves the wizard to its finish step. SetupFgClients fills fg_Clients from
 * ClientModel.Persistent, and Fg_Clients_AfterEdit keeps the hidden FacilityId column in step with
 * combo edits. btn_ClientNext_Click refuses to continue while any row still holds
 * eBsAdditions.Other, then calls UpdateClients and prepares gcb_DefaultFacility. Progress-bar
 * helpers and CreateManualInstruments support the later steps, with progress and errors logged
 * through rtbAdd.
 */
using C1.Win.C1FlexGrid;
using Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using xEngine.Framework;
using peldaBex;
using xWidgets;

namespace MigrateToxLab20
{
    public partial class MigrateTo20 : Form
    {
        private void SetupFgClients()
        {
            // Setting the count to 1 keeps only row 0, which later gets the column captions; every
            // data loop therefore starts at row 1.
            fg_Clients.Rows.Count = 1;
            fg_Clients.Cols.Count = 4;
            // The hidden "object" column keeps the ClientDto itself so UpdateClients can cast it
            // back and change it in place.
            fg_Clients.Cols[0].Name = "object";
            fg_Clients.Cols[1].Name = "Name";
            fg_Clients.Cols[2].Name = "Facility";
            fg_Clients.Cols[2].Editor = GetFacilities();
            fg_Clients.Cols[3].Name = "FacilityId";

            fg_Clients.Rows[0]["Name"] = "Workstation Name";
            fg_Clients.Rows[0]["Facility"] = "Facility";
            fg_Clients.Cols["object"].Visible = false;
            fg_Clients.Cols["FacilityId"].Visible = false;
            foreach (ClientDto client_ in ClientModel.Persistent)
            {
                fg_Clients.Rows.Add();
                fg_Clients.Rows[fg_Clients.Rows.Count - 1]["object"] = client_;
                fg_Clients.Rows[fg_Clients.Rows.Count - 1]["Name"] = client_.xclient_name;
                // FacilityId takes the client's own facility, else m_DefaultFacility, else
                // eBsAdditions.Other; btn_ClientNext_Click rejects that last value, so such rows
                // must be edited first.
                if (!client_.xclient_facility.HasValue)
                {
                    if (!m_DefaultFacility.HasValue)
                    {
                        fg_Clients.Rows[fg_Clients.Rows.Count - 1]["FacilityId"] = eBsAdditions.Other;
                    }
                    else
                    {
                        fg_Clients.Rows[fg_Clients.Rows.Count - 1]["FacilityId"] = m_DefaultFacility;
                    }
                }
                else
                {
                    fg_Clients.Rows[fg_Clients.Rows.Count - 1]["FacilityId"] = client_.xclient_facility;
                }
                // The shown text comes from the client's stored xclient_facility, not from the
                // fallback chosen just above.
                fg_Clients.Rows[fg_Clients.Rows.Count - 1]["Facility"] = SetFacility(client_.xclient_facility);
            }
            fg_Clients.AutoSizeCols();
            fg_Clients.ExtendLastCol = true;
            fg_Clients.AfterEdit += Fg_Clients_AfterEdit;
        }

        private void Fg_Clients_AfterEdit(object sender, RowColEventArgs e)
        {
            // Only columns whose editor is a GenericComboBoxEx are handled, so edits elsewhere
            // leave FacilityId unchanged.
            GenericComboBoxEx gcb_ = fg_Clients.Cols[e.Col].Editor as GenericComboBoxEx;
            if (gcb_ == null) { return; }
            // eBsAdditions.Other is passed to GetSelected as the fallback value, which the Next
            // button then treats as unassigned.
            fg_Clients.Rows[e.Row]["FacilityId"] = gcb_.GetSelected(eBsAdditions.Other);
        }

        private void btn_ClientNext_Click(object sender, EventArgs e)
        {
            lbl_ClientError.Visible = false;
            // The first row still set to eBsAdditions.Other shows the error and returns, so no
            // client is updated until every row has a facility.
            for (int i = 1; i < fg_Clients.Rows.Count; i++)
            {
                if (fg_Clients.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.Other)
                {
                    lbl_ClientError.Visible = true;
                    return;
                }
            }
            gb_UserStations.Visible = false;
            rtb_Progress.Visible = true;

            // The clients are updated before the finish panel is shown.
            UpdateClients();
            ModelBs.SetComboEx(gcb_DefaultFacility, FacilityModel.MakeCbOptions(null, string.Empty, string.Empty, string.Empty, new List<FacilityDto> { FacilityDto.Select }), AutoCompleteMode.SuggestAppend);
            gcb_DefaultFacility.Set(null, eBsAdditions.Other);
            gcb_DefaultFacility.SelectedIndexChanged += Gcb_DefaultFacility_SelectedIndexChanged;
            gb_Finish.Visible = true;
        }


        private void UpdateClients()
        {
            rtbAdd("Updating User Stations", false);
            for (int i = 1; i < fg_Clients.Rows.Count; i++)
            {
                // The cast assumes every data row's "object" cell holds the ClientDto placed there
                // by SetupFgClients.
                ClientDto client_ = (ClientDto)fg_Clients.Rows[i]["object"];
                client_.xclient_facility = fg_Clients.Rows[i]["FacilityId"].OtoInt();
                // Clients are only marked Dirty here; nothing in this method stores them.
                client_.Status = eStatus.Dirty;
                rtbAdd("Updating Client for " + client_.xclient_name, false);
            }
        }


        private void Gcb_DefaultFacility_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An empty message clears any error shown on the default-facility combo once the user
            // picks a value.
            err.SetError(gcb_DefaultFacility, "");
        }

        private void FinishReset()
        {
            pb_Finish.Minimum = 0;
            pb_Finish.Maximum = 16;
            pb_Finish.Value = 0;
        }

        private void FinishInc()
        {
            // Stopping at Maximum stops extra calls from pushing Value out of range, which
            // ProgressBar rejects with an exception.
            if (pb_Finish.Value == pb_Finish.Maximum) { return; }
            pb_Finish.Value++;
        }

        private void ItemReset(int maxValue_, string prompt_)
        {
            pb_Item.Minimum = 0;
            pb_Item.Maximum = maxValue_;
            pb_Item.Value = 0;
            lbl_Processing.Text = prompt_;
            // The prompt goes to the progress box and m_LogFile as well as the label.
            rtb_Progress.RtbAdd(prompt_, m_LogFile, false, true);
        }

        private void ItemInc()
        {
            if (pb_Item.Value == pb_Item.Maximum) { return; }
            pb_Item.Value++;
        }


        private void CreateManualInstruments()
        {
            try
            {
                rtbAdd("Creating required Manual Instruments for Facilities", false);
                foreach (FacilityDto facility in FacilityModel.Persistent)
                {
                    ItemReset(FacilityModel.Persistent.Count, "Manual Instruments");
                    // Facilities that already have a Remote-location device are skipped, so
                    // running this again creates no duplicates.
                    if (DeviceModel.ReadInstruments(facility.fid).Find(d => d.dev_location == DeviceLocation.Remote) != null)
                    {
                        ItemInc();
                        continue;
                    }
                    DeviceDto device_ = new DeviceDto
                    {
                        dev_guid = Guid.NewGuid().ToString(),
                        dev_type = kvDeviceType.InputDevice,
                        dev_status = DeviceStatus.OffLine,
                        dev_location = DeviceLocation.Remote,
                        dev_dir = DeviceDirection.Single,
                        dev_facility = facility.fid,
                        dev_alias = string.Format("MANINST{0}", facility.fid),
                        dev_name = "Manual Instrument",
                    };
                    DeviceModel.InsertOrUpdate(device_);
                    rtbAdd("Manual Instrument Device for " + facility.fname + " created", false);
                    // The instrument reads device_.dev_id after the device insert above, so the
                    // device must be stored first.
                    InstrumentModel.InsertOrUpdate(new InstrumentDto
                    {
                        inst_type = InstrumentType.tox,
                        inst_referenceby = WorkstationRefBy.Worklist,
                        inst_attributes = 0,
                        inst_wstype = WorkstationType.Generic,
                        inst_devid = device_.dev_id,
                    }, false);
                    rtbAdd("Manual Instrument for " + facility.fname + " created", false);
                    ItemInc();
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop, so the remaining facilities get no instrument, and
                // only the message is logged.
                rtbAdd("Exception: " + ex.Message, false);
            }
        }
    }
}
