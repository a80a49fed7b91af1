/*
 * Creates a front-office reservation (MODE "N") or amends one (MODE "A") inside the caller's SQL
 * command `cmdTran`, then returns the event number `wsPmEno` as a long. Both paths follow the same
 * steps. They load company currency and format settings, indicator flags and the booking party's
 * defaults. They copy the channel's dates, rooms, occupancy, rate code and tariff into instance
 * fields, then call `CreateGuest`, `CreateFoReserve` and `CreateResDetail`, which take only the
 * command and a few objects, so the values must already sit on the instance. Only the new path
 * also unlinks room blocks, builds billing routing and logs room positions. Any exception becomes
 * error XML in `crResult` and a return of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonFunction;
using System.Data;
using wsInit;
using System.Data.SqlClient;

using WinMail;
using WinTariffPosting;
using System.Net.NetworkInformation;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using System.Net.Http;
using System.Data.Sql;

namespace ChannelManagerLib
{
    public partial class clsBookingTC
    {
        #region "RESERVATION CREATION"

        private long CREATECRRES(string MODE, int Indx, System.Data.SqlClient.SqlCommand cmdTran,
        int BNo, bool vIsGDS, string cVygId, string crToken, bool updRes, int roomStyCnt, int totRoomStyCnt,
        int dVal, System.Data.DataTable dtTrfLogTbl)
        {
            string strSql = "";
            string ws_rmtypes = "";
            int Nos;
            decimal wsTAX_AMT = 0, wsTAX_AMT_F = 0, wsGRS_AMT = 0, wsGRS_AMT_F = 0, wsAmt1 = 0;
            string wsDescription_EX;
            decimal wsEf_AMT = 0, wsEg_AMT = 0, wsPmPnow = 0, wsRdamt = 0;
            decimal wsAMCTF1 = 0, wsAMCTF2 = 0, wsAMCTF3 = 0, wsAMCTF1_F = 0, wsAMCTF2_F = 0, wsAMCTF3_F = 0, wsPRTF1_F = 0,
            wsPRTF2_F = 0, wsPRTF3_F = 0;
            string wsExTy;
            short wsPrdO = 0, wsBsrcCgId = 0;
            bool wsAllot = false;
            string wsRmNo = "";
            string wsRoomPos = ""; string wsStDt;
            string sql = "";

            try
            {
                DataTable dtChk = new DataTable();
                // SQL Server styles 101 and 108 give the server's current date as mm/dd/yyyy and
                // time as hh:mi:ss, joined by a space.
                crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
                string vas_Machine, backOrdSta;

                vas_Machine = objDb.wsGetVal(crSql);
                backOrdSta = "";
                // These instance strings are reset so values left by an earlier call on the same
                // object do not leak into this booking.
                e4_ind = "";
                x4Ind = "";
                y4Ind = "";
                z4Ind = "";

                GreenwichMeanTime GM = new GreenwichMeanTime();
                clsCommonData objCommon = new clsCommonData();
                Nos = 0;
                // A non-empty result from `CreateGuest` is treated as failure. The exception
                // reaches the outer catch, which turns it into error XML and returns 0.
                string gust = CreateGuest(cmdTran, GM).ToString();
                if (gust != "")
                {
                    throw new Exception("Guest Profile creation  error");
                }

                #region  "COMMON INPUTS"

                // `Nos` totals adults plus the three child bands, so 2 adults and 1 child in band
                // one give 3. Infants are not counted.
                if (crAdults != 0)
                {
                    Nos = (System.Convert.ToInt32(crAdults));
                }

                if (crChild1 != 0)
                {
                    Nos = Nos + crChild1;
                }

                if (crChild2 != 0)
                {
                    Nos = Nos + crChild2;
                }

                if (crChild3 != 0)
                {
                    Nos = Nos + crChild3;

                }

                int wsNoRoom = 0;
                // `Days` keeps whole days only: an arrival on the 10th and a departure on the 13th
                // give 3.
                TimeSpan ts = crDeparture.Subtract(crArrival);
                double wsNoOfDays = ts.Days;
                wsNoRoom = crRooms;
          
                string res_credCard = "";
                System.Data.SqlClient.SqlDataReader dr = null;
                // Any `MODE` other than "N" or "A" skips both branches and simply returns the
                // current `wsPmEno`.
                if (MODE == "N")
                {
                    strSql = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";  
                    cmdTran.CommandText = strSql;
                    // `@CompanyId` is not cleared until after the party lookup, so the
                    // `Mst_Currency`, `Fo_Control`, `Fo_Cont` and `YYINTM0105` queries below all
                    // reuse this binding.
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    var da = new System.Data.SqlClient.SqlDataAdapter(cmdTran);
                    var ds = new DataSet();

                    da.Fill(ds);
                    // Display format, delimiter, decimal length and the name-order indicator come
                    // from the first company row.
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = ds.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = ds.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(ds.Tables[0].Rows[0]["Val_Decim_Limit"]);
                        DefaultNameInd = Convert.ToInt32(ds.Tables[0].Rows[0]["D_Ind"]);
                    }
                    if (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != "")
                    {
                        // Only a value of exactly 1 sets `MultiLingualInd`. Any other value leaves
                        // the flag as it already was, since it is never set back to false here.
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                        {
                            MultiLingualInd = true;
                        }
                    }
                    // With no channel currency, the company base currency is used. Otherwise
                    // the channel currency also becomes BaseCurId, so the Mst_Currency lookup
                    // below reads the decimal name for the booking currency.
                    if (crCurrency == null || crCurrency == "")
                    {
                        BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                        wsCurid = BaseCurId;
                    }
                    else
                    {
                        wsCurid = crCurrency;
                        BaseCurId = wsCurid;
                    }

                    DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);

                    // If several rows match, `Decim_Nm` keeps the last one read. With no match it
                    // keeps its previous value.
                    strSql = " Select Decim_Nm From Mst_Currency Where Currency_Id = @CurrencyId ";  
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.AddWithValue("@CurrencyId", BaseCurId.Trim());
                    dr = cmdTran.ExecuteReader();
                    while (dr.Read())
                    {
                        Decim_Nm = dr["Decim_Nm"].ToString();
                    }
                    dr.Close();

                    // `Convert.ToString` returns an empty string both when no row exists (a null
                    // scalar) and for a NULL column, so the second `ExecuteScalar` runs only when
                    // there is a real value to convert.
                    strSql = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";  
                    cmdTran.CommandText = strSql;
                    string strGend = Convert.ToString(cmdTran.ExecuteScalar());
                    if (strGend != "" && strGend != null)
                        Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());

                    // Each flag is assigned only when its column is not NULL, because `DBNull`
                    // renders as an empty string. A value above 255 makes `Convert.ToByte` throw,
                    // which ends in the outer catch.
                    strSql = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont Where Company_ID = @CompanyId";  
               
                    cmdTran.CommandText = strSql;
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

                    // The reservation instruction and the guest special request become the two
                    // remark fields, and a null special request is stored as empty text.
                    wsRemr1 = crResInst;
                    if (crGstSpReq != null)
                        wsRemr2 = crGstSpReq;
                    else
                        wsRemr2 = "";
                    int n1_ind = 0;
                    // `ISNULL` maps a NULL flag to 0, and if no active row exists `ExecuteScalar`
                    // returns null, which `Convert.ToInt16` also turns into 0. In both cases the
                    // party is matched on `SHRT_NM`. Only an explicit 1 switches matching to the
                    // full `PARTY_NM`.
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                    cmdTran.CommandText = crSql;
                    n1_ind = Convert.ToInt16(cmdTran.ExecuteScalar());
                    if (n1_ind == 1)
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyName";
                    else
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyName";

                    cmdTran.CommandText = crSql;
                    // The `??` fallback binds an empty string rather than a null value when the
                    // channel sent no company name.
                    cmdTran.Parameters.AddWithValue("@PartyName", crResCompany.cmName ?? "");
                    var dr1 = cmdTran.ExecuteReader();
                    DataTable dtTmp = new DataTable();
                    dtTmp.Load(dr1);
                    // Clearing here removes `@CompanyId` as well, which is why each later query
                    // adds it again before running.
                    cmdTran.Parameters.Clear();
                    // The first matching party supplies the company code and the party's default
                    // codes. When nothing matches, those instance fields keep whatever values they
                    // already hold.
                    if (dtTmp.Rows.Count > 0)
                    {
                        wsCnm = dtTmp.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = dtTmp.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = dtTmp.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = dtTmp.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = dtTmp.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = dtTmp.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = dtTmp.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = dtTmp.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = dtTmp.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = dtTmp.Rows[0]["RM_ID"].ToString().Trim();
                    }

                    wsvoucherNo = this.crVouchNo;
                    wsRefNo = this.criHResId;
                    strTravCrsId = crTrvAgentCode;

                    // In this branch a fresh event number is drawn only when `dVal` is 0.
                    // Otherwise `wsPmEno` keeps its existing value.
                    if (MODE == "N" && dVal == 0)
                        wsPmEno = fnGetNewFOEventNo(cmdTran);
                    else if (MODE == "A")
                        wsPmEno = fnGetNewFOEventNo(updRes.ToString(), cmdTran);

                    // Inside the new-booking branch `wsResty` always ends up as "N".
                    if (MODE == "A")
                        wsResty = "E";
                    else if (MODE == "N")
                        wsResty = MODE;

                    // Reserve Header chek
                    wsCrDR_A = 0;
                    // Because `wsResty` is "N" here, both a new request and an edit request draw a
                    // new reservation number. Any other request type keeps the current `wsPmrno`.
                    if (wsReqTy == (int)clsCommonData.wResType.eResNew)
                    {
                        wsPmrno = this.fnGetNewFOReserveNo(cmdTran);
                    }
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "N")
                    {
                        wsPmrno = this.fnGetNewFOReserveNo(cmdTran);
                    }
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                    {
                    }

                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.dmy);

                    // The default times come back as one string split on '-', so "14:00-11:00"
                    // gives arrival "14:00" and departure "11:00". A string without '-' makes
                    // `strValues[1]` throw, which ends in the outer catch. A blank part falls back
                    // to "12:00".
                    string strTime = objCommon.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);
                    string[] strValues = strTime.Split(new char[] { '-' });
                    wsAtm = strValues[0];
                    wsDtm = strValues[1];
                    if (wsAtm.Trim() == "") wsAtm = "12:00";
                    if (wsDtm.Trim() == "") wsDtm = "12:00";
                    wsAfl = "";
                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.dmy);
                    wsDfl = "";

                    // Status is taken from the channel only when the GDS code is "WIN". For status
                    // 3 the date in `wsTNT_DT` is the reconfirm date when one is given, otherwise
                    // the arrival date reformatted as year-month-day.
                    if (crGdsCode == "WIN")
                    {
                        wsStat = Convert.ToByte(crReserveSts);
                        if (wsStat == 3)
                        {
                            if (crReConfirmDt == "")
                                wsTNT_DT = wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.ymd);
                            else
                                wsTNT_DT = crReConfirmDt;
                        }
                    }

                    wsRmty = crRoomType;   
                    // `@CompanyId` must be added again because it was cleared after the party
                    // lookup. An empty result for the room type does not stop processing.
                    sql = " SELECT * FROM FO_ROOM_TYPE WHERE COMPANY_ID=@CompanyId AND ROOM_TY_ID=@RoomType";
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
   
                    cmdTran.CommandText = sql;
                    cmdTran.Parameters.AddWithValue("@RoomType", wsRmty.Trim());
                    var drR = new System.Data.SqlClient.SqlDataAdapter(cmdTran);
                    var dsR = new DataSet();

                    drR.Fill(dsR);
                    cmdTran.Parameters.Clear();
                    if (dsR == null || dsR.Tables[0].Rows.Count == 0)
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

                    // The rate type lookup follows the same pattern: rebind `@CompanyId`, fill,
                    // then clear so the next statement starts with no parameters.
                    sql = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateType";
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
   
                    cmdTran.CommandText = sql;
                    cmdTran.Parameters.AddWithValue("@RateType", wsRtty.Trim());
                    var drR1 = new System.Data.SqlClient.SqlDataAdapter(cmdTran);
                    var dsR1 = new DataSet();

                    drR1.Fill(dsR1);
                    cmdTran.Parameters.Clear();
                    if (dsR1 == null || dsR1.Tables[0].Rows.Count == 0)
                    {
                    }
                    string newRtcrt = "";

                    wsTramt = 0;

                    // A zero tariff from the channel is replaced by a looked-up tariff for adults
                    // plus children, with infants excluded. For example, 2 adults and 1 child
                    // query for 3 persons.
                    if (crTariffAmt == 0)
                    {
                        int xNos = wsAdl + wsCh1 + wsCh2 + wsCh3;
                        crTariffAmt = fnGetTariff(crCompanyID, wsRmty, xNos, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
                    }
                    // Rounding to 2 places uses the decimal default of banker's rounding: 125.456
                    // becomes 125.46, and the midpoint 125.465 also becomes 125.46.
                    wsTramt = Math.Round(crTariffAmt, 2);

                    // These amount fields are zeroed before the reserve is written so amounts left
                    // from an earlier booking on this instance do not carry over.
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
                    string pGid = "";
                    // The guest is created again just before the reserve rows are written, and any
                    // non-empty result aborts the booking.
                    gust = CreateGuest(cmdTran, GM).ToString();
                    if (gust != "")
                    {
                        throw new Exception("Guest Profile creation  error");
                    }
                    // `wsStrCGid` grows as a comma-separated list across calls on this instance:
                    // "12" after the first guest, then "12,15". `pGid` starts empty here, so it
                    // ends as `wsPGid` alone.
                    if (wsStrCGid == "")
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;

                    if (pGid == "")
                        pGid = pGid + wsPGid;
                    else
                        pGid = pGid + "," + wsPGid;
                    // `coRmTyp` is 0, so this block always runs and `CreateResDetail` later
                    // receives 1.
                    int coRmTyp = 0;
                    if (coRmTyp == 0)
                    {
                        if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, GM, objCommon))
                        {
                            throw new Exception("Reservation error");
                        }
                        // When a room block is being amended or its room changed, the block link
                        // stored on the reservation is removed before details are written.
                        if (wsRmBlk_Amd == 1 || wsRmChInd == 1)
                        {
                            // The reservation is matched on `Reserve_No`, and also on `R_No`
                            // against `wsPmEno` when `W3_IND` is 1. The same key is used again for
                            // the update below.
                            strSql = "Select BLOCK_ROOM_NO,BLOCK_SNO From Fo_Reserve Where Company_ID = @CompanyId";
                            if (W3_IND == 1)
                                strSql = strSql + " And R_No = " + wsPmEno;

                            strSql = strSql + " And Reserve_No = " + wsPmrno;
                            cmdTran.CommandText = strSql;
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                            dr1 = cmdTran.ExecuteReader();
                            dtTmp = new DataTable();
                            dtTmp.Load(dr1);
                            cmdTran.Parameters.Clear();

                            if (dtTmp.Rows.Count != 0)
                            {
                                // `DBNull.Value.ToString()` is an empty string, so each pair of
                                // checks just requires that both the block room number and the
                                // block serial number are non-empty.
                                if (dtTmp.Rows[0]["BLOCK_ROOM_NO"].ToString() != System.DBNull.Value.ToString() && dtTmp.Rows[0]["BLOCK_ROOM_NO"].ToString() != "" && dtTmp.Rows[0]["BLOCK_SNO"].ToString() != System.DBNull.Value.ToString() && dtTmp.Rows[0]["BLOCK_SNO"].ToString() != "")
                                {
                                    // The 'G' room-position rows for the old block are deleted
                                    // first. The reservation's block columns are then set to NULL,
                                    // so a repeated run finds no block and skips this cleanup.
                                    sql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND  STATUS_IND='G' AND  ROOM_RESERVE_NO=@RoomReserveNo AND  REG_BLOCK_NO=" + dtTmp.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                    cmdTran.CommandText = sql;
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                    cmdTran.Parameters.AddWithValue("@RoomReserveNo", dtTmp.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim());
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                    strSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE  Company_ID = @CompanyId";
                                    if (W3_IND == 1)
                                        strSql = strSql + " And R_No = " + wsPmEno;
                                    strSql = strSql + " And Reserve_No = " + wsPmrno;
                                    cmdTran.CommandText = strSql;
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();

                                    // Only a room change also sets the block itself to status 9. A
                                    // block amendment alone leaves `FO_ROOM_BLOCK` untouched.
                                    if (wsRmChInd == 1)
                                    {
                                        strSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9 WHERE COMPANY_ID=@CompanyId AND  BLOCK_SNO=" + dtTmp.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                        cmdTran.CommandText = strSql;
                                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();
                                    }
                                }
                            }
                        }
                    }

                    if (!CreateResDetail(coRmTyp + 1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }
                    // Routing is built as one guest split billed to the booking party with
                    // settlement 1, plus one route spanning the whole stay. Any exception here is
                    // swallowed, so the booking goes on without routing.
                    try
                    {
                        Routing objRouting = new Routing();
                        var splitLst = new List<Splits>();
                        var objSplits = new Splits();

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
                        // The split dates use day-month-year, while the route below uses
                        // year-month-day.
                        objSplits.ArrivalDt = crArrival.ToString("dd-MM-yyyy");
                        objSplits.DepartureDt = crDeparture.ToString("dd-MM-yyyy");

                        splitLst.Add(objSplits);

                        var RouteLst = new List<Route>();
                        var RouteSplits = new Route();

                        RouteSplits.Assign_To = "1";
                        RouteSplits.End_Dt = this.crDeparture.ToString("yyyy-MM-dd");
                        RouteSplits.Entire_Stay = "1";
                        RouteSplits.GroupId = "";
                        RouteSplits.ixSplitToNo = "";
                        RouteSplits.ixSplitTax = "";
                        RouteSplits.Percentage = "";
                        RouteSplits.Revenue = "";
                        RouteSplits.Start_Dt = this.crArrival.ToString("yyyy-MM-dd");
                        RouteSplits.Type = "S";

                        RouteLst.Add(RouteSplits);

                        objRouting.Split = splitLst;
                        objRouting.Route = RouteLst;

                        objCommon.fnCreateRouting(objRouting, cmdTran, crCompanyID, wsPmrno, wsPmEno.ToString());
                    }
                    catch (Exception exV)
                    {
                    }
                    // Room positions are logged twice with codes "010" and "011" for the same
                    // dates, room count and room type. A false result from either call aborts the
                    // booking with "ROOMS NOT AVAILABLE".
                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString() , 0 , wsStat, "010", cmdTran, GM))
                        throw new Exception("ROOMS NOT AVAILABLE");
                    if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString() , 0 , wsStat, "011", cmdTran, GM))
                        throw new Exception("ROOMS NOT AVAILABLE");


                }
                else if (MODE == "A")
                {
                    // The amendment path repeats the setup of the new path but forces an edit
                    // request. Neither reservation-number assignment below can run, so `wsPmrno`
                    // keeps its current value.
                    int coRmTyp = 0;
                    wsReqTy = (int)clsCommonData.wResType.eResEdit;
                    string caCdPre = "";
                    int caCdLet = 0;
                    string Res_wsResNo = "";
                    string crCrd = "";
                    // Clearing `ccArrTm` and `ccDeptTm` here means the time checks further down
                    // always fall back to "12:00" in this branch.
                    ccArrTm = "";
                    ccDeptTm = "";
                    System.Text.StringBuilder numbers = new System.Text.StringBuilder();

                    strSql = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";  
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    var da = new System.Data.SqlClient.SqlDataAdapter(cmdTran);
                    var ds = new DataSet();

                    da.Fill(ds);
                    if (ds.Tables[0].Rows.Count != 0)
                    {
                        CurrencyFormat = ds.Tables[0].Rows[0]["Currency_Format"].ToString();
                        CurrencyDeLimit = ds.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                        CurrencyDecLength = Convert.ToInt32(ds.Tables[0].Rows[0]["Val_Decim_Limit"]);

                        DefaultNameInd = Convert.ToInt32(ds.Tables[0].Rows[0]["D_Ind"]);

                    }
                    if (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != "")
                    {
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                        {
                            MultiLingualInd = true;
                        }
                    }
                    if (crCurrency == null || crCurrency == "")
                    {
                        BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                        wsCurid = BaseCurId;
                    }
                    else
                    {
                        wsCurid = crCurrency;
                        // As in the new-booking path, a channel currency also becomes
                        // BaseCurId. The decimal name is then read for the booking currency.
                        BaseCurId = wsCurid;
                    }

                    DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);
                    strSql = " Select Decim_Nm From Mst_Currency Where Currency_Id = @CurrencyId ";  
                    // `@CurrencyId` is added alongside `@CompanyId` from above. Both stay bound
                    // for the `Fo_Control`, `Fo_Cont` and `YYINTM0105` queries until the clear
                    // after the party lookup.
                    cmdTran.Parameters.AddWithValue("@CurrencyId", BaseCurId.Trim());
                
                    cmdTran.CommandText = strSql;
                    dr = cmdTran.ExecuteReader();
                    while (dr.Read())
                    {
                        Decim_Nm = dr["Decim_Nm"].ToString();
                    }
                    dr.Close();
                    strSql = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";  
   
                    cmdTran.CommandText = strSql;
                    string strGend = Convert.ToString(cmdTran.ExecuteScalar());

                    if (strGend != "" && strGend != null)
                        Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());

                    strSql = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont Where Company_ID = @CompanyId";  
              
                    cmdTran.CommandText = strSql;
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

                    wsRemr1 = crResInst;
                    if (crGstSpReq != null)
                        wsRemr2 = crGstSpReq;
                    else
                        wsRemr2 = "";

                    // As in the new path, a missing or NULL flag becomes 0 and selects matching on
                    // the short name.
                    int n1_ind = 0;
                    crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                 
                    cmdTran.CommandText = crSql;
                    n1_ind = Convert.ToInt16(cmdTran.ExecuteScalar());

                    if (n1_ind == 1)
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyName";
                    else
                        crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyName";

                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.AddWithValue("@PartyName", crResCompany.cmName ?? "");
                    var dr1 = cmdTran.ExecuteReader();
                    DataTable dtTmp = new DataTable();
                    dtTmp.Load(dr1);
                    cmdTran.Parameters.Clear();
                    if (dtTmp.Rows.Count > 0)
                    {
                        wsCnm = dtTmp.Rows[0]["PARTY_NM"].ToString().Trim();
                        crCompanyCode = dtTmp.Rows[0]["PARTY_ID"].ToString().Trim();
                        wsPaymd = dtTmp.Rows[0]["PM_ID"].ToString().Trim();
                        wsMksgt = dtTmp.Rows[0]["C_ID"].ToString().Trim();
                        wsBsrc = dtTmp.Rows[0]["D_ID"].ToString().Trim();
                        wsGTy = dtTmp.Rows[0]["GT_ID"].ToString().Trim();
                        wsBinst = dtTmp.Rows[0]["BI_ID"].ToString().Trim();
                        wsGuestSta = dtTmp.Rows[0]["GS_ID"].ToString().Trim();
                        wschannel = dtTmp.Rows[0]["E_ID"].ToString().Trim();
                        wsResMode = dtTmp.Rows[0]["RM_ID"].ToString().Trim();
                    }
                    wsvoucherNo = this.crVouchNo;
                    wsRefNo = this.criHResId;
                    strTravCrsId = crTrvAgentCode;
                    // `MODE` is "A" in this branch, so this condition is false and `wsPmEno` keeps
                    // the event number already on the instance.
                    if (MODE == "N" && dVal == 0)
                        wsPmEno = fnGetNewFOEventNo(cmdTran);

                    if (MODE == "A")
                        wsResty = "E";
                    else if (MODE == "N")
                        wsResty = MODE;

                    wsCrDR_A = 0;
                    // With `wsReqTy` forced to edit and `wsResty` set to "E", only the final empty
                    // case matches, so no new reservation number is drawn.
                    if (wsReqTy == (int)clsCommonData.wResType.eResNew)
                    {
                        wsPmrno = this.fnGetNewFOReserveNo(cmdTran);
                    }
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "N")
                    {
                        wsPmrno = this.fnGetNewFOReserveNo(cmdTran);

                    }
                    else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E")
                    {
                    }

                    wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.dmy);
                    // The cleared time fields make both checks choose "12:00".
                    if (ccArrTm.Trim() != "")
                        wsAtm = ccArrTm;
                    else
                        wsAtm = "12:00";

                    wsAfl = "";
                    wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.dmy);

                    if (ccDeptTm.Trim() != "")
                        wsDtm = ccDeptTm;
                    else
                        wsDtm = "12:00";

                    wsDfl = "";

                    // Same status handling as the new path: only GDS code "WIN" sets the status,
                    // and status 3 gets a reconfirm or arrival date.
                    if (crGdsCode == "WIN")
                    {
                        wsStat = Convert.ToByte(crReserveSts);
                        if (wsStat == 3)
                        {
                            if (crReConfirmDt == "")
                                wsTNT_DT = wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.ymd);
                            else
                                wsTNT_DT = crReConfirmDt;
                        }

                    }

                    wsRmty = crRoomType;  
                    
                    // `@CompanyId` is re-added because the party lookup cleared all parameters.
                    sql = " SELECT * FROM FO_ROOM_TYPE  WHERE  Company_id=@CompanyId AND  ROOM_TY_ID=@RoomType";
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
       
                    cmdTran.CommandText = sql;
                    cmdTran.Parameters.AddWithValue("@RoomType", wsRmty.Trim());
                    var drR = new System.Data.SqlClient.SqlDataAdapter(cmdTran);
                    var dsR = new DataSet();

                    drR.Fill(dsR);
                    cmdTran.Parameters.Clear();
                  
                    if (dsR == null || dsR.Tables[0].Rows.Count == 0)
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
             
                    sql = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateType";
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
          
                    cmdTran.CommandText = sql;
                    cmdTran.Parameters.AddWithValue("@RateType", wsRtty.Trim());
                    var drR1 = new System.Data.SqlClient.SqlDataAdapter(cmdTran);
                    var dsR1 = new DataSet();

                    drR1.Fill(dsR1);
                    cmdTran.Parameters.Clear();

                    if (dsR1 == null || dsR1.Tables[0].Rows.Count == 0)
                    {
                    }
                    string newRtcrt = "";

                    wsTramt = 0;

                    // As in the new path, a zero tariff is looked up for adults plus children and
                    // then rounded to 2 places.
                    if (crTariffAmt == 0)
                    {
                        int xNos = wsAdl + wsCh1 + wsCh2 + wsCh3;
                        crTariffAmt = fnGetTariff(crCompanyID, wsRmty, xNos, wsCurid,  wsRtty, wsAdt,
                                wsAdl ,0 ,0,cmdTran);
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

          
                    string pGid = "";
                    // The guest is recreated for the amendment, and any non-empty result aborts
                    // the booking.
                    gust = CreateGuest(cmdTran, GM).ToString();
                    if (gust != "")
                    {

                        throw new Exception("Guest Profile creation  error");
                    }
                    if (wsStrCGid == "")
                        wsStrCGid = wsStrCGid + wsCGid;
                    else
                        wsStrCGid = wsStrCGid + "," + wsCGid;

                    if (pGid == "")
                        pGid = pGid + wsPGid;
                    else
                        pGid = pGid + "," + wsPGid;

                    

                    // Unlike the new path, no block cleanup, routing or room-position logging
                    // follows the reserve write here.
                    if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, GM, objCommon))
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

                #endregion

                #region "RESERVATION DETAIL"

                if (MODE == "A")
                {

                }
                if (crResGuest.Length > 0)
                {
                }

                // The event number is the return value. A zero `wsPmEno` returns 0, the same value
                // the catch returns on failure.
                long creResNum = 0;
                if (wsPmEno != 0)
                    creResNum = Convert.ToInt64(wsPmEno);
                string strMsg = string.Empty;
                return creResNum;

                #endregion
            }
            catch (Exception ex)
            {
                // The plain message is first stored in `crResult` and then replaced by the XML
                // error document built from it, together with the hotel code, token and time span.
                crResult = "Reservation Error:" + ex.Message.ToString();
                clsException objEx = new clsException();
                objEx.HotelCodeEr= crHotelCode;
                var xdoc = objEx.crError(notifRq, crResult, crToken, crTimeSpan);
                crResult = xdoc.InnerXml.ToString();
                return 0;
            }
        }
        #endregion
    }
}
