/*
 * Sends a hotel's per-day room availability to a remote inventory endpoint as SOAP-wrapped OTA
 * inventory-count requests. crInvSNX works out counts for each mapped room type over a horizon
 * split into up to three yearly passes. crInvSNXPartial sends only the dates whose count changed
 * or whose earlier send was flagged. Both build an intermediate XML tree, reread it through a
 * DataSet, merge runs of equal counts on consecutive days into date ranges, post, and log the
 * request and response. They then record the outcome against the YYINTT0102 and YYINTT0103 rows.
 * Every method relies on the shared objDb helper and on crConString being set first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Xml.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Runtime.Serialization;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
// Lib Common Class
using wsInit;
using CommonFunction;
namespace ChannelManagerLib
{
    /// <summary>
    /// Keeps little state between calls: the database helper, the SQL scratch string, the request
    /// timestamp and IsDBool. Every method writes crSql and reuses objDb, so two calls running on
    /// one instance at the same time would share them.
    /// </summary>
    public class clsSyncInventorySNX
    {
        #region Private Variable
        /// <summary>
        /// One database helper serves every method. The code opens and closes it many times instead
        /// of holding one connection. After any step that closes it, such as the end of a day's
        /// calculation or a send, it has to be reopened before the next query. That is why the
        /// room-type loop reopens it for every room type after the first.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        clsCrsConfig objConfig = new clsCrsConfig();
        /// <summary>
        /// Scratch text for the SQL statement about to run. Each query overwrites it, so its value
        /// means something only right after it is assigned.
        /// </summary>
        private string crSql = string.Empty;
        /// <summary>
        /// Request timestamp written into both the HTNG header and the OTA TimeStamp attribute of
        /// every request built by the send loops.
        /// </summary>
        private string crTimeSpan = string.Empty;
        private string strConString;
        /// <summary>
        /// True when the thread culture's short date pattern starts with D. It is set again on each
        /// send call and kept on the instance. A pattern that starts with neither M nor D, such as
        /// yyyy/MM/dd, leaves the value from the previous call, or false on a new instance.
        /// </summary>
        private bool IsDBool = false;
        #endregion
        #region Public Variable
        /// <summary>
        /// Connection string for every wsOpenConnection here, and the one handed on to the
        /// common-data, GMT, logging and interface helpers. It must be set before any method is
        /// called.
        /// </summary>
        public string crConString
        {
            get { return strConString; }
            set { strConString = value; }
        }
        #endregion
        #region Deleting Inventory Record
        /// <summary>
        /// Clears the CR_B_LAT rows that fall inside a channel's day horizon for one location. The
        /// horizon is read from CR_GDS. Only rows whose room type is active, has C_IND other than 1
        /// and is mapped to the channel in CR_GDS_RT are deleted. This method makes no
        /// wsCloseConnection call.
        /// </summary>
        public void delInvRec(string crCompId, string crGDSCode, string crLocId)
        {
            try
            {
                // RES_MAX gives the number of days ahead that the delete covers. ISNULL turns a
                // null column into 0, and only an active channel row (A_IND=1) is read.
                crSql = "SELECT ISNULL(RES_MAX,0) AS RES_MAX FROM CR_GDS WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND A_IND=1 ";
                objDb.wsOpenConnection(crConString);
                int intmax = objDb.wsGetInt(crSql);
                // Only a positive horizon deletes anything. A horizon of zero or less leaves
                // CR_B_LAT untouched.
                if (intmax > 0)
                {
                    // Worked window: with RES_MAX 90 the range runs from GETDATE()-1, one day back
                    // at the same time of day, to GETDATE()+90. If TRN_DT holds midnight dates,
                    // today's row is inside the range, but yesterday's midnight row falls just
                    // before the lower bound.
                    crSql = "DELETE FROM CR_B_LAT WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND TRN_DT BETWEEN GETDATE()-1 AND GETDATE() + " + intmax
                        + " AND ROOM_TY IN (SELECT ROOM_TY_ID FROM CR_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' "
                        + "AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND A_IND=1 AND C_IND <> 1 "
                        + "AND ROOM_TY_ID IN(SELECT RM_TY FROM CR_GDS_RT WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' "
                        + "AND LOC_ID='" + fnSqlStr(crLocId.Trim()) + "' AND G_CODE='" + fnSqlStr(crGDSCode.Trim()) + "' AND A_IND=1)) "
                        + "AND G_CODE='" + fnSqlStr(crGDSCode) + "'";
                    // The DELETE is sent through wsInsert, the same call this class uses for every
                    // insert, update and delete.
                    objDb.wsInsert(crSql);
                }
            }
            catch (System.Exception Exc)
            {
                // Rethrows with only the message text, so the original exception type and stack
                // are not passed on to the caller.
                throw new System.Exception(Exc.Message.ToString());
            }
        }
        #endregion
        #region Send Inventory
        /// <summary>
        /// Runs a full push for one company, hotel and channel code. It loads every lookup table
        /// once. Then, for each room type mapped in YYINTM0107, it computes a balance for each day,
        /// buffers those balances into YYINTT0102 (and into the YYINTT0103 history when that table
        /// exists), and posts one request per pass. A non-empty strFullInv first wipes YYINTT0102
        /// for the hotel and channel. The result is empty after a run that reaches the end. It is
        /// 'Inventory not applicable' when the availability check fails, 'Records Not Available'
        /// when RecAvail is still false after a room type's passes, and 'Server Error' on any
        /// uncaught exception.
        /// </summary>
        public string crInvSNX(string crCompId, string crGDSCode, string crHotelCode, string strFullInv)
        {
            // Returned empty on a run that reaches the end. The early return for missing records
            // uses strRefdistatus instead of this variable.
            string crRet = string.Empty;
            string strUserName = string.Empty;
            string strPwd = string.Empty;
            int intSevProc = 0;
            int blnIsAvail;
            int intMaxDays = 0;
            int intOvrBkInd = 0;

            // Holds the merged date ranges of one request: room type, start date, end date and
            // count. This first table is replaced by a fresh one for every request in the send
            // loop.
            DataTable objClDueP = new DataTable();
            objClDueP.Columns.Add("RmTy");
            objClDueP.Columns.Add("StartDt");
            objClDueP.Columns.Add("EndDt");
            objClDueP.Columns.Add("RmCount");
            DataRow objRow = null;
            Decimal XmlGrp = 0;
            string FStartDt = "";
            string XmlDt = "";
            int intVar = 0;
            bool blnIsProc = false;
            string strCompNm = "";
            string strRmTyId = "";

            DataTable objOB = new DataTable();
            DataTable objAId = new DataTable();
            int intCnt = 0;
            int intUp = 0;
            String crIns = string.Empty;

            Hashtable objHT = null;

            int db_RecUp = 0;
            String crIns2 = string.Empty;

            Hashtable objHT2 = null;
            string strFirstDt = "";
            string strLastDt = "";
            int IntRmCtr = 0;
            string XmlDtTmp = string.Empty;
            string strStr_11 = string.Empty;
            string[] strDate1 = null;
            string dmonth = "";
            string dday = "";
            string Dyear = "";
            XmlElement roomType = null;
            DataTable objCheckDT = new DataTable();
            int inCtr = 2;
            int intAddRmTaken = 0;
            int intRt = 0;
            int intTotRm = 0;
            int intBkdRm = 0;
            int intRmBlk = 0;
            decimal dbOvrCnt = 0;
            string strMapRtId1 = "";
            string[] dt_1 = null;
            string strStrDt = "";
            string[] telDt = null;
            int telCtr = 0;
            int telCnt = 0;
            int telCrossCnt = 0;
            int intTrvAgInd = 0;
            string strTrvAgentId = "";
            DataTable objTrvBlk = new DataTable();
            DataTable objRmBlk = new DataTable();
            DataTable objOccRm = new DataTable();
            string strL_UID = "";
            int intOBookRm = 0;
            int intNetTot = 0;
            string strRefdistatus1 = "";
            decimal dbOccRm = 0;
            decimal dbNetTot = 0;
            string StartDt = "";
            string EndDt = "";
            string strSelXml = "";
            string strPropertyId = "";
            string XMLLocNm = "";
            string XMLLocCd = "";
            string XMLUsrNm = "";
            string XMLPwd = "";
            string RmTyp = "";
            DateTime dtTmpDt;
            DateTime dtEndDt;
            string crResult = "";
            string strLatDate = "";
            string strDtTime = "";
            string crErrStat = "";

            try
            {
                clsCommonData objCD = new clsCommonData();
                CommonFunction.GreenwichMeanTime objGmt = new CommonFunction.GreenwichMeanTime();
                // strWorkDt is the company's GMT work time. It is used only to build the strGMT
                // expression further down.
                string strWorkDt = objGmt.fnGetGMTTime(crCompId, crConString, "1");
                objDb.wsOpenConnection(crConString);
                // fnCheckAvailInv must return exactly 1. Any other value skips all work and gives
                // 'Inventory not applicable'. The check uses the connection just opened on objDb.
                blnIsAvail = objCD.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb);
                if (blnIsAvail == 1)//checks inv flag & no of days and defines the no of calls to synxis
                {
                    bool RecAvail = false;
                    string strRefdistatus = "";
                    String strDTFrmt = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                    if (strDTFrmt.Substring(0, 1).ToString().ToUpper() == "M") //hotel date format MM for current culture or machine
                        IsDBool = false;  //Synxis takes MM/DD
                    else if (strDTFrmt.Substring(0, 1).ToString().ToUpper() == "D")  //hotel date format DD for current culture or machine
                        IsDBool = true;   //Synxis takes DD/MM

                    // L_UID and RES_MAX come from the first matching YYINTM0101 row. With no row,
                    // strL_UID stays empty and intMaxDays stays 0, and the empty L_UID later skips
                    // every room type's build and send.
                    crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX FROM YYINTM0101 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1";
                    DataTable dtGdsId = objDb.wsGetRows(crSql);
                    if (dtGdsId.Rows.Count != 0)
                    {
                        strL_UID = dtGdsId.Rows[0]["L_UID"].ToString().Trim();
                        intMaxDays = Convert.ToInt32(dtGdsId.Rows[0]["RES_MAX"]);
                    }
                    // Any non-empty strFullInv, whatever its text, deletes all stored balances for
                    // this hotel and channel, so the run rebuilds them from nothing. An empty
                    // string keeps the old rows.
                    if (strFullInv != "")
                    {
                        crSql = "DELETE FROM YYINTT0102 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";
                        objDb.wsInsert(crSql);
                    }
                    try
                    {
                        // J_IND switches the day calculation to travel-agent blocks. The query
                        // sits in its own try, so a missing value or a failed conversion just
                        // leaves intTrvAgInd at 0 and keeps the standard calculation.
                        crSql = "SELECT ISNULL(J_IND,0) AS TRVAGENDIND FROM FO_CONTROL WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "'";
                        intTrvAgInd = Convert.ToInt32(objDb.wsGetVal(crSql));
                    }
                    catch (System.Exception e)
                    { }
                    // Chooses how many yearly passes the day loop makes. RES_MAX 120 gives one
                    // pass of 120 days. RES_MAX 500 gives two passes of 365 and 135 days. RES_MAX
                    // 900 gives three passes of 365, 365 and 170. RES_MAX 1200 also gives three
                    // passes, with the last capped at 365, so 1095 days in all.
                    if (intMaxDays <= 365)
                    {
                        intSevProc = 1;
                        intVar = intMaxDays;
                    }
                    else if (intMaxDays > 365 && intMaxDays <= 730)
                    {
                        intSevProc = 2;
                    }
                    else if (intMaxDays > 730)
                    {
                        intSevProc = 3;
                    }
                    // Credentials and the overbooking switch come from the first active YYINTM0105
                    // row with INV_IND=1. Without such a row the user name and password stay empty
                    // and overbooking stays off, but the run still goes on.
                    crSql = "SELECT A_ID,G_USR,G_PWD,ISNULL(O1_IND,0) AS OverBkInd FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND INV_IND=1";
                    DataTable dtGdsDtls = objDb.wsGetRows(crSql);
                    if (dtGdsDtls.Rows.Count > 0)
                    {
                        strUserName = dtGdsDtls.Rows[0]["G_USR"].ToString().Trim();
                        strPwd = dtGdsDtls.Rows[0]["G_PWD"].ToString().Trim();
                        // Convert.ToInt16 parses the flag text. Only the value 1 turns on the
                        // overbooking allowance used in the day calculations.
                        intOvrBkInd = Convert.ToInt16(dtGdsDtls.Rows[0]["OverBkInd"].ToString().Trim());
                    }
                    int intLimTy;
                    // T1_IND is read by company only, with no hotel or channel filter. It picks
                    // the W_IND filter of the occupancy queries: 1 counts only rows where W_IND is
                    // null, and any other value also counts W_IND = 2.
                    crSql = "SELECT ISNULL(T1_IND,0) AS T1_IND FROM YYINTM0105 WHERE COMPANY_ID = '" + fnSqlStr(crCompId) + "'";
                    intLimTy = Convert.ToInt16(objDb.wsGetVal(crSql));
                    String strGMTTime = "";
                    // strGMT is SQL text, not a date. It is embedded in SELECT statements and in
                    // the insert values below, so the database evaluates the GMT-adjusted time
                    // each time one of them runs.
                    string strGMT = objGmt.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.czHost, strWorkDt, ref strGMTTime);
                    crSql = "SELECT " + strGMT + " AS CURDT";
                    // strCurrDt is that expression evaluated once. Its date part later becomes
                    // LAST_INV_DT, and the whole value becomes LAST_INV_DT_PARTIAL.
                    String strCurrDt = objDb.wsGetVal(crSql);
                    DateTime dtDate = Convert.ToDateTime(strCurrDt);
                    // This timestamp is replaced by a local-time value for every request built
                    // below. That later value has zero-padded hour, minute and second, for example
                    // T09:05:03.
                    crTimeSpan = dtDate.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    // Held only briefly. strDateTime is reused further down to carry serialized
                    // XML text.
                    String strDateTime = dtDate.ToString("yyyyMMddHHmmss");
                    crSql = "SELECT ISNULL(COMPANY_NM,'') AS COMPANY_NM  FROM MST_COMPANY WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "'";
                    strCompNm = objDb.wsGetVal(crSql);

                    // Total rooms for each active room type (A_IND null). TOT_ROOMS is the first
                    // column, which the day loops read by position through ItemArray[0].
                    crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS , ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND A_IND IS NULL ";
                    DataTable objRmCnt = objDb.wsGetRows(crSql);


                    crSql = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID = '" + fnSqlStr(crCompId) + "'";
                    // N6_IND decides whether reservations with STATUS_IND 'R' count as booked.
                    // With '1', only R rows with A_IND = 1 count. With any other value, every R
                    // row counts along with A, M, B and V.
                    string crVerFlg = objDb.wsGetVal(crSql);
                    // objRooms holds booked rooms per room type and date, and the unnamed SUM is
                    // column 0, read by position later. STATUS_DT is converted with style 101,
                    // that is mm/dd/yyyy text, so the Select lookups on it compare strings rather
                    // than dates.
                    crSql = "SELECT ISNULL(SUM(ROOMS),0),CONVERT(VARCHAR,STATUS_DT,101) AS STATUS_DT, ROOM_TY_ID FROM FO_ROOM_POS WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND ";
                    if (crVerFlg == "1")
                        crSql = crSql + " (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                    else
                        crSql = crSql + " STATUS_IND IN ('A', 'M','B','R','V') ";
                    // Only rows with IN_OUT_IND blank or 'I' are counted as booked.
                    crSql = crSql + " AND IN_OUT_IND IN (' ', 'I') ";
                    if (intLimTy == 1)
                        crSql = crSql + " AND (W_IND IS NULL) ";
                    else
                        crSql = crSql + " AND (W_IND IS NULL OR W_IND = 2)";
                    crSql = crSql + " GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT";
                    DataTable objRooms = objDb.wsGetRows(crSql);

                    try
                    {
                        // A count above zero means the YYINTT0103 history table exists. A failed
                        // query leaves intCnt at 0, which turns off history rows for the whole
                        // run.
                        crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                        intCnt = objDb.wsGetInt(crSql);
                    }
                    catch (Exception ex)
                    { }
                    // Endpoint address for method 'RI'. When it comes back empty, each request is
                    // still built and logged but not posted.
                    crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND I_METH='RI'";
                    String crXmlUrl = objDb.wsGetVal(crSql);

                    // Finds the travel-agent id whose blocks stand for this channel: party type
                    // 'C', and a name that starts with the channel code or with the fixed prefix
                    // in the query. Only the single value that wsGetVal returns is used.
                    crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND PARTY_TY_ID='C' AND (TRV_AGENT_NM LIKE '" + fnSqlStr(crGDSCode.Trim()) + "%' OR TRV_AGENT_NM LIKE 'SYNXIS%') ";
                    strTrvAgentId = objDb.wsGetVal(crSql);

                    // In travel-agent mode three extra tables feed the day loop. objTrvBlk holds
                    // this agent's blocked rooms and block type per date and room type. objRmBlk
                    // holds all block rooms per room type and date. objOccRm holds booked rooms,
                    // using the same status, direction and W_IND filters as objRooms. Rows with
                    // TRN_TYPE 9 are left out of both block sums.
                    if (intTrvAgInd == 1)
                    {
                        crSql = "SELECT CONVERT(VARCHAR,A.STATUS_DT,101) AS STATUS_DT,SUM(A.ROOM) AS CNT,B.BLK_TYPE as BLK_TYPE,A.ROOM_TY_ID FROM FO_RM_BLK_POS A INNER JOIN FO_RM_BLK B ON A.COMPANY_ID=B.COMPANY_ID AND A.RM_BLK_NO=B.RM_BLK_NO AND A.ROOM_TY_ID = B.ROOM_TY_ID WHERE A.COMPANY_ID='" + fnSqlStr(crCompId) + "' AND B.TRV_AGENT_ID='" + fnSqlStr(strTrvAgentId) + "' AND A.STATUS_DT BETWEEN B.FR_DT AND B.TO_DT AND A.TRN_TYPE !=9 GROUP BY A.STATUS_DT,B.BLK_TYPE,A.ROOM_TY_ID ORDER BY A.STATUS_DT,B.BLK_TYPE,A.ROOM_TY_ID  ";
                        objTrvBlk = objDb.wsGetRows(crSql);

                        crSql = "SELECT ISNULL(SUM(ROOM),0),ROOM_TY_ID, CONVERT(VARCHAR,STATUS_DT,101) AS STATUS_DT FROM FO_RM_BLK_POS WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "'  AND TRN_TYPE<>9 GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT";
                        objRmBlk = objDb.wsGetRows(crSql);
                        crSql = "SELECT ISNULL(SUM(ROOMS),0) AS ROOMS,ROOM_TY_ID, CONVERT(VARCHAR,STATUS_DT,101) AS STATUS_DT FROM FO_ROOM_POS WHERE COMPANY_ID  = '" + fnSqlStr(crCompId) + "'  ";
                        if (crVerFlg == "1")
                            crSql = crSql + " AND (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                        else
                            crSql = crSql + " AND STATUS_IND IN ('A', 'M','B','R','V') ";
                        crSql = crSql + "AND IN_OUT_IND IN (' ', 'I')  ";
                        if (intLimTy == 1)
                            crSql = crSql + " AND (W_IND IS NULL) ";
                        else
                            crSql = crSql + " AND (W_IND IS NULL OR W_IND = 2) ";
                        crSql = crSql + "GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                        objOccRm = objDb.wsGetRows(crSql);
                    }
                    // OVER_BOOK_PER is a percentage of total rooms. It is loaded only when
                    // overbooking is on; otherwise objOB stays an empty table.
                    if (intOvrBkInd == 1)
                    {
                        crSql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER,ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND A_IND IS NULL ";
                        objOB = objDb.wsGetRows(crSql);
                    }

                    // Maps each internal room type to the code sent as InvTypeCode. A room type
                    // with no row here is sent with an empty code.
                    crSql = "SELECT ISNULL(A_ID,'') AS A_ID,RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND  INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 ";
                    objAId = objDb.wsGetRows(crSql);


                    // Only room types that are active locally and mapped for this hotel and
                    // channel are processed. Each one gets its own full build, send and closing
                    // update.
                    crSql = "SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND A_IND IS NULL AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1)";
                    DataTable objRtType = new DataTable();
                    objRtType = objDb.wsGetRows(crSql);
                    for (int AID = 0; AID < objRtType.Rows.Count; AID++)
                    {
                        blnIsProc = false;
                        // The day loop and the send step close objDb, so every room type after the
                        // first reopens it before its own queries.
                        if (AID > 0)
                        {
                            objDb.wsOpenConnection(crConString);
                        }
                        strRmTyId = objRtType.Rows[AID]["ROOM_TY_ID"].ToString().Trim();
                        // Without an L_UID for this hotel and channel, no XML is built or sent for
                        // any room type and the LAST_INV_DT update is skipped too. The method
                        // still returns an empty result.
                        if (strL_UID.Trim() != "")
                        {
                            #region set xml
                            // Builds the intermediate tree for one room type. A root element holds
                            // one ROOMBLOCK per pass, each ROOMBLOCK holds one ROOMTYPE per
                            // emitted day, and a LOCINFO element is added after the passes.
                            XmlDocument xmlDoc = new XmlDocument();
                            XmlElement root = null;
                            XmlElement locInfo = null;
                            XmlElement locElem = null;
                            XmlElement roomBlk = null;
                            XmlElement roomElem = null;
                            XmlNode rootNode = xmlDoc.DocumentElement;
                            // The document has no children yet, so ChildNodes[0] is null and
                            // InsertBefore simply appends. The declaration therefore becomes the
                            // first node.
                            xmlDoc.InsertBefore(xmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), xmlDoc.ChildNodes[0]);
                            root = xmlDoc.CreateElement("SYNXIS");
                            xmlDoc.AppendChild(root);
                            DateTime strStrtDt1 = System.DateTime.Now;
                            DateTime strEndDt1 = System.DateTime.Now;
                            // Up to three passes of up to 365 days each. blnIsProc, set by the
                            // stop checks in the day loop, ends this loop before another ROOMBLOCK
                            // is added.
                            for (int intloop = 0; intloop < 3; intloop++)
                            {
                                if (blnIsProc == true) break;
                                // intVar is the day limit for the current pass. It is the whole
                                // horizon in single-pass mode. In the multi-pass modes it is 365
                                // for every pass but the last, and the remainder for the last
                                // pass, e.g. 500 - 365 = 135 or 900 - 730 = 170.
                                if (intSevProc == 1 && intloop == 0)
                                {
                                    intVar = intMaxDays;
                                }
                                if (intSevProc == 2 && intloop == 0)
                                {
                                    intVar = 365;
                                }
                                else if (intSevProc == 2 && intloop == 1)
                                {
                                    intVar = intMaxDays - 365;

                                }
                                if (intSevProc == 3 && intloop == 0)
                                {
                                    intVar = 365;
                                }
                                else if (intSevProc == 3 && intloop == 1)
                                {
                                    intVar = 365;
                                }
                                else if (intSevProc == 3 && intloop == 2)
                                {
                                    intVar = intMaxDays - 730;
                                    if (intVar > 365)
                                    {
                                        intVar = 365;
                                    }
                                }
                                // Each pass gets its own ROOMBLOCK, so the send step later posts
                                // one request per pass.
                                roomBlk = xmlDoc.CreateElement("ROOMBLOCK");
                                root.AppendChild(roomBlk);

                                // Pass start dates are fixed offsets from the local clock, not
                                // from strCurrDt: today, today + 365 and today + 730. Each day of
                                // a pass then moves strEndDt1 on by one.
                                if (intloop == 0) strEndDt1 = System.DateTime.Now; //fetching the dates within 365 days
                                if (intloop == 1)
                                {
                                    strEndDt1 = System.DateTime.Now; strEndDt1 = strEndDt1.AddDays(365);
                                }
                                if (intloop == 2)
                                {
                                    strEndDt1 = System.DateTime.Now; strEndDt1 = strEndDt1.AddDays(730);
                                }
                                strStrDt = csDate.wFormatDate(strEndDt1, csDate.wDateFormat.yyyy_mm_dd, false);
                                string strstd = strStrDt.Replace("-", "/");
                                telDt = strstd.Split('/');
                                telCtr = Convert.ToInt32(telDt[0]);
                                telCnt = Convert.ToInt32(telDt[1]);
                                telCrossCnt = Convert.ToInt32(telDt[2]);

                                // strFirstDt and strLastDt are cleared at the start of every pass.
                                // After the passes they therefore hold the history-log times of
                                // the last pass, which is the window the failure updates on
                                // YYINTT0103 later match.
                                strFirstDt = "";
                                strLastDt = "";
                                IntRmCtr = 365; //for loop counter
                                XmlDtTmp = string.Empty;
                                strStr_11 = string.Empty;
                                roomType = null;
                                objCheckDT = new DataTable();
                                inCtr = 2;
                                intAddRmTaken = 0;
                                intRt = 0;
                                intTotRm = 0;
                                intBkdRm = 0;
                                intRmBlk = 0;
                                dbOvrCnt = 0;
                                strMapRtId1 = "";

                                // The day loop is always bounded by 365, set just above. The
                                // single-pass branch below stops earlier, at intVar. In the two-
                                // and three-pass modes, the last pass ends at day intVar through
                                // the checks after the XML is built.
                                for (int intloop1 = 1; intloop1 <= IntRmCtr; intloop1++)
                                {
                                    // Single-pass stop. With RES_MAX 30, days 1 to 30 are built,
                                    // and day 31 sets blnIsProc, which also keeps the outer loop
                                    // from starting a second pass.
                                    if (intSevProc == 1 && intloop == 0)
                                    {
                                        if (intloop1 > intVar)
                                        {
                                            blnIsProc = true;
                                            break;
                                        }
                                    }
                                    XmlDtTmp = string.Empty;
                                    strStr_11 = string.Empty;
                                    // The part order of the date text follows IsDBool. It uses
                                    // yyyy_mm_dd formatting for cultures whose pattern starts with
                                    // D and mm_dd_yyyy otherwise. Both are built from the local
                                    // short date string with '-' turned into '/'.
                                    if (IsDBool) // for DD/MM hotels
                                        strStr_11 = csDate.wFormatDate(strEndDt1.ToShortDateString().Replace("-", "/"), csDate.wDateFormat.yyyy_mm_dd, false);
                                    else// for MM/DD hotels
                                        strStr_11 = csDate.wFormatDate(strEndDt1.ToShortDateString().Replace("-", "/"), csDate.wDateFormat.mm_dd_yyyy, false);
                                    strDate1 = strStr_11.Split(' ');
                                    if (strDate1.Length > 0) XmlDtTmp = strDate1[0];
                                    else XmlDtTmp = strStr_11;
                                    string strDate = strStr_11.Replace("-", "/");
                                    // The formatted date is split on '/' and its parts are taken
                                    // by position as month, day and year. These three strings
                                    // become the Start and End text of the day's row.
                                    dt_1 = strDate.Split('/');
                                    dmonth = dt_1[0];
                                    dday = dt_1[1];
                                    Dyear = dt_1[2];
                                    FStartDt = Dyear.Substring(2, 2) + dmonth + dday;
                                    // Pads one-digit parts, so a part of 5 becomes 05 before the
                                    // Start and End text is built.
                                    if (dmonth.Length == 1)
                                        dmonth = "0" + dmonth;
                                    if (dday.Length == 1)
                                        dday = "0" + dday;
                                    // Per-day counters start from zero, so a room type or date
                                    // missing from a lookup table counts as zero rooms, blocks or
                                    // bookings.
                                    roomType = null;
                                    objCheckDT = new DataTable();
                                    inCtr = 2;
                                    intAddRmTaken = 0;
                                    intRt = 0;
                                    intTotRm = 0;
                                    intBkdRm = 0;
                                    intRmBlk = 0;
                                    intOBookRm = 0;
                                    intNetTot = 0;
                                    strRefdistatus1 = "";
                                    dbOccRm = 0;
                                    dbNetTot = 0;
                                    if (intTrvAgInd == 1)
                                    {

                                        #region Availability Calculation using TravelAgent blocks
                                        // Total rooms come from the first objRmCnt row for the
                                        // room type, read by position.
                                        DataRow[] dr1 = objRmCnt.Select("ROOM_TY_ID='" + strRmTyId + "'");
                                        if (dr1 != null && dr1.Length > 0)
                                        {
                                            intTotRm = Convert.ToInt32(dr1[0].ItemArray[0].ToString().Trim());
                                        }
                                        // intRmBlk is the sum of all block rooms for the room type
                                        // on this date, across every travel agent. Finding a row
                                        // also sets RecAvail, even when the day is skipped further
                                        // down.
                                        DataRow[] dr2 = objRmBlk.Select("ROOM_TY_ID='" + strRmTyId + "' AND STATUS_DT='" + csDate.wFormatDate(strEndDt1, csDate.wDateFormat.yyyy_mm_dd) + "'");

                                        if (dr2 != null && dr2.Length > 0)
                                        {
                                            intRmBlk = Convert.ToInt32(dr2[0].ItemArray[0].ToString().Trim());
                                            RecAvail = true;
                                        }
                                        intOBookRm = 0;
                                        if (intOvrBkInd == 1)
                                        {
                                            if (objOB != null && objOB.Rows.Count > 0)
                                            {
                                                DataRow[] dr3 = objOB.Select("ROOM_TY_ID='" + strRmTyId + "'");
                                                if (dr3 != null && dr3.Length > 0)
                                                {
                                                    dbOvrCnt = Convert.ToDecimal(dr3[0].ItemArray[0].ToString().Trim());
                                                    // Math.Floor drops the fraction, so 25 rooms at 10%
                                                    // gives 2.5, which becomes 2.
                                                    intOBookRm = Convert.ToInt16(Math.Floor(intTotRm * (dbOvrCnt / 100)));
                                                }
                                            }
                                        }
                                        // intNetTot starts as the block total and is replaced by
                                        // the block-type result below.
                                        intNetTot = intRmBlk;
                                        strRefdistatus1 = "";
                                        dbOccRm = 0;
                                        dbNetTot = 0;
                                        // The block type and this agent's blocked rooms for the
                                        // date come from objTrvBlk. ItemArray index 2 is BLK_TYPE
                                        // and index 1 is CNT, in the column order of the query.
                                        DataRow[] dr4 = objTrvBlk.Select("ROOM_TY_ID='" + strRmTyId + "' AND STATUS_DT='" + csDate.wFormatDate(strEndDt1, csDate.wDateFormat.yyyy_mm_dd) + "'");
                                        if (dr4 != null && dr4.Length > 0)
                                        {
                                            strRefdistatus1 = dr4[0].ItemArray[2].ToString().Trim();
                                            dbOccRm = Convert.ToDecimal(dr4[0].ItemArray[1].ToString().Trim());
                                        }
                                        // With no block for this agent on this date the day is
                                        // skipped. The date moves on, and continue bypasses the
                                        // XML row, both inserts and the end-of-pass checks further
                                        // down.
                                        if (strRefdistatus1 == "")
                                        {
                                            strEndDt1 = strEndDt1.AddDays(1);
                                            continue;
                                        }
                                        // Block types 1 and 2 send the agent's blocked room count
                                        // as it is.
                                        if (strRefdistatus1.Trim() == "1" || strRefdistatus1.Trim() == "2")
                                            dbNetTot = dbOccRm;
                                        else if (strRefdistatus1.Trim() == "3" || strRefdistatus1.Trim() == "4")
                                        {
                                            intBkdRm = 0;
                                            DataRow[] dr6 = objOccRm.Select("ROOM_TY_ID='" + strRmTyId + "' AND STATUS_DT='" + csDate.wFormatDate(strEndDt1, csDate.wDateFormat.yyyy_mm_dd) + "'");
                                            if (dr6 != null && dr6.Length > 0)
                                            {
                                                intBkdRm = Convert.ToInt32(dr6[0][0].ToString().Trim());
                                            }
                                            // Block types 3 and 4 send the smaller of free rooms
                                            // and all block rooms. Total 20, booked 15 and blocks
                                            // 8 give 5 free, so 5 is sent; with 10 booked, 10 are
                                            // free and 8 is sent. Any other block type leaves
                                            // dbNetTot at 0.
                                            int intNFre = intTotRm - intBkdRm;
                                            if (intNFre > intRmBlk)
                                                dbNetTot = intRmBlk;
                                            else
                                                dbNetTot = intNFre;
                                        }

                                        // Convert.ToInt32 on a decimal rounds to the nearest
                                        // integer, with halves going to the even neighbour.
                                        intNetTot = Convert.ToInt32(dbNetTot);
                                        #endregion //end of availability calc using blocks
                                    }
                                    else
                                    {
                                        #region Availability calculation approach in Synxis
                                        DataRow[] dr1 = objRmCnt.Select("ROOM_TY_ID='" + strRmTyId + "'");
                                        if (dr1 != null && dr1.Length > 0)
                                        {
                                            intTotRm = Convert.ToInt32(dr1[0].ItemArray[0].ToString().Trim());
                                        }
                                        // Booked rooms for the date. A missing row means zero
                                        // booked.
                                        DataRow[] dr2 = objRooms.Select("ROOM_TY_ID='" + strRmTyId + "' AND STATUS_DT='" + csDate.wFormatDate(strEndDt1, csDate.wDateFormat.yyyy_mm_dd) + "'");

                                        if (dr2 != null && dr2.Length > 0)
                                            intBkdRm = Convert.ToInt32(dr2[0].ItemArray[0].ToString().Trim());
                                        if (intOvrBkInd == 1)
                                        {
                                            if (objOB != null && objOB.Rows.Count > 0)
                                            {
                                                DataRow[] dr3 = objOB.Select("ROOM_TY_ID='" + strRmTyId + "'");
                                                if (dr3 != null && dr3.Length > 0)
                                                {
                                                    dbOvrCnt = Convert.ToDecimal(dr3[0].ItemArray[0].ToString().Trim());
                                                    intOBookRm = Convert.ToInt16(Math.Floor(intTotRm * (dbOvrCnt / 100)));
                                                }
                                            }
                                        }
                                        // Standard net availability is total rooms plus the
                                        // overbooking allowance minus booked rooms. With 40 rooms
                                        // at 10%, floor(4.0) = 4 extra, so 30 booked leaves 40 + 4
                                        // - 30 = 14. With 50 booked the result is -6, which the
                                        // clamp below sends as 0.
                                        intNetTot = intTotRm + intOBookRm - intBkdRm;
                                        objDb.wsCloseConnection();
                                        #endregion//end of availability calc using synxis rules
                                    }
                                    // inCtr is reset to 2 at the top of every day. This branch
                                    // therefore runs for each day that reaches it, whether or not
                                    // the count changed.
                                    if (intNetTot != intAddRmTaken || inCtr == 2)
                                    {
                                        strMapRtId1 = "";
                                        // Looks up the channel code for the room type. An unmapped
                                        // type gets an empty InvTypeCode.
                                        DataRow[] dr5 = objAId.Select("RM_TY='" + strRmTyId + "'");
                                        if (dr5 != null && dr5.Length > 0)
                                        {
                                            strMapRtId1 = dr5[0].ItemArray[0].ToString().Trim();
                                        }
                                        // Negative availability, e.g. from bookings beyond total
                                        // plus allowance, is clamped to 0 before it goes into the
                                        // XML and into both tables.
                                        if (intNetTot < 0)
                                            intNetTot = 0;
                                        roomType = xmlDoc.CreateElement("ROOMTYPE");
                                        roomBlk.AppendChild(roomType);

                                        roomElem = xmlDoc.CreateElement("InvTypeCode");
                                        roomElem.InnerText = strMapRtId1.Trim();
                                        roomType.AppendChild(roomElem);
                                        roomElem = null;

                                        roomElem = xmlDoc.CreateElement("Start");
                                        // Start and End are the same single day. Runs of equal
                                        // days are merged into ranges only in the send step.
                                        roomElem.InnerText = Dyear + "-" + dmonth + "-" + dday;
                                        roomType.AppendChild(roomElem);
                                        roomElem = null;

                                        roomElem = xmlDoc.CreateElement("End");
                                        roomElem.InnerText = Dyear + "-" + dmonth + "-" + dday;
                                        roomType.AppendChild(roomElem);
                                        roomElem = null;

                                        roomElem = xmlDoc.CreateElement("Count");
                                        roomElem.InnerText = intNetTot.ToString();
                                        roomType.AppendChild(roomElem);
                                        roomElem = null;

                                        // roomBlk is already a child of the root, so AppendChild
                                        // moves it to the end of the root's children. Its ROOMTYPE
                                        // content is unchanged.
                                        rootNode = xmlDoc.DocumentElement;
                                        rootNode.AppendChild(roomBlk);
                                        roomType = null;
                                        // RecAvail is declared outside the room-type loop and is
                                        // never reset. Once any room type emits a day, the
                                        // 'Records Not Available' return can no longer happen for
                                        // later room types.
                                        RecAvail = true;
                                        // objCheckDT is replaced by an empty table each day, so
                                        // this bulk-insert branch runs for every emitted day.
                                        if (objCheckDT.Rows.Count == 0)
                                        {
                                            #region BULK INSERTION
                                            // Row values for YYINTT0102. The #-keyed entries carry
                                            // SQL text (the GMT expression and NULL) rather than
                                            // data values. A_IND starts as NULL, which the partial
                                            // method reads as 0 through ISNULL.
                                            objHT = new Hashtable();
                                            objHT.Add("COMPANY_ID", crCompId.Trim());
                                            objHT.Add("INT_HOTEL_ID", crHotelCode);
                                            objHT.Add("CM_ID", crGDSCode);
                                            objHT.Add("ROOM_TY", strRmTyId);
                                            objHT.Add("TRN_DT", csDate.wFormatDate(strEndDt1, csDate.wDateFormat.yyyy_mm_dd));
                                            objHT.Add("BAL_RM", intNetTot.ToString());
                                            objHT.Add("C_BY", crGDSCode);
                                            objHT.Add("#C_DT", strGMT);
                                            objHT.Add("U_BY", crGDSCode);
                                            objHT.Add("#U_DT", strGMT);
                                            objHT.Add("#A_IND", "NULL");
                                            // The text returned by Insert_DataBulk replaces crIns
                                            // and is what the flush below sends.
                                            crIns = clsCommonData.Insert_DataBulk("YYINTT0102", objHT, crIns);
                                            intUp++;
                                            // Flushes after every 100 buffered rows, or on day 365
                                            // of a pass. intUp keeps counting across passes and
                                            // room types. With 250 rows, the flushes come at 100
                                            // and 200, and the last 50 go out either here on day
                                            // 365 or in the flush after the passes.
                                            if ((intUp == 100) || (intloop1 == IntRmCtr))
                                            {
                                                crIns = crIns + ";";
                                                if (crIns != "")
                                                {
                                                    objDb.wsOpenConnection(crConString);
                                                    objDb.wsInsert(crIns);
                                                    objDb.wsCloseConnection();
                                                }
                                                intUp = 0;
                                                crIns = "";

                                            }
                                            #endregion
                                        }
                                        // History rows in YYINTT0103 are written only when the
                                        // existence check found the table. Any failure in this
                                        // step is swallowed, so the balance rows and the send
                                        // still go ahead.
                                        try
                                        {
                                            string strLogDt = "";
                                            if (intCnt > 0)
                                            {
                                                crSql = "SELECT " + strGMT;
                                                strLogDt = objDb.wsGetVal(crSql);
                                                // S_NO is the largest stored sequence for this room
                                                // type and date plus one, so 3 existing entries give
                                                // 4. The query sees only rows already written, not
                                                // those still waiting in crIns2.
                                                crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'  AND ROOM_TY='" + fnSqlStr(strRmTyId) + "' AND TRN_DT= '" + csDate.wFormatDate(strEndDt1, csDate.wDateFormat.yyyy_mm_dd) + "'";
                                                int Int_SNo = objDb.wsGetInt(crSql);
                                                Int_SNo = Int_SNo + 1;
                                                // Day 1 of a pass records the first log time, and
                                                // every later emitted day overwrites the last one.
                                                // Together they give the LOG_DT window that the
                                                // failure updates match.
                                                if (intloop1 == 1)
                                                    strFirstDt = strLogDt;
                                                else
                                                    strLastDt = strLogDt;
                                                objHT2 = new Hashtable();
                                                objHT2.Add("COMPANY_ID", crCompId.Trim());
                                                objHT2.Add("INT_HOTEL_ID", crHotelCode);
                                                objHT2.Add("CM_ID", crGDSCode);
                                                objHT2.Add("ROOM_TY", strRmTyId);
                                                objHT2.Add("TRN_DT", csDate.wFormatDate(strEndDt1, csDate.wDateFormat.yyyy_mm_dd));
                                                objHT2.Add("LOG_DT", strLogDt);
                                                objHT2.Add("S_NO", Int_SNo);
                                                objHT2.Add("BAL_RM", intNetTot.ToString());
                                                objHT2.Add("C_BY", crGDSCode);
                                                objHT2.Add("#C_DT", strGMT);
                                                objHT2.Add("U_BY", crGDSCode);
                                                objHT2.Add("#U_DT", strGMT);
                                                objHT2.Add("#A_IND", "NULL");
                                                crIns2 = clsCommonData.Insert_DataBulk("YYINTT0103", objHT2, crIns2);
                                                db_RecUp++;
                                                // Same flush rule as the balance rows, at 100 rows
                                                // or on day 365, but counted by db_RecUp.
                                                if ((db_RecUp == 100) || (intloop1 == IntRmCtr))
                                                {
                                                    crIns2 = crIns2 + ";";
                                                    if (crIns2 != "")
                                                    {
                                                        objDb.wsOpenConnection(crConString);
                                                        objDb.wsInsert(crIns2);
                                                        objDb.wsCloseConnection();
                                                    }
                                                    db_RecUp = 0;
                                                    crIns2 = "";

                                                }
                                            }
                                        }
                                        catch (System.Exception Exc4)
                                        {
                                        }
                                        objDb.wsCloseConnection();
                                    }

                                    // Multi-pass stop. In the last pass the loop ends after day
                                    // intVar, e.g. day 135 when RES_MAX is 500, and blnIsProc
                                    // stops the outer loop. The earlier passes have no such check
                                    // and run all 365 days.
                                    if (intSevProc == 2 && intloop == 1)
                                    {
                                        if (intloop1 >= intVar)
                                        {
                                            blnIsProc = true;
                                            break;
                                        }
                                    }
                                    if (intSevProc == 3 && intloop == 2)
                                    {
                                        if (intloop1 >= intVar)
                                        {
                                            blnIsProc = true;
                                            break;
                                        }
                                    }
                                    // Moves on to the next calendar day. Skipped days advance
                                    // through the continue branch above instead.
                                    strEndDt1 = strEndDt1.AddDays(1);
                                }
                            }
                            // Sends whatever balance rows are still buffered after the passes, so
                            // none are carried into the next room type's build.
                            if (crIns != "")
                            {
                                objDb.wsOpenConnection(crConString);
                                objDb.wsInsert(crIns + ";");
                                objDb.wsCloseConnection();
                                intUp = 0;
                                crIns = "";
                            }
                            // Remaining history rows are flushed the same way, but a failure here
                            // is ignored.
                            try
                            {
                                if (crIns2 != "")
                                {
                                    objDb.wsOpenConnection(crConString);
                                    objDb.wsInsert(crIns2 + ";");
                                    objDb.wsCloseConnection();
                                    db_RecUp = 0;
                                    crIns2 = "";
                                }
                            }
                            catch (System.Exception Exc5)
                            {
                            }
                            #endregion
                            // LOCINFO carries the company name, the hotel code and the channel
                            // credentials, so they travel with the tree into the DataSet read
                            // below.
                            locInfo = xmlDoc.CreateElement("LOCINFO");
                            root.AppendChild(locInfo);

                            locElem = xmlDoc.CreateElement("LOCNAME");
                            locElem.InnerText = strCompNm;
                            locInfo.AppendChild(locElem);
                            locElem = null;

                            locElem = xmlDoc.CreateElement("HOTELCODE");
                            locElem.InnerText = crHotelCode;
                            locInfo.AppendChild(locElem);
                            locElem = null;

                            locElem = xmlDoc.CreateElement("USRNM");
                            locElem.InnerText = strUserName;
                            locInfo.AppendChild(locElem);
                            locElem = null;

                            locElem = xmlDoc.CreateElement("PWD");
                            locElem.InnerText = strPwd;
                            locInfo.AppendChild(locElem);
                            locElem = null;

                            rootNode = xmlDoc.DocumentElement;
                            rootNode.AppendChild(locInfo);
                            locInfo = null;
                            // With nothing available this returns from the method at once. Later
                            // room types are not processed, and the LAST_INV_DT update and the log
                            // purges are skipped.
                            if (RecAvail == false)
                            {
                                strRefdistatus = "Records Not Available";
                                return strRefdistatus;
                            }
                            strDateTime = xmlDoc.InnerXml.ToString();
                            if (xmlDoc != null && xmlDoc.InnerXml.ToString() != "")
                            {
                                objDb.wsOpenConnection(crConString);
                                System.IO.StringReader stringReader = new System.IO.StringReader(xmlDoc.InnerXml.ToString());
                                DataSet dtParent = new DataSet();
                                strPropertyId = "0";
                                // ReadXml infers one table per repeated element. Because each
                                // ROOMBLOCK nests ROOMTYPE rows, the inference adds a ROOMBLOCK_Id
                                // column, which is ROOMBLOCK's first column and links each
                                // ROOMTYPE row to its pass. ROOMTYPE columns follow element order:
                                // InvTypeCode, Start, End, Count.
                                dtParent.ReadXml(stringReader);
                                XMLLocNm = "";
                                XMLLocCd = "";
                                XMLUsrNm = "";
                                XMLPwd = "";
                                DataTable objParent = dtParent.Tables["ROOMBLOCK"];
                                DataTable objRtType1 = dtParent.Tables["ROOMTYPE"];
                                DataTable objLocInfo = dtParent.Tables["LOCINFO"];
                                // With no ROOMBLOCK table, or one with no rows, nothing is posted,
                                // but the closing update after this block still runs.
                                if (objParent != null && objParent.Rows.Count > 0)
                                {
                                    if (objLocInfo.Rows.Count > 0)
                                    {
                                        XMLLocNm = objLocInfo.Rows[0]["LOCNAME"].ToString();
                                        XMLLocCd = objLocInfo.Rows[0]["HOTELCODE"].ToString();
                                        XMLUsrNm = objLocInfo.Rows[0]["USRNM"].ToString();
                                        XMLPwd = objLocInfo.Rows[0]["PWD"].ToString();
                                    }
                                    // One SOAP request per ROOMBLOCK, that is per pass, so a room
                                    // type with three passes sends three requests.
                                    for (int intPat = 0; intPat < objParent.Rows.Count; intPat++)
                                    {
                                        // The echo token joins hour, minute and second without
                                        // padding, so 9:05:03 gives '953'.
                                        strSelXml = string.Concat(System.DateTime.Now.Hour.ToString(), System.DateTime.Now.Minute.ToString(), System.DateTime.Now.Second.ToString());
                                        strDateTime = "";
                                        crTimeSpan = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                                        System.Text.StringBuilder crXmlDoc = new System.Text.StringBuilder();
                                        crXmlDoc.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                        crXmlDoc.Append(" <soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");
                                        crXmlDoc.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                                        crXmlDoc.Append(" <soap:Header>");
                                        crXmlDoc.Append(" <HTNGHeader xmlns=\"http://htng.org/1.1/Header/\">");
                                        crXmlDoc.Append(" <From><systemId>WinHMS</systemId><Credential>");
                                        // SecurityElement.Escape replaces &, <, >, quotes and
                                        // apostrophes. A password such as a<b is sent as a&lt;b
                                        // and keeps the envelope well formed.
                                        crXmlDoc.Append(" <userName>" + System.Security.SecurityElement.Escape(XMLUsrNm) + "</userName><password>" + System.Security.SecurityElement.Escape(XMLPwd) + "</password>");
                                        crXmlDoc.Append(" </Credential></From><To><systemId>SynxisCrs</systemId></To><timeStamp>" + crTimeSpan + "</timeStamp>");
                                        crXmlDoc.Append(" <echoToken>" + strSelXml + "</echoToken><transactionId></transactionId><action>Request</action></HTNGHeader>");
                                        crXmlDoc.Append(" </soap:Header><soap:Body>");

                                        XmlDocument crXmlDoc1 = new XmlDocument();
                                        // The OTA body is built as a separate XmlDocument, and its
                                        // InnerXml is pasted into the string envelope. Its
                                        // namespace is given as a plain xmlns attribute.
                                        XmlElement root1 = crXmlDoc1.CreateElement("OTA_HotelInvCountNotifRQ");
                                        root1.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                                        root1.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchemainstance");
                                        root1.SetAttribute("TimeStamp", crTimeSpan);
                                        root1.SetAttribute("Version", "4.0");
                                        crXmlDoc1.AppendChild(root1);

                                        XmlElement roomBlk1 = crXmlDoc1.CreateElement("Inventories");
                                        roomBlk1.SetAttribute("HotelCode", XMLLocCd);
                                        roomBlk1.SetAttribute("HotelName", XMLLocNm);
                                        root1.AppendChild(roomBlk1);
                                        // Column 0 is the inferred ROOMBLOCK_Id. Selecting
                                        // ROOMTYPE rows by it keeps only this pass's days.
                                        strPropertyId = objParent.Rows[intPat][0].ToString();
                                        DataRow[] drSer = objRtType1.Select("ROOMBLOCK_Id = " + strPropertyId + "");
                                        DataTable dtSer = new DataTable();
                                        objRow = null;
                                        dtSer.Columns.Add("InvTypeCode");
                                        dtSer.Columns.Add("Start");
                                        dtSer.Columns.Add("End");
                                        XmlGrp = 0;
                                        IntRmCtr = 0;
                                        XmlDt = "";
                                        dtTmpDt = System.DateTime.Now;
                                        dtEndDt = System.DateTime.Now;
                                        objClDueP = new DataTable();
                                        objClDueP.Columns.Add("RmTy");
                                        objClDueP.Columns.Add("StartDt");
                                        objClDueP.Columns.Add("EndDt");
                                        objClDueP.Columns.Add("RmCount");
                                        objRow = null;
                                        // Merges consecutive day rows into ranges. A row extends
                                        // the last range only when its room type and count match
                                        // and its date is the day after the range end. Counts 5,
                                        // 5, 5, 4 on the 1st to the 4th give the 1st to 3rd at 5
                                        // and the 4th at 4. A skipped 3rd splits 5s on the 2nd and
                                        // 4th into two ranges.
                                        for (int i = 0; i < drSer.Length; i++)
                                        {
                                            objRow = dtSer.NewRow();
                                            RmTyp = drSer[i][0].ToString();
                                            StartDt = drSer[i][1].ToString();
                                            EndDt = drSer[i][2].ToString();
                                            IntRmCtr = Convert.ToInt32(drSer[i][3]);
                                            objRow[0] = RmTyp;
                                            objRow[1] = StartDt;
                                            objRow[2] = EndDt;
                                            dtSer.Rows.Add(objRow);
                                            // Convert.ToDateTime parses the End text with the
                                            // current culture, so the date text has to follow the
                                            // culture's part order.
                                            dtEndDt = Convert.ToDateTime(EndDt);
                                            if (i == 0)
                                            {
                                                objRow = objClDueP.NewRow();
                                                objRow[0] = RmTyp;
                                                objRow[1] = StartDt;
                                                objRow[2] = EndDt;
                                                objRow[3] = IntRmCtr;
                                                objClDueP.Rows.Add(objRow);
                                                XmlGrp = IntRmCtr;
                                                XmlDt = RmTyp;
                                                dtTmpDt = Convert.ToDateTime(EndDt).AddDays(1);
                                            }
                                            else
                                            {
                                                // Comparing dtTmpDt, the previous end plus one day,
                                                // with this row's end works because each day row has
                                                // Start equal to End.
                                                if (XmlGrp == IntRmCtr && XmlDt == RmTyp)
                                                {
                                                    if (dtTmpDt == dtEndDt)
                                                    {
                                                        objClDueP.Rows[objClDueP.Rows.Count - 1][2] = EndDt;
                                                        dtTmpDt = Convert.ToDateTime(EndDt).AddDays(1);
                                                    }
                                                    else
                                                    {
                                                        objRow = objClDueP.NewRow();
                                                        objRow[0] = RmTyp;
                                                        objRow[1] = StartDt;
                                                        objRow[2] = EndDt;
                                                        objRow[3] = IntRmCtr;
                                                        objClDueP.Rows.Add(objRow);
                                                        XmlGrp = IntRmCtr;
                                                        XmlDt = RmTyp;
                                                        dtTmpDt = Convert.ToDateTime(EndDt).AddDays(1);
                                                    }
                                                }
                                                else
                                                {
                                                    objRow = objClDueP.NewRow();
                                                    objRow[0] = RmTyp;
                                                    objRow[1] = StartDt;
                                                    objRow[2] = EndDt;
                                                    objRow[3] = IntRmCtr;
                                                    objClDueP.Rows.Add(objRow);
                                                    XmlGrp = IntRmCtr;
                                                    XmlDt = RmTyp;
                                                    dtTmpDt = Convert.ToDateTime(EndDt).AddDays(1);
                                                }
                                            }
                                        }

                                        XmlElement roomElemText2 = null;
                                        // Each merged range becomes an Inventory element. Its
                                        // StatusApplicationControl carries the code and dates, and
                                        // a single InvCount with CountType 1 carries the count.
                                        for (int chkctr1 = 0; chkctr1 < objClDueP.Rows.Count; chkctr1++)
                                        {
                                            XmlElement InvenBlk = crXmlDoc1.CreateElement("Inventory");
                                            roomBlk1.AppendChild(InvenBlk);

                                            XmlElement currencyBlk = crXmlDoc1.CreateElement("StatusApplicationControl");
                                            currencyBlk.SetAttribute("InvTypeCode", objClDueP.Rows[chkctr1][0].ToString().Trim());
                                            currencyBlk.SetAttribute("Start", objClDueP.Rows[chkctr1][1].ToString().Trim());
                                            currencyBlk.SetAttribute("End", objClDueP.Rows[chkctr1][2].ToString().Trim());
                                            InvenBlk.AppendChild(currencyBlk);

                                            roomElemText2 = crXmlDoc1.CreateElement("InvCounts");
                                            InvenBlk.AppendChild(roomElemText2);

                                            XmlElement roomElemText1 = crXmlDoc1.CreateElement("InvCount");
                                            roomElemText1.SetAttribute("CountType", "1");
                                            roomElemText1.SetAttribute("Count", objClDueP.Rows[chkctr1][3].ToString().Trim());
                                            roomElemText2.AppendChild(roomElemText1);
                                        }
                                        strDateTime = crXmlDoc1.InnerXml.ToString();
                                        crXmlDoc.Append(strDateTime);
                                        crXmlDoc.Append(" </soap:Body></soap:Envelope>");

                                        strDateTime = crXmlDoc.ToString();
                                        XmlDocument parent = new XmlDocument();
                                        // LoadXml parses the whole envelope. Malformed text throws
                                        // here and ends the method through the outer catch with
                                        // 'Server Error'.
                                        parent.LoadXml(strDateTime);
                                        crResult = string.Empty;
                                        strLatDate = "";
                                        strDtTime = "";
                                        int boolDb_Err = 0;
                                        clsGDSInterSNX objGDsIFace = new clsGDSInterSNX();

                                        // Nothing is logged or posted when no ranges were built,
                                        // and the response handling below then sees an empty
                                        // result.
                                        if (objClDueP.Rows.Count > 0)
                                        {
                                            objGDsIFace.crConString = crConString;
                                            DateTime strTmpDt1 = System.DateTime.Now;
                                            strLatDate = csDate.wFormatDate(strTmpDt1, csDate.wDateFormat.yyyy_mm_dd, false);

                                            // Builds a yyyymmdd.hh.mi.ss stamp from the database
                                            // clock. With the dots removed it forms the log name,
                                            // 'RI_' followed by 14 digits.
                                            crSql = "SELECT CONVERT(VARCHAR,GETDATE(),112) +'.'+ REPLACE(CONVERT(VARCHAR,GETDATE(),108),':','.')";
                                            strDtTime = objDb.wsGetVal(crSql);
                                            try
                                            {
                                                String NLogFnm = "";
                                                // The logged copy of the request has its password
                                                // masked by fnMaskPwd; the posted text keeps the
                                                // real one.
                                                byte[] Rec1 = System.Text.Encoding.UTF8.GetBytes(fnMaskPwd(parent.OuterXml));
                                                string PLogFnm = "\\XmlFiles\\InventoryXml\\" + crHotelCode + "_INV_" + NLogFnm;
                                                strDtTime = strDtTime.Replace(".", "");
                                                crSql = "SELECT " + strGMT;
                                                // The log time is the evaluated GMT expression
                                                // followed by '.' and the local clock's three-digit
                                                // milliseconds.
                                                string strLogTm = objDb.wsGetVal(crSql) + "." + System.DateTime.Now.ToString("fff");
                                                // 'IQ' marks the request log. The response is logged
                                                // the same way with 'IS'.
                                                objCD.fnCreateDBLog("RI_" + strDtTime, Rec1, crCompId, crGDSCode, crConString, 0, PLogFnm, "IQ", strLogTm, objDb);
                                            }
                                            catch (System.Exception Exc)
                                            {
                                            }
                                            try
                                            {
                                                // An empty URL leaves crResult empty. A post that
                                                // throws is written to the database log and also
                                                // leaves crResult empty.
                                                if (crXmlUrl != "")
                                                    crResult = objCD.wHttpPost(crXmlUrl.Trim(), parent.OuterXml.ToString().Trim());
                                            }
                                            catch (System.Exception Exc)
                                            {
                                                try
                                                {
                                                    CommonFunction.ClsDataBaseLog objErpLg = new CommonFunction.ClsDataBaseLog();
                                                    objErpLg.fnCreateLogtoDB(Exc.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                                }
                                                catch (System.Exception e)
                                                {

                                                }
                                            }
                                        }
                                        XmlDocument rnodStaus = new XmlDocument();
                                        // Only a non-empty response is logged and parsed. A
                                        // response that is not XML leaves rnodStaus empty and so
                                        // produces no DataSet tables.
                                        if (crResult != "" && crResult != null)
                                        {
                                            try
                                            {
                                                crSql = "SELECT CONVERT(VARCHAR,GETDATE(),112) +'.'+ REPLACE(CONVERT(VARCHAR,GETDATE(),108),':','.')";
                                                strDtTime = objDb.wsGetVal(crSql);
                                                String NLogFnm = "";
                                                byte[] Rec1 = System.Text.Encoding.UTF8.GetBytes(crResult);
                                                string PLogFnm = "\\XmlFiles\\InventoryXml\\" + crHotelCode + "_INV_" + NLogFnm;
                                                strDtTime = strDtTime.Replace(".", "");
                                                crSql = "SELECT " + strGMT;
                                                string strLogTm = objDb.wsGetVal(crSql) + "." + System.DateTime.Now.ToString("fff");
                                                objCD.fnCreateDBLog("RI_" + strDtTime, Rec1, crCompId, crGDSCode, crConString, 0, PLogFnm, "IS", strLogTm, objDb);
                                            }
                                            catch (System.Exception Exc)
                                            {
                                            }
                                            try
                                            {
                                                rnodStaus.LoadXml(crResult);
                                            }
                                            catch (System.Exception Exc)
                                            {
                                            }
                                        }
                                        DataSet dtParent1 = new DataSet();
                                        // rnodStaus is always an object here. What matters is
                                        // whether its InnerXml is empty because nothing was
                                        // parsed.
                                        if (rnodStaus != null && rnodStaus.InnerXml.ToString() != "")
                                        {
                                            System.IO.StringReader stringReader1 = new System.IO.StringReader(rnodStaus.InnerXml.ToString());
                                            dtParent1.ReadXml(stringReader1);
                                        }
                                        // wHttpRespCode is read from objCD after the post. Any
                                        // value other than '200' takes the branch that flags the
                                        // rows.
                                        if (objCD.wHttpRespCode == "200")
                                        {
                                            try
                                            {
                                                // Success means an OTA_HotelInvCountNotifRS table
                                                // with at least one row and a Success column. A 200
                                                // reply without that counts as a rejection and flags
                                                // the rows. A 200 reply that yields no tables at all
                                                // flags nothing.
                                                if (dtParent1.Tables.Count > 0)
                                                {
                                                    // Check Status in readxml object
                                                    if (dtParent1.Tables["OTA_HotelInvCountNotifRS"].Rows.Count > 0 && dtParent1.Tables["OTA_HotelInvCountNotifRS"].Columns.Contains("Success"))
                                                    {
                                                        crErrStat = "SUCCESS:";
                                                        boolDb_Err = 1;
                                                    }
                                                    else
                                                    {
                                                        // Flags every stored balance of this room type for
                                                        // the hotel and channel with A_IND=1, not just the
                                                        // days in this request. crInvSNXPartial resends any
                                                        // date it receives whose row has A_IND=1.
                                                        if (dtSer.Rows.Count != 0 && dtSer != null)
                                                        {
                                                            crSql = " UPDATE YYINTT0102 SET A_IND=1 ";
                                                            crSql = crSql + " WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND ROOM_TY='" + fnSqlStr(strRmTyId) + "'";
                                                            objDb.wsInsert(crSql);
                                                        }
                                                        try
                                                        {
                                                            // History rows are flagged only inside the
                                                            // strFirstDt to strLastDt log-time window collected
                                                            // in the day loop.
                                                            crSql = " UPDATE YYINTT0103 SET A_IND=1 ";
                                                            crSql = crSql + " WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND ROOM_TY= '" + fnSqlStr(strRmTyId) + "'  AND LOG_DT >='" + fnSqlStr(strFirstDt) + "' AND LOG_DT <='" + fnSqlStr(strLastDt) + "'";
                                                            objDb.wsInsert(crSql);
                                                        }
                                                        catch (Exception e)
                                                        { }
                                                        // boolDb_Err becomes 2 when at least one node
                                                        // matches this path.
                                                        XmlNodeList level1Nodes = rnodStaus.SelectNodes("OTA_HotelInvCountNotifRs/Errors/Error");
                                                        foreach (XmlNode node in level1Nodes)
                                                        {
                                                            boolDb_Err = 2;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (System.Exception logExc)
                                            {
                                            }
                                        }
                                        else
                                        {
                                            // A non-200 reply flags the same rows as a rejected
                                            // reply does and sets boolDb_Err to 9.
                                            if (dtSer.Rows.Count != 0 && dtSer != null)
                                            {
                                                crSql = " UPDATE YYINTT0102 SET  A_IND=1 ";
                                                crSql = crSql + " WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND ROOM_TY='" + fnSqlStr(strRmTyId) + "'";
                                                objDb.wsInsert(crSql);
                                            }
                                            try
                                            {
                                                crSql = " UPDATE YYINTT0103 SET A_IND=1 ";
                                                crSql = crSql + " WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND ROOM_TY= '" + fnSqlStr(strRmTyId) + "'  AND LOG_DT >='" + fnSqlStr(strFirstDt) + "' AND LOG_DT <='" + fnSqlStr(strLastDt) + "'";
                                                objDb.wsInsert(crSql);
                                            }
                                            catch (Exception e)
                                            { }
                                            boolDb_Err = 9;
                                        }
                                    }
                                }
                                objDb.wsCloseConnection();
                            }
                            try
                            {
                                objDb.wsOpenConnection(crConString);
                                // Records the run on YYINTM0105. LAST_INV_DT gets the text of
                                // strCurrDt before the first space, and LAST_INV_DT_PARTIAL gets
                                // the whole value. This runs once per room type after its sends,
                                // whatever the reply was.
                                string[] dtSplit = strCurrDt.Split(' ');
                                crSql = "UPDATE YYINTM0105 SET LAST_INV_DT='" + fnSqlStr(dtSplit[0]) + "', LAST_INV_DT_PARTIAL='" + fnSqlStr(strCurrDt) + "' WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";
                                objDb.wsInsert(crSql);

                                // The cutoff is the database date 60 days back as yyyy/mm/dd text
                                // (style 111). YYINTT0100 and YYINTT0101 rows for this hotel and
                                // channel with LOG_DT at or before it are deleted.
                                crSql = "SELECT CONVERT(VARCHAR,GETDATE()-60,111) AS PASTDATE";
                                string past = objDb.wsGetVal(crSql).ToString().Trim();
                                crSql = "DELETE FROM YYINTT0100 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND LOG_DT <='" + fnSqlStr(past) + "'";
                                objDb.wsInsert(crSql);
                                crSql = "DELETE FROM YYINTT0101 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND LOG_DT <='" + fnSqlStr(past) + "'";
                                objDb.wsInsert(crSql);
                                try
                                {
                                    // YYINTT0103 is purged with the same cutoff only when the
                                    // table exists, and failures are ignored.
                                    crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                    int tble = objDb.wsGetInt(crSql);
                                    if (tble > 0)
                                    {
                                        crSql = "DELETE FROM YYINTT0103 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND LOG_DT <='" + fnSqlStr(past) + "'";
                                        objDb.wsInsert(crSql);
                                    }
                                }
                                catch (System.Exception Exc)
                                {
                                }
                                try
                                {
                                    // DB_TEMP_FILES rows whose USER_ID is the channel code use a
                                    // 30-day cutoff instead.
                                    crSql = "SELECT CONVERT(VARCHAR,GETDATE()-30,111) AS PASTDATE";
                                    past = objDb.wsGetVal(crSql).ToString().Trim();
                                    crSql = "DELETE FROM DB_TEMP_FILES WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND USER_ID='" + fnSqlStr(crGDSCode) + "' AND TRN_DT <='" + fnSqlStr(past) + "'";
                                    objDb.wsInsert(crSql);
                                }
                                catch (Exception e) { }
                                objDb.wsCloseConnection();
                            }
                            catch (System.Exception Exc1)
                            {
                                // A failure in the closing update or the purges only closes the
                                // connection, so the room-type loop carries on.
                                objDb.wsCloseConnection();
                            }
                        }
                        objDb.wsCloseConnection();
                    }
                }
                else
                {
                    // Returned when fnCheckAvailInv gives anything other than 1; no table has been
                    // written by then.
                    crRet = "Inventory not applicable";
                }
            }
            catch (System.Exception Exc)
            {
                // Any exception not caught further in, such as a failed conversion of a lookup
                // value or a malformed envelope, ends the run with 'Server Error'. The exception
                // itself is not logged here.
                crRet = "Server Error";
                clsGDSInterSNX objGDsIFace = new clsGDSInterSNX();
                objGDsIFace.crConString = crConString;
                return crRet;
            }
            return crRet;
        }



        /// <summary>
        /// Sends only changed dates for one company, hotel and channel. fnGetPartialInventoryData
        /// supplies ROOMS per room type and date, given the date part of the current GMT time. A
        /// date on or after that date is sent when its stored YYINTT0102 balance differs, has no
        /// stored row, or is flagged A_IND=1 by an earlier failed send. Each sent date is upserted
        /// and logged, all go out in one request, and the outcome is passed to crUpdateInvLat and
        /// crUpdateInvLatDetails. Results match crInvSNX, except 'Records not available' when no
        /// partial data comes back.
        /// </summary>
        public string crInvSNXPartial(string crCompId, string crGDSCode, string crHotelCode)
        {
            string crRet = string.Empty;
            string strUserName = string.Empty;
            string strPwd = string.Empty;

            DataTable objClDueP = new DataTable();
            objClDueP.Columns.Add("RmTy");
            objClDueP.Columns.Add("StartDt");
            objClDueP.Columns.Add("EndDt");
            objClDueP.Columns.Add("RmCount");
            DataRow objRow = null;
            Decimal XmlGrp = 0;
            string XmlDt = "";
            string strCompNm = "";
            string strGMT = "";
            string strCurrDt = "";
            // One entry per YYINTT0103 row written in this run, so the result of the send can be
            // applied to exactly those rows afterwards.
            List<clsInvDetailsLog> objInvLogList = new List<clsInvDetailsLog>();
            clsInvDetailsLog objInvLog = null;
            // Set once any history row is written. The status updates on history rows run only
            // when it is true.
            bool isLog = false;
            int IntRmCtr = 0;
            string crResult = "";
            string crErrStat = "";
            int blnIsAvail;
            int intCnt;
            string StartDt = "";
            string EndDt = "";
            string strSelXml = "";
            string strLatDate = "";
            string strDtTime = "";
            string strUrlpath = "";
            string strDateTime = "";
            string strPropertyId = "";
            string XMLLocNm = "";
            string XMLLocCd = "";
            string XMLUsrNm = "";
            string XMLPwd = "";
            string RmTyp = "";
            DateTime dtTmpDt;
            DateTime dtEndDt;
            try
            {
                clsCommonData objCD = new clsCommonData();
                CommonFunction.GreenwichMeanTime objGmt = new CommonFunction.GreenwichMeanTime();
                string strWorkDt = objGmt.fnGetGMTTime(crCompId, crConString, "1");
                // The same objDb connection serves the availability check and every query up to
                // the send step.
                objDb.wsOpenConnection(crConString);
                blnIsAvail = objCD.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb);
                if (blnIsAvail == 1)//checks inv flag & no of days and defines the no of calls to synxis
                {
                    String strDTFrmt = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                    if (strDTFrmt.Substring(0, 1).ToString().ToUpper() == "M") //hotel date format MM for current culture or machine
                        IsDBool = false;  //Synxis takes MM/DD
                    else if (strDTFrmt.Substring(0, 1).ToString().ToUpper() == "D")  //hotel date format DD for current culture or machine
                        IsDBool = true;   //Synxis takes DD/MM

                    // No overbooking flag is read here. The ROOMS value is sent as given, apart
                    // from clamping negatives to 0.
                    crSql = "SELECT A_ID,G_USR,G_PWD FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND A_IND=1 AND INV_IND=1";
                    DataTable dtGdsDtls = objDb.wsGetRows(crSql);
                    if (dtGdsDtls.Rows.Count > 0)
                    {
                        strUserName = dtGdsDtls.Rows[0]["G_USR"].ToString().Trim();
                        strPwd = dtGdsDtls.Rows[0]["G_PWD"].ToString().Trim();
                    }
                    String strGMTTime = "";
                    // Same GMT expression as in crInvSNX. It also fills the timestamps of the
                    // upserts below.
                    strGMT = objGmt.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.czHost, strWorkDt, ref strGMTTime);
                    crSql = "SELECT " + strGMT + " AS CURDT";
                    strCurrDt = objDb.wsGetVal(crSql);
                    crSql = "SELECT ISNULL(COMPANY_NM,'') AS COMPANY_NM  FROM MST_COMPANY WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "'";
                    strCompNm = objDb.wsGetVal(crSql);
                    string strDt = "";
                    // strDt is the text before the first space of the evaluated GMT time. It is
                    // both the filter passed to fnGetPartialInventoryData and the cutoff that
                    // keeps past dates out.
                    string[] dt_2 = strCurrDt.Split(' ');
                    strDt = dt_2[0];
                    DataTable objInv = new DataTable();
                    // Each returned row supplies STATUS_DT, ROOM_TY_ID and ROOMS for one day, and
                    // rows are processed in the order returned.
                    objInv = objCD.fnGetPartialInventoryData(crCompId, objDb, crHotelCode, crGDSCode, strDt);
                    if (objInv != null && objInv.Rows.Count > 0)
                    {
                        DataTable objInv1 = new DataTable();
                        // objInv1 refers to the same DataTable as objInv; nothing is copied.
                        objInv1 = objInv;
                        if (objInv1 != null && objInv1.Rows.Count > 0)
                        {
                            #region xml setting
                            string StartDt1 = "";
                            string strRt = "";
                            string IntRmCtr1 = "";
                            bool chkFlg = false;
                            bool IsNewRec = false;
                            XmlDocument xmlDoc = new XmlDocument();
                            XmlElement root = null;
                            XmlElement locInfo = null;
                            XmlElement locElem = null;
                            XmlElement roomBlk = null;
                            XmlElement roomType = null;
                            XmlElement roomElem = null;
                            Decimal dbOvrCnt = 0;
                            XmlNode rootNode = xmlDoc.DocumentElement;
                            xmlDoc.InsertBefore(xmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), xmlDoc.ChildNodes[0]);
                            root = xmlDoc.CreateElement("SYNXIS");
                            xmlDoc.AppendChild(root);
                            // All changed dates of every room type go into this single ROOMBLOCK,
                            // so the send loop below posts one request.
                            roomBlk = xmlDoc.CreateElement("ROOMBLOCK");
                            root.AppendChild(roomBlk);
                            for (int AID = 0; AID < objInv1.Rows.Count; AID++)
                            {
                                StartDt1 = objInv1.Rows[AID]["STATUS_DT"].ToString().Trim();
                                strRt = objInv1.Rows[AID]["ROOM_TY_ID"].ToString().Trim();
                                IntRmCtr1 = objInv1.Rows[AID]["ROOMS"].ToString().Trim();
                                // Convert.ToInt16 accepts only -32768 to 32767. A ROOMS text
                                // outside that range, or one that is not numeric, throws and the
                                // run ends with 'Server Error'.
                                int intTotRm1 = Convert.ToInt16(IntRmCtr1);
                                int blnRecAvl = 0;
                                bool blnNewRec = false;
                                int A_IND = 0;
                                // Reads the stored balance and flag for this room type and date.
                                // ISNULL makes a never-flagged row read A_IND 0, and TRN_DT is
                                // compared with the STATUS_DT text as given.
                                crSql = "SELECT ISNULL(BAL_RM,0) AS BAL_RM,ISNULL(A_IND,0) AS A_IND FROM YYINTT0102 WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode) + "' AND ROOM_TY='" + fnSqlStr(strRt) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "' AND TRN_DT='" + fnSqlStr(StartDt1) + "'";
                                DataTable objCheckDT1 = objDb.wsGetRows(crSql);
                                try
                                {
                                    if (objCheckDT1.Rows.Count > 0)
                                    {
                                        chkFlg = false;
                                        A_IND = Convert.ToInt16(objCheckDT1.Rows[0]["A_IND"].ToString());
                                        if (objCheckDT1.Rows.Count > 0)
                                            blnRecAvl = Convert.ToInt16(objCheckDT1.Rows[0]["BAL_RM"].ToString());
                                        else
                                            blnNewRec = true;
                                    }
                                    else
                                        chkFlg = true;
                                }
                                catch (System.Exception Exc)
                                {
                                    // A failed lookup or conversion is treated like a missing row,
                                    // so the date is sent again.
                                    chkFlg = true;
                                }
                                DateTime cwdt1 = Convert.ToDateTime(StartDt1);
                                DateTime cwdt2 = Convert.ToDateTime(strDt);
                                // Decides whether to send this date. A stored BAL_RM of 7 with
                                // A_IND 0 and ROOMS 7 is skipped, while ROOMS 6 is sent. A stored
                                // 7 with A_IND 1 is resent even though it is unchanged. A date
                                // with no stored row is sent and inserted.
                                if (blnRecAvl != intTotRm1 || chkFlg || blnNewRec || A_IND == 1)
                                {
                                    // Dates before strDt are never sent or stored, even if their
                                    // count changed.
                                    if (cwdt1 >= cwdt2)
                                    {
                                        // The XML gets the clamped count, but the INSERT and
                                        // UPDATE below use the raw IntRmCtr1 text. A negative
                                        // ROOMS is therefore stored as negative while 0 is sent.
                                        if (intTotRm1 < 0)
                                            intTotRm1 = 0;
                                        string strMapRtId1 = ""; string strMapRtId11 = "";
                                        strMapRtId11 = strRt;
                                        // The channel code comes from fnGetRoomTypeMapCode for
                                        // each row, not from a preloaded table as in crInvSNX.
                                        strMapRtId1 = objCD.fnGetRoomTypeMapCode(crCompId, crHotelCode, crGDSCode, strMapRtId11, objDb);
                                        roomType = xmlDoc.CreateElement("ROOMTYPE");
                                        roomBlk.AppendChild(roomType);

                                        roomElem = xmlDoc.CreateElement("InvTypeCode");
                                        roomElem.InnerText = strMapRtId1.Trim();
                                        roomType.AppendChild(roomElem);
                                        roomElem = null;

                                        roomElem = xmlDoc.CreateElement("Start");
                                        // Start and End are the STATUS_DT text with '/' replaced
                                        // by '-'. The part order is whatever the partial data
                                        // provides.
                                        roomElem.InnerText = StartDt1.Replace("/", "-");
                                        roomType.AppendChild(roomElem);
                                        roomElem = null;

                                        roomElem = xmlDoc.CreateElement("End");
                                        roomElem.InnerText = StartDt1.Replace("/", "-");
                                        roomType.AppendChild(roomElem);
                                        roomElem = null;

                                        roomElem = xmlDoc.CreateElement("Count");
                                        roomElem.InnerText = Convert.ToString(intTotRm1);
                                        roomType.AppendChild(roomElem);
                                        roomElem = null;

                                        rootNode = xmlDoc.DocumentElement;
                                        rootNode.AppendChild(roomBlk);
                                        roomType = null;

                                        // objCheckDT1 still holds the earlier lookup: no stored
                                        // row means a new balance row, otherwise the row is
                                        // updated. The INSERT lists values by position: company,
                                        // hotel, channel, room type, date, balance, NULL A_IND,
                                        // creator, GMT time, updater, GMT time.
                                        if (objCheckDT1.Rows.Count == 0)
                                        {
                                            crSql = " INSERT INTO YYINTT0102 VALUES('" + fnSqlStr(crCompId.Trim()) + "','" + fnSqlStr(crHotelCode.Trim()) + "','" + fnSqlStr(crGDSCode) + "', '" + fnSqlStr(strRt) + "','" + fnSqlStr(StartDt1) + "', " + IntRmCtr1 + ",NULL,'" + fnSqlStr(crGDSCode) + "'," + strGMT + ",'" + fnSqlStr(crGDSCode) + "'," + strGMT + ")";
                                        }
                                        else
                                        {
                                            // This UPDATE changes BAL_RM and U_DT only; A_IND
                                            // keeps its value here.
                                            crSql = " UPDATE YYINTT0102 SET BAL_RM = " + IntRmCtr1 + ",U_DT=" + strGMT + " WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'  AND ROOM_TY='" + fnSqlStr(strRt) + "'  AND TRN_DT= '" + fnSqlStr(StartDt1) + "'";
                                        }
                                        objDb.wsInsert(crSql);
                                        // Marks that at least one date was queued. Without any,
                                        // the method returns 'Records Not Available' after adding
                                        // LOCINFO.
                                        IsNewRec = true;
                                        try
                                        {
                                            // The table-existence check runs again for every
                                            // queued date, and errors anywhere in the history step
                                            // are ignored.
                                            crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                            intCnt = objDb.wsGetInt(crSql);
                                            String strLogDt = "";
                                            if (intCnt > 0)
                                            {
                                                isLog = true; //Log records there
                                                crSql = "SELECT " + strGMT;
                                                strLogDt = objDb.wsGetVal(crSql);
                                                objInvLog = new clsInvDetailsLog();
                                                // Next sequence number for this room type and date,
                                                // so 2 earlier entries give S_NO 3.
                                                crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID='" + fnSqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'  AND ROOM_TY='" + fnSqlStr(strRt) + "' AND TRN_DT= '" + fnSqlStr(StartDt1) + "'";
                                                int Int_SNo = objDb.wsGetInt(crSql);
                                                Int_SNo = Int_SNo + 1;
                                                // Written at once, not buffered. The positional
                                                // values are company, hotel, channel, room type,
                                                // date, log time, S_NO, balance, NULL A_IND,
                                                // creator, GMT time, updater, and the log time
                                                // again.
                                                crSql = " INSERT INTO YYINTT0103 VALUES('" + fnSqlStr(crCompId.Trim()) + "','" + fnSqlStr(crHotelCode.Trim()) + "','" + fnSqlStr(crGDSCode) + "', '" + fnSqlStr(strRt) + "','" + fnSqlStr(StartDt1) + "','" + fnSqlStr(strLogDt) + "'," + Int_SNo + ", " + IntRmCtr1 + ",NULL,'" + fnSqlStr(crGDSCode) + "'," + strGMT + ",'" + fnSqlStr(crGDSCode) + "','" + fnSqlStr(strLogDt) + "')";
                                                objDb.wsInsert(crSql);
                                                // Keeps the key of the history row just written, so
                                                // the post result can be applied to it later.
                                                objInvLog.ChmgrId = crGDSCode;
                                                objInvLog.CompanyId = crCompId;
                                                objInvLog.HotelCode = crHotelCode;
                                                objInvLog.LogDate = strLogDt;
                                                objInvLog.RoomTyId = strRt;
                                                objInvLog.SNo = Int_SNo;
                                                objInvLog.TrnDate = StartDt1;
                                                objInvLogList.Add(objInvLog);
                                            }
                                        }
                                        catch (System.Exception Exc4)
                                        {
                                        }
                                    }
                                }

                            }
                            locInfo = xmlDoc.CreateElement("LOCINFO");
                            root.AppendChild(locInfo);

                            locElem = xmlDoc.CreateElement("LOCNAME");
                            locElem.InnerText = strCompNm;
                            locInfo.AppendChild(locElem);
                            locElem = null;

                            locElem = xmlDoc.CreateElement("HOTELCODE");
                            locElem.InnerText = crHotelCode;
                            locInfo.AppendChild(locElem);
                            locElem = null;

                            locElem = xmlDoc.CreateElement("USRNM");
                            locElem.InnerText = strUserName;
                            locInfo.AppendChild(locElem);
                            locElem = null;

                            locElem = xmlDoc.CreateElement("PWD");
                            locElem.InnerText = strPwd;
                            locInfo.AppendChild(locElem);
                            locElem = null;

                            rootNode = xmlDoc.DocumentElement;
                            rootNode.AppendChild(locInfo);
                            locInfo = null;
                            if (IsNewRec == false)
                            {
                                crRet = "Records Not Available";
                                return crRet;
                            }
                            strDateTime = xmlDoc.InnerXml.ToString();
                            if (xmlDoc != null && xmlDoc.InnerXml.ToString() != "")
                            {
                                objDb.wsOpenConnection(crConString);
                                System.IO.StringReader stringReader = new System.IO.StringReader(xmlDoc.InnerXml.ToString());
                                DataSet dtParent = new DataSet();
                                strPropertyId = "0";
                                dtParent.ReadXml(stringReader);
                                XMLLocNm = "";
                                XMLLocCd = "";
                                XMLUsrNm = "";
                                XMLPwd = "";
                                DataTable objParent = dtParent.Tables["ROOMBLOCK"];
                                DataTable objRtType1 = dtParent.Tables["ROOMTYPE"];
                                DataTable objLocInfo = dtParent.Tables["LOCINFO"];
                                // Reaching here means at least one ROOMTYPE was added, so the
                                // ROOMBLOCK table has its single row.
                                if (objParent.Rows.Count > 0)
                                {
                                    if (objLocInfo.Rows.Count > 0)
                                    {
                                        XMLLocNm = objLocInfo.Rows[0]["LOCNAME"].ToString();
                                        XMLLocCd = objLocInfo.Rows[0]["HOTELCODE"].ToString();
                                        XMLUsrNm = objLocInfo.Rows[0]["USRNM"].ToString();
                                        XMLPwd = objLocInfo.Rows[0]["PWD"].ToString();
                                    }
                                    // Runs once, because this tree has a single ROOMBLOCK. The
                                    // envelope is built exactly as in crInvSNX.
                                    for (int intPat = 0; intPat < objParent.Rows.Count; intPat++)
                                    {
                                        strSelXml = string.Concat(System.DateTime.Now.Hour.ToString(), System.DateTime.Now.Minute.ToString(), System.DateTime.Now.Second.ToString());
                                        strDateTime = "";
                                        crTimeSpan = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                                        System.Text.StringBuilder crXmlDoc = new System.Text.StringBuilder();
                                        crXmlDoc.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                        crXmlDoc.Append(" <soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");
                                        crXmlDoc.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                                        crXmlDoc.Append(" <soap:Header>");
                                        crXmlDoc.Append(" <HTNGHeader xmlns=\"http://htng.org/1.1/Header/\">");
                                        crXmlDoc.Append(" <From><systemId>WinHMS</systemId><Credential>");
                                        crXmlDoc.Append(" <userName>" + System.Security.SecurityElement.Escape(XMLUsrNm) + "</userName><password>" + System.Security.SecurityElement.Escape(XMLPwd) + "</password>");
                                        crXmlDoc.Append(" </Credential></From><To><systemId>SynxisCrs</systemId></To><timeStamp>" + crTimeSpan + "</timeStamp>");
                                        crXmlDoc.Append(" <echoToken>" + strSelXml + "</echoToken><transactionId></transactionId><action>Request</action></HTNGHeader>");
                                        crXmlDoc.Append(" </soap:Header><soap:Body>");

                                        XmlDocument crXmlDoc1 = new XmlDocument();
                                        XmlElement root1 = crXmlDoc1.CreateElement("OTA_HotelInvCountNotifRQ");
                                        root1.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                                        root1.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchemainstance");
                                        root1.SetAttribute("TimeStamp", crTimeSpan);
                                        root1.SetAttribute("Version", "4.0");
                                        crXmlDoc1.AppendChild(root1);

                                        XmlElement roomBlk1 = crXmlDoc1.CreateElement("Inventories");
                                        roomBlk1.SetAttribute("HotelCode", XMLLocCd);
                                        roomBlk1.SetAttribute("HotelName", XMLLocNm);
                                        root1.AppendChild(roomBlk1);
                                        strPropertyId = objParent.Rows[intPat][0].ToString();
                                        DataRow[] drSer = objRtType1.Select("ROOMBLOCK_Id = " + strPropertyId + "");
                                        DataTable dtSer = new DataTable();
                                        objRow = null;
                                        dtSer.Columns.Add("InvTypeCode");
                                        dtSer.Columns.Add("Start");
                                        dtSer.Columns.Add("End");
                                        XmlGrp = 0;
                                        IntRmCtr = 0;
                                        XmlDt = "";
                                        dtTmpDt = System.DateTime.Now;
                                        dtEndDt = System.DateTime.Now;
                                        objClDueP = new DataTable();
                                        objClDueP.Columns.Add("RmTy");
                                        objClDueP.Columns.Add("StartDt");
                                        objClDueP.Columns.Add("EndDt");
                                        objClDueP.Columns.Add("RmCount");
                                        objRow = null;
                                        // Same range merge as in crInvSNX. dtSer keeps the
                                        // unmerged per-day rows, whose Start values are later
                                        // passed to crUpdateInvLat one by one.
                                        for (int i = 0; i < drSer.Length; i++)
                                        {
                                            objRow = dtSer.NewRow();
                                            RmTyp = drSer[i][0].ToString();
                                            StartDt = drSer[i][1].ToString();
                                            EndDt = drSer[i][2].ToString();
                                            IntRmCtr = Convert.ToInt32(drSer[i][3]);
                                            objRow[0] = RmTyp;
                                            objRow[1] = StartDt;
                                            objRow[2] = EndDt;
                                            dtSer.Rows.Add(objRow);
                                            dtEndDt = Convert.ToDateTime(EndDt);
                                            if (i == 0)
                                            {
                                                objRow = objClDueP.NewRow();
                                                objRow[0] = RmTyp;
                                                objRow[1] = StartDt;
                                                objRow[2] = EndDt;
                                                objRow[3] = IntRmCtr;
                                                objClDueP.Rows.Add(objRow);
                                                XmlGrp = IntRmCtr;
                                                XmlDt = RmTyp;
                                                dtTmpDt = Convert.ToDateTime(EndDt).AddDays(1);
                                            }
                                            else
                                            {
                                                if (XmlGrp == IntRmCtr && XmlDt == RmTyp)
                                                {
                                                    if (dtTmpDt == dtEndDt)
                                                    {
                                                        objClDueP.Rows[objClDueP.Rows.Count - 1][2] = EndDt;
                                                        dtTmpDt = Convert.ToDateTime(EndDt).AddDays(1);
                                                    }
                                                    else
                                                    {
                                                        objRow = objClDueP.NewRow();
                                                        objRow[0] = RmTyp;
                                                        objRow[1] = StartDt;
                                                        objRow[2] = EndDt;
                                                        objRow[3] = IntRmCtr;
                                                        objClDueP.Rows.Add(objRow);
                                                        XmlGrp = IntRmCtr;
                                                        XmlDt = RmTyp;
                                                        dtTmpDt = Convert.ToDateTime(EndDt).AddDays(1);
                                                    }
                                                }
                                                else
                                                {
                                                    objRow = objClDueP.NewRow();
                                                    objRow[0] = RmTyp;
                                                    objRow[1] = StartDt;
                                                    objRow[2] = EndDt;
                                                    objRow[3] = IntRmCtr;
                                                    objClDueP.Rows.Add(objRow);
                                                    XmlGrp = IntRmCtr;
                                                    XmlDt = RmTyp;
                                                    dtTmpDt = Convert.ToDateTime(EndDt).AddDays(1);
                                                }
                                            }
                                        }
                                        XmlElement roomElemText2 = null;
                                        for (int chkctr1 = 0; chkctr1 < objClDueP.Rows.Count; chkctr1++)
                                        {
                                            XmlElement InvenBlk = crXmlDoc1.CreateElement("Inventory");
                                            roomBlk1.AppendChild(InvenBlk);

                                            XmlElement currencyBlk = crXmlDoc1.CreateElement("StatusApplicationControl");
                                            currencyBlk.SetAttribute("InvTypeCode", objClDueP.Rows[chkctr1][0].ToString().Trim());
                                            currencyBlk.SetAttribute("Start", objClDueP.Rows[chkctr1][1].ToString().Trim());
                                            currencyBlk.SetAttribute("End", objClDueP.Rows[chkctr1][2].ToString().Trim());
                                            InvenBlk.AppendChild(currencyBlk);

                                            roomElemText2 = crXmlDoc1.CreateElement("InvCounts");
                                            InvenBlk.AppendChild(roomElemText2);

                                            XmlElement roomElemText1 = crXmlDoc1.CreateElement("InvCount");
                                            roomElemText1.SetAttribute("CountType", "1");
                                            roomElemText1.SetAttribute("Count", objClDueP.Rows[chkctr1][3].ToString().Trim());
                                            roomElemText2.AppendChild(roomElemText1);
                                        }
                                        strDateTime = crXmlDoc1.InnerXml.ToString();
                                        crXmlDoc.Append(strDateTime);
                                        crXmlDoc.Append(" </soap:Body></soap:Envelope>");

                                        strDateTime = crXmlDoc.ToString();
                                        XmlDocument parent = new XmlDocument();
                                        parent.LoadXml(strDateTime);
                                        crResult = string.Empty;
                                        strLatDate = "";
                                        strDtTime = "";
                                        int boolDb_Err = 0;
                                        clsGDSInterSNX objGDsIFace = new clsGDSInterSNX();
                                        if (objClDueP.Rows.Count > 0)
                                        {
                                            objGDsIFace.crConString = crConString;
                                            // The endpoint comes from crSelectPostURL for method
                                            // 'RI' rather than from a direct query. The post below
                                            // is tried without an empty-URL check.
                                            strUrlpath = objGDsIFace.crSelectPostURL(crCompId.Trim(), crGDSCode.Trim(), crHotelCode, "RI");
                                            DateTime strTmpDt1 = System.DateTime.Now;
                                            strLatDate = csDate.wFormatDate(strTmpDt1, csDate.wDateFormat.yyyy_mm_dd, false);

                                            crSql = "SELECT CONVERT(VARCHAR,GETDATE(),112) +'.'+ REPLACE(CONVERT(VARCHAR,GETDATE(),108),':','.')";
                                            strDtTime = objDb.wsGetVal(crSql);
                                            try
                                            {
                                                String NLogFnm = "";
                                                byte[] Rec1 = System.Text.Encoding.UTF8.GetBytes(fnMaskPwd(strDateTime));
                                                string PLogFnm = "\\XmlFiles\\InventoryXml\\" + crHotelCode + "_INV_" + NLogFnm;
                                                strDtTime = strDtTime.Replace(".", "");
                                                // Here the log time is strCurrDt, evaluated once at
                                                // the start, so every log of this run carries the
                                                // same time. A failure to log the request is itself
                                                // written to the database log.
                                                objCD.fnCreateDBLog("RI_" + strDtTime, Rec1, crCompId, crGDSCode, crConString, 0, PLogFnm, "IQ", strCurrDt, objDb);
                                            }
                                            catch (System.Exception Exc)
                                            {
                                                CommonFunction.ClsDataBaseLog objErpLg = new CommonFunction.ClsDataBaseLog();
                                                objErpLg.fnCreateLogtoDB(Exc.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                            }
                                            try
                                            {
                                                // A failed post goes to the database log and leaves
                                                // crResult empty.
                                                crResult = objCD.wHttpPost(strUrlpath.Trim(), parent.OuterXml.ToString().Trim());
                                            }
                                            catch (System.Exception Exc)
                                            {
                                                try
                                                {
                                                    CommonFunction.ClsDataBaseLog objErpLg = new CommonFunction.ClsDataBaseLog();
                                                    objErpLg.fnCreateLogtoDB(Exc.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                                }
                                                catch (System.Exception e)
                                                {

                                                }
                                            }
                                        }

                                        XmlDocument rnodStaus = new XmlDocument();
                                        if (crResult != "" && crResult != null)
                                        {
                                            try
                                            {
                                                crSql = "SELECT CONVERT(VARCHAR,GETDATE(),112) +'.'+ REPLACE(CONVERT(VARCHAR,GETDATE(),108),':','.')";
                                                strDtTime = objDb.wsGetVal(crSql);
                                                String NLogFnm = "";
                                                byte[] Rec1 = System.Text.Encoding.UTF8.GetBytes(crResult);
                                                string PLogFnm = "\\XmlFiles\\InventoryXml\\" + crHotelCode + "_INV_" + NLogFnm;
                                                strDtTime = strDtTime.Replace(".", "");
                                                objCD.fnCreateDBLog("RI_" + strDtTime, Rec1, crCompId, crGDSCode, crConString, 0, PLogFnm, "IS", strCurrDt, objDb);
                                            }
                                            catch (System.Exception Exc)
                                            {
                                            }
                                            try
                                            {
                                                rnodStaus.LoadXml(crResult);
                                            }
                                            catch (System.Exception Exc)
                                            {
                                            }
                                        }

                                        DataSet dtParent1 = new DataSet();
                                        if (rnodStaus != null && rnodStaus.InnerXml.ToString() != "")
                                        {
                                            System.IO.StringReader stringReader1 = new System.IO.StringReader(rnodStaus.InnerXml.ToString());
                                            dtParent1.ReadXml(stringReader1);
                                        }

                                        // On a 200 reply LAST_INV_DT_PARTIAL is moved to this
                                        // run's time before the body is checked. A non-200 reply
                                        // leaves it as it was.
                                        if (objCD.wHttpRespCode == "200")
                                        {
                                            try
                                            {
                                                try
                                                {
                                                    crSql = "UPDATE YYINTM0105 SET LAST_INV_DT_PARTIAL='" + fnSqlStr(strCurrDt) + "' WHERE COMPANY_ID='" + fnSqlStr(crCompId) + "' AND INT_HOTEL_ID='" + fnSqlStr(crHotelCode.Trim()) + "' AND CM_ID='" + fnSqlStr(crGDSCode) + "'";
                                                    objDb.wsInsert(crSql);
                                                }
                                                catch (System.Exception Exc)
                                                {
                                                }
                                                // Same success test as in crInvSNX. Each day of the
                                                // request is then reported to crUpdateInvLat by its
                                                // Start date, with 0 on success and 1 otherwise.
                                                // Each history row of this run goes to
                                                // crUpdateInvLatDetails with the same value.
                                                if (dtParent1.Tables.Count > 0)
                                                {
                                                    // Check Status in readxml object
                                                    if (dtParent1.Tables["OTA_HotelInvCountNotifRS"].Rows.Count > 0 && dtParent1.Tables["OTA_HotelInvCountNotifRS"].Columns.Contains("Success"))
                                                    {
                                                        crErrStat = "SUCCESS:";
                                                        boolDb_Err = 1;
                                                        if (dtSer.Rows.Count != 0 && dtSer != null)
                                                        {
                                                            for (int intTyp = 0; intTyp < dtSer.Rows.Count; intTyp++)
                                                            {
                                                                // No room type is passed. Each call names only
                                                                // company, hotel, date, status value and channel
                                                                // code.
                                                                objGDsIFace.crUpdateInvLat(crCompId, crHotelCode, dtSer.Rows[intTyp]["Start"].ToString().Trim(), 0, crGDSCode);
                                                            }
                                                        }
                                                        try
                                                        {
                                                            if (isLog == true)
                                                            {
                                                                foreach (clsInvDetailsLog objLog in objInvLogList)
                                                                {
                                                                    objGDsIFace.crUpdateInvLatDetails(objLog.CompanyId, objLog.HotelCode, objLog.TrnDate, 0, objLog.ChmgrId, objLog.SNo, objLog.LogDate);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        { }
                                                    }
                                                    else
                                                    {
                                                        if (dtSer.Rows.Count != 0 && dtSer != null)
                                                        {
                                                            for (int intTyp = 0; intTyp < dtSer.Rows.Count; intTyp++)
                                                            {
                                                                objGDsIFace.crUpdateInvLat(crCompId, crHotelCode, dtSer.Rows[intTyp]["Start"].ToString().Trim(), 1, crGDSCode);
                                                            }
                                                        }
                                                        try
                                                        {
                                                            if (isLog == true)
                                                            {
                                                                foreach (clsInvDetailsLog objLog in objInvLogList)
                                                                {
                                                                    objGDsIFace.crUpdateInvLatDetails(objLog.CompanyId, objLog.HotelCode, objLog.TrnDate, 1, objLog.ChmgrId, objLog.SNo, objLog.LogDate);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        { }
                                                        XmlNodeList level1Nodes = rnodStaus.SelectNodes("OTA_HotelInvCountNotifRs/Errors/Error");
                                                        foreach (XmlNode node in level1Nodes)
                                                        {
                                                            boolDb_Err = 2;
                                                        }
                                                    }
                                                }

                                            }
                                            catch (System.Exception logExc)
                                            {
                                                // A failure while applying the result closes objDb,
                                                // and the remaining updates are skipped.
                                                objDb.wsCloseConnection();
                                            }
                                        }
                                        else
                                        {
                                            // A non-200 reply reports value 1 for every day and
                                            // every history row, the same as a rejected reply, and
                                            // sets boolDb_Err to 9.
                                            if (dtSer.Rows.Count != 0 && dtSer != null)
                                            {
                                                for (int intTyp = 0; intTyp < dtSer.Rows.Count; intTyp++)
                                                {
                                                    objGDsIFace.crUpdateInvLat(crCompId.Trim(), crHotelCode, dtSer.Rows[intTyp]["Start"].ToString().Trim(), 1, crGDSCode);
                                                }
                                            }
                                            try
                                            {
                                                if (isLog == true)
                                                {
                                                    foreach (clsInvDetailsLog objLog in objInvLogList)
                                                    {
                                                        objGDsIFace.crUpdateInvLatDetails(objLog.CompanyId, objLog.HotelCode, objLog.TrnDate, 1, objLog.ChmgrId, objLog.SNo, objLog.LogDate);
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            { }
                                            boolDb_Err = 9;
                                        }
                                    }
                                }
                                objDb.wsCloseConnection();
                            }
                            objDb.wsCloseConnection();
                            #endregion
                        }
                    }
                    else
                    {
                        // Empty partial data returns 'Records not available' with a lower-case n.
                        // This differs from the 'Records Not Available' returned when nothing
                        // changed.
                        crRet = "Records not available";
                    }
                }
                else
                {
                    crRet = "Inventory not applicable";
                }
            }
            catch (System.Exception Exc)
            {
                // Unlike crInvSNX, the outer catch here also closes objDb and writes the exception
                // message to the database log.
                crRet = "Server Error";
                objDb.wsCloseConnection();
                try
                {
                    CommonFunction.ClsDataBaseLog objErpLg = new CommonFunction.ClsDataBaseLog();
                    objErpLg.fnCreateLogtoDB(Exc.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (System.Exception e)
                {

                }
            }
            return crRet;
        }




        #endregion
        #region Error logging
        /// <summary>
        /// Appends a text entry to a fixed file in a LogFile folder under the application base
        /// directory, creating the folder and file when missing. A new file starts with its own
        /// last-write time, then the file path, then the message. Later entries are 'Date :' with
        /// the local time, a newline and the message, with no newline added after it.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string strSource = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string strFileName = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/" + "SynxisRmSyncLogFile.txt";
            try
            {
                if (!System.IO.Directory.Exists(strSource))
                    System.IO.Directory.CreateDirectory(strSource);
                if (!System.IO.File.Exists(strFileName))
                {
                    using (System.IO.StreamWriter sw = System.IO.File.CreateText(strFileName))
                    {
                        // GetLastWriteTime is read while the new file is open for writing, so it
                        // gives about the moment the file was created.
                        sw.WriteLine(System.IO.File.GetLastWriteTime(strFileName) + System.Environment.NewLine + strFileName + System.Environment.NewLine + Logerrors);
                    }
                }
                else
                    System.IO.File.AppendAllText(strFileName, "Date :" + System.DateTime.Now.ToString() + System.Environment.NewLine + Logerrors);
            }
            catch (System.Exception Exc)
            {
                // Any IO failure is rethrown as a plain Exception whose message holds the original
                // message followed by its stack trace.
                throw new System.Exception(Exc.Message + Exc.StackTrace);
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal, e.g. it's becomes
        /// it''s. A null stays null, and concatenating null into a statement adds nothing, which
        /// gives an empty literal.
        /// </summary>
        private static string fnSqlStr(string strVal)
        {
            return strVal == null ? null : strVal.Replace("'", "''");
        }

        /// <summary>
        /// Hides credentials before logging by replacing the content of every &lt;password&gt;
        /// element with ****. The lazy .*? stops at the first closing tag, so two password elements
        /// are masked separately, and Singleline lets the content span line breaks. Null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string fnMaskPwd(string strXml)
        {
            if (string.IsNullOrEmpty(strXml))
                return strXml;
            return Regex.Replace(strXml, "<password>.*?</password>", "<password>****</password>", RegexOptions.Singleline);
        }
        #endregion
    }
}
