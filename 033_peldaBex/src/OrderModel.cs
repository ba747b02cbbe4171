using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using xEngine.Framework;
using MySqlClient;

namespace peldaBex
{
    /// <summary>
    /// One test order row, together with display-only test details and its child results, ICD codes
    /// and out-list items.
    /// </summary>
    public class OrderDto
    {
        public int? o_id { get; set; }
        public int? o_containerid { get; set; }
        public string o_status { get; set; } = string.Empty;
        public DateTime o_dtordered { get; set; } = DateTime.MinValue;
        public bool o_collected { get; set; }
        public int? o_orderedby { get; set; }
        public DateTime o_dtcollected { get; set; } = DateTime.MinValue;
        public int? o_collectedby { get; set; }
        public DateTime o_dtstarted { get; set; } = DateTime.MinValue;
        public int? o_startedby { get; set; }
        public DateTime o_dtverified { get; set; } = DateTime.MinValue;
        public int? o_verifyedby { get; set; }
        public DateTime o_dtedited { get; set; } = DateTime.MinValue;
        public int? o_editedby { get; set; }
        public int? o_sid { get; set; }
        public int? o_testid { get; set; }
        public string o_vid { get; set; } = string.Empty;
        public bool o_billed { get; set; }
        public DateTime o_dtbilled { get; set; } = DateTime.MinValue;
        public bool o_reviewed { get; set; }
        public DateTime o_dtreviewed { get; set; } = DateTime.MinValue;
        public int? o_reviewedby { get; set; }
        /// <summary>
        /// Status drives InsertOrUpdate: New inserts, Dirty updates, Delete removes, Existing only
        /// saves the ICD list.
        /// </summary>
        public eStatus Status { get; set; }

        //These fields are visible but read only in a  LabTrax window, 
        //they are calculatd froma report so they are not stored in the
        //database but are read in as results is collated.. This defeats
        //the model entirely but is a really convenint place to store the info
        public int? Porder { get; set; }
        public string TestName { get; set; }
        public string TestCode { get; set; }
        public int? TestId { get; set; }
        public int? SampleTypeId { get; set; }

        //They are a list of results that belong to the test
        public List<DResultDto> Results = new List<DResultDto>();

        //the list of ICD codes that are assoctaed with the test. 
        public List<OrderIcdDto> ICDlist = new List<OrderIcdDto>();

        //the list of stuff we need or biling for this order 
        public List<OOutListDto> OutList = new List<OOutListDto>();
        /// <summary>
        /// Ties a New order to its sample container before the container id is known;
        /// InsertOrUpdateAll looks it up in the sample's containerList.
        /// </summary>
        public string containerGUID;
    }

    public static class OrderModelExtensions
    {
        public static void Init(this OrderModel model_, DataTable dt_)
        {

        }
    }
    public class OrderModel
    {
        public static DataBaseStatus Status = new DataBaseStatus();
        /// <summary>
        /// A single static list shared by every caller; Initialize clears it, so lists returned
        /// earlier change with each call.
        /// </summary>
        private static List<OrderDto> orders = new List<OrderDto>();
        /// <summary>
        /// Read once when the type is first used, so a later change to the default print order
        /// needs a restart to take effect.
        /// </summary>
        private static int? m_po = SysParamsModel.GetParam(SysParamsModel.SYSDefaultPO).sys_int;
        public OrderDto Dto { get; set; }
        public List<OrderDto> lDto { get; set; } = new List<OrderDto>();

        #region Factory

