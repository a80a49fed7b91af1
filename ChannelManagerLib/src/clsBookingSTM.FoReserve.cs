using CommonFunction;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using WinMail;
using wsInit;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using LangTransLib;


namespace ChannelManagerLib
{
    public partial class clsBookingSTM
    {
        /// <summary>
        /// Returns false only when an amendment finds no FO_RESERVE row to update; every other
        /// failure either throws or is swallowed. _dtTrfLog must expose ArriveDt, RateTyId,
        /// RoomTyId and TrfAmt columns, one row per stay night. A nonzero intReInst copies the old
        /// row into FO_RESERVE2 before an amendment. cmdTran runs every statement, so its
        /// connection, and any transaction attached to it, must stay open for the whole call.
        /// </summary>
        private bool CreateFoReserve(DataTable _dtTrfLog, int intReInst /*Booking Inst*/, SqlCommand cmdTran, GreenwichMeanTime objGlobTime, clsCommonData objCmnData)
        {
            //for timezone, optBkDate is set to true
            bool optBkDate = true;
            XmlDocument objXDOC = new XmlDocument();
            // Guest count (adults plus the three child groups). It is computed before the tariff
            // lookup and again in the insert branch, and it also feeds T_PX on the daily-rate
            // rows.
            int intPax = 0;
            string SQL1 = "";
            // strInTotTartiff starts as the bare SQL literal NULL. It becomes the total tariff
            // text only when the tax indicator is on, and it feeds the DEPOSIT_AMT column of a new
            // reservation.
            string strFields = ""; StringBuilder strBlkFields = new StringBuilder(); string strInTotTartiff = "NULL"; string strNullVal = "NULL";
            string strGmt = string.Empty;
            // CurrUTCDT is concatenated unquoted into UPDATE_DT, A_DT and U_DT assignments, and
            // later run as "SELECT " + CurrUTCDT. It must therefore be a complete SQL date-time
            // expression or literal, not a bare value.
            string strGmtTime = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
            string CurrUTCDT = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.SQLDateTime, strGmtTime, ref strGmt);
            string strDT = ""; string strSql = "";

            /*Starts for create data into FO_RESERVE*/
            CRSUserID = crGdsCode;
            // These field assignments are read later. strComPmsId becomes Guest_Party_Id, wsStat
            // becomes both Reserve_Status and Reserve_Ty and picks the room-posting branch at the
            // end, and wsConvr becomes Conv_Rate.
            strComPmsId = crCompanyCode;
            wsStat = 1;
            wsConvr = 1;
            strTravPmsId = crTrvAgentCode;

            #region "Check Forn Curr"
            // Foreign-currency block. When the hotel and channel are flagged for foreign currency
            // and the booking currency differs from the company base, wsTramt is converted by the
            // latest sale rate and the original amount is kept in wsTramt_f.
            bool isForn = false;
            double conv_rate_f = 0;
            try
            {
                // If the company row is missing, ExecuteScalar returns null and ToString throws.
                // The catch below then sets wsTramt_f to 0 and leaves wsTramt unconverted.
                crSql = " SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID='" + crCompanyID + "'";
                cmdTran.CommandText = crSql;
                string strBaseCurr = cmdTran.ExecuteScalar().ToString().Trim();

                // FORN_CURR_IND is read per company, hotel and channel. With no matching row,
                // ExecuteScalar returns null and Convert.ToInt16 turns it into 0, so the booking
                // is treated as base currency.
                crSql = "SELECT ISNULL(FORN_CURR_IND,0) AS FORN_CURR_IND  FROM YYINTM0105 WHERE COMPANY_ID='" + crCompanyID + "' AND  INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGdsCode + "' ";
                cmdTran.CommandText = crSql;
                int intForn = Convert.ToInt16(cmdTran.ExecuteScalar());
                if (intForn == 1)
                {
                    isForn = true;
                    if (crCurrency != null)
                    {
                        // When crCurrency is null, wsTramt_f is neither set nor cleared in this
                        // block and keeps whatever value it already had.
                        if (crCurrency != strBaseCurr)
                        {
                            DateTime vdt = wsAdt.wFormatDate();
                            // Math.Round on a double rounds half to even by default, so 10.125 is
                            // stored as 10.12 and 10.135 as 10.14, as far as binary representation
                            // allows.
                            wsTramt_f = Math.Round(Convert.ToDouble(crTariffForn), 2);

                            // Takes the newest rate whose effective date E_DT is on or before the
                            // arrival date, so a rate dated after arrival is never used. The
                            // currency goes in as @CurrencyId and the date as yyyy-MM-dd text.
                            crSql = "SELECT TOP 1 SALE_CONV_RATE FROM MST_CURRENCY1 WHERE CURRENCY_ID=@CurrencyId AND E_DT<='" + vdt.ToString("yyyy-MM-dd") + "' ORDER BY E_DT DESC";
                            cmdTran.CommandText = crSql;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CurrencyId", crCurrency);
                            conv_rate_f = Convert.ToDouble(cmdTran.ExecuteScalar());
                            // Parameters are cleared right after use so that @CurrencyId does not
                            // linger on the shared command for the statements that follow.
                            cmdTran.Parameters.Clear();
                            if (conv_rate_f > 0)
                            {
                                // wsTramt is a decimal, so the double rate is converted first.
                                // Example: 120.00 at a rate of 82.5 gives 9900.00, and
                                // Math.Round(decimal, 2) then keeps two places using half-to-even
                                // rounding.
                                wsTramt *= Convert.ToDecimal(conv_rate_f);
                                wsTramt = Math.Round(wsTramt, 2);

                            }
                        }
                        else
                            wsTramt_f = 0;
                    }
                }
            }
            catch (Exception ex1)
            {
                // Any failure in the currency block clears the foreign tariff and lets the booking
                // carry on. wsTramt keeps whatever value it held when the exception occurred.
                wsTramt_f = 0;
            }
            #endregion

            // Example: 2 adults and 1 child in the first group gives a pax of 3, which is passed
            // to the tariff-count lookup and stored as Pax.
            intPax = wsAdl + wsCh1 + wsCh2 + wsCh3;
            // The returned count is written to Tariff_Occup_For in both the update and insert
            // statements. The last two arguments are passed as 0 here.
            wsTrcnt = fnGetNewTariffCount(crCompanyID, wsRmty.Trim(), intPax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);

