/*
 * Runs a MySQL script file against a database whose connection string is built from parameter
 * values, reporting progress through an optional callback. The file is read twice: first to count
 * lines ending in ";" as an estimated statement total, then whole as the script text. Each
 * executed statement reports its text with a running count against that total. An error event or a
 * thrown exception reports an abort and makes the method return false.
 */
namespace RunMySqlScript
{
    using MySql.Data.MySqlClient;
    using System;
    using System.IO;
    using System.Threading.Tasks;

    public class RunSqlScript
    {
        public bool ExecuteMySqlScript(string sqlFile, xEngine.Framework.xParamDictionary qsparms_, Action<AsyncTypes.State, string, long, long> progress_)
        {
            // Create a task completion source (in order to wait async stuff)
            var tcs = new TaskCompletionSource<bool>();

            // The total is an estimate: a statement spread over several lines counts once, and
            // "SELECT 1; SELECT 2;" on one line also counts once.
            int lineCount = 0;
            // Create a line counter for progress purpose.
            try
            {

                foreach (var line in File.ReadLines(sqlFile))
                {
                    if (!String.IsNullOrWhiteSpace(line))
                    {
                        // Lines ending in ";" (trailing spaces aside) count as statements.
                        if (line.TrimEnd().EndsWith(";"))
                        {
                            lineCount++;
                        }
                    }
                }


                progress_?.Invoke(AsyncTypes.State.started, "Initializing", lineCount, 0);
                int countLine = 0;

                // Build the connection string
                string connectionString = "server=" + qsparms_.ParamString("url", null) + ";database=" + qsparms_.ParamString("database", null) + ";port=" + qsparms_.ParamString("port", null) + ";user=" + qsparms_.ParamString("user", null) + ";password=" + qsparms_.ParamString("password", null);

                // Create the connection
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    //Create the MySqlScript
                    MySqlScript script = new MySqlScript(conn, System.IO.File.ReadAllText(sqlFile));
                    script.Delimiter = ";";

                    script.Error += (object sender, MySqlScriptErrorEventArgs e) =>
                    {
                        progress_?.Invoke(AsyncTypes.State.aborted, e.Exception.ToString(), 0, 0);
                        // TrySetResult keeps only the first outcome, so the later
                        // TrySetResult(true) cannot replace this false.
                        tcs.TrySetResult(false);
                        return;
                    };

                    script.ScriptCompleted += (object sender, EventArgs e) =>
                    {
                        progress_?.Invoke(AsyncTypes.State.changed, "Script Complete", 0, 0);
                    };

                    script.StatementExecuted += (object sender, MySqlScriptEventArgs e) =>
                    {
                        // The pre-increment makes the first statement report 1 of lineCount rather
                        // than 0.
                        progress_?.Invoke(AsyncTypes.State.running, e.StatementText, lineCount, ++countLine);
                    };

                    // start the execution
                    script.Execute();
                }
            }
            catch (Exception e)
            {
                progress_?.Invoke(AsyncTypes.State.aborted, e.Message, 0, 0);
                return false;
            }

            // If the error handler already set false, this call has no effect and false is
            // returned.
            tcs.TrySetResult(true);

            // return the result
            return tcs.Task.Result;
        }
    }
}
