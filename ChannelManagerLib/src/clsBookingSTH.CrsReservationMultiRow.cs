/*
 * Creates or amends a front-office reservation from incoming channel data inside the caller's SQL
 * transaction, then attaches a billing routing and, where enabled, add-on charges.
 * CREATECRRES_MultiRow picks one of two paths from MODE and crChmgrMode. The new-booking path is
 * taken for MODE "N" or mode "NEW", and the amendment path for MODE "A" with mode "MODIFY". Each
 * path loads company settings, currency, party defaults and tariff into the class's shared ws*
 * instance fields, creates and checks the guest profile, and writes the reservation through
 * CreateFoReserve_MultiRow and CreateResDetail. Every statement is built by fnParamCommand on
 * cmdTran's connection and transaction, so all reads and writes share that one transaction. Any
 * exception is turned into a short message, wrapped as error XML in crResult and logged, and the
 * method returns wsPmEno whether it succeeded or failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        /// <summary>
        /// Works almost entirely through instance fields. The cr* fields are read as input and the
        /// ws* fields are filled for the helper methods called later. The branch is chosen from
        /// MODE together with crChmgrMode. A MODE other than "N" or "A", or "A" with any mode other
        /// than "NEW" or "MODIFY", writes no reservation and only reaches the routing and add-on
        /// steps. dVal is the row index checked against zero for the reference lookup, BNo becomes
        /// the block number, and dtTrfLogTbl is passed straight on to CreateFoReserve_MultiRow.
        /// </summary>
        private long CREATECRRES_MultiRow(string MODE, int Indx, SqlCommand cmdTran, int BNo, bool vIsGDS, string cVygId, string crToken, bool updRes, int roomStyCnt, int totRoomStyCnt, int dVal, DataTable dtTrfLogTbl)
        {
            try
            {
                // Locals shared by both branches. dt and dr2 are reused by the guest read-back
                // loop, vStrInt is filled by CreateGuest through its ref argument, and rmcnt holds
                // the auto-allocation result.
                int crPaxs;
                string crrRes = string.Empty;
                string crRepl = string.Empty;
                string nsTime = string.Empty;
                string vStrInt = string.Empty;
                DataTable dt = new DataTable();
                clsCommonData clsCommon = new clsCommonData();
                CommonFunction.GreenwichMeanTime gmt = new CommonFunction.GreenwichMeanTime();
                SqlCommand cmdQry;
                int rmcnt = 0;
                int i;
                if (this.crCrsNo == 0 || this.crCrsNo.ToString() == "")
                {
                }
                if (MODE == "N")
                {
                }
                else
                {
                    if (MODE == "A")
                    {
                    }
                }
                if (this.crCompanyCode == "")
                {
                }
                if (this.crTrvAgentCode == "")
                {
                }
                if (this.crGroupCode == "")
                {
                }
                // Head count is adults plus the three child bands, and infants are not added. For
                // example, 2 adults, 1 child in band one and none in the others gives crPaxs = 3.
                crPaxs = 0;
                if (this.crAdults != 0)
                {
                    crPaxs = crPaxs + Convert.ToInt32(this.crAdults);
                }
                if (this.crChild1 != 0)
                {
                    crPaxs = crPaxs + this.crChild1;
                }
                if (this.crChild2 != 0)
                {
                    crPaxs = crPaxs + this.crChild2;
                }
                if (this.crChild3 != 0)
                {
                    crPaxs = crPaxs + this.crChild3;
                }
                int vUnits;
                vUnits = 0;
                // TimeSpan.Days keeps only whole days, so an arrival at 14:00 and a departure two
                // days later at 11:00 gives 1, not 2.
                TimeSpan vdphdiff = this.crDeparture.Subtract(this.crArrival);
                int vDphDays = vdphdiff.Days;
                vUnits = this.crRooms;
                string tTx = "";
                string strSQL = "";
                SqlDataReader dr2 = null;
                string tSql;
                // New-booking path. It is entered when MODE is "N" or the channel mode is "NEW" in
                // any letter case, so MODE "A" with "NEW" also comes here.
                if (MODE == "N" || this.crChmgrMode.ToUpper() == "NEW")
                {
                    // D_Ind is wrapped in isnull, so the Convert.ToInt32 below always gets a
                    // number when a company row exists.
                    strSQL = "Select Base_Currency_Id,  isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";
                    // The company id is trimmed here before binding, so trailing spaces in
                    // crCompanyID do not stop the match.
                    cmdQry = fnParamCommand(cmdTran, strSQL, "@CompanyId", this.crCompanyID.Trim());
                    SqlDataAdapter sda7 = new SqlDataAdapter(cmdQry);
                    DataSet ds7 = new DataSet();
                    sda7.Fill(ds7);
                    if (ds7.Tables[0].Rows.Count != 0)
                    {
                        this.DefaultNameInd = Convert.ToInt32(ds7.Tables[0].Rows[0]["D_Ind"]);
                    }
                    this.BaseCurId = ds7.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    // Currency choice. With no incoming currency the base currency is used.
                    // Otherwise the GDS_CURRENCY_IND setting for this company and channel code
                    // decides whether the channel's own currency is kept.
                    if (this.crCurrency == null)
                    {
                        this.wsCurid = this.BaseCurId;
                    }
                    else
                    {
                        try
                        {
                            strSQL = "SELECT ISNULL(GDS_CURRENCY_IND,0) AS GDS_CURRENCY_IND FROM YYINTM0101 WHERE COMPANY_ID=@CompanyId AND CM_ID=@GdsCode";
                            cmdQry = fnParamCommand(cmdTran, strSQL, "@CompanyId", this.crCompanyID.Trim(), "@GdsCode", this.crGdsCode);
                            // Convert.ToInt16 of a null scalar returns 0, so a missing settings
                            // row takes the base-currency branch. The branch also overwrites
                            // crCurrency, so later calls that pass crCurrency, such as
                            // fnCreateAddon, see the base currency. Any query error falls back to
                            // the base currency in the catch.
                            int gdsCurInd = Convert.ToInt16(cmdQry.ExecuteScalar());
                            if (gdsCurInd == 1)
                                this.wsCurid = this.crCurrency;
                            else
                            {
                                this.wsCurid = this.BaseCurId;
                                this.crCurrency = this.wsCurid;
                            }
                        }
                        catch (Exception ex) { this.wsCurid = this.BaseCurId; }
                    }

                    strSQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";
                    cmdQry = fnParamCommand(cmdTran, strSQL, "@CompanyId", this.crCompanyID.Trim());
                    // Convert.ToString of a null scalar is "", so when there is no control row
                    // Gend_Ind keeps its previous value.
                    string flag = Convert.ToString(cmdQry.ExecuteScalar()).Trim();
                    if (flag != "" && flag != null)
                        this.Gend_Ind = Convert.ToInt16(cmdQry.ExecuteScalar());

                    // The flag columns are loaded onto instance fields used later in this method
                    // (W3_IND, AutoChrgApplInd) and by the helpers. A null column gives "" from
                    // ToString and leaves its field unchanged. Z3_IND and J11_IND are wrapped in
                    // ISNULL, so their conversions always get a number. If several rows match, the
                    // last row read wins.
                    strSQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND,ISNULL(Z3_IND,0) AS Z3_IND,ISNULL(J11_IND,0) AS J11_IND,  ISNULL(I10_IND ,0) AS AUTOCHRGIND FROM FO_CONT WHERE COMPANY_ID = @CompanyId";
                    cmdQry = fnParamCommand(cmdTran, strSQL, "@CompanyId", this.crCompanyID.Trim());
                    SqlDataReader dr3 = cmdQry.ExecuteReader();
                    while (dr3.Read())
                    {
                        if (dr3["JJ_IND"].ToString() != "" && dr3["JJ_IND"].ToString() != null)
                            this.JJ_IND = Convert.ToByte(dr3["JJ_IND"]);
                        if (dr3["K2_IND"].ToString() != "")
                            this.K2_IND = Convert.ToByte(dr3["K2_IND"]);
                        if (dr3["J2_IND"].ToString() != "")
                            this.J2_IND = Convert.ToByte(dr3["J2_IND"]);
                        if (dr3["W3_IND"].ToString() != "")
                            this.W3_IND = Convert.ToByte(dr3["W3_IND"]);
                        if (dr3["J1_IND"].ToString() != "")
                            this.J1_IND = Convert.ToByte(dr3["J1_IND"]);
                        if (dr3["AUTOCHRGIND"].ToString() != "")
                            this.AutoChrgApplInd = Convert.ToByte(dr3["AUTOCHRGIND"]);
                        this.TARFIXIND = Convert.ToInt16(dr3["Z3_IND"]);
                        this.TrvAgentInsertInd = Convert.ToInt16(dr3["J11_IND"]);
                    }
                    // The reader has to be closed before the next command runs on the same
                    // connection, because a SqlConnection without multiple active result sets
                    // allows only one open reader.
                    dr3.Close();

                    wsRemr1 = this.crResInst;
                    wsRemr2 = this.crGstSpReq;
                    int j1 = 0;
                    int AddOnInd = 0;
                    // Only rows with A_IND=1 count, and only the first row loaded is used. With no
                    // such row, j1 and AddOnInd stay 0, so the party is matched by short name.
                    this.crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND,ISNULL(ADDON_IND,0) AS ADDONIND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                    cmdQry = fnParamCommand(cmdTran, this.crSql, "@CompanyId", this.crCompanyID);
                    var dr5 = cmdQry.ExecuteReader();
                    DataTable dt05 = new DataTable();
                    dt05.Load(dr5);
                    if (dt05.Rows.Count > 0)
                    {
                        j1 = Convert.ToInt16(dt05.Rows[0]["N1_IND"].ToString().Trim());
                        AddOnInd = Convert.ToInt16(dt05.Rows[0]["ADDONIND"].ToString().Trim());
                    }
                    // N1_IND = 1 matches the channel's company name against the full party name,
                    // and any other value matches it against SHRT_NM. Both queries return the same
                    // columns, so the mapping below does not depend on the choice.
                    if (j1 == 1)
                    {
                        this.crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyName";
                    }
                    else
                    {
                        this.crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyName";
                    }

                    // The channel company name is bound as a parameter. If no customer party
                    // matches, crCompanyCode and the ws* party defaults keep whatever values they
                    // held before this call.
                    cmdQry = fnParamCommand(cmdTran, this.crSql, "@CompanyId", this.crCompanyID, "@PartyName", this.crResCompany.cmName);
                    SqlDataReader dr4 = cmdQry.ExecuteReader();
                    DataTable dt04 = new DataTable();
                    dt04.Load(dr4);
                    // Copies the party's default payment mode, segment, source, guest type,
                    // billing instruction, guest status, channel and reservation mode into the ws*
                    // fields, taking them from the first matching row.
                    if (dt04.Rows.Count > 0)
                    {
                        this.wsCnm = dt04.Rows[0]["PARTY_NM"].ToString().Trim();
                        this.crCompanyCode = dt04.Rows[0]["PARTY_ID"].ToString().Trim();
                        this.wsPaymd = dt04.Rows[0]["PM_ID"].ToString().Trim();
                        this.wsMksgt = dt04.Rows[0]["C_ID"].ToString().Trim();
                        this.wsBsrc = dt04.Rows[0]["D_ID"].ToString().Trim();
                        this.wsGTy = dt04.Rows[0]["GT_ID"].ToString().Trim();
                        this.wsBinst = dt04.Rows[0]["BI_ID"].ToString().Trim();
                        this.wsGuestSta = dt04.Rows[0]["GS_ID"].ToString().Trim();
                        this.wschannel = dt04.Rows[0]["E_ID"].ToString().Trim();
                        this.wsResMode = dt04.Rows[0]["RM_ID"].ToString().Trim();
                        try
                        {
                            if (this.crCompanyCode != "")
                            {
                                // Looks up the party's sales person, using only employees in
                                // category 'S' with ACTIVE_IND = 1. A missing row gives "" and a
                                // query error is ignored, so wsSalp may stay blank or keep an
                                // earlier value.
                                this.crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND  A.COMPANY_ID=@CompanyId AND A.C_ID =@PartyId AND B.ACTIVE_IND = 1";
                                cmdQry = fnParamCommand(cmdTran, this.crSql, "@CompanyId", this.crCompanyID, "@PartyId", this.crCompanyCode);
                                this.wsSalp = Convert.ToString(cmdQry.ExecuteScalar()).Trim();

                            }
                        }
                        catch (Exception x) { }
                    }

                    // Channel voucher, channel reservation id and travel agent code are copied to
                    // the working fields. wsRefNo drives the R_NO lookup that follows.
                    this.wsvoucherNo = this.crVouchNo;
                    this.wsRefNo = this.criHResId;
                    this.strTravCrsId = this.crTrvAgentCode;

                    // The && binds tighter than ||, so this reads as (MODE "N" and dVal 0) or mode
                    // "NEW". Inside this branch it is true for every "NEW" booking and for MODE
                    // "N" on the first row only.
                    if (MODE == "N" && dVal == 0 || this.crChmgrMode.ToUpper() == "NEW")
                    {
                        // Finds an existing reservation by the channel reference stored in O_NM.
                        // Convert.ToInt64 of a null scalar is 0, so with no earlier row wsPmEno
                        // becomes 0, and this value is what the method finally returns.
                        tSql = " SELECT R_NO FROM FO_RESERVE WHERE Company_id=@CompanyId AND  O_NM=@RefNo";
                        cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID, "@RefNo", this.wsRefNo.Trim());
                        this.wsPmEno = Convert.ToInt64(cmdQry.ExecuteScalar());
                    }
                    else
                    {
                        if (MODE == "A" && this.crChmgrMode.ToUpper() == "MODIFY")
                            this.wsPmEno = this.fnGetNewFOEventNo(updRes.ToString(), cmdTran);
                    }
                    // Reservation type "E" is used for MODE "A" and "N" for MODE "N". No other
                    // MODE reaches this branch.
                    if (MODE == "A")
                        this.wsResty = "E";
                    else if (MODE == "N")
                        this.wsResty = MODE;
                    wsCrDR_A = 0;

                    // A new reserve number is drawn only for MODE "A" with mode "NEW". For MODE
                    // "N", wsPmrno keeps the value it already holds on this instance.
                    if (MODE == "A" && this.crChmgrMode.ToUpper() == "NEW")
                    {
                        this.wsPmrno = this.fnGetNewFOReserveNo(cmdTran);
                    }

                    // Arrival is stored as a day-month-year string, and the same string is later
                    // passed to fnGetTariff and fnRoomPosLog.
                    this.wsAdt = wsInit.csDate.wFormatDate(this.crArrival, wsInit.csDate.wDateFormat.dMY);
                    string tDeftrans = clsCommon.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);
                    // The default times come back as one string split on '-'. For example,
                    // "-11:00" gives an arrival time of "" that becomes "12:00" and a departure
                    // time of "11:00". A string with no '-' makes sdefTrans[1] throw, and here
                    // that reaches the outer catch as "Reservation Error".
                    string[] sdefTrans = tDeftrans.Split(new Char[] { '-' });
                    this.wsAtm = sdefTrans[0];
                    this.wsDtm = sdefTrans[1];
                    if (wsAtm.Trim() == "")
                        wsAtm = "12:00";
                    if (wsDtm.Trim() == "")
                        wsDtm = "12:00";

                    wsAfl = "";
                    this.wsDdt = wsInit.csDate.wFormatDate(this.crDeparture, wsInit.csDate.wDateFormat.dMY);
                    wsDfl = "";

                    // The reservation status is taken from the channel only when the channel code
                    // is "WIN". Otherwise wsStat keeps its previous value for fnRoomPosLog.
                    if (this.crGdsCode == "WIN")
                    {
                        this.wsStat = Convert.ToByte(this.crReserveSts);

                        // For status 3 a date is set in wsTNT_DT. An empty crReConfirmDt falls
                        // back to the arrival string reformatted to year-month-day, and any other
                        // value is used as given.
                        if (this.wsStat == 3)
                        {
                            if (this.crReConfirmDt == "")
                                this.wsTNT_DT = wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Ymd);
                            else
                                this.wsTNT_DT = this.crReConfirmDt;
                        }
                    }

                    wsRmty = this.crRoomType;

                    strSQL = " SELECT * FROM FO_ROOM_TYPE WHERE COMPANY_ID=@CompanyId AND ROOM_TY_ID=@RoomType";
                    tSql = strSQL;
                    cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID, "@RoomType", wsRmty.Trim());
                    SqlDataAdapter sda1 = new SqlDataAdapter(cmdQry);
                    DataSet ds1 = new DataSet();
                    sda1.Fill(ds1);
                    if (ds1 == null || ds1.Tables[0].Rows.Count == 0)
                    {
                    }
                    // The room count is kept as a string and converted back with Convert.ToInt16
                    // for fnRoomPosLog, so a count above 32767 would overflow there.
                    this.wsRms = this.crRooms.ToString();
                    this.wsAdl = this.crAdults;
                    // The block number is set only for travel agent bookings with a positive BNo.
                    // Otherwise VBLKNO keeps its earlier value.
                    if (this.TrvAgentInd == 1 && BNo > 0)
                        this.VBLKNO = BNo;
                    this.vUsrBlkPrv = 10;




                    this.wsCh1 = this.crChild1;
                    this.wsCh2 = this.crChild2;
                    this.wsCh3 = this.crChild3;
                    this.wsCh4 = 0;
                    this.wsInf = this.crInfant;

                    // The rate code from the channel becomes wsRtty, which is the rate type used
                    // for the FO_ROOM_RATE_TYPE read and the tariff lookup.
                    wsRtty = this.crRateCode;

                    strSQL = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateType";
                    tSql = strSQL;
                    cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID, "@RateType", wsRtty.Trim());
                    SqlDataAdapter sda2 = new SqlDataAdapter(cmdQry);
                    DataSet ds2 = new DataSet();
                    sda2.Fill(ds2);
                    if (ds2 == null || ds2.Tables[0].Rows.Count == 0)
                    {
                    }

                    string AddOnItems = string.Empty;
                    wsTramt = 0;
                    // The tariff is looked up only when the channel sent none. A non-zero incoming
                    // amount is used as is, even when it differs from the stored tariff.
                    if (this.crTariffAmt == 0)
                    {

                        // The pax figure for the tariff counts adults and the three child bands
                        // but not infants. For example, 2 adults and 1 child gives 3.
                        int wsPaxs = wsAdl + wsCh1 + wsCh2 + wsCh3;
                        this.crTariffAmt = this.fnGetTariff(this.crCompanyID, wsRmty, wsPaxs, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
                    }
                    // Rounded to two places, so 1234.567 becomes 1234.57.
                    wsTramt = Math.Round(this.crTariffAmt, 2);


                    // These extra-charge amounts are instance fields. Clearing them on every call
                    // stops values set for an earlier row on the same object from reaching
                    // CreateFoReserve_MultiRow.
                    this.wsEaamt_f = 0;
                    this.wsEcam1_f = 0;
                    this.wsEcam2 = 0;
                    this.wsEcam3 = 0;
                    this.wsEcam2_f = 0;
                    this.wsEcam3_f = 0;
                    this.wsPcam2 = 0;
                    this.wsPcam3 = 0;
                    this.wsPcam1_f = 0;
                    this.wsPcam2_f = 0;
                    this.wsPcam3_f = 0;
                    this.wsPlnAmt = 0;
                    this.wsPlnAmt_f = 0;
                    // gstTry counts the retries of guest creation. Values 0, 1 and 2 allow a
                    // retry, so CreateGuest runs at most four times before the third check raises
                    // "Guest Profile creation  error".
                    int gstTry = 0;
                    string guestIds = "";
                    while (true)
                    {
                        guestIds = "";
                        vStrInt = "";
                        // CreateGuest hands back a company id through vStrInt, and the check query
                        // below binds that id rather than crCompanyID.
                        string tGstId = CreateGuest(cmdTran, gmt, ref vStrInt).ToString();
                        if (tGstId != "")
                        {
                            throw new Exception("Guest Profile creation  error");
                        }
                        try
                        {

                            string tGCHK = "";
                            string tCCHK = "";
                            CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();

                            // Reads back the guest row for wsPGid to confirm the stored names
                            // belong to this booking's first guest. When no row is found, the
                            // check is skipped and the loop ends.
                            tSql = "SELECT O1_NM, P1_NM  FROM FO_GUEST WHERE COMPANY_ID=@CompanyId AND  GUEST_ID=" + wsPGid;
                            cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", vStrInt);
                            dt = new DataTable();
                            dr2 = cmdQry.ExecuteReader();
                            dt.Load(dr2);
                            if (dt.Rows.Count > 0)
                            {
                                tGCHK = dt.Rows[0]["O1_NM"].ToString().Trim();
                                tCCHK = dt.Rows[0]["P1_NM"].ToString().Trim();
                                // The retry runs only when both the first and the last name differ
                                // from crResGuest[0]. A row that matches on either name is
                                // accepted.
                                if (tGCHK != this.crResGuest[0].gsFirstName.Trim() &&
                                    tCCHK != this.crResGuest[0].gsLastName.Trim())
                                {
                                    if (gstTry < 3)
                                    {
                                        string tGuestDet = "XML FirstName=" + tGCHK + " DataBase FirstName" + this.crResGuest[0].gsFirstName.Trim() + "" +
                                        " XML LastName=" + tCCHK + " DataBase LastName" + this.crResGuest[0].gsLastName.Trim() + "";

                                        clsLog.fnCreateLogtoDB("Guest Creation Id issue GuestDet=" + tGuestDet + " SqlQuery=" + tSql, crCompanyID,
                                           crGdsCode, crConString, crGdsCode, "");

                                        // wsPGid is reset to 0 before the retry, so the next
                                        // CreateGuest call starts without the mismatched id.
                                        wsPGid = 0;
                                        gstTry++;
                                        continue;
                                    }
                                    else
                                    {
                                        throw new Exception("Guest Profile creation  error");
                                    }
                                }
                            }
                            break;
                        }
                        catch (Exception ex1)
                        {
                            try
                            {
                                CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                                clsLog.fnCreateLogtoDB(ex1.Message.ToString(), crCompanyID,
                                   crGdsCode, crConString, crGdsCode, "");
                            }
                            catch (Exception Exc) { }
                            break;
                        }
                    }
                    // wsStrCGid builds up across calls on the same instance as a comma-separated
                    // list. For example, "" followed by id 15 gives "15", and a later id 22 gives
                    // "15,22".
                    if (this.wsStrCGid == "")
                        this.wsStrCGid = this.wsStrCGid + this.wsCGid;
                    else
                        this.wsStrCGid = this.wsStrCGid + "," + this.wsCGid;

                    if (guestIds == "")
                        guestIds = guestIds + this.wsPGid;
                    else
                        guestIds = guestIds + "," + this.wsPGid;

                    i = 0;

                    if (i == 0)
                    {
                        // Writes the reservation row or rows, passing the tariff log table
                        // through. A false result becomes "Reservation error", which the outer
                        // catch reports as the generic "Reservation Error".
                        if (!this.CreateFoReserve_MultiRow(dtTrfLogTbl, wsRes_Ty, cmdTran, gmt, clsCommon))
                        {
                            throw new Exception("Reservation error");
                        }

                        //Auto RoomNo Allocation Call Start
                        rmcnt = clsCommon.fnAutoRoomNoAllocation(this.crCompanyID, cmdTran, this.crHotelCode, this.crGdsCode);
                        // Automatic room numbering runs only when fnAutoRoomNoAllocation returns
                        // 1. The allocator gets this reservation number under PRESRVNOS and blanks
                        // for every other option key.
                        if (rmcnt == 1)
                        {
                            try
                            {
                                Hashtable hsht = new Hashtable();
                                hsht.Add("PRESRVNOS", this.wsPmrno);
                                hsht.Add("GROUPTAG", "");
                                hsht.Add("CHKFLRPREF", "");
                                hsht.Add("CHKRMSEQ", "");
                                hsht.Add("CHKOPTION", "");
                                hsht.Add("FLOORNO", "");
                                hsht.Add("FROM_IND", "");
                                // An allocation failure is logged and swallowed, so the booking
                                // continues without a room number instead of failing.
                                string st = clsCommon.fnRmRoomAllocates(hsht, crCompanyID, cmdTran, crGdsCode);
                            }
                            catch (Exception ex1)
                            {
                                try
                                {
                                    CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                                    clsLog.fnCreateLogtoDB(ex1.Message.ToString(), crCompanyID,
                                        crGdsCode, crConString, crGdsCode, "");
                                }
                                catch (Exception Exc) { }
                            }
                        }
                        //Auto RoomNo Allocation Call End   
                        try
                        {
                            // The trace record stores the mode, arrival, reserve number, R_NO,
                            // room type and channel reference. Its failures are logged and do not
                            // stop the booking.
                            clsCommon.fnSaveTraceRecord(cmdTran, crCompanyID, crHotelCode, crGdsCode, MODE, crConString,
                            this.crArrival, wsPmrno, wsPmEno, this.crRoomType, wsRefNo.Trim());
                        }
                        catch (Exception ex1)
                        {
                            try
                            {
                                CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                                clsLog.fnCreateLogtoDB(ex1.Message.ToString(), crCompanyID,
                                    crGdsCode, crConString, crGdsCode, "");
                            }
                            catch (Exception Exc) { }
                        }

                        // Runs when a room block is being amended or the room is changing. It
                        // reads the reservation's block link, removes the held room-position rows
                        // of that block, and unlinks the reservation.
                        if (this.wsRmBlk_Amd == 1 || this.wsRmChInd == 1)
                        {
                            tSql = "Select BLOCK_ROOM_NO,BLOCK_SNO From Fo_Reserve Where Company_ID = @CompanyId";
                            // With W3_IND = 1 the reservation row is matched on R_No as well as
                            // Reserve_No. The same rule is applied to the UPDATE below so that
                            // both statements target the same row.
                            if (this.W3_IND == 1)
                                tSql = tSql + " And R_No = " + this.wsPmEno;
                            tSql = tSql + " And Reserve_No = " + this.wsPmrno;
                            cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID);
                            SqlDataReader dr1 = cmdQry.ExecuteReader();
                            DataTable dt1 = new DataTable();
                            dt1.Load(dr1);
                            if (dt1.Rows.Count != 0)
                            {
                                // DBNull.Value.ToString() is the empty string, so each pair of
                                // tests amounts to a non-empty check. The release runs only when
                                // both the block room number and the block serial are present.
                                if (dt1.Rows[0]["BLOCK_ROOM_NO"].ToString() != System.DBNull.Value.ToString() && dt1.Rows[0]["BLOCK_ROOM_NO"].ToString() != "" &&
                                    (dt1.Rows[0]["BLOCK_SNO"].ToString() != System.DBNull.Value.ToString() && dt1.Rows[0]["BLOCK_SNO"].ToString() != ""))
                                {

                                    // Removes only the FO_ROOM_POS rows with STATUS_IND 'G' for
                                    // this block room and block serial. Rows with other statuses
                                    // are left in place.
                                    tSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND  STATUS_IND='G' AND  ROOM_RESERVE_NO=@BlockRoomNo AND  REG_BLOCK_NO=@BlockSno";
                                    cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID,
                                        "@BlockRoomNo", dt1.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim(), "@BlockSno", dt1.Rows[0]["BLOCK_SNO"].ToString().Trim());
                                    cmdQry.ExecuteNonQuery();


                                    // Clears the block link after the position rows are deleted,
                                    // so the reservation does not point at a released block.
                                    tSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE  Company_ID = @CompanyId";
                                    if (this.W3_IND == 1)
                                        tSql = tSql + " And R_No = " + this.wsPmEno;
                                    tSql = tSql + " And Reserve_No = " + this.wsPmrno;
                                    cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID.Trim());
                                    cmdQry.ExecuteNonQuery();

                                    // The block itself gets status 9 only on a room change. A
                                    // block-only amendment leaves FO_ROOM_BLOCK untouched.
                                    if (this.wsRmChInd == 1)
                                    {
                                        tSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9 WHERE COMPANY_ID=@CompanyId AND  BLOCK_SNO=@BlockSno";
                                        cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID.Trim(), "@BlockSno", dt1.Rows[0]["BLOCK_SNO"].ToString().Trim());
                                        cmdQry.ExecuteNonQuery();
                                    }

                                }
                            }
                        }
                    }

                    // i is 0 here, so the detail rows are created with sequence 1. A false result
                    // is raised as "Guest detail creation error".
                    if (!this.CreateResDetail(i + 1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }

                    // Records room position for the stay with code "010" and then with code "011",
                    // using the same dates, count and room type. Either call returning false
                    // throws "ROOMS NOT AVAILABLE", which the outer catch reports as "Rooms Not
                    // Available".
                    if (!this.fnRoomPosLog(this.crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms),
                        this.wsRmty.Trim(), this.wsPmrno.ToString(), 0, this.wsStat, "010", cmdTran, gmt))
                        throw new Exception("ROOMS NOT AVAILABLE");

                    if (!this.fnRoomPosLog(this.crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms),
                        this.wsRmty.Trim(), this.wsPmrno.ToString(), 0, this.wsStat, "011", cmdTran, gmt))
                        throw new Exception("ROOMS NOT AVAILABLE");
                }
                else if (MODE == "A" && this.crChmgrMode.ToUpper() == "MODIFY")
                {
                    // Amendment path, reached only for MODE "A" with mode "MODIFY". It repeats the
                    // setup of the new-booking path with the differences noted below, and it
                    // writes no room-position log, block release or trace record.
                    int id = 0; int bid = 0, rmIndx = 0;
                    string tGstNm = "";
                    int gsTrack = 0;
                    string gsInitiator = "";
                    string PreBkg_No = "";
                    StringBuilder sbRemark = new System.Text.StringBuilder();
                    // Request type 2 together with reservation type "E", set below, selects the
                    // empty branch of the reserve-number chain. The amendment therefore keeps the
                    // existing wsPmrno and draws no new number.
                    this.wsReqTy = 2;

                    strSQL = "Select Base_Currency_Id,  isnull(D_Ind,0)as D_Ind  from MST_COMPANY Where Company_Id = @CompanyId";
                    cmdQry = fnParamCommand(cmdTran, strSQL, "@CompanyId", this.crCompanyID.Trim());
                    SqlDataAdapter sda7 = new SqlDataAdapter(cmdQry);
                    DataSet ds7 = new DataSet();
                    sda7.Fill(ds7);
                    if (ds7.Tables[0].Rows.Count != 0)
                    {
                        this.DefaultNameInd = Convert.ToInt32(ds7.Tables[0].Rows[0]["D_Ind"]);
                    }
                    this.BaseCurId = ds7.Tables[0].Rows[0]["Base_Currency_ID"].ToString();
                    if (this.crCurrency == null)
                    {
                        this.wsCurid = this.BaseCurId;
                    }
                    else
                    {
                        try
                        {
                            strSQL = "SELECT ISNULL(GDS_CURRENCY_IND,0) AS GDS_CURRENCY_IND FROM YYINTM0101 WHERE COMPANY_ID=@CompanyId AND CM_ID=@GdsCode";
                            cmdQry = fnParamCommand(cmdTran, strSQL, "@CompanyId", this.crCompanyID.Trim(), "@GdsCode", this.crGdsCode);
                            int gdsCurInd = Convert.ToInt16(cmdQry.ExecuteScalar());
                            if (gdsCurInd == 1)
                                this.wsCurid = this.crCurrency;
                            else
                            {
                                this.wsCurid = this.BaseCurId;
                                this.crCurrency = this.wsCurid;
                            }
                        }
                        catch (Exception ex) { this.wsCurid = this.BaseCurId; }
                    }

                    strSQL = " Select Gend_Ind From Fo_Control  Where  Company_ID = @CompanyId";
                    cmdQry = fnParamCommand(cmdTran, strSQL, "@CompanyId", this.crCompanyID.Trim());
                    string flag = Convert.ToString(cmdQry.ExecuteScalar()).Trim();
                    if (flag != "" && flag != null)
                        this.Gend_Ind = Convert.ToInt16(cmdQry.ExecuteScalar());

                    // Unlike the new-booking path, I10_IND is not read here, so AutoChrgApplInd
                    // keeps its previous value. That flag only matters for the add-on step, which
                    // runs for MODE "N" alone.
                    strSQL = " Select JJ_IND, K2_IND,J1_IND, J2_IND, W3_IND,ISNULL(Z3_IND,0) AS Z3_IND,ISNULL(J11_IND,0) AS J11_IND From Fo_Cont Where Company_ID = @CompanyId";
                    cmdQry = fnParamCommand(cmdTran, strSQL, "@CompanyId", this.crCompanyID.Trim());
                    SqlDataReader dr3 = cmdQry.ExecuteReader();
                    while (dr3.Read())
                    {
                        if (dr3["JJ_IND"].ToString() != "" && dr3["JJ_IND"].ToString() != null)
                            this.JJ_IND = Convert.ToByte(dr3["JJ_IND"]);
                        if (dr3["K2_IND"].ToString() != "")
                            this.K2_IND = Convert.ToByte(dr3["K2_IND"]);
                        if (dr3["J2_IND"].ToString() != "")
                            this.J2_IND = Convert.ToByte(dr3["J2_IND"]);
                        if (dr3["W3_IND"].ToString() != "")
                            this.W3_IND = Convert.ToByte(dr3["W3_IND"]);
                        if (dr3["J1_IND"].ToString() != "")
                            this.J1_IND = Convert.ToByte(dr3["J1_IND"]);
                        this.TARFIXIND = Convert.ToInt16(dr3["Z3_IND"]);
                        this.TrvAgentInsertInd = Convert.ToInt16(dr3["J11_IND"]);

                    }
                    dr3.Close();

                    wsRemr1 = this.crResInst;
                    wsRemr2 = this.crGstSpReq;


                    // N1_IND is read as a scalar here. No row gives 0, so the party is matched by
                    // short name.
                    int j1 = 0;
                    this.crSql = "SELECT ISNULL(N1_IND,0) AS N1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND A_IND=1";
                    cmdQry = fnParamCommand(cmdTran, this.crSql, "@CompanyId", this.crCompanyID);
                    j1 = Convert.ToInt16(cmdQry.ExecuteScalar());
                    if (j1 == 1)
                    {
                        this.crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND PARTY_NM=@PartyName";
                    }
                    else
                    {
                        this.crSql = "SELECT PARTY_ID,PARTY_NM,C_ID,D_ID,E_ID,GT_ID,BI_ID,GS_ID,PM_ID,RM_ID FROM MST_PARTY WHERE COMPANY_ID=@CompanyId AND PARTY_TY_ID='C' AND SHRT_NM=@PartyName";
                    }
                    // Same customer-party mapping as the new-booking path. When nothing matches,
                    // the ws* party defaults keep their previous values.
                    cmdQry = fnParamCommand(cmdTran, this.crSql, "@CompanyId", this.crCompanyID, "@PartyName", this.crResCompany.cmName);
                    SqlDataReader dr4 = cmdQry.ExecuteReader();
                    DataTable dt04 = new DataTable();
                    dt04.Load(dr4);
                    if (dt04.Rows.Count > 0)
                    {
                        this.wsCnm = dt04.Rows[0]["PARTY_NM"].ToString().Trim();
                        this.crCompanyCode = dt04.Rows[0]["PARTY_ID"].ToString().Trim();
                        this.wsPaymd = dt04.Rows[0]["PM_ID"].ToString().Trim();
                        this.wsMksgt = dt04.Rows[0]["C_ID"].ToString().Trim();
                        this.wsBsrc = dt04.Rows[0]["D_ID"].ToString().Trim();
                        this.wsGTy = dt04.Rows[0]["GT_ID"].ToString().Trim();
                        this.wsBinst = dt04.Rows[0]["BI_ID"].ToString().Trim();
                        this.wsGuestSta = dt04.Rows[0]["GS_ID"].ToString().Trim();
                        this.wschannel = dt04.Rows[0]["E_ID"].ToString().Trim();
                        this.wsResMode = dt04.Rows[0]["RM_ID"].ToString().Trim();

                        try
                        {
                            if (this.crCompanyCode != "")
                            {
                                this.crSql = " SELECT A.S_ID FROM FO_S_C A, FO_EMP_CAT_EMP B WHERE A.COMPANY_ID=B.COMPANY_ID AND A.S_ID=B.EMP_ID AND B.EMP_CAT_ID ='S' AND  A.COMPANY_ID=@CompanyId AND A.C_ID =@PartyId AND B.ACTIVE_IND = 1";
                                cmdQry = fnParamCommand(cmdTran, this.crSql, "@CompanyId", this.crCompanyID, "@PartyId", this.crCompanyCode);
                                this.wsSalp = Convert.ToString(cmdQry.ExecuteScalar()).Trim();

                            }
                        }
                        catch (Exception x) { }
                    }

                    this.wsvoucherNo = this.crVouchNo;
                    this.wsRefNo = this.criHResId;
                    this.strTravCrsId = this.crTrvAgentCode;

                    // MODE is always "A" in this branch, so the condition reduces to the mode
                    // check and the R_NO lookup always runs. A missing reference gives 0.
                    if (MODE == "N" && dVal == 0 || this.crChmgrMode.ToUpper() == "MODIFY")
                    {
                        tSql = " SELECT R_NO FROM FO_RESERVE WHERE Company_id=@CompanyId AND  O_NM=@RefNo";
                        cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID, "@RefNo", this.wsRefNo.Trim());
                        this.wsPmEno = Convert.ToInt64(cmdQry.ExecuteScalar());
                    }

                    // MODE is "A" in this branch, so wsResty is always "E" here.
                    if (MODE == "A")
                        this.wsResty = "E";
                    else if (MODE == "N")
                        this.wsResty = MODE;
                    wsCrDR_A = 0;

                    // The reserve-number chain. With wsReqTy fixed at 2 and wsResty "E", neither
                    // of the first two arms is taken, so no new number is drawn.
                    if (this.wsReqTy == 1)
                        this.wsPmrno = this.fnGetNewFOReserveNo(cmdTran);
                    else if (this.wsReqTy == 2 && this.wsResty == "N")
                        this.wsPmrno = this.fnGetNewFOReserveNo(cmdTran);
                    else if (this.wsReqTy == 2 && this.wsResty == "E")
                    {
                    }

                    this.wsAdt = wsInit.csDate.wFormatDate(this.crArrival, wsInit.csDate.wDateFormat.dMY);
                    wsAfl = "";
                    this.wsDdt = wsInit.csDate.wFormatDate(this.crDeparture, wsInit.csDate.wDateFormat.dMY);
                    wsDfl = "";

                    // Here a failure reading or splitting the default times is caught. In that
                    // case the channel's own ccArrTm and ccDeptTm are used, falling back to
                    // "12:00" when they are blank.
                    try
                    {
                        string tDeftrans = clsCommon.fnGetDefaultArrDeptTime(crCompanyID, cmdTran);
                        string[] sdefTrans = tDeftrans.Split(new Char[] { '-' }); this.wsAtm = sdefTrans[0];
                        this.wsDtm = sdefTrans[1];
                        if (wsAtm.Trim() == "")
                            wsAtm = "12:00";
                        if (wsDtm.Trim() == "")
                            wsDtm = "12:00";
                    }
                    catch (Exception x) { if (this.ccArrTm.Trim() != "") wsAtm = this.ccArrTm; else wsAtm = "12:00"; if (this.ccDeptTm.Trim() != "") wsDtm = this.ccDeptTm; else wsDtm = "12:00"; }

                    // The room type from the channel becomes wsRmty, used for the FO_ROOM_TYPE
                    // read, the tariff and the reservation write.
                    wsRmty = this.crRoomType;

                    strSQL = " SELECT * FROM FO_ROOM_TYPE  WHERE  Company_id=@CompanyId AND  ROOM_TY_ID=@RoomType";
                    tSql = strSQL;
                    cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID, "@RoomType", wsRmty.Trim());
                    SqlDataAdapter sda1 = new SqlDataAdapter(cmdQry);
                    DataSet ds1 = new DataSet();
                    sda1.Fill(ds1);
                    if (ds1 == null || ds1.Tables[0].Rows.Count == 0)
                    {
                    }
                    // Room count, adults, child bands and infants are copied into the same working
                    // fields that the new-booking path fills. wsCh4 is always reset to 0.
                    this.wsRms = this.crRooms.ToString();
                    this.wsAdl = this.crAdults;
                    if (this.TrvAgentInd == 1 && BNo > 0)
                        this.VBLKNO = BNo;
                    this.vUsrBlkPrv = 10;





                    this.wsCh1 = this.crChild1;
                    this.wsCh2 = this.crChild2;
                    this.wsCh3 = this.crChild3;
                    this.wsCh4 = 0;
                    this.wsInf = this.crInfant;

                    wsRtty = this.crRateCode;

                    strSQL = " SELECT * FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID=@CompanyId AND RATE_TY_ID=@RateType";
                    tSql = strSQL;
                    cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", this.crCompanyID, "@RateType", wsRtty.Trim());
                    SqlDataAdapter sda2 = new SqlDataAdapter(cmdQry);
                    DataSet ds2 = new DataSet();
                    sda2.Fill(ds2);
                    if (ds2 == null || ds2.Tables[0].Rows.Count == 0)
                    {
                    }


                    string AddOnItems = string.Empty;
                    wsTramt = 0;
                    // Same tariff rule as the new-booking path: look the tariff up only when none
                    // was sent, then round it to two places.
                    if (this.crTariffAmt == 0)
                    {

                        int wsPaxs = wsAdl + wsCh1 + wsCh2 + wsCh3;
                        this.crTariffAmt = this.fnGetTariff(this.crCompanyID, wsRmty, wsPaxs, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
                    }
                    wsTramt = Math.Round(this.crTariffAmt, 2);



                    // Clears the instance-level extra-charge amounts so that an earlier call's
                    // values do not reach the amended reservation.
                    this.wsEaamt_f = 0;
                    this.wsEcam1_f = 0;
                    this.wsEcam2 = 0;
                    this.wsEcam3 = 0;
                    this.wsEcam2_f = 0;
                    this.wsEcam3_f = 0;
                    this.wsPcam2 = 0;
                    this.wsPcam3 = 0;
                    this.wsPcam1_f = 0;
                    this.wsPcam2_f = 0;
                    this.wsPcam3_f = 0;
                    this.wsPlnAmt = 0;
                    this.wsPlnAmt_f = 0;
                    int gstTry = 0;
                    string guestIds = "";
                    // Same create-and-verify guest loop as the new-booking path, including the
                    // limit of three retries on a name mismatch.
                    while (true)
                    {
                        guestIds = "";
                        vStrInt = "";
                        string tGstId = CreateGuest(cmdTran, gmt, ref vStrInt).ToString();
                        if (tGstId != "")
                        {
                            throw new Exception("Guest Profile creation  error");
                        }
                        try
                        {
                            CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                            string tGCHK = "";
                            string tCCHK = "";

                            // wsPGid is joined into the SQL text directly, and only the company id
                            // from vStrInt is bound as a parameter.
                            tSql = "SELECT O1_NM, P1_NM  FROM FO_GUEST WHERE COMPANY_ID=@CompanyId AND  GUEST_ID=" + wsPGid;
                            cmdQry = fnParamCommand(cmdTran, tSql, "@CompanyId", vStrInt);
                            dt = new DataTable();
                            dr2 = cmdQry.ExecuteReader();
                            dt.Load(dr2);
                            if (dt.Rows.Count > 0)
                            {
                                tGCHK = dt.Rows[0]["O1_NM"].ToString().Trim();
                                tCCHK = dt.Rows[0]["P1_NM"].ToString().Trim();
                                // A retry happens only when neither the first name nor the last
                                // name matches crResGuest[0].
                                if (tGCHK != this.crResGuest[0].gsFirstName.Trim() && tCCHK != this.crResGuest[0].gsLastName.Trim())
                                {
                                    if (gstTry < 3)
                                    {
                                        string tGuestDet = "XML FirstName=" + tGCHK + " DataBase FirstName" + this.crResGuest[0].gsFirstName.Trim() + "" +
                                        " XML LastName=" + tCCHK + " DataBase LastName" + this.crResGuest[0].gsLastName.Trim() + "";

                                        clsLog.fnCreateLogtoDB("Guest Creation Id issue GuestDet=" + tGuestDet + " SqlQuery=" + tSql, crCompanyID,
                                               crGdsCode, crConString, crGdsCode, "");
                                        wsPGid = 0;
                                        gstTry++;
                                        continue;
                                    }
                                    else
                                    {
                                        throw new Exception("Guest Profile creation  error");
                                    }
                                }
                            }
                            break;
                        }
                        catch (Exception ex1)
                        {
                            try
                            {
                                CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                                clsLog.fnCreateLogtoDB(ex1.Message.ToString(), crCompanyID,
                                   crGdsCode, crConString, crGdsCode, "");
                            }
                            catch (Exception Exc) { }
                            break;
                        }
                    }

                    // Adds this call's guest id to the comma-separated wsStrCGid list that
                    // persists on the instance.
                    if (this.wsStrCGid == "")
                        this.wsStrCGid = this.wsStrCGid + this.wsCGid;
                    else
                        this.wsStrCGid = this.wsStrCGid + "," + this.wsCGid;

                    if (guestIds == "")
                        guestIds = guestIds + this.wsPGid;
                    else
                        guestIds = guestIds + "," + this.wsPGid;

                    // Unlike the new-booking path, the reservation and its detail rows are both
                    // written before any room allocation.
                    if (!this.CreateFoReserve_MultiRow(dtTrfLogTbl, wsRes_Ty, cmdTran, gmt, clsCommon))
                    {
                        throw new Exception("Reservation error");
                    }

                    // The detail sequence is fixed at 1 for amendments.
                    if (!this.CreateResDetail(1, cmdTran))
                    {
                        throw new Exception("Guest detail creation error");
                    }

                    // Automatic room numbering is redone only when isRoomReAllocate is set.
                    // Failures are logged and the amendment still completes.
                    if (this.isRoomReAllocate == true)
                    {
                        //Auto RoomNo Allocation Call Start
                        rmcnt = clsCommon.fnAutoRoomNoAllocation(this.crCompanyID, cmdTran, this.crHotelCode, this.crGdsCode);
                        if (rmcnt == 1)
                        {
                            try
                            {
                                Hashtable hsht = new Hashtable();
                                hsht.Add("PRESRVNOS", this.wsPmrno);
                                hsht.Add("GROUPTAG", "");
                                hsht.Add("CHKFLRPREF", "");
                                hsht.Add("CHKRMSEQ", "");
                                hsht.Add("CHKOPTION", "");
                                hsht.Add("FLOORNO", "");
                                hsht.Add("FROM_IND", "");
                                string st = clsCommon.fnRmRoomAllocates(hsht, crCompanyID, cmdTran, crGdsCode);
                            }
                            catch (Exception ex1)
                            {
                                try
                                {
                                    CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                                    clsLog.fnCreateLogtoDB(ex1.Message.ToString(), crCompanyID,
                                        crGdsCode, crConString, crGdsCode, "");
                                }
                                catch (Exception Exc) { }
                            }
                        }
                        //Auto RoomNo Allocation Call End  

                    }
                }

                // Builds a billing routing with one split and one route and stores it for this
                // reservation. Any failure is silently ignored, so a booking can be saved without
                // routing.
                try
                {
                    Routing Routing = new Routing();
                    List<Splits> Split = new List<Splits>();
                    // The single split is split "1" with settlement "1", type "G", the primary
                    // guest id and the matched party id, billed under vGstNm.
                    Splits s1 = new Splits();
                    s1.Split = "1";
                    s1.Add1 = "";
                    s1.Add2 = "";
                    s1.Add3 = "";
                    s1.Add4 = "";
                    s1.Bill_Name = vGstNm;
                    s1.Extensions = "";
                    s1.GID = wsPGid.ToString();
                    s1.Guest_Sno = "1";
                    s1.PartyId = crCompanyCode;
                    s1.PostCd = "";
                    s1.RoomNo = "";
                    s1.Settlement = "1";
                    s1.SrcId = "";
                    s1.Trv_Agent = "";
                    s1.Type = "G";
                    s1.UserId = crUser;
                    s1.FirstName = wsGfnm;
                    s1.LastName = wsGlnm;
                    s1.Title = wsGtit;
                    // The split dates use day-month-year format, while the route dates below use
                    // year-month-day.
                    s1.ArrivalDt = this.crArrival.ToString("dd-MM-yyyy");
                    s1.DepartureDt = this.crDeparture.ToString("dd-MM-yyyy");
                    Split.Add(s1);

                    List<Route> Route = new List<Route>();
                    Route r1 = new Route();
                    r1.Assign_To = "1";
                    // The route has type "S", assigns everything to split "1" and covers the
                    // entire stay from arrival to departure.
                    r1.End_Dt = this.crDeparture.ToString("yyyy-MM-dd");
                    r1.Entire_Stay = "1";
                    r1.GroupId = "";
                    r1.ixSplitToNo = "";
                    r1.ixSplitTax = "";
                    r1.Percentage = "";
                    r1.Revenue = "";
                    r1.Start_Dt = this.crArrival.ToString("yyyy-MM-dd");
                    r1.Type = "S";
                    Route.Add(r1);

                    Routing.Split = Split;
                    Routing.Route = Route;

                    // Uses the reserve number and the R_NO found earlier, so a zero wsPmEno is
                    // passed as "0".
                    clsCommon.fnCreateRouting(Routing, cmdTran, crCompanyID, wsPmrno, wsPmEno.ToString());
                }
                catch (Exception ex1) { }

                try
                {
                    // Add-on charges are posted only for MODE "N" with both auto-charge flags
                    // equal to 1. AutoChrgApplInd is loaded only in the new-booking path. Errors
                    // are silently ignored.
                    if (MODE == "N" && this.AutoChrgApplInd == 1 && this.AutoChrgIndIntfc == 1)
                    {
                        clsCommon.fnCreateAddon(this.crAddOnItems, crCompanyID, wsPmrno.ToString(), cmdTran, this.crCurrency, this.crArrival.ToString("yyyy-MM-dd"), this.crDeparture.ToString("yyyy-MM-dd"));
                    }
                }
                catch (Exception ex1) { }

                if (cVygId != "")
                {
                }
                if (this.crResGuest.Length > 0)
                {
                }
                string wsPmEnoX = string.Empty;
                if (dVal == totRoomStyCnt - 1)
                {
                }
            }
            catch (Exception ex)
            {
                // Maps the failure to a short result text by searching ex.ToString(), which
                // includes inner exceptions and the stack trace. The first match in the listed
                // order wins.
                clsException clsExc = new clsException();
                // The first five tests are case-sensitive and the rest compare in upper case. For
                // example, "Timeout expired." only matches the TIMEOUT EXPIRED test, and anything
                // unmatched becomes "Reservation Error".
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
                // crResult is replaced by the error XML built from notifRq, the short message, the
                // token and crTimeSpan, so callers receive the XML and not the plain text.
                XmlDocument xmlErr = clsExc.crError(notifRq, crResult, crToken, crTimeSpan);
                crResult = xmlErr.InnerXml.ToString();
                // Only ex.Message is logged, not the full exception text used for matching. A
                // failure of the logger itself is ignored.
                try
                {
                    CommonFunction.ClsDataBaseLog clsLog = new CommonFunction.ClsDataBaseLog();
                    clsLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID,
                        crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception Exc) { }
            }
            // Returns wsPmEno on success and failure alike, normally the R_NO found by the
            // reference lookup or 0 when none was found. Failure shows only in crResult.
            return this.wsPmEno;
        }

        private static SqlCommand fnParamCommand(SqlCommand cmdTran, string sql, params object[] nameValues)
        {
            // Taking the connection and transaction from cmdTran keeps every statement inside the
            // caller's transaction. A command on the same connection but without that transaction
            // would fail while the transaction is open.
            SqlCommand cmd = new SqlCommand(sql, cmdTran.Connection, cmdTran.Transaction);
            // Copies the caller's timeout, so long statements here follow the same limit as the
            // outer command.
            cmd.CommandTimeout = cmdTran.CommandTimeout;
            // Reads the array in pairs. A trailing name with no value is ignored, and a null value
            // is bound as an empty string, so ("@A", null) gives @A = "" rather than an omitted
            // parameter.
            for (int k = 0; k + 1 < nameValues.Length; k += 2)
                cmd.Parameters.AddWithValue(nameValues[k].ToString(), nameValues[k + 1] ?? string.Empty);
            return cmd;
        }
    }
}
