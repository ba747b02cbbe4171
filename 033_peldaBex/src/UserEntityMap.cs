/*
 * Configures Dapper for WebPortalUser. The entity map ties the acl property to the permissions
 * column, and the type handler builds a PermissionList from that column's int through FromAcl and
 * writes Serialize()'s result back.
 */
using Dapper.FluentMap.Mapping;
using MySql.Data.MySqlClient;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public class EnitityMap_User : EntityMap<WebPortalUser>
    {
        public EnitityMap_User()
        {
            Map(p => p.acl).ToColumn("permissions");
        }
    }

    public class TypeHandler_Permissions : Dapper.SqlMapper.TypeHandler<WebPortalUser.PermissionList>
    {
        public override WebPortalUser.PermissionList Parse(object value )
        {
            return WebPortalUser.PermissionList.FromAcl((int)value);
        }
        public override void SetValue(IDbDataParameter parameter_, WebPortalUser.PermissionList value_)
        {
            parameter_.Value = value_.Serialize();
        }
    }
}
