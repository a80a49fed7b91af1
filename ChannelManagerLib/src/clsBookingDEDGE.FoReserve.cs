/*
 * Saves one reservation into the front office tables using the class's shared ws*, cr* and flag
 * fields, with every statement run on the caller's SqlCommand cmdTran. CreateFoReserve first works
 * out timestamps, the plan, the package flag and the deposit value. It then either snapshots and
 * updates the existing Fo_Reserve row (edit), or builds and runs an INSERT from two lists kept in
 * step (new). After that it rebuilds room block positions, the child charge row, the nightly
 * tariff rows taken from _dtTrfLog, the package lines and the room positions, in that order.
 * fnResvTextParam attaches free text as named parameters on cmdTran while a statement is being
 * built, so each statement must run and clear its parameters before the next one is built.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Data;
using System.Resources;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data.SqlClient;
using CommonFunction;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {
        #region CreateFoReserve

        /// <summary>
        /// Returns false only when an edit targets a Fo_Reserve row that does not exist; in every
        /// other path it returns true or lets an exception out. _dtTrfLog supplies one row per
        /// night for the tariff detail table, and intReInst decides whether an extra history row is
        /// written to FO_RESERVE2 before an edit. No commit or rollback happens here, so the caller
        /// decides what becomes of the writes when the method throws part way through.
        /// </summary>
        private Boolean CreateFoReserve(DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, GreenwichMeanTime objGlobTime, clsCommonData objCmnData)
        {
            // Set to true here and never reassigned in this method. It is passed to
            // fnCheckPackageApplicable, and further down it selects the year-month-day form of the
            // arrival key used to find the package.
            Boolean isRate = true;

            XmlDocument xmldoc = new XmlDocument();
            // Total head count: adults plus the three child bands. It is written to Pax, sent to
            // fnGetNewTariffCount, and stored as T_PX on each nightly tariff row.
            int Pax = 0;

            string rQuery;
            string Bycom = string.Empty;
            bool status = false;

            string SQLv1 = string.Empty;
            string SQLv2 = string.Empty;
            XmlNodeList xmlNodeLst;
            string sResFocl;
            StringBuilder sbQry = new StringBuilder();
            // Holds SQL text rather than a number. The default literal NULL is spliced unquoted
            // into the DEPOSIT_AMT value of the new-record INSERT; it becomes the total tariff
            // only under the condition checked after the YYINTM0105 query.
            string sFocl = "NULL";
            // Literal SQL NULL, written to Country_Id on edit when the guest has no country code.
            string sCountryId = "NULL";
            string strGstDt = "";
            string TQuery = string.Empty;

            #region Get GMT Time
            // The formatted time returned here is only the input for fnGetGMT on the next lines.
            string wsCurDtTmf = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");

            string wsGMTDT;
            // wsGMTDT is concatenated unquoted into SQL further down (UPDATE_DT, A_DT, U_DT, and
            // even "SELECT " + wsGMTDT), so it has to be a complete SQL expression or literal,
            // quotes included. strGstDt is filled by reference but is not read again in this
            // method.
            wsGMTDT = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.Gmt_DT_YMDs1, wsCurDtTmf, ref strGstDt);
            #endregion

            // These header values go into fields that the statements below read directly. wsStat
            // is fixed to confirmed and wsConvr to 1 before either the update or the insert is
            // built, so Reserve_Status, Reserve_Ty and Conv_Rate take these values.
            CRSUserID = crGdsCode;
            strComPmsId = crCompanyCode;
            wsStat = (int)clsCommonData.eResStatus.eResConfirmed;
            wsConvr = 1;
            strTravPmsId = crTrvAgentCode;
            Pax = wsAdl + wsCh1 + wsCh2 + wsCh3;

            // The count returned here is stored as Tariff_Occup_For on both the update and the
            // insert. It is computed from the room type, pax, currency, rate type and arrival
            // date.
            wsTrcnt = fnGetNewTariffCount(crCompanyID, wsRmty.Trim(), Pax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
            // Default plan id. It is replaced by DPlanId when fnRetPlanId returns a row.
            wsPlnid = objCmnData.getPlanTrf(crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, wsInit.csDate.wFormatDate(wsAdt), cmdTran, IsDBool);
            try
            {
                // Only the first returned row is read. Each amount column is copied only when its
                // text is non-blank, so a blank DPlanCAmt2, for example, leaves wsPcam2 at
                // whatever value it already held. wsPcam2 and wsPcam3 later go to Fo_Reserve_C,
                // while wsPlnAmt and wsPcam1 go onto the Fo_Reserve row.
                DataTable dtPlanCharge = objCmnData.fnRetPlanId(cmdTran, crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, crArrival, crDeparture);
                if (dtPlanCharge != null && dtPlanCharge.Rows.Count > 0)
                {
                    wsPlnid = dtPlanCharge.Rows[0]["DPlanId"].ToString().Trim();
                    if (dtPlanCharge.Rows[0]["DPlanAmt"].ToString().Trim() != "") wsPlnAmt = Convert.ToDouble(dtPlanCharge.Rows[0]["DPlanAmt"].ToString().Trim());
                    if (dtPlanCharge.Rows[0]["DPlanCAmt"].ToString().Trim() != "") wsPcam1 = Convert.ToDouble(dtPlanCharge.Rows[0]["DPlanCAmt"].ToString().Trim());
                    if (dtPlanCharge.Rows[0]["DPlanCAmt2"].ToString().Trim() != "") wsPcam2 = Convert.ToDouble(dtPlanCharge.Rows[0]["DPlanCAmt2"].ToString().Trim());
                    if (dtPlanCharge.Rows[0]["DPlanCAmt3"].ToString().Trim() != "") wsPcam3 = Convert.ToDouble(dtPlanCharge.Rows[0]["DPlanCAmt3"].ToString().Trim());
                }
            }
            catch (Exception execp2)
            {
                // A failure while loading plan charges is written to the database log and the save
                // continues with the plan values set so far. The inner try keeps a logging failure
                // from stopping the reservation as well.
                try
                {
                    ClsDataBaseLog clsHotelErr = new ClsDataBaseLog();
                    clsHotelErr.fnCreateLogtoDB(execp2.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception execp3)
                {
                }
            }

            int IntPkActiveIn = 0;
            // Reads D1_IND from the YYINTM0105 row with A_IND=1 for this company. ExecuteScalar
            // gives null when no row matches, and Convert.ToInt16(null) is 0, so a missing row
            // behaves like the flag being off.
            cmdTran.CommandText = "SELECT ISNULL(D1_IND,0) AS D1_IND FROM YYINTM0105 WHERE COMPANY_ID='" + crCompanyID + "' AND A_IND=1";
            IntPkActiveIn = Convert.ToInt16(cmdTran.ExecuteScalar());
            // Example: with D1_IND = 1 and crTotTrf = 450, sFocl becomes "450" and the inserted
            // DEPOSIT_AMT is 450. With crTotTrf = 0, DEPOSIT_AMT stays NULL.
            if (IntPkActiveIn == 1 && crTotTrf > 0)
                sFocl = crTotTrf.ToString();
            #region Get Active Package Applicable
            try
            {
                // wsDisFood drives two things: DISC_FOOD is written when it is non-zero, and the
                // package line section further down runs only when it equals 1. Any exception is
                // logged and swallowed, leaving wsDisFood as it was.
                wsDisFood = objCmnData.fnCheckPackageApplicable(crCompanyID, cmdTran, crArrival, isRate, IsDBool, crRoomType, crRateCode, crCurrency);
            }
            catch (Exception execp2)
            {
                try
                {
                    ClsDataBaseLog clsHotelErr = new ClsDataBaseLog();
                    clsHotelErr.fnCreateLogtoDB(execp2.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception execp3)
                {
                }
            }
            #endregion

            // Country value for the edit path, already in SQL form. A guest country code XX
            // becomes 'XX', and an empty code becomes the unquoted NULL held in sCountryId.
            string strWC = "";
            if (wsGcntr != "")
                strWC = "'" + wsGcntr + "'";
            else
                strWC = sCountryId;

            #region Modify Record

            // The edit path needs both an edit request type and the E reservation type. The
            // new-record path below accepts either of its two conditions, so at most one of the
            // two paths runs for a given call.
            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty.Trim() == "E")
            {
                // R_No is part of the key only when W3_IND is 1. The UPDATE's WHERE clause applies
                // the same rule, so the existence check and the update target the same row.
                rQuery = "Select * From Fo_Reserve Where Company_ID = '" + crCompanyID + "'";
                if (W3_IND == 1)
                    rQuery += " And R_No = " + wsPmEno;
                rQuery += " And Reserve_No = " + wsPmrno;
                cmdTran.CommandText = rQuery;
                SqlDataAdapter da1 = new SqlDataAdapter(cmdTran);
                DataSet dss = new DataSet();
                da1.Fill(dss);

                // If Record Not Exists Return False
                if (dss.Tables[0].Rows.Count <= 0)
                {
                    // Leaving here writes nothing: up to this point the method has only run
                    // SELECTs.
                    return false;
                }

                //********** At_DT Not Available UPDATE
                rQuery = " Update FO_RESERVE set A_Dt = Update_Dt where " +
                            " Company_Id = '" + crCompanyID.ToString().Trim() + "' and " +
                            " Reserve_No = " + wsPmrno + " and A_Dt is null";
                // Backfills a missing A_Dt from Update_Dt. The FO_RESERVE1 snapshot check below
                // joins on A_DT, and NULL never equals NULL in SQL, so without this step a row
                // with no A_Dt would never match its snapshot.
                cmdTran.CommandText = rQuery;
                cmdTran.ExecuteNonQuery();

                // When intReInst is non-zero, the current row is copied into FO_RESERVE2 before it
                // is overwritten. The source's UPDATE_BY and UPDATE_DT fill U_BY and U_DT there,
                // and the last three columns take wsRes_Ty, wsReInstB_Dt and wsReInst_Rson.
                if (intReInst != 0)
                {
                    rQuery = "INSERT INTO FO_RESERVE2(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES)  SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT,"
                            + wsRes_Ty + ",'" + wsReInstB_Dt + "','" + wsReInst_Rson + "' FROM FO_RESERVE"
                            + " Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No ='"
                            + " " + wsPmrno + "'";
                    cmdTran.CommandText = rQuery;
                    cmdTran.ExecuteNonQuery();
                }
                SQL = "";
                // Counts FO_RESERVE1 copies that carry the same A_DT as the live row, which tells
                // whether this version of the reservation has already been preserved.
                SQL = @" SELECT COUNT(*)AS COUNT FROM FO_RESERVE A 
                         INNER JOIN FO_RESERVE1 B
                         ON A.COMPANY_ID = B.COMPANY_ID 
                         AND A.RESERVE_NO = B.RESERVE_NO
                         AND A.A_DT = B.A_DT " +
                            " AND A.Reserve_No = " + wsPmrno +
                         " where A.Company_Id = '" + crCompanyID.Trim() + "'";



                cmdTran.CommandText = SQL;
                // cnt is a class field here. The same name is declared again as a local inside the
                // package section further down.
                cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());

                // Copies the whole row with SELECT *, so FO_RESERVE1 must keep FO_RESERVE's column
                // order. The update below sets A_DT to the new time, so each version is copied
                // once: edit 1 copies the version stamped T0 and stamps T1, and edit 2 finds no T1
                // copy and copies it.
                if (cnt == 0)
                {
                    rQuery = "Insert Into FO_RESERVE1 " +
                                "Select * from FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No ='"
                                + " " + wsPmrno + "'";
                    cmdTran.CommandText = rQuery;
                    cmdTran.ExecuteNonQuery();
                }

                // Every SET clause ends with a comma up to the SH_IND clause, which has none. The
                // clauses after it begin with " ,", so moving a clause across that point needs its
                // comma moved too.
                sbQry.Append("Update Fo_Reserve set ");
                sbQry.Append(" Room_Ty_Id='" + wsRmty.Trim() + "',");
                // Dates go in as quoted DMY_H text produced by wFormatDate. Arrival_Tm and
                // Departure_Tm are quoted as received, after trimming.
                sbQry.Append("Arrival_Dt='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.DMY_H) + "',");
                sbQry.Append("Arrival_Tm='" + wsAtm.Trim() + "',");
                // A blank flight clears the column to NULL. Otherwise the text is sent as the @Afl
                // parameter and cut to 30 characters on the server by LEFT.
                if (wsAfl.Trim() != "")
                {
                    sbQry.Append("Arrival_Flight=LEFT(" + fnResvTextParam(cmdTran, "@Afl", wsAfl) + ",30),");
                }
                else
                {
                    sbQry.Append("Arrival_Flight=NULL,");
                }
                sbQry.Append("Departure_Dt='" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.DMY_H) + "',");
                sbQry.Append("Departure_Tm='" + wsDtm.Trim() + "',");
                if (wsDfl.Trim() != "")
                {
                    sbQry.Append("Departure_Flight=LEFT(" + fnResvTextParam(cmdTran, "@Dfl", wsDfl) + ",30),");
                }
                else
                {
                    sbQry.Append("Departure_Flight=NULL,");
                }
                sbQry.Append("Reserve_Rooms=" + wsRms + ",");
                sbQry.Append("Pax=" + Pax + ",");
                sbQry.Append("Adult=" + wsAdl + ",");
                sbQry.Append("Child=" + wsCh1 + ",");
                sbQry.Append("Ch_2=" + wsCh2 + ",");
                sbQry.Append("Ch_3=" + wsCh3 + ",");
                // The infant count is stored only when J1_IND is 1; otherwise A4_Ind is cleared.
                // On this update path the value is quoted.
                if (J1_IND == 1)
                {
                    sbQry.Append("A4_Ind='" + wsInf + "',");
                }
                else
                {
                    sbQry.Append("A4_Ind=NULL,");
                }
                // Guest_Id and Gend_Id are written as given. The insert path writes NULL for a
                // blank gender; this update path writes an empty quoted string instead.
                sbQry.Append("Guest_Id=" + wsPGid + ",");
                sbQry.Append("Gend_Id='" + wsGgend.Trim() + "',");
                // strComPmsId was copied from crCompanyCode at the top of the method, so the
                // company party id comes from that code.
                if (strComPmsId.Trim() != "")
                    sbQry.Append("Guest_Party_Id='" + strComPmsId + "',");
                else
                    sbQry.Append("Guest_Party_Id=NULL,");
                if (wsCnm.Trim() != "")
                    sbQry.Append("GUEST_PARTY_NM=LEFT(" + fnResvTextParam(cmdTran, "@Cnm", wsCnm) + ",40),");
                else
                    sbQry.Append("GUEST_PARTY_NM=NULL,");
                sbQry.Append("Guest1_Title_Id='" + wsGtit.Trim() + "',");
                // Guest1_NM is built by name form. Last-first and default give "Doe, Jane", only a
                // last name gives "Doe, " with the trailing comma, and first-last gives "Jane
                // Doe". When DefaultNameInd matches none of these forms, Guest1_NM is left
                // unchanged.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    // vGstNm is a class field. If both names are blank none of these branches
                    // assigns it, and it keeps whatever value it last held.
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        vGstNm = wsGfnm.Trim();
                    sbQry.Append("Guest1_NM=LEFT(" + fnResvTextParam(cmdTran, "@GstNm", vGstNm) + ",40),");
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    // First-last form: first name, a space, then last name. A missing part leaves
                    // a leading or trailing space, which is then cut to 40 characters.
                    sbQry.Append("Guest1_NM=LEFT(" + fnResvTextParam(cmdTran, "@GstNm", wsGfnm.Trim() + " " + wsGlnm.Trim()) + ",40),");
                }
                // The separate first-name and last-name columns (30 and 25 characters) are written
                // only for the two explicit name forms, not for the default form.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    sbQry.Append("C2_N1=LEFT(" + fnResvTextParam(cmdTran, "@GFnm", wsGfnm) + ",30),");
                    sbQry.Append("C2_N2=LEFT(" + fnResvTextParam(cmdTran, "@GLnm", wsGlnm) + ",25),");
                }
                // Contact name from the booker's names. Unlike the guest name, a last name on its
                // own gets no trailing comma here. If DefaultNameInd matches no branch, Bycom
                // stays the empty string it was declared with.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                {
                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                        Bycom = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "")
                        Bycom = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "")
                        Bycom = wsBfnm.Trim();
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    Bycom = wsBfnm.Trim() + " " + wsBlnm.Trim();
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    Bycom = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }
                // On this path each address value goes into a parameter unconditionally, so a
                // blank input is stored as an empty string (fnResvTextParam turns null into
                // empty). The insert path writes NULL for blanks instead.
                sbQry.Append("Add1=LEFT(" + fnResvTextParam(cmdTran, "@GAdd1", wsGa1) + ",40),");
                sbQry.Append("Add2=LEFT(" + fnResvTextParam(cmdTran, "@GAdd2", wsGa2) + ",40),");
                sbQry.Append("Add3=LEFT(" + fnResvTextParam(cmdTran, "@GAdd3", wsGa3) + ",40),");
                sbQry.Append("Place=LEFT(" + fnResvTextParam(cmdTran, "@GPlace", wsGcity) + ",25),");
                sbQry.Append("Pin_Cd=LEFT(" + fnResvTextParam(cmdTran, "@GPin", wsGzip) + ",10),");
                // strWC is already SQL text, either 'code' or NULL, so it is not quoted again
                // here.
                sbQry.Append("Country_Id=" + strWC + ",");
                sbQry.Append("Tel=LEFT(" + fnResvTextParam(cmdTran, "@GTel", wsGmob) + ",40),");
                sbQry.Append("EMail=LEFT(" + fnResvTextParam(cmdTran, "@GEmail", wsGeml) + ",40),");
                sbQry.Append("Mobile=LEFT(" + fnResvTextParam(cmdTran, "@GMobile", wsGrtel) + ",40),");
                sbQry.Append("Cont_NM=LEFT(" + fnResvTextParam(cmdTran, "@ContNm", Bycom) + ",40),");
                sbQry.Append("Cont_Add1=LEFT(" + fnResvTextParam(cmdTran, "@BAdd1", wsBa1) + ",40),");
                sbQry.Append("Cont_Add2=LEFT(" + fnResvTextParam(cmdTran, "@BAdd2", wsBa2) + ",40),");
                sbQry.Append("Cont_Add3=LEFT(" + fnResvTextParam(cmdTran, "@BAdd3", wsBa3) + ",40),");
                sbQry.Append("Cont_Place=LEFT(" + fnResvTextParam(cmdTran, "@BPlace", wsBcity) + ",25),");
                sbQry.Append("Cont_Pin_Cd=LEFT(" + fnResvTextParam(cmdTran, "@BPin", wsBzip) + ",10),");
                sbQry.Append("Cont_Tel=LEFT(" + fnResvTextParam(cmdTran, "@BTel", wsBrtel) + ",40),");
                sbQry.Append("Cont_EMail=LEFT(" + fnResvTextParam(cmdTran, "@BEmail", wsBeml) + ",40),");
                // Bare line feeds are turned into CR LF before storing, and the result is cut to
                // 1000 characters.
                sbQry.Append("Sp_Instruct=LEFT(" + fnResvTextParam(cmdTran, "@SpInstruct", wsRemr1.Replace("\n", "\r\n")) + ",1000),");
                sbQry.Append("Sp_Message=LEFT(" + fnResvTextParam(cmdTran, "@SpMessage", wsRemr2.Replace("\n", "\r\n")) + ",1000),");
                // H2_NM is set only when check-in text is present. An empty value leaves the
                // stored text unchanged on edit.
                if (wsCheckin != "")
                    sbQry.Append("H2_NM=LEFT(" + fnResvTextParam(cmdTran, "@CheckinNm", wsCheckin.Replace("\n", "\r\n")) + ",300),");
                // Rem2 prefers wsRemr3 and falls back to wsFoIns. If both are blank, no Rem2
                // clause is added and the stored value is kept.
                if (wsRemr3.Trim() != "")
                    sbQry.Append("Rem2=LEFT(" + fnResvTextParam(cmdTran, "@Rem2", wsRemr3.Replace("\n", "\r\n")) + ",240),");
                else if (wsFoIns.Trim() != "")
                    sbQry.Append("Rem2=LEFT(" + fnResvTextParam(cmdTran, "@Rem2", wsFoIns.Replace("\n", "\r\n")) + ",240),");
                // Ps_Nar prefers wsVstSts (line feeds converted), then wsPsNar (sent as is), and
                // is cleared when both are empty.
                if (wsVstSts.Trim() != "")
                    sbQry.Append("Ps_Nar=" + fnResvTextParam(cmdTran, "@PsNar", wsVstSts.Replace("\n", "\r\n")) + ",");
                else if (wsPsNar != "")
                    sbQry.Append("PS_NAR=" + fnResvTextParam(cmdTran, "@PsNar", wsPsNar) + ",");
                else
                    sbQry.Append("PS_NAR=NULL,");
                sbQry.Append("Busin_Source_Id='" + wsBsrc + "',");
                sbQry.Append("Mark_Segmnt_Id='" + wsMksgt + "',");
                sbQry.Append("Guest_ty_id='" + wsGTy + "',");
                // d2_no is spliced unquoted, so a non-blank wsGrp has to be numeric text.
                if (wsGrp.Trim() != "")
                    sbQry.Append("d2_no=" + wsGrp + ",");
                else
                    sbQry.Append("d2_no=NULL,");
                if (wsGTax.Trim() != "")
                    sbQry.Append("DYN1='" + wsGTax + "',");
                else
                    sbQry.Append("DYN1=NULL,");
                if (wsPBillNo.Trim() != "")
                    sbQry.Append("DYN1_ID='" + wsPBillNo + "',");
                else
                    sbQry.Append("DYN1_ID=NULL,");
                if (wsUPLN.Trim() != "")
                    sbQry.Append("UPLN='" + wsUPLN + "',");
                else
                    sbQry.Append("UPLN=NULL,");
                // The extra true argument to wFormatDate is used for AT1_DT and E_D only. Blank
                // inputs clear both columns.
                if (wsAt1Dt.Trim() != "")
                    sbQry.Append("AT1_DT='" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.DMY_H, true) + "',");
                else
                    sbQry.Append("AT1_DT=NULL,");
                if (wsED.Trim() != "")
                    sbQry.Append("E_D='" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.DMY_H, true) + "',");
                else
                    sbQry.Append("E_D=NULL,");
                if (wsRTCLS.Trim() != "")
                    sbQry.Append("RATE_CLASS_TYPE='" + wsRTCLS + "',");
                else
                    sbQry.Append("RATE_CLASS_TYPE=NULL,");
                sbQry.Append("sale_p_id='" + wsSalp + "',");
                sbQry.Append("Bill_Inst_Id='" + wsBinst + "',");
                // Tariff and discount amounts are spliced as numbers. Unlike the insert path, a
                // zero discount is written as 0 rather than NULL.
                sbQry.Append("Tariff=" + wsTramt + ",");
                sbQry.Append("Tariff_Occup_For=" + wsTrcnt + ",");
                sbQry.Append("Tariff_Disc_Per=" + wsTrdp + ",");
                sbQry.Append("Tariff_Disc_Amt=" + wsTrda + ",");
                sbQry.Append("Disc_Ty_Id=LEFT(" + fnResvTextParam(cmdTran, "@DiscTy", wsTrdn) + ",80),");
                sbQry.Append("DISC_LIQR=" + wsTrdaF + ",");
                // wsPlnid is the plan from getPlanTrf, or DPlanId when fnRetPlanId returned a row.
                sbQry.Append("Plan_Id='" + wsPlnid + "',");
                sbQry.Append("Extra_Adl_Chr=" + wsEaamt + ",");
                sbQry.Append("Extra_Child_Chr=" + wsEcam1 + ",");
                sbQry.Append("Tariff_Forn=" + wsTramt_f + ",");
                sbQry.Append("Extra_Adult_Forn=" + wsEaamt_f + ",");
                sbQry.Append("Extra_Child_Forn=" + wsEcam1_f + ",");
                sbQry.Append("Rate_Ty_Id='" + wsRtty + "',");
                sbQry.Append("Currency_Id='" + wsCurid + "',");
                // REGN_ID is quoted directly and cut to 8 characters. N_NM further down goes
                // through a parameter and is cut to 20.
                if (wsUpRms.Trim() != "")
                    sbQry.Append("REGN_ID=LEFT('" + wsUpRms + "',8),");
                else
                    sbQry.Append("REGN_ID=NULL,");
                if (wsUpResTy.Trim() != "")
                    sbQry.Append("A6_IND='" + wsUpResTy + "',");
                else
                    sbQry.Append("A6_IND=NULL,");
                if (wsUpRes.Trim() != "")
                    sbQry.Append("N_NM=LEFT(" + fnResvTextParam(cmdTran, "@NNm", wsUpRes) + ",20),");
                else
                    sbQry.Append("N_NM=NULL,");
                // wsConvr was set to 1 at the top, so Conv_Rate becomes '1'.
                sbQry.Append("Conv_Rate='" + wsConvr + "',");
                // Both the status and type columns receive the same wsStat value.
                sbQry.Append("Reserve_Status='" + wsStat + "',");
                sbQry.Append("Reserve_Ty='" + wsStat + "',");
                sbQry.Append("CAdd1=LEFT(" + fnResvTextParam(cmdTran, "@CoAdd1", wsCa1) + ",40),");
                sbQry.Append("CAdd2=LEFT(" + fnResvTextParam(cmdTran, "@CoAdd2", wsCa2) + ",40),");
                sbQry.Append("CAdd3=LEFT(" + fnResvTextParam(cmdTran, "@CoAdd3", wsCa3) + ",40),");
                sbQry.Append("CPlace=LEFT(" + fnResvTextParam(cmdTran, "@CoPlace", wsCcity) + ",25),");
                sbQry.Append("CPin_Cd=LEFT(" + fnResvTextParam(cmdTran, "@CoPin", wsCzip) + ",10),");
                sbQry.Append("CTel=LEFT(" + fnResvTextParam(cmdTran, "@CoTel", wsCtel1) + ",40),");
                sbQry.Append("Payment_Mode_Id='" + wsPaymd + "',");
                sbQry.Append("CCard_Party_Id='" + wsCcid + "',");
                sbQry.Append("CCard_No=LEFT(" + fnResvTextParam(cmdTran, "@CCardNo", wsCcno) + ",20),");
                if (wsCcedt != "")
                    sbQry.Append("CCard_Exp_Dt='" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.DMY_H) + "',");
                else
                    sbQry.Append("CCard_Exp_Dt=NULL,");
                sbQry.Append("Dob=NULL,");
                sbQry.Append("Lang_Id='" + sLanguage + "',");
                sbQry.Append("Cntry_Res_Id='" + wsGNat + "',");
                // Pickup and drop flags are written only when JJ_IND is 1 or 2 and K2_IND is not
                // 2. A charged pickup gives 1, a plain pickup gives 2, and neither leaves A5_IND
                // unchanged; A1_IND follows the same rule for drops.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND != 2)
                {
                    if (wsPkChrg == true)
                        sbQry.Append("A5_IND=1,");
                    else if (wsPkup == true)
                        sbQry.Append("A5_IND=2,");
                    if (wsDpChrg == true)
                        sbQry.Append("A1_IND=1,");
                    else if (wsDrop == true)
                        sbQry.Append("A1_IND=2,");
                }
                // C8_ID is spliced unquoted, taking strBkPmsId or NULL, and only when J2_IND is 1.
                if (J2_IND == 1)
                {
                    sbQry.Append("C8_ID=" + (strBkPmsId != "" ? strBkPmsId : "NULL") + ",");
                }
                sbQry.Append("Cr_Loc_ID='" + wsCrLid.Trim() + "',");
                if (wsTNT_DT != "")
                    sbQry.Append("Cr_C_Dt='" + wsInit.csDate.wFormatDate(wsTNT_DT, wsInit.csDate.wDateFormat.DMY_H) + "',");
                else
                    sbQry.Append("Cr_C_Dt=NULL,");
                sbQry.Append("Cr_Reserve_No='" + wsCrEno + "',");
                sbQry.Append("L_No='" + wsCrrno + "',");
                sbQry.Append("UPDATE_BY='" + CRSUserID + "',");
                // UPDATE_DT and A_DT take the same timestamp. The new A_DT is what the next edit's
                // FO_RESERVE1 snapshot check compares against.
                sbQry.Append("UPDATE_DT=" + wsGMTDT + ",");
                sbQry.Append("A_DT=" + wsGMTDT + ",");
                sbQry.Append("Guest_status_Id='" + wsGuestSta + "',");
                sbQry.Append("M_Ind='" + wschannel + "',");
                sbQry.Append("Rem1=LEFT(" + fnResvTextParam(cmdTran, "@Rem1", wsvoucherNo) + ",80),");
                sbQry.Append("O_Nm=LEFT(" + fnResvTextParam(cmdTran, "@ONm", wsRefNo) + ",40),");
                sbQry.Append("B1_ID=LEFT(" + fnResvTextParam(cmdTran, "@B1Id", wsProm) + ",100),");
                // F2_ID is inverted from wsRtFix: any non-zero wsRtFix clears it, and zero sets it
                // to 1.
                if (wsRtFix != 0)
                    sbQry.Append("F2_ID=NULL,");
                else
                    sbQry.Append("F2_ID=1,");
                sbQry.Append("RESV_MODE_ID='" + wsResMode + "',");
                sbQry.Append("Trv_Agent_Id='" + strTravPmsId.Trim() + "',");
                // The room block number stored here is the same VBLKNO that decides whether the
                // ROOM BLOCK section runs.
                if (VBLKNO != 0)
                    sbQry.Append("Rm_Blk_No=" + VBLKNO + ",");
                else
                    sbQry.Append("Rm_Blk_No=NULL,");
                sbQry.Append("G1_ID= '" + wsSourceID.Trim() + "',");
                sbQry.Append("BS=NULL,");
                if (wsTrdty.Trim() != "")
                    sbQry.Append("B2_ID= '" + wsTrdty.Trim() + "', ");
                else
                    sbQry.Append("B2_ID=NULL, ");
                if (wsCrDR_A != 0)
                    sbQry.Append(" DR_A=" + wsCrDR_A + ",");
                else
                    sbQry.Append(" DR_A=NULL,");
                if (wsCrDR_D.Trim() != "")
                    sbQry.Append(" DR_D= '" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.DMY_H) + "',");
                else
                    sbQry.Append(" DR_D=NULL,");
                if (wsCmpl_Rem.Trim() != "")
                    sbQry.Append(" A2_RM= LEFT(" + fnResvTextParam(cmdTran, "@A2Rm", wsCmpl_Rem) + ",20),");
                else
                    sbQry.Append(" A2_RM=NULL,");
                if (wsDisFood != 0)
                    sbQry.Append(" DISC_FOOD=" + wsDisFood + ", ");
                else
                    sbQry.Append(" DISC_FOOD=NULL,");
                // With a sharer, only SH_IND is set (spliced unquoted). Without one, both SH_IND
                // and A3_NO are cleared. This is the clause with no trailing comma.
                if (wsSharer != "")
                {
                    sbQry.Append(" SH_IND=" + wsSharer + " ");
                }
                else
                {
                    sbQry.Append(" SH_IND=NULL, A3_NO=NULL ");
                }
                // Plan amounts, local and foreign, for the adult plan and the first child band.
                // The second and third child bands go to Fo_Reserve_C instead.
                sbQry.Append(" ,PLAN_AMT=" + wsPlnAmt);
                sbQry.Append(" ,PLAN_AMT_FORN=" + wsPlnAmt_f);
                sbQry.Append(" ,PL_C=" + wsPcam1);
                sbQry.Append(" ,PL_C_F=" + wsPcam1_f);
                sbQry.Append(" ,A3_1=1");
                // These flags are stored as 1 for any non-zero input and NULL otherwise.
                if (wsC5Id != 0)
                    sbQry.Append(" ,C5_ID=1");
                else
                    sbQry.Append(" ,C5_ID=NULL");
                if (wsK_Ind != 0)
                    sbQry.Append(" ,K_IND=1");
                else
                    sbQry.Append(" ,K_IND=NULL");
                if (wsGr_Ldr != 0)
                    sbQry.Append(" ,C4_ID=1");
                else
                    sbQry.Append(" ,C4_ID=NULL");
                if (wsVisitPurpose != "")
                    sbQry.Append(" ,H1_ID='" + wsVisitPurpose + "'");
                else
                    sbQry.Append(" ,H1_ID=NULL");

                // The key matches the existence check above: company, R_No when W3_IND is 1, and
                // Reserve_No.
                sbQry.Append(" WHERE ");
                sbQry.Append(" Company_Id='" + crCompanyID + "' AND");
                if (W3_IND == 1)
                    sbQry.Append(" R_No= " + wsPmEno + " AND");
                sbQry.Append(" Reserve_No= " + wsPmrno);
                // Runs with every parameter that fnResvTextParam attached while the text was
                // built. No other statement may run on cmdTran between building and this call.
                cmdTran.CommandText = sbQry.ToString();
                cmdTran.ExecuteNonQuery();
                // Clears the parameters so later statements on cmdTran do not carry them and the
                // same names can be added again.
                cmdTran.Parameters.Clear();
            }
            #endregion

            #region Create Record
            // Reserve_Tm is built from the second space-separated token of the global time.
            // Example: "2024-05-01 09:05:33" gives Rhms "09.05", which is spliced unquoted and so
            // stored as the number 9.05.
            string Rhms = "";
            string wsGMTTime = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            string[] vDateTime = wsGMTTime.Split(' ');
            Rhms = vDateTime[1].ToString().Replace(':', '.').Substring(0, 5);
            // The new-record path runs for a new request type or for reservation type N.
            if (wsReqTy == (int)clsCommonData.wResType.eResNew || wsResty.Trim() == "N")
            {
                // SQLv1 (columns) and SQLv2 (values) grow in lockstep. Every column added needs
                // exactly one value at the same position, and a value added or skipped on one side
                // shifts every later value into the wrong column.
                SQLv1 = "Company_Id,";
                SQLv2 = SQLv2 + "'" + crCompanyID + "',";
                if (W3_IND == 1)
                {
                    SQLv1 += "R_No,";
                    SQLv2 = SQLv2 + wsPmEno + ",";
                }
                // Example pair: "Company_Id,R_No,Reserve_No,..." against
                // "'C1',7,1234,'2024-05-01',09.05,'USER',". R_No and its value appear only when
                // W3_IND is 1.
                SQLv1 += "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                SQLv2 = SQLv2 + wsPmrno + ",'" + vDateTime[0].ToString() + "'," + Rhms + ",'" + CRSUserID.Trim() + "',";
                SQLv1 += "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                Pax = wsAdl + wsCh1 + wsCh2 + wsCh3;
                SQLv2 = SQLv2 + "'" + wsRmty.Trim() + "','" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.DMY_H) + "','" + wsAtm.Trim() + "',";
                // These 13 columns receive their values from the lines that follow, in order: room
                // type, arrival date and time, flight, departure date and time, flight, rooms,
                // pax, adult and the three child counts.
                if (wsAfl != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@Afl", wsAfl) + ",30),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                SQLv2 = SQLv2 + "'" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.DMY_H) + "','" + wsDtm.Trim() + "',";
                if (wsDfl != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@Dfl", wsDfl.Trim()) + ",30),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                SQLv2 = SQLv2 + wsRms + "," + Pax + ",";
                SQLv2 = SQLv2 + wsAdl + "," + wsCh1 + "," + wsCh2 + "," + wsCh3 + ",";
                // A4_Ind is always added to the column list; its value is wsInf unquoted when
                // J1_IND is 1 and NULL otherwise.
                if (J1_IND == 1)
                {
                    SQLv1 += "A4_Ind,";
                    SQLv2 = SQLv2 + wsInf + ",";
                }
                else
                {
                    SQLv1 += "A4_Ind,";
                    SQLv2 = SQLv2 + "NULL,";
                }
                // Six columns. Their values come from the next lines in the same order: Guest_Id,
                // gender, company party id, company name, and finally title and Guest1_NM together
                // in one step.
                SQLv1 += "Guest_Id,Gend_Id,Guest_Party_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                SQLv2 = SQLv2 + wsPGid + ",";
                if (wsGgend.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsGgend.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (strComPmsId.Trim() != "")
                    SQLv2 = SQLv2 + "'" + strComPmsId.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCnm.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@Cnm", wsCnm) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // The same name rules as the edit path apply. When DefaultNameInd matches no form,
                // vGstNm keeps its previous field value and that value is inserted.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        vGstNm = wsGfnm.Trim();
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    vGstNm = wsGfnm.Trim() + " " + wsGlnm.Trim();
                // The title is quoted directly and the composed name goes through the @GstNm
                // parameter, trimmed and cut to 40 characters.
                SQLv2 = SQLv2 + "'" + wsGtit.Trim() + "',LEFT(" + fnResvTextParam(cmdTran, "@GstNm", vGstNm.Trim()) + ",40),";
                // C2_N1 is NULL for a blank first name, while C2_N2 is added as a parameter even
                // when the last name is blank.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    SQLv1 += "C2_N1,C2_N2,";
                    if (wsGfnm != "")
                        SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GFnm", wsGfnm) + ",30),";
                    else
                        SQLv2 = SQLv2 + "NULL,";
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GLnm", wsGlnm) + ",25),";
                }
                // Contact name rules are the same as on the edit path. The value is used for
                // Cont_NM below and becomes NULL when it is blank.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                {
                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                        Bycom = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "")
                        Bycom = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "")
                        Bycom = wsBfnm.Trim();
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    Bycom = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    Bycom = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }
                // These 56 columns are declared together. The value lines from here to the
                // language and country line must supply them in exactly this order, ending with
                // Dob as NULL, then Lang_Id and Cntry_Res_Id.
                SQLv1 += "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";
                SQLv1 += "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";
                SQLv1 += "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";
                SQLv1 += "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";
                SQLv1 += "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";
                SQLv1 += "Reserve_Status,Reserve_Ty,DEPOSIT_AMT,CAdd1,CAdd2,";
                SQLv1 += "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";
                SQLv1 += "Lang_Id,Cntry_Res_Id,";
                // From here on, each blank text field is written as NULL rather than as an empty
                // parameter value.
                if (wsGa1.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GAdd1", wsGa1.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsGa2.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GAdd2", wsGa2.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsGa3.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GAdd3", wsGa3.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsGcity.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GPlace", wsGcity.Trim()) + ",25),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsGzip.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GPin", wsGzip.Trim()) + ",10),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // The country code is quoted directly and is NULL when empty.
                if (wsGcntr != "")
                    SQLv2 = SQLv2 + "'" + wsGcntr + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsGmob.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GTel", wsGmob.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsGeml.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GEmail", wsGeml.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsGrtel.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@GMobile", wsGrtel.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (Bycom.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@ContNm", Bycom.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsBa1.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@BAdd1", wsBa1.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsBa2.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@BAdd2", wsBa2.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsBa3.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@BAdd3", wsBa3.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsBcity.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@BPlace", wsBcity.Trim()) + ",25),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsBzip.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@BPin", wsBzip.Trim()) + ",10),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsBrtel.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@BTel", wsBrtel.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsBeml.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@BEmail", wsBeml.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsRemr1.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@SpInstruct", wsRemr1.Replace("\n", "\r\n")) + ",1000),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsRemr2.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@SpMessage", wsRemr2.Replace("\n", "\r\n")) + ",1000),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsBsrc.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsBsrc.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsMksgt.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsMksgt.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsGTy.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsGTy.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsBinst.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsBinst.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsGrp.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsGrp.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsSalp.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsSalp.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // Tariff and Tariff_Occup_For are quoted here and converted by SQL Server, whereas
                // the edit path splices them as bare numbers.
                SQLv2 = SQLv2 + "'" + wsTramt + "','" + wsTrcnt + "',";
                // Zero discount percentage, discount amount, DISC_LIQR, extra adult and extra
                // child charges are stored as NULL on insert.
                if (wsTrdp != 0)
                    SQLv2 = SQLv2 + wsTrdp + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsTrda != 0)
                    SQLv2 = SQLv2 + wsTrda + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsTrdn != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@DiscTy", wsTrdn) + ",80),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsTrdaF != 0)
                    SQLv2 = SQLv2 + wsTrdaF + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // Plan_Id is quoted even when wsPlnid is empty.
                SQLv2 = SQLv2 + "'" + wsPlnid + "',";
                if (wsEaamt != 0)
                    SQLv2 = SQLv2 + wsEaamt + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsEcam1 != 0)
                    SQLv2 = SQLv2 + wsEcam1 + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                SQLv2 = SQLv2 + "'" + wsRtty + "',";
                if (wsUpRms.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsUpRms.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsUpResTy.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsUpResTy.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsUpRes.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@NNm", wsUpRes.Trim()) + ",20),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                SQLv2 = SQLv2 + "'" + wsCurid + "',";
                // wsConvr is 1 from the top of the method, so the NULL branch is not reached
                // unless it changes in between.
                if (wsConvr != 0)
                    SQLv2 = SQLv2 + wsConvr + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // Reserve_Status is unquoted and Reserve_Ty is quoted; both take wsStat.
                SQLv2 = SQLv2 + wsStat + ",'" + wsStat + "',";
                // DEPOSIT_AMT receives sFocl, either the literal NULL or the total tariff chosen
                // near the top.
                SQLv2 = SQLv2 + sFocl + ",";
                if (wsCa1.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@CoAdd1", wsCa1.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCa2.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@CoAdd2", wsCa2.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCa3.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@CoAdd3", wsCa3.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCcity.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@CoPlace", wsCcity) + ",25),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCzip.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@CoPin", wsCzip.Trim()) + ",10),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCtel1.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@CoTel", wsCtel1.Trim()) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsPaymd.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsPaymd + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCcid != "")
                    SQLv2 = SQLv2 + "'" + wsCcid.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // The card number goes in as a bare parameter; on insert it is not wrapped in LEFT
                // as it is on the edit path.
                if (wsCcno.Trim() != "")
                    SQLv2 = SQLv2 + fnResvTextParam(cmdTran, "@CCardNo", wsCcno.Trim()) + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCcedt.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.DMY_H) + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // Supplies the last three of the 56 declared values: Dob as NULL, then the
                // language and the guest nationality.
                SQLv2 = SQLv2 + "NULL,'" + sLanguage + "','" + wsGNat + "',";
                // On insert, the pickup and drop flags need K2_IND to equal 1, and each column is
                // added only with a value ('1' for charged, '2' for plain).
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND == 1)
                {
                    if (wsPkChrg == true)
                    {
                        SQLv1 += "A5_IND,";
                        SQLv2 = SQLv2 + "'1',";
                    }
                    else if (wsPkup == true)
                    {
                        SQLv1 += "A5_IND,";
                        SQLv2 = SQLv2 + "'2',";
                    }

                    if (wsDpChrg == true)
                    {
                        SQLv1 += "A1_IND,";
                        SQLv2 = SQLv2 + "'1',";
                    }
                    else if (wsDrop == true)
                    {
                        SQLv1 += "A1_IND,";
                        SQLv2 = SQLv2 + "'2',";
                    }
                }
                // C8_ID is added as a column and value pair only when J2_IND is 1.
                if (J2_IND == 1)
                {
                    SQLv1 += "C8_ID,";
                    if (strBkPmsId != "")
                        SQLv2 = SQLv2 + strBkPmsId + ",";
                    else
                        SQLv2 = SQLv2 + "NULL,";
                }
                // Six columns, filled by the next lines: location id, Cr_C_Dt, Cr_Reserve_No,
                // L_No, user and timestamp.
                SQLv1 += "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                SQLv2 = SQLv2 + "'" + wsCrLid.Trim() + "',";
                if (wsTNT_DT != "")
                    SQLv2 = SQLv2 + "'" + wsInit.csDate.wFormatDate(wsTNT_DT, wsInit.csDate.wDateFormat.DMY_H) + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // Cr_Reserve_No is inserted as NULL and L_No takes wsCrrno, while the edit path
                // writes wsCrEno into Cr_Reserve_No.
                SQLv2 = SQLv2 + "NULL,'" + wsCrrno + "',";
                SQLv2 = SQLv2 + "'" + CRSUserID + "'," + wsGMTDT + ",";
                SQLv1 += "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";
                SQLv1 += "Trv_Agent_Id,Rm_Blk_No,";
                // This group ends at A3_NO with no trailing comma. The matching values run down to
                // the sharer pair, which also ends without a comma, and every later addition to
                // either list starts with its own comma.
                SQLv1 += "Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";
                if (wsGuestSta.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsGuestSta.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wschannel.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wschannel.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // Rem1 checks wsvoucherNo only for null, so an empty voucher number is stored as
                // an empty string, not NULL.
                if (wsvoucherNo != null)
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@Rem1", wsvoucherNo) + ",80),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsRefNo.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@ONm", wsRefNo) + ",40),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsProm.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@B1Id", wsProm) + ",100),";
                else
                    SQLv2 = SQLv2 + "NULL,";
                // Same inversion as the edit path: zero wsRtFix inserts F2_ID = 1.
                if (wsRtFix != 0)
                    SQLv2 = SQLv2 + "NULL,";
                else
                    SQLv2 = SQLv2 + "1,";
                if (wsResMode.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsResMode.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (strTravPmsId.Trim() != "")
                    SQLv2 = SQLv2 + "'" + strTravPmsId.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";

                if (VBLKNO != 0)
                    SQLv2 = SQLv2 + "" + VBLKNO + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                SQLv2 = SQLv2 + "" + wsTramt_f + ",";
                SQLv2 = SQLv2 + "" + wsEaamt_f + ",";
                SQLv2 = SQLv2 + "" + wsEcam1_f + ",";
                if (wsSourceID.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsSourceID.Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                //BS
                xmlNodeLst = null;
                if (xmlNodeLst != null)
                {
                    SQLv2 = SQLv2 + "" + xmlNodeLst.Count + ",";
                }
                else
                {
                    SQLv2 = SQLv2 + "NULL,";
                }
                if (wsTrdty.Trim() != "")
                {
                    SQLv2 = SQLv2 + "'" + wsTrdty.Trim() + "',";
                }
                else
                {
                    SQLv2 = SQLv2 + "NULL,";
                }
                if (wsDisFood != 0)
                    SQLv2 = SQLv2 + wsDisFood + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCrDR_A != 0)
                    SQLv2 = SQLv2 + wsCrDR_A + ",";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCrDR_D.Trim() != "")
                    SQLv2 = SQLv2 + "'" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.DMY_H).Trim() + "',";
                else
                    SQLv2 = SQLv2 + "NULL,";
                if (wsCmpl_Rem.Trim() != "")
                    SQLv2 = SQLv2 + "LEFT(" + fnResvTextParam(cmdTran, "@A2Rm", wsCmpl_Rem) + ",20),";
                else
                    SQLv2 = SQLv2 + "NULL,";

                // A sharer value is spliced unquoted into SH_IND, and A3_NO is inserted as NULL in
                // both cases.
                if (wsSharer != "")
                {
                    SQLv2 = SQLv2 + wsSharer + ",NULL";
                }
                else
                {
                    SQLv2 = SQLv2 + "NULL,NULL";
                }
                // From here each addition puts its comma first, keeping the two lists aligned
                // without a trailing comma.
                SQLv1 += ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";
                SQLv2 += "," + wsPlnAmt + "," + wsPlnAmt_f + "," + wsPcam1 + "," + wsPcam1_f;
                SQLv1 += ",A3_1";
                SQLv2 += ",1";
                SQLv1 += ",C5_ID";
                // On insert, C5_ID is set only when wsC5Id is exactly 1. The edit path writes 1
                // for any non-zero value.
                if (wsC5Id == 1)
                    SQLv2 += "," + wsC5Id;
                else
                    SQLv2 += ",NULL";
                SQLv1 += ",K_IND";
                if (wsK_Ind != 0)
                    SQLv2 += "," + wsK_Ind;
                else
                    SQLv2 += ",NULL";
                // H2_NM is always declared; its value is the CR LF converted check-in text cut to
                // 300 characters, or NULL.
                SQLv1 += ",H2_NM";
                if (wsCheckin != "")
                    SQLv2 += ",LEFT(" + fnResvTextParam(cmdTran, "@CheckinNm", wsCheckin.Replace("\n", "\r\n")) + ",300)";
                else
                    SQLv2 += ",NULL";
                // Two columns are declared at once, so the Rem2 choice and the Ps_Nar choice below
                // must each add exactly one value.
                SQLv1 += ",REM2,PS_NAR";
                if (wsRemr3.Trim() != "")
                    SQLv2 += ",LEFT(" + fnResvTextParam(cmdTran, "@Rem2", wsRemr3.Replace("\n", "\r\n")) + ",240)";
                else if (wsFoIns.Trim() != "")
                    SQLv2 += ",LEFT(" + fnResvTextParam(cmdTran, "@Rem2", wsFoIns.Replace("\n", "\r\n")) + ",240)";
                else
                    SQLv2 += ",NULL";
                if (wsVstSts.Trim() != "")
                {
                    SQLv2 += "," + fnResvTextParam(cmdTran, "@PsNar", wsVstSts.Replace("\n", "\r\n"));
                }
                else if (wsPsNar != "")
                {
                    SQLv2 += "," + fnResvTextParam(cmdTran, "@PsNar", wsPsNar);
                }
                else
                {
                    SQLv2 += ",NULL";
                }
                // These optional columns are added as pairs only when they have values, so their
                // absence leaves the columns to their table defaults.
                if (wsGr_Ldr == 1)
                {
                    SQLv1 += ",C4_ID";
                    SQLv2 += ",1";
                }
                if (wsVisitPurpose != "")
                {
                    SQLv1 += ",H1_ID";
                    SQLv2 += ",'" + wsVisitPurpose + "'";
                }
                if (wsGTax != "")
                {
                    SQLv1 += ",DYN1";
                    SQLv2 += ",'" + wsGTax + "'";
                }
                if (wsPBillNo != "")
                {
                    SQLv1 += ",DYN1_ID";
                    SQLv2 += ",'" + wsPBillNo + "'";
                }
                if (wsUPLN != "")
                {
                    SQLv1 += ",UPLN";
                    SQLv2 += ",'" + wsUPLN + "'";
                }
                // AT1_DT, E_D and RATE_CLASS_TYPE are added in both branches, carrying either a
                // value or NULL.
                if (wsAt1Dt != "")
                {
                    SQLv1 += ",AT1_DT";
                    SQLv2 += ",'" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.DMY_H, true) + "'";
                }
                else
                {
                    SQLv1 += ",AT1_DT";
                    SQLv2 += ",NULL";
                }
                if (wsED != "")
                {
                    SQLv1 += ",E_D";
                    SQLv2 += ",'" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.DMY_H, true) + "'";
                }
                else
                {
                    SQLv1 += ",E_D";
                    SQLv2 += ",NULL";
                }
                if (wsRTCLS.Trim() != "")
                {
                    SQLv1 += ",RATE_CLASS_TYPE";
                    SQLv2 += ",'" + wsRTCLS + "'";
                }
                else
                {
                    SQLv1 += ",RATE_CLASS_TYPE";
                    SQLv2 += ",NULL";
                }
                // TAR_FIX_IND is set to 1 on insert only when TARFIXIND is 2; the edit path does
                // not touch this column.
                if (TARFIXIND == 2)
                {
                    SQLv1 += ",TAR_FIX_IND";
                    SQLv2 += ",1";
                }
                // Resulting shape: Insert into Fo_Reserve
                // (Company_Id,Reserve_No,...,RATE_CLASS_TYPE) values('C1',1234,...,NULL), with
                // parameter names in place of free text.
                sResFocl = "Insert into Fo_Reserve (" + SQLv1 + ") values(" + SQLv2 + ")";
                cmdTran.CommandText = sResFocl;
                cmdTran.ExecuteNonQuery();
                // Clears the parameters attached while SQLv2 was built, as on the edit path.
                cmdTran.Parameters.Clear();
            }
            #endregion

            #region ROOM BLOCK
            // Block positions are rebuilt only when the reservation carries a room block number.
            if (VBLKNO != 0)
            {
                string sRmpin = "";

                DateTime wsArrDate;
                DateTime wsDeparDate;
                TimeSpan span;
                int wsDays;

                // Block checks run per night. Example: arrival on the 10th and departure on the
                // 13th gives a last night of the 12th. A same-day stay keeps departure equal to
                // arrival, so the range is a single date.
                wsDeparDate = wsInit.csDate.wFormatDate(wsDdt);
                wsArrDate = wsInit.csDate.wFormatDate(wsAdt);
                span = wsDeparDate.Subtract(wsArrDate);
                wsDays = span.Days;
                if (wsDays != 0)
                    wsDeparDate = wsDeparDate.AddDays(-1);

                #region Room Block Available Check

                string vfquery = "";
                string vBlk_Type = string.Empty;
                // With no travel agent id, nothing in the block section runs.
                if (strTravPmsId != "")
                {
                    // wsBlkAdj picks between a direct lookup of the block and the fnChkBlkPos
                    // route in the else branch.
                    if (wsBlkAdj == 0)
                    {
                        // A flexible room type, when given, is the type looked up in the block and
                        // passed to the position builders below.
                        if (wsFlxiRmTy != "")
                            sRmpin = wsFlxiRmTy;
                        else
                            sRmpin = wsRmty;
                        // Finds active blocks (Status_Ind 1) of type 1 to 4 for this agent, room
                        // type and block number whose Fr_Dt to To_Dt span covers arrival through
                        // the last night.
                        vfquery = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk " +
                                  " Where " +
                                  " Company_Id   = '" + crCompanyID + "' And" +
                                  " Room_Ty_Id   = '" + sRmpin + "' And" +
                                  " Trv_Agent_Id = '" + strTravPmsId.Trim() + "' " +
                                  " And Status_Ind   = 1 " +
                                  " And Rm_Blk_No   = " + VBLKNO + " And" +
                                  " ('" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.DMY_H) + "'>= Fr_Dt And " +
                                  " '" + wsInit.csDate.wFormatDate(wsDeparDate, wsInit.csDate.wDateFormat.DMY_H) + "' <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";

                        cmdTran.CommandText = vfquery;
                        DataSet TblData5 = new DataSet();
                        SqlDataAdapter myCommand = new SqlDataAdapter(cmdTran);
                        myCommand.Fill(TblData5);

                        // vBlk_Type ends as the type of the last row returned. If no row matches,
                        // it stays empty, and no type branch runs after the FO_ROOM_POS delete.
                        for (int intfTr = 0; intfTr < TblData5.Tables[0].Rows.Count; intfTr++)
                        {
                            vBlk_Type = TblData5.Tables[0].Rows[intfTr]["Blk_Type"].ToString().Trim();

                            // Sums the block rooms per date for the stay's nights, from the block
                            // position table.
                            vfquery = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id " +
                                      " From Fo_Rm_Blk_Pos " +
                                      " Where " +
                                      " Company_Id     = '" + crCompanyID + "'" +
                                      " And Room_Ty_Id = '" + TblData5.Tables[0].Rows[intfTr]["Room_Ty_Id"].ToString().Trim() + "'" +
                                      " And Rm_Blk_No  = " + TblData5.Tables[0].Rows[intfTr]["Rm_Blk_No"].ToString().Trim() +
                                      "   And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.DMY_H) + "'" +
                                      "   And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(wsDeparDate, wsInit.csDate.wDateFormat.DMY_H) + "') ";
                            // On edit, this reservation's own block positions are excluded so they
                            // are not counted against it.
                            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                                vfquery = vfquery + " And Res_No<>" + wsPmrno;
                            vfquery += " Group By Status_Dt, Room_Ty_Id " +
                                      " Order By Room_Ty_Id, Status_Dt ";

                            DataSet TblData6 = new DataSet();
                            cmdTran.CommandText = vfquery;
                            SqlDataAdapter myAdapter2 = new SqlDataAdapter(cmdTran);
                            myAdapter2.Fill(TblData6);

                            // Per-block counters: block rooms on a date, rooms already held, room
                            // type total and the computed availability.
                            int vblk_rm = 0, vblk_res = 0, vtotrm = 0, vavlrm = 0;
                            string strCheck = "";
                            SqlDataAdapter myAdapter3 = new SqlDataAdapter();
                            DataSet TblData7 = new DataSet();
                            string strWhich = "";

                            // The availability check below runs only when wsCrcby is IRS.
                            if (wsCrcby == "IRS")
                            {
                                // N6_IND decides which reserved-room statuses count as held on the
                                // arrival date.
                                strCheck = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID='" + crCompanyID.Trim() + "'";
                                cmdTran.CommandText = strCheck;
                                myAdapter3 = new SqlDataAdapter(cmdTran);
                                myAdapter3.Fill(TblData7);
                                if (TblData7.Tables[0].Rows.Count != 0)
                                {
                                    strWhich = TblData7.Tables[0].Rows[0]["N6_IND"].ToString();
                                }
                                // Total rooms of the block's room type. A missing row makes
                                // ExecuteScalar return null, which Convert.ToInt32 turns into 0.
                                strCheck = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + TblData5.Tables[0].Rows[intfTr]["Room_Ty_Id"].ToString().Trim() + "'";
                                cmdTran.CommandText = strCheck;
                                vtotrm = Convert.ToInt32(cmdTran.ExecuteScalar());
                                // Counts rooms held on the arrival date only. With N6_IND 1, R
                                // rows count only when A_IND is 1; otherwise all A, M, B and R
                                // rows count.
                                strCheck = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + TblData5.Tables[0].Rows[intfTr]["Room_Ty_Id"].ToString().Trim() + "' AND STATUS_DT='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.DMY_H) + "'";
                                if (strWhich == "1")
                                    strCheck += " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                                else
                                    strCheck += " AND STATUS_IND IN ('A','M','B','R')";
                                // On edit, the reservation's own rooms are left out of the held
                                // count.
                                if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                                    strCheck = strCheck + " And Room_Reserve_No<>" + wsPmrno;
                                strCheck += " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                                cmdTran.CommandText = strCheck;
                                // With no matching rows the grouped query returns nothing, so
                                // vblk_res becomes 0.
                                vblk_res = Convert.ToInt32(cmdTran.ExecuteScalar());
                                for (int intRm = 0; intRm < TblData6.Tables[0].Rows.Count; intRm++)
                                {
                                    if (TblData6.Tables[0].Rows[intRm]["Rooms"].ToString() != "")
                                    {
                                        vblk_rm = Convert.ToInt32(TblData6.Tables[0].Rows[intRm]["Rooms"].ToString());
                                        // Example: 20 total rooms with 20 held gives 0 available,
                                        // and the method throws unless vUsrBlkPrv is non-zero. The
                                        // check repeats for each date row that has a non-empty
                                        // Rooms sum.
                                        vavlrm = vtotrm - vblk_res;
                                        if (!(vavlrm > 0))
                                            if (vUsrBlkPrv == 0)
                                                throw new Exception("Block Rooms not available");
                                    }
                                }

                            }
                        }

                        #region Re-Init Block Reservation
                        // Removes this reservation's Trn_Ind 6 room positions tied to the block
                        // before they are rebuilt. This runs even when the block lookup found no
                        // rows.
                        vfquery = " DELETE FROM FO_ROOM_POS  WHERE" +
                                 " Company_Id      =  '" + crCompanyID + "'" +
                                 " AND ROOM_RESERVE_NO  = " + wsPmrno +
                                 " And REG_BLOCK_NO =  " + VBLKNO +
                                 "  And Trn_Ind         = 6 ";
                        cmdTran.CommandText = vfquery;
                        cmdTran.ExecuteNonQuery();
                        #endregion

                        // Type 1 blocks clear this reservation's TRN_TYPE 2 positions, rebuild
                        // FO_ROOM_POS against the block, then write block positions as type 2.
                        if (vBlk_Type == "1")
                        {
                            vfquery = " DELETE FROM FO_RM_BLK_POS " +
                                      " WHERE " +
                                      " COMPANY_ID = '" + crCompanyID + "'  AND " +
                                      " TRN_TYPE   = 2  AND " +
                                      " RM_BLK_NO  = " + VBLKNO + "  AND " +
                                      " RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = vfquery;
                            cmdTran.ExecuteNonQuery();

                            //Update all the FO_ROOM_POS with Orginal Block room type
                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt),
                                wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(),
                                wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran
                                ))
                            {
                                // A false return from a helper is turned into an exception named
                                // after it, which aborts the rest of the save.
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }

                            // The block position rows are written as type 2, not 1.
                            vBlk_Type = "2";

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                 Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, vBlk_Type, Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (vBlk_Type == "2")
                        {
                            // Type 2 blocks clear TRN_TYPE 2, 3 and 4 positions before rebuilding
                            // FO_ROOM_POS and the block positions.
                            vfquery = " DELETE FROM FO_RM_BLK_POS " +
                                      " WHERE " +
                                      " COMPANY_ID = '" + crCompanyID + "'  AND " +
                                      " TRN_TYPE IN(2,3,4)  AND " +
                                      " RM_BLK_NO  = " + VBLKNO + "  AND " +
                                      " RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = vfquery;
                            cmdTran.ExecuteNonQuery();

                            //Update all the FO_ROOM_POS with Orginal Block room type
                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt),
                                wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(),
                                wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran
                                ))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }

                            // A flexible room type switches the written block position type from 2
                            // to 3.
                            vBlk_Type = "2";
                            if (wsFlxiRmTy != "")
                                vBlk_Type = "3";

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, vBlk_Type, Convert.ToString(wsStat), cmdTran
                                ))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (vBlk_Type == "3" || vBlk_Type == "4")
                        {
                            // Type 3 and 4 blocks clear TRN_TYPE 2, 3 and 6 positions and rebuild
                            // only block positions, not FO_ROOM_POS.
                            vfquery = " DELETE FROM FO_RM_BLK_POS " +
                                      " WHERE " +
                                      " COMPANY_ID = '" + crCompanyID + "'  AND " +
                                      " TRN_TYPE IN(2,3,6) AND " +
                                      " RM_BLK_NO  = " + VBLKNO + "  AND " +
                                      " RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = vfquery;
                            cmdTran.ExecuteNonQuery();

                            // Type 6 is written unless a flexible room type is set, in which case
                            // type 3 is written.
                            vBlk_Type = "6";
                            if (wsFlxiRmTy != "")
                                vBlk_Type = "3";

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                 Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, vBlk_Type, Convert.ToString(wsStat), cmdTran
                                 ))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                    }
                    else
                    {
                        // Route used when wsBlkAdj is non-zero. fnChkBlkPos gets the request,
                        // block, rooms and wsOvrBlkBk before any positions are deleted here.
                        DataTable dtAfterCheckBlockPos = fnChkBlkPos(crCompanyID, wsReqTy, strTravPmsId, VBLKNO, wsRmty,
                                                          wsAdt, wsDdt, wsFlxiRmTy, vUsrBlkPrv, Convert.ToInt32(wsRms), wsOvrBlkBk, cmdTran);
                        // One pass, or two when a flexible room type exists. Pass 0 uses the
                        // booked room type as type 2, and pass 1 uses the flexible type as type 3.
                        for (int intTr = 0; intTr < (wsFlxiRmTy != "" ? 2 : 1); intTr++)
                        {
                            if (intTr == 1)
                            {
                                vBlk_Type = "3";
                                sRmpin = wsFlxiRmTy;
                            }
                            else
                            {
                                vBlk_Type = "2";
                                sRmpin = wsRmty;
                            }
                            // FO_ROOM_POS is cleared only on the first pass, so the second pass
                            // does not remove rows the first one just wrote.
                            if (intTr == 0)
                            {
                                vfquery = " DELETE FROM FO_ROOM_POS  WHERE" +
                                         " Company_Id      =  '" + crCompanyID + "'" +
                                         " AND ROOM_RESERVE_NO  = " + wsPmrno +
                                         " And REG_BLOCK_NO =  " + VBLKNO +
                                         "  And Trn_Ind         = 6 ";
                                cmdTran.CommandText = vfquery;
                                cmdTran.ExecuteNonQuery();
                            }

                            if (vBlk_Type == "1")
                            {
                                vfquery = " DELETE FROM FO_RM_BLK_POS " +
                                          " WHERE " +
                                          " COMPANY_ID = '" + crCompanyID + "'  AND " +
                                          " TRN_TYPE   = 2  AND " +
                                          " RM_BLK_NO  = " + VBLKNO + "  AND " +
                                          " RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = vfquery;
                                cmdTran.ExecuteNonQuery();

                                //Update all the FO_ROOM_POS with Orginal Block room type
                                if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt),
                                    wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(),
                                    wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran
                                    ))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }

                                vBlk_Type = "2";

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                     Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, vBlk_Type, Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (vBlk_Type == "2")
                            {
                                // For a type 2 pass, the TRN_TYPE 2, 3 and 4 positions are
                                // cleared, then FO_ROOM_POS and the block positions are rebuilt.
                                vfquery = " DELETE FROM FO_RM_BLK_POS " +
                                          " WHERE " +
                                          " COMPANY_ID = '" + crCompanyID + "'  AND " +
                                          " TRN_TYPE IN(2,3,4)  AND " +
                                          " RM_BLK_NO  = " + VBLKNO + "  AND " +
                                          " RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = vfquery;
                                cmdTran.ExecuteNonQuery();

                                //Update all the FO_ROOM_POS with Orginal Block room type
                                if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt),
                                    wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(),
                                    wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran
                                    ))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }

                                // On the second pass this branch would write type 3; on the first
                                // pass it writes 2.
                                vBlk_Type = "2";
                                if (intTr == 1)
                                    vBlk_Type = "3";

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                     Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, vBlk_Type, Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (vBlk_Type == "3" || vBlk_Type == "4")
                            {
                                // For a type 3 pass, only TRN_TYPE 6 positions are cleared before
                                // the block positions are written.
                                vfquery = " DELETE FROM FO_RM_BLK_POS " +
                                          " WHERE " +
                                          " COMPANY_ID = '" + crCompanyID + "'  AND " +
                                          " TRN_TYPE   = 6  AND " +
                                          " RM_BLK_NO  = " + VBLKNO + "  AND " +
                                          " RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = vfquery;
                                cmdTran.ExecuteNonQuery();

                                // Only a set flexible room type makes a second pass happen, so
                                // this branch writes type 3.
                                vBlk_Type = "6";
                                if (wsFlxiRmTy != "")
                                    vBlk_Type = "3";

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                     Convert.ToInt16(wsRms), sRmpin.Trim(), wsPmrno.ToString(), VBLKNO, vBlk_Type, Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                        }
                    }

                }
                #endregion
            }
            #endregion

            #region Store Child Charges
            // Replaces the reservation's single Fo_Reserve_C row. The first child band's charges
            // live on Fo_Reserve itself, and bands 2 and 3 are kept here.
            rQuery = " Delete From Fo_Reserve_C Where Company_ID  = '" + crCompanyID.Trim() + "'" +
                       "And R_No = " + wsPmrno;
            cmdTran.CommandText = rQuery;
            cmdTran.ExecuteNonQuery();
            // Every value is quoted, including R_No and the amounts, and SQL Server converts them
            // to the column types. The _f values are the foreign currency amounts.
            rQuery = "insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F) " +
            " values ('" + crCompanyID.ToString() + "','" + wsPmrno + "','" +
            wsEcam2 + "','" + wsEcam3 + "','" + wsEcam2_f + "','" + wsEcam3_f + "','" + wsPcam2 + "','" + wsPcam3 + "','" +
            wsPcam2_f + "','" + wsPcam3_f + "')";

            cmdTran.CommandText = rQuery;
            cmdTran.ExecuteNonQuery();
            #endregion

            #region FO_RESERVE_DET

            // Writes one AAFO0M0018 row per _dtTrfLog row. With an empty table, this section and
            // the edit history copy inside it are skipped.
            if (_dtTrfLog.Rows.Count > 0)
            {
                // Intcnt counts statements waiting in strBulkData, which holds up to 100 before
                // they are sent.
                int Intcnt = 0;
                string strBulkData = "";
                Hashtable htOutput = null;
                string vUserDate = "";

                for (int intJ = 0; intJ <= _dtTrfLog.Rows.Count - 1; intJ++)
                {
                    DateTime dArrdate;
                    // ArriveDt is the night's date, stored as yyyy-MM-dd in T_DT. The row also
                    // replaces wsRmty with its own room type.
                    dArrdate = Convert.ToDateTime(_dtTrfLog.Rows[intJ]["ArriveDt"]);
                    wsTDate = dArrdate.ToString("yyyy-MM-dd");
                    wsTRtty = _dtTrfLog.Rows[intJ]["RateTyId"].ToString().Trim();
                    wsRmty = _dtTrfLog.Rows[intJ]["RoomTyId"].ToString().Trim();

                    // A blank TrfAmt keeps the amount from the previous row.
                    if (_dtTrfLog.Rows[intJ]["TrfAmt"].ToString().Trim() != "")
                        wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[intJ]["TrfAmt"].ToString().Trim());

                    // Positive amounts are rounded to two places, so 123.456 becomes 123.46.
                    if (wsCTTa1 > 0)
                        wsCTTa1 = Math.Round(wsCTTa1, 2);

                    // All four tariff columns T_TR to T_TR4 receive the same nightly amount.
                    wsCTTa2 = wsCTTa1;
                    wsCTTa3 = wsCTTa1;
                    wsCTTa4 = wsCTTa1;

                    // Setting these to -1 (and wsRS_IND to 0) means the greater-than-zero checks
                    // below leave T_C1 to T_C3, D_P, D_A, ADL, CHD1 to CHD3 and RS_IND out of the
                    // row.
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
                    wsRS_IND = 0;
                    wsTERmTy = crRoomType;
                    TQuery = string.Empty;

                    // On edit, the first night copies the existing detail rows into history and
                    // deletes them, so the nightly rows written afterwards replace them.
                    if (wsReqTy == (int)clsCommonData.wResType.eResEdit)
                    {
                        if (intJ == 0)
                        {
                            try
                            {
                                // Each history batch takes the next serial: with an existing
                                // maximum S_N of 3, the copied rows get 4, and with no history
                                // they get 1. A failure of this copy is ignored, and the delete
                                // below still runs.
                                TQuery = @"INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,
                                        R_TY,RM_TY,T_PX,C_ID,
                                        A_DT,D_DT,U_DT,U_BY,C_BY,
                                        C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,
                                        A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND)
                                        SELECT '" +
                            crCompanyID + "' ,'R'," + wsPmrno + " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1' " +
                            " ELSE MAX(CONVERT(NUMERIC,S_N))+1 END  FROM AAFO0M0731 WHERE COMPANY_ID='" + crCompanyID + "' AND " +
                            " R_NO=" + wsPmrno + ") AS S_N," +
                            "T_DT,'" + CRSUserID + "'," + wsGMTDT + ",NULL,R_TY,RM_TY,T_PX,C_ID,A_DT, D_DT,U_DT,U_BY,C_BY," + @" C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I," +
                            "A_P,C1_P,C2_P, C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND " +
                                          "from AAFO0M0018 where  COMPANY_ID='" + crCompanyID + "' AND R_NO=" + wsPmrno + "";
                                cmdTran.CommandText = TQuery;
                                cmdTran.ExecuteNonQuery();
                            }
                            catch (Exception execp3)
                            {
                            }
                            // Deletes every existing nightly row of the reservation before the new
                            // ones are added.
                            TQuery = "";
                            TQuery = "Delete from AAFO0M0018 where COMPANY_ID='" + crCompanyID + "' and R_NO=" + wsPmrno;
                            cmdTran.CommandText = TQuery;
                            cmdTran.ExecuteNonQuery();
                        }
                    }

                    // Because wsGMTDT is an SQL expression, it is evaluated with SELECT to get
                    // text that can go into the hashtable as U_DT and C_DT.
                    cmdTran.CommandText = "SELECT " + wsGMTDT;
                    string vDate = Convert.ToString(cmdTran.ExecuteScalar());
                    Intcnt = Intcnt + 1;
                    // Each night gets a fresh column map. Numeric values are added under keys
                    // starting with #, text values under plain names.
                    htOutput = new Hashtable();
                    htOutput.Add("COMPANY_ID", crCompanyID);
                    htOutput.Add("#R_NO", wsPmrno);
                    htOutput.Add("T_DT", wsTDate);
                    htOutput.Add("R_TY", wsCTRtTyn);
                    htOutput.Add("RM_TY", wsRmty);
                    htOutput.Add("#T_PX", Pax);
                    htOutput.Add("C_ID", wsCurid);
                    htOutput.Add("A_DT", wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.DMY_H));
                    htOutput.Add("D_DT", wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.DMY_H));
                    htOutput.Add("U_DT", vDate);
                    htOutput.Add("U_BY", CRSUserID);
                    htOutput.Add("C_BY", CRSUserID);
                    htOutput.Add("C_DT", vDate);
                    htOutput.Add("#T_TR", wsCTTa1);
                    htOutput.Add("#T_TR2", wsCTTa2);
                    htOutput.Add("#T_TR3", wsCTTa3);
                    htOutput.Add("#T_TR4", wsCTTa4);
                    if (wsCTEcAmt1 > 0)
                        htOutput.Add("#T_C1", wsCTEcAmt1);

                    if (wsCTEcAmt2 > 0)
                        htOutput.Add("#T_C2", wsCTEcAmt2);

                    if (wsCTEcAmt3 > 0)
                        htOutput.Add("#T_C3", wsCTEcAmt3);

                    // T_EA takes wsCTEaAmt, which this loop does not reset, so it carries whatever
                    // value the field already held.
                    htOutput.Add("#T_EA", wsCTEaAmt);
                    htOutput.Add("RT_T", wsTRtty);

                    if (wsTrfDPER > 0)
                        htOutput.Add("#D_P", wsTrfDPER);
                    if (wsTrfDAMT > 0)
                        htOutput.Add("#D_A", wsTrfDAMT);

                    htOutput.Add("D_R", wsTrfDRES);
                    htOutput.Add("D_TY", wsTrfDTY);
                    htOutput.Add("CMP_ID", wsETECmpId);
                    htOutput.Add("TRV_ID", wsETETrvId);

                    if (wsETEaAmt > 0)
                        htOutput.Add("#ADL", wsETEaAmt);
                    if (wsETEcAmt1 > 0)
                        htOutput.Add("#CHD1", wsETEcAmt1);
                    if (wsETEcAmt2 > 0)
                        htOutput.Add("#CHD2", wsETEcAmt2);
                    if (wsETEcAmt3 > 0)
                        htOutput.Add("#CHD3", wsETEcAmt3);
                    if (wsRS_IND > 0)
                        htOutput.Add("#RS_IND", wsRS_IND);

                    // Appends this night's INSERT for AAFO0M0018 to the pending text.
                    strBulkData = clsCommonData.Insert_DataBulk("AAFO0M0018", htOutput, strBulkData);

                    // Sends the batch after every 100 nights and after the last one. Example: 250
                    // nights are sent after night 100, night 200, and then night 250 with 50
                    // statements.
                    if (Intcnt == 100 || ((_dtTrfLog.Rows.Count - 1) == intJ))
                    {
                        string sQry = "";
                        sQry = strBulkData + ";";
                        if (sQry != "")
                        {
                            cmdTran.CommandText = sQry;
                            cmdTran.ExecuteNonQuery();
                        }

                        Intcnt = 0;
                        strBulkData = "";
                    }
                }
            }
            #endregion

            #region Insert Food+FO_RESERVE_DET

            // Package lines are cleared and rebuilt only when wsDisFood is 1; any other value
            // leaves existing AAFO0M0121 rows untouched.
            if (wsDisFood == 1)
            {
                TQuery = "";
                TQuery = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + crCompanyID.Trim() + "' and R_NO=" + wsPmrno;
                cmdTran.CommandText = TQuery;
                cmdTran.ExecuteNonQuery();
            }

            if (wsDisFood == 1)
            {
                string TranCurrentDate = "";
                string[] _tempArriveDate;
                // Builds the arrival key. With IsDBool true, 05/03/2024 splits into 05, 03 and
                // 2024, and the year is cut to 24. Since isRate is true, the key becomes 240305.
                _tempArriveDate = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');

                if (_tempArriveDate[2].Length > 2)
                    _tempArriveDate[2] = _tempArriveDate[2].Substring(2, 2);

                if (_tempArriveDate[0].Length == 1)
                    _tempArriveDate[0] = "0" + _tempArriveDate[0];
                if (_tempArriveDate[1].Length == 1)
                    _tempArriveDate[1] = "0" + _tempArriveDate[1];
                if (isRate == true)
                {
                    if (IsDBool == true)
                    {
                        TranCurrentDate = _tempArriveDate[2] + _tempArriveDate[1] + _tempArriveDate[0];
                    }
                    else
                    {
                        TranCurrentDate = _tempArriveDate[2] + _tempArriveDate[0] + _tempArriveDate[1];
                    }
                }
                else
                {
                    if (IsDBool == true)
                    {
                        TranCurrentDate = _tempArriveDate[1] + _tempArriveDate[0];
                    }
                    else
                    {
                        TranCurrentDate = _tempArriveDate[0] + _tempArriveDate[1];
                    }
                }



                // Looks up PK_ID for the booked room, currency and rate whose FROM_DT to TO_DT
                // text range holds the arrival key.
                TQuery = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF " +
                         " WHERE " +
                         " COMPANY_ID='" + crCompanyID + "' AND" +
                         " CURRENCY_ID ='" + crCurrency.Trim() + "' AND " +
                         " ROOM_TY_ID ='" + crRoomType.Trim() + "' ";
                // With no rate code, the rate filter is dropped and the first matching room and
                // currency row is used.
                if (crRateCode != null)
                    TQuery += " AND RATE_TY_ID ='" + crRateCode.Trim() + "'";
                TQuery = TQuery +
                         " AND '" + TranCurrentDate + "' >= FROM_DT AND " +
                         " '" + TranCurrentDate + "' <= TO_DT ";
                cmdTran.CommandText = TQuery;

                string cPackageCode;
                // Convert.ToString gives an empty string for both no row and a NULL PK_ID, and
                // either one skips package creation.
                cPackageCode = Convert.ToString(cmdTran.ExecuteScalar());
                int ln = 1;
                // PK_ID is a comma list of package ids. Example: "P1,P2" inserts P1's items first,
                // then P2's.
                if (cPackageCode != "")
                {
                    string[] codeSplit = cPackageCode.Split(',');
                    // Type 1 rows are the package items of AAFO0M0120; type 2 rows are the
                    // company's outlet revenues. Both are ordered by type, then sequence.
                    TQuery = @" SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3,  C_UR,IT_ID,
                                IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY,
                                CONVERT(DECIMAL(9,2),RT_A) AS RT_A ,
                                CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM ,
                                CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 ,
                                CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 ,
                                CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3,
                                SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND  FROM AAFO0M0120 WHERE COMPANY_ID='" + crCompanyID + "'" +
                            "  UNION ALL  SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, NULL, NULL," +
                            "  REVENUE_NM  AS NAME, ISNULL(NULL,0)AS B_IND, NULL, NULL,  NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C" +
                            "   WHERE A.COMPANY_ID = '" + crCompanyID + "' AND " +
                            "   A.COMPANY_ID=B.COMPANY_ID AND  A.REVENUE_ID= B.REVENUE_ID AND " +
                            "   A.COMPANY_ID=C.COMPANY_ID AND  A.OUTLET_ID= C.OUTLET_ID AND   A.OUTLET_ID <> 'AL' ORDER BY TYPE, SEQ_NO ";
                    crSql = TQuery;

                    DataTable dt = new DataTable();
                    cmdTran.CommandText = crSql;
                    SqlDataReader dr = cmdTran.ExecuteReader();
                    dt.Load(dr);
                    // These locals carry the values for the INSERT of the current matching row.
                    int cnt = 1, chk = 0, cInd = 0;
                    string type = "", Tvalue = "", rvalue = "", Cvalue = "", Avalue = "", Evalue = "", IndInit = "";
                    foreach (string s in codeSplit)
                    {
                        foreach (DataRow dr1 in dt.Rows)
                        {
                            if (s.Trim() != "")
                            {
                                type = dr1["TYPE"].ToString().Trim();
                                // The id from the list is compared untrimmed, while ID1 is
                                // trimmed.
                                if (s == dr1["ID1"].ToString().Trim())
                                {
                                    string ChargeAmt = "0";

                                    // Item rows are marked P with their package id and item id.
                                    // The other branch marks R and takes the revenue and outlet
                                    // ids.
                                    if (type == "1")
                                    {
                                        Avalue = "P";
                                        Evalue = dr1["ID1"].ToString().Trim();
                                        if (dr1["IT_ID"].ToString().Trim() != "")
                                            IndInit = dr1["IT_ID"].ToString().Trim();
                                        Tvalue = "";
                                        rvalue = "";
                                    }
                                    else
                                    {
                                        Avalue = "R";
                                        Evalue = "";
                                        IndInit = "";
                                        Tvalue = dr1["ID3"].ToString().Trim();
                                        rvalue = dr1["ID2"].ToString().Trim();
                                    }
                                    string DName = dr1["NAME"].ToString().Trim();
                                    if (dr1["C_UR"].ToString().Trim() != "")
                                        Cvalue = dr1["C_UR"].ToString().Trim();

                                    string vChType = "";
                                    if (dr1["CH_TY"] != null)
                                        vChType = dr1["CH_TY"].ToString().Trim();
                                    // A blank amount is read as 0 before conversion, so a NULL
                                    // RT_RM becomes 0.0.
                                    if (dr1["RT_RM"] != null)
                                        ChargeAmt = dr1["RT_RM"].ToString().Trim();
                                    if (ChargeAmt == "")
                                        ChargeAmt = "0";
                                    double RT_RM = Convert.ToDouble(ChargeAmt);

                                    if (dr1["RT_A"] != null)
                                        ChargeAmt = dr1["RT_A"].ToString().Trim();
                                    if (ChargeAmt == "")
                                        ChargeAmt = "0";
                                    double RT_A = Convert.ToDouble(ChargeAmt);

                                    if (dr1["RT_C1"] != null)
                                        ChargeAmt = dr1["RT_C1"].ToString().Trim();
                                    if (ChargeAmt == "")
                                        ChargeAmt = "0";
                                    double RT_C1 = Convert.ToDouble(ChargeAmt);

                                    if (dr1["RT_C2"] != null)
                                        ChargeAmt = dr1["RT_C2"].ToString().Trim();
                                    if (ChargeAmt == "")
                                        ChargeAmt = "0";
                                    double RT_C2 = Convert.ToDouble(ChargeAmt);

                                    if (dr1["RT_C3"] != null)
                                        ChargeAmt = dr1["RT_C3"].ToString().Trim();
                                    if (ChargeAmt == "")
                                        ChargeAmt = "0";
                                    double RT_C3 = Convert.ToDouble(ChargeAmt);

                                    // B_IND arrives as 0 when NULL through the query's ISNULL.
                                    // C_IND is converted the same way.
                                    if (dr1["B_IND"] != null)
                                        chk = Convert.ToInt16(dr1["B_IND"].ToString().Trim());
                                    cInd = Convert.ToInt16(dr1["C_IND"].ToString().Trim());

                                    // Each line is stored with S_NO and SR_NO both set to ln. P_ID
                                    // holds the package id, or NULL for revenue rows.
                                    crSql = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT," +
                                            " E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM ,RT_A ,RT_C1 ,RT_C2 ,RT_C3 , RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT)" +
                                            " VALUES(" +
                                        "'" + crCompanyID + "'," + wsPmrno + ", " + ln + "," + "";
                                    // Evalue is the package id for item rows and empty for revenue
                                    // rows.
                                    if (Evalue != "")
                                        crSql = crSql + "'" + Evalue + "' ,";
                                    else
                                        crSql += "NULL,";

                                    // The stay runs from S_DT to E_DT and comes from crArrival and
                                    // crDeparture, with R_IND 1, P_IND NULL and Q_TY 1. Quotes in
                                    // the item name are doubled so the literal stays intact.
                                    crSql += ln + ", '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) + "',  " +
                                            "'" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) + "',  1" +
                                            ",NULL,'" + Cvalue + "',1" +
                                            ",'" + IndInit + "','" + DName.Replace("'", "''") + "'," + RT_A + ", " + RT_C1 + ", " + RT_C2 + "," + RT_C3 + "," + RT_RM + ",'" + vChType + "', " + chk + "," + cInd + ",'" + Avalue + "',";
                                    if (Tvalue != "")
                                        crSql = crSql + "'" + Tvalue + "' ,";
                                    else
                                        crSql += "NULL,";
                                    if (rvalue != "")
                                        crSql = crSql + "'" + rvalue + "',";
                                    else
                                        crSql += "NULL,";
                                    // U_BY takes crUser here, whereas the reservation rows use
                                    // CRSUserID.
                                    crSql = crSql + "'" + crUser + "'," + wsGMTDT + ")";

                                    cmdTran.CommandText = crSql;
                                    int intRes = cmdTran.ExecuteNonQuery();
                                    crSql = "";
                                    // ln grows only when a line is inserted, so numbering has no
                                    // gaps.
                                    ln++;
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            #region room pos
            // All of the reservation's A room positions are deleted before one set is recreated
            // for its status.
            if (!fnRoomPosDelete(crCompanyID.Trim(), "A", wsPmrno.ToString(), "1", "", cmdTran))
                throw new Exception("fnRoomPosDelete");
            // The three statuses differ only in the next-to-last argument: empty for confirmed,
            // "1" for cancelled and "2" for tentative. Any other status gets no room positions.
            if (wsStat == (int)clsCommonData.eResStatus.eResConfirmed)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                    Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "", cmdTran
                    ))
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == (int)clsCommonData.eResStatus.eResCancelled)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                    Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "1", cmdTran
                    ))
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == (int)clsCommonData.eResStatus.eResTentative)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                    Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "2", cmdTran
                    ))
                    throw new Exception("fnRoomPosCreate");
            }
            #endregion

            #region XTRA_REC
            // Removes every Fo_Reserve_Det row of the reservation on both edit and new saves.
            rQuery = " Delete From Fo_Reserve_Det Where Company_ID = '" + crCompanyID + "' And Reserve_No = " + wsPmrno;
            cmdTran.CommandText = rQuery;
            cmdTran.ExecuteNonQuery();
            if (wsReqTy == (int)clsCommonData.wResType.eResNew || wsResty.Trim() == "N")
            {
            }
            #endregion

            // Reaching here means every statement ran; any earlier failure left by throwing.
            return true;
        }

        private static string fnResvTextParam(SqlCommand cmd, string name, string value)
        {
            // A null value is stored as an empty string, so a parameterised column receives ''
            // rather than NULL.
            cmd.Parameters.AddWithValue(name, value ?? string.Empty);
            return name;
        }
        #endregion
    }
}
