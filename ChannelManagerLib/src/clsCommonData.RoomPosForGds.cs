/*
 * Builds a per-day room availability table with the columns STATUS_DT, ROOM_TY_ID and ROOMS for
 * one room type over an arrival-to-departure range. Both methods walk the dates one at a time. For
 * each date they either read a travel agent's allotment from a room block in Fo_Rm_Blk and
 * Fo_Rm_Blk_Pos, or sum occupied rooms from FO_ROOM_POS filtered by company control flags. They
 * then turn that count into availability using fnGetMstRoomCount, an overbooking percentage and,
 * for block types 3 and 4, fnGetBookedRooms. FnGetRmPosForDranovia_NotUsed reads the control flags
 * itself, while FnGetRmPosForGDS takes them as arguments and can also widen the search to room
 * types that share a room's CONNECT_ID.
 */
using System;
using CommonFunction;

namespace ChannelManagerLib
{

    public partial class clsCommonData
    {

        /// <summary>
        /// Doubles every single quote so the value can be placed inside a quoted T-SQL literal. For
        /// example, a'b becomes a''b. A null input returns null, and concatenating null into the
        /// SQL string adds nothing, so that literal becomes ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads its control flags from FO_CONTROL and YYINTM0105 for strCompID, then fills the
        /// result table one date at a time. In agent mode the agent is found by an exact
        /// TRV_AGENT_NM match on the trimmed GdsCode.
        /// </summary>
        private System.Data.DataTable FnGetRmPosForDranovia_NotUsed(string strCompID, string strArrDt, string strDeptDt, string strRmType, clsDbUtil objUtil, int TrnId, string RegBlockNo, String GdsCode)
        {
            System.Data.DataTable objDataTable = new System.Data.DataTable();
            string strSQL = "";
            int intLoop = 0;
            int strOverBookRm = 0;
            // The result columns are added without a type, so they are strings. ROOMS carries the
            // computed availability as text, for example "7".
            System.Data.DataTable dtRmPOs = new System.Data.DataTable();
            dtRmPOs.Columns.Add("STATUS_DT");
            dtRmPOs.Columns.Add("ROOM_TY_ID");
            dtRmPOs.Columns.Add("ROOMS");

            // Convert.ToDateTime parses with the current culture and throws a FormatException for
            // text it cannot parse, so both dates must be in a parseable form before this call.
            System.DateTime dtArrDt = System.Convert.ToDateTime(strArrDt);
            System.DateTime dtDeptDt = System.Convert.ToDateTime(strDeptDt);

            System.TimeSpan oDiff = dtDeptDt.Subtract(dtArrDt);
            // A zero-day span is treated as one day, so a same-day range still gets rows.
            if (oDiff.Days == 0)
                intLoop = 1;
            else
                intLoop = oDiff.Days;

            // The "1" start value keeps the check before the query run true on the non-agent path,
            // which never reassigns it. Only the agent path can set it to "" and skip a date.
            string strRmBlkNo = "1";
            // Declared outside the date loop, so a block type read on one day stays in effect on
            // later days whose block lookup returns no rows.
            string strBlkType = "";
            int intTrvAgentInd = 0;
            // These company flags are read once per call. Convert.ToInt16 throws if wsGetVal
            // returns text that is not a number or is outside the Int16 range.
            strSQL = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID = '" + EscapeSqlLiteral(strCompID) + "'";
            int N6Ind = Convert.ToInt16(objUtil.wsGetVal(strSQL));
            strSQL = "SELECT ISNULL(T1_IND,0) AS T1_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID = '" + EscapeSqlLiteral(strCompID) + "'";
            int vT1_IND = Convert.ToInt16(objUtil.wsGetVal(strSQL));
            strSQL = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID) + "'";
            int intConnectInd = Convert.ToInt16(objUtil.wsGetVal(strSQL).Trim());
            strSQL = "SELECT ISNULL(O1_IND,0) AS OverBkInd FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID) + "'";
            int IsAddOvrBook = objUtil.wsGetInt(strSQL);
            // Any failure while reading J_IND is swallowed. intTrvAgentInd then stays 0, which
            // selects the FO_ROOM_POS path for every date.
            try
            {
                strSQL = "SELECT ISNULL(J_IND,0) AS TRVAGENDIND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID) + "'";
                intTrvAgentInd = Convert.ToInt16(objUtil.wsGetInt(strSQL));
            }
            catch (Exception oErr)
            { }

