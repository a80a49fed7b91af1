
/*
 * Supports reservation handling against room blocks. A block check sums block positions per stay
 * date and splits the requested rooms between a fixed room type and an optional flexible one;
 * other helpers choose a tariff occupancy count, read the next transaction serial, and delete or
 * write the per-day FO_ROOM_POS rows for a reservation. Every method runs on the caller's
 * SqlCommand cmdTran and replaces its CommandText and Parameters each time, so calls on one
 * command must run one after another. The methods also read instance fields of the partial class,
 * such as crCompanyID, wsResty, wsPmrno, crGdsCode and crConString. Room-position failures are
 * logged through ClsDataBaseLog and rethrown, while the tariff helper handles its own errors by
 * falling back to the passenger count.
 */
using System;
using System.Linq;
using System.Data;

using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;

//===========================================//
using CommonFunction;
using System.Diagnostics;
using wsInit;
using EncryptDecypt;
using Newtonsoft.Json;
namespace ChannelManagerLib
{
    //inv type :2 reservation 

    public partial class clsBookingSTM
    {
        /// <summary>
        /// Returns one row per stay date. FIX_RMS holds the summed block positions for rmTy and,
        /// when flxRmTy is given, FLX_RMS holds those for the flexible type; both are then
        /// rewritten to describe how the wsRms requested rooms split between the two types. It
        /// throws when the block or its positions are missing, or when a date has fewer than wsRms
        /// rooms, unless vUsrBlkPrv is nonzero. In that case the shortfalls pass through and the
        /// split still runs. Every query filters on the field crCompanyID.
        /// </summary>
        private DataTable fnChkBlkPos(string strCompID, int wsReqTy, string strTravPmsId, long VBLKNO, string rmTy, string wsAdt,string depDt, string  flxRmTy, int vUsrBlkPrv,int wsRms, int ovrBlkNg,SqlCommand cmdTran)
        {
           
            // Columns added by name only are string columns, so counts are stored as text. The
            // split step parses them with Convert.ToInt32 and reads an empty cell as zero.
            DataTable dtblRooms = new DataTable();
            dtblRooms.Columns.Add("RM_TY");
            dtblRooms.Columns.Add("STS_DT");
            dtblRooms.Columns.Add("FIX_RMS");
            dtblRooms.Columns.Add("FLX_RMS");
            dtblRooms.Columns.Add("BLK_TY");
            // Holds the Blk_Type of the block row being processed and is copied into BLK_TY; the
            // placeholder path sets it to "1".
            string wsBlkInd = "";

            string strSql = "";
            string strTmpRmTy = "";

            int iCtr;
            DataRow InsRow;
            // The first pass (0) fills rows for the fixed room type. The second pass (1), run only
            // when flxRmTy is set, merges flexible counts into the rows the first pass made, matching on STS_DT.
            for (iCtr = 0; iCtr < (flxRmTy != "" ? 2 : 1); iCtr++)
            {
                strTmpRmTy = "";
                if (iCtr == 0)
                {
                    strTmpRmTy = rmTy;
                }
                else
                {
                    strTmpRmTy = flxRmTy;
                }


                // Finds the active block (Status_Ind 1) numbered VBLKNO for this room type and
                // travel agent whose Fr_Dt..To_Dt range covers the whole stay: wsAdt on or after
                // Fr_Dt and depDt on or before To_Dt, with Blk_Type 1 to 4. The dates are
                // formatted with the yymmdd option and inlined as literals, and VBLKNO is inlined
                // as a number.
                strSql = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type "+
                    "From Fo_Rm_Blk "+
                    " Where  Company_Id   = @CompanyId And Room_Ty_Id   = @RoomTyId " +
                    "And Trv_Agent_Id = @TrvAgentId  And Status_Ind   = 1  " +
                    "And Rm_Blk_No   = " + VBLKNO + " And " +
                    "('" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yymmdd) + "'>= Fr_Dt And '" + wsInit.csDate.wFormatDate(depDt, wsInit.csDate.wDateFormat.yymmdd) + "' <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                                     cmdTran.CommandText = strSql;
                // cmdTran is shared by every query in this file, so its parameters are cleared
                // before each new statement; otherwise the previous statement's names would stay
                // attached.
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyId", strTmpRmTy ?? "");
                cmdTran.Parameters.AddWithValue("@TrvAgentId", strTravPmsId ?? "");

                                         DataTable dtbl = new DataTable();
                        // DataTable.Load reads the reader to the end and closes it, which lets the
                        // same connection run the next command.
                        SqlDataReader Dr = cmdTran.ExecuteReader();
                dtbl.Load(Dr);
               
                        if (dtbl.Rows.Count == 0)
                        { 
                              // With no matching block header, this falls back to position rows
                              // for the block that have a negative ROOM inside the stay. The first
                              // one found is treated as a type-1 block with an empty rate type, so
                              // the per-date query below still runs for it.
                              strSql = "SELECT TOP 1 RM_BLK_NO, ROOM_TY_ID,'' as Rate_Ty_Id, 1 AS blk_type " +
                " FROM FO_RM_BLK_POS WHERE COMPANY_ID=@CompanyId And Room_Ty_Id   = @RoomTyId" +
                " And   Rm_Blk_No   = " + VBLKNO + " And STATUS_DT BETWEEN '" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yymmdd) + "' AND '" + wsInit.csDate.wFormatDate(depDt, wsInit.csDate.wDateFormat.yymmdd) + "' AND ROOM<0 Order By Rm_Blk_No";
                              cmdTran.CommandText = strSql;
                              cmdTran.Parameters.Clear();
                              cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                              cmdTran.Parameters.AddWithValue("@RoomTyId", strTmpRmTy ?? "");

                              dtbl = new DataTable();
                          Dr = cmdTran.ExecuteReader();
                          dtbl.Load(Dr);

                            if (dtbl.Rows.Count == 0)
                            {

                                // Only a nonzero vUsrBlkPrv lets the check continue without any
                                // block. It then adds a placeholder row holding the room type and
                                // BLK_TY "1" but no date or counts.
                                if (vUsrBlkPrv == 0)
                                {
                                    throw new Exception("Block Rooms not available Fo_Rm_Blk");
                                }
                                wsBlkInd = "1";
                                InsRow = dtblRooms.NewRow();
                                InsRow["RM_TY"] = strTmpRmTy.Trim();
                                InsRow["BLK_TY"] = wsBlkInd;
                                dtblRooms.Rows.Add(InsRow);
                            }

                        }
                   
