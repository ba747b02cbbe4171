/*
 * Loads and saves WebPortalParam items in a client's MySQL database through Dapper.Contrib,
 * opening one connection per call from the client id. Read marks every loaded item Existing.
 * InsertOrUpdate inserts New items, updates Dirty items, and sets each written item to Existing,
 * leaving items in any other status alone.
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
    public class ParamWebDto : WebPortalParam
    {
        public static async Task<bool> InsertOrUpdate(string ClientId_, List<WebPortalParam> dtos_)
        {
            try
            {
                using (var clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
                {
                    // The items are saved one at a time with no transaction. A throw partway
                    // through leaves the earlier items saved and marked Existing and the later
                    // ones unchanged, and the method reports false.
                    foreach (var itm in dtos_)
                    {
                        switch (itm.Status)
                        {
                            case eStatus.New:
                                await clientDb.InsertAsync(itm);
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
        /// Any failure, including a connection error, gives null rather than an empty list, so
        /// callers must check for null before iterating.
        /// </summary>
        public static async Task<List<WebPortalParam>> Read(string ClientId_)
        {
            List<WebPortalParam> all = new List<WebPortalParam>();
            try
            {
                using (var clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
                {
                    var allItems = await clientDb.GetAllAsync<WebPortalParam>();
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
