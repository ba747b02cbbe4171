/*
 * Declares three enums with explicit integer values, each starting with a zero member for the
 * unset case, so stored numbers stay fixed.
 */
namespace peldaBex
{
    public enum WebPortalReportStatus
    {
        None = 0,
        Locked = 1,
        RaceContition = 2,
        NoData = 3,
        Error = 4,
        Ok = 5
    }

    public enum eReviewedStatus
    {
        none = 0,
        NotReviewed = 1,
        Reviewed = 2
    }

    public enum eWebPortal
    {
        None = 0,
        Login = 1,
        OrderAvailable = 2,
        NewResults = 3,
    }
}
