/*
 * Shows a modal product registration dialog built from three command-line arguments, then exits
 * with 1 for a wrong argument count, 2 when the dialog reports no success, or 0 otherwise.
 */
using System;

namespace ProductRegistration
{
    class Program
    {
        public static Logging.uLogging m_log = null;

        static void Main(string[] args)
        {
            // Created before the try block so the catch handler can log through it.
            m_log = new Logging.uLogging();

            try
            {
                if (args.Length != 3) 
                {
                    Environment.Exit(1);
                }
                string url = "http://www.registration-server.example/register.php";

                RegistrationCore.Registration reg = new RegistrationCore.Registration(args[0], args[1], args[2], url);
                reg.ShowDialog();
                // A form shown with ShowDialog stays alive after it closes until it is disposed.
                reg.Dispose();
                if (!reg.success)
                {
                  Environment.Exit(2);
                }
            }
            catch (Exception ex)
            {
              // Errors from building or showing the dialog are logged with their stack trace,
              // passing 2 as the code.
              m_log.errorExit("Cound not Register Product " + ex.Message + "\n" + ex.StackTrace, 2);
            }

            Environment.Exit(0);
        }
    }
}
