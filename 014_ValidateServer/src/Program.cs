/*
 * Checks whether a MySQL server accepts a login built from four command-line arguments and reports
 * the outcome as the process exit code. Main builds the connection string into the shared static
 * field, and validateMySQL then opens a connection with it; exit code 1 means too few arguments, 2
 * means a refused connection, and 0 means success.
 */
using Logging;
using MySql.Data.MySqlClient;
using System;

namespace ValidateServer
{
  internal class Program
  {
    private static String connstr = String.Empty;
    private static uLogging m_log;

    private static void Main(string[] args)
    {
      m_log = new Logging.uLogging();
      try
      {
        m_log.createLog(false);
        if (args.Length < 4)
        {
          m_log.log("Incorrect Number of Arguments passed to ValidateServer " + args.Length.ToString());
          Environment.Exit(1);
        }
        // The arguments are host, port, password and database, and the user is fixed, so "db1 3306
        // pw lab" gives "server=db1;user=xLab;password=pw;port=3306;database=lab".
        connstr = String.Format("server={0}", args[0]);
        connstr = String.Format("{0};user=xLab", connstr);
        connstr = String.Format("{0};password={1}", connstr, args[2]);
        connstr = String.Format("{0};port={1}", connstr, args[1]);
        connstr = String.Format("{0};database={1}", connstr, args[3]);
        // The password is masked here so the log never holds it.
        m_log.log("Connecting to " + String.Format("server={0};user=xLab;password=****;port={1};database={2}", args[0], args[1], args[3]));
        if (!validateMySQL())
        {
          Environment.Exit(2);
        }
      }
      catch (Exception ex)
      {
        m_log.errorExit("EXCEPTION: \n" + ex.Message, 5);
      }
      Environment.Exit(0);
    }

    private static bool validateMySQL()
    {
      MySqlConnection conn = new MySqlConnection(connstr);

      try
      {
        conn.Open();
      }
      catch (MySqlException ex)
      {
        // Only MySqlException ends up here; any other exception from Open goes to Main's catch,
        // which passes 5 to errorExit.
        m_log.log("Unable to connect to to Database: " + ex.Message);
        return false;
      }
      return true;
    }
  }
}
