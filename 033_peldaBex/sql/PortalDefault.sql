-- The web portal's base database (named in TorsaLor/xPortalWeb/Database.xml, db/database): which
-- database holds each portal client's data (DatabaseXML.ReadSchemas). DatabaseXML.Read reads this
-- file from TorsaLor/xPortalWeb/ as the base schema.
CREATE TABLE clients (
    idx int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    client_id varchar(64),
    client_uid varchar(64),
    db_name varchar(64)
);
