// Stand-in for the COM library "Microsoft CDO for Windows 2000" (cdosys): a Configuration whose Fields name the
// SMTP server, and a Message that Send() delivers over SMTP through System.Net.Mail.
using System;
using System.Net;
using System.Net.Mail;

namespace CDO
{
    public class Configuration
    {
        public Configuration() { Fields = new ADODB.Fields(); }

        public ADODB.Fields Fields { get; private set; }
    }

    public class Message
    {
        const string Schema = "http://schemas.microsoft.com/cdo/configuration/";

        public Configuration Configuration { get; set; }
        public bool MimeFormatted { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Subject { get; set; }
        public string HTMLBody { get; set; }

        public void Send()
        {
            ADODB.Fields f = (Configuration ?? new Configuration()).Fields;
            // Only sendusing 2 is accepted; real CDO also takes 1, writing to a pickup directory.
            if (Convert.ToInt32(f.Get(Schema + "sendusing") ?? 0) != 2)
                throw new InvalidOperationException("The \"SendUsing\" configuration value is invalid.");
            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(From);
                AddList(mail.To, To);
                AddList(mail.CC, CC);
                AddList(mail.Bcc, BCC);
                mail.Subject = Subject ?? "";
                // Quoted-printable keeps a long one-line HTML body within SMTP's line length.
                AlternateView html = AlternateView.CreateAlternateViewFromString(HTMLBody ?? "", null, "text/html");
                html.TransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;
                // Sends only HTML; real CDO by default also generates a plain-text part from
                // HTMLBody.
                mail.AlternateViews.Add(html);
                using (SmtpClient smtp = new SmtpClient(Convert.ToString(f.Get(Schema + "smtpserver")), Convert.ToInt32(f.Get(Schema + "smtpserverport") ?? 25)))
                {
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtp.EnableSsl = Convert.ToBoolean(f.Get(Schema + "smtpusessl") ?? false);
                    // Handles only basic authentication (1); real CDO's value 2 (NTLM) here sends
                    // no credentials.
                    if (Convert.ToInt32(f.Get(Schema + "smtpauthenticate") ?? 0) == 1)
                        smtp.Credentials = new NetworkCredential(Convert.ToString(f.Get(Schema + "sendusername")), Convert.ToString(f.Get(Schema + "sendpassword")));
                    smtp.Send(mail);
                }
            }
        }

        // CDO takes address lists separated by commas or semicolons.
        static void AddList(MailAddressCollection list, string addresses)
        {
            if (!string.IsNullOrEmpty(addresses) && addresses.Trim() != "")
                list.Add(addresses.Replace(';', ','));
        }
    }

    public class MessageClass : Message
    {
    }
}
