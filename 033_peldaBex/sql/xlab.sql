-- The LIS database, in its plainest form: the tables and columns that peldaBex reads and writes.
-- Load it into an empty database, e.g. mysql -h127.0.0.1 -ulis -plis xlab < 033_peldaBex/sql/xlab.sql

-- Reference data loaded by BuildPersistent.ReadAllPersistent(), one cache per model; a row whose
-- lastmodified is NULL or not older than the cache's watermark is read again on each refresh.

-- SysParamsModel: per-facility settings (facility -3 is the default set).
CREATE TABLE sysparms (
    sys_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    sys_type int,
    sys_key varchar(64),
    sys_field varchar(64),
    sys_string text,
    sys_int int,
    sys_decimal decimal(18,4),
    sys_bool tinyint(1),
    facility int,
    lastmodified datetime
);

-- ParamSysModel: report and module parameters.
CREATE TABLE paramsys (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    `type` varchar(64),
    `key` varchar(64),
    `value` text,
    report varchar(128),
    description varchar(255),
    facility int,
    lastmodified datetime
);

-- PmParmsModel
CREATE TABLE params (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    module varchar(64),
    name varchar(64),
    `value` text,
    description varchar(255),
    facility int,
    lastmodified datetime
);

-- ResultTypeModel (joined by ResultsModel and InstrumentModel).
CREATE TABLE resulttypesstatic (
    rts_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    rts_code varchar(16),
    rts_name varchar(64),
    rts_enabled tinyint(1)
);

-- FacilityModel
CREATE TABLE facilities (
    fid int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    fcode varchar(16),
    fname varchar(64),
    faddr1 varchar(64),
    faddr2 varchar(64),
    fcity varchar(32),
    fstate varchar(16),
    fzip varchar(16),
    fphone varchar(32),
    ffax varchar(32),
    femail varchar(64),
    fmedicaldir varchar(64),
    flabdirector varchar(64),
    fobs tinyint(1),
    ftype int,
    fdirectortitle varchar(32),
    fdirlastname varchar(64),
    fdirfirstname varchar(64),
    fdirinitial varchar(8),
    fclianumber varchar(32),
    fmnemonic varchar(16),
    lastmodified datetime
);

-- CommonLabModel
CREATE TABLE commonlab (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Facility int,
    Test int,
    lastmodified datetime
);

-- IcdModel
CREATE TABLE icd (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    icd_code varchar(16),
    icd_desc varchar(255),
    lastmodified datetime
);

-- FaxReceipentModel
CREATE TABLE faxrecipients (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    fname varchar(64),
    lname varchar(64),
    company varchar(64),
    faxnumber varchar(32),
    facility int,
    lastmodified datetime
);

-- SampleTypeModel
CREATE TABLE sampletype (
    st_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    st_code varchar(16),
    st_desc varchar(64),
    lastmodified datetime
);

-- ContainerModel (cs_type is a sampletype.st_idx).
CREATE TABLE containerstatic (
    cs_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    cs_code varchar(16),
    cs_name varchar(64),
    cs_notes varchar(255),
    cs_type int,
    cs_volume decimal(12,4),
    cs_labels int,
    lastmodified datetime
);

-- ClientModel and UserStationModel: the workstations (clients) of the application.
CREATE TABLE xclient (
    xclient_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    xclient_guid varchar(64),
    xclient_name varchar(64),
    xclient_code varchar(16),
    xclient_dtcreated datetime,
    xclient_labelprinter varchar(128),
    xclient_flags int,
    xclient_printer varchar(128),
    xclient_facility int,
    lastmodified datetime
);

-- ResultsModel: results (rs_type is a TestModel.eResultTypes value and a resulttypesstatic.rts_id).
CREATE TABLE resultstatic (
    rs_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    rs_code varchar(16),
    rs_name varchar(64),
    rs_units varchar(32),
    rs_type int,
    rs_dp int,
    rs_techrnglow decimal(18,4),
    rs_techrnghigh decimal(18,4),
    rs_urid varchar(64),
    rs_loinc varchar(16),
    rs_class int,
    rs_alpharange varchar(255),
    rs_resultrequired tinyint(1),
    lastmodified datetime
);

-- Numeric reference ranges, delta ranges, threshold limits and calculations of a result.
CREATE TABLE refrngnum (
    refrng_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    refrng_rsid int,
    refrng_criticallow decimal(18,4),
    refrng_criticalhigh decimal(18,4),
    refrng_sex varchar(8),
    refrng_agelow int,
    refrng_agehigh int,
    refrng_low decimal(18,4),
    refrng_high decimal(18,4),
    refrng_species int,
    refrng_dev int
);

