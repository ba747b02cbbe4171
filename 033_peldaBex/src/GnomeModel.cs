/*
 * Declares an empty GnomeModel class with no members.
 */
namespace peldaBex
{
    public class GnomeModel
    {
    }
}
