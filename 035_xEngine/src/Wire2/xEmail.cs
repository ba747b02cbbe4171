using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace xEngine.Framework
{
    /// <summary>
    /// One address of an e-mail: its kind (SMTPToEMAIL, email: To; SMTPCCEMAIL: Cc; SMTPBCCEMAIL:
    /// Bcc), the address, and the password of the report sent to it.
    /// </summary>
    public class EmailAddressInfo
    {
        public kvKey EmailType { get; set; }
        public string EmailAddress { get; set; }
        public string EmailPassword { get; set; }
    }

    /// <summary>
    /// An e-mail carrying one report attachment, as queued for the e-mail connector: Serialize and
    /// Deserialize move it through a PacketBuffer, CreateEmailMessage makes the MailMessage to
    /// send. The first To address is also the sender.
    /// </summary>
    public class xEmail
    {
        public string attachmentName { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        public string password { get; set; }
        public byte[] blob { get; set; }
        public List<EmailAddressInfo> emailAddresses { get; set; } = new List<EmailAddressInfo>();
        public List<string> errors { get; } = new List<string>();

        public PacketBuffer Serialize(PacketBuffer pb_)
        {
            pb_.WriteStringWithLen(attachmentName);
            pb_.WriteStringWithLen(subject);
            pb_.WriteStringWithLen(body);
            pb_.WriteStringWithLen(password);
            pb_.WriteBytesWithLen(blob);
            pb_.Write(emailAddresses.Count);
            foreach (EmailAddressInfo address in emailAddresses)
            {
                pb_.Write((int)address.EmailType);
                pb_.WriteStringWithLen(address.EmailAddress);
                pb_.WriteStringWithLen(address.EmailPassword);
            }
            return pb_;
        }

        /// <summary>
        /// Reads an e-mail written by Serialize; a buffer that ends early is noted in errors.
        /// </summary>
        public void Deserialize(PacketBuffer pb_)
        {
            try
            {
                attachmentName = pb_.ReadStringWithLen();
                subject = pb_.ReadStringWithLen();
                body = pb_.ReadStringWithLen();
                password = pb_.ReadStringWithLen();
                blob = pb_.ReadBytesWithLen();
                emailAddresses = new List<EmailAddressInfo>();
                int count = pb_.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    emailAddresses.Add(new EmailAddressInfo
                    {
                        EmailType = (kvKey)pb_.ReadInt32(),
                        EmailAddress = pb_.ReadStringWithLen(),
                        EmailPassword = pb_.ReadStringWithLen()
                    });
                }
            }
            catch (Exception e)
            {
                errors.Add("E-mail could not be read: " + e.Message);
            }
        }

        /// <summary>
        /// The message to send. An address that is not valid is left out and noted in errors; a
        /// message without a sender has From null.
        /// </summary>
        public MailMessage CreateEmailMessage()
        {
            MailMessage mail = new MailMessage();
            foreach (EmailAddressInfo address in emailAddresses)
            {
                MailAddress ma;
                try
                {
                    ma = new MailAddress(address.EmailAddress);
                }
                catch (Exception)
                {
                    errors.Add("Invalid e-mail address: " + address.EmailAddress);
                    continue;
                }
                switch (address.EmailType)
                {
                    case kvKey.SMTPToEMAIL:
                    case kvKey.email:
                        if (mail.From == null)
                            mail.From = ma;
                        mail.To.Add(ma);
                        break;
                    case kvKey.SMTPCCEMAIL:
                        mail.CC.Add(ma);
                        break;
                    case kvKey.SMTPBCCEMAIL:
                        mail.Bcc.Add(ma);
                        break;
                }
            }
            if (mail.From == null)
                errors.Add("E-mail has no sender address");
            mail.Subject = subject ?? string.Empty;
            mail.Body = body ?? string.Empty;
            if (blob != null && blob.Length > 0)
                mail.Attachments.Add(new Attachment(new MemoryStream(blob), string.IsNullOrEmpty(attachmentName) ? "report.pdf" : attachmentName, "application/pdf"));
            return mail;
        }
    }
}