-- The numeric reference ranges of a result, as PatientHelper.calcRefRange reads them.
CREATE TABLE xrsref (
    x_rs int,
    x_refrng int
);

CREATE TABLE deltarng (
    delta_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    delta_rsid int,
    delta_agelow int,
    delta_agehigh int,
    delta_sex varchar(8),
    delta_rnga decimal(18,4),
    delta_rngb decimal(18,4),
    delta_typea varchar(16),
    delta_typeb varchar(16),
    delta_species int,
    delta_facility int
);

CREATE TABLE limitcutoffvalues (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    rsid int,
    devid int,
    sampletype int,
    cutoff decimal(18,4),
    upperlimit decimal(18,4)
);

CREATE TABLE calcustatic (
    calc_rsid int NOT NULL PRIMARY KEY,
    calc_calc text
);

-- Alpha results and their links to results (xrsars).
CREATE TABLE alpharesultstatic (
    ars_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ars_code varchar(16),
    ars_desc varchar(255),
    ars_flag int,
    facility int
);

CREATE TABLE xrsars (
    x_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_rsid int,
    x_arsid int,
    x_flagid int,
    x_devid int
);

-- OETestModel: orderable tests.
CREATE TABLE xoets (
    xoe_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    xoe_tscode varchar(16),
    xoe_order int,
    xoe_facility int,
    lastmodified datetime
);

-- TestModel: tests and their results (xtsrs).
CREATE TABLE teststatic (
    ts_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ts_code varchar(16),
    ts_name varchar(64),
    ts_type int,
    ts_volume decimal(12,4),
    ts_primarycontainer int,
    ts_alqcontainer int,
    ts_confidential tinyint(1),
    ts_cpt varchar(32),
    ts_billcode varchar(32),
    ts_uid varchar(64),
    ts_loinc varchar(16),
    ts_noreport tinyint(1),
    ts_note text,
    ts_lastmodified datetime
);

CREATE TABLE xtsrs (
    x_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_ts int,
    x_rs int
);

-- PanelModel: panels and their tests.
CREATE TABLE panels (
    pan_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    pan_code varchar(16),
    pan_name varchar(64),
    pan_cpt varchar(32),
    pan_loinc varchar(16),
    pan_uid varchar(64),
    facility int,
    lastmodified datetime
);

CREATE TABLE xpantotest (
    x_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_panid int,
    x_testid int
);

-- LocationModel
CREATE TABLE locations (
    loc_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    loc_code varchar(16),
    loc_name varchar(64),
    loc_addr1 varchar(64),
    loc_addr2 varchar(64),
    loc_city varchar(32),
    loc_state varchar(16),
    loc_zip varchar(16),
    loc_country varchar(32),
    loc_phone varchar(32),
    loc_fax varchar(32),
    loc_faxvalidate tinyint(1),
    loc_email varchar(64),
    loc_password varchar(64),
    loc_guid varchar(64),
    loc_facility int,
    lastModified datetime
);

-- PhysicianModel: physicians and the locations they work at (phytolocs).
CREATE TABLE physicians (
    doc_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    doc_code varchar(16),
    doc_prefix varchar(16),
    doc_fname varchar(64),
    doc_middlename varchar(64),
    doc_lname varchar(64),
    doc_suffix varchar(16),
    doc_addr1 varchar(64),
    doc_addr2 varchar(64),
    doc_city varchar(32),
    doc_state varchar(16),
    doc_zip varchar(16),
    doc_country varchar(32),
    doc_phone varchar(32),
    doc_fax varchar(32),
    doc_faxvalidate tinyint(1),
    doc_email varchar(64),
    doc_upin varchar(32),
    doc_password varchar(64),
    doc_location int,
    doc_practice varchar(64),
    doc_facility int,
    lastModified datetime
);

CREATE TABLE phytolocs (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    docId int,
    locId int
);

-- DeviceModel: every device (instrument, host, printer, fax ...), typed by kvDeviceType.
CREATE TABLE devices (
    dev_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    dev_guid varchar(64),
    dev_alias varchar(64),
    dev_name varchar(64),
    dev_parent varchar(64),
    dev_status int,
    dev_type int,
    dev_location int,
    dev_dir int,
    dev_facility int,
    lastmodified datetime
);

