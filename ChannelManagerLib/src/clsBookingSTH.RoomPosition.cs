/*
 * Keeps day-by-day room position and room block position rows for a booking, running every
 * statement on one SqlCommand that the caller passes in. fnRoomPosCreate writes one FO_ROOM_POS
 * row per day from the later of the requested start and the FO_CONTROL current date. fnRoomPosLog
 * walks a similar range, compares TOT_ROOMS with the rooms counted in FO_ROOM_POS, and writes a
 * log row for any day that goes negative. fnChkBlkPos reads block allotments for a main room type
 * and an optional second type into a per-date table and splits the requested count into FIX_RMS
 * and FLX_RMS; fnRoomBlockPosCreate then reads that table to insert negative FO_RM_BLK_POS rows.
 * The methods share cmdTran by clearing its parameters around each statement, and they rely on
 * class fields such as crCompanyID, wsResty and wsFlxiRmTy.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using EncryptDecypt;
using CommonFunction;
using System.Xml.Serialization;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        /// <summary>
        /// Adds a named parameter and sends an empty string in place of a null value; every query
        /// here goes through this helper, and the collection is cleared around each statement
        /// because cmdTran is reused.
        /// </summary>
        private static void fnAddSqlParam(SqlCommand cmdTran, string strName, object objValue)
        {
            cmdTran.Parameters.AddWithValue(strName, objValue ?? "");
        }

        /// <summary>
        /// Writes one FO_ROOM_POS row per day, from the later of cFromDt and the FO_CONTROL current
        /// date through cToDt inclusive. It returns false only when no current date is found and
        /// true once every row is written. Rows are gathered as SQL text through
        /// clsCommonData.Insert_DataBulk and run in batches on cmdTran, and any failure is logged
        /// and rethrown.
        /// </summary>
        private bool fnRoomPosCreate(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, Int32 cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cSrNo, string cWLInd, SqlCommand cmdTran)
        {
            bool fnRoomPosCreate = false;
            DateTime dt, cFdate, cTdate;
            string strstartTime = string.Empty, strEndTime = string.Empty;
            string wsIoInd = string.Empty;
            Int16 wsTrnInd = 0;
            string strCurDate = "", wsSrNo = "";
            Int16 wsSrCount = 0;
            string wsStartTime = "", wsEndTime = "", wsWLInd = "";

            try
            {
                // Style 103 returns the current business date as dd/mm/yyyy text, which is turned
                // back into a DateTime below. Convert.ToString of a missing scalar gives an empty
                // string, so a company with no FO_CONTROL row ends the method with false before
                // anything is written.
                strCurDate = "SELECT CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID = @COMPANY_ID";
                cmdTran.CommandText = strCurDate;
                cmdTran.Parameters.Clear();
                fnAddSqlParam(cmdTran, "@COMPANY_ID", cCompanyID.Trim());
                string wsCurDt = Convert.ToString(cmdTran.ExecuteScalar());
                cmdTran.Parameters.Clear();

                if (wsCurDt != "")
                {
                    cFdate = wsInit.csDate.wFormatDate(wsCurDt);
                }
                else
                {
                    return false;
                }

                // The start day is the later of cFromDt and the current date. TotalDays is rounded
                // by Convert.ToInt32, so cFromDt has to be more than half a day ahead to win.
                // Example: current date 10 and cFromDt 12 give 2, so the start is 12; cFromDt 8
                // gives -2, so the start stays on 10.
                TimeSpan ts1 = cFromDt - cFdate;
                if (Convert.ToInt32(ts1.TotalDays) > 0)
                {
                    cFdate = cFromDt;
                }
                else
                {
                    cFdate = cFdate;
                }

                // wTmSpn sets the loop length. The do-while runs j from 0 to TotalDays inclusive,
                // so a start of 12 and a cToDt of 14 give three rows (12, 13 and 14). A cToDt
                // before the start still gives one row, because the body runs before the test.
                TimeSpan wTmSpn = cToDt - cFdate;

                Int32 wsDaysDiff = Convert.ToInt32(wTmSpn.TotalDays.ToString().Replace('-', ' '));

                // sbSql holds the SQL text that has not run yet, i counts rows in the pending
                // batch and j counts days.
                string sbSql = "";
                int i = 0;
                System.Collections.Hashtable htB = null;
                int j = 0;
                do
                {
                    // Only the cFromDt day keeps cStartTm and only the cToDt day keeps cEndTm;
                    // other days get the full 00:00 to 23:59 span. Dates are compared as text.
                    // When the start was moved up to the current date, the first row written gets
                    // 00:00.
                    if (cFromDt.ToString().Trim() != cFdate.ToString().Trim())
                        strstartTime = "00:00";
                    else
                        strstartTime = cStartTm.Trim();
                    if (cToDt.ToString().Trim() != cFdate.ToString().Trim())
                        strEndTime = "23:59";
                    else
                        strEndTime = cEndTm.Trim();
                    // An empty cTrnInd is stored as 1; any other value must parse as Int16, or the
                    // conversion throws into the catch.
                    if (cTrnInd.Trim() != "")
                        wsTrnInd = Convert.ToInt16(cTrnInd);
                    else
                        wsTrnInd = 1;

                    switch (cStatus.ToUpper().Trim())
                    {
                        case "A":
                            if (cFromDt == cToDt)
                                wsIoInd = "B";
                            else
                                if (cFdate == cFromDt)
                                wsIoInd = "I";
                            else
                                if (cFdate == cToDt)
                                wsIoInd = "O";
                            else
                                wsIoInd = " ";
                            break;
                        case "B":
                            if (cFdate == cToDt)
                                wsIoInd = "O";
                            else
                                wsIoInd = " ";
                            break;
                        default:
                            wsIoInd = " ";
                            break;
                    }
                    // Times are stored with dots in place of colons, so 14:30 becomes 14.30. The
                    // fnGetTime fallback on the same command is used only when the supplied start
                    // or end time is blank on its own day.
                    if (strstartTime.Trim() != "")
                        wsStartTime = strstartTime.Replace(":", ".");
                    else
                        wsStartTime = fnGetTime(cmdTran).ToString().Replace(":", ".");
                    if (strEndTime.Trim() != "")
                        wsEndTime = strEndTime.Replace(":", ".");
                    else
                        wsEndTime = fnGetTime(cmdTran).ToString().Replace(":", ".");
                    // SR_NO depends on the trn ind. Trn ind 2 takes cSrNo as given. Trn ind 4
                    // takes one more than the highest SR_NO already stored for the crCompanyID
                    // company, date, room type, status, reservation and trn ind. Any other value
                    // uses 0. Example: a stored maximum of 3 gives 4; no rows give an empty
                    // scalar, which is treated as 0 and so gives 1.
                    if (cTrnInd.Trim() == "2")
                    {
                        wsSrNo = cSrNo.ToString();
                    }
                    else
                        if (cTrnInd.Trim() == "4")
                    {
                        // The day goes into the query as formatted SQL date text, while the other
                        // filters are sent as parameters.
                        strCurDate = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = @COMPANY_ID And Status_Dt = '" +
                                wsInit.csDate.wFormatDate(cFdate, wsInit.csDate.wDateFormat.SQLFormat) + "' And Room_Ty_Id = @ROOM_TY_ID" +
                                " And Status_Ind = @STATUS_IND And Room_Reserve_No = @ROOM_RESERVE_NO" +
                                " And Trn_Ind = " + Convert.ToInt16(cTrnInd);
                        cmdTran.CommandText = strCurDate;
                        cmdTran.Parameters.Clear();
                        fnAddSqlParam(cmdTran, "@COMPANY_ID", crCompanyID);
                        fnAddSqlParam(cmdTran, "@ROOM_TY_ID", cRoomType.Trim());
                        fnAddSqlParam(cmdTran, "@STATUS_IND", cStatus.Trim());
                        fnAddSqlParam(cmdTran, "@ROOM_RESERVE_NO", cRoomReserveNo.Trim());
                        wsSrNo = Convert.ToString(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                        if (wsSrNo.Trim() == "")
                            wsSrNo = "0";
                        wsSrNo = Convert.ToString(Convert.ToInt16(wsSrNo) + 1);
                    }
                    else
                    {
                        wsSrNo = "0";
                    }

                    // A blank cSrNo under trn ind 2 gives 0, and a non-numeric one makes
                    // Convert.ToInt16 throw.
                    if (wsSrNo.Trim() != "")
                        wsSrCount = Convert.ToInt16(wsSrNo);
                    else
                        wsSrCount = 0;

                    // A blank cWLInd is passed on as the text NULL, not as an empty string.
                    if (cWLInd.Trim() != "")
                        wsWLInd = cWLInd.ToString();
                    else
                        wsWLInd = "NULL";

                    // A new Hashtable each day maps FO_ROOM_POS columns, some keyed with a #
                    // prefix, to this day's values. Only STATUS_DT, the times, IN_OUT_IND and
                    // SR_NO can change from day to day.
                    htB = new System.Collections.Hashtable();
                    htB.Add("COMPANY_ID", cCompanyID);
                    htB.Add("STATUS_DT", wsInit.csDate.wFormatDate(cFdate, wsInit.csDate.wDateFormat.SQLFormat));
                    htB.Add("ROOM_TY_ID", cRoomType.Trim());
                    htB.Add("STATUS_IND", cStatus.Trim());
                    htB.Add("ROOM_RESERVE_NO", cRoomReserveNo.Trim());
                    htB.Add("#ROOMS", cRooms.ToString().Trim());
                    htB.Add("#TRN_IND", wsTrnInd);
                    htB.Add("IN_OUT_IND", wsIoInd);
                    htB.Add("#REG_BLOCK_NO", cRegBlockNo.ToString().Trim());
                    htB.Add("#START_TM", wsStartTime);
                    htB.Add("#END_TM", wsEndTime);
                    htB.Add("SR_NO", wsSrCount);
                    htB.Add("#W_IND", wsWLInd);

                    // The returned SQL text is kept in sbSql and passed back on the next call, so
                    // statements build up until a flush clears it.
                    sbSql = clsCommonData.Insert_DataBulk("FO_ROOM_POS", htB, sbSql);
                    // Flushes when i reaches 100 or on the final day. Because i is reset to 0 and
                    // then incremented, the first batch holds 101 rows (j from 0 to 100) and later
                    // batches hold 100. A three-day range goes out as one batch when j is 2.
                    if (i == 100 || wTmSpn.TotalDays == j)
                    {
                        string strSql = "";
                        strSql = sbSql + ";";
                        if (strSql != "")
                        {
                            cmdTran.CommandText = strSql;
                            cmdTran.ExecuteNonQuery();
                        }
                        i = 0;
                        sbSql = "";
                    }
                    // Moving cFdate to the next day also changes the time and IN_OUT_IND choices
                    // on the next pass.
                    cFdate = cFdate.AddDays(1);
                    i++;
                    j++;
                } while (j <= wTmSpn.TotalDays);
                return true;
            }
            catch (Exception ex)
            {
                // LogErr joins the message, inner exception, source, stack trace and target site
                // with <br>. The database log write is tried separately and its own failure is
                // ignored, so the original error is still rethrown. Callers receive a plain
                // Exception with the message and stack trace text, not the original exception
                // type.
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog clsdatalog = new ClsDataBaseLog();
                    clsdatalog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception e)
                {
                }
                throw new Exception(ex.Message + ex.StackTrace);

            }
        }

        /// <summary>
        /// Checks each day, from the later of cFromDt and the current date up to but not including
        /// cToDt, whether the rooms counted in FO_ROOM_POS exceed TOT_ROOMS for cRoomType, and
        /// writes an AAMST0M888 row for each such day. The check runs only when T17_IND is 1. It
        /// returns false when no current date is found or when log type 010 hits a short day, and
        /// true otherwise.
        /// </summary>
        private bool fnRoomPosLog(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, Int32 cRegBlockNo, Int32 cResSts, string strLogTy, SqlCommand cmdTran, GreenwichMeanTime objGlobTime)
        {
            try
            {
                DateTime dt, cDt;
                SqlDataAdapter ad = new SqlDataAdapter();
                DataSet ds = new DataSet();
                string strRMBFag = "", strRBFag = "", strCurDt = "", strSql = "", strTym = "", strGMTTym = "", gmtkey = "";
                Int32 intRMs = 0, intBkRms = 0;

                // The GMT time text is worked out once and placed straight into the log INSERT as
                // the LOG_TM value, so it must already be valid SQL expression text.
                strTym = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
                strGMTTym = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.hhmm, strTym, ref gmtkey);

                // One read supplies both flags and the current date. ISNULL turns missing flags
                // into 0, and no row or an empty date returns false.
                string strCurDate = "SELECT ISNULL(T17_IND,0) AS T17_IND,ISNULL(N6_IND,0) AS N6_IND, CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID=@COMPANY_ID";
                cmdTran.CommandText = strCurDate;
                cmdTran.Parameters.Clear();
                fnAddSqlParam(cmdTran, "@COMPANY_ID", crCompanyID);
                ad = new SqlDataAdapter(cmdTran);
                ad.Fill(ds);
                cmdTran.Parameters.Clear();
                if (ds.Tables[0].Rows.Count != 0)
                {
                    strRMBFag = ds.Tables[0].Rows[0]["T17_IND"].ToString();
                    strRBFag = ds.Tables[0].Rows[0]["N6_IND"].ToString();
                    strCurDt = ds.Tables[0].Rows[0]["CUR_DT"].ToString();
                }

                if (strCurDt != "")
                {
                    cDt = wsInit.csDate.wFormatDate(strCurDt);
                }
                else
                {
                    return false;
                }

                // Same later-of rule as in fnRoomPosCreate: cFromDt must be more than half a day
                // past the current date to be used.
                TimeSpan ts1 = cFromDt - cDt;
                if (Convert.ToInt32(ts1.TotalDays) > 0)
                {
                    dt = cFromDt;
                }
                else
                {
                    dt = cDt;
                }

                // Unlike fnRoomPosCreate, the loop below stops before j reaches TotalDays, so the
                // cToDt day is not checked: a start of 12 and a cToDt of 14 checks 12 and 13. A
                // range of zero days or less still checks the start day once.
                TimeSpan wTmSpn = cToDt - dt;

                Int32 wsDaysDiff = Convert.ToInt32(wTmSpn.TotalDays.ToString().Replace('-', ' '));
                int j = 0;
                // When T17_IND is anything other than 1, nothing is checked and the method returns
                // true.
                if (strRMBFag == "1")
                {
                    do
                    {
                        // Capacity is read again each day for the room type; a missing row or a
                        // null value gives 0.
                        strCurDt = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID";
                        cmdTran.CommandText = strCurDt;
                        cmdTran.Parameters.Clear();
                        fnAddSqlParam(cmdTran, "@COMPANY_ID", crCompanyID);
                        fnAddSqlParam(cmdTran, "@ROOM_TY_ID", cRoomType);
                        intRMs = Convert.ToInt32(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();

                        strCurDt = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID AND STATUS_DT='"
                         + wsInit.csDate.wFormatDate(dt, wsInit.csDate.wDateFormat.SQLFormat) + "'";

                        if (strRBFag == "1")
                            strCurDt += " AND (STATUS_IND IN ('A','M','B','V') OR (STATUS_IND='R' AND A_IND=1))";
                        else
                            strCurDt += " AND STATUS_IND IN ('A','M','B','R','V')";

                        strCurDt += " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                        cmdTran.CommandText = strCurDt;
                        cmdTran.Parameters.Clear();
                        fnAddSqlParam(cmdTran, "@COMPANY_ID", crCompanyID);
                        fnAddSqlParam(cmdTran, "@ROOM_TY_ID", cRoomType);
                        intBkRms = Convert.ToInt32(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();

                        // A negative difference marks an oversold day; for example, TOT_ROOMS 10
                        // with 12 counted gives -2. The narrative joins wsReqTy, wsResty, cFromDt,
                        // cToDt, the checked day, cRoomType, cStatus, cRegBlockNo, cRoomReserveNo,
                        // cRooms and cResSts with commas.
                        if ((intRMs - intBkRms) < 0)
                        {
                            string wsSysLogTime = "";
                            wsSysLogTime = wsReqTy + "," + wsResty.Trim() + "," + wsInit.csDate.wFormatDate(cFromDt, wsInit.csDate.wDateFormat.DbaseDateFormat) + "," +
                                wsInit.csDate.wFormatDate(cToDt, wsInit.csDate.wDateFormat.DbaseDateFormat) + "," + wsInit.csDate.wFormatDate(dt, wsInit.csDate.wDateFormat.DbaseDateFormat) + "," +
                                cRoomType + "," + cStatus + "," + cRegBlockNo + "," + cRoomReserveNo + "," + cRooms + "," + cResSts;

                            strCurDt = "Insert into AAMST0M888(COMPANY_ID,LOG_TY,LOG_TM,LOG_NAR,C_BY) VALUES(@COMPANY_ID,@LOG_TY," +
                            strGMTTym + ",@LOG_NAR,@C_BY)";

                            cmdTran.CommandText = strCurDt;
                            cmdTran.Parameters.Clear();
                            fnAddSqlParam(cmdTran, "@COMPANY_ID", cCompanyID);
                            fnAddSqlParam(cmdTran, "@LOG_TY", strLogTy);
                            fnAddSqlParam(cmdTran, "@LOG_NAR", wsSysLogTime.Trim());
                            fnAddSqlParam(cmdTran, "@C_BY", CRSUserID.Trim());
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();

                            // Log type 010 writes its log row for the first oversold day and then
                            // stops with false. Any other log type logs every oversold day, and
                            // the method still returns true.
                            if (strLogTy == "010")
                                return false;
                        }

                        dt = dt.AddDays(1);
                        j++;

                    } while (j < wTmSpn.TotalDays);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Same logging and rethrow as in fnRoomPosCreate.
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog clsdatalog = new ClsDataBaseLog();
                    clsdatalog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception e)
                {
                }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a per-date table of block rooms for block VBLKNO, first for rmTy and then for
        /// flxRmTy when that is not empty. Sums for the first type go into FIX_RMS, and sums for
        /// the second are merged into FLX_RMS. When the block cannot cover the request and
        /// vUsrBlkPrv is 0, the method throws; otherwise it carries on. A last pass rewrites
        /// FIX_RMS and FLX_RMS on each row against wsRms, with the rule chosen by ovrBlkNg, and
        /// fnRoomBlockPosCreate then looks rows up by STS_DT.
        /// </summary>
        private DataTable fnChkBlkPos(string strCompID, Int32 wsReqTy, string strTravPmsId, long VBLKNO, string rmTy, string wsAdt, string depDt, string flxRmTy, int vUsrBlkPrv, int wsRms, int ovrBlkNg, SqlCommand cmdTran)
        {
            // Every column is a string, and STS_DT holds the style 101 (mm/dd/yyyy) Status_Dt
            // text, so filters and comparisons on this table work on text.
            DataTable dtAns = new DataTable();
            dtAns.Columns.Add("RM_TY");
            dtAns.Columns.Add("STS_DT");
            dtAns.Columns.Add("FIX_RMS");
            dtAns.Columns.Add("FLX_RMS");
            dtAns.Columns.Add("BLK_TY");

            string fblkTy = "", strSql = "";
            int i;
            // i is 0 for the main room type and 1 for flxRmTy. It also decides below whether the
            // sums create new rows or merge into existing ones.
            for (i = 0; i < (flxRmTy != "" ? 2 : 1); i++)
            {
                string strRmty = "";
                if (i == 0)
                    strRmty = rmTy;
                else
                    strRmty = flxRmTy;

                // Finds Fo_Rm_Blk entries with Status_Ind 1 for this block, agent and room type,
                // limited to Blk_Type 1 to 4, whose Fr_Dt to To_Dt period holds both the arrival
                // and departure dates.
                strSql = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk " +
                                " Where  Company_Id   = @COMPANY_ID " +
                                "And Room_Ty_Id   = @ROOM_TY_ID And Trv_Agent_Id = @TRV_AGENT_ID " +
                                " And Status_Ind   = 1 " +
                                " And Rm_Blk_No   = " + VBLKNO + " And (@FR_DT" +
                                ">= Fr_Dt And @TO_DT" +
                                " <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                cmdTran.CommandText = strSql;
                cmdTran.Parameters.Clear();
                fnAddSqlParam(cmdTran, "@COMPANY_ID", crCompanyID);
                fnAddSqlParam(cmdTran, "@ROOM_TY_ID", strRmty);
                fnAddSqlParam(cmdTran, "@TRV_AGENT_ID", strTravPmsId);
                fnAddSqlParam(cmdTran, "@FR_DT", wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.SQLFormat));
                fnAddSqlParam(cmdTran, "@TO_DT", wsInit.csDate.wFormatDate(depDt, wsInit.csDate.wDateFormat.SQLFormat));
                DataTable dtBkpos = new DataTable();
                // The reader is loaded into a DataTable before the command text is changed for the
                // next statement.
                SqlDataReader reader = cmdTran.ExecuteReader();
                dtBkpos.Load(reader);
                cmdTran.Parameters.Clear();

                // Fallback when no Fo_Rm_Blk entry matches: take one FO_RM_BLK_POS row for the
                // block and type that has a negative ROOM within the date range, reported as
                // Blk_Type 1 with an empty rate type. Negative ROOM rows are what
                // fnRoomBlockPosCreate inserts.
                if (dtBkpos.Rows.Count == 0)
                {
                    strSql = "SELECT TOP 1 RM_BLK_NO, ROOM_TY_ID,'' as Rate_Ty_Id, 1 AS blk_type  FROM FO_RM_BLK_POS WHERE COMPANY_ID=@COMPANY_ID And Room_Ty_Id   = @ROOM_TY_ID And   Rm_Blk_No   = " + VBLKNO + " And STATUS_DT BETWEEN " +
                        "@FR_DT AND @TO_DT AND ROOM<0 Order By Rm_Blk_No";
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.Clear();
                    fnAddSqlParam(cmdTran, "@COMPANY_ID", crCompanyID);
                    fnAddSqlParam(cmdTran, "@ROOM_TY_ID", strRmty);
                    fnAddSqlParam(cmdTran, "@FR_DT", wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.SQLFormat));
                    fnAddSqlParam(cmdTran, "@TO_DT", wsInit.csDate.wFormatDate(depDt, wsInit.csDate.wDateFormat.SQLFormat));
                    dtBkpos = new DataTable();

                    SqlDataReader reader1 = cmdTran.ExecuteReader();
                    dtBkpos.Load(reader1);
                    cmdTran.Parameters.Clear();
                    // Still nothing found: vUsrBlkPrv 0 throws. Any other value adds a placeholder
                    // row holding only RM_TY and BLK_TY 1. The flxRmTy pass can fill its blank
                    // STS_DT, and under either final rule its blank FIX_RMS becomes wsRms.
                    if (dtBkpos.Rows.Count == 0)
                    {
                        if (vUsrBlkPrv == 0)
                            throw new Exception("Block Rooms not available Fo_Rm_Blk");
                        else
                        {
                            fblkTy = "1";

                            DataRow ddr = dtAns.NewRow();
                            ddr["RM_TY"] = strRmty.Trim();
                            ddr["BLK_TY"] = fblkTy;
                            dtAns.Rows.Add(ddr);
                        }
                    }
                }

                // For each block entry found, sums FO_RM_BLK_POS rooms per date from arrival to
                // departure inclusive, leaving out Trn_Type 9.
                for (Int32 j = 0; j < dtBkpos.Rows.Count; j++)
                {
                    // fblkTy is the entry's Blk_Type, and it is stamped on the rows made for the
                    // main type.
                    fblkTy = dtBkpos.Rows[j]["Blk_Type"].ToString().Trim();

                    strSql = " Select Sum(Room) as Rooms,convert(varchar,Status_Dt,101) as 'Status_Dt', Room_Ty_Id " +
                            " From Fo_Rm_Blk_Pos " +
                            " Where  Company_Id     = @COMPANY_ID " +
                            " And Room_Ty_Id = @ROOM_TY_ID " +
                            " And Rm_Blk_No  = @RM_BLK_NO   And Trn_Type not in(9) " +
                            " And ( Status_Dt  >= @FR_DT " +
                            " And   Status_Dt  <= @TO_DT) ";
                    // When wsReqTy is 2 and wsResty is E, rows for reservation wsPmrno are left
                    // out, so the reservation's own rows do not count against it.
                    if (wsReqTy == 2 && wsResty == "E")
                        strSql += " And Res_No<>@RES_NO";
                    strSql += " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";

                    DataTable dtBkBlkPos = new DataTable();
                    cmdTran.CommandText = strSql;
                    cmdTran.Parameters.Clear();
                    fnAddSqlParam(cmdTran, "@COMPANY_ID", crCompanyID);
                    fnAddSqlParam(cmdTran, "@ROOM_TY_ID", dtBkpos.Rows[j]["Room_Ty_Id"].ToString().Trim());
                    fnAddSqlParam(cmdTran, "@RM_BLK_NO", dtBkpos.Rows[j]["Rm_Blk_No"].ToString().Trim());
                    fnAddSqlParam(cmdTran, "@FR_DT", wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.SQLFormat));
                    fnAddSqlParam(cmdTran, "@TO_DT", wsInit.csDate.wFormatDate(depDt, wsInit.csDate.wDateFormat.SQLFormat));
                    if (wsReqTy == 2 && wsResty == "E")
                        fnAddSqlParam(cmdTran, "@RES_NO", wsPmrno);
                    reader = cmdTran.ExecuteReader();
                    dtBkBlkPos.Load(reader);
                    cmdTran.Parameters.Clear();
                    // An entry with no dates at all throws when vUsrBlkPrv is 0; otherwise it adds
                    // nothing.
                    if (dtBkBlkPos.Rows.Count == 0)
                    {
                        if (vUsrBlkPrv == 0)
                            throw new Exception("Block Rooms not available");
                    }

                    for (Int32 k = 0; k < dtBkBlkPos.Rows.Count; k++)
                    {
                        bool isDtExist = false;
                        DataRow dr = dtAns.NewRow();
                        // Main type: each date gets a new row with RM_TY, BLK_TY, STS_DT and the
                        // sum as FIX_RMS, which is added at the end of the iteration.
                        if (i == 0)
                        {
                            dr["RM_TY"] = dtBkpos.Rows[j]["Room_Ty_Id"].ToString().Trim();
                            dr["BLK_TY"] = fblkTy;
                            dr["STS_DT"] = dtBkBlkPos.Rows[k]["Status_Dt"].ToString();
                            dr["FIX_RMS"] = dtBkBlkPos.Rows[k]["Rooms"].ToString();
                        }
                        else
                        {
                            // Second type: a non-empty sum is merged into FLX_RMS, and only sums
                            // above 0 are written. While dtAns has fewer rows than the second type
                            // has dates, dates already present are updated in place. Missing dates
                            // get a new row, with isDtExist set to true, holding STS_DT and
                            // FLX_RMS but no RM_TY.
                            if (dtBkBlkPos.Rows[k]["Rooms"].ToString().Trim() != "")
                            {
                                object[] objarrAns;
                                if (dtAns.Rows.Count < dtBkBlkPos.Rows.Count)
                                {
                                    if (k == 0)
                                    {
                                        // On the first date, a match or a blank STS_DT in the
                                        // first row (the placeholder) sends every row through the
                                        // loop below. Rows with a matching date take FLX_RMS, and
                                        // rows with a blank date are given this date.
                                        if (dtAns.Rows.Count > 0)
                                        {
                                            // Select matches on the exact STS_DT text, so both
                                            // sides must be in the same style 101 form.
                                            objarrAns = dtAns.Select("STS_DT='" + dtBkBlkPos.Rows[k]["Status_Dt"].ToString().Trim() + "'");
                                            if (objarrAns.Length > 0 || dtAns.Rows[k]["STS_DT"].ToString().Trim() == "")
                                            {
                                                for (int f = 0; f < dtAns.Rows.Count; f++)
                                                {
                                                    if (dtAns.Rows[f]["STS_DT"].ToString().Trim() == dtBkBlkPos.Rows[k]["Status_Dt"].ToString().Trim())
                                                    {
                                                        dtAns.Rows[f]["STS_DT"] = dtBkBlkPos.Rows[k]["Status_Dt"].ToString();
                                                        if (Convert.ToInt32(dtBkBlkPos.Rows[k]["Rooms"].ToString().Trim()) > 0)
                                                            dtAns.Rows[f]["FLX_RMS"] = dtBkBlkPos.Rows[k]["Rooms"].ToString();
                                                    }
                                                    else
                                                    if (dtAns.Rows[f]["STS_DT"].ToString().Trim() == "")
                                                    {
                                                        dtAns.Rows[f]["STS_DT"] = dtBkBlkPos.Rows[k]["Status_Dt"].ToString();
                                                        if (Convert.ToInt32(dtBkBlkPos.Rows[k]["Rooms"].ToString().Trim()) > 0)
                                                            dtAns.Rows[f]["FLX_RMS"] = dtBkBlkPos.Rows[k]["Rooms"].ToString();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                isDtExist = true;
                                                dr["STS_DT"] = dtBkBlkPos.Rows[k]["Status_Dt"].ToString();
                                                if (Convert.ToInt32(dtBkBlkPos.Rows[k]["Rooms"].ToString().Trim()) > 0)
                                                    dr["FLX_RMS"] = dtBkBlkPos.Rows[k]["Rooms"].ToString();
                                            }
                                        }
                                        else
                                        {
                                            isDtExist = true;
                                            dr["STS_DT"] = dtBkBlkPos.Rows[k]["Status_Dt"].ToString();
                                            if (Convert.ToInt32(dtBkBlkPos.Rows[k]["Rooms"].ToString().Trim()) > 0)
                                                dr["FLX_RMS"] = dtBkBlkPos.Rows[k]["Rooms"].ToString();
                                        }
                                    }
                                    else
                                    {
                                        objarrAns = dtAns.Select("STS_DT='" + dtBkBlkPos.Rows[k]["Status_Dt"].ToString().Trim() + "'");
                                        if (objarrAns.Length > 0)
                                        {
                                            for (int f = 0; f < dtAns.Rows.Count; f++)
                                            {
                                                if (dtAns.Rows[f]["STS_DT"].ToString().Trim() == dtBkBlkPos.Rows[k]["Status_Dt"].ToString().Trim())
                                                {
                                                    dtAns.Rows[f]["STS_DT"] = dtBkBlkPos.Rows[k]["Status_Dt"].ToString();
                                                    if (Convert.ToInt32(dtBkBlkPos.Rows[k]["Rooms"].ToString().Trim()) > 0)
                                                        dtAns.Rows[f]["FLX_RMS"] = dtBkBlkPos.Rows[k]["Rooms"].ToString();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            isDtExist = true;
                                            dr["STS_DT"] = dtBkBlkPos.Rows[k]["Status_Dt"].ToString();
                                            if (Convert.ToInt32(dtBkBlkPos.Rows[k]["Rooms"].ToString().Trim()) > 0)
                                                dr["FLX_RMS"] = dtBkBlkPos.Rows[k]["Rooms"].ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    // Once dtAns has at least as many rows as the second type has
                                    // dates, row k is updated by position whatever its STS_DT,
                                    // which relies on both lists being in the same date order.
                                    if (Convert.ToInt32(dtBkBlkPos.Rows[k]["Rooms"].ToString().Trim()) > 0)
                                        dtAns.Rows[k]["FLX_RMS"] = dtBkBlkPos.Rows[k]["Rooms"].ToString();
                                }
                            }
                        }

                        // Per-date shortfall check: a sum below wsRms, for example 2 blocked
                        // against 3 requested, throws when vUsrBlkPrv is 0. A wsRms of 0 skips the
                        // check.
                        if (dtBkBlkPos.Rows[k]["Rooms"].ToString() != "" && wsRms != 0)
                        {
                            if (Convert.ToInt32(dtBkBlkPos.Rows[k]["Rooms"].ToString()) < Convert.ToInt32(wsRms))
                            {
                                if (vUsrBlkPrv == 0)
                                    throw new Exception("Block Rooms not available");
                            }
                        }
                        // Second-type rows are added only when the date was missing and dtAns is
                        // still shorter than that type's result.
                        if (i == 0)
                            dtAns.Rows.Add(dr);
                        else
                        {
                            if (dtAns.Rows.Count < dtBkBlkPos.Rows.Count && isDtExist == true)
                                dtAns.Rows.Add(dr);
                        }
                    }
                }
            }

            // Rule for ovrBlkNg 1, applied per row, with blanks read as 0, FIX_RMS raised to at
            // least 0 and wsRms 5 in the examples. With fixed rooms present: fixed 3 and flexible
            // 1 give FIX 4 and FLX 1; fixed 7 gives FIX 5 and FLX 0; fixed 3 with flexible 4 or 0
            // gives FIX 3 and FLX 2. With no fixed rooms, FIX becomes 5; then flexible 2 gives FLX
            // 2 and FIX 3, and flexible 8 gives FLX 5 and FIX 0.
            if (ovrBlkNg == 1)
            {
                if (dtAns.Rows.Count != 0)
                {
                    foreach (DataRow dr in dtAns.Rows)
                    {

                        Int32 tmpFixRoom = 0, tmpFlxRoom = 0, tmpOtherFixRoom = 0;

                        if (dr["FIX_RMS"].ToString().Trim() != "")
                            tmpFixRoom = Convert.ToInt32(dr["FIX_RMS"]);
                        if (dr["FLX_RMS"].ToString().Trim() != "")
                            tmpFlxRoom = Convert.ToInt32(dr["FLX_RMS"]);
                        if (tmpFixRoom < 0)
                            tmpFixRoom = 0;
                        // tmpOtherFixRoom starts as the share of wsRms that the fixed count leaves
                        // uncovered. It is below wsRms exactly when tmpFixRoom is above 0.
                        tmpOtherFixRoom = wsRms - tmpFixRoom;

                        if (tmpOtherFixRoom < wsRms)
                        {
                            if ((tmpOtherFixRoom >= tmpFlxRoom) && tmpFlxRoom > 0)
                            {
                                tmpOtherFixRoom = wsRms - tmpFlxRoom;
                                dr["FLX_RMS"] = tmpFlxRoom;
                                dr["FIX_RMS"] = tmpOtherFixRoom;
                            }
                            else
                            {
                                if (tmpFixRoom < 0)
                                {
                                    tmpFixRoom = tmpFixRoom + tmpOtherFixRoom;
                                    dr["FIX_RMS"] = tmpFixRoom;
                                }
                                else
                                {
                                    if (tmpFixRoom >= wsRms)
                                    {
                                        dr["FLX_RMS"] = 0;
                                        dr["FIX_RMS"] = wsRms;
                                    }
                                    else
                                    {
                                        dr["FLX_RMS"] = tmpOtherFixRoom;
                                        dr["FIX_RMS"] = tmpFixRoom;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no fixed rooms, the whole request goes to FIX first and then
                            // moves to FLX as far as the flexible count allows.
                            dr["FIX_RMS"] = tmpOtherFixRoom;
                            if (tmpFixRoom == 0 && tmpFlxRoom > 0)
                            {
                                if (tmpFlxRoom < wsRms)
                                    tmpOtherFixRoom = tmpFlxRoom;
                                else
                                    tmpOtherFixRoom = wsRms;

                                dr["FLX_RMS"] = tmpOtherFixRoom;
                                tmpOtherFixRoom = wsRms - tmpOtherFixRoom;
                                if (tmpOtherFixRoom > 0)
                                    dr["FIX_RMS"] = (tmpFixRoom + tmpOtherFixRoom);
                                else
                                    dr["FIX_RMS"] = tmpFixRoom;
                            }
                        }
                    }
                }
            }
            else
            {
                // Other rule, with blanks read as 0, no clamping and wsRms 5 in the examples.
                // Flexible at least 5 and fixed at least 5 give FIX 5 and FLX 0; flexible 6 and
                // fixed 1 give FIX 1 and FLX 4. With flexible below 5 and both counts positive,
                // fixed 7 gives FIX 5 and FLX 0, and fixed 3 gives FIX 3 and FLX 2. Flexible 2
                // with fixed 0 or less sets FIX to 3 and leaves FLX alone. With no flexible rooms,
                // FIX is left as it is unless blank, in which case it becomes 5.
                if (dtAns.Rows.Count != 0)
                {
                    foreach (DataRow dr in dtAns.Rows)
                    {
                        Int32 tmpFixRoom = 0, tmpFlxRoom = 0, tmpOtherFixRoom = 0;
                        if (dr["FIX_RMS"].ToString().Trim() != "")
                            tmpFixRoom = Convert.ToInt32(dr["FIX_RMS"]);
                        if (dr["FLX_RMS"].ToString().Trim() != "")
                            tmpFlxRoom = Convert.ToInt32(dr["FLX_RMS"]);

                        if (tmpFlxRoom >= wsRms)
                        {
                            if (tmpFixRoom >= wsRms)
                            {
                                dr["FIX_RMS"] = wsRms;
                                dr["FLX_RMS"] = 0;
                            }
                            else
                            {
                                if (tmpFlxRoom > 0)
                                {
                                    tmpOtherFixRoom = wsRms - tmpFixRoom;
                                    // In this branch tmpOtherFixRoom reaches tmpFlxRoom only when
                                    // tmpFixRoom is 0 or less. FIX is then raised by the gap, so
                                    // FIX plus FLX equals wsRms.
                                    if (tmpOtherFixRoom < tmpFlxRoom)
                                    {
                                        dr["FLX_RMS"] = tmpOtherFixRoom;
                                        dr["FIX_RMS"] = tmpFixRoom;
                                    }
                                    else
                                    {
                                        dr["FLX_RMS"] = tmpFlxRoom;
                                        dr["FIX_RMS"] = tmpFixRoom = tmpFixRoom + (tmpOtherFixRoom - tmpFlxRoom);
                                    }
                                }
                                else
                                {
                                }
                            }
                        }
                        else
                        {
                            if (tmpFlxRoom > 0 && tmpFixRoom > 0)
                            {
                                if (tmpFixRoom > wsRms)
                                {
                                    dr["FIX_RMS"] = wsRms;
                                    dr["FLX_RMS"] = 0;
                                }
                                else
                                {
                                    tmpOtherFixRoom = wsRms - tmpFixRoom;
                                    dr["FIX_RMS"] = tmpFixRoom;
                                    dr["FLX_RMS"] = tmpOtherFixRoom;
                                }
                            }
                            else if (tmpFlxRoom > 0 && tmpFixRoom <= 0)
                            {
                                tmpOtherFixRoom = wsRms - tmpFlxRoom;
                                dr["FIX_RMS"] = tmpOtherFixRoom;
                            }
                            else
                            {
                                if (dr["FIX_RMS"].ToString().Trim() == "")
                                    dr["FIX_RMS"] = wsRms;
                            }
                        }
                    }
                }
            }
            return dtAns;
        }

        /// <summary>
        /// Posts block usage. For each night from cFromDt up to the day before cToDt, it writes one
        /// FO_RM_BLK_POS row with a negative ROOM taken from the matching dtBlkPos date. The count
        /// comes from FLX_RMS when cRoomType is wsFlxiRmTy and from FIX_RMS otherwise. Nights with
        /// no matching non-zero entry write nothing. The method returns true when done and rethrows
        /// after logging on failure.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, DataTable dtBlkPos, SqlCommand cmdTran)
        {
            bool fnRoomBlockPosCreate = false;
            DateTime dt, dFrDt = cFromDt;
            string wsSql = string.Empty;
            string strRegBlkNo = "", strStartTime = "", strEndTime = "", strIoInd = "";
            Int16 wsTrnInd = 0, wsWLInd = 0;
            string dStatusDt = "", wsTfDate = "";
            int iD = 0;
            // cToDt is treated as the departure day: day 10 to day 13 becomes 10 to 12, and the
            // inclusive loop writes 10, 11 and 12. Equal dates keep one day. A cToDt before
            // cFromDt is left as it is, and the loop still runs once.
            if (cToDt > cFromDt)
            {
                cToDt = cToDt.AddDays(-1);
            }
            int intBlkRooms = cRooms;
            try
            {
                TimeSpan wTmSpn = cToDt - cFromDt;
                Int32 wsDaysDiff = Convert.ToInt32(wTmSpn.TotalDays.ToString().Replace('-', ' '));
                int k = 0;
                DataView dvBkPos = dtBlkPos.DefaultView;
                do
                {
                    // dtBlkPos keys its dates by STS_DT text, so the day is reformatted and its
                    // first two parts zero-padded and joined with slashes to compare equal to the
                    // stored text; for example, parts 1, 5 and the year become 01/05/year. If the
                    // formatted date holds neither / nor -, DaysDiff stays null and indexing it
                    // throws into the catch.
                    wsTfDate = wsInit.csDate.wFormatDate(dFrDt, wsInit.csDate.wDateFormat.SQLFormat, false);
                    string[] DaysDiff = null;
                    if (wsTfDate.Contains("/"))
                        DaysDiff = wsTfDate.Split('/');
                    else if (wsTfDate.Contains("-"))
                        DaysDiff = wsTfDate.Split('-');
                    if (DaysDiff[0].Length == 1) DaysDiff[0] = "0" + DaysDiff[0];
                    if (DaysDiff[1].Length == 1) DaysDiff[1] = "0" + DaysDiff[1];
                    wsTfDate = DaysDiff[0] + "/" + DaysDiff[1] + "/" + DaysDiff[2];
                    // Only entries with a non-empty, non-zero count in the relevant column on this
                    // date match.
                    if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                        dvBkPos.RowFilter = "FLX_RMS <> '' AND FLX_RMS <> '0' AND STS_DT='" + wsTfDate + "'";
                    else
                        dvBkPos.RowFilter = "FIX_RMS <> '' AND FIX_RMS <> '0' AND STS_DT='" + wsTfDate + "'";
                    if (dvBkPos.Count != 0)
                    {
                        // cRooms is replaced by the count on the first matching entry, so the room
                        // count passed in never reaches the INSERT; for example, FIX_RMS 3 inserts
                        // ROOM -3.
                        if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                            cRooms = Convert.ToInt16(dvBkPos[0]["FLX_RMS"]);
                        else
                            cRooms = Convert.ToInt16(dvBkPos[0]["FIX_RMS"]);
                        // RES_RM_TY, taken from wsRmty, is added only for trn ind 3, and A_IND 1
                        // only when wsOvrBlkBk is 1. The column list and the values list are built
                        // in step so that they line up.
                        wsSql = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                        if (cTrnInd.Trim() == "3")
                            wsSql = wsSql + ",RES_RM_TY";
                        if (wsOvrBlkBk == 1)
                            wsSql = wsSql + ",A_IND";
                        wsSql = wsSql + ")values(@COMPANY_ID,'" + cRegBlockNo + "',@STATUS_DT,@ROOM_TY_ID,@TRN_TYPE,@RES_NO,-" + cRooms;
                        if (cTrnInd.Trim() == "3")
                            wsSql = wsSql + ",@RES_RM_TY";
                        if (wsOvrBlkBk == 1)
                            wsSql = wsSql + ",1";
                        wsSql = wsSql + ")";

                        cmdTran.CommandText = wsSql;
                        cmdTran.Parameters.Clear();
                        fnAddSqlParam(cmdTran, "@COMPANY_ID", crCompanyID);
                        fnAddSqlParam(cmdTran, "@ROOM_TY_ID", cRoomType);
                        fnAddSqlParam(cmdTran, "@TRN_TYPE", cTrnInd);
                        fnAddSqlParam(cmdTran, "@RES_NO", cRoomReserveNo);
                        fnAddSqlParam(cmdTran, "@RES_RM_TY", wsRmty);
                        // STATUS_DT is sent as the DateTime itself, not as the text used for
                        // matching.
                        fnAddSqlParam(cmdTran, "@STATUS_DT", dFrDt);
                        cmdTran.ExecuteNonQuery();
                        cmdTran.Parameters.Clear();
                    }
                    dFrDt = dFrDt.AddDays(1);
                    k++;
                } while (k <= wTmSpn.TotalDays);
                return true;
            }
            catch (Exception ex)
            {
                // Same logging and rethrow as in fnRoomPosCreate.
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog clsdatalog = new ClsDataBaseLog();
                    clsdatalog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception e)
                {
                }
                throw new Exception(ex.Message + ex.StackTrace);

            }
            finally
            {
            }
        }
    }
}
