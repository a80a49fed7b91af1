/*
 * Builds an OTA_HotelRateAmountNotifRQ rate message for one hotel on one channel from the tariff
 * tables, posts it over HTTP and records the outcome. crRateMsgSTH opens one connection on the
 * shared objDb and reads the channel settings, credentials and last-sent time. It selects room and
 * rate pairs that are both changed and mapped, and writes one RateAmountMessage per pair with one
 * Rate per overlapping tariff period. The request and reply are saved as files or as database
 * logs, depending on the hotel's log target. When the post is accepted, RT_UDT moves forward so
 * the next incremental run sends only later changes, and a chained GetRateMsgCHMGR run may follow
 * for channel RPG.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Data;
using System.Data.OleDb;
using CommonFunction;

namespace ChannelManagerLib
{
    /// <summary>
    /// Holds a connection string and one database helper that crRateMsgSTH reuses for every query
    /// in a call. crRateMsgSTH is the entry point, and LogFileErr_1 is a separate text-file logger.
    /// </summary>
    public class GetRateMsgSTH
    {
        /// <summary>
        /// Backing value for crConString. It is read by the GMT helper, the connection open, the
        /// database logs and the chained GetRateMsgCHMGR run, so it must be set before crRateMsgSTH
        /// is called.
        /// </summary>
        string _ConString;

        public string crConString
        {
            get { return _ConString; }
            set { _ConString = value; }
        }

        /// <summary>
        /// One helper per instance. crRateMsgSTH opens its connection at the start and closes it on
        /// each exit path, and every query in between goes through this object.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Scratch text for the SQL statement about to run. Each query overwrites it, so after a
        /// call it holds whichever statement ran last.
        /// </summary>
        string crSql = string.Empty;
        bool IsDBool = false;
        /// <summary>
        /// Holds the TimeStamp attribute written on the request: the database date with dashes,
        /// then "T", then the time.
        /// </summary>
        string crTimeSpan = string.Empty;
        bool isEnableDbLog = false; 

        public GetRateMsgSTH()
        {
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; for example
        /// a'b becomes a''b. Null stays null and concatenates as empty text. Values such as
        /// strFrom, strTo and the fnGetGMT expression are placed into SQL without passing through
        /// here.
        /// </summary>
        private static string fnSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns an empty string after a normal run, "Records Not Available" when no changed
        /// tariff combination exists, "Rate Message not applicable" when the channel check fails,
        /// or the full exception text when something outside the inner catches throws. strFullRtMsg
        /// "F" sends every tariff; any other value sends only tariffs updated since the stored
        /// RT_UDT.
        /// </summary>
        public string crRateMsgSTH(string crCompId, string crGDSCode, string crHotelCode,string strFullRtMsg)
        {
            string strMessage = "";
            string crAgentId = string.Empty;
            string crLogId = string.Empty;
            string crUserID = string.Empty;
            string crPassword = string.Empty;
            string crCurrency = string.Empty;
            int iDay = 0;
            string crLUpdate = string.Empty;
            string crLastUpdateEnd = string.Empty;
            string crCurrDate = string.Empty;
            string crCurrDate_1 = string.Empty;
            string strLogPath = "";
            // Set once the request has been built, and cleared when the reply shows errors or a
            // non-200 status. RT_UDT is moved forward only when it is still set at the end.
            bool isSucessPost = false;
            // Defaults to "0" so the restriction elements are left out when no settings row is
            // read.
            string crRestrictInd = "0";

            try
            {
                clsCommonData objClsCommonData = new clsCommonData();
                CommonFunction.GreenwichMeanTime objgmtTime = new CommonFunction.GreenwichMeanTime();
                // Passed into each later fnGetGMT call. fnGetGMT returns SQL expression text,
                // which the database then evaluates to give the time values used below.
                string strXmlCrtdTime = objgmtTime.fnGetGMTTime(crCompId, crConString,"1");//GMT STANDARD
                // "yyyyMMdd" cut to its first six characters keeps the year and month, so the log
                // folders roll over monthly.
                string syncDate = System.DateTime.Now.ToString("yyyyMMdd").Substring(0,6);
                // Per-hotel, per-month folder. It is created and used only when logs go to disk.
                strLogPath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\RateXml\\" + crHotelCode + "_Rate_"+syncDate;
                objDb.wsOpenConnection(crConString);
                              
                int iLogTgtInd = 0;

                // Only a result of 1 lets the message be built. Any other value jumps to the "not
                // applicable" message, and isSucessPost stays false.
                int checkavail = objClsCommonData.fnCheckAvailRateMsg(crCompId, crHotelCode, crGDSCode, objDb);
                if (checkavail == 1)
                {
                    // A log target of 1 writes the request and reply as files under strLogPath.
                    // Any other value stores them through fnCreateDBLog.
                    iLogTgtInd = objClsCommonData.fnGetLogTargetInd(objDb, crHotelCode, crGDSCode);
                    bool checkMDFormat = false;
                    string strFrom = String.Empty;
                    string strTo = String.Empty;
                    // The first letter of the culture's short date pattern shows whether
                    // DateTime.ToString puts the day or the month first, and the window dates
                    // below are split on that basis. A pattern starting with neither letter keeps
                    // the month-first handling.
                    string strDatePattern = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                    if ((strDatePattern.Substring(0, 1).ToString().ToUpper()) == "M")
                        checkMDFormat = false;
                    else if ((strDatePattern.Substring(0, 1).ToString().ToUpper()) == "D")
                        checkMDFormat = true;
                    // RT_UDT comes back as "yyyy/mm/dd hh:mi:ss" (styles 111 and 108), or as the
                    // sentinel "1801/01/01 00:00:00" when it was never set. CurrDate is the server
                    // date in style 112 (yyyymmdd) taken from its third character for six
                    // characters, which gives yymmdd.
                    crSql = "SELECT L_UID,RES_MAX,C_ID,ISNULL(CONVERT(VARCHAR,RT_UDT,111),'1801/01/01') + ' ' + ISNULL(CONVERT(VARCHAR,RT_UDT,108),'00:00:00') AS RT_UDT,ISNULL(RESTRICT_IND,0) AS RESTRICT_IND,SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6) AS CurrDate FROM YYINTM0101 WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGDSCode) + "' AND A_IND=1";
                    DataTable dt = objDb.wsGetRows(crSql);
                    // "F" forces the sentinel, so the UPDATE_DT filter further down is left off
                    // and every tariff is resent.
                    if (strFullRtMsg == "F")
                    {
                        crLastUpdateEnd = "1801/01/01";
                    }
                    else
                    {
                        crLastUpdateEnd = dt.Rows[0]["RT_UDT"].ToString().Trim();
                    }

                    // Without a settings row the log id stays empty, which later skips the whole
                    // message body, and the currency stays empty.
                    if (dt.Rows.Count != 0)
                    {
                        crLogId = dt.Rows[0]["L_UID"].ToString().Trim();
                        // RES_MAX is the number of days ahead the rate window covers. A value of 0
                        // makes the window start and end on the same day.
                        iDay = Convert.ToInt32(dt.Rows[0]["RES_MAX"]);
                        crCurrency = dt.Rows[0]["C_ID"].ToString().Trim();                        
                        crRestrictInd = dt.Rows[0]["RESTRICT_IND"].ToString().Trim();
                    }
                    // The server's current date as yymmdd. It is converted to "20yy/mm/dd" in the
                    // tariff loop and used as the earliest start date sent.
                    string crCurrChkDate = dt.Rows[0]["CurrDate"].ToString().Trim();

                    string crOutput = "";
                    string crGmt = objgmtTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.dtTime, strXmlCrtdTime, ref crOutput);
                    // crCurrDate is the database's evaluation of the GMT expression. The same
                    // value becomes the request TimeStamp, the window start, and the new RT_UDT
                    // after an accepted post.
                    crSql = "SELECT " + crGmt + " AS CURDT";
                    crCurrDate = objDb.wsGetVal(crSql);

                    // Window end as yymmdd: the server date minus one day, plus RES_MAX days. It
                    // is converted to "20yy/mm/dd" once, inside the tariff loop.
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,DATEADD(DAY," + iDay + ",GETDATE()-1),112),3,6)";
                    crCurrDate_1 = objDb.wsGetVal(crSql);
                    // Channel credentials go into the Authentication block, and A_ID becomes the
                    // HotelCode attribute. With no row, all three stay empty strings.
                    crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGDSCode) + "' AND A_IND=1";
                    DataTable dtGDS = objDb.wsGetRows(crSql);
                    if (dtGDS.Rows.Count > 0)
                    {
                        crUserID = dtGDS.Rows[0]["G_USR"].ToString().Trim();
                        crPassword = dtGDS.Rows[0]["G_PWD"].ToString().Trim();
                        crAgentId = dtGDS.Rows[0]["A_ID"].ToString().Trim();
                    }
                    XmlDocument xdoc = new XmlDocument();
                    // dtCurr_1 is the window start and dtCurr is the start plus iDay days. If
                    // crCurrDate cannot be parsed under the current culture, Convert throws and
                    // the outer catch returns the exception text.
                    DateTime dtCurr_1 = Convert.ToDateTime(crCurrDate);
                    string fd = wsInit.csDate.wFormatDate(dtCurr_1, wsInit.csDate.wDateFormat.dfdMDY, false);
                    DateTime dtCurr = dtCurr_1.AddDays(iDay);
                    string td = wsInit.csDate.wFormatDate(dtCurr, wsInit.csDate.wDateFormat.dfdMDY, false);

                    string[] fdWithDate = fd.Split('/');
                    string[] tdWithDate = td.Split('/');
                    string crFromDate = "";
                    string crToDate = "";
                    crFromDate = fdWithDate[2] + "-" + fdWithDate[1] + "-" + fdWithDate[0];
                    crToDate = tdWithDate[2] + "-" + tdWithDate[1] + "-" + tdWithDate[0];

                    // On an empty document ChildNodes[0] is null, so InsertBefore adds the
                    // declaration as the first node.
                    xdoc.InsertBefore(xdoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xdoc.ChildNodes[0]);
                    XmlElement xmlRQ = xdoc.CreateElement("OTA_RateAmountNotifRQ");
                    xdoc.AppendChild(xmlRQ);
                    
                    #region Authentication
                    // The credentials sit in a block placed ahead of the OTA element, not inside
                    // it.
                    XmlElement xchild = xdoc.CreateElement("Authentication");
                    xmlRQ.AppendChild(xchild);
                    XmlElement xsubchild = xdoc.CreateElement("Username");
                    xsubchild.InnerText = crUserID.Trim();
                    xchild.AppendChild(xsubchild);
                    xsubchild = xdoc.CreateElement("Password");
                    xsubchild.InnerText = crPassword.Trim();
                    xchild.AppendChild(xsubchild);
                    #endregion Authentication
                    // The OTA element carries the namespace, schema location, TimeStamp, Target
                    // and Version as plain attributes set after the element is created.
                    XmlElement xchildRestrict = xdoc.CreateElement("OTA_HotelRateAmountNotifRQ");
                    xchildRestrict.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                    xchildRestrict.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchemainstance");
                    xchildRestrict.SetAttribute("xsi:schemaLocation", "http://www.opentravel.org/OTA/2003/05 OTA_HotelRateAmountNotifRQ.xsd");
                    // crCurrDate is split on its single space into a date part and a time part, so
                    // "yyyy/MM/dd HH:mm:ss" becomes "yyyy-MM-ddTHH:mm:ss". A value without a space
                    // throws at the second index.
                    string[] crOut = crCurrDate.Split(' ');
                    string crOut1 = crOut[0];
                    string crOut2 = crOut[1];
                    crOut1 = crOut1.Replace("/", "-");
                    crTimeSpan = crOut1 + "T" + crOut2;
                    xchildRestrict.SetAttribute("TimeStamp", crTimeSpan); 
                    xchildRestrict.SetAttribute("Target", "Production");
                    xchildRestrict.SetAttribute("Version", "1.000");
                    xmlRQ.AppendChild(xchildRestrict);

                    // The rate body is built only when a log id was read. Otherwise the request
                    // stays an envelope with no messages, and nothing is posted.
                    if (crLogId.Trim() != "")
                    {
                        // ToString uses the current culture; a month-first culture gives the parts
                        // "M", "d" and "yyyy h:mm:ss tt". The third part is cut to its two year
                        // digits, and single-digit day or month parts get a leading zero.
                        DateTime StartDatelength = dtCurr_1;
                        string StartlengthDate1 = StartDatelength.ToString();
                        string[] arrdatalength1 = StartlengthDate1.Split('/');
                        if (arrdatalength1[2].Length > 2)
                            arrdatalength1[2] = arrdatalength1[2].Substring(2, 2);
                        if (arrdatalength1[0].Length == 1)
                            arrdatalength1[0] = "0" + arrdatalength1[0];
                        if (arrdatalength1[1].Length == 1)
                            arrdatalength1[1] = "0" + arrdatalength1[1];

                        // Day-first cultures give the parts d, M, yy, and month-first cultures
                        // give M, d, yy. Both branches therefore produce yyMMdd, the form in which
                        // the tariff FROM_DT and TO_DT columns are compared.
                        if (checkMDFormat == true)
                        {
                            strFrom = arrdatalength1[2] + arrdatalength1[1] + arrdatalength1[0];
                        }
                        else
                        {
                            strFrom = arrdatalength1[2] + arrdatalength1[0] + arrdatalength1[1];
                        }

                        // The window end gets the same splitting and padding as the start.
                        DateTime EndDatelength = dtCurr;
                        string EndlengthDate1 = EndDatelength.ToString();
                        string[] arrdatalength2 = EndlengthDate1.Split('/');
                        if (arrdatalength2[2].Length > 2)
                            arrdatalength2[2] = arrdatalength2[2].Substring(2, 2);
                        if (arrdatalength2[0].Length == 1)
                            arrdatalength2[0] = "0" + arrdatalength2[0];
                        if (arrdatalength2[1].Length == 1)
                            arrdatalength2[1] = "0" + arrdatalength2[1];
                        if (checkMDFormat == true)
                        {
                            strTo = arrdatalength2[2] + arrdatalength2[1] + arrdatalength2[0];
                        }
                        else
                        {
                            strTo = arrdatalength2[2] + arrdatalength2[0] + arrdatalength2[1];
                        }
                        XmlElement DateRestrict = xdoc.CreateElement("RateAmountMessages");
                        // Uses the channel-side identifier from the credentials row, not the
                        // internal hotel code.
                        DateRestrict.SetAttribute("HotelCode", crAgentId.Trim());
                        xchildRestrict.AppendChild(DateRestrict);
                        bool blnTAFound = false;
                        // Selects the distinct currency, room type and rate type combinations that
                        // have live tariffs. Each combination's rate type and room type must be
                        // active and mapped for this hotel and channel, room type PM is excluded,
                        // and only the hotel's currency counts.
                        crSql = "SELECT DISTINCT A.CURRENCY_ID AS 'CRID',A.ROOM_TY_ID AS 'RMID',A.RATE_TY_ID AS 'RTID',B.ISO_CD3 FROM FO_ROOM_TYPE_TARIFF A " +
                            "LEFT OUTER JOIN MST_CURRENCY B ON A.CURRENCY_ID =B.CURRENCY_ID " +
                            "WHERE A.COMPANY_ID = '" + fnSqlText(crCompId) + "' AND (A.D_IND IS NULL OR A.D_IND =0) AND A.RATE_TY_ID IN (SELECT RATE_TY_ID FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + fnSqlText(crCompId) + "' AND A_IND IS NULL) AND A.RATE_TY_ID IN (SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGDSCode) + "' AND A_IND=1) AND A.ROOM_TY_ID IN " +
                            " (SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND A_IND IS NULL AND ROOM_TY_ID NOT IN ('PM') AND ROOM_TY_ID IN" +
                            "(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGDSCode) + "' AND A_IND=1)) AND A.CURRENCY_ID = '" + fnSqlText(crCurrency) + "'";

                        string tempSql = crSql;
                        // The update-date filter is added only on incremental runs, so only
                        // combinations whose tariffs changed since the last accepted post are
                        // considered.
                        if (!(crLastUpdateEnd.Trim().Contains("1801/01/01")))
                            crSql = crSql + " AND A.UPDATE_DT>='" + fnSqlText(crLastUpdateEnd) + "'";
                        DataTable dtFoundTA = objDb.wsGetRows(crSql);
                        // Returning here skips the RT_UDT update and the chained RPG step. The
                        // connection is closed first because the shared closing code further down
                        // is bypassed.
                        if (dtFoundTA.Rows.Count == 0)
                        {
                            strMessage = "Records Not Available";
                            objDb.wsCloseConnection();
                            return strMessage;
                        }
                        // Pairs every mapped room type with every mapped rate type for this hotel
                        // and channel. Each row is tagged with the hotel currency so it compares
                        // directly with the changed combinations.
                        crSql = " SELECT '" + fnSqlText(crCurrency) + "' AS CRID, A.RM_TY AS RMID, B.RATE_ID AS RTID FROM YYINTM0107 A INNER JOIN YYINTM0106 B ON A.COMPANY_ID=B.COMPANY_ID AND A.INT_HOTEL_ID=B.INT_HOTEL_ID AND A.CM_ID=B.CM_ID WHERE A.COMPANY_ID='" + fnSqlText(crCompId) + "' AND A.INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND A.CM_ID='" + fnSqlText(crGDSCode) + "' AND A.A_IND=1 AND B.A_IND=1";
                        DataTable dtMapRasR = objDb.wsGetRows(crSql);
                        bool bFound = false;
                        bool bStartvalidity = false;
                        if (dtFoundTA != null && dtFoundTA.Rows.Count != 0)
                        {
                            if (dtMapRasR != null && dtMapRasR.Rows.Count != 0)
                            {
                                // A pair is sent only when it appears in both lists, matched on
                                // trimmed currency, room and rate values.
                                for (int i = 0; i < dtFoundTA.Rows.Count; i++)
                                {
                                    for (int j = 0; j < dtMapRasR.Rows.Count; j++)
                                    {
                                        if (dtFoundTA.Rows[i]["CRID"].ToString().Trim() == dtMapRasR.Rows[j]["CRID"].ToString().Trim() && dtFoundTA.Rows[i]["RMID"].ToString().Trim() == dtMapRasR.Rows[j]["RMID"].ToString().Trim() && dtFoundTA.Rows[i]["RTID"].ToString().Trim() == dtMapRasR.Rows[j]["RTID"].ToString().Trim())
                                        {
                                            bFound = true;
                                            // Fetches the tariff rows for this room and rate whose
                                            // period overlaps the window: starting inside it,
                                            // ending inside it, or spanning it. The dates are
                                            // yyMMdd text, so these are string comparisons. ISNULL
                                            // turns missing stop-sell, stay-length and closed
                                            // flags into 0.
                                            crSql = " SELECT ISNULL(STOP_SELL,0) AS STOP_SELL,ISNULL(A3_ID,0) AS A3_ID,ISNULL(A4_ID,0) AS A4_ID ,ISNULL(COA,0) AS COA,ISNULL(COD,0) AS COD,* FROM FO_ROOM_TYPE_TARIFF A INNER JOIN FO_ROOM_RATE_TYPE B " +
                                                    " ON A.COMPANY_ID = B.COMPANY_ID AND A.RATE_TY_ID = B.RATE_TY_ID WHERE " +
                                                    " A.COMPANY_ID = '" + fnSqlText(crCompId) + "' AND " +
                                                    " A.ROOM_TY_ID = '" + fnSqlText(dtMapRasR.Rows[j]["RMID"].ToString().Trim()) + "' AND A.RATE_TY_ID = '" + fnSqlText(dtMapRasR.Rows[j]["RTID"].ToString().Trim()) + "'" +
                                                    " AND ((FROM_DT BETWEEN '" + strFrom + "' AND '" + strTo + "' " +
                                                    " OR TO_DT BETWEEN '" + strFrom + "' AND '" + strTo + "') " +
                                                    " OR (FROM_DT <='" + strFrom + "' AND TO_DT>='" + strTo + "')) AND " +
                                                    " (B.A_IND IS NULL OR B.A_IND = 2)";
                                            DataTable dtRTF = objDb.wsGetRows(crSql);
                                            if (dtRTF != null && dtRTF.Rows.Count != 0)
                                            {
                                                XmlElement RateXml = null;
                                                int rowscount = dtRTF.Rows.Count - 1;
                                                // Reset for each matched pair, so the first tariff
                                                // row of a pair always opens a new
                                                // RateAmountMessage.
                                                string crRID = "";
                                                string crRPLC = "";
                                                for (int k = 0; k < dtRTF.Rows.Count; k++)
                                                {
                                                    string strFromDate = dtRTF.Rows[k]["FROM_DT"].ToString().Trim();
                                                    string strToDate = dtRTF.Rows[k]["TO_DT"].ToString().Trim();
                                                    string strCurrencyId = dtRTF.Rows[k]["CURRENCY_ID"].ToString().Trim();
                                                    // Stored six-character dates yymmdd become "20" + yy
                                                    // + "/" + mm + "/" + dd. Text shorter than six
                                                    // characters makes Substring throw.
                                                    strFromDate = "20" + strFromDate.Substring(0, 2) + "/" + strFromDate.Substring(2, 2) + "/" + strFromDate.Substring(4, 2);
                                                    strToDate = "20" + strToDate.Substring(0, 2) + "/" + strToDate.Substring(2, 2) + "/" + strToDate.Substring(4, 2);

                                                    // bStartvalidity is declared outside the pair loops,
                                                    // so these two values are converted only once per
                                                    // call. A second conversion would cut up text that
                                                    // is already in the longer form.
                                                    if (!bStartvalidity)
                                                    {
                                                        crCurrChkDate = "20" + crCurrChkDate.Substring(0, 2) + "/" + crCurrChkDate.Substring(2, 2) + "/" + crCurrChkDate.Substring(4, 2);
                                                        crCurrDate_1 = "20" + crCurrDate_1.Substring(0, 2) + "/" + crCurrDate_1.Substring(2, 2) + "/" + crCurrDate_1.Substring(4, 2);

                                                        bStartvalidity = true;
                                                    }

                                                    DateTime dtFrom = wsInit.csDate.wFormatDate(strFromDate);
                                                    DateTime dtTo = wsInit.csDate.wFormatDate(strToDate);
                                                    DateTime dff = wsInit.csDate.wFormatDate(crCurrChkDate);
                                                    DateTime dtt = wsInit.csDate.wFormatDate(crCurrDate_1);
                                                    // A period that started before the server's current
                                                    // date is sent from the current date instead. End
                                                    // dates are sent as stored.
                                                    if (dtFrom < dff)
                                                        strFromDate = crCurrChkDate;

                                                    #region RoomTypeLoc
                                                    // Looks up the channel's own codes for the internal
                                                    // room type and rate type through A_ID. They fill
                                                    // InvTypeCode and RatePlanCode.
                                                    crSql = "SELECT A_ID FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGDSCode) + "' AND A_IND=1 AND RM_TY='" + fnSqlText(dtMapRasR.Rows[j]["RMID"].ToString().Trim()) + "'";
                                                    string inev_Code = objDb.wsGetVal(crSql);
                                                    crSql = "SELECT A_ID FROM YYINTM0106 WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGDSCode) + "' AND A_IND=1 AND RATE_ID='" + fnSqlText(dtMapRasR.Rows[j]["RTID"].ToString().Trim()) + "'";
                                                    string rate_Code = objDb.wsGetVal(crSql);



                                                    #endregion

                                                    // True on the first row of each pair, because both
                                                    // trackers start empty and are set to this pair at
                                                    // the end of every row. Later rows of the same pair
                                                    // append their Rate to the Rates element created
                                                    // here.
                                                    if ((crRID != dtMapRasR.Rows[j]["RMID"].ToString().Trim()) && (crRPLC != dtMapRasR.Rows[j]["RTID"].ToString().Trim()))
                                                    {
                                                        RateXml = xdoc.CreateElement("RateAmountMessage");
                                                        DateRestrict.AppendChild(RateXml);
                                                        XmlElement RateXml1 = xdoc.CreateElement("StatusApplicationControl");
                                                        RateXml1.SetAttribute("InvCodeApplication", "InvCode");
                                                        RateXml1.SetAttribute("InvTypeCode",inev_Code.Trim());
                                                        RateXml1.SetAttribute("RatePlanCode", rate_Code.Trim());
                                                        RateXml.AppendChild(RateXml1);

                                                        RateXml = xdoc.CreateElement("Rates");
                                                        RateXml1.ParentNode.AppendChild(RateXml);
                                                    }

                                                        // One Rate per tariff row, covering its period
                                                        // (clipped at the start if needed) in the row's own
                                                        // currency.
                                                        XmlElement RateXml2 = xdoc.CreateElement("Rate");
                                                        RateXml2.SetAttribute("Start", strFromDate.Replace("/", "-"));
                                                        RateXml2.SetAttribute("End", strToDate.Replace("/", "-"));
                                                        RateXml2.SetAttribute("CurrencyCode", strCurrencyId);
                                                        RateXml.AppendChild(RateXml2);

                                                        tempSql = "";
                                                        Double amt = 0;
                                                        // Each of the four occupancy tariffs becomes a
                                                        // BaseByGuestAmt only when it is non-empty and
                                                        // non-zero, formatted to two decimals; for example
                                                        // 1234.5 gives "1234.50". Parsing uses the current
                                                        // culture.
                                                        if (dtRTF.Rows[k]["TAR_SINGLE"].ToString().Trim() != "")
                                                            amt = Convert.ToDouble(dtRTF.Rows[k]["TAR_SINGLE"].ToString().Trim());

                                                        if (!(amt == 0))
                                                        {
                                                            XmlElement Rates = xdoc.CreateElement("BaseByGuestAmt");
                                                            Rates.SetAttribute("NumberOfGuests", "1");
                                                            Rates.SetAttribute("AmountAfterTax", amt.ToString("0.00"));
                                                            
                                                            RateXml2.AppendChild(Rates);
                                                        }
                                                        amt = 0;
                                                        if (dtRTF.Rows[k]["TAR_DOUBLE"].ToString().Trim() != "")
                                                            amt += Convert.ToDouble(dtRTF.Rows[k]["TAR_DOUBLE"].ToString().Trim());

                                                        if (!(amt == 0))
                                                        {
                                                            XmlElement Rates = xdoc.CreateElement("BaseByGuestAmt");
                                                            Rates.SetAttribute("NumberOfGuests", "2");
                                                            Rates.SetAttribute("AmountAfterTax", amt.ToString("0.00"));
                                                           
                                                            RateXml2.AppendChild(Rates);
                                                        }
                                                        amt = 0;
                                                        if (dtRTF.Rows[k]["TAR_TRIPLE"].ToString().Trim() != "")
                                                            amt += Convert.ToDouble(dtRTF.Rows[k]["TAR_TRIPLE"].ToString().Trim());

                                                        if (!(amt == 0))
                                                        {
                                                            XmlElement Rates = xdoc.CreateElement("BaseByGuestAmt");
                                                            Rates.SetAttribute("NumberOfGuests", "3");
                                                            Rates.SetAttribute("AmountAfterTax", amt.ToString("0.00"));
                                                            
                                                            RateXml2.AppendChild(Rates);
                                                        }
                                                        amt = 0;
                                                        if (dtRTF.Rows[k]["TAR_QUADR"].ToString().Trim() != "")
                                                            amt += Convert.ToDouble(dtRTF.Rows[k]["TAR_QUADR"].ToString().Trim());


                                                        if (!(amt == 0))
                                                        {
                                                            XmlElement Rates = xdoc.CreateElement("BaseByGuestAmt");
                                                            Rates.SetAttribute("NumberOfGuests", "4");
                                                            Rates.SetAttribute("AmountAfterTax", amt.ToString("0.00"));
                                                           
                                                            RateXml2.AppendChild(Rates);
                                                        }
                                                        amt = 0;
                                                        // Restriction elements are added only when the
                                                        // channel settings enable them. A non-numeric
                                                        // RESTRICT_IND throws here and ends in the outer
                                                        // catch.
                                                        if (Convert.ToInt16(crRestrictInd) == 1)
                                                        {
                                                            XmlElement StopSell = xdoc.CreateElement("Stopsell");
                                                            // STOP_SELL, COA and COD values of "1" give "Y", and
                                                            // anything else gives "N". MinLOS and MaxLOS are
                                                            // written only when their value is non-zero.
                                                            if (dtRTF.Rows[k]["STOP_SELL"].ToString().Trim() == "1")
                                                                StopSell.InnerText = "Y";
                                                            else
                                                                StopSell.InnerText = "N";
                                                            RateXml2.AppendChild(StopSell);
                                                            if (dtRTF.Rows[k]["A3_ID"].ToString().Trim() != "0")
                                                            {
                                                                XmlElement MinLOS = xdoc.CreateElement("MinLOS");
                                                                MinLOS.InnerText = dtRTF.Rows[k]["A3_ID"].ToString().Trim();
                                                                RateXml2.AppendChild(MinLOS);
                                                            }
                                                            if (dtRTF.Rows[k]["A4_ID"].ToString().Trim() != "0")
                                                            {
                                                                XmlElement MaxLOS = xdoc.CreateElement("MaxLOS");
                                                                MaxLOS.InnerText = dtRTF.Rows[k]["A4_ID"].ToString().Trim();
                                                                RateXml2.AppendChild(MaxLOS);
                                                            }
                                                            XmlElement ClosedOnArrival = xdoc.CreateElement("ClosedOnArrival");
                                                            if (dtRTF.Rows[k]["COA"].ToString().Trim() == "1")
                                                                ClosedOnArrival.InnerText = "Y";
                                                            else
                                                                ClosedOnArrival.InnerText = "N";
                                                            RateXml2.AppendChild(ClosedOnArrival);
                                                            XmlElement ClosedOnDeparture = xdoc.CreateElement("ClosedOnDeparture");
                                                            if (dtRTF.Rows[k]["COD"].ToString().Trim() == "1")
                                                                ClosedOnDeparture.InnerText = "Y";
                                                            else
                                                                ClosedOnDeparture.InnerText = "N";
                                                            RateXml2.AppendChild(ClosedOnDeparture);
                                                        }

                                                    // Records the pair just written, so further rows of
                                                    // the same pair reuse its Rates element.
                                                    crRID = dtMapRasR.Rows[j]["RMID"].ToString().Trim();
                                                    crRPLC = dtMapRasR.Rows[j]["RTID"].ToString().Trim();
                                                }
                                            }
                                        }
                                    }
                                }
                                if (bFound && !blnTAFound)
                                {
                                }
                                else if (bFound && blnTAFound)
                                {
                                    crGmt = objgmtTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.dtTime, strXmlCrtdTime, ref crOutput);
                                    crSql = "UPDATE YYINTM0101 SET ROLLOVER_DT= " + crGmt + " WHERE COMPANY_ID='" + fnSqlText(crCompId.Trim()) + "' AND CM_ID='" + fnSqlText(crHotelCode) + "' AND INT_HOTEL_ID='" + fnSqlText(crGDSCode) + "' AND A_IND=1";
                                    objDb.wsInsert(crSql);
                                }
                                // Because the root element is always added, this branch is entered
                                // whenever the tariff loops finish. That marks the run as posted,
                                // and the mark is cleared when the channel answers with errors or
                                // with an HTTP code other than 200.
                                if (xdoc != null && xdoc.InnerXml.ToString() != "")
                                {
                                    isSucessPost = true;
                                    #region Get Request XML count

                                    // Counts the messages actually built. The elements were
                                    // created without a namespace, so this plain path matches
                                    // them. With no messages, nothing is logged or posted, and the
                                    // posted mark set above stays.
                                    XmlNodeList xlist = xdoc.SelectNodes("OTA_RateAmountNotifRQ/OTA_HotelRateAmountNotifRQ/RateAmountMessages/RateAmountMessage");
                                    if (xlist.Count != 0)
                                    {
                                        crGmt = objgmtTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.dtTime, strXmlCrtdTime, ref crOutput);
                                        crSql = "SELECT " + crGmt;
                                        string crOutput1 = objDb.wsGetVal(crSql);
                                        string crOutput2 = crOutput1;
                                        // Turns the database time into file-name-safe text:
                                        // slashes are dropped, and spaces and colons become dots.
                                        crOutput1 = crOutput1.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                        // Log target 1 saves the request as a file in the
                                        // per-hotel, per-month folder. Any other target stores the
                                        // UTF-8 bytes through fnCreateDBLog, tagged "RQ". A
                                        // failure there is swallowed, so the post still goes
                                        // ahead.
                                        if(iLogTgtInd==1)
                                        {                                            
                                            Directory.CreateDirectory(strLogPath);
                                            xdoc.Save(@"" + System.AppDomain.CurrentDomain.BaseDirectory + "\\XmlFiles\\RateXml\\" + crHotelCode + "_Rate_"+syncDate+"\\RT_POST_" + crGDSCode + "_" + crCompId.Trim() + " _" + crHotelCode + "_" + crOutput1 + ".xml");
                                        }
                                        else
                                        {
                                            try
                                            {
                                                
                                                byte[] docBase = System.Text.Encoding.UTF8.GetBytes(xdoc.OuterXml);
                                                string strLogPath1 = "\\XmlFiles\\RateXml\\" + crHotelCode + "_RT_"+syncDate;
                                                objClsCommonData.fnCreateDBLog("RT_" + crOutput1, docBase, crCompId, crGDSCode,crConString, iLogTgtInd, strLogPath1, "RQ",crCurrDate, objDb);
                                            }
                                            catch (Exception ex1)
                                            {
                                            }
                                        }
                                            
                                        DateTime dtCrtdTime = Convert.ToDateTime(crOutput2);
                                        string timeStamp = wsInit.csDate.wFormatDate(dtCrtdTime, wsInit.csDate.wDateFormat.dfdDMY, false);
                                        crSql = " SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGDSCode) + "' AND A_IND=1 AND I_METH='RT'";
                                        string crInterfaceUrl = objDb.wsGetVal(crSql);
                                        // wHttpPost returns the response body. The status code is
                                        // kept on objClsCommonData as wHttpRespCode, so it must be
                                        // read from this same object after this call.
                                        string htppResponse = objClsCommonData.wHttpPost(crInterfaceUrl, xdoc.OuterXml.ToString());

                                        XmlDocument xdoc1 = new XmlDocument();
                                        XmlNode xdocRSNode = null;
                                        // An empty body skips parsing and leaves xdocRSNode null.
                                        if (htppResponse != "")
                                        {
                                            try
                                            {
                                                xdoc1.LoadXml(htppResponse);
                                                // The reply is logged the same way as the request,
                                                // tagged "RS". The database log gets a fresh
                                                // timestamp read just before writing.
                                                if (iLogTgtInd == 1)
                                                {
                                                    
                                                    xdoc1.Save(@"" + System.AppDomain.CurrentDomain.BaseDirectory + "\\XmlFiles\\RateXml\\" + crHotelCode + "_Rate_" + syncDate + "\\_RT_RESP_" + crGDSCode + "_" + crCompId + " _" + crHotelCode + "_" + crOutput1 + ".xml");
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        crGmt = objgmtTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.dtTime, strXmlCrtdTime, ref crOutput);
                                                        crSql = "SELECT " + crGmt;
                                                        crOutput1 = objDb.wsGetVal(crSql);
                                                        crOutput1 = crOutput1.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                                        
                                                        byte[] docBase = System.Text.Encoding.UTF8.GetBytes(htppResponse);
                                                        string strLogPath1 = "\\XmlFiles\\RateXml\\" + crHotelCode + "_RT_" + syncDate;
                                                        objClsCommonData.fnCreateDBLog("RT_" + crOutput1, docBase, crCompId, crGDSCode, crConString, iLogTgtInd, strLogPath1, "RS", crCurrDate, objDb);

                                                    }
                                                    catch (Exception ex2)
                                                    {
                                                    }
                                                }
                                               
                                                // A parse or logging error anywhere in this block is
                                                // written to the database log and leaves xdocRSNode
                                                // as it was.
                                                xdocRSNode = xdoc1.SelectSingleNode("OTA_RateAmountNotifRS/OTA_HotelRateAmountNotifRS");                                               
                                            }
                                            catch(Exception ex)
                                            {
                                                try
                                                {
                                                    ClsDataBaseLog objDataBaseLog = new ClsDataBaseLog();
                                                    objDataBaseLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                                }
                                                catch (Exception ex1)
                                                {
                                                }
                                            }
                                        }
                                        // Status codes used below: 0 means unset, 1 means a
                                        // success element was found, 2 means at least one Error
                                        // was listed, and 9 means the HTTP status was not "200".
                                        int resStatus = 0;
                                        string strErrors = "";
                                        if (objClsCommonData.wHttpRespCode == "200")
                                        {
                                            try
                                            {
                                                // Exceptions here, including one caused by a null
                                                // xdocRSNode, are written to the database log and
                                                // leave resStatus unchanged.
                                                if (xdocRSNode.SelectSingleNode("OTA_HotelRateAmountNotifRS/Success") != null)
                                                {
                                                    strErrors = "SUCCESS:";
                                                    resStatus = 1;
                                                }
                                                else
                                                {
                                                    // Each Error sets status 2 and appends whichever of
                                                    // Code, Type, RecordID, Status and ShortText it
                                                    // carries to strErrors.
                                                    XmlNodeList xlistResRS = xdoc1.SelectNodes("OTA_RateAmountNotifRS/Errors/Error");
                                                    foreach (XmlNode xmlErr in xlistResRS)
                                                    {
                                                        resStatus = 2;
                                                        if (xmlErr.Attributes.GetNamedItem("Code") != null)
                                                            strErrors += "ERROR Code:" + xmlErr.Attributes.GetNamedItem("Code").InnerText.ToString();
                                                        if (xmlErr.Attributes.GetNamedItem("Type") != null)
                                                            strErrors += "ERROR Type:" + xmlErr.Attributes.GetNamedItem("Type").InnerText.ToString();
                                                        if (xmlErr.Attributes.GetNamedItem("RecordID") != null)
                                                            strErrors += "ERROR Record Id:" + xmlErr.Attributes.GetNamedItem("RecordID").InnerText.ToString();
                                                        if (xmlErr.Attributes.GetNamedItem("Status") != null)
                                                            strErrors += "ERROR Status:" + xmlErr.Attributes.GetNamedItem("Status").InnerText.ToString();
                                                        if (xmlErr.Attributes.GetNamedItem("ShortText") != null)
                                                            strErrors += "ERROR Text:" + xmlErr.Attributes.GetNamedItem("ShortText").InnerText.ToString();

                                                    }
                                                }
                                            }
                                            catch(Exception ex)
                                            {
                                                try
                                                {
                                                    ClsDataBaseLog objDataBaseLog = new ClsDataBaseLog();
                                                    objDataBaseLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                                }
                                                catch (Exception ex1)
                                                {
                                                }
                                            }
                                           
                                        }
                                        else
                                            resStatus = 9;
                                        // Only these two outcomes clear the posted mark. Status 0
                                        // and 1 keep it.
                                        if (resStatus == 2 || resStatus == 9) isSucessPost = false;

                                    }
                                    #endregion Get Request XML count
                                }
                            }
                        }
                    }
                }
                else
                {
                    strMessage = "Rate Message not applicable";
                }
                // Moves RT_UDT to crCurrDate, the database time read before the tariffs were
                // queried, so the next incremental run picks up changes from then on.
                if (isSucessPost == true)
                {
                    crSql = "UPDATE YYINTM0101 SET RT_UDT='" + fnSqlText(crCurrDate) + "' WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGDSCode) + "' AND A_IND=1";
                    objDb.wsInsert(crSql);
                }
                try
                {
                    int iInterfaceInd = 0;
                    string crRPGHotelId = "";
                    // Looks up the RT interface row for channel RPG under the same company. A
                    // missing row or an A_IND other than 1 skips the chained run.
                    crSql = "SELECT ISNULL(A_IND,0) AS A_IND,INT_HOTEL_ID FROM YYINTM0102 WHERE COMPANY_ID='" + fnSqlText(crCompId) + "' AND CM_ID='RPG'  AND I_METH='RT'";
                    DataTable dtRPG = objDb.wsGetRows(crSql);
                    if (dtRPG.Rows.Count > 0)
                    {
                        iInterfaceInd = Convert.ToInt16((dtRPG.Rows[0]["A_IND"].ToString()).Trim());
                        crRPGHotelId = dtRPG.Rows[0]["INT_HOTEL_ID"].ToString().Trim();
                    }
                    if(iInterfaceInd==1)
                    {
                        // The chained run reuses the connection string and the full-or-incremental
                        // flag, takes its hotel id from the RPG row, and its returned message is
                        // not used. It runs whether the main post worked or not, but not after the
                        // early "Records Not Available" return or after an exception above.
                        GetRateMsgCHMGR objGetRateMsgCHMGR = new GetRateMsgCHMGR();
                        objGetRateMsgCHMGR.crConString = crConString;
                        string rps=objGetRateMsgCHMGR.crRateMsgCHMGR(crCompId, "RPG", crRPGHotelId, strFullRtMsg);
                    }

                    
                }
                catch(Exception ex)
                {
                    // Errors in the chained step are logged under channel RPG and do not change
                    // the returned message.
                    try
                    {
                        objDb.wsCloseConnection();
                        ClsDataBaseLog objDataBaseLog = new ClsDataBaseLog();
                        objDataBaseLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, "RPG", crConString, "RPG", "", null, null, null, null, null);
                    }
                    catch (Exception ex1)
                    {
                    }
                }
                    // Closes the connection on the normal path. The catch below closes it when an
                    // exception escapes.
                    objDb.wsCloseConnection();
            }
            catch (Exception ex)
            {
                // The whole exception text, including the stack trace, becomes the return value.
                strMessage = ex.ToString();
                objDb.wsCloseConnection();
                try
                {
                    ClsDataBaseLog objDataBaseLog = new ClsDataBaseLog();
                    objDataBaseLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception ex1)
                {
                }
            }
            return strMessage;
        }

        /// <summary>
        /// Writes a message to LogFile/RateSyncLogFile.txt under the application base directory,
        /// creating the folder and the file when they are absent.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string wPath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string crpath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/RateSyncLogFile.txt";
            try
            {
                if (!System.IO.Directory.Exists(wPath))
                {
                    System.IO.Directory.CreateDirectory(wPath);
                }
                if (!File.Exists(crpath))
                {
                    // A new file starts with its own timestamp and path before the message. Later
                    // calls prefix each message with "Date :" and the current time.
                    using (StreamWriter sw = File.CreateText(crpath))
                    {
                        sw.WriteLine(File.GetLastWriteTime(crpath) + System.Environment.NewLine + crpath + System.Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    File.AppendAllText(crpath, "Date :" + DateTime.Now + System.Environment.NewLine + Logerrors);
                }
            }
            catch (Exception ex)
            {
                // Any I/O failure is rethrown as a new Exception whose message joins the original
                // message and its stack trace.
                throw new Exception(ex.Message + ex.StackTrace);
            }

        }
    }
}
