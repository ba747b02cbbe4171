/*
 * Holds the four text fields of a fax cover page, each starting empty rather than null.
 */
using C1.Win.C1FlexGrid;
using System.Windows.Forms;

namespace peldaBex
{
    public class GenericFaxCover
    {
        public string To { get; set; } = string.Empty;
        public string From { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
    }
}
