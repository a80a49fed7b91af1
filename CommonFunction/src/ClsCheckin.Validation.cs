/*
 * Validates a front-office check-in: fncheckmandatorcheckin checks the stay dates against the
 * business date and the night-audit flags, fnAllotmentChk checks room count, maintenance blocks
 * and block details, and chkRoomBlockAlert lists room-position entries that collide with a
 * requested stay. Every step is a small parameterised query run through the shared sqlconn
 * connection and sda adapter fields, each opened, filled and closed before the next starts, so no
 * connection is held between calls. The shared glbalTm field picks the clock: empty means the
 * server's GETDATE(), anything else is passed as the offset to SWITCHOFFSET(SYSDATETIMEOFFSET(),
 * ...). Validation failures come back as message text in the ref error argument, and
 * chkRoomBlockAlert returns its conflicts as a DataTable.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
 
using System.Data.Sql;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace CommonFunction
{
    public partial class ClsCheckin
    {
        // ========== fncheckmandatorcheckin ==========
        /// <summary>
        /// Validates dates for check-in and returns the resulting message.
        /// </summary>
        public string fncheckmandatorcheckin(string ArrDt, string ArrTm, string DepDt, string DepTm,
                                             string RoomNo, string RoomTy, string CompanyId, ref string Errmsg)
        {
            string ssql = "";
            string cDt = "";
            int nAuditFlag = 0;
            int nB18Flag = 0;
            int nCCFlag = 0;

            // Each query fills a fresh DataTable, while sda is the shared adapter field and is
            // replaced on every query.
            DataTable dt, dt2, dtdiff;
            double diffDays;

            // Only CC_IND is read from this row; it gates the whole business-date and audit block
            // below and defaults to 0 when the column is NULL.
            ssql = "select ISNULL(GG_IND,0) AS GG_IND,ISNULL(CC_IND,0) AS CC_IND,"
                 + (glbalTm.Trim() == "" ? "Convert(varchar,getdate(),101) + ' ' + Convert(varchar,getdate(),108)" : "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @GlbalTm)) ,108),8) ")
                 + " AS CURDTTM from fo_cont where company_id = @CompanyId";

            dt = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(ssql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@GlbalTm", glbalTm.Trim());
            sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId ?? "");
            sda.Fill(dt);
            sqlconn.Close();

            // With no fo_cont row nCCFlag stays 0 and the method goes straight to the
            // arrival/departure order check.
            if (dt != null && dt.Rows.Count > 0)
                nCCFlag = Convert.ToInt32(dt.Rows[0]["CC_IND"].ToString().Trim());

            if (nCCFlag == 1)
            {
                // CUR_DT comes back as yyyy/mm/dd text (style 111), which Convert.ToDateTime then
                // parses for the comparison with the arrival date.
                ssql = " SELECT CONVERT(Varchar,CUR_DT,111) AS CUR_DT, ISNULL(AUDIT_IND,0) AS AUDIT_IND,ISNULL(B18_Ind,0) AS B18_Ind FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";
                dt2 = new DataTable();
                sqlconn.Open();
                sda = new SqlDataAdapter(ssql, sqlconn);
                sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId.Trim());
                sda.Fill(dt2);
                sqlconn.Close();

                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    cDt = dt2.Rows[0]["CUR_DT"].ToString().Trim();
                    nAuditFlag = Convert.ToInt32(dt2.Rows[0]["AUDIT_IND"].ToString().Trim());
                    nB18Flag = Convert.ToInt32(dt2.Rows[0]["B18_Ind"].ToString().Trim());
                }

                // Both values are compared as DateTime, so any time part carried in ArrDt makes
                // them unequal.
                DateTime cur_dt_Date = Convert.ToDateTime(cDt);
                DateTime ArrDt_Date = Convert.ToDateTime(ArrDt);

                // Arrival Date must equal System date before the night process
                if (cur_dt_Date != ArrDt_Date && nAuditFlag != 1)
                {
                    Errmsg = "Pl. Redo the CheckIn. Night Audit is completed for the Arrival Date.";
                    return Errmsg;
                }

                // While the audit flag is set, the stay is accepted only if it is not reversed and
                // does not start before today, and the arrival is then moved past the business
                // date.
                if (nAuditFlag == 1)
                {
                    // DATEDIFF(d, start, end) returns end minus start in days, so diffDays is
                    // arrival minus departure: arrival on day 10 and departure on day 12 gives -2,
                    // and any positive value means the departure is earlier.
                    ssql = "SELECT DATEDIFF(\"d\",@DepDt,@ArrDt) AS DIFFDATE";
                    dtdiff = new DataTable();
                    sqlconn.Open();
                    sda = new SqlDataAdapter(ssql, sqlconn);
                    sda.SelectCommand.Parameters.AddWithValue("@DepDt", DepDt.Trim());
                    sda.SelectCommand.Parameters.AddWithValue("@ArrDt", ArrDt.Trim());
                    sda.Fill(dtdiff);
                    sqlconn.Close();

                    diffDays = 0;
                    if (dtdiff != null && dtdiff.Rows.Count > 0)
                    {
                        // A NULL result reads as empty text and is treated as 0 days, which counts
                        // as passing.
                        if (dtdiff.Rows[0]["DIFFDATE"].ToString().Trim() != "")
                            diffDays = Convert.ToDouble(dtdiff.Rows[0]["DIFFDATE"].ToString().Trim());
                        else
                            diffDays = 0;
                    }

                    // DiffDtFrmTodays is today minus arrival in whole days, since style 101 drops
                    // the time; arrival today gives 0, tomorrow -1, yesterday 1.
                    if (glbalTm.Trim() == "")
                        ssql = "SELECT DATEDIFF(\"d\",@ArrDt,convert(varchar,getdate(),101)) AS DIFFDATE";
                    else
                        ssql = "SELECT DATEDIFF(\"d\",@ArrDt,convert(varchar,SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm),101)) AS DIFFDATE";

                    DataTable dt3 = new DataTable();
                    sqlconn.Open();
                    sda = new SqlDataAdapter(ssql, sqlconn);
                    sda.SelectCommand.Parameters.AddWithValue("@ArrDt", ArrDt.Trim());
                    sda.SelectCommand.Parameters.AddWithValue("@GlbalTm", glbalTm.Trim());
                    sda.Fill(dt3);
                    sqlconn.Close();

                    double DiffDtFrmTodays = 0;
                    if (dt3 != null && dt3.Rows.Count > 0)
                    {
                        if (dt3.Rows[0]["DIFFDATE"].ToString().Trim() != "")
                            DiffDtFrmTodays = Convert.ToDouble(dt3.Rows[0]["DIFFDATE"].ToString().Trim());
                        else
                            DiffDtFrmTodays = 0;
                    }

                    // Both must hold. Example: arrival today and departure two days on gives
                    // diffDays -2 and DiffDtFrmTodays 0, so it passes; an arrival of yesterday
                    // gives DiffDtFrmTodays 1 and the redo message.
                    if (diffDays <= 0 && DiffDtFrmTodays <= 0)
                    {
                        if (nAuditFlag == 1)
                        {
                            // Errmsg is set here but execution continues, so this text is what the
                            // method returns unless the departure check below overwrites it.
                            Errmsg = "Night Audit in Progress.";
                            // TODAY is the business date plus one day as yyyy/mm/dd; CURTM is the
                            // first five characters of hh:mi:ss, e.g. 14:35, because SUBSTRING
                            // from position 0 for 6 characters yields five.
                            if (glbalTm.Trim() == "")
                                ssql = "SELECT Convert(Varchar(10), DATEADD(DAY,1,@CurDt),111) AS TODAY,SUBSTRING(CONVERT(VARCHAR,GETDATE(),108),0,6) AS CURTM";
                            else
                                ssql = "SELECT Convert(Varchar(10), DATEADD(DAY,1,@CurDt),111) AS TODAY,SUBSTRING(CONVERT(VARCHAR,SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm),108),0,6) AS CURTM";

                            DataTable dt4 = new DataTable();
                            sqlconn.Open();
                            sda = new SqlDataAdapter(ssql, sqlconn);
                            sda.SelectCommand.Parameters.AddWithValue("@CurDt", cDt);
                            sda.SelectCommand.Parameters.AddWithValue("@GlbalTm", glbalTm.Trim());
                            sda.Fill(dt4);
                            sqlconn.Close();

                            if (dt4 != null && dt4.Rows.Count > 0)
                            {
                                // The replaced ArrDt is what the final departure check measures
                                // from, so a departure on the business date itself now gives -1
                                // and fails with the departure message.
                                ArrDt = dt4.Rows[0]["TODAY"].ToString().Trim();
                                ArrTm = dt4.Rows[0]["CURTM"].ToString().Trim();
                            }
                        }
                        else
                        {
                            ArrTm = "23:59";
                        }
                    }
                    else
                    {
                        // Reached when the stay is reversed or the arrival lies before today while
                        // the audit flag is set.
                        Errmsg = "Pl. Redo the CheckIn. Night Audit in Progress...";
                        return Errmsg;
                    }
                }
            }

            // Runs whenever no earlier check returned, whatever the flags, and measures departure
            // minus arrival: 0 for a same-day stay, which is allowed, and negative only when the
            // departure is earlier.
            ssql = "SELECT DATEDIFF(\"d\",@ArrDt,@DepDt) AS DIFFDATE";
            DataTable dt5 = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(ssql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@ArrDt", ArrDt.Trim());
            sda.SelectCommand.Parameters.AddWithValue("@DepDt", DepDt.Trim());
            sda.Fill(dt5);
            sqlconn.Close();

            double ddiff = 0;
            if (dt5 != null && dt5.Rows.Count > 0)
            {
                if (dt5.Rows[0]["DIFFDATE"].ToString().Trim() != "")
                    ddiff = Convert.ToDouble(dt5.Rows[0]["DIFFDATE"].ToString().Trim());
                else
                    ddiff = 0;
            }

            if (ddiff < 0)
            {
                Errmsg = "Departure Date cannot be less than Arrival Date.";
                return Errmsg;
            }

            // When every check passes the caller's Errmsg comes back unchanged, or carrying the
            // night-audit note set above.
            return Errmsg;
        }

        // ========== fnAllotmentChk  ==========
        /// <summary>
        /// Performs the room allotment validations and returns whether they passed.
        /// BlkDtls is set to "T" when the selected room is marked 'D', else "F".
        /// </summary>
        private bool fnAllotmentChk(string RmTy, string Rooms, string RoomNo, string BlockNo,
                                    string ArrDt, string DepDt, string Shr, string ResSts,
                                    ref string BlkDtls, string CompanyId, ref string ErrMsg)
        {
            // The result stays false on every failure path; only the final branch sets it true.
            bool fnAllotmentChkRet = false;
            int nParamP2 = 0;
            double roomCountForType = 0;

            // Read P2 param
            string ssql = "Select ISNULL(P2_IND,0) AS P2_IND from fo_cont where company_id = @CompanyId";
            // P2_IND decides whether a sharing check-in needs a room count; it defaults to 0 when
            // NULL or when no fo_cont row exists.
            DataTable dtP2 = new DataTable();
            
            sqlconn.Open();
            sda = new SqlDataAdapter(ssql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId ?? "");
            sda.Fill(dtP2);
            sqlconn.Close();

            if (dtP2 != null && dtP2.Rows.Count > 0)
            {
                nParamP2 = Convert.ToInt32(dtP2.Rows[0]["P2_IND"].ToString().Trim());
            }

            // Room number validations
            if (Rooms == "" || Rooms == "0")
            {
                // A sharing check-in under P2 setting 1 or 2 may go on without a room count
                if (!(Shr == "Y" && (nParamP2 == 1 || nParamP2 == 2)))
                {
                    // When Shr is "Y" and P2 is 1 or 2, an empty or zero count skips both this
                    // message and the Tot_Rooms ceiling and goes on to the maintenance check.
                    ErrMsg = "Pl. Select Room";
                    return fnAllotmentChkRet = false;
                }
            }
            else
            {
                // Tot_Rooms for the room type is the ceiling on the requested count; with no
                // matching row or an empty value the ceiling stays 0, so any positive count fails.
                ssql = "Select Tot_Rooms From FO_ROOM_TYPE Where Company_Id = @CompanyId" +
                       " And Room_Ty_Id = @RmTy";
                DataTable dtRoomCount = new DataTable();
                
                sqlconn.Open();
                sda = new SqlDataAdapter(ssql, sqlconn);
                sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId.Trim());
                sda.SelectCommand.Parameters.AddWithValue("@RmTy", RmTy ?? "");
                sda.Fill(dtRoomCount);
                sqlconn.Close();

                if (dtRoomCount != null && dtRoomCount.Rows.Count > 0)
                {
                    if (dtRoomCount.Rows[0]["Tot_Rooms"].ToString().Trim() != "")
                        roomCountForType = Convert.ToDouble(dtRoomCount.Rows[0]["Tot_Rooms"].ToString().Trim());
                }

                // Example: Tot_Rooms 10 and Rooms "12" gives the exceeds message, while Rooms "10"
                // passes because equality is allowed.
                if (Convert.ToDouble(Rooms) > roomCountForType)
                {
                    ErrMsg = "Exceeds maximum rooms";
                    return fnAllotmentChkRet = false;
                }
            }

            // If room is blocked for maintenance
            ssql = "SELECT * FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId" +
                   " AND Status_Dt = @ArrDt And STATUS_IND IN ('R') AND  Upper(ROOM_RESERVE_NO) = @RoomNo" +
                   " AND Upper(Room_Ty_Id) = @RmTy";
            // Room number and type are upper-cased on both sides, so the match ignores case;
            // STATUS_IND 'R' on the arrival date is the only position status treated as a
            // maintenance block here.
            DataTable dt = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(ssql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId ?? "");
            sda.SelectCommand.Parameters.AddWithValue("@ArrDt", ArrDt ?? "");
            sda.SelectCommand.Parameters.AddWithValue("@RoomNo", RoomNo.ToUpper());
            sda.SelectCommand.Parameters.AddWithValue("@RmTy", RmTy.ToUpper());
            sda.Fill(dt);
            sqlconn.Close();

            if (dt != null && dt.Rows.Count > 0)
            {
                ErrMsg = "Room is Blocked for Maintenance.";
                return fnAllotmentChkRet = false;
            }
            else
            {
                // BlkDtls is written only when a room number is given; with an empty RoomNo it
                // keeps whatever value the caller passed in.
                if (RoomNo != "")
                {
                    // Unlike the FO_ROOM_POS query above, RoomNo is compared here as passed,
                    // without upper-casing.
                    ssql = "Select ROOM_NO from FO_ROOM Where Company_Id = @CompanyId" +
                           " And Room_Status_Ind = 'D' And ROOM_NO = @RoomNo";
                    DataTable dt2 = new DataTable();
                    sqlconn.Open();
                    sda = new SqlDataAdapter(ssql, sqlconn);
                    sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId.Trim());
                    sda.SelectCommand.Parameters.AddWithValue("@RoomNo", RoomNo);
                    sda.Fill(dt2);
                    sqlconn.Close();

                    BlkDtls = (dt2 != null && dt2.Rows.Count > 0) ? "T" : "F";
                }

                // A block number without a reservation status fails the check.
                if (BlockNo != "" && ResSts == "")
                {
                    // ErrMsg is not set on this path, so callers get false together with whatever
                    // message they passed in.
                    return fnAllotmentChkRet = false;
                }
                else
                {
                    // Reached with no block number, or with both a block number and a status.
                    fnAllotmentChkRet = true;
                }
                return fnAllotmentChkRet;
            }
        }

        // ========== chkRoomBlockAlert ==========
        /// <summary>
        /// Checks overlapping room blocks and returns a DataTable of conflicts.
        /// </summary>
        private DataTable chkRoomBlockAlert(string RmTy, string RoomNo, string ArrDt, string ArrTm,
                                            string DepDt, string DepTm, string Block_No, string CompanyId)
        {
            string ssql = "";
            string nCurDt = "";
            string nBlockNat = "";
            int nAuditFlag = 0;
            double nCurTm = 0;

            // M1_IND goes into nAuditFlag; CURDT is today as dd/mm/yyyy (style 103) and CURTM as
            // hh:mi, both from the clock chosen by glbalTm, so CURDT lines up with the STSDT text
            // built the same way below.
            ssql = "SELECT ISNULL(M1_IND,0) AS M1_IND,"
                 + (glbalTm.Trim() == "" ? "CONVERT(VARCHAR,GETDATE(),103)" : "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)) ,103))")
                 + " AS CURDT,SUBSTRING(CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)") + ",108),0,6) AS CURTM FROM FO_CONT WHERE COMPANY_ID = @CompanyId";

            DataTable dt = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(ssql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@GlbalTm", glbalTm.Trim());
            sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId.Trim());
            sda.Fill(dt);
            sqlconn.Close();

            if (dt != null && dt.Rows.Count > 0)
            {
                nAuditFlag = Convert.ToInt32(dt.Rows[0]["M1_IND"].ToString().Trim());
                nCurDt = dt.Rows[0]["CURDT"].ToString().Trim();
                // Times are held as HH.MM decimals: "14:35" becomes 14.35, which still orders
                // correctly because minutes always take two digits below 60.
                if (dt.Rows[0]["CURTM"].ToString().Trim() != "")
                    nCurTm = Convert.ToDouble(dt.Rows[0]["CURTM"].ToString().Trim().Replace(':', '.'));
            }

            // Collects entries of status G, M, R or B for the same room and type whose date lies
            // within the stay, both ends included, and that start no later than the departure
            // time; STSDT is added as dd/mm/yyyy text for the date checks in the loop.
            ssql = "SELECT CONVERT(VARCHAR(10),STATUS_DT,103) AS STSDT, * FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId" +
                   " And STATUS_DT BETWEEN @ArrDt AND @DepDt" +
                   " AND STATUS_IND IN ('G','M','R','B') AND ROOM_TY_ID = @RmTy" +
                   " AND   START_TM   <= @DepTm" +
                   " AND  ROOM_RESERVE_NO = @RoomNo";

            // Entries belonging to Block_No are left out, so a block never reports itself as a
            // conflict.
            if (Block_No != "")
                ssql += " And Reg_Block_No <> @BlockNo";

            ssql += " ORDER BY STATUS_DT";

            DataTable dt2 = new DataTable();
            sqlconn.Open();
            sda = new SqlDataAdapter(ssql, sqlconn);
            sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId.Trim());
            sda.SelectCommand.Parameters.AddWithValue("@ArrDt", ArrDt ?? "");
            sda.SelectCommand.Parameters.AddWithValue("@DepDt", DepDt ?? "");
            sda.SelectCommand.Parameters.AddWithValue("@RmTy", RmTy ?? "");
            // DepTm is sent as a decimal parsed with the invariant culture: "11:30" becomes 11.30
            // and is compared with START_TM.
            sda.SelectCommand.Parameters.AddWithValue("@DepTm", Convert.ToDecimal(DepTm.Replace(":", "."), CultureInfo.InvariantCulture));
            sda.SelectCommand.Parameters.AddWithValue("@RoomNo", RoomNo ?? "");
            sda.SelectCommand.Parameters.AddWithValue("@BlockNo", Block_No ?? "");
            sda.Fill(dt2);
            sqlconn.Close();

            // When no entries match, the table is returned with no columns at all, so callers must
            // test Rows.Count before reading columns.
            DataTable dtPosValid = new DataTable();

            if (dt2 != null && dt2.Rows.Count > 0)
            {
                dtPosValid.Columns.Add("ROOMNO");
                dtPosValid.Columns.Add("ARRDT");
                dtPosValid.Columns.Add("ARRTM");
                dtPosValid.Columns.Add("DEPDT");
                dtPosValid.Columns.Add("DEPTM");
                dtPosValid.Columns.Add("BLOCKDT");
                dtPosValid.Columns.Add("BLOCKSTTM");
                dtPosValid.Columns.Add("BLOCKEDTM");
                dtPosValid.Columns.Add("BLOCKTYPE");
                dtPosValid.Columns.Add("BLOCKNAT");
                dtPosValid.Columns.Add("REGBLKNO");
                dtPosValid.Columns.Add("NARR");

                // Each surviving entry becomes one output row; entries excluded by the time checks
                // below are dropped without a row.
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    double BlkEdTmVal = 0;
                    DataRow dr = dtPosValid.NewRow();

                    // The two time checks run only when the entry has a date and ArrDt is not
                    // empty.
                    if (dt2.Rows[i]["STSDT"].ToString().Trim() != "" && ArrDt != "")
                    {
                        DateTime stsDt = wsInit.csDate.wFormatDate(dt2.Rows[i]["STSDT"].ToString().Trim());
                        // On the arrival date the entry is dropped when the stay's own ArrTm is
                        // later than its DepTm; ArrTm 14:00 and DepTm 11:00 compare as 14.00 >
                        // 11.00 and drop it.
                        if (stsDt == Convert.ToDateTime(ArrDt) &&
                            Convert.ToDouble(ArrTm.Replace(":", ".")) > Convert.ToDouble(DepTm.Replace(":", ".")))
                        {
                            continue;
                        }

                        // The status date is re-read here so that this comparison stands on its
                        // own. It is compared with DepDt as a date, not as text.
                        stsDt = wsInit.csDate.wFormatDate(dt2.Rows[i]["STSDT"].ToString().Trim());
                        // On the departure date an entry starting after the guest leaves does not
                        // overlap: DepTm 11:00 against START_TM 14.00 compares 11.00 < 14.00 and
                        // drops it.
                        if (stsDt == Convert.ToDateTime(DepDt) &&
                            Convert.ToDouble(DepTm.Replace(":", ".")) < Convert.ToDouble(dt2.Rows[i]["START_TM"].ToString().Trim()))
                        {
                            continue;
                        }
                    }

                    // END_TM stays 0 when the column is empty.
                    if (dt2.Rows[i]["END_TM"].ToString().Trim() != "")
                        BlkEdTmVal = Convert.ToDouble(dt2.Rows[i]["END_TM"].ToString().Trim());

                    if (dt2.Rows[i]["STATUS_IND"].ToString().Trim() == "B" &&
                        dt2.Rows[i]["STSDT"].ToString().Trim() == nCurDt.Trim())
                    {
                        if (BlkEdTmVal < nCurTm)
                        {
                            if (BlkEdTmVal > 23.59)
                            {
                                dr["DEPTM"] = "23.59";
                            }
                        }
                    }

                    if (nAuditFlag == 1)
                    {
                        // This date test compares strings, so it matches only when ArrDt is passed
                        // in the same form that wFormatDate produces for dfDateYYYYMMDD.
                        if (dt2.Rows[i]["STATUS_IND"].ToString().Trim() == "B" &&
                            dt2.Rows[i]["In_Out_Ind"].ToString().Trim() == "O" &&
                            wsInit.csDate.wFormatDate(dt2.Rows[i]["STSDT"].ToString().Trim(), wsInit.csDate.wDateFormat.dfDateYYYYMMDD) == ArrDt.Trim())
                        {
                            dr["DEPTM"] = "23.59";
                        }
                    }

                    // Reason/Nature narration based on TRN_IND
                    if (dt2.Rows[i]["TRN_IND"].ToString().Trim() == "4")
                    {
                        // The narration is looked up by the Block_No argument, not the entry's own
                        // REG_BLOCK_NO, so every TRN_IND 4 entry in one call gets the same text;
                        // with no match NARR is left unset.
                        ssql = "SELECT NARRATION FROM FO_ROOM_BLOCK WHERE COMPANY_ID = @CompanyId AND BLOCK_SNO = @BlockNo";
                        DataTable dtN = new DataTable();
                        sqlconn.Open();
                        sda = new SqlDataAdapter(ssql, sqlconn);
                        sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId.Trim());
                        sda.SelectCommand.Parameters.AddWithValue("@BlockNo", Block_No ?? "");
                        sda.Fill(dtN);
                        sqlconn.Close();
                        if (dtN != null && dtN.Rows.Count > 0)
                        {
                            dr["NARR"] = dtN.Rows[0]["NARRATION"].ToString().Trim();
                        }
                    }
                    else if (dt2.Rows[i]["TRN_IND"].ToString().Trim() == "5")
                    {
                        // TRN_IND 5 entries take the group name from FO_GR_RESERVE, again keyed by
                        // the Block_No argument.
                        ssql = "Select Gr_Nm From FO_GR_RESERVE Where Company_Id = @CompanyId And Gr_No = @BlockNo";
                        DataTable dtG = new DataTable();
                        sqlconn.Open();
                        sda = new SqlDataAdapter(ssql, sqlconn);
                        sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId ?? "");
                        sda.SelectCommand.Parameters.AddWithValue("@BlockNo", Block_No ?? "");
                        sda.Fill(dtG);
                        sqlconn.Close();
                        if (dtG != null && dtG.Rows.Count > 0)
                        {
                            dr["NARR"] = dtG.Rows[0]["Gr_Nm"].ToString().Trim();
                        }
                    }

                    // Block type lookup
                    ssql = "SELECT BLOCK_TY_NM FROM FO_ROOM_BLOCK_TYPE WHERE COMPANY_ID = @CompanyId" +
                           " AND Upper(BLOCK_TY_ID) = @BlockTyId";
                    // STATUS_IND doubles as the block type id, upper-cased on both sides, so each
                    // of G, M, R and B maps to its FO_ROOM_BLOCK_TYPE name; no match leaves
                    // BLOCKTYPE unset.
                    DataTable dtT = new DataTable();
                    sqlconn.Open();
                    sda = new SqlDataAdapter(ssql, sqlconn);
                    sda.SelectCommand.Parameters.AddWithValue("@CompanyId", CompanyId.Trim());
                    sda.SelectCommand.Parameters.AddWithValue("@BlockTyId", dt2.Rows[i]["STATUS_IND"].ToString().Trim().ToUpper());
                    sda.Fill(dtT);
                    sqlconn.Close();

                    if (dtT != null && dtT.Rows.Count > 0)
                    {
                        dr["BLOCKTYPE"] = dtT.Rows[0]["BLOCK_TY_NM"].ToString().Trim();
                    }

                    // Nature BLOCKNAT
                    switch (dt2.Rows[i]["TRN_IND"].ToString().Trim())
                    {
                        case "0":
                            nBlockNat = "Current Guest";
                            break;
                        case "4":
                            nBlockNat = "Room Block";
                            break;
                        // Codes 2 and 5 both read as Group Reservation.
                        case "2":
                            nBlockNat = "Group Reservation";
                            break;
                        case "5":
                            nBlockNat = "Group Reservation";
                            break;
                        case "8":
                            nBlockNat = "Current Guest Block";
                            break;
                    }

                    // ARRDT through DEPTM repeat the requested stay as passed, colons kept in the
                    // times, while BLOCKDT (the dd/mm/yyyy STSDT text), BLOCKSTTM, BLOCKEDTM and
                    // REGBLKNO come from the entry itself.
                    dr["ROOMNO"] = RoomNo;
                    dr["ARRDT"] = ArrDt;
                    dr["ARRTM"] = ArrTm;
                    dr["DEPDT"] = DepDt;
                    dr["DEPTM"] = DepTm;
                    dr["BLOCKDT"] = dt2.Rows[i]["STSDT"].ToString().Trim();
                    dr["BLOCKSTTM"] = dt2.Rows[i]["START_TM"].ToString().Trim();
                    dr["BLOCKEDTM"] = dt2.Rows[i]["END_TM"].ToString().Trim();
                    dr["REGBLKNO"] = dt2.Rows[i]["REG_BLOCK_NO"].ToString().Trim();
                    dr["BLOCKNAT"] = nBlockNat;
                    dtPosValid.Rows.Add(dr);
                }
            }

            // Rows come out in STATUS_DT order because the query sorts them and the loop keeps
            // that order.
            return dtPosValid;
        }
    }
}