                    for (int i = 0; i < dtbl.Rows.Count; i++)
                    {
                        wsBlkInd = dtbl.Rows[i]["Blk_Type"].ToString().Trim();


                        // Sums Room per Status_Dt for the block and room type over wsAdt..depDt
                        // inclusive, skipping Trn_Type 9. The date comes back as text in style 101
                        // (mm/dd/yyyy); STS_DT keeps that text, and the flexible pass matches
                        // dates by exact string equality.
                        strSql = " Select Sum(Room) as Rooms,convert(varchar,Status_Dt,101) as 'Status_Dt', Room_Ty_Id  From Fo_Rm_Blk_Pos " +
                         " Where  Company_Id     = @CompanyId  And Room_Ty_Id = @RoomTyId " +
                         " And Rm_Blk_No  = " + dtbl.Rows[i]["Rm_Blk_No"].ToString().Trim() + "   And Trn_Type not in(9) " +
                         " And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yymmdd) + "'  And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(depDt, wsInit.csDate.wDateFormat.yymmdd) + "') ";
                        // For request type 2 when the field wsResty is "E", rows under reservation
                        // number wsPmrno are left out of the sum, so rooms already held by that
                        // reservation are not counted against it.
                        if (wsReqTy == 2 && wsResty == "E")
                        {
                            strSql = strSql + " And Res_No<>" + wsPmrno;
                        }
                        strSql = strSql + " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";

                        DataTable dtblRmRows = new DataTable();
                        cmdTran.CommandText = strSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@RoomTyId", dtbl.Rows[i]["Room_Ty_Id"].ToString().Trim());
                        Dr = cmdTran.ExecuteReader();
                        dtblRmRows.Load(Dr);
                        // An empty result means the block has no position rows on any stay date.
                        if (dtblRmRows.Rows.Count == 0)
                        {
                            if (vUsrBlkPrv == 0)
                            {
                                throw new Exception("Block Rooms not available");
                            }
                        }


