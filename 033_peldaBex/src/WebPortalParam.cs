using Dapper.Contrib.Extensions;

namespace peldaBex
{
    /// <summary>
    /// There is no [Key] property, which Dapper.Contrib's Get, Update and Delete require.
    /// </summary>
    [Table("param")]
    public class WebPortalParam
    {
        // Map Field
        public string module_name { get; set; }

        // Map Field
        public string Name { get; set; }

        // Map Field
        public string Value { get; set; }

        // Map Field
        public string description { get; set; }

        // Not Mapped Field
        [Write(false)]
        public eStatus Status { get; set; }
    }
}
