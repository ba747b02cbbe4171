/*
 * Caches the result definitions from the resultstatic table in a shared static list and serves
 * lookups and combo-box options from it. ReadPersistent fetches only the rows changed since the
 * last fetch and refreshes the reference-range, delta, limit/cutoff, alpha and calculated models.
 * It then attaches the matching child data to each changed result according to its rs_type and
 * swaps the rebuilt entries into the cache. FromId, FromCode and FromDataRow only search
 * Persistent, so they find a result only after ReadPersistent has filled it, either directly or
 * through FromId with fRead. Reset clears the cache and the timestamp, so the next read fetches
 * every row.
 */
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using xWidgets;
using xEngine.Framework;

namespace peldaBex {
    public class ResultDto {
        #region Dto members
        public int? rs_id { get; set; } = null;
        public int? rs_type { get; set; } = null;
        public string rs_code { get; set; } = string.Empty;
        public string rs_name { get; set; } = string.Empty;
        public string rs_units { get; set; } = string.Empty;
        public int rs_dp { get; set; }
        public decimal? rs_techrnglow { get; set; } = null;
        public decimal? rs_techrnghigh { get; set; } = null;
        public int?  rs_class { get; set; } = null;
        public eStatus Status { get; set; }
        public string rs_urid { get; set; } = string.Empty;
        public string rs_loinc { get; set; } = string.Empty;
        public string rs_alpharange { get; set; } = string.Empty;
        public int? x_order { get; set; } = null;
        public bool rs_resultrequired { get; set; } = true;
        public string ResultTypeString { get; set; } = string.Empty;
        public int? ResultTypeId { get; set; } = null;
        public string ResultTypeName { get; set; } = string.Empty;
        public int? SampleTypeId { get; set; } = null;
        #endregion

        public ResultDto() {}

        /// <summary>
        /// Copies this instance's scalar fields into obj instead of returning a new object;
        /// ResultsDto.Clone relies on this to fill the base part of its copy after cloning the
        /// child lists.
        /// </summary>
        public void Clone(ResultDto obj) {

            obj.rs_class = rs_class;
            obj.rs_code = rs_code;
            obj.rs_dp = rs_dp;
            obj.rs_id = rs_id;
            obj.rs_loinc = rs_loinc;
            obj.rs_name = rs_name;
            obj.rs_techrnghigh = rs_techrnghigh;
            obj.rs_techrnglow = rs_techrnglow;
            obj.rs_type = rs_type;
            obj.rs_units = rs_units;
            obj.rs_urid = rs_urid;
            obj.rs_alpharange = rs_alpharange;
            obj.rs_resultrequired = rs_resultrequired;
            obj.x_order = x_order;
            obj.ResultTypeString = ResultTypeString;
            obj.ResultTypeId = ResultTypeId;
            obj.ResultTypeName = ResultTypeName;
            obj.SampleTypeId = SampleTypeId;
            obj.Status = Status;
        }
    }

    /// <summary>
    /// Adds the per-type child data. ReadPersistent fills only the list or calculation that matches
    /// rs_type, and the others stay empty or null.
    /// </summary>
    public class ResultsDto : ResultDto {

        public CalculatedDto calculation { get; set; }

        public List<ReferenceRangesDto> referenceRangeList = new List<ReferenceRangesDto>();
        public List<AlphaResultView> alphaResultList = new List<AlphaResultView>();
        public List<DeltaRangesDto> deltaRangeList = new List<DeltaRangesDto>();
        public List<LimitCutoffValuesDto> LimitCutoffValues = new List<LimitCutoffValuesDto>();

        #region Results Additions
        /// <summary>
        /// Shared placeholder entries, each with a fixed negative rs_id; MakeCbOptions adds Select
        /// when no options are passed. Being static, each one is shared by every caller, so
        /// changing a field on one changes it everywhere.
        /// </summary>
        public static ResultsDto Select = new ResultsDto() { rs_id = -2, rs_code = ModelBs.FromType(eBsAdditions.Select), rs_name = "Select Result" };
        public static ResultsDto New = new ResultsDto() { rs_id = -1, rs_code = ModelBs.FromType(eBsAdditions.New), rs_name = "New Result" };
        public static ResultsDto Default = new ResultsDto() { rs_id = -3, rs_code = ModelBs.FromType(eBsAdditions.Default), rs_name = "Default Result" };
        public static ResultsDto None = new ResultsDto() { rs_id = -4, rs_code = ModelBs.FromType(eBsAdditions.None), rs_name = "" };
        #endregion

