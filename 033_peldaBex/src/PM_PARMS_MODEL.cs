/*
 * Defines a parameter record with module, name, value, description and lastmodified fields, and an
 * Init extension that fills a PmParmsModel's lDto list from a DataTable.
 */
namespace peldaBex
{
    using System;
    using xEngine.Framework;
    using System.Data;
    using System.ComponentModel.DataAnnotations;
    using MySqlClient;

    public class ParamsPmDto
    {
        public int? idx { get; set; }
        public string module { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string value { get; set; } = string.Empty;
        public string description { get; set; } = string.Empty;
        public int? facility { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.MinValue;        
        public eStatus Status { get; set; }
    }
    public static class PmParmsModelExtensions
    {
        /// <summary>
        /// Appends without clearing lDto. facility is not read and stays null, and each DTO is
        /// marked Existing because it came from stored rows.
        /// </summary>
        public static void Init(this PmParmsModel model_, DataTable dt_)
        {
            foreach (DataRow dr_ in dt_.Rows)
            {
                model_.lDto.Add(new ParamsPmDto()
                {
                    idx = dr_.ToInt("idx"),
                    module = dr_.ToDbString("module"),
                    name = dr_.ToDbString("name"),
                    value = dr_.ToDbString("value"),
                    description = dr_.ToDbString("description"),
                    lastmodified = dr_.ToDbDateTime("lastmodified"),                    
                    Status = eStatus.Existing
                });
            }
        }
    }
}
