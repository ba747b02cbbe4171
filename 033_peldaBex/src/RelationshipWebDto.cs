/*
 * Loads and saves WebPortalRelationship items in a client's MySQL database through Dapper.Contrib,
 * with a new connection per call from the client id. Read marks every loaded item Existing.
 * InsertOrUpdate writes New items by insert and Dirty items by update, and marks each Existing
 * after its write, so unchanged items are not sent again.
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
    public class RelationshipWebDto 
    {
        public static async Task<bool> InsertOrUpdate(string ClientId_, List<WebPortalRelationship> dtos_)
        {
            try
            {
                using (var clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
                {
                    // The items are written sequentially without a transaction. If one fails, the
                    // earlier items stay saved and marked Existing, later items keep their flags,
                    // and the method returns false.
                    foreach (var itm in dtos_)
                    {
                        switch (itm.Status)
                        {
                            case eStatus.New:
                                // The new key is written back into idx, so a later Dirty save
                                // updates this row.
                                itm.idx = await clientDb.InsertAsync(itm);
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
        /// Returns null on any failure, so callers must tell null apart from an empty table.
        /// </summary>
        public static async Task<List<WebPortalRelationship>> Read(string ClientId_)
        {
            List<WebPortalRelationship> all = new List<WebPortalRelationship>();
            try
            {
                using (var clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
                {
                    var allItems = await clientDb.GetAllAsync<WebPortalRelationship>();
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
