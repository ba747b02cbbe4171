using MySqlClient;
using System;
using System.Data;
using System.Windows.Forms;
using xEngine.Framework;

namespace peldaBex
{
    public static class ParamSysModelExtensions
    {
        /// <summary>
        /// Each row replaces Dto, so after the loop Dto is the last row and lDto holds them all. An
        /// empty table leaves both unchanged.
        /// </summary>
        public static void Init( this ParamSysModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                // The facility lookup runs once per row, before the dto is built.
                FacilityDto dto = FacilityModel.FromId(dr.ToInt("facility", true));
                model_.Dto = new ParamSysDto()
                {
                    Idx = dr.ToInt("idx", true),
                    sType = dr.ToDbString("type"),
                    sKey = dr.ToDbString("key"),
                    sValue = dr.ToDbString("value"),
                    sReport = dr.ToDbString("report"),
                    sDescription = dr.ToDbString("description"),
                    lastmodified = dr.ToDbDateTime("lastmodified"),
                    facility = dr.ToInt("facility", true),
                    Status = eStatus.Existing,
                };
                // When no facility is found, the three facility fields keep their empty-string
                // defaults.
                if (dto != null )
                {
                    model_.Dto.FacilityName = dto.fname;
                    model_.Dto.FacilityCity = dto.fcity;
                    model_.Dto.FacilityState = dto.fstate;
                }
                model_.lDto.Add(model_.Dto);
            }
        }
    }

    public class ParamSysDto
    {
        /// <summary>
        /// Both Idx and facility are nullable, because the reader passes true to ToInt for those
        /// columns.
        /// </summary>
        public int? Idx { get; set; }
        public int? facility { get; set; }
        public string sType { get; set; } = string.Empty;
        public string sKey { get; set; } = string.Empty;
        public string sValue { get; set; } = string.Empty;
        public string sReport { get; set; } = string.Empty;
        public string sDescription { get; set; } = string.Empty;
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public eStatus Status { get; set; }
        public string FacilityName { get; set; } = string.Empty;
        public string FacilityCity { get; set; } = string.Empty;
        public string FacilityState { get; set; } = string.Empty;

        public ParamSysDto()
        {

        }
        /// <summary>
        /// Copies from the argument and not from this instance. Status is not copied, so the result
        /// has the default eStatus.
        /// </summary>
        public ParamSysDto Clone(ParamSysDto other)
        {
            ParamSysDto dto = new ParamSysDto()
            {
                Idx = other.Idx,
                sType = other.sType,
                sKey = other.sKey,
                sValue = other.sValue,
                sReport = other.sReport,
                sDescription = other.sDescription,
                lastmodified = other.lastmodified,
                facility = other.facility,
                FacilityCity = other.FacilityCity,
                FacilityName = other.FacilityName,
                FacilityState = other.FacilityState
            };
            return dto;
        }
    }

    public class ParamSysDictList
    {
        public xParamDictionary dict { get; set; }
        public String type { get; set; }
    }

    /// <summary>
    /// Parameter key names used for lookups, kept as constants so callers share one spelling.
    /// </summary>
    public class eLookupParms
    {
        public const String locationby = "locationby";
        public const String physicianby = "physicianby";
        public eLookupParms()
        {

        }
    }           

}
