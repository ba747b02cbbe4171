using System.Collections.Generic;

namespace peldaBex
{
    /// <summary>
    /// A patient read for editing (Dto) and the results of a patient search (lFpDvo).
    /// </summary>
    public class PatientModel
    {
        public PatientDto Dto { get; set; }
        public List<FindByPatientDvo> lFpDvo { get; set; } = new List<FindByPatientDvo>();
    }
}
