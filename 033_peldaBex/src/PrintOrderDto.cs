/*
 * Defines the print-order data held in memory: an order carries a list of tests, and each test
 * carries a list of results. It also provides extension methods that fill a PrintOrderModel from
 * database rows. Init builds orders, fills facility name, city and state from FacilityModel when
 * the facility is known, and appends each order to the model's list. InitTest attaches tests to
 * the current order, while InitResult only returns results for the caller to attach. Four static
 * instances with negative ids serve as placeholder entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public class PrintOrderDto
    {
        public int? po_id { get; set; }
        public string po_name { get; set; } = string.Empty;
        /// <summary>
        /// MaxValue marks an order that was never read from the database; Init overwrites it with
        /// the stored value.
        /// </summary>
        public DateTime lastmodified { get; set; } = DateTime.MaxValue;
        public int? facility { get; set; }
        public eStatus Status { get; set; }
        public List<TestPoDto> testlist { get; set; } = new List<TestPoDto>();

        public string pofname { get; set; } = string.Empty;
        public string pofcity { get; set; } = string.Empty;
        public string pofstate { get; set; } = string.Empty;

        /// <summary>
        /// Builds its copy from other_ and does not read this instance. Tests and results are
        /// copied as new objects, so edits to the copy do not reach the source. Status and the pof
        /// facility fields are not copied, and the copied tests and results keep their default
        /// Status.
        /// </summary>
        public PrintOrderDto Clone(PrintOrderDto other_)
        {
            PrintOrderDto o = new PrintOrderDto
            {
                po_id = other_.po_id,
                po_name = other_.po_name,
                lastmodified = other_.lastmodified,
                facility = other_.facility
            };
            foreach (TestPoDto t in other_.testlist)
            {
                TestPoDto tx = new TestPoDto
                {
                    x_idx = t.x_idx,
                    x_pid = t.x_pid,
                    x_pts = t.x_pts,
                    x_ptsorder = t.x_ptsorder,
                    ts_code = t.ts_code,
                    ts_name = t.ts_name
                };
                foreach (ResultPoDto r in t.resultlist)
                {
                    ResultPoDto rx = new ResultPoDto
                    {
                        x_idx = r.x_idx, x_poid = r.x_poid, x_rs = r.x_rs, x_rsord = r.x_rsord, x_tspid = r.x_tspid,
                        rs_code = r.rs_code, rs_name = r.rs_name
                    };
                    tx.resultlist.Add(rx);
                }

                o.testlist.Add(tx);
            }

            return o;
        }

        /// <summary>
        /// Placeholder entries use negative ids (-2, -1, -3, -4), which do not collide with
        /// positive database ids.
        /// </summary>
        public static PrintOrderDto Select = new PrintOrderDto
        {
            po_id = -2, po_name = "Select Location", facility = -1
        };

        public static PrintOrderDto New = new PrintOrderDto
        {
            po_id = -1, po_name = "New Location",
            facility = -1
        };

        public static PrintOrderDto Default = new PrintOrderDto
        {
            po_id = -3, po_name = "Default Location",
            facility = -3
        };
        public static PrintOrderDto None = new PrintOrderDto
        {
            po_id = -4, po_name = "",
            facility = -1
        };
    }

    public class TestPoDto
    {
        public int? x_idx { get; set; }
        public int? x_pid { get; set; }
        public int? x_pts { get; set; }
        public int? x_ptsorder { get; set; }
        public eStatus Status { get; set; }

        public List<ResultPoDto> resultlist { get; set; } = new List<ResultPoDto>();
        public string ts_code { get; set; } = string.Empty;
        public string ts_name { get; set; } = string.Empty;
    }

    public class ResultPoDto
    {
        public int? x_idx { get; set; }
        public int? x_poid { get; set; }
        public int? x_tspid { get; set; }
        public int? x_rs { get; set; }
        public int? x_rsord { get; set; }
        public eStatus Status { get; set; }

        public string rs_code { get; set; } = string.Empty;
        public string rs_name { get; set; } = string.Empty;
    }
    public static class PrintOrderModelExtensions
    {

        /// <summary>
        /// One new order is made per row, and each one is appended to lDto. Dto ends as the last
        /// row's order, and on an empty table neither Dto nor lDto changes.
        /// </summary>
        public static void Init(this PrintOrderModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                // The facility is looked up before the DTO is built; when FacilityModel knows no
                // such id, the pof fields stay as empty strings.
                FacilityDto f = FacilityModel.FromId(dr.ToInt("facility"));
                model_.Dto = new PrintOrderDto
                {
                    po_id = dr.ToInt("po_id"),
                    po_name = dr.ToDbString("po_name"),
                    lastmodified = dr.ToDbDateTime("lastmodified"),
                    facility = dr.ToInt("facility"),
                    Status = eStatus.Existing
                };
                if (f != null)
                {
                    model_.Dto.pofname = f.fname;
                    model_.Dto.pofcity = f.fcity;
                    model_.Dto.pofstate = f.fstate;
                }
                model_.lDto.Add(model_.Dto);
            }
        }

        /// <summary>
        /// Single-row form of the table overload: it sets Dto, appends it to lDto and returns it.
        /// </summary>
        public static PrintOrderDto Init(this PrintOrderModel model_, DataRow dr_)
        {
            FacilityDto f = FacilityModel.FromId(dr_.ToInt("facility"));
            model_.Dto = new PrintOrderDto
            {
                po_id = dr_.ToInt("po_id"),
                po_name = dr_.ToDbString("po_name"),
                lastmodified = dr_.ToDbDateTime("lastmodified"),
                facility = dr_.ToInt("facility"),
                Status = eStatus.Existing
            };
            if (f != null)
            {
                model_.Dto.pofname = f.fname;
                model_.Dto.pofcity = f.fcity;
                model_.Dto.pofstate = f.fstate;
            }
            model_.lDto.Add(model_.Dto);
            return model_.Dto;
        }

        /// <summary>
        /// Adds the test to model_.Dto, so the order it belongs to must already be in Dto, for
        /// example from Init.
        /// </summary>
        public static TestPoDto InitTest(this PrintOrderModel model_, DataRow dr)
        {
            TestPoDto test = new TestPoDto
            {
                x_idx = dr.ToInt("x_idx"),
                x_pid = dr.ToInt("x_pid"),
                x_pts = dr.ToInt("x_pts"),
                x_ptsorder = dr.ToInt("x_ptsorder"),
                ts_code = dr.ToDbString("ts_code"),
                ts_name = dr.ToDbString("ts_name"),
                Status = eStatus.Existing
            };
            model_.Dto.testlist.Add(test);
            return test;
        }

        /// <summary>
        /// Does not use model_ and attaches nothing: the results are returned so the caller can add
        /// them to the right test's resultlist. An empty table gives an empty list.
        /// </summary>
        public static List<ResultPoDto> InitResult(this PrintOrderModel model_, DataTable dt_)
        {
            List<ResultPoDto> L = new List<ResultPoDto>();
            foreach (DataRow rx in dt_.Rows)
            {
                L.Add(new ResultPoDto
                {
                    x_idx = rx.ToInt("x_idx"),
                    x_poid = rx.ToInt("x_poid"),
                    x_tspid = rx.ToInt("x_tspid"),
                    x_rs = rx.ToInt("x_rs"),
                    x_rsord = rx.ToInt("x_rsord"),
                    rs_code = rx.ToDbString("rs_code"),
                    rs_name = rx.ToDbString("rs_name"),
                    Status = eStatus.Existing
                });
            }
            return L;
        }
    }
}
