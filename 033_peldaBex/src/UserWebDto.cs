using System;
using System.Linq;
using System.Threading.Tasks;

using xEngine.Framework;



using MySql.Data.MySqlClient;
using Dapper;
using Dapper.FluentMap;
using Dapper.FluentMap.Mapping;
using Dapper.FluentMap.Configuration;
using Dapper.Contrib.Extensions;

namespace peldaBex
{
    public class UserWebDto : WebPortalUser
    {
        /// <summary>
        /// Registers the user column map and the type handler with Dapper for the whole process;
        /// run it before any user query or insert.
        /// </summary>
        public static void Initialize()
        {
            FluentMapper.Initialize(c =>
            {
                c.AddMap(new EnitityMap_User());
            });

            SqlMapper.AddTypeHandler(new TypeHandler_Permissions());
        }

        /// <summary>
        /// Searches the user table of the client database for the provided code and returns the user with that code.
        /// </summary>
        /// <param name="ClientId_">The identifier of the client whose database is searched.</param>
        /// <param name="Code_">The unique code of a user.</param>
        /// <returns>Returns an instance of a user object, or null if no user exists with the provided Code_ value.</returns>
        public static async Task<WebPortalUser> ReadbyCode(string ClientId_, string Code_)
        {
            // Any exception returns null, the same as no match, so GetOrAdd callers treat an error
            // as a missing user and go on to insert.
            try {
                WebPortalUser user = null;
                using (MySqlConnection clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
                {
                    string sql = "\r\n" +
                        "SELECT\r\n" +
                        "    *\r\n" +
                        "FROM\r\n" +
                        "    user\r\n" +
                        "WHERE\r\n" +
                        "    user_code = @code";
                    var users = await clientDb.QueryAsync<WebPortalUser>(sql, new { code = Code_ });

                    // there should be only one
                    //
                    if (users.FirstOrDefault() == null)
                        return user;

                    // If the code matches several rows, only the first one is returned.
                    user = users.ToList()[0];
                    return user;
                }
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Validates the user 
        /// </summary>
        public static async Task<bool> GetOrAddLocationUser(string LocationCode_, string clientId_)
        {
            // look for the user, if successful, return ok
            //
            var user = await UserWebDto.ReadbyCode(clientId_, LocationCode_);
            if (user != null) {
                return true;
            }

            // read location from xLab database
            //
            LocationsHelper lh = new LocationsHelper();
            // The location must exist, since loc is used without a null check. The initial
            // password is the code wrapped in '#', e.g. ABC gives "#ABC#", and is stored hashed.
            LOCATIONS loc = lh.readLocation(LocationCode_, false);

            // user does not exist, add the location as a user
            //
            user = new WebPortalUser()
            {
                enabled = true,
                user_code = loc.loc_code.Get(),
                user_fname = "Office",
                user_lname = "Site",
                full_name = "Site Office",
                username = loc.loc_code.Get(),
                password = PasswordHash.HashPassword("#" + loc.loc_code.Get() + "#"),
                action_name = "InBox",
                acl = WebPortalUser.eACL.InBox | WebPortalUser.eACL.Dashboard | WebPortalUser.eACL.Logout
            };
            // Permissions is built from acl so the two agree: InBox|Dashboard|Logout = 4+8+32 = 44
            // enables those three entries.
            user.Permissions = WebPortalUser.PermissionList.FromAcl((int)user.acl);

            // Returns true whether the user was found or created; an insert failure comes back as
            // an exception from the await.
            await InsertWebUserAsync(clientId_, user);

            return true;
        }

        /// <summary>
        /// Validates the user 
        /// </summary>
        public static async Task<bool> GetOrAddPhysicianUser(string PhysicianCode_, int? PhysicianId_, string clientId_)
        {
            // look for the user, if successful, return ok
            //
            var user = await UserWebDto.ReadbyCode(clientId_, PhysicianCode_);
            if (user != null) {
                return true;
            }

            // read physician from xLab database
            //
            PhysicianHelper lh = new PhysicianHelper();
            // The physician code must exist in xLab, since phy is used without a null check.
            var phy = lh.readPhysician(PhysicianCode_);

            // user does not exist, add the physician as a user
            //
            string password = phy.doc_password.Get();
            // A blank or whitespace xLab password falls back to the code wrapped in '#', e.g. D12
            // gives "#D12#".
            if (string.IsNullOrWhiteSpace(password))
                password = "#" + phy.doc_code.Get() + "#";

            user = new WebPortalUser()
            {
                enabled = true,
                user_code = phy.doc_code.Get(),
                user_fname = phy.doc_fname.Get(),
                user_lname = phy.doc_lname.Get(),
                full_name = phy.doc_fname.Get() + " " + phy.doc_lname.Get(),
                username = phy.doc_code.Get(),
                password = PasswordHash.HashPassword(password),
                action_name = "InBox",
                acl = WebPortalUser.eACL.InBox | WebPortalUser.eACL.Dashboard | WebPortalUser.eACL.Logout
            };
            // Same ACL as location users: 44 enables InBox, Dashboard and Logout.
            user.Permissions = WebPortalUser.PermissionList.FromAcl((int)user.acl);

            await InsertWebUserAsync(clientId_, user);

            return true;
        }

        /// <summary>
        /// acl is not written because of Write(false). Initialize must run first so the registered
        /// type handler applies.
        /// </summary>
        private static async Task<int> InsertWebUserAsync(string ClientId_, WebPortalUser dto_)
        {
            using (MySqlConnection clientDb = new MySqlConnection(DatabaseXML.CreateClientConnectionString(ClientId_)))
            {
                var user_id = await clientDb.InsertAsync<WebPortalUser>(dto_);
                // Stores the generated key that InsertAsync reports back on dto_.
                dto_.user_id = user_id;

                return dto_.user_id;
            }
        }
    }
}
