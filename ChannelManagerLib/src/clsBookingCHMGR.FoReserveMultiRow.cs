/*
 * Saves a channel-manager booking into the front-office reservation tables. Almost all of its
 * input comes from the partial class's ws* and cr* fields rather than from its parameters. An edit
 * first copies the stored FO_RESERVE row into history tables and then runs one UPDATE built clause
 * by clause; a new booking builds a matching column list and value list into one INSERT. Both
 * paths then share a tail that rebuilds block positions, the Fo_Reserve_C row, per-night
 * AAFO0M0018 rows, package lines, room positions and Fo_Reserve_Det. Every statement is
 * concatenated text run through cmdTran, so all steps share that command's connection and any
 * transaction on it.
 */
using System;
using System.Data;
using System.Collections;
using System.Xml.XPath;
using CommonFunction;
using ChannelManagerLib;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using WinMail;
using Microsoft.Win32;
using LangTransLib;

namespace ChannelManagerLib
{
    public partial class clsBookingCHMGR
    {
        /// <summary>
        /// Writes one reservation and its dependent rows. _dtTrfLog supplies one row per stay date,
        /// read through its ArriveDt and TarifAmt columns. A non-zero intReInst adds a FO_RESERVE2
        /// history copy on edit, and dval 0 enables the commission step. TentativeInd equal to
        /// TENTATIVE, compared trimmed and in upper case, fills Cr_C_Dt with the arrival date.
        /// Returns false only when an edit finds no existing row; other failures either throw or
        /// are caught so that the save continues.
        /// </summary>
        private bool CreateFoReserve_multiRow(DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, GreenwichMeanTime objGlobTime, clsCommonData objCmnData, int dval, string TentativeInd)
        {
            // Total occupants (adults plus three child bands). It is computed once here and again
            // in the insert branch, and feeds Pax, the tariff count lookup and T_PX on every
            // nightly tariff row.
            int intTotall;
            string strBooker = string.Empty;
            string strGuestNm = string.Empty;
            // Holds SQL text rather than a number: the literal NULL goes into DEPOSIT_AMT on
            // insert unless an advance amount is recorded below, in which case it becomes
            // crTotTrf's text.
            string strCon = "NULL";
            string strSql = string.Empty;
            // HText and HValues are reused. On edit, HText holds the whole UPDATE statement. On a
            // new booking, HText holds the column list and HValues the value list, and the two
            // must grow in step.
            System.Text.StringBuilder HText = new System.Text.StringBuilder();
            System.Text.StringBuilder HValues = new System.Text.StringBuilder();

            // Copies the channel identifiers into the fields the later clauses read: CRSUserID
            // becomes Reserve_By, UPDATE_BY and U_BY, strComPmsId becomes Guest_Party_Id, and
            // strTravPmsId becomes Trv_Agent_Id and the key of the room-block lookup.
            CRSUserID = crGdsCode;
            strComPmsId = crCompanyCode;
            // wsStat is set to confirmed before any clause uses it. It then fills Reserve_Status
            // and Reserve_Ty, is passed to every block and room-position call, and selects which
            // fnRoomPosCreate branch runs at the end.
            wsStat = (int)clsCommonData.eResStatus.eResConfirmed;
            // The conversion rate is fixed at 1 here, so Conv_Rate receives 1 on update and insert
            // unless something later reassigns wsConvr.
            wsConvr = Convert.ToDecimal(1.00);
            strTravPmsId = crTrvAgentCode;

            string strChr = "";
            // Both strRevenueDate and sTime are derived from this one value, so they describe the
            // same moment.
            string dtTranDate = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");    //for BOOKING_DATE
            // strRevenueDate is spliced into SQL without added quotes (SELECT, UPDATE_DT=, A_DT=,
            // AMN_DT and the value lists). Whatever fnGetGMT returns for Now must therefore
            // already be a valid SQL expression.
            string strRevenueDate = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.Now, dtTranDate, ref strChr);
            // sTime goes unquoted into the Reserve_Dt value of the insert, so it must also be a
            // usable SQL expression.
            string sTime = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.Time, dtTranDate, ref strChr);
            // For example, 2 adults, 1 child in the first band and none in the others give
            // intTotall = 3.
            intTotall = wsAdl + wsCh1 + wsCh2 + wsCh3;
            // The returned count is stored in wsTrcnt and later written to Tariff_Occup_For. The
            // guest total and adult count are passed in, and the two trailing arguments are zero.
            wsTrcnt = fnGetNewTariffCount(crCompanyID, wsRmty.Trim(), intTotall, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
            // This plan id is only a first choice: when fnRetPlanId below returns a row, its
            // DPlanId replaces it.
            wsPlnid = objCmnData.getPlanTrf(crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, wsInit.csDate.wFormatDate(wsAdt), cmdTran, IsDBool);
            try
            {
                // Only the first row of the plan table is read. A blank amount column leaves the
                // matching field at its earlier value. Any exception is logged, and the plan from
                // getPlanTrf stays in force.
                DataTable dtPlan = objCmnData.fnRetPlanId(cmdTran, crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, crArrival, crDeparture);
                if (dtPlan != null && dtPlan.Rows.Count > 0)
                {
                    wsPlnid = dtPlan.Rows[0]["DPlanId"].ToString().Trim();
                    // DPlanAmt feeds PLAN_AMT and DPlanCAmt feeds PL_C on the reservation row.
                    // DPlanCAmt2 and DPlanCAmt3 feed P_C2 and P_C3 in Fo_Reserve_C.
                    if (dtPlan.Rows[0]["DPlanAmt"].ToString().Trim() != "") wsPlnAmt = Convert.ToDouble(dtPlan.Rows[0]["DPlanAmt"].ToString().Trim());
                    if (dtPlan.Rows[0]["DPlanCAmt"].ToString().Trim() != "") wsPcam1 = Convert.ToDouble(dtPlan.Rows[0]["DPlanCAmt"].ToString().Trim());
                    if (dtPlan.Rows[0]["DPlanCAmt2"].ToString().Trim() != "") wsPcam2 = Convert.ToDouble(dtPlan.Rows[0]["DPlanCAmt2"].ToString().Trim());
                    if (dtPlan.Rows[0]["DPlanCAmt3"].ToString().Trim() != "") wsPcam3 = Convert.ToDouble(dtPlan.Rows[0]["DPlanCAmt3"].ToString().Trim());
                }
            }
            catch (Exception vEx)
            {
                // Logging sits in its own try so that a failure to write the log cannot escape the
                // outer catch and stop the save.
                try
                {
                    ClsDataBaseLog clsDBlog = new ClsDataBaseLog();
                    clsDBlog.fnCreateLogtoDB(vEx.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex) { }
            }

            // Scratch variables for the later stages. resProStyle in particular is reused as the
            // text of many unrelated statements, so its value at any point is only what the
            // nearest assignment put there.
            string locDt, sTime_GDS, cc1, cc2, strchk;
            int fillChk; string advTime; string[] advTimeArr;
            string advAmt; string resProStyle;
            DataSet dsTTran; SqlDataAdapter fillTrfRms; int intTLO; DataSet dsHdTran; int temp;
            int temp1; int temp2; int temp3; int temp4; string hdLev1Ty; SqlDataAdapter fillBillRP;
            int intCurCall; string dValue;
            string strAuth, strCallP, strCallTy; string[] fdpExpSplitTemp; DataTable dtRtCream;
            SqlDataReader drRtCream; int tempCream1, cntCream;
            string strOutlet, strRev, expCrCa, expPkg, expPkgCode, expPkgName; double expCrRtA, expCrRtRm, expCrRtC1;
            double expCrRtC2, expCrRtC3; int expIndB; int expIndC;
            int ictr; string[] expSplitTemp; string queryTrf;

            try
            {
                // Any exception inside this block, including one from fnSaveAdvanceAmount, is
                // caught and ignored, so the reservation is still written when the advance amount
                // is not.
                strAuth = "";
                strCallTy = "";
                // A non-empty title reads the name stored for type 'T' and id '01' in
                // FO_GUEST_INFORM; an empty title falls back to the literal "Mr. ".
                if (wsGtit != "")
                {
                    cmdTran.CommandText = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM (NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "' AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_ID = '01'";
                    strCallTy = Convert.ToString(cmdTran.ExecuteScalar());
                }
                else
                {
                    strCallTy = "Mr. ";
                }

                intCurCall = 0;
                // ISNULL turns a null D1_IND into 0. When no active row exists, ExecuteScalar
                // returns null, and Convert.ToInt16 of null yields 0, so no advance is recorded.
                cmdTran.CommandText = "SELECT ISNULL(D1_IND,0) AS D1_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGdsCode + "' AND A_IND=1";
                intCurCall = Convert.ToInt16(cmdTran.ExecuteScalar());
                // An advance is saved only when D1_IND is 1 and crTotTrf is positive. strCon is
                // assigned first, so DEPOSIT_AMT carries crTotTrf even if the save call then
                // throws.
                if (intCurCall == 1 && crTotTrf > 0)
                {
                    strCon = crTotTrf.ToString();
                    cmdTran.CommandText = "SELECT " + strRevenueDate;
                    strAuth = strCallTy + strGuestNm;
                    // Running SELECT on the revenue-time expression turns it into text. Splitting
                    // on the first space keeps only the part before it, which is passed on as the
                    // advance's date.
                    advTime = Convert.ToString(cmdTran.ExecuteScalar());
                    advTimeArr = advTime.Split(' ');
                    // The reservation number, amount, currency and CRSUserID are all passed as
                    // strings. This call runs before the edit branch checks that the reservation
                    // exists.
                    objCmnData.fnSaveAdvanceAmount(crCompanyID, cmdTran, crConString, strAuth, advTimeArr[0].ToString(), wsPmrno.ToString(), crTotTrf.ToString(), wsCurid, CRSUserID, false);
                }
            }
            catch (Exception ex) { }

            try
            {
                // wsDisFood controls the DISC_FOOD column and the package section near the end,
                // which runs only when the value is 1. If this call throws, wsDisFood keeps
                // whatever value it already held.
                wsDisFood = objCmnData.fnCheckPackageApplicable(crCompanyID, cmdTran, crArrival, IsTrfYrAppl, IsDBool, crRoomType, crRateCode, crCurrency);
            }
            catch (Exception vEx)
            {
                try
                {
                    ClsDataBaseLog clsDBlog = new ClsDataBaseLog();
                    clsDBlog.fnCreateLogtoDB(vEx.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex) { }
            }

            // && binds tighter than ||, so the edit path runs when the request is an edit with
            // wsResty "E", or whenever crChmgrMode is MODIFY in any case.
            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty.Trim() == "E" || crChmgrMode.ToUpper() == "MODIFY")
            {
                // Finds the stored row. R_No narrows the match when W3_IND is 1, and O_NM_LINE
                // narrows it when a channel reservation id is present.
                strSql = "Select R_NO From Fo_Reserve (NOLOCK) Where Company_ID = '" + crCompanyID + "'";
                if (W3_IND == 1)
                    strSql += " And R_No = " + wsPmEno;
                strSql += " And Reserve_No = " + wsPmrno;
                if (crChmgrResId != null && crChmgrResId != "")
                    strSql += " AND O_NM_LINE='" + crChmgrResId + "'";

                cmdTran.CommandText = strSql;
                SqlDataAdapter fillRs = new SqlDataAdapter(cmdTran); 
                DataSet dsRs = new DataSet();
                fillRs.Fill(dsRs);

                // With no match the method stops before any reservation table is changed, although
                // the advance amount above may already be saved.
                if (dsRs.Tables[0].Rows.Count == 0)
                {
                    return false;
                } 

                // Copies Update_Dt into a null A_Dt. The FO_RESERVE1 check below joins on A_DT,
                // and a NULL never matches in a join, so without this step the snapshot would
                // repeat on every edit.
                strSql = " Update FO_RESERVE set A_Dt = Update_Dt where  Company_Id = '" + crCompanyID.Trim() + "' and  Reserve_No = " + wsPmrno + " and A_Dt is null";

                if (crChmgrResId != null && crChmgrResId != "")
                    strSql += " AND O_NM_LINE='" + crChmgrResId + "'";

                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();

                // A non-zero intReInst copies the stored row into FO_RESERVE2 before it changes.
                // It appends wsRes_Ty, wsReInstB_Dt and wsReInst_Rson as RES_TY, B_DT and U_RES,
                // and maps UPDATE_BY and UPDATE_DT onto U_BY and U_DT.
                if (intReInst != 0)
                {
                    strSql = "INSERT INTO FO_RESERVE2(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES)  " +
                        "SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT," +
                    wsRes_Ty + ",'" + wsReInstB_Dt + "','" + wsReInst_Rson + "' FROM FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";
                    if (crChmgrResId != null && crChmgrResId != "")
                        strSql += " AND O_NM_LINE='" + crChmgrResId + "'";

                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();
                }

                SQL = "";
                // Counts history rows that share this reservation's current A_DT. The UPDATE below
                // sets A_DT to the current revenue time, so each edit leaves a new A_DT and the
                // next edit takes a fresh snapshot; repeats within one A_DT are skipped.
                SQL = " SELECT COUNT(*) AS COUNT FROM FO_RESERVE A (NOLOCK) " +
                    " INNER JOIN FO_RESERVE1 B (NOLOCK) " +
                    " ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT " +
                    " AND A.Reserve_No = " + wsPmrno +
                    " where A.Company_Id = '" + crCompanyID.Trim() + "'";
                cmdTran.CommandText = SQL;
                cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                if (cnt == 0)
                {
                    // INSERT with SELECT * and no column list needs FO_RESERVE1 to have the same
                    // columns, in the same order, as FO_RESERVE.
                    strSql = "Insert Into FO_RESERVE1 " +
                        " Select * from FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();
                }

                // Each SET clause up to SH_IND ends with its own comma, and each clause after it
                // begins with one. A clause added to either part must follow that part's pattern,
                // or the statement will not parse.
                HText = new System.Text.StringBuilder();
                HText.Append("Update Fo_Reserve set ");
                // arrival room type is changed in update mode
                HText.Append(" Room_Ty_Id='" + wsRmty.Trim() + "',");

                HText.Append("Arrival_Dt='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.dtmDisplay) + "',");
                HText.Append("Arrival_Tm='" + wsAtm.Trim() + "',");
                if (wsAfl.Trim() != "")
                {
                    // Truncation happens in SQL: a 35-character flight text is stored as its first
                    // 30 characters, and a blank one clears the column.
                    HText.Append("Arrival_Flight=LEFT('" + wsAfl + "',30),");
                }
                else
                {
                    HText.Append("Arrival_Flight=NULL,");
                }
                HText.Append("Departure_Dt='" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.dtmDisplay) + "',");
                HText.Append("Departure_Tm='" + wsDtm.Trim() + "',");
                if (wsDfl.Trim() != "")
                {
                    HText.Append("Departure_Flight=LEFT('" + wsDfl + "',30),");
                }
                else
                {
                    HText.Append("Departure_Flight=NULL,");
                }
                // Counts are spliced unquoted as numbers; the new branch sets Pax from the same
                // sum.
                HText.Append("Reserve_Rooms=" + wsRms + ",");
                // pax is wsAdl+wsCh1+wsCh2+wsCh3
                HText.Append("Pax=" + intTotall + ",");
                HText.Append("Adult=" + wsAdl + ",");
                HText.Append("Child=" + wsCh1 + ",");
                HText.Append("Ch_2=" + wsCh2 + ",");
                HText.Append("Ch_3=" + wsCh3 + ",");

                // With J1_IND 1, wsInf is written quoted into A4_Ind; otherwise A4_Ind is cleared.
                if (J1_IND == 1)
                {
                    HText.Append("A4_Ind='" + wsInf + "',");
                }
                else
                {
                    HText.Append("A4_Ind=NULL,");
                }
                // Guest_Id is spliced as a bare number, so wsPGid must render as numeric SQL text.
                HText.Append("Guest_Id=" + wsPGid + ",");
                HText.Append("Gend_Id='" + wsGgend.Trim() + "',");
                // Guest_Party_Id takes strComPmsId, which was copied from crCompanyCode above; a
                // blank value writes NULL.
                if (strComPmsId.Trim() != "")
                    HText.Append("Guest_Party_Id='" + strComPmsId + "',");
                else
                    HText.Append("Guest_Party_Id=NULL,");
                if (wsCnm.Trim() != "")
                    HText.Append("GUEST_PARTY_NM=LEFT('" + wsCnm + "',40),");
                else
                    HText.Append("GUEST_PARTY_NM=NULL,");
                HText.Append("Guest1_Title_Id='" + wsGtit.Trim() + "',");

                // Last-first and default forms give "L, F". With only a last name the result is
                // "L, " (comma and space kept); with only a first name it is "F". For a
                // DefaultNameInd outside the three forms, Guest1_NM is left out of the SET list
                // and keeps its stored value.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        strGuestNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        strGuestNm = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        strGuestNm = wsGfnm.Trim();

                    HText.Append("Guest1_NM=LEFT('" + strGuestNm + "',40),");
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    HText.Append("Guest1_NM=LEFT('" + wsGfnm.Trim() + " " + wsGlnm.Trim() + "',40),");
                }

                // C2_N1 and C2_N2 are updated only for the last-first and first-last forms. The
                // default form leaves them as stored.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    HText.Append("C2_N1=LEFT('" + wsGfnm + "',30),");
                    HText.Append("C2_N2=LEFT('" + wsGlnm + "',25),");
                }

                // In last-first form, a booker with both names non-null gets "L, F" only when both
                // are non-blank; otherwise it stays empty. If only one name is non-null, that name
                // alone is used. The other forms need both names non-null and join them as "F L".
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                {
                    if (crResBooker.bkLastName != null && crResBooker.bkFirstName != null)
                    {
                        if (crResBooker.bkLastName.Trim() != "" && crResBooker.bkFirstName.Trim() != "")
                            strBooker = crResBooker.bkLastName.Trim() + ", " + crResBooker.bkFirstName.Trim();
                    }
                    else if (crResBooker.bkLastName != null)
                    {
                        if (crResBooker.bkLastName.Trim() != "")
                            strBooker = crResBooker.bkLastName.Trim();
                    }
                    else if (crResBooker.bkFirstName != null)
                    {
                        if (crResBooker.bkFirstName.Trim() != "")
                            strBooker = crResBooker.bkFirstName.Trim();
                    }
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (crResBooker.bkFirstName != null && crResBooker.bkLastName != null)
                        strBooker = crResBooker.bkFirstName.Trim() + " " + crResBooker.bkLastName.Trim();
                }

                // Many clauses from here on are added only when the input is non-blank, so empty
                // input leaves the stored column unchanged. The insert branch writes NULL for the
                // same empty input.
                if (wsGa1.Trim() != "")
                    HText.Append("Add1=LEFT('" + wsGa1 + "',40),");

                if (wsGa2.Trim() != "")
                    HText.Append("Add2=LEFT('" + wsGa2 + "',40),");

                if (wsGa3.Trim() != "")
                    HText.Append("Add3=LEFT('" + wsGa3 + "',40),");

                if (wsGcity.Trim() != "")
                    HText.Append("Place=LEFT('" + wsGcity + "',25),");

                if (wsGzip.Trim() != "")
                    HText.Append("Pin_Cd=LEFT('" + wsGzip + "',10),");

                // Unlike its neighbours, the country test does not trim, so a value made only of
                // spaces still writes LEFT(that value, 4).
                if (wsGcntr != "")
                    HText.Append("Country_Id=LEFT('" + wsGcntr + "',4),");
                else
                    HText.Append("Country_Id=NULL,");

                if (wsGrtel.Trim() != "")
                    HText.Append("Tel=LEFT('" + wsGrtel + "',40),");

                if (wsGeml.Trim() != "")
                    HText.Append("EMail=LEFT('" + wsGeml + "',200),");

                if (wsGmob.Trim() != "")
                    HText.Append("Mobile=LEFT('" + wsGmob + "',40),");

                // The booker name built above becomes Cont_NM only when it is non-blank.
                if (strBooker.Trim() != "")
                    HText.Append("Cont_NM=LEFT('" + strBooker + "',40),");

                if (wsBa1.Trim() != "")
                    HText.Append("Cont_Add1=LEFT('" + wsBa1 + "',40),");

                if (wsBa2.Trim() != "")
                    HText.Append("Cont_Add2=LEFT('" + wsBa2 + "',40),");

                if (wsBa3.Trim() != "")
                    HText.Append("Cont_Add3=LEFT('" + wsBa3 + "',40),");

                if (wsBcity.Trim() != "")
                    HText.Append("Cont_Place=LEFT('" + wsBcity + "',25),");

                if (wsBzip.Trim() != "")
                    HText.Append("Cont_Pin_Cd=LEFT('" + wsBzip + "',10),");

                if (wsBrtel.Trim() != "")
                    HText.Append("Cont_Tel=LEFT('" + wsBrtel + "',40),");

                if (wsBeml.Trim() != "")
                    HText.Append("Cont_EMail=LEFT('" + wsBeml + "',40),");

                //special instruction
                if (wsRemr1.Trim() != "")
                    HText.Append("Sp_Instruct=LEFT('" + wsRemr1.Replace("\n", "\r\n") + "',1000),");

                //room instruction
                if (wsRemr2.Trim() != "")
                    HText.Append("Sp_Message=LEFT('" + wsRemr2.Replace("\n", "\r\n") + "',1000),");

                // Every "\n" is widened to "\r\n" before LEFT applies, so the 300-character limit
                // counts the added characters.
                if (wsCheckin.Trim() != "")
                    HText.Append("H2_NM=LEFT('" + wsCheckin.Replace("\n", "\r\n") + "',300),");

                // Rem2 takes wsRemr3 when it is non-blank and falls back to wsFoIns. When both are
                // blank, Rem2 is not touched.
                if (wsRemr3.Trim() != "")
                    HText.Append("Rem2=LEFT('" + wsRemr3.Replace("\n", "\r\n") + "',240),");
                else if (wsFoIns.Trim() != "")
                    HText.Append("Rem2=LEFT('" + wsFoIns.Replace("\n", "\r\n") + "',240),");

                // PS_NAR uses wsVstSts (with newlines widened), then wsPsNar unchanged, then NULL.
                // Neither value is truncated here.
                if (wsVstSts.Trim() != "")
                    HText.Append("Ps_Nar='" + wsVstSts.Replace("\n", "\r\n") + "',");
                else if (wsPsNar != "")
                    HText.Append("PS_NAR='" + wsPsNar + "',");
                else
                    HText.Append("PS_NAR=NULL,");

                HText.Append("Busin_Source_Id='" + wsBsrc + "',");
                HText.Append("Mark_Segmnt_Id='" + wsMksgt + "',");

                if (wsGTy.Trim() != "")
                    HText.Append("Guest_ty_id='" + wsGTy + "',");

                // d2_no is spliced unquoted, so wsGrp must be numeric text when non-blank.
                if (wsGrp.Trim() != "")
                    HText.Append("d2_no=" + wsGrp + ",");
                else
                    HText.Append("d2_no=NULL,");

                if (wsGTax.Trim() != "")
                    HText.Append("DYN1='" + wsGTax + "',");
                else
                    HText.Append("DYN1=NULL,");

                if (wsPBillNo.Trim() != "")
                    HText.Append("DYN1_ID='" + wsPBillNo + "',");
                else
                    HText.Append("DYN1_ID=NULL,");

                if (wsUPLN.Trim() != "")
                    HText.Append("UPLN='" + wsUPLN + "',");
                else
                    HText.Append("UPLN=NULL,");

                // AT1_DT and E_D are formatted with the third argument true, unlike the arrival
                // and departure dates; blank input writes NULL.
                if (wsAt1Dt.Trim() != "")
                    HText.Append("AT1_DT='" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.dtmDisplay, true) + "',");
                else
                    HText.Append("AT1_DT=NULL,");

                if (wsED.Trim() != "")
                    HText.Append("E_D='" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.dtmDisplay, true) + "',");
                else
                    HText.Append("E_D=NULL,");

