/*
 * Writes a channel-manager booking into the front-office tables inside a caller-supplied SQL
 * transaction and reports the outcome through shared class fields. CREATECRRES runs one of two
 * near-identical paths chosen by MODE, "N" for a new booking and "A" for an amendment. Each path
 * loads company and front-office settings into fields, finds the booking company's party record,
 * and sets event and reserve numbers. It then copies stay details from cr-prefixed fields into
 * ws-prefixed fields before calling CreateGuest, CreateFoReserve and CreateResDetail in that
 * order. A new booking also logs room positions and may release a held room block, and the method
 * may end with automatic room allocation. Every query is built through fnTranCommand so it joins
 * the caller's connection and transaction; on failure the method returns 0 and leaves an XML error
 * in crResult rather than rethrowing.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using CommonFunction;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Returns the front-office event number wsPmEno on success and 0 on failure. MODE selects
        /// the branch; any other value skips both branches and goes straight to auto allocation
        /// with whatever wsPmEno already holds. dVal matters only for a new booking: 0 asks for a
        /// fresh event number, and a positive value reuses the event of an earlier booking with the
        /// same reference. dtTrfLogTbl is passed through to CreateFoReserve, and crToken is read
        /// only when building the error document.
        /// </summary>
        private Int64 CREATECRRES(string MODE, int Indx, SqlCommand cmdTran, Int32 BNo, bool vIsGDS, string cVygId, string crToken, bool updRes, int roomStyCnt, int totRoomStyCnt, int dVal, DataTable dtTrfLogTbl)
        {
            string MySQLStmt = "";
            SqlDataReader dr;

            // Any exception below, including those thrown on purpose for guest, reservation and
            // room failures, lands in the single catch at the end, which turns it into an error
            // response.
            try
            {
                clsCommonData _CommFun = new clsCommonData();

                // New-booking branch. Its setup steps are repeated in the amendment branch below,
                // so a change to one usually needs the same change in the other. The branches
                // differ in how times and numbers are chosen and in the steps after
                // CreateFoReserve.
                if (MODE == "N")
                {
                    /* GET DEFAULT CURRENCY ID */
                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @p0";
                    // Company settings come from MST_COMPANY by company id. Currency format,
                    // delimiter, decimal limit and name indicator are set only when a row exists.
                    SqlDataAdapter da = new SqlDataAdapter(fnTranCommand(cmdTran, SQL, crCompanyID.Trim()));
                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = ds.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = ds.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(ds.Tables[0].Rows[0]["Val_Decim_Limit"]);
                        DefaultNameInd = Convert.ToInt32(ds.Tables[0].Rows[0]["D_Ind"]);
                    }
                    // A NULL column converts to an empty string, so MultiLingualInd is switched on
                    // only for a stored value of 1. It is never set back to false here, so a true
                    // left by an earlier call on this instance stays.
                    if (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != ""))
                    {
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                        {
                            MultiLingualInd = true;
                        }
                    }

                    // The base currency also becomes the reservation currency wsCurid, and it is
                    // the key for the decimal-name lookup that follows.
                    BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);
                    wsCurid = BaseCurId;

                    /* CURRENCY CONVERT FORMAT */
                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = @p0 ";

                    // If several currency rows match, the loop keeps the last Decim_Nm; with none,
                    // Decim_Nm keeps its previous value. The reader is closed before the next
                    // command because, unless multiple active result sets are enabled, no other
                    // command can run on the connection while it is open.
                    SqlDataReader aSdr = fnTranCommand(cmdTran, SQL, BaseCurId.Trim()).ExecuteReader();
                    while (aSdr.Read())
                    {
                        Decim_Nm = aSdr["Decim_Nm"].ToString();
                    }
                    aSdr.Close();

                    /* GENDER PANEL SELECTION */
                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @p0";
                    SqlCommand gendCmd = fnTranCommand(cmdTran, SQL, crCompanyID.Trim());

                    // Convert.ToString turns a missing row or a NULL into an empty string, so
                    // Gend_Ind is overwritten only when a value is stored.
                    string strGendInd = Convert.ToString(gendCmd.ExecuteScalar());
                    if (strGendInd != "" && strGendInd != null)
                        Gend_Ind = Convert.ToInt16(gendCmd.ExecuteScalar());

                    /* FO CONTROLS PARAMETER LOAD */
                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont Where Company_ID = @p0";

                    // Each indicator is copied only when non-empty, so a NULL column keeps the
                    // field's earlier value. If Fo_Cont holds several rows for the company, the
                    // last row read wins. W3_IND decides below whether R_No is part of the
                    // FO_RESERVE key.
                    SqlDataReader rdr1 = fnTranCommand(cmdTran, SQL, crCompanyID.Trim()).ExecuteReader();
                    while (rdr1.Read())
                    {
                        if (rdr1["JJ_IND"].ToString() != "" && rdr1["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(rdr1["JJ_IND"]);
                        if (rdr1["K2_IND"].ToString() != "")
                            K2_IND = Convert.ToByte(rdr1["K2_IND"]);
                        if (rdr1["J2_IND"].ToString() != "")
                            J2_IND = Convert.ToByte(rdr1["J2_IND"]);
                        if (rdr1["W3_IND"].ToString() != "")
                            W3_IND = Convert.ToByte(rdr1["W3_IND"]);
                        if (rdr1["J1_IND"].ToString() != "")
                            J1_IND = Convert.ToByte(rdr1["J1_IND"]);

                    }
                    rdr1.Close();

                    /* COPY IMPORTANT RES INSTRUCTIONS TO TEMP VARIABLE */
                    wsRemr1 = crResInst; wsRemr2 = crGstSpReq;
                    // N1_IND from the active YYINTM0105 row picks how the booking company is
                    // matched in MST_PARTY. With no row the scalar is null, which Convert.ToInt16
                    // turns into 0, so the short-name match is the default.
                    int N1_Guest_Company = 0;
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@p0 AND A_IND=1";
                    N1_Guest_Company = Convert.ToInt16(fnTranCommand(cmdTran, crSql, crCompanyID).ExecuteScalar());
                    string wsPartyKey;
                    // Value 1 matches on the full PARTY_NM; any other value falls through to the
                    // short-name match.
                    if (N1_Guest_Company == 1)
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@p0 AND PARTY_TY_ID='C' AND PARTY_NM=@p1";
                        wsPartyKey = crResCompany.cmName;

                    }
                    else
                    {
                        string wsComNM = crResCompany.cmName;
                        // SHRT_NM is compared with at most the first 15 characters of the company
                        // name, e.g. "Grand Harbour Holidays Ltd" is looked up as "Grand Harbour
                        // H". Shorter names are used whole.
                        if (wsComNM.Length > 15)
                            wsComNM = wsComNM.Substring(0, 15);
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@p0 AND PARTY_TY_ID='C' AND SHRT_NM=@p1";
                        wsPartyKey = wsComNM;

                    }
                    // The party query and key chosen above run here. The reader is loaded into a
                    // DataTable so that columns can be read by name from the first row.
                    dr = fnTranCommand(cmdTran, crSql, crCompanyID, wsPartyKey).ExecuteReader();
                    DataTable dompnyTbl = new DataTable();
                    dompnyTbl.Load(dr);

                    // Only the first matching party row is used. With no match, every one of these
                    // fields, crCompanyCode included, keeps its earlier value, and the
                    // sales-person lookup is skipped.
                    if (dompnyTbl.Rows.Count > 0)
                    {
                        wsCnm = dompnyTbl.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = dompnyTbl.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = dompnyTbl.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = dompnyTbl.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = dompnyTbl.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = dompnyTbl.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = dompnyTbl.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = dompnyTbl.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = dompnyTbl.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = dompnyTbl.Rows[0]["RM_ID"].ToString().Trim();
                        /* Company SE is same as commission code */
                        try
                        {

                            // The sales person is the active employee of category 'S' linked to
                            // this party in FO_S_C. No match gives an empty string, and a failed
                            // query is swallowed, leaving wsSalp as it was.
                            if (crCompanyCode != "")
                            {
                                crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND  A.COMPANY_ID=@p0 AND A.C_ID =@p1 AND B.ACTIVE_IND = 1";
                                wsSalp = Convert.ToString(fnTranCommand(cmdTran, crSql, crCompanyID, crCompanyCode).ExecuteScalar());
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Voucher, reference and travel-agent codes are copied from the request
                    // fields. wsRefNo is also the O_NM key used to find an earlier booking.
                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;
                    strTravCrsId = crTrvAgentCode;
                    /* new res - generate Event No */
                    if (MODE == "N" && dVal == 0)
                        wsPmEno = fnGetNewFOEventNo(cmdTran);
                    else if (MODE == "A")
                        wsPmEno = fnGetNewFOEventNo(updRes.ToString(), cmdTran);

                    // For a positive dVal, the event number is taken from the existing FO_RESERVE
                    // row whose O_NM equals the trimmed reference, so this booking joins that
                    // event. With no such row the null scalar converts to 0.
                    if (MODE == "N" && dVal > 0)
                    {
                        MySQLStmt = " SELECT R_NO FROM FO_RESERVE WHERE Company_id=@p0 AND  O_NM=@p1";
                        wsPmEno = Convert.ToInt64(fnTranCommand(cmdTran, MySQLStmt, crCompanyID, wsRefNo.Trim()).ExecuteScalar());
                    }

                    /* single/multi */
                    if (MODE == "A")
                        wsResty = "E";
                    else if (MODE == "N")
                        wsResty = MODE;

                    // wsCrDR_A is reset here. A new reserve number is drawn when wsReqTy is 1, or
                    // when it is 2 and the type is new. In this branch wsResty is always "N", so
                    // either request type gets a fresh number, while any other wsReqTy keeps the
                    // earlier wsPmrno.
                    wsCrDR_A = 0;
                    if (wsReqTy == 1)
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == 2 && wsResty == "N")
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);

                    // Arrival and departure are reduced to their date parts; the times are held
                    // separately in wsAtm and wsDtm.
                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.PickDateOnly);
                    // The default times arrive as one string split on '-', e.g. "14:00-11:00"
                    // gives arrival 14:00 and departure 11:00. A blank half falls back to 12:00.
                    string strFlDtTime = _CommFun.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);
                    string[] strSplitTime = strFlDtTime.Split('-');
                    wsAtm = strSplitTime[0];
                    wsDtm = strSplitTime[1];
                    if (wsAtm.Trim() == "")
                        wsAtm = "12:00";
                    if (wsDtm.Trim() == "")
                        wsDtm = "12:00";
                    wsAfl = "";
                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.PickDateOnly);

                    // The departure time is set again from the request's ccDeptTm, or 12:00 when
                    // that is blank. So in this branch only the arrival half of the default string
                    // is kept.
                    if (ccDeptTm.Trim() != "")
                        wsDtm = ccDeptTm;
                    else
                        wsDtm = "12:00";



                    wsDfl = "";

                    // The requested room type becomes wsRmty, which also keys the room-position
                    // logging further down.
                    wsRmty = crRoomType;

                    MySQLStmt = " SELECT * FROM FO_ROOM_TYPE  WHERE  Company_id=@p0 AND  ROOM_TY_ID=@p1";
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(fnTranCommand(cmdTran, MySQLStmt, crCompanyID, wsRmty.Trim()));
                    DataSet datSet = new DataSet();
                    dataAdapter.Fill(datSet);



                    // Occupancy is copied from the request. wsCh4 is always 0 and vUsrBlkPrv is
                    // fixed at 10.
                    wsRms = crRooms.ToString(); wsAdl = crAdults; vUsrBlkPrv = 10; wsCh1 = crChild1;
                    wsCh2 = crChild2; wsCh3 = crChild3; wsCh4 = 0; wsInf = crInfant; wsRtty = crRateCode;

                    MySQLStmt = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@p0 AND RATE_TY_ID=@p1";
                    SqlDataAdapter dataAdapter1 = new SqlDataAdapter(fnTranCommand(cmdTran, MySQLStmt, crCompanyID, wsRtty.Trim()));
                    DataSet dataSet1 = new DataSet();
                    dataAdapter1.Fill(dataSet1);

                    wsTramt = new decimal(0);
                    // Math.Round to two places uses banker's rounding by default, so 10.125
                    // becomes 10.12 and 10.375 becomes 10.38. The extra-charge and plan amounts
                    // that follow are reset to 0 so values from an earlier call on this instance
                    // do not remain in the fields.
                    wsTramt = Math.Round(crTariffAmt, 2);
                    wsEaamt_f = 0;
                    wsEcam1_f = 0;
                    wsEcam2 = 0;
                    wsEcam3 = 0;
                    wsEcam2_f = 0;
                    wsEcam3_f = 0;
                    wsPcam2 = 0;
                    wsPcam3 = 0;
                    wsPcam1_f = 0;
                    wsPcam2_f = 0;
                    wsPcam3_f = 0;
                    wsPlnAmt = 0;
                    wsPlnAmt_f = 0;

                    // One GreenwichMeanTime instance is shared by the guest, reservation and
                    // room-position steps below.
                    GreenwichMeanTime objcltx = new GreenwichMeanTime();


                    #region Create Guest
                    // CreateGuest signals success with an empty response, and anything else aborts
                    // through the catch. Each new guest id wsCGid is appended to the comma list
                    // wsStrCGid, e.g. "" plus 501 gives "501", and a later 502 gives "501,502".
                    string strCreateGuestResponse = CreateGuest(cmdTran, objcltx).ToString();
                    if (strCreateGuestResponse != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }
                    if (wsStrCGid == "")
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;
                    #endregion

                    // res is fixed at 0, so the reservation block always runs and CreateResDetail
                    // below receives 1.
                    int res = 0;
                    if (res == 0)
                    {

                        /* Reservation */
                        #region Create Fo Reserve
                        if (CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, objcltx, _CommFun) == false)
                        {
                            // A false result from CreateFoReserve aborts the booking. The catch
                            // maps this message to the generic reservation error unless its text
                            // also matches an earlier pattern.
                            throw new Exception("Reservation error");
                        }
                        #endregion

                        try
                        {
                            // The trace record uses the event and reserve numbers set above. If it
                            // fails, the error is only written to the database log and the booking
                            // carries on; a failure of that logging is ignored too.
                            _CommFun.fnSaveTraceRecord(cmdTran, crCompanyID, crHotelCode, crGdsCode, MODE, crConString, crArrival, wsPmrno, wsPmEno, crRoomType, wsRefNo.Trim());
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                ClsDataBaseLog objLog = new ClsDataBaseLog();
                                objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        /* CHECK UNBLOCKING */
                        if (wsRmBlk_Amd == 1 || wsRmChInd == 1)
                        {
                            /* DELETE THE RESERVE BLOCK ALREADY MADE WHILE UNBLOCKING */
                            MySQLStmt = "Select BLOCK_ROOM_NO,BLOCK_SNO From Fo_Reserve Where Company_ID = @p0";
                            // When a room block was amended or changed, any block still attached
                            // to this reservation is released. R_No joins the key only when W3_IND
                            // is 1, and @p1 is bound either way.
                            if (W3_IND == 1)
                                MySQLStmt = MySQLStmt + " And R_No = @p1";
                            MySQLStmt = MySQLStmt + " And Reserve_No = @p2";

                            SqlDataReader dr1 = fnTranCommand(cmdTran, MySQLStmt, crCompanyID, wsPmEno, wsPmrno).ExecuteReader();

                            DataTable dt = new DataTable();
                            dt.Load(dr1);

                            // DBNull converts to an empty string, so both checks reduce to one
                            // rule: the block room number and the block serial must both be
                            // non-empty.
                            if (dt.Rows.Count != 0)
                            {
                                if ((dt.Rows[0]["BLOCK_ROOM_NO"].ToString() != System.DBNull.Value.ToString() && dt.Rows[0]["BLOCK_ROOM_NO"].ToString() != "") && (dt.Rows[0]["BLOCK_SNO"].ToString() != System.DBNull.Value.ToString() && dt.Rows[0]["BLOCK_SNO"].ToString() != ""))
                                {
                                    // The release runs in this order: remove the held 'G' room
                                    // positions for that block, clear the block columns on the
                                    // reservation using the same key as the select, and, for a
                                    // room change only, set the block's status to 9.
                                    MySQLStmt = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@p0 AND  STATUS_IND='G' AND  ROOM_RESERVE_NO=@p1" + " AND  REG_BLOCK_NO=@p2";
                                    fnTranCommand(cmdTran, MySQLStmt, crCompanyID, dt.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim(), dt.Rows[0]["BLOCK_SNO"].ToString().Trim()).ExecuteNonQuery();

                                    MySQLStmt = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE  Company_ID = @p0";
                                    if (W3_IND == 1)
                                        MySQLStmt = MySQLStmt + " And R_No = @p1";
                                    MySQLStmt = MySQLStmt + " And Reserve_No = @p2";
                                    fnTranCommand(cmdTran, MySQLStmt, crCompanyID.Trim(), wsPmEno, wsPmrno).ExecuteNonQuery();

                                    if (wsRmChInd == 1)
                                    {
                                        MySQLStmt = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9 WHERE COMPANY_ID=@p0" + " AND  BLOCK_SNO=@p1";
                                        fnTranCommand(cmdTran, MySQLStmt, crCompanyID.Trim(), dt.Rows[0]["BLOCK_SNO"].ToString().Trim()).ExecuteNonQuery();
                                    }

                                }
                            }
                        }
                    }

                    #region Insert_Guest_Details
                    // Guest detail rows are written after the reservation exists; res + 1 is
                    // always 1 here.
                    if (CreateResDetail(res + 1, cmdTran) == false)
                    {
                        throw new Exception("Guest detail creation error");
                    }
                    #endregion

                    #region Insert_RoomPos_Logs
                    // Room positions for the stay are logged twice with the same dates, room count
                    // and type, once for code "010" and once for code "011". A false result from
                    // either call throws "ROOMS NOT AVAILABLE", which the catch turns into "Rooms
                    // Not Available".
                    if (fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "010", cmdTran, objcltx) == false)
                        throw new Exception("ROOMS NOT AVAILABLE");

                    if (fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "011", cmdTran, objcltx) == false)
                        throw new Exception("ROOMS NOT AVAILABLE");
                    #endregion
                }

                else if (MODE == "A")
                {
                    // The amendment branch forces wsReqTy to 2, and because wsResty becomes "E",
                    // no new reserve number is drawn and the reservation keeps the wsPmrno already
                    // held. No new event number is generated in this branch either, so wsPmEno
                    // keeps its current value.
                    wsReqTy = 2;  /*A edit res */


                    /* GET DEFAULT CURRENCY ID */
                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @p0";
                    SqlDataAdapter da = new SqlDataAdapter(fnTranCommand(cmdTran, SQL, crCompanyID.Trim()));
                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = ds.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = ds.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(ds.Tables[0].Rows[0]["Val_Decim_Limit"]);
                        DefaultNameInd = Convert.ToInt32(ds.Tables[0].Rows[0]["D_Ind"]);
                    }
                    if (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != ""))
                    {
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                        {
                            MultiLingualInd = true;
                        }
                    }

                    BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);
                    wsCurid = BaseCurId;

                    /* CURRENCY CONVERT FORMAT */
                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = @p0 ";

                    SqlDataReader aSdr = fnTranCommand(cmdTran, SQL, BaseCurId.Trim()).ExecuteReader();
                    while (aSdr.Read())
                    {
                        Decim_Nm = aSdr["Decim_Nm"].ToString();
                    }
                    aSdr.Close();

                    /* GENDER PANEL SELECTION */
                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @p0";
                    SqlCommand gendCmd = fnTranCommand(cmdTran, SQL, crCompanyID.Trim());

                    string strGendInd = Convert.ToString(gendCmd.ExecuteScalar());
                    if (strGendInd != "" && strGendInd != null)
                        Gend_Ind = Convert.ToInt16(gendCmd.ExecuteScalar());

                    /* FO CONTROLS PARAMETER LOAD */
                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont Where Company_ID = @p0";

                    SqlDataReader rdr1 = fnTranCommand(cmdTran, SQL, crCompanyID.Trim()).ExecuteReader();
                    while (rdr1.Read())
                    {
                        if (rdr1["JJ_IND"].ToString() != "" && rdr1["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(rdr1["JJ_IND"]);
                        if (rdr1["K2_IND"].ToString() != "")
                            K2_IND = Convert.ToByte(rdr1["K2_IND"]);
                        if (rdr1["J2_IND"].ToString() != "")
                            J2_IND = Convert.ToByte(rdr1["J2_IND"]);
                        if (rdr1["W3_IND"].ToString() != "")
                            W3_IND = Convert.ToByte(rdr1["W3_IND"]);
                        if (rdr1["J1_IND"].ToString() != "")
                            J1_IND = Convert.ToByte(rdr1["J1_IND"]);

                    }
                    rdr1.Close();

                    /* COPY IMPORTANT RES INSTRUCTIONS TO TEMP VARIABLE */
                    wsRemr1 = crResInst; wsRemr2 = crGstSpReq;
                    int N1_Guest_Company = 0;
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@p0 AND A_IND=1";
                    N1_Guest_Company = Convert.ToInt16(fnTranCommand(cmdTran, crSql, crCompanyID).ExecuteScalar());
                    string wsPartyKey;
                    if (N1_Guest_Company == 1)
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@p0 AND PARTY_TY_ID='C' AND PARTY_NM=@p1";
                        wsPartyKey = crResCompany.cmName;

                    }
                    else
                    {
                        string wsComNM = crResCompany.cmName;
                        if (wsComNM.Length > 15)
                            wsComNM = wsComNM.Substring(0, 15);
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@p0 AND PARTY_TY_ID='C' AND SHRT_NM=@p1";
                        wsPartyKey = wsComNM;

                    }
                    // The party lookup follows the same rules as a new booking: the full name when
                    // N1_IND is 1, otherwise the first 15 characters matched against the short
                    // name.
                    dr = fnTranCommand(cmdTran, crSql, crCompanyID, wsPartyKey).ExecuteReader();
                    DataTable dompnyTbl = new DataTable();
                    dompnyTbl.Load(dr);
                    if (dompnyTbl.Rows.Count > 0)
                    {
                        wsCnm = dompnyTbl.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = dompnyTbl.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = dompnyTbl.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = dompnyTbl.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = dompnyTbl.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = dompnyTbl.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = dompnyTbl.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = dompnyTbl.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = dompnyTbl.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = dompnyTbl.Rows[0]["RM_ID"].ToString().Trim();


                        /* Company SE is same as commission code */
                        try
                        {
                            if (crCompanyCode != "")
                            {
                                crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND  A.COMPANY_ID=@p0 AND A.C_ID =@p1 AND B.ACTIVE_IND = 1";
                                wsSalp = Convert.ToString(fnTranCommand(cmdTran, crSql, crCompanyID, crCompanyCode).ExecuteScalar());
                            }

                        }
                        catch (Exception)
                        {
                        }

                    }



                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;
                    strTravCrsId = crTrvAgentCode;
                    /* new res - generate Event No */
                    if (MODE == "N" && dVal == 0)
                        wsPmEno = fnGetNewFOEventNo(cmdTran);

                    /* single/multi */
                    if (MODE == "A")
                        wsResty = "E";
                    else if (MODE == "N")
                        wsResty = MODE;

                    wsCrDR_A = 0;
                    if (wsReqTy == 1)
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == 2 && wsResty == "N")
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);

                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.PickDateOnly);

                    // Unlike a new booking, the arrival time comes from the request's ccArrTm
                    // rather than the configured default, with 12:00 when blank.
                    if (ccArrTm.Trim() != "")
                        wsAtm = ccArrTm;
                    else
                        wsAtm = "12:00";
                    wsAfl = "";

                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.PickDateOnly);

                    if (ccDeptTm.Trim() != "")
                        wsDtm = ccDeptTm;
                    else
                        wsDtm = "12:00";



                    wsDfl = "";

                    wsRmty = crRoomType;

                    MySQLStmt = " SELECT * FROM FO_ROOM_TYPE  WHERE  Company_id=@p0 AND  ROOM_TY_ID=@p1";
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(fnTranCommand(cmdTran, MySQLStmt, crCompanyID, wsRmty.Trim()));
                    DataSet datSet = new DataSet();
                    dataAdapter.Fill(datSet);



                    wsRms = crRooms.ToString(); wsAdl = crAdults; vUsrBlkPrv = 10; wsCh1 = crChild1;
                    wsCh2 = crChild2; wsCh3 = crChild3; wsCh4 = 0; wsInf = crInfant; wsRtty = crRateCode;

                    MySQLStmt = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@p0 AND RATE_TY_ID=@p1";
                    SqlDataAdapter dataAdapter1 = new SqlDataAdapter(fnTranCommand(cmdTran, MySQLStmt, crCompanyID, wsRtty.Trim()));
                    DataSet dataSet1 = new DataSet();
                    dataAdapter1.Fill(dataSet1);

                    wsTramt = new decimal(0);
                    wsTramt = Math.Round(crTariffAmt, 2);
                    wsEaamt_f = 0;
                    wsEcam1_f = 0;
                    wsEcam2 = 0;
                    wsEcam3 = 0;
                    wsEcam2_f = 0;
                    wsEcam3_f = 0;
                    wsPcam2 = 0;
                    wsPcam3 = 0;
                    wsPcam1_f = 0;
                    wsPcam2_f = 0;
                    wsPcam3_f = 0;
                    wsPlnAmt = 0;
                    wsPlnAmt_f = 0;

                    GreenwichMeanTime objcltx = new GreenwichMeanTime();

                    #region Create Guest
                    // Same guest step as a new booking, appending to the same comma list of guest
                    // ids.
                    string strCreateGuestResponse = CreateGuest(cmdTran, objcltx).ToString();
                    if (strCreateGuestResponse != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }
                    if (wsStrCGid == "")
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;

                    #endregion

                    /* Reservation */
                    #region Create FO reservation
                    if (CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, objcltx, _CommFun) == false)
                    {
                        throw new Exception("Reservation error");
                    }
                    #endregion

                    #region INSERT GUEST DETAILS
                    // The amendment writes guest details with index 1 but skips the block release
                    // and room-position logging done for new bookings.
                    if (CreateResDetail(1, cmdTran) == false)
                    {
                        throw new Exception("Guest detail creation error");
                    }
                    #endregion
                }

                #region Auto Match and Room Allocation
                /* Autoroom allocating */
                int fnAutoRoomNo = _CommFun.fnAutoRoomNoAllocation(crCompanyID, cmdTran, crHotelCode, crGdsCode);
                // Automatic allocation runs only when fnAutoRoomNoAllocation returns 1 for this
                // company and channel. Only PRESRVNOS carries a value, the reserve number; the
                // other keys are passed empty. Allocation errors are swallowed, so they never
                // change the returned event number.
                if (fnAutoRoomNo == 1)
                {
                    try
                    {
                        Hashtable htAutoRomHT = new Hashtable();
                        htAutoRomHT.Add("PRESRVNOS", wsPmrno);
                        htAutoRomHT.Add("GROUPTAG", "");
                        htAutoRomHT.Add("CHKFLRPREF", "");
                        htAutoRomHT.Add("CHKRMSEQ", "");
                        htAutoRomHT.Add("CHKOPTION", "");
                        htAutoRomHT.Add("FLOORNO", "");
                        htAutoRomHT.Add("FROM_IND", "");

                        string rmAllocRes = _CommFun.fnRmRoomAllocates(htAutoRomHT, crCompanyID, cmdTran, crGdsCode);
                    }
                    catch (Exception)
                    {
                    }

                }
                #endregion

                // Success returns the event number held in wsPmEno.
                return wsPmEno;
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the type, message, inner exceptions and stack trace, so a
                // phrase in an inner exception also matches. Tests run top to bottom and the first
                // match wins. The first five tests and the file-access test are case-sensitive,
                // and the rest compare upper-cased text. For example, a SQL message starting
                // "Timeout expired." matches only the upper-cased test and yields "TIMEOUT
                // EXPIRED".
                clsException objException = new clsException();
                if (ex.ToString().Contains("Block Rooms not available"))
                    crResult = "Block Rooms not available in Travel Agent Block";
                else if (ex.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available";
                else if (ex.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (ex.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if (ex.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (ex.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (ex.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                    crResult = "TIMEOUT EXPIRED";
                else if (ex.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (ex.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else if (ex.ToString().Contains("The process cannot access the file"))
                    crResult = "Reservation Error";
                else
                    crResult = "Reservation Error";

                // The chosen text is wrapped by crError together with notifRq, the token and
                // crTimeSpan. crResult then holds that document's XML instead of the plain
                // message.
                XmlDocument errDoc = objException.crError(notifRq, crResult, crToken, crTimeSpan);
                crResult = errDoc.InnerXml.ToString();
                try
                {
                    // The raw exception message is also written to the database log. A failure to
                    // log is ignored, so the method still returns 0.
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception)
                {
                }
                return 0;
            }
        }

        private SqlCommand fnTranCommand(SqlCommand cmdTran, string sqlText, params object[] values)
        {
            SqlCommand cmd = new SqlCommand(sqlText, cmdTran.Connection, cmdTran.Transaction);
            cmd.CommandTimeout = cmdTran.CommandTimeout;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }
    }
}
