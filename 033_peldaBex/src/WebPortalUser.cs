/*
 * Maps a row of the user table and converts its permission bit set into a list and back.
 * PermissionList.FromAcl expands an integer into one Permission per non-zero eACL flag and marks
 * which bits are set. Serialize ORs the enabled entries back into an integer. The acl property
 * itself is not written on insert or update.
 */
using System;
using System.Collections.Generic;

using Dapper;
using Dapper.Contrib.Extensions;

namespace peldaBex
{
    [Table("user")]
    public class WebPortalUser
    {
        /// <summary>
        /// Each member is a distinct bit, so any mix of rights fits in one integer; for example
        /// InBox, Dashboard and Logout give 4 + 8 + 32 = 44.
        /// </summary>
        [Flags]
        public enum eACL
        {
            None = 0,
            Orders = 0b_0000_0001,
            Collections = 0b_0000_0010,
            InBox = 0b_0000_0100,
            Dashboard = 0b_0000_1000,
            Admin = 0b_0001_0000,
            Logout = 0b_0010_0000,

            AdminUsers = 0b_0100_0000,
            AdminPhysicians = 0b_1000_0000,
            AdminSystemSettings = 0b_1_0000_0000
        };

        public class Permission
        {
            public eACL Acl { get; set; }
            public string Name { get; set; }
            public bool Enabled { get; set; }
        }

        public class PermissionList : List<Permission>
        {
            /// <summary>
            /// Disabled entries add nothing, and an empty list gives 0; duplicate entries for one
            /// flag are harmless because OR is idempotent.
            /// </summary>
            public int Serialize()
            {
                eACL result = eACL.None;

                foreach (var perm in this)
                {
                    if (perm.Enabled)
                        result = result | perm.Acl;
                }

                return (int)result;
            }

            public static PermissionList FromAcl(int value_)
            {
                eACL acl = (eACL)(value_);
                PermissionList result = new PermissionList();

                // Every defined flag gets an entry whether set or not, so the list always has nine
                // items; bits from 512 up match no member and are lost by Serialize.
                foreach (eACL nextAcl in Enum.GetValues(typeof(eACL)))
                {
                    if (nextAcl == eACL.None) continue;

                    result.Add(
                        new Permission()
                        {
                            Acl = nextAcl,
                            Name = Enum.GetName(typeof(eACL), nextAcl),
                            Enabled = (acl & nextAcl) == nextAcl ? true : false
                        });
                }

                return result;
            }
        }

        // Map Field
        [Key]
        public int user_id { get; set; }

        // Map Field
        public bool enabled { get; set; }

        // Map Field
        // Unique identifier of the physician in the system. Maps to xLab doc_code field
        public string user_code { get; set; }

        // Map Field
        public string user_fname { get; set; }

        // Map Field
        public string user_lname { get; set; }

        // Map Field
        public string full_name { get; set; }

        // Map Field
        public string username { get; set; }

        // Map Field
        public string password { get; set; }

        // Map Field
        public string action_name { get; set; }

        // Not Mapped Field
        [Write(false)]
        public eACL acl { get; set; } = eACL.None;

        public PermissionList Permissions { get; set; } = new PermissionList();
    }
}