            #region "Get Package at Booking"
            // getPlanTrf gives the default plan for the room type, rate type, currency and arrival
            // date. The date-range lookup below replaces it when it returns a row.
            wsPlnid = objCmnData.getPlanTrf(crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, wsAdt.wFormatDate(), cmdTran, IsDBool);
            try
            {
                // Only the first row of fnRetPlanId is read. Each blank amount column leaves the
                // matching wsPlnAmt/wsPcam field at its previous value instead of resetting it.
                DataTable dt1 = objCmnData.fnRetPlanId(cmdTran, crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, crArrival, crDeparture);
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    wsPlnid = dt1.Rows[0]["DPlanId"].ToString().Trim();
                    if (dt1.Rows[0]["DPlanAmt"].ToString().Trim() != "")
                        wsPlnAmt = Convert.ToDouble(dt1.Rows[0]["DPlanAmt"].ToString().Trim());
                    if (dt1.Rows[0]["DPlanCAmt"].ToString().Trim() != "")
                        wsPcam1 = Convert.ToDouble(dt1.Rows[0]["DPlanCAmt"].ToString().Trim());
                    if (dt1.Rows[0]["DPlanCAmt2"].ToString().Trim() != "")
                        wsPcam2 = Convert.ToDouble(dt1.Rows[0]["DPlanCAmt2"].ToString().Trim());
                    if (dt1.Rows[0]["DPlanCAmt3"].ToString().Trim() != "")
                        wsPcam3 = Convert.ToDouble(dt1.Rows[0]["DPlanCAmt3"].ToString().Trim());
                }

            }
            catch (Exception ex)
            {
                // A plan lookup failure is logged to the database log and the booking proceeds
                // with the plan from getPlanTrf. A failure of the logging itself is ignored.
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception e)
                {
                }
            }
            #endregion

            int intTaxInd = 0;
            // D1_IND comes from the YYINTM0105 row marked A_IND=1 for the company. With no row,
            // Convert.ToInt16(null) gives 0 and the total tariff is not stored.
            cmdTran.CommandText = "SELECT ISNULL(D1_IND,0) AS D1_IND FROM YYINTM0105 WHERE COMPANY_ID='" + crCompanyID + "' AND A_IND=1";
            intTaxInd = Convert.ToInt16(cmdTran.ExecuteScalar());
            // Example: D1_IND is 1 and crTotTrf is 4500.5, so the insert writes 4500.5 into
            // DEPOSIT_AMT; with crTotTrf at 0 the column stays NULL.
            if (intTaxInd == 1 && crTotTrf > 0)
                strInTotTartiff = crTotTrf.ToString();

            #region " Bakery/Snack Package"
            try
            {
                // wsDisFood set to 1 later triggers the deletion and rebuild of promotion lines
                // and is also stored as DISC_FOOD. optBkDate is true, so the package check is made
                // with the booking-date setting.
                wsDisFood = objCmnData.fnCheckPackageApplicable(crCompanyID, cmdTran, crArrival, optBkDate, IsDBool, crRoomType, crRateCode, crCurrency);
            }
            catch (Exception ex1)
            {
                // As with the plan lookup, a package-check failure is only logged, and wsDisFood
                // keeps its earlier value.
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex1.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception e)
                {
                }
            }
            #endregion

            // The country is prepared as either a quoted id or NULL, because the update's
            // Country_Id assignment has no quoting of its own.
            string strGCntr = "";
            if (wsGcntr != "")
                strGCntr = "'" + wsGcntr + "'";
            else
                strGCntr = strNullVal;

            // Amendment path: it runs only for request type 2 with reservation type "E". It is
            // mutually exclusive with the insert path below; when neither condition holds,
            // FO_RESERVE is not written, but block, daily-rate and room postings still run.
            if (wsReqTy == 2 && wsResty.Trim() == "E")
            {
                string strRT1 = "Select * From Fo_Reserve Where Company_ID = '" + crCompanyID + "'";
                // When W3_IND is 1, reservations are keyed by R_No as well as Reserve_No. The same
                // optional clause is repeated in the final UPDATE's WHERE so that both address the
                // same row.
                if (W3_IND == 1) strRT1 += " And R_No = " + wsPmEno;
                strRT1 += " And Reserve_No = " + wsPmrno;
                cmdTran.CommandText = strRT1;
                SqlDataAdapter sd3 = new SqlDataAdapter(cmdTran);
                DataSet ds3 = new DataSet();
                sd3.Fill(ds3);
                if (ds3.Tables[0].Rows.Count > 0)
                {
                    // A_Dt is filled from Update_Dt only when it is still null. The FO_RESERVE1
                    // join below matches on A_DT, and an equality with NULL never matches in SQL,
                    // so without this every amendment would look unsnapshotted.
                    strRT1 = " Update FO_RESERVE set A_Dt = Update_Dt where  Company_Id = '" + crCompanyID.Trim() + "' and  Reserve_No = " + wsPmrno + " and A_Dt is null";
                    cmdTran.CommandText = strRT1;
                    cmdTran.ExecuteNonQuery();
                    // A nonzero intReInst copies the current row into FO_RESERVE2 before the
                    // update overwrites it. UPDATE_BY/UPDATE_DT land in U_BY/U_DT, and the three
                    // extra values land in RES_TY, B_DT and U_RES.
                    if (intReInst != 0)
                    {
                        strRT1 = "INSERT INTO FO_RESERVE2(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES)  SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT," + wsRes_Ty + ",'" + wsReInstB_Dt + "','" + wsReInst_Rson + "' FROM FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' " + "and Reserve_No =' " + wsPmrno + "'";
                        cmdTran.CommandText = strRT1;
                        cmdTran.ExecuteNonQuery();
                    }
                    SQL = "";
                    // Counts FO_RESERVE1 rows with the same company, reservation number and A_DT.
                    // This tells whether the current version of the row has already been
                    // snapshotted.
                    SQL = " SELECT COUNT(*)AS COUNT FROM FO_RESERVE A  INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT  AND A.Reserve_No = " + wsPmrno + " where A.Company_Id = '" + crCompanyID.Trim() + "'";
                    cmdTran.CommandText = SQL;
                    cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                    if (cnt == 0)
                    {
                        // SELECT * relies on FO_RESERVE1 having the same columns in the same order
                        // as FO_RESERVE. Because the update below stamps a new A_DT, the next
                        // amendment finds no match and snapshots that version too.
                        strRT1 = "Insert Into FO_RESERVE1  Select * from FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";
                        cmdTran.CommandText = strRT1;
                        cmdTran.ExecuteNonQuery();
                    }

                    // The SET list is built as one string. Every item up to SH_IND ends with a
                    // comma, SH_IND has none, and each later item starts with a comma; inserting a
                    // column in between must keep that pattern.
                    strBlkFields.Append("Update Fo_Reserve set ");
                    strBlkFields.Append(" Room_Ty_Id='" + wsRmty.Trim() + "',");
                    strBlkFields.Append("Arrival_Dt='" + wsAdt.wFormatDate(csDate.wDateFormat.Ymd) + "',");
                    strBlkFields.Append("Arrival_Tm='" + wsAtm.Trim() + "',");
                    if (wsAfl.Trim() != "")
                    {
                        // LEFT truncates on the SQL side to the column width (30 here), and
                        // fnSqlText doubles single quotes first, so the quoting survives the
                        // truncation call.
                        strBlkFields.Append("Arrival_Flight=LEFT('" + fnSqlText(wsAfl) + "',30),");
                    }
                    else
                    {
                        strBlkFields.Append("Arrival_Flight=NULL,");
                    }
                    strBlkFields.Append("Departure_Dt='" + wsDdt.wFormatDate(csDate.wDateFormat.Ymd) + "',");
                    strBlkFields.Append("Departure_Tm='" + wsDtm.Trim() + "',");
                    if (wsDfl.Trim() != "")
                    {
                        strBlkFields.Append("Departure_Flight=LEFT('" + fnSqlText(wsDfl) + "',30),");
                    }
                    else
                    {
                        strBlkFields.Append("Departure_Flight=NULL,");
                    }
                    strBlkFields.Append("Reserve_Rooms=" + wsRms + ",");
                    strBlkFields.Append("Pax=" + intPax + ",");
                    strBlkFields.Append("Adult=" + wsAdl + ",");
                    strBlkFields.Append("Child=" + wsCh1 + ",");
                    strBlkFields.Append("Ch_2=" + wsCh2 + ",");
                    strBlkFields.Append("Ch_3=" + wsCh3 + ",");

                    // The infant count is written only when J1_IND is 1; otherwise A4_Ind is
                    // cleared.
                    if (J1_IND == 1)
                    {
                        strBlkFields.Append("A4_Ind='" + wsInf + "',");
                    }
                    else
                    {

                        strBlkFields.Append("A4_Ind=NULL,");
                    }

                    // Guest_Id is written unquoted, so wsPGid must already be a number.
                    strBlkFields.Append("Guest_Id=" + wsPGid + ",");
                    strBlkFields.Append("Gend_Id='" + wsGgend.Trim() + "',");
                    if (strComPmsId.Trim() != "")
                        strBlkFields.Append("Guest_Party_Id='" + strComPmsId + "',");
                    else
                        strBlkFields.Append("Guest_Party_Id=NULL,");

                    if (wsCnm.Trim() != "")
                        strBlkFields.Append("GUEST_PARTY_NM=LEFT('" + fnSqlText(wsCnm) + "',40),");
                    else
                        strBlkFields.Append("GUEST_PARTY_NM=NULL,");

                    strBlkFields.Append("Guest1_Title_Id='" + wsGtit.Trim() + "',");
                    // Name format 0 or 1 gives "last, first". Example: Smith and Ann give "Smith,
                    // Ann"; only Smith gives "Smith, ". When both names are blank, vGstNm keeps
                    // the value it held before, and any format other than 0, 1 or 2 leaves
                    // Guest1_NM unchanged.
                    if (DefaultNameInd == 1 || DefaultNameInd == 0)
                    {
                        // Default - ‘last, first’
                        if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                            vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                        else if (wsGlnm.Trim() != "")
                            vGstNm = wsGlnm.Trim() + ", ";
                        else if (wsGfnm.Trim() != "")
                            vGstNm = wsGfnm.Trim();
                        strBlkFields.Append("Guest1_NM=LEFT('" + fnSqlText(vGstNm) + "',40),");
                    }
                    else if (DefaultNameInd == 2)
                    {
                        // Option 2 - ‘first last’
                        strBlkFields.Append("Guest1_NM=LEFT('" + fnSqlText(wsGfnm.Trim() + " " + wsGlnm.Trim()) + "',40),");
                    }

                    // The separate first and last name columns are written only for formats 1 and
                    // 2, truncated to 30 and 25 characters.
                    if (DefaultNameInd == 1 || DefaultNameInd == 2)
                    {
                        // Option 3 - ‘first’‘last’
                        strBlkFields.Append("C2_N1=LEFT('" + fnSqlText(wsGfnm) + "',30),");
                        strBlkFields.Append("C2_N2=LEFT('" + fnSqlText(wsGlnm) + "',25),");
                    }
                    // The contact name uses the booker's names. Format 1 with only a last name
                    // gives "Smith" with no trailing comma, unlike the guest name. Formats 0 and 2
                    // give "first last", so a missing part leaves a leading or trailing space. Any
                    // other format writes an empty string.
                    string strContName = string.Empty;
                    if (DefaultNameInd == 1)
                    {
                        // Default - ‘last, first’
                        if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                            strContName = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                        else if (wsBlnm.Trim() != "")
                            strContName = wsBlnm.Trim();
                        else if (wsBfnm.Trim() != "")
                            strContName = wsBfnm.Trim();
                    }
                    else if (DefaultNameInd == 2)
                    {
                        // Option 2 - ‘first last’
                        strContName = wsBfnm.Trim() + " " + wsBlnm.Trim();
                    }
                    else if (DefaultNameInd == 0)
                    {
                        // Option 0 - For TEST
                        strContName = wsBfnm.Trim() + " " + wsBlnm.Trim();
                    }

                    // In the update, address and contact fields are always assigned, so a blank
                    // input writes an empty string rather than NULL. fnSqlText returns null for
                    // null input, and concatenating null in C# yields an empty string.
                    strBlkFields.Append("Add1=LEFT('" + fnSqlText(wsGa1) + "',40),");
                    strBlkFields.Append("Add2=LEFT('" + fnSqlText(wsGa2) + "',40),");
                    strBlkFields.Append("Add3=LEFT('" + fnSqlText(wsGa3) + "',40),");
                    strBlkFields.Append("Place=LEFT('" + fnSqlText(wsGcity) + "',25),");
                    strBlkFields.Append("Pin_Cd=LEFT('" + fnSqlText(wsGzip) + "',10),");
                    strBlkFields.Append("Country_Id=" + strGCntr + ",");
                    strBlkFields.Append("Tel=LEFT('" + fnSqlText(wsGmob) + "',40),");
                    strBlkFields.Append("EMail=LEFT('" + fnSqlText(wsGeml) + "',40),");
                    strBlkFields.Append("Mobile=LEFT('" + fnSqlText(wsGrtel) + "',40),");

                    strBlkFields.Append("Cont_NM=LEFT('" + fnSqlText(strContName) + "',40),");
                    strBlkFields.Append("Cont_Add1=LEFT('" + fnSqlText(wsBa1) + "',40),");
                    strBlkFields.Append("Cont_Add2=LEFT('" + fnSqlText(wsBa2) + "',40),");
                    strBlkFields.Append("Cont_Add3=LEFT('" + fnSqlText(wsBa3) + "',40),");
                    strBlkFields.Append("Cont_Place=LEFT('" + fnSqlText(wsBcity) + "',25),");
                    strBlkFields.Append("Cont_Pin_Cd=LEFT('" + fnSqlText(wsBzip) + "',10),");
                    strBlkFields.Append("Cont_Tel=LEFT('" + fnSqlText(wsBrtel) + "',40),");
                    strBlkFields.Append("Cont_EMail=LEFT('" + fnSqlText(wsBeml) + "',40),");
                    // Bare LF line breaks are widened to CRLF before storing, and the instruction
                    // and message texts are truncated to 1000 characters.
                    strBlkFields.Append("Sp_Instruct=LEFT('" + fnSqlText(wsRemr1.Replace("\n", "\r\n")) + "',1000),");
                    strBlkFields.Append("Sp_Message=LEFT('" + fnSqlText(wsRemr2.Replace("\n", "\r\n")) + "',1000),");

                    // H2_NM is assigned only when check-in text exists, so an empty value leaves
                    // the stored text untouched.
                    if (wsCheckin != "")
                        strBlkFields.Append("H2_NM=LEFT('" + fnSqlText(wsCheckin.Replace("\n", "\r\n")) + "',300),");

                    // Rem2 prefers wsRemr3 and falls back to wsFoIns. When both are blank the
                    // column is left as it was, whereas Ps_Nar below is explicitly cleared.
                    if (wsRemr3.Trim() != "")
                        strBlkFields.Append("Rem2=LEFT('" + fnSqlText(wsRemr3.Replace("\n", "\r\n")) + "',240),");
                    else if (wsFoIns.Trim() != "")
                        strBlkFields.Append("Rem2=LEFT('" + fnSqlText(wsFoIns.Replace("\n", "\r\n")) + "',240),");

                    if (wsVstSts.Trim() != "")
                        strBlkFields.Append("Ps_Nar='" + fnSqlText(wsVstSts.Replace("\n", "\r\n")) + "',");
                    else if (wsPsNar != "")
                        strBlkFields.Append("PS_NAR='" + fnSqlText(wsPsNar) + "',");
                    else
                        strBlkFields.Append("PS_NAR=NULL,");

                    strBlkFields.Append("Busin_Source_Id='" + wsBsrc + "',");
                    strBlkFields.Append("Mark_Segmnt_Id='" + wsMksgt + "',");
                    strBlkFields.Append("Guest_ty_id='" + wsGTy + "',");

                    // d2_no is written unquoted, so a non-blank wsGrp must be numeric text.
                    if (wsGrp.Trim() != "")
                        strBlkFields.Append("d2_no=" + wsGrp + ",");
                    else
                        strBlkFields.Append("d2_no=NULL,");

                    if (wsGTax.Trim() != "")
                        strBlkFields.Append("DYN1='" + fnSqlText(wsGTax) + "',");
                    else
                        strBlkFields.Append("DYN1=NULL,");

                    if (wsPBillNo.Trim() != "")
                        strBlkFields.Append("DYN1_ID='" + fnSqlText(wsPBillNo) + "',");
                    else
                        strBlkFields.Append("DYN1_ID=NULL,");

                    if (wsUPLN.Trim() != "")
                        strBlkFields.Append("UPLN='" + fnSqlText(wsUPLN) + "',");
                    else
                        strBlkFields.Append("UPLN=NULL,");

                    if (wsAt1Dt.Trim() != "")
                        strBlkFields.Append("AT1_DT='" + wsAt1Dt.wFormatDate(csDate.wDateFormat.Ymd, true) + "',");
                    else
                        strBlkFields.Append("AT1_DT=NULL,");

                    if (wsED.Trim() != "")
                        strBlkFields.Append("E_D='" + wsED.wFormatDate(csDate.wDateFormat.Ymd, true) + "',");
                    else
                        strBlkFields.Append("E_D=NULL,");

                    if (wsRTCLS.Trim() != "")
                        strBlkFields.Append("RATE_CLASS_TYPE='" + wsRTCLS + "',");
                    else
                        strBlkFields.Append("RATE_CLASS_TYPE=NULL,");

                    strBlkFields.Append("sale_p_id='" + wsSalp + "',");
                    strBlkFields.Append("Bill_Inst_Id='" + wsBinst + "',");
                    strBlkFields.Append("Tariff=" + wsTramt + ",");
                    strBlkFields.Append("Tariff_Occup_For=" + wsTrcnt + ",");
                    strBlkFields.Append("Tariff_Disc_Per=" + wsTrdp + ",");
                    strBlkFields.Append("Tariff_Disc_Amt=" + wsTrda + ",");
                    strBlkFields.Append("Disc_Ty_Id=LEFT('" + fnSqlText(wsTrdn) + "',80),");

                    strBlkFields.Append("DISC_LIQR=" + wsTrdaF + ",");
                    strBlkFields.Append("Plan_Id='" + wsPlnid + "',");
                    strBlkFields.Append("Extra_Adl_Chr=" + wsEaamt + ",");
                    strBlkFields.Append("Extra_Child_Chr=" + wsEcam1 + ",");

                    // Tariff_Forn is assigned only when positive. A base-currency amendment
                    // therefore keeps any foreign tariff stored earlier, while the two
                    // extra-charge foreign amounts are always overwritten.
                    if (wsTramt_f > 0)
                        strBlkFields.Append("Tariff_Forn=" + wsTramt_f + ",");
                    strBlkFields.Append("Extra_Adult_Forn=" + wsEaamt_f + ",");
                    strBlkFields.Append("Extra_Child_Forn=" + wsEcam1_f + ",");

                    strBlkFields.Append("Rate_Ty_Id='" + wsRtty + "',");
                    // @CurrencyId is bound to wsCurid just before execution. The placeholder and
                    // the AddWithValue call must stay together.
                    strBlkFields.Append("Currency_Id=@CurrencyId,");
                    if (wsUpRms.Trim() != "")
                        strBlkFields.Append("REGN_ID=LEFT('" + fnSqlText(wsUpRms) + "',8),");
                    else
                        strBlkFields.Append("REGN_ID=NULL,");
                    if (wsUpResTy.Trim() != "")
                        strBlkFields.Append("A6_IND='" + fnSqlText(wsUpResTy) + "',");
                    else
                        strBlkFields.Append("A6_IND=NULL,");
                    if (wsUpRes.Trim() != "")
                        strBlkFields.Append("N_NM=LEFT('" + fnSqlText(wsUpRes) + "',20),");
                    else
                        strBlkFields.Append("N_NM=NULL,");
                    // Reserve_Status and Reserve_Ty both take wsStat, which this method set to 1.
                    strBlkFields.Append("Conv_Rate='" + wsConvr + "',");
                    strBlkFields.Append("Reserve_Status='" + wsStat + "',");
                    strBlkFields.Append("Reserve_Ty='" + wsStat + "',");
                    strBlkFields.Append("CAdd1=LEFT('" + fnSqlText(wsCa1) + "',40),");
                    strBlkFields.Append("CAdd2=LEFT('" + fnSqlText(wsCa2) + "',40),");
                    strBlkFields.Append("CAdd3=LEFT('" + fnSqlText(wsCa3) + "',40),");
                    strBlkFields.Append("CPlace=LEFT('" + fnSqlText(wsCcity) + "',25),");
                    strBlkFields.Append("CPin_Cd=LEFT('" + fnSqlText(wsCzip) + "',10),");
                    strBlkFields.Append("CTel=LEFT('" + fnSqlText(wsCtel1) + "',40),");
                    strBlkFields.Append("Payment_Mode_Id='" + wsPaymd + "',");
                    strBlkFields.Append("CCard_Party_Id='" + wsCcid + "',");
                    strBlkFields.Append("CCard_No=LEFT('" + fnSqlText(wsCcno) + "',20),");
                    if (wsCcedt != "")
                        strBlkFields.Append("CCard_Exp_Dt='" + wsCcedt.wFormatDate(csDate.wDateFormat.Ymd) + "',");
                    else
                        strBlkFields.Append("CCard_Exp_Dt=NULL,");
                    strBlkFields.Append("Dob=NULL,");
                    strBlkFields.Append("Lang_Id='" + sLanguage + "',");
                    strBlkFields.Append("Cntry_Res_Id='" + wsGNat + "',");

                    // Pickup and drop flags: 1 means the service is charged and 2 means it is
                    // requested without charge. Nothing is appended when neither applies, so the
                    // stored value stays. This branch runs when K2_IND is not 2, while the insert
                    // branch requires K2_IND equal to 1.
                    if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND != 2)
                    {
                        if (wsPkChrg)
                        {
                            strBlkFields.Append("A5_IND=1,");
                        }
                        else if (wsPkup)
                        {
                            strBlkFields.Append("A5_IND=2,");
                        }

                        if (wsDpChrg)
                        {
                            strBlkFields.Append("A1_IND=1,");
                        }
                        else if (wsDrop)
                        {
                            strBlkFields.Append("A1_IND=2,");
                        }
                    }

                    if (J2_IND == 1)
                    {
                        // C8_ID is written unquoted and is touched only when J2_IND is 1.
                        strBlkFields.Append("C8_ID=" + ((strBkPmsId != "") ? strBkPmsId : "NULL") + ",");
                    }

                    strBlkFields.Append("Cr_Loc_ID='" + wsCrLid.Trim() + "',");
                    if (wsTNT_DT != "")
                        strBlkFields.Append("Cr_C_Dt='" + wsTNT_DT.wFormatDate(csDate.wDateFormat.Ymd) + "',");
                    else
                        strBlkFields.Append("Cr_C_Dt=NULL,");

                    strBlkFields.Append("Cr_Reserve_No='" + wsCrEno + "',");
                    strBlkFields.Append("L_No='" + wsCrrno + "',");

                    // UPDATE_DT and A_DT both receive the current UTC expression. The new A_DT is
                    // what makes the next amendment snapshot this version into FO_RESERVE1 again.
                    strBlkFields.Append("UPDATE_BY='" + CRSUserID + "',");
                    strBlkFields.Append("UPDATE_DT=" + CurrUTCDT + ",");
                    strBlkFields.Append("A_DT=" + CurrUTCDT + ",");

                    //Guest_status_Id for Incoming reservation
                    strBlkFields.Append("Guest_status_Id='" + wsGuestSta + "',");
                    strBlkFields.Append("M_Ind='" + wschannel + "',");

                    //'Save the voucher No for the Expedia booking
                    strBlkFields.Append("Rem1=LEFT('" + fnSqlText(wsvoucherNo) + "',80),");

                    //Save the voucher No for the Expedia booking
                    strBlkFields.Append("O_Nm=LEFT('" + fnSqlText(wsRefNo) + "',40),");
                    //BookingNo
                    //'Save the Promocode for the ctrip incoming booking
                    strBlkFields.Append("B1_ID=LEFT('" + fnSqlText(wsProm) + "',100),");

                    // F2_ID is cleared when wsRtFix is nonzero and set to 1 when it is zero.
                    if (wsRtFix != 0) //reversed after feedback
                        strBlkFields.Append("F2_ID=NULL,"); //for CM's fixed rate tariff = 1
                    else
                        strBlkFields.Append("F2_ID=1,");        //tariff is posted based on tariff code and not cm rate code

                    strBlkFields.Append("RESV_MODE_ID='" + wsResMode + "',");

                    strBlkFields.Append("Trv_Agent_Id='" + strTravPmsId.Trim() + "',");

                    // A zero block number clears Rm_Blk_No; the block-posting section below also
                    // runs only for a nonzero VBLKNO.
                    if (VBLKNO != 0)
                        strBlkFields.Append("Rm_Blk_No=" + VBLKNO + ",");
                    else
                        strBlkFields.Append("Rm_Blk_No=NULL,");

                    //'Source ID added into Fo_Reserve7 table
                    strBlkFields.Append("G1_ID= '" + wsSourceID.Trim() + "',");
                    strBlkFields.Append("BS=NULL,");
                    if (wsTrdty.Trim() != "")
                        strBlkFields.Append("B2_ID= '" + wsTrdty.Trim() + "', ");                    //changed to B2_ID from TM_ID
                    else
                        strBlkFields.Append("B2_ID=NULL, ");
                    //Print Option : 28Sep2019--Start
                    if (wsCrDR_A != 0)
                        strBlkFields.Append(" DR_A=" + wsCrDR_A + ",");
                    else
                        strBlkFields.Append(" DR_A=NULL,");
                    if (wsCrDR_D.Trim() != "")
                        strBlkFields.Append(" DR_D= '" + wsCrDR_D.wFormatDate(csDate.wDateFormat.Ymd) + "',");
                    else
                        strBlkFields.Append(" DR_D=NULL,");
                    if (wsCmpl_Rem.Trim() != "")
                        strBlkFields.Append(" A2_RM= LEFT('" + fnSqlText(wsCmpl_Rem) + "',20),");//19Mar --Save the Card Message
                    else
                        strBlkFields.Append(" A2_RM=NULL,");
                    if (wsDisFood != 0)
                        strBlkFields.Append(" DISC_FOOD=" + wsDisFood + ", ");
                    else
                        strBlkFields.Append(" DISC_FOOD=NULL,");
                    //Print Option : 28Sep2019--End
                    if (wsSharer != "")
                    {
                        // SH_IND is the one SET item without a trailing comma; the items after it
                        // start with " ,". A3_NO is cleared only when there is no sharer, and
                        // otherwise keeps its stored value.
                        strBlkFields.Append(" SH_IND=" + wsSharer + " ");
                    }
                    else
                    {
                        strBlkFields.Append(" SH_IND=NULL, A3_NO=NULL ");
                    }

                    strBlkFields.Append(" ,PLAN_AMT=" + wsPlnAmt);
                    strBlkFields.Append(" ,PLAN_AMT_FORN=" + wsPlnAmt_f);
                    strBlkFields.Append(" ,PL_C=" + wsPcam1);
                    strBlkFields.Append(" ,PL_C_F=" + wsPcam1_f);
                    strBlkFields.Append(" ,A3_1=1");
                    // These flags are normalised to 1 or NULL, whatever nonzero value the source
                    // field holds.
                    if (wsC5Id != 0) strBlkFields.Append(" ,C5_ID=1"); else strBlkFields.Append(" ,C5_ID=NULL");
                    if (wsK_Ind != 0) strBlkFields.Append(" ,K_IND=1"); else strBlkFields.Append(" ,K_IND=NULL");
                    if (wsGr_Ldr != 0) strBlkFields.Append(" ,C4_ID=1"); else strBlkFields.Append(" ,C4_ID=NULL");
                    if (wsVisitPurpose != "")
                        strBlkFields.Append(" ,H1_ID='" + fnSqlText(wsVisitPurpose) + "'");
                    else
                        strBlkFields.Append(" ,H1_ID=NULL");

                    // The WHERE clause repeats the lookup key used above, including R_No when
                    // W3_IND is 1, so exactly the row found earlier is updated.
                    strBlkFields.Append(" WHERE ");
                    strBlkFields.Append(" Company_Id='" + crCompanyID + "' AND");
                    if (W3_IND == 1) strBlkFields.Append(" R_No= " + wsPmEno + " AND");
                    strBlkFields.Append(" Reserve_No= " + wsPmrno);


                    cmdTran.CommandText = strBlkFields.ToString();
                    // Parameters are cleared before the currency is added, so no parameter left
                    // from an earlier statement is sent, and cleared again afterwards for the
                    // statements that follow.
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CurrencyId", wsCurid);
                    cmdTran.ExecuteNonQuery();
                    cmdTran.Parameters.Clear();
                }
                else
                {
                    // No FO_RESERVE row exists to amend. The method stops before any of its own
                    // writes have run, and nothing after this point executes.
                    return false;
                }
            }

            #region "Get global Time"
            string strTm = ""; string[] arrTm;
            // fnGetGlobalTime must return a date and a time separated by a space. Splitting on the
            // space gives the date for Reserve_Dt and the time for Reserve_Tm; a value without a
            // space makes arrTm[1] throw.
            string strGTimeIND = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            arrTm = strGTimeIND.Split(' ');
            // Example: a time part of "14:05:33" becomes "14.05". That value is inserted unquoted
            // as a number, and the time part needs at least five characters for Substring.
            strTm = arrTm[1].ToString().Replace(':', '.').Substring(0, 5);
            #endregion

            // Insert path. strFields and strDT grow in step, and every column name added to
            // strFields must get exactly one value in strDT in the same position, or the INSERT
            // fails or shifts data into the wrong columns.
            if (wsReqTy == 1 || wsResty.Trim() == "N")
            {
                strFields = "Company_Id,";
                strDT = strDT + "'" + crCompanyID + "',";

                if (W3_IND == 1)
                {
                    strFields += "R_No,";
                    strDT = strDT + wsPmEno + ",";
                }
                strFields += "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                // Reserve_Dt is quoted and Reserve_Tm is not, so the time goes in as a numeric
                // value such as 14.05.
                strDT = strDT + wsPmrno + ",'" + arrTm[0].ToString() + "'," + strTm + ",'" + CRSUserID.Trim() + "',";


                strFields += "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                intPax = wsAdl + wsCh1 + wsCh2 + wsCh3;
                strDT = strDT + "'" + wsRmty.Trim() + "','" + wsAdt.wFormatDate(csDate.wDateFormat.Ymd) + "','" + wsAtm.Trim() + "',";

                // Unlike the update, the insert stores NULL for empty optional text. The flight
                // checks here compare without Trim, so a whitespace-only flight is stored as text.
                if (wsAfl != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsAfl) + "',30),";
                else
                    strDT = strDT + "NULL,";

                strDT = strDT + "'" + wsDdt.wFormatDate(csDate.wDateFormat.Ymd) + "','" + wsDtm.Trim() + "',";
                if (wsDfl != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsDfl.Trim()) + "',30),";
                else
                    strDT = strDT + "NULL,";

                strDT = strDT + wsRms + "," + intPax + ",";
                strDT = strDT + wsAdl + "," + wsCh1 + "," + wsCh2 + "," + wsCh3 + ",";

                // A4_Ind is always listed; only its value depends on J1_IND. Here the infant count
                // is inserted unquoted.
                if (J1_IND == 1)
                {
                    strFields += "A4_Ind,";
                    strDT = strDT + wsInf + ",";
                }
                else
                {
                    strFields += "A4_Ind,";
                    strDT = strDT + "NULL,";
                }

                // These six columns take the next six values: Guest_Id, Gend_Id, Guest_Party_Id
                // and GUEST_PARTY_NM are appended first, then title and formatted name.
                strFields += "Guest_Id,Gend_Id,Guest_Party_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                strDT = strDT + wsPGid + ",";
                if (wsGgend.Trim() != "")
                    strDT = strDT + "'" + wsGgend.Trim() + "',";
                else
                    strDT = strDT + "NULL,";

                if (strComPmsId.Trim() != "")
                    strDT = strDT + "'" + strComPmsId.Trim() + "',";
                else
                    strDT = strDT + "NULL,";

                if (wsCnm.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsCnm) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (DefaultNameInd == 1 || DefaultNameInd == 0)
                {
                    // Default - ‘last, first’
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        vGstNm = wsGfnm.Trim();
                }
                else if (DefaultNameInd == 2)
                {
                    // Option 2 - ‘first last’
                    vGstNm = wsGfnm.Trim() + " " + wsGlnm.Trim();
                }
                // vGstNm is trimmed here, so a guest with only a last name is stored as "Smith,"
                // without the trailing space the update keeps.
                strDT = strDT + "'" + wsGtit.Trim() + "',LEFT('" + fnSqlText(vGstNm.Trim()) + "',40),";

                // C2_N1 becomes NULL for a blank first name, while C2_N2 always gets LEFT of the
                // last name, even when it is empty.
                if (DefaultNameInd == 1 || DefaultNameInd == 2)
                {
                    strFields += "C2_N1,C2_N2,";

                    if (wsGfnm != "")
                        strDT = strDT + "LEFT('" + fnSqlText(wsGfnm) + "',30),";
                    else
                        strDT = strDT + "NULL,";

                    strDT = strDT + "LEFT('" + fnSqlText(wsGlnm) + "',25),";
                }
                string strContName = string.Empty;
                if (DefaultNameInd == 1)
                {
                    // Default - ‘last, first’
                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                        strContName = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "")
                        strContName = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "")
                        strContName = wsBfnm.Trim();
                }
                else if (DefaultNameInd == 2)
                {
                    // Option 2 - ‘first last’
                    strContName = wsBfnm.Trim() + " " + wsBlnm.Trim();

                }
                else if (DefaultNameInd == 0)
                {
                    // Option 0 - For TEST
                    strContName = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }

                // These 56 columns are filled one for one by the value blocks that follow, up to
                // Cntry_Res_Id. Adding or removing a name here needs the matching value change
                // below.
                strFields += "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";
                strFields += "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";
                strFields += "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";
                strFields += "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";
                strFields += "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";
                strFields += "Reserve_Status,Reserve_Ty,DEPOSIT_AMT,CAdd1,CAdd2,";
                strFields += "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";
                strFields += "Lang_Id,Cntry_Res_Id,";


                if (wsGa1.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsGa1.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (wsGa2.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsGa2.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (wsGa3.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsGa3.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (wsGcity.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsGcity.Trim()) + "',25),";
                else
                    strDT = strDT + "NULL,";

                if (wsGzip.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsGzip.Trim()) + "',10),";
                else
                    strDT = strDT + "NULL,";

                // The country id is quoted without fnSqlText, so it must not contain a quote.
                if (wsGcntr != "")
                    strDT = strDT + "'" + wsGcntr + "',";
                else
                    strDT = strDT + "NULL,";

                if (wsGmob.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsGmob.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (wsGeml.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsGeml.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (wsGrtel.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsGrtel.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (strContName.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(strContName.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (wsBa1.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsBa1.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";
                if (wsBa2.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsBa2.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";
                if (wsBa3.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsBa3.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";
                if (wsBcity.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsBcity.Trim()) + "',25),";
                else
                    strDT = strDT + "NULL,";
                if (wsBzip.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsBzip.Trim()) + "',10),";
                else
                    strDT = strDT + "NULL,";
                if (wsBrtel.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsBrtel.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";
                if (wsBeml.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsBeml.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";
                if (wsRemr1.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsRemr1.Replace("\n", "\r\n")) + "',1000),";
                else
                    strDT = strDT + "NULL,";


                if (wsRemr2.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsRemr2.Replace("\n", "\r\n")) + "',1000),";
                else
                    strDT = strDT + "NULL,";

                if (wsBsrc.Trim() != "")
                    strDT = strDT + "'" + wsBsrc.Trim() + "',";
                else
                    strDT = strDT + "NULL,";
                if (wsMksgt.Trim() != "")
                    strDT = strDT + "'" + wsMksgt.Trim() + "',";
                else
                    strDT = strDT + "NULL,";
                if (wsGTy.Trim() != "")
                    strDT = strDT + "'" + wsGTy.Trim() + "',";
                else
                    strDT = strDT + "NULL,";
                if (wsBinst.Trim() != "")
                    strDT = strDT + "'" + wsBinst.Trim() + "',";
                else
                    strDT = strDT + "NULL,";
                if (wsGrp.Trim() != "")
                    strDT = strDT + "'" + wsGrp.Trim() + "',";
                else
                    strDT = strDT + "NULL,";
                if (wsSalp.Trim() != "")
                    strDT = strDT + "'" + wsSalp.Trim() + "',";
                else
                    strDT = strDT + "NULL,";


                // Tariff and Tariff_Occup_For are sent as quoted text and rely on SQL Server
                // converting them to the column types.
                strDT = strDT + "'" + wsTramt + "','" + wsTrcnt + "',";

                // A zero discount percentage, amount or liquor discount is stored as NULL here,
                // while the update writes 0.
                if (wsTrdp != 0)
                    strDT = strDT + wsTrdp + ",";
                else
                    strDT = strDT + "NULL,";
                if (wsTrda != 0)
                    strDT = strDT + wsTrda + ",";
                else
                    strDT = strDT + "NULL,";
                if (wsTrdn != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsTrdn) + "',80),";
                else
                    strDT = strDT + "NULL,";
                if (wsTrdaF != 0)
                    strDT = strDT + wsTrdaF + ",";
                else
                    strDT = strDT + "NULL,";
                strDT = strDT + "'" + wsPlnid + "',";
                if (wsEaamt != 0)
                    strDT = strDT + wsEaamt + ",";
                else
                    strDT = strDT + "NULL,";
                if (wsEcam1 != 0)
                    strDT = strDT + wsEcam1 + ",";
                else
                    strDT = strDT + "NULL,";
                strDT = strDT + "'" + wsRtty + "',";
                if (wsUpRms.Trim() != "")
                    strDT = strDT + "'" + fnSqlText(wsUpRms.Trim()) + "',";
                else
                    strDT = strDT + "NULL,";
                if (wsUpResTy.Trim() != "")
                    strDT = strDT + "'" + fnSqlText(wsUpResTy.Trim()) + "',";
                else
                    strDT = strDT + "NULL,";
                if (wsUpRes.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsUpRes.Trim()) + "',20),";
                else
                    strDT = strDT + "NULL,";
                // Currency_Id uses the same @CurrencyId placeholder as the update, bound to
                // wsCurid before execution.
                strDT = strDT + "@CurrencyId,";
                if (wsConvr != 0)
                    strDT = strDT + wsConvr + ",";
                else
                    strDT = strDT + "NULL,";
                // Reserve_Status (unquoted), Reserve_Ty (quoted) and DEPOSIT_AMT. DEPOSIT_AMT is
                // the literal NULL unless the tax indicator turned it into the total tariff.
                strDT = strDT + wsStat + ",'" + wsStat + "'," + strInTotTartiff + ",";


                if (wsCa1.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsCa1.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (wsCa2.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsCa2.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (wsCa3.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsCa3.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";

                if (wsCcity.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsCcity) + "',25),";
                else
                    strDT = strDT + "NULL,";

                if (wsCzip.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsCzip.Trim()) + "',10),";
                else
                    strDT = strDT + "NULL,";

                if (wsCtel1.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsCtel1.Trim()) + "',40),";
                else
                    strDT = strDT + "NULL,";


                if (wsPaymd.Trim() != "")
                    strDT = strDT + "'" + wsPaymd + "',";
                else
                    strDT = strDT + "NULL,";


                if (wsCcid != "")
                    strDT = strDT + "'" + wsCcid.Trim() + "',";
                else
                    strDT = strDT + "NULL,";


                if (wsCcno.Trim() != "")
                    strDT = strDT + "'" + fnSqlText(wsCcno.Trim()) + "',";
                else
                    strDT = strDT + "NULL,";


                if (wsCcedt.Trim() != "")
                    strDT = strDT + "'" + wsCcedt.wFormatDate(csDate.wDateFormat.Ymd) + "',";
                else
                    strDT = strDT + "NULL,";

                // This adds Dob as NULL, then the language and nationality, which ends the 56
                // columns listed above.
                strDT = strDT + "NULL,'" + sLanguage + "','" + wsGNat + "',";

                // The pickup and drop columns are added to the column list only when a value is
                // actually written, keeping names and values paired.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND == 1)
                {
                    if (wsPkChrg)
                    {
                        strFields += "A5_IND,";
                        strDT += "'1',";
                    }
                    else if (wsPkup)
                    {
                        strFields += "A5_IND,";
                        strDT += "'2',";
                    }

                    if (wsDpChrg)
                    {
                        strFields += "A1_IND,";
                        strDT += "'1',";
                    }
                    else if (wsDrop)
                    {
                        strFields += "A1_IND,";
                        strDT += "'2',";
                    }
                }

                // When J2_IND is 1, C8_ID is always listed, with NULL when no booking id is
                // present.
                if (J2_IND == 1)
                {
                    strFields += "C8_ID,";
                    if (strBkPmsId != "")
                        strDT += strBkPmsId + ",";
                    else
                        strDT += "NULL,";
                }

                strFields += "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                strDT = strDT + "'" + wsCrLid.Trim() + "',";

                if (wsTNT_DT != "")
                    strDT = strDT + "'" + wsTNT_DT.wFormatDate(csDate.wDateFormat.Ymd) + "',";
                else
                    strDT = strDT + "NULL,";

                // Cr_Reserve_No is NULL on insert, whereas the update writes wsCrEno. L_No takes
                // wsCrrno in both branches.
                strDT = strDT + "NULL,'" + wsCrrno + "',";

                strDT = strDT + "'" + CRSUserID + "'," + CurrUTCDT + ",";

                //Guest_status_Id for Incoming reservation
                strFields += "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";
                strFields += "Trv_Agent_Id,Rm_Blk_No,";
                strFields += "Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";

                if (wsGuestSta.Trim() != "")
                    strDT = strDT + "'" + wsGuestSta.Trim() + "',";
                else
                    strDT = strDT + "NULL,";

                //Channel
                if (wschannel.Trim() != "")
                    strDT = strDT + "'" + wschannel.Trim() + "',";
                else
                    strDT = strDT + "NULL,";

                //Voucher No
                if (wsvoucherNo != null)
                    strDT = strDT + "LEFT('" + fnSqlText(wsvoucherNo) + "',80),";
                else
                    strDT = strDT + "NULL,";

                //Voucher No and BookingNo
                if (wsRefNo.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsRefNo) + "',40),";
                else
                    strDT = strDT + "NULL,";

                //Promocode
                if (wsProm.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsProm) + "',100),";
                else
                    strDT = strDT + "NULL,";

                if (wsRtFix != 0)  //reversed after feedback
                    strDT += "NULL,";
                else
                    strDT += "1,";


                if (wsResMode.Trim() != "")
                    strDT = strDT + "'" + wsResMode.Trim() + "',";
                else
                    strDT = strDT + "NULL,";

                if (strTravPmsId.Trim() != "")
                    strDT = strDT + "'" + strTravPmsId.Trim() + "',";
                else
                    strDT = strDT + "NULL,";

                if (VBLKNO != 0)
                    strDT = strDT + VBLKNO + ",";
                else
                    strDT = strDT + "NULL,";

                //'CM NEW LOGIC 12-jun-19
                strDT = strDT + wsTramt_f + ",";
                strDT = strDT + wsEaamt_f + ",";
                strDT = strDT + wsEcam1_f + ",";

                if (wsSourceID.Trim() != "")
                    strDT = strDT + "'" + wsSourceID.Trim() + "',";
                else
                    strDT = strDT + "NULL,";

                XmlNodeList Fixed_Rates = null;
                if (Fixed_Rates != null)
                {
                    strDT = strDT + Fixed_Rates.Count + ",";
                }
                else
                {
                    strDT += "NULL,";
                }
                if (wsTrdty.Trim() != "")
                {
                    strDT = strDT + "'" + wsTrdty.Trim() + "',";
                }
                else
                {
                    strDT += "NULL,";
                }
                if (wsDisFood != 0)
                    strDT = strDT + wsDisFood + ",";
                else
                    strDT = strDT + "NULL,";

                if (wsCrDR_A != 0)
                    strDT = strDT + wsCrDR_A + ",";
                else
                    strDT = strDT + "NULL,";

                if (wsCrDR_D.Trim() != "")
                    strDT = strDT + "'" + wsCrDR_D.wFormatDate(csDate.wDateFormat.Ymd).Trim() + "',";
                else
                    strDT = strDT + "NULL,";

                if (wsCmpl_Rem.Trim() != "")
                    strDT = strDT + "LEFT('" + fnSqlText(wsCmpl_Rem) + "',20),";
                else
                    strDT = strDT + "NULL,";

                // SH_IND gets the sharer value unquoted and A3_NO is always NULL on insert. No
                // comma follows, matching the end of the column list.
                if (wsSharer != "")
                {
                    strDT = strDT + wsSharer + ",NULL";
                }
                else
                {
                    strDT += "NULL,NULL";
                }
                strFields += ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";
                strDT = strDT + "," + wsPlnAmt + ","+ wsPlnAmt_f + "," + wsPcam1 + "," + wsPcam1_f;
                strFields += ",A3_1";
                strDT += ",1";

                strFields += ",C5_ID";
                // C5_ID is stored only when wsC5Id is exactly 1, while the update treats any
                // nonzero value as 1.
                if (wsC5Id == 1) strDT = strDT + "," + wsC5Id; else strDT = strDT + ",NULL";

                strFields += ",K_IND";
                // K_IND stores the raw wsK_Ind value on insert, whereas the update normalises it
                // to 1.
                if (wsK_Ind != 0) strDT = strDT + "," + wsK_Ind; else strDT = strDT + ",NULL";

                strFields += ",H2_NM";
                if (wsCheckin != "") strDT = strDT + ",LEFT('" + fnSqlText(wsCheckin.Replace("\n", "\r\n")) + "',300)"; else strDT = strDT + ",NULL";

                strFields += ",REM2,PS_NAR";
                // As in the update, REM2 prefers wsRemr3 and falls back to wsFoIns. PS_NAR prefers
                // the visit status text and falls back to wsPsNar, and both get NULL when empty.
                if (wsRemr3.Trim() != "") strDT = strDT + ",LEFT('" + fnSqlText(wsRemr3.Replace("\n", "\r\n")) + "',240)"; else if (wsFoIns.Trim() != "") strDT = strDT + ",LEFT('" + fnSqlText(wsFoIns.Replace("\n", "\r\n")) + "',240)"; else strDT = strDT + ",NULL";
                if (wsVstSts.Trim() != "") strDT = strDT + ",'" + fnSqlText(wsVstSts.Replace("\n", "\r\n")) + "'"; else if (wsPsNar != "") strDT = strDT + ",'" + fnSqlText(wsPsNar) + "'"; else strDT = strDT + ",NULL";

                // These columns are listed only when they have a value; otherwise they are left
                // out, so the table's defaults apply to them.
                if (wsGr_Ldr == 1) { strFields += ",C4_ID"; strDT += ",1"; }
                if (wsVisitPurpose != "") { strFields += ",H1_ID"; strDT = strDT + ",'" + fnSqlText(wsVisitPurpose) + "'"; }

                if (wsGTax != "") { strFields += ",DYN1"; strDT = strDT + ",'" + fnSqlText(wsGTax) + "'"; }
                if (wsPBillNo != "") { strFields += ",DYN1_ID"; strDT = strDT + ",'" + fnSqlText(wsPBillNo) + "'"; }
                if (wsUPLN != "") { strFields += ",UPLN"; strDT = strDT + ",'" + fnSqlText(wsUPLN) + "'"; }
                // AT1_DT, E_D and RATE_CLASS_TYPE are always listed, with NULL for blank input, so
                // their values are explicit on insert.
                if (wsAt1Dt != "") { strFields += ",AT1_DT"; strDT = strDT + ",'" + wsAt1Dt.wFormatDate(csDate.wDateFormat.Ymd, true) + "'"; }
                else { strFields += ",AT1_DT"; strDT += ",NULL"; }
                if (wsED != "") { strFields += ",E_D"; strDT = strDT + ",'" + wsED.wFormatDate(csDate.wDateFormat.Ymd, true) + "'"; }
                else { strFields += ",E_D"; strDT += ",NULL"; }

                if (wsRTCLS.Trim() != "") { strFields += ",RATE_CLASS_TYPE"; strDT = strDT + ",'" + wsRTCLS + "'"; }
                else { strFields += ",RATE_CLASS_TYPE"; strDT += ",NULL"; }

                // TAR_FIX_IND is added, with the value 1, only when TARFIXIND is 2.
                if (TARFIXIND == 2) { strFields += ",TAR_FIX_IND"; strDT += ",1"; }

                strSql = "Insert into Fo_Reserve (" + strFields + ") values(" + strDT + ")";

                cmdTran.CommandText = strSql;
                // @CurrencyId is bound just before execution and cleared after, as in the update
                // path.
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CurrencyId", wsCurid);
                cmdTran.ExecuteNonQuery();
                cmdTran.Parameters.Clear();
            }

            #region Room Blocking
            // Block posting runs only for a booking against a room block (nonzero VBLKNO) that
            // also carries a travel-agent id.
            if (VBLKNO != 0)
            {
                string strRmTy = "";
                int intTrnType = 0;
                DateTime pdtTo = wsDdt.wFormatDate();
                DateTime pdtFrom = wsAdt.wFormatDate();
                // pdtTo becomes the last night of the stay. Example: arrival on the 10th and
                // departure on the 13th gives 3 days and a last night on the 12th. A same-day stay
                // keeps the departure date.
                TimeSpan ts = pdtTo.Subtract(pdtFrom);
                int RtnDays = ts.Days;
                if (RtnDays != 0) pdtTo = pdtTo.AddDays(-1);
                string strSQL1 = string.Empty;
                string strBlockType = string.Empty;

                if (strTravPmsId != "")
                {
                    // With wsBlkAdj at 0, the block is checked against FO_RM_BLK for validity
                    // before posting. Otherwise, the fnChkBlkPos path below is used.
                    if (wsBlkAdj == 0)
                    {
                        // A flexible room type, when given, replaces the booked room type both for
                        // the block lookup and for the postings.
                        if (wsFlxiRmTy != "") strRmTy = wsFlxiRmTy; else strRmTy = wsRmty;

                        // This finds the active block for this agent and room type whose date
                        // range covers the whole stay, from arrival to last night, limited to
                        // block types 1 to 4.
                        strSQL1 = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk " +
                            " Where  Company_Id   = '" + crCompanyID + "' And Room_Ty_Id   = '" + strRmTy + "' And Trv_Agent_Id = '" +
                            strTravPmsId.Trim() + "' " + " And Status_Ind   = 1  And Rm_Blk_No   = " + VBLKNO +
                            " And ('" + wsAdt.wFormatDate(csDate.wDateFormat.Ymd) + "'" + ">= Fr_Dt And '" + pdtTo.wFormatDate(csDate.wDateFormat.Ymd) + "'" + " <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                        cmdTran.CommandText = strSQL1;

                        DataSet ds1 = new DataSet();
                        SqlDataAdapter sd2 = new SqlDataAdapter(cmdTran);
                        sd2.Fill(ds1);

                        for (int z = 0; z < ds1.Tables[0].Rows.Count; z++)
                        {

                            // strBlockType is overwritten on each pass, so after the loop it holds
                            // the last row's Blk_Type. If no row matched, it stays empty and none
                            // of the type-specific postings below run.
                            strBlockType = ds1.Tables[0].Rows[z]["Blk_Type"].ToString().Trim();

                            strSQL1 = "";
                            // Sums the rooms already posted to the block for each night of the
                            // stay. On an amendment, this reservation's own rows are excluded so
                            // they are not counted against it.
                            strSQL1 = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id " +
                                " From Fo_Rm_Blk_Pos  Where  Company_Id = '" + crCompanyID + "'  And Room_Ty_Id = '" + ds1.Tables[0].Rows[z]["Room_Ty_Id"].ToString().Trim() + "'  And Rm_Blk_No  = " +
                               ds1.Tables[0].Rows[z]["Rm_Blk_No"].ToString().Trim() + "   And ( Status_Dt  >= '" + wsAdt.wFormatDate(csDate.wDateFormat.Ymd) + "'  And   Status_Dt  <= '" + pdtTo.wFormatDate(csDate.wDateFormat.Ymd) + "') ";
                            if (wsReqTy == 2 && wsResty == "E")
                                strSQL1 = strSQL1 + " And Res_No<>" + wsPmrno;

                            strSQL1 = strSQL1 + " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";

                            DataSet ds4 = new DataSet();
                            cmdTran.CommandText = strSQL1;
                            SqlDataAdapter sd3 = new SqlDataAdapter(cmdTran);
                            sd3.Fill(ds4);

                            //   ******************************
                            //    Block availability Checking
                            //   ******************************

                            int intPos = 0, intavail = 0, intRms = 0, intTol_Rms = 0;
                            string strSQL = ""; string strChkRBlkAvl = ""; DataSet dsVal = new DataSet(); SqlDataAdapter daVal = new SqlDataAdapter();

                            // The room availability check runs only when wsCrcby is "IRS".
                            if (wsCrcby == "IRS")
                            {
                                // N6_IND from FO_CONTROL decides whether reserved ('R') rooms
                                // count against availability only when they have A_IND=1, or
                                // always.
                                strSQL = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID='" + crCompanyID.Trim() + "'";
                                cmdTran.CommandText = strSQL;
                                daVal = new SqlDataAdapter(cmdTran);
                                daVal.Fill(dsVal);
                                if (dsVal.Tables[0].Rows.Count != 0)
                                {
                                    strChkRBlkAvl = dsVal.Tables[0].Rows[0]["N6_IND"].ToString();
                                }

                                #region "inventory check"
                                //' **************************
                                //' Room Availability Checking
                                //' **************************
                                //STEP 1
                                strSQL = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + ds1.Tables[0].Rows[z]["Room_Ty_Id"].ToString().Trim() + "'";
                                cmdTran.CommandText = strSQL;
                                // The total room count for the block's room type; a missing
                                // room-type row gives 0.
                                intPos = Convert.ToInt32(cmdTran.ExecuteScalar());

                                //  STEP 2
                                strSQL = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + ds1.Tables[0].Rows[z]["Room_Ty_Id"].ToString().Trim() + "' AND STATUS_DT='" + wsAdt.wFormatDate(csDate.wDateFormat.Ymd) + "'";

                                if (strChkRBlkAvl == "1")
                                    strSQL += " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                                else
                                    strSQL += " AND STATUS_IND IN ('A','M','B','R')";

                                if (wsReqTy == 2 && wsResty == "E")
                                    strSQL += " And Room_Reserve_No<>" + wsPmrno;

                                strSQL += " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                                cmdTran.CommandText = strSQL;
                                // GROUP BY on a single date yields at most one row. With none,
                                // ExecuteScalar returns null and Convert.ToInt32 gives 0.
                                intTol_Rms = Convert.ToInt32(cmdTran.ExecuteScalar());


                                //' STEP 3
                                for (int i = 0; i < ds4.Tables[0].Rows.Count; i++)
                                {
                                    if (ds4.Tables[0].Rows[i]["Rooms"].ToString() != "")
                                    {
                                        intRms = Convert.ToInt32(ds4.Tables[0].Rows[i]["Rooms"].ToString());
                                        // Example: 20 rooms in total and 20 held gives 0, so the
                                        // block is refused unless vUsrBlkPrv is nonzero. The
                                        // exception propagates out of this method.
                                        intavail = intPos - intTol_Rms;
                                        if (intavail <= 0)
                                        {
                                            if (vUsrBlkPrv == 0)
                                                throw new Exception("Block Rooms not available");
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                        #region "Block posting"
                        // Earlier block-linked room positions (Trn_Ind 6) for this reservation are
                        // deleted first, so an amendment reposts rather than adding to them.
                        strSQL1 = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + crCompanyID + "'  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + "  And Trn_Ind         = 6 ";
                        cmdTran.CommandText = strSQL1;
                        cmdTran.ExecuteNonQuery();


                        // Block type 1: old type-2 block positions are removed, then a room
                        // position is posted against the block and a type-2 block position is
                        // created. Either helper returning false throws with its name as the
                        // message.
                        if (strBlockType == "1")
                        {
                            strSQL1 = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'  AND  TRN_TYPE   = 2  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strSQL1;
                            cmdTran.ExecuteNonQuery();

                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");

                            }
                            intTrnType = 2;
                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, intTrnType.ToString(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");

                            }
                        }
                        else if (strBlockType == "2")
                        {


                            // Block type 2 clears transaction types 2, 3 and 4, posts the room
                            // position, then posts block type 2, or 3 when a flexible room type is
                            // used.
                            strSQL1 = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strSQL1;
                            cmdTran.ExecuteNonQuery();

                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");

                            }

                            intTrnType = 2;
                            if (wsFlxiRmTy != "") intTrnType = 3;
                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, intTrnType.ToString(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");

                            }
                        }
                        else if (strBlockType == "3" || strBlockType == "4")
                        {

                            // Block types 3 and 4 post only block positions, with no FO_ROOM_POS
                            // row, using transaction type 6, or 3 for a flexible room type.
                            strSQL1 = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'  AND  TRN_TYPE IN(2,3,6) AND RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strSQL1;
                            cmdTran.ExecuteNonQuery();

                            //'IRS for Date wise Blocking *******************************************
                            intTrnType = 6;
                            if (wsFlxiRmTy != "") intTrnType = 3;
                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, intTrnType.ToString(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        #endregion

                    }
                    else
                    {
                        #region "Block Posting"
                        // Block-adjust path: fnChkBlkPos is called with the stay, room counts,
                        // user privilege and override flag before any posting in this branch.
                        DataTable dtblkpos = fnChkBlkPos(crCompanyID, wsReqTy, strTravPmsId, VBLKNO,
                        wsRmty, wsAdt, wsDdt, wsFlxiRmTy, vUsrBlkPrv, Convert.ToInt32(wsRms), wsOvrBlkBk,
                        cmdTran);
                        // One pass for the booked room type, treated as block type 2, plus a
                        // second pass for the flexible room type, treated as block type 3, when
                        // one is given.
                        for (int z = 0; z < (wsFlxiRmTy != "" ? 2 : 1); z++)
                        {
                            if (z == 1)
                            {
                                strBlockType = "3";
                                strRmTy = wsFlxiRmTy;
                            }
                            else
                            {
                                strBlockType = "2";
                                strRmTy = wsRmty;
                            }

                            strSQL1 = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + crCompanyID + "'  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + "  And Trn_Ind         = 6 ";
                            cmdTran.CommandText = strSQL1;
                            // The FO_ROOM_POS delete runs only on the first pass. Run on the
                            // second pass, it would remove the room positions the first pass had
                            // just created.
                            if (z == 0) cmdTran.ExecuteNonQuery();

                            if (strBlockType == "1")
                            {
                                strSQL1 = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'  AND  TRN_TYPE   = 2  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strSQL1;
                                cmdTran.ExecuteNonQuery();

                                if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");

                                }
                                intTrnType = 2;
                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, intTrnType.ToString(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (strBlockType == "2")
                            {
                                // The first pass clears types 2, 3 and 4. This also removes the
                                // type-3 flexible-room rows from an earlier run before the second
                                // pass posts them again.
                                strSQL1 = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strSQL1;
                                cmdTran.ExecuteNonQuery();

                                if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");

                                }

                                intTrnType = 2;
                                if (z == 1)
                                {
                                    intTrnType = 3;
                                }
                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, intTrnType.ToString(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");

                                }

                            }
                            else if (strBlockType == "3" || strBlockType == "4")
                            {
                                //Full Block
                                strSQL1 = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'  AND  TRN_TYPE   = 6  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strSQL1;
                                cmdTran.ExecuteNonQuery();

                                //'IRS for Date wise Blocking *******************************************
                                intTrnType = 6;
                                if (wsFlxiRmTy != "") intTrnType = 3;
                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), strRmTy.Trim(), wsPmrno.ToString(), VBLKNO, intTrnType.ToString(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }

                            }
                        }
                        #endregion

                    }

                }
            }
            #endregion

            // Fo_Reserve_C is replaced by delete and insert, so an amended reservation still has
            // exactly one row of second and third child extra and plan charges.
            SQL1 = " Delete From Fo_Reserve_C Where Company_ID  = '" + crCompanyID.Trim() + "'And R_No = " + wsPmrno;
            cmdTran.CommandText = SQL1;
            cmdTran.ExecuteNonQuery();
            SQL1 = "insert into Fo_Reserve_C ";
            SQL1 += "(Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F) ";
            SQL1 += "values ";

            // All values are quoted and rely on SQL Server's implicit conversion. wsPcam2/wsPcam3
            // come from the plan lookup near the top when it returned them.
            SQL1 += "('" + crCompanyID.ToString() + "','" + wsPmrno + "','" + wsEcam2 + "','" + wsEcam3 + "','" + wsEcam2_f + "','" + wsEcam3_f + "','" + wsPcam2 + "','" + wsPcam3 + "','" + wsPcam2_f + "','" + wsPcam3_f + "')";

            cmdTran.CommandText = SQL1;
            cmdTran.ExecuteNonQuery();

            #region "Reservation daily Rate"
            // With an empty _dtTrfLog, this section is skipped entirely. On an amendment, the
            // existing daily-rate rows are then neither audited nor deleted, because that happens
            // inside the loop.
            if (_dtTrfLog.Rows.Count > 0)
            {
                int intCnt = 0; string strInsData = ""; Hashtable ht = null; string strCrDt = "";
                for (int j = 0; j <= _dtTrfLog.Rows.Count - 1; j++)
                {
                    DateTime date1 = Convert.ToDateTime(_dtTrfLog.Rows[j]["ArriveDt"]);
                    wsTDate = date1.ToString("yyyy-MM-dd");
                    // wsRmty is overwritten with each row's room type. After the loop it holds the
                    // last row's value, and the room posting at the end of the method uses it.
                    wsTRtty = _dtTrfLog.Rows[j]["RateTyId"].ToString().Trim(); wsRmty = _dtTrfLog.Rows[j]["RoomTyId"].ToString().Trim();
                    // A blank TrfAmt keeps the previous row's amount in wsCTTa1; only positive
                    // amounts are rounded to two places.
                    if (_dtTrfLog.Rows[j]["TrfAmt"].ToString().Trim() != "") wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[j]["TrfAmt"].ToString().Trim());
                    if (wsCTTa1 > 0) wsCTTa1 = Math.Round(wsCTTa1, 2);
                    wsCTTa2 = wsCTTa1; wsCTTa3 = wsCTTa1; wsCTTa4 = wsCTTa1;
                    // The -1 values act as "not supplied" markers. The checks below add these
                    // columns only when they are greater than 0, so they are left out of the bulk
                    // insert.
                    wsCTEcAmt1 = -1; wsCTEcAmt2 = -1; wsCTEcAmt3 = -1;
                    // R_TY takes the channel rate code, while RT_T below takes the per-night
                    // RateTyId from the log row.
                    wsCTRtTyn = crRateCode;
                    wsTrfDPER = -1; wsTrfDAMT = -1;
                    wsETECmpId = ""; wsETETrvId = "";
                    wsETEaAmt = -1; wsETEcAmt1 = -1; wsETEcAmt2 = -1; wsETEcAmt3 = -1;
                    wsRS_IND = 0;
                    wsTERmTy = crRoomType;

                    string strSql1 = string.Empty; string strDayRes = string.Empty;

                    // On an amendment, the first night triggers a copy of the existing daily-rate
                    // rows into AAFO0M0731, followed by their deletion, so the new rows replace
                    // the old set.
                    if (wsReqTy == 2)
                    {
                        //First row of the Array
                        if (j == 0)
                        {
                            try
                            {
                                //Create Audit Trail
                                strSql1 = "INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,R_TY,RM_TY,T_PX,C_ID, A_DT,D_DT,U_DT,U_BY,C_BY,C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I, A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND) ";
                                // S_N is the highest existing S_N plus 1 for this reservation, or
                                // 1 when none exist. The subquery does not depend on the copied
                                // row, so every row copied in one run shares the same S_N;
                                // example: existing maximum 4 gives 5.
                                strSql1 += "SELECT '" + crCompanyID + "' ,'R'," + wsPmrno + " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END  FROM AAFO0M0731 WHERE COMPANY_ID='" + crCompanyID + "' AND  R_NO=" + wsPmrno + ") AS S_N,T_DT,'" + CRSUserID + "'," + CurrUTCDT + ",NULL,R_TY,RM_TY,T_PX,C_ID,A_DT, D_DT,U_DT,U_BY,C_BY, C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,A_P,C1_P,C2_P, C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND from AAFO0M0018 where " +
                                    " COMPANY_ID='" + crCompanyID + "' AND R_NO=" + wsPmrno;
                                strDayRes = strSql1;
                                cmdTran.CommandText = strDayRes;
                                // Failures of the audit copy are caught and ignored, so the delete
                                // of the old daily rates still runs afterwards.
                                cmdTran.ExecuteNonQuery();

                            }
                            catch (Exception ex1)
                            {
                            }
                            //Clear Daily Rate
                            strSql1 = "";
                            strSql1 = "Delete from AAFO0M0018 where COMPANY_ID='" + crCompanyID + "' and R_NO=" + wsPmrno;

                            strDayRes = strSql1;
                            cmdTran.CommandText = strDayRes;
                            cmdTran.ExecuteNonQuery();
                        }
                    }
                    // The UTC expression is evaluated by SQL Server once per night, and its text
                    // is stored as both U_DT and C_DT.
                    cmdTran.CommandText = "SELECT " + CurrUTCDT;
                    strCrDt = Convert.ToString(cmdTran.ExecuteScalar());
                    intCnt = intCnt + 1;
                    // Each night becomes one column-to-value map. The keys starting with # carry
                    // the numeric values here, and Insert_DataBulk appends the row to strInsData.
                    ht = new Hashtable();
                    ht.Add("COMPANY_ID", crCompanyID);
                    ht.Add("#R_NO", wsPmrno);
                    ht.Add("T_DT", wsTDate);
                    ht.Add("R_TY", wsCTRtTyn);
                    ht.Add("RM_TY", wsRmty);
                    ht.Add("#T_PX", intPax);
                    ht.Add("C_ID", wsCurid);
                    ht.Add("A_DT", wsAdt.wFormatDate(csDate.wDateFormat.Ymd));
                    ht.Add("D_DT", wsDdt.wFormatDate(csDate.wDateFormat.Ymd));
                    ht.Add("U_DT", strCrDt);
                    ht.Add("U_BY", CRSUserID);
                    ht.Add("C_BY", CRSUserID);
                    ht.Add("C_DT", strCrDt);
                    ht.Add("#T_TR", wsCTTa1);
                    ht.Add("#T_TR2", wsCTTa2);
                    ht.Add("#T_TR3", wsCTTa3);
                    ht.Add("#T_TR4", wsCTTa4);
                    if (wsCTEcAmt1 > 0)
                        ht.Add("#T_C1", wsCTEcAmt1);

                    if (wsCTEcAmt2 > 0)
                        ht.Add("#T_C2", wsCTEcAmt2);

                    if (wsCTEcAmt3 > 0)
                        ht.Add("#T_C3", wsCTEcAmt3);

                    ht.Add("#T_EA", wsCTEaAmt);
                    ht.Add("RT_T", wsTRtty);
                    if (wsTrfDPER > 0)
                        ht.Add("#D_P", wsTrfDPER);

                    if (wsTrfDAMT > 0)
                        ht.Add("#D_A", wsTrfDAMT);


                    ht.Add("D_R", wsTrfDRES);
                    ht.Add("D_TY", wsTrfDTY);

                    ht.Add("CMP_ID", wsETECmpId);
                    ht.Add("TRV_ID", wsETETrvId);

                    if (wsETEaAmt > 0)
                        ht.Add("#ADL", wsETEaAmt);
                    if (wsETEcAmt1 > 0)
                        ht.Add("#CHD1", wsETEcAmt1);
                    if (wsETEcAmt2 > 0)
                        ht.Add("#CHD2", wsETEcAmt2);
                    if (wsETEcAmt3 > 0)
                        ht.Add("#CHD3", wsETEcAmt3);
                    if (wsRS_IND > 0)
                        ht.Add("#RS_IND", wsRS_IND);

                    strInsData = clsCommonData.Insert_DataBulk("AAFO0M0018", ht, strInsData);
                    // Rows are flushed every 100 nights and at the last row. Example: 250 nights
                    // execute at the 100th, the 200th and then at the 250th with 50 rows; intCnt
                    // and strInsData are reset after each flush.
                    if (intCnt == 100 || _dtTrfLog.Rows.Count - 1 == j)
                    {
                        strSql = "";
                        strSql = strInsData + ";";
                        if (strSql != "")
                        {
                            cmdTran.CommandText = strSql;
                            cmdTran.ExecuteNonQuery();
                        }
                        intCnt = 0;
                        strInsData = "";
                    }
                }
            }
            #endregion


            // Existing promotion lines are removed only when the food package applies, then
            // rebuilt in the next block under the same condition.
            if (wsDisFood == 1)
            {
                #region "Promotions Deletion"
                SQL1 = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + crCompanyID.Trim() + "' and R_NO=" + wsPmrno;
                cmdTran.CommandText = SQL1;
                cmdTran.ExecuteNonQuery();
                #endregion
            }
            #region "Promotions"
            if (wsDisFood == 1)
            {
                //**Promotions
                string strDisFood = "";
                string[] strArray1;
                // The arrival date is printed as dd/MM/yyyy or MM/dd/yyyy with the invariant
                // culture, so splitting on '/' always yields three parts with the year last.
                strDisFood = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                strArray1 = strDisFood.Split('/');

                // The four-digit year is cut to its last two digits.
                if (strArray1[2].Length > 2) strArray1[2] = strArray1[2].Substring(2, 2);
                if (strArray1[0].Length == 1) strArray1[0] = "0" + strArray1[0]; //13-02-2017
                if (strArray1[1].Length == 1) strArray1[1] = "0" + strArray1[1];

                // optBkDate is fixed to true in this method, so the parts are joined as yymmdd.
                // With IsDBool the order is year, month (index 1), day (index 0); without it,
                // year, month (index 0), day (index 1).
                if (optBkDate) //13-02-2017
                {

                    if (IsDBool)
                    {
                        strDisFood = strArray1[2] + strArray1[1] + strArray1[0];
                    }
                    else
                    {
                        strDisFood = strArray1[2] + strArray1[0] + strArray1[1];
                    }
                }
                else
                {

                    if (IsDBool)
                    {
                        strDisFood = strArray1[1] + strArray1[0];
                    }
                    else
                    {
                        strDisFood = strArray1[0] + strArray1[1];
                    }
                }
                #region "Promotion detail Spliting"
                // Looks up the comma-separated promotion list PK_ID on the tariff row for this
                // room type, currency and optional rate code whose FROM_DT..TO_DT range contains
                // the yymmdd arrival text.
                strSql = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF  WHERE  COMPANY_ID='" + crCompanyID + "' AND CURRENCY_ID =@CurrencyId AND ROOM_TY_ID ='" + crRoomType.Trim() + "' ";
                if (crRateCode != null)
                    strSql = strSql + " AND RATE_TY_ID ='" + crRateCode.Trim() + "'";
                strSql = strSql + " AND '" + strDisFood + "' >= FROM_DT AND '" + strDisFood + "' <= TO_DT ";

                cmdTran.CommandText = strSql;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CurrencyId", crCurrency.Trim());
                // With no matching tariff row, Convert.ToString(null) gives "", and no promotion
                // lines are written.
                strSql = Convert.ToString(cmdTran.ExecuteScalar());
                cmdTran.Parameters.Clear();

                string[] strArrayDtl;
                int cnt = 1;
                if (strSql != "")
                {
                    strArrayDtl = strSql.Split(',');
                    // Combines promotion items (TYPE '1' from AAFO0M0120) and outlet revenues
                    // (TYPE '2', outlet 'AL' excluded) into one table ordered by type and
                    // sequence. Rows are matched to the promotion ids by the ID1 column.
                    strSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3,  C_UR,IT_ID,IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY,  CONVERT(DECIMAL(9,2),RT_A) AS RT_A , CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 ,  CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND " +
                        " FROM AAFO0M0120 WHERE COMPANY_ID='" + crCompanyID + "'" +
                        "  UNION ALL " +
                        " SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, NULL, NULL, REVENUE_NM  AS NAME, ISNULL(NULL,0)AS B_IND, NULL, NULL,  NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND" +
                        " FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C  " +
                        " WHERE A.COMPANY_ID ='" + crCompanyID + "' " +
                        " AND   A.COMPANY_ID=B.COMPANY_ID " +
                        " AND  A.REVENUE_ID= B.REVENUE_ID " +
                        " AND  A.COMPANY_ID=C.COMPANY_ID " +
                        " AND  A.OUTLET_ID= C.OUTLET_ID " +
                        " AND   A.OUTLET_ID <> 'AL' " +
                        " ORDER BY TYPE, SEQ_NO ";

                    crSql = strSql;
                    DataTable dt = new DataTable(); SqlDataReader dr;
                    cmdTran.CommandText = crSql;
                    // The reader's rows are loaded into a DataTable so the nested loops can scan
                    // them repeatedly.
                    dr = cmdTran.ExecuteReader();
                    dt.Load(dr);

                    int h = 1;
                    int i1, j1;
                    string strType, vId1, vId2, vId3, vName, vCurr, vItCat;
                    string vScr = "";
                    vId1 = "";
                    vCurr = "";
                    vItCat = "";
                    vId2 = "";
                    vId3 = "";
                    vName = "";
                    string vChrg;
                    double vRt_Rm, vRt_Adl, vRt_C1, vRt_C2, vRt_C3;
                    int vBplus = 0, vCind = 0, vCnt = 0;
                    string vChType;
                    // Lines are written in the order of the PK_ID list, and h numbers them.
                    // Example: PK_ID "A,B" with one row per id gives S_NO 1 and 2. Blank entries,
                    // as from a trailing comma, are skipped.
                    for (j1 = 0; j1 <= strArrayDtl.Length - 1; j1++)
                    {
                        for (i1 = 0; i1 <= dt.Rows.Count - 1; i1++)
                        {
                            if (strArrayDtl[j1].Trim() != "")
                            {
                                strType = dt.Rows[i1]["TYPE"].ToString().Trim();
                                if (strArrayDtl[j1] == dt.Rows[i1]["ID1"].ToString().Trim())
                                {
                                    vChType = "0";
                                    if (strType == "1")
                                    {
                                        vScr = "P";
                                        vId1 = dt.Rows[i1]["ID1"].ToString().Trim();
                                        // vItCat and vCurr are assigned only when the row has a
                                        // value, so a blank item category or currency repeats the
                                        // last matched row's value.
                                        if (dt.Rows[i1]["IT_ID"].ToString().Trim() != "") vItCat = dt.Rows[i1]["IT_ID"].ToString().Trim();
                                        vId2 = "";
                                        vId3 = "";
                                    }
                                    else
                                    {
                                        vScr = "R";
                                        vId1 = "";
                                        vItCat = "";
                                        vId3 = dt.Rows[i1]["ID3"].ToString().Trim();
                                        vId2 = dt.Rows[i1]["ID2"].ToString().Trim();
                                    }
                                    vName = dt.Rows[i1]["NAME"].ToString().Trim();
                                    if (dt.Rows[i1]["C_UR"].ToString().Trim() != "")
                                        vCurr = dt.Rows[i1]["C_UR"].ToString().Trim();
                                    vChrg = "";
                                    if (dt.Rows[i1]["CH_TY"] != null)
                                        vChrg = dt.Rows[i1]["CH_TY"].ToString().Trim();
                                    if (dt.Rows[i1]["RT_RM"] != null)
                                        vChType = dt.Rows[i1]["RT_RM"].ToString().Trim();
                                    if (vChType == "") vChType = "0";
                                    vRt_Rm = Convert.ToDouble(vChType);
                                    if (dt.Rows[i1]["RT_A"] != null)
                                        vChType = dt.Rows[i1]["RT_A"].ToString().Trim();
                                    if (vChType == "") vChType = "0";
                                    vRt_Adl = Convert.ToDouble(vChType);
                                    if (dt.Rows[i1]["RT_C1"] != null)
                                        vChType = dt.Rows[i1]["RT_C1"].ToString().Trim();
                                    if (vChType == "") vChType = "0";
                                    vRt_C1 = Convert.ToDouble(vChType);

                                    if (dt.Rows[i1]["RT_C2"] != null)
                                        vChType = dt.Rows[i1]["RT_C2"].ToString().Trim();
                                    if (vChType == "") vChType = "0";
                                    vRt_C2 = Convert.ToDouble(vChType);

                                    if (dt.Rows[i1]["RT_C3"] != null)
                                        vChType = dt.Rows[i1]["RT_C3"].ToString().Trim();
                                    if (vChType == "") vChType = "0";
                                    vRt_C3 = Convert.ToDouble(vChType);

                                    if (dt.Rows[i1]["B_IND"] != null)
                                        vBplus = Convert.ToInt16(dt.Rows[i1]["B_IND"].ToString().Trim());
                                    vCind = Convert.ToInt16(dt.Rows[i1]["C_IND"].ToString().Trim());
                                    // The same h goes into S_NO and SR_NO. Start and end dates are
                                    // the stay's arrival and departure, R_IND and Q_TY are 1, and
                                    // H_IND records 'P' or 'R' from the row type.
                                    crSql = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT, E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM ,RT_A ,RT_C1 ,RT_C2 ,RT_C3 , RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) ";
                                    crSql = crSql + "VALUES('" + crCompanyID + "'," + wsPmrno + ", " + h + ",";
                                    if (vId1 != "") crSql = crSql + "'" + fnSqlText(vId1) + "' ,"; else crSql = crSql + "NULL,";

                                    crSql = crSql + h + ", '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) + "',  '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) + "',  1,NULL,'" + fnSqlText(vCurr) + "',1,'" + fnSqlText(vItCat) + "','" + fnSqlText(vName) + "'," + vRt_Adl + ", " +
                                    vRt_C1 + ", " + vRt_C2 + "," + vRt_C3 + "," + vRt_Rm + ",'" + fnSqlText(vChrg) + "', " + vBplus + "," + vCind + ",'" + vScr + "',";

                                    if (vId3 != "") crSql = crSql + "'" + fnSqlText(vId3) + "' ,"; else crSql = crSql + "NULL,";
                                    if (vId2 != "") crSql = crSql + "'" + fnSqlText(vId2) + "',"; else crSql = crSql + "NULL,";
                                    // These lines carry crUser as U_BY, whereas the reservation
                                    // and daily-rate rows use CRSUserID.
                                    crSql = crSql + "'" + crUser + "'," + CurrUTCDT + ")";
                                    cmdTran.CommandText = crSql;
                                    vCnt = cmdTran.ExecuteNonQuery();
                                    crSql = "";

                                    h = h + 1;
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion



            #region "Sale posting to FO"

            // All existing "A" room positions for this reservation are removed before reposting,
            // so an amendment does not double count. A false return from the helper throws with
            // its name.
            if (!fnRoomPosDelete(crCompanyID.Trim(), "A", wsPmrno.ToString(), "1", "", cmdTran)) throw new Exception("fnRoomPosDelete");
            // wsStat is assigned 1 at the top of this method and nothing in it reassigns wsStat,
            // so in practice the first branch runs. The branches differ only in the last argument
            // ("", "1" or "2") passed to fnRoomPosCreate.
            if (wsStat == 1) //Tentative
            {
                // Room positions cover arrival to departure for wsRms rooms of wsRmty. When the
                // daily-rate loop ran, wsRmty is the room type of its last row.
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "", cmdTran)) throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == 2) //Waitlisted
            {
                //day use check in
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "1", cmdTran)) throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == 3) //Confirmed
            {
                // day stay check in
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsAdt.wFormatDate(), wsDdt.wFormatDate(), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "2", cmdTran)) throw new Exception("fnRoomPosCreate");
            }

            #endregion

            #region "CM Reference"


            // Any stored channel-reference detail rows for this reservation are deleted; this
            // method does not write new ones.
            SQL1 = " Delete From Fo_Reserve_Det Where Company_ID = '" + crCompanyID + "' And Reserve_No = " + wsPmrno;
            cmdTran.CommandText = SQL1;
            cmdTran.ExecuteNonQuery();

            #endregion
            return true;
        }

        /// <summary>
        /// Doubles single quotes so that text can sit inside a quoted SQL literal; example: O'Neil
        /// becomes O''Neil. Null input returns null, which concatenates as an empty string in the
        /// statements above.
        /// </summary>
        private static string fnSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
