/*
 * Builds a cached list of control materials, with one entry for each instrument that has a QC
 * definition for the material, and turns it into combo-box options. FillPersistent reads every
 * material and its definitions, keeps one definition row per instrument, and copies the material's
 * fields into a view DTO that also carries the instrument id. FromFacility filters that cache, and
 * MakeCbOptions uses it, or a list the caller passes, together with placeholder entries to build
 * an ExCb.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    /// <summary>
    /// A material paired with one instrument; the static instances are placeholder rows with
    /// negative ids and facility -1.
    /// </summary>
    public class QcMaterialViewDto : QcMaterialDto
    {
        public int? InstrumentId { get; set; }

        public static QcMaterialViewDto Select = new QcMaterialViewDto()
        {
            qcm_id = -2,
            qcm_name = "Select Control",
            facility = -1
        };

        public static QcMaterialViewDto New = new QcMaterialViewDto()
        {
            qcm_id = -1,
            qcm_name = "New Control",
            facility = -1
        };

        public static QcMaterialViewDto Default = new QcMaterialViewDto()
        {
            qcm_id = -3,
            qcm_name = "Default Control",
            facility = -1
        };

        public static QcMaterialViewDto None = new QcMaterialViewDto()
        {
            qcm_id = -4,
            qcm_name = "",
            facility = -1
        };

        public static QcMaterialViewDto All = new QcMaterialViewDto()
        {
            qcm_id = -5,
            qcm_name = "All Controls",
            facility = -1
        };
    }

    // --------------------------------
    public class QcMaterialViewModel
    {
        public static List<QcMaterialViewDto> Persistent = new List<QcMaterialViewDto>();

        //---------------------------------------------
        public static List<QcMaterialViewDto> FillPersistent()
        {
            // Null is passed as the only argument, and each material that comes back is expanded
            // below.
            List<QcMaterialDto> controls = QcMaterialModel.Read(null);
            foreach (QcMaterialDto mat in controls)
            {
                DataTable dt = QcDefModel.ReadByMaterial(mat.qcm_id).ToDataTable<QcDefDto>();

                // Keeps rows for this material and collapses them by qcd_instid, so definitions on
                // instruments 2, 2 and 5 for one material give two entries, with InstrumentId 2
                // and 5. A material with no definitions adds no entry.
                List<DataRow> rows = (from d in dt.AsEnumerable()
                                      where d.Field<int?>("qcd_qcmid") == mat.qcm_id
                                      select d).Distinct(new DataRowComparer(new string[] { "qcd_instid" })).ToList();

                foreach (DataRow dr in rows)
                {
                    // New entries are appended to whatever Persistent already holds.
                    Persistent.Add(new QcMaterialViewDto
                    {
                        qcm_id = mat.qcm_id,
                        qcm_name = mat.qcm_name,
                        qcm_lotno = mat.qcm_lotno,
                        qcm_dtstart = mat.qcm_dtstart,
                        qcm_dtend = mat.qcm_dtend,
                        facility = mat.facility,
                        FacilityName = mat.FacilityName,
                        lastmodified = mat.lastmodified,
                        InstrumentId = dr.ToInt("qcd_instid")
                    });
                }
            }
            return Persistent;
        }

        public static List<QcMaterialViewDto> FromFacility(int? facility_)
        {
            // A null facility returns the cache list itself, not a copy, so changing the result
            // changes Persistent.
            if (!facility_.HasValue) return Persistent;
            return Persistent.FindAll(p => p.facility == facility_);
        }

        public static List<QcMaterialViewDto> FromFacility(int? facility_, int? instrument_)
        {
            // Both values must match; a null instrument matches only entries whose InstrumentId is
            // null.
            return Persistent.FindAll(p => p.facility == facility_ && p.InstrumentId == instrument_);
        }


        public static ExCb MakeCbOptions(int? facility, List<QcMaterialViewDto> dto = null, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<QcMaterialViewDto> opts = null)
        {
            ExCb cb = new ExCb()
            {
                DisplayMember = "qcm_name",
                ValueMember = "qcm_id",
                DropDownColumns = "qcm_name,qcm_lotno,FacilityName",
                DropDownColumnsHeaders = "Control\r\nLot No.\r\nFacility",
                FacilityCol = "facility",
                FacilityId = null
            };

            // With no opts, the Select placeholder is the only extra row and Opts holds the
            // facility Select id; otherwise opts supplies both the extra rows and the Opts ids.
            if (opts == null)
            {
                cb.Opts = new List<int>() { FacilityDto.Select.fid.Value };
                // A list passed as dto takes the place of the facility-filtered cache.
                if (dto == null)
                    cb.Bs = ModelBs.MakeBs(FromFacility(facility), new List<QcMaterialViewDto>() { QcMaterialViewDto.Select });
                else
                    cb.Bs = ModelBs.MakeBs(dto, new List<QcMaterialViewDto>() { QcMaterialViewDto.Select });
            }
            else
            {
                var idOpts = new List<int>();
                foreach (var item in opts)
                    idOpts.Add(item.qcm_id.Value);

                cb.Opts = idOpts;
                if (dto == null)
                    cb.Bs = ModelBs.MakeBs(FromFacility(facility), opts);
                else
                    cb.Bs = ModelBs.MakeBs(dto, opts);
            }

            // Empty strings keep the defaults set above; only non-empty arguments override them.
            if (!string.IsNullOrEmpty(DisplayMember))
                cb.DisplayMember = DisplayMember;

            if (!string.IsNullOrEmpty(DropDownColumns))
                cb.DropDownColumns = DropDownColumns;

            if (!string.IsNullOrEmpty(DropDownColumnsHeaders))
                cb.DropDownColumnsHeaders = DropDownColumnsHeaders;

            return cb;
        }
    }
}
