/*
 * Works out day-by-day free room counts for a channel room type, using the hotel's room positions,
 * room blocks and room type totals, and posts XML over HTTP. FnGetRmPosForGDSAsync_NEW walks each
 * day of a stay and builds one SQL query per day, passing text values through fnSqlText. On the
 * block path it calls fnGetBookedRoomsAsync_NEW on the same connection to cap block counts. The
 * booked-room, flag and count helpers each read one scalar and wrap or swallow errors in their own
 * way. The HTTP methods report status through the shared wHttpRespCode and wHttpRespMessage
 * fields, which each call overwrites, so callers read them right after a call.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Data.SqlClient;
using CommonFunction;
using System.Net.Http;
using System.Text;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        /// <summary>
        /// Returns rows of STATUS_DT (yyyy/MM/dd), ROOM_TY_ID and ROOMS for each day and room type.
        /// On the hotel path ROOMS is total rooms plus the overbooking allowance minus rooms
        /// counted in FO_ROOM_POS. On the agent path (TrvAgentInd 1) ROOMS is the rooms held in the
        /// agent's block, capped by the hotel's free rooms for block types 3 and 4. Every query
        /// runs on the passed connection.
        /// </summary>
        private DataTable FnGetRmPosForGDSAsync_NEW(string strCompID, string strArrDt, string strDeptDt, string strRmType,
            clsDbUtil objUtil, int TrnId, string RegBlockNo, string GdsCode, int N6Ind, int intConnectInd, int TrvAgentInd, 
            int vT1_IND, int IsAddOvrBook,int ResSts,string RoomNum,
            SqlConnection connection)
        {
            DataTable dt = new DataTable();
            string strsql = "";
            int NoofDays = 0;
            int NoofAvlRm = 0;
            int wvRoomTypeCnt = 0;
            DataTable dAvlRmData = new DataTable();
            // The columns are untyped and filled with strings, so callers must parse ROOMS back to
            // a number.
            dAvlRmData.Columns.Add("STATUS_DT");
            dAvlRmData.Columns.Add("ROOM_TY_ID");
            dAvlRmData.Columns.Add("ROOMS");
            // Both dates are parsed with Convert.ToDateTime. A departure before arrival gives a
            // negative ts.Days, which makes NoofDays negative, and the loop then adds no rows.
            DateTime Arrdt = Convert.ToDateTime(strArrDt);
            DateTime Deptdt = Convert.ToDateTime(strDeptDt);            
            TimeSpan ts = Deptdt.Subtract(Arrdt);            
            object wvROC = null;
            string wRmBlkNo = "1";
            string wTrvAgentId;
            string wRmBlkTy = null;
            string wPosRmBlkNo = "1";
            string wMktCode = "DRANOVIA";
            DataRow dr;
            NoofAvlRm = 0;

            // A same-day stay counts as one night. Because the loop below is inclusive, arrival D
            // and departure D+2 give days D, D+1 and D+2, and a same-day stay gives D and D+1.
            if (ts.Days == 0)
                NoofDays = 1;
            else
                NoofDays = ts.Days;
            wTrvAgentId = "STH";
            if (GdsCode.Trim() == "SNX") wMktCode = "SYNXIS";
            int wvRoomTypeRegBlockCnt = 0, wvOccupiedRmCnt = 0;
            DataTable wvRm1;
            int wvRmCount = 0, wvROverBook = 0, wvBookedRmCnt = 0;
            decimal wRoc;
            DataTable wvRoomTypeCodeCtrl;

            // For connect indicators 4 and 5 with a registration block, the room's CONNECT_ID is
            // read once, before the day loop. A value above zero widens the position query to
            // every room type sharing that id and drives the fallback rows on days with no
            // positions. Otherwise the value stays 0. The result must convert to Int16.
            if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
            {
                if (RoomNum != "")
                {
                    strsql = "SELECT ISNULL(CONNECT_ID,0) AS CONNECTID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID ='" + fnSqlText(strCompID) + "' AND ROOM_NO='" + fnSqlText(RoomNum) + "'";
                    wvRoomTypeRegBlockCnt = Convert.ToInt16(objUtil.wsGetStringValAsync_NEW(strsql, connection));
                }
            }

            for (var i = 0; i <= NoofDays; i++)
            {
                // strArrDt now holds the current day in the same yyyy/MM/dd shape that CONVERT
                // style 111 gives STATUS_DT. It feeds the day bounds of each query and the
                // booked-room call.
                strArrDt = Arrdt.ToString("yyyy/MM/dd");
                if (TrvAgentInd == 1)
                {
                    // The agent is matched by name prefix, either the channel code or the market
                    // name. The market name is SYNXIS for SNX and DRANOVIA otherwise.
                    strsql = " SELECT TRV_AGENT_ID FROM FO_TRV_AGENT (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND (TRV_AGENT_NM LIKE '" + fnSqlText(GdsCode.Trim()) + "%' OR TRV_AGENT_NM LIKE '" + wMktCode + "%') AND PARTY_TY_ID='C'";
                    // The agent id is looked up again on each day of the loop, before the block
                    // lookup that depends on it.
                    wTrvAgentId = objUtil.wsGetStringValAsync_NEW(strsql, connection);

                    strsql = "Select Rm_Blk_No From Fo_Rm_Blk (NOLOCK) Where Company_Id= '" + fnSqlText(strCompID) + "' And Room_Ty_Id   = '" + fnSqlText(strRmType) + "'"
                             + "  And Trv_Agent_Id = '" + fnSqlText(wTrvAgentId) + "' And Status_Ind   = 1 "
                             + " And ('" + strArrDt + "'>= Fr_Dt  And '" + strArrDt + "' <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                    // The block query is ordered by block number. An empty result leaves wRmBlkNo
                    // empty, and the check below then skips the day, so the agent path adds no row
                    // for a day that no active block covers.
                    wRmBlkNo = objUtil.wsGetStringValAsync_NEW(strsql, connection);

                    if (wRmBlkNo != "")
                    {
                        strsql = "Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk (NOLOCK) Where Company_Id= '" + fnSqlText(strCompID) + "' And Room_Ty_Id   = '" + fnSqlText(strRmType) + "' "
                                 + " And Trv_Agent_Id = '" + fnSqlText(wTrvAgentId) + "' And Status_Ind   = 1 And Rm_Blk_No   = " + wRmBlkNo
                                 + "  And ('" + strArrDt + "'>= Fr_Dt  And '" + strArrDt + "' <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";

                        // wPosRmBlkNo and wRmBlkTy change only when this returns rows. Otherwise
                        // they keep the previous day's values, or 1 and null on the first day.
                        wvRm1 = objUtil.wsGetDataTableAsync_NEW(strsql, connection);
                        if (wvRm1.Rows.Count > 0)
                        {
                            wPosRmBlkNo = wvRm1.Rows[0]["Rm_Blk_No"].ToString().Trim();
                            wRmBlkTy = wvRm1.Rows[0]["Blk_Type"].ToString().Trim();
                        }


                        // Sums ROOM for the one day, the block and the requested type, leaving out
                        // TRN_TYPE 9. The grouping gives at most one row per day and type.
                        strsql = " Select CONVERT(VARCHAR,STATUS_DT,111) AS STATUS_DT,ROOM_TY_ID,SUM(ROOM) AS ROOMS  "
                               + "From Fo_Rm_Blk_Pos (NOLOCK)  Where  Company_Id     = '" + fnSqlText(strCompID) + "'  And Room_Ty_Id = '" + fnSqlText(strRmType) + "'"
                               + "  And Rm_Blk_No  = " + wPosRmBlkNo
                               + "   And ( Status_Dt  >= '" + strArrDt + "'  And   Status_Dt  <= '" + strArrDt + "') AND TRN_TYPE !=9 ";

                        strsql += " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";
                    }
                    else
                    {
                    }
                }
                else
                {
                    // Hotel path. The status, IN_OUT_IND and W_IND filters here match the ones in
                    // fnGetBookedRooms and its variants, so both counts read the same rows.
                    strsql = "SELECT CONVERT(VARCHAR,STATUS_DT,111) AS STATUS_DT,ROOM_TY_ID,  SUM(ROOMS) AS ROOMS "
                           + "FROM FO_ROOM_POS (NOLOCK) "
                           + "WHERE COMPANY_ID  = '" + fnSqlText(strCompID) + "'    "
                           + "AND  STATUS_DT  >= '" + strArrDt + "' "
                           + "AND STATUS_DT  <= '" + strArrDt + "' ";

                    // With N6Ind set to 1, R rows count only when their A_IND is 1; otherwise
                    // every R row counts.
                    if (N6Ind == 1)
                        strsql += " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                    else
                        strsql += " AND STATUS_IND IN ('A', 'M','B','R','V') ";

                    strsql += "AND IN_OUT_IND IN (' ', 'I')  ";

                    // With vT1_IND set to 1, rows whose W_IND is 2 are left out of the count.
                    if (vT1_IND == 1)
                        strsql += " AND (W_IND IS NULL) ";
                    else
                        strsql += " AND (W_IND IS NULL OR W_IND = 2) ";

                    // The room type filter takes one of three forms: the types sharing the room's
                    // CONNECT_ID; the requested type plus the types with V rows for this
                    // transaction and registration block; or the requested type alone. The first
                    // two forms can return rows for several types.
                    if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
                    {
                        if (wvRoomTypeRegBlockCnt > 0)
                        {
                            strsql += " AND ROOM_TY_ID IN (SELECT ROOM_TY_ID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND CONNECT_ID=" + wvRoomTypeRegBlockCnt + ") ";
                        }
                        else
                        {
                            strsql += " AND (ROOM_TY_ID='" + fnSqlText(strRmType) + "' OR ROOM_TY_ID IN (SELECT DISTINCT ROOM_TY_ID FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND STATUS_IND='V' AND TRN_IND=" + TrnId + " AND REG_BLOCK_NO='" + fnSqlText(RegBlockNo) + "')) ";
                        }
                    }
                    else
                        strsql += " AND ROOM_TY_ID='" + fnSqlText(strRmType) + "' ";

                    strsql += "GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                }//End TravelAgent

                // This check is always true on the hotel path, because wRmBlkNo keeps its initial
                // 1 there. On the agent path it is false when no block covers the day, and then
                // nothing is added for that day.
                if (wRmBlkNo != "")
                {
                    dt = new DataTable();
                    dt = objUtil.wsGetDataTableAsync_NEW(strsql, connection);
                    if (dt.Rows.Count > 0)
                    {
                        dr = null;

                        wvRmCount = 0;
                        NoofAvlRm = 0;
                        // Each position row becomes one output row, and NoofAvlRm is recomputed
                        // for it.
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            wvROverBook = 0;
                            // Total rooms are read for each row's own room type, since the connect
                            // filter can bring in rows of other types. Only room types whose A_IND
                            // is null count; a missing type gives an empty value and the conversion
                            // throws.
                            strsql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND ROOM_TY_ID='" + fnSqlText(dt.Rows[j]["ROOM_TY_ID"].ToString().Trim()) + "' AND A_IND IS NULL";
                            wvRoomTypeCnt = Convert.ToInt16(objUtil.wsGetStringValAsync_NEW(strsql, connection));
                            dr = dAvlRmData.NewRow();
                            dr["STATUS_DT"] = dt.Rows[j]["STATUS_DT"].ToString().Trim();
                            dr["ROOM_TY_ID"] = dt.Rows[j]["ROOM_TY_ID"].ToString().Trim();
                            // ROOMS comes back from the query as a value that is parsed through
                            // its text form, so a null sum would fail here.
                            wvRmCount = Convert.ToInt32(dt.Rows[j]["ROOMS"].ToString().Trim());
                            // Overbooking applies only on the hotel path. The allowance is
                            // TOT_ROOMS times OVER_BOOK_PER percent, rounded down: 40 rooms at 10
                            // gives 4, and 25 rooms at 10 gives floor(2.5) = 2.
                            if (IsAddOvrBook == 1 && TrvAgentInd == 0)
                            {
                                strsql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID.Trim()) + "' AND A_IND IS NULL AND ROOM_TY_ID='" + fnSqlText(dt.Rows[j]["ROOM_TY_ID"].ToString().Trim()) + "'";
                                wvROC = objUtil.wsGetStringValAsync_NEW(strsql, connection);
                                wRoc = Convert.ToDecimal(wvROC);
                                wvROverBook = Convert.ToInt16(Math.Floor(wvRoomTypeCnt * (wRoc / 100)));
                            }

                            if (TrvAgentInd == 1)
                            {
                                // For block types 3 and 4, the block count is capped by the
                                // hotel's free rooms. Example: the block holds 10, TOT_ROOMS is 40
                                // and 35 are booked, so 40 - 35 = 5 and 5 is written. With 20
                                // booked, 20 free exceeds 10, so 10 is written. The booked count
                                // is for strRmType, while wvRoomTypeCnt is for the row's type.
                                if (wRmBlkTy == "3" || wRmBlkTy == "4")
                                {
                                    wvBookedRmCnt = fnGetBookedRoomsAsync_NEW(strCompID, strRmType, objUtil, vT1_IND, strArrDt, N6Ind, intConnectInd, RegBlockNo, TrnId, connection);
                                    wvOccupiedRmCnt = wvRoomTypeCnt - wvBookedRmCnt;
                                    if (wvOccupiedRmCnt > wvRmCount)
                                        NoofAvlRm = wvRmCount;
                                    else
                                        NoofAvlRm = wvOccupiedRmCnt;
                                }
                                else
                                {
                                    NoofAvlRm = wvRmCount;
                                }
                            }// ENd of TrvAgent
                            else
                                NoofAvlRm = wvRoomTypeCnt + wvROverBook - wvRmCount;

                            dr["ROOMS"] = NoofAvlRm.ToString();
                            dAvlRmData.Rows.Add(dr);
                        }
                    }
                    else
                    {
                        // No position rows for the day means nothing is counted as booked, so full
                        // capacity is written. That is one row per room type sharing the connect
                        // id, or else one row for the requested type. The agent path writes 0 here
                        // instead.
                        if (wvRoomTypeRegBlockCnt > 0)
                        {
                            strsql = "SELECT ROOM_TY_ID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND CONNECT_ID=" + wvRoomTypeRegBlockCnt + " ";
                            wvRoomTypeCodeCtrl = objUtil.wsGetDataTableAsync_NEW(strsql, connection);
                            if (wvRoomTypeCodeCtrl.Rows.Count > 0)
                            {
                                for (int a = 0; a < wvRoomTypeCodeCtrl.Rows.Count; a++)
                                {
                                    dr = null;
                                    // The connected room type is held in a local, so later days
                                    // of the loop still use the requested strRmType.
                                    string strConnRmType = wvRoomTypeCodeCtrl.Rows[a]["ROOM_TY_ID"].ToString().Trim();

                                    strsql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND ROOM_TY_ID='" + fnSqlText(strConnRmType) + "' AND A_IND IS NULL";
                                    wvRoomTypeCnt = Convert.ToInt16(objUtil.wsGetStringValAsync_NEW(strsql, connection));

                                    NoofAvlRm = 0;

                                    dr = dAvlRmData.NewRow();
                                    dr["STATUS_DT"] = Arrdt.ToString("yyyy/MM/dd"); ;
                                    dr["ROOM_TY_ID"] = strConnRmType;

                                    if (IsAddOvrBook == 1 && TrvAgentInd == 0)
                                    {
                                        strsql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID.Trim()) + "' AND A_IND IS NULL AND ROOM_TY_ID='" + fnSqlText(strConnRmType) + "'";
                                        wvROC = objUtil.wsGetStringValAsync_NEW(strsql, connection);
                                        wRoc = Convert.ToDecimal(wvROC);
                                        wvROverBook = Convert.ToInt16(Math.Floor(wvRoomTypeCnt * (wRoc / 100)));
                                    }

                                    // wvROverBook is not reset in this branch. It is still 0 when
                                    // IsAddOvrBook is not 1, because it is only set in the
                                    // overbooking blocks or reset at the top of the row loop.
                                    if (TrvAgentInd == 1)
                                        NoofAvlRm = 0;
                                    else
                                        NoofAvlRm = wvRoomTypeCnt + wvROverBook;

                                    dr["ROOMS"] = NoofAvlRm.ToString();
                                    dAvlRmData.Rows.Add(dr);
                                }
                            }
                        }
                        else
                        {
                            dr = null;
                            strsql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND ROOM_TY_ID='" + fnSqlText(strRmType) + "' AND A_IND IS NULL";
                            wvRoomTypeCnt = Convert.ToInt16(objUtil.wsGetStringValAsync_NEW(strsql, connection));

                            NoofAvlRm = 0;

                            dr = dAvlRmData.NewRow();
                            dr["STATUS_DT"] = Arrdt.ToString("yyyy/MM/dd"); ;
                            dr["ROOM_TY_ID"] = strRmType;

                            if (IsAddOvrBook == 1 && TrvAgentInd == 0)
                            {
                                strsql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID.Trim()) + "' AND A_IND IS NULL AND ROOM_TY_ID='" + fnSqlText(strRmType) + "'";
                                wvROC = objUtil.wsGetStringValAsync_NEW(strsql, connection);
                                wRoc = Convert.ToDecimal(wvROC);
                                wvROverBook = Convert.ToInt16(Math.Floor(wvRoomTypeCnt * (wRoc / 100)));
                            }

                            if (TrvAgentInd == 1)
                                NoofAvlRm = 0;
                            else
                                NoofAvlRm = wvRoomTypeCnt + wvROverBook;


                            dr["ROOMS"] = NoofAvlRm.ToString();
                            dAvlRmData.Rows.Add(dr);
                        }
                    }
                } // End Rm Blk No = ""
                // Arrdt moves forward after each day, which drives both the next strArrDt and the
                // STATUS_DT of the fallback rows.
                Arrdt = Arrdt.AddDays(1);
            }
            // The table can be empty, for example on the agent path when no block covers any day.
            return dAvlRmData;
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// A'B becomes A''B. Null becomes an empty string, and no other character is changed.
        /// </summary>
        private static string fnSqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads TOT_ROOMS through wsGetVal rather than a passed connection. Any failure, including
        /// a result that will not convert to Int16, is rethrown as a plain Exception whose message
        /// is the full ex.ToString(). The original exception type is lost, but its text and stack
        /// are kept.
        /// </summary>
        private int fnGetMstRoomCount(string strCompID, string RmType, clsDbUtil objUtil)
        {
            int wvRoomCnt = 0;
            string strsql = "";
            try
            {
                strsql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND ROOM_TY_ID='" + fnSqlText(RmType) + "' AND A_IND IS NULL";
                wvRoomCnt = Convert.ToInt16(objUtil.wsGetVal(strsql));
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return wvRoomCnt;
        }

        /// <summary>
        /// Sums the booked rooms of one day for the requested type, using the same filters as the
        /// hotel path of FnGetRmPosForGDSAsync_NEW, but without the CONNECT_ID form of the room
        /// type filter. strArrDt serves as both bounds, so only that day is read.
        /// </summary>
        public int fnGetBookedRooms(string strCompID, string strRmType, clsDbUtil objUtil, int vT1_IND, string strArrDt, int N6Ind, int intConnectInd, string RegBlockNo, int TrnId)
        {
            int wvRooms = 0;
            try
            {
                string rmpos_stsql = "SELECT ISNULL(SUM(ROOMS),0) AS ROOMS "
                                       + "FROM FO_ROOM_POS (NOLOCK) "
                                       + "WHERE COMPANY_ID  = '" + fnSqlText(strCompID) + "'    "
                                       + "AND  STATUS_DT  >= '" + fnSqlText(strArrDt) + "' "
                                       + "AND STATUS_DT  <= '" + fnSqlText(strArrDt) + "' ";

                if (N6Ind == 1)
                    rmpos_stsql += " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                else
                    rmpos_stsql += " AND STATUS_IND IN ('A', 'M','B','R','V') ";

                rmpos_stsql += "AND IN_OUT_IND IN (' ', 'I')  ";

                if (vT1_IND == 1)
                    rmpos_stsql += " AND (W_IND IS NULL) ";
                else
                    rmpos_stsql += " AND (W_IND IS NULL OR W_IND = 2) ";

                if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
                {
                    rmpos_stsql += " AND (ROOM_TY_ID='" + fnSqlText(strRmType) + "' OR ROOM_TY_ID IN (SELECT DISTINCT ROOM_TY_ID FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND STATUS_IND='V' AND TRN_IND=" + TrnId + " AND REG_BLOCK_NO='" + fnSqlText(RegBlockNo) + "')) ";
                }
                else
                    rmpos_stsql += " AND ROOM_TY_ID='" + fnSqlText(strRmType) + "' ";

                // Because of GROUP BY, a day with no matching rows returns no row at all, so the
                // ISNULL never applies. If the call then returns an empty string, the check below
                // keeps the result at 0.
                rmpos_stsql += "GROUP BY STATUS_DT ORDER BY STATUS_DT ";

                string rmposval = objUtil.wsGetVal(rmpos_stsql);
                if (rmposval != "") wvRooms = Convert.ToInt16(rmposval);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return wvRooms;
        }

        /// <summary>
        /// Runs the same query as fnGetBookedRooms through wsGetStringValAsync_NEW on the caller's
        /// connection. FnGetRmPosForGDSAsync_NEW calls it for block types 3 and 4, with the current
        /// day in strArrDt.
        /// </summary>
        public int fnGetBookedRoomsAsync_NEW(string strCompID, string strRmType, clsDbUtil objUtil, int vT1_IND, string strArrDt,
                                                       int N6Ind, int intConnectInd, string RegBlockNo, int TrnId, SqlConnection connection)
        {
            int wvRooms = 0;

            try
            {
                string rmpos_stsql = "SELECT ISNULL(SUM(ROOMS),0) AS ROOMS "
                                       + "FROM FO_ROOM_POS (NOLOCK) "
                                       + "WHERE COMPANY_ID  = '" + fnSqlText(strCompID) + "'    "
                                       + "AND  STATUS_DT  >= '" + fnSqlText(strArrDt) + "' "
                                       + "AND STATUS_DT  <= '" + fnSqlText(strArrDt) + "' ";

                if (N6Ind == 1)
                    rmpos_stsql += " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                else
                    rmpos_stsql += " AND STATUS_IND IN ('A', 'M','B','R','V') ";

                rmpos_stsql += "AND IN_OUT_IND IN (' ', 'I')  ";

                if (vT1_IND == 1)
                    rmpos_stsql += " AND (W_IND IS NULL) ";
                else
                    rmpos_stsql += " AND (W_IND IS NULL OR W_IND = 2) ";

                if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
                {
                    rmpos_stsql += " AND (ROOM_TY_ID='" + fnSqlText(strRmType) + "' OR ROOM_TY_ID IN (SELECT DISTINCT ROOM_TY_ID FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND STATUS_IND='V' AND TRN_IND=" + TrnId + " AND REG_BLOCK_NO='" + fnSqlText(RegBlockNo) + "')) ";
                }
                else
                    rmpos_stsql += " AND ROOM_TY_ID='" + fnSqlText(strRmType) + "' ";

                rmpos_stsql += "GROUP BY STATUS_DT ORDER BY STATUS_DT ";

                string rmposval = objUtil.wsGetStringValAsync_NEW(rmpos_stsql, connection);
                if (rmposval != "") wvRooms = Convert.ToInt16(rmposval);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return wvRooms;
        }

        /// <summary>
        /// A parameterized form of the booked-room count that runs inside the caller's transaction,
        /// so it sees rows that transaction has written and not yet committed. Null text inputs are
        /// sent as empty strings.
        /// </summary>
        public int fnGetBookedRoomsTrans(string strCompID, string strRmType, SqlCommand sCmd, int vT1_IND, string strArrDt,
                                                        int N6Ind, int intConnectInd, string RegBlockNo, int TrnId)
        {
            int wvRooms = 0;
            string rmposval = "";
            try
            {
                string rmpos_stsql = "SELECT ISNULL(SUM(ROOMS),0) AS ROOMS "
                                       + "FROM FO_ROOM_POS (NOLOCK) "
                                       + "WHERE COMPANY_ID  = @CompId    "
                                       + "AND  STATUS_DT  >= @ArrDt "
                                       + "AND STATUS_DT  <= @ArrDt ";

                if (N6Ind == 1)
                    rmpos_stsql += " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                else
                    rmpos_stsql += " AND STATUS_IND IN ('A', 'M','B','R','V') ";

                rmpos_stsql += "AND IN_OUT_IND IN (' ', 'I')  ";

                if (vT1_IND == 1)
                    rmpos_stsql += " AND (W_IND IS NULL) ";
                else
                    rmpos_stsql += " AND (W_IND IS NULL OR W_IND = 2) ";

                if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
                {
                    rmpos_stsql += " AND (ROOM_TY_ID=@RmType OR ROOM_TY_ID IN (SELECT DISTINCT ROOM_TY_ID FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID=@CompId AND STATUS_IND='V' AND TRN_IND=@TrnId AND REG_BLOCK_NO=@RegBlockNo)) ";
                }
                else
                    rmpos_stsql += " AND ROOM_TY_ID=@RmType ";

                rmpos_stsql += "GROUP BY STATUS_DT ORDER BY STATUS_DT ";
                // The new command borrows the connection, transaction and timeout of sCmd. ADO.NET
                // refuses to run a command on a connection with an open transaction unless that
                // transaction is set on the command.
                using (SqlCommand cmd = new SqlCommand(rmpos_stsql, sCmd.Connection, sCmd.Transaction))
                {
                    cmd.CommandTimeout = sCmd.CommandTimeout;
                    cmd.Parameters.AddWithValue("@CompId", strCompID ?? "");
                    cmd.Parameters.AddWithValue("@ArrDt", strArrDt ?? "");
                    cmd.Parameters.AddWithValue("@RmType", strRmType ?? "");
                    cmd.Parameters.AddWithValue("@TrnId", TrnId);
                    cmd.Parameters.AddWithValue("@RegBlockNo", RegBlockNo ?? "");
                    // ExecuteScalar returns null when GROUP BY yields no row, and Convert.ToString
                    // turns that into an empty string, so the check below leaves the result at 0.
                    rmposval = Convert.ToString(cmd.ExecuteScalar());
                }
                if (rmposval != "") wvRooms = Convert.ToInt16(rmposval);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return wvRooms;
        }
        /// <summary>
        /// The query only matches rows with A_IND 1 for method RI, so a successful read gives 1.
        /// Any exception, such as a result that will not convert, is swallowed and gives 0.
        /// </summary>
        public int fnCheckAvailInv(string strCompID, string HotelCd, string ChmgrId, clsDbUtil objUtil)
        {
            int wvAInd = 0;
            try
            {
                string strSql = "SELECT ISNULL(A_IND,0) AS A_IND FROM YYINTM0102 (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND INT_HOTEL_ID='" + fnSqlText(HotelCd) + "' AND CM_ID='" + fnSqlText(ChmgrId) + "'  AND I_METH='RI' AND A_IND=1";
                wvAInd = Convert.ToInt16(objUtil.wsGetVal(strSql));
            }
            catch (Exception)
            {
                wvAInd = 0;
            }
            return wvAInd;
        }

        /// <summary>
        /// Unlike fnCheckAvailInv, the RT row is read without an A_IND filter, so the stored A_IND
        /// is returned, or 0 when it is null. Errors also give 0.
        /// </summary>
        public int fnCheckAvailRateMsg(string strCompID, string HotelCd, string ChmgrId, clsDbUtil objUtil)
        {
            int wvAInd = 0;
            try
            {
                string strSql = "SELECT ISNULL(A_IND,0) AS A_IND FROM YYINTM0102 (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(strCompID) + "' AND INT_HOTEL_ID='" + fnSqlText(HotelCd) + "' AND CM_ID='" + fnSqlText(ChmgrId) + "'  AND I_METH='RT'";
                wvAInd = Convert.ToInt16(objUtil.wsGetVal(strSql));
            }
            catch (Exception)
            {
                wvAInd = 0;
            }
            return wvAInd;
        }
        /// <summary>
        /// Writes Logerrors to LogFile\ChmgrLogFile.txt under the application base directory,
        /// creating the folder and the file when they are missing.
        /// </summary>
        public void fnCreateTextFile_2(string Logerrors)
        {

            string pth = AppDomain.CurrentDomain.BaseDirectory + @"\LogFile";
            string file_path = AppDomain.CurrentDomain.BaseDirectory + @"\LogFile\ChmgrLogFile.txt";

            try
            {
                try
                {
                    if (!Directory.Exists(pth))
                    {
                        Directory.CreateDirectory(pth);
                    }
                    if (!File.Exists(file_path))
                    {
                        // For a new file, the header is the file's last-write time, read just
                        // after File.CreateText made the file, then the file path, then the text
                        // followed by a newline.
                        using (StreamWriter sw = File.CreateText(file_path))
                        {
                            sw.WriteLine(File.GetLastWriteTime(file_path) + Environment.NewLine + file_path + Environment.NewLine + Logerrors);
                        }
                    }
                    else
                    {
                        // The stamp is the current time. No newline is added after the text.
                        File.AppendAllText(file_path, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                    }

                }
                catch (Exception ex)
                {
                    // Failures are rethrown as a plain Exception that carries the message and
                    // stack trace, so logging errors reach the caller.
                    throw new Exception(ex.Message + ex.StackTrace);
                }

            }
            finally
            {

            }

        }

        /// <summary>
        /// Posts wParam as UTF-8 XML and returns the body only for HTTP 200; every other outcome
        /// returns an empty string. Callers tell outcomes apart through wHttpRespCode and
        /// wHttpRespMessage, which every path sets unless an exception other than WebException
        /// escapes.
        /// </summary>
        public string wHttpPost(string wURL, string wParam)
        {
            try
            {
                // These ServicePointManager settings are process-wide, so they also apply to later
                // HttpWebRequest calls in the same application domain. The callback accepts a
                // certificate only when there are no policy errors.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(wURL);
                wr.KeepAlive = false;
                wr.Method = "POST";
                wr.ContentType = "application/xml";
                wr.MediaType = "application/xml";
                wr.Accept = "application/xml";
                try
                {
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(wParam);
                    Stream stream = null;
                    wr.ContentLength = bytes.Length;
                    stream = wr.GetRequestStream();
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                    HttpWebResponse response = (HttpWebResponse)wr.GetResponse();

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream responseStream = response.GetResponseStream();
                        StreamReader streamReader = new StreamReader(responseStream);
                        string value = streamReader.ReadToEnd();
                        streamReader.Close();
                        // GetHashCode on the HttpStatusCode enum gives its numeric value, so
                        // wHttpRespCode becomes "200" and wHttpRespMessage the enum name "OK".
                        wHttpRespCode = response.StatusCode.GetHashCode().ToString();
                        wHttpRespMessage = response.StatusCode.ToString();
                        response.Close();
                        return value;
                    }
                    else
                    {
                        // GetResponse throws a WebException for error statuses, so this branch
                        // only sees non-200 statuses that did not throw. For example, 202 gives
                        // "202", "Accepted" and an empty return.
                        wHttpRespCode = response.StatusCode.GetHashCode().ToString();
                        wHttpRespMessage = response.StatusCode.ToString();

                        response.Close();

                        return "";
                    }
                }
                catch (System.Net.WebException ex)
                {
                    // GetBaseException returns the innermost exception, so a match here means the
                    // WebException had no inner cause. When there is an error response its code is
                    // kept, for example "404" and "NotFound". Without a response the code is "999"
                    // and single quotes are removed from the message.
                    if (ex.GetBaseException().GetType().Name == "WebException")
                    {											  
						if (ex.Response != null)
                        {
                            wHttpRespCode = ((System.Net.HttpWebResponse)ex.Response).StatusCode.GetHashCode().ToString();
                            wHttpRespMessage = ((System.Net.HttpWebResponse)ex.Response).StatusCode.ToString();
                        }
                        else
                        {
                            wHttpRespCode = "999";
                            wHttpRespMessage = ex.Message.Replace("'", "").ToString();
                        }
                        
                        return "";
                    }
                    else
                    {
                        // When the WebException has an inner cause, the code is "999" and the
                        // message is kept without removing quotes.
                        wHttpRespCode = "999";                        
                        wHttpRespMessage = ex.Message.ToString();
                        return "";                        
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                // Catches a WebException raised outside the inner block. Any other exception type
                // propagates to the caller.
                wHttpRespCode = "999";
                wHttpRespMessage = ex.Message.ToString();
            }
            return "";
        }

        /// <summary>
        /// Returns the body for every status code, error statuses included, so callers must check
        /// wHttpRespCode. A new HttpClient is created and disposed on each call. A transport
        /// failure throws and leaves both status fields unchanged.
        /// </summary>
        public async Task<string> SendPostRequestAsync(string wURL, string wParam)
        {                    
             using (var httpClient = new HttpClient())
            {
                var content = new StringContent(wParam, Encoding.UTF8, "application/xml");
                using (var response = await httpClient.PostAsync(wURL, content))
                {
                    var wResult = await response.Content.ReadAsStringAsync();
                    wHttpRespCode = response.StatusCode.GetHashCode().ToString();
                    wHttpRespMessage = response.StatusCode.ToString();
                    return wResult;
                }
            }
        }


        
        /// <summary>
        /// Encodes wParam as ASCII, so any character outside ASCII is sent as '?' and ContentLength
        /// equals the string length. Only a WebException sets wHttpRespCode to "999" and sets
        /// wHttpRespMessage. Success and non-200 responses leave both fields as they were, so
        /// values from an earlier call can remain.
        /// </summary>
        public string wHttpPostFENDAVEX(string wURL, string wParam)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(wURL);

                byte[] bytes;
                bytes = System.Text.Encoding.ASCII.GetBytes(wParam);
                httpRequest.ContentType = "text/xml; encoding='utf-8'";
                httpRequest.ContentLength = bytes.Length;
                httpRequest.Method = "POST";


                Stream requestStream = httpRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();

                HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Stream responseStream = response.GetResponseStream();
                    string responseStr = new StreamReader(responseStream).ReadToEnd();
                    response.Close();
                    return responseStr;
                }
                response.Close();
                return "";
            }
            catch (System.Net.WebException ex)
            {
                wHttpRespCode = "999";
                wHttpRespMessage = ex.Message.ToString();
            }
            return "";
        }
    }
}
