/*
 * Builds OpenTravel rate-amount notification messages from the hotel tariff tables and posts them
 * over SOAP to a channel endpoint. crRateMsgDEDGE reads the channel configuration and selects
 * tariff rows: all of them for a full run, or only those with UPDATE_DT at or after the previous
 * run's RT_UDT. It compares those rows with their stored copies in YYINTM0108 and emits
 * RateAmountMessage elements for rows that changed, are not yet flagged as sent, or when every
 * fetched row was new. The messages are flattened through a DataSet, adjacent ranges with equal
 * amounts are merged, and the result is split into batches of 500 that fnRtPost_Batch wraps, logs,
 * posts and checks. When a batch is not acknowledged, UpdateForRateReSync touches the affected
 * tariff rows so a later incremental run can pick them up. The first three methods share the
 * instance's objDb helper and crSql scratch field, while LogFileErr_2 writes a text file under its
 * own static lock.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using CommonFunction;
using wsInit;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Linq;
using System.Threading;
using System.IO;

namespace ChannelManagerLib
{
    public class GetRateMsgDEDGE
    {
        /// <summary>
        /// Connection string used for every objDb.wsOpenConnection call, for the GMT lookup and for
        /// the database error log; it has to be set before any method of this class runs.
        /// </summary>
        public string crConString { get; set; }
        /// <summary>
        /// Database helper shared by all methods on this instance; the code opens and closes it
        /// around individual queries rather than holding one connection for the whole run.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        clsCrsConfig objConfig = new clsCrsConfig();
        /// <summary>
        /// Scratch field holding the SQL text of the current step; each step overwrites it just
        /// before running it, so its value is only meaningful right after it is built.
        /// </summary>
        string crSql = "";
        /// <summary>
        /// OTA TimeStamp value in "date T time" form, with the date's slashes turned into dashes;
        /// it is rebuilt from a fresh GMT-based time before each batch is wrapped.
        /// </summary>
        string crTimeSpan = string.Empty;
        /// <summary>
        /// Static so that every instance writing the shared log file in LogFileErr_2 takes the same
        /// lock.
        /// </summary>
        private static readonly object logFileLock = new object();
        public GetRateMsgDEDGE()
        { }


        #region Revised RT Message 08/12/2017
        /// <summary>
        /// Builds and sends the rate update for one company, channel (CM_ID) and hotel
        /// (INT_HOTEL_ID); strFullRtMsg "F" forces a full resend and any other value sends only
        /// rows updated since RT_UDT. Returns "" when it runs to the end, "Rate Message not
        /// applicable" when the rate check fails, "Records Not Available" when no tariff
        /// combination qualifies, or the exception text after logging it.
        /// </summary>
        public string crRateMsgDEDGE(string crCompId, string crGDSCode, string crHotelCode, string strFullRtMsg)
        {
            string copyIdRut = string.Empty;
            string hotelCode = string.Empty;
            string currency = string.Empty;
            int maxroom = 0;
            string lastupdate = string.Empty;
            string user = string.Empty;
            string pass = string.Empty;
            string echotoken = "";
            bool IsFull = false;
            bool IsWeekDay = false;
            string amountType = "";
            string todayDt = "";
            string sDateMin = "";
            string sDateMax = "";
            string rowFromDt = "", rowToDt = "";
            string Id_Res = "";
            DataTable dtAmm = new DataTable();
            double Dtar1 = 0, Dtar2 = 0 , Wtar1 = 0 ,Wtar2 = 0;
            string dtAmtSgl = "" , dtAmtAdl1= "";
            string allNew = "", createdDt = "";
            string strRatePost = "", strRateSql = "";
            int upInd = 0;
            string Tariff_IncTax = "", chargeLogic = "";

            // Any exception not caught by an inner block ends here, is written through
            // ClsDataBaseLog and returned as the result. A caller therefore has to treat any
            // non-empty result other than the two fixed messages as error text.
            try
            {
                clsCommonData objCommonData = new clsCommonData();
                GreenwichMeanTime gmtTime = new GreenwichMeanTime();

                // GMT setting for this company. fnGetGMT turns it into SQL text for the current
                // time, which is selected for CurDt and also written directly into ROLLOVER_DT.
                string crUniXMLDate = gmtTime.fnGetGMTTime(crCompId, crConString, "1");

                #region XML File Name
                // Taking six characters of yyyyMMdd leaves year and month, so the request log
                // folders are grouped per month on the local clock.
                string dtNow = System.DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
                string xmlFilePath1 = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"XmlFiles\RateXml\" + crHotelCode + "_Rate_" + dtNow;
                #endregion

                objDb.wsOpenConnection(crConString);
                // Nothing is built unless this check returns 1; any other value returns "Rate
                // Message not applicable" without touching the tables.
                int ret = objCommonData.fnCheckAvailRateMsg(crCompId, crHotelCode, crGDSCode, objDb);
                if (ret == 1)
                {
                    int TargetIndicator = objCommonData.fnGetLogTargetInd(objDb, crHotelCode, crGDSCode);
                    bool mmddyy = false;
                    // mmddyy comes from the thread culture's short date pattern, but it only
                    // selects which of two invariant patterns the window dates are printed with
                    // below and how the split parts are reordered. sDateMin and sDateMax therefore
                    // come out as yyMMdd either way. A pattern starting with neither M nor D
                    // leaves mmddyy false.
                    string format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;

                    if (format.Substring(0, 1).ToString().ToUpper() == "M")
                        mmddyy = false;
                    else if (format.Substring(0, 1).ToString().ToUpper() == "D")
                        mmddyy = true;

                    // "F" means full: lastupdate gets the 1801/01/01 sentinel, which the Contains
                    // checks below treat as "no UPDATE_DT filter", and IsFull wipes the stored
                    // YYINTM0108 copies.
                    if (strFullRtMsg == "F")
                    {
                        lastupdate = "1801/01/01";
                        IsFull = true;
                    }
                    else
                    {
                        // Incremental run: RT_UDT, the time of the last send, is formatted as
                        // yyyy/MM/dd HH:mm:ss for comparison with UPDATE_DT. A NULL RT_UDT falls
                        // back to the sentinel date with a midnight time, which still contains
                        // 1801/01/01 and so also means no filter.
                        crSql = "SELECT ISNULL(CONVERT(VARCHAR,RT_UDT,111),'1801/01/01') + ' ' + ISNULL(CONVERT(VARCHAR,RT_UDT,108),'00:00:00')  FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"' AND A_IND=1";
                        lastupdate = objDb.wsGetVal(crSql).ToString().Trim();
                    }

                    // L_UID becomes hotelCode, which only gates whether messages are built.
                    // RES_MAX is the number of days ahead to send, and C_ID is the single currency
                    // whose tariffs are read.
                    crSql = @"SELECT L_UID,RES_MAX,C_ID FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"' AND A_IND=1";
                    objDb.wsOpenConnection(crConString);
                    DataTable dt = objDb.wsGetRows(crSql);

                    // Without a configuration row, hotelCode stays empty and maxroom stays zero.
                    // Message building is then skipped, but the run still reaches the posting
                    // block.
                    if (dt.Rows.Count != 0)
                    {
                        hotelCode = dt.Rows[0]["L_UID"].ToString().Trim();
                        maxroom = Convert.ToInt32(dt.Rows[0]["RES_MAX"]);
                        currency = dt.Rows[0]["C_ID"].ToString().Trim();
                    }
                    // Today as yyMMdd from the database clock. todayDt keeps this form, while
                    // amountType is rewritten once to yyyy-MM-dd in the row loop and then serves
                    // as the lower clip date.
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6)";
                    amountType = objDb.wsGetVal(crSql);
                    todayDt = amountType;
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6)";
                    amountType = objDb.wsGetVal(crSql);

                    string Utime = "";
                    // strGmtNowSql is SQL text, not a value. Selecting it gives CurDt, the
                    // GMT-adjusted current date and time that becomes the window start, the
                    // message time stamps and the new RT_UDT.
                    string strGmtNowSql = gmtTime.fnGetGMT(GreenwichMeanTime.wGMT.UMO, crUniXMLDate, ref Utime);
                    crSql = "SELECT " + strGmtNowSql + " AS CURDT";
                    string CurDt = objDb.wsGetVal(crSql);
                    // Last day of the send window in yyMMdd: yesterday plus RES_MAX days on the
                    // database clock, so RES_MAX 365 gives today plus 364 days. Tariff ranges
                    // ending later are cut to this date.
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,DATEADD(DAY," + maxroom + ",GETDATE()-1),112),3,6)";
                    Id_Res = objDb.wsGetVal(crSql);
                    // A_ID (copyIdRut) is the hotel code sent to the channel in the
                    // RateAmountMessages HotelCode attribute. G_USR and G_PWD go into the
                    // WS-Security UsernameToken. Without a row, all three stay empty.
                    crSql = @"SELECT A_ID,G_USR,G_PWD,ID_CONTEXT FROM YYINTM0105 WHERE COMPANY_ID='" + crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"' AND A_IND=1";
                    DataTable dtUser = objDb.wsGetRows(crSql);
                    if (dtUser.Rows.Count > 0)
                    {
                        user = dtUser.Rows[0]["G_USR"].ToString().Trim();
                        pass = dtUser.Rows[0]["G_PWD"].ToString().Trim();
                        copyIdRut = dtUser.Rows[0]["A_ID"].ToString().Trim();
                    }
                    objDb.wsCloseConnection();
                    XmlDocument xmldoc = new XmlDocument();

                    DateTime dtCurDt = Convert.ToDateTime(CurDt);
                    string strSD = csDate.wFormatDate(dtCurDt, csDate.wDateFormat.DDMMYYYY, false);
                    // Window end for the overlap query is CurDt plus RES_MAX days, one day further
                    // than the Id_Res clip date.
                    DateTime dtEndDt = dtCurDt.AddDays(maxroom);
                    string strED = csDate.wFormatDate(dtEndDt, csDate.wDateFormat.DDMMYYYY, false);

                    string[] dateSplit = strSD.Split('/');
                    string[] dateSplitEnd = strED.Split('/');
                    string startDate = dateSplit[2] + "-" + dateSplit[1] + "-" + dateSplit[0];
                    string EndDate = dateSplitEnd[2] + "-" + dateSplitEnd[1] + "-" + dateSplitEnd[0];


                    //Create Root Element
                    XmlElement rootElement = xmldoc.CreateElement("OTA_HotelRateAmountNotifRQ");

                    // CurDt is expected as date and time separated by one space; the parts are
                    // rejoined with "T" for the OTA TimeStamp.
                    string[] arrTimeSpan = CurDt.Split(' ');
                    string arrTimeSD = arrTimeSpan[0];
                    string arrTimeSDT = arrTimeSpan[1];
                    arrTimeSD = arrTimeSD.Replace("/", "-");
                    crTimeSpan = arrTimeSD + "T" + arrTimeSDT;
                    DateTime TimeStamp1 = Convert.ToDateTime(CurDt);
                    // The EchoToken joins the date and time parts without padding, so hour 9 and
                    // minute 5 add "95" rather than "0905".
                    echotoken = TimeStamp1.Year.ToString() + TimeStamp1.Month.ToString() + TimeStamp1.Day.ToString() + TimeStamp1.Hour.ToString() + TimeStamp1.Minute.ToString() + TimeStamp1.Second.ToString();

                    // Once the root is appended here, xmldoc.ChildNodes.Count stays above zero, so
                    // the posting block further down runs whenever execution gets past the early
                    // returns.
                    xmldoc.AppendChild(rootElement);

                    // Both window bounds are turned into six-character yyMMdd strings so they
                    // compare correctly, as text, with the FROM_DT and TO_DT columns in the
                    // overlap query.
                    if (hotelCode.Trim() != "")
                    {
                        DateTime sdStr = dtCurDt;
                        string[] splWizSDate = sdStr.ToString(mmddyy ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                        if (splWizSDate[2].Length > 2)
                            splWizSDate[2] = splWizSDate[2].Substring(2, 2);

                        if (splWizSDate[0].Length == 1)
                            splWizSDate[0] = "0" + splWizSDate[0];

                        if (splWizSDate[1].Length == 1)
                            splWizSDate[1] = "0" + splWizSDate[1];

                        // Both branches assemble year, month, day in that order: with mmddyy the
                        // split parts are dd, MM, yy, and otherwise they are MM, dd, yy.
                        if (mmddyy == true)
                        {
                            sDateMin = splWizSDate[2] + splWizSDate[1] + splWizSDate[0];
                        }
                        else
                        {
                            sDateMin = splWizSDate[2] + splWizSDate[0] + splWizSDate[1];
                        }
                        DateTime edStr = dtEndDt;
                        string[] splWizEDate = edStr.ToString(mmddyy ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                        if (splWizEDate[2].Length > 2)
                            splWizEDate[2] = splWizEDate[2].Substring(2, 2);

                        if (splWizEDate[0].Length == 1)
                            splWizEDate[0] = "0" + splWizEDate[0];

                        if (splWizEDate[1].Length == 1)
                            splWizEDate[1] = "0" + splWizEDate[1];
                        if (mmddyy == true)
                        {
                            sDateMax = splWizEDate[2] + splWizEDate[1] + splWizEDate[0];
                        }
                        else
                        {
                            sDateMax = splWizEDate[2] + splWizEDate[0] + splWizEDate[1];
                        }

                        XmlElement RateAmountMessages = xmldoc.CreateElement("RateAmountMessages");
                        rootElement.AppendChild(RateAmountMessages);
                        bool isUpdated = false;
                        strRateSql = "";
                        int chkIsMult = 0;
                        // This block refreshes YYINTM0108, the stored copy of each tariff row's
                        // amounts, and sets allNew. Errors are logged, and the method then carries
                        // on with message building.
                        try
                        {
                            int chkRow = 0;

                            Hashtable ht = new Hashtable();

                            // Selects tariff rows that are not deleted, whose rate type is active
                            // and mapped for this hotel and channel, and whose room type is
                            // active, mapped and not PM, all in the configured currency.
                            crSql = "SELECT ROOM_TY_ID,RATE_TY_ID,CURRENCY_ID,FROM_DT,TO_DT,TAR_SINGLE,W_ADL1 FROM FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID = '" + crCompId
                                + "' AND (D_IND IS NULL OR D_IND =0) AND RATE_TY_ID IN (SELECT RATE_TY_ID FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + crCompId
                                + "'  AND A_IND IS NULL ) AND RATE_TY_ID IN (SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crCompId
                                + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode
                                + "' AND A_IND=1) AND ROOM_TY_ID IN  (SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId
                                + "' AND A_IND IS NULL AND ROOM_TY_ID NOT IN ('PM') AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId
                                + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1)) AND CURRENCY_ID = '" + currency.Trim() + "'";

                            // On incremental runs, only rows changed since the last send are
                            // compared; a full run keeps every row.
                            if (!lastupdate.Trim().Contains("1801/01/01"))
                                crSql += " AND UPDATE_DT>='" + lastupdate + "'";
                            objDb.wsOpenConnection(crConString);
                            DataTable _dt = objDb.wsGetRows(crSql);

                            // Full run: wiping the stored copies leaves every fetched row
                            // unmatched, so each is inserted again and allNew ends as "Y".
                            if (IsFull == true)
                            {
                                crSql = @"DELETE FROM YYINTM0108 WHERE COMPANY_ID='" + crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"'";
                                objDb.wsInsert(crSql);
                            }

                            crSql = @"SELECT COUNT(*) FROM YYINTM0108 WHERE COMPANY_ID='" + crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"'";
                            // Count of stored rows taken once before the loop; the inserts inside
                            // the loop do not change it.
                            int chkDtAvl = objDb.wsGetInt(crSql);

                            if (_dt.Rows.Count > 0)
                            {

                                for (int i = 0; i < _dt.Rows.Count; i++)
                                {
                                    // Empty amounts must be matched with IS NULL, because an
                                    // equality test against NULL never matches in SQL.
                                    if (_dt.Rows[i]["TAR_SINGLE"].ToString().Trim() == "")
                                        dtAmtSgl = " TAR_SINGLE IS NULL";
                                    else
                                        dtAmtSgl = "TAR_SINGLE ='" + _dt.Rows[i]["TAR_SINGLE"].ToString().Trim() + "'";

                                    if (_dt.Rows[i]["W_ADL1"].ToString().Trim() == "")
                                        dtAmtAdl1 = " W_ADL1 IS NULL";
                                    else
                                        dtAmtAdl1 = "W_ADL1 ='" + _dt.Rows[i]["W_ADL1"].ToString().Trim() + "'";

                                     // Counts stored rows with the same key, date range and both
                                     // amounts. Zero means the row is new or one of its amounts
                                     // changed.
                                     crSql = "SELECT COUNT(*) FROM YYINTM0108 WHERE COMPANY_ID='"
                                            + crCompId + "' AND INT_HOTEL_ID='"
                                            + crHotelCode + "' AND CM_ID='"
                                            + crGDSCode + "' AND ROOM_TY_ID ='"
                                            + _dt.Rows[i]["ROOM_TY_ID"].ToString().Trim() + "' AND RATE_TY_ID ='"
                                            + _dt.Rows[i]["RATE_TY_ID"].ToString().Trim() + "' AND CURRENCY_ID='"
                                            + _dt.Rows[i]["CURRENCY_ID"].ToString().Trim() + "' AND FROM_DT='"
                                            + _dt.Rows[i]["FROM_DT"].ToString().Trim()
                                            + "' AND TO_DT='" + _dt.Rows[i]["TO_DT"].ToString().Trim()
                                            + "' AND " + dtAmtSgl + " AND " + dtAmtAdl1;

                                    chkRow = objDb.wsGetInt(crSql);

                                    // A new or changed row replaces any stored row with the same
                                    // key and range and is then inserted. When the stored count
                                    // already equals the number of fetched rows, no row is
                                    // refreshed in this pass. Example: 3 rows fetched, 2 stored,
                                    // and one row with a new amount gives chkRow 0 and 2 != 3, so
                                    // that row is replaced.
                                    if (chkRow == 0 && chkDtAvl != _dt.Rows.Count)
                                    {
                                        crSql = @"DELETE FROM YYINTM0108 WHERE COMPANY_ID='" + crCompId + @"' AND INT_HOTEL_ID='"
                                            + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"' AND ROOM_TY_ID ='"
                                            + _dt.Rows[i]["ROOM_TY_ID"].ToString().Trim() + @"' AND RATE_TY_ID ='"
                                            + _dt.Rows[i]["RATE_TY_ID"].ToString().Trim() + @"' AND CURRENCY_ID='"
                                            + _dt.Rows[i]["CURRENCY_ID"].ToString().Trim() + @"' AND FROM_DT='"
                                            + _dt.Rows[i]["FROM_DT"].ToString().Trim()
                                            + @"' AND TO_DT='" + _dt.Rows[i]["TO_DT"].ToString().Trim() + @"' ";
                                        objDb.wsInsert(crSql);

                                        ht.Clear();
                                        ht.Add("COMPANY_ID", crCompId);
                                        ht.Add("INT_HOTEL_ID", crHotelCode);
                                        ht.Add("CM_ID", crGDSCode);
                                        ht.Add("ROOM_TY_ID", _dt.Rows[i]["ROOM_TY_ID"].ToString().Trim());
                                        ht.Add("RATE_TY_ID", _dt.Rows[i]["RATE_TY_ID"].ToString().Trim());
                                        ht.Add("CURRENCY_ID", _dt.Rows[i]["CURRENCY_ID"].ToString().Trim());
                                        ht.Add("FROM_DT", _dt.Rows[i]["FROM_DT"].ToString().Trim());
                                        ht.Add("TO_DT", _dt.Rows[i]["TO_DT"].ToString().Trim());
                                        ht.Add("#TAR_SINGLE", _dt.Rows[i]["TAR_SINGLE"].ToString().Trim());
                                        ht.Add("#W_ADL1", _dt.Rows[i]["W_ADL1"].ToString().Trim());
                                        ht.Add("C_DT", createdDt);

                                        // The insert statement is built by cDbUntility.wInsertQry
                                        // from the hashtable of column names and values; chkIsMult
                                        // counts the inserts.
                                        strRateSql = cDbUntility.wInsertQry("YYINTM0108", ht);
                                        objDb.wsInsert(strRateSql);
                                        chkIsMult++;

                                    }
                                }
                            }

                            // allNew is "Y" only when every fetched row was inserted, for example
                            // 10 fetched and 10 inserted after a full run's wipe. It is also "Y"
                            // when nothing was fetched, since 0 equals 0. "Y" makes every row
                            // below produce a message regardless of the amount comparison.
                            if (_dt.Rows.Count == chkIsMult)
                                allNew = "Y";
                            else
                                allNew = "";

                            chkIsMult = 0;
                            objDb.wsCloseConnection();
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                ClsDataBaseLog objError = new ClsDataBaseLog();
                                objError.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode);
                            }
                            catch (Exception z) { }
                        }

                        // Distinct currency, room and rate combinations that pass the same filters
                        // as the refresh query, plus the currency's ISO code and the WK_ID and
                        // A5_ID columns, which decide whether amounts are labelled before or after
                        // tax.
                        crSql = "SELECT DISTINCT A.CURRENCY_ID AS 'CRID',A.ROOM_TY_ID AS 'RMID',A.RATE_TY_ID AS 'RTID',B.ISO_CD3,WK_ID AS T_ID,A5_ID as TRF_INC_TAX FROM FO_ROOM_TYPE_TARIFF A LEFT OUTER JOIN MST_CURRENCY B ON A.CURRENCY_ID =B.CURRENCY_ID WHERE A.COMPANY_ID = '"
                               + crCompId + "' AND (A.D_IND IS NULL OR A.D_IND =0) AND A.RATE_TY_ID IN (SELECT RATE_TY_ID FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '"
                               + crCompId + "' AND A_IND IS NULL) AND A.RATE_TY_ID IN (SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='"
                               + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1) AND A.ROOM_TY_ID IN  (SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='"
                               + crCompId + "' AND A_IND IS NULL AND ROOM_TY_ID NOT IN ('PM') AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='"
                               + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1)) AND A.CURRENCY_ID = '" + currency + "'";

                        if (!lastupdate.Trim().Contains("1801/01/01"))
                            crSql += " AND A.UPDATE_DT>='" + lastupdate + "'";
                        objDb.wsOpenConnection(crConString);

                        DataTable sqlDt = objDb.wsGetRows(crSql);


                        // With no qualifying combination the run ends here, before RT_UDT is
                        // moved, so the next incremental run looks at the same period again.
                        if (sqlDt.Rows.Count == 0)
                        {
                            return "Records Not Available";
                        }

                        // The filter above gives every row the same currency, so the first row's
                        // ISO code is used as the CurrencyCode of every Rate.
                        crSql = @"SELECT ISO_CD3 FROM MST_CURRENCY WHERE CURRENCY_ID='" + sqlDt.Rows[0]["CRID"].ToString().Trim() + @"'";
                        objDb.wsOpenConnection(crConString);
                        string isoCD = objDb.wsGetVal(crSql);
                        objDb.wsCloseConnection();

                        // Pairs every mapped room type with every mapped rate id for this hotel
                        // and channel, each tagged with the configured currency so it can be
                        // matched against sqlDt on currency, room and rate.
                        crSql = @" SELECT '" + currency + "' AS CRID, A.RM_TY AS RMID, B.RATE_ID AS RTID FROM YYINTM0107 A INNER JOIN YYINTM0106 B ON A.COMPANY_ID=B.COMPANY_ID AND A.INT_HOTEL_ID=B.INT_HOTEL_ID AND A.CM_ID=B.CM_ID WHERE A.COMPANY_ID='"
                                    + crCompId + @"' AND A.INT_HOTEL_ID='" + crHotelCode + @"' AND A.CM_ID='" + crGDSCode + @"' AND A.A_IND=1 AND B.A_IND=1";

                        objDb.wsOpenConnection(crConString);
                        DataTable dtRm = objDb.wsGetRows(crSql);
                        objDb.wsCloseConnection();

                        bool HeaderFinished = false;
                        bool DatesFinished = false;

                        if (sqlDt != null && sqlDt.Rows.Count != 0)
                        {
                            if (dtRm != null && dtRm.Rows.Count != 0)
                            {
                                for (int i = 0; i < sqlDt.Rows.Count; i++)
                                {
                                    for (int j = 0; j < dtRm.Rows.Count; j++)
                                    {
                                        // A sqlDt combination is processed once for each dtRm row
                                        // with the same currency, room and rate.
                                        if (sqlDt.Rows[i]["CRID"].ToString().Trim() == dtRm.Rows[j]["CRID"].ToString().Trim() && sqlDt.Rows[i]["RMID"].ToString().Trim() == dtRm.Rows[j]["RMID"].ToString().Trim() && sqlDt.Rows[i]["RTID"].ToString().Trim() == dtRm.Rows[j]["RTID"].ToString().Trim())
                                        {

                                            HeaderFinished = true;

                                            // Tariff_IncTax is normalised: "01" or empty becomes
                                            // "", and anything else becomes "1". Together with
                                            // chargeLogic it picks the amount attribute name
                                            // below.
                                            Tariff_IncTax = sqlDt.Rows[i]["T_ID"].ToString().Trim();
                                            chargeLogic = sqlDt.Rows[i]["TRF_INC_TAX"].ToString().Trim();
                                            if (Tariff_IncTax == "01" || Tariff_IncTax == "")
                                                Tariff_IncTax = "";
                                            else
                                                Tariff_IncTax = "1";

                                            // Fetches every tariff row of this room and rate whose
                                            // range overlaps the window, meaning it starts inside
                                            // it, ends inside it or covers it entirely, compared
                                            // as yyMMdd text. This query has no UPDATE_DT filter;
                                            // whether a row is sent is decided by the YYINTM0108
                                            // comparison.
                                            crSql = " SELECT * FROM FO_ROOM_TYPE_TARIFF A INNER JOIN FO_ROOM_RATE_TYPE B " +
                                                " ON A.COMPANY_ID = B.COMPANY_ID AND A.RATE_TY_ID = B.RATE_TY_ID WHERE " +
                                                " A.COMPANY_ID = '" + crCompId + @"' AND " +
                                                " A.ROOM_TY_ID = '" + dtRm.Rows[j]["RMID"].ToString().Trim() +
                                                @"' AND A.RATE_TY_ID = '" + dtRm.Rows[j]["RTID"].ToString().Trim() +
                                                @"' AND ((FROM_DT BETWEEN '" + sDateMin + "' AND '" + sDateMax + "' OR TO_DT BETWEEN '"
                                                   + sDateMin + "' AND '" + sDateMax + "') " +
                                                " OR (FROM_DT <='" + sDateMin + "' AND TO_DT>='" + sDateMax + "')) AND " +
                                                " (B.A_IND IS NULL OR B.A_IND = 2)";
                                            objDb.wsOpenConnection(crConString);
                                            DataTable dt2 = objDb.wsGetRows(crSql);
                                            objDb.wsCloseConnection();

                                            if (dt2 != null || dt2.Rows.Count != 0)
                                            {
                                                XmlElement RateAmountMessage = null;

                                                for (int m = 0; m < dt2.Rows.Count; m++)
                                                {
                                                    // sndate and enddate are rewritten to yyyy-MM-dd and
                                                    // clipped below, while rowFromDt and rowToDt keep
                                                    // the raw column values for the resync list.
                                                    string sndate = dt2.Rows[m]["FROM_DT"].ToString().Trim();
                                                    string enddate = dt2.Rows[m]["TO_DT"].ToString().Trim();
                                                    string Currency = dt2.Rows[m]["CURRENCY_ID"].ToString().Trim();
                                                    string RoomCode = dt2.Rows[m]["A2_ID"].ToString().Trim();
                                                    rowFromDt = dt2.Rows[m]["FROM_DT"].ToString().Trim();
                                                    rowToDt = dt2.Rows[m]["TO_DT"].ToString().Trim();
                                                    string minDt = sndate;

                                                    // Current amounts. An empty column leaves Dtar1 or
                                                    // Wtar1 at its previous value, which is zero at the
                                                    // start and after any row that reached the reset at
                                                    // the end of its branch.
                                                    if (!string.IsNullOrEmpty(dt2.Rows[m]["TAR_SINGLE"].ToString()))
                                                        Dtar1 = Convert.ToDouble(dt2.Rows[m]["TAR_SINGLE"].ToString());
                                                    if (!string.IsNullOrEmpty(dt2.Rows[m]["W_ADL1"].ToString()))
                                                        Wtar1 = Convert.ToDouble(dt2.Rows[m]["W_ADL1"].ToString());

                                                    if (dt2.Rows[m]["TAR_SINGLE"].ToString().Trim() == "")
                                                        dtAmtSgl = " TAR_SINGLE IS NULL";
                                                    else
                                                        dtAmtSgl = "TAR_SINGLE ='" + dt2.Rows[m]["TAR_SINGLE"].ToString().Trim() + "'";

                                                    if (dt2.Rows[m]["W_ADL1"].ToString().Trim() == "")
                                                        dtAmtAdl1 = " W_ADL1 IS NULL";
                                                    else
                                                        dtAmtAdl1 = "W_ADL1 ='" + dt2.Rows[m]["W_ADL1"].ToString().Trim() + "'";

                                                    try
                                                    {
                                                        objDb.wsOpenConnection(crConString);

                                                        // Looks for a stored copy whose amounts equal the
                                                        // current ones. A hit sets Dtar2 and Wtar2 to those
                                                        // same amounts and upInd to the stored UP_IND, so
                                                        // the change tests then depend on UP_IND and allNew.
                                                        // Without a hit, Dtar2 and Wtar2 keep their earlier
                                                        // values.
                                                        crSql = @"SELECT TAR_SINGLE, W_ADL1,ISNULL(UP_IND,0) AS UP_IND FROM YYINTM0108 WHERE COMPANY_ID='"
                                                                + crCompId + "' AND INT_HOTEL_ID='"
                                                                + crHotelCode + "' AND CM_ID='"
                                                                + crGDSCode + "' AND ROOM_TY_ID ='"
                                                                + dt2.Rows[m]["ROOM_TY_ID"].ToString().Trim() + "' AND RATE_TY_ID ='"
                                                                + dt2.Rows[m]["RATE_TY_ID"].ToString().Trim() + "' AND CURRENCY_ID='"
                                                                + dt2.Rows[m]["CURRENCY_ID"].ToString().Trim() + "' AND FROM_DT='"
                                                                + dt2.Rows[m]["FROM_DT"].ToString().Trim()
                                                                + "' AND " + dtAmtSgl + " AND " + dtAmtAdl1;

                                                        dtAmm = objDb.wsGetRows(crSql);

                                                        if (dtAmm.Rows.Count > 0)
                                                        {
                                                            if (!string.IsNullOrEmpty(dtAmm.Rows[0]["TAR_SINGLE"].ToString()))
                                                                Dtar2 = Convert.ToDouble(dtAmm.Rows[0]["TAR_SINGLE"].ToString());
                                                            if (!string.IsNullOrEmpty(dtAmm.Rows[0]["W_ADL1"].ToString()))
                                                                Wtar2 = Convert.ToDouble(dtAmm.Rows[0]["W_ADL1"].ToString());
                                                            upInd = Convert.ToInt32(dtAmm.Rows[0]["UP_IND"].ToString());
                                                        }

                                                        objDb.wsCloseConnection();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        try
                                                        {
                                                            ClsDataBaseLog objError = new ClsDataBaseLog();
                                                            objError.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode);
                                                        }
                                                        catch (Exception z) { }
                                                    }

                                                    #region Update Logic
                                                    try
                                                    {
                                                        // Six-character yyMMdd values become yyyy-MM-dd:
                                                        // "20" is prefixed to the first two digits, followed
                                                        // by month and day.
                                                        sndate = "20" + sndate.Substring(0, 2) + "-" + sndate.Substring(2, 2) + "-" + sndate.Substring(4, 2);
                                                        enddate = "20" + enddate.Substring(0, 2) + "-" + enddate.Substring(2, 2) + "-" + enddate.Substring(4, 2);
                                                        // amountType and Id_Res are shared by all rows, so
                                                        // they are converted only on the first pass;
                                                        // converting the converted text again would cut the
                                                        // wrong characters.
                                                        if (!DatesFinished)
                                                        {
                                                            amountType = "20" + amountType.Substring(0, 2) + "-" + amountType.Substring(2, 2) + "-" + amountType.Substring(4, 2);
                                                            Id_Res = "20" + Id_Res.Substring(0, 2) + "-" + Id_Res.Substring(2, 2) + "-" + Id_Res.Substring(4, 2);
                                                            DatesFinished = true;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        try
                                                        {
                                                            ClsDataBaseLog objError = new ClsDataBaseLog();
                                                            objError.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode);
                                                        }
                                                        catch (Exception z) { }
                                                    }

                                                    DateTime date1;
                                                    DateTime date2;
                                                    DateTime date3;
                                                    DateTime date4;

                                                    // date1 and date2 are the row's raw range, date3 is
                                                    // today and date4 is the window end.
                                                    date1 = Convert.ToDateTime(sndate);
                                                    date2 = Convert.ToDateTime(enddate);
                                                    date3 = Convert.ToDateTime(amountType);
                                                    date4 = Convert.ToDateTime(Id_Res);

                                                    // A row that starts before today is sent from today:
                                                    // minDt switches to todayDt, still in yyMMdd, so the
                                                    // conversion below handles both cases. A row ending
                                                    // after the window end is cut to that end.
                                                    if (date1 < date3)
                                                    {
                                                        sndate = amountType;
                                                        minDt = todayDt;
                                                    }
                                                    if (date2 > date4)
                                                        enddate = Id_Res;

                                                    // date1 and date2 still hold the unclipped range, so
                                                    // this checks that the raw FROM_DT is not after
                                                    // TO_DT.
                                                    if (date1 <= date2)
                                                    {

                                                        try
                                                        {
                                                            // minDt is yyMMdd here, either the row's FROM_DT or
                                                            // today, and becomes yyyy-MM-dd for the Start
                                                            // attribute.
                                                            minDt = "20" + minDt.Substring(0, 2) + "-" + minDt.Substring(2, 2) + "-" + minDt.Substring(4, 2);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            try
                                                            {
                                                                ClsDataBaseLog objError = new ClsDataBaseLog();
                                                                objError.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode);
                                                            }
                                                            catch (Exception z) { }
                                                        }

                                                        // A row is sent only if its clipped start is within
                                                        // 400 days of today and the row has not ended before
                                                        // today.
                                                        DateTime date5 = Convert.ToDateTime(minDt);
                                                        DateTime date6 = Convert.ToDateTime(date3).AddDays(400);
                                                        if (date5 <= date6 && date2 >= date3)
                                                        {
                                                            // Channel-side codes: the A_ID of the room mapping
                                                            // becomes InvTypeCode and the A_ID of the rate
                                                            // mapping becomes RatePlanCode.
                                                            crSql = @"SELECT A_ID FROM YYINTM0107 WHERE COMPANY_ID='" +
                                                                            crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"' AND A_IND=1 AND RM_TY='" +
                                                                            dtRm.Rows[j]["RMID"].ToString().Trim()
                                                                            + @"'";

                                                            objDb.wsOpenConnection(crConString);
                                                            string roomType = objDb.wsGetVal(crSql);
                                                            objDb.wsCloseConnection();

                                                            crSql = @"SELECT A_ID FROM YYINTM0106 WHERE COMPANY_ID='" +
                                                                        crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"' AND A_IND=1 AND RATE_ID='" +
                                                                        dtRm.Rows[j]["RTID"].ToString().Trim()
                                                                    + @"'";

                                                            objDb.wsOpenConnection(crConString);
                                                            string rateType = objDb.wsGetVal(crSql);
                                                            objDb.wsCloseConnection();
                                                            string mybRefDt = string.Empty;

                                                            // IsWeekDay is set when any of the seven day flags
                                                            // is "1"; such rows are split below into two
                                                            // messages, one per price.
                                                            if (dt2.Rows[m]["W_1"].ToString().Trim() == "1")
                                                                IsWeekDay = true;
                                                            if (dt2.Rows[m]["W_2"].ToString().Trim() == "1")
                                                                IsWeekDay = true;
                                                            if (dt2.Rows[m]["W_3"].ToString().Trim() == "1")
                                                                IsWeekDay = true;
                                                            if (dt2.Rows[m]["W_4"].ToString().Trim() == "1")
                                                                IsWeekDay = true;
                                                            if (dt2.Rows[m]["W_5"].ToString().Trim() == "1")
                                                                IsWeekDay = true;
                                                            if (dt2.Rows[m]["W_6"].ToString().Trim() == "1")
                                                                IsWeekDay = true;
                                                            if (dt2.Rows[m]["W_7"].ToString().Trim() == "1")
                                                                IsWeekDay = true;

                                                            // Attribute name for the amount: Tariff_IncTax ""
                                                            // with chargeLogic "1" or "" gives AmountBeforeTax,
                                                            // "1" with "1" gives AmountAfterTax, and "1" with ""
                                                            // gives AmountBeforeTax.
                                                            if (Tariff_IncTax == "" && (chargeLogic == "1" || chargeLogic == ""))
                                                            {
                                                                mybRefDt = "AmountBeforeTax";
                                                            }
                                                            else if (Tariff_IncTax == "1" && chargeLogic == "1")
                                                            {
                                                                mybRefDt = "AmountAfterTax";
                                                            }
                                                            else if (Tariff_IncTax == "1" && chargeLogic == "")
                                                            {
                                                                mybRefDt = "AmountBeforeTax";
                                                            }

                                                            // Every row that reaches this point is listed as
                                                            // hotel~room~rate~currency~from~to followed by a
                                                            // comma, whether or not a message follows. The list
                                                            // is carried as RTLIST and used by
                                                            // UpdateForRateReSync after a failed post.
                                                            strRatePost = strRatePost + crHotelCode.Trim() + "~" + dtRm.Rows[j]["RMID"].ToString().Trim() + "~" + dtRm.Rows[j]["RTID"].ToString().Trim() + "~" + Currency + "~" + rowFromDt + "~" + rowToDt + ",";

                                                            // A row with no day flag sends one message with
                                                            // TAR_SINGLE for the whole range, when the amount
                                                            // changed, allNew is "Y" or the stored copy is not
                                                            // yet flagged as sent (UP_IND 0).
                                                            if (IsWeekDay == false)
                                                            {
                                                                if (Dtar1 != Dtar2 || allNew == "Y" || upInd == 0)
                                                                {

                                                                    // Each message holds a StatusApplicationControl with
                                                                    // the channel codes and one Rate with Start, End,
                                                                    // CurrencyCode and a single BaseByGuestAmt; the
                                                                    // flattening step later relies on this fixed shape.
                                                                    RateAmountMessage = xmldoc.CreateElement("RateAmountMessage");
                                                                    RateAmountMessages.AppendChild(RateAmountMessage);

                                                                    XmlElement StatusApplicationControl = xmldoc.CreateElement("StatusApplicationControl");
                                                                    StatusApplicationControl.SetAttribute("InvTypeCode", roomType.Trim());
                                                                    StatusApplicationControl.SetAttribute("RatePlanCode", rateType.Trim());
                                                                    RateAmountMessage.AppendChild(StatusApplicationControl);

                                                                    XmlElement Rates = xmldoc.CreateElement("Rates");
                                                                    RateAmountMessage.AppendChild(Rates);

                                                                    XmlElement Rate = xmldoc.CreateElement("Rate");
                                                                    // Start is minDt, which is today for ranges already
                                                                    // running, and End is the clipped enddate, both in
                                                                    // yyyy-MM-dd.
                                                                    Rate.SetAttribute("Start", minDt);
                                                                    Rate.SetAttribute("End", enddate);
                                                                    Rate.SetAttribute("CurrencyCode", isoCD.Trim());
                                                                    Rates.AppendChild(Rate);

                                                                    double totalAmt_1 = 0;
                                                                    if (dt2.Rows[m]["TAR_SINGLE"].ToString().Trim() != "")
                                                                        totalAmt_1 = Convert.ToDouble(dt2.Rows[m]["TAR_SINGLE"].ToString().Trim());

                                                                    XmlElement BaseByGuestAmts = xmldoc.CreateElement("BaseByGuestAmts");
                                                                    Rate.AppendChild(BaseByGuestAmts);

                                                                    XmlElement BaseByGuestAmt = xmldoc.CreateElement("BaseByGuestAmt");
                                                                    // The amount is written with two decimals, so 85
                                                                    // becomes "85.00"; an empty TAR_SINGLE sends "0.00".
                                                                    BaseByGuestAmt.SetAttribute(mybRefDt, totalAmt_1.ToString("0.00"));
                                                                    BaseByGuestAmts.AppendChild(BaseByGuestAmt);

                                                                    // Marks the stored copy as sent with the current
                                                                    // amount so that an unchanged row is skipped next
                                                                    // time; the match ignores TO_DT.
                                                                    crSql = @"UPDATE YYINTM0108 SET TAR_SINGLE=" +
                                                                            Dtar1 + @",UP_IND=1,U_DT=GETDATE() WHERE COMPANY_ID='" +
                                                                            crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"' AND ROOM_TY_ID ='"
                                                                            + dt2.Rows[m]["ROOM_TY_ID"].ToString().Trim()
                                                                            + @"' AND RATE_TY_ID ='" + dt2.Rows[m]["RATE_TY_ID"].ToString().Trim()
                                                                            + @"' AND CURRENCY_ID='" + dt2.Rows[m]["CURRENCY_ID"].ToString().Trim()
                                                                            + @"' AND FROM_DT='" + dt2.Rows[m]["FROM_DT"].ToString().Trim()
                                                                            + @"' ";
                                                                    objDb.wsOpenConnection(crConString);
                                                                    objDb.wsInsert(crSql);
                                                                    objDb.wsCloseConnection();

                                                                }

                                                            }
                                                            else
                                                            {
                                                                // A row with day flags sends two messages for the
                                                                // same range. The first (k 0) carries TAR_SINGLE
                                                                // with each unflagged day set to "1"; the second (k
                                                                // 1) carries W_ADL1 with each flagged day set to
                                                                // "1". Example: if only W_6 and W_7 are "1", the
                                                                // first message has Mon to Fri "1" and Sat, Sun "0",
                                                                // and the second has the reverse.
                                                                if (Wtar1 != Wtar2 || allNew == "Y" || upInd == 0)
                                                                {
                                                                    for (int k = 0; k < 2; ++k)
                                                                    {
                                                                        RateAmountMessage = xmldoc.CreateElement("RateAmountMessage");
                                                                        RateAmountMessages.AppendChild(RateAmountMessage);

                                                                        XmlElement StatusApplicationControl = xmldoc.CreateElement("StatusApplicationControl");
                                                                        StatusApplicationControl.SetAttribute("InvTypeCode", roomType.Trim());
                                                                        StatusApplicationControl.SetAttribute("RatePlanCode", rateType.Trim());
                                                                        RateAmountMessage.AppendChild(StatusApplicationControl);

                                                                        XmlElement Rates = xmldoc.CreateElement("Rates");
                                                                        RateAmountMessage.AppendChild(Rates);

                                                                        XmlElement Rate = xmldoc.CreateElement("Rate");
                                                                        Rate.SetAttribute("Start", minDt);
                                                                        Rate.SetAttribute("End", enddate);
                                                                        Rate.SetAttribute("CurrencyCode", isoCD.Trim());
                                                                        // A flag value other than "1", "0" or empty sets no
                                                                        // attribute for that day in either message.
                                                                        if (dt2.Rows[m]["W_1"].ToString().Trim() == "1")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Mon", "0");
                                                                            else
                                                                                Rate.SetAttribute("Mon", "1");
                                                                        }
                                                                        else if (dt2.Rows[m]["W_1"].ToString().Trim() == "0" || dt2.Rows[m]["W_1"].ToString().Trim() == "")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Mon", "1");
                                                                            else
                                                                                Rate.SetAttribute("Mon", "0");
                                                                        }

                                                                        if (dt2.Rows[m]["W_2"].ToString().Trim() == "1")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Tue", "0");
                                                                            else
                                                                                Rate.SetAttribute("Tue", "1");
                                                                        }
                                                                        else if (dt2.Rows[m]["W_2"].ToString().Trim() == "0" || dt2.Rows[m]["W_2"].ToString().Trim() == "")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Tue", "1");
                                                                            else
                                                                                Rate.SetAttribute("Tue", "0");
                                                                        }
                                                                        if (dt2.Rows[m]["W_3"].ToString().Trim() == "1")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Weds", "0");
                                                                            else
                                                                                Rate.SetAttribute("Weds", "1");
                                                                        }
                                                                        else if (dt2.Rows[m]["W_3"].ToString().Trim() == "0" || dt2.Rows[m]["W_3"].ToString().Trim() == "")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Weds", "1");
                                                                            else
                                                                                Rate.SetAttribute("Weds", "0");
                                                                        }

                                                                        if (dt2.Rows[m]["W_4"].ToString().Trim() == "1")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Thur", "0");
                                                                            else
                                                                                Rate.SetAttribute("Thur", "1");
                                                                        }
                                                                        else if (dt2.Rows[m]["W_4"].ToString().Trim() == "0" || dt2.Rows[m]["W_4"].ToString().Trim() == "")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Thur", "1");
                                                                            else
                                                                                Rate.SetAttribute("Thur", "0");
                                                                        }

                                                                        if (dt2.Rows[m]["W_5"].ToString().Trim() == "1")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Fri", "0");
                                                                            else
                                                                                Rate.SetAttribute("Fri", "1");
                                                                        }
                                                                        else if (dt2.Rows[m]["W_5"].ToString().Trim() == "0" || dt2.Rows[m]["W_5"].ToString().Trim() == "")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Fri", "1");
                                                                            else
                                                                                Rate.SetAttribute("Fri", "0");
                                                                        }
                                                                        if (dt2.Rows[m]["W_6"].ToString().Trim() == "1")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Sat", "0");
                                                                            else
                                                                                Rate.SetAttribute("Sat", "1");
                                                                        }
                                                                        else if (dt2.Rows[m]["W_6"].ToString().Trim() == "0" || dt2.Rows[m]["W_6"].ToString().Trim() == "")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Sat", "1");
                                                                            else
                                                                                Rate.SetAttribute("Sat", "0");
                                                                        }

                                                                        if (dt2.Rows[m]["W_7"].ToString().Trim() == "1")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Sun", "0");
                                                                            else
                                                                                Rate.SetAttribute("Sun", "1");
                                                                        }
                                                                        else if (dt2.Rows[m]["W_7"].ToString().Trim() == "0" || dt2.Rows[m]["W_7"].ToString().Trim() == "")
                                                                        {
                                                                            if (k == 0)
                                                                                Rate.SetAttribute("Sun", "1");
                                                                            else
                                                                                Rate.SetAttribute("Sun", "0");
                                                                        }

                                                                        Rates.AppendChild(Rate);

                                                                        // k 0 takes TAR_SINGLE and k 1 takes W_ADL1; an
                                                                        // empty column sends "0.00".
                                                                        double totalAmt_1 = 0;
                                                                        if (k == 0)
                                                                        {
                                                                            if (dt2.Rows[m]["TAR_SINGLE"].ToString().Trim() != "")
                                                                                totalAmt_1 = Convert.ToDouble(dt2.Rows[m]["TAR_SINGLE"].ToString().Trim());
                                                                        }
                                                                        else
                                                                        {
                                                                            if (dt2.Rows[m]["W_ADL1"].ToString().Trim() != "")
                                                                                totalAmt_1 = Convert.ToDouble(dt2.Rows[m]["W_ADL1"].ToString().Trim());
                                                                        }

                                                                        XmlElement BaseByGuestAmts = xmldoc.CreateElement("BaseByGuestAmts");
                                                                        Rate.AppendChild(BaseByGuestAmts);

                                                                        XmlElement BaseByGuestAmt = xmldoc.CreateElement("BaseByGuestAmt");
                                                                        BaseByGuestAmt.SetAttribute(mybRefDt, totalAmt_1.ToString("0.00"));
                                                                        BaseByGuestAmts.AppendChild(BaseByGuestAmt);
                                                                    }

                                                                    // Same as the single-price case but for W_ADL1; the
                                                                    // stored TAR_SINGLE is not changed here.
                                                                    crSql = @"UPDATE YYINTM0108 SET W_ADL1=" +
                                                                            Wtar1 + @",UP_IND=1,U_DT=GETDATE()  WHERE COMPANY_ID='" +
                                                                            crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"' AND ROOM_TY_ID ='"
                                                                            + dt2.Rows[m]["ROOM_TY_ID"].ToString().Trim()
                                                                            + @"' AND RATE_TY_ID ='" + dt2.Rows[m]["RATE_TY_ID"].ToString().Trim()
                                                                            + @"' AND CURRENCY_ID='" + dt2.Rows[m]["CURRENCY_ID"].ToString().Trim()
                                                                            + @"' AND FROM_DT='" + dt2.Rows[m]["FROM_DT"].ToString().Trim()
                                                                            + @"' ";
                                                                    objDb.wsOpenConnection(crConString);
                                                                    objDb.wsInsert(crSql);
                                                                    objDb.wsCloseConnection();
                                                                }

                                                            }

                                                            // Resets the per-row day flag and amounts so the
                                                            // next row's split and comparison do not inherit
                                                            // this row's values.
                                                            IsWeekDay = false;
                                                            Dtar2 = 0; Wtar2 = 0; Dtar1 = 0;
                                                        }
                                                    }
                                                    #endregion
                                                }
                                            }
                                        }
                                    }
                                }

                                if (HeaderFinished && isUpdated)
                                {
                                    crSql = @"UPDATE YYINTM0101 SET ROLLOVER_DT= " + strGmtNowSql + " WHERE COMPANY_ID='"
                                        + crCompId.Trim() + @"' AND CM_ID='" + crGDSCode + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND A_IND=1";
                                    objDb.wsOpenConnection(crConString);
                                    objDb.wsInsert(crSql);
                                    objDb.wsCloseConnection();
                                }
                            }

                        }
                    }

                    bool isPosted = false;
                    XmlDocument xmlFinal = new XmlDocument();
                    // The RTLIST element appended here carries the resync list and is read back as
                    // getRtSet, which goes to every batch.
                    if (xmldoc.ChildNodes.Count > 0)
                    {
                        XmlElement rtStr = xmldoc.CreateElement("RTLIST");
                        rtStr.InnerText = strRatePost;
                        rootElement.AppendChild(rtStr);
                        isPosted = true;
                        string getRtSet = "";

                        XmlNode xn = xmldoc.SelectSingleNode("//RTLIST");
                        if (xn != null)
                        {
                            getRtSet = xn.InnerXml.ToString();
                        }

                        // Reading the XML into a DataSet gives one table per element type. Each
                        // RateAmountMessage yields one row in Rates, StatusApplicationControl,
                        // Rate and BaseByGuestAmt, so row i of each table belongs to the same
                        // message, which the loop relies on.
                        System.IO.StringReader reader = new System.IO.StringReader(xmldoc.InnerXml.ToString());
                        DataSet workSet = new DataSet();
                        workSet.ReadXml(reader);

                        // tblRates is null when no message was built, for example when hotelCode
                        // was empty or nothing changed; then nothing is posted.
                        DataTable tblRates = workSet.Tables["Rates"];
                        DataTable tblStatus = workSet.Tables["StatusApplicationControl"];
                        DataTable tblRate = workSet.Tables["Rate"];
                        DataTable tblAmount = workSet.Tables["BaseByGuestAmt"];

                        string rMID = "", rMid1 = "";
                        string rTId = "", rTid1 = "";
                        string start = "";
                        string end = "";
                        string amount = "";
                        string amount1 = "";
                        string curcode = "";

                        string Mon = "", Tue = "", Wed = "", Thu = "", Fri = "", Sat = "", Sun = "";
                        DateTime dt1 = Convert.ToDateTime(CurDt);
                        DateTime dt2 = Convert.ToDateTime(CurDt);
                        DateTime dt3 = Convert.ToDateTime(CurDt);

                        DataTable dtXml = new DataTable();
                        dtXml.Columns.Add("RmTyID");
                        dtXml.Columns.Add("RtTyId");
                        dtXml.Columns.Add("StartDt");
                        dtXml.Columns.Add("EndDt");
                        dtXml.Columns.Add("Amount");
                        dtXml.Columns.Add("CurrencyCode");
                        dtXml.Columns.Add("Mon");
                        dtXml.Columns.Add("Tue");
                        dtXml.Columns.Add("Wed");
                        dtXml.Columns.Add("Thu");
                        dtXml.Columns.Add("Fri");
                        dtXml.Columns.Add("Sat");
                        dtXml.Columns.Add("Sun");

                        if (tblRates != null)
                        {
                            if (tblRates.Rows.Count > 0)
                            {
                                for (int i = 0; i < tblRates.Rows.Count; i++)
                                {
                                    // Row i of each table is read by position, which depends on
                                    // every message having exactly one of each element.
                                    rMID = tblStatus.Rows[i]["InvTypeCode"].ToString().Trim();
                                    rTId = tblStatus.Rows[i]["RatePlanCode"].ToString().Trim();
                                    start = tblRate.Rows[i]["Start"].ToString().Trim();
                                    end = tblRate.Rows[i]["End"].ToString().Trim();

                                    dt1 = Convert.ToDateTime(start);
                                    dt2 = Convert.ToDateTime(end);

                                    // The first column of BaseByGuestAmt is whichever amount
                                    // attribute name appeared first in the document. An empty
                                    // value there means this message used the other name, taken
                                    // from the second column. The amount is stored as "value~name"
                                    // so the rebuild can restore the attribute and merging only
                                    // joins ranges with the same name and value.
                                    DataColumn tempcol = tblAmount.Columns[0];
                                    amount = tblAmount.Rows[i][tempcol.ColumnName].ToString().Trim();

                                    if (amount != "")
                                    {
                                        tempcol = tblAmount.Columns[0];
                                        amount = tblAmount.Rows[i][tempcol.ColumnName].ToString().Trim() + "~" + tempcol.ColumnName;
                                    }
                                    else
                                    {
                                        tempcol = tblAmount.Columns[1];
                                        amount = tblAmount.Rows[i][tempcol.ColumnName].ToString().Trim() + "~" + tempcol.ColumnName;
                                    }

                                    curcode = tblRate.Rows[i]["CurrencyCode"].ToString().Trim();
                                    // The Rate table has day columns only when some message had
                                    // day attributes; Start, End, CurrencyCode and the two key
                                    // columns added by DataSet inference make up five. A message
                                    // without days reads empty strings there and gets no day
                                    // attributes in the rebuild.
                                    if (tblRate.Columns.Count > 5)
                                    {
                                        if (tblRate.Rows[i]["Mon"] != null)
                                            Mon = tblRate.Rows[i]["Mon"].ToString().Trim();

                                        if (tblRate.Rows[i]["Tue"] != null)
                                            Tue = tblRate.Rows[i]["Tue"].ToString().Trim();

                                        if (tblRate.Rows[i]["Weds"] != null)
                                            Wed = tblRate.Rows[i]["Weds"].ToString().Trim();

                                        if (tblRate.Rows[i]["Thur"] != null)
                                            Thu = tblRate.Rows[i]["Thur"].ToString().Trim();

                                        if (tblRate.Rows[i]["Fri"] != null)
                                            Fri = tblRate.Rows[i]["Fri"].ToString().Trim();

                                        if (tblRate.Rows[i]["Sat"].ToString() != null)
                                            Sat = tblRate.Rows[i]["Sat"].ToString().Trim();

                                        if (tblRate.Rows[i]["Sun"] != null)
                                            Sun = tblRate.Rows[i]["Sun"].ToString().Trim();
                                    }
                                    else
                                    {
                                        Mon = "";
                                        Tue = "";
                                        Wed = "";
                                        Thu = "";
                                        Fri = "";
                                        Sat = "";
                                        Sun = "";
                                    }


                                    // Consecutive messages are merged into one row when room, rate
                                    // and amount string match and the start is the day after the
                                    // previous end; dt3 holds that expected next start. Example: a
                                    // range ending on day 10 followed by one starting on day 11 at
                                    // the same price becomes one row that ends where the second
                                    // range ends.
                                    if (i == 0)
                                    {
                                        DataRow NewRow = dtXml.NewRow();
                                        NewRow["RmTyID"] = rMID;
                                        NewRow["RtTyId"] = rTId;
                                        NewRow["StartDt"] = start;
                                        NewRow["EndDt"] = end;
                                        NewRow["Amount"] = amount;
                                        NewRow["CurrencyCode"] = curcode;
                                        NewRow["Mon"] = Mon;
                                        NewRow["Tue"] = Tue;
                                        NewRow["Wed"] = Wed;
                                        NewRow["Thu"] = Thu;
                                        NewRow["Fri"] = Fri;
                                        NewRow["Sat"] = Sat;
                                        NewRow["Sun"] = Sun;
                                        dtXml.Rows.Add(NewRow);
                                        rMid1 = rMID;
                                        rTid1 = rTId;
                                        dt3 = Convert.ToDateTime(end).AddDays(1);
                                        amount1 = amount;
                                    }
                                    else
                                    {
                                        if (rMid1 != rMID || rTid1 != rTId || dt1 != dt3 || amount1 != amount)
                                        {
                                            DataRow NewRow = dtXml.NewRow();
                                            NewRow["RmTyID"] = rMID;
                                            NewRow["RtTyId"] = rTId;
                                            NewRow["StartDt"] = start;
                                            NewRow["EndDt"] = end;
                                            NewRow["Amount"] = amount;
                                            dtXml.Rows.Add(NewRow);
                                            NewRow["CurrencyCode"] = curcode;
                                            NewRow["Mon"] = Mon;
                                            NewRow["Tue"] = Tue;
                                            NewRow["Wed"] = Wed;
                                            NewRow["Thu"] = Thu;
                                            NewRow["Fri"] = Fri;
                                            NewRow["Sat"] = Sat;
                                            NewRow["Sun"] = Sun;

                                            rMid1 = rMID;
                                            rTid1 = rTId;
                                            dt3 = Convert.ToDateTime(end).AddDays(1);
                                            amount1 = amount;
                                        }
                                        else
                                        {
                                            // Column 3 is EndDt; only the end moves, while start,
                                            // currency and days stay from the first range of the
                                            // run.
                                            dtXml.Rows[dtXml.Rows.Count - 1][3] = end;

                                            dt3 = Convert.ToDateTime(end).AddDays(1);
                                        }
                                    }
                                }
                            }
                        }

                        // Rebuilds a document from the merged rows, without RTLIST, adding day
                        // attributes only where they are non-empty.
                        if (dtXml.Rows.Count > 0)
                        {
                            xmldoc = new XmlDocument();
                            XmlElement xmlRoot = xmldoc.CreateElement("OTA_HotelRateAmountNotifRQ");
                            xmldoc.AppendChild(xmlRoot);

                            XmlElement xmlParent = xmldoc.CreateElement("RateAmountMessages");
                            xmlRoot.AppendChild(xmlParent);

                            for (int i = 0; i < dtXml.Rows.Count; ++i)
                            {
                                XmlElement xmlRateAmountMessage = xmldoc.CreateElement("RateAmountMessage");
                                xmlParent.AppendChild(xmlRateAmountMessage);

                                XmlElement StatusApplicationControl = xmldoc.CreateElement("StatusApplicationControl");
                                StatusApplicationControl.SetAttribute("InvTypeCode", dtXml.Rows[i]["RmTyID"].ToString().Trim());
                                StatusApplicationControl.SetAttribute("RatePlanCode", dtXml.Rows[i]["RtTyId"].ToString().Trim());
                                xmlRateAmountMessage.AppendChild(StatusApplicationControl);

                                XmlElement Rates = xmldoc.CreateElement("Rates");
                                xmlRateAmountMessage.AppendChild(Rates);

                                XmlElement xRate = xmldoc.CreateElement("Rate");
                                xRate.SetAttribute("Start", dtXml.Rows[i]["StartDt"].ToString().Trim());
                                xRate.SetAttribute("End", dtXml.Rows[i]["EndDt"].ToString().Trim());
                                xRate.SetAttribute("CurrencyCode", dtXml.Rows[i]["CurrencyCode"].ToString().Trim());

                                if (dtXml.Rows[i]["Mon"].ToString().Trim() != "")
                                    xRate.SetAttribute("Mon", dtXml.Rows[i]["Mon"].ToString().Trim());
                                if (dtXml.Rows[i]["Tue"].ToString().Trim() != "")
                                    xRate.SetAttribute("Tue", dtXml.Rows[i]["Tue"].ToString().Trim());
                                if (dtXml.Rows[i]["Wed"].ToString().Trim() != "")
                                    xRate.SetAttribute("Weds", dtXml.Rows[i]["Wed"].ToString().Trim());
                                if (dtXml.Rows[i]["Thu"].ToString().Trim() != "")
                                    xRate.SetAttribute("Thur", dtXml.Rows[i]["Thu"].ToString().Trim());
                                if (dtXml.Rows[i]["Fri"].ToString().Trim() != "")
                                    xRate.SetAttribute("Fri", dtXml.Rows[i]["Fri"].ToString().Trim());
                                if (dtXml.Rows[i]["Sat"].ToString().Trim() != "")
                                    xRate.SetAttribute("Sat", dtXml.Rows[i]["Sat"].ToString().Trim());
                                if (dtXml.Rows[i]["Sun"].ToString().Trim() != "")
                                    xRate.SetAttribute("Sun", dtXml.Rows[i]["Sun"].ToString().Trim());

                                Rates.AppendChild(xRate);

                                XmlElement BaseByGuestAmts = xmldoc.CreateElement("BaseByGuestAmts");
                                xRate.AppendChild(BaseByGuestAmts);

                                XmlElement BaseByGuestAmt = xmldoc.CreateElement("BaseByGuestAmt");
                                // Splits "value~name" back into the attribute name and its value.
                                string[] amountforbasic = dtXml.Rows[i]["Amount"].ToString().Trim().Split('~');
                                BaseByGuestAmt.SetAttribute(amountforbasic[1], amountforbasic[0]);
                                BaseByGuestAmts.AppendChild(BaseByGuestAmt);
                            }
                            // The rebuilt document replaces the first one, which had one message
                            // per tariff row before merging.
                            xmlFinal = xmldoc;
                            StringReader sreader = new StringReader(xmlFinal.InnerXml.ToString());
                            XElement root = XElement.Load(sreader);
                            StringBuilder sb = new StringBuilder();
                            // Maximum number of RateAmountMessage elements per SOAP request.
                            int connectCnt = 500;

                            var othermsgs = from rtmsg in root.Descendants("RateAmountMessage") select rtmsg;
                            if (othermsgs.Count() > 0)
                            {

                                // Number of batches: 1234 messages give 2 full batches with 234
                                // left over, so 3; 300 give 0, raised to 1; 1000 give exactly 2.
                                int cnt = othermsgs.Count() / connectCnt;
                                int mod = othermsgs.Count() % connectCnt;
                                if (cnt < 1)
                                    cnt = 1;

                                if (othermsgs.Count() > connectCnt)
                                {
                                    if (mod > 0)
                                        cnt++;
                                }

                                string timeStmp = string.Empty;
                                if (othermsgs.Count() != 0)
                                {

                                    for (int i = 0; i < cnt; ++i)
                                    {
                                        // Each batch re-reads the current GMT time for its
                                        // TimeStamp, while the EchoToken is built from CurDt taken
                                        // at the start of the run, so all batches share one
                                        // EchoToken.
                                        crSql = "SELECT " + strGmtNowSql + " AS CURDT";
                                        string CurDt1 = objDb.wsGetVal(crSql);

                                        arrTimeSpan = CurDt1.Split(' ');
                                        arrTimeSD = arrTimeSpan[0];
                                        arrTimeSDT = arrTimeSpan[1];
                                        arrTimeSD = arrTimeSD.Replace("/", "-");
                                        crTimeSpan = arrTimeSD + "T" + arrTimeSDT;
                                        DateTime TimeStamp = Convert.ToDateTime(CurDt);
                                        timeStmp = TimeStamp.Year.ToString() + TimeStamp.Month.ToString() + TimeStamp.Day.ToString() + TimeStamp.Hour.ToString() + TimeStamp.Minute.ToString() + TimeStamp.Second.ToString();

                                        // SOAP envelope with a WS-Security UsernameToken carrying
                                        // the password as plain text. SecurityElement.Escape stops
                                        // characters such as & or < in the credentials from
                                        // breaking the XML. The HotelCode sent is copyIdRut, the
                                        // A_ID from YYINTM0105.
                                        sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                        sb.Append(" <soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                                        sb.Append(" <soap:Header>");
                                        sb.Append(" <wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
                                        sb.Append(" <wsse:UsernameToken><wsse:Username>" + System.Security.SecurityElement.Escape(user.ToString().Trim()) + "</wsse:Username>");
                                        sb.Append(" <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + System.Security.SecurityElement.Escape(pass.ToString().Trim()) + "</wsse:Password>");
                                        sb.Append(" </wsse:UsernameToken></wsse:Security>");
                                        sb.Append(" </soap:Header><soap:Body>");
                                        sb.Append(" <OTA_HotelRateAmountNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"" + timeStmp + "\" TimeStamp=\"" + crTimeSpan + "\" Version=\"1.0\">");
                                        sb.Append(" <POS><Source><RequestorID Type=\"22\" ID=\"WINHMS\" /></Source></POS>");
                                        sb.Append("<RateAmountMessages HotelCode=\"" + copyIdRut.ToString().Trim() + "\">");
                                        // Takes messages i*500 through i*500+499 of the merged
                                        // list.
                                        var to = from rtmsg in root.Descendants("RateAmountMessage").Skip(i * connectCnt).Take(connectCnt) select rtmsg;

                                        foreach (XElement xe in to)
                                        {
                                            sb.Append(xe.ToString());
                                        }
                                        sb.Append("</RateAmountMessages>");
                                        sb.Append(" </OTA_HotelRateAmountNotifRQ>");
                                        sb.Append(" </soap:Body>");
                                        sb.Append(" </soap:Envelope>");

                                        XmlDocument xmlRt = new XmlDocument();
                                        // Parsing the text back throws on malformed XML before
                                        // anything is sent. fnRtPost_Batch receives copyIdRut in
                                        // its crHotelCode parameter, so its log names and endpoint
                                        // lookup use that value. The builder is cleared afterwards
                                        // because it is reused for each batch.
                                        xmlRt.LoadXml(sb.ToString().Trim());
                                        fnRtPost_Batch(xmlRt, timeStmp, getRtSet, crCompId, copyIdRut, crGDSCode);
                                        sb.Clear();
                                    }

                                }
                            }
                        }
                    }

                    // RT_UDT becomes CurDt, the start time of this run, which the next incremental
                    // run uses as its UPDATE_DT lower bound. This happens whatever each batch's
                    // outcome; failed rows come back through UpdateForRateReSync touching
                    // UPDATE_DT.
                    if (isPosted)
                    {
                        crSql = @"UPDATE YYINTM0101 SET RT_UDT='" +
                            CurDt + @"' WHERE COMPANY_ID='" +
                            crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode + @"' AND CM_ID='" + crGDSCode + @"' AND A_IND=1";
                        objDb.wsOpenConnection(crConString);
                        objDb.wsInsert(crSql);
                        objDb.wsCloseConnection();
                    }
                }
                else
                {
                    return "Rate Message not applicable";
                }
            }
            catch (Exception ex)
            {
                clsGDSInterDEDGE objGds = new clsGDSInterDEDGE();
                objGds.crConString = crConString;
                try
                {
                    ClsDataBaseLog objError = new ClsDataBaseLog();
                    objError.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode);
                }
                catch (Exception z) { }
                return ex.ToString();

            }

            return "";
        }

        
        /// <summary>
        /// Logs, posts and evaluates one batch. The request, with its password masked, goes to a
        /// file or the database log, and the response goes to the database log. Any outcome other
        /// than an acknowledged success sends the listed tariff rows to UpdateForRateReSync.
        /// </summary>
        private void fnRtPost_Batch(XmlDocument xmlRt, string TknNo, string SyncRateData, string crCompId, string crHotelCode, string GDSCode)
        {
            string dt = "";
            int restStats = 0;
            string Utime = "";
            clsGDSInterDEDGE objwmgds = new clsGDSInterDEDGE();
            string logHead = "";

            try
            {
                clsCommonData objCommonData = new clsCommonData();
                // TargetIndicator 1 saves the request as a file; any other value writes it to the
                // database log.
                int TargetIndicator = objCommonData.fnGetLogTargetInd(objDb, crHotelCode, GDSCode);

                GreenwichMeanTime gmtTime = new GreenwichMeanTime();

                string crUniXMLDate = gmtTime.fnGetGMTTime(crCompId, crConString, "1");
                #region XML File Name
                string dtNow = System.DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
                string xmlFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"XmlFiles\RateXml\" + crHotelCode + "_Rate_" + dtNow;
                #endregion

                string strGmtNowSql = gmtTime.fnGetGMT(GreenwichMeanTime.wGMT.UMO, crUniXMLDate, ref Utime);
                crSql = "SELECT " + strGmtNowSql;
                // currDt is the GMT time used as the log date; currDt2 is the same text with
                // slashes removed and spaces and colons turned into dots, so it fits in a file or
                // entry name.
                var currDt = objDb.wsGetVal(crSql);
                var currDt2 = objDb.wsGetVal(crSql);
                currDt2 = currDt2.Replace("/", "").Replace(" ", ".").Replace(":", ".");

                // The log works on a deep copy, so masking the password there leaves the posted
                // document unchanged.
                XmlDocument xmlLog = (XmlDocument)xmlRt.CloneNode(true);
                XmlNamespaceManager nsLog = new XmlNamespaceManager(xmlLog.NameTable);
                nsLog.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                XmlNode pwdNode = xmlLog.SelectSingleNode("//wsse:Password", nsLog);
                if (pwdNode != null)
                    pwdNode.InnerText = "********";

                if (TargetIndicator == 1)
                {
                    // The file name joins channel id, trimmed company, hotel code and currDt2
                    // inside the monthly folder for this hotel.
                    xmlLog.Save(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"\XmlFiles\RateXml\" + crHotelCode + "_Rate_" + dtNow + @"\RT_POST_" +
                         GDSCode + "_" + crCompId.Trim() + " _" + crHotelCode + "_" + currDt2 + ".xml");
                }
                else
                {
                    try
                    {
                        byte[] b = System.Text.Encoding.UTF8.GetBytes(xmlLog.OuterXml);
                        string filepath = @"\XmlFiles\RateXml\" + crHotelCode + @"_RT_" + dtNow;

                        // Database log entry named "RT_" plus currDt2 and tagged "RQ" for the
                        // request; a failure here is ignored and posting continues.
                        objCommonData.fnCreateDBLog("RT_" + currDt2, b, crCompId, GDSCode, crConString, 0, filepath, "RQ", currDt, objDb);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // Endpoint URL for rate messages (I_METH 'RT') of this company, hotel and channel.
                crSql = @" SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crCompId + @"' AND INT_HOTEL_ID='" + crHotelCode
                + @"' AND CM_ID='" + GDSCode + @"' AND A_IND=1 AND I_METH='RT'";
                var url = objDb.wsGetVal(crSql);

                DateTime postDate = Convert.ToDateTime(currDt);

                dt = csDate.wFormatDate(postDate, csDate.wDateFormat.MMDDYYYY, false);
                logHead = logHead + ": DATE=" + dt + ";GDS CODE=" + crCompId.Trim() + ";Hotel Code=" + crHotelCode + ";TOKEN NO=" + TknNo;

                // wHttpPost returns the response body; the HTTP status is read afterwards from
                // wHttpRespCode.
                string retValue = objCommonData.wHttpPost(url, xmlRt.OuterXml.ToString());
                XmlDocument xmldoc = new XmlDocument();

                if (retValue != "")
                {
                    try
                    {
                        // A response that is not XML sets restStats to 9 and is logged, and xmldoc
                        // stays empty, so the DataSet below gets no tables.
                        xmldoc.LoadXml(retValue);

                        try
                        {
                            strGmtNowSql = gmtTime.fnGetGMT(GreenwichMeanTime.wGMT.UMO, crUniXMLDate, ref Utime);
                            crSql = "SELECT " + strGmtNowSql;
                            currDt = objDb.wsGetVal(crSql);
                            currDt2 = objDb.wsGetVal(crSql);
                            currDt2 = currDt2.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                            byte[] b = System.Text.Encoding.UTF8.GetBytes(retValue);
                            string filepath = @"\XmlFiles\RateXml\" + crHotelCode + @"_RT_" + dtNow;

                            // The response is stored the same way as the request, tagged "RS";
                            // failures while logging it are ignored.
                            objCommonData.fnCreateDBLog("RT_" + currDt2, b, crCompId, GDSCode, crConString, 0, filepath, "RS", currDt, objDb);
                        }
                        catch (Exception ex)
                        { }

                    }
                    catch (Exception ex)
                    {
                        restStats = 9;

                        try
                        {
                            ClsDataBaseLog objError = new ClsDataBaseLog();
                            objError.fnCreateLogtoDB(ex.Message.ToString(), crCompId, "DEDGE", crConString, "DEDGE");
                        }
                        catch (Exception z) { }
                    }
                }

                DataSet dsresult = new DataSet();
                DataTable dtresult = new DataTable();

                // The response is loaded into a DataSet so its status elements can be read as
                // tables.
                if (xmldoc != null && xmldoc.InnerXml.ToString() != "")
                {
                    System.IO.StringReader reader = new System.IO.StringReader(xmldoc.InnerXml.ToString());
                    dsresult.ReadXml(reader);
                }

                string status2 = "";
                // Only a 200 status is inspected further; any other status sends the batch's rows
                // to resync without an error log entry.
                if (objCommonData.wHttpRespCode == "200")
                {
                    try
                    {
                        // The DataRow indexer throws when a column does not exist, so a response
                        // without a Success element is handled by the catch below, which reads
                        // Code, Type and Error_Text from the Error table.
                        dtresult = dsresult.Tables["OTA_HotelRateAmountNotifRS"];

                        if (dtresult.Rows[0]["Success"] != null)
                        {
                            status2 = "SUCCESS:";
                            restStats = 1;
                        }
                        else
                        {
                            restStats = 9;
                            dtresult = dsresult.Tables["Error"];

                            try
                            {
                                status2 = status2 + " ERROR Code: " + dtresult.Rows[0]["Code"].ToString();
                            }
                            catch (Exception ex) { }

                            status2 = status2 + " ERROR Type: " + dtresult.Rows[0]["Type"].ToString();
                            status2 = status2 + " ERROR Text: " + dtresult.Rows[0]["Error_Text"].ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // When the response table itself is missing, dtresult is null and no
                            // error text is added; restStats is still not 1, so the rows are
                            // resynced below.
                            if (dtresult != null)
                            {
                                restStats = 9;
                                dtresult = dsresult.Tables["Error"];

                                try
                                {
                                    status2 = status2 + " ERROR Code: " + dtresult.Rows[0]["Code"].ToString();
                                }
                                catch (Exception z) { }

                                status2 = status2 + " ERROR Type: " + dtresult.Rows[0]["Type"].ToString();
                                status2 = status2 + " ERROR Text: " + dtresult.Rows[0]["Error_Text"].ToString();
                            }
                        }
                        catch (Exception ex1) { }
                    }

                    // Any status other than 1 leads to a resend later: the listed tariff rows are
                    // touched, and the collected error text is logged with the date, company and
                    // token header.
                    if (restStats != 1)
                    {
                        UpdateForRateReSync(crCompId, SyncRateData);
                        try
                        {
                            ClsDataBaseLog objError = new ClsDataBaseLog();
                            objError.fnCreateLogtoDB(logHead + status2, crCompId, "DEDGE", crConString, "DEDGE");
                        }
                        catch (Exception z) { }
                    }
                }
                else
                {
                    UpdateForRateReSync(crCompId, SyncRateData);
                }
            }
            catch (Exception ex)
            {
                restStats = 9;
                try
                {
                    ClsDataBaseLog objError = new ClsDataBaseLog();
                    objError.fnCreateLogtoDB(ex.Message.ToString(), crCompId, "DEDGE", crConString, "DEDGE");
                }
                catch (Exception z) { }
            }
        }

        /// <summary>
        /// Parses the list built in crRateMsgDEDGE: entries are separated by commas and fields by
        /// "~" as hotel, room, rate, currency, from and to, and the hotel field is not used. Each
        /// entry sets UPDATE_DT of the matching tariff row to the server time, so it can pass the
        /// UPDATE_DT &gt;= RT_UDT filter of a later incremental run.
        /// </summary>
        public void UpdateForRateReSync(string crCompId, string rtUpdateData)
        {
            string rtUpdateTemp = rtUpdateData;
            string[] Arr = rtUpdateTemp.Split(',');
            string[] Arr1 = null;

            string RmId = "";
            string RtId = "";
            string Cid = "";
            string Frmdt = "";
            string Todt = "";

            for (int j = 0; j < Arr.Length; j++)
            {
                // The trailing comma after the last entry leaves an empty element, which is
                // skipped here.
                if (Arr[j] != "")
                {
                    Arr1 = Arr[j].Split('~');
                    RmId = Arr1[1];
                    RtId = Arr1[2];
                    Cid = Arr1[3];
                    Frmdt = Arr1[4];
                    Todt = Arr1[5];

                    // The row is matched on company, room, rate, currency and the raw FROM_DT and
                    // TO_DT text exactly as they were read from the tariff table.
                    crSql = @"UPDATE FO_ROOM_TYPE_TARIFF SET UPDATE_DT=GETDATE() WHERE COMPANY_ID='" + crCompId + @"' AND ROOM_TY_ID='"
                        + RmId + @"'  AND RATE_TY_ID='" + RtId + @"' AND CURRENCY_ID='" + Cid + @"' AND FROM_DT='" + Frmdt + "' AND TO_DT='" + Todt + "'";

                    objDb.wsOpenConnection(crConString);
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();

                }
            }
        }

        /// <summary>
        /// Appends a message to LogFile/DedgeRateLog.txt under the application base directory. The
        /// first write creates the folder and file and writes the file's time stamp and path before
        /// the message; later writes prepend "Date :" and the local time.
        /// </summary>
        public void LogFileErr_2(string Logerrors)
        {
            string subdir = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"/LogFile";
            string filepath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"/LogFile/DedgeRateLog.txt";
            try
            {
                // The static lock serialises writers from every instance in this process, so the
                // existence checks and the write do not interleave.
                lock (logFileLock)
                {
                    if (!Directory.Exists(subdir))
                        Directory.CreateDirectory(subdir);
                    if (!File.Exists(filepath))
                    {
                        using (StreamWriter sw = File.CreateText(filepath))
                            sw.WriteLine(File.GetLastWriteTime(filepath) + Environment.NewLine + filepath + Environment.NewLine + Logerrors);
                    }
                    else
                    {
                        File.AppendAllText(filepath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception carrying the message and stack text, so callers no
                // longer see the original exception type.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }
        #endregion
    }
}
