using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.IO;

namespace peldaBex
{
    /// <summary>
    /// Mail util class
    /// Fills the properties and calls mail.Send()
    /// </summary>
    public class Mail
    {
        public Mail()
        {
            this.mail = new MailMessage();
        }
        public MailMessage mail { get; set; }       //the email supplied by origional caller 
        public String password { get; set; }        //the smtp password for the server details
        public String attachment { get; set; }      //the file name of the attachment
        public List<String> to { get; set; }        //emails to be sent to
        public List<String> cc { get; set; }        //emails to be cc'ed
        public String body { get; set; }            //email body
        public Stream stream { get; set; }          //stream containing attachment
        public eMailLog elog { get; set; }          //result to be logged
    }
}