                        // In the fixed pass each date row becomes a new output row; in the
                        // flexible pass it is merged by date into the rows already built.
                        for (int j = 0; j < dtblRmRows.Rows.Count; j++)
                        {
                            bool flagBlank = false;
                            InsRow = dtblRooms.NewRow();

                            if (iCtr == 0)
                            {
                                InsRow["RM_TY"] = dtbl.Rows[i]["Room_Ty_Id"].ToString().Trim();
                                InsRow["BLK_TY"] = wsBlkInd;
                                InsRow["STS_DT"] = dtblRmRows.Rows[j]["Status_Dt"].ToString();
                                InsRow["FIX_RMS"] = dtblRmRows.Rows[j]["Rooms"].ToString();
                            }
                            else
                            {
                                // A NULL sum comes back as an empty string. Such a date is skipped
                                // by the merge, and the empty check below also skips it in the
                                // shortfall test.
                                if (dtblRmRows.Rows[j]["Rooms"].ToString().Trim() != "")
                                {
                                    // The merge by date runs only while the fixed pass produced
                                    // fewer rows than there are flexible dates. Otherwise the
                                    // flexible count is copied onto the row with the same date.
                                    if (dtblRooms.Rows.Count < dtblRmRows.Rows.Count)
                                    {
                                        // When the first output row has a blank STS_DT, as the
                                        // placeholder path leaves it, every blank-date row takes
                                        // the first flexible date and its count.
                                        if (j == 0)
                                        {
                                            if (dtblRooms.Rows.Count > 0)
                                            {
                                                DataRow[] drfound = dtblRooms.Select("STS_DT='" + dtblRmRows.Rows[j]["Status_Dt"].ToString().Trim() + "'");
                                                if (drfound.Length > 0 || dtblRooms.Rows[j]["STS_DT"].ToString().Trim() == "")
                                                {
                                                    for (int l = 0; l < dtblRooms.Rows.Count; l++)
                                                    {
                                                        if (dtblRooms.Rows[l]["STS_DT"].ToString().Trim() == dtblRmRows.Rows[j]["Status_Dt"].ToString().Trim())
                                                        {
                                                            dtblRooms.Rows[l]["STS_DT"] = dtblRmRows.Rows[j]["Status_Dt"].ToString();
                                                            // Only positive flexible sums are copied. A zero or
                                                            // negative sum leaves FLX_RMS empty, which the split
                                                            // step reads as zero.
                                                            if (Convert.ToInt32(dtblRmRows.Rows[j]["Rooms"].ToString().Trim()) > 0)
                                                                dtblRooms.Rows[l]["FLX_RMS"] = dtblRmRows.Rows[j]["Rooms"].ToString();
                                                        }
                                                        else if (dtblRooms.Rows[l]["STS_DT"].ToString().Trim() == "")
                                                        {
                                                            dtblRooms.Rows[l]["STS_DT"] = dtblRmRows.Rows[j]["Status_Dt"].ToString();
                                                            if (Convert.ToInt32(dtblRmRows.Rows[j]["Rooms"].ToString().Trim()) > 0)
                                                                dtblRooms.Rows[l]["FLX_RMS"] = dtblRmRows.Rows[j]["Rooms"].ToString();
                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    // No output row has this date yet, so the flexible
                                                    // date becomes a new row holding only STS_DT and
                                                    // FLX_RMS; flagBlank tells the add step below to
                                                    // keep it.
                                                    flagBlank = true;
                                                    InsRow["STS_DT"] = dtblRmRows.Rows[j]["Status_Dt"].ToString();
                                                    if (Convert.ToInt32(dtblRmRows.Rows[j]["Rooms"].ToString().Trim()) > 0)
                                                        InsRow["FLX_RMS"] = dtblRmRows.Rows[j]["Rooms"].ToString();
                                                }
                                            }
                                            else
                                            {
                                                flagBlank = true;
                                                InsRow["STS_DT"] = dtblRmRows.Rows[j]["Status_Dt"].ToString();
                                                if (Convert.ToInt32(dtblRmRows.Rows[j]["Rooms"].ToString().Trim()) > 0)
                                                    InsRow["FLX_RMS"] = dtblRmRows.Rows[j]["Rooms"].ToString();
                                            }
                                        }
                                        else
                                        {
                                            // Later flexible dates merge only onto rows with the
                                            // same date; a blank-date row is not filled here.
                                            DataRow[] drfound = dtblRooms.Select("STS_DT='" + dtblRmRows.Rows[j]["Status_Dt"].ToString().Trim() + "'");
                                            if (drfound.Length > 0)
                                            {
                                                for (int l = 0; l < dtblRooms.Rows.Count; l++)
                                                {
                                                    if (dtblRooms.Rows[l]["STS_DT"].ToString().Trim() == dtblRmRows.Rows[j]["Status_Dt"].ToString().Trim())
                                                    {
                                                        dtblRooms.Rows[l]["STS_DT"] = dtblRmRows.Rows[j]["Status_Dt"].ToString();
                                                        if (Convert.ToInt32(dtblRmRows.Rows[j]["Rooms"].ToString().Trim()) > 0)
                                                            dtblRooms.Rows[l]["FLX_RMS"] = dtblRmRows.Rows[j]["Rooms"].ToString();
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                flagBlank = true;
                                                InsRow["STS_DT"] = dtblRmRows.Rows[j]["Status_Dt"].ToString();
                                                if (Convert.ToInt32(dtblRmRows.Rows[j]["Rooms"].ToString().Trim()) > 0)
                                                    InsRow["FLX_RMS"] = dtblRmRows.Rows[j]["Rooms"].ToString();
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // When the output already has at least as many rows as
                                        // there are flexible dates, the count goes only onto rows
                                        // with the same date. A flexible date with no fixed row is
                                        // not added in this case.
                                        if (Convert.ToInt32(dtblRmRows.Rows[j]["Rooms"].ToString().Trim()) > 0)
                                            foreach (DataRow drDate in dtblRooms.Select("STS_DT='" + dtblRmRows.Rows[j]["Status_Dt"].ToString().Trim() + "'"))
                                                drDate["FLX_RMS"] = dtblRmRows.Rows[j]["Rooms"].ToString();
                                    }
                                }
                            }
                            // Runs in both passes. Any date whose summed Rooms is below wsRms
                            // throws when vUsrBlkPrv is 0: with wsRms 3, a date summing to 2
                            // throws. A wsRms of 0 skips the test.
                            if (dtblRmRows.Rows[j]["Rooms"].ToString() != "" && wsRms != 0)
                            {
                                if (Convert.ToInt32(dtblRmRows.Rows[j]["Rooms"].ToString()) < Convert.ToInt32(wsRms))
                                {
                                    if (vUsrBlkPrv == 0)
                                    {
                                        throw new Exception("Block Rooms not available");

                                    }
                                }
                            }
                            // Fixed-pass rows are always added. In the flexible pass, a new row is
                            // kept only if flagBlank was set and the output still has fewer rows
                            // than there are flexible dates; the count is checked again here,
                            // after any rows added for earlier dates.
                            if (iCtr == 0)
                                dtblRooms.Rows.Add(InsRow);
                            else if (dtblRooms.Rows.Count < dtblRmRows.Rows.Count)
                            {
                                if (flagBlank)
                                    dtblRooms.Rows.Add(InsRow);
                            }
                        }

                    }
                
            }

            // With ovrBlkNg 1, a negative FIX is treated as 0, and blkAvailRms is the part of
            // wsRms that the fixed count leaves uncovered.
            if (ovrBlkNg == 1)
            {

                if (dtblRooms.Rows.Count != 0)
                {

                    foreach (DataRow row in dtblRooms.Rows)
                    {

                        int crrFixRms = 0;
                        int flxrms = 0;

                        if (row["FIX_RMS"].ToString().Trim() != "")
                            crrFixRms = Convert.ToInt32(row["FIX_RMS"]);
                        if (row["FLX_RMS"].ToString().Trim() != "")
                            flxrms = Convert.ToInt32(row["FLX_RMS"]);

                        if (crrFixRms < 0)
                            crrFixRms = 0;

                        int blkAvailRms = wsRms - crrFixRms;

                        // The test holds only when the fixed count is positive. Example: wsRms 5,
                        // FIX 2, FLX 3 gives blkAvailRms 3, which covers FLX 3, so FIX becomes
                        // 5-3=2 and FLX stays 3.
                        if (blkAvailRms < wsRms)
                        {
                            if (blkAvailRms >= flxrms && flxrms > 0)
                            {
                                blkAvailRms = wsRms - flxrms;
                                row["FLX_RMS"] = flxrms;
                                row["FIX_RMS"] = blkAvailRms;
                            }
                            else
                            {
                                if (crrFixRms < 0)
                                {

                                    row["FIX_RMS"] = crrFixRms += blkAvailRms;
                                }
                                else if (crrFixRms >= wsRms)
                                {
                                    // A fixed count at or above wsRms takes all rooms: FIX 7 with
                                    // wsRms 5 gives FIX 5 and FLX 0.
                                    row["FLX_RMS"] = 0;
                                    row["FIX_RMS"] = wsRms;
                                }
                                else
                                {
                                    // FLX is set to the uncovered part whatever the flexible count
                                    // was. Example: wsRms 5, FIX 2, FLX 6 gives FLX 3 and FIX 2;
                                    // FLX 0 also gives FLX 3.
                                    row["FLX_RMS"] = blkAvailRms;
                                    row["FIX_RMS"] = crrFixRms;
                                }
                            }

                        }
                        else
                        {
                            // Here the fixed count is zero, so FIX starts at wsRms. If flexible
                            // rooms exist they take min(FLX, wsRms) and FIX keeps the rest.
                            // Example with wsRms 5: FLX 3 gives FLX 3 and FIX 2; FLX 8 gives FLX 5
                            // and FIX 0.
                            row["FIX_RMS"] = blkAvailRms;
                            if (crrFixRms == 0 && flxrms > 0)
                            {
                                if (flxrms < wsRms)
                                    blkAvailRms = flxrms;
                                else
                                    blkAvailRms = wsRms;
                                row["FLX_RMS"] = blkAvailRms;
                                blkAvailRms = wsRms - blkAvailRms;
                                if (blkAvailRms > 0)
                                    row["FIX_RMS"] = crrFixRms + blkAvailRms;
                                else
                                    row["FIX_RMS"] = crrFixRms;
                            }




                            
                        }
                    }
                    
                }
                   
            }
            else
            {

                // Without ovrBlkNg 1, FIX is used as read, including negative values.
                if (dtblRooms.Rows.Count != 0)
                {

                    foreach (DataRow row in dtblRooms.Rows)
                    {
                        int crrFixRms = 0;
                        int flxrms = 0;

                        if (row["FIX_RMS"].ToString().Trim() != "")
                            crrFixRms = Convert.ToInt32(row["FIX_RMS"]);
                        if (row["FLX_RMS"].ToString().Trim() != "")
                            flxrms = Convert.ToInt32(row["FLX_RMS"]);

                        // In this branch, flexible rooms cover only the shortfall. Example with
                        // wsRms=5, FIX=2, FLX=6: remRms=3, which is less than 6, so FLX becomes 3
                        // and FIX stays 2.
                        if (flxrms >= wsRms)
                        {
                            // The fixed count alone covers the request, so FIX is capped to wsRms
                            // and FLX is cleared.
                            if (crrFixRms >= wsRms)
                            {
                                row["FIX_RMS"] = wsRms;
                                row["FLX_RMS"] = 0;
                            }
                            else
                            {
                                if (flxrms > 0)
                                {
                                    int remRms = wsRms - crrFixRms;
                                    if (remRms < flxrms)
                                    {
                                        row["FLX_RMS"] = remRms;
                                        row["FIX_RMS"] = crrFixRms;
                                    }
                                    else
                                    {
                                        // Reached when remRms is at least flxrms. Example: wsRms
                                        // 5, FIX -1, FLX 5 gives remRms 6, so FLX stays 5 and FIX
                                        // becomes -1+1=0. FIX 0 with FLX equal to wsRms gives FIX
                                        // 0.
                                        row["FLX_RMS"] = flxrms;
                                        row["FIX_RMS"] = crrFixRms += (remRms - flxrms);
                                    }
                                }

                            }
                        }
                        else if (flxrms > 0 && crrFixRms > 0)
                        {

                            // Both counts are positive and FLX is below wsRms. A FIX above wsRms
                            // is capped and FLX cleared. Otherwise FLX becomes the shortfall wsRms
                            // - FIX whatever the flexible count was: wsRms 5, FIX 2, FLX 1 gives
                            // FLX 3.
                            if (crrFixRms > wsRms)
                            {
                                row["FIX_RMS"] = wsRms;
                                row["FLX_RMS"] = 0;
                            }
                            else
                            {
                                int remRms = wsRms - crrFixRms;
                                row["FIX_RMS"] = crrFixRms;
                                row["FLX_RMS"] = remRms;
                            }

                        }

                        else if (flxrms > 0 && crrFixRms <= 0)
                        {
                            // With no positive fixed count, FIX becomes wsRms minus the flexible
                            // count and FLX is left as read. Example: wsRms 5, FLX 3 gives FIX 2.
                            int remRms = wsRms - flxrms;
                            row["FIX_RMS"] = remRms;
                        }
                        else if (row["FIX_RMS"].ToString().Trim() == "")
                        {
                            // When no flexible rooms are positive, a blank FIX is set to the full
                            // wsRms; a nonblank FIX is left unchanged.
                            row["FIX_RMS"] = wsRms;
                        }




                    }
                    

                }
                    

            }
            return dtblRooms;
        }



        /// <summary>
        /// Returns the guests-per-room count used to price a stay. It finds the highest occupancy
        /// whose tariff column is filled on the matching tariff row, lowered to Pax when Pax is
        /// smaller, and uses Pax capped at 4 when no tariff applies.
        /// </summary>
        private byte fnGetNewTariffCount(string CmpId, string Room_Ty_Id, int Pax, string Currency_Id, string Rate_Ty_Id, string C_ARR_DT, int C_Adult, int R11_Ind, int D21_IND, SqlCommand cmdTran)
        {
            int Rc = 0;
            string strSQL = "";


            // Ends as the highest occupancy level, from single as 1 up to hex as 6, whose tariff
            // column is not NULL; 0 means no usable tariff was found.
            int flag = 0;
            try
            {
                decimal single, double1, triple, quad, quin, hex;
                single = 0;
                double1 = 0;
                triple = 0;
                quad = 0;
                quin = 0;
                hex = 0;


                // C_ARR_DT is read as day/month/year with '/' or '-'. Any other separator leaves
                // strFromDate null, and the exception that follows lands in the catch.
                string[] strFromDate = null;
                if (C_ARR_DT.Contains("/"))
                    strFromDate = C_ARR_DT.Split('/');
                else if (C_ARR_DT.Contains("-"))
                    strFromDate = C_ARR_DT.Split('-');

                // Fewer than three date parts, or a year shorter than four characters at the
                // Substring below, also raise an exception that ends in the catch.
                string dd1 = strFromDate[1];
                if (dd1.Length == 1)
                    dd1 = '0' + dd1;
                string mm1 = strFromDate[0];
                if (mm1.Length == 1)
                    mm1 = '0' + mm1;
                // Builds yymmdd with a two-digit year, for example "3/7/2024" gives "240703".
                // FROM_DT and TO_DT are compared against this as a number, so the stored values
                // must use the same ordering.
                C_ARR_DT = strFromDate[2].Substring(2, 2) + dd1 + mm1;

                // Matches tariff rows for the rate and currency whose FROM_DT..TO_DT contains the
                // date, with the yymmdd text inlined as an integer such as 240703. A row with a
                // blank Room_Ty_Id matches any room type. Only the first returned row is read, and
                // without ORDER BY, which match comes first is not defined.
                strSQL = "Select Tar_Single, Tar_Double, Tar_Triple, Tar_Quadr, Extra_Adult, Extra_Child, Tar_Quin,Tar_Hex from FO_Room_Type_Tariff Where  Company_Id = @CmpId and (Room_Ty_ID = @RoomTyId Or Room_Ty_Id = ' ') And Rate_Ty_Id = @RateTyId And Currency_Id = @CurrencyId And " + Convert.ToInt32(C_ARR_DT) + " >= FROM_DT And " + Convert.ToInt32(C_ARR_DT) + " <= TO_DT";

                              cmdTran.CommandText = strSQL;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CmpId", CmpId ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyId", Room_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@RateTyId", Rate_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@CurrencyId", Currency_Id ?? "");
                DataTable dt_1 = new DataTable();
                SqlDataReader objrd_mtran = cmdTran.ExecuteReader();
                dt_1.Load(objrd_mtran);

                if (dt_1.Rows.Count > 0)
                {
                    // The checks run from single to hex and each non-NULL column overwrites flag.
                    // Single, double and triple set with the rest NULL leaves flag 3; only Tar_Hex
                    // set gives 6.
                    if (dt_1.Rows[0]["Tar_Single"] != System.DBNull.Value)
                    {
                        single = Convert.ToDecimal(dt_1.Rows[0]["Tar_Single"]);
                        flag = 1;
                    }
                    else
                        single = 0;
                    if (dt_1.Rows[0]["Tar_Double"] != System.DBNull.Value)
                    {
                        double1 = Convert.ToDecimal(dt_1.Rows[0]["Tar_Double"]);
                        flag = 2;
                    }
                    else
                        double1 = 0;
                    if (dt_1.Rows[0]["Tar_Triple"] != System.DBNull.Value)
                    {
                        triple = Convert.ToDecimal(dt_1.Rows[0]["Tar_Triple"]);
                        flag = 3;
                    }
                    else
                        triple = 0; ;
                    if (dt_1.Rows[0]["Tar_Quadr"] != System.DBNull.Value)
                    {
                        quad = Convert.ToDecimal(dt_1.Rows[0]["Tar_Quadr"]);
                        flag = 4;
                    }
                    else
                        quad = 0;
                    if (dt_1.Rows[0]["Tar_Quin"] != System.DBNull.Value)
                    {
                        quin = Convert.ToDecimal(dt_1.Rows[0]["Tar_Quin"]);
                        flag = 5;
                    }
                    else
                        quin = 0;
                    if (dt_1.Rows[0]["Tar_Hex"] != System.DBNull.Value)
                    {
                        hex = Convert.ToDecimal(dt_1.Rows[0]["Tar_Hex"]);
                        flag = 6;
                    }
                    else
                        hex = 0;
                  



                }
                else
                {
                  
                    // here we need to get adult and child value from R11 record in case of c_adult in'R11' else , R12 = 0
                    if (C_Adult != -1 && R11_Ind == 1)
                    {
                        Pax = C_Adult;
                    }


                    Rc = Pax;
                    if (Rc > 4)
                        Rc = 4;
                    if (D21_IND == 1)
                    {
                        if (Pax >= 6)
                            Rc = 6;
                        else if (Pax >= 5)
                            Rc = 5;





                    }


                }
                            
                // Applied again here so that the final clamp also uses the adult count when a
                // tariff row was found.
                if (C_Adult != -1 && R11_Ind == 1)
                {
                    Pax = C_Adult;
                }

                // Example: with no tariff (flag 0), Pax 6 gives 4. With tariffs up to triple (flag
                // 3), Pax 5 gives 3 and Pax 2 gives 2.
                if (flag == 0)
                {
                    flag = Pax;

                    if (flag > 4)
                        flag = 4;
                }
                else if (Pax <= flag)
                {
                    flag = Pax;
                }
                Rc = flag;


            }
            catch (Exception)
            {
                // Any failure, such as an unparseable date or a query error, returns Pax as it
                // stood. That is the caller's value when the failure came from the date parsing.
                Rc = Pax;

             
            }
            // This conversion sits outside the try, so a result below 0 or above 255 throws
            // OverflowException to the caller. For example, Pax -1 with no tariff gives -1.
            return Convert.ToByte(Rc);
            
        }
        /// <summary>
        /// Returns Trn_Sno + 1 from the FO_Trn_Type row for the company and transaction type,
        /// compared in upper case after the argument is trimmed. It returns 0 when no row exists.
        /// The stored Trn_Sno is only read here, not incremented.
        /// </summary>
        private long FOTrnSno(string Trn_Type_Id, SqlCommand cmdTran, string strCommonCmpId)
        {
            long wsTcNo = 0;
            string strSql = " Select *  from FO_Trn_Type where Company_ID = @CompanyId and  Upper(Trn_Ty_Id) = @TrnTyId";
                              cmdTran.CommandText = strSql;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@CompanyId", strCommonCmpId ?? "");
            cmdTran.Parameters.AddWithValue("@TrnTyId", Trn_Type_Id.ToUpper().Trim());
            // The adapter executes the shared command, so the read uses the connection and any
            // transaction already attached to cmdTran.
            SqlDataAdapter da = new SqlDataAdapter(cmdTran);
            DataSet dsTt = new DataSet();
            da.Fill(dsTt);

            if (dsTt.Tables[0].Rows.Count != 0)
            {
                // Example: a stored 41 gives 42, while a stored -1 gives 0, which looks the same
                // as no row. A NULL Trn_Sno makes Convert.ToInt64 throw.
                wsTcNo = Convert.ToInt64(dsTt.Tables[0].Rows[0]["Trn_Sno"]);
                wsTcNo += 1;

            }
            if (wsTcNo == 0)
                return 0;
            return Convert.ToInt64(wsTcNo.ToString());

        }

        /// <summary>
        /// Deletes one reservation's FO_ROOM_POS rows for a status and Trn_Ind. For Trn_Ind "1" in
        /// mode "C", it also removes the rows of the linked block and marks that block with status
        /// 9. It returns true on success and never returns false; failures are logged and rethrown.
        /// </summary>
        private bool fnRoomPosDelete(string cCompanyID, string cStatus, string cRoomReserveNo, string cTrnInd, string cMode, SqlCommand cmdTran)
        {
           
            string cRetVal = string.Empty;
            try
            {
                cRetVal = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId AND Upper(STATUS_IND) = @StatusInd AND Upper(ROOM_RESERVE_NO) = @RoomReserveNo";
                // An empty cTrnInd deletes Trn_Ind 1 rows. The block release below, however, runs
                // only when cTrnInd is exactly "1", so "" or " 1" skip it.
                if (cTrnInd.Trim() != "")
                    cRetVal = cRetVal + " And Trn_Ind = " + Convert.ToInt32(cTrnInd);
                else
                    cRetVal += " And Trn_Ind = 1";

                             cmdTran.CommandText = cRetVal;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                cmdTran.Parameters.AddWithValue("@StatusInd", cStatus.ToUpper().Trim());
                cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.ToUpper().Trim());
                cmdTran.ExecuteNonQuery();

                if (cTrnInd == "1")
                {
                    string cBlockSNO = string.Empty;
                    cRetVal = "select Block_SNo from FO_RESERVE  WHERE COMPANY_ID = @CompanyId AND Reserve_No=@ReserveNo";
                    cmdTran.CommandText = cRetVal;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                    cmdTran.Parameters.AddWithValue("@ReserveNo", cRoomReserveNo);
                    // Convert.ToString turns a missing row (null) or a NULL Block_SNo into an
                    // empty string, and the release below is then skipped.
                    cBlockSNO = Convert.ToString(cmdTran.ExecuteScalar());

                    string cReason = "Cancelled by SiteMinder";

                    if (cBlockSNO != "" && cMode.Trim() == "C")
                    {
                        // Removes the status 'G' position rows registered under this block number
                        // before the block row itself is marked. A non-numeric Block_SNo makes
                        // Convert.ToInt32 throw into the catch.
                        cRetVal = "Delete from FO_ROOM_POS where COMPANY_ID = @CompanyId AND status_Ind='G' AND Reg_Block_NO=" + Convert.ToInt32(cBlockSNO);

                                                            cmdTran.CommandText = cRetVal;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                        cmdTran.ExecuteNonQuery();
                        cRetVal = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION='" + cReason + "' WHERE COMPANY_ID=@CompanyId AND Reserve_No=@ReserveNo AND BLOCK_SNO=" + Convert.ToInt32(cBlockSNO);

                        cmdTran.CommandText = cRetVal;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                        cmdTran.Parameters.AddWithValue("@ReserveNo", cRoomReserveNo);
                        cmdTran.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // A failure while logging is swallowed so that the original error still reaches
                // the caller.
                try
                {
                    ClsDataBaseLog cdbLog = new ClsDataBaseLog();
                    cdbLog.fnCreateLogtoDB(ex.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, crGdsCode);
                }
                catch (Exception)
                {

                }
                // The new exception carries the message and stack trace only as text. The original
                // exception type and InnerException are not kept, so callers can catch only
                // Exception.
                throw new Exception(ex.Message + ex.StackTrace);

            }
            finally
            {

            }
        }

        /// <summary>
        /// Writes one FO_ROOM_POS row per day, from the later of cFromDt and the front-office
        /// current date through cToDt, as batches of parameterized inserts on cmdTran. It returns
        /// false only when FO_CONTROL has no current date; other errors are stored in LogErr,
        /// logged and rethrown.
        /// </summary>
        private bool fnRoomPosCreate(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, Int32 cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cSrNo, string cWLInd,SqlCommand cmdTran)
        {
            bool functionReturnValue = false;
            try
            {
                DateTime cCurrentDate;
                DateTime wsFdate;

                string cInOutInd = string.Empty;
                string cStartTm1 = string.Empty;
                string cEndTm1 = string.Empty;
                Int16 cTrnInd1 = 0;
                string cSExec = string.Empty;
                string cSrNo2 = string.Empty;
                Int16 cSrNo3 = 0;
                string cWLInd1 = string.Empty;

                // CUR_DT comes back as text in style 103 (dd/mm/yyyy), which
                // wsInit.csDate.wFormatDate parses below.
                string cCntrDt = "SELECT CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";
                                                             cmdTran.CommandText = cCntrDt;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                string cUpDt = Convert.ToString(cmdTran.ExecuteScalar());
                
                  if (cUpDt != "")
                {
                    cCurrentDate = wsInit.csDate.wFormatDate(cUpDt);
                }
                else
                {
                    return false;
                    // ERROR NO CURRENT DATE FOUND IN THE FRONT OFFICE DATABASE.
                }


                // Convert.ToInt32 rounds TotalDays to the nearest whole number, so cFromDt is used
                // only when it is more than half a day after the current date. Otherwise writing
                // starts at the current date: with a current date of the 10th and cFromDt on the
                // 8th, the first row is for the 10th.
                TimeSpan dtTmp = cFromDt - cCurrentDate;

                if (Convert.ToInt32(dtTmp.TotalDays) > 0)
                {

                    wsFdate = cFromDt;
                }
                else
                {

                    wsFdate = cCurrentDate;
                }

                // wsDays is the span from the first written day to cToDt. With both dates at
                // midnight it is a whole number, which the loop end test and the final flush
                // depend on.
                TimeSpan wsDays = cToDt - wsFdate;
                int wsNoOfDays = Convert.ToInt32(wsDays .TotalDays.ToString().Replace('-', ' '));
                string sValues = "";
                int iRowCount = 0;
                // Row parameters are collected here rather than on cmdTran, because the Sr_No
                // lookup for Trn_Ind 4 reuses cmdTran and clears its parameters in the middle of a
                // batch.
                List<SqlParameter> lstRowParams = new List<SqlParameter>();

                int iCtr = 0;
                do
                {

                    // Dates are compared as ToString text. Only the day equal to cFromDt keeps
                    // cStartTm and only the day equal to cToDt keeps cEndTm; other days get 00:00
                    // and 23:59. A start moved to the current date also gets 00:00.
                    if (cFromDt.ToString().Trim() != wsFdate.ToString().Trim())
                        cStartTm1 = "00:00";
                    else
                        cStartTm1 = cStartTm.Trim();
                    if (cToDt.ToString().Trim() != wsFdate.ToString().Trim())
                        cEndTm1 = "23:59";
                    else
                        cEndTm1 = cEndTm.Trim();

                    // Convert.ToInt16 throws for a non-numeric cTrnInd, and the exception ends in
                    // the catch.
                    if (cTrnInd.Trim() != "")
                        cTrnInd1 = Convert.ToInt16(cTrnInd);

                    else
                        cTrnInd1 = 1;
                    switch (cStatus.ToUpper().Trim())
                    {
                        case "A":
                            if (cFromDt == cToDt)
                            {
                                cInOutInd = "B";
                            }
                            else
                            {
                                if (wsFdate == cFromDt)
                                    cInOutInd = "I";
                                else if (wsFdate == cToDt)
                                    cInOutInd = "O";
                                else
                                    cInOutInd = " ";
                            }
                            break;
                        case "B":
                            if (wsFdate == cToDt)
                                cInOutInd = "O";
                            else
                                cInOutInd = " ";
                            break;
                        default:
                            cInOutInd = " ";
                            break;
                    }
                    // Times are stored with '.' in place of ':', so "14:30" becomes "14.30". An
                    // empty time falls back to the value of fnGetTime(cmdTran), converted the same
                    // way.
                    if (cStartTm1.Trim() != "")
                        cStartTm1 = cStartTm1.Replace(":", ".");
                    else
                        cStartTm1 = fnGetTime(cmdTran).ToString().Replace(":", ".");
                    if (cEndTm1.Trim() != "")
                        cEndTm1 = cEndTm1.Replace(":", ".");
                    else
                        cEndTm1 = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    // Trn_Ind "2" takes Sr_No from cSrNo. Trn_Ind "4" takes the highest Sr_No
                    // already stored for that day, type, status and reservation plus one, or 1
                    // when there is none. Any other Trn_Ind uses 0. The lookup sees only rows
                    // already inserted, not rows still pending in sValues.
                    if (cTrnInd.Trim() == "2")
                    {
                        cSrNo2 = cSrNo.ToString();
                    }
                    else if (cTrnInd.Trim() == "4")
                    {
                        cSExec = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = @CompanyId And Status_Dt = '" + wsInit.csDate.wFormatDate(wsFdate, wsInit.csDate.wDateFormat.yymmdd) + "' And Room_Ty_Id = @RoomTyId And Status_Ind = @StatusInd And Room_Reserve_No = @RoomReserveNo And Trn_Ind = " + Convert.ToInt16(cTrnInd);
                        cmdTran.CommandText = cSExec;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@RoomTyId", cRoomType.Trim());
                        cmdTran.Parameters.AddWithValue("@StatusInd", cStatus.Trim());
                        cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.Trim());
                        cSrNo2 = Convert.ToString(cmdTran.ExecuteScalar());

                        if (cSrNo2.Trim() == "")
                            cSrNo2 = "0";
                        // Convert.ToInt16 limits Sr_No to 32767, so a stored maximum of 32767
                        // overflows and throws into the catch.
                        cSrNo2 = Convert.ToString(Convert.ToInt16(cSrNo2) + 1);
                    }
                    else
                    {
                        cSrNo2 = "0";
                    }
                    if (cSrNo2.Trim() != "")
                        cSrNo3 = Convert.ToInt16(cSrNo2);
                    else
                        cSrNo3 = 0;
                    // "NULL" marks an empty cWLInd here and becomes DBNull in the W_IND parameter.
                    if (cWLInd.Trim() != "")
                        cWLInd1 = cWLInd.ToString();
                    else
                        cWLInd1 = "NULL";
                
                    string sRowNo = iRowCount.ToString();
                    // Each row appends one INSERT whose parameter names carry the row index, such
                    // as @Rooms0 and @Rooms1, so names stay unique within a batch.
                    sValues += "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, ROOM_RESERVE_NO, ROOMS, TRN_IND, IN_OUT_IND, REG_BLOCK_NO, START_TM, END_TM, SR_NO, W_IND) VALUES (" +
                        "@CompanyId" + sRowNo + ", @StatusDt" + sRowNo + ", @RoomTyId" + sRowNo + ", @StatusInd" + sRowNo + ", @RoomReserveNo" + sRowNo + ", @Rooms" + sRowNo + ", @TrnInd" + sRowNo + ", @InOutInd" + sRowNo + ", @RegBlockNo" + sRowNo + ", @StartTm" + sRowNo + ", @EndTm" + sRowNo + ", @SrNo" + sRowNo + ", @WInd" + sRowNo + ");";
                    lstRowParams.Add(new SqlParameter("@CompanyId" + sRowNo, (object)cCompanyID ?? DBNull.Value));
                    lstRowParams.Add(new SqlParameter("@StatusDt" + sRowNo, (object)wsInit.csDate.wFormatDate(wsFdate, wsInit.csDate.wDateFormat.yymmdd)));
                    lstRowParams.Add(new SqlParameter("@RoomTyId" + sRowNo, (object)cRoomType.Trim()));
                    lstRowParams.Add(new SqlParameter("@StatusInd" + sRowNo, (object)cStatus.Trim()));
                    lstRowParams.Add(new SqlParameter("@RoomReserveNo" + sRowNo, (object)cRoomReserveNo.Trim()));
                    lstRowParams.Add(new SqlParameter("@Rooms" + sRowNo, (object)cRooms));
                    lstRowParams.Add(new SqlParameter("@TrnInd" + sRowNo, (object)cTrnInd1));
                    lstRowParams.Add(new SqlParameter("@InOutInd" + sRowNo, (object)cInOutInd));
                    lstRowParams.Add(new SqlParameter("@RegBlockNo" + sRowNo, (object)cRegBlockNo));
                    lstRowParams.Add(new SqlParameter("@StartTm" + sRowNo, (object)cStartTm1));
                    lstRowParams.Add(new SqlParameter("@EndTm" + sRowNo, (object)cEndTm1));
                    lstRowParams.Add(new SqlParameter("@SrNo" + sRowNo, (object)cSrNo3));
                    lstRowParams.Add(new SqlParameter("@WInd" + sRowNo, cWLInd1 == "NULL" ? (object)DBNull.Value : (object)cWLInd1));

                    // Sends the batch after the row at index 100, or on the iteration where iCtr
                    // equals the span in days. The span is counted from the first written day
                    // wsFdate, so the final flush lands on cToDt.
                    if (iRowCount == 100 || wsDays.TotalDays == iCtr)
                    {
                        string insQry = "";
                        insQry = sValues + ";";


                        if (insQry != "")
                        {
                            cmdTran.CommandText = insQry;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddRange(lstRowParams.ToArray());
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();
                        }

                        // After a flush, iRowCount is reset to 0 and then incremented to 1. The
                        // first batch therefore holds rows 0 to 100 (101 inserts, 1313 parameters)
                        // and later full batches hold 100. Both stay under SQL Server's limit of
                        // 2100 parameters per request.
                        iRowCount = 0;
                        sValues = "";
                        lstRowParams.Clear();
                    }

                    wsFdate = wsFdate.AddDays(1);
                    iRowCount = iRowCount + 1;
                    iCtr = iCtr + 1;
                }
                while (iCtr <= wsDays.TotalDays);


                return true;
            }

            catch (Exception ex)
            {

                 // Stores the failure details in the instance field LogErr, joined with <br>
                 // separators.
                 LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;

                try
                {
                    ClsDataBaseLog cdbLog = new ClsDataBaseLog();
                    cdbLog.fnCreateLogtoDB(ex.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, crGdsCode);
                }
                catch (Exception)
                {


                }
                throw new Exception(ex.Message  + ex.StackTrace);

            }
       }

    }
}
