/*
 * Holds an instruments row with its device and the instrument codes of its tests and results, and
 * builds that row into an InstrumentModel. The DTO reads no device or facility columns itself: the
 * dev_* properties pass through Device, and the Facility* properties look up FacilityModel by the
 * device's facility. Init reads a DataRow, links a device from DeviceModel.Persistent, swaps the
 * entry into the model's list and makes it the model's current Dto.
 */
using System;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    /// <summary>
    /// An instrument (table instruments) with its device and its test and result code mappings.
    /// </summary>
    public class InstrumentDto
    {
        public int? inst_id { get; set; }
        public int? inst_devid { get; set; }
        public InstrumentType inst_type { get; set; }
        public WorkstationType inst_wstype { get; set; }
        public WorkstationRefBy inst_referenceby { get; set; }
        public int inst_attributes { get; set; }
        /// <summary>
        /// Init overwrites this with the row's value; DateTime.MinValue is left only on instances
        /// made elsewhere.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public eStatus Status { get; set; }

        public DeviceDto Device { get; set; }
        /// <summary>
        /// These lists start empty rather than null, so callers can add to them or loop over them
        /// without a null check.
        /// </summary>
        public List<TestEquateDto> TestEqu { get; set; } = new List<TestEquateDto>();
        public List<ResultEquateDto> ResultEqu { get; set; } = new List<ResultEquateDto>();

        /// <summary>
        /// When Device is null this and the other dev_* properties give an empty string, null or
        /// default(DeviceLocation) instead of throwing.
        /// </summary>
        public string dev_name => Device?.dev_name ?? string.Empty;
        public int? dev_facility => Device?.dev_facility;
        public DeviceLocation dev_location => Device != null ? Device.dev_location : default(DeviceLocation);
        public int? facility => dev_facility;
        /// <summary>
        /// Each read of a Facility* property makes its own FacilityModel.FromId call, and falls
        /// back to an empty string when that call yields null.
        /// </summary>
        public string FacilityName => FacilityModel.FromId(dev_facility)?.fname ?? string.Empty;
        public string FacilityAddress => FacilityModel.FromId(dev_facility)?.faddr1 ?? string.Empty;
        public string FacilityCity => FacilityModel.FromId(dev_facility)?.fcity ?? string.Empty;
        public string FacilityState => FacilityModel.FromId(dev_facility)?.fstate ?? string.Empty;

        /// <summary>
        /// A single static instance that every user shares; its inst_id of -2 sets it apart from
        /// entries built by Init.
        /// </summary>
        public static InstrumentDto Select = new InstrumentDto { inst_id = -2 };
    }

    /// <summary>
    /// Instrument code of a test (table testequate).
    /// </summary>
    public class TestEquateDto
    {
        public int? teid { get; set; }
        public int? instid { get; set; }
        public int? tsid { get; set; }
        public string icode { get; set; } = string.Empty;
        public bool download { get; set; }
        public string TestCode { get; set; } = string.Empty;
        public string TestName { get; set; } = string.Empty;
        public int? sampleTypeIdx { get; set; }
        public List<ResultEquateDto> resultEquate { get; set; } = new List<ResultEquateDto>();
        public eStatus Status { get; set; }
    }

    /// <summary>
    /// Instrument code of a result (table resultequate).
    /// </summary>
    public class ResultEquateDto
    {
        public int? reid { get; set; }
        public int? instid { get; set; }
        public int? rsid { get; set; }
        public string icode { get; set; } = string.Empty;
        public bool download { get; set; }
        public string ResultCode { get; set; } = string.Empty;
        public string ResultName { get; set; } = string.Empty;
        public string ResultTypeString { get; set; } = string.Empty;
        public eStatus Status { get; set; }
    }

    public static class InstrumentModelExtensions
    {
        /// <summary>
        /// Reads the instrument columns of a row, links the cached device and adds the entry to
        /// the model (an already cached id is replaced).
        /// </summary>
        public static InstrumentDto Init(this InstrumentModel model_, DataRow dr)
        {
            // If ToInt yields null for inst_type, inst_wstype, inst_referenceby or
            // inst_attributes, .Value throws here and the model is left unchanged. Device stays
            // null when no entry in DeviceModel.Persistent has a matching dev_id.
            InstrumentDto dto = new InstrumentDto
            {
                inst_id = dr.ToInt("inst_id"),
                inst_devid = dr.ToInt("inst_devid"),
                inst_type = (InstrumentType)dr.ToInt("inst_type", false).Value,
                inst_wstype = (WorkstationType)dr.ToInt("inst_wstype", false).Value,
                inst_referenceby = (WorkstationRefBy)dr.ToInt("inst_referenceby", false).Value,
                inst_attributes = dr.ToInt("inst_attributes", false).Value,
                lastmodified = dr.DbToDateTime("lastmodified"),
                Device = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("inst_devid")),
                Status = eStatus.Existing
            };
            // Dropping every entry with the same inst_id before the Add keeps at most one cached
            // entry per id. For example, reading id 7 twice leaves one entry, the newer one, and
            // that entry is also Dto.
            model_.lDto.RemoveAll(i => i.inst_id == dto.inst_id);
            model_.lDto.Add(dto);
            model_.Dto = dto;
            return dto;
        }
    }
}