        public ResultsDto() { }
        /// <summary>
        /// Builds a deep copy: the copy gets its own lists, filled with each item's Clone result,
        /// so adding or removing items in the copy leaves the original's lists unchanged;
        /// base.Clone then copies the scalar fields.
        /// </summary>
        public ResultsDto Clone() {
            ResultsDto obj = new ResultsDto();
            if (calculation != null) {
                obj.calculation = calculation.Clone();
            }
            if (referenceRangeList.Count > 0) {
                referenceRangeList.ForEach(itm => obj.referenceRangeList.Add(itm.Clone()));
            }
            if (alphaResultList.Count > 0) {
                alphaResultList.ForEach(itm => obj.alphaResultList.Add(itm.Clone()));
            }
            if (deltaRangeList.Count > 0) {
                deltaRangeList.ForEach(itm => obj.deltaRangeList.Add(itm.Clone()));
            }
            if (LimitCutoffValues.Count > 0) {
                LimitCutoffValues.ForEach(itm => obj.LimitCutoffValues.Add(itm.Clone()));
            }
            base.Clone(obj);
            return obj;
        }
    }

        public static class ResultsModelExtensions {
        /// <summary>
        /// Appends one ResultsDto per row to lDto. rs_id and rs_dp go through .Value, so a row
        /// where either converts to null throws InvalidOperationException. Child lists and
        /// SampleTypeId are not filled here.
        /// </summary>
        public static void Init(this ResultsModel model_, DataTable dt_) {
            foreach(DataRow dr in dt_.Rows) {
                model_.lDto.Add(new ResultsDto() {
                    rs_id = dr.ToInt("rs_id",true).Value,
                    rs_code = dr.ToDbString("rs_code"),
                    rs_name = dr.ToDbString("rs_name"),
                    rs_units = dr.ToDbString("rs_units"),
                    rs_techrnglow = dr.ToDecimal("rs_techrnglow"),
                    rs_techrnghigh = dr.ToDecimal("rs_techrnghigh"),
                    rs_class = dr.ToInt("rs_class", true),
                    rs_dp = dr.ToInt("rs_dp", true).Value,
                    rs_loinc = dr.ToDbString("rs_loinc"),
                    rs_type = dr.ToInt("rs_type",true),
                    rs_urid = dr.ToDbString("rs_urid"),
                    rs_alpharange = dr.ToDbString("rs_alpharange"),
                    rs_resultrequired = dr.ToBool("rs_resultrequired"),
                    ResultTypeString = dr.ToDbString("rts_code"),
                    ResultTypeId = dr.ToInt("rts_id",true),
                    ResultTypeName = dr.ToDbString("rts_name"),
                    Status = eStatus.Existing
                });
            }
        }
    }

    public class ResultsModel {

        #region Internal Collection
        public ResultsDto Dto { get; set; }
        public List<ResultsDto> lDto { get; set; } = new List<ResultsDto>();
        #endregion

        #region Persistent
        /// <summary>
        /// Newest lastmodified seen so far; ReadPersistent sends it as the lower bound of its
        /// query, and MinValue makes the first read fetch every row.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;

        /// <summary>
        /// Shared cache of all results. ReadPersistent assigns a new list here rather than updating
        /// the old one in place, so a reference taken earlier does not see later refreshes.
        /// </summary>
        public static List<ResultsDto> Persistent = new List<ResultsDto>();

        public static void Reset() {
            DbLastModified = DateTime.MinValue;
            Persistent.Clear();
        }

