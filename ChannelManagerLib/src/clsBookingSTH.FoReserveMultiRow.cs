/*
 * Writes one channel-manager booking into the front-office reservation tables, running every
 * statement through the single SqlCommand passed in. It first derives the reservation status,
 * tariff count, plan amounts, and the deposit and travel-agent indicators. It then either updates
 * an existing FO_RESERVE row, keeping history copies in FO_RESERVE1 and optionally FO_RESERVE2, or
 * builds a new FO_RESERVE insert. After that it rebuilds block positions, the Fo_Reserve_C row,
 * the daily tariff log, package inclusion rows and room positions for the same reservation number.
 * Inputs and many results live in the class's ws and cr fields, and all statements share cmdTran's
 * parameter collection.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using CommonFunction;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        /// <summary>
        /// Returns false only when the modify path finds no matching FO_RESERVE row, and that
        /// happens before any of this method's own INSERT, UPDATE or DELETE statements run. Other
        /// failures are either swallowed by an empty catch or surface as exceptions. _dtTrfLog is
        /// read through Rows.Count, so it must not be null; an empty table just skips the tariff
        /// log. A non-zero intReInst adds the FO_RESERVE2 copy on modification. cmdTran is executed
        /// directly, so its connection must already be open.
        /// </summary>
        private bool CreateFoReserve_MultiRow(DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, CommonFunction.GreenwichMeanTime objGlobTime, clsCommonData objCmnData)
        {
            //****** DEclaration
            int Pax = 0;
            int TarCnt = 0;
            string strContNm = string.Empty;
            string strColumns = string.Empty;
            string strValues = string.Empty;
            string strRes = string.Empty;

            StringBuilder strQry = new StringBuilder();
            // TotTrf is spliced into the INSERT as raw SQL text for DEPOSIT_AMT. It starts as the
            // literal NULL and becomes the number only when the deposit indicator is 1 and
            // crTotTrf is above zero.
            string TotTrf = "NULL";
            string Utc = "";
            // gmttime is fed to fnGetGMT, which returns crsGmtExpr, a SQL expression rather than a
            // value. It is concatenated into UPDATE_DT, A_DT, AMN_DT and U_DT assignments, and run
            // as SELECT crsGmtExpr wherever the code needs the current server-side time as text.
            string gmttime = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1"); //For CRS UTC Time
            string crsGmtExpr = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.CRS, gmttime, ref Utc); //For CRS UTC Time

            // Binds a value to cmdTran and returns the placeholder to splice into SQL. The name
            // comes from the current parameter count, so right after Parameters.Clear the first
            // call yields @p0, the next @p1, and so on. Clearing before each statement restarts
            // the numbering and drops values bound for the previous command. A null value is
            // stored as an empty string, so columns filled through this helper receive an empty
            // string rather than NULL.
            Func<object, string> SqlParam = delegate (object value)
            {
                string name = "@p" + cmdTran.Parameters.Count;
                cmdTran.Parameters.AddWithValue(name, value ?? string.Empty);
                return name;
            };
            //****** DEclaration

            CRSUserID = crGdsCode;
            strComPmsId = crCompanyCode;

            //******Get wsStat And wsConvr Details starts
            if (crGdsCode == "WIN")
            {
                // Only the WIN channel takes its reservation status from crReserveSts, and
                // Convert.ToByte throws when that value is not numeric or lies outside 0 to 255.
                // The status is written to Reserve_Status and Reserve_Ty, and it decides which
                // room-position variant is created at the end.
                wsStat = Convert.ToByte(crReserveSts);
            }
            else
            {
                wsStat = 1;
            }
            // wsConvr is fixed at 1 here, so the Conv_Rate written by both the update and the
            // insert is 1.
            wsConvr = 1;
            //******Get wsStat And wsConvr Details ends

            strTravPmsId = crTrvAgentCode;

            //******Get TOTAL of Adult and Child ,TariffCount
            Pax = wsAdl + wsCh1 + wsCh2 + wsCh3;
            // Pax counts adults plus the three child groups; for example, 2 adults and one child
            // in wsCh1 give 3. This total feeds the tariff-count lookup here, and later the Pax
            // column and the tariff log.
            wsTrcnt = fnGetNewTariffCount(crCompanyID, wsRmty.Trim(), Pax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
            // getPlanTrf supplies a first plan id. The fnRetPlanId lookup below replaces it,
            // together with the plan amounts, whenever that lookup returns a row.
            wsPlnid = objCmnData.getPlanTrf(crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, wsInit.csDate.wFormatDate(wsAdt), cmdTran, IsDBool);

            //Get Plan ID
            try
            {
                // Only the first returned row is used. Each amount is parsed only when its text is
                // non-blank, so a blank column leaves the earlier wsPlnAmt or wsPcam value in
                // place. A non-numeric amount throws into the catch after wsPlnid has already been
                // replaced.
                DataTable dtPlan = objCmnData.fnRetPlanId(cmdTran, crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, crArrival, crDeparture);
                if (dtPlan != null && dtPlan.Rows.Count > 0)
                {
                    wsPlnid = dtPlan.Rows[0]["DPlanId"].ToString().Trim();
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
            catch (Exception ex)
            {
                // A failure in the plan lookup is written to the database log and the method
                // carries on with whatever plan values were set; a failure of the logging call
                // itself is ignored.
                try
                {
                    ClsDataBaseLog objFoRptData = new ClsDataBaseLog();
                    objFoRptData.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception ex2)
                {

                }
            }

            //Deposit indicator and travel agent
            int depositInd = 0;
            string trvAgentId = "";
            try
            {
                // Reads the D1_IND and Y1_IND indicators from the active row for this company,
                // with ISNULL turning missing values into 0. DataTable.Load reads the reader's
                // rows before cmdTran is reused. With no row, depositInd stays 0 and the
                // TravelAgent field keeps whatever value it already held.
                cmdTran.Parameters.Clear();
                crSql = "SELECT ISNULL(D1_IND,0) AS D1IND ,ISNULL(Y1_IND,0) AS Y1IND FROM YYINTM0105 WHERE COMPANY_ID=" + SqlParam(crCompanyID) + " AND A_IND=1";
                cmdTran.CommandText = crSql;
                DataTable dtInd = new DataTable();
                SqlDataReader drInd = cmdTran.ExecuteReader();
                dtInd.Load(drInd);
                if (dtInd.Rows.Count > 0)
                {
                    depositInd = Convert.ToInt32(dtInd.Rows[0]["D1IND"].ToString().Trim());
                    TravelAgent = Convert.ToInt32(dtInd.Rows[0]["Y1IND"].ToString().Trim());
                }

                // With TravelAgent at 1, the agent id is looked up by crBusSource. ExecuteScalar
                // returns null when nothing matches, and Convert.ToString turns that into an empty
                // string, leaving trvAgentId blank.
                if (TravelAgent == 1)
                {
                    cmdTran.Parameters.Clear();
                    crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID=" + SqlParam(crCompanyID.Trim()) + " AND T_REF_ID = " + SqlParam(crBusSource);
                    cmdTran.CommandText = crSql;
                    trvAgentId = Convert.ToString(cmdTran.ExecuteScalar());
                }

                // Any exception in this block is swallowed, leaving depositInd, trvAgentId and
                // TotTrf at whatever values they had reached before the failure.
                if (depositInd == 1 && crTotTrf > 0)
                {
                    TotTrf = crTotTrf.ToString();
                }
            }
            catch (Exception)
            {
            }

            //Package applicable
            try
            {
                // wsDisFood drives two later steps: any non-zero value writes DISC_FOOD, and
                // exactly 1 rebuilds the package inclusion rows in AAFO0M0121.
                wsDisFood = objCmnData.fnCheckPackageApplicable(crCompanyID, cmdTran, crArrival, IsTrfYrAppl, IsDBool, crRoomType, crRateCode, crCurrency);
            }
            catch (Exception ex)
            {
                try
                {
                    ClsDataBaseLog objFoRptData = new ClsDataBaseLog();
                    objFoRptData.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception ex2)
                {

                }
            }

            //Modify existing reservation
            if ((wsReqTy == 2 && wsResty.Trim() == "E") || crChmgrMode.ToUpper() == "MODIFY")
            {
                // Modification is chosen by request type 2 with reservation type E, or by
                // channel-manager mode MODIFY in any letter case. The new-reservation block
                // further down has its own test and is evaluated separately.
                cmdTran.Parameters.Clear();
                string strSql = "Select * From Fo_Reserve Where Company_Id = " + SqlParam(crCompanyID);

                // R_No is only part of the key when W3_IND is on, and the UPDATE below filters
                // on R_No under the same condition.
                if (W3_IND == 1)
                    strSql += " And R_No = " + wsPmEno;

                // wsPmrno is concatenated into the SQL as text, while the company id and the
                // channel-manager reservation id go through SqlParam. The O_NM_LINE filter narrows
                // the lookup to the channel's own line when crChmgrResId is set.
                strSql += " And Reserve_No = " + wsPmrno;

                if (crChmgrResId != null && crChmgrResId != "")
                {
                    strSql += " AND O_NM_LINE=" + SqlParam(crChmgrResId);
                }

                cmdTran.CommandText = strSql;
                SqlDataAdapter cmdResvDupchk = new SqlDataAdapter(cmdTran);
                DataSet dsResvDupchk = new DataSet();
                cmdResvDupchk.Fill(dsResvDupchk);

                // No matching row means there is nothing to modify, so the method returns false
                // here, before anything is written.
                if (!(dsResvDupchk.Tables[0].Rows.Count > 0))
                {
                    return false;
                }

                //For Guest statius Starts
                try
                {
                    string strGStatus = "";
                    string strMsg = "";
                    // Merges the stored SP_INSTRUCT and SP_MESSAGE values with the incoming
                    // remarks, because the UPDATE below overwrites both columns.
                    strGStatus = dsResvDupchk.Tables[0].Rows[0]["SP_INSTRUCT"].ToString().Trim();
                    strMsg = dsResvDupchk.Tables[0].Rows[0]["SP_MESSAGE"].ToString().Trim();

                    // When the stored text is non-blank and does not already contain the incoming
                    // remark (compared case-insensitively), the stored text goes first. For
                    // example, stored 'VIP' plus incoming 'Late arrival' gives 'VIP,  Late
                    // arrival', cut to 1000 characters. When the stored text already contains the
                    // remark, only the stored text is kept. A blank incoming remark always counts
                    // as contained, so the stored text wins. A blank stored text leaves the
                    // incoming remark unchanged.
                    if (strGStatus != "")
                    {
                        if (!strGStatus.Trim().ToUpper().Contains(wsRemr1.Trim().ToUpper()))
                        {
                            wsRemr1 = strGStatus + ",  " + wsRemr1.Trim();
                            if (wsRemr1.Length > 1000)
                                wsRemr1 = wsRemr1.Substring(0, 1000);
                        }
                        else
                            wsRemr1 = strGStatus;
                    }

                    // wsRemr2 follows the same merge rule against SP_MESSAGE. Any exception during
                    // the merge is swallowed, and the remarks stay as they were at that point.
                    if (strMsg.Trim() != "")
                    {
                        if (!strMsg.Trim().ToUpper().Contains(wsRemr2.Trim().ToUpper()))
                        {
                            wsRemr2 = strMsg + ",  " + wsRemr2.Trim();
                            if (wsRemr2.Length > 1000)
                                wsRemr2 = wsRemr2.Substring(0, 1000);
                        }
                        else
                            wsRemr2 = strMsg;
                    }

                }
                catch (System.Exception excep)
                {
                }
                //For Guest statius ends

                //Update A_dt if Null
                cmdTran.Parameters.Clear();
                strQry.Clear();
                // Back-fills a missing A_Dt from Update_Dt. The FO_RESERVE1 check below joins on
                // A_DT by equality, and NULL never compares equal, so a row left with a NULL A_Dt
                // could never be matched there.
                strQry.Append(" Update FO_RESERVE set A_Dt = Update_Dt where  Company_Id = " + SqlParam(crCompanyID.Trim()) + " and Reserve_No = " + wsPmrno + " and A_Dt is null");
                if (crChmgrResId != null && crChmgrResId != "")
                {
                    strQry.Append(" AND O_NM_LINE=" + SqlParam(crChmgrResId));
                }
                cmdTran.CommandText = strQry.ToString();
                cmdTran.ExecuteNonQuery();

                // With a non-zero intReInst, the current FO_RESERVE row is copied into FO_RESERVE2
                // before it is changed. The last three selected items are not columns but
                // wsRes_Ty, wsReInstB_Dt and wsReInst_Rson, filling RES_TY, B_DT and U_RES.
                // UPDATE_BY and UPDATE_DT land in U_BY and U_DT.
                if (intReInst != 0)
                {
                    cmdTran.Parameters.Clear();
                    strQry.Clear();
                    strQry.Append("INSERT INTO FO_RESERVE2(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES) " +
                      " SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT," +
                      " CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID," +
                      " CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL," +
                      " ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID," +
                      " GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR," +
                      " TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR," +
                      " WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT,");
                    strQry.Append(wsRes_Ty + "," + SqlParam(wsReInstB_Dt) + "," + SqlParam(wsReInst_Rson) +
                        " FROM FO_RESERVE Where Company_Id = " + SqlParam(crCompanyID.Trim()) + " and Reserve_No =' " + wsPmrno + "'");
                    if (crChmgrResId != null && crChmgrResId != "")
                    {
                        strQry.Append(" AND O_NM_LINE=" + SqlParam(crChmgrResId));
                    }
                    cmdTran.CommandText = strQry.ToString();
                    cmdTran.ExecuteNonQuery();
                }

                //Insert TO Fo_Reserve1 Starts
                cmdTran.Parameters.Clear();
                SQL = "";
                // Counts FO_RESERVE1 rows that match the current FO_RESERVE row on company,
                // reservation number and A_DT. The UPDATE below resets A_DT to the current server
                // time, so a later modification finds no match here and takes another snapshot.
                SQL = " SELECT COUNT(*)AS COUNT FROM FO_RESERVE A " +
                        " INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT " +
                        " AND A.Reserve_No = " + wsPmrno +
                        " where A.Company_Id = " + SqlParam(crCompanyID.Trim());
                cmdTran.CommandText = SQL;
                // Convert.ToInt16 expects the count to fit in a short; the result is kept in the
                // class field cnt.
                cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                // Select * copies every column by position, so this insert works only while
                // FO_RESERVE1 has the same columns in the same order as FO_RESERVE.
                if (cnt == 0)
                {
                    cmdTran.Parameters.Clear();
                    strQry.Clear();
                    strQry.Append("Insert Into FO_RESERVE1  Select * from FO_RESERVE Where Company_Id = " + SqlParam(crCompanyID.Trim()) + " and Reserve_No =' " + wsPmrno + "'");
                    cmdTran.CommandText = strQry.ToString();
                    cmdTran.ExecuteNonQuery();
                }

                //Update Record IN FO_RESERVE - Starts
                cmdTran.Parameters.Clear();
                strQry.Clear();
                // The SET list is built in one StringBuilder. Every entry up to the sharer clause
                // ends with its own comma, and every entry after it starts with one. A new column
                // must follow the convention of its position, or the statement will not parse.
                strQry.Append("Update Fo_Reserve set ");
                strQry.Append(" Room_Ty_Id=" + SqlParam(wsRmty.Trim()) + ",");
                // Dates are formatted by wFormatDate as year-month-day text and quoted inline
                // instead of being bound as parameters.
                strQry.Append(" Arrival_Dt='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.YMD_HMS) + "',");
                strQry.Append(" Arrival_Tm=" + SqlParam(wsAtm.Trim()) + ",");
                // Optional flight text is cut to 30 characters on the server with Left, or set to
                // NULL when the trimmed input is blank; the untrimmed value is what gets bound.
                if (wsAfl.Trim() != "")
                {
                    strQry.Append(" Arrival_Flight= Left(" + SqlParam(wsAfl) + ",30),");
                }
                else
                {
                    strQry.Append(" Arrival_Flight=NULL,");
                }
                strQry.Append(" Departure_Dt='" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.YMD_HMS) + "',");
                strQry.Append(" Departure_Tm=" + SqlParam(wsDtm.Trim()) + ",");
                if (wsDfl.Trim() != "")
                {
                    strQry.Append(" Departure_Flight= Left(" + SqlParam(wsDfl) + ",30),");
                }
                else
                {
                    strQry.Append(" Departure_Flight=NULL,");
                }

                strQry.Append(" Reserve_Rooms=" + wsRms + ",");
                strQry.Append(" Pax=" + Pax + ",");
                strQry.Append(" Adult=" + wsAdl + ",");
                strQry.Append(" Child=" + wsCh1 + ",");
                strQry.Append(" Ch_2=" + wsCh2 + ",");
                strQry.Append(" Ch_3=" + wsCh3 + ",");
                // A4_Ind takes wsInf only when J1_IND is 1; otherwise it is cleared.
                if (J1_IND == 1)
                    strQry.Append(" A4_Ind=" + SqlParam(wsInf) + ",");
                else
                    strQry.Append(" A4_Ind=NULL,");
                strQry.Append(" Guest_Id=" + wsPGid + ",");
                strQry.Append(" Gend_Id=" + SqlParam(wsGgend.Trim()) + ",");
                if (wsCnm.Trim() != "")
                    strQry.Append(" GUEST_PARTY_NM=Left(" + SqlParam(wsCnm) + ",40),");
                else
                    strQry.Append(" GUEST_PARTY_NM=NULL,");
                strQry.Append(" Guest1_Title_Id=" + SqlParam(wsGtit.Trim()) + ",");
                // With DefaultNameInd 0 or 1 the guest name is 'Last, First'; with only a last
                // name it is 'Last, ', and with only a first name it is just 'First'. If both
                // parts are blank, vGstNm keeps its earlier value, since it is a class field.
                // DefaultNameInd 2 writes 'First Last'. Any other value leaves Guest1_NM out of
                // the SET list, so the stored name is kept.
                if (DefaultNameInd == 1 || DefaultNameInd == 0)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        vGstNm = wsGfnm.Trim();
                    strQry.Append(" Guest1_NM=Left(" + SqlParam(vGstNm) + ",40),");
                }
                else if (DefaultNameInd == 2)
                {
                    strQry.Append(" Guest1_NM=Left(" + SqlParam(wsGfnm.Trim() + " " + wsGlnm.Trim()) + ",40),");
                }

                // The separate name columns C2_N1 and C2_N2 are written only for DefaultNameInd 1
                // or 2, cut to 30 and 25 characters.
                if (DefaultNameInd == 1 || DefaultNameInd == 2)
                {
                    strQry.Append(" C2_N1=Left(" + SqlParam(wsGfnm) + ",30),");
                    strQry.Append(" C2_N2=Left(" + SqlParam(wsGlnm) + ",25),");
                }

                // The contact name uses 'Last, First' (or whichever part is present) for
                // DefaultNameInd 1, and 'First Last' for 0 or 2. For any other value strContNm
                // stays empty, and Cont_NM is set to an empty string.
                if (DefaultNameInd == 1)
                {
                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                        strContNm = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "")
                        strContNm = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "")
                        strContNm = wsBfnm.Trim();
                }
                else if (DefaultNameInd == 2)
                {
                    strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }
                else if (DefaultNameInd == 0)
                {
                    strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }

                // Apart from Country_Id, the guest and contact address fields are always written
                // here, blank values included, as strings cut to their widths; the insert path
                // writes NULL for blank values instead.
                strQry.Append(" Add1=Left(" + SqlParam(wsGa1) + ",40),");
                strQry.Append(" Add2=Left(" + SqlParam(wsGa2) + ",40),");
                strQry.Append(" Add3=Left(" + SqlParam(wsGa3) + ",40),");
                strQry.Append(" Place=Left(" + SqlParam(wsGcity) + ",25),");
                strQry.Append(" Pin_Cd=Left(" + SqlParam(wsGzip) + ",10),");
                if (wsGcntr != "")
                    strQry.Append(" Country_Id=Left(" + SqlParam(wsGcntr) + ",4),");
                else
                    strQry.Append(" Country_Id=NULL,");

                strQry.Append(" Tel=Left(" + SqlParam(wsGrtel) + ",40),");
                strQry.Append(" EMail=Left(" + SqlParam(wsGeml) + ",200),");
                strQry.Append(" Mobile=Left(" + SqlParam(wsGmob) + ",40),");
                strQry.Append(" Cont_NM=Left(" + SqlParam(strContNm) + ",40),");
                strQry.Append(" Cont_Add1=Left(" + SqlParam(wsBa1) + ",40),");
                strQry.Append(" Cont_Add2=Left(" + SqlParam(wsBa2) + ",40),");
                strQry.Append(" Cont_Add3=Left(" + SqlParam(wsBa3) + ",40),");
                strQry.Append(" Cont_Place=Left(" + SqlParam(wsBcity) + ",25),");
                strQry.Append(" Cont_Pin_Cd=Left(" + SqlParam(wsBzip) + ",10),");
                strQry.Append(" Cont_Tel=Left(" + SqlParam(wsBrtel) + ",40),");
                strQry.Append(" Cont_EMail=Left(" + SqlParam(wsBeml) + ",40),");
                // Bare line feeds become carriage-return line-feed pairs before storage. The
                // 1000-character cut matches the limit applied during the remark merge.
                strQry.Append(" Sp_Instruct=Left(" + SqlParam(wsRemr1.Replace("\n", "\r\n")) + ",1000),");
                strQry.Append(" Sp_Message=Left(" + SqlParam(wsRemr2.Replace("\n", "\r\n")) + ",1000),");
                strQry.Append(" H2_NM=Left(" + SqlParam(wsCheckin.Replace("\n", "\r\n")) + ",300),");
                // Rem2 takes wsRemr3 first and falls back to wsFoIns. When both are blank, no Rem2
                // entry is added, so the stored value stays.
                if (wsRemr3.Trim() != "")
                    strQry.Append(" Rem2=Left(" + SqlParam(wsRemr3.Replace("\n", "\r\n")) + ",240),");
                else if (wsFoIns.Trim() != "")
                    strQry.Append(" Rem2=Left(" + SqlParam(wsFoIns.Replace("\n", "\r\n")) + ",240),");

                // PS_NAR prefers wsVstSts, then wsPsNar, and is cleared when neither has a value.
                if (wsVstSts.Trim() != "")
                    strQry.Append(" Ps_Nar=" + SqlParam(wsVstSts.Replace("\n", "\r\n")) + ",");
                else if (wsPsNar != "")
                    strQry.Append(" PS_NAR=" + SqlParam(wsPsNar) + ",");
                else
                    strQry.Append(" PS_NAR=NULL,");

                strQry.Append(" Busin_Source_Id=" + SqlParam(wsBsrc) + ",");
                strQry.Append(" Mark_Segmnt_Id=" + SqlParam(wsMksgt) + ",");
                strQry.Append(" Guest_ty_id=" + SqlParam(wsGTy) + ",");
                if (wsGrp.Trim() != "")
                    strQry.Append(" d2_no=" + SqlParam(wsGrp) + ",");
                else
                    strQry.Append(" d2_no=NULL,");

                if (wsGTax.Trim() != "")
                    strQry.Append(" DYN1=" + SqlParam(wsGTax) + ",");
                else
                    strQry.Append(" DYN1=NULL,");

                if (wsPBillNo.Trim() != "")
                    strQry.Append(" DYN1_ID=" + SqlParam(wsPBillNo) + ",");
                else
                    strQry.Append(" DYN1_ID=NULL,");

                if (wsUPLN.Trim() != "")
                    strQry.Append(" UPLN=" + SqlParam(wsUPLN) + ",");
                else
                    strQry.Append(" UPLN=NULL,");

                // AT1_DT and E_D use the wFormatDate overload with an extra true argument; blank
                // input clears the column.
                if (wsAt1Dt.Trim() != "")
                    strQry.Append(" AT1_DT='" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.YMD_HMS, true) + "',");
                else
                    strQry.Append(" AT1_DT=NULL,");

                if (wsED.Trim() != "")
                    strQry.Append(" E_D='" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.YMD_HMS, true) + "',");
                else
                    strQry.Append(" E_D=NULL,");

                if (wsRTCLS.Trim() != "")
                    strQry.Append(" RATE_CLASS_TYPE=" + SqlParam(wsRTCLS) + ",");
                else
                    strQry.Append(" RATE_CLASS_TYPE=NULL,");

                strQry.Append("sale_p_id=" + SqlParam(wsSalp) + ",");
                strQry.Append(" Bill_Inst_Id=" + SqlParam(wsBinst) + ",");
                strQry.Append(" Tariff=" + wsTramt + ",");
                strQry.Append(" Tariff_Occup_For=" + wsTrcnt + ",");
                strQry.Append(" Tariff_Disc_Per=" + wsTrdp + ",");
                strQry.Append(" Tariff_Disc_Amt=" + wsTrda + ",");
                strQry.Append(" Disc_Ty_Id=Left(" + SqlParam(wsTrdn) + ",80),");
                strQry.Append(" DISC_LIQR=" + wsTrdaF + ",");
                strQry.Append(" Plan_Id=" + SqlParam(wsPlnid) + ",");
                strQry.Append(" Extra_Adl_Chr=" + wsEaamt + ",");
                strQry.Append(" Extra_Child_Chr=" + wsEcam1 + ",");
                strQry.Append(" Tariff_Forn=" + wsTramt_f + ",");
                strQry.Append(" Extra_Adult_Forn=" + wsEaamt_f + ",");
                strQry.Append(" Extra_Child_Forn=" + wsEcam1_f + ",");
                strQry.Append(" Rate_Ty_Id=" + SqlParam(wsRtty) + ",");
                strQry.Append(" Currency_Id=" + SqlParam(wsCurid) + ",");
                if (wsUpRms.Trim() != "")
                    strQry.Append(" REGN_ID= Left(" + SqlParam(wsUpRms) + ",8),");
                else
                    strQry.Append(" REGN_ID=NULL,");
                if (wsUpResTy.Trim() != "")
                    strQry.Append(" A6_IND=" + SqlParam(wsUpResTy) + ",");
                else
                    strQry.Append(" A6_IND=NULL,");
                if (wsUpRes.Trim() != "")
                    strQry.Append(" N_NM= Left(" + SqlParam(wsUpRes) + ",20),");
                else
                    strQry.Append(" N_NM=NULL,");
                // Conv_Rate, Reserve_Status and Reserve_Ty are written as quoted numeric text, and
                // Reserve_Status and Reserve_Ty both receive wsStat.
                strQry.Append(" Conv_Rate='" + wsConvr.ToString() + "',");
                strQry.Append(" Reserve_Status='" + wsStat.ToString() + "',");
                strQry.Append(" Reserve_Ty='" + wsStat.ToString() + "',");
                strQry.Append(" CAdd1=Left(" + SqlParam(wsCa1) + ",40),");
                strQry.Append(" CAdd2=Left(" + SqlParam(wsCa2) + ",40),");
                strQry.Append(" CAdd3=Left(" + SqlParam(wsCa3) + ",40),");
                strQry.Append(" CPlace=Left(" + SqlParam(wsCcity) + ",25),");
                strQry.Append(" CPin_Cd=Left(" + SqlParam(wsCzip) + ",10),");
                strQry.Append(" CTel=Left(" + SqlParam(wsCtel1) + ",40),");

                strQry.Append(" Payment_Mode_Id=" + SqlParam(wsPaymd) + ",");
                strQry.Append(" CCard_Party_Id=" + SqlParam(wsCcid) + ",");
                strQry.Append(" CCard_No=Left(" + SqlParam(wsCcno) + ",20),");

                if (wsCcedt != "")
                    strQry.Append(" CCard_Exp_Dt='" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.YMD_HMS) + "',");
                else
                    strQry.Append(" CCard_Exp_Dt=NULL,");

                strQry.Append(" Dob=NULL,");
                strQry.Append(" Lang_Id=" + SqlParam(sLanguage) + ",");
                strQry.Append(" Cntry_Res_Id=" + SqlParam(wsGNat) + ",");
                // These flags are written only when JJ_IND is 1 or 2 and K2_IND is not 2. wsPkChrg
                // gives A5_IND 1, otherwise wsPkup gives 2; wsDpChrg and wsDrop do the same for
                // A1_IND. With neither flag set, the column is left as stored.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND != 2)
                {
                    if (wsPkChrg)
                        strQry.Append(" A5_IND=1,");
                    else if (wsPkup)
                        strQry.Append(" A5_IND=2,");

                    if (wsDpChrg)
                        strQry.Append(" A1_IND=1,");
                    else if (wsDrop)
                        strQry.Append(" A1_IND=2,");
                }

                // C8_ID is touched only when J2_IND is 1, taking strBkPmsId, or NULL when that is
                // empty.
                if (J2_IND == 1)
                    strQry.Append(" C8_ID=" + ((strBkPmsId != "") ? SqlParam(strBkPmsId) : "NULL") + ",");

                strQry.Append(" Cr_Loc_ID=" + SqlParam(wsCrLid.Trim()) + ",");
                if (wsTNT_DT != "")
                    strQry.Append(" Cr_C_Dt='" + wsInit.csDate.wFormatDate(wsTNT_DT, wsInit.csDate.wDateFormat.YMD_HMS) + "',");
                else
                    strQry.Append(" Cr_C_Dt=NULL,");

                strQry.Append(" UPDATE_BY=" + SqlParam(CRSUserID) + ",");
                // UPDATE_DT and A_DT both take crsGmtExpr, which the server evaluates when the
                // UPDATE runs. The new A_DT is what stops the next FO_RESERVE1 check from matching
                // the old snapshot.
                strQry.Append(" UPDATE_DT=" + crsGmtExpr + ",");
                strQry.Append(" A_DT=" + crsGmtExpr + ",");
                strQry.Append(" Guest_status_Id=" + SqlParam(wsGuestSta) + ",");
                strQry.Append(" M_Ind=" + SqlParam(wschannel) + ",");
                strQry.Append(" Rem1=Left(" + SqlParam(wsvoucherNo) + ",80),");
                strQry.Append(" O_Nm=Left(" + SqlParam(wsRefNo) + ",40),");

                strQry.Append(" B1_ID=Left(" + SqlParam(wsProm) + ",100),");
                // F2_ID is set to 1 only when wsRtFix is 0; any non-zero wsRtFix clears it.
                if (wsRtFix != 0)
                    strQry.Append(" F2_ID=NULL,");
                else
                    strQry.Append(" F2_ID=1,");

                strQry.Append(" RESV_MODE_ID=" + SqlParam(wsResMode) + ",");

                // A block number of 0 means no block: Rm_Blk_No is cleared, and the block position
                // section below is skipped.
                if (VBLKNO != 0)
                    strQry.Append(" Rm_Blk_No=" + VBLKNO + ",");
                else
                    strQry.Append(" Rm_Blk_No=NULL,");

                strQry.Append(" G1_ID= " + SqlParam(wsSourceID.Trim()) + ",");
                strQry.Append(" BS=NULL,");

                if (wsTrdty.Trim() != "")
                    strQry.Append(" B2_ID= " + SqlParam(wsTrdty.Trim()) + ", ");
                else
                    strQry.Append(" B2_ID=NULL, ");

                if (wsCrDR_A != 0)
                    strQry.Append(" DR_A=" + wsCrDR_A + ",");
                else
                    strQry.Append(" DR_A=NULL,");

                if (wsCrDR_D.Trim() != "")
                    strQry.Append(" DR_D= '" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.YMD_HMS) + "',");
                else
                    strQry.Append(" DR_D=NULL,");

                if (wsCmpl_Rem.Trim() != "")
                    strQry.Append(" A2_RM= Left(" + SqlParam(wsCmpl_Rem) + ",20),");
                else
                    strQry.Append(" A2_RM=NULL,");

                if (wsDisFood != 0)
                    strQry.Append(" DISC_FOOD=" + wsDisFood + ", ");
                else
                    strQry.Append(" DISC_FOOD=NULL,");

                //Sharer Update Starts
                if (wsSharer != "")
                {
                    // This clause closes the comma-terminated part of the SET list: it has no
                    // trailing comma, and every later entry begins with ' ,'. Without a sharer,
                    // A3_NO is cleared together with SH_IND.
                    strQry.Append(" SH_IND=" + SqlParam(wsSharer) + " ");
                }
                else
                {
                    strQry.Append(" SH_IND=NULL, A3_NO=NULL ");
                }
                //Sharer Update Ends

                strQry.Append(" ,PLAN_AMT=" + wsPlnAmt);
                // Plan amounts come from the fnRetPlanId lookup when it found a row, and A3_1 is
                // always cleared.
                strQry.Append(" ,PLAN_AMT_FORN=" + wsPlnAmt_f);
                strQry.Append(" ,PL_C=" + wsPcam1);
                strQry.Append(" ,PL_C_F=" + wsPcam1_f);
                strQry.Append(" ,A3_1= NULL");

                if (wsC5Id != 0)
                    strQry.Append(" ,C5_ID=1");
                else
                    strQry.Append(" ,C5_ID=NULL");

                if (wsK_Ind != 0)
                    strQry.Append(" ,K_IND=1");
                else
                    strQry.Append(" ,K_IND=NULL");

                if (wsGr_Ldr != 0)
                    strQry.Append(" ,C4_ID=1");
                else
                    strQry.Append(" ,C4_ID=NULL");

                if (wsVisitPurpose != "")
                    strQry.Append(" ,H1_ID=" + SqlParam(wsVisitPurpose));
                else
                    strQry.Append(" ,H1_ID=NULL");

                // The party and agent columns depend on TravelAgent and TrvAgentInsertInd. With
                // TravelAgent 0 and the insert indicator 0 or 1, Guest_Party_Id takes the company
                // code. With TravelAgent 1, TRV_AGENT_ID takes the looked-up agent id. With
                // TravelAgent 0 and the insert indicator 1, TRV_AGENT_ID also takes the company
                // code. Other combinations touch neither column.
                if ((TrvAgentInsertInd == 0 && TravelAgent == 0) || (TrvAgentInsertInd == 1 && TravelAgent == 0))
                {
                    if (strComPmsId != "") strQry.Append(",Guest_Party_Id=" + SqlParam(strComPmsId));
                    else strQry.Append(",Guest_Party_Id=NULL");
                }

                if ((TrvAgentInsertInd == 0 && TravelAgent == 1) || (TrvAgentInsertInd == 1 && TravelAgent == 1))
                { if (trvAgentId != "") strQry.Append(",TRV_AGENT_ID=" + SqlParam(trvAgentId)); else strQry.Append(",TRV_AGENT_ID=NULL"); }
                else if (TrvAgentInsertInd == 1 && TravelAgent == 0)
                {
                    if (strComPmsId != "") strQry.Append(",TRV_AGENT_ID=" + SqlParam(strComPmsId)); else strQry.Append(",TRV_AGENT_ID=NULL");
                }

                // The row to update is identified by company and Reserve_No, plus R_No when W3_IND
                // is 1.
                strQry.Append(" WHERE ");
                strQry.Append(" Company_Id=" + SqlParam(crCompanyID) + " AND");
                // The update key includes R_No only when W3_IND is on.
                if (W3_IND == 1)
                    strQry.Append(" R_No= " + wsPmEno + " AND");
                strQry.Append(" Reserve_No= " + wsPmrno);

                cmdTran.CommandText = strQry.ToString();
                cmdTran.ExecuteNonQuery();
                //Update Record IN FO_RESERVE - Ends
            }

            //Create New Record In FO_RESERVE - Starts
            string tme = "";
            // fnGetGlobalTime must return a date and a time separated by a space. The date part
            // becomes Reserve_Dt and the time part feeds Reserve_Tm; without a space, CURTIME[1]
            // throws.
            string CURtme = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            string[] CURTIME = CURtme.Split(' ');
            // The first five characters of the time, with colons turned into dots, give an
            // hours.minutes value that is inserted without quotes; for example, '14:35:20' becomes
            // 14.35.
            tme = CURTIME[1].ToString().Replace(':', '.').Substring(0, 5);

            // A new reservation is chosen by request type 1, by reservation type N, or by mode NEW
            // in any letter case.
            if (wsReqTy == 1 || wsResty.Trim() == "N" || crChmgrMode.ToUpper() == "NEW")
            {

                try
                {
                    string Guest_Title;
                    string gName = "";
                    int AdvAmtInd;
                    string CurrentTime;

                    Guest_Title = "";
                    gName = "";

                    // With a title id set, the title text is read from the guest information row
                    // of type 'T' and id '01'; with none, the title is 'Mr. '. The title is used
                    // only to build the name passed to the advance-amount call.
                    if (wsGtit != "")
                    {
                        cmdTran.Parameters.Clear();
                        cmdTran.CommandText = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM (NOLOCK) WHERE COMPANY_ID=" + SqlParam(crCompanyID) + " AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_ID = '01'";
                        Guest_Title = Convert.ToString(cmdTran.ExecuteScalar());
                    }
                    else
                    {
                        Guest_Title = "Mr. ";
                    }

                    cmdTran.Parameters.Clear();
                    // ADV_AMT_IND is read for this company, hotel code and channel code. A missing
                    // row gives a null scalar, which Convert.ToInt16 turns into 0.
                    cmdTran.CommandText = "SELECT ISNULL(ADV_AMT_IND,0) AS ADV_AMT_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=" + SqlParam(crCompanyID) + " AND INT_HOTEL_ID=" + SqlParam(crHotelCode) + " AND CM_ID=" + SqlParam(crGdsCode) + " AND A_IND=1 ";
                    AdvAmtInd = Convert.ToInt16(cmdTran.ExecuteScalar());
                    // An advance amount is saved only when all three conditions hold: depositInd
                    // is 1, crTotTrf is above zero and ADV_AMT_IND is 1. The date passed is the
                    // part before the first space of the server time from SELECT crsGmtExpr, and
                    // the name is the title followed by vGstNm.
                    if (depositInd == 1 && crTotTrf > 0 && AdvAmtInd == 1)
                    {
                        TotTrf = crTotTrf.ToString();
                        cmdTran.Parameters.Clear();
                        cmdTran.CommandText = "SELECT " + crsGmtExpr;
                        CurrentTime = Convert.ToString(cmdTran.ExecuteScalar().ToString());
                        string[] dtTm = CurrentTime.Split(' ');
                        gName = Guest_Title + vGstNm;

                        objCmnData.fnSaveAdvanceAmount(crCompanyID, cmdTran, crConString, gName, dtTm[0].ToString(), wsPmrno.ToString(), crTotTrf.ToString(), wsCurid, CRSUserID, false);
                    }

                }
                catch (System.Exception excep)
                {
                    // On any failure in the title or advance-amount steps, wsPmEno is reset to 0
                    // and the exception is rethrown unchanged to the caller.
                    wsPmEno = 0;
                    throw;
                }

                cmdTran.Parameters.Clear();
                // strColumns holds the column list and strValues the value list. Every append to one must
                // have a matching append to the other in the same order, or the INSERT's columns
                // and values will no longer line up.
                strColumns = "Company_Id,";
                // The company id is always the first column. R_No with wsPmEno follows only when
                // W3_IND is 1, which matches the key used by the modify path.
                strValues = strValues + SqlParam(crCompanyID) + ",";
                if (W3_IND == 1)
                {
                    strColumns = strColumns + "R_No,";
                    strValues = strValues + wsPmEno + ",";
                }
                strColumns = strColumns + "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                // Reserve_No is wsPmrno. Reserve_Dt is the date part of the global time, bound as
                // text, and Reserve_Tm is the dotted time value built above.
                strValues = strValues + wsPmrno + "," + SqlParam(CURTIME[0].ToString()) + "," + tme + "," + SqlParam(CRSUserID.Trim()) + ",";
                strColumns = strColumns + "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                // Pax is recomputed from the same four counts, so it gives the same total as at
                // the start.
                Pax = wsAdl + wsCh1 + wsCh2 + wsCh3;
                strValues = strValues + SqlParam(wsRmty.Trim()) + ",'" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.YMD_HMS) + "'," + SqlParam(wsAtm.Trim()) + ",";
                if (wsAfl != "")
                    strValues = strValues + "Left(" + SqlParam(wsAfl) + ",30),";
                else
                    strValues = strValues + "NULL,";

                strValues = strValues + "'" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.YMD_HMS) + "'," + SqlParam(wsDtm.Trim()) + ",";
                if (wsDfl != "")
                    strValues = strValues + "Left(" + SqlParam(wsDfl.Trim()) + ",30),";
                else
                    strValues = strValues + "NULL,";
                strValues = strValues + "" + wsRms + "," + Pax + ",";
                strValues = strValues + "" + wsAdl + "," + wsCh1 + "," + wsCh2 + "," + wsCh3 + ",";
                // A4_Ind is always in the column list; only the value differs, with wsInf inserted
                // unquoted when J1_IND is 1 and NULL otherwise.
                if (J1_IND == 1)
                {
                    strColumns = strColumns + "A4_Ind,";
                    strValues = strValues + wsInf + ",";
                }
                else
                {
                    strColumns = strColumns + "A4_Ind,";
                    strValues = strValues + "NULL,";
                }
                strColumns = strColumns + "Guest_Id,Gend_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                // The five columns just listed get wsPGid unquoted, then the gender or NULL, then
                // the party name cut to 40 characters or NULL. The title and guest name are
                // appended further down.
                strValues = strValues + "" + wsPGid + ",";
                if (wsGgend.Trim() != "")
                    strValues = strValues + SqlParam(wsGgend.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";
                if (wsCnm.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsCnm) + ",40),";
                else
                    strValues = strValues + "NULL,";
                // The guest name follows the same DefaultNameInd rules as in the update. With both
                // names blank under 0 or 1, or with any other DefaultNameInd, vGstNm keeps its
                // earlier value. Because vGstNm is trimmed when bound, a 'Last, ' result is stored
                // as 'Last,'.
                if (DefaultNameInd == 1 || DefaultNameInd == 0)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        vGstNm = wsGfnm.Trim();
                }
                else if (DefaultNameInd == 2)
                    vGstNm = wsGfnm.Trim() + " " + wsGlnm.Trim();

                strValues = strValues + SqlParam(wsGtit.Trim()) + ",LEFT(" + SqlParam(vGstNm.Trim()) + ",40),";

                // C2_N1 and C2_N2 are added as a pair for DefaultNameInd 1 or 2, so both values
                // must be appended here. A blank first name becomes NULL, while the last name is
                // always bound.
                if (DefaultNameInd == 1 || DefaultNameInd == 2)
                {
                    strColumns = strColumns + "C2_N1,C2_N2,";
                    if (wsGfnm != "")
                        strValues = strValues + "LEFT(" + SqlParam(wsGfnm) + ",30),";
                    else
                        strValues = strValues + "NULL,";
                    strValues = strValues + "LEFT(" + SqlParam(wsGlnm) + ",25),";
                }

                if (DefaultNameInd == 1)
                {
                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                        strContNm = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "")
                        strContNm = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "")
                        strContNm = wsBfnm.Trim();
                }
                else if (DefaultNameInd == 2)
                {
                    strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }
                else if (DefaultNameInd == 0)
                {
                    strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }

                // These column names are listed in one run, and their values are appended one by
                // one below in exactly this order. The thirteen on the first line map to wsGa1,
                // wsGa2, wsGa3, wsGcity, wsGzip, wsGcntr, wsGrtel, wsGeml, wsGmob, strContNm,
                // wsBa1, wsBa2 and wsBa3.
                strColumns = strColumns + "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";
                strColumns = strColumns + "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";
                strColumns = strColumns + "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";
                strColumns = strColumns + "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";
                strColumns = strColumns + "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";
                strColumns = strColumns + "Reserve_Status,Reserve_Ty,DEPOSIT_AMT,CAdd1,CAdd2,";
                strColumns = strColumns + "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";
                strColumns = strColumns + "Lang_Id,Cntry_Res_Id,";

                // Each optional text value is trimmed, bound and cut to the column width, or
                // written as NULL when blank.
                if (wsGa1.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsGa1.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsGa2.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsGa2.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsGa3.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsGa3.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsGcity.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsGcity.Trim()) + ",25),";
                else
                    strValues = strValues + "NULL,";

                if (wsGzip.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsGzip.Trim()) + ",10),";
                else
                    strValues = strValues + "NULL,";

                if (wsGcntr != "")
                    strValues = strValues + "Left(" + SqlParam(wsGcntr) + ",4),";
                else
                    strValues = strValues + "NULL,";

                if (wsGrtel.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsGrtel.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsGeml.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsGeml.Trim()) + ",200),";
                else
                    strValues = strValues + "NULL,";

                if (wsGmob.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsGmob.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (strContNm.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(strContNm.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsBa1.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsBa1.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsBa2.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsBa2.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsBa3.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsBa3.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsBcity.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsBcity.Trim()) + ",25),";
                else
                    strValues = strValues + "NULL,";

                if (wsBzip.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsBzip.Trim()) + ",10),";
                else
                    strValues = strValues + "NULL,";

                if (wsBrtel.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsBrtel.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsBeml.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsBeml.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsRemr1.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsRemr1.Replace("\n", "\r\n")) + ",1000),";
                else
                    strValues = strValues + "NULL,";

                if (wsRemr2.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsRemr2.Replace("\n", "\r\n")) + ",1000),";
                else
                    strValues = strValues + "NULL,";

                if (wsBsrc.Trim() != "")
                    strValues = strValues + SqlParam(wsBsrc.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsMksgt.Trim() != "")
                    strValues = strValues + SqlParam(wsMksgt.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsGTy.Trim() != "")
                    strValues = strValues + SqlParam(wsGTy.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsBinst.Trim() != "")
                    strValues = strValues + SqlParam(wsBinst.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsGrp.Trim() != "")
                    strValues = strValues + SqlParam(wsGrp.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsSalp.Trim() != "")
                    strValues = strValues + SqlParam(wsSalp.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                // Tariff and Tariff_Occup_For are inserted as quoted text and converted by the
                // server. The discount percent, discount amount and DISC_LIQR that follow are NULL
                // when zero.
                strValues = strValues + "'" + wsTramt + "'," + "'" + wsTrcnt + "',";
                if (wsTrdp != 0)
                    strValues = strValues + wsTrdp + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsTrda != 0)
                    strValues = strValues + wsTrda + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsTrdn != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsTrdn) + ",80),";
                else
                    strValues = strValues + "NULL,";

                if (wsTrdaF != 0)
                    strValues = strValues + wsTrdaF + ",";
                else
                    strValues = strValues + "NULL,";

                strValues = strValues + SqlParam(wsPlnid) + ",";

                if (wsEaamt != 0)
                    strValues = strValues + wsEaamt + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsEcam1 != 0)
                    strValues = strValues + wsEcam1 + ",";
                else
                    strValues = strValues + "NULL,";

                strValues = strValues + SqlParam(wsRtty) + ",";

                if (wsUpRms.Trim() != "")
                    strValues = strValues + SqlParam(wsUpRms.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";
                if (wsUpResTy.Trim() != "")
                    strValues = strValues + SqlParam(wsUpResTy.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";
                if (wsUpRes.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsUpRes.Trim()) + ",20),";
                else
                    strValues = strValues + "NULL,";

                strValues = strValues + SqlParam(wsCurid) + ",";
                if (wsConvr != 0)
                    strValues = strValues + wsConvr + ",";
                else
                    strValues = strValues + "NULL,";

                // Reserve_Status gets wsStat unquoted and Reserve_Ty gets the same value quoted.
                // DEPOSIT_AMT gets the TotTrf text, which is either a number or the literal NULL.
                strValues = strValues + "" + wsStat + ",'" + wsStat + "'," + TotTrf + ",";

                if (wsCa1.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsCa1.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsCa2.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsCa2.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsCa3.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsCa3.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsCcity.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsCcity) + ",25),";
                else
                    strValues = strValues + "NULL,";

                if (wsCzip.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsCzip.Trim()) + ",10),";
                else
                    strValues = strValues + "NULL,";

                if (wsCtel1.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsCtel1.Trim()) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsPaymd.Trim() != "")
                    strValues = strValues + SqlParam(wsPaymd) + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsCcid != "")
                    strValues = strValues + SqlParam(wsCcid.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsCcno.Trim() != "")
                    strValues = strValues + SqlParam(wsCcno.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsCcedt.Trim() != "")
                    strValues = strValues + "'" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.YMD_HMS) + "',";
                else
                    strValues = strValues + "NULL,";

                // Dob is always NULL. Language and nationality are bound even when empty, so an
                // empty value is stored as an empty string rather than NULL.
                strValues = strValues + "NULL," + SqlParam(sLanguage) + "," + SqlParam(wsGNat) + ",";

                // Here the A5_IND and A1_IND flags are added only when JJ_IND is 1 or 2 and K2_IND
                // is 1. Each column is added together with its value, so the pairing stays intact
                // whichever flags are set.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND == 1)
                {
                    if (wsPkChrg)
                    {
                        strColumns = strColumns + "A5_IND,";
                        strValues = strValues + "'1',";
                    }
                    else if (wsPkup)
                    {
                        strColumns = strColumns + "A5_IND,";
                        strValues = strValues + "'2',";
                    }

                    if (wsDpChrg)
                    {
                        strColumns = strColumns + "A1_IND,";
                        strValues = strValues + "'1',";
                    }
                    else if (wsDrop)
                    {
                        strColumns = strColumns + "A1_IND,";
                        strValues = strValues + "'2',";
                    }
                }

                if (J2_IND == 1)
                {
                    // C8_ID is added with its value only when J2_IND is 1.
                    strColumns = strColumns + "C8_ID,";
                    if (strBkPmsId != "")
                        strValues = strValues + SqlParam(strBkPmsId) + ",";
                    else
                        strValues = strValues + "NULL,";
                }

                // Cr_Reserve_No and L_No are always inserted as NULL, and UPDATE_DT uses the
                // server-side crsGmtExpr.
                strColumns = strColumns + "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                strValues = strValues + SqlParam(wsCrLid.Trim()) + ",";
                if (wsTNT_DT != "")
                    strValues = strValues + "'" + wsInit.csDate.wFormatDate(wsTNT_DT, wsInit.csDate.wDateFormat.YMD_HMS) + "',";
                else
                    strValues = strValues + "NULL,";

                strValues = strValues + "NULL,NULL,";
                strValues = strValues + SqlParam(CRSUserID) + "," + crsGmtExpr + ",";

                strColumns = strColumns + "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";
                strColumns = strColumns + "Rm_Blk_No,";
                // This column run ends with A3_NO and no trailing comma, matching the value list,
                // which ends with the sharer pair and no comma. From here on, every addition to
                // either list starts with a comma.
                strColumns = strColumns + "Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";

                if (wsGuestSta.Trim() != "")
                    strValues = strValues + SqlParam(wsGuestSta.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                if (wschannel.Trim() != "")
                    strValues = strValues + SqlParam(wschannel.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                // wsvoucherNo is the only field here checked for null before trimming; null and
                // blank both give NULL.
                if (wsvoucherNo != null)
                {
                    if (wsvoucherNo.Trim() != "")
                        strValues = strValues + "LEFT(" + SqlParam(wsvoucherNo) + ",80),";
                    else
                        strValues = strValues + "NULL,";
                }
                else
                    strValues = strValues + "NULL,";
                if (wsRefNo.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsRefNo) + ",40),";
                else
                    strValues = strValues + "NULL,";

                if (wsProm.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsProm) + ",100),";
                else
                    strValues = strValues + "NULL,";

                // F2_ID is 1 when wsRtFix is 0 and NULL otherwise, the same rule as in the update.
                if (wsRtFix != 0)
                    strValues = strValues + "NULL,";
                else
                    strValues = strValues + "1,";

                if (wsResMode.Trim() != "")
                    strValues = strValues + SqlParam(wsResMode.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                if (VBLKNO != 0)
                    strValues = strValues + "" + VBLKNO + ",";
                else
                    strValues = strValues + "NULL,";

                strValues = strValues + "" + wsTramt_f + ",";
                strValues = strValues + "" + wsEaamt_f + ",";
                strValues = strValues + "" + wsEcam1_f + ",";

                if (wsSourceID.Trim() != "")
                    strValues = strValues + SqlParam(wsSourceID.Trim()) + ",";
                else
                    strValues = strValues + "NULL,";

                // BS is always inserted as NULL.
                strValues = strValues + "NULL,";

                if (wsTrdty.Trim() != "")
                {
                    strValues = strValues + SqlParam(wsTrdty.Trim()) + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }

                if (wsDisFood != 0)
                    strValues = strValues + "" + wsDisFood + ",";
                else
                    strValues = strValues + "NULL,";

                if (wsCrDR_A != 0)
                    strValues = strValues + "" + wsCrDR_A + ",";
                else
                    strValues = strValues + "NULL,";
                if (wsCrDR_D.Trim() != "")
                    strValues = strValues + "'" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.YMD_HMS).Trim() + "',";
                else
                    strValues = strValues + "NULL,";
                if (wsCmpl_Rem.Trim() != "")
                    strValues = strValues + "LEFT(" + SqlParam(wsCmpl_Rem) + ",20),";
                else
                    strValues = strValues + "NULL,";

                // The sharer id fills SH_IND, and A3_NO is always NULL. The value list has no
                // trailing comma at this point.
                if (wsSharer != "")
                {
                    strValues = strValues + SqlParam(wsSharer) + ",NULL";
                }
                else
                {
                    strValues = strValues + "NULL,NULL";
                }

                strColumns = strColumns + ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";
                // Plan amounts are numbers concatenated as text. They come from the plan lookup at
                // the start, or keep their earlier values when that lookup found nothing.
                strValues = strValues + "," + wsPlnAmt + "," + wsPlnAmt_f + "," + wsPcam1 + "," + wsPcam1_f;

                strColumns = strColumns + ",A3_1";
                strValues = strValues + ",NULL";

                strColumns = strColumns + ",C5_ID";
                // C5_ID gets wsC5Id only when it is exactly 1, while K_IND takes any non-zero
                // wsK_Ind as it is.
                if (wsC5Id == 1)
                    strValues = strValues + "," + wsC5Id;
                else
                    strValues = strValues + ",NULL";

                strColumns = strColumns + ",K_IND";
                if (wsK_Ind != 0)
                    strValues = strValues + "," + wsK_Ind;
                else
                    strValues = strValues + ",NULL";

                strColumns = strColumns + ",H2_NM";
                if (wsCheckin != "")
                    strValues = strValues + ",LEFT(" + SqlParam(wsCheckin.Replace("\n", "\r\n")) + ",300)";
                else
                    strValues = strValues + ",NULL";

                strColumns = strColumns + ",REM2,PS_NAR";
                // REM2 prefers wsRemr3 then wsFoIns, and PS_NAR prefers wsVstSts then wsPsNar.
                // Both columns were added together, so each chain must append exactly one value.
                if (wsRemr3.Trim() != "")
                    strValues = strValues + ",LEFT(" + SqlParam(wsRemr3.Replace("\n", "\r\n")) + ",240)";
                else if (wsFoIns.Trim() != "")
                    strValues = strValues + ",LEFT(" + SqlParam(wsFoIns.Replace("\n", "\r\n")) + ",240)";
                else
                    strValues = strValues + ",NULL";

                if (wsVstSts.Trim() != "")
                {
                    strValues = strValues + "," + SqlParam(wsVstSts.Replace("\n", "\r\n"));
                }
                else if (wsPsNar != "")
                {
                    strValues = strValues + "," + SqlParam(wsPsNar);
                }
                else
                {
                    strValues = strValues + ",NULL";
                }

                // C4_ID, H1_ID, DYN1, DYN1_ID and UPLN enter the INSERT only when they have a
                // value; otherwise they are left out of the column list altogether.
                if (wsGr_Ldr == 1)
                {
                    strColumns = strColumns + ",C4_ID";
                    strValues = strValues + ",1";
                }

                //Visit Purpose
                if (wsVisitPurpose != "")
                {
                    strColumns = strColumns + ",H1_ID";
                    strValues = strValues + "," + SqlParam(wsVisitPurpose);
                }

                //GST
                if (wsGTax != "")
                {
                    strColumns = strColumns + ",DYN1";
                    strValues = strValues + "," + SqlParam(wsGTax);
                }

                if (wsPBillNo != "")
                {
                    strColumns = strColumns + ",DYN1_ID";
                    strValues = strValues + "," + SqlParam(wsPBillNo);
                }

                if (wsUPLN != "")
                {
                    strColumns = strColumns + ",UPLN";
                    strValues = strValues + "," + SqlParam(wsUPLN);
                }

                //UDF

                if (wsAt1Dt != "")
                {
                    // AT1_DT, E_D and RATE_CLASS_TYPE are always in the column list, with NULL
                    // when blank.
                    strColumns = strColumns + ",AT1_DT";
                    strValues = strValues + ",'" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.YMD_HMS, true) + "'";
                }
                else
                {
                    strColumns = strColumns + ",AT1_DT";
                    strValues = strValues + ",NULL";
                }

                if (wsED != "")
                {
                    strColumns = strColumns + ",E_D";
                    strValues = strValues + ",'" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.YMD_HMS, true) + "'";
                }
                else
                {
                    strColumns = strColumns + ",E_D";
                    strValues = strValues + ",NULL";
                }

                if (wsRTCLS.Trim() != "")
                {
                    strColumns = strColumns + ",RATE_CLASS_TYPE";
                    strValues = strValues + "," + SqlParam(wsRTCLS);
                }
                else
                {
                    strColumns = strColumns + ",RATE_CLASS_TYPE";
                    strValues = strValues + ",NULL";
                }

                // O_NM_LINE stores the channel-manager reservation id, the same value the modify
                // path filters on.
                if (crChmgrResId != null && crChmgrResId != "")
                {
                    strColumns = strColumns + ",O_NM_LINE";
                    strValues = strValues + "," + SqlParam(crChmgrResId);
                }

                // TAR_FIX_IND is set to 1 only when TARFIXIND is 2; otherwise the column is
                // omitted.
                if (TARFIXIND == 2)
                {
                    strColumns = strColumns + ",TAR_FIX_IND";
                    strValues = strValues + ",1";
                }

                // The same TravelAgent and TrvAgentInsertInd combinations as in the update choose
                // between Guest_Party_Id and TRV_AGENT_ID. Here, though, empty values are bound as
                // empty strings rather than replaced by NULL.
                if ((TrvAgentInsertInd == 0 && TravelAgent == 0) || (TrvAgentInsertInd == 1 && TravelAgent == 0))
                {
                    strColumns = strColumns + ",Guest_Party_Id";
                    strValues = strValues + "," + SqlParam(strComPmsId);
                }
                if ((TrvAgentInsertInd == 0 && TravelAgent == 1) || (TrvAgentInsertInd == 1 && TravelAgent == 1))
                {
                    strColumns = strColumns + ",TRV_AGENT_ID"; strValues = strValues + "," + SqlParam(trvAgentId);
                }
                else if (TrvAgentInsertInd == 1 && TravelAgent == 0)
                {
                    strColumns = strColumns + ",TRV_AGENT_ID";
                    strValues = strValues + "," + SqlParam(strComPmsId);
                }

                try
                {
                    // Every parameter in this statement was bound after the Parameters.Clear
                    // before the column list. The statement must therefore run before anything
                    // else clears cmdTran's parameters.
                    strRes = "Insert into Fo_Reserve (" + strColumns + ") values(" + strValues + ")";
                    cmdTran.CommandText = strRes;
                    cmdTran.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // On failure, both the generated SQL text and the exception go to the database
                    // log, and wsPmEno is reset to 0. A new exception carrying only 'Reservation
                    // error' is then thrown, without the original exception attached.
                    try
                    {
                        ClsDataBaseLog objFoRptData = new ClsDataBaseLog();
                        objFoRptData.fnCreateLogtoDB(strRes, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                        objFoRptData.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                    }
                    catch (Exception ex2)
                    {

                    }
                    wsPmEno = 0;
                    throw new Exception("Reservation error");
                }
            }
            //Create New Record In FO_RESERVE - Ends

            //Update Blocking Status :::  Start

            if (VBLKNO != 0)
            {
                string Rm_Ty_ID = "";
                // wsDDay becomes the last night of the stay. For arrival on day 10 and departure
                // on day 13 the difference is 3 days, so the block is checked through day 12. When
                // arrival and departure fall on the same day, the departure date itself is used.
                DateTime wsDDay = wsInit.csDate.wFormatDate(wsDdt);
                DateTime arrDt = wsInit.csDate.wFormatDate(wsAdt);
                TimeSpan ts1 = wsDDay.Subtract(arrDt);
                int iDay = ts1.Days;

                if (iDay != 0)
                    wsDDay = wsDDay.AddDays(-1);

                strRes = string.Empty;
                string Blk_Typ = string.Empty;
                int intBlkTy;

                // Block positions are maintained only when a travel agent code is present.
                // wsBlkAdj chooses between the direct path here and the adjustment path in the
                // else branch.
                if (strTravPmsId != "")
                {
                    if (wsBlkAdj == 0)
                    {
                        // A flexible room type, when given, replaces the booked type for the block
                        // lookup and the position rows.
                        if (wsFlxiRmTy != "")
                            Rm_Ty_ID = wsFlxiRmTy;
                        else
                            Rm_Ty_ID = wsRmty;

                        cmdTran.Parameters.Clear();
                        // Finds active blocks (Status_Ind 1) with this number, room type and agent
                        // whose Fr_Dt to To_Dt range covers both the arrival date and the last
                        // night, limited to block types 1 to 4.
                        strRes = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type " +
                            " From Fo_Rm_Blk  " +
                            " Where  Company_Id   = " + SqlParam(crCompanyID) +
                            " And Room_Ty_Id   = " + SqlParam(Rm_Ty_ID) +
                            " And Trv_Agent_Id = " + SqlParam(strTravPmsId.Trim()) + "  And Status_Ind = 1 " +
                            " And Rm_Blk_No = " + VBLKNO +
                            " And ('" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.YMD_HMS) + "' >= Fr_Dt And '" + wsInit.csDate.wFormatDate(wsDDay, wsInit.csDate.wDateFormat.YMD_HMS) + "' <=To_Dt ) " +
                            " And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";

                        cmdTran.CommandText = strRes;
                        DataSet TrvCodes = new DataSet();
                        SqlDataAdapter adapt_res = new SqlDataAdapter(cmdTran);
                        adapt_res.Fill(TrvCodes);

                        // Each matching block row sets Blk_Typ, so after the loop it holds the
                        // type of the last row in Rm_Blk_No order. When nothing matched it stays
                        // empty, and none of the branches below run. For each row, per-day
                        // position sums are read into a local DataSet; these exclude TRN_TYPE 9
                        // and, for a modification, this reservation's own rows.
                        for (int intRow = 0; intRow < TrvCodes.Tables[0].Rows.Count; intRow++)
                        {
                            Blk_Typ = TrvCodes.Tables[0].Rows[intRow]["Blk_Type"].ToString().Trim();

                            cmdTran.Parameters.Clear();
                            strRes = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id " +
                                     " From Fo_Rm_Blk_Pos  " +
                                     " Where  Company_Id     = " + SqlParam(crCompanyID) +
                                     " And Room_Ty_Id = " + SqlParam(TrvCodes.Tables[0].Rows[intRow]["Room_Ty_Id"].ToString().Trim()) +
                                     " And Rm_Blk_No  = " + TrvCodes.Tables[0].Rows[intRow]["Rm_Blk_No"].ToString().Trim() + "  " +
                                     " And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.YMD_HMS) + "' " +
                                     " And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(wsDDay, wsInit.csDate.wDateFormat.YMD_HMS) + "') " +
                                     " AND TRN_TYPE !='9' ";

                            if (wsReqTy == 2 && wsResty == "E")
                                strRes = strRes + " And Res_No<>" + wsPmrno;

                            strRes = strRes + " Group By Status_Dt, Room_Ty_Id " +
                                     " Order By Room_Ty_Id, Status_Dt ";
                            DataSet AppCodes = new DataSet();
                            cmdTran.CommandText = strRes;
                            SqlDataAdapter adapt_res2 = new SqlDataAdapter(cmdTran);
                            adapt_res2.Fill(AppCodes);
                        }

                        #region BlockTransaction
                        //freesale
                        if (Blk_Typ == "1")
                        {
                            // Removes this reservation's Trn_Ind 6 room-position rows and TRN_TYPE
                            // 2 block-position rows for the block, then recreates both, so
                            // repeating the step does not double the counts. A false return from
                            // either helper aborts with an exception naming that helper.
                            cmdTran.Parameters.Clear();
                            strRes = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  " + SqlParam(crCompanyID) + "  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + "  And Trn_Ind         = 6 ";
                            cmdTran.CommandText = strRes;
                            cmdTran.ExecuteNonQuery();

                            cmdTran.Parameters.Clear();
                            strRes = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = " + SqlParam(crCompanyID) + "  AND  TRN_TYPE   = 2  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strRes;
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();

                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), Rm_Ty_ID.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }

                            intBlkTy = 2;
                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), Rm_Ty_ID.Trim(), wsPmrno.ToString(), VBLKNO, intBlkTy.ToString(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (Blk_Typ == "2")//Controlled
                        {
                            // Clears TRN_TYPE 2, 3 and 4 block positions and recreates the room
                            // positions. It then records block position type 2, or type 3 when a
                            // flexible room type is in use.
                            cmdTran.Parameters.Clear();
                            strRes = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = " + SqlParam(crCompanyID) + "  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strRes;
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();

                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), Rm_Ty_ID.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }

                            intBlkTy = 2;
                            if (wsFlxiRmTy != "")
                                intBlkTy = 3;

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), Rm_Ty_ID.Trim(), wsPmrno.ToString(), VBLKNO, intBlkTy.ToString(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (Blk_Typ == "3" || Blk_Typ == "4") //Allotment Or Overall Quota
                        {
                            // Clears TRN_TYPE 2, 3 and 6 block positions and creates only block
                            // positions, type 6, or type 3 with a flexible room type. No
                            // room-position rows are created in this branch.
                            cmdTran.Parameters.Clear();
                            strRes = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = " + SqlParam(crCompanyID) + "  AND  TRN_TYPE IN(2,3,6) AND RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strRes;
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();

                            intBlkTy = 6;
                            if (wsFlxiRmTy != "")
                                intBlkTy = 3;

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), Rm_Ty_ID.Trim(), wsPmrno.ToString(), VBLKNO, intBlkTy.ToString(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        #endregion BlockTransaction
                    }
                    else
                    {
                        // This is the block-adjustment path. Pass 0 handles the booked type as a
                        // controlled block, and pass 1, when there is a flexible type, handles it
                        // as type 3. Both passes share dtCurBlkPos, which is worked out once
                        // beforehand.
                        DataTable dtCurBlkPos = fnChkBlkPos(crCompanyID, wsReqTy, strTravPmsId, VBLKNO, wsRmty, wsAdt, wsDdt, wsFlxiRmTy, vUsrBlkPrv, Convert.ToInt32(wsRms), wsOvrBlkBk, cmdTran);

                        // Runs twice when a flexible room type exists and once otherwise: pass 0
                        // uses the booked type as block type 2, and pass 1 uses the flexible type
                        // as block type 3.
                        for (int i = 0; i < (wsFlxiRmTy != "" ? 2 : 1); i++)
                        {
                            if (i == 1)
                            {
                                Blk_Typ = "3";
                                Rm_Ty_ID = wsFlxiRmTy;
                            }
                            else
                            {
                                Blk_Typ = "2";
                                Rm_Ty_ID = wsRmty;
                            }

                            // The Trn_Ind 6 room positions are cleared only in the first pass, so
                            // the second pass does not remove rows the first pass just created.
                            if (i == 0)
                            {
                                cmdTran.Parameters.Clear();
                                strRes = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  " + SqlParam(crCompanyID) + "  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO + "  And Trn_Ind         = 6 ";
                                cmdTran.CommandText = strRes;
                                cmdTran.ExecuteNonQuery();
                            }

                            if (Blk_Typ == "2")
                            {
                                cmdTran.Parameters.Clear();
                                strRes = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = " + SqlParam(crCompanyID) + "  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strRes;
                                cmdTran.ExecuteNonQuery();
                                cmdTran.Parameters.Clear();

                                if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), Rm_Ty_ID.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }

                                intBlkTy = 2;
                                if (i == 1)
                                    intBlkTy = 3;

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), Rm_Ty_ID.Trim(), wsPmrno.ToString(), VBLKNO, intBlkTy.ToString(), Convert.ToString(wsStat), dtCurBlkPos, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (Blk_Typ == "3" || Blk_Typ == "4")
                            {
                                cmdTran.Parameters.Clear();
                                // For the flexible-type pass, only TRN_TYPE 6 block positions are
                                // removed before the new position is written. intBlkTy is 3 here
                                // whenever a flexible type exists.
                                strRes = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = " + SqlParam(crCompanyID) + "  AND  TRN_TYPE   = 6  AND  RM_BLK_NO  = " + VBLKNO + "  AND  RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strRes;
                                cmdTran.ExecuteNonQuery();
                                cmdTran.Parameters.Clear();

                                intBlkTy = 6;
                                if (wsFlxiRmTy != "")
                                    intBlkTy = 3;

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), Rm_Ty_ID.Trim(), wsPmrno.ToString(), VBLKNO, intBlkTy.ToString(), Convert.ToString(wsStat), dtCurBlkPos, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                        }
                    }
                }
            }
            //Update Blocking Status ::: End

            cmdTran.Parameters.Clear();
            // Fo_Reserve_C holds one row per reservation, keyed here by R_No = wsPmrno, so it is
            // deleted and re-inserted rather than updated.
            strRes = " Delete From Fo_Reserve_C Where Company_ID  = " + SqlParam(crCompanyID.Trim()) +
                     " And R_No = " + wsPmrno;
            cmdTran.CommandText = strRes;
            cmdTran.ExecuteNonQuery();

            cmdTran.Parameters.Clear();
            // The extra child charges 2 and 3 and the plan child amounts 2 and 3, with their _f
            // counterparts, are written as quoted text. wsPcam2 and wsPcam3 may have come from the
            // plan lookup at the start.
            strRes = "insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F) values (" + SqlParam(crCompanyID.ToString()) + ",'" + wsPmrno +
                      "','" + wsEcam2 + "','" + wsEcam3 +
                      "','" + wsEcam2_f + "','" + wsEcam3_f + "','" + wsPcam2 + "','" + wsPcam3 +
                      "','" + wsPcam2_f + "','" + wsPcam3_f + "')";

            cmdTran.CommandText = strRes;
            cmdTran.ExecuteNonQuery();

            //Insert Tariff Amount Log IN AAFO0M0018 - Starts
            if (_dtTrfLog.Rows.Count > 0)
            {
                // logCnt counts the rows waiting in the current batch, and sql accumulates their
                // INSERT text until it is flushed.
                int logCnt = 0;
                string sql = "";
                Hashtable htTrfLog = null;

                for (int i = 0; i <= _dtTrfLog.Rows.Count - 1; i++)
                {
                    wsRS_IND = 0;
                    // Each log row supplies its stay date, written as yyyy-MM-dd, and optionally
                    // its tariff. The rate code, room type, currency and pax are the reservation's
                    // own.
                    DateTime dtArrive = Convert.ToDateTime(_dtTrfLog.Rows[i]["ArriveDt"]);
                    wsTDate = dtArrive.ToString("yyyy-MM-dd");
                    wsTRtty = crRateCode;
                    // A blank TarifAmt leaves wsCTTa1 unchanged from the previous row. Only when
                    // the resulting amount is 0 is the tariff fetched with fnGetTariff, using the
                    // reservation's room type, pax, currency and rate.
                    if (_dtTrfLog.Rows[i]["TarifAmt"].ToString().Trim() != "")
                        wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[i]["TarifAmt"].ToString().Trim());
                    if (wsCTTa1 == 0)
                    {
                        TarCnt = wsAdl + wsCh1 + wsCh2 + wsCh3;
                        crTariffAmt = fnGetTariff(crCompanyID, wsRmty, TarCnt, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
                        wsCTTa1 = Convert.ToDouble(crTariffAmt);
                    }

                    // Positive tariffs are rounded to two decimals, so 1234.567 becomes 1234.57,
                    // and the same amount then fills all four tariff slots.
                    if (wsCTTa1 > 0)
                        wsCTTa1 = Math.Round(wsCTTa1, 2);
                    wsCTTa2 = wsCTTa1;
                    wsCTTa3 = wsCTTa1;
                    wsCTTa4 = wsCTTa1;
                    // -1 marks the child, discount and extra amounts as not set. The Hashtable
                    // below adds these keys only when the amount is positive, so unset amounts are
                    // left out of the insert.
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
                    string stSql = string.Empty;

                    // For request type 2, the existing log is archived and cleared once, before
                    // the first new row is added.
                    if (wsReqTy == 2)
                    {
                        if (i == 0)
                        {
                            cmdTran.Parameters.Clear();
                            // Copies every current AAFO0M0018 row for the reservation into
                            // AAFO0M0731, with RS_TY 'R', AMN_BY set to the CRS user and AMN_DT
                            // set to the server time. S_N is one more than the highest S_N already
                            // archived for the reservation, or 1 when there is none; for example,
                            // existing values 1 and 2 give 3.
                            stSql = "INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,R_TY,RM_TY,T_PX,C_ID, " +
                             "A_DT,D_DT,U_DT,U_BY,C_BY,C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I, " +
                             "A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND) " +
                             "SELECT " + SqlParam(crCompanyID) + " ,'R'," + wsPmrno + " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END  FROM AAFO0M0731 WHERE COMPANY_ID=" + SqlParam(crCompanyID) + " AND  R_NO=" + wsPmrno + ") AS S_N,T_DT," + SqlParam(CRSUserID) + "," + crsGmtExpr + ",NULL,R_TY,RM_TY,T_PX,C_ID," +
                             "A_DT, D_DT,U_DT,U_BY,C_BY, C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,A_P,C1_P,C2_P, C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND from AAFO0M0018 where " +
                             " COMPANY_ID=" + SqlParam(crCompanyID) + " AND R_NO=" + wsPmrno + "";
                            cmdTran.CommandText = stSql;
                            cmdTran.ExecuteNonQuery();

                            stSql = "";

                            cmdTran.Parameters.Clear();
                            // Removes the old log rows after archiving, so the loop's inserts
                            // replace them rather than add to them.
                            stSql = "Delete from AAFO0M0018 where COMPANY_ID=" + SqlParam(crCompanyID) + " and R_NO=" + wsPmrno + "";

                            cmdTran.CommandText = stSql;
                            cmdTran.ExecuteNonQuery();
                        }
                    }

                    cmdTran.Parameters.Clear();
                    // The server's current time is fetched once per row and used for both U_DT and
                    // C_DT.
                    cmdTran.CommandText = "SELECT " + crsGmtExpr;
                    string CurrentTime = Convert.ToString(cmdTran.ExecuteScalar());
                    logCnt = logCnt + 1;

                    // A fresh Hashtable per row maps column names to values. The keys, with or
                    // without the leading '#', are passed to Insert_DataBulk as written.
                    htTrfLog = new Hashtable();
                    htTrfLog.Add("COMPANY_ID", crCompanyID);
                    htTrfLog.Add("#R_NO", wsPmrno);
                    htTrfLog.Add("T_DT", wsTDate);
                    htTrfLog.Add("R_TY", wsTRtty);
                    htTrfLog.Add("RM_TY", wsRmty);
                    htTrfLog.Add("#T_PX", Pax);
                    htTrfLog.Add("C_ID", wsCurid);
                    htTrfLog.Add("A_DT", wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.YMD_HMS));
                    htTrfLog.Add("D_DT", wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.YMD_HMS));
                    htTrfLog.Add("U_DT", CurrentTime);
                    htTrfLog.Add("U_BY", CRSUserID);
                    htTrfLog.Add("C_BY", CRSUserID);
                    htTrfLog.Add("C_DT", CurrentTime);
                    htTrfLog.Add("#T_TR", wsCTTa1);
                    htTrfLog.Add("#T_TR2", wsCTTa2);
                    htTrfLog.Add("#T_TR3", wsCTTa3);
                    htTrfLog.Add("#T_TR4", wsCTTa4);
                    if (wsCTEcAmt1 > 0)
                        htTrfLog.Add("#T_C1", wsCTEcAmt1);
                    if (wsCTEcAmt2 > 0)
                        htTrfLog.Add("#T_C2", wsCTEcAmt2);
                    if (wsCTEcAmt3 > 0)
                        htTrfLog.Add("#T_C3", wsCTEcAmt3);
                    htTrfLog.Add("#T_EA", wsCTEaAmt);
                    htTrfLog.Add("RT_T", wsCTRtTyn);
                    if (wsTrfDPER > 0)
                        htTrfLog.Add("#D_P", wsTrfDPER);
                    if (wsTrfDAMT > 0)
                        htTrfLog.Add("#D_A", wsTrfDAMT);
                    htTrfLog.Add("D_R", wsTrfDRES);
                    htTrfLog.Add("D_TY", wsTrfDTY);
                    htTrfLog.Add("CMP_ID", wsETECmpId);
                    htTrfLog.Add("TRV_ID", wsETETrvId);
                    if (wsETEaAmt > 0)
                        htTrfLog.Add("#ADL", wsETEaAmt);
                    if (wsETEcAmt1 > 0)
                        htTrfLog.Add("#CHD1", wsETEcAmt1);
                    if (wsETEcAmt2 > 0)
                        htTrfLog.Add("#CHD2", wsETEcAmt2);
                    if (wsETEcAmt3 > 0)
                        htTrfLog.Add("#CHD3", wsETEcAmt3);
                    if (wsRS_IND > 0)
                        htTrfLog.Add("#RS_IND", wsRS_IND);

                    // Insert_DataBulk receives the text built so far and returns it with this row
                    // added; nothing is executed until the batch is flushed.
                    sql = clsCommonData.Insert_DataBulk("AAFO0M0018", htTrfLog, sql);

                    // Flushes at 100 rows or at the last row, so 250 rows run as batches of 100,
                    // 100 and 50. logCnt and sql are reset after each flush.
                    if (logCnt == 100 || _dtTrfLog.Rows.Count - 1 == i)
                    {
                        string InsTrfLog = "";
                        InsTrfLog = sql + ";";
                        if (InsTrfLog != "")
                        {
                            cmdTran.Parameters.Clear();
                            cmdTran.CommandText = InsTrfLog;
                            cmdTran.ExecuteNonQuery();
                        }
                        logCnt = 0;
                        sql = "";
                    }
                }
            }
            //Insert Tariff Amount Log IN AAFO0M0018 - Ends

            //Breakfast Inclusion for PKG Online Reservation - Starts

            if (wsDisFood == 1)
            {
                // With wsDisFood at 1, the reservation's package inclusion rows are deleted here
                // and rebuilt below.
                cmdTran.Parameters.Clear();
                strRes = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID=" + SqlParam(crCompanyID.Trim()) + " and R_NO=" + wsPmrno;
                cmdTran.CommandText = strRes;
                cmdTran.ExecuteNonQuery();
            }

            if (wsDisFood == 1)
            {
                string strPckgApply = "";
                // Builds the tariff-period key from the arrival date. Both format orders end up as
                // year-month-day: with IsTrfYrAppl the key is yyMMdd, using the two-digit year,
                // and otherwise it is MMdd.
                string strArrival = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string[] Ary = strArrival.Split('/');
                if (Ary[2].Length > 2)
                    Ary[2] = Ary[2].Substring(2, 2);
                if (Ary[0].Length == 1)
                    Ary[0] = "0" + Ary[0];
                if (Ary[1].Length == 1)
                    Ary[1] = "0" + Ary[1];
                if (IsTrfYrAppl)
                {
                    if (IsDBool)
                    {
                        strPckgApply = Ary[2] + Ary[1] + Ary[0];
                    }
                    else
                    {
                        strPckgApply = Ary[2] + Ary[0] + Ary[1];
                    }
                }
                else
                {
                    if (IsDBool)
                    {
                        strPckgApply = Ary[1] + Ary[0];
                    }
                    else
                    {
                        strPckgApply = Ary[0] + Ary[1];
                    }
                }

                cmdTran.Parameters.Clear();
                // Finds the package ids (PK_ID) for this company, currency and room type, and also
                // for the rate when crRateCode is set. The key is bound once and compared against
                // both FROM_DT and TO_DT, so the tariff period must contain it.
                string strPkSql = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF " +
                         " WHERE " +
                         " COMPANY_ID=" + SqlParam(crCompanyID) + " AND " +
                         " CURRENCY_ID =" + SqlParam(crCurrency.Trim()) + " AND" +
                         " ROOM_TY_ID =" + SqlParam(crRoomType.Trim());
                if (crRateCode != null)
                    strPkSql = strPkSql + " AND RATE_TY_ID =" + SqlParam(crRateCode.Trim());
                string strDtParam = SqlParam(strPckgApply);
                strPkSql = strPkSql + " AND " + strDtParam + " >= FROM_DT" +
                                 " AND " + strDtParam + " <= TO_DT ";
                cmdTran.CommandText = strPkSql;
                string PK_ID = Convert.ToString(cmdTran.ExecuteScalar());

                // PK_ID holds a comma-separated list of package ids; an empty result skips the
                // inclusion rows entirely.
                if (PK_ID != "")
                {
                    string[] Arr = PK_ID.Split(',');
                    cmdTran.Parameters.Clear();
                    // Loads type '1' rows from AAFO0M0120, with rates cast to two decimals,
                    // together with type '2' outlet revenue rows (excluding outlet 'AL'), ordered
                    // by type and sequence.
                    crSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3, " +
                            " C_UR,IT_ID,IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY, " +
                            " CONVERT(DECIMAL(9,2),RT_A) AS RT_A , CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 , " +
                            " CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND " +
                            " FROM AAFO0M0120 WHERE COMPANY_ID=" + SqlParam(crCompanyID) +
                            " UNION ALL " +
                            " SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, " +
                            " NULL, NULL, REVENUE_NM  AS NAME, " +
                            " ISNULL(NULL,0)AS B_IND, NULL, NULL, " +
                            " NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND " +
                            " FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C  " +
                            " WHERE A.COMPANY_ID =" + SqlParam(crCompanyID) +
                            " AND   A.COMPANY_ID=B.COMPANY_ID " +
                            " AND  A.REVENUE_ID= B.REVENUE_ID " +
                            " AND  A.COMPANY_ID=C.COMPANY_ID " +
                            " AND  A.OUTLET_ID= C.OUTLET_ID " +
                            " AND   A.OUTLET_ID <> 'AL' " +
                            " ORDER BY TYPE, SEQ_NO ";
                    DataTable dtPlanAl = new DataTable();
                    cmdTran.CommandText = crSql;
                    SqlDataReader drpAl = cmdTran.ExecuteReader();
                    dtPlanAl.Load(drpAl);
                    int intPStep = 1;
                    int intOBits = 0;
                    int intCIn = 0;
                    string strPPID = "";
                    string strPPDesc = "";
                    string strOltID = "";
                    string strPPPkey = "";
                    string strRevId = "";
                    string itmQty = "";
                    // For each package id in list order, every loaded row whose trimmed ID1 equals
                    // that id produces one AAFO0M0121 insert. Rows are therefore written in
                    // id-list order first and loaded order second. Blank ids are skipped.
                    for (int x = 0; x < Arr.Length; x++)
                    {
                        foreach (DataRow dr in dtPlanAl.Rows)
                        {
                            if (Arr[x].Trim() != "")
                            {

                                string strPt = dr["TYPE"].ToString().Trim();
                                if (Arr[x] == dr["ID1"].ToString().Trim())
                                {
                                    string strRTVal = "0";
                                    // Type '1' rows record 'P' with their ID1 and item id; other
                                    // rows record 'R' with the revenue id (ID3) and ID2. strPPPkey
                                    // and strPPID are updated only from non-blank values, so a
                                    // blank keeps the previous row's value.
                                    if (strPt == "1")
                                    {
                                        strPPDesc = "P";
                                        strOltID = dr["ID1"].ToString().Trim();
                                        if (dr["IT_ID"].ToString().Trim() != "")
                                            strPPPkey = dr["IT_ID"].ToString().Trim();
                                        strRevId = "";
                                        itmQty = "";
                                    }
                                    else
                                    {
                                        strPPDesc = "R";
                                        strOltID = "";
                                        strPPPkey = "";
                                        strRevId = dr["ID3"].ToString().Trim();
                                        itmQty = dr["ID2"].ToString().Trim();
                                    }

                                    string strChgNm = dr["NAME"].ToString().Trim();
                                    if (dr["C_UR"].ToString().Trim() != "")
                                        strPPID = dr["C_UR"].ToString().Trim();
                                    string strCTYP = "";
                                    if (dr["CH_TY"] != null)
                                        strCTYP = dr["CH_TY"].ToString().Trim();
                                    if (dr["RT_RM"] != null)
                                        strRTVal = dr["RT_RM"].ToString().Trim();
                                    if (strRTVal == "")
                                        strRTVal = "0";
                                    double dblCRate = Convert.ToDouble(strRTVal);
                                    if (dr["RT_A"] != null)
                                        strRTVal = dr["RT_A"].ToString().Trim();
                                    if (strRTVal == "")
                                        strRTVal = "0";
                                    double dblCRateA = Convert.ToDouble(strRTVal);
                                    if (dr["RT_C1"] != null)
                                        strRTVal = dr["RT_C1"].ToString().Trim();
                                    if (strRTVal == "")
                                        strRTVal = "0";
                                    double dblCRateCh = Convert.ToDouble(strRTVal);
                                    if (dr["RT_C2"] != null)
                                        strRTVal = dr["RT_C2"].ToString().Trim();
                                    if (strRTVal == "")
                                        strRTVal = "0";
                                    double dblCRateCh2 = Convert.ToDouble(strRTVal);
                                    if (dr["RT_C3"] != null)
                                        strRTVal = dr["RT_C3"].ToString().Trim();
                                    if (strRTVal == "")
                                        strRTVal = "0";
                                    double dblCRateCh3 = Convert.ToDouble(strRTVal);

                                    if (dr["B_IND"] != null)
                                        intOBits = Convert.ToInt16(dr["B_IND"].ToString().Trim());
                                    intCIn = Convert.ToInt16(dr["C_IND"].ToString().Trim());

                                    cmdTran.Parameters.Clear();
                                    // S_NO and SR_NO both get intPStep, and P_ID gets strOltID or
                                    // NULL. R_IND and Q_TY are 1 and P_IND is NULL. S_DT and E_DT
                                    // are the arrival and departure dates formatted through
                                    // GetDbDate.
                                    crSql = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT, " +
                                            " E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM " +
                                            " ,RT_A ,RT_C1 ,RT_C2 ,RT_C3 , " +
                                            " RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) " +
                                            " VALUES(" +
                                            " " + SqlParam(crCompanyID) + "," + wsPmrno + ", " + intPStep + ",";

                                    if (strOltID != "")
                                        crSql = crSql + SqlParam(strOltID) + " ,";
                                    else
                                        crSql = crSql + "NULL,";

                                    // The rates are concatenated as numbers in column order RT_A,
                                    // RT_C1, RT_C2, RT_C3, RT_RM, and H_IND takes the 'P' or 'R'
                                    // marker.
                                    crSql = crSql + "" + intPStep + ", '" +
                                            clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) + "',  '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) + "',  " +
                                            " 1,NULL," + SqlParam(strPPID) + ",1," + SqlParam(strPPPkey) + "," + SqlParam(strChgNm) + "," +
                                            " " + dblCRateA + ", " + dblCRateCh + ", " + dblCRateCh2 + "," + dblCRateCh3 + "," +
                                            " " + dblCRate + "," + SqlParam(strCTYP) + ", " + intOBits + "," + intCIn + "," + SqlParam(strPPDesc) + ",";

                                    if (strRevId != "")
                                        crSql = crSql + SqlParam(strRevId) + " ,";
                                    else
                                        crSql = crSql + "NULL,";
                                    if (itmQty != "")
                                        crSql = crSql + SqlParam(itmQty) + ",";
                                    else
                                        crSql = crSql + "NULL,";
                                    // U_BY here is crUser, not the CRSUserID written as the
                                    // updater elsewhere in this method.
                                    crSql = crSql + SqlParam(crUser) + "," + crsGmtExpr + ")";

                                    cmdTran.CommandText = crSql;
                                    cmdTran.ExecuteNonQuery();
                                    crSql = "";
                                    // intPStep starts at 1 and rises by one for each inserted row,
                                    // across all package ids.
                                    intPStep = intPStep + 1;
                                }
                            }
                        }
                    }
                }
            }

            //Breakfast Inclusion for PKG Online Reservation - Ends

            cmdTran.Parameters.Clear();

            //Delete Room Position
            if (!fnRoomPosDelete(crCompanyID.Trim(), "A", wsPmrno.ToString(), "1", "", cmdTran))
                throw new Exception("fnRoomPosDelete");

            //Create Room Position
            if (wsStat == 1)
            {
                // The reservation's room positions have just been deleted. They are recreated for
                // status 1, 2 or 3, with the last argument empty, '1' or '2' respectively; any
                // other wsStat leaves the reservation with no room positions.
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

            cmdTran.Parameters.Clear();
            // All Fo_Reserve_Det rows for the reservation are deleted, and this method writes none
            // back.
            strRes = " Delete From Fo_Reserve_Det Where Company_ID = " + SqlParam(crCompanyID) + " And Reserve_No = " + wsPmrno;
            cmdTran.CommandText = strRes;
            cmdTran.ExecuteNonQuery();
            // Leaves cmdTran without bound values for whatever the caller runs next.
            cmdTran.Parameters.Clear();

            // Reaching this point means every step completed without throwing, so the caller
            // receives true.
            return true;
        }
    }
}
