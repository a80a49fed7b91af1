/*
 * Builds one OTA_HotelRateAmountNotifRQ rate message for a single company, hotel and channel,
 * sends it, and logs the request and reply to the database. crRateMsgTC does all of this in one
 * pass. It first checks availability through clsCommonData. It then reads the sync row and the
 * channel agent id, and sets a date window of today plus RES_MAX days. Next it selects the
 * room/rate/currency pairs and adds one RateAmountMessage for each tariff row that overlaps the
 * window. The XML is passed to clsCommonData.wHttpPost, and wHttpRespCode plus the reply body
 * decide whether RT_UDT moves forward. The one objDb instance is opened and closed around nearly
 * every query, and the crSql field is reused for each statement.
 */
using CommonFunction;
using System;
using System.IO;
using System.Xml;
using System.Data;
using wsInit;
using System.Text;


namespace ChannelManagerLib
{
    /// <summary>
    /// Holds the connection string, one clsDbUtil and the crSql/crTimeSpan fields as instance
    /// state, so two calls on the same instance share and overwrite those fields.
    /// </summary>
    public class clsSyncRateTC
    {
        private string _crConString;
        /// <summary>
        /// Must be set before crRateMsgTC runs: it is passed to every wsOpenConnection, to the GMT
        /// helper, to the request/response log calls and to the error logger.
        /// </summary>
        public string crConString
        {
            get
            {
                return _crConString;
            }
            set
            {
                _crConString = value;
            }
        }
        /// <summary>
        /// The single database helper; each query block opens it with crConString and closes it
        /// straight after, and the log calls receive this same instance.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Holds the SQL text of the current step; every query and the final UPDATE overwrite it in
        /// turn.
        /// </summary>
        string crSql = "";
        /// <summary>
        /// Set twice in crRateMsgTC; only the later local-time value reaches the TimeStamp
        /// attribute.
        /// </summary>
        string crTimeSpan = string.Empty;

        public clsSyncRateTC()
        {

        }

