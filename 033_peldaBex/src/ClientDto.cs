/*
 * Carries one row of the xclient table as a ClientDto, with a Status that tells
 * ClientModel.InsertOrUpdate whether to insert, update or delete it. Four shared sentinel
 * instances supply the Select, New, Default and None entries for pick lists. The Init extension
 * turns each row of a query result into a ClientDto and appends it to a ClientModel's working
 * list.
 */
using System;
using System.Data;
using System.Linq;

using xWidgets;
using xEngine.Framework;

namespace peldaBex
{
    ///////////////////////////////////////////////////////////////////////////////////
    // Client Dto
    ///////////////////////////////////////////////////////////////////////////////////
    public class ClientDto
    {
        /// <summary>
        /// Set by Init from the row, and for a New record by InsertOrUpdate from the id the insert
        /// returns. It is the key ReadPersistent uses to replace changed rows in the cache.
        /// </summary>
        public int? xclient_id { get; set; }    
        public string xclient_guid { get; set; } = string.Empty; //  [xclient_guid] [varchar](36) NOT NULL,
        public string xclient_name { get; set; } = string.Empty; //  [xclient_name] [varchar](255) NOT NULL,
        public string xclient_code { get; set; } = string.Empty; //  [xclient_code] [varchar](20) NOT NULL,
        public int? xclient_facility { get; set; } //  [xclient_facility] [int] NULL,
        public DateTime xclient_dtcreated { get; set; } = DateTime.MinValue; // [xclient_dtcreated] [datetime] NULL, 
        public string xclient_labelprinter { get; set; } = string.Empty; //  [xclient_labelprinter] [varchar](50) NULL,
        public int? xclient_flags { get; set; } //  [xclient_flags] [int] NULL,
        public string xclient_printer { get; set; } // default print for reports for client
        /// <summary>
        /// Defaults to MaxValue until Init fills it from the row. ClientModel.SetQuery writes the
        /// current time to this column instead of this value, so after an insert or update the
        /// cached object keeps its older value.
        /// </summary>
        public DateTime lastmodified { get ; set; } = DateTime.MaxValue;    // [lastmodified] [timestamp] NOT NULL,
        
        // Stuff needed to process
        public eStatus Status { get; set; }
        // construct

        public ClientDto()
        {
        }

        /// <summary>
        /// Each sentinel is one shared static instance, so a change made to it through any list is
        /// seen everywhere. The id comes from the eBsAdditions value, and the code from
        /// ModelBs.FromType of the same value.
        /// </summary>
        public static ClientDto Select = new ClientDto { xclient_id = (int)eBsAdditions.Select, xclient_code = ModelBs.FromType( eBsAdditions.Select ), xclient_name = "Select Client" };
        public static ClientDto New = new ClientDto { xclient_id = (int)eBsAdditions.New, xclient_code = ModelBs.FromType(eBsAdditions.New), xclient_name = "New Client" };
        public static ClientDto Default = new ClientDto { xclient_id = (int)eBsAdditions.Default, xclient_code = ModelBs.FromType(eBsAdditions.Default), xclient_name = "Default Client" };
        public static ClientDto None = new ClientDto { xclient_id = (int)eBsAdditions.None, xclient_code = ModelBs.FromType(eBsAdditions.None), xclient_name = "" };
	}

    ///////////////////////////////////////////////////////////////////////////////////
    //
    // Extensions 
    //
    ///////////////////////////////////////////////////////////////////////////////////
    public static class ClientModelExtensions
    {
        
        /// <summary>
        /// Appends without clearing lDto, so rows already there with the same ids must be removed
        /// first, as ClientModel.ReadPersistent does. Each new object is marked Existing, and
        /// InsertOrUpdate's switch has no case for that, so nothing is written until Status
        /// changes.
        /// </summary>
        public static void Init( this ClientModel model_, DataTable dt_ )
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add( new ClientDto
                {
                    xclient_id          = dr.ToInt("xclient_id", true),
                    xclient_guid        = dr.ToDbString("xclient_guid"),
                    xclient_name        = dr.ToDbString("xclient_name"),
                    xclient_code        = dr.ToDbString("xclient_code"),
                    xclient_facility    = dr.ToInt("xclient_facility", true),
                    xclient_dtcreated   = dr.ToDbDateTime("xclient_dtcreated"),
                    xclient_labelprinter= dr.ToDbString("xclient_labelprinter"),
                    xclient_printer     = dr.ToDbString("xclient_printer"),
                    xclient_flags       = dr.ToInt("xclient_flags", true),
                    lastmodified        = dr.ToDbDateTime("lastmodified"),
                    Status              = eStatus.Existing
                }); ;
            }
        }
    }
}
