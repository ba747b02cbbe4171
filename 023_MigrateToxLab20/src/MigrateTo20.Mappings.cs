/*
 * Runs four steps of a wizard that assigns a facility to every device, non-super user, location
 * and physician loaded from the persistent models. Each SetUp method fills a grid whose row 0 is
 * the header. The record sits in a hidden object column, the chosen facility id in a hidden
 * FacilityId column, and the visible Facility column edits through the combo from GetFacilities.
 * An AfterEdit handler copies the combo selection into FacilityId. Each Next button blocks while
 * any row still holds eBsAdditions.DefaultGEP. Otherwise it writes the ids onto the records, marks
 * them Dirty and shows the next group box: devices, users, locations, physicians, then user
 * stations.
 */
using System;
using System.Windows.Forms;
using peldaBex;
using xEngine.Framework;
using xWidgets;
using ReadQueryServerParameters;
using System.Security.Cryptography;
using C1.Win.C1FlexGrid;

namespace MigrateToxLab20
{
    public partial class MigrateTo20 : Form
    {
        /// <summary>
        /// Builds the device grid; the column names set here are the keys that the AfterEdit
        /// handler, the Next check and UpdateDevices read back, so renaming one means renaming
        /// every lookup.
        /// </summary>
        private void SetUpFgDevices()
        {
            // Setting the count to 1 drops any earlier data rows and keeps only the header row 0,
            // which every loop in these steps skips by starting at 1.
            fg_Devices.Rows.Count = 1;
            fg_Devices.Cols.Count = 5;
            fg_Devices.Cols[0].Name = "object";
            fg_Devices.Cols[1].Name = "Alias";
            fg_Devices.Cols[2].Name = "Name";
            fg_Devices.Cols[3].Name = "Facility";
            // Only this column gets an editor, which is what lets the AfterEdit handler treat a
            // null editor as an edit elsewhere.
            fg_Devices.Cols[3].Editor = GetFacilities();
            fg_Devices.Cols[4].Name = "FacilityId";
            fg_Devices.Rows[0]["Alias"] = "Alias";
            fg_Devices.Rows[0]["Name"] = "Device";
            fg_Devices.Rows[0]["Facility"] = "Facility";
            fg_Devices.Cols["object"].Visible = false;
            fg_Devices.Cols["FacilityId"].Visible = false;

            foreach (DeviceDto device in DeviceModel.Persistent)
            {
                fg_Devices.Rows.Add();
                int index = fg_Devices.Rows.Count - 1;
                fg_Devices.Rows[index]["object"] = device;
                fg_Devices.Rows[index]["Alias"] = device.dev_alias;
                fg_Devices.Rows[index]["Name"] = device.dev_name;
                // The starting id falls back in three steps: the device's own facility, else
                // m_DefaultFacility, else the DefaultGEP sentinel. For example, a device with no
                // facility and m_DefaultFacility set to 3 starts with FacilityId 3 and can pass
                // the Next check unedited, while with neither value it keeps DefaultGEP and blocks
                // the step until a facility is picked.
                if (!device.dev_facility.HasValue)
                {
                    if (!m_DefaultFacility.HasValue)
                    {
                        fg_Devices.Rows[index]["FacilityId"] = eBsAdditions.DefaultGEP;
                    }
                    else
                    {
                        fg_Devices.Rows[index]["FacilityId"] = m_DefaultFacility;
                    }
                }
                else
                {
                    fg_Devices.Rows[index]["FacilityId"] = device.dev_facility;
                }

                // SetFacility receives the device's own nullable value, not the id resolved by the
                // fallback above.
                fg_Devices.Rows[index]["Facility"] = SetFacility(device.dev_facility);
            }
            fg_Devices.AutoSizeCols();
            fg_Devices.ExtendLastCol = true;
            // The handler is subscribed at the end of setup, so each further call to this method
            // adds another subscription.
            fg_Devices.AfterEdit += Fg_Devices_AfterEdit;
        }

