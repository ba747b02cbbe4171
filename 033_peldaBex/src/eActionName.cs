/*
 * Holds action name strings that spell each eACL flag name exactly, so a name from Enum.GetName
 * compares directly against them; UserWebDto sets action_name to the same text as InBox.
 */
namespace peldaBex
{
    public class eActionName
    {
        public const string Orders = "Orders";
        public const string Collections = "Collections";
        public const string InBox = "InBox";
        public const string Dashboard = "Dashboard";
        public const string Admin = "Admin";
        public const string Logout = "Logout";

        public const string AdminUsers = "AdminUsers";
        public const string AdminPhysicians = "AdminPhysicians";
        public const string AdminSystemSettings = "AdminSystemSettings";
    }
}
