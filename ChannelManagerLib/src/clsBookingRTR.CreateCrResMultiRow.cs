/*
 * Turns one channel-manager booking, held in the class's cr* request fields, into front-office
 * reservation rows on the caller's SqlCommand and transaction, and returns the reservation event
 * number, or 0 on failure. A new booking (MODE "N" or channel mode NEW) and a modify (MODE "A"
 * with channel mode MODIFY) each do the same things in order: reload company settings, match the
 * booking company to a party record, settle the event number, and copy request values into the
 * shared ws* fields. Each then creates the guest, the reserve rows and the guest detail, in that
 * order. The new path also writes a trace record, clears room blocks and writes room-position
 * entries. An exception that reaches the outer handler becomes an XML error in crResult; when
 * neither branch applies, wsPmEno is returned as it stood on entry.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using CommonFunction;
using System.Text;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        #region "Reservation Booking"
        /// <summary>
        /// Of the parameters, the shown code uses MODE, cmdTran, crToken, updRes, dVal and
        /// dtTrfLogTbl; every query runs on cmdTran, so all the work joins whatever connection and
        /// transaction the caller attached to it. The result is the event number in wsPmEno. A
        /// return of 0 comes from the error handler, or from a lookup that found no reservation.
        /// </summary>
        private Int64 CREATECRRES_MultiRow(string MODE, Int32 Indx, SqlCommand cmdTran, Int32 BNo, bool vIsGDS, string cVygId, string crToken, bool updRes, int roomStyCnt, int totRoomStyCnt, int dVal, DataTable dtTrfLogTbl)
        {
            Int32 m = 0;
            decimal amt, trat, tamt;
            string amtstr;
            decimal totamt3, comamt, roomamt2, totroom3, roomamt3, roomvat;
            decimal rateplanamt3, totrateplan3, rateplanamt;
            decimal totamt1, ratecommamt, comvat, totcomm;
            Int16 rptax = 0, rwtax = 0;
            string strSql = "";
            DataTable dtChkIndRec = new DataTable();
            // One helper instance serves the default arrival/departure times, the trace record and
            // room allocation, and it is also handed to CreateFoReserve_multiRow.
            clsCommonData clData = new clsCommonData();
            try
            {
                // m sums adults and the three child counts, and leaves out infants; for example, 2
                // adults, 1 child in the first child field and 0 elsewhere give 3.
                if ((crAdults != 0))
                    m = m + System.Convert.ToInt32(crAdults);
                if ((crChild1 != 0))
                    m = m + crChild1;
                if ((crChild2 != 0))
                    m = m + crChild2;
                if ((crChild3 != 0))
                    m = m + crChild3;

                int rmCookieCnt = 0;
                // Whole nights between arrival and departure: an arrival on the 10th and a
                // departure on the 13th give Days = 3.
                TimeSpan tmNo = crDeparture.Subtract(crArrival);
                Int32 lngNo = tmNo.Days;
                rmCookieCnt = crRooms;
                // One reader variable is reused for each reader query and closed before cmdTran
                // runs its next command, since a connection cannot start another command while a
                // reader is still open on it unless multiple active result sets are enabled.
                SqlDataReader sdrReader = null;

                SqlDataAdapter dap;
                DataSet ds;
                // The condition is true for MODE "N" whatever the channel mode, and for channel
                // mode "new" in any case whatever MODE is, so MODE "A" with NEW also takes this
                // path and gets a fresh reserve number further down.
                if ((MODE == "N" || crChmgrMode.ToUpper() == "NEW"))
                {
                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";
                    cmdTran.CommandText = SQL;
                    fnSetCompanyParam(cmdTran, crCompanyID.Trim());
                    dap = new SqlDataAdapter(cmdTran);
                    ds = new DataSet();
                    dap.Fill(ds);
                    cmdTran.Parameters.Clear();
                    // Only the currency and name-format fields are guarded by the row check. The
                    // reads of Rows[0] below are not guarded, so a company with no row throws
                    // there, and the outer handler reports a generic reservation error.
                    if ((ds.Tables[0].Rows.Count != 0))
                    {
                        CurrencyFormat = ds.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = ds.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(ds.Tables[0].Rows[0]["Val_Decim_Limit"]);
                        DefaultNameInd = Convert.ToInt32(ds.Tables[0].Rows[0]["D_Ind"]);
                    }
                    // Convert.ToString of a DBNull yields an empty string, so a null column skips
                    // this test. MultiLingualInd is only ever set to true here and is never reset
                    // to false.
                    if ((Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != ""))
                    {
                        if ((Convert.ToInt32(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1))
                        {
                            MultiLingualInd = true;
                        }
                    }
                    BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);
                    wsCurid = BaseCurId;
                    // If several rows come back, the loop keeps the last Decim_Nm. With no row,
                    // Decim_Nm keeps whatever value it had before.
                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = '" + BaseCurId.Trim() + "' ";
                    cmdTran.CommandText = SQL;
                    sdrReader = cmdTran.ExecuteReader();
                    while (sdrReader.Read())
                    {
                        Decim_Nm = sdrReader["Decim_Nm"].ToString();
                    }
                    sdrReader.Close();

                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    fnSetCompanyParam(cmdTran, crCompanyID.Trim());

                    // Gend_Ind changes only when the query returns a non-empty value; with no row
                    // or a null, ExecuteScalar gives null, Convert.ToString turns it into an empty
                    // string, and the field keeps its prior value.
                    string strgen = Convert.ToString(cmdTran.ExecuteScalar());
                    if (strgen != "" && strgen != null)
                        Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();

                    // Each flag is overwritten only when its column is not null, because a DBNull
                    // converts to an empty string. W3_IND set here later decides whether the block
                    // queries also filter on R_No.
                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont Where Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    fnSetCompanyParam(cmdTran, crCompanyID.Trim());
                    sdrReader = cmdTran.ExecuteReader();
                    while (sdrReader.Read())
                    {
                        if (sdrReader["JJ_IND"].ToString() != "" && sdrReader["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(sdrReader["JJ_IND"]);
                        if (sdrReader["K2_IND"].ToString() != "")
                            K2_IND = Convert.ToByte(sdrReader["K2_IND"]);
                        if (sdrReader["J2_IND"].ToString() != "")
                            J2_IND = Convert.ToByte(sdrReader["J2_IND"]);
                        if (sdrReader["W3_IND"].ToString() != "")
                            W3_IND = Convert.ToByte(sdrReader["W3_IND"]);
                        if (sdrReader["J1_IND"].ToString() != "")
                            J1_IND = Convert.ToByte(sdrReader["J1_IND"]);
                    }
                    sdrReader.Close();
                    cmdTran.Parameters.Clear();

                    wsRemr1 = crResInst;
                    wsRemr2 = crGstSpReq;
                    int multiSrceInd = 0;
                    // ISNULL maps a null column to 0. When no row matches at all, ExecuteScalar
                    // returns null and Convert.ToInt16 turns it into 0, so the party is then
                    // matched by short name.
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                    cmdTran.CommandText = crSql;
                    fnSetCompanyParam(cmdTran, crCompanyID);
                    multiSrceInd = Convert.ToInt16(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                    // A value of 1 matches the party on its full name; any other value matches it
                    // on the short name.
                    if ((multiSrceInd == 1))
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId" + " AND PARTY_TY_ID='C' AND PARTY_NM=@PartyName";
                    }
                    else
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId" + " AND PARTY_TY_ID='C' AND SHRT_NM=@PartyName";
                    }

                    cmdTran.CommandText = crSql;
                    fnSetCompanyParam(cmdTran, crCompanyID);
                    // A null company name is sent as an empty string, so the query never gets a
                    // null parameter.
                    cmdTran.Parameters.AddWithValue("@PartyName", crResCompany.cmName ?? "");
                    sdrReader = cmdTran.ExecuteReader();
                    DataTable dtTBL = new DataTable();
                    // DataTable.Load reads every row and closes the reader once no further result
                    // set remains, which frees cmdTran for the next command.
                    dtTBL.Load(sdrReader);
                    cmdTran.Parameters.Clear();
                    // With no matching party, the ws* defaults below keep their previous values
                    // rather than being cleared.
                    if (dtTBL.Rows.Count > 0)
                    {
                        wsCnm = dtTBL.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = dtTBL.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = dtTBL.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = dtTBL.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = dtTBL.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = dtTBL.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = dtTBL.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = dtTBL.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = dtTBL.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = dtTBL.Rows[0]["RM_ID"].ToString().Trim();

                        // The salesperson lookup is best-effort. Convert.ToString turns a missing
                        // row into an empty wsSalp, and any exception is swallowed, so the booking
                        // goes on without a salesperson.
                        try
                        {
                            if (crCompanyCode != "")
                            {
                                crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND " +
                                        " A.COMPANY_ID=@CompanyId AND A.C_ID =@CompanyCode AND B.ACTIVE_IND = 1";
                                cmdTran.CommandText = crSql;
                                fnSetCompanyParam(cmdTran, crCompanyID);
                                cmdTran.Parameters.AddWithValue("@CompanyCode", crCompanyCode);
                                wsSalp = System.Convert.ToString(cmdTran.ExecuteScalar());
                                cmdTran.Parameters.Clear();
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;
                    strTravCrsId = crTrvAgentCode;
                    // && binds tighter than ||, so this reads as (MODE "N" and dVal 0) or channel
                    // mode NEW. For example, MODE "N" with dVal 2 and channel mode "new" still
                    // enters, because of the right-hand side.
                    if (MODE == "N" && dVal == 0 || crChmgrMode.ToUpper() == "NEW")
                    {
                        strSql = " SELECT R_NO FROM FO_RESERVE WHERE Company_id=@CompanyId" + " AND  O_NM=@RefNo";
                        cmdTran.CommandText = strSql;
                        fnSetCompanyParam(cmdTran, crCompanyID);
                        cmdTran.Parameters.AddWithValue("@RefNo", wsRefNo.Trim());
                        // When no reservation carries this channel reference yet, a new event
                        // number is generated.
                        wsPmEno = System.Convert.ToInt64(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                        if (wsPmEno == 0)
                            wsPmEno = fnGetNewFOEventNo(cmdTran);
                    }
                    else if ((MODE == "A" && crChmgrMode.ToUpper() == "MODIFY"))
                        wsPmEno = fnGetNewFOEventNo(updRes.ToString(), cmdTran);
                    // The single & gives the same result as && here. For MODE "N" with dVal above
                    // 0, this lookup runs after the block above and its result replaces wsPmEno.
                    // Convert turns a missing row into 0, and this block has no fallback to a new
                    // number.
                    if ((MODE == "N" & dVal > 0))
                    {
                        strSql = " SELECT R_NO FROM FO_RESERVE WHERE Company_id=@CompanyId" + " AND  O_NM=@RefNo";
                        cmdTran.CommandText = strSql;
                        fnSetCompanyParam(cmdTran, crCompanyID);
                        cmdTran.Parameters.AddWithValue("@RefNo", wsRefNo.Trim());
                        wsPmEno = System.Convert.ToInt64(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                    }

                    // "A" is stored as "E" and "N" as itself; any other MODE leaves wsResty
                    // unchanged.
                    if ((MODE == "A"))
                        wsResty = "E";
                    else if ((MODE == "N"))
                        wsResty = MODE;

                    wsCrDR_A = 0;
                    // Only MODE "A" with channel mode NEW draws a new reserve number here;
                    // otherwise this method leaves wsPmrno as it was.
                    if ((MODE == "A" && crChmgrMode.ToUpper() == "NEW"))
                    {
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    }

                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.ddmmyyyy);
                    // The helper returns both default times as one string split on '-': for
                    // example, "14:00-11:00" gives an arrival of "14:00" and a departure of
                    // "11:00". A string with no '-' makes tmvar[1] throw, and the outer handler
                    // reports that as a reservation error.
                    string strArrDeptTime = clData.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);
                    string[] tmvar = strArrDeptTime.Split('-');
                    wsAtm = tmvar[0];
                    wsDtm = tmvar[1];
                    // A blank part falls back to "12:00".
                    if ((wsAtm.Trim() == ""))
                        wsAtm = "12:00";
                    if ((wsDtm.Trim() == ""))
                        wsDtm = "12:00";
                    wsAfl = "";
                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.ddmmyyyy);
                    // The departure time is set again here from ccDeptTm, or "12:00" when that is
                    // blank, so on this path the departure part read from the defaults is always
                    // replaced; only the default arrival time survives.
                    if (ccDeptTm.Trim() != "")
                        wsDtm = ccDeptTm;
                    else
                        wsDtm = "12:00";
                    wsDfl = "";
                    wsRmty = crRoomType;
                    strSql = " SELECT * FROM FO_ROOM_TYPE  WHERE Company_id=@CompanyId" + " AND ROOM_TY_ID=@RoomTypeId";
                    cmdTran.CommandText = strSql;
                    fnSetCompanyParam(cmdTran, crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RoomTypeId", wsRmty.Trim());
                    // The filled DataSet replaces ds, so the company settings row loaded earlier
                    // is no longer reachable through ds.
                    dap = new SqlDataAdapter(cmdTran);
                    ds = new DataSet();
                    dap.Fill(ds);
                    cmdTran.Parameters.Clear();

                    // The room count is stored as text and converted back with Convert.ToInt16 for
                    // the room-position calls, so a count above 32767 would overflow there and end
                    // in the error handler.
                    wsRms = crRooms.ToString();
                    wsAdl = crAdults;
                    vUsrBlkPrv = 10;
                    wsCh1 = crChild1;
                    wsCh2 = crChild2;
                    wsCh3 = crChild3;
                    wsCh4 = 0;
                    wsInf = crInfant;
                    wsRtty = crRateCode;

                    strSql = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId" + " AND RATE_TY_ID=@RateTypeId";
                    cmdTran.CommandText = strSql;
                    fnSetCompanyParam(cmdTran, crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RateTypeId", wsRtty.Trim());
                    dap = new SqlDataAdapter(cmdTran);
                    DataSet ds1 = new DataSet();
                    dap.Fill(ds1);
                    cmdTran.Parameters.Clear();
                    //'*** Variable Initialisation
                    string wsRRt;
                    wsRRt = "";
                    wsTramt = 0;
                    // Math.Round with two digits rounds to even by default: 0.125 becomes 0.12,
                    // while 0.375 becomes 0.38.
                    wsTramt = Math.Round(crTariffAmt, 2);

                    // These amount fields belong to the class, so they are zeroed for every row;
                    // otherwise amounts from an earlier row handled by the same instance would
                    // feed into this reservation.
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

                    GreenwichMeanTime wsGmt = new GreenwichMeanTime();
                    string sGmt = "";
                    string strPNm, resGuest;
                    strPNm = "";
                    // CreateGuest signals failure with a non-empty result. The thrown message
                    // matches none of the texts in the handler, so the caller sees the generic
                    // "Reservation Error".
                    resGuest = CreateGuest(cmdTran, wsGmt).ToString();
                    if (resGuest != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }

                    // wsStrCGid is a field and grows across calls as a comma-separated list: after
                    // two rows it reads "G1,G2" for guest ids G1 and G2.
                    if ((wsStrCGid == ""))
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;

                    // strPNm was just set to empty, so it always ends up equal to wsPGid alone.
                    if ((strPNm == ""))
                        strPNm = strPNm + wsPGid;
                    else
                        strPNm = strPNm + "," + wsPGid;

                    // reserveTyRes is fixed at 0, so the block below always runs and
                    // CreateResDetail always receives 1.
                    Int32 reserveTyRes = 0;
                    if (reserveTyRes == 0)
                    {
                        // The tariff log table and the shared helper go to the reserve-row writer;
                        // a false result aborts the booking with the generic reservation error.
                        if (!CreateFoReserve_multiRow(dtTrfLogTbl, wsRes_Ty, cmdTran, wsGmt, clData))
                        {
                            throw new Exception("Reservation error");
                        }
                        // A failed trace record is logged to the database and then ignored, so it
                        // never stops the booking. A failure of the logging itself is swallowed
                        // too.
                        try
                        {
                            clData.fnSaveTraceRecord(cmdTran, crCompanyID, crHotelCode, crGdsCode, MODE, crConString, crArrival, wsPmrno, wsPmEno, crRoomType, wsRefNo.Trim());
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                ClsDataBaseLog clerlog = new ClsDataBaseLog();
                                clerlog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode,"");
                            }
                            catch (Exception exx)
                            { }
                        }

                        // Room numbers are allocated automatically only when the instance flag is
                        // set and the helper returns 1. Only PRESRVNOS carries a value in the
                        // request table; the returned message is not inspected, and any exception
                        // is swallowed.
                        if (isRoomReAllocate)
                        {
                            int retRoomAuto = clData.fnAutoRoomNoAllocation(crCompanyID, cmdTran, crHotelCode, crGdsCode);
                            if (retRoomAuto == 1)
                            {
                                try
                                {
                                    Hashtable htRoomRefNo = new Hashtable();
                                    htRoomRefNo.Add("PRESRVNOS", wsPmrno);
                                    htRoomRefNo.Add("GROUPTAG", "");
                                    htRoomRefNo.Add("CHKFLRPREF", "");
                                    htRoomRefNo.Add("CHKRMSEQ", "");
                                    htRoomRefNo.Add("CHKOPTION", "");
                                    htRoomRefNo.Add("FLOORNO", "");
                                    htRoomRefNo.Add("FROM_IND", "");
                                    string strmsg = clData.fnRmRoomAllocates(htRoomRefNo, crCompanyID, cmdTran, crGdsCode);
                                }
                                catch (Exception ex)
                                { }
                            }
                        }
                        // Block clean-up runs when either amendment flag is 1. The block reference
                        // is read before the reserve row is updated, because the UPDATE below
                        // nulls those columns.
                        if ((wsRmBlk_Amd == 1 || wsRmChInd == 1))
                        {
                            strSql = "Select BLOCK_ROOM_NO,BLOCK_SNO From Fo_Reserve Where " + "Company_ID = @CompanyId";
                            // With W3_IND set, the lookup is narrowed to this event number as well
                            // as the reserve number; the same rule applies to the UPDATE further
                            // down.
                            if (W3_IND == 1)
                                strSql += " And R_No = " + wsPmEno;
                            strSql += " And Reserve_No = " + wsPmrno;
                            cmdTran.CommandText = strSql;
                            fnSetCompanyParam(cmdTran, crCompanyID);
                            sdrReader = cmdTran.ExecuteReader();
                            DataTable dtRBLK = new DataTable();
                            dtRBLK.Load(sdrReader);
                            cmdTran.Parameters.Clear();
                            if (dtRBLK.Rows.Count != 0)
                            {
                                // DBNull.Value.ToString() is an empty string, so each pair of
                                // tests checks the same thing: both the block room number and the
                                // block serial must be present before anything is deleted.
                                if (dtRBLK.Rows[0]["BLOCK_ROOM_NO"].ToString() != System.DBNull.Value.ToString() && (dtRBLK.Rows[0]["BLOCK_ROOM_NO"].ToString() != "" && (dtRBLK.Rows[0]["BLOCK_SNO"].ToString() != System.DBNull.Value.ToString() && dtRBLK.Rows[0]["BLOCK_SNO"].ToString() != "")))
                                {
                                    // Three steps run in order. Room-position rows with status 'G'
                                    // for the block are deleted, the block columns on the reserve
                                    // row are nulled, and, when wsRmChInd is 1, the block itself
                                    // is set to status 9.
                                    strSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND  STATUS_IND='G' AND  ROOM_RESERVE_NO='" + dtRBLK.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim() + "' " + " AND  REG_BLOCK_NO=" + dtRBLK.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                    cmdTran.CommandText = strSql;
                                    fnSetCompanyParam(cmdTran, crCompanyID);
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                    strSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE  Company_ID = @CompanyId";
                                    if (W3_IND == 1)
                                        strSql += " And R_No = " + wsPmEno;
                                    strSql += " And Reserve_No = " + wsPmrno;
                                    cmdTran.CommandText = strSql;
                                    fnSetCompanyParam(cmdTran, crCompanyID.Trim());
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                    if ((wsRmChInd == 1))
                                    {
                                        strSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9 WHERE COMPANY_ID=@CompanyId AND  BLOCK_SNO=" + dtRBLK.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                        cmdTran.CommandText = strSql;
                                        fnSetCompanyParam(cmdTran, crCompanyID.Trim());
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();
                                    }
                                }
                            }

                        }
                    }
                    // reserveTyRes + 1 is always 1 here, matching the detail index passed on the
                    // modify path.
                    if (!CreateResDetail(reserveTyRes + 1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }
                    // Room positions are written twice over the same dates, count and type, once
                    // with code "010" and once with "011". A false result from either raises
                    // "ROOMS NOT AVAILABLE", which the handler maps to "Rooms Not Available".
                    if ((! fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), System.Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "010", cmdTran, wsGmt)))
                        throw new Exception("ROOMS NOT AVAILABLE");
                    if ((! fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), System.Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "011", cmdTran, wsGmt)))
                        throw new Exception("ROOMS NOT AVAILABLE");
                }
                else if (MODE == "A" && crChmgrMode.ToUpper() == "MODIFY")
                {

                    //'For Modify Reservation
                    int reserveType2 = 0;
                    // The modify path repeats the company, party and field setup of the new path.
                    // It differs in these ways: wsReqTy is 2, the event number is only looked up,
                    // never generated, and the arrival time comes from ccArrTm. There is no trace
                    // record, block clean-up or room-position logging, and the guest detail is
                    // written before room allocation.
                    wsReqTy = 2;
                    string strPrNm1 = "";
                    int strSmkOpt = 0;
                    string strFN = "";
                    string strLN = "";
                    StringBuilder sbGNm = new StringBuilder();

                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";
                    cmdTran.CommandText = SQL;
                    fnSetCompanyParam(cmdTran, crCompanyID.Trim());
                    dap = new SqlDataAdapter(cmdTran);
                    ds = new DataSet();
                    dap.Fill(ds);
                    cmdTran.Parameters.Clear();
                    if ((ds.Tables[0].Rows.Count != 0))
                    {
                        CurrencyFormat = ds.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = ds.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(ds.Tables[0].Rows[0]["Val_Decim_Limit"]);
                        DefaultNameInd = Convert.ToInt32(ds.Tables[0].Rows[0]["D_Ind"]);
                    }
                    if ((Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != ""))
                    {
                        if ((Convert.ToInt32(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1))
                        {
                            MultiLingualInd = true;
                        }
                    }
                    BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);
                    wsCurid = BaseCurId;
                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = '" + BaseCurId.Trim() + "' ";
                    cmdTran.CommandText = SQL;
                    sdrReader = cmdTran.ExecuteReader();
                    while (sdrReader.Read())
                    {
                        Decim_Nm = sdrReader["Decim_Nm"].ToString();
                    }
                    sdrReader.Close();

                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    fnSetCompanyParam(cmdTran, crCompanyID.Trim());

                    string strgen = Convert.ToString(cmdTran.ExecuteScalar());
                    if (strgen != "" && strgen != null)
                        Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();

                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont Where Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    fnSetCompanyParam(cmdTran, crCompanyID.Trim());
                    sdrReader = cmdTran.ExecuteReader();
                    while (sdrReader.Read())
                    {
                        if (sdrReader["JJ_IND"].ToString() != "" && sdrReader["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(sdrReader["JJ_IND"]);
                        if (sdrReader["K2_IND"].ToString() != "")
                            K2_IND = Convert.ToByte(sdrReader["K2_IND"]);
                        if (sdrReader["J2_IND"].ToString() != "")
                            J2_IND = Convert.ToByte(sdrReader["J2_IND"]);
                        if (sdrReader["W3_IND"].ToString() != "")
                            W3_IND = Convert.ToByte(sdrReader["W3_IND"]);
                        if (sdrReader["J1_IND"].ToString() != "")
                            J1_IND = Convert.ToByte(sdrReader["J1_IND"]);
                    }
                    sdrReader.Close();
                    cmdTran.Parameters.Clear();

                    wsRemr1 = crResInst;
                    wsRemr2 = crGstSpReq;
                    int multiSrceInd = 0;
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                    cmdTran.CommandText = crSql;
                    fnSetCompanyParam(cmdTran, crCompanyID);
                    multiSrceInd = Convert.ToInt16(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                    if ((multiSrceInd == 1))
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId" + " AND PARTY_TY_ID='C' AND PARTY_NM=@PartyName";
                    }
                    else
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId" + " AND PARTY_TY_ID='C' AND SHRT_NM=@PartyName";
                    }

                    cmdTran.CommandText = crSql;
                    fnSetCompanyParam(cmdTran, crCompanyID);
                    cmdTran.Parameters.AddWithValue("@PartyName", crResCompany.cmName ?? "");
                    sdrReader = cmdTran.ExecuteReader();
                    DataTable dtTBL = new DataTable();
                    dtTBL.Load(sdrReader);
                    cmdTran.Parameters.Clear();
                    if (dtTBL.Rows.Count > 0)
                    {
                        wsCnm = dtTBL.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = dtTBL.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = dtTBL.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = dtTBL.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = dtTBL.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = dtTBL.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = dtTBL.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = dtTBL.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = dtTBL.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = dtTBL.Rows[0]["RM_ID"].ToString().Trim();

                        try
                        {
                            if (crCompanyCode != "")
                            {
                                crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND " +
                                        " A.COMPANY_ID=@CompanyId AND A.C_ID =@CompanyCode AND B.ACTIVE_IND = 1";
                                cmdTran.CommandText = crSql;
                                fnSetCompanyParam(cmdTran, crCompanyID);
                                cmdTran.Parameters.AddWithValue("@CompanyCode", crCompanyCode);
                                wsSalp = System.Convert.ToString(cmdTran.ExecuteScalar());
                                cmdTran.Parameters.Clear();
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;
                    strTravCrsId = crTrvAgentCode;
                    // On this path the channel mode is always MODIFY, so the lookup always runs;
                    // when no reservation carries the reference, wsPmEno becomes 0.
                    if (MODE == "N" && dVal == 0 || crChmgrMode.ToUpper() == "MODIFY")
                    {
                        strSql = " SELECT R_NO FROM FO_RESERVE WHERE Company_id=@CompanyId" + " AND  O_NM=@RefNo";
                        cmdTran.CommandText = strSql;
                        fnSetCompanyParam(cmdTran, crCompanyID);
                        cmdTran.Parameters.AddWithValue("@RefNo", wsRefNo.Trim());
                        wsPmEno = System.Convert.ToInt64(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                    }

                    // MODE is always "A" on this path, so wsResty is set to "E".
                    if ((MODE == "A"))
                        wsResty = "E";
                    else if ((MODE == "N"))
                        wsResty = MODE;

                    wsCrDR_A = 0;

                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.ddmmyyyy);
                    // The arrival time comes from the request here, not from the company defaults,
                    // and falls back to "12:00" when blank.
                    if (ccArrTm.Trim() != "")
                        wsAtm = ccArrTm;
                    else
                        wsAtm = "12:00";
                    wsAfl = "";
                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.ddmmyyyy);
                    if (ccDeptTm.Trim() != "")
                        wsDtm = ccDeptTm;
                    else
                        wsDtm = "12:00";
                    wsDfl = "";
                    wsRmty = crRoomType;
                    strSql = " SELECT * FROM FO_ROOM_TYPE  WHERE Company_id=@CompanyId" + " AND ROOM_TY_ID=@RoomTypeId";
                    cmdTran.CommandText = strSql;
                    fnSetCompanyParam(cmdTran, crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RoomTypeId", wsRmty.Trim());
                    dap = new SqlDataAdapter(cmdTran);
                    ds = new DataSet();
                    dap.Fill(ds);
                    cmdTran.Parameters.Clear();
                    wsRms = crRooms.ToString();
                    wsAdl = crAdults;
                    vUsrBlkPrv = 10;
                    wsCh1 = crChild1;
                    wsCh2 = crChild2;
                    wsCh3 = crChild3;
                    wsCh4 = 0;
                    wsInf = crInfant;
                    wsRtty = crRateCode;

                    strSql = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId" + " AND RATE_TY_ID=@RateTypeId";
                    cmdTran.CommandText = strSql;
                    fnSetCompanyParam(cmdTran, crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RateTypeId", wsRtty.Trim());
                    dap = new SqlDataAdapter(cmdTran);
                    DataSet ds1 = new DataSet();
                    dap.Fill(ds1);
                    cmdTran.Parameters.Clear();
                    //'*** Variable Initialisation
                    string wsRRt;
                    wsRRt = "";
                    wsTramt = 0;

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

                    GreenwichMeanTime wsGmt = new GreenwichMeanTime();
                    string sGmt = "";
                    string strPNm, resGuest;
                    strPNm = "";
                    resGuest = CreateGuest(cmdTran, wsGmt).ToString();
                    if (resGuest != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }

                    if ((wsStrCGid == ""))
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;

                    if ((strPNm == ""))
                        strPNm = strPNm + wsPGid;
                    else
                        strPNm = strPNm + "," + wsPGid;
                    // The reserve rows are written with the same tariff log table and helper as a
                    // new booking; a false result ends in the generic reservation error.
                    if (!CreateFoReserve_multiRow(dtTrfLogTbl, wsRes_Ty, cmdTran, wsGmt, clData))
                    {
                        throw new Exception("Reservation error");
                    }
                    // The guest detail must be written after the reserve rows, since it is created
                    // for the reservation just written.
                    if (!CreateResDetail(1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }

                    // Allocation on this path runs after the guest detail is written, and like the
                    // new path it ignores the returned message and any exception.
                    if (isRoomReAllocate)
                    {
                        int retRoomAuto = clData.fnAutoRoomNoAllocation(crCompanyID, cmdTran, crHotelCode, crGdsCode);
                        if (retRoomAuto == 1)
                        {
                            try
                            {
                                Hashtable htRoomRefNo = new Hashtable();
                                htRoomRefNo.Add("PRESRVNOS", wsPmrno);
                                htRoomRefNo.Add("GROUPTAG", "");
                                htRoomRefNo.Add("CHKFLRPREF", "");
                                htRoomRefNo.Add("CHKRMSEQ", "");
                                htRoomRefNo.Add("CHKOPTION", "");
                                htRoomRefNo.Add("FLOORNO", "");
                                htRoomRefNo.Add("FROM_IND", "");
                                string strmsg = clData.fnRmRoomAllocates(htRoomRefNo, crCompanyID, cmdTran, crGdsCode);
                            }
                            catch (Exception ex)
                            { }
                        }
                    }
                }
                if ((crResGuest.Length > 0))
                {
                }

                string msgString = string.Empty;

                // On success the caller gets wsPmEno. On the modify path this can be 0 when the
                // lookup found nothing, the same value the handler returns on failure.
                return wsPmEno;
            }
            catch (Exception ex)
            {
                clsException cle = new clsException();
                // ex.ToString() holds the exception type, message, stack trace and inner
                // exceptions, so a matching text anywhere in them counts. The tests run in order
                // and the first match wins. The upper-cased tests ignore case, so a message
                // containing "deadlocked on lock resources" yields "DEADLOCKED ON LOCK RESOURCES".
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
                // crResult ends up holding the XML error built from the request, the chosen text,
                // the token and the time span, not the short text chosen above.
                XmlDocument xDoc = cle.crError(notifRq, crResult, crToken, crTimeSpan);
                crResult = xDoc.InnerXml.ToString();
                try
                {
                    // The raw exception message is logged to the database as well; a logging
                    // failure is swallowed so the error XML is still returned.
                    ClsDataBaseLog clerlog = new ClsDataBaseLog();
                    clerlog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception exx)
                { }

                // Returning 0 is the failure signal. This method does not roll back or commit the
                // transaction on cmdTran itself.
                return 0;
            }


        }

        private void fnSetCompanyParam(SqlCommand cmd, string companyId)
        {
            cmd.Parameters.Clear();
            // A null company id is sent as an empty string, so @CompanyId is never a null
            // parameter.
            cmd.Parameters.AddWithValue("@CompanyId", companyId ?? "");
        }

        #endregion
    }
}
