/*
 * Saves one channel-manager booking into the front-office reservation tables. Every statement runs
 * through the caller's SqlCommand, so all writes share its connection and any transaction on it.
 * CreateFoReserve first prices the stay, working out foreign-currency tariff and plan amounts. It
 * then either rewrites an existing Fo_Reserve row, after copying it to history tables, or builds
 * and inserts a new row. Next it rebuilds the room-block positions, the charge row, the per-date
 * tariff rows, the package rows and the room positions for the same reservation number. Inputs and
 * results pass through the ws* and cr* fields of the partial class, not through parameters.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Net.Http; 

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        /// <summary>
        /// Returns false only when an edit names a Fo_Reserve row that cannot be found; that check
        /// comes before this method writes anything. Any other failure either throws or, in the
        /// blocks that catch and log, lets the method carry on. _dtTrfLog supplies one row per stay
        /// date, with ArriveDt and TarifAmt columns. A non-zero intReInst makes an edit also copy
        /// the current row into FO_RESERVE2. The steps run in a fixed order because later steps
        /// read fields that earlier ones set, such as wsTramt, wsPlnAmt, wsDisFood, TravelAgent and
        /// strIntlgmtime.
        /// </summary>
        private bool CreateFoReserve(DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, CommonFunction.GreenwichMeanTime objGlobTime, clsCommonData objCmnData)
        {
            int intPax = 0;
            string strSqlTxt;
            DataTable dt;
            StringBuilder sb;
            // Sale conversion rate for the booking currency. It stays 0 when no conversion applies
            // or no rate row exists, and the plan-amount step below converts only when it is above
            // 0.
            double exrt = 0;
            // Set when the YYINTM0105 row for this company, hotel and channel has FORN_CURR_IND =
            // 1. Together with exrt it decides whether the plan amount is converted and a foreign
            // plan amount kept.
            bool calConrate = false;
            string strColumns = string.Empty;
            string strValues = string.Empty;
            DataSet custds = null;
            string spSql;
            SqlDataAdapter dacust;
            String[] pSplitTime;
            string strTM;
            int cnt;
            string roomBlock;
            string strContNm = string.Empty;
            string rmBlkTy;
            int intCnt;
            DataSet blkds;
            SqlDataAdapter blkAdp;
            DataSet blkPosDs;
            SqlDataAdapter blkPosAdp;
            int intTrnType;
            int tsResult; 
            string strFlexTy;
            DateTime strTempBDt, strTempADt;
            DataTable blkPosDT;
            bool boolRetval;
            int intResCnt;
            string strIT_NM;
            System.Collections.Hashtable htUpdate;
            string strBulk;
            int srCnt;
            string strTRANSrno;
            string strIntinsert;
            string strIntlgmtime;
            int l;
            SqlDataReader dr;
            int intIndex;
            string strSQL = string.Empty;
            string strDepan, strGstNm, strDepIntTime;
            int depIND;
            string strPckgApply, arrPK;
            int intB_IND, intC_IND;
            string strType, strID1, strID2, strID3, strC_UR, strIT_ID, strTYPE, strRTVal, strCH_TY;
            double dblRT_RM, dblRT_A, dblRT_C1, dblRT_C2, dblRT_C3;

            // Text spliced unquoted into the DEPOSIT_AMT value of the insert, so the literal NULL
            // writes SQL NULL. It becomes the crTotTrf amount only when D1_IND is 1 and crTotTrf
            // is positive.
            String strDepPretime = "NULL";
            string strGmtRef = "";
            string strGmtTime = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
            // strIntlgmtime is later spliced unquoted into UPDATE and INSERT statements and is
            // also run as "SELECT " + strIntlgmtime to read its value back. It therefore has to be
            // a valid SQL expression, not a quoted literal.
            strIntlgmtime = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.wYYYYMMDDHHMMSS, strGmtTime, ref strGmtRef);
            // The channel code doubles as the user written to Reserve_By, UPDATE_BY, U_BY and
            // C_BY. The company code becomes the Guest_Party_Id or TRV_AGENT_ID value chosen
            // further down.
            CRSUserID = crGdsCode;
            strComPmsId = crCompanyCode;
            // Only bookings whose channel code is WIN take their status from crReserveSts; all
            // others are stored with status 1. wsStat later fills Reserve_Status and Reserve_Ty,
            // and it picks which fnRoomPosCreate call runs at the end, where only 1, 2 and 3
            // create room positions.
            if (crGdsCode == "WIN")
                wsStat = Convert.ToByte(crReserveSts);
            else
                wsStat = 1;
            // This method therefore writes Conv_Rate as 1 on both the edit and insert paths, even
            // when the tariff was converted from a foreign currency below.
            wsConvr = 1;
            // An empty travel agent code skips the whole room-block position step after the
            // insert.
            strTravPmsId = crTrvAgentCode;

            try
            {
                // ExecuteScalar returns null when the company row is missing, and calling ToString
                // on it then throws. The catch below turns that into wsTramt_f = 0, and the method
                // carries on with unconverted amounts.
                crSql = " SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID='" + crCompanyID + "'";
                cmdTran.CommandText = crSql;
                String basecurr = cmdTran.ExecuteScalar().ToString().Trim();

                crSql = "SELECT ISNULL(FORN_CURR_IND,0) AS FORN_CURR_IND" +
                    "  FROM YYINTM0105 WHERE COMPANY_ID='" + crCompanyID + "' AND  INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGdsCode + "' ";
                cmdTran.CommandText = crSql;
                // Convert.ToInt16 turns a missing row (null) into 0. A hotel with no YYINTM0105
                // row for this channel is therefore treated as having no foreign-currency
                // handling.
                Int16 intind = Convert.ToInt16(cmdTran.ExecuteScalar());
                if (intind == 1)
                {
                    calConrate = true;
                    if (crCurrency != null)
                    {
                        // Conversion happens only when the booking currency differs from the
                        // company's base currency. With the same currency, wsTramt_f is cleared,
                        // so Tariff_Forn is left out of both the UPDATE and the INSERT.
                        if (crCurrency != basecurr)
                        {
                            DateTime csDate = new DateTime();
                            csDate = wsInit.csDate.wFormatDate(wsAdt);
                            // The foreign tariff is kept as sent and rounded to two places, e.g.
                            // 120.456 becomes 120.46; it later fills Tariff_Forn.
                            wsTramt_f = Math.Round(Convert.ToDouble(crTariffForn), 2);
                            crSql = "SELECT TOP 1 SALE_CONV_RATE FROM MST_CURRENCY1 WHERE CURRENCY_ID='" + crCurrency.ToString() + "' AND E_DT<='" + csDate.ToString("yyyy-MM-dd") + "' ORDER BY E_DT DESC";
                            cmdTran.CommandText = crSql;
                            exrt = Convert.ToDouble(cmdTran.ExecuteScalar());
                            // wsTramt is multiplied by the rate and rounded to two places, e.g.
                            // 100 at a rate of 82.5 becomes 8250.00 in base currency.
                            if (exrt > 0)
                            {
                                wsTramt = wsTramt * Convert.ToDecimal(exrt);
                                wsTramt = Math.Round(wsTramt, 2);
                            }
                        }
                        else
                        {
                            wsTramt_f = 0;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure in the lookups only drops the foreign tariff. wsTramt, exrt and
                // calConrate keep whatever values they had reached before the failure.
                wsTramt_f = 0;
            }
            // Total guests across adults and the three child bands. It sizes the tariff occupancy
            // lookup and is written as Pax and as T_PX on each per-date row.
            intPax = wsAdl + wsCh1 + wsCh2 + wsCh3;
            // wsTrcnt is stored as Tariff_Occup_For. It also decides how many T_TR columns each
            // per-date tariff row fills, from one for 1 up to four for 4.
            wsTrcnt = fnGetNewTariffCount(crCompanyID, wsRmty.Trim(), intPax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
            // Default plan id from the tariff for the room type, rate and currency on the arrival
            // date. fnRetPlanId below replaces it whenever it returns a row.
            wsPlnid = objCmnData.getPlanTrf(crCompanyID, wsRmty.Trim(), wsRtty, wsCurid,
                wsInit.csDate.wFormatDate(wsAdt), cmdTran, IsDBool);
            try
            {
                // Plan id plus adult and child plan amounts for the stay. A blank amount column
                // leaves the matching field at its earlier value instead of setting it to 0.
                dt = objCmnData.fnRetPlanId(cmdTran, crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, crArrival, crDeparture);
                if (dt != null && dt.Rows.Count > 0)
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
                    // When the tariff was converted, the plan amount is converted the same way and
                    // the sent value is kept as foreign. For example, 500 at 82.5 gives PLAN_AMT
                    // 41250 and PLAN_AMT_FORN 500. The child plan amounts wsPcam1 to wsPcam3 are
                    // not converted here.
                    if (calConrate && exrt > 0)
                    {
                        wsPlnAmt_f = Convert.ToDouble(wsPlnAmt);
                        wsPlnAmt = wsPlnAmt * exrt;
                    }
                    else
                    {
                        wsPlnAmt_f = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged to the database. A failure while logging is swallowed, so the
                // booking still proceeds with the plan values reached so far.
                try
                {
                    CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                    clsLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex1)
                {
                }
            }

            int intFoDepTime = 0;
            string strBillInst = "";

            // Reads the first active YYINTM0105 row for the company, without hotel or channel
            // filters. D1_IND switches on the deposit amount and Y1_IND sets TravelAgent. With no
            // row, intFoDepTime stays 0 and TravelAgent keeps its previous value.
            crSql = "SELECT ISNULL(D1_IND,0) AS D1IND ,ISNULL(Y1_IND,0) AS Y1IND FROM YYINTM0105 WHERE COMPANY_ID='" + crCompanyID + "' AND A_IND=1";
            cmdTran.CommandText = crSql;
            DataTable DtDepTime = new DataTable();
            // DataTable.Load reads the whole result set, so the shared command and connection can
            // run the following statements.
            SqlDataReader dr1 = cmdTran.ExecuteReader();
            DtDepTime.Load(dr1);
            if (DtDepTime.Rows.Count > 0)
            {
                intFoDepTime = Convert.ToInt32(DtDepTime.Rows[0]["D1IND"].ToString().Trim());
                TravelAgent = Convert.ToInt32(DtDepTime.Rows[0]["Y1IND"].ToString().Trim());
            }

            // In travel-agent mode, the agent id is found by matching T_REF_ID to the booking's
            // business source. No match gives an empty strBillInst, because Convert.ToString(null)
            // returns an empty string.
            if (TravelAgent == 1)
            {
                crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID='" + crCompanyID.Trim() + "' AND T_REF_ID = " + fnAddTextParam(cmdTran, "@BusSource", Convert.ToString(crBusSource));
                cmdTran.CommandText = crSql;
                strBillInst = Convert.ToString(cmdTran.ExecuteScalar());
                // The parameter is removed at once, so later statements on the same command do not
                // carry @BusSource.
                cmdTran.Parameters.RemoveAt("@BusSource");
            }

            // A deposit is recorded only when D1_IND is 1 and the total is positive, e.g. crTotTrf
            // 1500 makes DEPOSIT_AMT 1500. Otherwise it stays SQL NULL.
            if (intFoDepTime == 1)
            {
                if (crTotTrf > 0)
                {
                    strDepPretime = Convert.ToString(crTotTrf);
                }
            }

            try
            {
                // wsDisFood decides later whether DISC_FOOD is set. When it is 1, it also decides
                // whether the package rows in AAFO0M0121 are rebuilt. On error it keeps its
                // earlier value.
                wsDisFood = objCmnData.fnCheckPackageApplicable(crCompanyID, cmdTran, crArrival, IsTrfYrAppl, IsDBool, crRoomType, crRateCode, crCurrency);
            }
            catch (Exception ex)
            {
                try
                {
                    CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                    clsLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex1)
                {
                }
            }
            //Update Existing Reservation
            if (wsReqTy == 2 && wsResty.Trim() == "E")
            {
                // Edit path. The row is located by company and Reserve_No, plus R_No when W3_IND
                // is 1. The same key is used in the UPDATE's WHERE clause below.
                spSql = "Select * From Fo_Reserve Where Company_ID = '" + crCompanyID + "'";
                if (W3_IND == 1) spSql += " And R_No = " + wsPmEno;
                spSql += " And Reserve_No = " + wsPmrno;
                cmdTran.CommandText = spSql;

                dacust = new SqlDataAdapter(cmdTran);
                custds = new DataSet();
                dacust.Fill(custds);

                // An edit for a reservation that does not exist stops here with false before any
                // row is changed.
                if (custds.Tables[0].Rows.Count == 0) return false;

                string strPS_INS = "";
                string strPS_MSG = "";

                try
                {
                    // Merges stored and incoming remarks. If the stored text does not already
                    // contain the incoming one (ignoring case), the stored text goes first: 'Late
                    // arrival' and 'Extra bed' give 'Late arrival,  Extra bed', cut to 1000
                    // characters. Otherwise the stored text is kept as is. An empty incoming
                    // remark always counts as contained, so it keeps the stored text.
                    strPS_INS = custds.Tables[0].Rows[0]["SP_INSTRUCT"].ToString().Trim();
                    strPS_MSG = custds.Tables[0].Rows[0]["SP_MESSAGE"].ToString().Trim();

                    if (strPS_INS != "")
                    {
                        if (!strPS_INS.Trim().ToUpper().Contains(wsRemr1.Trim().ToUpper()))
                        {
                            wsRemr1 = strPS_INS + ",  " + wsRemr1;
                            if (wsRemr1.Length > 1000) wsRemr1 = wsRemr1.Substring(0, 1000);
                        }
                        else
                            wsRemr1 = strPS_INS;
                    }
                    // Same merge for the special message, using SP_MESSAGE and wsRemr2.
                    if (strPS_MSG.Trim() != "")
                    {
                        if (!strPS_MSG.Trim().ToUpper().Contains(wsRemr2.Trim().ToUpper()))
                        {
                            wsRemr2 = strPS_MSG + ",  " + wsRemr2;
                            if (wsRemr2.Length > 1000) wsRemr2 = wsRemr2.Substring(0, 1000);
                        }
                        else
                            wsRemr2 = strPS_MSG;
                    }
                }
                catch (Exception ex) { }

                //Update Arrival Date in History table			
                strSqlTxt = " Update FO_RESERVE set A_Dt = Update_Dt where  Company_Id = '" + crCompanyID.Trim() + "' and  Reserve_No = " + wsPmrno + " and A_Dt is null";
                // Fills A_Dt from Update_Dt where A_Dt is empty, so the FO_RESERVE1 check below,
                // which joins on A_DT, has a value to match.
                cmdTran.CommandText = strSqlTxt;
                cmdTran.ExecuteNonQuery();
                // Reinstatement: copies the current row into FO_RESERVE2 before it is overwritten.
                // UPDATE_BY and UPDATE_DT go into U_BY and U_DT. The reinstatement type, date and
                // reason from wsRes_Ty, wsReInstB_Dt and wsReInst_Rson go into RES_TY, B_DT and
                // U_RES.
                if (intReInst != 0)
                {
                    spSql = "INSERT INTO FO_RESERVE2"
                       + "(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,"
                       + "RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,"
                       + "DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,"
                       + "GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,"
                       + "GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,"
                       + "CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,"
                       + "COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,"
                       + "BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,"
                       + "RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,"
                       + "TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,"
                       + "EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,"
                       + "CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,"
                       + "U_BY,U_DT,RES_TY,B_DT,U_RES)  "

                       + "SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,"
                       + "RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,"
                       + "DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,"
                       + "GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,"
                       + "GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,"
                       + "CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,"
                       + "CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,"
                       + "COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,"
                       + "BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,"
                       + "RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,"
                       + "TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,"
                       + "EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,"
                       + "CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT," + wsRes_Ty + ",'" + wsReInstB_Dt + "','" + wsReInst_Rson + "' "
                       + "FROM FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";

                    cmdTran.CommandText = spSql;
                    cmdTran.ExecuteNonQuery();
                }
                SQL = "";
                // Counts FO_RESERVE1 copies that match the current row's A_DT. The UPDATE below
                // sets A_DT to the current time, so the next edit finds no match and snapshots the
                // row again. FO_RESERVE1 thus gains one copy for each distinct A_DT.
                SQL = " SELECT COUNT(*)AS COUNT FROM FO_RESERVE A " +
                       " INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT " +
                       " AND A.Reserve_No = " + wsPmrno + " where A.Company_Id = '" + crCompanyID.Trim() + "'";
                cmdTran.CommandText = SQL;
                cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                // INSERT ... SELECT * needs FO_RESERVE1 to have the same columns, in the same
                // order, as FO_RESERVE.
                if (cnt == 0)
                {
                    strSqlTxt = "Insert Into FO_RESERVE1 " +
                        " Select * from FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";
                    cmdTran.CommandText = strSqlTxt;
                    cmdTran.ExecuteNonQuery();
                }

                // Builds one UPDATE statement. Each SET item up to SH_IND ends with a comma,
                // SH_IND has none, and every item added after it starts with ' ,'. Adding or
                // moving an item must keep that pattern. Text values go through fnAddTextParam and
                // LEFT(...), so the server cuts them to the column width.
                sb = new StringBuilder();
                sb.Append("Update Fo_Reserve set ");
                sb.Append(" Room_Ty_Id='" + wsRmty.Trim() + "',");
                sb.Append("Arrival_Dt='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "',");
                // fnAddTextParam binds null as an empty string, so a missing arrival or departure
                // time sets the column to '' rather than NULL.
                sb.Append("Arrival_Tm=" + fnAddTextParam(cmdTran, "@ArrivalTm", wsAtm.Trim()) + ",");
                // Flight numbers are written only when non-blank and are cut to 30 characters; a
                // blank value clears the column.
                if (wsAfl.Trim() != "")
                {
                    sb.Append("Arrival_Flight=LEFT(" + fnAddTextParam(cmdTran, "@ArrivalFlight", wsAfl) + ",30),");
                }
                else
                {
                    sb.Append("Arrival_Flight=NULL,");
                }
                sb.Append("Departure_Dt='" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "',");
                sb.Append("Departure_Tm=" + fnAddTextParam(cmdTran, "@DepartureTm", wsDtm.Trim()) + ",");
                if (wsDfl.Trim() != "")
                {
                    sb.Append("Departure_Flight=LEFT(" + fnAddTextParam(cmdTran, "@DepartureFlight", wsDfl) + ",30),");
                }
                else
                {
                    sb.Append("Departure_Flight=NULL,");
                }
                sb.Append("Reserve_Rooms=" + wsRms + ",");
                sb.Append("Pax=" + intPax + ",");
                sb.Append("Adult=" + wsAdl + ",");
                sb.Append("Child=" + wsCh1 + ",");
                sb.Append("Ch_2=" + wsCh2 + ",");
                sb.Append("Ch_3=" + wsCh3 + ",");
                // The infant count is quoted and kept only when J1_IND is 1; otherwise A4_Ind is
                // cleared.
                if (J1_IND == 1)
                {
                    sb.Append("A4_Ind='" + wsInf + "',");
                }
                else
                {
                    sb.Append("A4_Ind=NULL,");
                }
                sb.Append("Guest_Id=" + wsPGid + ",");
                sb.Append("Gend_Id=" + fnAddTextParam(cmdTran, "@GendId", wsGgend.Trim()) + ",");
                if (wsCnm.Trim() != "")
                    sb.Append("GUEST_PARTY_NM=LEFT(" + fnAddTextParam(cmdTran, "@GuestPartyNm", wsCnm) + ",40),");
                else
                    sb.Append("GUEST_PARTY_NM=NULL,");
                //************* GUEST TITLE INFORMATION SETTINGS
                sb.Append("Guest1_Title_Id=" + fnAddTextParam(cmdTran, "@Guest1TitleId", wsGtit.Trim()) + ",");
                //--guest name
                if (DefaultNameInd == 1 || DefaultNameInd == 0)
                {
                    // With DefaultNameInd 0 or 1 the guest name is 'Last, First', e.g. 'Smith,
                    // Anna', or 'Smith, ' with only a last name, or 'Anna' with only a first name.
                    // With 2 it is 'Anna Smith'. If both parts are blank, vGstNm keeps its earlier
                    // value. With any other DefaultNameInd, Guest1_NM is not in the SET list at
                    // all.
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        vGstNm = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        vGstNm = wsGfnm.Trim();
                    sb.Append("Guest1_NM=LEFT(" + fnAddTextParam(cmdTran, "@Guest1Nm", vGstNm) + ",40),");
                }
                else if (DefaultNameInd == 2)
                {
                    sb.Append("Guest1_NM=LEFT(" + fnAddTextParam(cmdTran, "@Guest1Nm", wsGfnm.Trim() + " " + wsGlnm.Trim()) + ",40),");
                }
                // Separate first and last name columns, cut to 30 and 25 characters, are kept only
                // for formats 1 and 2.
                if (DefaultNameInd == 1 || DefaultNameInd == 2)
                {
                    sb.Append("C2_N1=LEFT(" + fnAddTextParam(cmdTran, "@C2N1", wsGfnm) + ",30),");
                    sb.Append("C2_N2=LEFT(" + fnAddTextParam(cmdTran, "@C2N2", wsGlnm) + ",25),");
                }

                //--Contact Name
                if (DefaultNameInd == 1)
                {
                    // The contact name uses the same formats, except that a lone last name gets no
                    // trailing comma. For format 1 with no usable parts, strContNm stays empty.
                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                        strContNm = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "")
                        strContNm = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "")
                        strContNm = wsBfnm.Trim();
                }
                else if (DefaultNameInd == 2)
                    strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                else if (DefaultNameInd == 0)
                    strContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
              
                // Unlike the insert path, the edit binds every address and contact field as given.
                // A blank incoming value therefore replaces the stored one with an empty string,
                // except Country_Id, which becomes NULL.
                sb.Append("Add1=LEFT(" + fnAddTextParam(cmdTran, "@Add1", wsGa1) + ",40),");
                sb.Append("Add2=LEFT(" + fnAddTextParam(cmdTran, "@Add2", wsGa2) + ",40),");
                sb.Append("Add3=LEFT(" + fnAddTextParam(cmdTran, "@Add3", wsGa3) + ",40),");
                sb.Append("Place=LEFT(" + fnAddTextParam(cmdTran, "@Place", wsGcity) + ",25),");
                sb.Append("Pin_Cd=LEFT(" + fnAddTextParam(cmdTran, "@PinCd", wsGzip) + ",10),");
                if (wsGcntr != "")
                    sb.Append("Country_Id=LEFT(" + fnAddTextParam(cmdTran, "@CountryId", wsGcntr) + ",4),");
                else
                    sb.Append("Country_Id=NULL,");
                sb.Append("Tel=LEFT(" + fnAddTextParam(cmdTran, "@Tel", wsGmob) + ",40),");
                sb.Append("EMail=LEFT(" + fnAddTextParam(cmdTran, "@EMail", wsGeml) + ",200),");
                sb.Append("Mobile=LEFT(" + fnAddTextParam(cmdTran, "@Mobile", wsGrtel) + ",40),");
                sb.Append("Cont_NM=LEFT(" + fnAddTextParam(cmdTran, "@ContNm", strContNm) + ",40),");
                sb.Append("Cont_Add1=LEFT(" + fnAddTextParam(cmdTran, "@ContAdd1", wsBa1) + ",40),");
                sb.Append("Cont_Add2=LEFT(" + fnAddTextParam(cmdTran, "@ContAdd2", wsBa2) + ",40),");
                sb.Append("Cont_Add3=LEFT(" + fnAddTextParam(cmdTran, "@ContAdd3", wsBa3) + ",40),");
                sb.Append("Cont_Place=LEFT(" + fnAddTextParam(cmdTran, "@ContPlace", wsBcity) + ",25),");
                sb.Append("Cont_Pin_Cd=LEFT(" + fnAddTextParam(cmdTran, "@ContPinCd", wsBzip) + ",10),");
                sb.Append("Cont_Tel=LEFT(" + fnAddTextParam(cmdTran, "@ContTel", wsBrtel) + ",40),");
                sb.Append("Cont_EMail=LEFT(" + fnAddTextParam(cmdTran, "@ContEMail", wsBeml) + ",40),");
                // Each line feed is turned into CR LF before storing. LEFT caps special
                // instructions and messages at 1000 characters and the check-in note at 300.
                sb.Append("Sp_Instruct=LEFT(" + fnAddTextParam(cmdTran, "@SpInstruct", wsRemr1.Replace("\n", "\r\n")) + ",1000),");
                sb.Append("Sp_Message=LEFT(" + fnAddTextParam(cmdTran, "@SpMessage", wsRemr2.Replace("\n", "\r\n")) + ",1000),");
                sb.Append("H2_NM=LEFT(" + fnAddTextParam(cmdTran, "@H2Nm", wsCheckin.Replace("\n", "\r\n")) + ",300),");
                // Rem2 takes wsRemr3, or else wsFoIns. When both are blank, Rem2 is left out of
                // the SET list and keeps its stored value.
                if (wsRemr3.Trim() != "")
                    sb.Append("Rem2=LEFT(" + fnAddTextParam(cmdTran, "@Rem2", wsRemr3.Replace("\n", "\r\n")) + ",240),");
                else if (wsFoIns.Trim() != "")
                    sb.Append("Rem2=LEFT(" + fnAddTextParam(cmdTran, "@Rem2", wsFoIns.Replace("\n", "\r\n")) + ",240),");

                // Ps_Nar takes wsVstSts, or else wsPsNar, or else is cleared to NULL.
                if (wsVstSts.Trim() != "")
                    sb.Append("Ps_Nar=" + fnAddTextParam(cmdTran, "@PsNar", wsVstSts.Replace("\n", "\r\n")) + ",");
                else if (wsPsNar != "")
                    sb.Append("PS_NAR=" + fnAddTextParam(cmdTran, "@PsNar", wsPsNar) + ",");
                else
                    sb.Append("PS_NAR=NULL,");
                sb.Append("Busin_Source_Id='" + wsBsrc + "',");
                sb.Append("Mark_Segmnt_Id='" + wsMksgt + "',");
                sb.Append("Guest_ty_id='" + wsGTy + "',");
                // d2_no is spliced as a number without quotes, so a non-blank wsGrp must be
                // numeric text.
                if (wsGrp.Trim() != "")
                    sb.Append("d2_no=" + wsGrp + ",");
                else
                    sb.Append("d2_no=NULL,");
                //gst tax
                if (wsGTax.Trim() != "")
                    sb.Append("DYN1='" + wsGTax + "',");
                else
                    sb.Append("DYN1=NULL,");
                //gst bill no
                if (wsPBillNo.Trim() != "")
                    sb.Append("DYN1_ID='" + wsPBillNo + "',");
                else
                    sb.Append("DYN1_ID=NULL,");
                //up line
                if (wsUPLN.Trim() != "")
                    sb.Append("UPLN='" + wsUPLN + "',");
                else
                    sb.Append("UPLN=NULL,");
                // Dates are reformatted to yyyy-MM-dd by wFormatDate before being quoted; blank
                // strings clear the column.
                if (wsAt1Dt.Trim() != "")
                    sb.Append("AT1_DT='" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.yyyy_MM_dd, true) + "',");
                else
                    sb.Append("AT1_DT=NULL,");
                if (wsED.Trim() != "")
                    sb.Append("E_D='" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.yyyy_MM_dd, true) + "',");
                else
                    sb.Append("E_D=NULL,");
                if (wsRTCLS.Trim() != "")
                    sb.Append("RATE_CLASS_TYPE='" + wsRTCLS + "',");
                else
                    sb.Append("RATE_CLASS_TYPE=NULL,");
                sb.Append("sale_p_id='" + wsSalp + "',");
                sb.Append("Bill_Inst_Id='" + wsBinst + "',");
                // Tariff carries wsTramt after any currency conversion above. Tariff_Occup_For is
                // the occupancy count from fnGetNewTariffCount.
                sb.Append("Tariff=" + wsTramt + ",");
                sb.Append("Tariff_Occup_For=" + wsTrcnt + ",");
                sb.Append("Tariff_Disc_Per=" + wsTrdp + ",");
                sb.Append("Tariff_Disc_Amt=" + wsTrda + ",");
                sb.Append("Disc_Ty_Id=LEFT(" + fnAddTextParam(cmdTran, "@DiscTyId", wsTrdn) + ",80),");
                sb.Append("DISC_LIQR=" + wsTrdaF + ",");
                sb.Append("Plan_Id='" + wsPlnid + "',");
                sb.Append("Extra_Adl_Chr=" + wsEaamt + ",");
                sb.Append("Extra_Child_Chr=" + wsEcam1 + ",");
                // Tariff_Forn is set only when a foreign amount exists. With 0, the stored foreign
                // tariff is left as it was.
                if (wsTramt_f > 0)
                    sb.Append("Tariff_Forn=" + wsTramt_f + ",");
                sb.Append("Extra_Adult_Forn=" + wsEaamt_f + ",");
                sb.Append("Extra_Child_Forn=" + wsEcam1_f + ",");
                sb.Append("Rate_Ty_Id='" + wsRtty + "',");
                sb.Append("Currency_Id='" + wsCurid + "',");
                if (wsUpRms.Trim() != "")
                    sb.Append("REGN_ID=LEFT('" + wsUpRms + "',8),");
                else
                    sb.Append("REGN_ID=NULL,");
                if (wsUpResTy.Trim() != "")
                    sb.Append("A6_IND='" + wsUpResTy + "',");
                else
                    sb.Append("A6_IND=NULL,");
                if (wsUpRes.Trim() != "")
                    sb.Append("N_NM=LEFT(" + fnAddTextParam(cmdTran, "@NNm", wsUpRes) + ",20),");
                else
                    sb.Append("N_NM=NULL,");
                // Reserve_Status and Reserve_Ty both take wsStat.
                sb.Append("Conv_Rate='" + wsConvr + "',");
                sb.Append("Reserve_Status='" + wsStat + "',");
                sb.Append("Reserve_Ty='" + wsStat + "',");
                sb.Append("CAdd1=LEFT(" + fnAddTextParam(cmdTran, "@CAdd1", wsCa1) + ",40),");
                sb.Append("CAdd2=LEFT(" + fnAddTextParam(cmdTran, "@CAdd2", wsCa2) + ",40),");
                sb.Append("CAdd3=LEFT(" + fnAddTextParam(cmdTran, "@CAdd3", wsCa3) + ",40),");
                sb.Append("CPlace=LEFT(" + fnAddTextParam(cmdTran, "@CPlace", wsCcity) + ",25),");
                sb.Append("CPin_Cd=LEFT(" + fnAddTextParam(cmdTran, "@CPinCd", wsCzip) + ",10),");
                sb.Append("CTel=LEFT(" + fnAddTextParam(cmdTran, "@CTel", wsCtel1) + ",40),");
                sb.Append("Payment_Mode_Id='" + wsPaymd + "',");
                sb.Append("CCard_Party_Id='" + wsCcid + "',");
                sb.Append("CCard_No=LEFT(" + fnAddTextParam(cmdTran, "@CCardNo", wsCcno) + ",20),");
                if (wsCcedt != "")
                    sb.Append("CCard_Exp_Dt='" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "',");
                else
                    sb.Append("CCard_Exp_Dt=NULL,");
                sb.Append("Dob=NULL,");

                sb.Append("Lang_Id='" + sLanguage + "',");
                sb.Append("Cntry_Res_Id=" + fnAddTextParam(cmdTran, "@CntryResId", wsGNat) + ",");

                // Pickup (A5_IND) and drop (A1_IND) flags are set only when JJ_IND is 1 or 2 and
                // K2_IND is not 2. wsPkChrg gives 1, otherwise wsPkup gives 2. With neither set,
                // the column keeps its stored value. The insert path tests K2_IND == 1 instead.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND != 2)
                {
                    if (wsPkChrg)
                    {
                        sb.Append("A5_IND=1,");
                    }
                    else if (wsPkup)
                    {
                        sb.Append("A5_IND=2,");
                    }

                    if (wsDpChrg)
                    {
                        sb.Append("A1_IND=1,");
                    }
                    else if (wsDrop)
                    {
                        sb.Append("A1_IND=2,");
                    }
                }
                if (J2_IND == 1)
                {
                    // C8_ID is spliced unquoted, so strBkPmsId must be numeric text; an empty
                    // value becomes NULL.
                    sb.Append("C8_ID=" + ((strBkPmsId != "") ? strBkPmsId : "NULL") + ",");
                }
                sb.Append("Cr_Loc_ID='" + wsCrLid.Trim() + "',");
                if (wsTNT_DT != "")
                    sb.Append("Cr_C_Dt='" + wsInit.csDate.wFormatDate(wsTNT_DT, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "',");
                else
                    sb.Append("Cr_C_Dt=NULL,");
                // UPDATE_DT and A_DT both take the time expression, evaluated by the server. The
                // new A_DT is what makes the next edit take a fresh FO_RESERVE1 snapshot.
                sb.Append("UPDATE_BY='" + CRSUserID + "',");
                sb.Append("UPDATE_DT=" + strIntlgmtime + ",");
                sb.Append("A_DT=" + strIntlgmtime + ",");
                sb.Append("Guest_status_Id='" + wsGuestSta + "',");
                sb.Append("M_Ind='" + wschannel + "',");
                sb.Append("Rem1=LEFT(" + fnAddTextParam(cmdTran, "@Rem1", wsvoucherNo) + ",80),");
                sb.Append("O_Nm=LEFT(" + fnAddTextParam(cmdTran, "@ONm", wsRefNo) + ",40),");
                sb.Append("B1_ID=LEFT(" + fnAddTextParam(cmdTran, "@B1Id", wsProm) + ",100),");
                // F2_ID becomes 1 when wsRtFix is 0, and NULL otherwise.
                if (wsRtFix != 0)
                    sb.Append("F2_ID=NULL,");
                else
                    sb.Append("F2_ID=1,");
                sb.Append("RESV_MODE_ID='" + wsResMode + "',");
                // The room block number is kept when VBLKNO is set. A non-zero VBLKNO also
                // triggers the block position step after the insert path.
                if (VBLKNO != 0)
                    sb.Append("Rm_Blk_No=" + VBLKNO + ",");
                else
                    sb.Append("Rm_Blk_No=NULL,");

                sb.Append("G1_ID= '" + wsSourceID.Trim() + "',");
                sb.Append("BS=NULL,");
                if( wsTrdty.Trim() !="" )
                   sb.Append("B2_ID= '" + wsTrdty.Trim() + "', ");
                else
                   sb.Append("B2_ID=NULL, ");
                if( wsCrDR_A != 0)
                   sb.Append(" DR_A="+ wsCrDR_A + ",");
                else
                   sb.Append(" DR_A=NULL,");
                if( wsCrDR_D.Trim() != "" )
                   sb.Append(" DR_D= '"+ wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.yyyy_MM_dd) +"',");
                else 
                   sb.Append(" DR_D=NULL,");

                if (wsCmpl_Rem.Trim() != "")
                    sb.Append(" A2_RM= LEFT(" + fnAddTextParam(cmdTran, "@A2Rm", wsCmpl_Rem) + ",20),");
                else
                    sb.Append(" A2_RM=NULL,");

                if (wsDisFood != 0)
                    sb.Append(" DISC_FOOD=" + wsDisFood + ", ");
                else
                    sb.Append(" DISC_FOOD=NULL,");

                // SH_IND is the SET item with no trailing comma. An empty sharer also clears
                // A3_NO. Every item appended below must start with ' ,'.
                if (wsSharer != "")
                {
                    sb.Append(" SH_IND=" + wsSharer + " ");
                }
                else
                {
                    sb.Append(" SH_IND=NULL, A3_NO=NULL ");
                }

                // Plan amounts are written only when positive, so a zero keeps the stored value.
                // PL_C and PL_C_F are written every time.
                if (wsPlnAmt > 0) sb.Append(" ,PLAN_AMT=" + wsPlnAmt);
                if (wsPlnAmt_f > 0) sb.Append(" ,PLAN_AMT_FORN=" + wsPlnAmt_f);
                sb.Append(" ,PL_C=" + wsPcam1);
                sb.Append(" ,PL_C_F=" + wsPcam1_f);

                sb.Append(" ,A3_1=NULL");
                // Each of these flags is stored as 1 when its field is non-zero, and NULL
                // otherwise.
                if (wsC5Id != 0) sb.Append(" ,C5_ID=1"); else sb.Append(" ,C5_ID=NULL");
                if (wsK_Ind != 0) sb.Append(" ,K_IND=1"); else sb.Append(" ,K_IND=NULL");
                if (wsGr_Ldr != 0) sb.Append(" ,C4_ID=1"); else sb.Append(" ,C4_ID=NULL");

                if (wsVisitPurpose != "")
                    sb.Append(" ,H1_ID=" + fnAddTextParam(cmdTran, "@H1Id", wsVisitPurpose));
                else
                    sb.Append(" ,H1_ID=NULL");

                // Party and agent columns. With TravelAgent 0, the company code goes to
                // Guest_Party_Id. With TravelAgent 1, the looked-up agent id goes to TRV_AGENT_ID.
                // With TrvAgentInsertInd 1 and TravelAgent 0, the company code goes to both.
                // Values other than 0 and 1 write neither column.
                if (TrvAgentInsertInd == 0 && TravelAgent == 0 || TrvAgentInsertInd == 1 && TravelAgent == 0)
                {
                    if (strComPmsId != "")
                        sb.Append(",Guest_Party_Id='" + strComPmsId + "'");
                    else
                        sb.Append(",Guest_Party_Id=NULL");
                }

                if (TrvAgentInsertInd == 0 && TravelAgent == 1 || TrvAgentInsertInd == 1 && TravelAgent == 1)
                {
                    if (strBillInst != "")
                        sb.Append(",TRV_AGENT_ID='" + strBillInst + "'");
                    else
                        sb.Append(",TRV_AGENT_ID=NULL");
                }

                if (TrvAgentInsertInd == 1 && TravelAgent == 0)
                {
                    if (strComPmsId != "")
                        sb.Append(",TRV_AGENT_ID='" + strComPmsId + "'");
                    else
                        sb.Append(",TRV_AGENT_ID=NULL");
                }

                // The WHERE clause uses the same key as the lookup above, so the row checked for
                // existence is the one updated.
                sb.Append(" WHERE ");
                sb.Append(" Company_Id='" + crCompanyID + "' AND");
                if (W3_IND == 1) sb.Append(" R_No= " + wsPmEno + " AND");
                sb.Append(" Reserve_No= " + wsPmrno + "");
                cmdTran.CommandText = sb.ToString();
                cmdTran.ExecuteNonQuery();
                // Clears the parameters bound for this UPDATE, so later statements can bind the
                // same names again.
                cmdTran.Parameters.Clear();
            }

            //Insert Reservation
            strTM = "";
            // fnGetGlobalTime returns a date and a time separated by a space. The date goes into
            // Reserve_Dt, and the time becomes an unquoted hour.minute number, e.g. '14:35:20'
            // gives 14.35. A result without a space makes pSplitTime[1] throw.
            strTM = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            pSplitTime = strTM.Split(' ');
            strTM = pSplitTime[1].ToString().Replace(':', '.').Substring(0, 5);
            // New-reservation path, taken when wsReqTy is 1 or the type is N. Its condition and
            // the edit path's condition never hold together.
            if (wsReqTy == 1 || wsResty.Trim() == "N")
            {
                //Update advance amount
                try
                {
                    strDepan = "";
                    strGstNm = "";

                    // The title prefix for the deposit narration comes from the FO_GUEST_INFORM
                    // entry of type T with id 01 when any title was sent, and is 'Mr. ' when none
                    // was. The title value itself is not part of the lookup.
                    if (wsGtit != "")
                    {
                        cmdTran.CommandText = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM (NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "' " +
                            "AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_ID = '01'";
                        strGstNm = Convert.ToString(cmdTran.ExecuteScalar());
                    }
                    else
                    {
                        strGstNm = "Mr. ";
                    }

                    // ADV_AMT_IND is the third switch the advance posting needs, alongside D1_IND
                    // and a positive crTotTrf. A missing row reads as 0.
                    cmdTran.CommandText = "SELECT ISNULL(ADV_AMT_IND,0) AS ADV_AMT_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "' " +
                        "AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGdsCode + "' AND A_IND=1 ";
                    depIND = Convert.ToInt16(cmdTran.ExecuteScalar());

                    if (intFoDepTime == 1 && crTotTrf > 0 && depIND == 1)
                    {
                        strDepPretime = crTotTrf.ToString();

                        // Evaluates the time expression on the server and keeps the date part
                        // before the first space as the posting date.
                        cmdTran.CommandText = "SELECT " + strIntlgmtime;
                        strDepIntTime = Convert.ToString(cmdTran.ExecuteScalar().ToString());

                        string[] depPost = strDepIntTime.Split(' ');
                        // The narration is the title prefix followed by vGstNm. vGstNm is read
                        // here, before the name block further down assigns it on this path.
                        strDepan = strGstNm + vGstNm;

                        objCmnData.fnSaveAdvanceAmount(crCompanyID, cmdTran, crConString, strDepan, depPost[0].ToString(), wsPmrno.ToString(), crTotTrf.ToString(), wsCurid, CRSUserID, false);
                    }
                }
                catch (Exception ex)
                {
                    // A failure here resets wsPmEno to 0 and is rethrown, so no Fo_Reserve row is
                    // inserted.
                    wsPmEno = 0;
                    throw;
                }
                // strColumns and strValues grow in lockstep. Each column added must get exactly
                // one value in the same position, and a conditional column must be added under the
                // same condition as its value. strValues relies on starting empty from its
                // declaration.
                strColumns = "Company_Id,";
                strValues = strValues + "'" + crCompanyID + "',";
                if (W3_IND == 1)
                {
                    strColumns = strColumns + "R_No,";
                    strValues = strValues + wsPmEno + ",";
                }

                strColumns = strColumns + "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                // Reserve_Dt is the quoted date part, and Reserve_Tm is the unquoted hh.mm number
                // built above.
                strValues = strValues + wsPmrno + ",'" + pSplitTime[0].ToString() + "'," + strTM + ",'" + CRSUserID.Trim() + "',";

                #region MyRegion
                strColumns = strColumns + "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight," +
                     "Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                intPax = wsAdl + wsCh1 + wsCh2 + wsCh3;
                strValues = strValues + "'" + wsRmty.Trim() + "'," + "'" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "'," +
                    fnAddTextParam(cmdTran, "@ArrivalTm", wsAtm.Trim()) + ",";
                if (wsAfl != "") strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ArrivalFlight", wsAfl) + ",30),";
                else strValues += "NULL,";
                strValues += "'" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "'," + fnAddTextParam(cmdTran, "@DepartureTm", wsDtm.Trim()) + ",";
                if (wsDfl != "") strValues += "LEFT(" + fnAddTextParam(cmdTran, "@DepartureFlight", wsDfl.Trim()) + ",30),";
                else strValues += "NULL,";
                // Rooms, pax, adults and the three child bands are spliced as plain numbers.
                strValues += wsRms + "," + intPax + "," + "";
                strValues += wsAdl + "," + wsCh1 + "," + wsCh2 + "," + wsCh3 + ",";
                // A4_Ind is always listed. Its value is the unquoted infant count only when J1_IND
                // is 1, and NULL otherwise.
                strColumns += "A4_Ind,";
                if (J1_IND == 1)
                {
                    strValues += "" + wsInf + ",";
                }
                else
                {
                    strValues += "NULL,";
                }
                // These five columns are filled in two steps: guest id, gender and party name now,
                // then title and guest name after the name is built below.
                strColumns += "Guest_Id,Gend_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                strValues += wsPGid + ",";

                if (wsGgend.Trim() != "")
                    strValues += fnAddTextParam(cmdTran, "@GendId", wsGgend.Trim()) + ",";
                else
                    strValues += "NULL,";

                if (wsCnm.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@GuestPartyNm", wsCnm) + ",40),";
                else
                    strValues += "NULL,";

                // Same guest-name formats as the edit path: 'Smith, Anna' for DefaultNameInd 0 or
                // 1, and 'Anna Smith' for 2.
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

                strValues += fnAddTextParam(cmdTran, "@Guest1TitleId", wsGtit.Trim()) + "," + "LEFT(" + fnAddTextParam(cmdTran, "@Guest1Nm", vGstNm.Trim()) + ",40),";

                // C2_N1 and C2_N2 are listed only for formats 1 and 2. A blank first name becomes
                // NULL, while the last name is always bound.
                if (DefaultNameInd == 1 || DefaultNameInd == 2)
                {
                    strColumns += "C2_N1,C2_N2,";
                    if (wsGfnm != "")
                        strValues += "LEFT(" + fnAddTextParam(cmdTran, "@C2N1", wsGfnm) + ",30),";
                    else
                        strValues += "NULL,";

                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@C2N2", wsGlnm) + ",25),";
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
                // Values from here to the Cntry_Res_Id value below follow this column order
                // exactly. That includes DEPOSIT_AMT after Reserve_Ty, and Dob, which is always
                // NULL.
                strColumns += "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";
                strColumns += "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";
                strColumns += "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";
                strColumns += "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";
                strColumns += "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";
                strColumns += "Reserve_Status,Reserve_Ty,DEPOSIT_AMT,CAdd1,CAdd2,";
                strColumns += "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";
                strColumns += "Lang_Id,Cntry_Res_Id,";
                // Unlike the edit path, blank text fields are stored as NULL instead of empty
                // strings.
                if (wsGa1.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@Add1", wsGa1.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsGa2.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@Add2", wsGa2.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsGa3.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@Add3", wsGa3.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsGcity.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@Place", wsGcity.Trim()) + ",25),";
                else
                    strValues += "NULL,";
                if (wsGzip.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@PinCd", wsGzip.Trim()) + ",10),";
                else
                    strValues += "NULL,";
                if (wsGcntr != "")
                    strValues += "Left(" + fnAddTextParam(cmdTran, "@CountryId", wsGcntr) + ",4),";
                else
                    strValues += "NULL,";
                if (wsGmob.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@Tel", wsGmob.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsGeml.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@EMail", wsGeml.Trim()) + ",200),";
                else
                    strValues += "NULL,";
                if (wsGrtel.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@Mobile", wsGrtel.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (strContNm.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ContNm", strContNm.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsBa1.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ContAdd1", wsBa1.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsBa2.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ContAdd2", wsBa2.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsBa3.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ContAdd3", wsBa3.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsBcity.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ContPlace", wsBcity.Trim()) + ",25),";
                else
                    strValues += "NULL,";
                if (wsBzip.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ContPinCd", wsBzip.Trim()) + ",10),";
                else
                    strValues += "NULL,";
                if (wsBrtel.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ContTel", wsBrtel.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsBeml.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ContEMail", wsBeml.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsRemr1.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@SpInstruct", wsRemr1.Replace("\n", "\r\n")) + ",1000),";
                else
                    strValues += "NULL,";
                if (wsRemr2.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@SpMessage", wsRemr2.Replace("\n", "\r\n")) + ",1000),";
                else
                    strValues += "NULL,";
                // Code fields are quoted literals, and blank ones become NULL.
                if (wsBsrc.Trim() != "")
                    strValues += "'" + wsBsrc.Trim() + "',";
                else
                    strValues += "NULL,";
                if (wsMksgt.Trim() != "")
                    strValues += "'" + wsMksgt.Trim() + "',";
                else
                    strValues += "NULL,";
                if (wsGTy.Trim() != "")
                    strValues += "'" + wsGTy.Trim() + "',";
                else
                    strValues += "NULL,";
                if (wsBinst.Trim() != "")
                    strValues += "'" + wsBinst.Trim() + "',";
                else
                    strValues += "NULL,";
                if (wsGrp.Trim() != "")
                    strValues += "'" + wsGrp.Trim() + "',";
                else
                    strValues += "NULL,";
                if (wsSalp.Trim() != "")
                    strValues += "'" + wsSalp.Trim() + "',";
                else
                    strValues += "NULL,";
                // Tariff and the occupancy count are sent as quoted text and converted by the
                // server to the column types.
                strValues += "'" + wsTramt + "','" + wsTrcnt + "',";
                // A zero discount percentage, discount amount or liquor discount is stored as NULL
                // rather than 0.
                if (wsTrdp != 0)
                    strValues += wsTrdp + ",";
                else
                    strValues += "NULL,";
                if (wsTrda != 0)
                    strValues += wsTrda + ",";
                else
                    strValues += "NULL,";
                if (wsTrdn != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@DiscTyId", wsTrdn) + ",80),";
                else
                    strValues += "NULL,";
                if (wsTrdaF != 0)
                    strValues += wsTrdaF + ",";
                else
                    strValues += "NULL,";

                strValues += "'" + wsPlnid + "',";
                // Zero extra adult and child charges become NULL here, whereas the edit path
                // writes 0.
                if (wsEaamt != 0)
                    strValues += wsEaamt + ",";
                else
                    strValues += "NULL,";
                if (wsEcam1 != 0)
                    strValues += wsEcam1 + ",";
                else
                    strValues += "NULL,";
                strValues += "'" + wsRtty + "',";
                if (wsUpRms.Trim() != "")
                    strValues += "'" + wsUpRms.Trim() + "',";
                else
                    strValues += "NULL,";
                if (wsUpResTy.Trim() != "")
                    strValues += "'" + wsUpResTy.Trim() + "',";
                else
                    strValues += "NULL,";
                if (wsUpRes.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@NNm", wsUpRes.Trim()) + ",20),";
                else
                    strValues += "NULL,";
                strValues += "'" + wsCurid + "',";
                if (wsConvr != 0)
                    strValues += wsConvr + ",";
                else
                    strValues += "NULL,";
                // Reserve_Status is spliced unquoted and Reserve_Ty quoted, both from wsStat. The
                // next value is DEPOSIT_AMT: the literal NULL, or the crTotTrf amount chosen
                // earlier.
                strValues += wsStat + ",";
                strValues += "'" + wsStat + "',";
                //Dep Pre Time
                strValues += strDepPretime + ",";

                if (wsCa1.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@CAdd1", wsCa1.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsCa2.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@CAdd2", wsCa2.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsCa3.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@CAdd3", wsCa3.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsCcity.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@CPlace", wsCcity) + ",25),";
                else
                    strValues += "NULL,";
                if (wsCzip.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@CPinCd", wsCzip.Trim()) + ",10),";
                else
                    strValues += "NULL,";
                if (wsCtel1.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@CTel", wsCtel1.Trim()) + ",40),";
                else
                    strValues += "NULL,";
                if (wsPaymd.Trim() != "")
                    strValues += "'" + wsPaymd + "',";
                else
                    strValues += "NULL,";
                if (wsCcid != "")
                    strValues += "'" + wsCcid.Trim() + "',";
                else
                    strValues += "NULL,";
                if (wsCcno.Trim() != "")
                    strValues += fnAddTextParam(cmdTran, "@CCardNo", wsCcno.Trim()) + ",";
                else
                    strValues += "NULL,";
                if (wsCcedt.Trim() != "")
                    strValues += "'" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "',";
                else
                    strValues += "NULL,";
                // Dob is always NULL and Lang_Id comes from sLanguage. Cntry_Res_Id is bound even
                // when empty, which stores ''.
                strValues += "NULL,'" + sLanguage + "'," + fnAddTextParam(cmdTran, "@CntryResId", wsGNat) + ",";

                // Pickup and drop columns are added only together with their values, and only when
                // JJ_IND is 1 or 2 and K2_IND is 1. wsPkChrg writes '1', otherwise wsPkup writes
                // '2'.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND == 1)
                {
                    if (wsPkChrg)
                    {
                        strColumns += "A5_IND,";
                        strValues += "'1',";
                    }
                    else if (wsPkup)
                    {
                        strColumns += "A5_IND,";
                        strValues += "'2',";
                    }

                    if (wsDpChrg)
                    {
                        strColumns += "A1_IND,";
                        strValues += "'1',";
                    }
                    else if (wsDrop)
                    {
                        strColumns += "A1_IND,";
                        strValues += "'2',";
                    }
                }

                // C8_ID is listed only when J2_IND is 1. It then takes strBkPmsId unquoted, or
                // NULL when that is empty.
                if (J2_IND == 1)
                {
                    strColumns += "C8_ID,";
                    if (strBkPmsId != "")
                        strValues += strBkPmsId + ",";
                    else
                        strValues += "NULL,";
                }

                // Cr_Reserve_No and L_No are always NULL on insert. UPDATE_DT uses the same time
                // expression as the edit path.
                strColumns += "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                strValues += "'" + wsCrLid.Trim() + "',";
                if (wsTNT_DT != "")
                    strValues += "'" + wsInit.csDate.wFormatDate(wsTNT_DT, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "',";
                else
                    strValues += "NULL,";
                strValues += "NULL,NULL,";
                strValues += "'" + CRSUserID + "'," + strIntlgmtime + ",";

                // The column list ends with A3_NO and no comma, so every column and value added
                // after it starts with a comma.
                strColumns += "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";
                strColumns += "Rm_Blk_No,";
                // Tariff_Forn is listed here, with its value at the matching place below, only
                // when wsTramt_f is positive. Both checks must stay in step.
                if (wsTramt_f > 0) strColumns += "Tariff_Forn,";
                strColumns += "Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";
                if (wsGuestSta.Trim() != "")
                    strValues += "'" + wsGuestSta.Trim() + "',";
                else
                    strValues += "NULL,";
                if (wschannel.Trim() != "")
                    strValues += "'" + wschannel.Trim() + "',";
                else
                    strValues += "NULL,";
                // The voucher number is the one text field checked for null before trimming.
                if (wsvoucherNo != null)
                {
                    if (wsvoucherNo.Trim() != "")
                        strValues += "LEFT(" + fnAddTextParam(cmdTran, "@Rem1", wsvoucherNo) + ",80),";
                    else
                        strValues += "NULL,";
                }
                else
                    strValues += "NULL,";
                if (wsRefNo.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@ONm", wsRefNo) + ",40),";
                else
                    strValues += "NULL,";
                if (wsProm.Trim() != "")
                    strValues += "LEFT(" + fnAddTextParam(cmdTran, "@B1Id", wsProm) + ",100),";
                else
                    strValues += "NULL,";

                if (wsRtFix != 0)
                    strValues += "NULL,";
                else
                    strValues += "1,";

                if (wsResMode.Trim() != "")
                    strValues += "'" + wsResMode.Trim() + "',";
                else
                    strValues += "NULL,";
                // The block number, or NULL, matching the Rm_Blk_No column.
                if (VBLKNO != 0)
                    strValues += "" + VBLKNO + ",";
                else
                    strValues += "NULL,";
                if (wsTramt_f > 0) strValues += "" + wsTramt_f + ",";
                strValues += "" + wsEaamt_f + ",";
                strValues += "" + wsEcam1_f + ",";

                if (wsSourceID.Trim() != "")
                    strValues += "'" + wsSourceID.Trim() + "',";
                else
                    strValues += "NULL,";
                // BS is always NULL on insert, just as the edit path clears it.
                strValues += "NULL,";
                if (wsTrdty.Trim() != "")
                {
                    strValues += "'" + wsTrdty.Trim() + "',";
                }
                else
                {
                    strValues += "NULL,";
                }

                if (wsDisFood != 0) strValues += "" + wsDisFood + ",";
                else strValues += "NULL,";

                if (wsCrDR_A != 0) strValues += "" + wsCrDR_A + ",";
                else strValues += "NULL,";

                if (wsCrDR_D.Trim() != "") strValues += "'" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.yyyy_MM_dd).Trim() + "',";
                else strValues += "NULL,";

                if (wsCmpl_Rem.Trim() != "") strValues += "LEFT(" + fnAddTextParam(cmdTran, "@A2Rm", wsCmpl_Rem) + ",20),";
                else strValues += "NULL,";

                // SH_IND gets the sharer number unquoted, and A3_NO is always NULL.
                if (wsSharer != "")
                {
                    strValues += "" + wsSharer + ",NULL";
                }
                else
                {
                    strValues += "NULL,NULL";
                }

                // Plan amounts are written even when 0, unlike the edit path, which skips amounts
                // that are not positive.
                strColumns += ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";
                strValues += "," + wsPlnAmt + "," + wsPlnAmt_f + "," + wsPcam1 + "," + wsPcam1_f;

                strColumns += ",A3_1";
                strValues += ",NULL";

                strColumns += ",C5_ID";
                // C5_ID is stored only when it is exactly 1. K_IND takes its actual value whenever
                // it is non-zero.
                if (wsC5Id == 1) strValues += "," + wsC5Id; else strValues += ",NULL";

                strColumns += ",K_IND";
                if (wsK_Ind != 0) strValues += "," + wsK_Ind; else strValues += ",NULL";

                strColumns += ",H2_NM";
                if (wsCheckin != "")
                    strValues += ",LEFT(" + fnAddTextParam(cmdTran, "@H2Nm", wsCheckin.Replace("\n", "\r\n")) + ",300)";
                else
                    strValues += ",NULL";

                strColumns += ",REM2,PS_NAR";

                // REM2 and PS_NAR pick from the same sources as the edit path, but write NULL
                // instead of leaving the column alone.
                if (wsRemr3.Trim() != "")
                {
                    strValues += ",LEFT(" + fnAddTextParam(cmdTran, "@Rem2", wsRemr3.Replace("\n", "\r\n")) + ",240)";
                }
                else if (wsFoIns.Trim() != "")
                {
                    strValues += ",LEFT(" + fnAddTextParam(cmdTran, "@Rem2", wsFoIns.Replace("\n", "\r\n")) + ",240)";
                }
                else
                {
                    strValues += ",NULL";
                }

                if (wsVstSts.Trim() != "")
                {
                    strValues += "," + fnAddTextParam(cmdTran, "@PsNar", wsVstSts.Replace("\n", "\r\n"));
                }
                else if (wsPsNar != "")
                {
                    strValues += "," + fnAddTextParam(cmdTran, "@PsNar", wsPsNar);
                }
                else
                {
                    strValues += ",NULL";
                }

                // From here on, optional columns are appended with their value only when set;
                // otherwise they are left out of the statement.
                if (wsGr_Ldr == 1)
                {
                    strColumns += ",C4_ID";
                    strValues += ",1";
                }

                if (wsVisitPurpose != "")
                {
                    strColumns += ",H1_ID";
                    strValues += "," + fnAddTextParam(cmdTran, "@H1Id", wsVisitPurpose);
                }

                //GST Tax
                if (wsGTax != "")
                {
                    strColumns += ",DYN1";
                    strValues += ",'" + wsGTax + "'";
                }

                //GST Bill NO
                if (wsPBillNo != "")
                {
                    strColumns += ",DYN1_ID";
                    strValues += ",'" + wsPBillNo + "'";
                }

                //UPLN
                if (wsUPLN != "")
                {
                    strColumns += ",UPLN";
                    strValues += ",'" + wsUPLN + "'";
                }

                //Advance Dt & Exp Dt
                if (wsAt1Dt != "")
                {
                    // AT1_DT, E_D and RATE_CLASS_TYPE are always listed, with NULL when their
                    // source is blank.
                    strColumns += ",AT1_DT";
                    strValues += ",'" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.yyyy_MM_dd, true) + "'";
                }
                else
                {
                    strColumns += ",AT1_DT";
                    strValues += ",NULL";
                }

                if (wsED != "")
                {
                    strColumns += ",E_D";
                    strValues += ",'" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.yyyy_MM_dd, true) + "'";
                }
                else
                {
                    strColumns += ",E_D";
                    strValues += ",NULL";
                }

                if (wsRTCLS.Trim() != "")
                {
                    strColumns += ",RATE_CLASS_TYPE";
                    strValues += ",'" + wsRTCLS + "'";
                }
                else
                {
                    strColumns += ",RATE_CLASS_TYPE";
                    strValues += ",NULL";
                }

                // The channel manager's own reservation id, when present, goes into O_NM_LINE as a
                // bound parameter.
                if(crChmgrResId != null && crChmgrResId != "")
                {
                    strColumns += ",O_NM_LINE";
                    strValues += "," + fnAddTextParam(cmdTran, "@ONmLine", crChmgrResId);
                }

                // TARFIXIND 2 sets TAR_FIX_IND to 1; any other value leaves the column out.
                if (TARFIXIND == 2)
                {
                    strColumns += ",TAR_FIX_IND";
                    strValues += ",1";
                }

                // Same party and agent choice as the edit path, but empty codes are inserted as ''
                // instead of NULL.
                if (TrvAgentInsertInd == 0 && TravelAgent == 0 || TrvAgentInsertInd == 1 && TravelAgent == 0)
                {
                    strColumns += ",Guest_Party_Id";
                    strValues += ",'" + strComPmsId + "'";
                }

                if (TrvAgentInsertInd == 0 && TravelAgent == 1 || TrvAgentInsertInd == 1 && TravelAgent == 1)
                {
                    strColumns += ",TRV_AGENT_ID";
                    strValues += ",'" + strBillInst + "'";
                }

                if (TrvAgentInsertInd == 1 && TravelAgent == 0)
                {
                    strColumns += ",TRV_AGENT_ID";
                    strValues += ",'" + strComPmsId + "'";
                }

                #endregion

                try
                {
                    // Every bound parameter must still be on the command at this point. The
                    // finally block clears them whether or not the insert succeeds.
                    strSQL = "Insert into Fo_Reserve (" + strColumns + ") values(" + strValues + ")";
                    cmdTran.CommandText = strSQL;                   
                    cmdTran.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // On failure, both the SQL text and the exception are logged. wsPmEno is then
                    // reset to 0, and a new exception with a fixed message is thrown without the
                    // original as its inner exception.
                    try
                    {
                        CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                        clsLog.fnCreateLogtoDB(strSQL, crCompanyID, crGdsCode, crConString, crGdsCode);
                        clsLog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex1)
                    {
                    }
                    wsPmEno = 0;
                    throw new Exception("Reservation error");
                }
                finally
                {
                    cmdTran.Parameters.Clear();
                }
            }
            //Insert or Update Tentative Reservations In FOROOMPOS and ROOMBLKPOS
            if (VBLKNO != 0)
            {
                // Block positions are rebuilt only for bookings against a room block and, below,
                // only when a travel agent code is present. strFlexTy is the room type the
                // position rows are written for.
                strFlexTy = "";
                // strTempBDt becomes the last night of the stay. For example, arrival on day 10
                // and departure on day 13 is 3 nights, so blocks are checked for days 10 to 12. A
                // same-day stay keeps the departure date.
                strTempBDt = wsInit.csDate.wFormatDate(wsDdt);
                strTempADt = wsInit.csDate.wFormatDate(wsAdt);
                tsResult = strTempBDt.Subtract(strTempADt).Days;
                if (tsResult != 0) strTempBDt = strTempBDt.AddDays(-1);
                roomBlock = "";
                rmBlkTy = "";
                if (strTravPmsId != "")
                {
                    // With wsBlkAdj 0, the block type is read from Fo_Rm_Blk. Otherwise
                    // fnChkBlkPos is used, and the block is handled as type 2, plus type 3 for a
                    // flexi room type.
                    if (wsBlkAdj == 0)
                    {
                        // A flexi room type, when sent, replaces the booked room type for the
                        // block lookup and the position rows.
                        if (wsFlxiRmTy != "")
                            strFlexTy = wsFlxiRmTy;
                        else
                            strFlexTy = wsRmty;

                        // Looks for the active block with this number for the room type and agent,
                        // with Blk_Type 1 to 4, whose date range covers arrival through the last
                        // night.
                        roomBlock = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk " +
                               " Where  Company_Id   = '" + crCompanyID + "'" +
                               " And Room_Ty_Id   = '" + strFlexTy + "'" +
                               " And Trv_Agent_Id = '" + strTravPmsId.Trim() + "'" +
                               "  And Status_Ind   = 1" +
                               "  And Rm_Blk_No   = " + VBLKNO + " And ('" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "'" +
                               ">= Fr_Dt And '" + wsInit.csDate.wFormatDate(strTempBDt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "'" +
                               " <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                        cmdTran.CommandText = roomBlock;
                        blkds = new DataSet();
                        blkAdp = new SqlDataAdapter(cmdTran);
                        blkAdp.Fill(blkds);
                        // rmBlkTy ends as the Blk_Type of the last row returned. With no row it
                        // stays empty, none of the branches below runs, and no positions are
                        // touched.
                        for (intCnt = 0; intCnt < blkds.Tables[0].Rows.Count; intCnt++)
                        {
                            rmBlkTy = blkds.Tables[0].Rows[intCnt]["Blk_Type"].ToString().Trim();

                            // Sums the rooms already held per date for the block over the stay. It
                            // ignores TRN_TYPE 9 rows and, on an edit, this reservation's own
                            // rows.
                            roomBlock = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id " +
                               " From Fo_Rm_Blk_Pos " +
                               " Where  Company_Id     = '" + crCompanyID + "'" +
                               "  And Room_Ty_Id = '" + blkds.Tables[0].Rows[intCnt]["Room_Ty_Id"].ToString().Trim() + "'" +
                               "  And Rm_Blk_No  = " + blkds.Tables[0].Rows[intCnt]["Rm_Blk_No"].ToString().Trim() +
                               "   And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "'" +
                               "  And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(strTempBDt, wsInit.csDate.wDateFormat.yyyy_MM_dd) + "')  AND TRN_TYPE !='9' ";
                            if (wsReqTy == 2 && wsResty == "E")
                                roomBlock = roomBlock + " And Res_No<>" + wsPmrno + "";
                            roomBlock += " Group By Status_Dt, Room_Ty_Id" +
                               "  Order By Room_Ty_Id, Status_Dt ";

                            blkPosDs = new DataSet();
                            cmdTran.CommandText = roomBlock;
                            blkPosAdp = new SqlDataAdapter(cmdTran);
                            blkPosAdp.Fill(blkPosDs);
                        }
                        // Type 1 removes this reservation's Trn_Ind 6 room positions and TRN_TYPE
                        // 2 block positions. It then recreates the block position as type 2 and
                        // posts a reversing room entry against the block.
                        if (rmBlkTy == "1")
                        {
                            cmdTran.CommandText = " DELETE FROM FO_ROOM_POS " +
                                                  " WHERE  Company_Id      =  '" + crCompanyID + "'  AND ROOM_RESERVE_NO  = " + wsPmrno +
                                                  " And REG_BLOCK_NO =  " + VBLKNO + "  And Trn_Ind         = 6 ";
                            cmdTran.ExecuteNonQuery();
                            cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS" +
                                " WHERE  COMPANY_ID = '" + crCompanyID + "' " +
                                " AND  TRN_TYPE   = 2" +
                                " AND  RM_BLK_NO  = " + VBLKNO + "" +
                                " AND  RES_NO     = " + wsPmrno + "";
                            cmdTran.ExecuteNonQuery();
                            intTrnType = 2;
                            Boolean rmBlkResult= fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt)
                             , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strFlexTy.Trim(), wsPmrno.ToString(),VBLKNO,
                            intTrnType.ToString(), Convert.ToString(wsStat), cmdTran);

                            // A false result from any position call aborts the save with an
                            // exception; the exception message names the call.
                            if (!rmBlkResult)
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                            // A false result or exception from the reverse entry is caught by the
                            // empty catch below, so the method carries on without it.
                            try
                            {
                                 String stsRooms;
                                 // The room count is negated for the reverse entry, e.g. 2 rooms
                                 // become -2.
                                 stsRooms = Convert.ToString(Convert.ToInt16(wsRms) * -1);
                                 Boolean fnFoRmResult= fnFORoomPosCreateAgnstBlkReverseEntry(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt)
                                 , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(stsRooms), strFlexTy.Trim(), wsPmrno.ToString(), VBLKNO,"6"
                                , wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran, VBLKNO);
                                if (!fnFoRmResult)
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else if (rmBlkTy == "2")
                        {
                            // Type 2 clears TRN_TYPE 2, 3 and 4 block positions and creates room
                            // positions against the block with mode B and Trn 6. It then adds a
                            // block position of type 2, or 3 when a flexi room type was sent.
                            cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS" +
                                " WHERE  COMPANY_ID = '" + crCompanyID + "' " +
                                " AND  TRN_TYPE IN(2,3,4)" +
                                " AND  RM_BLK_NO  = " + VBLKNO + "" +
                                " AND  RES_NO     = " + wsPmrno + "";
                            cmdTran.ExecuteNonQuery();

                           Boolean fnFoRmResult= fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt)
                           , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strFlexTy.Trim(), wsPmrno.ToString(), VBLKNO, "6"
                            , wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran);

                            if (!fnFoRmResult)
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }
                            intTrnType = 2;
                            if (wsFlxiRmTy != "")
                                intTrnType = 3;
                            Boolean rmBlkResult= fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt)
                            , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strFlexTy.Trim(),wsPmrno.ToString(), VBLKNO,
                            intTrnType.ToString(), Convert.ToString(wsStat), cmdTran);

                            if (!rmBlkResult)
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (rmBlkTy == "3" || rmBlkTy == "4")
                        {
                            // Types 3 and 4 clear TRN_TYPE 2, 3 and 6 rows and create only a block
                            // position: type 6, or 3 with a flexi room type. No room position is
                            // posted against the block.
                            cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS" +
                               " WHERE  COMPANY_ID = '" + crCompanyID + "' " +
                               " AND  TRN_TYPE IN(2,3,6)" +
                               " AND RM_BLK_NO  = " + VBLKNO + "" +
                               " AND  RES_NO     = " + wsPmrno + "";
                            cmdTran.ExecuteNonQuery();

                            intTrnType = 6;
                            if (wsFlxiRmTy != "")
                                intTrnType = 3;
                            Boolean rmBlkResult = fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt)
                           , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strFlexTy.Trim(), wsPmrno.ToString(), VBLKNO,
                           intTrnType.ToString(), Convert.ToString(wsStat), cmdTran);

                            if (!rmBlkResult)
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                           
                        }
                    }
                    else
                    {
                        // fnChkBlkPos supplies the block position table that is passed to each
                        // fnRoomBlockPosCreate call in the loop.
                        blkPosDT = fnChkBlkPos(crCompanyID, wsReqTy, strTravPmsId, VBLKNO, wsRmty, wsAdt, wsDdt, wsFlxiRmTy,
                                vUsrBlkPrv, Convert.ToInt32(wsRms), wsOvrBlkBk, cmdTran);
                        // Runs once for the booked room type, and a second time for the flexi type
                        // when one is set. For example, booked STD with flexi DLX: pass 0 handles
                        // STD as type 2 and pass 1 handles DLX as type 3.
                        for (int rmTyCnt = 0; rmTyCnt < (wsFlxiRmTy != "" ? 2 : 1); rmTyCnt++)
                        {
                            if (rmTyCnt == 1)
                            {
                                rmBlkTy = "3";
                                strFlexTy = wsFlxiRmTy;
                            }
                            else
                            {
                                rmBlkTy = "2";
                                strFlexTy = wsRmty;
                            }
                            //Delete Previous value
                            cmdTran.CommandText = " DELETE FROM FO_ROOM_POS" +
                                                          " WHERE Company_Id ='" + crCompanyID + "' AND ROOM_RESERVE_NO = " + wsPmrno + " And REG_BLOCK_NO=" + VBLKNO + " And Trn_Ind= 6 ";
                            // The FO_ROOM_POS delete runs only on the first pass, so the second
                            // pass does not remove rows the first pass created.
                            if (rmTyCnt == 0) cmdTran.ExecuteNonQuery();
                            // This branch does the same as the type 1 branch above, but uses the
                            // objCmnData version of the room position call and the fnChkBlkPos
                            // table.
                            if (rmBlkTy == "1")
                            {
                                cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS" +
                                    " WHERE COMPANY_ID = '" + crCompanyID + "' " +
                                    " AND TRN_TYPE= 2 " +
                                    " AND RM_BLK_NO= " + VBLKNO + "" +
                                    " AND RES_NO= " + wsPmrno + "";
                                cmdTran.ExecuteNonQuery();
                                boolRetval = objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt)
                                     , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strFlexTy.Trim(), wsPmrno.ToString(), VBLKNO,
                                     "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran, crConString);
                                if (!boolRetval)
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                                //Insert Roomblkpos Occ=2
                                intTrnType = 2;
                                boolRetval = fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt)
                                                 , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strFlexTy.Trim(), wsPmrno.ToString(), VBLKNO,
                               intTrnType.ToString(), Convert.ToString(wsStat), blkPosDT, cmdTran);

                                if (!boolRetval)
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (rmBlkTy == "2")
                            {
                                // First pass: clears TRN_TYPE 2, 3 and 4 rows, which also removes
                                // any type 3 rows left by an earlier flexi pass. It then posts
                                // room positions and a type 2 block position.
                                cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS" +
                                    " WHERE  COMPANY_ID = '" + crCompanyID + "' " +
                                    " AND  TRN_TYPE IN(2,3,4)" +
                                    " AND  RM_BLK_NO  = " + VBLKNO + "" +
                                    " AND  RES_NO     = " + wsPmrno + "";
                                cmdTran.ExecuteNonQuery();
                                boolRetval = objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt)
                                             , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strFlexTy.Trim(), wsPmrno.ToString(), VBLKNO, "6"
                                             , wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran, crConString);
                                if (!boolRetval)
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                                //Insert Roomblkpos Occ=2
                                intTrnType = 2;
                                if (rmTyCnt == 1)
                                    intTrnType = 3;
                                boolRetval = fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt)
                                               , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strFlexTy.Trim(), wsPmrno.ToString(), VBLKNO,
                                intTrnType.ToString(), Convert.ToString(wsStat), blkPosDT, cmdTran);

                                if (!boolRetval)
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (rmBlkTy == "3" || rmBlkTy == "4")
                            {
                                // Flexi pass: clears only TRN_TYPE 6 rows and writes a block
                                // position of type 3, because wsFlxiRmTy is non-empty whenever
                                // this pass runs.
                                cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS" +
                               " WHERE  COMPANY_ID = '" + crCompanyID + "' " +
                               " AND  TRN_TYPE   = 6" +
                               " AND  RM_BLK_NO  = " + VBLKNO + "" +
                               " AND  RES_NO     = " + wsPmrno + "";
                                cmdTran.ExecuteNonQuery();
                                //--insert roomblkpos                                
                                intTrnType = 6;
                                if (wsFlxiRmTy != "")
                                    intTrnType = 3;
                                boolRetval = fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt)
                               , wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strFlexTy.Trim(), wsPmrno.ToString(), VBLKNO,
                               intTrnType.ToString(), Convert.ToString(wsStat), blkPosDT, cmdTran);

                                if (!boolRetval)
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }                                
                            }
                        }
                    }
                }
            }

            //Insert Charges

            cmdTran.CommandText = " Delete From Fo_Reserve_C Where Company_ID  = '" + crCompanyID.Trim() + "'And R_No = " + wsPmrno + "";
            // Replaces the charge row. Any earlier Fo_Reserve_C row for the reservation is
            // deleted, then one row is written with the second and third child extra and plan
            // charges, in base and foreign currency, all as quoted text.
            cmdTran.ExecuteNonQuery();

            strSqlTxt = "insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F)" +
                " values ('" + crCompanyID.ToString() + "','" + wsPmrno + "','" + wsEcam2 + "','" + wsEcam3 + "','" + wsEcam2_f + "','" + wsEcam3_f + "','" + wsPcam2 + "','" + wsPcam3 + "','"+wsPcam2_f+"','"+wsPcam3_f+"')";
            cmdTran.CommandText = strSqlTxt;
            cmdTran.ExecuteNonQuery();

            //Insert Transaction dates amount
            if (_dtTrfLog.Rows.Count > 0)
            {
                // Per-date tariff rows are built as one batched text and sent every 100 rows and
                // after the last row, e.g. 250 dates run as 100, 100 and 50.
                srCnt = 0;
                strBulk = "";
                strTRANSrno = "";
                htUpdate = null;
                strIntinsert = "";

                for (l = 0; l <= _dtTrfLog.Rows.Count - 1; l++)
                {
                    wsRS_IND = 0;
                    DateTime dSDate = Convert.ToDateTime(_dtTrfLog.Rows[l]["ArriveDt"]);
                    wsTDate = dSDate.ToString("yyyy-MM-dd");
                    wsTRtty = crRateCode;

                    // A blank TarifAmt leaves wsCTTa1 at the previous date's value. A zero amount
                    // is replaced by fnGetTariff for the party size, priced for the arrival date
                    // wsAdt.
                    if (_dtTrfLog.Rows[l]["TarifAmt"].ToString().Trim() != "")
                        wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[l]["TarifAmt"].ToString().Trim());

                    if (wsCTTa1 == 0)
                    {
                        cnt = wsAdl + wsCh1 + wsCh2 + wsCh3;
                        crTariffAmt = fnGetTariff(crCompanyID, wsRmty, cnt, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
                        wsCTTa1 = Convert.ToDouble(crTariffAmt);
                    }
                    if (wsCTTa1 > 0) wsCTTa1 = Math.Round(wsCTTa1, 2);

                    // The same amount fills all four occupancy tariffs. -1 marks child, extra and
                    // discount amounts as absent, and the > 0 checks below then leave those
                    // columns out.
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
                    wsRS_IND = 0;
                    wsTERmTy = crRoomType;

                    strSQL = string.Empty;

                    if (wsReqTy == 2) //Modify
                    {
                        // On an edit, before the first date is written, the existing AAFO0M0018
                        // rows are archived into AAFO0M0731 and then deleted. They are stored
                        // under the next S_N for the reservation: 1 when none exist, otherwise the
                        // highest plus 1.
                        if (l == 0)
                        {
                            //AAFO0M0018 To AAFO0M0731 ***Start
                            strSQL = "INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,R_TY,RM_TY,T_PX," +
                                "C_ID, A_DT,D_DT,U_DT,U_BY,C_BY,C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I," +
                                " A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND)" +
                                " SELECT '" + crCompanyID + "' ,'R'," + wsPmrno + " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END" +
                                "  FROM AAFO0M0731 WHERE COMPANY_ID='" + crCompanyID + "' AND  R_NO=" + wsPmrno + ") AS S_N,T_DT,'"
                                + CRSUserID + "'," + strIntlgmtime + ",NULL,R_TY,RM_TY,T_PX,C_ID,A_DT" +
                                ", D_DT,U_DT,U_BY,C_BY, C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,A_P,C1_P,C2_P," +
                                " C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND from AAFO0M0018 where  " +
                                "COMPANY_ID='" + crCompanyID + "' AND R_NO=" + wsPmrno;
                            cmdTran.CommandText = strSQL;
                            cmdTran.ExecuteNonQuery();
                            strSQL = "";

                            strSQL = "Delete from AAFO0M0018 where COMPANY_ID='" + crCompanyID + "' and R_NO=" + wsPmrno + "";
                            cmdTran.CommandText = strSQL;
                            cmdTran.ExecuteNonQuery();
                        }
                    }
                    // Evaluates the time expression once per date to get a text timestamp for U_DT
                    // and C_DT.
                    cmdTran.CommandText = "SELECT " + strIntlgmtime;
                    strIntinsert = Convert.ToString(cmdTran.ExecuteScalar());
                    srCnt = srCnt + 1;
                    htUpdate = new System.Collections.Hashtable();
                    htUpdate.Add("COMPANY_ID", crCompanyID);
                    htUpdate.Add("#R_NO", wsPmrno);
                    htUpdate.Add("T_DT", wsTDate);
                    htUpdate.Add("R_TY", wsTRtty);
                    htUpdate.Add("RM_TY", wsRmty);
                    htUpdate.Add("#T_PX", intPax);
                    htUpdate.Add("C_ID", wsCurid);
                    htUpdate.Add("A_DT", wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyy_MM_dd));
                    htUpdate.Add("D_DT", wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.yyyy_MM_dd));
                    htUpdate.Add("U_DT", strIntinsert);
                    htUpdate.Add("U_BY", CRSUserID);
                    htUpdate.Add("C_BY", CRSUserID);
                    htUpdate.Add("C_DT", strIntinsert);
                    // Only as many tariff columns as wsTrcnt names are filled, e.g. 3 fills T_TR,
                    // T_TR2 and T_TR3. A value outside 1 to 4 fills none.
                    if (wsTrcnt == 1 || wsTrcnt == 2 || wsTrcnt == 3 || wsTrcnt == 4)
                        htUpdate.Add("#T_TR", wsCTTa1);
                    if (wsTrcnt == 2 || wsTrcnt == 3 || wsTrcnt == 4)
                        htUpdate.Add("#T_TR2", wsCTTa2);
                    if (wsTrcnt == 3 || wsTrcnt == 4)
                        htUpdate.Add("#T_TR3", wsCTTa3);
                    if (wsTrcnt == 4)
                        htUpdate.Add("#T_TR4", wsCTTa4);
                    if (wsCTEcAmt1 > 0) htUpdate.Add("#T_C1", wsCTEcAmt1);
                    if (wsCTEcAmt2 > 0) htUpdate.Add("#T_C2", wsCTEcAmt2);
                    if (wsCTEcAmt3 > 0) htUpdate.Add("#T_C3", wsCTEcAmt3);
                    // T_EA is always written with wsCTEaAmt, which this loop does not reset.
                    htUpdate.Add("#T_EA", wsCTEaAmt);
                    htUpdate.Add("RT_T", wsCTRtTyn);
                    if (wsTrfDPER > 0) htUpdate.Add("#D_P", wsTrfDPER);
                    if (wsTrfDAMT > 0) htUpdate.Add("#D_A", wsTrfDAMT);
                    htUpdate.Add("D_R", wsTrfDRES);
                    htUpdate.Add("D_TY", wsTrfDTY);
                    htUpdate.Add("CMP_ID", wsETECmpId);
                    htUpdate.Add("TRV_ID", wsETETrvId);
                    if (wsETEaAmt > 0)
                        htUpdate.Add("#ADL", wsETEaAmt);
                    if (wsETEcAmt1 > 0)
                        htUpdate.Add("#CHD1", wsETEcAmt1);
                    if (wsETEcAmt2 > 0)
                        htUpdate.Add("#CHD2", wsETEcAmt2);
                    if (wsETEcAmt3 > 0)
                        htUpdate.Add("#CHD3", wsETEcAmt3);
                    if (wsRS_IND > 0) htUpdate.Add("#RS_IND", wsRS_IND);
                    // Each row is appended to strBulk by Insert_DataBulk. The keys, with or
                    // without the # prefix, are passed as they stand.
                    strBulk = clsCommonData.Insert_DataBulk("AAFO0M0018", htUpdate, strBulk);
                    // Flushes when 100 rows are pending or on the last row, then resets srCnt and
                    // strBulk for the next batch.
                    if (srCnt == 100 || _dtTrfLog.Rows.Count - 1 == l)
                    {

                        strTRANSrno = "";
                        strTRANSrno = strBulk + ";";
                        if (strTRANSrno != "")
                        {
                            cmdTran.CommandText = strTRANSrno;
                            cmdTran.ExecuteNonQuery();
                        }
                        srCnt = 0;
                        strBulk = "";
                    }
                }
            }

            // Package rows are rebuilt only when wsDisFood is 1, and the old AAFO0M0121 rows for
            // the reservation are removed first.
            if (wsDisFood == 1)
            {
                strSQL = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + crCompanyID.Trim() + "' and R_NO=" + wsPmrno;
                cmdTran.CommandText = strSQL;
                cmdTran.ExecuteNonQuery();
            }

            if (wsDisFood == 1)
            {
                strPckgApply = "";

                // Builds the tariff-period key from the arrival date, with the year cut to two
                // digits. The key is yyMMdd when IsTrfYrAppl is set and MMdd when it is not. Both
                // IsDBool orders produce the same key.
                String[] arrAT = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                if (arrAT[2].Length > 2) arrAT[2] = arrAT[2].Substring(2, 2);
                if (arrAT[0].Length == 1) arrAT[0] = "0" + arrAT[0]; if (arrAT[1].Length == 1) arrAT[1] = "0" + arrAT[1];
                if (IsTrfYrAppl)
                {
                    if (IsDBool)
                    {
                        strPckgApply = arrAT[2] + arrAT[1] + arrAT[0];
                    }
                    else
                    {
                        strPckgApply = arrAT[2] + arrAT[0] + arrAT[1];
                    }
                }
                else
                {
                    if (IsDBool)
                    {
                        strPckgApply = arrAT[1] + arrAT[0];
                    }
                    else
                    {
                        strPckgApply = arrAT[0] + arrAT[1];
                    }
                }

                // The key is compared as text against FROM_DT and TO_DT to find the PK_ID list of
                // the matching tariff. Without a match, arrPK is empty and no package rows are
                // written.
                strSQL = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF " +
                                " WHERE  COMPANY_ID='" + crCompanyID + "' AND CURRENCY_ID ='" + crCurrency.Trim() + "' AND ROOM_TY_ID ='" + crRoomType.Trim() + "'";
                if (crRateCode != null) strSQL = strSQL + " AND RATE_TY_ID ='" + crRateCode.Trim() + "'";
                strSQL = strSQL + " AND '" + strPckgApply + "' >= FROM_DT AND '" + strPckgApply + "' <= TO_DT ";
                cmdTran.CommandText = strSQL;
                arrPK = Convert.ToString(cmdTran.ExecuteScalar());
                if (arrPK != "")
                {
                    // PK_ID holds comma-separated package ids. They are split without trimming, so
                    // each id must equal ID1 exactly to match.
                    String[] arrID = arrPK.Split(',');
                    // Lists package items from AAFO0M0120 (TYPE 1, with rates) and outlet revenues
                    // for every outlet but AL (TYPE 2, with ID1 NULL). The list is ordered by type
                    // and sequence.
                    crSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3, " +
                        " C_UR,IT_ID,IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY, " +
                        " CONVERT(DECIMAL(9,2),RT_A) AS RT_A , CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 , " +
                        " CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND " +
                        " FROM AAFO0M0120 WHERE COMPANY_ID='" + crCompanyID + "' " +
                        " UNION ALL " +
                        " SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, NULL, NULL, REVENUE_NM  AS NAME, " +
                        "ISNULL(NULL,0)AS B_IND, NULL, NULL, " +
                        " NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND " +
                        " FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C " +
                        "  WHERE A.COMPANY_ID ='" + crCompanyID + "' AND  " +
                        " A.COMPANY_ID=B.COMPANY_ID AND " +
                        " A.REVENUE_ID= B.REVENUE_ID AND " +
                        " A.COMPANY_ID=C.COMPANY_ID AND " +
                        " A.OUTLET_ID= C.OUTLET_ID AND " +
                        "  A.OUTLET_ID <> 'AL' ORDER BY TYPE, SEQ_NO ";
                    dt = new DataTable();
                    cmdTran.CommandText = crSql;
                    dr = cmdTran.ExecuteReader();
                    dt.Load(dr);

                    intResCnt = 1;
                    intB_IND = 0;
                    intC_IND = 0;
                    strType = "";
                    strID1 = "";
                    strID2 = "";
                    strID3 = "";
                    strC_UR = "";
                    strIT_ID = "";
                    strIT_NM = "";
                    // For each package id, every listed row is checked. A row matches when its ID1
                    // equals the id, and each match becomes one AAFO0M0121 row, numbered from 1 by
                    // intResCnt.
                    for (intIndex = 0; intIndex < arrID.Length; intIndex++)
                    {
                        foreach (DataRow drID in dt.Rows)
                        {
                            if (arrID[intIndex].Trim() != "")
                            {
                                strTYPE = drID["TYPE"].ToString().Trim();
                                if (arrID[intIndex] == drID["ID1"].ToString().Trim())
                                {
                                    strRTVal = "0";
                                    if (strTYPE == "1")
                                    {
                                        // For a package item, strID2 and strID3 are cleared
                                        // whether or not IT_ID is blank. A blank IT_ID or C_UR
                                        // keeps the value from the previous match.
                                        strType = "P"; strID1 = drID["ID1"].ToString().Trim();
                                        if (drID["IT_ID"].ToString().Trim() != "")
                                            strIT_ID = drID["IT_ID"].ToString().Trim(); strID2 = ""; strID3 = "";
                                    }
                                    else
                                    {
                                        strType = "R"; strID1 = ""; strIT_ID = ""; strID2 = drID["ID3"].ToString().Trim(); strID3 = drID["ID2"].ToString().Trim();
                                    }
                                    strIT_NM = drID["NAME"].ToString().Trim();
                                    if (drID["C_UR"].ToString().Trim() != "")
                                        strC_UR = drID["C_UR"].ToString().Trim();
                                    strCH_TY = "";
                                    if (drID["CH_TY"] != null) strCH_TY = drID["CH_TY"].ToString().Trim();

                                    // DBNull reads as an empty string, so a missing rate becomes 0
                                    // instead of failing the conversion.
                                    if (drID["RT_RM"] != null) strRTVal = drID["RT_RM"].ToString().Trim();
                                    if (strRTVal == "") strRTVal = "0";
                                    dblRT_RM = Convert.ToDouble(strRTVal);

                                    if (drID["RT_A"] != null) strRTVal = drID["RT_A"].ToString().Trim();
                                    if (strRTVal == "") strRTVal = "0";
                                    dblRT_A = Convert.ToDouble(strRTVal);

                                    if (drID["RT_C1"] != null) strRTVal = drID["RT_C1"].ToString().Trim();
                                    if (strRTVal == "") strRTVal = "0";
                                    dblRT_C1 = Convert.ToDouble(strRTVal);

                                    if (drID["RT_C2"] != null) strRTVal = drID["RT_C2"].ToString().Trim();
                                    if (strRTVal == "") strRTVal = "0";
                                    dblRT_C2 = Convert.ToDouble(strRTVal);

                                    if (drID["RT_C3"] != null) strRTVal = drID["RT_C3"].ToString().Trim();
                                    if (strRTVal == "") strRTVal = "0";
                                    dblRT_C3 = Convert.ToDouble(strRTVal);

                                    if (drID["B_IND"] != null) intB_IND = Convert.ToInt16(drID["B_IND"].ToString().Trim());
                                    intC_IND = Convert.ToInt16(drID["C_IND"].ToString().Trim());

                                    //INSERT INTO AAFO0M0121
                                    strSQL = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT, " +
                                        "E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM " +
                                        ",RT_A ,RT_C1 ,RT_C2 ,RT_C3 , RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) VALUES('" + crCompanyID + "'," + wsPmrno + ", " + intResCnt + ",";
                                    // S_NO and SR_NO both take intResCnt, and S_DT and E_DT are
                                    // the arrival and departure dates. Q_TY is 1, and H_IND is P
                                    // for a package item or R for a revenue.
                                    if (strID1 != "")
                                        strSQL = strSQL + "'" + strID1 + "' ,";
                                    else
                                        strSQL = strSQL + "NULL,";
                                    // The item name has its single quotes doubled because it is
                                    // spliced into the statement text.
                                    strSQL = strSQL + "" + intResCnt + ", '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) + "', " +
                                    " '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) + "',  1,NULL,'" + strC_UR + "'" +
                                    ",1,'" + strIT_ID + "','" + strIT_NM.Replace("'", "''") + "'," + dblRT_A + ", " + dblRT_C1 + ", " + dblRT_C2 + "," + dblRT_C3 + "" +
                                    "," + dblRT_RM + ",'" + strCH_TY + "', " + intB_IND + "," + intC_IND + ",'" + strType + "',";

                                    if (strID2 != "")
                                        strSQL = strSQL + "'" + strID2 + "' ,";
                                    else
                                        strSQL = strSQL + "NULL,";
                                    if (strID3 != "")
                                        strSQL = strSQL + "'" + strID3 + "',";
                                    else
                                        strSQL = strSQL + "NULL,";
                                    strSQL = strSQL + "'" + crUser + "'," + strIntlgmtime + ")";
                                    cmdTran.CommandText = strSQL;
                                    int intRes = cmdTran.ExecuteNonQuery();
                                    strSQL = "";
                                    intResCnt = intResCnt + 1;

                                }
                            }
                        }
                    }
                }
            }
            //Insert Room Entry For Computing
            boolRetval = fnRoomPosDelete(crCompanyID.Trim(), "A", wsPmrno.ToString(), "1", "", cmdTran);
            // Kind 1 room positions for the reservation are always removed first; a false result
            // aborts with an exception.
            if (!boolRetval) throw new Exception("fnRoomPosDelete");

            //Inserting into Fo_Room_pos
            if (wsStat == 1)
            {
                // Room positions are recreated for the stay according to wsStat: 1 passes an empty
                // flag, 2 passes 1 and 3 passes 2. Any other status leaves the reservation with no
                // room positions.
                boolRetval = fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1"
                , wsAtm.Trim(), wsDtm.Trim(), "", "", cmdTran);
                if (!boolRetval) throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == 2)
            {
                boolRetval = fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1"
                 , wsAtm.Trim(), wsDtm.Trim(), "", "1", cmdTran);
                if (!boolRetval) throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == 3)
            {
                boolRetval = fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1"
                 , wsAtm.Trim(), wsDtm.Trim(), "", "2", cmdTran);
                if (!boolRetval) throw new Exception("fnRoomPosCreate");
            }
            // Last, removes any Fo_Reserve_Det rows for the reservation number before reporting
            // success.
            cmdTran.CommandText = " Delete From Fo_Reserve_Det Where Company_ID = '" + crCompanyID + "' And Reserve_No = " + wsPmrno + "";
            cmdTran.ExecuteNonQuery();
            return true;
        }

        /// <summary>
        /// Binds value to name on the command, with null bound as an empty string. It returns the
        /// name so callers can splice it into SQL text. AddWithValue takes the parameter type from
        /// the .NET string value.
        /// </summary>
        private static string fnAddTextParam(SqlCommand cmd, string name, string value)
        {
            cmd.Parameters.AddWithValue(name, value ?? string.Empty);
            return name;
        }


    }
}
