/*
 * Allocates free rooms to reservations that have no blocked room, and records the block, the room
 * positions and the reservation update through one shared SqlCommand. It also offers a standalone
 * HTTP POST helper. fnRmRoomAllocates selects the reservations and asks fnRetVaccantRoom for a
 * room for each one. It then takes the next block serial from FO_TRN_TYPE, inserts FO_ROOM_BLOCK,
 * calls fnRoomPosCreateRmAss, updates FO_RESERVE and finally calls fnAutoRoomBlock, which handles
 * connecting-room settings 4 and 5. Every query reuses the same command, so fnBindParam and
 * fnUnbindParam manage its parameters, and fnAutoRoomBlock removes @AllocCompanyId when it
 * finishes.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Resources;
using System.Net.Http;
using System.Text.RegularExpressions;
using LangTransLib;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        /// <summary>
        /// Posts wParam as the request body to wURL and returns the response text. A WebException
        /// is not rethrown: its message is returned in place of the body, so the result is either
        /// the reply or that message. Other exceptions still propagate.
        /// </summary>
        public string wHttpPost_WebClient(string wURL, string wParam)
        {
            string r = "";
            try
            {
                // ServicePointManager is process-wide, so these protocols apply to every later
                // HTTPS call in the process, not only to this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                using (var client = new WebClientEx())
                {
                    client.Timeout = 900000;
                    // The body is declared as JSON while an XML reply is requested. The reply is
                    // returned as plain text and is never parsed here.
                    client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                    client.Headers[System.Net.HttpRequestHeader.Accept] = "application/xml";
                    // UTF-8 is used both to encode wParam and to decode the response string.
                    client.Encoding = Encoding.UTF8;
                    var response = client.UploadString(wURL, wParam);
                    r = response.ToString();
                }
            }
            catch (System.Net.WebException ex)
            {
                r = ex.Message.ToString();
            }

            return r;
        }

        /// <summary>
        /// Allocates rooms to the reservations chosen through Ht and returns JSON counts. The keys
        /// read are PRESRVNOS, GROUPTAG, CHKFLRPREF, CHKRMSEQ, CHKOPTION, FLOORNO and FROM_IND, and
        /// a missing key reads as empty. sCmd must be on an open connection because it runs every
        /// statement. A failure in a per-reservation step is counted rather than thrown; anything
        /// else is rethrown as a plain Exception.
        /// </summary>
        public string fnRmRoomAllocates(Hashtable Ht, string compId, SqlCommand sCmd, string UserId)
        {
            string wData = "";
            string wPreRes = Ht["PRESRVNOS"] == null ? "" : Ht["PRESRVNOS"].ToString().Trim();
            // Keeps only digits, commas and whitespace, because the list is placed directly into
            // the IN (...) clause below; "12, 34x" becomes "12, 34".
            wPreRes = Regex.Replace(wPreRes, @"[^0-9,\s]", "");
            string wGrpTag = Ht["GROUPTAG"] == null ? "" : Ht["GROUPTAG"].ToString().Trim();
            string wFlrPref = Ht["CHKFLRPREF"] == null ? "" : Ht["CHKFLRPREF"].ToString().Trim();
            string wRmSeq = Ht["CHKRMSEQ"] == null ? "" : Ht["CHKRMSEQ"].ToString().Trim();
            string wRmOption = Ht["CHKOPTION"] == null ? "" : Ht["CHKOPTION"].ToString().Trim();
            string wFloorNo = Ht["FLOORNO"] == null ? "" : Ht["FLOORNO"].ToString().Trim();
            string wIndvl = Ht["FROM_IND"] == null ? "" : Ht["FROM_IND"].ToString().Trim();
            // An absent or empty FROM_IND selects the explicit-list mode below.
            if (wIndvl == "") wIndvl = "0";
            string wCompId = GetMCompanyId(compId, sCmd);
            string wReserveNo = "-1";
            string wSQrYComm = "";
            // wAllocRst_Success counts reservations given a room, wAllocRst_Count counts
            // reservations skipped or failed, and wMinReserveRooms holds how many were selected.
            long wAllocRst_Success = 0;
            long wMinReserveRooms = 0;
            long wAllocRst_Count = 0;
            string wReserveRoomNo = "";
            string rtnRoomPos = "";
            string wRmBlockNars = "";
            string wGArrTm = "";
            string wGDepTm = "";
            string wArrTm = "";
            string wDepTm = "";
            string wTempFg = "";
            int gTrnSno = 0;
            SqlDataReader sdr;
            DataTable wDt;
            try
            {
                string wGlobalTime = fnGetGlobalTime(sCmd, compId);
                // fnGetGlobalTime must return a date and a time separated by a space. The time is
                // cut to hh:mm, so "14:07:09" gives wCurTm "14:07". A value with no space makes
                // wSplitTime[1] throw.
                string[] wSplitTime = wGlobalTime.Split(' ');
                string wCurDtTm = wSplitTime[0], wCurTm = wSplitTime[1].Substring(0, 5);
                int wGGInd = 0;
                int wM1Ind = 0;
                string wCurrTm = "";
                string wAutoRmAllocateDt = "";
                int wAutoRmAllocate = 0;
                int wConnId = 0;
                // The current date and time are echoed back as columns next to the flags; only
                // CURTM is read from them.
                wSQrYComm = "SELECT ISNULL(GG_IND,0)AS GG_IND,ISNULL(M1_IND ,0)AS M1_IND,'" + wCurDtTm.Trim() + "' AS CURDT, '" + wCurTm.Trim() + "' AS CURTM FROM FO_CONT (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId";
                sCmd.CommandText = wSQrYComm;
                fnBindParam(sCmd, "@AllocCompanyId", compId);
                sdr = sCmd.ExecuteReader();
                wDt = new DataTable();
                wDt.Load(sdr);
                // With no FO_CONT row, GG_IND and M1_IND stay 0 and wCurrTm stays empty. Otherwise
                // CURTM "14:07" becomes "14.07", the hour.minute form used for times in this code.
                if (wDt.Rows.Count > 0)
                {
                    wGGInd = wDt.Rows[0]["GG_IND"].ToString() == "" ? 0 : Convert.ToInt32(wDt.Rows[0]["GG_IND"].ToString());
                    wM1Ind = wDt.Rows[0]["M1_IND"].ToString() == "" ? 0 : Convert.ToInt32(wDt.Rows[0]["M1_IND"].ToString());
                    wCurrTm = wDt.Rows[0]["CURTM"].ToString().Trim().Replace(":", ".");
                }
                // AUTO_ALLOC_TO_DT is CUR_DT plus A27_IND days in yyyy/mm/dd form. With A27_IND 3
                // and CUR_DT on day 10 it is day 13, and it bounds arrival dates in FROM_IND 1
                // mode.
                wSQrYComm = " SELECT ISNULL(RESRV_LOG_IND,0)AS RESRV_LOG_IND,CONVERT(VARCHAR,CUR_DT,111)AS CUR_DT,ISNULL(A27_IND,0) A27_IND,CONVERT(VARCHAR,DATEADD(DAY,ISNULL(A27_IND,0),CUR_DT),111) AUTO_ALLOC_TO_DT,ISNULL(CONNECT_IND,0) AS CONNECT_IND  FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID =@AllocCompanyId";
                sCmd.CommandText = wSQrYComm;
                fnBindParam(sCmd, "@AllocCompanyId", compId);
                sdr = sCmd.ExecuteReader();
                DataTable dtc = new DataTable();
                dtc.Load(sdr);
                // Rows[0] requires an FO_CONTROL row; without one this throws and surfaces through
                // the outer catch.
                string wItmDt = dtc.Rows[0]["CUR_DT"].ToString();
                wAutoRmAllocate = dtc.Rows[0]["A27_IND"].ToString() == "" ? 0 : Convert.ToInt32(dtc.Rows[0]["A27_IND"].ToString());
                wAutoRmAllocateDt = dtc.Rows[0]["AUTO_ALLOC_TO_DT"].ToString();
                // CONNECT_IND must fit Int16; only the values 1, 4 and 5 change later steps.
                wConnId = Convert.ToInt16(dtc.Rows[0]["CONNECT_IND"].ToString());
                // A null CUR_DT makes the date null, so an empty string is returned instead of
                // JSON. The finally block still runs.
                if (wAutoRmAllocateDt == "") return "";

                // Only reservations with no blocked room and SH_IND null are picked, so one
                // allocated in an earlier run is not picked again.
                wSQrYComm = " SELECT RESERVE_NO, ROOM_TY_ID, BLOCK_ROOM_NO, BLOCK_SNO,CONVERT(VARCHAR,ARRIVAL_DT,111)AS ARRIVAL_DT,ARRIVAL_TM,CONVERT(VARCHAR,DEPARTURE_DT,111)AS DEPARTURE_DT, DEPARTURE_TM, A3_1, CONVERT(VARCHAR,UPDATE_DT,121) UPDATE_DT, UPDATE_BY, A_DT, GUEST_ID,CONVERT(VARCHAR,DEPARTURE_DT,111)AS TODT,  CONVERT(VARCHAR,ARRIVAL_DT,111)AS FROMDT  FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID =@AllocCompanyId AND BLOCK_ROOM_NO IS NULL AND SH_IND IS NULL";
                // FROM_IND "1" picks status 1 reservations arriving from the current date through
                // AUTO_ALLOC_TO_DT inclusive. Any other value picks statuses 1 to 3, limited to
                // the PRESRVNOS list.
                if (wIndvl == "1")
                {
                    wSQrYComm += " AND RESERVE_STATUS = 1 AND ARRIVAL_DT >= '" + wItmDt + "' AND ARRIVAL_DT <='" + wAutoRmAllocateDt + "'";
                }
                else
                    wSQrYComm += " AND (RESERVE_STATUS = 1 OR RESERVE_STATUS = 2 OR RESERVE_STATUS = 3)  AND RESERVE_NO IN (" + wPreRes + ")";

                if (wReserveNo.Trim() != "-1") wSQrYComm = wSQrYComm + " AND R_NO ='" + (wReserveNo) + "'";
                // GROUPTAG narrows either mode to one D2_NO, which is bound as a parameter.
                if (wGrpTag.Trim() != "") wSQrYComm = wSQrYComm + " AND D2_NO=@AllocGroupTag";
                // With floor preference "1", rows are processed by D2_NO descending; otherwise no
                // ORDER BY is given.
                if (wFlrPref.Trim() == "1") wSQrYComm += " ORDER BY D2_NO DESC";
                sCmd.CommandText = wSQrYComm;
                fnBindParam(sCmd, "@AllocCompanyId", compId);
                if (wGrpTag.Trim() != "") fnBindParam(sCmd, "@AllocGroupTag", wGrpTag.Trim());
                sdr = sCmd.ExecuteReader();
                DataTable wDt1 = new DataTable();
                wDt1.Load(sdr);

                if (wDt1.Rows.Count > 0)
                {
                    // Records how many reservations were selected, before any of them are skipped.
                    wMinReserveRooms = wDt1.Rows.Count;
                    for (int k = 0; k < wDt1.Rows.Count; k++)
                    {
                        // Reset for each reservation, so a serial from the previous row cannot
                        // carry over when FO_TRN_TYPE has no row.
                        gTrnSno = 0;
                        wReserveRoomNo = wDt1.Rows[k]["RESERVE_NO"].ToString();
                        string wRoomTId = wDt1.Rows[k]["Room_Ty_Id"].ToString();
                        string wUpdateDt = wDt1.Rows[k]["UPDATE_DT"].ToString();
                        // Re-reads UPDATE_DT with style 121, which keeps milliseconds. If the row
                        // changed since the batch query, the reservation is counted as failed and
                        // left untouched.
                        wSQrYComm = " SELECT CONVERT(VARCHAR,UPDATE_DT,121) UPDATE_DT FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID =@AllocCompanyId AND RESERVE_NO = '" + wReserveRoomNo + "'";
                        sCmd.CommandText = wSQrYComm;
                        fnBindParam(sCmd, "@AllocCompanyId", compId);
                        string wTempDt = Convert.ToString(sCmd.ExecuteScalar());
                        if (wTempDt != wUpdateDt)
                        {
                            wAllocRst_Count = wAllocRst_Count + 1;
                            continue;
                        }

                        string wFromDt = wDt1.Rows[k]["FROMDT"].ToString();
                        string wToDt = wDt1.Rows[k]["TODT"].ToString();
                        wGArrTm = wDt1.Rows[k]["ARRIVAL_DT"].ToString();
                        wGDepTm = wDt1.Rows[k]["DEPARTURE_DT"].ToString();
                        wArrTm = wDt1.Rows[k]["ARRIVAL_TM"].ToString();
                        wDepTm = wDt1.Rows[k]["DEPARTURE_TM"].ToString();
                        // fnRetVaccantRoom returns an empty string when no room fits. The Ht
                        // options, the FO_CONT flags and the current date and time are passed to
                        // it unchanged.
                        rtnRoomPos = fnRetVaccantRoom(wRoomTId, wGArrTm, wGDepTm, wArrTm, wDepTm, wDt1.Rows[k]["GUEST_ID"].ToString(), wRmOption.Trim(), wRmSeq.Trim(), wFlrPref.Trim(), wGGInd, wM1Ind, wItmDt, wCurrTm, wFloorNo, compId, sCmd);
                        if (rtnRoomPos.Trim() != "")
                        {
                            wRmBlockNars = "Created From Auto Allocation-" + UserId;
                            // Takes the next block serial: a TRN_SNO of 41 is read, 42 is written
                            // back, and 42 becomes BLOCK_SNO. Without an FO_TRN_TYPE row, gTrnSno
                            // stays 0.
                            wSQrYComm = " SELECT *  FROM FO_TRN_TYPE (NOLOCK) WHERE COMPANY_ID = @AllocCompanyId AND TRN_TY_ID = 'B'";
                            sCmd.CommandText = wSQrYComm;
                            fnBindParam(sCmd, "@AllocCompanyId", compId.Trim());
                            sdr = sCmd.ExecuteReader();
                            DataTable wDt2 = new DataTable();
                            wDt2.Load(sdr);
                            if (wDt2.Rows.Count > 0)
                            {
                                if (wDt2.Rows[0]["Trn_Sno"].ToString().Trim() != "") gTrnSno = wDt2.Rows[0]["Trn_Sno"].ToString() == "" ? 0 : Convert.ToInt32(wDt2.Rows[0]["Trn_Sno"].ToString());
                                gTrnSno += 1;
                                wSQrYComm = "UPDATE FO_TRN_TYPE SET TRN_SNO = " + (gTrnSno) + " WHERE COMPANY_ID = @AllocCompanyId AND TRN_TY_ID = 'B'";
                                sCmd.CommandText = wSQrYComm;
                                fnBindParam(sCmd, "@AllocCompanyId", compId.Trim());
                                sCmd.ExecuteNonQuery();
                            }

                            // Builds a type "G" FO_ROOM_BLOCK row over the reservation's dates.
                            // Arrival and departure times are stored with '.' in place of ':', so
                            // "14:00" becomes "14.00".
                            Hashtable Ht1 = new Hashtable();
                            Ht1.Add("COMPANY_ID", compId);
                            Ht1.Add("BLOCK_SNO", gTrnSno);
                            Ht1.Add("BLOCK_TY_ID", "G");
                            Ht1.Add("ROOM_TY_ID", wRoomTId);
                            Ht1.Add("ROOM_NO", rtnRoomPos);
                            Ht1.Add("RESERVE_NO", wReserveRoomNo);
                            Ht1.Add("FROM_DT", wFromDt.Trim());
                            Ht1.Add("TO_DT", wToDt.Trim());
                            Ht1.Add("BLOCK_STATUS", 1);
                            Ht1.Add("FROM_TM", wArrTm.Replace(':', '.'));
                            Ht1.Add("TO_TM", wDepTm.Replace(':', '.'));
                            Ht1.Add("NARRATION", wRmBlockNars);
                            Ht1.Add("UPDATE_BY", UserId);
                            Ht1.Add("UPDATE_DT", wGlobalTime.Trim());

                            wSQrYComm = wsInit.cDbUntility.wInsertQry("FO_ROOM_BLOCK", Ht1);
                            sCmd.CommandText = wSQrYComm;
                            // The affected-row count is compared as text; "0" means nothing was
                            // inserted, and the reservation counts as failed.
                            wTempFg = Convert.ToString(sCmd.ExecuteNonQuery());
                            if (wTempFg == "0")
                            {
                                wAllocRst_Count = wAllocRst_Count + 1;
                                continue;
                            }
                            Hashtable wHtRes = new Hashtable();
                            // A gTrnSno of 0 means no serial was taken, so the reservation counts
                            // as failed even though its block row was inserted above. Nothing here
                            // removes a block row when a later step fails.
                            if (gTrnSno > 0)
                            {
                                // Room positions for the new block are created by
                                // fnRoomPosCreateRmAss; a false result counts the reservation as
                                // failed.
                                if (!fnRoomPosCreateRmAss(wItmDt, "G", wGArrTm, wGDepTm, 1, wRoomTId, rtnRoomPos, gTrnSno, "4", wArrTm, wDepTm, wCurrTm, compId, sCmd))
                                {
                                    wAllocRst_Count = wAllocRst_Count + 1;
                                    continue;
                                }
                            }
                            else
                            {
                                wAllocRst_Count = wAllocRst_Count + 1;
                                continue;
                            }

                            // Marks the reservation as allocated: it sets the room and block
                            // serial, clears A3_1, and sets A_DT and UPDATE_DT to the same global
                            // time. The new BLOCK_ROOM_NO keeps it out of later runs.
                            wHtRes.Add("UPDATE_BY", UserId);
                            wHtRes.Add("UPDATE_DT", wGlobalTime.Trim());
                            wHtRes.Add("A_DT", wGlobalTime.Trim());
                            wHtRes.Add("BLOCK_ROOM_NO", rtnRoomPos);
                            wHtRes.Add("BLOCK_SNO", gTrnSno);
                            wHtRes.Add("A3_1", null);
                            wSQrYComm = wsInit.cDbUntility.wUpdateQry("FO_RESERVE", wHtRes, "COMPANY_ID =@AllocCompanyId AND RESERVE_NO ='" + wReserveRoomNo + "'");
                            sCmd.CommandText = wSQrYComm;
                            fnBindParam(sCmd, "@AllocCompanyId", compId);
                            wTempFg = Convert.ToString(sCmd.ExecuteNonQuery());
                            if (wTempFg == "0")
                            {
                                wAllocRst_Count = wAllocRst_Count + 1;
                                continue;
                            }
                            // From here on, exceptions are swallowed. The reservation is already
                            // updated, so it counts as a success even if the connecting-room steps
                            // throw.
                            try
                            {
                                try
                                {
                                    // For CONNECT_IND 1, 4 or 5, earlier 'V' positions with
                                    // TRN_IND 1 for this reservation are deleted before
                                    // fnAutoRoomBlock may add new ones. An error here is ignored
                                    // and the next step still runs.
                                    if (wConnId == 4 || wConnId == 1 || wConnId == 5)
                                    {
                                        wSQrYComm = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @AllocCompanyId AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " + (wReserveRoomNo);
                                        sCmd.CommandText = wSQrYComm;
                                        fnBindParam(sCmd, "@AllocCompanyId", compId);
                                        sCmd.ExecuteNonQuery();
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                // fnAutoRoomBlock either returns true or throws, so this branch
                                // runs whenever it returns. It also unbinds @AllocCompanyId, which
                                // is why the next query binds it again.
                                bool wOk = fnAutoRoomBlock(sCmd, compId, wReserveRoomNo, rtnRoomPos, wGArrTm, wGDepTm, wArrTm, wDepTm, wCurrTm);
                                if (wOk)
                                {
                                    // The allocated room's CONNECT_ID is copied to the reservation
                                    // only when it is above 0. A missing room row gives a null
                                    // scalar, which Convert.ToInt32 turns into 0.
                                    wSQrYComm = "SELECT ISNULL(CONNECT_ID,0) AS CONNECT_ID  FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId AND ROOM_NO='" + rtnRoomPos + "'";
                                    sCmd.CommandText = wSQrYComm;
                                    fnBindParam(sCmd, "@AllocCompanyId", compId.Trim());
                                    int gMxConnectId = Convert.ToInt32(sCmd.ExecuteScalar());
                                    if (gMxConnectId > 0)
                                    {
                                        wSQrYComm = "UPDATE FO_RESERVE SET CONNECT_ID=" + gMxConnectId + " WHERE COMPANY_ID=@AllocCompanyId AND RESERVE_NO=" + wReserveRoomNo + "";
                                        sCmd.CommandText = wSQrYComm;
                                        fnBindParam(sCmd, "@AllocCompanyId", compId.Trim());
                                        sCmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            wAllocRst_Success = wAllocRst_Success + 1;
                            continue;
                        }
                        else
                        {
                            // The log entry names the reservation, room type and dates; the
                            // reservation then falls through to the failure count below.
                            string wErrorMsg = "Block rooms not available Reservation No:-" + wReserveRoomNo + " Room Type:- " + wRoomTId + " Arrival Date:-" + wGArrTm + " Departure Date:- " + wGDepTm;
                            fnCreateLogtoDB(wErrorMsg, compId, "STH", "STH", "", wGlobalTime, sCmd);
                        }
                        // Only the no-room branch reaches this line; every other path through the
                        // loop ends in continue.
                        wAllocRst_Count = wAllocRst_Count + 1;
                    }
                }
                // Json.NET writes a Tuple as Item1 to Item5. With 5 selected, 3 allocated and 2
                // failed, this gives Item1 3, Item2 2, Item3 5 and Item4 "1". With none allocated,
                // Item4 is "0", and an empty selection gives 0, 0, 0, "0".
                if (wAllocRst_Success > 0)
                {
                    Tuple<long, long, long, string, string> results = new Tuple<long, long, long, string, string>(wAllocRst_Success, wAllocRst_Count, wMinReserveRooms, "1", "Rooms Allocated Successfully");
                    wData = Newtonsoft.Json.JsonConvert.SerializeObject(results);
                }
                else
                { 
                    Tuple<long, long, long, string, string> results = new Tuple<long, long, long, string, string>(wAllocRst_Success, wAllocRst_Count, wMinReserveRooms, "0", "Rooms Auto Allocation not Completed");
                    wData = Newtonsoft.Json.JsonConvert.SerializeObject(results);
                }
                return wData;

            }
            catch (System.Exception Ex)
            {
                // The original exception type is lost; its full text, stack trace included,
                // becomes the new message.
                throw new Exception(Ex.ToString());
            }
            finally
            {
                // Both parameters are removed so the caller gets sCmd back without them; removing
                // one that is absent does nothing.
                fnUnbindParam(sCmd, "@AllocCompanyId");
                fnUnbindParam(sCmd, "@AllocGroupTag");
            }
        }

        /// <summary>
        /// Runs after a reservation has been given RoomNo. For connecting-room settings 4 and 5, it
        /// checks each room linked to RoomNo in AAFO0M0872. When a linked room's type has capacity
        /// on every date of the stay, it adds a 'V' position for that room through fnCreateRmPos.
        /// Other settings change nothing. arrDt and deptDt are dates, while vGArrTm and vGDepTm are
        /// times.
        /// </summary>
        private bool fnAutoRoomBlock(SqlCommand sCmd, string CompId, string resNo, string RoomNo, string arrDt, string deptDt, string vGArrTm, string vGDepTm, string CurrTm_1)
        {
            bool r = false;
            int connId = 0;
            string SQuery = "";
            string curityDt = "";
            int roomOver = 0;
            int overBks = 0;
            int noOfRooms = 1;
            int lConnInd = 0;

            try
            {
                // Rows[0] requires an FO_CONTROL row. When V18_IND is 1, only positions with W_IND
                // null are counted as held below; other values also count W_IND 2.
                SQuery = "SELECT CONVERT(VARCHAR,CUR_DT,111) AS CURR_DT, ISNULL(V18_IND,0) AS V18_IND,ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId";
                sCmd.CommandText = SQuery;
                fnBindParam(sCmd, "@AllocCompanyId", CompId);
                DataTable dtcu = new DataTable();
                SqlDataReader sdr = sCmd.ExecuteReader();
                dtcu.Load(sdr);
                curityDt = Convert.ToString(dtcu.Rows[0]["CURR_DT"].ToString().Trim());
                roomOver = Convert.ToInt16(dtcu.Rows[0]["V18_IND"].ToString().Trim());
                lConnInd = Convert.ToInt16(dtcu.Rows[0]["CONNECT_IND"].ToString().Trim());
                try
                {
                    // RESERVE_ROOMS becomes noOfRooms for fnCreateRmPos. A missing reservation row
                    // gives null, which converts to 0; only an ignored exception leaves the
                    // default of 1.
                    SQuery = "SELECT ISNULL(RESERVE_ROOMS,0) as NOOFROOMS FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId AND RESERVE_NO=" + resNo;
                    sCmd.CommandText = SQuery;
                    fnBindParam(sCmd, "@AllocCompanyId", CompId);
                    noOfRooms = Convert.ToInt16(sCmd.ExecuteScalar());
                }
                catch (Exception)
                {
                }
                if (lConnInd == 4 || lConnInd == 5)//connecting room GET CONNECT ID FROM FO_ROOM 
                {
                    SQuery = "SELECT isnull(CONNECT_ID,0) as CONNECT_ID  FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId AND ROOM_NO='" + RoomNo + "'";
                    sCmd.CommandText = SQuery;
                    fnBindParam(sCmd, "@AllocCompanyId", CompId.Trim());
                    connId = Convert.ToInt32(sCmd.ExecuteScalar());

                    // A connId of 0 means the room belongs to no group, so nothing is added.
                    if (connId > 0)
                    {
                        // For setting 5, the allocated room's own P_IND is read; a missing row
                        // gives 0.
                        if (lConnInd == 5)//searh for parallel
                        {
                            SQuery = "SELECT ISNULL(P_IND,0) P_IND FROM AAFO0M0872 (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId AND CONNECT_ID=" + connId + " AND ROOM_NO = '" + RoomNo + "'";
                            sCmd.CommandText = SQuery;
                            fnBindParam(sCmd, "@AllocCompanyId", CompId.Trim());
                            overBks = Convert.ToInt32(sCmd.ExecuteScalar());
                        }
                        // Setting 4, or setting 5 with P_IND 1, takes every other room in the
                        // group. Setting 5 with any other P_IND takes only the group's rooms whose
                        // P_IND is 1.
                        if (lConnInd == 4 || (lConnInd == 5 && overBks == 1))
                            SQuery = "SELECT ROOM_NO FROM AAFO0M0872 (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId AND CONNECT_ID=" + connId + " AND ROOM_NO<>'" + RoomNo + "'";
                        else
                            SQuery = "SELECT ROOM_NO FROM AAFO0M0872 (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId AND CONNECT_ID=" + connId + " AND ISNULL(P_IND,0) =1";
                        sCmd.CommandText = SQuery;
                        fnBindParam(sCmd, "@AllocCompanyId", CompId.Trim());
                        DataTable wConRmPos = new DataTable();
                        sdr = sCmd.ExecuteReader();
                        wConRmPos.Load(sdr);
                        if (wConRmPos.Rows.Count > 0)
                        {
                            decimal wIssuedRms = 0;

                            for (int j = 0; j < wConRmPos.Rows.Count; j++)
                            {
                                // noRooms stays 1. It is matched against TRN_IND so that this
                                // reservation's own positions are left out of the count.
                                int noRooms = 1;

                                string wRoomTId = "", wRoomNo = "";
                                wRoomNo = wConRmPos.Rows[j]["ROOM_NO"].ToString().Trim();


                                SQuery = "SELECT ROOM_TY_ID FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId AND ROOM_NO='" + wRoomNo + "'";
                                sCmd.CommandText = SQuery;
                                fnBindParam(sCmd, "@AllocCompanyId", CompId.Trim());
                                wRoomTId = Convert.ToString(sCmd.ExecuteScalar());

                                // TOT_ROOMS of the linked room's type is its capacity. When the
                                // type row is missing or has A_IND set, capacity stays 0, every
                                // date counts as over capacity, and no position is created.
                                SQuery = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS, ISNULL(OVER_BOOK_TYPE,0) AS OVER_BOOK_TYPE,ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM " +
                                " FO_ROOM_TYPE (NOLOCK) WHERE COMPANY_ID=@AllocCompanyId AND ROOM_TY_ID='" + wRoomTId + "' AND A_IND IS NULL";
                                sCmd.CommandText = SQuery;
                                fnBindParam(sCmd, "@AllocCompanyId", CompId);
                                sdr = sCmd.ExecuteReader();
                                DataTable wDataT1 = new DataTable();
                                wDataT1.Load(sdr);

                                int MaxNoOfRm, balRooms;
                                // balRooms is the single room being added on each date.
                                MaxNoOfRm = 0; balRooms = 1;

                                if (wDataT1.Rows.Count != 0)
                                {
                                    MaxNoOfRm = Convert.ToInt32(wDataT1.Rows[0]["TOT_ROOMS"].ToString().Trim());
                                }

                                SQuery = " Select DATEDIFF(d,'" + arrDt + "','" + deptDt + "')";
                                sCmd.CommandText = SQuery;
                                int diffDays = Convert.ToInt32(sCmd.ExecuteScalar());
                                if (diffDays == 0) diffDays = 1;

                                int[] sumRooms = new int[diffDays];
                                string fromDt = arrDt;
                                DataTable wDts2 = new DataTable();
                                wDts2.Columns.Add("Date");
                                wDts2.Columns.Add("ReservedRooms");
                                wDts2.Columns.Add("OverBooking");

                                // Walks every date from arrDt through deptDt inclusive. For
                                // arrival on day 10 and departure on day 12, it checks days 10, 11
                                // and 12; then fromDt becomes day 13, DATEDIFF gives -1, and the
                                // loop stops. The body always runs at least once.
                                while (true)
                                {

                                    // Sums the rooms of this type already held on the date by A,
                                    // B, M or R positions that are not 'O', excluding this
                                    // reservation's own positions with TRN_IND equal to noRooms.
                                    SQuery = "SELECT SUM(ROOMS) AS NOOFROOMS FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID = @AllocCompanyId" +
                                     " AND ROOM_TY_ID = '" + wRoomTId + "' AND STATUS_DT = '" + fromDt + "' AND " +
                                    "STATUS_IND IN ('A','B','M','R') And In_Out_Ind <> 'O' And (W_IND Is Null" + ((roomOver == 1) ? "" : " or W_IND = 2") + ") ";

                                    if (resNo != "") SQuery = SQuery + " AND ROOM_RESERVE_NO NOT IN " +
                                    "(SELECT ROOM_RESERVE_NO FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID = @AllocCompanyId" +
                                    " AND ROOM_TY_ID = '" + wRoomTId + "' AND STATUS_DT = '" + fromDt + "' AND STATUS_IND IN ('A','B','M','R') " +
                                    "AND IN_OUT_IND <> 'O' AND ROOM_RESERVE_NO = '" + resNo + "' AND TRN_IND = " + noRooms + "  )";
                                    SQuery += " GROUP BY STATUS_DT";
                                    sCmd.CommandText = SQuery;
                                    fnBindParam(sCmd, "@AllocCompanyId", CompId);
                                    wIssuedRms = 0;
                                    DataTable wDtIsR = new DataTable();
                                    sdr = sCmd.ExecuteReader();
                                    wDtIsR.Load(sdr);
                                    if (wDtIsR.Rows.Count != 0)
                                    {
                                        if (wDtIsR.Rows[0][0].ToString().Trim() != "") wIssuedRms = Convert.ToDecimal(wDtIsR.Rows[0][0].ToString().Trim());
                                    }
                                    // A date is over capacity when the held rooms plus one exceed
                                    // TOT_ROOMS. With 10 rooms and 10 held, 11 > 10, so ov = 100 ×
                                    // (10 + 1 − 10) / 10 = 10.00. Only the number of such rows is
                                    // used later.
                                    if (wIssuedRms + Convert.ToInt32(balRooms) > Convert.ToInt32(MaxNoOfRm))
                                    {
                                        string rstDt = fromDt;
                                        decimal ov = 0;
                                        if (Convert.ToInt32(MaxNoOfRm) > 0)
                                        {
                                            ov = 100 * Convert.ToDecimal(wIssuedRms + Convert.ToDecimal(balRooms) - Convert.ToDecimal(MaxNoOfRm)) / Convert.ToDecimal(MaxNoOfRm);
                                        }
                                        
                                        var newRow = wDts2.NewRow();
                                        newRow[0] = rstDt;
                                        newRow[1] = wIssuedRms + Convert.ToInt32(balRooms);
                                        newRow[2] = ov.ToString("#0.00");
                                        wDts2.Rows.Add(newRow);
                                    }
                                    // The server produces the next date in style 101 (mm/dd/yyyy),
                                    // so after the first pass fromDt is in a different format from
                                    // arrDt.
                                    SQuery = "SELECT CONVERT(VARCHAR,DATEADD(D,1,'" + fromDt + "'),101)";
                                    sCmd.CommandText = SQuery;
                                    fromDt = Convert.ToString(sCmd.ExecuteScalar());
                                    SQuery = "SELECT DATEDIFF(D,'" + fromDt + "','" + deptDt + "')";
                                    sCmd.CommandText = SQuery;
                                    string wNoDays = Convert.ToString(sCmd.ExecuteScalar());
                                    if (Convert.ToInt32(wNoDays) < 0)
                                    {
                                        break;
                                    }
                                }
                                // A 'V' position for the linked room is created only when no date
                                // is over capacity. resNo is used as its number and must parse as
                                // a long.
                                if (wDts2.Rows.Count == 0)
                                {
                                    fnCreateRmPos(sCmd, CompId, wRoomNo, arrDt, deptDt, wRoomTId, resNo, noOfRooms, "V", Convert.ToInt64(resNo), "1", "0", 0, vGArrTm, vGDepTm, vGDepTm, vGDepTm, curityDt);
                                }
                            }
                        }
                    }
                }

                // Also reached when the setting is not 4 or 5, when connId is 0, or when the group
                // has no matching rooms.
                r = true;
            }
            catch (System.Exception Ex)
            {
                r = false;
                throw new Exception(Ex.ToString());
            }
            finally
            {
                // Removes @AllocCompanyId from the shared command even though the caller bound it
                // first, so the caller must bind it again before its next query.
                fnUnbindParam(sCmd, "@AllocCompanyId");
            }
            return r;
        }

        /// <summary>
        /// Adds the parameter as VarChar only when it is missing and otherwise just updates its
        /// value, so repeated binding on the reused command keeps one parameter of that name. A
        /// null value is stored as "".
        /// </summary>
        private static void fnBindParam(SqlCommand cmd, string name, string value)
        {
            if (!cmd.Parameters.Contains(name)) cmd.Parameters.Add(name, SqlDbType.VarChar);
            cmd.Parameters[name].Value = value ?? "";
        }

        /// <summary>
        /// Removes the parameter by name only when it is present, so unbinding one that was never
        /// bound does nothing.
        /// </summary>
        private static void fnUnbindParam(SqlCommand cmd, string name)
        {
            if (cmd.Parameters.Contains(name)) cmd.Parameters.RemoveAt(name);
        }


    }
}
