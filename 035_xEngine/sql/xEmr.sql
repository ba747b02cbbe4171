-- The xEmr configuration database (xEmr.db) in its plainest form: what
-- xEngine.Framework.xEmrConfigDb reads and writes. Load with: sqlite3 xEmr.db < xEmr.sql
CREATE TABLE info (name text primary key, value text, description text);
INSERT INTO info VALUES ('xEmr_Uid', '00000000-0000-0000-0000-000000000000', 'machine identity');
INSERT INTO info VALUES ('xEmr_Model', 'xEmr', 'installed edition');
