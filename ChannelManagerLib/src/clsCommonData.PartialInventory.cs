/*
 * Builds the rows for a partial availability push for one company, hotel and channel, in a
 * blocking version and an awaiting version that follow the same steps. Indicators come from
 * FO_CONTROL and YYINTM0105, along with a cutoff time that is never earlier than strPMSCurDt.
 * Reservations, their newest history, room blocks, check-ins and their newest history changed
 * since that cutoff are then read. Each date range is passed to FnGetRmPosForGDS or
 * FnGetRmPosForGDSAsync, and the returned rows are gathered in dtMain. Finally dtMain is sorted
 * and cut to one row per status date and room type. SqlEsc prepares every quoted text value placed
 * in the SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal built by
        /// concatenation; for example a'b becomes a''b. A null input returns null, which string
        /// concatenation then adds as an empty string.
        /// </summary>
        private static string SqlEsc(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the availability rows to push for one hotel and channel, covering only what
        /// changed since the last partial update. It reads changed reservations and their latest
        /// history, room blocks, and check-ins with their latest history. Each one is expanded into
        /// per-date room positions by FnGetRmPosForGDS and gathered in dtMain. The result is
        /// reduced to one row per status date and room type. If no source returns rows, the table
        /// comes back with no columns and no rows.
        /// </summary>
        public DataTable fnGetPartialInventoryData(string crCompId, clsDbUtil objDb, string crHotelCode, string crGDSCode, string strPMSCurDt)
        {
            // Returned as it stands when no source query yields rows, which is why that result has
            // no columns.
            DataTable dtRmPosFilter = new DataTable();
            string strSQL = "";
            // The indicators stay 0 when FO_CONTROL or YYINTM0105 has no row for the keys given.
            int CB_N6_IND = 0;
            int CB_CONNECT_IND = 0;
            int CB_T1_IND = 0;
            int CB_O1_IND = 0;
            int CB_J_IND = 0;
            DataTable dtResult;
            try
            {
                // Only the first FO_CONTROL row for the company is used. ISNULL turns a missing
                // indicator into 0, so the Convert.ToInt16 calls below get "0" rather than an
                // empty string, which would throw a FormatException.
                strSQL = "SELECT ISNULL(N6_IND,0) AS N6_IND,ISNULL(CONNECT_IND,0) AS CONNECT_IND, ISNULL(J_IND,0) AS TRVAGENDIND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID = '" + SqlEsc(crCompId) + "'";
                dtResult = objDb.wsGetRows(strSQL);
                if (dtResult.Rows.Count > 0)
                {
                    CB_N6_IND = Convert.ToInt16(dtResult.Rows[0]["N6_IND"].ToString().Trim());
                    CB_CONNECT_IND = Convert.ToInt16(dtResult.Rows[0]["CONNECT_IND"].ToString().Trim());
                    CB_J_IND = Convert.ToInt16(dtResult.Rows[0]["TRVAGENDIND"].ToString().Trim());
                }
                // For channel code "IH" the J indicator is forced to 0 whatever FO_CONTROL holds.
                if (crGDSCode == "IH")
                {
                    CB_J_IND = 0;
                }
                string lstInvdate = strPMSCurDt;
                // When the row exists but LAST_INV_DT_PARTIAL is null, ISNULL falls back to the
                // server clock minus one day. Styles 111 and 108 join into "yyyy/mm/dd hh:mi:ss"
                // text, so this value always has a space between date and time, which the room
                // block query below relies on.
                strSQL = "SELECT ISNULL(T1_IND,0) AS T1_IND,ISNULL(O1_IND,0) AS OverBkInd, ISNULL(CONVERT(VARCHAR,LAST_INV_DT_PARTIAL,111) + ' ' + CONVERT(VARCHAR,LAST_INV_DT_PARTIAL,108),CONVERT(VARCHAR,GETDATE()-1,111) + ' ' + CONVERT(VARCHAR,GETDATE()-1,108)) AS LSTINVDATE FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID = '" + SqlEsc(crCompId) + "' AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID='" + SqlEsc(crGDSCode) + "'";
                DataTable dtCBIND = objDb.wsGetRows(strSQL);
                if (dtCBIND.Rows.Count > 0)
                {
                    CB_T1_IND = Convert.ToInt16(dtCBIND.Rows[0]["T1_IND"].ToString().Trim());
                    CB_O1_IND = Convert.ToInt16(dtCBIND.Rows[0]["OverBkInd"].ToString().Trim());
                    lstInvdate = dtCBIND.Rows[0]["LSTINVDATE"].ToString().Trim();
                }
                // lstInvdate stays strPMSCurDt when there is no YYINTM0105 row.
                DateTime dtlastInvUpDt = Convert.ToDateTime(lstInvdate);
                DateTime dtSysdate = Convert.ToDateTime(strPMSCurDt);
                // Keeps the cutoff at or after strPMSCurDt: a stamp from before it, such as the
                // previous evening, is replaced by strPMSCurDt itself, while a later stamp is
                // kept. Convert.ToDateTime parses with the current culture and throws on
                // unreadable text, which the outer catch wraps.
                if (dtlastInvUpDt < dtSysdate)
                {
                    lstInvdate = strPMSCurDt;
                }
                // Selects company reservations updated at or after the cutoff with status other
                // than 2, a room type mapped and active (A_IND=1) in YYINTM0107 for this hotel and
                // channel, and departure on or after strPMSCurDt. Dates come back as yyyy/mm/dd
                // text. BLOCK_ROOM_NO is taken from the newest FO_RESERVE1 history row whose
                // status is not 9.
                strSQL = " SELECT R.RESERVE_NO,ISNULL(R.RESERVE_STATUS, 0) AS RES_STS,CONVERT(VARCHAR, R.ARRIVAL_DT, 111) AS ARRIVAL_DT,CONVERT(VARCHAR, R.DEPARTURE_DT, 111) AS DEPARTURE_DT,"
                       + "  R.ROOM_TY_ID,(SELECT TOP 1 BLOCK_ROOM_NO FROM FO_RESERVE1 (NOLOCK) WHERE COMPANY_ID = R.COMPANY_ID AND RESERVE_NO = R.RESERVE_NO "
                       + "  AND RESERVE_STATUS NOT IN (9) ORDER BY UPDATE_DT DESC) AS BLOCK_ROOM_NO "
                       + "FROM FO_RESERVE R (NOLOCK) "
                       + " WHERE R.COMPANY_ID ='" + SqlEsc(crCompId) + "' AND R.UPDATE_DT >= '" + SqlEsc(lstInvdate) + "'"
                       + " AND R.RESERVE_STATUS NOT IN (2) AND R.ROOM_TY_ID IN ( "
                       + " SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID = '" + SqlEsc(crCompId) + "' "
                       + " AND INT_HOTEL_ID = '" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' "
                       + " AND A_IND = 1) AND R.DEPARTURE_DT >= '" + SqlEsc(strPMSCurDt) + "' ";

                DataTable dtResv = new DataTable();
                dtResv = objDb.wsGetRows(strSQL);

                // Collects the per-date rows from every source as text columns; a date and room
                // type pair may appear many times here until the reduction at the end.
                DataTable dtMain = new DataTable();
                dtMain.Columns.Add("STATUS_DT");
                dtMain.Columns.Add("ROOM_TY_ID");
                dtMain.Columns.Add("ROOMS");

                // Reservation numbers are kept in query order for the history pass that follows
                // this loop.
                List<string> llngResNos = new List<string>();
                string RESDT_F = "", RESDT_T = "", lstrRmTypeId = "";
                int serialno = 1;
                string blkroomno = "";
                string llngRes = "";
                if (dtResv.Rows.Count > 0)
                {
                    for (int i = 0; i < dtResv.Rows.Count; i++)
                    {
                        llngRes = dtResv.Rows[i]["RESERVE_NO"].ToString().Trim();
                        llngResNos.Add(llngRes);
                        RESDT_F = dtResv.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                        RESDT_T = dtResv.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                        lstrRmTypeId = dtResv.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                        // The reservation status goes to FnGetRmPosForGDS in the serialno
                        // argument; the query's ISNULL makes a missing status 0 rather than empty.
                        serialno = Convert.ToInt16(dtResv.Rows[i]["RES_STS"].ToString().Trim());
                        // Only status 9 with a non-empty reservation number reads BLOCK_ROOM_NO
                        // into blkroomno.
                        if (serialno == 9 && llngRes != "")
                        {
                            blkroomno = dtResv.Rows[i]["BLOCK_ROOM_NO"].ToString().Trim();
                        }
                        DataTable dtResult1 = new DataTable();
                        // The current stay is expanded with marker 1, the reservation number, its
                        // status and the block room number.
                        dtResult1 = FnGetRmPosForGDS(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 1, dtResv.Rows[i]["RESERVE_NO"].ToString().Trim(), crGDSCode, CB_N6_IND,
                            CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, serialno, blkroomno);
                        if (dtResult1.Rows.Count > 0)
                        {
                            // ImportRow copies each returned row into dtMain, matching columns by
                            // name. A row owned by dtResult1 cannot be added to another table
                            // directly.
                            var addRows = dtResult1.AsEnumerable().ToList();
                            addRows.ForEach(r => dtMain.ImportRow(r));
                        }
                    }
                }
                if (dtResv.Rows.Count > 0)
                {
                    // For each changed reservation, the newest FO_RESERVE1 row (TOP 1 by UPDATE_DT
                    // descending) supplies recorded dates and a room type, which are expanded as
                    // well. Both the current stay and the recorded one therefore add rows. No row
                    // is added when that history row lacks an active mapped room type or departs
                    // before strPMSCurDt. RESERVE_NO goes into the SQL as a bare number, not a
                    // quoted literal.
                    foreach (var llngResNo in llngResNos)
                    {
                        llngRes = llngResNo;

                        // Reservation Modification
                        strSQL = " SELECT TOP 1 CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT"
                          + ",ROOM_TY_ID "
                          + " FROM FO_RESERVE1 (NOLOCK) WHERE COMPANY_ID='" + SqlEsc(crCompId) + "' AND RESERVE_NO=" + llngRes
                          + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107  (NOLOCK) WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                          + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' "
                          + " AND A_IND=1)"
                          + " AND DEPARTURE_DT>='" + SqlEsc(strPMSCurDt) + "' ORDER BY UPDATE_DT DESC";
                        DataTable dtResvMod = new DataTable();
                        dtResvMod = objDb.wsGetRows(strSQL);
                        if (dtResvMod.Rows.Count > 0)
                        {
                            for (int i = 0; i < dtResvMod.Rows.Count; i++)
                            {
                                RESDT_F = dtResvMod.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                                RESDT_T = dtResvMod.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                                lstrRmTypeId = dtResvMod.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                                DataTable dtResvMod1 = new DataTable();
                                // History rows are expanded with status 1 and an empty block room
                                // number, unlike the current-stay call above.
                                dtResvMod1 = FnGetRmPosForGDS(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 1, llngRes, crGDSCode,
                                    CB_N6_IND, CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, 1, "");
                                if (dtResvMod1.Rows.Count > 0)
                                {
                                    var addRows = dtResvMod1.AsEnumerable().ToList();
                                    addRows.ForEach(r => dtMain.ImportRow(r));
                                }
                            }
                        }
                    }
                }

                // Room Block Condition
                string blockTime = "", blockTime1 = "";
                string[] blockSpltDt;
                string[] blockSpltTm;

                // Only a cutoff containing a space, like the text read from YYINTM0105, yields a
                // date and a time. For example, a time of "7:30:00" splits into "7", "30" and
                // "00". The hour is padded to "07", blockTime becomes "07.30", and blockTime1
                // keeps the date part.
                if (lstInvdate.Contains(" "))
                {
                    blockSpltDt = lstInvdate.Split(' ');
                    blockTime1 = blockSpltDt[0];
                    blockSpltTm = blockSpltDt[1].Split(':');
                    if (blockSpltTm[0].Length == 1) blockTime = "0" + blockSpltTm[0];
                    else blockTime = blockSpltTm[0];
                    blockTime = blockTime + "." + blockSpltTm[1];

                }
                // blockTime stays empty when the cutoff is strPMSCurDt text with no space, and
                // then a block qualifies only by UPDATE_DT. Both branches keep block types R and
                // M, active mapped room types, and TO_DT not before strPMSCurDt.
                if ((blockTime == ""))
                {
                    //Room Blocking Condition 
                    strSQL = "SELECT CONVERT(VARCHAR,FROM_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,TO_DT,111) AS DEPARTURE_DT"
                      + ",ROOM_TY_ID FROM FO_ROOM_BLOCK (NOLOCK) WHERE COMPANY_ID='" + SqlEsc(crCompId) + "'"
                      + " AND BLOCK_TY_ID IN('R','M') AND UPDATE_DT >='" + SqlEsc(lstInvdate) + "'"
                      + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) "
                      + "WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                      + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' "
                      + " AND A_IND=1) AND TO_DT>='" + SqlEsc(strPMSCurDt) + "'";
                }
                else
                {
                    // With a time, a block also qualifies when its R_DT is after the cutoff date,
                    // or on it with R_TM at or after the cutoff hour.minute. blockTime is inserted
                    // unquoted as a numeric literal.
                    strSQL = "SELECT CONVERT(VARCHAR,FROM_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,TO_DT,111) AS DEPARTURE_DT"
                      + ",ROOM_TY_ID FROM FO_ROOM_BLOCK (NOLOCK) WHERE COMPANY_ID='" + SqlEsc(crCompId) + "'"
                      + " AND BLOCK_TY_ID IN('R','M') AND (UPDATE_DT >='" + SqlEsc(lstInvdate) + "'"
                      + " OR R_DT > '" + SqlEsc(blockTime1) + "' OR (R_DT = '" + SqlEsc(blockTime1) + "' AND R_TM>=" + blockTime + ")) AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) "
                      + "WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                      + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' "
                      + " AND A_IND=1) AND TO_DT>='" + SqlEsc(strPMSCurDt) + "'";
                }


                DataTable dtBlkRoom = new DataTable();
                dtBlkRoom = objDb.wsGetRows(strSQL);
                // Every qualifying block is expanded on its own, so overlapping blocks add
                // repeated dates that the final reduction merges.
                if (dtBlkRoom.Rows.Count > 0)
                {
                    for (int i = 0; i < dtBlkRoom.Rows.Count; i++)
                    {
                        RESDT_F = dtBlkRoom.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                        RESDT_T = dtBlkRoom.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                        lstrRmTypeId = dtBlkRoom.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                        DataTable dtBlkRoom1 = new DataTable();
                        //Changed Date Range for Room Blocking
                        DateTime fromDate = Convert.ToDateTime(RESDT_F);
                        DateTime toDate = Convert.ToDateTime(RESDT_T);
                        // The block's range is widened by 20 days on each side before expansion. A
                        // block covering days 10 to 12 is evaluated from day -10 to day 32, so the
                        // 3 days grow to 43.
                        fromDate = fromDate.AddDays(-20);
                        toDate = toDate.AddDays(20);
                        // These strings use dashes, unlike the yyyy/mm/dd text returned by the
                        // queries; the same parse rules as above apply to the block dates.
                        RESDT_F = fromDate.ToString("yyyy-MM-dd");
                        RESDT_T = toDate.ToString("yyyy-MM-dd");
                        // Blocks are expanded with marker 0, number "0", status 1 and no block
                        // room number.
                        dtBlkRoom1 = FnGetRmPosForGDS(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 0, "0", crGDSCode, CB_N6_IND, CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, 1,"");
                        if (dtBlkRoom1.Rows.Count > 0)
                        {
                            // Each row is copied into a new dtMain row rather than added as is.
                            dtBlkRoom1.AsEnumerable().Select(Rm =>
                            {
                                // Field<string> needs STATUS_DT, ROOM_TY_ID and ROOMS to be string
                                // columns in the returned table; any other type throws
                                // InvalidCastException. NewRow only creates the row with dtMain's
                                // schema, and it joins dtMain when the ForEach calls Rows.Add.
                                DataRow newRow = dtMain.NewRow();
                                newRow["STATUS_DT"] = Rm.Field<string>("STATUS_DT");
                                newRow["ROOM_TY_ID"] = Rm.Field<string>("ROOM_TY_ID");
                                newRow["ROOMS"] = Rm.Field<string>("ROOMS");
                                return newRow;
                            }).ToList().ForEach(dtMain.Rows.Add);
                        }
                    }
                }
                // Check-in Condition
                DataTable dtCkin = new DataTable();
                // Any failure in the check-in part becomes a new Exception whose message is the
                // full text of the original, stack trace included. The outer catch wraps it again,
                // so callers see nested text and only the base Exception type.
                try
                {
                    string llngRegNo = "";
                    // Reads check-ins updated since the cutoff with the same room type mapping and
                    // departure filter. REG_NO identifies each stay for expansion, and RESERVE_NO
                    // is kept for the history pass.
                    strSQL = "SELECT RESERVE_NO,REG_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT"
                      + ",ROOM_TY_ID "
                      + " FROM FO_CHECKIN (NOLOCK) WHERE COMPANY_ID='" + SqlEsc(crCompId) + "' AND UPDATE_DT>='" + SqlEsc(lstInvdate) + "'"
                      + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                      + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' AND A_IND=1)"
                      + " AND DEPARTURE_DT>='" + SqlEsc(strPMSCurDt) + "'";
                    dtCkin = new DataTable();
                    dtCkin = objDb.wsGetRows(strSQL);

                    // May hold empty strings for check-ins with no reservation number; the loop
                    // below skips those.
                    List<string> llngResvNos = new List<string>();

                    if (dtCkin.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtCkin.Rows.Count; i++)
                        {
                            llngRegNo = "";
                            llngRegNo = dtCkin.Rows[i]["REG_NO"].ToString().Trim();
                            llngResvNos.Add(dtCkin.Rows[i]["RESERVE_NO"].ToString().Trim());
                            RESDT_F = dtCkin.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                            RESDT_T = dtCkin.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                            lstrRmTypeId = dtCkin.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                            // Each check-in stay is expanded under its registration number; no
                            // status or block room number is passed for it.
                            DataTable dtCkin1 = new DataTable();
                            // Check-ins are looked up by registration number with the 0 marker.
                            dtCkin1 = FnGetRmPosForGDS(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 0, llngRegNo, crGDSCode,
                                CB_N6_IND, CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, 1,"");
                            if (dtCkin1.Rows.Count > 0)
                            {
                                dtCkin1.AsEnumerable().ToList().ForEach(r => dtMain.ImportRow(r));
                            }
                        }
                    }

                    if (dtCkin.Rows.Count > 0)
                    {
                        // For each check-in's reservation number, up to two newest FO_CHECKIN1
                        // rows are expanded, each under its own REG_NO. Earlier dates or room
                        // types recorded there therefore add rows. A reservation listed on several
                        // check-ins is looked up once per check-in, and the repeated rows merge in
                        // the final reduction.
                        foreach (var llngResvNo in llngResvNos)
                        {
                            llngRes = llngResvNo;
                            if (llngRes != "")
                            {
                                strSQL = "SELECT TOP 2 REG_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT"
                              + ",ROOM_TY_ID "
                              + " FROM FO_CHECKIN1 (NOLOCK) WHERE  COMPANY_ID='" + SqlEsc(crCompId) + "' AND RESERVE_NO=" + llngRes
                              + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                              + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' AND A_IND=1 )"
                              + " AND DEPARTURE_DT>='" + SqlEsc(strPMSCurDt) + "' ORDER BY UPDATE_DT DESC";

                                DataTable dtCkin2 = new DataTable();
                                dtCkin2 = objDb.wsGetRows(strSQL);
                                if (dtCkin2.Rows.Count > 0)
                                {
                                    for (int i = 0; i < dtCkin2.Rows.Count; i++)
                                    {
                                        llngRegNo = "";
                                        llngRegNo = dtCkin2.Rows[i]["REG_NO"].ToString().Trim();
                                        RESDT_F = dtCkin2.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                                        RESDT_T = dtCkin2.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                                        lstrRmTypeId = dtCkin2.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                                        DataTable dtCkin3 = new DataTable();
                                        dtCkin3 = FnGetRmPosForGDS(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 0, llngRegNo, crGDSCode,
                                            CB_N6_IND, CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, 1,"");
                                        if (dtCkin3.Rows.Count > 0)
                                        {
                                            dtCkin3.AsEnumerable().ToList().ForEach(r => dtMain.ImportRow(r));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
                // The output is built only when at least one source query returned rows. If
                // sources returned rows but every expansion came back empty, the result has the
                // three columns and no rows.
                if (dtResv.Rows.Count > 0 || dtBlkRoom.Rows.Count > 0 || dtCkin.Rows.Count > 0)
                {
                    // Clone copies the three column definitions without any rows.
                    dtRmPosFilter = dtMain.Clone();
                    var dtV = dtMain.DefaultView;
                    // STATUS_DT is text in yyyy/MM/dd form, so sorting it as text also sorts it by
                    // date; each date's rows are then in room type order.
                    dtV.Sort = "STATUS_DT ASC, ROOM_TY_ID ASC";
                    // ToTable produces a new table in the view's sort order, which replaces dtMain
                    // for the grouping pass.
                    dtMain = dtV.ToTable();
                    string strStDt = "", strRmType = "";

                    DataRow dR = null;
                    // Because the rows are sorted, a change of date or room type from the previous
                    // row starts a new group. strStDt and strRmType start as "", so the first row
                    // always opens one, and the lambda updates them from one row to the next.
                    if (dtMain.Rows.Count > 0)
                        dtMain.AsEnumerable().ToList().ForEach(z =>
                        {

                            // A row is written for each date and room type, at its first row.
                            if (z.Field<string>("STATUS_DT") != strStDt || z.Field<string>("ROOM_TY_ID") != strRmType)
                            {
                                strStDt = z.Field<string>("STATUS_DT");
                                strRmType = z.Field<string>("ROOM_TY_ID");
                                dR = dtRmPosFilter.NewRow();
                                dR["STATUS_DT"] = strStDt;
                                dR["ROOM_TY_ID"] = strRmType;
                                // ROOMS is taken from the first row in the sorted dtMain with that
                                // date and room type; the other rows for the same pair are dropped
                                // whatever they hold. With rows of 4 and 6 rooms for one pair, the
                                // output keeps whichever the view lists first. A null ROOMS
                                // becomes DBNull, and each group scans the whole of dtMain again.
                                dR["ROOMS"] = (object)dtMain.AsEnumerable().Where(p => p.Field<string>("STATUS_DT") == strStDt && p.Field<string>("ROOM_TY_ID") == strRmType)
                                    .Select(p => p.Field<string>("ROOMS")).FirstOrDefault() ?? DBNull.Value;
                                dtRmPosFilter.Rows.Add(dR);
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, including the inner wrapped one, in a new Exception carrying
                // the full original text.
                throw new Exception(ex.ToString());
            }
            // Holds one row per status date and room type, ordered by date and then room type, or
            // no columns when nothing changed.
            return dtRmPosFilter;
        }

        /// <summary>
        /// Does the same steps as fnGetPartialInventoryData but awaits wsGetRowsAsync and
        /// FnGetRmPosForGDSAsync, passing the given connection to each call. Every call is awaited
        /// before the next starts, so the connection serves one command at a time and dtMain is
        /// filled in order. The result shape, including the column-less empty case, matches the
        /// blocking version.
        /// </summary>
        public async Task<DataTable> fnGetPartialInventoryDataAsync(string crCompId, clsDbUtil objDb, string crHotelCode,
            string crGDSCode, string strPMSCurDt, SqlConnection connection)
        {
            DataTable dtRmPosFilter = new DataTable();
            string strSQL = "";
            int CB_N6_IND = 0;
            int CB_CONNECT_IND = 0;
            int CB_T1_IND = 0;
            int CB_O1_IND = 0;
            int CB_J_IND = 0;
            DataTable dtResult;
            try
            {
                strSQL = "SELECT ISNULL(N6_IND,0) AS N6_IND,ISNULL(CONNECT_IND,0) AS CONNECT_IND, ISNULL(J_IND,0) AS TRVAGENDIND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID = '" + SqlEsc(crCompId) + "'";
                // Every query in this method receives the caller's connection; the method itself
                // neither opens nor closes it.
                dtResult = await objDb.wsGetRowsAsync(strSQL, connection);
                if (dtResult.Rows.Count > 0)
                {
                    CB_N6_IND = Convert.ToInt16(dtResult.Rows[0]["N6_IND"].ToString().Trim());
                    CB_CONNECT_IND = Convert.ToInt16(dtResult.Rows[0]["CONNECT_IND"].ToString().Trim());
                    CB_J_IND = Convert.ToInt16(dtResult.Rows[0]["TRVAGENDIND"].ToString().Trim());
                }
                // The J indicator is zeroed for the "IH" channel here too.
                if (crGDSCode == "IH")
                {
                    CB_J_IND = 0;
                }
                string lstInvdate = strPMSCurDt;
                // A null LAST_INV_DT_PARTIAL falls back to the database server's clock minus one
                // day, not to strPMSCurDt.
                strSQL = "SELECT ISNULL(T1_IND,0) AS T1_IND,ISNULL(O1_IND,0) AS OverBkInd, ISNULL(CONVERT(VARCHAR,LAST_INV_DT_PARTIAL,111) + ' ' + CONVERT(VARCHAR,LAST_INV_DT_PARTIAL,108),CONVERT(VARCHAR,GETDATE()-1,111) + ' ' + CONVERT(VARCHAR,GETDATE()-1,108)) AS LSTINVDATE FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID = '" + SqlEsc(crCompId) + "' AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID='" + SqlEsc(crGDSCode) + "'";
                DataTable dtCBIND = await objDb.wsGetRowsAsync(strSQL, connection);
                if (dtCBIND.Rows.Count > 0)
                {
                    CB_T1_IND = Convert.ToInt16(dtCBIND.Rows[0]["T1_IND"].ToString().Trim());
                    CB_O1_IND = Convert.ToInt16(dtCBIND.Rows[0]["OverBkInd"].ToString().Trim());
                    lstInvdate = dtCBIND.Rows[0]["LSTINVDATE"].ToString().Trim();
                }
                // A missing YYINTM0105 row leaves lstInvdate at strPMSCurDt.
                DateTime dtlastInvUpDt = Convert.ToDateTime(lstInvdate);
                DateTime dtSysdate = Convert.ToDateTime(strPMSCurDt);
                // A stamp later than strPMSCurDt is kept, so only changes after that moment are
                // read; an earlier one is lifted to strPMSCurDt.
                if (dtlastInvUpDt < dtSysdate)
                {
                    lstInvdate = strPMSCurDt;
                }
                strSQL = " SELECT R.RESERVE_NO,ISNULL(R.RESERVE_STATUS, 0) AS RES_STS,CONVERT(VARCHAR, R.ARRIVAL_DT, 111) AS ARRIVAL_DT,CONVERT(VARCHAR, R.DEPARTURE_DT, 111) AS DEPARTURE_DT,"
                       + "  R.ROOM_TY_ID,(SELECT TOP 1 BLOCK_ROOM_NO FROM FO_RESERVE1 (NOLOCK) WHERE COMPANY_ID = R.COMPANY_ID AND RESERVE_NO = R.RESERVE_NO "
                       + "  AND RESERVE_STATUS NOT IN (9) ORDER BY UPDATE_DT DESC) AS BLOCK_ROOM_NO "
                       + "FROM FO_RESERVE R (NOLOCK) "
                       + " WHERE R.COMPANY_ID ='" + SqlEsc(crCompId) + "' AND R.UPDATE_DT >= '" + SqlEsc(lstInvdate) + "'"
                       + " AND R.RESERVE_STATUS NOT IN (2) AND R.ROOM_TY_ID IN ( "
                       + " SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID = '" + SqlEsc(crCompId) + "' "
                       + " AND INT_HOTEL_ID = '" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' "
                       + " AND A_IND = 1) AND R.DEPARTURE_DT >= '" + SqlEsc(strPMSCurDt) + "' ";

                DataTable dtResv = new DataTable();
                // Same reservation filter as the blocking version; rows arrive as text dates in
                // yyyy/mm/dd form.
                dtResv = await objDb.wsGetRowsAsync(strSQL,connection);

                DataTable dtMain = new DataTable();
                dtMain.Columns.Add("STATUS_DT");
                dtMain.Columns.Add("ROOM_TY_ID");
                dtMain.Columns.Add("ROOMS");

                List<string> llngResNos = new List<string>();
                string RESDT_F = "", RESDT_T = "", lstrRmTypeId = "";
                int serialno = 1;
                string blkroomno = "";
                string llngRes = "";
                if (dtResv.Rows.Count > 0)
                {
                    for (int i = 0; i < dtResv.Rows.Count; i++)
                    {
                        llngRes = dtResv.Rows[i]["RESERVE_NO"].ToString().Trim();
                        llngResNos.Add(llngRes);
                        RESDT_F = dtResv.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                        RESDT_T = dtResv.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                        lstrRmTypeId = dtResv.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                        serialno = Convert.ToInt16(dtResv.Rows[i]["RES_STS"].ToString().Trim());
                        // blkroomno changes only for status 9 rows with a reservation number.
                        if (serialno == 9 && llngRes != "")
                        {
                            blkroomno = dtResv.Rows[i]["BLOCK_ROOM_NO"].ToString().Trim();
                        }
                        DataTable dtResult1 = new DataTable();
                        // Reservations are expanded one at a time, each awaited before the next
                        // row is read.
                        dtResult1 = await FnGetRmPosForGDSAsync(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 1, dtResv.Rows[i]["RESERVE_NO"].ToString().Trim(), crGDSCode, CB_N6_IND,
                            CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, serialno, blkroomno, connection);
                        if (dtResult1.Rows.Count > 0)
                        {
                            var addRows = dtResult1.AsEnumerable().ToList();
                            addRows.ForEach(r => dtMain.ImportRow(r));
                        }
                    }
                }
                if (dtResv.Rows.Count > 0)
                {
                    // History pass: the newest FO_RESERVE1 row of each changed reservation adds
                    // its recorded dates and room type.
                    foreach (var llngResNo in llngResNos)
                    {
                        llngRes = llngResNo;

                        // Reservation Modification
                        strSQL = " SELECT TOP 1 CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT"
                          + ",ROOM_TY_ID "
                          + " FROM FO_RESERVE1 (NOLOCK) WHERE COMPANY_ID='" + SqlEsc(crCompId) + "' AND RESERVE_NO=" + llngRes
                          + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107  (NOLOCK) WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                          + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' "
                          + " AND A_IND=1)"
                          + " AND DEPARTURE_DT>='" + SqlEsc(strPMSCurDt) + "' ORDER BY UPDATE_DT DESC";
                        DataTable dtResvMod = new DataTable();
                        dtResvMod = await objDb.wsGetRowsAsync(strSQL, connection);
                        if (dtResvMod.Rows.Count > 0)
                        {
                            for (int i = 0; i < dtResvMod.Rows.Count; i++)
                            {
                                RESDT_F = dtResvMod.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                                RESDT_T = dtResvMod.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                                lstrRmTypeId = dtResvMod.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                                DataTable dtResvMod1 = new DataTable();
                                dtResvMod1 = await FnGetRmPosForGDSAsync(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 1, llngRes, crGDSCode,
                                    CB_N6_IND, CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, 1, "", connection);
                                if (dtResvMod1.Rows.Count > 0)
                                {
                                    var addRows = dtResvMod1.AsEnumerable().ToList();
                                    addRows.ForEach(r => dtMain.ImportRow(r));
                                }
                            }
                        }
                    }
                }

                // Room Block Condition
                string blockTime = "", blockTime1 = "";
                string[] blockSpltDt;
                string[] blockSpltTm;

                // Splits a "date time" cutoff into the date and an "hh.mm" value; for example
                // "7:30:00" gives "07.30".
                if (lstInvdate.Contains(" "))
                {
                    blockSpltDt = lstInvdate.Split(' ');
                    blockTime1 = blockSpltDt[0];
                    blockSpltTm = blockSpltDt[1].Split(':');
                    if (blockSpltTm[0].Length == 1) blockTime = "0" + blockSpltTm[0];
                    else blockTime = blockSpltTm[0];
                    blockTime = blockTime + "." + blockSpltTm[1];

                }
                // A cutoff with no time part selects blocks by UPDATE_DT alone.
                if ((blockTime == ""))
                {
                    //Room Blocking Condition 
                    strSQL = "SELECT CONVERT(VARCHAR,FROM_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,TO_DT,111) AS DEPARTURE_DT"
                      + ",ROOM_TY_ID FROM FO_ROOM_BLOCK (NOLOCK) WHERE COMPANY_ID='" + SqlEsc(crCompId) + "'"
                      + " AND BLOCK_TY_ID IN('R','M') AND UPDATE_DT >='" + SqlEsc(lstInvdate) + "'"
                      + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) "
                      + "WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                      + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' "
                      + " AND A_IND=1) AND TO_DT>='" + SqlEsc(strPMSCurDt) + "'";
                }
                else
                {
                    // Blocks also qualify by R_DT after the cutoff date, or on it with R_TM at or
                    // above the hour.minute number. For example, R_TM 7.45 passes a blockTime of
                    // 07.30, and 7.15 does not.
                    strSQL = "SELECT CONVERT(VARCHAR,FROM_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,TO_DT,111) AS DEPARTURE_DT"
                      + ",ROOM_TY_ID FROM FO_ROOM_BLOCK (NOLOCK) WHERE COMPANY_ID='" + SqlEsc(crCompId) + "'"
                      + " AND BLOCK_TY_ID IN('R','M') AND (UPDATE_DT >='" + SqlEsc(lstInvdate) + "'"
                      + " OR R_DT > '" + SqlEsc(blockTime1) + "' OR (R_DT = '" + SqlEsc(blockTime1) + "' AND R_TM>=" + blockTime + ")) AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) "
                      + "WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                      + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' "
                      + " AND A_IND=1) AND TO_DT>='" + SqlEsc(strPMSCurDt) + "'";
                }


                DataTable dtBlkRoom = new DataTable();
                dtBlkRoom = await objDb.wsGetRowsAsync(strSQL,connection);
                if (dtBlkRoom.Rows.Count > 0)
                {
                    for (int i = 0; i < dtBlkRoom.Rows.Count; i++)
                    {
                        RESDT_F = dtBlkRoom.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                        RESDT_T = dtBlkRoom.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                        lstrRmTypeId = dtBlkRoom.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                        DataTable dtBlkRoom1 = new DataTable();
                        //Changed Date Range for Room Blocking
                        DateTime fromDate = Convert.ToDateTime(RESDT_F);
                        DateTime toDate = Convert.ToDateTime(RESDT_T);
                        // Widens each block by 20 days on both sides; a one-day block becomes a
                        // 41-day span.
                        fromDate = fromDate.AddDays(-20);
                        toDate = toDate.AddDays(20);
                        RESDT_F = fromDate.ToString("yyyy-MM-dd");
                        RESDT_T = toDate.ToString("yyyy-MM-dd");
                        // Blocks use marker 0 and number "0", like the blocking version.
                        dtBlkRoom1 = await FnGetRmPosForGDSAsync(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 0, "0", crGDSCode, CB_N6_IND, CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, 1, "",connection);
                        if (dtBlkRoom1.Rows.Count > 0)
                        {
                            // Each row is copied into a new dtMain row.
                            dtBlkRoom1.AsEnumerable().Select(Rm =>
                            {
                                // A fresh dtMain row receives the three string values, since the
                                // returned row cannot join dtMain directly.
                                DataRow newRow = dtMain.NewRow();
                                newRow["STATUS_DT"] = Rm.Field<string>("STATUS_DT");
                                newRow["ROOM_TY_ID"] = Rm.Field<string>("ROOM_TY_ID");
                                newRow["ROOMS"] = Rm.Field<string>("ROOMS");
                                return newRow;
                            }).ToList().ForEach(dtMain.Rows.Add);
                        }
                    }
                }
                // Check-in Condition
                DataTable dtCkin = new DataTable();
                // Failures here are wrapped into a message-only Exception and wrapped again by the
                // outer catch.
                try
                {
                    string llngRegNo = "";
                    strSQL = "SELECT RESERVE_NO,REG_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT"
                      + ",ROOM_TY_ID "
                      + " FROM FO_CHECKIN (NOLOCK) WHERE COMPANY_ID='" + SqlEsc(crCompId) + "' AND UPDATE_DT>='" + SqlEsc(lstInvdate) + "'"
                      + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                      + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' AND A_IND=1)"
                      + " AND DEPARTURE_DT>='" + SqlEsc(strPMSCurDt) + "'";
                    dtCkin = new DataTable();
                    // Check-ins changed since the cutoff; REG_NO drives expansion and RESERVE_NO
                    // feeds the history pass.
                    dtCkin = await objDb.wsGetRowsAsync(strSQL, connection);

                    List<string> llngResvNos = new List<string>();

                    if (dtCkin.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtCkin.Rows.Count; i++)
                        {
                            llngRegNo = "";
                            llngRegNo = dtCkin.Rows[i]["REG_NO"].ToString().Trim();
                            llngResvNos.Add(dtCkin.Rows[i]["RESERVE_NO"].ToString().Trim());
                            RESDT_F = dtCkin.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                            RESDT_T = dtCkin.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                            lstrRmTypeId = dtCkin.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                            DataTable dtCkin1 = new DataTable();
                            dtCkin1 = await FnGetRmPosForGDSAsync(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 0, llngRegNo, crGDSCode,
                                CB_N6_IND, CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, 1,"",connection);
                            if (dtCkin1.Rows.Count > 0)
                            {
                                dtCkin1.AsEnumerable().ToList().ForEach(r => dtMain.ImportRow(r));
                            }
                        }
                    }

                    if (dtCkin.Rows.Count > 0)
                    {
                        // Non-empty reservation numbers look up their two newest FO_CHECKIN1 rows,
                        // each expanded under its own REG_NO.
                        foreach (var llngResvNo in llngResvNos)
                        {
                            llngRes = llngResvNo;
                            if (llngRes != "")
                            {
                                strSQL = "SELECT TOP 2 REG_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT"
                              + ",ROOM_TY_ID "
                              + " FROM FO_CHECKIN1 (NOLOCK) WHERE  COMPANY_ID='" + SqlEsc(crCompId) + "' AND RESERVE_NO=" + llngRes
                              + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID ='" + SqlEsc(crCompId) + "' "
                              + " AND INT_HOTEL_ID='" + SqlEsc(crHotelCode) + "' AND CM_ID ='" + SqlEsc(crGDSCode) + "' AND A_IND=1 )"
                              + " AND DEPARTURE_DT>='" + SqlEsc(strPMSCurDt) + "' ORDER BY UPDATE_DT DESC";

                                DataTable dtCkin2 = new DataTable();
                                dtCkin2 = await objDb.wsGetRowsAsync(strSQL, connection);
                                if (dtCkin2.Rows.Count > 0)
                                {
                                    for (int i = 0; i < dtCkin2.Rows.Count; i++)
                                    {
                                        llngRegNo = "";
                                        llngRegNo = dtCkin2.Rows[i]["REG_NO"].ToString().Trim();
                                        RESDT_F = dtCkin2.Rows[i]["ARRIVAL_DT"].ToString().Trim();
                                        RESDT_T = dtCkin2.Rows[i]["DEPARTURE_DT"].ToString().Trim();
                                        lstrRmTypeId = dtCkin2.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                                        DataTable dtCkin3 = new DataTable();
                                        dtCkin3 = await FnGetRmPosForGDSAsync(crCompId, RESDT_F, RESDT_T, lstrRmTypeId, objDb, 0, llngRegNo, crGDSCode,
                                            CB_N6_IND, CB_CONNECT_IND, CB_J_IND, CB_T1_IND, CB_O1_IND, 1,"",connection);
                                        if (dtCkin3.Rows.Count > 0)
                                        {
                                            dtCkin3.AsEnumerable().ToList().ForEach(r => dtMain.ImportRow(r));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
                // Builds output only when a source query returned rows; otherwise the column-less
                // table is returned.
                if (dtResv.Rows.Count > 0 || dtBlkRoom.Rows.Count > 0 || dtCkin.Rows.Count > 0)
                {
                    dtRmPosFilter = dtMain.Clone();
                    var dtV = dtMain.DefaultView;
                    // Text sort on yyyy/MM/dd matches date order; each date's rows are then in
                    // room type order.
                    dtV.Sort = "STATUS_DT ASC, ROOM_TY_ID ASC";
                    // The sorted copy replaces dtMain so that equal date and room type pairs sit
                    // next to each other.
                    dtMain = dtV.ToTable();
                    string strStDt = "", strRmType = "";

                    DataRow dR = null;
                    // The first row of each pair opens a group; the later rows of the same pair
                    // are skipped.
                    if (dtMain.Rows.Count > 0)
                        dtMain.AsEnumerable().ToList().ForEach(z =>
                        {

                            // A row is written for each date and room type, at its first row.
                            if (z.Field<string>("STATUS_DT") != strStDt || z.Field<string>("ROOM_TY_ID") != strRmType)
                            {
                                strStDt = z.Field<string>("STATUS_DT");
                                strRmType = z.Field<string>("ROOM_TY_ID");
                                dR = dtRmPosFilter.NewRow();
                                dR["STATUS_DT"] = strStDt;
                                dR["ROOM_TY_ID"] = strRmType;
                                // Keeps the first matching row's ROOMS value, or DBNull when it is
                                // null.
                                dR["ROOMS"] = (object)dtMain.AsEnumerable().Where(p => p.Field<string>("STATUS_DT") == strStDt && p.Field<string>("ROOM_TY_ID") == strRmType)
                                    .Select(p => p.Field<string>("ROOMS")).FirstOrDefault() ?? DBNull.Value;
                                dtRmPosFilter.Rows.Add(dR);
                            }
                        });
                }
            }
            catch (Exception ex)
            {
                // The outer wrap applies to every step of the method, including failures already
                // wrapped above.
                throw new Exception(ex.ToString());
            }
            // Same shape as the blocking version: one row per date and room type, or no columns
            // when nothing changed.
            return dtRmPosFilter;
        }

    }
}
