/*
 * Runs one SQL statement given on the command line through MySqlClientProxy and prints its result
 * in the form chosen by args[1]. Named parameters from the fourth argument on are set on the proxy
 * before the statement runs, so the SQL can refer to them. Any exception, including one from too
 * few arguments, is printed and gives exit 2.
 */
using System;
using System.Data;
using MySqlClient;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// query &lt;dtquery|nonquery|insert|scalarint|scalarstring&gt; &lt;sql&gt; [@name=value | @name ...]: sends
        /// the SQL through MySqlClientProxy to the query server named in xQueryClient.xml and prints
        /// the result; a parameter given without "=value" is NULL.
        /// </summary>
        public static int Query(string[] args)
        {
            try
            {
                using (var dbSQL = new MySqlClientProxy())
                {
                    // Each argument from args[3] on is split at its first '=', so "@note=a=b"
                    // gives the name "@note" and the value "a=b". An argument with no '=' sets its
                    // parameter to null.
                    for (int i = 3; i < args.Length; i++)
                    {
                        int eq = args[i].IndexOf('=');
                        if (eq < 0)
                            dbSQL.SetAndAdd(args[i], null, dbSQL);
                        else
                            dbSQL.SetAndAdd(args[i].Substring(0, eq), args[i].Substring(eq + 1), dbSQL);
                    }
                    switch (args[1])
                    {
                        case "dtquery":
                            DataTable dt = dbSQL.DtQuery(args[2]);
                            // Prints a tab-separated header of column names, then each row's
                            // values in that column order, then the row count.
                            string[] names = new string[dt.Columns.Count];
                            for (int i = 0; i < names.Length; i++)
                                names[i] = dt.Columns[i].ColumnName;
                            Console.WriteLine(string.Join("\t", names));
                            foreach (DataRow row in dt.Rows)
                                Console.WriteLine(string.Join("\t", row.ItemArray));
                            Console.WriteLine(dt.Rows.Count + " row(s)");
                            break;
                        case "nonquery":
                            Console.WriteLine("Result: " + dbSQL.NonQuery(args[2]));
                            break;
                        case "insert":
                            Console.WriteLine("Inserted id: " + dbSQL.Insert(args[2]));
                            break;
                        case "scalarint":
                            Console.WriteLine("Result: " + dbSQL.GetScalarInt(args[2]));
                            break;
                        case "scalarstring":
                            Console.WriteLine("Result: \"" + dbSQL.GetScalarString(args[2]) + "\"");
                            break;
                        // An unknown kind exits 1 without running the statement.
                        default:
                            Console.WriteLine("unknown query kind " + args[1]);
                            return 1;
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 2;
            }
        }
    }
}