        /// <summary>
        /// Fires after any cell edit; the cast gives null when the edited column has no editor, so
        /// only Facility edits reach the assignment.
        /// </summary>
        private void Fg_Devices_AfterEdit(object sender, RowColEventArgs e)
        {
            GenericComboBoxEx CBX = (GenericComboBoxEx)fg_Devices.Cols[e.Col].Editor;
            if (CBX == null)
            {
                return;
            }
            // DefaultGEP is the value handed to GetSelected, the same value the Next button treats
            // as unassigned.
            fg_Devices.Rows[e.Row]["FacilityId"] = CBX.GetSelected(eBsAdditions.DefaultGEP);
        }

        /// <summary>
        /// Validates the device step: the first row still holding DefaultGEP shows lbl_Error and
        /// returns, leaving the page open and no device changed.
        /// </summary>
        private void btn_DevicesNext_Click(object sender, EventArgs e)
        {
            for (int i = 1; i < fg_Devices.Rows.Count; i++)
            {
                if (fg_Devices.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.DefaultGEP)
                {
                    lbl_Error.Visible = true;
                    return;
                }
                else
                {
                    // The label is hidden only as rows pass, so with no device rows its visibility
                    // stays as it was.
                    lbl_Error.Visible = false;
                }
            }
            gb_Devices.Visible = false;
            rtb_Progress.Visible = true;
            // Reached only when every row passed, so no device is given the sentinel id.
            UpdateDevices();
            rtbAdd("Updating Devices", false);
            gb_FacilityUsers.Visible = true;
        }

        /// <summary>
        /// Writes each row's FacilityId onto the DeviceDto stored in the hidden object column
        /// during setup and marks it Dirty; nothing is saved in this method.
        /// </summary>
        private void UpdateDevices()
        {
            rtbAdd("Updating Devices", false);
            for (int i = 1; i < fg_Devices.Rows.Count; i++)
            {
                DeviceDto device = (DeviceDto)fg_Devices.Rows[i]["object"];
                // OtoInt turns the cell value, set either at setup or by the AfterEdit handler,
                // into the int stored on the nullable field.
                device.dev_facility = fg_Devices.Rows[i]["FacilityId"].OtoInt();
                device.Status = eStatus.Dirty;
                rtbAdd("Updating Facility for " + device.dev_name + " to " + fg_Devices.Rows[i]["Facility"].OtoString(), false);
            }
        }

        /// <summary>
        /// Same pattern as the device grid, with first and last name columns instead of alias and
        /// device name.
        /// </summary>
        private void SetUpFgUsers()
        {
            fg_Users.Rows.Count = 1;
            fg_Users.Cols.Count = 5;
            fg_Users.Cols[0].Name = "object";
            fg_Users.Cols[1].Name = "UFname";
            fg_Users.Cols[2].Name = "ULname";
            fg_Users.Cols[3].Name = "Facility";
            fg_Users.Cols[3].Editor = GetFacilities();
            fg_Users.Cols[4].Name = "FacilityID";
            fg_Users.Rows[0]["UFname"] = "First Name";
            fg_Users.Rows[0]["ULname"] = "Last Name";
            fg_Users.Rows[0]["Facility"] = "Facility";

            foreach (UserDto user in UserModel.Persistent)
            {
                // Super users get no row, so the Next check ignores them and UpdateUsers never
                // changes their facility.
                if (UserModel.IsSuperUser(user.UID))
                {
                    continue;
                }
                fg_Users.Rows.Add();
                int index = fg_Users.Rows.Count - 1;
                fg_Users.Rows[index]["object"] = user;
                fg_Users.Rows[index]["UFname"] = user.UFname;
                fg_Users.Rows[index]["ULname"] = user.ULname;
                // Same three-step fallback as for devices: own facility, then m_DefaultFacility,
                // then DefaultGEP.
                if (!user.facility.HasValue)
                {
                    if (!m_DefaultFacility.HasValue)
                    {
                        fg_Users.Rows[index]["FacilityId"] = eBsAdditions.DefaultGEP;
                    }
                    else
                    {
                        fg_Users.Rows[index]["FacilityId"] = m_DefaultFacility;
                    }
                }
                else
                {
                    fg_Users.Rows[index]["FacilityId"] = user.facility;
                }
                fg_Users.Rows[index]["Facility"] = SetFacility(user.facility);

            }
            fg_Users.Cols["object"].Visible = false;
            fg_Users.Cols["FacilityId"].Visible = false;
            fg_Users.AutoSizeCols();
            fg_Users.ExtendLastCol = true;
            // As with the other grids, each call adds one more AfterEdit subscription.
            fg_Users.AfterEdit += Fg_Users_AfterEdit;
        }