        /// <summary>
        /// Builds the DTO from a joined row and looks up the test and its primary container to fill
        /// the display fields.
        /// </summary>
        private static OrderDto create(DataRow dr)
        {
            TestsDto tsdto = TestModel.FromTid(dr.ToInt("o_testid", true), false);

            OrderDto q = new OrderDto()
            {
                o_id = xEngine.Framework.DataRowExtensions.ToInt(dr, "o_id", true),
                o_containerid = xEngine.Framework.DataRowExtensions.ToInt(dr, "o_containerid", true),
                o_status = dr.ToDbString("o_status"),
                o_dtordered = dr.DbToDateTime("o_dtordered"),
                o_collected = xEngine.Framework.DataRowExtensions.ToBool(dr, "o_collected"),
                o_orderedby = xEngine.Framework.DataRowExtensions.ToInt(dr, "o_orderedby", true),
                o_dtcollected = dr.DbToDateTime("o_dtcollected"),
                o_collectedby = xEngine.Framework.DataRowExtensions.ToInt(dr, "o_collectedby", true),
                o_dtstarted = dr.DbToDateTime("o_dtstarted"),
                o_startedby = xEngine.Framework.DataRowExtensions.ToInt(dr, "o_startedby", true),
                o_dtverified = dr.DbToDateTime("o_dtverified"),
                o_verifyedby = xEngine.Framework.DataRowExtensions.ToInt(dr, "o_verifiedby", true),
                o_dtedited = dr.DbToDateTime("o_dtedited"),
                o_editedby = xEngine.Framework.DataRowExtensions.ToInt(dr, "o_editby", true),
                o_sid = xEngine.Framework.DataRowExtensions.ToInt(dr, "o_sid", true),
                o_testid = xEngine.Framework.DataRowExtensions.ToInt(dr, "o_testid", true),
                o_vid = dr.ToDbString("o_vid"),
                o_billed = dr.ToBool("o_billed"),
                o_dtbilled = dr.DbToDateTime("o_dtbilled"),
                o_reviewed = dr.ToBool("o_reviewed"),
                o_dtreviewed = dr.DbToDateTime("o_dtreviewed"),
                o_reviewedby = dr.ToInt("o_reviewedby", true),
                Status = eStatus.Existing,
                Porder = PrintOrderModel.TestOrder(m_po, dr.ToInt("o_testid", true)),
                TestName = tsdto.ts_name,
                TestCode = tsdto.ts_code,
                TestId = tsdto.ts_id,
                SampleTypeId = ContainerModel.FromId(tsdto.ts_primarycontainer).SampleTypeId
            };
            return q;
        }
        

        #endregion
        #region Initialization

        /// <summary>
        /// Rebuilds the static order list from a joined table with one row per order, result and
        /// out-list item. Only orders that have at least one result row are kept.
        /// </summary>
        public static List<OrderDto> Initialize(DataTable dtOrders, eModelFlags flags)
        {

        
            orders.Clear();
            /* this should never match more than one order since it is built on an order id, but
             * we wwork with snycronous datagrids were each grid represents what we are doing at the moment
             * that might not be what is in our dto.. so just double check it
             */
            List<DataRow> dubOrders = dtOrders.AsEnumerable().Distinct(new DataRowComparer("o_id")).ToList();
            // An empty table returns the cleared shared list.
            if (dubOrders.Count == 0)
                return orders;

            foreach (DataRow dr in dubOrders)//there is no reason for this to ever have more than one row
            {
                DataTable dtOrd = dtOrders.AsEnumerable().Distinct(new DataRowComparer("o_id")).CopyToDataTable();

                //encase there are no masters: an order is kept when any of its rows has a result
                if (dtOrders.AsEnumerable().Any(o => o.Field<int?>("r_id") != null && o.Field<int?>("o_id") == dr.ToInt("o_id", true)))
                {
                    //at this point, even if we are running eModelFlags.Master
                    //there are no results, the order row is empty 
                    DataTable dtR = dtOrders.AsEnumerable().Where(
                        o => o.Field<int?>("r_id") != null &&
                    o.Field<int?>("o_id") == dr.ToInt("o_id", true)).Distinct(new DataRowComparer("r_id")).CopyToDataTable();

                    OrderDto dto = create(dr);

                    //masters could have one or more orois.. 
                    List<System.Data.DataRow> orois = dtOrders.AsEnumerable().Where(
                        o => o.Field<int?>("oo_idx") != null &&
                     o.Field<int?>("o_id") == dr.ToInt("o_id", true)).Distinct(new DataRowComparer("oo_idx")).ToList();
                    // CopyToDataTable throws on an empty sequence, so the out-list table is built
                    // only after this check finds rows.
                    if (orois.Count > 0)
                    {
                        DataTable dtO = dtOrders.AsEnumerable().Where(
                            o => o.Field<int?>("oo_idx") != null &&
                         o.Field<int?>("o_id") == dr.ToInt("o_id", true)).Distinct(new DataRowComparer("oo_idx")).CopyToDataTable();
                        dto.OutList.AddRange(OOutListModel.Initialize(dtO));

                    }

                    if (flags.HasFlag(eModelFlags.Icd))
                        dto.ICDlist.AddRange(OrderIcdModel.FromOrder(dto));

                    if (flags.HasFlag(eModelFlags.Results))
                        dto.Results.AddRange(DResultsModel.Initialize(dtR));

                    orders.Add(dto);
                }
            }

            // Orders whose test has no print order (null Porder) sort first.
            orders.Sort((x, y) => Nullable.Compare(x.Porder, y.Porder));
            return orders;

        }

        #endregion

        #region InsertOrUpdate

