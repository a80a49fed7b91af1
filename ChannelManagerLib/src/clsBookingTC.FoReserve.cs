/*
 * Writes one booking into the front-office reservation tables through the caller's SqlCommand,
 * which carries the connection and transaction for every statement. The method reads its inputs
 * from the class's cr* and ws* fields. It first resolves the server time, the status, the country,
 * the tariff count and the plan. An edit request archives the current FO_RESERVE row and then
 * updates it, while a new request inserts a row built from a column list and a value list kept in
 * step. It then rebuilds room block positions, the Fo_Reserve_C child charges, the per-night
 * tariff rows, the food package lines and the room positions, and finally clears Fo_Reserve_Det.
 * It returns false only when the row to edit is missing; other failures throw, and fnSqlStr
 * doubles single quotes for every text literal.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using CommonFunction;
using System.Xml;
using System.Data.Sql;
namespace ChannelManagerLib
{
    public partial class clsBookingTC
    {
        /// <summary>
        /// _dtTrfLog supplies one row per night with ArriveDt and TarifAmt columns. A nonzero
        /// intReInst makes an edit also copy the old row into FO_RESERVE2. objGlobTime supplies the
        /// timestamp expression. objCmnData supplies the plan lookups, the package check and the
        /// global time string.
        /// </summary>
        private bool CreateFoReserve(DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, GreenwichMeanTime objGlobTime, clsCommonData objCmnData)
        {
            System.Xml.XmlDocument xmlVaryOccup = new System.Xml.XmlDocument();
            int intPax = 0;
            // strFormula is reused: first for the UPDATE text in the edit branch, later for the
            // block-position SELECT. strAdd holds the guest display name built from the first and
            // last names.
            string strFormula, strAdd = string.Empty;
            string strContNm = string.Empty;
            string strSelQry;
            string strSql;
            bool boolBillNoSeqWise = false;
            string strSqlComp = string.Empty;
            string strSqlAdd = string.Empty;
            string strInsSql = string.Empty;
            string strquery = string.Empty;
            // Holds SQL text rather than a number, so it is spliced unquoted into the DEPOSIT_AMT
            // value of the insert. The literal NULL stays unless the YYINTM0105 flag and a
            // positive total tariff replace it.
            string _strBillElement = "NULL";
            string _strGlobaltime;
            string sTim;
            string gtm = "";

            // The time is fetched once, so every UPDATE_DT, A_DT, U_DT and similar column written
            // in this call gets the same timestamp. sTim is spliced into SQL without quotes, so it
            // must be a complete SQL expression or literal.
            _strGlobaltime = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
            sTim = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.TIMEGMTLONG, _strGlobaltime, ref gtm);

            // The channel code becomes the user recorded in Reserve_By, UPDATE_BY, U_BY and C_BY.
            // The company code becomes Guest_Party_Id for both edit and insert.
            CRSUserID = crGdsCode;
            strComPmsId = crCompanyCode;
            // Only the WIN channel takes its status from the request; every other channel is
            // forced to the confirmed status. wsStat later picks which fnRoomPosCreate call runs,
            // so an unexpected status here means no room positions are created.
            if (crGdsCode == "WIN")
                wsStat = Convert.ToByte(crReserveSts);
            else
                wsStat = (int)clsCommonData.eResStatus.eResConfirmed;


            // The conversion rate is fixed at 1 and written to Conv_Rate in both the update and
            // the insert.
            wsConvr = 1;
            strTravPmsId = crTrvAgentCode;

            // ********* Country ID ********
            if (wsGcntr == "")
            {
                // The country is only looked up when the request left wsGcntr empty. If the
                // company row is missing, ExecuteScalar returns null and ToString throws, which
                // aborts the booking.
                crSql = " SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID='" + crCompanyID + "'";
                cmdTran.CommandText = crSql;
                wsGcntr = cmdTran.ExecuteScalar().ToString().Trim();
            }

            // *******************************

            intPax = wsAdl + wsCh1 + wsCh2 + wsCh3;
            // The plan first comes from getPlanTrf. fnRetPlanId below may overwrite it together
            // with the plan amounts.
            wsTrcnt = fnGetNewTariffCount(crCompanyID, wsRmty.Trim(), intPax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
            wsPlnid = objCmnData.getPlanTrf(crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, wsInit.csDate.wFormatDate(wsAdt), cmdTran, IsDBool);
            DataTable dtPlan;
            // Any exception in this lookup is discarded. wsPlnid then keeps the getPlanTrf value,
            // and the amount fields keep whatever they held before.
            try
            {
                dtPlan = objCmnData.fnRetPlanId(cmdTran, crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, crArrival, crDeparture);
                if (dtPlan != null && dtPlan.Rows.Count > 0)
                {
                    // Only the first returned row is used.
                    wsPlnid = dtPlan.Rows[0]["DPlanId"].ToString().Trim();
                    // Each amount is overwritten only when its column is non-blank, so a blank or
                    // null column leaves the previous field value in place. For example, DPlanAmt
                    // "250.00" sets wsPlnAmt to 250 and a blank DPlanCAmt2 leaves wsPcam2
                    // unchanged.
                    if (dtPlan.Rows[0]["DPlanAmt"].ToString().Trim() != "")
                        wsPlnAmt = Convert.ToDouble(dtPlan.Rows[0]["DPlanAmt"].ToString().Trim());
                    if (dtPlan.Rows[0]["DPlanCAmt"].ToString().Trim() != "")
                        wsPcam1 = Convert.ToDouble(dtPlan.Rows[0]["DPlanCAmt"].ToString().Trim());
                    if (dtPlan.Rows[0]["DPlanCAmt2"].ToString().Trim() != "")
                        wsPcam2 = Convert.ToDouble(dtPlan.Rows[0]["DPlanCAmt2"].ToString().Trim());
                    if (dtPlan.Rows[0]["DPlanCAmt3"].ToString().Trim() != "")
                        wsPcam3 = Convert.ToDouble(dtPlan.Rows[0]["DPlanCAmt3"].ToString().Trim());
                }
            }
            catch (Exception ex) { }


            int D1_IND = 0;

            // Reads the deposit flag from the YYINTM0105 row with A_IND=1. ISNULL turns a null
            // flag into 0, and when no row exists Convert.ToInt16 turns the null scalar into 0.
            cmdTran.CommandText = "SELECT ISNULL(D1_IND,0) AS D1_IND FROM YYINTM0105 WHERE COMPANY_ID='" + crCompanyID + "' AND A_IND=1";
            D1_IND = Convert.ToInt16(cmdTran.ExecuteScalar());
            // For example, D1_IND 1 and crTotTrf 5400 make DEPOSIT_AMT 5400. A flag of 0 or a
            // total of 0 leaves it NULL. Only the insert branch uses this value.
            if (D1_IND == 1 && crTotTrf > 0)
                _strBillElement = crTotTrf.ToString();

            try
            {
                // wsDisFood drives DISC_FOOD in both branches and, when exactly 1, the food
                // package rebuild further down. If the check throws, the field keeps its prior
                // value.
                wsDisFood = objCmnData.fnCheckPackageApplicable(crCompanyID, cmdTran, crArrival, IsTrfYrAppl, IsDBool, crRoomType, crRateCode, crCurrency);
            }
            catch (Exception ex) { }
            // Edit path. It needs both the edit request type and the "E" reservation type; the
            // insert path below needs either the new request type or "N". When neither condition
            // holds, no reservation row is written, but the block, tariff, package and
            // room-position steps below still run.
            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty.Trim() == "E")
            {
                // When W3_IND is 1, the R_No column is part of the key alongside Reserve_No. The
                // final UPDATE uses the same condition so that it targets the row checked here.
                strSelQry = "Select * From Fo_Reserve Where Company_ID = '" + crCompanyID + "'";
                if (W3_IND == 1)
                    strSelQry = strSelQry + " And R_No = " + wsPmEno;
                strSelQry = strSelQry + " And Reserve_No = " + wsPmrno;

                cmdTran.CommandText = strSelQry;
                SqlDataAdapter da = new SqlDataAdapter(cmdTran);

                DataSet dsData = new DataSet();
                da.Fill(dsData);

                // With no existing row the method returns false. None of the statements this
                // method issues itself have changed data at this point.
                if (dsData.Tables[0].Rows.Count <= 0)
                {
                    return false;
                }
                else
                {
                    // Fills A_Dt from Update_Dt when it is null. The FO_RESERVE1 check below joins
                    // on A_DT, and a null there would never match, so the snapshot would be copied
                    // again on every edit.
                    strSql = " Update FO_RESERVE set A_Dt = Update_Dt where  Company_Id = '" + crCompanyID.Trim() + "' and  Reserve_No = " +
                             wsPmrno + " and A_Dt is null";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();

                    // A reinstatement copies the current row into FO_RESERVE2, adding wsRes_Ty,
                    // wsReInstB_Dt and wsReInst_Rson as RES_TY, B_DT and U_RES. UPDATE_BY and
                    // UPDATE_DT map onto U_BY and U_DT.
                    if (intReInst != 0)
                    {
                        strSelQry = "INSERT INTO FO_RESERVE2(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY," +
                                    "ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT," +
                                    "DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID," +
                                    "GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1," +
                                    "CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID," +
                                    "TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE," +
                                    "RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN," +
                                    "EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES) " +
                                    " SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT," +
                                    "DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM," +
                                    "GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL," +
                                    "ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID," +
                                    "GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID," +
                                    "PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT," + wsRes_Ty + ",'" + wsReInstB_Dt + "','" + wsReInst_Rson +
                                    "' FROM FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";
                        cmdTran.CommandText = strSelQry;
                        cmdTran.ExecuteNonQuery();
                    }

                    SQL = "";
                    // Counts FO_RESERVE1 rows holding this reservation with the same A_DT. Zero
                    // means the current version has not been archived yet.
                    SQL = " SELECT COUNT(*)AS COUNT FROM FO_RESERVE A " +
                                 " INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT " +
                                 " AND A.Reserve_No = " + wsPmrno + " where A.Company_Id = '" + crCompanyID.Trim() + "'";

                    cmdTran.CommandText = SQL;
                    cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                    if (cnt == 0)
                    {
                        // Copies the whole row with SELECT *, so FO_RESERVE1 must have the same
                        // columns in the same order as FO_RESERVE. The archive happens before the
                        // UPDATE below, which sets a new A_DT, so each edit archives the version
                        // it replaces.
                        strSql = "Insert Into FO_RESERVE1  Select * from FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() +
                                 "' and Reserve_No =' " + wsPmrno + "'";
                        cmdTran.CommandText = strSql;
                        cmdTran.ExecuteNonQuery();
                    }

                    // The SET list is built as one string. Each fragment up to SH_IND ends with
                    // its own comma; the fragments from PLAN_AMT on begin with a comma instead. A
                    // new column inserted before SH_IND needs a trailing comma, and one inserted
                    // after it needs a leading comma.
                    strFormula = "Update Fo_Reserve set ";
                    strFormula = strFormula + " Room_Ty_Id='" + wsRmty.Trim() + "',";
                    // Date fields use wDateFormat 2 for the SQL literal. The arrival and departure
                    // dates are required here, with no blank check.
                    strFormula = strFormula + "Arrival_Dt='" + wsInit.csDate.wFormatDate(wsAdt, (wsInit.csDate.wDateFormat)2) + "',";
                    strFormula = strFormula + "Arrival_Tm='" + wsAtm.Trim() + "',";

                    // An empty flight number writes NULL. Otherwise SQL LEFT truncates the text to
                    // 30 characters, so an overlong value is cut instead of failing the update.
                    if (wsAfl.Trim() != "")
                        strFormula = strFormula + "Arrival_Flight=LEFT('" + fnSqlStr(wsAfl) + "',30),";
                    else
                        strFormula = strFormula + "Arrival_Flight=NULL,";

                    strFormula = strFormula + "Departure_Dt='" + wsInit.csDate.wFormatDate(wsDdt, (wsInit.csDate.wDateFormat)2) + "',";
                    strFormula = strFormula + "Departure_Tm='" + wsDtm.Trim() + "',";

                    if (wsDfl.Trim() != "")
                        strFormula = strFormula + "Departure_Flight=LEFT('" + fnSqlStr(wsDfl) + "',30),";
                    else
                        strFormula = strFormula + "Departure_Flight=NULL,";

                    strFormula = strFormula + "Reserve_Rooms=" + wsRms + ",";
                    strFormula = strFormula + "Pax=" + intPax + ",";
                    strFormula = strFormula + "Adult=" + wsAdl + ",";
                    strFormula = strFormula + "Child=" + wsCh1 + ",";
                    strFormula = strFormula + "Ch_2=" + wsCh2 + ",";
                    strFormula = strFormula + "Ch_3=" + wsCh3 + ",";

                    // The infant count is only stored when J1_IND is 1; otherwise A4_Ind is
                    // cleared.
                    if (J1_IND == 1)
                        strFormula = strFormula + "A4_Ind='" + wsInf + "',";
                    else
                        strFormula = strFormula + "A4_Ind=NULL,";
                    strFormula = strFormula + "Guest_Id=" + wsPGid + ",";
                    strFormula = strFormula + "Gend_Id='" + wsGgend.Trim() + "',";


                    // strComPmsId was set from crCompanyCode above, so an empty company code
                    // clears Guest_Party_Id.
                    if (strComPmsId.Trim() != "")
                        strFormula = strFormula + "Guest_Party_Id='" + strComPmsId + "',";
                    else
                        strFormula = strFormula + "Guest_Party_Id=NULL,";

                    if (wsCnm.Trim() != "")
                        strFormula = strFormula + "GUEST_PARTY_NM=LEFT('" + fnSqlStr(wsCnm) + "',40),";
                    else
                        strFormula = strFormula + "GUEST_PARTY_NM=NULL,";


                    strFormula = strFormula + "Guest1_Title_Id='" + wsGtit.Trim() + "',";


                    // The last-first and default layouts give "Last, First". With only a last name
                    // the result is "Last, " and with only a first name it is just the first name;
                    // for example Doe and Jan give "Doe, Jan". With both names blank, strAdd keeps
                    // its earlier value. Under any other DefaultNameInd, Guest1_NM is not part of
                    // the update.
                    if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                    {
                        if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                            strAdd = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                        else if (wsGlnm.Trim() != "")
                            strAdd = wsGlnm.Trim() + ", ";
                        else if (wsGfnm.Trim() != "")
                            strAdd = wsGfnm.Trim();
                        strFormula = strFormula + "Guest1_NM=LEFT('" + fnSqlStr(strAdd) + "',40),";
                    }
                    else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    {
                        // First-last layout joins the names with one space. A blank part leaves a
                        // stray space, which LEFT keeps.
                        strFormula = strFormula + "Guest1_NM=LEFT('" + fnSqlStr(wsGfnm.Trim() + " " + wsGlnm.Trim()) + "',40),";
                    }

                    // The separate first and last name columns are written only for the explicit
                    // layouts, not for the default one. They are truncated to 30 and 25
                    // characters.
                    if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    {
                        strFormula = strFormula + "C2_N1=LEFT('" + fnSqlStr(wsGfnm) + "',30),";
                        strFormula = strFormula + "C2_N2=LEFT('" + fnSqlStr(wsGlnm) + "',25),";
                    }
                    // The contact name differs from the guest name when only the last name is
                    // given: it has no trailing comma. The default layout uses first-last order
                    // here, unlike the guest name above.
                    if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                    {
                        if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                            strContNm = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                        else if (wsBlnm.Trim() != "")
                            strContNm = wsBlnm.Trim();
                        else if (wsBfnm.Trim() != "")
                            strContNm = wsBfnm.Trim();
                    }
                    else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                        strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                    else if (DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                    {
                        strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                    }

                    // In the update, blank address and contact fields are written as empty strings
                    // through LEFT. The insert branch writes NULL for the same blank inputs.
                    strFormula = strFormula + "Add1=LEFT('" + fnSqlStr(wsGa1) + "',40),";
                    strFormula = strFormula + "Add2=LEFT('" + fnSqlStr(wsGa2) + "',40),";
                    strFormula = strFormula + "Add3=LEFT('" + fnSqlStr(wsGa3) + "',40),";
                    strFormula = strFormula + "Place=LEFT('" + fnSqlStr(wsGcity) + "',25),";
                    strFormula = strFormula + "Pin_Cd=LEFT('" + fnSqlStr(wsGzip) + "',10),";
                    strFormula = strFormula + "Country_Id=LEFT('" + fnSqlStr(wsGcntr) + "',4),";
                    strFormula = strFormula + "Tel=LEFT('" + fnSqlStr(wsGrtel) + "',40),";
                    strFormula = strFormula + "EMail=LEFT('" + fnSqlStr(wsGeml) + "',200),";
                    strFormula = strFormula + "Mobile=LEFT('" + fnSqlStr(wsGmob) + "',40),";
                    strFormula = strFormula + "Cont_NM=LEFT('" + fnSqlStr(strContNm) + "',40),";
                    strFormula = strFormula + "Cont_Add1=LEFT('" + fnSqlStr(wsBa1) + "',40),";
                    strFormula = strFormula + "Cont_Add2=LEFT('" + fnSqlStr(wsBa2) + "',40),";
                    strFormula = strFormula + "Cont_Add3=LEFT('" + fnSqlStr(wsBa3) + "',40),";
                    strFormula = strFormula + "Cont_Place=LEFT('" + fnSqlStr(wsBcity) + "',25),";
                    strFormula = strFormula + "Cont_Pin_Cd=LEFT('" + fnSqlStr(wsBzip) + "',10),";
                    strFormula = strFormula + "Cont_Tel=LEFT('" + fnSqlStr(wsBrtel) + "',40),";
                    strFormula = strFormula + "Cont_EMail=LEFT('" + fnSqlStr(wsBeml) + "',40),";
                    // Bare line feeds become CR LF before truncation to 800 characters, so the
                    // stored remarks use Windows line breaks.
                    strFormula = strFormula + "Sp_Instruct=LEFT('" + fnSqlStr(wsRemr1.Replace("\n", "\r\n")) + "',800),";
                    strFormula = strFormula + "Sp_Message=LEFT('" + fnSqlStr(wsRemr2.Replace("\n", "\r\n")) + "',800),";
                    strFormula = strFormula + "H2_NM=LEFT('" + fnSqlStr(wsCheckin.Replace("\n", "\r\n")) + "',300),";
                    // Rem2 prefers wsRemr3, then wsFoIns. When both are blank the update leaves
                    // Rem2 unchanged, while the insert writes NULL.
                    if (wsRemr3.Trim() != "")
                        strFormula = strFormula + "Rem2=LEFT('" + fnSqlStr(wsRemr3.Replace("\n", "\r\n")) + "',240),";
                    else if (wsFoIns.Trim() != "")
                        strFormula = strFormula + "Rem2=LEFT('" + fnSqlStr(wsFoIns.Replace("\n", "\r\n")) + "',240),";

                    // Visit status takes precedence over wsPsNar. Only the visit-status text gets
                    // the line-feed conversion.
                    if (wsVstSts.Trim() != "")
                        strFormula = strFormula + "Ps_Nar='" + fnSqlStr(wsVstSts.Replace("\n", "\r\n")) + "',";
                    else if (wsPsNar != "")
                        strFormula = strFormula + "PS_NAR='" + fnSqlStr(wsPsNar) + "',";
                    else
                        strFormula = strFormula + "PS_NAR=NULL,";

                    strFormula = strFormula + "Busin_Source_Id='" + wsBsrc + "',";
                    strFormula = strFormula + "Mark_Segmnt_Id='" + wsMksgt + "',";
                    strFormula = strFormula + "Guest_ty_id='" + wsGTy + "',";

                    // The group number is spliced unquoted, so it must be numeric text. The insert
                    // quotes the same value.
                    if (wsGrp.Trim() != "")
                        strFormula = strFormula + "d2_no=" + wsGrp + ",";
                    else
                        strFormula = strFormula + "d2_no=NULL,";

                    if (wsGTax.Trim() != "")
                        strFormula = strFormula + "DYN1='" + wsGTax + "',";
                    else
                        strFormula = strFormula + "DYN1=NULL,";

                    if (wsPBillNo.Trim() != "")
                        strFormula = strFormula + "DYN1_ID='" + wsPBillNo + "',";
                    else
                        strFormula = strFormula + "DYN1_ID=NULL,";

                    if (wsUPLN.Trim() != "")
                        strFormula = strFormula + "UPLN='" + wsUPLN + "',";
                    else
                        strFormula = strFormula + "UPLN=NULL,";

                    // The third argument true is passed only for these two dates. An empty input
                    // clears the column.
                    if (wsAt1Dt.Trim() != "")
                        strFormula = strFormula + "AT1_DT='" + wsInit.csDate.wFormatDate(wsAt1Dt, (wsInit.csDate.wDateFormat)2, true) + "',";
                    else
                        strFormula = strFormula + "AT1_DT=NULL,";

                    if (wsED.Trim() != "")
                        strFormula = strFormula + "E_D='" + wsInit.csDate.wFormatDate(wsED, (wsInit.csDate.wDateFormat)2, true) + "',";
                    else
                        strFormula = strFormula + "E_D=NULL,";

                    if (wsRTCLS.Trim() != "")
                        strFormula = strFormula + "RATE_CLASS_TYPE='" + wsRTCLS + "',";
                    else
                        strFormula = strFormula + "RATE_CLASS_TYPE=NULL,";

                    strFormula = strFormula + "sale_p_id='" + wsSalp + "',";
                    strFormula = strFormula + "Bill_Inst_Id='" + wsBinst + "',";
                    // The tariff and discount values are spliced as unquoted numbers, so each
                    // field must hold a numeric value. wsTrcnt is the occupancy count computed at
                    // the top of the method.
                    strFormula = strFormula + "Tariff=" + wsTramt + ",";
                    strFormula = strFormula + "Tariff_Occup_For=" + wsTrcnt + ",";
                    strFormula = strFormula + "Tariff_Disc_Per=" + wsTrdp + ",";
                    strFormula = strFormula + "Tariff_Disc_Amt=" + wsTrda + ",";
                    // The discount name is neither quote-doubled nor null-checked, unlike the
                    // other free-text fields.
                    strFormula = strFormula + "Disc_Ty_Id=LEFT('" + wsTrdn + "',80),";
                    strFormula = strFormula + "DISC_LIQR=" + wsTrdaF + ",";
                    strFormula = strFormula + "Plan_Id='" + wsPlnid + "',";
                    strFormula = strFormula + "Extra_Adl_Chr=" + wsEaamt + ",";
                    strFormula = strFormula + "Extra_Child_Chr=" + wsEcam1 + ",";
                    strFormula = strFormula + "Tariff_Forn=" + wsTramt_f + ",";
                    strFormula = strFormula + "Extra_Adult_Forn=" + wsEaamt_f + ",";
                    strFormula = strFormula + "Extra_Child_Forn=" + wsEcam1_f + ",";
                    strFormula = strFormula + "Rate_Ty_Id='" + wsRtty + "',";
                    strFormula = strFormula + "Currency_Id='" + wsCurid + "',";

                    // These three upgrade fields are each cleared to NULL when blank. REGN_ID and
                    // N_NM are truncated to 8 and 20 characters.
                    if (wsUpRms.Trim() != "")
                        strFormula = strFormula + "REGN_ID=LEFT('" + wsUpRms + "',8),";
                    else
                        strFormula = strFormula + "REGN_ID=NULL,";
                    if (wsUpResTy.Trim() != "")
                        strFormula = strFormula + "A6_IND='" + wsUpResTy + "',";
                    else
                        strFormula = strFormula + "A6_IND=NULL,";
                    if (wsUpRes.Trim() != "")
                        strFormula = strFormula + "N_NM=LEFT('" + wsUpRes + "',20),";
                    else
                        strFormula = strFormula + "N_NM=NULL,";

                    strFormula = strFormula + "Conv_Rate='" + wsConvr + "',";
                    // Both Reserve_Status and Reserve_Ty receive the same wsStat value, written as
                    // quoted text.
                    strFormula = strFormula + "Reserve_Status='" + wsStat + "',";
                    strFormula = strFormula + "Reserve_Ty='" + wsStat + "',";
                    strFormula = strFormula + "CAdd1=LEFT('" + fnSqlStr(wsCa1) + "',40),";
                    strFormula = strFormula + "CAdd2=LEFT('" + fnSqlStr(wsCa2) + "',40),";
                    strFormula = strFormula + "CAdd3=LEFT('" + fnSqlStr(wsCa3) + "',40),";
                    strFormula = strFormula + "CPlace=LEFT('" + fnSqlStr(wsCcity) + "',25),";
                    strFormula = strFormula + "CPin_Cd=LEFT('" + fnSqlStr(wsCzip) + "',10),";
                    strFormula = strFormula + "CTel=LEFT('" + fnSqlStr(wsCtel1) + "',40),";
                    strFormula = strFormula + "Payment_Mode_Id='" + wsPaymd + "',";
                    strFormula = strFormula + "CCard_Party_Id='" + wsCcid + "',";
                    strFormula = strFormula + "CCard_No=LEFT('" + fnSqlStr(wsCcno) + "',20),";
                    if (wsCcedt != "")
                        strFormula = strFormula + "CCard_Exp_Dt='" + wsInit.csDate.wFormatDate(wsCcedt, (wsInit.csDate.wDateFormat)2) + "',";
                    else
                        strFormula = strFormula + "CCard_Exp_Dt=NULL,";
                    strFormula = strFormula + "Dob=NULL,";
                    strFormula = strFormula + "Lang_Id='" + sLanguage + "',";
                    strFormula = strFormula + "Cntry_Res_Id='" + wsGNat + "',";

                    // Pickup and drop flags are written only when JJ_IND is 1 or 2 and K2_IND is
                    // not 2; the insert requires K2_IND to be exactly 1. A charged pickup gives 1
                    // and a plain pickup gives 2. With neither, A5_IND and A1_IND are not part of
                    // the update.
                    if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND != 2)
                    {
                        if (wsPkChrg)
                            strFormula = strFormula + "A5_IND=1,";
                        else if (wsPkup)
                            strFormula = strFormula + "A5_IND=2,";

                        if (wsDpChrg)
                            strFormula = strFormula + "A1_IND=1,";
                        else if (wsDrop)
                            strFormula = strFormula + "A1_IND=2,";
                    }
                    // C8_ID is spliced unquoted, so strBkPmsId must be numeric or empty; empty
                    // becomes NULL.
                    if (J2_IND == 1)
                    {
                        strFormula = strFormula + "C8_ID=" + (strBkPmsId != "" ? strBkPmsId : "NULL") + ",";
                    }
                    strFormula = strFormula + "Cr_Loc_ID='" + wsCrLid.Trim() + "',";
                    if (wsTNT_DT != "")
                        strFormula = strFormula + "Cr_C_Dt='" + wsInit.csDate.wFormatDate(wsTNT_DT, (wsInit.csDate.wDateFormat)2) + "',";
                    else
                        strFormula = strFormula + "Cr_C_Dt=NULL,";
                    // UPDATE_DT and A_DT both take the new timestamp. The next edit therefore
                    // finds no FO_RESERVE1 row with this A_DT and archives this version first.
                    strFormula = strFormula + "UPDATE_BY='" + CRSUserID + "',";
                    strFormula = strFormula + "UPDATE_DT=" + sTim +",";
                    strFormula = strFormula + "A_DT=" + sTim +",";
                    strFormula = strFormula + "Guest_status_Id='" + wsGuestSta + "',";
                    strFormula = strFormula + "M_Ind='" + wschannel + "',";
                    strFormula = strFormula + "Rem1=LEFT('" + fnSqlStr(wsvoucherNo) + "',80),";
                    strFormula = strFormula + "O_Nm=LEFT('" + fnSqlStr(wsRefNo) + "',40),";
                    strFormula = strFormula + "B1_ID=LEFT('" + fnSqlStr(wsProm) + "',100),";

                    // The flag is inverted: a nonzero wsRtFix clears F2_ID, and zero sets it to 1.
                    if (wsRtFix != 0)
                        strFormula = strFormula + "F2_ID=NULL,";
                    else
                        strFormula = strFormula + "F2_ID=1,";
                    strFormula = strFormula + "RESV_MODE_ID='" + wsResMode + "',";
                    strFormula = strFormula + "Trv_Agent_Id='" + strTravPmsId.Trim() + "',";
                    // A block number of 0 means no room block and stores NULL. The block-posting
                    // section below is skipped in that case.
                    if (VBLKNO != 0)
                        strFormula = strFormula + "Rm_Blk_No=" + VBLKNO + ",";
                    else
                        strFormula = strFormula + "Rm_Blk_No=NULL,";
                    strFormula = strFormula + "G1_ID= '" + wsSourceID.Trim() + "',";
                    strFormula = strFormula + "BS=NULL,";
                    if (wsTrdty.Trim() != "")
                        strFormula = strFormula + "B2_ID= '" + wsTrdty.Trim() + "', ";
                    else
                        strFormula = strFormula + "B2_ID=NULL, ";

                    if (wsCrDR_A != 0)
                        strFormula = strFormula + " DR_A=" + wsCrDR_A + ",";
                    else
                        strFormula = strFormula + " DR_A=NULL,";

                    if (wsCrDR_D.Trim() != "")
                        strFormula = strFormula + " DR_D= '" + wsInit.csDate.wFormatDate(wsCrDR_D, (wsInit.csDate.wDateFormat)2) + "',";
                    else
                        strFormula = strFormula + " DR_D=NULL,";

                    if (wsCmpl_Rem.Trim() != "")
                        strFormula = strFormula + " A2_RM= LEFT('" + fnSqlStr(wsCmpl_Rem) + "',20),";
                    else
                        strFormula = strFormula + " A2_RM=NULL,";

                    if (wsDisFood != 0)
                        strFormula = strFormula + " DISC_FOOD=" + wsDisFood + ", ";
                    else
                        strFormula = strFormula + " DISC_FOOD=NULL,";

                    // This fragment has no trailing comma. Every later fragment starts with one.
                    // wsSharer is spliced unquoted. A blank sharer also clears A3_NO.
                    if (wsSharer != "")
                    {
                        strFormula = strFormula + " SH_IND=" + wsSharer + " ";
                    }
                    else
                    {
                        strFormula = strFormula + " SH_IND=NULL, A3_NO=NULL ";
                    }

                    // Only the first child plan amount goes to FO_RESERVE. The second and third,
                    // wsPcam2 and wsPcam3, go to Fo_Reserve_C further down.
                    strFormula = strFormula + " ,PLAN_AMT=" + wsPlnAmt;
                    strFormula = strFormula + " ,PLAN_AMT_FORN=" + wsPlnAmt_f;
                    strFormula = strFormula + " ,PL_C=" + wsPcam1;
                    strFormula = strFormula + " ,PL_C_F=" + wsPcam1_f;
                    strFormula = strFormula + " ,A3_1=NULL";

                    // Any nonzero input is stored as 1 in the update. The insert branch treats
                    // C5_ID, K_IND and C4_ID differently.
                    if (wsC5Id != 0)
                        strFormula = strFormula + " ,C5_ID=1";
                    else
                        strFormula = strFormula + " ,C5_ID=NULL";

                    if (wsK_Ind != 0)
                        strFormula = strFormula + " ,K_IND=1";
                    else
                        strFormula = strFormula + " ,K_IND=NULL";

                    if (wsGr_Ldr != 0)
                        strFormula = strFormula + " ,C4_ID=1";
                    else
                        strFormula = strFormula + " ,C4_ID=NULL";
                    if (wsVisitPurpose != "")
                        strFormula = strFormula + " ,H1_ID='" + wsVisitPurpose + "'";
                    else
                        strFormula = strFormula + " ,H1_ID=NULL";

                    // The WHERE clause matches the existence check above, including R_No when
                    // W3_IND is 1.
                    strFormula = strFormula + " WHERE ";
                    strFormula = strFormula + " Company_Id='" + crCompanyID + "'" + " AND";
                    if (W3_IND == 1)
                        strFormula = strFormula + " R_No= " + wsPmEno + " AND";
                    strFormula = strFormula + " Reserve_No= " + wsPmrno;
                    cmdTran.CommandText = strFormula;
                    cmdTran.ExecuteNonQuery();
                }
            }

            // Splits the global time string on a space: element 0 is the date text and element 1
            // the time. For example, time "14:35:20" becomes "14.35", a numeric Reserve_Tm. A
            // string with no space or a time shorter than five characters throws here, before the
            // insert.
            string strDate = "", strTime = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            string[] AryStrDate = strTime.Split(' ');
            strDate = AryStrDate[1].ToString().Replace(':', '.').Substring(0, 5);

            // Insert path. The method builds two strings in parallel: strSqlComp holds column
            // names and strSqlAdd holds the matching values. Every column appended must get
            // exactly one value at the same position, or the INSERT fails or fills the wrong
            // columns.
            if (wsReqTy == (int)clsCommonData.wResType.eResNew || wsResty.Trim() == "N")
            {
                strSqlComp = "Company_Id,";
                strSqlAdd = strSqlAdd + "'" + crCompanyID + "'" + ",";
                if (W3_IND == 1)
                {
                    strSqlComp = strSqlComp + "R_No,";
                    // R_No is added only when W3_IND is 1, matching the key used by the edit
                    // branch.
                    strSqlAdd = strSqlAdd + wsPmEno + ",";
                }
                strSqlComp = strSqlComp + "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                // Reserve_Dt is the quoted date part of the global time. Reserve_Tm is the
                // unquoted hour.minute value built above.
                strSqlAdd = strSqlAdd + wsPmrno + ",'" + AryStrDate[0].ToString() + "'" + ",";
                strSqlAdd = strSqlAdd + strDate + ",'" + CRSUserID.Trim() + "'" + ",";
                strSqlComp = strSqlComp + "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                // Recomputed with the same formula as the top of the method, so it has the same
                // value.
                intPax = wsAdl + wsCh1 + wsCh2 + wsCh3;
                strSqlAdd = strSqlAdd + "'" + wsRmty.Trim() + "'" + ",'" +
                            wsInit.csDate.wFormatDate(wsAdt, (wsInit.csDate.wDateFormat)2) + "','" +
                            wsAtm.Trim() + "',";

                if (wsAfl != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsAfl) + "',30),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                strSqlAdd = strSqlAdd + "'" + wsInit.csDate.wFormatDate(wsDdt, (wsInit.csDate.wDateFormat)2) + "','" + wsDtm.Trim() + "',";

                if (wsDfl != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsDfl.Trim()) + "',30),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                strSqlAdd = strSqlAdd + wsRms + ",";
                strSqlAdd = strSqlAdd + intPax + ",";
                strSqlAdd = strSqlAdd + wsAdl + ",";
                strSqlAdd = strSqlAdd + wsCh1 + ",";
                strSqlAdd = strSqlAdd + wsCh2 + ",";
                strSqlAdd = strSqlAdd + wsCh3 + ",";
                // The A4_Ind column is always present. Its value is the infant count only when
                // J1_IND is 1, and NULL otherwise.
                if (J1_IND == 1)
                {
                    strSqlComp = strSqlComp + "A4_Ind,";
                    strSqlAdd = strSqlAdd + wsInf + ",";
                }
                else
                {
                    strSqlComp = strSqlComp + "A4_Ind,";
                    strSqlAdd = strSqlAdd + "NULL,";
                }
                // Six columns are added here. Their values follow in order: guest id, gender,
                // party id, party name, and then title and name together further down.
                strSqlComp = strSqlComp + "Guest_Id,Gend_Id,Guest_Party_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                strSqlAdd = strSqlAdd + wsPGid + ",";
                if (wsGgend.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsGgend.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (strComPmsId.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + strComPmsId.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsCnm.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsCnm) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                // Same name layout as the update. Here the result is trimmed before truncation, so
                // a last name alone, "Doe, ", is stored as "Doe,".
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        strAdd = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        strAdd = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        strAdd = wsGfnm.Trim();
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    strAdd = wsGfnm.Trim() + " " + wsGlnm.Trim();

                strSqlAdd = strSqlAdd + "'" + wsGtit.Trim() + "',LEFT('" + fnSqlStr(strAdd.Trim()) + "',40),";

                // For the explicit layouts, a blank first name gives NULL in C2_N1. The last name
                // is written even when blank.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    strSqlComp = strSqlComp + "C2_N1,C2_N2,";
                    if (wsGfnm != "")
                        strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGfnm) + "',30),";
                    else
                        strSqlAdd = strSqlAdd + "NULL,";
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGlnm) + "',25),";
                }

                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                {
                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                        strContNm = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "")
                        strContNm = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "")
                        strContNm = wsBfnm.Trim();
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }

                // Column names for the next run of values, in order from the guest address through
                // Cntry_Res_Id. The values from here down to the language and nationality line
                // must keep exactly this order.
                strSqlComp = strSqlComp + "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";
                strSqlComp = strSqlComp + "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";
                strSqlComp = strSqlComp + "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";
                strSqlComp = strSqlComp + "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";
                strSqlComp = strSqlComp + "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";
                strSqlComp = strSqlComp + "Reserve_Status,Reserve_Ty,DEPOSIT_AMT,CAdd1,CAdd2,";
                strSqlComp = strSqlComp + "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";
                strSqlComp = strSqlComp + "Lang_Id,Cntry_Res_Id,";

                // Unlike the update, each blank text field here becomes NULL rather than an empty
                // string.
                if (wsGa1.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGa1.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsGa2.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGa2.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsGa3.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGa3.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsGcity.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGcity.Trim()) + "',25),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsGzip.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGzip.Trim()) + "',10),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                // The country is not trimmed before the blank check, unlike its neighbours. A
                // value from the lookup above was already trimmed.
                if (wsGcntr != "")
                    strSqlAdd = strSqlAdd + "Left('" + fnSqlStr(wsGcntr) + "',4),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsGrtel.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGrtel.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsGeml.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGeml.Trim()) + "',200),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsGmob.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsGmob.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (strContNm.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(strContNm.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsBa1.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsBa1.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsBa2.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsBa2.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsBa3.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsBa3.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsBcity.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsBcity.Trim()) + "',25),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsBzip.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsBzip.Trim()) + "',10),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsBrtel.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsBrtel.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsBeml.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsBeml.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsRemr1.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsRemr1.Replace("\n", "\r\n")) + "',800),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsRemr2.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsRemr2.Replace("\n", "\r\n")) + "',800),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsBsrc.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsBsrc.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsMksgt.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsMksgt.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsGTy.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsGTy.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsBinst.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsBinst.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                // The group number is quoted here, while the update splices it unquoted.
                if (wsGrp.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsGrp.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsSalp.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsSalp.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                // Tariff and occupancy count are quoted, so SQL Server converts the text to the
                // column type.
                strSqlAdd = strSqlAdd + "'" + wsTramt + "','" + wsTrcnt + "',";
                // A zero discount percentage or amount is stored as NULL rather than 0. The same
                // applies to the extra-adult and extra-child charges below.
                if (wsTrdp != 0)
                    strSqlAdd = strSqlAdd + wsTrdp + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsTrda != 0)
                    strSqlAdd = strSqlAdd + wsTrda + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsTrdn != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + wsTrdn + "',80),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsTrdaF != 0)
                    strSqlAdd = strSqlAdd + wsTrdaF + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                strSqlAdd = strSqlAdd + "'" + wsPlnid + "',";
                if (wsEaamt != 0)
                    strSqlAdd = strSqlAdd + wsEaamt + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsEcam1 != 0)
                    strSqlAdd = strSqlAdd + wsEcam1 + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                strSqlAdd = strSqlAdd + "'" + wsRtty + "',";
                if (wsUpRms.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsUpRms.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsUpResTy.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsUpResTy.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsUpRes.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + wsUpRes.Trim() + "',20),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                strSqlAdd = strSqlAdd + "'" + wsCurid + "',";
                // wsConvr is set to 1 at the top of the method, so the non-NULL branch is the one
                // taken.
                if (wsConvr != 0)
                    strSqlAdd = strSqlAdd + wsConvr + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                // Status goes in twice: unquoted for Reserve_Status and quoted for Reserve_Ty.
                // _strBillElement is the deposit chosen earlier, either a number or NULL.
                strSqlAdd = strSqlAdd + wsStat + ",'" + wsStat + "',";
                strSqlAdd = strSqlAdd + "" + _strBillElement + ",";
                if (wsCa1.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsCa1.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsCa2.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsCa2.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsCa3.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsCa3.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsCcity.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsCcity) + "',25),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsCzip.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsCzip.Trim()) + "',10),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsCtel1.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsCtel1.Trim()) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsPaymd.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsPaymd + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsCcid != "")
                    strSqlAdd = strSqlAdd + "'" + wsCcid.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsCcno.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + fnSqlStr(wsCcno.Trim()) + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                if (wsCcedt.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsInit.csDate.wFormatDate(wsCcedt, (wsInit.csDate.wDateFormat)2) + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                // NULL for Dob, then the language and the nationality, the last values of the
                // column run listed above.
                strSqlAdd = strSqlAdd + "NULL,'" + sLanguage + "','" + wsGNat + "',";
                // Pickup and drop columns are added only together with their values. With neither
                // flag set, the columns are left out and the table default applies.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND == 1)
                {
                    if (wsPkChrg)
                    {
                        strSqlComp = strSqlComp + "A5_IND,";
                        strSqlAdd = strSqlAdd + "'1',";
                    }
                    else if (wsPkup)
                    {
                        strSqlComp = strSqlComp + "A5_IND,";
                        strSqlAdd = strSqlAdd + "'2',";
                    }

                    if (wsDpChrg)
                    {
                        strSqlComp = strSqlComp + "A1_IND,";
                        strSqlAdd = strSqlAdd + "'1',";
                    }
                    else if (wsDrop)
                    {
                        strSqlComp = strSqlComp + "A1_IND,";
                        strSqlAdd = strSqlAdd + "'2',";
                    }
                }
                if (J2_IND == 1)
                {
                    strSqlComp = strSqlComp + "C8_ID,";
                    if (strBkPmsId != "")
                        strSqlAdd = strSqlAdd + "" + strBkPmsId + ",";
                    else
                        strSqlAdd = strSqlAdd + "NULL,";
                }
                // Six columns are added. Cr_Reserve_No and L_No are always NULL, and UPDATE_DT
                // gets the shared timestamp.
                strSqlComp = strSqlComp + "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                strSqlAdd = strSqlAdd + "'" + wsCrLid.Trim() + "',";
                if (wsTNT_DT != "")
                    strSqlAdd = strSqlAdd + "'" + wsInit.csDate.wFormatDate(wsTNT_DT, (wsInit.csDate.wDateFormat)2) + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                strSqlAdd = strSqlAdd + "NULL,NULL,";
                strSqlAdd = strSqlAdd + "'" + CRSUserID + "'" + ",";
                strSqlAdd = strSqlAdd + sTim +",";
                strSqlComp = strSqlComp + "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";
                strSqlComp = strSqlComp + "Trv_Agent_Id,Rm_Blk_No,";
                // The column list ends with A3_NO and no comma. The matching value block ends with
                // the A3_NO NULL, and every later column and value append starts with a comma.
                strSqlComp = strSqlComp + "Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";

                if (wsGuestSta.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsGuestSta.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wschannel.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wschannel.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                // Only the voucher number is null-checked before Trim. Other fields such as
                // wsRefNo would throw on null.
                if (wsvoucherNo != null)
                {
                    if (wsvoucherNo.Trim() != "")
                        strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsvoucherNo) + "',80),";
                    else
                        strSqlAdd = strSqlAdd + "NULL,";
                }
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsRefNo.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsRefNo) + "',40),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsProm.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsProm) + "',100),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsRtFix != 0)
                    strSqlAdd = strSqlAdd + "NULL,";
                else
                    strSqlAdd = strSqlAdd + "1,";
                if (wsResMode.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsResMode.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (strTravPmsId.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + strTravPmsId.Trim() + "',";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (VBLKNO != 0)
                    strSqlAdd = strSqlAdd + "" + VBLKNO + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                strSqlAdd = strSqlAdd + "" + wsTramt_f + ",";
                strSqlAdd = strSqlAdd + "" + wsEaamt_f + ",";
                strSqlAdd = strSqlAdd + "" + wsEcam1_f + ",";
                if (wsSourceID.Trim() != "")
                    strSqlAdd = strSqlAdd + "" + "'" + wsSourceID.Trim() + "'" + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";

                XmlNodeList xnl = null;
                if (xnl != null)
                {
                    strSqlAdd = strSqlAdd + xnl.Count + ",";
                }
                else
                {
                    strSqlAdd = strSqlAdd + "NULL,";
                }
                if (wsTrdty.Trim() != "")
                {
                    strSqlAdd = strSqlAdd + "'" + wsTrdty.Trim() + "',";
                }
                else
                {
                    strSqlAdd = strSqlAdd + "NULL,";
                }
                if (wsDisFood != 0)
                    strSqlAdd = strSqlAdd + wsDisFood + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsCrDR_A != 0)
                    strSqlAdd = strSqlAdd + wsCrDR_A + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsCrDR_D.Trim() != "")
                    strSqlAdd = strSqlAdd + "'" + wsInit.csDate.wFormatDate(wsCrDR_D, (wsInit.csDate.wDateFormat)2).Trim() + "'" + ",";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsCmpl_Rem.Trim() != "")
                    strSqlAdd = strSqlAdd + "LEFT('" + fnSqlStr(wsCmpl_Rem) + "',20),";
                else
                    strSqlAdd = strSqlAdd + "NULL,";
                if (wsSharer != "")
                {
                    // The sharer value fills SH_IND and A3_NO is always NULL on insert.
                    strSqlAdd = strSqlAdd + wsSharer + ",NULL";
                }
                else
                {
                    strSqlAdd = strSqlAdd + "NULL,NULL";
                }

                strSqlComp = strSqlComp + ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";
                strSqlAdd = strSqlAdd + "," + wsPlnAmt + "," + wsPlnAmt_f + "," + wsPcam1 + "," + wsPcam1_f;
                strSqlComp = strSqlComp + ",A3_1";
                strSqlAdd = strSqlAdd + ",NULL";

                strSqlComp = strSqlComp + ",C5_ID";
                // C5_ID is stored only when exactly 1. The update maps any nonzero value to 1.
                if (wsC5Id == 1)
                    strSqlAdd = strSqlAdd + "," + wsC5Id;
                else
                    strSqlAdd = strSqlAdd + ",NULL";

                strSqlComp = strSqlComp + ",K_IND";
                // K_IND stores the actual nonzero value here, while the update stores 1.
                if (wsK_Ind != 0)
                    strSqlAdd = strSqlAdd + "," + wsK_Ind;
                else
                    strSqlAdd = strSqlAdd + ",NULL";

                // The check-in text is not trimmed before the blank test, so whitespace-only text
                // is stored.
                strSqlComp = strSqlComp + ",H2_NM";
                if (wsCheckin != "")
                    strSqlAdd = strSqlAdd + "," + "LEFT('" + fnSqlStr(wsCheckin.Replace("\n", "\r\n")) + "',300)";
                else
                    strSqlAdd = strSqlAdd + ",NULL";

                strSqlComp = strSqlComp + ",REM2,PS_NAR";
                if (wsRemr3.Trim() != "")
                    strSqlAdd = strSqlAdd + ",LEFT('" + fnSqlStr(wsRemr3.Replace("\n", "\r\n")) + "',240)";
                else if (wsFoIns.Trim() != "")
                    strSqlAdd = strSqlAdd + ",LEFT('" + fnSqlStr(wsFoIns.Replace("\n", "\r\n")) + "',240)";
                else
                    strSqlAdd = strSqlAdd + ",NULL";

                if (wsVstSts.Trim() != "")
                {
                    strSqlAdd = strSqlAdd + ",'" + fnSqlStr(wsVstSts.Replace("\n", "\r\n")) + "'";
                }
                else if (wsPsNar != "")
                {
                    strSqlAdd = strSqlAdd + ",'" + fnSqlStr(wsPsNar) + "'";
                }
                else
                {
                    strSqlAdd = strSqlAdd + ",NULL";
                }

                // These optional columns are appended only when they have a value. When they are
                // empty the table default applies, unlike the update, which writes NULL.
                if (wsGr_Ldr == 1)
                {
                    strSqlComp = strSqlComp + ",C4_ID";
                    strSqlAdd = strSqlAdd + "," + "1";
                }
                if (wsVisitPurpose != "")
                {
                    strSqlComp = strSqlComp + ",H1_ID";
                    strSqlAdd = strSqlAdd + "," + "'" + wsVisitPurpose + "'";
                }
                if (wsGTax != "")
                {
                    strSqlComp = strSqlComp + ",DYN1";
                    strSqlAdd = strSqlAdd + "," + "'" + wsGTax + "'";
                }

                if (wsPBillNo != "")
                {
                    strSqlComp = strSqlComp + ",DYN1_ID";
                    strSqlAdd = strSqlAdd + "," + "'" + wsPBillNo + "'";
                }

                if (wsUPLN != "")
                {
                    strSqlComp = strSqlComp + ",UPLN";
                    strSqlAdd = strSqlAdd + "," + "'" + wsUPLN + "'";
                }

                // AT1_DT, E_D and RATE_CLASS_TYPE are always present, with NULL when empty, so
                // their column and value appends stay paired.
                if (wsAt1Dt != "")
                {
                    strSqlComp = strSqlComp + ",AT1_DT";
                    strSqlAdd = strSqlAdd + "," + "'" + wsInit.csDate.wFormatDate(wsAt1Dt, (wsInit.csDate.wDateFormat)2, true) + "'";
                }
                else
                {
                    strSqlComp = strSqlComp + ",AT1_DT";
                    strSqlAdd = strSqlAdd + "," + "NULL";
                }

                if (wsED != "")
                {
                    strSqlComp = strSqlComp + ",E_D";
                    strSqlAdd = strSqlAdd + "," + "'" + wsInit.csDate.wFormatDate(wsED, (wsInit.csDate.wDateFormat)2, true) + "'";
                }
                else
                {
                    strSqlComp = strSqlComp + ",E_D";
                    strSqlAdd = strSqlAdd + "," + "NULL";
                }

                if (wsRTCLS.Trim() != "")
                {
                    strSqlComp = strSqlComp + ",RATE_CLASS_TYPE";
                    strSqlAdd = strSqlAdd + "," + "'" + wsRTCLS + "'";
                }
                else
                {
                    strSqlComp = strSqlComp + ",RATE_CLASS_TYPE";
                    strSqlAdd = strSqlAdd + "," + "NULL";
                }

                try
                {
                    // Executes the assembled statement. Any failure resets wsPmEno to 0 and throws
                    // a plain "Reservation error" without the original exception, so the SQL
                    // message does not reach the caller.
                    strInsSql = "Insert into Fo_Reserve (" + strSqlComp + ") values(" + strSqlAdd + ")";
                    cmdTran.CommandText = strInsSql;
                    cmdTran.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    wsPmEno = 0;
                    throw new Exception("Reservation error");
                }
            }
            // *************** Room Block Positing ***************
            if (VBLKNO != 0)
            {
                string strRmTy = "";
                string strBlkNoQry;
                // The range runs from arrival to the last night occupied. For arrival on day D and
                // departure on D+3, the difference is 3, so the range ends at D+2. A same-day stay
                // keeps the departure day.
                DateTime _strDepDate = wsInit.csDate.wFormatDate(wsDdt);
                DateTime _strArrDate = wsInit.csDate.wFormatDate(wsAdt);
                TimeSpan ts = _strDepDate.Subtract(_strArrDate);

                int days = ts.Days;
                if (days != 0)
                    _strDepDate = _strDepDate.AddDays(-1);
                string strQuery = string.Empty, strBlockType = string.Empty;

                // Block posting happens only when a travel agent is attached.
                if (strTravPmsId != "")
                {
                    // With no adjustment requested, the block is re-posted directly. Otherwise the
                    // adjustment path uses fnChkBlkPos.
                    if (wsBlkAdj == 0)
                    {
                        // A flexible room type, when given, replaces the booked type for the block
                        // lookup and for the postings below.
                        if (wsFlxiRmTy != "")
                            strRmTy = wsFlxiRmTy;
                        else
                            strRmTy = wsRmty;
                        // Selects active blocks (Status_Ind 1) for this agent, room type and block
                        // number whose date range covers the arrival through the last night,
                        // limited to block types 1 to 4.
                        strBlkNoQry = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk " +
                                 " Where  Company_Id   = '" + crCompanyID +
                                 "' And Room_Ty_Id   = '" + strRmTy.ToString() +
                                 "' And Trv_Agent_Id = '" + strTravPmsId.Trim() + "'" +
                                 "  And Status_Ind   = 1" +
                                 "  And Rm_Blk_No   = " + VBLKNO + " And " +
                                 "('" + wsInit.csDate.wFormatDate(wsAdt, (wsInit.csDate.wDateFormat)2) +
                                 "'>= Fr_Dt And '" + wsInit.csDate.wFormatDate(_strDepDate, (wsInit.csDate.wDateFormat)2) + "' <=To_Dt )" +
                                 " And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                        cmdTran.CommandText = strBlkNoQry;
                        DataSet ds = new DataSet();
                        SqlDataAdapter adap = new SqlDataAdapter(cmdTran);
                        adap.Fill(ds);
                        // strBlockType is overwritten on each pass, so the last matching row
                        // decides the posting branch below. With no rows it stays empty: only the
                        // FO_ROOM_POS delete runs and nothing is re-posted.
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            strBlockType = ds.Tables[0].Rows[i]["Blk_Type"].ToString().Trim();

                            // Sums the rooms already posted to this block per date in the stay. On
                            // an edit, the reservation's own postings are excluded so its old
                            // rooms do not count against it.
                            strFormula = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id " +
                                          " From Fo_Rm_Blk_Pos " +
                                          " Where  Company_Id     = '" + crCompanyID + "'" +
                                          "  And Room_Ty_Id = '" + ds.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "' " +
                                          "  And Rm_Blk_No  = " + ds.Tables[0].Rows[i]["Rm_Blk_No"].ToString().Trim() +
                                          "   And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(wsAdt, (wsInit.csDate.wDateFormat)2) +
                                          "'  And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(_strDepDate, (wsInit.csDate.wDateFormat)2) + "') ";
                            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                                strFormula = strFormula + " And Res_No<>" + wsPmrno;
                            strFormula = strFormula + " Group By Status_Dt, Room_Ty_Id" +
                                                     "  Order By Room_Ty_Id, Status_Dt ";

                            DataSet dsRmBlk = new DataSet();
                            cmdTran.CommandText = strFormula;
                            SqlDataAdapter adapRmBlk = new SqlDataAdapter(cmdTran);
                            adapRmBlk.Fill(dsRmBlk);

                            int _intRms = 0, intAvblRm = 0;
                            int _intAvlRooms = 0;
                            int _intBlockRooms = 0;
                            string strresult = "";
                            SqlDataAdapter dsCheck = new SqlDataAdapter();
                            DataSet RecCheck = new DataSet();
                            string strReport = "";
                            // The availability check runs only when wsCrcby is IRS.
                            if (wsCrcby == "IRS")
                            {
                                // N6_IND decides whether rooms with status R count only when A_IND
                                // is 1 or count always. With no FO_CONTROL row, strReport stays
                                // empty and the broader status list is used.
                                strresult = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID='" + crCompanyID.Trim() + "'";

                                cmdTran.CommandText = strresult;
                                dsCheck = new SqlDataAdapter(cmdTran);
                                dsCheck.Fill(RecCheck);

                                if (RecCheck.Tables[0].Rows.Count != 0)
                                {
                                    strReport = RecCheck.Tables[0].Rows[0]["N6_IND"].ToString();
                                }

                                // Total rooms of the block's room type. A missing row gives a null
                                // scalar, which Convert.ToInt32 turns into 0.
                                strresult = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + ds.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "'";
                                cmdTran.CommandText = strresult;
                                _intAvlRooms = Convert.ToInt32(cmdTran.ExecuteScalar());

                                // Counts rooms already positioned for this type on the arrival
                                // date only, not on the later nights. On an edit, this
                                // reservation's rows are excluded.
                                strresult = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID='" + crCompanyID +
                                                            "' AND ROOM_TY_ID='" + ds.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "' AND STATUS_DT='" + wsInit.csDate.wFormatDate(wsAdt, (wsInit.csDate.wDateFormat)2) + "'";
                                if (strReport == "1")
                                    strresult = strresult + " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                                else
                                    strresult = strresult + " AND STATUS_IND IN ('A','M','B','R')";
                                if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                                    strresult = strresult + " And Room_Reserve_No<>" + wsPmrno;
                                strresult = strresult + " AND IN_OUT_IND IN (' ','I')" +
                                                            " AND (W_IND<>1 OR W_IND IS NULL)" +
                                                             " GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";

                                cmdTran.CommandText = strresult;
                                _intRms = Convert.ToInt32(cmdTran.ExecuteScalar());

                                // The test does not change between passes: total rooms minus
                                // positioned rooms on arrival. For example, 20 total and 20
                                // positioned give 0, which throws unless vUsrBlkPrv grants the
                                // block privilege. The test runs only if the block has at least
                                // one non-blank date sum in range.
                                for (int iseq = 0; iseq < dsRmBlk.Tables[0].Rows.Count; iseq++)
                                {
                                    if (dsRmBlk.Tables[0].Rows[iseq]["Rooms"].ToString() != "")
                                    {
                                        intAvblRm = Convert.ToInt32(dsRmBlk.Tables[0].Rows[iseq]["Rooms"].ToString());
                                        _intBlockRooms = _intAvlRooms - _intRms;
                                        if (_intBlockRooms <= 0)
                                        {
                                            if (vUsrBlkPrv == 0)
                                                throw new Exception("Block Rooms not available");
                                        }
                                    }
                                }
                            }
                        }

                        // Clears this reservation's FO_ROOM_POS rows of Trn_Ind 6 for this block
                        // before re-creating them, so repeated edits do not stack postings.
                        strQuery = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + crCompanyID + "'"
                                  + "  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + "  And Trn_Ind         = 6 ";
                        cmdTran.CommandText = strQuery;
                        cmdTran.ExecuteNonQuery();
                        // Block Rooms Pos
                        if (strBlockType == "1")
                        {
                            strQuery = " DELETE FROM FO_RM_BLK_POS " +
                                           " WHERE " +
                                           " COMPANY_ID = '" + crCompanyID + "' " +
                                           " AND  TRN_TYPE   = 2 " +
                                           " AND  RM_BLK_NO  = " + VBLKNO +
                                           "  AND  RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strQuery;
                            cmdTran.ExecuteNonQuery();

                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                    wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }

                            int _intBlockType = 2;

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                  wsPmrno.ToString(), VBLKNO, _intBlockType.ToString(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (strBlockType == "2")
                        {
                            strQuery = " DELETE FROM FO_RM_BLK_POS " +
                                           " WHERE " +
                                           " COMPANY_ID = '" + crCompanyID + "' " +
                                           " AND  TRN_TYPE IN(2,3,4) " +
                                           " AND  RM_BLK_NO  = " + VBLKNO +
                                           "  AND  RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strQuery;
                            cmdTran.ExecuteNonQuery();

                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                   wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }

                            int _intBlockType = 2;
                            if (wsFlxiRmTy != "")
                                _intBlockType = 3;

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                   wsPmrno.ToString(), VBLKNO, _intBlockType.ToString(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (strBlockType == "3" || strBlockType == "4")
                        {
                            strQuery = " DELETE FROM FO_RM_BLK_POS " +
                                           " WHERE " +
                                           " COMPANY_ID = '" + crCompanyID + "' " +
                                           " AND  TRN_TYPE IN(2,3,6) " +
                                           "AND RM_BLK_NO  = " + VBLKNO +
                                           "  AND  RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strQuery;
                            cmdTran.ExecuteNonQuery();

                            int _intBlockType = 6;
                            if (wsFlxiRmTy != "")
                                _intBlockType = 3;

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                  wsPmrno.ToString(), VBLKNO, _intBlockType.ToString(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                    }
                    else
                    {
                        //-- Block Adjustment
                        DataTable dtBlkPos = clsBookingDEDGE.fnChkBlkPos(crCompanyID, wsReqTy, strTravPmsId, VBLKNO, wsRmty, wsAdt,
                                                wsDdt, wsFlxiRmTy, vUsrBlkPrv, Convert.ToInt32(wsRms), wsOvrBlkBk, cmdTran, crCompanyID, wsPmrno, wsResty);



                        // Runs twice when a flexible room type is set. Pass 0 posts the booked
                        // type as block type "2", and pass 1 posts the flexible type as "3".
                        for (int iBlk = 0; iBlk < (wsFlxiRmTy != "" ? 2 : 1); iBlk++)
                        {
                            if (iBlk == 1)
                            {
                                strBlockType = "3";
                                strRmTy = wsFlxiRmTy;
                            }
                            else
                            {
                                strBlockType = "2";
                                strRmTy = wsRmty;
                            }
                            strQuery = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + crCompanyID + "'"
                                                      + "  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + "  And Trn_Ind         = 6 ";
                            // The FO_ROOM_POS delete runs only on the first pass. Running it on
                            // pass 1 would remove the room positions just created in pass 0.
                            if (iBlk == 0)
                            {
                                cmdTran.CommandText = strQuery;
                                cmdTran.ExecuteNonQuery();
                            }
                            // Block Rooms Pos
                            if (strBlockType == "1")
                            {
                                strQuery = " DELETE FROM FO_RM_BLK_POS " +
                                               " WHERE " +
                                               " COMPANY_ID = '" + crCompanyID + "' " +
                                               " AND  TRN_TYPE   = 2 " +
                                               " AND  RM_BLK_NO  = " + VBLKNO +
                                               "  AND  RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strQuery;
                                cmdTran.ExecuteNonQuery();

                                if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                        wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }

                                int _intBlockType = 2;

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                      wsPmrno.ToString(), VBLKNO, _intBlockType.ToString(), Convert.ToString(wsStat), dtBlkPos, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (strBlockType == "2")
                            {
                                strQuery = " DELETE FROM FO_RM_BLK_POS " +
                                               " WHERE " +
                                               " COMPANY_ID = '" + crCompanyID + "' " +
                                               " AND  TRN_TYPE IN(2,3,4) " +
                                               " AND  RM_BLK_NO  = " + VBLKNO +
                                               "  AND  RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strQuery;
                                cmdTran.ExecuteNonQuery();

                                if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                       wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }

                                int _intBlockType = 2;
                                if (iBlk == 1)
                                    _intBlockType = 3;

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                      wsPmrno.ToString(), VBLKNO, _intBlockType.ToString(), Convert.ToString(wsStat), dtBlkPos, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (strBlockType == "3" || strBlockType == "4")
                            {
                                // Pass 1 reaches this branch and removes only transaction type 6
                                // rows. The direct path above removes types 2, 3 and 6.
                                strQuery = " DELETE FROM FO_RM_BLK_POS " +
                                               " WHERE " +
                                               " COMPANY_ID = '" + crCompanyID + "' " +
                                               " AND  TRN_TYPE   = 6 " +
                                               " AND  RM_BLK_NO  = " + VBLKNO +
                                               "  AND  RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strQuery;
                                cmdTran.ExecuteNonQuery();

                                int _intBlockType = 6;
                                if (wsFlxiRmTy != "")
                                    _intBlockType = 3;

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strRmTy.Trim(),
                                      wsPmrno.ToString(), VBLKNO, _intBlockType.ToString(), Convert.ToString(wsStat), dtBlkPos, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }

                        }
                    }

                }

            }

            // *************** End of Room Block Positing ***************
            strSql = " Delete From Fo_Reserve_C Where Company_ID  = '" + crCompanyID.Trim() + "'";
            strSql += "And R_No = " + wsPmrno;
            cmdTran.CommandText = strSql;
            cmdTran.ExecuteNonQuery();
            strSql = "insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F)" +
                    " values ('" + crCompanyID.ToString() + "','" + wsPmrno + "','" + wsEcam2 + "','" + wsEcam3 + "'," +
                    "'" + wsEcam2_f + "','" + wsEcam3_f + "','" + wsPcam2 + "','" + wsPcam3 + "','" + wsPcam2_f + "','" + wsPcam3_f + "')";
            cmdTran.CommandText = strSql;
            cmdTran.ExecuteNonQuery();
            // One AAFO0M0018 row is written per night in the tariff log. An empty log leaves the
            // existing nightly rows untouched, including on edits.
            if (_dtTrfLog.Rows.Count > 0)
            {
                for (int i = 0; i <= _dtTrfLog.Rows.Count - 1; i++)
                {
                    wsRS_IND = "";

                    // The night's date is stored as yyyy-MM-dd text. A row whose ArriveDt cannot
                    // be converted throws.
                    DateTime sDate = Convert.ToDateTime(_dtTrfLog.Rows[i]["ArriveDt"]);
                    wsTDate = sDate.ToString("yyyy-MM-dd");
                    wsTRtty = crRateCode;

                    // A blank TarifAmt keeps the previous night's wsCTTa1. A zero amount falls
                    // back to fnGetTariff for the arrival date. For example, 0 becomes the
                    // standard tariff, and 123.456 is rounded to 123.46.
                    if (_dtTrfLog.Rows[i]["TarifAmt"].ToString().Trim() != "")
                        wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[i]["TarifAmt"].ToString().Trim());
                    if (wsCTTa1 == 0)
                    {
                        intPax = wsAdl + wsCh1 + wsCh2 + wsCh3;
                        crTariffAmt = fnGetTariff(crCompanyID, wsRmty, intPax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
                        wsCTTa1 = Convert.ToDouble(crTariffAmt);
                    }
                    if (wsCTTa1 > 0)
                        wsCTTa1 = Math.Round(wsCTTa1, 2);
                    // The same amount fills all four tariff columns. The -1 values mark fields
                    // written as NULL below.
                    wsCTTa2 = wsCTTa1;
                    wsCTTa3 = wsCTTa1;
                    wsCTTa4 = wsCTTa1;
                    wsCTEcAmt1 = -1;
                    wsCTEcAmt2 = -1;
                    wsCTEcAmt3 = -1;
                    wsCTRtTyn = crRateCode;
                    wsTrfDPER = -1;
                    wsTrfDAMT = -1;
                    wsETECmpId = "";
                    wsETETrvId = "";
                    wsETEaAmt = -1;
                    wsETEcAmt1 = -1;
                    wsETEcAmt2 = -1;
                    wsETEcAmt3 = -1;
                    // Set to "0" on every row, so the checks below store wsRmty as RM_TY and NULL
                    // as RS_IND.
                    wsRS_IND = "0";
                    wsTERmTy = crRoomType;
                    strquery = string.Empty;
                    if (wsReqTy == (int)clsCommonData.wResType.eResEdit)
                    {
                        // On an edit, the first night moves every existing nightly row into
                        // AAFO0M0731 and then deletes it, so the rows written in this loop replace
                        // them. The S_N subquery does not depend on the copied row, so the whole
                        // batch gets one serial: the current maximum plus 1, or 1 when none
                        // exists.
                        if (i == 0)
                        {
                            strquery = "INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,R_TY,RM_TY," +
                                        "T_PX,C_ID, A_DT,D_DT,U_DT,U_BY,C_BY,C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I," +
                                        " A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND) SELECT '" +
                                        crCompanyID + "' ,'R'," + wsPmrno +
                                        " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END  FROM AAFO0M0731 " +
                                        "WHERE COMPANY_ID='" + crCompanyID + "' AND  R_NO=" + wsPmrno + ") AS S_N" +
                                        ",T_DT,'" + CRSUserID + "'," + sTim + ",NULL," +
                                        "R_TY,RM_TY,T_PX,C_ID,A_DT, D_DT,U_DT,U_BY,C_BY, C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,A_P,C1_P,C2_P," +
                                        " C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND from AAFO0M0018 where " +
                                        " COMPANY_ID='" + crCompanyID + "' AND R_NO=" + wsPmrno + "";

                            cmdTran.CommandText = strquery;
                            cmdTran.ExecuteNonQuery();

                            strquery = "";
                            strquery = "Delete from AAFO0M0018 where COMPANY_ID='" + crCompanyID + "' and R_NO=" + wsPmrno + "";
                            cmdTran.CommandText = strquery;
                            cmdTran.ExecuteNonQuery();
                        }
                    }
                    StringBuilder sQuery = new StringBuilder();
                    sQuery.Append("INSERT INTO AAFO0M0018(COMPANY_ID,R_NO,T_DT,R_TY,RM_TY,T_PX,C_ID,A_DT,D_DT,");
                    sQuery.Append("U_DT,U_BY,C_BY,C_DT,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,RT_T,D_P,D_A,D_R,D_TY,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND) values('" + crCompanyID +
                                "'," + wsPmrno + ",'" + wsTDate + "','" + wsTRtty + "',");
                    if (wsRS_IND == "1")
                        sQuery.Append("'" + wsTERmTy + "',");
                    else
                        sQuery.Append("'" + wsRmty + "',");
                    // Pax is the occupancy total recomputed at the top of the loop when a tariff
                    // was looked up. Otherwise it is the value from the top of the method.
                    sQuery.Append("'" + intPax + "','" + wsCurid + "','" + wsInit.csDate.wFormatDate(wsAdt, (wsInit.csDate.wDateFormat)2) + "','" + wsInit.csDate.wFormatDate(wsDdt, (wsInit.csDate.wDateFormat)2) + "'," + sTim + ",");
                    sQuery.Append("'" + CRSUserID + "','" + CRSUserID + "'," + sTim + "," +
                                  wsCTTa1 + ",");

                    if (wsCTTa2 == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsCTTa2 + ",");

                    if (wsCTTa3 == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsCTTa3 + ",");
                    if (wsCTTa4 == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsCTTa4 + ",");

                    if (wsCTEcAmt1 == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsCTEcAmt1 + ",");

                    if (wsCTEcAmt2 == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsCTEcAmt2 + ",");
                    if (wsCTEcAmt3 == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsCTEcAmt3 + ",");
                    // wsCTEaAmt is not reset in this loop and has no -1 check, so the field's
                    // current value is written as is.
                    sQuery.Append(wsCTEaAmt + ",");
                    sQuery.Append("'" + wsCTRtTyn + "',");

                    if (wsTrfDPER == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsTrfDPER + ",");
                    if (wsTrfDAMT == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsTrfDAMT + ",");
                    // The discount reason and type are quoted straight from their fields.
                    sQuery.Append("'" + wsTrfDRES + "'," + "'" + wsTrfDTY + "',");
                    if (wsETECmpId != "")
                        sQuery.Append("'" + wsETECmpId + "',");
                    else
                        sQuery.Append("NULL,");
                    if (wsETETrvId != "")
                        sQuery.Append("'" + wsETETrvId + "',");
                    else
                        sQuery.Append("NULL,");
                    if (wsETEaAmt == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsETEaAmt + ",");
                    if (wsETEcAmt1 == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsETEcAmt1 + ",");

                    if (wsETEcAmt2 == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsETEcAmt2 + ",");

                    if (wsETEcAmt3 == -1)
                        sQuery.Append("NULL,");
                    else
                        sQuery.Append(wsETEcAmt3 + ",");

                    if (wsRS_IND == "1")
                        sQuery.Append(wsRS_IND + ")");
                    else
                        sQuery.Append("NULL)");

                    strquery = sQuery.ToString();
                    cmdTran.CommandText = strquery;
                    cmdTran.ExecuteNonQuery();
                }

            }
            #region Food package
            // Clears the reservation's package lines only when the package flag is exactly 1. The
            // lines are then rebuilt from the tariff's package list.
            if (wsDisFood == 1)
            {
                strquery = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + crCompanyID.Trim() + "' and R_NO=" + wsPmrno;
                cmdTran.CommandText = strquery;
                cmdTran.ExecuteNonQuery();
            }
            if (wsDisFood == 1)
            {
                strTime = "";

                // The arrival date is split according to IsDBool and the year is cut to two
                // digits. The result is yyMMdd or yyMMdd-style order when IsTrfYrAppl is set, and
                // the month-day pair otherwise, which is then compared as text with FROM_DT and
                // TO_DT.
                string[] arrydate = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                if (arrydate[2].Length > 2)
                    arrydate[2] = arrydate[2].Substring(2, 2);
                if (arrydate[0].Length == 1)
                    arrydate[0] = "0" + arrydate[0];
                if (arrydate[1].Length == 1)
                    arrydate[1] = "0" + arrydate[1];
                if (IsTrfYrAppl)
                {
                    if (IsDBool)
                        strTime = arrydate[2] + arrydate[1] + arrydate[0];
                    else
                        strTime = arrydate[2] + arrydate[0] + arrydate[1];
                }
                else
                {
                    if (IsDBool)
                        strTime = arrydate[1] + arrydate[0];
                    else
                        strTime = arrydate[0] + arrydate[1];
                }

                string strl_Id, si_FtYr;
                string _ls_IT_Id = "", _ls_IT_Nm, ls_C_Ur = "", _LS_ChType;
                Double ld_Rt_R, ld_Rt_A, ld_Rt_C1, ld_Rt_C2, ld_Rt_C3;

                // PK_ID holds a comma-separated list of package ids for the tariff in force on the
                // arrival date. The rate code filter is added only when crRateCode is not null.
                strl_Id = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF " +
                                        " WHERE " +
                                        " COMPANY_ID='" + crCompanyID + "'" +
                                        " AND CURRENCY_ID ='" + crCurrency.Trim() + "'" +
                                        " AND ROOM_TY_ID ='" + crRoomType.Trim() + "'";
                if (crRateCode != null)
                    strl_Id = strl_Id + " AND RATE_TY_ID ='" + crRateCode.Trim() + "'";

                strl_Id = strl_Id + " AND '" + strTime + "' >= FROM_DT AND '" + strTime + "' <= TO_DT ";

                cmdTran.CommandText = strl_Id;
                // A missing row gives null, which Convert.ToString turns into an empty string, so
                // no package lines are written.
                si_FtYr = Convert.ToString(cmdTran.ExecuteScalar());

                int nno = 1;
                if (si_FtYr != "")
                {
                    string[] sval = si_FtYr.Split(',');

                    // Combines the package items (TYPE 1, keyed by P_ID) with outlet revenue heads
                    // (TYPE 2, with a null ID1), ordered by type and sequence.
                    crSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3, " +
                             " C_UR,IT_ID,IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY,  CONVERT(DECIMAL(9,2),RT_A) AS RT_A , " +
                             "CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 ,  CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , " +
                             "CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND  FROM AAFO0M0120 WHERE COMPANY_ID='" + crCompanyID + "' " +
                            " UNION ALL " +
                        " SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, NULL, NULL, REVENUE_NM  AS NAME, " +
                        "ISNULL(NULL,0)AS B_IND, NULL, NULL,  NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND  FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C  " +
                            " WHERE A.COMPANY_ID ='" + crCompanyID + "' AND  " +
                        " A.COMPANY_ID=B.COMPANY_ID AND  A.REVENUE_ID= B.REVENUE_ID AND " +
                        " A.COMPANY_ID=C.COMPANY_ID AND  A.OUTLET_ID= C.OUTLET_ID AND  " +
                        " A.OUTLET_ID <> 'AL' ORDER BY TYPE, SEQ_NO ";

                    DataTable dtFOPackage = new DataTable();
                    cmdTran.CommandText = crSql;
                    SqlDataReader ReadFO = cmdTran.ExecuteReader();
                    // Load reads every row into dtFOPackage, so the inserts below work from this
                    // in-memory copy.
                    dtFOPackage.Load(ReadFO);
                    int _li_B_Ind = 0;
                    int _li_C_Ind = 0;
                    string _ls_H_Ind = "", _ls_R_P = "", _ls_O_P = "", _ls_P_Id = "";
                    // For each id in the list, every package row is scanned and a line is written
                    // per match on ID1. The same id listed twice writes its lines twice, and nno
                    // numbers all lines in the order written.
                    for (int j = 0; j < sval.Length; j++)
                    {
                        foreach (DataRow dr in dtFOPackage.Rows)
                        {
                            if (sval[j].Trim() != "")
                            {
                                string _ls_Type = dr["TYPE"].ToString().Trim();
                                if (sval[j] == dr["ID1"].ToString().Trim())
                                {
                                    string strRate = "0";
                                    if (_ls_Type == "1")
                                    {
                                        _ls_H_Ind = "P";
                                        _ls_P_Id = dr["ID1"].ToString().Trim();
                                        // _ls_IT_Id and ls_C_Ur are only replaced when non-blank,
                                        // so a blank value keeps the previous match's item or
                                        // currency.
                                        if (dr["IT_ID"].ToString().Trim() != "")
                                            _ls_IT_Id = dr["IT_ID"].ToString().Trim();
                                        _ls_R_P = "";
                                        _ls_O_P = "";
                                    }
                                    else
                                    {
                                        _ls_H_Ind = "R";
                                        _ls_P_Id = "";
                                        _ls_IT_Id = "";
                                        _ls_R_P = dr["ID3"].ToString().Trim();
                                        _ls_O_P = dr["ID2"].ToString().Trim();
                                    }
                                    _ls_IT_Nm = dr["NAME"].ToString().Trim();
                                    if (dr["C_UR"].ToString().Trim() != "")
                                        ls_C_Ur = dr["C_UR"].ToString().Trim();

                                    _LS_ChType = "";
                                    if (dr["CH_TY"] != null)
                                        _LS_ChType = dr["CH_TY"].ToString().Trim();

                                    // strRate is reused for each rate. A null column reads as an
                                    // empty string and becomes "0", so a missing rate is stored as
                                    // 0.
                                    if (dr["RT_RM"] != null)
                                        strRate = dr["RT_RM"].ToString().Trim();
                                    if (strRate == "")
                                        strRate = "0";
                                    ld_Rt_R = Convert.ToDouble(strRate);

                                    if (dr["RT_A"] != null)
                                        strRate = dr["RT_A"].ToString().Trim();
                                    if (strRate == "")
                                        strRate = "0";
                                    ld_Rt_A = Convert.ToDouble(strRate);

                                    if (dr["RT_C1"] != null)
                                        strRate = dr["RT_C1"].ToString().Trim();
                                    if (strRate == "")
                                        strRate = "0";
                                    ld_Rt_C1 = Convert.ToDouble(strRate);

                                    if (dr["RT_C2"] != null)
                                        strRate = dr["RT_C2"].ToString().Trim();
                                    if (strRate == "")
                                        strRate = "0";
                                    ld_Rt_C2 = Convert.ToDouble(strRate);

                                    if (dr["RT_C3"] != null)
                                        strRate = dr["RT_C3"].ToString().Trim();
                                    if (strRate == "")
                                        strRate = "0";
                                    ld_Rt_C3 = Convert.ToDouble(strRate);

                                    if (dr["B_IND"] != null)
                                        _li_B_Ind = Convert.ToInt16(dr["B_IND"].ToString().Trim());

                                    // C_IND was wrapped in ISNULL by the query, so it converts
                                    // without a null check.
                                    _li_C_Ind = Convert.ToInt16(dr["C_IND"].ToString().Trim());

                                    // S_NO and SR_NO both take the running counter. R_IND is fixed
                                    // at 1 and Q_TY at 1, and the start and end dates come from
                                    // the arrival and departure.
                                    crSql = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT, E_DT,R_IND,P_IND,C_UR,Q_TY,";
                                    crSql = crSql + "IT_ID,IT_NM ,RT_A ,RT_C1 ,RT_C2 ,RT_C3 , RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) VALUES('" + crCompanyID + "'," + wsPmrno + ", " + nno + ",";
                                    if (_ls_P_Id != "")
                                        crSql = crSql + "'" + _ls_P_Id + "' ,";
                                    else
                                        crSql = crSql + "NULL,";
                                    crSql = crSql + nno + ", '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) + "',  '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) + "',  1,NULL,";

                                    crSql = crSql + "'" + ls_C_Ur + "',1,'" + _ls_IT_Id + "',";
                                    crSql = crSql + "'" + fnSqlStr(_ls_IT_Nm) + "'," + ld_Rt_A + ", " + ld_Rt_C1 + ", " + ld_Rt_C2 + "," + ld_Rt_C3 + "," + ld_Rt_R + ",";
                                    crSql = crSql + "'" + _LS_ChType + "', " + _li_B_Ind + "," + _li_C_Ind + ",'" + _ls_H_Ind + "',";

                                    if (_ls_R_P != "")
                                        crSql = crSql + "'" + _ls_R_P + "' ,";
                                    else
                                        crSql = crSql + "NULL,";

                                    if (_ls_O_P != "")
                                        crSql = crSql + "'" + _ls_O_P + "',";
                                    else
                                        crSql = crSql + "NULL,";

                                    // crUser and the shared timestamp close the row. crSql is
                                    // cleared after each insert.
                                    crSql = crSql + "'" + crUser + "'," + sTim + ")";

                                    cmdTran.CommandText = crSql;
                                    Int32 res = cmdTran.ExecuteNonQuery();
                                    crSql = "";
                                    nno = nno + 1;
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            #region "Create RoomPos to Posting group"

            // Deletes the reservation's "A" room positions before re-creating them. A false return
            // aborts the booking with an exception naming the call.
            if (!fnRoomPosDelete(crCompanyID.Trim(), "A", wsPmrno.ToString(), "1", "", cmdTran)) throw new Exception("fnRoomPosDelete");
            // Status 1, 2 and 3 each re-create positions, passing "", "1" or "2" as the
            // next-to-last argument. Any other status leaves the reservation with no "A" room
            // positions.
            if (wsStat == 1)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "", cmdTran))
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == 2)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "1", cmdTran))
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == 3)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "2", cmdTran))
                    throw new Exception("fnRoomPosCreate");
            }
            /* Room Detail */
            strSql = " Delete From Fo_Reserve_Det Where Company_ID = '" + crCompanyID + "' And Reserve_No = " + wsPmrno;
            cmdTran.CommandText = strSql;
            cmdTran.ExecuteNonQuery();
            // Reached only when every step above succeeded.
            return true;
            #endregion
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a SQL string literal; for example
        /// it's becomes it''s. A null input returns null, which concatenates as empty text, so the
        /// callers produce LEFT('',n).
        /// </summary>
        private static string fnSqlStr(string strVal)
        {
            return strVal == null ? null : strVal.Replace("'", "''");
        }
    }
}
