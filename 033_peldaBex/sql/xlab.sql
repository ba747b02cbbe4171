-- LIS database tools (002 DSDBUpdate, 027 InstReports, 029 UpdatePhysicians) and the error log
-- that peldaBex's xLogger writes.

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
    loc_guid varchar(64)
);

-- doc_location -1: the physician works at every location.
CREATE TABLE physicians (
    doc_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    doc_code varchar(16),
    doc_location int
);

-- Physician to location links filled by UpdatePhysicians.
CREATE TABLE phytolocs (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    docId int,
    locId int
);
