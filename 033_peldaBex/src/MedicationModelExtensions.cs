/*
 * Loads medications from query results: Init appends one MedicationDto per row to the model's
 * list, and InitX fills one medication's metabolite links and their resolved drug records.
 */
using MySqlClient;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public static class MedicationModelExtensions
    {
        public static void Init(this MedicationModel model_, DataTable dt_)
        {
            foreach (DataRow r in dt_.Rows)
            {
                // Rows are appended, so calling Init twice on the same model duplicates entries.
                model_.lDto.Add(new MedicationDto
                {
                    pmed_idx = r.ToInt("pmed_idx"),
                    pmed_name = r.ToDbString("pmed_name"),
                    pmed_class= r.ToInt("pmed_class"),
                    pmed_all = r.ToBool("pmed_all"),
                    lastmodified = r.ToDbDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }

        public static void InitX(this MedicationModel model_, DataTable dt_, MedicationDto dtoMed)
        {
            foreach (DataRow r in dt_.Rows)
            {
                dtoMed.MetToMet.Add(new MedToMetaboliteDto
                {
                    med = r.ToInt("med"),
                    met = r.ToInt("met")
                });

                // Each link's met id is resolved through PainManagementModel.FromId, keeping
                // Metabolites in the same order as MetToMet.
                dtoMed.Metabolites.Add(PainManagementModel.FromId(r.ToInt("met"),false));
            }
        }
    }
}
