/*
 * Keeps a booker record in step with the incoming reservation and emails a booking notice built
 * from the stored reservation. CREATEBOOKER turns the booker's country into an id and looks for an
 * existing booker of the company by upper-cased first and last name. It then updates that row or
 * inserts a new one under the next free id, and leaves the id in bkrId. fnCallMail reads the guest
 * address and SMTP settings from the database and has BuilMailContent return the HTML body plus
 * the subject pieces through ref parameters. It then sends through CDO or System.Net.Mail
 * depending on a company flag, and both methods reuse the caller's SqlCommand, layering or
 * clearing its parameters between queries.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Text;
using CommonFunction;
using CDO;
using ADODB;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Writes the current crResBooker into AAFO0M0033 and sets bkrId to that booker's id, so
        /// code that runs after this call can refer to the booker row. Every query here runs on the
        /// supplied command, which is left with no parameters on return.
        /// </summary>
        protected void CREATEBOOKER(SqlCommand sCmd, GreenwichMeanTime objGlobTime)
        {
            // Country id for CT_ID; it falls back to wsGcntr when the booker gives no country or
            // the lookup finds no row.
            string sBKCtny = "";
            string Dend = "";
            // The company's current time is fetched first and passed to fnGetGMT in local mode;
            // the resulting curENow is pasted straight into the SQL text for U_DT and C_DT, so it
            // must already be a value SQL Server accepts there.
            string DNow = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
            string curENow = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.GMT_LOCAL, DNow, ref Dend);

            if (crResBooker.bkCountry != null)
            {
                if (crResBooker.bkCountry.Trim() != "")
                {
                    // The trimmed length picks the lookup column: "IN" (2 characters) is matched
                    // against ISO_CD2, "IND" (3) against ISO_CD3, and anything else, such as
                    // "India", against COUNTRY_NM.
                    int l = crResBooker.bkCountry.Trim().Length;
                    if (l == 2)
                        crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD2=@Country";
                    else if (l == 3)
                        crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD3=@Country";
                    else
                        crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE COUNTRY_NM=@Country";

                    sCmd.CommandText = crSql;
                    sCmd.Parameters.Clear();
                    sCmd.Parameters.AddWithValue("@Country", crResBooker.bkCountry.Trim());
                    // ExecuteScalar returns null when no country row matches, and the
                    // null-coalescing then substitutes wsGcntr.
                    sBKCtny = Convert.ToString(sCmd.ExecuteScalar() ?? wsGcntr);
                }
                else
                    sBKCtny = wsGcntr;
            }
            else
                sBKCtny = wsGcntr;

            // Names are compared case-insensitively by upper-casing both sides. bkFirstName and
            // bkLastName must be non-null, or ToUpper throws before the query runs. When several
            // rows share the name, only the first is used.
            crSql = "SELECT *"
                      + " FROM AAFO0M0033"
                      + " WHERE COMPANY_ID=@CompanyId AND UPPER(BK_NM1)=@BkNm1 AND UPPER(BK_NM2)=@BkNm2";

            sCmd.CommandText = crSql;
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@BkNm1", crResBooker.bkFirstName.ToUpper());
            sCmd.Parameters.AddWithValue("@BkNm2", crResBooker.bkLastName.ToUpper());
            // Loading the reader into a DataTable reads the whole result before the same command
            // is reused for the update or insert.
            SqlDataReader sdrd = sCmd.ExecuteReader();
            DataTable dt = new DataTable();
            dt.Load(sdrd);

            // Parameters are not cleared after this lookup, so @CompanyId, @BkNm1 and @BkNm2 stay
            // bound and are reused by the UPDATE or INSERT below; this is why the stored names end
            // up upper-cased.
            if (dt.Rows.Count != 0)
            {
                // A booker was found: its BK_ID becomes bkrId, and the UPDATE below overwrites
                // every column from the incoming booker, writing NULL where the new value is
                // empty.
                bkrId = Convert.ToInt32(dt.Rows[0]["BK_ID"].ToString().Trim());

                var ProfS = new StringBuilder();
                ProfS.Append("UPDATE AAFO0M0033 SET ");
                // An empty first name writes NULL to BK_NM1. Otherwise LEFT(...,25) keeps at most
                // 25 characters, so a 30-character name is stored as its first 25.
                if (crResBooker.bkFirstName != "")
                    ProfS.Append(" BK_NM1=LEFT(@BkNm1,25),");
                else
                    ProfS.Append(" BK_NM1=NULL,");

                if (crResBooker.bkLastName != "")
                    ProfS.Append(" BK_NM2=LEFT(@BkNm2,25),");
                else
                    ProfS.Append(" BK_NM2=NULL,");

                // Phone and email are tested for null as well as empty, and either case writes
                // NULL; kept values are cut to 40 characters.
                if (crResBooker.bkTelOff != "" && crResBooker.bkTelOff != null)
                    ProfS.Append(" TL_ID=LEFT(@TelOff,40),");
                else
                    ProfS.Append(" TL_ID=NULL,");

                if (crResBooker.bkEmail1 != "" && crResBooker.bkEmail1 != null)
                    ProfS.Append(" E_ID=LEFT(@Email,40),");
                else
                    ProfS.Append(" E_ID=NULL,");

                if (crUser != "")
                    ProfS.Append(" U_BY=@User,");
                else
                    ProfS.Append(" U_BY= NULL,");

                ProfS.Append(" U_DT=" + curENow + ",");

                // A null bkAdd1 is not equal to "", so it takes the LEFT(@Add1,40) branch, where
                // @Add1 is bound as an empty string; city and zip behave the same way.
                if (crResBooker.bkAdd1 != "")
                    ProfS.Append(" AD1 = LEFT(@Add1,40),");
                else
                    ProfS.Append(" AD1= NULL,");

                if (crResBooker.bkCity != "")
                    ProfS.Append(" AD4 = LEFT(@City,40),");
                else
                    ProfS.Append(" AD4= NULL,");

                if (crResBooker.bkZip != "")
                    ProfS.Append(" ZIP = LEFT(@Zip,10),");
                else
                    ProfS.Append(" ZIP= NULL,");

                // A null bkCountry also passes this test, so CT_ID receives @CtId, which holds the
                // wsGcntr fallback from above. Only an empty string writes NULL.
                if (crResBooker.bkCountry != "")
                    ProfS.Append(" CT_ID = @CtId,");
                else
                    ProfS.Append(" CT_ID= NULL,");

                // bkCode is appended as a number; 0 means NULL in the update, whereas the insert
                // below writes the 0 itself.
                if (crResBooker.bkCode != 0)
                    ProfS.Append(" T_ID=" + crResBooker.bkCode);
                else
                    ProfS.Append(" T_ID=NULL");

                // bkrId comes from the row just read, so the update touches only that booker
                // within the company.
                ProfS.Append(" WHERE COMPANY_ID =@CompanyId AND  BK_ID=" + bkrId);

                crSql = ProfS.ToString();
            }
            else
            {
                // For a new booker, the id is the company's highest BK_ID plus one, or 1 when the
                // company has none yet; a highest id of 41 gives 42. The command still carries
                // @CompanyId from the name lookup.
                crSql = "SELECT  ISNULL(MAX(BK_ID),0)+1 as MaxBKID  FROM AAFO0M0033 WHERE COMPANY_ID =@CompanyId";
                sCmd.CommandText = crSql;
                bkrId = Convert.ToInt32(sCmd.ExecuteScalar());

                // Unlike the update, the insert passes every value through LEFT and parameters
                // without turning empty strings into NULL. It sets creator and updater to the same
                // user and time.
                crSql = "INSERT INTO AAFO0M0033(COMPANY_ID,BK_ID,BK_NM1,BK_NM2,TL_ID,E_ID,C_BY,C_DT,U_BY,U_DT,T_ID,AD1,AD4,ZIP,CT_ID)"
                            + "VALUES(@CompanyId," + bkrId + ",LEFT(@BkNm1,25),LEFT(@BkNm2,25),LEFT(@TelOff,40),LEFT(@Email,40),@User," + curENow + ",@User," + curENow + ","
                            + crResBooker.bkCode + ",LEFT(@Add1,40),LEFT(@City,40),LEFT(@Zip,10),@CtId)";
            }

            // These parameters are added after either statement has been built and serve both.
            // Null fields are bound as empty strings, and the address, zip and country values are
            // trimmed.
            sCmd.Parameters.AddWithValue("@TelOff", crResBooker.bkTelOff ?? "");
            sCmd.Parameters.AddWithValue("@Email", crResBooker.bkEmail1 ?? "");
            sCmd.Parameters.AddWithValue("@User", crUser ?? "");
            sCmd.Parameters.AddWithValue("@Add1", (crResBooker.bkAdd1 ?? "").Trim());
            sCmd.Parameters.AddWithValue("@City", (crResBooker.bkCity ?? "").Trim());
            sCmd.Parameters.AddWithValue("@Zip", (crResBooker.bkZip ?? "").Trim());
            sCmd.Parameters.AddWithValue("@CtId", (sBKCtny ?? "").Trim());

            sCmd.CommandText = crSql;
            sCmd.ExecuteNonQuery();
            // Clearing here leaves the shared command free of this method's parameters for
            // whatever runs on it next.
            sCmd.Parameters.Clear();
        }

        /// <summary>
        /// Sends one notification for reservation mailPmsNo; ResMode "N", "A" or "C" selects
        /// confirmation, modification or cancellation wording. Any exception, whether from a
        /// missing row, a bad setting or an SMTP failure, is caught at the end and logged, so a
        /// failed mail never reaches the caller.
        /// </summary>
        private void fnCallMail(SqlCommand cmdTrn, string mailPmsNo, int mailResNo, string ResMode)
        {

            try
            {
                string sMode = "";
                string server = "";
                string ebmaster = "";
                int port = 0;
                string ebUser = "";
                string supervisor = "";
                string Ebfrom = "";
                string EmailFrm = "";
                string sTo = "";
                string strSub = "";
                string strBody = "";
                string sqlStr = "";
                string smtpAuth = "";

                int iSSL = 0;
                string emlCC = "";
                string emlBCC = "";

                // The recipient is the email stored on the reservation, and ISNULL turns a missing
                // address into an empty string. If there is no reservation row at all,
                // ExecuteScalar returns null and ToString throws into the catch.
                sqlStr = "SELECT ISNULL(EMAIL,'') AS EMAIL FROM FO_RESERVE WHERE COMPANY_ID=@CompanyId AND R_NO=@RNo";
                cmdTrn.CommandText = sqlStr;
                cmdTrn.Parameters.Clear();
                cmdTrn.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                cmdTrn.Parameters.AddWithValue("@RNo", mailPmsNo.ToString());
                sTo = cmdTrn.ExecuteScalar().ToString().Trim();

                // @CompanyId from the previous query stays bound and serves this query and the two
                // FO_CONT queries below.
                sqlStr = "SELECT SM_ID,SM_PR, ML_AT,ML_PS,DF_BC,DF_FR,NW1_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyId";
                cmdTrn.CommandText = sqlStr;
                SqlDataReader sqlRs = cmdTrn.ExecuteReader();

                DataTable dtRS = new DataTable();
                dtRS.Load(sqlRs);

                if (dtRS.Rows.Count > 0)
                {
                    server = dtRS.Rows[0]["SM_ID"].ToString().Trim();
                    // An empty SM_PR falls back to port 26; a value outside the Int16 range makes
                    // Convert.ToInt16 throw into the catch.
                    if (dtRS.Rows[0]["SM_PR"].ToString().Trim().Length > 0)
                        port = Convert.ToInt16(dtRS.Rows[0]["SM_PR"]);
                    else
                        port = 26;

                    // ML_AT serves both as the default sender and as the SMTP user name, with
                    // ML_PS as its password.
                    EmailFrm = dtRS.Rows[0]["ML_AT"].ToString().Trim();
                    ebUser = EmailFrm;
                    supervisor = dtRS.Rows[0]["ML_PS"].ToString().Trim();

                    // NW1_IND "1" turns on SSL for the CDO route; an empty value leaves iSSL at 0.
                    if (dtRS.Rows[0]["NW1_IND"].ToString().Trim() != "")
                        iSSL = Convert.ToInt32(dtRS.Rows[0]["NW1_IND"].ToString().Trim());

                    // DF_BC and DF_FR are both candidate sender addresses, and DF_FR wins whenever
                    // it is non-empty.
                    Ebfrom = dtRS.Rows[0]["DF_BC"].ToString().Trim();
                    ebmaster = dtRS.Rows[0]["DF_FR"].ToString().Trim();

                    // S16_IND picks the sending route: "0" uses CDO and any other value uses
                    // System.Net.Mail. If FO_CONTROL has no row, these queries are skipped, sMode
                    // stays empty, and the System.Net.Mail route runs with an empty server and
                    // port 0.
                    sqlStr = "SELECT ISNULL(S16_IND,0) AS S16_IND FROM FO_CONT WHERE COMPANY_ID=@CompanyId";
                    cmdTrn.CommandText = sqlStr;
                    sMode = cmdTrn.ExecuteScalar().ToString().Trim();

                    // J10_IND "1" switches on SMTP authentication in the CDO configuration.
                    sqlStr = "SELECT ISNULL(J10_IND,0) as J10_IND  FROM FO_CONT WHERE COMPANY_ID=@CompanyId";
                    cmdTrn.CommandText = sqlStr;
                    smtpAuth = cmdTrn.ExecuteScalar().ToString().Trim();
                }

                // BODY
                string OTANm = "";
                string GSTNm = "";
                string ArrDt = "";
                string OTARefId = "";

                // BuilMailContent fills OTANm, GSTNm, ArrDt and OTARefId from the reservation;
                // they stay empty when the reservation is not found.
                strBody = BuilMailContent(cmdTrn, mailPmsNo.ToString(), mailResNo, ResMode, ref OTANm, ref GSTNm, ref ArrDt, ref OTARefId);

                // Subject
                if (ResMode == "N")
                {
                    // With party "Party", reference "123" and guest "Mr Lee", the subject reads
                    // "Party Booking Confirmation # 123 for Mr Lee Arriving " followed by ArrDt in
                    // dd/mm/yyyy form. Any ResMode other than N, A or C leaves the subject empty.
                    strSub = OTANm + " Booking Confirmation # " + OTARefId + " for " + GSTNm + " Arriving " + ArrDt;
                }
                else if (ResMode == "A")
                {
                    strSub = OTANm + " Booking Modification for # " + OTARefId + " for " + GSTNm;
                }
                else if (ResMode == "C")
                {
                    strSub = OTANm + " Booking Cancellation for # " + OTARefId + " for " + GSTNm;
                }

                if (sMode == "0")
                {

                    CDO.Configuration conf = new CDO.Configuration();
                    int LoopI = 0;

                    // Each CDO configuration field is set by its schema name. Sendusing 2 sends
                    // over the network to the SMTP server, authentication follows J10_IND and SSL
                    // follows NW1_IND.
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value = server.Trim();
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = 2;
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value = port;
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"].Value = ebUser;
                    conf.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value = supervisor;
                    if (smtpAuth.Trim() == "1")
                        conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 1;
                    else
                        conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 0;
                    if (iSSL.ToString().Trim() == "1")
                        conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = true;
                    else
                        conf.Fields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = false;
                    // The loop walks every configuration field and writes the same values again to
                    // the entries whose names match; authentication is set only above.
                    int intCount = conf.Fields.Count;
                    for (LoopI = 0; LoopI < intCount; LoopI++)
                    {
                        switch (conf.Fields[LoopI].Name)
                        {
                            case "http://schemas.microsoft.com/cdo/configuration/smtpserver":
                                conf.Fields[LoopI].Value = server.Trim();
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/sendusing":
                                conf.Fields[LoopI].Value = 2;
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/sendusername":
                                conf.Fields[LoopI].Value = ebUser;
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/sendpassword":
                                conf.Fields[LoopI].Value = supervisor;
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/smtpserverport":
                                conf.Fields[LoopI].Value = port;
                                break;
                            case "http://schemas.microsoft.com/cdo/configuration/smtpusessl":
                                if (iSSL.ToString().Trim() == "1")
                                    conf.Fields[LoopI].Value = true;
                                else
                                    conf.Fields[LoopI].Value = false;
                                break;
                        }
                    }
                    // Update commits the field values, and the message picks them up only after
                    // this call.
                    conf.Fields.Update();

                    CDO.Message cdoMsg = new CDO.Message();
                    cdoMsg.Configuration = conf;
                    cdoMsg.MimeFormatted = true;
                    // The sender is DF_FR when set, otherwise DF_BC; ML_AT is not used as sender
                    // on this route.
                    if (ebmaster != "")
                        EmailFrm = ebmaster;
                    else
                        EmailFrm = Ebfrom;

                    cdoMsg.From = EmailFrm;
                    // The recipient is the reservation email as read, even when it is empty.
                    cdoMsg.To = sTo;
                    cdoMsg.Subject = strSub.Trim();
                    if (emlCC.Trim() != "")
                    {
                        cdoMsg.CC = emlCC.ToString().Trim();
                    }
                    if (emlBCC != "")
                    {
                        cdoMsg.BCC = emlBCC;
                    }

                    cdoMsg.HTMLBody = strBody;
                    cdoMsg.Send();
                }
                else
                {
                    // On this route an empty reservation email sends the mail to DF_BC instead,
                    // while a present one gets DF_BC added as a CC copy.
                    if (sTo == "")
                        sTo = Ebfrom;
                    else
                        emlCC = Ebfrom;
                    // The sender is DF_FR when set and otherwise stays ML_AT, unlike the CDO
                    // route, which falls back to DF_BC.
                    if (ebmaster != "")
                        EmailFrm = ebmaster;

                    // MailMessage throws when either address is empty or malformed, which ends in
                    // the catch without sending.
                    MailMessage Mailing = new MailMessage(EmailFrm, sTo);
                    if (emlCC.Trim() != "")
                        Mailing.CC.Add(emlCC.Trim());
                    if (emlBCC != "")
                        Mailing.Bcc.Add(emlBCC.Trim());
                    Mailing.Subject = strSub;

                    Mailing.IsBodyHtml = true;
                    // The body goes in only as an HTML alternate view; IsBodyHtml is set, but Body
                    // itself stays empty.
                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(strBody, null, "text/html");
                    Mailing.AlternateViews.Add(htmlView);

                    SmtpClient smtp = new SmtpClient(server, Convert.ToInt32(port));
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtp.Credentials = new System.Net.NetworkCredential(ebUser, supervisor);
                    // SSL is always on here, whatever NW1_IND holds, and the ML_AT/ML_PS
                    // credentials are always sent.
                    smtp.EnableSsl = true;
                    // ServicePointManager.SecurityProtocol is process-wide, so this choice of TLS
                    // 1.0 to 1.2 also applies to later connections the process makes.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
                    smtp.Send(Mailing);
                }

            }

            catch (Exception ex)
            {
                // Only the exception message is logged, together with the company and crGdsCode;
                // if logging itself fails, that error is dropped too.
                try
                {
                    ClsDataBaseLog aq = new ClsDataBaseLog();
                    aq.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Loads one reservation with its room type, rate type and guest title, plus the company
        /// name, and returns the HTML body. The four ref parameters hand back the party name, guest
        /// name, arrival date and reference for the subject. The command's parameters are cleared
        /// before returning.
        /// </summary>
        private string BuilMailContent(SqlCommand cmdTrn, string mailPmsNo, int mailResNo, string ResMode, ref string OTANm, ref string GSTNm, ref string ArrDt, ref string OTARefId)
        {
            string strHTMLBody = "";
            StringBuilder sb = new StringBuilder();
            string sqlStr = "";

            string ResDt = "";
            string RoomTy = "";
            string RateType = "";
            string ArrDate = "";
            string DepDate = "";
            string noofRms = "";
            string noOfAdult = "";
            string noOfChild = "";
            string OTHotelNm = "";

            string GstNm = "";

            string ResType = "";

            string sTariffCurr = "0.00";

            string OTA_RefId = "";

            string comp_nm = "";

            // ResType is the banner heading; for a ResMode other than N, C or A it stays empty.
            if (ResMode == "N")
                ResType = "New Reservation";
            else if (ResMode == "C")
                ResType = "Reservation Cancellation";
            else if (ResMode == "A")
                ResType = "Reservation Modification";


            // Dates come back as text through CONVERT style 103, giving dd/mm/yyyy. The title join
            // is LEFT, so a missing title still returns the reservation. Room type and rate type
            // are INNER joins, so a reservation lacking either match returns no row and the mail
            // is built with blank fields.
            sqlStr = "SELECT CONVERT(VARCHAR,RESERVE_DT,103)AS RESERVE_DT,RESERVE_TM,C.ROOM_TY_NM,CONVERT(VARCHAR,ARRIVAL_DT,103)AS ARRIVAL_DT,"
                + " ARRIVAL_TM,CONVERT(VARCHAR,DEPARTURE_DT,103)AS DEPARTURE_DT,DEPARTURE_TM,RESERVE_ROOMS,ADULT,CHILD,GUEST_PARTY_NM,B.GUEST_INFORM_NM,GUEST1_NM,SP_INSTRUCT,D.RATE_TY_NM,TARIFF,CURRENCY_ID,COUNTRY_ID,R_NO,O_NM "
                + " FROM FO_RESERVE A LEFT OUTER JOIN FO_GUEST_INFORM B ON A.COMPANY_ID=B.COMPANY_ID AND A.GUEST1_TITLE_ID=B.GUEST_INFORM_ID AND B.GUEST_INFORM_TY_ID='T'"
                + " INNER JOIN FO_ROOM_TYPE C ON A.COMPANY_ID=C.COMPANY_ID AND A.ROOM_TY_ID=C.ROOM_TY_ID"
                + " INNER JOIN FO_ROOM_RATE_TYPE D ON A.COMPANY_ID=D.COMPANY_ID AND A.RATE_TY_ID=D.RATE_TY_ID"
                + " WHERE A.COMPANY_ID=@CompanyId AND  A.R_NO=@RNo";

            DataTable dtTrn = new DataTable();
            cmdTrn.CommandText = sqlStr;
            cmdTrn.Parameters.Clear();
            cmdTrn.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
            cmdTrn.Parameters.AddWithValue("@RNo", mailPmsNo);

            SqlDataReader sqlBkRs = cmdTrn.ExecuteReader();
            dtTrn.Load(sqlBkRs);

            // The company-name query reuses @CompanyId before the parameters are cleared; a
            // missing company makes ExecuteScalar return null and ToString throw.
            sqlStr = "SELECT COMPANY_NM FROM MST_COMPANY WHERE COMPANY_ID=@CompanyId";

            cmdTrn.CommandText = sqlStr;
            comp_nm = cmdTrn.ExecuteScalar().ToString().Trim();
            cmdTrn.Parameters.Clear();

            if (dtTrn.Rows.Count > 0)
            {
                ResDt = dtTrn.Rows[0]["RESERVE_DT"].ToString().Trim();
                RoomTy = dtTrn.Rows[0]["ROOM_TY_NM"].ToString().Trim();
                RateType = dtTrn.Rows[0]["RATE_TY_NM"].ToString().Trim();
                ArrDate = dtTrn.Rows[0]["ARRIVAL_DT"].ToString().Trim();
                ArrDt = dtTrn.Rows[0]["ARRIVAL_DT"].ToString().Trim();
                DepDate = dtTrn.Rows[0]["DEPARTURE_DT"].ToString().Trim();
                noofRms = dtTrn.Rows[0]["RESERVE_ROOMS"].ToString().Trim();
                noOfAdult = dtTrn.Rows[0]["ADULT"].ToString().Trim();
                noOfChild = dtTrn.Rows[0]["CHILD"].ToString().Trim();
                OTHotelNm = dtTrn.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                // Title and guest name are joined with a space. With no title row, the title part
                // is empty and the name starts with a space, giving " Lee" instead of "Mr Lee".
                GstNm = dtTrn.Rows[0]["GUEST_INFORM_NM"].ToString().Trim() + " " + dtTrn.Rows[0]["GUEST1_NM"].ToString().Trim();
                // TARIFF is formatted to two decimals and prefixed with the currency, so 1500.5 in
                // USD becomes "USD 1500.50". A null TARIFF gives an empty string,
                // Convert.ToDecimal throws, and fnCallMail's catch stops the mail.
                sTariffCurr = Convert.ToDecimal(dtTrn.Rows[0]["TARIFF"].ToString().Trim()).ToString("0.00");
                sTariffCurr = dtTrn.Rows[0]["CURRENCY_ID"].ToString().Trim() + " " + sTariffCurr;
                OTA_RefId = dtTrn.Rows[0]["O_NM"].ToString().Trim();
                // OTANm is taken from GUEST_PARTY_NM, the same value shown after the company name
                // in the body.
                OTANm = OTHotelNm;
                GSTNm = GstNm;
                OTARefId = OTA_RefId;
            }

            // The body is a fixed 900px table holding the ResType heading, the guest with check-in
            // and check-out dates, the company and party name, and the booking date. It also shows
            // mailPmsNo beside the stored reference, the room and rate type, then the adult and
            // child counts. Values are inserted into the markup as plain text.
            sb.Append("<html><head>   </head><body>" +
                    "<table width='900px' cellspacing='10px' style='font-family: Calibri;'>" +
                    "<tr>" +
                    "<td style='text-align:center;color: #008000'>" +
                    "<hr style='color: #008000' />" +
                    "<b>" + (ResType) + "</b>" +
                    "<hr style='color: #008000' />" +
                    "</td>" +
                    "</tr>" +
                    "<tr>" +
                    "<td>" +
                        "<table width='100%'>" +
                        "<tr>" +
                        "<td width='50%'><b>" + GstNm + "</b></td>" +
                        "<td width='50%'><b>Check in Date: </b> " + (ArrDt) + "</td>" +
                        "</tr>" +
                        "<tr>" +
                        "<td >" + comp_nm + " | " + OTHotelNm + "</td>" +
                        "<td ><b>Check out Date: </b> " + (DepDate) + "</td>" +
                        "</tr>" +
                        "</table>" +
                    "</td>" +
                    "</tr>" +
                    "<tr>" +
                    "<td><b>Booked On:</b> " + (ResDt) + "</td>" +
                    "</tr>" +
                    "<tr>" +
                    "<td style='color: #0000FF'><b>RESERVATION DETAILS</b></td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td>" +
                            "<table width='100%'>" +
                            "<tr>" +
                                "<td width='50%'><b>PMS Confirmation No</b></td>" +
                                "<td width='50%'><b>Booking Confirmation No</b></td>" +
                            "</tr>" +
                            "<tr>" +
                                "<td >" + mailPmsNo.ToString() + "</td>" +
                                "<td >" + OTA_RefId + "</td>" +
                            "</tr>" +
                            "</table>" +
                    "</td>" +
                    "</tr>" +
                    "<tr>" +
                    "<td>" +
                    "<table width='100%'>" +
                    "<tr>" +
                        "<td width='50%'><b>Room Type</b></td>" +
                        "<td width='50%'><b>Rate Type</b></td>" +
                    "</tr>" +
                    "<tr>" +
                    "<td >" + RoomTy + "</td>" +
                    "<td >" + RateType + "</td>" +
                    "</tr>" +
                    "</table>" +
                    "</td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td>" +
                            "<table width='100%'>" +
                            "<tr>" +
                                "<td width='50%'><b>Adult</b></td>" +
                                "<td width='50%'><b>Child</b></td>" +
                            "</tr>" +
                            "<tr>" +
                                "<td >" + (noOfAdult) + "</td>" +
                                "<td >" + (noOfChild) + "</td>" +
                            "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                     "<tr>" +
                     "<td>" +
                        "<hr style='color: #008000' />" +
                     "</td>" +
                     "</tr>" +
                    "</table>"

                +
            "</body></html>"
                );

            strHTMLBody = sb.ToString();

            return strHTMLBody;
        }
    }
}
