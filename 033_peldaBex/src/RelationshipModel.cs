/*
 * Loads the whole relationships table into a static list on each ReadPersistent call, ordered by
 * rel_code, with no timestamp watermark and no write methods. The Init extension turns each row
 * into an Existing RelationshipDto. The dto type carries Select, New and Default entries with
 * negative ids for use alongside real rows.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Data;
using static QSEnv;
using MySqlClient;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class RelationshipDto
    {
		public int rel_id { get; set; } = -1;
		public string rel_code { get; set; } = string.Empty;
		public string rel_codecode { get; set; } = string.Empty;
		public DateTime lastmodified { get; set; } = DateTime.Now;
		
		public eStatus Status { get; set; }
		
		public static RelationshipDto Select = new RelationshipDto() { rel_id = -2, rel_code = ModelBs.FromType(eBsAdditions.Select), rel_codecode = "Select Relationship" };
		public static RelationshipDto New = new RelationshipDto() { rel_id = -1, rel_code = ModelBs.FromType(eBsAdditions.New), rel_codecode = "New Relationship" };
		public static RelationshipDto Default = new RelationshipDto() { rel_id = -3, rel_code = ModelBs.FromType(eBsAdditions.Default), rel_codecode = "Default Relationship" };
    }

    public static class RelationhsipModelExtensions
    {
        public static void Init(this RelationshipModel model_, DataTable dt_)
        {
            foreach (DataRow dr_ in dt_.Rows)
            {
                model_.lDto.Add(new RelationshipDto()
                {
                    rel_id = dr_.ToInt("rel_id", false).Value,
                    rel_code = dr_.ToDbString("rel_code"),
                    rel_codecode = dr_.ToDbString("rel_codecode"),
					lastmodified = dr_.DbToDateTime("lastmodified"),
					Status = eStatus.Existing
                });
            }
        }
    }

    /// <summary>
    /// Cache of the relationships table.
    /// </summary>
    public class RelationshipModel
    {
        public static List<RelationshipDto> Persistent = new List<RelationshipDto>();
        public static DataBaseStatus Status = new DataBaseStatus();

        public List<RelationshipDto> lDto { get; set; } = new List<RelationshipDto>();

        public static List<RelationshipDto> ReadPersistent()
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    RelationshipModel model = new RelationshipModel();
                    model.Init(dbSQL.DtQuery("Select * From relationships Order By rel_code"));
                    // The list is rebuilt from scratch on each call, so rows deleted in the
                    // database also disappear from the cache here.
                    Persistent = model.lDto.ToList();
                    return Persistent;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "RelationshipModel-Persistent", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "RelationshipModel-Persistent, " + e.Message;
                // On failure, Persistent keeps its previous contents, Status records the error
                // text, and the caller gets an empty list.
                return new List<RelationshipDto>();
            }
        }
    }
}