-- ReportPrinterModel, LabelPrinterModel, FaxPrinterModel and the physicians/locations they serve.
CREATE TABLE reportprinters (
    rpd_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    rpd_devid int,
    rpd_auto tinyint(1),
    rpd_flags int,
    rpd_dt datetime,
    rpd_regname varchar(128),
    rpd_regvalue varchar(255),
    rpd_regset tinyint(1),
    rpd_online tinyint(1),
    lastmodified datetime
);

CREATE TABLE xrptodocloc (
    xdl_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    xdl_rpid int,
    xdl_type int,
    xdl_dlid int
);

CREATE TABLE labels (
    lpd_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    lpd_devid int,
    lpd_model varchar(64),
    lastmodified datetime
);

CREATE TABLE xltodocloc (
    xlp_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    xlp_lpid int,
    xlp_type int,
    xlp_dlid int
);

CREATE TABLE faxes (
    fax_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    fax_devid int,
    fax_auto tinyint(1),
    fax_flags int,
    fax_port varchar(64),
    fax_dt datetime,
    lastmodified datetime
);

CREATE TABLE xfptodocloc (
    xdlf_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    xdlf_fpid int,
    xdlf_type int,
    xdif_dlid int
);

-- HostModel: hosts (interfaces), their parameters and their code maps.
CREATE TABLE hosts (
    host_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    host_devid int,
    host_type int,
    host_dir int,
    host_group varchar(64),
    host_attributes int,
    host_auto tinyint(1),
    host_dt datetime,
    lastmodified datetime
);

CREATE TABLE hostparam (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    param_host int NOT NULL,
    param_key varchar(64),
    param_Value varchar(255)
);

CREATE TABLE hostparameters (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    hostparmhostid int NOT NULL,
    hostparmencoding varchar(32),
    hostparmsendapp varchar(64),
    hostparmsendfacility varchar(64),
    hostparmrecapp varchar(64),
    hostparmrecfacility varchar(64),
    hostparmtest varchar(16),
    hostparmack tinyint(1),
    hostparmconnection int,
    hostparmpath varchar(255),
    hostparmnametype int,
    hostparmexttype int,
    hostparmextname varchar(64),
    hostparmip varchar(64),
    hostparmport varchar(16),
    hostparmorc tinyint(1),
    hostparmAttrib int,
    hostparmLastName int,
    hostparmFirstName int,
    hostparmlabel int
);

CREATE TABLE hxorder (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    hxo_host int NOT NULL,
    hxo_tsid int,
    hxo_code varchar(32),
    hxo_order int
);

CREATE TABLE hxresults (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    hxr_host int NOT NULL,
    hxr_rsid int,
    hxr_code varchar(32),
    hxr_order int
);

CREATE TABLE hxpanel (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    hxp_host int NOT NULL,
    hxp_pid int,
    hxp_code varchar(32),
    hxp_order int
);

CREATE TABLE hxdoctors (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    hxd_host int NOT NULL,
    hxd_docid int,
    hxd_code varchar(32)
);

CREATE TABLE hxlocations (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    host int NOT NULL,
    locid int,
    code varchar(32)
);

CREATE TABLE hxraces (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    host int NOT NULL,
    raceid int,
    code varchar(32)
);

CREATE TABLE hxtech (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    hxt_host int NOT NULL,
    hxt_UID int,
    hxt_code varchar(32)
);

CREATE TABLE hxrelationship (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    hxrel_host int NOT NULL,
    hxrel_relid int,
    hxrel_code varchar(32)
);

-- EmailServerModel and EmailModel
CREATE TABLE emailserver (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    device_id int,
    name varchar(64),
    emailaddress varchar(128),
    server varchar(128),
    port int,
    username varchar(128),
    password varchar(128),
    `ssl` tinyint(1),
    lastmodified datetime
);

CREATE TABLE email (
    email_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    email_to varchar(255),
    email_status int,
    email_message text,
    email_facility int,
    email_devid int,
    email_attributes int,
    email_auto tinyint(1),
    email_dt datetime
);

-- EmailLogModel and eMailHelper's mail log: one row per mail sent or failed.
CREATE TABLE emaillog (
    email_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    email_to varchar(255),
    email_status int,
    email_message text,
    email_facility int
);

