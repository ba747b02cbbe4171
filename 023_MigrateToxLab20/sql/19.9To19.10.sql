-- Upgrades a 19.9 database to 19.10: records version 19.10.
INSERT INTO versions (ver_dt, ver_who, ver_major, ver_minor, ver_build, ver_revision, ver_type) VALUES (NOW(6), 'Migration', '19', '10', '0', '0', 0);