        /// <summary>
        /// Saves every order of a sample by its Status on one connection with no transaction. On
        /// failure it logs and sets Status to Error, and orders already saved stay saved.
        /// </summary>
        public static void InsertOrUpdateAll(SampleDto sampledto)
        {
            try
            {
                // Status is reset first, so after the call it reports only this save.
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    foreach (OrderDto itm in sampledto.orders)
                    {
                        dbSQL.ClearParameters();
                        switch (itm.Status)
                        {
                            case eStatus.New:
                                // New orders take the sample id and visit here, so the sample must
                                // already be saved and have its s_id.
                                itm.o_sid = sampledto.s_id;
                                itm.o_vid = sampledto.s_visit;
                                SampleContainerDto contdto = sampledto.containerList.Find(c => c.guid == itm.containerGUID);

                                if (contdto != null)
                                   itm.o_containerid = contdto.cont_idx;

                                itm.o_id = dbSQL.Insert(SetQuery(itm, dbSQL, "Insert Into orders ", true));

                                // ICD links and out-list items are written only after the order
                                // has a positive id to reference.
                                if (itm.o_id > 0)//could be -1 if nothing inserted 
                                {
                                    itm.Status = eStatus.Existing;

                                    //they need to have a refrence to the master while being submitted
                                    foreach (OrderIcdDto oidto in itm.ICDlist)
                                        oidto.x_oid = itm.o_id;

                                    OrderIcdModel.InsertOrUpdate(itm.ICDlist);
                                    UpdateOutRequirements(itm, dbSQL);

                                }
                                break;

                            case eStatus.Dirty:
                                if (dbSQL.Update(SetQuery(itm, dbSQL, "Update orders ", false)))
                                {
                                    itm.Status = eStatus.Existing;
                                    OrderIcdModel.InsertOrUpdate(itm.ICDlist);
                                    UpdateOutRequirements(itm, dbSQL);
                                }
                                break;

                            case eStatus.Delete://this can happen when the order is edited
                                //if no new reuslts were added to result its deleted from the master:
                                if (dbSQL.Delete(string.Format("Delete From orders Where o_id={0}", itm.o_id)))
                                {
                                    //only matters if the master was inserted
                                    // if the master was inserted and this was deleted we need to remove the references in diag codes
                                    // or we will need rolbacks all over the place for 
                                    if (itm.o_id != -1)
                                        dbSQL.Delete(string.Format("Delete From ooutlist Where oo_oid = {0}", itm.o_id));
                                }
                                // ICD rows are marked for deletion even when the order delete
                                // fails.
                                foreach (OrderIcdDto oidto in itm.ICDlist)
                                    oidto.Status = eStatus.Delete;

                                OrderIcdModel.InsertOrUpdate(itm.ICDlist);

                                break;

                            case eStatus.Existing:
                                //this is the main order but we are flipping the records to existing results are readded
                                OrderIcdModel.InsertOrUpdate(itm.ICDlist);
                                break;
                        }
                    }

                }
            }
            catch (Exception Ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OrderModel-InsertOrUpdateAll", Ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OrderModel-InsertOrUpdateAll, " + Ex.Message;
            }
        }

