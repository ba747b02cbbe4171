/*
 * Defines the record for one location row, plus fixed sentinel entries, equality by name and a
 * full copy method. PracticeDvo is a plain holder of four practice strings.
 * LocationModelExtensions fills a LocationModel's lDto from query results. The DataTable overload
 * updates entries whose loc_id is already present and appends the others. The DataRow overload
 * always appends.
 */
using System;
using System.Data;
using System.Linq;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    #region "Dtos"

    /// <summary>
    /// Equality and hashing look only at loc_name, so two rows with different ids but the same name
    /// count as equal.
    /// </summary>
    public class LocationDto : IEquatable<LocationDto>
    {
        //Properties
        public eStatus Status { get; set; }
        public int? loc_id { get; set; }
        public string loc_code { get; set; } = string.Empty;
        public string loc_name { get; set; } = string.Empty;
        public string loc_addr1 { get; set; } = string.Empty;
        public string loc_addr2 { get; set; } = string.Empty;
        public string loc_city { get; set; } = string.Empty;
        public string loc_state { get; set; } = string.Empty;
        public string loc_country { get; set; } = string.Empty;
        public string loc_zip { get; set; } = string.Empty;
        public string loc_phone { get; set; } = string.Empty;
        public string loc_fax { get; set; } = string.Empty;
        public bool loc_faxvalidate { get; set; } = false;
        public string loc_email { get; set; } = string.Empty;
        public string loc_password { get; set; } = string.Empty;
        public string loc_guid { get; set; } = string.Empty;
        /// <summary>
        /// MinValue marks a location that has not been stamped from the database.
        /// </summary>
        public DateTime lastModified { get; set; } = DateTime.MinValue;
        public int? loc_facility { get; set; }
        public string LocationName => loc_name;
        public string LocationCode => loc_code;
        /// <summary>
        /// Yields -1 for an unsaved location, which is the same id the New sentinel carries.
        /// </summary>
        public int LocationId => (loc_id == null) ? -1 : (int)loc_id;

        //Static
        public static LocationDto All = new LocationDto { loc_id = -5, loc_code = ModelBs.FromType(eBsAdditions.All), loc_name = "All Locations", loc_facility = -1 };
        /// <summary>
        /// Sentinels carry ids -1 to -5 and facility -1. None's empty name makes it equal to any
        /// location whose name is empty.
        /// </summary>
        public static LocationDto Select = new LocationDto { loc_id = -2, loc_code = ModelBs.FromType(eBsAdditions.Select), loc_name = "Select Location", loc_facility = -1 };
        public static LocationDto New = new LocationDto { loc_id = -1, loc_code = ModelBs.FromType(eBsAdditions.New), loc_name = "New Location", loc_facility = -1 };
        public static LocationDto Default = new LocationDto { loc_id = -3, loc_code = ModelBs.FromType(eBsAdditions.Default), loc_name = "Default Location", loc_facility = -1 };
        public static LocationDto None = new LocationDto { loc_id = -4, loc_code = ModelBs.FromType(eBsAdditions.None), loc_name = "", loc_facility = -1 };

        /// <summary>
        /// The string comparison is ordinal and case-sensitive, so "Main" and "main" are different
        /// locations.
        /// </summary>
        public bool Equals(LocationDto other_)
        {
            if (ReferenceEquals(this, other_))
            {
                return true;
            }

            // Null is never equal. Locations with different names are unequal even when their ids
            // match.
            return other_ != null && loc_name == other_.loc_name;
        }

        /// <summary>
        /// The hash uses the name only, so two locations that are equal by name hash alike
        /// whatever their ids.
        /// </summary>
        public override int GetHashCode()
        {
            return LocationName == null ? 0 : LocationName.GetHashCode();
        }

        /// <summary>
        /// Copy of DTO of location settings
        /// </summary>
        /// <returns>LocationDto</returns>
        public LocationDto Clone() => new LocationDto
        {
            loc_addr1 = loc_addr1,
            loc_addr2 = loc_addr2,
            loc_city = loc_city,
            loc_code = loc_code,
            loc_country = loc_country,
            loc_email = loc_email,
            loc_facility = loc_facility,
            loc_fax = loc_fax,
            loc_faxvalidate = loc_faxvalidate,
            loc_guid = loc_guid,
            loc_id = loc_id,
            lastModified = lastModified,
            loc_name = loc_name,
            loc_password = loc_password,
            loc_phone = loc_phone,
            loc_state = loc_state,
            loc_zip = loc_zip,
            Status = Status

        };
    }
    #endregion
    #region "Model"
    /// <summary>
    /// Unlike LocationDto, these strings have no initializer and start out null.
    /// </summary>
    public class PracticeDvo
    {
        public string practice_Name { get; set; }
        public string practice_address { get; set; }
        public string practice_address2 { get; set; }
        public string practice_CityStZip { get; set; }
    }

    public static class LocationModelExtensions
    {
        /// <summary>
        /// Unlike the label script loader, a matching id is updated in place, so references to that
        /// instance see the new values.
        /// </summary>
        public static void Init(this LocationModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                // Each row scans lDto in a linear search, so a table of n rows costs about n times
                // the list length.
                LocationDto m = model_.lDto.Find(l => l.loc_id == dr.ToInt("loc_id"));
                if (m != null)
                {
                    m.loc_id = dr.ToInt("loc_id");
                    m.loc_code = dr.ToDbString("loc_code");
                    m.loc_name = dr.ToDbString("loc_name");
                    m.loc_addr1 = dr.ToDbString("loc_addr1");
                    m.loc_addr2 = dr.ToDbString("loc_addr2");
                    m.loc_city = dr.ToDbString("loc_city");
                    m.loc_state = dr.ToDbString("loc_state");
                    m.loc_country = dr.ToDbString("loc_country");
                    m.loc_zip = dr.ToDbString("loc_zip");
                    m.loc_phone = dr.ToDbString("loc_phone");
                    m.loc_fax = dr.ToDbString("loc_fax");
                    m.loc_faxvalidate = dr.ToBool("loc_faxvalidate");
                    m.loc_email = dr.ToDbString("loc_email");
                    m.loc_password = dr.ToDbString("loc_password");
                    m.loc_guid = dr.ToDbString("loc_guid");
                    m.lastModified = dr.DbToDateTime("lastModified");
                    m.loc_facility = dr.ToInt("loc_facility");
                    // Any pending New or Dirty marking on the matched instance is overwritten with
                    // Existing.
                    m.Status = eStatus.Existing;
                }
                else
                {
                    model_.lDto.Add(new LocationDto
                    {
                        loc_id = dr.ToInt("loc_id"),
                        loc_code = dr.ToDbString("loc_code"),
                        loc_name = dr.ToDbString("loc_name"),
                        loc_addr1 = dr.ToDbString("loc_addr1"),
                        loc_addr2 = dr.ToDbString("loc_addr2"),
                        loc_city = dr.ToDbString("loc_city"),
                        loc_state = dr.ToDbString("loc_state"),
                        loc_country = dr.ToDbString("loc_country"),
                        loc_zip = dr.ToDbString("loc_zip"),
                        loc_phone = dr.ToDbString("loc_phone"),
                        loc_fax = dr.ToDbString("loc_fax"),
                        loc_faxvalidate = dr.ToBool("loc_faxvalidate"),
                        loc_email = dr.ToDbString("loc_email"),
                        loc_password = dr.ToDbString("loc_password"),
                        loc_guid = dr.ToDbString("loc_guid"),
                        lastModified = dr.DbToDateTime("lastModified"),
                        loc_facility = dr.ToInt("loc_facility"),
                        Status = eStatus.Existing
                    });
                }
            }
        }

        /// <summary>
        /// Appends without checking loc_id, so loading the same row twice leaves two entries with
        /// that id.
        /// </summary>
        public static void Init(this LocationModel model_, DataRow dr)
        {
            model_.lDto.Add(new LocationDto
            {
                loc_id = dr.ToInt("loc_id"),
                loc_code = dr.ToDbString("loc_code"),
                loc_name = dr.ToDbString("loc_name"),
                loc_addr1 = dr.ToDbString("loc_addr1"),
                loc_addr2 = dr.ToDbString("loc_addr2"),
                loc_city = dr.ToDbString("loc_city"),
                loc_state = dr.ToDbString("loc_state"),
                loc_country = dr.ToDbString("loc_country"),
                loc_zip = dr.ToDbString("loc_zip"),
                loc_phone = dr.ToDbString("loc_phone"),
                loc_fax = dr.ToDbString("loc_fax"),
                loc_faxvalidate = dr.ToBool("loc_faxvalidate"),
                loc_email = dr.ToDbString("loc_email"),
                loc_password = dr.ToDbString("loc_password"),
                loc_guid = dr.ToDbString("loc_guid"),
                lastModified = dr.DbToDateTime("lastModified"),
                loc_facility = dr.ToInt("loc_facility"),
                Status = eStatus.Existing
            });
        }
    }

    #endregion
}