        public static List<ResultsDto> ReadPersistent() {
            using (MySqlClientProxy dbi = new MySqlClientProxy()) {
                ResultsModel model = new ResultsModel();
                // Starts from a copy of the cache, so the old list stays untouched while the
                // refreshed one is built.
                if (Persistent.Count > 0) {
                    model.lDto = Persistent.ToList();
                }
                // Fetches rows changed at or after DbLastModified, plus rows with no lastmodified.
                // Because of the >= comparison and the NULL case, such rows can come back on later
                // calls and are rebuilt each time.
                string sSql = "SELECT rs.*, rt.*\r\n" +
                    "FROM resultstatic rs\r\n" +
                    "LEFT JOIN resulttypesstatic rt ON rt.rts_id = rs.rs_type\r\n" +
                    "WHERE (rs.lastmodified >= '" + DbLastModified.ToMySqlDateTimeString() + "' OR rs.lastmodified IS NULL)";
                DataTable dt = dbi.DtQuery(sSql);
                if (dt.Rows.Count > 0) {
                    // The MAX over the fetched rows becomes the next lower bound; if every fetched
                    // row has a null lastmodified, the current local time is stored instead.
                    var obj = dt.Compute("MAX(lastmodified)", null);
                    DbLastModified = (obj == DBNull.Value) ? DateTime.Now : (DateTime)obj;
                    // Only the rows that remain after Distinct with a DataRowComparer built on
                    // "rs_id" become DTOs.
                    DataTable dt1 = dt.AsEnumerable().Distinct(new DataRowComparer("rs_id")).CopyToDataTable();
                    if (dt1.Rows.Count > 0) {
                        // The child models are refreshed only when at least one result changed,
                        // and before the FromRsid lookups below.
                        ReferenceRangeModel.ReadPersistent();
                        DeltaRangeModel.ReadPersistent();
                        LimitsAndCutoffModel.ReadPersistent();
                        AlphaResultsModel.ReadPersistent();
                        CalculatedModel.ReadPersistent();
                        // The fetched rows are built into a separate list, so the loop below adds
                        // children only to them; they then replace any cached copies.
                        ResultsModel changed = new ResultsModel();
                        changed.Init(dt1);
                        foreach(ResultsDto dto in changed.lDto) {
                            // A null rs_type or a type that is not listed gets no child data.
                            switch((TestModel.eResultTypes?)dto.rs_type) {
                                // Numeric results get both their reference ranges and their delta
                                // ranges; Threshold, Alpha and Calculated results each get one
                                // kind of child data.
                                case TestModel.eResultTypes.Numeric: {
                                        var lreferenceRangeDto = ReferenceRangeModel.FromRsid(dto.rs_id);
                                        dto.referenceRangeList.AddRange(lreferenceRangeDto);

                                        List<DeltaRangesDto> ldeltaRangeDto = DeltaRangeModel.FromRsid(dto.rs_id);
                                        dto.deltaRangeList.AddRange(ldeltaRangeDto);
                                }
                                    break;
                                case TestModel.eResultTypes.Threshold: {
                                        var lLimitCutoff = LimitsAndCutoffModel.FromRsid(dto.rs_id);
                                        dto.LimitCutoffValues.AddRange(lLimitCutoff);
                                }
                                    break;
                                case TestModel.eResultTypes.Alpha: {
                                        var lAlphaResults = AlphaResultsModel.ViewFromRsid(dto.rs_id);
                                        dto.alphaResultList.AddRange(lAlphaResults);
                                    }
                                    break;
                                case TestModel.eResultTypes.Calculated:
                                    dto.calculation = CalculatedModel.FromRsid(dto.rs_id);
                                    break;
                            }
                        }
                        // Cached entries whose rs_id matches a fetched row are dropped and the
                        // rebuilt ones are appended, so the order shifts. For example, with ids 1,
                        // 2 and 3 cached and rows for 2 and 5 fetched, the list becomes 1, 3, 2,
                        // 5.
                        model.lDto.RemoveAll(p => changed.lDto.Any(c => c.rs_id == p.rs_id));
                        model.lDto.AddRange(changed.lDto);
                    }
                }
                // Also reached when no rows came back; in that case the copied list simply takes
                // the old list's place.
                Persistent = model.lDto;
                return Persistent;
            }
        }

        public static ResultsDto FromDataRow(DataRow dr) {
            // Returns the cached entry whose rs_id matches the row's, or null if none is cached;
            // the row's other columns are not read.
            return Persistent.Find(p => p.rs_id == dr.ToInt("rs_id", true));
        }

