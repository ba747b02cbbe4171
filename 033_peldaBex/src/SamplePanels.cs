/*
 * Loads the panels attached to a sample from the xpantosid table. FromSample queries the rows for
 * the sample's s_id, and the Init extension turns each row into a SamplePanelDto. The panel
 * details come from PanelModel's cache rather than from the database, so that cache must be loaded
 * first. On error, FromSample logs the exception, keeps it in the static Status and returns an
 * empty list.
 */
using MySqlClient;
using static QSEnv;
using System;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public static class SamplePanelsModelExtensions
    {
        public static void Init(this SamplePanelsModel model_, DataTable dt_)
        {
            // Each row becomes an Existing dto. Its panel is the PanelModel cache entry whose
            // pan_id equals the row's xpan_id, or null when the cache holds no such entry.
            foreach (DataRow dr in dt_.Rows)
            {
                // List
                model_.lDto.Add(new SamplePanelDto
                {
                    xpan_id = dr.ToInt("xpan_id"),
                    xpan_sid = dr.ToInt("xpan_sid"),
                    panel = PanelModel.Persistent.Find(p => p.pan_id == dr.ToInt("xpan_id")),
                    Status = eStatus.Existing
                });
            }
        }
    }
    public class SamplePanelsModel
    {
        public SamplePanelDto Dto { get; set; }
        public static DataBaseStatus Status = new DataBaseStatus();
        public static List<SamplePanelDto> Panels = new List<SamplePanelDto>();
        public List<SamplePanelDto> lDto = new List<SamplePanelDto>();
        public SamplePanelsModel() { }
        public static SamplePanelsModel Create() { return new SamplePanelsModel(); }
        /// <summary>
        /// Returns a new list on every call; the static Panels list is not filled here.
        /// </summary>
        public static List<SamplePanelDto> FromSample(SampleDto dtoSample_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    var dt = dbSQL.DtQuery(string.Format(
                    @"Select *
                    From xpantosid Where xPan_sid = {0}", dtoSample_.s_id));
                    var model = new SamplePanelsModel();
                    model.Init(dt);
                    return model.lDto;
                }
            }
            catch (Exception ex)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "SamplePanelsModel-FromSample", ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SamplePanelsModel-FromSample, " + ex.Message;
                return new List<SamplePanelDto>();
            }
        }
    }
}
