/*
 * Builds OTA_HotelInvCountNotifRQ room-availability messages from the hotel's room position, room
 * type and room block tables, posts them to a channel manager URL, and records what was sent in
 * YYINTT0102 (balance per room type and date) and YYINTT0103 (send log). crInvSTH recomputes a
 * whole window of days for every mapped room type and, when the reply is not a success, marks the
 * sent rows with A_IND=1 through fnFlagInvFailed. crInvSTHPartial sends only the dates whose
 * balance changed or whose row carries that mark. Both mask the password through fnGetLogXml
 * before logging a request, and both share the crConString, objDb, crSql and crTimeSpan fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text;

using System.Data.Sql;
using System.Data.SqlClient;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net.Http;

using CommonFunction;

using wsInit;
using System.Data;


namespace ChannelManagerLib
{
    /// <summary>
    /// Keeps per-instance state that both public methods overwrite: crSql holds the current
    /// statement text, crTimeSpan the message time stamp and objDb the helper connection. If
    /// crInvSTH and crInvSTHPartial ran on one instance at the same time, each would replace the
    /// other's SQL text and time stamp.
    /// </summary>
    public class GetInventorySTH
    {
        /// <summary>
        /// Connection string behind every database call in this class. It must be set before either
        /// public method runs, because it opens the SqlConnection in crInvSTH, opens objDb in
        /// crInvSTHPartial and is passed to the GMT and logging helpers.
        /// </summary>
        string _crConString;
        public string crConString { set { _crConString = value; } get { return _crConString; } }
        /// <summary>
        /// Shared helper connection. crInvSTHPartial runs every query through it. crInvSTH opens
        /// and closes it only around each fnCreateDBLog call, so its own SqlConnection stays free
        /// for the main queries.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Scratch SQL text. It is reassigned right before each query, including inside
        /// fnFlagInvFailed, so its value only matters until the next statement runs.
        /// </summary>
        string crSql = string.Empty;

        bool IsDBool = false;
        /// <summary>
        /// Holds the TimeStamp attribute of the OTA request. It is set from the server time each
        /// time a message is built.
        /// </summary>
        string crTimeSpan = string.Empty;
        /// <summary>
        /// Static, so every instance locks on the same object and lines from different threads do
        /// not interleave in InvSyncLog.txt.
        /// </summary>
        private static readonly object logFileLock = new object();
        public GetInventorySTH()
        { }

        //Sending Inevntory
        public string crInvSTH(string crCompId, string crGDSCode, string crHotelCode, string strFullInv)
        {
            // Sends a full inventory window for each mapped room type of one hotel and channel. It
            // returns "" after a normal run, "Records Not Available" when no day was processed,
            // "Inventory not applicable" when the RI method is not active, and "Server Error" when
            // an exception escapes. Most locals are declared here, not inside the loops, so the
            // batch counters and SQL buffers below carry over from one room type to the next.
            string strLoginUid = string.Empty;
            int iResMax = 0;
            string R_TOKEN = string.Empty;
            string strPassword = string.Empty;
            // Year and month of the local machine clock as six digits (yyyyMM). It names the
            // monthly folder in the request and response log paths.
            string strMonth = System.DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
            string strResult = "";
            int iOverBookInd = 0;
            string strCurDate = "";
            clsCommonData objCommon = new clsCommonData();
            int iTrvAgentInd = 0;
            int iV18Ind = 0;
            int iOverBookRooms = 0;
            DataTable dtOverBook = new DataTable();
            DataTable dtRoomMap = new DataTable();
            DataTable dtMapRoomTot = new DataTable();
            DataTable dtTrvBlocks = new DataTable();
            string strRoomTy = "";
            int iLogTabCnt = 0;
            int iConnectInd = 0;
            DataTable dtBlockRooms = new DataTable();
            DataTable dtTrvSold = new DataTable();
            string strGmtRef = "";
            string strGmtExpr = "";
            DataTable dtHotel = new DataTable();
            DataTable dtAuth = new DataTable();
            int iT1Ind = 0;
            string strN6Ind = "";
            int iRiActive = 0;
            DataTable dtRoomPos = new DataTable();
            string strTrvAgentId = "";
            string strPostUrl = "";
            DataTable dtFoControl = new DataTable();
            DataTable dtTotRooms = new DataTable();
            DataTable dtRoomTypes = new DataTable();
            string strEchoToken = "";
            // iBulkCnt and strBulkSql gather YYINTT0102 inserts so the rows run as one batch. The
            // batch runs once it holds 100 rows or when a room type reaches its last day,
            // whichever comes first.
            int iBulkCnt = 0;
            string strBulkSql = "";
            System.Collections.Hashtable Invbulk_Dat = null;
            // iLogCnt and strLogBulkSql do the same batching for the YYINTT0103 log rows, with the
            // same limit of 100 rows or the last day.
            int iLogCnt = 0;
            string strLogBulkSql = "";
            System.Collections.Hashtable LogDatbulk_Dat = null;
            // strFirstLogDt is the log time of day 1 and strLastLogDt the log time of the latest
            // later day. fnFlagInvFailed uses the pair as the LOG_DT range of the log rows it
            // marks.
            string strFirstLogDt = "";
            string strLastLogDt = "";
            string strBlkType = "";
            decimal decBlkRooms = new decimal(0);
            decimal decAvail = new decimal(0);
            string strInvTypeCode = "";
            string strBulkExec = "";
            string strLogBulkExec = "";
            string strLogDt = "";
            // Reset to 2 on every day of the window. Because the send conditions test iSendMode ==
            // 2, each day is always sent, whatever iPrevRooms holds.
            int iSendMode = 2;
            // Replaced with a new, empty table on every day, so each Rows.Count == 0 test below is
            // true and every day adds a YYINTT0102 insert.
            DataTable dtExisting = null;
            int iPrevRooms = 0;
            int iTotRooms = 0;
            int iRoomsUsed = 0;
            decimal decOverBookPer = new decimal(0);
            int iAvlRooms = 0;
            int iSerialNo = 0;
            int iVactRentInd = 0;
            string strCmHotelId = "";

            try
            {
                // GetDB1 runs every statement on SqlCmdOw, so all queries in this method share the
                // one open connection and the parameter set added below.
                clsDbUtil GetDB1 = new clsDbUtil();
                bool bInvFound = false;
                clsCommonData objd1 = new clsCommonData();
                CommonFunction.GreenwichMeanTime objGTime1 = new CommonFunction.GreenwichMeanTime();
                // Input for fnGetGMT. It returns a SQL expression that the server evaluates, here
                // and later, to give the current time used for stamps and stored dates.
                string GMTDateTime1 = objGTime1.fnGetGMTTime(crCompId, crConString, "1");
                using (SqlConnection SqlConOw = new SqlConnection(crConString))
                {
                    using (SqlCommand SqlCmdOw = new SqlCommand())
                    {
                        SqlConOw.Open();
                        SqlCmdOw.Connection = SqlConOw;
                        // The parameters are added only once. Every statement below reuses this
                        // command, so any SQL text run here may refer only to @CompId, @HotelCode
                        // and @CmId.
                        SqlCmdOw.Parameters.AddWithValue("@CompId", crCompId);
                        SqlCmdOw.Parameters.AddWithValue("@HotelCode", crHotelCode);
                        SqlCmdOw.Parameters.AddWithValue("@CmId", crGDSCode);

                        try
                        {
                            #region 'Fetch CM_HOTEL_ID'
                            try
                            {
                                // For a vacation-rental hotel the channel's own hotel id replaces
                                // the internal code in the HotelCode attribute. If this query
                                // fails it is ignored, iVactRentInd stays 0 and the internal code
                                // is sent.
                                crSql = "SELECT ISNULL(VACT_RENT_IND,0) AS VACT_RENT_IND,ISNULL(CM_HOTEL_ID,'') AS CM_HOTEL_ID FROM YYINTM0101 " +
                                    "WHERE COMPANY_ID=@CompId AND  A_IND=1 " +
                                    "AND CM_ID=@CmId AND INT_HOTEL_ID=@HotelCode";
                                DataTable dtVact = new DataTable();
                                dtVact = GetDB1.fnGetDataTable(SqlCmdOw, crSql);
                                if (dtVact.Rows.Count > 0)
                                {
                                    // The flag is read as text and converted, so only a numeric
                                    // value keeps the rental path. Anything else throws into the
                                    // empty catch above.
                                    iVactRentInd = Convert.ToInt16(dtVact.Rows[0]["VACT_RENT_IND"].ToString().Trim());
                                    if (iVactRentInd == 1)
                                    {
                                        strCmHotelId = dtVact.Rows[0]["CM_HOTEL_ID"].ToString().Trim();
                                    }
                                }
                            }
                            catch (Exception)
                            { }
                            #endregion

                            // Only an active 'RI' method row for this hotel and channel lets
                            // inventory be built. Otherwise the result becomes "Inventory not
                            // applicable", but the update and purge step at the end still runs.
                            crSql = "SELECT ISNULL(A_IND,0) AS A_IND FROM YYINTM0102 WHERE COMPANY_ID=@CompId " +
                            "AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId  AND I_METH='RI' AND A_IND=1";
                            iRiActive = GetDB1.fnGetIntegerVal(SqlCmdOw, crSql);

                            if (iRiActive == 1)
                            {
                                // RES_MAX is the number of days in the window, starting today. If
                                // no row is found, L_UID stays empty, the Inventories block is
                                // skipped and nothing is posted. A RES_MAX of 0 builds the message
                                // but the day loop never runs.
                                crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX FROM YYINTM0101 WHERE COMPANY_ID=@CompId " +
                                "AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND A_IND=1";
                                dtHotel = GetDB1.fnGetDataTable(SqlCmdOw, crSql);
                                if (dtHotel.Rows.Count != 0)
                                {
                                    strLoginUid = dtHotel.Rows[0]["L_UID"].ToString().Trim();
                                    iResMax = Convert.ToInt32(dtHotel.Rows[0]["RES_MAX"]);
                                }

                                #region Sending entire Inv
                                // Any non-empty strFullInv clears every stored balance for this
                                // hotel and channel first. The inserts that follow then rebuild
                                // YYINTT0102 from nothing.
                                if (strFullInv != "")
                                {

                                    crSql = "DELETE FROM YYINTT0102 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode " +
                                    "AND CM_ID=@CmId";
                                    GetDB1.fnExecuteQuery(SqlCmdOw, crSql);
                                }
                                #endregion Sending Entire Inv

                                #region TRAVELAGENT
                                try
                                {
                                    // A J_IND of 1 switches availability to the travel-agent block
                                    // logic below. If the query fails, the value stays 0 and the
                                    // room-position logic is used.
                                    crSql = "SELECT ISNULL(J_IND,0) AS TRVAGENDIND FROM FO_CONTROL WHERE COMPANY_ID=@CompId";
                                    iTrvAgentInd = GetDB1.fnGetIntegerVal(SqlCmdOw, crSql);
                                }
                                catch (Exception)
                                { }
                                #endregion TRAVELAGENT

                                #region Prepare Xml Nodes
                                // FO_CONTROL must have a row for the company. Rows[0] throws
                                // otherwise, and the exception is rethrown to the outer handler,
                                // which returns "Server Error".
                                crSql = "SELECT ISNULL(N6_IND,0) AS N6_IND,ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID = @CompId";
                                dtFoControl = GetDB1.fnGetDataTable(SqlCmdOw, crSql);
                                iConnectInd = Convert.ToInt16(dtFoControl.Rows[0]["CONNECT_IND"].ToString().Trim());

                                // Only an active row with INV_IND=1 supplies credentials. With no
                                // row, R_TOKEN stays empty, no Inventories element is built and
                                // nothing is posted. O1_IND turns on the overbooking allowance.
                                crSql = "SELECT A_ID,G_USR,G_PWD,ISNULL(O1_IND,0) AS OverBkInd FROM YYINTM0105 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode " +
                                " AND CM_ID=@CmId AND A_IND=1 AND INV_IND=1";
                                dtAuth = GetDB1.fnGetDataTable(SqlCmdOw, crSql);
                                if (dtAuth.Rows.Count > 0)
                                {
                                    R_TOKEN = dtAuth.Rows[0]["G_USR"].ToString().Trim();
                                    strPassword = dtAuth.Rows[0]["G_PWD"].ToString().Trim();
                                    iOverBookInd = System.Convert.ToInt16(dtAuth.Rows[0]["OverBkInd"].ToString());
                                }

                                // T1_IND is read from the company's YYINTM0105 rows without a
                                // hotel or channel filter, so one company-wide value controls the
                                // W_IND filter below.
                                crSql = "SELECT ISNULL(T1_IND,0) AS T1_IND FROM YYINTM0105 WHERE COMPANY_ID = @CompId";
                                iT1Ind = GetDB1.fnGetIntegerVal(SqlCmdOw, crSql);
                                // N6_IND is compared as the text "1". It decides whether status
                                // 'R' rooms count as used always or only when their A_IND is 1.
                                crSql = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID = @CompId";
                                strN6Ind = GetDB1.fnGetStringVal(SqlCmdOw, crSql).Trim();
                                crSql = "SELECT ISNULL(V18_IND,0) AS V18_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompId";
                                iV18Ind = GetDB1.fnGetIntegerVal(SqlCmdOw, crSql);
                                // Sums rooms in use per date and room type. The sum column has no
                                // name, so it is read later by position (ItemArray[0]). STATUS_DT
                                // is text in CONVERT style 101 (mm/dd/yyyy), and the day loop
                                // matches it against strTrnDt.
                                crSql = "SELECT ISNULL(SUM(ROOMS),0),CONVERT(VARCHAR,STATUS_DT,101) AS STATUS_DT, ROOM_TY_ID FROM FO_ROOM_POS " +
                                   "WHERE COMPANY_ID=@CompId AND ";

                                // With N6 on, 'R' rows count only when A_IND=1; otherwise every
                                // 'R' row counts. The other statuses always count.
                                if (strN6Ind == "1") crSql += " (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                                else crSql += " STATUS_IND IN ('A', 'M','B','R','V') ";

                                crSql += " AND IN_OUT_IND IN (' ', 'I') ";

                                // With T1 on, only rows with a null W_IND count; otherwise rows
                                // with W_IND = 2 count as well.
                                if (iT1Ind == 1) crSql += " AND (W_IND IS NULL) ";
                                else crSql += " AND (W_IND IS NULL OR W_IND = 2)";

                                crSql += " GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT";
                                dtRoomPos = GetDB1.fnGetDataTable(SqlCmdOw, crSql);

                                // The per-room-type overbooking percentages are loaded only when
                                // the channel allows overbooking. Otherwise dtOverBook stays empty
                                // and the allowance stays 0.
                                if (iOverBookInd == 1)
                                {
                                    crSql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER,ROOM_TY_ID FROM FO_ROOM_TYPE " +
                                    "WHERE COMPANY_ID=@CompId AND A_IND IS NULL ";
                                    dtOverBook = GetDB1.fnGetDataTable(SqlCmdOw, crSql);
                                }

                                // Maps an internal room type (RM_TY) to the channel's code (A_ID).
                                // The code is sent as InvTypeCode, or as an empty string when
                                // there is no mapping.
                                crSql = "SELECT ISNULL(A_ID,'') AS A_ID,RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompId " +
                                "AND  INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND A_IND=1 ";
                                dtRoomMap = GetDB1.fnGetDataTable(SqlCmdOw, crSql);

                                // Finds the travel agent whose blocks stand for this channel: a
                                // party of type 'C' whose name starts with the channel id or with
                                // a second fixed prefix. Only the first value returned is used.
                                crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID=@CompId " +
                                 "AND PARTY_TY_ID='C' AND (TRV_AGENT_NM LIKE @CmId + '%' OR TRV_AGENT_NM LIKE 'DRANOVIA%') ";
                                strTrvAgentId = GetDB1.fnGetStringVal(SqlCmdOw, crSql).Trim();

                                // Room totals limited to the room types mapped for this hotel and
                                // channel. The room-position branch uses them as its starting
                                // capacity.
                                crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS,ROOM_TY_ID FROM FO_ROOM_TYPE " +
                                    "WHERE COMPANY_ID=@CompId AND A_IND IS NULL AND ROOM_TY_ID IN" +
                                    "(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompId " +
                                    "AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND A_IND=1)";
                                dtMapRoomTot = GetDB1.fnGetDataTable(SqlCmdOw, crSql);

                                #region 'Prepare Blockings'
                                try
                                {
                                    // Counts the system objects named YYINTT0103. Log rows are
                                    // written only when the table exists; a failed check leaves
                                    // iLogTabCnt at 0 and turns off logging.
                                    crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                    iLogTabCnt = GetDB1.fnGetIntegerVal(SqlCmdOw, crSql);
                                }
                                catch (Exception)
                                { }
                                #endregion

                                // Endpoint for the 'RI' method. If it is empty, the request is
                                // built and logged but not posted.
                                crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode " +
                                "AND CM_ID=@CmId AND A_IND=1 AND I_METH='RI'";
                                strPostUrl = GetDB1.fnGetStringVal(SqlCmdOw, crSql);

                                #region TravelAgent
                                if (iTrvAgentInd == 1)
                                {
                                    // Block totals per date, block type and room type for the
                                    // agent found above, counting only dates inside each block's
                                    // range and leaving out TRN_TYPE 9. Rows are ordered by
                                    // BLK_TYPE within a date, so the first match for a room type
                                    // and date has the lowest block type.
                                    crSql = "SELECT CONVERT(VARCHAR,A.STATUS_DT,101) AS STATUS_DT,SUM(A.ROOM) AS CNT,B.BLK_TYPE as BLK_TYPE,A.ROOM_TY_ID " +
                                    "FROM FO_RM_BLK_POS A INNER JOIN FO_RM_BLK B ON A.COMPANY_ID=B.COMPANY_ID AND A.RM_BLK_NO=B.RM_BLK_NO AND A.ROOM_TY_ID = B.ROOM_TY_ID " +
                                    "WHERE A.COMPANY_ID=@CompId AND B.TRV_AGENT_ID='" + strTrvAgentId + "' AND A.STATUS_DT BETWEEN B.FR_DT AND B.TO_DT AND A.TRN_TYPE !=9 GROUP BY A.STATUS_DT,B.BLK_TYPE,A.ROOM_TY_ID ORDER BY A.STATUS_DT,B.BLK_TYPE,A.ROOM_TY_ID  ";
                                    dtTrvBlocks = GetDB1.fnGetDataTable(SqlCmdOw, crSql);

                                    //Block Rooms 
                                    crSql = "SELECT ISNULL(SUM(ROOM),0),ROOM_TY_ID, CONVERT(VARCHAR,STATUS_DT,101) AS STATUS_DT FROM FO_RM_BLK_POS " +
                                    "WHERE COMPANY_ID=@CompId  AND TRN_TYPE<>9 GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT";
                                    // Blocked rooms per room type and date across all agents,
                                    // leaving out TRN_TYPE 9. In the travel-agent branch this sum
                                    // becomes iRoomsUsed.
                                    dtBlockRooms = GetDB1.fnGetDataTable(SqlCmdOw, crSql);

                                    // Same filters as the room-position query, but with a named
                                    // ROOMS column. The travel-agent branch takes it as rooms sold
                                    // when it caps type 3 and 4 blocks.
                                    crSql = "SELECT ISNULL(SUM(ROOMS),0) AS ROOMS,ROOM_TY_ID, CONVERT(VARCHAR,STATUS_DT,101) AS STATUS_DT FROM FO_ROOM_POS " +
                                    "WHERE COMPANY_ID  = @CompId  ";

                                    if (strN6Ind == "1") crSql += " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                                    else crSql += " AND STATUS_IND IN ('A', 'M','B','R','V') ";

                                    crSql += "AND IN_OUT_IND IN (' ', 'I')  ";


                                    if (iT1Ind == 1) crSql += " AND (W_IND IS NULL) ";
                                    else crSql += " AND (W_IND IS NULL OR W_IND = 2) ";

                                    crSql += "GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                                    dtTrvSold = GetDB1.fnGetDataTable(SqlCmdOw, crSql);

                                }
                                #endregion TravelAgent

                                //Mstr : Total Rooms
                                crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS , ROOM_TY_ID FROM FO_ROOM_TYPE " +
                                "WHERE COMPANY_ID=@CompId AND A_IND IS NULL ";
                                // Totals for every active room type, mapped or not. The
                                // travel-agent branch looks up iTotRooms here.
                                dtTotRooms = GetDB1.fnGetDataTable(SqlCmdOw, crSql);

                                //********Mapped Roomtypes
                                crSql = "SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID=@CompId " +
                                 "AND A_IND IS NULL AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompId " +
                                 "AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND A_IND=1)";
                                // One OTA message is built and posted for each active, mapped room
                                // type. Posting happens inside this loop, so a hotel with three
                                // mapped types makes three HTTP calls.
                                dtRoomTypes = GetDB1.fnGetDataTable(SqlCmdOw, crSql);

                                for (int i = 0; i < dtRoomTypes.Rows.Count; i++)
                                {
                                    strRoomTy = dtRoomTypes.Rows[i]["ROOM_TY_ID"].ToString().Trim();

                                    // The server time is read again for each room type, so each
                                    // message gets its own TimeStamp and EchoToken.
                                    strGmtRef = ""; strGmtExpr = objGTime1.fnGetGMT(GreenwichMeanTime.wGMT.NORMAL, GMTDateTime1, ref strGmtRef);
                                    crSql = "SELECT " + strGmtExpr + " AS CURDT";
                                    strCurDate = GetDB1.fnGetStringVal(SqlCmdOw, crSql);
                                    // The server's time text is parsed with the current culture,
                                    // so its format has to be one that the process culture can
                                    // read.
                                    System.DateTime dtt = System.Convert.ToDateTime(strCurDate);
                                    // Formats the time as year-month-day, then T, then hours,
                                    // minutes, seconds and milliseconds, then the UTC offset of
                                    // the parsed value.
                                    crTimeSpan = dtt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");

                                    // Fourteen digits (yyyyMMddHHmmss). It goes out as EchoToken,
                                    // so messages built in the same second share a token.
                                    strEchoToken = dtt.ToString("yyyyMMddHHmmss");


                                    #region Inv Messages
                                    XmlDocument crWXmlDoc = new XmlDocument();
                                    // On the empty document ChildNodes[0] is null, so InsertBefore
                                    // appends the declaration as the first node.
                                    crWXmlDoc.InsertBefore(crWXmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), crWXmlDoc.ChildNodes[0]);
                                    // The outer wrapper carries Authentication beside the OTA
                                    // request itself. The XPath queries later start from this root
                                    // name.
                                    XmlElement crRequestElem = crWXmlDoc.CreateElement("OTA_InvCountNotifRQ");
                                    crWXmlDoc.AppendChild(crRequestElem);

                                    XmlElement crAuthElem = crWXmlDoc.CreateElement("Authentication");
                                    crRequestElem.AppendChild(crAuthElem);

                                    XmlElement crNewElem = crWXmlDoc.CreateElement("Username");
                                    crNewElem.InnerText = R_TOKEN.Trim();
                                    crAuthElem.AppendChild(crNewElem);

                                    crNewElem = crWXmlDoc.CreateElement("Password");
                                    crNewElem.InnerText = strPassword.Trim();
                                    crAuthElem.AppendChild(crNewElem);

                                    XmlElement crNewElem1 = crWXmlDoc.CreateElement("OTA_HotelInvCountNotifRQ");
                                    // The namespace declarations are written as plain attributes.
                                    // Elements created without a namespace stay in the empty
                                    // namespace, which is why the unprefixed XPath below still
                                    // finds them.
                                    crNewElem1.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                                    crNewElem1.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchemainstance");
                                    crNewElem1.SetAttribute("xsi:schemaLocation", "http://www.opentravel.org/OTA/2003/05/OTA_HotelInvCountNotifRQ.xsd");
                                    crNewElem1.SetAttribute("Version", "1.000");
                                    crNewElem1.SetAttribute("EchoToken", strEchoToken);
                                    crNewElem1.SetAttribute("TimeStamp", crTimeSpan);
                                    crNewElem1.SetAttribute("Target", "Production");
                                    crRequestElem.AppendChild(crNewElem1);
                                    #endregion Inv Messages

                                    #region 'Assign Connection Details'
                                    // Days are added only when both a login id and a user name are
                                    // present. Otherwise the message has no Inventories, nothing
                                    // is posted, and the result keeps its earlier value.
                                    if (strLoginUid.Trim() != "" && R_TOKEN != "")
                                    {
                                        XmlElement crInvElem = crWXmlDoc.CreateElement("Inventories");
                                        if (iVactRentInd == 1) crInvElem.SetAttribute("HotelCode", strCmHotelId.Trim());
                                        else crInvElem.SetAttribute("HotelCode", crHotelCode.Trim());
                                        crNewElem1.AppendChild(crInvElem);
                                        // Day 1 of the window is today's server date. The loop
                                        // adds one day per pass, so a RES_MAX of 3 covers today
                                        // and the next two days.
                                        System.DateTime BDT2 = System.Convert.ToDateTime(strCurDate);
                                        int IterWindow2 = iResMax;
                                        strFirstLogDt = "";
                                        strLastLogDt = "";
                                        for (int BsDat = 1; BsDat <= IterWindow2; BsDat++)
                                        {
                                            // BDd is split into month, day and year for the Start
                                            // and End attributes. strTrnDt, built with the default
                                            // option, is the key for table lookups and stored
                                            // rows.
                                            string BDd = wsInit.csDate.wFormatDate(BDT2, wsInit.csDate.wDateFormat.MMddyyyy, false);
                                            string[] BDatAr = null;
                                            // The separator may be '/' or '-'. If it is neither,
                                            // BDatAr stays null, the next line throws, and the run
                                            // ends with "Server Error".
                                            if (BDd.Contains("/"))
                                            {
                                                BDatAr = BDd.Split('/');
                                            }
                                            else if (BDd.Contains("-"))
                                            {
                                                BDatAr = BDd.Split('-');
                                            }
                                            string bmnth, bday, byr;
                                            bmnth = BDatAr[0];
                                            bday = BDatAr[1];
                                            byr = BDatAr[2];
                                            // Pads to two digits, so month "3" and day "7" become
                                            // "03" and "07", and the attributes read year-03-07.
                                            if (bmnth.Length == 1)
                                                bmnth = "0" + bmnth;
                                            if (bday.Length == 1)
                                                bday = "0" + bday;
                                            string strTrnDt = wsInit.csDate.wFormatDate(BDT2, wsInit.csDate.wDateFormat.MMddyyyy);
                                            // Values reset for each day. iTotRooms is not reset,
                                            // but every travel-agent day sets it again from
                                            // dtTotRooms for the same room type.
                                            iSendMode = 2;
                                            dtExisting = new DataTable();
                                            iPrevRooms = 0;
                                            iRoomsUsed = 0;

                                            // Travel-agent mode: availability comes from room
                                            // blocks held for the channel's agent, not from the
                                            // hotel's free rooms.
                                            if (iTrvAgentInd == 1)
                                            {
                                                DataRow[] drTot = dtTotRooms.Select("ROOM_TY_ID='" + strRoomTy + "'");
                                                if (drTot != null && drTot.Length > 0)
                                                {
                                                    iTotRooms = Convert.ToInt32(drTot[0].ItemArray[0].ToString().Trim());
                                                }

                                                // iRoomsUsed becomes the rooms blocked by all agents
                                                // on this date. Finding a row also clears strResult.
                                                DataRow[] PrDatr = dtBlockRooms.Select("ROOM_TY_ID='" + strRoomTy + "' AND STATUS_DT='" + strTrnDt + "'");
                                                if (PrDatr != null && PrDatr.Length > 0)
                                                {
                                                    iRoomsUsed = Convert.ToInt32(PrDatr[0].ItemArray[0].ToString().Trim());
                                                    bInvFound = true;
                                                    strResult = "";
                                                }

                                                //Availibilty Logic
                                                strBlkType = "";
                                                decBlkRooms = 0;
                                                decAvail = 0;
                                                // Takes the block type and the agent's blocked rooms
                                                // for this room type and date. With no row, the type
                                                // stays "" and availability stays 0.
                                                DataRow[] PrDatr1 = dtTrvBlocks.Select("ROOM_TY_ID='" + strRoomTy + "' AND STATUS_DT='" + strTrnDt + "'");
                                                if (PrDatr1 != null && PrDatr1.Length > 0)
                                                {
                                                    strBlkType = PrDatr1[0].ItemArray[2].ToString().Trim();
                                                    decBlkRooms = Convert.ToDecimal(PrDatr1[0].ItemArray[1].ToString().Trim());
                                                }
                                                // Types 1 and 2 send the agent's blocked rooms as
                                                // they are. Types 3 and 4 are capped by the hotel's
                                                // free rooms. Any other type sends 0.
                                                if (strBlkType.Trim() == "1" || strBlkType.Trim() == "2")
                                                    decAvail = decBlkRooms;
                                                else if (strBlkType.Trim() == "3" || strBlkType.Trim() == "4")
                                                {
                                                    int StSoldR = 0;
                                                    DataRow[] Dr = dtTrvSold.Select("ROOM_TY_ID='" + strRoomTy + "' AND STATUS_DT='" + strTrnDt + "'");
                                                    if (Dr != null && Dr.Length > 0)
                                                    {
                                                        StSoldR = Convert.ToInt32(Dr[0][0].ToString().Trim());
                                                    }
                                                    // Free rooms are the total minus rooms sold, and the
                                                    // smaller of that and the blocked rooms is sent.
                                                    // Total 20, sold 12 and blocked 5 gives 8 free, so 5
                                                    // is sent; with blocked 10, 8 is sent.
                                                    int NRms = iTotRooms - StSoldR;
                                                    if (NRms > iRoomsUsed)
                                                        decAvail = iRoomsUsed;
                                                    else
                                                        decAvail = NRms;
                                                }

                                                // Always true, because iSendMode is 2 on every day.
                                                if (decAvail != iPrevRooms || iSendMode == 2)
                                                {
                                                    if (dtExisting.Rows.Count == 0)
                                                    {
                                                        iBulkCnt++;
                                                        // A new row is built for every day. Keys starting
                                                        // with '#' carry SQL text (the time expression or
                                                        // NULL) rather than a literal value.
                                                        Invbulk_Dat = new System.Collections.Hashtable();
                                                        Invbulk_Dat.Add("COMPANY_ID", crCompId.Trim());
                                                        Invbulk_Dat.Add("INT_HOTEL_ID", crHotelCode);
                                                        Invbulk_Dat.Add("CM_ID", crGDSCode);
                                                        Invbulk_Dat.Add("ROOM_TY", strRoomTy);
                                                        Invbulk_Dat.Add("TRN_DT", strTrnDt);
                                                        Invbulk_Dat.Add("BAL_RM", decAvail.ToString());
                                                        Invbulk_Dat.Add("C_BY", crGDSCode);
                                                        Invbulk_Dat.Add("#C_DT", strGmtExpr);
                                                        Invbulk_Dat.Add("U_BY", crGDSCode);
                                                        Invbulk_Dat.Add("#U_DT", strGmtExpr);
                                                        Invbulk_Dat.Add("#A_IND", "NULL");
                                                        // Insert_DataBulk adds this row to the pending
                                                        // statement held in strBulkSql.
                                                        strBulkSql = clsCommonData.Insert_DataBulk("YYINTT0102", Invbulk_Dat, strBulkSql);
                                                        // Runs the batch at 100 rows or on the last day of
                                                        // the room type. With RES_MAX 250 the batches run
                                                        // after days 100, 200 and 250, and the counter
                                                        // starts again at 0 for the next room type.
                                                        if (iBulkCnt == 100 || BsDat == IterWindow2)
                                                        {
                                                            strBulkExec = ""; strBulkExec = strBulkSql + ";";
                                                            if (strBulkExec != "")
                                                            {
                                                                GetDB1.fnExecuteQuery(SqlCmdOw, strBulkExec);
                                                            }
                                                            iBulkCnt = 0; strBulkSql = "";
                                                        }

                                                        try
                                                        {
                                                            strLogDt = "";
                                                            // Logging needs the YYINTT0103 table. Errors in this
                                                            // block are swallowed, so a logging failure never
                                                            // stops the day from being added to the message.
                                                            if (iLogTabCnt > 0)
                                                            {
                                                                crSql = "SELECT " + strGmtExpr;
                                                                strLogDt = GetDB1.fnGetStringVal(SqlCmdOw, crSql);

                                                                // The next serial number is one past the highest
                                                                // stored for this room type and date, so repeated
                                                                // sends of the same day get 1, 2, 3 and so on. Rows
                                                                // still waiting in the batch are not counted.
                                                                crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID=@CompId " +
                                                               "AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId  AND ROOM_TY='" + strRoomTy + "' AND TRN_DT= '" + strTrnDt + "'";
                                                                iSerialNo = GetDB1.fnGetIntegerVal(SqlCmdOw, crSql);
                                                                iSerialNo++;

                                                                // Day 1 sets the start of the log-date range and
                                                                // every later day moves the end, so after the loop
                                                                // the pair spans this room type's log rows.
                                                                if (BsDat == 1)
                                                                    strFirstLogDt = strLogDt;
                                                                else
                                                                    strLastLogDt = strLogDt;

                                                                iLogCnt++;
                                                                LogDatbulk_Dat = new System.Collections.Hashtable();
                                                                LogDatbulk_Dat.Add("COMPANY_ID", crCompId.Trim());
                                                                LogDatbulk_Dat.Add("INT_HOTEL_ID", crHotelCode);
                                                                LogDatbulk_Dat.Add("CM_ID", crGDSCode);
                                                                LogDatbulk_Dat.Add("ROOM_TY", strRoomTy);
                                                                LogDatbulk_Dat.Add("TRN_DT", strTrnDt);
                                                                LogDatbulk_Dat.Add("LOG_DT", strLogDt);
                                                                LogDatbulk_Dat.Add("S_NO", iSerialNo);
                                                                LogDatbulk_Dat.Add("BAL_RM", decAvail.ToString());
                                                                LogDatbulk_Dat.Add("C_BY", crGDSCode);
                                                                LogDatbulk_Dat.Add("#C_DT", strGmtExpr);
                                                                LogDatbulk_Dat.Add("U_BY", crGDSCode);
                                                                LogDatbulk_Dat.Add("#U_DT", strGmtExpr);
                                                                LogDatbulk_Dat.Add("#A_IND", "NULL");
                                                                strLogBulkSql = clsCommonData.Insert_DataBulk("YYINTT0103", LogDatbulk_Dat, strLogBulkSql);
                                                                // Runs the log batch under the same rule as the
                                                                // balance batch: at 100 rows or on the last day.
                                                                if (iLogCnt == 100 || BsDat == IterWindow2)
                                                                {
                                                                    strLogBulkExec = ""; strLogBulkExec = strLogBulkSql + ";";
                                                                    if (strLogBulkExec != "")
                                                                    {
                                                                        GetDB1.fnExecuteQuery(SqlCmdOw, strLogBulkExec);
                                                                    }
                                                                    iLogCnt = 0; strLogBulkSql = "";
                                                                }
                                                            }
                                                        }
                                                        catch (Exception)
                                                        { }
                                                    }

                                                    // One Inventory element per day, with Start equal to
                                                    // End, so each element covers a single date.
                                                    XmlElement crInvCountElem1 = crWXmlDoc.CreateElement("Inventory");
                                                    crInvElem.AppendChild(crInvCountElem1);
                                                    XmlElement crStatCountElem = crWXmlDoc.CreateElement("StatusApplicationControl");
                                                    crStatCountElem.SetAttribute("InvCodeApplication", "InvCode");
                                                    strInvTypeCode = "";
                                                    // The channel's code for this room type. Because the
                                                    // loop only walks mapped types, a match is normally
                                                    // found.
                                                    DataRow[] Dsmap = dtRoomMap.Select("RM_TY='" + strRoomTy + "'");
                                                    if (Dsmap != null && Dsmap.Length > 0)
                                                        strInvTypeCode = Dsmap[0].ItemArray[0].ToString().Trim();
                                                    crStatCountElem.SetAttribute("InvTypeCode", strInvTypeCode.Trim());
                                                    crStatCountElem.SetAttribute("Start", byr + "-" + bmnth + "-" + bday);
                                                    crStatCountElem.SetAttribute("End", byr + "-" + bmnth + "-" + bday);
                                                    crInvCountElem1.AppendChild(crStatCountElem);

                                                    XmlElement crInvCountElem = crWXmlDoc.CreateElement("InvCounts");
                                                    crInvCountElem1.AppendChild(crInvCountElem);
                                                    // Negative availability is sent as 0. The YYINTT0102
                                                    // row queued above keeps the unclamped value.
                                                    if (decAvail < 0) decAvail = 0;
                                                    XmlElement crInvCountElem_Regn = crWXmlDoc.CreateElement("InvCount");
                                                    crInvCountElem_Regn.SetAttribute("Count", Convert.ToString(decAvail));
                                                    crInvCountElem_Regn.SetAttribute("ActionType", "Allocation");
                                                    crInvCountElem.AppendChild(crInvCountElem_Regn);
                                                    bInvFound = true;
                                                }
                                            }
                                            else
                                            {
                                                // Room-position mode: rooms in use on this date for
                                                // this type, or 0 when the query returned no row.
                                                DataRow[] PrDatr = dtRoomPos.Select("ROOM_TY_ID='" + strRoomTy + "' AND STATUS_DT='" + strTrnDt + "'");
                                                if (PrDatr != null && PrDatr.Length > 0)
                                                    iRoomsUsed = Convert.ToInt32(PrDatr[0].ItemArray[0].ToString().Trim());

                                                int iMapTotRooms = 0;
                                                // The capacity comes from the mapped-type totals and
                                                // is 0 when the type has no row.
                                                DataRow[] drMap = dtMapRoomTot.Select("ROOM_TY_ID='" + strRoomTy + "'");
                                                if (drMap != null && drMap.Length > 0)
                                                {
                                                    iMapTotRooms = Convert.ToInt32(drMap[0].ItemArray[0].ToString().Trim());
                                                }

                                                // Over Boking Logic 
                                                if (iOverBookInd == 1)
                                                {
                                                    if (dtOverBook != null && dtOverBook.Rows.Count > 0)
                                                    {
                                                        // Looks up this room type's overbooking percentage.
                                                        // iOverBookRooms is only assigned when a row is
                                                        // found.
                                                        DataRow[] Dr = dtOverBook.Select("ROOM_TY_ID='" + strRoomTy + "'");
                                                        if (Dr != null && Dr.Length > 0)
                                                        {
                                                            decOverBookPer = Convert.ToDecimal(Dr[0].ItemArray[0].ToString().Trim());
                                                            // Overbooking rooms are rounded down. 40 rooms at
                                                            // 12.5 percent give 5, and 30 rooms at 10 percent
                                                            // give 3.
                                                            iOverBookRooms = Convert.ToInt16(Math.Floor(iMapTotRooms * (decOverBookPer / 100)));
                                                        }
                                                    }
                                                }

                                                // Capacity plus overbooking minus rooms in use, with
                                                // a floor of 0. For example 40 + 4 - 30 gives 14,
                                                // while 40 + 4 - 50 gives -6, which is sent as 0.
                                                iAvlRooms = iMapTotRooms + iOverBookRooms - iRoomsUsed;
                                                if (iAvlRooms <= 0) iAvlRooms = 0;

                                                // Always true, because iSendMode is 2, so every day
                                                // of the window is sent.
                                                if (iAvlRooms != iPrevRooms || iSendMode == 2)
                                                {
                                                    XmlElement crInvCountElem1 = crWXmlDoc.CreateElement("Inventory");
                                                    crInvElem.AppendChild(crInvCountElem1);
                                                    XmlElement crStatCountElem = crWXmlDoc.CreateElement("StatusApplicationControl");
                                                    crStatCountElem.SetAttribute("InvCodeApplication", "InvCode");
                                                    strInvTypeCode = "";
                                                    DataRow[] Dsmap = dtRoomMap.Select("RM_TY='" + strRoomTy + "'");
                                                    if (Dsmap != null && Dsmap.Length > 0)
                                                        strInvTypeCode = Dsmap[0].ItemArray[0].ToString().Trim();
                                                    crStatCountElem.SetAttribute("InvTypeCode", strInvTypeCode.Trim());
                                                    crStatCountElem.SetAttribute("Start", byr + "-" + bmnth + "-" + bday);
                                                    crStatCountElem.SetAttribute("End", byr + "-" + bmnth + "-" + bday);
                                                    crInvCountElem1.AppendChild(crStatCountElem);

                                                    XmlElement crInvCountElem = crWXmlDoc.CreateElement("InvCounts");
                                                    crInvCountElem1.AppendChild(crInvCountElem);
                                                    XmlElement regin_Elem = crWXmlDoc.CreateElement("InvCount");
                                                    regin_Elem.SetAttribute("Count", Convert.ToString(iAvlRooms));
                                                    regin_Elem.SetAttribute("ActionType", "Allocation");
                                                    crInvCountElem.AppendChild(regin_Elem);

                                                    // In this branch the XML is written before the
                                                    // stored row, and both use the already clamped
                                                    // iAvlRooms.
                                                    if (dtExisting.Rows.Count == 0)
                                                    {
                                                        iBulkCnt++;
                                                        Invbulk_Dat = new System.Collections.Hashtable();
                                                        Invbulk_Dat.Add("COMPANY_ID", crCompId.Trim());
                                                        Invbulk_Dat.Add("INT_HOTEL_ID", crHotelCode);
                                                        Invbulk_Dat.Add("CM_ID", crGDSCode);
                                                        Invbulk_Dat.Add("ROOM_TY", strRoomTy);
                                                        Invbulk_Dat.Add("TRN_DT", strTrnDt);
                                                        Invbulk_Dat.Add("BAL_RM", iAvlRooms.ToString());
                                                        Invbulk_Dat.Add("C_BY", crGDSCode);
                                                        Invbulk_Dat.Add("#C_DT", strGmtExpr);
                                                        Invbulk_Dat.Add("U_BY", crGDSCode);
                                                        Invbulk_Dat.Add("#U_DT", strGmtExpr);
                                                        Invbulk_Dat.Add("#A_IND", "NULL");
                                                        strBulkSql = clsCommonData.Insert_DataBulk("YYINTT0102", Invbulk_Dat, strBulkSql);
                                                        if (iBulkCnt == 100 || BsDat == IterWindow2)
                                                        {
                                                            strBulkExec = ""; strBulkExec = strBulkSql + ";";
                                                            if (strBulkExec != "")
                                                            {
                                                                GetDB1.fnExecuteQuery(SqlCmdOw, strBulkExec);
                                                            }
                                                            iBulkCnt = 0; strBulkSql = "";
                                                        }
                                                    }
                                                    bInvFound = true;

                                                    try
                                                    {
                                                        strLogDt = "";
                                                        if (iLogTabCnt > 0)
                                                        {
                                                            crSql = "SELECT " + strGmtExpr;
                                                            strLogDt = GetDB1.fnGetStringVal(SqlCmdOw, crSql);
                                                            crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID=@CompId " +
                                                            "AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId  AND ROOM_TY='" + strRoomTy + "' AND TRN_DT= '" + strTrnDt + "'";
                                                            iSerialNo = GetDB1.fnGetIntegerVal(SqlCmdOw, crSql);
                                                            iSerialNo++;

                                                            if (BsDat == 1)
                                                                strFirstLogDt = strLogDt;
                                                            else
                                                                strLastLogDt = strLogDt;

                                                            iLogCnt++;
                                                            LogDatbulk_Dat = new System.Collections.Hashtable();
                                                            LogDatbulk_Dat.Add("COMPANY_ID", crCompId.Trim());
                                                            LogDatbulk_Dat.Add("INT_HOTEL_ID", crHotelCode);
                                                            LogDatbulk_Dat.Add("CM_ID", crGDSCode);
                                                            LogDatbulk_Dat.Add("ROOM_TY", strRoomTy);
                                                            LogDatbulk_Dat.Add("TRN_DT", strTrnDt);
                                                            LogDatbulk_Dat.Add("LOG_DT", strLogDt);
                                                            LogDatbulk_Dat.Add("S_NO", iSerialNo);
                                                            LogDatbulk_Dat.Add("BAL_RM", iAvlRooms.ToString());
                                                            LogDatbulk_Dat.Add("C_BY", crGDSCode);
                                                            LogDatbulk_Dat.Add("#C_DT", strGmtExpr);
                                                            LogDatbulk_Dat.Add("U_BY", crGDSCode);
                                                            LogDatbulk_Dat.Add("#U_DT", strGmtExpr);
                                                            LogDatbulk_Dat.Add("#A_IND", "NULL");
                                                            strLogBulkSql = clsCommonData.Insert_DataBulk("YYINTT0103", LogDatbulk_Dat, strLogBulkSql);
                                                            if (iLogCnt == 100 || BsDat == IterWindow2)
                                                            {
                                                                strLogBulkExec = ""; strLogBulkExec = strLogBulkSql + ";";
                                                                if (strLogBulkExec != "")
                                                                {
                                                                    GetDB1.fnExecuteQuery(SqlCmdOw, strLogBulkExec);
                                                                }
                                                                iLogCnt = 0; strLogBulkSql = "";
                                                            }
                                                        }
                                                    }
                                                    catch (Exception)
                                                    { }
                                                }
                                            }

                                            // Moves to the next calendar day. DateTime.AddDays
                                            // handles month and year changes.
                                            BDT2 = BDT2.AddDays(1);
                                        }

                                        // Every day of the window sets bInvFound, and the flag is
                                        // never reset between room types. So this text is set only
                                        // when the day loop has not run at all, which happens when
                                        // RES_MAX is 0 or less.
                                        if (bInvFound == false)
                                        {
                                            strResult = "Records Not Available";
                                        }

                                        #region Post Inventory
                                        if (crWXmlDoc != null && crWXmlDoc.InnerXml.ToString() != "")
                                        {
                                            // Posting happens only when at least one Inventory
                                            // element was added. A message with just the header is
                                            // neither logged nor sent.
                                            XmlNodeList rtNodeG = crWXmlDoc.SelectNodes("OTA_InvCountNotifRQ/OTA_HotelInvCountNotifRQ/Inventories/Inventory");

                                            if (rtNodeG.Count > 0)
                                            {
                                                strGmtExpr = objGTime1.fnGetGMT(GreenwichMeanTime.wGMT.NORMAL, GMTDateTime1, ref strGmtRef);
                                                crSql = "SELECT " + strGmtExpr;
                                                string strCurDtTm = GetDB1.fnGetStringVal(SqlCmdOw, crSql);

                                                // Turns slashes, spaces and colons into dots, and
                                                // the dots are stripped further down, so the log
                                                // name becomes "RI_" followed by the time digits
                                                // only.
                                                strCurDtTm = strCurDtTm.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                                string strRes = string.Empty;
                                                try
                                                {
                                                    try
                                                    {
                                                        // The logged copy has the password masked. crWXmlDoc
                                                        // itself still holds the real password, and that is
                                                        // what gets posted.
                                                        byte[] btData = System.Text.Encoding.UTF8.GetBytes(fnGetLogXml(crWXmlDoc));
                                                        string strDestPath = @"\XmlFiles\InventoryXml\" + crHotelCode + "_INV_" + strMonth;
                                                        strCurDtTm = strCurDtTm.Replace(".", "");
                                                        crSql = "SELECT " + strGmtExpr;
                                                        // The server time gets the local clock's
                                                        // milliseconds appended, so two logs written in the
                                                        // same second can be told apart.
                                                        string ReqDateTime = GetDB1.fnGetStringVal(SqlCmdOw, crSql) + "." + System.DateTime.Now.ToString("fff");
                                                        // objDb is opened only for this log call and closed
                                                        // right after. A failure anywhere in this block is
                                                        // swallowed and the post still goes ahead.
                                                        objDb.wsOpenConnection(crConString);
                                                        objd1.fnCreateDBLog("RI_" + strCurDtTm, btData, crCompId, crGDSCode, crConString, 0, strDestPath, "IQ", ReqDateTime, objDb);
                                                        objDb.wsCloseConnection();
                                                    }
                                                    catch (Exception)
                                                    { }
                                                    // With an empty URL no post is made, strRes stays
                                                    // empty, and the reply handling below finds no
                                                    // response document.
                                                    if (strPostUrl != "")
                                                        strRes = objCommon.wHttpPost(strPostUrl, crWXmlDoc.OuterXml.ToString());
                                                }
                                                catch (Exception ex)
                                                {
                                                    try
                                                    {
                                                        CommonFunction.ClsDataBaseLog objCLD = new CommonFunction.ClsDataBaseLog();
                                                        // Errors from the post are written to the database
                                                        // log with this method's name. A failure while
                                                        // logging is swallowed too.
                                                        objCLD.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "crInvSTH", null, null, null, null, null);
                                                    }
                                                    catch (Exception)
                                                    { }
                                                }
                                                XmlDocument output = new XmlDocument();
                                                // With no resolver, LoadXml does not fetch external
                                                // DTDs or entities named in the reply.
                                                output.XmlResolver = null;
                                                if (strRes != "" && strRes != null)
                                                {
                                                    try
                                                    {

                                                        // A reply that is not well-formed XML is logged as
                                                        // an error and leaves output empty. Only a parsed
                                                        // reply is saved to the response log.
                                                        output.LoadXml(strRes);
                                                        try
                                                        {
                                                            strGmtExpr = objGTime1.fnGetGMT(GreenwichMeanTime.wGMT.NORMAL, GMTDateTime1, ref strGmtRef);
                                                            crSql = "SELECT " + strGmtExpr;
                                                            strCurDtTm = GetDB1.fnGetStringVal(SqlCmdOw, crSql);
                                                            strCurDtTm = strCurDtTm.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                                            byte[] btData = System.Text.Encoding.UTF8.GetBytes(strRes);
                                                            string strDestPath = @"\XmlFiles\InventoryXml\" + crHotelCode + "_INV_" + strMonth;
                                                            strCurDtTm = strCurDtTm.Replace(".", "");

                                                            crSql = "SELECT " + strGmtExpr;
                                                            string ResDateTime = GetDB1.fnGetStringVal(SqlCmdOw, crSql) + "." + System.DateTime.Now.ToString("fff");
                                                            objDb.wsOpenConnection(crConString);
                                                            objd1.fnCreateDBLog("RI_" + strCurDtTm, btData, crCompId, crGDSCode, crConString, 0, strDestPath, "IS", ResDateTime, objDb);
                                                            objDb.wsCloseConnection();
                                                        }
                                                        catch (Exception)
                                                        { }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        try
                                                        {
                                                            CommonFunction.ClsDataBaseLog objCLD = new CommonFunction.ClsDataBaseLog();
                                                            objCLD.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                                        }
                                                        catch (Exception)
                                                        { }
                                                    }
                                                }

                                                //Parse Response XML

                                                System.IO.StringReader strRdr = new System.IO.StringReader(crWXmlDoc.InnerXml.ToString());
                                                // Reads the request back into a DataSet. Its
                                                // inferred StatusApplicationControl table has one
                                                // row per Inventory sent and is used only to check
                                                // that something was sent.
                                                DataSet IDs = new DataSet();
                                                IDs.ReadXml(strRdr);
                                                DataTable IStatus = IDs.Tables["StatusApplicationControl"];

                                                DataSet IDErr = new DataSet();
                                                // The reply is loaded into a DataSet only when it
                                                // parsed. Otherwise IDErr has no tables.
                                                if (output != null && output.InnerXml.ToString() != "")
                                                {
                                                    System.IO.StringReader strErrStat = new System.IO.StringReader(output.InnerXml.ToString());
                                                    IDErr.ReadXml(strErrStat);
                                                }

                                                // An HTTP 200 alone is not taken as success. The
                                                // reply must also carry a Success element with a
                                                // value, or the room type is marked for resending.
                                                if (objCommon.wHttpRespCode == "200")
                                                {
                                                    try
                                                    {
                                                        // An empty reply leaves IDErr with no tables, so
                                                        // Tables[0] throws. The catch only logs the error
                                                        // and does not mark the rows.
                                                        if (!IDErr.Tables[0].Columns.Contains("Success") || IDErr.Tables[0].Rows[0]["Success"] == DBNull.Value)
                                                        {
                                                            if (IStatus.Rows.Count != 0 && IStatus != null)
                                                            {
                                                                // Marks all of this room type's stored balances, and
                                                                // the log rows between the first and last log times,
                                                                // with A_IND=1. crInvSTHPartial then resends those
                                                                // dates.
                                                                fnFlagInvFailed(GetDB1, SqlCmdOw, crCompId, crGDSCode, crHotelCode, strRoomTy, strFirstLogDt, strLastLogDt);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        try
                                                        {
                                                            CommonFunction.ClsDataBaseLog objCLD = new CommonFunction.ClsDataBaseLog();
                                                            objCLD.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                                        }
                                                        catch (Exception)
                                                        { }
                                                    }
                                                }
                                                else
                                                {
                                                    // Any HTTP status other than "200" marks the room
                                                    // type for resending, with no check of the reply.
                                                    if (IStatus.Rows.Count != 0 && IStatus != null)
                                                    {
                                                        fnFlagInvFailed(GetDB1, SqlCmdOw, crCompId, crGDSCode, crHotelCode, strRoomTy, strFirstLogDt, strLastLogDt);
                                                    }
                                                }

                                            }
                                        }
                                        #endregion
                                    }
                                    #endregion
                                }
                                #endregion
                            }
                            else
                            {
                                strResult = "Inventory not applicable";
                            }
                            //-------------------Update last inv date-- AT THE END ALWAYS-------------------------------            
                            try
                            {
                                // strCurDate holds the last time read in the room-type loop, or ""
                                // if that loop never ran. The part before the first space goes to
                                // LAST_INV_DT and the full text to LAST_INV_DT_PARTIAL.
                                string ldt1 = strCurDate;
                                string[] ldtarr1 = ldt1.Split(' ');
                                crSql = "UPDATE YYINTM0105 SET LAST_INV_DT='" + ldtarr1[0] + "', LAST_INV_DT_PARTIAL='" + strCurDate + "' WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId";
                                GetDB1.fnExecuteQuery(SqlCmdOw, crSql);

                                // CONVERT style 111 gives yyyy/mm/dd, sixty days before the
                                // server's current date. Log rows up to that date are deleted.
                                crSql = "SELECT CONVERT(VARCHAR,GETDATE()-60,111) AS PASTDATE";
                                string pastdt = GetDB1.fnGetStringVal(SqlCmdOw, crSql);
                                crSql = "DELETE FROM YYINTT0100 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND LOG_DT <='" + pastdt + "'";
                                GetDB1.fnExecuteQuery(SqlCmdOw, crSql);
                                crSql = "DELETE FROM YYINTT0101 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND LOG_DT <='" + pastdt + "'";
                                GetDB1.fnExecuteQuery(SqlCmdOw, crSql);

                                try
                                {
                                    // The YYINTT0103 purge runs only if the table exists. Its
                                    // errors are swallowed separately, so they cannot stop the
                                    // temp-file purge after it.
                                    crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                    int cnt = GetDB1.fnGetIntegerVal(SqlCmdOw, crSql);
                                    if (cnt > 0)
                                    {
                                        crSql = "DELETE FROM YYINTT0103 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND LOG_DT <='" + pastdt + "'";
                                        GetDB1.fnExecuteQuery(SqlCmdOw, crSql);
                                    }
                                }
                                catch (Exception)
                                { }
                                try
                                {
                                    // Temporary file rows keep thirty days. They are matched on
                                    // USER_ID equal to the channel id.
                                    crSql = "SELECT CONVERT(VARCHAR,GETDATE()-30,111) AS PASTDATE";
                                    pastdt = GetDB1.fnGetStringVal(SqlCmdOw, crSql);
                                    crSql = "DELETE FROM DB_TEMP_FILES WHERE COMPANY_ID=@CompId AND USER_ID=@CmId AND TRN_DT <='" + pastdt + "'";
                                    GetDB1.fnExecuteQuery(SqlCmdOw, crSql);
                                }
                                catch (Exception)
                                { }
                            }
                            catch (Exception)
                            {
                            }
                            //-------------------Update last inv date-- AT THE END ALWAYS-------------------------------            
                        }
                        catch (Exception)
                        {
                            // Closes the connection and rethrows. The outer catch then sets
                            // "Server Error" and writes the message to the database log.
                            SqlConOw.Close();
                            throw;
                        }
                        SqlConOw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that reaches here replaces the result text. Once logged, it is not
                // passed on to the caller.
                strResult = "Server Error";
                try
                {
                    CommonFunction.ClsDataBaseLog objCLD = new CommonFunction.ClsDataBaseLog();
                    objCLD.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception)
                { }
            }

            return strResult;
        }

        //Sending Inevntory
        public string crInvSTHPartial(string crCompId, string crGDSCode, string crHotelCode)
        {
            // Sends only the changes: rows from fnGetPartialInventoryData are compared with the
            // stored YYINTT0102 balances, and a date is sent when its value differs, has no stored
            // row, or carries the A_IND=1 mark. Today and later dates only. All queries go through
            // objDb. The result is "" on a normal run, "Records not available" or "Records Not
            // Available" when there is nothing to send, and "Inventory not applicable" when the
            // availability check fails.
            string strLoginUid = string.Empty;
            int iResMax = 0;
            string R_TOKEN = string.Empty;
            string strPassword = string.Empty;
            string strMonth = System.DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
            string strResult = "";
            string strObApplInd = "";
            // One entry per log row written during this run. After the reply arrives, each entry
            // has its send status updated through crUpdateInvLatDetails.
            List<clsInvDetailsLog> objclsInvDetLogList = new List<clsInvDetailsLog>();
            clsInvDetailsLog objclsInvDetLog = null;
            // Set once any YYINTT0103 row is written. It gates the per-log-row status updates.
            bool IsFL = false;
            int iVactRentInd = 0;
            string strCmHotelId = "";

            try
            {
                clsCommonData objd1 = new clsCommonData();
                CommonFunction.GreenwichMeanTime objGTime1 = new CommonFunction.GreenwichMeanTime();
                string GMTDateTime1 = objGTime1.fnGetGMTTime(crCompId, crConString, "1");
                // The parameters go on the command returned by wsOpenConnection. The queries below
                // name @CompId, @HotelCode and @CmId without passing a command, so they depend on
                // objDb running them on this one.
                SqlCommand objCmd = objDb.wsOpenConnection(crConString, false);
                objCmd.Parameters.Clear();
                objCmd.Parameters.AddWithValue("@CompId", crCompId);
                objCmd.Parameters.AddWithValue("@HotelCode", crHotelCode);
                objCmd.Parameters.AddWithValue("@CmId", crGDSCode);

                // Only a return value of 1 lets the method go on. Any other value closes the
                // connection and returns "Inventory not applicable".
                int confirm = objd1.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb);
                if (confirm == 1)
                {
                    bool bInvSent = false;
                    try
                    {
                        // Same rental lookup as in crInvSTH: a rental hotel sends CM_HOTEL_ID as
                        // its HotelCode, and if the lookup fails the internal code is used.
                        crSql = "SELECT ISNULL(VACT_RENT_IND,0) AS VACT_RENT_IND,ISNULL(CM_HOTEL_ID,'') AS CM_HOTEL_ID FROM YYINTM0101 " +
                            "WHERE COMPANY_ID=@CompId AND  A_IND=1 AND CM_ID=@CmId AND INT_HOTEL_ID=@HotelCode";
                        DataTable dtVact = new DataTable();
                        dtVact = objDb.wsGetRows(crSql);
                        if (dtVact.Rows.Count > 0)
                        {
                            iVactRentInd = Convert.ToInt16(dtVact.Rows[0]["VACT_RENT_IND"].ToString().Trim());
                            if (iVactRentInd == 1)
                            {
                                strCmHotelId = dtVact.Rows[0]["CM_HOTEL_ID"].ToString().Trim();
                            }
                        }
                    }
                    catch (Exception)
                    { }
                    crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX FROM YYINTM0101 WHERE COMPANY_ID=@CompId " +
                    "AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND A_IND=1";
                    DataTable dtHotel = objDb.wsGetRows(crSql);
                    if (dtHotel.Rows.Count != 0)
                    {
                        strLoginUid = dtHotel.Rows[0]["L_UID"].ToString().Trim();
                        iResMax = Convert.ToInt32(dtHotel.Rows[0]["RES_MAX"]);
                    }
                    #region Prepare Xml Nodes
                    // Credentials come only from an active row with INV_IND=1. If they are
                    // missing, no Inventories element is built and nothing is posted.
                    crSql = "SELECT A_ID,G_USR,G_PWD FROM YYINTM0105 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode " +
                    " AND CM_ID=@CmId AND A_IND=1 AND INV_IND=1";
                    DataTable dtAuth = objDb.wsGetRows(crSql);
                    if (dtAuth.Rows.Count > 0)
                    {
                        R_TOKEN = dtAuth.Rows[0]["G_USR"].ToString().Trim();
                        strPassword = dtAuth.Rows[0]["G_PWD"].ToString().Trim();
                    }

                    crSql = "SELECT ISNULL(OB_APPL_IND,0) AS OB_APPL_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompId";
                    strObApplInd = objDb.wsGetVal(crSql);

                    // The server time is read once for the whole run. It sets TimeStamp, EchoToken
                    // and the date compared with each row.
                    string strGmtRef = ""; string strGmtExpr = objGTime1.fnGetGMT(GreenwichMeanTime.wGMT.NORMAL, GMTDateTime1, ref strGmtRef);
                    crSql = "SELECT " + strGmtExpr + " AS CURDT";
                    string strCurDate = objDb.wsGetVal(crSql);
                    System.DateTime dtt = Convert.ToDateTime(strCurDate);
                    crTimeSpan = dtt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    string strEchoToken = dtt.ToString("yyyyMMddHHmmss");

                    #region Inv Messages
                    XmlDocument crWXmlDoc = new XmlDocument();
                    crWXmlDoc.InsertBefore(crWXmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), crWXmlDoc.ChildNodes[0]);
                    XmlElement crRequestElem = crWXmlDoc.CreateElement("OTA_InvCountNotifRQ");
                    crWXmlDoc.AppendChild(crRequestElem);

                    XmlElement crAuthElem = crWXmlDoc.CreateElement("Authentication");
                    crRequestElem.AppendChild(crAuthElem);

                    XmlElement crNewElem = crWXmlDoc.CreateElement("Username");
                    crNewElem.InnerText = R_TOKEN.Trim();
                    crAuthElem.AppendChild(crNewElem);

                    crNewElem = crWXmlDoc.CreateElement("Password");
                    crNewElem.InnerText = strPassword.Trim();
                    crAuthElem.AppendChild(crNewElem);

                    XmlElement crNewElem1 = crWXmlDoc.CreateElement("OTA_HotelInvCountNotifRQ");
                    crNewElem1.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                    crNewElem1.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchemainstance");
                    crNewElem1.SetAttribute("xsi:schemaLocation", "http://www.opentravel.org/OTA/2003/05/OTA_HotelInvCountNotifRQ.xsd");
                    crNewElem1.SetAttribute("Version", "1.000");
                    crNewElem1.SetAttribute("EchoToken", strEchoToken);
                    crNewElem1.SetAttribute("TimeStamp", crTimeSpan);
                    crNewElem1.SetAttribute("Target", "Production");
                    crRequestElem.AppendChild(crNewElem1);
                    #endregion Inv Messages

                    #region 'Assign Connection Details'
                    // Both the login id and the user name must be present, or the request is built
                    // without inventory and never posted.
                    if (strLoginUid.Trim() != "" && R_TOKEN != "")
                    {

                        XmlElement crInvElem = crWXmlDoc.CreateElement("Inventories");
                        if (iVactRentInd == 1) crInvElem.SetAttribute("HotelCode", strCmHotelId.Trim());
                        else crInvElem.SetAttribute("HotelCode", crHotelCode.Trim());
                        crNewElem1.AppendChild(crInvElem);

                        string strCurDay = "";
                        // The text before the first space of the server time is taken as today's
                        // date. It limits the sent rows to today and later and is passed to the
                        // data query.
                        string[] strCurDtAr = strCurDate.Split(' ');
                        strCurDay = strCurDtAr[0];

                        DataTable dsChStDtMtrx = new DataTable();
                        // Each row gives STATUS_DT, ROOM_TY_ID and ROOMS, the current balance for
                        // one room type and date.
                        dsChStDtMtrx = objd1.fnGetPartialInventoryData(crCompId, objDb, crHotelCode, crGDSCode, strCurDay);
                        if (dsChStDtMtrx != null && dsChStDtMtrx.Rows.Count > 0)
                        {
                            DataTable pDt = new DataTable();
                            pDt = dsChStDtMtrx;

                            if (pDt != null && pDt.Rows.Count > 0)
                            {
                                string strDt = "";
                                string Rm = ""; string Rms = "";
                                bool SentInv = false;
                                int SysAval = 0;
                                for (int p = 0; p < pDt.Rows.Count; p++)
                                {
                                    strDt = pDt.Rows[p]["STATUS_DT"].ToString().Trim();
                                    Rm = pDt.Rows[p]["ROOM_TY_ID"].ToString().Trim();
                                    Rms = pDt.Rows[p]["ROOMS"].ToString().Trim();
                                    // Converted to a 16-bit int, so a ROOMS value above 32767 or
                                    // one that is not numeric throws, and the whole run goes to
                                    // the outer catch.
                                    int NRoms = Convert.ToInt16(Rms);
                                    int curRoms = 0;
                                    bool blinfor = false;
                                    DataTable dt = new DataTable();
                                    // Reads the balance last stored for this room type and date,
                                    // plus its A_IND mark. The lookup uses STATUS_DT as it came,
                                    // before the slash replacement further down.
                                    crSql = "SELECT ISNULL(BAL_RM,0) AS BAL_RM,ISNULL(A_IND,0) AS A_IND FROM YYINTT0102 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode " +
                                        "AND ROOM_TY='" + Rm + "' AND CM_ID=@CmId AND TRN_DT='" + strDt + "'";
                                    dt = objDb.wsGetRows(crSql);
                                    try
                                    {
                                        if (dt.Rows.Count > 0)
                                        {
                                            SentInv = false;
                                            // An A_IND of 1 is the mark set by fnFlagInvFailed
                                            // after a failed full send, and it forces this date to
                                            // go out again.
                                            SysAval = Convert.ToInt16(dt.Rows[0]["A_IND"].ToString());
                                            if (dt.Rows.Count > 0)
                                                curRoms = Convert.ToInt16(dt.Rows[0]["BAL_RM"].ToString());
                                            else
                                                blinfor = true;
                                        }
                                        else
                                            SentInv = true;
                                    }
                                    catch (Exception)
                                    {
                                        // If the stored row cannot be read, the date is treated as
                                        // never sent and is sent again.
                                        SentInv = true;
                                    }

                                    DateTime CurDtR = Convert.ToDateTime(strDt);
                                    DateTime CurDt = Convert.ToDateTime(strCurDay);
                                    // Sends when the balance changed, no row is stored, or the row
                                    // is marked. A stored 5 and a new 3 sends 3; a stored 5, a new
                                    // 5 and A_IND 1 resends 5; a stored 5, a new 5 and A_IND 0
                                    // skips the date.
                                    if ((curRoms != NRoms) || SentInv || blinfor || SysAval == 1)
                                    {
                                        // Dates before today are never sent, even when changed or
                                        // marked.
                                        if (CurDtR >= CurDt)
                                        {
                                            // Negative balances are sent as 0, but Rms, the raw
                                            // text, is what gets stored below.
                                            if (NRoms < 0) NRoms = 0;
                                            XmlElement crInvCountElem1 = crWXmlDoc.CreateElement("Inventory");
                                            crInvElem.AppendChild(crInvCountElem1);


                                            XmlElement crStatCountElem = crWXmlDoc.CreateElement("StatusApplicationControl");
                                            crStatCountElem.SetAttribute("InvCodeApplication", "InvCode");
                                            // The channel code is looked up for each row. An
                                            // unmapped type sends an empty InvTypeCode.
                                            crSql = "SELECT A_ID FROM YYINTM0107 WHERE COMPANY_ID=@CompId " +
                                            "AND  INT_HOTEL_ID=@HotelCode AND RM_TY='" + Rm + "' AND CM_ID=@CmId AND A_IND=1";
                                            string dty = objDb.wsGetVal(crSql);

                                            // Slashes become dashes for Start and End. The same
                                            // dashed text is used in the insert, update and log
                                            // statements below.
                                            strDt = strDt.Replace("/", "-");
                                            crStatCountElem.SetAttribute("InvTypeCode", dty.Trim());
                                            crStatCountElem.SetAttribute("Start", strDt);
                                            crStatCountElem.SetAttribute("End", strDt);
                                            crInvCountElem1.AppendChild(crStatCountElem);


                                            XmlElement crInvCountElem = null;
                                            crInvCountElem = crWXmlDoc.CreateElement("InvCounts");
                                            crInvCountElem1.AppendChild(crInvCountElem);
                                            XmlElement crInvCountElem_Regn;
                                            crInvCountElem_Regn = crWXmlDoc.CreateElement("InvCount");
                                            crInvCountElem_Regn.SetAttribute("Count", Convert.ToString(NRoms));
                                            crInvCountElem_Regn.SetAttribute("ActionType", "Allocation");
                                            crInvCountElem.AppendChild(crInvCountElem_Regn);
                                            // Set as soon as one Inventory is added. It makes the
                                            // final success update write LAST_INV_DT_PARTIAL.
                                            bInvSent = true;


                                            // A date seen for the first time is inserted with a
                                            // positional VALUES list and A_IND NULL, so the list
                                            // has to follow the column order of YYINTT0102. A
                                            // known date has its balance updated.
                                            if (dt.Rows.Count == 0)
                                            {
                                                crSql = " INSERT INTO YYINTT0102 VALUES(@CompId,@HotelCode,@CmId, '" + Rm + "','" + strDt + "', " + Rms + ",NULL,@CmId," + strGmtExpr + ",@CmId," + strGmtExpr + ")";
                                            }
                                            else
                                            {
                                                // The update sets only BAL_RM and U_DT and leaves
                                                // A_IND as it is. A marked row keeps its mark until
                                                // the status updates after the reply change it.
                                                crSql = " UPDATE YYINTT0102 SET BAL_RM = " + Rms + ",U_DT=" + strGmtExpr + "" +
                                                 " WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode " +
                                                "AND CM_ID=@CmId  AND ROOM_TY='" + Rm + "'  AND TRN_DT= '" + strDt + "'";

                                            }
                                            // The new balance is stored before the post. If the
                                            // post fails, the next comparison sees this balance as
                                            // already sent unless its A_IND mark is set again.
                                            objDb.wsInsert(crSql);
                                            try
                                            {
                                                // Checks on every sent row that the log table
                                                // exists. A failure here is swallowed and only skips
                                                // the log row.
                                                crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                                int TCntB = objDb.wsGetInt(crSql);
                                                string strCurDt = "";
                                                if (TCntB > 0)
                                                {
                                                    IsFL = true;
                                                    crSql = "SELECT " + strGmtExpr;
                                                    strCurDt = objDb.wsGetVal(crSql);
                                                    objclsInvDetLog = new clsInvDetailsLog();

                                                    crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID=@CompId " +
                                                   "AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId  AND ROOM_TY='" + Rm + "' AND TRN_DT= '" + strDt + "'";
                                                    // The next serial number for this room type and date
                                                    // is one past the stored maximum.
                                                    int icnt = objDb.wsGetInt(crSql);
                                                    icnt++;
                                                    crSql = " INSERT INTO YYINTT0103 VALUES(@CompId,@HotelCode,@CmId, '" + Rm + "','" + strDt + "','" + strCurDt + "'," + icnt + ", " + Rms + ",NULL,@CmId," + strGmtExpr + ",@CmId,'" + strCurDt + "')";
                                                    objDb.wsInsert(crSql);
                                                    //Update Success Inv Status in Log

                                                    objclsInvDetLog.ChmgrId = crGDSCode;
                                                    objclsInvDetLog.CompanyId = crCompId;
                                                    objclsInvDetLog.HotelCode = crHotelCode;
                                                    objclsInvDetLog.LogDate = strCurDt;
                                                    objclsInvDetLog.RoomTyId = Rm;
                                                    objclsInvDetLog.SNo = icnt;
                                                    objclsInvDetLog.TrnDate = strDt;

                                                    // Keeps the key of the log row (company, hotel,
                                                    // channel, date, serial and log time) so it can get
                                                    // the reply's status later.
                                                    objclsInvDetLogList.Add(objclsInvDetLog);

                                                }
                                            }
                                            catch (Exception)
                                            { }
                                        }

                                    }
                                }
                                // Set whenever the data query returned rows, even if every row was
                                // skipped. The "Records Not Available" text below therefore
                                // appears only when the query returned nothing.
                                bInvSent = true;
                            }
                        }
                        else strResult = "Records not available";
                        // The connection is closed here when nothing was sent. The post block
                        // below then finds no Inventory elements and makes no database calls.
                        if (!bInvSent)
                        {
                            objDb.wsCloseConnection();
                            strResult = "Records Not Available";
                        }
                        #region Post Inventory
                        if (crWXmlDoc != null && crWXmlDoc.InnerXml.ToString() != "")
                        {
                            // Nothing is posted unless at least one Inventory element was added.
                            XmlNodeList rtNodeG = crWXmlDoc.SelectNodes("OTA_InvCountNotifRQ/OTA_HotelInvCountNotifRQ/Inventories/Inventory");

                            if (rtNodeG.Count > 0)
                            {

                                // The endpoint comes from clsGDSInterSTH for the 'RI' method.
                                // crConString is copied in first so that helper reads the same
                                // database.
                                clsGDSInterSTH objAccGds = new clsGDSInterSTH();
                                objAccGds.crConString = crConString;
                                string str_url = objAccGds.crSelectPostURL(crCompId.Trim(), crGDSCode.Trim(), crHotelCode, "RI");
                                strGmtExpr = objGTime1.fnGetGMT(GreenwichMeanTime.wGMT.NORMAL, GMTDateTime1, ref strGmtRef);
                                crSql = "SELECT " + strGmtExpr;
                                string strCurDtTm = objDb.wsGetVal(crSql);
                                strCurDtTm = strCurDtTm.Replace("/", "").Replace(" ", ".").Replace(":", ".");

                                string strRes = string.Empty;
                                try
                                {
                                    try
                                    {
                                        byte[] btData = System.Text.Encoding.UTF8.GetBytes(fnGetLogXml(crWXmlDoc));
                                        string strDestPath = @"\XmlFiles\InventoryXml\" + crHotelCode + "_INV_" + strMonth;
                                        strCurDtTm = strCurDtTm.Replace(".", "");
                                        // The request is logged with the password masked. A
                                        // failure to log is swallowed, and the post still happens.
                                        objd1.fnCreateDBLog("RI_" + strCurDtTm, btData, crCompId, crGDSCode, crConString, 0, strDestPath, "IQ");
                                    }
                                    catch (Exception)
                                    { }
                                    // Posted through objd1. Its wHttpRespCode is checked below to
                                    // decide success.
                                    strRes = objd1.wHttpPost(str_url, crWXmlDoc.OuterXml.ToString());
                                }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        CommonFunction.ClsDataBaseLog objCLD = new CommonFunction.ClsDataBaseLog();
                                        objCLD.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                    }
                                    catch (Exception)
                                    { }
                                }
                                XmlDocument output = new XmlDocument();
                                // With no resolver, LoadXml does not load external DTDs or
                                // entities named in the reply.
                                output.XmlResolver = null;
                                if (strRes != "" && strRes != null)
                                {
                                    try
                                    {
                                        output.LoadXml(strRes);
                                        try
                                        {
                                            strGmtExpr = objGTime1.fnGetGMT(GreenwichMeanTime.wGMT.NORMAL, GMTDateTime1, ref strGmtRef);
                                            crSql = "SELECT " + strGmtExpr;
                                            strCurDtTm = objDb.wsGetVal(crSql);

                                            strCurDtTm = strCurDtTm.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                            byte[] btData = System.Text.Encoding.UTF8.GetBytes(strRes);
                                            string strDestPath = @"\XmlFiles\InventoryXml\" + crHotelCode + "_INV_" + strMonth;
                                            strCurDtTm = strCurDtTm.Replace(".", "");

                                            crSql = "SELECT " + strGmtExpr;
                                            string ResDateTime = objDb.wsGetVal(crSql);
                                            objd1.fnCreateDBLog("RI_" + strCurDtTm, btData, crCompId, crGDSCode, crConString, 0, strDestPath, "IS", ResDateTime, objDb);
                                        }
                                        catch (Exception)
                                        { }
                                    }
                                    catch (Exception ex)
                                    {
                                        try
                                        {
                                            CommonFunction.ClsDataBaseLog objCLD = new CommonFunction.ClsDataBaseLog();
                                            objCLD.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                        }
                                        catch (Exception)
                                        { }
                                    }
                                }
                                // The sent request is parsed back, and its
                                // StatusApplicationControl rows (one per Inventory) give the Start
                                // dates whose status is updated below.
                                System.IO.StringReader strRdr = new System.IO.StringReader(crWXmlDoc.InnerXml.ToString());
                                DataSet IDs = new DataSet();
                                IDs.ReadXml(strRdr);
                                DataTable IStatus = IDs.Tables["StatusApplicationControl"];
                                DataSet IDErr = new DataSet();
                                if (output != null && output.InnerXml.ToString() != "")
                                {
                                    System.IO.StringReader strErrStat = new System.IO.StringReader(output.InnerXml.ToString());
                                    IDErr.ReadXml(strErrStat);
                                }

                                // On HTTP 200 the partial-send date is updated first. Each sent
                                // date and log row is then marked with 0 or 1 according to whether
                                // the reply carries a Success value.
                                if (objd1.wHttpRespCode == "200")
                                {
                                    try
                                    {
                                        if (bInvSent)
                                        {
                                            // LAST_INV_DT_PARTIAL moves forward only after an HTTP
                                            // 200. A failed post leaves it where it was.
                                            crSql = "UPDATE YYINTM0105 SET LAST_INV_DT_PARTIAL='" + strCurDate + "' WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId";
                                            objDb.wsInsert(crSql);
                                        }
                                        // A reply that did not parse leaves IDErr with no tables,
                                        // so no date or log row gets a status update in that case.
                                        if (IDErr.Tables.Count > 0)
                                        {
                                            // Success means the reply's first table has a Success
                                            // column with a value in its first row.
                                            if (IDErr.Tables[0].Columns.Contains("Success") && IDErr.Tables[0].Rows[0]["Success"] != DBNull.Value)
                                            {
                                                if (IStatus.Rows.Count != 0 && IStatus != null)
                                                {
                                                    for (int H = 0; H < IStatus.Rows.Count; H++)
                                                    {
                                                        // Each sent Start date is updated with status 0. The
                                                        // failure branches below pass 1 instead.
                                                        objAccGds.crUpdateInvLat(crCompId, crHotelCode, IStatus.Rows[H]["Start"].ToString().Trim(), 0, crGDSCode);
                                                    }
                                                    try
                                                    {
                                                        if (IsFL == true)
                                                        {
                                                            // Each log row written this run is updated with
                                                            // status 0 through its stored key.
                                                            foreach (clsInvDetailsLog objErr in objclsInvDetLogList)
                                                            {
                                                                objAccGds.crUpdateInvLatDetails(objErr.CompanyId, objErr.HotelCode, objErr.TrnDate, 0, objErr.ChmgrId, objErr.SNo, objErr.LogDate);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception)
                                                    { }
                                                }
                                            }
                                            else
                                            {
                                                // The reply has no Success value, so every sent date
                                                // and log row gets status 1.
                                                if (IStatus.Rows.Count != 0 && IStatus != null)
                                                {
                                                    for (int H = 0; H < IStatus.Rows.Count; H++)
                                                    {
                                                        objAccGds.crUpdateInvLat(crCompId, crHotelCode, IStatus.Rows[H]["Start"].ToString().Trim(), 1, crGDSCode);
                                                    }
                                                    try
                                                    {
                                                        if (IsFL == true)
                                                        {
                                                            foreach (clsInvDetailsLog objErr in objclsInvDetLogList)
                                                            {
                                                                objAccGds.crUpdateInvLatDetails(objErr.CompanyId, objErr.HotelCode, objErr.TrnDate, 1, objErr.ChmgrId, objErr.SNo, objErr.LogDate);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception)
                                                    { }
                                                }
                                            }

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        try
                                        {
                                            CommonFunction.ClsDataBaseLog objCLD = new CommonFunction.ClsDataBaseLog();
                                            objCLD.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                        }
                                        catch (Exception)
                                        { }
                                    }
                                }
                                else
                                {
                                    // A non-200 status gives every sent date and log row status 1
                                    // without looking at the reply.
                                    if (IStatus.Rows.Count != 0 && IStatus != null)
                                        for (int H = 0; H < IStatus.Rows.Count; H++)
                                        {
                                            objAccGds.crUpdateInvLat(crCompId.Trim(), crHotelCode, IStatus.Rows[H]["Start"].ToString().Trim(), 1, crGDSCode);
                                        }
                                    try
                                    {
                                        if (IsFL == true)
                                        {
                                            foreach (clsInvDetailsLog objErr in objclsInvDetLogList)
                                            {
                                                objAccGds.crUpdateInvLatDetails(objErr.CompanyId, objErr.HotelCode, objErr.TrnDate, 1, objErr.ChmgrId, objErr.SNo, objErr.LogDate);
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    { }
                                }

                            }
                        }
                        #endregion
                    }
                    #endregion
                    #endregion
                    // Closes objDb on every path that reaches the end of the check-passed branch.
                    objDb.wsCloseConnection();
                }
                else
                {
                    // The availability check failed, so nothing was read or sent.
                    objDb.wsCloseConnection();
                    strResult = "Inventory not applicable";
                }
            }
            catch (Exception ex)
            {
                // An exception closes the shared connection and is written to the database log.
                // The caller gets whatever result text was set before it.
                objDb.wsCloseConnection();
                try
                {
                    CommonFunction.ClsDataBaseLog objCLD = new CommonFunction.ClsDataBaseLog();
                    objCLD.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception)
                { }
            }
            return strResult;
        }

        //Flag the unsent inventory of a room type for resending (objCmd carries @CompId, @HotelCode and @CmId)
        private void fnFlagInvFailed(clsDbUtil objUtil, SqlCommand objCmd, string crCompId, string crGDSCode, string crHotelCode, string strRoomTy, string strFromLogDt, string strToLogDt)
        {
            // Marks every stored balance of the room type, for all dates, not only those in this
            // message. crInvSTHPartial resends any row whose A_IND is 1 once its date is today or
            // later.
            crSql = " UPDATE YYINTT0102 SET A_IND=1 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND ROOM_TY='" + strRoomTy + "'";
            objUtil.fnExecuteQuery(objCmd, crSql);
            try
            {
                // Only the log rows whose LOG_DT falls between the first and last log times of
                // this send are marked. A failure here is swallowed once the balances are already
                // marked.
                crSql = " UPDATE YYINTT0103 SET A_IND=1 ";
                crSql = crSql + " WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND ROOM_TY= '" + strRoomTy + "' AND LOG_DT >='" + strFromLogDt + "' AND LOG_DT <='" + strToLogDt + "'";
                objUtil.fnExecuteQuery(objCmd, crSql);
            }
            catch (Exception)
            { }
        }

        //Request xml for the log, without the password
        private string fnGetLogXml(XmlDocument objDoc)
        {
            // A deep clone, so masking the password does not touch the document that is later
            // posted.
            XmlDocument objLogDoc = (XmlDocument)objDoc.CloneNode(true);
            // The XPath follows the wrapper built above. If there is no Password node, the clone
            // is returned unchanged.
            XmlNode objPwdNode = objLogDoc.SelectSingleNode("OTA_InvCountNotifRQ/Authentication/Password");
            if (objPwdNode != null)
                objPwdNode.InnerText = "****";
            return objLogDoc.OuterXml;
        }

        //getting Room count from mstr
        private int fnGetMstRoomCount(string strCompID, string RmType, clsDbUtil objUtil)
        {
            int iRoom = 0;
            string astrKey;
            // Total rooms for one active room type, with the company and room type written into
            // the SQL text.
            astrKey = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + strCompID + "' AND ROOM_TY_ID='" + RmType + "' AND A_IND IS NULL";

            // Convert.ToInt16 limits the count to 32767 and throws on text that is not numeric.
            iRoom = Convert.ToInt16(objUtil.wsGetVal(astrKey));


            return iRoom;
        }

        /// <summary>
        /// Writes a text entry to LogFile/InvSyncLog.txt under the application base directory,
        /// creating the folder and the file when needed. Any I/O error is swallowed, so a call
        /// never throws.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string LogData = "";
            string LogpathDirectory = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string LogpathFile = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/InvSyncLog.txt";
            try
            {
                // The static lock lets only one thread at a time check for, create or append to
                // the file, across all instances.
                lock (logFileLock)
                {
                    if (!Directory.Exists(LogpathDirectory))
                        Directory.CreateDirectory(LogpathDirectory);
                    if (!File.Exists(LogpathFile))
                    {
                        using (StreamWriter sw = File.CreateText(LogpathFile))
                        {
                            // The first entry starts with the new file's last-write time and its
                            // path, followed by the text.
                            LogData = File.GetLastWriteTime(LogpathFile) + Environment.NewLine + LogpathFile + Environment.NewLine + Logerrors;
                            sw.WriteLine(LogData);
                        }
                    }
                    else
                    {
                        // Later entries start with "Date :" and the local time, and AppendAllText
                        // adds no line break after the text.
                        File.AppendAllText(LogpathFile, "Date :" + DateTime.Now.ToString() + Environment.NewLine + Logerrors);
                    }
                }
            }
            catch (Exception)
            { }
        }
    }
}
