-- Run on a 19.11 database before 19.11To20.0.sql: records version 19.11.
INSERT INTO versions (ver_dt, ver_who, ver_major, ver_minor, ver_build, ver_revision, ver_type) VALUES (NOW(6), 'Migration', '19', '11', '0', '0', 0);
