/*
 * Data holders for a web-portal client and its child records, with no logic of their own. A
 * PortalClientDto owns lists of compendium tests, physicians, users, field defaults and ICD codes,
 * each created empty, plus a separate DataTable of defaults. The compendium, physician, user and
 * ICD types each start idx at -1 and carry an eStatus. A shared static Select client, with idx -2,
 * stands for the prompt choice in selection lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using xWidgets;

namespace peldaBex
{
    /// <summary>
    /// One web-portal client (table xportalclient) with its compendium, physicians, users, field
    /// defaults and ICD codes. idx is -1 until the client is saved.
    /// </summary>
    public class PortalClientDto
    {
        /// <summary>
        /// Although nullable, idx starts at -1 rather than null, and Select uses -2, so the two are
        /// told apart by value.
        /// </summary>
        public int? idx { get; set; } = -1;
        public string ClientId { get; set; } = string.Empty;
        public string ServerUid { get; set; } = string.Empty;
        public string ClientUid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Addr1 { get; set; } = string.Empty;
        public string Addr2 { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Zip { get; set; } = string.Empty;
        /// <summary>
        /// InstDT, LicenseExp and lastmodified default to the moment the object is built, not to an
        /// empty date.
        /// </summary>
        public DateTime InstDT { get; set; } = DateTime.Now;
        public string License { get; set; } = string.Empty;
        public DateTime LicenseExp { get; set; } = DateTime.Now;
        /// <summary>
        /// Physician starts at -1 while Attributes and facility keep their type defaults of 0 and
        /// null.
        /// </summary>
        public int Physician { get; set; } = -1;
        public int Attributes { get; set; }
        public int? facility { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.Now;
        public eStatus Status { get; set; }

        public HostDto host { get; set; }
        /// <summary>
        /// Every collection is created up front, so callers can add to it or loop over it without a
        /// null check.
        /// </summary>
        public List<PortalCompendiumDto> Compendium { get; set; } = new List<PortalCompendiumDto>();
        public List<PortalPhysiciansDto> Physicians { get; set; } = new List<PortalPhysiciansDto>();
        public List<PortalUserInfoDto> Users { get; set; } = new List<PortalUserInfoDto>();
        public List<PortalDefaultsDto> Defaults { get; set; } = new List<PortalDefaultsDto>();
        /// <summary>
        /// DefaultsDt is filled separately from the Defaults list, and nothing here keeps the two
        /// in step.
        /// </summary>
        public DataTable DefaultsDt { get; set; } = new DataTable();
        public List<PortalICDDto> Icds { get; set; } = new List<PortalICDDto>();

        /// <summary>
        /// Select is one static instance shared by every caller, so changing one of its properties
        /// changes it everywhere it is shown.
        /// </summary>
        public static PortalClientDto Select = new PortalClientDto { idx = -2, ClientId = ModelBs.FromType(eBsAdditions.Select), Name = "Select Portal Client" };
    }

    /// <summary>
    /// A test offered to a portal client (table xportalclientcompendium), in its order.
    /// </summary>
    public class PortalCompendiumDto
    {
        public int idx { get; set; } = -1;
        public string clientUid { get; set; } = string.Empty;
        public int testid { get; set; } = -1;
        public int order { get; set; }
        public eStatus Status { get; set; }
    }

    /// <summary>
    /// A physician of a portal client (table xportalphysicians).
    /// </summary>
    public class PortalPhysiciansDto
    {
        public int idx { get; set; } = -1;
        public string ClientUid { get; set; } = string.Empty;
        public int PhysicianId { get; set; }
        public string PhysicianCode { get; set; } = string.Empty;
        public string PhysicianNPI { get; set; } = string.Empty;
        public string PhysicianLastName { get; set; } = string.Empty;
        public string PhysicianFirstName { get; set; } = string.Empty;
        public string PhysicianMiddle { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }

    /// <summary>
    /// A user of a portal client (table xportalusers).
    /// </summary>
    public class PortalUserInfoDto
    {
        public int idx { get; set; } = -1;
        /// <summary>
        /// Uid has its own -1 default, separate from idx.
        /// </summary>
        public int Uid { get; set; } = -1;
        public string ClientUid { get; set; } = string.Empty;
        public string userCode { get; set; } = string.Empty;
        public string userFname { get; set; } = string.Empty;
        public string userLname { get; set; } = string.Empty;
        public string userLogin { get; set; } = string.Empty;
        public string userPassword { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }

    /// <summary>
    /// A portal client's form field default (table xportalrequired).
    /// </summary>
    public class PortalDefaultsDto : PortalDefaultsBaseDto
    {
    }

    /// <summary>
    /// An ICD code offered to a portal client (table xportalicd).
    /// </summary>
    public class PortalICDDto
    {
        public int idx { get; set; } = -1;
        public string ClientUID { get; set; } = string.Empty;
        public string code { get; set; } = string.Empty;
        public string description { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }
}