-- InstrumentModel: instruments and their test and result codes (equates).
CREATE TABLE instruments (
    inst_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    inst_devid int,
    inst_type int,
    inst_wstype int,
    inst_referenceby int,
    inst_attributes int,
    lastmodified datetime
);

CREATE TABLE testequate (
    teid int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    instid int,
    tsid int,
    icode varchar(32),
    download tinyint(1)
);

CREATE TABLE resultequate (
    reid int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    instid int,
    rsid int,
    icode varchar(32),
    download tinyint(1)
);

-- UserModel and GroupModel: users, groups, and the menu items a group may use.
CREATE TABLE users (
    UID int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ucode varchar(16),
    UFname varchar(64),
    ULname varchar(64),
    ULogin varchar(64),
    UPassword varchar(255),
    UPermission varchar(255),
    UType int,
    USignPass varchar(255),
    USignature varchar(255),
    ugroup int,
    ustartup int,
    clientUid varchar(64),
    facility int,
    lastmodified datetime
);

CREATE TABLE groups (
    grp_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    grp_name varchar(64),
    grp_permissions int,
    lastmodified datetime
);

CREATE TABLE xgrptomenu (
    x_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_grp int,
    x_menu int
);

-- MenuModel: the main menu; m_FormID names the workstation an item opens.
CREATE TABLE mainmenu (
    m_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    m_Item varchar(64),
    m_Text varchar(64),
    m_Tag varchar(64),
    m_Parent int,
    m_device varchar(64),
    m_FormID int,
    m_Type varchar(16),
    lastmodified datetime
);

-- PrintOrderModel: report print orders of tests (xtspo) and of their results (xrspr).
CREATE TABLE printorder (
    po_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    po_name varchar(64),
    facility int,
    lastmodified datetime
);

CREATE TABLE xtspo (
    x_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_pid int,
    x_pts int,
    x_ptsorder int
);

CREATE TABLE xrspr (
    x_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_poid int,
    x_tspid int,
    x_rs int,
    x_rsord int
);

-- WorkstationModel: workstations, their tests and their results.
CREATE TABLE workstations (
    w_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    w_code varchar(16),
    w_name varchar(64),
    w_instrument int,
    w_type int,
    w_status int,
    w_facility int,
    w_download tinyint(1),
    w_sampletype int,
    w_referenceby int,
    lastmodified datetime
);

CREATE TABLE xref_wstotest (
    x_wstotestid int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_wid int,
    x_testid int
);

CREATE TABLE xwsres (
    x_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_wid int,
    x_rsid int
);

-- VisitTypeModel
CREATE TABLE visittypestatic (
    vt_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    vt_code varchar(16),
    vt_desc varchar(64),
    lastmodified datetime
);

-- SpecimenValidityModel: specimen validity results and their interpretation ranges.
CREATE TABLE drugspecimenvalidity (
    dsv_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    dsv_rsid int,
    lastmodified datetime
);

CREATE TABLE drugspecimeninterp (
    dsvi_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    dsvi_dsv_idx int,
    dsvi_rnglow decimal(18,4),
    dsvi_rnghigh decimal(18,4),
    dsvi_comment varchar(255)
);

-- ResultFlagModel
CREATE TABLE flagstatic (
    rfs_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    rfs_code varchar(16),
    rfs_description varchar(64),
    rfs_disp varchar(16),
    rfs_composit varchar(16),
    facility int,
    lastmodified datetime
);

-- RelationshipModel
CREATE TABLE relationships (
    rel_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    rel_code varchar(64),
    rel_codecode varchar(16),
    lastmodified datetime
);

-- ReflexModel: reflex scripts.
CREATE TABLE reflex (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    name varchar(64),
    script text,
    facility int,
    lastmodified datetime
);

-- RaceSpeciesModel
CREATE TABLE racestatic (
    sr_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    sr_code varchar(16),
    sr_desc varchar(64),
    sr_type int,
    lastmodified datetime
);

-- Pain management: drug families, their order, drugs (PainManagementModel) and medications.
CREATE TABLE drugfamily (
    drgf_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    drgf_name varchar(64),
    drgf_order int
);

CREATE TABLE drugorder (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    class_idx int,
    metabolite_idx int,
    `order` int
);

CREATE TABLE drugstatic (
    sdrug_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    sdrug_rsid int,
    sdrug_detectionwin varchar(64),
    sdrug_noana_rx varchar(255),
    sdrug_norx_ana varchar(255),
    sdrug_drgf_idx int,
    sdrug_isparent tinyint(1),
    sdrug_hrs int,
    sdrug_dectrnglow int,
    sdrug_dectrnghigh int,
    sdrug_order int,
    lastmodified datetime
);

