/*
 * Data-transfer classes: a gnome entry with string fields, a status, and a list of
 * GnomeToResultDto rows that link integer ids.
 */
using System.Collections.Generic;

namespace peldaBex
{
    public class GnomeDto
    {
        public int idx { get; set; }
        public string gnome { get; set; }
        public string cpt { get; set; }
        public string modifier { get; set; }
        public eStatus Status { get; set; }
        public List<GnomeToResultDto> Results { get; set; }
    }

    public class GnomeToResultDto
    {
        public int idx { get; set; }
        public int gnome { get; set; }
        public int result { get; set; }
    }



}
