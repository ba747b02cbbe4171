using System;
using System.Collections.Generic;

namespace xEngine.Framework
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Like ToDictionary, but a key that comes again replaces the earlier value (with a warning
        /// in the log) instead of throwing.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionaryLastDuplicateWins<T, TKey, TValue>(this IEnumerable<T> source_, ILogger log_,
                                                                                          Func<T, TKey> key_, Func<T, TValue> value_)
        {
            var dict = new Dictionary<TKey, TValue>();
            foreach (T item in source_)
            {
                TKey key = key_(item);
                if (dict.ContainsKey(key) && log_ != null)
                    log_.Warning("Duplicate key " + key + ", the last value is kept");
                dict[key] = value_(item);
            }
            return dict;
        }
    }
}
