/*
 * Handles the reservation side of a front-office check-in against SQL Server, through the shared
 * command scmd on sqlconn and the shared fields compId, glbalTm, ReqId and UserId. A check-in
 * first moves guest and room counts on FO_Reserve from reserved to checked-in. It then either
 * closes the reservation with status 5 once no reserved rooms remain, or deletes and recreates its
 * FO_ROOM_POS rows. Guest rows in FO_RESERVE_DET are stamped with the registration and room, and
 * for "CG" a copy of the last guest row is inserted. Every method that uses scmd clears its
 * parameters before adding its own, so calling another of them discards the caller's bound
 * parameters. Readers are always loaded into a DataTable and closed before the next command runs
 * on the same connection.
 */
using System;
using System.Data;
using System.Collections;
using ChannelManagerLib.DAL;
using DBCon = ChannelManagerLib.DAL.DBCon;
using System.Data.SqlClient;

using wsInit;
using Newtonsoft.Json;
using CommonFunction;

namespace CommonFunction
{
    public partial class ClsCheckin
    {
        /// <summary>
        /// Returns the database server's current date and time as text in SQL Server styles 101 and
        /// 108, i.e. MM/dd/yyyy HH:mm:ss, so the value follows the server clock and not the local
        /// machine.
        /// </summary>
        public string GetCurDt()
        {
            string strQry = "";
            // Queries through its own DBCon built from cmnConString rather than scmd, so it leaves
            // the shared command's parameters untouched.
            DBCon objOdbcHelper = new ChannelManagerLib.DAL.DBCon(cmnConString);

            // An empty glbalTm means the server's local time. Otherwise glbalTm is placed into the
            // SQL text as the SWITCHOFFSET offset, so it must hold an offset SWITCHOFFSET accepts.
            // LEFT(...,8) keeps only the HH:mm:ss part of the shifted time.
            if (glbalTm.Trim() == "")
                strQry = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),108) AS CURDT";
            else
                strQry = "SELECT  (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,108),8)  AS CURDT";

            string sVal = objOdbcHelper.Getstringvalue(strQry);

