-- With PersistentRows.sql: the number counters, a second test (NA, in container LT) on workstation W1,
-- and W1 referring to its cups by container (cup numbers from the CUP counter).
INSERT INTO autonum (an_id,an_num,an_max,an_start,an_wrap) VALUES ('ACCNO','1000','99999','1000',0),('MRN','5000','99999','5000',0),('VISIT','700','99999','700',0),('CONTAINER','300','99999','300',0),('CUP','10','9999','10',1);
INSERT INTO containerstatic (cs_code,cs_name,cs_notes,cs_type,cs_volume,cs_labels,lastmodified) VALUES ('LT','Lavender top','n',1,3,1,NOW());
INSERT INTO resultstatic (rs_code,rs_name,rs_units,rs_type,rs_dp,rs_techrnglow,rs_techrnghigh,rs_class,rs_resultrequired,lastmodified) VALUES ('NA','Sodium','mmol/L',1,0,0,300,0,1,NOW());
INSERT INTO teststatic (ts_code,ts_name,ts_type,ts_primarycontainer,ts_confidential,ts_noreport,ts_lastmodified) VALUES ('NA','Sodium',1,2,0,0,NOW());
INSERT INTO xtsrs (x_ts,x_rs) VALUES (2,5);
INSERT INTO xref_wstotest (x_wid,x_testid) VALUES (1,2);
INSERT INTO xwsres (x_wid,x_rsid) VALUES (1,5);
INSERT INTO xtspo (x_pid,x_pts,x_ptsorder) VALUES (1,2,2);
INSERT INTO xrspr (x_poid,x_tspid,x_rs,x_rsord) VALUES (1,2,5,1);
UPDATE workstations SET w_referenceby = 2 WHERE w_code = 'W1';
INSERT INTO mainmenu (m_Item,m_Text,m_Tag,m_Parent,m_FormID,m_Type,lastmodified) VALUES ('cResults','Results','t',0,2,'W',NOW());