        #region TC_RateAmount Messages.
        /// <summary>
        /// Returns "Records Not Available" when no room/rate pair qualifies, "Rate Message not
        /// applicable" when the availability check is not 1, and "" on every other path, whether or
        /// not the post succeeded. Passing "F" in strFullRtMsg sends every qualifying tariff
        /// instead of only rows changed since RT_UDT. Any exception is rethrown as a plain
        /// Exception.
        /// </summary>
        public string crRateMsgTC(string crCompId, string crGDSCode, string crHotelCode, string strFullRtMsg)
        {
            string crAgentId = string.Empty;
            string crLUID = string.Empty;
            int crMDays = 0;
            string crCurrenceId = "";
            string crLastUpdDate = string.Empty;
            string crUserId = string.Empty;
            string crPwd = string.Empty;
            string crCurrDate = string.Empty;
            string crRetVal = "";
            bool isDataPosted = false;
            bool crUpdate = false;
            // Placeholder text only; both values are replaced by yyMMdd strings inside the crLUID
            // branch before any query uses them.
            string strFDt = "'FromDate'";
            string strEDt = "'ToDate'";
            string[] strFDtSplit;
            string[] strEDtSplit;
            string strD = string.Empty;
            string strM = string.Empty;
            string strY = string.Empty;
            string strFromDate = string.Empty;
            string strToDate = string.Empty;
            string EchoToken = string.Empty;
            // retTranDT keeps the server-derived time read before the tariff queries; on success
            // it becomes the new RT_UDT.
            string crGMTTime = "", retTranDT = "";
            try
            {
                #region
                // True means the culture writes day first; false covers month-first and any other
                // pattern, for example one starting with "y".
                bool crDateFormat = false;
                string crFrDate = string.Empty;
                string crToDate = string.Empty;
                string crLocalFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                // Only the first letter of the short date pattern is checked; "dd/MM/yyyy" gives D
                // (true) and "M/d/yyyy" gives M (false).
                if (crLocalFormat.Substring(0, 1).ToString().ToUpper() == "M")
                    crDateFormat = false;
                else if (crLocalFormat.Substring(0, 1).ToString().ToUpper() == "D")
                    crDateFormat = true;
                string crSDate = System.DateTime.Now.ToString("yyyyMMdd");
                // Keeps yyyyMM of the local date, for example 20240305 becomes "202403", which is
                // used in the log file name for both the request and the response.
                string crFileCheckNm = crSDate.Substring(0, 6);
                #endregion

                clsCommonData obj = new clsCommonData();
                objDb.wsOpenConnection(crConString);
                // Every other step depends on this check returning 1; any other value skips
                // straight to the "not applicable" result with nothing posted.
                int avail = obj.fnCheckAvailRateMsg(crCompId, crHotelCode, crGDSCode, objDb);
                objDb.wsCloseConnection();
                if (avail == 1)
                {
                    #region
                    //Sync UserName,Password, AgentId
                    crSql = "SELECT L_UID,RES_MAX,C_ID,ISNULL(CONVERT(VARCHAR,RT_UDT,111),'1801/01/01') + ' ' + ISNULL(CONVERT(VARCHAR,RT_UDT,108),'00:00:00') AS RT_UDT,ISNULL(RESTRICT_IND,0) AS RESTRICT_IND,SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6) AS CurrDate FROM YYINTM0101 " +
                       "WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1";
                    // The query returns RT_UDT as "yyyy/MM/dd HH:mm:ss", or "1801/01/01 00:00:00"
                    // when the column is null. CurrDate is the server date in style 112 cut to
                    // yyMMdd, so 20240305 becomes "240305".
                    objDb.wsOpenConnection(crConString);
                    DataTable dtAuth = objDb.wsGetRows(crSql);
                    string crLastModDt;
                    // The "1801/01/01" marker switches off both UPDATE_DT filters below, so a full
                    // message includes every qualifying tariff row.
                    if (strFullRtMsg == "F")
                        crLastModDt = "1801/01/01";
                    else
                        crLastModDt = dtAuth.Rows[0]["RT_UDT"].ToString().Trim();
                    // Only the first matching row is read; when none match, crLUID stays empty and
                    // no body is built.
                    if (dtAuth.Rows.Count != 0)
                    {
                        crLUID = dtAuth.Rows[0]["L_UID"].ToString().Trim();
                        // RES_MAX sets how many days ahead the window reaches, both for the local
                        // end date and for the server-side crToDate.
                        crMDays = Convert.ToInt32(dtAuth.Rows[0]["RES_MAX"]);
                        crCurrenceId = dtAuth.Rows[0]["C_ID"].ToString().Trim();
                        crCurrDate = dtAuth.Rows[0]["CurrDate"].ToString().Trim();
                    }
                    crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT FROM YYINTM0105 " +
                       "WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1";
                    // A_ID from this table becomes the root HotelCode attribute; it is not the
                    // crHotelCode argument.
                    DataTable dtData = objDb.wsGetRows(crSql);
                    if (dtData.Rows.Count > 0)
                    {
                        crUserId = dtData.Rows[0]["G_USR"].ToString().Trim();
                        crPwd = dtData.Rows[0]["G_PWD"].ToString().Trim();
                        crAgentId = dtData.Rows[0]["A_ID"].ToString().Trim();
                    }
                    objDb.wsCloseConnection();
                    //EchoToken
                    GreenwichMeanTime objgreen = new GreenwichMeanTime();
                    // The server time and the GMT conversion both come from GreenwichMeanTime.
                    // fnGetGMT's result is placed after SELECT and evaluated on the server, so it
                    // must be an SQL expression.
                    string svrTime = objgreen.fnGetGMTTime(crCompId, crConString, "1");
                    string chTime = "";
                    string orginalTime = objgreen.fnGetGMT(GreenwichMeanTime.wGMT.fromGMT, svrTime, ref chTime);
                    crSql = "SELECT " + orginalTime + " AS CURDT";
                    // This read happens before any tariff query, so the RT_UDT stored on success
                    // reflects the start of this run and not its end.
                    retTranDT = objDb.wsGetVal(crSql);
                    DateTime svrDateTime = Convert.ToDateTime(retTranDT);
                    crTimeSpan = svrDateTime.ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    // Compact form of the same moment, for example 2024-03-05 09:07:03 becomes
                    // "20240305090703", sent as EchoToken.
                    EchoToken = svrDateTime.ToString("yyyyMMddHHmmss");
                    // Yields yyMMdd for yesterday plus crMDays on the server clock. For example,
                    // with GETDATE 2024-03-05 and crMDays 30, DATEADD gives 2024-04-03, so the
                    // result is "240403".
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,DATEADD(DAY," + crMDays + ",GETDATE()-1),112),3,6)";
                    crToDate = objDb.wsGetVal(crSql);
                    //Message Content 
                    XmlDocument objXmlDoc = new XmlDocument();
                    DateTime dtFrom = DateTime.Now;
                    string fromDt = wsInit.csDate.wFormatDate(dtFrom);
                    // The window ends crMDays after the local current time; with crMDays 0 both
                    // ends fall on today.
                    DateTime dtTo = dtFrom.AddDays(crMDays);
                    string toDt = wsInit.csDate.wFormatDate(dtTo);
                    strFDtSplit = fromDt.Split('/');
                    strEDtSplit = toDt.Split('/');
                    // Reverses the three '/'-separated parts of the wFormatDate output, so a
                    // day/month/year string 05/03/2024 becomes 2024-03-05.
                    strFromDate = strFDtSplit[2] + "-" + strFDtSplit[1] + "-" + strFDtSplit[0];
                    strToDate = strEDtSplit[2] + "-" + strEDtSplit[1] + "-" + strEDtSplit[0];
                    //Write the XML declaration. 
                    objXmlDoc.InsertBefore(objXmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), objXmlDoc.ChildNodes[0]);
                    //Create the root element 
                    XmlElement elmRoot = objXmlDoc.CreateElement("OTA_HotelRateAmountNotifRQ");
                    elmRoot.SetAttribute("EchoToken", EchoToken.Trim());
                    // This overwrites the ISO timestamp set above with the local time, so 5 March
                    // 09:07:03 becomes "2024-03-05T09:07:03".
                    crTimeSpan = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                    elmRoot.SetAttribute("TimeStamp", crTimeSpan);
                    // Uses the agent id read from YYINTM0105; it stays empty when that table has
                    // no active row.
                    elmRoot.SetAttribute("HotelCode", crAgentId.Trim());
                    elmRoot.SetAttribute("Target", "Production");
                    elmRoot.SetAttribute("Version", "1.0");
                    elmRoot.SetAttribute("SequenceNumber", "10001");
                    elmRoot.SetAttribute("PrimaryLangID", "en_us");
                    objXmlDoc.AppendChild(elmRoot);


