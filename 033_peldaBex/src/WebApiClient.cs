using Dapper.Contrib.Extensions;

namespace peldaBex
{
    /// <summary>
    /// Row of table clients. Write(false) keeps Status out of inserts and updates.
    /// </summary>
    [Table("clients")]
    public class WebApiClient
    {
        [Key]
        public int idx { get; set; }

        // Map Field
        public string client_id { get; set; }

        // Map Field
        public string client_uid { get; set; }

        // Map Field
        public string db_name { get; set; }

        // Not Mapped Field
        [Write(false)]
        public eStatus Status { get; set; }
    }
}
