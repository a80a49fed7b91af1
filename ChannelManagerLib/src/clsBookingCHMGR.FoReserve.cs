/*
 * Writes a channel-manager booking into the front-office reservation tables. Every statement runs
 * on the caller's cmdTran, so all steps share its connection and any transaction attached to it.
 * The method fixes the status from TentativeInd, derives pax, tariff occupancy and plan amounts,
 * and may record an advance deposit. It then either archives and updates an existing FO_RESERVE
 * row or inserts a new one. Afterwards it rebuilds room-block positions, the Fo_Reserve_C charge
 * row, the nightly tariff log, package items and room positions by deleting the reservation's old
 * rows and writing new ones. Input comes almost entirely from the class's ws*, cr* and flag
 * fields, which must be filled before the call.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using CommonFunction;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingCHMGR
    {
        /// <summary>
        /// Returns false only when an edit targets a reservation that FO_RESERVE does not hold;
        /// otherwise it returns true or throws. _dtTrfLog needs ArriveDt and TarifAmt columns, one
        /// row per logged night. A nonzero intReInst adds a FO_RESERVE2 copy during edits, and a
        /// dval of 0 turns on OTA commission. TentativeInd must not be null, because it is
        /// upper-cased before it is compared.
        /// </summary>
        private bool CreateFoReserve(DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, GreenwichMeanTime objGlobTime, clsCommonData objCmnData, int dval, string TentativeInd)
        {
            XmlDocument Doc = new XmlDocument();
            int intPax = 0, intCommChkCnt;
            string strSQL = string.Empty, strInFlt, strNme = string.Empty, strResName = string.Empty, strEmail = string.Empty, strphone = string.Empty;
            StringBuilder sbSQL = new StringBuilder();
            // strCCRes starts as the SQL keyword NULL, not an empty string, because it is pasted
            // unquoted into the insert as the DEPOSIT_AMT value. It only becomes a number when an
            // advance deposit is saved below.
            string strCol = string.Empty, strVal = string.Empty, strCCRes = "NULL", strtim, strCrDt, strRslNo;
            // CRSUserID becomes the channel code. It is later written as Reserve_By, UPDATE_BY,
            // U_BY, C_BY and the deposit user, so every row this method writes carries that code
            // as its user.
            CRSUserID = crGdsCode;
            // strComPmsId feeds Guest_Party_Id in both the update and the insert; an empty company
            // code gives NULL there.
            strComPmsId = crCompanyCode;
            // The test trims and upper-cases first, so " tentative " and "Tentative" both give a
            // tentative status. Every other value, including an empty string, confirms the
            // booking. The same test is repeated later for Cr_C_Dt.
            if (TentativeInd.ToUpper().Trim() == "TENTATIVE")
                wsStat = (int)clsCommonData.eResStatus.eResTentative;
            else
                wsStat = (int)clsCommonData.eResStatus.eResConfirmed;
            // The value 1 set here is what both the update and the insert write to Conv_Rate.
            wsConvr = 1;
            // strTravPmsId supplies Trv_Agent_Id and also gates the room-block step: blocks are
            // only processed when this agent code is non-empty.
            strTravPmsId = crTrvAgentCode;
            string strEventId = "";
            // strCrDt gets the company's GMT time text, and the two fnGetGMT calls derive strtim
            // and strRslNo from it. Both are pasted into SQL without quotes: strtim as UPDATE_DT,
            // U_DT and inside SELECT statements, strRslNo as Reserve_Dt. They must therefore
            // already be valid SQL expressions. strCrDt itself is reused later as scratch text.
            strCrDt = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
            strtim = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.eGMT_Time, strCrDt, ref strEventId);
            strRslNo = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.eGMT_TimeSys, strCrDt, ref strEventId);

            // Pax is adults plus the three child bands: 2 adults with 1 child in wsCh1 and none in
            // wsCh2 or wsCh3 give 3. The same total goes to Pax, to the tariff occupancy lookup
            // and to T_PX in the nightly tariff rows.
            intPax = wsAdl + wsCh1 + wsCh2 + wsCh3;
            // wsTrcnt is the tariff occupancy count for this room type, pax, currency, rate type
            // and arrival date. Both branches write it to Tariff_Occup_For.
            wsTrcnt = fnGetNewTariffCount(crCompanyID, wsRmty.Trim(), intPax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);

            // getPlanTrf gives a first plan id for the arrival date. fnRetPlanId below may replace
            // it, so this value survives only when that lookup returns no rows, returns null or
            // fails before reading DPlanId.
            wsPlnid = objCmnData.getPlanTrf(crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, wsInit.csDate.wFormatDate(wsAdt), cmdTran, IsDBool);

            try
            {
                // Only the first returned row is used. Its DPlanId always replaces wsPlnid, while
                // each amount column replaces its field only when non-blank. A blank DPlanCAmt2,
                // for example, leaves wsPcam2 at whatever it held before the call.
                DataTable dt = objCmnData.fnRetPlanId(cmdTran, crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, crArrival, crDeparture);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        wsPlnid = dt.Rows[0]["DPlanId"].ToString().Trim();
                        if (dt.Rows[0]["DPlanAmt"].ToString().Trim() != "")
                            wsPlnAmt = Convert.ToDouble(dt.Rows[0]["DPlanAmt"].ToString().Trim());
                        if (dt.Rows[0]["DPlanCAmt"].ToString().Trim() != "")
                            wsPcam1 = Convert.ToDouble(dt.Rows[0]["DPlanCAmt"].ToString().Trim());
                        if (dt.Rows[0]["DPlanCAmt2"].ToString().Trim() != "")
                            wsPcam2 = Convert.ToDouble(dt.Rows[0]["DPlanCAmt2"].ToString().Trim());
                        if (dt.Rows[0]["DPlanCAmt3"].ToString().Trim() != "")
                            wsPcam3 = Convert.ToDouble(dt.Rows[0]["DPlanCAmt3"].ToString().Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Failures here are logged with the prefix fnRetPlanId and the booking carries
                    // on. If logging itself fails, that error is dropped too, so the plan lookup
                    // can never stop the reservation.
                    ClsDataBaseLog clsLog = new ClsDataBaseLog();
                    clsLog.fnCreateLogtoDB("fnRetPlanId " + ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception exLog)
                {
                }
            }
            #region CC
            string strCITitle = "";
            int intCheck;
            string[] strArrLed;
            string strINAdd, querystring = string.Empty;
            XmlNodeList xnList;
            DateTime dtDepart, dtArrival;
            TimeSpan ts;
            int differenceInDays_Dep_Arr;
            string wsDISTYPE, strPkId;
            int j;
            int rmn = 0;
            string SQL_COND1a = "";
            int TOT_ROOMS = 0;
            int TrnRooms = 0;
            int intTmpCnt;
            string strBulkSql, strBulkSql1, strTrfTime;
            DataTable dtblocknums;
            Hashtable ht;
            DateTime rcxDate;
            string[] lstRTCheckId;
            DataTable dtPackage;
            SqlDataReader dr;
            int rcxCInd;
            string rcxTpe, rcxRow, rcxRId, rcxITId, rcxTtId, rcxTrId, rcxOTId, rcxName, rcxCUr;
            double rcxAmt, rcxSr, rcxCost, rcxRtC2, rcxRtC3;
            int ii, jj;
            int rcxRowCount;
            // Everything in this try is optional. Any exception from the title, flag or deposit
            // queries is swallowed by the empty catch, and strCCRes keeps whichever value it had
            // reached.
            try
            {
                // When a title is supplied, strCITitle is read from FO_GUEST_INFORM type T, id 01
                // for the company, not taken from wsGtit. With no title it defaults to "Mr. ". A
                // missing row gives an empty string, since Convert.ToString turns a null scalar
                // into "".
                if (wsGtit != "")
                {
                    cmdTran.CommandText = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM WITH(NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "' " +
                                          "AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_ID = '01'";
                    strCITitle = Convert.ToString(cmdTran.ExecuteScalar());
                }
                else
                {
                    strCITitle = "Mr. ";
                }
                intCheck = 0;
                // D1_IND comes from the hotel and channel mapping row with A_IND 1, and ISNULL
                // maps a null column to 0. When no row matches, ExecuteScalar returns null, which
                // Convert.ToInt16 also turns into 0, so the deposit step is skipped.
                cmdTran.CommandText = "SELECT ISNULL(D1_IND,0) AS D1_IND FROM YYINTM0105 WITH(NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGdsCode) + "' AND A_IND=1 ";
                intCheck = Convert.ToInt16(cmdTran.ExecuteScalar());
                // A deposit is recorded only when the mapping flag is 1 and crTotTrf is positive.
                // strCCRes then holds the amount text, so a new reservation's DEPOSIT_AMT receives
                // that same amount. The edit branch does not write DEPOSIT_AMT.
                if (intCheck == 1 && crTotTrf > 0)
                {
                    strCCRes = crTotTrf.ToString();
                    // The server evaluates strtim and returns it as text. Splitting on a space and
                    // taking the first part passes only the date portion to fnSaveAdvanceAmount,
                    // on the assumption that the value comes back as date then time.
                    cmdTran.CommandText = "SELECT " + strtim;
                    // strCrDt is reused to carry the name argument: the title followed by strNme
                    // as it stands at this point in the method.
                    strCrDt = strCITitle + strNme;
                    strINAdd = Convert.ToString(cmdTran.ExecuteScalar().ToString());
                    strArrLed = strINAdd.Split(' ');
                    // The deposit is keyed by the reservation number wsPmrno, with the amount,
                    // currency and CRSUserID, and runs on the same cmdTran as the booking.
                    objCmnData.fnSaveAdvanceAmount(crCompanyID, cmdTran, crConString, strCrDt, strArrLed[0].ToString(), wsPmrno.ToString(),
                                                    crTotTrf.ToString(), wsCurid, CRSUserID, false);
                }
            }
            catch (Exception ex)
            {

            }

            #endregion
            try
            {
                // wsDisFood records whether a package applies for this arrival, room type, rate
                // code and currency. Any nonzero value fills DISC_FOOD, and exactly 1 later
                // rebuilds the AAFO0M0121 package rows. On failure the error is logged and
                // wsDisFood keeps its previous value.
                wsDisFood = objCmnData.fnCheckPackageApplicable(crCompanyID, cmdTran, crArrival, IsTrfYrAppl, IsDBool, crRoomType, crRateCode, crCurrency);
            }
            catch (Exception ex)
            {
                try
                {
                    ClsDataBaseLog clsLog = new ClsDataBaseLog();
                    clsLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception exLog)
                {
                }
            }

            //Update Reserve table
            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty.Trim() == "E")
            {
                // An edit needs both the edit request type and wsResty "E". The existence check
                // filters on R_No only when W3_IND is 1, matching the WHERE clause of the final
                // update. If no row is found, the method returns false before anything is written.
                strSQL = "Select R_NO From Fo_Reserve WITH(NOLOCK) Where Company_ID = '" + crCompanyID + "'";
                if (W3_IND == 1) strSQL += " And R_No = " + wsPmEno;
                strSQL += " And Reserve_No = " + wsPmrno;

                cmdTran.CommandText = strSQL;
                SqlDataAdapter oData1 = new SqlDataAdapter(cmdTran);
                DataSet oDs1 = new DataSet();
                oData1.Fill(oDs1);
                if (oDs1.Tables[0].Rows.Count == 0)
                {
                    return false;
                }
                // Stamping A_Dt from Update_Dt when it is empty gives the current row a version
                // time. The FO_RESERVE1 join below relies on it to tell whether this version is
                // already archived.
                strSQL = " Update FO_RESERVE set A_Dt = Update_Dt where  Company_Id = '" + crCompanyID.Trim() + "' and  Reserve_No = " + wsPmrno + " and A_Dt is null";
                cmdTran.CommandText = strSQL;
                cmdTran.ExecuteNonQuery();

                // With a nonzero intReInst, the current row is copied into FO_RESERVE2. The two
                // column lists pair by position, so source UPDATE_BY and UPDATE_DT land in U_BY
                // and U_DT. The last three targets, RES_TY, B_DT and U_RES, take wsRes_Ty,
                // wsReInstB_Dt and wsReInst_Rson instead of FO_RESERVE columns.
                if (intReInst != 0)
                {
                    strSQL = "INSERT INTO FO_RESERVE2" +
                            "(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID," +
                            "ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT," +
                            "RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID," +
                            "GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2," +
                            "CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL," +
                            "SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER," +
                            "TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES)" +
                            "  SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID," +
                            "ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT," +
                            "RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID," +
                            "GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2," +
                            "CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL," +
                            "SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER," +
                            "TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT,"
                            + wsRes_Ty + ",'" + fnSqlText(wsReInstB_Dt) + "','" + fnSqlText(wsReInst_Rson) + "'" +
                            " FROM FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";

                    cmdTran.CommandText = strSQL;
                    cmdTran.ExecuteNonQuery();
                }

                // SQL is a class-level field; it is cleared and reused here only for the archive
                // count.
                SQL = "";

                // Counts FO_RESERVE1 rows that share the reservation's company, number and A_DT.
                // Every edit resets A_DT to strtim, so each version is archived once. The first
                // edit of a version finds 0 and copies it; a later call against that same version
                // finds 1 and skips.
                SQL = " SELECT COUNT(*)AS COUNT FROM FO_RESERVE A WITH(NOLOCK)  INNER JOIN FO_RESERVE1 B WITH(NOLOCK)" +
                        " ON" +
                        " A.COMPANY_ID = B.COMPANY_ID" +
                        " AND" +
                        " A.RESERVE_NO = B.RESERVE_NO" +
                        " AND" +
                        " A.A_DT = B.A_DT " +
                        " AND" +
                        " A.Reserve_No = " + wsPmrno + " where A.Company_Id = '" + crCompanyID.Trim() + "'";

                cmdTran.CommandText = SQL;
                // cnt is a class field; the count is parsed through its string form into a 16-bit
                // integer.
                cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                if (cnt == 0)
                {
                    // SELECT * copies columns by position. FO_RESERVE1 therefore has to keep the
                    // same column set and order as FO_RESERVE for this insert to succeed.
                    strSQL = "Insert Into FO_RESERVE1 " +
                                " Select * from FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";

                    cmdTran.CommandText = strSQL;
                    cmdTran.ExecuteNonQuery();
                }

                // The update is built clause by clause. Every clause before SH_IND ends with a
                // comma, the SH_IND clause ends without one, and each clause after it starts with
                // a comma. A new field must go either before SH_IND with a trailing comma or after
                // it with a leading one.
                sbSQL.Append("Update Fo_Reserve set ");
                sbSQL.Append(" Room_Ty_Id='" + fnSqlText(wsRmty.Trim()) + "',");
                // Dates are formatted with eDateFormat_mmddyy and quoted; arrival and departure
                // times are written as escaped text.
                sbSQL.Append("Arrival_Dt='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "',");
                sbSQL.Append("Arrival_Tm='" + fnSqlText(wsAtm.Trim()) + "',");
                // Flights are cut to 30 characters by SQL LEFT. A blank flight clears the column
                // to NULL rather than keeping the old value.
                if (wsAfl.Trim() != "")
                {
                    strInFlt = fnSqlText(wsAfl);
                    sbSQL.Append("Arrival_Flight=LEFT('" + strInFlt + "',30),");
                }
                else
                {
                    sbSQL.Append("Arrival_Flight=NULL,");
                }
                sbSQL.Append("Departure_Dt='" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "',");
                sbSQL.Append("Departure_Tm='" + fnSqlText(wsDtm.Trim()) + "',");
                if (wsDfl.Trim() != "")
                {
                    strInFlt = fnSqlText(wsDfl);
                    sbSQL.Append("Departure_Flight=LEFT('" + strInFlt + "',30),");
                }
                else
                {
                    sbSQL.Append("Departure_Flight=NULL,");
                }
                // Counts are written unquoted. Pax uses the total computed at the start, not a
                // fresh sum.
                sbSQL.Append("Reserve_Rooms=" + wsRms + ",");
                sbSQL.Append("Pax=" + intPax + ",");
                sbSQL.Append("Adult=" + wsAdl + ",");
                sbSQL.Append("Child=" + wsCh1 + ",");
                sbSQL.Append("Ch_2=" + wsCh2 + ",");
                sbSQL.Append("Ch_3=" + wsCh3 + ",");
                // A4_Ind carries wsInf only when J1_IND is 1; with any other setting it is cleared
                // to NULL.
                if (J1_IND == 1)
                {
                    sbSQL.Append("A4_Ind='" + wsInf + "',");
                }
                else
                {
                    sbSQL.Append("A4_Ind=NULL,");
                }
                // Guest_Id and Gend_Id are always written, so an empty gender stores an empty
                // string here, whereas the insert stores NULL for it.
                sbSQL.Append("Guest_Id=" + wsPGid + ",");
                sbSQL.Append("Gend_Id='" + fnSqlText(wsGgend.Trim()) + "',");
                if (strComPmsId.Trim() != "") sbSQL.Append("Guest_Party_Id='" + fnSqlText(strComPmsId) + "',"); else sbSQL.Append("Guest_Party_Id=NULL,");   // Guest Party Id
                if (wsCnm.Trim() != "") sbSQL.Append("GUEST_PARTY_NM=LEFT('" + fnSqlText(wsCnm) + "',40),"); else sbSQL.Append("GUEST_PARTY_NM=NULL,");   // Guest Party Name
                sbSQL.Append("Guest1_Title_Id='" + fnSqlText(wsGtit.Trim()) + "',");  // Guest 1 Title

                // Under the last-first or default form, last name Roe and first name Ann give
                // "Roe, Ann". Only a last name gives "Roe, ", and only a first name gives "Ann".
                // With neither, strResName stays empty and Guest1_NM becomes an empty string. A
                // DefaultNameInd outside the three known forms leaves Guest1_NM unchanged.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "") strResName = wsGlnm.Trim() + ", " + wsGfnm.Trim(); else if (wsGlnm.Trim() != "") strResName = wsGlnm.Trim() + ", "; else if (wsGfnm.Trim() != "") strResName = wsGfnm.Trim();
                    sbSQL.Append("Guest1_NM=LEFT('" + fnSqlText(strResName) + "',40),");
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    // The first-last form joins the trimmed parts with one space. A missing first
                    // name therefore leaves a leading space inside the stored value, which is cut
                    // to 40 characters.
                    sbSQL.Append("Guest1_NM=LEFT('" + fnSqlText(wsGfnm.Trim()) + " " + fnSqlText(wsGlnm.Trim()) + "',40),");
                }
                // Guest Name 40 character

                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    sbSQL.Append("C2_N1=LEFT('" + fnSqlText(wsGfnm) + "',30),");  // Given Name
                    sbSQL.Append("C2_N2=LEFT('" + fnSqlText(wsGlnm) + "',25),");  // Surname
                }
                // strNme becomes the booker name for Cont_NM. In last-first form, if both parts
                // are present but one is blank, neither else-if arm runs and strNme stays empty;
                // the single-name arms apply only when the other part is null, not blank. In
                // first-last or default form, two non-null parts are joined even if blank, and the
                // trimmed check before Cont_NM then drops an all-space result.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                {
                    if (crResBooker.bkLastName != null && crResBooker.bkFirstName != null)
                    {
                        if (crResBooker.bkLastName.Trim() != "" && crResBooker.bkFirstName.Trim() != "")
                            strNme = crResBooker.bkLastName.Trim() + ", " + crResBooker.bkFirstName.Trim();
                    }
                    else if (crResBooker.bkLastName != null)
                    {
                        if (crResBooker.bkLastName.Trim() != "")
                            strNme = crResBooker.bkLastName.Trim();
                    }
                    else if (crResBooker.bkFirstName != null)
                    {
                        if (crResBooker.bkFirstName.Trim() != "")
                            strNme = crResBooker.bkFirstName.Trim();
                    }
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (crResBooker.bkFirstName != null && crResBooker.bkLastName != null)
                        strNme = crResBooker.bkFirstName.Trim() + " " + crResBooker.bkLastName.Trim();
                }
                // In the update, each guest address field is written only when non-blank, so a
                // blank value leaves the stored column as it was. The insert stores NULL for
                // blanks instead. Lengths follow the LEFT limits: 40 for address lines, 25 for
                // city and 10 for postal code.
                if (wsGa1.Trim() != "")
                {
                    sbSQL.Append("Add1=LEFT('" + fnSqlText(wsGa1) + "',40),");
                }
                if (wsGa2.Trim() != "")
                {
                    sbSQL.Append("Add2=LEFT('" + fnSqlText(wsGa2) + "',40),");
                }
                if (wsGa3.Trim() != "")
                {
                    sbSQL.Append("Add3=LEFT('" + fnSqlText(wsGa3) + "',40),");
                }
                if (wsGcity.Trim() != "")
                {
                    sbSQL.Append("Place=LEFT('" + fnSqlText(wsGcity) + "',25),");
                }
                if (wsGzip.Trim() != "")
                {
                    sbSQL.Append("Pin_Cd=LEFT('" + fnSqlText(wsGzip) + "',10),");
                }
                // Country is checked without trimming, so a whitespace-only value is still
                // written, cut to 4 characters. Only an empty string clears it to NULL.
                if (wsGcntr != "") sbSQL.Append("Country_Id=LEFT('" + fnSqlText(wsGcntr) + "',4),");
                else sbSQL.Append("Country_Id=NULL,");
                // wsGmob is stored in Tel and wsGrtel in Mobile; strphone and strEmail are only
                // scratch holders for the escaped text.
                if (wsGmob.Trim() != "")
                {
                    strphone = fnSqlText(wsGmob);
                    sbSQL.Append("Tel=LEFT('" + strphone + "',40),");
                }
                if (wsGeml.Trim() != "")
                {
                    strEmail = fnSqlText(wsGeml);
                    sbSQL.Append("EMail=LEFT('" + strEmail + "',200),");
                }
                if (wsGrtel.Trim() != "")
                {
                    strphone = fnSqlText(wsGrtel);
                    sbSQL.Append("Mobile=LEFT('" + strphone + "',40),");
                }
                // Cont_NM must be appended before the next block. From here on, strNme is reused
                // as scratch for each escaped contact and remark value and no longer holds the
                // booker name.
                if (strNme.Trim() != "")
                {
                    sbSQL.Append("Cont_NM=LEFT('" + fnSqlText(strNme) + "',40),");
                }
                if (wsBa1.Trim() != "")
                {
                    strNme = fnSqlText(wsBa1);
                    sbSQL.Append("Cont_Add1=LEFT('" + strNme + "',40),");
                }
                if (wsBa2.Trim() != "")
                {
                    strNme = fnSqlText(wsBa2);
                    sbSQL.Append("Cont_Add2=LEFT('" + strNme + "',40),");
                }
                if (wsBa3.Trim() != "")
                {
                    strNme = fnSqlText(wsBa3);
                    sbSQL.Append("Cont_Add3=LEFT('" + strNme + "',40),");
                }
                if (wsBcity.Trim() != "")
                {
                    strNme = fnSqlText(wsBcity);
                    sbSQL.Append("Cont_Place=LEFT('" + strNme + "',25),");
                }
                if (wsBzip.Trim() != "")
                {
                    strNme = fnSqlText(wsBzip);
                    sbSQL.Append("Cont_Pin_Cd=LEFT('" + strNme + "',10),");
                }
                if (wsBrtel.Trim() != "")
                {
                    strphone = fnSqlText(wsBrtel);
                    sbSQL.Append("Cont_Tel=LEFT('" + strphone + "',40),");
                }
                if (wsBeml.Trim() != "")
                {
                    strEmail = fnSqlText(wsBeml);
                    sbSQL.Append("Cont_EMail=LEFT('" + strEmail + "',40),");
                }

                // Bare line feeds in the special instructions and message are turned into CR LF
                // after quote escaping, and the text is cut to 1000 characters. Blank values keep
                // the stored text.
                if (wsRemr1.Trim() != "")
                {
                    strNme = fnSqlText(wsRemr1);
                    sbSQL.Append("Sp_Instruct=LEFT('" + strNme.Replace("\n", "\r\n") + "',1000),");
                }
                if (wsRemr2.Trim() != "")
                {
                    strNme = fnSqlText(wsRemr2);
                    sbSQL.Append("Sp_Message=LEFT('" + strNme.Replace("\n", "\r\n") + "',1000),");
                }
                // H2_NM takes the check-in text, with the same line-feed conversion and a
                // 300-character limit.
                if (wsCheckin.Trim() != "")
                {
                    strNme = fnSqlText(wsCheckin);
                    sbSQL.Append("H2_NM=LEFT('" + strNme.Replace("\n", "\r\n") + "',300),");
                }

                // Comp Remarks
                if (wsRemr3.Trim() != "")
                {
                    // Rem2 takes wsRemr3 first and falls back to wsFoIns, both cut to 240
                    // characters. When both are blank, the update leaves Rem2 untouched.
                    strNme = fnSqlText(wsRemr3);
                    sbSQL.Append("Rem2=LEFT('" + strNme.Replace("\n", "\r\n") + "',240),");
                }
                else if (wsFoIns.Trim() != "")
                {
                    strNme = fnSqlText(wsFoIns);
                    sbSQL.Append("Rem2=LEFT('" + strNme.Replace("\n", "\r\n") + "',240),");
                }
                // Ps_Nar prefers wsVstSts, which gets line-feed conversion, then wsPsNar, which
                // does not. With neither it is cleared to NULL, and no length limit applies to
                // this column.
                if (wsVstSts.Trim() != "")
                {
                    strNme = fnSqlText(wsVstSts);
                    sbSQL.Append("Ps_Nar='" + strNme.Replace("\n", "\r\n") + "',");
                }
                else if (wsPsNar != "")
                {
                    strNme = fnSqlText(wsPsNar);
                    sbSQL.Append("PS_NAR='" + strNme + "',");
                }
                else
                {
                    sbSQL.Append("PS_NAR=NULL,");
                }
                // Business source and market segment are always written, so blank inputs store
                // empty strings rather than NULL.
                sbSQL.Append("Busin_Source_Id='" + fnSqlText(wsBsrc) + "',");
                sbSQL.Append("Mark_Segmnt_Id='" + fnSqlText(wsMksgt) + "',");
                if (wsGTy.Trim() != "")
                {
                    sbSQL.Append("Guest_ty_id='" + fnSqlText(wsGTy) + "',");
                }
                // d2_no, DYN1, DYN1_ID, UPLN, the two dates and RATE_CLASS_TYPE follow a
                // clear-on-blank rule. An empty input writes NULL and so erases a previous value,
                // unlike the address fields above.
                if (wsGrp.Trim() != "")
                    sbSQL.Append("d2_no='" + fnSqlText(wsGrp) + "',");
                else
                    sbSQL.Append("d2_no=NULL,");


                if (wsGTax.Trim() != "")
                    sbSQL.Append("DYN1='" + fnSqlText(wsGTax) + "',");
                else
                    sbSQL.Append("DYN1=NULL,");
                if (wsPBillNo.Trim() != "")
                    sbSQL.Append("DYN1_ID='" + fnSqlText(wsPBillNo) + "',");
                else
                    sbSQL.Append("DYN1_ID=NULL,");

                if (wsUPLN.Trim() != "")
                    sbSQL.Append("UPLN='" + fnSqlText(wsUPLN) + "',");
                else
                    sbSQL.Append("UPLN=NULL,");


                // AT1_DT and E_D pass a third argument of true to wFormatDate, unlike the arrival
                // and departure dates.
                if (wsAt1Dt.Trim() != "")
                    sbSQL.Append("AT1_DT='" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy, true) + "',");
                else
                    sbSQL.Append("AT1_DT=NULL,");

                if (wsED.Trim() != "")
                    sbSQL.Append("E_D='" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.eDateFormat_mmddyy, true) + "',");
                else
                    sbSQL.Append("E_D=NULL,");

                if (wsRTCLS.Trim() != "")
                    sbSQL.Append("RATE_CLASS_TYPE='" + fnSqlText(wsRTCLS) + "',");
                else
                    sbSQL.Append("RATE_CLASS_TYPE=NULL,");


                // Salesperson and billing instruction are written only when supplied; otherwise
                // the stored values are kept.
                if (wsSalp.Trim() != "")
                {
                    sbSQL.Append("sale_p_id='" + fnSqlText(wsSalp) + "',");
                }

                if (wsBinst.Trim() != "")
                {
                    sbSQL.Append("Bill_Inst_Id='" + fnSqlText(wsBinst) + "',");
                }
                // Tariff amounts and discounts are written unquoted straight from the fields,
                // zeros included, whereas the insert stores NULL for zero discounts.
                // Tariff_Occup_For takes the count fetched at the start.
                sbSQL.Append("Tariff=" + wsTramt + ",");
                sbSQL.Append("Tariff_Occup_For=" + wsTrcnt + ",");
                sbSQL.Append("Tariff_Disc_Per=" + wsTrdp + ",");
                sbSQL.Append("Tariff_Disc_Amt=" + wsTrda + ",");
                // Disc_Ty_Id is written only when non-blank and is cut to 80 characters.
                if (wsTrdn.Trim() != "") sbSQL.Append("Disc_Ty_Id=LEFT('" + fnSqlText(wsTrdn) + "',80),");
                sbSQL.Append("DISC_LIQR=" + wsTrdaF + ",");

                // Plan_Id is written only when a plan id was found; the insert writes it quoted
                // even when empty.
                if (wsPlnid != "")
                    sbSQL.Append("Plan_Id='" + fnSqlText(wsPlnid) + "',");
                // Extra charges and foreign-currency amounts are written unconditionally. The
                // insert later stores NULL for a zero adult or child extra charge.
                sbSQL.Append("Extra_Adl_Chr=" + wsEaamt + ",");
                sbSQL.Append("Extra_Child_Chr=" + wsEcam1 + ",");
                sbSQL.Append("Tariff_Forn=" + wsTramt_f + ",");
                sbSQL.Append("Extra_Adult_Forn=" + wsEaamt_f + ",");
                sbSQL.Append("Extra_Child_Forn=" + wsEcam1_f + ",");
                sbSQL.Append("Rate_Ty_Id='" + fnSqlText(wsRtty) + "',");
                sbSQL.Append("Currency_Id='" + fnSqlText(wsCurid) + "',");

                // REGN_ID, A6_IND and N_NM are cleared to NULL on blank input; REGN_ID is limited
                // to 8 characters and N_NM to 20.
                if (wsUpRms.Trim() != "")
                    sbSQL.Append("REGN_ID=LEFT('" + fnSqlText(wsUpRms) + "',8),");
                else
                    sbSQL.Append("REGN_ID=NULL,");

                if (wsUpResTy.Trim() != "")
                    sbSQL.Append("A6_IND='" + fnSqlText(wsUpResTy) + "',");
                else
                    sbSQL.Append("A6_IND=NULL,");

                if (wsUpRes.Trim() != "")
                    sbSQL.Append("N_NM=LEFT('" + fnSqlText(wsUpRes) + "',20),");
                else
                    sbSQL.Append("N_NM=NULL,");

                // Conv_Rate, Reserve_Status and Reserve_Ty are quoted text here. Reserve_Status
                // and Reserve_Ty both receive the same status number chosen from TentativeInd.
                sbSQL.Append("Conv_Rate='" + wsConvr + "',");
                sbSQL.Append("Reserve_Status='" + wsStat + "',");
                sbSQL.Append("Reserve_Ty='" + wsStat + "',");

                // Card-holder address fields are written only when supplied, with the same 40, 25
                // and 10 character limits as the guest address.
                if (wsCa1.Trim() != "")
                {
                    strNme = fnSqlText(wsCa1);
                    sbSQL.Append("CAdd1=LEFT('" + strNme + "',40),");
                }
                if (wsCa2.Trim() != "")
                {
                    strNme = fnSqlText(wsCa2);
                    sbSQL.Append("CAdd2=LEFT('" + strNme + "',40),");
                }
                if (wsCa3.Trim() != "")
                {
                    strNme = fnSqlText(wsCa3);
                    sbSQL.Append("CAdd3=LEFT('" + strNme + "',40),");
                }
                if (wsCcity.Trim() != "")
                {
                    strNme = fnSqlText(wsCcity);
                    sbSQL.Append("CPlace=LEFT('" + strNme + "',25),");
                }
                if (wsCzip.Trim() != "")
                {
                    strNme = fnSqlText(wsCzip);
                    sbSQL.Append("CPin_Cd=LEFT('" + strNme + "',10),");
                }
                if (wsCtel1.Trim() != "")
                {
                    strNme = fnSqlText(wsCtel1);
                    sbSQL.Append("CTel=LEFT('" + strNme + "',40),");
                }
                // Payment mode, card party and card number are written only when supplied. The
                // card number is cut to 20 characters here, while the insert stores it without
                // LEFT.
                if (wsPaymd.Trim() != "")
                    sbSQL.Append("Payment_Mode_Id='" + fnSqlText(wsPaymd) + "',");
                if (wsCcid.Trim() != "")
                    sbSQL.Append("CCard_Party_Id='" + fnSqlText(wsCcid) + "',");
                if (wsCcno.Trim() != "")
                {
                    strNme = fnSqlText(wsCcno);
                    sbSQL.Append("CCard_No=LEFT('" + strNme + "',20),");
                }
                // The card expiry is cleared to NULL when blank; otherwise it is formatted with
                // eDateFormat_mmddyy.
                if (wsCcedt.Trim() != "")
                    sbSQL.Append("CCard_Exp_Dt='" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "',");
                else
                    sbSQL.Append("CCard_Exp_Dt=NULL,");

                // Dob is always reset to NULL. Language and country of residence are always
                // written, whether empty or not.
                sbSQL.Append("Dob=NULL,");
                sbSQL.Append("Lang_Id='" + fnSqlText(sLanguage) + "',");

                sbSQL.Append("Cntry_Res_Id='" + fnSqlText(wsGNat) + "',");

                // Pickup and drop indicators are set only when JJ_IND is 1 or 2 and K2_IND is not
                // 2. A charged option wins and writes 1, a plain one writes 2, and with neither
                // the column is left unchanged.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND != 2)
                {
                    if (wsPkChrg)
                        sbSQL.Append("A5_IND=1,");
                    else if (wsPkup)
                        sbSQL.Append("A5_IND=2,");

                    if (wsDpChrg)
                        sbSQL.Append("A1_IND=1,");
                    else if (wsDrop)
                        sbSQL.Append("A1_IND=2,");
                }

                // C8_ID follows strBkPmsId only when J2_IND is 1, becoming NULL for an empty id.
                if (J2_IND == 1)
                {
                    sbSQL.Append("C8_ID=" + (strBkPmsId != "" ? "'" + fnSqlText(strBkPmsId) + "'" : "NULL") + ",");
                }

                // A tentative booking stores its arrival date in Cr_C_Dt, and any other status
                // clears it. L_No is always cleared.
                if (TentativeInd.ToUpper().Trim() == "TENTATIVE")
                    sbSQL.Append("Cr_C_Dt='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "',");
                else
                    sbSQL.Append("Cr_C_Dt=NULL,");
                sbSQL.Append("L_No=NULL,");
                // UPDATE_DT and A_DT both become strtim. The edited row therefore carries a new
                // version time, and the next edit will archive this version into FO_RESERVE1.
                sbSQL.Append("UPDATE_BY='" + fnSqlText(CRSUserID) + "',");
                sbSQL.Append("UPDATE_DT=" + strtim + ",");
                sbSQL.Append("A_DT=" + strtim + ",");

                if (wsGuestSta.Trim() != "")
                    sbSQL.Append("Guest_status_Id='" + fnSqlText(wsGuestSta) + "',");
                // Channel, voucher, promotion, reservation mode and source id overwrite only when
                // non-empty, with no trim. O_Nm always takes wsRefNo, cut to 40 characters.
                if (wschannel != "")
                    sbSQL.Append("M_Ind='" + fnSqlText(wschannel) + "',");
                if (wsvoucherNo != "")
                    sbSQL.Append("Rem1=LEFT('" + fnSqlText(wsvoucherNo) + "',80),");
                sbSQL.Append("O_Nm=LEFT('" + fnSqlText(wsRefNo) + "',40),");
                if (wsProm != "") sbSQL.Append("B1_ID=LEFT('" + fnSqlText(wsProm) + "',100),");
                // F2_ID is inverted: a nonzero wsRtFix clears it to NULL, and zero stores 1. The
                // insert applies the same mapping.
                if (wsRtFix != 0) sbSQL.Append("F2_ID=NULL,"); else sbSQL.Append("F2_ID=1,");
                if (wsResMode != "") sbSQL.Append("RESV_MODE_ID='" + fnSqlText(wsResMode) + "',");
                sbSQL.Append("Trv_Agent_Id='" + fnSqlText(strTravPmsId.Trim()) + "',");
                // Rm_Blk_No stores VBLKNO, or NULL when it is 0. The same VBLKNO decides whether
                // the block step below runs.
                if (VBLKNO != 0) sbSQL.Append("Rm_Blk_No=" + VBLKNO + ","); else sbSQL.Append("Rm_Blk_No=NULL,");
                if (wsSourceID != "")
                    sbSQL.Append("G1_ID= '" + fnSqlText(wsSourceID.Trim()) + "',");
                // BS is always cleared; B2_ID takes the trimmed wsTrdty or NULL.
                sbSQL.Append("BS=NULL,");
                if (wsTrdty.Trim() != "")
                {
                    sbSQL.Append("B2_ID= '" + fnSqlText(wsTrdty.Trim()) + "', ");
                }
                else
                    sbSQL.Append("B2_ID=NULL, ");

                // DR_A, DR_D, A2_RM and DISC_FOOD each become NULL for a zero or blank input;
                // A2_RM is cut to 20 characters.
                if (wsCrDR_A != 0)
                    sbSQL.Append(" DR_A=" + wsCrDR_A + ",");
                else
                    sbSQL.Append(" DR_A=NULL,");
                if (wsCrDR_D.Trim() != "")
                    sbSQL.Append(" DR_D= '" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "',");
                else
                    sbSQL.Append(" DR_D=NULL,");
                if (wsCmpl_Rem.Trim() != "")
                    sbSQL.Append(" A2_RM= LEFT('" + fnSqlText(wsCmpl_Rem) + "',20),");
                else
                    sbSQL.Append(" A2_RM=NULL,");
                if (wsDisFood != 0)
                    sbSQL.Append(" DISC_FOOD=" + wsDisFood + ", ");
                else
                    sbSQL.Append(" DISC_FOOD=NULL,");
                // This clause has no trailing comma. A blank sharer also clears A3_NO, while a
                // non-blank one leaves A3_NO as stored.
                if (wsSharer != "")
                {
                    sbSQL.Append(" SH_IND='" + fnSqlText(wsSharer) + "' ");
                }
                else
                {
                    sbSQL.Append(" SH_IND=NULL, A3_NO=NULL ");
                }
                // Plan amounts, including any values fnRetPlanId returned, are always written.
                // Each clause from here on starts with its own comma.
                sbSQL.Append(" ,PLAN_AMT=" + wsPlnAmt);
                sbSQL.Append(" ,PLAN_AMT_FORN=" + wsPlnAmt_f);
                sbSQL.Append(" ,PL_C=" + wsPcam1);
                sbSQL.Append(" ,PL_C_F=" + wsPcam1_f);
                sbSQL.Append(" ,A3_1=NULL");
                // C5_ID, K_IND and C4_ID store 1 for any nonzero input and NULL for zero; H1_ID
                // stores the visit purpose or NULL.
                if (wsC5Id != 0) sbSQL.Append(" ,C5_ID=1"); else sbSQL.Append(" ,C5_ID=NULL");
                if (wsK_Ind != 0) sbSQL.Append(" ,K_IND=1"); else sbSQL.Append(" ,K_IND=NULL");
                if (wsGr_Ldr != 0) sbSQL.Append(" ,C4_ID=1"); else sbSQL.Append(" ,C4_ID=NULL");
                if (wsVisitPurpose != "") sbSQL.Append(" ,H1_ID='" + fnSqlText(wsVisitPurpose) + "'"); else sbSQL.Append(" ,H1_ID=NULL");
                // Update Reservation
                sbSQL.Append(" WHERE ");
                // The WHERE clause repeats the existence check: company, R_No when W3_IND is 1,
                // and Reserve_No. The number of affected rows is not checked.
                sbSQL.Append(" Company_Id='" + crCompanyID + "' AND");
                if (W3_IND == 1)
                    sbSQL.Append(" R_No= " + wsPmEno + " AND");
                sbSQL.Append(" Reserve_No= " + wsPmrno);

                cmdTran.CommandText = sbSQL.ToString();
                cmdTran.ExecuteNonQuery();

            }

            // for firstNew reservation
            string strTm = "";
            // The global time text is split on a space, and its second part becomes a dotted time:
            // a time part of 14:05:33 gives 14.05. The text needs a space and at least five
            // characters after it, or the index or Substring throws. This runs for edits too,
            // although only the insert uses strTm.
            string strGlobalTime = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            strArrLed = strGlobalTime.Split(' ');
            strTm = strArrLed[1].ToString().Replace(':', '.').Substring(0, 5);

            // The insert runs for a new request type or when wsResty is "N". The edit branch needs
            // the edit request type together with "E", so the two branches cannot both run. A call
            // matching neither writes no FO_RESERVE row but still continues with the steps below.
            if (wsReqTy == (int)clsCommonData.wResType.eResNew || wsResty.Trim() == "N")   // For Reservation
            {
                // strCol and strVal grow in step. Each column name must get exactly one value at
                // the same position, so a column added to one list needs a matching value, or
                // NULL, in the other.
                strCol = "Company_Id,";
                strVal += "'" + crCompanyID + "',";
                if (W3_IND == 1)
                {
                    strCol += "R_No,";
                    strVal += wsPmEno + ",";
                }
                strCol += "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                // Reserve_Dt gets strRslNo and Reserve_Tm gets the dotted time strTm, both
                // unquoted. Reserve_By is the trimmed channel code.
                strVal += wsPmrno + "," + strRslNo + "," + strTm + ",'" + fnSqlText(CRSUserID.Trim()) + "',";
                strCol += "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                // Pax is recomputed with the same sum as at the start, so it matches the value
                // used for the tariff count.
                intPax = wsAdl + wsCh1 + wsCh2 + wsCh3;
                strVal += "'" + fnSqlText(wsRmty.Trim()) + "','" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "','" + fnSqlText(wsAtm.Trim()) + "',";
                // Here the flight test is not trimmed, so a whitespace-only flight is still
                // stored, cut to 30 characters.
                if (wsAfl != "")
                    strVal += "LEFT('" + fnSqlText(wsAfl) + "',30),";
                else
                    strVal += "NULL,";
                strVal += "'" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "','" + fnSqlText(wsDtm.Trim()) + "',";
                if (wsDfl != "")
                    strVal += "LEFT('" + fnSqlText(wsDfl.Trim()) + "',30),";
                else
                    strVal += "NULL,";

                strVal += wsRms + "," + intPax + ",";
                strVal += wsAdl + "," + wsCh1 + "," + wsCh2 + "," + wsCh3 + ",";

                // A4_Ind is always listed. It takes wsInf unquoted when J1_IND is 1 and NULL
                // otherwise.
                if (J1_IND == 1)
                {
                    strCol += "A4_Ind,";
                    strVal += wsInf + ",";
                }
                else
                {
                    strCol += "A4_Ind,";
                    strVal += "NULL,";
                }
                // Gender, guest party and party name become NULL when blank, while Guest_Id is
                // written as it is.
                strCol += "Guest_Id,Gend_Id,Guest_Party_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                strVal += wsPGid + ",";
                if (wsGgend.Trim() != "") strVal += "'" + fnSqlText(wsGgend.Trim()) + "',"; else strVal += "NULL,";
                if (strComPmsId.Trim() != "") strVal += "'" + fnSqlText(strComPmsId.Trim()) + "',"; else strVal += "NULL,";
                if (wsCnm.Trim() != "") strVal += "LEFT('" + fnSqlText(wsCnm) + "',40),"; else strVal += "NULL,";

                // The guest name follows the same rules as in the update. If neither part is set,
                // strResName keeps its initial empty value and Guest1_NM stores an empty string,
                // not NULL.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "") strResName = wsGlnm.Trim() + ", " + wsGfnm.Trim(); else if (wsGlnm.Trim() != "") strResName = wsGlnm.Trim() + ", "; else if (wsGfnm.Trim() != "") strResName = wsGfnm.Trim();
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    strResName = wsGfnm.Trim() + " " + wsGlnm.Trim();
                }
                // The title is always quoted, so a missing title stores an empty string.
                strVal += "'" + fnSqlText(wsGtit.Trim()) + "',LEFT('" + fnSqlText(strResName.Trim()) + "',40),";    // guest 1 name

                // For the two explicit name forms, C2_N1 and C2_N2 are added. The given name
                // becomes NULL when empty, but the surname is always quoted, even when empty.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    strCol += "C2_N1,C2_N2,";
                    if (wsGfnm != "") strVal += "LEFT('" + fnSqlText(wsGfnm) + "',30),"; else strVal += "NULL,";  // Given Name
                    strVal += "LEFT('" + fnSqlText(wsGlnm) + "',25),";  // Surname
                }

                // The booker name rules match the update, so strNme can stay empty under the same
                // conditions and then gives NULL for Cont_NM.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                {
                    if (crResBooker.bkLastName != null && crResBooker.bkFirstName != null)
                    {
                        if (crResBooker.bkLastName.Trim() != "" && crResBooker.bkFirstName.Trim() != "")
                            strNme = crResBooker.bkLastName.Trim() + ", " + crResBooker.bkFirstName.Trim();
                    }
                    else if (crResBooker.bkLastName != null)
                    {
                        if (crResBooker.bkLastName.Trim() != "")
                            strNme = crResBooker.bkLastName.Trim();
                    }
                    else if (crResBooker.bkFirstName != null)
                    {
                        if (crResBooker.bkFirstName.Trim() != "")
                            strNme = crResBooker.bkFirstName.Trim();
                    }
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (crResBooker.bkFirstName != null && crResBooker.bkLastName != null)
                        strNme = crResBooker.bkFirstName.Trim() + " " + crResBooker.bkLastName.Trim();
                }

                // These lists, from Add1 to Cntry_Res_Id, name 56 columns. The value steps that
                // follow, up to language and nationality, append 56 values in the same order, so
                // inserting or moving a column here means moving its value in step.
                strCol += "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";
                strCol += "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";
                strCol += "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";
                strCol += "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";
                strCol += "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";
                strCol += "Reserve_Status,Reserve_Ty,DEPOSIT_AMT,CAdd1,CAdd2,";
                strCol += "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";
                strCol += "Lang_Id,Cntry_Res_Id,";
                // Guest Address, Can be Different
                if (wsGa1.Trim() != "") strVal += "LEFT('" + fnSqlText(wsGa1.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsGa2.Trim() != "") strVal += "LEFT('" + fnSqlText(wsGa2.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsGa3.Trim() != "") strVal += "LEFT('" + fnSqlText(wsGa3.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsGcity.Trim() != "") strVal += "LEFT('" + fnSqlText(wsGcity.Trim()) + "',25),"; else strVal += "NULL,";   // Guest City
                if (wsGzip.Trim() != "") strVal += "LEFT('" + fnSqlText(wsGzip.Trim()) + "',10),"; else strVal += "NULL,"; // Guest Zip
                if (wsGcntr != "") strVal += "Left('" + fnSqlText(wsGcntr) + "',4),"; else strVal += "NULL,";// Guest Country
                if (wsGmob.Trim() != "") strVal += "LEFT('" + fnSqlText(wsGmob.Trim()) + "',40),"; else strVal += "NULL,";// Guest Telephone
                if (wsGeml.Trim() != "") strVal += "LEFT('" + fnSqlText(wsGeml.Trim()) + "',200),"; else strVal += "NULL,"; // Guest Email Address
                if (wsGrtel.Trim() != "") strVal += "LEFT('" + fnSqlText(wsGrtel.Trim()) + "',40),"; else strVal += "NULL,";// Guest Telephone
                // Renter / Booker Name
                if (strNme.Trim() != "") strVal += "LEFT('" + fnSqlText(strNme.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsBa1.Trim() != "") strVal += "LEFT('" + fnSqlText(wsBa1.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsBa2.Trim() != "") strVal += "LEFT('" + fnSqlText(wsBa2.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsBa3.Trim() != "") strVal += "LEFT('" + fnSqlText(wsBa3.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsBcity.Trim() != "") strVal += "LEFT('" + fnSqlText(wsBcity.Trim()) + "',25),"; else strVal += "NULL,";   // Guest City
                if (wsBzip.Trim() != "") strVal += "LEFT('" + fnSqlText(wsBzip.Trim()) + "',10),"; else strVal += "NULL,"; // Guest Zip
                if (wsBrtel.Trim() != "") strVal += "LEFT('" + fnSqlText(wsBrtel.Trim()) + "',40),"; else strVal += "NULL,";// Guest Telephone
                if (wsBeml.Trim() != "") strVal += "LEFT('" + fnSqlText(wsBeml.Trim()) + "',40),"; else strVal += "NULL,"; // Guest Email Address
                // SpInstruct and SpMessage
                if (wsRemr1.Trim() != "") strVal += "LEFT('" + fnSqlText(wsRemr1).Replace("\n", "\r\n") + "',1000),"; else strVal += "NULL,";
                if (wsRemr2.Trim() != "") strVal += "LEFT('" + fnSqlText(wsRemr2).Replace("\n", "\r\n") + "',1000),"; else strVal += "NULL,";
                // BusinSource master
                if (wsBsrc.Trim() != "") strVal += "'" + fnSqlText(wsBsrc.Trim()) + "',"; else strVal += "NULL,";
                // MarkSegmnt master
                if (wsMksgt.Trim() != "") strVal += "'" + fnSqlText(wsMksgt.Trim()) + "',"; else strVal += "NULL,";
                // GuestTy master
                if (wsGTy.Trim() != "") strVal += "'" + fnSqlText(wsGTy.Trim()) + "',"; else strVal += "NULL,";
                //BillInst master
                if (wsBinst.Trim() != "") strVal += "'" + fnSqlText(wsBinst.Trim()) + "',"; else strVal += "NULL,";
                //Group Name
                if (wsGrp.Trim() != "") strVal += "'" + fnSqlText(wsGrp.Trim()) + "',"; else strVal += "NULL,";
                //Sales Person Name
                if (wsSalp.Trim() != "") strVal += "'" + fnSqlText(wsSalp.Trim()) + "',"; else strVal += "NULL,";

                // Tariff and occupancy count are quoted. Discounts, the discount amount wsTrdaF
                // and extra charges store NULL when zero, unlike the update, which writes zeros.
                strVal += "'" + wsTramt + "','" + wsTrcnt + "',";
                if (wsTrdp != 0) strVal += wsTrdp + ","; else strVal += "NULL,";
                if (wsTrda != 0) strVal += wsTrda + ","; else strVal += "NULL,";
                if (wsTrdn != "") strVal += "LEFT('" + fnSqlText(wsTrdn) + "',80),"; else strVal += "NULL,";
                if (wsTrdaF != 0) strVal += wsTrdaF + ","; else strVal += "NULL,";
                // Plan_Id is always quoted here, so an empty plan id stores an empty string.
                strVal += "'" + fnSqlText(wsPlnid) + "',";

                if (wsEaamt != 0) strVal += wsEaamt + ","; else strVal += "NULL,";
                if (wsEcam1 != 0) strVal += wsEcam1 + ","; else strVal += "NULL,";
                strVal += "'" + fnSqlText(wsRtty) + "',";
                if (wsUpRms.Trim() != "") strVal += "'" + fnSqlText(wsUpRms.Trim()) + "',"; else strVal += "NULL,";
                if (wsUpResTy.Trim() != "") strVal += "'" + fnSqlText(wsUpResTy.Trim()) + "',"; else strVal += "NULL,";
                if (wsUpRes.Trim() != "") strVal += "LEFT('" + fnSqlText(wsUpRes.Trim()) + "',20),"; else strVal += "NULL,";
                strVal += "'" + fnSqlText(wsCurid) + "',";
                // Conv Rate
                if (wsConvr != 0) strVal += wsConvr + ","; else strVal += "NULL,";
                // Reserve_Status goes in unquoted and Reserve_Ty quoted, both holding the same
                // status number. DEPOSIT_AMT then gets strCCRes, which is either the literal NULL
                // or the saved deposit amount.
                strVal += "" + wsStat + ",'" + wsStat + "',";
                strVal += "" + strCCRes + ",";


                // Credit Card Address
                if (wsCa1.Trim() != "") strVal += "LEFT('" + fnSqlText(wsCa1.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsCa2.Trim() != "") strVal += "LEFT('" + fnSqlText(wsCa2.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsCa3.Trim() != "") strVal += "LEFT('" + fnSqlText(wsCa3.Trim()) + "',40),"; else strVal += "NULL,";
                if (wsCcity.Trim() != "") strVal += "LEFT('" + fnSqlText(wsCcity) + "',25),"; else strVal += "NULL,";   // Guest City
                if (wsCzip.Trim() != "") strVal += "LEFT('" + fnSqlText(wsCzip.Trim()) + "',10),"; else strVal += "NULL,"; // Guest Zip
                if (wsCtel1.Trim() != "") strVal += "LEFT('" + fnSqlText(wsCtel1.Trim()) + "',40),"; else strVal += "NULL,";// Guest Telephone
                if (wsPaymd.Trim() != "") strVal += "'" + fnSqlText(wsPaymd) + "',"; else strVal += "NULL,"; // Payment Mode
                if (wsCcid != "") strVal += "'" + fnSqlText(wsCcid.Trim()) + "',"; else strVal += "NULL,";
                if (wsCcno.Trim() != "") strVal += "'" + fnSqlText(wsCcno.Trim()) + "',"; else strVal += "NULL,";
                if (wsCcedt.Trim() != "") strVal += "'" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "',"; else strVal += "NULL,";

                // Birthday left blank (DOB)
                strVal += "NULL,'" + fnSqlText(sLanguage) + "','" + fnSqlText(wsGNat) + "',";

                // In the insert, the pickup and drop columns are added only when JJ_IND is 1 or 2
                // and K2_IND is 1, and only for the option that is set. With none set, the columns
                // are omitted and take the table defaults.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND == 1)
                {
                    if (wsPkChrg)
                    {
                        strCol += "A5_IND,";
                        strVal += "'1',";
                    }
                    else if (wsPkup)
                    {
                        strCol += "A5_IND,";
                        strVal += "'2',";
                    }

                    if (wsDpChrg)
                    {
                        strCol += "A1_IND,";
                        strVal += "'1',";
                    }
                    else if (wsDrop)
                    {
                        strCol += "A1_IND,";
                        strVal += "'2',";
                    }
                }
                // C8_ID is added only when J2_IND is 1, with NULL for an empty booker id.
                if (J2_IND == 1)
                {
                    strCol += "C8_ID,";
                    if (strBkPmsId != "") strVal += "'" + fnSqlText(strBkPmsId) + "',"; else strVal += "NULL,";
                }

                // Six columns and six values: location id, the tentative arrival date or NULL, two
                // fixed NULLs for Cr_Reserve_No and L_No, the channel user and strtim.
                strCol += "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                strVal += "'" + fnSqlText(wsCrLid.Trim()) + "',";
                if (TentativeInd.ToUpper().Trim() == "TENTATIVE")
                    strVal += "'" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "',";
                else
                    strVal += "NULL,";
                strVal += "NULL,NULL,";
                strVal += "'" + fnSqlText(CRSUserID) + "'," + strtim + ",";

                // This group names 21 columns, and the value steps through the sharer pair append
                // 21 values. The list ends with a space, not a comma, because every later addition
                // starts with a comma.
                strCol += "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";
                strCol += "Trv_Agent_Id,Rm_Blk_No,";
                strCol += "Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";

                if (wsGuestSta.Trim() != "") strVal += "'" + fnSqlText(wsGuestSta.Trim()) + "',"; else strVal += "NULL,";
                if (wschannel.Trim() != "") strVal += "'" + fnSqlText(wschannel.Trim()) + "',"; else strVal += "NULL,";
                if (wsvoucherNo.Trim() != "") strVal += "LEFT('" + fnSqlText(wsvoucherNo) + "',80),"; else strVal += "NULL,";
                if (wsRefNo.Trim() != "") strVal += "LEFT('" + fnSqlText(wsRefNo) + "',40),"; else strVal += "NULL,";
                if (wsProm.Trim() != "") strVal += "LEFT('" + fnSqlText(wsProm) + "',100),"; else strVal += "NULL,";
                // F2_ID uses the same inverted mapping as the update: a nonzero wsRtFix gives
                // NULL, and zero gives 1.
                if (wsRtFix != 0) strVal += "NULL,"; else strVal += "1,";   // Outside Business
                if (wsResMode.Trim() != "") strVal += "'" + fnSqlText(wsResMode.Trim()) + "',"; else strVal += "NULL,";

                if (strTravPmsId.Trim() != "") strVal += "'" + fnSqlText(strTravPmsId.Trim()) + "',"; else strVal += "NULL,";
                if (VBLKNO != 0) strVal += VBLKNO + ","; else strVal += "NULL,";
                // Foreign-currency tariff and extra charges are written as they are, zeros
                // included.
                strVal += "" + wsTramt_f + ",";
                strVal += "" + wsEaamt_f + ",";
                strVal += "" + wsEcam1_f + ",";

                if (wsSourceID.Trim() != "") strVal += "'" + fnSqlText(wsSourceID.Trim()) + "',"; else strVal += "NULL,";
                // xnList is set to null just before the test, so BS receives NULL here.
                xnList = null;
                if (xnList != null) strVal += xnList.Count + ","; else strVal += "NULL,";
                if (wsTrdty.Trim() != "") strVal += "'" + fnSqlText(wsTrdty.Trim()) + "',"; else strVal += "NULL,";
                if (wsDisFood != 0) strVal += wsDisFood + ","; else strVal += "NULL,";
                if (wsCrDR_A != 0) strVal += "" + wsCrDR_A + ","; else strVal += "NULL,";
                if (wsCrDR_D.Trim() != "") strVal += "'" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.eDateFormat_mmddyy).Trim() + "',"; else strVal += "NULL,";
                if (wsCmpl_Rem.Trim() != "") strVal += "LEFT('" + fnSqlText(wsCmpl_Rem) + "',20),"; else strVal += "NULL,";
                // The sharer value and a NULL for A3_NO are appended together, which is why the
                // column list ends with SH_IND,A3_NO.
                if (wsSharer != "")
                {
                    strVal += "'" + fnSqlText(wsSharer) + "',NULL";
                }
                else
                {
                    strVal += "NULL,NULL";
                } //null is for A3_NO

                // From here each value starts with a comma, matching the column names, which also
                // start with one.
                strCol += ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";
                strVal += "," + wsPlnAmt + "," + wsPlnAmt_f + "," + wsPcam1 + "," + wsPcam1_f;

                // Reg. Status
                strCol += ",A3_1";
                strVal += ",NULL"; //is for A3_1
                // C5_ID is written only when wsC5Id is exactly 1; any other value, including 2,
                // stores NULL. K_IND stores its own value when nonzero.
                strCol += ",C5_ID";
                if (wsC5Id == 1)
                    strVal += "," + wsC5Id;
                else
                    strVal += ",NULL";
                strCol += ",K_IND";
                if (wsK_Ind != 0) strVal += "," + wsK_Ind; else strVal += ",NULL";

                // H2_NM is tested without trimming, so a whitespace-only check-in note is stored.
                strCol += ",H2_NM";
                if (wsCheckin != "") strVal += ",LEFT('" + fnSqlText(wsCheckin).Replace("\n", "\r\n") + "',300)"; else strVal += ",NULL";

                // REM2 and PS_NAR are listed together and always receive two values. The same
                // fallbacks as in the update apply, with NULL when nothing is supplied.
                strCol += ",REM2,PS_NAR";
                if (wsRemr3.Trim() != "")
                {
                    strVal += ",LEFT('" + fnSqlText(wsRemr3).Replace("\n", "\r\n") + "',240)";
                }
                else if (wsFoIns.Trim() != "")
                {
                    strVal += ",LEFT('" + fnSqlText(wsFoIns).Replace("\n", "\r\n") + "',240)";
                }
                else
                {
                    strVal += ",NULL";
                }
                if (wsVstSts.Trim() != "")
                {
                    strVal += ",'" + fnSqlText(wsVstSts).Replace("\n", "\r\n") + "'";
                }
                else if (wsPsNar != "")
                {
                    strVal += ",'" + fnSqlText(wsPsNar) + "'";
                }
                else
                {
                    strVal += ",NULL";
                }

                //Corporate Group Leader
                if (wsGr_Ldr == 1)
                {
                    strCol += ",C4_ID";
                    strVal += ",1";
                }
                // Visit Purpose
                if (wsVisitPurpose != "")
                {
                    strCol += ",H1_ID";
                    strVal += ",'" + fnSqlText(wsVisitPurpose) + "'";
                }

                if (wsGTax != "")
                {
                    strCol += ",DYN1";
                    strVal += ",'" + fnSqlText(wsGTax) + "'";
                }
                if (wsPBillNo != "")
                {
                    strCol += ",DYN1_ID";
                    strVal += ",'" + fnSqlText(wsPBillNo) + "'";
                }

                if (wsUPLN != "")
                {
                    strCol += ",UPLN";
                    strVal += ",'" + fnSqlText(wsUPLN) + "'";
                }
                // AT1_DT, E_D and RATE_CLASS_TYPE are always listed and get NULL when blank.
                if (wsAt1Dt != "")
                {
                    strCol += ",AT1_DT";
                    strVal += ",'" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy, true) + "'";
                }
                else
                {
                    strCol += ",AT1_DT";
                    strVal += ",NULL";
                }
                if (wsED != "")
                {
                    strCol += ",E_D";
                    strVal += ",'" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.eDateFormat_mmddyy, true) + "'";
                }
                else
                {
                    strCol += ",E_D";
                    strVal += ",NULL";
                }
                if (wsRTCLS.Trim() != "")
                {
                    strCol += ",RATE_CLASS_TYPE";
                    strVal += ",'" + fnSqlText(wsRTCLS) + "'";
                }
                else
                {
                    strCol += ",RATE_CLASS_TYPE";
                    strVal += ",NULL";
                }

                // O_NM_LINE stores the channel-side reservation id when it is neither null nor
                // empty.
                if (crChmgrResId != null && crChmgrResId != "")
                {
                    strCol += ",O_NM_LINE";
                    strVal += ",'" + fnSqlText(crChmgrResId) + "'";
                }
                // TAR_FIX_IND is added as 1 only when TARFIXIND is 2.
                if (TARFIXIND == 2)
                {
                    strCol += ",TAR_FIX_IND";
                    strVal += ",1";
                }

                // Enter Booking
                try
                {
                    // The column and value text is assembled into one INSERT and run on cmdTran.
                    strSQL = "Insert into Fo_Reserve (" + strCol + ") values(" + strVal + ")";
                    cmdTran.CommandText = strSQL;
                    cmdTran.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    try
                    {
                        ClsDataBaseLog clsLog = new ClsDataBaseLog();
                        // The failed statement is logged with the card number masked. The replace
                        // uses the escaped form of wsCcno, because that is how the number appears
                        // inside strSQL. The exception message is logged separately, and any
                        // logging failure is ignored.
                        clsLog.fnCreateLogtoDB(wsCcno.Trim() != "" ? strSQL.Replace(fnSqlText(wsCcno.Trim()), "****") : strSQL, crCompanyID,
                                crGdsCode, crConString, crGdsCode, "");

                        clsLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID,
                               crGdsCode, crConString, crGdsCode, "");
                    }
                    catch (Exception exLog)
                    {

                    }
                    // wsPmEno is reset to 0 and a new generic exception is thrown without the
                    // original as inner exception. Callers see only "Reservation error" and must
                    // rely on the log for the cause.
                    wsPmEno = 0;
                    throw new Exception("Reservation error");
                }
            }

            // Block handling runs only when VBLKNO is nonzero, and inside it only when a travel
            // agent code is present.
            if (VBLKNO != 0)
            {
                querystring = "";
                dtDepart = wsInit.csDate.wFormatDate(wsDdt);
                dtArrival = wsInit.csDate.wFormatDate(wsAdt);
                // The stay length decides the last night. Arrival on day 10 and departure on day
                // 13 is 3 days, so dtDepart becomes day 12 and the range checks cover nights 10 to
                // 12. A same-day stay keeps departure as the last date.
                ts = dtDepart.Subtract(dtArrival);
                differenceInDays_Dep_Arr = ts.Days;
                if (differenceInDays_Dep_Arr != 0) dtDepart = dtDepart.AddDays(-1);
                string strTotBlk = string.Empty, wsBlkType = string.Empty;
                if (strTravPmsId != "")
                {
                    // With wsBlkAdj 0, the block is read and checked here. Any other value hands
                    // checking to fnChkBlkPos and treats the booked room type as block type 2,
                    // plus type 3 for a flexi room type.
                    if (wsBlkAdj == 0)
                    {
                        // querystring is reused to hold the room type: the flexi room type when
                        // set, otherwise the booked one. Every position call in this branch uses
                        // it.
                        if (wsFlxiRmTy != "") querystring = wsFlxiRmTy; else querystring = wsRmty;   //bug id : 43955-flexi package not stored remove missing check in RMS 

                        // Selects active blocks (status 1) with this number, agent and room type
                        // whose Fr_Dt to To_Dt range covers arrival through the last night,
                        // limited to block types 1 to 4.
                        strTotBlk = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk WITH(NOLOCK) " +
                            " Where  Company_Id   = '" + crCompanyID + "' " +
                            " And Room_Ty_Id   = '" + fnSqlText(querystring) + "' " +
                            " And Trv_Agent_Id = '" + fnSqlText(strTravPmsId.Trim()) + "' " +
                            " And Status_Ind   = 1 " +
                            " And Rm_Blk_No   = " + VBLKNO + " " +
                            " And ('" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "'>= Fr_Dt And '" + wsInit.csDate.wFormatDate(dtDepart, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "' <=To_Dt ) " +
                            " And Blk_Type in(1,2,3,4)" +
                            " Order By Rm_Blk_No";

                        cmdTran.CommandText = strTotBlk;
                        DataSet dsBlkTot = new DataSet();
                        SqlDataAdapter oDaBlkTot = new SqlDataAdapter(cmdTran);
                        oDaBlkTot.Fill(dsBlkTot);
                        // wsBlkType is overwritten for each returned block, so the branch chosen
                        // after the loop follows the last row. With no rows it stays empty, and
                        // only the FO_ROOM_POS delete below runs.
                        for (int b = 0; b < dsBlkTot.Tables[0].Rows.Count; b++)
                        {
                            wsBlkType = dsBlkTot.Tables[0].Rows[b]["Blk_Type"].ToString().Trim();
                            // Room count logic
                            strTotBlk = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id "
                                + " From Fo_Rm_Blk_Pos WITH(NOLOCK) "
                                + " Where  Company_Id     = '" + crCompanyID + "'"
                                + " And Room_Ty_Id = '" + fnSqlText(dsBlkTot.Tables[0].Rows[b]["Room_Ty_Id"].ToString().Trim()) + "' "
                                + " And Rm_Blk_No  = " + dsBlkTot.Tables[0].Rows[b]["Rm_Blk_No"].ToString().Trim() + " "
                                + "   And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "'"
                                + " And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(dtDepart, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "') ";

                            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                                strTotBlk += " And Res_No<>" + wsPmrno;

                            strTotBlk += " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";

                            DataSet dsPos = new DataSet();
                            cmdTran.CommandText = strTotBlk;
                            SqlDataAdapter da3DY = new SqlDataAdapter(cmdTran);
                            da3DY.Fill(dsPos);

                            int wsRmsBook = 0;
                            int l = 0;
                            SQL_COND1a = "";
                            SqlDataAdapter dspos;
                            DataSet dsCheckBlkNum = new DataSet();
                            string checkBlkNum = "";
                            // The availability check runs only when wsCrcby is "IRS".
                            if (wsCrcby == "IRS")
                            {
                                // N6_IND decides which reserved rooms count as taken. With 1,
                                // status R rows count only when A_IND is 1; otherwise all A, M, B
                                // and R rows count. A missing control row leaves checkBlkNum
                                // empty, which takes the wider rule.
                                SQL_COND1a = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WITH(NOLOCK) " +
                                            "WHERE COMPANY_ID='" + crCompanyID.Trim() + "'";

                                cmdTran.CommandText = SQL_COND1a;
                                dspos = new SqlDataAdapter(cmdTran);
                                dspos.Fill(dsCheckBlkNum);
                                if (dsCheckBlkNum.Tables[0].Rows.Count != 0)
                                {
                                    checkBlkNum = dsCheckBlkNum.Tables[0].Rows[0]["N6_IND"].ToString();
                                }

                                // TOT_ROOMS is the room type's total, or 0 when the row or value
                                // is missing.
                                SQL_COND1a = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WITH(NOLOCK) " +
                                            "WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + fnSqlText(dsBlkTot.Tables[0].Rows[b]["Room_Ty_Id"].ToString().Trim()) + "'";
                                cmdTran.CommandText = SQL_COND1a;
                                TOT_ROOMS = Convert.ToInt32(cmdTran.ExecuteScalar());

                                SQL_COND1a = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WITH(NOLOCK) " +
                                            "WHERE COMPANY_ID='" + crCompanyID + "' " +
                                            "AND ROOM_TY_ID='" + fnSqlText(dsBlkTot.Tables[0].Rows[b]["Room_Ty_Id"].ToString().Trim()) + "' " +
                                            "AND STATUS_DT='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy) + "'";
                                if (checkBlkNum == "1")
                                    SQL_COND1a += " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                                else
                                    SQL_COND1a += " AND STATUS_IND IN ('A','M','B','R')";
                                if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                                    SQL_COND1a += " And Room_Reserve_No<>" + wsPmrno;
                                SQL_COND1a += " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";

                                cmdTran.CommandText = SQL_COND1a;
                                TrnRooms = Convert.ToInt32(cmdTran.ExecuteScalar());

                                // rmn does not depend on the date row: it is total rooms minus
                                // rooms taken on arrival. With 20 rooms and 20 taken, rmn is 0 and
                                // the check throws unless vUsrBlkPrv is nonzero. When dsPos has no
                                // row with a room sum, no check is made.
                                for (l = 0; l < dsPos.Tables[0].Rows.Count; l++)
                                {
                                    if (dsPos.Tables[0].Rows[l]["Rooms"].ToString() != "")
                                    {
                                        wsRmsBook = Convert.ToInt32(dsPos.Tables[0].Rows[l]["Rooms"].ToString());
                                        rmn = TOT_ROOMS - TrnRooms;
                                        if (rmn <= 0)
                                            if (vUsrBlkPrv == 0)
                                                throw new Exception("Block Rooms not available");
                                    }
                                }
                            }
                        }

                        // The reservation's Trn_Ind 6 room positions for this block are removed
                        // first, so the creation calls below can rebuild them without duplicates.
                        strSQL = " DELETE FROM FO_ROOM_POS "
                                + " WHERE  Company_Id      =  '" + crCompanyID + "'"
                                + " AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + ""
                                + " And Trn_Ind         = 6 ";

                        cmdTran.CommandText = strSQL;
                        cmdTran.ExecuteNonQuery();


                        // Block type 1 clears the reservation's block positions of the reservation
                        // transaction type, rebuilds them, and then writes a reverse room-position
                        // entry with "A" and "6" as arguments.
                        if (wsBlkType == "1")
                        {
                            strSQL = " DELETE FROM FO_ROOM_POS "
                                    + " WHERE  Company_Id      =  '" + crCompanyID + "'"
                                    + " AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + ""
                                    + " And Trn_Ind         = 6 ";

                            cmdTran.CommandText = strSQL;
                            cmdTran.ExecuteNonQuery();
                            strSQL = " DELETE FROM FO_RM_BLK_POS "
                                    + " WHERE  COMPANY_ID = '" + crCompanyID + "' "
                                    + " AND  TRN_TYPE   = " + (int)clsCommonData.wStockTran.eStockTranReservation + ""
                                    + " AND  RM_BLK_NO  = " + VBLKNO + ""
                                    + " AND  RES_NO     = " + wsPmrno + "";

                            cmdTran.CommandText = strSQL;
                            cmdTran.ExecuteNonQuery();
                            intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranReservation;

                            if (fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt),
                                                            wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms),
                                                            querystring.Trim(), wsPmrno.ToString(), VBLKNO,
                                                            intCommChkCnt.ToString(), Convert.ToString(wsStat), cmdTran) == false)
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                            #region Create Entry in Fo_Room_Pos for Block Usage
                            // Create Entry in Fo_Room_Pos for Block Usage
                            try
                            {
                                // The reverse entry uses the negated room count, so 2 booked rooms
                                // give -2. Any exception here, including a false return turned
                                // into one, is swallowed, so this entry never stops the booking.
                                int roompos_rooms = (Convert.ToInt16(wsRms) * -1);

                                if (objCmnData.fnFORoomPosCreateAgnstBlkReverseEntry(crCompanyID.Trim(), "A",
                                        wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                        Convert.ToInt16(roompos_rooms), querystring.Trim(),
                                        wsPmrno.ToString(), VBLKNO,
                                        "6", wsAtm.ToString().Trim(),
                                        wsDtm.ToString().Trim(), Convert.ToString(wsStat),
                                        cmdTran, VBLKNO, crConString) == false)
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                            }
                            catch (Exception ex) { }

                            #endregion
                        }
                        else if (wsBlkType == "2")
                        {
                            // Block type 2 clears block positions of transaction types 2, 3 and 4
                            // for this reservation. It then creates room positions against the
                            // block with "B" and "6", followed by the block position, using the
                            // flexi transaction type when a flexi room type is set.
                            strSQL = " DELETE FROM FO_RM_BLK_POS "
                                    + " WHERE  COMPANY_ID = '" + crCompanyID + "' "
                                    + " AND  TRN_TYPE IN(2,3,4)"
                                    + " AND  RM_BLK_NO  = " + VBLKNO + ""
                                    + " AND  RES_NO     = " + wsPmrno + "";

                            cmdTran.CommandText = strSQL;
                            cmdTran.ExecuteNonQuery();

                            if (objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B",
                                                            wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                                            Convert.ToInt16(wsRms), querystring.Trim(),
                                                            wsPmrno.ToString(), VBLKNO,
                                                            "6", wsAtm.ToString().Trim(),
                                                            wsDtm.ToString().Trim(), Convert.ToString(wsStat),
                                                            cmdTran, crConString) == false)
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }

                            intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranReservation;
                            if (wsFlxiRmTy != "") intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranFlxi;
                            if (fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt),
                                                            wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms),
                                                            querystring.Trim(), wsPmrno.ToString(), VBLKNO,
                                                            intCommChkCnt.ToString(), Convert.ToString(wsStat), cmdTran) == false)
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }

                        }
                        else if (wsBlkType == "3" || wsBlkType == "4")
                        {
                            // Only Reservation Stock Position
                            strSQL = " DELETE FROM FO_RM_BLK_POS "
                                    + " WHERE  COMPANY_ID = '" + crCompanyID + "' "
                                    + " AND  TRN_TYPE IN(2,3,6)"
                                    + " AND RM_BLK_NO  = " + VBLKNO + ""
                                    + " AND  RES_NO     = " + wsPmrno + "";

                            // Block types 3 and 4 touch only block stock. Transaction types 2, 3
                            // and 6 are cleared, and a block position is written with the
                            // flexi-room reservation type, or the flexi type when a flexi room
                            // type is set. No room position is created.
                            cmdTran.CommandText = strSQL;
                            cmdTran.ExecuteNonQuery();
                            intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranResFlxiRoom;
                            if (wsFlxiRmTy != "") intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranFlxi;
                            if (fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt),
                                                            wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms),
                                                            querystring.Trim(), wsPmrno.ToString(), VBLKNO,
                                                            intCommChkCnt.ToString(), Convert.ToString(wsStat), cmdTran) == false)
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                    }
                    else
                    {
                        // 'bug id : 43955-flexi package not stored remove missing check in RMS
                        dtblocknums = fnChkBlkPos(crCompanyID, wsReqTy, strTravPmsId, VBLKNO, wsRmty, wsAdt, wsDdt, wsFlxiRmTy, vUsrBlkPrv, Convert.ToInt32(wsRms), wsOvrBlkBk, cmdTran);
                        // fnChkBlkPos's result table is passed to each block position call in this
                        // loop. The loop runs once for the booked room type as block type 2, and a
                        // second time for the flexi room type as type 3 when wsFlxiRmTy is set.
                        for (j = 0; j < (wsFlxiRmTy != "" ? 2 : 1); j++)
                        {
                            if (j == 1)
                            {
                                wsBlkType = "3";
                                querystring = wsFlxiRmTy;
                            }
                            else
                            {
                                wsBlkType = "2";
                                querystring = wsRmty;
                            }

                            strSQL = " DELETE FROM FO_ROOM_POS "
                                    + " WHERE  Company_Id      =  '" + crCompanyID + "'"
                                    + " AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + ""
                                    + " And Trn_Ind         = 6 ";

                            cmdTran.CommandText = strSQL;
                            // The FO_ROOM_POS delete runs only on the first pass, so the second
                            // pass does not remove room positions the first pass has just written.
                            if (j == 0) cmdTran.ExecuteNonQuery();

                            if (wsBlkType == "1")
                            {
                                strSQL = " DELETE FROM FO_RM_BLK_POS "
                                        + " WHERE  COMPANY_ID = '" + crCompanyID + "' "
                                        + " AND  TRN_TYPE   = " + (int)clsCommonData.wStockTran.eStockTranReservation + ""
                                        + " AND  RM_BLK_NO  = " + VBLKNO + ""
                                        + " AND  RES_NO     = " + wsPmrno + "";

                                cmdTran.CommandText = strSQL;
                                cmdTran.ExecuteNonQuery();
                                if (objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B",
                                                                wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                                                Convert.ToInt16(wsRms), querystring.Trim(),
                                                                wsPmrno.ToString(), VBLKNO,
                                                                "6", wsAtm.ToString().Trim(),
                                                                wsDtm.ToString().Trim(), Convert.ToString(wsStat),
                                                                cmdTran, crConString) == false)
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }

                                intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranReservation;
                                if (fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt),
                                                                wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms),
                                                                querystring.Trim(), wsPmrno.ToString(), VBLKNO,
                                                                intCommChkCnt.ToString(), Convert.ToString(wsStat), dtblocknums, cmdTran) == false)
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (wsBlkType == "2")
                            {
                                // For the booked room type, block positions of types 2, 3 and 4
                                // are cleared, room positions are created against the block, and
                                // then block positions are written with the reservation
                                // transaction type.
                                strSQL = " DELETE FROM FO_RM_BLK_POS "
                                        + " WHERE  COMPANY_ID = '" + crCompanyID + "' "
                                        + " AND  TRN_TYPE IN(2,3,4)"
                                        + " AND  RM_BLK_NO  = " + VBLKNO + ""
                                        + " AND  RES_NO     = " + wsPmrno + "";

                                cmdTran.CommandText = strSQL;
                                cmdTran.ExecuteNonQuery();


                                if (objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B",
                                                                wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                                                Convert.ToInt16(wsRms), querystring.Trim(),
                                                                wsPmrno.ToString(), VBLKNO,
                                                                "6", wsAtm.ToString().Trim(),
                                                                wsDtm.ToString().Trim(), Convert.ToString(wsStat),
                                                                cmdTran, crConString) == false)
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                                intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranReservation;
                                if (j == 1) intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranFlxi;
                                if (fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt),
                                                                wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms),
                                                                querystring.Trim(), wsPmrno.ToString(), VBLKNO,
                                                                intCommChkCnt.ToString(), Convert.ToString(wsStat), dtblocknums, cmdTran) == false)
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (wsBlkType == "3" || wsBlkType == "4")
                            {
                                // For the flexi room type, only the flexi-room reservation entries
                                // are cleared before block positions are written. This pass only
                                // happens when wsFlxiRmTy is set, so the transaction type used is
                                // the flexi one.
                                strSQL = " DELETE FROM FO_RM_BLK_POS "
                                        + " WHERE  COMPANY_ID = '" + crCompanyID + "' "
                                        + " AND  TRN_TYPE   = " + (int)clsCommonData.wStockTran.eStockTranResFlxiRoom + ""
                                        + " AND  RM_BLK_NO  = " + VBLKNO + ""
                                        + " AND  RES_NO     = " + wsPmrno + "";

                                cmdTran.CommandText = strSQL;
                                cmdTran.ExecuteNonQuery();

                                intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranResFlxiRoom;
                                if (wsFlxiRmTy != "") intCommChkCnt = (int)clsCommonData.wStockTran.eStockTranFlxi;

                                if (fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt),
                                                                wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms),
                                                                querystring.Trim(), wsPmrno.ToString(), VBLKNO,
                                                                intCommChkCnt.ToString(), Convert.ToString(wsStat), dtblocknums, cmdTran) == false)
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                        }
                    }
                }

            }

            // Fo_Reserve_C is replaced rather than updated. The row whose R_No equals the
            // reservation number is deleted and reinserted with the second and third child extra
            // charges and plan child amounts, all quoted. This runs for edits and inserts alike.
            strSQL = " Delete From Fo_Reserve_C Where Company_ID  = '" + crCompanyID.Trim() + "'And R_No = " + wsPmrno + "";
            cmdTran.CommandText = strSQL;
            cmdTran.ExecuteNonQuery();

            strSQL = "insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F) values ('" + crCompanyID.ToString() + "','" + wsPmrno + "',"
                   + "'" + wsEcam2 + "',"
                   + "'" + wsEcam3 + "',"
                   + "'" + wsEcam2_f + "',"
                   + "'" + wsEcam3_f + "',"
                   + "'" + wsPcam2 + "',"
                   + "'" + wsPcam3 + "',"
                   + "'" + wsPcam2_f + "',"
                   + "'" + wsPcam3_f + "')";

            cmdTran.CommandText = strSQL;
            cmdTran.ExecuteNonQuery();

            // The nightly tariff log is rewritten only when _dtTrfLog has rows. With an empty
            // table, the existing AAFO0M0018 rows stay, even on an edit.
            if (_dtTrfLog.Rows.Count > 0)
            {
                intTmpCnt = 0;
                strBulkSql = "";
                ht = null;
                strTrfTime = "";
                for (int i = 0; i <= _dtTrfLog.Rows.Count - 1; i++)
                {
                    // Each row's ArriveDt becomes T_DT in yyyy-MM-dd form, and the rate code, room
                    // type and per-night fields are reset for that night.
                    rcxDate = Convert.ToDateTime(_dtTrfLog.Rows[i]["ArriveDt"]);
                    wsTDate = rcxDate.ToString("yyyy-MM-dd");
                    wsTRtty = crRateCode;
                    // A blank TarifAmt keeps wsCTTa1 from the previous row, or from before the
                    // loop on the first row. Positive amounts are rounded to two places, so 99.456
                    // becomes 99.46, and that figure fills all four occupancy tariffs.
                    if (_dtTrfLog.Rows[i]["TarifAmt"].ToString().Trim() != "")
                        wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[i]["TarifAmt"].ToString().Trim());
                    if (wsCTTa1 > 0)
                        wsCTTa1 = Math.Round(wsCTTa1, 2);
                    wsCTTa2 = wsCTTa1;
                    wsCTTa3 = wsCTTa1;
                    wsCTTa4 = wsCTTa1;
                    // -1 marks an amount as not supplied. The hashtable below adds these optional
                    // fields only when they are greater than zero, so they stay out of the insert.
                    wsCTEcAmt1 = -1;
                    wsCTEcAmt2 = -1;
                    wsCTEcAmt3 = -1;
                    wsCTRtTyn = crRateCode;
                    wsTrfDPER = -1;
                    wsTrfDAMT = -1;
                    wsETEaAmt = -1;
                    wsETEcAmt1 = -1;
                    wsETEcAmt2 = -1;
                    wsETEcAmt3 = -1;
                    wsRS_IND = 0;
                    wsTERmTy = crRoomType;
                    strCrDt = string.Empty;
                    // On an edit, before the first new row is added, the existing nightly rows are
                    // copied into AAFO0M0731 and then deleted. The copy takes S_N as the highest
                    // existing S_N plus one, or 1 when none exists, and stamps the channel user
                    // and strtim as amended by and at. Only wsReqTy is tested here, not wsResty.
                    if (wsReqTy == (int)clsCommonData.wResType.eResEdit)
                    {
                        if (i == 0)
                        {
                            strSQL = "INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,R_TY,RM_TY,T_PX,C_ID, "
                            + "A_DT,D_DT,U_DT,U_BY,C_BY,C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I, "
                            + "A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND) "
                            + " SELECT '" + crCompanyID + "' ,'R'," + wsPmrno + " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END "
                            + " FROM AAFO0M0731 WHERE COMPANY_ID='" + crCompanyID + "' "
                            + " AND  R_NO=" + wsPmrno + ") AS S_N,T_DT,'" + CRSUserID + "'," + strtim + ",NULL,R_TY,RM_TY,T_PX,C_ID,A_DT,"
                            + " D_DT,U_DT,U_BY,C_BY,"
                            + " C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,A_P,C1_P,C2_P,"
                            + " C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND from AAFO0M0018 where  COMPANY_ID='" + crCompanyID + "' AND R_NO=" + wsPmrno + "";
                            strCrDt = strSQL;
                            cmdTran.CommandText = strCrDt;
                            cmdTran.ExecuteNonQuery();
                            strCrDt = "";

                            strSQL = "Delete from AAFO0M0018 where COMPANY_ID='" + crCompanyID + "' and R_NO=" + wsPmrno + "";
                            strCrDt = strSQL;
                            cmdTran.CommandText = strCrDt;
                            cmdTran.ExecuteNonQuery();


                        }
                    }

                    // The server evaluates strtim for each row, giving the U_DT and C_DT values.
                    cmdTran.CommandText = "SELECT " + strtim;
                    strTrfTime = Convert.ToString(cmdTran.ExecuteScalar());
                    intTmpCnt = intTmpCnt + 1;


                    // A fresh hashtable per night maps column names to values for Insert_DataBulk.
                    // Several keys carry a leading #, and optional amounts are added only when
                    // positive.
                    ht = new Hashtable();
                    ht.Add("COMPANY_ID", crCompanyID);
                    ht.Add("#R_NO", wsPmrno);
                    ht.Add("T_DT", wsTDate);
                    //Rate Type
                    ht.Add("R_TY", wsTRtty);
                    //Room Type
                    ht.Add("RM_TY", wsRmty);
                    //No of Guests
                    ht.Add("#T_PX", intPax);
                    //Currency code
                    ht.Add("C_ID", wsCurid);
                    //Arrival Date
                    ht.Add("A_DT", wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy));
                    //Departure date
                    ht.Add("D_DT", wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.eDateFormat_mmddyy));
                    //Updated on
                    ht.Add("U_DT", strTrfTime);
                    //Updated By
                    ht.Add("U_BY", CRSUserID);

                    //Created By
                    ht.Add("C_BY", CRSUserID);
                    //Created On
                    ht.Add("C_DT", strTrfTime);
                    //Actual Tariff At 1st occupancy
                    ht.Add("#T_TR", wsCTTa1);
                    //Actual Tariff At 2nd occupancy
                    ht.Add("#T_TR2", wsCTTa2);
                    //Actual Tariff At 3rd occupancy
                    ht.Add("#T_TR3", wsCTTa3);
                    //Actual Tariff At 4th occupancy
                    ht.Add("#T_TR4", wsCTTa4);
                    //Extra Child 1 charge
                    if (wsCTEcAmt1 > 0)
                        ht.Add("#T_C1", wsCTEcAmt1);
                    //Extra Child 2 charge
                    if (wsCTEcAmt2 > 0)
                        ht.Add("#T_C2", wsCTEcAmt2);
                    //Extra Child 3 charge
                    if (wsCTEcAmt3 > 0)
                        ht.Add("#T_C3", wsCTEcAmt3);
                    //Extra Adult charge
                    ht.Add("#T_EA", wsCTEaAmt);
                    //Actual Rate Type
                    ht.Add("RT_T", wsCTRtTyn);
                    //Discount Percentage
                    if (wsTrfDPER > 0)
                        ht.Add("#D_P", wsTrfDPER);
                    //Discount Amount
                    if (wsTrfDAMT > 0)
                        ht.Add("#D_A", wsTrfDAMT);
                    // D_R, D_TY, CMP_ID, TRV_ID and T_EA come from fields this method does not
                    // set, so they keep whatever values the object already held.
                    ht.Add("D_R", wsTrfDRES);
                    //Discount Type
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


                    // Insert_DataBulk appends this row to strBulkSql. The batch runs every 100
                    // rows and after the last row, so 250 nights run as batches of 100, 100 and
                    // 50; the counter and buffer are reset after each run.
                    strBulkSql = clsCommonData.Insert_DataBulk("AAFO0M0018", ht, strBulkSql);
                    if (intTmpCnt == 100 || _dtTrfLog.Rows.Count - 1 == i)
                    {

                        strBulkSql1 = "";
                        strBulkSql1 = strBulkSql + ";";
                        if (strBulkSql1 != "")
                        {
                            cmdTran.CommandText = strBulkSql1;
                            cmdTran.ExecuteNonQuery();
                        }
                        intTmpCnt = 0;
                        strBulkSql = "";
                    }
                }
            }
            #region DISCOUNT FOODCODE
            // When wsDisFood is exactly 1, the reservation's package rows in AAFO0M0121 are
            // deleted and rebuilt below; other nonzero values only mark DISC_FOOD.
            if (wsDisFood == 1)
            {
                strSQL = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + crCompanyID.Trim() + "' and R_NO=" + wsPmrno + "";
                strCrDt = strSQL;
                cmdTran.CommandText = strCrDt;
                cmdTran.ExecuteNonQuery();
            }

            if (wsDisFood == 1)
            {
                querystring = "";
                wsDISTYPE = "";
                // The arrival date is formatted day-first when IsDBool is set and month-first
                // otherwise, using the invariant culture, then split into three parts. The year is
                // cut to its last two digits, and single-digit parts are zero-padded.
                lstRTCheckId = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                if (lstRTCheckId[2].Length > 2)
                    lstRTCheckId[2] = lstRTCheckId[2].Substring(2, 2);
                if (lstRTCheckId[0].Length == 1)
                    lstRTCheckId[0] = "0" + lstRTCheckId[0];
                if (lstRTCheckId[1].Length == 1)
                    lstRTCheckId[1] = "0" + lstRTCheckId[1];
                // The lookup key matches the tariff table's date text. With IsTrfYrAppl it is
                // year, month and day (six characters); otherwise it is month and day only.
                // Day-first and month-first inputs both end up in the same order.
                if (IsTrfYrAppl)
                {
                    if (IsDBool)
                    {
                        wsDISTYPE = lstRTCheckId[2] + lstRTCheckId[1] + lstRTCheckId[0];
                    }
                    else
                    {
                        wsDISTYPE = lstRTCheckId[2] + lstRTCheckId[0] + lstRTCheckId[1];
                    }
                }
                else
                {
                    if (IsDBool)
                    {
                        wsDISTYPE = lstRTCheckId[1] + lstRTCheckId[0];
                    }
                    else
                    {
                        wsDISTYPE = lstRTCheckId[0] + lstRTCheckId[1];
                    }
                }

                // PK_ID comes from the tariff row for the currency, room type and, when crRateCode
                // is not null, rate code, whose FROM_DT to TO_DT range holds the key as text. With
                // no row, strPkId is empty and no package rows are written.
                querystring = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF WITH(NOLOCK)" +
                            " WHERE ";
                querystring += " COMPANY_ID='" + crCompanyID + "' " +
                    "AND CURRENCY_ID ='" + fnSqlText(crCurrency.Trim()) + "'" +
                    " AND ROOM_TY_ID ='" + fnSqlText(crRoomType.Trim()) + "' ";

                if (crRateCode != null)
                    querystring += " AND RATE_TY_ID ='" + fnSqlText(crRateCode.Trim()) + "'";
                querystring += " AND '" + fnSqlText(wsDISTYPE) + "' >= FROM_DT AND '" +
                     fnSqlText(wsDISTYPE) + "' <= TO_DT ";
                cmdTran.CommandText = querystring;

                strPkId = Convert.ToString(cmdTran.ExecuteScalar());
                j = 1;
                if (strPkId != "")
                {
                    // PK_ID is a comma-separated list of package ids, each matched against the
                    // package list.
                    lstRTCheckId = strPkId.Split(',');
                    // The query unions package items (TYPE 1, with P_ID as ID1) and outlet
                    // revenues (TYPE 2, with a null ID1), ordered by type and sequence. Matching
                    // below compares each listed id with ID1.
                    crSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3, " +
                        " C_UR,IT_ID,IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY, " +
                        " CONVERT(DECIMAL(9,2),RT_A) AS RT_A , CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , " +
                        " CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 , " +
                        " CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, " +
                        " SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND " +
                        " FROM AAFO0M0120 WITH(NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "'" +
                        " UNION ALL " +
                        " SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, " +
                        " NULL, NULL, REVENUE_NM  AS NAME, ISNULL(NULL,0)AS B_IND, NULL, NULL,  " +
                        " NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND " +
                        " FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C " +
                        " WHERE A.COMPANY_ID ='" + crCompanyID + "' " +
                        " AND  "
                      + " A.COMPANY_ID=B.COMPANY_ID "
                      + " AND  "
                      + " A.REVENUE_ID= B.REVENUE_ID "
                      + " AND  "
                      + " A.COMPANY_ID=C.COMPANY_ID "
                      + " AND  "
                      + " A.OUTLET_ID= C.OUTLET_ID "
                      + " AND  A.OUTLET_ID <> 'AL' "
                      + " ORDER BY TYPE, SEQ_NO ";
                    dtPackage = new DataTable();
                    cmdTran.CommandText = crSql;
                    dr = cmdTran.ExecuteReader();
                    dtPackage.Load(dr);

                    // ii numbers the inserted rows from 1 and supplies both S_NO and SR_NO.
                    ii = 1;
                    jj = 0;
                    rcxCInd = 0;

                    rcxRId = "";
                    rcxTrId = "";
                    rcxOTId = "";
                    rcxCUr = "";
                    rcxITId = "";
                    rcxTtId = "";
                    // Each listed id is compared with every package row, and each match inserts
                    // one row, so an id listed twice yields two rows with different sequence
                    // numbers. Blank ids, such as one left by a trailing comma, are skipped.
                    for (int ctr1 = 0; ctr1 < lstRTCheckId.Length; ctr1++)
                    {
                        foreach (DataRow dRow in dtPackage.Rows)
                        {
                            if (lstRTCheckId[ctr1].Trim() != "")
                            {
                                rcxTpe = dRow["TYPE"].ToString().Trim();
                                if (lstRTCheckId[ctr1] == dRow["ID1"].ToString().Trim())
                                {
                                    // rcxCUr and rcxTtId are replaced only when the row has a
                                    // value, so a blank currency or item id repeats the previous
                                    // match's value.
                                    rcxRow = "0";
                                    if (rcxTpe == "1")
                                    {
                                        rcxRId = "P";
                                        rcxITId = dRow["ID1"].ToString().Trim();
                                        if (dRow["IT_ID"].ToString().Trim() != "")
                                            rcxTtId = dRow["IT_ID"].ToString().Trim();
                                        rcxTrId = "";
                                        rcxOTId = "";

                                    }
                                    else
                                    {
                                        rcxRId = "R";
                                        rcxITId = "";
                                        rcxTtId = "";
                                        rcxTrId = dRow["ID3"].ToString().Trim();
                                        rcxOTId = dRow["ID2"].ToString().Trim();
                                    }
                                    rcxName = dRow["NAME"].ToString().Trim();
                                    if (dRow["C_UR"].ToString().Trim() != "")
                                        rcxCUr = dRow["C_UR"].ToString().Trim();
                                    strCrDt = "";
                                    // A database null is DBNull, not null, so these checks pass.
                                    // ToString then gives an empty string, which the blank tests
                                    // turn into 0.
                                    if (dRow["CH_TY"] != null)
                                        strCrDt = dRow["CH_TY"].ToString().Trim();
                                    if (dRow["RT_RM"] != null)
                                        rcxRow = dRow["RT_RM"].ToString().Trim();
                                    if (rcxRow == "")
                                        rcxRow = "0";
                                    rcxAmt = Convert.ToDouble(rcxRow);

                                    if (dRow["RT_A"] != null)
                                        rcxRow = dRow["RT_A"].ToString().Trim();
                                    if (rcxRow == "")
                                        rcxRow = "0";
                                    rcxSr = Convert.ToDouble(rcxRow);

                                    if (dRow["RT_C1"] != null)
                                        rcxRow = dRow["RT_C1"].ToString().Trim();
                                    if (rcxRow == "")
                                        rcxRow = "0";
                                    rcxCost = Convert.ToDouble(rcxRow);

                                    if (dRow["RT_C2"] != null)
                                        rcxRow = dRow["RT_C2"].ToString().Trim();
                                    if (rcxRow == "")
                                        rcxRow = "0";
                                    rcxRtC2 = Convert.ToDouble(rcxRow);

                                    if (dRow["RT_C3"] != null)
                                        rcxRow = dRow["RT_C3"].ToString().Trim();
                                    if (rcxRow == "")
                                        rcxRow = "0";
                                    rcxRtC3 = Convert.ToDouble(rcxRow);

                                    if (dRow["B_IND"] != null)
                                        jj = Convert.ToInt16(dRow["B_IND"].ToString().Trim());
                                    rcxCInd = Convert.ToInt16(dRow["C_IND"].ToString().Trim());

                                    // Each package row gets arrival and departure as start and end
                                    // dates through GetDbDate, along with quantity 1, R_IND 1,
                                    // P_IND NULL, H_IND P or R, and crUser with strtim as updater.
                                    crSql = " INSERT INTO AAFO0M0121 "
                                                + " (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT,"
                                                + " E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM "
                                                + " ,RT_A ,RT_C1 ,RT_C2 ,RT_C3 , "
                                                + " RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) "
                                                + " VALUES('" + crCompanyID + "'," + wsPmrno + ", " + ii + ",";
                                    if (rcxITId != "")
                                        crSql += "'" + fnSqlText(rcxITId) + "' ,";
                                    else
                                        crSql += "NULL,";
                                    crSql = crSql + ii + ", '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) + "',  '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) + "',  "
                                                    + "1,NULL,'" + fnSqlText(rcxCUr) + "',1,'" + fnSqlText(rcxTtId) + "','" + fnSqlText(rcxName) + "'," + rcxSr + ", " + rcxCost + ", " + rcxRtC2 + ","
                                                    + rcxRtC3 + "," + rcxAmt + ",'" + fnSqlText(strCrDt) + "', " + jj + "," + rcxCInd + ",'" + rcxRId + "',";
                                    if (rcxTrId != "")
                                        crSql = crSql + "'" + fnSqlText(rcxTrId) + "' ,";
                                    else
                                        crSql += "NULL,";
                                    if (rcxOTId != "")
                                        crSql = crSql + "'" + fnSqlText(rcxOTId) + "',";
                                    else
                                        crSql += "NULL,";
                                    crSql = crSql
                                          + "'" + fnSqlText(crUser) + "'," + strtim + ")";

                                    cmdTran.CommandText = crSql;
                                    rcxRowCount = cmdTran.ExecuteNonQuery();
                                    crSql = "";
                                    ii++;
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Existing room positions for the reservation are removed before new ones are created
            // for the current status; a false return aborts with an exception.
            if (fnRoomPosDelete(crCompanyID.Trim(), "A", wsPmrno.ToString(), "1", "", cmdTran) == false)
                throw new Exception("fnRoomPosDelete");

            // Confirmed creates positions with an empty status argument, cancelled with eRoomIn
            // and tentative with eRoomHold. Any other status leaves the reservation without room
            // positions after the delete above.
            if (wsStat == (int)clsCommonData.eResStatus.eResConfirmed)
            {
                if (objCmnData.fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt),
                                                             wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(),
                                                             wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(),
                                                             "", "", cmdTran, crConString) == false)
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == (int)clsCommonData.eResStatus.eResCancelled)
            {
                if (objCmnData.fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt),
                                                              wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(),
                                                              wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "",
                                                              ((int)clsCommonData.eResRoomPosStat.eRoomIn).ToString(), cmdTran, crConString) == false)
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == (int)clsCommonData.eResStatus.eResTentative)
            {
                if (objCmnData.fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt),
                                                             wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(),
                                                             wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "",
                                                             ((int)clsCommonData.eResRoomPosStat.eRoomHold).ToString(), cmdTran, crConString) == false)
                    throw new Exception("fnRoomPosCreate");
            }

            // All Fo_Reserve_Det rows for the reservation are deleted; nothing in this method
            // writes new ones.
            strSQL = " Delete From Fo_Reserve_Det Where Company_ID = '" + crCompanyID + "' And Reserve_No = " + wsPmrno + "";
            cmdTran.CommandText = strSQL;
            cmdTran.ExecuteNonQuery();

            try
            {
                // OTA commission is created only when dval is 0, using the channel reference, R_No
                // and reservation number. Any failure is swallowed, so commission never fails the
                // booking.
                if (dval == 0)
                    objCmnData.fnCreateOTACommission(wsResty.Trim(), crOTACommission, crCompanyID,
                        crGdsCode, wsRefNo.Trim(), wsPmEno.ToString(), wsPmrno.ToString(), cmdTran, crHotelCode, crCompanyCode.Trim());
            }
            catch (Exception ex)
            {

            }

            // Reaching here means every required step succeeded; what happens to cmdTran's work is
            // left to the caller.
            return true;

        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a T-SQL quoted literal: it's
        /// becomes it''s. A null is returned as null, which string concatenation then treats as
        /// empty.
        /// </summary>
        private static string fnSqlText(string strValue)
        {
            if (strValue == null)
                return strValue;
            return strValue.Replace("'", "''");
        }
    }
}