                    // With no L_UID no body is built: isDataPosted stays false, nothing is posted,
                    // RT_UDT is unchanged and the method returns "".
                    if (crLUID.Trim() != "")
                    {
                        #region
                        string[] crDateSplit;
                        string[] crEndDateSplit;
                        // Splits the culture's default DateTime text on '/'. The third part also
                        // carries the time, but Substring(2,2) keeps only the two year digits.
                        crFrDate = dtFrom.ToString();
                        crDateSplit = crFrDate.Split('/');
                        if (crDateSplit[2].Length > 2)
                            crDateSplit[2] = crDateSplit[2].Substring(2, 2);
                        if (crDateSplit[0].Length == 1)
                            crDateSplit[0] = "0" + crDateSplit[0];
                        if (crDateSplit[1].Length == 1)
                            crDateSplit[1] = "0" + crDateSplit[1];

                        // Builds yyMMdd whatever the culture order is. en-US "3/5/2024 9:07:03 AM"
                        // gives 24+03+05, and en-GB "05/03/2024 09:07:03" gives 24+03+05 through
                        // the day-first branch, both "240305".
                        if (crDateFormat)
                        {
                            strFDt = crDateSplit[2] + crDateSplit[1] + crDateSplit[0];
                        }
                        else
                        {
                            strFDt = crDateSplit[2] + crDateSplit[0] + crDateSplit[1];
                        }

                        // The same conversion for the window end, so strEDt is yyMMdd of now plus
                        // crMDays days.
                        string crEndDt = dtTo.ToString();
                        crEndDateSplit = crEndDt.Split('/');
                        if (crEndDateSplit[2].Length > 2)
                            crEndDateSplit[2] = crEndDateSplit[2].Substring(2, 2);
                        if (crEndDateSplit[0].Length == 1)
                            crEndDateSplit[0] = "0" + crEndDateSplit[0];
                        if (crEndDateSplit[1].Length == 1)
                            crEndDateSplit[1] = "0" + crEndDateSplit[1];
                        if (crDateFormat)
                        {
                            strEDt = crEndDateSplit[2] + crEndDateSplit[1] + crEndDateSplit[0];
                        }
                        else
                        {
                            strEDt = crEndDateSplit[2] + crEndDateSplit[0] + crEndDateSplit[1];
                        }
                        // COMPANY_NM fills the HotelName attribute of the one RateAmountMessages
                        // container that holds every message built below.
                        crSql = "SELECT COMPANY_NM FROM MST_COMPANY WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "'";
                        objDb.wsOpenConnection(crConString);
                        string crHtlNm = Convert.ToString(objDb.wsGetVal(crSql));
                        objDb.wsCloseConnection();
                        XmlElement RateAmountMessages = objXmlDoc.CreateElement("RateAmountMessages");
                        RateAmountMessages.SetAttribute("HotelName", crHtlNm);
                        elmRoot.AppendChild(RateAmountMessages);

                        //Get Rooms & Rate Plans.
                        crSql = "SELECT DISTINCT A.CURRENCY_ID AS 'CRID',A.ROOM_TY_ID AS 'RMID',A.RATE_TY_ID AS 'RTID',B.ISO_CD3 " +
                              "FROM FO_ROOM_TYPE_TARIFF A " +
                              "LEFT OUTER JOIN MST_CURRENCY B ON A.CURRENCY_ID =B.CURRENCY_ID " +
                              "WHERE A.COMPANY_ID = '" + fnSqlStr(crCompId) + "' AND (A.D_IND IS NULL OR A.D_IND =0) " +
                              "AND A.RATE_TY_ID IN (SELECT RATE_TY_ID FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + fnSqlStr(crCompId) + "' AND A_IND IS NULL) " +
                              "AND A.RATE_TY_ID IN (SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND HIDE_IND IS NULL) " +
                              "AND A.ROOM_TY_ID IN " +
                              " (SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "'" +
                              " AND A_IND IS NULL AND ROOM_TY_ID NOT IN ('PM') AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1)) AND A.CURRENCY_ID = '" + fnSqlStr(crCurrenceId) + "'";
                        // The query selects distinct currency/room/rate triples. The rate types
                        // must be active and mapped in YYINTM0106 without HIDE_IND. The room types
                        // must be active, mapped in YYINTM0107 and not 'PM'. The currency must be
                        // C_ID from the sync row.
                        string crRTSql = crSql;
                        // In incremental mode only tariffs whose UPDATE_DT is at or after RT_UDT
                        // qualify. For example, RT_UDT "2024/03/04 18:00:00" drops a tariff last
                        // updated the day before.
                        if (!crLastModDt.Trim().Contains("1801/01/01"))
                            crSql += " AND A.UPDATE_DT>='" + fnSqlStr(crLastModDt) + "'";
                        objDb.wsOpenConnection(crConString);
                        DataTable crRoomType = objDb.wsGetRows(crSql);
                        objDb.wsCloseConnection();

                        // Returns before any XML is posted or RT_UDT is touched, so the same check
                        // repeats on the next run.
                        if (crRoomType.Rows.Count == 0)
                        {
                            crRetVal = "Records Not Available";
                            return crRetVal;
                        }
                        //Get RoomId's
                        crSql = " SELECT '" + fnSqlStr(crCurrenceId) + "' AS CRID, A.RM_TY AS RMID, B.RATE_ID AS RTID FROM YYINTM0107 A " +
                                "INNER JOIN YYINTM0106 B ON A.COMPANY_ID=B.COMPANY_ID AND A.INT_HOTEL_ID=B.INT_HOTEL_ID AND A.CM_ID=B.CM_ID " +
                                "WHERE A.COMPANY_ID='" + fnSqlStr(crCompId) + "' AND A.INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND A.CM_ID='" + fnSqlStr(crGDSCode) + "' AND A.A_IND=1 AND B.A_IND=1 AND B.HIDE_IND IS NULL";
                        objDb.wsOpenConnection(crConString);
                        DataTable dtRMRT = objDb.wsGetRows(crSql);
                        objDb.wsCloseConnection();

                        bool flag = false; 
                        // Makes sure crCurrDate and crToDate are widened from yyMMdd only once; a
                        // second pass over "2024/03/05" would take the wrong substrings.
                        bool bStartDate = false; 
                        if ((crRoomType != null) && (crRoomType.Rows.Count != 0))
                        {
                            flag = true;
                            // Each distinct room/rate pair gets its own tariff query, and each row
                            // that query returns becomes one RateAmountMessage.
                            for (int i = 0; i < crRoomType.Rows.Count; i++)
                            {
                                crSql = " SELECT ISNULL(STOP_SELL,0) AS STOP_SELL,ISNULL(A3_ID,0) AS A3_ID,ISNULL(A4_ID,0) AS A4_ID ,ISNULL(COA,0) AS COA,ISNULL(COD,0) AS COD,* FROM FO_ROOM_TYPE_TARIFF A " +
                                        "INNER JOIN FO_ROOM_RATE_TYPE B " +
                                        " ON A.COMPANY_ID = B.COMPANY_ID AND A.RATE_TY_ID = B.RATE_TY_ID " +
                                        "WHERE  A.COMPANY_ID = '" + fnSqlStr(crCompId) + "' AND  A.ROOM_TY_ID = '" + fnSqlStr(crRoomType.Rows[i]["RMID"].ToString().Trim()) + "' AND A.RATE_TY_ID = '" + fnSqlStr(crRoomType.Rows[i]["RTID"].ToString().Trim()) + "'" +
                                        " AND ((FROM_DT BETWEEN '" + strFDt + "' AND '" + strEDt + "' OR TO_DT BETWEEN '" + strFDt + "' AND '" + strEDt + "') " +
                                        " OR (FROM_DT <='" + strFDt + "' AND TO_DT>='" + strEDt + "')) AND  (B.A_IND IS NULL OR B.A_IND = 2)";
                                // The query picks tariffs that start or end inside the window or
                                // cover all of it, comparing yyMMdd text. For a window 240305 to
                                // 240404, a row 240301 to 240310 matches through TO_DT and a row
                                // 240101 to 241231 through the covering clause.
                                if (!crLastModDt.Trim().Contains("1801/01/01"))
                                    crSql += " AND A.UPDATE_DT>='" + fnSqlStr(crLastModDt) + "'";
                                objDb.wsOpenConnection(crConString);
                                DataTable crData = objDb.wsGetRows(crSql);
                                objDb.wsCloseConnection();

                                if (crData != null || crData.Rows.Count != 0)
                                {
                                    int iRcnt = crData.Rows.Count - 1;
                                    // Rows are written in query order with no merging, so
                                    // overlapping tariff periods for one pair produce overlapping
                                    // messages.
                                    for (int j = 0; j < crData.Rows.Count; j++)
                                    {
                                        string fromDate = crData.Rows[j]["FROM_DT"].ToString().Trim();
                                        string toDate = crData.Rows[j]["TO_DT"].ToString().Trim();
                                        // FROM_DT and TO_DT are stored as yyMMdd text and turned
                                        // into ISO dates, so "240301" becomes "2024-03-01".
                                        fromDate = "20" + fromDate.Substring(0, 2) + @"-" + fromDate.Substring(2, 2) + @"-" + fromDate.Substring(4, 2);
                                        toDate = "20" + toDate.Substring(0, 2) + @"-" + toDate.Substring(2, 2) + @"-" + toDate.Substring(4, 2);
                                        
                                        if (!bStartDate)
                                        {
                                            // "240305" becomes "2024/03/05"; the later Replace in
                                            // the Start attributes turns the slashes back into
                                            // dashes.
                                            crCurrDate = "20" + crCurrDate.Substring(0, 2) + @"/" + crCurrDate.Substring(2, 2) + @"/" + crCurrDate.Substring(4, 2);
                                            crToDate = "20" + crToDate.Substring(0, 2) + @"/" + crToDate.Substring(2, 2) + @"/" + crToDate.Substring(4, 2);
                                            bStartDate = true;
                                        }
                                        DateTime dtFromDt = wsInit.csDate.wFormatDate(fromDate);
                                        DateTime dtToDt = wsInit.csDate.wFormatDate(toDate);
                                        DateTime dtCurDt = wsInit.csDate.wFormatDate(crCurrDate);
                                        DateTime dtFrmDt = wsInit.csDate.wFormatDate(crToDate);
                                        // A tariff that began before the server's current date is
                                        // clipped to start today. For example, FROM_DT 2024-03-01
                                        // with CurrDate 2024-03-05 gives Start 2024-03-05. The end
                                        // date is not clipped to the window.
                                        if (dtFromDt < dtCurDt)
                                            fromDate = crCurrDate;

                                        #region Get Room,.Rate Id's
                                        // Looks up the channel's room code for this room type. The
                                        // lookup is repeated for every tariff row of the pair and
                                        // gives InvTypeCode.
                                        crSql = "SELECT A_ID FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND RM_TY='" + fnSqlStr(crRoomType.Rows[i]["RMID"].ToString().Trim()) + "'";
                                        objDb.wsOpenConnection(crConString);
                                        string crRmId = objDb.wsGetVal(crSql);
                                        objDb.wsCloseConnection();

                                        // The channel's rate plan code for this rate type, read
                                        // the same way, becomes RatePlanCode.
                                        crSql = "SELECT A_ID FROM YYINTM0106 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND RATE_ID='" + fnSqlStr(crRoomType.Rows[i]["RTID"].ToString().Trim()) + "' AND HIDE_IND IS NULL";
                                        objDb.wsOpenConnection(crConString);
                                        string crRateId = objDb.wsGetVal(crSql);
                                        objDb.wsCloseConnection();
                                        #endregion
                                        #region Write Room type level Messages

                                        //Write an element (this one is the child of the root). Rates
                                        XmlElement RateAmountMessage = objXmlDoc.CreateElement("RateAmountMessage");
                                        // Appending StatusApplicationControl before Rates fixes
                                        // the child order in the message as control first, then
                                        // rates.
                                        RateAmountMessages.AppendChild(RateAmountMessage);
                                        
                                        XmlElement Rates = objXmlDoc.CreateElement("Rates");

                                        XmlElement StatusApplication = objXmlDoc.CreateElement("StatusApplicationControl");
                                        StatusApplication.SetAttribute("InvTypeCode", crRmId.Trim());
                                        StatusApplication.SetAttribute("RatePlanCode", crRateId.Trim());
                                        StatusApplication.SetAttribute("RatePlanCategory", "RACK");
                                        StatusApplication.SetAttribute("Start", fromDate.Replace("/", "-"));
                                        StatusApplication.SetAttribute("End", toDate.Replace("/", "-"));
                                        RateAmountMessage.AppendChild(StatusApplication);

                                        RateAmountMessage.AppendChild(Rates);

                                        // Each Rate covers the tariff's whole period and is marked
                                        // valid on all seven weekdays.
                                        XmlElement RateEle = objXmlDoc.CreateElement("Rate");
                                        RateEle.SetAttribute("Start", fromDate.Replace("/", "-"));
                                        RateEle.SetAttribute("End", toDate.Replace("/", "-"));
                                        RateEle.SetAttribute("Mon", "true");
                                        RateEle.SetAttribute("Tue", "true");
                                        RateEle.SetAttribute("Weds", "true");
                                        RateEle.SetAttribute("Thur", "true");
                                        RateEle.SetAttribute("Fri", "true");
                                        RateEle.SetAttribute("Sat", "true");
                                        RateEle.SetAttribute("Sun", "true");
                                        Rates.AppendChild(RateEle);

                                        XmlElement BaseByGuestAmts = objXmlDoc.CreateElement("BaseByGuestAmts");
                                        // BaseByGuestAmts is appended even when all four tariff
                                        // columns are null or zero, and is then left empty.
                                        RateEle.AppendChild(BaseByGuestAmts);

                                        // Null columns, whose ToString matches
                                        // DBNull.Value.ToString(), and zero amounts are skipped.
                                        // For example, TAR_SINGLE 1500.00 gives
                                        // AmountBeforeTax="1500.00" with NumberOfGuests="1". Text
                                        // that Convert.ToDecimal cannot parse throws to the outer
                                        // catch.
                                        if (crData.Rows[j]["TAR_SINGLE"].ToString().Trim() != System.DBNull.Value.ToString())
                                        {
                                            if (Convert.ToDecimal(crData.Rows[j]["TAR_SINGLE"].ToString().Trim()) != 0)
                                            {
                                                XmlElement BaseByGuestAmt = objXmlDoc.CreateElement("BaseByGuestAmt");
                                                BaseByGuestAmt.SetAttribute("AmountBeforeTax", crData.Rows[j]["TAR_SINGLE"].ToString().Trim());
                                                BaseByGuestAmt.SetAttribute("NumberOfGuests", "1");
                                                BaseByGuestAmts.AppendChild(BaseByGuestAmt);
                                            }
                                        }
                                        // The same rule for the double, triple and quad columns,
                                        // which map to 2, 3 and 4 guests.
                                        if (crData.Rows[j]["TAR_DOUBLE"].ToString().Trim() != System.DBNull.Value.ToString())
                                        {
                                            if (Convert.ToDecimal(crData.Rows[j]["TAR_DOUBLE"].ToString().Trim()) != 0)
                                            {
                                                XmlElement BaseByGuestAmt = objXmlDoc.CreateElement("BaseByGuestAmt");
                                                BaseByGuestAmt.SetAttribute("AmountBeforeTax", crData.Rows[j]["TAR_DOUBLE"].ToString().Trim());
                                                BaseByGuestAmt.SetAttribute("NumberOfGuests", "2");
                                                BaseByGuestAmts.AppendChild(BaseByGuestAmt);
                                            }
                                        }
                                        if (crData.Rows[j]["TAR_TRIPLE"].ToString().Trim() != System.DBNull.Value.ToString())
                                        {
                                            if (Convert.ToDecimal(crData.Rows[j]["TAR_TRIPLE"].ToString().Trim()) != 0)
                                            {
                                                XmlElement BaseByGuestAmts1 = objXmlDoc.CreateElement("BaseByGuestAmt");
                                                BaseByGuestAmts1.SetAttribute("AmountBeforeTax", crData.Rows[j]["TAR_TRIPLE"].ToString().Trim());
                                                BaseByGuestAmts1.SetAttribute("NumberOfGuests", "3");
                                                BaseByGuestAmts.AppendChild(BaseByGuestAmts1);
                                            }
                                        }
                                        if (crData.Rows[j]["TAR_QUADR"].ToString().Trim() != System.DBNull.Value.ToString())
                                        {
                                            if (Convert.ToDecimal(crData.Rows[j]["TAR_QUADR"].ToString().Trim()) != 0)
                                            {
                                                XmlElement BaseByGuestAmts2 = objXmlDoc.CreateElement("BaseByGuestAmt");
                                                BaseByGuestAmts2.SetAttribute("AmountBeforeTax", crData.Rows[j]["TAR_QUADR"].ToString().Trim());
                                                BaseByGuestAmts2.SetAttribute("NumberOfGuests", "4");
                                                BaseByGuestAmts.AppendChild(BaseByGuestAmts2);
                                            }
                                        }


                                        // Always appended, like BaseByGuestAmts, so a rate with no
                                        // extra-person charges still carries an empty
                                        // AdditionalGuestAmounts.
                                        XmlElement AdditionalGuest = objXmlDoc.CreateElement("AdditionalGuestAmounts");
                                        RateEle.AppendChild(AdditionalGuest);
                                        // Extra adult and extra child amounts follow the same
                                        // null-and-zero skip and are sent with their fixed
                                        // AgeQualifyingCode values.
                                        if (crData.Rows[j]["EXTRA_ADULT"].ToString().Trim() != System.DBNull.Value.ToString())
                                        {
                                            if (Convert.ToDecimal(crData.Rows[j]["EXTRA_ADULT"].ToString().Trim()) != 0)
                                            {
                                                XmlElement AdditionalGuestAmount = objXmlDoc.CreateElement("AdditionalGuestAmount");
                                                AdditionalGuestAmount.SetAttribute("Amount", crData.Rows[j]["EXTRA_ADULT"].ToString().Trim());
                                                AdditionalGuestAmount.SetAttribute("AgeQualifyingCode", "10");
                                                AdditionalGuest.AppendChild(AdditionalGuestAmount);
                                            }
                                        }
                                        
                                        if (crData.Rows[j]["EXTRA_CHILD"].ToString().Trim() != System.DBNull.Value.ToString())
                                        {
                                            if (Convert.ToDecimal(crData.Rows[j]["EXTRA_CHILD"].ToString().Trim()) != 0)
                                            {
                                                XmlElement AdditionalGuestAmount = objXmlDoc.CreateElement("AdditionalGuestAmount");
                                                AdditionalGuestAmount.SetAttribute("Amount", crData.Rows[j]["EXTRA_CHILD"].ToString().Trim());
                                                AdditionalGuestAmount.SetAttribute("AgeQualifyingCode", "8");
                                                AdditionalGuest.AppendChild(AdditionalGuestAmount);
                                            }
                                        }
                                        // Set as soon as any message is written; the response
                                        // check later clears it unless the status is 1.
                                        isDataPosted = true;

                                        #endregion Write Messages

                                    }
                                }
                            }
                         }
                        // The root element has been appended by this point, so isDataPosted and
                        // the RateAmountMessage count are what decide whether anything is sent.
                        if ((objXmlDoc != null) && (objXmlDoc.InnerXml.ToString() != ""))
                        {
                            if (isDataPosted)
                            {
                                #region Post XML
                                // Counts messages by absolute path from the root; with none the
                                // block ends and isDataPosted stays true.
                                XmlNodeList FlChkLst = objXmlDoc.SelectNodes("OTA_HotelRateAmountNotifRQ/RateAmountMessages/RateAmountMessage");

                                if (FlChkLst.Count != 0)
                                {

                                    #region log request file
                                    // A fresh GMT expression is evaluated for the request log
                                    // time, which is kept apart from retTranDT.
                                    crGMTTime = objgreen.fnGetGMT(GreenwichMeanTime.wGMT.fromGMT, svrTime, ref chTime);
                                    crSql = "SELECT " + crGMTTime;
                                    objDb.wsOpenConnection(crConString);
                                    string crGMT_CurTranTime = objDb.wsGetVal(crSql);
                                    string log_time_rq = crGMT_CurTranTime;
                                    // Turns the time into a log key; a value such as "2024/03/05
                                    // 09:07:03" becomes "20240305.09.07.03", stored under "RT_"
                                    // plus that text.
                                    string crtran_dtstr = crGMT_CurTranTime.Replace("/", "").Replace(" ", ".").Replace(":", "."); ;

                                    int iGetDataType = 0;
                                    // A failed request log is swallowed so that the post below
                                    // still runs; the connection is closed after the try either
                                    // way.
                                    try
                                    {
                                        // The log stores the XML as UTF-8 bytes of OuterXml,
                                        // including the processing instruction.
                                        Byte[] bByte = Encoding.UTF8.GetBytes(objXmlDoc.OuterXml);

                                        // Create the file name
                                        string FileName = "\\XmlFiles\\RateXml\\" + crHotelCode + "_RT_" + crFileCheckNm;

                                        // Create Database Log
                                        obj.fnCreateDBLog("RT_" + crtran_dtstr, bByte, crCompId, crGDSCode, crConString, iGetDataType, FileName, "RQ", log_time_rq, objDb);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    objDb.wsCloseConnection();
                                    #endregion

                                    #region post request xml
                                    DateTime time_rq = Convert.ToDateTime(log_time_rq);
                                    string log_tran_dt = wsInit.csDate.wFormatDate(time_rq, wsInit.csDate.wDateFormat.ymd);

                                    // The endpoint comes from the YYINTM0102 row whose I_METH is
                                    // "RT" for this company, hotel and channel.
                                    crSql = " SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' " +
                                           "AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND I_METH='" + "RT" + "'";
                                    objDb.wsOpenConnection(crConString);
                                    string crMsgUrl = objDb.wsGetVal(crSql);
                                    objDb.wsCloseConnection();
                                    string xmlFileCnt = "";
                                    // With no configured URL no request is sent and xmlFileCnt
                                    // stays empty, so no response is parsed or logged.
                                    if (crMsgUrl != "") xmlFileCnt = obj.wHttpPost(crMsgUrl, objXmlDoc.OuterXml.ToString());
                                    XmlDocument xmlRetVal = new XmlDocument();

                                    if (xmlFileCnt != "")
                                    {
                                        try
                                        {
                                            // If LoadXml throws, the message goes to
                                            // ClsDataBaseLog and xmlRetVal stays empty, so no
                                            // Success node is found later.
                                            xmlRetVal.LoadXml(xmlFileCnt);
                                            #region log response file
                                            try
                                            {
                                                string log_time_rs = "";
                                                // The response gets its own GMT timestamp and "RS"
                                                // log entry, written under the same month-based file
                                                // name as the request.
                                                crGMTTime = objgreen.fnGetGMT(GreenwichMeanTime.wGMT.fromGMT, svrTime, ref chTime);
                                                crSql = "SELECT " + crGMTTime;
                                                objDb.wsOpenConnection(crConString);
                                                string crGMT_CurTranTimer = objDb.wsGetVal(crSql);

                                                log_time_rs = crGMT_CurTranTimer;
                                                crtran_dtstr = crGMT_CurTranTimer.Replace("/", "").Replace(" ", ".").Replace(":", "."); ;

                                                Byte[] lbByter = Encoding.UTF8.GetBytes(xmlFileCnt);

                                                // Create the file name
                                                string FileNamer = "\\XmlFiles\\RateXml\\" + crHotelCode + "_RT_" + crFileCheckNm;

                                                // Create Database Log
                                                obj.fnCreateDBLog("RT_" + crtran_dtstr, lbByter, crCompId, crGDSCode, crConString, iGetDataType, FileNamer, "RS", log_time_rs, objDb);
                                                objDb.wsCloseConnection();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            #endregion
                                        }
                                        catch (Exception ex)
                                        {
                                            try
                                            {
                                                CommonFunction.ClsDataBaseLog objlogdb = new CommonFunction.ClsDataBaseLog();
                                                objlogdb.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode);
                                            }
                                            catch (Exception ex2)
                                            { }
                                        }
                                    }

                                    // The status is 1 when Success is present and 2 when at least
                                    // one Error node is found. It stays 0 when neither node is
                                    // found and becomes 9 for a non-200 HTTP code; only 1 counts
                                    // as success.
                                    int xmlretstatus = 0;
                                    // Response checking                                                     
                                    string strRetDis = "";
                                    // Anything but HTTP 200 marks status 9. Either way,
                                    // strRetDis is built but not returned or stored here.
                                    if (obj.wHttpRespCode == "200")
                                    {
                                        #region Response is sucessful

                                        #region get status from response message
                                        try
                                        {
                                            // Success is looked up under the
                                            // OTA_HotelRateAmountNotifRS root; when it is present
                                            // the error list is never read.
                                            if (xmlRetVal.SelectSingleNode("OTA_HotelRateAmountNotifRS/Success") != null)
                                            {
                                                strRetDis = "SUCCESS:";
                                                xmlretstatus = 1;
                                            }
                                            else
                                            {
                                                // When no Error node matches this path, xmlretstatus
                                                // keeps 0, which still counts as failure below.
                                                XmlNodeList nodesErr = xmlRetVal.SelectNodes("OTA_RateAmountNotifRS/Errors/Error");
                                                foreach (XmlNode chNodeerr in nodesErr)
                                                {

                                                    // Each Error node appends whichever of its five
                                                    // attributes exist, with no separator. Code 321 with
                                                    // ShortText "Invalid" gives "ERROR Code:321ERROR
                                                    // Text:Invalid".
                                                    xmlretstatus = 2;
                                                    if (chNodeerr.Attributes.GetNamedItem("Code") != null)
                                                        strRetDis += "ERROR Code:" + chNodeerr.Attributes.GetNamedItem("Code").InnerText.ToString();
                                                    if (chNodeerr.Attributes.GetNamedItem("Type") != null)
                                                        strRetDis += "ERROR Type:" + chNodeerr.Attributes.GetNamedItem("Type").InnerText.ToString();
                                                    if (chNodeerr.Attributes.GetNamedItem("RecordID") != null)
                                                        strRetDis += "ERROR Record Id:" + chNodeerr.Attributes.GetNamedItem("RecordID").InnerText.ToString();
                                                    if (chNodeerr.Attributes.GetNamedItem("Status") != null)
                                                        strRetDis += "ERROR Status:" + chNodeerr.Attributes.GetNamedItem("Status").InnerText.ToString();
                                                    if (chNodeerr.Attributes.GetNamedItem("ShortText") != null)
                                                        strRetDis += "ERROR Text:" + chNodeerr.Attributes.GetNamedItem("ShortText").InnerText.ToString();

                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            try
                                            {
                                                CommonFunction.ClsDataBaseLog objlogdb = new CommonFunction.ClsDataBaseLog();
                                                objlogdb.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode);
                                            }
                                            catch (Exception ex2)
                                            { }


                                        }
                                        #endregion
                                        #endregion

                                    }
                                    else
                                        xmlretstatus = 9; //Server Response failed
                                    // Any status other than 1 clears the flag, so RT_UDT keeps its
                                    // old value and the next incremental run selects the same
                                    // changed rows again.
                                    if (xmlretstatus != 1) isDataPosted = false;
                                    #endregion
                                }
                                #endregion 
                            }
                        }
                        #endregion
                    }
                    #endregion
                }
                else
                {
                    // No database work beyond the availability check happens on this path, and
                    // RT_UDT stays unchanged.
                    crRetVal = "Rate Message not applicable";
                }
                // The sync time moves forward only when rows were written and the channel
                // reported success.
                if (isDataPosted)
                {
                    #region Update Time To Sync1
                    // RT_UDT takes the time read before the tariff queries, and the next
                    // incremental run filters UPDATE_DT against it.
                    crSql = "UPDATE YYINTM0101 SET RT_UDT='" + fnSqlStr(retTranDT) + "' WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' " +
                        "AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1";
                    objDb.wsOpenConnection(crConString);
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message,
                // without its type or inner exception.
                throw new Exception(ex.Message.ToString());
            }
            // The value is still "" after both a successful and a failed post; only the early
            // returns and the not-applicable case set text.
            return crRetVal;
        }

