/*
 * Caches the facilities table by name and builds combo-box settings over that cache.
 * ReadPersistent refreshes Persistent, FromId looks a facility up in it, and MakeCbOptions binds
 * an ExCb to Persistent together with a list of extra option entries. Neither of the last two
 * reads the database, so they see Persistent as last read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    /// <summary>
    /// Cache of the facilities table.
    /// </summary>
    public class FacilityModel
    {
        public static List<FacilityDto> Persistent = new List<FacilityDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        public List<FacilityDto> lDto { get; set; } = new List<FacilityDto>();

        public static List<FacilityDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    FacilityModel model = new FacilityModel();
                    model.Init(dbSQL.DtQuery("Select * From facilities Order By fname"));
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "FacilityModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "FacilityModel-Persistent, " + e.Message;
                return new List<FacilityDto>();
            }
        }

        public static FacilityDto FromId(int? id_)
        {
            // Returns the first match or null; a null id_ matches a facility whose fid is null.
            return Persistent.Find(f => f.fid == id_);
        }

        /// <summary>
        /// The defaults display fname and store fid, with Code and Name columns in the drop-down,
        /// and each non-empty argument overrides one of them. For MakeCbOptions(3) with no opts,
        /// FacilityId is 3 and the single extra option is FacilityDto.Select.
        /// </summary>
        public static ExCb MakeCbOptions(
            int? facility,
            string DisplayMember = "",
            string DropDownColumns = "",
            string DropDownColumnsHeaders = "",
            List<FacilityDto> opts = null)
        {
            ExCb oCb = new ExCb
            {
                DisplayMember = "fname",
                ValueMember = "fid",
                DropDownColumns = "fcode,fname",
                DropDownColumnsHeaders = "Code\r\nName",
                FacilityCol = "fid",
                FacilityId = facility
            };
            // Only a null opts gets the Select entry; an empty list passed in leaves Opts empty.
            if (opts == null)
            {
                opts = new List<FacilityDto> { FacilityDto.Select };
            }
            // Each option's fid must have a value, because .Value throws on a null one.
            oCb.Opts = opts.Select(f => f.fid.Value).ToList();
            oCb.Bs = ModelBs.MakeBs(Persistent, opts);
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                oCb.DisplayMember = DisplayMember;
            }
            if (!string.IsNullOrEmpty(DropDownColumns))
            {
                oCb.DropDownColumns = DropDownColumns;
            }
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
            {
                oCb.DropDownColumnsHeaders = DropDownColumnsHeaders;
            }
            return oCb;
        }
    }
}
