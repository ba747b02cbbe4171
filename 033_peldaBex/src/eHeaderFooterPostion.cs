/*
 * Defines string constants for header and footer positions and types, used as plain strings rather
 * than enum values.
 */
namespace peldaBex
{
    public class eHeaderFooterPosition
    {
        public const string header = "Header";
        public const string footer = "Footer";
        public const string neither = "Neither";
    }

    public class eHeadFootype
    {
        public const string sample = "sample";
        public const string screen = "screen";
        public const string pm = "pm";
    }
}
