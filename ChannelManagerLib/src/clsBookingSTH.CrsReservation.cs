/*
 * Creates or amends a front-office reservation for one room stay of an incoming channel booking,
 * using the booking values already held in the class's cr* fields. Every query runs through the
 * caller's cmdTran, and the working values are passed to the helper methods through shared ws*
 * fields. Mode "N" and mode "A" first read the company and control indicators, set the currency
 * and the party defaults, price the stay if no tariff arrived, and create the guest profile. Mode
 * "N" then writes the reservation, with best-effort room allocation, trace, routing and add-ons,
 * and finally guest details and room-position logs. Mode "A" rewrites the guest, the reservation
 * and its detail under the existing numbers. Any exception becomes an XML error in crResult, and
 * the event number is returned in both cases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using System.Net.Http;
using wsInit;
using CommonFunction;
using EncryptDecypt;
using WinTariffPosting;
using WinMail;
using System.Xml.Linq;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {

        /// <summary>
        /// Returns wsPmEno on success and on failure, so the caller must read crResult to tell them
        /// apart. MODE selects the path: "N" builds a new reservation, "A" amends one, and any
        /// other value skips both branches. BNo is copied into VBLKNO only when TrvAgentInd is 1.
        /// dVal is this stay's index, and a new event number is drawn only when it is 0.
        /// dtTrfLogTbl is passed through to CreateFoReserve. cmdTran must carry an open connection,
        /// and its CommandText and Parameters are overwritten by every step.
        /// </summary>
        private long CREATECRRES(string MODE, int Indx, SqlCommand cmdTran, int BNo, Boolean vIsGDS, string cVygId, string crToken, Boolean updRes, int roomStyCnt, int totRoomStyCnt, int dVal, DataTable dtTrfLogTbl)
        {
            // Stays 0 only if neither the try block nor the catch block assigns it; both assign
            // wsPmEno before returning.
            long Pno = 0;
            try
            {
                // Running pax total built from the adult and child counts, e.g. 2 adults, 1 child
                // in crChild1 and none in the other child fields gives i = 3; infants are not
                // counted.
                int i = 0;
                string strWhere = string.Empty;
                DataTable dtTrf = new DataTable();
                clsCommonData clscom = new clsCommonData();

                #region Modifying Reservation

                if (crCrsNo != 0 && crCrsNo.ToString() != "")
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

                if (crAdults != 0)
                {
                    i = i + Convert.ToInt32(crAdults);
                }
                if (crChild1 != 0)
                {
                    i = i + crChild1;
                }
                if (crChild2 != 0)
                {
                    i = i + crChild2;
                }
                if (crChild3 != 0)
                {
                    i = i + crChild3;
                }
                int Hnos = 0;

                // Nights of stay as whole days between arrival and departure, e.g. arrival on the
                // 10th and departure on the 13th gives ts.Days = 3.
                TimeSpan ts = crDeparture.Subtract(crArrival);
                int ND = Convert.ToInt32(ts.Days);

                Hnos = crRooms;
                string vWaitVar = "";
                string sProc = "";

                SqlDataReader rdrTrans = null;
                // A single GreenwichMeanTime instance is handed to CreateGuest, CreateFoReserve
                // and fnRoomPosLog, so all of them work from the same object during this call.
                GreenwichMeanTime GTIME = new GreenwichMeanTime();


                if (MODE == "N")
                {

                    // Company master read: the base currency drives the currency choice below, and
                    // D_IND is stored in DefaultNameInd for the later helpers.
                    sProc = "SELECT BASE_CURRENCY_ID,  ISNULL(D_IND,0)AS D_IND  FROM MST_COMPANY WHERE COMPANY_ID = @COMPANY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                    SqlDataAdapter sdaResx = new SqlDataAdapter(cmdTran);
                    DataSet dsResx = new DataSet();

                    // The adapter runs the shared cmdTran, so the read takes part in whatever
                    // transaction that command carries.
                    sdaResx.Fill(dsResx);
                    if (dsResx.Tables[0].Rows.Count != 0)
                    {
                        DefaultNameInd = Convert.ToInt32(dsResx.Tables[0].Rows[0]["D_Ind"]);
                    }

                    // Row 0 is read without the count check above, so a company with no
                    // MST_COMPANY row throws here, and the outer catch reports "Reservation
                    // Error".
                    BaseCurId = dsResx.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    // Currency rule: with no incoming currency the base currency is used.
                    // Otherwise the channel's GDS_CURRENCY_IND decides. A value of 1 keeps the
                    // booking currency, and any other value forces both wsCurid and crCurrency to
                    // the base currency, so the later tariff and add-on calls see the base
                    // currency too.
                    if (crCurrency == null)
                    {
                        wsCurid = BaseCurId;
                    }
                    else
                    {
                        try
                        {
                            sProc = "SELECT ISNULL(GDS_CURRENCY_IND,0) AS GDS_CURRENCY_IND FROM YYINTM0101 WHERE COMPANY_ID=@COMPANY_ID AND CM_ID=@CM_ID";
                            cmdTran.CommandText = sProc;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                            cmdTran.Parameters.AddWithValue("@CM_ID", crGdsCode ?? "");


                            // ExecuteScalar gives null when no interface row matches, and
                            // Convert.ToInt16(null) yields 0, so an unconfigured channel falls to
                            // the base-currency branch.
                            Int16 sSsp = Convert.ToInt16(cmdTran.ExecuteScalar());
                            if (sSsp == 1)
                                wsCurid = crCurrency;
                            else
                            {
                                wsCurid = BaseCurId;
                                crCurrency = wsCurid;
                            }
                        }
                        catch (Exception ex)
                        {
                            // When the lookup fails, only wsCurid falls back to the base currency;
                            // crCurrency keeps the incoming code.
                            wsCurid = BaseCurId;
                        }
                    }
                    try
                    {
                        if (BaseCurId != crCurrency)
                        {
                        }

                    }
                    catch (Exception ex)
                    {
                    }


                    sProc = " SELECT GEND_IND FROM FO_CONTROL  WHERE  COMPANY_ID = @COMPANY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                    // Convert.ToString turns a null scalar or DBNull into "", so Gend_Ind keeps
                    // its previous value when there is no row or the column is NULL.
                    string sSp = Convert.ToString(cmdTran.ExecuteScalar());
                    if (sSp != "" && sSp != null)
                        Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());

                    // Reads the front-office control indicators. Z3_IND, J11_IND and I10_IND are
                    // wrapped in ISNULL, so they always convert. The other columns are copied only
                    // when their text is non-empty, and because DBNull prints as "", a NULL column
                    // leaves the existing field value. If several rows come back, the last row
                    // wins.
                    sProc = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND,ISNULL(Z3_IND,0) AS Z3_IND,ISNULL(J11_IND,0) AS J11_IND, ISNULL(I10_IND ,0) AS AUTOCHRGIND FROM FO_CONT WHERE COMPANY_ID = @COMPANY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                    rdrTrans = cmdTran.ExecuteReader();
                    while (rdrTrans.Read())
                    {

                        if (rdrTrans["JJ_IND"].ToString() != "" && rdrTrans["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(rdrTrans["JJ_IND"]);
                        if (rdrTrans["K2_IND"].ToString() != "")
                            K2_IND = Convert.ToByte(rdrTrans["K2_IND"]);
                        if (rdrTrans["J2_IND"].ToString() != "")
                            J2_IND = Convert.ToByte(rdrTrans["J2_IND"]);
                        if (rdrTrans["W3_IND"].ToString() != "")
                            W3_IND = Convert.ToByte(rdrTrans["W3_IND"]);
                        if (rdrTrans["J1_IND"].ToString() != "")
                            J1_IND = Convert.ToByte(rdrTrans["J1_IND"]);
                        if (rdrTrans["AUTOCHRGIND"].ToString() != "")
                            AutoChrgApplInd = Convert.ToByte(rdrTrans["AUTOCHRGIND"]);
                        TARFIXIND = Convert.ToInt16(rdrTrans["Z3_IND"]);

                        TrvAgentInsertInd = Convert.ToInt16(rdrTrans["J11_IND"]);

                    }
                    // The reader must be closed before cmdTran runs again on the same connection;
                    // an open data reader makes the next command on that connection fail.
                    rdrTrans.Close();


                    // The reservation instructions and the guest's special request become the two
                    // remark fields that CreateFoReserve later writes.
                    wsRemr1 = crResInst;
                    wsRemr2 = crGstSpReq;
                    int intPartyAct = 0;
                    // Reads the active interface row (A_IND = 1). N1_IND chooses whether the party
                    // is matched by full name or by short name, and ADDONIND is one of the two
                    // switches for add-on creation. Any error here is swallowed, which leaves
                    // intPartyAct at 0 (short-name match) and AutoChrgIndIntfc unchanged.
                    try
                    {
                        crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND,ISNULL(ADDON_IND,0) AS ADDONIND FROM YYINTM0105 WHERE COMPANY_ID=@COMPANY_ID AND A_IND=1";
                        cmdTran.CommandText = crSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                        SqlDataReader sqldrCtrl1 = cmdTran.ExecuteReader();
                        DataTable sqldtCtrl1 = new DataTable();
                        sqldtCtrl1.Load(sqldrCtrl1);
                        if (sqldtCtrl1.Rows.Count > 0)
                        {
                            intPartyAct = Convert.ToInt16(sqldtCtrl1.Rows[0]["N1_IND"].ToString().Trim());
                            AutoChrgIndIntfc = Convert.ToInt16(sqldtCtrl1.Rows[0]["ADDONIND"].ToString().Trim());
                        }
                    }
                    catch
                    {
                    }

                    // Both queries match the incoming company name against customer parties
                    // (PARTY_TY_ID 'C'); they differ only in the column compared, PARTY_NM or
                    // SHRT_NM.
                    if (intPartyAct == 1)
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@COMPANY_ID AND PARTY_TY_ID='C' AND PARTY_NM=@PARTY";
                    }
                    else
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@COMPANY_ID AND PARTY_TY_ID='C' AND SHRT_NM=@PARTY";
                    }
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@PARTY", crResCompany.cmName ?? "");
                    SqlDataReader sqldr = cmdTran.ExecuteReader();
                    DataTable sqldt = new DataTable();
                    sqldt.Load(sqldr);
                    // On a match, the party's defaults (payment mode, market segment, source,
                    // guest type, billing instruction, guest status, channel, reservation mode)
                    // fill the ws* fields, and crCompanyCode is replaced by the party id. With no
                    // match, all of these keep their earlier values.
                    if (sqldt.Rows.Count > 0)
                    {
                        wsCnm = sqldt.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = sqldt.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = sqldt.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = sqldt.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = sqldt.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = sqldt.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = sqldt.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = sqldt.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = sqldt.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = sqldt.Rows[0]["RM_ID"].ToString().Trim();

                        try
                        {
                            if (crCompanyCode != "")
                            {

                                // Finds the active salesperson linked to the party. A null scalar
                                // becomes "" through Convert.ToString, so a party without a
                                // salesperson sets wsSalp to empty; errors are ignored.
                                crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND  A.COMPANY_ID=@COMPANY_ID AND A.C_ID =@C_ID AND B.ACTIVE_IND = 1";
                                cmdTran.CommandText = crSql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                                cmdTran.Parameters.AddWithValue("@C_ID", crCompanyCode ?? "");
                                wsSalp = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }



                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;
                    strTravCrsId = crTrvAgentCode;

                    // A new event number is drawn only for the first stay (dVal == 0). For later
                    // stays wsPmEno keeps the value from an earlier call, so those stays reuse it.
                    if (MODE == "N"
                        && dVal == 0
                        )
                        wsPmEno = fnGetNewFOEventNo(cmdTran);
                    else if (MODE == "A")
                        wsPmEno = fnGetNewFOEventNo(updRes.ToString(), cmdTran);
                    if (MODE == "A") //update Possible
                        wsResty = "E";
                    else if (MODE == "N")
                        wsResty = MODE;
                    wsCrDR_A = 0;
                    // Reserve number rule: wsReqTy 1 always draws a new number, and wsReqTy 2
                    // draws one for new reservations ("N"). For an amendment ("E") the current
                    // wsPmrno is kept. Any other wsReqTy also keeps the current number.
                    if (wsReqTy == 1)
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == 2 && (wsResty == "N"))
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == 2 && (wsResty == "E"))
                    {
                    }

                    // Dates are kept as ISO-formatted strings in wsAdt and wsDdt; later steps
                    // reformat them from these strings.
                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.ISO);
                    // The default times come back as "arrival-departure" and are split on '-'. For
                    // example, "14:00-" gives wsAtm "14:00" and an empty wsDtm, which becomes
                    // "12:00". A value without '-' makes Timings[1] throw, and in this branch that
                    // reaches the outer catch.
                    string DefArrDepTimings = clscom.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);
                    string[] Timings = DefArrDepTimings.Split('-');
                    wsAtm = Timings[0];
                    wsDtm = Timings[1];
                    if (wsAtm.Trim() == "")
                        wsAtm = "12:00";
                    if (wsDtm.Trim() == "")
                        wsDtm = "12:00";
                    wsAfl = "";

                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.ISO);
                    wsDfl = "";

                    // Only for the "WIN" channel code is the status taken from the booking. Status
                    // 3 also needs a date in wsTNT_DT: the reconfirm date when one is given,
                    // otherwise the arrival date reformatted.
                    if (crGdsCode == "WIN")
                    {
                        wsStat = Convert.ToByte(crReserveSts);
                        if (wsStat == 3)
                        {
                            if (crReConfirmDt == "")
                                wsTNT_DT = wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.ISO_);
                            else
                                wsTNT_DT = crReConfirmDt;
                        }
                    }

                    wsRmty = crRoomType;

                    sProc = " SELECT * FROM FO_ROOM_TYPE WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", wsRmty.Trim());
                    SqlDataAdapter sdPos = new SqlDataAdapter(cmdTran);
                    DataSet dsPos = new DataSet();
                    sdPos.Fill(dsPos);
                    if (dsPos == null || dsPos.Tables[0].Rows.Count == 0)
                    {
                    }

                    // The room count is held as text; fnRoomPosLog below converts it back with
                    // Convert.ToInt16.
                    wsRms = crRooms.ToString();
                    wsAdl = crAdults;
                    // The block number is applied only for travel-agent bookings with a positive
                    // BNo. Otherwise VBLKNO keeps whatever it already held.
                    if (TrvAgentInd == 1 && BNo > 0)
                        VBLKNO = BNo;
                    vUsrBlkPrv = 10;

                    wsCh1 = crChild1;
                    wsCh2 = crChild2;
                    wsCh3 = crChild3;
                    wsCh4 = 0;
                    wsInf = crInfant;
                    wsRtty = crRateCode;



                    sProc = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@COMPANY_ID AND RATE_TY_ID=@RATE_TY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@RATE_TY_ID", wsRtty.Trim());
                    SqlDataAdapter sdRat = new SqlDataAdapter(cmdTran);
                    DataSet dsRat = new DataSet();
                    sdRat.Fill(dsRat);
                    if (dsRat == null || dsRat.Tables[0].Rows.Count == 0)
                    {
                    }


                    string strQry = string.Empty;

                    wsTramt = 0;
                    // A zero tariff means none was sent, so the rate is priced from the room type,
                    // rate code, currency and arrival date. The pax count adds adults and the
                    // three child groups, e.g. 2 + 1 + 0 + 0 = 3. The result, or the incoming
                    // amount, is then rounded to two decimals, e.g. 123.456 becomes 123.46.
                    if (crTariffAmt == 0)
                    {
                        int Tpax = wsAdl + wsCh1 + wsCh2 + wsCh3;
                        crTariffAmt = fnGetTariff(crCompanyID, wsRmty, Tpax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
                    }

                    wsTramt = Math.Round(crTariffAmt, 2);

                    // Extra-bed and plan amounts are zeroed before CreateFoReserve reads them, so
                    // values left in these shared fields by an earlier call do not carry into this
                    // stay.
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

                    // Guest profile loop. CreateGuest sets wsPGid and returns the company id by
                    // ref. The stored first and last names are then read back and compared with
                    // the first incoming guest. If both names differ, the mismatch is logged,
                    // wsPGid is cleared and CreateGuest runs again. This happens at most three
                    // times (j = 0, 1, 2), and the fourth mismatch ends the loop with
                    // blnGuestMismatch set.
                    int j = 0;
                    bool blnGuestMismatch = false;
                    while (true)
                    {
                        strWhere = "";
                        string CompanyId = "";
                        string vBookNo = CreateGuest(cmdTran, GTIME, ref CompanyId).ToString();
                        if (vBookNo != "")
                        {
                            // This throw sits outside the inner try, so it goes straight to the
                            // outer catch. There "Guest Profile creation  error" matches none of
                            // the known texts and is reported as "Reservation Error".
                            throw new Exception("Guest Profile creation  error");

                        }
                        try
                        {
                            ClsDataBaseLog clsDbLog1 = new ClsDataBaseLog();
                            string strCdtFName = "";
                            string strCdtLName = "";
                            // Reads back the profile that CreateGuest just wrote, using the
                            // company id it returned and not crCompanyID.
                            sProc = "SELECT O1_NM, P1_NM  FROM FO_GUEST WHERE COMPANY_ID=@COMPANY_ID AND  GUEST_ID=" + wsPGid + "";
                            cmdTran.CommandText = sProc;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", CompanyId ?? "");
                            DataTable dtPrfl = new DataTable();
                            SqlDataReader rdrPRF = cmdTran.ExecuteReader();
                            dtPrfl.Load(rdrPRF);
                            // With no profile row, the guest is accepted as is and the loop ends.
                            if (dtPrfl.Rows.Count > 0)
                            {
                                strCdtFName = dtPrfl.Rows[0]["O1_NM"].ToString().Trim();
                                strCdtLName = dtPrfl.Rows[0]["P1_NM"].ToString().Trim();

                                // The retry fires only when both names differ; one matching name
                                // is enough to accept. For example, equal first names with
                                // different last names are accepted.
                                if (strCdtFName != crResGuest[0].gsFirstName.Trim()
                                    && strCdtLName != crResGuest[0].gsLastName.Trim()
                                    )
                                {
                                    if (j < 3)
                                    {
                                        string strProdInfo = "XML FirstName=" + strCdtFName + " DataBase FirstName" +
                                            crResGuest[0].gsFirstName.Trim() + " XML LastName=" + strCdtLName
                                            + " DataBase LastName" + crResGuest[0].gsLastName.Trim() + "";
                                        clsDbLog1.fnCreateLogtoDB("Guest Creation Id issue GuestDet=" + strProdInfo + " SqlQuery=" + sProc,
                                            crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                                        // wsPGid is cleared before the next pass, so CreateGuest
                                        // starts again without the profile id that failed the
                                        // check.
                                        wsPGid = 0;
                                        j++;
                                        continue;
                                    }
                                    else
                                    {
                                        blnGuestMismatch = true;
                                        break;
                                    }
                                }
                                else
                                    break;
                            }
                            else
                                break;
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                ClsDataBaseLog clsDbLog = new ClsDataBaseLog();
                                clsDbLog.fnCreateLogtoDB(ex.Message.ToString(),
                                         crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                            catch (Exception ex1)
                            {
                            }
                            // Any error while checking names is logged (a logging failure is
                            // ignored) and ends the loop. The current wsPGid is kept and
                            // blnGuestMismatch stays false, so processing continues.
                            break;
                        }
                    }


                    if (blnGuestMismatch)
                        throw new Exception("Guest Profile creation  error");

                    // wsStrCGid builds a comma-separated list that grows with each call while the
                    // field is not reset, e.g. "" becomes "17", then "17,18".
                    if (wsStrCGid == "")
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;

                    // strWhere is reset at the top of every loop pass, so at this point it always
                    // ends up holding just the current wsPGid.
                    if (strWhere == "")
                        strWhere = strWhere + wsPGid;
                    else
                        strWhere = strWhere + "," + wsPGid;


                    // iInc is fixed at 0, so the block below runs for every new booking, and
                    // CreateResDetail later receives 1.
                    int iInc = 0;
                    if (iInc == 0)
                    {


                        // CreateFoReserve writes the reservation from the shared ws* fields. A
                        // false result aborts the stay with "Reservation error", which the outer
                        // catch reports as "Reservation Error".
                        if (!(CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, GTIME, clscom)))
                        {
                            throw new Exception("Reservation error");
                        }


                        // Rooms are auto-allocated only when fnAutoRoomNoAllocation returns 1 for
                        // this company, hotel and channel. The allocator receives the reserve
                        // number, with every other option blank. An allocation error is logged and
                        // does not stop the booking.
                        int intAuto = clscom.fnAutoRoomNoAllocation(crCompanyID, cmdTran, crHotelCode, crGdsCode);
                        if (intAuto == 1
                            )
                        {
                            try
                            {
                                Hashtable htRoom = new Hashtable();
                                htRoom.Add("PRESRVNOS", wsPmrno);
                                htRoom.Add("GROUPTAG", "");
                                htRoom.Add("CHKFLRPREF", "");
                                htRoom.Add("CHKRMSEQ", "");
                                htRoom.Add("CHKOPTION", "");
                                htRoom.Add("FLOORNO", "");
                                htRoom.Add("FROM_IND", "");
                                string strRep = clscom.fnRmRoomAllocates(htRoom, crCompanyID, cmdTran, crGdsCode);
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    ClsDataBaseLog clsDbLog = new ClsDataBaseLog();
                                    clsDbLog.fnCreateLogtoDB(ex.Message.ToString(),
                                             crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                                }
                                catch (Exception ex1)
                                {
                                }
                            }

                            try
                            {
                                // Checks the reservation rows under this event number (status 9
                                // excluded). blnRoomStatus ends true only if every row has a block
                                // room number: the first blank one sets it false and stops the
                                // scan, and no rows leaves it false.
                                crSql = "SELECT ISNULL(BLOCK_ROOM_NO,'') AS ROOMNO,O_NM FROM FO_RESERVE WHERE COMPANY_ID=@COMPANY_ID AND  R_NO="
                                    + Convert.ToInt64(wsPmEno) + " AND RESERVE_STATUS !=9";
                                DataTable dtrmno = new DataTable();
                                cmdTran.CommandText = crSql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                                SqlDataReader sqldr1 = cmdTran.ExecuteReader();
                                dtrmno.Load(sqldr1);
                                string strRoomNumbers = "";
                                bool blnRoomStatus = false;
                                string strGuestName = "";
                                if (dtrmno.Rows.Count > 0)
                                {
                                    for (int rmstat = 0; rmstat < dtrmno.Rows.Count; rmstat++)
                                    {
                                        strRoomNumbers = dtrmno.Rows[rmstat]["ROOMNO"].ToString().Trim();
                                        strGuestName = dtrmno.Rows[rmstat]["O_NM"].ToString().Trim();
                                        if (strRoomNumbers != "")
                                            blnRoomStatus = true;
                                        else
                                        {
                                            blnRoomStatus = false;
                                            break;
                                        }
                                    }
                                }

                                // A failure trace is written when any room is missing. It carries
                                // the guest name from the last row read and reserve number 0;
                                // errors here are ignored.
                                if (!blnRoomStatus)
                                    clscom.fnSaveTraceRecord_Failure(crCompanyID, crHotelCode, crGdsCode, MODE, crConString,
                                        crArrival, 0, wsPmEno, crRoomType, strGuestName, "Auto Room Allocation Failed",
                                        "Auto Room not allocated");
                            }
                            catch (Exception ex)
                            {
                            }
                        }


                        try
                        {
                            // The trace record stores the reserve and event numbers with the
                            // channel reference. A failure is only logged, so the reservation is
                            // kept.
                            clscom.fnSaveTraceRecord(cmdTran, crCompanyID, crHotelCode, crGdsCode,
                                MODE, crConString, crArrival, wsPmrno, wsPmEno, crRoomType, wsRefNo.Trim());
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                ClsDataBaseLog clsDbLog = new ClsDataBaseLog();
                                clsDbLog.fnCreateLogtoDB(ex.Message.ToString(),
                                         crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                            catch (Exception ex1)
                            {
                            }

                        }

                        // Default billing routing: one split (split 1, type "G", settlement 1) for
                        // the profile guest and the party, and one route of type "S" covering the
                        // entire stay from arrival to departure. Split dates use dd-MM-yyyy and
                        // route dates use yyyy-MM-dd. Any error is ignored.
                        try
                        {
                            //Routing Save
                            Routing objR = new Routing();
                            List<Splits> objLstRoomSplit = new List<Splits>();
                            Splits objSplit = new Splits();
                            objSplit.Split = "1";
                            objSplit.Add1 = "";
                            objSplit.Add2 = "";
                            objSplit.Add3 = "";
                            objSplit.Add4 = "";
                            objSplit.Bill_Name = vGstNm;
                            objSplit.Extensions = "";
                            objSplit.GID = wsPGid.ToString();
                            objSplit.Guest_Sno = "1";
                            objSplit.PartyId = crCompanyCode;
                            objSplit.PostCd = "";
                            objSplit.RoomNo = "";
                            objSplit.Settlement = "1";
                            objSplit.SrcId = "";
                            objSplit.Trv_Agent = "";
                            objSplit.Type = "G";
                            objSplit.UserId = crUser;
                            objSplit.FirstName = wsGfnm;
                            objSplit.LastName = wsGlnm;
                            objSplit.Title = wsGtit;
                            objSplit.ArrivalDt = crArrival.ToString("dd-MM-yyyy");
                            objSplit.DepartureDt = crDeparture.ToString("dd-MM-yyyy");
                            objLstRoomSplit.Add(objSplit);
                            List<Route> objLstRoomRoute = new List<Route>();
                            Route objRoute = new Route();
                            objRoute.Assign_To = "1";
                            objRoute.End_Dt = crDeparture.ToString("yyyy-MM-dd");
                            objRoute.Entire_Stay = "1";
                            objRoute.GroupId = "";
                            objRoute.ixSplitToNo = "";
                            objRoute.ixSplitTax = "";
                            objRoute.Percentage = "";
                            objRoute.Revenue = "";
                            objRoute.Start_Dt = crArrival.ToString("yyyy-MM-dd");
                            objRoute.Type = "S";
                            objLstRoomRoute.Add(objRoute);
                            objR.Split = objLstRoomSplit;
                            objR.Route = objLstRoomRoute;
                            clscom.fnCreateRouting(objR, cmdTran, crCompanyID, wsPmrno, wsPmEno.ToString());
                        }
                        catch (Exception ex)
                        {
                        }

                        try
                        {
                            // Add-on items are created only for a new booking when both switches
                            // are 1: the FO_CONT I10_IND value (AutoChrgApplInd) and the interface
                            // ADDONIND value (AutoChrgIndIntfc). They are posted in crCurrency,
                            // which the currency step may have set to the base currency. Errors
                            // are ignored.
                            if (MODE == "N"
                                && AutoChrgApplInd == 1
                                && AutoChrgIndIntfc == 1)
                            {

                                clscom.fnCreateAddon(crAddOnItems, crCompanyID, wsPmrno.ToString(), cmdTran, crCurrency, crArrival.ToString("yyyy-MM-dd"),crDeparture.ToString("yyyy-MM-dd"));
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        // When wsRmBlk_Amd or wsRmChInd is 1, any block room held by this
                        // reservation is released. The reservation is found by reserve number, and
                        // also by event number when W3_IND is 1.
                        if (wsRmBlk_Amd == 1 || wsRmChInd == 1)
                        {

                            sProc = "Select BLOCK_ROOM_NO,BLOCK_SNO From Fo_Reserve Where Company_ID = @COMPANY_ID";
                            if (W3_IND == 1)
                                sProc = sProc + " And R_No = " + wsPmEno;
                            sProc = sProc + " And Reserve_No = " + wsPmrno;
                            cmdTran.CommandText = sProc;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                            SqlDataReader sqlrd2 = cmdTran.ExecuteReader();
                            DataTable sqldt2 = new DataTable();
                            sqldt2.Load(sqlrd2);

                            if (sqldt2.Rows.Count != 0)
                            {

                                // Only the first returned row is examined, and it needs both the
                                // block room number and the block serial. DBNull prints as "", so
                                // a NULL column fails the check just as an empty one does.
                                if (sqldt2.Rows[0]["BLOCK_ROOM_NO"].ToString() != System.DBNull.Value.ToString() &&
                                    sqldt2.Rows[0]["BLOCK_ROOM_NO"].ToString() != ""
                                    &&
                                    (sqldt2.Rows[0]["BLOCK_SNO"].ToString() != System.DBNull.Value.ToString()
                                    && sqldt2.Rows[0]["BLOCK_SNO"].ToString() != ""))
                                {
                                    // Release order: first the held ('G') room-position rows for
                                    // that room and block are deleted, then the block fields on
                                    // the reservation are cleared. When wsRmChInd is 1, the block
                                    // itself is also set to status 9.
                                    sProc = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@COMPANY_ID AND  STATUS_IND='G' " +
                                        "AND  ROOM_RESERVE_NO=@ROOM_RESERVE_NO " +
                                        "AND  REG_BLOCK_NO=@REG_BLOCK_NO";
                                    cmdTran.CommandText = sProc;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                                    cmdTran.Parameters.AddWithValue("@ROOM_RESERVE_NO", sqldt2.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim());
                                    cmdTran.Parameters.AddWithValue("@REG_BLOCK_NO", sqldt2.Rows[0]["BLOCK_SNO"].ToString().Trim());


                                    cmdTran.ExecuteNonQuery();
                                    sProc = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE  Company_ID = @COMPANY_ID";
                                    if (W3_IND == 1)
                                        sProc = sProc + " And R_No = " + wsPmEno;
                                    sProc = sProc + " And Reserve_No = " + wsPmrno;
                                    cmdTran.CommandText = sProc;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                    cmdTran.ExecuteNonQuery();
                                    if (wsRmChInd == 1)
                                    {
                                        sProc = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9 WHERE COMPANY_ID=@COMPANY_ID" +
                                               " AND  BLOCK_SNO=@BLOCK_SNO";
                                        cmdTran.CommandText = sProc;
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                        cmdTran.Parameters.AddWithValue("@BLOCK_SNO", sqldt2.Rows[0]["BLOCK_SNO"].ToString().Trim());

                                        cmdTran.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }


                    // Writes the guest detail rows for the reservation. A false result aborts with
                    // "Guest detail creation error", which the outer catch reports as "Reservation
                    // Error".
                    if (!CreateResDetail(iInc + 1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }


                    // Records room positions for the stay dates under two codes, "010" and then
                    // "011". If either call returns false, "ROOMS NOT AVAILABLE" is thrown, and
                    // the catch turns it into "Rooms Not Available".
                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "010", cmdTran, GTIME))
                        throw new Exception("ROOMS NOT AVAILABLE");


                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "011", cmdTran, GTIME))
                        throw new Exception("ROOMS NOT AVAILABLE");

                }
                #endregion
                else if (MODE == "A")
                {


                    #region UPDATE

                    int iInc = 0;

                    // wsReqTy is forced to 2, and wsResty becomes "E" below, so the reserve-number
                    // step keeps the existing wsPmrno instead of drawing a new one.
                    wsReqTy = 2;
                    string vResNo = "";
                    int tmp_IncNo = 0;
                    string QryUpdt = "";
                    StringBuilder stb1;
                    stb1 = new StringBuilder();



                    sProc = "Select Base_Currency_Id,  isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @COMPANY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                    SqlDataAdapter sdaRes = new SqlDataAdapter(cmdTran);
                    DataSet dsRes = new DataSet();

                    sdaRes.Fill(dsRes);
                    if (dsRes.Tables[0].Rows.Count != 0)
                    {
                        DefaultNameInd = Convert.ToInt32(dsRes.Tables[0].Rows[0]["D_Ind"]);
                    }


                    // As in the new-booking path, row 0 is read even when the company query
                    // returned no rows, so a missing company throws and ends in the outer catch.
                    BaseCurId = dsRes.Tables[0].Rows[0]["Base_Currency_ID"].ToString();

                    if (crCurrency == null)
                    {
                        wsCurid = BaseCurId;
                    }
                    else
                    {
                        try
                        {
                            sProc = "SELECT ISNULL(GDS_CURRENCY_IND,0) AS GDS_CURRENCY_IND FROM YYINTM0101 WHERE COMPANY_ID=@COMPANY_ID AND CM_ID=@CM_ID";
                            cmdTran.CommandText = sProc;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                            cmdTran.Parameters.AddWithValue("@CM_ID", crGdsCode ?? "");
                            int sSsp = Convert.ToInt16(cmdTran.ExecuteScalar());

                            if (sSsp == 1)
                                wsCurid = crCurrency;
                            else
                            {
                                wsCurid = BaseCurId;
                                crCurrency = wsCurid;
                            }
                        }
                        catch (Exception ex)
                        {
                            wsCurid = BaseCurId;
                        }
                    }


                    sProc = " Select Gend_Ind From Fo_Control  Where  Company_ID = @COMPANY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                    string sSsp1 = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
                    if (sSsp1 != "" && sSsp1 != null)
                        Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());

                    // This read leaves out I10_IND, so AutoChrgApplInd keeps its previous value
                    // during an amendment.
                    sProc = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND,ISNULL(Z3_IND,0) AS Z3_IND,ISNULL(J11_IND,0) AS J11_IND From Fo_Cont Where Company_ID = @COMPANY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                    rdrTrans = cmdTran.ExecuteReader();
                    while (rdrTrans.Read())
                    {
                        if (rdrTrans["JJ_IND"].ToString() != "" && rdrTrans["JJ_IND"].ToString() != null)
                            JJ_IND = Convert.ToByte(rdrTrans["JJ_IND"]);
                        if (rdrTrans["K2_IND"].ToString() != "")
                            K2_IND = Convert.ToByte(rdrTrans["K2_IND"]);
                        if (rdrTrans["J2_IND"].ToString() != "")
                            J2_IND = Convert.ToByte(rdrTrans["J2_IND"]);
                        if (rdrTrans["W3_IND"].ToString() != "")
                            W3_IND = Convert.ToByte(rdrTrans["W3_IND"]);
                        if (rdrTrans["J1_IND"].ToString() != "")
                            J1_IND = Convert.ToByte(rdrTrans["J1_IND"]);

                        TARFIXIND = Convert.ToInt16(rdrTrans["Z3_IND"]);

                        TrvAgentInsertInd = Convert.ToInt16(rdrTrans["J11_IND"]);

                    }
                    rdrTrans.Close();


                    wsRemr1 = crResInst;
                    wsRemr2 = crGstSpReq;

                    int intPartyAct = 0;
                    // Unlike the new-booking path, this read has no local try block, so a failure
                    // goes to the outer catch. A missing row converts to 0, which selects the
                    // short-name match. ADDONIND is not read here.
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@COMPANY_ID AND A_IND=1";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                    intPartyAct = Convert.ToInt16(cmdTran.ExecuteScalar());
                    if (intPartyAct == 1)
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@COMPANY_ID AND PARTY_TY_ID='C' AND PARTY_NM=@PARTY";
                    }
                    else
                    {
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@COMPANY_ID AND PARTY_TY_ID='C' AND SHRT_NM=@PARTY";
                    }
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@PARTY", crResCompany.cmName ?? "");
                    SqlDataReader sqldr = cmdTran.ExecuteReader();
                    DataTable sqldt = new DataTable();
                    sqldt.Load(sqldr);
                    if (sqldt.Rows.Count > 0)
                    {
                        wsCnm = sqldt.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = sqldt.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = sqldt.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = sqldt.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = sqldt.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = sqldt.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = sqldt.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = sqldt.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = sqldt.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = sqldt.Rows[0]["RM_ID"].ToString().Trim();

                        try
                        {
                            if (crCompanyCode != "")
                            {

                                crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND  A.COMPANY_ID=@COMPANY_ID AND A.C_ID =@C_ID AND B.ACTIVE_IND = 1";
                                cmdTran.CommandText = crSql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                                cmdTran.Parameters.AddWithValue("@C_ID", crCompanyCode ?? "");
                                wsSalp = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
                            }
                        }
                        catch (Exception ex)
                        {
                        }



                    }

                    wsvoucherNo = crVouchNo;
                    wsRefNo = criHResId;
                    strTravCrsId = crTrvAgentCode;

                    // Inside the amendment branch MODE is "A", so no new event number is drawn;
                    // the reservation is updated under the wsPmEno already set.
                    if (MODE == "N"
                        && dVal == 0
                        )
                        wsPmEno = fnGetNewFOEventNo(cmdTran);

                    if (MODE == "A") //update Possible
                        wsResty = "E";
                    else if (MODE == "N")
                        wsResty = MODE;
                    wsCrDR_A = 0;
                    if (wsReqTy == 1)
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == 2 && (wsResty == "N"))
                        wsPmrno = fnGetNewFOReserveNo(cmdTran);
                    else if (wsReqTy == 2 && (wsResty == "E"))
                    {
                    }



                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.ISO);
                    // Here a failed default-time lookup, or a result without '-', falls back to
                    // ccArrTm and ccDeptTm. Each blank value becomes "12:00".
                    try
                    {
                        string DefArrDepTimings = clscom.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);
                        string[] Timings = DefArrDepTimings.Split('-');
                        wsAtm = Timings[0];
                        wsDtm = Timings[1];
                        if (wsAtm.Trim() == "")
                            wsAtm = "12:00";
                        if (wsDtm.Trim() == "")
                            wsDtm = "12:00";

                    }
                    catch (Exception ex)
                    {
                        if (ccArrTm.Trim() != "")
                            wsAtm = ccArrTm;
                        else
                            wsAtm = "12:00";

                        if (ccDeptTm.Trim() != "")
                            wsDtm = ccDeptTm;
                        else
                            wsDtm = "12:00";
                    }
                    wsAfl = "";

                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.ISO);
                    wsDfl = "";

                    if (crGdsCode == "WIN")
                    {
                        wsStat = Convert.ToByte(crReserveSts);
                        if (wsStat == 3)
                        {
                            if (crReConfirmDt == "")
                                wsTNT_DT = wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.ISO_);
                            else
                                wsTNT_DT = crReConfirmDt;
                        }
                    }

                    wsRmty = crRoomType;

                    sProc = " SELECT * FROM FO_ROOM_TYPE WHERE Company_id=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", wsRmty.Trim());
                    SqlDataAdapter sdPos = new SqlDataAdapter(cmdTran);
                    DataSet dsPos = new DataSet();
                    sdPos.Fill(dsPos);
                    if (dsPos == null || dsPos.Tables[0].Rows.Count == 0)
                    {
                    }

                    wsRms = crRooms.ToString();
                    wsAdl = crAdults;
                    if (TrvAgentInd == 1 && BNo > 0)
                        VBLKNO = BNo;
                    vUsrBlkPrv = 10;

                    wsCh1 = crChild1;
                    wsCh2 = crChild2;
                    wsCh3 = crChild3;
                    wsCh4 = 0;
                    wsInf = crInfant;
                    wsRtty = crRateCode;


                    sProc = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@COMPANY_ID AND RATE_TY_ID=@RATE_TY_ID";
                    cmdTran.CommandText = sProc;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@RATE_TY_ID", wsRtty.Trim());
                    SqlDataAdapter sdRat = new SqlDataAdapter(cmdTran);
                    DataSet dsRat = new DataSet();
                    sdRat.Fill(dsRat);
                    if (dsRat == null || dsRat.Tables[0].Rows.Count == 0)
                    {
                    }

                    string strQry = string.Empty;

                    wsTramt = 0;

                    // The tariff rule matches the new-booking path: a zero amount is priced from
                    // pax, room type, rate code and currency, then rounded to two decimals.
                    if (crTariffAmt == 0)
                    {
                        int Tpax = wsAdl + wsCh1 + wsCh2 + wsCh3;
                        crTariffAmt = fnGetTariff(crCompanyID, wsRmty, Tpax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
                    }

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



                    // Same guest check as for new bookings: up to three retries when both stored
                    // names differ from the first incoming guest, then an abort.
                    int j = 0;
                    bool blnGuestMismatch = false;
                    while (true)
                    {
                        strWhere = "";
                        string CompanyId = "";

                        string vBookNo = CreateGuest(cmdTran, GTIME, ref CompanyId).ToString();
                        if (vBookNo != "")
                        {
                            throw new Exception("Guest Profile creation  error");

                        }
                        try
                        {
                            string strCdtFName = "";
                            string strCdtLName = "";
                            ClsDataBaseLog clsDbLog1 = new ClsDataBaseLog();
                            sProc = "SELECT O1_NM, P1_NM  FROM FO_GUEST WHERE COMPANY_ID=@COMPANY_ID AND  GUEST_ID=" + wsPGid + "";
                            cmdTran.CommandText = sProc;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", CompanyId ?? "");
                            DataTable dtPrfl = new DataTable();
                            SqlDataReader rdrPRF = cmdTran.ExecuteReader();
                            dtPrfl.Load(rdrPRF);
                            if (dtPrfl.Rows.Count > 0)
                            {
                                strCdtFName = dtPrfl.Rows[0]["O1_NM"].ToString().Trim();
                                strCdtLName = dtPrfl.Rows[0]["P1_NM"].ToString().Trim();

                                if (strCdtFName != crResGuest[0].gsFirstName.Trim()
                                    && strCdtLName != crResGuest[0].gsLastName.Trim()
                                    )
                                {
                                    if (j < 3)
                                    {
                                        string strProdInfo = "XML FirstName=" + strCdtFName + " DataBase FirstName" +
                                            crResGuest[0].gsFirstName.Trim() + " XML LastName=" + strCdtLName
                                            + " DataBase LastName" + crResGuest[0].gsLastName.Trim() + "";
                                        clsDbLog1.fnCreateLogtoDB("Guest Creation Id issue GuestDet=" + strProdInfo + " SqlQuery=" + sProc,
                                            crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                                        wsPGid = 0;
                                        j++;
                                        continue;
                                    }
                                    else
                                    {
                                        blnGuestMismatch = true;
                                        break;
                                    }
                                }
                                else
                                    break;
                            }
                            else
                                break;
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                ClsDataBaseLog clsDbLog = new ClsDataBaseLog();
                                clsDbLog.fnCreateLogtoDB(ex.Message.ToString(),
                                         crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                            catch (Exception ex1)
                            {
                            }
                            break;
                        }
                    }
                    if (blnGuestMismatch)
                        throw new Exception("Guest Profile creation  error");
                    if (wsStrCGid == "")
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;
                    if (strWhere == "")
                        strWhere = strWhere + wsPGid;
                    else
                        strWhere = strWhere + "," + wsPGid;


                    // An amendment rewrites the reservation and its detail only. It runs no room
                    // allocation, trace, routing, add-on or room-position step.
                    if (!(CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, GTIME, clscom)))
                    {
                        throw new Exception("Reservation error");
                    }


                    if (!CreateResDetail(1, cmdTran))
                    {

                        throw new Exception("Guest detail creation error");
                    }




                    #endregion
                }

                if (cVygId != "")
                {
                }

                if (crResGuest.Length > 0)
                {
                }

                string sGSTMsg = string.Empty;

                if (dVal == totRoomStyCnt - 1)
                {
                }

                // On success the caller gets the event number used for this stay.
                Pno = wsPmEno;
            }
            #region Catch
            catch (Exception ex)
            {
                clsException objclsException = new clsException();
                // The error text is taken from ex.ToString(), which includes inner exceptions and
                // the stack trace, and the first match in this order wins. The first five checks
                // are case-sensitive and the rest are made case-insensitive with ToUpper. For
                // example, a failed room-position call maps to "Rooms Not Available", and an
                // unknown error maps to "Reservation Error".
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
                else
                    crResult = "Reservation Error";

                // crError wraps the short message with the request, token and time span into an
                // XML error document. crResult is replaced by that XML, so the caller receives XML
                // rather than the plain message.
                XmlDocument xmlDoc = objclsException.crError(notifRq, crResult, crToken, crTimeSpan);
                crResult = xmlDoc.InnerXml.ToString();
                // The failure is logged on its own connection string. An error while logging is
                // ignored, so the method always returns.
                try
                {
                    ClsDataBaseLog clsDbLog = new ClsDataBaseLog();
                    clsDbLog.fnCreateLogtoDB(crResult,
                             crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception ex1)
                {
                }
                // Even after a failure the caller receives wsPmEno. That may be a number drawn
                // earlier in this call, or the value left from a previous call if the error came
                // first.
                Pno = wsPmEno;
            }
            #endregion

            return Pno;
        }

    }
}//ChannelManagerLib