CREATE TABLE medication (
    pmed_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    pmed_name varchar(64),
    pmed_class int,
    pmed_all tinyint(1),
    lastmodified datetime
);

CREATE TABLE xmedtomet (
    med int,
    met int
);

-- LabelScriptModel
CREATE TABLE lblscript (
    lbl_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    lbl_name varchar(64),
    lbl_model varchar(64),
    lbl_inst int,
    lbl_script text,
    lbl_facility int,
    lastmodified datetime
);

-- InterpCommentModel
CREATE TABLE interpcomments (
    ic_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ic_name varchar(64),
    ic_script text,
    ic_text text,
    ic_rsid int,
    ic_facility int,
    lastmodified datetime
);

-- BillingTypeModel
CREATE TABLE billingtype (
    bt_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    bt_code varchar(16),
    bt_description varchar(64),
    lastmodified datetime
);

-- DefaultsModel: entry-screen defaults.
CREATE TABLE defaults (
    def_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    def_group varchar(64),
    def_name varchar(64),
    def_field varchar(64),
    def_type varchar(16),
    def_ptype varchar(16),
    def_labletext varchar(128),
    def_errortext varchar(255),
    def_value varchar(255),
    def_dvalue varchar(255),
    def_order int,
    def_required tinyint(1),
    def_visable tinyint(1),
    def_facility int
);

-- InsuranceCompanyModel
CREATE TABLE insurance (
    ins_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ins_name varchar(64),
    ins_addr1 varchar(64),
    ins_addr2 varchar(64),
    ins_city varchar(32),
    ins_state varchar(16),
    ins_zip varchar(16),
    ins_phone varchar(32),
    ins_fax varchar(32),
    ins_contact varchar(64),
    ins_billtype int,
    ins_carriercode varchar(32),
    lastmodified datetime
);

-- FeeScheduleModel
CREATE TABLE feeschedule (
    bs_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    bs_billtype int,
    bs_item int,
    bs_itemtype int,
    bs_cost decimal(12,2),
    bs_price decimal(12,2),
    bs_workload varchar(32),
    bs_facility int,
    lastmodified datetime
);

-- Quality control: materials, definitions, cup maps, Westgard rules and their assignment.
CREATE TABLE qcmaterial (
    qcm_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    qcm_name varchar(64),
    qcm_lotno varchar(32),
    qcm_dtstart datetime,
    qcm_dtend datetime,
    facility int,
    lastmodified datetime
);

CREATE TABLE qcdef (
    qcd_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    qcd_qcmid int,
    qcd_rsid int,
    qcd_instid int,
    qcd_wid int,
    qcd_mean varchar(32),
    qcd_2sd varchar(32),
    qcd_amean varchar(32),
    qcd_a2sd varchar(32),
    qcd_dp int,
    lastmodified datetime
);

CREATE TABLE qcmap (
    qcmap_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    qcmap_instid int,
    qcmap_cupl varchar(16),
    qcmap_cuph varchar(16),
    qcmap_qcmid int,
    lastmodified datetime
);

CREATE TABLE wgrules (
    wg_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    wg_code varchar(16),
    wg_desc varchar(255)
);

CREATE TABLE qcwestgard (
    qcw_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    qcw_wgid int,
    qcw_instid int,
    qcw_qcmid int,
    lastmodified datetime
);

-- Patients, visits, samples and what hangs on them: read by PatientModel.Read and SampleModel.Read
-- (one join over all of these) and written by their InsertOrUpdate.
CREATE TABLE patient (
    pt_mrn varchar(32) NOT NULL PRIMARY KEY,
    pt_ssn varchar(16),
    pt_emrmrn varchar(32),
    pt_fname varchar(64),
    pt_lname varchar(64),
    pt_mi varchar(8),
    pt_sex varchar(8),
    pt_dob datetime,
    pt_tob datetime,
    pt_dtcreate datetime,
    pt_createby int,
    pt_addr1 varchar(64),
    pt_addr2 varchar(64),
    pt_city varchar(32),
    pt_city2 varchar(32),
    pt_state varchar(16),
    pt_zip varchar(16),
    pt_country varchar(32),
    pt_hphone varchar(32),
    pt_wphone varchar(32),
    pt_email varchar(64),
    pt_cell varchar(32),
    pt_race int,
    pt_species int,
    pt_comments text,
    pt_maidenname varchar(64),
    pt_primaryphysician int,
    pt_primarylocation int,
    pt_placermrn varchar(32),
    pt_fillermrn varchar(32),
    pt_facility int
);