        /// <summary>
        /// Same state handling as InsertOrUpdateAll for a single order, except a New order is not
        /// linked to a sample or container here.
        /// </summary>
        public static void InsertOrUpdate(OrderDto dto_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            dto_.o_id = dbSQL.Insert(SetQuery(dto_, dbSQL, "Insert Into orders", true));

                            if (dto_.o_id > 0)//could be -1 if nothing inserted 
                            {
                                dto_.Status = eStatus.Existing;
                                foreach (OrderIcdDto oidto in dto_.ICDlist)
                                    oidto.x_oid = dto_.o_id;
                                OrderIcdModel.InsertOrUpdate(dto_.ICDlist);
                                UpdateOutRequirements(dto_, dbSQL);

                            }
                            break;

                        case eStatus.Dirty:
                            if (dbSQL.Update(SetQuery(dto_, dbSQL, "Update orders ", false)))
                            {
                                dto_.Status = eStatus.Existing;
                                OrderIcdModel.InsertOrUpdate(dto_.ICDlist);
                                UpdateOutRequirements(dto_, dbSQL);
                            }
                            break;

                        case eStatus.Delete://this can happen when the order is edited
                                            //if no new reuslts were added to result its deleted from the master:
                            if (dbSQL.Delete(string.Format("Delete From orders Where o_id={0}", dto_.o_id)))
                            {
                                //only matters if the master was inserted
                                // if the master was inserted and this was deleted we need to remove the references in diag codes
                                // or we will need rolbacks all over the place for 
                                if (dto_.o_id != -1)
                                    dbSQL.Delete(string.Format("Delete From ooutlist Where oo_oid = {0}", dto_.o_id));
                            }
                            foreach (OrderIcdDto oidto in dto_.ICDlist)
                                oidto.Status = eStatus.Delete;

                            OrderIcdModel.InsertOrUpdate(dto_.ICDlist);

                            break;

                        case eStatus.Existing:
                            //this is the main order but we are flipping the records to existing results are readded
                            OrderIcdModel.InsertOrUpdate(dto_.ICDlist);
                            break;
                    }

                }
            }
            catch (Exception Ex)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OrderModel-InsertOrUpdate", Ex.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OrderModel-InsertOrUpdate, " + Ex.Message;
            }
        }

        /// <summary>
        /// Requires dto_.o_id to be set; every out-list item is stamped with it before saving. The
        /// dbSQL argument is not used.
        /// </summary>
        static void UpdateOutRequirements(OrderDto dto_, MySqlClientProxy dbSQL)//generally both bill and supply
        {

            //the order must have an id before this is called
            foreach (OOutListDto itm in dto_.OutList)
                itm.oo_oid = dto_.o_id;

            OOutListModel.InserOrUpdateAll(dto_.OutList);

        }

        static void AddDeviceIfNotThere(int? devid, OrderDto dto_)
        {
        }

        #endregion
        /// <summary>
        /// Builds the shared SET clause. The WHERE on o_id is added only for updates, and o_id
        /// itself is never written.
        /// </summary>
        static private String SetQuery(OrderDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set o_containerid = " + dbSQL.SetAndAdd("@Containerid", Dto.o_containerid, dbSQL);
            sQuery += " ,o_status = " + dbSQL.SetAndAdd("@Status", Dto.o_status, dbSQL);
            sQuery += " ,o_dtordered = " + dbSQL.SetAndAdd("@DtOrdered", Dto.o_dtordered, dbSQL);
            sQuery += " ,o_orderedby = " + dbSQL.SetAndAdd("@Orderedby", Dto.o_orderedby, dbSQL);
            sQuery += " ,o_dtcollected = " + dbSQL.SetAndAdd("@DtCollected", Dto.o_dtcollected, dbSQL);
            sQuery += " ,o_collected = " + dbSQL.SetAndAdd("@Collected", Dto.o_collected, dbSQL);
            sQuery += " ,o_collectedby = " + dbSQL.SetAndAdd("@Collectedby", Dto.o_collectedby, dbSQL);
            sQuery += " ,o_dtstarted = " + dbSQL.SetAndAdd("@DTstarted", Dto.o_dtstarted, dbSQL);
            sQuery += " ,o_startedby = " + dbSQL.SetAndAdd("@Startedby", Dto.o_startedby, dbSQL);
            sQuery += " ,o_dtverified = " + dbSQL.SetAndAdd("@DTverified", Dto.o_dtverified, dbSQL);
            sQuery += " ,o_verifiedby = " + dbSQL.SetAndAdd("@Verifiedby", Dto.o_verifyedby, dbSQL);
            sQuery += " ,o_dtedited = " + dbSQL.SetAndAdd("@DTedited", Dto.o_dtedited, dbSQL);
            sQuery += " ,o_editby = " + dbSQL.SetAndAdd("@Editby", Dto.o_editedby, dbSQL);
            sQuery += " ,o_sid = " + dbSQL.SetAndAdd("@Sid", Dto.o_sid, dbSQL);
            sQuery += " ,o_testid = " + dbSQL.SetAndAdd("@Testid", Dto.o_testid, dbSQL);
            sQuery += " ,o_billed = " + dbSQL.SetAndAdd("@Billed", Dto.o_billed, dbSQL);
            sQuery += " ,o_dtbilled = " + dbSQL.SetAndAdd("@DTbilled", Dto.o_dtbilled, dbSQL);
            sQuery += " ,o_vid = " + dbSQL.SetAndAdd("@Vid", Dto.o_vid, dbSQL);
            sQuery += " ,o_reviewed = " + dbSQL.SetAndAdd("@Reviewed", Dto.o_reviewed, dbSQL);
            sQuery += " ,o_dtreviewed = " + dbSQL.SetAndAdd("@DTReviewed", Dto.o_dtreviewed, dbSQL);
            sQuery += " ,o_reviewedby = " + dbSQL.SetAndAdd("@ReviededBy", Dto.o_reviewedby, dbSQL);
            if (!fNew)
                sQuery += " WHERE o_id = " + dbSQL.SetAndAdd("@IDX", Dto.o_id, dbSQL);

            return sQuery;
        }
        /// <summary>
        /// Returns the shared static list rather than a copy, so the next Initialize changes its
        /// contents.
        /// </summary>
        public List<OrderDto> GetOrders()
        {
            return orders;
        }
    }
}
