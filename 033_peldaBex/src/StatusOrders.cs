/*
 * Holds single-letter status codes for sample composites and for orders. Both classes use the same
 * letter for each status they share, and only the sample composite set has Partial (P).
 */
namespace peldaBex
{
    public class eStatusSampleComposit
    {
        public const string Ordered = "O";
        public const string Collected = "C";
        public const string Sent = "S";
        public const string Received = "R";
        public const string Partial = "P";
        public const string Deleted = "D";
        public const string Evaluated = "E";
    }

    public class eStatusOrder
    {
        public const string Ordered = "O";
        public const string Collected = "C";
        public const string Deleted = "D";
        public const string Sent = "S";
        public const string Received = "R";
        public const string Evaluated = "E";
    }
}
