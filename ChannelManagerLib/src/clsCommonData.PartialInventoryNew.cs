/*
 * Builds a table of room counts per status date and room type for one hotel and channel, using
 * only records changed since the last partial inventory point. It first reads control flags and
 * that point, then collects reservations updated since it, the latest detail row of each of those
 * reservations, updated room blocks, and check-ins with their latest detail rows. Each record's
 * date range goes to FnGetRmPosForGDSAsync_NEW, and the rows it returns are appended to one master
 * table. The master is then sorted by date, and ROOMS is summed for each date and room type pair.
 * Every query runs on the caller's connection through fnGetPartialInvDataTable, with parameters
 * built by fnInvParam.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;
using LangTransLib;
using System.Security.Cryptography;
using EncryptDecypt;
using CommonFunction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        #region Inventory
        /// <summary>
        /// Returns the aggregated STATUS_DT / ROOM_TY_ID / ROOMS table. The flags read here are
        /// passed unchanged to every FnGetRmPosForGDSAsync_NEW call. strPMSCurDt must parse with
        /// Convert.ToDateTime, because it is both the lower bound for departure dates and the floor
        /// for the update cut-off.
        /// </summary>
        public DataTable fnGetPartialInventoryDataAsync_NEW(string crCompId, clsDbUtil objDb, string crHotelCode,
                                                 string crGDSCode, string strPMSCurDt, SqlConnection connection)
        {
            string crQry = "";
            int cintSbEachBlksInv = 0;
            int cintConnect = 0;
            int intTrvAgendInd = 0;
            int intIntTBFlag = 0;
            int intOverBkInd = 0;
            // Starts with no columns. If none of the three source queries returns rows, the method
            // returns this column-less empty table.
            DataTable dtRmPosFilter = new DataTable();

            try
            {
                /************** BREAKDOWN ************** 
1. ALL THE RESERVATIONS  (only CI reservations) ----> BUILD THE ARRAY (records)
2. ALL THE CHECKED IN REGISTRATIONS ----> ADD TO THE ARRAY  (not the same reg if RS > CI)
3. ALL THE UPDATED BLOCK DATES  ----> ADD TO THE ARRAY 

4. FOR RESERVATIONS LIST---> SEARCH ALL THE RECORDS RELATED TO THE RESERVATION (INCLUDING CANCELLED INFO)  --> ADD TO THE ARRAY
 *************************************************/

                //************************
                // Hotel Defaults 
                //************************

                DataTable dt = new DataTable();
                DataTable dtCkIn;
                //**   Curr RM POS **  
                DataTable dtRmPos;
                string strUpdtDt = "";
                DateTime dtLstUpdtDt;
                DateTime dtCurDt;

                string strLstChgDt = "";
                string[] strLstDtSplit;

                //Main Table for RM POS CalcUlate...
                DataTable dtRmPosMaster = new DataTable();
                // These columns are added without a type, so they hold strings. ImportRow copies
                // values into them by column name from each table that FnGetRmPosForGDSAsync_NEW
                // returns.
                dtRmPosMaster.Columns.Add("STATUS_DT");
                dtRmPosMaster.Columns.Add("ROOM_TY_ID");
                dtRmPosMaster.Columns.Add("ROOMS");

                // ISNULL defaults each flag to 0. If the company has no FO_CONTROL row, all three
                // flags keep their initial value of 0.
                crQry = "SELECT ISNULL(N6_IND,0) AS N6_IND,ISNULL(CONNECT_IND,0) AS CONNECT_IND, " +
                        "ISNULL(J_IND,0) AS TRVAGENDIND " +
                        "FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID = @CompId";

                DataTable dt1 = fnGetPartialInvDataTable(crQry, connection,
                                                         fnInvParam("@CompId", SqlDbType.VarChar, crCompId));
                if (dt1.Rows.Count > 0)
                {
                    cintSbEachBlksInv = Convert.ToInt16(dt1.Rows[0]["N6_IND"].ToString().Trim());
                    cintConnect = Convert.ToInt16(dt1.Rows[0]["CONNECT_IND"].ToString().Trim());
                    intTrvAgendInd = Convert.ToInt16(dt1.Rows[0]["TRVAGENDIND"].ToString().Trim());
                }
                // For GDS code "IH" the TRVAGENDIND flag is forced to 0, whatever FO_CONTROL
                // holds.
                if (crGDSCode == "IH")
                {
                    intTrvAgendInd = 0;
                }

                strUpdtDt = strPMSCurDt;
                // LSTINVDATE comes back as "yyyy/MM/dd HH:mm:ss", built from styles 111 and 108.
                // When LAST_INV_DT_PARTIAL is null, it falls back to the server time minus one
                // day. If there is no row for this hotel and channel, strUpdtDt stays equal to
                // strPMSCurDt.
                crQry = "SELECT ISNULL(T1_IND,0) AS T1_IND,ISNULL(O1_IND,0) AS OverBkInd, " +
                        "ISNULL(CONVERT(VARCHAR,LAST_INV_DT_PARTIAL,111) + ' ' + CONVERT(VARCHAR,LAST_INV_DT_PARTIAL,108),CONVERT(VARCHAR,GETDATE()-1,111) + ' ' + CONVERT(VARCHAR,GETDATE()-1,108)) AS LSTINVDATE " +
                        "FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID = @CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@GDSCode";
                DataTable dt2 = fnGetPartialInvDataTable(crQry, connection,
                                                         fnInvParam("@CompId", SqlDbType.VarChar, crCompId),
                                                         fnInvParam("@HotelCode", SqlDbType.VarChar, crHotelCode),
                                                         fnInvParam("@GDSCode", SqlDbType.VarChar, crGDSCode));
                if (dt2.Rows.Count > 0)
                {
                    intIntTBFlag = Convert.ToInt16(dt2.Rows[0]["T1_IND"].ToString().Trim());
                    intOverBkInd = Convert.ToInt16(dt2.Rows[0]["OverBkInd"].ToString().Trim());
                    strUpdtDt = dt2.Rows[0]["LSTINVDATE"].ToString().Trim();
                }

                //=======================================Last Inventory Date Cond Check=========

                dtLstUpdtDt = Convert.ToDateTime(strUpdtDt);
                // The update cut-off is never earlier than the PMS current date. For example, a
                // stored point from the day before the PMS date is replaced by strPMSCurDt, so
                // older changes are not picked up.
                dtCurDt = Convert.ToDateTime(strPMSCurDt);
                if (dtLstUpdtDt < dtCurDt)
                {
                    strUpdtDt = strPMSCurDt;
                }

                // Picks reservations updated at or after the cut-off, excluding status 2. They
                // must use a room type mapped to this hotel and channel with A_IND = 1 and must
                // depart on or after the PMS date. BLOCK_ROOM_NO is taken from the most recently
                // updated FO_RESERVE1 row that does not have status 9.
                crQry = " SELECT R.RESERVE_NO,ISNULL(R.RESERVE_STATUS, 0) AS RES_STS,CONVERT(VARCHAR, R.ARRIVAL_DT, 111) AS ARRIVAL_DT," +
                       "CONVERT(VARCHAR, R.DEPARTURE_DT, 111) AS DEPARTURE_DT,  R.ROOM_TY_ID,(SELECT TOP 1 BLOCK_ROOM_NO FROM FO_RESERVE1 (NOLOCK) " +
                       "WHERE COMPANY_ID = R.COMPANY_ID AND RESERVE_NO = R.RESERVE_NO   " +
                       "AND RESERVE_STATUS NOT IN (9) ORDER BY UPDATE_DT DESC) AS BLOCK_ROOM_NO" +
                       " FROM FO_RESERVE R (NOLOCK) " +
                       " WHERE R.COMPANY_ID =@CompId AND R.UPDATE_DT >= @UpdtDt AND R.RESERVE_STATUS NOT IN (2) " +
                       "AND R.ROOM_TY_ID IN (  SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID = @CompId AND INT_HOTEL_ID = @HotelCode" +
                       " AND CM_ID =@GDSCode AND A_IND = 1) AND R.DEPARTURE_DT >= @PMSCurDt ";

                dt = new DataTable();
                dt = fnGetPartialInvDataTable(crQry, connection,
                                              fnInvParam("@CompId", SqlDbType.VarChar, crCompId),
                                              fnInvParam("@UpdtDt", SqlDbType.VarChar, strUpdtDt),
                                              fnInvParam("@HotelCode", SqlDbType.VarChar, crHotelCode),
                                              fnInvParam("@GDSCode", SqlDbType.VarChar, crGDSCode),
                                              fnInvParam("@PMSCurDt", SqlDbType.VarChar, strPMSCurDt));

                // Collects the reservation numbers handled in this pass, so the second pass below
                // can look up their latest detail rows.
                var brRowsRes = new List<string>();
                string strArrivDt = "";
                string strDepDt = "";
                string strRmType = "";
                int intResSts = 1;
                string strBlkRmNo = "";
                string strResNo = "";


                // Take it to the master table
                if (dt.Rows.Count > 0)
                {
                    // Each reservation is passed with mode 1, its reserve number and its status,
                    // so the room-position call can tell reservations apart from blocks and
                    // check-ins. Blocks and check-ins below are passed with mode 0.
                    for (int ia = 0; ia < dt.Rows.Count; ia++)
                    {
                        strResNo = dt.Rows[ia]["RESERVE_NO"].ToString().Trim();
                        brRowsRes.Add(strResNo);
                        strArrivDt = dt.Rows[ia]["ARRIVAL_DT"].ToString().Trim();
                        strDepDt = dt.Rows[ia]["DEPARTURE_DT"].ToString().Trim();
                        strRmType = dt.Rows[ia]["ROOM_TY_ID"].ToString().Trim();
                        intResSts = Convert.ToInt16(dt.Rows[ia]["RES_STS"].ToString().Trim());
                        // A block room number is read only for status 9 with a non-empty reserve
                        // number. For other statuses, strBlkRmNo keeps whatever value it already
                        // holds.
                        if (intResSts == 9 && strResNo != "")
                        {
                            strBlkRmNo = dt.Rows[ia]["BLOCK_ROOM_NO"].ToString().Trim();
                        }
                        dtRmPos = new DataTable();
                        dtRmPos = FnGetRmPosForGDSAsync_NEW(crCompId, strArrivDt, strDepDt, strRmType, objDb
                                                             , 1, dt.Rows[ia]["RESERVE_NO"].ToString().Trim()
                                                             , crGDSCode, cintSbEachBlksInv, cintConnect, intTrvAgendInd, intIntTBFlag, intOverBkInd, intResSts, strBlkRmNo, connection);

                        //=================
                        //  Add dtRmPos to dtRmPosMaster Here...
                        //=================
                        if (dtRmPos.Rows.Count > 0)
                        {
                            // Only rows with a non-empty date and room type are copied into the
                            // master. The same filter is applied after every call below.
                            var masterRecords = dtRmPos.AsEnumerable().Where(c => c.Field<string>("STATUS_DT") != "" && c.Field<string>("ROOM_TY_ID") != "").ToList();
                            masterRecords.ForEach(c => dtRmPosMaster.ImportRow(c));
                        }
                    }
                }

                // For the reservations list, fetch the latest detail entry of each reservation
                if (dt.Rows.Count > 0)
                {
                    // Second pass over the same reservations. The most recent FO_RESERVE1 row of
                    // each reservation (TOP 1 by UPDATE_DT DESC) supplies a date range and room
                    // type, so the positions of that row are added as well. This pass uses status
                    // 1 and an empty block room number.
                    foreach (string crRsNo in brRowsRes)
                    {
                        strResNo = crRsNo;
                        crQry = " SELECT TOP 1 CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT," +
                            "ROOM_TY_ID  FROM FO_RESERVE1 (NOLOCK) WHERE COMPANY_ID=@CompId AND RESERVE_NO=@ResNo" +
                            " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107  (NOLOCK) WHERE COMPANY_ID =@CompId AND INT_HOTEL_ID=" +
                            "@HotelCode AND CM_ID =@GDSCode AND A_IND=1) AND DEPARTURE_DT>=@PMSCurDt ORDER BY UPDATE_DT DESC";

                        DataTable dtResDet = new DataTable();
                        dtResDet = fnGetPartialInvDataTable(crQry, connection,
                                                            fnInvParam("@CompId", SqlDbType.VarChar, crCompId),
                                                            fnInvParam("@ResNo", SqlDbType.VarChar, strResNo),
                                                            fnInvParam("@HotelCode", SqlDbType.VarChar, crHotelCode),
                                                            fnInvParam("@GDSCode", SqlDbType.VarChar, crGDSCode),
                                                            fnInvParam("@PMSCurDt", SqlDbType.VarChar, strPMSCurDt));
                        if (dtResDet.Rows.Count > 0)
                        {
                            for (int ia = 0; ia < dtResDet.Rows.Count; ia++)
                            {
                                strArrivDt = dtResDet.Rows[ia]["ARRIVAL_DT"].ToString().Trim();
                                strDepDt = dtResDet.Rows[ia]["DEPARTURE_DT"].ToString().Trim();
                                strRmType = dtResDet.Rows[ia]["ROOM_TY_ID"].ToString().Trim();
                                dtRmPos = new DataTable();
                                dtRmPos = FnGetRmPosForGDSAsync_NEW(crCompId, strArrivDt, strDepDt, strRmType, objDb
                                                                     , 1, strResNo
                                                                     , crGDSCode, cintSbEachBlksInv, cintConnect, intTrvAgendInd, intIntTBFlag, intOverBkInd, 1, "", connection);
                                if (dtRmPos.Rows.Count > 0)
                                {
                                    var resRecords = dtRmPos.AsEnumerable().Where(c => c.Field<string>("STATUS_DT") != "" && c.Field<string>("ROOM_TY_ID") != "").ToList();
                                    resRecords.ForEach(c => dtRmPosMaster.ImportRow(c));
                                }
                            }
                        }
                    }
                }

                // ============================    Now, entering RM POS details based on updated block entry...
                int intBlksNo;
                DateTime forTmp1;
                DateTime forTmp2;
                string cin_Tm = "";
                // Splits a cut-off such as "yyyy/MM/dd 9:05:33" into the date part and a time
                // decimal with hours and minutes, giving "09.05", which parses to 9.05 for the
                // R_TM comparison. Seconds are dropped. Without a space in the cut-off, cin_Tm
                // stays empty and the simpler block query is used.
                if (strUpdtDt.Contains(" "))
                {
                    cin_Tm = strUpdtDt;
                    strLstDtSplit = cin_Tm.Split(' ');
                    strLstChgDt = strLstDtSplit[0];
                    cin_Tm = strLstDtSplit[1];
                    string[] cGeo = cin_Tm.Split(':');
                    if (cGeo[0].Length == 1)
                        cin_Tm = "0" + cGeo[0];
                    else
                        cin_Tm = cGeo[0];

                    cin_Tm = cin_Tm + "." + cGeo[1];
                }
                if (cin_Tm == "")
                {
                    // Without a time part, blocks of types R and M are selected only by UPDATE_DT
                    // at or after the cut-off, with the same room-type mapping and departure
                    // filter as above.
                    crQry = "SELECT CONVERT(VARCHAR,FROM_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,TO_DT,111) " +
                        "AS DEPARTURE_DT,ROOM_TY_ID,ISNULL(BLOCK_SNO,0) AS BLOCK_SNO FROM FO_ROOM_BLOCK (NOLOCK) WHERE COMPANY_ID=@CompId" +
                        " AND BLOCK_TY_ID IN('R','M') AND UPDATE_DT >=@UpdtDt AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK)" +
                        " WHERE COMPANY_ID =@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID ="
                        + "@GDSCode AND A_IND=1)" + " AND TO_DT>=@PMSCurDt";
                }
                else
                {
                    // With a time part, a block also qualifies when R_DT is after the cut-off
                    // date, or on the same date with R_TM at or after the hour.minute decimal.
                    crQry = "SELECT CONVERT(VARCHAR,FROM_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,TO_DT,111) " +
                       "AS DEPARTURE_DT,ROOM_TY_ID,ISNULL(BLOCK_SNO,0) AS BLOCK_SNO FROM FO_ROOM_BLOCK (NOLOCK) WHERE COMPANY_ID=@CompId" +
                       " AND BLOCK_TY_ID IN('R','M') AND (UPDATE_DT >=@UpdtDt OR R_DT > @LstChgDt OR (R_DT = @LstChgDt AND R_TM>=@RTm))" + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK)" +
                       " WHERE COMPANY_ID =@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID ="
                       + "@GDSCode AND A_IND=1)" + " AND TO_DT>=@PMSCurDt";
                }

                DataTable dtblBlksFinalCheck = new DataTable();
                if (cin_Tm == "")
                {
                    dtblBlksFinalCheck = fnGetPartialInvDataTable(crQry, connection,
                                                                  fnInvParam("@CompId", SqlDbType.VarChar, crCompId),
                                                                  fnInvParam("@UpdtDt", SqlDbType.VarChar, strUpdtDt),
                                                                  fnInvParam("@HotelCode", SqlDbType.VarChar, crHotelCode),
                                                                  fnInvParam("@GDSCode", SqlDbType.VarChar, crGDSCode),
                                                                  fnInvParam("@PMSCurDt", SqlDbType.VarChar, strPMSCurDt));
                }
                else
                {
                    // @RTm is parsed with the invariant culture, so "09.05" reads as 9.05 whatever
                    // the thread's culture uses as its decimal separator.
                    dtblBlksFinalCheck = fnGetPartialInvDataTable(crQry, connection,
                                                                  fnInvParam("@CompId", SqlDbType.VarChar, crCompId),
                                                                  fnInvParam("@UpdtDt", SqlDbType.VarChar, strUpdtDt),
                                                                  fnInvParam("@LstChgDt", SqlDbType.VarChar, strLstChgDt),
                                                                  fnInvParam("@RTm", SqlDbType.Decimal, decimal.Parse(cin_Tm, CultureInfo.InvariantCulture)),
                                                                  fnInvParam("@HotelCode", SqlDbType.VarChar, crHotelCode),
                                                                  fnInvParam("@GDSCode", SqlDbType.VarChar, crGDSCode),
                                                                  fnInvParam("@PMSCurDt", SqlDbType.VarChar, strPMSCurDt));
                }
                if (dtblBlksFinalCheck.Rows.Count > 0)
                {
                    for (int ia = 0; ia < dtblBlksFinalCheck.Rows.Count; ia++)
                    {
                        strArrivDt = dtblBlksFinalCheck.Rows[ia]["ARRIVAL_DT"].ToString().Trim();
                        strDepDt = dtblBlksFinalCheck.Rows[ia]["DEPARTURE_DT"].ToString().Trim();
                        strRmType = dtblBlksFinalCheck.Rows[ia]["ROOM_TY_ID"].ToString().Trim();
                        // BLOCK_SNO defaults to 0 through ISNULL. It keys the lookup of the widest
                        // dates below.
                        intBlksNo = Convert.ToInt32(dtblBlksFinalCheck.Rows[ia]["BLOCK_SNO"].ToString().Trim());

                        dtRmPos = new DataTable();

                        // Select the widest block dates from AAFC0M0047 based on block no...
                        // This select stmt, can be added in main query too...
                        forTmp1 = Convert.ToDateTime(strArrivDt);
                        forTmp2 = Convert.ToDateTime(strDepDt);
                        // The block's own dates are reformatted to "yyyy-MM-dd" and used if no
                        // AAFC0M0047 row is found.
                        strArrivDt = forTmp1.ToString("yyyy-MM-dd");
                        strDepDt = forTmp2.ToString("yyyy-MM-dd");
                        try
                        {
                            // From the most recent AAFC0M0047 row for this block (by U_DT), takes
                            // the earlier of the old and new start dates and the later of the old
                            // and new end dates. For example, an old range from the 3rd to the 7th
                            // and a new one from the 5th to the 10th give the 3rd to the 10th.
                            // This way both the old span and the new span are recomputed.
                            crQry = "SELECT  TOP 1 CASE WHEN FR_DT_O <= FR_DT_N THEN CONVERT(VARCHAR,FR_DT_O,111) ELSE CONVERT(VARCHAR,FR_DT_N,111) " +
                                "END AS MINDATE,CASE WHEN TO_DT_O >= TO_DT_N THEN CONVERT(VARCHAR,TO_DT_O,111) ELSE CONVERT(VARCHAR,TO_DT_N,111) END AS " +
                                "MAXDATE FROM AAFC0M0047 A WHERE COMPANY_ID=@CompId AND BL_SNO=@BlSno ORDER BY A.U_DT DESC";
                            DataTable dbBlkCIDates = fnGetPartialInvDataTable(crQry, connection,
                                                                              fnInvParam("@CompId", SqlDbType.VarChar, crCompId),
                                                                              fnInvParam("@BlSno", SqlDbType.Int, intBlksNo));
                            if (dbBlkCIDates.Rows.Count > 0)
                            {
                                // If this lookup throws, the empty catch below keeps whatever
                                // values strArrivDt and strDepDt hold at that point, and
                                // processing continues with the next step.
                                forTmp1 = Convert.ToDateTime(dbBlkCIDates.Rows[0]["MINDATE"].ToString());
                                forTmp2 = Convert.ToDateTime(dbBlkCIDates.Rows[0]["MAXDATE"].ToString());
                                strArrivDt = forTmp1.ToString("yyyy-MM-dd");
                                strDepDt = forTmp2.ToString("yyyy-MM-dd");
                            }
                        }
                        catch (Exception dtB)
                        {

                        }

                        // Blocks are passed with mode 0, the number "0", status 1 and no block
                        // room number.
                        dtRmPos = FnGetRmPosForGDSAsync_NEW(crCompId, strArrivDt, strDepDt, strRmType, objDb
                                                 , 0, "0"
                                                 , crGDSCode, cintSbEachBlksInv, cintConnect, intTrvAgendInd, intIntTBFlag, intOverBkInd, 1, "", connection);
                        if (dtRmPos.Rows.Count > 0)
                        {
                            var masterRecords = dtRmPos.AsEnumerable().Where(c => c.Field<string>("STATUS_DT") != "" && c.Field<string>("ROOM_TY_ID") != "").Select(c => c).ToList();
                            masterRecords.ForEach(c => dtRmPosMaster.ImportRow(c));
                        }
                    }
                }

                // CHECK IN PROCESS
                string crRegNo;
                dtCkIn = new DataTable();
                try
                {
                    crRegNo = "";
                    // Picks check-ins updated at or after the cut-off, using the same room-type
                    // mapping and departure filter as the reservations query.
                    crQry = "SELECT RESERVE_NO,REG_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT," +
                    "CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT,ROOM_TY_ID  FROM FO_CHECKIN (NOLOCK) WHERE COMPANY_ID=" +
                    "@CompId AND UPDATE_DT>=@UpdtDt AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE " +
                    "COMPANY_ID =@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID ="
                    + "@GDSCode AND A_IND=1) AND DEPARTURE_DT>=@PMSCurDt";
                    dtCkIn = new DataTable();
                    dtCkIn = fnGetPartialInvDataTable(crQry, connection,
                                                      fnInvParam("@CompId", SqlDbType.VarChar, crCompId),
                                                      fnInvParam("@UpdtDt", SqlDbType.VarChar, strUpdtDt),
                                                      fnInvParam("@HotelCode", SqlDbType.VarChar, crHotelCode),
                                                      fnInvParam("@GDSCode", SqlDbType.VarChar, crGDSCode),
                                                      fnInvParam("@PMSCurDt", SqlDbType.VarChar, strPMSCurDt));
                    var regNos = new List<string>();
                    if (dtCkIn.Rows.Count > 0)
                    {
                        for (int ia = 0; ia < dtCkIn.Rows.Count; ia++)
                        {
                            crRegNo = "";
                            crRegNo = dtCkIn.Rows[ia]["REG_NO"].ToString().Trim();
                            // Despite its name, regNos collects RESERVE_NO values. The detail
                            // query below filters FO_CHECKIN1 by RESERVE_NO, while the
                            // registration number is what is passed to the room-position call.
                            regNos.Add(dtCkIn.Rows[ia]["RESERVE_NO"].ToString().Trim());
                            strArrivDt = dtCkIn.Rows[ia]["ARRIVAL_DT"].ToString().Trim();
                            strDepDt = dtCkIn.Rows[ia]["DEPARTURE_DT"].ToString().Trim();
                            strRmType = dtCkIn.Rows[ia]["ROOM_TY_ID"].ToString().Trim();
                            dtRmPos = new DataTable();
                            // Check-ins are passed with mode 0 and their registration number.
                            dtRmPos = FnGetRmPosForGDSAsync_NEW(crCompId, strArrivDt, strDepDt, strRmType, objDb
                                                             , 0, crRegNo
                                                             , crGDSCode, cintSbEachBlksInv, cintConnect, intTrvAgendInd, intIntTBFlag, intOverBkInd, 1, "", connection);
                            if (dtRmPos.Rows.Count > 0)
                            {
                                var currForRecords = dtRmPos.AsEnumerable().Where(c => c.Field<string>("STATUS_DT") != "" && c.Field<string>("ROOM_TY_ID") != "").ToList();
                                currForRecords.ForEach(c => dtRmPosMaster.ImportRow(c));
                            }
                        }
                    }

                    if (dtCkIn.Rows.Count > 0)
                    {
                        foreach (var crRevNo in regNos)
                        {
                            strResNo = crRevNo;
                            // Empty reservation numbers are skipped, because they cannot key the
                            // FO_CHECKIN1 lookup.
                            if (strResNo != "")
                            {
                                // Takes up to the two most recently updated FO_CHECKIN1 rows per
                                // reservation. Each row's REG_NO, dates and room type produce one
                                // more room-position call.
                                crQry = "SELECT TOP 2 REG_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR," +
                                    "DEPARTURE_DT,111) AS DEPARTURE_DT,ROOM_TY_ID  FROM FO_CHECKIN1 (NOLOCK) " +
                                    "WHERE  COMPANY_ID=@CompId AND RESERVE_NO=@ResNo AND ROOM_TY_ID IN" +
                                    "(SELECT RM_TY FROM YYINTM0107 (NOLOCK) WHERE COMPANY_ID =@CompId AND INT_HOTEL_ID="
                                    + "@HotelCode AND CM_ID =@GDSCode AND A_IND=1 ) AND DEPARTURE_DT>=@PMSCurDt ORDER BY UPDATE_DT DESC";

                                DataTable dtCkInDet = new DataTable();
                                dtCkInDet = fnGetPartialInvDataTable(crQry, connection,
                                                                     fnInvParam("@CompId", SqlDbType.VarChar, crCompId),
                                                                     fnInvParam("@ResNo", SqlDbType.VarChar, strResNo),
                                                                     fnInvParam("@HotelCode", SqlDbType.VarChar, crHotelCode),
                                                                     fnInvParam("@GDSCode", SqlDbType.VarChar, crGDSCode),
                                                                     fnInvParam("@PMSCurDt", SqlDbType.VarChar, strPMSCurDt));
                                if (dtCkInDet.Rows.Count > 0)
                                {
                                    for (int ia = 0; ia < dtCkInDet.Rows.Count; ia++)
                                    {
                                        crRegNo = "";
                                        crRegNo = dtCkInDet.Rows[ia]["REG_NO"].ToString().Trim();
                                        strArrivDt = dtCkInDet.Rows[ia]["ARRIVAL_DT"].ToString().Trim();
                                        strDepDt = dtCkInDet.Rows[ia]["DEPARTURE_DT"].ToString().Trim();
                                        strRmType = dtCkInDet.Rows[ia]["ROOM_TY_ID"].ToString().Trim();
                                        dtRmPos = new DataTable();
                                        dtRmPos = FnGetRmPosForGDSAsync_NEW(crCompId, strArrivDt, strDepDt, strRmType, objDb
                                                                         , 0, crRegNo
                                                                         , crGDSCode, cintSbEachBlksInv, cintConnect, intTrvAgendInd, intIntTBFlag, intOverBkInd, 1, "", connection);
                                        if (dtRmPos.Rows.Count > 0)
                                        {
                                            var currForRecords = dtRmPos.AsEnumerable().Where(c => c.Field<string>("STATUS_DT") != "" && c.Field<string>("ROOM_TY_ID") != "").ToList();
                                            currForRecords.ForEach(c => dtRmPosMaster.ImportRow(c));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ExpCkIn)
                {
                    // Rethrows with the full text of the original exception, including its stack
                    // trace, as the message. The original exception type is not kept.
                    throw new Exception(ExpCkIn.ToString());
                }

                // Aggregation runs only if at least one of the reservation, block or check-in
                // queries returned rows. Rows from the reservation detail pass alone cannot
                // trigger it, since that pass only runs when the reservation query had rows.
                if (dt.Rows.Count > 0 || dtblBlksFinalCheck.Rows.Count > 0 || dtCkIn.Rows.Count > 0)
                {
                    // copy the master table structure as such
                    dtRmPosFilter = dtRmPosMaster.Clone();
                    // Do sorting based on status_dt asc
                    DataView lVw = dtRmPosMaster.DefaultView;
                    // The sort is on string text, because STATUS_DT is a string column. ToTable
                    // materialises the sorted view, so the loop below reads rows in that order.
                    lVw.Sort = "STATUS_DT ASC";
                    dtRmPosMaster = lVw.ToTable();

                    // Pick the records which has duplicating dates and room types and accumulate rooms...

                    // 1. Relocate room qty to new data table where status date and room type occurs for first time...
                    string strStDt = "", strStRmType = "";
                    DataRow lRow = null;
                    if (dtRmPosMaster.Rows.Count > 0)
                    {
                        // Each master row is matched against the rows already in the filter table.
                        // The dates are compared after Convert.ToDateTime, so different text forms
                        // of the same day match. The room type is compared exactly, as trimmed
                        // text.
                        foreach (DataRow foRows in dtRmPosMaster.AsEnumerable().Where(c => c.Field<string>("STATUS_DT") != "" && c.Field<string>("ROOM_TY_ID") != "").ToList())
                        {
                            strStDt = foRows["STATUS_DT"].ToString().Trim();
                            strStRmType = foRows["ROOM_TY_ID"].ToString().Trim();
                            // A linear scan of the filter table for each master row. The first row
                            // with the same date and room type receives the ROOMS total.
                            lRow = ((dtRmPosFilter.AsEnumerable().Where(c => Convert.ToDateTime(c.Field<string>("STATUS_DT")) == Convert.ToDateTime(strStDt)
                                       && c.Field<string>("ROOM_TY_ID") == strStRmType)).FirstOrDefault());
                            if (lRow == null)
                            {
                                // If room occurs for first time, import the date and rm type...
                                lRow = dtRmPosFilter.NewRow();
                                lRow["STATUS_DT"] = strStDt;
                                lRow["ROOM_TY_ID"] = strStRmType;
                                // ROOMS is parsed to Int32 and stored back as text in the string
                                // column. Any non-numeric ROOMS value throws, which is wrapped by
                                // the outer catch.
                                lRow["ROOMS"] = Convert.ToInt32(foRows["ROOMS"]);
                                dtRmPosFilter.Rows.Add(lRow);
                            }
                            else
                            {
                                // Adds to the running total. For example, rows for the same date
                                // and room type with ROOMS 2 and then 3 leave one filter row with
                                // ROOMS 5.
                                lRow["ROOMS"] = Convert.ToInt32(lRow["ROOMS"]) + Convert.ToInt32(foRows["ROOMS"]);
                            }
                        }
                    }
                }
            }
            catch (Exception Exp)
            {
                // Any failure in the method surfaces as a plain Exception whose message is the
                // inner exception's full text.
                throw new Exception(Exp.ToString());
            }

            return dtRmPosFilter;
        }

        /// <summary>
        /// Runs one query and returns its rows in a new DataTable. The command and adapter are
        /// disposed here, but the connection is not. Fill opens the connection if it is closed and
        /// restores its earlier state afterward.
        /// </summary>
        private static DataTable fnGetPartialInvDataTable(string crQry, SqlConnection connection, params SqlParameter[] parameters)
        {
            DataTable dtResult = new DataTable();
            using (SqlCommand cmd = new SqlCommand(crQry, connection))
            {
                // The SqlParameter objects are attached to this command. Each call site builds
                // fresh ones through fnInvParam, so none is attached to two commands.
                cmd.Parameters.AddRange(parameters);
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dtResult);
                }
            }
            return dtResult;
        }

        private static SqlParameter fnInvParam(string strName, SqlDbType dbType, object value)
        {
            SqlParameter param = new SqlParameter(strName, dbType);
            // A null value is sent as an empty string rather than DBNull.
            param.Value = value ?? string.Empty;
            return param;
        }
        #endregion
    }
}
