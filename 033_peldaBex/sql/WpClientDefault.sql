-- A web portal client's own database (one per client, named in the base database's clients
-- table): the physicians the portal offers (WebPortalPhysician, PhysicianWebDto). DatabaseXML.Read
-- reads this file from TorsaLor/xPortalWeb/ as the client schema.
CREATE TABLE physicians (
    Physician_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Physician_code varchar(16),
    Physician_upin varchar(32),
    Enabled tinyint(1),
    Physician_lname varchar(64),
    Physician_fname varchar(64),
    Physician_mname varchar(64)
);
