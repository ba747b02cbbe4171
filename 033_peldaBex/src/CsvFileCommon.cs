using System.Data.SqlClient;

//CsvFileReader and CsvFileWriter object used for parsing CSV files
namespace peldaBex
{
    public abstract class CsvFileCommon
    {
        //Associated position with special characters
        private const int DelimiterIndex = 0;
        private const int QuoteIndex = 1;

        /// <summary>
        /// Delimiter and Quote read and write slots 0 and 1. Slots 2 and 3 hold the line-break
        /// characters.
        /// </summary>
        protected char[] SpecialChars = new char[] { ',', '"', '\r', '\n' };

        //Get and Set the Delimiter character
        public char Delimiter
        {
            get { return SpecialChars[DelimiterIndex]; }
            set { SpecialChars[DelimiterIndex] = value; }
        }

        //Get and Set the Quote character
        public char Quote
        {
            get { return SpecialChars[QuoteIndex]; }
            set { SpecialChars[QuoteIndex] = value; }
        }
    }
}
