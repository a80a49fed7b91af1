/*
 * Copies a reservation's bill-split setup onto a check-in registration. The copy covers the header
 * and guest rows from FO_BS_RES into FO_BS_CHK and the charge rows from FO_BS_RES_CHR into
 * FO_BS_CHK_CHR. When routing applies, it also copies routing rows from AAFO0M0055 into AAFO0M0057
 * and expands them into per-id rows in AAFO0M0059. Every statement runs on the one shared command
 * scmd against sqlconn. Parameters are set through prcSetParam, so a name set once stays bound for
 * later statements until the finally block clears the collection. fnInsertRow builds a
 * parameterised INSERT from a Hashtable of column names and values. PrcCopyResBsToChkBs calls it
 * for each routing row it writes.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using wsInit;
using ChannelManagerLib;
using System.Net.Sockets;
using EncryptDecypt;
using WinTariffPosting;

namespace CommonFunction
{
    public partial class ClsCheckin
    {
        //============================================================================================
        private void PrcCopyResBsToChkBs(string ResNo, string RNo, string RegNo, int Routing_Appl_Ind, string vGArrDt, string vGDepDt, string RoomNo, string RoomTy, ref string Errmsg)
        {
            // Works through a fixed order of steps. It reads the control row, reads the
            // reservation's BS value and clears the old FO_BS_CHK rows, then copies the headers
            // and guests. When Routing_Appl_Ind is 2 it also refreshes guest names and copies and
            // expands the routing rows. Finally it stamps BS on Fo_Checkin. Later steps depend on
            // @CurDtTm and IndNo from the first steps. A routing problem sets Errmsg and returns
            // early. Rows this call has already inserted are not removed on that path.
            int vSqlCnt = 0, IndNo = 0, i = 0, ExpInd = 0;
            string ColRM = "", vCurDtTm = "", vSql = "", vServerTm = ""; DataTable dt, dt1, dt2, dt3, dt4; DataRow[] dr;
            SqlDataReader dr1 = null; Hashtable htIn1 = null;
            // The command is shared with other methods, so leftover parameters are cleared first.
            // The seven parameters set below are then reused by most of the statements that
            // follow.
            scmd.Parameters.Clear();
            prcSetParam("@CompId", compId.Trim());
            prcSetParam("@GlbalTm", glbalTm.Trim());
            prcSetParam("@ResNo", ResNo);
            prcSetParam("@RegNo", RegNo);
            prcSetParam("@RNo", RNo);
            prcSetParam("@RoomNo", RoomNo);
            prcSetParam("@UserId", UserId);
            try
            {
                //-----------------------------------------------
                string vSt1 = "select ISNULL(M12_Ind,0) AS M12_Ind, " +
                        "CONVERT(varchar," + (glbalTm.Trim() == "" ? "Getdate()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)") + ",101) + ' ' + " +
                        "LEFT(CONVERT(varchar," + (glbalTm.Trim() == "" ? "Getdate()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)") + ",108),8) AS CurDtTm " +
                        "from FO_Control Where Company_Id = @CompId";
                dt = new DataTable();
                // Reads M12_Ind and the current time as one "mm/dd/yyyy hh:mi:ss" string (styles
                // 101 and 108). When glbalTm is blank the time comes from GETDATE(). Otherwise it
                // comes from SYSDATETIMEOFFSET() shifted to the @GlbalTm offset by SWITCHOFFSET.
                scmd.CommandText = vSt1;
                dr1 = scmd.ExecuteReader();
                dt.Load(dr1);
                dr1.Close(); dr1.Dispose(); dr1 = null;
                // If FO_Control has no row for the company, ExpInd stays 0 and vCurDtTm stays
                // empty. The RM_EX column is then left out of the copy, and an empty string is
                // bound as @CurDtTm.
                if (dt != null && dt.Rows.Count > 0)
                {
                    ExpInd = Convert.ToInt32(dt.Rows[0]["M12_Ind"].ToString().Trim());
                    vCurDtTm = dt.Rows[0]["CurDtTm"].ToString().Trim();
                }
                // @CurDtTm is bound once here and reused as C_DT and Update_DT in the FO_BS_CHK
                // insert.
                prcSetParam("@CurDtTm", vCurDtTm);
                //------------------------------------------
                vSt1 = "Select BS From Fo_Reserve Where Company_Id = @CompId and  Reserve_No = @ResNo";
                dt1 = new DataTable();
                scmd.CommandText = vSt1;
                dr1 = scmd.ExecuteReader();
                dt1.Load(dr1);
                dr1.Close(); dr1.Dispose(); dr1 = null;
                // IndNo takes the reservation's BS value. A missing row or a blank BS leaves it at
                // 0, and Convert.ToInt32 throws if BS is not numeric.
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    if (dt1.Rows[0]["BS"].ToString().Trim() != "")
                        IndNo = Convert.ToInt32(dt1.Rows[0]["BS"].ToString().Trim());
                }
                // With no BS value on the reservation nothing is copied or deleted. The method
                // just returns, and the finally block still clears the parameters.
                if (IndNo == 0) return;
                //------------------------------------------------------------------------------
                vSt1 = "Select Count(*) AS TotCnt From FO_BS_RES Where Company_Id =@CompId and Reg_No =@RegNo";
                dt2 = new DataTable();
                scmd.CommandText = vSt1;
                dr1 = scmd.ExecuteReader();
                dt2.Load(dr1);
                dr1.Close(); dr1.Dispose(); dr1 = null;
                // The count is taken from FO_BS_RES for the registration number. Only when it is
                // above zero are the existing FO_BS_CHK rows for that registration deleted before
                // the copy below.
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    if (dt2.Rows[0]["TotCnt"].ToString().Trim() != "")
                    {
                        if (Convert.ToInt64(dt2.Rows[0]["TotCnt"].ToString().Trim()) > 0)
                        {
                            vSql = "Delete from FO_BS_CHK Where Company_Id=@CompId and Reg_No=@RegNo";
                            scmd.Connection = sqlconn; scmd.CommandText = vSql; vSqlCnt = scmd.ExecuteNonQuery();
                        }
                    }
                }
                //------------------------------------------------------------------------------
                if (ExpInd == 1) ColRM = ",RM_EX";
                // Copies every FO_BS_RES row stored under the reservation number, re-keyed to the
                // registration number and stamped with @UserId and @CurDtTm as creator and
                // updater. When ExpInd is 1, ColRM adds ",RM_EX" to both the column list and the
                // select list, so RM_EX is copied as well.
                vSql = " Insert Into FO_BS_CHK (Company_Id, Reg_No, BS,  G_TY, G_SNO, P_ID, G_NM, G_ADD1, G_ADD2, G_ADD3, T_REG_NO, T_ROOM_NO, SETL_ID,   C_BY,   C_DT, Update_BY, Update_DT " +
                    " , G_ID, H_IND, I_IND, J_IND, K_NM, L_ID, M_ID, N_NO" + ColRM + " ) Select Company_Id, @RegNo As Reg_No, BS, G_TY, G_SNO, P_ID, G_NM, G_ADD1, G_ADD2, G_ADD3, T_REG_NO, T_ROOM_NO, SETL_ID, " +
                    "@UserId AS C_BY, @CurDtTm As C_DT, @UserId AS Update_BY,@CurDtTm As Update_DT, G_ID, H_IND, I_IND, J_IND, K_NM, L_ID, M_ID, N_NO " + ColRM + " From FO_BS_RES Where Company_Id = @CompId and Reg_No = @ResNo";
                scmd.Connection = sqlconn; scmd.CommandText = vSql; vSqlCnt = scmd.ExecuteNonQuery();
                // Routing_Appl_Ind 2 turns on the guest refresh here and the routing copy further
                // down. Any other value skips both.
                if (Routing_Appl_Ind == 2)
                {
                    // dt3 holds the check-in guests with their title text (guest_inform_nm from
                    // FO_GUEST_INFORM where the type id is 'T'). The left join keeps guests that
                    // have no title.
                    vSql = "Select A.guest_sno, A.guest_id, A.guest_nm,B.guest_inform_nm from FO_CHECKIN_DET A left outer join FO_GUEST_INFORM B On A.Company_Id =B.Company_Id and " +
                        "A.guest_title_id=B.Guest_inform_id and guest_inform_ty_id='T' Where A.Company_Id =@CompId and A.Reg_No =@RegNo";
                    dt3 = new DataTable();
                    scmd.CommandText = vSql;
                    dr1 = scmd.ExecuteReader();
                    dt3.Load(dr1);
                    dr1.Close(); dr1.Dispose(); dr1 = null;
                    //--
                    vSql = "Select G_Ty, G_Sno, G_Id, G_Nm from FO_BS_CHK Where Company_Id =@CompId and Reg_No =@RegNo and G_Ty = 'G'";
                    dt4 = new DataTable();
                    scmd.CommandText = vSql;
                    dr1 = scmd.ExecuteReader();
                    dt4.Load(dr1);
                    dr1.Close(); dr1.Dispose(); dr1 = null;
                    // Each FO_BS_CHK row of type 'G' is matched to a check-in guest by serial
                    // number: G_Sno against guest_sno. Rows with no matching guest are left
                    // unchanged.
                    if (dt4 != null && dt4.Rows.Count > 0)
                    {
                        for (i = 0; i < dt4.Rows.Count; i++)
                        {
                            if (dt3 != null && dt3.Rows.Count > 0)
                            {
                                dr = dt3.Select("Guest_Sno='" + dt4.Rows[i]["G_Sno"].ToString().Trim() + "'");
                                if (dr.Length > 0)
                                {
                                    // The stored name is the title text followed directly by the
                                    // guest name. vServerTm is reused here only as a scratch
                                    // string for that name.
                                    vServerTm = dr[0]["guest_inform_nm"].ToString().Trim() + dr[0]["Guest_Nm"].ToString().Trim();
                                    // Names are cut to their first 40 characters, so a
                                    // 52-character title plus name is stored as its first 40. This
                                    // keeps the comparison below in line with the value that is
                                    // written.
                                    if (vServerTm.Length >= 40) vServerTm = vServerTm.Substring(0, 40);
                                    // An update is issued only when the guest id or the
                                    // 40-character name differs from what FO_BS_CHK already holds.
                                    if (dt4.Rows[i]["G_Id"].ToString().Trim() != dr[0]["Guest_Id"].ToString().Trim() ||
                                        dt4.Rows[i]["G_Nm"].ToString().Trim() != vServerTm)
                                    {
                                        prcSetParam("@GuestId", dr[0]["Guest_Id"].ToString().Trim());
                                        prcSetParam("@GuestNm", vServerTm);
                                        // The WHERE clause has no G_Sno condition, so this
                                        // statement sets the id and name on every 'G' row of the
                                        // registration.
                                        vSql = "update FO_BS_CHK set G_Id = @GuestId, G_Nm = @GuestNm " +
                                            "Where Company_Id = @CompId and Reg_No = @RegNo and G_Ty = 'G'";
                                        scmd.Connection = sqlconn; scmd.CommandText = vSql; vSqlCnt = scmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                }
                // Copies the charge rows (BS_SNO, REV_ID, A_IND, PER) from the reservation number
                // to the registration number. This runs whether or not routing applies.
                vSql = "Insert Into FO_BS_CHK_CHR( Company_Id, Reg_No, BS, BS_SNO, REV_ID, A_IND, PER ) Select Company_Id, @RegNo As Reg_No, BS, BS_SNO, REV_ID, A_IND, PER " +
                    "From FO_BS_RES_CHR Where Company_Id = @CompId and Reg_No = @ResNo";
                scmd.Connection = sqlconn; scmd.CommandText = vSql; vSqlCnt = scmd.ExecuteNonQuery();
                //------------------------------------------------------------------------------
                if (Routing_Appl_Ind == 2)
                {
                    // SDT and EDT are the start and end dates as mm/dd/yyyy strings, alongside all
                    // columns of each AAFO0M0055 routing row stored under the reservation number.
                    vSql = " SELECT CONVERT(VARCHAR,S_DT,101) AS SDT,CONVERT(VARCHAR,E_DT,101) AS EDT,* FROM AAFO0M0055 WHERE COMPANY_ID = @CompId" +
                    " AND REG_NO = @ResNo";
                    dt = new DataTable();
                    scmd.CommandText = vSql;
                    dr1 = scmd.ExecuteReader();
                    dt.Load(dr1);
                    dr1.Close(); dr1.Dispose(); dr1 = null;
                    //--
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (i = 0; i < dt.Rows.Count; i++)
                        {
                            // A new Hashtable per routing row maps column names to values for
                            // fnInsertRow. Hashtable.Add throws on a duplicate key, which is why
                            // the branches below Remove a key before re-adding it.
                            htIn1 = new Hashtable();
                            htIn1.Add("COMPANY_ID", compId.Trim());
                            htIn1.Add("REG_NO", RegNo);
                            htIn1.Add("S_NO", dt.Rows[i]["S_NO"].ToString().Trim());
                            htIn1.Add("U_DT", vCurDtTm);
                            htIn1.Add("E_ST", dt.Rows[i]["E_ST"].ToString().Trim());
                            // When E_ST is "1" the row's dates are replaced by the guest's arrival
                            // and departure dates passed in. Otherwise the row keeps its own SDT
                            // and EDT.
                            if (dt.Rows[i]["E_ST"].ToString().Trim() == "1")
                            {
                                htIn1.Add("S_DT", vGArrDt);
                                htIn1.Add("E_DT", vGDepDt);
                            }
                            else
                            {
                                htIn1.Add("S_DT", dt.Rows[i]["SDT"].ToString().Trim());
                                htIn1.Add("E_DT", dt.Rows[i]["EDT"].ToString().Trim());
                            }
                            htIn1.Add("R_ID", dt.Rows[i]["R_ID"].ToString().Trim());
                            htIn1.Add("G_ID", dt.Rows[i]["G_ID"].ToString().Trim());
                            htIn1.Add("SP_ID", dt.Rows[i]["SP_ID"].ToString().Trim());
                            // Optional columns are added only when they are non-blank, so blank
                            // values are left out of the INSERT entirely rather than written as
                            // empty strings.
                            if (dt.Rows[i]["AS_S"].ToString().Trim() != "") htIn1.Add("AS_S", dt.Rows[i]["AS_S"].ToString().Trim());
                            htIn1.Add("AS_R", dt.Rows[i]["AS_R"].ToString().Trim());
                            if (dt.Rows[i]["AS_E1"].ToString().Trim() != "") htIn1.Add("AS_E1", dt.Rows[i]["AS_E1"].ToString().Trim());
                            if (dt.Rows[i]["AS_E2"].ToString().Trim() != "") htIn1.Add("AS_E2", dt.Rows[i]["AS_E2"].ToString().Trim());
                            if (dt.Rows[i]["AS_T"].ToString().Trim() != "") htIn1.Add("AS_T", dt.Rows[i]["AS_T"].ToString().Trim());
                            if (dt.Rows[i]["P_R"].ToString().Trim() != "") htIn1.Add("P_R", dt.Rows[i]["P_R"].ToString().Trim());
                            if (dt.Rows[i]["AS_S2"].ToString().Trim() != "") htIn1.Add("AS_S2", dt.Rows[i]["AS_S2"].ToString().Trim());
                            if (dt.Rows[i]["SP_TX"].ToString().Trim() != "") htIn1.Add("SP_TX", dt.Rows[i]["SP_TX"].ToString().Trim());
                            //------------------------------------------------------------------------------
                            if (dt.Rows[i]["SP_ID"].ToString().Trim() == "R")
                            {
                                // SP_ID "R" routes to another room. That room must have
                                // Room_Status_Ind "O" in FO_ROOM; otherwise Errmsg names the room
                                // and the method stops. If the room is not found in FO_ROOM, the
                                // row is kept as read.
                                prcSetParam("@AsRoomNo", dt.Rows[i]["AS_R"].ToString().Trim());
                                vSt1 = "Select Reg_No,Room_Status_Ind from FO_ROOM Where Company_Id=@CompId and Room_No=@AsRoomNo";
                                dt1 = new DataTable();
                                scmd.CommandText = vSt1;
                                dr1 = scmd.ExecuteReader();
                                dt1.Load(dr1);
                                dr1.Close(); dr1.Dispose(); dr1 = null;
                                if (dt1 != null && dt1.Rows.Count > 0)
                                {
                                    if (dt1.Rows[0]["Room_status_Ind"].ToString().Trim() != "O")
                                    {
                                        if (dt.Rows[i]["SP_ID"].ToString().Trim() == "T") { Errmsg = "'P.M Room: " + dt.Rows[i]["AS_R"].ToString().Trim() + " not occupied'. Defined at Routing."; return; }
                                        else { Errmsg = "'Room: " + dt.Rows[i]["AS_R"].ToString().Trim() + " not occupied'. Defined at Routing."; return; }
                                    }
                                    else
                                    {
                                        // For an "O" room, AS_T becomes that room's current
                                        // Reg_No, so the routing row points at the registration
                                        // occupying the room.
                                        if (htIn1.Contains("AS_T")) htIn1.Remove("AS_T");
                                        htIn1.Add("AS_T", dt1.Rows[0]["Reg_No"].ToString().Trim());
                                    }
                                }
                            }
                            //------------------------------------------------------------------------------
                            else if (dt.Rows[i]["SP_ID"].ToString().Trim() == "T")
                            {
                                // SP_ID "T" is split on fnIsItPayMst(RoomNo). When it returns
                                // true, this row is pointed at the current room and registration.
                                if (fnIsItPayMst(RoomNo))
                                {
                                    if (htIn1.Contains("AS_R")) htIn1.Remove("AS_R");
                                    htIn1.Add("AS_R", RoomNo);
                                    if (htIn1.Contains("AS_T")) htIn1.Remove("AS_T");
                                    htIn1.Add("AS_T", RegNo);
                                    // Also rewrites As_R to this room on every SP_ID 'T' routing
                                    // row in AAFO0M0055. The rows affected belong to this
                                    // reservation and to the other reservations with the same R_No
                                    // whose Reserve_Status is 1, 2 or 3.
                                    vSql = "Update AAFO0M0055 Set As_R=@RoomNo Where Company_Id =@CompId and (Reg_No in " +
                                        "(Select Reserve_No from FO_RESERVE Where Company_Id =@CompId and R_No =@RNo and Reserve_Status in (1,2,3)) or Reg_No =@ResNo" +
                                        ") and SP_ID = 'T'";
                                    scmd.Connection = sqlconn; scmd.CommandText = vSql; vSqlCnt = scmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    // Otherwise the room named in AS_R is looked up in FO_ROOM,
                                    // and the same "O" status rule as in the "R" branch applies.
                                    prcSetParam("@AsRoomNo", dt.Rows[i]["AS_R"].ToString().Trim());
                                    vSt1 = "Select Reg_No,Room_Status_Ind from FO_ROOM Where Company_Id=@CompId and Room_No=@AsRoomNo";
                                    dt1 = new DataTable();
                                    scmd.CommandText = vSt1;
                                    dr1 = scmd.ExecuteReader();
                                    dt1.Load(dr1);
                                    dr1.Close(); dr1.Dispose(); dr1 = null;
                                    if (dt1 != null && dt1.Rows.Count > 0)
                                    {
                                        if (dt1.Rows[0]["Room_status_Ind"].ToString().Trim() != "O")
                                        {
                                            // Unlike the "R" branch, this path does not return.
                                            // Errmsg is set, and the row is rewritten to SP_ID "S"
                                            // with AS_S "1", P_R 100 and AS_R null, then inserted
                                            // like any other row.
                                            if (dt.Rows[i]["SP_ID"].ToString().Trim() == "T") Errmsg = "'P.M Room: " + dt.Rows[i]["AS_R"].ToString().Trim() + " not occupied'. Defined at Routing.";
                                            if (htIn1.Contains("SP_ID")) htIn1.Remove("SP_ID");
                                            htIn1.Add("SP_ID", "S");
                                            if (htIn1.Contains("AS_S")) htIn1.Remove("AS_S");
                                            htIn1.Add("AS_S", "1");
                                            if (htIn1.Contains("P_R")) htIn1.Remove("P_R");
                                            htIn1.Add("P_R", 100);
                                            if (htIn1.Contains("AS_R")) htIn1.Remove("AS_R");
                                            htIn1.Add("AS_R", null);
                                        }
                                        else
                                        {
                                            // For an "O" room the target registration AS_T is that
                                            // room's current Reg_No.
                                            if (htIn1.Contains("AS_T")) htIn1.Remove("AS_T");
                                            htIn1.Add("AS_T", dt1.Rows[0]["Reg_No"].ToString().Trim());
                                        }
                                    }
                                }
                            }
                            //------------------------------------------------------------------------------
                            else if (dt.Rows[i]["SP_ID"].ToString().Trim() == "E")
                            {
                                // SP_ID "E" routes to another reservation. AS_E1 is used as the
                                // reservation number to find its check-in registration and room in
                                // FO_CHECKIN.
                                prcSetParam("@AsResNo", dt.Rows[i]["AS_E1"].ToString().Trim());
                                vSt1 = "Select Reg_No,Room_No from FO_CHECKIN Where Company_Id=@CompId and Reserve_No=@AsResNo";
                                dt2 = new DataTable();
                                scmd.CommandText = vSt1;
                                dr1 = scmd.ExecuteReader();
                                dt2.Load(dr1);
                                dr1.Close(); dr1.Dispose(); dr1 = null;
                                if (dt2 != null && dt2.Rows.Count > 0)
                                {
                                    // Routing to the registration being built would point the row
                                    // back at itself. The method sets Errmsg and returns without
                                    // writing this row or any later one.
                                    if (RegNo == dt2.Rows[0]["Reg_No"].ToString().Trim())
                                    {
                                        Errmsg = "Cyclic Regitration No Defined at Routing, Default Changed to Split 1.";
                                        return;
                                    }
                                    else
                                    {
                                        // The row is converted to a room route. It gets SP_ID "T"
                                        // when fnIsItPayMst returns true for the target
                                        // registration, and "R" otherwise.
                                        if (fnIsItPayMst(dt2.Rows[0]["Reg_No"].ToString().Trim()))
                                        {
                                            if (htIn1.Contains("SP_ID")) htIn1.Remove("SP_ID");
                                            htIn1.Add("SP_ID", "T");
                                        }
                                        else
                                        {
                                            if (htIn1.Contains("SP_ID")) htIn1.Remove("SP_ID");
                                            htIn1.Add("SP_ID", "R");
                                        }
                                        // The converted row takes P_R 100, the target's room and
                                        // registration, and null AS_S, AS_E1 and AS_E2. A null
                                        // value is bound as DBNull by prcSetParam.
                                        if (htIn1.Contains("AS_S")) htIn1.Remove("AS_S");
                                        htIn1.Add("AS_S", null);
                                        if (htIn1.Contains("P_R")) htIn1.Remove("P_R");
                                        htIn1.Add("P_R", 100);
                                        if (htIn1.Contains("AS_R")) htIn1.Remove("AS_R");
                                        htIn1.Add("AS_R", dt2.Rows[0]["Room_No"].ToString().Trim());
                                        if (htIn1.Contains("AS_T")) htIn1.Remove("AS_T");
                                        htIn1.Add("AS_T", dt2.Rows[0]["Reg_No"].ToString().Trim());
                                        if (htIn1.Contains("AS_E1")) htIn1.Remove("AS_E1");
                                        htIn1.Add("AS_E1", null);
                                        if (htIn1.Contains("AS_E2")) htIn1.Remove("AS_E2");
                                        htIn1.Add("AS_E2", null);
                                    }
                                }
                                else
                                {
                                    // No check-in exists for the referenced reservation, so the
                                    // method returns with Errmsg and writes no further routing
                                    // rows.
                                    Errmsg = "'Checkin not made for Reservation No: " + dt.Rows[i]["AS_E2"].ToString().Trim() + "'. Defined at Routing.";
                                    return;
                                }
                            }
                            // These keys are not added anywhere earlier in the loop, so plain Add
                            // cannot hit a duplicate key here.
                            htIn1.Add("C_BY", UserId);
                            htIn1.Add("C_DT", vCurDtTm);
                            htIn1.Add("U_BY", UserId);
                            if (dt.Rows[i]["A_IND"].ToString().Trim() != "") htIn1.Add("A_IND", dt.Rows[i]["A_IND"].ToString().Trim());
                            if (dt.Rows[i]["B_IND"].ToString().Trim() != "") htIn1.Add("B_IND", dt.Rows[i]["B_IND"].ToString().Trim());
                            htIn1.Add("C_NR", dt.Rows[i]["C_NR"].ToString().Trim());
                            htIn1.Add("D_SN", dt.Rows[i]["D_SN"].ToString().Trim());
                            // One AAFO0M0057 row is written per AAFO0M0055 row that gets this far.
                            // The table is then cleared so the next pass starts with no keys.
                            vSqlCnt = fnInsertRow("AAFO0M0057", htIn1);
                            htIn1.Clear();
                        }
                    }
                    //-----------------------------------------------------------------
                    vSql = "SELECT CONVERT(VARCHAR,S_DT,101) AS SDT,CONVERT(VARCHAR,E_DT,101) AS EDT,* FROM AAFO0M0057 WHERE COMPANY_ID = @CompId" +
                    " AND REG_NO = @RegNo";
                    // Reads back every AAFO0M0057 row for the registration, including any that
                    // existed before this call. Each one is expanded into AAFO0M0059 rows.
                    dt1 = new DataTable();
                    scmd.CommandText = vSql;
                    dr1 = scmd.ExecuteReader();
                    dt1.Load(dr1);
                    dr1.Close(); dr1.Dispose(); dr1 = null;
                    //--
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        for (i = 0; i < dt1.Rows.Count; i++)
                        {
                            if (dt1.Rows[i]["R_ID"].ToString().Trim() != "")
                            {
                                // R_ID holds a comma-separated list, and each entry becomes its
                                // own AAFO0M0059 row carrying the parent's other values. For
                                // example, "4, 9" gives two rows with R_ID "4" and "9".
                                string[] arr_tmp1 = dt1.Rows[i]["R_ID"].ToString().Trim().Split(',');
                                if (arr_tmp1.Length > 0)
                                {
                                    for (int j = 0; j < arr_tmp1.Length; j++)
                                    {
                                        htIn1 = new Hashtable();
                                        htIn1.Add("COMPANY_ID", compId.Trim());
                                        htIn1.Add("REG_NO", RegNo);
                                        htIn1.Add("S_NO", dt1.Rows[i]["S_NO"].ToString().Trim());
                                        htIn1.Add("S_DT", dt1.Rows[i]["SDT"].ToString().Trim());
                                        htIn1.Add("E_DT", dt1.Rows[i]["EDT"].ToString().Trim());
                                        htIn1.Add("R_ID", arr_tmp1[j].Trim());
                                        htIn1.Add("SP_ID", dt1.Rows[i]["SP_ID"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_S"].ToString().Trim() != "") htIn1.Add("AS_S", dt1.Rows[i]["AS_S"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_S2"].ToString().Trim() != "") htIn1.Add("AS_S2", dt1.Rows[i]["AS_S2"].ToString().Trim());
                                        if (dt1.Rows[i]["SP_TX"].ToString().Trim() != "") htIn1.Add("SP_TX", dt1.Rows[i]["SP_TX"].ToString().Trim());
                                        htIn1.Add("AS_R", dt1.Rows[i]["AS_R"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_E1"].ToString().Trim() != "") htIn1.Add("AS_E1", dt1.Rows[i]["AS_E1"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_E2"].ToString().Trim() != "") htIn1.Add("AS_E2", dt1.Rows[i]["AS_E2"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_T"].ToString().Trim() != "") htIn1.Add("AS_T", dt1.Rows[i]["AS_T"].ToString().Trim());
                                        if (dt1.Rows[i]["P_R"].ToString().Trim() != "") htIn1.Add("P_R", dt1.Rows[i]["P_R"].ToString().Trim());
                                        vSqlCnt = fnInsertRow("AAFO0M0059", htIn1);
                                        htIn1.Clear();
                                    }
                                }
                            }
                            //-------------------------
                            if (dt1.Rows[i]["G_ID"].ToString().Trim() != "")
                            {
                                // G_ID is also a comma-separated list. It is resolved through
                                // AAFO0M0177 (R_GI to R_ID), and each distinct R_ID found gets its
                                // own AAFO0M0059 row.
                                string[] arr_GId = dt1.Rows[i]["G_ID"].ToString().Trim().Split(',');
                                string vGIdLst = "";
                                for (int k = 0; k < arr_GId.Length; k++)
                                {
                                    // One parameter is bound per list entry so the IN list stays
                                    // parameterised. For example, "5,7" builds "@RGI0,@RGI1". @RGI
                                    // names bound for an earlier row stay on the command but are
                                    // not referenced by the text.
                                    vGIdLst += (k == 0 ? "" : ",") + "@RGI" + k;
                                    prcSetParam("@RGI" + k, arr_GId[k]);
                                }
                                vSql = "Select Distinct R_ID from AAFO0M0177 Where Company_Id =@CompId and R_GI in (" + vGIdLst + ")";
                                dt2 = new DataTable();
                                scmd.CommandText = vSql;
                                dr1 = scmd.ExecuteReader();
                                dt2.Load(dr1);
                                dr1.Close(); dr1.Dispose(); dr1 = null;
                                //--
                                if (dt2 != null && dt2.Rows.Count > 0)
                                {
                                    for (int j = 0; j < dt2.Rows.Count; j++)
                                    {
                                        htIn1 = new Hashtable();
                                        htIn1.Add("COMPANY_ID", compId.Trim());
                                        htIn1.Add("REG_NO", RegNo);
                                        htIn1.Add("S_NO", dt1.Rows[i]["S_NO"].ToString().Trim());
                                        htIn1.Add("S_DT", dt1.Rows[i]["SDT"].ToString().Trim());
                                        htIn1.Add("E_DT", dt1.Rows[i]["EDT"].ToString().Trim());
                                        htIn1.Add("R_ID", dt2.Rows[j]["R_ID"].ToString().Trim());
                                        htIn1.Add("SP_ID", dt1.Rows[i]["SP_ID"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_S"].ToString().Trim() != "") htIn1.Add("AS_S", dt1.Rows[i]["AS_S"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_S2"].ToString().Trim() != "") htIn1.Add("AS_S2", dt1.Rows[i]["AS_S2"].ToString().Trim());
                                        if (dt1.Rows[i]["SP_TX"].ToString().Trim() != "") htIn1.Add("SP_TX", dt1.Rows[i]["SP_TX"].ToString().Trim());
                                        htIn1.Add("AS_R", dt1.Rows[i]["AS_R"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_E1"].ToString().Trim() != "") htIn1.Add("AS_E1", dt1.Rows[i]["AS_E1"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_E2"].ToString().Trim() != "") htIn1.Add("AS_E2", dt1.Rows[i]["AS_E2"].ToString().Trim());
                                        if (dt1.Rows[i]["AS_T"].ToString().Trim() != "") htIn1.Add("AS_T", dt1.Rows[i]["AS_T"].ToString().Trim());
                                        if (dt1.Rows[i]["P_R"].ToString().Trim() != "") htIn1.Add("P_R", dt1.Rows[i]["P_R"].ToString().Trim());
                                        vSqlCnt = fnInsertRow("AAFO0M0059", htIn1);
                                        htIn1.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
                // IndNo is an int, so concatenating it into the text adds only digits. This stamps
                // the reservation's BS value on the check-in row.
                vSql = "Update  Fo_Checkin Set BS = " + IndNo + " WHERE Company_Id = @CompId and Reg_No = @RegNo";
                scmd.Connection = sqlconn; scmd.CommandText = vSql; vSqlCnt = scmd.ExecuteNonQuery();
                //------------------------------------------------------------------------------
            }
            finally
            {
                // Runs on every exit, including the early returns and exceptions, so parameters
                // bound here do not leak into the next use of scmd.
                scmd.Parameters.Clear();
            }
        }
        //============================================================================================
        private int fnInsertRow(string vTable, Hashtable htVal)
        {
            // Builds "Insert Into vTable (cols) Values (@HT0,@HT1,...)" from the Hashtable and
            // returns the affected-row count. An empty Hashtable would produce empty lists, and
            // that statement fails.
            string vCols = "", vVals = ""; int n = 0;
            // Hashtable order is not defined, but each column name and its placeholder are
            // appended in the same pass, so they stay paired whatever the order.
            foreach (DictionaryEntry de in htVal)
            {
                string vPrm = "@HT" + n;
                vCols += (n == 0 ? "" : ",") + de.Key.ToString();
                vVals += (n == 0 ? "" : ",") + vPrm;
                // The @HT names repeat on every call, so prcSetParam overwrites the values from
                // the previous insert instead of adding new parameters.
                prcSetParam(vPrm, de.Value);
                n++;
            }
            scmd.Connection = sqlconn;
            scmd.CommandText = "Insert Into " + vTable + " (" + vCols + ") Values (" + vVals + ")";
            return scmd.ExecuteNonQuery();
        }
        //============================================================================================
        private void prcSetParam(string vName, object vValue)
        {
            // Reuses a parameter that already has this name, or adds one, so repeated names such
            // as @AsRoomNo or @HT0 never clash. A null value is sent as DBNull.Value.
            if (scmd.Parameters.Contains(vName)) scmd.Parameters[vName].Value = vValue ?? DBNull.Value;
            else scmd.Parameters.AddWithValue(vName, vValue ?? DBNull.Value);
        }
    }
}
