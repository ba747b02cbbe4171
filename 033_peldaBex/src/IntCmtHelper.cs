using System;
using System.Collections.Generic;
using System.Data;

namespace peldaBex
{
    /// <summary>
    /// Builds the interpretive comment of a result: the texts of the result's interpcomments rows
    /// whose script holds for the patient, visit and sample.
    /// </summary>
    public class IntCmtHelper
    {
        private xLogger logger = xLogger.Instance;

        /// <summary>
        /// Returns the joined comment texts, an empty string when no condition holds, and null when
        /// the comments could not be read.
        /// </summary>
        public string makeInterpComment(Patient thisPatient, Sample thisSample, Visit thisVisit, int rsid)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Rsid", rsid);
                DataTable dt = dbSQL.dtQuery("Select * From interpcomments Where ic_rsid = @Rsid Order By ic_idx");
                InterpCommentModel model = new InterpCommentModel();
                model.Init(dt);
                if (model.lDto.Count == 0)
                    return string.Empty;
                Functions func = new Functions();
                func.fThisPatient = thisPatient;
                func.fThisSample = thisSample;
                func.fThisVisit = thisVisit;
                vFunctionArgs args;
                return func.makeIntCmt(model.lDto, out args);
            }
            catch (Exception e)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "IntCmtHelper", e.Message.ToString());
                return null;
            }
            finally
            {
                if (dbSQL != null)
                    dbSQL.Disconnect();
            }
        }
    }
}
