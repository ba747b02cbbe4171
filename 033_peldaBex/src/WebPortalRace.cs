/*
 * Maps a races row with idx as the key and Status excluded from writes. The reflection indexer
 * lets callers read or set a column property chosen at runtime by name.
 */
using Dapper.Contrib.Extensions;

namespace peldaBex
{
    [Table("races")]
    public class WebPortalRace
    {
        [Key]
        public int idx { get; set; }

        // Map Field
        public string code { get; set; }

        // Map Field
        public string desc { get; set; }

        // Map Field
        public int type { get; set; }

        // Not Mapped Field
        [Write(false)]
        public eStatus Status { get; set; }

        [Write(false)]
        public object this[string propertyName]
        {
            get
            {
                var type = this.GetType();
                // The result is boxed, so the int properties idx and type come back as object.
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
