/*
 * Checks how many rooms a reservation can take from a room block, splitting each stay date between
 * fixed block rooms and rooms of a flexible room type, and writes, deletes and numbers the per-day
 * room position rows such bookings produce. Every method runs its SQL through the caller's
 * SqlCommand, replacing CommandText and usually clearing Parameters first, so the calls run one
 * after another and any transaction on that command covers them all. Company filters mostly come
 * from the shared field crCompanyID, while the two position writers take the company for inserted
 * rows from their own argument. The writers build one FO_ROOM_POS row per day as a Hashtable, pass
 * it to clsCommonData.Insert_DataBulk together with the batch text so far, and execute the batch
 * about every hundred rows and at the last day. Errors in the writers and the delete are stored in
 * LogErr, sent to the database log and rethrown as a new Exception.
 */
#region System Imports
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using wsInit;
#endregion

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Returns one row per stay date with RM_TY, STS_DT, FIX_RMS (summed rooms of the block for
        /// rmTy), FLX_RMS (summed rooms for the flexible type flxRmTy) and BLK_TY, after reshaping
        /// the two counts against the wsRms rooms requested. It throws "Block Rooms not available"
        /// when no block is found or a date's sum is short, unless vUsrBlkPrv is non-zero. ovrBlkNg
        /// == 1 selects the first splitting rule at the end, any other value the second.
        /// </summary>
        protected DataTable fnChkBlkPos(string strCompID, int wsReqTy, string strTravPmsId, long VBLKNO, string rmTy, string wsAdt, string depDt, string flxRmTy, int vUsrBlkPrv, int wsRms, int ovrBlkNg, SqlCommand cmdTran)
        {
            // All five columns are untyped, so they hold strings; FLX_RMS stays empty until the
            // flexible pass fills it.
            DataTable wsh = new DataTable();
            wsh.Columns.Add("RM_TY");
            wsh.Columns.Add("STS_DT");
            wsh.Columns.Add("FIX_RMS");
            wsh.Columns.Add("FLX_RMS");
            wsh.Columns.Add("BLK_TY");

            string strBlkType = "", strSql = "";

            // Two passes when a flexible room type is given: pass 0 reads the requested type and
            // creates the date rows, pass 1 reads flxRmTy and merges its counts into those rows.
            // With an empty flxRmTy only pass 0 runs.
            for (int flxInd = 0; flxInd < (flxRmTy != "" ? 2 : 1); flxInd++)
            {
                string tyR = "";
                if (flxInd == 0)
                    tyR = rmTy;
                else
                    tyR = flxRmTy;

                // Finds the active block (Status_Ind 1, block types 1 to 4) for this room type,
                // travel agent and block number whose Fr_Dt to To_Dt span covers the whole stay.
                // VBLKNO is a long, so the concatenated text stays numeric.
                strSql = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type"
                     + " From Fo_Rm_Blk"
                     + " Where  Company_Id   = @CompanyId"
                     + " And Room_Ty_Id   = @RoomTyId"
                     + " And Trv_Agent_Id = @TrvAgentId"
                     + " And Status_Ind   = 1"
                     + " And Rm_Blk_No   = " + VBLKNO
                     + " And (@FromDt >= Fr_Dt"
                     + " And @ToDt <=To_Dt )"
                     + " And Blk_Type in(1,2,3,4)"
                     + " Order By Rm_Blk_No";

                cmdTran.CommandText = strSql;
                cmdTran.Parameters.Clear();
                // The company comes from the field crCompanyID, not from strCompID.
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyId", tyR ?? "");
                cmdTran.Parameters.AddWithValue("@TrvAgentId", strTravPmsId ?? "");
                // Both dates go in as year-month-day text from csDate; the fallback query below
                // reuses these parameters because it does not clear them.
                cmdTran.Parameters.AddWithValue("@FromDt", csDate.wFormatDate(wsAdt, csDate.wDateFormat.gYMD) ?? "");
                cmdTran.Parameters.AddWithValue("@ToDt", csDate.wFormatDate(depDt, csDate.wDateFormat.gYMD) ?? "");

                DataTable wsRt = new DataTable();

                SqlDataReader dbRR = cmdTran.ExecuteReader();
                wsRt.Load(dbRR);

                // No covering block: fall back to the block position table and accept the block
                // when any of its rows in the stay has a negative ROOM figure, treating it as
                // block type 1 with no rate type.
                if (wsRt.Rows.Count == 0)
                {
                    strSql = "SELECT TOP 1 RM_BLK_NO, ROOM_TY_ID,'' as Rate_Ty_Id, 1 AS blk_type  "
                           + " FROM FO_RM_BLK_POS"
                           + " WHERE COMPANY_ID=@CompanyId"
                           + " And Room_Ty_Id   = @RoomTyId"
                           + " And Rm_Blk_No   = " + VBLKNO
                           + " And STATUS_DT BETWEEN @FromDt "
                           + " AND @ToDt "
                           + " AND ROOM<0"
                           + " Order By Rm_Blk_No";
                    cmdTran.CommandText = strSql;
                    wsRt = new DataTable();

                    dbRR = cmdTran.ExecuteReader();
                    wsRt.Load(dbRR);
                    // Still nothing: without the privilege flag the check fails; with it, a
                    // placeholder row holding only RM_TY and BLK_TY 1 is added and the date loop
                    // is skipped, so the split step later gives it a FIX_RMS of wsRms unless the
                    // flexible pass fills it first.
                    if (wsRt.Rows.Count == 0)
                    {
                        if (vUsrBlkPrv == 0)
                            throw new Exception("Block Rooms not available Fo_Rm_Blk");
                        else
                            strBlkType = "1";
                        DataRow trw = wsh.NewRow();
                        trw["RM_TY"] = tyR.Trim();
                        trw["BLK_TY"] = strBlkType;
                        wsh.Rows.Add(trw);
                    }
                }

                for (int wsD1 = 0; wsD1 < wsRt.Rows.Count; wsD1++)
                {
                    // Block type of this block row, copied onto each date row created in pass 0.
                    strBlkType = wsRt.Rows[wsD1]["Blk_Type"].ToString().Trim();

                    //' GET RESERVATIONS WITH Push RESERVATIONS
                    strSql = " Select Sum(Room) as Rooms,convert(varchar,Status_Dt,101) as 'Status_Dt', Room_Ty_Id "
                          + " From Fo_Rm_Blk_Pos "
                          + " Where  Company_Id     = @CompanyId"
                          + " And Room_Ty_Id = @BlkRoomTyId "
                          + " And Rm_Blk_No  = @RmBlkNo"
                          + " And Trn_Type not in(9) "
                          + " And ( Status_Dt  >= @FromDt ";
                    // Sums booked rooms per date for this block and room type from arrival to
                    // departure inclusive, skipping Trn_Type 9. Status_Dt comes back as mm/dd/yyyy
                    // text (style 101), the form later matched against STS_DT.
                    strSql = strSql + " And   Status_Dt  <= @ToDt) ";
                    // For request type 2 with wsResty "E", the rows of reservation wsPmrno are
                    // left out of the sums, so that reservation's own rooms do not count against
                    // it.
                    bool blnExclResNo = (wsReqTy == 2 && wsResty == 'E'.ToString());
                    if (blnExclResNo)
                        strSql = strSql + " And Res_No<>@ResNo";
                    strSql = strSql + " Group By Status_Dt, Room_Ty_Id " + " Order By Room_Ty_Id, Status_Dt ";

                    DataTable wsRs = new DataTable();
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                    // Room type and block number come from the matched block row, so the fallback
                    // path queries with the FO_RM_BLK_POS values.
                    cmdTran.Parameters.AddWithValue("@BlkRoomTyId", wsRt.Rows[wsD1]["Room_Ty_Id"].ToString().Trim());
                    cmdTran.Parameters.AddWithValue("@RmBlkNo", wsRt.Rows[wsD1]["Rm_Blk_No"].ToString().Trim());
                    cmdTran.Parameters.AddWithValue("@FromDt", csDate.wFormatDate(wsAdt, csDate.wDateFormat.gYMD) ?? "");
                    cmdTran.Parameters.AddWithValue("@ToDt", csDate.wFormatDate(depDt, csDate.wDateFormat.gYMD) ?? "");
                    if (blnExclResNo)
                        cmdTran.Parameters.AddWithValue("@ResNo", wsPmrno);

                    dbRR = cmdTran.ExecuteReader();
                    wsRs.Load(dbRR);

                    // A block with no position rows in the stay fails unless the user holds the
                    // privilege; with it, this block adds no date rows.
                    if (wsRs.Rows.Count == 0)
                    {
                        if (vUsrBlkPrv == 0)
                            throw new Exception("Block Rooms not available");
                    }

                    for (int wsD2 = 0; wsD2 < wsRs.Rows.Count; wsD2++)
                    {
                        bool InsIn = false;
                        //(I) - for New Room type the first retrieved date should be the status date, because the Room type is not processed
                        //(II) -for the Existing Roomtype if the next retirved date is not found in the tanle then 
                        // an additional data row should be inserted.
                        //(III) - The available records in table should be updated against the corresponding dates, if the record found

                        DataRow trw = wsh.NewRow();

                        // Pass 0 starts a fresh date row carrying the block's room type, block
                        // type, date and summed rooms as FIX_RMS.
                        if ((flxInd == 0))
                        {
                            trw["RM_TY"] = wsRt.Rows[wsD1]["Room_Ty_Id"].ToString().Trim();
                            trw["BLK_TY"] = strBlkType;
                            trw["STS_DT"] = wsRs.Rows[wsD2]["Status_Dt"].ToString();
                            trw["FIX_RMS"] = wsRs.Rows[wsD2]["Rooms"].ToString();
                        }
                        else
                        {
                            // Pass 1 only handles dates whose summed Rooms is non-empty and writes
                            // FLX_RMS only for a positive sum, so zero or negative flexible counts
                            // leave it blank. Rows it inserts carry just STS_DT and FLX_RMS,
                            // without RM_TY or BLK_TY.
                            if ((wsRs.Rows[wsD2]["Rooms"].ToString().Trim() != ""))
                            {
                                //Fixed Rooms Avalable in Table
                                //Have to Handle Date Unavailability in the Table, Insert the records if unavailable

                                //Table Having One Record Only,and the new roomtype is getting processed
                                //then the first retrieved record should be the status date - else
                                //insert a new record
                                if (wsh.Rows.Count < wsRs.Rows.Count)
                                {
                                    //The Following Code, if any pr of the records are not available in the table
                                    //the record will be inserted
                                    if (wsD2 == 0)
                                    {
                                        //Insert the first record as the status date - if not there already
                                        if (wsh.Rows.Count > 0)
                                        {
                                            // First flexible date while the table holds fewer rows
                                            // than this result: the date is looked up by text,
                                            // which matches only because both sides use the same
                                            // mm/dd/yyyy form.
                                            DataRow[] wsHr = wsh.Select("STS_DT='" + wsRs.Rows[wsD2]["Status_Dt"].ToString().Trim() + "'");

                                            // Update in place when the date exists or row 0 is the
                                            // undated placeholder. The loop sets FLX_RMS on every
                                            // row with this date and also stamps the date onto
                                            // every undated row.
                                            if ((wsHr.Length > 0 || wsh.Rows[wsD2]["STS_DT"].ToString().Trim() == ""))
                                            {
                                                //'Dt Record Exisis - Update the Data
                                                for (int wsDt = 0; wsDt < wsh.Rows.Count; wsDt++)
                                                {
                                                    if ((wsh.Rows[wsDt]["STS_DT"].ToString().Trim() == wsRs.Rows[wsD2]["Status_Dt"].ToString().Trim()))
                                                    {
                                                        wsh.Rows[wsDt]["STS_DT"] = wsRs.Rows[wsD2]["Status_Dt"].ToString();

                                                        if ((Convert.ToInt32(wsRs.Rows[wsD2]["Rooms"].ToString().Trim()) > 0))
                                                            wsh.Rows[wsDt]["FLX_RMS"] = wsRs.Rows[wsD2]["Rooms"].ToString();// GET NO of ROOMS FROM RECORD SET
                                                    }
                                                    else if ((wsh.Rows[wsDt]["STS_DT"].ToString().Trim() == ""))
                                                    {
                                                        wsh.Rows[wsDt]["STS_DT"] = wsRs.Rows[wsD2]["Status_Dt"].ToString();
                                                        if ((Convert.ToInt32(wsRs.Rows[wsD2]["Rooms"].ToString().Trim()) > 0))
                                                            wsh.Rows[wsDt]["FLX_RMS"] = wsRs.Rows[wsD2]["Rooms"].ToString();// GET NO of ROOMS FROM RECORD SET
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                //DT RECORD NOT Exisis Insert Data
                                                InsIn = true;
                                                // Date absent: InsIn marks the row to be appended
                                                // after the availability check.
                                                trw["STS_DT"] = wsRs.Rows[wsD2]["Status_Dt"].ToString();
                                                if ((Convert.ToInt32(wsRs.Rows[wsD2]["Rooms"].ToString().Trim()) > 0))
                                                    trw["FLX_RMS"] = wsRs.Rows[wsD2]["Rooms"].ToString();
                                            }
                                        }
                                        else
                                        {
                                            //' New Record -add the first record
                                            InsIn = true;
                                            // Empty table, for example when pass 0 produced no
                                            // rows: the first flexible date starts a new row.
                                            trw["STS_DT"] = wsRs.Rows[wsD2]["Status_Dt"].ToString();

                                            if ((Convert.ToInt32(wsRs.Rows[wsD2]["Rooms"].ToString().Trim()) > 0))
                                                trw["FLX_RMS"] = wsRs.Rows[wsD2]["Rooms"].ToString();
                                        }
                                    }
                                    else
                                    {
                                        // Later flexible dates: update every row already carrying
                                        // the date, or flag a new row when none does.
                                        DataRow[] wsHr = wsh.Select("STS_DT='" + wsRs.Rows[wsD2]["Status_Dt"].ToString().Trim() + "'");

                                        //'Dt Record Exisis - Update the Data
                                        if (wsHr.Length > 0)
                                        {
                                            for (int wsDt = 0; wsDt < wsh.Rows.Count; wsDt++)
                                            {
                                                if ((wsh.Rows[wsDt]["STS_DT"].ToString().Trim() == wsRs.Rows[wsD2]["Status_Dt"].ToString().Trim()))
                                                {
                                                    wsh.Rows[wsDt]["STS_DT"] = wsRs.Rows[wsD2]["Status_Dt"].ToString();

                                                    if ((Convert.ToInt32(wsRs.Rows[wsD2]["Rooms"].ToString().Trim()) > 0))
                                                        wsh.Rows[wsDt]["FLX_RMS"] = wsRs.Rows[wsD2]["Rooms"].ToString();// GET NO of ROOMS FROM RECORD SET
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //DT RECORD NOT Exisis Insert Data
                                            InsIn = true;
                                            trw["STS_DT"] = wsRs.Rows[wsD2]["Status_Dt"].ToString();
                                            if ((Convert.ToInt32(wsRs.Rows[wsD2]["Rooms"].ToString().Trim()) > 0))
                                                trw["FLX_RMS"] = wsRs.Rows[wsD2]["Rooms"].ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    //Does Not Exist just Update the Record
                                    if ((Convert.ToInt32(wsRs.Rows[wsD2]["Rooms"].ToString().Trim()) > 0))
                                        wsh.Rows[wsD2]["FLX_RMS"] = wsRs.Rows[wsD2]["Rooms"].ToString();
                                }
                            }
                        }

                        //' If no. of the rooms avaible is less than the actual no. of available rooms
                        if ((wsRs.Rows[wsD2]["Rooms"].ToString() != "" && wsRms != 0))
                        {
                            // Runs in both passes before the row is added; wsRms of 0 skips it.
                            // Example: Rooms 2 against wsRms 3 with vUsrBlkPrv 0 throws.
                            if ((Convert.ToInt32(wsRs.Rows[wsD2]["Rooms"].ToString()) < Convert.ToInt32(wsRms)))
                            {
                                if ((vUsrBlkPrv == 0))
                                { //Ignore the code if user has a privilege
                                    throw new Exception("Block Rooms not available");
                                }
                            }
                        }

                        // Pass 0 appends every row; pass 1 appends only rows flagged InsIn, and
                        // only while the table is still shorter than the result set.
                        if (flxInd == 0)
                            wsh.Rows.Add(trw);
                        else if (wsh.Rows.Count < wsRs.Rows.Count)
                        {
                            if (InsIn == true)
                                wsh.Rows.Add(trw);
                        }
                    }
                }
            }

            // ovrBlkNg == 1: negative fixed counts are treated as 0; where fixed rooms exist,
            // flexible rooms are used whole if they fit in the shortfall, otherwise fixed rooms
            // are kept and the shortfall is booked as flexible.
            if (ovrBlkNg == 1)
            {
                if (wsh.Rows.Count != 0)
                {
                    foreach (DataRow srt in wsh.Rows)
                    {
                        int wsRoom = 0, wsFlRoom = 0, wsChkRm = 0;

                        if ((srt["FIX_RMS"].ToString().Trim() != ""))
                            wsRoom = Convert.ToInt32(srt["FIX_RMS"]);
                        if ((srt["FLX_RMS"].ToString().Trim() != ""))
                            wsFlRoom = Convert.ToInt32(srt["FLX_RMS"]);

                        if (wsRoom < 0) wsRoom = 0;

                        // wsChkRm is the shortfall left after the fixed rooms; it equals wsRms
                        // only when no fixed rooms remain after the clamp, which selects the else
                        // branch.
                        wsChkRm = wsRms - wsRoom;

                        if (wsChkRm < wsRms)
                        {
                            // Example with wsRms 5: FIX 3, FLX 1 gives wsChkRm 2, which covers the
                            // 1 flexible room, so the row becomes FLX 1, FIX 4. FIX 3, FLX 4 fails
                            // the test and goes to the branches below.
                            if (wsChkRm >= wsFlRoom && wsFlRoom > 0)
                            {
                                wsChkRm = wsRms - wsFlRoom;
                                srt["FLX_RMS"] = wsFlRoom;
                                srt["FIX_RMS"] = wsChkRm;
                            }
                            else
                            {
                                if (wsRoom < 0)
                                {
                                    srt["FIX_RMS"] = (wsRoom += wsChkRm);
                                }
                                else
                                {
                                    // Example with wsRms 5: FIX 3, FLX 4 becomes FIX 3, FLX 2 (the
                                    // shortfall); FIX 6 becomes FIX 5, FLX 0.
                                    if (wsRoom >= wsRms)  //no. of fix rooms is greater than or equal to no. required rooms
                                    {
                                        srt["FLX_RMS"] = 0;
                                        srt["FIX_RMS"] = wsRms;
                                    }
                                    else
                                    {
                                        srt["FLX_RMS"] = wsChkRm;
                                        srt["FIX_RMS"] = wsRoom;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No fixed rooms: FIX first takes the whole request; when flexible
                            // rooms exist, FLX takes the smaller of FLX and wsRms and FIX the
                            // rest. Example with wsRms 5: FLX 3 gives FLX 3, FIX 2; FLX 7 gives
                            // FLX 5, FIX 0.
                            srt["FIX_RMS"] = wsChkRm;
                            if (wsRoom == 0 && wsFlRoom > 0)
                            {
                                if (wsFlRoom < wsRms)
                                    wsChkRm = wsFlRoom;
                                else
                                    wsChkRm = wsRms;

                                srt["FLX_RMS"] = wsChkRm;
                                wsChkRm = wsRms - wsChkRm;
                                if (wsChkRm > 0)
                                    srt["FIX_RMS"] = wsRoom + wsChkRm;
                                else
                                    srt["FIX_RMS"] = wsRoom;
                            }
                        }
                    }
                }
            }
            else
            {
                // Other ovrBlkNg values: negative fixed counts are not clamped; the request is
                // filled from fixed rooms first and the remainder is taken as flexible.
                if (wsh.Rows.Count != 0)
                {
                    foreach (DataRow srt in wsh.Rows)
                    {
                        int wsRoom = 0, wsFlRoom = 0, wsAddRom = 0;

                        if ((srt["FIX_RMS"].ToString().Trim() != ""))
                            wsRoom = Convert.ToInt32(srt["FIX_RMS"]);
                        if ((srt["FLX_RMS"].ToString().Trim() != ""))
                            wsFlRoom = Convert.ToInt32(srt["FLX_RMS"]);


                        if (wsFlRoom >= wsRms)     //No. of Flex Rooms are more than the no. of Rooms requierd
                        {
                            if (wsRoom >= wsRms) //No. of Fix Rooms are more than the Rooms Required
                            {
                                srt["FIX_RMS"] = wsRms;
                                srt["FLX_RMS"] = 0;
                            }
                            else  //No. Of Fix Rooms are Less than the Required Rooms
                            {
                                if (wsFlRoom > 0)
                                {
                                    // Example with wsRms 4, FIX 1, FLX 6: wsAddRom 3 is below 6,
                                    // so the row becomes FLX 3, FIX 1. The else branch is reached
                                    // only when FIX is at most wsRms - FLX, which is zero or
                                    // negative here, and then adds the uncovered part to FIX.
                                    wsAddRom = wsRms - wsRoom;
                                    if (wsAddRom < wsFlRoom)
                                    {
                                        srt["FLX_RMS"] = wsAddRom;
                                        srt["FIX_RMS"] = wsRoom;
                                    }
                                    else
                                    {
                                        srt["FLX_RMS"] = wsFlRoom;
                                        srt["FIX_RMS"] = (wsRoom += (wsAddRom - wsFlRoom));
                                    }
                                }
                                else
                                {
                                    //Available Rooms are Blocked Rooms so only Blocked Rooms will be Considered.
                                }
                            }
                        }
                        else if (wsFlRoom > 0 && wsRoom > 0)
                        {
                            // Both counts positive and FLX below the request: FIX above wsRms is
                            // capped with FLX 0; otherwise FLX becomes wsRms - FIX whatever it
                            // held. Example with wsRms 5: FIX 2, FLX 3 stays FIX 2, FLX 3; FIX 7
                            // becomes FIX 5, FLX 0.
                            if (wsRoom > wsRms)
                            {
                                srt["FIX_RMS"] = wsRms;
                                srt["FLX_RMS"] = 0;
                            }
                            else
                            {
                                wsAddRom = wsRms - wsRoom;
                                srt["FIX_RMS"] = wsRoom;
                                srt["FLX_RMS"] = wsAddRom;
                            }
                        }
                        else if (wsFlRoom > 0 && wsRoom <= 0)
                        {
                            // Only flexible rooms, fewer than requested: FLX is kept and FIX
                            // becomes the remainder, e.g. wsRms 5 with FLX 2 gives FIX 3. A row
                            // with no flexible rooms and a blank FIX_RMS gets FIX_RMS wsRms; one
                            // with a fixed count and no flexible rooms is left as it is.
                            wsAddRom = wsRms - wsFlRoom;
                            srt["FIX_RMS"] = wsAddRom;
                        }
                        else if (srt["FIX_RMS"].ToString().Trim() == "")
                            srt["FIX_RMS"] = wsRms;
                    }
                }
            }
            // The table can be empty, for example when the block exists but has no position rows
            // and the user holds the privilege.
            return wsh;
        }

        /// <summary>
        /// Writes one FO_ROOM_POS row per night from the later of cFromDt and the business date up
        /// to the night before cToDt, with IN_OUT_IND empty, Trn_Ind from cTrnInd (1 when blank)
        /// and a serial one above the highest for that date, room type and reservation among status
        /// 'A', Trn_Ind 6 rows. Returns false only when FO_CONTROL has no business date for the
        /// company.
        /// </summary>
        private bool fnFORoomPosCreateAgnstBlkNew(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cWLInd, SqlCommand cmdTran)
        {
            bool blnRtn = false;

            DateTime wsDt, wsSt;

            string cIOInd = string.Empty;
            string cTotRms = string.Empty;
            string cStart = string.Empty;
            string cEnd = string.Empty;
            short cTrn_Ind = 0;
            string strSql = string.Empty;
            string cSrNo = string.Empty;
            short StrSrNo = 0;
            string cWL = string.Empty;

            try
            {
                // Business date as yyyy/mm/dd text (style 111); a missing FO_CONTROL row gives the
                // empty string, and the method returns false before writing anything.
                string strBusDate = "SELECT CONVERT(VARCHAR, CUR_DT,111) FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";
                cmdTran.CommandText = strBusDate;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                string wsD1 = System.Convert.ToString(cmdTran.ExecuteScalar());
                if (wsD1 != "")
                {
                    wsSt = System.Convert.ToDateTime(wsD1);
                }
                else
                {
                    return false;
                }

                // Days before the business date are not written. Example: business date the 12th,
                // cFromDt the 10th gives a negative difference, so writing starts on the 12th.
                TimeSpan a = cFromDt - wsSt;

                if (Convert.ToInt32(a.TotalDays) > 0)
                    wsDt = cFromDt;
                else
                    wsDt = wsSt;
                string cWsSql = "";
                int wsCments = 0;
                Hashtable htPos = null;
                TimeSpan ts = cToDt - cFromDt;
                int cnt1 = Convert.ToInt32(ts.TotalDays.ToString().Replace('-', ' '));
                // aa counts nights from cFromDt and drives the loop; it starts at the number of
                // skipped days, 2 in the example above.
                int aa = (int)(wsDt - cFromDt).TotalDays;
                // Runs while aa is below the stay length, so the departure date gets no row.
                // Example: cFromDt the 10th, cToDt the 13th, business date the 9th gives 3 nights,
                // aa runs 0, 1, 2 and rows are written for the 10th, 11th and 12th. As a do-while
                // it writes one row even for a zero-night stay.
                do
                {
                    string strStart = "";

                    // Only the arrival day uses the caller's start time and only the departure day
                    // the caller's end time; other days span 00:00 to 23:59. Dates are compared by
                    // their ToString text.
                    if (cFromDt.ToString().Trim() != wsDt.ToString().Trim())
                        strStart = "00:00";
                    else
                        strStart = cStartTm.Trim();

                    string strEnd = "";
                    if (cToDt.ToString().Trim() != wsDt.ToString().Trim())
                        strEnd = "23:59";
                    else
                        strEnd = cEndTm.Trim();


                    if (cTrnInd.Trim() != "")
                        cTrn_Ind = Convert.ToInt16(cTrnInd);
                    else
                        cTrn_Ind = 1;

                    // A blank time falls back to fnGetTime; colons become dots in the stored
                    // value, so 14:30 is written as 14.30.
                    if (strStart.Trim() != "")
                        cStart = strStart.Replace(":", ".");
                    else
                        cStart = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    if (strEnd.Trim() != "")
                        cEnd = strEnd.Replace(":", ".");
                    else
                        cEnd = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    // This lookup filters by crCompanyID, while the inserted row uses cCompanyID.
                    // An empty Max gives serial 1.
                    strSql = "Select Max(Sr_No) From FO_ROOM_POS "
                            + "Where Company_Id = @CompanyId "
                            + "And Status_Dt = @StatusDt "
                            + "And Room_Ty_Id = @RoomTyId And Status_Ind = 'A' "
                            + "And Room_Reserve_No = @RoomReserveNo And Trn_Ind = 6";

                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@StatusDt", csDate.wFormatDate(wsDt, csDate.wDateFormat.gYMD));
                    cmdTran.Parameters.AddWithValue("@RoomTyId", cRoomType.Trim());
                    cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.Trim());
                    cSrNo = System.Convert.ToString(cmdTran.ExecuteScalar());
                    if (cSrNo.Trim() == "")
                        cSrNo = "0";

                    // Max + 1 is reconverted to Int16, so a stored maximum of 32767 makes the
                    // second conversion throw an OverflowException.
                    cSrNo = System.Convert.ToString(System.Convert.ToInt16(cSrNo) + 1);
                    if (cSrNo.Trim() != "")
                        StrSrNo = Convert.ToInt16(cSrNo);
                    else
                        StrSrNo = 0;

                    // Maps the incoming indicator 7 to 1, 6 to 2 and 5 to none. The parameter
                    // itself is overwritten, but mapped values match no rule on later days, so
                    // every day gets the same result.
                    if ((cWLInd == "7"))
                        cWLInd = "1";
                    if ((cWLInd == "6"))
                        cWLInd = "2";
                    if ((cWLInd == "5"))
                        cWLInd = "";

                    // A blank indicator is passed as the text NULL.
                    if (cWLInd.Trim() != "")
                        cWL = cWLInd.ToString();
                    else
                        cWL = "NULL";

                    // One row as column-to-value pairs; Insert_DataBulk receives the batch so far
                    // and its return value becomes the new batch.
                    htPos = new Hashtable();
                    htPos.Add("COMPANY_ID", cCompanyID);
                    htPos.Add("STATUS_DT", csDate.wFormatDate(wsDt, csDate.wDateFormat.gYMD));
                    htPos.Add("ROOM_TY_ID", cRoomType.Trim());
                    htPos.Add("STATUS_IND", cStatus.Trim());
                    htPos.Add("ROOM_RESERVE_NO", cRoomReserveNo.Trim());
                    htPos.Add("#ROOMS", cRooms.ToString().Trim());
                    htPos.Add("#TRN_IND", cTrn_Ind);
                    htPos.Add("IN_OUT_IND", cIOInd);
                    htPos.Add("#REG_BLOCK_NO", cRegBlockNo.ToString().Trim());
                    htPos.Add("#START_TM", cStart);
                    htPos.Add("#END_TM", cEnd);
                    htPos.Add("SR_NO", StrSrNo);
                    htPos.Add("#W_IND", cWL);

                    cWsSql = clsCommonData.Insert_DataBulk("FO_ROOM_POS", htPos, cWsSql);

                    // The batch runs when wsCments reaches 100 or on the last night (aa >=
                    // ts.TotalDays - 1). wsCments is 0 on the first row, so the first batch holds
                    // 101 rows and later ones 100. In the 3-night example it runs once, at aa 2.
                    if (wsCments == 100 || aa >= ts.TotalDays - 1)
                    {
                        string strSQl = "";
                        strSQl = cWsSql + ";";
                        if (strSQl != "")
                        {
                            cmdTran.CommandText = strSQl;
                            cmdTran.ExecuteNonQuery();
                        }
                        wsCments = 0;
                        cWsSql = "";
                    }

                    wsDt = wsDt.AddDays(1);
                    wsCments = wsCments + 1;
                    aa++;
                } while (aa < ts.TotalDays);


                return true;
            }
            catch (Exception ex)
            {
                // LogErr keeps the full detail joined with <br>; a failure while writing to the
                // database log is ignored, so the original error is the one rethrown, as a new
                // Exception carrying its message and stack trace text.
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog cState = new CommonFunction.ClsDataBaseLog();
                    cState.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception Exp)
                { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }
        /// <summary>
        /// Returns COUNTRY_ID of company crCompanyID from MST_COMPANY, reusing the shared crSql
        /// field for the text. With no matching row ExecuteScalar returns null and ToString throws
        /// a NullReferenceException; a NULL column value gives the empty string.
        /// </summary>
        String fnGetCountryID(SqlCommand sCmd)
        {
            crSql = "SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyId";
            sCmd.CommandText = crSql;
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
            string retValue = sCmd.ExecuteScalar().ToString();
            return retValue;

        }
        /// <summary>
        /// Allocates the next 'F' number from the FO_TRN_TYPE counter. UPDLOCK with HOLDLOCK keeps
        /// the counter row locked for the rest of the enclosing transaction, so a second caller
        /// waits instead of reading the same value before the update. Example: TRN_SNO 41 is stored
        /// back as 42 and 42 is returned. Without a counter row, 1 is returned and nothing is
        /// written.
        /// </summary>
        protected long fnGetNewFOEventNo(SqlCommand cmdTran)
        {
            string strSql;
            Int64 MaxEventNo = 1;
            //'FO_RESERVE FIRST
            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) "
                   + " WHERE  COMPANY_ID = @CompanyId "
                   + "AND TRN_TY_ID = 'F' ";
            cmdTran.CommandText = strSql;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
            string BlockNo = System.Convert.ToString(cmdTran.ExecuteScalar());
            if (BlockNo != "")
            {
                MaxEventNo = Convert.ToInt64(BlockNo) + 1;
                strSql = " UPDATE FO_TRN_TYPE SET TRN_SNO=" + MaxEventNo +
                        " WHERE COMPANY_ID = @CompanyId " +
                        "AND TRN_TY_ID = 'F' ";
                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();
            }

            return MaxEventNo;
        }
        /// <summary>
        /// Same counter as the overload above, steered by strUpdRes: "False" increments and stores
        /// it, "True" returns the current TRN_SNO unchanged, and any other text, including
        /// lower-case "false", returns 1. A missing counter row also returns 1.
        /// </summary>
        protected long fnGetNewFOEventNo(string strUpdRes, SqlCommand cmdTran)
        {
            string strSql;
            Int64 MaxEventNo = 1;

            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) "
                   + " WHERE  COMPANY_ID = @CompanyId "
                   + "AND TRN_TY_ID = 'F' ";

            cmdTran.CommandText = strSql;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
            string tmp = System.Convert.ToString(cmdTran.ExecuteScalar());
            if (tmp != "")
            {
                if (strUpdRes.Trim() == false.ToString())
                {
                    MaxEventNo = Convert.ToInt64(tmp) + 1;
                    strSql = " UPDATE FO_TRN_TYPE SET TRN_SNO=" + MaxEventNo + " WHERE COMPANY_ID = @CompanyId " + "AND TRN_TY_ID = 'F' ";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();
                }
                else if (strUpdRes.Trim() == "True")
                {
                    MaxEventNo = Convert.ToInt64(tmp);
                }
            }
            return MaxEventNo;
        }

        /// <summary>
        /// Allocates the next 'R' number the same way: a locked read of TRN_SNO, then TRN_SNO + 1
        /// is stored and returned, or 1 without writing when the counter row is missing.
        /// </summary>
        protected long fnGetNewFOReserveNo(SqlCommand cmdTran)
        {
            string strSql = string.Empty;

            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) "
                   + " WHERE COMPANY_ID = @CompanyId"
                   + " AND TRN_TY_ID = 'R' ";

            cmdTran.CommandText = strSql;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
            string ResBlkNo = System.Convert.ToString(cmdTran.ExecuteScalar());
            long MaxResBlkNo = 1;
            if (ResBlkNo != "")
            {
                MaxResBlkNo = Convert.ToInt64(ResBlkNo) + 1;
                strSql = " update FO_TRN_TYPE set "
                       + " TRN_SNO= " + MaxResBlkNo + " "
                       + " WHERE COMPANY_ID = @CompanyId"
                       + " AND TRN_TY_ID = 'R' ";


                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();
            }

            return MaxResBlkNo;
        }


        /// <summary>
        /// Deletes a reservation's FO_ROOM_POS rows for one status and Trn_Ind (1 when cTrnInd is
        /// blank), comparing status and reservation number in upper case. In mode "C", when
        /// FO_RESERVE holds a block number for the reservation, it also deletes that block's status
        /// 'G' position rows and sets the FO_ROOM_BLOCK entry to status 9.
        /// </summary>
        protected bool fnRoomPosDelete(string cCompanyID, string cStatus, string cRoomReserveNo, string cTrnInd, string cMode, SqlCommand cmdTran)
        {
            string strSql = string.Empty;

            try
            {
                strSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId "
                       + " AND Upper(STATUS_IND) = @StatusInd"
                       + " AND Upper(ROOM_RESERVE_NO) = @RoomReserveNo";
                // Convert.ToInt32 makes a non-numeric cTrnInd throw before any SQL runs; the
                // number is concatenated into the text.
                if (cTrnInd.Trim() != "")
                    strSql = strSql + " And Trn_Ind = " + Convert.ToInt32(cTrnInd);
                else
                    strSql = strSql + " And Trn_Ind = 1";

                cmdTran.CommandText = strSql;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                cmdTran.Parameters.AddWithValue("@StatusInd", cStatus.ToUpper().Trim());
                cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.ToUpper().Trim());
                cmdTran.ExecuteNonQuery();

                string wsBlockNo = string.Empty;
                // Parameters are not cleared, so @CompanyId (cCompanyID) carries over and
                // @ReserveNo is added with the reservation number as given, not upper-cased.
                strSql = "select Block_SNo from FO_RESERVE  "
                   + " WHERE COMPANY_ID = @CompanyId AND Reserve_No=@ReserveNo";
                cmdTran.CommandText = strSql;
                cmdTran.Parameters.AddWithValue("@ReserveNo", cRoomReserveNo);
                // A missing reservation row or a NULL Block_SNo both come back as the empty string
                // and skip the block cleanup.
                wsBlockNo = Convert.ToString(cmdTran.ExecuteScalar());
                string wsResult = "Cancelled by WINGUEST";
                if ((wsBlockNo != "") && cMode.Trim() == "C")
                {
                    // Deletes the block's 'G' rows for cCompanyID; the update below filters
                    // FO_ROOM_BLOCK by crCompanyID through the separate @CrCompanyId parameter.
                    strSql = "Delete from FO_ROOM_POS where COMPANY_ID = @CompanyId"
                        + " AND status_Ind='G' AND Reg_Block_NO=" + Convert.ToInt32(wsBlockNo);
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();

                    strSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION='" + wsResult + "' "
                        + " WHERE COMPANY_ID=@CrCompanyId"
                           + " AND Reserve_No=@ReserveNo "
                           + " AND BLOCK_SNO=" + Convert.ToInt32(wsBlockNo);
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.AddWithValue("@CrCompanyId", crCompanyID.Trim());
                    cmdTran.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog cState = new CommonFunction.ClsDataBaseLog();
                    cState.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception Exp)
                { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally { }
        }


        /// <summary>
        /// Writes one FO_ROOM_POS row per day from the later of cFromDt and the business date
        /// through cToDt inclusive, with an in/out indicator chosen by status and a serial chosen
        /// by cTrnInd. Returns false only when FO_CONTROL has no business date for the company;
        /// errors are logged and rethrown like the other writers.
        /// </summary>
        bool fnRoomPosCreate(String cCompanyID, String cStatus,
                      DateTime cFromDt, DateTime cToDt,
                      Int16 cRooms, String cRoomType, String cRoomReserveNo,
                       Int32 cRegBlockNo, String cTrnInd, String cStartTm, String cEndTm, string cSrNo, string cWLInd, SqlCommand cmdTran)
        {
            bool blnRtn = false;

            DateTime wsDt, wsSt;
            string cIOInd = string.Empty;
            string cTotRms = string.Empty;
            string cStart = string.Empty;
            string cEnd = string.Empty;
            short cTrn_Ind = 0;
            string strSql = string.Empty;
            string cStat = string.Empty;
            string cSNo = string.Empty;
            short StrSrNo = 0;
            string cWL = string.Empty;


            try
            {
                // Business date read as dd/mm/yyyy text (style 103) and turned into a DateTime by
                // csDate.wFormatDate.
                strSql = "SELECT CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";
                cmdTran.CommandText = strSql;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                string wsD1 = System.Convert.ToString(cmdTran.ExecuteScalar());
                if (wsD1 != "")
                {
                    wsSt = wsInit.csDate.wFormatDate(wsD1);
                }
                else
                {
                    return false;
                }

                TimeSpan a = cFromDt - wsSt;
                if (Convert.ToInt32(a.TotalDays) > 0)
                    wsDt = cFromDt;
                else
                    wsDt = wsSt;

                TimeSpan tsDateDiff = cToDt - cFromDt;
                int cnt1 = Convert.ToInt32(tsDateDiff.TotalDays.ToString().Replace('-', ' '));

                string cWsSql = "";
                int wsCments = 0;
                Hashtable htRoomPos = null;
                int aa = (int)(wsDt - cFromDt).TotalDays;
                // Runs while aa is at most the stay length, so unlike fnFORoomPosCreateAgnstBlkNew
                // it also writes the departure date. Example: cFromDt the 10th, cToDt the 12th,
                // business date the 9th gives rows for the 10th, 11th and 12th, and the batch runs
                // when aa equals 2.
                do
                {
                    string strStart = "";
                    if (cFromDt.ToString().Trim() != wsDt.ToString().Trim())
                        strStart = "00:00";
                    else
                        strStart = cStartTm.Trim();

                    string strEnd = "";
                    if (cToDt.ToString().Trim() != wsDt.ToString().Trim())
                        strEnd = "23:59";
                    else
                        strEnd = cEndTm.Trim();

                    if (cTrnInd.Trim() != "")
                        cTrn_Ind = Convert.ToInt16(cTrnInd);
                    else
                        cTrn_Ind = 1;

                    // Status A marks a same-day stay B, the first day I, the last day O and other
                    // days a space; status B marks only the last day O; other statuses get a
                    // space. When writing starts after cFromDt because of the business date, no
                    // row gets I.
                    switch (cStatus.ToUpper().Trim())
                    {
                        case "A":
                            {
                                if (cFromDt == cToDt)
                                {
                                    cIOInd = "B";
                                }
                                else if (wsDt == cFromDt)
                                {
                                    cIOInd = "I";
                                }
                                else if (wsDt == cToDt)
                                {
                                    cIOInd = "O";
                                }
                                else
                                {
                                    cIOInd = " ";
                                }
                                break;
                            }
                        case "B":
                            {
                                if (wsDt == cToDt)
                                {
                                    cIOInd = "O";
                                }
                                else
                                {
                                    cIOInd = " ";
                                }
                                break;
                            }
                        default:
                            {
                                cIOInd = " ";
                                break;
                            }
                    }

                    if (strStart.Trim() != "")
                        cStart = strStart.Replace(":", ".");
                    else
                        cStart = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    if (strEnd.Trim() != "")
                        cEnd = strEnd.Replace(":", ".");
                    else
                        cEnd = fnGetTime(cmdTran).ToString().Replace(":", ".");


                    // Trn_Ind 2 takes the caller's cSrNo unchanged, Trn_Ind 4 takes one above the
                    // highest serial for the same date, room type, status, reservation and Trn_Ind
                    // 4, and every other value stores 0. A non-numeric cSrNo makes the Int16
                    // conversion below throw.
                    if (cTrnInd.Trim() == "2")
                    {
                        cSNo = cSrNo.ToString();
                    }
                    else if (cTrnInd.Trim() == "4")
                    {
                        strSql = "Select Max(Sr_No) From FO_ROOM_POS  "
                            + "Where Company_Id = @CompanyId "
                            + "And Status_Dt = @StatusDt "
                            + "And Room_Ty_Id = @RoomTyId "
                            + "And Status_Ind = @StatusInd "
                            + "And Room_Reserve_No = @RoomReserveNo "
                            + "And Trn_Ind = " + Convert.ToInt16(cTrnInd);
                        cmdTran.CommandText = strSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@StatusDt", wsInit.csDate.wFormatDate(wsDt, csDate.wDateFormat.gYMD));
                        cmdTran.Parameters.AddWithValue("@RoomTyId", cRoomType.Trim());
                        cmdTran.Parameters.AddWithValue("@StatusInd", cStatus.Trim());
                        cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.Trim());
                        cSNo = System.Convert.ToString(cmdTran.ExecuteScalar());
                        if (cSNo.Trim() == "")
                            cSNo = "0";

                        cSNo = System.Convert.ToString(System.Convert.ToInt16(cSNo) + 1);
                    }
                    else
                    {
                        cSNo = "0";
                    }

                    if (cSNo.Trim() != "")
                        StrSrNo = Convert.ToInt16(cSNo);
                    else
                        StrSrNo = 0;

                    // A blank indicator becomes the text NULL; no value mapping is applied here,
                    // unlike fnFORoomPosCreateAgnstBlkNew.
                    if (cWLInd.Trim() != "")
                        cWLInd = cWLInd.ToString();
                    else
                        cWLInd = "NULL";

                    htRoomPos = new Hashtable();
                    htRoomPos.Add("COMPANY_ID", cCompanyID);
                    htRoomPos.Add("STATUS_DT", csDate.wFormatDate(wsDt, csDate.wDateFormat.gYMD));
                    htRoomPos.Add("ROOM_TY_ID", cRoomType.Trim());
                    htRoomPos.Add("STATUS_IND", cStatus.Trim());
                    htRoomPos.Add("ROOM_RESERVE_NO", cRoomReserveNo.Trim());
                    htRoomPos.Add("#ROOMS", cRooms.ToString().Trim());
                    htRoomPos.Add("#TRN_IND", cTrn_Ind);
                    htRoomPos.Add("IN_OUT_IND", cIOInd);
                    htRoomPos.Add("#REG_BLOCK_NO", cRegBlockNo.ToString().Trim());
                    htRoomPos.Add("#START_TM", cStart);
                    htRoomPos.Add("#END_TM", cEnd);
                    htRoomPos.Add("SR_NO", StrSrNo);
                    htRoomPos.Add("#W_IND", cWLInd);

                    cWsSql = clsCommonData.Insert_DataBulk("FO_ROOM_POS", htRoomPos, cWsSql);
                    // The batch runs when wsCments reaches 100 or on the day where aa equals the
                    // stay length, which is the departure date.
                    if (wsCments == 100 || tsDateDiff.TotalDays == aa)
                    {
                        string strSQl = "";
                        strSQl = cWsSql + ";";
                        if (strSQl != "")
                        {
                            cmdTran.CommandText = strSQl;
                            cmdTran.ExecuteNonQuery();
                        }

                        wsCments = 0;
                        cWsSql = "";
                    }

                    wsDt = wsDt.AddDays(1);
                    wsCments = wsCments + 1;
                    aa++;
                } while (aa <= tsDateDiff.TotalDays);

                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog cState = new CommonFunction.ClsDataBaseLog();
                    cState.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception Exp)
                { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

    }
}
