/*
 * Moves laboratory samples between MySQL tables and the in-memory Patient, Visit, Sample, Order,
 * DResult and cup objects, in both directions. On reads, each row is copied column by column into
 * an object marked Existing. On writes, the object's eStatus picks the statement: New is inserted
 * and takes its generated id, Dirty is updated, and an order marked Delete is deleted. After a
 * successful write the object is set back to Existing. addSampleOrder and removeSampleOrder change
 * only the in-memory sample and the test count (r_ctests) of its results. updateSample stores
 * those changes later in a fixed order: the sample first, then its orders, then its results. Calls
 * that share one MySQLHelper clear its command parameters between queries, because every parameter
 * that is added stays on the shared command.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// Reading and saving of samples, orders, results, cups and visits for PatientHelper. Methods
    /// that take a MySQLHelper run on that open connection; given null they open and disconnect
    /// their own. Database errors are logged, not thrown.
    /// </summary>
    public partial class PatientHelper
    {
        #region sample reads
        /// <summary>
        /// The samples row only (ReadAllSampleData and readSampleOutputData add what hangs under
        /// it); an empty sample (s_id -1) when there is no such sample.
        /// </summary>
        public Sample readSample(int? sid)
        {
            // Passing a null connection makes readSampleBy open its own connection and disconnect
            // it when done.
            return readSample(sid, null);
        }

        public Sample readSample(int? sid, MySQLHelper dbSQL)
        {
            // The column name is fixed here, and only the looked-up value travels as a query
            // parameter.
            return readSampleBy("s_id", sid, dbSQL);
        }

        public Sample readSample(string accno, MySQLHelper dbSQL)
        {
            return readSampleBy("s_accno", accno, dbSQL);
        }

        /// <summary>
        /// Locks the sample and reads it only when the lock is granted; otherwise null, and the
        /// caller must check locking.lockstatus.
        /// </summary>
        public Sample readSampleLock(int? sid, MySQLHelper dbSQL, out Locking locking)
        {
            // The lock is asked for before anything is read. When it is refused, the method
            // returns null without touching the database.
            LockingHelper lockhelper = new LockingHelper();
            locking = lockhelper.lockRecord(sid, LockType.LSample);
            if (locking.lockstatus != LockStatus.LockOK)
                return null;
            // A granted lock stays held even when no samples row matches; the caller must hand the
            // Locking to releaseLock later.
            return readSample(sid, dbSQL);
        }

        public void releaseLock(Locking thisLock)
        {
            // A new LockingHelper is made for each call; what gets released is determined only by
            // the Locking object passed in.
            LockingHelper lockhelper = new LockingHelper();
            lockhelper.releaseLock(thisLock);
        }

        /// <summary>
        /// The patient of the sample, holding the sample's visit with the sample under it; the
        /// sample gets its orders, results and cups and the output lists of itself and its orders.
        /// </summary>
        public Patient readSampleOutputData(Sample thisSample)
        {
            // The patient tree is built by readSampleDataAll before this connection opens. The
            // orders on thisSample must already be there, because the loop below adds output lists
            // only to the orders the sample already holds.
            Patient pat = readSampleDataAll(thisSample);
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Sid", thisSample.s_id.Get());
                // Clearing the list first means a repeated call replaces the output entries
                // instead of adding them a second time.
                thisSample.OutList.Clear();
                foreach (DataRow row in dbSQL.dtQuery("Select * From soutlist Where so_sid=@Sid").Rows)
                {
                    solist so = new solist();
                    so.so_sid.Set(row["so_sid"]);
                    so.so_devid.Set(row["so_devid"]);
                    so.so_dt.Set(row["so_dt"]);
                    // Convert.ToInt32 on a DBNull column throws InvalidCastException. That lands
                    // in the catch below, and the patient is returned with the output lists only
                    // partly filled.
                    so.so_outtype = (OutType)Convert.ToInt32(row["so_outtype"]);
                    so.so_rpttype = (OutRptType)Convert.ToInt32(row["so_rpttype"]);
                    so.status = eStatus.Existing;
                    thisSample.OutList.Add(so);
                }
                foreach (Order ord in thisSample.orders)
                {
                    // The @Sid parameter from the first query, or the @Oid of the previous order,
                    // has to go before @Oid is added on this shared command.
                    MySQLHelper.clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Oid", ord.o_id.Get());
                    ord.OutList.Clear();
                    // Each order costs one query, so a sample with three orders takes four queries
                    // in all.
                    foreach (DataRow row in dbSQL.dtQuery("Select * From ooutlist Where oo_oid=@Oid").Rows)
                    {
                        oolist oo = new oolist();
                        oo.oo_oid.Set(row["oo_oid"]);
                        oo.oo_devid.Set(row["oo_devid"]);
                        oo.oo_dt.Set(row["oo_dt"]);
                        oo.oo_outtype = (OutType)Convert.ToInt32(row["oo_outtype"]);
                        oo.oo_rpttype = (OutRptType)Convert.ToInt32(row["oo_rpttype"]);
                        oo.status = eStatus.Existing;
                        ord.OutList.Add(oo);
                    }
                }
            }
            catch (Exception eek)
            {
                // A failure here is only logged; the patient from readSampleDataAll is still
                // returned to the caller.
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readSampleOutputData", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return pat;
        }

        /// <summary>
        /// The patient with all visits and the samples rows under them; null when there is no such
        /// patient.
        /// </summary>
        public Patient getPatient(string mrn)
        {
            // When there is no patient, null is returned before any connection is opened.
            Patient pat = this.readPatient(mrn);
            if (pat == null)
                return null;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Mrn", mrn);
                // Ordering by v_dtadmit makes pat.visits run from the earliest admission to the
                // latest.
                DataTable dt = dbSQL.dtQuery("Select * From visit Where v_ptmrn=@Mrn Order By v_dtadmit");
                foreach (DataRow row in dt.Rows)
                {
                    // Each visit is added before its samples are read. If a query fails part way,
                    // the patient comes back with only the visits and samples read up to that
                    // point.
                    Visit vis = setVisitClass(row);
                    pat.visits.Add(vis);
                    MySQLHelper.clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@Vid", vis.v_id.Get());
                    // Only the ids are selected here. Each sample is then read in full by
                    // readSample on this same connection, which is possible because this DataTable
                    // is already filled.
                    DataTable ds = dbSQL.dtQuery("Select s_id From samples Where s_visit=@Vid Order By s_id");
                    foreach (DataRow srow in ds.Rows)
                    {
                        // Passing dbSQL keeps readSampleBy from disconnecting the shared
                        // connection, and readSampleBy returns it with its parameters cleared. The
                        // same Sample object is put in both vis.samples and pat.samplist.
                        Sample sam = readSample(Convert.ToInt32(srow["s_id"]), dbSQL);
                        vis.samples.Add(sam);
                        pat.samplist.Add(sam);
                    }
                }
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-getPatient", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return pat;
        }

        /// <summary>
        /// Every result row of the sample.
        /// </summary>
        public List<DResult> readResults4SampleID(int? sid)
        {
            // An empty list is returned both when there are no rows and when the query fails, so
            // the caller cannot tell those two cases apart.
            List<DResult> list = new List<DResult>();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Sid", sid);
                foreach (DataRow row in dbSQL.dtQuery("Select * From results Where r_sid=@Sid").Rows)
                    list.Add(setDresultClass(row));
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readResults4SampleID", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return list;
        }

        /// <summary>
        /// This returns a new, empty Visit when no row matches or the query fails, never null. The
        /// given connection is disconnected only when the method opened it itself, that is, when
        /// dbSQL is null.
        /// </summary>
        public Visit readVisit(string vid, MySQLHelper dbSQL)
        {
            Visit vis = new Visit();
            MySQLHelper db = dbSQL;
            try
            {
                if (db == null)
                    db = new MySQLHelper();
                // The caller's connection may still carry parameters from earlier queries;
                // clearing before and after the query hands it back without @Vid.
                MySQLHelper.clearParameters(db);
                db.command.Parameters.AddWithValue("@Vid", vid);
                DataTable dt = db.dtQuery("Select * From visit Where v_id=@Vid");
                MySQLHelper.clearParameters(db);
                if (dt.Rows.Count != 0)
                    vis = setVisitClass(dt.Rows[0]);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readVisit", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL == null && db != null)
                    db.Disconnect();
            }
            return vis;
        }

        /// <summary>
        /// The code of the ordering physician, for scripts; empty when unknown.
        /// </summary>
        public string readOrdDocByID(int? id)
        {
            // A null id returns an empty string without querying the database, as
            // genericScalarString does for any null id.
            return genericScalarString("Select doc_code From physicians Where doc_id=@Id", id);
        }

        /// <summary>
        /// The code of the ordering location, for scripts; empty when unknown.
        /// </summary>
        public string readOrdLocByID(int? id)
        {
            return genericScalarString("Select loc_code From locations Where loc_id=@Id", id);
        }

        /// <summary>
        /// The next container number from the CONTAINER counter of autonum.
        /// </summary>
        public string getNextContainer()
        {
            return AutoNumberModel.GetNextContainer();
        }

        /// <summary>
        /// The sample's containers, read on the given connection.
        /// </summary>
        public void readSampleContainer(Sample thisSample, MySQLHelper dbSQL)
        {
            // There is no try block here, so query errors reach the caller, and dbSQL must be an
            // open helper that is not null.
            ContainerHelper ch = new ContainerHelper();
            MySQLHelper.clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Sid", thisSample.s_id.Get());
            DataTable dt = dbSQL.dtQuery("Select * From container Where cont_sid=@Sid");
            MySQLHelper.clearParameters(dbSQL);
            // The list is cleared only after the query has succeeded, so a failing query leaves
            // the old containers in place.
            thisSample.containerList.Clear();
            foreach (DataRow row in dt.Rows)
                thisSample.containerList.Add(ch.setDContainerClass(row));
        }

        /// <summary>
        /// The column is placed into the SQL text with string.Format, and only the value is sent as
        /// a parameter. The public overloads pass only "s_id" or "s_accno". When the query fails
        /// part way, the Sample may come back partly filled.
        /// </summary>
        private Sample readSampleBy(string column, object value, MySQLHelper dbSQL)
        {
            Sample sam = new Sample();
            MySQLHelper db = dbSQL;
            try
            {
                if (db == null)
                    db = new MySQLHelper();
                MySQLHelper.clearParameters(db);
                db.command.Parameters.AddWithValue("@Value", value);
                DataTable dt = db.dtQuery(string.Format("Select * From samples Where {0}=@Value", column));
                MySQLHelper.clearParameters(db);
                // This early return still runs the finally block, so a connection the method
                // opened itself is still disconnected.
                if (dt.Rows.Count == 0)
                    return sam;
                // Only the first row is used; if several samples share one accession number, the
                // rest are ignored.
                setSampleClass(dt.Rows[0], sam);
                // The copy-to physicians of the sample, which the fax, e-mail and report outputs walk.
                db.command.Parameters.AddWithValue("@Sid", sam.s_id.Get());
                foreach (DataRow row in db.dtQuery("Select x_docid From xsamptodoc Where x_sid=@Sid").Rows)
                {
                    int docid = Convert.ToInt32(row["x_docid"]);
                    // Each copy-to physician gets its name from a new PhysicianHelper call. These
                    // entries are marked Existing, so a later save does not treat them as new.
                    sam.copyTo.Add(new DOCSELECT { doc_id = docid, doc_name = new PhysicianHelper().makePhysicianName(docid), status = eStatus.Existing });
                }
                // Removing @Sid matters when the connection is shared: getPatient adds its next
                // @Vid right after this returns.
                MySQLHelper.clearParameters(db);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readSample", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL == null && db != null)
                    db.Disconnect();
            }
            return sam;
        }
        #endregion

        #region row to class
        /// <summary>
        /// Each column is read by name, so a row without one of these columns makes the DataRow
        /// indexer throw ArgumentException. The status Existing means a later save updates the row
        /// rather than inserting it.
        /// </summary>
        public Patient setPatientClass(DataRow row)
        {
            Patient pat = new Patient();
            pat.pt_mrn.Set(row["pt_mrn"]);
            pat.pt_ssn.Set(row["pt_ssn"]);
            pat.pt_emrmrn.Set(row["pt_emrmrn"]);
            pat.pt_fname.Set(row["pt_fname"]);
            pat.pt_lname.Set(row["pt_lname"]);
            pat.pt_mi.Set(row["pt_mi"]);
            pat.pt_sex.Set(row["pt_sex"]);
            pat.pt_dob.Set(row["pt_dob"]);
            pat.pt_tob.Set(row["pt_tob"]);
            pat.pt_dtcreate.Set(row["pt_dtcreate"]);
            pat.pt_createby.Set(row["pt_createby"]);
            pat.pt_addr1.Set(row["pt_addr1"]);
            pat.pt_addr2.Set(row["pt_addr2"]);
            pat.pt_city.Set(row["pt_city"]);
            pat.pt_city2.Set(row["pt_city2"]);
            pat.pt_state.Set(row["pt_state"]);
            pat.pt_zip.Set(row["pt_zip"]);
            pat.pt_country.Set(row["pt_country"]);
            pat.pt_hphone.Set(row["pt_hphone"]);
            pat.pt_wphone.Set(row["pt_wphone"]);
            pat.pt_email.Set(row["pt_email"]);
            pat.pt_cell.Set(row["pt_cell"]);
            pat.pt_race.Set(row["pt_race"]);
            pat.pt_species.Set(row["pt_species"]);
            pat.pt_comments.Set(row["pt_comments"]);
            pat.pt_maidenname.Set(row["pt_maidenname"]);
            pat.pt_primaryphysician.Set(row["pt_primaryphysician"]);
            pat.pt_primarylocation.Set(row["pt_primarylocation"]);
            pat.pt_placermrn.Set(row["pt_placermrn"]);
            pat.pt_fillermrn.Set(row["pt_fillermrn"]);
            pat.status = eStatus.Existing;
            return pat;
        }

        /// <summary>
        /// The column v_placervisit is copied into the property v_placerVisit.
        /// </summary>
        private Visit setVisitClass(DataRow row)
        {
            Visit vis = new Visit();
            vis.v_id.Set(row["v_id"]);
            vis.v_ptmrn.Set(row["v_ptmrn"]);
            vis.v_type.Set(row["v_type"]);
            vis.v_dtadmit.Set(row["v_dtadmit"]);
            vis.v_emr.Set(row["v_emr"]);
            vis.v_ward.Set(row["v_ward"]);
            vis.v_room.Set(row["v_room"]);
            vis.v_heightunits.Set(row["v_heightunits"]);
            vis.v_height.Set(row["v_height"]);
            vis.v_weightunits.Set(row["v_weightunits"]);
            vis.v_weight.Set(row["v_weight"]);
            vis.v_billtype.Set(row["v_billtype"]);
            vis.v_placerVisit.Set(row["v_placervisit"]);
            vis.status = eStatus.Existing;
            return vis;
        }

        private void setSampleClass(DataRow row, Sample sam)
        {
            sam.s_id.Set(row["s_id"]);
            sam.s_accno.Set(row["s_accno"]);
            sam.s_dtcreate.Set(row["s_dtcreate"]);
            sam.s_bycreated.Set(row["s_bycreated"]);
            sam.s_dtordered.Set(row["s_dtordered"]);
            sam.s_byordered.Set(row["s_byordered"]);
            sam.s_collected.Set(row["s_collected"]);
            sam.s_dtcollected.Set(row["s_dtcollected"]);
            sam.s_bycollected.Set(row["s_bycollected"]);
            sam.s_dtreceived.Set(row["s_dtreceived"]);
            sam.s_byreceived.Set(row["s_byreceived"]);
            sam.s_fasting.Set(row["s_fasting"]);
            sam.s_fastinghrs.Set(row["s_fastinghrs"]);
            sam.s_orderphysician.Set(row["s_orderphysician"]);
            sam.s_orderlocation.Set(row["s_orderlocation"]);
            sam.s_visit.Set(row["s_visit"]);
            sam.s_volunit.Set(row["s_volunit"]);
            sam.s_vol.Set(row["s_vol"]);
            sam.s_comments.Set(row["s_comments"]);
            sam.s_status.Set(row["s_status"]);
            sam.s_billed.Set(row["s_billed"]);
            sam.s_dtbilled.Set(row["s_dtbilled"]);
            sam.s_placersample.Set(row["s_placersample"]);
            sam.s_fillersample.Set(row["s_fillersample"]);
            sam.s_hostid.Set(row["s_hostid"]);
            sam.s_reviewed.Set(row["s_reviewed"]);
            sam.s_dtreviewed.Set(row["s_dtreviewed"]);
            sam.s_reviewedby.Set(row["s_reviewedby"]);
            sam.s_msh4.Set(row["s_msh4"]);
            sam.status = eStatus.Existing;
        }

        /// <summary>
        /// Some property names differ from their columns: o_verifyedby reads o_verifiedby and
        /// o_editedby reads o_editby. A rename has to keep the column names in the strings.
        /// </summary>
        private Order setOrderClass(DataRow row)
        {
            Order ord = new Order();
            ord.o_id.Set(row["o_id"]);
            ord.o_containerid.Set(row["o_containerid"]);
            ord.o_status.Set(row["o_status"]);
            ord.o_dtordered.Set(row["o_dtordered"]);
            ord.o_collected.Set(row["o_collected"]);
            ord.o_orderedby.Set(row["o_orderedby"]);
            ord.o_dtcollected.Set(row["o_dtcollected"]);
            ord.o_collectedby.Set(row["o_collectedby"]);
            ord.o_dtstarted.Set(row["o_dtstarted"]);
            ord.o_startedby.Set(row["o_startedby"]);
            ord.o_dtverified.Set(row["o_dtverified"]);
            ord.o_verifyedby.Set(row["o_verifiedby"]);
            ord.o_dtedited.Set(row["o_dtedited"]);
            ord.o_editedby.Set(row["o_editby"]);
            ord.o_sid.Set(row["o_sid"]);
            ord.o_testid.Set(row["o_testid"]);
            ord.o_vid.Set(row["o_vid"]);
            ord.o_billed.Set(row["o_billed"]);
            ord.o_dtbilled.Set(row["o_dtbilled"]);
            ord.o_reviewed.Set(row["o_reviewed"]);
            ord.o_dtreviewed.Set(row["o_dtreviewed"]);
            ord.o_reviewedby.Set(row["o_reviewedby"]);
            ord.status = eStatus.Existing;
            return ord;
        }

        /// <summary>
        /// Also used on the joined cresults rows in setupCupClass, which carry the same r_ columns.
        /// Convert.ToInt32 on a DBNull r_type throws. r_resultsrequired reads the column
        /// r_resultrequired.
        /// </summary>
        private DResult setDresultClass(DataRow res)
        {
            DResult r = new DResult();
            r.r_id.Set(res["r_id"]);
            r.r_rsid.Set(res["r_rsid"]);
            r.r_status.Set(res["r_status"]);
            r.r_resultinfrom.Set(res["r_resultinfrom"]);
            r.r_resultinby.Set(res["r_resultinby"]);
            r.r_dtresultin.Set(res["r_dtresultin"]);
            r.r_dtverified.Set(res["r_dtverified"]);
            r.r_verifiedby.Set(res["r_verifiedby"]);
            r.r_units.Set(res["r_units"]);
            r.r_refflag.Set(res["r_refflag"]);
            r.r_range.Set(res["r_range"]);
            r.r_deltaflag.Set(res["r_deltaflag"]);
            r.r_deltarange.Set(res["r_deltarange"]);
            r.r_fltres.Set(res["r_fltres"]);
            r.r_raw.Set(res["r_raw"]);
            r.r_sid.Set(res["r_sid"]);
            r.r_ctests.Set(res["r_ctests"]);
            r.r_type = (ResultTypes)Convert.ToInt32(res["r_type"]);
            r.r_comment.Set(res["r_comment"]);
            r.r_ancil.Set(res["r_ancil"]);
            r.r_resultsrequired.Set(res["r_resultrequired"]);
            r.status = eStatus.Existing;
            return r;
        }

        /// <summary>
        /// The cup of a cups row with its ctests and cresults rows, read on the given connection.
        /// </summary>
        public Cup setupCupClass(DataRow row, MySQLHelper dbSQL)
        {
            // Like readSampleContainer, this has no try block and needs an open dbSQL. Its query
            // errors reach the caller.
            Cup cup = new Cup();
            cup.cup_idx.Set(row["cup_idx"]);
            cup.cup_sid.Set(row["cup_sid"]);
            cup.cup_container.Set(row["cup_container"]);
            cup.cup_id.Set(row["cup_id"]);
            cup.cup_seq.Set(row["cup_seq"]);
            cup.cup_traycup.Set(row["cup_traycup"]);
            cup.cup_wid.Set(row["cup_wid"]);
            cup.cup_dtcollected.Set(row["cup_dtcollected"]);
            cup.cup_collected.Set(row["cup_collected"]);
            cup.cup_status.Set(row["cup_status"]);
            cup.cup_stype.Set(row["cup_stype"]);
            cup.cup_referenceby.Set(row["cup_referenceby"]);
            cup.cup_instrument.Set(row["cup_instrument"]);
            cup.status = eStatus.Existing;

            MySQLHelper.clearParameters(dbSQL);
            // @Cup stays on the command for both the ctests query and the cresults query, and is
            // removed only after the second one runs.
            dbSQL.command.Parameters.AddWithValue("@Cup", cup.cup_idx.Get());
            foreach (DataRow ct in dbSQL.dtQuery("Select * From ctests Where ct_cup=@Cup").Rows)
            {
                ctests t = new ctests();
                t.ct_idx.Set(ct["ct_idx"]);
                t.ct_tsid.Set(ct["ct_tsid"]);
                t.ct_oid.Set(ct["ct_oid"]);
                t.ct_cup.Set(ct["ct_cup"]);
                t.ct_dwn.Set(ct["ct_dwn"]);
                t.ct_status.Set(ct["ct_status"]);
                t.ct_wid.Set(ct["ct_wid"]);
                t.ct_dtdwn.Set(ct["ct_dtdwn"]);
                t.status = eStatus.Existing;
                cup.ctlist.Add(t);
            }
            // Thanks to the cr_, r_ and rs_ prefixes, the joined columns can share one row without
            // clashing. A cresults row with no matching results row gets DBNull in r_id.
            DataTable dcr = dbSQL.dtQuery("Select cresults.*, results.*, rs_type, rs_name, rs_code From cresults Left Join results On r_id=cr_rid " +
                "Left Join resultstatic On rs_id=cr_rsid Where cr_cup=@Cup");
            MySQLHelper.clearParameters(dbSQL);
            foreach (DataRow cr in dcr.Rows)
            {
                cresults c = new cresults();
                c.cr_idx.Set(cr["cr_idx"]);
                c.cr_cup.Set(cr["cr_cup"]);
                c.cr_rid.Set(cr["cr_rid"]);
                c.cr_status.Set(cr["cr_status"]);
                c.cr_dwn.Set(cr["cr_dwn"]);
                c.cr_rsid.Set(cr["cr_rsid"]);
                c.cr_rstatus.Set(cr["cr_rstatus"]);
                c.cr_wid.Set(cr["cr_wid"]);
                c.cr_comment.Set(cr["cr_comment"]);
                c.cr_refrng.Set(cr["cr_refrng"]);
                c.cr_resflag.Set(cr["cr_resflag"]);
                c.cr_units.Set(cr["cr_units"]);
                c.cr_ctest.Set(cr["cr_ctest"]);
                c.cr_raw.Set(cr["cr_raw"]);
                c.cr_dtdwn.Set(cr["cr_dtdwn"]);
                c.cr_resultsrequired.Set(cr["cr_resultrequired"]);
                c.rs_type.Set(cr["rs_type"]);
                c.rs_name.Set(cr["rs_name"]);
                c.rs_code.Set(cr["rs_code"]);
                // resultdata is built only when the left join found a results row; otherwise it
                // keeps the value it was given when the cresults object was made.
                if (cr["r_id"] != DBNull.Value)
                    c.resultdata = setDresultClass(cr);
                c.status = eStatus.Existing;
                cup.crlist.Add(c);
            }
            return cup;
        }
        #endregion

        #region report and interface reads
        /// <summary>
        /// The medications recorded on the sample (sampledrug).
        /// </summary>
        public List<SampleDrugs> readSampleMeds(int? sid)
        {
            // Like the other readers, this returns an empty list both on failure and when there
            // are no rows.
            List<SampleDrugs> list = new List<SampleDrugs>();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Sid", sid);
                foreach (DataRow row in dbSQL.dtQuery("Select * From sampledrug Where sd_sid=@Sid").Rows)
                {
                    SampleDrugs sd = new SampleDrugs();
                    sd.sd_idx.Set(row["sd_idx"]);
                    sd.sd_sid.Set(row["sd_sid"]);
                    sd.sd_mid.Set(row["sd_mid"]);
                    sd.sd_hrs.Set(row["sd_hrs"]);
                    sd.status = eStatus.Existing;
                    list.Add(sd);
                }
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readSampleMeds", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return list;
        }

        /// <summary>
        /// The ids of the sample's orders whose test holds the result rid (of result type rsid).
        /// </summary>
        public List<int> GetOrderList4Result(int rsid, int rid, int sid)
        {
            List<int> list = new List<int>();
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Rsid", rsid);
                dbSQL.command.Parameters.AddWithValue("@Rid", rid);
                dbSQL.command.Parameters.AddWithValue("@Sid", sid);
                // The query maps the result's type to its tests through xtsrs, then finds this
                // sample's orders for those tests, skipping orders in status D. Group By gives one
                // row per order. For example, if result type 5 belongs to tests 10 and 11 and the
                // sample has live orders for both, two ids come back.
                DataTable dt = dbSQL.dtQuery("Select o_id From results Inner Join xtsrs On x_rs = r_rsid Inner Join orders On o_testid = x_ts And o_sid = r_sid " +
                    "Where r_id=@Rid And r_rsid=@Rsid And r_sid=@Sid And o_status != 'D' Group By o_id");
                foreach (DataRow row in dt.Rows)
                    list.Add(Convert.ToInt32(row["o_id"]));
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-GetOrderList4Result", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return list;
        }

        /// <summary>
        /// Sets the visit's insurance from its visitins row; left null when the visit has none.
        /// </summary>
        public void ReadVisitInsurance(Visit thisVisit)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Vid", thisVisit.v_id.Get());
                DataTable dt = dbSQL.dtQuery("Select * From visitins Where vins_vid=@Vid");
                // When there is no visitins row, thisVisit.insurance is not touched and keeps
                // whatever it held before. Only the first row is read.
                if (dt.Rows.Count != 0)
                {
                    DataRow row = dt.Rows[0];
                    VisitInsurance ins = new VisitInsurance();
                    ins.vins_id.Set(row["vins_id"]);
                    ins.vins_vid.Set(row["vins_vid"]);
                    ins.vins_glname.Set(row["vins_glname"]);
                    ins.vins_gfname.Set(row["vins_gfname"]);
                    ins.vins_gmi.Set(row["vins_gmi"]);
                    ins.vins_gaddr1.Set(row["vins_gaddr1"]);
                    ins.vins_gaddr2.Set(row["vins_gaddr2"]);
                    ins.vins_gcity.Set(row["vins_gcity"]);
                    ins.vins_gcity2.Set(row["vins_gcity2"]);
                    ins.vins_gstate.Set(row["vins_gstate"]);
                    ins.vins_gcountry.Set(row["vins_gcountry"]);
                    ins.vins_gzip.Set(row["vins_gzip"]);
                    ins.vins_grelationship.Set(row["vins_grelationship"]);
                    ins.vins_workmanscomp.Set(row["vins_workmanscomp"]);
                    ins.vins_pinsurance.Set(row["vins_pinsurance"]);
                    ins.vins_pgroup.Set(row["vins_pgroup"]);
                    ins.vins_pplancode.Set(row["vins_pplancode"]);
                    ins.vins_ppolicy.Set(row["vins_ppolicy"]);
                    ins.vins_plname.Set(row["vins_plname"]);
                    ins.vins_pfname.Set(row["vins_pfname"]);
                    ins.vins_pmi.Set(row["vins_pmi"]);
                    ins.vins_prelationship.Set(row["vins_prelationship"]);
                    ins.vins_sinsurance.Set(row["vins_sinsurance"]);
                    ins.vins_sgroup.Set(row["vins_sgroup"]);
                    ins.vins_splancode.Set(row["vins_splancode"]);
                    ins.vins_spolocy.Set(row["vins_spolocy"]);
                    ins.vins_slname.Set(row["vins_slname"]);
                    ins.vins_sfname.Set(row["vins_sfname"]);
                    ins.vins_smi.Set(row["vins_smi"]);
                    ins.vins_srelationship.Set(row["vins_srelationship"]);
                    ins.status = eStatus.Existing;
                    thisVisit.insurance = ins;
                }
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-ReadVisitInsurance", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }
        #endregion

        #region cups
        /// <summary>
        /// Inserts (status New) or updates (Dirty) a cresults row; with fWriteResult the result it
        /// carries is written too. Returns false when a write fails.
        /// </summary>
        public bool writeCResult(cresults cr, bool fWriteResult)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                // The result is written before the cup row, and cr_rid comes from cr itself, not
                // from resultdata. With fWriteResult and a null resultdata, writeDresult throws,
                // the catch logs it, and the method returns false.
                if (fWriteResult && !writeDresult(cr.resultdata, dbSQL))
                    return false;
                // A row that is not New or Dirty counts as a success. With fWriteResult, its
                // result may still have been written just above.
                if (cr.status != eStatus.New && cr.status != eStatus.Dirty)
                    return true;
                string query = "cresults Set cr_cup=@Cup, cr_rid=@Rid, cr_status=@Status, cr_dwn=@Dwn, cr_rsid=@Rsid, cr_rstatus=@Rstatus, cr_wid=@Wid, " +
                    "cr_comment=@Comment, cr_refrng=@Refrng, cr_resflag=@Resflag, cr_units=@Units, cr_ctest=@Ctest, cr_raw=@Raw, cr_dtdwn=@Dtdwn, cr_resultrequired=@Required";
                dbSQL.command.Parameters.AddWithValue("@Cup", cr.cr_cup.Get());
                dbSQL.command.Parameters.AddWithValue("@Rid", cr.cr_rid.Get());
                dbSQL.command.Parameters.AddWithValue("@Status", cr.cr_status.Get());
                dbSQL.command.Parameters.AddWithValue("@Dwn", cr.cr_dwn.Get());
                dbSQL.command.Parameters.AddWithValue("@Rsid", cr.cr_rsid.Get());
                dbSQL.command.Parameters.AddWithValue("@Rstatus", cr.cr_rstatus.Get());
                dbSQL.command.Parameters.AddWithValue("@Wid", cr.cr_wid.Get());
                dbSQL.command.Parameters.AddWithValue("@Comment", cr.cr_comment.Get());
                dbSQL.command.Parameters.AddWithValue("@Refrng", cr.cr_refrng.Get());
                dbSQL.command.Parameters.AddWithValue("@Resflag", cr.cr_resflag.Get());
                dbSQL.command.Parameters.AddWithValue("@Units", cr.cr_units.Get());
                dbSQL.command.Parameters.AddWithValue("@Ctest", cr.cr_ctest.Get());
                dbSQL.command.Parameters.AddWithValue("@Raw", cr.cr_raw.Get());
                // dbDate stores DateTime.MinValue as NULL, and every date column written in this
                // file goes through it.
                dbSQL.command.Parameters.AddWithValue("@Dtdwn", dbDate(cr.cr_dtdwn.Get()));
                dbSQL.command.Parameters.AddWithValue("@Required", cr.cr_resultsrequired.Get());
                bool rc;
                if (cr.status == eStatus.New)
                {
                    // InsertQuery returning -1 is treated as a failure; any other value becomes
                    // the row's cr_idx.
                    int id = dbSQL.InsertQuery("Insert Into " + query);
                    rc = id != -1;
                    if (rc)
                        cr.cr_idx.Set(id);
                }
                else
                {
                    // @Idx is added only for the update, because the insert statement has no Where
                    // clause.
                    dbSQL.command.Parameters.AddWithValue("@Idx", cr.cr_idx.Get());
                    rc = dbSQL.NonQuery("Update " + query + " Where cr_idx=@Idx");
                }
                // Only a successful write turns the status to Existing. A failed row stays New or
                // Dirty, so the next call tries it again.
                if (rc)
                    cr.status = eStatus.Existing;
                return rc;
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-writeCResult", eek.Message.ToString());
                return false;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }

        /// <summary>
        /// Inserts (status New) or updates (Dirty) a ctests row. Returns false when the write fails.
        /// </summary>
        public bool writeCtest(ctests ct)
        {
            // The status check comes before the connection is created, so an unchanged ctests row
            // costs no connection at all.
            if (ct.status != eStatus.New && ct.status != eStatus.Dirty)
                return true;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "ctests Set ct_tsid=@Tsid, ct_oid=@Oid, ct_cup=@Cup, ct_dwn=@Dwn, ct_status=@Status, ct_wid=@Wid, ct_dtdwn=@Dtdwn";
                dbSQL.command.Parameters.AddWithValue("@Tsid", ct.ct_tsid.Get());
                dbSQL.command.Parameters.AddWithValue("@Oid", ct.ct_oid.Get());
                dbSQL.command.Parameters.AddWithValue("@Cup", ct.ct_cup.Get());
                dbSQL.command.Parameters.AddWithValue("@Dwn", ct.ct_dwn.Get());
                dbSQL.command.Parameters.AddWithValue("@Status", ct.ct_status.Get());
                dbSQL.command.Parameters.AddWithValue("@Wid", ct.ct_wid.Get());
                dbSQL.command.Parameters.AddWithValue("@Dtdwn", dbDate(ct.ct_dtdwn.Get()));
                bool rc;
                if (ct.status == eStatus.New)
                {
                    int id = dbSQL.InsertQuery("Insert Into " + query);
                    rc = id != -1;
                    if (rc)
                        ct.ct_idx.Set(id);
                }
                else
                {
                    dbSQL.command.Parameters.AddWithValue("@Idx", ct.ct_idx.Get());
                    rc = dbSQL.NonQuery("Update " + query + " Where ct_idx=@Idx");
                }
                if (rc)
                    ct.status = eStatus.Existing;
                return rc;
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-writeCtest", eek.Message.ToString());
                return false;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }
        #endregion

        #region orders
        /// <summary>
        /// Adds an order for the test and, for each result of the test, a new result in status O
        /// or one more test on a result the sample already holds. Nothing is written here.
        /// </summary>
        public void addSampleOrder(Sample thisSample, int testid)
        {
            // An order for the same test that is not in status D turns this call into a no-op, so
            // ordering a test twice does not double its results.
            if (thisSample.orders.Find(o => o.o_testid.Get() == testid && o.o_status.Get() != "D") != null)
                return;
            Order ord = new Order();
            ord.o_testid.Set(testid);
            ord.o_sid.Set(thisSample.s_id.Get());
            ord.o_vid.Set(thisSample.s_visit.Get());
            ord.o_status.Set("O");
            // The order time is the local DateTime.Now, and the ordering user is taken from
            // global.mUID.
            ord.o_dtordered.Set(DateTime.Now);
            ord.o_orderedby.Set(global.mUID);
            ord.status = eStatus.New;
            thisSample.orders.Add(ord);

            // The order has already been added by this point; if readTest yields null, the sample
            // keeps the order without any results.
            TestsDto test = new TestHelper().readTest(testid);
            if (test == null)
                return;
            foreach (ResultsDto res in test.resultsList)
            {
                // A sample holds at most one DResult per result type, shared by every order whose
                // test contains it, and r_ctests counts those orders. For example, if tests A and
                // B both hold result 7, ordering A creates the result with r_ctests 1, and
                // ordering B then raises it to 2.
                DResult r = thisSample.resultList.Find(x => x.r_rsid.Get() == res.rs_id);
                if (r == null)
                {
                    r = new DResult();
                    r.r_rsid.Set(res.rs_id);
                    r.r_sid.Set(thisSample.s_id.Get());
                    r.r_units.Set(res.rs_units);
                    r.r_status.Set("O");
                    r.r_ctests.Set(1);
                    // A null rs_type becomes 0 before the cast to ResultTypes.
                    r.r_type = (ResultTypes)res.rs_type.GetValueOrDefault();
                    r.r_resultsrequired.Set(res.rs_resultrequired);
                    thisSample.resultList.Add(r);
                    continue;
                }
                // A deleted result starts again empty; a live one counts one more test.
                if (r.r_status.Get() == "D")
                {
                    r.r_status.Set("O");
                    r.r_raw.Set(string.Empty);
                    r.r_refflag.Set(string.Empty);
                    r.r_ctests.Set(1);
                }
                else
                    r.r_ctests.Set(r.r_ctests.Get().GetValueOrDefault() + 1);
                // A result that is still New stays New so that it is inserted later; a stored one
                // becomes Dirty so that it is updated.
                if (r.status != eStatus.New)
                    r.status = eStatus.Dirty;
            }
        }

        /// <summary>
        /// A new order is dropped from the list, a stored one is marked Delete. Each of its results
        /// counts one test less and is set to D when no test is left.
        /// </summary>
        public void removeSampleOrder(Sample thisSample, int testid)
        {
            // This takes the first order for the test, whatever its o_status.
            Order ord = thisSample.orders.Find(o => o.o_testid.Get() == testid);
            if (ord == null)
                return;
            // A New order was never stored and can simply be dropped. A stored order is only
            // marked here, and updateSample deletes it through writeOrder.
            if (ord.status == eStatus.New)
                thisSample.orders.Remove(ord);
            else
                ord.status = eStatus.Delete;

            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Ts", testid);
                // Here the test-to-result mapping is read from xtsrs, whereas addSampleOrder takes
                // it from TestHelper.readTest.
                foreach (DataRow row in dbSQL.dtQuery("Select x_rs From xtsrs Where x_ts=@Ts").Rows)
                {
                    DResult r = thisSample.resultList.Find(x => x.r_rsid.Get() == Convert.ToInt32(row["x_rs"]));
                    if (r == null)
                        continue;
                    // Examples: r_ctests 2 becomes 1 and the result stays live; 1 becomes 0 and
                    // the result is set to D, or removed if it is still New. A null count is read
                    // as 0, which gives -1; that is stored as 0 and also ends in D.
                    int left = r.r_ctests.Get().GetValueOrDefault() - 1;
                    r.r_ctests.Set(left < 0 ? 0 : left);
                    if (left <= 0)
                    {
                        if (r.status == eStatus.New)
                        {
                            thisSample.resultList.Remove(r);
                            continue;
                        }
                        r.r_status.Set("D");
                    }
                    // Every result that is kept becomes Dirty, even one that is still live,
                    // because its r_ctests has changed and must be written.
                    r.status = eStatus.Dirty;
                }
            }
            catch (Exception eek)
            {
                // If the query fails, the order is already dropped or marked Delete, but its
                // results keep their old counts.
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-removeSampleOrder", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }
        #endregion

        #region saves
        /// <summary>
        /// Saves the sample row and its orders. The results are written with fWriteResults, and
        /// also when an order was added or removed, since the results follow their orders.
        /// </summary>
        public void updateSample(Sample thisSample, bool fWriteResults)
        {
            // The sample row is saved first so that a New sample has its s_id before its orders
            // and results are written. If that save fails, nothing else is written.
            if (!saveSample(thisSample))
                return;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                // This has to be worked out before the loop, because writeOrder turns New orders
                // into Existing.
                bool ordersChanged = thisSample.orders.Exists(o => o.status == eStatus.New || o.status == eStatus.Delete);
                // A copy of the list is iterated; orders marked Delete are taken out of the list
                // only after the loop has finished.
                foreach (Order ord in thisSample.orders.ToArray())
                    writeOrder(ord, thisSample, dbSQL);
                // Orders marked Delete leave the list whatever the outcome of their Delete
                // statement, since writeOrder does not report it.
                thisSample.orders.RemoveAll(o => o.status == eStatus.Delete);
                if (fWriteResults || ordersChanged)
                {
                    foreach (DResult r in thisSample.resultList)
                    {
                        // Results made by addSampleOrder before the sample's first save carry the
                        // old s_id. Setting it here gives them the id that saveSample has just
                        // assigned.
                        r.r_sid.Set(thisSample.s_id.Get());
                        // The boolean from writeDresult is ignored here, so a failed result write
                        // does not stop the loop.
                        writeDresult(r, dbSQL);
                    }
                }
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-updateSample", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }

        /// <summary>
        /// Inserts (status New) or updates the samples row. Returns false when the write fails.
        /// </summary>
        public bool saveSample(Sample thisSample)
        {
            MySQLHelper dbSQL = null;
            // rc starts as true because the insert branch sets no flag: a successful insert falls
            // through to the status change with rc still true.
            bool rc = true;
            try
            {
                dbSQL = new MySQLHelper();
                string query = "samples Set s_accno=@Accno, s_dtcreate=@Dtcreate, s_bycreated=@Bycreated, s_dtordered=@Dtordered, s_byordered=@Byordered, " +
                    "s_collected=@Collected, s_dtcollected=@Dtcollected, s_bycollected=@Bycollected, s_dtreceived=@Dtreceived, s_byreceived=@Byreceived, " +
                    "s_fasting=@Fasting, s_fastinghrs=@Fastinghrs, s_orderphysician=@Orderphysician, s_orderlocation=@Orderlocation, s_visit=@Visit, " +
                    "s_volunit=@Volunit, s_vol=@Vol, s_comments=@Comments, s_status=@Status, s_billed=@Billed, s_dtbilled=@Dtbilled, " +
                    "s_placersample=@Placer, s_fillersample=@Filler, s_hostid=@Hostid, s_reviewed=@Reviewed, s_dtreviewed=@Dtreviewed, " +
                    "s_reviewedby=@Reviewedby, s_msh4=@Msh4";
                dbSQL.command.Parameters.AddWithValue("@Accno", thisSample.s_accno.Get());
                dbSQL.command.Parameters.AddWithValue("@Dtcreate", dbDate(thisSample.s_dtcreate.Get()));
                dbSQL.command.Parameters.AddWithValue("@Bycreated", thisSample.s_bycreated.Get());
                dbSQL.command.Parameters.AddWithValue("@Dtordered", dbDate(thisSample.s_dtordered.Get()));
                dbSQL.command.Parameters.AddWithValue("@Byordered", thisSample.s_byordered.Get());
                dbSQL.command.Parameters.AddWithValue("@Collected", thisSample.s_collected.Get());
                dbSQL.command.Parameters.AddWithValue("@Dtcollected", dbDate(thisSample.s_dtcollected.Get()));
                dbSQL.command.Parameters.AddWithValue("@Bycollected", thisSample.s_bycollected.Get());
                dbSQL.command.Parameters.AddWithValue("@Dtreceived", dbDate(thisSample.s_dtreceived.Get()));
                dbSQL.command.Parameters.AddWithValue("@Byreceived", thisSample.s_byreceived.Get());
                dbSQL.command.Parameters.AddWithValue("@Fasting", thisSample.s_fasting.Get());
                dbSQL.command.Parameters.AddWithValue("@Fastinghrs", thisSample.s_fastinghrs.Get());
                dbSQL.command.Parameters.AddWithValue("@Orderphysician", thisSample.s_orderphysician.Get());
                dbSQL.command.Parameters.AddWithValue("@Orderlocation", thisSample.s_orderlocation.Get());
                dbSQL.command.Parameters.AddWithValue("@Visit", thisSample.s_visit.Get());
                dbSQL.command.Parameters.AddWithValue("@Volunit", thisSample.s_volunit.Get());
                dbSQL.command.Parameters.AddWithValue("@Vol", thisSample.s_vol.Get());
                dbSQL.command.Parameters.AddWithValue("@Comments", thisSample.s_comments.Get());
                dbSQL.command.Parameters.AddWithValue("@Status", thisSample.s_status.Get());
                dbSQL.command.Parameters.AddWithValue("@Billed", thisSample.s_billed.Get());
                dbSQL.command.Parameters.AddWithValue("@Dtbilled", dbDate(thisSample.s_dtbilled.Get()));
                dbSQL.command.Parameters.AddWithValue("@Placer", thisSample.s_placersample.Get());
                dbSQL.command.Parameters.AddWithValue("@Filler", thisSample.s_fillersample.Get());
                dbSQL.command.Parameters.AddWithValue("@Hostid", thisSample.s_hostid.Get());
                dbSQL.command.Parameters.AddWithValue("@Reviewed", thisSample.s_reviewed.Get());
                dbSQL.command.Parameters.AddWithValue("@Dtreviewed", dbDate(thisSample.s_dtreviewed.Get()));
                dbSQL.command.Parameters.AddWithValue("@Reviewedby", thisSample.s_reviewedby.Get());
                dbSQL.command.Parameters.AddWithValue("@Msh4", thisSample.s_msh4.Get());
                if (thisSample.status == eStatus.New)
                {
                    int id = dbSQL.InsertQuery("Insert Into " + query);
                    // Returning from inside the try still runs the finally block, so the
                    // connection is disconnected. The sample stays New.
                    if (id == -1)
                        return false;
                    thisSample.s_id.Set(id);
                }
                else
                {
                    dbSQL.command.Parameters.AddWithValue("@Sid", thisSample.s_id.Get());
                    rc = dbSQL.NonQuery("Update " + query + " Where s_id=@Sid");
                }
                if (rc)
                    thisSample.status = eStatus.Existing;
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-saveSample", eek.Message.ToString());
                rc = false;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return rc;
        }

        /// <summary>
        /// Writes every result of the sample that is New or Dirty.
        /// </summary>
        public void saveResults(Sample thisSample)
        {
            // Unlike updateSample, this does not refresh r_sid from the sample before writing.
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                foreach (DResult r in thisSample.resultList)
                    writeDresult(r, dbSQL);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-saveResults", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }

        /// <summary>
        /// This opens a connection of its own for a single result and disconnects it afterwards;
        /// any exception is logged and gives false.
        /// </summary>
        public bool WriteDresult(DResult thisResult)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                return writeDresult(thisResult, dbSQL);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-WriteDresult", eek.Message.ToString());
                return false;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }

        /// <summary>
        /// Inserts a New result (taking its r_id) or updates a Dirty one, on the given connection;
        /// other results are left alone. Returns false when the write fails.
        /// </summary>
        public bool writeDresult(DResult r, MySQLHelper dbSQL)
        {
            // An unchanged result returns true without using dbSQL.
            if (r.status != eStatus.New && r.status != eStatus.Dirty)
                return true;
            // The shared connection may still carry parameters from writeOrder or an earlier
            // result, so they are cleared first.
            MySQLHelper.clearParameters(dbSQL);
            string query = "results Set r_rsid=@Rsid, r_status=@Status, r_resultinfrom=@From, r_resultinby=@By, r_dtresultin=@Dtin, r_dtverified=@Dtver, " +
                "r_verifiedby=@Verby, r_units=@Units, r_refflag=@Refflag, r_range=@Range, r_deltaflag=@Deltaflag, r_deltarange=@Deltarange, " +
                "r_fltres=@Flt, r_raw=@Raw, r_sid=@Sid, r_ctests=@Ctests, r_type=@Type, r_comment=@Comment, r_ancil=@Ancil, r_resultrequired=@Required";
            dbSQL.command.Parameters.AddWithValue("@Rsid", r.r_rsid.Get());
            dbSQL.command.Parameters.AddWithValue("@Status", r.r_status.Get());
            dbSQL.command.Parameters.AddWithValue("@From", r.r_resultinfrom.Get());
            dbSQL.command.Parameters.AddWithValue("@By", r.r_resultinby.Get());
            dbSQL.command.Parameters.AddWithValue("@Dtin", dbDate(r.r_dtresultin.Get()));
            dbSQL.command.Parameters.AddWithValue("@Dtver", dbDate(r.r_dtverified.Get()));
            dbSQL.command.Parameters.AddWithValue("@Verby", r.r_verifiedby.Get());
            dbSQL.command.Parameters.AddWithValue("@Units", r.r_units.Get());
            dbSQL.command.Parameters.AddWithValue("@Refflag", r.r_refflag.Get());
            dbSQL.command.Parameters.AddWithValue("@Range", r.r_range.Get());
            dbSQL.command.Parameters.AddWithValue("@Deltaflag", r.r_deltaflag.Get());
            dbSQL.command.Parameters.AddWithValue("@Deltarange", r.r_deltarange.Get());
            dbSQL.command.Parameters.AddWithValue("@Flt", r.r_fltres.Get());
            dbSQL.command.Parameters.AddWithValue("@Raw", r.r_raw.Get());
            dbSQL.command.Parameters.AddWithValue("@Sid", r.r_sid.Get());
            dbSQL.command.Parameters.AddWithValue("@Ctests", r.r_ctests.Get());
            // The enum is stored as its integer value, the same value setDresultClass casts back
            // from r_type.
            dbSQL.command.Parameters.AddWithValue("@Type", (int)r.r_type);
            dbSQL.command.Parameters.AddWithValue("@Comment", r.r_comment.Get());
            dbSQL.command.Parameters.AddWithValue("@Ancil", r.r_ancil.Get());
            dbSQL.command.Parameters.AddWithValue("@Required", r.r_resultsrequired.Get());
            bool rc;
            if (r.status == eStatus.New)
            {
                int id = dbSQL.InsertQuery("Insert Into " + query);
                rc = id != -1;
                if (rc)
                    r.r_id.Set(id);
            }
            else
            {
                dbSQL.command.Parameters.AddWithValue("@Rid", r.r_id.Get());
                rc = dbSQL.NonQuery("Update " + query + " Where r_id=@Rid");
            }
            // Clearing again hands the connection back without this result's parameters, ready for
            // the next writeDresult or writeOrder.
            MySQLHelper.clearParameters(dbSQL);
            if (rc)
                r.status = eStatus.Existing;
            return rc;
        }

        /// <summary>
        /// Inserts a New order, updates a Dirty one and deletes one marked Delete.
        /// </summary>
        private void writeOrder(Order ord, Sample thisSample, MySQLHelper dbSQL)
        {
            // The connection is shared with the other writes made by updateSample, so leftover
            // parameters are removed before anything is added.
            MySQLHelper.clearParameters(dbSQL);
            if (ord.status == eStatus.Delete)
            {
                dbSQL.command.Parameters.AddWithValue("@Oid", ord.o_id.Get());
                // The outcome of this Delete is not checked, and the order's status is left as
                // Delete.
                dbSQL.NonQuery("Delete From orders Where o_id=@Oid");
                MySQLHelper.clearParameters(dbSQL);
                return;
            }
            if (ord.status != eStatus.New && ord.status != eStatus.Dirty)
                return;
            // Orders created before the sample's first save get the s_id that saveSample has just
            // assigned.
            ord.o_sid.Set(thisSample.s_id.Get());
            // The started, verified, edited and billed columns that setOrderClass reads are not in
            // this statement. An update leaves them as they are in the table, and an insert leaves
            // them to the table.
            string query = "orders Set o_containerid=@Cont, o_status=@Status, o_dtordered=@Dtord, o_collected=@Coll, o_orderedby=@Ordby, " +
                "o_dtcollected=@Dtcoll, o_collectedby=@Collby, o_sid=@Sid, o_testid=@Test, o_vid=@Vid, o_reviewed=@Rev, o_dtreviewed=@Dtrev, o_reviewedby=@Revby";
            dbSQL.command.Parameters.AddWithValue("@Cont", ord.o_containerid.Get());
            dbSQL.command.Parameters.AddWithValue("@Status", ord.o_status.Get());
            dbSQL.command.Parameters.AddWithValue("@Dtord", dbDate(ord.o_dtordered.Get()));
            dbSQL.command.Parameters.AddWithValue("@Coll", ord.o_collected.Get());
            dbSQL.command.Parameters.AddWithValue("@Ordby", ord.o_orderedby.Get());
            dbSQL.command.Parameters.AddWithValue("@Dtcoll", dbDate(ord.o_dtcollected.Get()));
            dbSQL.command.Parameters.AddWithValue("@Collby", ord.o_collectedby.Get());
            dbSQL.command.Parameters.AddWithValue("@Sid", ord.o_sid.Get());
            dbSQL.command.Parameters.AddWithValue("@Test", ord.o_testid.Get());
            dbSQL.command.Parameters.AddWithValue("@Vid", ord.o_vid.Get());
            dbSQL.command.Parameters.AddWithValue("@Rev", ord.o_reviewed.Get());
            dbSQL.command.Parameters.AddWithValue("@Dtrev", dbDate(ord.o_dtreviewed.Get()));
            dbSQL.command.Parameters.AddWithValue("@Revby", ord.o_reviewedby.Get());
            bool rc;
            if (ord.status == eStatus.New)
            {
                int id = dbSQL.InsertQuery("Insert Into " + query);
                rc = id != -1;
                if (rc)
                    ord.o_id.Set(id);
            }
            else
            {
                dbSQL.command.Parameters.AddWithValue("@Oid", ord.o_id.Get());
                rc = dbSQL.NonQuery("Update " + query + " Where o_id=@Oid");
            }
            MySQLHelper.clearParameters(dbSQL);
            if (rc)
                ord.status = eStatus.Existing;
        }
        #endregion

        /// <summary>
        /// DateTime.MinValue, the containers' "no date", is stored as NULL.
        /// </summary>
        private static object dbDate(DateTime value)
        {
            // For example, an unset cr_dtdwn of DateTime.MinValue is written as NULL, while any
            // other date is written as is.
            return value == DateTime.MinValue ? (object)DBNull.Value : value;
        }

        /// <summary>
        /// A null id returns an empty string without opening a connection. Query errors are logged,
        /// and then an empty string is returned too.
        /// </summary>
        private string genericScalarString(string query, object id)
        {
            string temp = string.Empty;
            if (id == null)
                return temp;
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Id", id);
                temp = dbSQL.getScalarString(query);
            }
            catch (Exception eek)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper", eek.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return temp;
        }
    }
}
