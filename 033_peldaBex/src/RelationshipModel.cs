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
		/// <summary>
		/// -1 is the New entry; -2 and -3 are Select and Default picker entries that are not stored
		/// in the table.
		/// </summary>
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
}
