/*
 * Builds rate notification requests for one hotel from its tariff tables and posts them to a
 * channel endpoint inside SOAP envelopes, then stores the sync time. crRateMsgSNX reads the
 * channel settings, a booking window and the last sync time. It walks each mapped room and rate
 * tariff that overlaps the window and adds OTA rate elements with per-guest and age-banded amounts
 * to one XML document. That document is cut into one request per inventory code and rate plan
 * code, and each request is logged with the password masked and then posted. Callers set the
 * connection string and child age bands first, and the database helper and SQL text fields serve
 * every step.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using wsInit;


namespace ChannelManagerLib
{
    /// <summary>
    /// Holds the settings for a rate sync run: the connection string, three child age bands and a
    /// shared database helper. crRateMsgSNX reads all of them. crSql is rewritten before every
    /// query, so one instance cannot run two syncs at the same time without their SQL text
    /// overwriting each other.
    /// </summary>
    public class clsSyncRateSNX
    {
        /// <summary>
        /// Connection string passed to every wsOpenConnection call and to the GMT, pending-message
        /// and logging helpers. It must be set before crRateMsgSNX runs, because the first database
        /// step uses it directly.
        /// </summary>
        public string crConString { get; set; }
        /// <summary>
        /// Age band for the first extra child charge, written as min-max. When set, it is split on
        /// '-' and the two parts become MinAge and MaxAge, so "0-5" gives MinAge 0 and MaxAge 5. A
        /// value without '-' makes index [1] throw, and the method then returns "Server Error". The
        /// empty default writes no entry for this band.
        /// </summary>
        public string crChildAgeLmt1 { get; set; } = "";
        /// <summary>
        /// Age band paired with the second extra child charge (E_C2 in the base Rate, W_ECHL2 in
        /// the day-specific Rate). It uses the same min-max format as crChildAgeLmt1, and an empty
        /// value skips the band.
        /// </summary>
        public string crChildAgeLmt2 { get; set; } = "";
        /// <summary>
        /// Age band paired with the third extra child charge (E_C3 or W_ECHL3). It uses the same
        /// min-max format, and an empty value skips the band.
        /// </summary>
        public string crChildAgeLmt3 { get; set; } = "";
        /// <summary>
        /// Single database helper reused by every query in the run. The method opens and closes its
        /// connection around most queries instead of holding one connection open for the whole run.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Scratch SQL text shared by all queries. Each step assigns it just before running it, so
        /// its value after a step says nothing about the next one.
        /// </summary>
        string crSql = "";
        string crTimeSpan = string.Empty; 

        public clsSyncRateSNX() { }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL string literal. For
        /// example, A'B becomes A''B, and null comes back as null. The company, hotel and channel
        /// ids and the ids read back from tables go through it before they are placed in the SQL
        /// below.
        /// </summary>
        private static string fnSqlText(string crValue)
        {
            return crValue == null ? null : crValue.Replace("'", "''");
        }

        #region crRateMsgSNX
        
        /// <summary>
        /// Runs one rate sync for a company, channel and hotel and returns a status text. The text
        /// is empty after a completed run, "Records Not Available" when no tariff combination
        /// qualifies, "Rate Message not applicable" when the pending-message check does not return
        /// 1, and "Server Error" after any exception, which is logged to the database first.
        /// Passing "F" as strFullRtMsg sends every matching tariff. Any other value sends only
        /// tariffs updated since the stored RT_UDT time. RT_UDT moves forward only when no posted
        /// request failed.
        /// </summary>
        public string crRateMsgSNX(string crCompId, string crGDSCode, string crHotelCode, string strFullRtMsg)
        {
            // Stays empty on the normal path and is the value returned at the end. Early exits
            // assign their own text before returning.
            string crMessage = "";
            string crAId = string.Empty;
            string crLUID = string.Empty;
            string crCID = string.Empty;
            // Number of days ahead the message covers, read from RES_MAX. It stays 0 when no
            // channel row exists, and the window then ends on the start date.
            int inResMax = 0;
            // Last sync time as "yyyy/MM/dd hh:mm:ss" text, or the 1801/01/01 sentinel, which
            // means a full send with no UPDATE_DT filter.
            string crUpdDtTime = string.Empty;
            string crCurrDt = string.Empty;
            // Server date, read as yyMMdd and later rewritten in place to yyyy/MM/dd the first
            // time a tariff period is handled. It is the lower clamp for period start dates.
            string crSysDt = string.Empty;
            // Window end date, first as yyMMdd from SQL and later expanded once to yyyy/MM/dd for
            // the clamp comparison against period end dates.
            string crFLWDt = string.Empty;
            // Today's date kept in compact yyMMdd form. It becomes the Start value of any tariff
            // period that began before today.
            string crTLWDt = string.Empty;
            string crUserName = "";
            string crPassword = "";
            bool crSFlg = false;
            bool crCondFlg = false;
            // True for the current tariff period when any of its W_1 to W_7 day flags is "1". It
            // decides whether day attributes are written and whether a second, day-specific Rate
            // is built. It is cleared at the end of each period.
            bool crFlg = false;
            // Amounts of the current tariff period: single, double, triple and quad occupancy,
            // extra adult, and three extra child charges. Only the single amount is zeroed for
            // each period. The others keep the previous period's value when their column is empty,
            // so each element that prints one checks its own column first and writes "0" when that
            // column is empty.
            double crExtraCharge3Tax = 0,
            crEArlVal = 0,
            crEChrgVal1 = 0,
            crEChrgVal2 = 0,
            crSglShrgVal = 0,
            crDblShrgVal = 0,
            crTrplShrgVal = 0,
            crQudrShrgVal = 0;
            // Guards the one-time rewrite of crSysDt and crFLWDt from yyMMdd to yyyy/MM/dd. A
            // second rewrite would slice the already expanded text: "2024/05/10" would become "20"
            // + "20" + "/" + "24" + "/" + "/0", which is not a date.
            bool crDtExpanded = false;
            // ISO currency code, written as the CurrencyCode attribute on every Rate element built
            // in this run.
            string crset = "";
            bool crflg2 = false;

            try
            {
                bool isDateFormat = false;
                string crQryFrmDt = string.Empty;
                string crQryToDt = string.Empty;
                string crSqlCompId = fnSqlText(crCompId);
                string crSqlHotelCode = fnSqlText(crHotelCode);
                string crSqlGDSCode = fnSqlText(crGDSCode);
                // The culture's short date pattern decides which field of a slash-split date is
                // the day. For example, en-US gives M/d/yyyy and month-first handling, and en-GB
                // gives dd/MM/yyyy and day-first handling. A pattern that starts with y matches
                // neither branch, so isDateFormat keeps its false value and month-first handling.
                string crDateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;

                if (crDateFormat.Substring(0, 1).ToString().ToUpper() == "M")
                {
                    isDateFormat = false;
                }
                else if (crDateFormat.Substring(0, 1).ToString().ToUpper() == "D")
                {
                    isDateFormat = true;
                }
                string msgrqsecond;

                /* Instantiate common data for logging and other common fucuntions */
                clsCommonData objCommonTable = new clsCommonData();

                /* Get current GMT time */
                CommonFunction.GreenwichMeanTime objGMT = new CommonFunction.GreenwichMeanTime();
                // Current GMT time text for the company. It is reformatted below into the date
                // expression that becomes the message start date and, after a good run, the new
                // RT_UDT.
                string crGMT = objGMT.fnGetGMTTime(crCompId, crConString, "1");

                /* Get current month */
                string crCurMonth = System.DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
                string crxmlpath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\RateXml\\" + crHotelCode + "_Rate_" + crCurMonth;

                /* Open connectionstring */
                objDb.wsOpenConnection(crConString);

                /* Check whether OTA msg file processing is completed or not */
                int crChkOSMsg = objCommonTable.fnCheckAvailRateMsg(crCompId, crHotelCode, crGDSCode, objDb);

                // Everything else runs only when the pending-message check returns 1. Any other
                // value skips straight to "Rate Message not applicable", with no query, post or
                // update.
                if (crChkOSMsg == 1)
                {
                    /* Get Res Max */
                    crSql = "SELECT L_UID,RES_MAX,C_ID FROM YYINTM0101 WHERE COMPANY_ID='" + crSqlCompId + "' AND INT_HOTEL_ID='" + crSqlHotelCode + "' AND CM_ID='" + crSqlGDSCode + "' AND A_IND=1";
                    objDb.wsOpenConnection(crConString);
                    // Channel setup row for this company, hotel and channel. Only the first row is
                    // read. With no row, L_UID stays blank and RES_MAX stays 0, so no rate XML is
                    // built later.
                    DataTable crMST0101 = objDb.wsGetRows(crSql);
                    if (crMST0101.Rows.Count != 0)
                    {
                        crLUID = crMST0101.Rows[0]["L_UID"].ToString().Trim();
                        // Convert.ToInt32 throws on a null RES_MAX. The exception lands in the
                        // outer catch, which logs it and returns "Server Error".
                        inResMax = Convert.ToInt32(crMST0101.Rows[0]["RES_MAX"]);
                        // C_ID is the currency id. It filters the tariff query and fills the CRID
                        // column of the mapping rows, so the two row sets can match on currency.
                        crCID = crMST0101.Rows[0]["C_ID"].ToString().Trim();
                    }

                    /* Get Max date based on Res max */
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,DATEADD(DAY," + inResMax + ",GETDATE()-1),112),3,6)";
                    // Window end as yyMMdd. Style 112 gives yyyymmdd, and SUBSTRING from position
                    // 3 for 6 characters drops the century. For example, on 2024-05-10 with
                    // RES_MAX 30 the date is 2024-05-09 plus 30 days, which is 2024-06-08 and
                    // gives "240608".
                    crFLWDt = objDb.wsGetVal(crSql);

                    /* Format GMT to String */
                    msgrqsecond = "";
                    // Turns the GMT time into a date expression. The text is placed unquoted in
                    // the SELECT below, so it must be a valid SQL expression whose value
                    // Convert.ToDateTime can later parse.
                    string crGMTCurDt = objGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.yyyymmdd, crGMT, ref msgrqsecond);

                    /* Change Date Format to 112 */
                    crSql = "SELECT " + crGMTCurDt + " AS CURDT";
                    // Start date of the message window. The same text is written to RT_UDT when
                    // every posted request succeeds.
                    crCurrDt = objDb.wsGetVal(crSql);

                    /* Get sys Date */
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6)";
                    // Today as yyMMdd, for example "240510". crTLWDt keeps this compact copy
                    // because crSysDt is expanded in place later and can no longer feed the
                    // hyphenated Start date.
                    crSysDt = objDb.wsGetVal(crSql);
                    crTLWDt = crSysDt;

                    /* Get sys Date for UPDT_DT & UPD_ON */
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6)";
                    // Read again with the same query. The value matches the first read unless the
                    // server day changes between the two reads.
                    crSysDt = objDb.wsGetVal(crSql);

                    /* For Full Res Msg */
                    if (strFullRtMsg == "F")
                    {
                        // Full send. The 1801/01/01 sentinel tells the tariff query below to skip
                        // the UPDATE_DT filter, so every active mapped tariff is read.
                        crUpdDtTime = "1801/01/01";
                        crSFlg = true;
                    }
                    else
                    {
                        /* Get Last sync time */

                        crSql = "SELECT ISNULL(CONVERT(VARCHAR,RT_UDT,111),'1801/01/01') + ' ' + ISNULL(CONVERT(VARCHAR,RT_UDT,108),'00:00:00')  FROM YYINTM0101 WHERE COMPANY_ID='" + crSqlCompId + "' AND INT_HOTEL_ID='" + crSqlHotelCode + "' AND CM_ID='" + crSqlGDSCode + "' AND A_IND=1";
                        // Delta send. RT_UDT is formatted as yyyy/MM/dd plus hh:mm:ss, for example
                        // "2024/05/10 14:30:00". A null RT_UDT yields the sentinel, so a hotel
                        // that has never synced gets a full send even without "F".
                        crUpdDtTime = objDb.wsGetVal(crSql).ToString().Trim();
                    }

                    /* Get Synxis setup */
                    crSql = "SELECT A_ID,G_USR,G_PWD FROM CR_GDS_PR WHERE COMPANY_ID='" + crSqlCompId.Trim() + "' AND G_CODE='" + crSqlGDSCode.Trim() + "' AND A_IND=1";
                    // Reads the channel account id and user credentials for this hotel. A_ID
                    // becomes the HotelCode attribute, and G_USR and G_PWD go into the SOAP header
                    // of every request.
                    crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT FROM YYINTM0105 WHERE COMPANY_ID='" + crSqlCompId + "' AND INT_HOTEL_ID='" + crSqlHotelCode + "' AND CM_ID='" + crSqlGDSCode + "' AND A_IND=1";

                    DataTable crsynerdatatable = objDb.wsGetRows(crSql);
                    // With no setup row, the user, password and HotelCode stay empty strings, and
                    // the message is still built and posted with those empty values.
                    if (crsynerdatatable.Rows.Count > 0)
                    {
                        crUserName = crsynerdatatable.Rows[0]["G_USR"].ToString().Trim();
                        crPassword = crsynerdatatable.Rows[0]["G_PWD"].ToString().Trim();
                        crAId = crsynerdatatable.Rows[0]["A_ID"].ToString().Trim();
                    }
                    objDb.wsCloseConnection();

                    /* Start creating Rate Msg  + */

                    /* Create empty XS */
                    XmlDocument crDoc = new XmlDocument();

                    /* Get date for start date and end date of Rate Msg */
                    DateTime p_date = Convert.ToDateTime(crCurrDt);
                    string fdate = csDate.wFormatDate(p_date, wsInit.csDate.wDateFormat.yyyymmdd, false);
                    // Window end on the GMT-based start date: RES_MAX days after it. For example,
                    // a start of 2024-05-10 with RES_MAX 30 gives 2024-06-09, which becomes the
                    // to-date key of the tariff period query.
                    DateTime tdate = p_date.AddDays(inResMax);
                    string tdate1 = csDate.wFormatDate(tdate, wsInit.csDate.wDateFormat.yyyymmdd, false);

                    string[] wHotelTD = fdate.Split('/');
                    string[] wHotelTDTo = tdate1.Split('/');
                    string wHotelTDNew = "";
                    string wHotelTDToNew = "";
                    for (int j = 2; j >= 0; j--)
                    {
                        if (j == 2)
                        {
                            wHotelTDNew = wHotelTD[j] + "-";
                            wHotelTDToNew = wHotelTDTo[j] + "-";
                        }
                        else if (j == 1)
                        {
                            if (wHotelTD[j].Length == 1)
                            {
                                wHotelTDNew = wHotelTDNew + "0" + wHotelTD[j] + "-";
                                wHotelTDToNew = wHotelTDToNew + "0" + wHotelTDTo[j] + "-";
                            }
                            else
                            {
                                wHotelTDNew = wHotelTDNew + wHotelTD[j] + "-";
                                wHotelTDToNew = wHotelTDToNew + wHotelTDTo[j] + "-";
                            }
                        }
                        else
                        {
                            if (wHotelTD[j].Length == 1)
                            {
                                wHotelTDNew = wHotelTDNew + "0" + wHotelTD[j];
                                wHotelTDToNew = wHotelTDToNew + "0" + wHotelTDTo[j];
                            }
                            else
                            {
                                wHotelTDNew += wHotelTD[j];
                                wHotelTDToNew += wHotelTDTo[j];
                            }
                        }
                    }

                    /* Create Root Element  */
                    string crMsgRq = "";
                    // The root element has no namespace or attributes here. Later the serialized
                    // text is cut at its bare opening tag and continued inside a namespaced root
                    // in the SOAP body.
                    XmlElement crRoot = crDoc.CreateElement("OTA_HotelRateAmountNotifRQ");
                    crDoc.AppendChild(crRoot);
                    // Rate elements are built only when the channel row gave a non-blank L_UID.
                    // Otherwise the document is just the empty root, the DataSet below has no Rate
                    // table, and nothing is posted. RT_UDT is still updated because crsqlflag
                    // stays true.
                    if (crLUID.Trim() != "")
                    {
                        // The query keys are taken from p_date and tdate, the GMT-based window,
                        // not from the server dates used later for clamping.
                        DateTime frmdate = p_date;

                        // The date is written day-first or month-first as the culture's pattern
                        // says, with the year in the third field. For example, "05/10/2024" gives
                        // parts "05", "10" and "2024".
                        string[] arrfrmdate = frmdate.ToString(isDateFormat ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');

                        // Characters 2 and 3 of the year field are kept. For example, "2024"
                        // becomes "24", which yields a yyMMdd key matching FROM_DT and TO_DT.
                        if (arrfrmdate[2].Length > 2)
                            arrfrmdate[2] = arrfrmdate[2].Substring(2, 2);
                        if (arrfrmdate[0].Length == 1)
                            arrfrmdate[0] = "0" + arrfrmdate[0];
                        if (arrfrmdate[1].Length == 1)
                            arrfrmdate[1] = "0" + arrfrmdate[1];
                        if (isDateFormat == true)
                        {
                            // For example, day-first "10/05/2024" gives "24" + "05" + "10" =
                            // "240510".
                            crQryFrmDt = arrfrmdate[2] + arrfrmdate[1] + arrfrmdate[0];
                        }
                        else
                        {
                            // For example, month-first "05/10/2024" gives "24" + "05" + "10" =
                            // "240510".
                            crQryFrmDt = arrfrmdate[2] + arrfrmdate[0] + arrfrmdate[1];
                        }

                        // The to-date key is built the same way from the window end. For example,
                        // 2024-06-09 gives "240609".
                        DateTime todate = Convert.ToDateTime(tdate);
                        string[] arrtodate = todate.ToString(isDateFormat ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                        if (arrtodate[2].Length > 2)
                            arrtodate[2] = arrtodate[2].Substring(2, 2);
                        if (arrtodate[0].Length == 1)
                            arrtodate[0] = "0" + arrtodate[0];
                        if (arrtodate[1].Length == 1)
                            arrtodate[1] = "0" + arrtodate[1];
                        if (isDateFormat == true)
                        {
                            crQryToDt = arrtodate[2] + arrtodate[1] + arrtodate[0];
                        }
                        else
                        {
                            crQryToDt = arrtodate[2] + arrtodate[0] + arrtodate[1];
                        }


                        /* Get Hotel Name */
                        crSql = "SELECT ISNULL(COMPANY_NM,'') AS COMPANY_NM " +
                        " FROM MST_COMPANY WHERE COMPANY_ID='" + crSqlCompId + "'";
                        objDb.wsOpenConnection(crConString);
                        // Hotel name from the company master. An ampersand is replaced by a space
                        // before the name becomes the HotelName attribute, so "A&B" becomes "A B".
                        string cr_htl_name = System.Convert.ToString(objDb.wsGetVal(crSql));
                        cr_htl_name = cr_htl_name.Replace('&', ' ');
                        objDb.wsCloseConnection();

                        // One RateAmountMessages container receives every RateAmountMessage built
                        // below: one per tariff period, plus a second for a period that has any
                        // day flag set.
                        XmlElement crstatusapplControl = crDoc.CreateElement("RateAmountMessages");
                        crstatusapplControl.SetAttribute("HotelCode", crAId.Trim());
                        crstatusapplControl.SetAttribute("HotelName", cr_htl_name);

                        crRoot.AppendChild(crstatusapplControl);

                        crflg2 = false;

                        /* Get sync data */
                        crSql = "SELECT DISTINCT A.CURRENCY_ID AS 'CRID',A.ROOM_TY_ID AS 'RMID',A.RATE_TY_ID AS 'RTID',B.ISO_CD3,WK_ID AS T_ID,A5_ID as TRF_INC_TAX "
                        + "FROM FO_ROOM_TYPE_TARIFF A "
                        + "LEFT OUTER JOIN MST_CURRENCY B ON A.CURRENCY_ID =B.CURRENCY_ID "
                        + "WHERE A.COMPANY_ID = '" + crSqlCompId + "' "
                        + "AND (A.D_IND IS NULL OR A.D_IND =0) "
                        + "AND A.RATE_TY_ID IN (SELECT RATE_TY_ID FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + crSqlCompId + "' AND A_IND IS NULL) "
                        + "AND A.RATE_TY_ID IN (SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crSqlCompId + "' AND INT_HOTEL_ID='" + crSqlHotelCode + "' AND CM_ID='" + crSqlGDSCode + "' AND A_IND=1) "
                        + "AND A.ROOM_TY_ID IN "
                        + " (SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crSqlCompId + "' AND A_IND IS NULL AND ROOM_TY_ID NOT IN ('PM')"
                        + " AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crSqlCompId + "' AND INT_HOTEL_ID='" + crSqlHotelCode + "' AND CM_ID='" + crSqlGDSCode + "' AND A_IND=1)) "
                        + "AND A.CURRENCY_ID = '" + fnSqlText(crCID) + "'";
                        string crrtsql = crSql;
                        // The UPDATE_DT filter is added unless the sync time holds the sentinel,
                        // so a full send and a never-synced hotel both read every tariff. The
                        // query keeps distinct currency, room type and rate type combinations that
                        // are not deleted. Their rate and room types must be active and mapped to
                        // this hotel and channel, room type 'PM' is excluded, and the currency
                        // must equal the channel's C_ID.
                        if (!crUpdDtTime.Trim().Contains("1801/01/01"))
                            crSql = crSql + " AND A.UPDATE_DT>='" + fnSqlText(crUpdDtTime) + "'";

                        objDb.wsOpenConnection(crConString);
                        // Each row also carries the tax mode columns T_ID (from WK_ID) and
                        // TRF_INC_TAX (from A5_ID). Together they pick before-tax or after-tax
                        // amounts for every period of that combination.
                        DataTable dtrs = objDb.wsGetRows(crSql);
                        objDb.wsCloseConnection();

                        // An empty result returns at once, so no request is posted and RT_UDT
                        // keeps its old value. The next delta run looks at the same changes window
                        // again.
                        if (dtrs.Rows.Count == 0)
                        {
                            crMessage = "Records Not Available";
                            return crMessage;
                        }

                        // All tariff rows share the channel's C_ID currency because of the filter
                        // above, so the first row's ISO code serves every Rate.
                        crSql = "SELECT ISO_CD3 FROM MST_CURRENCY WHERE CURRENCY_ID='" + fnSqlText(dtrs.Rows[0]["CRID"].ToString().Trim()) + "'";
                        objDb.wsOpenConnection(crConString);
                        crset = objDb.wsGetVal(crSql);
                        objDb.wsCloseConnection();

                        // Mapping rows pair every mapped room type with every mapped rate plan of
                        // this hotel and channel, because the join matches only on company, hotel
                        // and channel. For example, two mapped rooms and three mapped plans give
                        // six rows. Each row's CRID is set to the channel currency.
                        crSql = " SELECT '" + fnSqlText(crCID) + "' AS CRID, A.RM_TY AS RMID, B.RATE_ID AS RTID FROM YYINTM0107 A INNER JOIN YYINTM0106 B "
                            + "ON A.COMPANY_ID=B.COMPANY_ID AND A.INT_HOTEL_ID=B.INT_HOTEL_ID AND A.CM_ID=B.CM_ID "
                            + "WHERE A.COMPANY_ID='" + crSqlCompId + "' AND A.INT_HOTEL_ID='" + crSqlHotelCode + "' AND A.CM_ID='" + crSqlGDSCode + "' AND A.A_IND=1 AND B.A_IND=1";
                        objDb.wsOpenConnection(crConString);
                        DataTable dtinvm = objDb.wsGetRows(crSql);
                        objDb.wsCloseConnection();

                        // With tariff rows but no mapping rows, nothing is built. The posting step
                        // then runs on the empty root, sends nothing, and still advances RT_UDT.
                        if (dtrs != null && dtrs.Rows.Count != 0)
                        {
                            if (dtinvm != null && dtinvm.Rows.Count != 0)
                            {
                                // The nested loops keep only tariff combinations that also appear
                                // in the mapping set. Both sides carry the same currency, so the
                                // match comes down to room type and rate type. Messages are
                                // appended in tariff-row order, then mapping-row order.
                                for (int jj = 0; jj < dtrs.Rows.Count; jj++)
                                {
                                    for (int kk = 0; kk < dtinvm.Rows.Count; kk++)
                                    {
                                        if ((dtrs.Rows[jj]["CRID"].ToString().Trim() == dtinvm.Rows[kk]["CRID"].ToString().Trim()) && (dtrs.Rows[jj]["RMID"].ToString().Trim() == dtinvm.Rows[kk]["RMID"].ToString().Trim()) && (dtrs.Rows[jj]["RTID"].ToString().Trim() == dtinvm.Rows[kk]["RTID"].ToString().Trim()))
                                        {
                                            string crT_ID = dtrs.Rows[jj]["T_ID"].ToString().Trim();
                                            // TRF_INC_TAX is "1", empty or another value. Empty
                                            // here also covers a NULL column, because ToString of
                                            // DBNull gives an empty string.
                                            string crTrfIncTax = dtrs.Rows[jj]["TRF_INC_TAX"].ToString().Trim();
                                            // A WK_ID of "01" or empty gives an empty crT_ID, and
                                            // any other value gives "1". With TRF_INC_TAX this
                                            // picks the amount style. Empty with "1" or empty
                                            // gives AmountBeforeTax. "1" with "1" gives
                                            // AmountAfterTax plus TaxInclusive on the extra guest
                                            // amounts. "1" with empty gives AmountBeforeTax. Any
                                            // other pair leaves BaseByGuestAmts empty and writes
                                            // no AdditionalGuestAmounts.
                                            if (crT_ID == "01" || crT_ID == "")
                                                crT_ID = "";
                                            else
                                                crT_ID = "1";

                                            /* Get Individual Data for RM-RT-CUR COMB */
                                            crSql = " SELECT * FROM FO_ROOM_TYPE_TARIFF A INNER JOIN FO_ROOM_RATE_TYPE B "
                                                + " ON A.COMPANY_ID = B.COMPANY_ID AND A.RATE_TY_ID = B.RATE_TY_ID "
                                                + "WHERE  A.COMPANY_ID = '" + crSqlCompId + "' "
                                                + "AND  A.ROOM_TY_ID = '" + fnSqlText(dtinvm.Rows[kk]["RMID"].ToString().Trim()) + "' "
                                                + "AND A.RATE_TY_ID = '" + fnSqlText(dtinvm.Rows[kk]["RTID"].ToString().Trim()) + "' "
                                                + "AND ((FROM_DT BETWEEN '" + crQryFrmDt + "' AND '" + crQryToDt + "' "
                                                + "OR TO_DT BETWEEN '" + crQryFrmDt + "' AND '" + crQryToDt + "') "
                                                + " OR (FROM_DT <='" + crQryFrmDt + "' AND TO_DT>='" + crQryToDt + "')) "
                                                + "AND  (B.A_IND IS NULL OR B.A_IND = 2)";

                                            objDb.wsOpenConnection(crConString);
                                            // Tariff periods of this room and rate type that
                                            // overlap the window: the start falls inside, the end
                                            // falls inside, or the period spans it. The yyMMdd
                                            // text compares in date order because every value has
                                            // the same six-digit form. For example, with the
                                            // window 240510 to 240609, a period from 240401 to
                                            // 240515 matches on its end.
                                            DataTable dttar = objDb.wsGetRows(crSql);
                                            objDb.wsCloseConnection();

                                            if (dttar != null || dttar.Rows.Count != 0)
                                            {
                                                XmlElement crTarRMFLW = null;
                                                XmlElement crTarRootFLW = null;
                                                int intrs = dttar.Rows.Count - 1;

                                                // Each tariff period becomes one RateAmountMessage
                                                // with base amounts. A second message is added when
                                                // any day flag is set, so a period can contribute
                                                // one or two messages.
                                                for (int iFLW = 0; iFLW < dttar.Rows.Count; ++iFLW)
                                                {
                                                    /* Create Tariff for First Level Week */
                                                    crCondFlg = true;
                                                    // FROM_DT and TO_DT must be yyMMdd strings of at
                                                    // least six characters. A shorter value makes
                                                    // Substring throw below, and the whole call ends in
                                                    // "Server Error".
                                                    string crFrmDt = dttar.Rows[iFLW]["FROM_DT"].ToString().Trim();
                                                    string crToDt = dttar.Rows[iFLW]["TO_DT"].ToString().Trim();
                                                    string crCurr = dttar.Rows[iFLW]["CURRENCY_ID"].ToString().Trim();
                                                    string crBRt = dttar.Rows[iFLW]["A2_ID"].ToString().Trim();
                                                    // span and span2 keep the compact dates that become
                                                    // the Start and End attributes, while crFrmDt and
                                                    // crToDt get the slash form for the DateTime
                                                    // comparisons.
                                                    string span = crFrmDt;
                                                    string span2 = crToDt;
                                                    // Two-digit years are read as 20yy, so "240501"
                                                    // becomes "2024/05/01". The same rule applies to the
                                                    // end date.
                                                    crFrmDt = "20" + crFrmDt.Substring(0, 2) + "/" + crFrmDt.Substring(2, 2) + "/" + crFrmDt.Substring(4, 2);
                                                    crToDt = "20" + crToDt.Substring(0, 2) + "/" + crToDt.Substring(2, 2) + "/" + crToDt.Substring(4, 2);

                                                    // This runs only for the first tariff period of the
                                                    // whole call, not of each tariff query, because
                                                    // crDtExpanded is never reset inside the method.
                                                    if (!crDtExpanded)
                                                    {
                                                        crSysDt = "20" + crSysDt.Substring(0, 2) + "/" + crSysDt.Substring(2, 2) + "/" + crSysDt.Substring(4, 2);
                                                        crFLWDt = "20" + crFLWDt.Substring(0, 2) + "/" + crFLWDt.Substring(2, 2) + "/" + crFLWDt.Substring(4, 2);
                                                        crDtExpanded = true;
                                                    }

                                                    DateTime dt2 = wsInit.csDate.wFormatDate(crFrmDt);
                                                    DateTime dt3 = wsInit.csDate.wFormatDate(crToDt);
                                                    DateTime dt4 = wsInit.csDate.wFormatDate(crSysDt);
                                                    DateTime dt5 = wsInit.csDate.wFormatDate(crFLWDt);

                                                    // A period that started before today gets today as
                                                    // its Start. For example, FROM_DT 240501 with today
                                                    // at 240510 gives Start "2024-05-10". The value is
                                                    // taken from crTLWDt because crSysDt is already in
                                                    // slash form.
                                                    if (dt2 < dt4)
                                                    {
                                                        crFrmDt = crSysDt;
                                                        span = crTLWDt;
                                                    }
                                                    // End is always built from span2, the stored TO_DT.
                                                    // A period that reaches past the window keeps its
                                                    // own end date in the message.
                                                    if (dt3 > dt5)
                                                        crToDt = crFLWDt;

                                                    // Compact dates become yyyy-MM-dd with hyphens. For
                                                    // example, "240620" gives "2024-06-20" and "240510"
                                                    // gives "2024-05-10".
                                                    span = "20" + span.Substring(0, 2) + "-" + span.Substring(2, 2) + "-" + span.Substring(4, 2);
                                                    span2 = "20" + span2.Substring(0, 2) + "-" + span2.Substring(2, 2) + "-" + span2.Substring(4, 2);

                                                    /* Get Invcode for rmid*/
                                                    crSql = "SELECT A_ID FROM YYINTM0107 WHERE COMPANY_ID='" + crSqlCompId + "' AND INT_HOTEL_ID='" + crSqlHotelCode + "' AND CM_ID='" + crSqlGDSCode + "' AND A_IND=1 AND RM_TY='" + fnSqlText(dtinvm.Rows[kk]["RMID"].ToString().Trim()) + "'";
                                                    objDb.wsOpenConnection(crConString);
                                                    // Channel inventory code for the room type. It
                                                    // becomes InvTypeCode and later decides which
                                                    // request this message goes into.
                                                    string crAvstaId = objDb.wsGetVal(crSql);
                                                    objDb.wsCloseConnection();

                                                    /* Get Rate id for ratecode*/
                                                    crSql = "SELECT A_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crSqlCompId + "' AND INT_HOTEL_ID='" + crSqlHotelCode + "' AND CM_ID='" + crSqlGDSCode + "' AND A_IND=1 AND RATE_ID='" + fnSqlText(dtinvm.Rows[kk]["RTID"].ToString().Trim()) + "'";
                                                    objDb.wsOpenConnection(crConString);
                                                    // Channel rate plan code for the rate type. It
                                                    // becomes RatePlanCode and is the second key used to
                                                    // split the requests.
                                                    string cr_ratePlanCODE = objDb.wsGetVal(crSql);
                                                    objDb.wsCloseConnection();

                                                    /* Mon to Sun */
                                                    XmlElement crstatusapplControl1 = crDoc.CreateElement("RateAmountMessage");
                                                    // The first message for this period carries the base
                                                    // tariff columns, TAR_SINGLE to TAR_QUADR plus the
                                                    // EXTRA and E_C charges.
                                                    crstatusapplControl.AppendChild(crstatusapplControl1);
                                                    crTarRMFLW = crDoc.CreateElement("StatusApplicationControl");
                                                    crTarRMFLW.SetAttribute("InvTypeCode", crAvstaId.Trim());
                                                    crTarRMFLW.SetAttribute("RatePlanCode", cr_ratePlanCODE.Trim());

                                                    crstatusapplControl1.AppendChild(crTarRMFLW);

                                                    /* Get price for ALL CHILD/EXTN */
                                                    crTarRootFLW = crDoc.CreateElement("Rates");
                                                    // Each message built here holds exactly one control
                                                    // and one Rates element with a single Rate.
                                                    crstatusapplControl1.AppendChild(crTarRootFLW);
                                                   

                                                    // Any day flag equal to "1" marks a period with
                                                    // day-specific pricing, and the first match ends the
                                                    // chain. With no "1" flag, crFlg keeps the false
                                                    // value it was reset to after the previous period.
                                                    if (dttar.Rows[iFLW]["W_1"].ToString().Trim() == "1")
                                                        crFlg = true;
                                                    else if (dttar.Rows[iFLW]["W_2"].ToString().Trim() == "1")
                                                        crFlg = true;
                                                    else if (dttar.Rows[iFLW]["W_3"].ToString().Trim() == "1")
                                                        crFlg = true;
                                                    else if (dttar.Rows[iFLW]["W_4"].ToString().Trim() == "1")
                                                        crFlg = true;
                                                    else if (dttar.Rows[iFLW]["W_5"].ToString().Trim() == "1")
                                                        crFlg = true;
                                                    else if (dttar.Rows[iFLW]["W_6"].ToString().Trim() == "1")
                                                        crFlg = true;
                                                    else if (dttar.Rows[iFLW]["W_7"].ToString().Trim() == "1")
                                                        crFlg = true;

                                                    // Start and End are written first, then any day
                                                    // attributes, then CurrencyCode.
                                                    XmlElement crTarRmTypeFLW = crDoc.CreateElement("Rate");
                                                    crTarRmTypeFLW.SetAttribute("Start", span);
                                                    crTarRmTypeFLW.SetAttribute("End", span2);
                                                    // In this base Rate a flag of "0" makes the day true
                                                    // and "1" makes it false, so flagged days take their
                                                    // price from the second Rate instead. A value other
                                                    // than "0" or "1" writes no attribute for that day.
                                                    // For example, W_6 and W_7 of "1" give Mon to Fri
                                                    // true and Sat and Sun false here.
                                                    if (crFlg)
                                                    {
                                                        if (dttar.Rows[iFLW]["W_1"].ToString().Trim() == "0")
                                                            crTarRmTypeFLW.SetAttribute("Mon", "true");
                                                        else if (dttar.Rows[iFLW]["W_1"].ToString().Trim() == "1")
                                                            crTarRmTypeFLW.SetAttribute("Mon", "false");

                                                        if (dttar.Rows[iFLW]["W_2"].ToString().Trim() == "0")
                                                            crTarRmTypeFLW.SetAttribute("Tue", "true");
                                                        else if (dttar.Rows[iFLW]["W_2"].ToString().Trim() == "1")
                                                            crTarRmTypeFLW.SetAttribute("Tue", "false");

                                                        if (dttar.Rows[iFLW]["W_3"].ToString().Trim() == "0")
                                                            crTarRmTypeFLW.SetAttribute("Weds", "true");
                                                        else if (dttar.Rows[iFLW]["W_3"].ToString().Trim() == "1")
                                                            crTarRmTypeFLW.SetAttribute("Weds", "false");

                                                        if (dttar.Rows[iFLW]["W_4"].ToString().Trim() == "0")
                                                            crTarRmTypeFLW.SetAttribute("Thur", "true");
                                                        else if (dttar.Rows[iFLW]["W_4"].ToString().Trim() == "1")
                                                            crTarRmTypeFLW.SetAttribute("Thur", "false");

                                                        if (dttar.Rows[iFLW]["W_5"].ToString().Trim() == "0")
                                                            crTarRmTypeFLW.SetAttribute("Fri", "true");
                                                        else if (dttar.Rows[iFLW]["W_5"].ToString().Trim() == "1")
                                                            crTarRmTypeFLW.SetAttribute("Fri", "false");

                                                        if (dttar.Rows[iFLW]["W_6"].ToString().Trim() == "0")
                                                            crTarRmTypeFLW.SetAttribute("Sat", "true");
                                                        else if (dttar.Rows[iFLW]["W_6"].ToString().Trim() == "1")
                                                            crTarRmTypeFLW.SetAttribute("Sat", "false");

                                                        if (dttar.Rows[iFLW]["W_7"].ToString().Trim() == "0")
                                                            crTarRmTypeFLW.SetAttribute("Sun", "true");
                                                        else if (dttar.Rows[iFLW]["W_7"].ToString().Trim() == "1")
                                                            crTarRmTypeFLW.SetAttribute("Sun", "false");
                                                    }
                                                    crTarRmTypeFLW.SetAttribute("CurrencyCode", crset);

                                                    crTarRootFLW.AppendChild(crTarRmTypeFLW);

                                                    /* Get Single Tariff */
                                                    crSglShrgVal = 0;
                                                    // TAR_SINGLE is reset first, so a period without a
                                                    // single rate builds no BaseByGuestAmts and no
                                                    // AdditionalGuestAmounts. The Rate then holds only
                                                    // its dates, days and currency.
                                                    if (dttar.Rows[iFLW]["TAR_SINGLE"].ToString().Trim() != "")
                                                        crSglShrgVal = System.Convert.ToDouble(dttar.Rows[iFLW]["TAR_SINGLE"].ToString().Trim());

                                                    // An empty TAR_DOUBLE leaves crDblShrgVal holding an
                                                    // earlier period's value. The double entry below
                                                    // reads the column again and writes "0" in that
                                                    // case.
                                                    if (dttar.Rows[iFLW]["TAR_DOUBLE"].ToString().Trim() != "")
                                                        crDblShrgVal = System.Convert.ToDouble(dttar.Rows[iFLW]["TAR_DOUBLE"].ToString().Trim());

                                                    if (dttar.Rows[iFLW]["TAR_TRIPLE"].ToString().Trim() != "")
                                                        crTrplShrgVal = System.Convert.ToDouble(dttar.Rows[iFLW]["TAR_TRIPLE"].ToString().Trim());

                                                    if (dttar.Rows[iFLW]["TAR_QUADR"].ToString().Trim() != "")
                                                        crQudrShrgVal = System.Convert.ToDouble(dttar.Rows[iFLW]["TAR_QUADR"].ToString().Trim());

                                                    // Extra adult and extra child follow the same
                                                    // keep-if-empty rule. EXTRA_CHILD feeds both the
                                                    // first age band and the child
                                                    // AdditionalGuestAmount.
                                                    if (dttar.Rows[iFLW]["EXTRA_ADULT"].ToString().Trim() != "")
                                                        crEArlVal = System.Convert.ToDouble(dttar.Rows[iFLW]["EXTRA_ADULT"].ToString().Trim());

                                                    if (dttar.Rows[iFLW]["EXTRA_CHILD"].ToString().Trim() != "")
                                                        crEChrgVal1 = System.Convert.ToDouble(dttar.Rows[iFLW]["EXTRA_CHILD"].ToString().Trim());

                                                    // E_C2 and E_C3 feed only the second and third age
                                                    // bands. They have no AdditionalGuestAmount of their
                                                    // own.
                                                    if (dttar.Rows[iFLW]["E_C2"].ToString().Trim() != "")
                                                        crEChrgVal2 = System.Convert.ToDouble(dttar.Rows[iFLW]["E_C2"].ToString().Trim());

                                                    if (dttar.Rows[iFLW]["E_C3"].ToString().Trim() != "")
                                                        crExtraCharge3Tax = System.Convert.ToDouble(dttar.Rows[iFLW]["E_C3"].ToString().Trim());

                                                    double ageAmtTmp = 0;
                                                    /* Process for Base Tariff */
                                                    if (crSglShrgVal != 0)
                                                    {
                                                        // BaseByGuestAmts is appended before the tax mode is
                                                        // checked, so a tax mode pair that matches no branch
                                                        // leaves it empty inside the Rate.
                                                        XmlElement crChrgTaxAmt = crDoc.CreateElement("BaseByGuestAmts");
                                                        crTarRmTypeFLW.AppendChild(crChrgTaxAmt);
                                                        XmlElement crChrgTaxInd = crDoc.CreateElement("BaseByGuestAmt");
                                                        if (crT_ID == "" && (crTrfIncTax == "1" || crTrfIncTax == ""))
                                                        {
                                                            // The "0.00" format keeps two decimals, so 1250
                                                            // becomes "1250.00". The decimal separator comes
                                                            // from the current culture.
                                                            crChrgTaxInd.SetAttribute("AmountBeforeTax", crSglShrgVal.ToString("0.00"));
                                                            crChrgTaxInd.SetAttribute("NumberOfGuests", "1");
                                                            crChrgTaxInd.SetAttribute("AgeQualifyingCode", "10");
                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd);

                                                            XmlElement crChrgTaxInd1 = crDoc.CreateElement("BaseByGuestAmt");
                                                            // NumberOfGuests 2 takes TAR_DOUBLE. An empty column
                                                            // writes "0" rather than a value carried from an
                                                            // earlier period.
                                                            if (dttar.Rows[iFLW]["TAR_DOUBLE"].ToString().Trim() != "")
                                                                crChrgTaxInd1.SetAttribute("AmountBeforeTax", crDblShrgVal.ToString("0.00"));
                                                            else
                                                                crChrgTaxInd1.SetAttribute("AmountBeforeTax", "0");

                                                            crChrgTaxInd1.SetAttribute("NumberOfGuests", "2");
                                                            crChrgTaxInd1.SetAttribute("AgeQualifyingCode", "10");

                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd1);

                                                            XmlElement crChrgTaxInd2 = crDoc.CreateElement("BaseByGuestAmt");
                                                            // NumberOfGuests 3 takes TAR_TRIPLE under the same
                                                            // empty-column rule. For example, 180 gives "180.00"
                                                            // and an empty column gives "0".
                                                            if (dttar.Rows[iFLW]["TAR_TRIPLE"].ToString().Trim() != "")
                                                                crChrgTaxInd2.SetAttribute("AmountBeforeTax", crTrplShrgVal.ToString("0.00"));
                                                            else
                                                                crChrgTaxInd2.SetAttribute("AmountBeforeTax", "0");

                                                            crChrgTaxInd2.SetAttribute("NumberOfGuests", "3");
                                                            crChrgTaxInd2.SetAttribute("AgeQualifyingCode", "10");

                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd2);

                                                            XmlElement crChrgTaxInd3 = crDoc.CreateElement("BaseByGuestAmt");
                                                            // NumberOfGuests 4 takes TAR_QUADR. All four
                                                            // occupancy entries share AgeQualifyingCode 10 and
                                                            // are written in guest-count order.
                                                            if (dttar.Rows[iFLW]["TAR_QUADR"].ToString().Trim() != "")
                                                                crChrgTaxInd3.SetAttribute("AmountBeforeTax", crQudrShrgVal.ToString("0.00"));
                                                            else
                                                                crChrgTaxInd3.SetAttribute("AmountBeforeTax", "0");

                                                            crChrgTaxInd3.SetAttribute("NumberOfGuests", "4");
                                                            crChrgTaxInd3.SetAttribute("AgeQualifyingCode", "10");

                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd3);

                                                            // Each age band entry is the single rate plus that
                                                            // band's extra child charge. For example, single
                                                            // 100, EXTRA_CHILD 20 and crChildAgeLmt1 "0-5" give
                                                            // AmountBeforeTax "120.00", NumberOfGuests 1,
                                                            // AgeQualifyingCode 8, MinAge 0 and MaxAge 5. A
                                                            // charge of 0 or less, or an empty age band, writes
                                                            // nothing for that band.
                                                            if (crEChrgVal1 > 0)
                                                            {
                                                                string[] arrage1 = null;
                                                                // An empty age limit, the default, skips the band.
                                                                if (crChildAgeLmt1 != "")
                                                                {
                                                                    ageAmtTmp = crSglShrgVal + crEChrgVal1;
                                                                    arrage1 = crChildAgeLmt1.Split('-');
                                                                    XmlElement crChrgTaxInd4 = crDoc.CreateElement("BaseByGuestAmt");
                                                                    if (dttar.Rows[iFLW]["EXTRA_CHILD"].ToString().Trim() != "")
                                                                        crChrgTaxInd4.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                    else
                                                                        crChrgTaxInd4.SetAttribute("AmountBeforeTax", "0");

                                                                    crChrgTaxInd4.SetAttribute("NumberOfGuests", "1");
                                                                    crChrgTaxInd4.SetAttribute("AgeQualifyingCode", "8");
                                                                    crChrgTaxInd4.SetAttribute("MinAge", arrage1[0]);
                                                                    crChrgTaxInd4.SetAttribute("MaxAge", arrage1[1]);

                                                                    crChrgTaxAmt.AppendChild(crChrgTaxInd4);
                                                                }
                                                            }

                                                            if (crEChrgVal2 > 0)
                                                            {
                                                                string[] arrage2 = null;
                                                                // The second band uses E_C2 with crChildAgeLmt2. For
                                                                // example, single 100 and E_C2 35 give "135.00". An
                                                                // empty E_C2 column writes "0" even when a carried
                                                                // charge passed the check above.
                                                                ageAmtTmp = crSglShrgVal + crEChrgVal2; 
                                                                if (crChildAgeLmt2 != "")
                                                                {
                                                                    arrage2 = crChildAgeLmt2.Split('-');
                                                                    XmlElement crChrgTaxInd5 = crDoc.CreateElement("BaseByGuestAmt");
                                                                    if (dttar.Rows[iFLW]["E_C2"].ToString().Trim() != "")
                                                                        crChrgTaxInd5.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                    else
                                                                        crChrgTaxInd5.SetAttribute("AmountBeforeTax", "0");

                                                                    crChrgTaxInd5.SetAttribute("NumberOfGuests", "1");
                                                                    crChrgTaxInd5.SetAttribute("AgeQualifyingCode", "8");
                                                                    crChrgTaxInd5.SetAttribute("MinAge", arrage2[0]);
                                                                    crChrgTaxInd5.SetAttribute("MaxAge", arrage2[1]);

                                                                    crChrgTaxAmt.AppendChild(crChrgTaxInd5);
                                                                }
                                                            }

                                                            if (crExtraCharge3Tax > 0)
                                                            {
                                                                string[] arrage3 = null;
                                                                // The third band uses E_C3 with crChildAgeLmt3. For
                                                                // example, single 100 and E_C3 50 give "150.00".
                                                                ageAmtTmp = crSglShrgVal + crExtraCharge3Tax;
                                                                if (crChildAgeLmt3 != "") 
                                                                {
                                                                    arrage3 = crChildAgeLmt3.Split('-');
                                                                    XmlElement crChrgTaxInd6 = crDoc.CreateElement("BaseByGuestAmt");
                                                                    if (dttar.Rows[iFLW]["E_C3"].ToString().Trim() != "")
                                                                        crChrgTaxInd6.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                    else
                                                                        crChrgTaxInd6.SetAttribute("AmountBeforeTax", "0");

                                                                    crChrgTaxInd6.SetAttribute("NumberOfGuests", "1");
                                                                    crChrgTaxInd6.SetAttribute("AgeQualifyingCode", "8");
                                                                    crChrgTaxInd6.SetAttribute("MinAge", arrage3[0]);
                                                                    crChrgTaxInd6.SetAttribute("MaxAge", arrage3[1]);

                                                                    crChrgTaxAmt.AppendChild(crChrgTaxInd6);
                                                                }
                                                            }

                                                            // Extra guest amounts follow the base amounts inside
                                                            // the same Rate: EXTRA_ADULT under code 10 and
                                                            // EXTRA_CHILD under code 8. Each is "0" when its
                                                            // column is empty, and both are written even when
                                                            // the charges are zero.
                                                            XmlElement crrt_ECharge_FLW = crDoc.CreateElement("AdditionalGuestAmounts");
                                                            crTarRmTypeFLW.AppendChild(crrt_ECharge_FLW);
                                                            XmlElement crrt_Tax_Extra_Rt_FLW1 = crDoc.CreateElement("AdditionalGuestAmount");
                                                            crrt_Tax_Extra_Rt_FLW1.SetAttribute("AgeQualifyingCode", "10");
                                                            if (dttar.Rows[iFLW]["EXTRA_ADULT"].ToString().Trim() != "")
                                                                crrt_Tax_Extra_Rt_FLW1.SetAttribute("Amount", crEArlVal.ToString("0.00"));
                                                            else
                                                                crrt_Tax_Extra_Rt_FLW1.SetAttribute("Amount", "0");

                                                            crrt_ECharge_FLW.AppendChild(crrt_Tax_Extra_Rt_FLW1);

                                                            XmlElement crrt_Tax_Extra_Rt_FLW2 = crDoc.CreateElement("AdditionalGuestAmount");
                                                            crrt_Tax_Extra_Rt_FLW2.SetAttribute("AgeQualifyingCode", "8");
                                                            if (dttar.Rows[iFLW]["EXTRA_CHILD"].ToString().Trim() != "")
                                                                crrt_Tax_Extra_Rt_FLW2.SetAttribute("Amount", crEChrgVal1.ToString("0.00"));
                                                            else
                                                                crrt_Tax_Extra_Rt_FLW2.SetAttribute("Amount", "0");

                                                            crrt_ECharge_FLW.AppendChild(crrt_Tax_Extra_Rt_FLW2);
                                                        }
                                                        else if (crT_ID == "1" && crTrfIncTax == "1")
                                                        {
                                                            // Tax-inclusive mode writes the same four occupancy
                                                            // entries with AmountAfterTax instead of
                                                            // AmountBeforeTax. For example, TAR_SINGLE 118 gives
                                                            // AmountAfterTax "118.00".
                                                            XmlElement crChrgTaxInd101 = crDoc.CreateElement("BaseByGuestAmt");
                                                            crChrgTaxInd101.SetAttribute("AmountAfterTax", crSglShrgVal.ToString("0.00"));
                                                            crChrgTaxInd101.SetAttribute("NumberOfGuests", "1");
                                                            crChrgTaxInd101.SetAttribute("AgeQualifyingCode", "10");
                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd101);

                                                            XmlElement crChrgTaxInd201 = crDoc.CreateElement("BaseByGuestAmt");
                                                            // Double occupancy after tax. An empty TAR_DOUBLE
                                                            // writes "0", as in the before-tax layout.
                                                            if (dttar.Rows[iFLW]["TAR_DOUBLE"].ToString().Trim() != "")
                                                                crChrgTaxInd201.SetAttribute("AmountAfterTax", crDblShrgVal.ToString("0.00"));
                                                            else
                                                                crChrgTaxInd201.SetAttribute("AmountAfterTax", "0");

                                                            crChrgTaxInd201.SetAttribute("NumberOfGuests", "2");
                                                            crChrgTaxInd201.SetAttribute("AgeQualifyingCode", "10");
                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd201);

                                                            XmlElement crChrgTaxInd301 = crDoc.CreateElement("BaseByGuestAmt");
                                                            if (dttar.Rows[iFLW]["TAR_TRIPLE"].ToString().Trim() != "")
                                                                crChrgTaxInd301.SetAttribute("AmountAfterTax", crTrplShrgVal.ToString("0.00"));
                                                            else
                                                                crChrgTaxInd301.SetAttribute("AmountAfterTax", "0");

                                                            crChrgTaxInd301.SetAttribute("NumberOfGuests", "3");
                                                            crChrgTaxInd301.SetAttribute("AgeQualifyingCode", "10");
                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd301);

                                                            XmlElement crChrgTaxInd401 = crDoc.CreateElement("BaseByGuestAmt");
                                                            if (dttar.Rows[iFLW]["TAR_QUADR"].ToString().Trim() != "")
                                                                crChrgTaxInd401.SetAttribute("AmountAfterTax", crQudrShrgVal.ToString("0.00"));
                                                            else
                                                                crChrgTaxInd401.SetAttribute("AmountAfterTax", "0");

                                                            crChrgTaxInd401.SetAttribute("NumberOfGuests", "4");
                                                            crChrgTaxInd401.SetAttribute("AgeQualifyingCode", "10");
                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd401);

                                                            if (crEChrgVal1 > 0)
                                                            {
                                                                string[] arrage1 = null;
                                                                if (crChildAgeLmt1 != "")
                                                                {
                                                                    // Age bands in this mode use the same
                                                                    // single-plus-charge sum, written as AmountAfterTax.
                                                                    // For example, single 118 and EXTRA_CHILD 11.8 give
                                                                    // "129.80".
                                                                    ageAmtTmp = crSglShrgVal + crEChrgVal1; 
                                                                    arrage1 = crChildAgeLmt1.Split('-');
                                                                    XmlElement crChrgTaxInd411 = crDoc.CreateElement("BaseByGuestAmt");
                                                                    if (dttar.Rows[iFLW]["EXTRA_CHILD"].ToString().Trim() != "")
                                                                        crChrgTaxInd411.SetAttribute("AmountAfterTax", ageAmtTmp.ToString("0.00"));
                                                                    else
                                                                        crChrgTaxInd411.SetAttribute("AmountAfterTax", "0");

                                                                    crChrgTaxInd411.SetAttribute("NumberOfGuests", "1");
                                                                    crChrgTaxInd411.SetAttribute("AgeQualifyingCode", "8");
                                                                    crChrgTaxInd411.SetAttribute("MinAge", arrage1[0]);
                                                                    crChrgTaxInd411.SetAttribute("MaxAge", arrage1[1]);

                                                                    crChrgTaxAmt.AppendChild(crChrgTaxInd411);
                                                                }
                                                            }

                                                            if (crEChrgVal2 > 0)
                                                            {
                                                                string[] arrge2 = null;
                                                                // The second after-tax band adds E_C2 to the single
                                                                // rate. For example, 118 plus 23.6 gives "141.60".
                                                                ageAmtTmp = crSglShrgVal + crEChrgVal2; 
                                                                if (crChildAgeLmt2 != "")
                                                                {
                                                                    arrge2 = crChildAgeLmt2.Split('-');
                                                                    XmlElement crChrgTaxInd501 = crDoc.CreateElement("BaseByGuestAmt");
                                                                    if (dttar.Rows[iFLW]["E_C2"].ToString().Trim() != "")
                                                                        crChrgTaxInd501.SetAttribute("AmountAfterTax", ageAmtTmp.ToString("0.00"));
                                                                    else
                                                                        crChrgTaxInd501.SetAttribute("AmountAfterTax", "0");

                                                                    crChrgTaxInd501.SetAttribute("NumberOfGuests", "1");
                                                                    crChrgTaxInd501.SetAttribute("AgeQualifyingCode", "8");
                                                                    crChrgTaxInd501.SetAttribute("MinAge", arrge2[0]);
                                                                    crChrgTaxInd501.SetAttribute("MaxAge", arrge2[1]);

                                                                    crChrgTaxAmt.AppendChild(crChrgTaxInd501);
                                                                }
                                                            }

                                                            if (crExtraCharge3Tax > 0)
                                                            {
                                                                string[] arrge3 = null;
                                                                // The third after-tax band adds E_C3 to the single
                                                                // rate under crChildAgeLmt3.
                                                                ageAmtTmp = crSglShrgVal + crExtraCharge3Tax; 
                                                                if (crChildAgeLmt3 != "")
                                                                {
                                                                    arrge3 = crChildAgeLmt3.Split('-');
                                                                    XmlElement crChrgTaxInd601 = crDoc.CreateElement("BaseByGuestAmt");
                                                                    if (dttar.Rows[iFLW]["E_C3"].ToString().Trim() != "")
                                                                        crChrgTaxInd601.SetAttribute("AmountAfterTax", ageAmtTmp.ToString("0.00"));
                                                                    else
                                                                        crChrgTaxInd601.SetAttribute("AmountAfterTax", "0");

                                                                    crChrgTaxInd601.SetAttribute("NumberOfGuests", "1");
                                                                    crChrgTaxInd601.SetAttribute("AgeQualifyingCode", "8");
                                                                    crChrgTaxInd601.SetAttribute("MinAge", arrge3[0]);
                                                                    crChrgTaxInd601.SetAttribute("MaxAge", arrge3[1]);
                                                                    
                                                                    crChrgTaxAmt.AppendChild(crChrgTaxInd601);
                                                                }
                                                            }

                                                            XmlElement crrt_ECharge_FLW1 = crDoc.CreateElement("AdditionalGuestAmounts");
                                                            crTarRmTypeFLW.AppendChild(crrt_ECharge_FLW1);
                                                            XmlElement crrt_Tax_Extra_Rt_FLW1 = crDoc.CreateElement("AdditionalGuestAmount");
                                                            // Only this mode marks the extra guest amounts
                                                            // TaxInclusive. The amounts come from the same
                                                            // EXTRA_ADULT and EXTRA_CHILD columns as in the
                                                            // other modes.
                                                            crrt_Tax_Extra_Rt_FLW1.SetAttribute("TaxInclusive", "true");
                                                            crrt_Tax_Extra_Rt_FLW1.SetAttribute("AgeQualifyingCode", "10");
                                                            if (dttar.Rows[iFLW]["EXTRA_ADULT"].ToString().Trim() != "")
                                                                crrt_Tax_Extra_Rt_FLW1.SetAttribute("Amount", crEArlVal.ToString("0.00"));
                                                            else
                                                                crrt_Tax_Extra_Rt_FLW1.SetAttribute("Amount", "0");

                                                            crrt_ECharge_FLW1.AppendChild(crrt_Tax_Extra_Rt_FLW1);

                                                            XmlElement crrt_Tax_Extra_Rt_FLW2 = crDoc.CreateElement("AdditionalGuestAmount");
                                                            crrt_Tax_Extra_Rt_FLW2.SetAttribute("TaxInclusive", "true");
                                                            crrt_Tax_Extra_Rt_FLW2.SetAttribute("AgeQualifyingCode", "8");
                                                            if (dttar.Rows[iFLW]["EXTRA_CHILD"].ToString().Trim() != "")
                                                                crrt_Tax_Extra_Rt_FLW2.SetAttribute("Amount", crEChrgVal1.ToString("0.00"));
                                                            else
                                                                crrt_Tax_Extra_Rt_FLW2.SetAttribute("Amount", "0");

                                                            crrt_ECharge_FLW1.AppendChild(crrt_Tax_Extra_Rt_FLW2);
                                                        }
                                                        else if (crT_ID == "1" && crTrfIncTax == "")
                                                        {
                                                            // crT_ID "1" with an empty TRF_INC_TAX writes the
                                                            // before-tax layout, with the same entries and codes
                                                            // as the first branch.
                                                            XmlElement crChrgTaxInd101 = crDoc.CreateElement("BaseByGuestAmt");
                                                            crChrgTaxInd101.SetAttribute("AmountBeforeTax", crSglShrgVal.ToString("0.00"));
                                                            crChrgTaxInd101.SetAttribute("NumberOfGuests", "1");
                                                            crChrgTaxInd101.SetAttribute("AgeQualifyingCode", "10");
                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd101);

                                                            XmlElement crChrgTaxInd201 = crDoc.CreateElement("BaseByGuestAmt");
                                                            if (dttar.Rows[iFLW]["TAR_DOUBLE"].ToString().Trim() != "")
                                                                crChrgTaxInd201.SetAttribute("AmountBeforeTax", crDblShrgVal.ToString("0.00"));
                                                            else
                                                                crChrgTaxInd201.SetAttribute("AmountBeforeTax", "0");

                                                            crChrgTaxInd201.SetAttribute("NumberOfGuests", "2");
                                                            crChrgTaxInd201.SetAttribute("AgeQualifyingCode", "10");
                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd201);

                                                            XmlElement crChrgTaxInd301 = crDoc.CreateElement("BaseByGuestAmt");
                                                            if (dttar.Rows[iFLW]["TAR_TRIPLE"].ToString().Trim() != "")
                                                                crChrgTaxInd301.SetAttribute("AmountBeforeTax", crTrplShrgVal.ToString("0.00"));
                                                            else
                                                                crChrgTaxInd301.SetAttribute("AmountBeforeTax", "0");

                                                            crChrgTaxInd301.SetAttribute("NumberOfGuests", "3");
                                                            crChrgTaxInd301.SetAttribute("AgeQualifyingCode", "10");
                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd301);

                                                            XmlElement crChrgTaxInd401 = crDoc.CreateElement("BaseByGuestAmt");
                                                            if (dttar.Rows[iFLW]["TAR_QUADR"].ToString().Trim() != "")
                                                                crChrgTaxInd401.SetAttribute("AmountBeforeTax", crQudrShrgVal.ToString("0.00"));
                                                            else
                                                                crChrgTaxInd401.SetAttribute("AmountBeforeTax", "0");

                                                            crChrgTaxInd401.SetAttribute("NumberOfGuests", "4");
                                                            crChrgTaxInd401.SetAttribute("AgeQualifyingCode", "10");
                                                            crChrgTaxAmt.AppendChild(crChrgTaxInd401);

                                                            if (crEChrgVal1 > 0)
                                                            {
                                                                string[] arrage1 = null;
                                                                if (crChildAgeLmt1 != "")
                                                                {
                                                                    // Child band sums are the same as in the first
                                                                    // branch. For example, single 90 and EXTRA_CHILD 15
                                                                    // give "105.00" for the crChildAgeLmt1 range.
                                                                    ageAmtTmp = crSglShrgVal + crEChrgVal1; 
                                                                    arrage1 = crChildAgeLmt1.Split('-');
                                                                    XmlElement crChrgTaxInd411 = crDoc.CreateElement("BaseByGuestAmt");
                                                                    if (dttar.Rows[iFLW]["EXTRA_CHILD"].ToString().Trim() != "")
                                                                        crChrgTaxInd411.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                    else
                                                                        crChrgTaxInd411.SetAttribute("AmountBeforeTax", "0");

                                                                    crChrgTaxInd411.SetAttribute("NumberOfGuests", "1");
                                                                    crChrgTaxInd411.SetAttribute("AgeQualifyingCode", "8");
                                                                    crChrgTaxInd411.SetAttribute("MinAge", arrage1[0]);
                                                                    crChrgTaxInd411.SetAttribute("MaxAge", arrage1[1]);

                                                                    crChrgTaxAmt.AppendChild(crChrgTaxInd411);
                                                                }
                                                            }

                                                            if (crEChrgVal2 > 0)
                                                            {
                                                                string[] arrge2 = null;
                                                                ageAmtTmp = crSglShrgVal + crEChrgVal2; 
                                                                if (crChildAgeLmt2 != "")
                                                                {
                                                                    arrge2 = crChildAgeLmt2.Split('-');
                                                                    XmlElement crChrgTaxInd501 = crDoc.CreateElement("BaseByGuestAmt");
                                                                    if (dttar.Rows[iFLW]["E_C2"].ToString().Trim() != "")
                                                                        crChrgTaxInd501.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                    else
                                                                        crChrgTaxInd501.SetAttribute("AmountBeforeTax", "0");

                                                                    crChrgTaxInd501.SetAttribute("NumberOfGuests", "1");
                                                                    crChrgTaxInd501.SetAttribute("AgeQualifyingCode", "8");
                                                                    crChrgTaxInd501.SetAttribute("MinAge", arrge2[0]);
                                                                    crChrgTaxInd501.SetAttribute("MaxAge", arrge2[1]);

                                                                    crChrgTaxAmt.AppendChild(crChrgTaxInd501);
                                                                }
                                                            }

                                                            if (crExtraCharge3Tax > 0)
                                                            {
                                                                string[] arrge3 = null;
                                                                ageAmtTmp = crSglShrgVal + crExtraCharge3Tax; 
                                                                if (crChildAgeLmt3 != "")
                                                                {
                                                                    arrge3 = crChildAgeLmt3.Split('-');

                                                                    XmlElement crChrgTaxInd601 = crDoc.CreateElement("BaseByGuestAmt");
                                                                    if (dttar.Rows[iFLW]["E_C3"].ToString().Trim() != "")
                                                                        crChrgTaxInd601.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                    else
                                                                        crChrgTaxInd601.SetAttribute("AmountBeforeTax", "0");

                                                                    crChrgTaxInd601.SetAttribute("NumberOfGuests", "1");
                                                                    crChrgTaxInd601.SetAttribute("AgeQualifyingCode", "8");
                                                                    crChrgTaxInd601.SetAttribute("MinAge", arrge3[0]);
                                                                    crChrgTaxInd601.SetAttribute("MaxAge", arrge3[1]);

                                                                    crChrgTaxAmt.AppendChild(crChrgTaxInd601);
                                                                }
                                                            }

                                                            // These AdditionalGuestAmounts carry no TaxInclusive
                                                            // attribute, matching the first branch.
                                                            XmlElement crrt_ECharge_FLW = crDoc.CreateElement("AdditionalGuestAmounts");
                                                            crTarRmTypeFLW.AppendChild(crrt_ECharge_FLW);
                                                            XmlElement crrt_Tax_Extra_Rt_FLW1 = crDoc.CreateElement("AdditionalGuestAmount");
                                                            crrt_Tax_Extra_Rt_FLW1.SetAttribute("AgeQualifyingCode", "10");
                                                            if (dttar.Rows[iFLW]["EXTRA_ADULT"].ToString().Trim() != "")
                                                                crrt_Tax_Extra_Rt_FLW1.SetAttribute("Amount", crEArlVal.ToString("0.00"));
                                                            else
                                                                crrt_Tax_Extra_Rt_FLW1.SetAttribute("Amount", "0");

                                                            crrt_ECharge_FLW.AppendChild(crrt_Tax_Extra_Rt_FLW1);

                                                            XmlElement crrt_Tax_Extra_Rt_FLW2 = crDoc.CreateElement("AdditionalGuestAmount");
                                                            crrt_Tax_Extra_Rt_FLW2.SetAttribute("AgeQualifyingCode", "8");
                                                            if (dttar.Rows[iFLW]["EXTRA_CHILD"].ToString().Trim() != "")
                                                                crrt_Tax_Extra_Rt_FLW2.SetAttribute("Amount", crEChrgVal1.ToString("0.00"));
                                                            else
                                                                crrt_Tax_Extra_Rt_FLW2.SetAttribute("Amount", "0");

                                                            crrt_ECharge_FLW.AppendChild(crrt_Tax_Extra_Rt_FLW2);
                                                        }
                                                    }

                                                    XmlElement crstatupldApplCtrl1 = null;
                                                    XmlElement crTarRootFLW1 = null;

                                                    // The day-specific second message for the same room
                                                    // and plan is built only when a day flag is set. It
                                                    // repeats Start and End, flips the day attributes
                                                    // and takes its amounts from the W_ columns.
                                                    if (crFlg)
                                                    {
                                                        /* Create General Tariff for First Level Week */
                                                        /* Create Distribution */
                                                        XmlElement crstatusapplControl2 = crDoc.CreateElement("RateAmountMessage");
                                                        // It is appended as a separate RateAmountMessage
                                                        // with its own control, so the split step later
                                                        // treats it like any other message of this room and
                                                        // plan.
                                                        crstatusapplControl.AppendChild(crstatusapplControl2);
                                                        crstatupldApplCtrl1 = crDoc.CreateElement("StatusApplicationControl");
                                                        crstatupldApplCtrl1.SetAttribute("InvTypeCode", crAvstaId.Trim());
                                                        crstatupldApplCtrl1.SetAttribute("RatePlanCode", cr_ratePlanCODE.Trim());

                                                        crstatusapplControl2.AppendChild(crstatupldApplCtrl1);

                                                        crTarRootFLW1 = crDoc.CreateElement("Rates");
                                                        crstatusapplControl2.AppendChild(crTarRootFLW1);

                                                        /* Create Status */
                                                        XmlElement crCGRmTypeFLW1 = crDoc.CreateElement("Rate");
                                                        crCGRmTypeFLW1.SetAttribute("Start", span);
                                                        crCGRmTypeFLW1.SetAttribute("End", span2);

                                                        // The flags now read the other way: "1" gives true
                                                        // and "0" gives false. With W_6 and W_7 of "1", this
                                                        // Rate covers only Sat and Sun.
                                                        if (dttar.Rows[iFLW]["W_1"].ToString().Trim() == "0")
                                                            crCGRmTypeFLW1.SetAttribute("Mon", "false");
                                                        else if (dttar.Rows[iFLW]["W_1"].ToString().Trim() == "1")
                                                            crCGRmTypeFLW1.SetAttribute("Mon", "true");

                                                        if (dttar.Rows[iFLW]["W_2"].ToString().Trim() == "0")
                                                            crCGRmTypeFLW1.SetAttribute("Tue", "false");
                                                        else if (dttar.Rows[iFLW]["W_2"].ToString().Trim() == "1")
                                                            crCGRmTypeFLW1.SetAttribute("Tue", "true");

                                                        if (dttar.Rows[iFLW]["W_3"].ToString().Trim() == "0")
                                                            crCGRmTypeFLW1.SetAttribute("Weds", "false");
                                                        else if (dttar.Rows[iFLW]["W_3"].ToString().Trim() == "1")
                                                            crCGRmTypeFLW1.SetAttribute("Weds", "true");

                                                        if (dttar.Rows[iFLW]["W_4"].ToString().Trim() == "0")
                                                            crCGRmTypeFLW1.SetAttribute("Thur", "false");
                                                        else if (dttar.Rows[iFLW]["W_4"].ToString().Trim() == "1")
                                                            crCGRmTypeFLW1.SetAttribute("Thur", "true");

                                                        if (dttar.Rows[iFLW]["W_5"].ToString().Trim() == "0")
                                                            crCGRmTypeFLW1.SetAttribute("Fri", "false");
                                                        else if (dttar.Rows[iFLW]["W_5"].ToString().Trim() == "1")
                                                            crCGRmTypeFLW1.SetAttribute("Fri", "true");

                                                        if (dttar.Rows[iFLW]["W_6"].ToString().Trim() == "0")
                                                            crCGRmTypeFLW1.SetAttribute("Sat", "false");
                                                        else if (dttar.Rows[iFLW]["W_6"].ToString().Trim() == "1")
                                                            crCGRmTypeFLW1.SetAttribute("Sat", "true");

                                                        if (dttar.Rows[iFLW]["W_7"].ToString().Trim() == "0")
                                                            crCGRmTypeFLW1.SetAttribute("Sun", "false");
                                                        else if (dttar.Rows[iFLW]["W_7"].ToString().Trim() == "1")
                                                            crCGRmTypeFLW1.SetAttribute("Sun", "true");
                                                        crCGRmTypeFLW1.SetAttribute("CurrencyCode", crset);

                                                        crTarRootFLW1.AppendChild(crCGRmTypeFLW1);

                                                        // W_ADL1 to W_ECHL3 replace the amounts only when
                                                        // they are not empty. An empty W_ADL1 leaves the
                                                        // TAR_SINGLE value in crSglShrgVal, so that single
                                                        // amount is written here too. The double to quad
                                                        // entries check their own W_ column and write "0"
                                                        // when it is empty.
                                                        if (dttar.Rows[iFLW]["W_ADL1"].ToString().Trim() != "")
                                                            crSglShrgVal = System.Convert.ToDouble(dttar.Rows[iFLW]["W_ADL1"].ToString().Trim());

                                                        if (dttar.Rows[iFLW]["W_ADL2"].ToString().Trim() != "")
                                                            crDblShrgVal = System.Convert.ToDouble(dttar.Rows[iFLW]["W_ADL2"].ToString().Trim());

                                                        if (dttar.Rows[iFLW]["W_ADL3"].ToString().Trim() != "")
                                                            crTrplShrgVal = System.Convert.ToDouble(dttar.Rows[iFLW]["W_ADL3"].ToString().Trim());

                                                        if (dttar.Rows[iFLW]["W_ADL4"].ToString().Trim() != "")
                                                            crQudrShrgVal = System.Convert.ToDouble(dttar.Rows[iFLW]["W_ADL4"].ToString().Trim());

                                                        if (dttar.Rows[iFLW]["W_EADL"].ToString().Trim() != "")
                                                            crEArlVal = System.Convert.ToDouble(dttar.Rows[iFLW]["W_EADL"].ToString().Trim());

                                                        if (dttar.Rows[iFLW]["W_ECHL1"].ToString().Trim() != "")
                                                            crEChrgVal1 = System.Convert.ToDouble(dttar.Rows[iFLW]["W_ECHL1"].ToString().Trim());

                                                        if (dttar.Rows[iFLW]["W_ECHL2"].ToString().Trim() != "")
                                                            crEChrgVal2 = System.Convert.ToDouble(dttar.Rows[iFLW]["W_ECHL2"].ToString().Trim());

                                                        if (dttar.Rows[iFLW]["W_ECHL3"].ToString().Trim() != "")
                                                            crExtraCharge3Tax = System.Convert.ToDouble(dttar.Rows[iFLW]["W_ECHL3"].ToString().Trim());

                                                        /* Process for Tariff */
                                                        if (crSglShrgVal != 0)
                                                        {
                                                            // Built only when the single amount, from W_ADL1 or
                                                            // carried over from TAR_SINGLE, is non-zero.
                                                            XmlElement crChrgTaxAmtFLW = crDoc.CreateElement("BaseByGuestAmts");
                                                            crCGRmTypeFLW1.AppendChild(crChrgTaxAmtFLW);
                                                            XmlElement crChrgTaxIndFLW = crDoc.CreateElement("BaseByGuestAmt");
                                                            // The tax mode is the same crT_ID and TRF_INC_TAX
                                                            // pair as in the first message, so both Rates of a
                                                            // period use the same amount style.
                                                            if (crT_ID == "" && (crTrfIncTax == "1" || crTrfIncTax == ""))
                                                            {
                                                                crChrgTaxIndFLW.SetAttribute("AmountBeforeTax", crSglShrgVal.ToString("0.00"));
                                                                crChrgTaxIndFLW.SetAttribute("NumberOfGuests", "1");
                                                                crChrgTaxIndFLW.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxIndFLW);

                                                                XmlElement crChrgTaxInd1FLW = crDoc.CreateElement("BaseByGuestAmt");
                                                                // W_ADL2 feeds the two-guest entry of the
                                                                // day-specific Rate. For example, 160 gives
                                                                // "160.00".
                                                                if (dttar.Rows[iFLW]["W_ADL2"].ToString().Trim() != "")
                                                                    crChrgTaxInd1FLW.SetAttribute("AmountBeforeTax", crDblShrgVal.ToString("0.00"));
                                                                else
                                                                    crChrgTaxInd1FLW.SetAttribute("AmountBeforeTax", "0");

                                                                crChrgTaxInd1FLW.SetAttribute("NumberOfGuests", "2");
                                                                crChrgTaxInd1FLW.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd1FLW);

                                                                XmlElement crChrgTaxInd2FLW = crDoc.CreateElement("BaseByGuestAmt");
                                                                if (dttar.Rows[iFLW]["W_ADL3"].ToString().Trim() != "")
                                                                    crChrgTaxInd2FLW.SetAttribute("AmountBeforeTax", crTrplShrgVal.ToString("0.00"));
                                                                else
                                                                    crChrgTaxInd2FLW.SetAttribute("AmountBeforeTax", "0");

                                                                crChrgTaxInd2FLW.SetAttribute("NumberOfGuests", "3");
                                                                crChrgTaxInd2FLW.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd2FLW);

                                                                XmlElement crChrgTaxInd3FLW = crDoc.CreateElement("BaseByGuestAmt");
                                                                if (dttar.Rows[iFLW]["W_ADL4"].ToString().Trim() != "")
                                                                    crChrgTaxInd3FLW.SetAttribute("AmountBeforeTax", crQudrShrgVal.ToString("0.00"));
                                                                else
                                                                    crChrgTaxInd3FLW.SetAttribute("AmountBeforeTax", "0");

                                                                crChrgTaxInd3FLW.SetAttribute("NumberOfGuests", "4");
                                                                crChrgTaxInd3FLW.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd3FLW);

                                                                if (crEChrgVal1 > 0)
                                                                {
                                                                    string[] arrage1 = null;
                                                                    if (crChildAgeLmt1 != "")
                                                                    {
                                                                        // A day-specific child band adds the charge to the
                                                                        // single amount. For example, W_ADL1 140 and W_ECHL1
                                                                        // 25 give "165.00". An empty W_ECHL1 writes "0" even
                                                                        // when a carried charge passed the check.
                                                                        ageAmtTmp = crSglShrgVal + crEChrgVal1;
                                                                        arrage1 = crChildAgeLmt1.Split('-');
                                                                        XmlElement crChrgTaxInd4FLW = crDoc.CreateElement("BaseByGuestAmt");
                                                                        if (dttar.Rows[iFLW]["W_ECHL1"].ToString().Trim() != "")
                                                                            crChrgTaxInd4FLW.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                        else
                                                                            crChrgTaxInd4FLW.SetAttribute("AmountBeforeTax", "0");

                                                                        crChrgTaxInd4FLW.SetAttribute("NumberOfGuests", "1");
                                                                        crChrgTaxInd4FLW.SetAttribute("AgeQualifyingCode", "8");
                                                                        crChrgTaxInd4FLW.SetAttribute("MinAge", arrage1[0]);
                                                                        crChrgTaxInd4FLW.SetAttribute("MaxAge", arrage1[1]);

                                                                        crChrgTaxAmtFLW.AppendChild(crChrgTaxInd4FLW);
                                                                    }
                                                                }

                                                                if (crEChrgVal2 > 0)
                                                                {
                                                                    string[] arrage2 = null;
                                                                    // The second band uses W_ECHL2. For example, W_ADL1
                                                                    // 140 and W_ECHL2 30 give "170.00" under
                                                                    // crChildAgeLmt2.
                                                                    ageAmtTmp = crSglShrgVal + crEChrgVal2;
                                                                    if (crChildAgeLmt2 != "")
                                                                    {
                                                                        arrage2 = crChildAgeLmt2.Split('-');
                                                                        XmlElement crChrgTaxInd5FLW = crDoc.CreateElement("BaseByGuestAmt");
                                                                        if (dttar.Rows[iFLW]["W_ECHL2"].ToString().Trim() != "")
                                                                            crChrgTaxInd5FLW.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                        else
                                                                            crChrgTaxInd5FLW.SetAttribute("AmountBeforeTax", "0");

                                                                        crChrgTaxInd5FLW.SetAttribute("NumberOfGuests", "1");
                                                                        crChrgTaxInd5FLW.SetAttribute("AgeQualifyingCode", "8");
                                                                        crChrgTaxInd5FLW.SetAttribute("MinAge", arrage2[0]);
                                                                        crChrgTaxInd5FLW.SetAttribute("MaxAge", arrage2[1]);

                                                                        crChrgTaxAmtFLW.AppendChild(crChrgTaxInd5FLW);
                                                                    }
                                                                }

                                                                if (crExtraCharge3Tax > 0)
                                                                {
                                                                    string[] arrage3 = null;
                                                                    // The third band uses W_ECHL3 with crChildAgeLmt3
                                                                    // and follows the same sum.
                                                                    ageAmtTmp = crSglShrgVal + crExtraCharge3Tax;
                                                                    if (crChildAgeLmt3 != "")
                                                                    {
                                                                        arrage3 = crChildAgeLmt3.Split('-');
                                                                        XmlElement crChrgTaxInd6FLW = crDoc.CreateElement("BaseByGuestAmt");
                                                                        if (dttar.Rows[iFLW]["W_ECHL3"].ToString().Trim() != "")
                                                                            crChrgTaxInd6FLW.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                        else
                                                                            crChrgTaxInd6FLW.SetAttribute("AmountBeforeTax", "0");

                                                                        crChrgTaxInd6FLW.SetAttribute("NumberOfGuests", "1");
                                                                        crChrgTaxInd6FLW.SetAttribute("AgeQualifyingCode", "8");
                                                                        crChrgTaxInd6FLW.SetAttribute("MinAge", arrage3[0]);
                                                                        crChrgTaxInd6FLW.SetAttribute("MaxAge", arrage3[1]);

                                                                        crChrgTaxAmtFLW.AppendChild(crChrgTaxInd6FLW);
                                                                    }
                                                                }

                                                                // W_EADL and W_ECHL1 feed the extra adult and extra
                                                                // child amounts of the day-specific Rate, under
                                                                // codes 10 and 8.
                                                                XmlElement crrt_ECharge_TGP = crDoc.CreateElement("AdditionalGuestAmounts");
                                                                crCGRmTypeFLW1.AppendChild(crrt_ECharge_TGP);
                                                                XmlElement crrt_Tax_Extra_Rt_TGP1 = crDoc.CreateElement("AdditionalGuestAmount");
                                                                crrt_Tax_Extra_Rt_TGP1.SetAttribute("AgeQualifyingCode", "10");
                                                                if (dttar.Rows[iFLW]["W_EADL"].ToString().Trim() != "")
                                                                    crrt_Tax_Extra_Rt_TGP1.SetAttribute("Amount", crEArlVal.ToString("0.00"));
                                                                else
                                                                    crrt_Tax_Extra_Rt_TGP1.SetAttribute("Amount", "0");

                                                                crrt_ECharge_TGP.AppendChild(crrt_Tax_Extra_Rt_TGP1);

                                                                XmlElement crrt_Tax_Extra_Rt_TGP2 = crDoc.CreateElement("AdditionalGuestAmount");
                                                                crrt_Tax_Extra_Rt_TGP2.SetAttribute("AgeQualifyingCode", "8");
                                                                if (dttar.Rows[iFLW]["W_ECHL1"].ToString().Trim() != "")
                                                                    crrt_Tax_Extra_Rt_TGP2.SetAttribute("Amount", crEChrgVal1.ToString("0.00"));
                                                                else
                                                                    crrt_Tax_Extra_Rt_TGP2.SetAttribute("Amount", "0");

                                                                crrt_ECharge_TGP.AppendChild(crrt_Tax_Extra_Rt_TGP2);
                                                            }
                                                            else if (crT_ID == "1" && crTrfIncTax == "1")
                                                            {
                                                                // After-tax layout for the day-specific Rate, chosen
                                                                // by the same tax pair as the base Rate of this
                                                                // period.
                                                                XmlElement crChrgTaxInd101 = crDoc.CreateElement("BaseByGuestAmt");
                                                                crChrgTaxInd101.SetAttribute("AmountAfterTax", crSglShrgVal.ToString("0.00"));
                                                                crChrgTaxInd101.SetAttribute("NumberOfGuests", "1");
                                                                crChrgTaxInd101.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd101);

                                                                XmlElement crChrgTaxInd201 = crDoc.CreateElement("BaseByGuestAmt");
                                                                if (dttar.Rows[iFLW]["W_ADL2"].ToString().Trim() != "")
                                                                    crChrgTaxInd201.SetAttribute("AmountAfterTax", crDblShrgVal.ToString("0.00"));
                                                                else
                                                                    crChrgTaxInd201.SetAttribute("AmountAfterTax", "0");

                                                                crChrgTaxInd201.SetAttribute("NumberOfGuests", "2");
                                                                crChrgTaxInd201.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd201);

                                                                XmlElement crChrgTaxInd301 = crDoc.CreateElement("BaseByGuestAmt");
                                                                if (dttar.Rows[iFLW]["W_ADL3"].ToString().Trim() != "")
                                                                    crChrgTaxInd301.SetAttribute("AmountAfterTax", crTrplShrgVal.ToString("0.00"));
                                                                else
                                                                    crChrgTaxInd301.SetAttribute("AmountAfterTax", "0");

                                                                crChrgTaxInd301.SetAttribute("NumberOfGuests", "3");
                                                                crChrgTaxInd301.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd301);

                                                                XmlElement crChrgTaxInd401 = crDoc.CreateElement("BaseByGuestAmt");
                                                                if (dttar.Rows[iFLW]["W_ADL4"].ToString().Trim() != "")
                                                                    crChrgTaxInd401.SetAttribute("AmountAfterTax", crQudrShrgVal.ToString("0.00"));
                                                                else
                                                                    crChrgTaxInd401.SetAttribute("AmountAfterTax", "0");

                                                                crChrgTaxInd401.SetAttribute("NumberOfGuests", "4");
                                                                crChrgTaxInd401.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd401);

                                                                if (crEChrgVal1 > 0)
                                                                {
                                                                    string[] arrage1 = null;
                                                                    if (crChildAgeLmt1 != "")
                                                                    {
                                                                        // The after-tax child band is the W_ADL1-based
                                                                        // single amount plus W_ECHL1. For example, 150 plus
                                                                        // 20 gives "170.00".
                                                                        ageAmtTmp = crSglShrgVal + crEChrgVal1;
                                                                        arrage1 = crChildAgeLmt1.Split('-');

                                                                        XmlElement crChrgTaxInd411 = crDoc.CreateElement("BaseByGuestAmt");
                                                                        if (dttar.Rows[iFLW]["W_ECHL1"].ToString().Trim() != "")
                                                                            crChrgTaxInd411.SetAttribute("AmountAfterTax", ageAmtTmp.ToString("0.00"));
                                                                        else
                                                                            crChrgTaxInd411.SetAttribute("AmountAfterTax", "0");

                                                                        crChrgTaxInd411.SetAttribute("NumberOfGuests", "1");
                                                                        crChrgTaxInd411.SetAttribute("AgeQualifyingCode", "8");
                                                                        crChrgTaxInd411.SetAttribute("MinAge", arrage1[0]);
                                                                        crChrgTaxInd411.SetAttribute("MaxAge", arrage1[1]);

                                                                        crChrgTaxAmtFLW.AppendChild(crChrgTaxInd411);
                                                                    }
                                                                }

                                                                if (crEChrgVal2 > 0)
                                                                {
                                                                    string[] arrge2 = null;
                                                                    // The second after-tax band for the day-specific
                                                                    // Rate uses W_ECHL2.
                                                                    ageAmtTmp = crSglShrgVal + crEChrgVal2;
                                                                    if (crChildAgeLmt2 != "")
                                                                    {
                                                                        arrge2 = crChildAgeLmt2.Split('-');

                                                                        XmlElement crChrgTaxInd501 = crDoc.CreateElement("BaseByGuestAmt");
                                                                        if (dttar.Rows[iFLW]["W_ECHL2"].ToString().Trim() != "")
                                                                            crChrgTaxInd501.SetAttribute("AmountAfterTax", ageAmtTmp.ToString("0.00"));
                                                                        else
                                                                            crChrgTaxInd501.SetAttribute("AmountAfterTax", "0");

                                                                        crChrgTaxInd501.SetAttribute("NumberOfGuests", "1");
                                                                        crChrgTaxInd501.SetAttribute("AgeQualifyingCode", "8");
                                                                        crChrgTaxInd501.SetAttribute("MinAge", arrge2[0]);
                                                                        crChrgTaxInd501.SetAttribute("MaxAge", arrge2[1]);

                                                                        crChrgTaxAmtFLW.AppendChild(crChrgTaxInd501);
                                                                    }
                                                                }

                                                                if (crExtraCharge3Tax > 0)
                                                                {
                                                                    string[] arrge3 = null;
                                                                    ageAmtTmp = crSglShrgVal + crExtraCharge3Tax;
                                                                    if (crChildAgeLmt3 != "")
                                                                    {
                                                                        arrge3 = crChildAgeLmt3.Split('-');
                                                                        XmlElement crChrgTaxInd601 = crDoc.CreateElement("BaseByGuestAmt");
                                                                        if (dttar.Rows[iFLW]["W_ECHL3"].ToString().Trim() != "")
                                                                            crChrgTaxInd601.SetAttribute("AmountAfterTax", ageAmtTmp.ToString("0.00"));
                                                                        else
                                                                            crChrgTaxInd601.SetAttribute("AmountAfterTax", "0");

                                                                        crChrgTaxInd601.SetAttribute("NumberOfGuests", "1");
                                                                        crChrgTaxInd601.SetAttribute("AgeQualifyingCode", "8");
                                                                        crChrgTaxInd601.SetAttribute("MinAge", arrge3[0]);
                                                                        crChrgTaxInd601.SetAttribute("MaxAge", arrge3[1]);

                                                                        crChrgTaxAmtFLW.AppendChild(crChrgTaxInd601);
                                                                    }
                                                                }

                                                                XmlElement crrt_ECharge_TGP1 = crDoc.CreateElement("AdditionalGuestAmounts");
                                                                crCGRmTypeFLW1.AppendChild(crrt_ECharge_TGP1);
                                                                XmlElement crrt_Tax_Extra_Rt_TGP1 = crDoc.CreateElement("AdditionalGuestAmount");
                                                                // TaxInclusive is set on both extra guest amounts of
                                                                // the day-specific Rate in this mode.
                                                                crrt_Tax_Extra_Rt_TGP1.SetAttribute("TaxInclusive", "true");
                                                                crrt_Tax_Extra_Rt_TGP1.SetAttribute("AgeQualifyingCode", "10");
                                                                if (dttar.Rows[iFLW]["W_EADL"].ToString().Trim() != "")
                                                                    crrt_Tax_Extra_Rt_TGP1.SetAttribute("Amount", crEArlVal.ToString("0.00"));
                                                                else
                                                                    crrt_Tax_Extra_Rt_TGP1.SetAttribute("Amount", "0");

                                                                crrt_ECharge_TGP1.AppendChild(crrt_Tax_Extra_Rt_TGP1);

                                                                XmlElement crrt_Tax_Extra_Rt_TGP2 = crDoc.CreateElement("AdditionalGuestAmount");
                                                                crrt_Tax_Extra_Rt_TGP2.SetAttribute("TaxInclusive", "true");
                                                                crrt_Tax_Extra_Rt_TGP2.SetAttribute("AgeQualifyingCode", "8");
                                                                if (dttar.Rows[iFLW]["W_ECHL1"].ToString().Trim() != "")
                                                                    crrt_Tax_Extra_Rt_TGP2.SetAttribute("Amount", crEChrgVal1.ToString("0.00"));
                                                                else
                                                                    crrt_Tax_Extra_Rt_TGP2.SetAttribute("Amount", "0");

                                                                crrt_ECharge_TGP1.AppendChild(crrt_Tax_Extra_Rt_TGP2);
                                                            }
                                                            else if (crT_ID == "1" && crTrfIncTax == "")
                                                            {
                                                                // Before-tax layout for crT_ID "1" with an empty
                                                                // TRF_INC_TAX, the same as the first day-specific
                                                                // branch.
                                                                XmlElement crChrgTaxInd101 = crDoc.CreateElement("BaseByGuestAmt");
                                                                crChrgTaxInd101.SetAttribute("AmountBeforeTax", crSglShrgVal.ToString("0.00"));
                                                                crChrgTaxInd101.SetAttribute("NumberOfGuests", "1");
                                                                crChrgTaxInd101.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd101);

                                                                XmlElement crChrgTaxInd201 = crDoc.CreateElement("BaseByGuestAmt");
                                                                if (dttar.Rows[iFLW]["W_ADL2"].ToString().Trim() != "")
                                                                    crChrgTaxInd201.SetAttribute("AmountBeforeTax", crDblShrgVal.ToString("0.00"));
                                                                else
                                                                    crChrgTaxInd201.SetAttribute("AmountBeforeTax", "0");

                                                                crChrgTaxInd201.SetAttribute("NumberOfGuests", "2");
                                                                crChrgTaxInd201.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd201);

                                                                XmlElement crChrgTaxInd301 = crDoc.CreateElement("BaseByGuestAmt");
                                                                if (dttar.Rows[iFLW]["W_ADL3"].ToString().Trim() != "")
                                                                    crChrgTaxInd301.SetAttribute("AmountBeforeTax", crTrplShrgVal.ToString("0.00"));
                                                                else
                                                                    crChrgTaxInd301.SetAttribute("AmountBeforeTax", "0");

                                                                crChrgTaxInd301.SetAttribute("NumberOfGuests", "3");
                                                                crChrgTaxInd301.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd301);

                                                                XmlElement crChrgTaxInd401 = crDoc.CreateElement("BaseByGuestAmt");
                                                                if (dttar.Rows[iFLW]["W_ADL4"].ToString().Trim() != "")
                                                                    crChrgTaxInd401.SetAttribute("AmountBeforeTax", crQudrShrgVal.ToString("0.00"));
                                                                else
                                                                    crChrgTaxInd401.SetAttribute("AmountBeforeTax", "0");

                                                                crChrgTaxInd401.SetAttribute("NumberOfGuests", "4");
                                                                crChrgTaxInd401.SetAttribute("AgeQualifyingCode", "10");
                                                                crChrgTaxAmtFLW.AppendChild(crChrgTaxInd401);

                                                                if (crEChrgVal1 > 0)
                                                                {
                                                                    string[] arrage1 = null;
                                                                    if (crChildAgeLmt1 != "")
                                                                    {
                                                                        // The same single-plus-charge sum as the other
                                                                        // branches. For example, 200 plus 40 gives "240.00".
                                                                        ageAmtTmp = crSglShrgVal + crEChrgVal1;
                                                                        arrage1 = crChildAgeLmt1.Split('-');
                                                                        XmlElement crChrgTaxInd411 = crDoc.CreateElement("BaseByGuestAmt");
                                                                        if (dttar.Rows[iFLW]["W_ECHL1"].ToString().Trim() != "")
                                                                            crChrgTaxInd411.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                        else
                                                                            crChrgTaxInd411.SetAttribute("AmountBeforeTax", "0");

                                                                        crChrgTaxInd411.SetAttribute("NumberOfGuests", "1");
                                                                        crChrgTaxInd411.SetAttribute("AgeQualifyingCode", "8");
                                                                        crChrgTaxInd411.SetAttribute("MinAge", arrage1[0]);
                                                                        crChrgTaxInd411.SetAttribute("MaxAge", arrage1[1]);

                                                                        crChrgTaxAmtFLW.AppendChild(crChrgTaxInd411);
                                                                    }
                                                                }

                                                                if (crEChrgVal2 > 0)
                                                                {
                                                                    string[] arrge2 = null;
                                                                    ageAmtTmp = crSglShrgVal + crEChrgVal2;
                                                                    if (crChildAgeLmt2 != "")
                                                                    {
                                                                        arrge2 = crChildAgeLmt2.Split('-');
                                                                        XmlElement crChrgTaxInd501 = crDoc.CreateElement("BaseByGuestAmt");
                                                                        if (dttar.Rows[iFLW]["W_ECHL2"].ToString().Trim() != "")
                                                                            crChrgTaxInd501.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                        else
                                                                            crChrgTaxInd501.SetAttribute("AmountBeforeTax", "0");

                                                                        crChrgTaxInd501.SetAttribute("NumberOfGuests", "1");
                                                                        crChrgTaxInd501.SetAttribute("AgeQualifyingCode", "8");
                                                                        crChrgTaxInd501.SetAttribute("MinAge", arrge2[0]);
                                                                        crChrgTaxInd501.SetAttribute("MaxAge", arrge2[1]);

                                                                        crChrgTaxAmtFLW.AppendChild(crChrgTaxInd501);
                                                                    }
                                                                }

                                                                if (crExtraCharge3Tax > 0)
                                                                {
                                                                    string[] arrge3 = null;
                                                                    ageAmtTmp = crSglShrgVal + crExtraCharge3Tax;
                                                                    if (crChildAgeLmt3 != "")
                                                                    {
                                                                        arrge3 = crChildAgeLmt3.Split('-');

                                                                        XmlElement crChrgTaxInd601 = crDoc.CreateElement("BaseByGuestAmt");
                                                                        if (dttar.Rows[iFLW]["W_ECHL3"].ToString().Trim() != "")
                                                                            crChrgTaxInd601.SetAttribute("AmountBeforeTax", ageAmtTmp.ToString("0.00"));
                                                                        else
                                                                            crChrgTaxInd601.SetAttribute("AmountBeforeTax", "0");

                                                                        crChrgTaxInd601.SetAttribute("NumberOfGuests", "1");
                                                                        crChrgTaxInd601.SetAttribute("AgeQualifyingCode", "8");
                                                                        crChrgTaxInd601.SetAttribute("MinAge", arrge3[0]);
                                                                        crChrgTaxInd601.SetAttribute("MaxAge", arrge3[1]);

                                                                        crChrgTaxAmtFLW.AppendChild(crChrgTaxInd601);
                                                                    }
                                                                }

                                                                // Extra guest amounts of the day-specific Rate
                                                                // without TaxInclusive, matching the first
                                                                // day-specific branch.
                                                                XmlElement crrt_ECharge_TGP = crDoc.CreateElement("AdditionalGuestAmounts");
                                                                crCGRmTypeFLW1.AppendChild(crrt_ECharge_TGP);
                                                                XmlElement crrt_Tax_Extra_Rt_TGP1 = crDoc.CreateElement("AdditionalGuestAmount");
                                                                crrt_Tax_Extra_Rt_TGP1.SetAttribute("AgeQualifyingCode", "10");
                                                                if (dttar.Rows[iFLW]["W_EADL"].ToString().Trim() != "")
                                                                    crrt_Tax_Extra_Rt_TGP1.SetAttribute("Amount", crEArlVal.ToString("0.00"));
                                                                else
                                                                    crrt_Tax_Extra_Rt_TGP1.SetAttribute("Amount", "0");

                                                                crrt_ECharge_TGP.AppendChild(crrt_Tax_Extra_Rt_TGP1);

                                                                XmlElement crrt_Tax_Extra_Rt_TGP2 = crDoc.CreateElement("AdditionalGuestAmount");
                                                                crrt_Tax_Extra_Rt_TGP2.SetAttribute("AgeQualifyingCode", "8");
                                                                if (dttar.Rows[iFLW]["W_ECHL1"].ToString().Trim() != "")
                                                                    crrt_Tax_Extra_Rt_TGP2.SetAttribute("Amount", crEChrgVal1.ToString("0.00"));
                                                                else
                                                                    crrt_Tax_Extra_Rt_TGP2.SetAttribute("Amount", "0");

                                                                crrt_ECharge_TGP.AppendChild(crrt_Tax_Extra_Rt_TGP2);
                                                            }
                                                        }
                                                    }
                                                    // Cleared so the next period starts without
                                                    // day-specific pricing until its own flags are read.
                                                    crFlg = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (crCondFlg && !crflg2)
                                { }
                                else if (crCondFlg && crflg2)
                                {
                                    /* Update TLW_DT only while Full AVAIL MSG */
                                    crSql = "UPDATE YYINTM0101 SET ROLLOVER_DT= " + crGMTCurDt + " WHERE COMPANY_ID='" + crSqlCompId.Trim() + "' AND CM_ID='" + crSqlGDSCode + "' AND INT_HOTEL_ID='" + crSqlHotelCode + "' AND A_IND=1";
                                    objDb.wsOpenConnection(crConString);
                                    objDb.wsInsert(crSql);
                                    objDb.wsCloseConnection();
                                }
                            }
                        }
                    }

                    /*           OTA MSG STARTS             */
                    crMsgRq = crDoc.InnerXml.ToString();

                    // Becomes false when any posted request lacks a success response. RT_UDT is
                    // written only while it is true.
                    bool crsqlflag = false;
                    // crDoc is always non-null here, so this branch always runs. RT_UDT is
                    // updated after the posting loop only when no posted request failed.
                    if (crDoc != null)
                    {
                        crsqlflag = true;
                        XmlDocument xmldoc = new XmlDocument();
                        DataSet thisDataSet = new DataSet();
                        DataTable thisDataTable = new DataTable();
                        DataTable dtRate = new DataTable();
                        string crpath;
                        // The generated XML is used twice. It is read into a DataSet, where
                        // element names become tables, to list the codes, and the same text is
                        // reloaded for each request.
                        StringReader reqbody = new StringReader(crDoc.InnerXml.ToString());
                        String reqbody1 = crDoc.InnerXml.ToString();
                        thisDataSet.ReadXml(reqbody);
                        // A null Rate table means no Rate element was built, so the whole posting
                        // step is skipped.
                        dtRate = thisDataSet.Tables["Rate"];
                        if (dtRate != null)
                        {
                            DateTime dttrrfrmdt = Convert.ToDateTime((dtRate.Rows[0]["Start"]).ToString().Trim());
                            DateTime dttrrtodt = Convert.ToDateTime((dtRate.Rows[0]["End"]).ToString().Trim());
                            string strRateFrmDt = dttrrfrmdt.ToString("yyyy/MM/dd");
                            string strRateToDt = dttrrtodt.ToString("yyyy/MM/dd");

                            TimeSpan diff = dttrrtodt.Subtract(dttrrfrmdt);

                            // One row per StatusApplicationControl in document order, with
                            // InvTypeCode and RatePlanCode columns.
                            thisDataTable = thisDataSet.Tables["StatusApplicationControl"];
                            DataTable dttinvcode = new DataTable();
                            DataTable dttraccode = new DataTable();
                            // Two small tables list the room codes and the rate plan codes. SNO is
                            // a running number that keeps counting from the room list into the
                            // plan list.
                            dttinvcode.Columns.Add("SNO");
                            dttinvcode.Columns.Add("RMTYPE");
                            dttraccode.Columns.Add("SNO");
                            dttraccode.Columns.Add("RTTYPE");
                            DataRow dr = null;
                            string prev = "";
                            int dflg = 1;
                            // Only consecutive repeats are collapsed, because the rows stay in
                            // document order. A room code that reappears after a different code
                            // gets another entry.
                            for (int i = 0; i < thisDataTable.Rows.Count; ++i)
                            {
                                if (prev != thisDataTable.Rows[i]["InvTypeCode"].ToString().Trim())
                                {
                                    dr = dttinvcode.NewRow();
                                    dr[0] = dflg;
                                    dr[1] = thisDataTable.Rows[i]["InvTypeCode"].ToString().Trim();
                                    dttinvcode.Rows.Add(dr);
                                    prev = thisDataTable.Rows[i]["InvTypeCode"].ToString().Trim();
                                    dflg = dflg + 1;
                                }
                            }
                            // Sorting by RatePlanCode makes equal plan codes adjacent, so repeats
                            // collapse in the loop below. prev still holds the last room code from
                            // the loop above.
                            if (thisDataTable.Rows.Count > 0)
                            {
                                if (thisDataTable.Rows.Count > 0)
                                {
                                    System.Data.DataView dv = new System.Data.DataView();
                                    dv = thisDataTable.DefaultView;
                                    dv.Sort = "RatePlanCode ASC";
                                    // ToTable copies the sorted view, so the loop walks the rows
                                    // in plan code order.
                                    thisDataTable = dv.ToTable();
                                }
                            }
                            DataRow dr2 = null;
                            for (int j = 0; j < thisDataTable.Rows.Count; ++j)
                            {
                                if (prev != thisDataTable.Rows[j]["RatePlanCode"].ToString().Trim())
                                {
                                    dr2 = dttraccode.NewRow();
                                    dr2[0] = dflg;
                                    dr2[1] = thisDataTable.Rows[j]["RatePlanCode"].ToString().Trim();
                                    dttraccode.Rows.Add(dr2);
                                    prev = thisDataTable.Rows[j]["RatePlanCode"].ToString().Trim();
                                    dflg = dflg + 1;
                                }
                            }

                            // Requests are split by room code, then by plan code, and each pair
                            // yields at most one request. For example, rooms DLX and STD with
                            // plans BAR and PKG give four candidate documents. The count check
                            // skips a pair that has no messages.
                            if (dttinvcode.Rows.Count > 0)
                            {
                                for (int rmstv = 0; rmstv < dttinvcode.Rows.Count; rmstv++)
                                {
                                    xmldoc = new XmlDocument();
                                    // Each room pass starts from a fresh copy of the full
                                    // generated text, so removals for one room do not affect the
                                    // next room.
                                    xmldoc.LoadXml(reqbody1);
                                    XmlNodeList cravailstatnodes;
                                    // Messages whose control has a different InvTypeCode are
                                    // emptied. RemoveAll on the parent RateAmountMessage drops its
                                    // attributes and children but leaves an empty element behind.
                                    cravailstatnodes = xmldoc.SelectNodes("/OTA_HotelRateAmountNotifRQ/RateAmountMessages/RateAmountMessage/StatusApplicationControl[@InvTypeCode!='" + dttinvcode.Rows[rmstv][1] + "']");
                                    foreach (XmlNode node in cravailstatnodes)
                                    {
                                        XmlNode parentnode;

                                        parentnode = node;
                                        // RemoveAll acts on the RateAmountMessage, not the
                                        // control, so the Rates that sit beside the control go
                                        // with it.
                                        parentnode.ParentNode.RemoveAll();

                                    }
                                    // rms is the room-filtered text. Each plan pass reloads it, so
                                    // removals for one plan do not carry into the next.
                                    string rms = xmldoc.InnerXml.ToString();
                                    for (int rtstv = 0; rtstv < dttraccode.Rows.Count; rtstv++)
                                    {
                                        xmldoc = new XmlDocument();
                                        xmldoc.LoadXml(rms);

                                        // Controls with a different RatePlanCode are emptied the
                                        // same way. The code text goes inside single quotes in the
                                        // XPath predicate.
                                        crpath = "/OTA_HotelRateAmountNotifRQ/RateAmountMessages/RateAmountMessage/StatusApplicationControl[@RatePlanCode!='" + dttraccode.Rows[rtstv][1] + "']";

                                        XmlNodeList nodes;
                                        nodes = xmldoc.SelectNodes(crpath);

                                        foreach (XmlNode node in nodes)
                                        {
                                            XmlNode parentnode;

                                            parentnode = node;
                                            parentnode.ParentNode.RemoveAll();
                                        }
                                        XmlNodeList cravailstatnodesflw;
                                        XmlNodeList cravailstatnodesflw1;
                                        // Selected before the empty messages are removed. Emptied
                                        // messages hold no control, so the count is the number of
                                        // messages left for this room and plan.
                                        cravailstatnodesflw = xmldoc.SelectNodes("//OTA_HotelRateAmountNotifRQ//StatusApplicationControl");
                                        cravailstatnodesflw1 = xmldoc.SelectNodes("//OTA_HotelRateAmountNotifRQ//RateAmountMessages//RateAmountMessage");
                                        // Empty RateAmountMessage elements, the ones cleared
                                        // above, are removed so the posted body holds only this
                                        // pair's messages.
                                        foreach (XmlNode node in cravailstatnodesflw1)
                                        {
                                            if (node.Attributes.Count == 0 && node.ChildNodes.Count == 0)
                                            {
                                                // Only elements with neither attributes nor children
                                                // are removed. Built messages always have children,
                                                // so only the emptied ones match.
                                                node.ParentNode.RemoveChild(node);
                                            }
                                        }
                                        // No control left means this room and plan share no
                                        // message, so no request is sent for the pair.
                                        if (cravailstatnodesflw.Count != 0)
                                        {
                                            // Hour, minute and second are joined without padding,
                                            // so 09:05:07 gives "957". Uniqueinstance is built the
                                            // same way, and both values repeat for requests sent
                                            // in the same second.
                                            string EchoTokenId = "" + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second;
                                            // The time parts are zero padded. For example,
                                            // 09:05:07 is written as T09:05:07.
                                            string strTimeStamp = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                                            string Uniqueinstance = "" + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second;
                                            StringBuilder message = new StringBuilder();
                                            message.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                            message.Append(" <soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");
                                            message.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                                            message.Append(" <soap:Header>");
                                            message.Append(" <HTNGHeader xmlns=\"http://htng.org/1.1/Header/\">");
                                            // The header carries the channel user and password
                                            // escaped with SecurityElement.Escape, so characters
                                            // such as < or & in them keep the envelope well
                                            // formed.
                                            message.Append(" <From><systemId>ValdeTo</systemId><Credential>");
                                            message.Append(" <userName>" + System.Security.SecurityElement.Escape(crUserName) + "</userName><password>" + System.Security.SecurityElement.Escape(crPassword) + "</password>");
                                            message.Append(" </Credential></From><To><systemId>SynxisCrs</systemId></To><timeStamp>" + strTimeStamp + "</timeStamp>");
                                            message.Append(" <echoToken>" + EchoTokenId + "</echoToken><transactionId></transactionId><action>Request</action></HTNGHeader>");
                                            message.Append(" </soap:Header><soap:Body>");
                                            // The body opens a root with the OpenTravel namespace,
                                            // Version and TimeStamp attributes. Its closing tag
                                            // comes from the generated text appended below.
                                            message.Append(" <OTA_HotelRateAmountNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"4\" TimeStamp='" + strTimeStamp + "'>");
                                            // UniqueID always carries the DeltaLoad instance text,
                                            // for full and delta runs alike.
                                            message.Append(" <UniqueID Type=\"16\" ID='" + Uniqueinstance + "' Instance=\"DeltaLoad\" />");
                                            crMsgRq = xmldoc.InnerXml.ToString();
                                            // Removing only the bare opening tag lets the
                                            // generated children and their closing tag continue
                                            // the root opened above. The children were created
                                            // with no namespace, but once they are text under a
                                            // default namespace, they take that namespace when the
                                            // envelope is parsed.
                                            crMsgRq = crMsgRq.Replace("<OTA_HotelRateAmountNotifRQ>", "");
                                            message.Append(crMsgRq);
                                            message.Append("</soap:Body></soap:Envelope>");
                                            crDoc = new XmlDocument();
                                            // Parsing the assembled text checks that it is well
                                            // formed. A parse failure goes to the outer catch and
                                            // returns "Server Error" without posting the remaining
                                            // pairs.
                                            crDoc.LoadXml(message.ToString());
                                            crSql = "SELECT CONVERT(VARCHAR,GETDATE(),111) +'.'+ REPLACE(CONVERT(VARCHAR,GETDATE(),108),':','.')";
                                            string crMCurrDt = objDb.wsGetVal(crSql);
                                            string crRtCurrDt = crMCurrDt.Replace("/", "");
                                            byte[] rawmiscdata = null;
                                            try
                                            {
                                                // The logged copy replaces the escaped password
                                                // element with ****. The replace uses the same
                                                // escaped form as the header, so the mask matches
                                                // what was written.
                                                rawmiscdata = System.Text.Encoding.UTF8.GetBytes(message.ToString().Replace("<password>" + System.Security.SecurityElement.Escape(crPassword) + "</password>", "<password>****</password>"));
                                                string strRqLogFolder = "\\XmlFiles\\RateXml\\" + crHotelCode + "_RT_" + crCurMonth;
                                                // Request log entry named RT_ plus the stamp, of
                                                // kind RQ, in a per-hotel, per-month folder such as
                                                // \XmlFiles\RateXml\H1_RT_202405. Any logging
                                                // failure is ignored, so it cannot stop the post.
                                                objCommonTable.fnCreateDBLog("RT_" + crRtCurrDt, rawmiscdata, crCompId, crGDSCode, crConString, 0, strRqLogFolder, "RQ", crCurrDt, objDb);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            crSql = " SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crSqlCompId + "' AND INT_HOTEL_ID='" + crSqlHotelCode + "' AND CM_ID='" + crSqlGDSCode + "' AND A_IND=1 AND I_METH='RT'";
                                            // The endpoint for rate messages comes from the row
                                            // whose I_METH is 'RT'.
                                            string crUrl = objDb.wsGetVal(crSql);

                                            DateTime frmdate = DateTime.Now;
                                            string cr_ota_rq = csDate.wFormatDate(frmdate, wsInit.csDate.wDateFormat.dd_MM_yyyy, false);

                                            // Posts the full envelope text. wHttpRespCode is read
                                            // after this call, so no other post may happen between
                                            // the call and that check.
                                            string crRs = cHttpPost.wHttpPost(crUrl, crDoc.OuterXml.ToString());
                                            XmlDocument crResDoc = new XmlDocument();

                                            // A non-empty response is logged even when the status
                                            // code is not 200.
                                            if (crRs != "")
                                            {
                                                try
                                                {
                                                    crSql = "SELECT CONVERT(VARCHAR,GETDATE(),112) +'.'+ REPLACE(CONVERT(VARCHAR,GETDATE(),108),':','.')";
                                                    // Style 112 already has no slashes, so the response
                                                    // stamp looks like "20240510.09.05.08".
                                                    crRtCurrDt = objDb.wsGetVal(crSql);
                                                    rawmiscdata = System.Text.Encoding.UTF8.GetBytes(crRs);
                                                    string strRsLogFolder = "\\XmlFiles\\RateXml\\" + crHotelCode + "_RT_" + crCurMonth;
                                                    // Response log entry of kind RS, in the same folder
                                                    // as the request entry. Failures are ignored.
                                                    objCommonTable.fnCreateDBLog("RT_" + crRtCurrDt, rawmiscdata, crCompId, crGDSCode, crConString, 0, strRsLogFolder, "RS", crCurrDt, objDb);
                                                }
                                                catch (Exception)
                                                {
                                                }

                                            }
                                            string crFLWLogStatus = "";
                                            int Resflg = 0;
                                            // Only an HTTP 200 response is parsed, and any other
                                            // code sets Resflg to 9. The reader ignores DTDs and
                                            // has no resolver, so no external resource is fetched.
                                            if (cHttpPost.wHttpRespCode == "200")
                                            {
                                                try
                                                {
                                                    DataSet dsResp = new DataSet();
                                                    DataTable dtResp = new DataTable();
                                                    StringReader reqbody2 = new StringReader(crRs);
                                                    XmlReaderSettings crRsSettings = new XmlReaderSettings();
                                                    crRsSettings.DtdProcessing = DtdProcessing.Ignore;
                                                    crRsSettings.XmlResolver = null;
                                                    // DataSet inference turns the response element into
                                                    // a table, and an empty Success child becomes a
                                                    // column of that table. The check below relies on
                                                    // that column.
                                                    dsResp.ReadXml(XmlReader.Create(reqbody2, crRsSettings));

                                                    dtResp = dsResp.Tables["OTA_HotelRateAmountNotifRS"];
                                                    // Success means the response has an
                                                    // OTA_HotelRateAmountNotifRS element with a Success
                                                    // child. Any other 200 response, including a parse
                                                    // failure, leaves Resflg other than 1.
                                                    if (dtResp != null && dtResp.Rows.Count > 0 && dtResp.Columns.Contains("Success"))
                                                    {
                                                        crFLWLogStatus = "SUCCESS:";
                                                        Resflg = 1;
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            XmlNodeList parentnodes;

                                                            parentnodes = crResDoc.SelectNodes("OTA_RateAmountNotifRS/Errors/Error");

                                                            foreach (XmlNode node in parentnodes)
                                                            {
                                                                Resflg = 2;
                                                                if (node.Attributes.GetNamedItem("Code") != null)
                                                                    crFLWLogStatus = crFLWLogStatus + "ERROR Code:" + node.Attributes.GetNamedItem("Code").InnerText.ToString();
                                                                if (node.Attributes.GetNamedItem("Type") != null)
                                                                    crFLWLogStatus = crFLWLogStatus + "ERROR Type:" + node.Attributes.GetNamedItem("Type").InnerText.ToString();
                                                                if (node.Attributes.GetNamedItem("RecordID") != null)
                                                                    crFLWLogStatus = crFLWLogStatus + "ERROR Record Id:" + node.Attributes.GetNamedItem("RecordID").InnerText.ToString();
                                                                if (node.Attributes.GetNamedItem("Status") != null)
                                                                    crFLWLogStatus = crFLWLogStatus + "ERROR Status:" + node.Attributes.GetNamedItem("Status").InnerText.ToString();
                                                                if (node.Attributes.GetNamedItem("ShortText") != null)
                                                                    crFLWLogStatus = crFLWLogStatus + "ERROR Text:" + node.Attributes.GetNamedItem("ShortText").InnerText.ToString();
                                                            }

                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                            else
                                                Resflg = 9;
                                            // Any request without success keeps RT_UDT unchanged
                                            // for this run, so the next delta run resends
                                            // everything changed since the last good sync.
                                            if (Resflg != 1)
                                                crsqlflag = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        crMessage = "Records not available";
                        return crMessage;
                    }
                    /*           OTA MSG ENDS             */



                    /* Update Last Updated Date and Time */
                    if (crsqlflag == true)
                    {
                        objDb.wsOpenConnection(crConString);
                        // RT_UDT takes crCurrDt, the GMT-based start date. The next delta run
                        // compares UPDATE_DT against this value.
                        crSql = "UPDATE YYINTM0101 SET RT_UDT='" + crCurrDt + "' WHERE COMPANY_ID='" + crSqlCompId + "' AND " +
                                "INT_HOTEL_ID='" + crSqlHotelCode + "' AND CM_ID='" + crSqlGDSCode + "' AND A_IND=1";
                        // wsInsert runs the UPDATE statement on the connection opened just above.
                        objDb.wsInsert(crSql);
                        objDb.wsCloseConnection();
                    }
                }
                else
                {
                    // Returned when the pending-message check does not return 1. No query beyond
                    // that check runs.
                    crMessage = "Rate Message not applicable";
                }

                objDb.wsCloseConnection();
            }
            catch (Exception ex)
            {
                try
                {
                    // Exceptions from any step are written to the database log with their message.
                    // If that logging fails too, the error is dropped and the status is still
                    // "Server Error".
                    CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                    crDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception)
                {
                }
                crMessage = "Server Error";
            }
            return crMessage;
        }
        #endregion


        #region Error Log file
        /// <summary>
        /// Appends a text entry to ChnnelRateMasterSyncLogFile.txt in a LogFile folder under the
        /// application base directory, creating the folder and the file when missing. The first
        /// entry starts with the new file's write time and its path, and later entries start with
        /// "Date :" and the local time. Any failure is rethrown as a plain Exception whose message
        /// joins the original message and its stack trace.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string crLogDir = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string path = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/ChnnelRateMasterSyncLogFile.txt";
            try
            {
                if (!Directory.Exists(crLogDir))
                {
                    Directory.CreateDirectory(crLogDir);
                }
                if (!File.Exists(path))
                {
                    using (StreamWriter sw = File.CreateText(path))
                    {
                        // GetLastWriteTime is read just after File.CreateText made the file, so it
                        // gives roughly the current time.
                        sw.WriteLine(File.GetLastWriteTime(path) + Environment.NewLine + path + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    // AppendAllText adds no line break after the text, so the entry ends exactly
                    // where Logerrors ends.
                    File.AppendAllText(path, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message + Ex.StackTrace);
            }
        }
        #endregion        
    }
}
