/*
 * Shows a modal marquee wait dialog while a delegate runs on a thread-pool task, then rethrows any
 * exception from that delegate on the caller's thread. Present keeps the one open dialog in a
 * static field and starts the work only once the form has been shown. The task's finally block
 * closes and disposes the form through InvokeIfRequired and clears the field, which ends
 * ShowDialog. A second Present while a dialog is open throws.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace peldaBex
{
    public class PleaseWaitDlg : Form
    {
        private static PleaseWaitDlg s_instance;
        private System.ComponentModel.IContainer components = null;
        private ProgressBar m_pb;
        private Label m_prompt;

        /// <summary>
        /// Shared between Form and current thread
        /// </summary>
        /// <param name="prompt_">Prompt shown in dialog</param>
        /// <param name="code_">Code executed in thread</param>
        public static void Present(string prompt_, Action code_)
        {
            if (s_instance != null)
            {
                throw new InvalidOperationException("Dialog is already on screen");
            }

            s_instance = new PleaseWaitDlg(prompt_);

            Task task = null;
            // The lambda returns the caught exception instead of throwing, so the task's result
            // carries it back to the waiting caller.
            s_instance.Shown += (sender_, e_) => task = Task.Run(() =>
            {
                try
                {
                    code_();
                    return null;
                }
                catch (Exception ex)
                {
                    return ex;
                }
                finally
                {
                    s_instance.InvokeIfRequired(form =>
                    {
                        form.Close();
                        form.Dispose();
                    });
                    s_instance = null;
                }
            });
            s_instance.ShowDialog();

            // task stays null if the form closed before Shown fired; Result blocks until the task
            // has finished.
            if (task != null && ((Task<Exception>)task).Result != null)
            {
                throw ((Task<Exception>)task).Result;
            }
        }

        private PleaseWaitDlg(string prompt_)
        {
            this.InitializeComponent();
            this.m_prompt.Text = prompt_;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.m_pb = new System.Windows.Forms.ProgressBar();
            this.m_prompt = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_pb
            // 
            this.m_pb.Location = new System.Drawing.Point(12, 32);
            this.m_pb.Name = "m_pb";
            this.m_pb.Size = new System.Drawing.Size(460, 23);
            this.m_pb.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.m_pb.TabIndex = 0;
            // 
            // m_prompt
            // 
            this.m_prompt.AutoSize = true;
            this.m_prompt.Location = new System.Drawing.Point(12, 9);
            this.m_prompt.Name = "m_prompt";
            this.m_prompt.Size = new System.Drawing.Size(73, 13);
            this.m_prompt.TabIndex = 1;
            this.m_prompt.Text = "Please wait ...";
            // 
            // PleaseWaitDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 67);
            this.ControlBox = false;
            this.Controls.Add(this.m_prompt);
            this.Controls.Add(this.m_pb);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.Name = "PleaseWaitDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Doing important things ...";
            this.TopMost = true;
            this.UseWaitCursor = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
