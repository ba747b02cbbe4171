/*
 * Sends queued email items one at a time over SMTP and records each outcome in dsqueue. The
 * constructor loads server settings through eMailHelper; only when settings exist does it start
 * the worker thread and set the static instance. Add appends items to emailQue. Every 100 ms the
 * worker thread checks whether vmMutex is empty, and if so peeks the head item, stores it in
 * vmMutex and starts an asynchronous send. The SendCompleted callback routes to OnEmailSent or
 * OnEmailError, which write the result, remove the item and clear vmMutex so the next send can
 * start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Mail;

using xEngine.Framework;

namespace peldaBex
{
    public class eMailConnector
    {
        //private logger
        private Logger m_log;

        //connection string
        private eMailServer server;

        //threads
        private ThreadProcImpl m_eMailThread;

        //que's
        private VarMutex<DSQueue> vmMutex = new VarMutex<DSQueue>();

        //local que for emails, want to process on separate thread.
        private SyncList<DSQueue> emailQue = new SyncList<DSQueue>();

        /// <summary>
        /// Carries the queue item and its MailMessage through SendAsync to the completion callback.
        /// </summary>
        class UserState
        {
            public MailMessage email { get; set; }
            public DSQueue que { get; set; }
        }

        enum eReason
        {
            None = 0,
            CanceledByUser = 1,
            Error = 2,
            InternalError = 3,
        }

        //singleton access
        public static eMailConnector m_emailConnector = null;

        public eMailConnector(Logger log_)
        {
            m_log = log_;
            //decided to go with a singleton approach since there should only ever be 1 instance
            eMailHelper eSQL = new eMailHelper();
            server = eSQL.readEmailServer();

            // Without server settings the object is left without a thread, so Add only queues
            // items and nothing sends them.
            if (server == null)
            {
                return;
            }
            else
            {
                vmMutex.Value = null;

                m_eMailThread = ThreadProcImpl.CreateThread(eMailThread);

                m_emailConnector = this;
            }
        }

        public void Add(DSQueue dsq)
        {
            emailQue.Add(dsq);
        }

        /// <summary>
        /// Signals the worker to exit and waits without a time limit (-1) for it to finish. If no
        /// thread was started, this does nothing.
        /// </summary>
        public void Stop()
        {
            if (m_eMailThread != null)
            {
                m_log.Info("Stopping eMail Que Thread");
                m_eMailThread.Stop();
                m_log.Info("Waiting for eMail Que Thread to Stop");
                m_eMailThread.WaitForExit(-1);
            }
        }

        private void eMailStream(DSQueue que)
        {
            try
            {
                xwmEmail noemail = (xwmEmail)xWireMessageBase.Deserialize(kvMessageType.Email, new PacketBuffer(que.dsq_data, 5, false));
                PacketBuffer buff = new PacketBuffer(noemail.BinaryBlob, 0, noemail.BinaryBlob.Length, false);

                //Need to process buffer and extract xMail and attachments
                xEmail tmpMail = new xEmail();
                tmpMail.Deserialize(buff);
                DSQueueHelper dsqSQL = new DSQueueHelper();

                MailMessage mail = tmpMail.CreateEmailMessage();

                // Parse errors are appended to the exceptions and saved, but the send is still
                // attempted. The status is set to Error only when both To and From are null.
                if (tmpMail.errors.Count > 0)
                {
                    string errors = string.Empty;
                    foreach (string err in tmpMail.errors)
                    {
                        que.dsq_exceptions.Set(que.dsq_exceptions.Get() + "\n" + err);
                    }
                    que.status = eStatus.Dirty;
                    dsqSQL.writeDSQueue(que);
                    if (mail.To == null && mail.From == null)
                    {
                        que.dsq_status = DSQStatus.Error;
                        dsqSQL.writeDSQueue(que);
                    }
                }

                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(server.server.Get());
                smtp.Port = Convert.ToInt32(server.port.Get());
                smtp.Credentials = new NetworkCredential(server.username.Get(), server.password.Get());
                smtp.EnableSsl = server.ssl.Get();

                UserState state = new UserState();
                state.que = que;
                state.email = mail;
                // Each message gets its own SmtpClient with the handler attached before SendAsync.
                // Anything thrown before or during that call reaches the catch and is recorded as
                // InternalError.
                smtp.SendCompleted += new SendCompletedEventHandler(sendCompletCallBack);
                smtp.SendAsync(mail, state);
            }
            catch (Exception e)
            {
                this.OnEmailError(que, eReason.InternalError, e.Message, new List<string>());
            }
        }

        private Stream byteArrayToStream(byte[] array_)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(array_, 0, array_.Length);
            return ms;
        }

        private void sendCompletCallBack(object sender, AsyncCompletedEventArgs e)
        {
            UserState mailData = (UserState)e.UserState;
            List<string> address = new List<string>();

            foreach (MailAddress madd in mailData.email.To)
            {
                address.Add(madd.Address);
            }

            // When the send is cancelled with no Error, the else branch still calls OnEmailSent.
            // OnEmailError has already cleared vmMutex by then, so that second call records
            // nothing.
            if (e.Cancelled)
            {
                this.OnEmailError(mailData.que, eReason.CanceledByUser, null, address);
            }
            if (e.Error != null)
            {
                this.OnEmailError(mailData.que, eReason.Error, e.Error.Message, address);
            }
            else
            {
                this.OnEmailSent(mailData.que);
            }
        }

        private void eMailThread(System.Threading.ManualResetEvent exitEvent_)
        {
            // WaitOne(100) both paces the loop and ends it once the exit event is set.
            while (!exitEvent_.WaitOne(100))
            {
                if (!emailQue.isEmpty)
                {
                    if (vmMutex.Value == null)
                    {
                        // The item is peeked, not removed; it stays queued until OnEmailSent or
                        // OnEmailError removes it.
                        DSQueue que = emailQue.Peek();
                        vmMutex.Value = que;
                        this.eMailStream(que);
                    }
                }
            }
        }

        private void OnEmailSent(DSQueue que)
        {
            // The vmMutex check makes only the first outcome handler per send write anything.
            if (vmMutex.Value != null)
            {
                DSQueueHelper dsq = new DSQueueHelper();
                // Appends to the existing exceptions instead of replacing them, then marks the row
                // Complete.
                que.dsq_exceptions.Set(que.dsq_exceptions.Get() + "\nEmail(s) Sent");
                que.dsq_status = DSQStatus.Complete;
                que.status = eStatus.Dirty;
                dsq.writeDSQueue(que);
                emailQue.Remove(que);
                vmMutex.Value = null;
            }
        }

        private void OnEmailError(DSQueue que, eReason reason_, string msg_, List<string> to_)
        {
            if (vmMutex.Value != null)
            {
                DSQueueHelper dsq = new DSQueueHelper();

                string sendEmails = string.Empty;
                // Joins the recipient addresses with newlines, for example ["a","b"] gives "a\nb".
                foreach (string sem in to_)
                {
                    if (String.IsNullOrEmpty(sendEmails))
                    {
                        sendEmails = sem ?? "";
                    }
                    else
                    {
                        sendEmails = sendEmails + "\n" + sem;
                    }
                }

                switch (reason_)
                {
                    case eReason.CanceledByUser:
                        sendEmails = "Email Canceled by User to: " + sendEmails;
                        break;
                    case eReason.Error:
                        sendEmails = "Email Error: " + msg_ + "\nto: " + sendEmails;
                        break;
                    case eReason.InternalError:
                        sendEmails = "Email Internal Error:\n" + msg_;
                        break;
                }

                // This replaces the exceptions text rather than appending, so notes from earlier,
                // including parse errors saved in eMailStream, are dropped.
                que.dsq_exceptions.Set(sendEmails);
                que.dsq_status = DSQStatus.Error;
                que.status = eStatus.Dirty;
                dsq.writeDSQueue(que);
                emailQue.Remove(que);
                vmMutex.Value = null;
            }
        }
    }
}
