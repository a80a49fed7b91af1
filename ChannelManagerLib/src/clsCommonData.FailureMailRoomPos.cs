/*
 * Sends failure notification mails for reservations that could not be posted, and writes
 * day-by-day rows into FO_ROOM_POS for blocks and reservations. The mail method does all its
 * lookups on one connection, builds the body with fnBuildFailureMail, then sends through either
 * CDO or System.Net.Mail. The three room-position methods read the business date from FO_CONTROL,
 * pick a start day, and loop one day at a time to build rows with Insert_DataBulk. They run every
 * statement on the caller's transaction through cmdTran, using fnTranCommand for lookups and
 * fnGetTime when a start or end time is blank.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using CommonFunction;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Mail;
using wsInit;

namespace ChannelManagerLib
{
	public partial class clsCommonData
	{
        /// <summary>
        /// Looks up SMTP settings, hotel name, room and rate type names and recipient lists, builds
        /// the subject and HTML body, then sends by the route TLS_IND selects. Returns "1" only
        /// after a send completes. Returns "0" when no To address is found or when any step throws;
        /// the exception text is kept only in a local.
        /// </summary>
        public string fnSendFailureMail(string LocConStr, string locCompanyId, string failedRsn, string AdditionalInfo, string GuestName, string RefNo, string RoomType, string CheckinDate, string OTACompName, string RateType, string CheckOutDate, string GDSName, string ResMode, string OTAChannelName, string HotelCode)
        {
            string retStatus = "0";
            string retMsg = "";
            int iIdx = 0;
            string SMTPIP = "";
            string SMTPPort = "";
            string EUser = "";
            string EPwd = "";
            int TLsInd = 0;
            string sDFFrID = "";
            string sDFCCID = "";
            string sDFTOID = "";
            string sDF_BCC = "";
            string Active = "1";
            string PermitInd = "";
            string FrEmailId = "";
            string ToEmailID = "";
            string CcEmailId = "";
            string DataMessage = "";
            string SubsSub = "";
            string RoomTypedsc = "";
            string RatePlandsc = "";
            string HotelNm = "";
            string SXML = "";
            string strSqlQry = "";
            
            try
            {


                // Single-letter modes become words for the subject; any other value passes through
                // unchanged, so "X" stays "X".
                if (ResMode == "N") ResMode = "New";
                else if(ResMode == "A") ResMode = "Modify";
                else if(ResMode == "C") ResMode = "Cancel";


                using (SqlConnection cn = new SqlConnection(LocConStr))
                {

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cn.Open();
                        cmd.Connection = cn;

                        // The same command and its growing parameter list are reused for every
                        // query below; each later query references only the parameters it needs,
                        // and @CompanyId added here serves all of them.
                        cmd.Parameters.AddWithValue("@CompanyId", locCompanyId ?? "");
                        strSqlQry = "SELECT A.SM_ID AS SMTP_IP_ADDR,A.SM_PR AS SMTP_PORT,A.ML_AT AS E_USR,A.ML_PS AS E_PWD,NULL AS A_ID,A.I_IND,B.J10_IND AS E1_IND,B.F1_IND,B.G1_IND,NULL AS Q1_IND,B.I1_IND,B.J1_IND,B.Y3_IND,ISNULL(B.K2_IND,0) AS K2_IND, NULL AS O2_IND,B.L2_IND,B.K2_IND,B.G2_IND,G22_IND,NW1_IND AS SSLIND,df_bc,A.DF_FR,ISNULL(B.S16_IND,0)AS TLS_IND,C.E_MAIL,c.COMPANY_NM FROM FO_CONTROL A (NOLOCK) LEFT OUTER JOIN FO_CONT B (NOLOCK) ON A.COMPANY_ID=B.COMPANY_ID LEFT OUTER JOIN MST_COMPANY  C (NOLOCK) ON A.COMPANY_ID=C.COMPANY_ID WHERE A.COMPANY_ID=@CompanyId";


                        cmd.CommandText = strSqlQry;

                        DataTable dt = new DataTable();

                        SqlDataReader adpt = cmd.ExecuteReader();
                        dt.Load(adpt);

                        // With no control row every SMTP value stays empty, the later send throws
                        // and "0" is returned. A control row without a FO_CONT match still yields
                        // TLS_IND 0 through ISNULL, selecting the CDO route.
                        if (dt.Rows.Count > 0)
                        {
                            // Convert.ToInt16 throws on non-numeric text, which drops straight to
                            // the outer catch and returns "0".
                            TLsInd = Convert.ToInt16(dt.Rows[0]["TLS_IND"].ToString().Trim());

                            SMTPIP = dt.Rows[0]["SMTP_IP_ADDR"].ToString().Trim();
                            SMTPPort = dt.Rows[0]["SMTP_PORT"].ToString().Trim();
                            EUser = dt.Rows[0]["E_USR"].ToString().Trim();
                            EPwd = dt.Rows[0]["E_PWD"].ToString().Trim();

                            PermitInd = dt.Rows[0]["SSLIND"].ToString().Trim();

                            FrEmailId = dt.Rows[0]["DF_FR"].ToString().Trim();

                            HotelNm = dt.Rows[0]["COMPANY_NM"].ToString().Trim();
                        }


                        cmd.Parameters.AddWithValue("@RoomType", RoomType ?? "");
                        cmd.CommandText = "SELECT ROOM_TY_NM FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID=@CompanyId AND ROOM_TY_ID=@RoomType";

                        // ExecuteScalar gives null when the room type is not found, and
                        // Convert.ToString turns that into "", so the text becomes " - (DLX)"
                        // rather than failing; a found name "Deluxe" with code "DLX" gives "Deluxe
                        // - (DLX)".
                        RoomTypedsc = Convert.ToString(cmd.ExecuteScalar()).Trim() + " - (" + RoomType + ")";

                        cmd.Parameters.AddWithValue("@RateType", RateType ?? "");
                        cmd.CommandText = "SELECT RATE_TY_NM FROM FO_ROOM_RATE_TYPE  (NOLOCK) WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateType";

                        // Same pattern as the room type: a missing rate type leaves only the
                        // bracketed code.
                        RatePlandsc = Convert.ToString(cmd.ExecuteScalar()).Trim()  + " - (" + RateType + ")";

                        // For example, GDSName "CM1" with mode "A" gives "CM1 Reservation failed
                        // in PMS  (Modify)"; the double space comes from the literal.
                        SubsSub = GDSName + " Reservation failed in PMS  (" + ResMode + ")";
                        DataMessage = fnBuildFailureMail(failedRsn, AdditionalInfo, GuestName, RefNo, RoomTypedsc, CheckinDate, HotelNm, RatePlandsc, CheckOutDate, GDSName, OTAChannelName, SubsSub);

                        // The recipient lookup has its own try. When no row matches, Rows[0]
                        // throws and all three lists stay empty. ToEmailID is then "", so no mail
                        // is sent and "0" is returned.
                        try
                        {
                            cmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
                            cmd.Parameters.AddWithValue("@GDSName", GDSName ?? "");
                            cmd.CommandText = "SELECT ISNULL(FAILED_BK_TO_EMAIL_IDS,'') AS FAILED_BK_TO_EMAIL_IDS,ISNULL(FAILED_BK_CC_EMAIL_IDS,'') AS FAILED_BK_CC_EMAIL_IDS,ISNULL(FAILED_BK_BCC_EMAIL_IDS,'') AS FAILED_BK_BCC_EMAIL_IDS FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@CompanyId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@GDSName ";

                            adpt = cmd.ExecuteReader();
                            DataTable datset1 = new DataTable();

                            datset1.Load(adpt);

                            ToEmailID = datset1.Rows[0]["FAILED_BK_TO_EMAIL_IDS"].ToString().Trim();
                            CcEmailId = datset1.Rows[0]["FAILED_BK_CC_EMAIL_IDS"].ToString().Trim();
                            sDF_BCC = datset1.Rows[0]["FAILED_BK_BCC_EMAIL_IDS"].ToString().Trim();
                        }
                        catch (Exception EX)
                        {
                        }
                        cn.Close();
                    }
                }


                // Mail is attempted only when a To list was found; CC or BCC addresses alone do
                // not trigger a send.
                if (ToEmailID != "")
                {
                    // TLS_IND 0 selects the CDO COM route; any other value selects System.Net.Mail
                    // with SSL forced on.
                    if (TLsInd.ToString().Trim() == "0")
                    {
                        int Way = 0;
                        string Dirpath = "";
                        string[] szSplit = System.AppDomain.CurrentDomain.BaseDirectory.Split('\\');
                        for (int i = 0; i <= szSplit.Length - 2; i++)
                        {
                            if (i == 0) Dirpath = szSplit[i];
                            else Dirpath = Dirpath + "\\" + szSplit[i];
                        }
                        Way++;

                        ADODB.Field cdoSendUsingMethod;
                        ADODB.Field cdoSMTPServer;
                        ADODB.Field cdoSMTPServerPort;
                        ADODB.Field cdoSMTPAuthenticate;
                        ADODB.Field cdoSendUserName;
                        ADODB.Field cdoSendPassword;
                        ADODB.Field cdoSMTPUseSSL;

                        CDO.Configuration iConfg;
                        iConfg = new CDO.Configuration();
                        //'Set the configuration source to send the email using the SMTP NetWork
                        cdoSMTPServer = iConfg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"];
                        // Each configuration field is fetched by its CDO schema name and assigned.
                        // The loop further down assigns the same values again by walking the
                        // Fields collection.
                        cdoSMTPServer.Value = SMTPIP.ToString().Trim();

                        cdoSendUsingMethod = iConfg.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"];
                        cdoSendUsingMethod.Value = 2;

                        cdoSMTPServerPort = iConfg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"];
                        cdoSMTPServerPort.Value = SMTPPort.ToString().Trim();


                        cdoSendUserName = iConfg.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"];

                        cdoSendUserName.Value = EUser.ToString().Trim();


                        cdoSendPassword = iConfg.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"];
                        cdoSendPassword.Value = EPwd.ToString().Trim();


                        cdoSMTPUseSSL = iConfg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"];
                        // Active is set to "1" at the top and never changed, so SMTP
                        // authentication with EUser and EPwd is switched on here.
                        if (Active.ToString().Trim() == "1")
                        {
                            cdoSMTPAuthenticate = iConfg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"];
                            cdoSMTPAuthenticate.Value = 1;
                        }
                        else
                        {
                            cdoSMTPAuthenticate = iConfg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"];
                            cdoSMTPAuthenticate.Value = 0;
                        }


                        // SSLIND "1" from the control row turns SSL on for CDO; any other value,
                        // including empty when there is no row, turns it off.
                        if (PermitInd.ToString().Trim() == "1")
                            cdoSMTPUseSSL.Value = true;
                        else cdoSMTPUseSSL.Value = false;

                        int Cnt = iConfg.Fields.Count;


                        // Walks every configuration field and reassigns the same values by name;
                        // fields not named in the switch keep whatever they already hold.
                        for (iIdx = 0; iIdx < Cnt; iIdx++)
                        {
                            switch (iConfg.Fields[iIdx].Name)
                            {
                                case "http://schemas.microsoft.com/cdo/configuration/smtpserver":
                                    iConfg.Fields[iIdx].Value = SMTPIP.ToString().Trim();
                                    break;
                                case "http://schemas.microsoft.com/cdo/configuration/sendusing":
                                    iConfg.Fields[iIdx].Value = 2;
                                    break;
                                case "http://schemas.microsoft.com/cdo/configuration/sendusername":
                                    iConfg.Fields[iIdx].Value = EUser.ToString().Trim();
                                    break;
                                case "http://schemas.microsoft.com/cdo/configuration/sendpassword":
                                    iConfg.Fields[iIdx].Value = EPwd.ToString().Trim();
                                    break;
                                case "http://schemas.microsoft.com/cdo/configuration/smtpserverport":
                                    iConfg.Fields[iIdx].Value = SMTPPort.ToString().Trim();
                                    break;
                                case "http://schemas.microsoft.com/cdo/configuration/smtpusessl":
                                    if (PermitInd.ToString().Trim() == "1")
                                        iConfg.Fields[iIdx].Value = true;
                                    else iConfg.Fields[iIdx].Value = false;

                                    break;
                            }
                        }


                        // Commits the field changes to the configuration object before it is
                        // attached to the message.
                        iConfg.Fields.Update();



                        CDO.Message iMsg = new CDO.MessageClass();
                        iMsg.Configuration = iConfg;
                        iMsg.MimeFormatted = true;
                        iMsg.From = FrEmailId.ToString().Trim();
                        iMsg.To = ToEmailID.ToString().Trim();
                        iMsg.Subject = SubsSub.ToString().Trim();

                        // CC and BCC are set only when non-empty and are passed as the stored
                        // strings, unchanged.
                        if (CcEmailId.ToString().Trim() != "")
                        {
                            iMsg.CC = CcEmailId.ToString().Trim();
                        }
                        if (sDF_BCC != "")
                        {
                            iMsg.BCC = sDF_BCC;
                        }
                        iMsg.HTMLBody = DataMessage;
                        iMsg.Send();

                        // Reached only when Send returns without throwing.
                        retStatus = "1";

                    }
                    else
                    {
                        // The MailMessage constructor parses both addresses, so an empty or
                        // malformed From or To address throws here and the method returns "0".
                        MailMessage mailMsg = new MailMessage((FrEmailId.ToString().Trim()), ToEmailID.ToString().Trim());


                        mailMsg.Subject = SubsSub.ToString().Trim();

                        if (CcEmailId != "")
                        {
                            // MailAddressCollection.Add(string) accepts a comma-separated list, so
                            // the stored CC text can hold several addresses.
                            mailMsg.CC.Add(CcEmailId);
                        }

                        mailMsg.Attachments.Clear();

                        // The body goes in as an HTML alternate view with no explicit encoding,
                        // alongside IsBodyHtml.
                        AlternateView avHtml = AlternateView.CreateAlternateViewFromString(DataMessage, null, "text/html");

                        mailMsg.AlternateViews.Add(avHtml);


                        mailMsg.IsBodyHtml = true;

                        SmtpClient smtp = new SmtpClient(SMTPIP.ToString().Trim());
                        // An empty or non-numeric port throws here, and the method returns "0".
                        smtp.Port = Convert.ToInt32(SMTPPort.ToString().Trim());
                        smtp.Credentials = new NetworkCredential(EUser.ToString().Trim(), EPwd.ToString().Trim());
                        smtp.EnableSsl = true;
                        // ServicePointManager settings are process-wide, so this protocol list and
                        // the certificate callback below also apply to later connections elsewhere
                        // in the process. The first assignment is replaced at once by the combined
                        // Tls, Tls11 and Tls12 value.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                       SecurityProtocolType.Tls11 |
                                                       SecurityProtocolType.Tls12;
                        ServicePointManager.ServerCertificateValidationCallback =
                                    delegate(Object s, X509Certificate certificate, X509Chain chain,
                                        SslPolicyErrors sslPolicyErrors)
                                    {
                                        // A server certificate is accepted only when the platform
                                        // reports no SSL policy errors.
                                        return sslPolicyErrors == SslPolicyErrors.None;
                                    };


                        smtp.Send(mailMsg);

                        retStatus = "1";

                    }
                }

            }
            catch (Exception ex)
            {

                // Failures from the lookups, CDO or SmtpClient all end here, and the caller sees
                // only "0".
                retStatus = "0";
                retMsg = ex.ToString();
               
            }

            return retStatus;
        }

        /// <summary>
        /// Inside the caller's transaction, deletes the block's existing rows, then writes one
        /// FO_ROOM_POS row per day and executes each insert at once. ROOM_RESERVE_NO gets
        /// BlockNumber and REG_BLOCK_NO gets cRoomReserveNo, the same pairing the delete filters
        /// on. Returns false when there is no business date; any error is rethrown as a new
        /// Exception carrying the message and stack text.
        /// </summary>
        public bool fnFORoomPosCreateAgnstBlkReverseEntry(string crCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt,
		 	 short	cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo,
		 	 string cTrnInd, string cStartTm, string cEndTm, string cWLInd, SqlCommand cmdTran,long BlockNumber,string crConString)
		{
			bool functionReturnValue = false;
			functionReturnValue = true;

			DateTime cDt;
			string cCurDt;
			string cTm1 = string.Empty;
			string cTm2 = string.Empty;
			string cInOutInd = string.Empty;
			short cTrnIndNo = 0;
			string cStartTmNo = string.Empty;
			string cEndTmNo = string.Empty;
			string SrNo = string.Empty;
			string cCurSrNo = string.Empty;
			short cCurSRNoNo = 0;
			string cWL = "NULL";
			try
			{
				// Style 111 returns yyyy/mm/dd text for Convert.ToDateTime. An empty result,
				// meaning no control row, returns false before anything is deleted or written.
				string strSQLQuery = "SELECT CONVERT(VARCHAR, CUR_DT,111) FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID = @CompanyId";
				string sCurDate;
				using (SqlCommand cmdQry = fnTranCommand(cmdTran, strSQLQuery))
				{
					cmdQry.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
					sCurDate = Convert.ToString(cmdQry.ExecuteScalar());
				}
				DateTime cCurrDate = default(DateTime);
				if (sCurDate != "")
				{
					cCurrDate = Convert.ToDateTime(sCurDate);
				}
				else
				{
					return false;
				}
				// The start day is cFromDt only when it rounds to at least one day after the
				// business date. With business date the 10th, cFromDt the 12th gives 2 and starts
				// on the 12th. A cFromDt on the 10th or earlier starts on the 10th, so days before
				// the business date are not written.
				TimeSpan tsFromCur = cFromDt - cCurrDate;
				if (Convert.ToInt32(tsFromCur.TotalDays) > 0)
				{
					cDt = cFromDt;
				}
				else
				{
					cDt = cCurrDate;
				}
				String sqlstrSQLInsert = "";
				int cRecCount = 0;

				Hashtable htbl = null;

				// Clears rows for this block number, room type and status with Trn_Ind 6, matching
				// reg_block_no against cRoomReserveNo, before the loop writes new ones.
				strSQLQuery = "Delete From FO_ROOM_POS Where Company_Id = @CompanyId  And Room_Ty_Id = @RoomType And Status_Ind = @Status And Room_Reserve_No = " + BlockNumber + " And Trn_Ind = 6 and reg_block_no=@RegBlockNo";

				using (SqlCommand cmdQry = fnTranCommand(cmdTran, strSQLQuery))
				{
					cmdQry.Parameters.AddWithValue("@CompanyId", crCompanyID);
					cmdQry.Parameters.AddWithValue("@RoomType", cRoomType.Trim());
					cmdQry.Parameters.AddWithValue("@Status", cStatus);
					cmdQry.Parameters.AddWithValue("@RegBlockNo", cRoomReserveNo.Trim());
					cmdQry.ExecuteNonQuery();
				}

				// The do-while runs while the counter is below the total. A start on the 10th with
				// cToDt on the 12th writes rows for the 10th and 11th only. A zero or negative
				// span still writes one row, for the start day.
				TimeSpan tsDays = cToDt - cDt;
				int iTotDays = Convert.ToInt32(tsDays.TotalDays.ToString().Replace('-', ' '));
				int inttotdays = 0;
				do
				{
					// Full DateTime text is compared, so only a day equal to cFromDt in both date
					// and time takes cStartTm, and every other day gets "00:00". When the start
					// was moved up to the business date, no day matches. The end time follows the
					// same rule against cToDt with "23:59".
					if (cFromDt.ToString().Trim() != cDt.ToString().Trim())
						cTm1 = "00:00";
					else
						cTm1 = cStartTm.Trim();

					if (cToDt.ToString().Trim() != cDt.ToString().Trim())
						cTm2 = "23:59";
					else
						cTm2 = cEndTm.Trim();

					// An empty cTrnInd defaults to 1; non-numeric text throws and is rethrown by
					// the catch.
					if (cTrnInd.Trim() != "")
						cTrnIndNo = Convert.ToInt16(cTrnInd);
					else
						cTrnIndNo = 1;


					// cTm1 is blank only on the cFromDt day with a blank cStartTm, and then the
					// time comes from fnGetTime. Colons become dots, so "14:30" is stored as
					// "14.30".
					if (cTm1.Trim() != "")
						cStartTmNo = cTm1.Replace(":", ".");
					else
						cStartTmNo = fnGetTime(cmdTran, crCompanyID,crConString).ToString().Replace(":", ".");

					if (cTm2.Trim() != "")
						cEndTmNo = cTm2.Replace(":", ".");
					else
						cEndTmNo = fnGetTime(cmdTran, crCompanyID,crConString).ToString().Replace(":", ".");

					// SR_NO per date is the highest Sr_No among status 'A', Trn_Ind 6 rows for
					// this block and room type, plus one. With none found, "" becomes "0" and then
					// 1. Values past 32766 overflow Int16 and throw.
					strSQLQuery = "Select Max(Sr_No) From FO_ROOM_POS (NOLOCK) Where Company_Id = @CompanyId And Status_Dt = '" + csDate.wFormatDate(cDt, csDate.wDateFormat.dsDate_YMD) + "' And Room_Ty_Id = @RoomType And Status_Ind = 'A' And Room_Reserve_No = '" + BlockNumber + "' And Trn_Ind = 6";
					using (SqlCommand cmdQry = fnTranCommand(cmdTran, strSQLQuery))
					{
						cmdQry.Parameters.AddWithValue("@CompanyId", crCompanyID);
						cmdQry.Parameters.AddWithValue("@RoomType", cRoomType.Trim());
						cCurSrNo = Convert.ToString(cmdQry.ExecuteScalar());
					}
					if (cCurSrNo.Trim() == "")
						cCurSrNo = "0";

					cCurSrNo = Convert.ToString(Convert.ToInt16(cCurSrNo) + 1);

					if (cCurSrNo.Trim() != "")
						cCurSRNoNo = Convert.ToInt16(cCurSrNo);
					else
						cCurSRNoNo = 0;

					// The W_IND entry is the literal text "NULL" on every day in this method.
					cWL = "NULL";

					// A fresh table is built per day. Its keys are FO_ROOM_POS column names, some
					// with a '#' prefix, and it goes to Insert_DataBulk, which returns the
					// statement text.
					htbl = new Hashtable();
					htbl.Add("COMPANY_ID", crCompanyID);

					htbl.Add("STATUS_DT", csDate.wFormatDate(cDt, csDate.wDateFormat.dsDate_YMD));
					htbl.Add("ROOM_TY_ID", cRoomType.Trim());
					htbl.Add("STATUS_IND", cStatus.Trim());
					htbl.Add("ROOM_RESERVE_NO", BlockNumber);
					htbl.Add("#ROOMS", cRooms.ToString().Trim());
					htbl.Add("#TRN_IND", cTrnIndNo);
					htbl.Add("IN_OUT_IND",  cInOutInd);
					htbl.Add("#REG_BLOCK_NO", cRoomReserveNo.Trim());
					htbl.Add("#START_TM", cStartTmNo);
					htbl.Add("#END_TM", cEndTmNo);
					htbl.Add("SR_NO", cCurSRNoNo);
					htbl.Add("#W_IND", cWL);

					// The text passed in is empty each time, so every day's insert runs on its own
					// through cmdTran, inside the caller's transaction.
					sqlstrSQLInsert = Insert_DataBulk("FO_ROOM_POS", htbl, sqlstrSQLInsert);

					cmdTran.CommandText = sqlstrSQLInsert;
					cmdTran.ExecuteNonQuery();
					sqlstrSQLInsert = "";
					cDt = cDt.AddDays(1);
					cRecCount = cRecCount + 1;
					inttotdays = inttotdays + 1;
				} while (!(inttotdays >= tsDays.TotalDays));
				return functionReturnValue;
			}
			catch (Exception wex)
			{
				throw new System.Exception(wex.Message + wex.StackTrace);
			}
		}
		
		/// <summary>
		/// Uses the same start-day, time and SR_NO rules as the reverse entry, but deletes nothing
		/// first. ROOM_RESERVE_NO gets cRoomReserveNo and REG_BLOCK_NO gets cRegBlockNo, and cWLInd
		/// is remapped. Insert text from Insert_DataBulk is accumulated and executed in batches
		/// through cmdTran.
		/// </summary>
		public bool fnFORoomPosCreateAgnstBlkNew(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt,
			short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo,
			string cTrnInd, string cStartTm, string cEndTm, string cWLInd, SqlCommand cmdTran,string crConStr)
		{
			bool functionReturnValue = false;
			functionReturnValue = true;

			DateTime cDt;
			string cCurDt;
			string cTm1 = string.Empty;
			string cTm2 = string.Empty;
			string cInOutInd = string.Empty;
			short cTrnIndNo = 0;
			string cStartTmNo = string.Empty;
			string cEndTmNo = string.Empty;
			string SrNo = string.Empty;
		    string cCurSrNo ;
			short cCurSRNoNo = 0;
			string cWL = "NULL";
			try
			{
				// An empty business date, meaning no control row, returns false before any row is
				// written.
				string strSQLQuery = "SELECT CONVERT(VARCHAR, CUR_DT,111) FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID = @CompanyId";
				string sCurDate;
				using (SqlCommand cmdQry = fnTranCommand(cmdTran, strSQLQuery))
				{
					cmdQry.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
					sCurDate = Convert.ToString(cmdQry.ExecuteScalar());
				}
				DateTime cCurrDate = default(DateTime);
				if (sCurDate != "")
				{
					cCurrDate = Convert.ToDateTime(sCurDate);
				}
				else
				{
					return false;
				}
				TimeSpan tsFromCur = cFromDt - cCurrDate;
				if (Convert.ToInt32(tsFromCur.TotalDays) > 0)
				{
					cDt = cFromDt;
				}
				else
				{
					cDt = cCurrDate;
				}
				String sqlstrSQLInsert = "";
				int cRecCount = 0;

				Hashtable htbl = null;

				// As in the reverse entry, the loop stops before the total. A span of the 10th to
				// the 12th writes the 10th and 11th, and a zero or negative span writes one row.
				TimeSpan tsDays = cToDt - cDt;
				int iTotDays = Convert.ToInt32(tsDays.TotalDays.ToString().Replace('-', ' '));
				int inttotdays = 0;
				do
				{
					if (cFromDt.ToString().Trim() != cDt.ToString().Trim())
						cTm1 = "00:00";
					else
						cTm1 = cStartTm.Trim();

					if (cToDt.ToString().Trim() != cDt.ToString().Trim())
						cTm2 = "23:59";
					else
						cTm2 = cEndTm.Trim();

					if (cTrnInd.Trim() != "")
						cTrnIndNo = Convert.ToInt16(cTrnInd);
					else
						cTrnIndNo = 1;

					if (cTm1.Trim() != "")
						cStartTmNo = cTm1.Replace(":", ".");
					else
						cStartTmNo = fnGetTime(cmdTran, cCompanyID,crConStr).ToString().Replace(":", ".");

					if (cTm2.Trim() != "")
						cEndTmNo = cTm2.Replace(":", ".");
					else
						cEndTmNo = fnGetTime(cmdTran, cCompanyID,crConStr).ToString().Replace(":", ".");

					// Unlike the reverse entry, the reserve number is bound as a parameter from
					// cRoomReserveNo rather than taken from a block number.
					strSQLQuery = "Select Max(Sr_No) From FO_ROOM_POS (NOLOCK) Where Company_Id = @CompanyId And Status_Dt = '" + csDate.wFormatDate(cDt, csDate.wDateFormat.dsDate_YMD) + "' And Room_Ty_Id = @RoomType And Status_Ind = 'A' And Room_Reserve_No = @ReserveNo And Trn_Ind = 6";
					using (SqlCommand cmdQry = fnTranCommand(cmdTran, strSQLQuery))
					{
						cmdQry.Parameters.AddWithValue("@CompanyId", cCompanyID);
						cmdQry.Parameters.AddWithValue("@RoomType", cRoomType.Trim());
						cmdQry.Parameters.AddWithValue("@ReserveNo", cRoomReserveNo.Trim());
						cCurSrNo = Convert.ToString(cmdQry.ExecuteScalar());
					}
					if (cCurSrNo.Trim() == "")
						cCurSrNo = "0";

					cCurSrNo = Convert.ToString(Convert.ToInt16(cCurSrNo) + 1);

					if (cCurSrNo.Trim() != "")
						cCurSRNoNo = Convert.ToInt16(cCurSrNo);
					else
						cCurSRNoNo = 0;
					// "7" becomes "1", "6" becomes "2", and "5" becomes empty, which then stores
					// the literal "NULL"; other values pass through. The parameter itself is
					// rewritten, so later days see the mapped value, which none of these checks
					// match again.
					if (cWLInd == "7") cWLInd = "1";
					if (cWLInd == "6") cWLInd = "2";
					if (cWLInd == "5") cWLInd = "";
					if (cWLInd.Trim() != "")
						cWL =  cWLInd.ToString();
					else
						cWL = "NULL";

					htbl = new Hashtable();
					htbl.Add("COMPANY_ID", cCompanyID);
					
					htbl.Add("STATUS_DT", csDate.wFormatDate(cDt, csDate.wDateFormat.dsDate_YMD));
					htbl.Add("ROOM_TY_ID", cRoomType.Trim());
					htbl.Add("STATUS_IND", cStatus.Trim());
					htbl.Add("ROOM_RESERVE_NO", cRoomReserveNo.Trim());
					htbl.Add("#ROOMS", cRooms.ToString().Trim());
					htbl.Add("#TRN_IND", cTrnIndNo);
					htbl.Add("IN_OUT_IND",  cInOutInd);
					htbl.Add("#REG_BLOCK_NO", cRegBlockNo.ToString().Trim());
					htbl.Add("#START_TM", cStartTmNo);
					htbl.Add("#END_TM", cEndTmNo);
					htbl.Add("SR_NO", cCurSRNoNo);
					htbl.Add("#W_IND", cWL);

					sqlstrSQLInsert = Insert_DataBulk("FO_ROOM_POS", htbl, sqlstrSQLInsert);

					// Executes the accumulated text when cRecCount reaches 100 or on the last day.
					// With a 2-day span, day 0 gives 1 >= 2, false, and day 1 gives 2 >= 2, true,
					// so both inserts run in one command. cRecCount starts at 0 and is reset to 0
					// before its increment, so the first batch holds 101 rows and later batches
					// 100.
					if (cRecCount == 100 || inttotdays + 1 >= tsDays.TotalDays)
					{
						string sBatchSql = "";
							sBatchSql = sqlstrSQLInsert + ";";

						if (sBatchSql != "")
						{
							cmdTran.CommandText = sBatchSql;
							cmdTran.ExecuteNonQuery();
						}
						cRecCount = 0;
						sqlstrSQLInsert = "";
					}
					cDt = cDt.AddDays(1);
					cRecCount = cRecCount + 1;
					inttotdays = inttotdays + 1;
				} while (!(inttotdays >= tsDays.TotalDays));
				return functionReturnValue;
			}
			catch (Exception wex)
			{
				throw new System.Exception(wex.Message + wex.StackTrace);
			}
		}

        /// <summary>
        /// Creates a new command on the caller's connection and transaction with the same timeout,
        /// so lookups see uncommitted rows from that transaction. Callers wrap it in using blocks
        /// to dispose it.
        /// </summary>
        private SqlCommand fnTranCommand(SqlCommand cmdTran, string strSql)
        {
            SqlCommand cmd = new SqlCommand(strSql, cmdTran.Connection, cmdTran.Transaction);
            cmd.CommandTimeout = cmdTran.CommandTimeout;
            return cmd;
        }

        /// <summary>
        /// Gets the company's GMT-adjusted time string and the SQL time expression from fnGetGMT,
        /// then evaluates that expression with SELECT on cmdTran and drops the last three
        /// characters. This overwrites cmdTran.CommandText, which is why each loop sets CommandText
        /// again just before its insert. A result shorter than three characters makes Remove throw.
        /// </summary>
        private string fnGetTime(SqlCommand cmdTran, string crCompanyID,string crConString)
        {
            string strTime = "";
            GreenwichMeanTime objGMT = new GreenwichMeanTime();
            strTime = objGMT.fnGetGMTTime(crCompanyID, crConString, "1");
            DateTime strGMTtime;
            string strPropTme = "";
            string StrGMT = objGMT.fnGetGMT(GreenwichMeanTime.wGMT.dsTimeIN12Hrs, strTime, ref strPropTme);

            cmdTran.CommandText = "SELECT " + StrGMT;

            string strGtime = Convert.ToString(cmdTran.ExecuteScalar());
            strGtime = strGtime.Remove(strGtime.Length - 3);
            return strGtime;
        }
		
		/// <summary>
		/// Works like the block methods, except that it reads the business date with style 103
		/// (dd/mm/yyyy) through csDate.wFormatDate and sets IN_OUT_IND from status and day
		/// position. It chooses SR_NO by cTrnInd, does not remap cWLInd, and includes the end day.
		/// </summary>
		public bool fnRoomPosCreate(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt,
		 	 short	cRooms, string cRoomType, string cRoomReserveNo, int cRegBlockNo,
		 	 string cTrnInd, string cStartTm, string cEndTm, string cSrNo, string cWLInd, SqlCommand cmdTran,string crConStr)
		{
			bool functionReturnValue = false;
			functionReturnValue = true;

			DateTime cDt;
			string cCurDt;
			string cTm1 = string.Empty;
			string cTm2 = string.Empty;
			string cInOutInd = string.Empty;
			short cTrnIndNo = 0;
			string cStartTmNo = string.Empty;
			string cEndTmNo = string.Empty;
			string SrNo = string.Empty;
		    string cCurSrNo = "";
			short cCurSRNoNo = 0;
			string cWL = "NULL";
			try
			{
				string strSQLQuery = "SELECT CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID = @CompanyId";
				string sCurDate;
				using (SqlCommand cmdQry = fnTranCommand(cmdTran, strSQLQuery))
				{
					cmdQry.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
					sCurDate = Convert.ToString(cmdQry.ExecuteScalar());
				}
				DateTime cCurrDate = default(DateTime);
				if (sCurDate != "")
				{
					cCurrDate = csDate.wFormatDate( sCurDate);
				}
				else
				{
					return false;
				}
				TimeSpan tsFromCur = cFromDt - cCurrDate;
				if (Convert.ToInt32(tsFromCur.TotalDays) > 0)
				{
					cDt = cFromDt;
				}
				else
				{
					cDt = cCurrDate;
				}
				// The loop runs while the counter is at or below the total, so the 10th to the
				// 12th writes three rows: the 10th, 11th and 12th.
				TimeSpan tsDays = cToDt - cDt;
				int iTotDays = Convert.ToInt32(tsDays.TotalDays.ToString().Replace('-', ' '));
				String sqlstrSQLInsert = "";
				int cRecCount = 0;

				Hashtable htbl = null;

				int inttotdays = 0;
				do
				{
					if (cFromDt.ToString().Trim() != cDt.ToString().Trim())
						cTm1 = "00:00";
					else
						cTm1 = cStartTm.Trim();

					if (cToDt.ToString().Trim() != cDt.ToString().Trim())
						cTm2 = "23:59";
					else
						cTm2 = cEndTm.Trim();

					if (cTrnInd.Trim() != "")
						cTrnIndNo = Convert.ToInt16(cTrnInd);
					else
						cTrnIndNo = 1;

					// For status "A", a single-day range gives "B"; otherwise the cFromDt day
					// gives "I", the cToDt day "O", and other days a space. For status "B", only
					// the cToDt day gets "O". Full DateTime equality is used, so a start moved up
					// to the business date never gets "I".
					switch (cStatus.ToUpper().Trim())
					{
						case "A":
							if (cFromDt == cToDt)
							{
								cInOutInd = "B";
							}
							else
							{
								if (cDt == cFromDt)
									cInOutInd = "I";
								else if (cDt == cToDt)
									cInOutInd = "O";
								else
									cInOutInd = " ";
							}
							break;
						case "B":
							if (cDt == cToDt)
								cInOutInd = "O";
							else
								cInOutInd = " ";
							break;
						default:
							cInOutInd = " ";
							break;
					}

					if (cTm1.Trim() != "")
						cStartTmNo = cTm1.Replace(":", ".");
					else
						cStartTmNo = fnGetTime(cmdTran, cCompanyID,crConStr).ToString().Replace(":", ".");

					if (cTm2.Trim() != "")
						cEndTmNo = cTm2.Replace(":", ".");
					else
						cEndTmNo = fnGetTime(cmdTran, cCompanyID,crConStr).ToString().Replace(":", ".");

					// cTrnInd "2" reuses the caller's cSrNo on every day, and an empty cSrNo
					// becomes 0 below. "4" takes the day's highest Sr_No plus one for the same
					// status, reserve number and Trn_Ind 4. Any other value stores 0.
					if (cTrnInd.Trim() == "2")
					{
						cCurSrNo = cSrNo.ToString();
					}
					else if (cTrnInd.Trim() == "4")
					{
						strSQLQuery = "Select Max(Sr_No) From FO_ROOM_POS (NOLOCK) Where Company_Id = @CompanyId And Status_Dt = '" + csDate.wFormatDate(cDt, csDate.wDateFormat.dsDate_YMD) + "' And Room_Ty_Id = @RoomType And Status_Ind = @Status And Room_Reserve_No = @ReserveNo And Trn_Ind = " + Convert.ToInt16(cTrnInd);
						using (SqlCommand cmdQry = fnTranCommand(cmdTran, strSQLQuery))
						{
							cmdQry.Parameters.AddWithValue("@CompanyId", cCompanyID);
							cmdQry.Parameters.AddWithValue("@RoomType", cRoomType.Trim());
							cmdQry.Parameters.AddWithValue("@Status", cStatus.Trim());
							cmdQry.Parameters.AddWithValue("@ReserveNo", cRoomReserveNo.Trim());
							cCurSrNo = Convert.ToString(cmdQry.ExecuteScalar());
						}
						if (cCurSrNo.Trim() == "")
							cCurSrNo = "0";

						cCurSrNo = Convert.ToString(Convert.ToInt16(cCurSrNo) + 1);
					}
					else
					{
						cCurSrNo = "0";
					}
					if (cCurSrNo.Trim() != "")
						cCurSRNoNo = Convert.ToInt16(cCurSrNo);
					else
						cCurSRNoNo = 0;

					// Non-empty cWLInd is stored as given; empty stores the literal "NULL".
					if (cWLInd.Trim() != "")
						cWL = cWLInd.ToString();
					else
						cWL = "NULL";

					htbl = new Hashtable();
					htbl.Add("COMPANY_ID", cCompanyID);
						
					htbl.Add("STATUS_DT", csDate.wFormatDate(cDt, csDate.wDateFormat.dsDate_YMD));
					htbl.Add("ROOM_TY_ID", cRoomType.Trim());
					htbl.Add("STATUS_IND", cStatus.Trim());
					htbl.Add("ROOM_RESERVE_NO", cRoomReserveNo.Trim());
					htbl.Add("#ROOMS", cRooms.ToString().Trim());
					htbl.Add("#TRN_IND", cTrnIndNo);
					htbl.Add("IN_OUT_IND",  cInOutInd);
					htbl.Add("#REG_BLOCK_NO", cRegBlockNo.ToString().Trim());
					htbl.Add("#START_TM", cStartTmNo);
					htbl.Add("#END_TM", cEndTmNo);
					htbl.Add("SR_NO", cCurSRNoNo);
					htbl.Add("#W_IND", cWL);
					
					sqlstrSQLInsert = Insert_DataBulk("FO_ROOM_POS", htbl, sqlstrSQLInsert);
					
					// Flushes at cRecCount 100 or when the counter equals TotalDays. For the 10th
					// to the 12th, TotalDays is 2 and the third row, at counter 2, triggers the
					// final execute with all three inserts.
					if (cRecCount == 100 || tsDays.TotalDays == inttotdays)
					{
						string sBatchSql = "";
						sBatchSql = sqlstrSQLInsert + ";";
						if (sBatchSql != "")
						{
							cmdTran.CommandText = sBatchSql;
							cmdTran.ExecuteNonQuery();
						}
						cRecCount = 0;
						sqlstrSQLInsert = "";
					}

					cDt = cDt.AddDays(1);
					cRecCount = cRecCount + 1;
					inttotdays = inttotdays + 1;
				} while (inttotdays <= tsDays.TotalDays);
				return functionReturnValue;
			}
			catch (Exception wex)
			{
				throw new System.Exception(wex.Message + wex.StackTrace);
			}
		}
	}
}
