/*
 * Defines the in-memory sample and an extension that fills one from a query row. Init maps the
 * sample columns, marks the dto Existing, loads its containers through
 * SampleContainerModel.FromSid and appends it to the model's lDto, which SampleModel.Initialize
 * later returns. The dto carries the child collections that SampleModel fills and saves, such as
 * orders, results, cups, containers and output lists. Its Status tells SampleModel.InsertOrUpdate
 * whether to insert, update, delete or skip the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// a set of extensions to the sample model to allow reading a
    /// sample from a data table
    /// </summary>
    public static class SampleModelExtensions
    {
        /// <summary>
        /// Reads one sample from a data row and initializes a sample dto object
        /// Sample containers are associated with a sample here.
        /// The dto object created is added to the sample list.
        /// </summary>
        /// <param name="model_"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static SampleDto Init(this SampleModel model_, DataRow dr)
        {
            // Columns this mapping does not read, such as s_fastinghrs, s_dtbilled and
            // s_dtreviewed, keep their defaults. containerList costs a separate database lookup
            // for each sample read.
            SampleDto dto = new SampleDto
            {
                s_id = dr.ToInt("s_id"),
                s_accno = dr.ToDbString("s_accno"),
                s_dtcreate = dr.DbToDateTime("s_dtcreate"),
                s_bycreated = dr.ToInt("s_bycreated"),
                s_dtordered = dr.DbToDateTime("s_dtordered"),
                s_byordered = dr.ToInt("s_byordered"),
                s_dtcollected = dr.DbToDateTime("s_dtcollected"),
                s_bycollected = dr.ToInt("s_bycollected"),
                s_collected = dr.ToBool("s_collected"),
                s_dtreceived = dr.DbToDateTime("s_dtreceived"),
                s_byreceived = dr.ToInt("s_byreceived"),
                s_fasting = dr.ToBool("s_fasting"),
                s_orderphysician = dr.ToInt("s_orderphysician"),
                s_orderlocation = dr.ToInt("s_orderlocation"),
                s_visit = dr.ToDbString("s_visit"),
                s_vol = dr.ToDecimal("s_vol"),
                s_volunit = dr.ToDbString("s_volunit"),
                s_comments = dr.ToDbString("s_comments"),
                s_status = dr.ToDbString("s_status"),
                s_billed = dr.ToBool("s_billed"),
                s_placersample = dr.ToDbString("s_placersample"),
                s_fillersample = dr.ToDbString("s_fillersample"),                 
                s_hostid = dr.ToInt("s_hostid"),
                s_clientUid = dr.ToDbString("s_clientUid"),
                s_reviewed = dr.ToBool("s_reviewed"),  
                s_reviewedby = dr.ToInt("s_reviewedby"),
                Status = eStatus.Existing,
                containerList = SampleContainerModel.FromSid(dr.ToInt("s_id"))
            };
            // SampleModel.Initialize collects every sample it builds through this append, so
            // calling Init twice on the same row adds two dtos.
            model_.lDto.Add(dto);
            return dto;
        }
    }

    /// <summary>
    /// A data transfer object to receive sample information from the
    /// peers to the sample model
    /// </summary>
    public class SampleDto
    {
        public int? s_id { get; set; }
        public int? s_bycreated { get; set; }
        public int? s_byordered { get; set; }
        public bool s_collected { get; set; }
        public int? s_bycollected { get; set; }
        public int? s_byreceived { get; set; }
        public bool s_fasting { get; set; }
        public decimal? s_fastinghrs { get; set; }
        public int? s_orderphysician { get; set; }
        public int? s_orderlocation { get; set; }
        public decimal? s_vol { get; set; }
        public bool s_billed { get; set; }
        public int? s_hostid { get; set; }
        public bool s_reviewed { get; set; }
        public int? s_reviewedby { get; set; }
        /// <summary>
        /// Strings start empty and dates start at DateTime.MinValue, which the models treat as not
        /// set. InsertOrUpdate calls s_accno.ToUpper() and replaces '&lt;AUTO&gt;' with the next
        /// number.
        /// </summary>
        public string s_accno { get; set; } = string.Empty;
        public DateTime s_dtcreate { get; set; } = DateTime.MinValue;
        public DateTime s_dtordered { get; set; } = DateTime.MinValue;
        public DateTime s_dtcollected { get; set; } = DateTime.MinValue;
        public DateTime s_dtreceived { get; set; } = DateTime.MinValue;
        public string s_visit { get; set; } = string.Empty;
        public string s_volunit { get; set; } = string.Empty;
        public string s_comments { get; set; } = string.Empty;
        public string s_status { get; set; } = string.Empty;
        public DateTime s_dtbilled { get; set; } = DateTime.MinValue;
        public string s_placersample { get; set; } = string.Empty;
        public string s_fillersample { get; set; } = string.Empty;      
        public string s_clientUid { get; set; } = string.Empty;
        public DateTime s_dtreviewed { get; set; } = DateTime.MinValue;
        public List<OrderDto> orders = new List<OrderDto>();
        public List<SampleMedicationsDto> medications = new List<SampleMedicationsDto>();
        public List<CupDto> cuplist = new List<CupDto>();
        /// <summary>
        /// DResultsModel.InsertOrUpdate(SampleDto) saves each item here according to its Status.
        /// AddOrderToSample shares these same objects with cup results through resultdata.
        /// </summary>
        public List <DResultDto> resultList { get; set; } = new List<DResultDto>();
        public List<SamplePanelDto> panels = new List<SamplePanelDto>();
        /// <summary>
        /// Init fills this from the database. SampleModel.createNewContainer adds to it when no
        /// matching container exists or the used volume would exceed cont_vol.
        /// </summary>
        public List<SampleContainerDto> containerList = new List<SampleContainerDto>();
        public List<SoutListDto> soutList { get; set; } = new List<SoutListDto>();
        public List<PhysicianDto> copyTo { get; set; } = new List<PhysicianDto>();
        
        /// <summary>
        /// New inserts the sample and then its children, and Dirty updates it and then its
        /// children. Delete removes only the sample row, and Existing writes nothing.
        /// </summary>
        public eStatus Status { get; set; }
    }
}
