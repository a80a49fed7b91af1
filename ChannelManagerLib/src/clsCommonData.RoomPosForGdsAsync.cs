/*
 * Computes per-day room counts for one room type across a stay. It builds SQL against front-office
 * position, room, room-type and room-block tables and runs each query through clsDbUtil on a
 * connection the caller supplies. FnGetRmPosForGDSAsync walks each day and takes one of two paths:
 * a travel-agent room-block path, or a general room-position path. It turns the summed positions
 * into rows of date, room type and count. When a day has no positions it reports full room-type
 * capacity instead. fnGetBookedRoomsAsync supplies one day's booked total for the block-capping
 * step, and EscapeSql doubles quotes in string values placed in the SQL text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Threading.Tasks;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        /// <summary>
        /// Returns rows with STATUS_DT as yyyy/MM/dd text and ROOMS as a count string. On the
        /// general path ROOMS is capacity plus any overbook allowance minus booked rooms. On the
        /// travel-agent path it is the rooms held in the matching block, capped for block types 3
        /// and 4. Each query is awaited before the next one is sent on the same connection.
        /// </summary>
        public async Task<DataTable> FnGetRmPosForGDSAsync(string strCompID, string strArrDt, string strDeptDt, string strRmType, clsDbUtil objUtil, int TrnId, string RegBlockNo, string GdsCode, int N6Ind, int intConnectInd, int TrvAgentInd, int vT1_IND, int IsAddOvrBook, int ResSts, string RoomNum, SqlConnection connection)
        {
            DataTable dtBkgOcc = new DataTable();
            string strSql = "";
            int connectid = 0;
            int totalroom = 0;
            int intOverBookPct = 0;
            int strTrvAgtRooms = 0;
            int intConfirmedRooms = 0;
            int intBookingRoomCount = 0;
            DataTable dtOccBkgCount = new DataTable();
            dtOccBkgCount.Columns.Add("STATUS_DT");
            dtOccBkgCount.Columns.Add("ROOM_TY_ID");
            dtOccBkgCount.Columns.Add("ROOMS");

            // Both dates are parsed with Convert.ToDateTime, which follows the current culture, so
            // text that does not parse throws before any query runs.
            DateTime dtStart = Convert.ToDateTime(strArrDt);
            DateTime dtEnd = Convert.ToDateTime(strDeptDt);
            TimeSpan diffResult = dtEnd.Subtract(dtStart);
            int intNoOfDays = 0;
            DataTable dtRmBlk = new DataTable();
            string strRmBlkNo = "1";
            string strTrvAgtID = "";
            int i = 0;
            int intRoomCount = 0;

            // A same-day stay is treated as one night. The loop runs i from 0 through intNoOfDays
            // inclusive, so a one-night stay (Days = 1) and a same-day stay both give two days,
            // the second being the departure date. A departure before arrival gives a negative
            // count, so the loop never runs and an empty table is returned.
            if (diffResult.Days == 0)
                intNoOfDays = 1;
            else
                intNoOfDays = diffResult.Days;

            string Rm_Blk_Trv_Agent_Id = "STH";
            string strRmBlkRateID = "1";
            string strDgdsCode = "DRANOVIA";
            // The agent lookup matches names that begin with either GdsCode or this second prefix,
            // which is chosen by whether GdsCode is "SNX".
            if (GdsCode.Trim() == "SNX")
                strDgdsCode = "SYNXIS";
            // The connect id is only looked up for connect indicators 4 and 5, with a registration
            // block other than "0" and a room number given. Otherwise connectid stays 0, and the
            // connect-id filter and fallback are never used.
            if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
            {
                if (RoomNum != "")
                {
                    strSql = "SELECT ISNULL(CONNECT_ID,0) AS CONNECTID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID ='" + EscapeSql(strCompID) + "' AND ROOM_NO='" + EscapeSql(RoomNum) + "'";
                    // The scalar is parsed as a 16-bit integer, and the ISNULL turns a room with
                    // no CONNECT_ID into 0.
                    int id = Convert.ToInt16(await objUtil.wsGetStringValAsync(strSql, connection));
                    connectid = id;
                }
            }

            // Each pass handles the day held in dtStart and advances it at the bottom. strArrDt is
            // reused to hold that day's text.
            while (i <= intNoOfDays)
            {
                // The yyyy/MM/dd format matches CONVERT style 111 in the SELECT lists, so rows
                // from the queries and from the capacity fallbacks carry the same date format.
                strArrDt = dtStart.ToString("yyyy/MM/dd");
                // Travel-agent path: find the agent, then the lowest-numbered active block of
                // types 1 to 4 for this room type whose date range covers the day, then that
                // block's positions.
                if (TrvAgentInd == 1)
                {
                    strSql = " SELECT TRV_AGENT_ID FROM FO_TRV_AGENT (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID) + "' AND (TRV_AGENT_NM LIKE '" + EscapeSql(GdsCode.Trim()) + "%' OR TRV_AGENT_NM LIKE '" + strDgdsCode + "%') AND PARTY_TY_ID='C'";
                    string strAgentVal = await objUtil.wsGetStringValAsync(strSql, connection);
                    string strTrvAgtIDV = strAgentVal;
                    Rm_Blk_Trv_Agent_Id = strTrvAgtIDV;
                    strSql = "Select Rm_Blk_No From Fo_Rm_Blk (NOLOCK) Where Company_Id= '" + EscapeSql(strCompID) + "' And Room_Ty_Id   = '" + EscapeSql(strRmType) + "' " +
                      " And Trv_Agent_Id = '" + EscapeSql(Rm_Blk_Trv_Agent_Id) + "' And Status_Ind   = 1 " +
                      " And ('" + strArrDt + "'>= Fr_Dt  And '" + strArrDt + "' <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                    string wValue = await objUtil.wsGetStringValAsync(strSql, connection);
                    string strRmBlkNoV = wValue;
                    strRmBlkNo = strRmBlkNoV;
                    // An empty block number means no block covers this day. strSql still holds the
                    // block lookup, but the check below skips the day, so it gets no row.
                    if (strRmBlkNo != "")
                    {
                        strSql = "Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk (NOLOCK) Where Company_Id= '" + EscapeSql(strCompID) + "'" +
                                   " And Room_Ty_Id   = '" + EscapeSql(strRmType) + "' " +
                                   " And Trv_Agent_Id = '" + EscapeSql(Rm_Blk_Trv_Agent_Id) + "' And Status_Ind   = 1" +
                                   " And Rm_Blk_No   = " + strRmBlkNo + "  And ('" + strArrDt + "'>= Fr_Dt  And '" + strArrDt + "' <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                        DataTable dtBlkResult = await objUtil.wsGetDataTableAsync(strSql, connection);
                        DataTable dtRmBlkV = dtBlkResult;
                        dtRmBlk = dtRmBlkV;
                        if (dtRmBlk.Rows.Count > 0)
                        {
                            // Blk_Type is kept in strTrvAgtID and later decides whether the block
                            // count is capped. If the detail query finds no row, both values keep
                            // what an earlier day set.
                            strRmBlkRateID = dtRmBlk.Rows[0]["Rm_Blk_No"].ToString().Trim();
                            strTrvAgtID = dtRmBlk.Rows[0]["Blk_Type"].ToString().Trim();
                        }
                        // Block positions are summed for this single day, leaving out rows with
                        // TRN_TYPE 9. The block number is placed unquoted, as a number.
                        strSql = " Select CONVERT(VARCHAR,STATUS_DT,111) AS STATUS_DT,ROOM_TY_ID,SUM(ROOM) AS ROOMS " +
                                 " From Fo_Rm_Blk_Pos (NOLOCK)  Where  Company_Id     = '" + EscapeSql(strCompID) + "'  And Room_Ty_Id = '" + EscapeSql(strRmType) + "'  And Rm_Blk_No  = " + strRmBlkRateID + "  " +
                                 " And ( Status_Dt  >= '" + strArrDt + "'  And   Status_Dt  <= '" + strArrDt + "') AND TRN_TYPE !=9 ";
                        strSql = strSql + " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";
                    }
                }
                else
                {
                    // General path. strRmBlkNo keeps its starting "1" here, so the check below
                    // always lets this path through.
                    strRmBlkRateID = "0";
                    strSql = "SELECT CONVERT(VARCHAR,STATUS_DT,111) AS STATUS_DT,ROOM_TY_ID,  SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS (NOLOCK) " +
                              "WHERE COMPANY_ID  = '" + EscapeSql(strCompID) + "'    AND  STATUS_DT  >= '" + strArrDt + "' AND STATUS_DT  <= '" + strArrDt + "' ";
                    // With N6Ind set to 1, 'R' rows count only when A_IND is 1. Otherwise all 'R'
                    // rows count alongside A, M, B and V.
                    if (N6Ind == 1)
                        strSql += " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                    else
                        strSql += " AND STATUS_IND IN ('A', 'M','B','R','V') ";
                    strSql += "AND IN_OUT_IND IN (' ', 'I')  ";
                    // vT1_IND set to 1 keeps only rows with no W_IND; any other value also admits
                    // W_IND 2.
                    if (vT1_IND == 1)
                        strSql += " AND (W_IND IS NULL) ";
                    else
                        strSql += " AND (W_IND IS NULL OR W_IND = 2) ";
                    // For connect indicators 4 and 5 the sum can span several room types. These
                    // are either the types of rooms sharing the looked-up connect id, or the
                    // requested type plus types holding 'V' rows for this transaction and
                    // registration block. Each type gets its own row.
                    if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
                    {
                        if (connectid > 0)
                            strSql += " AND ROOM_TY_ID IN (SELECT ROOM_TY_ID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID) + "' AND CONNECT_ID=" + connectid + ") ";
                        else
                            strSql += " AND (ROOM_TY_ID='" + EscapeSql(strRmType) + "' OR ROOM_TY_ID IN (SELECT DISTINCT ROOM_TY_ID FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID) + "' AND STATUS_IND='V' AND TRN_IND=" + TrnId + " AND REG_BLOCK_NO='" + EscapeSql(RegBlockNo) + "')) ";
                    }
                    else
                        strSql = strSql + " AND ROOM_TY_ID='" + EscapeSql(strRmType) + "' ";
                    strSql += "GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                }
                if (strRmBlkNo != "")
                {
                    dtBkgOcc = new DataTable();
                    DataTable dtPosResult = await objUtil.wsGetDataTableAsync(strSql, connection);
                    DataTable dtDtBkgOcc_Room = dtPosResult;
                    dtBkgOcc = dtDtBkgOcc_Room;
                    // When positions exist, only the room types found in them get a row for this
                    // day. The two branches below cover a day with no positions.
                    if (dtBkgOcc.Rows.Count > 0)
                    {
                        DataRow drTmp = null;
                        intRoomCount = 0;
                        for (int r = 0; r < dtBkgOcc.Rows.Count; r++)
                        {
                            intOverBookPct = 0;
                            drTmp = dtOccBkgCount.NewRow();
                            drTmp["STATUS_DT"] = dtBkgOcc.Rows[r]["STATUS_DT"].ToString().Trim();
                            drTmp["ROOM_TY_ID"] = dtBkgOcc.Rows[r]["ROOM_TY_ID"].ToString().Trim();
                            // Total rooms are read for each row's own room type, since rows may
                            // carry other room types under the connect-room filter.
                            strSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID) + "' AND ROOM_TY_ID='" + EscapeSql(dtBkgOcc.Rows[r]["ROOM_TY_ID"].ToString().Trim()) + "' AND A_IND IS NULL";
                            // ISNULL turns a missing TOT_ROOMS into 0, and the value is parsed as
                            // a 16-bit integer.
                            int id = Convert.ToInt16(await objUtil.wsGetStringValAsync(strSql, connection));
                            totalroom = id;
                            intRoomCount = Convert.ToInt32(dtBkgOcc.Rows[r]["ROOMS"].ToString().Trim());
                            // Overbooking applies only on the general path and only when
                            // IsAddOvrBook is 1. intOverBookPct was reset for this row, so no
                            // earlier row's value carries over.
                            if (IsAddOvrBook == 1 && TrvAgentInd == 0)
                            {
                                // The overbook percentage is looked up for each row's own room
                                // type, as is totalroom.
                                strSql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID.Trim()) + "' AND A_IND IS NULL AND ROOM_TY_ID='" + EscapeSql(dtBkgOcc.Rows[r]["ROOM_TY_ID"].ToString().Trim()) + "'";
                                string strOverBookPer = await objUtil.wsGetStringValAsync(strSql, connection);
                                decimal decOverBookPer = Convert.ToDecimal(strOverBookPer);
                                decimal decPer = decOverBookPer;
                                decimal decPerValue = decPer;
                                decimal disobj = decPerValue;
                                // The allowance is rounded down: 20 rooms at 10 percent add 2, and
                                // 15 rooms at 10 percent add floor(1.5) = 1.
                                int intOverBook = Convert.ToInt16(Math.Floor((decimal)totalroom * (disobj / 100)));
                                intOverBookPct = intOverBook;
                            }
                            // On the general path the count is free rooms, for example 20 total
                            // plus 2 overbook minus 15 booked gives 7. On the travel-agent path it
                            // is the block's own rooms, capped only for block types 3 and 4.
                            if (TrvAgentInd == 1)
                            {
                                if (strTrvAgtID == "3" || strTrvAgtID == "4")
                                {
                                    int intBookedRooms = await fnGetBookedRoomsAsync(strCompID, strRmType, objUtil, vT1_IND, strArrDt, N6Ind, intConnectInd, RegBlockNo, TrnId, connection);
                                    int intBooked = intBookedRooms;
                                    strTrvAgtRooms = intBooked;
                                    // Booked rooms are read for the requested room type, not the
                                    // row's type. The cap keeps the smaller of free rooms and
                                    // block rooms: with 20 total, 18 booked and 5 in the block, 2
                                    // are reported.
                                    intConfirmedRooms = (totalroom - strTrvAgtRooms);
                                    if (intConfirmedRooms > intRoomCount)
                                        intBookingRoomCount = intRoomCount;
                                    else
                                        intBookingRoomCount = intConfirmedRooms;

                                }
                                else
                                    intBookingRoomCount = intRoomCount;
                            }
                            else
                                intBookingRoomCount = totalroom + intOverBookPct - intRoomCount;


                            drTmp["ROOMS"] = intBookingRoomCount.ToString();
                            dtOccBkgCount.Rows.Add(drTmp);
                        }
                    }
                    else if (connectid > 0)
                    {
                        // With no positions and a known connect id, each room type of a room
                        // sharing that connect id is reported at full capacity, plus overbooking
                        // on the general path.
                        strSql = "SELECT ROOM_TY_ID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID) + "' AND CONNECT_ID=" + connectid + " ";
                        DataTable dtConnResult = await objUtil.wsGetDataTableAsync(strSql, connection);
                        DataTable dtRmInv = dtConnResult;
                        if (dtRmInv.Rows.Count > 0)
                        {
                            for (int ri = 0; ri < dtRmInv.Rows.Count; ri++)
                            {
                                DataRow drTmp = null;
                                // The connected room type is held in a local, so later days of the
                                // loop still use the requested strRmType.
                                string strConnRmType = dtRmInv.Rows[ri]["ROOM_TY_ID"].ToString().Trim();
                                strSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID) + "' AND ROOM_TY_ID='" + EscapeSql(strConnRmType) + "' AND A_IND IS NULL";
                                int id = Convert.ToInt16(await objUtil.wsGetStringValAsync(strSql, connection));
                                totalroom = id;
                                intRoomCount = 0;
                                intOverBookPct = 0;
                                intRoomCount = totalroom;
                                drTmp = dtOccBkgCount.NewRow();
                                // Fallback rows take their date from dtStart, which here equals
                                // the day held in strArrDt.
                                drTmp["STATUS_DT"] = dtStart.ToString("yyyy/MM/dd");
                                drTmp["ROOM_TY_ID"] = strConnRmType;

                                if (IsAddOvrBook == 1 && TrvAgentInd == 0)
                                {
                                    strSql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID.Trim()) + "' AND A_IND IS NULL AND ROOM_TY_ID='" + EscapeSql(strConnRmType) + "'";
                                    string strOverBookPer = await objUtil.wsGetStringValAsync(strSql, connection);
                                    decimal decOverBookPer = Convert.ToDecimal(strOverBookPer);
                                    decimal decPer = decOverBookPer;
                                    decimal decPerValue = decPer;
                                    decimal disobj = decPerValue;
                                    int intOverBook = Convert.ToInt16(Math.Floor((decimal)intRoomCount * (disobj / 100)));
                                    intOverBookPct = intOverBook;
                                }
                                // With no positions an agent block holds nothing, so the
                                // travel-agent path reports 0 rather than capacity.
                                if (TrvAgentInd == 1)
                                    intBookingRoomCount = 0;
                                else
                                    intBookingRoomCount = intRoomCount + intOverBookPct;


                                drTmp["ROOMS"] = intBookingRoomCount.ToString();
                                dtOccBkgCount.Rows.Add(drTmp);
                            }
                        }
                    }
                    else
                    {
                        DataRow drTmp = null;

                        // With no positions and no connect id, one row is written for the
                        // requested room type. It carries full capacity on the general path and 0
                        // on the travel-agent path.
                        strSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID) + "' AND ROOM_TY_ID='" + EscapeSql(strRmType) + "' AND A_IND IS NULL";
                        int id = Convert.ToInt16(await objUtil.wsGetStringValAsync(strSql, connection));
                        totalroom = id;
                        intRoomCount = 0;
                        intOverBookPct = 0;
                        intRoomCount = totalroom;
                        drTmp = dtOccBkgCount.NewRow();
                        drTmp["STATUS_DT"] = dtStart.ToString("yyyy/MM/dd");
                        drTmp["ROOM_TY_ID"] = strRmType;

                        if (IsAddOvrBook == 1 && TrvAgentInd == 0)
                        {
                            strSql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID.Trim()) + "' AND A_IND IS NULL AND ROOM_TY_ID='" + EscapeSql(strRmType) + "'";
                            string strOverBookPer = await objUtil.wsGetStringValAsync(strSql, connection);
                            decimal decOverBookPer = Convert.ToDecimal(strOverBookPer);
                            decimal decPer = decOverBookPer;
                            decimal decPerValue = decPer;
                            decimal disobj = decPerValue;
                            int intOverBook = Convert.ToInt16(Math.Floor((decimal)intRoomCount * (disobj / 100)));
                            intOverBookPct = intOverBook;
                        }
                        if (TrvAgentInd == 1)
                            intBookingRoomCount = 0;
                        else
                            intBookingRoomCount = intRoomCount + intOverBookPct;


                        drTmp["ROOMS"] = intBookingRoomCount.ToString();
                        dtOccBkgCount.Rows.Add(drTmp);
                    }
                }

                // This step runs for every day, including days skipped for lack of a block.
                dtStart = dtStart.AddDays(1);
                i++;
            }
            // The table may be empty. For any one day it may hold no row, one row, or one row per
            // room type.
            return dtOccBkgCount;
        }


        /// <summary>
        /// Sums one day's booked rooms for the requested room type, or for the connect-indicator
        /// set of types. It uses the same status, in/out and W_IND filters as the general path but
        /// has no connect-id filter. It is called from the block-capping step, once per position
        /// row.
        /// </summary>
        public async Task<int> fnGetBookedRoomsAsync(string strCompID, string strRmType, clsDbUtil objUtil, 
            int vT1_IND, string strArrDt, int N6Ind, int intConnectInd, string RegBlockNo, int TrnId, SqlConnection connection)
        {
            int intRooms = 0;
            string strSql = "";
            string strVal = "";
            try
            {
                strSql = "SELECT ISNULL(SUM(ROOMS),0) AS ROOMS FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID  = '" + EscapeSql(strCompID) + "'    AND  STATUS_DT  >= '" + EscapeSql(strArrDt) + "' AND STATUS_DT  <= '" + EscapeSql(strArrDt) + "' ";
                if (N6Ind == 1)
                    strSql += " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                else
                    strSql += " AND STATUS_IND IN ('A', 'M','B','R','V') ";
                strSql += "AND IN_OUT_IND IN (' ', 'I')  ";
                if (vT1_IND == 1)
                    strSql += " AND (W_IND IS NULL) ";
                else
                    strSql += " AND (W_IND IS NULL OR W_IND = 2) ";
                
                // This is the same type filter as the general path's no-connect-id case, so for
                // indicators 4 and 5 rooms of other types in the registration block are counted
                // too.
                if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
                {
                    strSql = strSql + " AND (ROOM_TY_ID='" + EscapeSql(strRmType) + "' OR ROOM_TY_ID IN (SELECT DISTINCT ROOM_TY_ID FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID='" + EscapeSql(strCompID) + "' AND STATUS_IND='V' AND TRN_IND=" + TrnId + " AND REG_BLOCK_NO='" + EscapeSql(RegBlockNo) + "')) ";
                }
                else
                    strSql = strSql + " AND ROOM_TY_ID='" + EscapeSql(strRmType) + "' ";
                // Grouping by STATUS_DT over a single day yields at most one row.
                strSql += "GROUP BY STATUS_DT ORDER BY STATUS_DT ";
                string strResult = await objUtil.wsGetStringValAsync(strSql, connection);
                string strRooms = strResult;
                strVal = strRooms;
                // An empty result leaves intRooms at 0; otherwise the text is parsed as a 16-bit
                // integer.
                if (strVal != "")
                    intRooms = Convert.ToInt16(strVal);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is the full text of
                // the original, stack trace included. The original type is lost, and the original
                // is not set as InnerException.
                throw new Exception(ex.ToString());
            }

            return intRooms;
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside its quoted T-SQL literal, so a'b
        /// becomes a''b. A null value is returned as null.
        /// </summary>
        private static string EscapeSql(string strValue)
        {
            return strValue == null ? null : strValue.Replace("'", "''");
        }
    }
}
