/*
 * Gathers a client's ordering reference data from database queries and portal reads and maps each
 * row into the portal's info types: orderable tests, static race codes, billing types,
 * relationship codes, medication names, the client's ICD codes and authorized physicians.
 * CreateWebInit fills only tests, races and physicians onto a caller-supplied init object.
 * CreateCompendium builds a full xwmInfoResponse addressed from this lab to the given server. Both
 * share the private row mappers, and getTestInfo issues one extra query per compendium entry, so
 * the number of queries grows with the number of tests.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex
{
    public class BuildCompendium
    {
        /// <summary>
        /// globalData supplies the lab GUID that CreateCompendium uses as the sending entity.
        /// </summary>
        private GlobalData globalData = GlobalData.Instance;
        private xPortalHelper xph = new xPortalHelper();
        private PatientHelper ph = new PatientHelper();

        public xwmWebPortalInit CreateWebInit(xwmWebPortalInit xwm)
        {
            // The "B" format gives the Guid as hyphenated hex digits inside braces, and that
            // string is the client key passed to both portal reads below.
            string sclientIid = xwm.ClientUid.ToString("B");
            List<xPortalCompendium> lfromPortalCompendiums = xph.ReadxPortalCompendium(sclientIid);
            // Each list is replaced rather than appended to, so any tests, races or physicians
            // already on xwm are dropped; the same object is then returned.
            xwm.OrderableTests = new List<TestInfo>();
            foreach (var testCompend in lfromPortalCompendiums)
            {
                xwm.OrderableTests.Add(getTestInfo(testCompend));
            }
            // Only racestatic rows with sr_type 0 are loaded, which is the same filter
            // CreateCompendium uses.
            var raceTable = ph.genericDtQuery("SELECT sr_code, sr_desc FROM racestatic WHERE sr_type = 0");
            xwm.Races = new List<RaceInfo>();
            foreach (System.Data.DataRow rows in raceTable.Rows)
            {
                xwm.Races.Add(getRaceInfo(rows));
            }
            // get physicians
            var physicians = xph.readxPortalPhysicians(sclientIid);
            xwm.AuthorizedPhysicians = new List<PhysicianInfo>();
            foreach (var value in physicians)
            {
                // Copies six fields from each portal physician record; CreateCompendium repeats
                // the same mapping.
                PhysicianInfo item = new PhysicianInfo()
                {
                    physicianId = value.PhysicianId,
                    physicianCode = value.PhysicianCode,
                    physicianNPI = value.PhysicianNPI,
                    physicianLastName = value.PhysicianLastName,
                    physicianFirstName = value.PhysicianFirstName,
                    physicianMiddle = value.PhysicianMiddle
                };
                xwm.AuthorizedPhysicians.Add(item);
            }
            return xwm;
        }
        /// <summary>
        /// Unlike CreateWebInit, ClientUid arrives as a string. It is passed unchanged to the
        /// portal reads and the ICD filter, and is parsed as a Guid only when the response is
        /// built.
        /// </summary>
        public xwmInfoResponse CreateCompendium(string ClientUid, string serverUid)
        {
            List<TestInfo> TestList = new List<TestInfo>();
            List<RaceInfo> Races = new List<RaceInfo>();
            List<BillingInfo> Billis = new List<BillingInfo>();
            List<string> Relationships = new List<string>();
            List<string> medications = new List<string>();
            List<IcdInfo> Icd = new List<IcdInfo>();
            List<PhysicianInfo> physicians = new List<PhysicianInfo>();
            // userInfo is never filled here, so the response always carries an empty user list.
            List<UserInfo> userInfo = new List<UserInfo>();

            //get tests

            List<xPortalCompendium> lfromPortalCompendiums = xph.ReadxPortalCompendium(ClientUid);

            foreach (var testCompend in lfromPortalCompendiums)
            {
                TestList.Add(getTestInfo(testCompend));
            }

            var raceTable = ph.genericDtQuery("SELECT sr_code, sr_desc FROM racestatic WHERE sr_type = 0");

            foreach (System.Data.DataRow rows in raceTable.Rows)
            {
                Races.Add(getRaceInfo(rows));
            }

            var biliTable = ph.genericDtQuery("SELECT bt_code, bt_description FROM billingtype ");

            foreach (System.Data.DataRow row in biliTable.Rows)
            {
                Billis.Add(getBillingInfo(row));
            }

            // Relationships and medications are sent as bare strings, one per row, not as code and
            // description pairs.
            var relationshipTable= ph.genericDtQuery("SELECT rel_code FROM relationships ");

            foreach (System.Data.DataRow row in relationshipTable.Rows)
            {
                Relationships.Add(row["rel_code"].ToString());
            }

            var medicationTable = ph.genericDtQuery("SELECT pmed_name FROM medication");
            foreach (System.Data.DataRow row in medicationTable.Rows)
            {
                medications.Add(row["pmed_name"].ToString());
            }
            // The client id is escaped with MySqlHelper.EscapeString and quoted. A null id becomes
            // an empty string, so the query then matches rows whose ClientUid is empty.
            var icdTable = ph.genericDtQuery($"SELECT Code, Description FROM xportalicd Where ClientUid = '{MySql.Data.MySqlClient.MySqlHelper.EscapeString(ClientUid ?? string.Empty)}'");
            foreach (System.Data.DataRow row in icdTable.Rows)
            {
                Icd.Add(getIcdInfo(row));
            }

            var phyTable = xph.readxPortalPhysicians(ClientUid);
            foreach (var row in phyTable)
            {
                PhysicianInfo item = new PhysicianInfo()
                {
                    physicianId = row.PhysicianId,
                    physicianCode = row.PhysicianCode,
                    physicianNPI = row.PhysicianNPI,
                    physicianLastName = row.PhysicianLastName,
                    physicianFirstName = row.PhysicianFirstName,
                    physicianMiddle = row.PhysicianMiddle
                };
                physicians.Add(item);
            }

            // Guid.Parse runs only here, after all queries have finished. A malformed ClientUid,
            // serverUid or xLabGUID throws FormatException (ArgumentNullException when null), and
            // the gathered lists are lost. SourceDeviceUid is a fresh Guid on every call.
            xwmInfoResponse info = new xwmInfoResponse()
            {
                ClientUid = Guid.Parse(ClientUid),
                SendingEntityUidType = kvKey.LiquidLogic,
                SendingEntityUid = Guid.Parse(globalData.xLabGUID),
                RecipientEntityUidType = kvKey.Portal,
                RecipientEntityUid = Guid.Parse(serverUid),
                SourceDeviceUid = Guid.NewGuid(),
                StatusCode = kvStatusCode.Ok,
                ResponseCode = kvCommandCode.Ok,
                OrderableTests = TestList,
                Races = Races,
                BillingType = Billis,
                Relationships = Relationships,
                medications = medications,
                Icd = Icd,
                AuthorizedPhysicians = physicians,
                userInfo = userInfo,
            };
            return info;
        }
        /// <summary>
        /// Looks up the test by oTest.testid and reads only the first row. The LEFT JOIN keeps a
        /// test that has no primary container; cs_name and cs_notes are then DBNull, and ToString
        /// turns them into empty strings.
        /// </summary>
        private TestInfo getTestInfo(xPortalCompendium oTest)
        {
            var table = ph.genericDtQuery($"SELECT ts_code, ts_name, cs_name, cs_notes FROM teststatic " +
                $"LEFT JOIN containerstatic ON cs_id = ts_primarycontainer WHERE ts_id = {oTest.testid}");

            // When no teststatic row matches, the returned TestInfo carries only the order
            // position, and code, name, container and instructions stay unset.
            if (table.Rows.Count == 0)
                return new TestInfo()
                {
                    orderOrder = oTest.order.ToString()
                };
            else
                return new TestInfo()
                {
                    orderCode = table.Rows[0]["ts_code"].ToString(),
                    orderName = table.Rows[0]["ts_name"].ToString(),
                    orderContainer = table.Rows[0]["cs_name"].ToString(),
                    orderInstructions = table.Rows[0]["cs_notes"].ToString(),
                    orderOrder = oTest.order.ToString()
                };
        }
        /// <summary>
        /// The race and billing mappers read columns by name, so the queries above must select
        /// exactly these column names.
        /// </summary>
        private RaceInfo getRaceInfo(System.Data.DataRow row)
        {
            return new RaceInfo()
            {
                code = row["sr_code"].ToString(),
                desc = row["sr_desc"].ToString()
            };
        }

        private BillingInfo getBillingInfo(System.Data.DataRow row)
        {
            return new BillingInfo()
            {
                code = row["bt_code"].ToString(),
                desc = row["bt_description"].ToString()
            };
        }
        private RelationshipInfo getRelationshipInfo(System.Data.DataRow row)
        {
            return new RelationshipInfo()
            {
                Id = row.ToInt("rel_id", true).Value,
                Code = row.ToDbString("rel_codecode"),
                Description = row.ToDbString("rel_code")
            };
        }
        /// <summary>
        /// ICD rows use the capitalised Code and Description columns selected in CreateCompendium.
        /// </summary>
        private IcdInfo getIcdInfo(System.Data.DataRow row)
        {
            return new IcdInfo()
            {
                code = row["Code"].ToString(),
                desc = row["Description"].ToString()
            };

        }
    }
}
