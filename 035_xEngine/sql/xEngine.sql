-- An xEngine configuration database (xEngine.db, also xDpiDirectPrint.db) in its plainest form:
-- what xEngine.Framework.ConfigDb reads and writes. Load with: sqlite3 xEngine.db < xEngine.sql
CREATE TABLE info (name text primary key, value text, description text);
CREATE TABLE module (module_name text primary key, module_uid text, module_type text, module_subtype text);
CREATE TABLE param (module_name text, name text, value text);
INSERT INTO info VALUES ('xEngine_Uid', '00000000-0000-0000-0000-000000000000', 'machine identity');