        private void Fg_Users_AfterEdit(object sender, RowColEventArgs e)
        {
            GenericComboBoxEx CBX = (GenericComboBoxEx)fg_Users.Cols[e.Col].Editor;
            if (CBX == null)
            {
                return;
            }
            // A combo result equal to DefaultGEP leaves the row blocking the Next button.
            fg_Users.Rows[e.Row]["FacilityId"] = CBX.GetSelected(eBsAdditions.DefaultGEP);
        }

        /// <summary>
        /// Clears the error label first, then stops at the first user row still at DefaultGEP.
        /// </summary>
        private void btn_UserNext_Click(object sender, EventArgs e)
        {
            lbl_UserError.Visible = false;
            for (int i = 1; i < fg_Users.Rows.Count; i++)
            {
                if (fg_Users.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.DefaultGEP)
                {
                    lbl_UserError.Visible = true;
                    return;
                }
            }
            // The users are updated before the group boxes switch; the progress box is shown and
            // hidden again before the locations group appears.
            UpdateUsers();
            rtb_Progress.Visible = true;
            gb_FacilityUsers.Visible = false;
            rtb_Progress.Visible = false;
            gb_Locations.Visible = true;
        }

        /// <summary>
        /// Marks each listed user Dirty and copies its FacilityId onto the UserDto; super users are
        /// absent from the grid and stay untouched.
        /// </summary>
        private void UpdateUsers()
        {
            rtbAdd("Updating Users", false);
            for (int i = 1; i < fg_Users.Rows.Count; i++)
            {
                UserDto user = (UserDto)fg_Users.Rows[i]["object"];
                user.Status = eStatus.Dirty;
                user.facility = fg_Users.Rows[i]["FacilityId"].OtoInt();
                rtbAdd("User " + user.UFname + " " + user.ULname, false);
            }
        }

        /// <summary>
        /// Location grid adds address, city and state columns, which moves Facility to column 5 and
        /// FacilityId to column 6.
        /// </summary>
        private void SetUpFgLocations()
        {
            fg_Locations.Rows.Count = 1;
            fg_Locations.Cols.Count = 7;
            fg_Locations.Cols[0].Name = "object";
            fg_Locations.Cols[1].Name = "Name";
            fg_Locations.Cols[2].Name = "Address";
            fg_Locations.Cols[3].Name = "City";
            fg_Locations.Cols[4].Name = "State";
            fg_Locations.Cols[5].Name = "Facility";
            fg_Locations.Cols[5].Editor = GetFacilities();
            fg_Locations.Cols[6].Name = "FacilityId";
            fg_Locations.Rows[0]["Name"] = "Location Name";
            fg_Locations.Rows[0]["Address"] = "Address";
            fg_Locations.Rows[0]["City"] = "City";
            fg_Locations.Rows[0]["State"] = "State";
            fg_Locations.Rows[0]["Facility"] = "Facility";
            fg_Locations.Cols["object"].Visible = false;

            foreach (LocationDto location in LocationModel.Persistent)
            {
                fg_Locations.Rows.Add();
                int index = fg_Locations.Rows.Count - 1;
                fg_Locations.Rows[index]["object"] = location;
                fg_Locations.Rows[index]["Name"] = location.LocationName;
                fg_Locations.Rows[index]["Address"] = location.loc_addr1;
                fg_Locations.Rows[index]["City"] = location.loc_city;
                fg_Locations.Rows[index]["State"] = location.loc_state;
                // Same fallback chain: the location's own facility, then m_DefaultFacility, then
                // DefaultGEP.
                if (!location.loc_facility.HasValue)
                {
                    if (!m_DefaultFacility.HasValue)
                    {
                        fg_Locations.Rows[index]["FacilityId"] = eBsAdditions.DefaultGEP;
                    }
                    else
                    {
                        fg_Locations.Rows[index]["FacilityId"] = m_DefaultFacility;
                    }
                }
                else
                {
                    fg_Locations.Rows[index]["FacilityId"] = location.loc_facility;
                }
                // As in the other grids, SetFacility gets the location's raw nullable facility
                // rather than the resolved id.
                fg_Locations.Rows[index]["Facility"] = SetFacility(location.loc_facility);
            }
            fg_Locations.AutoSizeCols();
            fg_Locations.ExtendLastCol = true;
            fg_Locations.Cols["object"].Visible = false;
            fg_Locations.Cols["FacilityId"].Visible = false;
            // Both hidden columns are set after the rows are filled; the object column was already
            // hidden before the loop.
            fg_Locations.AfterEdit += Fg_Locations_AfterEdit;
        }

