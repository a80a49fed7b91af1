/*
 * Writes one row per day for a reservation into FO_ROOM_POS and one row per night for a room block
 * into FO_RM_BLK_POS, and works out how many occupancy levels a tariff supports. Every method runs
 * its SQL on the caller's SqlCommand, so all statements use that command's connection and any
 * transaction attached to it. Each step sets CommandText and clears Parameters before use, and
 * fnGetTime can overwrite the command in the middle of a row. The two FO_ROOM_POS writers start
 * from whichever is later, the stay's start or the company's control date in FO_CONTROL, and step
 * one day at a time. The block writer takes each night's room count from a DataTable supplied by
 * the caller. The row writers store error details in LogErr and rethrow, while fnGetNewTariffCount
 * falls back to the pax field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using CommonFunction;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingTC
    {
        /// <summary>
        /// Writes one FO_ROOM_POS row per day from the clamped start date through cToDt and returns
        /// true. It returns false without writing anything when FO_CONTROL gives no date for
        /// cCompanyID. Each row carries the room count, status, transaction indicator, in/out
        /// marker, block number, start and end times for the day, serial number and W_IND flag.
        /// </summary>
        private bool fnRoomPosCreate(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, int cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cSrNo, string cWLInd, SqlCommand cmdTran)
        {
            bool fnROP = false;
            DateTime wsCurDt, wsTmpDt;
            string wsSTm = string.Empty;
            string wsETm = string.Empty;
            string wsIOInd = string.Empty;
            short wsTranInd = 0;
            string wsTStr = string.Empty;
            string wsTEnd = string.Empty;
            string wsSrNo = "";
            short wSrNo = 0;
            string wsWLInd = string.Empty;
            try
            {
                string wStr; TimeSpan wDays; TimeSpan wDiff; int wrow = 0, wRow; string wgmtDate;
                // Style 103 returns the control date as dd/mm/yyyy text. An empty result,
                // including the case where no FO_CONTROL row exists, ends the method with false
                // before any insert.
                wStr = "SELECT CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";
                cmdTran.CommandText = wStr;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                wgmtDate = Convert.ToString(cmdTran.ExecuteScalar());
                cmdTran.Parameters.Clear();
                if (wgmtDate != "")
                { wsCurDt = csDate.wFormatDate(wgmtDate); }
                else
                { return false; }

                // The day difference is rounded to a whole number, so the start moves to cFromDt
                // only when cFromDt lies later than the control date. A start in the past begins
                // writing at the control date instead.
                wDays = cFromDt - wsCurDt;
                if (Convert.ToInt32(wDays.TotalDays) > 0)
                    wsCurDt = cFromDt;
                else
                    wsCurDt = wsCurDt;
                // The loop count comes from the clamped start, so a clamped stay writes rows only
                // up to cToDt. For example, from the 1st to the 4th with a control date on the 3rd
                // gives two rows, dated the 3rd and the 4th.
                wDiff = cToDt - wsCurDt;

                wRow = Convert.ToInt32(wDiff.TotalDays.ToString().Replace('-', ' '));
                wrow = 0;
                // A do-while runs its body at least once, so even when cToDt lies before the
                // start, one row is written for the start day. Otherwise the row count is the day
                // difference plus one.
                do
                {
                    // Days are matched by comparing DateTime.ToString text. Only the day equal to
                    // cFromDt keeps cStartTm, and only the day equal to cToDt keeps cEndTm; other
                    // days span 00:00 to 23:59. When the start is clamped to the control date, the
                    // first written day therefore starts at 00:00.
                    if (cFromDt.ToString().Trim() != wsCurDt.ToString().Trim()) wsSTm = "00:00"; else wsSTm = cStartTm.Trim();
                    if (cToDt.ToString().Trim() != wsCurDt.ToString().Trim()) wsETm = "23:59"; else wsETm = cEndTm.Trim();
                    // A blank cTrnInd is stored as transaction indicator 1, and a non-numeric one
                    // makes Convert.ToInt16 throw.
                    if (cTrnInd.Trim() != "") wsTranInd = Convert.ToInt16(cTrnInd); else wsTranInd = 1;

                    // For status A, a same-day stay is marked B, the first day I, the last day O,
                    // and other days a space. For status B, only the last day gets O. Any other
                    // status gets a space every day. For example, an A stay from the 1st to the
                    // 3rd gives I, space, O.
                    switch (cStatus.ToUpper().Trim())
                    {
                        case "A":
                            if (cFromDt == cToDt)
                            { wsIOInd = "B"; break; }

                            if (wsCurDt == cFromDt)
                                wsIOInd = "I";
                            else if (wsCurDt == cToDt)
                                wsIOInd = "O";
                            else
                                wsIOInd = " ";
                            break;

                        case "B":
                            if (wsCurDt == cToDt)
                                wsIOInd = "O";
                            else
                                wsIOInd = " ";
                            break;

                        default:
                            wsIOInd = " ";
                            break;
                    }

                    // A blank time falls back to fnGetTime, which reuses cmdTran. Colons are
                    // replaced with dots before the value is stored.
                    if (wsSTm.Trim() != "") wsTStr = wsSTm.Replace(":", "."); else wsTStr = fnGetTime(cmdTran).ToString().Replace(":", ".");
                    if (wsETm.Trim() != "") wsTEnd = wsETm.Replace(":", "."); else wsTEnd = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    // Transaction indicator 2 takes the caller's serial number. Indicator 4 takes
                    // one above the highest Sr_No already stored for the same date, room type,
                    // status, reservation and indicator, so repeated calls number 1, 2, 3 for each
                    // day. Any other indicator uses 0.
                    if (cTrnInd.Trim() == "2")
                    {
                        wsSrNo = cSrNo.ToString();
                    }
                    else if (cTrnInd.Trim() == "4")
                    {
                        wStr = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = @CompanyId " +
                               "And Status_Dt = @StatusDt And Room_Ty_Id = @RoomTyId " +
                               "And Status_Ind = @StatusInd And Room_Reserve_No = @RoomReserveNo " +
                               "And Trn_Ind = @TrnInd";
                        cmdTran.CommandText = wStr;
                        cmdTran.Parameters.Clear();
                        // This lookup filters on the crCompanyID field, while the insert below
                        // uses the cCompanyID argument.
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@StatusDt", csDate.wFormatDate(wsCurDt, csDate.wDateFormat.DateA));
                        cmdTran.Parameters.AddWithValue("@RoomTyId", cRoomType.Trim());
                        cmdTran.Parameters.AddWithValue("@StatusInd", cStatus.Trim());
                        cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.Trim());
                        cmdTran.Parameters.AddWithValue("@TrnInd", Convert.ToInt16(cTrnInd));
                        wsSrNo = Convert.ToString(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                        // An empty MAX result, meaning no earlier row, becomes 0, so the first
                        // serial for a day is 1.
                        if (wsSrNo.Trim() == "") wsSrNo = "0";
                        wsSrNo = Convert.ToString(Convert.ToInt16(wsSrNo) + 1);
                    }
                    else { wsSrNo = "0"; }

                    if (wsSrNo.Trim() != "") wSrNo = Convert.ToInt16(wsSrNo); else wSrNo = 0;
                    // A blank cWLInd becomes the "NULL" marker, which is sent as DBNull, so W_IND
                    // is stored as a database null and not as text.
                    if (cWLInd.Trim() != "") wsWLInd = cWLInd.ToString(); else wsWLInd = "NULL";

                    wStr = "Insert into FO_ROOM_POS(COMPANY_ID,STATUS_DT,ROOM_TY_ID,STATUS_IND,ROOM_RESERVE_NO,ROOMS,TRN_IND,IN_OUT_IND,REG_BLOCK_NO,Start_Tm,End_Tm,Sr_No,W_IND) " +
                        "values(@CompanyId,@StatusDt,@RoomTyId,@StatusInd,@RoomReserveNo,@Rooms,@TrnInd,@InOutInd,@RegBlockNo,@StartTm,@EndTm,@SrNo,@WInd)";

                    cmdTran.CommandText = wStr;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID);
                    cmdTran.Parameters.AddWithValue("@StatusDt", csDate.wFormatDate(wsCurDt, csDate.wDateFormat.DateA));
                    cmdTran.Parameters.AddWithValue("@RoomTyId", cRoomType.Trim());
                    cmdTran.Parameters.AddWithValue("@StatusInd", cStatus.Trim());
                    cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.Trim());
                    cmdTran.Parameters.AddWithValue("@Rooms", cRooms);
                    cmdTran.Parameters.AddWithValue("@TrnInd", wsTranInd.ToString());
                    cmdTran.Parameters.AddWithValue("@InOutInd", wsIOInd);
                    cmdTran.Parameters.AddWithValue("@RegBlockNo", cRegBlockNo);
                    cmdTran.Parameters.AddWithValue("@StartTm", wsTStr);
                    cmdTran.Parameters.AddWithValue("@EndTm", wsTEnd);
                    cmdTran.Parameters.AddWithValue("@SrNo", wSrNo);
                    cmdTran.Parameters.AddWithValue("@WInd", wsWLInd == "NULL" ? (object)DBNull.Value : wsWLInd);
                    cmdTran.ExecuteNonQuery();
                    cmdTran.Parameters.Clear();

                    // Advancing after the insert keeps wsCurDt in step with wrow, which the loop
                    // condition compares against the day span fixed before the loop.
                    wsCurDt = wsCurDt.AddDays(1);
                    wrow = wrow + 1;

                } while (wrow <= wDiff.TotalDays);

                return true;
            }
            catch (Exception ex)
            {
                // The details are kept in LogErr, and a new exception carrying the message and
                // stack trace is thrown so the caller sees the failure. The inner exception is not
                // attached.
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                throw (new Exception(ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the number of occupancy levels that apply for a room type, rate type and
        /// currency on the arrival date, given the guest count Pax. As a side effect it may
        /// overwrite the pax field with C_Adult.
        /// </summary>
        private byte fnGetNewTariffCount(string CmpId, string Room_Ty_Id, int Pax, string Currency_Id, string Rate_Ty_Id, string C_ARR_DT, int C_Adult, int R11_Ind, int D21_IND, SqlCommand cmdTran)
        {
            int result = 0;
            string wStr = "";
            int Cnt = 0;
            try
            {
                Decimal PriceSingle = 0, PriceDouble = 0,
                        PriceTriple = 0, PriceQuadr = 0, PriceQuin = 0, PriceHex = 0;

                string[] wStrArrRateDt = null;
                string day = "", month = "", year = "";

                // C_ARR_DT is read as day, month and year separated by '/' or '-'. With neither
                // separator the array stays null, the next line throws, and the catch returns the
                // pax field.
                if (C_ARR_DT.Contains("/"))
                {
                    wStrArrRateDt = C_ARR_DT.Split('/');
                }
                else if (C_ARR_DT.Contains("-"))
                {
                    wStrArrRateDt = C_ARR_DT.Split('-');
                }

                month = wStrArrRateDt[1];
                if (month.Length == 1)
                    month = "0" + month;

                day = wStrArrRateDt[0];
                if (day.Length == 1)
                    day = "0" + day;

                // Builds yyMMdd from the last two digits of a four-digit year, so "5/3/2024"
                // becomes "240305". The query compares this as an integer against FROM_DT and
                // TO_DT.
                C_ARR_DT = wStrArrRateDt[2].Substring(2, 2) + month + day;


                // A tariff stored with a blank room type also matches any room type, and only the
                // first returned row is read.
                wStr = "Select Tar_Single, Tar_Double, Tar_Triple, Tar_Quadr, Extra_Adult, Extra_Child, Tar_Quin,Tar_Hex from FO_Room_Type_Tariff " +
                        "Where  Company_Id = @CompanyId and (Room_Ty_ID = @RoomTyId Or Room_Ty_Id = ' ') " +
                        "And Rate_Ty_Id = @RateTyId And Currency_Id = @CurrencyId " +
                        "And @ArrDt >= FROM_DT And @ArrDt <= TO_DT";

                cmdTran.CommandText = wStr;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", CmpId ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyId", Room_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@RateTyId", Rate_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@CurrencyId", Currency_Id ?? "");
                cmdTran.Parameters.AddWithValue("@ArrDt", Convert.ToInt32(C_ARR_DT));
                DataTable DT = new DataTable(); SqlDataReader DR;
                DR = cmdTran.ExecuteReader();
                DT.Load(DR);
                cmdTran.Parameters.Clear();
                if (DT.Rows.Count > 0)
                {
                    DataRow dr = DT.Rows[0];

                    // Cnt ends as the highest level whose price is not null, checked from single
                    // through hex. Gaps don't matter, so a row with only Tar_Single and Tar_Triple
                    // gives 3. The prices themselves stay in locals only.
                    if (dr["Tar_Single"] != DBNull.Value)
                    {
                        PriceSingle = Convert.ToDecimal(dr["Tar_Single"]);
                        Cnt = 1;
                    }
                    else
                        PriceSingle = 0;

                    if (dr["Tar_Double"] != DBNull.Value)
                    {
                        PriceDouble = Convert.ToDecimal(dr["Tar_Double"]);
                        Cnt = 2;
                    }
                    else
                        PriceDouble = 0;

                    if (dr["Tar_Triple"] != DBNull.Value)
                    {
                        PriceTriple = Convert.ToDecimal(dr["Tar_Triple"]);
                        Cnt = 3;
                    }
                    else
                        PriceTriple = 0;

                    if (dr["Tar_Quadr"] != DBNull.Value)
                    {
                        PriceQuadr = Convert.ToDecimal(dr["Tar_Quadr"]);
                        Cnt = 4;
                    }
                    else
                        PriceQuadr = 0;

                    if (dr["Tar_Quin"] != DBNull.Value)
                    {
                        PriceQuin = Convert.ToDecimal(dr["Tar_Quin"]);
                        Cnt = 5;
                    }
                    else
                        PriceQuin = 0;

                    if (dr["Tar_Hex"] != DBNull.Value)
                    {
                        PriceHex = Convert.ToDecimal(dr["Tar_Hex"]);
                        Cnt = 6;
                    }
                    else
                        PriceHex = 0;

                }
                else
                {
                    // With no tariff row, result is set here and kept, since result = Cnt below
                    // applies only when a tariff row exists.
                    if (C_Adult != -1 && R11_Ind == 1)
                    {
                        pax = C_Adult;
                        Pax = C_Adult;
                    }
                    result = Pax;

                    if (result > 4)
                        result = 4;

                    // With D21_IND set, five or six guests may pass the cap of 4. This check reads
                    // the pax field, which equals C_Adult only when the override above applied.
                    if (D21_IND == 1)
                    {
                        if (pax >= 6)
                            result = 6;
                        else if (pax >= 5)
                            result = 5;
                    }
                }
                // When R11_Ind is 1 and C_Adult is given (not -1), pax takes the adult count. Pax
                // takes it too, so the capping below uses the adult count.
                if (C_Adult != -1 && R11_Ind == 1)
                {
                    pax = C_Adult;
                    Pax = C_Adult;
                }
                // When the tariff row has no prices, the count is Pax capped at 4. Otherwise it is Pax when that
                // fits within the tariff's highest level, or else that level. For example, Pax 3
                // with Tar_Double as the highest gives 2.
                if (Cnt == 0)
                {
                    Cnt = Pax;
                    if (Cnt > 4)
                        Cnt = 4;
                }
                else
                {
                    if (Pax <= Cnt)
                        Cnt = Pax;
                }

                // Cnt replaces result only when a tariff row was found. Otherwise result keeps the
                // value set in the no-row branch.
                if (DT.Rows.Count > 0)
                    result = Cnt;
            }
            catch (Exception ex)
            {
                // Any failure, including an unparseable date or a failed query, returns the pax
                // field and not the Pax argument.
                result = pax;
            }
            // Convert.ToByte throws when result is negative or above 255. Because this line sits
            // outside the try, such a failure reaches the caller.
            return Convert.ToByte(result);
        }

        /// <summary>
        /// Writes negative room counts into FO_RM_BLK_POS for each night of a stay and returns
        /// true. Each night's count comes from the dtBlkPos row whose STS_DT matches that day, and
        /// nights with no matching row are skipped. The cRooms value passed in is never written,
        /// since the matching row's count replaces it first.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType,
                                          string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, DataTable dtBlkPos, SqlCommand cmdTran)
        {
            bool fnBPOS = false;
            DateTime wsCurDt, wsTmpDt;
            string wsSTm = string.Empty;
            string wsETm = string.Empty;
            string wsIOInd = string.Empty;
            short wsTranInd = 0;
            string wsTStr = string.Empty;
            string wsTEnd = string.Empty;
            string wsSrNo = "";
            short wSrNo = 0;
            string wsWLInd = string.Empty;
            wsCurDt = cFromDt;
            // The departure day is dropped so that only nights are covered: the 1st to the 4th
            // covers the 1st, 2nd and 3rd. When the dates are equal or cToDt is earlier, the
            // do-while checks only the start day.
            if (cToDt > cFromDt)
            {
                cToDt = cToDt.AddDays(-1);
            }

            int cRmsNew = cRooms;
            try
            {
                string wStr;
                TimeSpan wDiff;
                int wrow;
                DataView dvfBlkPos;
                try
                {
                    wDiff = cToDt - cFromDt;
                    wrow = Convert.ToInt32(wDiff.TotalDays.ToString().Replace('-', ' '));
                    wrow = 0;
                    // DefaultView is the table's own shared view, so the RowFilter set below stays
                    // on dtBlkPos after this method returns.
                    dvfBlkPos = dtBlkPos.DefaultView;

                    do
                    {
                        string ConDate = wsCurDt.ToString();
                        string[] wStrArrRateDt = null;

                        // The formatted date is split on '/' or '-', its first two parts are
                        // zero-padded, and the parts are rejoined with '/', so parts 5, 3 and 2024
                        // become "05/03/2024" for the STS_DT match.
                        ConDate = csDate.wFormatDate(wsCurDt, csDate.wDateFormat.DateA, false);

                        if (ConDate.Contains("/"))
                        {
                            wStrArrRateDt = ConDate.Split('/');
                        }
                        else if (ConDate.Contains("-"))
                        {
                            wStrArrRateDt = ConDate.Split('-');
                        }
                        if (wStrArrRateDt[0].Length == 1)
                            wStrArrRateDt[0] = "0" + wStrArrRateDt[0];

                        if (wStrArrRateDt[1].Length == 1)
                            wStrArrRateDt[1] = "0" + wStrArrRateDt[1];

                        ConDate = wStrArrRateDt[0] + "/" + wStrArrRateDt[1] + "/" + wStrArrRateDt[2];
                        // When the room type equals wsFlxiRmTy the FLX_RMS column is used, and
                        // otherwise FIX_RMS. Rows with an empty or '0' count for the day are
                        // filtered out, and only the first remaining row is read.
                        if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                            dvfBlkPos.RowFilter = "FLX_RMS <> '' AND FLX_RMS <> '0' AND STS_DT='" + ConDate + "'";
                        else
                            dvfBlkPos.RowFilter = "FIX_RMS <> '' AND FIX_RMS <> '0' AND STS_DT='" + ConDate + "'";
                        if (dvfBlkPos.Count != 0)
                        {
                            if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                                cRooms = Convert.ToInt16(dvfBlkPos[0]["FLX_RMS"]);
                            else
                                cRooms = Convert.ToInt16(dvfBlkPos[0]["FIX_RMS"]);
                            // The column list and the values list are built in step. RES_RM_TY,
                            // filled from the wsRmty field, is added only for transaction type 3.
                            // A_IND, with a literal 1, is added only when wsOvrBlkBk is 1.
                            wStr = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";

                            if (cTrnInd.Trim() == "3")
                                wStr = wStr + ",RES_RM_TY";

                            if (wsOvrBlkBk == 1)
                                wStr = wStr + ",A_IND";
                            wStr = wStr + ")" +
                                       "values(@CompanyId,@RmBlkNo,@StatusDt,@RoomTyId,@TrnType,@ResNo,@Room";

                            if (cTrnInd.Trim() == "3")
                                wStr = wStr + ",@ResRmTy";

                            if (wsOvrBlkBk == 1)
                                wStr = wStr + ",1";

                            wStr = wStr + ")";


                            cmdTran.CommandText = wStr;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                            cmdTran.Parameters.AddWithValue("@RmBlkNo", cRegBlockNo.ToString());
                            cmdTran.Parameters.AddWithValue("@StatusDt", csDate.wFormatDate(wsCurDt, csDate.wDateFormat.DateA));
                            cmdTran.Parameters.AddWithValue("@RoomTyId", cRoomType);
                            cmdTran.Parameters.AddWithValue("@TrnType", cTrnInd);
                            cmdTran.Parameters.AddWithValue("@ResNo", cRoomReserveNo);
                            // The count is stored negated, so 2 rooms become -2 for that day.
                            cmdTran.Parameters.AddWithValue("@Room", -cRooms);
                            if (cTrnInd.Trim() == "3")
                                cmdTran.Parameters.AddWithValue("@ResRmTy", wsRmty ?? "");
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();
                        }
                        wsCurDt = wsCurDt.AddDays(1);
                        wrow = wrow + 1;

                    } while (wrow <= wDiff.TotalDays);

                    return true;
                }
                catch (Exception ex)
                {
                    LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                    throw (new Exception(ex.Message + ex.StackTrace));
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Like fnRoomPosCreate, writes daily FO_ROOM_POS rows from the later of cFromDt and the
        /// control date. Here the loop stops before cToDt, serial numbers always come from the MAX
        /// lookup, and W_IND codes are remapped. IN_OUT_IND is written as an empty string, since
        /// wsIOInd is never set in this method.
        /// </summary>
        private bool fnFORoomPosCreateAgnstBlkNew(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cWLInd, SqlCommand cmdTran)
        {
            bool fnROP = false;
            DateTime wsCurDt, wsTmpDt;
            string wsSTm = string.Empty;
            string wsETm = string.Empty;
            string wsIOInd = string.Empty;
            short wsTranInd = 0;
            string wsTStr = string.Empty;
            string wsTEnd = string.Empty;
            string wsSrNo = string.Empty;
            short wSrNo = 0;
            string wsWLInd = string.Empty;
            try
            {
                string wStr; TimeSpan wDays; TimeSpan wDiff; int wrow = 0;
                string wgmtDate;
                // Style 111 gives yyyy/mm/dd text, which Convert.ToDateTime parses. An empty
                // result returns false before any insert.
                wStr = "SELECT CONVERT(VARCHAR, CUR_DT,111) FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";
                cmdTran.CommandText = wStr;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                wgmtDate = Convert.ToString(cmdTran.ExecuteScalar());
                cmdTran.Parameters.Clear();
                if (wgmtDate != "")
                { wsCurDt = Convert.ToDateTime(wgmtDate); }
                else
                { return false; }

                wDays = cFromDt - wsCurDt;
                if (Convert.ToInt32(wDays.TotalDays) > 0)
                    wsCurDt = cFromDt;
                else
                    wsCurDt = wsCurDt;
                wDiff = cToDt - wsCurDt;
                int wRow;
                wRow = Convert.ToInt32(wDiff.TotalDays.ToString().Replace('-', ' '));
                wrow = 0;

                // The condition uses < and not <=, so cToDt itself gets no row: the 1st to the 4th
                // writes the 1st, 2nd and 3rd. As a do-while, a span of zero or less still writes
                // one row for the start day.
                do
                {
                    if (cFromDt.ToString().Trim() != wsCurDt.ToString().Trim()) wsSTm = "00:00"; else wsSTm = cStartTm.Trim();
                    if (cToDt.ToString().Trim() != wsCurDt.ToString().Trim()) wsETm = "23:59"; else wsETm = cEndTm.Trim();

                    if (cTrnInd.Trim() != "") wsTranInd = Convert.ToInt16(cTrnInd); else wsTranInd = 1;

                    if (wsSTm.Trim() != "") wsTStr = wsSTm.Replace(":", "."); else wsTStr = fnGetTime(cmdTran).ToString().Replace(":", ".");
                    if (wsETm.Trim() != "") wsTEnd = wsETm.Replace(":", "."); else wsTEnd = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    // The serial is one above the highest Sr_No on that day for the room type and
                    // reservation, among rows with Status_Ind 'A' and Trn_Ind 6, whatever cStatus
                    // and cTrnInd are. The first such row gets 1.
                    wStr = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = @CompanyId And Status_Dt = @StatusDt" +
                           " And Room_Ty_Id = @RoomTyId And Status_Ind = 'A' And Room_Reserve_No = @RoomReserveNo" +
                           " And Trn_Ind = 6";
                    cmdTran.CommandText = wStr;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@StatusDt", csDate.wFormatDate(wsCurDt, csDate.wDateFormat.DateA));
                    cmdTran.Parameters.AddWithValue("@RoomTyId", cRoomType.Trim());
                    cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.Trim());
                    wsSrNo = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                    if (wsSrNo.Trim() == "") wsSrNo = "0";
                    wsSrNo = Convert.ToString(Convert.ToInt16(wsSrNo) + 1);

                    if (wsSrNo.Trim() != "") wSrNo = Convert.ToInt16(wsSrNo); else wSrNo = 0;
                    // Codes 7 and 6 become 1 and 2, and 5 becomes blank, which is stored as a
                    // database null. Because cWLInd itself is changed, the remapped value carries
                    // into later days. A null cWLInd throws here.
                    if (cWLInd == "7") cWLInd = "1";
                    if (cWLInd == "6") cWLInd = "2";
                    if (cWLInd == "5") cWLInd = "";
                    if (cWLInd.Trim() != "") wsWLInd = cWLInd.ToString(); else wsWLInd = "NULL";
                    wStr = "Insert into FO_ROOM_POS(COMPANY_ID,STATUS_DT,ROOM_TY_ID,STATUS_IND,ROOM_RESERVE_NO,ROOMS,TRN_IND,IN_OUT_IND,REG_BLOCK_NO,Start_Tm,End_Tm,Sr_No,W_IND) " +
                           "values(@CompanyId,@StatusDt,@RoomTyId,@StatusInd,@RoomReserveNo,@Rooms,@TrnInd,@InOutInd,@RegBlockNo,@StartTm,@EndTm,@SrNo,@WInd)";

                    cmdTran.CommandText = wStr;
                    cmdTran.Parameters.Clear();
                    // Rows use the cCompanyID argument, while the serial lookup above uses the
                    // crCompanyID field.
                    cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID);
                    cmdTran.Parameters.AddWithValue("@StatusDt", csDate.wFormatDate(wsCurDt, csDate.wDateFormat.DateA));
                    cmdTran.Parameters.AddWithValue("@RoomTyId", cRoomType.Trim());
                    cmdTran.Parameters.AddWithValue("@StatusInd", cStatus.Trim());
                    cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.Trim());
                    cmdTran.Parameters.AddWithValue("@Rooms", cRooms);
                    cmdTran.Parameters.AddWithValue("@TrnInd", wsTranInd.ToString());
                    cmdTran.Parameters.AddWithValue("@InOutInd", wsIOInd);
                    cmdTran.Parameters.AddWithValue("@RegBlockNo", cRegBlockNo);
                    cmdTran.Parameters.AddWithValue("@StartTm", wsTStr);
                    cmdTran.Parameters.AddWithValue("@EndTm", wsTEnd);
                    cmdTran.Parameters.AddWithValue("@SrNo", wSrNo);
                    cmdTran.Parameters.AddWithValue("@WInd", wsWLInd == "NULL" ? (object)DBNull.Value : wsWLInd);
                    cmdTran.ExecuteNonQuery();
                    cmdTran.Parameters.Clear();

                    wsCurDt = wsCurDt.AddDays(1);
                    wrow = wrow + 1;

                } while (wrow < wDiff.TotalDays);

                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                throw (new Exception(ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the current time as text. It builds a SQL expression from the company's GMT
        /// setting, selects it on cmdTran, and drops the last three characters of the result. It
        /// overwrites cmdTran.CommandText and leaves Parameters unchanged, so callers set their own
        /// command text afterwards.
        /// </summary>
        private string fnGetTime(SqlCommand cmdTran)
        {
            GreenwichMeanTime wsGmt = new GreenwichMeanTime();
            string wsGmtTime = wsGmt.fnGetGMTTime(crCompanyID, crConString, "1");
            string wErrorMsg = "";
            string wStr = wsGmt.fnGetGMT(GreenwichMeanTime.wGMT.Time, wsGmtTime, ref wErrorMsg);
            cmdTran.CommandText = "SELECT " + wStr;
            string time = Convert.ToString(cmdTran.ExecuteScalar());
            // A result shorter than three characters makes Remove throw.
            time = time.Remove(time.Length - 3);
            return time;
        }
    }
}
