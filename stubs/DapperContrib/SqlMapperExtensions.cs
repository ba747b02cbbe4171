// Stand-in for Dapper.Contrib (SqlMapperExtensions and its attributes, not served). Builds the
// INSERT, UPDATE and SELECT statements for an entity class from its properties - the table from
// [Table] (else the class name plus "s"), the key from [Key] (else a property named Id), and
// leaving out [Write(false)] and read-only properties - and runs them through Dapper. Names are
// quoted for MySQL, the only database the callers use.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WriteAttribute : Attribute
    {
        public WriteAttribute(bool write)
        {
            Write = write;
        }

        public bool Write { get; }
    }

    public static class SqlMapperExtensions
    {
        private class EntityInfo
        {
            public string Table;
            public PropertyInfo Key;
            public List<PropertyInfo> Columns;
        }

        private static readonly ConcurrentDictionary<Type, EntityInfo> s_entities = new ConcurrentDictionary<Type, EntityInfo>();

        private static EntityInfo Entity(Type type)
        {
            return s_entities.GetOrAdd(type, t =>
            {
                TableAttribute table = t.GetCustomAttribute<TableAttribute>(false);
                List<PropertyInfo> props = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    .Where(p => { WriteAttribute w = p.GetCustomAttribute<WriteAttribute>(); return w == null || w.Write; })
                    .ToList();
                PropertyInfo key = props.FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null)
                    ?? props.FirstOrDefault(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase));
                return new EntityInfo
                {
                    Table = table != null ? table.Name : t.Name + "s",
                    Key = key,
                    Columns = props.Where(p => p != key).ToList()
                };
            });
        }

        private static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        private static string UpdateSql(EntityInfo info, Type type)
        {
            if (info.Key == null)
                throw new ArgumentException("Entity " + type.Name + " must have a [Key] property to be updated");
            return "UPDATE " + Quote(info.Table) + " SET " + string.Join(", ", info.Columns.Select(p => Quote(p.Name) + " = @" + p.Name))
                + " WHERE " + Quote(info.Key.Name) + " = @" + info.Key.Name;
        }

        /// <summary>
        /// Inserts the entity without its key column and returns the key the database gave the
        /// new row, which is also set on the entity's key property.
        /// </summary>
        public static async Task<int> InsertAsync<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            EntityInfo info = Entity(typeof(T));
            string sql = "INSERT INTO " + Quote(info.Table) + " (" + string.Join(", ", info.Columns.Select(p => Quote(p.Name)))
                + ") VALUES (" + string.Join(", ", info.Columns.Select(p => "@" + p.Name)) + "); SELECT LAST_INSERT_ID();";
            int id = Convert.ToInt32(await connection.ExecuteScalarAsync(sql, entityToInsert, transaction, commandTimeout).ConfigureAwait(false));
            if (info.Key != null)
                info.Key.SetValue(entityToInsert, Convert.ChangeType(id, Nullable.GetUnderlyingType(info.Key.PropertyType) ?? info.Key.PropertyType));
            return id;
        }

        /// <summary>
        /// Writes every column of the row whose key matches the entity's; true when a row was
        /// changed.
        /// </summary>
        public static async Task<bool> UpdateAsync<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            string sql = UpdateSql(Entity(typeof(T)), typeof(T));
            return await connection.ExecuteAsync(sql, entityToUpdate, transaction, commandTimeout).ConfigureAwait(false) > 0;
        }

        public static bool Update<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            string sql = UpdateSql(Entity(typeof(T)), typeof(T));
            return connection.Execute(sql, entityToUpdate, transaction, commandTimeout) > 0;
        }

        public static Task<IEnumerable<T>> GetAllAsync<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            return connection.QueryAsync<T>("SELECT * FROM " + Quote(Entity(typeof(T)).Table), null, transaction, commandTimeout);
        }
    }
}
