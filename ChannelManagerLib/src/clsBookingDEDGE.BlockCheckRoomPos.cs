/*
 * Handles room-block and room-position work for bookings, and runs all of it through a
 * caller-supplied SqlCommand so that every query shares the caller's connection and transaction.
 * The block check reads block headers and summed per-date positions. It merges the fixed and
 * flexible room types into one string-typed table and splits the requested room count between
 * them. The tariff helper turns an arrival date and occupancy into a tier count, and the serial
 * helper reads the next transaction number under an update lock. The position helpers delete a
 * reservation's FO_ROOM_POS rows, optionally cancelling its linked block, and write one row per
 * day from the business date onward; each query on the shared command clears its parameters before
 * binding its own through fnAddParam.
 */
using System;
using System.Data;
using System.Linq;
using wsInit;
using CommonFunction;
using System.Data.SqlClient;
using System.Collections;
using WinTariffPosting;

namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {
        #region " *** Procedure *** "
        /// <summary>
        /// Binds one named parameter on the given command. A null value is sent as an empty string,
        /// not DBNull. AddWithValue infers the SQL type from the CLR value, so callers pass ints
        /// and dates where the column needs them.
        /// </summary>
        private static void fnAddParam(SqlCommand cmdTran, string strName, object objValue)
        {
            cmdTran.Parameters.AddWithValue(strName, objValue ?? "");
        }

        /// <summary>
        /// Works out, per stay date, how many allotment block rooms are fixed and how many are
        /// flexible. Pass 0 reads the fixed room type (rmTy) and adds one row per date. Pass 1, run
        /// only when flxRmTy is set, reads that flexible type and merges its counts into those rows
        /// by STS_DT.
        /// Unless vUsrBlkPrv is non-zero, a missing block or a shortage throws.
        /// </summary>
        private DataTable fnChkBlkPos(String strCompID, int wsReqTy, string strTravPmsId, long VBLKNO, string rmTy, string wsAdt, string depDt, string flxRmTy, int vUsrBlkPrv, int wsRms, int ovrBlkNg, SqlCommand cmdTran)
        {
            // Fills the last three arguments from this instance's crCompanyID, wsPmrno and wsResty
            // fields; the queries below filter on that company value.
            return fnChkBlkPos(strCompID, wsReqTy, strTravPmsId, VBLKNO, rmTy, wsAdt, depDt, flxRmTy, vUsrBlkPrv, wsRms, ovrBlkNg, cmdTran, crCompanyID, wsPmrno, wsResty);
        }

        /// <summary>
        /// The same check for any booking class: the booking's company, its reservation number
        /// (left out of the count on an amendment) and its reservation type ("E" for an amendment)
        /// are passed in.
        /// </summary>
        internal static DataTable fnChkBlkPos(String strCompID, int wsReqTy, string strTravPmsId, long VBLKNO, string rmTy, string wsAdt, string depDt, string flxRmTy, int vUsrBlkPrv, int wsRms, int ovrBlkNg, SqlCommand cmdTran, string crCompanyID, long wsPmrno, string wsResty)
        {
            // Every column is added without a type, so each holds strings. Numbers assigned during
            // the split below are stored as text and read back with Convert.ToInt32, and a blank
            // cell is treated as 0.
            DataTable dtbProcRates = new DataTable();

            dtbProcRates.Columns.Add("RM_TY");
            dtbProcRates.Columns.Add("STS_DT");
            dtbProcRates.Columns.Add("FIX_RMS");
            dtbProcRates.Columns.Add("FLX_RMS");
            dtbProcRates.Columns.Add("BLK_TY");

            // Holds the Blk_Type of the block row being processed; the fallback and placeholder
            // paths force it to "1".
            string strBlkType = "";
            String sqlComm = "";
            int I, J;

            // Pass 0 handles rmTy. A second pass runs for flxRmTy whenever it is not the empty
            // string, and rows from both passes land in the one result table.
            for (I = 0; I < (flxRmTy != "" ? 2 : 1); I++)
            {
                string strRoomTy = "";
                if (I == 0)
                    strRoomTy = rmTy;
                else
                    strRoomTy = flxRmTy;
                // Finds the active block header (Status_Ind 1) for this agent, room type and block
                // number whose range covers the whole stay, meaning arrival on or after Fr_Dt and
                // departure on or before To_Dt. Only block types 1 to 4 qualify.
                sqlComm = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk " +
                          " Where  Company_Id   = @Company_Id " +
                          " And Room_Ty_Id   = @Room_Ty_Id " +
                          " And Trv_Agent_Id = @Trv_Agent_Id " +
                          " And Status_Ind   = 1 " +
                          " And Rm_Blk_No   = @Rm_Blk_No " +
                          " And (@Arr_Dt >= Fr_Dt And @Dep_Dt <=To_Dt ) And Blk_Type in(1,2,3,4) " +
                          " Order By Rm_Blk_No";
                cmdTran.CommandText = sqlComm;
                // The command is reused for every query here, so clearing it keeps each query's
                // parameter set to just what it binds below.
                cmdTran.Parameters.Clear();
                fnAddParam(cmdTran, "@Company_Id", crCompanyID);
                fnAddParam(cmdTran, "@Room_Ty_Id", strRoomTy);
                fnAddParam(cmdTran, "@Trv_Agent_Id", strTravPmsId);
                fnAddParam(cmdTran, "@Rm_Blk_No", VBLKNO);
                // Dates go to the server as month-day-year text from csDate.wFormatDate, the same
                // form used for every date bound in this method.
                fnAddParam(cmdTran, "@Arr_Dt", csDate.wFormatDate(wsAdt, csDate.wDateFormat.MMDDYYYY));
                fnAddParam(cmdTran, "@Dep_Dt", csDate.wFormatDate(depDt, csDate.wDateFormat.MMDDYYYY));

                DataTable dtbBlkRm = new DataTable();
                SqlDataReader sdrBlkRm;
                sdrBlkRm = cmdTran.ExecuteReader();
                // Load copies all rows into memory, so the command can be reused for the next
                // query while the block rows are still being iterated.
                dtbBlkRm.Load(sdrBlkRm);

                if (dtbBlkRm.Rows.Count == 0)
                {
                    // With no matching header, a position row for this block and room type with a
                    // negative ROOM between arrival and departure stands in for it; BETWEEN
                    // includes both ends. TOP 1 keeps a single row, the agent is not filtered,
                    // Rate_Ty_Id comes back empty and the block type is fixed at 1.
                    cmdTran.CommandText = "SELECT TOP 1 RM_BLK_NO, ROOM_TY_ID,'' as Rate_Ty_Id, 1 AS blk_type " +
                                          " FROM FO_RM_BLK_POS WHERE COMPANY_ID=@Company_Id" +
                                          " And Room_Ty_Id   = @Room_Ty_Id" +
                                          " And   Rm_Blk_No   = @Rm_Blk_No " +
                                          "And STATUS_DT BETWEEN @Arr_Dt AND @Dep_Dt AND ROOM<0 " +
                                          "Order By Rm_Blk_No";
                    cmdTran.Parameters.Clear();
                    fnAddParam(cmdTran, "@Company_Id", crCompanyID);
                    fnAddParam(cmdTran, "@Room_Ty_Id", strRoomTy);
                    fnAddParam(cmdTran, "@Rm_Blk_No", VBLKNO);
                    fnAddParam(cmdTran, "@Arr_Dt", csDate.wFormatDate(wsAdt, csDate.wDateFormat.MMDDYYYY));
                    fnAddParam(cmdTran, "@Dep_Dt", csDate.wFormatDate(depDt, csDate.wDateFormat.MMDDYYYY));
                    dtbBlkRm = new DataTable();
                    sdrBlkRm = cmdTran.ExecuteReader();
                    dtbBlkRm.Load(sdrBlkRm);

                    if (dtbBlkRm.Rows.Count == 0)
                    {
                        // With the block privilege set, a single placeholder row is added that
                        // carries only the room type and block type 1, with no date or counts. Its
                        // blank STS_DT lets the flexible pass fill it later. The date loop below
                        // then runs zero times for this pass.
                        if (vUsrBlkPrv == 0)
                            throw new Exception("Block Rooms not available Fo_Rm_Blk");
                        strBlkType = "1";
                        DataRow r = dtbProcRates.NewRow();

                        r["RM_TY"] = strRoomTy.Trim();
                        r["BLK_TY"] = strBlkType;
                        dtbProcRates.Rows.Add(r);
                    }
                }

                for (J = 0; J < dtbBlkRm.Rows.Count; J++)
                {
                    strBlkType = dtbBlkRm.Rows[J]["Blk_Type"].ToString().Trim();
                    // Totals Room per stay date for the block's room type, skipping Trn_Type 9 and
                    // including both ends of the stay. Status_Dt comes back as SQL Server style
                    // 101 text (mm/dd/yyyy), which is what STS_DT holds and what the flexible pass
                    // matches on.
                    sqlComm = " Select Sum(Room) as Rooms,convert(varchar,Status_Dt,101) as 'Status_Dt', Room_Ty_Id " +
                              " From Fo_Rm_Blk_Pos " +
                              " Where  Company_Id     = @Company_Id " +
                              " And Room_Ty_Id = @Room_Ty_Id " +
                              " And Rm_Blk_No  = @Rm_Blk_No " +
                              " And Trn_Type not in(9) " +
                              " And ( Status_Dt  >= @Arr_Dt " +
                              " And   Status_Dt  <= @Dep_Dt) ";

                    // On an edit of a type "E" reservation, rows under wsPmrno are left out, so
                    // the booking being amended is not counted in the sums. @Res_No is bound below
                    // in every case but only referenced when this clause is appended.
                    if (wsReqTy == (int)clsCommonData.wResType.eResEdit)
                        if (wsResty == "E")
                            sqlComm += " And Res_No<>@Res_No";
                    sqlComm += " Group By Status_Dt, Room_Ty_Id " +
                               " Order By Room_Ty_Id, Status_Dt ";
                    DataTable dtbBlkPs = new DataTable();
                    cmdTran.CommandText = sqlComm;
                    cmdTran.Parameters.Clear();
                    fnAddParam(cmdTran, "@Company_Id", crCompanyID);
                    fnAddParam(cmdTran, "@Room_Ty_Id", dtbBlkRm.Rows[J]["Room_Ty_Id"].ToString().Trim());
                    fnAddParam(cmdTran, "@Rm_Blk_No", dtbBlkRm.Rows[J]["Rm_Blk_No"].ToString().Trim());
                    fnAddParam(cmdTran, "@Arr_Dt", csDate.wFormatDate(wsAdt, csDate.wDateFormat.MMDDYYYY));
                    fnAddParam(cmdTran, "@Dep_Dt", csDate.wFormatDate(depDt, csDate.wDateFormat.MMDDYYYY));
                    fnAddParam(cmdTran, "@Res_No", wsPmrno);

                    sdrBlkRm = cmdTran.ExecuteReader();
                    dtbBlkPs.Load(sdrBlkRm);
                    // A block with no position rows in range throws unless vUsrBlkPrv is non-zero;
                    // with the privilege it simply adds no rows.
                    if (dtbBlkPs.Rows.Count == 0)
                    {
                        if (vUsrBlkPrv == 0)
                            throw new Exception("Block Rooms not available");
                    }

                    for (int K = 0; K < dtbBlkPs.Rows.Count; K++)
                    {
                        bool addrw = false;
                        // A row is prepared for every date but only appended by the step at the
                        // end of this loop. In the flexible pass an existing row is often updated
                        // instead, and this one is dropped.
                        DataRow dbr = dtbProcRates.NewRow();
                        if (I == 0)
                        {
                            // Fixed-pass rows get room type, block type, date and the summed
                            // rooms. FLX_RMS stays blank until the flexible pass or the split
                            // below fills it.
                            dbr["RM_TY"] = dtbBlkRm.Rows[J]["Room_Ty_Id"].ToString().Trim();
                            dbr["BLK_TY"] = strBlkType;
                            dbr["STS_DT"] = dtbBlkPs.Rows[K]["Status_Dt"].ToString();
                            dbr["FIX_RMS"] = dtbBlkPs.Rows[K]["Rooms"].ToString();
                        }
                        else
                        {
                            // A NULL sum converts to empty text. Such a date is neither merged nor
                            // added, and the shortage check below skips it too.
                            if (dtbBlkPs.Rows[K]["Rooms"].ToString().Trim() != "")
                            {
                                // While the flexible pass has more dates than the table has rows,
                                // dates already present are updated in place and new dates become
                                // new rows. Once the counts match, rows are matched by date, and a
                                // placeholder row with a blank date takes the date.
                                if (dtbProcRates.Rows.Count < dtbBlkPs.Rows.Count)
                                {
                                    // For the first flexible date, the rows are walked when that
                                    // date is already present or when the first row is a blank
                                    // placeholder; otherwise the date becomes a new row.
                                    if (K == 0)
                                    {
                                        if (dtbProcRates.Rows.Count > 0)
                                        {
                                            // DataTable.Select matches on the date text, so both
                                            // sides rely on the same style 101 form.
                                            DataRow[] dbrF = dtbProcRates.Select("STS_DT='" + dtbBlkPs.Rows[K]["Status_Dt"].ToString().Trim() + "'");
                                            if (dbrF.Length > 0 || dtbProcRates.Rows[K]["STS_DT"].ToString().Trim() == "")
                                            {
                                                for (int L = 0; L < dtbProcRates.Rows.Count; L++)
                                                {
                                                    if (dtbProcRates.Rows[L]["STS_DT"].ToString().Trim() == dtbBlkPs.Rows[K]["Status_Dt"].ToString().Trim())
                                                    {
                                                        dtbProcRates.Rows[L]["STS_DT"] = dtbBlkPs.Rows[K]["Status_Dt"].ToString();
                                                        // Only a positive flexible sum is written. Zero or
                                                        // negative leaves FLX_RMS blank, which the split
                                                        // below reads as 0.
                                                        if (Convert.ToInt32(dtbBlkPs.Rows[K]["Rooms"].ToString().Trim()) > 0)
                                                            dtbProcRates.Rows[L]["FLX_RMS"] = dtbBlkPs.Rows[K]["Rooms"].ToString();
                                                    }
                                                    else
                                                        if (dtbProcRates.Rows[L]["STS_DT"].ToString().Trim() == "")
                                                        {
                                                            dtbProcRates.Rows[L]["STS_DT"] = dtbBlkPs.Rows[K]["Status_Dt"].ToString();
                                                            if (Convert.ToInt32(dtbBlkPs.Rows[K]["Rooms"].ToString().Trim()) > 0)
                                                                dtbProcRates.Rows[L]["FLX_RMS"] = dtbBlkPs.Rows[K]["Rooms"].ToString();
                                                        }
                                                }
                                            }
                                            else
                                            {
                                                // A new flexible-only row carries just STS_DT and
                                                // possibly FLX_RMS. RM_TY, BLK_TY and FIX_RMS stay
                                                // blank, so the split treats its fixed count as 0.
                                                addrw = true;
                                                dbr["STS_DT"] = dtbBlkPs.Rows[K]["Status_Dt"].ToString();
                                                if (Convert.ToInt32(dtbBlkPs.Rows[K]["Rooms"].ToString().Trim()) > 0)
                                                    dbr["FLX_RMS"] = dtbBlkPs.Rows[K]["Rooms"].ToString();
                                            }
                                        }
                                        else
                                        {
                                            // The fixed pass produced no rows, so the first
                                            // flexible date starts a new row.
                                            addrw = true;
                                            dbr["STS_DT"] = dtbBlkPs.Rows[K]["Status_Dt"].ToString();
                                            if (Convert.ToInt32(dtbBlkPs.Rows[K]["Rooms"].ToString().Trim()) > 0)
                                                dbr["FLX_RMS"] = dtbBlkPs.Rows[K]["Rooms"].ToString();
                                        }
                                    }
                                    else
                                    {
                                        // Later dates update each row already holding the same
                                        // date, or become a new row when none does; blank
                                        // placeholder rows are not filled on this path.
                                        DataRow[] dbrF = dtbProcRates.Select("STS_DT='" + dtbBlkPs.Rows[K]["Status_Dt"].ToString().Trim() + "'");
                                        if (dbrF.Length > 0)
                                        {
                                            for (int L = 0; L < dtbProcRates.Rows.Count; L++)
                                            {
                                                if (dtbProcRates.Rows[L]["STS_DT"].ToString().Trim() == dtbBlkPs.Rows[K]["Status_Dt"].ToString().Trim())
                                                {
                                                    dtbProcRates.Rows[L]["STS_DT"] = dtbBlkPs.Rows[K]["Status_Dt"].ToString();
                                                    if (Convert.ToInt32(dtbBlkPs.Rows[K]["Rooms"].ToString().Trim()) > 0)
                                                        dtbProcRates.Rows[L]["FLX_RMS"] = dtbBlkPs.Rows[K]["Rooms"].ToString();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            addrw = true;
                                            dbr["STS_DT"] = dtbBlkPs.Rows[K]["Status_Dt"].ToString();
                                            if (Convert.ToInt32(dtbBlkPs.Rows[K]["Rooms"].ToString().Trim()) > 0)
                                                dbr["FLX_RMS"] = dtbBlkPs.Rows[K]["Rooms"].ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    // Once the table has at least as many rows as there are
                                    // flexible dates, no rows are added. The date goes into each
                                    // row with that date or a blank date, and a date with no such
                                    // row is dropped.
                                    for (int L = 0; L < dtbProcRates.Rows.Count; L++)
                                    {
                                        if (dtbProcRates.Rows[L]["STS_DT"].ToString().Trim() == dtbBlkPs.Rows[K]["Status_Dt"].ToString().Trim() || dtbProcRates.Rows[L]["STS_DT"].ToString().Trim() == "")
                                        {
                                            dtbProcRates.Rows[L]["STS_DT"] = dtbBlkPs.Rows[K]["Status_Dt"].ToString();
                                            if (Convert.ToInt32(dtbBlkPs.Rows[K]["Rooms"].ToString().Trim()) > 0)
                                                dtbProcRates.Rows[L]["FLX_RMS"] = dtbBlkPs.Rows[K]["Rooms"].ToString();
                                        }
                                    }
                                }
                            }
                        }

                        // Shortage check for both passes: any single date whose sum is below the
                        // requested wsRms throws unless vUsrBlkPrv is set. Example: a sum of 3
                        // with wsRms = 4 throws; wsRms = 0 skips the check.
                        if (dtbBlkPs.Rows[K]["Rooms"].ToString() != "" && wsRms != 0)
                        {
                            if (Convert.ToInt32(dtbBlkPs.Rows[K]["Rooms"].ToString()) < Convert.ToInt32(wsRms))
                            {
                                if (vUsrBlkPrv == 0)
                                    throw new Exception("Block Rooms not available");
                            }
                        }
                        // The fixed pass appends every date row. The flexible pass appends only a
                        // row marked new, and only while the table is still shorter than the
                        // flexible date list; that count is rechecked after each add. Example:
                        // with 2 existing rows and 4 new flexible dates, the first two are
                        // appended, the table reaches 4 rows, and the last two dates are neither
                        // appended nor merged.
                        if (I == 0)
                            dtbProcRates.Rows.Add(dbr);
                        else
                        {
                            if (dtbProcRates.Rows.Count < dtbBlkPs.Rows.Count)
                            {
                                if (addrw)
                                    dtbProcRates.Rows.Add(dbr);
                            }
                        }
                    }
                }
            }

            // With ovrBlkNg = 1, each row is reshaped so that FIX_RMS plus FLX_RMS equals wsRms,
            // with a blank counting as 0. A negative fixed count is first taken as 0.
            if (ovrBlkNg == 1)
            {
                if (dtbProcRates.Rows.Count != 0)
                {
                    foreach (DataRow rf in dtbProcRates.Rows)
                    {
                        int fixR = 0, flxR = 0;
                        if (rf["FIX_RMS"].ToString().Trim() != "")
                            fixR = Convert.ToInt32(rf["FIX_RMS"]);
                        if (rf["FLX_RMS"].ToString().Trim() != "")
                            flxR = Convert.ToInt32(rf["FLX_RMS"]);
                        if (fixR < 0)
                            fixR = 0;
                        // tenR is the part of the request that fixed rooms do not cover; it is
                        // below wsRms exactly when the fixed count is positive.
                        Int32 tenR = wsRms - fixR;
                        if (tenR < wsRms)
                        {
                            // Flexible rooms fit in the remainder, so all of them are kept and
                            // fixed takes the rest. Example: wsRms = 5, fix 2, flex 3 gives tenR 3
                            // >= 3, so FLX 3 and FIX 2; with flex 1 the result is FLX 1 and FIX 4.
                            if (tenR >= flxR && flxR > 0)
                            {
                                tenR = wsRms - flxR;
                                rf["FLX_RMS"] = flxR;
                                rf["FIX_RMS"] = tenR;
                            }
                            else
                            {
                                if (fixR < 0)
                                    rf["FIX_RMS"] = fixR = fixR + tenR;
                                else
                                {
                                    // If fixed covers the request, all rooms are fixed and none
                                    // are flexible. Otherwise the fixed count is kept and the
                                    // remainder goes to FLX_RMS even when flex was 0. Example:
                                    // wsRms = 5, fix 2, flex 0 gives FIX 2, FLX 3.
                                    if (fixR >= wsRms)
                                    {
                                        rf["FLX_RMS"] = 0;
                                        rf["FIX_RMS"] = wsRms;
                                    }
                                    else
                                    {
                                        rf["FLX_RMS"] = tenR;
                                        rf["FIX_RMS"] = fixR;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no fixed rooms, the request starts as all fixed; any flexible
                            // rooms then take up to wsRms and fixed gets the remainder. Example:
                            // wsRms = 3, flex 5 gives FLX 3, FIX 0; flex 1 gives FLX 1, FIX 2.
                            rf["FIX_RMS"] = tenR;
                            if (fixR == 0 && flxR > 0)
                            {
                                if (flxR < wsRms)
                                    tenR = flxR;
                                else
                                    tenR = wsRms;
                                rf["FLX_RMS"] = tenR;
                                tenR = wsRms - tenR;
                                if (tenR > 0)
                                    rf["FIX_RMS"] = (fixR) + tenR;
                                else
                                    rf["FIX_RMS"] = fixR;
                            }
                        }
                    }
                }
            }
            else
            {
                // Without the overbooking flag, the existing counts are split against wsRms
                // without clamping negatives. Example: wsRms = 2, fix 1, flex 4 gives temR = 1 <
                // 4, so FLX = 1 and FIX = 1.
                if (dtbProcRates.Rows.Count != 0)
                {
                    foreach (DataRow rf in dtbProcRates.Rows)
                    {
                        int fixR = 0, flxR = 0;
                        if (rf["FIX_RMS"].ToString().Trim() != "")
                            fixR = Convert.ToInt32(rf["FIX_RMS"]);
                        if (rf["FLX_RMS"].ToString().Trim() != "")
                            flxR = Convert.ToInt32(rf["FLX_RMS"]);
                        // Flexible alone covers the request here. If fixed also covers it, the row
                        // becomes all fixed; otherwise flexible makes up what fixed lacks.
                        if (flxR >= wsRms)
                        {
                            if (fixR >= wsRms)
                            {
                                rf["FIX_RMS"] = wsRms;
                                rf["FLX_RMS"] = 0;
                            }
                            else
                            {
                                if (flxR > 0)
                                {
                                    int temR = wsRms - fixR;
                                    if (temR < flxR)
                                    {
                                        rf["FLX_RMS"] = temR;
                                        rf["FIX_RMS"] = fixR;
                                    }
                                    else
                                    {
                                        // This branch is reached only when the fixed count is 0 or
                                        // less. Example: wsRms = 3, fix -1, flex 3 gives temR = 4,
                                        // so FLX 3 and FIX -1 + 1 = 0.
                                        rf["FLX_RMS"] = flxR;
                                        rf["FIX_RMS"] = fixR = fixR + (temR - flxR);
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Flexible falls short of the request. With both counts positive,
                            // fixed is capped at wsRms; otherwise fixed is kept and FLX_RMS is set
                            // to the remainder, which can exceed the flexible count. Example:
                            // wsRms = 4, fix 1, flex 2 gives FIX 1, FLX 3.
                            if (flxR > 0 && fixR > 0)
                            {
                                if (fixR > wsRms)
                                {
                                    rf["FIX_RMS"] = wsRms;
                                    rf["FLX_RMS"] = 0;
                                }
                                else
                                {
                                    int temR = wsRms - fixR;
                                    rf["FIX_RMS"] = fixR;
                                    rf["FLX_RMS"] = temR;
                                }
                            }
                            else if (flxR > 0 && fixR <= 0)
                            {
                                // A positive flexible count with no positive fixed count makes
                                // fixed whatever flexible leaves, and FLX_RMS is left as it was.
                                // Example: wsRms = 4, flex 1 gives FIX 3.
                                int temR = wsRms - flxR;
                                rf["FIX_RMS"] = temR;
                            }
                            else
                            {
                                // With no positive flexible count, only a blank FIX_RMS, such as
                                // on a placeholder row, is set to wsRms. A numeric fixed count,
                                // even a negative one, is kept.
                                if (rf["FIX_RMS"].ToString().Trim() == "")
                                    rf["FIX_RMS"] = wsRms;
                            }
                        }
                    }
                }
            }

            return dtbProcRates;
        }

        /// <summary>
        /// Returns an occupancy count. It is the highest of the six tariff columns, single to hex,
        /// that is non-null in the first matching tariff row, lowered to Pax when Pax is smaller;
        /// when no such column exists it is Pax capped at 4. Any failure returns Pax as passed in.
        /// </summary>
        internal static byte fnGetNewTariffCount(string CmpId, string Room_Ty_Id, int Pax, string Currency_Id, string Rate_Ty_Id, string C_ARR_DT, int C_Adult, int R11_Ind, int D21_IND, SqlCommand cmdTran)
        {
            int mdlTariffCalc;
            string s = "";
            int R11_Param = 0;
            try
            {
                decimal TarSingle = 0;
                decimal TarDouble = 0;
                decimal TarTriple = 0;
                decimal TarQuadr = 0;
                decimal TarQuin = 0;
                decimal TarHex = 0;
                String[] arrDt=null;
                string ddStr = "";
                string mmStr = "";
                // The date is read as day/month/year with a four-digit year. With no '/' or '-',
                // arrDt stays null and the exception path returns Pax.
                if(C_ARR_DT.Contains("/"))
                    arrDt = C_ARR_DT.Split('/');
                else if(C_ARR_DT.Contains("-"))
                    arrDt = C_ARR_DT.Split('-');

                // ddStr, taken from the second field, and mmStr, taken from the first, are each
                // padded to two digits, so "3/7/2024" builds the same key as "03/07/2024".
                ddStr = arrDt[1];
                if(ddStr.Length==1)
                    ddStr = "0" + ddStr;

                mmStr = arrDt[0];
                if (mmStr.Length == 1)
                    mmStr = "0" + mmStr;
                // Builds a yymmdd number to compare with FROM_DT/TO_DT. For example, "03/07/2024"
                // (3 July) gives "24" + "07" + "03" = 240703.
                C_ARR_DT = arrDt[2].Substring(2, 2) + ddStr + mmStr;

                // Looks up tariffs for this company, rate type and currency whose FROM_DT to TO_DT
                // range contains the key. Rows for the given room type match, and so do rows whose
                // Room_Ty_Id is blank; SQL Server ignores trailing spaces, so ' ' also equals ''.
                s = "Select Tar_Single, Tar_Double, Tar_Triple, Tar_Quadr, Extra_Adult, Extra_Child, Tar_Quin,Tar_Hex from FO_Room_Type_Tariff " +
                    "Where  Company_Id = @Company_Id and (Room_Ty_ID = @Room_Ty_Id Or Room_Ty_Id = ' ') " +
                    "And Rate_Ty_Id = @Rate_Ty_Id " +
                    "And Currency_Id = @Currency_Id " +
                    "And @Arr_Dt >= FROM_DT " +
                    "And @Arr_Dt <= TO_DT"; 

                cmdTran.CommandText = s;
                cmdTran.Parameters.Clear();
                fnAddParam(cmdTran, "@Company_Id", CmpId);
                fnAddParam(cmdTran, "@Room_Ty_Id", Room_Ty_Id);
                fnAddParam(cmdTran, "@Rate_Ty_Id", Rate_Ty_Id);
                fnAddParam(cmdTran, "@Currency_Id", Currency_Id);
                // The key is sent as an integer, so the range test is numeric; yymmdd order
                // follows date order within one century.
                fnAddParam(cmdTran, "@Arr_Dt", Convert.ToInt32(C_ARR_DT));
                DataTable rtbTarList = new DataTable();
                SqlDataReader RsTarList;
                RsTarList = cmdTran.ExecuteReader();
                rtbTarList.Load(RsTarList);

                if (rtbTarList.Rows.Count > 0)
                {
                    // Only the first row is read, and each non-null column overwrites R11_Param,
                    // so it ends at the highest non-null tier regardless of lower gaps. Example:
                    // Single and Triple set with Double null still gives 3.
                    if (rtbTarList.Rows[0]["Tar_Single"] != System.DBNull.Value)
                    {
                        TarSingle = Convert.ToDecimal(rtbTarList.Rows[0]["Tar_Single"]);
                        R11_Param = 1;
                    }
                    else
                        TarSingle = 0;

                    if (rtbTarList.Rows[0]["Tar_Double"] != System.DBNull.Value)
                    {
                        TarDouble = Convert.ToDecimal(rtbTarList.Rows[0]["Tar_Double"]);
                        R11_Param = 2;
                    }
                    else
                        TarDouble = 0;

                    if (rtbTarList.Rows[0]["Tar_Triple"] != System.DBNull.Value)
                    {
                        TarTriple = Convert.ToDecimal(rtbTarList.Rows[0]["Tar_Triple"]);
                        R11_Param = 3;
                    }
                    else
                        TarTriple = 0;

                    if (rtbTarList.Rows[0]["Tar_Quadr"] != System.DBNull.Value)
                    {
                        TarQuadr = Convert.ToDecimal(rtbTarList.Rows[0]["Tar_Quadr"]);
                        R11_Param = 4;
                    }
                    else
                        TarQuadr = 0;
                    if (rtbTarList.Rows[0]["Tar_Quin"] != System.DBNull.Value)
                    {
                        TarQuin = Convert.ToDecimal(rtbTarList.Rows[0]["Tar_Quin"]);
                        R11_Param = 5;
                    }
                    else
                        TarQuin = 0;

                    if (rtbTarList.Rows[0]["Tar_Hex"] != System.DBNull.Value)
                    {
                        TarHex = Convert.ToDecimal(rtbTarList.Rows[0]["Tar_Hex"]);
                        R11_Param = 6;
                    }
                    else
                        TarHex = 0;
                }
                else
                {
                    // With no tariff row, R11_Param stays 0, so the fallback below decides the
                    // result.
                    if (C_Adult != -1 && R11_Ind == 1)
                    {

                        Pax = C_Adult;
                    }
                    mdlTariffCalc = Pax;
                    if (mdlTariffCalc > 4) mdlTariffCalc = 4;
                    if (D21_IND == 1)
                    {
                        if (Pax >=6) mdlTariffCalc = 6; else if (Pax >= 5) mdlTariffCalc = 5;
                    }
                }
                // When C_Adult is given (not -1) and R11_Ind is 1, the adult count replaces Pax
                // for the comparison below.
                if (C_Adult != -1 && R11_Ind == 1)
                {
                    Pax = C_Adult;
                }
                // With no non-null tier, the result is Pax capped at 4. Otherwise Pax wins only
                // when it is not larger than the highest tier. Example: highest tier 3 gives 2 for
                // Pax 2 and 3 for Pax 5.
                if (R11_Param == 0)
                {
                    R11_Param = Pax;
                    if (R11_Param > 4) R11_Param = 4;
                }
                else if (Pax <= R11_Param)
                {
                    R11_Param = Pax;
                }
                mdlTariffCalc = R11_Param;
            }
            catch (Exception)
            {
                // Any failure, such as a year shorter than four characters, a non-numeric key or a
                // query error, returns Pax as passed in.
                mdlTariffCalc = Pax;
            }
            // Convert.ToByte is outside the try, so a count outside 0 to 255 throws
            // OverflowException to the caller.
            return Convert.ToByte(mdlTariffCalc);
        }

        /// <summary>
        /// Returns the next transaction serial for a type: the stored Trn_Sno plus one, or 0 when
        /// no row matches. The type is matched case-insensitively by upper-casing both sides, only
        /// the first row is used, and nothing is written back here.
        /// </summary>
        internal static long FOTrnSno(string Trn_Type_Id, SqlCommand cmdTran, string strCommonCmpId)
        {
            long FOTrnSno1 = 0;
            // UPDLOCK with HOLDLOCK keeps an update lock on the row read, or on the key range when
            // no row exists, for the life of cmdTran's transaction. Another transaction reading
            // the same counter this way waits instead of getting the same number.
            string sqlComm = " Select *  from FO_Trn_Type with (UPDLOCK, HOLDLOCK) where Company_ID = @Company_Id and  Upper(Trn_Ty_Id) = @Trn_Ty_Id";

            cmdTran.CommandText = sqlComm;
            cmdTran.Parameters.Clear();
            fnAddParam(cmdTran, "@Company_Id", strCommonCmpId);
            fnAddParam(cmdTran, "@Trn_Ty_Id", Trn_Type_Id.ToUpper().Trim());
            SqlDataAdapter sda = new SqlDataAdapter(cmdTran);
            DataSet ds = new DataSet();
            sda.Fill(ds);

            if (ds.Tables[0].Rows.Count != 0)
            {
                // Convert.ToInt64 throws if Trn_Sno is NULL. A stored -1 becomes 0 and is returned
                // as 0, the same as a missing row.
                FOTrnSno1 = Convert.ToInt64(ds.Tables[0].Rows[0]["Trn_Sno"]);
                FOTrnSno1++;
            }

            if (FOTrnSno1 == 0)
                return 0;
            else
                return Convert.ToInt64(FOTrnSno1.ToString());

        }

        /// <summary>
        /// Deletes a reservation's FO_ROOM_POS rows for one status and transaction indicator. On
        /// cancellation (cMode "C" with cTrnInd "1") it also clears the linked block's 'G' position
        /// rows and sets that FO_ROOM_BLOCK row to status 9 with a fixed narration. It returns true
        /// on success; any error is logged and rethrown, so false is never returned.
        /// </summary>
        private bool fnRoomPosDelete(string cCompanyID, string cStatus, string cRoomReserveNo, string cTrnInd, string cMode, SqlCommand cmdTran)
        {
            string sqlComm = string.Empty;
            try
            {
                    // Status and reservation number are compared upper-cased on both sides, which
                    // makes those matches case-insensitive. Parameters are bound before the final
                    // text is set; this works because CommandText is assigned just before
                    // execution.
                    sqlComm = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @Company_Id AND Upper(STATUS_IND) = @Status_Ind AND Upper(ROOM_RESERVE_NO) = @Room_Reserve_No";
                    cmdTran.Parameters.Clear();
                    fnAddParam(cmdTran, "@Company_Id", cCompanyID.Trim());
                    fnAddParam(cmdTran, "@Status_Ind", cStatus.ToUpper().Trim());
                    fnAddParam(cmdTran, "@Room_Reserve_No", cRoomReserveNo.ToUpper().Trim());
                    // A blank cTrnInd deletes Trn_Ind 1 rows; a non-numeric one makes
                    // Convert.ToInt32 throw into the handler below.
                    if (cTrnInd.Trim() != "")
                    {
                        sqlComm = sqlComm + " And Trn_Ind = @Trn_Ind";
                        fnAddParam(cmdTran, "@Trn_Ind", Convert.ToInt32(cTrnInd));
                    }
                    else
                        sqlComm = sqlComm + " And Trn_Ind = 1";

                    cmdTran.CommandText = sqlComm;
                    cmdTran.ExecuteNonQuery();

                    // The block clean-up runs only when cTrnInd is exactly "1". A blank indicator
                    // deletes Trn_Ind 1 rows above but skips this step.
                    if (cTrnInd == "1")
                    {
                        string cBSNo = string.Empty;
                        sqlComm = "select Block_SNo from FO_RESERVE  WHERE COMPANY_ID = @Company_Id AND Reserve_No=@Reserve_No";
                        cmdTran.CommandText = sqlComm;
                        cmdTran.Parameters.Clear();
                        fnAddParam(cmdTran, "@Company_Id", cCompanyID.Trim());
                        fnAddParam(cmdTran, "@Reserve_No", cRoomReserveNo);
                        // A missing reservation or a NULL Block_SNo converts to an empty string,
                        // which skips the block step.
                        cBSNo = Convert.ToString(cmdTran.ExecuteScalar());

                        string cNarr = "Cancelled by SiteMinder";
                        if (cBSNo != "" && cMode.Trim() == "C")
                        {
                            // Removes every 'G' position row tied to the block, then marks the
                            // block status 9 for this reservation.
                            sqlComm = "Delete from FO_ROOM_POS where COMPANY_ID = @Company_Id AND status_Ind='G' AND Reg_Block_NO=@Reg_Block_No";
                            cmdTran.CommandText = sqlComm;
                            cmdTran.Parameters.Clear();
                            fnAddParam(cmdTran, "@Company_Id", cCompanyID.Trim());
                            fnAddParam(cmdTran, "@Reg_Block_No", Convert.ToInt32(cBSNo));
                            cmdTran.ExecuteNonQuery();
                            sqlComm = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@Narration WHERE COMPANY_ID=@Company_Id AND Reserve_No=@Reserve_No AND BLOCK_SNO=@Block_SNo";
                            cmdTran.CommandText = sqlComm;
                            cmdTran.Parameters.Clear();
                            fnAddParam(cmdTran, "@Narration", cNarr);
                            fnAddParam(cmdTran, "@Company_Id", crCompanyID.Trim());
                            fnAddParam(cmdTran, "@Reserve_No", cRoomReserveNo);
                            fnAddParam(cmdTran, "@Block_SNo", Convert.ToInt32(cBSNo));
                            cmdTran.ExecuteNonQuery();
                        }
                    }
                    return true;
            }
            catch (Exception errHandler)
            {
                // Logging is best effort: a failure inside it is discarded, so the original error
                // still reaches the throw below.
                try
                {
                    ClsDataBaseLog objClsDataBaseLog;
                    objClsDataBaseLog = new ClsDataBaseLog();
                    objClsDataBaseLog.fnCreateLogtoDB(errHandler.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception ex)
                {
                }
                // The rethrow is a plain Exception whose message carries the original message and
                // stack trace, so callers cannot catch it by the original exception type.
                throw new Exception(errHandler.Message + errHandler.StackTrace);
            }
        }



        /// <summary>
        /// Writes one FO_ROOM_POS row per day from the later of cFromDt and the business date
        /// through cToDt. In/out markers, times and serial numbers are worked out per day, and the
        /// rows are batched into multi-statement inserts. It returns false only when no business
        /// date is found; errors are logged and rethrown.
        /// </summary>
        private bool fnRoomPosCreate(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, Int32 cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cSrNo, string cWLInd, SqlCommand cmdTran)
        {
            Boolean returnValue = false;

            DateTime cPassDt, cSysDate;
            string cStatusIND = string.Empty;
            string cStartTime = string.Empty;
            string cEndTime = string.Empty;
            string cInOut = string.Empty;
            Int16 cTRNType = 0;
            string cStartTM = string.Empty;
            string cEndTM = string.Empty;

            string cSrnoS = "";
            Int16 cSrno = 0;
            string cWInd = string.Empty;
            string sqlComm;
            try
            {
                // CUR_DT is read as dd/mm/yyyy text (style 103) and parsed by csDate.wFormatDate.
                // A missing FO_CONTROL row gives an empty string, and the method returns false
                // without writing.
                sqlComm = "SELECT CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID = @Company_Id";

                cmdTran.CommandText = sqlComm;
                cmdTran.Parameters.Clear();
                fnAddParam(cmdTran, "@Company_Id", cCompanyID.Trim());
                string strCurDt = Convert.ToString(cmdTran.ExecuteScalar());
                if (strCurDt != "")
                    cSysDate = csDate.wFormatDate(strCurDt);
                else
                    return false;

                TimeSpan tBtwSysDate = cFromDt - cSysDate;

                // Days before the business date are not written, because the first day is cFromDt
                // only when it is later. Example: business date the 10th, cFromDt the 8th and
                // cToDt the 12th give rows for the 10th, 11th and 12th.
                if (Convert.ToInt32(tBtwSysDate.TotalDays) > 0)
                    cPassDt = cFromDt;
                else
                    cPassDt = cSysDate;

                TimeSpan tBtw = cToDt - cPassDt;

                int i = Convert.ToInt32(tBtw.TotalDays.ToString().Replace('-', ' '));

                string wSql3 = "";
                int xWCntr = 0;
                int k=0;
                // A second command on the same connection and transaction collects the inserts, so
                // cmdTran stays free for the Sr_No lookup and the fnGetTime calls made between
                // them.
                SqlCommand cmdIns = new SqlCommand();
                cmdIns.Connection = cmdTran.Connection;
                cmdIns.Transaction = cmdTran.Transaction;
                cmdIns.CommandTimeout = cmdTran.CommandTimeout;
                do
                {
                    // A day other than cFromDt starts at 00:00 and a day other than cToDt ends at
                    // 23:59; only the boundary days use the passed times. Dates are compared by
                    // their ToString text.
                    if ((cFromDt.ToString().Trim() != cPassDt.ToString().Trim()))
                        cStartTM = "00:00";
                    else
                        cStartTM = cStartTm.Trim();

                    if ((cToDt.ToString().Trim() != cPassDt.ToString().Trim()))
                        cEndTM = "23:59";
                    else
                        cEndTM = cEndTm.Trim();

                    if (cTrnInd.Trim() != "")
                        cTRNType = Convert.ToInt16(cTrnInd);
                    else
                        cTRNType = 1;

                    // Status "A" marks a one-day stay "B", its first day "I" and its last day "O";
                    // status "B" marks only the last day "O". Every other day or status gets a
                    // single space. An "A" stay whose first day is before the business date gets
                    // no "I" row, since that day is never written.
                    switch (cStatus.ToUpper().Trim())
                    {
                        case "A":
                            if (cFromDt == cToDt)
                                cInOut = "B";
                            else
                            {
                                if (cPassDt == cFromDt)
                                    cInOut = "I";
                                else if (cPassDt == cToDt)
                                    cInOut = "O";
                                else
                                    cInOut = " ";
                            }
                            break;
                        case "B":
                            if (cPassDt == cToDt)
                                cInOut = "O";
                            else
                                cInOut = " ";
                            break;
                        default:
                            cInOut = " ";
                            break;
                    }

                    // Colons become dots, so "14:30" is stored as "14.30". A blank boundary time
                    // falls back to fnGetTime(cmdTran).
                    if (cStartTM.Trim() != "")
                        cStartTime = cStartTM.Replace(":", ".");
                    else
                        cStartTime = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    if (cEndTM.Trim() != "")
                        cEndTime = cEndTM.Replace(":", ".");
                    else
                        cEndTime = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    // Indicator "2" takes the given cSrNo. Indicator "4" takes one above the
                    // largest existing Sr_No for that day, room type, status, reservation and
                    // indicator, or 1 when none exist; for example, an existing maximum of 2 gives
                    // 3. Any other indicator uses 0.
                    if (cTrnInd.Trim() == "2")
                    {
                        cSrnoS = cSrNo.ToString();
                    }
                    else if (cTrnInd.Trim() == "4")
                    {
                        sqlComm = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = @Company_Id And Status_Dt = @Status_Dt And Room_Ty_Id = @Room_Ty_Id And Status_Ind = @Status_Ind And Room_Reserve_No = @Room_Reserve_No And Trn_Ind = @Trn_Ind";
                        cmdTran.CommandText = sqlComm;
                        cmdTran.Parameters.Clear();
                        fnAddParam(cmdTran, "@Company_Id", crCompanyID);
                        fnAddParam(cmdTran, "@Status_Dt", csDate.wFormatDate(cPassDt, csDate.wDateFormat.MMDDYYYY));
                        fnAddParam(cmdTran, "@Room_Ty_Id", cRoomType.Trim());
                        fnAddParam(cmdTran, "@Status_Ind", cStatus.Trim());
                        fnAddParam(cmdTran, "@Room_Reserve_No", cRoomReserveNo.Trim());
                        fnAddParam(cmdTran, "@Trn_Ind", Convert.ToInt16(cTrnInd));
                        cSrnoS = Convert.ToString(cmdTran.ExecuteScalar());
                        if (cSrnoS.Trim() == "")
                            cSrnoS = "0";
                        cSrnoS = Convert.ToString(Convert.ToInt16(cSrnoS) + 1);
                    }
                    else
                    {
                        cSrnoS = "0";
                    }

                    if (cSrnoS.Trim() != "")
                        cSrno = Convert.ToInt16(cSrnoS);
                    else
                        cSrno = 0;

                    // A blank cWLInd becomes the "NULL" marker, which is bound below as DBNull so
                    // that W_IND is stored as SQL NULL rather than as text.
                    if (cWLInd.Trim() != "")
                        cWInd = cWLInd.ToString();
                    else
                        cWInd = "NULL";
                    // Each day's parameters get a prefix from the day index k, which is never
                    // reset, so names such as "@p3_5" for day 3's ROOMS stay unique within a
                    // batch.
                    string p = "@p" + k.ToString() + "_";
                    wSql3 += "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, ROOM_RESERVE_NO, ROOMS, TRN_IND, IN_OUT_IND, REG_BLOCK_NO, START_TM, END_TM, SR_NO, W_IND) VALUES (" +
                             p + "0, " + p + "1, " + p + "2, " + p + "3, " + p + "4, " + p + "5, " + p + "6, " + p + "7, " + p + "8, " + p + "9, " + p + "10, " + p + "11, " + p + "12);";
                    fnAddParam(cmdIns, p + "0", cCompanyID);
                    fnAddParam(cmdIns, p + "1", csDate.wFormatDate(cPassDt, csDate.wDateFormat.MMDDYYYY));
                    fnAddParam(cmdIns, p + "2", cRoomType.Trim());
                    fnAddParam(cmdIns, p + "3", cStatus.Trim());
                    fnAddParam(cmdIns, p + "4", cRoomReserveNo.Trim());
                    fnAddParam(cmdIns, p + "5", cRooms);
                    fnAddParam(cmdIns, p + "6", cTRNType);
                    fnAddParam(cmdIns, p + "7", cInOut);
                    fnAddParam(cmdIns, p + "8", cRegBlockNo);
                    fnAddParam(cmdIns, p + "9", cStartTime);
                    fnAddParam(cmdIns, p + "10", cEndTime);
                    fnAddParam(cmdIns, p + "11", cSrno);
                    if (cWInd == "NULL")
                        cmdIns.Parameters.AddWithValue(p + "12", DBNull.Value);
                    else
                        fnAddParam(cmdIns, p + "12", cWInd);

                    // A batch is sent when the counter reaches 100 or on the last day, when k
                    // equals the whole-day span. The counter is incremented after this test and
                    // reset on a flush, so the first batch holds 101 inserts (days 0 to 100) and
                    // later ones hold 100. Example: a 2-day span (three rows) sends all three
                    // inserts in one command at k = 2.
                    if (xWCntr == 100 || tBtw.TotalDays == k)
                    {
                        if (wSql3 != "")
                        {
                            cmdIns.CommandText = wSql3;
                            cmdIns.ExecuteNonQuery();
                        }
                        // Parameters are cleared only after a flush, since the pending batch still
                        // needs them.
                        cmdIns.Parameters.Clear();
                        xWCntr = 0;
                        wSql3 = "";
                    }

                    cPassDt = cPassDt.AddDays(1);
                    xWCntr = xWCntr + 1;
                    k++;
                } while (k <= tBtw.TotalDays);

                returnValue = true;
            }
            catch (Exception errHandler)
            {
                // The error details, namely message, inner exception, source, stack trace and
                // target, are stored in LogErr joined with "<br>" before the database log is
                // attempted.
                LogErr = errHandler.Message + "<br>" + errHandler.InnerException + "<br>" + errHandler.Source + "<br>" + errHandler.StackTrace + "<br>" + errHandler.TargetSite;
                try
                {
                    ClsDataBaseLog objClsDataBaseLog;
                    objClsDataBaseLog = new ClsDataBaseLog();
                    objClsDataBaseLog.fnCreateLogtoDB(errHandler.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception ex)
                {
                }
                throw new Exception(errHandler.Message + errHandler.StackTrace);
            }
            return returnValue;
        }


        #endregion
    }
}