                if (wsRTCLS.Trim() != "")
                    HText.Append("RATE_CLASS_TYPE='" + wsRTCLS + "',");
                else
                    HText.Append("RATE_CLASS_TYPE=NULL,");

                if (wsSalp.Trim() != "")
                    HText.Append("sale_p_id='" + wsSalp + "',");

                if (wsBinst.Trim() != "")
                    HText.Append("Bill_Inst_Id='" + wsBinst + "',");

                // Tariff amounts, the occupancy count and discounts are spliced as bare numbers.
                // Zero is written as 0 here, whereas the insert branch writes NULL for a zero
                // discount or extra charge.
                HText.Append("Tariff=" + wsTramt + ",");
                HText.Append("Tariff_Occup_For=" + wsTrcnt + ",");
                HText.Append("Tariff_Disc_Per=" + wsTrdp + ",");
                HText.Append("Tariff_Disc_Amt=" + wsTrda + ",");

                if (wsTrdn.Trim() != "")
                    HText.Append("Disc_Ty_Id=LEFT('" + wsTrdn + "',80),");

                HText.Append("DISC_LIQR=" + wsTrdaF + ",");

                // Plan_Id changes only when a plan id was found; an empty id keeps the stored one.
                if (wsPlnid != "")
                    HText.Append("Plan_Id='" + wsPlnid + "',");

