/*
 * Runs a MigrateWs form as a Windows Forms application with visual styles on.
 */
using System;
using System.Windows.Forms;

namespace MigrateWsTo20
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MigrateWs());
        }
    }
}
