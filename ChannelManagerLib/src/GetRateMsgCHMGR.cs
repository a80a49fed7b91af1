/*
 * Reads hotel tariff rows from a SQL database for one company, hotel and channel, turns them into
 * OTA_HotelRateAmountNotifRQ rate messages, and posts them through wHttpPost in batches of at most
 * 500 RateAmountMessage elements. Both public builders share one clsDbUtil object and the
 * connection string property, which must be set before either runs. crRateMsgCHMGR reads all
 * tariffs in one query and merges adjacent equal rows through fnCreateChmgrRateList.
 * crRateMsgCHMGRLinq queries tariffs per room and rate pair and sends one message per row. Both
 * hand each batch to fnRtPost_Batch, which logs and posts it, and then stamp RT_UDT in YYINTM0101.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Text;
using System.IO;
using CommonFunction;
using wsInit;
using System.Linq;
using System.Xml.Linq;

namespace ChannelManagerLib
{
    /// <summary>
    /// Has no constructor logic: callers set crConString, then call one of the two public builders.
    /// The private helpers read and write the same objDb and crSql fields as the builders, so one
    /// instance runs one build at a time.
    /// </summary>
    public class GetRateMsgCHMGR
    {
        /// <summary>
        /// Backing store for crConString; it is passed to every wsOpenConnection call, to the GMT
        /// helpers, and to the database loggers in the catch blocks.
        /// </summary>
        private string strConString;
        public string crConString
        {
            set { strConString = value; }
            get { return strConString; }
        }

        #region Usage Declaration
        /// <summary>
        /// One database helper shared by every method here. The builders open and close it around
        /// their queries, while fnRtPost_Batch and fnCreateChmgrRateList query through it without
        /// opening it themselves.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Field form of the SQL text buffer. Both public builders declare a local crSql that hides
        /// this field, so only fnCreateChmgrRateList and fnRtPost_Batch write to it.
        /// </summary>
        string crSql = string.Empty;
        /// <summary>
        /// Receives the result of each open or close call on objDb.
        /// </summary>
        bool IsDBool = false;
        string crTimeSpan = string.Empty;
        #endregion Usage Declaration

        #region crRateMsgCHMGR [Existing Main function to frame RT to GDS ]
        /// <summary>
        /// Builds and sends rate messages for one company, hotel and channel, merging consecutive
        /// tariff rows that share room, rate and base prices into one date range. It returns an
        /// empty string after a normal run, "Rate Message not applicable" when fnCheckAvailRateMsg
        /// does not return 1, "Records Not Available" on the early exit, or the full exception text
        /// when anything throws; errors are also logged to the database. RT_UDT is rewritten only
        /// when rollOverUpdate was set during the build.
        /// </summary>
        public string crRateMsgCHMGR(string crCompId, string crGDSCode, string crHotelCode, string strFullRtMsg)
        {
            string crMsg = "";
            string crSql = "", crLuId = "", crMkCurr = "", crStartDt = "", crEndDt = "", crRuDt = "",
                  crUsrId = "", crPwd = "", crAgId = "", crIdCont = "", crCURTIME = "";
            int iUpdDay = 0;
            // blRoll marks that the entry being written also needs a second message for its
            // flagged weekdays; rollOverUpdate decides whether RT_UDT is rewritten at the end of
            // the run.
            bool blRoll = false, rollOverUpdate = false;
            // Day after the TO_DT of the range most recently added or extended. The next row
            // continues that range only if its FROM_DT equals this value exactly.
            DateTime nxtFromDt = new DateTime();
            string rpIpPath = "";

            try
            {
                GreenwichMeanTime objGmtTime = new GreenwichMeanTime();
                // Token from the GMT helper for this company. fnGetGMT later turns it into a SQL
                // expression for the current date and time, and that expression is evaluated with
                // a SELECT whenever a timestamp is needed.
                string crEchoToken = objGmtTime.fnGetGMTTime(crCompId, crConString, "1");

                // The first six characters of yyyyMMdd are the year and month, so every run in the
                // same month builds the same monthly folder name under XmlFiles\RateXml.
                string datemonth = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
                rpIpPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\RateXml\\" + crHotelCode + "_Rate_" + datemonth;

                clsCommonData objclsCom = new clsCommonData();
                bool blIsDMY = false;
                string CheckIn = string.Empty, CheckOut = string.Empty;
                // The culture's short date pattern decides how the DateTime.ToString() text
                // further down is split into day, month and year when CheckIn and CheckOut are
                // built.
                string dtformat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                // A pattern starting with M leaves blIsDMY false (month first) and one starting
                // with D sets it true. Any other start, such as a year-first pattern, also leaves
                // it false and is handled as month first.
                if (dtformat.Substring(0, 1).ToString().ToUpper() == "M") { blIsDMY = false; }
                else if (dtformat.Substring(0, 1).ToString().ToUpper() == "D") { blIsDMY = true; }

                // Opens the connection used by the queries up to the company-name lookup; from
                // there on each query gets its own open and close pair.
                IsDBool = objDb.wsOpenConnection(crConString);
                // Only a result of 1 lets the build proceed; any other value skips straight to the
                // "Rate Message not applicable" answer without further queries.
                int crchkmsg = objclsCom.fnCheckAvailRateMsg(crCompId,crHotelCode,crGDSCode,objDb);
                if (crchkmsg == 1)
                {
                    // A full send ("F") takes the sentinel 1801/01/01 as its last-run time instead
                    // of reading RT_UDT from the settings row.
                    if (strFullRtMsg == "F")
                    {
                        crRuDt = "1801/01/01";
                    }
                    else
                    {
                        // Reads RT_UDT as yyyy/mm/dd (style 111) plus hh:mi:ss (style 108). A NULL
                        // stamp becomes the sentinel date with 00:00:00, so a channel that was
                        // never stamped looks the same as a full send.
                        crSql = "SELECT ISNULL(CONVERT(VARCHAR,RT_UDT,111),'1801/01/01') + ' ' + ISNULL(CONVERT(VARCHAR,RT_UDT,108),'00:00:00')  FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                        crRuDt = objDb.wsGetVal(crSql).ToString().Trim();
                    }
                    string crSystemDate = "";
                    // crcts is SQL text rather than a value. Selecting it gives the current time
                    // as a string, kept in crCURTIME as the start of the window and later as the
                    // stamp written back to RT_UDT.
                    string crcts = objGmtTime.fnGetGMT(GreenwichMeanTime.wGMT.SYSDATE, crEchoToken, ref crSystemDate);
                    crSql = "SELECT " + crcts + " AS CURDT";
                    crCURTIME = objDb.wsGetVal(crSql);
                    // Channel settings: L_UID must be non-blank for any XML to be built, RES_MAX
                    // is the number of days ahead to send, and C_ID is the only tariff currency
                    // the query selects.
                    crSql = "SELECT L_UID,RES_MAX,C_ID FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                    DataTable dtRTMdt = objDb.wsGetRows(crSql);
                    // With no active settings row nothing is built, rollOverUpdate stays false and
                    // the method returns an empty string.
                    if (dtRTMdt.Rows.Count != 0)
                    {
                        crLuId = dtRTMdt.Rows[0]["L_UID"].ToString().Trim();
                        // Convert.ToInt32 throws on a NULL RES_MAX; the outer catch then closes
                        // the connection and returns the exception text.
                        iUpdDay = Convert.ToInt32(dtRTMdt.Rows[0]["RES_MAX"]);
                        crMkCurr = dtRTMdt.Rows[0]["C_ID"].ToString().Trim();
                        // Style 112 gives yyyyMMdd, and SUBSTRING from position 3 for 6 characters
                        // drops the century, leaving today as yyMMdd.
                        crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6)";
                        crStartDt = objDb.wsGetVal(crSql);
                        // GETDATE()-1 steps back one day before RES_MAX days are added, so the
                        // window holds RES_MAX days counting today. With RES_MAX 30 the end is
                        // today plus 29 days, again as yyMMdd.
                        crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,DATEADD(DAY,"+iUpdDay+",GETDATE()-1),112),3,6)";
                        crEndDt = objDb.wsGetVal(crSql);
                        // Channel login and hotel identifiers. When no active row exists the four
                        // values stay empty strings and the message is still built with blank
                        // credentials and a blank HotelCode.
                        crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT FROM YYINTM0105 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                        DataTable dtCGd = objDb.wsGetRows(crSql);
                        if (dtCGd.Rows.Count > 0)
                        {
                            crUsrId = dtCGd.Rows[0]["G_USR"].ToString().Trim();
                            crPwd = dtCGd.Rows[0]["G_PWD"].ToString().Trim();
                            crAgId = dtCGd.Rows[0]["A_ID"].ToString().Trim();
                            crIdCont = dtCGd.Rows[0]["ID_CONTEXT"].ToString().Trim();
                           
                        }
                        // The application-side window: inDt is the database's current time and
                        // outDt lies RES_MAX days later, one day beyond crEndDt.
                        DateTime inDt = Convert.ToDateTime(crCURTIME);
                        string crFirstPart = wsInit.csDate.wFormatDate(inDt, wsInit.csDate.wDateFormat.Iso);
                        DateTime outDt = inDt.AddDays(iUpdDay);
                        string crSecondPart = wsInit.csDate.wFormatDate(outDt, wsInit.csDate.wDateFormat.Iso);
                        // Both Iso-formatted dates are split on '/', and the loop below indexes
                        // three parts, so the formatted text must hold at least two slashes.
                        string[] chinSplit = crFirstPart.Split('/');
                        string[] chkoutSplit = crSecondPart.Split('/');
                        string chIn = "";
                        string chOut = "";
                        // Walks the three parts backwards and joins them with dashes, padding the
                        // middle and first parts to two digits: parts ["7","4","X"] give
                        // "X-04-07".
                        for (int i = 2; i >= 0; i--)
                        {
                            if (i == 2)
                            {
                                chIn = chinSplit[i] + "-";
                                 chOut = chkoutSplit[i] + "-";
                            }
                            else
                            {
                                if (i == 1)
                                {
                                    if (chinSplit[i].Length == 1)
                                    {
                                        chIn += "0" + chinSplit[i] + "-";
                                         chOut += "0" + chkoutSplit[i] + "-";
                                    }
                                    else
                                    {
                                        chIn += chinSplit[i] + "-";
                                         chOut += chkoutSplit[i] + "-";
                                    }
                                }
                                else
                                {
                                    if (chinSplit[i].Length == 1)
                                    {
                                        chIn += "0" + chinSplit[i];
                                        chOut += "0" + chkoutSplit[i];
                                    }
                                    else
                                    {
                                        chIn += chinSplit[i];
                                        chOut += chkoutSplit[i];
                                    }
                                }
                            }
                        }
                        // Collects one entry per merged date range; the merge loop only ever
                        // extends its last entry.
                        List<clsChmgrRateMsg> crLstRateMsg = new List<clsChmgrRateMsg>();

                        // A blank L_UID skips the whole build, so nothing is posted and RT_UDT
                        // keeps its old value.
                        if (crLuId.Trim() != "")
                        {
                            XmlDocument xmlRt;
                            try
                            {
                                try
                                {
                                    xmlRt = new XmlDocument();
                                    // On an empty document ChildNodes[0] is null, so InsertBefore
                                    // simply adds the declaration as the first node.
                                    xmlRt.InsertBefore(xmlRt.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xmlRt.ChildNodes[0]);
                                    XmlElement root = xmlRt.CreateElement("OTA_HotelRateAmountNotifRQ");
                                    xmlRt.AppendChild(root);

                                    XmlElement pos = xmlRt.CreateElement("POS");
                                    XmlElement source = xmlRt.CreateElement("Source");
                                    XmlElement requestorId = xmlRt.CreateElement("RequestorID");
                                    requestorId.SetAttribute("ID", crUsrId.Trim());
                                    requestorId.SetAttribute("ID_Context", crIdCont);
                                    requestorId.SetAttribute("MessagePassword", crPwd.Trim());

                                    DateTime indate = inDt;
                                    string[] indtSplit = null;
                                    // DateTime.ToString() follows the current culture, so the text
                                    // is split on whichever of '/' or '-' it contains. The culture
                                    // must use one of these two separators; otherwise indtSplit
                                    // stays null and indexing it throws into the catch blocks.
                                    if (indate.ToString().Contains('/'))
                                    {
                                        indtSplit = indate.ToString().Split('/');
                                    }
                                    else if (indate.ToString().Contains('-'))
                                    {
                                        indtSplit = indate.ToString().Split('-');
                                    }
                                    // The third part holds a four-digit year followed by the time,
                                    // and characters 2 and 3 are the year's last two digits.
                                    // Single-digit day and month parts then get a leading zero.
                                    if (indtSplit[2].Length > 2) indtSplit[2] = indtSplit[2].Substring(2, 2);
                                    if (indtSplit[0].Length == 1) indtSplit[0] = "0" + indtSplit[0];
                                    if (indtSplit[1].Length == 1) indtSplit[1] = "0" + indtSplit[1];
                                    // Rebuilds the date as yyMMdd, the form the tariff table
                                    // stores: for day-first text the parts are taken in order
                                    // [2][1][0], for month-first text in order [2][0][1].
                                    if (blIsDMY)
                                    {
                                        CheckIn = indtSplit[2] + indtSplit[1] + indtSplit[0];
                                    }
                                    else
                                    {
                                        CheckIn = indtSplit[2] + indtSplit[0] + indtSplit[1];
                                    }

                                    // Same conversion for outDt, producing CheckOut as yyMMdd.
                                    DateTime outdate = outDt;
                                    string[] outdtSplit = null;
                                    if (outdate.ToString().Contains('/'))
                                    {
                                        outdtSplit = outdate.ToString().Split('/');
                                    }
                                    else if (outdate.ToString().Contains('-'))
                                    {
                                        outdtSplit = outdate.ToString().Split('-');
                                    }
                                    if (outdtSplit[2].Length > 2) outdtSplit[2] = outdtSplit[2].Substring(2, 2);
                                    if (outdtSplit[0].Length == 1) outdtSplit[0] = "0" + outdtSplit[0];
                                    if (outdtSplit[1].Length == 1) outdtSplit[1] = "0" + outdtSplit[1];
                                    if (blIsDMY)
                                    {
                                        CheckOut = outdtSplit[2] + outdtSplit[1] + outdtSplit[0];
                                    }
                                    else
                                    {
                                        CheckOut = outdtSplit[2] + outdtSplit[0] + outdtSplit[1];
                                    }

                                    // From here each query is wrapped in its own open and close on
                                    // objDb.
                                    IsDBool = objDb.wsOpenConnection(crConString);
                                    crSql = "SELECT COMPANY_NM FROM MST_COMPANY WHERE COMPANY_ID='" + crCompId + "'";
                                    string hotelName = Convert.ToString(objDb.wsGetVal(crSql));
                                    IsDBool = objDb.wsCloseConnection();
                                    // The name is later pasted unescaped into an attribute of a
                                    // hand-built XML string, where a bare '&' would make LoadXml
                                    // throw, so each '&' becomes a space here.
                                    hotelName = hotelName.Replace('&', ' ');  // replace & in hotel name
                                    // Container every RateAmountMessage is appended to. HotelCode
                                    // is the channel's A_ID from the credentials row, not
                                    // crHotelCode.
                                    XmlElement RateAmountMessages = xmlRt.CreateElement("RateAmountMessages");
                                    RateAmountMessages.SetAttribute("HotelCode", crAgId.Trim());
                                    RateAmountMessages.SetAttribute("HotelName", hotelName);
                                    root.AppendChild(RateAmountMessages);

                                    IsDBool = objDb.wsOpenConnection(crConString);
                                    crSql = " SELECT '" + crMkCurr + "' AS CRID, A.RM_TY AS RMID, B.RATE_ID AS RTID FROM YYINTM0107 A INNER JOIN YYINTM0106 B ON A.COMPANY_ID=B.COMPANY_ID AND A.INT_HOTEL_ID=B.INT_HOTEL_ID AND A.CM_ID=B.CM_ID WHERE A.COMPANY_ID='" + crCompId + "' AND A.INT_HOTEL_ID='" + crHotelCode + "' AND A.CM_ID='" + crGDSCode + "' AND A.A_IND=1 AND B.A_IND=1";
                                    DataTable dt2 = objDb.wsGetRows(crSql);
                                    IsDBool = objDb.wsCloseConnection();
                                    // Guards the one-time rewrite of crStartDt and crEndDt from
                                    // yyMMdd to 20yy/MM/dd inside the loop. Running that rewrite
                                    // twice would cut the already rewritten text into the wrong
                                    // pieces.
                                    bool updRtUdt = false;

                                    // Tariff rows for the company that are not deleted, whose rate
                                    // type is active (A_IND NULL or 2) and mapped for this
                                    // channel, whose room type is mapped and not 'PM', in the
                                    // channel currency, and that overlap the window by starting in
                                    // it, ending in it, or spanning it. Dates compare as yyMMdd
                                    // text, which sorts like the dates within one century. The
                                    // merge below depends on the row order this query returns.
                                    crSql = "SELECT A.ROOM_TY_ID, A.RATE_TY_ID, B.ISO_CD3,A.FROM_DT,A.TO_DT,A.CURRENCY_ID,ISNULL(A.W_1,0) W_1,ISNULL(A.W_2,0) W_2,ISNULL(A.W_3,0) W_3,ISNULL(A.W_4,0) W_4,ISNULL(A.W_5,0) W_5,ISNULL(A.W_6,0) W_6,ISNULL(A.W_7,0) W_7,ISNULL(A.TAR_SINGLE,0) TAR_SINGLE,ISNULL(A.TAR_DOUBLE,0) TAR_DOUBLE, ISNULL(A.TAR_TRIPLE,0) TAR_TRIPLE,ISNULL(A.TAR_QUADR,0) TAR_QUADR,ISNULL(A.EXTRA_ADULT,0) EXTRA_ADULT,ISNULL(A.EXTRA_CHILD,0) EXTRA_CHILD,ISNULL(A.W_ADL1,0) W_ADL1, ISNULL(A.W_ADL2,0) W_ADL2,ISNULL(A.W_ADL3,0) W_ADL3,ISNULL(A.W_ADL4,0) AS W_ADL4, ISNULL(A.W_EADL,0) W_EADL,ISNULL(A.W_ECHL1,0) AS W_ECHL1 FROM FO_ROOM_TYPE_TARIFF A LEFT OUTER JOIN MST_CURRENCY B ON A.CURRENCY_ID =B.CURRENCY_ID WHERE A.COMPANY_ID = '" + crCompId + "' AND (A.D_IND IS NULL OR A.D_IND =0) AND A.RATE_TY_ID IN(SELECT RATE_TY_ID FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + crCompId + "' AND (A_IND IS NULL OR A_IND = 2)) AND A.RATE_TY_ID IN (SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1) AND A.ROOM_TY_ID IN  (SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId + "' AND A_IND IS NULL AND ROOM_TY_ID NOT IN ('PM') AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1)) AND A.CURRENCY_ID = '" + crMkCurr + "' AND ((FROM_DT BETWEEN '" + CheckIn + "' AND '" + CheckOut + "' OR TO_DT BETWEEN '" + CheckIn + "' AND '" + CheckOut + "')  OR  (FROM_DT <='" + CheckIn + "' AND TO_DT>='" + CheckOut + "')) ";
                                    IsDBool = objDb.wsOpenConnection(crConString);
                                    DataTable dtLoop = objDb.wsGetRows(crSql);
                                    IsDBool = objDb.wsCloseConnection();

                                    if (dtLoop != null || dtLoop.Rows.Count != 0)
                                    {
                                        // Copies each row into a clsChmgrRateMsg as strings. The
                                        // ISNULL defaults in the query make NULL amounts and
                                        // weekday flags read as zero instead of empty, while
                                        // ISO_CD3 is empty when the currency has no MST_CURRENCY
                                        // match.
                                        List<clsChmgrRateMsg> crLstChmgrRateMsg = dtLoop.AsEnumerable().Select(rw => new clsChmgrRateMsg
                                        {
                                            FROM_DT = Convert.ToString(rw["FROM_DT"]),
                                            TO_DT = Convert.ToString(rw["TO_DT"]),
                                            CURRENCY_ID = Convert.ToString(rw["CURRENCY_ID"]),
                                            W_1 = Convert.ToString(rw["W_1"]),
                                            W_2 = Convert.ToString(rw["W_2"]),
                                            W_3 = Convert.ToString(rw["W_3"]),
                                            W_4 = Convert.ToString(rw["W_4"]),
                                            W_5 = Convert.ToString(rw["W_5"]),
                                            W_6 = Convert.ToString(rw["W_6"]),
                                            W_7 = Convert.ToString(rw["W_7"]),
                                            ROOMTYID = Convert.ToString(rw["ROOM_TY_ID"]),
                                            RATETYID = Convert.ToString(rw["RATE_TY_ID"]),
                                            ISO_CD3 = Convert.ToString(rw["ISO_CD3"]),
                                            TAR_SINGLE = Convert.ToString(rw["TAR_SINGLE"]),
                                            TAR_DOUBLE = Convert.ToString(rw["TAR_DOUBLE"]),
                                            TAR_TRIPPLE = Convert.ToString(rw["TAR_TRIPLE"]),
                                            TAR_QUADR = Convert.ToString(rw["TAR_QUADR"]),
                                            EXTRA_ADULT = Convert.ToString(rw["EXTRA_ADULT"]),
                                            EXTRA_CHILD = Convert.ToString(rw["EXTRA_CHILD"]),
                                            W_ADL1 = Convert.ToString(rw["W_ADL1"]),
                                            W_ADL2 = Convert.ToString(rw["W_ADL2"]),
                                            W_ADL3 = Convert.ToString(rw["W_ADL3"]),
                                            W_ADL4 = Convert.ToString(rw["W_ADL4"]),
                                            W_EADL = Convert.ToString(rw["W_EADL"]),
                                            W_ECHL1 = Convert.ToString(rw["W_ECHL1"]),
                                        }).ToList();

                                        string rtMsgIDClub = "";
                                        string rtMsgIDRate = "";
                                        string rtMsgIDClubNew = "";
                                        string rtMsgIDRateNew = "";
                                        string rtMsgIDCurrency = "";
                                        string rtMsgIDCurrencyNew = "";
                                        bool blMsgChecked = false;
                                        bool blMsgChecked1 = false;
                                        // Index in crLstRateMsg of the range open for extension.
                                        // It stays 0 for the first entry and rises by one with
                                        // each new entry, so it always equals Count - 1.
                                        int chkTrack = 0;
                                        string rangeStart = "";
                                        string rangeEnd = "";
                                        // Values of the last started range. A row joins that range
                                        // only if its room type, rate type and the four base
                                        // tariffs match these texts exactly, so "100.00" and
                                        // "100.000" count as different.
                                        string prevRoomTy = "";
                                        string prevRateTy = "";
                                        string prevSingle = "";
                                        string prevDouble = "";
                                        string prevTriple = "";
                                        string prevQuad = "";

                                        // Merge pass: each row either starts a new entry or, when
                                        // it continues the previous one without a gap, only moves
                                        // that entry's TO_DT forward. Example: rows for one room
                                        // and rate at 100/150 from day 1 to 10 and from day 11 to
                                        // 20 become one entry from day 1 to 20, and a third row
                                        // starting on day 25 opens a new entry.
                                        foreach (clsChmgrRateMsg dr in crLstChmgrRateMsg)
                                        {
                                            clsChmgrRateMsg objchmgrratemsg = new clsChmgrRateMsg();
                                            string fromDtSplited = "";
                                            string toDtSplited = "";
                                            // FROM_DT and TO_DT are stored as yyMMdd. Prefixing
                                            // "20" and inserting slashes gives 20yy/MM/dd, so
                                            // "abcdef" reads as "20ab/cd/ef".
                                            fromDtSplited = "20" + dr.FROM_DT.Substring(0, 2) + "/" + dr.FROM_DT.Substring(2, 2) + "/" + dr.FROM_DT.Substring(4, 2);
                                            toDtSplited = "20" + dr.TO_DT.Substring(0, 2) + "/" + dr.TO_DT.Substring(2, 2) + "/" + dr.TO_DT.Substring(4, 2);
                                            if (!updRtUdt)
                                            {
                                                // Runs on the first row only: the window bounds get
                                                // the same 20yy/MM/dd form so they can be parsed by
                                                // wFormatDate next to the row dates.
                                                crStartDt = "20" + crStartDt.Substring(0, 2) + "/" + crStartDt.Substring(2, 2) + "/" + crStartDt.Substring(4, 2);
                                                crEndDt = "20" + crEndDt.Substring(0, 2) + "/" + crEndDt.Substring(2, 2) + "/" + crEndDt.Substring(4, 2);

                                                updRtUdt = true;
                                             }

                                            DateTime fromDtSplitedDate = wsInit.csDate.wFormatDate(fromDtSplited);
                                            DateTime toDtSplitedDate = wsInit.csDate.wFormatDate(toDtSplited);
                                            DateTime CheckIndate = wsInit.csDate.wFormatDate(crStartDt);
                                            DateTime CheckOutdate = wsInit.csDate.wFormatDate(crEndDt);
                                            // A tariff that began before today is clipped to start
                                            // today. Its end is left as stored, even when it lies
                                            // past the end of the window.
                                            if (fromDtSplitedDate < CheckIndate) fromDtSplited = crStartDt;
                                            // Dashes turn the dates into yyyy-MM-dd, the form
                                            // written to the Start and End attributes and read
                                            // back by Convert.ToDateTime in the merge test.
                                            dr.FROM_DT = fromDtSplited.ToString().Replace("/", "-");
                                            dr.TO_DT = toDtSplited.ToString().Replace("/", "-");

                                            double dblSingle = 0.00;
                                            double dblDouble = 0.00;
                                            if (dr.TAR_SINGLE.ToString() != "") dblSingle = Convert.ToDouble(dr.TAR_SINGLE.ToString().Trim());
                                            if (dr.TAR_DOUBLE.ToString() != "") dblDouble = Convert.ToDouble(dr.TAR_DOUBLE.ToString().Trim());

                                            // The first row always opens an entry through the else
                                            // branch; later rows are tested against the previous
                                            // range.
                                            if (crLstRateMsg.Count > 0)
                                            {
                                                // A new entry starts when the room, the rate or any
                                                // of the four base tariffs differ, or when the row
                                                // does not begin exactly on nxtFromDt. Weekday
                                                // flags, extras and the W_ADL amounts are not
                                                // compared, so a merged range keeps the values of
                                                // its first row.
                                                if (prevRoomTy != dr.ROOMTYID.Trim() || prevRateTy != dr.RATETYID.Trim() || prevSingle != dr.TAR_SINGLE.Trim() || prevDouble != dr.TAR_DOUBLE.Trim() || Convert.ToDateTime(dr.FROM_DT) != nxtFromDt || prevTriple != dr.TAR_TRIPPLE.Trim() || prevQuad != dr.TAR_QUADR.Trim())
                                                {
                                                    // Adds a copy of the row with its channel room and
                                                    // rate codes looked up; after the increment chkTrack
                                                    // points at this new last entry.
                                                    crLstRateMsg = fnCreateChmgrRateList(crLstRateMsg, dr, crCompId, crHotelCode, crGDSCode);
                                                    chkTrack++;
                                                    blMsgChecked = true;
                                                    prevRoomTy = dr.ROOMTYID.Trim();
                                                    prevRateTy = dr.RATETYID.Trim();
                                                    prevSingle = dr.TAR_SINGLE.Trim();
                                                    prevDouble = dr.TAR_DOUBLE.Trim();
                                                    prevTriple = dr.TAR_TRIPPLE.Trim();
                                                    prevQuad = dr.TAR_QUADR.Trim();
                                                    rangeStart = dr.FROM_DT.Trim();
                                                    rangeEnd = dr.TO_DT.Trim();
                                                    // Convert.ToDateTime reads the yyyy-MM-dd text
                                                    // regardless of the culture's day and month order.
                                                    // Adding one day gives the only FROM_DT that can
                                                    // continue this range.
                                                    nxtFromDt = Convert.ToDateTime(dr.TO_DT).AddDays(1);
                                                }
                                                else
                                                {
                                                    // Seamless continuation: the open entry only takes
                                                    // this row's end date, and nxtFromDt moves to the
                                                    // day after it.
                                                    crLstRateMsg[chkTrack].TO_DT = dr.TO_DT.Trim();
                                                    nxtFromDt = Convert.ToDateTime(dr.TO_DT).AddDays(1);
                                                }
                                            }
                                            else
                                            {
                                                crLstRateMsg = fnCreateChmgrRateList(crLstRateMsg, dr, crCompId, crHotelCode, crGDSCode);
                                                prevRoomTy = dr.ROOMTYID.Trim();
                                                prevRateTy = dr.RATETYID.Trim();
                                                prevSingle = dr.TAR_SINGLE.Trim();
                                                prevDouble = dr.TAR_DOUBLE.Trim();
                                                prevTriple = dr.TAR_TRIPPLE.Trim();
                                                prevQuad = dr.TAR_QUADR.Trim();
                                                rangeStart = dr.FROM_DT.Trim();
                                                rangeEnd = dr.TO_DT.Trim();
                                                nxtFromDt = Convert.ToDateTime(dr.TO_DT).AddDays(1);
                                            }
                                        }

                                        // Second pass: each merged entry becomes one
                                        // RateAmountMessage, plus a second one for the same dates
                                        // when any weekday flag is "1".
                                        if (crLstRateMsg.Count > 0)
                                        {
                                            XmlElement rates = null;
                                            // Messages are appended in list order, so the posted
                                            // batches follow the order of the merge.
                                            foreach (clsChmgrRateMsg dr in crLstRateMsg)
                                            {
                                                // Start and End come from the merged entry, so one
                                                // message covers the whole merged range.
                                                XmlElement RateAmountMessage = xmlRt.CreateElement("RateAmountMessage");
                                                RateAmountMessages.AppendChild(RateAmountMessage);

                                                XmlElement StatusApplicationControl = xmlRt.CreateElement("StatusApplicationControl");
                                                StatusApplicationControl.SetAttribute("InvTypeCode", dr.GDSROOMTYPE);
                                                StatusApplicationControl.SetAttribute("RatePlanCode", dr.GDSRATETYPE);
                                                StatusApplicationControl.SetAttribute("Start", dr.FROM_DT);
                                                StatusApplicationControl.SetAttribute("End", dr.TO_DT);
                                                RateAmountMessage.AppendChild(StatusApplicationControl);

                                                // Rates holds the main Rate. Before it is filled,
                                                // blRoll becomes true when any of W_1..W_7 is
                                                // exactly "1".
                                                rates = xmlRt.CreateElement("Rates");
                                                RateAmountMessage.AppendChild(rates);

                                                //  Check Week Rule and Avoid Same

                                                if (dr.W_1.ToString() == "1") blRoll = true; if (dr.W_2.ToString() == "1") blRoll = true;
                                                if (dr.W_3.ToString() == "1") blRoll = true; if (dr.W_4.ToString() == "1") blRoll = true;
                                                if (dr.W_5.ToString() == "1") blRoll = true; if (dr.W_6.ToString() == "1") blRoll = true; if (dr.W_7.ToString() == "1") blRoll = true;

                                                XmlElement rate = xmlRt.CreateElement("Rate");
                                                // In the first Rate a flag of "0" or empty marks
                                                // that day true and "1" marks it false; any other
                                                // value leaves that day's attribute off. Example:
                                                // W_6 and W_7 "1" with the others "0" give Mon to
                                                // Fri true and Sat and Sun false.
                                                if (dr.W_1.ToString().Trim() == "0" || dr.W_1.ToString().Trim() == "") rate.SetAttribute("Mon", "true"); else if (dr.W_1.ToString().Trim() == "1") rate.SetAttribute("Mon", "false");
                                                if (dr.W_2.ToString().Trim() == "0" || dr.W_2.ToString().Trim() == "") rate.SetAttribute("Tue", "true"); else if (dr.W_2.ToString().Trim() == "1") rate.SetAttribute("Tue", "false");
                                                if (dr.W_3.ToString().Trim() == "0" || dr.W_3.ToString().Trim() == "") rate.SetAttribute("Weds", "true"); else if (dr.W_3.ToString().Trim() == "1") rate.SetAttribute("Weds", "false");
                                                if (dr.W_4.ToString().Trim() == "0" || dr.W_4.ToString().Trim() == "") rate.SetAttribute("Thur", "true"); else if (dr.W_4.ToString().Trim() == "1") rate.SetAttribute("Thur", "false");
                                                if (dr.W_5.ToString().Trim() == "0" || dr.W_5.ToString().Trim() == "") rate.SetAttribute("Fri", "true"); else if (dr.W_5.ToString().Trim() == "1") rate.SetAttribute("Fri", "false");
                                                if (dr.W_6.ToString().Trim() == "0" || dr.W_6.ToString().Trim() == "") rate.SetAttribute("Sat", "true"); else if (dr.W_6.ToString().Trim() == "1") rate.SetAttribute("Sat", "false");
                                                if (dr.W_7.ToString().Trim() == "0" || dr.W_7.ToString().Trim() == "") rate.SetAttribute("Sun", "true"); else if (dr.W_7.ToString().Trim() == "1") rate.SetAttribute("Sun", "false");

                                                // ISO_CD3 is empty when the currency has no
                                                // MST_CURRENCY row, which gives an empty
                                                // CurrencyCode.
                                                rate.SetAttribute("CurrencyCode", dr.ISO_CD3.ToString().Trim());
                                                rates.AppendChild(rate);

                                                // A zero or blank single tariff skips the whole
                                                // BaseByGuestAmts block, and with it the extra adult
                                                // and child amounts that sit in the same branch.
                                                double intRateCnt = 0.00;
                                                if (dr.TAR_SINGLE.ToString().Trim() != "") intRateCnt = Convert.ToDouble(dr.TAR_SINGLE.ToString().Trim());
                                                if (intRateCnt != 0.00)
                                                {
                                                    XmlElement BaseByGuestAmts = xmlRt.CreateElement("BaseByGuestAmts");
                                                    rate.AppendChild(BaseByGuestAmts);

                                                    XmlElement BaseByGuestAmt = xmlRt.CreateElement("BaseByGuestAmt");
                                                    // Amounts are written as the database text, without
                                                    // any reformatting.
                                                    BaseByGuestAmt.SetAttribute("AmountBeforeTax", dr.TAR_SINGLE.ToString().Trim());
                                                    BaseByGuestAmt.SetAttribute("NumberOfGuests", "1");
                                                    BaseByGuestAmts.AppendChild(BaseByGuestAmt);

                                                    XmlElement BaseByGuestAmt1 = xmlRt.CreateElement("BaseByGuestAmt");
                                                    // Once the single rate is non-zero, the two-guest
                                                    // amount is always written, falling back to "0" when
                                                    // the double tariff is blank.
                                                    if (dr.TAR_DOUBLE.ToString().Trim() != "") BaseByGuestAmt1.SetAttribute("AmountBeforeTax", dr.TAR_DOUBLE.ToString().Trim()); else BaseByGuestAmt1.SetAttribute("AmountBeforeTax", "0");
                                                    BaseByGuestAmt1.SetAttribute("NumberOfGuests", "2");
                                                    BaseByGuestAmts.AppendChild(BaseByGuestAmt1);
                                                    // Three- and four-guest amounts appear only when the
                                                    // tariff parses to a value above zero.
                                                    // Convert.ToDecimal throws on non-numeric text,
                                                    // which ends the build through the catch blocks.
                                                    if (dr.TAR_TRIPPLE != null)
                                                    {
                                                        if (dr.TAR_TRIPPLE.ToString().Trim() != "")
                                                        {
                                                            if (Convert.ToDecimal(dr.TAR_TRIPPLE.ToString().Trim()) > 0)
                                                            {
                                                                XmlElement BaseByGuestAmt2 = xmlRt.CreateElement("BaseByGuestAmt");
                                                                if (dr.TAR_TRIPPLE.ToString().Trim() != "") BaseByGuestAmt2.SetAttribute("AmountBeforeTax", dr.TAR_TRIPPLE.ToString().Trim()); else BaseByGuestAmt2.SetAttribute("AmountBeforeTax", "0");
                                                                BaseByGuestAmt2.SetAttribute("NumberOfGuests", "3");
                                                                BaseByGuestAmts.AppendChild(BaseByGuestAmt2);
                                                            }
                                                        }
                                                    }
                                                    if (dr.TAR_QUADR != null)
                                                    {
                                                        if (dr.TAR_QUADR.ToString().Trim() != "")
                                                        {
                                                            if (Convert.ToDecimal(dr.TAR_QUADR.ToString().Trim()) > 0)
                                                            {
                                                                XmlElement BaseByGuestAmt3 = xmlRt.CreateElement("BaseByGuestAmt");
                                                                if (dr.TAR_QUADR.ToString().Trim() != "") BaseByGuestAmt3.SetAttribute("AmountBeforeTax", dr.TAR_QUADR.ToString().Trim()); else BaseByGuestAmt3.SetAttribute("AmountBeforeTax", "0");
                                                                BaseByGuestAmt3.SetAttribute("NumberOfGuests", "4");
                                                                BaseByGuestAmts.AppendChild(BaseByGuestAmt3);
                                                            }
                                                        }
                                                    }
                                                    // The zero test works on text: only the exact string
                                                    // "0.000" counts as zero, so a zero written with
                                                    // another number of decimals still produces an
                                                    // AdditionalGuestAmount.
                                                    if (dr.EXTRA_ADULT != null || dr.EXTRA_CHILD != null)
                                                    {
                                                        if ((dr.EXTRA_ADULT.ToString().Trim() != "0.000") || (dr.EXTRA_CHILD.ToString().Trim() != "0.000"))
                                                        {
                                                            XmlElement AdditionalGuestAmounts = xmlRt.CreateElement("AdditionalGuestAmounts");
                                                            rate.AppendChild(AdditionalGuestAmounts);
                                                            if (dr.EXTRA_ADULT.ToString().Trim() != "" && dr.EXTRA_ADULT.ToString().Trim() != "0.000")
                                                            {
                                                                XmlElement AdditionalGuestAmount = xmlRt.CreateElement("AdditionalGuestAmount");
                                                                AdditionalGuestAmount.SetAttribute("AgeQualifyingCode", "10"); //10-Adult Age Qualifying Code 
                                                                if (dr.EXTRA_ADULT.ToString().Trim() != "") AdditionalGuestAmount.SetAttribute("Amount", dr.EXTRA_ADULT.ToString().Trim()); else AdditionalGuestAmount.SetAttribute("Amount", "0");
                                                                AdditionalGuestAmounts.AppendChild(AdditionalGuestAmount);
                                                            }
                                                            if (dr.EXTRA_CHILD.ToString().Trim() != "" && dr.EXTRA_CHILD.ToString().Trim() != "0.000")
                                                            {
                                                                XmlElement AdditionalGuestAmount1 = xmlRt.CreateElement("AdditionalGuestAmount");
                                                                AdditionalGuestAmount1.SetAttribute("AgeQualifyingCode", "8"); //8-Child Age Qualifying Code
                                                                if (dr.EXTRA_CHILD.ToString().Trim() != "") AdditionalGuestAmount1.SetAttribute("Amount", dr.EXTRA_CHILD.ToString().Trim()); else AdditionalGuestAmount1.SetAttribute("Amount", "0");
                                                                AdditionalGuestAmounts.AppendChild(AdditionalGuestAmount1);
                                                            }
                                                        }
                                                    }
                                                }
                                                // Second message for the same room, rate and dates,
                                                // carrying the alternative weekday amounts
                                                // W_ADL1..W_ADL4, W_EADL and W_ECHL1.
                                                XmlElement Rates1 = null;
                                                XmlElement StatusApplicationControl1 = null;
                                                if (blRoll)
                                                {
                                                    XmlElement RateAmountMessage1 = xmlRt.CreateElement("RateAmountMessage");
                                                    RateAmountMessages.AppendChild(RateAmountMessage1);

                                                    StatusApplicationControl1 = xmlRt.CreateElement("StatusApplicationControl");
                                                    StatusApplicationControl1.SetAttribute("InvTypeCode", dr.GDSROOMTYPE);
                                                    StatusApplicationControl1.SetAttribute("RatePlanCode", dr.GDSRATETYPE);
                                                    StatusApplicationControl1.SetAttribute("Start", dr.FROM_DT);
                                                    StatusApplicationControl1.SetAttribute("End", dr.TO_DT);
                                                    RateAmountMessage1.AppendChild(StatusApplicationControl1);

                                                    Rates1 = xmlRt.CreateElement("Rates");
                                                    RateAmountMessage1.AppendChild(Rates1);

                                                    XmlElement rate1 = xmlRt.CreateElement("Rate");
                                                    if (dr.W_1 != null)
                                                    {
                                                        // The day flags are inverted compared with the first
                                                        // Rate: here "1" marks the day true. In the example
                                                        // above this Rate covers only Sat and Sun, so with
                                                        // flags of 0, 1 or empty each day is priced by
                                                        // exactly one of the two messages.
                                                        if (dr.W_1.ToString().Trim() == "0" || dr.W_1.ToString().Trim() == "") rate1.SetAttribute("Mon", "false"); else if (dr.W_1.ToString().Trim() == "1") rate1.SetAttribute("Mon", "true");
                                                    }
                                                    if (dr.W_2.ToString().Trim() == "0" || dr.W_2.ToString().Trim() == "") rate1.SetAttribute("Tue", "false"); else if (dr.W_2.ToString().Trim() == "1") rate1.SetAttribute("Tue", "true");
                                                    if (dr.W_3.ToString().Trim() == "0" || dr.W_3.ToString().Trim() == "") rate1.SetAttribute("Weds", "false"); else if (dr.W_3.ToString().Trim() == "1") rate1.SetAttribute("Weds", "true");
                                                    if (dr.W_4.ToString().Trim() == "0" || dr.W_4.ToString().Trim() == "") rate1.SetAttribute("Thur", "false"); else if (dr.W_4.ToString().Trim() == "1") rate1.SetAttribute("Thur", "true");
                                                    if (dr.W_5.ToString().Trim() == "0" || dr.W_5.ToString().Trim() == "") rate1.SetAttribute("Fri", "false"); else if (dr.W_5.ToString().Trim() == "1") rate1.SetAttribute("Fri", "true");
                                                    if (dr.W_6.ToString().Trim() == "0" || dr.W_6.ToString().Trim() == "") rate1.SetAttribute("Sat", "false"); else if (dr.W_6.ToString().Trim() == "1") rate1.SetAttribute("Sat", "true");
                                                    if (dr.W_7.ToString().Trim() == "0" || dr.W_7.ToString().Trim() == "") rate1.SetAttribute("Sun", "false"); else if (dr.W_7.ToString().Trim() == "1") rate1.SetAttribute("Sun", "true");

                                                    rate1.SetAttribute("CurrencyCode", dr.ISO_CD3.ToString().Trim());
                                                    Rates1.AppendChild(rate1);
                                                    intRateCnt = 0.00;
                                                    // Same gate as in the first Rate: a zero or blank
                                                    // W_ADL1 drops every guest amount of this second
                                                    // Rate.
                                                    if (dr.W_ADL1 != null)
                                                    {
                                                        if (dr.W_ADL1.ToString().Trim() != "") intRateCnt = Convert.ToDouble(dr.W_ADL1.ToString().Trim());
                                                    }
                                                    if (intRateCnt != 0.00)
                                                    {
                                                        XmlElement BaseByGuestAmts = xmlRt.CreateElement("BaseByGuestAmts");
                                                        rate1.AppendChild(BaseByGuestAmts);

                                                        XmlElement BaseByGuestAmt = xmlRt.CreateElement("BaseByGuestAmt");
                                                        BaseByGuestAmt.SetAttribute("AmountBeforeTax", dr.W_ADL1.ToString().Trim());
                                                        BaseByGuestAmt.SetAttribute("NumberOfGuests", "1");
                                                        BaseByGuestAmts.AppendChild(BaseByGuestAmt);

                                                        XmlElement BaseByGuestAmt1 = xmlRt.CreateElement("BaseByGuestAmt");
                                                        if (dr.W_ADL2 != null)
                                                        {
                                                            if (dr.W_ADL2.ToString().Trim() != "") BaseByGuestAmt1.SetAttribute("AmountBeforeTax", dr.W_ADL2.ToString().Trim()); else BaseByGuestAmt1.SetAttribute("AmountBeforeTax", "0");
                                                        }
                                                        else BaseByGuestAmt1.SetAttribute("AmountBeforeTax", "0");
                                                        BaseByGuestAmt1.SetAttribute("NumberOfGuests", "2");
                                                        BaseByGuestAmts.AppendChild(BaseByGuestAmt1);
                                                        if (dr.W_ADL3 != null)
                                                        {
                                                            if (dr.W_ADL3.ToString() != "")
                                                            {
                                                                if (Convert.ToDecimal(dr.W_ADL3.ToString()) > 0)
                                                                {
                                                                    XmlElement BaseByGuestAmt2 = xmlRt.CreateElement("BaseByGuestAmt");
                                                                    if (dr.W_ADL3.ToString().Trim() != "") BaseByGuestAmt2.SetAttribute("AmountBeforeTax", dr.W_ADL3.ToString().Trim()); else BaseByGuestAmt2.SetAttribute("AmountBeforeTax", "0");
                                                                    BaseByGuestAmt2.SetAttribute("NumberOfGuests", "3");
                                                                    BaseByGuestAmts.AppendChild(BaseByGuestAmt2);
                                                                }
                                                            }
                                                        }
                                                        if (dr.W_ADL4 != null)
                                                        {
                                                            if (dr.W_ADL4.ToString().Trim() != "")
                                                            {
                                                                if (Convert.ToDecimal(dr.W_ADL4.ToString().Trim()) > 0)
                                                                {
                                                                    XmlElement BaseByGuestAmt3 = xmlRt.CreateElement("BaseByGuestAmt");
                                                                    if (dr.W_ADL4.ToString().Trim() != "") BaseByGuestAmt3.SetAttribute("AmountBeforeTax", dr.W_ADL4.ToString().Trim()); else BaseByGuestAmt3.SetAttribute("AmountBeforeTax", "0");
                                                                    BaseByGuestAmt3.SetAttribute("NumberOfGuests", "4");
                                                                    BaseByGuestAmts.AppendChild(BaseByGuestAmt3);
                                                                }
                                                            }
                                                        }

                                                        // Extras of the alternative set follow the same text
                                                        // rule: the group is written unless both values read
                                                        // exactly "0.000".
                                                        if (dr.W_EADL.ToString().Trim() != "" || dr.W_ECHL1.ToString().Trim() != "")
                                                        {
                                                            if (dr.W_EADL.ToString().Trim() != "0.000" || dr.W_ECHL1.ToString().Trim() != "0.000")
                                                            {
                                                                XmlElement AdditionalGuestAmounts = xmlRt.CreateElement("AdditionalGuestAmounts");
                                                                rate1.AppendChild(AdditionalGuestAmounts);
                                                                if (dr.W_EADL.ToString().Trim() != "" && dr.W_EADL.ToString().Trim() != "0.000")
                                                                {
                                                                    XmlElement AdditionalGuestAmount = xmlRt.CreateElement("AdditionalGuestAmount");
                                                                    AdditionalGuestAmount.SetAttribute("AgeQualifyingCode", "10"); //10-Adult Age Qualifying Code 
                                                                    if (dr.W_EADL.ToString().Trim() != "") AdditionalGuestAmount.SetAttribute("Amount", dr.W_EADL.ToString().Trim()); else AdditionalGuestAmount.SetAttribute("Amount", "0");
                                                                    AdditionalGuestAmounts.AppendChild(AdditionalGuestAmount);
                                                                }
                                                                if (dr.W_ECHL1.ToString().Trim() != "" && dr.W_ECHL1.ToString().Trim() != "0.000")
                                                                {
                                                                    XmlElement AdditionalGuestAmount1 = xmlRt.CreateElement("AdditionalGuestAmount");
                                                                    AdditionalGuestAmount1.SetAttribute("AgeQualifyingCode", "8"); //8-Child Age Qualifying Code
                                                                    if (dr.W_ECHL1.ToString().Trim() != "") AdditionalGuestAmount1.SetAttribute("Amount", dr.W_ECHL1.ToString().Trim()); else AdditionalGuestAmount1.SetAttribute("Amount", "0");
                                                                    AdditionalGuestAmounts.AppendChild(AdditionalGuestAmount1);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Clearing blRoll here keeps one entry's weekday
                                                // flags from adding a second message to the next
                                                // entry; rollOverUpdate records that at least one
                                                // entry was written.
                                                blRoll = false;
                                                rollOverUpdate = true;
                                            }   // avoid Same
                                        }
                                    }
                                    else
                                    {
                                        // Early return: RT_UDT is not updated, and the finally
                                        // block below still runs.
                                        crMsg = "Records Not Available";
                                        return crMsg;
                                    }

                                    // Reached after the loops. rollOverUpdate is set here even
                                    // when no RateAmountMessage exists, so RT_UDT is rewritten
                                    // after an empty build as well.
                                    if (xmlRt != null)
                                    {
                                        rollOverUpdate = true;
                                        // The built document has no namespace, so this plain path
                                        // finds the messages.
                                        XmlNodeList messageCount = xmlRt.SelectNodes("OTA_HotelRateAmountNotifRQ/RateAmountMessages/RateAmountMessage");

                                        if (messageCount.Count != 0)
                                        {
                                            IsDBool = objDb.wsOpenConnection(crConString);
                                            // A fresh time text becomes the base of the log file
                                            // names for every batch of this run.
                                            crcts = objGmtTime.fnGetGMT(GreenwichMeanTime.wGMT.SYSDATE, crEchoToken, ref crSystemDate);
                                            crSql = "SELECT " + crcts;
                                            string xmlDt = objDb.wsGetVal(crSql);
                                            string xmlDtDb = xmlDt;
                                            // "/" is removed and spaces and ":" become ".", so
                                            // text shaped like "yyyy/MM/dd hh:mm:ss" turns into
                                            // "yyyyMMdd.hh.mm.ss".
                                            xmlDt = xmlDt.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                            // Endpoint for rate posts: the channel's I_URL row
                                            // whose I_METH is 'RT'.
                                            crSql = " SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND I_METH='RT'";
                                            string postUrl = objDb.wsGetVal(crSql);
                                            IsDBool = objDb.wsCloseConnection();

                                            // The whole document is read again as an XElement so
                                            // the messages can be sliced into batches with Skip
                                            // and Take.
                                            XElement xRtEle = XElement.Parse(xmlRt.OuterXml.ToString());
                                            StringBuilder crMsgStr = new StringBuilder();

                                            int chunk = 500;

                                            IEnumerable<XElement> xRtMsg = from rtmsg in xRtEle.Descendants("RateAmountMessage") select rtmsg;
                                            if (xRtMsg.Count() > 0)
                                            {
                                                // Batch count is Count / 500, at least 1, plus one
                                                // more when more than 500 messages leave a
                                                // remainder. 1200 messages give 2 + 1 = 3 batches
                                                // (500, 500, 200); 1000 give 2; 300 give 1.
                                                int crcountchunk = xRtMsg.Count() / chunk;
                                                int crIndDvdRem = xRtMsg.Count() % chunk;
                                                if (crcountchunk < 1) crcountchunk = 1;
                                                if (xRtMsg.Count() > chunk) { if (crIndDvdRem > 0) crcountchunk++; }

                                                if (xRtMsg.Count() != 0)
                                                {
                                                    for (int b = 0; b < crcountchunk; b++)
                                                    {

                                                        // Each batch reads the clock again, so crCURTIME
                                                        // ends up holding the last batch's time, and that is
                                                        // the value RT_UDT receives.
                                                        IsDBool = objDb.wsOpenConnection(crConString);
                                                        crSql = "SELECT " + crcts + " AS CURDT";
                                                        crCURTIME = objDb.wsGetVal(crSql);
                                                        IsDBool = objDb.wsCloseConnection();
                                                        DateTime dt = Convert.ToDateTime(crCURTIME);
                                                        // TimeStamp is ISO 8601 with milliseconds and the
                                                        // local UTC offset, EchoToken is yyyyMMddHHmmss and
                                                        // crchsum is HHmmss, all taken from the same
                                                        // reading.
                                                        string td = dt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                                                        string crchsum = dt.ToString("HHmmss");
                                                        string hch = dt.ToString("yyyyMMddHHmmss");
                                                        // The envelope is written as text and adds the OTA
                                                        // namespace, the timestamps and a POS block.
                                                        // Password and user ID pass through
                                                        // SecurityElement.Escape, while ID_Context,
                                                        // HotelName and HotelCode are inserted as read.
                                                        crMsgStr.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                                        crMsgStr.Append("<OTA_HotelRateAmountNotifRQ  EchoToken=\"" + hch + "\" TimeStamp=\"" + td + "\" Target=\"Production\" Version=\"1.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchemainstance\" schemaLocation=\"http://www.opentravel.org/2013A/OTA_HotelRateAmountNotifRQ.xsd\"  xmlns=\"http://www.opentravel.org/OTA/2003/05\" >");

                                                        crMsgStr.Append("<POS><Source><RequestorID MessagePassword=\"" + System.Security.SecurityElement.Escape(crPwd) + "\" ID_Context=\"" + crIdCont + "\" ID=\"" + System.Security.SecurityElement.Escape(crUsrId) + "\" /></Source></POS>");
                                                        crMsgStr.Append("<RateAmountMessages HotelName=\"" + hotelName + "\" HotelCode=\"" + crAgId.Trim() + "\">");
                                                        // Takes messages b*500 up to b*500+499. They carry
                                                        // no namespace of their own, so once serialized
                                                        // inside this envelope they fall into its default
                                                        // namespace.
                                                        IEnumerable<XElement> xRtMsgDataSrc = from rtmsg in xRtEle.Descendants("RateAmountMessage").Skip(b * chunk).Take(chunk) select rtmsg;
                                                        foreach (XElement elements in xRtMsgDataSrc)
                                                        {
                                                            crMsgStr.Append(elements.ToString());
                                                        }
                                                        crMsgStr.Append("</RateAmountMessages>");
                                                        crMsgStr.Append(" </OTA_HotelRateAmountNotifRQ>");
                                                        XmlDocument xrtpostsplit = new XmlDocument();
                                                        // LoadXml checks that the batch is well-formed. A
                                                        // failure throws to the catch below, which closes
                                                        // the connection and rethrows, so the outer catch
                                                        // returns the error and RT_UDT is not updated.
                                                        xrtpostsplit.LoadXml(crMsgStr.ToString().Trim());
                                                        // fnRtPost_Batch reads the log target and may write
                                                        // log rows through objDb, so the connection is kept
                                                        // open around each call.
                                                        IsDBool = objDb.wsOpenConnection(crConString);
                                                        //function callling for new ARI flow 
                                                        fnRtPost_Batch(postUrl, xrtpostsplit, crCompId, crHotelCode, crGDSCode, crchsum, xmlDt, crCURTIME, objDb);
                                                        // Clearing the builder lets the next batch start
                                                        // with its own declaration and envelope.
                                                        crMsgStr.Clear();
                                                        IsDBool = objDb.wsCloseConnection();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Closes the connection and rethrows with the original stack,
                                    // leaving the reporting to the outer catch.
                                    IsDBool = objDb.wsCloseConnection();
                                    throw;
                                }
                            }
                            finally
                            {
                                // Runs after normal completion, after exceptions, and after the
                                // early "Records Not Available" return.
                                System.GC.Collect();
                            }
                        }
                    }
                    if (rollOverUpdate)
                    {                       
                        // Stores the last crCURTIME read as RT_UDT. fnRtPost_Batch reports no
                        // result, so the stamp is written whatever the channel answered.
                        IsDBool = objDb.wsOpenConnection(crConString); crSql = "UPDATE YYINTM0101 SET RT_UDT='" + crCURTIME + "' WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1"; objDb.wsInsert(crSql); IsDBool = objDb.wsCloseConnection();                      
                    }
                }
                else
                {
                    crMsg = "Rate Message not applicable";
                }
            }
            #region Catch Block
            catch (Exception ex)
            {
                // Every failure ends here: the connection is closed, the full exception text
                // becomes the return value, and the message is logged; a failure of the logger
                // itself is ignored so the caller still gets the text.
                IsDBool = objDb.wsCloseConnection();
                crMsg = ex.ToString();

                try
                {
                    ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                    objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception exDB) { }
            }
            #endregion Catch Block

            return crMsg;
        }
        #endregion crRateMsgCHMGR [Existing Main function to frame RT to GDS ]

        #region crRateMsgCHMGRLinq
        /// <summary>
        /// Variant that sends only tariffs updated since RT_UDT unless strFullRtMsg is "F", queries
        /// tariff rows per mapped room and rate pair, and writes one RateAmountMessage, plus one
        /// for flagged weekdays, per row without merging ranges. One connection stays open from the
        /// availability check to the RT_UDT update, and batches are posted with a pause between
        /// them. Its return values are the same as those of crRateMsgCHMGR.
        /// </summary>
        public string crRateMsgCHMGRLinq(string crCompId, string crGDSCode, string crHotelCode, string strFullRtMsg)
        {
            string crMsg = "";
            string crSql = "", crLuId = "", crMkCurr = "", crStartDt = "", crEndDt = "", crRuDt = "",
                  crUsrId = "", crPwd = "", crAgId = "", crIdCont = "", crCURTIME = "";
            int iUpdDay = 0;
            bool blRoll = false, rollOverUpdate = false;
            string rpIpPath = "";

            try
            {
                GreenwichMeanTime objGmtTime = new GreenwichMeanTime();
                string crEchoToken = objGmtTime.fnGetGMTTime(crCompId, crConString, "1");

                string datemonth = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
                rpIpPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\RateXml\\" + crHotelCode + "_Rate_" + datemonth;

                clsCommonData objclsCom = new clsCommonData();
                bool blIsDMY = false;
                string CheckIn = string.Empty, CheckOut = string.Empty;
                string dtformat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (dtformat.Substring(0, 1).ToString().ToUpper() == "M") { blIsDMY = false; }
                else if (dtformat.Substring(0, 1).ToString().ToUpper() == "D") { blIsDMY = true; }

                // Opened once: unlike crRateMsgCHMGR, all the queries below share this connection
                // until the close after the RT_UDT update.
                IsDBool = objDb.wsOpenConnection(crConString);
                int crchkmsg = objclsCom.fnCheckAvailRateMsg(crCompId, crHotelCode, crGDSCode, objDb);
                if (crchkmsg == 1)
                {
                    if (strFullRtMsg == "F")
                    {
                        // The sentinel here turns off the UPDATE_DT filter applied further down,
                        // so a full send covers every pair.
                        crRuDt = "1801/01/01";
                    }
                    else
                    {
                        crSql = "SELECT ISNULL(CONVERT(VARCHAR,RT_UDT,111),'1801/01/01') + ' ' + ISNULL(CONVERT(VARCHAR,RT_UDT,108),'00:00:00')  FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                        crRuDt = objDb.wsGetVal(crSql).ToString().Trim();
                    }
                    string crSystemDate = "";
                    string crcts = objGmtTime.fnGetGMT(GreenwichMeanTime.wGMT.SYSDATE, crEchoToken, ref crSystemDate);
                    crSql = "SELECT " + crcts + " AS CURDT";
                    crCURTIME = objDb.wsGetVal(crSql);
                    crSql = "SELECT L_UID,RES_MAX,C_ID FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                    DataTable dtRTMdt = objDb.wsGetRows(crSql);
                    if (dtRTMdt.Rows.Count != 0)
                    {
                        crLuId = dtRTMdt.Rows[0]["L_UID"].ToString().Trim();
                        iUpdDay = Convert.ToInt32(dtRTMdt.Rows[0]["RES_MAX"]);
                        crMkCurr = dtRTMdt.Rows[0]["C_ID"].ToString().Trim();
                        crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6)";
                        crStartDt = objDb.wsGetVal(crSql);
                        crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,DATEADD(DAY," + iUpdDay + ",GETDATE()-1),112),3,6)";
                        crEndDt = objDb.wsGetVal(crSql);
                        crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT FROM YYINTM0105 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                        DataTable dtCGd = objDb.wsGetRows(crSql);
                        if (dtCGd.Rows.Count > 0)
                        {
                            crUsrId = dtCGd.Rows[0]["G_USR"].ToString().Trim();
                            crPwd = dtCGd.Rows[0]["G_PWD"].ToString().Trim();
                            crAgId = dtCGd.Rows[0]["A_ID"].ToString().Trim();
                            crIdCont = dtCGd.Rows[0]["ID_CONTEXT"].ToString().Trim();

                        }
                        XmlDocument xmlRt = new XmlDocument();
                        DateTime inDt = Convert.ToDateTime(crCURTIME);
                        string crFirstPart = wsInit.csDate.wFormatDate(inDt, wsInit.csDate.wDateFormat.Iso);
                        DateTime outDt = inDt.AddDays(iUpdDay);
                        string crSecondPart = wsInit.csDate.wFormatDate(outDt, wsInit.csDate.wDateFormat.Iso);
                        string[] chinSplit = crFirstPart.Split('/');
                        string[] chkoutSplit = crSecondPart.Split('/');
                        string chIn = "";
                        string chOut = "";
                        // Same reversal as in crRateMsgCHMGR: parts ["7","4","X"] give "X-04-07".
                        for (int i = 2; i >= 0; i--)
                        {
                            if (i == 2)
                            {
                                chIn = chinSplit[i] + "-";
                                chOut = chkoutSplit[i] + "-";
                            }
                            else
                            {
                                if (i == 1)
                                {
                                    if (chinSplit[i].Length == 1)
                                    {
                                        chIn += "0" + chinSplit[i] + "-";
                                        chOut += "0" + chkoutSplit[i] + "-";
                                    }
                                    else
                                    {
                                        chIn += chinSplit[i] + "-";
                                        chOut += chkoutSplit[i] + "-";
                                    }
                                }
                                else
                                {
                                    if (chinSplit[i].Length == 1)
                                    {
                                        chIn += "0" + chinSplit[i];
                                        chOut += "0" + chkoutSplit[i];
                                    }
                                    else
                                    {
                                        chIn += chinSplit[i];
                                        chOut += chkoutSplit[i];
                                    }
                                }
                            }
                        }

                        // Declaration and root are added before the L_UID test, so a skipped build
                        // still leaves an empty root, but nothing is posted from it.
                        xmlRt.InsertBefore(xmlRt.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xmlRt.ChildNodes[0]);
                        XmlElement root = xmlRt.CreateElement("OTA_HotelRateAmountNotifRQ");
                        xmlRt.AppendChild(root);

                        XmlElement pos = xmlRt.CreateElement("POS");
                        XmlElement source = xmlRt.CreateElement("Source");
                        XmlElement requestorId = xmlRt.CreateElement("RequestorID");
                        requestorId.SetAttribute("ID", crUsrId.Trim());
                        requestorId.SetAttribute("ID_Context", crIdCont);
                        requestorId.SetAttribute("MessagePassword", crPwd.Trim());
                        if (crLuId.Trim() != "")
                        {
                            // Same culture-based conversion as in crRateMsgCHMGR, turning inDt and
                            // outDt into yyMMdd text for CheckIn and CheckOut.
                            DateTime indate = inDt;
                            string[] indtSplit = null;
                            if (indate.ToString().Contains('/'))
                            {
                                indtSplit = indate.ToString().Split('/');
                            }
                            else if (indate.ToString().Contains('-'))
                            {
                                indtSplit = indate.ToString().Split('-');
                            }
                            if (indtSplit[2].Length > 2) indtSplit[2] = indtSplit[2].Substring(2, 2);
                            if (indtSplit[0].Length == 1) indtSplit[0] = "0" + indtSplit[0];
                            if (indtSplit[1].Length == 1) indtSplit[1] = "0" + indtSplit[1];
                            if (blIsDMY)
                            {
                                CheckIn = indtSplit[2] + indtSplit[1] + indtSplit[0];
                            }
                            else
                            {
                                CheckIn = indtSplit[2] + indtSplit[0] + indtSplit[1];
                            }

                            DateTime outdate = outDt;
                            string[] outdtSplit = null;
                            if (outdate.ToString().Contains('/'))
                            {
                                outdtSplit = outdate.ToString().Split('/');
                            }
                            else if (outdate.ToString().Contains('-'))
                            {
                                outdtSplit = outdate.ToString().Split('-');
                            }
                            if (outdtSplit[2].Length > 2) outdtSplit[2] = outdtSplit[2].Substring(2, 2);
                            if (outdtSplit[0].Length == 1) outdtSplit[0] = "0" + outdtSplit[0];
                            if (outdtSplit[1].Length == 1) outdtSplit[1] = "0" + outdtSplit[1];
                            if (blIsDMY)
                            {
                                CheckOut = outdtSplit[2] + outdtSplit[1] + outdtSplit[0];
                            }
                            else
                            {
                                CheckOut = outdtSplit[2] + outdtSplit[0] + outdtSplit[1];
                            }

                            // Company name for the HotelName attribute, with '&' blanked for the
                            // same reason as in crRateMsgCHMGR.
                            crSql = "SELECT COMPANY_NM FROM MST_COMPANY WHERE COMPANY_ID='" + crCompId + "'";
                            string hotelName = Convert.ToString(objDb.wsGetVal(crSql));
                            hotelName = hotelName.Replace('&', ' ');  // replace & in hotel name
                            XmlElement RateAmountMessages = xmlRt.CreateElement("RateAmountMessages");
                            RateAmountMessages.SetAttribute("HotelCode", crAgId.Trim());
                            RateAmountMessages.SetAttribute("HotelName", hotelName);
                            root.AppendChild(RateAmountMessages);

                            // Distinct currency, room and rate combinations of active, mapped
                            // tariffs in the channel currency. This query has no date window; it
                            // only chooses which room and rate pairs are sent.
                            crSql = "SELECT DISTINCT A.CURRENCY_ID AS 'CRID',A.ROOM_TY_ID AS 'RMID',A.RATE_TY_ID AS 'RTID',B.ISO_CD3 FROM FO_ROOM_TYPE_TARIFF A LEFT OUTER JOIN MST_CURRENCY B ON A.CURRENCY_ID =B.CURRENCY_ID WHERE A.COMPANY_ID = '" + crCompId + "' AND (A.D_IND IS NULL OR A.D_IND =0) AND A.RATE_TY_ID IN (SELECT RATE_TY_ID FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + crCompId + "' AND A_IND IS NULL) AND A.RATE_TY_ID IN (SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1) AND A.ROOM_TY_ID IN  (SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId + "' AND A_IND IS NULL AND ROOM_TY_ID NOT IN ('PM') AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1)) AND A.CURRENCY_ID = '" + crMkCurr + "'";
                            string crsqldsup = crSql;
                            // Unless the stamp is the 1801/01/01 sentinel, only tariffs whose
                            // UPDATE_DT is at or after the last run are kept, so a full send or a
                            // never-stamped channel sends every pair.
                            if (!crRuDt.Trim().Contains("1801/01/01")) crSql = crSql + " AND A.UPDATE_DT>='" + crRuDt + "'";

                            DataTable dtsup = objDb.wsGetRows(crSql);
                            // No changed pair means nothing to send. The method returns before the
                            // RT_UDT update, so the next run still compares against the old stamp.
                            if (dtsup.Rows.Count == 0)
                            {
                                crMsg = "Records Not Available";
                                return crMsg;
                            }
                            // Joined only on company, hotel and channel, this yields every mapped
                            // room type combined with every mapped rate ID, each tagged with the
                            // channel currency as CRID.
                            crSql = " SELECT '" + crMkCurr + "' AS CRID, A.RM_TY AS RMID, B.RATE_ID AS RTID FROM YYINTM0107 A INNER JOIN YYINTM0106 B ON A.COMPANY_ID=B.COMPANY_ID AND A.INT_HOTEL_ID=B.INT_HOTEL_ID AND A.CM_ID=B.CM_ID WHERE A.COMPANY_ID='" + crCompId + "' AND A.INT_HOTEL_ID='" + crHotelCode + "' AND A.CM_ID='" + crGDSCode + "' AND A.A_IND=1 AND B.A_IND=1";
                            DataTable dt2 = objDb.wsGetRows(crSql);
                            bool updRtUdt = false;

                            if (dtsup != null && dtsup.Rows.Count != 0)
                            {
                                if (dt2 != null && dt2.Rows.Count != 0)
                                {
                                    // A changed pair from dtsup is sent only if it also appears
                                    // among the mapped combinations; with n changed pairs and m
                                    // mapped combinations the loops compare n × m rows.
                                    for (int a = 0; a < dtsup.Rows.Count; a++)
                                    {
                                        for (int r = 0; r < dt2.Rows.Count; r++)
                                        {
                                            if (dtsup.Rows[a]["CRID"].ToString().Trim() == dt2.Rows[r]["CRID"].ToString().Trim()
                                               && dtsup.Rows[a]["RMID"].ToString().Trim() == dt2.Rows[r]["RMID"].ToString().Trim()
                                               && dtsup.Rows[a]["RTID"].ToString().Trim() == dt2.Rows[r]["RTID"].ToString().Trim())
                                            {
                                                clsChmgrRateMsg objchmgrratemsg = new clsChmgrRateMsg();

                                                // All tariff rows of this room and rate that overlap
                                                // the CheckIn to CheckOut window and whose rate type
                                                // is active (A_IND NULL or 2); each row becomes its
                                                // own message.
                                                crSql = " SELECT * FROM FO_ROOM_TYPE_TARIFF A INNER JOIN FO_ROOM_RATE_TYPE B "
                                                        + " ON A.COMPANY_ID = B.COMPANY_ID AND A.RATE_TY_ID = B.RATE_TY_ID"
                                                        + " WHERE  A.COMPANY_ID = '" + crCompId + "' AND "
                                                        + " A.ROOM_TY_ID = '" + dt2.Rows[r]["RMID"].ToString().Trim() + "' AND A.RATE_TY_ID = '" + dt2.Rows[r]["RTID"].ToString().Trim() + "'"
                                                        + " AND ((FROM_DT BETWEEN '" + CheckIn + "' AND '" + CheckOut + "' OR"
                                                        + " TO_DT BETWEEN '" + CheckIn + "' AND '" + CheckOut + "')"
                                                        + "  OR (FROM_DT <='" + CheckIn + "' AND TO_DT>='" + CheckOut + "'))"
                                                        + " AND  (B.A_IND IS NULL OR B.A_IND = 2)";

                                                DataTable dtLoop = objDb.wsGetRows(crSql);

                                                if (dtLoop != null || dtLoop.Rows.Count != 0)
                                                {
                                                    XmlElement rates = null;
                                                    int k = dtLoop.Rows.Count - 1;
                                                    for (int l = 0; l < dtLoop.Rows.Count; l++)
                                                    {
                                                        // Same yyMMdd to 20yy/MM/dd rewrite and start
                                                        // clipping as in crRateMsgCHMGR. updRtUdt is shared
                                                        // across all pairs, so the window bounds are
                                                        // rewritten only once per call.
                                                        string fromDtSplited = dtLoop.Rows[l]["FROM_DT"].ToString().Trim();
                                                        string toDtSplited = dtLoop.Rows[l]["TO_DT"].ToString().Trim();
                                                        string currid = dtLoop.Rows[l]["CURRENCY_ID"].ToString().Trim();
                                                        fromDtSplited = "20" + fromDtSplited.Substring(0, 2) + "/" + fromDtSplited.Substring(2, 2) + "/" + fromDtSplited.Substring(4, 2);
                                                        toDtSplited = "20" + toDtSplited.Substring(0, 2) + "/" + toDtSplited.Substring(2, 2) + "/" + toDtSplited.Substring(4, 2);

                                                        if (!updRtUdt)
                                                        {
                                                            crStartDt = "20" + crStartDt.Substring(0, 2) + "/" + crStartDt.Substring(2, 2) + "/" + crStartDt.Substring(4, 2);
                                                            crEndDt = "20" + crEndDt.Substring(0, 2) + "/" + crEndDt.Substring(2, 2) + "/" + crEndDt.Substring(4, 2);
                                                            updRtUdt = true;
                                                        }

                                                        DateTime fromDtSplitedDate = wsInit.csDate.wFormatDate(fromDtSplited);
                                                        DateTime toDtSplitedDate = wsInit.csDate.wFormatDate(toDtSplited);
                                                        DateTime CheckIndate = wsInit.csDate.wFormatDate(crStartDt);
                                                        DateTime CheckOutdate = wsInit.csDate.wFormatDate(crEndDt);
                                                        if (fromDtSplitedDate < CheckIndate) fromDtSplited = crStartDt;

                                                        // The channel codes for the room and the rate are
                                                        // looked up again for every tariff row and become
                                                        // InvTypeCode and RatePlanCode.
                                                        crSql = "SELECT A_ID FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND RM_TY='" + dt2.Rows[r]["RMID"].ToString().Trim() + "'";
                                                        string xRm_typID = objDb.wsGetVal(crSql);
                                                        crSql = "SELECT A_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND RATE_ID='" + dt2.Rows[r]["RTID"].ToString().Trim() + "'";
                                                        string xRate_typID = objDb.wsGetVal(crSql);

                                                        XmlElement RateAmountMessage = xmlRt.CreateElement("RateAmountMessage");
                                                        RateAmountMessages.AppendChild(RateAmountMessage);

                                                        XmlElement StatusApplicationControl = xmlRt.CreateElement("StatusApplicationControl");

                                                        fromDtSplited = fromDtSplited.ToString().Replace("/", "-");
                                                        toDtSplited = toDtSplited.ToString().Replace("/", "-");

                                                        StatusApplicationControl.SetAttribute("InvTypeCode", xRm_typID.Trim());
                                                        StatusApplicationControl.SetAttribute("RatePlanCode", xRate_typID.Trim());
                                                        StatusApplicationControl.SetAttribute("Start", fromDtSplited);
                                                        StatusApplicationControl.SetAttribute("End", toDtSplited);
                                                        RateAmountMessage.AppendChild(StatusApplicationControl);

                                                        rates = xmlRt.CreateElement("Rates");
                                                        RateAmountMessage.AppendChild(rates);

                                                        //  Check Week Rule and Avoid Same

                                                        if (dtLoop.Rows[l]["W_1"].ToString().Trim() == "1") blRoll = true; if (dtLoop.Rows[l]["W_2"].ToString().Trim() == "1") blRoll = true;
                                                        if (dtLoop.Rows[l]["W_3"].ToString().Trim() == "1") blRoll = true; if (dtLoop.Rows[l]["W_4"].ToString().Trim() == "1") blRoll = true;
                                                        if (dtLoop.Rows[l]["W_5"].ToString().Trim() == "1") blRoll = true; if (dtLoop.Rows[l]["W_6"].ToString().Trim() == "1") blRoll = true; if (dtLoop.Rows[l]["W_7"].ToString().Trim() == "1") blRoll = true;

                                                        // Weekday handling matches crRateMsgCHMGR: any flag
                                                        // "1" has already set blRoll, and this first Rate
                                                        // marks the unflagged days true.
                                                        XmlElement rate = xmlRt.CreateElement("Rate");
                                                        if (dtLoop.Rows[l]["W_1"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_1"].ToString().Trim() == "") rate.SetAttribute("Mon", "true"); else if (dtLoop.Rows[l]["W_1"].ToString().Trim() == "1") rate.SetAttribute("Mon", "false");
                                                        if (dtLoop.Rows[l]["W_2"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_2"].ToString().Trim() == "") rate.SetAttribute("Tue", "true"); else if (dtLoop.Rows[l]["W_2"].ToString().Trim() == "1") rate.SetAttribute("Tue", "false");
                                                        if (dtLoop.Rows[l]["W_3"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_3"].ToString().Trim() == "") rate.SetAttribute("Weds", "true"); else if (dtLoop.Rows[l]["W_3"].ToString().Trim() == "1") rate.SetAttribute("Weds", "false");
                                                        if (dtLoop.Rows[l]["W_4"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_4"].ToString().Trim() == "") rate.SetAttribute("Thur", "true"); else if (dtLoop.Rows[l]["W_4"].ToString().Trim() == "1") rate.SetAttribute("Thur", "false");
                                                        if (dtLoop.Rows[l]["W_5"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_5"].ToString().Trim() == "") rate.SetAttribute("Fri", "true"); else if (dtLoop.Rows[l]["W_5"].ToString().Trim() == "1") rate.SetAttribute("Fri", "false");
                                                        if (dtLoop.Rows[l]["W_6"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_6"].ToString().Trim() == "") rate.SetAttribute("Sat", "true"); else if (dtLoop.Rows[l]["W_6"].ToString().Trim() == "1") rate.SetAttribute("Sat", "false");
                                                        if (dtLoop.Rows[l]["W_7"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_7"].ToString().Trim() == "") rate.SetAttribute("Sun", "true"); else if (dtLoop.Rows[l]["W_7"].ToString().Trim() == "1") rate.SetAttribute("Sun", "false");

                                                        // CurrencyCode comes from the matched dtsup row, not
                                                        // from the tariff row.
                                                        rate.SetAttribute("CurrencyCode", dtsup.Rows[a]["ISO_CD3"].ToString().Trim());
                                                        rates.AppendChild(rate);

                                                        double intRateCnt = 0.00;
                                                        if (dtLoop.Rows[l]["TAR_SINGLE"].ToString().Trim() != "") intRateCnt = Convert.ToDouble(dtLoop.Rows[l]["TAR_SINGLE"].ToString().Trim());
                                                        if (intRateCnt != 0.00)
                                                        {
                                                            XmlElement BaseByGuestAmts = xmlRt.CreateElement("BaseByGuestAmts");
                                                            rate.AppendChild(BaseByGuestAmts);

                                                            XmlElement BaseByGuestAmt = xmlRt.CreateElement("BaseByGuestAmt");
                                                            BaseByGuestAmt.SetAttribute("AmountBeforeTax", dtLoop.Rows[l]["TAR_SINGLE"].ToString().Trim());
                                                            BaseByGuestAmt.SetAttribute("NumberOfGuests", "1");
                                                            BaseByGuestAmts.AppendChild(BaseByGuestAmt);

                                                            XmlElement BaseByGuestAmt1 = xmlRt.CreateElement("BaseByGuestAmt");
                                                            if (dtLoop.Rows[l]["TAR_DOUBLE"].ToString().Trim() != "") BaseByGuestAmt1.SetAttribute("AmountBeforeTax", dtLoop.Rows[l]["TAR_DOUBLE"].ToString().Trim()); else BaseByGuestAmt1.SetAttribute("AmountBeforeTax", "0");
                                                            BaseByGuestAmt1.SetAttribute("NumberOfGuests", "2");
                                                            BaseByGuestAmts.AppendChild(BaseByGuestAmt1);

                                                            // DBNull.Value.ToString() is the empty string, so
                                                            // this test skips blank values and the && keeps them
                                                            // away from Convert.ToDecimal; the amount is written
                                                            // only when it is above zero.
                                                            if (dtLoop.Rows[l]["TAR_TRIPLE"].ToString().Trim() != DBNull.Value.ToString() && Convert.ToDecimal(dtLoop.Rows[l]["TAR_TRIPLE"].ToString().Trim()) > 0)
                                                            {
                                                                XmlElement BaseByGuestAmt2 = xmlRt.CreateElement("BaseByGuestAmt");
                                                                if (dtLoop.Rows[l]["TAR_TRIPLE"].ToString().Trim() != "") BaseByGuestAmt2.SetAttribute("AmountBeforeTax", dtLoop.Rows[l]["TAR_TRIPLE"].ToString().Trim()); else BaseByGuestAmt2.SetAttribute("AmountBeforeTax", "0");
                                                                BaseByGuestAmt2.SetAttribute("NumberOfGuests", "3");
                                                                BaseByGuestAmts.AppendChild(BaseByGuestAmt2);
                                                            }
                                                            if (dtLoop.Rows[l]["TAR_QUADR"].ToString().Trim() != DBNull.Value.ToString() && Convert.ToDecimal(dtLoop.Rows[l]["TAR_QUADR"].ToString().Trim()) > 0)
                                                            {
                                                                XmlElement BaseByGuestAmt3 = xmlRt.CreateElement("BaseByGuestAmt");
                                                                if (dtLoop.Rows[l]["TAR_QUADR"].ToString().Trim() != "") BaseByGuestAmt3.SetAttribute("AmountBeforeTax", dtLoop.Rows[l]["TAR_QUADR"].ToString().Trim()); else BaseByGuestAmt3.SetAttribute("AmountBeforeTax", "0");
                                                                BaseByGuestAmt3.SetAttribute("NumberOfGuests", "4");
                                                                BaseByGuestAmts.AppendChild(BaseByGuestAmt3);
                                                            }

                                                            if (dtLoop.Rows[l]["EXTRA_ADULT"].ToString().Trim() != "" || dtLoop.Rows[l]["EXTRA_CHILD"].ToString().Trim() != "")
                                                            {
                                                                if (dtLoop.Rows[l]["EXTRA_ADULT"].ToString().Trim() != "0.000" || dtLoop.Rows[l]["EXTRA_CHILD"].ToString().Trim() != "0.000")
                                                                {
                                                                    XmlElement AdditionalGuestAmounts = xmlRt.CreateElement("AdditionalGuestAmounts");
                                                                    rate.AppendChild(AdditionalGuestAmounts);
                                                                    if (dtLoop.Rows[l]["EXTRA_ADULT"].ToString().Trim() != "" && dtLoop.Rows[l]["EXTRA_ADULT"].ToString().Trim() != "0.000")
                                                                    {
                                                                        XmlElement AdditionalGuestAmount = xmlRt.CreateElement("AdditionalGuestAmount");
                                                                        AdditionalGuestAmount.SetAttribute("AgeQualifyingCode", "10"); //10-Adult Age Qualifying Code 
                                                                        if (dtLoop.Rows[l]["EXTRA_ADULT"].ToString().Trim() != "") AdditionalGuestAmount.SetAttribute("Amount", dtLoop.Rows[l]["EXTRA_ADULT"].ToString().Trim()); else AdditionalGuestAmount.SetAttribute("Amount", "0");
                                                                        AdditionalGuestAmounts.AppendChild(AdditionalGuestAmount);
                                                                    }
                                                                    if (dtLoop.Rows[l]["EXTRA_CHILD"].ToString().Trim() != "" && dtLoop.Rows[l]["EXTRA_CHILD"].ToString().Trim() != "0.000")
                                                                    {
                                                                        XmlElement AdditionalGuestAmount1 = xmlRt.CreateElement("AdditionalGuestAmount");
                                                                        AdditionalGuestAmount1.SetAttribute("AgeQualifyingCode", "8"); //8-Child Age Qualifying Code
                                                                        if (dtLoop.Rows[l]["EXTRA_CHILD"].ToString().Trim() != "") AdditionalGuestAmount1.SetAttribute("Amount", dtLoop.Rows[l]["EXTRA_CHILD"].ToString().Trim()); else AdditionalGuestAmount1.SetAttribute("Amount", "0");
                                                                        AdditionalGuestAmounts.AppendChild(AdditionalGuestAmount1);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        XmlElement Rates1 = null;
                                                        XmlElement StatusApplicationControl1 = null;
                                                        // Second message for the flagged weekdays, filled
                                                        // from the W_ADL columns exactly as in
                                                        // crRateMsgCHMGR.
                                                        if (blRoll)
                                                        {
                                                                XmlElement RateAmountMessage1 = xmlRt.CreateElement("RateAmountMessage");
                                                                RateAmountMessages.AppendChild(RateAmountMessage1);

                                                                StatusApplicationControl1 = xmlRt.CreateElement("StatusApplicationControl");
                                                                StatusApplicationControl1.SetAttribute("InvTypeCode", xRm_typID.Trim());
                                                                StatusApplicationControl1.SetAttribute("RatePlanCode", xRate_typID.Trim());
                                                                // fromDtSplited and toDtSplited already hold the
                                                                // dashed form here, so both messages carry the same
                                                                // Start and End.
                                                                StatusApplicationControl1.SetAttribute("Start", fromDtSplited);
                                                                StatusApplicationControl1.SetAttribute("End", toDtSplited);
                                                                RateAmountMessage1.AppendChild(StatusApplicationControl1);

                                                                Rates1 = xmlRt.CreateElement("Rates");
                                                                RateAmountMessage1.AppendChild(Rates1);

                                                                XmlElement rate1 = xmlRt.CreateElement("Rate");
                                                                if (dtLoop.Rows[l]["W_1"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_1"].ToString().Trim() == "") rate1.SetAttribute("Mon", "false"); else if (dtLoop.Rows[l]["W_1"].ToString().Trim() == "1") rate1.SetAttribute("Mon", "true");
                                                                if (dtLoop.Rows[l]["W_2"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_2"].ToString().Trim() == "") rate1.SetAttribute("Tue", "false"); else if (dtLoop.Rows[l]["W_2"].ToString().Trim() == "1") rate1.SetAttribute("Tue", "true");
                                                                if (dtLoop.Rows[l]["W_3"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_3"].ToString().Trim() == "") rate1.SetAttribute("Weds", "false"); else if (dtLoop.Rows[l]["W_3"].ToString().Trim() == "1") rate1.SetAttribute("Weds", "true");
                                                                if (dtLoop.Rows[l]["W_4"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_4"].ToString().Trim() == "") rate1.SetAttribute("Thur", "false"); else if (dtLoop.Rows[l]["W_4"].ToString().Trim() == "1") rate1.SetAttribute("Thur", "true");
                                                                if (dtLoop.Rows[l]["W_5"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_5"].ToString().Trim() == "") rate1.SetAttribute("Fri", "false"); else if (dtLoop.Rows[l]["W_5"].ToString().Trim() == "1") rate1.SetAttribute("Fri", "true");
                                                                if (dtLoop.Rows[l]["W_6"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_6"].ToString().Trim() == "") rate1.SetAttribute("Sat", "false"); else if (dtLoop.Rows[l]["W_6"].ToString().Trim() == "1") rate1.SetAttribute("Sat", "true");
                                                                if (dtLoop.Rows[l]["W_7"].ToString().Trim() == "0" || dtLoop.Rows[l]["W_7"].ToString().Trim() == "") rate1.SetAttribute("Sun", "false"); else if (dtLoop.Rows[l]["W_7"].ToString().Trim() == "1") rate1.SetAttribute("Sun", "true");

                                                                rate1.SetAttribute("CurrencyCode", dtsup.Rows[a]["ISO_CD3"].ToString().Trim());
                                                                Rates1.AppendChild(rate1);
                                                                intRateCnt = 0.00;
                                                                if (dtLoop.Rows[l]["W_ADL1"].ToString().Trim() != "") intRateCnt = Convert.ToDouble(dtLoop.Rows[l]["W_ADL1"].ToString().Trim());
                                                                if (intRateCnt != 0.00)
                                                                {
                                                                    XmlElement BaseByGuestAmts = xmlRt.CreateElement("BaseByGuestAmts");
                                                                    rate1.AppendChild(BaseByGuestAmts);

                                                                    XmlElement BaseByGuestAmt = xmlRt.CreateElement("BaseByGuestAmt");
                                                                    BaseByGuestAmt.SetAttribute("AmountBeforeTax", dtLoop.Rows[l]["W_ADL1"].ToString().Trim());
                                                                    BaseByGuestAmt.SetAttribute("NumberOfGuests", "1");
                                                                    BaseByGuestAmts.AppendChild(BaseByGuestAmt);

                                                                    XmlElement BaseByGuestAmt1 = xmlRt.CreateElement("BaseByGuestAmt");
                                                                    if (dtLoop.Rows[l]["W_ADL2"].ToString().Trim() != "") BaseByGuestAmt1.SetAttribute("AmountBeforeTax", dtLoop.Rows[l]["W_ADL2"].ToString().Trim()); else BaseByGuestAmt1.SetAttribute("AmountBeforeTax", "0");
                                                                    BaseByGuestAmt1.SetAttribute("NumberOfGuests", "2");
                                                                    BaseByGuestAmts.AppendChild(BaseByGuestAmt1);

                                                                    if (dtLoop.Rows[l]["W_ADL3"].ToString().Trim() != DBNull.Value.ToString() && Convert.ToDecimal(dtLoop.Rows[l]["W_ADL3"].ToString().Trim()) > 0)
                                                                    {
                                                                        XmlElement BaseByGuestAmt2 = xmlRt.CreateElement("BaseByGuestAmt");
                                                                        if (dtLoop.Rows[l]["W_ADL3"].ToString().Trim() != "") BaseByGuestAmt2.SetAttribute("AmountBeforeTax", dtLoop.Rows[l]["W_ADL3"].ToString().Trim()); else BaseByGuestAmt2.SetAttribute("AmountBeforeTax", "0");
                                                                        BaseByGuestAmt2.SetAttribute("NumberOfGuests", "3");
                                                                        BaseByGuestAmts.AppendChild(BaseByGuestAmt2);
                                                                    }
                                                                    if (dtLoop.Rows[l]["W_ADL4"].ToString().Trim() != DBNull.Value.ToString() && Convert.ToDecimal(dtLoop.Rows[l]["W_ADL4"].ToString().Trim()) > 0)
                                                                    {
                                                                        XmlElement BaseByGuestAmt3 = xmlRt.CreateElement("BaseByGuestAmt");
                                                                        if (dtLoop.Rows[l]["W_ADL4"].ToString().Trim() != "") BaseByGuestAmt3.SetAttribute("AmountBeforeTax", dtLoop.Rows[l]["W_ADL4"].ToString().Trim()); else BaseByGuestAmt3.SetAttribute("AmountBeforeTax", "0");
                                                                        BaseByGuestAmt3.SetAttribute("NumberOfGuests", "4");
                                                                        BaseByGuestAmts.AppendChild(BaseByGuestAmt3);
                                                                    }

                                                                    if (dtLoop.Rows[l]["W_EADL"].ToString().Trim() != "" || dtLoop.Rows[l]["W_ECHL1"].ToString().Trim() != "")
                                                                    {
                                                                        if (dtLoop.Rows[l]["W_EADL"].ToString().Trim() != "0.000" || dtLoop.Rows[l]["W_ECHL1"].ToString().Trim() != "0.000")
                                                                        {
                                                                            XmlElement AdditionalGuestAmounts = xmlRt.CreateElement("AdditionalGuestAmounts");
                                                                            rate1.AppendChild(AdditionalGuestAmounts);
                                                                            if (dtLoop.Rows[l]["W_EADL"].ToString().Trim() != "" && dtLoop.Rows[l]["W_EADL"].ToString().Trim() != "0.000")
                                                                            {
                                                                                XmlElement AdditionalGuestAmount = xmlRt.CreateElement("AdditionalGuestAmount");
                                                                                AdditionalGuestAmount.SetAttribute("AgeQualifyingCode", "10"); //10-Adult Age Qualifying Code 
                                                                                if (dtLoop.Rows[l]["W_EADL"].ToString().Trim() != "") AdditionalGuestAmount.SetAttribute("Amount", dtLoop.Rows[l]["W_EADL"].ToString().Trim()); else AdditionalGuestAmount.SetAttribute("Amount", "0");
                                                                                AdditionalGuestAmounts.AppendChild(AdditionalGuestAmount);
                                                                            }
                                                                            if (dtLoop.Rows[l]["W_ECHL1"].ToString().Trim() != "" && dtLoop.Rows[l]["W_ECHL1"].ToString().Trim() != "0.000")
                                                                            {
                                                                                XmlElement AdditionalGuestAmount1 = xmlRt.CreateElement("AdditionalGuestAmount");
                                                                                AdditionalGuestAmount1.SetAttribute("AgeQualifyingCode", "8"); //8-Child Age Qualifying Code
                                                                                if (dtLoop.Rows[l]["W_ECHL1"].ToString().Trim() != "") AdditionalGuestAmount1.SetAttribute("Amount", dtLoop.Rows[l]["W_ECHL1"].ToString().Trim()); else AdditionalGuestAmount1.SetAttribute("Amount", "0");
                                                                                AdditionalGuestAmounts.AppendChild(AdditionalGuestAmount1);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            // Reset per tariff row, as in the other builder;
                                                            // rollOverUpdate records that at least one row was
                                                            // processed.
                                                            blRoll = false;
                                                            rollOverUpdate = true;
                                                        }   // avoid Same
                                                }
                                            }
                                        }
                                    }

                                    if (xmlRt != null)
                                    {
                                        // As in crRateMsgCHMGR, this runs even when no message was
                                        // built, so RT_UDT is still rewritten in that case.
                                        rollOverUpdate = true;
                                        XmlNodeList messageCount = xmlRt.SelectNodes("OTA_HotelRateAmountNotifRQ/RateAmountMessages/RateAmountMessage");

                                        if (messageCount.Count != 0)
                                        {
                                            // Time text for the log file names, made file-name
                                            // friendly the same way as in crRateMsgCHMGR.
                                            crcts = objGmtTime.fnGetGMT(GreenwichMeanTime.wGMT.SYSDATE, crEchoToken, ref crSystemDate);
                                            crSql = "SELECT " + crcts;
                                            string xmlDt = objDb.wsGetVal(crSql);
                                            string xmlDtDb = xmlDt;
                                            xmlDt = xmlDt.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                            // Same RT endpoint lookup as in crRateMsgCHMGR.
                                            crSql = " SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND I_METH='RT'";
                                            string postUrl = objDb.wsGetVal(crSql);


                                            StringReader textReader = new System.IO.StringReader(xmlRt.OuterXml.ToString());
                                            XElement xRtEle = XElement.Parse(xmlRt.OuterXml.ToString());
                                            StringBuilder crMsgStr = new StringBuilder();

                                            int chunk = 500;

                                            IEnumerable<XElement> xRtMsg = from rtmsg in xRtEle.Descendants("RateAmountMessage") select rtmsg;
                                            if (xRtMsg.Count() > 0)
                                            {
                                                // Same batch count rule: 1200 messages give 3
                                                // batches and 500 give 1.
                                                int crcountchunk = xRtMsg.Count() / chunk;
                                                int crIndDvdRem = xRtMsg.Count() % chunk;
                                                if (crcountchunk < 1) crcountchunk = 1;
                                                if (xRtMsg.Count() > chunk) { if (crIndDvdRem > 0) crcountchunk++; }

                                                if (xRtMsg.Count() != 0)
                                                {
                                                    for (int b = 0; b < crcountchunk; b++)
                                                    {
                                                        // Reads the time for this batch before the pause.
                                                        crSql = "SELECT " + crcts + " AS CURDT";
                                                        crCURTIME = objDb.wsGetVal(crSql);
                                                        // The pause of 1.1 seconds lies between one batch's
                                                        // clock reading and the next, so two batches never
                                                        // share the second from which EchoToken and crchsum
                                                        // are built.
                                                        System.Threading.Thread.Sleep(1100);
                                                        DateTime dt = Convert.ToDateTime(crCURTIME);
                                                        string td = dt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                                                        string crchsum = dt.ToString("HHmmss");
                                                        string hch = dt.ToString("yyyyMMddHHmmss");
                                                        crMsgStr.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                                        crMsgStr.Append("<OTA_HotelRateAmountNotifRQ  EchoToken=\"" + hch + "\" TimeStamp=\"" + td + "\" Target=\"Production\" Version=\"1.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchemainstance\" schemaLocation=\"http://www.opentravel.org/2013A/OTA_HotelRateAmountNotifRQ.xsd\"  xmlns=\"http://www.opentravel.org/OTA/2003/05\" >");

                                                        crMsgStr.Append("<POS><Source><RequestorID MessagePassword=\"" + System.Security.SecurityElement.Escape(crPwd) + "\" ID_Context=\"" + crIdCont + "\" ID=\"" + System.Security.SecurityElement.Escape(crUsrId) + "\" /></Source></POS>");
                                                        crMsgStr.Append("<RateAmountMessages HotelName=\"" + hotelName + "\" HotelCode=\"" + crAgId.Trim() + "\">");
                                                        IEnumerable<XElement> xRtMsgDataSrc = from rtmsg in xRtEle.Descendants("RateAmountMessage").Skip(b * chunk).Take(chunk) select rtmsg;
                                                        foreach (XElement elements in xRtMsgDataSrc)
                                                        {
                                                            crMsgStr.Append(elements.ToString());
                                                        }
                                                        crMsgStr.Append("</RateAmountMessages>");
                                                        crMsgStr.Append(" </OTA_HotelRateAmountNotifRQ>");
                                                        XmlDocument xrtpostsplit = new XmlDocument();
                                                        // A malformed batch throws here straight to the
                                                        // outer catch, which closes the connection; RT_UDT
                                                        // keeps its old value. The post that follows needs
                                                        // no open or close of its own, since the method's
                                                        // single connection is still open.
                                                        xrtpostsplit.LoadXml(crMsgStr.ToString().Trim());
                                                        //function callling for new ARI flow 
                                                        fnRtPost_Batch(postUrl, xrtpostsplit, crCompId, crHotelCode, crGDSCode, crchsum, xmlDt, crCURTIME, objDb);
                                                        crMsgStr.Clear();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (rollOverUpdate)
                    {
                        // The stamp is the time read for the last batch, or the time read at the
                        // start of the run when no message was built.
                        crSql = "UPDATE YYINTM0101 SET RT_UDT='" + crCURTIME + "' WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1"; objDb.wsInsert(crSql);
                    }
                    // Closes the single connection on the normal path; the exception path closes
                    // it in the catch.
                    IsDBool = objDb.wsCloseConnection();
                }
                else
                {
                    crMsg = "Rate Message not applicable";
                }
            }
            #region Catch Block
            catch (Exception ex)
            {
                // Same error handling as crRateMsgCHMGR: close, return the exception text, log it
                // and ignore logger failures.
                IsDBool = objDb.wsCloseConnection();
                crMsg = ex.ToString();

                try
                {
                    ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                    objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception exDB) { }
            }
            #endregion Catch Block

            return crMsg;
        }
        #endregion crRateMsgCHMGRLinq

        /// <summary>
        /// Logs one batch with the password masked, posts the unmasked XML to postURL, logs the
        /// reply, and sorts a status-200 reply into success or error. Every exception is logged to
        /// the database and swallowed, so the caller always moves on to the next batch and learns
        /// nothing of the result. fname names the request log entry, and CurDtTime is passed to
        /// each database log entry.
        /// </summary>
        private void fnRtPost_Batch(string postURL, XmlDocument xmlRt, string CompId, string HotelCode, string GdsId, string TknNo, string fname, string CurDtTime, clsDbUtil objUtilInr)
        {
            string crMsg = "";

            int iLogTg = 0;
            try
            {
                // if target ind = 1, the request and response are saved to the local folder, otherwise they are logged to the db
                string crSysDate = "";
                // Month folder key, yyyyMM, matching the folder names in the file paths below.
                string datemonth = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
                string rpIpPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\RateXml\\" + HotelCode + "_Rate_" + datemonth;
                clsCommonData objclsCom = new clsCommonData();
                // Reads through the shared objDb; both callers also pass that same object in as
                // objUtilInr, with its connection open.
                iLogTg = objclsCom.fnGetLogTargetInd(objDb, HotelCode, GdsId);

                // Deep clone for logging: masking MessagePassword on the copy leaves the document
                // that is actually posted unchanged. local-name() matches RequestorID whatever
                // namespace the envelope gave it.
                XmlDocument xmlRtLog = (XmlDocument)xmlRt.CloneNode(true);
                foreach (XmlElement xReqId in xmlRtLog.SelectNodes("//*[local-name()='RequestorID']"))
                {
                    if (xReqId.HasAttribute("MessagePassword")) xReqId.SetAttribute("MessagePassword", "****");
                }

                if (iLogTg == 1)
                {
                    // File log under the month folder. The folder must already exist; otherwise
                    // Save throws to the outer catch, which logs the error and skips the post for
                    // this batch.
                    xmlRtLog.Save(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\XmlFiles\\RateXml\\" + HotelCode + "_Rate_" + datemonth + "\\RT_POST_" + GdsId + "_" + CompId + " _" + HotelCode + "_" + fname + ".xml");
                }
                else
                {
                    try
                    {
                        // Database log of the masked request as UTF-8 bytes, tagged "RQ"; a
                        // logging failure is ignored so the post still happens.
                        byte[] crReqData = Encoding.UTF8.GetBytes(xmlRtLog.OuterXml);
                        String crTtlPageCnt = "\\XmlFiles\\RateXml\\" + HotelCode + "_RT_" + datemonth;
                        objclsCom.fnCreateDBLog("RT_" + fname, crReqData, CompId, GdsId, crConString, iLogTg, crTtlPageCnt, "RQ", CurDtTime, objUtilInr);
                    }
                    catch (Exception ex)
                    {
                    }
                }


                // The original, unmasked document is posted, and the reply text is kept in
                // crResMsg.
                string crResMsg = objclsCom.wHttpPost(postURL, xmlRt.OuterXml.ToString());
                XmlDocument xmlResponse = new XmlDocument();
                XmlNode xNode = null;
                // An empty reply skips parsing and logging; the status check below then finds
                // neither "Success" nor any Error node in the empty document.
                if (crResMsg != "")
                {
                    try
                    {
                        // A reply that is not XML throws here; the catch logs the parse error, and
                        // the reply itself is neither saved nor logged.
                        xmlResponse.LoadXml(crResMsg);
                        if (iLogTg == 1)
                        {
                            xmlResponse.Save(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\XmlFiles\\RateXml\\" + HotelCode + "_Rate_" + datemonth + "\\_RT_RESP_" + GdsId + "_" + CompId + " _" + HotelCode + "_" + fname + ".xml");
                        }
                        else
                        {
                            try
                            {
                                GreenwichMeanTime objGmtTime = new GreenwichMeanTime();
                                // A new time text replaces fname, so the reply gets its own log
                                // entry name rather than the request's.
                                string TksDateTime = objGmtTime.fnGetGMTTime(CompId, crConString, "1");
                                string strSysDate = objGmtTime.fnGetGMT(GreenwichMeanTime.wGMT.SYSDATE, TksDateTime, ref crSysDate);
                                crSql = "SELECT " + strSysDate;
                                fname = objDb.wsGetVal(crSql);
                                fname = fname.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                byte[] crReqData = Encoding.UTF8.GetBytes(crResMsg);
                                String crTtlPageCnt = "\\XmlFiles\\RateXml\\" + HotelCode + "_RT_" + datemonth;
                                // The reply is logged as its raw text bytes, tagged "RS"; failures
                                // here are ignored.
                                objclsCom.fnCreateDBLog("RT_" + fname, crReqData, CompId, GdsId, crConString, iLogTg, crTtlPageCnt, "RS", CurDtTime, objUtilInr);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                            objDbLog.fnCreateLogtoDB(ex.Message.ToString(), CompId, GdsId, crConString, GdsId, "", null, null, null, null, null);
                        }
                        catch (Exception exDB) { }
                    }
                }
                string chkMsgLog = "";
                int chkIndLog = 0;
                // Classification happens only when the HTTP code text is exactly "200".
                if (objclsCom.wHttpRespCode == "200")
                {
                    try
                    {
                        // Success is a plain text search: any occurrence of "Success" anywhere in
                        // the reply marks the batch with "SUCCESS:" and chkIndLog 1.
                        if (xmlResponse.InnerXml.Contains("Success"))
                        {
                            chkMsgLog = "SUCCESS:";
                            chkIndLog = 1;
                        }
                        else
                        {
                            // This path has no prefixes, so it only matches OTA_RateAmountNotifRS,
                            // Errors and Error elements that are in no namespace.
                            XmlNodeList xnodlstError = xmlResponse.SelectNodes("OTA_RateAmountNotifRS/Errors/Error");
                            // Each Error sets chkIndLog to 2 and appends its present attributes
                            // without separators, e.g. Code 450 and Type 3 give "ERROR
                            // Code:450ERROR Type:3".
                            foreach (XmlNode xNodeErr in xnodlstError)
                            {
                                chkIndLog = 2;
                                if (xNodeErr.Attributes.GetNamedItem("Code") != null)
                                    chkMsgLog += "ERROR Code:" + xNodeErr.Attributes.GetNamedItem("Code").InnerText.ToString();
                                if (xNodeErr.Attributes.GetNamedItem("Type") != null)
                                    chkMsgLog += "ERROR Type:" + xNodeErr.Attributes.GetNamedItem("Type").InnerText.ToString();
                                if (xNodeErr.Attributes.GetNamedItem("RecordID") != null)
                                    chkMsgLog += "ERROR Record Id:" + xNodeErr.Attributes.GetNamedItem("RecordID").InnerText.ToString();
                                if (xNodeErr.Attributes.GetNamedItem("Status") != null)
                                    chkMsgLog += "ERROR Status:" + xNodeErr.Attributes.GetNamedItem("Status").InnerText.ToString();
                                if (xNodeErr.Attributes.GetNamedItem("ShortText") != null)
                                    chkMsgLog += "ERROR Text:" + xNodeErr.Attributes.GetNamedItem("ShortText").InnerText.ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                            objDbLog.fnCreateLogtoDB(ex.Message.ToString(), CompId, GdsId, crConString, GdsId, "", null, null, null, null, null);
                        }
                        catch (Exception exDB) { }
                    }

                }

            }
            catch (Exception ex)
            {
                // Logs anything not caught above and swallows it, so a failed batch never stops
                // the caller's loop.
                try
                {
                    ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                    objDbLog.fnCreateLogtoDB(ex.Message.ToString(), CompId, GdsId, crConString, GdsId, "", null, null, null, null, null);
                }
                catch (Exception exDB) { }
            }
        }

        /// <summary>
        /// Writes Logerrors to LogFile/iHGDSSyncLogFile.txt under the application base folder,
        /// creating the folder on first use. A new file starts with its own last-write time and
        /// path; later calls append "Date :" and the current time before the text. Any I/O failure
        /// is rethrown as a plain Exception whose message joins the original message and stack
        /// trace.
        /// </summary>
        public void LogFileErr_2(string Logerrors)
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string filePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHGDSSyncLogFile.txt";
            try
            {
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                if (!File.Exists(filePath))
                {
                    using (StreamWriter stwriter = File.CreateText(filePath))
                    {
                        // File.GetLastWriteTime reads the file that CreateText has just made, so
                        // the stamp is the moment of creation.
                        stwriter.WriteLine(File.GetLastWriteTime(filePath) + Environment.NewLine + filePath + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    // Appended text gets no trailing newline, so the next "Date :" continues the
                    // line on which this entry ends.
                    File.AppendAllText(filePath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }

            }
            catch (Exception exc)
            {
                // The original exception type is lost; only its message and stack trace survive,
                // as text.
                throw (new Exception(exc.Message + exc.StackTrace));
            }
        }

        /// <summary>
        /// Appends to lstInrRateMsg a copy of inRateMsg with trimmed room and rate IDs and with
        /// GDSROOMTYPE and GDSRATETYPE set to the channel's A_ID for that room and rate, then
        /// returns the same list instance. It queries through the shared objDb and writes the
        /// shared crSql field.
        /// </summary>
        private List<clsChmgrRateMsg> fnCreateChmgrRateList(List<clsChmgrRateMsg> lstInrRateMsg, clsChmgrRateMsg inRateMsg , string crCompId, string crHotelCode, string crGDSCode)
        {
                clsChmgrRateMsg objchmgrratemsg = new clsChmgrRateMsg();
                objchmgrratemsg.CURRENCY_ID = inRateMsg.CURRENCY_ID;
                objchmgrratemsg.EXTRA_ADULT = inRateMsg.EXTRA_ADULT;
                objchmgrratemsg.EXTRA_CHILD = inRateMsg.EXTRA_CHILD;
                objchmgrratemsg.FROM_DT = inRateMsg.FROM_DT;
                objchmgrratemsg.TO_DT = inRateMsg.TO_DT;

                // Channel room code: A_ID of the active YYINTM0107 mapping for this room type,
                // written to the InvTypeCode attribute later.
                crSql = "SELECT A_ID FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND RM_TY='" + inRateMsg.ROOMTYID + "'";
                string strgdstypeid = objDb.wsGetVal(crSql);
                objchmgrratemsg.GDSROOMTYPE = strgdstypeid;

                // Channel rate code: A_ID of the active YYINTM0106 mapping for this rate, written
                // to the RatePlanCode attribute later.
                crSql = "SELECT A_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND RATE_ID='" + inRateMsg.RATETYID + "'";
                string strgdstypeid2 = objDb.wsGetVal(crSql);
                objchmgrratemsg.GDSRATETYPE = strgdstypeid2;
                objchmgrratemsg.ISO_CD3 = inRateMsg.ISO_CD3;
                objchmgrratemsg.TAR_SINGLE = inRateMsg.TAR_SINGLE;
                objchmgrratemsg.TAR_DOUBLE = inRateMsg.TAR_DOUBLE; 
                objchmgrratemsg.TAR_TRIPPLE = inRateMsg.TAR_TRIPPLE; 
                objchmgrratemsg.TAR_QUADR = inRateMsg.TAR_QUADR; 
                // Trimmed IDs line up with the trimmed prevRoomTy and prevRateTy values that the
                // merge loop compares against.
                objchmgrratemsg.ROOMTYID = inRateMsg.ROOMTYID.Trim();
                objchmgrratemsg.RATETYID = inRateMsg.RATETYID.Trim();
                objchmgrratemsg.W_1 = inRateMsg.W_1;
                objchmgrratemsg.W_2 = inRateMsg.W_2;
                objchmgrratemsg.W_3 = inRateMsg.W_3;
                objchmgrratemsg.W_4 = inRateMsg.W_4;
                objchmgrratemsg.W_5 = inRateMsg.W_5;
                objchmgrratemsg.W_6 = inRateMsg.W_6;
                objchmgrratemsg.W_7 = inRateMsg.W_7;
                objchmgrratemsg.W_2 = inRateMsg.W_2;
                objchmgrratemsg.W_ADL1 = inRateMsg.W_ADL1;
                objchmgrratemsg.W_ADL2 = inRateMsg.W_ADL2;
                objchmgrratemsg.W_ADL3 = inRateMsg.W_ADL3;
                objchmgrratemsg.W_ADL4 = inRateMsg.W_ADL4;
                objchmgrratemsg.W_EADL = inRateMsg.W_EADL;
                objchmgrratemsg.W_ECHL1 = inRateMsg.W_ECHL1;

                // The list is changed in place; the returned reference is the argument itself, so
                // callers may either use it or ignore it.
                lstInrRateMsg.Add(objchmgrratemsg);
            
            return lstInrRateMsg;
        }
    }
}
