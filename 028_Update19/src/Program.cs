using System;
using System.Windows.Forms;

namespace Update19
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Visual styles must be enabled before the first form is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Started directly, the form waits for the user to pick a CSV file and database.
            Application.Run(new Update19("", "", true));
        }
    }
}
