/*
 * Loads and saves WebPortalPhysician items in a client's MySQL database through Dapper.Contrib,
 * with a fresh connection per call from DatabaseXML.CreateClientConnectionString. Read sets every
 * loaded item to Existing. InsertOrUpdate writes New and Dirty items and then marks each Existing,
 * so only items flagged since the last save are written.
 */
using Dapper.Contrib.Extensions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using xEngine.Framework;

namespace peldaBex
{
    public class PhysicianWebDto : WebPortalPhysician
    {
        public static async Task<bool> InsertOrUpdate(string ClientId_, List<WebPortalPhysician> dtos_)
        {
            try
            {
                using (var clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
                {
                    // Each item is written in list order with no transaction. If one write throws,
                    // the items already written stay saved and Existing, the rest keep their
                    // flags, and false is returned.
                    foreach (var itm in dtos_)
                    {
                        switch (itm.Status)
                        {
                            case eStatus.New:
                                // The generated key goes into Physician_id, so a later Dirty
                                // update finds this row.
                                itm.Physician_id = await clientDb.InsertAsync(itm);
                                itm.Status = eStatus.Existing;
                                break;
                            case eStatus.Dirty:
                                await clientDb.UpdateAsync(itm);
                                itm.Status = eStatus.Existing;
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns null on any failure and an empty list for an empty table.
        /// </summary>
        public static async Task<List<WebPortalPhysician>> Read(string ClientId_)
        {
            List<WebPortalPhysician> all = new List<WebPortalPhysician>();
            try
            {
                using (var clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
                {
                    var allItems = await clientDb.GetAllAsync<WebPortalPhysician>();
                    all = allItems.ToList();
                    foreach(var itm in all)
                    {
                        itm.Status = eStatus.Existing;
                    }
                    return all;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
