/*
 * Field-only records for a portal's client setup: client, compendium entry, physician, user,
 * required-field default and ICD code, each tied to a client by a client uid string. They hold no
 * logic. Except in xPortalRequiredDefaults, each field starts with a value (-1, 0, an empty string
 * or the current time), so none of these fields is null on a new instance.
 */
using System;

namespace peldaBex
{
    public class xPortalClient
    {
        public int idx = -1;
        public Int32 Attributes = 0;
        public String ClientId = String.Empty;
        public String ServerUid = String.Empty;
        public String ClientUid = String.Empty;
        public String Name = String.Empty;
        public String Addr1 = String.Empty;
        public String Addr2 = String.Empty;
        public String City = String.Empty;
        public String State = String.Empty;
        public String Zip = String.Empty;
        /// <summary>
        /// Both dates default to the local time at construction, not to DateTime.MinValue.
        /// </summary>
        public DateTime InstDT = DateTime.Now;
        public String License = String.Empty;
        public DateTime LicenseExp = DateTime.Now;
        /// <summary>
        /// Starts at -1, while PhysicianId in xPortalPhysicians starts at 0.
        /// </summary>
        public Int32 Physician = -1;
    }

    public class xPortalCompendium
    {
        public int idx = -1;
        public String clientUid = String.Empty;
        public int testid = -1;
        public int order = 0;
    }

    public class xPortalPhysicians
    {

        public int idx = -1;
        public String ClientUid = String.Empty;
        public Int32 PhysicianId = 0;
        public String PhysicianCode = String.Empty;
        public String PhysicianNPI = String.Empty;
        public String PhysicianLastName = String.Empty;
        public String PhysicianFirstName = String.Empty;
        public String PhysicianMiddle = String.Empty;
    }

    public class xPortalUserInfo
    {
        public int idx = -1;
        public int Uid = -1;
        public String ClientUid = String.Empty;
        public String userCode = String.Empty;
        public String userFname = String.Empty;
        public String userLname = String.Empty;
        public String userLogin = String.Empty;
        public String userPassword = String.Empty;
    }

    /// <summary>
    /// These are auto-properties without initializers, so unlike the other records the strings
    /// start as null, idx starts at 0 and field_required starts as false.
    /// </summary>
    public class xPortalRequiredDefaults
    {
        public int idx { get; set; }
        public String clientUid { get; set; }
        public String screen { get; set; }
        public String field_description { get; set; }
        public String field_tag { get; set; }
        public String field_default { get; set; }
        public bool field_required { get; set; }
    }

    public class xPortalICD
    {
        public int idx = -1;
        public String ClientUID = String.Empty;
        public String code = String.Empty;
        public String description = String.Empty;
    }
}