                HText.Append("Extra_Adl_Chr=" + wsEaamt + ",");
                HText.Append("Extra_Child_Chr=" + wsEcam1 + ",");
                HText.Append("Tariff_Forn=" + wsTramt_f + ",");
                HText.Append("Extra_Adult_Forn=" + wsEaamt_f + ",");
                HText.Append("Extra_Child_Forn=" + wsEcam1_f + ",");
                HText.Append("Rate_Ty_Id='" + wsRtty + "',");
                HText.Append("Currency_Id='" + wsCurid + "',");

                if (wsUpRms.Trim() != "")
                    HText.Append("REGN_ID=LEFT('" + wsUpRms + "',8),");
                else
                    HText.Append("REGN_ID=NULL,");

                if (wsUpResTy.Trim() != "")
                    HText.Append("A6_IND='" + wsUpResTy + "',");
                else
                    HText.Append("A6_IND=NULL,");

                if (wsUpRes.Trim() != "")
                    HText.Append("N_NM=LEFT('" + wsUpRes + "',20),");
                else
                    HText.Append("N_NM=NULL,");

                // Conv_Rate is quoted, while Reserve_Status and Reserve_Ty both receive the same
                // wsStat value.
                HText.Append("Conv_Rate='" + wsConvr + "',");
                HText.Append("Reserve_Status='" + wsStat + "',");
                HText.Append("Reserve_Ty='" + wsStat + "',");

                if (wsCa1.Trim() != "")
                    HText.Append("CAdd1=LEFT('" + wsCa1 + "',40),");

                if (wsCa2.Trim() != "")
                    HText.Append("CAdd2=LEFT('" + wsCa2 + "',40),");

                if (wsCa3.Trim() != "")
                    HText.Append("CAdd3=LEFT('" + wsCa3 + "',40),");

                if (wsCcity.Trim() != "")
                    HText.Append("CPlace=LEFT('" + wsCcity + "',25),");

                if (wsCzip.Trim() != "")
                    HText.Append("CPin_Cd=LEFT('" + wsCzip + "',10),");

                if (wsCtel1.Trim() != "")
                    HText.Append("CTel=LEFT('" + wsCtel1 + "',40),");

                if (wsPaymd.Trim() != "")
                    HText.Append("Payment_Mode_Id='" + wsPaymd + "',");

                if (wsCcid.Trim() != "")
                    HText.Append("CCard_Party_Id='" + wsCcid + "',");

                if (wsCcno.Trim() != "")
                    HText.Append("CCard_No=LEFT('" + wsCcno + "',20),");

