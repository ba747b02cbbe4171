/*
 * Process-wide printer names, both empty at first, and a label-printer switch that starts on, all
 * kept in static properties.
 */
namespace peldaBex
{
    public static class UserStationInfo
    {
        public static string ReportPrinter { get; set; } = string.Empty;
        public static string LabelPrinter { get; set; } = string.Empty;
        public static bool UseLabelPrinter { get; set; } = true;
    }
}
