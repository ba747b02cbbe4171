using System;
using System.Collections;
using System.Reflection;
using peldaBex;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// persistent: loads every reference-data cache with BuildPersistent.ReadAllPersistent()
        /// through the query server named in xQueryClient.xml, then prints each cache's row count,
        /// and the error of any model that could not read its table.
        /// </summary>
        public static int Persistent(string[] args)
        {
            BuildPersistent.ReadAllPersistent();
            int failed = 0;
            foreach (var entry in BuildPersistent.m_ModelDict)
            {
                Type model = entry.Value.Method.DeclaringType;
                var rows = model.GetField("Persistent", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as ICollection;
                var status = model.GetField("Status", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as DataBaseStatus;
                Console.WriteLine("{0,-40} {1,-24} {2,5}", entry.Key, model.Name, rows == null ? "-" : rows.Count.ToString());
                if (status != null && status.Status == eDbStatus.Error)
                {
                    Console.WriteLine("    " + status.Message);
                    failed++;
                }
            }
            Console.WriteLine("{0} caches, {1} with errors", BuildPersistent.m_ModelDict.Count, failed);
            return failed == 0 ? 0 : 2;
        }
    }
}
