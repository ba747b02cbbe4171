/*
 * Maps a physicians row through Dapper.Contrib with Physician_id as the key. Status is excluded
 * from writes, and a string indexer reaches any public property by name.
 */
using Dapper.Contrib.Extensions;

namespace peldaBex
{
    [Table("physicians")]
    public class WebPortalPhysician
    {
        [Key]
        public int Physician_id { get; set; }

        // Map Field
        public string Physician_code { get; set; }

        // Map Field
        public string Physician_upin { get; set; }

        // Map Field
        public bool Enabled { get; set; }


        // Map Field
        public string Physician_lname { get; set; }

        // Map Field
        public string Physician_fname { get; set; }

        // Map Field
        public string Physician_mname { get; set; }

        // Not Mapped Field
        [Write(false)]
        public eStatus Status { get; set; }

        /// <summary>
        /// Reflection finds the property by exact, case-sensitive name on every access; an unknown
        /// name makes GetProperty return null, so the get or set throws.
        /// </summary>
        [Write(false)]
        public object this[string propertyName]
        {
            get
            {
                var type = this.GetType();
                return type.GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                var type = GetType();
                type.GetProperty(propertyName).SetValue(this, value, null);
            }
        }
    }
}
