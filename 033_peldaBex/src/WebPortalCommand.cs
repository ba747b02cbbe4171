/*
 * Lists web portal commands; None is zero, so it is the enum's default value.
 */
namespace peldaBex
{
    public enum WebPortalCommand
    {
        None,
        PatientResults,
    }
}
