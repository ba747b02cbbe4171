using System;
using System.Drawing;
using System.Windows.Forms;

namespace xEngine.Connector.ClientSocket
{
    /// <summary>
    /// Asks whether to retry after a failure of the database connection or exit: Retry or Abort.
    /// The title and message also go to stderr; without a display the answer is Abort. The form is
    /// built only when shown.
    /// </summary>
    public class DieOrNotDlg : IDisposable
    {
        private string m_title;
        private string m_message;
        private Form m_form;

        public DieOrNotDlg(string title_, string message_)
        {
            m_title = title_;
            m_message = message_;
        }

        public DialogResult ShowDialog()
        {
            Console.Error.WriteLine(m_title + ": " + m_message);

            if (Environment.OSVersion.Platform == PlatformID.Unix && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return DialogResult.Abort;

            m_form = new Form
            {
                Text = m_title,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                ClientSize = new Size(420, 150),
                MaximizeBox = false,
                MinimizeBox = false,
                TopMost = true
            };
            Label label = new Label { Text = m_message, Location = new Point(12, 12), Size = new Size(396, 90) };
            Button retry = new Button { Text = "Retry", DialogResult = DialogResult.Retry, Location = new Point(232, 112) };
            Button exit = new Button { Text = "Exit", DialogResult = DialogResult.Abort, Location = new Point(320, 112) };
            m_form.Controls.AddRange(new Control[] { label, retry, exit });
            m_form.AcceptButton = retry;
            m_form.CancelButton = exit;
            return m_form.ShowDialog();
        }

        public void Dispose()
        {
            if (m_form != null)
                m_form.Dispose();
            m_form = null;
        }
    }
}
