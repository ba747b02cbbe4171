/*
 * Runs an action on a WinForms control, marshalling to its UI thread through Invoke when needed;
 * null is ignored.
 */
using System;
using System.Windows.Forms;

namespace peldaBex
{
    public static class Extensions
    {
        public static void InvokeIfRequired<T>(this T c, Action<T> act)
       where T : Control
        {
            if (c == null) return;
            if (c.InvokeRequired) c.Invoke(new Action(() => act(c)));
            else act(c);
        }
    }
}
