using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Extensions
{
    /// <summary>
    /// Helpers of the upgrade forms: the progress text box with its log file, the download
    /// progress bar and calls onto the UI thread.
    /// </summary>
    public static class FormExtensions
    {
        /// <summary>
        /// Writes the text to the log file (when one is given) and appends it to the box, in red
        /// for an error.
        /// </summary>
        public static void RtbAdd(this RichTextBox rtb_, string text_, string logFile_, bool error_ = false, bool newline_ = true)
        {
            if (!string.IsNullOrEmpty(logFile_))
            {
                File.AppendAllText(logFile_, text_ + Environment.NewLine);
            }
            if (error_)
            {
                rtb_.SelectionColor = Color.Red;
            }
            rtb_.AppendText(text_);
            if (newline_)
            {
                rtb_.AppendText(Environment.NewLine);
            }
            rtb_.ScrollToCaret();
            rtb_.Refresh();
        }

        /// <summary>
        /// Empties the bar and shows it with the given maximum.
        /// </summary>
        public static void Reset(this ProgressBar pb_, int max_)
        {
            pb_.Value = 0;
            pb_.Visible = true;
            pb_.Minimum = 0;
            pb_.Maximum = max_;
        }

        /// <summary>
        /// Shows done_ of total_ as a share of the bar.
        /// </summary>
        public static void Inc(this ProgressBar pb_, AsyncTypes.State state_, string msg_, long total_, long done_)
        {
            if (total_ <= 0)
            {
                return;
            }
            pb_.Value = (int)Math.Min(pb_.Maximum, pb_.Minimum + done_ * (pb_.Maximum - pb_.Minimum) / total_);
            pb_.Refresh();
        }

        /// <summary>
        /// Runs act_ on the control's UI thread, waiting for it when called from another thread.
        /// </summary>
        public static void InvokeIfRequired<T>(this T control_, Action<T> act_) where T : Control
        {
            if (control_.InvokeRequired)
            {
                control_.Invoke(new Action(() => act_(control_)));
            }
            else
            {
                act_(control_);
            }
        }
    }
}