            // The loop runs intLoop + 1 times, from the arrival date through the departure date
            // inclusive. For example, arrival on the 10th and departure on the 12th gives a
            // difference of 2 and rows for the 10th, 11th and 12th. A same-day range gives intLoop
            // = 1 and two dates.
            for (int intDt = 0; intDt <= intLoop; intDt++)
            {
                // The yyyy/MM/dd format matches CONVERT style 111 used in the SELECT lists, so the
                // date literals and the returned STATUS_DT share one form.
                strArrDt = dtArrDt.ToString("yyyy/MM/dd");
                if (intTrvAgentInd == 1)
                {
                    // "STH" is replaced by whatever TRV_AGENT_ID the lookup returns, including an
                    // empty string when no agent matches.
                    string strTrvId = "STH";
                    string strBlkNo = "1";

                    strSQL = " SELECT TRV_AGENT_ID FROM FO_TRV_AGENT (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID) + "' AND TRV_AGENT_NM = '" + EscapeSqlLiteral(GdsCode.Trim()) + "' AND PARTY_TY_ID='C'";
                    strTrvId = objUtil.wsGetVal(strSQL).Trim();

                    // Looks for an active block (Status_Ind = 1) of type 1 to 4 for this agent and
                    // room type whose Fr_Dt..To_Dt range covers the current date. The rows are
                    // ordered by Rm_Blk_No.
                    strSQL = "Select Rm_Blk_No From Fo_Rm_Blk (NOLOCK) Where Company_Id= '" + EscapeSqlLiteral(strCompID) + "' And Room_Ty_Id   = '" + EscapeSqlLiteral(strRmType) + "'"
                           + "  And Trv_Agent_Id = '" + EscapeSqlLiteral(strTrvId) + "' And Status_Ind   = 1  And ('" + strArrDt + "'>= Fr_Dt  And '" + strArrDt + "' <=To_Dt )"
                           + " And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                    strRmBlkNo = objUtil.wsGetVal(strSQL);

                    // An empty result means no block covers this date. No SQL is built, and the
                    // check before the query run then skips the date, so the output has no row for
                    // it.
                    if (strRmBlkNo != "")
                    {
                        // Re-reads the chosen block to get its Blk_Type. If no row comes back,
                        // strBlkNo keeps "1" and strBlkType keeps its earlier value.
                        strSQL = "Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk (NOLOCK) Where Company_Id= '" + EscapeSqlLiteral(strCompID) + "' And Room_Ty_Id   = '" + EscapeSqlLiteral(strRmType) + "'"
                               + "  And Trv_Agent_Id = '" + EscapeSqlLiteral(strTrvId) + "' And Status_Ind   = 1 And Rm_Blk_No   = " + strRmBlkNo + "  And ('" + strArrDt + "'>= Fr_Dt  And '" + strArrDt + "' <=To_Dt )"
                               + " And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                        System.Data.DataTable dtInvtBlk = objUtil.wsGetRows(strSQL);
                        if (dtInvtBlk.Rows.Count > 0)
                        {
                            strBlkNo = dtInvtBlk.Rows[0]["Rm_Blk_No"].ToString().Trim();
                            strBlkType = dtInvtBlk.Rows[0]["Blk_Type"].ToString().Trim();
                        }

                        // Sums the block's ROOM positions for this single date and excludes
                        // TRN_TYPE 9. Grouping by date and room type gives at most one row per
                        // date.
                        strSQL = " Select CONVERT(VARCHAR,STATUS_DT,111) AS STATUS_DT,ROOM_TY_ID,SUM(ROOM) AS ROOMS "
                               + " From Fo_Rm_Blk_Pos (NOLOCK)  Where  Company_Id     = '" + EscapeSqlLiteral(strCompID) + "'  And Room_Ty_Id = '" + EscapeSqlLiteral(strRmType) + "'"
                               + "  And Rm_Blk_No  = " + strBlkNo
                               + "   And ( Status_Dt  >= '" + strArrDt + "'  And   Status_Dt  <= '" + strArrDt + "') AND TRN_TYPE !=9 ";
                        strSQL += " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";
                    }
                    else
                    {
                        // no blocks
                    }
                }
                else
                {
                    // Non-agent path: sums ROOMS for the single current date. The >= and <= bounds
                    // are the same date.
                    strSQL = "SELECT CONVERT(VARCHAR,STATUS_DT,111) AS STATUS_DT,ROOM_TY_ID,"
                           + "  SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID  = '" + EscapeSqlLiteral(strCompID) + "'"
                           + "    AND  STATUS_DT  >= '" + strArrDt + "' AND STATUS_DT  <= '" + strArrDt + "' ";

                    // When N6Ind is 1, positions with status R count only if A_IND = 1. Otherwise
                    // every R position counts, together with A, M, B and V.
                    if (N6Ind == 1)
                        strSQL += " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                    else
                        strSQL += " AND STATUS_IND IN ('A', 'M','B','R','V') ";

                    strSQL += "AND IN_OUT_IND IN (' ', 'I')  ";

                    // When vT1_IND is 1, only positions with a null W_IND count. Otherwise
                    // positions with W_IND = 2 are counted as well.
                    if (vT1_IND == 1)
                        strSQL += " AND (W_IND IS NULL) ";
                    else
                        strSQL += " AND (W_IND IS NULL OR W_IND = 2) ";

                    // With connect mode 4 and a real registration block, rows of any room type
                    // that has a V position for this TrnId and RegBlockNo are added. This is why
                    // the per-row loop looks up each row's own master count.
                    if (intConnectInd == 4 && RegBlockNo != "0")
                    {
                        strSQL += " AND (ROOM_TY_ID='" + EscapeSqlLiteral(strRmType) + "' OR ROOM_TY_ID IN (SELECT DISTINCT ROOM_TY_ID FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID) + "' AND STATUS_IND='V' AND TRN_IND=" + TrnId + " AND REG_BLOCK_NO='" + EscapeSqlLiteral(RegBlockNo) + "')) ";
                    }
                    else
                        strSQL += " AND ROOM_TY_ID='" + EscapeSqlLiteral(strRmType) + "' ";

                    strSQL += "GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                }

                // Runs the built query whenever a block was found or the non-agent path is in use.
                // strRmBlkNo is "" only after an agent lookup that found no block.
                if (strRmBlkNo != "")
                {
                    // The empty table made here is replaced at once by the wsGetRows result.
                    objDataTable = new System.Data.DataTable();

                    objDataTable = objUtil.wsGetRows(strSQL);
                    if (objDataTable.Rows.Count > 0)
                    {
                        System.Data.DataRow oDRow = null;
                        int iRmOcc = 0; int iAvl = 0;
                        for (int intCnt = 0; intCnt < objDataTable.Rows.Count; intCnt++)
                        {
                            strOverBookRm = 0;
                            // The master count is read for each row's own room type, since the
                            // connect filter can bring in rows of other types.
                            int iMstRoomCnt = fnGetMstRoomCount(strCompID, objDataTable.Rows[intCnt]["ROOM_TY_ID"].ToString().Trim(), objUtil);
                            oDRow = dtRmPOs.NewRow();
                            oDRow["STATUS_DT"] = objDataTable.Rows[intCnt]["STATUS_DT"].ToString().Trim();
                            oDRow["ROOM_TY_ID"] = objDataTable.Rows[intCnt]["ROOM_TY_ID"].ToString().Trim();
                            iRmOcc = Convert.ToInt32(objDataTable.Rows[intCnt]["ROOMS"].ToString().Trim());

                            // The overbooking allowance is added only on the non-agent path and
                            // only when O1_IND is 1. ISNULL turns a missing percentage into 0, so
                            // the allowance is then 0.
                            if (IsAddOvrBook == 1 && intTrvAgentInd == 0)
                            {
                                strSQL = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID.Trim()) + "' "
                                       + " AND A_IND IS NULL AND ROOM_TY_ID='" + EscapeSqlLiteral(objDataTable.Rows[intCnt]["ROOM_TY_ID"].ToString().Trim()) + "'";
                                decimal strOverBkPer = Convert.ToDecimal(objUtil.wsGetVal(strSQL));
                                // The allowance is the floor of master count × percent / 100. For
                                // example, 15 rooms at 20% gives 3.
                                strOverBookRm = Convert.ToInt16(Math.Floor(iMstRoomCnt * (strOverBkPer / 100)));
                            }

                            // In agent mode with block type 3 or 4, the result is the smaller of
                            // the block rooms and the master count minus the booked rooms. For
                            // example, 20 master and 12 booked gives 8, and a block of 5 then
                            // gives 5. Other block types return the block rooms unchanged. On the
                            // non-agent path the result is master + allowance − occupied; for
                            // example, 20 + 2 − 15 gives 7.
                            if (intTrvAgentInd == 1)
                            {
                                if (strBlkType == "3" || strBlkType == "4")
                                {
                                    // Booked rooms are counted for the requested strRmType, even
                                    // when the current row carries a different room type.
                                    int vBkdRooms = fnGetBookedRooms(strCompID, strRmType, objUtil, vT1_IND, strArrDt, N6Ind, intConnectInd, RegBlockNo, TrnId);
                                    int vTotAvlRm = iMstRoomCnt - vBkdRooms;
                                    if (vTotAvlRm > iRmOcc)
                                        iAvl = iRmOcc;
                                    else
                                        iAvl = vTotAvlRm;
                                }
                                else
                                {
                                    iAvl = iRmOcc;
                                }
                            }
                            else
                                iAvl = iMstRoomCnt + strOverBookRm - iRmOcc;

                            oDRow["ROOMS"] = iAvl.ToString();
                            dtRmPOs.Rows.Add(oDRow);
                        }
                    }
                    else
                    {
                        // No positions exist for this date, so a single row is written for the
                        // requested room type, dated by the loop date rather than by any query
                        // result.
                        System.Data.DataRow oDRow = null;
                        int iMstRoomCnt = fnGetMstRoomCount(strCompID, strRmType, objUtil);
                        int iAvl = 0;
                        oDRow = dtRmPOs.NewRow();
                        oDRow["STATUS_DT"] = dtArrDt.ToString("yyyy/MM/dd");
                        oDRow["ROOM_TY_ID"] = strRmType;

                        if (IsAddOvrBook == 1 && intTrvAgentInd == 0)
                        {
                            strSQL = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID.Trim()) + "' "
                                   + " AND A_IND IS NULL AND ROOM_TY_ID='" + EscapeSqlLiteral(strRmType) + "'";
                            decimal strOverBkPer = Convert.ToDecimal(objUtil.wsGetVal(strSQL));
                            strOverBookRm = Convert.ToInt16(Math.Floor(iMstRoomCnt * (strOverBkPer / 100)));
                        }

                        // On the agent path, a date with a block but no block positions reports 0
                        // rooms. Otherwise the full master count plus the allowance is available.
                        if (intTrvAgentInd == 1)
                            iAvl = 0;
                        else
                            iAvl = iMstRoomCnt + strOverBookRm;

                        oDRow["ROOMS"] = iAvl.ToString();
                        dtRmPOs.Rows.Add(oDRow);
                    }
                }
                // Advances to the next day. strArrDt is rebuilt from this value at the top of the
                // next pass.
                dtArrDt = dtArrDt.AddDays(1);
            }

