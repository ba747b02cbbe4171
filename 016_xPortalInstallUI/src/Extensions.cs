using System;
using System.Windows.Forms;

namespace xPortalInstallUI
{
    public static class Extensions
    {
        /// <summary>
        /// Runs act on the control's UI thread and waits for it to finish. A null control does
        /// nothing.
        /// </summary>
        public static void InvokeIfRequired<T>(this T c, Action<T> act) where T : Control
        {
            if (c == null) return;
            if (c.InvokeRequired)
            {
                c.Invoke(new Action(() => act(c)));
            }
            else
                act(c);
        }
    }
}
