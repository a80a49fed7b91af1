/*
 * Builds inventory availability messages with an OTA_HotelInvCountNotifRQ root; two methods also
 * post them and record the result. crInvTCFull walks each mapped room type day by day for RES_MAX
 * days, stages snapshot rows in YYINTT0102 and log rows in YYINTT0103, posts one document per room
 * type, then flags rows and purges old logs. crInvTCPartial sends only dates that are new,
 * changed, or flagged A_IND=1 in that snapshot. The crSelectInventory_1 overloads only build and
 * return a document from CR_ tables. The building methods share objDb and crSql, so crConString
 * must be set before calling them.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using wsInit;

namespace ChannelManagerLib
{

    /// <summary>
    /// Methods pass information to each other only through database rows. crInvTCFull writes the
    /// YYINTT0102 snapshot, its A_IND flags and LAST_INV_DT_PARTIAL, and crInvTCPartial reads all
    /// three on its next run. The instance fields are a shared database helper and scratch text
    /// that each method overwrites before use, so no result depends on an earlier call through the
    /// object itself.
    /// </summary>
    public class clsSyncInventoryTC
    {
        /// <summary>
        /// Shared database helper, opened with crConString. crInvTCFull opens it once and closes it
        /// at the end or in its catch. crInvTCPartial opens and closes it more than once. The
        /// crSelectInventory_1 overloads open and close it around each query or pair of queries.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        clsCrsConfig objConfig = new clsCrsConfig();
        /// <summary>
        /// Scratch SQL text. Every step assigns the full statement here just before passing it to
        /// objDb, so its value only means something between those two lines.
        /// </summary>
        string crSql = string.Empty;
        /// <summary>
        /// Set by each message builder to the TimeStamp attribute text, so the value left here is
        /// whatever the last built document used.
        /// </summary>
        string crTimeSpan = string.Empty;
        /// <summary>
        /// Connection string for every wsOpenConnection call, also handed to the GMT, logging and
        /// post URL helpers. It is read on each use rather than copied, so it must be set before a
        /// building method runs.
        /// </summary>
        string _crConString;

        /// <summary>
        /// Get/set SQL server database connection string
        /// </summary>
        ///
        public string crConString
        {
            get { return _crConString; }
            set { _crConString = value; }
        }

        /// <summary>
        /// Runs a full inventory push for one company, channel (crGDSCode) and hotel. After the
        /// fnCheckAvailInv gate, each mapped room type gets its own document covering RES_MAX days
        /// from today, which is posted and followed by A_IND updates and log purges. A non-empty
        /// strFullInv clears the YYINTT0102 snapshot first, unless STP_LOG_FULL_INV is set and rows
        /// exist. Returns an empty string when the run completes and "Inventory not applicable"
        /// when the gate is not 1; any exception is rethrown with only its message.
        /// </summary>
        public string crInvTCFull(string crCompId, string crGDSCode, string crHotelCode, string strFullInv)
        {
            string strHotelCode = string.Empty;
            string crCrsId = string.Empty;
            int crRevPath = 0;
            string strObApplInd = "";
            System.Xml.XmlDocument objXmlDoc = null;
            // Year and month text: the first six characters of yyyyMMdd, which is yyyyMM. It
            // becomes the last part of the strFile path passed with each request and response log,
            // so logs are grouped per hotel and month.
            string strMonth = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
            string crXmlFileDir = AppDomain.CurrentDomain.BaseDirectory + "XmlFiles\\" + "InventoryXml" + "\\" + crHotelCode + "_" + "Inv" + "_" + strMonth;
            string strRetMsg = "";
            List<clsInvDetailsLog> objlstlog = new List<clsInvDetailsLog>();
            bool blnCheckInvLog = false, blnUpdateXml = false;
            string crInvDtSqlStr = "";
            string crRmRackStatus = "";
            string strRoomType = "";
            int crRateSegId = 0;
            int intChk = 0;
            DataTable objDr = null;
            // cntPool and cntFull count the rows waiting in strReqInsertVal and strInVal. When
            // either count reaches 100, or a room type reaches its last day, the waiting rows are
            // sent as one statement and that counter returns to zero.
            int cntPool = 0;
            int cntFull = 0;
            Hashtable htabPool = null;
            Hashtable htabFull = null;
            // Bulk insert text built by clsCommonData.Insert_DataBulk. Each call is passed the
            // text built so far, and its result replaces it until the batch is sent and the text
            // is cleared.
            string strReqInsertVal = "";
            string strInVal = "";
            string strUpdateVals = "";
            string strUpdateLogVals = "";
            string strTempLogDate = "";
            // strFromLog and strToLog later bound the LOG_DT range of the YYINTT0103 A_IND update
            // when the post does not return 200.
            string strFromLog = "";
            string strToLog = "";
            // Copy of STP_LOG_FULL_INV. A nonzero value skips the snapshot delete, all YYINTT0102
            // and YYINTT0103 staging, the A_IND updates and the YYINTT0103 purge; the XML is still
            // built and posted.
            int intStopLogFullInv = 0;

            try
            {
                // objComData serves the gate check, the request and response logs, the HTTP post
                // and the later wHttpRespCode status read, so all of those go through this one
                // instance.
                clsCommonData objComData = new clsCommonData();
                CommonFunction.GreenwichMeanTime objGMT = new CommonFunction.GreenwichMeanTime();
                // fnGetGMTTime runs before the connection opens. Its result is only passed back
                // into fnGetGMT, which turns it into the SQL time expression used for every
                // timestamp in this run.
                string strTimestampInv = objGMT.fnGetGMTTime(crCompId, crConString, "1");
                objDb.wsOpenConnection(crConString);
                // Gate for the whole run. Any value other than 1 skips every query below and
                // returns "Inventory not applicable" with no rows changed.
                int iXMLPosting = objComData.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb);
                if (iXMLPosting == 1)
                {
                    DataTable objDtGMT = new DataTable();
                    //Get login user and reservation max day
                    crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX,ISNULL(STP_LOG_FULL_INV,0) AS STOPLOG_FULLINV FROM YYINTM0101 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1";
                    objDtGMT = objDb.wsGetRows(crSql);
                    // With no active YYINTM0101 row, crCrsId stays empty and crRevPath stays 0.
                    // The room types are still read, but no Inventories element or day is built
                    // for them. STOPLOG_FULLINV goes through Convert.ToInt16, so a value outside
                    // the short range throws into the outer catch.
                    if (objDtGMT.Rows.Count != 0)
                    {
                        crCrsId = objDtGMT.Rows[0]["L_UID"].ToString().Trim();
                        crRevPath = Convert.ToInt32(objDtGMT.Rows[0]["RES_MAX"]);
                        intStopLogFullInv = Convert.ToInt16(objDtGMT.Rows[0]["STOPLOG_FULLINV"].ToString().Trim());
                    }

                    //Stop log applies only when inventory records exist
                    try
                    {
                        // Counts existing snapshot rows for this company, hotel and channel. With
                        // none, the stop flag is cleared so a first full run still seeds
                        // YYINTT0102. If the count query fails, the empty catch keeps the flag as
                        // read.
                        crSql = "SELECT COUNT(*) FROM YYINTT0102 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";
                        int intInvCnt = objDb.wsGetInt(crSql);
                        if (intInvCnt == 0)
                        {
                            intStopLogFullInv = 0;
                        }
                    }
                    catch (Exception ex)
                    { }
                    //Deleting old inventory records from YYINTT0102
                    if (strFullInv != "" && intStopLogFullInv == 0)
                    {
                        // Removes every snapshot row for this company, hotel and channel before
                        // the day loop stages new ones. When strFullInv is empty the old rows
                        // stay, and new rows are still staged if the flag is 0. wsInsert is used
                        // here and below for any statement that returns no rows.
                        crSql = "DELETE FROM YYINTT0102 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";
                        objDb.wsInsert(crSql);
                    }


                    //Checking common function enabled or not
                    try
                    {
                        crSql = "SELECT ISNULL(J_IND,0) AS TRVAGENDIND FROM FO_CONTROL WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "'";
                        crRateSegId = objDb.wsGetInt(crSql);
                    }
                    catch (Exception ex)
                    { }


                    //Checking table exists in database to log down inventory records.
                    try
                    {
                        // intChk counts sys.objects entries named YYINTT0103 and gates each
                        // YYINTT0103 insert below. blnCheckInvLog becomes true whenever this query
                        // itself runs, whether or not the count is above zero.
                        crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                        intChk = objDb.wsGetInt(crSql);
                        blnCheckInvLog = true;
                    }
                    catch (Exception ex)
                    {
                        blnCheckInvLog = false;
                    }


                    crRmRackStatus = "";

                    //Get GMT time from inventry posting method using common function
                    crInvDtSqlStr = objGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.SYS_GMT, strTimestampInv, ref crRmRackStatus);
                    crSql = "SELECT " + crInvDtSqlStr + " AS CURDT";
                    string strTimestamp = objDb.wsGetVal(crSql);

                    // strTimestamp is the server's answer, parsed by Convert.ToDateTime in the
                    // current culture. The same text is later written to LAST_INV_DT_PARTIAL, and
                    // its first space-separated part to LAST_INV_DT. The EchoToken is the fourteen
                    // digits yyyyMMddHHmmss of that time and is shared by every room type's
                    // document in this run.
                    DateTime objTimestampGMT = Convert.ToDateTime(strTimestamp);
                    crTimeSpan = objTimestampGMT.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    string strEchoTokenInv = objTimestampGMT.ToString("yyyyMMddHHmmss");


                    crSql = "SELECT A_ID FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";

                    // A_ID from YYINTM0105 becomes the HotelCode attribute of every document's
                    // Inventories element in this run.
                    strHotelCode = objDb.wsGetVal(crSql);

                    crSql = "SELECT ISNULL(OB_APPL_IND,0) AS OB_APPL_IND  FROM FO_CONTROL WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "'";
                    strObApplInd = objDb.wsGetVal(crSql).Trim();



                    //Getting mapped room types
                    crSql = "SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND A_IND IS NULL AND ROOM_TY_ID IN("
                        + "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1)";

                    objDtGMT = new DataTable();
                    // Room types that are active in FO_ROOM_TYPE (A_IND IS NULL) and mapped in
                    // YYINTM0107 with A_IND=1. Each row below produces a separate document, post
                    // and set of status updates, so an unmapped room type is not sent or flagged
                    // by this method.
                    objDtGMT = objDb.wsGetRows(crSql);



                    //Assigning records to update data
                    for (int i = 0; i < objDtGMT.Rows.Count; i++)
                    {
                        // strRoomType keys the per-day queries, the staged rows and the A_IND
                        // updates of this iteration. blnUpdateXml is not reset between room types,
                        // so once any day has been built, the post block runs for every later room
                        // type as well.
                        strRoomType = objDtGMT.Rows[i]["ROOM_TY_ID"].ToString().Trim();

                        objXmlDoc = new XmlDocument();
                        // On a new, empty XmlDocument, ChildNodes[0] is null, and InsertBefore
                        // with a null reference node appends. The declaration therefore ends up as
                        // the first node, before the root is added.
                        objXmlDoc.InsertBefore(objXmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), objXmlDoc.ChildNodes[0]);

                        // The root, its header attributes and the Inventories element below are
                        // rebuilt for every room type, so each post carries a single room type.
                        XmlElement objxmlOTA = objXmlDoc.CreateElement("OTA_HotelInvCountNotifRQ");
                        objxmlOTA.SetAttribute("EchoToken", strEchoTokenInv.Trim());
                        // The xmlns:b declaration is set as an ordinary attribute, so it appears
                        // verbatim on the root, and no element built here uses the b prefix.
                        objxmlOTA.SetAttribute("xmlns:b", "rtav.fidelio.3.0");
                        // The TimeStamp is built from the local clock with zero-padded parts. For
                        // example, 9:05:07 is written as 09:05:07.
                        crTimeSpan = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                        objxmlOTA.SetAttribute("TimeStamp", crTimeSpan);
                        // SequenceNmbr and Version are fixed literals, the same in every message
                        // and not tied to the EchoToken.
                        objxmlOTA.SetAttribute("SequenceNmbr", "43786");
                        objxmlOTA.SetAttribute("Version", "1.002");

                        objXmlDoc.AppendChild(objxmlOTA);

                        // Without a login id, the document keeps only its root: no Inventories
                        // element, no days and nothing staged. The post for this room type then
                        // happens only if blnUpdateXml was already set by an earlier room type.
                        if (crCrsId.Trim() != "")
                        {
                            crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND PARTY_TY_ID='C' AND TRV_AGENT_NM LIKE'" + fnSqlStr(crCrsId) + "%'";
                            string crGDSProUserId = Convert.ToString(objDb.wsGetVal(crSql));

                            // Inventories holds one Inventory child per built day and carries the
                            // HotelCode read from YYINTM0105.
                            System.Xml.XmlElement objXmlInventories = objXmlDoc.CreateElement("Inventories");
                            objXmlInventories.SetAttribute("HotelCode", strHotelCode.Trim());

                            objxmlOTA.AppendChild(objXmlInventories);


                            // Re-reads the current room type with the same active and mapped
                            // filters. Each returned row repeats the whole day range. ROOM_TY_ID
                            // from that row filters the FO_ROOM_POS count.
                            crSql = "SELECT ROOM_TY_ID,ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND A_IND IS NULL AND ROOM_TY_ID='" + fnSqlStr(objDtGMT.Rows[i]["ROOM_TY_ID"].ToString().Trim()) + "'"
                                + "AND ROOM_TY_ID IN("
                                + "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1)";
                            DataTable objDt = new DataTable();
                            objDt = objDb.wsGetRows(crSql);
                            if (objDt != null && objDt.Rows.Count != 0)
                            {
                                DateTime objSysDateTime;
                                string strSysDateTime;
                                string[] strsysarry;
                                int intSysMonth;
                                int intSysDate;
                                int intSysYear;
                                int intRevpathdate;
                                DateTime dtEndDate;

                                for (int k = 0; k < objDt.Rows.Count; k++)
                                {
                                    // The day walk restarts at the local clock for each row. The
                                    // wFormatDate text is split on '/', so it must have three
                                    // slash-separated parts or the indexing below throws.
                                    objSysDateTime = System.DateTime.Now;
                                    strSysDateTime = csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat, false);
                                    strsysarry = strSysDateTime.Split('/');
                                    intSysMonth = Convert.ToInt32(strsysarry[0]);
                                    intSysDate = Convert.ToInt32(strsysarry[1]);
                                    intSysYear = Convert.ToInt32(strsysarry[2]);
                                    intRevpathdate = crRevPath;
                                    dtEndDate = objSysDateTime.AddDays(intRevpathdate);
                                    strFromLog = "";
                                    strToLog = "";

                                    // Covers RES_MAX days, today included: with RES_MAX 3 the days
                                    // are today, today+1 and today+2. On the last day j equals
                                    // intRevpathdate, which triggers the final batch sends. A
                                    // RES_MAX of 0 or less builds nothing for the room type.
                                    for (int j = 1; j <= intRevpathdate; j++)
                                    {
                                        strSysDateTime = csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat, false);
                                        strsysarry = strSysDateTime.Split('/');
                                        string strCurrentDate = strsysarry[0];
                                        string strCurrentMonth = strsysarry[1];
                                        string strCurrentYear = strsysarry[2];
                                        string strYear = strCurrentYear.Substring(2, 2) + strCurrentDate + strCurrentMonth;

                                        if (strCurrentDate.Length == 1)
                                            strCurrentDate = "0" + strCurrentDate;

                                        if (strCurrentMonth.Length == 1)
                                            strCurrentMonth = "0" + strCurrentMonth;


                                        // Each day becomes its own Inventory element. It holds a
                                        // StatusApplicationControl child for the date and room
                                        // code, then an InvCounts child for the count.
                                        XmlElement objxmlUnitCalendar = objXmlDoc.CreateElement("Inventory");
                                        objXmlInventories.AppendChild(objxmlUnitCalendar);


                                        XmlElement objxmlDates = objXmlDoc.CreateElement("StatusApplicationControl");
                                        // Start and End are built from the third, first and second
                                        // parts of the wFormatDate text, each padded to two
                                        // digits: parts "3", "7" and "YYYY" give "YYYY-03-07".
                                        // Start equals End, so each Inventory covers one day.
                                        objxmlDates.SetAttribute("Start", strCurrentYear + "-" + strCurrentDate + "-" + strCurrentMonth);
                                        objxmlDates.SetAttribute("End", strCurrentYear + "-" + strCurrentDate + "-" + strCurrentMonth);

                                        // The InvTypeCode is the A_ID mapped to this room type in
                                        // YYINTM0107. It does not depend on the day, so every
                                        // Inventory of the room type carries the same code.
                                        crSql = "SELECT ISNULL(A_ID,'') AS A_ID FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND  INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND RM_TY='" + fnSqlStr(strRoomType) + "' AND A_IND=1";

                                        string strRevtypeCode = objDb.wsGetVal(crSql).Trim();
                                        objxmlDates.SetAttribute("InvTypeCode", strRevtypeCode.Trim());
                                        objxmlUnitCalendar.AppendChild(objxmlDates);

                                        XmlElement objXmlInvCounts = objXmlDoc.CreateElement("InvCounts");
                                        objxmlUnitCalendar.AppendChild(objXmlInvCounts);

                                        objDr = new DataTable();

                                        crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND A_IND IS NULL AND ROOM_TY_ID='" + fnSqlStr(strRoomType) + "'";
                                        // TOT_ROOMS for the room type is read again each day, and
                                        // ISNULL makes a NULL capacity count as 0.
                                        int intFullRooms = objDb.wsGetInt(crSql);

                                        crSql = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS  WHERE COMPANY_ID = '" + fnSqlStr(crCompId.Trim())
                                            + "' AND  STATUS_DT  >= '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND STATUS_DT  <= '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat)
                                            + "' AND  STATUS_IND IN ('A', 'M','B','R') AND IN_OUT_IND IN (' ', 'I')  AND (W_IND <> 1 OR W_IND IS NULL)  And ROOM_TY_ID='" + fnSqlStr(objDt.Rows[k]["ROOM_TY_ID"].ToString().Trim())
                                            + "' GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                                        // Sums FO_ROOM_POS rooms for this single day, because the
                                        // STATUS_DT range starts and ends on the same date. Rows
                                        // count only with STATUS_IND A, M, B or R, IN_OUT_IND
                                        // blank or I, and W_IND not 1.
                                        int intPosRooms = objDb.wsGetInt(crSql);

                                        // Convert.ToInt16 throws OverflowException for a capacity
                                        // above 32767, which ends the whole run through the outer
                                        // catch.
                                        int intTotRooms = Convert.ToInt16(intFullRooms);
                                        // Available rooms are capacity minus positioned rooms,
                                        // floored at zero before they are written. 20 and 5 give
                                        // 15, while 20 and 23 give -3, which is sent and staged as
                                        // 0.
                                        int intAvailRooms = intTotRooms - intPosRooms;

                                        XmlElement objXmlStatusCounts = objXmlDoc.CreateElement("InvCount");
                                        objXmlStatusCounts.SetAttribute("CountType", "4");
                                        if (intAvailRooms < 0) intAvailRooms = 0;
                                        objXmlStatusCounts.SetAttribute("Count", Convert.ToString(intAvailRooms));
                                        objXmlInvCounts.AppendChild(objXmlStatusCounts);

                                        // With STP_LOG_FULL_INV set and snapshot rows present, the
                                        // day still goes into the XML, but nothing is staged for
                                        // YYINTT0102 or YYINTT0103.
                                        if (intStopLogFullInv == 0)
                                        {
                                            if (objDr.Rows.Count == 0)
                                            {
                                                // One snapshot row per day, holding company, hotel,
                                                // channel, room type, TRN_DT, balance and audit
                                                // columns. Keys starting with # carry SQL text (the
                                                // server time expression and NULL) rather than data
                                                // values; how they are written out is up to
                                                // Insert_DataBulk.
                                                cntPool++;

                                                htabPool = new Hashtable();
                                                htabPool.Add("COMPANY_ID", crCompId.Trim());
                                                htabPool.Add("INT_HOTEL_ID", crHotelCode);
                                                htabPool.Add("CM_ID", crGDSCode);
                                                htabPool.Add("ROOM_TY", strRoomType);
                                                htabPool.Add("TRN_DT", csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat));
                                                htabPool.Add("BAL_RM", intAvailRooms.ToString());
                                                htabPool.Add("C_BY", crGDSCode);
                                                htabPool.Add("#C_DT", crInvDtSqlStr);
                                                htabPool.Add("U_BY", crGDSCode);
                                                htabPool.Add("#U_DT", crInvDtSqlStr);
                                                htabPool.Add("#A_IND", "NULL");
                                                strReqInsertVal = clsCommonData.Insert_DataBulk("YYINTT0102", htabPool, strReqInsertVal);

                                                // Staged rows are sent when 100 are waiting or the
                                                // room type's last day is reached. With RES_MAX 250,
                                                // sends happen after days 100, 200 and 250 (the last
                                                // with 50 rows). cntPool ends each range at zero, so
                                                // a batch never mixes room types.
                                                if (cntPool == 100 || j == intRevpathdate)
                                                {
                                                    strUpdateVals = "";
                                                    // The staged text plus a trailing ';' goes to the
                                                    // server in one wsInsert call. The text and the
                                                    // counter are then cleared for the next batch.
                                                    strUpdateVals = strReqInsertVal + ";";

                                                    if (strUpdateVals != "")
                                                    {
                                                        objDb.wsInsert(strUpdateVals);
                                                    }
                                                    cntPool = 0;
                                                    strReqInsertVal = "";
                                                }


                                                //Get max seq from log table
                                                try
                                                {
                                                    strTempLogDate = "";
                                                    // Log rows are written only when YYINTT0103 was
                                                    // found. Failures anywhere in this block are
                                                    // swallowed, so the snapshot batch sent above is not
                                                    // affected by them.
                                                    if (intChk > 0)
                                                    {
                                                        crSql = "SELECT " + crInvDtSqlStr;
                                                        // Each logged day reselects the server time, so
                                                        // LOG_DT values can differ from day to day within
                                                        // one run.
                                                        strTempLogDate = objDb.wsGetVal(crSql);

                                                        crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' "
                                                                + " AND ROOM_TY='" + fnSqlStr(strRoomType) + "' AND TRN_DT= '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "'";
                                                        // S_NO continues the sequence for this company,
                                                        // hotel, channel, room type and TRN_DT. With an
                                                        // existing maximum of 4 the new row gets 5; with no
                                                        // rows, ISNULL gives 0 and the row gets 1.
                                                        int intSeqNo = objDb.wsGetInt(crSql);
                                                        intSeqNo = intSeqNo + 1;

                                                        // strFromLog is set on day 1 and strToLog on every
                                                        // later day. After the loop they hold the first and
                                                        // last log times of the range. With RES_MAX 1,
                                                        // strToLog stays empty.
                                                        if (j == 1)
                                                            strFromLog = strTempLogDate;
                                                        else
                                                            strToLog = strTempLogDate;

                                                        cntFull++;

                                                        htabFull = new Hashtable();
                                                        htabFull.Add("COMPANY_ID", crCompId.Trim());
                                                        htabFull.Add("INT_HOTEL_ID", crHotelCode);
                                                        htabFull.Add("CM_ID", crGDSCode);
                                                        htabFull.Add("ROOM_TY", strRoomType);
                                                        htabFull.Add("TRN_DT", csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat));
                                                        htabFull.Add("LOG_DT", strTempLogDate);
                                                        htabFull.Add("S_NO", intSeqNo);
                                                        htabFull.Add("BAL_RM", intAvailRooms.ToString());
                                                        htabFull.Add("C_BY", crGDSCode);
                                                        htabFull.Add("#C_DT", crInvDtSqlStr);
                                                        htabFull.Add("U_BY", crGDSCode);
                                                        htabFull.Add("#U_DT", crInvDtSqlStr);
                                                        htabFull.Add("#A_IND", "NULL");
                                                        strInVal = clsCommonData.Insert_DataBulk("YYINTT0103", htabFull, strInVal);

                                                        // The log batch follows the same 100-row or last-day
                                                        // rule as the snapshot batch, with its own counter
                                                        // and text.
                                                        if (cntFull == 100 || j == intRevpathdate)
                                                        {
                                                            strUpdateLogVals = "";
                                                            strUpdateLogVals = strInVal + ";";
                                                            if (strUpdateLogVals != "")
                                                            {
                                                                objDb.wsInsert(strUpdateLogVals);
                                                            }
                                                            cntFull = 0;
                                                            strInVal = "";
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                { }

                                            }
                                        }
                                        // Set for each built day whether or not rows were staged,
                                        // so the post depends only on days having been produced.
                                        blnUpdateXml = true;

                                        // Moves to the next calendar day; AddDays carries across
                                        // month and year ends.
                                        objSysDateTime = objSysDateTime.AddDays(1);
                                    }
                                }

                            }
                        }

                        // The root element is always present, so reaching this point with
                        // blnUpdateXml set leads to the post block.
                        if (blnUpdateXml)
                        {
                            if (objXmlDoc != null && objXmlDoc.InnerXml.ToString() != "")
                            {
                                clsGDSInterSTH objGdsInterface = new clsGDSInterSTH();
                                objGdsInterface.crConString = crConString;
                                // The endpoint comes from clsGDSInterSTH.crSelectPostURL with the
                                // literal "RI". An empty URL skips the HTTP call but not the
                                // logging and status handling below.
                                string strPostURL = objGdsInterface.crSelectPostURL(crCompId.Trim(), crGDSCode.Trim(), crHotelCode, "RI");

                                crInvDtSqlStr = objGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.SYS_GMT, strTimestampInv, ref crRmRackStatus);
                                crSql = "SELECT " + crInvDtSqlStr;
                                string strLogDt = objDb.wsGetVal(crSql);

                                // The log name is reduced to digits: '/' is dropped, spaces and
                                // colons become dots, and the dots are removed before use. Text
                                // shaped "MM/DD/YYYY hh:mm:ss" therefore becomes "MMDDYYYYhhmmss".
                                strLogDt = strLogDt.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                string strHttpResponse = string.Empty;

                                try
                                {
                                    #region "TRY OPERATION"
                                    try
                                    {
                                        // The outgoing request is logged before posting, as the
                                        // UTF-8 bytes of OuterXml named "RI_" plus those digits,
                                        // with type "IQ". A logging failure is swallowed so it
                                        // cannot block the post.
                                        byte[] bytData = System.Text.Encoding.UTF8.GetBytes(objXmlDoc.OuterXml);
                                        string strFile = "\\XmlFiles\\" + "InventoryXml" + "\\" + crHotelCode + "_" + "INV" + "_" + strMonth;
                                        strLogDt = strLogDt.Replace(".", "");
                                        objComData.fnCreateDBLog("RI_" + strLogDt, bytData, crCompId, crGDSCode, crConString, 0, strFile, "IQ");
                                    }
                                    catch (Exception ex)
                                    { }

                                    // wHttpPost returns the response text, and the status code is
                                    // read later from wHttpRespCode on the same objComData. Both
                                    // must therefore go through this one instance.
                                    if (strPostURL != "")
                                        strHttpResponse = objComData.wHttpPost(strPostURL, objXmlDoc.OuterXml.ToString());
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    #region "CATCH THE EXCEPTION IF HITTING SERVICE IS FAILURE"
                                    // A failed post is recorded through ClsDataBaseLog with the
                                    // exception message. strHttpResponse stays empty, so no
                                    // response is parsed and ds gets no tables.
                                    try
                                    {
                                        CommonFunction.ClsDataBaseLog objDbLog = new CommonFunction.ClsDataBaseLog();
                                        objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                    }
                                    catch (Exception exCmon) { }
                                    #endregion
                                }

                                XmlDocument objXmlDocOutbound;
                                objXmlDocOutbound = new XmlDocument();

                                // The first test rejects empty text and the cast test rejects
                                // null, since a null string compares unequal to "".
                                if (strHttpResponse != "" && (strHttpResponse as object) != null)
                                {
                                    #region "LOAD THE RESPONSE IN XML DOCUMENT"
                                    try
                                    {
                                        // Text that is not well-formed XML throws here and is
                                        // recorded through ClsDataBaseLog in the outer catch
                                        // rather than stopping the run.
                                        objXmlDocOutbound.LoadXml(strHttpResponse);
                                        try
                                        {
                                            crInvDtSqlStr = objGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.SYS_GMT, strTimestampInv, ref crRmRackStatus);
                                            crSql = "SELECT " + crInvDtSqlStr;
                                            string strLogDt1 = objDb.wsGetVal(crSql);
                                            strLogDt1 = strLogDt1.Replace("/", "").Replace(" ", ".").Replace(":", ".");


                                            byte[] bytData1 = System.Text.Encoding.UTF8.GetBytes(strHttpResponse);

                                            string strFile1 = "\\XmlFiles\\" + "InventoryXml" + "\\" + crHotelCode + "_" + "INV" + "_" + strMonth;
                                            strLogDt1 = strLogDt1.Replace(".", "");
                                            crSql = "SELECT " + crInvDtSqlStr;
                                            string strLogDtOut = objDb.wsGetVal(crSql);

                                            // The response is logged like the request but with
                                            // type "IS", passing a separately selected server time
                                            // and the open objDb.
                                            objComData.fnCreateDBLog("RI_" + strLogDt1, bytData1, crCompId, crGDSCode, crConString, 0, strFile1, "IS", strLogDtOut, objDb);
                                        }
                                        catch (Exception ex)
                                        { }
                                    }
                                    catch (Exception ex)
                                    {
                                        try
                                        {
                                            CommonFunction.ClsDataBaseLog objDbLog = new CommonFunction.ClsDataBaseLog();
                                            objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                        }
                                        catch (Exception exCmon) { }
                                    }
                                    #endregion
                                }

                                // The request itself is read back into a DataSet. Its
                                // StatusApplicationControl table has one row per Inventory day
                                // built into this document, and that row count decides whether the
                                // A_IND updates run.
                                System.IO.StringReader objXmlRd = new System.IO.StringReader(objXmlDoc.InnerXml.ToString());
                                DataSet objDSReserv = new System.Data.DataSet();

                                objDSReserv.ReadXml(objXmlRd);
                                DataTable dt = objDSReserv.Tables["StatusApplicationControl"];

                                //FOR OUT BOUND
                                DataSet ds = new DataSet();
                                // The response is turned into tables only when it was loaded.
                                // Otherwise ds has no tables, and under a 200 status the snapshot
                                // is then left unflagged.
                                if (objXmlDocOutbound != null && objXmlDocOutbound.InnerXml.ToString() != "")
                                {
                                    System.IO.StringReader objXmlRdOut = new System.IO.StringReader(objXmlDocOutbound.InnerXml.ToString());

                                    ds.ReadXml(objXmlRdOut);
                                }

                                // On HTTP 200 with a parsed response, rows are flagged only when
                                // the response's first table is empty or has no Success column; a
                                // response with Success leaves the snapshot untouched. Any other
                                // status flags the rows without looking at the response.
                                if (objComData.wHttpRespCode == "200")
                                {
                                    #region "AFTER RECEVING RESPONSE ACCORDING TO RETURN STATUS UPDATE THE INV_ROOM_STAUS"

                                    try
                                    {
                                        if (ds.Tables.Count > 0)
                                        {
                                            // Negated test: the update runs when the first table
                                            // has no rows or lacks a Success column. A Success
                                            // column in a non-empty first table is taken as
                                            // acceptance.
                                            if (!(ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("Success")))
                                            {
                                                if (intStopLogFullInv == 0)
                                                {
                                                    if (dt.Rows.Count != 0 && dt != null)
                                                    {
                                                        // Sets A_IND=1 on every YYINTT0102 row of this room
                                                        // type, across all dates. crInvTCPartial treats
                                                        // A_IND=1 as a reason to resend a date, so these
                                                        // dates go out again on its next run if they are on
                                                        // or after its start date.
                                                        crSql = " UPDATE YYINTT0102 SET A_IND=1 WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND ROOM_TY='" + fnSqlStr(strRoomType) + "'";
                                                        objDb.wsInsert(crSql);

                                                        try
                                                        {
                                                            if (blnCheckInvLog)
                                                            {
                                                                foreach (clsInvDetailsLog objInvDetails in objlstlog)
                                                                {
                                                                    objGdsInterface.crUpdateInvLatDetails(objInvDetails.CompanyId, objInvDetails.HotelCode, objInvDetails.TrnDate, 1, objInvDetails.ChmgrId, objInvDetails.SNo, objInvDetails.LogDate);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        { }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        try
                                        {
                                            CommonFunction.ClsDataBaseLog objDbLog = new CommonFunction.ClsDataBaseLog();
                                            objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                        }
                                        catch (Exception exCmon) { }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // Without a 200, the snapshot rows are flagged as above. The
                                    // room type's YYINTT0103 log rows between strFromLog and
                                    // strToLog also get A_IND=1.
                                    if (intStopLogFullInv == 0)
                                    {
                                        if (dt.Rows.Count != 0 && dt != null)
                                        {
                                            crSql = " UPDATE YYINTT0102 SET A_IND=1 ";
                                            crSql = crSql + " WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND ROOM_TY='" + fnSqlStr(strRoomType) + "'";
                                            objDb.wsInsert(crSql);
                                        }

                                        try
                                        {
                                            if (blnCheckInvLog)
                                            {
                                                // The LOG_DT bounds are server times captured during
                                                // this room type's day loop, compared as quoted
                                                // text.
                                                crSql = " UPDATE YYINTT0103 SET A_IND=1 ";
                                                crSql = crSql + " WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND ROOM_TY= '" + fnSqlStr(strRoomType)
                                                    + "'  AND LOG_DT >='" + strFromLog + "' AND LOG_DT <='" + strToLog + "'";
                                                objDb.wsInsert(crSql);
                                            }
                                        }
                                        catch (Exception ex)
                                        { }
                                    }
                                }
                            }

                            #region UPDATE YYINTM0105,YYINTT0100,YYINTT0101,YYINTT0103
                            try
                            {
                                // strTimestamp is split on spaces: the first part goes to
                                // LAST_INV_DT and the whole text to LAST_INV_DT_PARTIAL, which
                                // crInvTCPartial uses as its start. This runs inside the room-type
                                // loop whenever the post block ran, whether or not the post
                                // succeeded, so the same values are written once per posted room
                                // type.
                                string[] strOffsetArry = strTimestamp.Split(' ');

                                crSql = "UPDATE YYINTM0105 SET LAST_INV_DT='" + strOffsetArry[0] + "', LAST_INV_DT_PARTIAL='" + strTimestamp + "' WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";
                                objDb.wsInsert(crSql);

                                string strPastDate = "";
                                // YYINTT0100 and YYINTT0101 rows with LOG_DT on or before the
                                // server date minus 60 days are deleted, but only when YYINTT0100
                                // exists. CONVERT style 111 gives yyyy/mm/dd text for that cutoff.
                                crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0100'";
                                int intTblChk = objDb.wsGetInt(crSql);
                                if (intTblChk > 0)
                                {
                                    crSql = "SELECT CONVERT(VARCHAR,GETDATE()-60,111) AS PASTDATE";
                                    strPastDate = objDb.wsGetVal(crSql).ToString().Trim();

                                    crSql = "DELETE FROM YYINTT0100 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND LOG_DT <='" + strPastDate + "'";
                                    objDb.wsInsert(crSql);

                                    crSql = "DELETE FROM YYINTT0101 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND LOG_DT <='" + strPastDate + "'";
                                    objDb.wsInsert(crSql);
                                }

                                if (intStopLogFullInv == 0)
                                {
                                    try
                                    {
                                        // YYINTT0103 uses the same 60-day cutoff. The cutoff is
                                        // only computed when YYINTT0100 exists; otherwise
                                        // strPastDate is still empty here.
                                        crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                        intTblChk = objDb.wsGetInt(crSql);
                                        if (intTblChk > 0)
                                        {
                                            crSql = "DELETE FROM YYINTT0103 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND LOG_DT <='" + strPastDate + "'";
                                            objDb.wsInsert(crSql);
                                        }
                                    }
                                    catch (Exception ex)
                                    { }
                                }
                            }
                            catch (Exception ex)
                            { }
                            #endregion
                        }
                    }
                }
                else
                {
                    strRetMsg = "Inventory not applicable";
                }
                // The normal path closes the connection here; the catch below closes it on
                // failure.
                objDb.wsCloseConnection();
            }
            catch (Exception ex)
            {
                // Any failure inside the run, including a malformed date or a numeric overflow,
                // lands here. The connection is closed and a new Exception carrying only the
                // message is thrown, so the original type and stack trace do not reach the caller.
                objDb.wsCloseConnection();
                clsGDSInterTC objGdsErr = new clsGDSInterTC();
                objGdsErr.crConString = crConString;

                throw new Exception(ex.Message.ToString());
            }

            // Empty on a completed run. Callers can tell the gate case only by the "Inventory not
            // applicable" text.
            return strRetMsg;
        }

        /// <summary>
        /// Sends only changed inventory since LAST_INV_DT_PARTIAL for one company, channel and
        /// hotel, in a single document for all room types. Dates come from
        /// clsCommonData.fnGetPartialInventoryData. Each is compared with YYINTT0102, and new,
        /// changed or A_IND=1 dates are added, upserted into the snapshot and logged in YYINTT0103.
        /// Returns "" after a post, "Records not available" when no date qualified, and "Inventory
        /// not applicable" when fnCheckAvailInv is not 1.
        /// </summary>
        public string crInvTCPartial(string crCompId, string crGDSCode, string crHotelCode)
        {
            string strHotelCode = string.Empty;
            string crCrsId = string.Empty;
            int crRevPath = 0;
            string strObApplInd = "";
            // One document for the whole run. Every qualifying date of every room type is appended
            // to the same Inventories element, so there is a single post.
            System.Xml.XmlDocument objXmlDoc = new System.Xml.XmlDocument();
            bool blnUpdateXml = false;
            string strMonth = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
            string crXmlFileDir = AppDomain.CurrentDomain.BaseDirectory + "XmlFiles\\" + "InventoryXml" + "\\" + crHotelCode + "_" + "Inv" + "_" + strMonth;
            string strRetMsg = "";
            bool blnCheckInvLog = false;
            // Collects one entry per YYINTT0103 row written in this run, so those log rows can be
            // reported with flag 0 or 1 through crUpdateInvLatDetails after the post.
            List<clsInvDetailsLog> objlstlog = new List<clsInvDetailsLog>();
            clsInvDetailsLog objInvDetails = null;

            try
            {
                clsCommonData objComData = new clsCommonData();

                CommonFunction.GreenwichMeanTime objGMT = new CommonFunction.GreenwichMeanTime();
                string strTimestampInv = objGMT.fnGetGMTTime(crCompId, crConString, "1");
                objDb.wsOpenConnection(crConString);
                // Same gate as the full run: any value other than 1 returns "Inventory not
                // applicable" without building anything.
                int iXMLPosting = objComData.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb);
                if (iXMLPosting == 1)
                {
                    objDb.wsOpenConnection(crConString);
                    DataTable objDtGMT = new DataTable();
                    //Get login user and reservation max day
                    crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX,ISNULL(STP_LOG_FULL_INV,0) AS STOPLOG_FULLINV FROM YYINTM0101 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1";
                    objDtGMT = objDb.wsGetRows(crSql);
                    // With no active YYINTM0101 row, crCrsId stays empty. That skips the whole
                    // change scan, and the method returns "Records not available".
                    if (objDtGMT.Rows.Count != 0)
                    {
                        crCrsId = objDtGMT.Rows[0]["L_UID"].ToString().Trim();
                        crRevPath = Convert.ToInt32(objDtGMT.Rows[0]["RES_MAX"]);
                    }

                    crSql = "SELECT A_ID FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";
                    strHotelCode = objDb.wsGetVal(crSql);


                    crSql = "SELECT ISNULL(OB_APPL_IND,0) AS OB_APPL_IND  FROM FO_CONTROL WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "'";
                    strObApplInd = objDb.wsGetVal(crSql).Trim();

                    #region "RETRIEVING OPTIMIZED LOGIC FOR FETCHING AND POSTING THE INVENTORY"

                    string crRmRackStatus = "";
                    string crInvDtSqlStr = objGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.SYS_GMT, strTimestampInv, ref crRmRackStatus);
                    crSql = "SELECT " + crInvDtSqlStr + " AS CURDT";
                    // Same server time and EchoToken derivation as the full run. Here strTimestamp
                    // becomes the next LAST_INV_DT_PARTIAL only after an HTTP 200.
                    string strTimestamp = objDb.wsGetVal(crSql);

                    DateTime objTimestampGMT = Convert.ToDateTime(strTimestamp);
                    crTimeSpan = objTimestampGMT.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    string strEchoToken = objTimestampGMT.ToString("yyyyMMddHHmmss");

                    objDb.wsCloseConnection();

                    //Creating XML header

                    objXmlDoc.InsertBefore(objXmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), objXmlDoc.ChildNodes[0]);


                    System.Xml.XmlElement objxmlOTA = objXmlDoc.CreateElement("OTA_HotelInvCountNotifRQ");
                    objxmlOTA.SetAttribute("EchoToken", strEchoToken.Trim());
                    objxmlOTA.SetAttribute("xmlns:b", "rtav.fidelio.3.0");
                    crTimeSpan = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                    objxmlOTA.SetAttribute("TimeStamp", crTimeSpan);
                    objxmlOTA.SetAttribute("SequenceNmbr", "43786");
                    objxmlOTA.SetAttribute("Version", "1.002");

                    objXmlDoc.AppendChild(objxmlOTA);
                    //Once header created insert values in detail node
                    if (crCrsId.Trim() != "")
                    {
                        crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND PARTY_TY_ID='C' AND TRV_AGENT_NM LIKE'" + fnSqlStr(crCrsId) + "%'";

                        objDb.wsOpenConnection(crConString);

                        string crGDSProUserId = Convert.ToString(objDb.wsGetVal(crSql));

                        objDb.wsCloseConnection();

                        // Inventories collects one Inventory per qualifying date across all room
                        // types and carries the HotelCode from YYINTM0105.
                        System.Xml.XmlElement objXmlInventories = objXmlDoc.CreateElement("Inventories");
                        objXmlInventories.SetAttribute("HotelCode", strHotelCode.Trim());

                        objxmlOTA.AppendChild(objXmlInventories);

                        DateTime dtSysDate = System.DateTime.Now;
                        string strSysDate = csDate.wFormatDate(dtSysDate, csDate.wDateFormat.defFormat, false);
                        string[] strDateArr = strSysDate.Split('/');
                        int intSysMonth = Convert.ToInt32(strDateArr[0]);
                        int intSysDate = Convert.ToInt32(strDateArr[1]);
                        int intSysYear = Convert.ToInt32(strDateArr[2]);

                        int intMaxDay = DateTime.DaysInMonth(intSysYear, intSysMonth);
                        DateTime dtEndDate = dtSysDate.AddDays(intMaxDay - intSysDate);

                        strSysDate = csDate.wFormatDate(dtSysDate, csDate.wDateFormat.defFormat, false);
                        strDateArr = strSysDate.Split('/');
                        string strCurrentDate = strDateArr[0];
                        string strCurrentMonth = strDateArr[1];
                        string strCurrentYear = strDateArr[2];
                        string strYear = strCurrentYear.Substring(2, 2) + strCurrentDate + strCurrentMonth;

                        if (strCurrentDate.Length == 1)
                            strCurrentDate = "0" + strCurrentDate;

                        if (strCurrentMonth.Length == 1)
                            strCurrentMonth = "0" + strCurrentMonth;

                        string strLastInv = "";
                        // Start of the change window: LAST_INV_DT_PARTIAL as yyyy/mm/dd text, or
                        // yesterday by the server clock when it is NULL. It is passed to
                        // fnGetPartialInventoryData, and any returned date earlier than it is not
                        // sent.
                        crSql = "SELECT ISNULL(CONVERT(VARCHAR,LAST_INV_DT_PARTIAL,111),CONVERT(VARCHAR,GETDATE()-1,111)) AS CURRDT FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";
                        strLastInv = objDb.wsGetVal(crSql).Trim();

                        DataTable dtParInv = new DataTable();
                        clsCommonData objDrComon = new clsCommonData();

                        // The returned table must have STATUS_DT, ROOM_TY_ID and ROOMS columns,
                        // which are read by name below. A null or empty result leaves blnUpdateXml
                        // false, so the method returns "Records not available".
                        dtParInv = objDrComon.fnGetPartialInventoryData(crCompId, objDb, crHotelCode, crGDSCode, strLastInv);

                        if (dtParInv != null && dtParInv.Rows.Count > 0)
                        {

                            DataTable dtRestrictPI = new DataTable();

                            dtRestrictPI = dtParInv;


                            if (dtRestrictPI != null && dtRestrictPI.Rows.Count > 0)
                            {
                                string strDate = "", strRmTy = "", strRooms = "";
                                bool blnIsBlank = false;
                                int intIsA_Ind = 0;
                                // Rows are handled in the order returned. Each qualifying row
                                // appends one Inventory element, and its snapshot upsert happens
                                // before the next row is read, so a later row for the same date
                                // and room type is compared against the value just stored.
                                for (int i = 0; i < dtRestrictPI.Rows.Count; i++)
                                {

                                    strDate = dtRestrictPI.Rows[i]["STATUS_DT"].ToString().Trim();
                                    strRmTy = dtRestrictPI.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                                    strRooms = dtRestrictPI.Rows[i]["ROOMS"].ToString().Trim();
                                    // ROOMS goes through Convert.ToInt16, so text that is not a
                                    // whole number within the short range throws and ends the run
                                    // through the catch.
                                    int intPostCnt = Convert.ToInt16(strRooms);
                                    int intRooms = 0;
                                    bool blnNoBalance = false;
                                    // '/' becomes '-', so the same text serves as the XML Start
                                    // and End and as the TRN_DT literal in every query for this
                                    // row.
                                    strDate = strDate.Replace("/", "-");

                                    DataTable dtSearch = new DataTable();

                                    // Looks up the stored balance and A_IND flag for this room
                                    // type and date. ISNULL turns a NULL flag or balance into 0.
                                    crSql = "SELECT ISNULL(BAL_RM,0) AS BAL_RM,ISNULL(A_IND,0) AS A_IND FROM YYINTT0102 WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND ROOM_TY='" + fnSqlStr(strRmTy) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND TRN_DT='" + strDate + "'";
                                    dtSearch = objDb.wsGetRows(crSql);

                                    try
                                    {
                                        // A stored row sets intRooms and intIsA_Ind from it. No
                                        // row, or a value that does not convert, marks the date as
                                        // blank, so it passes the change test.
                                        if (dtSearch.Rows.Count > 0)
                                        {
                                            blnIsBlank = false;
                                            intIsA_Ind = Convert.ToInt16(dtSearch.Rows[0]["A_IND"].ToString());

                                            if (dtSearch.Rows.Count > 0)
                                                intRooms = Convert.ToInt16(dtSearch.Rows[0]["BAL_RM"].ToString());
                                            else
                                                blnNoBalance = true;
                                        }
                                        else
                                            blnIsBlank = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        blnIsBlank = true;
                                    }

                                    // Both branches on OB_APPL_IND contain the same steps, so the
                                    // OB_APPL_IND value does not change the output here.
                                    if (strObApplInd != "1")
                                    {
                                        // Both dates are parsed with Convert.ToDateTime in the
                                        // current culture, so the STATUS_DT text and the
                                        // yyyy/mm/dd start text must be readable by it.
                                        DateTime dtStartDate = Convert.ToDateTime(strDate);
                                        DateTime dtStatusDate = Convert.ToDateTime(strLastInv);

                                        // A date is sent when it is new, its stored balance
                                        // differs, or it is flagged A_IND=1. For example, stored 5
                                        // with A_IND 0 and ROOMS 5 is skipped; ROOMS 4, or the
                                        // same 5 flagged A_IND 1, is sent.
                                        if (intRooms != intPostCnt || blnIsBlank || blnNoBalance || intIsA_Ind == 1)
                                        {
                                            // Dates before the start of the change window are not
                                            // sent, even when their count changed.
                                            if (dtStartDate >= dtStatusDate)
                                            {
                                                XmlElement objxmlUnitCalendar = objXmlDoc.CreateElement("Inventory");
                                                objXmlInventories.AppendChild(objxmlUnitCalendar);


                                                #region "GENERATE INVENTORY VALUES"
                                                XmlElement objxmlDates = objXmlDoc.CreateElement("StatusApplicationControl");
                                                objxmlDates.SetAttribute("Start", strDate);
                                                objxmlDates.SetAttribute("End", strDate);

                                                crSql = "SELECT ISNULL(A_ID,'') AS A_ID FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND  INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND RM_TY='" + fnSqlStr(strRmTy) + "' AND A_IND=1";

                                                // InvTypeCode comes from YYINTM0107 for the row's
                                                // room type and is queried once per sent date.
                                                string strRevtypeCode = objDb.wsGetVal(crSql).Trim();
                                                objxmlDates.SetAttribute("InvTypeCode", strRevtypeCode.Trim());
                                                objxmlUnitCalendar.AppendChild(objxmlDates);

                                                XmlElement objXmlInvCounts = objXmlDoc.CreateElement("InvCounts");
                                                objxmlUnitCalendar.AppendChild(objXmlInvCounts);

                                                blnUpdateXml = true;
                                                // Only the XML count is floored at zero; the
                                                // snapshot keeps the raw ROOMS text. ROOMS -2 is
                                                // sent as 0 but stored as -2, so the next run
                                                // compares -2 with -2 and skips the date.
                                                if (intPostCnt < 0) intPostCnt = 0;
                                                XmlElement objXmlStatusCounts = objXmlDoc.CreateElement("InvCount");
                                                objXmlStatusCounts.SetAttribute("CountType", "4");
                                                objXmlStatusCounts.SetAttribute("Count", Convert.ToString(intPostCnt));
                                                objXmlInvCounts.AppendChild(objXmlStatusCounts);

                                                // New dates are inserted positionally, so the VALUES
                                                // order must match YYINTT0102's column order.
                                                // Existing dates get BAL_RM and U_DT updated, while
                                                // A_IND is left as it was.
                                                if (dtSearch.Rows.Count == 0)
                                                    crSql = " INSERT INTO YYINTT0102 VALUES('" + fnSqlStr(crCompId.Trim()) + "','" + fnSqlStr(crHotelCode.Trim()) + "','" + fnSqlStr(crGDSCode) + "', '"
                                                        + fnSqlStr(strRmTy) + "','" + strDate + "', " + strRooms + ",NULL,'" + fnSqlStr(crGDSCode) + "'," + crInvDtSqlStr + ",'" + fnSqlStr(crGDSCode) + "'," + crInvDtSqlStr + ")";
                                                else
                                                    crSql = " UPDATE YYINTT0102 SET BAL_RM = " + strRooms + ",U_DT=" + crInvDtSqlStr + " WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim())
                                                        + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'  AND ROOM_TY='" + fnSqlStr(strRmTy) + "'  AND TRN_DT= '" + strDate + "'";

                                                objDb.wsInsert(crSql);


                                                try
                                                {
                                                    // YYINTT0103 is checked for each sent date. When
                                                    // present, the log row gets the next S_NO for its
                                                    // room type and date, with the same server time as
                                                    // LOG_DT and again as the last value. Its keys are
                                                    // kept in objlstlog, and blnCheckInvLog records that
                                                    // the table was found. Errors in this block are
                                                    // swallowed.
                                                    crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                                    int intChk = objDb.wsGetInt(crSql);
                                                    string strTempLogDate = "";
                                                    if (intChk > 0)
                                                    {
                                                        blnCheckInvLog = true;
                                                        crSql = "SELECT " + crInvDtSqlStr;
                                                        strTempLogDate = objDb.wsGetVal(crSql);
                                                        objInvDetails = new clsInvDetailsLog();

                                                        crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' "
                                                              + " AND ROOM_TY='" + fnSqlStr(strRmTy) + "' AND TRN_DT= '" + strDate + "'";
                                                        // S_NO is one more than the highest for this room
                                                        // type and date, so the first log row for a date
                                                        // gets 1.
                                                        int intSeqNo = objDb.wsGetInt(crSql);
                                                        intSeqNo = intSeqNo + 1;

                                                        crSql = " INSERT INTO YYINTT0103 VALUES('" + fnSqlStr(crCompId.Trim()) + "','" + fnSqlStr(crHotelCode.Trim()) + "','" + fnSqlStr(crGDSCode) + "', '"
                                                            + fnSqlStr(strRmTy) + "','" + strDate + "','" + strTempLogDate + "'," + intSeqNo + ", " + strRooms + ",NULL,'" + fnSqlStr(crGDSCode) + "'," + crInvDtSqlStr + ",'" + fnSqlStr(crGDSCode) + "','" + strTempLogDate + "')";

                                                        objDb.wsInsert(crSql);

                                                        objInvDetails.ChmgrId = crGDSCode;
                                                        objInvDetails.CompanyId = crCompId;
                                                        objInvDetails.HotelCode = crHotelCode;
                                                        objInvDetails.LogDate = strTempLogDate;
                                                        objInvDetails.RoomTyId = strRmTy;
                                                        objInvDetails.SNo = intSeqNo;
                                                        objInvDetails.TrnDate = strDate;

                                                        // The kept entry carries what crUpdateInvLatDetails
                                                        // needs after the post: company, hotel, date,
                                                        // channel, S_NO and LOG_DT.
                                                        objlstlog.Add(objInvDetails);
                                                    }
                                                }
                                                catch (Exception ex)
                                                { }
                                                #endregion

                                            }
                                        }
                                    }
                                    else
                                    {
                                        DateTime dtStartDate = Convert.ToDateTime(strDate);
                                        DateTime dtStatusDate = Convert.ToDateTime(strLastInv);

                                        if (intRooms != intPostCnt || blnIsBlank || blnNoBalance || intIsA_Ind == 1)
                                        {
                                            if (dtStartDate >= dtStatusDate)
                                            {
                                                XmlElement objxmlUnitCalendar = objXmlDoc.CreateElement("Inventory");
                                                objXmlInventories.AppendChild(objxmlUnitCalendar);


                                                #region "GENERATE INVENTORY VALUES"
                                                XmlElement objxmlDates = objXmlDoc.CreateElement("StatusApplicationControl");
                                                objxmlDates.SetAttribute("Start", strDate);
                                                objxmlDates.SetAttribute("End", strDate);

                                                crSql = "SELECT ISNULL(A_ID,'') AS A_ID FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND  INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND RM_TY='" + fnSqlStr(strRmTy) + "' AND A_IND=1";

                                                string strRevtypeCode = objDb.wsGetVal(crSql).Trim();
                                                objxmlDates.SetAttribute("InvTypeCode", strRevtypeCode.Trim());
                                                objxmlUnitCalendar.AppendChild(objxmlDates);

                                                XmlElement objXmlInvCounts = objXmlDoc.CreateElement("InvCounts");
                                                objxmlUnitCalendar.AppendChild(objXmlInvCounts);

                                                blnUpdateXml = true;
                                                if (intPostCnt < 0) intPostCnt = 0;
                                                XmlElement objXmlStatusCounts = objXmlDoc.CreateElement("InvCount");
                                                objXmlStatusCounts.SetAttribute("CountType", "4");
                                                objXmlStatusCounts.SetAttribute("Count", Convert.ToString(intPostCnt));
                                                objXmlInvCounts.AppendChild(objXmlStatusCounts);

                                                if (dtSearch.Rows.Count == 0)
                                                    crSql = " INSERT INTO YYINTT0102 VALUES('" + fnSqlStr(crCompId.Trim()) + "','" + fnSqlStr(crHotelCode.Trim()) + "','" + fnSqlStr(crGDSCode) + "', '"
                                                        + fnSqlStr(strRmTy) + "','" + strDate + "', " + strRooms + ",NULL,'" + fnSqlStr(crGDSCode) + "'," + crInvDtSqlStr + ",'" + fnSqlStr(crGDSCode) + "'," + crInvDtSqlStr + ")";
                                                else
                                                    crSql = " UPDATE YYINTT0102 SET BAL_RM = " + strRooms + ",U_DT=" + crInvDtSqlStr + " WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim())
                                                        + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'  AND ROOM_TY='" + fnSqlStr(strRmTy) + "'  AND TRN_DT= '" + strDate + "'";

                                                objDb.wsInsert(crSql);


                                                try
                                                {
                                                    crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                                    int intChk = objDb.wsGetInt(crSql);
                                                    string strTempLogDate = "";
                                                    if (intChk > 0)
                                                    {
                                                        blnCheckInvLog = true;
                                                        crSql = "SELECT " + crInvDtSqlStr;
                                                        strTempLogDate = objDb.wsGetVal(crSql);
                                                        objInvDetails = new clsInvDetailsLog();

                                                        crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' "
                                                              + " AND ROOM_TY='" + fnSqlStr(strRmTy) + "' AND TRN_DT= '" + strDate + "'";
                                                        int intSeqNo = objDb.wsGetInt(crSql);
                                                        intSeqNo = intSeqNo + 1;


                                                        crSql = " INSERT INTO YYINTT0103 VALUES('" + fnSqlStr(crCompId.Trim()) + "','" + fnSqlStr(crHotelCode.Trim()) + "','" + fnSqlStr(crGDSCode) + "', '"
                                                            + fnSqlStr(strRmTy) + "','" + strDate + "','" + strTempLogDate + "'," + intSeqNo + ", " + strRooms + ",NULL,'" + fnSqlStr(crGDSCode) + "'," + crInvDtSqlStr + ",'" + fnSqlStr(crGDSCode) + "','" + strTempLogDate + "')";

                                                        objDb.wsInsert(crSql);

                                                        objInvDetails.ChmgrId = crGDSCode;
                                                        objInvDetails.CompanyId = crCompId;
                                                        objInvDetails.HotelCode = crHotelCode;
                                                        objInvDetails.LogDate = strTempLogDate;
                                                        objInvDetails.RoomTyId = strRmTy;
                                                        objInvDetails.SNo = intSeqNo;
                                                        objInvDetails.TrnDate = strDate;

                                                        objlstlog.Add(objInvDetails);
                                                    }
                                                }
                                                catch (Exception ex)
                                                { }
                                                #endregion

                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }
                    #endregion

                    //Once header and body part created post to destination
                    if (blnUpdateXml)
                    {
                        // Reached only when at least one date qualified. The root is always
                        // present, so the post follows.
                        if (objXmlDoc != null && objXmlDoc.InnerXml.ToString() != "")
                        {
                            clsGDSInterSTH objGdsInterface = new clsGDSInterSTH();
                            objGdsInterface.crConString = crConString;
                            // One post for the whole document, using the "RI" URL lookup. An empty
                            // URL skips the HTTP call, but the status branches below still run.
                            string crPostURL = objGdsInterface.crSelectPostURL(crCompId.Trim(), crGDSCode.Trim(), crHotelCode, "RI");

                            crInvDtSqlStr = objGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.SYS_GMT, strTimestampInv, ref crRmRackStatus);
                            crSql = "SELECT " + crInvDtSqlStr;
                            string strLogDt = objDb.wsGetVal(crSql);

                            //REPLACING THE "/" AND BLANK  OF LOG DATE
                            strLogDt = strLogDt.Replace("/", "").Replace(" ", ".").Replace(":", ".");

                            string strHttpResponse = string.Empty;
                            try
                            {
                                #region "TRY OPERATION"
                                try
                                {
                                    byte[] bytData = System.Text.Encoding.UTF8.GetBytes(objXmlDoc.OuterXml);
                                    string strFile = "\\XmlFiles\\" + "InventoryXml" + "\\" + crHotelCode + "_" + "INV" + "_" + strMonth;
                                    strLogDt = strLogDt.Replace(".", "");
                                    // The request is logged as "RI_" plus the digits of the server
                                    // time with type "IQ". A failure here is swallowed before the
                                    // post.
                                    objComData.fnCreateDBLog("RI_" + strLogDt, bytData, crCompId, crGDSCode, crConString, 0, strFile, "IQ");
                                }
                                catch (Exception ex)
                                { }

                                if (crPostURL != "")
                                {
                                    // The response text goes into strHttpResponse, and the status
                                    // is later read from wHttpRespCode on this same objComData.
                                    strHttpResponse = objComData.wHttpPost(crPostURL, objXmlDoc.OuterXml.ToString());
                                }

                                #endregion
                            }
                            catch (Exception ex)
                            {
                                #region "CATCH THE EXCEPTION IF HITTING SERVICE IS FAILURE"
                                try
                                {
                                    CommonFunction.ClsDataBaseLog objDbLog = new CommonFunction.ClsDataBaseLog();
                                    // A failed post is recorded with its message, and
                                    // strHttpResponse stays empty, so no response tables are
                                    // built.
                                    objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                }
                                catch (Exception exCmon) { }
                                #endregion
                            }

                            XmlDocument objXmlDocOutbound;
                            objXmlDocOutbound = new XmlDocument();

                            if (strHttpResponse != "" && (strHttpResponse as object) != null)
                            {
                                #region "LOAD THE RESPONSE IN XML DOCUMENT"
                                try
                                {
                                    // Text that is not well-formed XML throws here and is recorded
                                    // through ClsDataBaseLog in the catch below.
                                    objXmlDocOutbound.LoadXml(strHttpResponse);
                                    try
                                    {
                                        crInvDtSqlStr = objGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.SYS_GMT, strTimestampInv, ref crRmRackStatus);
                                        crSql = "SELECT " + crInvDtSqlStr;
                                        string strLogDt1 = objDb.wsGetVal(crSql);
                                        strLogDt1 = strLogDt1.Replace("/", "").Replace(" ", ".").Replace(":", ".");

                                        byte[] bytData1 = System.Text.Encoding.UTF8.GetBytes(strHttpResponse);

                                        string strFile1 = "\\XmlFiles\\" + "InventoryXml" + "\\" + crHotelCode + "_" + "INV" + "_" + strMonth;
                                        strLogDt1 = strLogDt1.Replace(".", "");
                                        crSql = "SELECT " + crInvDtSqlStr;
                                        string strLogDtOut = objDb.wsGetVal(crSql);

                                        objComData.fnCreateDBLog("RI_" + strLogDt1, bytData1, crCompId, crGDSCode, crConString, 0, strFile1, "IS", strLogDtOut, objDb);
                                    }
                                    catch (Exception ex)
                                    { }
                                }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        CommonFunction.ClsDataBaseLog objDbLog = new CommonFunction.ClsDataBaseLog();
                                        objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);

                                    }
                                    catch (Exception exCmon) { }
                                }
                                #endregion
                            }

                            System.IO.StringReader objXmlRd = new System.IO.StringReader(objXmlDoc.InnerXml.ToString());
                            DataSet objDSReserv = new System.Data.DataSet();

                            // The sent document is read back. Its StatusApplicationControl rows
                            // give the Start dates passed to crUpdateInvLat after the post.
                            objDSReserv.ReadXml(objXmlRd);
                            DataTable dt = objDSReserv.Tables["StatusApplicationControl"];

                            //FOR OUT BOUND
                            DataSet ds = new DataSet();
                            if (objXmlDocOutbound != null && objXmlDocOutbound.InnerXml.ToString() != "")
                            {
                                System.IO.StringReader objXmlRdOut = new System.IO.StringReader(objXmlDocOutbound.InnerXml.ToString());
                                ds.ReadXml(objXmlRdOut);
                            }

                            // Only an HTTP 200 moves LAST_INV_DT_PARTIAL forward to this run's
                            // strTimestamp. Any other status leaves it, so the next run starts
                            // from the same date again.
                            if (objComData.wHttpRespCode == "200")
                            {
                                #region "AFTER RECEVING RESPONSE ACCORDING TO RETURN STATUS UPDATE THE INV_ROOM_STAUS"

                                try
                                {
                                    if (blnUpdateXml)
                                    {
                                        crSql = "UPDATE YYINTM0105 SET LAST_INV_DT_PARTIAL='" + strTimestamp + "' WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";
                                        objDb.wsInsert(crSql);
                                    }
                                    // When the response produced no tables, for example an empty
                                    // response, nothing after the timestamp update runs: no
                                    // crUpdateInvLat or crUpdateInvLatDetails call is made.
                                    if (ds.Tables.Count > 0)
                                    {
                                        // Each sent date is passed to crUpdateInvLat and each log
                                        // row to crUpdateInvLatDetails. The flag value is 0 when
                                        // the response's first table has a Success column
                                        // and 1 otherwise.
                                        if (ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("Success"))
                                        {

                                            // Every Start date of the sent document is reported to
                                            // crUpdateInvLat. When YYINTT0103 was found, every
                                            // entry in objlstlog goes to crUpdateInvLatDetails
                                            // with the same flag.
                                            if (dt.Rows.Count != 0 && dt != null)
                                            {
                                                for (int i = 0; i < dt.Rows.Count; i++)
                                                {
                                                    objGdsInterface.crUpdateInvLat(crCompId, crHotelCode, dt.Rows[i]["Start"].ToString().Trim(), 0, crGDSCode);
                                                }
                                                try
                                                {
                                                    if (blnCheckInvLog)
                                                    {
                                                        foreach (clsInvDetailsLog objInDetailsLog in objlstlog)
                                                        {
                                                            objInvDetails = objInDetailsLog;
                                                            objGdsInterface.crUpdateInvLatDetails(objInvDetails.CompanyId, objInvDetails.HotelCode, objInvDetails.TrnDate, 0, objInvDetails.ChmgrId, objInvDetails.SNo, objInvDetails.LogDate);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                { }
                                            }
                                        }
                                        else
                                        {
                                            if (dt.Rows.Count != 0 && dt != null)
                                            {
                                                for (int i = 0; i < dt.Rows.Count; i++)
                                                {
                                                    objGdsInterface.crUpdateInvLat(crCompId, crHotelCode, dt.Rows[i]["Start"].ToString().Trim(), 1, crGDSCode);
                                                }
                                                try
                                                {
                                                    if (blnCheckInvLog)
                                                    {
                                                        foreach (clsInvDetailsLog objInDetailsLog in objlstlog)
                                                        {
                                                            objInvDetails = objInDetailsLog;
                                                            objGdsInterface.crUpdateInvLatDetails(objInvDetails.CompanyId, objInvDetails.HotelCode, objInvDetails.TrnDate, 1, objInvDetails.ChmgrId, objInvDetails.SNo, objInvDetails.LogDate);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                { }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        CommonFunction.ClsDataBaseLog objDbLog = new CommonFunction.ClsDataBaseLog();
                                        objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                    }
                                    catch (Exception exCmon) { }
                                }
                                #endregion
                            }
                            else
                            {
                                // Any status other than 200 reports every sent date with flag 1.
                                // When YYINTT0103 was found, every logged row is reported with
                                // flag 1 too.
                                if (dt.Rows.Count != 0 && dt != null)
                                {
                                    for (int i = 0; i < dt.Rows.Count; i++)
                                    {
                                        objGdsInterface.crUpdateInvLat(crCompId.Trim(), crHotelCode, dt.Rows[i]["Start"].ToString().Trim(), 1, crGDSCode);
                                    }
                                }
                                try
                                {
                                    if (blnCheckInvLog)
                                    {
                                        foreach (clsInvDetailsLog objInDetailsLog in objlstlog)
                                        {
                                            objInvDetails = objInDetailsLog;
                                            objGdsInterface.crUpdateInvLatDetails(objInvDetails.CompanyId, objInvDetails.HotelCode, objInvDetails.TrnDate, 1, objInvDetails.ChmgrId, objInvDetails.SNo, objInvDetails.LogDate);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                { }
                            }
                        }
                    }
                    else
                    {
                        // Nothing qualified: no post is made, the snapshot is unchanged and
                        // LAST_INV_DT_PARTIAL keeps its value.
                        strRetMsg = "Records not available";
                    }
                }
                else
                {
                    strRetMsg = "Inventory not applicable";
                }
            }
            catch (Exception ex)
            {
                clsGDSInterTC objGdsErr = new clsGDSInterTC();
                objGdsErr.crConString = crConString;

                // Failures are rethrown with only the message, as in crInvTCFull.
                throw new Exception(ex.Message.ToString());
            }
            return strRetMsg;
        }
        /// <summary>
        /// Create XML for inventory push
        /// </summary>
        /// <param name="crCompId">Company id</param>
        /// <param name="crGDSCode">CRS login id</param>
        /// <param name="crLocId">Outlet id</param>
        /// <param name="crRmTy">Room type</param>
        /// <param name="crTokenNo">Token No</param>
        /// <returns></returns>
        public XmlDocument crSelectInventory_1(string crCompId, string crGDSCode, string crLocId, string crRmTy, string crTokenNo, int temp)
        {
            string strHotelCode = string.Empty;
            string crCrsId = string.Empty;
            int crRevPath = 0;
            DataTable objDtGMT;
            System.Xml.XmlDocument objXmlDoc;
            System.Xml.XmlElement objXmlElement;
            string crGDSProUserId;
            System.Xml.XmlElement objXmlInventories;
            DataTable objDr;
            DateTime objSysDateTime;
            string strSysDateTime;
            string[] strsysarry;
            int intSysMonth;
            int intSysDate;
            int intSysYear;
            int intRevpathdate = 0;
            DateTime dtEndDate;
            DataTable objDr_Date;
            int intAvail = 0;
            clsGDSInterTC objGdsErr;

            try
            {
                //Get CRS user Id and reservation max day
                crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX  FROM CR_GDS WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND A_IND=1";
                objDb.wsOpenConnection(crConString);
                objDtGMT = objDb.wsGetRows(crSql);
                if (objDtGMT.Rows.Count != 0)
                {
                    crCrsId = objDtGMT.Rows[0]["L_UID"].ToString().Trim();
                    crRevPath = Convert.ToInt32(objDtGMT.Rows[0]["RES_MAX"]);
                }

                //Get property code
                crSql = "SELECT A_ID FROM CR_GDS_PR WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND A_IND=1";
                // A_ID from CR_GDS_PR for the outlet becomes the HotelCode attribute.
                strHotelCode = objDb.wsGetVal(crSql);
                objDb.wsCloseConnection();


                //Creating XML header
                objXmlDoc = new System.Xml.XmlDocument();
                objXmlDoc.InsertBefore(objXmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), objXmlDoc.ChildNodes[0]);


                objXmlElement = objXmlDoc.CreateElement("OTA_HotelInvCountNotifRQ");
                objXmlElement.SetAttribute("EchoToken", crTokenNo.Trim());
                objXmlElement.SetAttribute("xmlns:b", "rtav.fidelio.3.0");
                crTimeSpan = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                objXmlElement.SetAttribute("TimeStamp", crTimeSpan);
                objXmlElement.SetAttribute("SequenceNmbr", "43786");
                objXmlElement.SetAttribute("Version", "1.002");

                objXmlDoc.AppendChild(objXmlElement);

                //Once header created insert values in detail node
                if (crCrsId.Trim() != "")
                {
                    // LK_PARTY_ID of the active CR_USER row for the login id. It filters CR_B by
                    // T_ID below, so only bookings whose CR_B row carries it are counted.
                    crSql = "SELECT LK_PARTY_ID from CR_USER WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND  USER_ID='" + fnSqlStr(crCrsId) + "' AND ACTIVE_IND = 1 ";
                    objDb.wsOpenConnection(crConString);
                    crGDSProUserId = Convert.ToString(objDb.wsGetVal(crSql));
                    objDb.wsCloseConnection();

                    objXmlInventories = objXmlDoc.CreateElement("Inventories");
                    objXmlInventories.SetAttribute("HotelCode", strHotelCode.Trim());

                    objXmlElement.AppendChild(objXmlInventories);

                    // Selects the single room type crRmTy, kept only if it is active (A_IND=1,
                    // C_IND not 1) and mapped to this channel in CR_GDS_RT.
                    crSql = "SELECT * FROM CR_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND A_IND=1 AND C_IND <> 1 AND ROOM_TY_ID IN("
                        + "SELECT RM_TY FROM CR_GDS_RT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND RM_TY='" + fnSqlStr(crRmTy.Trim()) + "')";
                    objDb.wsOpenConnection(crConString);
                    objDr = new DataTable();

                    objDr = objDb.wsGetRows(crSql);
                    objDb.wsCloseConnection();


                    if (objDr != null && objDr.Rows.Count != 0)
                    {
                        for (int d = 0; d < objDr.Rows.Count; d++)
                        {
                            // Each room type restarts from the local clock. The first '/' part is
                            // taken as the month and the second as the day; DaysInMonth below
                            // throws unless that month is between 1 and 12.
                            objSysDateTime = System.DateTime.Now;
                            strSysDateTime = csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat, false);
                            strsysarry = strSysDateTime.Split('/');
                            intSysMonth = Convert.ToInt32(strsysarry[0]);
                            intSysDate = Convert.ToInt32(strsysarry[1]);
                            intSysYear = Convert.ToInt32(strsysarry[2]);
                            intRevpathdate = crRevPath;


                            #region "UPDATE DAILY AVAIL AND RATE AVAIL FOR THE GIVEN DATE RANGE"
                            // Outer loop: one calendar month per pass. The first pass starts at
                            // today's day number, and later passes reset intSysDate to 1.
                            for (int i = 1; i <= intRevpathdate; i++)
                            {
                                int totdays = DateTime.DaysInMonth(intSysYear, intSysMonth);
                                if (i != 1)
                                    intSysDate = 1;

                                dtEndDate = objSysDateTime.AddDays(totdays - intSysDate);

                                int dy = 0;
                                dy = intSysDate;

                                // The inner loop walks the rest of the month. In a 30-day month
                                // starting on day 28 it builds days 28, 29 and 30: the date
                                // advances after 28 and 29 but not on 30, and the month step below
                                // adds the day that reaches the 1st.
                                for (int j = dy; j <= totdays; j++)
                                {
                                    strSysDateTime = csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat, false);
                                    strsysarry = strSysDateTime.Split('/');
                                    string strCurrentDate = strsysarry[0];
                                    string strCurrentMonth = strsysarry[1];
                                    string strCurrentYear = strsysarry[2];
                                    string strYear = strCurrentYear.Substring(2, 2) + strCurrentDate + strCurrentMonth;

                                    if (strCurrentDate.Length == 1)
                                        strCurrentDate = "0" + strCurrentDate;

                                    if (strCurrentMonth.Length == 1)
                                        strCurrentMonth = "0" + strCurrentMonth;


                                    // The Inventory element shape matches crInvTCFull: one day per
                                    // element, with Start equal to End.
                                    XmlElement objxmlUnitCalendar = objXmlDoc.CreateElement("Inventory");
                                    objXmlInventories.AppendChild(objxmlUnitCalendar);


                                    XmlElement objxmlDates = objXmlDoc.CreateElement("StatusApplicationControl");
                                    objxmlDates.SetAttribute("Start", strCurrentYear + "-" + strCurrentDate + "-" + strCurrentMonth);
                                    objxmlDates.SetAttribute("End", strCurrentYear + "-" + strCurrentDate + "-" + strCurrentMonth);

                                    crSql = "SELECT A_ID FROM CR_GDS_RT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND RM_TY='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "' AND A_IND=1";

                                    objDb.wsOpenConnection(crConString);
                                    string crGDSProRmCatId = objDb.wsGetVal(crSql);
                                    objDb.wsCloseConnection();
                                    objxmlDates.SetAttribute("InvTypeCode", crGDSProRmCatId.Trim());
                                    objxmlUnitCalendar.AppendChild(objxmlDates);

                                    XmlElement objXmlInvCounts = objXmlDoc.CreateElement("InvCounts");
                                    objxmlUnitCalendar.AppendChild(objXmlInvCounts);

                                    // Sums CR_B_D rooms for this room type on this single date,
                                    // grouped by B_DT, for bookings whose CR_B row has T_ID equal
                                    // to crGDSProUserId.
                                    crSql = "SELECT B_DT,SUM(RM) AS CNT FROM CR_B_D WHERE  COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND B_NO IN "
                                        + "(SELECT B_NO FROM CR_B WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND T_ID='" + fnSqlStr(crGDSProUserId.Trim()) + "') "
                                        + "AND B_DT BETWEEN '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND R_TY='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "' GROUP BY B_DT ORDER BY B_DT";
                                    objDr_Date = new DataTable();

                                    objDb.wsOpenConnection(crConString);
                                    objDr_Date = objDb.wsGetRows(crSql);
                                    objDb.wsCloseConnection();


                                    // Each returned booking group produces one InvCount for the
                                    // day. When none is returned, the else branch writes a
                                    // placeholder entry instead.
                                    if (objDr_Date != null && objDr_Date.Rows.Count != 0)
                                    {
                                        for (int k = 0; k < objDr_Date.Rows.Count; k++)
                                        {
                                            // Capacity is TOT_ROOMS plus TOT_ROOMS*(A_ID/100),
                                            // with NULLs as 0. With TOT_ROOMS 20 and a ratio term
                                            // of 0.1 it is 22. If A_ID is an integer column, SQL
                                            // Server integer division makes A_ID/100 zero below
                                            // 100, leaving 20.
                                            crSql = "SELECT ISNULL(TOT_ROOMS,0)+ ISNULL(TOT_ROOMS,0)*(ISNULL(A_ID,0)/100) FROM CR_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND ROOM_TY_ID='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "'";

                                            objDb.wsOpenConnection(crConString);
                                            int intRoomAvail = objDb.wsGetInt(crSql);
                                            objDb.wsCloseConnection();

                                            crSql = "SELECT ISNULL(ROOMS,0) FROM CR_ROOM_POS WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND ROOM_TY_ID='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "' AND STATUS_DT BETWEEN '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "'";

                                            objDb.wsOpenConnection(crConString);
                                            int intPosRooms = objDb.wsGetInt(crSql);
                                            objDb.wsCloseConnection();

                                            // The count is the smaller of the booked total (sign
                                            // dropped by Math.Abs) and capacity minus positions,
                                            // and a negative result is sent as 0. Booked -3 with
                                            // capacity 22 and 20 positioned gives min(3, 2) = 2.
                                            // Capacity 22 with 23 positioned gives -1, sent as 0.
                                            intAvail = intRoomAvail - intPosRooms;


                                            XmlElement objXmlStatusCounts = objXmlDoc.CreateElement("InvCount");
                                            objXmlStatusCounts.SetAttribute("CountType", "4");
                                            decimal decRoomsAvail = Math.Abs(Convert.ToDecimal(objDr_Date.Rows[k]["CNT"].ToString().Trim()));
                                            decimal decRooms = 0;
                                            if (decRoomsAvail > intAvail)
                                                decRooms = intAvail;
                                            else
                                                decRooms = decRoomsAvail;

                                            if (decRooms.ToString().Contains("-")) decRooms = 0;
                                            objXmlStatusCounts.SetAttribute("Count", Convert.ToString(decRooms));
                                            objXmlInvCounts.AppendChild(objXmlStatusCounts);
                                        }
                                    }
                                    else
                                    {
                                        // Dates with no booking rows get a CountType "1" entry
                                        // with Count 0 instead of a computed count.
                                        XmlElement objXmlStatusCounts = objXmlDoc.CreateElement("InvCount");
                                        objXmlStatusCounts.SetAttribute("CountType", "1");
                                        objXmlStatusCounts.SetAttribute("Count", "0");
                                        objXmlInvCounts.AppendChild(objXmlStatusCounts);
                                    }


                                    if (intSysDate != totdays)
                                    {
                                        objSysDateTime = objSysDateTime.AddDays(1);
                                        intSysDate++;
                                    }


                                }
                                // Month step with year rollover: December moves to January of the
                                // next year. The added day crosses from the month's last day to
                                // the 1st of the next month.
                                if (intSysMonth == 12)
                                {
                                    intSysYear = intSysYear + 1;
                                    intSysMonth = 1;
                                    objSysDateTime = objSysDateTime.AddDays(1);
                                }
                                else
                                {
                                    intSysMonth = intSysMonth + 1;
                                    objSysDateTime = objSysDateTime.AddDays(1);
                                }
                            }
                            #endregion
                        }

                    }

                    // Returned even when no room type matched; Inventories then has no children.
                    return objXmlDoc;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                objGdsErr = new clsGDSInterTC();
                objGdsErr.crConString = crConString;

                // The message alone is rethrown, without the original type or stack trace.
                throw new Exception(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Create inventory XML for all mapped room types over a date range
        /// </summary>
        /// <param name="crCompId"></param>
        /// <param name="crGDSCode"></param>
        /// <param name="crLocId"></param>
        /// <param name="crFromDt"></param>
        /// <param name="crToDt"></param>
        /// <param name="crTokenNo"></param>
        /// <returns></returns>
        public XmlDocument crSelectInventory_1(string crCompId, string crGDSCode, string crLocId, string crFromDt, string crToDt, string crTokenNo)
        {
            string strHotelCode = string.Empty;
            string crCrsId = string.Empty;

            int crRevPath = 0;
            System.Xml.XmlDocument objXmlDoc;
            System.Xml.XmlElement objXmlElement;
            string crGDSProUserId;
            System.Xml.XmlElement objXmlInventories;
            DataTable objDr;
            DateTime objSysDateTime;
            string strSysDateTime;
            string[] strsysarry;
            int intSysMonth;
            int intRevpathdate = 0;
            DataTable objDr_Date;
            int intAvail = 0;
            clsGDSInterTC objGdsErr;

            try
            {

                DataTable objDtGMT = new DataTable();
                //Get CRS user Id and reservation max day
                crSql = "SELECT L_UID,RES_MAX FROM CR_GDS WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND A_IND=1";
                objDb.wsOpenConnection(crConString);
                objDtGMT = objDb.wsGetRows(crSql);
                if (objDtGMT.Rows.Count != 0)
                {
                    crCrsId = objDtGMT.Rows[0]["L_UID"].ToString().Trim();
                    crRevPath = Convert.ToInt32(objDtGMT.Rows[0]["RES_MAX"]);
                }

                //Get property code
                crSql = "SELECT A_ID FROM CR_GDS_PR WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND A_IND=1";
                strHotelCode = objDb.wsGetVal(crSql);
                objDb.wsCloseConnection();


                //Creating XML header
                objXmlDoc = new System.Xml.XmlDocument();
                objXmlDoc.InsertBefore(objXmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), objXmlDoc.ChildNodes[0]);


                objXmlElement = objXmlDoc.CreateElement("OTA_HotelInvCountNotifRQ");
                objXmlElement.SetAttribute("EchoToken", crTokenNo.Trim());
                objXmlElement.SetAttribute("xmlns:b", "rtav.fidelio.3.0");
                crTimeSpan = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                objXmlElement.SetAttribute("TimeStamp", crTimeSpan);
                objXmlElement.SetAttribute("SequenceNmbr", "43786");
                objXmlElement.SetAttribute("Version", "1.002");

                objXmlDoc.AppendChild(objXmlElement);

                //Once header created insert values in detail node
                if (crCrsId.Trim() != "")
                {
                    // LK_PARTY_ID from CR_USER is the T_ID filter for bookings, as in the
                    // month-based overload.
                    crSql = "SELECT LK_PARTY_ID from CR_USER WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND  USER_ID='" + fnSqlStr(crCrsId) + "' AND ACTIVE_IND = 1 ";
                    objDb.wsOpenConnection(crConString);
                    crGDSProUserId = Convert.ToString(objDb.wsGetVal(crSql));
                    objDb.wsCloseConnection();

                    objXmlInventories = objXmlDoc.CreateElement("Inventories");
                    objXmlInventories.SetAttribute("HotelCode", strHotelCode.Trim());

                    objXmlElement.AppendChild(objXmlInventories);


                    // All active room types mapped to this channel in CR_GDS_RT, with no room-type
                    // filter.
                    crSql = "SELECT * FROM CR_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND A_IND=1 AND C_IND <> 1 AND ROOM_TY_ID IN("
                        + "SELECT RM_TY FROM CR_GDS_RT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode) + "' AND A_IND=1)";
                    objDb.wsOpenConnection(crConString);
                    objDr = new DataTable();

                    objDr = objDb.wsGetRows(crSql);
                    objDb.wsCloseConnection();


                    if (objDr != null && objDr.Rows.Count != 0)
                    {
                        for (int d = 0; d < objDr.Rows.Count; d++)
                        {
                            #region "GET VALUES FROM GDS TABLE"
                            intRevpathdate = crRevPath;
                            // Range length from crFromDt: the smaller of the days to crToDt and
                            // the days to crFromDt plus RES_MAX months. A crToDt 10 days away with
                            // RES_MAX 1 gives 10. A crToDt 90 days away with RES_MAX 1 gives the
                            // length of that one month, 28 to 31.
                            DateTime objStartDate = csDate.wFormatDate(crFromDt);
                            DateTime objEndDate = csDate.wFormatDate(crToDt);
                            DateTime objRevPath = objStartDate.AddMonths(intRevpathdate);
                            TimeSpan tsDifEndDate = objRevPath.Subtract(objStartDate);
                            TimeSpan tsDifEndDateFinal = objEndDate.Subtract(objStartDate);
                            int intDateDiff = 0;
                            if (tsDifEndDateFinal.Days < tsDifEndDate.Days)
                                intDateDiff = tsDifEndDateFinal.Days;
                            else
                                intDateDiff = tsDifEndDate.Days;
                            #endregion

                            objSysDateTime = objStartDate;
                            string[] strDateArry = objStartDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');

                            intSysMonth = Convert.ToInt32(strDateArry[0]);
                            int intCheck = 1;
                            // Builds intDateDiff days starting at crFromDt. The date advances
                            // after every day but the last, so a length of 3 covers crFromDt and
                            // the next two days; when crToDt sets the length, it is not itself
                            // built. A length of 0 or less builds nothing.
                            for (int i = 1; i <= intDateDiff; i++)
                            {
                                strSysDateTime = csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat, false);
                                strsysarry = strSysDateTime.Split('/');
                                string strCurrentDate = strsysarry[0];
                                string strCurrentMonth = strsysarry[1];
                                string strCurrentYear = strsysarry[2];
                                string strYear = strCurrentYear.Substring(2, 2) + strCurrentDate + strCurrentMonth;

                                if (strCurrentDate.Length == 1)
                                    strCurrentDate = "0" + strCurrentDate;

                                if (strCurrentMonth.Length == 1)
                                    strCurrentMonth = "0" + strCurrentMonth;

                                #region  "STATUSAPPLICATIONCONTROL"
                                XmlElement objxmlUnitCalendar = objXmlDoc.CreateElement("Inventory");
                                objXmlInventories.AppendChild(objxmlUnitCalendar);


                                XmlElement objxmlDates = objXmlDoc.CreateElement("StatusApplicationControl");

                                objxmlDates.SetAttribute("Start", strCurrentYear + "-" + strCurrentDate + "-" + strCurrentMonth);
                                objxmlDates.SetAttribute("End", strCurrentYear + "-" + strCurrentDate + "-" + strCurrentMonth);

                                crSql = "SELECT A_ID FROM CR_GDS_RT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND RM_TY='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "' AND A_IND=1";

                                objDb.wsOpenConnection(crConString);
                                string crGDSProRmCatId = objDb.wsGetVal(crSql);
                                objDb.wsCloseConnection();
                                objxmlDates.SetAttribute("InvTypeCode", crGDSProRmCatId.Trim());
                                objxmlUnitCalendar.AppendChild(objxmlDates);
                                #endregion

                                #region "INVCOUNT"
                                XmlElement objXmlInvCounts = objXmlDoc.CreateElement("InvCounts");
                                objxmlUnitCalendar.AppendChild(objXmlInvCounts);

                                crSql = "SELECT B_DT,SUM(RM) AS CNT FROM CR_B_D WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND B_NO IN "
                                    + "(SELECT B_NO FROM CR_B WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND T_ID='" + fnSqlStr(crGDSProUserId.Trim()) + "') "
                                    + "AND B_DT BETWEEN '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND R_TY='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "' GROUP BY B_DT ORDER BY B_DT";
                                objDr_Date = new DataTable();

                                objDb.wsOpenConnection(crConString);
                                objDr_Date = objDb.wsGetRows(crSql);
                                objDb.wsCloseConnection();

                                if (objDr_Date != null && objDr_Date.Rows.Count != 0)
                                {
                                    for (int k = 0; k < objDr_Date.Rows.Count; k++)
                                    {
                                        // Capacity here is TOT_ROOMS alone, without the A_ID term
                                        // that the month-based overload adds.
                                        crSql = "SELECT ISNULL(TOT_ROOMS,0) FROM CR_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND ROOM_TY_ID='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "'";
                                        objDb.wsOpenConnection(crConString);
                                        int intRoomAvail = objDb.wsGetInt(crSql);
                                        objDb.wsCloseConnection();

                                        crSql = "SELECT ISNULL(ROOMS,0) FROM CR_ROOM_POS WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND ROOM_TY_ID='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "' AND STATUS_DT BETWEEN '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "'";
                                        objDb.wsOpenConnection(crConString);
                                        int intPosRooms = objDb.wsGetInt(crSql);
                                        objDb.wsCloseConnection();

                                        intAvail = intRoomAvail - intPosRooms;


                                        XmlElement objXmlStatusCounts = objXmlDoc.CreateElement("InvCount");
                                        objXmlStatusCounts.SetAttribute("CountType", "4");
                                        // Same rule as the month-based overload: the smaller of
                                        // the booked total and capacity minus positions, floored
                                        // at zero.
                                        decimal decRoomsAvail = Math.Abs(Convert.ToDecimal(objDr_Date.Rows[k]["CNT"].ToString().Trim()));
                                        decimal decRooms = 0;
                                        if (decRoomsAvail > intAvail)
                                            decRooms = intAvail;
                                        else
                                            decRooms = decRoomsAvail;

                                        if (decRooms.ToString().Contains("-")) decRooms = 0;
                                        objXmlStatusCounts.SetAttribute("Count", Convert.ToString(decRooms));
                                        objXmlInvCounts.AppendChild(objXmlStatusCounts);
                                    }
                                }
                                else
                                {
                                    XmlElement objXmlStatusCounts = objXmlDoc.CreateElement("InvCount");
                                    objXmlStatusCounts.SetAttribute("CountType", "1");
                                    objXmlStatusCounts.SetAttribute("Count", "0");
                                    objXmlInvCounts.AppendChild(objXmlStatusCounts);
                                }
                                #endregion
                                if (intCheck != intDateDiff)
                                {
                                    objSysDateTime = objSysDateTime.AddDays(1);
                                    intCheck++;
                                }
                            }
                        }

                    }


                    return objXmlDoc;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                objGdsErr = new clsGDSInterTC();
                objGdsErr.crConString = crConString;

                throw new Exception(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Create inventory XML for one room type over a date range
        /// </summary>
        /// <param name="crCompId"></param>
        /// <param name="crGDSCode"></param>
        /// <param name="crLocId"></param>
        /// <param name="crFromDt"></param>
        /// <param name="crToDt"></param>
        /// <param name="crRmType"></param>
        /// <param name="crTokenNo"></param>
        /// <returns></returns>
        public XmlDocument crSelectInventory_1(string crCompId, string crGDSCode, string crLocId, string crFromDt, string crToDt, string crRmType, string crTokenNo)
        {
            string strHotelCode = string.Empty;
            string crCrsId = string.Empty;

            int crRevPath = 0;
            System.Xml.XmlDocument objXmlDoc;
            System.Xml.XmlElement objXmlElement;
            string crGDSProUserId;
            System.Xml.XmlElement objXmlInventories;
            DataTable objDr;
            DateTime objSysDateTime;
            string strSysDateTime;
            string[] strsysarry;
            int intSysMonth;
            int intRevpathdate = 0;
            DataTable objDr_Date;
            int intAvail = 0;
            clsGDSInterTC objGdsErr;

            try
            {

                DataTable objDtGMT = new DataTable();
                //Get CRS user Id and reservation max day
                crSql = "SELECT L_UID,RES_MAX FROM CR_GDS WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND A_IND=1";
                objDb.wsOpenConnection(crConString);
                objDtGMT = objDb.wsGetRows(crSql);
                if (objDtGMT.Rows.Count != 0)
                {
                    crCrsId = objDtGMT.Rows[0]["L_UID"].ToString().Trim();
                    crRevPath = Convert.ToInt32(objDtGMT.Rows[0]["RES_MAX"]);
                }

                //Get property code
                crSql = "SELECT A_ID FROM CR_GDS_PR WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND A_IND=1";
                strHotelCode = objDb.wsGetVal(crSql);
                objDb.wsCloseConnection();


                //Creating XML header
                objXmlDoc = new System.Xml.XmlDocument();
                objXmlDoc.InsertBefore(objXmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), objXmlDoc.ChildNodes[0]);


                objXmlElement = objXmlDoc.CreateElement("OTA_HotelInvCountNotifRQ");
                objXmlElement.SetAttribute("EchoToken", crTokenNo.Trim());
                objXmlElement.SetAttribute("xmlns:b", "rtav.fidelio.3.0");
                crTimeSpan = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                objXmlElement.SetAttribute("TimeStamp", crTimeSpan);
                objXmlElement.SetAttribute("SequenceNmbr", "43786");
                objXmlElement.SetAttribute("Version", "1.002");

                objXmlDoc.AppendChild(objXmlElement);

                //Once header created insert values in detail node
                if (crCrsId.Trim() != "")
                {
                    // TRV_AGENT_ID of a party type 'C' agent whose name starts with the login id
                    // becomes crGDSProUserId, the T_ID filter for CR_B below.
                    crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND PARTY_TY_ID='C' AND TRV_AGENT_NM LIKE'" + fnSqlStr(crCrsId) + "%'";
                    objDb.wsOpenConnection(crConString);
                    crGDSProUserId = Convert.ToString(objDb.wsGetVal(crSql));
                    objDb.wsCloseConnection();

                    objXmlInventories = objXmlDoc.CreateElement("Inventories");
                    objXmlInventories.SetAttribute("HotelCode", strHotelCode.Trim());

                    objXmlElement.AppendChild(objXmlInventories);

                    // Only the given crRmType is selected, and only if it is active and mapped for
                    // this channel.
                    crSql = "SELECT * FROM CR_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND A_IND=1 AND C_IND <> 1 AND ROOM_TY_ID IN("
                        + "SELECT RM_TY FROM CR_GDS_RT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND RM_TY='" + fnSqlStr(crRmType.Trim()) + "')";
                    objDb.wsOpenConnection(crConString);
                    objDr = new DataTable();

                    objDr = objDb.wsGetRows(crSql);
                    objDb.wsCloseConnection();


                    if (objDr != null && objDr.Rows.Count != 0)
                    {
                        for (int d = 0; d < objDr.Rows.Count; d++)
                        {
                            #region "GET VALUES FROM GDS TABLE"
                            intRevpathdate = crRevPath;
                            // The range is sized as in the all-room-types overload. With RES_MAX
                            // 0, AddMonths returns crFromDt itself, so the length is 0 and no day
                            // is built.
                            DateTime objStartDate = csDate.wFormatDate(crFromDt);
                            DateTime objEndDate = csDate.wFormatDate(crToDt);
                            DateTime objRevPath = objStartDate.AddMonths(intRevpathdate);
                            TimeSpan tsDifEndDate = objRevPath.Subtract(objStartDate);
                            TimeSpan tsDifEndDateFinal = objEndDate.Subtract(objStartDate);
                            int intDateDiff = 0;
                            if (tsDifEndDateFinal.Days < tsDifEndDate.Days)
                                intDateDiff = tsDifEndDateFinal.Days;
                            else
                                intDateDiff = tsDifEndDate.Days;
                            #endregion

                            objSysDateTime = objStartDate;
                            string[] strDateArry = objStartDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');

                            intSysMonth = Convert.ToInt32(strDateArry[0]);
                            int intCheck = 1;
                            for (int i = 1; i <= intDateDiff; i++)
                            {
                                strSysDateTime = csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat, false);
                                strsysarry = strSysDateTime.Split('/');
                                string strCurrentDate = strsysarry[0];
                                string strCurrentMonth = strsysarry[1];
                                string strCurrentYear = strsysarry[2];
                                string strYear = strCurrentYear.Substring(2, 2) + strCurrentDate + strCurrentMonth;

                                if (strCurrentDate.Length == 1)
                                    strCurrentDate = "0" + strCurrentDate;

                                if (strCurrentMonth.Length == 1)
                                    strCurrentMonth = "0" + strCurrentMonth;

                                #region  "STATUSAPPLICATIONCONTROL"
                                XmlElement objxmlUnitCalendar = objXmlDoc.CreateElement("Inventory");
                                objXmlInventories.AppendChild(objxmlUnitCalendar);

                                XmlElement objxmlDates = objXmlDoc.CreateElement("StatusApplicationControl");


                                objxmlDates.SetAttribute("Start", strCurrentYear + "-" + strCurrentDate + "-" + strCurrentMonth);
                                objxmlDates.SetAttribute("End", strCurrentYear + "-" + strCurrentDate + "-" + strCurrentMonth);

                                crSql = "SELECT A_ID FROM CR_GDS_RT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND RM_TY='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "' AND A_IND=1";

                                objDb.wsOpenConnection(crConString);
                                string crGDSProRmCatId = objDb.wsGetVal(crSql);
                                objDb.wsCloseConnection();
                                objxmlDates.SetAttribute("InvTypeCode", crGDSProRmCatId.Trim());
                                objxmlUnitCalendar.AppendChild(objxmlDates);
                                #endregion

                                #region "INVCOUNT"
                                XmlElement objXmlInvCounts = objXmlDoc.CreateElement("InvCounts");
                                objxmlUnitCalendar.AppendChild(objXmlInvCounts);

                                crSql = "SELECT B_DT,SUM(RM) AS CNT FROM CR_B_D WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND B_NO IN "
                                    + "(SELECT B_NO FROM CR_B WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND T_ID='" + fnSqlStr(crGDSProUserId.Trim()) + "') "
                                    + "AND B_DT BETWEEN '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND R_TY='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "' GROUP BY B_DT ORDER BY B_DT";
                                objDr_Date = new DataTable();

                                objDb.wsOpenConnection(crConString);
                                objDr_Date = objDb.wsGetRows(crSql);
                                objDb.wsCloseConnection();

                                if (objDr_Date != null && objDr_Date.Rows.Count != 0)
                                {
                                    for (int k = 0; k < objDr_Date.Rows.Count; k++)
                                    {
                                        crSql = "SELECT ISNULL(TOT_ROOMS,0) FROM CR_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND ROOM_TY_ID='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "'";
                                        objDb.wsOpenConnection(crConString);
                                        int intRoomAvail = objDb.wsGetInt(crSql);
                                        objDb.wsCloseConnection();

                                        crSql = "SELECT ISNULL(ROOMS,0) FROM CR_ROOM_POS WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND ROOM_TY_ID='" + fnSqlStr(objDr.Rows[d]["ROOM_TY_ID"].ToString().Trim()) + "' AND STATUS_DT BETWEEN '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "' AND '" + csDate.wFormatDate(objSysDateTime, csDate.wDateFormat.defFormat) + "'";
                                        objDb.wsOpenConnection(crConString);
                                        int intPosRooms = objDb.wsGetInt(crSql);
                                        objDb.wsCloseConnection();

                                        intAvail = intRoomAvail - intPosRooms;


                                        XmlElement objXmlStatusCounts = objXmlDoc.CreateElement("InvCount");
                                        objXmlStatusCounts.SetAttribute("CountType", "4");
                                        decimal decRoomsAvail = Math.Abs(Convert.ToDecimal(objDr_Date.Rows[k]["CNT"].ToString().Trim()));
                                        decimal decRooms = 0;
                                        if (decRoomsAvail > intAvail)
                                            decRooms = intAvail;
                                        else
                                            decRooms = decRoomsAvail;

                                        if (decRooms.ToString().Contains("-")) decRooms = 0;
                                        objXmlStatusCounts.SetAttribute("Count", Convert.ToString(decRooms));
                                        objXmlInvCounts.AppendChild(objXmlStatusCounts);
                                    }
                                }
                                else
                                {
                                    XmlElement objXmlStatusCounts = objXmlDoc.CreateElement("InvCount");
                                    objXmlStatusCounts.SetAttribute("CountType", "1");
                                    objXmlStatusCounts.SetAttribute("Count", "0");
                                    objXmlInvCounts.AppendChild(objXmlStatusCounts);
                                }
                                #endregion
                                if (intCheck != intDateDiff)
                                {
                                    objSysDateTime = objSysDateTime.AddDays(1);
                                    intCheck++;
                                }
                            }
                        }

                    }


                    return objXmlDoc;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                objGdsErr = new clsGDSInterTC();
                objGdsErr.crConString = crConString;

                throw new Exception(ex.Message.ToString());
            }
        }


        /// <summary>
        /// Appends a message to LogFile/iHMRmSyncLogFile.txt under the application directory,
        /// creating the folder and file when absent. On append, the "Date" shown is the current
        /// time.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            // Paths join the base directory with '/' separators, which Windows file APIs accept
            // alongside backslashes.
            string appPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/" + "LogFile";
            string filePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/" + "LogFile" + "/" + "iHMRmSyncLogFile.txt";
            try
            {
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }

                if (!File.Exists(filePath))
                {
                    // File.CreateText has just created the file, so the GetLastWriteTime written
                    // as the first line is taken right after creation.
                    using (StreamWriter S = File.CreateText(filePath))
                    {
                        S.WriteLine(File.GetLastWriteTime(filePath) + Environment.NewLine + filePath + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    File.AppendAllText(filePath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }

            }
            catch (Exception ep)
            {
                // Only the combined message and stack trace text reaches the caller, not the
                // original exception object.
                throw new Exception(ep.Message + ep.StackTrace);
            }

        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside '...' in the concatenated SQL: a'b
        /// becomes a''b. null comes back as null and concatenates as empty text. Values spliced in
        /// unquoted, such as ROOMS and the server time expression, do not go through it.
        /// </summary>
        private static string fnSqlStr(string strValue)
        {
            return strValue == null ? strValue : strValue.Replace("'", "''");
        }

    }
}
