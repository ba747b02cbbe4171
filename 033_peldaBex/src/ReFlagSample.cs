/*
 * Recomputes the reference flag and range text of stored results, for one sample or for every
 * sample of a patient, and saves them. reflagAll takes a patient lock unless one is already held,
 * then calls reflag per sample. reflag likewise takes a sample lock if needed, reads the patient
 * data, reflags each result through reflagResult and saves. A lock is released by the same method
 * that took it, and locks already held are left alone. dob and coll are instance fields
 * overwritten by each reflag call.
 */
using System;

namespace peldaBex
{
    public class ReFlagSample
    {
        DateTime dob, coll;

        PatientHelper ph = new PatientHelper();
        DateTimeHandler dth = new DateTimeHandler();
        TestHelper th = new TestHelper();
        LockingHelper lh = new LockingHelper();

        public ReFlagSample()
        {
        }

        /// <summary>
        /// The loop stops at the first sample for which reflag returns false. The patient lock is
        /// released only when this call took it, that is when lObj is non-null.
        /// </summary>
        public bool reflagAll(string mrn, bool resetOuput = true)
        {
            bool sts = false;

            Locking lObj = null;
            Patient patObj = null;

            if (!lh.IsLocked(mrn, LockType.LPatient))
            {
                patObj = ph.readPatientLock(mrn, out lObj);
                if (lObj.lockstatus != LockStatus.LockOK)
                {
                    return false;
                }
                // readPatientLock reads the patient row only; the samples come with getPatient.
                patObj = ph.getPatient(mrn);
            }
            else
            {
                patObj = ph.getPatient(mrn);
            }
            
            foreach (var sample in patObj.samplist)
            {
                if (!reflag(sample, resetOuput))
                {
                    sts = true;
                    break;
                }
            }

            if (lObj != null)
            {
                lh.releaseLock(lObj);
            }
            
            return sts;
        }

        /// <summary>
        /// When the sample is not already locked, s is replaced by a freshly read, locked copy;
        /// otherwise the passed object is used as is. Any exception gives false with no log entry.
        /// The finally block releases a lock this call obtained, even on the early return.
        /// </summary>
        public bool reflag(Sample sample, bool resetOutput = true)
        {
            bool sts = true;

            Locking lObj = null;
            Sample s = sample;

            try
            {
                if (!lh.IsLocked(sample.s_id.Get(), LockType.LSample))
                {
                    lObj = new Locking();
                    s = ph.readSampleLock(sample.s_id.Get(), null, out lObj);
                    if (lObj.lockstatus != LockStatus.LockOK)
                    {
                        return false;
                    }
                }

                Patient pat = ph.readSampleOutputData(s);

                // TryParse leaves DateTime.MinValue in the field when the text does not parse, and
                // the result is not checked.
                DateTime.TryParse(dth.ReturnDatabaseDateTime(pat.pt_dob.Get().ToString()), out dob);
                DateTime.TryParse(dth.ReturnDatabaseDateTime(s.s_dtcollected.Get().ToString()), out coll);

                foreach (var dr in s.resultList)
                {
                    reflagResult(dr, dob, coll, pat.pt_sex.Get(), pat.pt_race.Get());
                }

                ph.saveResults(s);

                // Output lists are cleared only after saveResults, and only when resetOutput is
                // true.
                if (resetOutput)
                {
                    resetAllOutput(s);
                }
            }
            catch (Exception)
            {
                sts = false;
            }
            finally
            {
                if (lObj != null)
                    ph.releaseLock(lObj);
            }
            
            return sts;
        }

        /// <summary>
        /// Non-numeric raw values are skipped, except for Alpha results, which are reflagged using
        /// their raw text.
        /// </summary>
        private void reflagResult(DResult oDresult, DateTime dob_, DateTime coll_, string sex, int? race)
        {
            int dp = th.returnDP(oDresult.r_rsid.Get());
            numericResult result = peldaBex.TestHelper.returnNumericResult(oDresult.r_raw.Get(), dp);
            if (result.notNumber && oDresult.r_type != ResultTypes.Alpha) return;

            // Numeric and Calculated results pass the parsed value as text, Alpha passes the raw
            // text, and any other type passes an empty string.
            string valToUse = string.Empty;
            switch (oDresult.r_type)
            {
                case ResultTypes.Numeric:
                case ResultTypes.Calculated:
                    valToUse = result.dResult.ToString();
                    break;
                case ResultTypes.Alpha:
                    valToUse = oDresult.r_raw.Get();
                    break;
            }

            int days = ph.returnHourDiff(dob_, coll_);

            int rsid = Convert.ToInt32(oDresult.r_rsid.Get());
            int rtype = Convert.ToInt32(oDresult.r_type);

            // calcRefRange leaves its outcome on ph.rflag and ph.rrString, which are copied right
            // after, so no other ph call may come in between.
            ph.calcRefRange(dob_, coll_, sex, race, rsid, valToUse, th.returnResultType(rtype));

            oDresult.r_refflag.Set(ph.rflag);
            oDresult.r_range.Set(ph.rrString);
            oDresult.status = eStatus.Dirty;
        }

        //  Delete output list for sample and its orders
        private void resetAllOutput(Sample sample)
        {
            string qString = String.Format("Delete From soutlist Where so_sid={0}", sample.s_id.Get());
            ph.genericNonQuery(qString);
            // One delete per order, so a sample with 3 orders issues 4 statements in all.
            foreach (var ord in sample.orders)
            {
                qString = "Delete From ooutlist Where oo_oid = " + ord.o_id.Get().ToString();
                ph.genericNonQuery(qString);
            }
        }
    }
}