                if (wsCcedt.Trim() != "")
                    HText.Append("CCard_Exp_Dt='" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.dtmDisplay) + "',");
                else
                    HText.Append("CCard_Exp_Dt=NULL,");

                HText.Append("Dob=NULL,");
                HText.Append("Lang_Id='" + sLanguage + "',");
                HText.Append("Cntry_Res_Id='" + wsGNat + "',");
                // Applies when JJ_IND is 1 or 2 and K2_IND is not 2. A charged pickup writes 1 and
                // takes precedence over a plain pickup, which writes 2; neither leaves A5_IND
                // unchanged. Drop-off follows the same rule for A1_IND.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND != 2)
                {
                    if (wsPkChrg)
                    {
                        HText.Append("A5_IND=1,");
                    }
                    else if (wsPkup)
                    {
                        HText.Append("A5_IND=2,");
                    }
                    if (wsDpChrg)
                    {
                        HText.Append("A1_IND=1,");
                    }
                    else if (wsDrop)
                    {
                        HText.Append("A1_IND=2,");
                    }
                }
                // C8_ID is spliced unquoted from strBkPmsId, or NULL when that is empty.
                if (J2_IND == 1)
                {
                    HText.Append("C8_ID=" + ((strBkPmsId != "") ? strBkPmsId : "NULL") + ",");
                }

                // A tentative booking stores its arrival date in Cr_C_Dt; any other value clears
                // it.
                if (TentativeInd.ToUpper().Trim() == "TENTATIVE")
                    HText.Append("Cr_C_Dt='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.dtmDisplay) + "',");
                else
                    HText.Append("Cr_C_Dt=NULL,");

                // A_DT is moved to the current revenue time along with UPDATE_DT. That new A_DT is
                // what the FO_RESERVE1 snapshot check compares against on the next edit.
                HText.Append("L_No=NULL,");
                HText.Append("UPDATE_BY='" + CRSUserID + "',");
                HText.Append("UPDATE_DT=" + strRevenueDate + ",");
                HText.Append("A_DT=" + strRevenueDate + ",");

                if (wsGuestSta.Trim() != "")
                    HText.Append("Guest_status_Id='" + wsGuestSta + "',");

                if (wschannel != "")
                    HText.Append("M_Ind='" + wschannel + "',");

                if (wsvoucherNo != "")
                    HText.Append("Rem1=LEFT('" + wsvoucherNo + "',80),");

                // O_Nm is always set, so an empty wsRefNo overwrites the stored reference with an
                // empty string.
                HText.Append("O_Nm=LEFT('" + wsRefNo + "',40),");

                if (wsProm != "")
                    HText.Append("B1_ID=LEFT('" + wsProm + "',100),");

                // F2_ID is cleared when wsRtFix is non-zero and set to 1 when it is zero; the
                // insert branch uses the same mapping.
                if (wsRtFix != 0)
                    HText.Append("F2_ID=NULL,");
                else
                    HText.Append("F2_ID=1,");

                if (wsResMode != "")
                    HText.Append("RESV_MODE_ID='" + wsResMode + "',");

                HText.Append("Trv_Agent_Id='" + strTravPmsId.Trim() + "',");

                // The block number is written here even when the block section below does not run
                // for it (for example, without a travel agent id).
                if (VBLKNO != 0)
                    HText.Append("Rm_Blk_No=" + VBLKNO + ",");
                else
                    HText.Append("Rm_Blk_No=NULL,");

                if (wsSourceID != "")
                    HText.Append("G1_ID= '" + wsSourceID.Trim() + "',");

                HText.Append("BS=NULL,");

                if (wsTrdty.Trim() != "")
                    HText.Append("B2_ID= '" + wsTrdty.Trim() + "', ");
                else
                    HText.Append("B2_ID=NULL, ");

                // A zero DR_A amount and a blank DR_D date both clear their columns.
                if (wsCrDR_A != 0)
                    HText.Append(" DR_A=" + wsCrDR_A + ",");
                else
                    HText.Append(" DR_A=NULL,");

                if (wsCrDR_D.Trim() != "")
                    HText.Append(" DR_D= '" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.dtmDisplay) + "',");
                else
                    HText.Append(" DR_D=NULL,");

                if (wsCmpl_Rem.Trim() != "")
                    HText.Append(" A2_RM= LEFT('" + wsCmpl_Rem + "',20),");
                else
                    HText.Append(" A2_RM=NULL,");

                // DISC_FOOD takes the package flag from fnCheckPackageApplicable, or NULL when
                // that flag is 0.
                if (wsDisFood != 0)
                    HText.Append(" DISC_FOOD=" + wsDisFood + ", ");
                else
                    HText.Append(" DISC_FOOD=NULL,");

                // This is where the separator style switches: the sharer clause has no trailing
                // comma. A blank sharer also clears A3_NO, while a set sharer leaves A3_NO
                // unchanged.
                if (wsSharer != "")
                {
                    HText.Append(" SH_IND=" + wsSharer + " ");
                }
                else
                {
                    HText.Append(" SH_IND=NULL, A3_NO=NULL ");
                }
                // The plan amounts use the values possibly refreshed from fnRetPlanId at the top.
                HText.Append(" ,PLAN_AMT=" + wsPlnAmt);
                HText.Append(" ,PLAN_AMT_FORN=" + wsPlnAmt_f);
                HText.Append(" ,PL_C=" + wsPcam1);
                HText.Append(" ,PL_C_F=" + wsPcam1_f);

                HText.Append(" ,A3_1=NULL");

                // C5_ID, K_IND and C4_ID are stored as 1 or NULL, whatever non-zero value the
                // field holds.
                if (wsC5Id != 0)
                    HText.Append(" ,C5_ID=1");
                else
                    HText.Append(" ,C5_ID=NULL");

                if (wsK_Ind != 0)
                    HText.Append(" ,K_IND=1");
                else
                    HText.Append(" ,K_IND=NULL");

                if (wsGr_Ldr != 0)
                    HText.Append(" ,C4_ID=1");
                else
                    HText.Append(" ,C4_ID=NULL");

                if (wsVisitPurpose != "")
                    HText.Append(" ,H1_ID='" + wsVisitPurpose + "'");
                else
                    HText.Append(" ,H1_ID=NULL");

                // The WHERE matches company, Reserve_No and, when W3_IND is 1, R_No. crChmgrResId
                // is not part of it, unlike the existence check above.
                HText.Append(" WHERE ");
                HText.Append(" Company_Id='" + crCompanyID + "' AND");
                if (W3_IND == 1)
                    HText.Append(" R_No= " + wsPmEno + " AND");
                HText.Append(" Reserve_No= " + wsPmrno);
                cmdTran.CommandText = HText.ToString();
                cmdTran.ExecuteNonQuery();
            }

            locDt = "";
            // The global time is split on spaces and its second part kept. For example, a time
            // part "14:35:20" becomes "14.35", which goes unquoted into Reserve_Tm on insert. The
            // text must contain a space and at least five characters after it.
            sTime_GDS = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            string[] sTime_GDS1 = sTime_GDS.Split(' ');
            locDt = sTime_GDS1[1].ToString().Replace(':', '.').Substring(0, 5);

            // The new-booking path runs when any of the three new indicators is set.
            if (wsReqTy == (int)clsCommonData.wResType.eResNew || wsResty.Trim() == "N" || crChmgrMode.ToUpper() == "NEW")
            {
                HText = new System.Text.StringBuilder(); HValues = new System.Text.StringBuilder();

                // Every column appended to HText must be matched by exactly one value appended to
                // HValues at the same position; conditional columns always add both together.
                HText.Append("Company_Id,"); HValues.Append("'" + crCompanyID + "',");

                if (W3_IND == 1)
                {
                    HText.Append("R_No,"); HValues.Append(Convert.ToString(wsPmEno) + ",");
                }

                HText.Append("Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,");
                // Reserve_Dt comes from sTime and Reserve_Tm from locDt, both unquoted, and
                // Reserve_By is the trimmed CRSUserID.
                HValues.Append(wsPmrno + "," + sTime + "," + locDt + "," + "'" + CRSUserID.Trim() + "',");

                HText.Append("Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,");
                //pax = wsAdl + wsCh1 + wsCh2 + wsCh3
                intTotall = wsAdl + wsCh1 + wsCh2 + wsCh3;
                HValues.Append("'" + wsRmty.Trim() + "'" + ",'" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.dtmDisplay) + "','" + wsAtm.Trim() + "',");

                if (wsAfl != "")
                    HValues.Append("LEFT('" + wsAfl + "',30),");
                else
                    HValues.Append("NULL,");

                HValues.Append("'" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.dtmDisplay) + "','" + wsDtm.Trim() + "',");

                if (wsDfl != "")
                    HValues.Append("LEFT('" + wsDfl.Trim() + "',30),");
                else
                    HValues.Append("NULL,");

                // Reserve_Rooms and Pax go in as bare numbers; Pax uses the sum just recomputed.
                HValues.Append("" + wsRms + "" + "," + intTotall + "" + ",");
                HValues.Append("" + wsAdl + "" + "," + wsCh1 + "" + "," + wsCh2 + "" + "," + wsCh3 + "" + ",");

                // A4_Ind is always listed, holding wsInf unquoted when J1_IND is 1 and NULL
                // otherwise.
                if (J1_IND == 1)
                {
                    HText.Append("A4_Ind,");
                    HValues.Append("" + wsInf + "" + ",");
                }
                else
                {
                    HText.Append("A4_Ind,"); HValues.Append("NULL,");
                }

                // These six columns are filled by the next six values: guest id, gender, party id,
                // party name, title and the built guest name.
                HText.Append("Guest_Id,Gend_Id,Guest_Party_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,");
                HValues.Append(wsPGid + ",");
                if (wsGgend.Trim() != "")
                    HValues.Append("'" + wsGgend.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (strComPmsId.Trim() != "")
                    HValues.Append("'" + strComPmsId.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsCnm.Trim() != "")
                    HValues.Append("LEFT('" + wsCnm + "',40),");
                else
                    HValues.Append("NULL,");

                // Same name rules as the edit path. With an unknown DefaultNameInd, strGuestNm
                // stays empty and Guest1_NM receives an empty string rather than NULL.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        strGuestNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        strGuestNm = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        strGuestNm = wsGfnm.Trim();
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    strGuestNm = wsGfnm.Trim() + " " + wsGlnm.Trim();

                HValues.Append("'" + wsGtit.Trim() + "'" + ",");
                HValues.Append("LEFT('" + strGuestNm.Trim() + "',40),");

                // Both C2 columns are listed for the last-first and first-last forms. An empty
                // first name gives NULL, but the last name is always wrapped in LEFT, so an empty
                // one stores an empty string.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    HText.Append("C2_N1,C2_N2,");
                    if (wsGfnm != "")
                        HValues.Append("LEFT('" + wsGfnm + "',30),");
                    else
                        HValues.Append("NULL,");

                    HValues.Append("LEFT('" + wsGlnm + "',25),");
                }

                // Booker name rules are the same as in the edit path, with the same null and blank
                // cases.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                {
                    if (crResBooker.bkLastName != null && crResBooker.bkFirstName != null)
                    {
                        if (crResBooker.bkLastName.Trim() != "" && crResBooker.bkFirstName.Trim() != "")
                            strBooker = crResBooker.bkLastName.Trim() + ", " + crResBooker.bkFirstName.Trim();
                    }
                    else if (crResBooker.bkLastName != null)
                    {
                        if (crResBooker.bkLastName.Trim() != "")
                            strBooker = crResBooker.bkLastName.Trim();
                    }
                    else if (crResBooker.bkFirstName != null)
                    {
                        if (crResBooker.bkFirstName.Trim() != "")
                            strBooker = crResBooker.bkFirstName.Trim();
                    }
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (crResBooker.bkFirstName != null && crResBooker.bkLastName != null)
                        strBooker = crResBooker.bkFirstName.Trim() + " " + crResBooker.bkLastName.Trim();
                }

                // These lines list 56 columns. The value appends that follow, ending with the
                // language and nationality line, supply exactly one value each in the same order;
                // inserting or removing a column here needs its value moved to the matching place.
                HText.Append("Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,");
                HText.Append("Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,");
                HText.Append("Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,");
                HText.Append("Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,");
                HText.Append("Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,");
                HText.Append("Reserve_Status,Reserve_Ty,DEPOSIT_AMT,CAdd1,CAdd2,");
                HText.Append("CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,");
                HText.Append("Lang_Id,Cntry_Res_Id,");

                if (wsGa1.Trim() != "")
                    HValues.Append("LEFT('" + wsGa1.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsGa2.Trim() != "")
                    HValues.Append("LEFT('" + wsGa2.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsGa3.Trim() != "")
                    HValues.Append("LEFT('" + wsGa3.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsGcity.Trim() != "")
                    HValues.Append("LEFT('" + wsGcity.Trim() + "',25),");
                else
                    HValues.Append("NULL,");

                if (wsGzip.Trim() != "")
                    HValues.Append("LEFT('" + wsGzip.Trim() + "',10),");
                else
                    HValues.Append("NULL,");

                if (wsGcntr != "")
                    HValues.Append("Left('" + wsGcntr + "',4),");
                else
                    HValues.Append("NULL,");

                if (wsGrtel.Trim() != "")
                    HValues.Append("LEFT('" + wsGrtel.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsGeml.Trim() != "")
                    HValues.Append("LEFT('" + wsGeml.Trim() + "',200),");
                else
                    HValues.Append("NULL,");

                if (wsGmob.Trim() != "")
                    HValues.Append("LEFT('" + wsGmob.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                // The booker name becomes Cont_NM, trimmed; an empty booker gives NULL.
                if (strBooker.Trim() != "")
                    HValues.Append("LEFT('" + strBooker.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsBa1.Trim() != "")
                    HValues.Append("LEFT('" + wsBa1.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsBa2.Trim() != "")
                    HValues.Append("LEFT('" + wsBa2.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsBa3.Trim() != "")
                    HValues.Append("LEFT('" + wsBa3.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsBcity.Trim() != "")
                    HValues.Append("LEFT('" + wsBcity.Trim() + "',25),");
                else
                    HValues.Append("NULL,");

                if (wsBzip.Trim() != "")
                    HValues.Append("LEFT('" + wsBzip.Trim() + "',10),");
                else
                    HValues.Append("NULL,");

                if (wsBrtel.Trim() != "")
                    HValues.Append("LEFT('" + wsBrtel.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsBeml.Trim() != "")
                    HValues.Append("LEFT('" + wsBeml.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                // Special and room instructions have their newlines widened to "\r\n" before the
                // 1000-character LEFT is applied.
                if (wsRemr1.Trim() != "")
                    HValues.Append("LEFT('" + wsRemr1.Replace("\n", "\r\n") + "',1000),");
                else
                    HValues.Append("NULL,");

                if (wsRemr2.Trim() != "")
                    HValues.Append("LEFT('" + wsRemr2.Replace("\n", "\r\n") + "',1000),");
                else
                    HValues.Append("NULL,");

                if (wsBsrc.Trim() != "")
                    HValues.Append("'" + wsBsrc.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsMksgt.Trim() != "")
                    HValues.Append("'" + wsMksgt.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsGTy.Trim() != "")
                    HValues.Append("'" + wsGTy.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsBinst.Trim() != "")
                    HValues.Append("'" + wsBinst.Trim() + "',");
                else
                    HValues.Append("NULL,");

                // d2_no is quoted here, whereas the update path writes it unquoted.
                if (wsGrp.Trim() != "")
                    HValues.Append("'" + wsGrp.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsSalp.Trim() != "")
                    HValues.Append("'" + wsSalp.Trim() + "',");
                else
                    HValues.Append("NULL,");

                // Tariff and occupancy count are quoted strings here, unlike the bare numbers in
                // the update path.
                HValues.Append("'" + wsTramt + "'" + ",");
                HValues.Append("'" + wsTrcnt + "'" + ",");

                // A zero discount percent, discount amount, liquor discount or extra charge is
                // written as NULL.
                if (wsTrdp != 0)
                    HValues.Append("" + wsTrdp + "" + ",");
                else
                    HValues.Append("NULL,");

                if (wsTrda != 0)
                    HValues.Append("" + wsTrda + "" + ",");
                else
                    HValues.Append("NULL,");

                if (wsTrdn != "")
                    HValues.Append("LEFT('" + wsTrdn + "',80),");
                else
                    HValues.Append("NULL,");

                if (wsTrdaF != 0)
                    HValues.Append("" + wsTrdaF + "" + ",");
                else
                    HValues.Append("NULL,");

                // Plan_Id is always quoted, so an empty plan id stores an empty string.
                HValues.Append("'" + wsPlnid + "'" + ",");

                if (wsEaamt != 0)
                    HValues.Append("" + wsEaamt + "" + ",");
                else
                    HValues.Append("NULL,");

                if (wsEcam1 != 0)
                    HValues.Append("" + wsEcam1 + "" + ",");
                else
                    HValues.Append("NULL,");

                // Rate type, currency and a non-zero conversion rate follow; a zero rate would
                // give NULL.
                HValues.Append("'" + wsRtty + "'" + ",");

                if (wsUpRms.Trim() != "")
                    HValues.Append("'" + wsUpRms.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsUpResTy.Trim() != "")
                    HValues.Append("'" + wsUpResTy.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsUpRes.Trim() != "")
                    HValues.Append("LEFT('" + wsUpRes.Trim() + "',20),");
                else
                    HValues.Append("NULL,");

                HValues.Append("'" + wsCurid + "'" + ",");

                if (wsConvr != 0)
                    HValues.Append("" + wsConvr + "" + ",");
                else
                    HValues.Append("NULL,");

                // wsStat fills Reserve_Status bare and Reserve_Ty quoted, then strCon fills
                // DEPOSIT_AMT with either the literal NULL or the advance amount.
                HValues.Append("" + wsStat + "" + "," + "'" + wsStat + "'" + ",");
                HValues.Append(strCon + ",");

                if (wsCa1.Trim() != "")
                    HValues.Append("LEFT('" + wsCa1.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsCa2.Trim() != "")
                    HValues.Append("LEFT('" + wsCa2.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsCa3.Trim() != "")
                    HValues.Append("LEFT('" + wsCa3.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsCcity.Trim() != "")
                    HValues.Append("LEFT('" + wsCcity + "',25),");
                else
                    HValues.Append("NULL,");

                if (wsCzip.Trim() != "")
                    HValues.Append("LEFT('" + wsCzip.Trim() + "',10),");
                else
                    HValues.Append("NULL,");

                if (wsCtel1.Trim() != "")
                    HValues.Append("LEFT('" + wsCtel1.Trim() + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsPaymd.Trim() != "")
                    HValues.Append("'" + wsPaymd + "',");
                else
                    HValues.Append("NULL,");

                if (wsCcid != "")
                    HValues.Append("'" + wsCcid.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsCcno.Trim() != "")
                    HValues.Append("'" + wsCcno.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsCcedt.Trim() != "")
                    HValues.Append("'" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.dtmDisplay) + "',");
                else
                    HValues.Append("NULL,");

                // Dob is always NULL, followed by the language id and wsGNat for the country of
                // residence.
                HValues.Append("NULL" + ",'" + sLanguage + "','" + wsGNat + "',");

                // Here the flags need K2_IND to equal 1, while the update path accepts any K2_IND
                // other than 2. Charged service still wins over plain service, and each chosen
                // flag adds its column and value together.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND == 1)
                {
                    if (wsPkChrg)
                    {
                        HText.Append("A5_IND,");
                        HValues.Append("'1',");
                    }
                    else if (wsPkup)
                    {
                        HText.Append("A5_IND,");
                        HValues.Append("'2',");
                    }
                    if (wsDpChrg)
                    {
                        HText.Append("A1_IND,");
                        HValues.Append("'1',");
                    }
                    else if (wsDrop)
                    {
                        HText.Append("A1_IND,");
                        HValues.Append("'2',");
                    }
                }

                // C8_ID is listed only when J2_IND is 1, taking strBkPmsId unquoted or NULL.
                if (J2_IND == 1)
                {
                    HText.Append("C8_ID,");
                    if (strBkPmsId != "")
                        HValues.Append("" + strBkPmsId + "" + ",");
                    else
                        HValues.Append("NULL,");
                }

                // These six columns match the six values that follow: location id, tentative
                // arrival date or NULL, two NULLs, user, and revenue time.
                HText.Append("Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,");
                HValues.Append("'" + wsCrLid.Trim() + "'" + ",");

                if (TentativeInd.ToUpper().Trim() == "TENTATIVE")
                    HValues.Append("'" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.dtmDisplay) + "',");
                else
                    HValues.Append("NULL,");

                HValues.Append("NULL,NULL" + ",");
                HValues.Append("'" + CRSUserID + "'" + "," + strRevenueDate + ",");

                // These 21 columns are filled in order by the guest status value through the
                // closing SH_IND and A3_NO pair.
                HText.Append("Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,");
                HText.Append("Trv_Agent_Id,Rm_Blk_No,");
                HText.Append("Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ");

                if (wsGuestSta.Trim() != "")
                    HValues.Append("'" + wsGuestSta.Trim() + "',");
                else
                    HValues.Append("NULL,");


                if (wschannel.Trim() != "")
                    HValues.Append("'" + wschannel.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsvoucherNo.Trim() != "")
                    HValues.Append("LEFT('" + wsvoucherNo + "',80),");
                else
                    HValues.Append("NULL,");

                // O_Nm becomes NULL for a blank reference here, while the update path stores the
                // empty string.
                if (wsRefNo.Trim() != "")
                    HValues.Append("LEFT('" + wsRefNo + "',40),");
                else
                    HValues.Append("NULL,");

                if (wsProm.Trim() != "")
                    HValues.Append("LEFT('" + wsProm + "',100),");
                else
                    HValues.Append("NULL,");

                if (wsRtFix != 0)
                    HValues.Append("NULL,");
                else
                    HValues.Append("1,");

                if (wsResMode.Trim() != "")
                    HValues.Append("'" + wsResMode.Trim() + "',");
                else
                    HValues.Append("NULL,");

                // Travel agent and block number become NULL when empty or zero.
                if (strTravPmsId.Trim() != "")
                    HValues.Append("'" + strTravPmsId.Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (VBLKNO != 0)
                    HValues.Append("" + VBLKNO + "" + ",");
                else
                    HValues.Append("NULL,");

                // Foreign-currency tariff and extra amounts are written as bare numbers, zero
                // included.
                HValues.Append("" + wsTramt_f + "" + ",");
                HValues.Append("" + wsEaamt_f + "" + ",");
                HValues.Append("" + wsEcam1_f + "" + ",");

                if (wsSourceID.Trim() != "")
                    HValues.Append("'" + wsSourceID.Trim() + "'" + ",");
                else
                    HValues.Append("NULL,");

                // BS is always NULL on insert, matching the update path.
                HValues.Append("NULL,");

                if (wsTrdty.Trim() != "")
                {
                    HValues.Append("'" + wsTrdty.Trim() + "',");
                }
                else
                {
                    HValues.Append("NULL,");
                }

                if (wsDisFood != 0)
                    HValues.Append("" + wsDisFood + "" + ",");
                else
                    HValues.Append("NULL,");

                if (wsCrDR_A != 0)
                    HValues.Append("" + wsCrDR_A + "" + ",");
                else
                    HValues.Append("NULL,");

                if (wsCrDR_D.Trim() != "")
                    HValues.Append("'" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.dtmDisplay).Trim() + "',");
                else
                    HValues.Append("NULL,");

                if (wsCmpl_Rem.Trim() != "")
                    HValues.Append("LEFT('" + wsCmpl_Rem + "',20),");
                else
                    HValues.Append("NULL,");

                // This closes the fixed value list without a trailing comma; every later column
                // and value is added with a leading comma.
                if (wsSharer != "")
                {
                    HValues.Append("" + wsSharer + ",NULL");
                }
                else
                {
                    HValues.Append("NULL" + "," + "NULL");
                }

                // The plan amount columns use the same fields as the update path.
                HText.Append(",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F");
                HValues.Append("," + wsPlnAmt + "," + wsPlnAmt_f + "," + wsPcam1 + "," + wsPcam1_f);


                HText.Append(",A3_1");
                HValues.Append(",NULL");



                // C5_ID is filled only when wsC5Id equals 1, and K_IND stores the field's own
                // non-zero value. The update path writes 1 for any non-zero value of either.
                HText.Append(",C5_ID");
                if (wsC5Id == 1)
                    HValues.Append("," + wsC5Id + "");
                else
                    HValues.Append(",NULL");

                HText.Append(",K_IND");
                if (wsK_Ind != 0)
                    HValues.Append("," + wsK_Ind + "");
                else
                    HValues.Append(",NULL");

                // Check-in text has its newlines widened and is cut to 300 characters; empty text
                // gives NULL.
                HText.Append(",H2_NM");
                if (wsCheckin != "")
                    HValues.Append(",LEFT('" + wsCheckin.Replace("\n", "\r\n") + "',300)");
                else
                    HValues.Append(",NULL");

                // This appends two columns; the next two if-chains supply REM2 then PS_NAR, with
                // the same priority order as the update path.
                HText.Append(",REM2,PS_NAR");
                if (wsRemr3.Trim() != "")
                    HValues.Append(",LEFT('" + wsRemr3.Replace("\n", "\r\n") + "',240)");
                else if (wsFoIns.Trim() != "")
                    HValues.Append(",LEFT('" + wsFoIns.Replace("\n", "\r\n") + "',240)");
                else
                    HValues.Append(",NULL");


                if (wsVstSts.Trim() != "")
                {
                    HValues.Append(",'" + wsVstSts.Replace("\n", "\r\n") + "'");
                }
                else if (wsPsNar != "")
                {
                    HValues.Append(",'" + wsPsNar + "'");
                }
                else
                {
                    HValues.Append(",NULL");
                }

                // The group-leader, visit-purpose, tax, bill-number and UPLN columns are listed
                // only when they have a value, so the insert never mentions them otherwise.
                if (wsGr_Ldr == 1)
                {
                    HText.Append(",C4_ID");
                    HValues.Append(",1");
                }

                if (wsVisitPurpose != "")
                {
                    HText.Append(",H1_ID");
                    HValues.Append(",'" + wsVisitPurpose + "'");
                }

                if (wsGTax != "")
                {
                    HText.Append(",DYN1");
                    HValues.Append(",'" + wsGTax + "'");
                }

                if (wsPBillNo != "")
                {
                    HText.Append(",DYN1_ID");
                    HValues.Append(",'" + wsPBillNo + "'");
                }

                if (wsUPLN != "")
                {
                    HText.Append(",UPLN");
                    HValues.Append(",'" + wsUPLN + "'");
                }

                // AT1_DT, E_D and RATE_CLASS_TYPE are always listed, with NULL when their input is
                // empty.
                if (wsAt1Dt != "")
                {
                    HText.Append(",AT1_DT");
                    HValues.Append(",'" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.dtmDisplay, true) + "'");
                }
                else
                {
                    HText.Append(",AT1_DT");
                    HValues.Append(",NULL");
                }

                if (wsED != "")
                {
                    HText.Append(",E_D");
                    HValues.Append(",'" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.dtmDisplay, true) + "'");
                }
                else
                {
                    HText.Append(",E_D");
                    HValues.Append(",NULL");
                }

                if (wsRTCLS.Trim() != "")
                {
                    HText.Append(",RATE_CLASS_TYPE");
                    HValues.Append(",'" + wsRTCLS + "'");
                }
                else
                {
                    HText.Append(",RATE_CLASS_TYPE");
                    HValues.Append(",NULL");
                }

                // A channel reservation id is stored in O_NM_LINE. The edit path's existence check
                // filters on that same column.
                if (crChmgrResId != null && crChmgrResId != "")
                {
                    HText.Append(",O_NM_LINE");
                    HValues.Append(",'" + crChmgrResId + "'");
                }

                // A TARFIXIND of 2 adds TAR_FIX_IND with the value 1; any other value leaves the
                // column out.
                if (TARFIXIND == 2)
                {
                    HText.Append(",TAR_FIX_IND");
                    HValues.Append(",1");
                }

                // On failure, the error message and the full statement text are logged before the
                // exception is replaced.
                try
                {
                    strSql = "Insert into Fo_Reserve (" + HText + ") values(" + HValues + ")";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();
                }
                catch (Exception Ex)
                {
                    try
                    {
                        ClsDataBaseLog clsDBlog = new ClsDataBaseLog();
                        clsDBlog.fnCreateLogtoDB(Ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                        clsDBlog.fnCreateLogtoDB(strSql, crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex) { }

                    // wsPmEno is reset before the generic exception so that this field no longer
                    // carries the number of a reservation that was not inserted.
                    wsPmEno = 0;
                    throw new Exception("Reservation error");
                }
            }

            // Block handling runs only when the booking names a room block and a travel agent id
            // is present.
            if (VBLKNO != 0)
            {
                string strBlkRmTy = "";

                // Computes the last occupied night. For an arrival on day 10 and departure on day
                // 13 of the same month, the span is 3 days and chkDateSt becomes day 12; a
                // same-day stay keeps the departure date.
                DateTime chkDateSt = wsInit.csDate.wFormatDate(wsDdt);
                DateTime chkDateAt = wsInit.csDate.wFormatDate(wsAdt);
                TimeSpan chkSpan = chkDateSt.Subtract(chkDateAt);
                int chkNight1 = chkSpan.Days;

                if (chkNight1 != 0)
                    chkDateSt = chkDateSt.AddDays(-1);

                strSql = string.Empty;
                strCallP = string.Empty;

                if (strTravPmsId != "")
                {
                    // With wsBlkAdj 0, the block type is read from Fo_Rm_Blk; any other value
                    // takes the fnChkBlkPos route in the else branch.
                    if (wsBlkAdj == 0)
                    {
                        // A flexible room type, when given, is used as the block's room type
                        // instead of the booked one.
                        if (wsFlxiRmTy != "")
                        {
                            strBlkRmTy = wsFlxiRmTy;
                        }
                        else
                        {
                            strBlkRmTy = wsRmty;
                        }

                        // Matches active blocks of type 1 to 4 for this agent, room type and
                        // number whose date range covers the whole stay up to the last night.
                        strSql = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk (NOLOCK) " +
                        " Where " +
                        " Company_Id   = '" + crCompanyID + "' " +
                        " And Room_Ty_Id   = '" + strBlkRmTy + "' " +
                        " And Trv_Agent_Id = '" + strTravPmsId.Trim() + "' " +
                        " And Status_Ind   = 1 " +
                        " And Rm_Blk_No   = " + VBLKNO + "" +
                        " And ('" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.dtmDisplay) + "'>= Fr_Dt " +
                        "      And '" + wsInit.csDate.wFormatDate(chkDateSt, wsInit.csDate.wDateFormat.dtmDisplay) + "' <=To_Dt )" +
                        " And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                        cmdTran.CommandText = strSql;
                        dsTTran = new DataSet();
                        fillTrfRms = new SqlDataAdapter(cmdTran);
                        fillTrfRms.Fill(dsTTran);
                        // Each matching row overwrites strCallP, so the branches after the loop
                        // act on the Blk_Type of the last row. With no rows, strCallP stays empty
                        // and only the first FO_ROOM_POS delete below runs.
                        for (intTLO = 0; intTLO < dsTTran.Tables[0].Rows.Count; intTLO++)
                        {
                            strCallP = dsTTran.Tables[0].Rows[intTLO]["Blk_Type"].ToString().Trim();
                            // Sums block rooms per date and room type across the stay. An edit of
                            // type "E" leaves out this reservation's own entries.
                            strSql = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id " +
                                " From Fo_Rm_Blk_Pos (NOLOCK) " +
                                " Where " +
                                " Company_Id     = '" + crCompanyID + "' " +
                                " And Room_Ty_Id = '" + dsTTran.Tables[0].Rows[intTLO]["Room_Ty_Id"].ToString().Trim() + "' " +
                                " And Rm_Blk_No  = " + dsTTran.Tables[0].Rows[intTLO]["Rm_Blk_No"].ToString().Trim() + "" +
                                "   And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.dtmDisplay) + "'" +
                                "   And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(chkDateSt, wsInit.csDate.wDateFormat.dtmDisplay) + "') ";
                            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                                strSql += " And Res_No<>" + wsPmrno + "";
                            strSql += " Group By Status_Dt, Room_Ty_Id " +
                                " Order By Room_Ty_Id, Status_Dt ";

                            cmdTran.CommandText = strSql;
                            dsHdTran = new DataSet();
                            fillBillRP = new SqlDataAdapter(cmdTran);
                            fillBillRP.Fill(dsHdTran);
                            temp = 0; temp1 = 0;
                            temp2 = 0; temp3 = 0; resProStyle = "";
                            SqlDataAdapter daHeader = new SqlDataAdapter(); DataSet dsHeader = new DataSet(); string GetAC = "";
                            // An availability check runs only when wsCrcby is "IRS".
                            if (wsCrcby == "IRS")
                            {
                                resProStyle = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL (NOLOCK) " +
                                    " WHERE COMPANY_ID='" + crCompanyID.Trim() + "'";
                                cmdTran.CommandText = resProStyle;
                                daHeader = new SqlDataAdapter(cmdTran);
                                daHeader.Fill(dsHeader);
                                if (dsHeader.Tables[0].Rows.Count != 0)
                                {
                                    GetAC = dsHeader.Tables[0].Rows[0]["N6_IND"].ToString();
                                }

                                // temp1 is the room type's total rooms; temp2 below is its
                                // occupied count on the arrival date.
                                resProStyle = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE (NOLOCK) " +
                                    " WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + dsTTran.Tables[0].Rows[intTLO]["Room_Ty_Id"].ToString().Trim() + "'";
                                cmdTran.CommandText = resProStyle;
                                temp1 = Convert.ToInt32(cmdTran.ExecuteScalar());
                                resProStyle = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS (NOLOCK) " +
                                    " WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + dsTTran.Tables[0].Rows[intTLO]["Room_Ty_Id"].ToString().Trim() + "'" +
                                    " AND STATUS_DT='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.dtmDisplay) + "'";
                                // When N6_IND is "1", status R rows are counted only when A_IND is
                                // 1; otherwise all A, M, B and R rows are counted.
                                if (GetAC == "1")
                                    resProStyle += " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))"; else resProStyle += " AND STATUS_IND IN ('A','M','B','R')";
                                if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                                    resProStyle += " And Room_Reserve_No<>" + wsPmrno + "";
                                resProStyle += " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                                cmdTran.CommandText = resProStyle;
                                temp2 = Convert.ToInt32(cmdTran.ExecuteScalar());

                                // For each date with a block sum, the booking is refused when
                                // total rooms minus occupied rooms is zero or less and vUsrBlkPrv
                                // is 0; a non-zero vUsrBlkPrv lets it continue.
                                for (temp = 0; temp < dsHdTran.Tables[0].Rows.Count; temp++)
                                {
                                    if (dsHdTran.Tables[0].Rows[temp]["Rooms"].ToString() != "")
                                    {
                                        temp3 = Convert.ToInt32(dsHdTran.Tables[0].Rows[temp]["Rooms"].ToString());
                                        temp4 = temp1 - temp2;
                                        if (temp4 <= 0)
                                            if (vUsrBlkPrv == 0) throw new Exception("Block Rooms not available");
                                    }
                                }
                            }
                        }

                        // Removes this reservation's earlier Trn_Ind 6 positions for the block so
                        // that rebuilding them does not count the rooms twice.
                        resProStyle = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + crCompanyID + "'" +
                            "  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + "" +
                            "  And Trn_Ind         = 6 ";
                        cmdTran.CommandText = resProStyle;
                        cmdTran.ExecuteNonQuery();

                        if (strCallP == "1")
                        {
                            resProStyle = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + crCompanyID + "'" +
                                "  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + "" +
                                "  And Trn_Ind         = 6 ";
                            cmdTran.CommandText = resProStyle;
                            cmdTran.ExecuteNonQuery();

                            // For block type 1, earlier TRN_TYPE 2 block positions for this
                            // reservation are cleared before being rebuilt.
                            resProStyle = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'" +
                                "  AND  TRN_TYPE   = 2  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno + "";
                            cmdTran.CommandText = resProStyle;
                            cmdTran.ExecuteNonQuery();

                            // Block type 1 first records the rooms against the block, using the
                            // reservation stock type, and throws if that fails.
                            intCurCall = (int)clsCommonData.wStockTran.eStockTranReservation;
                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                Convert.ToInt16(wsRms), strBlkRmTy.Trim(), wsPmrno.ToString(), VBLKNO, intCurCall.ToString(),
                                Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }

                            try
                            {
                                // The reverse entry passes the room count negated; for example, 2
                                // rooms become -2. A false result or an exception here is caught
                                // by the surrounding catch and does not stop the save.
                                int intRevRms = Convert.ToInt16(wsRms) * -1;
                                if (!objCmnData.fnFORoomPosCreateAgnstBlkReverseEntry(crCompanyID.Trim(), "A",
                                    wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                    Convert.ToInt16(intRevRms), strBlkRmTy.Trim(), wsPmrno.ToString(), VBLKNO,
                                    "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat),
                                    cmdTran, VBLKNO, crConString))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                            }
                            catch (Exception ex) { }
                        }
                        else if (strCallP == "2")
                        {
                            // Block type 2 clears TRN_TYPE 2, 3 and 4 entries, rebuilds room
                            // positions against the block and then the block positions. Each step
                            // throws on failure.
                            resProStyle = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'" +
                                "  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno + "";
                            cmdTran.CommandText = resProStyle;
                            cmdTran.ExecuteNonQuery();

                            if (!objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B",
                                wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                Convert.ToInt16(wsRms), strBlkRmTy.Trim(), wsPmrno.ToString(), VBLKNO,
                                "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat),
                                cmdTran, crConString))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }
                            // The block position uses the flexible stock type when a flexible room
                            // type was given, and the reservation type otherwise.
                            intCurCall = (int)clsCommonData.wStockTran.eStockTranReservation;
                            if (wsFlxiRmTy != "") intCurCall = (int)clsCommonData.wStockTran.eStockTranFlxi;
                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                Convert.ToInt16(wsRms), strBlkRmTy.Trim(), wsPmrno.ToString(), VBLKNO, intCurCall.ToString(),
                                Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (strCallP == "3" || strCallP == "4")
                        {
                            // Block types 3 and 4 clear TRN_TYPE 2, 3 and 6 entries and only
                            // rebuild block positions, using the flexible-room stock type or the
                            // flexible type.
                            resProStyle = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'" +
                                "  AND  TRN_TYPE IN(2,3,6) AND RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno + "";
                            cmdTran.CommandText = resProStyle;
                            cmdTran.ExecuteNonQuery();


                            intCurCall = (int)clsCommonData.wStockTran.eStockTranResFlxiRoom;
                            if (wsFlxiRmTy != "") intCurCall = (int)clsCommonData.wStockTran.eStockTranFlxi;
                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                            Convert.ToInt16(wsRms), strBlkRmTy.Trim(), wsPmrno.ToString(), VBLKNO, intCurCall.ToString(),
                            Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                    }
                    else
                    {
                        // fnChkBlkPos receives the request type, rooms, dates, flexible type and
                        // override flag; the table it returns is handed to every
                        // fnRoomBlockPosCreate call in this loop.
                        DataTable figchkblk = fnChkBlkPos(crCompanyID, wsReqTy, strTravPmsId, VBLKNO, wsRmty, wsAdt, wsDdt, wsFlxiRmTy, vUsrBlkPrv, Convert.ToInt32(wsRms), wsOvrBlkBk, cmdTran);
                        // Runs one pass for the booked room type with block type "2". When a
                        // flexible room type exists, it runs a second pass for that type with
                        // block type "3".
                        for (int i = 0; i < (wsFlxiRmTy != "" ? 2 : 1); i++)
                        {
                            if (i == 1)
                            {
                                strCallP = "3";
                                strSql = wsFlxiRmTy;
                            }
                            else
                            {
                                strCallP = "2";
                                strSql = wsRmty;
                            }

                            resProStyle = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + crCompanyID + "'" +
                                "  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + "" +
                                "  And Trn_Ind         = 6 ";
                            cmdTran.CommandText = resProStyle;
                            // The FO_ROOM_POS delete runs only on the first pass, so the second
                            // pass does not wipe the positions the first pass just created.
                            if (i == 0) cmdTran.ExecuteNonQuery();

                            if (strCallP == "1")
                            {
                                resProStyle = " DELETE FROM FO_RM_BLK_POS WHERE COMPANY_ID = '" + crCompanyID + "' AND TRN_TYPE=2 AND RM_BLK_NO  = " + VBLKNO + "  AND RES_NO     = " + wsPmrno + "";
                                cmdTran.CommandText = resProStyle;
                                cmdTran.ExecuteNonQuery();
                                if (!objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B",
                                    wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                    Convert.ToInt16(wsRms), strSql.Trim(), wsPmrno.ToString(), VBLKNO,
                                    "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat),
                                    cmdTran, crConString))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                                intCurCall = (int)clsCommonData.wStockTran.eStockTranReservation;
                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                    Convert.ToInt16(wsRms), strSql.Trim(), wsPmrno.ToString(), VBLKNO, intCurCall.ToString(),
                                    Convert.ToString(wsStat), figchkblk, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (strCallP == "2")
                            {
                                // The booked room type's pass clears TRN_TYPE 2, 3 and 4, then
                                // rebuilds room positions and block positions against the block,
                                // throwing on either failure.
                                resProStyle = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'" +
                                    "  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno + "";
                                cmdTran.CommandText = resProStyle;
                                cmdTran.ExecuteNonQuery();
                                if (!objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B",
                                    wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                    Convert.ToInt16(wsRms), strSql.Trim(), wsPmrno.ToString(), VBLKNO,
                                    "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat),
                                    cmdTran, crConString))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                                intCurCall = (int)clsCommonData.wStockTran.eStockTranReservation;
                                if (i == 1) intCurCall = (int)clsCommonData.wStockTran.eStockTranFlxi;
                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                    Convert.ToInt16(wsRms), strSql.Trim(), wsPmrno.ToString(), VBLKNO, intCurCall.ToString(),
                                    Convert.ToString(wsStat), figchkblk, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (strCallP == "3" || strCallP == "4")
                            {
                                // The flexible pass clears only TRN_TYPE 6 entries and records the
                                // block position with the flexible stock type.
                                resProStyle = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + crCompanyID + "'" +
                                    "  AND  TRN_TYPE   = 6  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno + "";
                                cmdTran.CommandText = resProStyle;
                                cmdTran.ExecuteNonQuery();

                                intCurCall = (int)clsCommonData.wStockTran.eStockTranResFlxiRoom;
                                if (wsFlxiRmTy != "") intCurCall = (int)clsCommonData.wStockTran.eStockTranFlxi;
                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                Convert.ToInt16(wsRms), strSql.Trim(), wsPmrno.ToString(), VBLKNO, intCurCall.ToString(),
                                Convert.ToString(wsStat), figchkblk, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                        }

                    }
                }

            }

            // The child-rate row is replaced rather than updated, keyed on company and R_No
            // holding the reservation number.
            resProStyle = " Delete From Fo_Reserve_C Where Company_ID  = '" + crCompanyID.Trim() + "'And R_No = " + wsPmrno + "";
            cmdTran.CommandText = resProStyle;
            cmdTran.ExecuteNonQuery();

            // Stores the second and third child-band extra and plan amounts in both currencies,
            // all quoted as strings.
            resProStyle = "insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F) values ('" + crCompanyID.ToString() + "','" + wsPmrno + "','" + wsEcam2 + "','" + wsEcam3 + "','" + wsEcam2_f + "','" + wsEcam3_f + "','" + wsPcam2 + "','" + wsPcam3 + "','" + wsPcam2_f + "','" + wsPcam3_f + "')";
            cmdTran.CommandText = resProStyle;
            cmdTran.ExecuteNonQuery();


            // icnt counts rows gathered for the current batch, and inQry holds their accumulated
            // insert text.
            int icnt = 0; string sqlText = ""; Hashtable htb = null; string inQry = ""; DateTime xs;


            // An empty tariff log writes no nightly rows and, on edit, neither archives nor
            // deletes the existing ones.
            if (_dtTrfLog.Rows.Count > 0)
            {
                for (fillChk = 0; fillChk <= _dtTrfLog.Rows.Count - 1; fillChk++)
                {
                    wsRS_IND = 0;
                    // Each log row's ArriveDt becomes T_DT in yyyy-MM-dd form.
                    xs = Convert.ToDateTime(_dtTrfLog.Rows[fillChk]["ArriveDt"]);
                    wsTDate = xs.ToString("yyyy-MM-dd");
                    wsTRtty = crRateCode;
                    // A blank TarifAmt leaves wsCTTa1 at the previous row's value, or at whatever
                    // it held before the loop for the first row.
                    if (_dtTrfLog.Rows[fillChk]["TarifAmt"].ToString().Trim() != "")
                        wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[fillChk]["TarifAmt"].ToString().Trim());

                    // Positive amounts are rounded to two places; for example, 1234.567 becomes
                    // 1234.57. The same amount fills all four tariff fields.
                    if (wsCTTa1 > 0)
                        wsCTTa1 = Math.Round(wsCTTa1, 2);
                    wsCTTa2 = wsCTTa1;
                    wsCTTa3 = wsCTTa1;
                    wsCTTa4 = wsCTTa1;
                    // The -1 values sit below the > 0 tests further down, so the child, discount,
                    // adult and child-extra columns are left out of each row while they stay at
                    // -1.
                    wsCTEcAmt1 = -1;
                    wsCTEcAmt2 = -1;
                    wsCTEcAmt3 = -1;
                    wsCTRtTyn = crRateCode;

                    //Updates for table(AAFO0M0018)
                    wsTrfDPER = -1;
                    wsTrfDAMT = -1;

                    // updates to AAFO0M0731
                    wsETEaAmt = -1;
                    wsETEcAmt1 = -1;
                    wsETEcAmt2 = -1;
                    wsETEcAmt3 = -1;
                    wsRS_IND = 0;
                    wsTERmTy = crRoomType;

                    strSql = string.Empty;
                    // On an edit request, the first log row triggers a one-time archive of the
                    // existing nightly rows and then their removal, so the loop can insert a fresh
                    // set.
                    if (wsReqTy == (int)clsCommonData.wResType.eResEdit)
                    {
                        if (fillChk == 0)
                        {
                            // The archive copies every AAFO0M0018 row for the reservation into
                            // AAFO0M0731, stamping AMN_BY and AMN_DT. S_N is one more than the
                            // highest S_N already stored for the reservation, or 1 when none
                            // exists.
                            strChr = "INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS," +
                            " R_TY,RM_TY,T_PX,C_ID,A_DT,D_DT,U_DT,U_BY,C_BY,C_DT," +
                            " A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND," +
                            " RT_T,R_T,P_I," +
                            " A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND)" +
                            " SELECT '" + crCompanyID + "' ," +
                            " 'R'," +
                            "" + wsPmrno + "" +
                            " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END" +
                            " FROM AAFO0M0731 WHERE COMPANY_ID='" + crCompanyID + "' AND  R_NO=" + wsPmrno + ") AS S_N," +
                            " T_DT," +
                            " '" + CRSUserID + "'," +
                            " " + strRevenueDate + "," +
                            " NULL," +
                            " R_TY," +
                            " RM_TY," +
                            " T_PX," +
                            " C_ID," +
                            " A_DT, " +
                            " D_DT," +
                            " U_DT," +
                            " U_BY," +
                            " C_BY," +
                            " C_DT," +
                            " A_IND," +
                            " T_TR," +
                            " T_TR2," +
                            " T_TR3," +
                            " T_TR4," +
                            " T_C1," +
                            " T_C2," +
                            " T_C3," +
                            " T_EA," +
                            " B_IND," +
                            " RT_T," +
                            " R_T," +
                            " P_I," +
                            " A_P," +
                            " C1_P," +
                            " C2_P," +
                            " C3_P," +
                            " R_N," +
                            " R_TM," +
                            " Z_IND," +
                            " Y_IND," +
                            " X_IND," +
                            " D_P," +
                            " D_A," +
                            " D_R," +
                            " D_TY," +
                            " M_SG," +
                            " B_SR," +
                            " F_ID," +
                            " CMP_ID," +
                            " TRV_ID," +
                            " ADL," +
                            " CHD1," +
                            " CHD2," +
                            " CHD3," +
                            " RS_IND" +
                            " FROM AAFO0M0018 WHERE COMPANY_ID='" + crCompanyID + "' AND R_NO=" + wsPmrno + "";

                            cmdTran.CommandText = strChr;
                            cmdTran.ExecuteNonQuery();

                            strSql = "";
                            // The delete must follow the archive copy; reversed, there would be
                            // nothing left to archive.
                            strSql = "Delete from AAFO0M0018 where COMPANY_ID='" + crCompanyID + "' and R_NO=" + wsPmrno + ""; //delete for inserting multi rows..
                            cmdTran.CommandText = strSql;
                            cmdTran.ExecuteNonQuery();
                        }
                    }

                    // The revenue-time expression is evaluated once per row, and the result fills
                    // both U_DT and C_DT.
                    cmdTran.CommandText = "SELECT " + strRevenueDate + "";
                    strSql = Convert.ToString(cmdTran.ExecuteScalar());

                    icnt++;
                    // A new table per row holds column-value pairs; the arrival and departure
                    // dates are those of the whole stay, repeated on every nightly row.
                    htb = new Hashtable();
                    htb.Add("COMPANY_ID", crCompanyID);
                    htb.Add("#R_NO", wsPmrno);
                    htb.Add("T_DT", wsTDate);
                    htb.Add("R_TY", wsTRtty);
                    htb.Add("RM_TY", wsRmty);
                    htb.Add("#T_PX", intTotall);
                    htb.Add("C_ID", wsCurid);
                    htb.Add("A_DT", wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.dtmDisplay));
                    htb.Add("D_DT", wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.dtmDisplay));
                    htb.Add("U_DT", strSql);
                    htb.Add("U_BY", CRSUserID);
                    htb.Add("C_BY", CRSUserID);
                    htb.Add("C_DT", strSql);

                    htb.Add("#T_TR", wsCTTa1);
                    htb.Add("#T_TR2", wsCTTa2);
                    htb.Add("#T_TR3", wsCTTa3);
                    htb.Add("#T_TR4", wsCTTa4);
                    if (wsCTEcAmt1 > 0)
                        htb.Add("#T_C1", wsCTEcAmt1);
                    if (wsCTEcAmt2 > 0)
                        htb.Add("#T_C2", wsCTEcAmt2);
                    if (wsCTEcAmt3 > 0)
                        htb.Add("#T_C3", wsCTEcAmt3);
                    htb.Add("#T_EA", wsCTEaAmt);

                    htb.Add("RT_T", wsCTRtTyn);
                    if (wsTrfDPER > 0)
                        htb.Add("#D_P", wsTrfDPER);

                    if (wsTrfDAMT > 0)
                        htb.Add("#D_A", wsTrfDAMT);

                    htb.Add("D_R", wsTrfDRES);
                    htb.Add("D_TY", wsTrfDTY);
                    htb.Add("CMP_ID", wsETECmpId);
                    htb.Add("TRV_ID", wsETETrvId);
                    if (wsETEaAmt > 0)
                        htb.Add("#ADL", wsETEaAmt);
                    if (wsETEcAmt1 > 0)
                        htb.Add("#CHD1", wsETEcAmt1);
                    if (wsETEcAmt2 > 0)
                        htb.Add("#CHD2", wsETEcAmt2);
                    if (wsETEcAmt3 > 0)
                        htb.Add("#CHD3", wsETEcAmt3);
                    if (wsRS_IND > 0)
                        htb.Add("#RS_IND", wsRS_IND);
                    // The returned text is passed back on the next call, so inQry accumulates rows
                    // until the batch runs.
                    inQry = clsCommonData.Insert_DataBulk("AAFO0M0018", htb, inQry);

                    // Runs the gathered inserts every 100 rows and after the last row. For
                    // example, 250 rows run as batches of 100, 100 and 50.
                    if (icnt == 100 || _dtTrfLog.Rows.Count - 1 == fillChk)
                    {
                        sqlText = "";
                        sqlText = inQry + ";";
                        if (sqlText != "")
                        {
                            cmdTran.CommandText = sqlText;
                            cmdTran.ExecuteNonQuery();
                        }
                        icnt = 0; inQry = "";
                    }

                }
            }

            // When packages apply, this reservation's existing package lines are removed before
            // being rebuilt.
            if (wsDisFood == 1)
            {
                resProStyle = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + crCompanyID.Trim() + "' and R_NO=" + wsPmrno + "";
                cmdTran.CommandText = resProStyle;
                cmdTran.ExecuteNonQuery();
            }

            if (wsDisFood == 1)
            {
                dValue = "";
                // Builds a compact date key from the arrival date. Whichever order IsDBool gives,
                // the key has a two-digit year, then month, then day when IsTrfYrAppl is set (for
                // example "240305"), or month and day alone (for example "0305") when it is not.
                fdpExpSplitTemp = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                if (fdpExpSplitTemp[2].Length > 2) fdpExpSplitTemp[2] = fdpExpSplitTemp[2].Substring(2, 2);
                if (fdpExpSplitTemp[0].Length == 1) fdpExpSplitTemp[0] = "0" + fdpExpSplitTemp[0];
                if (fdpExpSplitTemp[1].Length == 1) fdpExpSplitTemp[1] = "0" + fdpExpSplitTemp[1];
                if (IsTrfYrAppl)
                {
                    if (IsDBool)
                        dValue = fdpExpSplitTemp[2] + fdpExpSplitTemp[1] + fdpExpSplitTemp[0];
                    else
                        dValue = fdpExpSplitTemp[2] + fdpExpSplitTemp[0] + fdpExpSplitTemp[1];
                }
                else
                {
                    if (IsDBool)
                        dValue = fdpExpSplitTemp[1] + fdpExpSplitTemp[0];
                    else
                        dValue = fdpExpSplitTemp[0] + fdpExpSplitTemp[1];
                }

                // Finds the package id list for this currency, room type, optional rate code and
                // date key. An empty result leaves the package lines deleted with none added.
                queryTrf = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF (NOLOCK) WHERE  COMPANY_ID='" + crCompanyID + "' AND CURRENCY_ID ='" + crCurrency.Trim() + "' AND ROOM_TY_ID ='" + crRoomType.Trim() + "' ";
                if (crRateCode != null)
                    queryTrf += " AND RATE_TY_ID ='" + crRateCode.Trim() + "'";
                queryTrf += " AND '" + dValue + "' >= FROM_DT AND '" + dValue + "' <= TO_DT ";
                cmdTran.CommandText = queryTrf;
                expPkg = Convert.ToString(cmdTran.ExecuteScalar());

                // The PK_ID value is treated as a comma-separated list of package ids.
                if (expPkg != "")
                {
                    expSplitTemp = expPkg.Split(',');
                    // Loads type 1 package items from AAFO0M0120 and type 2 outlet revenues,
                    // ordered by type then sequence; the reader is fully loaded into dtRtCream
                    // before any insert runs.
                    crSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3,  C_UR,IT_ID,IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY,  CONVERT(DECIMAL(9,2),RT_A) AS RT_A , CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 ,  CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND  FROM AAFO0M0120 (NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "'" +
                        "  UNION ALL  SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, NULL, NULL, REVENUE_NM  AS NAME, ISNULL(NULL,0)AS B_IND, NULL, NULL,  NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C   WHERE A.COMPANY_ID ='" + crCompanyID + "'" +
                        " AND   A.COMPANY_ID=B.COMPANY_ID AND  A.REVENUE_ID= B.REVENUE_ID AND  A.COMPANY_ID=C.COMPANY_ID AND  A.OUTLET_ID= C.OUTLET_ID AND   A.OUTLET_ID <> 'AL' ORDER BY TYPE, SEQ_NO ";
                    dtRtCream = new DataTable();
                    cmdTran.CommandText = crSql;
                    drRtCream = cmdTran.ExecuteReader();
                    dtRtCream.Load(drRtCream);

                    // cntCream numbers the inserted lines from 1 and supplies both S_NO and SR_NO.
                    cntCream = 1;
                    expIndB = 0;
                    expIndC = 0;
                    expCrCa = "";
                    strRev = "";
                    strOutlet = "";
                    cc1 = "";
                    expPkgCode = "";
                    cc2 = "";
                    // Each package id is compared with every catalogue row, and an insert is made
                    // for each row whose ID1 equals it; ids are handled in list order.
                    for (ictr = 0; ictr < expSplitTemp.Length; ictr++)
                    {
                        foreach (DataRow drPkg in dtRtCream.Rows)
                        {
                            if (expSplitTemp[ictr].Trim() != "")
                            {
                                strchk = drPkg["TYPE"].ToString().Trim();
                                if (expSplitTemp[ictr] == drPkg["ID1"].ToString().Trim())
                                {
                                    advAmt = "0";
                                    // A type 1 match writes P with its package code and item id.
                                    // Any other type writes R with revenue and outlet ids.
                                    if (strchk == "1")
                                    {
                                        expCrCa = "P";
                                        expPkgCode = drPkg["ID1"].ToString().Trim();
                                        if (drPkg["IT_ID"].ToString().Trim() != "")
                                            cc2 = drPkg["IT_ID"].ToString().Trim();
                                        strRev = "";
                                        strOutlet = "";
                                    }
                                    else
                                    {
                                        expCrCa = "R";
                                        expPkgCode = "";
                                        cc2 = "";
                                        strRev = drPkg["ID3"].ToString().Trim();
                                        strOutlet = drPkg["ID2"].ToString().Trim();
                                    }
                                    expPkgName = drPkg["NAME"].ToString().Trim();
                                    // cc1 and cc2 change only when the row supplies a value, so a
                                    // blank C_UR or IT_ID reuses the previous matched row's value.
                                    if (drPkg["C_UR"].ToString().Trim() != "")
                                        cc1 = drPkg["C_UR"].ToString().Trim();

                                    hdLev1Ty = "";
                                    if (drPkg["CH_TY"] != null) hdLev1Ty = drPkg["CH_TY"].ToString().Trim();

                                    // A DBNull column is not null, but its text is empty, which is
                                    // then replaced by "0" before parsing; each rate is read the
                                    // same way.
                                    if (drPkg["RT_RM"] != null) advAmt = drPkg["RT_RM"].ToString().Trim();
                                    if (advAmt == "") advAmt = "0";
                                    expCrRtRm = Convert.ToDouble(advAmt);

                                    if (drPkg["RT_A"] != null) advAmt = drPkg["RT_A"].ToString().Trim();
                                    if (advAmt == "") advAmt = "0";
                                    expCrRtA = Convert.ToDouble(advAmt);

                                    if (drPkg["RT_C1"] != null) advAmt = drPkg["RT_C1"].ToString().Trim();
                                    if (advAmt == "") advAmt = "0";
                                    expCrRtC1 = Convert.ToDouble(advAmt);

                                    if (drPkg["RT_C2"] != null) advAmt = drPkg["RT_C2"].ToString().Trim();
                                    if (advAmt == "") advAmt = "0";
                                    expCrRtC2 = Convert.ToDouble(advAmt);

                                    if (drPkg["RT_C3"] != null) advAmt = drPkg["RT_C3"].ToString().Trim();
                                    if (advAmt == "") advAmt = "0";
                                    expCrRtC3 = Convert.ToDouble(advAmt);

                                    if (drPkg["B_IND"] != null) expIndB = Convert.ToInt16(drPkg["B_IND"].ToString().Trim());
                                    expIndC = Convert.ToInt16(drPkg["C_IND"].ToString().Trim());

                                    // The line spans the stay's arrival and departure dates
                                    // through GetDbDate, and single quotes in the item name are
                                    // doubled so the name stays inside its literal.
                                    crSql = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT, E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM ,RT_A ,RT_C1 ,RT_C2 ,RT_C3 , RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) VALUES('" + crCompanyID + "'," + wsPmrno + ", " + cntCream + ",";
                                    if (expPkgCode != "")
                                        crSql += "'" + expPkgCode + "' ,";
                                    else
                                        crSql += "NULL,";
                                    crSql += cntCream + ", '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) + "',  '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) + "',  1,NULL,'" + cc1 + "',1,'" + cc2 + "','" + expPkgName.Replace("'", "''") + "'," +
                                        expCrRtA + ", " + expCrRtC1 + ", " + expCrRtC2 + "," + expCrRtC3 + "," + expCrRtRm + ",'" + hdLev1Ty + "', " + expIndB + "," + expIndC + ",'" + expCrCa + "',";
                                    if (strRev != "")
                                        crSql += "'" + strRev + "' ,";
                                    else
                                        crSql += "NULL,";
                                    if (strOutlet != "")
                                        crSql += "'" + strOutlet + "',";
                                    else
                                        crSql += "NULL,";
                                    // U_BY here is crUser, not CRSUserID, and U_DT is the
                                    // revenue-time expression.
                                    crSql += "'" + crUser + "'," + strRevenueDate + ")";
                                    cmdTran.CommandText = crSql;
                                    tempCream1 = cmdTran.ExecuteNonQuery();
                                    crSql = "";
                                    cntCream++;
                                }
                            }
                        }
                    }
                }
            }

            // Clears this reservation's room positions before they are recreated; a false result
            // throws.
            if (!fnRoomPosDelete(crCompanyID.Trim(), "A", wsPmrno.ToString(), "1", "", cmdTran))
                throw new Exception("fnRoomPosDelete");

            // Only these three statuses recreate positions, differing in the argument after the
            // empty string: empty for confirmed, "1" for cancelled, "2" for tentative. Any other
            // status leaves the reservation with no positions.
            if (wsStat == (int)clsCommonData.eResStatus.eResConfirmed)
            {
                if (!objCmnData.fnRoomPosCreate(crCompanyID.Trim(), "A",
                    wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                    Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0,
                    "1", wsAtm.Trim(), wsDtm.Trim(), "", "", cmdTran, crConString))
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == (int)clsCommonData.eResStatus.eResCancelled)
            {
                if (!objCmnData.fnRoomPosCreate(crCompanyID.Trim(), "A",
                    wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                    Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0,
                    "1", wsAtm.Trim(), wsDtm.Trim(), "", "1", cmdTran, crConString))
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == (int)clsCommonData.eResStatus.eResTentative)
            {
                if (!objCmnData.fnRoomPosCreate(crCompanyID.Trim(), "A",
                    wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                    Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0,
                    "1", wsAtm.Trim(), wsDtm.Trim(), "", "2", cmdTran, crConString))
                    throw new Exception("fnRoomPosCreate");
            }

            // Fo_Reserve_Det rows for the reservation are deleted, and no new rows are written
            // here.
            resProStyle = " Delete From Fo_Reserve_Det Where Company_ID = '" + crCompanyID + "' And Reserve_No = " + wsPmrno + "";
            cmdTran.CommandText = resProStyle;
            cmdTran.ExecuteNonQuery();

            try
            {
                // The commission is recorded only when dval is 0, using the trimmed reference and
                // both reservation numbers; any exception is ignored.
                if (dval == 0)
                    objCmnData.fnCreateOTACommission(wsResty.Trim(), crOTACommission, crCompanyID, crGdsCode, wsRefNo.Trim(), wsPmEno.ToString(), wsPmrno.ToString(), cmdTran, crHotelCode, crCompanyCode.Trim());
            }
            catch (Exception vEx) { }

            // Reaching here means every step that throws has succeeded.
            return true;
        }

    }
}
