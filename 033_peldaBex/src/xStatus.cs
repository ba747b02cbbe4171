namespace peldaBex
{
    /// <summary>
    /// Codes stored on results for range flags. None is the empty string.
    /// </summary>
    public class eRangeFlags
    {
        public const string None = "";
        public const string Critical_low = "CL";
        public const string Low = "L";
        public const string High = "H";
        public const string Critical_high = "CH";
        public const string Delta_A = "DA";
        public const string Delta_B = "DB";
        /// <summary>
        /// Instrument_Error and Abnormal share the code "A", so a stored "A" cannot tell the two
        /// apart.
        /// </summary>
        public const string Instrument_Error = "A";
        public const string Abnormal = "A";
    }

    /// <summary>
    /// Codes for result types. Tiff, Jpg and Bmp all share "I", so the image format cannot be
    /// recovered from the code. Threshold and NoResult use two letters.
    /// </summary>
    public class eResultTypes
    {
        /// <summary>
        /// Represents a numeric result
        /// </summary>
        public const string Numeric = "N";

        /// <summary>
        /// Represents an alpha result
        /// </summary>
        public const string Alpha = "A";

        /// <summary>
        /// Represents a calculated result
        /// </summary>
        public const string Calculated = "C";

        /// <summary>
        /// Represents an text result
        /// </summary>
        public const string Text = "T";

        /// <summary>
        /// Represents an image: pdf, tif, jpg and bmp respectively for the result
        /// </summary>
        public const string Pdf = "P";
        /// <summary>
        /// Represents an image: pdf, tif, jpg and bmp respectively for the result
        /// </summary>
        public const string Tiff = "I";
        /// <summary>
        /// Represents an image: pdf, tif, jpg and bmp respectively for the result
        /// </summary>
        public const string Jpg = "I";
        /// <summary>
        /// Represents an image: pdf, tif, jpg and bmp respectively for the result
        /// </summary>
        public const string Bmp = "I";

        /// <summary>
        /// Represents a drug result
        /// </summary>
        public const string Drug = "D";
        /// <summary>
        /// represents a result with threshold
        /// </summary>
        public const string Threshold = "TH";

        public const string NoResult = "NR";
    }
}
