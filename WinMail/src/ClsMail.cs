/*
 * Sends one email through an SMTP server given by host and port, and reports the outcome as a
 * string: empty on success, or the caught exception's message on failure. The wMail overloads fill
 * one shared System.Web.Mail message and send it through SmtpMail; they differ only in whether
 * they add authentication, Cc and Bcc. The wMailVB overloads build a fresh CDO configuration and
 * message on each call and send an HTML body. No method throws to its caller, because every step,
 * including trimming a null argument, sits inside a try block.
 */
using System;
using System.Web.Mail;

namespace WinMail
{
    /// <summary>
    /// Callers check the returned string and never catch exceptions, so "" is the only success
    /// signal.
    /// </summary>
    public class ClsMail
    {
        /// <summary>
        /// The wMail overloads share this one instance, so Fields, Cc and Bcc values set by one
        /// call stay on it for later calls unless a later call overwrites them.
        /// </summary>
        System.Web.Mail.MailMessage mail = new System.Web.Mail.MailMessage();
        /// <summary>
        /// Plain send with no authentication, Cc or Bcc; every text argument is trimmed before use.
        /// </summary>
        public string wMail(string wHost, int wPort, string wFrom, string wTo, string wSub, string wBody)
        {
            try
            {
                // The server, port and sending mode go into the message's CDO field collection
                // under their schema keys, and the mode is written on every call.
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = 2;
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"] = wHost.Trim();
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = wPort;
                mail.From = wFrom.Trim();
                mail.To = wTo.Trim();
                mail.Subject = wSub.Trim();
                mail.Body = wBody.Trim();
                // SmtpMail.SmtpServer is static, so this also sets the server for any other
                // SmtpMail.Send in the process.
                System.Web.Mail.SmtpMail.SmtpServer = wHost.Trim();
                System.Web.Mail.SmtpMail.Send(mail);
                // An empty string means the send returned without throwing.
                return "";
            }
            catch (Exception e)
            {
                // Any failure, including a NullReferenceException from trimming a null argument,
                // comes back as its message text rather than an exception.
                return e.Message;
            }
        }
        /// <summary>
        /// Same as the plain overload, but it can add SMTP authentication.
        /// </summary>
        public string wMail(string wHost, int wPort, bool wAuth, string wUserId, string wPwd, string wFrom, string wTo, string wSub, string wBody)
        {
            try
            {
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = 2;
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"] = wHost.Trim();
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = wPort;
                // The authentication fields are written only when wAuth is true, and wUserId and
                // wPwd are not read otherwise.
                if (wAuth)
                {
                    mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = 1;
                    mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"] = wUserId.Trim();
                    mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"] = wPwd.Trim();
                }
                mail.From = wFrom.Trim();
                mail.To = wTo.Trim();
                mail.Subject = wSub.Trim();
                mail.Body = wBody.Trim();
                System.Web.Mail.SmtpMail.SmtpServer = wHost.Trim();
                System.Web.Mail.SmtpMail.Send(mail);
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Same as the plain overload, plus a Cc list.
        /// </summary>
        public string wMail(string wHost, int wPort, string wFrom, string wTo, string wCc, string wSub, string wBody)
        {
            try
            {
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = 2;
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"] = wHost.Trim();
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = wPort;
                mail.From = wFrom.Trim();
                mail.To = wTo.Trim();
                // Cc is always assigned, so an empty wCc clears any Cc left on the shared message
                // by an earlier call.
                mail.Cc = wCc.Trim();
                mail.Subject = wSub.Trim();
                mail.Body = wBody.Trim();
                System.Web.Mail.SmtpMail.SmtpServer = wHost.Trim();
                System.Web.Mail.SmtpMail.Send(mail);
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Adds optional authentication and a Cc list.
        /// </summary>
        public string wMail(string wHost, int wPort, bool wAuth, string wUserId, string wPwd, string wFrom, string wTo, string wCc, string wSub, string wBody)
        {
            try
            {
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = 2;
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"] = wHost.Trim();
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = wPort;
                if (wAuth)
                {
                    mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = 1;
                    mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"] = wUserId.Trim();
                    mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"] = wPwd.Trim();
                }
                mail.From = wFrom.Trim();
                mail.To = wTo.Trim();
                mail.Cc = wCc.Trim();
                mail.Subject = wSub.Trim();
                mail.Body = wBody.Trim();
                System.Web.Mail.SmtpMail.SmtpServer = wHost.Trim();
                System.Web.Mail.SmtpMail.Send(mail);
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Adds both Cc and Bcc lists; each is trimmed and assigned even when empty.
        /// </summary>
        public string wMail(string wHost, int wPort, string wFrom, string wTo, string wCc, string wBCc, string wSub, string wBody)
        {
            try
            {
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = 2;
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"] = wHost.Trim();
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = wPort;
                mail.From = wFrom.Trim();
                mail.To = wTo.Trim();
                mail.Cc = wCc.Trim();
                // Like Cc, Bcc is overwritten on every call of this overload.
                mail.Bcc = wBCc.Trim();
                mail.Subject = wSub.Trim();
                mail.Body = wBody.Trim();
                System.Web.Mail.SmtpMail.SmtpServer = wHost.Trim();
                System.Web.Mail.SmtpMail.Send(mail);
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// The fullest wMail form, with optional authentication, Cc and Bcc.
        /// </summary>
        public string wMail(string wHost, int wPort, bool wAuth, string wUserId, string wPwd, string wFrom, string wTo, string wCc, string wBCc, string wSub, string wBody)
        {
            try
            {
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = 2;
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"] = wHost.Trim();
                mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = wPort;
                if (wAuth)
                {
                    mail.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = 1;
                    mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"] = wUserId.Trim();
                    mail.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"] = wPwd.Trim();
                }
                mail.From = wFrom.Trim();
                mail.To = wTo.Trim();
                mail.Cc = wCc.Trim();
                mail.Bcc = wBCc.Trim();
                mail.Subject = wSub.Trim();
                mail.Body = wBody.Trim();
                System.Web.Mail.SmtpMail.SmtpServer = wHost.Trim();
                System.Web.Mail.SmtpMail.Send(mail);
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Sends an HTML body through a CDO configuration built new on each call, so no settings
        /// carry over between calls.
        /// </summary>
        public string wMailVB(string wHost, int wPort, string wFrom, string wTo, string wCc, string wBCc, string wSub, string wBody)
        {
            try
            {
                // A new configuration is created per call and is not shared with the wMail
                // message.
                CDO.Configuration iMsgConfig = new CDO.Configuration();
                iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value = wHost.Trim();
                iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = 2;
                // The port is stored as its decimal string, for example 25 becomes "25".
                iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value = wPort.ToString().Trim();
                int collectfields = iMsgConfig.Fields.Count;
                // Walks every field in the collection and reassigns the server, sending mode and
                // port by name, with the same values already set above.
                for (int i = 0; i < collectfields; i++)
                {
                    switch (iMsgConfig.Fields[i].Name)
                    {
                        case "http://schemas.microsoft.com/cdo/configuration/smtpserver":
                            iMsgConfig.Fields[i].Value = wHost.Trim();
                            break;
                        case "http://schemas.microsoft.com/cdo/configuration/sendusing":
                            iMsgConfig.Fields[i].Value = 2;
                            break;
                        case "http://schemas.microsoft.com/cdo/configuration/smtpserverport":
                            iMsgConfig.Fields[i].Value = wPort.ToString().Trim();
                            break;
                    }
                }
                // Update writes the field values into the configuration; the message is then built
                // on it.
                iMsgConfig.Fields.Update();

                CDO.Message iMsg = new CDO.Message();
                iMsg.Configuration = iMsgConfig;
                // The message is sent in MIME format, which carries the HTMLBody set below.
                iMsg.MimeFormatted = true;
                // Replace the "Sender" and "To" address. 
                iMsg.From = wFrom.Trim();
                iMsg.To = wTo.Trim();
                // CC is set only when wCc is non-blank after trimming, so "  " leaves it unset.
                if (wCc.Trim() != "")
                {
                    iMsg.CC = wCc.ToString().Trim();
                }
                // BCC is compared untrimmed and assigned as given, so "  " is not equal to "" and
                // is assigned as it stands.
                if (wBCc != "")
                {
                    iMsg.BCC = wBCc;
                }
                iMsg.Subject = wSub.ToString().Trim();
                // The body is sent as HTML and, unlike the wMail overloads, is not trimmed.
                iMsg.HTMLBody = wBody.ToString();
                iMsg.Send();
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// CDO send with an explicit authentication flag and an SSL switch.
        /// </summary>
        public string wMailVB(string wHost, int wPort, bool wAuth, string wUserId, string wPwd, string wFrom, string wTo, string wCc, string wBCc, string wSub, string wBody,int smtpSSL)
        {
            try
            {
                CDO.Configuration iMsgConfig = new CDO.Configuration();
                iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value = wHost.Trim();
                iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = 2;
                iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value = wPort.ToString().Trim();
                // The login username is taken from wUserId.
                iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"].Value = wUserId.Trim();
                // The username and password are written whether or not wAuth is set, while the
                // authenticate field below is set to 1 or 0 from wAuth.
                iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value = wPwd.Trim();
                if (wAuth)
                    iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 1;
                else
                    iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 0;
                // Only smtpSSL equal to 1 turns SSL on; 0, 2 or any other value writes false.
                if (smtpSSL==1)
                    iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = true;
                else
                    iMsgConfig.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = false;
                    
                int collectfields = iMsgConfig.Fields.Count;
                // Same name-matched pass as the other wMailVB, also covering the username,
                // password and SSL fields with the values set above.
                for (int i= 0; i < collectfields; i++ )
                {
                   switch(iMsgConfig.Fields[i].Name)
                    {
                        case "http://schemas.microsoft.com/cdo/configuration/smtpserver":
                            iMsgConfig.Fields[i].Value = wHost.Trim();
                            break;
                        case "http://schemas.microsoft.com/cdo/configuration/sendusing":
                            iMsgConfig.Fields[i].Value = 2;
                            break;
                        case "http://schemas.microsoft.com/cdo/configuration/sendusername":
                            iMsgConfig.Fields[i].Value = wUserId.Trim();
                            break;
                        case "http://schemas.microsoft.com/cdo/configuration/sendpassword":
                            iMsgConfig.Fields[i].Value = wPwd.Trim();
                            break;
                        case "http://schemas.microsoft.com/cdo/configuration/smtpserverport":
                            iMsgConfig.Fields[i].Value = wPort.ToString().Trim();
                            break;
                        case "http://schemas.microsoft.com/cdo/configuration/smtpusessl":
                            if (smtpSSL==1)
                                iMsgConfig.Fields[i].Value = true;
                            else
                                iMsgConfig.Fields[i].Value = false;
                            break;
                    }
                }
                // Commits all the configuration fields before the message is created and linked to
                // it.
                iMsgConfig.Fields.Update();

                CDO.Message iMsg = new CDO.Message();
                iMsg.Configuration = iMsgConfig;
                iMsg.MimeFormatted = true;
                // Replace the "Sender" and "To" address. 
                iMsg.From = wFrom.Trim();
                iMsg.To = wTo.Trim();
                // The CC and BCC handling matches the other wMailVB: CC is trimmed and set only
                // when non-blank, and BCC is set when it is not exactly "".
                if (wCc.Trim() != "")
                {
                    iMsg.CC = wCc.ToString().Trim();
                }
                if (wBCc != "")
                {
                    iMsg.BCC = wBCc;
                }
                iMsg.Subject = wSub.ToString().Trim();
                iMsg.HTMLBody = wBody.ToString();
                // Send reads its server, port, credentials and SSL settings from the configuration
                // assigned above.
                iMsg.Send();
                return "";
            }
            catch (Exception e)
            {
                // As elsewhere, a failure from the server, the credentials or a null argument is
                // returned as its message text.
                return e.Message;
            }
        }
    }
}