        private void Fg_Locations_AfterEdit(object sender, RowColEventArgs e)
        {
            GenericComboBoxEx CBX = (GenericComboBoxEx)fg_Locations.Cols[e.Col].Editor;
            if (CBX == null)
            {
                return;
            }
            // Stores the combo selection, with DefaultGEP passed in, as the row's facility id.
            fg_Locations.Rows[e.Row]["FacilityId"] = CBX.GetSelected(eBsAdditions.DefaultGEP);
        }

        /// <summary>
        /// Blocks on the first location row still at DefaultGEP; otherwise updates the locations
        /// and moves on to the physicians step.
        /// </summary>
        private void btn_LocationNext_Click(object sender, EventArgs e)
        {
            lbl_LocationError.Visible = false;
            for (int i = 1; i < fg_Locations.Rows.Count; i++)
            {
                if (fg_Locations.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.DefaultGEP)
                {
                    lbl_LocationError.Visible = true;
                    return;
                }
            }
            gb_Locations.Visible = false;
            rtb_Progress.Visible = true;
            UpdateLocations();
            rtb_Progress.Visible = false;
            gb_Physicians.Visible = true;
        }

        /// <summary>
        /// Copies each row's FacilityId onto its LocationDto and marks it Dirty, logging one line
        /// per location.
        /// </summary>
        private void UpdateLocations()
        {
            rtbAdd("Updating Locations", false);
            for (int i = 1; i < fg_Locations.Rows.Count; i++)
            {
                LocationDto location = (LocationDto)fg_Locations.Rows[i]["object"];
                location.Status = eStatus.Dirty;
                location.loc_facility = fg_Locations.Rows[i]["FacilityId"].OtoInt();
                // The log line uses loc_name, while the grid's Name column was filled from
                // LocationName.
                rtbAdd("Location " + location.loc_name, false);
            }
        }

