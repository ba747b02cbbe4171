/*
 * Reads and writes the containers that belong to a sample. FromSid loads every container row for a
 * sample id through the Init extension. CreateNewContainer builds an unsaved container from a
 * sample and a test. InsertOrUpdateAll saves a sample's container list through Write, which acts
 * on each item's Status, gives new containers a number from AutoNumberModel before inserting them,
 * and stops the save at the first item that fails. Caught errors are logged and recorded in the
 * static Status field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    public class SampleContainerModel
    {
        public static List<SampleContainerDto> FromSid(int? sid_)
        {
            try
            {
                Status = new DataBaseStatus();
                using (var dbSQL = new MySqlClientProxy())
                {
                    var model   = new SampleContainerModel();
                    var dt      = dbSQL.DtQuery($"Select * From container Where cont_sid = {sid_}");
                    model.Init(dt);
                    return model.lDto.ToList();
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleContainerModel-FromSid", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SampleContainerModel-FromSid, " + e.Message;
                return new List<SampleContainerDto>();
            }
        }
        
        #region IDVOPersist

        /// <summary>
        /// Returns false when an insert gives no positive key or an update reports failure, and
        /// passes back the Delete result as it comes. Items with Existing status fall through the
        /// switch and count as success.
        /// </summary>
        private static bool Write(MySqlClientProxy dbSQL, SampleContainerDto Dto)
        {
            switch (Dto.Status)
            {
                case eStatus.New:
                    // The container id is assigned just before the insert so that SetQuery writes
                    // it into the new row.
                    Dto.cont_id = AutoNumberModel.GetNextContainer();
                    Dto.cont_idx = dbSQL.Insert(SetQuery(Dto, dbSQL, "Insert Into container ", true));
                    if (Dto.cont_idx > 0)
                        Dto.Status = eStatus.Existing;
                    else
                        return false;
                    break;
                case eStatus.Dirty:
                    if (dbSQL.Update(SetQuery(Dto, dbSQL, "Update container ", false)))
                        Dto.Status = eStatus.Existing;
                    else
                        return false;
                    break;
                case eStatus.Delete:
                    // A deleted item keeps its Delete status.
                    return dbSQL.Delete($"Delete From container Where cont_idx={Dto.cont_idx}");
            }
            return true;
        }

        #endregion IDVOPersist

        #region Public Static

        /// <summary>
        /// Copies every column field and the guid but not Status, so the clone starts with the
        /// default eStatus value.
        /// </summary>
        public static SampleContainerDto Clone(SampleContainerDto other_)
        {
            return new SampleContainerDto
            {
                cont_id = other_.cont_id,
                cont_bycollected = other_.cont_bycollected,
                cont_collected = other_.cont_collected,
                cont_contid = other_.cont_contid,
                cont_dtcollected = other_.cont_dtcollected,
                cont_dtordered = other_.cont_dtordered,
                cont_dtreceived = other_.cont_dtreceived,
                cont_orderedby = other_.cont_orderedby,
                cont_receivedby = other_.cont_receivedby,
                cont_sid = other_.cont_sid,
                cont_usedvol = other_.cont_usedvol,
                cont_idx = other_.cont_idx,
                cont_vol = other_.cont_vol,
                guid = other_.guid
            };
        }
        /// <summary>
        /// Returns false at the first container Write rejects. Containers before it are already
        /// saved and marked Existing, those after it are untouched, and earlier writes are not
        /// undone here.
        /// </summary>
        public static bool InsertOrUpdateAll(SampleDto dtoSample)
        {
            try
            {
                using (var dbSQL = new MySqlClientProxy())
                {
                    foreach (var cDto in dtoSample.containerList)
                    {
                        // Clearing keeps one container's named values from carrying over to the
                        // next on the shared connection.
                        dbSQL.ClearParameters();
                        // New containers take the sample's current s_id, which links them to the
                        // key of a sample that has just been inserted.
                        if (cDto.Status == eStatus.New) cDto.cont_sid = dtoSample.s_id;
                        if (!Write(dbSQL, cDto)) return false;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "SampleContainerModel-InsertOrUpdateAll", e.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "SampleContainerModel-InsertOrInsertOrUpdateAllUpdate, " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// The container type and used volume come from the test's primary container and volume.
        /// The full volume comes from ContainerModel when that type is found and otherwise stays
        /// null. Collection details are copied only when the sample is already collected.
        /// </summary>
        public static SampleContainerDto CreateNewContainer(SampleDto sample_, TestsDto test_)
        {
            var Dto = new SampleContainerDto
            {
                cont_sid = sample_.s_id,
                cont_contid = test_.ts_primarycontainer,
                cont_usedvol = test_.ts_volume,
                Status = eStatus.New
            };
            var CDto = ContainerModel.FromId(Dto.cont_contid);
            if (CDto != null)
            {
                Dto.cont_vol = CDto.Volume;
            }
            if (sample_.s_collected)
            {
                Dto.cont_collected = true;
                Dto.cont_dtcollected = sample_.s_dtcollected;
                Dto.cont_bycollected = sample_.s_bycollected;
            }
            else
            {
                Dto.cont_collected = false;
            }
            // Each new container gets its own guid. cont_idx stays null until Write inserts the
            // row.
            Dto.guid = Guid.NewGuid().ToString();
            return Dto;
        }

        public SampleContainerDto Dto { get; set; }
        public static SampleContainerModel Create()
        {
            return new SampleContainerModel();
        }

        #endregion Public Static

        public List<SampleContainerDto> lDto { get; set; } = new List<SampleContainerDto>();

        #region Local Methods

        /// <summary>
        /// Each column is paired with a named parameter through SetAndAdd, so inserts and updates
        /// write the same column set. fNew only decides whether the Where on cont_idx is added.
        /// </summary>
        static string SetQuery(SampleContainerDto Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            sQuery += " Set cont_id = " + dbSQL.SetAndAdd("@Id", Dto.cont_id, dbSQL);
            sQuery += " ,cont_sid =  " + dbSQL.SetAndAdd("@Sid", Dto.cont_sid, dbSQL);
            sQuery += " ,cont_contid =  " + dbSQL.SetAndAdd("@ContId", Dto.cont_contid, dbSQL);
            sQuery += " ,cont_dtcollected =  " + dbSQL.SetAndAdd("@DTCollected", Dto.cont_dtcollected, dbSQL);
            sQuery += " ,cont_collected =  " + dbSQL.SetAndAdd("@Collected", Dto.cont_collected, dbSQL);
            sQuery += " ,cont_bycollected =  " + dbSQL.SetAndAdd("@ByCollected", Dto.cont_bycollected, dbSQL);
            sQuery += " ,cont_vol =  " + dbSQL.SetAndAdd("@Vol", Dto.cont_vol, dbSQL);
            sQuery += " ,cont_usedvol =  " + dbSQL.SetAndAdd("@UsedVol", Dto.cont_usedvol, dbSQL);
            sQuery += " ,cont_dtordered =  " + dbSQL.SetAndAdd("@DTOrdered", Dto.cont_dtordered, dbSQL);
            sQuery += " ,cont_dtreceived =  " + dbSQL.SetAndAdd("@DTReceived", Dto.cont_dtreceived, dbSQL);
            sQuery += " ,cont_orderedby =  " + dbSQL.SetAndAdd("@DTOrderedby", Dto.cont_orderedby, dbSQL);
            sQuery += " ,cont_receivedby =  " + dbSQL.SetAndAdd("@DTReceivedby", Dto.cont_receivedby, dbSQL);
            if (!fNew)
                sQuery += " Where cont_idx =  " + dbSQL.SetAndAdd("@IDX", Dto.cont_idx, dbSQL);

            return sQuery;
        }

        #endregion Local Methods

        public static DataBaseStatus Status = new DataBaseStatus();
    }
}
