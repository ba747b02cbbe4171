/*
 * Holds one fixed string value, shared as a compile-time constant.
 */
namespace peldaBex
{
    public class WebPortalLink
    {
        public const string Value = "999999";
    }
}
