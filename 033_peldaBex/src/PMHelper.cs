/*
 * Reads and writes drug, medication, drug family, specimen validity and drug order records in a
 * MySQL database, turning rows into model objects and objects back into SQL. Most public methods
 * open their own MySQLHelper, run string-built or parameterised SQL, and disconnect in a finally
 * block. Private helpers that take a MySQLHelper argument reuse the caller's open connection, so
 * they must run before that caller disconnects. Writes branch on the object's eStatus: New inserts
 * and keeps the generated key, Dirty updates, Delete removes, and a successful write usually moves
 * the status to Existing. Database errors are caught and logged, so callers get empty lists, null,
 * -1 or false instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace peldaBex
{
    public class PMHelper
    {
        /// <summary>
        /// Shared logger instance. Every catch block in this class sends the exception message to
        /// it under the Database error type instead of rethrowing.
        /// </summary>
        private xLogger logger = xLogger.Instance;

        /// <summary>
        /// Loads every drugstatic row with its joined resultstatic columns, sorted by rs_name. The
        /// left join keeps drugs that have no matching result row. Each row also pulls its cutoffs
        /// on the same connection. If any query throws, the drugs built up to that point are
        /// returned.
        /// </summary>
        public List<Drugs> readAllDrugs()
        {
            TestHelper th = new TestHelper();
            List<Drugs> drugList = new List<Drugs>();
            MySQLHelper dbSQL = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            string query = string.Empty;

            try
            {
               dbSQL = new MySQLHelper();
                query = "Select * from drugstatic Left Join resultstatic ON rs_id = sdrug_rsid Order By rs_name";
                dt = dbSQL.dtQuery(query);
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    // setDrugClass runs a further cutoff query through dbSQL, so this call must
                    // happen while the connection is still open, before the finally block
                    // disconnects it.
                    drugList.Add(setDrugClass(row, dbSQL));
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return drugList;
        }

        /// <summary>
        /// Resolves each medication-to-metabolite link to a drug by matching the link's met value
        /// against sdrug_idx, using one connection for every lookup. A link with no drugstatic row
        /// adds nothing, so the result can be shorter than meta. If one lookup throws, the drugs
        /// found before it are still returned.
        /// </summary>
        private List<Drugs> readDrugs(List<MedToMetabolite> meta)
        {
            List<Drugs> drugList = new List<Drugs>();
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                foreach (MedToMetabolite mtm in meta)
                {
                    // Each link runs its own query. With three links, three selects go through the
                    // same open connection.
                    System.Data.DataTable dt = dbSQL.dtQuery(string.Format("Select * from drugstatic Left Join resultstatic ON rs_id = sdrug_rsid Where sdrug_idx = {0}", mtm.met));
                    foreach (System.Data.DataRow row in dt.Rows)
                    {
                        drugList.Add(setDrugClass(row, dbSQL));
                    }
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return drugList;
        }

        /// <summary>
        /// Returns the drug whose sdrug_idx equals drugIdx_, or null when no row matches or the
        /// query fails. The loop assigns on every row, so if several rows matched, the last one
        /// would be returned.
        /// </summary>
        public Drugs readDrug(int? drugIdx_)
        {
            TestHelper th = new TestHelper();
            MySQLHelper dbSQL = null;
            Drugs drug = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                // The index is appended as text. A null drugIdx_ turns into an empty string, so
                // the statement ends in '=' and fails; that failure is logged and the method
                // returns null.
                query = "Select * from drugstatic Left Join resultstatic ON rs_id = sdrug_rsid Where sdrug_idx =" + drugIdx_.ToString();
                dt = dbSQL.dtQuery(query);
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    drug = setDrugClass(row, dbSQL);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return drug;
        }

        /// <summary>
        /// Looks a drug up by its result id (sdrug_rsid) rather than its own key. Only the first
        /// matching row is mapped. With no match or an error the result is null.
        /// </summary>
        public Drugs ReadDrugByRsid(int? rsid_)
        {
            MySQLHelper dbSQL = null;
            Drugs drug = null;
            try
            {
                dbSQL = new MySQLHelper();
                string query = $@"
SELECT 
    *
FROM
     drugstatic
Left Join resultstatic ON rs_id = sdrug_rsid
WHERE
     sdrug_rsid = {rsid_}
";
                 System.Data.DataTable dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count > 0)
                {
                    drug = setDrugClass(dt.Rows[0], dbSQL);
                }

            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return drug;

        }
        public void writeDrugStatic(Drugs drug)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                string query = "Insert Into drugstatic ";
                query = setStaticDrugQuery(query);
                // Parameters are bound after the SQL text is built. setDrugParameters first clears
                // any parameters left on the command.
                setDrugParameters(drug, dbSQL);
                drug.sdrug_idx.Set(dbSQL.InsertQuery(query));
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// Saves a drug according to its status and returns its sdrug_idx. It returns -1 when
        /// nothing was written: status Existing or Delete, a failed insert, or a logged exception.
        /// The cutoff list is saved only after a successful write, because each cutoff needs the
        /// drug's key.
        /// </summary>
        public int writeDrug(Drugs thisDrug)
        {
            MySQLHelper dbSQL = null;
            int idx = -1;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                switch (thisDrug.status)
                {
                    case eStatus.New:
                        query = "Insert Into drugstatic ";
                        query = setDrugQuery(query, true);
                        setDrugParameters(thisDrug, dbSQL);
                        // The generated key replaces whatever sdrug_idx held before. A -1 from
                        // InsertQuery counts as failure and leaves status New, so a later call
                        // tries the insert again.
                        thisDrug.sdrug_idx.Set(dbSQL.InsertQuery(query));
                        if (thisDrug.sdrug_idx.Get() != -1)
                        {
                            idx = thisDrug.sdrug_idx.Get().Value;
                            thisDrug.status = eStatus.Existing;
                        }
                        break;
                    // The update finds the row through the @Idx parameter, so sdrug_idx must
                    // already hold the drug's key. If it is null, reading .Value below throws
                    // after the update, and the catch leaves idx at -1, so no cutoffs are written.
                    case eStatus.Dirty:
                        query = "Update drugstatic ";
                        query = setDrugQuery(query, false);
                        setDrugParameters(thisDrug, dbSQL);
                        dbSQL.NonQuery(query);
                       idx = thisDrug.sdrug_idx.Get().Value;
                        thisDrug.status = eStatus.Existing;
                        break;

                }
            } catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            } finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            // write the cutoffs
            if (idx != -1)
            {
                // Cutoffs are written after the drug's connection has closed. writeCutOff opens a
                // separate connection for each cutoff.
                foreach (CutOff thisCut in thisDrug.cutoffList)
                {
                    // Copies the drug key into every cutoff, so the cutoffs of a newly inserted
                    // drug point at the key just generated. Each cutoff is then written according
                    // to its own status.
                    thisCut.cutoff_dsrug_idx.Set(thisDrug.sdrug_idx.Get());
                    writeCutOff(thisCut);
                }
             }

            return idx;
        }

        private string setStaticDrugQuery(string query)
        {
            query = string.Format("{0} set sdrug_idx = @Idx,", query);
            query = string.Format("{0} sdrug_rsid = @Rsid,", query);
            query = string.Format("{0} sdrug_detectionwin = @Detection,", query);
            query = string.Format("{0} sdrug_noana_rx = @NoAna,", query);
            query = string.Format("{0} sdrug_norx_ana = @NoRx,", query);
            query = string.Format("{0} sdrug_drgf_idx = @Drgf,", query);
            query = string.Format("{0} sdrug_dectrnglow = @DrgLow,", query);
            query = string.Format("{0} sdrug_dectrnghigh = @DrgHigh,", query);
            query = string.Format("{0} sdrug_isparent = @IsParent,", query);
            query = string.Format("{0} sdrug_hrs = @Hrs,", query);
            query = string.Format("{0} sdrug_order = @Order", query);

            return query;
        }

        private string setDrugQuery(string query, bool newflag)
        {
            query = string.Format("{0} Set sdrug_rsid = @Rsid,", query);
            query = string.Format("{0} sdrug_detectionwin = @Detection,", query);
            query = string.Format("{0} sdrug_noana_rx = @NoAna,", query);
            query = string.Format("{0} sdrug_norx_ana = @NoRx,", query);
            query = string.Format("{0} sdrug_drgf_idx = @Drgf,", query);
            query = string.Format("{0} sdrug_dectrnglow = @DrgLow,", query);
            query = string.Format("{0} sdrug_dectrnghigh = @DrgHigh,", query);
            query = string.Format("{0} sdrug_isparent = @IsParent,", query);
            query = string.Format("{0} sdrug_hrs = @Hrs,", query);
            query = string.Format("{0} sdrug_order = @Order", query);
            if (newflag == false)
            {
                query = string.Format("{0} Where sdrug_idx = @Idx", query);
            }
            return query;
        }

        private void setDrugParameters(Drugs thisDrug, MySQLHelper dbSQL)
        {
            // The helper's command is reused across statements, so parameters from an earlier
            // statement are removed before the new ones are added.
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Rsid", thisDrug.sdrug_rsid.Get());
            dbSQL.command.Parameters.AddWithValue("@Detection", thisDrug.sdrug_detectionwin.Get());
            dbSQL.command.Parameters.AddWithValue("@NoAna", thisDrug.sdrug_noana_rx.Get());
            dbSQL.command.Parameters.AddWithValue("@NoRx", thisDrug.sdrug_norx_ana.Get());
            dbSQL.command.Parameters.AddWithValue("@Drgf", thisDrug.sdrug_drgf_idx.Get());
            dbSQL.command.Parameters.AddWithValue("@DrgLow", thisDrug.sdrug_decttnglow.Get());
            dbSQL.command.Parameters.AddWithValue("@DrgHigh", thisDrug.sdrug_dectrnghigh.Get());
            dbSQL.command.Parameters.AddWithValue("@IsParent", thisDrug.sdrug_isparent.Get());
            dbSQL.command.Parameters.AddWithValue("@Hrs", thisDrug.sdrug_hrs.Get());
            dbSQL.command.Parameters.AddWithValue("@Idx", thisDrug.sdrug_idx.Get());
            dbSQL.command.Parameters.AddWithValue("@Order", thisDrug.sdrug_order.Get());

        }

        private string setDrugxQuery(string query, bool newflag)
        {

            query = string.Format("{0} Set drugx_parent = @Parent,", query);
            query = string.Format("{0} drugx_metabolite = @Meta ", query);
            if (!newflag)
            {
                query = string.Format("{0} Where drugx_idx = @IDX", query);
            }
                return query;

        }

        private void setDrugxParameters(DrugxParentMeta thisDrugx, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Parent", thisDrugx.drugx_parent.Get());
            dbSQL.command.Parameters.AddWithValue("@Meta", thisDrugx.drugx_metabolite.Get());
            dbSQL.command.Parameters.AddWithValue("@IDX", thisDrugx.drugx_idx.Get());

        }

        /// <summary>
        /// Returns the cross-reference rows in which the given drug is the metabolite, each marked
        /// Existing, using the caller's open connection. Exceptions are not caught here, so they
        /// reach the caller's handler.
        /// </summary>
        private List<DrugxParentMeta> readDrugx(Drugs thisDrug, MySQLHelper dbSQL)
        {
            List<DrugxParentMeta> drugx = new List<DrugxParentMeta>();
            string query = "Select * from drugxparentmeta where drugx_metabolite = " + thisDrug.sdrug_idx.Get().ToString();
            System.Data.DataTable dt = dbSQL.dtQuery(query);
            foreach (System.Data.DataRow row in dt.Rows)
            {
                DrugxParentMeta drug = new DrugxParentMeta();
                drug.drugx_idx.Set(row["drugx_idx"]);
                drug.drugx_parent.Set(row["drugx_parent"]);
                drug.drugx_metabolite.Set(row["drugx_metabolite"]);
                drug.status = eStatus.Existing;
                drugx.Add(drug);
            }
            return drugx;
        }

        /// <summary>
        /// Applies the cross-reference's status: New inserts, Dirty updates by drugx_idx, and
        /// Delete removes by drugx_idx. Returns false when the insert reports -1, the update or
        /// delete reports failure, or an exception is logged. Any other status writes nothing and
        /// returns true.
        /// </summary>
        public bool writeDrugx(DrugxParentMeta xref)
        {
            MySQLHelper dbSQL = new MySQLHelper();
            bool fStatus = true;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                switch (xref.status)
                {
                    case eStatus.New:
                        query = "Insert Into drugxparentmeta ";
                        query = setDrugxQuery(query, true);
                        setDrugxParameters(xref, dbSQL);
                        if (dbSQL.InsertQuery(query) == -1)
                        {
                            fStatus = false;
                        }
                        else
                        {
                            xref.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update drugxparentmeta ";
                        query = setDrugxQuery(query, false);
                        setDrugxParameters(xref, dbSQL);
                         fStatus = dbSQL.NonQuery(query);
                        if (fStatus)
                        {
                            xref.status = eStatus.Existing;
                        }

                        break;
                    case eStatus.Delete:
                        // Status stays Delete after the row is removed, so writing the same object
                        // again repeats the delete.
                        query = "Delete From drugxparentmeta Where drugx_idx = " + xref.drugx_idx.Get().ToString();
                        fStatus = dbSQL.NonQuery(query);
                        break;

                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
                fStatus = false;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return fStatus;
        }

        /// <summary>
        /// Reads every cutoff row for the drug on the caller's connection. The drug link is copied
        /// from the drug object rather than from the row. Each cutoff is identified by the pair
        /// (cutoff_sdrug_idx, cutoff_st_idx), which is what writeCutOff matches on for updates and
        /// deletes.
        /// </summary>
        private List<CutOff> readCutOff(Drugs thisDrug, MySQLHelper dbSQL)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            List<CutOff> cutList = new List<CutOff>();

            string query = string.Format("Select * from cutoff Where cutoff_sdrug_idx = {0}", thisDrug.sdrug_idx.Get());
            dt = dbSQL.dtQuery(query);
            foreach (System.Data.DataRow row in dt.Rows)
            {
                CutOff cut = new CutOff();
                cut.cutoff_dsrug_idx.Set(thisDrug.sdrug_idx.Get());
                cut.cutoff_st_idx.Set(row["cutoff_st_idx"]);
                cut.cutoff_value.Set(row["cutoff_value"]);
                cut.status = eStatus.Existing;
                cutList.Add(cut);
            }

            return cutList;
        }

        /// <summary>
        /// Saves one cutoff on its own connection. There is no single-column key: updates and
        /// deletes match on the drug index plus cutoff_st_idx. Changing either of those on a Dirty
        /// cutoff therefore targets a different row, or none.
        /// </summary>
        private bool writeCutOff(CutOff thisCut)
        {
            MySQLHelper dbSQL = new MySQLHelper();
            bool fStatus = true;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                switch (thisCut.status)
                {
                    case eStatus.New:
                        // The insert uses MySQL's INSERT ... SET form. A -1 from InsertQuery
                        // counts as failure and keeps status New.
                        query = "insert Into cutoff Set cutoff_sdrug_idx = @Didx, cutoff_st_idx=@Stidx, cutoff_value = @Value";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Didx", thisCut.cutoff_dsrug_idx.Get());
                        dbSQL.command.Parameters.AddWithValue("@Stidx", thisCut.cutoff_st_idx.Get());
                        dbSQL.command.Parameters.AddWithValue("@Value", thisCut.cutoff_value.Get());
                        if (dbSQL.InsertQuery(query) == -1)
                        {
                            fStatus = false;
                        }
                        else
                        {
                            thisCut.status = eStatus.Existing;
                        }

                        break;
                    case eStatus.Dirty:
                        // Only cutoff_value changes. The two identifying columns appear only in
                        // the Where clause.
                        query = "Update cutoff set cutoff_value=@Value Where cutoff_sdrug_idx = @Didx And cutoff_st_idx=@Stidx";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Value", thisCut.cutoff_value.Get());
                        dbSQL.command.Parameters.AddWithValue("@Didx", thisCut.cutoff_dsrug_idx.Get());
                        dbSQL.command.Parameters.AddWithValue("@Stidx", thisCut.cutoff_st_idx.Get());
                        fStatus = dbSQL.NonQuery(query);
                        if (fStatus)
                        {
                            thisCut.status = eStatus.Existing;
                        }

                        break;
                    case eStatus.Delete:
                        query = "Delete From cutoff Where cutoff_sdrug_idx = @Didx And cutoff_st_idx=@Stidx";
                        clearParameters(dbSQL);
                        dbSQL.command.Parameters.AddWithValue("@Didx", thisCut.cutoff_dsrug_idx.Get());
                        dbSQL.command.Parameters.AddWithValue("@Stidx", thisCut.cutoff_st_idx.Get());

                        fStatus = dbSQL.NonQuery(query);
                        break;

                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
                fStatus = false;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return fStatus;
        }

        /// <summary>
        /// Maps one joined drugstatic/resultstatic row to a Drugs object marked Existing.
        /// TestHelper.initResult builds the analyte from the same row, so every caller's query
        /// selects the joined resultstatic columns. The cutoff list is then read through the
        /// passed-in connection, so the caller must still be connected.
        /// </summary>
        private Drugs setDrugClass(System.Data.DataRow dr, MySQLHelper dbSQL)
        {
            TestHelper th = new TestHelper();
            Drugs thisDrug = new Drugs();
            thisDrug.sdrug_idx.Set(dr["sdrug_idx"]);
            thisDrug.sdrug_rsid.Set(dr["sdrug_rsid"]);
            thisDrug.sdrug_detectionwin.Set(dr["sdrug_detectionwin"]);
            thisDrug.sdrug_noana_rx.Set(dr["sdrug_noana_rx"]);
            thisDrug.sdrug_norx_ana.Set(dr["sdrug_norx_ana"]);
            thisDrug.sdrug_drgf_idx.Set(dr["sdrug_drgf_idx"]);
            thisDrug.sdrug_isparent.Set(dr["sdrug_isparent"]);
            thisDrug.sdrug_decttnglow.Set(dr["sdrug_dectrnglow"]);
            thisDrug.sdrug_dectrnghigh.Set(dr["sdrug_dectrnghigh"]);
            thisDrug.sdrug_order.Set(dr["sdrug_order"]);
            thisDrug.sdrug_hrs.Set(dr["sdrug_hrs"]);
            thisDrug.analyte = th.initResult(dr);
            thisDrug.status = eStatus.Existing;
            thisDrug.cutoffList = readCutOff(thisDrug, dbSQL);
            return thisDrug;
        }

        /// <summary>
        /// Deletes only the drugstatic row. Cutoffs, cross-references and medication links that
        /// refer to this index are not touched by this method.
        /// </summary>
        public void deleteDrug(int? idx_)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.NonQuery(string.Format("Delete From drugstatic Where sdrug_idx = {0}", idx_));
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }

        /// <summary>
        /// Removes every medication link whose met equals the given index, whichever medication it
        /// belongs to.
        /// </summary>
        public void deleteMedToDrug(int? idx_)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.NonQuery(string.Format("Delete From xmedtomet Where met = {0}", idx_));
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }
        /// <summary>
        /// Loads every medication sorted by pmed_name, with its links and linked drugs. For each
        /// medication, readMedToMetaboliteByMed and readDrugs each open a connection of their own,
        /// so N medications mean 2N+1 connections in all, plus one cutoff query per drug.
        /// </summary>
        public List<Medications> readAllMedications()
        {
            List<Medications> medList = new List<Medications>();
            MySQLHelper dbSQL = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                query = "Select * from medication Order By pmed_name";
                dt = dbSQL.dtQuery(query);
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    Medications med = new Medications();
                    med.pmed_idx.Set(row["pmed_idx"]);
                    med.pmed_name.Set(row["pmed_name"]);
                    med.pmed_class.Set(row["pmed_class"]);
                    med.pmed_all.Set(row["pmed_all"]);
                    med.medToMetabolite = readMedToMetaboliteByMed(med.pmed_idx.Get());
                    med.metaboliteList = readDrugs(med.medToMetabolite);
                    // count is the number of link rows, not the number of drugs found. A link
                    // whose met has no drugstatic row makes count larger than
                    // metaboliteList.Count.
                    med.count = med.medToMetabolite.Count;

                    medList.Add(med);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return medList;
        }

        public Medications readMedication(string name_, bool fAnalyte = true)
        {
            Medications med = null;
            MySQLHelper dbSQL = null;
            System.Data.DataTable dt = new System.Data.DataTable();

            try
            {
                dbSQL = new MySQLHelper();
                clearParameters(dbSQL);
                dbSQL.command.Parameters.AddWithValue("@Name", name_);
                dt = dbSQL.dtQuery("Select * from medication Where pmed_name=@Name");
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    med = new Medications();
                    med.pmed_idx.Set(row["pmed_idx"]);
                    med.pmed_name.Set(row["pmed_name"]);
                    if (fAnalyte)
                    {
                        med.medToMetabolite = readMedToMetaboliteByMed(med.pmed_idx.Get());
                    }
                    med.status = eStatus.Existing;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return med;
        }

        /// <summary>
        /// Find medications by medication class idx
        /// </summary>
        /// <param name="class_">idx of the class</param>
        /// <returns>List</returns>
        public List<Medications> readMedicationsByClass(int class_)
        {
            MySQLHelper dbSQL = null;
            List<Medications> medList = new List<Medications>();

            try
            {
                dbSQL = new MySQLHelper();
                System.Data.DataTable dt = dbSQL.dtQuery(string.Format("Select * From medication Where pmed_class = {0}", class_));
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    Medications med = new Medications();
                    med.pmed_idx.Set(row["pmed_idx"]);
                    med.pmed_name.Set(row["pmed_name"]);
                    med.pmed_class.Set(row["pmed_class"]);
                    med.pmed_all.Set(row["pmed_all"]);
                    // Each medication is expanded the same way as in readAllMedications: links
                    // first, then linked drugs, then count taken from the links. Every lookup uses
                    // a separate connection.
                    med.medToMetabolite = readMedToMetaboliteByMed(med.pmed_idx.Get());
                    med.metaboliteList = readDrugs(med.medToMetabolite);
                    med.count = med.medToMetabolite.Count;
                    medList.Add(med);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return medList;
        }

        /// <summary>
        /// Loads one medication by pmed_idx with all fields, links and linked drugs. Returns null
        /// if no row matches or the query fails.
        /// </summary>
        public Medications readMedication(int? idx_)
        {
            Medications med = null;
            MySQLHelper dbSQL = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                query = "Select * from medication Where pmed_idx = " + idx_.ToString();
                dt = dbSQL.dtQuery(query);
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    med = new Medications();
                    med.pmed_idx.Set(row["pmed_idx"]);
                    med.pmed_name.Set(row["pmed_name"]);
                    med.pmed_class.Set(row["pmed_class"]);
                    med.pmed_all.Set(row["pmed_all"]);
                    med.medToMetabolite = readMedToMetaboliteByMed(med.pmed_idx.Get());
                    med.metaboliteList = readDrugs(med.medToMetabolite);
                    med.count = med.medToMetabolite.Count;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return med;
        }

        /// <summary>
        /// Saves a medication by status and returns its pmed_idx, or -1 if nothing was written.
        /// After a successful insert or update, every link in medToMetabolite gets the medication
        /// index and is written on the same still-open connection, each according to its own
        /// status.
        /// </summary>
        public int writeMedications(Medications thisMed)
        {
            MySQLHelper dbSQL = null;
            int idx = -1;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                switch (thisMed.status)
                {
                    case eStatus.New:
                        query = "Insert Into medication ";
                        query = setMedicationQuery(query, true);
                        setMedicationParameters(thisMed, dbSQL);
                        // On insert, the generated key goes into pmed_idx before the links use it.
                        // A -1 leaves status New and skips the links.
                        thisMed.pmed_idx.Set(dbSQL.InsertQuery(query));
                        if (thisMed.pmed_idx.Get() != -1)
                        {
                            idx = thisMed.pmed_idx.Get().Value;
                            thisMed.status = eStatus.Existing;

                            foreach (MedToMetabolite metamap in thisMed.medToMetabolite)
                            {
                                metamap.med = thisMed.pmed_idx.Get().Value;
                                writeMedToMetabolite(metamap, dbSQL);
                            }

                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update medication ";
                        query = setMedicationQuery(query, false);
                        setMedicationParameters(thisMed, dbSQL);
                        // Links are written only when the update reports success.
                        if (dbSQL.NonQuery(query) == true)
                        {
                            idx = thisMed.pmed_idx.Get().Value;
                            thisMed.status = eStatus.Existing;

                            foreach (MedToMetabolite metamap in thisMed.medToMetabolite)
                            {
                                metamap.med = thisMed.pmed_idx.Get().Value;
                                writeMedToMetabolite(metamap, dbSQL);
                            }

                        }
                        break;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }


            return idx;
        }

        /// <summary>
        /// Marks each link in medToMetabolite as Delete and removes it, then removes the medication
        /// row, all on one connection. The medication row is matched on med.idx. Links not present
        /// in the list are left in xmedtomet.
        /// </summary>
        public void deleteMedication(Medications med)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                foreach (MedToMetabolite metamap in med.medToMetabolite)
                {
                    metamap.status = eStatus.Delete;
                    writeMedToMetabolite(metamap, dbSQL);
                }
                dbSQL.NonQuery(string.Format("Delete From medication Where pmed_idx = {0}", med.idx));
            }

            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PM Helper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

        }
        private string setMedicationQuery(string query, bool newflag)
        {

            query = string.Format("{0} set pmed_name = @Name, ", query);
            query = string.Format("{0} pmed_class = @Class,", query);
            query = string.Format("{0} pmed_all = @All", query);
            if (!newflag)
            {
                query = string.Format("{0} Where pmed_idx = @Idx", query);
            }

            return query;
        }

        private void setMedicationParameters(Medications thisMed, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Name", thisMed.pmed_name.Get());
            dbSQL.command.Parameters.AddWithValue("@Class", thisMed.pmed_class.Get());
            dbSQL.command.Parameters.AddWithValue("@All", thisMed.pmed_all.Get());
            dbSQL.command.Parameters.AddWithValue("@Idx", thisMed.pmed_idx.Get());
        }


        /// <summary>
        /// Returns the links for one medication, each marked Existing, with med taken from the
        /// argument and met read from the row. The (int) cast needs met to come back as a 32-bit
        /// integer. Any other type throws, is logged, and the links read so far are returned.
        /// </summary>
        public List<MedToMetabolite> readMedToMetaboliteByMed(int? med_)
        {
            MySQLHelper dbSQL = null;
            List<MedToMetabolite> myList = new List<MedToMetabolite>();

            try
            {
                dbSQL = new MySQLHelper();
                System.Data.DataTable dt = dbSQL.dtQuery(string.Format("Select * from xmedtomet Where med={0}", med_));
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    MedToMetabolite mtm = new MedToMetabolite
                    {
                        med = med_.Value,
                        met = (int)row["met"],
                        status = eStatus.Existing
                    };
                    myList.Add(mtm);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PM Helper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return myList;
        }

        /// <summary>
        /// Writes one link on the caller's connection. A link has no separate key and is identified
        /// by the (med, met) pair. New inserts it and Delete removes it, while Add and Existing do
        /// nothing. New and Dirty move to Existing after the statement runs, whatever NonQuery
        /// returns.
        /// </summary>
        private void writeMedToMetabolite(MedToMetabolite mtm, MySQLHelper dbSQL)
        {
            switch (mtm.status)
            {
                case eStatus.New:
                    dbSQL.NonQuery(string.Format("Insert Into xmedtomet set med = {0}, met = {1}", mtm.med, mtm.met));
                    mtm.status = eStatus.Existing;
                    break;
                case eStatus.Dirty:
                    // The Set and Where clauses use the same pair, so this rewrites the row with
                    // its own values.
                    dbSQL.NonQuery(string.Format("Update xmedtomet set med = {0}, met = {1} Where med = {0} and met = {1}", mtm.med, mtm.met));
                    mtm.status = eStatus.Existing;
                    break;
                case eStatus.Delete:
                    dbSQL.NonQuery(string.Format("Delete From xmedtomet Where med = {0} and met = {1}", mtm.med, mtm.met));
                    break;
                case eStatus.Add:
                    break;
            } 

        }

        /// <summary>
        /// Returns the drugfamily table as a raw DataTable. On error, the empty table created at
        /// the start is returned.
        /// </summary>
        public System.Data.DataTable readDtDrugFamies()
        {
            MySQLHelper dbSQL = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                query = "Select * from drugfamily";
                dt = dbSQL.dtQuery(query);
            } catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());

            } finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
                return dt;
        }
        
        /// <summary>
        /// Loads every drug family sorted by drgf_name, together with the number of medications
        /// assigned to it. Returns the families read so far if an error occurs.
        /// </summary>
        public List<DrugFamily> readAllDrugFamilies()
        {
            List<DrugFamily>  familyList = new List<DrugFamily> ();
            MySQLHelper dbSQL = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                // The correlated subquery counts the medications whose pmed_class equals each
                // family's drgf_idx. For example, family 3 with two medications whose pmed_class
                // is 3 gets parentCount 2.
                query = "SELECT drgf_idx,drgf_name,drgf_order,(SELECT COUNT(*) FROM medication WHERE pmed_class = drgf_idx) AS parentCount FROM drugfamily ORDER BY drgf_name";
                dt = dbSQL.dtQuery(query);
                 foreach (System.Data.DataRow row in dt.Rows)
                {
                    DrugFamily f = new DrugFamily();
                    f.drgf_idx.Set(row["drgf_idx"]);
                    f.drgf_name.Set(row["drgf_name"]);
                    f.drgf_order.Set(row["drgf_order"]);
                    // MySQL returns COUNT(*) as a 64-bit integer, which a direct (int) unboxing
                    // cast would reject, so Convert is used.
                    f.parentCount = Convert.ToInt32(row["parentCount"]);
                    familyList.Add(f);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "PMHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return familyList;
        }

        /// <summary>
        /// Returns the same object after saving it by status, or null when the insert reports -1 or
        /// any exception occurs, so callers must check for null. For Dirty, status becomes Existing
        /// after the update whatever NonQuery returns.
        /// </summary>
        public DrugFamily writeDrugFamily(DrugFamily thisFamily)
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                switch (thisFamily.status)
                {
                    case eStatus.New:
                        query = "Insert Into drugfamily ";
                        query = setFamilyQuery(query, true);
                        setFamilyParameters(thisFamily, dbSQL);
                        thisFamily.drgf_idx.Set(dbSQL.InsertQuery(query));
                        if (thisFamily.drgf_idx.Get() != -1)
                        {
                            thisFamily.status = eStatus.Existing;
                        } else
                        {
                            thisFamily = null;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update drugfamily ";
                        query = setFamilyQuery(query, false);
                        setFamilyParameters(thisFamily, dbSQL);
                        dbSQL.NonQuery(query);
                        thisFamily.status = eStatus.Existing;
                        break;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
                thisFamily = null;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return thisFamily;
        }

        /// <summary>
        /// Returns a family only when exactly one row matches drgf_idx; zero rows give null.
        /// parentCount comes from the same medication count used by readAllDrugFamilies, run as a
        /// second query on the same connection.
        /// </summary>
        public DrugFamily readDrugFamily(int? idx_)
        {
            DrugFamily thisFamily = null;
            MySQLHelper dbSQL = null;

            try
            {
               dbSQL = new MySQLHelper();
                System.Data.DataTable dt = dbSQL.dtQuery($@"Select * from drugfamily Where drgf_idx = {idx_}");
                if (dt.Rows.Count == 1)
                {
                    System.Data.DataRow row = dt.Rows[0];
                    {
                        thisFamily = new DrugFamily();
                        thisFamily.drgf_idx.Set(row["drgf_idx"]);
                        thisFamily.drgf_name.Set(row["drgf_name"]);
                        thisFamily.drgf_order.Set(row["drgf_order"]);
                        thisFamily.parentCount = dbSQL.getScalarInt("SELECT Count(*) FROM medication " +
                            $@"WHERE pmed_class = {thisFamily.drgf_idx.Get()}");
                    }
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

            return thisFamily;
        }

        /// <summary>
        /// Turns a missing family or a failed read into an empty string instead of null.
        /// </summary>
        public string readFamilyName(int? idx_)
        {
            DrugFamily thisFamily = readDrugFamily(idx_);
            if (thisFamily != null)
            {
                return thisFamily.drgf_name.Get();
            }
            return string.Empty;
        }

        /// <summary>
        /// Removes only the drugfamily row. Medications whose pmed_class points at it are not
        /// changed here.
        /// </summary>
        public void deleteFamily(int? idx_)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.NonQuery(string.Format("Delete From drugfamily where drgf_idx = {0}", idx_));
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());

            } finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }

        }
        private string setFamilyQuery(string query, bool newflag)
        {
            query = string.Format("{0} set drgf_name = @Name,", query);
            query = string.Format("{0} drgf_order = @Order", query);
            if (!newflag)
            {
                query = string.Format("{0} Where drgf_idx = @Idx", query);
            }
            return query;
        }

        private void setFamilyParameters(DrugFamily thisFamily, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Name", thisFamily.drgf_name.Get());
            dbSQL.command.Parameters.AddWithValue("@Order", thisFamily.drgf_order.Get());
            dbSQL.command.Parameters.AddWithValue("@Idx", thisFamily.drgf_idx.Get());

        }


        //*************************************************
        //*
        //*    Specimen Validity
        //*
        //*************************************************
        public List<SpecimenValidity> readSpecimenValidity()
        {
            // Loads every specimen validity entry with its result code, result name and
            // interpretation ranges. The result is fetched for each row through
            // TestHelper.readResultByID, apart from this connection, while the interpretations are
            // read on this method's own connection.
            List<SpecimenValidity> myList = new List<SpecimenValidity>();
            MySQLHelper dbSQL = null;

            TestHelper th = new TestHelper();
            try
            {
                dbSQL = new MySQLHelper();
                string query = "Select * from drugspecimenvalidity ";
                System.Data.DataTable dt = dbSQL.dtQuery(query);
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    SpecimenValidity sv = new SpecimenValidity();
                    sv.dsv_idx.Set(row["dsv_idx"]);
                    sv.dsv_rsid.Set(row["dsv_rsid"]);
                    sv.status = eStatus.Existing;
                    ResultDto r = th.readResultByID(sv.dsv_rsid.Get());
                    sv.resultCode.Set(r.rs_code);
                    sv.resultName.Set(r.rs_name);
                    sv.interpretation = readDsvi(sv.dsv_idx.Get(), dbSQL);
                    myList.Add(sv);
                }
            } catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "dsv read", e.Message.ToString());
            } finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }


            return myList;
        }

        /// <summary>
        /// Saves an entry and its interpretation ranges by status, all on one connection. A New
        /// insert counts as successful only when the returned key is above zero. That key is then
        /// copied into every interpretation's dsvi_dsv_idx before they are written, because the
        /// interpretations of a new entry have no parent key yet.
        /// </summary>
        public bool writeSpecimenValidity(SpecimenValidity sv)
        {
            MySQLHelper dbSQL = null;
            bool fStatus = true;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                switch (sv.status)
                {
                    case eStatus.New:
                        query = "Insert Into drugspecimenvalidity ";
                        query = setSpecimenValidityQuery(query, true);
                        setSpecimenValidityParameters(sv, dbSQL);
                        int idx = dbSQL.InsertQuery(query);
                        if (idx > 0)
                        {
                            sv.dsv_idx.Set(idx);
                            sv.status = eStatus.Existing;
                            foreach (SpecimeValidityInterp dsvi in sv.interpretation)
                            {
                                dsvi.dsvi_dsv_idx.Set(idx);
                            }
                            writeDsvi(sv.interpretation, dbSQL);
                        }
                        else
                        {
                            fStatus = false;
                        }

                        break;
                    // Dirty copies the parent key onto every interpretation, so ranges added to an
                    // existing entry link to it. Each range is then written according to its own
                    // status.
                    case eStatus.Dirty:
                        {
                            query = "Update drugspecimenvalidity ";
                            query = setSpecimenValidityQuery(query, false);
                            setSpecimenValidityParameters(sv, dbSQL);
                            dbSQL.NonQuery(query);
                            sv.status = eStatus.Existing;
                            foreach (SpecimeValidityInterp dsvi in sv.interpretation)
                            {
                                dsvi.dsvi_dsv_idx.Set(sv.dsv_idx.Get());
                            }
                            writeDsvi(sv.interpretation, dbSQL);
                        } break;
                    case eStatus.Delete:
                        {
                            // Delete removes the parent row by @Idx. writeDsvi then handles each
                            // interpretation by its own status rather than forcing it to Delete,
                            // so only interpretations already marked Delete are removed.
                            query = "Delete From drugspecimenvalidity Where dsv_idx = @Idx";
                            setSpecimenValidityParameters(sv, dbSQL);
                            dbSQL.NonQuery(query);
                            writeDsvi(sv.interpretation, dbSQL);

                        }
                        break;
                }
            } catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "dsv write", e.Message.ToString());
            } finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }


            return fStatus;
        }

        /// <summary>
        /// Removes all interpretation rows for the entry first and then the entry itself, so no
        /// drugspecimeninterp row is left pointing at a dsv_idx that no longer exists.
        /// </summary>
        public void deleteSpecimentValidity(int idx)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                 dbSQL.NonQuery(string.Format("Delete From drugspecimeninterp Where dsvi_dsv_idx = {0}", idx));
                dbSQL.NonQuery(string.Format("Delete From drugspecimenvalidity Where dsv_idx ={0}", idx));
            } catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "dsv read", e.Message.ToString());
            } finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }

        private string setSpecimenValidityQuery(string query, bool newflag)
        {
            query = string.Format("{0} Set dsv_rsid = @Rsid", query);
            if (!newflag)
            {
                query = string.Format("{0} Where dsv_idx = @Idx", query);
            }

            return query;

        }

        private void setSpecimenValidityParameters(SpecimenValidity sv, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Rsid", sv.dsv_rsid.Get());
            dbSQL.command.Parameters.AddWithValue("@Idx", sv.dsv_idx.Get());

        }

        /// <summary>
        /// Reads the ranges for one entry on the caller's connection, sorted by dsvi_rnglow
        /// ascending, so callers receive them from the lowest range upward.
        /// </summary>
        private List<SpecimeValidityInterp> readDsvi(int? idx, MySQLHelper dbSQL)
        {
            List<SpecimeValidityInterp> myList = new List<SpecimeValidityInterp>();
            string query;
            query = "Select * From drugspecimeninterp Where dsvi_dsv_idx =" + idx.ToString() + " Order By dsvi_rnglow";
            System.Data.DataTable dt = dbSQL.dtQuery(query);
            foreach (System.Data.DataRow row in dt.Rows)
            {
                SpecimeValidityInterp dsvi = new SpecimeValidityInterp();
                dsvi.dsvi_idx.Set(row["dsvi_idx"]);
                dsvi.dsvi_dsv_idx.Set(row["dsvi_dsv_idx"]);
                dsvi.dsvi_rnghigh.Set(row["dsvi_rnghigh"]);
                dsvi.dsvi_rnglow.Set(row["dsvi_rnglow"]);
                dsvi.dsvi_comment.Set(row["dsvi_comment"]);
                myList.Add(dsvi);
            }

            return myList;
        }

        /// <summary>
        /// Writes each interpretation by status on the given connection. An insert counts only when
        /// the returned key is above zero, and that key becomes dsvi_idx. Delete uses dsvi_idx
        /// inline. Exceptions are not caught here, so one failing row stops the remaining rows and
        /// reaches the caller's handler.
        /// </summary>
        private void writeDsvi(List<SpecimeValidityInterp> dsvi, MySQLHelper dbSQL)
        {
            foreach (SpecimeValidityInterp d in dsvi)
            {
                string query = string.Empty;
                switch (d.status)
                {
                    case eStatus.New:
                        query = "Insert Into drugspecimeninterp ";
                        query = setSpecimenInterpQuery(query, true);
                        setSpecimenInterpParameters(d, dbSQL);
                        int idx = dbSQL.InsertQuery(query);
                        if (idx > 0)
                        {
                            d.dsvi_idx.Set(idx);
                            d.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update drugspecimeninterp ";
                        query = setSpecimenInterpQuery(query, false);
                        setSpecimenInterpParameters(d, dbSQL);
                        if (dbSQL.NonQuery(query))
                        {
                            d.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Delete:
                        query = "Delete From drugspecimeninterp Where dsvi_idx = " + d.dsvi_idx.Get().ToString();
                        dbSQL.NonQuery(query);
                        break;
                }
            }
        }

        private string setSpecimenInterpQuery(string query, bool newflag)
        {
            query = string.Format("{0} Set dsvi_dsv_idx = @DsvIdx,", query);
            query = string.Format("{0} dsvi_rnglow = @Rnglow,", query);
            query = string.Format("{0} dsvi_rnghigh = @Rnghigh,", query);
            query = string.Format("{0} dsvi_comment = @Comment", query);
            if (!newflag)
            {
                query = string.Format("{0} Where dsvi_idx = @IDX", query);
            }

            return query;
        }

        private void setSpecimenInterpParameters(SpecimeValidityInterp dsvi, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@DsvIdx", dsvi.dsvi_dsv_idx.Get());
            dbSQL.command.Parameters.AddWithValue("@Rnglow", dsvi.dsvi_rnglow.Get());
            dbSQL.command.Parameters.AddWithValue("@Rnghigh", dsvi.dsvi_rnghigh.Get());
            dbSQL.command.Parameters.AddWithValue("@Comment", dsvi.dsvi_comment.Get());
            dbSQL.command.Parameters.AddWithValue("@IDX", dsvi.dsvi_idx.Get());


        }

        /// <summary>
        /// Builds a list of medication indexes and names from readAllMedications. That call also
        /// loads links, drugs and cutoffs for every medication, though only m.idx and the name are
        /// kept.
        /// </summary>
        public List<Relationship> getRelationships()
        {
            List<Relationship> rList = new List<Relationship>();

            List<Medications> mList = readAllMedications();
            foreach (Medications m in mList)
            {
                Relationship r = new Relationship();
                r.pmed_idx.Set(m.idx);
                r.pmed_name.Set(m.pmed_name.Get());
                rList.Add(r);
            }

            return rList;
        }


        //*************************************************
        //*
        //*    DrugOrder Interp
        //*
        //*************************************************
        public DrugOrder readDrugOrder(int idx)
        {
            // Reads one drug order by its idx and maps the first row. Returns null when nothing
            // matches or when setOrderClass throws.
            MySQLHelper dbSQL = null;
            DrugOrder order = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                query = $"Select * from drugorder Where idx = {idx};";
                System.Data.DataTable dt = dbSQL.dtQuery(query);
                if (dt.Rows.Count != 0)
                {
                    System.Data.DataRow row = dt.Rows[0];
                    order = setOrderClass(row);
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
            return order;
        }

        /// <summary>
        /// Deletes by metabolite_idx, not by the order's own idx, so every order row for that
        /// metabolite is removed.
        /// </summary>
        public void deleteDrugOrder(int metaboliteIdx)
        {
            MySQLHelper dbSQL = null;

            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.NonQuery(string.Format("Delete From drugorder Where metabolite_idx={0}", metaboliteIdx));
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }

        /// <summary>
        /// New stores the InsertQuery result in idx and becomes Existing unless that result is -1.
        /// Dirty updates by idx. Nothing is returned, so callers check dorder_.idx and status to
        /// see what happened.
        /// </summary>
        public void writeDrugOrder(DrugOrder dorder_)
        {
            MySQLHelper dbSQL = null;
            string query = string.Empty;

            try
            {
                dbSQL = new MySQLHelper();
                switch (dorder_.status)
                {
                    case eStatus.New:
                        query = "Insert Into drugorder ";
                        query = setDrugOrderQuery(query, true);
                        setDrugOrderParameters(dorder_, dbSQL);
                        dorder_.idx = dbSQL.InsertQuery(query);
                        if (dorder_.idx != -1)
                        {
                            dorder_.status = eStatus.Existing;
                        }
                        break;
                    case eStatus.Dirty:
                        query = "Update drugorder ";
                        query = setDrugOrderQuery(query, false);
                        setDrugOrderParameters(dorder_, dbSQL);
                        dbSQL.NonQuery(query);
                        dorder_.status = eStatus.Existing;
                        break;
                }
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "TestHelper", e.Message.ToString());
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }

        private string setDrugOrderQuery(string query, bool newflag)
        {
            query = string.Format("{0} Set class_idx = @CLASS,", query);
            query = string.Format("{0} metabolite_idx = @METABOLITE,", query);
            // order is a reserved word in MySQL, so the column name is wrapped in backticks.
            query = string.Format("{0} `order` = @ORDER", query);
            if (!newflag)
            {
                query = string.Format("{0} Where idx = @Idx", query);
            }

            return query;
        }

        private void setDrugOrderParameters(DrugOrder order_, MySQLHelper dbSQL)
        {
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@CLASS", order_.class_idx);
            dbSQL.command.Parameters.AddWithValue("@METABOLITE", order_.metabolite_idx);
            dbSQL.command.Parameters.AddWithValue("@ORDER", order_.order);
            dbSQL.command.Parameters.AddWithValue("@Idx", order_.idx);
        }

        /// <summary>
        /// Direct (int) casts unbox the row values, so each column must hold a 32-bit integer. A
        /// NULL arrives as DBNull and makes the cast throw, which readDrugOrder logs before
        /// returning null.
        /// </summary>
        private DrugOrder setOrderClass(System.Data.DataRow row)
        {
            DrugOrder dorder = new DrugOrder
            {
                class_idx = (int)row["class_idx"],
                metabolite_idx = (int)row["metabolite_idx"],
                order = (int)row["order"],
                idx = (int)row["idx"],
                status = eStatus.Existing
            };
            return dorder;
        }


        //*************************************************
        //*
        //*    Common
        //*
        //*************************************************
        private void clearParameters(MySQLHelper dbSQL)
        {
            // Removes every parameter from the helper's shared command. The count is read once
            // because it shrinks with each removal, and removing index 0 that many times empties
            // the list. For example, with 3 parameters the loop runs 3 times, each time dropping
            // whichever parameter is first.
            int iMax = dbSQL.command.Parameters.Count;
            for (int i = 0; i < iMax; i++)
            {
                dbSQL.command.Parameters.RemoveAt(0);
            }
        }
    }
}
