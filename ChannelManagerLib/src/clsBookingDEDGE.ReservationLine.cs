/*
 * Writes one reservation line for a channel booking inside a transaction owned by the caller,
 * using the open command `cmdTran` for every query. `CREATECRRES` reads the booking from the
 * class's `cr*` fields and settles the event number, the reservation number, the segment and the
 * business source. It then loads company and party settings into the class's `ws*` fields before
 * it calls `CreateGuest` and `CreateFoReserve`. Mode "N" goes on to room allocation, billing
 * routing, block release, guest detail and room position logging; mode "A" stops after
 * `CreateFoReserve`. On success it returns the event number. On any exception it puts an XML error
 * document in `crResult`, logs the exception and returns 0, and it never commits or rolls back the
 * transaction itself.
 */
#region Using specified Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Security.Cryptography;
using System.Net.Mail;
using CommonFunction;
using wsInit;
using System.Net.Http;

#endregion
namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {

        #region private method

        /// <summary>
        /// MODE "N" makes a new reservation line and MODE "A" amends one; any other value skips
        /// both branches and returns the current event number. `dVal` picks which
        /// `fnGetNewFOEventNo` overload makes a new event number, and `dtTrfLogTbl` is handed to
        /// `CreateFoReserve`. `crToken` goes into the error document built when a failure is
        /// caught. The return is `wsPmEno` on success and 0 on failure, so callers must treat 0 as
        /// an error and read `crResult`.
        /// </summary>
        private long CREATECRRES(string MODE, int Indx, SqlCommand cmdTran, int BNo,
            bool vIsGDS, string cVygId, string crToken, bool updRes,
            int roomStyCnt, int totRoomStyCnt, int dVal, DataTable dtTrfLogTbl)
        {
            // Adds up the guest counts below.
            int intGuestCnt = 0;
            string s = string.Empty, v = string.Empty, aBookingId = string.Empty, vComp = string.Empty;
            DataTable dt = new DataTable();
            // One `clsCommonData` instance serves the default time lookup, room allocation, the
            // trace record and routing, and is also passed to `CreateFoReserve`.
            clsCommonData clscom = new clsCommonData();
            // Hold the most recently caught exception and any failure of the logging done for it;
            // neither is rethrown.
            Exception exMsg = null;
            Exception exMsg1 = null;

            try
            {
                // Reads the server's current date and time through the transaction's command;
                // styles 101 and 108 give the text form mm/dd/yyyy followed by hh:mi:ss.
                crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
                cmdTran.CommandText = crSql;
                string cCrDate = Convert.ToString(cmdTran.ExecuteScalar());

                string strCountryId = "";
                // A null or blank booker country falls back to `fnGetCountryID`.
                if (crResBooker.bkCountry != null)
                {
                    if (crResBooker.bkCountry.Trim() != "")
                    {
                        // The query depends on the trimmed length: two characters match `ISO_CD2`,
                        // three match `ISO_CD3`, and any other length is matched against the full
                        // country name. For example "GB" is looked up by `ISO_CD2`.
                        int countryLen = crResBooker.bkCountry.Trim().Length;
                        if (countryLen == 2) crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD2=@Country";
                        else if (countryLen == 3) crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD3=@Country";
                        else crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE COUNTRY_NM=@Country";

                        cmdTran.CommandText = crSql;
                        // The same command object carries every query in this method, so its
                        // parameters are cleared before each query and after it to keep a stale
                        // @Country or @CompanyId from binding to the next statement.
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@Country", crResBooker.bkCountry.Trim());
                        // When no country matches, `ExecuteScalar` returns null and
                        // `Convert.ToString` turns that into an empty id, not an exception.
                        strCountryId = Convert.ToString(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                    }
                    else strCountryId = fnGetCountryID(cmdTran);
                }
                else strCountryId = fnGetCountryID(cmdTran);

                long status = 1;
                if (status == 0)
                    return 0;

                // The event number is set only while `crCrsNo` is still 0. Because it is a class
                // field, later lines of the same booking reuse the first event number. Amend mode,
                // or a known `crExCrsNo`, reuses the existing number. Otherwise a new one is
                // drawn: with `dVal` 0 from the plain overload, and with any other `dVal` from the
                // "True" overload.
                if (crCrsNo == 0 || crCrsNo.ToString() == "")
                {
                    if (crActualMode == "A" || crExCrsNo > 0)
                    {
                        crCrsNo = crExCrsNo;
                    }
                    else
                    {
                        if (dVal == 0) crCrsNo = Convert.ToInt32(fnGetNewFOEventNo(cmdTran));
                        else
                        {
                            crCrsNo = Convert.ToInt32(fnGetNewFOEventNo("True", cmdTran));
                        }
                    }
                    // `wsPmEno` mirrors the event number and is what the method finally returns.
                    wsPmEno = crCrsNo;
                }
                else
                {
                }

                // A new line always gets a fresh reservation number in both `crCrsLineNo` and
                // `wsPmrno`. Amend mode keeps the `wsPmrno` already set and marks the reservation
                // type as "E".
                if (MODE == "N")
                {
                    crCrsLineNo = Convert.ToInt32(fnGetNewFOReserveNo(cmdTran));
                    wsPmrno = crCrsLineNo;
                    wsResty = MODE;
                }
                else if (MODE == "A")
                {
                    wsResty = "E";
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

                // intGuestCnt counts adults and the three child bands. Infants are left out.
                if (crAdults != 0)
                {
                    intGuestCnt += Convert.ToInt32(crAdults);
                }
                if (crChild1 != 0)
                {
                    intGuestCnt += Convert.ToInt32(crChild1);
                }
                if (crChild2 != 0)
                {
                    intGuestCnt += Convert.ToInt32(crChild2);
                }
                if (crChild3 != 0)
                {
                    intGuestCnt += Convert.ToInt32(crChild3);
                }

                // `Days` is the whole-day part of the stay. An arrival at 14:00 and a departure
                // two days later at 10:00 gives 1 day 20 hours, so `Days` is 1.
                int intRooms = 0;
                TimeSpan tsStay = crDeparture.Subtract(crArrival);
                int Days = (tsStay.Days);
                intRooms = crRooms;
                string rDt = "";

                try
                {
                    // Cutting the first two characters from yyyyMMdd leaves yyMMdd. This
                    // fixed-width text sorts like the date, so the string comparisons against
                    // `FROM_DT` and `TO_DT` pick the tariff period that contains the arrival.
                    string vArrDt = crArrival.ToString("yyyyMMdd");
                    string vIds = "";
                    string[] vIdLst = null;
                    string vSegment = "";
                    string vBusSrc = "";
                    vArrDt = vArrDt.Substring(2, 6);
                    // The query returns the market id and the business source id joined as "MK
                    // -BS". It is split on '-' and each half is trimmed, so "SEG1 -SRC2" gives
                    // "SEG1" and "SRC2". An empty half leaves the matching `crSegment` or
                    // `crBusSource` value unchanged, and no matching tariff row returns an empty
                    // string, which skips the split.
                    crSql = " SELECT ISNULL(MK_ID,'') + ' -' + ISNULL(BS_ID,'') AS IDS FROM FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID=@CompanyId" +
                        " AND  ROOM_TY_ID=@RoomType AND RATE_TY_ID=@RateType AND CURRENCY_ID=@Currency AND '" + vArrDt + "' >=FROM_DT AND '" + vArrDt + "' <= TO_DT";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    cmdTran.Parameters.AddWithValue("@RoomType", crRoomType.Trim());
                    cmdTran.Parameters.AddWithValue("@RateType", crRateCode.Trim());
                    cmdTran.Parameters.AddWithValue("@Currency", crCurrency.Trim());
                    vIds = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                    if (vIds != "")
                    {
                        vIdLst = vIds.Split('-');
                        vSegment = vIdLst[0].Trim();
                        vBusSrc = vIdLst[1].Trim();
                        if (vSegment != "") crSegment = vSegment;
                        if (vBusSrc != "") crBusSource = vBusSrc;
                    }
                }
                catch (Exception ex)
                {
                    // A failed segment lookup is only logged, and the reservation goes on with the
                    // segment and source it already had. A failure of the logging itself is kept
                    // in `exMsg1` and swallowed.
                    exMsg = ex;
                    try
                    {
                        CommonFunction.ClsDataBaseLog clsDataBaseLog = new CommonFunction.ClsDataBaseLog();
                        clsDataBaseLog.fnCreateLogtoDB(exMsg.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, string.Empty);
                    }
                    catch (Exception ex1)
                    {
                        exMsg1 = ex1;
                    }
                }

                // Apostrophes in the check-in notes become &rsquo; so the text stores without a
                // raw quote.
                if (crAdditionalDet != null) if (crAdditionalDet != "") wsCheckin = crAdditionalDet.Replace("'", "&rsquo;");

                // Reused for several sequential reads; each reader is closed before the command
                // runs again, because the connection serves one open reader at a time.
                SqlDataReader Reader = null;

                if (MODE == "N")
                {
                    // Loads the company's currency and display settings into class fields. The
                    // reads of `Multi_ln_Ind`, `Base_Currency_ID` and `Def_Dt_Format` below index
                    // row 0 without the count check, so a missing company row throws and the outer
                    // catch reports "Reservation Error".
                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit," +
                    "Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind " +
                    " from MST_COMPANY Where Company_Id = @CompanyId";
                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    SqlDataAdapter daa = new SqlDataAdapter(cmdTran);
                    DataSet ds = new DataSet();
                    daa.Fill(ds);
                    cmdTran.Parameters.Clear();

                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = ds.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = ds.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(ds.Tables[0].Rows[0]["Val_Decim_Limit"]);
                        DefaultNameInd = Convert.ToInt32(ds.Tables[0].Rows[0]["D_Ind"]);
                    }

                    // `Convert.ToString` turns `DBNull` into "", so only a stored 1 sets
                    // `MultiLingualInd`. Any other value leaves the flag as it was and does not
                    // reset it to false.
                    if (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != null)
                    {
                        if (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != "")
                        {
                            if (Convert.ToInt32(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                            {
                                MultiLingualInd = true;
                            }
                        }
                    }

                    BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);
                    wsCurid = BaseCurId;
                    // If several rows came back, the last row read supplies `Decim_Nm`.
                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = '" + BaseCurId.Trim() + "' ";
                    cmdTran.CommandText = SQL;
                    Reader = cmdTran.ExecuteReader();
                    while (Reader.Read())
                    {
                        Decim_Nm = Reader["Decim_Nm"].ToString();
                    }
                    Reader.Close();

                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    // A null or `DBNull` result becomes "" and leaves `Gend_Ind` unchanged. Only a
                    // non-empty value runs the query a second time to convert it.
                    string vSts = Convert.ToString(cmdTran.ExecuteScalar());
                    if (vSts != "" && vSts != null) Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());

                    // No parameters are cleared after the `Gend_Ind` query, so the @CompanyId
                    // added for it still binds here. Each flag is assigned only when its column is
                    // non-empty, while `Z3_IND` defaults to 0 through `ISNULL`. With several rows,
                    // the last one wins.
                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND,ISNULL(Z3_IND,0) AS Z3_IND From Fo_Cont Where Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    Reader = cmdTran.ExecuteReader();
                    while (Reader.Read())
                    {
                        if (Reader["JJ_IND"].ToString() != "" && Reader["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(Reader["JJ_IND"]);
                        if (Reader["K2_IND"].ToString() != "") K2_IND = Convert.ToByte(Reader["K2_IND"]);
                        if (Reader["J2_IND"].ToString() != "") J2_IND = Convert.ToByte(Reader["J2_IND"]);
                        if (Reader["W3_IND"].ToString() != "") W3_IND = Convert.ToByte(Reader["W3_IND"]);
                        if (Reader["J1_IND"].ToString() != "") J1_IND = Convert.ToByte(Reader["J1_IND"]);
                        TARFIXIND = Convert.ToInt16(Reader["Z3_IND"]);
                    }
                    Reader.Close();

                    //Reservation Remarks 
                    wsRemr1 = crResInst.Replace("'", "");
                    //Guest Special Request
                    wsRemr2 = crGstSpReq.Replace("'", "");
                    
                    int CtrlIs = 0;
                    // A null result converts to 0, so a company with no `A_IND=1` row in
                    // `YYINTM0105` falls to the `SHRT_NM` branch.
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    CtrlIs = Convert.ToInt16(cmdTran.ExecuteScalar());

                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    // With `N1_IND` 1 the party is matched by full name through `cmName`;
                    // otherwise it is matched by short name through `cmShrtNm`. A null name is
                    // bound as `DBNull`, which "=" never matches, so the party fields keep their
                    // prior values.
                    if (CtrlIs == 1)
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyName";
                        cmdTran.Parameters.AddWithValue("@PartyName", (object)crResCompany.cmName ?? DBNull.Value);
                    }
                    else
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyName";
                        cmdTran.Parameters.AddWithValue("@PartyName", (object)crResCompany.cmShrtNm ?? DBNull.Value);
                    }

                    cmdTran.CommandText = crSql;
                    // Only the first matching party is used. Its `PARTY_ID` replaces
                    // `crCompanyCode`, which later becomes the routing split's `PartyId`.
                    SqlDataReader vRdr = cmdTran.ExecuteReader(); DataTable dtbl = new DataTable(); dtbl.Load(vRdr);
                    cmdTran.Parameters.Clear();
                    if (dtbl.Rows.Count > 0)
                    {
                        wsCnm = dtbl.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = dtbl.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = dtbl.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = dtbl.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = dtbl.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = dtbl.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = dtbl.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = dtbl.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = dtbl.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = dtbl.Rows[0]["RM_ID"].ToString().Trim();
                    }

                    // The voucher number and the booking's external reservation id are copied for
                    // the reservation record.
                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;

                    strTravCrsId = crTrvAgentCode;                    

                    wsCrDR_A = 0;

                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.mmddy);
                    string vArrTm; string vDepTm;
                    // The default times arrive as one "arrival-departure" string; for example,
                    // "14:00-12:00" gives 14:00 and 12:00. A string with no '-' makes index 1
                    // throw, which the outer catch reports as "Reservation Error". A blank time
                    // falls back to 12:00.
                    string strArrDeptTime = clscom.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);
                    vArrTm = strArrDeptTime.Split('-')[0];  vDepTm = strArrDeptTime.Split('-')[1];
                    wsAtm = vArrTm; wsDtm = vDepTm;
                    if (wsAtm.Trim() == "") wsAtm = "12:00"; if (wsDtm.Trim() == "") wsDtm = "12:00";                  
                    wsAfl = "";
                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.mmddy);
                    wsDfl = "";

                    wsRmty = crRoomType;

                    string vSql = " SELECT * FROM FO_ROOM_TYPE WHERE COMPANY_ID=@CompanyId AND ROOM_TY_ID=@RoomType";
                    cmdTran.CommandText = vSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RoomType", wsRmty.Trim());
                    SqlDataAdapter RmTyAddpt = new SqlDataAdapter(cmdTran);
                    DataSet RmTyDs = new DataSet();
                    RmTyAddpt.Fill(RmTyDs);
                    cmdTran.Parameters.Clear();
                    if (RmTyDs == null || RmTyDs.Tables[0].Rows.Count == 0)
                    {
                    }

                    // The room count is kept as text here. `fnRoomPosLog` below converts it back
                    // with `Convert.ToInt16`, so a count above 32767 would throw there. The fourth
                    // child band is always zero on this path.
                    wsRms = crRooms.ToString();
                    wsAdl = crAdults; vUsrBlkPrv = 10;
                    wsCh1 = crChild1;
                    wsCh2 = crChild2;
                    wsCh3 = crChild3;
                    wsCh4 = 0;
                    wsInf = crInfant;

                    wsRtty = crRateCode;

                    vSql = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND " +
                        "RATE_TY_ID=@RateType";
                    cmdTran.CommandText = vSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RateType", wsRtty.Trim());
                    SqlDataAdapter RtTyAddpt = new SqlDataAdapter(cmdTran);
                    DataSet RtTyDs = new DataSet();
                    RtTyAddpt.Fill(RtTyDs);
                    cmdTran.Parameters.Clear();

                    if (RtTyDs == null || RtTyDs.Tables[0].Rows.Count == 0)
                    {
                    }

                    string cTrftry = string.Empty;

                    wsTramt = 0;
                    // `Math.Round` with two digits rounds halves to even, so 10.125 becomes 10.12.
                    // The extra-charge and plan amounts are zeroed because they are class fields
                    // and would otherwise keep the values from an earlier line.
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

                    // The same `GreenwichMeanTime` instance is passed to `CreateGuest`,
                    // `CreateFoReserve` and both `fnRoomPosLog` calls.
                    GreenwichMeanTime pcrGMTTime = new GreenwichMeanTime();

                    string strPGid = "";

                    // Any non-empty text from `CreateGuest` counts as failure. The exception
                    // thrown here reaches the outer catch, which reports "Reservation Error".
                    string strErr = CreateGuest(cmdTran, pcrGMTTime).ToString();

                    if (strErr != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }

                    // `wsStrCGid` is a class field, so it builds up a comma-separated list of
                    // guest ids across calls, for example "G1" and then "G1,G2". `strPGid` is
                    // local and starts empty, so it only ever holds this call's `wsPGid`.
                    if (wsStrCGid == "") wsStrCGid = wsStrCGid + wsCGid;
                    else wsStrCGid = wsStrCGid + "," + wsCGid;
                    if (strPGid == "") strPGid = strPGid + wsPGid; else strPGid = strPGid + "," + wsPGid;

                    // `ctrlRecCnt` stays 0, so the block below runs and `CreateResDetail` receives
                    // 1.
                    int ctrlRecCnt = 0;


                    if (ctrlRecCnt == 0)
                    {
                        {

                            if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, pcrGMTTime, clscom))
                            {
                                throw new Exception("Reservation error");
                            }

                            // Automatic room number allocation runs only when the control lookup
                            // returns 1. It targets this line's reservation number, and every
                            // other option key is left empty.
                            int ctrlRmBlk = clscom.fnAutoRoomNoAllocation(crCompanyID, cmdTran, crHotelCode, crGdsCode);
                            if (ctrlRmBlk == 1)
                            {
                                try
                                {
                                    Hashtable htBook = new Hashtable();
                                    htBook.Add("PRESRVNOS", wsPmrno);
                                    htBook.Add("GROUPTAG", "");
                                    htBook.Add("CHKFLRPREF", "");
                                    htBook.Add("CHKRMSEQ", "");
                                    htBook.Add("CHKOPTION", "");
                                    htBook.Add("FLOORNO", "");
                                    htBook.Add("FROM_IND", "");
                                    // The result goes into `strErr` and is not checked afterward,
                                    // and a thrown allocation error is only logged. Either way, a
                                    // failed allocation leaves the reservation in place.
                                    strErr = clscom.fnRmRoomAllocates(htBook, crCompanyID, cmdTran, crGdsCode);
                                }
                                catch (Exception ex)
                                {
                                    exMsg = ex;
                                    try
                                    {
                                        CommonFunction.ClsDataBaseLog clsDataBaseLog = new CommonFunction.ClsDataBaseLog();
                                        clsDataBaseLog.fnCreateLogtoDB(exMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, string.Empty);

                                    }
                                    catch (Exception ex1)
                                    {
                                        exMsg1 = ex1;
                                    }
                                }
                            }                            
                        }

                        // The trace record is best effort: a failure is logged, and a failure of
                        // that logging is swallowed.
                        try { clscom.fnSaveTraceRecord(cmdTran, crCompanyID, crHotelCode, crGdsCode, MODE, crConString, crArrival, wsPmrno, wsPmEno, crRoomType, wsRefNo.Trim()); }
                        catch (Exception ex) { exMsg = ex; CommonFunction.ClsDataBaseLog clsDataBaseLog = new CommonFunction.ClsDataBaseLog(); try { clsDataBaseLog.fnCreateLogtoDB(exMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, string.Empty); } catch (Exception ex1) { exMsg1 = ex1; } }

                        try
                        {
                            // Builds the default billing routing: one guest split ("G") billed to
                            // the guest name and the matched party, and one route ("S") that
                            // assigns the entire stay to split 1. The split dates use dd-MM-yyyy
                            // and the route dates use yyyy-MM-dd.
                            Routing vRM = new Routing(); List<Splits> splits = new List<Splits>(); Splits split = new Splits();
                            split.Split = "1"; split.Add1 = ""; split.Add2 = ""; split.Add3 = ""; split.Add4 = ""; split.Bill_Name = vGstNm; split.Extensions = ""; split.GID = wsPGid.ToString(); split.Guest_Sno = "1";
                            split.PartyId = crCompanyCode; split.PostCd = "";
                            split.RoomNo = ""; split.Settlement = "1"; split.SrcId = ""; split.Trv_Agent = ""; split.Type = "G"; split.UserId = crUser;
                            split.FirstName = wsGfnm; split.LastName = wsGlnm; split.Title = wsGtit;
                            split.ArrivalDt = crArrival.ToString("dd-MM-yyyy"); split.DepartureDt = crDeparture.ToString("dd-MM-yyyy");
                            splits.Add(split);
                            List<Route> route = new List<Route>(); Route vr = new Route();
                            vr.Assign_To = "1"; vr.End_Dt = crDeparture.ToString("yyyy-MM-dd"); 
                            vr.Entire_Stay = "1"; vr.GroupId = ""; 
                            vr.ixSplitToNo = ""; vr.ixSplitTax = ""; vr.Percentage = "";
                            vr.Revenue = ""; vr.Start_Dt = crArrival.ToString("yyyy-MM-dd"); vr.Type = "S";
                            route.Add(vr);
                            vRM.Split = splits; vRM.Route = route;
                            clscom.fnCreateRouting(vRM, cmdTran, crCompanyID, wsPmrno, wsPmEno.ToString());
                        }
                        catch (Exception ex) { exMsg = ex; }

                        // Releases a room block linked to this reservation when either amendment
                        // flag is 1. When `W3_IND` is 1, the lookup also filters by the event
                        // number `R_No`.
                        if (wsRmBlk_Amd == 1 || wsRmChInd == 1)
                        {
                            vSql = "Select BLOCK_ROOM_NO,BLOCK_SNO From Fo_Reserve Where Company_ID = @CompanyId";
                            if (W3_IND == 1) vSql += " And R_No = " + wsPmEno;
                            vSql += " And Reserve_No = " + wsPmrno;

                            cmdTran.CommandText = vSql;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                            SqlDataReader SetupReader = cmdTran.ExecuteReader();
                            DataTable dt1 = new DataTable();
                            dt1.Load(SetupReader);
                            cmdTran.Parameters.Clear();

                            if (dt1.Rows.Count != 0)
                            {
                                // `DBNull.Value.ToString()` is "", so both comparisons on each
                                // column test for an empty value. The block is released only when
                                // both the block room number and the block serial number are
                                // present.
                                if (dt1.Rows[0]["BLOCK_ROOM_NO"].ToString() != System.DBNull.Value.ToString() &&
                                                dt1.Rows[0]["BLOCK_ROOM_NO"].ToString() != "" &&
                                                (dt1.Rows[0]["BLOCK_SNO"].ToString() != System.DBNull.Value.ToString() && dt1.Rows[0]["BLOCK_SNO"].ToString() != ""))
                                {
                                    // Removes the room position rows with status 'G' for that
                                    // block and then clears the block columns on the reservation.
                                    // Both statements run inside the caller's transaction.
                                    vSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND  " +
                                                "STATUS_IND='G' AND  ROOM_RESERVE_NO=@BlockRoomNo" +
                                                " AND  REG_BLOCK_NO=" + dt1.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                    cmdTran.CommandText = vSql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                    cmdTran.Parameters.AddWithValue("@BlockRoomNo", dt1.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim());
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();

                                    vSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE  Company_ID = @CompanyId";
                                    if (W3_IND == 1) vSql += " And R_No = " + wsPmEno;
                                    vSql += " And Reserve_No = " + wsPmrno;
                                    cmdTran.CommandText = vSql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();

                                    // Only when `wsRmChInd` is 1 is the block row itself set to
                                    // status 9.
                                    if (wsRmChInd == 1)
                                    {
                                        vSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9 WHERE COMPANY_ID=@CompanyId AND " +
                                        " BLOCK_SNO=" + dt1.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                        cmdTran.CommandText = vSql;
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();
                                    }

                                }
                            }

                        }
                    }

                    if (!CreateResDetail(ctrlRecCnt + 1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }

                    // Two room position log entries are written for the stay, with codes "010" and
                    // "011". A false result from either throws "ROOMS NOT AVAILABLE", which the
                    // catch reports as "Rooms Not Available in PMS".
                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                        Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "010", cmdTran, pcrGMTTime))throw new Exception("ROOMS NOT AVAILABLE");
                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt),
                                        Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "011", cmdTran, pcrGMTTime)) throw new Exception("ROOMS NOT AVAILABLE");
                    
                }
                else if (MODE == "A")
                {
                    int intCtrlRec = 0;
                    int intIndx = 0;

                    // The amend path marks the request as an edit. The later reservation number
                    // logic depends on this setting.
                    wsReqTy = (int)clsCommonData.wResType.eResEdit;
                    string cLogVal = "";
                    int Results = 0;
                    string Crid = "";
                    StringBuilder sbCancelData = new StringBuilder();
                    string strData1 = "";


                    // Repeats the company settings load from the new-line branch, with the same
                    // row-0 reads made outside the count check.
                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit," +
                   "Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind " +
                   " from MST_COMPANY Where Company_Id = @CompanyId";
                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    SqlDataAdapter daa = new SqlDataAdapter(cmdTran);
                    DataSet ds = new DataSet();
                    daa.Fill(ds);
                    cmdTran.Parameters.Clear();

                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = ds.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = ds.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(ds.Tables[0].Rows[0]["Val_Decim_Limit"]);
                        DefaultNameInd = Convert.ToInt32(ds.Tables[0].Rows[0]["D_Ind"]);
                    }

                    if (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != null)
                    {
                        if (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != "")
                        {
                            if (Convert.ToInt32(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                            {
                                MultiLingualInd = true;
                            }
                        }
                    }

                    BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);
                    wsCurid = BaseCurId;
                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = '" + BaseCurId.Trim() + "' ";
                    cmdTran.CommandText = SQL;
                    Reader = cmdTran.ExecuteReader();
                    while (Reader.Read())
                    {
                        Decim_Nm = Reader["Decim_Nm"].ToString();
                    }
                    Reader.Close();

                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    string vSts = Convert.ToString(cmdTran.ExecuteScalar());
                    if (vSts != "" && vSts != null) Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());

                    // Unlike the new-line branch, this query does not read `Z3_IND`, so
                    // `TARFIXIND` keeps whatever value it already had.
                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont Where Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    Reader = cmdTran.ExecuteReader();
                    while (Reader.Read())
                    {
                        if (Reader["JJ_IND"].ToString() != "" && Reader["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(Reader["JJ_IND"]);
                        if (Reader["K2_IND"].ToString() != "") K2_IND = Convert.ToByte(Reader["K2_IND"]);
                        if (Reader["J2_IND"].ToString() != "") J2_IND = Convert.ToByte(Reader["J2_IND"]);
                        if (Reader["W3_IND"].ToString() != "") W3_IND = Convert.ToByte(Reader["W3_IND"]);
                        if (Reader["J1_IND"].ToString() != "") J1_IND = Convert.ToByte(Reader["J1_IND"]);
                    }
                    Reader.Close();

                    //Reservation Remarks 
                    wsRemr1 = crResInst.Replace("'", "");
                    //Guest Special Request
                    wsRemr2 = crGstSpReq.Replace("'", "");

                    int CtrlIs = 0;
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    CtrlIs = Convert.ToInt16(cmdTran.ExecuteScalar());

                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    if (CtrlIs == 1)
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyName";
                        cmdTran.Parameters.AddWithValue("@PartyName", (object)crResCompany.cmName ?? DBNull.Value);
                    }
                    else
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyName";
                        cmdTran.Parameters.AddWithValue("@PartyName", (object)crResCompany.cmShrtNm ?? DBNull.Value);
                    }

                    cmdTran.CommandText = crSql;
                    SqlDataReader vRdr = cmdTran.ExecuteReader(); DataTable dtbl = new DataTable(); dtbl.Load(vRdr);
                    cmdTran.Parameters.Clear();
                    if (dtbl.Rows.Count > 0)
                    {
                        wsCnm = dtbl.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = dtbl.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = dtbl.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = dtbl.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = dtbl.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = dtbl.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = dtbl.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = dtbl.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = dtbl.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = dtbl.Rows[0]["RM_ID"].ToString().Trim();
                    }

                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;

                    strTravCrsId = crTrvAgentCode;

                    if (MODE == "N" && dVal == 0) wsPmEno = fnGetNewFOEventNo(cmdTran);
                    // In this branch MODE is "A", so the type is "E".
                    if (MODE == "A") wsResty = "E"; else if (MODE == "N") wsResty = MODE;

                    wsCrDR_A = 0;

                    // With an edit request of type "E", none of these branches assigns `wsPmrno`,
                    // so the amended line keeps its existing reservation number.
                    if (wsReqTy == (int)clsCommonData.wResType.eResNew) wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "N") wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                    {
                    }

                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.mmddy);
                    // Amendments take the arrival and departure times from `ccArrTm` and
                    // `ccDeptTm` rather than the company defaults. A blank value becomes 12:00.
                    if (ccArrTm.Trim() != "") wsAtm = ccArrTm; else wsAtm = "12:00";
                    wsAfl = "";
                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.mmddy);
                    if (ccDeptTm.Trim() != "") wsDtm = ccDeptTm; else wsDtm = "12:00";
                    wsDfl = "";

                    wsRmty = crRoomType;
                    
                    string vSql = " SELECT * FROM FO_ROOM_TYPE  WHERE  Company_id=@CompanyId AND  ROOM_TY_ID=@RoomType";
                    cmdTran.CommandText = vSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RoomType", wsRmty.Trim());
                    SqlDataAdapter RmTyAddpt = new SqlDataAdapter(cmdTran);
                    DataSet RmTyDs = new DataSet();
                    RmTyAddpt.Fill(RmTyDs);
                    cmdTran.Parameters.Clear();
                    if (RmTyDs == null || RmTyDs.Tables[0].Rows.Count == 0)
                    {
                    }

                    wsRms = crRooms.ToString();
                    wsAdl = crAdults; vUsrBlkPrv = 10;
                    wsCh1 = crChild1;
                    wsCh2 = crChild2;
                    wsCh3 = crChild3;
                    wsCh4 = 0;
                    wsInf = crInfant;

                    wsRtty = crRateCode;

                    vSql = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateType";
                    cmdTran.CommandText = vSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RateType", wsRtty.Trim());
                    SqlDataAdapter RtTyAddpt = new SqlDataAdapter(cmdTran);
                    DataSet RtTyDs = new DataSet();
                    RtTyAddpt.Fill(RtTyDs);
                    cmdTran.Parameters.Clear();
                    if (RtTyDs == null || RtTyDs.Tables[0].Rows.Count == 0)
                    {
                    }

                    string cTrftry = string.Empty;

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

                    GreenwichMeanTime pcrGMTTime = new GreenwichMeanTime();

                    string strPGid = "";

                    // As in the new-line branch, any non-empty text from `CreateGuest` counts as
                    // failure.
                    string strErr = CreateGuest(cmdTran, pcrGMTTime).ToString();

                    if (strErr != "")
                    {
                         throw new Exception("Guest Profile creation  error");
                    }

                    if (wsStrCGid == "") wsStrCGid = wsStrCGid + wsCGid;
                    else wsStrCGid = wsStrCGid + "," + wsCGid;
                    if (strPGid == "") strPGid = strPGid + wsPGid; else strPGid = strPGid + "," + wsPGid;

                    // This branch calls nothing after `CreateFoReserve`: it does no room
                    // allocation, trace record, routing, block release, guest detail or room
                    // position logging.
                    if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, pcrGMTTime, clscom))
                    {
                        throw new Exception("Reservation error");
                    }
                }

                if (cVygId != "")
                {

                }

                long lResId = wsPmEno;
                
                long wsTtlno;

                if (crPMENo != 0) wsTtlno = Convert.ToInt64(crPMENo); else wsTtlno = 0;
                string vOtaSql = string.Empty;
                int ctrlG = 0;

                // Returns the event number. Because `crCrsNo` is reused once set, every line of
                // one booking returns the same value.
                return lResId = wsPmEno;

            }
            catch (Exception ex)
            {
                exMsg = ex;

                clsExceptionDEDGE vEx = new clsExceptionDEDGE();

                // The first matching substring sets the message, so the order of these checks
                // decides which message wins. The first five checks are case-sensitive; the rest
                // compare against upper-cased text. Any other error becomes "Reservation Error".
                if (exMsg.ToString().Contains("Rooms not available in Allocation Block"))
                    crResult = "Rooms not available in Allocation Block";
                else if (exMsg.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available in PMS";
                else if (exMsg.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (exMsg.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if (exMsg.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (exMsg.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (exMsg.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                    crResult = "TIMEOUT EXPIRED";
                else if (exMsg.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (exMsg.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else
                    crResult = "Reservation Error";

                // `crResult` is replaced by the XML text of an error document built from the
                // chosen message and the request's token, message id and credentials. Callers read
                // the reason from `crResult` when the method returns 0.
                XmlDocument xmlResOut = vEx.crError(crResult, crToken, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                crResult = xmlResOut.InnerXml.ToString();

                try
                {
                    CommonFunction.ClsDataBaseLog clsDataBaseLog = new CommonFunction.ClsDataBaseLog();
                    clsDataBaseLog.fnCreateLogtoDB(exMsg.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, string.Empty);
                }
                catch (Exception ex1)
                {
                    exMsg1 = ex1;
                }

                // Zero signals failure. Nothing here rolls the transaction back, so work already
                // done on `cmdTran` stays pending for the caller to decide.
                return 0;
            }

        }

        #endregion

    }
}
