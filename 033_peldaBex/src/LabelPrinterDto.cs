/*
 * Holds label printer records and the doctor and location assignments attached to them, plus Init
 * extensions that build them from joined labels rows. Device fields are filled by looking up
 * lpd_devid in DeviceModel.Persistent, so the device cache must be loaded first.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{

    public class LabelPrinterDto
    {
        #region Default Label Printer(s)
        /// <summary>
        /// Placeholder printers with eBsAdditions ids and facility -1; Select is the extra combo
        /// entry LabelPrinterModel.MakeCbOptions adds when no options are passed.
        /// </summary>
        public static LabelPrinterDto Select = new LabelPrinterDto
        {
            lpd_id = (int)xWidgets.eBsAdditions.Select,
            dev_name = "Select Label Printer",
            dev_facility = -1,
        };
        public static LabelPrinterDto New = new LabelPrinterDto
        {
            lpd_id = (int)xWidgets.eBsAdditions.New,
            dev_name = "New Label Printer",
            dev_facility = -1,
        };
        public static LabelPrinterDto Default = new LabelPrinterDto
        {
            lpd_id = (int)xWidgets.eBsAdditions.None,
            dev_name = "",
            dev_facility = -1,
        };
        public static LabelPrinterDto None = new LabelPrinterDto
        {
            lpd_id = (int)xWidgets.eBsAdditions.Default,
            dev_name = "Default Label Printer",
            dev_facility = -1,
        };
        #endregion

        #region Properties
        public int? lpd_id { get; set; }
        public int? lpd_devid { get; set; }
        public string lpd_model { get; set; } = string.Empty;
        public eStatus Status { get; set; }

        /// <summary>
        /// Shared with the device cache; LabelPrinterModel.ReadPersistent sets this device's
        /// labelPrinter back to the printer.
        /// </summary>
        public DeviceDto device { get; set; }

        public string dev_name { get; set; } = string.Empty;
        public int? dev_facility { get; set; } = null;
        #endregion

        #region Contructors
        public LabelPrinterDto()
        {
           
        }
        #endregion

        #region Public Members
        /// <summary>
        /// createXref sorts assignments into these lists by DocLocType, and InsertDocsLocs writes
        /// each list according to item Status.
        /// </summary>
        public List<lDocLocDto> docList = new List<lDocLocDto>();
        public List<lDocLocDto> loclist = new List<lDocLocDto>();
        #endregion

    }

    /// <summary>
    /// One xltodocloc row: printer id, assignment kind and the id of the doctor or location.
    /// </summary>
    public class lDocLocDto
    {
        #region Properties
        public int? xlp_lpid { get; set; }
        public DocLocType xlp_type { get; set; }
        public int? xlp_dlid { get; set; }
        public eStatus Status { get; set; }

        #endregion
    }

    public static class LabelPrinterModelExtensions
    {
        /// <summary>
        /// Appends one Existing printer per row without checking for duplicates. Each row's device
        /// is looked up three times, and dev_name and dev_facility are read straight from the found
        /// device, so every lpd_devid needs a matching cached device.
        /// </summary>
        public static void Init(this LabelPrinterModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
                model_.lDto.Add( new LabelPrinterDto
                {
                    lpd_id = dr.ToInt( "lpd_id" ),
                    lpd_devid = dr.ToInt( "lpd_devid" ),
                    lpd_model = dr.ToDbString( "lpd_model" ),
                    Status = eStatus.Existing,

                    device = DeviceModel.Persistent.Find(delegate (DeviceDto d) { return d.dev_id == dr.ToInt( "lpd_devid" ); }),
                    dev_name = DeviceModel.Persistent.Find(delegate (DeviceDto d) { return d.dev_id == dr.ToInt( "lpd_devid" ); }).dev_name,
                    dev_facility = DeviceModel.Persistent.Find(delegate (DeviceDto d) { return d.dev_id == dr.ToInt( "lpd_devid" ); }).dev_facility,

                } );

        }  

        /// <summary>
        /// Returns a new printer instead of storing it on the model; unlike the table overload, it
        /// leaves dev_name empty.
        /// </summary>
        public static LabelPrinterDto Init(this LabelPrinterModel model_, DataRow dr)
        {
            return new LabelPrinterDto
            {
                lpd_id = dr.ToInt( "lpd_id" ),
                lpd_devid = dr.ToInt( "lpd_devid" ),
                lpd_model = dr.ToDbString( "lpd_model" ),
                Status = eStatus.Existing,

                device = DeviceModel.Persistent.Find( delegate( DeviceDto d ) { return d.dev_id == dr.ToInt( "lpd_devid" ); }),
                dev_facility = DeviceModel.Persistent.Find(delegate (DeviceDto d) { return d.dev_id == dr.ToInt( "lpd_devid" ); }).dev_facility,


            };

        }

    }
}
