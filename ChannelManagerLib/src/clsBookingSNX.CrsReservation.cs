/*
 * Creates or amends one room stay of a channel booking in the property system, using cr* input
 * fields and ws* working fields on the class. Every query and write goes through the caller's
 * cmdTran, so all steps share its connection and any transaction on it. Mode "N" loads company
 * settings and picks the currency. It then matches the booking company to a party, assigns event
 * and reserve numbers, and creates the guest and reservation. Trace, room allocation, routing,
 * block release, detail and room-position steps follow. Mode "A" repeats the settings, guest,
 * reservation and detail steps and keeps the reserve number already held. Success returns wsPmEno;
 * any exception leaves an XML error in crResult and returns 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CommonFunction;
using System.Xml;
using System.Xml.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Collections.Generic;
using WinMail;
using System.Collections;
using EncryptDecypt;
using wsInit;


namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {
         /// <summary>
         /// MODE "N" builds a new stay and "A" amends one. dVal is this stay's zero-based position
         /// among totRoomStyCnt stays and decides whether a new event number is drawn. BNo replaces
         /// VBLKNO only for travel agent bookings. dtTrfLogTbl goes straight to CreateFoReserve,
         /// and crToken is used only to build the error XML.
         /// </summary>
         private long CREATECRRES(string MODE, int Indx, SqlCommand cmdTran, int BNo, Boolean vIsGDS, string cVygId, string crToken, Boolean updRes, int roomStyCnt, int totRoomStyCnt, int dVal, DataTable dtTrfLogTbl)
        {
            
            int intPax = 0;
            Decimal s = 0;
            Decimal v = 0;
            Decimal a = 0, TotDisAmt = 0, TotTarAmt = 0, TotAftDisTarAmt = 0, TotTaxAmt = 0;
            String flnk;
            Decimal analAmt = 0, wsTrf = 0, vamt = 0, analNetAmt = 0, wsTTt = 0, wsDTtt = 0;
            String BaseAmtType = string.Empty, anPtrno = string.Empty, anItmid = string.Empty;

            Decimal wsTot_remr = 0, wsBtot_Ant = 0, wsBTot_f = 0, wsEtot_Ant = 0, wsPrstot_Ant = 0, wsBTot = 0, wsTot = 0, wsAttot = 0, wsAt_remr = 0, wsRtot = 0, wsPrctot = 0;

            Int16 wsC_ID = 0, wsq4_ind = 0;


            DataTable dtDBTable = new DataTable(), dtSChrgClsRslt = new DataTable();

            try
            {
                // One helper instance serves the whole call: default times, trace record, auto
                // room allocation, routing, and it is handed to CreateFoReserve.
                clsCommonData clscomm = new clsCommonData();

                #region validations

               
                
                intPax = 0;


                if (crCrsNo == 0 || crCrsNo.ToString() == "")
                {

                }

                if (MODE == "N")
                {

                }
                else if (MODE == "A")
                {

                }

               
                if (crCompanyCode == "")
                {
                }

                if (crTrvAgentCode == "")
                {
                }

                if (crGroupCode == "")
                {
                }


                // intPax adds up adults and the first three child counts for this room stay. Infants
                // are not counted. For example, 2 adults, 1 child1 and 0 others give intPax = 3.
                if (crAdults != 0)
                    intPax = intPax + Convert.ToInt32(crAdults);

                if (crChild1 != 0)
                    intPax = intPax + crChild1;

                if (crChild2 != 0)
                    intPax = intPax + crChild2;

                if (crChild3 != 0)
                    intPax = intPax + crChild3;


                #endregion


                #region wsNoRoom
               
                // TimeSpan.Days truncates partial days, so arrival on the 10th at 14:00 and
                // departure on the 13th at 12:00 gives 2 days 22 hours and wsNoOfDays = 2.
                int wsNoOfDays = 0;
                int wsNoRoom = 0;
                TimeSpan ts = crDeparture.Subtract(crArrival);
                    wsNoOfDays = ts.Days;

                    wsNoRoom = crRooms;
                
                #endregion

                // VBLKNO keeps its earlier value unless TrvAgentInd is 1 and BNo is positive.
                if (TrvAgentInd == 1 && BNo > 0) VBLKNO = BNo;

                // dr is reused for several readers. Each must be closed before cmdTran runs its
                // next statement, because an open reader blocks other commands on the same
                // connection.
                SqlDataReader dr = null;
                GreenwichMeanTime clsGTime;
                if (MODE == "N")
                {

                    #region <LOAD PMS COMPANY>

                    // Company-wide settings are read first because later steps use the currency,
                    // decimal and date format values they set.
                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());

                    // The adapter runs through cmdTran itself, so this read uses the same
                    // connection as the writes that follow.
                    SqlDataAdapter SDA = new SqlDataAdapter(cmdTran);
                    System.Data.DataSet DSet = new System.Data.DataSet();

                    SDA.Fill(DSet);
                    // Parameters are cleared after each statement so the next reuse of cmdTran
                    // does not carry a leftover @CompanyId or other value.
                    cmdTran.Parameters.Clear();

                    // Format fields are copied only when the company row exists; otherwise they
                    // keep values from an earlier call on this instance.
                    if (DSet.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = DSet.Tables[0].Rows[0]["Currency_Format"].ToString();

                        CurrencyDeLimit = DSet.Tables[0].Rows[0]["Currency_DeLimit"].ToString();

                        CurrencyDecLength = Convert.ToInt32(DSet.Tables[0].Rows[0]["Val_Decim_Limit"]);

                        DefaultNameInd = Convert.ToInt32(DSet.Tables[0].Rows[0]["D_Ind"]);
                    }

                    // MultiLingualInd is only ever set to true here, never reset, so a true from
                    // an earlier call on the same instance stays true.
                    if (Convert.ToString(DSet.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && Convert.ToString(DSet.Tables[0].Rows[0]["Multi_ln_Ind"]) != "")
                    {
                        if (Convert.ToInt32(DSet.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                        {
                            MultiLingualInd = true;
                        }
                    }


                    BaseCurId = DSet.Tables[0].Rows[0]["Base_Currency_ID"].ToString();

                    DefaultDtFormat = Convert.ToInt32(DSet.Tables[0].Rows[0]["Def_Dt_Format"]);

                    // An empty incoming currency always means the base currency. Otherwise the
                    // channel's GDS_CURRENCY_IND decides: 1 keeps crCurrency, and anything else
                    // uses BaseCurId. For example, crCurrency "B" with base "A" gives "B" only
                    // when the flag is 1.
                    if (crCurrency == null || crCurrency == "")
                        wsCurid = BaseCurId;
                    else
                    {
                        try
                        {
                            SQL = "SELECT ISNULL(GDS_CURRENCY_IND,0) AS GDS_CURRENCY_IND FROM YYINTM0101 WHERE COMPANY_ID=@CompanyId AND CM_ID=@CmId";

                            cmdTran.CommandText = SQL;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                            cmdTran.Parameters.AddWithValue("@CmId", crGdsCode ?? "");

                            // With no matching row, ExecuteScalar returns null and Convert.ToInt16
                            // turns it into 0, which selects the base currency; ISNULL in the
                            // query covers a NULL column the same way.
                            Int16 GDS_CURRENCY_IND = Convert.ToInt16(cmdTran.ExecuteScalar());
                            cmdTran.Parameters.Clear();

                            if (GDS_CURRENCY_IND == 1)
                                wsCurid = crCurrency;
                            else
                                wsCurid = BaseCurId;
                        }
                        catch (Exception ex)
                        {
                            cmdTran.Parameters.Clear();
                            wsCurid = BaseCurId;
                        }
                    }



                    if (BaseCurId != crCurrency)
                    {
                    }

                    // Decim_Nm comes from the base currency, not from wsCurid, and if several rows
                    // return, the last one read wins.
                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = @CurrencyId ";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CurrencyId", BaseCurId.Trim());

                    dr = cmdTran.ExecuteReader();

                    while (dr.Read())
                    {
                        Decim_Nm = dr["Decim_Nm"].ToString();
                    }

                    dr.Close();
                    cmdTran.Parameters.Clear();

                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());

                    // Convert.ToString gives an empty string for both a missing row and a NULL
                    // value, so Gend_Ind keeps its previous value in those cases. The second
                    // ExecuteScalar fetches the same value again for conversion.
                    string GI = Convert.ToString(cmdTran.ExecuteScalar());

                    if (GI != "" && GI != null)
                        Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();

                    // A NULL column reads as "" through ToString, so each flag keeps its earlier
                    // value when NULL. Z3_IND is wrapped in ISNULL and always converts, so
                    // TARFIXIND becomes 0 when it is NULL.
                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND,ISNULL(Z3_IND,0) AS Z3_IND From Fo_Cont Where Company_ID = @CompanyId";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());

                    dr = cmdTran.ExecuteReader();

                    while (dr.Read())
                    {
                        if (dr["JJ_IND"].ToString() != "" && dr["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(dr["JJ_IND"]);
                        if (dr["K2_IND"].ToString() != "")
                            K2_IND = Convert.ToByte(dr["K2_IND"]);
                        if (dr["J2_IND"].ToString() != "")
                            J2_IND = Convert.ToByte(dr["J2_IND"]);
                        if (dr["W3_IND"].ToString() != "")
                            W3_IND = Convert.ToByte(dr["W3_IND"]);
                        if (dr["J1_IND"].ToString() != "")
                            J1_IND = Convert.ToByte(dr["J1_IND"]);
                        TARFIXIND = Convert.ToInt16(dr["Z3_IND"]);
                    }

                    dr.Close();
                    cmdTran.Parameters.Clear();
                    #endregion END <LOAD PMS COMPANY>

                    // In new mode, remarks default to empty strings when the booking sends none.
                    if (crResInst != null)
                        wsRemr1 = crResInst;
                    else
                        wsRemr1 = "";

                    if (crGstSpReq != null)
                        wsRemr2 = crGstSpReq;
                    else
                        wsRemr2 = "";


                    int vFindAIA=0;

                    // N1_IND decides how the booking company is matched to a party: 1 compares the
                    // full PARTY_NM, and 0 (also when no row exists, since a null scalar converts
                    // to 0) compares SHRT_NM.
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";

                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);

                    vFindAIA = Convert.ToInt16(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();

                    if (vFindAIA == 1)
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyNm";
                    else
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyNm";

                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    // A null company name is sent as "", which matches only a party with an empty
                    // name or short name.
                    cmdTran.Parameters.AddWithValue("@PartyNm", crResCompany.cmName ?? "");

                    SqlDataReader dr1 = cmdTran.ExecuteReader();
                    DataTable drt = new DataTable();

                    drt.Load(dr1);
                    cmdTran.Parameters.Clear();
                    // Only when a party matches are crCompanyCode and the segment, source,
                    // payment, guest type, channel and mode fields replaced. Otherwise they keep
                    // their earlier values.
                    if (drt.Rows.Count > 0)
                    {

                        wsCnm = drt.Rows[0]["PARTY_NM"].ToString().Trim();
                        // crCompanyCode is overwritten with PARTY_ID, so from here on it holds the
                        // party id; routing uses it later as the billing party.
                        crCompanyCode = drt.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = drt.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = drt.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = drt.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = drt.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = drt.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = drt.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = drt.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = drt.Rows[0]["RM_ID"].ToString().Trim();

                        #region FIND SAlePerson


                        // Sales person lookup failures are swallowed. When no active sales
                        // employee is linked, the null scalar becomes "" in wsSalp.
                        try
                        {

                            if (crCompanyCode != "")
                            {
                                crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND  A.COMPANY_ID=@CompanyId AND A.C_ID =@CompanyCode AND B.ACTIVE_IND = 1";

                                cmdTran.CommandText = crSql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                cmdTran.Parameters.AddWithValue("@CompanyCode", crCompanyCode);

                                wsSalp = Convert.ToString(cmdTran.ExecuteScalar());
                                cmdTran.Parameters.Clear();
                            }

                        }
                        catch (Exception ex)
                        {

                        }

                        #endregion


                    }

                    // A missing voucher number is stored as an empty string in new mode.
                    if (crVouchNo != null)
                        wsvoucherNo = crVouchNo;
                    else
                        wsvoucherNo = "";
                    
                    // wsRefNo holds the channel reservation id. It is the key used to find the
                    // event number already given to an earlier stay of the same booking, and it is
                    // written to the trace record.
                    wsRefNo = criHResId;

                    strTravCrsId = crTrvAgentCode;


                    // The first stay of a booking (dVal 0) draws a fresh event number.
                    if (MODE == "N" && dVal == 0)
                        wsPmEno = fnGetNewFOEventNo(cmdTran);
                    else if (MODE == "A")
                        wsPmEno = fnGetNewFOEventNo(updRes.ToString(), cmdTran);



                    // Later stays reuse the R_NO already stored for this reference. With three
                    // stays (dVal 0, 1, 2), stays 1 and 2 pick up the number given to stay 0, so
                    // stays must be processed in order on the same cmdTran. If no row is found,
                    // the null scalar converts to 0.
                    if (MODE == "N" && dVal > 0)
                    {
                        string SqlStr_RNo = " SELECT R_NO FROM FO_RESERVE WHERE Company_id=@CompanyId" +
                              " AND  O_NM=@RefNo";
                                                
                        cmdTran.CommandText = SqlStr_RNo;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                        cmdTran.Parameters.AddWithValue("@RefNo", wsRefNo.Trim());
                        wsPmEno = Convert.ToInt64(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                    }


                    // wsResty becomes "N" in this branch, so the reserve-number check below takes
                    // one of its "new number" paths.
                    if (MODE == "A")
                        wsResty = "E";
                    else if (MODE == "N")
                        wsResty = MODE;


                    wsCrDR_A = 0;

                    // A new reserve number is drawn when the request type is new, or when it is an
                    // edit treated as a new reservation. The "E" case assigns nothing and keeps
                    // the current wsPmrno.
                    if (wsReqTy == (int)clsCommonData.wResType.eResNew)
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "N")
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                    {
                    }

                    #region Header


                    // Dates are stored as dd-mm-yyyy text. The default times come from the helper
                    // as "arrival-departure" text split on '-'. Without a '-', index 1 throws and
                    // the outer handler reports "Reservation Error".
                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.dd_mm_yyyy);
                    string vChkArrDefTme = clscomm.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);
                    String[] aryArrDefTme = vChkArrDefTme.Split('-');
                    wsAtm = aryArrDefTme[0];
                    wsDtm = aryArrDefTme[1];

                    // A blank default time falls back to "12:00".
                    if (wsAtm.Trim() == "")
                        wsAtm = "12:00";
                    if (wsDtm.Trim() == "")
                        wsDtm = "12:00";


                    wsAfl = "";
                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.dd_mm_yyyy);
                    // The departure time sent by the channel overrides the default just loaded,
                    // while the arrival time keeps the default in new mode. A null ccDeptTm throws
                    // on Trim.
                    if (ccDeptTm.Trim() != "")
                        wsDtm = ccDeptTm;
                    else
                        wsDtm = "12:00";
                    wsDfl = "";

                    wsRmty = crRoomType;

                    string sqlQry = " SELECT * FROM FO_ROOM_TYPE  WHERE COMPANY_ID=@CompanyId AND  ROOM_TY_ID=@RoomTyId";
                    cmdTran.CommandText = sqlQry;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RoomTyId", wsRmty.Trim());

                    SqlDataAdapter SDA2 = new SqlDataAdapter(cmdTran);
                    System.Data.DataSet DSet2 = new System.Data.DataSet();

                    SDA2.Fill(DSet2);
                    cmdTran.Parameters.Clear();

                    if (DSet2 == null || DSet2.Tables[0].Rows.Count == 0)
                    {

                    }

                    // Stay counts move into the working fields. wsCh4 is always 0 because the
                    // booking supplies only three child counts, and vUsrBlkPrv is always set to
                    // 10.
                    wsRms = crRooms.ToString();
                    wsAdl = crAdults;
                    vUsrBlkPrv = 10;
                    wsCh1 = crChild1;
                    wsCh2 = crChild2;
                    wsCh3 = crChild3;
                    wsCh4 = 0;
                    wsInf = crInfant;
                    wsRtty = crRateCode;

                    sqlQry = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateTyId";
                    cmdTran.CommandText = sqlQry;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RateTyId", wsRtty.Trim());

                    SqlDataAdapter SDA3 = new SqlDataAdapter(cmdTran);
                    System.Data.DataSet DSet3 = new System.Data.DataSet();

                    SDA3.Fill(DSet3);
                    cmdTran.Parameters.Clear();

                    if (DSet3 == null || DSet3.Tables[0].Rows.Count == 0)
                    {

                    }

                    string TarAmtToCompute = "";

                    wsTramt = 0;
                    // Math.Round with two places rounds halves to even, so 100.125 becomes 100.12
                    // and 100.375 becomes 100.38.
                    wsTramt = Math.Round(crTariffAmt, 2);
                                        
                    // Extra-person and plan amounts are reset to zero for every stay so amounts
                    // from a previous stay on this instance do not carry over.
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
                    
                    clsGTime = new GreenwichMeanTime();

                    string crt_GIDs = "";


                    // CreateGuest signals success with a result whose text is empty. Any other
                    // text aborts the whole stay through the outer handler.
                    string rtnCGId = CreateGuest(cmdTran, clsGTime).ToString();
                                        
                    if (rtnCGId != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }

                    // wsStrCGid builds a comma-separated list of guest ids across calls: "" then
                    // guest 501 gives "501", and a later 502 gives "501,502".
                    if (wsStrCGid == "")
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;

                    // crt_GIDs starts empty on each call, so it only ever holds the single wsPGid
                    // created here.
                    if (crt_GIDs == "")
                        crt_GIDs = crt_GIDs + wsPGid;
                    else
                        crt_GIDs = crt_GIDs + "," + wsPGid;
                  

                    // vTypArrCnt is 0, so the reservation block below always runs and
                    // CreateResDetail receives 1.
                    int vTypArrCnt = 0;

                    #endregion

                    if (vTypArrCnt == 0)
                    {

                        // A false return from CreateFoReserve becomes an exception, which ends up
                        // as "Reservation Error" in crResult.
                        if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, clsGTime, clscomm))
                        {
                            throw new Exception("Reservation error");
                        }

                        #region TraceRecord

                        // Failure to save the trace record does not stop the booking: the message
                        // is written to the database log, and a logging failure is ignored too.
                        try
                        {
                            clscomm.fnSaveTraceRecord(cmdTran, crCompanyID, crHotelCode, crGdsCode,
                                                   MODE, crConString, crArrival, wsPmrno, wsPmEno, crRoomType, wsRefNo.Trim());
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                ClsDataBaseLog DBLog = new ClsDataBaseLog();
                                DBLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null,null);
                            }
                            catch (Exception ex1)
                            { }

                        }
                        #endregion



                        // Rooms are assigned automatically only when the helper returns 1. Only
                        // the reserve number is passed, the other criteria are blank, and the
                        // outcome and any error are ignored.
                        int vAutoRoomAlocInd = clscomm.fnAutoRoomNoAllocation(crCompanyID, cmdTran, crHotelCode, crGdsCode);
                        if (vAutoRoomAlocInd == 1)
                        {
                            try
                            {
                                Hashtable paramCol1 = new Hashtable();
                                paramCol1.Add("PRESRVNOS", wsPmrno);
                                paramCol1.Add("GROUPTAG", "");
                                paramCol1.Add("CHKFLRPREF", "");
                                paramCol1.Add("CHKRMSEQ", "");
                                paramCol1.Add("CHKOPTION", "");
                                paramCol1.Add("FLOORNO", "");
                                paramCol1.Add("FROM_IND", "");
                                string rtnchkin1 = clscomm.fnRmRoomAllocates(paramCol1, crCompanyID, cmdTran, crGdsCode);
                            }
                            catch (Exception ex)
                            { }
                        }
                        //create route 
                        try
                        {
                            Routing ObjRoutObj = new Routing();
                            List<Splits> SplitsList = new List<Splits>();
                            Splits objSplits = new Splits();

                            objSplits.Split = "1";
                            objSplits.Add1 = "";
                            objSplits.Add2 = "";
                            objSplits.Add3 = "";
                            objSplits.Add4 = "";
                            objSplits.Bill_Name = vGstNm;
                            objSplits.Extensions = "";
                            objSplits.GID = wsPGid.ToString();
                            objSplits.Guest_Sno = "1";
                            objSplits.PartyId = crCompanyCode;
                            objSplits.PostCd = "";
                            objSplits.RoomNo = "";
                            objSplits.Settlement = "1";
                            objSplits.SrcId = "";
                            objSplits.Trv_Agent = "";
                            objSplits.Type = "G";
                            objSplits.UserId = crUser;
                            objSplits.FirstName = wsGfnm;
                            objSplits.LastName = wsGlnm;
                            objSplits.Title = wsGtit;
                            // The split dates use dd-MM-yyyy while the route dates use yyyy-MM-dd.
                            // '-' is a literal in .NET format strings, so the output does not
                            // depend on culture separators.
                            objSplits.ArrivalDt = crArrival.ToString("dd-MM-yyyy");
                            objSplits.DepartureDt = crDeparture.ToString("dd-MM-yyyy");

                            SplitsList.Add(objSplits);

                            List<Route> Routelist = new List<Route>();
                            Route Routobj = new Route();

                            Routobj.Assign_To = "1";
                            Routobj.End_Dt = crDeparture.ToString("yyyy-MM-dd");
                            Routobj.Entire_Stay = "1";
                            Routobj.GroupId = "";
                            Routobj.ixSplitToNo = "";
                            Routobj.ixSplitTax = "";
                            Routobj.Percentage = "";
                            Routobj.Revenue = "";
                            Routobj.Start_Dt = crArrival.ToString("yyyy-MM-dd");
                            Routobj.Type = "S";

                            Routelist.Add(Routobj);

                            ObjRoutObj.Split = SplitsList;
                            ObjRoutObj.Route = Routelist;
                            clscomm.fnCreateRouting(ObjRoutObj, cmdTran, crCompanyID, wsPmrno, wsPmEno.ToString());
                         }
                        catch (Exception ex)
                        { }



                        // Block cleanup runs only for a block amendment or room change. It reads
                        // the block reference stored on this reservation, with wsPmEno and wsPmrno
                        // appended as numbers and R_No matched only when W3_IND is 1.
                        if (wsRmBlk_Amd == 1 || wsRmChInd == 1)
                        {
                            sqlQry = "Select BLOCK_ROOM_NO,BLOCK_SNO From Fo_Reserve Where Company_ID = @CompanyId";

                            if (W3_IND == 1)
                                sqlQry = sqlQry + " And R_No = " + wsPmEno;

                            sqlQry = sqlQry + " And Reserve_No = " + wsPmrno;

                            cmdTran.CommandText = sqlQry;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);

                            SqlDataReader SQLDC = cmdTran.ExecuteReader();



                            DataTable dtBlock = new DataTable();
                            dtBlock.Load(SQLDC);
                            cmdTran.Parameters.Clear();

                            if (dtBlock.Rows.Count != 0)
                            {
                                // DBNull.Value.ToString() is "", so each pair of tests is one
                                // emptiness check. Cleanup runs only when both the block room
                                // number and the block serial are present.
                                if (dtBlock.Rows[0]["BLOCK_ROOM_NO"].ToString() != DBNull.Value.ToString() && dtBlock.Rows[0]["BLOCK_ROOM_NO"].ToString() != "" && (dtBlock.Rows[0]["BLOCK_SNO"].ToString() != DBNull.Value.ToString() && dtBlock.Rows[0]["BLOCK_SNO"].ToString() != ""))
                                {
                                    // The order matters: the 'G' room-position rows for the block
                                    // are deleted first, then the reservation's block columns are
                                    // cleared. On a room change, the block itself is also set to
                                    // status 9.
                                    sqlQry = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND  STATUS_IND='G' AND  ROOM_RESERVE_NO=@BlockRoomNo AND  REG_BLOCK_NO=@BlockSno";

                                    cmdTran.CommandText = sqlQry;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                    cmdTran.Parameters.AddWithValue("@BlockRoomNo", dtBlock.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim());
                                    cmdTran.Parameters.AddWithValue("@BlockSno", dtBlock.Rows[0]["BLOCK_SNO"]);

                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();

                                    sqlQry = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE  Company_ID = @CompanyId";

                                    if (W3_IND == 1)
                                        sqlQry = sqlQry + " And R_No = " + wsPmEno;

                                    sqlQry = sqlQry + " And Reserve_No = " + wsPmrno;

                                    cmdTran.CommandText = sqlQry;
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());

                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();

                                    if (wsRmChInd == 1)
                                    {
                                        sqlQry = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9 WHERE COMPANY_ID=@CompanyId AND  BLOCK_SNO=@BlockSno";

                                        cmdTran.CommandText = sqlQry;
                                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                        cmdTran.Parameters.AddWithValue("@BlockSno", dtBlock.Rows[0]["BLOCK_SNO"]);

                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();
                                    }
                                }
                            }
                        }
                    }

                    // Detail rows are written after the reservation header, in both new-stay
                    // sub-cases.
                    if (!CreateResDetail(vTypArrCnt + 1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }

                    // Room inventory is logged twice for the same rooms and dates, with codes
                    // "010" and "011". A false from either throws "ROOMS NOT AVAILABLE", which the
                    // handler turns into "Rooms Not Available". Convert.ToInt16 of wsRms throws if
                    // the room count exceeds 32767.
                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "010", cmdTran, clsGTime))
                        throw new Exception("ROOMS NOT AVAILABLE");
                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "011", cmdTran, clsGTime))
                        throw new Exception("ROOMS NOT AVAILABLE");
                }
                else if (MODE == "A")
                {

                    #region <Load PMS COMPANY>
                    
                    // Amend mode forces an edit request, so no new reserve number is drawn and the
                    // existing wsPmrno is amended.
                    wsReqTy = (int)clsCommonData.wResType.eResEdit;
                    
                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());

                    SqlDataAdapter SDA = new SqlDataAdapter(cmdTran);
                    System.Data.DataSet DSet = new System.Data.DataSet();

                    SDA.Fill(DSet);
                    cmdTran.Parameters.Clear();

                    if (DSet.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = DSet.Tables[0].Rows[0]["Currency_Format"].ToString();

                        CurrencyDeLimit = DSet.Tables[0].Rows[0]["Currency_DeLimit"].ToString();

                        CurrencyDecLength = Convert.ToInt32(DSet.Tables[0].Rows[0]["Val_Decim_Limit"]);

                        DefaultNameInd = Convert.ToInt32(DSet.Tables[0].Rows[0]["D_Ind"]);
                    }

                    if (Convert.ToString(DSet.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && Convert.ToString(DSet.Tables[0].Rows[0]["Multi_ln_Ind"]) != "")
                    {
                        if (Convert.ToInt32(DSet.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                        {
                            MultiLingualInd = true;
                        }
                    }

                    BaseCurId = DSet.Tables[0].Rows[0]["Base_Currency_ID"].ToString();

                    DefaultDtFormat = Convert.ToInt32(DSet.Tables[0].Rows[0]["Def_Dt_Format"]);

                    if (crCurrency == null || crCurrency == "")
                        wsCurid = BaseCurId;
                    else
                    {
                        try
                        {
                            SQL = "SELECT ISNULL(GDS_CURRENCY_IND,0) AS GDS_CURRENCY_IND FROM YYINTM0101 WHERE COMPANY_ID=@CompanyId AND CM_ID=@CmId";

                            cmdTran.CommandText = SQL;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                            cmdTran.Parameters.AddWithValue("@CmId", crGdsCode ?? "");

                            Int16 GDS_CURRENCY_IND = Convert.ToInt16(cmdTran.ExecuteScalar());
                            cmdTran.Parameters.Clear();

                            if (GDS_CURRENCY_IND == 1)
                                wsCurid = crCurrency;
                            else
                                wsCurid = BaseCurId;
                        }
                        catch (Exception ex)
                        {
                            cmdTran.Parameters.Clear();
                            wsCurid = BaseCurId;
                        }
                    }


                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = @CurrencyId ";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CurrencyId", BaseCurId.Trim());

                    dr = cmdTran.ExecuteReader();

                    while (dr.Read())
                    {
                        Decim_Nm = dr["Decim_Nm"].ToString();
                    }

                    dr.Close();
                    cmdTran.Parameters.Clear();

                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());

                    string GI = Convert.ToString(cmdTran.ExecuteScalar());

                    if (GI != "" && GI != null)
                        Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();

                    // This query has no Z3_IND column, so TARFIXIND keeps whatever value it
                    // already had in amend mode.
                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont Where Company_ID = @CompanyId";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());

                    dr = cmdTran.ExecuteReader();

                    while (dr.Read())
                    {
                        if (dr["JJ_IND"].ToString() != "" && dr["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(dr["JJ_IND"]);
                        if (dr["K2_IND"].ToString() != "")
                            K2_IND = Convert.ToByte(dr["K2_IND"]);
                        if (dr["J2_IND"].ToString() != "")
                            J2_IND = Convert.ToByte(dr["J2_IND"]);
                        if (dr["W3_IND"].ToString() != "")
                            W3_IND = Convert.ToByte(dr["W3_IND"]);
                        if (dr["J1_IND"].ToString() != "")
                            J1_IND = Convert.ToByte(dr["J1_IND"]);


                    }
                    dr.Close();
                    cmdTran.Parameters.Clear();
                    #endregion

                    // In amend mode the remarks are copied as they are and may be null.
                    wsRemr1 = crResInst;
                    wsRemr2 = crGstSpReq;


                    int vFindAIA=0;

                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";

                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);

                    vFindAIA = Convert.ToInt16(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();

                    if (vFindAIA == 1)
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyNm";
                    else
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyNm";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@PartyNm", crResCompany.cmName ?? "");

                    SqlDataReader dr1 = cmdTran.ExecuteReader();
                    DataTable drt = new DataTable();

                    drt.Load(dr1);
                    cmdTran.Parameters.Clear();
                    if (drt.Rows.Count > 0)
                    {

                        wsCnm = drt.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = drt.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = drt.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = drt.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = drt.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = drt.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = drt.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = drt.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = drt.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = drt.Rows[0]["RM_ID"].ToString().Trim();

                        #region FIND SAlePerson

                        try
                        {
                            if (crCompanyCode != "")
                            {
                                crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND  A.COMPANY_ID=@CompanyId AND A.C_ID =@CompanyCode AND B.ACTIVE_IND = 1";

                                cmdTran.CommandText = crSql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                cmdTran.Parameters.AddWithValue("@CompanyCode", crCompanyCode);

                                wsSalp = Convert.ToString(cmdTran.ExecuteScalar());
                                cmdTran.Parameters.Clear();
                            }

                        }
                        catch (Exception ex)
                        {

                        }

                        #endregion


                    }




                    // The voucher number is copied as it is and may be null.
                    wsvoucherNo = crVouchNo;


                    wsRefNo = criHResId;
                    
                    strTravCrsId = crTrvAgentCode;
                    
                    // MODE is "A" in this branch, so this condition is false and the branch does
                    // not assign wsPmEno itself. The value returned is the one already held.
                    if (MODE == "N" && dVal == 0)
                        wsPmEno = fnGetNewFOEventNo(cmdTran);

                    if (MODE == "A")
                        wsResty = "E";
                    else if (MODE == "N")
                        wsResty = MODE;

                    wsCrDR_A = 0;

                    if (wsReqTy == (int)clsCommonData.wResType.eResNew)
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "N")
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                    {
                    }

                    #region Header
                    
                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.dd_mm_yyyy);
                    // Amend mode takes the arrival time from ccArrTm, with "12:00" when it is
                    // blank, instead of the company default used for new stays.
                    if (ccArrTm.Trim() != "")
                        wsAtm = ccArrTm;
                    else
                        wsAtm = "12:00";
                    wsAfl = "";
                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.dd_mm_yyyy);
                    if (ccDeptTm.Trim() != "")
                        wsDtm = ccDeptTm;
                    else
                        wsDtm = "12:00";
                    wsDfl = "";
                    
                    wsRmty = crRoomType;

                    string sqlQry = " SELECT * FROM FO_ROOM_TYPE  WHERE  Company_id=@CompanyId AND  ROOM_TY_ID=@RoomTyId";
                    cmdTran.CommandText = sqlQry;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RoomTyId", wsRmty.Trim());

                    SqlDataAdapter SDA2 = new SqlDataAdapter(cmdTran);
                    System.Data.DataSet DSet2 = new System.Data.DataSet();

                    SDA2.Fill(DSet2);
                    cmdTran.Parameters.Clear();

                    if (DSet2 == null || DSet2.Tables[0].Rows.Count == 0)
                    {
                        
                    }

                    wsRms = crRooms.ToString();
                    wsAdl = crAdults;
                    vUsrBlkPrv = 10;
                    wsCh1 = crChild1;
                    wsCh2 = crChild2;
                    wsCh3 = crChild3;
                    wsCh4 = 0;
                    wsInf = crInfant;
                    wsRtty = crRateCode;

                    sqlQry = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateTyId";
                    cmdTran.CommandText = sqlQry;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RateTyId", wsRtty.Trim());

                    SqlDataAdapter SDA3 = new SqlDataAdapter(cmdTran);
                    System.Data.DataSet DSet3 = new System.Data.DataSet();

                    SDA3.Fill(DSet3);
                    cmdTran.Parameters.Clear();

                    if (DSet3 == null || DSet3.Tables[0].Rows.Count == 0)
                    {

                    }

                    string TarAmtToCompute = "";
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
                    
                    clsGTime = new GreenwichMeanTime();

                    string crt_GIDs = "";


                    string rtnCGId = CreateGuest(cmdTran, clsGTime).ToString();
                                        
                    if (rtnCGId != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }

                    if (wsStrCGid == "")
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;

                    if (crt_GIDs == "")
                        crt_GIDs = crt_GIDs + wsPGid;
                    else
                        crt_GIDs = crt_GIDs + "," + wsPGid;


                    #endregion


                    // Amend mode writes only the header and details. It skips the trace record,
                    // auto allocation, routing, block cleanup and room-position logging done for
                    // new stays.
                    if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, clsGTime, clscomm))
                    {
                        throw new Exception("Reservation error");
                    }

                    if (!CreateResDetail(1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }

                   
                }

               
                if (cVygId != "")
                {

                }

               
                if (MODE == "A")
                {

                }

                if (crResGuest.Length > 0)
                {
                }

                String Loclupdt = String.Empty;
                if (cVygId != "")
                {
                }

                if (vIsGDS)
                {
                    if (MODE == "N")
                    {
                    }
                    else if (MODE == "A")
                    {
                    }
                }

                
                // This check matches only the last stay of the booking: with 3 stays, when dVal is
                // 2.
                if (dVal == totRoomStyCnt - 1)
                {
                    try
                    {


                    }
                    catch (Exception ex)
                    {

                    }
                }

                // On success the event number shared by the booking's stays is returned.
                return wsPmEno;
            }
            catch (Exception ex)
            {

                
                clsException objclsException = new clsException();
                // Matching uses ex.ToString(), which includes the type, message, stack and inner
                // exceptions. The first test that matches wins, and only the tests with ToUpper
                // ignore case. A message with no known text, or a file-access error, both give
                // "Reservation Error".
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

                // The chosen text is wrapped into an error document built from the request, token
                // and time span. crResult then holds that XML, not the short text.
                XmlDocument xdoc = objclsException.crError(notifRq, crResult, crToken, crTimeSpan);

                crResult = xdoc.InnerXml.ToString();
                // The exception is not rethrown, so callers see only 0 and the XML in crResult.
                return 0;
            }
           
           
        }
    }
}
