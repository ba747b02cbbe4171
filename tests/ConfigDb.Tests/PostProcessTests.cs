/*
 * Runs xPortalPostProcess.exe with a target schema version against an xPortal.db that MakeDb
 * builds at version 4.0, then checks table contents with sqlite3 queries. MakeDb seeds one row of
 * each kind the upgrade rewrites. Each test can append its own SQL, which runs after the seed
 * rows, to add rows or replace a table.
 */
using Enterprise.Tests;
using Xunit;

namespace ConfigDb.Tests
{
    public class PostProcessTests
    {
        // An xPortal.db of schema 4.0 with what the 5.0 upgrade changes.
        private static string MakeDb(string sql_ = "")
        {
            // The database sits under the ExampleVendor company folder, which is where the
            // post-process tool is expected to look. The client id 'C7' seeded here is what
            // reappears as the prefix of the generated MRN values checked later.
            return Sqlite.Create(Sqlite.Under("ExampleVendor", "xPortal", "xPortal.db"), "003_xPortalDbConfig/sql/xPortal.sql",
                @"update info set value='4.0' where name='schema_version';
                insert into ClientInfo(clientId) values('C7');
                insert into user(enabled,user_code) values(1,'ABCDEF'),(1,'XY');
                insert into menu(enabled,ordinal,menu_name,menu_control_name,menu_parent) values
                    (1,5,'Orders','OrderEntryUI',0),(1,0,'Inbox','InBox',0),(1,2,'About','AboutBox',0),(1,9,'Admin',null,0),(0,1,'Settings','SystemSettings',4);
                insert into LabelScript(name,script) values('L1','^BC39^FD1');
                insert into icd(icd_code,icd_desc) values('A1',null);" + sql_);
        }

        [Fact]
        public void UpgradesTo50OnceOnly()
        {
            string db = MakeDb();
            var r = TestUtil.Run("xPortalPostProcess.exe", new[] { "5.0" });
            Assert.True(r.ExitCode == 0, r.ToString());
            // These are the xPortal module's param values in name order, joined by "|": a 1 and
            // two values built from client 'C7', in the form C7-2000001.
            Assert.Equal("1|C7-2000001|C7-2000001", Sqlite.Exec(db, "select group_concat(value,'|') from (select value from param where module_name='xPortal' order by name);"));
            // 'ABCDEF' comes back as 'ABCD' and 'XY' is unchanged, so user codes are expected to
            // be cut to four characters.
            Assert.Equal("ABCD,XY", Sqlite.Exec(db, "select group_concat(user_code) from user;"));
            // In menu_id order: Orders moves from ordinal 5 to 0, Inbox from 0 to 2, About becomes
            // disabled, Admin moves to 4, and the disabled Settings becomes enabled. A Collections
            // row is also added at the end.
            Assert.Equal("Orders 1 0|Inbox 1 2|About 0 2|Admin 1 4|Settings 1 1|Collections 1 1",
                Sqlite.Exec(db, "select group_concat(menu_name||' '||enabled||' '||ordinal,'|') from (select * from menu order by menu_id);"));
            // The upgrade must rewrite the '^BC39' command in the label script to '^BC128' and
            // keep the rest ('^FD1') as it is.
            Assert.Equal("^BC128^FD1", Sqlite.Exec(db, "select script from LabelScript;"));
            // The null description seeded for 'A1' must become an empty string.
            Assert.Equal("1", Sqlite.Exec(db, "select count(*) from icd where icd_desc='';"));
            Assert.Equal("5.0", Sqlite.Info(db, "schema_version"));
            // A second run to the version the database already has must refuse with exit code 1.
            Assert.Equal(1, TestUtil.Run("xPortalPostProcess.exe", new[] { "5.0" }).ExitCode);
        }

        [Fact]
        public void UpgradesTo50PastALabelWithoutScript()
        {
            // The label 'L2' has a null script, and the upgrade must still rewrite 'L1' and reach
            // 5.0 instead of stopping at it.
            string db = MakeDb("insert into LabelScript(name,script) values('L2',null);");
            var r = TestUtil.Run("xPortalPostProcess.exe", new[] { "5.0" });
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Equal("^BC128^FD1", Sqlite.Exec(db, "select script from LabelScript where name='L1';"));
            Assert.Equal("5.0", Sqlite.Info(db, "schema_version"));
        }

        [Fact]
        public void UpgradesTo60AndRebuildsRequiredFields()
        {
            // This requiredfields table replaces the seeded one with no primary key. The 6.0 run
            // is expected to rebuild the table with one (473) while keeping both rows and their
            // values (472).
            string db = MakeDb(@"drop table requiredfields;
                create table requiredfields (ftag text, fdefault text, frequired integer);
                insert into requiredfields values ('pat_dob','',1),('pat_sex','M',0);");
            var r = TestUtil.Run("xPortalPostProcess.exe", new[] { "6.0" });
            Assert.True(r.ExitCode == 0, r.ToString());
            Assert.Equal("pat_dob||1,pat_sex|M|0", Sqlite.Exec(db, "select group_concat(ftag||'|'||fdefault||'|'||frequired) from requiredfields;"));
            Assert.Contains("primary key", Sqlite.Exec(db, "select sql from sqlite_master where name='requiredfields';"));
            // Going straight from 4.0 to 6.0 must also apply the 5.0 step, which is what sets
            // starting_mrn.
            Assert.Equal("C7-2000001", Sqlite.Exec(db, "select value from param where name='starting_mrn';"));
            Assert.Equal("6.0", Sqlite.Info(db, "schema_version"));
        }

        [Fact]
        public void WithoutTargetVersionExits2()
        {
            // With no target version on the command line, the tool exits with 2.
            Assert.Equal(2, TestUtil.Run("xPortalPostProcess.exe", new string[0]).ExitCode);
        }
    }
}
