-- The xPortal client's configuration database (xPortal.db) in its plainest form: the tables and
-- columns that xPortalDbConfig.xPortalConfig reads and writes. Dates are stored as ticks,
-- GUIDs as text, flags as 0/1. Load with: sqlite3 xPortal.db < xPortal.sql
CREATE TABLE info (name text, value text, description text);
CREATE TABLE param (module_name text, name text, value text, description text);
CREATE TABLE ClientInfo (clientId text, clientname text, clientaddr1 text, clientaddr2 text, clientcity text, clientstate text, clientzip text);
CREATE TABLE devices (device_id integer primary key autoincrement, device_uid text, device_parent_uid text, device_name text, device_description text, device_type integer);
CREATE TABLE user (user_id integer primary key autoincrement, enabled integer, user_code text, user_fname text, user_lname text, fullname text, login text, password text);
CREATE TABLE physicians (physician_id integer primary key, enabled integer, physician_code text, physician_upin text, physician_fname text, physician_lname text, physician_mname text);
CREATE TABLE patient (patient_id integer primary key autoincrement, patient_mrn text, patient_ssn text, patient_dob integer, patient_sex text, patient_maiden text, patient_lname text, patient_fname text, patient_initial text, storage text);
CREATE TABLE visit (idx integer primary key autoincrement, visitId text, patientId integer, admitDateTime integer);
CREATE TABLE visitInsurance (idx integer primary key autoincrement, visit integer);
CREATE TABLE billingtype (idx integer primary key autoincrement, code text, "desc" text);
CREATE TABLE relationships (idx integer primary key autoincrement, code text);
CREATE TABLE sample (sid integer primary key autoincrement, Visit_id integer, Patient_id integer, Placer text, status text, dtcollected integer, dtordered integer, report blob);
CREATE TABLE Orders (order_id integer primary key autoincrement, sample_sid integer, test integer, collected_timestamp integer, reported_timestamp integer, status text);
CREATE TABLE results (rid integer primary key autoincrement, orderid integer, timestamp integer, received_timestamp integer, code text, name text, flag text, reference_range text, value text);
CREATE TABLE medications (med_id integer primary key autoincrement, med_name text);
CREATE TABLE sample_meds (smed_idx integer primary key autoincrement, smed_sample_id integer, smed_med integer, smed_hrs integer);
CREATE TABLE icd (icd_idx integer primary key autoincrement, icd_code text, icd_desc text);
CREATE TABLE order_icd (order_icd_idx integer primary key autoincrement, order_icd_oid integer, order_icd_icd integer);
CREATE TABLE races (sr_idx integer primary key autoincrement, sr_code text, sr_desc text, sr_type integer);
CREATE TABLE insurance (idx integer primary key autoincrement, name text);
CREATE TABLE dsqueue (idx integer primary key autoincrement, status text, statusDateTime integer);
CREATE TABLE requiredfields (ftag text primary key, fdefault text, frequired integer);
CREATE TABLE outlog (log_id integer primary key autoincrement, timestamp integer, log_device_Uid text, log_msg_Uid text, log_status text, log_description text, log_blob blob);
CREATE TABLE menu (menu_id integer primary key autoincrement, enabled integer, ordinal integer, menu_name text, menu_control_name text, menu_parent integer, menu_type text);
CREATE TABLE systests (ts_id integer primary key autoincrement, ts_order integer, ts_name text, ts_code text, ts_container text, ts_instructions text);
CREATE TABLE LabelScript (idx integer primary key autoincrement, name text, script text);
INSERT INTO info VALUES ('xPortal_Uid', '00000000-0000-0000-0000-000000000000', 'client identity');
INSERT INTO info VALUES ('xPortal_Model', '', 'edition');
INSERT INTO info VALUES ('schema_version', '6.0', 'schema version');
