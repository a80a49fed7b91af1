/*
 * Creates a new reservation line or amends an existing one, running every query on the caller's
 * SqlCommand cmdTran and working through class fields rather than return values. The booking data
 * comes in through cr* fields set by the caller. The method fills ws* fields and company-setting
 * fields from the database, then calls CreateGuest and CreateFoReserve, which read them. The order
 * matters: country and event/line numbers are settled first, then company settings and the
 * customer party, then the guest profile, then the reservation row. For new lines only, room
 * allocation, trace, routing, block release, detail rows and room-position rows follow. On success
 * it returns wsPmEno; on any exception it returns 0 and leaves an XML error document in crResult.
 */
using System;
using System.Xml;
using CommonFunction;
using System.Collections;
using System.Data;
using System.Text;
using WinMail;
using System.Net.Mail;
using WinTariffPosting;
using System.Data.SqlClient;
using System.Collections.Generic;

using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Proxies;
using wsInit;
using Newtonsoft.Json;
using System.Net.Http;
using LangTransLib;


namespace ChannelManagerLib
{
    public partial class clsBookingSTM
    {
        /// <summary>
        /// MODE "N" builds a new reservation line and MODE "A" amends one; any other value skips
        /// both branches and only settles numbers and segment/source. dVal selects which
        /// fnGetNewFOEventNo overload supplies a fresh event number, and dtTrfLogTbl is passed
        /// through to CreateFoReserve. Parameters are cleared on cmdTran before most queries
        /// because the one command object is reused for every statement, and a leftover parameter
        /// would otherwise travel with the next command text.
        /// </summary>
        private long CREATECRRES(string MODE, int Indx, SqlCommand cmdTran, Int32 BNo, bool vIsGDS, string cVygId, string crToken, bool updRes, int roomStyCnt, int totRoomStyCnt, int dVal, DataTable dtTrfLogTbl)
        {

            #region Variable Definition
            int guestInfo = 0;
            decimal GBalance = 0, WBalance = 0, Amount = 0, Deposit = 0; string pDate = "";
            decimal pkgCostById = 0, pkgCostByIdForeign = 0, taxById = 0, taxByIdForeign = 0, srvById = 0, srvByIdForeign = 0, pkgCostById_Dec = 0, taxById_Dec = 0, srvById_Dec = 0, Refund = 0, combinedRate = 0;
            string taxSplit = "";
            string roomRate = "", rta = "";
            short numOfNights = 0, rmCount = 0;
            string PmrNos = "", getPMREnos = "", getRMDetEnos = "";
            DataTable tDtebl = new DataTable();
            clsCommonData objCmnFunc = new clsCommonData();
            string NowDate = "", countryID = "";
            Int32 npos = 0, CTYLen;
            long SSSSS = 0L;
            int pIndx = 0;
            TimeSpan tts;
            int Num_Of_Nights = 0;
            string segmentId = "", rmPl = "", srcID = "", rtCheck = "";
            string[] segmentSplit; string segment = "", source = "";

            Exception Err;
            ClsDataBaseLog objDbLog;
            Exception Err1;

            SqlDataReader drCTY;
            SqlDataAdapter DAGenM;
            DataSet DsGenM;
            string sResvNoType;
            string strSql;
            string grRtDelByID = "";
            Int32 vGRtAccessByID = 0;

            #endregion

            // Every failure inside this block ends in the catch at the bottom, including the
            // exceptions thrown on purpose for guest, reservation, detail and room-position
            // failures. Their message text decides which short error is reported.
            try
            {

                // The date and time come from the database server, not the local clock, as
                // MM/dd/yyyy (style 101) plus a space plus HH:mm:ss (style 108).
                crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
                cmdTran.CommandText = crSql;
                NowDate = Convert.ToString(cmdTran.ExecuteScalar());

                // A null or blank booker country falls back to fnGetCountryID; only non-blank text
                // is looked up in MST_COUNTRY.
                if (crResBooker.bkCountry != null)
                {
                    if (crResBooker.bkCountry.Trim() != "")
                    {
                        CTYLen = crResBooker.bkCountry.Trim().Length;

                        // The trimmed length picks the column. "GB" (2 characters) is matched on
                        // ISO_CD2, "GBR" (3 characters) on ISO_CD3, and any other length, such as
                        // a full country name, on COUNTRY_NM.
                        if (CTYLen == 2)
                            crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD2=@Country";
                        else if (CTYLen == 3)
                            crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE ISO_CD3=@Country";
                        else
                            crSql = "SELECT COUNTRY_ID FROM MST_COUNTRY WHERE COUNTRY_NM=@Country";


                        cmdTran.CommandText = crSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@Country", crResBooker.bkCountry.Trim());
                        // When no row matches, ExecuteScalar returns null, which Convert.ToString
                        // turns into an empty string. countryID then stays empty and no fallback
                        // lookup runs.
                        countryID = Convert.ToString(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                    }
                    else
                        countryID = fnGetCountryID(cmdTran);
                }
                else
                    countryID = fnGetCountryID(cmdTran);

                SSSSS = 1;
                if (SSSSS == 0)
                    return 0;

                #region fn_CreateReservation

                // When no event number is held yet, it is taken from crExCrsNo for an amendment
                // (crActualMode "A") or when an existing number above zero was supplied. Otherwise
                // a new one is drawn, using the "True" overload whenever dVal is non-zero.
                if (crCrsNo == 0 || crCrsNo.ToString() == "")
                {
                    if (crActualMode == "A" || crExCrsNo > 0)
                    {
                        crCrsNo = crExCrsNo;
                    }
                    else
                    {
                        if (dVal == 0)
                            crCrsNo = Convert.ToInt32(fnGetNewFOEventNo(cmdTran));
                        else
                        {
                            crCrsNo = Convert.ToInt32(fnGetNewFOEventNo("True", cmdTran));
                        }
                    }
                    // wsPmEno is the value this method returns on success, so the event number
                    // chosen here is the method's result.
                    wsPmEno = crCrsNo;
                }

                // Only a new line draws a fresh reservation number into crCrsLineNo and wsPmrno.
                // An amendment keeps the wsPmrno already held and marks wsResty as "E".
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

                // Adults and the three child counts are added into guestInfo; infants are not
                // included.
                if (crAdults != 0)
                {
                    guestInfo += Convert.ToInt32(crAdults);
                }
                if (crChild1 != 0)
                {
                    guestInfo += crChild1;
                }
                if (crChild2 != 0)
                {
                    guestInfo += crChild2;
                }
                if (crChild3 != 0)
                {
                    guestInfo += crChild3;
                }
                numOfNights = 0;
                TimeSpan ts;
                // TimeSpan.Days keeps only whole days. An arrival at 14:00 and a departure at
                // 12:00 three calendar days later is 2 days 22 hours, so numOfNights becomes 2. A
                // departure before arrival gives a negative count.
                ts = crDeparture.Subtract(crArrival);
                numOfNights = (short)ts.Days;
                rmCount = crRooms;
                string wsRoomPrice = "";
                #region Segement & Source
                // This block looks up the tariff row's MK_ID and BS_ID for the room type, rate,
                // currency and arrival date. Non-empty values replace crSegment and crBusSource.
                // Any failure here is logged and swallowed, so the booking continues with the
                // caller's values.
                string wsSegSrc = "";
                try
                {
                    string wsArrDt = crArrival.ToString("yyyyMMdd");
                    segmentSplit = null;
                    segment = "";
                    source = "";
                    // Dropping the first two characters of the yyyyMMdd text leaves a
                    // six-character yyMMdd value, which is compared with FROM_DT and TO_DT.
                    wsArrDt = wsArrDt.Substring(2, 6);
                    // ISNULL keeps the concatenation from becoming NULL. MK_ID "CORP" with a NULL
                    // BS_ID yields "CORP -", which splits into "CORP" and "", so only crSegment
                    // changes. No matching row makes wsSegSrc empty, and nothing changes.
                    crSql = " SELECT ISNULL(MK_ID,'') + ' -' + ISNULL(BS_ID,'') AS IDS FROM FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID=@CompanyId AND " +
                        " ROOM_TY_ID=@RoomType AND RATE_TY_ID=@RateType AND CURRENCY_ID=@Currency " +
                        "AND @ArrDt >=FROM_DT AND @ArrDt <= TO_DT";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    cmdTran.Parameters.AddWithValue("@RoomType", crRoomType.Trim());
                    cmdTran.Parameters.AddWithValue("@RateType", crRateCode.Trim());
                    cmdTran.Parameters.AddWithValue("@Currency", crCurrency.Trim());
                    cmdTran.Parameters.AddWithValue("@ArrDt", wsArrDt);
                    wsSegSrc = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                    if (wsSegSrc != "")
                    {
                        segmentSplit = wsSegSrc.Split('-');
                        segment = segmentSplit[0].Trim();
                        source = segmentSplit[1].Trim();
                        // An empty part leaves the existing crSegment or crBusSource untouched
                        // instead of blanking it.
                        if (segment != "") crSegment = segment;
                        if (source != "") crBusSource = source;
                    }
                }
                catch (Exception e)
                {
                    Err = e;
                    // Logging has its own try so that a database log failure cannot escape and
                    // stop the reservation.
                    try
                    {
                        objDbLog = new ClsDataBaseLog();
                        objDbLog.fnCreateLogtoDB(Err.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception e1)
                    {
                        Err1 = e1;
                    }
                }
                #endregion
                // Straight apostrophes in the extra booking details are turned into the HTML
                // entity &rsquo; before being stored in wsCheckin.
                if (crAdditionalDet != null)
                {
                    if (crAdditionalDet != "")
                        wsCheckin = crAdditionalDet.Replace("'","&rsquo;");
                }
                // drBS is reused for several readers. Each must be closed before cmdTran runs its
                // next statement, because a connection without multiple active result sets accepts
                // only one open SqlDataReader at a time.
                SqlDataReader drBS = null;
                if (MODE == "N")
                {
                    // Company-level settings are loaded into class fields that later steps, such
                    // as formatting and CreateFoReserve, can read.
                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    DAGenM = new SqlDataAdapter(cmdTran);
                    DsGenM = new DataSet();

                    DAGenM.Fill(DsGenM);
                    cmdTran.Parameters.Clear();
                    if (DsGenM.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = DsGenM.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = DsGenM.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(DsGenM.Tables[0].Rows[0]["Val_Decim_Limit"]);
                        DefaultNameInd = Convert.ToInt32(DsGenM.Tables[0].Rows[0]["D_Ind"]);
                    }
                    // Only a value of exactly 1 sets MultiLingualInd. Any other value leaves the
                    // flag as it already was rather than resetting it to false.
                    if (Convert.ToString(DsGenM.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && Convert.ToString(DsGenM.Tables[0].Rows[0]["Multi_ln_Ind"]) != "")
                    {
                        if (Convert.ToInt32(DsGenM.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                        {
                            MultiLingualInd = true;
                        }
                    }

                    BaseCurId = DsGenM.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    DefaultDtFormat = Convert.ToInt32(DsGenM.Tables[0].Rows[0]["Def_Dt_Format"]);

                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = @CurrencyId ";
                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CurrencyId", BaseCurId.Trim());
                    // With several rows the last Decim_Nm read is kept; with none, the earlier
                    // value remains.
                    drBS = cmdTran.ExecuteReader();
                    while (drBS.Read())
                    {
                        Decim_Nm = drBS["Decim_Nm"].ToString();
                    }
                    drBS.Close();

                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    // Gend_Ind is assigned only when the scalar converts to non-empty text. A NULL
                    // or a missing row leaves its previous value; otherwise the same query runs a
                    // second time to get the number.
                    sResvNoType = Convert.ToString(cmdTran.ExecuteScalar());
                    if (sResvNoType != "" && sResvNoType != null) Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());

                    // The @CompanyId parameter added for the Fo_Control query is still attached,
                    // so this query reuses it without re-adding.
                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND,ISNULL(Z3_IND,0) AS Z3_IND From Fo_Cont Where Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    drBS = cmdTran.ExecuteReader();
                    while (drBS.Read())
                    {

                        // Each flag is assigned only when its column is non-NULL, so a NULL keeps
                        // the previous value. Z3_IND is wrapped in ISNULL, so TARFIXIND is always
                        // set, falling back to 0.
                        if (drBS["JJ_IND"].ToString() != "" && drBS["JJ_IND"].ToString() != null) JJ_IND = Convert.ToByte(drBS["JJ_IND"]);
                        if (drBS["K2_IND"].ToString() != "") K2_IND = Convert.ToByte(drBS["K2_IND"]);
                        if (drBS["J2_IND"].ToString() != "") J2_IND = Convert.ToByte(drBS["J2_IND"]);
                        if (drBS["W3_IND"].ToString() != "") W3_IND = Convert.ToByte(drBS["W3_IND"]);
                        if (drBS["J1_IND"].ToString() != "") J1_IND = Convert.ToByte(drBS["J1_IND"]);
                        TARFIXIND = Convert.ToInt16(drBS["Z3_IND"]);
                    }
                    drBS.Close();
                    cmdTran.Parameters.Clear();

                    // Apostrophes are removed outright from reservation instructions and special
                    // requests, unlike the additional details, which are entity-encoded.
                    wsRemr1 = crResInst.Replace("'", "");
                    wsRemr2 = crGstSpReq.Replace("'", "");

                    SqlDataReader sqlDR;
                    DataTable rfvwDT;
                    int CompNm = 0;
                    // The N1_IND value from the active row (A_IND=1) decides how the customer
                    // party is matched. A value of 1 matches PARTY_NM against the company name;
                    // anything else, including no row (scalar null converts to 0), matches SHRT_NM
                    // against the short name.
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    CompNm = Convert.ToInt16(cmdTran.ExecuteScalar());
                    if (CompNm == 1)
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyNm";
                        // A null name is sent as an empty string so the parameter always has a
                        // value; @CompanyId from the query before is still on the command.
                        cmdTran.Parameters.AddWithValue("@PartyNm", crResCompany.cmName ?? "");
                    }
                    else
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyNm";
                        cmdTran.Parameters.AddWithValue("@PartyNm", crResCompany.cmShrtNm ?? "");
                    }
                    cmdTran.CommandText = crSql;
                    sqlDR = cmdTran.ExecuteReader();
                    rfvwDT = new DataTable();
                    rfvwDT.Load(sqlDR);
                    cmdTran.Parameters.Clear();
                    // Only the first matching party fills these default codes. When nothing
                    // matches, the fields keep whatever they held before.
                    if (rfvwDT.Rows.Count > 0)
                    {
                        wsCnm = rfvwDT.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = rfvwDT.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = rfvwDT.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = rfvwDT.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = rfvwDT.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = rfvwDT.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = rfvwDT.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = rfvwDT.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = rfvwDT.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = rfvwDT.Rows[0]["RM_ID"].ToString().Trim();
                    }

                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;
                    strTravCrsId = crTrvAgentCode;
                    wsCrDR_A = 0;

                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.UKDATEF);

                    // The default times come back as one string with a '-' between arrival and
                    // departure time. Either part left blank becomes "12:00".
                    string wsArrDepTime = objCmnFunc.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);


                    string[] arr = wsArrDepTime.Split('-');
                    wsAtm = arr[0];
                    wsDtm = arr[1];

                    if (wsAtm.Trim() == "") wsAtm = "12:00";
                    if (wsDtm.Trim() == "") wsDtm = "12:00";

                    wsAfl = "";

                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.UKDATEF);
                    wsDfl = "";

                    wsRmty = crRoomType;
                    strSql = " SELECT * FROM FO_ROOM_TYPE WHERE COMPANY_ID=@CompanyId AND ROOM_TY_ID=@RoomType";
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RoomType", wsRmty.Trim());
                    DataSet ds_rmty = new DataSet();
                    SqlDataAdapter da_rmty = new SqlDataAdapter(cmdTran);
                    da_rmty.Fill(ds_rmty);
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
                    strSql = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateType";
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RateType", wsRtty.Trim());
                    DataSet ds_rtty = new DataSet();
                    SqlDataAdapter da_rtty = new SqlDataAdapter(cmdTran);
                    da_rtty.Fill(ds_rtty);
                    cmdTran.Parameters.Clear();

                    string wsRespNC = String.Empty;

                    wsTramt = 0;
                    // Math.Round with two digits uses banker's rounding by default, so an exact
                    // midpoint goes to the even digit: 10.125 becomes 10.12 and 10.375 becomes
                    // 10.38.
                    wsTramt = System.Math.Round(crTariffAmt, 2);


                    // These extra and package amount fields are reset to zero before the guest and
                    // reservation rows are written.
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

                    // The same gmt instance is handed to CreateGuest, CreateFoReserve and
                    // fnRoomPosLog for this line.
                    GreenwichMeanTime gmt = new GreenwichMeanTime();
                    string wsStrGid = "";
                    // CreateGuest reports success with an empty result. Any text makes this throw,
                    // and since that message matches none of the phrases in the catch, the caller
                    // receives "Reservation Error".
                    string crResult = CreateGuest(cmdTran, gmt).ToString();
                    if (crResult != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }

                    // wsStrCGid is a field, so it collects a comma-separated list of wsCGid values
                    // across calls on the same instance: "" becomes "5", then "5,7". wsStrGid is
                    // local and starts empty, so it only ever holds the current wsPGid.
                    if (wsStrCGid == "") wsStrCGid = wsStrCGid + wsCGid; else wsStrCGid = wsStrCGid + "," + wsCGid;
                    if (wsStrGid == "") wsStrGid = wsStrGid + wsPGid; else wsStrGid = wsStrGid + "," + wsPGid;
                    pIndx = 0;
                    if (pIndx == 0)
                    {
                        // The reservation row is written from the ws* fields filled above. A false
                        // result throws "Reservation error", which the catch reports as
                        // "Reservation Error".
                        if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, gmt, objCmnFunc))
                        {
                            throw new Exception("Reservation error");
                        }

                        // Automatic room allocation runs only when the setting check returns 1.
                        // Allocation errors are logged and swallowed, so the reservation row
                        // already written stays in place.
                        npos = objCmnFunc.fnAutoRoomNoAllocation(crCompanyID, cmdTran, crHotelCode, crGdsCode);
                        if (npos == 1)
                        {
                            try
                            {
                                Hashtable AllocHshT = new Hashtable();
                                // Only the new reservation number is filled in; the other
                                // allocation keys are passed as empty strings.
                                AllocHshT.Add("PRESRVNOS", wsPmrno);
                                AllocHshT.Add("GROUPTAG", "");
                                AllocHshT.Add("CHKFLRPREF", "");
                                AllocHshT.Add("CHKRMSEQ", "");
                                AllocHshT.Add("CHKOPTION", "");
                                AllocHshT.Add("FLOORNO", "");
                                AllocHshT.Add("FROM_IND", "");

                                string AllocRes = objCmnFunc.fnRmRoomAllocates(AllocHshT, crCompanyID, cmdTran, crGdsCode);
                            }
                            catch (Exception ex)
                            {
                                Err = ex;
                                try
                                {
                                    objDbLog = new ClsDataBaseLog();
                                    objDbLog.fnCreateLogtoDB(Err.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                                }
                                catch (Exception ex1)
                                {
                                    Err1 = ex1;
                                }
                            }
                        }
                        
                            try
                            {
                                // A trace record for this line is saved with the mode, arrival,
                                // reservation and event numbers and the external reference. A
                                // failure is logged and does not stop the booking.
                                objCmnFunc.fnSaveTraceRecord(cmdTran, crCompanyID, crHotelCode, crGdsCode, MODE, crConString, crArrival, wsPmrno, wsPmEno, crRoomType, wsRefNo.Trim());
                            }
                            catch (Exception ex)
                            {
                                Err = ex;
                                try
                                {
                                    objDbLog = new ClsDataBaseLog();
                                    objDbLog.fnCreateLogtoDB(Err.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                                }
                                catch (Exception ex1)
                                {
                                    Err1 = ex1;
                                }
                            }
                            try
                            {
                                // Builds one guest-type split and one route covering the whole
                                // stay from arrival to departure, and saves them for this
                                // reservation. The split dates use dd-MM-yyyy and the route dates
                                // use yyyy-MM-dd. Errors here are only kept in Err; they are
                                // neither logged nor rethrown.
                                Routing routeObj = new Routing();

                                List<Splits> listSplit = new List<Splits>();
                                Splits split = new Splits();
                                split.Split = "1";
                                split.Add1 = "";
                                split.Add2 = "";
                                split.Add3 = "";
                                split.Add4 = "";
                                split.Bill_Name = vGstNm;
                                split.Extensions = "";
                                split.GID = wsPGid.ToString();
                                split.Guest_Sno = "1";
                                split.PartyId = crCompanyCode;
                                split.PostCd = "";
                                split.RoomNo = "";
                                split.Settlement = "1";
                                split.SrcId = "";
                                split.Trv_Agent = "";
                                split.Type = "G";
                                split.UserId = crUser;
                                split.FirstName = wsGfnm;
                                split.LastName = wsGlnm;
                                split.Title = wsGtit;
                                split.ArrivalDt = crArrival.ToString("dd-MM-yyyy");
                                split.DepartureDt = crDeparture.ToString("dd-MM-yyyy");
                                listSplit.Add(split);

                                List<Route> RouteList = new List<Route>();
                                Route rObj = new Route();
                                rObj.Assign_To = "1";
                                rObj.End_Dt = crDeparture.ToString("yyyy-MM-dd");
                                rObj.Entire_Stay = "1";
                                rObj.GroupId = "";
                                rObj.ixSplitToNo = "";
                                rObj.ixSplitTax = "";
                                rObj.Percentage = "";
                                rObj.Revenue = "";
                                rObj.Start_Dt = crArrival.ToString("yyyy-MM-dd");
                                rObj.Type = "S";
                                RouteList.Add(rObj);

                                routeObj.Split = listSplit;
                                routeObj.Route = RouteList;

                                objCmnFunc.fnCreateRouting(routeObj, cmdTran, crCompanyID, wsPmrno, wsPmEno.ToString());
                            }
                            catch (Exception ex)
                            {
                                Err = ex;
                            }
                            // Block release runs when either wsRmBlk_Amd or wsRmChInd equals 1.
                            if (wsRmBlk_Amd == 1 || wsRmChInd == 1)
                            {
                                // When W3_IND is 1 the lookup is also narrowed by event number.
                                // Both numbers are appended to the SQL text, while the company
                                // goes in as a parameter.
                                strSql = "Select BLOCK_ROOM_NO,BLOCK_SNO From Fo_Reserve Where Company_ID = @CompanyId";
                                if (W3_IND == 1) strSql = strSql + " And R_No = " + wsPmEno;
                                strSql = strSql + " And Reserve_No = " + wsPmrno;
                                cmdTran.CommandText = strSql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);

                                sqlDR = cmdTran.ExecuteReader();
                                rfvwDT = new DataTable();
                                rfvwDT.Load(sqlDR);
                                cmdTran.Parameters.Clear();
                                if (rfvwDT.Rows.Count != 0)
                                {
                                    // DBNull.Value.ToString() is an empty string, so each pair of
                                    // comparisons checks one thing: both BLOCK_ROOM_NO and
                                    // BLOCK_SNO must hold non-blank text before anything is
                                    // released.
                                    if (rfvwDT.Rows[0]["BLOCK_ROOM_NO"].ToString() != System.DBNull.Value.ToString() && rfvwDT.Rows[0]["BLOCK_ROOM_NO"].ToString() != "" && (rfvwDT.Rows[0]["BLOCK_SNO"].ToString() != System.DBNull.Value.ToString() && rfvwDT.Rows[0]["BLOCK_SNO"].ToString() != ""))
                                    {
                                        // Removes the status-'G' room-position rows tied to that
                                        // block, then clears the block columns on the reservation
                                        // so it no longer points at the removed rows.
                                        strSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND  STATUS_IND='G' AND  ROOM_RESERVE_NO=@BlockRoomNo AND  REG_BLOCK_NO=@BlockSno";
                                        cmdTran.CommandText = strSql;
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                        cmdTran.Parameters.AddWithValue("@BlockRoomNo", rfvwDT.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim());
                                        cmdTran.Parameters.AddWithValue("@BlockSno", rfvwDT.Rows[0]["BLOCK_SNO"].ToString().Trim());
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();
                                        strSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE  Company_ID = @CompanyId";
                                        if (W3_IND == 1) strSql = strSql + " And R_No = " + wsPmEno;
                                        strSql = strSql + " And Reserve_No = " + wsPmrno;
                                        cmdTran.CommandText = strSql;
                                        // Parameters were cleared after the delete, so @CompanyId
                                        // has to be added again for this update.
                                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();

                                        // Only when wsRmChInd is 1 is the block itself set to
                                        // status 9 as well.
                                        if (wsRmChInd == 1)
                                        {
                                            strSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9 WHERE COMPANY_ID=@CompanyId AND  BLOCK_SNO=@BlockSno";
                                            cmdTran.CommandText = strSql;
                                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                            cmdTran.Parameters.AddWithValue("@BlockSno", rfvwDT.Rows[0]["BLOCK_SNO"].ToString().Trim());
                                            cmdTran.ExecuteNonQuery();
                                            cmdTran.Parameters.Clear();
                                        }
                                    }
                                }
                            }

                    }


                    #region " Create Reservation Detils Table."

                    // With pIndx at 0, the detail rows are created for guest index 1.
                    if (!CreateResDetail(pIndx + 1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }

                    #endregion
                    #region "Insert into Fo_Room_Pos"

                    // Room-position rows are written from arrival to departure for the room type
                    // and count, once with code "010" and once with "011". Either call returning
                    // false throws "ROOMS NOT AVAILABLE", which the catch reports as "Rooms Not
                    // Available in PMS".
                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "010", cmdTran, gmt))
                        throw new Exception("ROOMS NOT AVAILABLE");

                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "011", cmdTran, gmt))
                        throw new Exception("ROOMS NOT AVAILABLE");

                    #endregion
                }

                else if (MODE == "A")
                {
                    #region Modify Reservation Code

                    // The amendment path repeats the company, currency, gender and party lookups.
                    // Its Fo_Cont query does not read Z3_IND, so TARFIXIND keeps whatever value it
                    // already had.
                    int wsRmNc = 0, wsRmCnt = 0;
                    // Setting wsReqTy to 2 while wsResty is "E" means no new reservation number is
                    // drawn below, so the existing wsPmrno is updated in place.
                    wsReqTy = 2;
                    string wsRmnc = "";
                    int wsRAdl = 0;
                    StringBuilder sb = new StringBuilder();
                    SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";

                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    DAGenM = new SqlDataAdapter(cmdTran);
                    DsGenM = new DataSet();

                    DAGenM.Fill(DsGenM);
                    cmdTran.Parameters.Clear();
                    if (DsGenM.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = DsGenM.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = DsGenM.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(DsGenM.Tables[0].Rows[0]["Val_Decim_Limit"]);
                        DefaultNameInd = Convert.ToInt32(DsGenM.Tables[0].Rows[0]["D_Ind"]);
                    }
                    if (Convert.ToString(DsGenM.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && Convert.ToString(DsGenM.Tables[0].Rows[0]["Multi_ln_Ind"]) != "")
                    {
                        if (Convert.ToInt32(DsGenM.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                        {
                            MultiLingualInd = true;
                        }
                    }

                    BaseCurId = DsGenM.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    DefaultDtFormat = Convert.ToInt32(DsGenM.Tables[0].Rows[0]["Def_Dt_Format"]);

                    SQL = " Select Decim_Nm From Mst_Currency Where Currency_Id = @CurrencyId ";
                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CurrencyId", BaseCurId.Trim());
                    drBS = cmdTran.ExecuteReader();
                    while (drBS.Read())
                    {
                        Decim_Nm = drBS["Decim_Nm"].ToString();
                    }
                    drBS.Close();

                    SQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    sResvNoType = Convert.ToString(cmdTran.ExecuteScalar());
                    if (sResvNoType != "" && sResvNoType != null) Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());

                    SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont Where Company_ID = @CompanyId";
                    cmdTran.CommandText = SQL;
                    drBS = cmdTran.ExecuteReader();
                    while (drBS.Read())
                    {

                        if (drBS["JJ_IND"].ToString() != "" && drBS["JJ_IND"].ToString() != null) JJ_IND = Convert.ToByte(drBS["JJ_IND"]);
                        if (drBS["K2_IND"].ToString() != "") K2_IND = Convert.ToByte(drBS["K2_IND"]);
                        if (drBS["J2_IND"].ToString() != "") J2_IND = Convert.ToByte(drBS["J2_IND"]);
                        if (drBS["W3_IND"].ToString() != "") W3_IND = Convert.ToByte(drBS["W3_IND"]);
                        if (drBS["J1_IND"].ToString() != "") J1_IND = Convert.ToByte(drBS["J1_IND"]);
                    }
                    drBS.Close();
                    cmdTran.Parameters.Clear();

                    wsRemr1 = crResInst.Replace("'", "");
                    wsRemr2 = crGstSpReq.Replace("'", "");

                    SqlDataReader sqlDRA;
                    DataTable rfvwDTA;
                    int CompNmA = 0;
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    CompNmA = Convert.ToInt16(cmdTran.ExecuteScalar());
                    if (CompNmA == 1)
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyNm";
                        cmdTran.Parameters.AddWithValue("@PartyNm", crResCompany.cmName ?? "");
                    }
                    else
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyNm";
                        cmdTran.Parameters.AddWithValue("@PartyNm", crResCompany.cmShrtNm ?? "");
                    }
                    cmdTran.CommandText = crSql;
                    sqlDRA = cmdTran.ExecuteReader();
                    rfvwDTA = new DataTable();
                    rfvwDTA.Load(sqlDRA);
                    cmdTran.Parameters.Clear();
                    if (rfvwDTA.Rows.Count > 0)
                    {
                        wsCnm = rfvwDTA.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = rfvwDTA.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = rfvwDTA.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = rfvwDTA.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = rfvwDTA.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = rfvwDTA.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = rfvwDTA.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = rfvwDTA.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = rfvwDTA.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = rfvwDTA.Rows[0]["RM_ID"].ToString().Trim();
                    }

                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;
                    strTravCrsId = crTrvAgentCode;
                    if (MODE == "N" && dVal == 0) wsPmEno = fnGetNewFOEventNo(cmdTran);
                    if (MODE == "A") wsResty = "E";
                    else if (MODE == "N") wsResty = MODE;
                    wsCrDR_A = 0;
                    if (wsReqTy == 1) wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == 2 && wsResty == "N") wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == 2 && wsResty == "E")
                    {
                    }

                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.UKDATEF);

                    // An amendment takes arrival and departure times from the caller's ccArrTm and
                    // ccDeptTm instead of the company defaults, with "12:00" used for a blank
                    // value.
                    if (ccArrTm.Trim() != "") wsAtm = ccArrTm;
                    else
                    { wsAtm = "12:00"; }

                    wsAfl = "";

                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.UKDATEF);
                    if (ccDeptTm.Trim() != "") wsDtm = ccDeptTm;
                    else
                    { wsDtm = "12:00"; }
                    wsDfl = "";

                    wsRmty = crRoomType;
                    strSql = " SELECT * FROM FO_ROOM_TYPE  WHERE  Company_id=@CompanyId AND  ROOM_TY_ID=@RoomType";
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RoomType", wsRmty.Trim());
                    DataSet ds_rmty = new DataSet();
                    SqlDataAdapter da_rmty = new SqlDataAdapter(cmdTran);
                    da_rmty.Fill(ds_rmty);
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
                    strSql = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateType";
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    cmdTran.Parameters.AddWithValue("@RateType", wsRtty.Trim());
                    DataSet ds_rtty = new DataSet();
                    SqlDataAdapter da_rtty = new SqlDataAdapter(cmdTran);
                    da_rtty.Fill(ds_rtty);
                    cmdTran.Parameters.Clear();

                    string wsRespNC = String.Empty;

                    wsTramt = 0;
                    wsTramt = System.Math.Round(crTariffAmt, 2);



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


                    string wsStrGid = ""; GreenwichMeanTime gmt = new GreenwichMeanTime();

                    string crResult = CreateGuest(cmdTran, gmt).ToString();
                    if (crResult != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }

                    if (wsStrCGid == "") wsStrCGid = wsStrCGid + wsCGid; else wsStrCGid = wsStrCGid + "," + wsCGid;
                    if (wsStrGid == "") wsStrGid = wsStrGid + wsPGid; else wsStrGid = wsStrGid + "," + wsPGid;
                    // An amendment stops after rewriting the reservation row. Room allocation,
                    // trace, routing, block release, detail rows and room-position rows are not
                    // repeated here.
                    if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, gmt, objCmnFunc))
                    {
                        throw new Exception("Reservation error");
                    }

                    #endregion
                }

                long iResult = wsPmEno, iPMEno = 0;

                if (crPMENo != 0)
                    iPMEno = Convert.ToInt64(crPMENo);

                string crBookTime = string.Empty;
                int iInd = 0;

                // On success the result is the event number settled at the start: new, or reused
                // from crExCrsNo.
                return iResult = wsPmEno;

                #endregion

            }
            catch (Exception ex)
            {
                // Err.ToString() includes the exception type, message, inner exceptions and stack
                // trace, so a phrase anywhere in that text counts. The first match in this order
                // wins. The first four checks are case-sensitive; the later ones upper-case the
                // text first, so any casing matches. For example, "Guest Profile creation error"
                // matches nothing and falls to "Reservation Error".
                Err = ex;
                clsExceptionSTM clsEX = new clsExceptionSTM();
                if (Err.ToString().Contains("Rooms not available in Allocation Block"))
                    crResult = "Rooms not available in Allocation Block";
                else if (Err.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available in PMS";
                else if (Err.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (Err.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if (Err.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (Err.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (Err.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                    crResult = "TIMEOUT EXPIRED";
                else if (Err.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (Err.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else
                    crResult = "Reservation Error";

                // The short message is wrapped into an XML error document together with the token,
                // timing and SOAP credential fields. crResult is then replaced by that XML, which
                // is where the caller finds the error.
                XmlDocument xmlDoc = clsEX.crError(crResult, crToken, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                crResult = xmlDoc.InnerXml.ToString();

                try
                {
                    objDbLog = new ClsDataBaseLog();
                    // The full exception text, not the short message, is logged. A logging failure
                    // is kept in Err1 so it cannot hide the original error.
                    objDbLog.fnCreateLogtoDB(Err.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex1)
                {
                    Err1 = ex1;
                }

                // Zero is the failure signal; the caller must read crResult for the reason.
                return 0;
            }
        }
    }

}
