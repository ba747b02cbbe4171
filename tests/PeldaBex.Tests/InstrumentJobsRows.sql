-- Rows for the qc, labels and astm jobs of Examples.exe, on a database made from 033_peldaBex/sql/xlab.sql:
-- a chemistry workstation on an instrument, a collected sample A100 with one serum cup for glucose
-- and sodium, a local label printer LP1 with the instrument's label script, and a QC material with
-- its glucose definition (mean 100, 2 SD 4), its Westgard rules and a QC cup (id 1).
INSERT INTO sysparms (sys_key, sys_string) VALUES ('DateFormat', 'MM/dd/yyyy'), ('TimeFormat', '24 hour');
INSERT INTO facilities (fid, fcode, fname) VALUES (1, 'LAB', 'Main Lab');
INSERT INTO patient (pt_mrn, pt_fname, pt_lname, pt_sex, pt_dob) VALUES ('M1', 'Jo', 'Doe', 'F', '1980-05-06');
INSERT INTO visit (v_id, v_ptmrn, v_dtadmit) VALUES ('V1', 'M1', NOW());
INSERT INTO physicians (doc_id, doc_fname, doc_lname, doc_upin) VALUES (3, 'Ann', 'Smith', 'U3');
INSERT INTO samples (s_id, s_accno, s_visit, s_dtordered, s_dtcollected, s_status, s_orderphysician) VALUES (1, 'A100', 'V1', '2026-12-01 08:00', '2026-12-01 08:30', 'C', 3);
INSERT INTO sampletype (st_idx, st_code, st_desc) VALUES (1, 'SER', 'Serum');
INSERT INTO containerstatic (cs_id, cs_code, cs_name, cs_type, cs_labels) VALUES (1, 'SST', 'Serum tube', 1, 1);
INSERT INTO container (cont_id, cont_sid, cont_contid) VALUES ('100012', 1, 1);
INSERT INTO teststatic (ts_id, ts_code, ts_name, ts_primarycontainer) VALUES (1, 'GLU', 'Glucose', 1), (2, 'NA', 'Sodium', 1);
INSERT INTO resultstatic (rs_id, rs_code, rs_name, rs_units, rs_type, rs_dp) VALUES (1, 'GLU', 'Glucose', 'mg/dL', 1, 1), (2, 'NA', 'Sodium', 'mmol/L', 1, 0);
INSERT INTO xtsrs (x_ts, x_rs) VALUES (1, 1), (2, 2);
INSERT INTO orders (o_id, o_sid, o_vid, o_testid, o_status, o_dtordered) VALUES (1, 1, 'V1', 1, 'C', NOW()), (2, 1, 'V1', 2, 'C', NOW());
INSERT INTO results (r_id, r_sid, r_rsid, r_status, r_type) VALUES (1, 1, 1, 'C', 0), (2, 1, 2, 'C', 0);
-- The instrument refers to cups by container id; it takes glucose as a test and sodium as a result.
INSERT INTO devices (dev_id, dev_guid, dev_alias, dev_name, dev_type, dev_location) VALUES (20, '{20202020-0000-4000-8000-000000000020}', 'CHEM1', 'Chem analyser', 1, 1), (21, '{21212121-0000-4000-8000-000000000021}', 'LP1', 'Zebra1', 4, 1);
INSERT INTO instruments (inst_id, inst_devid, inst_type, inst_wstype, inst_referenceby) VALUES (1, 20, 2, 0, 2);
INSERT INTO testequate (instid, tsid, icode, download) VALUES (1, 1, 'GLU-A', 1);
INSERT INTO resultequate (instid, rsid, icode, download) VALUES (1, 2, 'NA-A', 0);
INSERT INTO workstations (w_id, w_code, w_name, w_instrument, w_type, w_status, w_facility, w_referenceby) VALUES (1, 'CH', 'Chemistry', 1, 0, 0, 1, 2);
INSERT INTO xref_wstotest (x_wid, x_testid) VALUES (1, 1), (1, 2);
INSERT INTO cups (cup_idx, cup_sid, cup_container, cup_id, cup_wid, cup_instrument, cup_referenceby, cup_status) VALUES (1, 1, 1, '100012', 1, 1, 2, 'C');
INSERT INTO ctests (ct_idx, ct_cup, ct_oid, ct_tsid, ct_wid, ct_status) VALUES (1, 1, 1, 1, 1, 'C'), (2, 1, 2, 2, 1, 'C');
INSERT INTO cresults (cr_cup, cr_ctest, cr_rid, cr_rsid, cr_wid, cr_rstatus) VALUES (1, 1, 1, 1, 1, 'C'), (1, 2, 2, 2, 1, 'C');
INSERT INTO labels (lpd_devid, lpd_model) VALUES (21, 'ZPL');
INSERT INTO lblscript (lbl_name, lbl_model, lbl_inst, lbl_script) VALUES ('Chemistry', 'ZPL', 1,
    'SetHome(20,10)\nPatName(20,''PLNFN'')\nLabNo(10,''LJ'') TestList(4)\nBarCode(Container(10,''LJ''),''BC128'')');
INSERT INTO qcmaterial (qcm_id, qcm_name, qcm_lotno, qcm_dtstart, qcm_dtend) VALUES (1, 'Chem Level 1', 'L123', '2026-01-01', '2027-12-31');
INSERT INTO qcdef (qcd_qcmid, qcd_rsid, qcd_instid, qcd_mean, qcd_2sd, qcd_dp) VALUES (1, 1, 1, '100', '4', 1);
INSERT INTO wgrules (wg_id, wg_code) VALUES (1, '12S'), (2, '13S'), (3, '22S'), (4, 'R4S'), (5, '41S'), (6, '10X');
INSERT INTO qcwestgard (qcw_wgid, qcw_instid, qcw_qcmid) VALUES (1, 1, 1), (2, 1, 1), (3, 1, 1), (4, 1, 1), (5, 1, 1), (6, 1, 1);
INSERT INTO qccup (qcc_id, qcc_qcmid, qcc_instid, qcc_cup, qcc_wid, qcc_status, qcc_dtcreated, qcc_referenceby) VALUES (1, 1, 1, 'QC1', 1, 'O', NOW(), 2);