        /// <summary>
        /// Physician grid holds first and last name, address, city and state, with Facility in
        /// column 6 and FacilityId in column 7.
        /// </summary>
        private void SetUpFgPhysicians()
        {
            fg_Physicians.Rows.Count = 1;
            fg_Physicians.Cols.Count = 8;
            fg_Physicians.Cols[0].Name = "object";
            fg_Physicians.Cols[1].Name = "fname";
            fg_Physicians.Cols[2].Name = "lname";
            fg_Physicians.Cols[3].Name = "Address";
            fg_Physicians.Cols[4].Name = "City";
            fg_Physicians.Cols[5].Name = "State";
            fg_Physicians.Cols[6].Name = "Facility";
            fg_Physicians.Cols[6].Editor = GetFacilities();
            fg_Physicians.Cols[7].Name = "FacilityId";
            fg_Physicians.Rows[0]["fname"] = "First Name";
            fg_Physicians.Rows[0]["lname"] = "Last Name";
            fg_Physicians.Rows[0]["Address"] = "Address";
            fg_Physicians.Rows[0]["City"] = "City";
            fg_Physicians.Rows[0]["State"] = "State";
            fg_Physicians.Rows[0]["Facility"] = "Facility";
            fg_Physicians.Cols["object"].Visible = false;
            fg_Physicians.Cols["FacilityId"].Visible = false;

            foreach (PhysicianDto physician in PhysicianModel.Persistent)
            {
                fg_Physicians.Rows.Add();
                int index = fg_Physicians.Rows.Count - 1;
                fg_Physicians.Rows[index]["object"] = physician;
                fg_Physicians.Rows[index]["fname"] = physician.doc_fname;
                fg_Physicians.Rows[index]["lname"] = physician.doc_lname;
                fg_Physicians.Rows[index]["Address"] = physician.doc_addr1;
                fg_Physicians.Rows[index]["City"] = physician.doc_city;
                fg_Physicians.Rows[index]["State"] = physician.doc_state;
                // Same fallback chain: own facility, then m_DefaultFacility, then DefaultGEP.
                if (!physician.doc_facility.HasValue)
                {
                    if (!m_DefaultFacility.HasValue)
                    {
                        fg_Physicians.Rows[index]["FacilityId"] = eBsAdditions.DefaultGEP;
                    }
                    else
                    {
                        fg_Physicians.Rows[index]["FacilityId"] = m_DefaultFacility;
                    }
                }
                else
                {
                    fg_Physicians.Rows[index]["FacilityId"] = physician.doc_facility;
                }
                fg_Physicians.Rows[index]["Facility"] = SetFacility(physician.doc_facility);
            }
            fg_Physicians.AutoSizeCols();
            fg_Physicians.ExtendLastCol = true;
            fg_Physicians.AfterEdit += Fg_Physicians_AfterEdit;
        }

        private void Fg_Physicians_AfterEdit(object sender, RowColEventArgs e)
        {
            GenericComboBoxEx CBX = (GenericComboBoxEx)fg_Physicians.Cols[e.Col].Editor;
            if (CBX == null)
            {
                return;
            }
            // Writes the combo selection into the hidden FacilityId column that the Next check and
            // UpdatePhysicians read.
            fg_Physicians.Rows[e.Row]["FacilityId"] = CBX.GetSelected(eBsAdditions.DefaultGEP);
        }

        /// <summary>
        /// Final step in this file: blocks on any physician row still at DefaultGEP, otherwise
        /// updates the physicians and opens gb_UserStations.
        /// </summary>
        private void btn_PhysicianNext_Click(object sender, EventArgs e)
        {
            lbl_PhysicianError.Visible = false;
            for (int i = 1; i < fg_Physicians.Rows.Count; i++)
            {
                if (fg_Physicians.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.DefaultGEP)
                {
                    lbl_PhysicianError.Visible = true;
                    return;
                }
            }
            gb_Physicians.Visible = false;
            rtb_Progress.Visible = true;
            UpdatePhysicians();
            rtb_Progress.Visible = false;
            gb_UserStations.Visible = true;
        }

        /// <summary>
        /// Marks each physician Dirty and copies the row's FacilityId onto doc_facility, logging
        /// the physician's name.
        /// </summary>
        private void UpdatePhysicians()
        {
            rtbAdd("Updating Physicians", false);
            for (int i = 1; i < fg_Physicians.Rows.Count; i++)
            {
                PhysicianDto physician = (PhysicianDto)fg_Physicians.Rows[i]["object"];
                physician.Status = eStatus.Dirty;
                physician.doc_facility = fg_Physicians.Rows[i]["FacilityId"].OtoInt();
                rtbAdd("Physician " + physician.doc_fname + " " + physician.doc_lname, false);
            }
        }
    }
}