CREATE TABLE visit (
    v_id varchar(32) NOT NULL PRIMARY KEY,
    v_ptmrn varchar(32),
    v_type int,
    v_dtadmit datetime,
    v_emr varchar(32),
    v_ward varchar(32),
    v_room varchar(32),
    v_heightunits varchar(8),
    v_height decimal(12,4),
    v_weightunits varchar(8),
    v_weight decimal(12,4),
    v_billtype int,
    v_placerVisit varchar(32)
);

-- Guarantor (g), primary (p) and secondary (s) insurance of a visit.
CREATE TABLE visitins (
    vins_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    vins_vid varchar(32),
    vins_glname varchar(64),
    vins_gfname varchar(64),
    vins_gmi varchar(8),
    vins_gaddr1 varchar(64),
    vins_gaddr2 varchar(64),
    vins_gcity varchar(32),
    vins_gcity2 varchar(32),
    vins_gstate varchar(16),
    vins_gcountry varchar(32),
    vins_gzip varchar(16),
    vins_grelationship int,
    vins_workmanscomp tinyint(1),
    vins_pinsurance int,
    vins_pgroup varchar(32),
    vins_pplancode varchar(32),
    vins_ppolicy varchar(32),
    vins_plname varchar(64),
    vins_pfname varchar(64),
    vins_pmi varchar(8),
    vins_prelationship int,
    vins_sinsurance int,
    vins_sgroup varchar(32),
    vins_splancode varchar(32),
    vins_spolicy varchar(32),
    vins_slname varchar(64),
    vins_sfname varchar(64),
    vins_smi varchar(8),
    vins_srelationship int
);

CREATE TABLE samples (
    s_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    s_accno varchar(32),
    s_visit varchar(32),
    s_dtcreate datetime,
    s_bycreated int,
    s_dtordered datetime,
    s_byordered int,
    s_dtcollected datetime,
    s_bycollected int,
    s_collected tinyint(1),
    s_dtreceived datetime,
    s_byreceived int,
    s_fasting tinyint(1),
    s_fastinghrs decimal(8,2),
    s_orderphysician int,
    s_orderlocation int,
    s_vol decimal(12,4),
    s_volunit varchar(8),
    s_comments text,
    s_status varchar(8),
    s_billed tinyint(1),
    s_dtbilled datetime,
    s_placersample varchar(32),
    s_fillersample varchar(32),
    s_hostid int,
    s_clientUid varchar(64),
    s_reviewed tinyint(1),
    s_dtreviewed datetime,
    s_reviewedby int,
    s_msh4 varchar(64)
);

-- Copies of a sample's report go to these physicians.
CREATE TABLE xsamptodoc (
    x_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_sid int,
    x_docid int
);

-- Output (report) lists of samples and of orders, per device.
CREATE TABLE soutlist (
    so_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    so_sid int,
    so_devid int,
    so_dt datetime,
    so_outtype int,
    so_rpttype int
);

CREATE TABLE orders (
    o_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    o_sid int,
    o_vid varchar(32),
    o_testid int,
    o_containerid int,
    o_status varchar(8),
    o_dtordered datetime,
    o_orderedby int,
    o_collected tinyint(1),
    o_dtcollected datetime,
    o_collectedby int,
    o_dtstarted datetime,
    o_startedby int,
    o_dtverified datetime,
    o_verifiedby int,
    o_dtedited datetime,
    o_editby int,
    o_billed tinyint(1),
    o_dtbilled datetime,
    o_reviewed tinyint(1),
    o_dtreviewed datetime,
    o_reviewedby int
);

CREATE TABLE ooutlist (
    oo_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    oo_oid int,
    oo_devid int,
    oo_dt datetime,
    oo_outtype int,
    oo_rpttype int
);

CREATE TABLE container (
    cont_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    cont_id varchar(32),
    cont_sid int,
    cont_contid int,
    cont_dtordered datetime,
    cont_orderedby int,
    cont_dtcollected datetime,
    cont_collected tinyint(1),
    cont_bycollected int,
    cont_dtreceived datetime,
    cont_receivedby int,
    cont_vol decimal(12,4),
    cont_usedvol decimal(12,4)
);