        /// <summary>
        /// Combo-box settings for results: rs_name is shown, rs_id is the value, and code and name
        /// are the drop-down columns. Each optional string argument overrides its setting only when
        /// it is non-empty.
        /// </summary>
        public static ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<ResultsDto> opts = null) {
            ExCb cbOptions = new ExCb() {
                DisplayMember = "rs_name",
                ValueMember = "rs_id",
                DropDownColumns = "rs_code,rs_name",
                DropDownColumnsHeaders = "Code\r\nName",
                FacilityCol = string.Empty,
                FacilityId = null
            };
            if (opts == null) {
                // With no opts, Opts holds only Select's id (-2), and MakeBs is given Persistent
                // and a list holding only Select.
                cbOptions.Opts = new List<int>() { ResultsDto.Select.rs_id.Value };
                cbOptions.Bs = ModelBs.MakeBs<ResultsDto>(Persistent, new List<ResultsDto> { ResultsDto.Select });
            }
            else {
                List<int> options = new List<int>();
                // Each passed option must have an rs_id, since .Value on a null one throws.
                foreach (ResultsDto type in opts) {
                    options.Add(type.rs_id.Value);
                }
                cbOptions.Opts = options;
                cbOptions.Bs = ModelBs.MakeBs<ResultsDto>(Persistent, opts);
            }
            if (!string.IsNullOrEmpty(DisplayMember)) {
                cbOptions.DisplayMember = DisplayMember;
            }
            if (!string.IsNullOrEmpty(DropDownColumns)) {
                cbOptions.DropDownColumns = DropDownColumns;
            }
            if (!string.IsNullOrEmpty(DropDownColumnsHeaders)) {
                cbOptions.DropDownColumnsHeaders = DropDownColumnsHeaders;
            }
            return cbOptions;
        }

        public static ResultsDto FromId(int? Id_, bool fRead = false) {
            // With fRead the cache is refreshed from the database first; otherwise a result not
            // yet cached gives null.
            if (fRead) {
                ReadPersistent();
            }
            ResultsDto dto = Persistent.Find(r => r.rs_id == Id_);
            return dto;
        }

        /// <summary>
        /// Matches rs_code exactly and case-sensitively and returns the first hit, or null.
        /// </summary>
        public static ResultsDto FromCode(string code_) {
            return Persistent.Find(r => r.rs_code == code_);
        }

        /// <summary>
        /// The device must match exactly, so a null deviceId_ returns only ranges with no device.
        /// Results are sorted by refrng_agelow, with nulls first.
        /// </summary>
        public static List<ReferenceRangesDto> ReadReferenceRanges(int? rsid_, int? deviceId_) {
            var lreferenceRangeDto = ReferenceRangeModel.Persistent.FindAll(r => r.refrng_rsid == rsid_ && r.refrng_dev == deviceId_);
            return lreferenceRangeDto.OrderBy(ag => ag.refrng_agelow).ToList();
        }

        /// <summary>
        /// Sex must match exactly. A range with no species applies to any species_, while one with
        /// a species applies only to that species. For example, with species_ 2, ranges with
        /// species null or 2 are kept and species 3 is dropped.
        /// </summary>
        public static List<ReferenceRangesDto> ReadReferenceRanges(int? rsid_, int age_, string sex_, int? species_) {
            List<ReferenceRangesDto> lreferenceRangeDto = ReferenceRangeModel.Persistent.Where(rr => rr.refrng_rsid == rsid_ && rr.refrng_sex == sex_ && (rr.refrng_species.HasValue ? rr.refrng_species == species_ : true)).ToList();
            return lreferenceRangeDto.OrderBy(ag => ag.refrng_agelow).ToList();
        }

        /// <summary>
        /// The facility must match exactly, and a null facility_ matches only ranges with no
        /// facility.
        /// </summary>
        public static List<DeltaRangesDto> ReadDeltaRanges(int? rsid_, int? facility_) {
            var ldeltaRangeDto = DeltaRangeModel.Persistent.Where(rr => rr.delta_rsid == rsid_ && rr.delta_facility == facility_).ToList();
            return ldeltaRangeDto.OrderBy(ag => ag.delta_agelow).ToList();
        }

