/*
 * Holds one facility record and turns database rows into such records. FacilityDto carries a
 * facility's columns, plus a few shared placeholder instances whose fid comes from eBsAdditions
 * values rather than from a table. FacilityModelExtensions.Init walks a DataTable and appends one
 * FacilityDto per unseen fid to the model's lDto list, marking each as Existing.
 */
using System;
using System.Data;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class FacilityDto
    {
        /// <summary>
        /// Stays null until set. Init fills it from the row's "fid" column, and the placeholders
        /// fill it from eBsAdditions.
        /// </summary>
        public int? fid { get; set; } = null;
        public string fcode { get; set; } = string.Empty;
        public string fname { get; set; } = string.Empty;
        public string faddr1 { get; set; } = string.Empty;
        public string faddr2 { get; set; } = string.Empty;
        public string fcity { get; set; } = string.Empty;
        public string fstate { get; set; } = string.Empty;
        public string fzip { get; set; } = string.Empty;
        public string fphone { get; set; } = string.Empty;
        public string ffax { get; set; } = string.Empty;
        public string femail { get; set; } = string.Empty;
        public string fmedicaldir { get; set; } = string.Empty;
        public string flabdirector { get; set; } = string.Empty;
        public bool fobs { get; set; } = false;
        public FacilityTypes ftype { get; set; }
        public string fdirectortitle { get; set; } = string.Empty;
        public string fdirlastname { get; set; } = string.Empty;
        public string fdirfirstname { get; set; } = string.Empty;
        public string fdirinitial { get; set; } = string.Empty;
        public string fclianumber { get; set; } = string.Empty;
        public string fmnemonic { get; set; } = string.Empty;
        /// <summary>
        /// Set to the time of construction unless assigned, so a placeholder carries the moment its
        /// static field was initialized.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.Now;

        /// <summary>
        /// Init fills this with the enum member name that matches ftype, keeping the text and the
        /// enum value in step for rows it loads.
        /// </summary>
        public string FacilityType { get; set; } = string.Empty;
        /// <summary>
        /// Init sets this to Existing. Instances built any other way keep the enum's default value
        /// until assigned.
        /// </summary>
        public eStatus Status { get; set; }
        public FacilityDto()
        {
        }

        /// <summary>
        /// These are public static mutable fields, so every caller shares the same instance and a
        /// change to one field is seen everywhere.
        /// </summary>
        public static FacilityDto Select = new FacilityDto
        {
            fid = (int)eBsAdditions.AS_SELECT,
            fcode = ModelBs.FromType(eBsAdditions.AS_SELECT),
            fname = "Select Facility",
        };

        public static FacilityDto New = new FacilityDto
        {
            fid = (int)eBsAdditions.AS_NEW,
            fcode = ModelBs.FromType(eBsAdditions.AS_NEW),
            fname = "New Facility"
        };

        public static FacilityDto Default = new FacilityDto
        {
            fid = (int)eBsAdditions.AS_DEFAULT_FACILITY,
            fcode = ModelBs.FromType(eBsAdditions.AS_DEFAULT_FACILITY),
            fname = "Default Facilty"
        };

        /// <summary>
        /// Unlike the other placeholders, its display name is left empty.
        /// </summary>
        public static FacilityDto None = new FacilityDto
        {
            fid = (int)eBsAdditions.AS_NONE,
            fcode = ModelBs.FromType(eBsAdditions.AS_NONE),
            fname = "",
        };

        public static FacilityDto All = new FacilityDto
        {
            fid = (int)eBsAdditions.AS_ALL_FACILITIES,
            fcode = ModelBs.FromType(eBsAdditions.AS_ALL_FACILITIES),
            fname = "All Facilities"
        };
    }

    public static class FacilityModelExtensions
    {
        /// <summary>
        /// Adds to the model's existing lDto rather than replacing it, so calling it again with
        /// overlapping tables does not create duplicates by fid.
        /// </summary>
        public static void Init(this FacilityModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                // A row is skipped when lDto already holds an entry with the same nullable fid,
                // and a placeholder with that fid counts too. Because ftype is read with .Value, a
                // row whose "ftype" converts to null makes the object initializer throw before the
                // entry is added.
                if (model_.lDto.Find(f => f.fid == dr.ToInt("fid", true)) == null)
                    model_.lDto.Add(new FacilityDto
                    {
                        fid = dr.ToInt("fid", true),
                        fcode = dr.ToDbString("fcode"),
                        fname = dr.ToDbString("fname"),
                        faddr1 = dr.ToDbString("faddr1"),
                        faddr2 = dr.ToDbString("faddr2"),
                        fcity = dr.ToDbString("fcity"),
                        fstate = dr.ToDbString("fstate"),
                        fzip = dr.ToDbString("fzip"),
                        fphone = dr.ToDbString("fphone"),
                        ffax = dr.ToDbString("ffax"),
                        femail = dr.ToDbString("femail"),
                        fmedicaldir = dr.ToDbString("fmedicaldir"),
                        flabdirector = dr.ToDbString("flabdirector"),
                        fobs = dr.ToBool("fobs"),
                        ftype = (FacilityTypes)dr.ToInt("ftype", true).Value,
                        fdirectortitle = dr.ToDbString("fdirectortitle"),
                        fdirlastname = dr.ToDbString("fdirlastname"),
                        fdirfirstname = dr.ToDbString("fdirfirstname"),
                        fdirinitial = dr.ToDbString("fdirinitial"),
                        fclianumber = dr.ToDbString("fclianumber"),
                        fmnemonic = dr.ToDbString("fmnemonic"),
                        lastmodified = dr.ToDbDateTime("lastmodified"),
                        Status = eStatus.Existing,
                        FacilityType = Enum.GetName(typeof(FacilityTypes), dr.ToInt("ftype", true))
                    });
            }
        }
    }
}