CREATE TABLE results (
    r_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    r_sid int,
    r_rsid int,
    r_ctests int,
    r_status varchar(8),
    r_type int,
    r_raw varchar(255),
    r_fltres double,
    r_units varchar(32),
    r_refflag varchar(8),
    r_range varchar(64),
    r_deltaflag varchar(8),
    r_deltarange varchar(64),
    r_comment text,
    r_ancil int,
    r_resultrequired tinyint(1),
    r_cutoff decimal(18,4),
    r_limit decimal(18,4),
    r_deviceid int,
    r_resultinfrom varchar(64),
    r_resultinby int,
    r_dtresultin datetime,
    r_dtverified datetime,
    r_verifiedby int
);

-- Medications taken (hours before collection) and panels ordered for a sample.
CREATE TABLE sampledrug (
    sd_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    sd_sid int,
    sd_mid int,
    sd_hrs int
);

CREATE TABLE xpantosid (
    xpan_id int,
    xpan_sid int
);

-- Instrument cups of a sample, their tests (ctests) and results (cresults).
CREATE TABLE cups (
    cup_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    cup_sid int,
    cup_container int,
    cup_id varchar(32),
    cup_seq varchar(16),
    cup_traycup varchar(16),
    cup_wid int,
    cup_instrument int,
    cup_referenceby int,
    cup_stype int,
    cup_status varchar(8),
    cup_collected tinyint(1),
    cup_dtcollected datetime,
    res_composit varchar(8)
);

CREATE TABLE ctests (
    ct_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ct_cup int,
    ct_oid int,
    ct_tsid int,
    ct_wid int,
    ct_dwn varchar(8),
    ct_status varchar(8),
    ct_dtdwn datetime
);

CREATE TABLE cresults (
    cr_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    cr_cup int,
    cr_ctest int,
    cr_rid int,
    cr_rsid int NOT NULL,
    cr_wid int,
    cr_dwn varchar(8),
    cr_status varchar(8),
    cr_rstatus varchar(8),
    cr_raw varchar(255),
    cr_units varchar(32),
    cr_refrng varchar(64),
    cr_resflag varchar(8),
    cr_comment text,
    cr_resultrequired tinyint(1),
    cr_dtdwn datetime
);

-- ICD codes of an order (OrderIcdModel).
CREATE TABLE xordtoicd (
    x_idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    x_oid int,
    x_icd varchar(16)
);

