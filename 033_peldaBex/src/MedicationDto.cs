/*
 * Medication row with its metabolite links; static sentinel entries carry negative ids so they
 * cannot clash with stored rows.
 */
using System;
using System.Collections.Generic;

namespace peldaBex
{
    public class MedicationDto
    {
        public int? pmed_idx { get; set; }
        public string pmed_name { get; set; } = string.Empty;
        public int? pmed_class { get; set; }
        public bool pmed_all { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.MaxValue;
        public eStatus Status { get; set; }
        /// <summary>
        /// Filled by InitX in step with Metabolites, one entry each per link row.
        /// </summary>
        public List<MedToMetaboliteDto> MetToMet = new List<MedToMetaboliteDto>();
        public List<DrugsDto> Metabolites = new List<DrugsDto>();

        /// <summary>
        /// These are shared static instances, so any change to one is seen by every user of it.
        /// </summary>
        public static MedicationDto Select = new MedicationDto() { pmed_idx = -2, pmed_name = "Select Medication" };
        public static MedicationDto New = new MedicationDto() { pmed_idx = -1, pmed_name = "New Medication" };
        public static MedicationDto Default = new MedicationDto() { pmed_idx = -3, pmed_name = "Default Medication" };
        public static MedicationDto None = new MedicationDto() { pmed_idx = -4, pmed_name = "" };
    }
}
