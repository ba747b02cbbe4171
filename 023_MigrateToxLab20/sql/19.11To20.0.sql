-- Upgrades a 19.11 database to 20.0: records version 20.0.
INSERT INTO versions (ver_dt, ver_who, ver_major, ver_minor, ver_build, ver_revision, ver_type) VALUES (NOW(6), 'Migration', '20', '0', '0', '0', 0);
