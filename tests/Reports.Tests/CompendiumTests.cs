/*
 * Seeds a fresh LIS database with lookup tables and portal rows for one client, runs the
 * compendium job of Examples.exe into a temporary folder, and deserializes Compendium.dat to check
 * which rows were written. Rows for another client and a race of type 1 are planted alongside, so
 * the assertions also prove those rows are left out.
 */
using System;
using System.IO;
using System.Linq;
using Enterprise.Tests;
using xEngine.Framework;
using Xunit;

namespace Reports.Tests
{
    /// <summary>
    /// The web portal compendium: the compendium job writes Compendium.dat from the LIS database,
    /// and it reads back as 016_xPortalInstallUI reads it.
    /// </summary>
    public class CompendiumTests
    {
        /// <summary>
        /// Braced GUID strings are stored as text in the portal tables and compared after
        /// Guid.Parse, which accepts the braced form.
        /// </summary>
        private const string Client = "{6b1f3c2a-5d4e-4f60-9a7b-8c9d0e1f2a3b}";
        private const string Server = "{0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d}";

        [Fact]
        public void CompendiumJobWritesWhatThePortalInstallerReads()
        {
            using (var db = TestDb.XLab("compendium"))
            {
                // The compendium rows are inserted with order 2 before order 1, and test 3 belongs
                // only to the 'other' client. The expected output is GLU then NA, so the job must
                // filter by client and sort by the order column. `order` is back-quoted because
                // ORDER is a reserved word in MySQL.
                db.Exec("INSERT INTO sysparms (sys_key, sys_string) VALUES ('DateFormat', 'MM/dd/yyyy'), ('TimeFormat', '24 hour');" +
                    "INSERT INTO containerstatic (cs_id, cs_name, cs_notes) VALUES (5, 'Red top', 'Clot 30 min');" +
                    "INSERT INTO teststatic (ts_id, ts_code, ts_name, ts_primarycontainer) VALUES (1, 'GLU', 'Glucose', 5), (2, 'NA', 'Sodium', NULL), (3, 'K', 'Potassium', NULL);" +
                    "INSERT INTO racestatic (sr_code, sr_desc, sr_type) VALUES ('W', 'White', 0), ('DOG', 'Canine', 1);" +
                    "INSERT INTO billingtype (bt_code, bt_description) VALUES ('INS', 'Insurance');" +
                    "INSERT INTO relationships (rel_code) VALUES ('Self');" +
                    "INSERT INTO medication (pmed_name) VALUES ('Aspirin');" +
                    "INSERT INTO xPortalClient (ClientId, ServerUid, ClientUid, Name) VALUES ('C1', '" + Server + "', '" + Client + "', 'Clinic');" +
                    "INSERT INTO xPortalClientCompendium (clientUid, testid, `order`) VALUES ('" + Client + "', 2, 2), ('" + Client + "', 1, 1), ('other', 3, 1);" +
                    "INSERT INTO xportalphysicians (clientUid, PhysicianId, PhysicianCode, PhysicianNPI, PhysicianLastName, PhysicianFirstName, PhysicianMiddle) VALUES ('" + Client + "', 7, 'D7', '1234567890', 'Doe', 'Jane', 'Q');" +
                    "INSERT INTO xportalicd (ClientUid, Code, Description) VALUES ('" + Client + "', 'E11', 'Diabetes'), ('other', 'J45', 'Asthma');");
                string dir = TestUtil.NewTempDir();

                // The job takes the output folder and the connection string.
                RunResult r = TestUtil.Run("Examples.exe", new[] { "compendium", dir, db.Connection });

                // r.ToString() puts the run's details into the failure message.
                Assert.True(r.ExitCode == 0, r.ToString());
                byte[] bytes = File.ReadAllBytes(Path.Combine(dir, "Compendium.dat"));
                var p = (xwmInfoResponse)xWireMessageBase.Deserialize(kvMessageType.xwmInfoResponse, new PacketBuffer(bytes, 5));
                Assert.Equal(kvStatusCode.SUCCESS, p.StatusCode);
                Assert.Equal(Guid.Parse(Client), p.ClientUid);
                Assert.Equal(Guid.Parse(Server), p.RecipientEntityUid);
                // The client's tests in their order, with the primary container where there is one.
                Assert.Equal(new[] { "GLU", "NA" }, p.OrderableTests.Select(t => t.orderCode));
                Assert.Equal(new[] { "1", "2" }, p.OrderableTests.Select(t => t.orderOrder));
                Assert.Equal("Red top", p.OrderableTests[0].orderContainer);
                // NA has a NULL primary container, which is written as an empty string rather than
                // dropped.
                Assert.Equal("", p.OrderableTests[1].orderContainer);
                // Only W remains, because DOG has sr_type 1 and is left out.
                Assert.Equal("W", Assert.Single(p.Races).code);
                Assert.Equal("Insurance", Assert.Single(p.BillingType).desc);
                Assert.Equal("Self", Assert.Single(p.Relationships));
                Assert.Equal("Aspirin", Assert.Single(p.medications));
                // The 'other' client's J45 is excluded.
                Assert.Equal("E11", Assert.Single(p.Icd).code);
                PhysicianInfo doc = Assert.Single(p.AuthorizedPhysicians);
                Assert.Equal(7, doc.physicianId);
                Assert.Equal("Doe", doc.physicianLastName);
                // Nothing is seeded for required fields, so the list is empty.
                Assert.Empty(p.requiredFields);
            }
        }
    }
}
