using MySqlClient;

namespace peldaBex
{
    public static class MySqlClientProxyExtensions
    {
        /// <summary>
        /// Adds a parameter to this proxy and returns its name for the SQL text.
        /// </summary>
        public static string SetAndAdd(this MySqlClientProxy dbSQL_, string paramName_, object value_)
        {
            return dbSQL_.SetAndAdd(paramName_, value_, dbSQL_);
        }
    }
}