            return dtRmPOs;
        }

        /// <summary>
        /// Same date walk and availability rules as FnGetRmPosForDranovia_NotUsed, but the company
        /// flags arrive as arguments instead of being queried here. Agent lookup uses prefix
        /// matching. Connect modes 4 and 5 both widen the room types, and a RoomNum can narrow them
        /// to room types that share one CONNECT_ID.
        /// </summary>
        private System.Data.DataTable FnGetRmPosForGDS(string strCompID, string strArrDt, string strDeptDt, string strRmType, clsDbUtil objUtil, int TrnId, string RegBlockNo, String GdsCode, int N6Ind, int intConnectInd, int TrvAgentInd, int vT1_IND, int IsAddOvrBook, int ResSts, string RoomNum)
        {

            System.Data.DataTable objDataTable = new System.Data.DataTable();
            string strSQL = "";
            int intLoop = 0;
            // strOverBookRm is reset to 0 for each position row but not before the branches that
            // handle a date with no positions.
            int strOverBookRm = 0;
            // Holds the CONNECT_ID read for RoomNum. A value of 0 means no connect group and
            // selects the REG_BLOCK_NO-based filter instead.
            int intRmTyAvlCnt = 0;
            System.Data.DataTable dtRmPOs = new System.Data.DataTable();
            dtRmPOs.Columns.Add("STATUS_DT");
            dtRmPOs.Columns.Add("ROOM_TY_ID");
            dtRmPOs.Columns.Add("ROOMS");

            System.DateTime dtArrDt = System.Convert.ToDateTime(strArrDt);
            System.DateTime dtDeptDt = System.Convert.ToDateTime(strDeptDt);

            System.TimeSpan oDiff = dtDeptDt.Subtract(dtArrDt);
            if (oDiff.Days == 0)
                intLoop = 1;
            else
                intLoop = oDiff.Days;

            // strTrvId and strBlkNo are declared outside the date loop here, so a block number
            // found on one day is reused if a later day's block re-read returns no rows.
            string strRmBlkNo = "1";
            string strBlkType = "";
            string strTrvId = "STH";
            string strBlkNo = "1";
            string strTrvCode = "DRANOVIA";
            // SNX maps to the SYNXIS agent name; any other code falls back to DRANOVIA.
            if (GdsCode.Trim() == "SNX")
                strTrvCode = "SYNXIS";
            // The connect ID is read once before the loop, because it depends only on the company
            // and RoomNum, not on the date.
            if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
            {
                if (RoomNum != "")
                {
                    strSQL = "SELECT ISNULL(CONNECT_ID,0) AS CONNECTID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID ='" + EscapeSqlLiteral(strCompID) + "' AND ROOM_NO='" + EscapeSqlLiteral(RoomNum) + "'";
                    // ISNULL makes a room without a CONNECT_ID return 0. Convert.ToInt16 throws
                    // for a value that is not a number or is above 32767.
                    intRmTyAvlCnt = Convert.ToInt16(objUtil.wsGetVal(strSQL).Trim());
                }
            }
            // Inclusive loop as in the other method. For example, a 3-day span produces 4 dated
            // results.
            for (int intDt = 0; intDt <= intLoop; intDt++)
            {
                strArrDt = dtArrDt.ToString("yyyy/MM/dd");
                if (TrvAgentInd == 1)
                {
                    // The agent is matched by prefix on either the GDS code or DRANOVIA/SYNXIS. With
                    // several matches, the value that wsGetVal returns decides which one is used.
                    strSQL = " SELECT TRV_AGENT_ID FROM FO_TRV_AGENT (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID) + "' AND (TRV_AGENT_NM LIKE '" + EscapeSqlLiteral(GdsCode.Trim()) + "%' OR TRV_AGENT_NM LIKE '" + strTrvCode + "%') AND PARTY_TY_ID='C'";
                    // An empty agent ID makes the block lookup below match only blocks whose
                    // Trv_Agent_Id is empty.
                    strTrvId = objUtil.wsGetVal(strSQL).Trim();

                    strSQL = "Select Rm_Blk_No From Fo_Rm_Blk (NOLOCK) Where Company_Id= '" + EscapeSqlLiteral(strCompID) + "' And Room_Ty_Id   = '" + EscapeSqlLiteral(strRmType) + "'"
                           + "  And Trv_Agent_Id = '" + EscapeSqlLiteral(strTrvId) + "' And Status_Ind   = 1  And ('" + strArrDt + "'>= Fr_Dt  And '" + strArrDt + "' <=To_Dt )"
                           + " And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                    // An empty string here marks a date with no covering block, and the check
                    // before the query run then adds no row for that date.
                    strRmBlkNo = objUtil.wsGetVal(strSQL);

                    if (strRmBlkNo != "")
                    {
                        strSQL = "Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk (NOLOCK) Where Company_Id= '" + EscapeSqlLiteral(strCompID) + "' And Room_Ty_Id   = '" + EscapeSqlLiteral(strRmType) + "'"
                               + "  And Trv_Agent_Id = '" + EscapeSqlLiteral(strTrvId) + "' And Status_Ind   = 1 And Rm_Blk_No   = " + strRmBlkNo + "  And ('" + strArrDt + "'>= Fr_Dt  And '" + strArrDt + "' <=To_Dt )"
                               + " And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                        System.Data.DataTable dtInvtBlk = objUtil.wsGetRows(strSQL);
                        if (dtInvtBlk.Rows.Count > 0)
                        {
                            // These values are taken from the first returned row only.
                            strBlkNo = dtInvtBlk.Rows[0]["Rm_Blk_No"].ToString().Trim();
                            strBlkType = dtInvtBlk.Rows[0]["Blk_Type"].ToString().Trim();
                        }

                        // Block positions for this one date, with TRN_TYPE 9 excluded and ROOM
                        // summed per date and room type.
                        strSQL = " Select CONVERT(VARCHAR,STATUS_DT,111) AS STATUS_DT,ROOM_TY_ID,SUM(ROOM) AS ROOMS "
                               + " From Fo_Rm_Blk_Pos (NOLOCK)  Where  Company_Id     = '" + EscapeSqlLiteral(strCompID) + "'  And Room_Ty_Id = '" + EscapeSqlLiteral(strRmType) + "'"
                               + "  And Rm_Blk_No  = " + strBlkNo
                               + "   And ( Status_Dt  >= '" + strArrDt + "'  And   Status_Dt  <= '" + strArrDt + "') AND TRN_TYPE !=9 ";
                        strSQL += " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";
                    }
                    else
                    {
                        // no blocks
                    }
                }
                else
                {
                    strSQL = "SELECT CONVERT(VARCHAR,STATUS_DT,111) AS STATUS_DT,ROOM_TY_ID,"
                           + "  SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID  = '" + EscapeSqlLiteral(strCompID) + "'"
                           + "    AND  STATUS_DT  >= '" + strArrDt + "' AND STATUS_DT  <= '" + strArrDt + "' ";

                    // R positions count only with A_IND = 1 when N6Ind is 1. Otherwise they count
                    // like A, M, B and V.
                    if (N6Ind == 1)
                        strSQL += " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                    else
                        strSQL += " AND STATUS_IND IN ('A', 'M','B','R','V') ";

                    strSQL += "AND IN_OUT_IND IN (' ', 'I')  ";

                    if (vT1_IND == 1)
                        strSQL += " AND (W_IND IS NULL) ";
                    else
                        strSQL += " AND (W_IND IS NULL OR W_IND = 2) ";

                    // Connect modes 4 and 5 both widen the room types when RegBlockNo is not "0".
                    // A RoomNum-derived CONNECT_ID takes priority over the REG_BLOCK_NO subquery.
                    if ((intConnectInd == 4 || intConnectInd == 5) && RegBlockNo != "0")
                    {
                        if (intRmTyAvlCnt > 0)
                        {
                            // Counts positions for every room type that has a room in the same
                            // connect group, which can include types other than strRmType.
                            strSQL += " AND ROOM_TY_ID IN (SELECT ROOM_TY_ID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID) + "' AND CONNECT_ID=" + intRmTyAvlCnt + ") ";
                        }
                        else
                            strSQL += " AND (ROOM_TY_ID='" + EscapeSqlLiteral(strRmType) + "' OR ROOM_TY_ID IN (SELECT DISTINCT ROOM_TY_ID FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID) + "' AND STATUS_IND='V' AND TRN_IND=" + TrnId + " AND REG_BLOCK_NO='" + EscapeSqlLiteral(RegBlockNo) + "')) ";
                    }
                    else
                        strSQL += " AND ROOM_TY_ID='" + EscapeSqlLiteral(strRmType) + "' ";

                    // Grouping by date and room type returns one row per room type for the current
                    // date.
                    strSQL += "GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                }

                // Always true on the non-agent path, because strRmBlkNo keeps its "1" start value
                // there.
                if (strRmBlkNo != "")
                {
                    objDataTable = new System.Data.DataTable();
                    objDataTable = objUtil.wsGetRows(strSQL);

                    // Each returned row becomes one output row, so a widened connect filter can
                    // give several rows for the same date.
                    if (objDataTable.Rows.Count > 0)
                    {
                        System.Data.DataRow oDRow = null;
                        int iRmOcc = 0; int iAvl = 0;
                        for (int intCnt = 0; intCnt < objDataTable.Rows.Count; intCnt++)
                        {
                            strOverBookRm = 0;
                            // The master count is read for each row's own room type, since the
                            // connect filter can bring in rows of other types.
                            int iMstRoomCnt = fnGetMstRoomCount(strCompID, objDataTable.Rows[intCnt]["ROOM_TY_ID"].ToString().Trim(), objUtil);
                            oDRow = dtRmPOs.NewRow();
                            oDRow["STATUS_DT"] = objDataTable.Rows[intCnt]["STATUS_DT"].ToString().Trim();
                            oDRow["ROOM_TY_ID"] = objDataTable.Rows[intCnt]["ROOM_TY_ID"].ToString().Trim();
                            // The ROOMS sum is the occupied count on the FO_ROOM_POS path and the
                            // block allotment on the agent path. The code below reads it
                            // accordingly.
                            iRmOcc = Convert.ToInt32(objDataTable.Rows[intCnt]["ROOMS"].ToString().Trim());

                            if (IsAddOvrBook == 1 && TrvAgentInd == 0)
                            {
                                strSQL = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID.Trim()) + "' "
                                       + " AND A_IND IS NULL AND ROOM_TY_ID='" + EscapeSqlLiteral(objDataTable.Rows[intCnt]["ROOM_TY_ID"].ToString().Trim()) + "'";
                                decimal strOverBkPer = Convert.ToDecimal(objUtil.wsGetVal(strSQL));
                                // The allowance is rounded down. For example, 25 rooms at 10%
                                // gives 2.5, which floors to 2. Convert.ToInt16 throws if the
                                // result exceeds 32767.
                                strOverBookRm = Convert.ToInt16(Math.Floor(iMstRoomCnt * (strOverBkPer / 100)));
                            }
                            // Block types 3 and 4 cap the allotment by the rooms still free. For
                            // example, master 10, booked 7 and block 5 gives min(5, 3) = 3. Other
                            // types pass the allotment through. On the non-agent path the result
                            // is master + allowance − occupied, and it can be negative when
                            // occupancy exceeds both.
                            if (TrvAgentInd == 1)
                            {
                                if (strBlkType == "3" || strBlkType == "4")
                                {
                                    // fnGetBookedRooms receives the requested strRmType and the
                                    // current date string, not the room type of the row being
                                    // processed.
                                    int vBkdRooms = fnGetBookedRooms(strCompID, strRmType, objUtil, vT1_IND, strArrDt, N6Ind, intConnectInd, RegBlockNo, TrnId);
                                    int vTotAvlRm = iMstRoomCnt - vBkdRooms;
                                    if (vTotAvlRm > iRmOcc)
                                        iAvl = iRmOcc;
                                    else
                                        iAvl = vTotAvlRm;
                                }
                                else
                                {
                                    iAvl = iRmOcc;
                                }
                            }
                            else
                                iAvl = iMstRoomCnt + strOverBookRm - iRmOcc;

                            // The value is stored as text, because the ROOMS column is a string
                            // column.
                            oDRow["ROOMS"] = iAvl.ToString();
                            dtRmPOs.Rows.Add(oDRow);
                        }
                    }
                    else
                    {
                        // When no positions exist for the date, each connected room type gets its
                        // full master count plus allowance, or 0 for agents.
                        if (intRmTyAvlCnt > 0)
                        {
                            // Lists the room types that have a room with the same CONNECT_ID, and
                            // writes one output row for each row returned.
                            strSQL = "SELECT ROOM_TY_ID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID) + "' AND CONNECT_ID=" + intRmTyAvlCnt + " ";
                            System.Data.DataTable dtRmTyAvlCnt = objUtil.wsGetRows(strSQL);
                            // When no room has this CONNECT_ID, nothing is added for this date.
                            if (dtRmTyAvlCnt.Rows.Count > 0)
                            {
                                for (int intCnd = 0; intCnd < dtRmTyAvlCnt.Rows.Count; intCnd++)
                                {
                                    System.Data.DataRow oDRow = null;
                                    // The connected room type is held in a local, so later days
                                    // of the loop still use the requested strRmType.
                                    string strConnRmType = dtRmTyAvlCnt.Rows[intCnd]["ROOM_TY_ID"].ToString().Trim();
                                    // The master count is looked up for the connected room type,
                                    // not for the requested one.
                                    int iMstRoomCnt = fnGetMstRoomCount(strCompID, strConnRmType, objUtil);
                                    int iAvl = 0;
                                    oDRow = dtRmPOs.NewRow();
                                    oDRow["STATUS_DT"] = dtArrDt.ToString("yyyy/MM/dd");
                                    oDRow["ROOM_TY_ID"] = strConnRmType;

                                    // The percentage comes from FO_ROOM_TYPE rows whose A_IND is
                                    // null, for the connected room type.
                                    if (IsAddOvrBook == 1 && TrvAgentInd == 0)
                                    {
                                        strSQL = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID.Trim()) + "' "
                                               + " AND A_IND IS NULL AND ROOM_TY_ID='" + EscapeSqlLiteral(strConnRmType) + "'";
                                        decimal strOverBkPer = Convert.ToDecimal(objUtil.wsGetVal(strSQL));
                                        strOverBookRm = Convert.ToInt16(Math.Floor(iMstRoomCnt * (strOverBkPer / 100)));
                                    }

                                    // Agents get 0 on a date with no block positions. Otherwise
                                    // the free count is the master count plus the allowance, for
                                    // example 12 + 1 = 13.
                                    if (TrvAgentInd == 1)
                                        iAvl = 0;
                                    else
                                        iAvl = iMstRoomCnt + strOverBookRm;

                                    oDRow["ROOMS"] = iAvl.ToString();
                                    dtRmPOs.Rows.Add(oDRow);
                                }
                            }
                        }
                        else
                        {
                            // Without a connect group, a single row for the requested strRmType is
                            // written for this date.
                            System.Data.DataRow oDRow = null;
                            int iMstRoomCnt = fnGetMstRoomCount(strCompID, strRmType, objUtil);
                            int iAvl = 0;
                            oDRow = dtRmPOs.NewRow();
                            oDRow["STATUS_DT"] = dtArrDt.ToString("yyyy/MM/dd");
                            oDRow["ROOM_TY_ID"] = strRmType;

                            // For example, 30 master rooms at 5% gives 1.5, which floors to 1, so
                            // 31 rooms are reported.
                            if (IsAddOvrBook == 1 && TrvAgentInd == 0)
                            {
                                strSQL = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID='" + EscapeSqlLiteral(strCompID.Trim()) + "' "
                                       + " AND A_IND IS NULL AND ROOM_TY_ID='" + EscapeSqlLiteral(strRmType) + "'";
                                decimal strOverBkPer = Convert.ToDecimal(objUtil.wsGetVal(strSQL));
                                strOverBookRm = Convert.ToInt16(Math.Floor(iMstRoomCnt * (strOverBkPer / 100)));
                            }

                            // Agent mode reports 0 because no block positions exist for the date.
                            if (TrvAgentInd == 1)
                                iAvl = 0;
                            else
                                iAvl = iMstRoomCnt + strOverBookRm;

                            oDRow["ROOMS"] = iAvl.ToString();
                            dtRmPOs.Rows.Add(oDRow);
                        }
                    }
                }
                // Moves to the next day. The date string and the block lookup are rebuilt from
                // this value on the next pass.
                dtArrDt = dtArrDt.AddDays(1);
            }
            // The table can hold no rows for dates without a covering block in agent mode, and
            // several rows for dates with connected room types.
            return dtRmPOs;
        }
    }
}
