/*
 * Maintains the per-day room position rows in FO_ROOM_POS and picks a free room number. Every step
 * runs through one SqlCommand supplied by the caller, and each helper overwrites that command's
 * text and parameters in turn. fnSetQuery is the shared step that loads SQL and positional @p0,
 * @p1… parameters into the command before each execution. fnCreateRmPos and fnRoomPosCreateRmAss
 * walk from a start date to a departure date, inserting one row per day with in/out markers and
 * start and end times. fnRetVaccantRoom lists candidate rooms, trying guest-preferred rooms first,
 * and filters them through fnChkUnReleasedBlkAll and fnChkUnReleasedMngmtBlk, which count blocks
 * that have passed their end time today.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        private static void fnSetQuery(SqlCommand sCmd, string sql, params object[] values)
        {
            // Clearing first is required because the same command is reused for many statements,
            // and leftover names would clash with the new @p0.
            sCmd.Parameters.Clear();
            sCmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                sCmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        }

        /// <summary>
        /// Rebuilds the room position rows for one reservation. It clears old rows for the same
        /// status, then inserts one row per day from the later of the current date and arrival
        /// through departure. Any error is rethrown as a new Exception whose message holds the full
        /// text of the original, including its stack trace.
        /// </summary>
        private void fnCreateRmPos(SqlCommand sCmd, string compId, string roomNo, string ArrDt, string DeptDt, string RmtyId, string ResNo, int Rms, string cStatus, Int64 cRegBlockNo, string cTrnInd, string cSrNo, int stsAInd, string arrHr, string deptHr, string start_Time, string End_Time, string strCurrDt)
        {
            try
            {

                DateTime CurrDt, stDt, endDt;
                string Strtm = string.Empty;
                string endTm = string.Empty;
                string inst_Rm_St = string.Empty;
                Int16 Trn_Ind = 0;
                string iSrNo = "";
                int Sr_No = 0;
                string AStatus = string.Empty;
                string sqlString = string.Empty;
                DataTable dt;
                SqlDataReader dr_l;
                // For status V nothing is deleted, so earlier rows stay and the existence check
                // further down prevents duplicates.
                if (cStatus.Trim() != "V")
                {
                    sqlString = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@p0 AND ROOM_RESERVE_NO=@p1";
                    sqlString = sqlString + " AND STATUS_IND=@p2";
                    // @p3 (the block number) is always bound but is filtered on only for status G.
                    // With no transaction indicator, rows with TRN_IND 1 are targeted, which
                    // matches the default used for inserts below.
                    if (cStatus.Trim() == "G") sqlString += " AND REG_BLOCK_NO=@p3";
                    if (cTrnInd.Trim() != "") sqlString = sqlString + " AND TRN_IND=@p4"; else sqlString += " AND TRN_IND=1";
                    fnSetQuery(sCmd, sqlString, compId, roomNo, cStatus.Trim(), cRegBlockNo, cTrnInd.Trim());
                    sCmd.ExecuteNonQuery();
                    // The same delete runs again with the company id trimmed, but only for a G row
                    // tied to a nonzero block and a nonblank reserve number.
                    if ((roomNo != "") && (cStatus.Trim() == "G") && (cRegBlockNo != 0))
                    {
                        sqlString = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@p0 AND ROOM_RESERVE_NO=@p1";
                        sqlString = sqlString + " AND STATUS_IND=@p2";
                        if (cStatus.Trim() == "G") sqlString += " AND REG_BLOCK_NO=@p3";
                        if (cTrnInd.Trim() != "") sqlString = sqlString + " AND TRN_IND=@p4"; else sqlString += " AND TRN_IND=1";
                        fnSetQuery(sCmd, sqlString, compId.Trim(), roomNo, cStatus.Trim(), cRegBlockNo, cTrnInd.Trim());
                        sCmd.ExecuteNonQuery();
                    }
                }
                // All three strings must parse as dates, or Convert.ToDateTime throws and the
                // catch rethrows.
                CurrDt = Convert.ToDateTime(strCurrDt);
                stDt = Convert.ToDateTime(ArrDt);
                endDt = Convert.ToDateTime(DeptDt);
                TimeSpan t = stDt - CurrDt;
                // Convert.ToInt32 rounds the day difference. The walk starts on the arrival day
                // only when arrival is later than the current date; otherwise past days are
                // skipped and the walk starts from the current date.
                if (Convert.ToInt32(t.TotalDays) > 0)
                {
                    CurrDt = stDt;
                }
                TimeSpan p = endDt - stDt;
                Int32 diffdt = Convert.ToInt32((p.TotalDays).ToString().Replace('-', ' '));
                Int32 dCnt = 0;
                // For whole-day dates the body runs p.TotalDays + 1 times starting from CurrDt,
                // counting both ends. Example: arrival day 10, departure day 12, current day 8
                // gives CurrDt 10 and rows for days 10, 11 and 12.
                do
                {
                    // Only the arrival day uses the real arrival hour, and other days start at
                    // 00:00. Likewise only the departure day ends at the departure hour, and
                    // others end at 23:59. The comparisons use ToString, so the time-of-day parts
                    // of the dates must match as well as the dates.
                    if (stDt.ToString().Trim() != CurrDt.ToString().Trim()) Strtm = "00:00";
                    else Strtm = arrHr.Trim();
                    if (endDt.ToString().Trim() != CurrDt.ToString().Trim()) endTm = "23:59";
                    else endTm = deptHr.Trim();
                    // A non-numeric transaction indicator makes Convert.ToInt16 throw.
                    if (cTrnInd.Trim() != "") Trn_Ind = Convert.ToInt16(cTrnInd);
                    else Trn_Ind = 1;
                    switch (cStatus.ToUpper().Trim())
                    {
                        case "A":
                            if (stDt == endDt) inst_Rm_St = "B";
                            else
                            {
                                if (CurrDt == stDt) inst_Rm_St = "I";
                                else if (CurrDt == endDt) inst_Rm_St = "O"; else inst_Rm_St = " ";
                            }
                            break;
                        case "B":
                            if (CurrDt == endDt) inst_Rm_St = "O";
                            else inst_Rm_St = " ";
                            break;
                        case "V":
                            if (CurrDt == endDt) inst_Rm_St = "X";
                            else inst_Rm_St = " ";
                            break;
                        default: inst_Rm_St = " ";
                            break;
                    }
                    // Times are stored with dots instead of colons, so 14:30 becomes 14.30. If the
                    // chosen hour is blank, the start_Time or End_Time argument passed in is kept,
                    // after the same conversion.
                    if (Strtm.Trim() != "") start_Time = Strtm.Replace(":", ".");
                    if (endTm.Trim() != "") End_Time = endTm.Replace(":", ".");
                    start_Time = start_Time.Replace(":", ".");
                    End_Time = End_Time.Replace(":", ".");
                    // The serial number depends on the transaction indicator. Indicator 2 takes
                    // cSrNo. Indicator 4 takes one more than the highest SR_NO stored for this
                    // day, room type, status, reserve number and indicator, which is 1 when none
                    // exists. Everything else gets 0.
                    if (cTrnInd.Trim() == "2") iSrNo = cSrNo.ToString();
                    else if (cTrnInd.Trim() == "4")
                    {
                        sqlString = "Select ISNULL(MAX(SR_NO),0) as SR_NO " +
                                    " From FO_ROOM_POS (NOLOCK) Where Company_Id = @p0 And Status_Dt = " +
                                    "@p1 And Room_Ty_Id = @p2 And Status_Ind = @p3 " +
                                    " And Room_Reserve_No = @p4 And Trn_Ind = @p5";
                        fnSetQuery(sCmd, sqlString, compId.Trim(), wsInit.csDate.wFormatDate(CurrDt), RmtyId.Trim(), cStatus.Trim(), roomNo, Convert.ToInt16(cTrnInd));
                        iSrNo = Convert.ToString(sCmd.ExecuteScalar());
                        iSrNo = Convert.ToString(Convert.ToInt16(iSrNo) + 1);
                    }
                    else
                    {
                        iSrNo = "0";
                    }
                    if (iSrNo.Trim() != "") Sr_No = Convert.ToInt16(iSrNo);
                    else Sr_No = 0;
                    // Any stsAInd other than 1, 2 or 3 keeps the value from the previous day,
                    // which starts as an empty string. G and V always end with NULL.
                    if (stsAInd == 1)
                        AStatus = "NULL";
                    else if (stsAInd == 2)
                        AStatus = "1";
                    else if (stsAInd == 3)
                        AStatus = "2";
                    if (cStatus.Trim() == "G" || cStatus.Trim() == "V") 
                        AStatus = "NULL";
                    // The lookup matches on all key columns, including START_TM. A day that
                    // already has its row is skipped, so rerunning adds no duplicates.
                    sqlString = "SELECT * FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID=@p0 AND STATUS_DT=" +
                                        "@p1 AND ROOM_TY_ID=@p2 AND STATUS_IND=@p3 AND ROOM_RESERVE_NO=" +
                                        "@p4 AND TRN_IND=@p5 AND SR_NO=@p6 AND START_TM=@p7";
                    dt = new DataTable();
                    fnSetQuery(sCmd, sqlString, compId.Trim(), wsInit.csDate.wFormatDate(CurrDt), RmtyId.Trim(), cStatus.Trim(), roomNo, Trn_Ind, Sr_No, start_Time);
                    dr_l = sCmd.ExecuteReader();
                    dt.Load(dr_l);
                    if (dt.Rows.Count == 0)
                    {
                        sqlString = "INSERT INTO FO_ROOM_POS(COMPANY_ID,STATUS_DT,ROOM_TY_ID,STATUS_IND,ROOM_RESERVE_NO,ROOMS,TRN_IND,IN_OUT_IND,REG_BLOCK_NO,START_TM,END_TM,SR_NO,W_IND) " +
                                    "VALUES(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12)";
                        // The "NULL" marker becomes a database NULL here. Other AStatus values,
                        // including the empty string, are stored as text.
                        fnSetQuery(sCmd, sqlString, compId.Trim(), wsInit.csDate.wFormatDate(CurrDt), RmtyId.Trim(), cStatus.Trim(), roomNo, Rms,
                                    Trn_Ind, inst_Rm_St, cRegBlockNo, start_Time, End_Time, Sr_No, AStatus == "NULL" ? DBNull.Value : (object)AStatus);
                        sCmd.ExecuteNonQuery();
                    }
                    CurrDt = CurrDt.AddDays(1);
                    dCnt++;
                } while (dCnt<= p.TotalDays);
                // Clearing leaves the shared command with an empty parameter list for its next
                // user.
                sCmd.Parameters.Clear();
            }
            catch (Exception exc)
            {
                throw new Exception(exc.ToString());
            }
        }

        /// <summary>
        /// Writes one FO_ROOM_POS row per day for a room assignment, starting at the later of the
        /// accounting date and cFromDt and ending on cToDt, with SQL Server doing the date
        /// arithmetic. Returns false when an insert affects no rows or any exception occurs, and
        /// true otherwise. Rows already written for earlier days are not removed by this method.
        /// </summary>
        private Boolean fnRoomPosCreateRmAss(string AccountDt, string cStatus, string cFromDt, string cToDt, int cRooms, string vGRmTy, string sRoomNo, int C_Block_No, string cTrnInd, string cStartTm, string cEndTm, string CurrTm, string compId,SqlCommand sCmd)
        {
            string strCurrdate = "";
            string currTm = "";
            string endTm = "";
            int srNo = 0;
            string Qry = "";
            string execScalar = "";
            try
            {
                string Diff;
                Hashtable hsTable;
                // DATEDIFF is positive when cFromDt is after AccountDt. A future arrival therefore
                // starts on its own date, while a past one starts at the accounting date.
                Qry = "SELECT DATEDIFF(D,@p0,@p1)";
                fnSetQuery(sCmd, Qry, AccountDt, cFromDt);
                Diff = Convert.ToString(sCmd.ExecuteScalar()).Trim();

                if (Convert.ToInt32(Diff) > 0) strCurrdate = cFromDt;
                else strCurrdate = AccountDt;

                // This is a do-while, so at least one row is written even when the start date is
                // already past cToDt.
                do
                {
                    hsTable = new Hashtable();
                    // Dates are matched by plain string equality. After the first pass strCurrdate
                    // comes from CONVERT style 111 (yyyy/mm/dd), so cFromDt and cToDt must use the
                    // same form for the first-day and last-day rules to apply.
                    if (cFromDt.Trim() != strCurrdate.Trim()) currTm = "00:00";
                    else currTm = cStartTm;
                    if (cToDt != strCurrdate) endTm = "23:59";
                    else endTm = cEndTm;
                    hsTable.Add("COMPANY_ID", compId); hsTable.Add("STATUS_DT", strCurrdate); hsTable.Add("ROOM_TY_ID", vGRmTy); hsTable.Add("STATUS_IND", cStatus); 
                    hsTable.Add("ROOM_RESERVE_NO", sRoomNo); hsTable.Add("ROOMS", cRooms);
                    if (cTrnInd.Trim() != "") hsTable.Add("TRN_IND", cTrnInd);
                    else hsTable.Add("TRN_IND", 1);
                    string inf = "";
                    // Uses the same codes as fnCreateRmPos, except that unmarked days get an empty
                    // string and status V gets no departure marker.
                    if (cStatus.Trim() == "A")
                    {
                        if (cFromDt.Trim() == cToDt.Trim())
                            inf = "B";
                        else
                        {
                            if (strCurrdate.Trim() == cFromDt.Trim())
                                inf = "I";
                            else if (strCurrdate.Trim() == cToDt.Trim())
                                inf = "O";
                            else
                                inf = "";

                        }
                    }
                    else if (cStatus.Trim() == "B")
                    {
                        if (strCurrdate.Trim() == cToDt.Trim())
                            inf = "O";
                        else
                            inf = "";

                    }
                    else
                    {
                        inf = "";
                    }
                    hsTable.Add("IN_OUT_IND", inf);

                    hsTable.Add("REG_BLOCK_NO", C_Block_No);
                    // A blank start or end time on a boundary day falls back to the CurrTm
                    // argument, also with colons turned into dots.
                    if (currTm.Trim() != "") hsTable.Add("START_TM", currTm.Replace(':', '.'));
                    else hsTable.Add("START_TM", CurrTm.Replace(':', '.'));
                    if (endTm.Trim() != "") hsTable.Add("END_TM", endTm.Replace(':', '.'));
                    else hsTable.Add("END_TM", CurrTm.Replace(':', '.'));

                    execScalar = "";
                    // For indicator 4 the lookup matches ROOM_RESERVE_NO against the block number.
                    // srNo becomes 1 when the lookup finds nothing; otherwise it is one more than
                    // its value on the previous day's pass.
                    if (cTrnInd.Trim() == "4")
                    {
                        Qry = "SELECT MAX(SR_NO) FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID = @p0 " + "AND STATUS_DT = @p1 AND ROOM_TY_ID = @p2 " + "AND STATUS_IND = @p3 AND ROOM_RESERVE_NO = @p4 AND TRN_IND = @p5";
                        fnSetQuery(sCmd, Qry, compId, strCurrdate, vGRmTy, cStatus, C_Block_No.ToString(), cTrnInd);
                        execScalar = Convert.ToString(sCmd.ExecuteScalar()).Trim();
                        if (execScalar == "") srNo = 0;
                        srNo = srNo + 1;
                    }
                    else
                    {
                        srNo = 0;
                    }
                    if (srNo != 0) hsTable.Add("SR_NO", srNo);
                    else hsTable.Add("SR_NO", 0);
                    // The insert text comes from wInsertQry, built from the column table, and runs
                    // with no parameters. fnSetQuery here only clears the parameters left by the
                    // MAX lookup.
                    Qry = wsInit.cDbUntility.wInsertQry("FO_ROOM_POS", hsTable);
                    fnSetQuery(sCmd, Qry);
                    string execNonquery = Convert.ToString(sCmd.ExecuteNonQuery());
                    if (execNonquery == "0")
                    {
                        return false;
                    }
                    // Style 111 yields yyyy/mm/dd, and the loop stops once the next day is later
                    // than cToDt. Example: from day 10 to day 12 it inserts 10, 11 and 12; after
                    // 12, day 13 gives DATEDIFF -1 and the loop breaks.
                    Qry = "SELECT CONVERT(VARCHAR,DATEADD(D,1,@p0),111)";
                    fnSetQuery(sCmd, Qry, strCurrdate);
                    strCurrdate = Convert.ToString(sCmd.ExecuteScalar());
                    Qry = "SELECT DATEDIFF (D,@p0,@p1)";
                    fnSetQuery(sCmd, Qry, strCurrdate, cToDt);
                    Int32 diffdt = Convert.ToInt32(sCmd.ExecuteScalar());
                    if (diffdt < 0)
                        break;
                } while (true);
                sCmd.Parameters.Clear();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the number of a room of type RoomTy that can be given out, or an empty string
        /// when none qualifies. Candidates come from one of three queries chosen by Options and are
        /// checked in order. The first one that passes is returned, so each query's ORDER BY
        /// decides priority.
        /// </summary>
        private string fnRetVaccantRoom(string RoomTy, string vfromDt, string vToDt, string FromTm, string ToTm, string GuestIds, string Options, string chkRmSeq, string chkFlrPref, int GG_IND, int M1_IND, string CurrDt, string CurrTm, string Floorno, string compId,SqlCommand sCmd)
        {
            string nRmNo = "";
            Boolean _Status = false;
            string vStrtdt = "";
            string g_Rm = "";
            string qry = "";
            string strLog = "";
            // Guest preferences in FO_GUEST are read under the company id returned here, while all
            // other queries use compId.
            string compID =GetMCompanyId(compId, sCmd);
            // A result of "1" limits every candidate query to ROOM_CAT_ID 'P'; anything else
            // limits it to 'R'.
            String AppRoom = fnRetIsItPMRoom(RoomTy, compId, sCmd, "1");
            string qry2 = "SELECT ISNULL(LEAST_USE_DAY,0)AS LEAST_USE_DAY FROM FO_CONT (NOLOCK) WHERE COMPANY_ID=@p0";
            fnSetQuery(sCmd, qry2, compId);
            string LeastUseDay = Convert.ToString(sCmd.ExecuteScalar());

            // Only the first row is read, so an empty MST_INST_CONT makes Rows[0] throw. The two
            // flags choose which table holds guests' preferred rooms.
            string qry3 = "SELECT ISNULL(C1_IND,0)AS C1_IND,ISNULL(J1_IND,0)AS J1_IND FROM MST_INST_CONT (NOLOCK)";
            fnSetQuery(sCmd, qry3);
            DataTable dtC = new DataTable();
            SqlDataReader dr = sCmd.ExecuteReader();
            dtC.Load(dr);
            int C1_IND = dtC.Rows[0]["C1_IND"].ToString().Trim() == "1" ? 1 : 0;
            int J1_IND = dtC.Rows[0]["J1_IND"].ToString().Trim() == "1" ? 1 : 0;


            // Option 1 looks back LEAST_USE_DAY days from CurrDt, and the result, in yyyy/mm/dd
            // form, becomes the lower bound of the TRN_DT range. For other options vStrtdt stays
            // empty.
            if (Options.Trim() == "1")
            {
                vStrtdt = CurrDt.Trim();
                qry2 = "SELECT  CONVERT(VARCHAR, DATEADD(D, " + Convert.ToInt32(LeastUseDay) * -1 + ", @p0),111) AS STRDT";
                fnSetQuery(sCmd, qry2, wsInit.csDate.wFormatDate(vStrtdt));
                vStrtdt = Convert.ToString(sCmd.ExecuteScalar()).Trim();
            }

            // When preference checking is on, the guest's preferred rooms become an extra IN
            // filter for the first search pass.
            if (!_Status && chkRmSeq.Trim() == "1")
            {
                if ((C1_IND == 1) && (J1_IND == 1))
                {
                    qry2 = "SELECT PRF_RM AS FAVOUR_ROOM FROM  AAFO0M1911 (NOLOCK) WHERE COMPANY_ID =@p0 AND GST_ID =@p1 AND PRF_RM IS NOT NULL";
                    fnSetQuery(sCmd, qry2, compId, GuestIds);
                }
                else
                {
                    qry2 = " SELECT FAVOUR_ROOM FROM FO_GUEST (NOLOCK) WHERE COMPANY_ID =@p0 AND GUEST_ID=@p1";
                    fnSetQuery(sCmd, qry2, compID, GuestIds);
                }
                DataTable dtGuest = new DataTable();
                dr = sCmd.ExecuteReader();
                dtGuest.Load(dr);
                if (dtGuest.Rows.Count > 0)
                {
                    for (int m = 0; m < dtGuest.Rows.Count; m++)
                    {
                        if (dtGuest.Rows[m]["FAVOUR_ROOM"].ToString().Trim() != "")
                        {
                            // Values containing a quote are skipped, which keeps the pasted list
                            // inside its quotes. A comma list such as 101,102 becomes ROOM_NO IN
                            // ('101','102'). Each qualifying row overwrites g_Rm, so the last one
                            // wins, and the alias matches the table each option's query reads
                            // ROOM_NO from.
                            if (!dtGuest.Rows[m]["FAVOUR_ROOM"].ToString().Trim().Contains("'"))
                            {
                                _Status = true;
                                if (Options.Trim() == "1")
                                {
                                    g_Rm = " AND B.ROOM_NO IN ('" + dtGuest.Rows[m]["FAVOUR_ROOM"].ToString().Trim().Replace(",", "','") + "')";
                                }
                                else if (Options.Trim() == "3")
                                {
                                    g_Rm = " AND A.ROOM_NO IN ('" + dtGuest.Rows[m]["FAVOUR_ROOM"].ToString().Trim().Replace(",", "','") + "')";
                                }
                                else
                                {
                                    g_Rm = " AND ROOM_NO IN ('" + dtGuest.Rows[m]["FAVOUR_ROOM"].ToString().Trim().Replace(",", "','") + "')";
                                }
                            }
                        }
                    }
                }
            }

            // Runs at most twice. The first pass is filtered by preferred rooms. A second pass
            // over all rooms of the type, with g_Rm cleared, happens only if a filter was set and
            // no room was found.
            while (true)
            {
                // Option 1 ranks rooms by usage records in FO_ROOM_MIS_REV between vStrtdt and
                // vToDt. Ordering by LEAST_USE_DAY minus the count, descending, puts the least
                // used rooms first, with ties broken by room number. Rooms with no record in that
                // range are not listed.
                if (Options.Trim() == "1")
                {
                    qry = "SELECT A.ROOM_NO,B.ROOM_STATUS_IND FROM FO_ROOM_MIS_REV A (NOLOCK), FO_ROOM B (NOLOCK) "
                        + "WHERE A.COMPANY_ID = B.COMPANY_ID AND A.ROOM_NO = B.ROOM_NO AND  A.COMPANY_ID = @p0 ";
                    if (AppRoom == "1")
                        qry += " AND ROOM_CAT_ID = 'P' ";
                    else
                        qry += " AND ROOM_CAT_ID = 'R' ";
                    if (chkFlrPref.Trim() == "1" && Floorno != "")
                    {
                        qry += "  And B.FLOOR_NO=@p1  ";
                    }
                    qry += " AND A.TRN_DT BETWEEN @p3"
                        + " AND @p4 AND  B.ROOM_TY_ID = @p2"
                        + "" + g_Rm + " GROUP BY A.ROOM_NO, B.ROOM_STATUS_IND "
                        + " ORDER BY " + Convert.ToInt32(LeastUseDay) + " - COUNT(A.ROOM_NO)  DESC , A.ROOM_NO";
                }
                else
                {
                    // Option 3 ranks rooms by their latest CHECK_OUT_DT in FO_GUEST_VISITS, oldest
                    // first, so the room empty longest comes first. Rooms never visited are not
                    // listed.
                    if (Options.Trim() == "3")
                    {
                        qry = "SELECT MAX(CHECK_OUT_DT) AS LAST_DT,B.ROOM_NO,A.ROOM_STATUS_IND "
                            + "FROM FO_ROOM A,FO_GUEST_VISITS B WHERE A.COMPANY_ID = B.COMPANY_ID AND  A.ROOM_NO = B.ROOM_NO AND A.COMPANY_ID = @p0 ";
                        if (AppRoom == "1")
                            qry += " AND ROOM_CAT_ID = 'P' ";
                        else
                            qry += " AND ROOM_CAT_ID = 'R' ";

                        if (chkFlrPref.Trim() == "1" && Floorno != "")
                        {
                            qry += "  And A.FLOOR_NO=@p1  ";
                        }
                        qry += " AND ROOM_TY_ID = @p2 "
                            + "" + g_Rm + " GROUP BY B.ROOM_NO,A.ROOM_STATUS_IND ORDER BY LAST_DT";
                    }
                    else
                    {
                        // Other options read FO_ROOM directly. Rooms are ordered by floor when
                        // floor preference is "1", by J_IND for option 2, and by room number when
                        // both settings are blank.
                        qry = "SELECT ROOM_NO, ROOM_STATUS_IND FROM FO_ROOM (NOLOCK) WHERE COMPANY_ID = @p0 ";
                        if (AppRoom == "1")
                            qry += " AND ROOM_CAT_ID = 'P' ";
                        else
                            qry += " AND ROOM_CAT_ID = 'R' ";
                        if (chkFlrPref.Trim() == "1" && Floorno != "")
                        {
                            qry += "  And FLOOR_NO=@p1  ";
                        }
                        qry += " AND ROOM_TY_ID = @p2" + g_Rm + " ORDER BY ";
                        if (chkFlrPref.Trim() == "1")
                            qry += " FLOOR_NO,";
                        if (Options.Trim() == "2")
                            qry += " J_IND";
                        if (chkFlrPref.Trim() == "" && Options.Trim() == "")
                            qry += " ROOM_NO";
                    }
                }
                // One fixed argument list serves all three queries. @p1 is referenced only with
                // floor preference, and @p3 and @p4 only by option 1.
                fnSetQuery(sCmd, qry, compId, (Floorno ?? "").Trim(), RoomTy, vStrtdt, vToDt);
                dr = sCmd.ExecuteReader();
                DataTable dtRooms = new DataTable();
                dtRooms.Load(dr);
                sCmd.Parameters.Clear();

                g_Rm = "";
                strLog = "";
                string strRmNo, strGlobalTime = "";
                // A room counted by fnLoadBlkRooms is passed over first. A room with status D is
                // returned unless it has an unreleased management block. A room with status V is
                // passed over if either block check finds anything. Any other status is returned
                // directly.
                if (dtRooms.Rows.Count > 0)
                {
                    for (int n = 0; n < dtRooms.Rows.Count; n++)
                    {
                        strRmNo = dtRooms.Rows[n]["ROOM_NO"].ToString().Trim();
                        if (fnLoadBlkRooms(strRmNo, RoomTy, vfromDt, vToDt, ToTm, FromTm, M1_IND, CurrDt, CurrTm, compId, sCmd) > 0)
                        {
                            strLog = "Method Name:-fnLoadBlkRooms - Room No:-" + strRmNo + " Room Type:- " + RoomTy + " Arrival Date:-" + vfromDt + " Departure Date:- " + vToDt;
                            strGlobalTime = fnGetGlobalTime(sCmd, compId);
                            continue;
                        }
                        else if (dtRooms.Rows[n]["Room_Status_Ind"].ToString().Trim() == "D" && fnChkUnReleasedMngmtBlk(strRmNo, sCmd, compId) > 0)
                        {
                            strLog = "Method Name:-dtRooms.Rows[n][Room_Status_Ind].ToString().Trim() == D- Room No:-" + strRmNo + " Room Type:- " + RoomTy + " Arrival Date:-" + vfromDt + " Departure Date:- " + vToDt;
                            strGlobalTime = fnGetGlobalTime(sCmd, compId);
                            continue;
                        }
                        else if (dtRooms.Rows[n]["Room_Status_Ind"].ToString().Trim() == "D")
                        {
                            nRmNo = strRmNo;
                            return nRmNo;
                        }
                        else if (dtRooms.Rows[n]["Room_Status_Ind"].ToString().Trim() == "V" && fnChkUnReleasedBlkAll(strRmNo, vToDt, ToTm, CurrDt, CurrTm, GG_IND, compId,sCmd) > 0)
                        {
                            strLog = "Method Name:-dtRooms.Rows[n][Room_Status_Ind].ToString().Trim() = V- Room No:-" + strRmNo + " Room Type:- " + RoomTy + " Arrival Date:-" + vfromDt + " Departure Date:- " + vToDt;
                            strGlobalTime = fnGetGlobalTime(sCmd, compId);
                            continue;
                        }
                        else if (dtRooms.Rows[n]["Room_Status_Ind"].ToString().Trim() == "V" && fnChkUnReleasedMngmtBlk(strRmNo, sCmd, compId) > 0)
                        {
                            strLog = "Method Name:-dtRooms.Rows[n][Room_Status_Ind].ToString().Trim() = V-2(fnChkUnReleasedMngmtBlk) Room No:-" + strRmNo + " Room Type:- " + RoomTy + " Arrival Date:-" + vfromDt + " Departure Date:- " + vToDt;
                            strGlobalTime = fnGetGlobalTime(sCmd, compId);
                            continue;
                        }
                        else
                        {
                            nRmNo = strRmNo;
                            if (nRmNo != "")
                            {
                                return nRmNo;
                            }
                        }
                    }
                }
                // When the filtered pass set _Status, clearing it makes the next pass the last
                // one.
                if (!_Status)
                {
                    break;
                }
                _Status = false;
            }
            // Reached only when no room qualified, so nRmNo is empty here.
            return nRmNo;
        }



        /// <summary>
        /// Counts reasons a vacant room cannot be given out, for a result of 0 to 2. It adds 1 when
        /// at least one reservation block (type R, status 1 or 2) ending today has already passed
        /// its end time. It adds another 1 when GG_IND is 1 and the room has G, M, R or V position
        /// rows on Todt that start after the current time.
        /// </summary>
        private int fnChkUnReleasedBlkAll(string RoomNo, string Todt, string Totm, string vSysDt, string vSysTm,int GG_IND, string compId,SqlCommand sCmd)
        {
            int cRec = 0;
            string qry = "";
            string qry2 = "";
            DataTable chkdt1 = new DataTable();
            string strGlobalTime = fnGetGlobalTime(sCmd, compId);
            // fnGetGlobalTime's text must hold a date, a space and a time of at least five
            // characters, or the split or Substring throws. currTm keeps hours and minutes, such
            // as 14:30.
            string[] dtTmArrey = strGlobalTime.Split(' ');
            string currDt = dtTmArrey[0];
            string currTm = dtTmArrey[1].Substring(0, 5);
            // A blank departure date falls back to the system date for the position check.
            if (Todt.Trim() == "") Todt = vSysDt;
                // TO_DT >= today makes the TO_DT < today branch unmatchable. The filter therefore
                // reduces to blocks whose TO_DT is today and whose TO_TM, stored with dots, is
                // earlier than now.
                qry = " SELECT COUNT(*) AS COUNT FROM FO_ROOM_BLOCK (NOLOCK) WHERE COMPANY_ID = @p0 "
                + "AND ROOM_NO=@p1 AND BLOCK_TY_ID = 'R' AND  (BLOCK_STATUS = 1 OR  BLOCK_STATUS = 2) "
                + "AND TO_DT >= @p2 AND FROM_DT <= @p2 AND  (TO_DT < @p2 "
                + "OR ( TO_DT = @p2 AND TO_TM < REPLACE(@p3,':','.') )) ";
                fnSetQuery(sCmd, qry, compId, RoomNo, currDt.Trim(), currTm.Trim());
                chkdt1 = new DataTable();
                SqlDataReader dr = sCmd.ExecuteReader();
                chkdt1.Load(dr);
                // COUNT(*) always returns one row, so cRec becomes 1 when the count is positive
                // and stays 0 otherwise.
                if (chkdt1.Rows.Count > 0)
                {
                    
                    if (Convert.ToInt16(chkdt1.Rows[0]["COUNT"].ToString().Trim()) > 0)
                    {
                        cRec = chkdt1.Rows.Count;
                    }
                }

                if (GG_IND == 1)
                {
                    // In SQL Server, SUBSTRING from position 0 with length 6 yields the first five
                    // characters. That is the same hh:mm that currTm already holds, before the
                    // colon is replaced.
                    qry2 = "SELECT COUNT(*) AS COUNT FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID=@p0 AND STATUS_DT=@p1 AND  START_TM >REPLACE(SUBSTRING(@p2,0,6),':','.') "
                    + "AND STATUS_IND IN ('G', 'M', 'R','V') AND ROOM_RESERVE_NO=@p3";
                    fnSetQuery(sCmd, qry2, compId, Todt, currTm.Trim(), RoomNo);
                    DataTable chkdt2 = new DataTable();
                    dr = sCmd.ExecuteReader();
                    chkdt2.Load(dr);
                    if (chkdt2.Rows.Count>0)
                    {
                        if (Convert.ToInt16(chkdt2.Rows[0]["COUNT"].ToString().Trim()) > 0)
                        {
                            cRec++;
                        }
                    }

                }
            sCmd.Parameters.Clear();
            return cRec;
        }

        /// <summary>
        /// Counts unreleased management blocks (type M, status 1 or 2) on a room, meaning those
        /// whose TO_DT is today and whose TO_TM is earlier than now. When GG_IND is set in FO_CONT,
        /// the count of today's M position rows starting after now is returned instead. Any result
        /// above 0 makes fnRetVaccantRoom skip the room.
        /// </summary>
        private int fnChkUnReleasedMngmtBlk(string RoomNo, SqlCommand sCmd,string compId)
        {
            int cRec = 0;
            string currDt = "";
            string currTm = "";
            string strDate = "";
            // Only GG_IND is read, and FO_CONT must have a row for this company or Rows[0] throws.
            string strContQry = "SELECT GG_IND, Z2_IND, M1_IND FROM FO_CONT (NOLOCK) WHERE COMPANY_ID=@p0";
            fnSetQuery(sCmd, strContQry, compId);
                    SqlDataReader dr = sCmd.ExecuteReader();
            DataTable chkParam = new DataTable();
            chkParam.Load(dr);
            sCmd.Parameters.Clear();
            int gg = (chkParam.Rows[0]["GG_IND"].ToString() == "" ? 0 : Convert.ToInt32(chkParam.Rows[0]["GG_IND"].ToString()));
            string strDtTm = fnGetGlobalTime(sCmd, compId);
            string[] strDt = strDtTm.Split(' ');
            currDt = strDt[0];
            currTm = strDt[1].Substring(0, 5);
            // The dotted form compares directly with the TO_TM and START_TM strings.
            currTm = currTm.Replace(":", ".");
            DataTable Blk;
            string strQry;
            strQry = "SELECT COUNT(*) AS TOTRMBLK FROM FO_ROOM_BLOCK (NOLOCK) WHERE COMPANY_ID = @p0 AND ROOM_NO = @p1  "
                    + "AND BLOCK_TY_ID = 'M' AND (BLOCK_STATUS = 1 OR  BLOCK_STATUS = 2) AND  TO_DT >= @p2 AND FROM_DT <= @p2 AND "
                    + "(TO_DT   < @p2 OR (TO_DT = @p2 AND TO_TM < @p3 ))";
            Blk = new DataTable();
            fnSetQuery(sCmd, strQry, compId, RoomNo, currDt, currTm);
            dr = sCmd.ExecuteReader();
            Blk.Load(dr);
            if (Blk.Rows.Count > 0)
            {
                // Unlike fnChkUnReleasedBlkAll, this returns the actual count rather than 0 or 1.
                cRec = (Blk.Rows[0]["TOTRMBLK"].ToString() == "" ? 0 : Convert.ToInt32(Blk.Rows[0]["TOTRMBLK"].ToString().Trim()));
            }
            if (gg == 1)
            {
                strQry = " SELECT COUNT(*)AS COUNT FROM FO_ROOM_POS (NOLOCK) WHERE COMPANY_ID = @p0 AND STATUS_DT=@p1 "
                        + " AND START_TM > @p2 AND STATUS_IND IN ( 'M') AND ROOM_RESERVE_NO = @p3";
                fnSetQuery(sCmd, strQry, compId, currDt, currTm, RoomNo);
                strDate = Convert.ToString(sCmd.ExecuteScalar()).Trim();
                // COUNT(*) always yields a value, so when gg is 1 this count replaces the block
                // count rather than adding to it.
                if (strDate != "")
                {
                    cRec = (strDate == "" ? 0 : Convert.ToInt32(strDate));
                }
            }
            sCmd.Parameters.Clear();
            return cRec;
        }
    }

}
