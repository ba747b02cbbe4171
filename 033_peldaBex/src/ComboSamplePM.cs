/*
 * Groups report objects from the Reporting library as public fields of one holder class, and
 * defines integer constants for kinds of drug information.
 */
using Reporting;

namespace peldaBex
{
    internal class ComboSamplePM
    {
        public SubReport top;
        public crSampleReport pm_sample;
        public crPMReport pm_Screen, pm_ScreenCon;
        public Millennium pm_summary;

        public crSampleReport ds_sample;
        public crPMReport ds_screen, ds_ScreenCon;
        public Millennium pm_Millennium;
        public FaxCover fax_Cover;
        public crPMCumulative pm_Cum5, pm_Cum7;
        public crPatientCumulative Cum5, Cum7;

    }

    public class eDrugInfo
    {
        /// <summary>
        /// Each value is a distinct power of two, so several can be combined into one int with
        /// bitwise OR and tested with AND.
        /// </summary>
        public const int drugclass = 1;
        public const int drugparent = 2;
        public const int drugmetabolite = 4;
        public const int drugrelationship = 8;
    }
}
