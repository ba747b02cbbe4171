/*
 * Sets the license count stored in the xLab database's paramsys table, with an async form and a
 * blocking form that run the same steps. Each selects the rows with key licenses and type
 * web_portal, overwrites value on the first one, and saves it through Dapper.Contrib, which finds
 * the row by its idx key. Both depend on DatabaseXML.Read having set the connection pieces.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace peldaBex
{
    public class SysParamsAsync
    {
        /// <summary>
        /// Update the web portal's license count.
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> UpdateWebPortalLicenseAsync(int count_)
        {
            try
            {
                using (MySqlConnection clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString("xLab")))
                {
                    string sQuery = @"
Select
    *
FROM
    paramsys
WHERE
    `key` = 'licenses'
AND
    `type` = 'web_portal'";
                    // With no matching row nothing is written and the method still returns true.
                    // Any exception, including a failed connection, returns false.
                    var results = await clientDb.QueryAsync<Sysparams>(sQuery);
                    List<Sysparams> list = results.ToList();
                    if (list.Count > 0)
                    {
                        Sysparams info = list[0];
                        info.value = count_.ToString();
                        bool rslt = await clientDb.UpdateAsync(info);
                        if (!rslt)
                            return false;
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
        /// Update the web portal's license count.
        /// </summary>
        /// <returns></returns>
        public static bool UpdateWebPortalLicense(int count_)
        {
            try
            {
                using (MySqlConnection clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString("xLab")))
                {
                    string sQuery = @"
Select
    *
FROM
    paramsys
WHERE
    `key` = 'licenses'
AND
    `type` = 'web_portal'";
                    // Same steps as the async form, blocking on each database call; count_ is
                    // stored as its decimal string, e.g. 25 becomes "25".
                    List<Sysparams> list = clientDb.Query<Sysparams>(sQuery).ToList();
                    if (list.Count > 0)
                    {
                        Sysparams info = list[0];
                        info.value = count_.ToString();
                        if (!clientDb.Update(info))
                            return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
