/*
 * Builds a table of dated room-type rows (STATUS_DT, ROOM_TY_ID, ROOMS) for one company, hotel and
 * channel code. It finds records changed since a cutoff and recomputes room positions over each
 * record's date range. Control flags come from FO_CONTROL and YYINTM0105, and the cutoff is the
 * later of YYINTM0105's LAST_INV_DT_PARTIAL and the PMS current date. Four sources are scanned in
 * order: changed reservations with their newest FO_RESERVE1 row, changed R/M room blocks, and
 * changed check-ins with their newest FO_CHECKIN1 rows. Each hit goes to FnGetRmPosForGDSAsync,
 * and the non-"-" rows it returns are merged, sorted by STATUS_DT and returned.
 */
using System;
using System.Data;
using CommonFunction;
using ChannelManagerLib;
using EncryptDecypt;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        /// <summary>
        /// Every query is awaited in sequence on the one caller-supplied connection, so that
        /// connection must stay usable for the whole call. Every query is limited to room types
        /// mapped in YYINTM0107 with A_IND = 1 for this company, hotel and channel code, and to
        /// stays or blocks ending on or after strPMSCurDt. Any failure is rethrown as a plain
        /// Exception.
        /// </summary>
        private async Task<DataTable> fnGetRmPosRecord(SqlConnection connection, string strPMSCurDt, string crCompId, string crHotelCode, string crGDSCode, int intAGDSInd, int intGDSInd, int OTAAgendaInd, int intT1Ind, int intO6Ind, int intClUPLInd, clsDbUtil objDb)
        {
            // Stays an empty, column-less table unless at least one of the reservation, room-block
            // or check-in queries returns rows. In that case it is what the caller receives.
            DataTable dtRmPosFilter = new DataTable();
            string strSQL = "";

            int intGDSType = 0;
            int intConnect = 0;
            int intTrvAgendaInd = 0;
            int intT1_Ind = 0, intOverBkInd = 0;
            int intReservStatus;

            DataTable dt;
            DataTable dtReserve;
            string strResNo;
            string strRegNo = "";
            string strArrDt, strDepDt, strRmTyCode;
            string strLastInvDt;
            List<string> reNoList = new List<string>();
            List<string> regNoList = new List<string>();

            #region Transaction
            try
            {
                // Accumulates the rows of every pass. Its columns are added without a type, so
                // they are strings. That is why Field<string> works on STATUS_DT later, and why
                // ImportRow can copy rows from FnGetRmPosForGDSAsync's results by these column
                // names.
                DataTable dtMain = new DataTable();
                dtMain.Columns.Add("STATUS_DT");
                dtMain.Columns.Add("ROOM_TY_ID");
                dtMain.Columns.Add("ROOMS");

                // ISNULL turns missing flag values into 0, so Convert.ToInt16 below receives a
                // number rather than an empty string. When no FO_CONTROL row exists for the
                // company, all three flags stay 0.
                strSQL = "SELECT ISNULL(N6_IND,0) AS N6_IND," +
                    " ISNULL(CONNECT_IND,0) AS CONNECT_IND, ISNULL(J_IND,0) AS TRVAGENDIND " +
                    " FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID = '" + fnSqlEsc(crCompId) + "'";
                dt = await objDb.wsGetDataTableAsync(strSQL, connection);
                if (dt.Rows.Count > 0)
                {
                    intGDSType = Convert.ToInt16(dt.Rows[0]["N6_IND"].ToString().Trim());
                    intConnect = Convert.ToInt16(dt.Rows[0]["CONNECT_IND"].ToString().Trim());
                    intTrvAgendaInd = Convert.ToInt16(dt.Rows[0]["TRVAGENDIND"].ToString().Trim());
                }
                // For channel code IH, the TRVAGENDIND flag read from FO_CONTROL is overridden
                // with 0, and that 0 is what every FnGetRmPosForGDSAsync call below receives.
                if (crGDSCode == "IH")
                {
                    intTrvAgendaInd = 0;
                }
                // LSTINVDATE is built from LAST_INV_DT_PARTIAL as a style-111 date, a space and a
                // style-108 time. When that column is NULL, the server's current time minus one
                // day is formatted the same way, so a matching row yields a value with a time part
                // either way.
                strSQL = "SELECT ISNULL(T1_IND,0) AS T1_IND,ISNULL(O1_IND,0) AS OverBkInd, " +
                    " ISNULL(CONVERT(VARCHAR,LAST_INV_DT_PARTIAL,111) + ' ' + CONVERT(VARCHAR,LAST_INV_DT_PARTIAL,108)," +
                    "CONVERT(VARCHAR,GETDATE()-1,111) + ' ' + CONVERT(VARCHAR,GETDATE()-1,108)) AS LSTINVDATE FROM YYINTM0105" +
                    " (NOLOCK) WHERE COMPANY_ID = '" + fnSqlEsc(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlEsc(crHotelCode) + "'" +
                    " AND CM_ID='" + fnSqlEsc(crGDSCode) + "'";
                dt = await objDb.wsGetDataTableAsync(strSQL, connection);
                if (dt.Rows.Count > 0)
                {
                    intT1_Ind = Convert.ToInt16(dt.Rows[0]["T1_IND"].ToString().Trim());
                    intOverBkInd = Convert.ToInt16(dt.Rows[0]["OverBkInd"].ToString().Trim());
                    strLastInvDt = dt.Rows[0]["LSTINVDATE"].ToString().Trim();
                }
                else
                {
                    // Without a YYINTM0105 row, the cutoff is the PMS date itself, and T1_IND and
                    // the overbooking flag stay 0. Whether the cutoff then has a time part depends
                    // on strPMSCurDt, and that decides which room-block query is built further
                    // down.
                    strLastInvDt = strPMSCurDt;
                }
                // Both strings are parsed with Convert.ToDateTime under the current culture. If
                // either fails to parse, the outer catch rethrows.
                DateTime dtLstInvDat = Convert.ToDateTime(strLastInvDt);
                DateTime dtPmsDat = Convert.ToDateTime(strPMSCurDt);


                // Clamps the cutoff so it is never earlier than the PMS current date. For example,
                // a stored inventory time from the previous evening is replaced by strPMSCurDt, so
                // changes older than the current business date are not rescanned. Only the string
                // is swapped, and the time-split logic below works on whichever string is kept.
                if (dtLstInvDat < dtPmsDat)
                {
                    strLastInvDt = strPMSCurDt;
                }

                /////////// GET UPDATED RESERVE NO FOR PROCESS //////////
                strSQL = " SELECT R.RESERVE_NO,ISNULL(R.RESERVE_STATUS, 0) AS RES_STS," +
                    "CONVERT(VARCHAR, R.ARRIVAL_DT, 111) AS ARRIVAL_DT,CONVERT(VARCHAR, R.DEPARTURE_DT, 111) AS DEPARTURE_DT, " +
                    " R.ROOM_TY_ID,(SELECT TOP 1 BLOCK_ROOM_NO FROM FO_RESERVE1 (NOLOCK) WHERE COMPANY_ID = R.COMPANY_ID " +
                    " AND RESERVE_NO = R.RESERVE_NO  AND RESERVE_STATUS NOT IN (9) ORDER BY UPDATE_DT DESC) AS BLOCK_ROOM_NO " +
                    " FROM FO_RESERVE R (NOLOCK) " +
                    " WHERE R.COMPANY_ID ='" + fnSqlEsc(crCompId) + "' AND R.UPDATE_DT >= '" + strLastInvDt + "' " +
                    " AND R.RESERVE_STATUS NOT IN (2) AND R.ROOM_TY_ID IN ( " +
                    " SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID = '" + fnSqlEsc(crCompId) + "' " +
                    " AND INT_HOTEL_ID = '" + fnSqlEsc(crHotelCode) + "' AND CM_ID ='" + fnSqlEsc(crGDSCode) + "' AND A_IND = 1) " +
                    " AND R.DEPARTURE_DT >= '" + strPMSCurDt + "' ";


                dtReserve = new DataTable();
                // Runs the reservation query built above: reservations updated at or after the
                // cutoff, excluding RESERVE_STATUS 2. BLOCK_ROOM_NO is taken from the newest
                // FO_RESERVE1 row of the same reservation whose status is not 9.
                dt = await objDb.wsGetDataTableAsync(strSQL, connection);
                if (dt.Rows.Count > 0)
                {
                    dtReserve = dt;
                }

                // reNoList collects every reservation number from this pass. The FO_RESERVE1 pass
                // below then recomputes the range stored for each one.
                reNoList = new List<string>();
                strResNo = ""; strArrDt = ""; strDepDt = ""; strRmTyCode = "";
                intReservStatus = 1;
                string strBlkRmNo = "";

                if (dtReserve.Rows.Count > 0)
                {
                    for (int r = 0; r < dtReserve.Rows.Count; r++)
                    {
                        strResNo = dtReserve.Rows[r]["RESERVE_NO"].ToString().Trim();
                        reNoList.Add(strResNo);
                        strArrDt = dtReserve.Rows[r]["ARRIVAL_DT"].ToString().Trim();
                        strDepDt = dtReserve.Rows[r]["DEPARTURE_DT"].ToString().Trim();
                        strRmTyCode = dtReserve.Rows[r]["ROOM_TY_ID"].ToString().Trim();
                        // Convert.ToInt16 needs a numeric string, and the query's ISNULL default
                        // of 0 keeps NULL statuses from failing here.
                        intReservStatus = Convert.ToInt16(dtReserve.Rows[r]["RES_STS"].ToString().Trim());
                        // The block room number is read only for status 9 rows and is then passed
                        // to FnGetRmPosForGDSAsync as strBlkRmNo.
                        if (intReservStatus == 9 && strResNo != "")
                        {
                            strBlkRmNo = dtReserve.Rows[r]["BLOCK_ROOM_NO"].ToString().Trim();
                        }


                        DataTable dtRoom = new DataTable();
                        // Recomputes positions for the reservation's current arrival-to-departure
                        // range and room type. It passes 1, the reservation number and its real
                        // status, plus the configuration flags read above.
                        dtRoom = await FnGetRmPosForGDSAsync(crCompId, strArrDt, strDepDt, strRmTyCode, objDb,
                            1, dtReserve.Rows[r]["RESERVE_NO"].ToString().Trim(), crGDSCode, intGDSType, intConnect, intTrvAgendaInd,
                            intT1_Ind, intOverBkInd, intReservStatus, strBlkRmNo, connection);


                        if (dtRoom.Rows.Count > 0)
                        {
                            // Rows whose STATUS_DT is "-" are dropped before merging. The same
                            // filter follows every FnGetRmPosForGDSAsync call in this method.
                            var dataRows = dtRoom
                                          .AsEnumerable()
                                          .Where(myRow => myRow.Field<string>("STATUS_DT").Trim() != "-")
                                          .ToList();
                            // ImportRow copies values into dtMain by matching column names, so
                            // columns of dtRoom that dtMain lacks are not carried over.
                            dataRows.ForEach(row => dtMain.ImportRow(row));
                        }
                    }
                }
                ///////// fetch Room Position from Map Log //////////
                if (dtReserve.Rows.Count > 0)
                {
                    // Runs only when the reservation pass found rows. For each collected
                    // reservation number, it recomputes the dates and room type held in that
                    // reservation's newest FO_RESERVE1 row as well.
                    foreach (string items in reNoList)
                    {
                        // RESERVE_NO is concatenated without quotes, so each collected number must
                        // form a valid numeric literal for the query to parse. TOP 1 with ORDER BY
                        // UPDATE_DT DESC returns at most one row, so the loop below runs once or
                        // not at all.
                        strSQL = " SELECT TOP 1 CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT,ROOM_TY_ID " +
                            " FROM FO_RESERVE1 (NOLOCK) " +
                            " WHERE COMPANY_ID='" + fnSqlEsc(crCompId) + "' AND RESERVE_NO=" + items +
                            " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107  (NOLOCK) WHERE COMPANY_ID ='" + fnSqlEsc(crCompId) + "'" +
                            " AND INT_HOTEL_ID='" + fnSqlEsc(crHotelCode) + "' AND CM_ID ='" + fnSqlEsc(crGDSCode) + "' AND A_IND=1)" +
                            " AND DEPARTURE_DT>='" + strPMSCurDt + "' ORDER BY UPDATE_DT DESC";
                        DataTable dtRoomLog = new DataTable();
                        dt = await objDb.wsGetDataTableAsync(strSQL, connection);
                        if (dt.Rows.Count > 0)
                        {
                            dtRoomLog = dt;
                        }
                        if (dtRoomLog.Rows.Count > 0)
                        {
                            for (int r = 0; r < dtRoomLog.Rows.Count; r++)
                            {

                                strArrDt = dtRoomLog.Rows[r]["ARRIVAL_DT"].ToString().Trim();
                                strDepDt = dtRoomLog.Rows[r]["DEPARTURE_DT"].ToString().Trim();
                                strRmTyCode = dtRoomLog.Rows[r]["ROOM_TY_ID"].ToString().Trim();


                                DataTable dtRoom = new DataTable();
                                // Unlike the first pass, the status here is fixed at 1 and no
                                // block room number is passed.
                                dtRoom = await FnGetRmPosForGDSAsync(crCompId, strArrDt, strDepDt, strRmTyCode, objDb, 1,
                                    items, crGDSCode, intGDSType, intConnect, intTrvAgendaInd,
                                    intT1_Ind, intOverBkInd, 1, "", connection);


                                if (dtRoom.Rows.Count > 0)
                                {
                                    var dataRows = dtRoom
                                                  .AsEnumerable()
                                                  .Where(myRow => myRow.Field<string>("STATUS_DT").Trim() != "-");
                                    dataRows.ToList().ForEach(row => dtMain.ImportRow(row));
                                }
                            }

                        }
                    }
                }
                string strModDate = "";
                string strTime = "";
                string[] mDt;
                // Splits a cutoff of the form "date time" into its date and an hour.minute number
                // for comparison with R_DT and R_TM. For example, a time of 9:05:00 gives strTime
                // "09.05" and 14:30:00 gives "14.30". The seconds are dropped, and strModDate
                // keeps the date text unchanged.
                if (strLastInvDt.Contains(" "))
                {
                    mDt = strLastInvDt.Split(' ');
                    strModDate = mDt[0];
                    string[] sTime = (mDt[1]).Split(':');
                    if (sTime[0].Length == 1)
                        strTime = "0" + sTime[0];
                    else
                        strTime = sTime[0];
                    strTime = strTime + "." + sTime[1];
                }
                // With no time part, blocks are selected by UPDATE_DT alone. Otherwise a block
                // also qualifies when R_DT is after the cutoff date, or equal to it with R_TM at
                // or after the hour.minute value; for example, R_TM 9.10 passes a cutoff of 09.05.
                // strTime goes into the SQL unquoted, as a number.
                if(strTime=="")
                {
                    strSQL = "SELECT CONVERT(VARCHAR,FROM_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,TO_DT,111) AS" +
                        " DEPARTURE_DT,ROOM_TY_ID FROM FO_ROOM_BLOCK (NOLOCK)" +
                        " WHERE COMPANY_ID='" + fnSqlEsc(crCompId) + "' AND BLOCK_TY_ID IN('R','M') AND UPDATE_DT >='" + strLastInvDt + "'" +
                        " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE " +
                        "COMPANY_ID ='" + fnSqlEsc(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlEsc(crHotelCode) + "' AND CM_ID ='" + fnSqlEsc(crGDSCode) + "' AND A_IND=1)" +
                        " AND TO_DT>='" + strPMSCurDt + "'";
                }
                else
                {
                    strSQL = "SELECT CONVERT(VARCHAR,FROM_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,TO_DT,111) AS" +
                        " DEPARTURE_DT,ROOM_TY_ID FROM FO_ROOM_BLOCK (NOLOCK)" +
                        " WHERE COMPANY_ID='" + fnSqlEsc(crCompId) + "' AND BLOCK_TY_ID IN('R','M') AND (UPDATE_DT >='" + strLastInvDt + "'" +
                        " OR R_DT > '" + strModDate + "' OR (R_DT = '" + strModDate + "' AND R_TM>=" + strTime + "))" +
                        " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE " +
                        "COMPANY_ID ='" + fnSqlEsc(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlEsc(crHotelCode) + "' AND CM_ID ='" + fnSqlEsc(crGDSCode) + "' AND A_IND=1)" +
                        " AND TO_DT>='" + strPMSCurDt + "'";

                }

                // Holds only room blocks of type R or M, for mapped room types, ending on or after
                // the PMS date.
                DataTable dtBlockRec = new DataTable();
                dt = await objDb.wsGetDataTableAsync(strSQL, connection);
                if (dt.Rows.Count > 0)
                {
                    dtBlockRec = dt;
                }

                if (dtBlockRec.Rows.Count > 0)
                {
                    for (int r = 0; r < dtBlockRec.Rows.Count; r++)
                    {


                        strArrDt = dtBlockRec.Rows[r]["ARRIVAL_DT"].ToString().Trim();
                        strDepDt = dtBlockRec.Rows[r]["DEPARTURE_DT"].ToString().Trim();
                        strRmTyCode = dtBlockRec.Rows[r]["ROOM_TY_ID"].ToString().Trim();

                        DataTable dtRmPos = new DataTable();
                        DateTime dtTempDat = Convert.ToDateTime(strArrDt);
                        DateTime dtDep = Convert.ToDateTime(strDepDt);
                        // Widens each block's range by three days on both sides before
                        // recomputing. For example, a block from the 10th to the 12th is
                        // recomputed from the 7th to the 15th. The dates are then formatted as
                        // yyyy-MM-dd for FnGetRmPosForGDSAsync.
                        dtTempDat = dtTempDat.AddDays(-3);
                        dtDep = dtDep.AddDays(3);
                        strArrDt = dtTempDat.ToString("yyyy-MM-dd");
                        strDepDt = dtDep.ToString("yyyy-MM-dd");

                        // A block carries no reservation, so 0 and "0" take the place of the 1 and
                        // reservation number used in the reservation passes.
                        dtRmPos = await FnGetRmPosForGDSAsync(crCompId, strArrDt, strDepDt, strRmTyCode, objDb, 0,
                            "0", crGDSCode, intGDSType, intConnect, intTrvAgendaInd,
                             intT1_Ind, intOverBkInd, 1, "", connection);
                        if (dtRmPos.Rows.Count > 0)
                        {
                            var dataRows = dtRmPos
                                          .AsEnumerable()
                                          .Where(myRow => myRow.Field<string>("STATUS_DT").Trim() != "-")
                                          .Select(dR => dR);
                            dataRows.ToList().ForEach(row => dtMain.ImportRow(row));
                        }
                    }
                }

                //register status change

                DataTable dtRegister = new DataTable();
                // The check-in pass has its own try. A failure here is flattened into a new
                // Exception message, and the outer catch then wraps that one again.
                try
                {
                    // Selects check-ins updated at or after the cutoff, for mapped room types,
                    // whose departure is on or after the PMS date.
                    strSQL = "SELECT RESERVE_NO,REG_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS" +
                        " ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT,ROOM_TY_ID " +
                        " FROM FO_CHECKIN (NOLOCK)" +
                        " WHERE COMPANY_ID='" + fnSqlEsc(crCompId) + "' AND UPDATE_DT>='" + strLastInvDt + "'" +
                        " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID ='"
                        + fnSqlEsc(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlEsc(crHotelCode) + "' AND CM_ID ='" + fnSqlEsc(crGDSCode) + "' AND A_IND=1)" +
                        " AND DEPARTURE_DT>='" + strPMSCurDt + "'";
                    dt = await objDb.wsGetDataTableAsync(strSQL, connection);
                    if (dt.Rows.Count > 0)
                    {
                        dtRegister = dt;
                    }

                    regNoList = new List<string>();
                    if (dtRegister.Rows.Count > 0)
                    {
                        for (int r = 0; r < dtRegister.Rows.Count; r++)
                        {

                            // REG_NO identifies the stay for FnGetRmPosForGDSAsync. regNoList
                            // instead stores RESERVE_NO, which keys the FO_CHECKIN1 lookup below.
                            strRegNo = "";
                            strRegNo = dtRegister.Rows[r]["REG_NO"].ToString().Trim();
                            regNoList.Add(dtRegister.Rows[r]["RESERVE_NO"].ToString().Trim());
                            strArrDt = dtRegister.Rows[r]["ARRIVAL_DT"].ToString().Trim();
                            strDepDt = dtRegister.Rows[r]["DEPARTURE_DT"].ToString().Trim();
                            strRmTyCode = dtRegister.Rows[r]["ROOM_TY_ID"].ToString().Trim();


                            DataTable dtRmPos = new DataTable();
                            dtRmPos = await FnGetRmPosForGDSAsync(crCompId, strArrDt, strDepDt, strRmTyCode, objDb, 0,
                                strRegNo, crGDSCode, intGDSType, intConnect, intTrvAgendaInd,
                                 intT1_Ind, intOverBkInd, 1, "", connection);
                            if (dtRmPos.Rows.Count > 0)
                            {
                                var dataRows = dtRmPos
                                              .AsEnumerable()
                                              .Where(myRow => myRow.Field<string>("STATUS_DT").Trim() != "-");
                                dataRows.ToList().ForEach(row => dtMain.ImportRow(row));
                            }
                        }
                    }
                    if (dtRegister.Rows.Count > 0)
                    {
                        foreach (string items in regNoList)
                        {
                            // Empty reservation numbers are skipped, because the value goes
                            // unquoted into the query below and would leave nothing after
                            // "RESERVE_NO=".
                            if (items != "")
                            {
                                // TOP 2 with ORDER BY UPDATE_DT DESC takes up to the two newest
                                // FO_CHECKIN1 rows per reservation. Each is recomputed with its
                                // own REG_NO, dates and room type.
                                strSQL = " SELECT TOP 2 REG_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT,ROOM_TY_ID " +
                                    " FROM FO_CHECKIN1 (NOLOCK) WHERE " +
                                    " COMPANY_ID='" + fnSqlEsc(crCompId) + "' AND RESERVE_NO=" + items +
                                    " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID ='" + fnSqlEsc(crCompId) + "'" +
                                    " AND INT_HOTEL_ID='" + fnSqlEsc(crHotelCode) + "' AND CM_ID ='" + fnSqlEsc(crGDSCode) + "' AND A_IND=1 ) " +
                                    "AND DEPARTURE_DT>='" + strPMSCurDt + "' ORDER BY UPDATE_DT DESC";
                                DataTable dtRegisterLog = new DataTable();
                                dt = await objDb.wsGetDataTableAsync(strSQL, connection);
                                if (dt.Rows.Count > 0)
                                {
                                    dtRegisterLog = dt;
                                }
                                if (dtRegisterLog.Rows.Count > 0)
                                {
                                    for (int r = 0; r < dtRegisterLog.Rows.Count; r++)
                                    {


                                        strRegNo = "";
                                        strRegNo = dtRegisterLog.Rows[r]["REG_NO"].ToString().Trim();
                                        strArrDt = dtRegisterLog.Rows[r]["ARRIVAL_DT"].ToString().Trim();
                                        strDepDt = dtRegisterLog.Rows[r]["DEPARTURE_DT"].ToString().Trim();
                                        strRmTyCode = dtRegisterLog.Rows[r]["ROOM_TY_ID"].ToString().Trim();

                                        DataTable dtRmPos = new DataTable();

                                        dtRmPos = await FnGetRmPosForGDSAsync(crCompId, strArrDt, strDepDt, strRmTyCode, objDb, 0,
                                            strRegNo, crGDSCode, intGDSType, intConnect, intTrvAgendaInd,
                                             intT1_Ind, intOverBkInd, 1, "", connection);
                                        if (dtRmPos.Rows.Count > 0)
                                        {
                                            var dataRows = dtRmPos
                                                          .AsEnumerable()
                                                          .Where(myRow => myRow.Field<string>("STATUS_DT").Trim() != "-");
                                            dataRows.ToList().ForEach(row => dtMain.ImportRow(row));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rethrows as a plain Exception whose message is the full text of the
                    // original, including its stack trace. The original exception type is not
                    // kept.
                    throw new Exception(ex.ToString());
                }



                // Every row in dtMain comes from a pass that needs one of these three tables to
                // have rows. When all three are empty, the column-less dtRmPosFilter is returned
                // as is.
                if (dtReserve.Rows.Count > 0 || dtBlockRec.Rows.Count > 0 || dtRegister.Rows.Count > 0)
                {

                    // Clone copies the three string columns but none of the rows.
                    dtRmPosFilter = dtMain.Clone();

                    DataView dtView = dtMain.DefaultView;
                    // STATUS_DT is a string column, so this sort compares text. It follows date
                    // order only when every value uses the same fixed-width, year-first format.
                    dtView.Sort = "STATUS_DT ASC";

                    // ToTable turns the sorted view into a new table, which replaces the unsorted
                    // accumulator.
                    dtMain = dtView.ToTable();

                    string strStDt = "";
                    string strRmType = "";
                    DataRow dR = null;

                    if (dtMain.Rows.Count > 0)
                    {
                        // Each remaining row is copied field by field into a new result row.
                        // Duplicates produced by different passes are kept, so the same STATUS_DT
                        // and ROOM_TY_ID may appear several times.
                        var dataRows = dtMain
                        .AsEnumerable()
                        .Where(myRow => myRow.Field<string>("STATUS_DT").Trim() != "-")
                        .ToList();
                        dataRows.ForEach(row =>
                        {
                            if (strStDt == "")
                            {
                                strStDt = Convert.ToString(row["STATUS_DT"]);
                            }
                            else if (strRmType == "" || strRmType == Convert.ToString(row["ROOM_TY_ID"]))
                            {
                                strRmType = Convert.ToString(row["ROOM_TY_ID"]);
                                DateTime dtMinDt = Convert.ToDateTime(strStDt);
                                DateTime dtUpdate = Convert.ToDateTime(Convert.ToString(row["STATUS_DT"]));

                                if (dtUpdate < dtMinDt)
                                {
                                    strStDt = Convert.ToString(row["STATUS_DT"]);
                                }
                            }

                            // A fresh row is created for each source row, and dR is set back to
                            // null after Rows.Add. A DataRow that already belongs to the table
                            // cannot be added again.
                            if (dR == null)
                            {
                                dR = dtRmPosFilter.NewRow();
                            }


                            dR["ROOM_TY_ID"] = Convert.ToString(row["ROOM_TY_ID"]);
                            dR["ROOMS"] = Convert.ToString(row["ROOMS"]);
                            dR["STATUS_DT"] = Convert.ToString(row["STATUS_DT"]);
                            dtRmPosFilter.Rows.Add(dR);
                            dR = null;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one already wrapped by the check-in catch, is wrapped
                // again as a new Exception carrying the inner exception's full text.
                throw new Exception(ex.ToString());
            }
            #endregion

            // Returns the sorted, filtered rows, or the empty column-less table when no source
            // matched.
            return dtRmPosFilter;
        }
    }
}
