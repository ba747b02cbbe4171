/*
 * Registers a lab location as a web portal client and copies its data across. The location's GUID
 * keys the client row, the compendium, the required fields and the physicians; these are replaced
 * in the lab database and printed as read back. The same physicians are then merged into the
 * client's own portal database, found through the web startup settings, and listed from there.
 * Exit code 1 means a usage error; 2 means a missing location or GUID, no portal database or a
 * failed save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using peldaBex;
using xEngine.Framework;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// portal &lt;location code&gt; [connection string]: makes the location a web portal client
        /// with xPortalHelper (the client keyed by the location's GUID; its compendium of every
        /// test, the default required fields, the location's physicians), prints what reads back,
        /// then saves those physicians in the client's portal database with PhysicianWebDto (found
        /// through TorsaLor/xPortalWeb/Database.xml and its clients table) and prints them as read
        /// from there. Exit 0 done, 2 no such location or GUID, no portal database, a failed write.
        /// </summary>
        public static int Portal(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Examples.exe portal <location code> [connection string]");
                return 1;
            }
            if (!UseDatabase(args, 2))
                return 2;

            LOCATIONS loc = new LocationsHelper().readLocation(args[1]);
            // Without a GUID there is no key for the client rows, so the location is rejected
            // instead of registered.
            if (loc == null || string.IsNullOrEmpty(loc.loc_guid.Get()))
            {
                Console.WriteLine("no location with a GUID: " + args[1]);
                return 2;
            }
            string uid = loc.loc_guid.Get();
            xPortalHelper ph = new xPortalHelper();
            // An existing client keeps its row and ClientId; only name, city and state are
            // refreshed from the location on each run.
            xPortalClient client = ph.ReadxPortalClient(uid) ?? new xPortalClient { ClientId = loc.loc_code.Get(), ClientUid = uid };
            client.Name = loc.loc_name.Get();
            client.City = loc.loc_city.Get();
            client.State = loc.loc_state.Get();
            ph.InsertOrUpdatexPortalClient(client);

            MySQLHelper db = new MySQLHelper();
            List<xPortalCompendium> compendium = new List<xPortalCompendium>();
            foreach (DataRow row in db.dtQuery("Select ts_id From teststatic Order By ts_id").Rows)
                compendium.Add(new xPortalCompendium { clientUid = uid, testid = Convert.ToInt32(row["ts_id"]), order = compendium.Count + 1 });
            // The parameter is added after the test query, which needs none, and is used by the
            // physician query that follows.
            db.command.Parameters.AddWithValue("@Loc", loc.loc_id.Get());
            List<xPortalPhysicians> physicians = new List<xPortalPhysicians>();
            foreach (DataRow row in db.dtQuery("Select * From physicians Where doc_location = @Loc").Rows)
            {
                xPortalPhysicians phy = ph.ConvertFromxLab(row);
                phy.ClientUid = uid;
                physicians.Add(phy);
            }
            db.Disconnect();
            // Compendium and physicians are deleted before being written, so running the job twice
            // replaces them instead of duplicating them.
            ph.DeletexPortalCompendium(uid);
            ph.WritexPortalCompendium(compendium);
            ph.deletexPortalPhysicians(uid);
            ph.writexPortalPhysicians(physicians);
            DataTable dt;
            // Required fields are seeded from the defaults only when the client has none, so
            // earlier edits survive a rerun. Each default first gets idx -1 and this client's uid.
            if (ph.readRequired(uid, out dt).Count == 0)
            {
                List<xPortalRequiredDefaults> required = ph.readRequiredDefaults(out dt);
                required.ForEach(r => { r.idx = -1; r.clientUid = uid; });
                ph.insertOrUpdateRequired(required, uid);
            }

            client = ph.ReadxPortalClient(uid);
            Console.WriteLine("client {0} {1} '{2}' {3}, {4}", client.idx, client.ClientId, client.Name, client.City, client.State);
            foreach (xPortalCompendium c in ph.ReadxPortalCompendium(uid))
                Console.WriteLine("compendium {0}: test {1}", c.order, c.testid);
            foreach (xPortalRequiredDefaults r in ph.readRequired(uid, out dt))
                Console.WriteLine("required {0} {1} default '{2}' {3}", r.screen, r.field_tag, r.field_default, r.field_required ? "required" : "optional");
            foreach (xPortalPhysicians p in ph.readxPortalPhysicians(uid))
                Console.WriteLine("physician {0} {1} {2} {3} {4}", p.PhysicianId, p.PhysicianCode, p.PhysicianLastName, p.PhysicianFirstName, p.PhysicianMiddle);

            // The constructed object is discarded. A failed Initialize leaves info null, as does a
            // null from FromUid, and both end the job with 2.
            new WebStartup(new Logger(new OutputLogContext()));
            ClientDbInfo info = WebStartup.Initialize() ? DatabaseXML.FromUid(uid) : null;
            if (info == null)
            {
                Console.WriteLine("no portal database for client " + uid);
                return 2;
            }
            // The portal's own physician rows: the lab's physicians, matched by code.
            List<WebPortalPhysician> web = PhysicianWebDto.Read(info.databasename).Result ?? new List<WebPortalPhysician>();
            foreach (xPortalPhysicians p in physicians)
            {
                // A portal row matched by code is marked Dirty and overwritten, and an unmatched
                // lab physician becomes a New row. Portal rows with no lab match are kept as read.
                WebPortalPhysician w = web.Find(x => x.Physician_code == p.PhysicianCode);
                if (w == null)
                    web.Add(w = new WebPortalPhysician { Physician_code = p.PhysicianCode, Status = eStatus.New });
                else
                    w.Status = eStatus.Dirty;
                // The lab physician's NPI is stored in the portal's upin field.
                w.Physician_upin = p.PhysicianNPI;
                w.Physician_lname = p.PhysicianLastName;
                w.Physician_fname = p.PhysicianFirstName;
                w.Physician_mname = p.PhysicianMiddle;
                w.Enabled = true;
            }
            // Result blocks until the save finishes, and a false result stops the job before the
            // list is printed.
            if (!PhysicianWebDto.InsertOrUpdate(info.databasename, web).Result)
            {
                Console.WriteLine("could not save the physicians in " + info.databasename);
                return 2;
            }
            foreach (WebPortalPhysician w in PhysicianWebDto.Read(info.databasename).Result)
                Console.WriteLine("{0}: physician {1} {2} {3}, {4} {5}", info.databasename, w.Physician_id, w.Physician_code, w.Physician_lname, w.Physician_fname, w.Physician_mname);
            return 0;
        }
    }
}
