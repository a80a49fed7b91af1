/*
 * Fills an HTML reservation-confirmation template with values from a DataSet of at least fourteen
 * tables and hands the finished markup to fnCallMail for sending. fnGetComHtmlString reads mail
 * settings and company details from one table and the template markup from another. It then
 * replaces each ((Token)) in the markup through a long chain of String.Replace calls, after first
 * building an optional per-room grid from a fragment template. Text columns of the reservation,
 * rate/card and multi-room tables pass through fnHtmlEncodeText, which encodes a copy, so the
 * caller's DataSet keeps its raw values. Because each Replace swaps every occurrence, the first
 * replacement of a token fixes its value for the whole document.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using wsInit;
using System.Linq;
using System.Net.Mime;
using Console = System.Console;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {

        /// <summary>
        /// Builds the confirmation or cancellation mail body for one reservation and sends it
        /// through fnCallMail, returning that call's result. DsResvConf must carry tables 0 to 13
        /// in the fixed order read below, and table 0 must have a row, because its first row is
        /// read without a count check. TempTy is read only in the "no template" guard.
        /// ddlPropertyNm is overwritten when the mail-settings table has a row. sCmdNew,
        /// CurDateTime, CompanyId, RNO and TrnType are passed unchanged to fnCallMail.
        /// ddlProperty_1, ResvNo, HotelCode and ChmgrId are not read here.
        /// </summary>
        private string fnGetComHtmlString(DataSet DsResvConf, string ddlProperty_1, string ResvNo, string ddlPropertyNm,
            string TempTy, SqlCommand sCmdNew, string CurDateTime, string CompanyId, string RNO, string TrnType, string HotelCode, string ChmgrId)
        {
            // Holds either the early "Template not defined" message or the value returned by
            // fnCallMail.
            string mRetVal = "";

            // Any failure inside, such as a missing table or column, a failed number conversion or
            // a "0" from fnCallMail, reaches the catch at the bottom and is rethrown.
            try
            {
                // Stays empty unless RESERVE_STATUS is 1, 2, 3 or 9. It is the subject passed to
                // fnCallMail.
                string STREmailSub = "";
                string STREmailSubject = "Reservation Confirmation";
                string ToID = "";

                // Only tables 0, 2 and 8 are HTML-encoded before substitution. Values from the
                // other tables, such as company address fields, check-in times and package names,
                // go into the markup as stored. An index past the last table throws
                // IndexOutOfRangeException, which the outer catch rethrows.
                DataTable DtResv = fnHtmlEncodeText(DsResvConf.Tables[0]);
                DataTable DtEmail = DsResvConf.Tables[1];
                DataTable dt_avgrate = fnHtmlEncodeText(DsResvConf.Tables[2]);
                DataTable DtTotalRoomRate = DsResvConf.Tables[3];
                DataTable DsGalaDinner = DsResvConf.Tables[4];
                DataTable DsCheckInTime = DsResvConf.Tables[5];
                DataTable DsPackages = DsResvConf.Tables[6];
                DataTable DsDailyRates = DsResvConf.Tables[7];
                // Table 8 supplies one row per room for the grid. Table 13, read into the
                // similarly named Dsmultiroom, supplies the HTML fragment that each of those rows
                // fills.
                DataTable DsMultiRoom = fnHtmlEncodeText(DsResvConf.Tables[8]);
                DataTable DSTemplateType = DsResvConf.Tables[9];
                DataTable DsEmailTemplate = DsResvConf.Tables[10];
                DataTable DsIndLogo = DsResvConf.Tables[11];
                DataTable DsIndLogoRep = DsResvConf.Tables[12];
                // Table 13 is not encoded, so its fragment markup stays intact as HTML.
                DataTable Dsmultiroom = DsResvConf.Tables[13];

                string sIndLogo = "";

                string L1_NAR_M = "";
                string EBGGalaDinner = "";
                string SharerNm = "";
                string mInd = string.Empty;
                // Collects one filled fragment per room. It is used only when the template holds
                // the multi-room token.
                StringBuilder sbMultiRoomGrid = new StringBuilder();


                // Only the first row of table 7 is read. Of its values, L1_NAR_M later overrides
                // the mail subject when it is non-empty.
                if (DsDailyRates.Rows.Count != 0)
                {
                    sIndLogo = DsDailyRates.Rows[0]["G_IND"].ToString().Trim();
                    mInd = DsDailyRates.Rows[0]["REF_ID"].ToString().Trim();
                    L1_NAR_M = DsDailyRates.Rows[0]["REF_LINE"].ToString().Trim();
                }
                string sResNo = "";

                string STRGuestNm = string.Empty;

                string TemplateTy = string.Empty;
                string TemplateSName = "";
                string altMailId = "";
                string fromId = "";
                string pwd = "";
                string ipAdd = "";
                string ssl = "";
                string auth = "";
                string port = "";
                string cc = "";
                string StrSubject = "";
                string Add1 = "";
                string Add2 = "";
                string Add3 = "";
                string Add4 = "";
                string Zip = "";
                string Tel = "";
                string Fax = "";
                string Email = "";
                string loditech = "";
                string tls = "";
                int SubNm = 0;
                int SubNo = 0;
                // Convert.ToInt32 throws FormatException on non-numeric text here. An empty value
                // leaves SubNo at 0.
                if (DsEmailTemplate != null && DsEmailTemplate.Rows.Count > 0)
                {
                    if (DsEmailTemplate.Rows[0]["C1_IND"].ToString().Trim() != "")
                        SubNo = Convert.ToInt32(DsEmailTemplate.Rows[0]["C1_IND"].ToString().Trim());
                }

                // Mail settings and company details come from the first row of table 1. With no
                // row, every setting stays empty, auth and tls are not defaulted to "0", and
                // ddlPropertyNm keeps the caller's value.
                if (DtEmail.Rows.Count > 0)
                {
                    // With TLS_IND "1", J_NM is preferred for both the sender and the login id.
                    // Only when J_NM is empty does the code fall back to DF_FR and E_USR, the pair
                    // the other branch always uses.
                    if (DtEmail.Rows[0]["TLS_IND"].ToString().Trim() == "1")
                    {
                        fromId = DtEmail.Rows[0]["J_NM"].ToString().Trim();
                        altMailId = DtEmail.Rows[0]["J_NM"].ToString().Trim();
                        if (fromId == "")
                        {
                            fromId = DtEmail.Rows[0]["DF_FR"].ToString().Trim();
                            altMailId = DtEmail.Rows[0]["E_USR"].ToString().Trim();
                        }

                        pwd = DtEmail.Rows[0]["E_PWD"].ToString().Trim();
                        cc = DtEmail.Rows[0]["df_bc"].ToString().Trim();
                    }
                    else
                    {

                        fromId = DtEmail.Rows[0]["DF_FR"].ToString().Trim();
                        altMailId = DtEmail.Rows[0]["E_USR"].ToString().Trim();
                        pwd = DtEmail.Rows[0]["E_PWD"].ToString().Trim();
                        cc = DtEmail.Rows[0]["df_bc"].ToString().Trim();
                    }
                    ipAdd = DtEmail.Rows[0]["SMTP_IP_ADDR"].ToString().Trim();
                    port = DtEmail.Rows[0]["SMTP_PORT"].ToString().Trim();
                    auth = DtEmail.Rows[0]["E1_IND"].ToString().Trim();
                    // A blank E1_IND becomes "0", so fnCallMail never receives an empty auth flag
                    // from a populated settings row.
                    if (auth.Trim() == "")
                        auth = "0";

                    ssl = DtEmail.Rows[0]["nw1_ind"].ToString().Trim();
                    loditech = DtEmail.Rows[0]["G22_IND"].ToString().Trim();

                    tls = DtEmail.Rows[0]["TLS_IND"].ToString().Trim();
                    // A blank TLS_IND becomes "0", in the same way as auth above.
                    if (tls.Trim() == "")
                        tls = "0";
                    // The company name from the settings row replaces the caller's property name.
                    // It is what later fills ((COMPNM)).
                    ddlPropertyNm = DtEmail.Rows[0]["COMPANY_NM"].ToString().Trim();

                    Add1 = DtEmail.Rows[0]["ADDRS_1"].ToString().Trim();
                    Add2 = DtEmail.Rows[0]["ADDRS_2"].ToString().Trim();
                    Add3 = DtEmail.Rows[0]["ADDRS_3"].ToString().Trim();
                    Add4 = DtEmail.Rows[0]["ADDRS_4"].ToString().Trim();
                    Zip = DtEmail.Rows[0]["ZIP_CD"].ToString().Trim();
                    Tel = DtEmail.Rows[0]["TEL_NO"].ToString().Trim();
                    Fax = DtEmail.Rows[0]["FAX_NO"].ToString().Trim();
                    Email = DtEmail.Rows[0]["E_MAIL"].ToString().Trim();

                    // K2_IND selects which reservation columns fill the flight placeholders: 1
                    // uses ARRIVAL_FLIGHT/DEPARTURE_FLIGHT, and 2 to 4 use F_NO/DF_NO. Any other
                    // value, including the default 0, leaves those tokens unreplaced.
                    if (DtEmail.Rows[0]["K2_IND"].ToString().Trim() != "")
                        SubNm = Convert.ToInt32(DtEmail.Rows[0]["K2_IND"].ToString().Trim());
                }
                // When table 11 has a row, its cc_nm replaces the df_bc copy list taken above,
                // even if cc_nm is empty.
                if (DsIndLogo != null && DsIndLogo.Rows.Count > 0)
                {
                    TemplateSName = DsIndLogo.Rows[0]["l1_nar"].ToString().Trim();
                    cc = DsIndLogo.Rows[0]["cc_nm"].ToString().Trim();
                }
                // Only when both the caller's template type and the stored template text are empty
                // does the method return this message. In that case no mail is attempted and
                // nothing is thrown.
                if (TempTy == "" && TemplateSName == "")
                {
                    mRetVal = "Template not defined for this property";
                    return mRetVal;
                }


                // When TempTy is set but no template text was found, this whole block is skipped.
                // fnCallMail is still called, with an empty body and an empty ToID.
                if (TemplateSName != "")
                {

                    //Method to Create MultiRoomGrid

                    if (Dsmultiroom != null)
                    {
                        if (Dsmultiroom.Rows.Count > 0)
                        {
                            // The grid is built only when table 13 has rows and the template
                            // contains the grid token. If table 8 has no rows, the token is left
                            // in the markup.
                            if (TemplateSName.Contains("((Multi Room Grid_multi_Room))"))
                            {
                                // A token typed on its own line in an HTML editor is saved wrapped
                                // in a paragraph. Unwrapping it lets the grid markup replace the
                                // paragraph as well as the token. Only this exact spelling, with
                                // no attributes on the p tag, is unwrapped.
                                TemplateSName = TemplateSName.Replace("<p>((Multi Room Grid_multi_Room))</p>", "((Multi Room Grid_multi_Room))");

                                if (DsMultiRoom != null)
                                {
                                    if (DsMultiRoom.Rows.Count > 0)
                                    {
                                        foreach (DataRow sDr in DsMultiRoom.Rows)
                                        {
                                            // The fragment is reread for every room, so each room
                                            // starts from an unfilled copy. Reusing the previous
                                            // string would leave no tokens to replace.
                                            string strMultiTemplate = Dsmultiroom.Rows[0]["l1_nar"].ToString().Trim();
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Guest_Title))", sDr["Guest_Title"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Guest1_Nm))", sDr["GUEST1_NM"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_FirstName))", sDr["C2_N1"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_LastName))", sDr["C2_N2"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_NoofDays))", sDr["ROOM_NIGHT"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_NoofRooms))", sDr["ROOM_NIGHT"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_RoomType))", sDr["ROOM_TY_NM"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Adult))", sDr["ADULT"].ToString().Trim());
                                            int roomChild = 0;
                                            // Up to three child columns are added together. For
                                            // example, CHILD "1", CH_2 "" and CH_3 "2" give 1 + 0
                                            // + 2 = 3, which fills ((M_Child)).
                                            if (!string.IsNullOrEmpty(sDr["CHILD"].ToString().Trim()))
                                                roomChild = roomChild + Convert.ToInt32(sDr["CHILD"].ToString().Trim() == "" ? "0" : sDr["CHILD"].ToString().Trim());
                                            if (!string.IsNullOrEmpty(sDr["CH_2"].ToString().Trim()))
                                                roomChild = roomChild + Convert.ToInt32(sDr["CH_2"].ToString().Trim() == "" ? "0" : sDr["CH_2"].ToString().Trim());
                                            if (!string.IsNullOrEmpty(sDr["CH_3"].ToString().Trim()))
                                                roomChild = roomChild + Convert.ToInt32(sDr["CH_3"].ToString().Trim() == "" ? "0" : sDr["CH_3"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Child))", Convert.ToString(roomChild));
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Arrival_Dt))", sDr["ARRIVAL_DT1"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Arrival_Tm))", sDr["arrival_tm"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Departure_Dt))", sDr["DEPARTURE_DT1"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Departure_Tm))", sDr["departure_tm"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Room_Night))", sDr["ROOM_NIGHT"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Rate_Ty_ID))", sDr["RATE_TY_ID"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Tariff))", sDr["TARIFF"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_SumTariffAmt))", sDr["SUMTARIFF_AMT"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Room_No))", sDr["BLOCK_ROOM_NO"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Infant))", sDr["infant"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Plan))", sDr["PLAN_NM"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_Pax))", sDr["pax"].ToString().Trim());
                                            strMultiTemplate = strMultiTemplate.Replace("((M_PackNm))", sDr["PACKNM"].ToString().Trim());
                                            // Fragments are appended in table 8 row order, with no
                                            // separator between them. Any row or table markup must
                                            // therefore live inside the fragment itself.
                                            sbMultiRoomGrid.Append(strMultiTemplate);
                                        }
                                        // The token is replaced with every room's fragment joined
                                        // together. For example, two rows in table 8 yield two
                                        // filled copies of the fragment, one after the other.
                                        TemplateSName = TemplateSName.Replace("((Multi Room Grid_multi_Room))", sbMultiRoomGrid.ToString());
                                    }
                                }
                            }
                        }
                    }

                    string imageUniqueId = System.DateTime.Now.ToString("ddMMyyyy") + System.DateTime.Now.ToLongTimeString().Replace(":", "").ToString().Replace(" ", "").ToString();

                    string LogoPath = "";

                    TemplateSName = TemplateSName.Replace("((LogoPath))", LogoPath);
                    // Tokens ending in "))" cannot match inside longer tokens. For example,
                    // ((Guest_Title)) does not touch ((Guest_TitleN)), and ((Arrival_Dt)) does not
                    // touch ((Arrival_Dt1)).
                    TemplateSName = TemplateSName.Replace("((Guest_Title))", DtResv.Rows[0]["Guest_Title"].ToString().Trim());
                    // The guest name is written last name first: C2_N2 "B" and C2_N1 "A" give "B
                    // A". Because this is the first replacement of ((Guest1_Nm)), the later
                    // GUEST1_NM replacement of the same token finds nothing left.
                    TemplateSName = TemplateSName.Replace("((Guest1_Nm))", DtResv.Rows[0]["C2_N2"].ToString().Trim() + " " + DtResv.Rows[0]["C2_N1"].ToString().Trim());
                    // STRGuestNm keeps the same last-then-first name, but it is not passed on to
                    // fnCallMail.
                    STRGuestNm = DtResv.Rows[0]["C2_N2"].ToString().Trim() + " " + DtResv.Rows[0]["C2_N1"].ToString().Trim();
                    TemplateSName = TemplateSName.Replace("((Inclusions))", "");

                    TemplateSName = TemplateSName.Replace("((Mem_Num))", DtResv.Rows[0]["MEMB_ID"].ToString().Trim());


                    TemplateSName = TemplateSName.Replace("((FirstName))", DtResv.Rows[0]["C2_N1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((LastName))", DtResv.Rows[0]["C2_N2"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((ReserveNo))", DtResv.Rows[0]["R_NO"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Sharer))", SharerNm);
                    TemplateSName = TemplateSName.Replace("((NoofDays))", DtResv.Rows[0]["ROOM_NIGHT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((NoofRooms))", DtResv.Rows[0]["RESERVE_ROOMS"].ToString().Trim());
                    sResNo = DtResv.Rows[0]["ARRIVAL_DT"].ToString().Trim();
                    // ((Arrival_Dt1)) and ((DEPARTURE_DT1)) take the ARRIVAL_DT/DEPARTURE_DT
                    // columns. ((ArrivalDt)) and ((DepartureDt)) take the
                    // ARRIVAL_DT1/DEPARTURE_DT1 columns instead.
                    TemplateSName = TemplateSName.Replace("((Arrival_Dt1))", DtResv.Rows[0]["ARRIVAL_DT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((DEPARTURE_DT1))", DtResv.Rows[0]["DEPARTURE_DT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((ArrivalDt))", DtResv.Rows[0]["ARRIVAL_DT1"].ToString().Trim());                   
                    // The flight tokens here use no underscore. SubNm 2, 3 and 4 read the same
                    // columns.
                    if (SubNm == 1)
                    {
                        TemplateSName = TemplateSName.Replace("((ArrivalFlight))", DtResv.Rows[0]["ARRIVAL_FLIGHT"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((DepartureFlight))", DtResv.Rows[0]["DEPARTURE_FLIGHT"].ToString().Trim());
                    }
                    else if (SubNm == 2)
                    {
                        TemplateSName = TemplateSName.Replace("((ArrivalFlight))", DtResv.Rows[0]["F_NO"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((DepartureFlight))", DtResv.Rows[0]["DF_NO"].ToString().Trim());
                    }
                    else if (SubNm == 3 || SubNm == 4)
                    {
                        TemplateSName = TemplateSName.Replace("((ArrivalFlight))", DtResv.Rows[0]["F_NO"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((DepartureFlight))", DtResv.Rows[0]["DF_NO"].ToString().Trim());
                    }
                    TemplateSName = TemplateSName.Replace("((DepartureDt))", DtResv.Rows[0]["DEPARTURE_DT1"].ToString().Trim());

                    TemplateSName = TemplateSName.Replace("((Occasion))", EBGGalaDinner);

                    TemplateSName = TemplateSName.Replace("((NoofPax))", DtResv.Rows[0]["PAX"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((RoomType))", DtResv.Rows[0]["ROOM_TY_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((GroupNm))", DtResv.Rows[0]["GROUP_NM"].ToString().Trim());

                    TemplateSName = TemplateSName.Replace("((Plan))", DtResv.Rows[0]["PLAN_NM"].ToString().Trim());

                    TemplateSName = TemplateSName.Replace("((PickupDropDet))", "");
                    TemplateSName = TemplateSName.Replace("((ReserveInst))", DtResv.Rows[0]["SP_INSTRUCT"].ToString().Trim());

                    // RESERVE_STATUS maps "1" to Confirmed, "2" to WaitList, "3" to Tentative and
                    // "9" to Cancelled. A non-empty REF_LINE from the daily-rates table overrides
                    // the subject for every one of them. Any other status leaves the subject empty
                    // and ((ReserveStatus)) in place.
                    if ((DtResv.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "1"))
                    {
                        if (L1_NAR_M == "") STREmailSub = "Reservation Confirmation"; else STREmailSub = L1_NAR_M;
                        STREmailSubject = "Reservation Confirmation";
                        TemplateSName = TemplateSName.Replace("((ReserveStatus))", "Confirmed");
                    }
                    else if ((DtResv.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "2"))
                    {
                        if (L1_NAR_M == "") STREmailSub = "Reservation Confirmation"; else STREmailSub = L1_NAR_M;
                        STREmailSubject = "Reservation Confirmation";
                        TemplateSName = TemplateSName.Replace("((ReserveStatus))", "WaitList");

                    }
                    else if ((DtResv.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "3"))
                    {
                        if (L1_NAR_M == "") STREmailSub = "Reservation Confirmation"; else STREmailSub = L1_NAR_M;
                        STREmailSubject = "Reservation Confirmation";
                        TemplateSName = TemplateSName.Replace("((ReserveStatus))", "Tentative");

                    }
                    else if ((DtResv.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "9"))
                    {
                        if (L1_NAR_M == "") STREmailSub = "Reservation Cancellation"; else STREmailSub = L1_NAR_M;
                        STREmailSubject = "Reservation Cancellation";
                        TemplateSName = TemplateSName.Replace("((ReserveStatus))", "Cancelled");

                    }

                    // Only a cancelled reservation (status "9") gets the red notice row. Every
                    // other status removes the ((cancelPath)) token, so no stray token text
                    // appears in the mail.
                    if ((DtResv.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "9"))
                        TemplateSName = TemplateSName.Replace("((cancelPath))", @"<tr><td colspan='3' style='padding:0; text-align: left;'><img src='images/cococancel.png' width='80' alt='alt_text' border='0'>&nbsp;<span style='color:red'>This is to inform that your booking has been cancelled.</td></tr>");
                    else
                        TemplateSName = TemplateSName.Replace("((cancelPath))", "");

                    TemplateSName = TemplateSName.Replace("((Mobile))", DtResv.Rows[0]["MOBILE"].ToString().Trim());
                    // Carriage returns become spaces, while line feeds are left as they are.
                    TemplateSName = TemplateSName.Replace("((GuestRequest))", DtResv.Rows[0]["SP_MESSAGE"].ToString().Trim().Replace("\r", " "));

                    TemplateSName = TemplateSName.Replace("((RefNo))", DtResv.Rows[0]["O_NM"].ToString().Trim());

                    TemplateSName = TemplateSName.Replace("((Adult))", DtResv.Rows[0]["ADULT"].ToString().Trim());

                    int totChild = 0;
                    if (!string.IsNullOrEmpty(DtResv.Rows[0]["CHILD"].ToString().Trim()))
                        totChild = totChild + Convert.ToInt32(DtResv.Rows[0]["CHILD"].ToString().Trim() == "" ? "0" : DtResv.Rows[0]["CHILD"].ToString().Trim());

                    if (!string.IsNullOrEmpty(DtResv.Rows[0]["CH_2"].ToString().Trim()))
                        totChild = totChild + Convert.ToInt32(DtResv.Rows[0]["CH_2"].ToString().Trim() == "" ? "0" : DtResv.Rows[0]["CH_2"].ToString().Trim());

                    if (!string.IsNullOrEmpty(DtResv.Rows[0]["CH_3"].ToString().Trim()))
                        totChild = totChild + Convert.ToInt32(DtResv.Rows[0]["CH_3"].ToString().Trim() == "" ? "0" : DtResv.Rows[0]["CH_3"].ToString().Trim());

                    TemplateSName = TemplateSName.Replace("((Child))", totChild.ToString());

                    TemplateSName = TemplateSName.Replace("((RoomDesc))", DtResv.Rows[0]["RM_SP"].ToString().Trim());
                    // Blank TARIFF and ROOM_NIGHT values count as 0, so an empty field gives a
                    // zero subtotal instead of a conversion error.
                    double TARIFF1 = Convert.ToDouble(DtResv.Rows[0]["TARIFF"].ToString().Trim() == "" ? "0" : DtResv.Rows[0]["TARIFF"].ToString().Trim());
                    int RN1 = Convert.ToInt32(DtResv.Rows[0]["ROOM_NIGHT"].ToString().Trim() == "" ? "0" : DtResv.Rows[0]["ROOM_NIGHT"].ToString().Trim());
                    double Plan_Ammount = 0;
                    // For example, a tariff of 2500 for 3 nights gives 7500, which ((SubTrf))
                    // shows as "7500" with no fixed decimals.
                    double SubTotal = TARIFF1 * RN1;
                    double NetAmt = SubTotal + Plan_Ammount;
                    // DtFormat turns the stored arrival date into text that Convert.ToDateTime can
                    // parse. The weekday and month names below come from the current culture.
                    DateTime CheckIndt = Convert.ToDateTime(DtFormat(DtResv.Rows[0]["ARRIVAL_DT"].ToString().Trim()));
                    string ChkInDtforhtrate = CheckIndt.ToString("dddd") + ", " + CheckIndt.ToString("MMM dd, yyyy");  // "ddd, MMM dd, yyyy"
                    TemplateSName = TemplateSName.Replace("((chkInDtforRate))", ChkInDtforhtrate);
                    TemplateSName = TemplateSName.Replace("((SubTrf))", SubTotal.ToString());
                    TemplateSName = TemplateSName.Replace("((tax))", "");


                    TemplateSName = TemplateSName.Replace("((Add1))", DtResv.Rows[0]["ADD1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Add2))", DtResv.Rows[0]["ADD2"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Add3))", DtResv.Rows[0]["ADD3"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Place))", DtResv.Rows[0]["PLACE"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Pin_Cd))", DtResv.Rows[0]["PIN_CD"].ToString().Trim());
                    // This fills ((Country_Nm)) from COUNTRY_NM. The later replacement that uses
                    // currency_Shrt_Nm for the same token finds nothing left.
                    TemplateSName = TemplateSName.Replace("((Country_Nm))", DtResv.Rows[0]["COUNTRY_NM"].ToString().Trim());

                    TemplateSName = TemplateSName.Replace("((Guest_Party_Nm))", DtResv.Rows[0]["GUEST_PARTY_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Arrival_Dt))", DtResv.Rows[0]["ARRIVAL_DT1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Arrival_Tm))", DtResv.Rows[0]["ARRIVAL_TM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Departure_Dt))", DtResv.Rows[0]["DEPARTURE_DT1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Departure_Tm))", DtResv.Rows[0]["DEPARTURE_TM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Room_Ty_ID))", DtResv.Rows[0]["ROOM_TY_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Pax))", DtResv.Rows[0]["PAX"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Room_Night))", DtResv.Rows[0]["ROOM_NIGHT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Reserve_Rooms))", DtResv.Rows[0]["RESERVE_ROOMS"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Rate_Ty_ID))", DtResv.Rows[0]["Rate_Ty_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Tariff_Per))", DtResv.Rows[0]["TARIFF_DISC_PER"].ToString().Trim());
                    if (Convert.ToDouble(DtResv.Rows[0]["TARIFF"].ToString().Trim()) > 0)
                        TemplateSName = TemplateSName.Replace("((Tariff))", wsInit.clsGeneral.FormatCurrency("", "", clsGeneral.wCurFormat.wCurFormat_0_00, 2, "", Convert.ToDouble(DtResv.Rows[0]["TARIFF"].ToString().Trim())));
                    else
                        TemplateSName = TemplateSName.Replace("((Tariff))", "0.00");
                    TemplateSName = TemplateSName.Replace("((SumTariffAmt))", wsInit.clsGeneral.FormatCurrency("", "", clsGeneral.wCurFormat.wCurFormat_0_00, 2, "", Convert.ToDouble(DtResv.Rows[0]["SUMTARIFF_AMT"].ToString().Trim())));
                    TemplateSName = TemplateSName.Replace("((Update_By))", DtResv.Rows[0]["UPDATE_BY"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Reserve_No))", DtResv.Rows[0]["RESERVE_NO"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Title))", DtResv.Rows[0]["BKR_TITLE_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Bk_Nm1))", DtResv.Rows[0]["BK_NM1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Bk_Nm2))", DtResv.Rows[0]["BK_NM2"].ToString().Trim());

                    // For SubNm 1 this block fills the underscored ((Arrival_Flight)) tokens. For
                    // 2 to 4 it targets ((ArrivalFlight)) and ((DepartureFlight)), which the
                    // earlier block has already replaced, so the underscored tokens stay as they
                    // are.
                    if (SubNm == 1)
                    {
                        TemplateSName = TemplateSName.Replace("((Arrival_Flight))", DtResv.Rows[0]["ARRIVAL_FLIGHT"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((Departure_Flight))", DtResv.Rows[0]["DEPARTURE_FLIGHT"].ToString().Trim());
                    }
                    else if (SubNm == 2)
                    {
                        TemplateSName = TemplateSName.Replace("((ArrivalFlight))", DtResv.Rows[0]["F_NO"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((DepartureFlight))", DtResv.Rows[0]["DF_NO"].ToString().Trim());
                    }
                    else if (SubNm == 3 || SubNm == 4)
                    {
                        TemplateSName = TemplateSName.Replace("((ArrivalFlight))", DtResv.Rows[0]["F_NO"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((DepartureFlight))", DtResv.Rows[0]["DF_NO"].ToString().Trim());
                    }

                    TemplateSName = TemplateSName.Replace("((A5_Ind))", DtResv.Rows[0]["A5_IND"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((SP_Message))", DtResv.Rows[0]["SP_MESSAGE"].ToString().Trim().Replace("\r", " "));
                    TemplateSName = TemplateSName.Replace("((Tariff_Disc_Amt))", DtResv.Rows[0]["TARIFF_DISC_AMT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Plan_Nm))", DtResv.Rows[0]["PLAN_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((BillInst))", DtResv.Rows[0]["BILL_INST"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((CCard_Party_ID))", DtResv.Rows[0]["CCARD_PARTY_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((CCard_No))", DtResv.Rows[0]["CCARD_NO"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((CCard_Exp_Dt))", DtResv.Rows[0]["CCARD_EXP_DT1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Reserve_Dt))", DtResv.Rows[0]["RESERVE_DT1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((A1_Ind))", DtResv.Rows[0]["A1_IND"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Reserve_Status))", DtResv.Rows[0]["RESERVE_STATUS"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Company))", DtResv.Rows[0]["PARTY_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Email))", DtResv.Rows[0]["E_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Tel))", DtResv.Rows[0]["TL_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Fax))", DtResv.Rows[0]["F_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Guest_Email))", DtResv.Rows[0]["EMAIL"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Comp_Tel))", DtResv.Rows[0]["CompanyTel"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Sp_Instruct))", DtResv.Rows[0]["SP_INSTRUCT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Guest_TitleN))", DtResv.Rows[0]["Guest_Title"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Guest_Nm))", DtResv.Rows[0]["GUEST1_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Cut_Dt))", DtResv.Rows[0]["CR_C_DT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Occupancy))", DtResv.Rows[0]["TARIFF_OCCUP_FOR"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((PayMode))", DtResv.Rows[0]["Pay_mode"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Date))", DtResv.Rows[0]["Date"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Tariff_Plan))", DtResv.Rows[0]["PLAN_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((PLAN_AMT))", DtResv.Rows[0]["PLAN_AMT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((CURRENCY_SHRT_NM))", DtResv.Rows[0]["currency_Shrt_Nm"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Designation))", DtResv.Rows[0]["Designation"].ToString().Trim());
                    // String.Replace with two strings compares ordinally and is case-sensitive. So
                    // ((FIRSTNAME)), filled from FN, and ((FirstName)), filled from C2_N1, are
                    // separate tokens with separate sources.
                    TemplateSName = TemplateSName.Replace("((FIRSTNAME))", DtResv.Rows[0]["FN"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((LASTNAME))", DtResv.Rows[0]["LN"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((G_S))", DtResv.Rows[0]["Salutation"].ToString().Trim());

                    // Every token in this second run was already replaced earlier in this method.
                    // These calls can therefore only match text that an earlier replacement value
                    // brought in. Reservation values are HTML-encoded, so they carry no literal
                    // "((" unless the raw data held one.
                    TemplateSName = TemplateSName.Replace("((Guest_Title))", DtResv.Rows[0]["Guest_Title"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Guest1_Nm))", DtResv.Rows[0]["GUEST1_NM"].ToString().Trim());


                    TemplateSName = TemplateSName.Replace("((Add1))", DtResv.Rows[0]["ADD1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Add2))", DtResv.Rows[0]["ADD2"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Add3))", DtResv.Rows[0]["ADD3"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Place))", DtResv.Rows[0]["PLACE"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Pin_Cd))", DtResv.Rows[0]["PIN_CD"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Country_Nm))", DtResv.Rows[0]["currency_Shrt_Nm"].ToString().Trim());

                    TemplateSName = TemplateSName.Replace("((Guest_Party_Nm))", DtResv.Rows[0]["GUEST_PARTY_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Arrival_Dt))", DtResv.Rows[0]["ARRIVAL_DT1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Arrival_Tm))", DtResv.Rows[0]["ARRIVAL_TM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Departure_Dt))", DtResv.Rows[0]["DEPARTURE_DT1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Departure_Tm))", DtResv.Rows[0]["DEPARTURE_TM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Room_Ty_ID))", DtResv.Rows[0]["ROOM_TY_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Pax))", DtResv.Rows[0]["PAX"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Room_Night))", DtResv.Rows[0]["ROOM_NIGHT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Reserve_Rooms))", DtResv.Rows[0]["RESERVE_ROOMS"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Rate_Ty_ID))", DtResv.Rows[0]["Rate_Ty_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Tariff))", DtResv.Rows[0]["TARIFF"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Update_By))", DtResv.Rows[0]["UPDATE_BY"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Reserve_No))", DtResv.Rows[0]["RESERVE_NO"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Title))", DtResv.Rows[0]["BKR_TITLE_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Bk_Nm1))", DtResv.Rows[0]["BK_NM1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Bk_Nm2))", DtResv.Rows[0]["BK_NM2"].ToString().Trim());

                    if (SubNm == 1)
                    {
                        TemplateSName = TemplateSName.Replace("((Arrival_Flight))", DtResv.Rows[0]["ARRIVAL_FLIGHT"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((Departure_Flight))", DtResv.Rows[0]["DEPARTURE_FLIGHT"].ToString().Trim());
                    }
                    else if (SubNm == 2)
                    {
                        TemplateSName = TemplateSName.Replace("((ArrivalFlight))", DtResv.Rows[0]["F_NO"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((DepartureFlight))", DtResv.Rows[0]["DF_NO"].ToString().Trim());
                    }
                    else if (SubNm == 3 || SubNm == 4)
                    {
                        TemplateSName = TemplateSName.Replace("((ArrivalFlight))", DtResv.Rows[0]["F_NO"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((DepartureFlight))", DtResv.Rows[0]["DF_NO"].ToString().Trim());
                    }

                    TemplateSName = TemplateSName.Replace("((A5_Ind))", DtResv.Rows[0]["A5_IND"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((SP_Message))", DtResv.Rows[0]["SP_MESSAGE"].ToString().Trim().Replace("\r", " "));
                    TemplateSName = TemplateSName.Replace("((Tariff_Disc_Amt))", DtResv.Rows[0]["TARIFF_DISC_AMT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Plan_Nm))", DtResv.Rows[0]["PLAN_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((BillInst))", DtResv.Rows[0]["BILL_INST"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((CCard_Party_ID))", DtResv.Rows[0]["CCARD_PARTY_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((CCard_No))", DtResv.Rows[0]["CCARD_NO"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((CCard_Exp_Dt))", DtResv.Rows[0]["CCARD_EXP_DT1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Reserve_Dt))", DtResv.Rows[0]["RESERVE_DT1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((A1_Ind))", DtResv.Rows[0]["A1_IND"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Reserve_Status))", DtResv.Rows[0]["RESERVE_STATUS"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Company))", DtResv.Rows[0]["PARTY_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Email))", DtResv.Rows[0]["E_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Tel))", DtResv.Rows[0]["TL_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Booker_Fax))", DtResv.Rows[0]["F_ID"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Guest_Email))", DtResv.Rows[0]["EMAIL"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Comp_Tel))", DtResv.Rows[0]["CompanyTel"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Sp_Instruct))", DtResv.Rows[0]["SP_INSTRUCT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Guest_TitleN))", DtResv.Rows[0]["Guest_Title"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Guest_Nm))", DtResv.Rows[0]["GUEST1_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Cut_Dt))", DtResv.Rows[0]["CR_C_DT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Occupancy))", DtResv.Rows[0]["TARIFF_OCCUP_FOR"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((PayMode))", DtResv.Rows[0]["Pay_mode"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Date))", DtResv.Rows[0]["Date"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Tariff_Plan))", DtResv.Rows[0]["PLAN_NM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((PLAN_AMT))", DtResv.Rows[0]["PLAN_AMT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((CURRENCY_SHRT_NM))", DtResv.Rows[0]["currency_Shrt_Nm"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Designation))", DtResv.Rows[0]["Designation"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((FIRSTNAME))", DtResv.Rows[0]["FN"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((LASTNAME))", DtResv.Rows[0]["LN"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((G_S))", DtResv.Rows[0]["Salutation"].ToString().Trim());

                    // dtAgent is created here with no rows, so the else branch runs and all
                    // travel-agent tokens are cleared.
                    DataTable dtAgent = new DataTable();
                    if (dtAgent.Rows.Count != 0)
                    {
                        TemplateSName = TemplateSName.Replace("((TRVNM))", dtAgent.Rows[0]["TRV_AGENT_NM"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((TADD1))", dtAgent.Rows[0]["ADD1"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((TADD2))", dtAgent.Rows[0]["ADD2"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((TADD3))", dtAgent.Rows[0]["ADD3"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((TADD4))", dtAgent.Rows[0]["ADD4"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((TPINCD))", dtAgent.Rows[0]["PIN_CD"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((TPHONE))", dtAgent.Rows[0]["CONT_TEL"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((TFAX))", dtAgent.Rows[0]["FAX"].ToString().Trim());
                    }
                    else
                    {
                        TemplateSName = TemplateSName.Replace("((TRVNM))", "");
                        TemplateSName = TemplateSName.Replace("((TADD1))", "");
                        TemplateSName = TemplateSName.Replace("((TADD2))", "");
                        TemplateSName = TemplateSName.Replace("((TADD3))", "");
                        TemplateSName = TemplateSName.Replace("((TADD4))", "");
                        TemplateSName = TemplateSName.Replace("((TPINCD))", "");
                        TemplateSName = TemplateSName.Replace("((TPHONE))", "");
                        TemplateSName = TemplateSName.Replace("((TFAX))", "");
                    }
                    // This company block draws on the settings row read at the top. With no
                    // settings row, every address token below becomes empty.
                    TemplateSName = TemplateSName.Replace("((COMPNM))", ddlPropertyNm);
                    TemplateSName = TemplateSName.Replace("((CAdd1))", Add1);
                    TemplateSName = TemplateSName.Replace("((CAdd2))", Add2);
                    TemplateSName = TemplateSName.Replace("((CAdd3))", Add3);
                    TemplateSName = TemplateSName.Replace("((CAdd4))", Add4);
                    TemplateSName = TemplateSName.Replace("((CZip))", Zip);
                    TemplateSName = TemplateSName.Replace("((CTel))", Tel);
                    TemplateSName = TemplateSName.Replace("((CFax))", Fax);
                    TemplateSName = TemplateSName.Replace("((CEmail))", Email);

                    // A blank RESERVE_ROOMS counts as 0. That makes netAmt 0 whatever the per-room
                    // rate is.
                    int ReserveRooms = Convert.ToInt32(DtResv.Rows[0]["RESERVE_ROOMS"].ToString().Trim() == "" ? "0" : DtResv.Rows[0]["RESERVE_ROOMS"].ToString().Trim());
                    // The net amount is rooms times the first cell of table 3. For example, 2
                    // rooms × "1500.50" gives 3001.5, shown as "3001.00" in two-decimal form. The
                    // cell is read before the row-count check below, so an empty table 3 throws
                    // here.
                    double netAmt = ReserveRooms * Convert.ToDouble(DtTotalRoomRate.Rows[0][0].ToString().Trim() != "" ? DtTotalRoomRate.Rows[0][0].ToString() : "0.00");
                    if (DtTotalRoomRate.Rows.Count != 0)
                    {
                        TemplateSName = TemplateSName.Replace("((NetTrf))", netAmt.ToString("0.00"));
                    }
                    // This follows the same rule as the tariff: a positive deposit is formatted
                    // with two decimals, anything else prints "0.00", and a blank value throws.
                    if (Convert.ToDouble(DtResv.Rows[0]["DEPOSIT_AMT"].ToString().Trim()) > 0)
                        TemplateSName = TemplateSName.Replace("((Advance))", wsInit.clsGeneral.FormatCurrency("", "", clsGeneral.wCurFormat.wCurFormat_0_00, 2, "", Convert.ToDouble(DtResv.Rows[0]["DEPOSIT_AMT"].ToString().Trim())));
                    else
                        TemplateSName = TemplateSName.Replace("((Advance))", "0.00");
                    TemplateSName = TemplateSName.Replace("((UserNm))", DtResv.Rows[0]["User_Nm"].ToString().Trim());
                    // DUE_AMT is always passed through FormatCurrency, so it must hold a number.
                    // ((NetAmt)) below is inserted as stored text.
                    TemplateSName = TemplateSName.Replace("((DueAmt))", wsInit.clsGeneral.FormatCurrency("", "", clsGeneral.wCurFormat.wCurFormat_0_00, 2, "", Convert.ToDouble(DtResv.Rows[0]["DUE_AMT"].ToString().Trim())));
                    TemplateSName = TemplateSName.Replace("((NetAmt))", DtResv.Rows[0]["N_TT"].ToString().Trim());

                    // Table 2 is already HTML-encoded. With no row, the date-of-birth and card
                    // tokens are cleared instead of being left in the mail.
                    if (dt_avgrate.Rows.Count != 0)
                    {
                        TemplateSName = TemplateSName.Replace("((DOB))", dt_avgrate.Rows[0]["DOB"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((CCNO))", dt_avgrate.Rows[0]["C_NO"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((CE))", dt_avgrate.Rows[0]["C_E"].ToString().Trim());
                        TemplateSName = TemplateSName.Replace("((NCC))", dt_avgrate.Rows[0]["N_CC"].ToString().Trim());
                    }
                    else
                    {
                        TemplateSName = TemplateSName.Replace("((DOB))", "");
                        TemplateSName = TemplateSName.Replace("((CCNO))", "");
                        TemplateSName = TemplateSName.Replace("((CE))", "");
                        TemplateSName = TemplateSName.Replace("((NCC))", "");
                    }
                    TemplateSName = TemplateSName.Replace("((Room_No))", DtResv.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim());

                    // Default check-in and check-out times come from table 5 as stored. With no
                    // row, those two tokens remain in the markup.
                    if (DsCheckInTime != null)
                    {
                        if (DsCheckInTime.Rows.Count > 0)
                        {
                            TemplateSName = TemplateSName.Replace("((DefaultArrivalTM))", DsCheckInTime.Rows[0]["ARRIVAL_TIME"].ToString().Trim());
                            TemplateSName = TemplateSName.Replace("((DefaultDepartureTM))", DsCheckInTime.Rows[0]["DEPARTURE_TIME"].ToString().Trim());
                        }
                    }
                    TemplateSName = TemplateSName.Replace("((ChkIns))", DtResv.Rows[0]["H2_NM"].ToString().Trim());

                    string pknm = "";
                    int i;
                    if (DsPackages != null)
                    {
                        if (DsPackages.Rows.Count > 0)
                        {
                            // Package names are joined with " ," between them. For example, rows
                            // "Spa", "Dinner" and "Tour" give "Spa ,Dinner ,Tour". With no rows
                            // the token becomes empty.
                            for (i = 0; i < DsPackages.Rows.Count; i++)
                            {
                                if (i == 0)
                                    pknm = DsPackages.Rows[i]["P_NM"].ToString().Trim();
                                else
                                    pknm = pknm + " ," + DsPackages.Rows[i]["P_NM"].ToString().Trim();
                            }
                        }
                    }
                    TemplateSName = TemplateSName.Replace("((PackNm))", pknm);
                    TemplateSName = TemplateSName.Replace("((ARRINM_DT2))", DtResv.Rows[0]["ARRINM_DT2"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((DEPARNM_DT2))", DtResv.Rows[0]["DEPARNM_DT2"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((UPDATE_DT))", DtResv.Rows[0]["UPDATE_DT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((UPDATE_TM))", DtResv.Rows[0]["UPDATE_TM"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Infant))", DtResv.Rows[0]["infant"].ToString().Trim());

                    TemplateSName = TemplateSName.Replace("((Cutoffdate))", DtResv.Rows[0]["CR_C_DT1"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((TotalTariff))", DtResv.Rows[0]["TOTALTARIFF_AMT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((TotalTaxes))", DtResv.Rows[0]["TOTALTAXES_AMT"].ToString().Trim());
                    // HREFLINK is read from the unencoded table 0, because fnHtmlEncodeText worked
                    // on a copy. The link therefore goes into the markup exactly as stored.
                    TemplateSName = TemplateSName.Replace("((HREFLINK))", DsResvConf.Tables[0].Rows[0]["HREFLINK"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((TOTROOMSSUMTARIFF_AMT))", DtResv.Rows[0]["TOTROOMSSUMTARIFF_AMT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((AVG_TARIFF_AMT))", DtResv.Rows[0]["AVG_TARIFF_AMT"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((VoucherNo))", DtResv.Rows[0]["voucher_no"].ToString().Trim());
                    TemplateSName = TemplateSName.Replace("((Nat_Nm))", DtResv.Rows[0]["NAT_NM"].ToString().Trim());
                    // The recipient is also taken from the unencoded table 0, so the address
                    // reaches fnCallMail without entity escaping.
                    ToID = DsResvConf.Tables[0].Rows[0]["EMAIL"].ToString().Trim();
                }

                // fnCallMail receives the settings, subject, copy list and finished body, along
                // with the caller's command and identifiers, and its result becomes the method's
                // return value.
                mRetVal = fnCallMail(tls, ipAdd, port, altMailId, pwd, auth, ssl, fromId, ToID, STREmailSub, cc, TemplateSName, sCmdNew, CurDateTime, CompanyId, RNO, TrnType);
                // A result of "0" counts as failure. The exception then lists the server, port,
                // flags and addresses used, but not the password.
                if (mRetVal == "0")
                {
                    throw new Exception("Mail not sent:- tls_Ind" + tls + " ip:-" + ipAdd + " port:-" + port + " uid:-" + altMailId + " ssl:-" + ssl + " auth:-" + auth + " from id:-" + fromId + " ToId:-" + ToID);
                }
            }

            catch (Exception Ex)
            {
                // Only Ex.ToString() is carried over, as the new exception's message. The original
                // exception type is not kept, and no InnerException is set, although the text
                // still holds the inner stack trace.
                throw new Exception(Ex.ToString());
            }

            return mRetVal;
        }

        /// <summary>
        /// Returns an HTML-encoded copy of a table, so that values dropped into the HTML template
        /// cannot add markup. A null table returns null, and the source table is never changed
        /// because all writes go to the copy.
        /// </summary>
        private static DataTable fnHtmlEncodeText(DataTable dtSource)
        {
            if (dtSource == null)
                return null;
            DataTable dtText = dtSource.Copy();
            foreach (DataColumn dc in dtText.Columns)
            {
                // Non-string columns are left as they are, as are computed columns, since a value
                // written to a column with an Expression throws.
                if (dc.DataType != typeof(string) || !string.IsNullOrEmpty(dc.Expression))
                    continue;
                // Encoding makes text longer, for example "&" becomes "&amp;" (1 character to 5).
                // The column must accept writes and drop its length limit, or the assignment below
                // can fail.
                dc.ReadOnly = false;
                dc.MaxLength = -1;
                foreach (DataRow dr in dtText.Rows)
                {
                    // DBNull cells are skipped, because casting DBNull.Value to string would throw
                    // InvalidCastException. They stay null and later print as empty text.
                    if (dr[dc] != DBNull.Value)
                        dr[dc] = System.Net.WebUtility.HtmlEncode((string)dr[dc]);
                }
            }
            return dtText;
        }
    }
}
