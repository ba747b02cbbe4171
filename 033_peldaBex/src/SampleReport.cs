/*
 * Reads and writes rows of the samplereports table, each keyed by idx and holding an accession
 * number and a binary report, through SampleReportDto. The DTO's Status chooses whether
 * InsertOrUpdate inserts, updates or deletes. Both methods open a MySQLHelper on its default
 * connection, clear old parameters before binding new ones, and disconnect in finally, which also
 * runs on the early returns.
 */
using System;
using xEngine.Framework;

namespace peldaBex
{ 
    public class SampleReport
    {
        /// <summary>
        /// Never returns null. When no row matches or the query fails, the caller gets a blank
        /// SampleReportDto. When several rows share the accession number, only the first is used.
        /// </summary>
        public static SampleReportDto Read(string accno_)
        {            
            SampleReportDto p = new SampleReportDto();
            MySQLHelper dbSql = null;
            try
            {
                String query = @"
SELECT
    *
FROM
    samplereports
WHERE
    accno = @Accno
";
                dbSql = new MySQLHelper();
                MySQLHelper.clearParameters(dbSql);
                dbSql.command.Parameters.AddWithValue("@Accno", accno_);
                var dt = dbSql.dtQuery(query);
                if (dt.Rows.Count == 0) return p;
                var row = dt.Rows[0];
                p = new SampleReportDto()
                {
                    idx = row.ToInt("idx").Value,
                    accno = row.ToDbString("accno")
                };
                // The report bytes are copied into a new array owned by the DTO. If the column is
                // not a byte array, for example NULL, the cast throws, and the catch leaves p with
                // idx and accno set but with report null and Status not set to Existing.
                int length = ((byte[])row["report"]).Length;
                p.report = new Byte[length];
                Buffer.BlockCopy((Byte[])row["report"], 0, p.report, 0, length);
                p.Status = eStatus.Existing;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (dbSql != null) dbSql.Disconnect();
            }
            return p;
        }

        /// <summary>
        /// Returns false on any error. Returns true for a status that matches no case.
        /// </summary>
        public static bool InsertOrUpdate(SampleReportDto dto_)
        {
            MySQLHelper dbSql = null;
            String query = String.Empty;
            try
            {
                dbSql = new MySQLHelper();
                switch (dto_.Status)
                {
                    // New inserts the accno and report and takes the InsertQuery result as the new
                    // idx. A result below 1 counts as failure and leaves the DTO unchanged.
                    case eStatus.New:
                        MySQLHelper.clearParameters(dbSql);
                        dbSql.command.Parameters.AddWithValue("@Idx", dto_.idx);
                        dbSql.command.Parameters.AddWithValue("@Accno", dto_.accno);
                        dbSql.command.Parameters.AddWithValue("@Report", dto_.report);
                        query = @"
INSERT INTO
    samplereports
SET
    accno = @Accno,
    report = @Report
";
                        Int32 insres = dbSql.InsertQuery(query);
                        if (insres < 1) return false;
                        dto_.idx = insres;
                        dto_.Status = eStatus.Existing;
                        break;
                    // Dirty rewrites only the report of the row whose idx matches. The stored
                    // accno stays as it was, and the result is NonQuery's own success flag.
                    case eStatus.Dirty:
                        MySQLHelper.clearParameters(dbSql);
                        dbSql.command.Parameters.AddWithValue("@Idx", dto_.idx);
                        dbSql.command.Parameters.AddWithValue("@Accno", dto_.accno);
                        dbSql.command.Parameters.AddWithValue("@Report", dto_.report);
                        query = @"
UPDATE 
    samplereports
SET
    report = @Report
WHERE
    idx = @Idx
";
                        bool updres = dbSql.NonQuery(query);
                        return updres;
                    // Delete removes the row by idx, returns NonQuery's result and leaves the DTO
                    // as it was.
                    case eStatus.Delete:
                        MySQLHelper.clearParameters(dbSql);
                        dbSql.command.Parameters.AddWithValue("@Idx", dto_.idx);
                        dbSql.command.Parameters.AddWithValue("@Accno", dto_.accno);
                        dbSql.command.Parameters.AddWithValue("@Report", dto_.report);
                        query = @"
DELETE FROM 
    samplereports
WHERE
    idx = @Idx
";
                        bool delres = dbSql.NonQuery(query);
                        return delres;
                }
            }
            catch (Exception)
            {
                // A null dto_ also ends here, because dto_.Status is read inside the try.
                return false;
            }
            finally
            {
                if (dbSql != null) dbSql.Disconnect();
            }
            return true;
        }
    }
}
