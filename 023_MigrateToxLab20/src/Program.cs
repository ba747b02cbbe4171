/*
 * Runs a MigrateTo20 form, given the command-line arguments, as a Windows Forms application.
 */
using System;
using System.Windows.Forms;

namespace MigrateToxLab20
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MigrateTo20(args));
        }
    }
}
