/*
 * Adds channel-manager booking work on top of clsBookingRTR, running every statement through the
 * caller's SqlCommand and clearing its parameters between statements. fnResTrfCompute recomputes
 * revenue for a reservation. It reads the day-wise rows of AAFO0M0018, prices each distinct row
 * with WinTariffPosting.clsCreateTariff, and writes REVENUE, PKG_REV and EXT_REV back to the day
 * rows and to FO_RESERVE, stamped with the company's local time. crCreateBooking checks for a
 * duplicate, resolves the currency, and picks a travel agent block through GETBLOCKNO when
 * TrvAgentInd is 1. It checks availability with GETPOSITION, creates the reservation with
 * CREATECRRES, and leaves an OTA_HotelResNotifRS document in crResult for both success and
 * failure. fnCheckInSts reports whether a reservation with a given O_NM has status 5.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Xml;
using System.Threading;
using System.Resources;
using System.Runtime.Serialization;
using CommonFunction;

namespace ChannelManagerLib
{
    public partial class clsBookingCHMGR : clsBookingRTR
    {
        // Whether the booking's source is a travel agent (1) drawing on its room blocks, or the
        // system (0); the caller sets it from the party master.
        public int TrvAgentInd { get; set; }
        // The type of the room block GETBLOCKNO chose; types 3 and 4 are checked against house
        // availability.
        int BlockType = 0;
        int TARFIXIND = 0;
        /// <summary>
        /// Deletes the reservation's FC_ROOM_TRN_RS rows and then prices each AAFO0M0018 row for
        /// lResNo. All work uses cmdTran and its connection, so it runs in whatever session the
        /// caller opened. The returned string is always empty. A failure inside the pricing loop is
        /// logged and swallowed, so the caller cannot tell from the return value whether pricing
        /// finished.
        /// </summary>
        public string fnResTrfCompute(SqlCommand cmdTran, string lResNo)
        {
            string _functionReturnValue = "";
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            SqlConnection mySqlCon = new SqlConnection();
            string sqlCmd = "";
            string id = "";
            string by = "";
            // Clears the reservation's FC_ROOM_TRN_RS rows before the tariff rows are priced
            // again.
            sqlCmd = "DELETE FROM FC_ROOM_TRN_RS WHERE COMPANY_ID=@CompanyId AND REG_NO=@ResNo";
            cmdTran.CommandText = sqlCmd;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
            cmdTran.Parameters.AddWithValue("@ResNo", lResNo);
            cmdTran.ExecuteNonQuery();
            strSql.Clear();
            // Style 101 turns T_DT into an mm/dd/yyyy string. That string is later passed to
            // fnResTarCmp and matched against T_Dt in the UPDATE statements.
            strSql.Append(" SELECT CONVERT(VARCHAR, T_DT,101) AS T_DT, R_TY,RM_TY,T_PX,C_ID,A_DT,D_DT,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,RT_T,D_P,D_A,A_P,CHD1,");
            strSql.Append(" CHD2,CHD3,C1_P,C2_P,C3_P,P_I FROM AAFO0M0018 (NOLOCK) WHERE COMPANY_ID =@CompanyId AND R_NO=@ResNo ");
            cmdTran.CommandText = strSql.ToString();
            SqlDataReader DBReader;
            DBReader = cmdTran.ExecuteReader();
            System.Data.DataTable cntDt = new System.Data.DataTable();
            // The whole result set is copied into cntDt so that cmdTran is free to run the later
            // statements while the rows are walked.
            cntDt.Load(DBReader);
            cmdTran.Parameters.Clear();
            string RegDB = "";
            // Takes the second ';' segment of the connection string and keeps the text after its
            // '='. For example, "Data Source=s;Initial Catalog=HotelDb;..." gives "HotelDb". A
            // connection string with no second segment or no '=' throws IndexOutOfRangeException
            // here, before the try block.
            string[] Temp2 = crConString.Split(';');
            String TEMP3;
            TEMP3 = Temp2[1].Trim();
            Temp2 = TEMP3.Split('=');
            RegDB = Temp2[1].Trim();
            String TimeLoc = string.Empty;
            // ISNULL gives location 0 when the company has no location set.
            sqlCmd = "SELECT ISNULL(LOC_SEQ_NO,0) FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID=@CompanyId";
            cmdTran.CommandText = sqlCmd.ToString();
            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
            // Convert.ToString turns a missing row (null) into an empty string, so the checks
            // below can compare against "".
            String locid = Convert.ToString(cmdTran.ExecuteScalar());
            cmdTran.Parameters.Clear();
            sqlCmd = "SELECT UTC_TM FROM MST_UTC (NOLOCK) WHERE LOC_SEQ_NO=@LocId";
            cmdTran.CommandText = sqlCmd.ToString();
            cmdTran.Parameters.AddWithValue("@LocId", locid.Trim());
            // The base UTC offset of the company's location, such as "+05:30". It stays empty when
            // MST_UTC has no row for the location.
            String GMTFlg = Convert.ToString(cmdTran.ExecuteScalar());
            cmdTran.Parameters.Clear();
            if (GMTFlg.Trim() != "")
            {
                // Shifts the current server time by the base offset, formats it as "mm/dd/yyyy
                // hh:mi:ss", and looks for a MST_DST period whose FROM_DT..TO_DATE range contains
                // it. The period's UTC_TM is the offset to use while that period lasts.
                sqlCmd = "SELECT UTC_TM FROM MST_DST (NOLOCK) WHERE LOC_SEQ_NO=@LocId AND (CONVERT(VARCHAR" +
                ",(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @Offset)) ,101))+' '+LEFT(CONVERT(VARCHAR" +
                ",(SWITCHOFFSET(SYSDATETIMEOFFSET(),   @Offset)) ,108),8) between FROM_DT and TO_DATE ";
                cmdTran.CommandText = sqlCmd.ToString();
                cmdTran.Parameters.AddWithValue("@LocId", locid);
                cmdTran.Parameters.AddWithValue("@Offset", GMTFlg.Trim());
                TimeLoc = Convert.ToString(cmdTran.ExecuteScalar());
                cmdTran.Parameters.Clear();
            }
            // A daylight-saving offset wins over the base offset. When both are empty, TimeLoc
            // stays empty and the revenue stamp falls back to the server's GETDATE.
            if (TimeLoc.Trim() != "") TimeLoc = TimeLoc.Trim(); else TimeLoc = GMTFlg.Trim();
            if (cntDt != null && cntDt.Rows.Count > 0)
            {
                // The tariff object is given cmdTran and its connection, so its own queries run on
                // the same session as this method.
                WinTariffPosting.clsCreateTariff oTariffCreate = new WinTariffPosting.clsCreateTariff();
                oTariffCreate.DB_TYPE = "1";
                oTariffCreate.COMPANY_ID = crCompanyID.Trim();
                oTariffCreate.USERID = CRSUserID.Trim();
                oTariffCreate.CONSTR = crConString;
                oTariffCreate.OBJSQLCON = cmdTran.Connection;
                oTariffCreate.OBJSQLCMD = cmdTran;
                try
                {
                    // by holds the key of the last priced row. Only adjacent rows are compared, so
                    // a key that comes back after a different one is priced again.
                    for (int i = 0; i < cntDt.Rows.Count; i++)
                    {
                        // Joins every field that affects the price into one key. For three nights
                        // with identical rate, pax and child values, only the first night is
                        // priced; the next two reuse its amounts in the else branch.
                        id = cntDt.Rows[i]["R_TY"].ToString().Trim() + cntDt.Rows[i]["RM_TY"].ToString().Trim() + cntDt.Rows[i]["T_PX"].ToString().Trim() + cntDt.Rows[i]["C_ID"].ToString().Trim() + cntDt.Rows[i]["A_DT"].ToString().Trim() + cntDt.Rows[i]["D_DT"].ToString().Trim() + cntDt.Rows[i]["T_TR"].ToString().Trim() + cntDt.Rows[i]["T_TR2"].ToString().Trim() + cntDt.Rows[i]["T_TR3"].ToString().Trim() + cntDt.Rows[i]["T_TR4"].ToString().Trim() + cntDt.Rows[i]["T_C1"].ToString().Trim() + cntDt.Rows[i]["T_C2"].ToString().Trim() + cntDt.Rows[i]["T_C3"].ToString().Trim() + cntDt.Rows[i]["T_EA"].ToString().Trim() + cntDt.Rows[i]["RT_T"].ToString().Trim() + cntDt.Rows[i]["D_P"].ToString().Trim() + cntDt.Rows[i]["D_A"].ToString().Trim()
                            + "|" + cntDt.Rows[i]["A_P"].ToString().Trim() + "|" + cntDt.Rows[i]["CHD1"].ToString().Trim() + "|" + cntDt.Rows[i]["CHD2"].ToString().Trim() + "|" + cntDt.Rows[i]["CHD3"].ToString().Trim() + "|" + cntDt.Rows[i]["C1_P"].ToString().Trim() + "|" + cntDt.Rows[i]["C2_P"].ToString().Trim() + "|" + cntDt.Rows[i]["C3_P"].ToString().Trim() + "|" + cntDt.Rows[i]["P_I"].ToString().Trim();
                        if (id != by)
                        {
                            strSql.Clear();
                            // FO_RESERVE is read again for each distinct row. Rows[0] below needs
                            // the reservation to exist; if it does not, the
                            // IndexOutOfRangeException ends the loop and goes to the catch.
                            strSql.Append(" SELECT CONV_RATE,BLOCK_ROOM_NO AS ROOM_NO,K_IND FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID =@CompanyId AND RESERVE_NO=@ResNo ");
                            cmdTran.CommandText = strSql.ToString();
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                            cmdTran.Parameters.AddWithValue("@ResNo", lResNo);
                            SqlDataReader Cvtrs;
                            Cvtrs = cmdTran.ExecuteReader();
                            System.Data.DataTable tblcvt = new System.Data.DataTable();
                            tblcvt.Load(Cvtrs);
                            cmdTran.Parameters.Clear();


                            bool AutoRoom = false;
                            double adlt1 = 0;
                            double adlt2 = 0;
                            double adlt3 = 0;
                            double ad1_tot = 0;
                            double ad2_tot = 0;
                            double ad3_tot = 0;
                            // An empty CONV_RATE becomes 0 instead of failing the conversion.
                            double CONV = Convert.ToDouble(tblcvt.Rows[0]["CONV_RATE"].ToString().Trim() == "" ? 0 : Convert.ToDouble(tblcvt.Rows[0]["CONV_RATE"].ToString().Trim()));
                            string ROOM_WISE = tblcvt.Rows[0]["ROOM_NO"].ToString().Trim();
                            // rto_1 and rto_2 are both read from T_TR, and at_1 and at_2 are both
                            // read from A_P. Each empty field becomes 0.
                            double rto_1 = Convert.ToDouble(cntDt.Rows[i]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(cntDt.Rows[i]["T_TR"].ToString().Trim()));
                            double rto_2 = Convert.ToDouble(cntDt.Rows[i]["T_TR"].ToString().Trim() == "" ? 0 : Convert.ToDouble(cntDt.Rows[i]["T_TR"].ToString().Trim()));
                            double at_1 = Convert.ToDouble(cntDt.Rows[i]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(cntDt.Rows[i]["A_P"].ToString().Trim()));
                            double at_2 = Convert.ToDouble(cntDt.Rows[i]["A_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(cntDt.Rows[i]["A_P"].ToString().Trim()));

                            string TrfDate = cntDt.Rows[i]["T_DT"].ToString().Trim();
                            // The CHD1 column feeds the adult count, and CHD2 and CHD3 feed the
                            // two child counts. An empty value counts as 0, and a non-numeric
                            // value throws FormatException.
                            int noOfAdlts = (cntDt.Rows[i]["CHD1"].ToString().Trim() == "" ? 0 : Convert.ToInt32(cntDt.Rows[i]["CHD1"].ToString().Trim()));
                            int noOfCldn1 = (cntDt.Rows[i]["CHD2"].ToString().Trim() == "" ? 0 : Convert.ToInt32(cntDt.Rows[i]["CHD2"].ToString().Trim()));
                            int noOfCldn2 = (cntDt.Rows[i]["CHD3"].ToString().Trim() == "" ? 0 : Convert.ToInt32(cntDt.Rows[i]["CHD3"].ToString().Trim()));
                            double ch = (cntDt.Rows[i]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(cntDt.Rows[i]["C1_P"].ToString().Trim()));
                            // C1_P feeds both ch and extra_bed.
                            double extra_bed = (cntDt.Rows[i]["C1_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(cntDt.Rows[i]["C1_P"].ToString().Trim()));
                            double ch1_tot = (cntDt.Rows[i]["C2_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(cntDt.Rows[i]["C2_P"].ToString().Trim()));
                            double ch2_tot = (cntDt.Rows[i]["C3_P"].ToString().Trim() == "" ? 0 : Convert.ToDouble(cntDt.Rows[i]["C3_P"].ToString().Trim()));
                            int ki = (tblcvt.Rows[0]["K_IND"].ToString().Trim() == "" ? 0 : Convert.ToInt32(tblcvt.Rows[0]["K_IND"].ToString().Trim()));
                            string bnm = cntDt.Rows[i]["P_I"].ToString().Trim();
                            string dt = cntDt.Rows[i]["T_DT"].ToString().Trim();

                            StringBuilder strTmp = new StringBuilder();
                            // ad2_tot and ad3_tot take the C2_P and C3_P totals read above.
                            ad2_tot = ch1_tot;
                            ad3_tot = ch2_tot;
                            // Only when fnResTarCmp returns true are the day row's revenue columns
                            // updated here. Either way, by takes this key, so the identical rows
                            // that follow reuse whatever amounts oTariffCreate then holds.
                            if (oTariffCreate.fnResTarCmp(Convert.ToInt64(lResNo), rto_1, rto_2, CONV, ROOM_WISE, at_1, at_2, bnm, ch, extra_bed, noOfAdlts, ad2_tot, ad2_tot, noOfCldn1, ch2_tot, ad3_tot, noOfCldn2, ki, 0, dt, dt, true, "1", false))
                            {
                                strSql.Clear();
                                // RevenueAmt, PackageAmt and ExtraRevAmt are written into the
                                // statement text itself through their default string conversion,
                                // not as parameters.
                                strSql.Append("  UPDATE AAFO0M0018 SET " +
                                         " REVENUE = " + oTariffCreate.RevenueAmt + " , PKG_REV = " + oTariffCreate.PackageAmt +
                                         " ,  EXT_REV = " + oTariffCreate.ExtraRevAmt + " ,  ");
                                // Without an offset, REV_UPD takes server time as "mm/dd/yyyy
                                // hh:mi:ss". With an offset, it takes the shifted time, and the
                                // VARCHAR(5) time conversion keeps only "hh:mi".
                                if (TimeLoc.Trim() == "") strSql.Append("REV_UPD = CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)  ");
                                else strSql.Append("REV_UPD = (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @TimeLoc)) ,101))  +' ' + LEFT(CONVERT(VARCHAR(5),(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @TimeLoc)) ,108),8)");
                                strSql.Append("  WHERE COMPANY_ID =@CompanyId AND R_NO =@ResNo AND  T_Dt=@TrfDt ");
                                cmdTran.CommandText = strSql.ToString();
                                cmdTran.Parameters.Clear();
                                // @TimeLoc is added even when the GETDATE form is used and the
                                // text does not reference it.
                                cmdTran.Parameters.AddWithValue("@TimeLoc", TimeLoc.Trim());
                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                cmdTran.Parameters.AddWithValue("@ResNo", lResNo);
                                // The day row is found by the same mm/dd/yyyy string read at the
                                // start, so T_Dt must compare equal to that text after SQL
                                // Server's conversion.
                                cmdTran.Parameters.AddWithValue("@TrfDt", cntDt.Rows[i]["T_DT"].ToString().Trim());
                                cmdTran.ExecuteNonQuery();
                                cmdTran.Parameters.Clear();
                            }
                            by = id;
                        }
                        else
                        {
                            // Same key as the previous row, so no new pricing is done. The amounts
                            // left in oTariffCreate from the last fnResTarCmp call are written to
                            // this day.
                            strSql.Clear();
                            strSql.Append("  UPDATE AAFO0M0018 SET " +
                                     " REVENUE = " + oTariffCreate.RevenueAmt + " , PKG_REV = " + oTariffCreate.PackageAmt +
                                     " ,  EXT_REV = " + oTariffCreate.ExtraRevAmt + " ,  ");
                            if (TimeLoc.Trim() == "") strSql.Append("REV_UPD = CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)  ");
                            else strSql.Append("REV_UPD = (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @TimeLoc)) ,101))  +' ' + LEFT(CONVERT(VARCHAR(5),(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @TimeLoc)) ,108),8)");
                            strSql.Append("  WHERE COMPANY_ID =@CompanyId AND R_NO =@ResNo AND  T_Dt=@TrfDt ");
                            cmdTran.CommandText = strSql.ToString();
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@TimeLoc", TimeLoc.Trim());
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                            cmdTran.Parameters.AddWithValue("@ResNo", lResNo);
                            cmdTran.Parameters.AddWithValue("@TrfDt", cntDt.Rows[i]["T_DT"].ToString().Trim());
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();
                        }
                        // Only the amounts held after the first row are copied to the FO_RESERVE
                        // header. Later rows do not change the header.
                        if (i == 0)
                        {
                            strSql.Clear();
                            strSql.Append("  UPDATE FO_RESERVE SET " +
                                     " REVENUE = " + oTariffCreate.RevenueAmt + " , PKG_REV = " + oTariffCreate.PackageAmt +
                                     " ,  EXT_REV = " + oTariffCreate.ExtraRevAmt + "  WHERE COMPANY_ID =@CompanyId AND RESERVE_NO=@ResNo ");
                            cmdTran.CommandText = strSql.ToString();
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                            cmdTran.Parameters.AddWithValue("@ResNo", lResNo);
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();
                        }
                    }
                }
                catch (Exception serr)
                {
                    try
                    {
                        CommonFunction.ClsDataBaseLog oLog = new CommonFunction.ClsDataBaseLog();
                        oLog.fnCreateLogtoDB(serr.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);

                    }
                    catch (Exception ex)
                    { }
                }
            }
            return _functionReturnValue;
        }
        /// <summary>
        /// Creates one room stay of a channel booking and returns true with the PMS number in
        /// PMSRNO, or false with PMSRNO 0. In both cases crResult holds an OTA_HotelResNotifRS XML
        /// document. dVal is the 0-based index of this stay among totRoomStyCnt stays. Only stay 0
        /// runs the duplicate check, and only the last stay treats a zero reservation number as
        /// failure.
        /// </summary>
        public bool crCreateBooking(string crTknNo, SqlCommand cmdTran, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, out long PMSRNO, DataTable DtTariffLog, string TentativeInd)
        {
            // A clsGDSInterCHMGR is created and given the connection string.
            clsGDSInterCHMGR objbkg = new clsGDSInterCHMGR();
            objbkg.crConString = crConString;
            // Response element name passed to objErr.crError so every error reply uses the same
            // root as the success reply.
            notifRq = "OTA_HotelResNotifRS";
            XmlDocument xDoc = new XmlDocument();
            XmlElement _root;
            bool dupChkResult = true;
            bool check = false;
            clsCommonData oComData = new clsCommonData();
            // Builds the response TimeStamp from fnGetGlobalTime, not from the local clock.
            DateTime dt = Convert.ToDateTime(oComData.fnGetGlobalTime(cmdTran, crCompanyID));
            // Hour, minute and second are zero-padded, so 9:05:03 is written as "T09:05:03" in
            // the TimeStamp attribute.
            crTimeSpan = dt.ToString("yyyy-MM-dd") + "T" + dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00");
            try
            {
                // Sets IsDBool from the culture's short date pattern. "M/d/yyyy" gives false and
                // "dd/MM/yyyy" gives true. A pattern starting with 'y', such as "yyyy/MM/dd",
                // leaves IsDBool unchanged.
                string shortPattern = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (shortPattern.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (shortPattern.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;
                long bResNo = 0;
                // The duplicate check runs only for the first room stay, so the later stays of the
                // same booking, which carry the same criHResId, are not rejected.
                if (dVal == 0)
                {
                    string strresult = string.Empty;
                    // A false result means a booking with this channel reservation id already
                    // exists for the company.
                    dupChkResult = wsChkDuplicateRec(crCompanyID.Trim(), criHResId.Trim(), cmdTran);
                    if (!dupChkResult)
                    {
                        crResult = "Cannot create Duplicate Booking";
                        string crFirstName = "";
                        // This first and last name pattern, repeated on every failure path, needs
                        // crResGuest to have an entry at index 0. An empty array throws, and the
                        // outer catch turns that into "Reservation Error".
                        crFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                        xDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = xDoc.InnerXml.ToString();
                        PMSRNO = 0;
                        return false;
                    }
                }
                // The company's base currency is used only when the request supplied none.
                if (crCurrency == null)
                {
                    crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyId";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                }
                int crStatus = 0;
                // retVal is passed by reference to GETBLOCKNO, which may change it.
                int retVal = 1;
                if (retVal != 0)
                {
                    crStatus = 1;
                    if (TrvAgentInd == 1)
                    {

                        // LIKE is given crGdsCode without added wildcards, so it matches an agent
                        // name equal to the code unless the code itself contains % or _. With no
                        // match, crTrvAgentCode becomes an empty string and GETBLOCKNO receives
                        // that.
                        string sql_srctLike = crGdsCode;
                        crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID=@CompanyId AND TRV_AGENT_NM LIKE @AgentName  AND PARTY_TY_ID='C'";
                        cmdTran.CommandText = crSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                        cmdTran.Parameters.AddWithValue("@AgentName", sql_srctLike ?? "");
                        crTrvAgentCode = Convert.ToString(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();

                        // A status of 0 means no usable block was found. Control then skips
                        // booking creation and falls through to the "Travel Agent Block Not
                        // Available" reply. BlockType is set by reference for the availability
                        // rule further down.
                        crStatus = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), crRooms, ref retVal, cmdTran, check, ref BlockType, "");
                    }
                    else
                    {
                        crStatus = 1;
                    }
                    if (crStatus != 0)
                    {
                        // crPlanCode is cleared before the reservation is created.
                        crPlanCode = "";
                        try
                        {
                            // Rm_0 is the fixed 1 passed as the last count to every GETPOSITION
                            // call below.
                            int Rm_0 = 1;
                            // Bookings not from an agent always go through the GETPOSITION
                            // availability check. The multi-stay path adds " 1" to the error text,
                            // so its failure can be told apart from the single-stay failure in the
                            // reply.
                            if (TrvAgentInd == 0)
                            {
                                if (roomStyCnt > 1 && rmStyCntChkFlag)
                                {
                                    if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", Rm_0, cmdTran))
                                    {
                                        //Rooms Not Available
                                        crResult = "Rooms Not Available";
                                        // The connection is closed with these flags before the
                                        // error reply is built, on this and the other failure
                                        // returns.
                                        objDb.wsCloseConnection(false, true);
                                        string crFirstName = "";
                                        crFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                        xDoc = objErr.crError(notifRq, crResult + " 1", crTknNo, crTimeSpan);
                                        crResult = xDoc.InnerXml.ToString();
                                        PMSRNO = 0;
                                        return false;
                                    }
                                    // CREATECRRES gets dVal + 1 as the 1-based stay sequence along
                                    // with dVal itself. A return of 0 means no reservation number
                                    // was produced.
                                    bResNo = CREATECRRES(crRMode, dVal + 1, cmdTran, crStatus, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);
                                }
                                else
                                {
                                    if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", Rm_0, cmdTran))
                                    {
                                        //Creating Reservation
                                        bResNo = CREATECRRES(crRMode, dVal + 1, cmdTran, crStatus, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);
                                    }
                                    else
                                    {
                                        // A message that GETPOSITION already put in crResult is
                                        // kept. The generic text is used only when it left none.
                                        if (crResult == null || crResult == "")
                                            crResult = "Rooms Not Available";
                                        string crFirstName = "";
                                        crFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                        objDb.wsCloseConnection(false, true);
                                        xDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                                        crResult = xDoc.InnerXml.ToString();
                                        PMSRNO = 0;
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                // For an agent block, a multi-stay booking with the flag set skips
                                // the availability check. A single stay is checked only for block
                                // types 3 and 4; any other block type creates the reservation
                                // directly.
                                if (roomStyCnt > 1 && rmStyCntChkFlag)
                                {
                                    bResNo = CREATECRRES(crRMode, dVal + 1, cmdTran, crStatus, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);
                                }
                                else
                                {
                                    if (BlockType == 3 || BlockType == 4)
                                    {
                                        if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", Rm_0, cmdTran))
                                        {
                                            //Creating Reservation
                                            bResNo = CREATECRRES(crRMode, dVal + 1, cmdTran, crStatus, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);
                                        }
                                        else
                                        {
                                            if (crResult == null || crResult == "")
                                                crResult = "Rooms Not Available";
                                            string crFirstName = "";
                                            crFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                            objDb.wsCloseConnection(false, true);
                                            xDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                                            crResult = xDoc.InnerXml.ToString();
                                            PMSRNO = 0;
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        bResNo = CREATECRRES(crRMode, dVal + 1, cmdTran, crStatus, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);
                                    }
                                }
                            }

                            // A zero reservation number fails only the last stay. An earlier stay
                            // with 0 goes on and replies with ResID_Value "0".
                            if (dVal == (totRoomStyCnt - 1))
                            {
                                if (bResNo == 0)
                                {
                                    objDb.wsCloseConnection(false, true);
                                    PMSRNO = 0;
                                    return false;
                                }
                            }
                            int Flag = 0;
                            string rmNo="";
                            try
                            {
                                // Z1_IND on the active hotel and channel mapping decides whether
                                // the reply carries the assigned room number. No mapping row makes
                                // ExecuteScalar return null, and the ToString call then throws
                                // into the catch below with Flag still 0.
                                crSql = "SELECT ISNULL(Z1_IND,0) AS ResRmInd FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@CompanyId" +
                                    "  AND INT_HOTEL_ID=@HotelCode AND CM_ID=@GdsCode AND A_IND=1";
                                cmdTran.CommandText = crSql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                cmdTran.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
                                cmdTran.Parameters.AddWithValue("@GdsCode", crGdsCode ?? "");
                                Flag = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                                cmdTran.Parameters.Clear();
                                if (Flag == 1)
                                {
                                    // The room is found through O_NM, matched against wsRefNo.
                                    String strResultSet = " SELECT BLOCK_ROOM_NO FROM FO_RESERVE (NOLOCK) WHERE Company_id=@CompanyId AND  O_NM=@RefNo";
                                    cmdTran.CommandText = strResultSet;
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                    cmdTran.Parameters.AddWithValue("@RefNo", wsRefNo.Trim());
                                    rmNo = Convert.ToString(cmdTran.ExecuteScalar());
                                    cmdTran.Parameters.Clear();
                                }
                            }
                            catch (Exception oError)
                            {
                                cmdTran.Parameters.Clear();
                            }
                            // xDoc is still empty here, so ChildNodes[0] is null and InsertBefore
                            // appends the XML declaration as the first node, ahead of the root
                            // added next.
                            xDoc.InsertBefore(xDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xDoc.ChildNodes[0]);
                            _root = xDoc.CreateElement("OTA_HotelResNotifRS");
                            _root.SetAttribute("ResResponseType", "Committed");
                            _root.SetAttribute("EchoToken", crTknNo);
                            _root.SetAttribute("TimeStamp", crTimeSpan);
                            _root.SetAttribute("Target", "Production");
                            _root.SetAttribute("Version", "1.000");
                            xDoc.AppendChild(_root);
                            XmlElement _success = xDoc.CreateElement("Success");
                            _root.AppendChild(_success);
                            XmlElement _hotelreservations = xDoc.CreateElement("HotelReservations");
                            _root.AppendChild(_hotelreservations);
                            XmlElement _hotelreservation = xDoc.CreateElement("HotelReservation");
                            _hotelreservations.AppendChild(_hotelreservation);
                            XmlElement _resGlbInfo = xDoc.CreateElement("ResGlobalInfo");
                            _hotelreservation.AppendChild(_resGlbInfo);
                            XmlElement hotelResIDs = xDoc.CreateElement("HotelReservationIDs");
                            _resGlbInfo.AppendChild(hotelResIDs);
                            XmlElement hrs = xDoc.CreateElement("HotelReservationID");
                            // The first HotelReservationID carries the channel's reservation id
                            // (type 8); the second carries the number returned by CREATECRRES
                            // (type 3).
                            hrs.SetAttribute("ResID_Type", "8");
                            hrs.SetAttribute("ResID_Value", criHResId);
                            hotelResIDs.AppendChild(hrs);
                            hrs = xDoc.CreateElement("HotelReservationID");
                            hrs.SetAttribute("ResID_Type", "3");
                            hrs.SetAttribute("ResID_Value", bResNo.ToString());
                            hotelResIDs.AppendChild(hrs);
                            // The Room/RoomNo element is added only when the mapping flag is 1.
                            // RoomNo may be empty if no block room was found.
                            if (Flag == 1)
                            {
                                XmlElement couponElem = xDoc.CreateElement("Room");
                                _hotelreservation.AppendChild(couponElem);
                                XmlElement coupon = xDoc.CreateElement("RoomNo");
                                coupon.InnerText = rmNo;
                                couponElem.AppendChild(coupon);
                            }
                            crResult = xDoc.InnerXml.ToString();
                            // PMSRNO takes wsPmrno, not bResNo.
                            PMSRNO = wsPmrno;
                            return true;
                        }
                        catch (TimeoutException Terror)
                        {
                            objDb.wsCloseConnection(false, true);
                            string crFirstName = "";
                            crFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                            xDoc = objErr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                            crResult = xDoc.InnerXml.ToString();
                            PMSRNO = 0;
                            return false;
                        }
                        catch (Exception error)
                        {
                            objDb.wsCloseConnection(false, true);
                            xDoc = objErr.crError(notifRq, "The booking will be processed again...", crTknNo, crTimeSpan);
                            string crFirstName = "";
                            crFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                            crResult = xDoc.InnerXml.ToString();
                            try
                            {
                                CommonFunction.ClsDataBaseLog oLog = new CommonFunction.ClsDataBaseLog();
                                oLog.fnCreateLogtoDB(error.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);

                            }
                            catch (Exception ex)
                            {

                            }
                            PMSRNO = 0;
                            return false;
                        }
                    }
                    // Reached when GETBLOCKNO returned status 0, so no reservation was attempted.
                    // The error reply itself is what gets logged.
                    crResult = "Travel Agent Block Not Available";
                    string lcFirstName = "";
                    lcFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                    objDb.wsCloseConnection(false, true);
                    xDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                    crResult = xDoc.InnerXml.ToString();
                    try
                    {
                        CommonFunction.ClsDataBaseLog oLog = new CommonFunction.ClsDataBaseLog();
                        oLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);

                    }
                    catch (Exception ex)
                    { }
                    PMSRNO = 0;
                    return false;

                }
                crResult = "Travel Agent Block Not Defined";
                objDb.wsCloseConnection(false, true);
                string laFirstName = "";
                laFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                xDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = xDoc.InnerXml.ToString();
                try
                {
                    CommonFunction.ClsDataBaseLog oLog = new CommonFunction.ClsDataBaseLog();
                    oLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);

                }
                catch (Exception ex)
                { }
                PMSRNO = 0;
                return false;
            }
            catch (TimeoutException Terror)
            {
                objDb.wsCloseConnection(false, true);
                string crFirstName = "";
                crFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                xDoc = objErr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                crResult = xDoc.InnerXml.ToString();
                PMSRNO = 0;
                return false;
            }
            catch (Exception error)
            {
                // Maps the full exception text, including any inner exceptions and stack, to a
                // short reply. Checks run in order and the first match wins. The first five are
                // case-sensitive; the later ones compare in upper case. For example, a
                // SqlException saying a transaction "was deadlocked on lock resources" becomes
                // "DEADLOCKED ON LOCK RESOURCES". A file-access error and any unmatched error both
                // become "Reservation Error".
                if (error.ToString().Contains("Block Rooms not available"))
                    crResult = "Block Rooms not available in Travel Agent Block";
                else if (error.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available";
                else if (error.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (error.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if (error.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (error.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (error.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                    crResult = "TIMEOUT EXPIRED";
                else if (error.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (error.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else if (error.ToString().Contains("The process cannot access the file"))
                    crResult = "Reservation Error";    
                else
                    crResult = "Reservation Error";
                string crFirstName = "";
                crFirstName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                xDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = xDoc.InnerXml.ToString();
                try
                {
                    CommonFunction.ClsDataBaseLog oLog = new CommonFunction.ClsDataBaseLog();
                    // The log keeps the raw exception message, while the caller sees only the
                    // mapped text in the XML reply.
                    oLog.fnCreateLogtoDB(error.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);

                }
                catch (Exception ex)
                { }
                PMSRNO = 0;
                return false;
            }
        }
        /// <summary>
        /// Returns true when at least one FO_RESERVE row for the company has O_NM equal to UniqId
        /// and RESERVE_STATUS 5, and false when there is none. Both arguments are trimmed first, so
        /// padded ids still match. A null CmpId or UniqId throws on Trim.
        /// </summary>
        private bool fnCheckInSts(SqlCommand cmdTran, string CmpId, string UniqId)
        {
            bool flg = false;
            crSql = "SELECT RESERVE_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyId AND O_NM=@UniqId AND RESERVE_STATUS IN(5)";
            cmdTran.CommandText = crSql;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@CompanyId", CmpId.Trim());
            cmdTran.Parameters.AddWithValue("@UniqId", UniqId.Trim());
            SqlDataReader DBReader;
            DBReader = cmdTran.ExecuteReader();
            System.Data.DataTable cntDt = new System.Data.DataTable();
            // The rows are loaded into a table and only counted, so the RESERVE_NO values
            // themselves are not used.
            cntDt.Load(DBReader);
            cmdTran.Parameters.Clear();
            if (cntDt.Rows.Count > 0)
            {
                flg = true;
            }
            return flg;
        }
    }
}
