/*
 * Defines the physician, location-link and selection records, and the extension that fills a
 * PhysicianModel cache from one physicians row. Init looks up the cached entry by doc_id and
 * reuses it or appends a new one. It then copies every column and derives fullName and
 * FacilityName from them. Finally it marks the entry Existing and makes it the model's current
 * Dto. A reused entry keeps its object identity, so lists and screens holding it see the new
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    #region "Dtos"

    /// <summary>
    /// Physician row (table physicians) with its location links (table phytolocs).
    /// </summary>
    public class PhysicianDto
    {
        public eStatus Status { get; set; }
        public int? doc_id { get; set; }
        public string doc_code { get; set; } = string.Empty;
        public string doc_prefix { get; set; } = string.Empty;
        public string doc_fname { get; set; } = string.Empty;
        public string doc_middlename { get; set; } = string.Empty;
        public string doc_lname { get; set; } = string.Empty;
        public string doc_suffix { get; set; } = string.Empty;
        public string doc_addr1 { get; set; } = string.Empty;
        public string doc_addr2 { get; set; } = string.Empty;
        public string doc_city { get; set; } = string.Empty;
        public string doc_state { get; set; } = string.Empty;
        public string doc_zip { get; set; } = string.Empty;
        public string doc_country { get; set; } = string.Empty;
        public string doc_phone { get; set; } = string.Empty;
        public string doc_fax { get; set; } = string.Empty;
        public bool doc_faxvalidate { get; set; }
        public string doc_email { get; set; } = string.Empty;
        public string doc_upin { get; set; } = string.Empty;
        public string doc_password { get; set; } = string.Empty;
        public int? doc_location { get; set; }
        public string doc_practice { get; set; } = string.Empty;
        public int? doc_facility { get; set; }
        public DateTime lastModified { get; set; } = DateTime.MinValue;
        public string fullName { get; set; } = string.Empty;
        public string FacilityName { get; set; } = string.Empty;
        public List<PhyToLocDto> phy2loc { get; set; } = new List<PhyToLocDto>();
        public List<LocationDto> Locations { get; set; } = new List<LocationDto>();
        /// <summary>
        /// Example: doc_lname "Roe" with an empty doc_fname gives "Roe"; with doc_fname "Ann" it
        /// gives "Roe, Ann".
        /// </summary>
        public string PhysicianName => string.IsNullOrEmpty(doc_fname) ? doc_lname : doc_lname + ", " + doc_fname;
        public string PhysicianCode => doc_code;

        /// <summary>
        /// Select and New are single shared sentinel instances told apart by doc_id -2 and -1, and
        /// both carry doc_facility -1. Because they are static and mutable, setting a property on
        /// one changes it for every list that shows it.
        /// </summary>
        public static PhysicianDto Select = new PhysicianDto { doc_id = -2, doc_code = ModelBs.FromType(eBsAdditions.Select), doc_lname = "Select Physician", doc_facility = -1 };
        public static PhysicianDto New = new PhysicianDto { doc_id = -1, doc_code = ModelBs.FromType(eBsAdditions.New), doc_lname = "New Physician", doc_facility = -1 };
    }

    /// <summary>
    /// One physician-to-location link (table phytolocs).
    /// </summary>
    public class PhyToLocDto
    {
        public eStatus Status { get; set; }
        public int idx { get; set; }
        public int docId { get; set; }
        public int locId { get; set; }
    }

    /// <summary>
    /// A physician in the selection lists: id and display name.
    /// </summary>
    public class PhysicianSelectDto
    {
        public eStatus Status { get; set; }
        public int doc_id { get; set; }
        public string doc_name { get; set; } = string.Empty;
    }

    #endregion

    public static class PhysicianModelExtensions
    {
        /// <summary>
        /// Reads one physician row into the model: an already cached id is updated in place (its
        /// location links are read again), a new one is added. Returns the entry.
        /// </summary>
        public static PhysicianDto Init(this PhysicianModel model_, DataRow dr)
        {
            // The first cached entry whose nullable doc_id equals the row's id wins. No match
            // means the row is new to the cache.
            PhysicianDto m = model_.lDto.Find(d => d.doc_id == dr.ToInt("doc_id"));
            if (m == null)
            {
                m = new PhysicianDto();
                // The entry is added before its fields are set, so the list holds it even while it
                // is still being filled.
                model_.lDto.Add(m);
            }
            else
            {
                // A reused entry drops its old link lists here. Init adds no links itself, so they
                // stay empty after this call.
                m.phy2loc.Clear();
                m.Locations.Clear();
            }
            m.doc_id = dr.ToInt("doc_id");
            m.doc_code = dr.ToDbString("doc_code");
            m.doc_prefix = dr.ToDbString("doc_prefix");
            m.doc_fname = dr.ToDbString("doc_fname");
            m.doc_middlename = dr.ToDbString("doc_middlename");
            m.doc_lname = dr.ToDbString("doc_lname");
            m.doc_suffix = dr.ToDbString("doc_suffix");
            m.doc_addr1 = dr.ToDbString("doc_addr1");
            m.doc_addr2 = dr.ToDbString("doc_addr2");
            m.doc_city = dr.ToDbString("doc_city");
            m.doc_state = dr.ToDbString("doc_state");
            m.doc_zip = dr.ToDbString("doc_zip");
            m.doc_country = dr.ToDbString("doc_country");
            m.doc_phone = dr.ToDbString("doc_phone");
            m.doc_fax = dr.ToDbString("doc_fax");
            m.doc_faxvalidate = dr.ToBool("doc_faxvalidate");
            m.doc_email = dr.ToDbString("doc_email");
            m.doc_upin = dr.ToDbString("doc_upin");
            m.doc_password = dr.ToDbString("doc_password");
            m.doc_location = dr.ToInt("doc_location");
            m.doc_practice = dr.ToDbString("doc_practice");
            m.doc_facility = dr.ToInt("doc_facility");
            m.lastModified = dr.DbToDateTime("lastModified");
            // Example: prefix "", fname "Ann", middle "", lname "Roe", suffix "" concatenate to "
            // Ann  Roe ". Replace makes that " Ann Roe ", and Trim gives "Ann Roe".
            m.fullName = (m.doc_prefix + " " + m.doc_fname + " " + m.doc_middlename + " " + m.doc_lname + " " + m.doc_suffix).Replace("  ", " ").Trim();
            // The facility is resolved by doc_facility. When FromId returns null, FacilityName is
            // left empty rather than keeping a previous value.
            FacilityDto fc = FacilityModel.FromId(m.doc_facility);
            m.FacilityName = (fc != null) ? fc.fname : string.Empty;
            m.Status = eStatus.Existing;
            // Dto always ends as the entry read last, so after loading many rows it points at the
            // final one.
            model_.Dto = m;
            return m;
        }
    }
}