        #region Support Functions
        /// <summary>
        /// Writes a message to iHRateMasterSyncLogFile.txt under LogFile in the application base
        /// directory, creating the folder on first use.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string strLogPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string strLogFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHRateMasterSyncLogFile.txt";
            try
            {
                if (!Directory.Exists(strLogPath))
                {
                    // generate new folder if folder not available in that location
                    Directory.CreateDirectory(strLogPath);
                }
                if (!File.Exists(strLogFile))
                {
                    // A new file starts with the file's own last-write time and its path, followed
                    // by the message.
                    using (StreamWriter w = File.CreateText(strLogFile))
                    {
                        w.WriteLine(File.GetLastWriteTime(strLogFile) + Environment.NewLine + strLogFile + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    // Later calls append "Date :" with the local time, then a line break and the
                    // message.
                    System.IO.File.AppendAllText(strLogFile, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception ex)
            {
                // Any I/O failure is rethrown with the original message and stack trace joined
                // into one string.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Doubles each single quote so a value fits inside a quoted SQL literal, for example A'B
        /// becomes A''B; null becomes "".
        /// </summary>
        private static string fnSqlStr(string crValue)
        {
            return crValue == null ? "" : crValue.Replace("'", "''");
        }
        #endregion
        #endregion
    }
}