            return sVal.ToString().Trim();
        }

        /// <summary>
        /// Returns a PRG_Error message when a Fo_Checkin row already exists for compId and RegNo.
        /// It returns an empty string when no such row exists. Statuses R and C share message FO9,
        /// while W uses F24.
        /// </summary>
        public string fnCheckFOReserve(string Status, string RegNo)
        {
            SqlDataReader sDR = null;
            string functionReturnValue = "";
            string strQry = "";
            DataTable dt = new DataTable();
            // R, C and W all run the same lookup; the status only matters later, when the message
            // is chosen.
            if (Status == "R" || Status == "C")
            {
                strQry = "Select * from Fo_Checkin where company_id = @compId and Reg_No = @RegNo";
            }
            else if (Status == "W")
            {
                // The walk-in status "W" uses the same lookup query.
                strQry = "Select * from Fo_Checkin where company_id = @compId and Reg_No = @RegNo";
            }
            // scmd is shared and may still carry parameters from an earlier call, so they are
            // cleared first; a null company or registration number is bound as an empty string.
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@compId", compId ?? "");
            scmd.Parameters.AddWithValue("@RegNo", RegNo ?? "");
            scmd.CommandText = strQry;
            sDR = scmd.ExecuteReader();
            // The rows are copied into a DataTable and the reader is closed before the message
            // query, because the same command and connection are reused for it.
            dt.Load(sDR);
            sDR.Close();
            sDR.Dispose();
            sDR = null;
            if (dt != null && dt.Rows.Count > 0)
            {
                DataTable dtMsgCode;
                // The message queries use literal values, so the @compId and @RegNo parameters
                // still on scmd are not referenced by them.
                switch (Status)
                {
                    case "R":
                        strQry = "Select Err_NM from PRG_Error Where Project_ID = 'HMS' and Lang_ID = 'E' and Err_Id = 'FO9'";
                        break;

                    case "C":
                        strQry = "Select Err_NM from PRG_Error Where Project_ID = 'HMS' and Lang_ID = 'E' and Err_Id = 'FO9'";
                        break;

                    case "W":
                        strQry = "Select Err_NM from PRG_Error Where Project_ID = 'HMS' and Lang_ID = 'E' and Err_Id = 'F24'";
                        break;
                }
                dtMsgCode = new DataTable();

                scmd.CommandText = strQry;
                sDR = scmd.ExecuteReader();
                dtMsgCode.Load(sDR);
                sDR.Close();
                sDR.Dispose();
                sDR = null;

                // If the message row is missing, the result stays empty even though a check-in row
                // was found, so an empty return does not by itself mean no check-in exists.
                if (dtMsgCode != null && dtMsgCode.Rows.Count > 0)
                {
                    functionReturnValue = dtMsgCode.Rows[0]["Err_NM"].ToString().Trim();
                }
            }
            else
            {
                functionReturnValue = "";
            }
            return functionReturnValue;

        }

        /// <summary>
        /// Deletes the company's FO_ROOM_POS rows whose status and reservation number match
        /// case-insensitively. The columns go through UPPER and the arguments through ToUpper, so
        /// cStatus and cRoomReserveNo must not be null. Returns true when at least one row was
        /// deleted, false when none matched.
        /// </summary>
        public bool fnRoomPosDelete(string cStatus, string cRoomReserveNo, string cTrnInd)
        {
            bool functionReturnValue = false;
            int Ret_Val = 0;
            string strQry = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @compId AND UPPER(STATUS_IND) = @Status AND UPPER(ROOM_RESERVE_NO) = @RoomReserveNo";
            // An empty cTrnInd limits the delete to TRN_IND = 1 instead of leaving the indicator
            // unfiltered; any other value is bound as @TrnInd, e.g. "1" from prcUpdateReserve
            // gives the same filter through the parameter.
            if (cTrnInd != "")
                strQry += " AND TRN_IND = @TrnInd";
            else
                strQry += " AND TRN_IND = 1";

            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@compId", compId ?? "");
            scmd.Parameters.AddWithValue("@Status", cStatus.ToUpper());
            scmd.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.ToUpper());
            if (cTrnInd != "")
                scmd.Parameters.AddWithValue("@TrnInd", cTrnInd ?? "");

            scmd.Connection = sqlconn;
            scmd.CommandText = strQry;
            // ExecuteNonQuery returns the number of rows deleted, which decides the result.
            Ret_Val = scmd.ExecuteNonQuery();
            if (Ret_Val > 0)
                functionReturnValue = true;
            else
                functionReturnValue = false;

            return functionReturnValue;
        }     

        /// <summary>
        /// Records one check-in against reservation Reservation_No and writes the new counts back
        /// to FO_Reserve. cntGst, cntAdult and H3_IND are outputs: the guest and adult counts used,
        /// and the FO_CONT flag. It returns true whenever it completes; database errors surface as
        /// exceptions from the command.
        /// </summary>
        private bool prcUpdateReserve(string Reservation_No, string Rooms, string GstId, string vGAdult, string Shr, string ShrGst
            , ref int cntGst, ref int cntAdult, ref int H3_IND, string SysNm)
        {
            int intChk = 0;
            SqlDataReader sDR = null;
            int role_Pax = 0;
            int role_Pax_Rms = 0;
            int role_Chk_Pax = 0;
            int role_Chk_Rms = 0;
            int role_Chk_Adult = 0;
            int role_Adult = 0;
            int role_Child = 0;
            int Ch_2 = 0;
            int Ch_3 = 0;

            DataTable dtOutputReserve = new DataTable();
            DataTable dtTemp = new DataTable();

            string strQry = "";
            bool blnSave = true;

            string Arr_Dt = "";
            string Dep_Dt = "";
            string Arr_Tm = "";
            string Dep_Tm = "";
            string RoomTypeId = "";

            DataTable dtDetails = new DataTable();
            int GstCnt = 0;

            string[] valueGst;

            // GstId is a comma-separated list of guest ids and its entry count is the starting
            // guest and adult count, e.g. "G1,G2,G3" gives 3. A trailing comma adds an empty
            // entry, and a value without a comma counts as one guest even when empty.
            if (GstId.Contains(","))
            {
                valueGst = GstId.Trim().Split(',');
                cntGst = valueGst.Length;
                cntAdult = valueGst.Length;
            }
            else
            {
                cntGst = 1;
                cntAdult = 1;
            }

            int P2_IND = 0;

            // @compId and @ResNo are bound once here and reused by every later query in this
            // method, and the @WrkStNm added further down stays bound as well.
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@compId", compId ?? "");
            scmd.Parameters.AddWithValue("@ResNo", Reservation_No ?? "");

            // FO_CONT supplies the settings P2_IND and H3_IND; ISNULL turns a NULL into 0 so
            // Convert.ToInt32 gets a number.
            strQry = "SELECT ISNULL(P2_IND,0) AS P2_IND,ISNULL(H3_IND,0) AS H3_IND FROM FO_CONT WHERE COMPANY_ID = @compId";
            DataTable dtFOCont = new DataTable();
            scmd.CommandText = strQry;
            sDR = scmd.ExecuteReader();
            dtFOCont.Load(sDR);
            sDR.Close();
            sDR.Dispose();
            sDR = null;
            // When FO_CONT has no row, P2_IND stays 0 and H3_IND keeps whatever value the caller
            // passed in by ref.
            if (dtFOCont != null && dtFOCont.Rows.Count > 0)
            {
                P2_IND = Convert.ToInt32(dtFOCont.Rows[0]["P2_IND"].ToString().Trim());
                H3_IND = Convert.ToInt32(dtFOCont.Rows[0]["H3_IND"].ToString().Trim());
            }

            // Reads the reservation's current counts, dates and room type; only the first row is
            // used.
            strQry = "Select Room_Ty_Id, Pax, Reserve_Rooms, Check_In_Pax, Check_In_RMS, Check_In_Adult, Adult, Arrival_Dt, Departure_Dt, At1_Dt,Child,Ch_2,Ch_3 from FO_Reserve Where Company_Id = @compId and Reserve_No = @ResNo";
            scmd.CommandText = strQry;
            sDR = scmd.ExecuteReader();
            dtOutputReserve.Load(sDR);
            sDR.Close();
            sDR.Dispose();
            sDR = null;

            if (dtOutputReserve != null && dtOutputReserve.Rows.Count > 0)
            {
                // Each column is converted only when its text is non-empty, so a NULL leaves the
                // counter at 0 or the string empty.
                if (dtOutputReserve.Rows[0]["Check_In_Pax"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Check_In_Pax"].ToString().Trim() != null)
                    role_Chk_Pax = Convert.ToInt32(dtOutputReserve.Rows[0]["Check_In_Pax"].ToString().Trim());

                if (dtOutputReserve.Rows[0]["Pax"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Pax"].ToString().Trim() != null)
                    role_Pax = Convert.ToInt32(dtOutputReserve.Rows[0]["Pax"].ToString().Trim());

                if (dtOutputReserve.Rows[0]["Check_In_RMS"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Check_In_RMS"].ToString().Trim() != null)
                    role_Chk_Rms = Convert.ToInt32(dtOutputReserve.Rows[0]["Check_In_RMS"].ToString().Trim());

                if (dtOutputReserve.Rows[0]["Reserve_Rooms"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Reserve_Rooms"].ToString().Trim() != null)
                    role_Pax_Rms = Convert.ToInt32(dtOutputReserve.Rows[0]["Reserve_Rooms"].ToString().Trim());

                if (dtOutputReserve.Rows[0]["Check_In_Adult"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Check_In_Adult"].ToString().Trim() != null)
                    role_Chk_Adult = Convert.ToInt32(dtOutputReserve.Rows[0]["Check_In_Adult"].ToString().Trim());

                if (dtOutputReserve.Rows[0]["Adult"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Adult"].ToString().Trim() != null)
                    role_Adult = Convert.ToInt32(dtOutputReserve.Rows[0]["Adult"].ToString().Trim());

                if (dtOutputReserve.Rows[0]["Child"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Child"].ToString().Trim() != null)
                    role_Child = Convert.ToInt32(dtOutputReserve.Rows[0]["Child"].ToString().Trim());

                if (dtOutputReserve.Rows[0]["Ch_2"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Ch_2"].ToString().Trim() != null)
                    Ch_2 = Convert.ToInt32(dtOutputReserve.Rows[0]["Ch_2"].ToString().Trim());

                if (dtOutputReserve.Rows[0]["Ch_3"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Ch_3"].ToString().Trim() != null)
                    Ch_3 = Convert.ToInt32(dtOutputReserve.Rows[0]["Ch_3"].ToString().Trim());

                if (dtOutputReserve.Rows[0]["Arrival_Dt"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Arrival_Dt"].ToString().Trim() != null)
                    Arr_Dt = dtOutputReserve.Rows[0]["Arrival_Dt"].ToString().Trim();

                if (dtOutputReserve.Rows[0]["Departure_Dt"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Departure_Dt"].ToString().Trim() != null)
                    Dep_Dt = dtOutputReserve.Rows[0]["Departure_Dt"].ToString().Trim();
                if (dtOutputReserve.Rows[0]["Room_Ty_Id"].ToString().Trim() != "" && dtOutputReserve.Rows[0]["Room_Ty_Id"].ToString().Trim() != null)
                    RoomTypeId = dtOutputReserve.Rows[0]["Room_Ty_Id"].ToString().Trim();

                // With P2_IND 1 or 2, a sharer (Shr "Y") arriving with Rooms "0" takes no room, so
                // neither Check_In_RMS nor, below, Reserve_Rooms changes. Every other check-in
                // adds one room to Check_In_RMS.
                if (Rooms == "0" && Shr == "Y" && (P2_IND == 1 || P2_IND == 2))
                {

                }
                else
                {
                    role_Chk_Rms = role_Chk_Rms + 1;
                }

                // Reserve_Rooms drops by one only for ShrGst empty, null, "Y" or "N"; any other
                // ShrGst value leaves it unchanged while Check_In_RMS can still rise.
                if (ShrGst == "" || ShrGst == "Y" || ShrGst == "N" || ShrGst == null)
                {
                    if (Rooms == "0" && Shr == "Y" && (P2_IND == 1 || P2_IND == 2))
                    {

                    }
                    else
                    {
                        role_Pax_Rms = role_Pax_Rms - 1;
                    }
                }
                
                // For a non-sharer the guest count is rebuilt from vGAdult plus the reservation's
                // Child, Ch_2 and Ch_3, replacing the GstId count. For example, vGAdult "2" with
                // Child 1, Ch_2 0 and Ch_3 1 gives cntGst 4 and cntAdult 2. An empty vGAdult keeps
                // cntAdult from GstId but counts only the children as guests. vGAdult must be
                // numeric text for Convert.ToInt32.
                if(Shr =="N")
                {
                    if (vGAdult != "")
                        cntGst = Convert.ToInt32(vGAdult) + role_Child + Ch_2 + Ch_3;
                    else
                        cntGst = role_Child + Ch_2 + Ch_3; 
                    GstCnt = role_Child + Ch_2 + Ch_3; 

                    if (vGAdult != "")
                        cntAdult = Convert.ToInt32(vGAdult);
                }

                // The checked-in totals always grow by this check-in's guests and adults.
                role_Chk_Pax = role_Chk_Pax + cntGst;
                role_Chk_Adult = role_Chk_Adult + cntAdult;

                // Pax and Adult shrink only once no reserved rooms remain, and Child is then
                // recomputed as Pax minus Adult. Example: Pax 4, Adult 4, Reserve_Rooms 1, GstId
                // "G1,G2", Shr "Y", ShrGst "" and Rooms "101" leave Reserve_Rooms 0, Pax 2, Adult
                // 2, Child 0, and Check_In_Pax up by 2.
                if (role_Pax_Rms > 0)
                {
                }
                else
                {
                    role_Pax = role_Pax - cntGst;
                    role_Adult = role_Adult - cntAdult;
                    role_Child = role_Pax - role_Adult;
                }
            }
            else
            {
                // With no reservation row the counts are seeded from this check-in alone and
                // Reserve_Rooms stays 0; the updates below filter on the same Reserve_No.
                role_Chk_Pax = cntGst;
                role_Pax = cntGst;
                role_Chk_Rms = 1;
                role_Chk_Adult = cntAdult;
                role_Adult = cntAdult;
                role_Child = role_Adult;
            }
            // A negative Pax, e.g. more guests checking in than remained reserved, sets Pax, Adult
            // and Child together to 0.
            if (role_Pax < 0)
            {
                role_Pax = 0;
                role_Adult = 0;
                role_Child = 0;
            }
            // The counts are concatenated into the SQL as integers. The statement also clears
            // Block_Room_No, Block_Sno, B_Amt, At_No, At1_Dt, At2_Dt and A3_1, and the trailing
            // comma is completed by the WRK_ST_NM part added next.
            strQry = "Update FO_Reserve Set Reserve_Rooms = " + role_Pax_Rms + ", Check_In_Pax = " + role_Chk_Pax + " , Check_In_Rms = " + role_Chk_Rms
                + ", Check_In_Adult = " + role_Chk_Adult + " , Pax = " + role_Pax + ", Adult = " + role_Adult + ", Child = " + role_Child
                + " , Block_Room_No = null, Block_Sno = null , B_Amt = null , At_No = null , At2_Dt = null, At1_Dt = null, A3_1 = null, ";

            // For ReqId "AND" the workstation name comes from GetDeviceName(SysNm, "Y") with
            // WRK_TY '3'; otherwise SysNm is stored as given with WRK_TY '4'.
            if (ReqId == "AND")
            {
                strQry = strQry + " WRK_ST_NM=@WrkStNm,WRK_TY='3' ";
                scmd.Parameters.AddWithValue("@WrkStNm", GetDeviceName(SysNm, "Y") ?? "");
            }
            else
            {
                strQry = strQry + " WRK_ST_NM=@WrkStNm,WRK_TY='4' ";
                scmd.Parameters.AddWithValue("@WrkStNm", SysNm ?? "");
            }

            strQry = strQry + " Where Company_Id = @compId and Reserve_No = @ResNo";
            scmd.Connection = sqlconn;
            scmd.CommandText = strQry;
            intChk = scmd.ExecuteNonQuery();
            if (role_Pax_Rms == 0)
            {
                if (Shr == "Y" && ShrGst == "Y")
                {
                }
                else
                { 

                // Reached when Reserve_Rooms has fallen to 0 and the guest is not a sharer with
                // ShrGst "Y"; the reservation gets Reserve_Status 5.
                strQry = "Update FO_Reserve Set Reserve_Status = 5 Where Company_Id = @compId and Reserve_No = @ResNo";
                }                
                scmd.Connection = sqlconn;
                scmd.CommandText = strQry;
                intChk = scmd.ExecuteNonQuery();
            }
            else
            {

                // When rooms remain, the reservation is read again after the UPDATE, so the room
                // positions use the stored Reserve_Rooms, with dates as style-101 text
                // (MM/dd/yyyy).
                strQry = "Select CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARRIVAL_DT , CONVERT(VARCHAR,DEPARTURE_DT,101) AS DEPARTURE_DT,  Reserve_Rooms,Room_Ty_Id, Reserve_No, Arrival_Tm, Departure_Tm from FO_Reserve Where Company_Id = @compId and Reserve_No = @ResNo";
                scmd.CommandText = strQry;
                sDR = scmd.ExecuteReader();
                dtTemp.Load(sDR);
                sDR.Close();
                sDR.Dispose();
                sDR = null;

                if (dtTemp != null && dtTemp.Rows.Count > 0)
                {
                    if (dtTemp.Rows[0]["Arrival_Dt"].ToString().Trim() != "" && dtTemp.Rows[0]["Arrival_Dt"].ToString().Trim() != null)
                        Arr_Dt = dtTemp.Rows[0]["Arrival_Dt"].ToString().Trim();
                    if (dtTemp.Rows[0]["Departure_Dt"].ToString().Trim() != "" && dtTemp.Rows[0]["Departure_Dt"].ToString().Trim() != null)
                        Dep_Dt = dtTemp.Rows[0]["Departure_Dt"].ToString().Trim();
                    if (dtTemp.Rows[0]["Reserve_Rooms"].ToString().Trim() != "" && dtTemp.Rows[0]["Reserve_Rooms"].ToString().Trim() != null)
                        role_Pax_Rms = Convert.ToInt32(dtTemp.Rows[0]["Reserve_Rooms"].ToString().Trim());
                    if (dtTemp.Rows[0]["Room_Ty_Id"].ToString().Trim() != "" && dtTemp.Rows[0]["Room_Ty_Id"].ToString().Trim() != null)
                        RoomTypeId = dtTemp.Rows[0]["Room_Ty_Id"].ToString().Trim();
                    if (dtTemp.Rows[0]["Arrival_Tm"].ToString().Trim() != "" && dtTemp.Rows[0]["Arrival_Tm"].ToString().Trim() != null)
                        Arr_Tm = dtTemp.Rows[0]["Arrival_Tm"].ToString().Trim();
                    if (dtTemp.Rows[0]["Departure_Tm"].ToString().Trim() != "" && dtTemp.Rows[0]["Departure_Tm"].ToString().Trim() != null)
                        Dep_Tm = dtTemp.Rows[0]["Departure_Tm"].ToString().Trim();
                    // Room positions are rebuilt by deleting the reservation's status "A" rows
                    // with TRN_IND 1 and recreating them for the remaining room count.
                    // fnRoomPosDelete clears scmd.Parameters, so the parameters bound earlier in
                    // this method are gone after this call.
                    fnRoomPosDelete("A", Reservation_No.ToString(), "1");
                    fnRoomPosCreate("A", Arr_Dt, Dep_Dt, role_Pax_Rms, RoomTypeId, Reservation_No.ToString(), 0, "1", Arr_Tm, Dep_Tm, "", "", "");
                }
            }
            return blnSave;
        }

        /// <summary>
        /// Reads the reservation's arrival date as MM/dd/yyyy text and passes it, with an empty
        /// infant value, to prcRecordDetails. If the reservation is not found the arrival date is
        /// empty. It returns true whenever it completes.
        /// </summary>
        private bool prcUpdateReserveDet(string ReqFrm, string Reservation_No, string VGRoom, string GstId, string RegNo, string paxsno)
        {

            bool bRoom_Det = true;
            SqlDataReader sDR = null;
            DataTable dtOutput = new DataTable();

            // The arrival date is converted in SQL so prcRecordDetails can store it as text in
            // A_Dt.
            string strQry = "select CONVERT(VARCHAR,ARRIVAL_DT,101) AS ARR_DT,BLOCK_ROOM_NO from fo_reserve where company_id = @compId and reserve_no = @ResNo";
            DataTable dtOut = new DataTable();
            scmd.Parameters.Clear();
            scmd.Parameters.AddWithValue("@compId", compId ?? "");
            scmd.Parameters.AddWithValue("@ResNo", Reservation_No ?? "");
            scmd.CommandText = strQry;
            sDR = scmd.ExecuteReader();
            dtOut.Load(sDR);
            sDR.Close();
            sDR.Dispose();
            sDR = null;

            string vGArrDt = "";
            if (dtOut != null && dtOut.Rows.Count > 0)
            {
                vGArrDt = dtOut.Rows[0]["ARR_DT"].ToString().Trim();
            }
            prcRecordDetails(ReqFrm, Reservation_No.ToString(), vGArrDt, VGRoom, "", GstId, RegNo,  paxsno);
            return bRoom_Det;

        }

        private void prcRecordDetails(string Details, string ResNo, string vGArrDt, string vGRoom, string vGInfant, string GstId, string RegNo
            ,  string paxsno)
        {
            DataTable dt = new DataTable();
            string strQry = "";
            string dtTime = "";

            SqlDataReader sDR = null;

            scmd.Parameters.Clear();
            // dtTime starts as a SQL expression for the current time, offset by glbalTm when set,
            // and is later overwritten with that time as text from the query result.
            if (glbalTm.Trim() == "")
                dtTime = "GETDATE()";
            else
            {
                dtTime = "SWITCHOFFSET(SYSDATETIMEOFFSET(), @glbalTm)";
                scmd.Parameters.AddWithValue("@glbalTm", glbalTm.Trim());
            }
            scmd.Parameters.AddWithValue("@ResNo", ResNo ?? "");

            // Dates come back as style-101 text and date-times as style 101 plus 108, so the CG
            // insert can copy them as strings; the raw columns follow through *.
            strQry = "SELECT CONVERT(VARCHAR," + dtTime + ",101) AS CURDT,CONVERT(VARCHAR,PASS_ISSUE_DT,101) AS PASSISSUEDT, CONVERT(VARCHAR,PASS_EXP_DT,101) AS PASSEXPDT, CONVERT(VARCHAR,D_DT,101) AS DDT, CONVERT(VARCHAR,F_TM,101) + ' ' + CONVERT(VARCHAR,F_TM,108) AS FTM, CONVERT(VARCHAR,AR_D,101) AS ARD,CONVERT(VARCHAR,DP_D,101) AS DPD,CONVERT(VARCHAR,DF_TM,101) + ' ' + CONVERT(VARCHAR,DF_TM,108) AS DFTM, CONVERT(VARCHAR,C_DT,101) + ' ' + CONVERT(VARCHAR,C_DT,108) AS CDT, * FROM FO_RESERVE_DET WHERE RESERVE_NO = @ResNo ";
            // A non-empty paxsno, a comma-separated list of guest serial numbers, narrows the rows
            // with one parameter per entry. For example "3, 5" yields GUEST_SNO IN
            // (@PaxSno0,@PaxSno1) bound to 3 and 5.
            if (paxsno != "")
            {
                string[] valuePaxSno = paxsno.Trim().Split(',');
                string[] paxSnoParams = new string[valuePaxSno.Length];
                for (int k = 0; k < valuePaxSno.Length; k++)
                {
                    paxSnoParams[k] = "@PaxSno" + k;
                    scmd.Parameters.AddWithValue(paxSnoParams[k], valuePaxSno[k].Trim());
                }
                strQry += " AND GUEST_SNO IN (" + string.Join(",", paxSnoParams) + ")";
            }

            DataTable dt_1 = new DataTable();
            scmd.CommandText = strQry;
            sDR = scmd.ExecuteReader();
            dt_1.Load(sDR);
            sDR.Close();
            sDR.Dispose();
            sDR = null;

            // When no detail rows match, nothing is updated here and the CG insert below is
            // skipped as well.
            if (dt_1 != null && dt_1.Rows.Count > 0)
            {
                // CURDT is the same in every row, so the first row's value serves as today's date,
                // MM/dd/yyyy.
                dtTime = dt_1.Rows[0]["CURDT"].ToString().Trim();
                // @compId and a placeholder @GId are bound once, and @GId's value is replaced
                // before each update so the same condition text can be reused.
                scmd.Parameters.AddWithValue("@compId", compId ?? "");
                scmd.Parameters.AddWithValue("@GId", "");
                string[] valueGuestId = GstId.Trim().Split(',');
                // For each guest id, a matching row is updated once and the inner loop stops.
                // Without a match, the inner loop visits every fetched row instead.
                for (int i = 0; i < valueGuestId.Length; i++)
                {
                    for(int j=0;j< dt_1.Rows.Count; j++)
                    {
                        DataRow[] foundRows;
                        // The filter does not depend on j, and single quotes in the id are doubled
                        // to keep the DataTable filter expression valid.
                        foundRows = dt_1.Select("G_ID='" + valueGuestId[i].Trim().Replace("'", "''") + "'");
                        if (foundRows.Length > 0)
                        {
                            Hashtable htTrnfDTDet = new Hashtable();
                            htTrnfDTDet.Add("A_Ind", 1);
                            htTrnfDTDet.Add("A_By", UserId);

                            // If the guest stays in the room already recorded in E_ID, the stored
                            // A_No is kept and A_Dt becomes the arrival date. Otherwise A_No
                            // becomes RegNo, and A_Dt is the arrival date when A_No was empty or
                            // CURDT when one was already set.
                            if (vGRoom == foundRows[0]["E_ID"].ToString().Trim())
                            {
                                htTrnfDTDet.Add("A_No", foundRows[0]["A_No"].ToString().Trim());
                                htTrnfDTDet.Add("A_Dt", vGArrDt);
                            }
                            else
                            {
                                htTrnfDTDet.Add("A_No", RegNo);
                                if (foundRows[0]["A_No"].ToString().Trim() == "")
                                    htTrnfDTDet.Add("A_Dt", vGArrDt);
                                else
                                    htTrnfDTDet.Add("A_Dt", dtTime);
                            }

                            // E_ID is written only for a real room; an empty vGRoom or "Sharer"
                            // leaves the stored value.
                            if (vGRoom != "" && vGRoom != "Sharer")
                            {
                                htTrnfDTDet.Add("E_ID", vGRoom);
                            }
                            scmd.Parameters["@GId"].Value = valueGuestId[i].Trim();
                            string pstrCondStr = "COMPANY_ID = @compId AND RESERVE_NO = @ResNo AND G_ID = @GId";
                            // wUpdateQry builds the statement from the column hashtable and the
                            // condition, which refers to @compId, @ResNo and @GId, all of which
                            // must already be bound on scmd.
                            string strOuput = cDbUntility.wUpdateQry("FO_RESERVE_DET", htTrnfDTDet, pstrCondStr);
                            scmd.Connection = sqlconn;
                            scmd.CommandText = strOuput;
                            int intOutput = scmd.ExecuteNonQuery();

                            htTrnfDTDet.Clear();
                            break;
                        }
                        else
                        {
                            // When the guest id has no row, each fetched row already marked A_Ind
                            // "1" gets E_ID set to vGRoom, identified by its own G_ID; this
                            // repeats for every unmatched guest id.
                            if(dt_1.Rows[j]["A_Ind"].ToString().Trim() == "1")
                            {
                                Hashtable htTrnfDTDet = new Hashtable();
                                htTrnfDTDet.Add("A_Ind", 1);
                                htTrnfDTDet.Add("A_By", UserId);
                                htTrnfDTDet.Add("E_ID", vGRoom);
                                scmd.Parameters["@GId"].Value = dt_1.Rows[j]["G_ID"].ToString().Trim();
                                string pstrCondStr = "COMPANY_ID = @compId AND RESERVE_NO = @ResNo AND G_ID = @GId";
                                string strOuput = cDbUntility.wUpdateQry("FO_RESERVE_DET", htTrnfDTDet, pstrCondStr);
                                scmd.Connection = sqlconn;
                                scmd.CommandText = strOuput;
                                int intOutput = scmd.ExecuteNonQuery();

                                htTrnfDTDet.Clear();
                            }
                        }
                    }
                }
            }

            // For "CG" a new detail row is inserted copying the last row in dt_1, as read before
            // the updates above. Dates and times come from the converted text columns such as
            // PASSISSUEDT, DDT and FTM. Optional columns are added only when non-empty, so empty
            // ones are left out of the insert.
            if (Details == "CG")
            {
                if (dt_1 != null && dt_1.Rows.Count > 0)
                {
                    Hashtable htTrnfDTDet = new Hashtable();
                    htTrnfDTDet.Add("COMPANY_ID", dt_1.Rows[dt_1.Rows.Count - 1]["COMPANY_ID"].ToString().Trim());
                    htTrnfDTDet.Add("RESERVE_NO", dt_1.Rows[dt_1.Rows.Count - 1]["RESERVE_NO"].ToString().Trim());
                    // The new GUEST_SNO is the copied row's plus one, e.g. 4 becomes 5; the stored
                    // value must be numeric text for Convert.ToInt64.
                    htTrnfDTDet.Add("GUEST_SNO", Convert.ToInt64(dt_1.Rows[dt_1.Rows.Count-1]["GUEST_SNO"].ToString().Trim()) + 1);
                    htTrnfDTDet.Add("GUEST_TITLE_ID", dt_1.Rows[dt_1.Rows.Count - 1]["GUEST_TITLE_ID"].ToString().Trim());
                    htTrnfDTDet.Add("GUEST_NM", dt_1.Rows[dt_1.Rows.Count - 1]["GUEST_NM"].ToString().Trim());
                    htTrnfDTDet.Add("GEND_ID", dt_1.Rows[dt_1.Rows.Count - 1]["GEND_ID"].ToString().Trim());
                    htTrnfDTDet.Add("DOC_TY_ID", dt_1.Rows[dt_1.Rows.Count - 1]["DOC_TY_ID"].ToString().Trim());
                    htTrnfDTDet.Add("PASS_NO", dt_1.Rows[dt_1.Rows.Count - 1]["PASS_NO"].ToString().Trim());
                    htTrnfDTDet.Add("PASS_ISSUE_PLACE", dt_1.Rows[dt_1.Rows.Count - 1]["PASS_ISSUE_PLACE"].ToString().Trim());
                    htTrnfDTDet.Add("PASS_ISSUE_DT", dt_1.Rows[dt_1.Rows.Count - 1]["PASSISSUEDT"].ToString().Trim());
                    htTrnfDTDet.Add("PASS_EXP_DT", dt_1.Rows[dt_1.Rows.Count - 1]["PASSEXPDT"].ToString().Trim());
                    htTrnfDTDet.Add("C2_N1", dt_1.Rows[dt_1.Rows.Count - 1]["C2_N1"].ToString().Trim());
                    htTrnfDTDet.Add("C2_N2", dt_1.Rows[dt_1.Rows.Count - 1]["C2_N2"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["G_ID"].ToString().Trim() != "")
                        htTrnfDTDet.Add("G_ID", dt_1.Rows[dt_1.Rows.Count - 1]["G_ID"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["B_IND"].ToString().Trim() != "")
                        htTrnfDTDet.Add("B_IND", dt_1.Rows[dt_1.Rows.Count - 1]["B_IND"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["C_IND"].ToString().Trim() != "")
                        htTrnfDTDet.Add("C_IND", dt_1.Rows[dt_1.Rows.Count - 1]["C_IND"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["DDT"].ToString().Trim() != "")
                        htTrnfDTDet.Add("D_DT", dt_1.Rows[dt_1.Rows.Count - 1]["DDT"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["SH_IND"].ToString().Trim() != "")
                        htTrnfDTDet.Add("SH_IND", dt_1.Rows[dt_1.Rows.Count - 1]["SH_IND"].ToString().Trim());
                    htTrnfDTDet.Add("F_NO", dt_1.Rows[dt_1.Rows.Count - 1]["F_NO"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["FTM"].ToString().Trim() != "")
                        htTrnfDTDet.Add("F_TM", dt_1.Rows[dt_1.Rows.Count - 1]["FTM"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["F_IND"].ToString().Trim() != "")
                        htTrnfDTDet.Add("F_IND", dt_1.Rows[dt_1.Rows.Count - 1]["F_IND"].ToString().Trim());
                    htTrnfDTDet.Add("H_ID", dt_1.Rows[dt_1.Rows.Count - 1]["H_ID"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["ARD"].ToString().Trim() != "")
                        htTrnfDTDet.Add("AR_D", dt_1.Rows[dt_1.Rows.Count - 1]["ARD"].ToString().Trim());
                    htTrnfDTDet.Add("AR_T", dt_1.Rows[dt_1.Rows.Count - 1]["AR_T"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["DPD"].ToString().Trim() != "")
                        htTrnfDTDet.Add("DP_D", dt_1.Rows[dt_1.Rows.Count - 1]["DPD"].ToString().Trim());
                    htTrnfDTDet.Add("DP_T", dt_1.Rows[dt_1.Rows.Count - 1]["DP_T"].ToString().Trim());
                    htTrnfDTDet.Add("F_TY", dt_1.Rows[dt_1.Rows.Count - 1]["F_TY"].ToString().Trim());
                    htTrnfDTDet.Add("DF_NO", dt_1.Rows[dt_1.Rows.Count - 1]["DF_NO"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["DFTM"].ToString().Trim() != "")
                        htTrnfDTDet.Add("DF_TM", dt_1.Rows[dt_1.Rows.Count - 1]["DFTM"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["DF_IND"].ToString().Trim() != "")
                        htTrnfDTDet.Add("DF_IND", dt_1.Rows[dt_1.Rows.Count - 1]["DF_IND"].ToString().Trim());
                    htTrnfDTDet.Add("DF_TY", dt_1.Rows[dt_1.Rows.Count - 1]["DF_TY"].ToString().Trim());
                    htTrnfDTDet.Add("C_BY", dt_1.Rows[dt_1.Rows.Count - 1]["C_BY"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["CDT"].ToString().Trim() != "")
                        htTrnfDTDet.Add("C_DT", dt_1.Rows[dt_1.Rows.Count - 1]["CDT"].ToString().Trim());
                    htTrnfDTDet.Add("AA_IND", dt_1.Rows[dt_1.Rows.Count - 1]["AA_IND"].ToString().Trim());
                    htTrnfDTDet.Add("AB_IND", dt_1.Rows[dt_1.Rows.Count - 1]["AB_IND"].ToString().Trim());
                    htTrnfDTDet.Add("AC_IND", dt_1.Rows[dt_1.Rows.Count - 1]["AC_IND"].ToString().Trim());
                    htTrnfDTDet.Add("AD_IND", dt_1.Rows[dt_1.Rows.Count - 1]["AD_IND"].ToString().Trim());
                    htTrnfDTDet.Add("AE_IND", dt_1.Rows[dt_1.Rows.Count - 1]["AE_IND"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["TR"].ToString().Trim() != "")
                        htTrnfDTDet.Add("TR", dt_1.Rows[dt_1.Rows.Count - 1]["TR"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["T_TR"].ToString().Trim() != "")
                        htTrnfDTDet.Add("T_TR", dt_1.Rows[dt_1.Rows.Count - 1]["T_TR"].ToString().Trim());
                    htTrnfDTDet.Add("R_TY", dt_1.Rows[dt_1.Rows.Count - 1]["R_TY"].ToString().Trim());
                    htTrnfDTDet.Add("P_ID", dt_1.Rows[dt_1.Rows.Count - 1]["P_ID"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["A1_IND"].ToString().Trim() != "")
                        htTrnfDTDet.Add("A1_IND", dt_1.Rows[dt_1.Rows.Count - 1]["A1_IND"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["P_A"].ToString().Trim() != "")
                        htTrnfDTDet.Add("P_A", dt_1.Rows[dt_1.Rows.Count - 1]["P_A"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["FTR"].ToString().Trim() != "")
                        htTrnfDTDet.Add("FTR", dt_1.Rows[dt_1.Rows.Count - 1]["FTR"].ToString().Trim());
                    if (dt_1.Rows[dt_1.Rows.Count - 1]["FP_A"].ToString().Trim() != "")
                        htTrnfDTDet.Add("FP_A", dt_1.Rows[dt_1.Rows.Count - 1]["FP_A"].ToString().Trim());
                    htTrnfDTDet.Add("RM_EX", dt_1.Rows[dt_1.Rows.Count - 1]["RM_EX"].ToString().Trim());
                    htTrnfDTDet.Add("F_AM", dt_1.Rows[dt_1.Rows.Count - 1]["F_AM"].ToString().Trim());
                    htTrnfDTDet.Add("DF_AM", dt_1.Rows[dt_1.Rows.Count - 1]["DF_AM"].ToString().Trim());
                    string strOuput = cDbUntility.wInsertQry("FO_RESERVE_DET", htTrnfDTDet);
                    scmd.Connection = sqlconn;
                    scmd.CommandText = strOuput;
                    int intOutput = scmd.ExecuteNonQuery();

                    htTrnfDTDet.Clear();

                }
            }
        }
    }
}
