/*
 * Defines the visit record, which carries its insurance and samples, and two extensions that build
 * visit DTOs from data rows and add them to a VisitModel's lDto. Each row becomes an Existing DTO,
 * and its insurance comes from the same row through VisitInsuranceModel.Initialize.
 */
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// One visit row plus what hangs off it: insurance is built from the same data row, and Samples
    /// stays empty until the caller adds samples.
    /// </summary>
    public class VisitDto
    {
        /// <summary>
        /// String key; InsertOrUpdate swaps the value "&lt;AUTO&gt;" for a generated number before
        /// inserting.
        /// </summary>
        public string v_id { get; set; } = string.Empty;
        public string v_ptmrn { get; set; } = string.Empty;
        public int? v_type { get; set; }
        public DateTime v_dtadmit { get; set; } = DateTime.MinValue;
        public string v_emr { get; set; } = string.Empty;
        public string v_ward { get; set; } = string.Empty;
        public string v_room { get; set; } = string.Empty;
        public string v_heightunits { get; set; } = string.Empty;
        public decimal? v_height { get; set; }
        public string v_weightunits { get; set; } = string.Empty;
        public decimal? v_weight { get; set; }
        public int? v_billtype { get; set; }
        public string v_placerVisit { get; set; } = string.Empty;
        public eStatus Status { get; set; }
        public VisitInsuranceDto insurance { get; set; }
        public List<SampleDto> Samples { get; set; } = new List<SampleDto>();
    }
    public static class VisitModelExtensions
    {
        /// <summary>
        /// Adds one DTO per row with no check for repeated v_id, so a table with several rows per
        /// visit gives one DTO per row; VisitModel.Initialize avoids that by grouping first.
        /// </summary>
        public static void Init(this VisitModel Model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                Model_.lDto.Add(new VisitDto
                {
                    v_id = dr.ToDbString("v_id"),
                    v_ptmrn = dr.ToDbString("v_ptmrn"),
                    v_type = dr.ToInt("v_type"),
                    v_dtadmit = dr.DbToDateTime("v_dtadmit"),
                    v_emr = dr.ToDbString("v_emr"),
                    v_ward = dr.ToDbString("v_ward"),
                    v_room = dr.ToDbString("v_room"),
                    v_heightunits = dr.ToDbString("v_heightunits"),
                    v_height = dr.ToDecimal("v_height"),
                    v_weightunits = dr.ToDbString("v_weightunits"),
                    v_weight = dr.ToDecimal("v_weight"),
                    v_billtype = dr.ToInt("v_billtype"),
                    v_placerVisit = dr.ToDbString("v_placerVisit"),
                    Status = eStatus.Existing,
                    insurance = VisitInsuranceModel.Initialize(dr)
                });
            }
        }
        /// <summary>
        /// Same mapping for a single row, but also returns the new DTO so the caller can attach
        /// samples to it while it stays in lDto.
        /// </summary>
        public static VisitDto Init(this VisitModel model_, DataRow dr)
        {
            
            VisitDto dto = new VisitDto
            {
                v_id = dr.ToDbString("v_id"),
                v_ptmrn = dr.ToDbString("v_ptmrn"),
                v_type = dr.ToInt("v_type"),
                v_dtadmit = dr.DbToDateTime("v_dtadmit"),
                v_emr = dr.ToDbString("v_emr"),
                v_ward = dr.ToDbString("v_ward"),
                v_room = dr.ToDbString("v_room"),
                v_heightunits = dr.ToDbString("v_heightunits"),
                v_height = dr.ToDecimal("v_height"),
                v_weightunits = dr.ToDbString("v_weightunits"),
                v_weight = dr.ToDecimal("v_weight"),
                v_billtype = dr.ToInt("v_billtype"),
                v_placerVisit = dr.ToDbString("v_placerVisit"),
                Status = eStatus.Existing,
                insurance = VisitInsuranceModel.Initialize(dr)
            };
            model_.lDto.Add(dto);
            return dto;
        }
    }
}
