/*
 * Loads and saves the links between an order and its ICD codes in the xordtoicd table. FromOrder
 * runs one query that left-joins the icd table, and the Init extension turns each row into an
 * OrderIcdDto marked Existing, with a nested IcdDto holding the code and description.
 * InsertOrUpdate walks a caller's list and acts on each item's Status: New items are inserted and
 * take the returned key, Dirty items are updated and Delete items are removed. Both static methods
 * start by replacing the shared static Status, and they log and record any exception there instead
 * of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlClient;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
    public class OrderIcdDto
    {
        public int? x_idx { get; set; }
        public int? x_oid { get; set; }
        public string x_icd { get; set; }
        /// <summary>
        /// Filled from the joined icd columns, so every loaded link gets an IcdDto object, even
        /// when the left join finds no icd row.
        /// </summary>
        public IcdDto icd { get; set; }
        /// <summary>
        /// Decides what InsertOrUpdate does with the item. Rows read by Init start as Existing.
        /// </summary>
        public eStatus Status { get; set; }
    }

    public static class OrderIcdModelExtensions
    {
        /// <summary>
        /// Appends to whatever lDto already holds rather than replacing it, and returns the same
        /// model so the call can be chained.
        /// </summary>
        public static OrderIcdModel Init(this OrderIcdModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                model_.lDto.Add(new OrderIcdDto
                {
                    x_idx = dr.ToInt("x_idx", true),
                    x_oid = dr.ToInt("x_oid", true),
                    x_icd = dr.ToDbString("x_icd"),
                    icd = new IcdDto
                    {
                        icd_code = dr.ToDbString("icd_code"),
                        icd_desc = dr.ToDbString("icd_desc")
                    },
                    Status = eStatus.Existing
                });
            }
            return model_;
        }
    }

    public class OrderIcdModel
    {
        public static List<OrderIcdDto> FromOrder(OrderDto dtoOrder)
        {
            try
            {
                // A fresh Status per call means an error from an earlier call doesn't carry over
                // into this one.
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    var model = new OrderIcdModel();
                    var dt = dbSQL.DtQuery($@"SELECT * 
                    FROM xordtoicd
                    LEFT JOIN icd ON icd_code = x_icd
                    WHERE x_oid = {dtoOrder.o_id}");
                    model.Init(dt);
                    return model.lDto;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OrderIcdModel-FromOrder", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OrderIcdModel-FromOrder, " + e.Message;
                // On failure the caller gets an empty list, not null, so Status is what tells a
                // failed read apart from an order with no codes.
                return new List<OrderIcdDto>();
            }
        }

        public static void InsertOrUpdate(List<OrderIcdDto> dtoList)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    foreach (var Dvo in dtoList)
                    {
                        // The previous item's parameters are cleared so SetQuery can add @Oid,
                        // @Icd and @IDX again on the same connection.
                        dbSQL.ClearParameters();
                        switch (Dvo.Status)
                        {
                            case eStatus.New:
                                var newId = dbSQL.Insert(SetQuery(Dvo, dbSQL, "Insert Into xordtoicd ", true));
                                // Only a positive key counts as success. Otherwise the item keeps
                                // New status and is inserted again on the next call.
                                if (newId > 0)
                                {
                                    Dvo.x_idx = newId;
                                    Dvo.Status = eStatus.Existing;
                                }
                                break;
                            case eStatus.Dirty:
                                if (dbSQL.Update(SetQuery(Dvo, dbSQL, "Update xordtoicd ", false)))
                                    Dvo.Status = eStatus.Existing;
                                break;
                            case eStatus.Delete:
                                // After the row is removed, the item keeps its Delete status.
                                dbSQL.Delete($"Delete From xordtoicd Where x_idx={Dvo.x_idx}");
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "OrderIcdModel-InsertOrUpdate", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "OrderIcdModel-InsertOrUpdate, " + e.Message;
            }
        }

        public OrderIcdDto Dto { get; set; }

        public static OrderIcdModel Create()
        {
            return new OrderIcdModel();
        }

        public List<OrderIcdDto> lDto { get; set; } = new List<OrderIcdDto>();

        static string SetQuery(OrderIcdDto Dvo, MySqlClientProxy dbSQL, string query, bool fNew)
        {
            query += " Set x_oid = @Oid,";
            query += " x_icd = @Icd";
            if (!fNew)
                query += " Where x_idx = @IDX";
            dbSQL.AddWithValue("@Oid", Dvo.x_oid);
            dbSQL.AddWithValue("@Icd", Dvo.x_icd);
            dbSQL.AddWithValue("@IDX", Dvo.x_idx);
            return query;
        }

        public static DataBaseStatus Status = new DataBaseStatus();
    }
}
