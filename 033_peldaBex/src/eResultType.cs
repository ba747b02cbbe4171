namespace peldaBex
{
    /// <summary>
    /// Codes stored for a result type; image formats share the "I" prefix.
    /// </summary>
    public class eResultType
    {
        public const string Numeric = "N";
        public const string Alpha = "A";
        public const string Calculated = "C";
        public const string Text = "T";
        public const string Pdf = "P";
        public const string Tiff = "IT";
        public const string Jpg = "IJ";
        public const string Bmp = "IB";
        public const string Dicom = "M";
        public const string Drug = "D";
        public const string Threshhold = "TH";
        public const string NoResult = "NR";
    }
}