        /// <summary>
        /// With no race_, only ranges without a species are kept; with one, both ranges for that
        /// species and species-less ranges are kept. Sex and facility must match exactly in both
        /// cases.
        /// </summary>
        public static List<DeltaRangesDto> ReadDeltaRanges(int? rsid_, int age_, string sex_, int? race_, int? facility_) {
            if (!race_.HasValue) {
                var listt = DeltaRangeModel.Persistent.Where(rr => rr.delta_rsid == rsid_ && rr.delta_sex == sex_ && !rr.delta_species.HasValue && rr.delta_facility == facility_).ToList();
                return listt.OrderBy(ag => ag.delta_agelow).ToList();
            }
            List<DeltaRangesDto> ldeltaRangeDto = DeltaRangeModel.Persistent.Where(rr => rr.delta_rsid == rsid_ && rr.delta_sex == sex_ && (rr.delta_species.HasValue ? rr.delta_species == race_ : true) && rr.delta_facility == facility_).ToList();
            return ldeltaRangeDto.OrderBy(ag => ag.delta_agelow).ToList();
        }

        /// <summary>
        /// Prefers entries for the given device and falls back to device-less entries only when
        /// there are none. For device 7 with entries for devices 3 and null, the null-device
        /// entries are returned, and device 3's entries never are.
        /// </summary>
        public static List<LimitCutoffValuesDto> ReadLimitCutoff(int? rsid_, int? device_) {
            var lall = LimitsAndCutoffModel.Persistent.FindAll(l => l.Rsid == rsid_);
            if (lall.Count == 0) {
                return new List<LimitCutoffValuesDto>();
            }
            var llist = LimitsAndCutoffModel.Persistent.FindAll(l => l.Rsid == rsid_ && l.Devid == device_);
            if (llist.Count == 0) {
                var llist1 = LimitsAndCutoffModel.Persistent.FindAll(l => l.Rsid == rsid_ && l.Devid == null);
                if (llist1.Count > 0) {
                    return llist1;
                }
                return new List<LimitCutoffValuesDto>();
            }
            return llist;
        }

        /// <summary>
        /// Uses the same device-then-default fallback as the two-argument overload, but every step
        /// also requires SampleType to equal sampleType_, with null matching only null.
        /// </summary>
        public static List<LimitCutoffValuesDto> ReadLimitCutoff(int? rsid_, int? device_, int? sampleType_) {
            if (LimitsAndCutoffModel.Persistent.FindAll(l => l.Rsid == rsid_ && l.SampleType == sampleType_).Count == 0) {
                return new List<LimitCutoffValuesDto>();
            }
            var llist = LimitsAndCutoffModel.Persistent.FindAll(l => l.Rsid == rsid_ && l.Devid == device_ && l.SampleType == sampleType_);
            if (llist.Count == 0) {
                var llist1 = LimitsAndCutoffModel.Persistent.FindAll(l => l.Rsid == rsid_ && l.Devid == null && l.SampleType == sampleType_);
                if (llist1.Count > 0) {
                    return llist1;
                }
                return new List<LimitCutoffValuesDto>();
            }
            return llist;
        }

        /// <summary>
        /// Unlike ReadLimitCutoff, device-less items are added alongside device-specific ones
        /// rather than as a fallback, and only when fDefault is set. A null device_ already matches
        /// them in the first branch. Items keep their PersistentView order.
        /// </summary>
        public static List<AlphaResultView> ReadAlphaRanges(int? rsid_, int? device_, bool fDefault = false) {
            var cref = new List<AlphaResultView>();
            var lall = AlphaResultsModel.PersistentView.FindAll(v => v.ResultId == rsid_);
            if (lall.Count == 0) {
                return cref;
            }
            foreach(AlphaResultView item in lall) {
                if (item.CrossRef.x_devid == device_) {
                    cref.Add(item);
                }
                else {
                    if (item.CrossRef.x_devid == null && fDefault) {
                        cref.Add(item);
                    }
                }
            }
            return cref;
        }
        #endregion
    }
}
