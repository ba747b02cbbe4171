/*
 * Drives a one-page setup wizard for an xPortal client. Test opens a socket to the typed host and
 * port. The socket callbacks are marshalled onto the form through InvokeIfRequired, and a
 * successful connect reveals Next. Next stops the xPortalxEngine service and opens the xPortal
 * database. Only when that database holds no client info does it read xPortalClient_Install.ini
 * and Compendium.dat from a folder the operator picks, then write client parameters, the engine
 * module, connector settings and the compendium's reference tables. Every step is reported through
 * rtbAdd, which also logs it; Finish and Cancel end the process.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using xEngine.Framework;
using xEngine.Connector.ClientSocket;
using xPortalDbConfig;

using System.IO;

namespace xPortalInstallUI
{
    public partial class Form1 : Form, IProvideLoggerContext, IClientSocketCallback
    {
        /// <summary>
        /// Created anew on each Test click and set to null by OnSocketError; Next disconnects it if
        /// one is still held.
        /// </summary>
        ClientSocket m_ClientSocket;
        public int phase = 0;


        /// <summary>
        /// Connection defaults for the Test socket; btn_Test_Click overwrites host_name and
        /// port_number from the text boxes on every click, keeping the other entries.
        /// </summary>
        private xParamDictionary m_ClientParms = new xParamDictionary
        {
            { "host_name", "" },
            { "port_number", "0" },
            { "connect_try_count", "3" },
            { "connect_try_wait", "5" },
            { "connect_timeout", "15" },
            { "dns_timeout",     "15" },
            { "use_tls",         "true" }
        };

        /// <summary>
        /// Read only by MaxLogLevel; with "Max" here the logger runs at LL.Max.
        /// </summary>
        xParamDictionary m_params = new xParamDictionary
        {
            { "log_level", "Max" }
        };

        public ILogger m_log;
        /// <summary>
        /// The form itself, used as the control that socket callbacks marshal through.
        /// </summary>
        Form1 frmRef;
        // xPortalConfig and ConfigDb open once per process; a Next after a cancelled folder dialog,
        // a refused ini or a failed step uses the databases an earlier Next opened.
        xPortalConfig m_openedDb;
        ConfigDb m_openedXdb;

        public Form1()
        {
            InitializeComponent();
            frmRef = this;
            m_log = new Logger(this);

            phase = 0;
            // Finish takes the same spot as Next, so whichever is visible sits in the bottom-right
            // slot.
            Btn_Finish.Location = new Point(413, 388);
            Btn_Finish.Visible = false;

            // Next stays hidden until OnSocketConnected shows it, so configuration cannot start
            // before a connection test succeeds.
            Btn_Continue.Visible = false;
        }

        private void Btn_Continue_Click(object sender, EventArgs e)
        {
            // Next is only shown after a connection, but a later socket error may have dropped the
            // test socket. Any socket still held is closed before the service and databases are touched.
            m_ClientSocket?.Disconnect(true);
            // Initialize the database with the necessary client info from the INI File

            xPortalConfig m_db = null;
            xPortalClientInfo clientinfo = null;

            // With CommonApplicationData at, say, C:\ProgramData, this yields
            // C:\ProgramData\TorsaLor\xPortal\xPortal.db.
            String dbFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            "TorsaLor", "xPortal", "xPortal.db");
            m_log.Debug("Opening Db : " + dbFilePath);

            try
            {
                rtbAdd("Stopping xPortalxEngine Service");
                // The service is stopped only if installed; when absent, the wizard goes straight
                // on to the database.
                if (ServiceInstaller.ServiceIsInstalled("xPortalxEngine"))
                {
                    ServiceInstaller.StopService("xPortalxEngine");
                    rtbAdd("xPortalxEngine Service Stopped");
                }

                rtbAdd("Opening Database " + dbFilePath);
                // Opens the database once and reuses it on later clicks.
                m_db = m_openedDb ?? (m_openedDb = xPortalConfig.OpenInstance(dbFilePath));

                rtbAdd("Reading Client Information from " + dbFilePath);
                // A null result is taken as an uninitialized client and starts the ini import; any
                // other result ends in the already-initialized branch.
                clientinfo = m_db.ReadClientInfo();
            }

            catch (Exception ex)
            {
                // A failure here leaves Next visible, so the operator can retry.
                rtbAdd($"Exception: {ex.Message}", true);
                rtbAdd(ex.StackTrace);
                return;
            }

            // A client counts as initialized only once InsertClientInfo has run, which happens as
            // the last import step.
            if (clientinfo == null)
            {
                // Let the operator find the folder where the xPortalClient_Install
                // file is and check it for errors
                String folder = string.Empty;
                // Cancelling the dialog skips the import and keeps Next visible, so the operator
                // can pick again.
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    folder = folderBrowserDialog.SelectedPath;

                    try
                    {
                        // Now update the xPortal database for this client
                        rtbAdd("Reading xPortalClient_Install.ini File");
                        // A missing ini file throws here and is reported by the catch below,
                        // leaving the databases untouched.
                        string[] xLines = File.ReadAllLines(Path.Combine(folder, "xPortalClient_Install.ini"));

                        foreach (var l in xLines)
                        {
                            // Echoes every ini line to the progress box before any key is parsed.
                            rtbAdd(l ?? "");
                        }

                        // Store this information in a local structure
                        clientinfo = new xPortalClientInfo()
                        {
                            clientId = xLines.SingleOrDefault((string l) => l.StartsWith("ClientId=")).Substring("ClientId=".Length),
                            clientname = xLines.SingleOrDefault((string l) => l.StartsWith("ClientName=")).Substring("ClientName=".Length),
                            clientaddr1 = xLines.SingleOrDefault((string l) => l.StartsWith("ClientAddr1=")).Substring("ClientArrd1=".Length),
                            clientaddr2 = xLines.SingleOrDefault((string l) => l.StartsWith("ClientAddr2=")).Substring("ClientAddr2=".Length),
                            clientcity = xLines.SingleOrDefault((string l) => l.StartsWith("ClientCity=")).Substring("ClientCity=".Length),
                            clientstate = xLines.SingleOrDefault((string l) => l.StartsWith("ClientState=")).Substring("ClientState=".Length),
                            clientzip = xLines.SingleOrDefault((string l) => l.StartsWith("ClientZip=")).Substring("ClientZip=".Length)
                        };
                        // Set the clientuid in the database
                        rtbAdd("Initializing Client Guid");
                        Guid clientUid = Guid.Empty;
                        // If the ClientUID line is missing, SingleOrDefault returns null and
                        // Substring throws into the catch; the same holds for each client field
                        // above, and a key appearing twice makes SingleOrDefault throw. A present
                        // but unparsable value stops here before any parameter is written.
                        if (Guid.TryParse(xLines.SingleOrDefault((string l) => l.StartsWith("ClientUID=")).Substring("ClientUID=".Length), out clientUid))
                        {
                            m_db.updateInfoGuid(clientUid);
                            rtbAdd("Client Guid =: " + clientUid.ToString());
                        }
                        else
                        {
                            rtbAdd("Valid Client Guid Not Found", true);
                            lbl_Test.Text = "Valid Client GUID not found";
                            lbl_Test.Visible = true;
                            return;
                        }

                        // Set the mrn and visit numbers in the database
                        rtbAdd("Initializing Parameters");
                        // The xPortal module's parameters are read, changed in memory and written
                        // back together.
                        var clientparm = m_db.ReadParams("xPortal");
                        // With clientId "42" both starting_mrn and starting_visitId become
                        // "42-2000001".
                        UpdateOrCreateParam(clientparm, "starting_mrn", clientinfo.clientId + "-2000001");
                        rtbAdd("starting_mrn = " + clientinfo.clientId + "-2000001");
                        UpdateOrCreateParam(clientparm, "starting_visitId", clientinfo.clientId + "-2000001");
                        rtbAdd("starting_visit = " + clientinfo.clientId + "-2000001");
                        UpdateOrCreateParam(clientparm, "last_seq", "1");   // Force 1 since we do not have a key to recover last_seq
                        rtbAdd("last_seq = 1");
                        m_db.InsertOrReplaceParams(clientparm, "xPortal");

                        rtbAdd($"Updating xEngine ClientUid {clientUid}");

                        // set the Guid in the xEngne config
                        string xEngineDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "xPortal", "xEngine");
                        rtbAdd("Opening Database: " + xEngineDir + "\\xEngine.db");
                        // Opens the engine database once and reuses it on later clicks, like
                        // m_openedDb.
                        ConfigDb m_xdb = m_openedXdb ?? (m_openedXdb = xEngine.Framework.ConfigDb.OpenInstance(Path.Combine(xEngineDir, "xEngine.db")));
                        rtbAdd("Reading tpmxPortalClient");

                        var tpm_module = m_xdb.ReadModule("tpmxPortalClient");

                        rtbAdd("Reading Parameters for connector socket cnxPortalClient");
                        var tpm_params = m_xdb.ReadParams("connector", "socket", "cnxPortalClient");

                        foreach (var kvp in tpm_params)
                        {
                            rtbAdd("Param: " + kvp.Key + " - " + kvp.Value);
                        }

                        // Only keys already present in the connector parameters are changed; a
                        // missing host_name or port_number is not added, unlike
                        // UpdateOrCreateParam.
                        if (tpm_params.ContainsKey("host_name"))
                        {
                            rtbAdd("Updating host_name to " + tb_URL.Text);
                            tpm_params["host_name"] = tb_URL.Text;
                        }
                        if (tpm_params.ContainsKey("port_number"))
                        {
                            rtbAdd("Updating port_number to " + tb_Port.Text);
                            tpm_params["port_number"] = tb_Port.Text;
                        }

                        // The engine module takes the same Guid written to the xPortal database by
                        // updateInfoGuid.
                        tpm_module.module_uid = clientUid;

                        rtbAdd("Updating tpmxPortalClient UID to: " + tpm_module.module_uid.ToString());
                        m_xdb.InsertOrReplaceModule(tpm_module);
                        // Saves the connector parameters under the connector name cnxPortalClient.
                        m_xdb.InsertOrReplaceParams(tpm_params, "cnxPortalClient");

                        // Runs only after the engine config is saved. A false result is turned
                        // into an exception, so the client info, the success message and Finish
                        // button are skipped.
                        if (!UpdateConfiguration(m_db, folder))
                        {
                            throw new Exception("Failed to Update Configuration");
                        }

                        // Update the clientinfo in the database, last, so that a failed step
                        // above leaves none and a later run is not taken as already initialized.
                        rtbAdd("Updating Client Information");
                        m_db.InsertClientInfo(clientinfo);
                    }
                    catch (Exception ex)
                    {
                        rtbAdd("Exception: " + ex.Message + "\n" + ex.StackTrace, true);
                        return;
                    }
                    // Reached only when every step in the try succeeded; Next and Cancel give way
                    // to Finish.
                    rtbAdd("The Xportal Client has been successfully initialized");
                    Btn_Continue.Visible = false;
                    Btn_Finish.Visible = true;
                    Btn_Cancel.Visible = false;
                }
                else
                {
                    // Passed as non-error, so the line is not coloured red.
                    rtbAdd("A Valid xPortalClient_Install.ini was not selected", false);
                    lbl_Test.Visible = true;
                }

            }
            else
            {
                // Leaves only Cancel, so an initialized client cannot be configured again from
                // this form.
                Btn_Continue.Visible = false;
                Btn_Finish.Visible = false;
                Btn_Cancel.Visible = true;
                rtbAdd("This xPortal Client has already been initialized", true);
            }
        }

        /// <summary>
        /// Adds the key when absent and overwrites it otherwise, so repeated runs never throw on a
        /// duplicate key.
        /// </summary>
        private void UpdateOrCreateParam(xParamDictionary param, String key, String value)
        {
            if (param.ContainsKey(key) == false)
            {
                param.Add(key, value);
            }
            else
            {
                param[key] = value;
            }
        }

        /// <summary>
        /// Loads the compendium's reference data into the xPortal database. It returns false only
        /// when an exception is raised, and true when the status is not SUCCESS, although nothing
        /// is then written.
        /// </summary>
        public Boolean UpdateConfiguration(xPortalConfig m_db, String folder)
        {
            try
            {
                /// Read the compendium
                rtbAdd("Reading Client Compendium");
                // A missing Compendium.dat throws here, so the caller rolls back nothing but stops
                // before writing client info.
                byte[] bytes = File.ReadAllBytes(Path.Combine(folder, "Compendium.dat"));
                PacketBuffer buffer = new PacketBuffer(bytes);
                // The message is decoded as an xwmInfoResponse from a buffer that starts at offset
                // 5 of the file bytes.
                xwmInfoResponse p = (xwmInfoResponse)xWireMessageBase.Deserialize(kvMessageType.xwmInfoResponse, new PacketBuffer(bytes, 5));

                // Every write below depends on SUCCESS; is_initialized is set only after all
                // tables load.
                if (p.StatusCode == kvStatusCode.SUCCESS)
                {
                    rtbAdd("Initializing Tests");
                    foreach (var i in p.OrderableTests)
                    {
                        // Tests without an order code are skipped rather than stored.
                        if (string.IsNullOrEmpty(i.orderCode)) continue;
                        var ts = new xPortalSysTests
                        {
                            ts_code = i.orderCode,
                            ts_name = i.orderName,
                            ts_container = i.orderContainer,
                            ts_instructions = i.orderInstructions,
                            ts_order = Convert.ToInt32(i.orderOrder)
                        };
                        // Insert-or-update keyed by the record's own key, so rerunning with the
                        // same compendium does not duplicate tests.
                        m_db.InsertOrUpdateSysTest(ts);
                    }

                    rtbAdd("Initializing Billing Types");
                    foreach (var b in p.BillingType)
                    {
                        var bt = new xPortalBillingType
                        {
                            code = b.code,
                            desc = b.desc
                        };
                        m_db.InsertOrUpdateBillingType(bt);
                    }

                    rtbAdd("Initializing ICD Codes");
                    foreach (var ic in p.Icd)
                    {
                        var icd = new xPortalIcd
                        {
                            icd_code = ic.code,
                            icd_desc = ic.desc
                        };
                        m_db.InsertOrUpdateIcd(icd);
                    }

                    rtbAdd("Initializing Medications");
                    foreach (var m in p.medications)
                    {
                        var med = new xMedications
                        {
                            med_name = m
                        };
                        m_db.InsertOrUpdateMedications(med);
                    }

                    rtbAdd("Initializing Races");
                    foreach (var r in p.Races)
                    {
                        var race = new xRace
                        {
                            sr_code = r.code,
                            sr_desc = r.desc,
                            sr_type = r.type
                        };
                        m_db.InsertOrUpdateRace(race);
                    }

                    rtbAdd("Initializing Relationships");
                    foreach (var rl in p.Relationships)
                    {
                        var rel = new xRelationships
                        {
                            code = rl
                        };
                        m_db.InsertOrUpdateRelationship(rel);
                    }

                    rtbAdd("Initializing Authorized Physicians");
                    foreach (var rp in p.AuthorizedPhysicians)
                    {
                        // Existing physicians are looked up by id so local rows are updated rather
                        // than duplicated.
                        var phy = m_db.ReadPhysician(rp.physicianId, false);

                        // New physicians are added enabled with their code; the NPI is stored in
                        // physician_upin.
                        if (phy == null)
                        {
                            var xrp = new xportalphysicians
                            {
                                enabled = true,
                                physician_code = rp.physicianCode,
                                physician_lname = rp.physicianLastName,
                                physician_fname = rp.physicianFirstName,
                                physician_mname = rp.physicianMiddle,
                                physician_upin = rp.physicianNPI,
                                physician_id = rp.physicianId
                            };
                            m_db.InsertOrUpdatePhysicians(xrp);
                        }
                        else
                        {
                            // For an existing physician only the names and NPI change; its code
                            // and enabled flag keep their local values.
                            phy.physician_lname = rp.physicianLastName;
                            phy.physician_fname = rp.physicianFirstName;
                            phy.physician_mname = rp.physicianMiddle;
                            phy.physician_upin = rp.physicianNPI;
                            m_db.InsertOrUpdatePhysicians(phy);
                        }
                    }

                    rtbAdd("Inizializing Required Fields");
                    // Required fields are cleared first, so after this loop the table holds
                    // exactly the compendium's list.
                    m_db.DropRequiredFields();
                    foreach (var f in p.requiredFields)
                    {
                        var reqfield = new Requiredfields
                        {
                            fdefault = f.fdefault,
                            frequired = f.frequired,
                            ftag = f.ftag
                        };
                        m_db.InsertOrUpdateRequiredFields(reqfield);
                    }

                    // Written last, so a failure in any earlier table leaves is_initialized unset.
                    xportalparam param = new xportalparam
                    {
                        module_name = "xPortal",
                        name = "is_initialized",
                        value = "true"
                    };
                    m_db.InsertOrReplaceParam(param);
                }
            }
            catch (Exception ex)
            {
                rtbAdd($"Exception: {ex.Message}", true);
                rtbAdd(ex.StackTrace);
                // The caller turns false into an exception, skipping InsertClientInfo and the
                // success message.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends a line to the progress box, red when error_ is set, and writes the same text to
        /// the debug log.
        /// </summary>
        private void rtbAdd(String text_, Boolean error_ = false, Boolean newline = true)
        {
            if (error_) rtb_progress.SelectionColor = Color.Red;
            rtb_progress.AppendText(text_);
            if (newline) rtb_progress.AppendText(Environment.NewLine);
            // Scrolling and Refresh let each line appear at once while Next runs its long steps on
            // the UI thread.
            rtb_progress.ScrollToCaret();
            rtb_progress.Refresh();
            m_log.Debug(text_);
        }

        /// <summary>
        /// Each click clears the progress box and starts a new socket; the result arrives through
        /// the IClientSocketCallback methods below.
        /// </summary>
        private void btn_Test_Click(object sender, EventArgs e)
        {
            rtb_progress.Clear();
            rtbAdd("Testing connectivity to your xLab");
            m_ClientSocket = new ClientSocket(this, m_log);

            m_ClientParms["host_name"] = tb_URL.Text;
            m_ClientParms["port_number"] = tb_Port.Text;

            ClientSocketParams xClientSocketParams = new ClientSocketParams(m_ClientParms);

            // A null IpAddress means the text is a host name; ResolveHost runs first and
            // OnDnsQueryComplete then connects.
            if (xClientSocketParams.IpAddress != null)
            {
                m_ClientSocket.Connect(xClientSocketParams);
            }
            else
            {
                m_ClientSocket.ResolveHost(xClientSocketParams);
            }
        }

        /// <summary>
        /// Ends the process with exit code 1, which sets it apart from Finish's 0.
        /// </summary>
        private void Btn_Cancel_Click(object sender, EventArgs e)
        {
            System.Environment.Exit(1);
        }

        /// <summary>
        /// Shown only after a successful import, so exit code 0 marks a finished configuration.
        /// </summary>
        private void Btn_Finish_Click(object sender, EventArgs e)
        {
            System.Environment.Exit(0);
        }

        #region IClientSocketCallback implementation

        /// <summary>
        /// Callbacks may come from a socket thread, so every form update goes through
        /// InvokeIfRequired.
        /// </summary>
        void IClientSocketCallback.OnSocketError(eTransportError error, string message)
        {
            frmRef.InvokeIfRequired(code => {
                rtbAdd("Failed to Connect to xLab. Error: " + error.ToString(), true);
                rtbAdd("Error Message: " + message);
                // Dropping the socket lets Next skip the disconnect, and the next Test click
                // creates a fresh one.
                m_ClientSocket = null;
            });
        }

        void IClientSocketCallback.OnDnsQueryComplete(ClientSocketParams socketParams)
        {
            frmRef.InvokeIfRequired(code =>
            {
                rtbAdd("Connecting to: " + tb_URL.Text + ", (IP: " + socketParams.IpAddress.ToString() + ")");
            });

            // Connects outside the marshalled block, so the connect request starts from the
            // callback's own thread.
            m_ClientSocket.Connect(socketParams);
        }

        void IClientSocketCallback.OnSocketConnected(ClientSocketParams socketParams)
        {
            frmRef.InvokeIfRequired(code =>
            {
                rtbAdd("Successfully Connected");
                // Next is both shown and enabled here, the only place it becomes usable.
                Btn_Continue.Visible = true;
                Btn_Continue.Enabled = true;
            });
        }

        void IClientSocketCallback.OnSocketClosed()
        {
            frmRef.InvokeIfRequired(code =>
            {
                rtbAdd("Connection closed");
            });
        }

        /// <summary>
        /// The payload is only acknowledged in the progress box; the contents are not read.
        /// </summary>
        void IClientSocketCallback.OnDataReceived(byte[] data, int length)
        {
            PacketBuffer p = new PacketBuffer(data, 0, length);

            frmRef.InvokeIfRequired(code =>
            {
                rtbAdd("Data Received");
            });
        }

        void IClientSocketCallback.OnPacketSent(Guid packetUid)
        {
            frmRef.InvokeIfRequired(code =>
            {
                rtbAdd("Data Sent");
            });
        }

        #endregion

        /// <summary>
        /// Supplied to the logger built in the constructor through IProvideLoggerContext.
        /// </summary>
        public string CallerName
        {
            get { return "xPortal"; }
        }

        public string LogDirectory
        {
            get { return "xPortal"; }
        }

        /// <summary>
        /// Maps the log_level name to an LL value; "Info" gives LL.Information, and any unknown
        /// name keeps the LL.Max default.
        /// </summary>
        LL IProvideLoggerContext.MaxLogLevel
        {
            get
            {
                // Construct our required logging level from our params dictionary
                LL maxloglevel = LL.Max;
                // A missing log_level falls back to "Max".
                switch (m_params.ParamString("log_level", "Max"))
                {
                    case "None": maxloglevel = LL.None; break;
                    case "Error": maxloglevel = LL.Error; break;
                    case "Warning": maxloglevel = LL.Warning; break;
                    case "Info": maxloglevel = LL.Information; break;
                    case "Debug": maxloglevel = LL.Debug; break;
                    case "Debug1": maxloglevel = LL.Debug1; break;
                    case "Debug2": maxloglevel = LL.Debug2; break;
                    case "Debug3": maxloglevel = LL.Debug3; break;
                    case "Debug4": maxloglevel = LL.Debug4; break;
                    case "Max": maxloglevel = LL.Max; break;
                    default: break;
                }
                return maxloglevel;
            }
        }
    }
}
