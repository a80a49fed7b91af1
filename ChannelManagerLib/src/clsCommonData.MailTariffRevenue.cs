/*
 * Sends one HTML email through either CDO or System.Net.Mail, then writes a log entry for it, and
 * separately recalculates tariff revenue for a single reservation. fnCallMail picks the mail stack
 * from tls_ind and returns "1" once the message is sent. It then resolves the reservation number
 * and passes a Hashtable of log fields to fnMailLog on the caller's command.
 * prcLoadResExclSingleTE reads the reservation's dated tariff rows and has
 * WinTariffPosting.clsCreateTariff price them. It writes the per-date, header and net revenue
 * through its own connection and transaction, and returns "True", "False" or "Failed".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Globalization;
using System.Text;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        #region 
        /// <summary>
        /// Returns "1" after a send completes. Any exception from either mail path is wrapped and
        /// rethrown, so the caller never receives "0" back. The SQL lookup and logging use sCmd's
        /// connection and transaction, so they take part in whatever transaction the caller has
        /// open.
        /// </summary>
        private string fnCallMail(string tls_ind, string ip, string port, string uid, string pwd, string auth, string ssl, string from_add, string ToEmail, string Subjects, string cc_add, string strText, SqlCommand sCmd, string CurDateTime, string CompanyId, string RNo, string TrnType)
        {
            // Stays "0" until Send returns without throwing. MAIL_STATUS in the log entry is
            // chosen from this value.
            string ret = "0";
            string status_msg = "";
            try
            {
                // tls_ind "0" selects the CDO path, which honours the auth and ssl flags. Any
                // other value selects System.Net.Mail, which always enables SSL and always sends
                // credentials.
                if (tls_ind.ToString().Trim() == "0")
                {
                    // Named CDO configuration fields are set first through the string indexer. The
                    // auth and ssl flags only count when they are exactly "1" after trimming, so a
                    // value such as "Y" or "true" turns the option off.
                    CDO.Configuration conf = new CDO.Configuration();
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value = ip.ToString().Trim();
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = 2;
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value = port.ToString().Trim();
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"].Value = uid.ToString().Trim();
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value = pwd.ToString().Trim();

                    if (auth.ToString().Trim() == "1")
                        conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 1;
                    else
                        conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 0;

                    if (ssl.ToString().Trim() == "1")
                        conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = true;
                    else
                        conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = false;

                    // Walks every field in the collection by index and assigns values again to
                    // those whose names match server, send method, user, password, port or SSL.
                    // The authentication field is not in the switch, so it keeps the value set
                    // above.
                    int iConfg_Count = conf.Fields.Count;
                    for (int i = 0; i < iConfg_Count; i++)
                    {
                        switch (conf.Fields[i].Name)
                        {
                            case "http://schemas.microsoft.com/cdo/configuration/smtpserver":
                                conf.Fields[i].Value = ip.ToString().Trim();
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/sendusing":
                                conf.Fields[i].Value = 2;
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/sendusername":
                                conf.Fields[i].Value = uid.ToString().Trim();
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/sendpassword":
                                conf.Fields[i].Value = pwd.ToString().Trim();
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/smtpserverport":
                                conf.Fields[i].Value = port.ToString().Trim();
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/smtpusessl":
                                if (ssl.ToString().Trim() == "1")
                                    conf.Fields[i].Value = true;
                                else
                                    conf.Fields[i].Value = false;
                                break;
                        }
                    }
                    // Fields.Update applies the pending field values to the configuration before
                    // it is attached to the message.
                    conf.Fields.Update();

                    CDO.Message msg = new CDO.Message();
                    msg.Configuration = conf;
                    msg.MimeFormatted = true;
                    msg.From = from_add.ToString().Trim();
                    msg.To = ToEmail.ToString().Trim();
                    msg.Subject = Subjects.ToString().Trim();

                    // CC is only assigned when the trimmed cc_add is non-empty. The whole string
                    // goes into one CC value, so separators inside it are left for CDO to handle.
                    if (cc_add.ToString().Trim() != "")
                    {
                        msg.CC = cc_add.ToString().Trim();
                    }
                    // The body is used untrimmed as HTML, unlike the other message fields, which
                    // are trimmed.
                    msg.HTMLBody = strText;
                    msg.Send();

                    ret = "1";
                }
                else
                {
                    // The constructor parses both addresses, so a malformed From or To throws here
                    // and reaches the catch below. A separated list in ToEmail is parsed by
                    // MailMessage itself.
                    System.Net.Mail.MailMessage mailmsg = new System.Net.Mail.MailMessage(from_add.ToString().Trim(), ToEmail.ToString().Trim());

                    if (cc_add.ToString().Trim() != "")
                        mailmsg.CC.Add(cc_add.ToString().Trim());

                    mailmsg.Subject = Subjects.ToString().Trim();
                    mailmsg.IsBodyHtml = true;
                    // The HTML body is attached as an AlternateView with a null encoding, on top
                    // of IsBodyHtml. The plain Body property is never set.
                    System.Net.Mail.AlternateView alternate = System.Net.Mail.AlternateView.CreateAlternateViewFromString(strText, null, System.Net.Mime.MediaTypeNames.Text.Html);
                    mailmsg.AlternateViews.Add(alternate);

                    // Convert.ToInt32 throws on a non-numeric port, for example "25a". That
                    // exception is caught below and rethrown like a send failure.
                    System.Net.Mail.SmtpClient mailclient = new System.Net.Mail.SmtpClient(ip.ToString().Trim(), Convert.ToInt32(port.ToString().Trim()));
                    mailclient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    mailclient.Credentials = new System.Net.NetworkCredential(uid.ToString().Trim(), pwd.ToString().Trim());
                    mailclient.EnableSsl = true;
                    // ServicePointManager settings apply to the whole process. These protocol and
                    // certificate settings therefore also affect other HTTPS and SMTP connections
                    // made later in the same AppDomain.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 |
                        System.Net.SecurityProtocolType.Tls12;
                    // The callback accepts a server certificate only when the SSL policy reported
                    // no errors at all.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                    mailclient.Send(mailmsg);
                    ret = "1";

                }
            }
            catch (Exception e)
            {
                // The full exception text, stack trace included, is wrapped into a new Exception
                // and thrown. The logging block below is not run for this send.
                ret = "0";
                status_msg = e.ToString();
                throw new Exception(e.ToString());
            }
            try
            {
                // Looks up the lowest RESERVE_NO stored for this company and R_NO. If no row
                // matches, ExecuteScalar gives null and Convert.ToString turns it into "", which
                // is then logged as TRN_NO.
                string strsql = "SELECT TOP 1 RESERVE_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND R_NO=@R_NO ORDER BY RESERVE_NO ASC";
                SqlCommand resCmd = new SqlCommand(strsql, sCmd.Connection, sCmd.Transaction);
                resCmd.CommandTimeout = sCmd.CommandTimeout;
                resCmd.Parameters.AddWithValue("@COMPANY_ID", CompanyId ?? "");
                resCmd.Parameters.AddWithValue("@R_NO", RNo ?? "");
                string out_reserve_no = Convert.ToString(resCmd.ExecuteScalar());

                // Keys are added once each, because Hashtable.Add throws on a duplicate key.
                // CompanyId and RNo are stored as passed, even where the SQL parameters above
                // substituted "" for null.
                Hashtable mailarr = new Hashtable();
                mailarr.Add("COMPANY_ID", CompanyId);
                mailarr.Add("LOG_TY", "E");
                mailarr.Add("RESR_IND", "R");
                mailarr.Add("TRN_NO", out_reserve_no);
                mailarr.Add("TRN_DT", CurDateTime);
                mailarr.Add("TRN_TY", TrnType);
                mailarr.Add("E_TY", "A");
                string mto, emsub;
                // Recipient text is cut to its first 300 characters and the subject to its first
                // 200 before logging. For example, a 350-character recipient list is stored as its
                // first 300 characters, while the message itself was sent with the full list.
                if (ToEmail.Length > 300)
                    mto = ToEmail.Substring(0, 300);
                else
                    mto = ToEmail;
                mailarr.Add("E_TO", mto);
                if (Subjects.Length > 200)
                    emsub = Subjects.Substring(0, 200);
                else
                    emsub = Subjects;
                mailarr.Add("E_SUB", emsub);
                mailarr.Add("E_MSG", strText);
                // MAIL_STATUS_MSG is only added when an error text was captured. That text is
                // capped at 300 characters.
                if (status_msg != "")
                {
                    if (status_msg.Length > 300)
                        status_msg = status_msg.Substring(0, 300);
                    mailarr.Add("MAIL_STATUS_MSG", status_msg);
                }
                mailarr.Add("TRN_BY", "STH");
                mailarr.Add("TRN_DISP_NO", RNo);
                if (ret == "1")
                    mailarr.Add("MAIL_STATUS", "1"); //1-Success
                else
                    mailarr.Add("MAIL_STATUS", "9"); //9-Failed

                // fnMailLog receives sCmd, so the log write shares the caller's connection and
                // transaction.
                fnMailLog(mailarr, sCmd);
            }
            catch (Exception e)
            { 
                // Errors from the lookup or from fnMailLog are rethrown as a new Exception holding
                // the original text. Because of this, a mail that was already sent can still
                // surface to the caller as a failure.
                throw new Exception(e.ToString());
            }
            return ret;
        }
        #endregion
        #region 
        /// <summary>
        /// Returns "True" when the reservation has rows in AAFO0M0121 or AAFO0M0282, and "False"
        /// otherwise. It returns "Failed" on any exception, with the revenue writes rolled back
        /// when the failure happens inside the write phase. compTariff "1" lets consecutive dated
        /// rows with identical rate fields share one tariff calculation. SendEmailInd 0 lets a
        /// reservation with a single rate set be priced once and written with one update.
        /// </summary>
        internal string prcLoadResExclSingleTE(SqlCommand sCmd, string lResNo, string compId, string accountDt, string GMTCurDtTm, string ConString, string compTariff, int SendEmailInd)
        {
            StringBuilder TmpStr = new StringBuilder();

            string loadTariffStr = "";
            string strsql = "", strsql1 = "";
            string tmpResStatus = "", tmpLogInd = "";
            SqlDataReader dr, dr1;
            DataTable dt, dt1;
            string[] strarr;
            bool md_irr_1_entry = false;
            double room_rev = 0;

            double tmpRoomRate1 = 0, tmpRoomRate2 = 0;
            double tmpRoomRate0 = 0, tmpRoomRate4 = 0;
            double tmpRate1 = 0, tmpRate2 = 0;
            // Starts at 1, but every priced row overwrites it from CONV_RATE, and an empty
            // CONV_RATE becomes 0 rather than 1.
            double tmpConvRate = 1;
            string tmpRoomNo = "";
            double tmpAdults1 = 0, tmpAdults2 = 0;
            string tmpDate3 = "";
            int tmpChd1 = 0, tmpChd2 = 0, tmpChd3 = 0;
            double tmpChdRate1 = 0, tmpChdRate2 = 0;
            int BkBlockInd = 0;
            string tmpPaymtTerm = "", tmpDate1 = "";
            string tmp_res_full_ind = "";
            try
            {
                tmpLogInd = "";

                // This string doubles as the return value, so its three possible values "True",
                // "False" and "Failed" form the method's contract.
                tmp_res_full_ind = "False";

                // Reads run on the caller's connection and transaction. The two parameters are
                // bound once and reused by every query text assigned below.
                SqlCommand resCmd = new SqlCommand();
                resCmd.Connection = sCmd.Connection;
                resCmd.Transaction = sCmd.Transaction;
                resCmd.CommandTimeout = sCmd.CommandTimeout;
                resCmd.Parameters.AddWithValue("@COMPANY_ID", compId ?? "");
                resCmd.Parameters.AddWithValue("@R_NO", lResNo ?? "");

                strsql = " SELECT COUNT(*) FROM AAFO0M0121 (NOLOCK) WHERE COMPANY_ID =@COMPANY_ID AND R_NO=@R_NO ";
                resCmd.CommandText = strsql;
                // Any row for this reservation in AAFO0M0121 marks it as full. The second table is
                // only checked when the first gives no row.
                int chk_aafo0m0121_cnt = Convert.ToInt32(resCmd.ExecuteScalar());
                if (chk_aafo0m0121_cnt > 0) tmp_res_full_ind = "True";

                if (tmp_res_full_ind == "False")
                {
                    tmpResStatus = "";
                    // This table is filtered on column R_N rather than R_NO, and it uses the same
                    // @R_NO parameter value.
                    strsql = " SELECT COUNT(*) FROM AAFO0M0282 (NOLOCK) WHERE COMPANY_ID =@COMPANY_ID  AND R_N= @R_NO ";
                    resCmd.CommandText = strsql;
                    int chk_RS_status_cnt = Convert.ToInt32(resCmd.ExecuteScalar());

                    if (chk_RS_status_cnt > 0) tmp_res_full_ind = "True";
                }

                //SingleResNowise	

                strsql = " SELECT CONVERT(VARCHAR, T_DT,101) AS T_DT, R_TY,RM_TY,T_PX,C_ID,A_DT,D_DT,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,RT_T,D_P,D_A,A_P,CHD1,  CHD2,CHD3,C1_P,C2_P,C3_P,P_I FROM AAFO0M0018 (NOLOCK) WHERE COMPANY_ID =@COMPANY_ID AND R_NO=@R_NO ";
                // Loads every dated tariff row of the reservation, with T_DT formatted by CONVERT
                // style 101. The same formatted string is later bound to @T_DT, so the per-date
                // updates match against it.
                resCmd.CommandText = strsql;
                dr = resCmd.ExecuteReader();
                dt = new DataTable();
                // DataTable.Load reads the reader to the end and closes it. This frees the
                // connection for the next command issued through resCmd.
                dt.Load(dr);

                string connection_str = ConString;
                // Takes the text after the first '=' in the second semicolon-separated part of the
                // connection string; for "Server=a;Database=b" this gives "b". A connection string
                // with fewer than two parts, or no '=' in the second part, throws here and the
                // method returns "Failed".
                string[] con = connection_str.Split(';');
                string[] dbNameParts = con[1].Trim().Split('=');
                tmpLogInd = dbNameParts[1].Trim();
              
                // Matches FO_RESERVE on RESERVE_NO using the R_NO parameter value. Only the first
                // returned row is read later, for currency conversion rate, room number and K_IND.
                resCmd.CommandText = " SELECT CURRENCY_ID,BLOCK_ROOM_NO AS ROOM_NO,CONV_RATE,K_IND FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID =@COMPANY_ID AND RESERVE_NO=@R_NO ";
                dr1 = resCmd.ExecuteReader();
                dt1 = new DataTable();
                dt1.Load(dr1);

                // With no dated tariff rows nothing is written, and the method returns the
                // "True"/"False" result from the table checks.
                if (dt != null && dt.Rows.Count > 0)
                {
                    WinTariffPosting.clsCreateTariff fc = new WinTariffPosting.clsCreateTariff();
                    // The writes go through a new connection and transaction opened from
                    // ConString. They commit or roll back independently of the caller's sCmd
                    // transaction, so a later rollback by the caller does not undo them.
                    SqlConnection conn = new SqlConnection(ConString);
                    SqlCommand cmd = new SqlCommand();
                    SqlTransaction tran = null;
                    conn.Open();
                    cmd.Connection = conn;
                    tran = conn.BeginTransaction();
                    cmd.Transaction = tran;

                    fc.DB_TYPE = "1";
                    fc.COMPANY_ID = compId;
                    fc.USERID = "ADM";
                    fc.CONSTR = ConString;
                    fc.OBJSQLCON = conn;
                    fc.OBJSQLCMD = cmd;

                    SqlCommand updCmd = new SqlCommand();
                    updCmd.Connection = conn;
                    updCmd.Transaction = tran;
                    // @TRIM_COMPANY_ID is only used by the DELETE below. The UPDATE statements
                    // match on the untrimmed @COMPANY_ID. @T_DT starts empty and is set per row
                    // only when a date filter is appended.
                    updCmd.Parameters.AddWithValue("@TRIM_COMPANY_ID", compId.Trim());
                    updCmd.Parameters.AddWithValue("@COMPANY_ID", compId);
                    updCmd.Parameters.AddWithValue("@R_NO", lResNo ?? "");
                    updCmd.Parameters.AddWithValue("@REV_UPD", GMTCurDtTm.Trim());
                    updCmd.Parameters.AddWithValue("@T_DT", "");

                    // md_irr_1_entry becomes true when the dated rows hold more than one distinct
                    // combination of the 17 rate columns, T_DT excluded. For example, three nights
                    // at one rate give one combination and leave it false, while a rate change on
                    // the third night gives two and sets it true. For full reservations it stays
                    // false, and the full flag drives the per-date filter instead.
                    md_irr_1_entry = false;
                    if (tmp_res_full_ind == "False")
                    {
                        DataView View = new DataView(dt);
                        DataTable dtUniqueRates = View.ToTable(true, "R_TY", "RM_TY", "T_PX", "C_ID", "A_DT", "D_DT", "T_TR", "T_TR2", "T_TR3", "T_TR4", "T_C1", "T_C2", "T_C3", "T_EA", "RT_T", "D_P", "D_A");
                        if (dtUniqueRates.Rows.Count > 1)
                        {
                            md_irr_1_entry = true;
                        }
                    }

                    room_rev = 0;

                    try
                    {
                        // Removes the reservation's existing FC_ROOM_TRN_RS rows before pricing.
                        // This runs inside the new transaction, so the delete is undone if any
                        // later step fails.
                        strsql1 = "DELETE FROM FC_ROOM_TRN_RS WHERE COMPANY_ID=@TRIM_COMPANY_ID AND REG_NO=@R_NO";
                        updCmd.CommandText = strsql1;
                        updCmd.ExecuteNonQuery();

                        for (int rowcnt = 0; rowcnt < dt.Rows.Count; rowcnt++)
                        {
                            // When compTariff is "1" the comparison key leaves out T_DT, so
                            // consecutive dates with identical rates produce the same key.
                            // Otherwise T_DT is included, which makes each date's key differ from
                            // the previous row's.
                            if (compTariff == "1")
                            {
                                strarr = new string[] { dt.Rows[rowcnt]["R_TY"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["RM_TY"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_PX"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["C_ID"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["A_DT"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["D_DT"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_TR"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_TR2"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_TR3"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_TR4"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_C1"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_C2"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_C3"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_EA"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["RT_T"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["D_P"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["D_A"].ToString().Trim() 
                                 };
                            }
                            else
                            {
                                strarr = new string[] { dt.Rows[rowcnt]["R_TY"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["RM_TY"].ToString().Trim(),
                                            dt.Rows[rowcnt]["T_PX"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["C_ID"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["A_DT"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["D_DT"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_TR"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_TR2"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_TR3"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_TR4"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_C1"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_C2"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_C3"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["T_EA"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["RT_T"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["D_P"].ToString().Trim(), 
                                            dt.Rows[rowcnt]["D_A"].ToString().Trim(),
                                            dt.Rows[rowcnt]["T_DT"].ToString().Trim() 
                                 };
                            }
                            loadTariffStr = string.Concat(strarr);

                            // A row is priced by fnResTarCmp when its key differs from the
                            // previous row's key held in tmpResStatus, or for every row when the
                            // reservation is full. Otherwise the amounts from the last pricing are
                            // written for this row's date.
                            if (loadTariffStr != tmpResStatus || tmp_res_full_ind == "True")
                            {
                                tmpRoomRate0 = 0; tmpRoomRate4 = 0;
                                tmpRate1 = 0; tmpRate2 = 0;

                                tmpRoomRate1 =  dt.Rows[rowcnt]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[rowcnt]["T_TR"].ToString().Trim());
                                tmpRoomRate2 =  dt.Rows[rowcnt]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[rowcnt]["T_TR"].ToString().Trim());
                                // dt1.Rows[0] throws when FO_RESERVE has no row for this
                                // reservation. The inner catch then rolls back and the method
                                // returns "Failed".
                                tmpConvRate =   dt1.Rows[0]["CONV_RATE"].ToString().Trim() == ""? 0 : Convert.ToDouble(dt1.Rows[0]["CONV_RATE"].ToString().Trim());
                                tmpRoomNo = dt1.Rows[0]["ROOM_NO"].ToString().Trim();
                                tmpAdults1 = dt.Rows[rowcnt]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[rowcnt]["A_P"].ToString().Trim());
                                tmpAdults2 = dt.Rows[rowcnt]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[rowcnt]["A_P"].ToString().Trim());
                                tmpDate3 = dt.Rows[rowcnt]["T_DT"].ToString().Trim();
                                tmpChd1 = dt.Rows[rowcnt]["CHD1"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt.Rows[rowcnt]["CHD1"].ToString().Trim());
                                tmpChd2 = dt.Rows[rowcnt]["CHD2"].ToString().Trim() == "" ? 0 : Convert.ToInt32( dt.Rows[rowcnt]["CHD2"].ToString().Trim());
                                tmpChd3 = dt.Rows[rowcnt]["CHD3"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt.Rows[rowcnt]["CHD3"].ToString().Trim());
                                tmpChdRate1 = dt.Rows[rowcnt]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble (dt.Rows[rowcnt]["C1_P"].ToString().Trim());
                                tmpChdRate2 = dt.Rows[rowcnt]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[rowcnt]["C1_P"].ToString().Trim());
                                tmpRoomRate0 = dt.Rows[rowcnt]["C2_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[rowcnt]["C2_P"].ToString().Trim());
                                tmpRoomRate4 = dt.Rows[rowcnt]["C3_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(dt.Rows[rowcnt]["C3_P"].ToString().Trim());
                                BkBlockInd = dt1.Rows[0]["K_IND"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt1.Rows[0]["K_IND"].ToString().Trim());

                                tmpPaymtTerm = dt.Rows[rowcnt]["P_I"].ToString().Trim();
                                tmpDate1 = dt.Rows[rowcnt]["T_DT"].ToString().Trim();

                                // tmpRate1 takes the C2_P value and tmpRate2 the C3_P value, and
                                // both are passed into the tariff call below alongside the other
                                // child prices.
                                tmpRate1 = tmpRoomRate0;
                                tmpRate2 = tmpRoomRate4;

                                // Convert.ToInt64 requires a numeric reservation number;
                                // non-numeric input throws into the rollback path. When the call
                                // returns true, the computed amounts are read from fc's
                                // properties. When it returns false, nothing is written for this
                                // row, but its key still becomes the comparison key.
                                if (fc.fnResTarCmp(Convert.ToInt64(lResNo), tmpRoomRate1, // room rate
                                                                                tmpRoomRate2, // room rate2
                                                                                tmpConvRate, // conv rate
                                                                                tmpRoomNo, // room no 
                                                                                tmpAdults1,
                                                                                tmpAdults2,
                                                                                tmpPaymtTerm,
                                                                                tmpChdRate1, // chd rate1
                                                                                tmpChdRate2, // chd rate2
                                                                                tmpChd1, // chd1
                                                                                tmpRate1, // rate 1
                                                                                tmpRate1, // rate 2
                                                                                tmpChd2, // chd 2
                                                                                tmpRoomRate4, // rate 3
                                                                                tmpRate2, // rate 4
                                                                                tmpChd3, // chd 3
                                                                                BkBlockInd, // book block
                                                                                0, // ind
                                                                                tmpDate1, // date 1
                                                                                tmpDate1, // date 3
                                                                                true,
                                                                                "1",
                                                                                false))
                                {
                                    // The reservation header's revenue breakdown is written only
                                    // from the first row's pricing. It is only written when that
                                    // first row was priced successfully.
                                    if (rowcnt == 0)
                                    {
                                        TmpStr.Clear();
                                        // Amounts are formatted with InvariantCulture so the SQL
                                        // literal always uses '.' as the decimal separator,
                                        // whatever the thread culture is.
                                        TmpStr.Append(" UPDATE FO_RESERVE SET REVENUE = " + fc.RevenueAmt.ToString(CultureInfo.InvariantCulture) + " , PKG_REV = " + fc.PackageAmt.ToString(CultureInfo.InvariantCulture) + ", ");
                                        TmpStr.Append(" EXT_REV = " + fc.ExtraRevAmt.ToString(CultureInfo.InvariantCulture) + ", RV_AMT1 = " + fc.Revenue1Amt.ToString(CultureInfo.InvariantCulture) + ", RV_AMT2 = " + fc.Revenue2Amt.ToString(CultureInfo.InvariantCulture) + ",   ");
                                        TmpStr.Append(" RV_AMT3 = " + fc.Revenue3Amt.ToString(CultureInfo.InvariantCulture) + " ,  RV_PLAN_AMT = " + fc.PlanAmt.ToString(CultureInfo.InvariantCulture) + ",  ");
                                        TmpStr.Append(" REV_UPD = @REV_UPD ");
                                        TmpStr.Append(" WHERE COMPANY_ID = @COMPANY_ID AND RESERVE_NO = @R_NO ");
                                        updCmd.CommandText = TmpStr.ToString();
                                        updCmd.ExecuteNonQuery();
                                    }
                                    room_rev = room_rev + fc.NetAmt;
                                    TmpStr.Clear();
                                    TmpStr.Append("  UPDATE AAFO0M0018 SET  REVENUE = " + fc.RevenueAmt.ToString(CultureInfo.InvariantCulture) + " , PKG_REV = " + fc.PackageAmt.ToString(CultureInfo.InvariantCulture) + " ,  EXT_REV = " + fc.ExtraRevAmt.ToString(CultureInfo.InvariantCulture) + " ,  ");
                                    TmpStr.Append(" REV_UPD = @REV_UPD  WHERE COMPANY_ID =@COMPANY_ID AND ");
                                    TmpStr.Append(" R_NO =@R_NO");
                                    // Without a date filter this UPDATE writes the same amounts to
                                    // every dated row of the reservation. The T_DT filter is
                                    // appended only for multi-rate or full reservations.
                                    if (md_irr_1_entry == true || tmp_res_full_ind == "True")
                                    {
                                        updCmd.Parameters["@T_DT"].Value = dt.Rows[rowcnt]["T_DT"].ToString().Trim();
                                        TmpStr.Append(" AND  T_Dt=@T_DT");
                                    }
                                    updCmd.CommandText = TmpStr.ToString();
                                    int ret_val = updCmd.ExecuteNonQuery();
                                    // Single-rate, non-full reservations with SendEmailInd 0 are
                                    // priced once. Net revenue is then the net amount times the
                                    // number of rows updated; for example, NetAmt 120 over 4 dated
                                    // rows gives 480, and the loop stops there.
                                    if (md_irr_1_entry == false && tmp_res_full_ind == "False" && SendEmailInd == 0)
                                    {
                                        room_rev = fc.NetAmt * ret_val;
                                        break;
                                    }
                                    

                                }

                                tmpResStatus = loadTariffStr;
                            }
                            else
                            {
                                // Reuses fc's amounts from the most recent pricing, because this
                                // row's key matched the previous row. Its net amount is added
                                // again and written to this date only.
                                room_rev = room_rev + fc.NetAmt;

                                TmpStr.Clear();
                                TmpStr.Append("  UPDATE AAFO0M0018 SET  REVENUE = " + fc.RevenueAmt.ToString(CultureInfo.InvariantCulture) + " , PKG_REV = " + fc.PackageAmt.ToString(CultureInfo.InvariantCulture) + " ,  EXT_REV = " + fc.ExtraRevAmt.ToString(CultureInfo.InvariantCulture) + " ,  ");
                                TmpStr.Append(" REV_UPD = @REV_UPD  WHERE COMPANY_ID =@COMPANY_ID AND ");
                                updCmd.Parameters["@T_DT"].Value = dt.Rows[rowcnt]["T_DT"].ToString().Trim();
                                TmpStr.Append(" R_NO =@R_NO AND  T_Dt=@T_DT ");
                                updCmd.CommandText = TmpStr.ToString();
                                updCmd.ExecuteNonQuery();

                                tmpResStatus = loadTariffStr;

                            }
                        }
                        
                        TmpStr.Clear();
                        // N_TT stores the accumulated net room revenue. It is written after the
                        // loop, in the same transaction as the row updates.
                        TmpStr.Append(" UPDATE FO_RESERVE SET N_TT  =  " + room_rev.ToString(CultureInfo.InvariantCulture) + ",");
                        TmpStr.Append(" REV_UPD = @REV_UPD ");
                        TmpStr.Append(" WHERE COMPANY_ID = @COMPANY_ID AND RESERVE_NO = @R_NO ");
                        updCmd.CommandText = TmpStr.ToString();
                        updCmd.ExecuteNonQuery();
                        // Commit happens only after the delete, every row update and the N_TT
                        // update have succeeded.
                        tran.Commit();
                    }
                    catch (Exception e)
                    {
                        // Any failure in the write phase undoes all of that phase's changes and
                        // turns the result into "Failed". The exception itself is not rethrown.
                        tran.Rollback();
                        tmp_res_full_ind = "Failed";
                    }
                    finally
                    {
                        // Disposing the connection closes it whether the transaction was committed
                        // or rolled back.
                        conn.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures before the write phase, such as the table checks, the data loads or
                // connection string parsing, also return "Failed" without rethrowing.
                tmp_res_full_ind = "Failed";
                return tmp_res_full_ind;
            }

            // Returns "True" or "False" from the table checks, or "Failed" when the write phase
            // was rolled back.
            return tmp_res_full_ind;
        }
        #endregion
    }
}
