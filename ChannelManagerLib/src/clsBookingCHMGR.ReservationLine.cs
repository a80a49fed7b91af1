/*
 * Creates or amends one channel-manager reservation line through the caller's SqlCommand, which is
 * reused for every statement, and returns the event number or 0. First it reads channel-mapping
 * flags and uses them to pick how the booking company is matched to a party row. It then loads
 * company, currency and front-office settings into class fields and sets the ws* working fields
 * from the cr* request fields. For MODE "N" it creates the guest, an optional booker, the
 * reservation, trace, routing, block release, detail and room-position entries; for MODE "A" it
 * does the guest, reservation and detail steps. Both paths then run optional auto room allocation
 * and a commission guest charge. Any exception that reaches the outer catch is mapped to a short
 * message, wrapped as error XML in crResult, logged, and turned into a return value of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data.SqlClient;
using System.Data;
using System.Collections;

namespace ChannelManagerLib
{
    public partial class clsBookingCHMGR
    {
        /// <summary>
        /// MODE "N" runs the new-booking path and "A" the amend path; any other value skips both
        /// and goes straight to room allocation and the commission charge. dVal above 0 in new mode
        /// reuses an existing event number instead of drawing a new one. Success returns wsPmEno;
        /// failure returns 0 and leaves error XML in crResult.
        /// </summary>
        private long CREATECRRES(string MODE, int Indx, SqlCommand cmdTran, int BNo, bool vIsGDS, string cVygId, string crToken, bool updRes, int roomStyCnt = 0, int totRoomStyCnt = 0, int dVal = 0, DataTable dtTrfLogTbl = null, string TentativeInd = "0")
        {
           
            int GS = 0;
            string curId = string.Empty;
            string dDcm = string.Empty;
            string strcrId = string.Empty;
            string dm = string.Empty;
            DataTable dt = new DataTable();
            // One helper instance serves the default-time lookup, tracing, routing, room
            // allocation and guest-charge posting below.
            clsCommonData objCom = new clsCommonData();
           
            int cntcheck = 0;

            try
            {
            // GS adds adults and the three child counts; infants are not included. For example, 2
            // adults, 1 child1 and 1 child3 give 4.
            if (crAdults != 0)
                GS = Convert.ToInt32(crAdults);

            if (crChild1 != 0)
                GS = GS + crChild1;

            if (crChild2 != 0)
                GS = GS + crChild2;

            if (crChild3 != 0)
                GS = GS + crChild3;

            int intRooms = 0;


            // Days is the whole-day difference, so arrival on the 10th and departure on the 13th
            // give 3.
            TimeSpan tsStay = crDeparture.Subtract(crArrival);
            int Days = tsStay.Days;

            intRooms = crRooms;

            // This single instance is handed to every helper below that takes a clsGT argument.
            CommonFunction.GreenwichMeanTime clsGT = new CommonFunction.GreenwichMeanTime();

            int curCntV = 0, curNo = 0;


             

            // Reads two mapping flags for the active mapping row that matches company, channel
            // code and hotel code. If the query fails or finds no row, the error is dropped and
            // both flags stay 0, so the party match below falls back to SHRT_NM.
            try
            {
                crSql = "SELECT ISNULL(PARTY_FROM_REF_IND,0) AS PARTY_FROM_REF_IND,ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@CompanyId AND A_IND=1 AND CM_ID=@GdsCode AND CM_HOTEL_ID=@HotelCode";
                cmdTran.CommandText = crSql;
                // The one SqlCommand is reused for every statement, so its parameters are cleared
                // before each new query is bound.
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                cmdTran.Parameters.AddWithValue("@GdsCode", crGdsCode ?? "");
                cmdTran.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
                DataTable dtY = new DataTable();
                SqlDataReader dr = cmdTran.ExecuteReader();
                dtY.Load(dr);
                cmdTran.Parameters.Clear();

                curCntV = Convert.ToInt16(dtY.Rows[0]["PARTY_FROM_REF_IND"].ToString().Trim());
                curNo = Convert.ToInt16(dtY.Rows[0]["N1_IND"].ToString().Trim());
            }
            catch (Exception ex)
            {
               
            }



            #region Party Checking

            // The company name is cut to its first 15 characters for the REF_ID and SHRT_NM
            // matches. A 20-character name is sent as its first 15.
            var RefCM = crResCompany.cmName;
            if (RefCM.Length > 15) RefCM = RefCM.Substring(0, 15);

            // Match order: PARTY_FROM_REF_IND = 1 matches on REF_ID; otherwise N1_IND = 1 matches
            // on PARTY_NM; otherwise SHRT_NM is used. With curCntV 0 and curNo 1, the full name is
            // bound and matched against PARTY_NM.
            if (curCntV == 1)
                crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY (NOLOCK) WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND REF_ID=@PartyKey";
            else if (curNo == 1)
                crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY (NOLOCK) WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyKey";
            else
                crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY (NOLOCK) WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyKey";
            cmdTran.CommandText = crSql;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
            cmdTran.Parameters.AddWithValue("@PartyKey", (curCntV != 1 && curNo == 1) ? crResCompany.cmName : RefCM);
            SqlDataReader dr1 = cmdTran.ExecuteReader();
            DataTable dt1 = new DataTable();
            dt1.Load(dr1);
            cmdTran.Parameters.Clear();
            // Only the first matching party is used. With no match, crCompanyCode and the ws*
            // party codes keep whatever values the class already held.
            if (dt1.Rows.Count > 0)
            {
                wsCnm = dt1.Rows[0]["PARTY_NM"].ToString().Trim();
                crCompanyCode = dt1.Rows[0]["PARTY_ID"].ToString().Trim();

                wsPaymd= dt1.Rows[0]["PM_ID"].ToString().Trim();

                 wsMksgt = dt1.Rows[0]["C_ID"].ToString().Trim();
                 wsBsrc = dt1.Rows[0]["D_ID"].ToString().Trim();
                 wsGTy = dt1.Rows[0]["GT_ID"].ToString().Trim();
                 wsBinst = dt1.Rows[0]["BI_ID"].ToString().Trim();
                 wsGuestSta = dt1.Rows[0]["GS_ID"].ToString().Trim();
                 wschannel = dt1.Rows[0]["E_ID"].ToString().Trim();
                wsResMode= dt1.Rows[0]["RM_ID"].ToString().Trim();

                try
                {
                    // Looks up a sales person (EMP_CAT_ID 'S', active) linked to the party.
                    // ExecuteScalar yields null when there is no row, and Convert.ToString turns
                    // that into an empty wsSalp; errors are ignored.
                    if (crCompanyCode != "")
                    {
                        crSql = " SELECT A.S_ID FROM FO_S_C A (NOLOCK), FO_EMP_CAT_EMP B (NOLOCK) WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND  A.COMPANY_ID=@CompanyId AND A.C_ID =@PartyId AND B.ACTIVE_IND = 1";

                        cmdTran.CommandText = crSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@PartyId", crCompanyCode);
                        wsSalp = Convert.ToString(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                    }

                }
                catch (Exception ex)
                {
                }



            }
            #endregion

            // The helper returns arrival and departure times joined by '-'. The string needs a '-'
            // for index 1 to exist; otherwise the outer catch reports "Reservation Error".
            string strSql = objCom.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);

            string[] strParty;

            strParty = strSql.Split('-');
            wsAtm = strParty[0];
            wsDtm = strParty[1];
            // Empty parts fall back to noon. For example, "14:00-" gives wsAtm "14:00" and wsDtm
            // "12:00".
            if (wsAtm.Trim() == "")
                wsAtm = "12:00";
            if (wsDtm.Trim() == "")
                wsDtm = "12:00";
             
            SqlDataReader dr2 = null;

            // New-booking path: load settings, set the working fields, then create the guest,
            // reservation, routing and room entries in order.
            if (MODE == "N")
            {
                // Loads company currency formatting, date format and the default-name indicator
                // into class fields for this booking.
                SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY (NOLOCK) Where Company_Id = @CompanyId";
                cmdTran.CommandText = SQL;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                SqlDataAdapter dasql = new SqlDataAdapter(cmdTran);
                DataSet ds = new DataSet();
                dasql.Fill(ds);
                if (ds.Tables[0].Rows.Count != 0)
                {
                    CurrencyFormat = ds.Tables[0].Rows[0]["Currency_Format"].ToString();
                    CurrencyDeLimit = ds.Tables[0].Rows[0]["Currency_DeLimit"].ToString();
                    CurrencyDecLength = Convert.ToInt32(ds.Tables[0].Rows[0]["Val_Decim_Limit"]);
                    DefaultNameInd = Convert.ToInt32(ds.Tables[0].Rows[0]["D_Ind"]);
                }
                // MultiLingualInd is only ever set to true here, never reset to false, so a true
                // value from an earlier call stays.
                if (Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != null && Convert.ToString(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) != "")
                {
                    if (Convert.ToInt32(ds.Tables[0].Rows[0]["Multi_ln_Ind"]) == 1)
                    { MultiLingualInd = true; }
                }
                BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);

                wsCurid = BaseCurId;

                SQL = " Select Decim_Nm From Mst_Currency (NOLOCK) Where Currency_Id = @CurrencyId ";
                cmdTran.CommandText = SQL;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CurrencyId", BaseCurId.Trim());
                dr2 = cmdTran.ExecuteReader();
                // If several currency rows match, the last row read decides Decim_Nm.
                while (dr2.Read())
                {
                    Decim_Nm = dr2["Decim_Nm"].ToString();
                }
                // The reader must be closed before the same command runs its next statement on
                // this connection.
                dr2.Close();
                SQL = " Select Gend_Ind From Fo_Control (NOLOCK) Where  Company_ID = @CompanyId";

                cmdTran.CommandText = SQL;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());

                string strGend = Convert.ToString(cmdTran.ExecuteScalar());
                 
                // Gend_Ind changes only when the query returns a non-empty value; an empty or
                // missing value keeps the previous setting.
                if (strGend != "" && strGend != null)
                    Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());



                // Each indicator is overwritten only when its column is non-empty. Z3_IND is
                // wrapped in ISNULL in the query, so TARFIXIND can be converted without that
                // check.
                SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND,ISNULL(Z3_IND,0) AS Z3_IND From Fo_Cont (NOLOCK) Where Company_ID = @CompanyId";
                cmdTran.CommandText = SQL;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                dr2 = cmdTran.ExecuteReader();
                cmdTran.Parameters.Clear();
                while (dr2.Read())
                {
                    if (dr2["JJ_IND"].ToString() != "" && dr2["JJ_IND"].ToString() != null)
                        JJ_IND = Convert.ToByte(dr2["JJ_IND"]);


                    if (dr2["K2_IND"].ToString() != "")
                        K2_IND = Convert.ToByte(dr2["K2_IND"]);
                    if (dr2["J2_IND"].ToString() != "")
                        J2_IND = Convert.ToByte(dr2["J2_IND"]);
                    if (dr2["W3_IND"].ToString() != "")
                        W3_IND = Convert.ToByte(dr2["W3_IND"]);
                    if (dr2["J1_IND"].ToString() != "")
                        J1_IND = Convert.ToByte(dr2["J1_IND"]);
                    TARFIXIND = Convert.ToInt16(dr2["Z3_IND"]);
                }
                dr2.Close();

                // Copies request remarks, voucher and reference into the working fields; wsRefNo
                // also serves below as the key for reusing an event number.
                wsRemr1 = crResInst;
                wsRemr2 = crGstSpReq;
                wsvoucherNo = crVouchNo;
                wsRefNo = criHResId;

                strTravCrsId = crTrvAgentCode;

                // A fresh event number is drawn only for a new booking with dVal 0.
                if (MODE == "N" && dVal == 0)
                    wsPmEno = fnGetNewFOEventNo(cmdTran);
                else if (MODE == "A")
                    wsPmEno = fnGetNewFOEventNo(updRes.ToString(), cmdTran);

                string qrySql = string.Empty;

                // When dVal is above 0, the event number of the reservation whose O_NM equals the
                // reference is reused. With no such row, ExecuteScalar returns null and
                // Convert.ToInt64 gives 0.
                if (MODE == "N" && dVal > 0)
                {
                    qrySql = " SELECT R_NO FROM FO_RESERVE (NOLOCK) WHERE Company_id=@CompanyId AND  O_NM=@RefNo";
                    cmdTran.CommandText = qrySql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@RefNo", wsRefNo.Trim());
                    wsPmEno = Convert.ToInt64(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                }


                if (MODE == "A")
                    wsResty = "E";
                else if (MODE == "N")
                    wsResty = MODE;

                wsCrDR_A = 0;

                // New requests, and edit requests whose type is "N", get a new reserve number; an
                // edit with type "E" keeps the wsPmrno already held.
                if (wsReqTy == (int)clsCommonData.wResType.eResNew)
                    wsPmrno = fnGetNewFOReserveNo(cmdTran);
                else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "N")
                    wsPmrno = fnGetNewFOReserveNo(cmdTran);
                else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E") //Edit-Confirm 
                {
                    //GET COVER NO NOT TO GENERATE
                }
                // Arrival and departure are stored as year-month-day strings; fnRoomPosLog below
                // converts them back with wFormatDate.
                wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.DT_YMD); ;


                wsAfl = "";
                wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.DT_YMD); ;


                wsDfl = "";
                wsRmty = crRoomType;
                
                qrySql = " SELECT * FROM FO_ROOM_TYPE (NOLOCK) WHERE Company_id=@CompanyId AND ROOM_TY_ID=@RoomType";
                cmdTran.CommandText = qrySql;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                cmdTran.Parameters.AddWithValue("@RoomType", wsRmty.Trim());
                var adpRm = new SqlDataAdapter(cmdTran);
                DataSet dsRm = new DataSet();
                adpRm.Fill(dsRm);
                cmdTran.Parameters.Clear();

                wsRms = crRooms.ToString();

                wsAdl = crAdults;

                vUsrBlkPrv = 10;

                wsCh1 = crChild1;
                wsCh2 = crChild2;
                wsCh3 = crChild3;
                wsInf = crInfant;

                wsCh4 = 0;

                wsRtty = crRateCode;

                // The travel-agent block number is taken only when the agent indicator is 1 and
                // BNo is positive.
                if (TrvAgentInd == 1 && BNo > 0)
                    VBLKNO = BNo;

                string errmsg = string.Empty;

                wsTramt = new decimal(0);
                // Math.Round on a decimal rounds half to even, so 1234.567 becomes 1234.57 and
                // 1234.565 becomes 1234.56.
                wsTramt = Math.Round(crTariffAmt, 2);
                
                // These amounts are instance fields, so they are set to zero for each line before
                // the reservation is written.
                wsEaamt_f = 0;
                wsEcam1_f = 0;
                wsEcam2 = Convert.ToDouble(0);
                wsEcam3 = Convert.ToDouble(0);
                wsEcam2_f = 0;
                wsEcam3_f = 0;
                wsPcam2 = Convert.ToDouble(0);
                wsPcam3 = Convert.ToDouble(0);
                wsPcam1_f = Convert.ToDouble(0);
                wsPcam2_f = Convert.ToDouble(0);
                wsPcam3_f = Convert.ToDouble(0);
                wsPlnAmt = Convert.ToDouble(0);
                wsPlnAmt_f = Convert.ToDouble(0);

                string strguest = string.Empty;

                // CreateGuest signals success with an empty result; any text aborts the line. That
                // message is not in the catch's list, so the caller sees "Reservation Error".
                strguest = CreateGuest(cmdTran, clsGT).ToString();

                if (strguest != "")
                {
                    throw new Exception("Guest Profile creation  error");
                }

                // A booker is created only when J2_IND is 1, the booker has a first or last name,
                // and no non-zero booker code is present.
                if (J2_IND == 1)
                {
                    if (crResBooker.bkFirstName != null || crResBooker.bkLastName != null)
                    {
                        if (crResBooker.bkCode != 0 && crResBooker.bkCode != null)
                        {
                        }
                        else
                        {
                          CREATEBOOKER(cmdTran, clsGT);
                        }
                    }
                }


                // wsStrCGid is a field, so guest ids build up across calls as a comma list. For
                // example, "" becomes "101", and the next call makes it "101,102". dm is local and
                // starts empty each call, so it only ever holds the current wsPGid.
                if (wsStrCGid == "")
                    wsStrCGid += wsCGid;
                else
                    wsStrCGid += ("," + wsCGid);

                if (dm == "")
                    dm += wsPGid;
                else
                    dm += ("," + wsPGid);



                int iRtn = 0;

                if (iRtn == 0)
                {
                    // Writes the reservation record; a false result aborts the line with
                    // "Reservation error".
                    if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, clsGT,objCom, dVal,TentativeInd))
                    {
                        throw new Exception("Reservation error");
                    }

                    try
                    {
                        // A failed trace write is logged to the database and does not stop the
                        // booking; a failure of that log is ignored too.
                        objCom.fnSaveTraceRecord(cmdTran, crCompanyID, crHotelCode, crGdsCode, MODE, crConString, crArrival, wsPmrno, wsPmEno,crRoomType, wsRefNo.Trim());
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            CommonFunction.ClsDataBaseLog clsDB = new CommonFunction.ClsDataBaseLog();
                            clsDB.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                        }
                        catch (Exception exq)
                        {

                        }
                    }

                    // Builds default billing for the new reservation. There is one guest split
                    // (type "G", split 1) billed to the matched party, and one route (type "S")
                    // covering the entire stay. Split dates use dd-MM-yyyy and route dates use
                    // yyyy-MM-dd, as passed here. Routing errors are ignored.
                    try
                    {
                        Routing route = new Routing();
                        List<Splits> split = new List<Splits>();
                        Splits Split = new Splits();
                        Split.Split = "1";
                        Split.Add1 = "";
                        Split.Add2 = "";
                        Split.Add3 = "";
                        Split.Add4 = "";
                        Split.Bill_Name = vGstNm;
                        Split.Extensions = "";
                        Split.GID = wsPGid.ToString();
                        Split.Guest_Sno = "1";
                        Split.PartyId = crCompanyCode;
                        Split.PostCd = "";
                        Split.RoomNo = "";
                        Split.Settlement = "1";
                        Split.SrcId = "";
                        Split.Trv_Agent = "";
                        Split.Type = "G";
                        Split.UserId = crUser;
                        Split.FirstName = wsGfnm;
                        Split.LastName = wsGlnm;
                        Split.Title = wsGtit;
                        Split.ArrivalDt = crArrival.ToString("dd-MM-yyyy");
                        Split.DepartureDt = crDeparture.ToString("dd-MM-yyyy");
                        split.Add(Split);
                        List<Route> routes = new List<Route>();
                        Route route1 = new Route();
                        route1.Assign_To = "1";
                        route1.End_Dt = crDeparture.ToString("yyyy-MM-dd");
                        route1.Entire_Stay = "1";
                        route1.GroupId = "";
                        route1.ixSplitToNo = "";
                        route1.ixSplitTax = "";
                        route1.Percentage = "";
                        route1.Revenue = "";
                        route1.Start_Dt = crArrival.ToString("yyyy-MM-dd");
                        route1.Type = "S";
                        routes.Add(route1);

                        route.Split = split;
                        route.Route = routes;
                        objCom.fnCreateRouting(route, cmdTran, crCompanyID, wsPmrno, wsPmEno.ToString());
                    }
                    catch (Exception ex)
                    {
                    }


                    // A room-block release runs only when one of the two amendment indicators is
                    // 1. When W3_IND is 1, the reservation is also matched on R_No.
                    if (wsRmBlk_Amd == 1 || wsRmChInd == 1)
                    {
                       
                        qrySql = "Select BLOCK_ROOM_NO,BLOCK_SNO From Fo_Reserve (NOLOCK) Where Company_ID = @CompanyId";
                        if (W3_IND == 1) qrySql += " And R_No = @RNo";
                        qrySql += " And Reserve_No = @ReserveNo";
                        cmdTran.CommandText = qrySql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                        if (W3_IND == 1) cmdTran.Parameters.AddWithValue("@RNo", wsPmEno);
                        cmdTran.Parameters.AddWithValue("@ReserveNo", wsPmrno);
                        SqlDataReader dr = cmdTran.ExecuteReader();
                        DataTable dt2 = new DataTable();
                        dt2.Load(dr);
                        cmdTran.Parameters.Clear();

                        if (dt2.Rows.Count != 0)
                        {
                            // DBNull.Value.ToString() is an empty string, so this test simply
                            // requires both block columns to be non-empty.
                            if ((dt2.Rows[0]["BLOCK_ROOM_NO"].ToString() != System.DBNull.Value.ToString() && dt2.Rows[0]["BLOCK_ROOM_NO"].ToString() != "") && (dt2.Rows[0]["BLOCK_SNO"].ToString() != System.DBNull.Value.ToString() && dt2.Rows[0]["BLOCK_SNO"].ToString() != ""))
                            {
                                // Releases the block. First the 'G' room-position rows for the
                                // block number and serial are deleted, then the reservation's
                                // block columns are set to NULL. When wsRmChInd is 1, the block
                                // row's status is also updated.
                                qrySql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND  STATUS_IND='G' AND  ROOM_RESERVE_NO=@BlockRoomNo AND  REG_BLOCK_NO=@BlockSno";
                                cmdTran.CommandText = qrySql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                cmdTran.Parameters.AddWithValue("@BlockRoomNo", dt2.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim());
                                cmdTran.Parameters.AddWithValue("@BlockSno", dt2.Rows[0]["BLOCK_SNO"]);
                                cmdTran.ExecuteNonQuery();
                                cmdTran.Parameters.Clear();

                                qrySql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE  Company_ID = @CompanyId";
                                if (W3_IND == 1)
                                    qrySql += " And R_No = @RNo";
                                qrySql += " And Reserve_No = @ReserveNo";
                                  cmdTran.CommandText = qrySql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                if (W3_IND == 1)
                                    cmdTran.Parameters.AddWithValue("@RNo", wsPmEno);
                                cmdTran.Parameters.AddWithValue("@ReserveNo", wsPmrno);
                                cmdTran.ExecuteNonQuery();
                                cmdTran.Parameters.Clear();

                                if (wsRmChInd == 1)
                                {
                                    qrySql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9 WHERE COMPANY_ID=@CompanyId AND  BLOCK_SNO=@BlockSno";
                                    cmdTran.CommandText = qrySql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                    cmdTran.Parameters.AddWithValue("@BlockSno", dt2.Rows[0]["BLOCK_SNO"]);
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                }

                            }
                        }
                    }


                    
                }

                

                // Writes the guest detail for guest 1; a false result aborts the line.
                if (!CreateResDetail(1, cmdTran))
                {
                    throw new Exception("Guest detail creation error");
                }



                // Room positions are logged twice over the stay, with codes "010" and "011". A
                // false result from either throws "ROOMS NOT AVAILABLE", which the catch reports
                // as "Rooms Not Available". wsRms holds the room count as text and is converted to
                // Int16 here.
                if (!fnRoomPosLog(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, wsStat, "010", cmdTran, clsGT))
                    throw new Exception("ROOMS NOT AVAILABLE");

                if (!fnRoomPosLog(crCompanyID.Trim(), "A",
                   wsInit.csDate.wFormatDate(wsAdt),
                   wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms),
                   wsRmty.Trim(), wsPmrno.ToString(), 0,
                   wsStat, "011", cmdTran, clsGT))
                    throw new Exception("ROOMS NOT AVAILABLE");
            }
            else if (MODE == "A")
            {
                // Amend path: the same settings load and field setup as the new path, but with
                // only guest, reservation and detail writes. There is no booker, trace, routing,
                // block release or room-position log.
                int iRtn = 0, iRoom = 0;
                string strRmno = "";
                int iRtnRegNo = 0;
                StringBuilder strReg = new StringBuilder();

                // Forcing the edit request type together with wsResty "E" means no new reserve
                // number is drawn. The amend relies on wsPmrno and wsPmEno already holding the
                // existing reservation's numbers.
                wsReqTy = (int)clsCommonData.wResType.eResEdit;

                #region CurrencyFormat Maintenance

                SQL = "Select Base_Currency_Id, Currency_Format,Currency_Delimit,Val_Decim_Limit,Multi_Ln_Ind,Def_Dt_Format, isnull(D_Ind,0)as D_Ind  from MST_COMPANY (NOLOCK) Where Company_Id = @CompanyId";
                cmdTran.CommandText = SQL;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                SqlDataAdapter dasql = new SqlDataAdapter(cmdTran);
                DataSet ds = new DataSet();
                dasql.Fill(ds);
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
                    { MultiLingualInd = true; }
                }
                BaseCurId = ds.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                DefaultDtFormat = Convert.ToInt32(ds.Tables[0].Rows[0]["Def_Dt_Format"]);

                wsCurid = BaseCurId;

                SQL = " Select Decim_Nm From Mst_Currency (NOLOCK) Where Currency_Id = @CurrencyId ";
                cmdTran.CommandText = SQL;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CurrencyId", BaseCurId.Trim());
                dr2 = cmdTran.ExecuteReader();
                while (dr2.Read())
                {
                    Decim_Nm = dr2["Decim_Nm"].ToString();
                }
                dr2.Close();
                SQL = " Select Gend_Ind From Fo_Control (NOLOCK) Where  Company_ID = @CompanyId";

                cmdTran.CommandText = SQL;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());

                string strGend = Convert.ToString(cmdTran.ExecuteScalar());

                if (strGend != "" && strGend != null)
                    Gend_Ind = Convert.ToInt16(cmdTran.ExecuteScalar());



                // This query does not read Z3_IND, so in amend mode TARFIXIND keeps whatever value
                // it already had.
                SQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND From Fo_Cont (NOLOCK) Where Company_ID = @CompanyId";
                cmdTran.CommandText = SQL;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                dr2 = cmdTran.ExecuteReader();
                cmdTran.Parameters.Clear();
                while (dr2.Read())
                {
                    if (dr2["JJ_IND"].ToString() != "" && dr2["JJ_IND"].ToString() != null)
                        JJ_IND = Convert.ToByte(dr2["JJ_IND"]);


                    if (dr2["K2_IND"].ToString() != "")
                        K2_IND = Convert.ToByte(dr2["K2_IND"]);
                    if (dr2["J2_IND"].ToString() != "")
                        J2_IND = Convert.ToByte(dr2["J2_IND"]);
                    if (dr2["W3_IND"].ToString() != "")
                        W3_IND = Convert.ToByte(dr2["W3_IND"]);
                    if (dr2["J1_IND"].ToString() != "")
                        J1_IND = Convert.ToByte(dr2["J1_IND"]);
                }
                dr2.Close();
                #endregion


                wsRemr1 = crResInst;
                wsRemr2 = crGstSpReq;
                wsvoucherNo = crVouchNo;
                wsRefNo = criHResId;

                strTravCrsId = crTrvAgentCode;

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
                else if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E") //Edit-Confirm 
                {
                    //GET COVER NO NOT TO GENERATE
                }

                wsAdt = wsInit.csDate.wFormatDate(crArrival, wsInit.csDate.wDateFormat.DT_YMD); ;


                wsAfl = "";
                wsDdt = wsInit.csDate.wFormatDate(crDeparture, wsInit.csDate.wDateFormat.DT_YMD); ;


                wsDfl = "";
                wsRmty = crRoomType;
                wsRms = crRooms.ToString();

                wsAdl = crAdults;

                vUsrBlkPrv = 10;

                wsCh1 = crChild1;
                wsCh2 = crChild2;
                wsCh3 = crChild3;
                wsInf = crInfant;

                wsCh4 = 0;

                wsRtty = crRateCode;

                if (TrvAgentInd == 1 && BNo > 0)
                    VBLKNO = BNo;

                string errmsg = string.Empty;


                wsTramt = new decimal(0);
                wsTramt = Math.Round(crTariffAmt, 2);

                wsEaamt_f = 0;
                wsEcam1_f = 0;
                wsEcam2 = Convert.ToDouble(0);
                wsEcam3 = Convert.ToDouble(0);
                wsEcam2_f = 0;
                wsEcam3_f = 0;
                wsPcam2 = Convert.ToDouble(0);
                wsPcam3 = Convert.ToDouble(0);
                wsPcam1_f = Convert.ToDouble(0);
                wsPcam2_f = Convert.ToDouble(0);
                wsPcam3_f = Convert.ToDouble(0);
                wsPlnAmt = Convert.ToDouble(0);
                wsPlnAmt_f = Convert.ToDouble(0);

                string strguest = string.Empty;

                strguest = CreateGuest(cmdTran, clsGT).ToString();

                if (strguest != "")
                {
                    throw new Exception("Guest Profile creation  error");
                }

               
                // As in the new path, wsStrCGid keeps adding to its comma list across calls, while
                // dm holds only this call's wsPGid.
                if (wsStrCGid == "")
                    wsStrCGid += wsCGid;
                else
                    wsStrCGid += ("," + wsCGid);

                if (dm == "")
                    dm += wsPGid;
                else
                    dm += ("," + wsPGid);

                

                // Rewrites the reservation with the same arguments as the new path; a false result
                // aborts the amend.
                if (!CreateFoReserve(dtTrfLogTbl, wsRes_Ty, cmdTran, clsGT, objCom, dVal,TentativeInd))
                {
                    throw new Exception("Reservation error");
                }


                if (!CreateResDetail(1, cmdTran))
                {
                    throw new Exception("Guest detail creation error");
                }




            }

           

            // Both modes reach this point. A result of 1 from the helper turns on automatic
            // room-number allocation for this hotel and channel.
            int GTAIX_CRS = objCom.fnAutoRoomNoAllocation(crCompanyID, cmdTran, crHotelCode, crGdsCode);



            if (GTAIX_CRS == 1)
            {



                #region --FO ROOM NO ALLOCATIONS

                try
                {
                     

                    // Allocation is requested for this reserve number only, with every filter
                    // option left blank; allocation errors do not fail the booking.
                    Hashtable param = new Hashtable();
                    param.Add("PRESRVNOS", wsPmrno);
                    param.Add("GROUPTAG", "");
                    param.Add("CHKFLRPREF", "");
                    param.Add("CHKRMSEQ", "");
                    param.Add("CHKOPTION", "");
                    param.Add("FLOORNO", "");
                    param.Add("FROM_IND", "");


                    string rmAllocRes = objCom.fnRmRoomAllocates(param, crCompanyID, cmdTran, crGdsCode);

                }
                catch (Exception ex)
                {
                }
                #endregion



            }



            #region  Guest Charge for incentive
            try
            {
                // A commission above zero is posted as a guest charge together with its CGST and
                // SGST amounts. A conversion or posting failure is ignored, and the booking still
                // returns its event number.
                if (Convert.ToDecimal(crCommissionAmtV2) > 0)
                {
                    string sPostSts = objCom.fnSaveGuestCharge("NEW", crCompanyID, cmdTran, CRSUserID, wsPmrno.ToString(), crCurrency, Convert.ToDecimal(crCommissionAmtV2), Convert.ToDecimal(crCgstAmt), Convert.ToDecimal(crSgstAmt), true, clsGT, crHotelCode, crGdsCode, crConString, false, "", 0);
                }
            }
            catch(Exception ex)
            {

            }
            #endregion



            // A new booking reusing an event number (dVal above 0) returns 0 here when no matching
            // reservation was found, the same value the catch returns on failure.
            return wsPmEno;
            }

        catch (Exception ex)
        {

            // ex.ToString() includes inner exceptions and the stack trace, so text from nested
            // errors is matched too. The first five tests are case-sensitive and the rest compare
            // upper-cased text. For example, a message containing "Timeout expired" maps to
            // "TIMEOUT EXPIRED", and an unmatched one to "Reservation Error".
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


             
               

            clsException clsEx = new clsException();
            objCom = new clsCommonData();
            string strName = "";
            if (crResGuest != null && crResGuest.Count() > 0)
                strName = (crResGuest[0].gsFirstName ?? "").Trim() + " " +
                    (crResGuest[0].gsLastName ?? "").Trim();

            // crResult is replaced by the XML of the error response built from the request,
            // message, token and time span, so the caller receives XML rather than the short
            // message.
            XmlDocument xmlRs = clsEx.crError(notifRq, crResult, crToken, crTimeSpan);

            crResult = xmlRs.InnerXml;

            try
            {
                // The original exception message is logged to the database; if that logging
                // throws, the error is ignored so the method can still return.
                CommonFunction.ClsDataBaseLog clsDB = new CommonFunction.ClsDataBaseLog();
                clsDB.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
            }
            catch (Exception exq)
            {

            }

            // 0 tells the caller this reservation line failed and that crResult holds the error
            // XML.
            return 0;
        }

        }

    }
}
