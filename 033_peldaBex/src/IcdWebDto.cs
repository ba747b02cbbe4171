/*
 * Saves and loads WebPortalIcd items in a client's MySQL database through Dapper.Contrib, opening
 * a new connection for each call from DatabaseXML.CreateClientConnectionString. Each item carries
 * an eStatus flag. Read marks every loaded item Existing. InsertOrUpdate writes only New and Dirty
 * items and marks each one Existing after its write, so items left Existing are skipped on the
 * next save.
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
    public class IcdWebDto 
    {
        public static async Task<bool> InsertOrUpdate(string ClientId_, List<WebPortalIcd> dtos_)
        {
            try
            {
                using (var clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
                {
                    // Items are written one at a time in list order with no transaction. If one
                    // write throws, the items before it stay saved and marked Existing, later
                    // items keep their status, and the method returns false.
                    foreach (var itm in dtos_)
                    {
                        switch (itm.Status)
                        {
                            case eStatus.New:
                                // InsertAsync returns the generated key, which is stored on the
                                // item so that a later Dirty save updates this same row.
                                itm.Idx = await clientDb.InsertAsync(itm);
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
        /// Returns null on any failure, including a failed connection, while an empty table gives
        /// an empty list, so callers must check for null.
        /// </summary>
        public static async Task<List<WebPortalIcd>> Read(string ClientId_)
        {
            List<WebPortalIcd> all = new List<WebPortalIcd>();
            try
            {
                using (var clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
                {
                    var allItems = await clientDb.GetAllAsync<WebPortalIcd>();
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
