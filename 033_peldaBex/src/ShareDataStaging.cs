/*
 * Groups string constants for the status, direction and type of staged shared data. Because each
 * value is const, it is copied into calling code at compile time, so changing one means rebuilding
 * the callers.
 */
using peldaBex;

namespace peldaBex
{
    public class eDsStatus
    {
        public const string eNew = "New";
        public const string eBatch = "Batch"; // batch
        public const string eWaiting = "Waiting"; // waiting for output
        public const string eComplete = "Complete";
        public const string eError = "Error"; // ex: client email does not exist
    }
    public class eDsDirection
    {
        public const string eIn = "In";
        public const string eOut = "Out";
    }
    public class eDsType
    {
        public const string eHostOrder = "HostOrder";

        public const string exPortalOrder = "xPortalOrder";
        public const string exPortalResult = "xPortalResult";

        public const string eCompendium = "Compendium";
        public const string eLicense = "License";
    }
}
