/*
 * Holds one container type row and fills a ContainerModel's lDto list from a query's DataTable,
 * one ContainerDto per row, each marked Existing. Before a row is added, any entry already cached
 * under the same id is dropped, so reloading rows refreshes the cache instead of duplicating
 * entries.
 */
using System;
using System.Data;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    /// <summary>
    /// A container type (table containerstatic) with the code of its sample type.
    /// </summary>
    public class ContainerDto
    {
        public int? Id { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public decimal? Volume { get; set; }
        public int? SampleTypeId { get; set; }
        public int? SampleType { get; set; }
        public int? NoOfLabels { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public eStatus Status { get; set; }

        /// <summary>
        /// A single shared instance serves as the "Select Container" choice with Id -2; because the
        /// field is static and mutable, changing its properties changes it for every user.
        /// </summary>
        public static ContainerDto Select = new ContainerDto { Id = -2, Code = ModelBs.FromType(eBsAdditions.Select), Name = "Select Container" };
    }

    public static class ContainerModelExtensions
    {
        /// <summary>
        /// Reads each row into the model; an id already cached is replaced by the new row.
        /// </summary>
        public static void Init(this ContainerModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                // Removing before adding means a repeated id keeps only the last row read. The
                // refreshed entry also moves to the end of the list.
                model_.lDto.RemoveAll(c => c.Id == dr.ToInt("cs_id"));
                model_.lDto.Add(new ContainerDto
                {
                    Id = dr.ToInt("cs_id"),
                    Code = dr.ToDbString("cs_code"),
                    Name = dr.ToDbString("cs_name"),
                    Notes = dr.ToDbString("cs_notes"),
                    Volume = dr.ToDecimal("cs_volume"),
                    SampleTypeId = dr.ToInt("st_idx"),
                    SampleType = dr.ToInt("cs_type"),
                    NoOfLabels = dr.ToInt("cs_labels"),
                    lastmodified = dr.DbToDateTime("lastmodified"),
                    Status = eStatus.Existing
                });
            }
        }
    }
}
