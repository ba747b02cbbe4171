/*
 * Maps fax printer rows to FaxPrinterDto, finding the device in DeviceModel.Persistent by
 * fax_devid and copying its facility. The table form appends one DTO per row to the model's lDto
 * and returns the model for chaining. The row form returns a new DTO and leaves the model
 * untouched.
 */
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public static class FaxPrinterModelExtensions
    {
        public static FaxPrinterModel Init(this FaxPrinterModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                // A fax_devid with no cached device leaves device and dev_facility null instead of
                // throwing, because the facility read is null-conditional.
                model_.lDto.Add(new FaxPrinterDto()
                {
                    fax_id = dr.ToInt("fax_id"),
                    fax_devid = dr.ToInt("fax_devid"),
                    fax_auto = dr.ToBool("fax_auto"),
                    fax_flags = dr.ToInt("fax_flags"),
                    fax_port = dr.ToDbString("fax_port"),
                    fax_dt = dr.DbToDateTime("fax_dt"),
                    Status = eStatus.Existing,
                    device = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("fax_devid")),
                    dev_facility = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("fax_devid"))?.dev_facility
                });
            }
            return model_;
        }
        public static FaxPrinterDto Init(this FaxPrinterModel model_, DataRow dr)
        {
            return new FaxPrinterDto()
            {
                fax_id = dr.ToInt("fax_id"),
                fax_devid = dr.ToInt("fax_devid"),
                fax_auto = dr.ToBool("fax_auto"),
                fax_flags = dr.ToInt("fax_flags"),
                fax_port = dr.ToDbString("fax_port"),
                fax_dt = dr.DbToDateTime("fax_dt"),
                Status = eStatus.Existing,
                device = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("fax_devid")),
                dev_facility = DeviceModel.Persistent.Find(d => d.dev_id == dr.ToInt("fax_devid"))?.dev_facility
            };

        }

    }
}