-- Record locks (LockingModel; taken through the query server's CheckOut).
CREATE TABLE locking (
    lockid int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    lockrectype int,
    lockrecno int,
    lockrecid varchar(50),
    lockedby int,
    lockdt datetime,
    lockguid varchar(40)
);

-- LIS database tools (002 DSDBUpdate, 027 InstReports, 029 UpdatePhysicians: locations, physicians and
-- phytolocs stand above) and the error log that peldaBex's xLogger writes.

-- Data servers registered by DSDBUpdate.
CREATE TABLE xDataServer (
    xds_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    xds_guid varchar(64),
    xds_ip varchar(64),
    xds_port varchar(16),
    xds_dtcreated datetime,
    xds_name varchar(64)
);

-- Report templates and images stored by InstReports, one row per itemType (ReportDataType).
CREATE TABLE reports (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    itemType int,
    item longblob
);

-- Errors recorded by xLogger.
CREATE TABLE errorlog (
    err_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    err_dtlogged datetime(3),
    err_type varchar(32),
    err_name varchar(64),
    err_msg text,
    err_statline varchar(64)
);

-- The database's versions, one row per upgrade (VersionModel; 023 reads the latest).
CREATE TABLE versions (
    ver_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ver_dt datetime(6),
    ver_who varchar(64),
    ver_major varchar(16),
    ver_minor varchar(16),
    ver_build varchar(16),
    ver_revision varchar(16),
    ver_type int
);

-- Web portal clients and what each is offered: tests, physicians and ICD codes (xPortalHelper, BuildCompendium).
CREATE TABLE xPortalClient (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ClientId varchar(64),
    ServerUid varchar(64),
    ClientUid varchar(64),
    Name varchar(128),
    Addr1 varchar(64),
    Addr2 varchar(64),
    City varchar(32),
    State varchar(16),
    Zip varchar(16),
    InstDT datetime,
    License varchar(255),
    LicenseExp datetime,
    Physician int NOT NULL DEFAULT -1,
    Attributes int NOT NULL DEFAULT 0
);

CREATE TABLE xPortalClientCompendium (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    clientUid varchar(64),
    testid int,
    `order` int
);

CREATE TABLE xportalphysicians (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    clientUid varchar(64),
    PhysicianId int,
    PhysicianCode varchar(16),
    PhysicianNPI varchar(32),
    PhysicianLastName varchar(64),
    PhysicianFirstName varchar(64),
    PhysicianMiddle varchar(64)
);

CREATE TABLE xportalicd (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ClientUid varchar(64),
    Code varchar(16),
    Description varchar(255)
);

-- The data server's queue of outbound and inbound messages (DSQueueHelper, DsqModel): e-mails,
-- prints, faxes and host messages, dsq_data holding the wire message.
CREATE TABLE dsqueue (
    dsq_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    dsq_status int,
    dsq_type int,
    dsq_typeid int,
    dsq_dtadd datetime,
    dsq_dtdstry datetime,
    dsq_dtcomplete datetime,
    dsq_destdevice varchar(64),
    dsq_sourcedevice varchar(64),
    dsq_datatype int,
    dsq_messagetype int,
    dsq_exceptions text,
    dsq_sourceUID varchar(64),
    dsq_data longblob,
    dsq_facility int
);

-- qc, labels, astm
-- A QC cup on a workstation (QAHelper) and the results measured from it, and the QC history of a
-- material on an instrument for one result, each run with its deviation from the target mean and
-- the Westgard rules it broke.
CREATE TABLE qccup (
    qcc_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    qcc_qcmid int,
    qcc_instid int,
    qcc_cup varchar(32),
    qcc_seq varchar(16),
    qcc_traycup varchar(16),
    qcc_wid int,
    qcc_status varchar(8),
    qcc_dtcreated datetime,
    qcc_referenceby int NOT NULL DEFAULT 0
);
CREATE TABLE qccresults (
    qccr_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    qccr_qccid int,
    qccr_rsid int,
    qccr_status varchar(8),
    qccr_result varchar(32),
    qccr_dtrun datetime,
    qccr_sd varchar(32),
    qccr_wg varchar(64),
    qccr_comments text
);
CREATE TABLE qcresults (
    qcr_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    qcr_qcmid int,
    qcr_instid int,
    qcr_rsid int,
    qcr_dtrun datetime,
    qcr_status varchar(8),
    qcr_result varchar(32),
    qcr_wgviol varchar(64),
    qcr_sd varchar(32),
    qcr_user int
);
-- A workstation's label printer, label script and label count (WorkstationHelper reads them with
-- the workstation).
ALTER TABLE workstations ADD COLUMN IF NOT EXISTS w_labelprinter int, ADD COLUMN IF NOT EXISTS w_labelscript int, ADD COLUMN IF NOT EXISTS w_labelscount int;
-- fax, print, portal
-- The fax queue that FaxReportOut fills (class faxque) and FaxQueueModel reads: one row per fax
-- number, fax_data holding the rendered PDF.
CREATE TABLE faxque (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    fax_status varchar(16),
    fax_priority int,
    fax_dt datetime,
    fax_phone varchar(32),
    fax_sid int,
    fax_destdevice varchar(64),
    fax_message varchar(255),
    fax_messageUid varchar(64),
    fax_facility int,
    fax_data longblob
);

-- The web portal's required fields (xPortalHelper): the defaults and each client's copy.
CREATE TABLE xportalrequireddefault (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    clientUid varchar(64),
    screen varchar(32),
    field_description varchar(128),
    field_tag varchar(64),
    field_default varchar(128),
    field_required tinyint(1)
);

CREATE TABLE xportalrequired (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    clientUid varchar(64),
    screen varchar(32),
    field_description varchar(128),
    field_tag varchar(64),
    field_default varchar(128),
    field_required tinyint(1)
);

-- sample, login
-- Number counters of AutoNumberModel (ACCNO, MRN, VISIT, CONTAINER, CUP, UNMATCHED, <inst>_SEQ):
-- an_num is the last number given, an_max the end of the range.
CREATE TABLE autonum (
    an_id varchar(16) NOT NULL PRIMARY KEY,
    an_num varchar(16),
    an_max varchar(16),
    an_start varchar(16),
    an_wrap tinyint(1)
);

-- WorkstationHelper names the table Workstations, which a Windows server matches to workstations.
CREATE VIEW Workstations AS SELECT * FROM workstations;
