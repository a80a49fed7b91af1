/*
 * Collects reservation changes from the property database and sends each one to a configured
 * endpoint as an OTA_HotelResNotifRQ message wrapped in a SOAP envelope with a WS-Security user
 * name and password. fnPostResData reads the interface settings first. It then runs five status
 * passes: Commit, Walkin, Checkout, Modify and Cancel. Each pass picks reservation numbers from
 * the ZACRSM0001 queue or, on the first pass of a past-data run, from FO_RESERVE by update date.
 * For each reservation it queries the stay, tariff and guest rows, builds the XML with LINQ to XML
 * and logs a copy with the password masked. It posts the request with wHttpPost, records a '05'
 * queue row and, after a non-empty response, deletes the queue rows it handled. The private
 * helpers are lookups and query builders that share the caller's DBConn, and several of them open
 * or close that connection themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Data;
using System.Net;
using System.IO;
using ChannelManagerLib.Ixtenix;

namespace ChannelManagerLib.RoomPriceGenie
{
    /// <summary>
    /// The class keeps only the local connection string between calls. Every other value is a local
    /// of fnPostResData or is passed to the helpers as an argument.
    /// </summary>
    public class clsRoomPriceGenie
    {
        /// <summary>
        /// Backing field for LocConStr. It is copied into each new DBConn and passed to the GMT
        /// helper and the database log writer.
        /// </summary>
        string mstrLocConStr;
        /// <summary>
        /// Must be set before fnPostResData is called, because the settings query, the time lookup
        /// and the log writes all connect through it.
        /// </summary>
        public string LocConStr
        {
            get { return mstrLocConStr; }
            set { mstrLocConStr = value; }
        }

        /// <summary>
        /// Post reservation or Modification of existing Reservation
        /// </summary>
        public async Task<string> fnPostResData(string LocCompId, string InterfaceType, string HotelCode, Boolean PastResInd)
        {
            // Holds the single result for the whole run rather than one per reservation. It
            // carries the missing-settings message, or the success message once any response
            // parses as XML, and otherwise stays empty. The method has no await, so all the work
            // finishes before the returned task is handed back.
            string retStr = "";
            string strUserName = "";
            string strPassword = "";
            string strPastYear = "";
            string strRequesterId = "";
            string strMinContentInd = "";
            string strSendChkInInd = "";
            string strChkInTime = "";
            string strPostResURL = "";
            string strRegNo = "";
            string retSQLQry = "";
            string strTel = "";
            string strCancelInd = "";
            string strFileRef = "";

            // Sets the number of passes per status. A past-data run makes two passes, where pass 0
            // reads FO_RESERVE by update date and pass 1 reads the queue. A normal run makes one
            // pass, and that pass reads only the queue.
            int intPastYear = 1;

            if (PastResInd == true)
                intPastYear = 2;
            else
                intPastYear = 1;

            // This handler only rethrows. Failures outside the per-status loop, such as the
            // settings read, the time lookup or the final sync-date update, therefore reach the
            // caller, while failures inside a status pass are caught by that pass's own handler.
            try
            {
                // One DBConn serves the whole run. fnGetStateNm, fnGetCreateDtTime,
                // fnGetModifiedDtTime and fnGetCompanyId open and close this same object while the
                // main loop is still using it.
                ChannelManagerLib.Ixtenix.DBConn objDb = null;
                objDb = new ChannelManagerLib.Ixtenix.DBConn();
                objDb.wsConString = this.LocConStr;
                objDb.wsOpenConnection();

                // Only active setting rows (A_IND=1) for the company are read, and every setting
                // is taken from the first row returned.
                retSQLQry = @"SELECT * FROM ZZINTM0102 WHERE COMPANY_ID='" + LocCompId + "' AND A_IND=1";

                System.Data.DataTable dtSetting = new System.Data.DataTable();
                dtSetting = objDb.wsGetRows(retSQLQry);

                // With no settings row the method posts nothing and returns this message instead
                // of throwing.
                if (dtSetting.Rows.Count == 0)
                {
                    return retStr = "Room Price Genie Interface Settings not available";
                }

                // API_USR_ID and API_PWD become the UsernameToken credentials, REQUESTER_ID fills
                // POS/RequestorID, and POST_RES_URL is the endpoint for every request. Each value
                // is trimmed, and a database null arrives here as an empty string.
                strUserName = dtSetting.Rows[0]["API_USR_ID"].ToString().Trim();
                strPassword = dtSetting.Rows[0]["API_PWD"].ToString().Trim();
                strPastYear = dtSetting.Rows[0]["PAST_YEAR"].ToString().Trim();
                strRequesterId = dtSetting.Rows[0]["REQUESTER_ID"].ToString().Trim();
                strMinContentInd = dtSetting.Rows[0]["MIN_CONTENT_IND"].ToString().Trim();
                strSendChkInInd = dtSetting.Rows[0]["SEND_CHKIN_COPY_IND"].ToString().Trim();
                strChkInTime = dtSetting.Rows[0]["COPY_TIME"].ToString().Trim();
                strPostResURL = dtSetting.Rows[0]["POST_RES_URL"].ToString().Trim();

                // An empty PAST_YEAR setting is replaced by 2 before the conversion, because
                // Convert.ToInt16 on an empty string throws a FormatException.
                if (strPastYear == "")
                    strPastYear = "2";

                int intyear = Convert.ToInt16(strPastYear);

                // The current time is text evaluated by the database from the GMT helper's
                // expression. If that lookup failed, the helper returns an empty string,
                // Convert.ToDateTime throws, and the outer handler passes the exception to the
                // caller.
                string strCurTime = fnGetCurGlobalTime(objDb, LocCompId);
                DateTime CurDateTime = Convert.ToDateTime(strCurTime);
                // This sets the lower bound for the past-data queries. The current time is moved
                // back two years, then cut to midnight by rebuilding it from its year, month and
                // day. For example, 14:20 on some day becomes 00:00:00 on the same calendar day
                // two years earlier.
                DateTime lastYearDateTime = CurDateTime.AddYears(-2);

                string ryear = lastYearDateTime.Year.ToString();
                string rmonth = lastYearDateTime.Month.ToString();
                string rday = lastYearDateTime.Day.ToString();

                lastYearDateTime = Convert.ToDateTime(ryear + "-" + rmonth + "-" + rday + " 00:00:00");

                // Rows picked by a status pass are copied into FoMain and walked in slices of
                // PageSize. Each reservation inside a slice is still posted as its own request.
                List<clsFoMain> FoMain = new List<clsFoMain>();
                int PageSize = 1000;

                System.Data.DataTable dtfoMain = new System.Data.DataTable();
                System.Data.DataTable dtfoMain2 = new System.Data.DataTable();
                // Guest counts start at one adult and no children. They are not reset per
                // reservation, so a line whose ADULT or CHILD column is empty reuses the last
                // value set.
                string strAdult = "1";
                string strChild = "0";
                string strMarketCode = "";
                string strBusinessSource = "";
                string strRoomType = "";
                string strBookingCutUpTime = "";
                string strUpdateFrom = "";
                string strResStatus = "";
                string strCurrency = "";
                string strCancelType = "";
                string strQry = "";
                List<clsResStatus> lstResStatus = new List<clsResStatus>();

                // The status names are only compared as strings below. Their order fixes the pass
                // order: Commit, Walkin, Checkout, Modify, Cancel, so a later pass sees the queue
                // after an earlier pass may have deleted rows from it.
                clsResStatus objResStatus = new clsResStatus();
                objResStatus.STATUS = "Commit";
                lstResStatus.Add(objResStatus);
                objResStatus = new clsResStatus();
                objResStatus.STATUS = "Walkin";
                lstResStatus.Add(objResStatus);
                objResStatus = new clsResStatus();
                objResStatus.STATUS = "Checkout";
                lstResStatus.Add(objResStatus);
                objResStatus = new clsResStatus();
                objResStatus.STATUS = "Modify";
                lstResStatus.Add(objResStatus);
                objResStatus = new clsResStatus();
                objResStatus.STATUS = "Cancel";
                lstResStatus.Add(objResStatus);

                System.Data.DataTable dtStatusLog = new System.Data.DataTable();
                // CONVERT styles 101 and 108 return FIRST_RSV_SYNC_DT as mm/dd/yyyy hh:mi:ss text.
                // strUpdateFrom keeps the time read before any pass, and that time is written back
                // at the end of the run.
                string strCompSetQry = "SELECT  CONVERT(VARCHAR,FIRST_RSV_SYNC_DT,101) + ' ' + CONVERT(VARCHAR,FIRST_RSV_SYNC_DT,108) FROM MST_COMPANY WHERE COMPANY_ID='" + LocCompId + "'";

                strBookingCutUpTime = objDb.wsGetVal(strCompSetQry);
                strUpdateFrom = strCurTime;

                // When no sync date exists yet, one is seeded straight away with the current time.
                // The remaining logic then always has a value to work with.
                if (strBookingCutUpTime == "")
                {
                    strCompSetQry = "UPDATE MST_COMPANY SET FIRST_RSV_SYNC_DT='" + strUpdateFrom + "' WHERE COMPANY_ID='" + LocCompId + "'";
                    objDb.wsExecuteQry(strCompSetQry);
                    strBookingCutUpTime = strUpdateFrom;
                }

                foreach (clsResStatus objReservation in lstResStatus)
                {
                    // Each status pass has its own handler. An exception anywhere in selection,
                    // XML building or posting ends that pass, leaving its remaining reservations
                    // unsent, and the loop moves on to the next status.
                    try
                    {
                        // Records which selection branch found the rows. Later it chooses the
                        // reservation query: 1 reads the reinstated reserve numbers, 2 and 3 join
                        // FO_CHECKIN with FO_RESERVE, and any other value reads FO_RESERVE by
                        // R_NO. Value 3 also chooses the checked-out cleanup, and 4 and 5 leave
                        // FoReserveNo blank.
                        string strActType = "";

                        for (int Inc = 0; Inc < intPastYear; Inc++)
                        {
                            // The table and the cancel type are reset on every pass, so a pass
                            // that selects nothing leaves an empty table and skips posting.
                            dtfoMain = new System.Data.DataTable();
                            strCancelType = "";
                            // Pass 0 of a past-data run takes reservation numbers from FO_RESERVE
                            // by UPDATE_DT, between lastYearDateTime and now, instead of from the
                            // queue. Walkin and Checkout select nothing in this pass.
                            if (Inc == 0 && PastResInd == true)
                            {
                                if (objReservation.STATUS == "Commit")
                                {
                                    // RESERVE_STATUS 1, 5 and 8 are the values mapped further down
                                    // to Reserved, In-house and No-show. GROUP BY R_NO returns one
                                    // row per reservation number.
                                    strQry = "SELECT R_NO FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND  UPDATE_DT >='" + lastYearDateTime + "' AND UPDATE_DT <=  '" + CurDateTime + "' AND RESERVE_STATUS in (1,5,8) GROUP BY R_NO";
                                    dtfoMain = objDb.wsGetRows(strQry);
                                }
                                else if (objReservation.STATUS == "Modify")
                                {
                                    if (strQry != "")
                                        dtfoMain = objDb.wsGetRows(strQry);
                                }
                                else if (objReservation.STATUS == "Cancel")
                                {
                                    // Status 9 is the value mapped further down to Cancelled. Only
                                    // R_NO is returned, so FoReserveNo stays blank for these rows.
                                    strQry = "SELECT R_NO FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND  UPDATE_DT >='" + lastYearDateTime + "' AND UPDATE_DT <=  '" + CurDateTime + "' AND RESERVE_STATUS =9  GROUP BY R_NO";
                                    dtfoMain = objDb.wsGetRows(strQry);
                                }
                            }
                            else
                            {
                                if (objReservation.STATUS == "Commit")
                                {
                                    // Reads queued '06' rows with R_S 1. Only the first row's R_NO
                                    // goes forward, so one reservation is handled per Commit pass.
                                    strQry = "SELECT G_N as R_NO FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='06'  AND R_S NOT IN(2,3)  AND R_S=1 GROUP BY G_N";
                                    dtfoMain = objDb.wsGetRows(strQry);

                                    if (dtfoMain.Rows.Count > 0)
                                    {
                                        // Selects the status-5 lines of that R_NO. When any exist,
                                        // dtfoMain holds one row per such line with its
                                        // RESERVE_NO, and each line is posted separately.
                                        strQry = "SELECT R_NO, RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND  R_NO ='"
                                            + dtfoMain.Rows[0]["R_NO"].ToString().Trim() + "' AND RESERVE_STATUS =5";
                                        dtfoMain = objDb.wsGetRows(strQry);

                                        if (dtfoMain.Rows.Count > 0)
                                        {
                                            // Action 2 sends these lines through the FO_CHECKIN
                                            // join further down.
                                            strActType = "2";
                                        }
                                        else
                                        {
                                            // dtfoMain was overwritten by the status-5 query, so
                                            // the queue query is run again to get the R_NO back.
                                            strQry = "SELECT G_N as R_NO FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='06'  AND R_S NOT IN(2,3)  AND R_S=1 GROUP BY G_N";
                                            dtfoMain = objDb.wsGetRows(strQry);
                                            // Action 4 leaves FoReserveNo blank and uses the
                                            // default FO_RESERVE query.
                                            strActType = "4";
                                            // The cancel type depends on the other lines of the
                                            // reservation: any status-9 line gives PC, and none
                                            // gives FC.
                                            strQry = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND R_NO = " + dtfoMain.Rows[0]["R_NO"].ToString().Trim() + " AND RESERVE_STATUS = 9";
                                            dtfoMain2 = objDb.wsGetRows(strQry);

                                            if (dtfoMain2.Rows.Count > 0)
                                            {
                                                strCancelType = "PC";
                                            }
                                            else
                                            {
                                                strCancelType = "FC";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When no Commit rows are queued, old queue entries are
                                        // purged: '06' rows more than three days old and '05' rows
                                        // more than ten days old, both measured on U_DT against
                                        // the server's GETDATE().
                                        strQry = "DELETE ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='06' AND U_DT < GETDATE()-3";
                                        objDb.wsExecuteQry(strQry);
                                        strQry = "DELETE ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='05' AND U_DT < GETDATE()-10";
                                        objDb.wsExecuteQry(strQry);
                                    }
                                }
                                else if (objReservation.STATUS == "Modify")
                                {
                                    // fnGetAmendQry returns a query for every queued '06' R_NO
                                    // whose R_S is not 2, 3 or 9, or an empty string. An empty
                                    // result leaves the freshly reset empty table in place, so
                                    // nothing is posted.
                                    strQry = fnGetAmendQry(objDb, LocCompId);
                                    if (strQry != "")
                                        dtfoMain = objDb.wsGetRows(strQry);

                                    // Only the first selected row decides the types, and they then
                                    // apply to every selected row. Any status-9 line on its R_NO
                                    // gives PC and leaves strActType empty, so the default
                                    // FO_RESERVE query runs with cancelled lines filtered out.
                                    if (dtfoMain.Rows.Count > 0)
                                    {
                                        strQry = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND R_NO = " + dtfoMain.Rows[0]["R_NO"].ToString().Trim() + " AND RESERVE_STATUS = 9";
                                        dtfoMain2 = objDb.wsGetRows(strQry);
                                        if (dtfoMain2.Rows.Count > 0)
                                        {
                                            strCancelType = "PC";
                                        }
                                        else
                                        {
                                            // Without cancelled lines, the status of the first
                                            // row's RESERVE_NO decides. Status 5 gives action 2,
                                            // the check-in join. Any other status gives action 1,
                                            // which reads the queued reserve numbers, with cancel
                                            // type FC.
                                            strQry = "SELECT RESERVE_STATUS FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND RESERVE_NO= " + dtfoMain.Rows[0]["RESERVE_NO"].ToString().Trim() + "";
                                            string hdrresStatus = objDb.wsGetVal(strQry).ToString().Trim();
                                            if (hdrresStatus == "5")
                                            {
                                                strActType = "2";
                                            }
                                            else
                                            {
                                                strActType = "1";
                                                strCancelType = "FC";
                                            }
                                        }
                                    }
                                }
                                else if (objReservation.STATUS == "Cancel")
                                {
                                    // Queued cancellations are rows with R_S 9. They become action
                                    // 5, which leaves FoReserveNo blank.
                                    strQry = "SELECT G_N as R_NO FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='06'  AND R_S=9 GROUP BY G_N";
                                    dtfoMain = objDb.wsGetRows(strQry);

                                    if (dtfoMain.Rows.Count > 0)
                                    {
                                        strActType = "5";

                                        // If any line of the R_NO is checked in (status 5), the
                                        // whole selection is replaced by an empty table, so
                                        // nothing is posted for it in this pass.
                                        strQry = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND R_NO = " + dtfoMain.Rows[0]["R_NO"].ToString().Trim() + " AND RESERVE_STATUS=5";
                                        dtfoMain2 = objDb.wsGetRows(strQry);
                                        if (dtfoMain2.Rows.Count == 0)
                                        {
                                            // Otherwise PC is used when some line is still not
                                            // cancelled, and FC when every line is cancelled.
                                            strQry = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND R_NO = " + dtfoMain.Rows[0]["R_NO"].ToString().Trim() + " AND RESERVE_STATUS != 9";
                                            dtfoMain2 = objDb.wsGetRows(strQry);
                                            if (dtfoMain2.Rows.Count > 0)
                                                strCancelType = "PC";
                                            else
                                                strCancelType = "FC";
                                        }
                                        else
                                        {
                                            dtfoMain = new System.Data.DataTable();
                                        }
                                    }
                                }
                                else if (objReservation.STATUS == "Checkout")
                                {
                                    // Checkout builds its own two-column table so that the rows
                                    // look like the other selections, with R_NO and RESERVE_NO
                                    // columns.
                                    System.Data.DataTable dtCheckout = new System.Data.DataTable();
                                    System.Data.DataTable dtResNo = new System.Data.DataTable();
                                    dtCheckout.Columns.Add("R_NO");
                                    dtCheckout.Columns.Add("RESERVE_NO");
                                    string strGNO = "";
                                    DataRow drow = null;

                                    // Each '04' queue row's G_N is treated as a registration
                                    // number. It is read newest first by U_DT.
                                    strQry = "SELECT G_N FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='04' ORDER BY U_DT DESC";
                                    dtfoMain = objDb.wsGetRows(strQry);

                                    if (dtfoMain.Rows.Count > 0)
                                    {
                                        for (int icnt = 0; icnt < dtfoMain.Rows.Count; icnt++)
                                        {
                                            strGNO = dtfoMain.Rows[icnt]["G_N"].ToString().Trim();
                                            // Resolves each registration through FO_CHECKIN.REG_NO
                                            // to its R_NO and RESERVE_NO, using the first match. A
                                            // registration with no check-in row is skipped.
                                            strQry = "SELECT R_NO,RESERVE_NO FROM FO_CHECKIN WHERE COMPANY_ID='" + LocCompId + "' AND REG_NO=" + strGNO;
                                            dtResNo = objDb.wsGetRows(strQry);

                                            if (dtResNo.Rows.Count > 0)
                                            {
                                                drow = dtCheckout.NewRow();
                                                drow["R_NO"] = dtResNo.Rows[0]["R_NO"].ToString().Trim();
                                                drow["RESERVE_NO"] = dtResNo.Rows[0]["RESERVE_NO"].ToString().Trim();
                                                dtCheckout.Rows.Add(drow);
                                            }
                                        }
                                        // Action 3 reads each line through the FO_CHECKIN join.
                                        // After a successful post, it removes the '04' rows
                                        // through fnDeleteLog_CheckedOut.
                                        strActType = "3";
                                        dtfoMain = new System.Data.DataTable();
                                        dtfoMain = dtCheckout;
                                    }
                                }
                                else if (objReservation.STATUS == "Walkin")
                                {
                                    // Walk-ins come from queue rows with R_S 2. These rows already
                                    // carry both R_NO and RESERVE_NO and are posted through the
                                    // check-in join as action 2.
                                    strQry = "SELECT G_N as R_NO,R_N as RESERVE_NO  FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='06' AND R_S=2 ORDER BY U_DT DESC";
                                    dtfoMain = objDb.wsGetRows(strQry);

                                    if (dtfoMain.Rows.Count > 0)
                                    {
                                        strActType = "2";
                                    }
                                }
                            }

                            if (dtfoMain.Rows.Count > 0)
                            {
                                FoMain = new List<clsFoMain>();

                                foreach (DataRow objDataRow in dtfoMain.Rows)
                                {
                                    clsFoMain objfo = new clsFoMain();
                                    objfo.FoRno = objDataRow["R_NO"].ToString();
                                    // FoReserveNo is left blank for actions 4 and 5 and for the
                                    // past-data pass. Their queries return no RESERVE_NO column,
                                    // and reading that column from the DataRow would throw.
                                    if (strActType == "4" || strActType == "5" || (Inc == 0 && PastResInd == true))
                                        objfo.FoReserveNo = "";
                                    else
                                        objfo.FoReserveNo = objDataRow["RESERVE_NO"].ToString();
                                    FoMain.Add(objfo);
                                }

                                // Page count is a whole division with a remainder check. For
                                // example, 2500 rows give 2 pages plus a remainder of 500, so 3
                                // pages. 1000 rows give exactly 1 page, and 300 rows give 0, which
                                // is raised to 1.
                                int intPages = FoMain.Count() / PageSize;
                                int intRemainder = FoMain.Count() % PageSize;
                                if (intPages < 1)
                                    intPages = 1;
                                if (FoMain.Count() > PageSize)
                                {
                                    if (intRemainder > 0)
                                        intPages++;
                                }

                                // Fixes the company id used to filter FO_GUEST rows for the guest
                                // profiles. fnGetCompanyId returns WS when both install flags are
                                // 1, and the local company id otherwise.
                                string strGDSCode = this.fnGetCompanyId(LocCompId, objDb);

                                for (int intPage = 0; intPage < intPages; intPage++)
                                {
                                    string strFlDate = "";
                                    string strTDt = "";
                                    decimal dblRoomAmt = 0;
                                    List<clsFoMain> lstPage = new List<clsFoMain>();
                                    // Skip and Take cut slice intPage out of FoMain. The last
                                    // slice may be shorter than PageSize.
                                    lstPage = FoMain.Skip(intPage * PageSize).Take(PageSize).ToList();

                                    foreach (clsFoMain objFoMain in lstPage)
                                    {
                                        dblRoomAmt = 0;
                                        System.Xml.XmlDocument xmlReqDoc = new System.Xml.XmlDocument();
                                        string strResXml = "";
                                        // The time is read again for every request, so TimeStamp
                                        // and EchoToken reflect the moment the request is built.
                                        // The echo token is yyyyMMddHHmmss followed by the local
                                        // millisecond without padding, so 5 ms adds just "5".
                                        strCurTime = fnGetCurGlobalTime(objDb, LocCompId);
                                        CurDateTime = Convert.ToDateTime(strCurTime);
                                        string strTimeStamp = CurDateTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                                        string strEchoToken = CurDateTime.ToString("yyyyMMddHHmmss");
                                        strEchoToken += DateTime.Now.Millisecond.ToString();

                                        // The envelope head is built as plain text and the body as
                                        // an XElement. They are joined at the end and parsed with
                                        // LoadXml, so a malformed part throws there and ends the
                                        // status pass. SecurityElement.Escape keeps markup
                                        // characters in the credentials from breaking the XML.
                                        StringBuilder sbXml = new StringBuilder();
                                        sbXml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                        sbXml.Append(" <soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                                        sbXml.Append(" <soap-env:Header xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                                        sbXml.Append(" <wsse:Security xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"  xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" soap:mustunderstand=\"1\">");
                                        sbXml.Append(" <wsse:UsernameToken>");
                                        sbXml.Append(" <wsse:Username>" + System.Security.SecurityElement.Escape(strUserName) + "</wsse:Username><wsse:Password type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#passwordtext\">" + System.Security.SecurityElement.Escape(strPassword) + "</wsse:Password>");
                                        sbXml.Append(" </wsse:UsernameToken></wsse:Security></soap-env:Header>");
                                        sbXml.Append(" <soap-env:Body xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                                        sbXml.Append(" <OTA_HotelResNotifRQ  Version=\"1\" EchoToken=\"" + strEchoToken + "\" TimeStamp=\"" + strTimeStamp + "\" xmlns=\"http://www.opentravel.org/OTA/2003/05\">");

                                        XElement hotelReservationsElement = new XElement("HotelReservations");

                                        // Action 1 limits the rows to reserve numbers queued for
                                        // this R_NO and drops cancelled lines.
                                        // fnGetReserveNoForReinst supplies the comma list used by
                                        // the IN clause.
                                        if (strActType == "1")
                                        {
                                            string strReserveNos = this.fnGetReserveNoForReinst(objFoMain.FoRno, LocCompId, objDb);
                                            strQry = "SELECT RESERVE_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) ARRIVAL_DT, CONVERT(VARCHAR,DEPARTURE_DT,111) DEPARTURE_DT ,GUEST_ID,GUEST1_TITLE_ID,C2_N1,C2_N2,TEL,EMAIL,ADD1,ADD2,PLACE,PIN_CD,COUNTRY_ID,ROOM_TY_ID,RATE_TY_ID,RESERVE_STATUS,ADULT,CHILD,RESERVE_ROOMS,CURRENCY_ID,TARIFF,MARK_SEGMNT_ID, BUSIN_SOURCE_ID,CONVERT(VARCHAR,RESERVE_DT,111) RESERVE_DT, RESERVE_TM,CONVERT(VARCHAR,UPDATE_DT,111) + ' ' + CONVERT(VARCHAR,UPDATE_DT,108) UPDATE_DT,RESERVE_BY, UPDATE_BY,SP_INSTRUCT,SP_MESSAGE,BLOCK_ROOM_NO,GUEST_PARTY_NM,ISNULL(DEPOSIT_AMT,0) AS DEPOSIT_AMT,CR_RESERVE_NO,GUEST_PARTY_NM,O_NM,GUEST_STATUS_ID FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND R_NO=" + objFoMain.FoRno + " AND RESERVE_NO IN(" + strReserveNos + ") AND RESERVE_STATUS !=9";
                                        }
                                        else if (strActType == "2" || strActType == "3")
                                        {
                                            // Actions 2 and 3 read one check-in line joined to its
                                            // reservation line. FO_CHECKIN columns are aliased to
                                            // the FO_RESERVE names so the later code reads both
                                            // shapes alike. RESERVE_ROOMS is fixed at 1, and CHILD
                                            // is check-in pax minus check-in adults.
                                            strQry = "SELECT A.RESERVE_NO,CONVERT(VARCHAR,A.ARRIVAL_DT,111) ARRIVAL_DT,CONVERT(VARCHAR,A.DEPARTURE_DT,111) DEPARTURE_DT,A.GUEST_ID,A. GUEST1_TITLE_ID,A.C2_N1,A.C2_N2,A.TEL,A.EMAIL,A.ADD1,A.ADD2,A.PLACE,A.PIN_CD,A.COUNTRY_ID,A.ROOM_TY_ID,A.RATE_TY_ID,B.RESERVE_STATUS,B.CHECK_IN_ADULT AS ADULT,(B.CHECK_IN_PAX - B.CHECK_IN_ADULT) AS CHILD,'1' AS RESERVE_ROOMS,A.CURRENCY_ID,A.TARIFF,A.MARK_SEGMENT_ID AS MARK_SEGMNT_ID, A.BUSIN_SOURCE_ID,CONVERT(VARCHAR,A.A_DT,111) RESERVE_DT,A.ARRIVAL_TM AS RESERVE_TM,CONVERT(VARCHAR,A.UPDATE_DT,111) + ' ' + CONVERT(VARCHAR,A.UPDATE_DT,108) UPDATE_DT,A.CHECKIN_BY AS RESERVE_BY, A.UPDATE_BY,B.SP_INSTRUCT,B.SP_MESSAGE, A.ROOM_NO AS BLOCK_ROOM_NO,A.PARTY_NM AS GUEST_PARTY_NM,ISNULL(B.DEPOSIT_AMT,0) AS DEPOSIT_AMT,B.CR_RESERVE_NO,A.PARTY_NM,A.O_NM,A.GUEST_STATUS_ID FROM FO_CHECKIN A  INNER JOIN FO_RESERVE B ON A.COMPANY_ID=B.COMPANY_ID AND A.R_NO=B.R_NO AND A.RESERVE_NO= B.RESERVE_NO WHERE A.COMPANY_ID='" + LocCompId + "' AND A.R_NO=" + objFoMain.FoRno + " AND A.RESERVE_NO =" + objFoMain.FoReserveNo;
                                        }
                                        else
                                        {
                                            // This default query covers actions 4 and 5, empty
                                            // actions and the past-data pass. It returns every
                                            // line of the R_NO, and PC adds a filter that drops
                                            // the cancelled lines.
                                            strQry = "SELECT RESERVE_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) ARRIVAL_DT, CONVERT(VARCHAR,DEPARTURE_DT,111) DEPARTURE_DT ,GUEST_ID,GUEST1_TITLE_ID,C2_N1,C2_N2,TEL,EMAIL,ADD1,ADD2,PLACE,PIN_CD,COUNTRY_ID,ROOM_TY_ID,RATE_TY_ID,RESERVE_STATUS,ADULT,CHILD,RESERVE_ROOMS,CURRENCY_ID,TARIFF,MARK_SEGMNT_ID, BUSIN_SOURCE_ID,CONVERT(VARCHAR,RESERVE_DT,111) RESERVE_DT, RESERVE_TM,CONVERT(VARCHAR,UPDATE_DT,111) + ' ' + CONVERT(VARCHAR,UPDATE_DT,108) UPDATE_DT,RESERVE_BY, UPDATE_BY,SP_INSTRUCT, SP_MESSAGE, BLOCK_ROOM_NO,GUEST_PARTY_NM,ISNULL(DEPOSIT_AMT,0) AS DEPOSIT_AMT,CR_RESERVE_NO, GUEST_PARTY_NM,O_NM,GUEST_STATUS_ID FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND R_NO=" + objFoMain.FoRno;
                                            if (strCancelType == "PC")
                                            {
                                                strQry += " AND RESERVE_STATUS !=9";
                                            }
                                        }

                                        dtfoMain2 = objDb.wsGetRows(strQry);
                                        string strCr_ResNo = "";
                                        string strG_N = "";
                                        string strO_Name = "";

                                        // Nothing below runs when the reservation query returns no
                                        // rows. In that case the request is sent with an empty
                                        // HotelReservations element.
                                        if (dtfoMain2.Rows.Count > 0)
                                        {
                                            dtStatusLog = new System.Data.DataTable();
                                            // For a first line that is not cancelled, the newest
                                            // '010' queue row for this R_NO, if any, decides the
                                            // status sent instead of FO_RESERVE. dtStatusLog was
                                            // reset just above, so a cancelled line always falls
                                            // through to the else branch.
                                            if (dtfoMain2.Rows[0]["RESERVE_STATUS"].ToString().Trim() != "9")
                                            {
                                                strQry = "SELECT G_N,R_S FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='010' AND G_N='" + objFoMain.FoRno + "' ORDER BY U_DT DESC";
                                                dtStatusLog = objDb.wsGetRows(strQry);
                                            }

                                            if (dtStatusLog.Rows.Count > 0)
                                            {
                                                // Maps the logged R_S: 1 gives Reserved, 2 or 3 give
                                                // Waitlisted, 5 gives In-house, 8 gives No-show and
                                                // 9 gives Cancelled. A PC cancel type forces 1,
                                                // because the cancelled lines were filtered out and
                                                // the remainder is still booked.
                                                string strLogStatus = dtStatusLog.Rows[0]["R_S"].ToString().Trim();
                                                if (strCancelType == "PC")
                                                    strLogStatus = "1";

                                                if (strLogStatus == "1")
                                                    strResStatus = "Reserved";
                                                else if (strLogStatus == "2" || strLogStatus == "3")
                                                    strResStatus = "Waitlisted";
                                                else if (strLogStatus == "5")
                                                    strResStatus = "In-house";
                                                else if (strLogStatus == "8")
                                                    strResStatus = "No-show";
                                                else if (strLogStatus == "9")
                                                    strResStatus = "Cancelled";

                                                // Clears the '06' queue rows for the logged G_N
                                                // before the post is attempted.
                                                this.fnDeleteLog(dtStatusLog.Rows[0]["G_N"].ToString().Trim(), LocCompId, objDb);
                                            }
                                            else
                                            {
                                                // Without a log row, the first line's RESERVE_STATUS
                                                // decides. Unlike the log mapping, 3 becomes
                                                // Tentative here.
                                                if (dtfoMain2.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "1" && dtStatusLog.Rows.Count == 0)
                                                {
                                                    strResStatus = "Reserved";
                                                }
                                                else if (dtfoMain2.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "2")
                                                {
                                                    strResStatus = "Waitlisted";
                                                }
                                                else if (dtfoMain2.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "3")
                                                {
                                                    strResStatus = "Tentative";
                                                }
                                                else if (dtfoMain2.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "5")
                                                {
                                                    // For a checked-in line, a registration number with
                                                    // a queued '04' row means Checked-Out, and that '04'
                                                    // row is deleted. Otherwise STATUS_IND 1 keeps
                                                    // In-house and 5 gives Checked-Out.
                                                    strResStatus = "In-house";
                                                    strRegNo = "";
                                                    strQry = "SELECT ISNULL(REG_NO,'') AS REG_NO  FROM FO_CHECKIN WHERE COMPANY_ID='" + LocCompId + "' AND R_NO=" + objFoMain.FoRno;
                                                    strRegNo = objDb.wsGetVal(strQry);
                                                    if (strRegNo != "")
                                                    {
                                                        strQry = "SELECT COUNT(*) FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='04' AND G_N=" + strRegNo;
                                                        string strChkOutCnt = objDb.wsGetVal(strQry);
                                                        if (strChkOutCnt != "")
                                                        {
                                                            if (Convert.ToInt32(strChkOutCnt) > 0)
                                                            {
                                                                strResStatus = "Checked-Out";
                                                                strQry = "DELETE FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='04' AND G_N=" + strRegNo;
                                                                objDb.wsExecuteQry(strQry);
                                                            }
                                                            else
                                                            {
                                                                strQry = "SELECT ISNULL(STATUS_IND,0) AS STATUS_IND FROM FO_CHECKIN WHERE COMPANY_ID='" + LocCompId + "' AND R_NO=" + objFoMain.FoRno;
                                                                int intStatusInd = Convert.ToInt16(objDb.wsGetVal(strQry));
                                                                if (intStatusInd == 1)
                                                                    strResStatus = "In-house";
                                                                else if (intStatusInd == 5)
                                                                    strResStatus = "Checked-Out";
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (dtfoMain2.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "8")
                                                {
                                                    strResStatus = "No-show";
                                                }
                                                else if (dtfoMain2.Rows[0]["RESERVE_STATUS"].ToString().Trim() == "9")
                                                {
                                                    strCancelInd = "Cancel";
                                                    strResStatus = "Cancelled";
                                                }
                                            }

                                            // The count of FO_RESERVE1 rows for this line decides
                                            // below which creation and modification times are
                                            // sent.
                                            strQry = "SELECT COUNT(*) FROM FO_RESERVE1 WHERE  COMPANY_ID='" + LocCompId + "' AND  R_NO =" + objFoMain.FoRno + "  AND RESERVE_NO=" + dtfoMain2.Rows[0]["RESERVE_NO"].ToString().Trim();
                                            int iAmendInd = Convert.ToInt32(objDb.wsGetVal(strQry));

                                            DateTime mupdateDt = Convert.ToDateTime(dtfoMain2.Rows[0]["UPDATE_DT"].ToString().Trim());
                                            // RESERVE_TM may hold a dot between hours and minutes.
                                            // Replacing it gives a parseable time, for example
                                            // 14.30 becomes 14:30, which is appended to the
                                            // yyyy/mm/dd RESERVE_DT.
                                            DateTime mRSD = Convert.ToDateTime(dtfoMain2.Rows[0]["RESERVE_DT"].ToString().Trim() + " " + dtfoMain2.Rows[0]["RESERVE_TM"].ToString().Trim().Replace('.', ':'));

                                            // With no FO_RESERVE1 rows and no '05' row with R_S 5
                                            // dated today, the modification time is set to the
                                            // creation time. In every other case, both times come
                                            // from the whole reservation: creation from its lowest
                                            // RESERVE_NO, and modification from its latest
                                            // UPDATE_DT.
                                            if (iAmendInd == 0)
                                            {
                                                // CONVERT style 111 gives today as yyyy/mm/dd text,
                                                // which is compared with U_DT.
                                                strQry = "SELECT COUNT(*) FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='05' AND G_N=" + objFoMain.FoRno + " AND R_S=5 AND U_DT = CONVERT(VARCHAR,GETDATE(),111)";
                                                int crsloginCnt = Convert.ToInt32(objDb.wsGetVal(strQry));
                                                if (crsloginCnt == 0)
                                                {
                                                    mupdateDt = mRSD;
                                                }
                                                else
                                                {
                                                    mRSD = this.fnGetCreateDtTime(objFoMain.FoRno, LocCompId, objDb);
                                                    mupdateDt = this.fnGetModifiedDtTime(objFoMain.FoRno, LocCompId, objDb);
                                                }
                                            }
                                            else
                                            {
                                                mRSD = this.fnGetCreateDtTime(objFoMain.FoRno, LocCompId, objDb);
                                                mupdateDt = this.fnGetModifiedDtTime(objFoMain.FoRno, LocCompId, objDb);
                                            }

                                            // CreatorID and LastModifierID come from the first
                                            // line. The zzz specifier adds the local UTC offset,
                                            // giving ISO 8601 times with milliseconds.
                                            XElement hotelResElement = new XElement("HotelReservation",
                                                                 new XAttribute("ResStatus", strResStatus),
                                                                 new XAttribute("CreatorID", dtfoMain2.Rows[0]["RESERVE_BY"].ToString().Trim()),
                                                                 new XAttribute("CreateDateTime", mRSD.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz")),
                                                                 new XAttribute("LastModifierID", dtfoMain2.Rows[0]["UPDATE_BY"].ToString().Trim()),
                                                                 new XAttribute("LastModifyDateTime", mupdateDt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz")));

                                            XElement uidElement = new XElement("UniqueID", new XAttribute("ID", objFoMain.FoRno.ToString().Trim()));
                                            XElement posElement = new XElement("POS");
                                            XElement sourceElement = new XElement("Source");
                                            XElement bcElement = new XElement("BookingChannel", new XAttribute("Type", "7"), new XAttribute("Primary", "true"));
                                            XElement compElement = null;

                                            // CompanyName gets a Code, the party's short name from
                                            // MST_PARTY, when the first line has a party name.
                                            // Otherwise an empty CompanyName element is used.
                                            if (dtfoMain2.Rows[0]["GUEST_PARTY_NM"].ToString().Trim() != "")
                                                compElement = new XElement("CompanyName",
                                                                 new XAttribute("Code", this.fnGetCompanyShortNm(dtfoMain2.Rows[0]["GUEST_PARTY_NM"].ToString().Trim(), LocCompId, objDb)),
                                                                 dtfoMain2.Rows[0]["GUEST_PARTY_NM"].ToString().Trim());
                                            else
                                                compElement = new XElement("CompanyName");

                                            // The requester id always goes into POS.
                                            XElement rqstElement = new XElement("Source");
                                            XElement requestorElement = new XElement("RequestorID", new XAttribute("ID", strRequesterId));
                                            rqstElement.Add(requestorElement);
                                            bcElement.Add(compElement);
                                            sourceElement.Add(bcElement);
                                            posElement.Add(rqstElement);

                                            // The BookingChannel source holding the company name
                                            // is added to POS only when CR_RESERVE_NO is set. The
                                            // same condition enables the HotelReservationIDs block
                                            // added to ResGlobalInfo, with the party name and O_NM
                                            // saved for it.
                                            if (dtfoMain2.Rows[0]["CR_RESERVE_NO"].ToString().Trim() != "")
                                            {
                                                posElement.Add(sourceElement);
                                                strCr_ResNo = "Y";
                                                strG_N = dtfoMain2.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                                                strO_Name = dtfoMain2.Rows[0]["O_NM"].ToString().Trim();
                                            }

                                            hotelResElement.Add(posElement);
                                            hotelResElement.Add(uidElement);

                                            // dbldepamt and dbltotamt add up over every line of
                                            // the reservation. dblRoomAmt holds a single room's
                                            // total and is reset after each RoomStay. intRph
                                            // numbers guest references continuously across lines.
                                            XElement roomStayesElement = new XElement("RoomStays");
                                            DateTime chkArrDate = new DateTime();
                                            DateTime chkDepDate = new DateTime();
                                            int days = 0;
                                            string strspl_msg = "";
                                            string strspl_rtt = "";
                                            double dbldepamt = 0;
                                            string strdbldepamt = "";
                                            XElement roomStayElement = new XElement("RoomStay");
                                            XElement resGuestsElement = new XElement("ResGuests");
                                            decimal dbltotamt = 0;
                                            string strGuestStatusId = "";
                                            int intRph = 1;
                                            string strChkInRms = "";
                                            string strChkInAdult = "";
                                            string strChkInChild = "";
                                            XElement resGuestRPHsElement = null;

                                            // Each line returned for the reservation becomes one
                                            // RoomStay per room.
                                            for (int rcnt = 0; rcnt < dtfoMain2.Rows.Count; rcnt++)
                                            {
                                                strFlDate = "";
                                                strTDt = "";
                                                strspl_rtt = "";

                                                // A database null comes back as DBNull, whose string
                                                // form is empty. An empty message or instruction
                                                // adds no element further down.
                                                if (dtfoMain2.Rows[rcnt]["SP_MESSAGE"] != null)
                                                    strspl_msg = dtfoMain2.Rows[rcnt]["SP_MESSAGE"].ToString().Trim();

                                                if (dtfoMain2.Rows[rcnt]["SP_INSTRUCT"] != null)
                                                    strspl_rtt = dtfoMain2.Rows[rcnt]["SP_INSTRUCT"].ToString().Trim();

                                                // Deposits add up across lines and are formatted
                                                // with two decimals. For example, lines of 50 and
                                                // 25.5 give 75.50. ISNULL in the queries turns
                                                // missing deposits into 0.
                                                if (dtfoMain2.Rows[rcnt]["DEPOSIT_AMT"] != null)
                                                    dbldepamt = dbldepamt + Convert.ToDouble(dtfoMain2.Rows[rcnt]["DEPOSIT_AMT"].ToString().Trim());

                                                strdbldepamt = dbldepamt.ToString("0.00");
                                                if (dtfoMain2.Rows[rcnt]["RESERVE_STATUS"].ToString().Trim() == "5")
                                                {
                                                    // For a checked-in line, rooms and adults are the
                                                    // reserved counts plus the checked-in counts, and
                                                    // children are check-in pax minus check-in adults.
                                                    // For example, 1 reserved room and 1 checked-in room
                                                    // with 2 and 2 adults give 2 rooms and 4 adults.
                                                    strQry = @"SELECT  (RESERVE_ROOMS + CHECK_IN_RMS) AS RMS,(ADULT +  CHECK_IN_ADULT) ADULT, (CHECK_IN_PAX-CHECK_IN_ADULT) CHILD FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND RESERVE_NO=" + dtfoMain2.Rows[rcnt]["RESERVE_NO"].ToString().Trim() + " AND R_NO=" + objFoMain.FoRno;
                                                    DataTable dt = objDb.wsGetRows(strQry);
                                                    strChkInRms = dt.Rows[0]["RMS"].ToString().Trim();
                                                    strChkInAdult = dt.Rows[0]["ADULT"].ToString().Trim();
                                                    strChkInChild = dt.Rows[0]["CHILD"].ToString().Trim();
                                                }

                                                // strCurrency is the ISO_CD3 code sent on every
                                                // amount for this line. fnSqlStr doubles any quote
                                                // in the id before it goes into the query.
                                                strQry = "SELECT ISO_CD3 FROM MST_CURRENCY WHERE CURRENCY_ID='" + fnSqlStr(dtfoMain2.Rows[rcnt]["CURRENCY_ID"].ToString().Trim()) + "'";
                                                strCurrency = objDb.wsGetVal(strQry);

                                                // Market segment and business source names come from
                                                // FO_GUEST_INFORM types M and B. A line with an
                                                // empty id keeps the name found for an earlier line.
                                                if (dtfoMain2.Rows[rcnt]["MARK_SEGMNT_ID"].ToString().Trim() != "")
                                                {
                                                    strQry = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + LocCompId + "' AND GUEST_INFORM_TY_ID='M' AND GUEST_INFORM_ID='" + fnSqlStr(dtfoMain2.Rows[rcnt]["MARK_SEGMNT_ID"].ToString().Trim()) + "'";
                                                    strMarketCode = objDb.wsGetVal(strQry);
                                                }

                                                if (dtfoMain2.Rows[rcnt]["BUSIN_SOURCE_ID"].ToString().Trim() != "")
                                                {
                                                    strQry = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + LocCompId + "' AND GUEST_INFORM_TY_ID='B' AND GUEST_INFORM_ID='" + fnSqlStr(dtfoMain2.Rows[rcnt]["BUSIN_SOURCE_ID"].ToString().Trim()) + "'";
                                                    strBusinessSource = objDb.wsGetVal(strQry);
                                                }

                                                if (dtfoMain2.Rows[rcnt]["RESERVE_STATUS"].ToString().Trim() == "5")
                                                {
                                                    strAdult = strChkInAdult;
                                                    strChild = strChkInChild;
                                                }
                                                else
                                                {
                                                    // For lines that are not checked in, a non-empty
                                                    // ADULT or CHILD value replaces the running count,
                                                    // and an empty one keeps the previous value.
                                                    if (dtfoMain2.Rows[rcnt]["ADULT"].ToString().Trim() != "")
                                                    {
                                                        strAdult = dtfoMain2.Rows[rcnt]["ADULT"].ToString().Trim();
                                                    }
                                                    if (dtfoMain2.Rows[rcnt]["CHILD"].ToString().Trim() != "")
                                                    {
                                                        strChild = dtfoMain2.Rows[rcnt]["CHILD"].ToString().Trim();
                                                    }
                                                }
                                                strRoomType = dtfoMain2.Rows[rcnt]["ROOM_TY_ID"].ToString().Trim();
                                                // A room count of 0 is treated as 1, so every line
                                                // yields at least one RoomStay. Checked-in lines
                                                // then take the combined count from the query above.
                                                int intrms = Convert.ToInt32(dtfoMain2.Rows[rcnt]["RESERVE_ROOMS"].ToString().Trim());
                                                if (intrms == 0)
                                                    intrms = 1;

                                                if (dtfoMain2.Rows[rcnt]["RESERVE_STATUS"].ToString().Trim() == "5")
                                                {
                                                    intrms = Convert.ToInt16(strChkInRms);
                                                }
                                                // A fresh ResGuestRPHs element is made for each
                                                // line. It is filled and attached only on that
                                                // line's first room.
                                                resGuestRPHsElement = new XElement("ResGuestRPHs");

                                                // Each room becomes its own RoomStay with
                                                // NumberOfUnits 1. For example, 3 reserved rooms
                                                // give 3 RoomStays, each carrying the same rates and
                                                // the same room total.
                                                for (int intr = 0; intr < intrms; intr++)
                                                {
                                                    roomStayElement = new XElement("RoomStay");

                                                    XAttribute atrsob = null;
                                                    XAttribute atrmc = null;
                                                    if (strBusinessSource != "")
                                                    {
                                                        atrsob = new XAttribute("SourceOfBusiness", strBusinessSource);
                                                        roomStayElement.Add(atrsob);
                                                    }
                                                    if (strMarketCode != "")
                                                    {
                                                        atrmc = new XAttribute("MarketCode", strMarketCode);
                                                        roomStayElement.Add(atrmc);
                                                    }

                                                    XElement roomrateElement = new XElement("RoomRates");
                                                    XAttribute ratePlanAtr = null;
                                                    string inclTaxStatus = "";

                                                    // Dates arrive as yyyy/MM/dd text from CONVERT style
                                                    // 111. Replacing the slashes with dashes gives the
                                                    // yyyy-MM-dd form the message uses.
                                                    XElement rateElement = new XElement("RoomRate",
                                                                                        new XAttribute("EffectiveDate", dtfoMain2.Rows[rcnt]["ARRIVAL_DT"].ToString().Replace("/", "-")),
                                                                                        new XAttribute("ExpireDate", dtfoMain2.Rows[rcnt]["DEPARTURE_DT"].ToString().Replace("/", "-")),
                                                                                        new XAttribute("RoomTypeCode", dtfoMain2.Rows[rcnt]["ROOM_TY_ID"].ToString().Trim()),
                                                                                        new XAttribute("RatePlanCode", dtfoMain2.Rows[rcnt]["RATE_TY_ID"].ToString().Trim()),
                                                                                        new XAttribute("NumberOfUnits", "1"));

                                                    // The block room number goes only on a line's first
                                                    // room. Other checked-in rooms take their room
                                                    // number from FO_CHECKIN by RESERVE_NO, and any
                                                    // remaining case sends no RoomID.
                                                    if (dtfoMain2.Rows[rcnt]["BLOCK_ROOM_NO"].ToString().Trim() != "" && intr == 0)
                                                    {
                                                        ratePlanAtr = new XAttribute("RoomID", dtfoMain2.Rows[rcnt]["BLOCK_ROOM_NO"].ToString().Trim());
                                                        rateElement.Add(ratePlanAtr);
                                                    }
                                                    else
                                                    {
                                                        string strblkRm = "";
                                                        if (dtfoMain2.Rows[rcnt]["RESERVE_STATUS"].ToString().Trim() == "5")
                                                        {
                                                            strQry = "SELECT ISNULL(ROOM_NO,'') as ROOM_NO FROM FO_CHECKIN WHERE COMPANY_ID='" + LocCompId + "' AND RESERVE_NO='" + dtfoMain2.Rows[rcnt]["RESERVE_NO"] + "' ";
                                                            strblkRm = objDb.wsGetVal(strQry);
                                                            if (strblkRm != "")
                                                            {
                                                                ratePlanAtr = new XAttribute("RoomID", strblkRm.ToString().Trim());
                                                                rateElement.Add(ratePlanAtr);
                                                            }
                                                        }
                                                    }

                                                    XElement ratesElement = new XElement("Rates");
                                                    // AAFO0M0018 holds rows per day, keyed by this
                                                    // line's RESERVE_NO in its R_NO column. When such
                                                    // rows exist, each one becomes a one-day Rate with
                                                    // its own amount. D_DT is T_DT plus one day,
                                                    // computed in SQL.
                                                    strQry = "SELECT COUNT(*) FROM AAFO0M0018 WHERE COMPANY_ID='" + LocCompId + "' AND R_NO=" + dtfoMain2.Rows[rcnt]["RESERVE_NO"].ToString().Trim();
                                                    int rmCnt = Convert.ToInt32(objDb.wsGetVal(strQry));
                                                    if (rmCnt > 0)
                                                    {
                                                        strQry = "SELECT CONVERT(VARCHAR,T_DT,111) T_DT,CONVERT(VARCHAR,DATEADD(DAY,1,T_DT),111) AS D_DT,T_PX,ISNULL(T_TR,0) AS T_TR FROM AAFO0M0018 WHERE COMPANY_ID='" + LocCompId + "' AND R_NO=" + dtfoMain2.Rows[rcnt]["RESERVE_NO"].ToString().Trim();
                                                        System.Data.DataTable dtRmTariff = objDb.wsGetRows(strQry);

                                                        for (int rmInc = 0; rmInc < dtRmTariff.Rows.Count; rmInc++)
                                                        {
                                                            XElement rateVlu = null;
                                                            XElement amtVlu = null;

                                                            // The tax flag is checked for every night.
                                                            // fnIsInclTax returns a count. 0 means no tariff row
                                                            // with A5_ID 1 covers the date, so the amount is
                                                            // sent as AmountBeforeTax. Any other result sends
                                                            // AmountAfterTax.
                                                            inclTaxStatus = this.fnIsInclTax(dtRmTariff.Rows[rmInc]["T_DT"].ToString().Replace("/", "-"), dtfoMain2.Rows[rcnt]["ROOM_TY_ID"].ToString().Trim(), dtfoMain2.Rows[rcnt]["RATE_TY_ID"].ToString().Trim(), dtfoMain2.Rows[rcnt]["CURRENCY_ID"].ToString().Trim(), LocCompId, objDb);
                                                            if (inclTaxStatus == "0")
                                                            {
                                                                rateVlu = new XElement("Rate",
                                                                                                        new XAttribute("UnitMultiplier", "1"),
                                                                                                        new XAttribute("EffectiveDate", dtRmTariff.Rows[rmInc]["T_DT"].ToString().Replace("/", "-")),
                                                                                                        new XAttribute("ExpireDate", dtRmTariff.Rows[rmInc]["D_DT"].ToString().Replace("/", "-")),
                                                                                                            new XElement("Base",
                                                                                                                    new XAttribute("CurrencyCode", strCurrency),
                                                                                                                    new XAttribute("AmountBeforeTax", Convert.ToDecimal(dtRmTariff.Rows[rmInc]["T_TR"]).ToString("0.00"))));
                                                                amtVlu = new XElement("Total",
                                                                                                        new XAttribute("CurrencyCode", strCurrency),
                                                                                                        new XAttribute("AmountBeforeTax", Convert.ToDecimal(dtRmTariff.Rows[rmInc]["T_TR"]).ToString("0.00")));
                                                            }
                                                            else
                                                            {
                                                                rateVlu = new XElement("Rate",
                                                                                                        new XAttribute("UnitMultiplier", "1"),
                                                                                                        new XAttribute("EffectiveDate", dtRmTariff.Rows[rmInc]["T_DT"].ToString().Replace("/", "-")),
                                                                                                        new XAttribute("ExpireDate", dtRmTariff.Rows[rmInc]["D_DT"].ToString().Replace("/", "-")),
                                                                                                            new XElement("Base",
                                                                                                                    new XAttribute("CurrencyCode", strCurrency),
                                                                                                                    new XAttribute("AmountAfterTax", Convert.ToDecimal(dtRmTariff.Rows[rmInc]["T_TR"]).ToString("0.00"))));
                                                                amtVlu = new XElement("Total",
                                                                                                        new XAttribute("CurrencyCode", strCurrency),
                                                                                                        new XAttribute("AmountAfterTax", Convert.ToDecimal(dtRmTariff.Rows[rmInc]["T_TR"]).ToString("0.00")));
                                                            }
                                                            rateVlu.Add(amtVlu);
                                                            ratesElement.Add(rateVlu);
                                                            // Each day's T_TR is added to the room total. That
                                                            // total is later written in the RoomStay's Total and
                                                            // added to dbltotamt.
                                                            dblRoomAmt = dblRoomAmt + Convert.ToDecimal(dtRmTariff.Rows[rmInc]["T_TR"]);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Without rows per day, the line's TARIFF is
                                                        // repeated once per night from arrival to departure,
                                                        // and a same-day stay counts as one night. For
                                                        // example, 3 nights at 100 give three Rate elements
                                                        // and a room total of 300.00.
                                                        chkArrDate = Convert.ToDateTime(dtfoMain2.Rows[rcnt]["ARRIVAL_DT"].ToString().Replace("/", "-"));
                                                        chkDepDate = Convert.ToDateTime(dtfoMain2.Rows[rcnt]["DEPARTURE_DT"].ToString().Replace("/", "-"));
                                                        TimeSpan tst = chkDepDate.Subtract(chkArrDate);
                                                        days = tst.Days;
                                                        if (days == 0)
                                                            days = 1;

                                                        for (int icnt = 0; icnt < days; icnt++)
                                                        {
                                                            XElement rateVlu = null;
                                                            XElement amtVlu = null;
                                                            // Each Rate spans exactly one day from the running
                                                            // date. chkArrDate advances by one day at the end of
                                                            // each iteration.
                                                            string strFrDate = chkArrDate.ToString("yyyy-MM-dd");
                                                            DateTime dumDpd = chkArrDate.AddDays(1);
                                                            string strToDate = dumDpd.ToString("yyyy-MM-dd");

                                                            inclTaxStatus = this.fnIsInclTax(strFrDate, dtfoMain2.Rows[rcnt]["ROOM_TY_ID"].ToString().Trim(), dtfoMain2.Rows[rcnt]["RATE_TY_ID"].ToString().Trim(), dtfoMain2.Rows[rcnt]["CURRENCY_ID"].ToString().Trim(), LocCompId, objDb);
                                                            if (inclTaxStatus == "0")
                                                            {
                                                                rateVlu = new XElement("Rate",
                                                                                                            new XAttribute("UnitMultiplier", "1"),
                                                                                                            new XAttribute("EffectiveDate", strFrDate),
                                                                                                            new XAttribute("ExpireDate", strToDate),
                                                                                                              new XElement("Base",
                                                                                                                      new XAttribute("CurrencyCode", strCurrency),
                                                                                                                      new XAttribute("AmountBeforeTax", Convert.ToDecimal(dtfoMain2.Rows[rcnt]["TARIFF"]).ToString("0.00"))));
                                                                amtVlu = new XElement("Total",
                                                                                            new XAttribute("CurrencyCode", strCurrency),
                                                                                            new XAttribute("AmountBeforeTax", Convert.ToDecimal(dtfoMain2.Rows[rcnt]["TARIFF"]).ToString("0.00")));
                                                            }
                                                            else
                                                            {
                                                                rateVlu = new XElement("Rate",
                                                                                                            new XAttribute("UnitMultiplier", "1"),
                                                                                                            new XAttribute("EffectiveDate", strFrDate),
                                                                                                            new XAttribute("ExpireDate", strToDate),
                                                                                                              new XElement("Base",
                                                                                                                      new XAttribute("CurrencyCode", strCurrency),
                                                                                                                      new XAttribute("AmountAfterTax", Convert.ToDecimal(dtfoMain2.Rows[rcnt]["TARIFF"]).ToString("0.00"))));
                                                                amtVlu = new XElement("Total",
                                                                                            new XAttribute("CurrencyCode", strCurrency),
                                                                                            new XAttribute("AmountAfterTax", Convert.ToDecimal(dtfoMain2.Rows[rcnt]["TARIFF"]).ToString("0.00")));
                                                            }
                                                            rateVlu.Add(amtVlu);
                                                            ratesElement.Add(rateVlu);
                                                            dblRoomAmt = dblRoomAmt + Convert.ToDecimal(dtfoMain2.Rows[rcnt]["TARIFF"]);
                                                            chkArrDate = chkArrDate.AddDays(1);
                                                        }
                                                    }

                                                    XElement gsElement1 = null;
                                                    XAttribute xacnt = null;
                                                    XAttribute agq = null;
                                                    // Adults are always sent under AgeQualifyingCode 10.
                                                    // Children are added under code 8 only when their
                                                    // count is above zero. Convert.ToInt32 throws if
                                                    // strChild is not numeric.
                                                    XElement guestCountsLabel = new XElement("GuestCounts",
                                                                                    new XElement("GuestCount",
                                                                                        new XAttribute("Count", strAdult),
                                                                                        new XAttribute("AgeQualifyingCode", "10")));

                                                    if (Convert.ToInt32(strChild) > 0)
                                                    {
                                                        gsElement1 = new XElement("GuestCount");
                                                        xacnt = new XAttribute("Count", strChild);
                                                        agq = new XAttribute("AgeQualifyingCode", "8");
                                                        gsElement1.Add(xacnt);
                                                        gsElement1.Add(agq);
                                                        guestCountsLabel.Add(gsElement1);
                                                    }

                                                    // strFlDate and strTDt also live outside the room
                                                    // loop. They feed the ResGlobalInfo TimeSpan, so
                                                    // that span is the stay of the last line processed.
                                                    strFlDate = dtfoMain2.Rows[rcnt]["ARRIVAL_DT"].ToString().Replace("/", "-");
                                                    strTDt = dtfoMain2.Rows[rcnt]["DEPARTURE_DT"].ToString().Replace("/", "-");
                                                    XElement tsElement = new XElement("TimeSpan",
                                                                               new XAttribute("End", strTDt),
                                                                               new XAttribute("Start", strFlDate));

                                                    XElement amElement = null;
                                                    // The room Total uses the tax flag for the arrival
                                                    // date only. It is added to dbltotamt and then
                                                    // reset. For example, two rooms at 300.00 give
                                                    // 600.00 in ResGlobalInfo.
                                                    inclTaxStatus = this.fnIsInclTax(strFlDate, dtfoMain2.Rows[rcnt]["ROOM_TY_ID"].ToString().Trim(), dtfoMain2.Rows[rcnt]["RATE_TY_ID"].ToString().Trim(), dtfoMain2.Rows[rcnt]["CURRENCY_ID"].ToString().Trim(), LocCompId, objDb);
                                                    if (inclTaxStatus == "0")
                                                    {
                                                        amElement = new XElement("Total", new XAttribute("CurrencyCode", strCurrency), new XAttribute("AmountBeforeTax", dblRoomAmt.ToString("0.00")));
                                                    }
                                                    else
                                                    {
                                                        amElement = new XElement("Total", new XAttribute("CurrencyCode", strCurrency), new XAttribute("AmountAfterTax", dblRoomAmt.ToString("0.00")));
                                                    }
                                                    dbltotamt = dbltotamt + dblRoomAmt;
                                                    dblRoomAmt = 0;

                                                    XElement guElement = null;
                                                    XElement guElementChild = null;
                                                    XElement guElementChild1 = null;
                                                    XElement spElement = null;

                                                    // On the first room, one RPH is added per
                                                    // FO_RESERVE_DET guest of the line, numbered on from
                                                    // earlier lines. For example, a line with 2 guests
                                                    // gives RPH 1 and 2, and a following line with 3
                                                    // guests gives RPH 3, 4 and 5.
                                                    if (intr == 0)
                                                    {
                                                        strQry = "SELECT COUNT(*) FROM FO_RESERVE_DET WHERE COMPANY_ID='" + LocCompId + "' AND RESERVE_NO=" + dtfoMain2.Rows[rcnt]["RESERVE_NO"].ToString().Trim();
                                                        int fodetGstCnt = Convert.ToInt32(objDb.wsGetVal(strQry));
                                                        for (int etinc = 0; etinc < fodetGstCnt; etinc++)
                                                        {
                                                            XElement resGstRph = new XElement("ResGuestRPH", new XAttribute("RPH", intRph));
                                                            resGuestRPHsElement.Add(resGstRph);
                                                            intRph++;
                                                        }
                                                    }

                                                    // Instructions become a Comments block, and messages
                                                    // become a SpecialRequests block, each holding a
                                                    // single Text element.
                                                    if (strspl_rtt != "")
                                                    {
                                                        spElement = new XElement("Comments");
                                                        XElement spElementChild = new XElement("Comment");
                                                        XElement spElementChild1 = new XElement("Text", strspl_rtt);
                                                        spElementChild.Add(spElementChild1);
                                                        spElement.Add(spElementChild);
                                                    }
                                                    if (strspl_msg != "")
                                                    {
                                                        guElement = new XElement("SpecialRequests");
                                                        guElementChild = new XElement("SpecialRequest");
                                                        guElementChild1 = new XElement("Text", strspl_msg);
                                                        guElementChild.Add(guElementChild1);
                                                        guElement.Add(guElementChild);
                                                    }

                                                    // RoomStay children are appended in this order:
                                                    // RoomRates, GuestCounts, TimeSpan, Total, then the
                                                    // guest references. The same order appears in the
                                                    // output.
                                                    rateElement.Add(ratesElement);
                                                    roomrateElement.Add(rateElement);
                                                    roomStayElement.Add(roomrateElement);
                                                    roomStayElement.Add(guestCountsLabel);
                                                    roomStayElement.Add(tsElement);
                                                    roomStayElement.Add(amElement);
                                                    if (intr == 0)
                                                    {
                                                        roomStayElement.Add(resGuestRPHsElement);
                                                    }

                                                    // Clearing the instruction and message after first
                                                    // use attaches them to the first room only, so later
                                                    // rooms of the line get neither.
                                                    if (strspl_rtt != "")
                                                    {
                                                        roomStayElement.Add(spElement);
                                                        strspl_rtt = "";
                                                    }
                                                    if (strspl_msg != "")
                                                    {
                                                        roomStayElement.Add(guElement);
                                                        strspl_msg = "";
                                                    }
                                                    roomStayesElement.Add(roomStayElement);
                                                }
                                            }

                                            XElement emailElement = null;
                                            // Guest profiles are gathered for every RESERVE_NO of
                                            // the reservation. This includes lines that the
                                            // reservation query filtered out.
                                            strQry = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + LocCompId + "' AND R_NO=" + objFoMain.FoRno;
                                            System.Data.DataTable dtResNoList = objDb.wsGetRows(strQry);

                                            XElement persElement = null;
                                            XElement profElement = null;
                                            XElement profInfoElement = null;
                                            XElement uniqueIdElement = null;
                                            XElement profEleChild = null;
                                            XElement customerElement = null;
                                            XElement prsElement = null;
                                            XElement firstNameElement = null;
                                            XElement GiveNameElement = null;
                                            XElement surNameElement = null;
                                            XElement addrPhnElement = null;
                                            int intGuestRph = 1;
                                            // Every guest takes the first line's GUEST_STATUS_ID
                                            // for its CustomerType.
                                            strGuestStatusId = dtfoMain2.Rows[0]["GUEST_STATUS_ID"].ToString().Trim();

                                            for (int rIcnt = 0; rIcnt < dtResNoList.Rows.Count; rIcnt++)
                                            {
                                                strRegNo = "";
                                                // For an In-house or Checked-Out status, guests come
                                                // from FO_CHECKIN_DET by registration number.
                                                // Otherwise they come from FO_RESERVE_DET by the
                                                // current reserve number. Both queries keep only
                                                // FO_GUEST rows under strGDSCode and are ordered by
                                                // GUEST_SNO.
                                                if (strResStatus == "In-house" || strResStatus == "Checked-Out")
                                                    strRegNo = objDb.wsGetVal("SELECT ISNULL(REG_NO,'') AS REG_NO  FROM FO_CHECKIN WHERE COMPANY_ID='" + LocCompId + "' AND R_NO=" + objFoMain.FoRno);
                                                if (!string.IsNullOrEmpty(strRegNo))
                                                {
                                                    strQry = "SELECT A.GUEST_TITLE_ID,A.C2_N1,A.C2_N2,A.GUEST_ID as G_ID,B.ADD1,B.ADD2,B.ADD3,B.PLACE,B.PIN_CD,B.COUNTRY_ID,B.RES_TEL,B.EMAIL,CONVERT(VARCHAR,B.DOB,111) DOB,B.MOBILE, ISNULL(B.AAA_IND,0) AS MARKEMAIL, ISNULL(B.BB_IND,0) AS MARKRESRCH,ISNULL(B.CC_IND,0) AS THIRDPARTY FROM FO_CHECKIN_DET A LEFT OUTER JOIN FO_GUEST B ON A.GUEST_ID=B.GUEST_ID WHERE A.COMPANY_ID='" + LocCompId + "' AND A.REG_NO=" + strRegNo + " AND B.COMPANY_ID='" + strGDSCode + "' ORDER BY A.GUEST_SNO ASC";
                                                }
                                                else
                                                {
                                                    strQry = "SELECT A.GUEST_TITLE_ID,A.C2_N1,A.C2_N2,A.G_ID,B.ADD1,B.ADD2,B.ADD3,B.PLACE,B.PIN_CD,B.COUNTRY_ID,B.RES_TEL,B.EMAIL,CONVERT(VARCHAR,B.DOB,111) DOB,B.MOBILE, ISNULL(B.AAA_IND,0) AS MARKEMAIL, ISNULL(B.BB_IND,0) AS MARKRESRCH,ISNULL(B.CC_IND,0) AS THIRDPARTY FROM FO_RESERVE_DET A LEFT OUTER JOIN FO_GUEST B ON A.G_ID=B.GUEST_ID WHERE A.COMPANY_ID='" + LocCompId + "' AND A.RESERVE_NO=" + dtResNoList.Rows[rIcnt]["RESERVE_NO"].ToString().Trim() + " AND B.COMPANY_ID='" + strGDSCode + "' ORDER BY A.GUEST_SNO ASC";
                                                }
                                                System.Data.DataTable dtguest = objDb.wsGetRows(strQry);
                                                resGuestRPHsElement = new XElement("ResGuestRPHs");

                                                for (int rIcnt1 = 0; rIcnt1 < dtguest.Rows.Count; rIcnt1++)
                                                {
                                                    addrPhnElement = null;
                                                    emailElement = null;
                                                    string AddressState = "";
                                                    string strAdd1 = dtguest.Rows[rIcnt1]["ADD1"].ToString().Trim();
                                                    string strAdd2 = dtguest.Rows[rIcnt1]["ADD2"].ToString().Trim();
                                                    string strAdd3 = dtguest.Rows[rIcnt1]["ADD3"].ToString().Trim();
                                                    string strPlace = dtguest.Rows[rIcnt1]["PLACE"].ToString().Trim();
                                                    string strPin = dtguest.Rows[rIcnt1]["PIN_CD"].ToString().Trim();
                                                    string strCountryId = dtguest.Rows[rIcnt1]["COUNTRY_ID"].ToString().Trim();
                                                    strTel = dtguest.Rows[rIcnt1]["RES_TEL"].ToString().Trim();
                                                    string strDob = dtguest.Rows[rIcnt1]["DOB"].ToString().Trim();

                                                    // The three guest flags arrive as integers because
                                                    // ISNULL turns missing values into 0.
                                                    int intMarkEmail = Convert.ToInt32(dtguest.Rows[rIcnt1]["MARKEMAIL"].ToString().Trim());
                                                    int intMarkResrch = Convert.ToInt32(dtguest.Rows[rIcnt1]["MARKRESRCH"].ToString().Trim());
                                                    int intthirdpary = Convert.ToInt32(dtguest.Rows[rIcnt1]["THIRDPARTY"].ToString().Trim());
                                                    if (strDob != "")
                                                        strDob = strDob.Replace("/", "-");

                                                    bool isshPartAllMktInd = false;
                                                    bool isshPartAllOptInd = false;

                                                    // The two share flags are always opposites. Any flag
                                                    // above 0 sets ShareAllOptOutInd true and
                                                    // ShareAllMarketInd false, and all zeros reverse
                                                    // them.
                                                    if (intMarkEmail > 0 || intMarkResrch > 0 || intthirdpary > 0)
                                                    {
                                                        isshPartAllOptInd = true;
                                                        isshPartAllMktInd = false;
                                                    }
                                                    else
                                                    {
                                                        isshPartAllOptInd = false;
                                                        isshPartAllMktInd = true;
                                                    }

                                                    XElement addrLbl = new XElement("Address");

                                                    // intGuestRph counts across every reserve number, so
                                                    // only the first guest of the whole reservation is
                                                    // marked primary.
                                                    if (intGuestRph == 1)
                                                    {
                                                        persElement = new XElement("ResGuest", new XAttribute("PrimaryIndicator", "true"),
                                                        new XAttribute("ResGuestRPH", intGuestRph.ToString()));
                                                    }
                                                    else
                                                    {
                                                        persElement = new XElement("ResGuest", new XAttribute("PrimaryIndicator", "false"),
                                                        new XAttribute("ResGuestRPH", intGuestRph.ToString()));
                                                    }

                                                    profElement = new XElement("Profiles");

                                                    profInfoElement = new XElement("ProfileInfo");
                                                    // The profile UniqueID carries the guest id,
                                                    // returned as G_ID by both queries, under the
                                                    // PROPERTY context.
                                                    uniqueIdElement = new XElement("UniqueID", new XAttribute("ID_Context", "PROPERTY"),
                                                        new XAttribute("ID", dtguest.Rows[rIcnt1]["G_ID"].ToString().Trim()), new XAttribute("Type", "1"));
                                                    profEleChild = new XElement("Profile", new XAttribute("ProfileType", "1"),
                                                        new XAttribute("ShareAllMarketInd", isshPartAllMktInd.ToString().ToLower()),
                                                        new XAttribute("ShareAllOptOutInd", isshPartAllOptInd.ToString().ToLower()));
                                                    customerElement = new XElement("Customer");

                                                    // BirthDate is sent only when DOB is set. Its
                                                    // slashes are already replaced, giving yyyy-MM-dd.
                                                    if (strDob != "")
                                                        customerElement.Add(new XAttribute("BirthDate", strDob));

                                                    if (strGuestStatusId != "")
                                                        customerElement.Add(new XAttribute("CustomerType", this.fnGetGuestType(strGuestStatusId, LocCompId, objDb)));

                                                    prsElement = new XElement("PersonName", new XAttribute("Language", "en"),
                                                        new XAttribute("NameType", "2"));

                                                    // NamePrefix is always added, filled with the title
                                                    // name from type T. GivenName is added only when
                                                    // C2_N1 is not empty.
                                                    firstNameElement = new XElement("NamePrefix", this.fnGetGuestTitNm(dtguest.Rows[rIcnt1]["GUEST_TITLE_ID"].ToString().Trim(), LocCompId, objDb));
                                                    GiveNameElement = new XElement("GivenName", dtguest.Rows[rIcnt1]["C2_N1"].ToString().Trim());
                                                    surNameElement = new XElement("Surname", dtguest.Rows[rIcnt1]["C2_N2"].ToString().Trim());
                                                    if (dtguest.Rows[rIcnt1]["EMAIL"].ToString().Trim() != "")
                                                        emailElement = new XElement("Email", dtguest.Rows[rIcnt1]["EMAIL"].ToString().Trim());

                                                    XElement addrePELine1 = null;
                                                    XElement addrePELine2 = null;
                                                    XElement addrePELine3 = null;
                                                    XElement addrCntElement = null;
                                                    XElement addrPostElement = null;
                                                    XElement addrStateElement = null;
                                                    XElement addrCntryElement = null;

                                                    // When the home phone is empty, the mobile number is
                                                    // used. strTel is reloaded for each guest, so this
                                                    // fallback applies per guest.
                                                    if (strTel == "")
                                                    {
                                                        strTel = dtguest.Rows[rIcnt1]["MOBILE"].ToString().Trim();
                                                    }

                                                    // Only non-empty address parts are added, in this
                                                    // order: up to three AddressLine elements, then
                                                    // CityName and PostalCode.
                                                    if (strAdd1 != "")
                                                    {
                                                        addrePELine1 = new XElement("AddressLine", strAdd1);
                                                        addrLbl.Add(addrePELine1);
                                                    }
                                                    if (strAdd2 != "")
                                                    {
                                                        addrePELine2 = new XElement("AddressLine", strAdd2);
                                                        addrLbl.Add(addrePELine2);
                                                    }
                                                    if (strAdd3 != "")
                                                    {
                                                        addrePELine3 = new XElement("AddressLine", strAdd3);
                                                        addrLbl.Add(addrePELine3);
                                                    }
                                                    if (strPlace != "")
                                                    {
                                                        addrCntElement = new XElement("CityName", strPlace);
                                                        addrLbl.Add(addrCntElement);
                                                    }
                                                    if (strPin != "")
                                                    {
                                                        addrPostElement = new XElement("PostalCode", strPin);
                                                        addrLbl.Add(addrPostElement);
                                                    }
                                                    // StateProv is looked up only when a city is known.
                                                    // It is omitted when fnGetStateNm finds nothing.
                                                    if (strPlace != "")
                                                    {
                                                        AddressState = this.fnGetStateNm(strCountryId, strPlace, LocCompId, objDb);
                                                        if (AddressState != "")
                                                        {
                                                            addrStateElement = new XElement("StateProv", AddressState);
                                                            addrLbl.Add(addrStateElement);
                                                        }
                                                    }
                                                    if (strTel != "")
                                                    {
                                                        addrPhnElement = new XElement("Telephone", new XAttribute("PhoneNumber", strTel),
                                                        new XAttribute("PhoneTechType", "5"));
                                                    }

                                                    // CountryName is added for every guest, with the
                                                    // ISO_CD2 value as its Code, even when all other
                                                    // address parts are empty.
                                                    string strGuestCountryName = objDb.wsGetVal("SELECT COUNTRY_NM FROM MST_COUNTRY WHERE COUNTRY_ID='" + fnSqlStr(strCountryId) + "'");
                                                    string strGuestCountryISO2 = objDb.wsGetVal("SELECT ISO_CD2 FROM MST_COUNTRY WHERE COUNTRY_ID='" + fnSqlStr(strCountryId) + "'");
                                                    addrCntryElement = new XElement("CountryName", new XAttribute("Code", strGuestCountryISO2), strGuestCountryName);
                                                    addrLbl.Add(addrCntryElement);

                                                    // The guest's RPH is recorded in the ResGuestRPHs
                                                    // element rebuilt for this reserve number.
                                                    XElement ResGuestRPHsLabelChild = new XElement("ResGuestRPH", new XAttribute("RPH", intGuestRph));
                                                    resGuestRPHsElement.Add(ResGuestRPHsLabelChild);

                                                    prsElement.Add(firstNameElement);
                                                    if (dtguest.Rows[rIcnt1]["C2_N1"].ToString().Trim() != "")
                                                        prsElement.Add(GiveNameElement);

                                                    prsElement.Add(surNameElement);
                                                    customerElement.Add(prsElement);
                                                    // Telephone and Email are added only when present,
                                                    // and Address is always added. This puts the
                                                    // Customer children in the order PersonName,
                                                    // Telephone, Email, Address.
                                                    if (addrPhnElement != null)
                                                        customerElement.Add(addrPhnElement);
                                                    if (emailElement != null)
                                                        customerElement.Add(emailElement);
                                                    if (addrLbl != null)
                                                        customerElement.Add(addrLbl);

                                                    profEleChild.Add(customerElement);
                                                    profInfoElement.Add(uniqueIdElement);
                                                    profInfoElement.Add(profEleChild);
                                                    profElement.Add(profInfoElement);
                                                    persElement.Add(profElement);

                                                    resGuestsElement.Add(persElement);
                                                    intGuestRph++;
                                                }
                                            }

                                            XElement resGlobalInfoElement = new XElement("ResGlobalInfo");
                                            // The global Total always uses AmountAfterTax,
                                            // whatever the nightly tax flag chose, and sums every
                                            // room of every line.
                                            XElement totElement = new XElement("Total", new XAttribute("AmountAfterTax", dbltotamt.ToString("0.00")));

                                            XElement tsElement1 = new XElement("TimeSpan",
                                                              new XAttribute("End", strTDt),
                                                              new XAttribute("Start", strFlDate));

                                            XElement bpElement = new XElement("BasicPropertyInfo", new XAttribute("HotelCode", HotelCode));

                                            resGlobalInfoElement.Add(tsElement1);
                                            // Clears the running total so it does not carry into
                                            // the next reservation.
                                            dbltotamt = 0;
                                            // DepositPayments is added only when the deposits
                                            // summed across lines are above zero, reusing the
                                            // two-decimal text and the last line's currency.
                                            if (dbldepamt > 0)
                                            {
                                                XElement depElement = new XElement("DepositPayments");
                                                XElement gntElement = new XElement("GuaranteePayment");
                                                XElement amProElement = new XElement("AmountPercent",
                                                    new XAttribute("Amount", strdbldepamt), new XAttribute("CurrencyCode", strCurrency));
                                                gntElement.Add(amProElement);
                                                depElement.Add(gntElement);
                                                resGlobalInfoElement.Add(depElement);
                                            }
                                            resGlobalInfoElement.Add(totElement);

                                            // The external reservation id is sent only when the
                                            // first line had CR_RESERVE_NO and a non-empty O_NM.
                                            // The source is the party name, and the type is 22.
                                            if (strCr_ResNo == "Y" && strO_Name.Trim() != "")
                                            {
                                                XElement orgElement = new XElement("HotelReservationIDs");
                                                XElement resElement = new XElement("HotelReservationID",
                                                                   new XAttribute("ResID_Source", strG_N),
                                                                   new XAttribute("ResID_Value", strO_Name),
                                                                   new XAttribute("ResID_Type", "22"));

                                                orgElement.Add(resElement);
                                                resGlobalInfoElement.Add(orgElement);
                                                strCr_ResNo = "";
                                            }

                                            // Builds the element in this order: POS and UniqueID,
                                            // then RoomStays, ResGuests and ResGlobalInfo, ending
                                            // with BasicPropertyInfo carrying the HotelCode
                                            // argument.
                                            resGlobalInfoElement.Add(bpElement);
                                            hotelResElement.Add(roomStayesElement);
                                            hotelResElement.Add(resGuestsElement);
                                            hotelResElement.Add(resGlobalInfoElement);
                                            hotelReservationsElement.Add(hotelResElement);
                                        }

                                        // The HotelReservations markup is inserted between the
                                        // hand-built envelope head and the closing tags. LoadXml
                                        // then checks that the whole string is well formed.
                                        strResXml = hotelReservationsElement.ToString();
                                        sbXml.Append(strResXml);
                                        sbXml.Append(" </OTA_HotelResNotifRQ></soap-env:Body></soap-env:Envelope>");
                                        strResXml = sbXml.ToString();
                                        xmlReqDoc.LoadXml(strResXml);

                                        try
                                        {
                                            // For each request, the folder named for the previous
                                            // month is removed together with its files. The month
                                            // is taken from CurDateTime. Any IO failure is
                                            // swallowed, so posting continues.
                                            string smParent = CurDateTime.AddMonths(-1).ToString("yyyyMM");
                                            string smdirPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\ReserveXmls\\Res_" + LocCompId + "_" + HotelCode + "_" + strFileRef + "_" + smParent;
                                            if (System.IO.Directory.Exists(smdirPath))
                                            {
                                                DirectoryInfo smDirectoryInfo = new DirectoryInfo(smdirPath);
                                                foreach (System.IO.FileInfo file in smDirectoryInfo.GetFiles())
                                                {
                                                    file.Delete();
                                                }
                                                System.IO.Directory.Delete(smdirPath);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }

                                        // Creates the current month's folder for this company and
                                        // hotel if it is absent.
                                        string strDirMonth = CurDateTime.ToString("yyyyMM");
                                        String directory = System.AppDomain.CurrentDomain.BaseDirectory + "\\ReserveXmls\\Res_" + LocCompId + "_" + HotelCode + "_" + strFileRef + "_" + strDirMonth;

                                        if (!System.IO.Directory.Exists(directory))
                                            System.IO.Directory.CreateDirectory(directory);

                                        string strGDSLogRes = "";

                                        // The log copy is a deep clone, so masking its Password
                                        // element with asterisks leaves the posted request
                                        // unchanged. Password elements are matched by local name
                                        // and the WS-Security namespace URI.
                                        System.Xml.XmlDocument xmlLogDoc = (System.Xml.XmlDocument)xmlReqDoc.CloneNode(true);
                                        foreach (System.Xml.XmlNode objPwdNode in xmlLogDoc.GetElementsByTagName("Password", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"))
                                        {
                                            objPwdNode.InnerText = "*****";
                                        }

                                        clsCommonData objCmData = null;
                                        byte[] enableBase64Data = null;
                                        string strstatus1 = "";
                                        string strLogTimeStamp = "";

                                        try
                                        {
                                            // The masked request is stored as UTF-8 bytes under a
                                            // name made of RQ_ plus the local time. A failure
                                            // while logging is ignored and does not stop the post.
                                            objCmData = new clsCommonData();
                                            enableBase64Data = System.Text.Encoding.UTF8.GetBytes(xmlLogDoc.InnerXml.ToString());
                                            strstatus1 = "";
                                            strLogTimeStamp = DateTime.Now.ToString("yyyyMMddhhmmss");
                                            objCmData.fnCreateDBLog("RQ_" + strLogTimeStamp, enableBase64Data, LocCompId, InterfaceType, this.LocConStr, 0, strstatus1, "RS");
                                        }
                                        catch (Exception ex)
                                        {
                                        }

                                        try
                                        {
                                            // wHttpPost returns the response body only for HTTP
                                            // 200. It returns an empty string for any other status
                                            // or network failure.
                                            strGDSLogRes = this.wHttpPost(strPostResURL, xmlReqDoc.OuterXml.ToString());
                                            // The date part of strCurTime, the text before the
                                            // first space, is compared with U_DT when counting
                                            // today's '05' rows for this R_NO.
                                            string[] arrDtTm = strCurTime.Split(' ');
                                            string arrDt = arrDtTm[0];
                                            strQry = "SELECT COUNT(*) FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='05' AND G_N=" + objFoMain.FoRno + " AND R_S=5 AND U_DT = '" + arrDt + "'";
                                            int icnt1 = Convert.ToInt32(objDb.wsGetVal(strQry));

                                            int intovrbooking = 1;

                                            // The '05' row is inserted after any return from
                                            // wHttpPost. Its S_NO is 1, or one past the highest
                                            // S_NO among matching rows (R_S 5, same R_NO and
                                            // date). For example, existing S_NO 1 and 2 give 3.
                                            if (icnt1 > 0)
                                            {
                                                strQry = "SELECT  ISNULL(MAX(S_NO),0) + 1 FROM ZACRSM0001 WHERE COMPANY_ID='" + LocCompId + "' AND T_TY='05' AND G_N=" + objFoMain.FoRno + "  AND R_S=5 AND U_DT = '" + arrDt + "'";
                                                intovrbooking = Convert.ToInt32(objDb.wsGetVal(strQry));
                                            }

                                            strQry = "INSERT INTO ZACRSM0001(COMPANY_ID,T_TY,S_NO,G_N,R_S,U_BY,U_DT) VALUES('" + LocCompId + "','05'," + intovrbooking + "," + objFoMain.FoRno + ",1,'ADM','" + strCurTime + "')";
                                            objDb.wsExecuteQry(strQry);
                                        }
                                        catch (Exception ex)
                                        {
                                        }

                                        System.Xml.XmlDocument xmlresDoc = new System.Xml.XmlDocument();
                                        // With XmlResolver set to null, LoadXml resolves no
                                        // external resources that the response refers to.
                                        xmlresDoc.XmlResolver = null;
                                        if (strGDSLogRes != "" && strGDSLogRes != null)
                                        {
                                            try
                                            {
                                                // retStr becomes the success message once any
                                                // response parses as XML. A response that is not XML
                                                // is caught here and leaves retStr unchanged.
                                                xmlresDoc.LoadXml(strGDSLogRes);
                                                objCmData = new clsCommonData();
                                                enableBase64Data = System.Text.Encoding.UTF8.GetBytes(xmlLogDoc.InnerText.ToString());
                                                strstatus1 = "";
                                                strLogTimeStamp = DateTime.Now.ToString("yyyyMMddhhmmss");
                                                objCmData.fnCreateDBLog("RS_" + strLogTimeStamp, enableBase64Data, LocCompId, InterfaceType, this.LocConStr, 0, strstatus1, "RS");
                                                retStr = "Reservation posted successfully";
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }

                                        strCancelType = "";
                                        // Queue cleanup runs only after a non-empty response, so
                                        // posts that got no response stay queued for the next run.
                                        // Check-out posts remove the '04' rows by registration
                                        // number, and every other action removes this R_NO's '06'
                                        // rows.
                                        if (strGDSLogRes != "" && strGDSLogRes != null)
                                        {
                                            if (strActType == "3")
                                                this.fnDeleteLog_CheckedOut(objFoMain.FoRno, objFoMain.FoReserveNo, LocCompId, objDb);
                                            else
                                                this.fnDeleteLog(objFoMain.FoRno, LocCompId, objDb);
                                        }
                                    }
                                }
                            }
                        }

                        // Cleared after all passes of a status, so the next status starts with no
                        // action type.
                        strActType = "";
                    }
                    catch (Exception ex)
                    {
                        // The connection is closed whether the status pass succeeded or failed.
                        objDb.wsCloseConnection();
                    }
                    objDb.wsCloseConnection();
                }

                // Reopens the connection for the final write. The sync date is set to
                // strUpdateFrom, the time read before the first status pass.
                objDb.wsOpenConnection();

                strCompSetQry = "UPDATE MST_COMPANY SET FIRST_RSV_SYNC_DT='" + strUpdateFrom + "' WHERE COMPANY_ID='" + LocCompId + "'";
                objDb.wsExecuteQry(strCompSetQry);

                objDb.wsCloseConnection();
            }
            catch (Exception)
            {
                throw;
            }

            return retStr;
        }


        /// <summary>
        /// Returns the time text that the database evaluates from a SQL expression, built by
        /// CommonFunction.GreenwichMeanTime from the company's settings. Any failure is swallowed
        /// and gives an empty string, which Convert.ToDateTime in the callers rejects with a
        /// FormatException.
        /// </summary>
        private string fnGetCurGlobalTime(ChannelManagerLib.Ixtenix.DBConn objDb, string LocCompId)
        {
            string strTime = "";

            try
            {
                CommonFunction.GreenwichMeanTime objGMT = new CommonFunction.GreenwichMeanTime();

                string strTimeIn = objGMT.fnGetGMTTime(LocCompId, LocConStr, "1");
                string strGMT = "";
                string strGMTlocTime = objGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GMT, strTimeIn, ref strGMT);

                string strQry = @"SELECT " + strGMTlocTime + " AS CURDT";

                strTime = objDb.wsGetVal(strQry);
            }
            catch (Exception ex)
            {
            }
            return strTime;
        }

        /// <summary>
        /// Turns the queued '06' rows whose R_S is not 2, 3 or 9 into a FO_RESERVE query for all
        /// their lines. For example, G_N values 12, 15 and 20 give R_NO IN (12,15,20). Duplicates
        /// repeat in the list, but IN matches each R_NO once. It returns an empty string when
        /// nothing is queued.
        /// </summary>
        private string fnGetAmendQry(ChannelManagerLib.Ixtenix.DBConn objDB, string CompID)
        {
            string retStr = "";
            System.Data.DataTable dtChkout = new System.Data.DataTable();

            retStr = @"SELECT G_N,R_S FROM ZACRSM0001 WHERE COMPANY_ID='" + CompID + @"' AND T_TY='06' AND R_S NOT IN(2,3,9) ORDER BY U_DT DESC";

            dtChkout = objDB.wsGetRows(retStr);

            retStr = "";
            if (dtChkout.Rows.Count > 0)
            {
                string strItem = "";
                if (dtChkout.Rows.Count == 1)
                {
                    strItem = dtChkout.Rows[0]["G_N"].ToString().Trim();
                }
                else
                {
                    for (int intinc = 0; intinc < dtChkout.Rows.Count; intinc++)
                    {
                        if (intinc == dtChkout.Rows.Count - 1)
                            strItem += dtChkout.Rows[intinc]["G_N"].ToString().Trim();
                        else
                            strItem += dtChkout.Rows[intinc]["G_N"].ToString().Trim() + ",";
                    }
                }
                retStr = "SELECT R_NO,RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + CompID + "' AND R_NO IN (" + strItem + ")";
            }

            return retStr;
        }

        /// <summary>
        /// Builds the comma list of queued reserve numbers for one R_NO, with R_S not 2, 3 or 9.
        /// GROUP BY R_N keeps each number once, so rows 7, 7 and 9 give "7,9". It returns an empty
        /// string when none are queued.
        /// </summary>
        private string fnGetReserveNoForReinst(string RNO, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            string strResStr = "";
            System.Data.DataTable dtChkout = new System.Data.DataTable();
            string retStr = @"SELECT R_N FROM ZACRSM0001 WHERE COMPANY_ID='" + CompID + "' AND T_TY='06' AND G_N=" + RNO + " AND R_S NOT IN(2,3,9) GROUP BY R_N";

            dtChkout = objDb.wsGetRows(retStr);

            retStr = "";
            if (dtChkout.Rows.Count > 0)
            {
                if (dtChkout.Rows.Count == 1)
                {
                    strResStr = dtChkout.Rows[0]["R_N"].ToString().Trim();
                }
                else
                {
                    for (int intinc = 0; intinc < dtChkout.Rows.Count; intinc++)
                    {
                        if (intinc == dtChkout.Rows.Count - 1)
                            strResStr += dtChkout.Rows[intinc]["R_N"].ToString().Trim();
                        else
                            strResStr += dtChkout.Rows[intinc]["R_N"].ToString().Trim() + ",";
                    }
                }
            }

            return strResStr;
        }

        /// <summary>
        /// Deletes every '06' queue row for the given G_N, whatever its R_S. Both the status-log
        /// path and the post-success path use it to clear a reservation's queue entries.
        /// </summary>
        private void fnDeleteLog(string rNo, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            string retStr = "DELETE ZACRSM0001 WHERE COMPANY_ID='" + CompID + "' AND G_N='" + rNo + "' AND T_TY='06'";
            objDb.wsExecuteQry(retStr);
        }

        /// <summary>
        /// Finds the check-in registrations of one reservation line and deletes the '04' queue rows
        /// keyed by each REG_NO. This is the same key the checkout pass read as G_N.
        /// </summary>
        private void fnDeleteLog_CheckedOut(string rNo, string ReserveNo, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            string retStr = "SELECT REG_NO FROM FO_CHECKIN WHERE COMPANY_ID='" + CompID + "' AND RESERVE_NO=" + ReserveNo + " AND R_NO=" + rNo + "";
            System.Data.DataTable dtchkout = objDb.wsGetRows(retStr);

            if (dtchkout.Rows.Count > 0)
            {
                for (int I = 0; I < dtchkout.Rows.Count; I++)
                {
                    retStr = "DELETE ZACRSM0001 WHERE COMPANY_ID='" + CompID + "' AND G_N=" + dtchkout.Rows[I]["REG_NO"].ToString().Trim() + " AND T_TY='04'";
                    objDb.wsExecuteQry(retStr);
                }
            }

        }

        /// <summary>
        /// Two-step lookup. The city name within the country gives an RG_ID, which is then looked
        /// up as a type R entry in ZAMSTM0012 for the company. It returns an empty string when the
        /// city is unknown, and it opens and closes the passed connection around both queries.
        /// </summary>
        private string fnGetStateNm(string CntryId, string CityName, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            string retStr = "";
            string strVal = "";
            string strQry = string.Empty;
            strQry = @" SELECT RG_ID FROM MST_COUNTRY_CITY WHERE COUNTRY_ID ='" + fnSqlStr(CntryId) + "' AND CITY_NM ='" + fnSqlStr(CityName) + "'";
            objDb.wsOpenConnection();
            retStr = objDb.wsGetVal(strQry);

            if (retStr != "")
            {
                strQry = " SELECT SR_NM FROM ZAMSTM0012"
                + " WHERE COMPANY_ID ='" + CompID + "' AND COUNTRY_ID ='" + fnSqlStr(CntryId) + "' AND TY_ID ='R' AND SR_ID ='" + fnSqlStr(retStr) + "'";
                strVal = objDb.wsGetVal(strQry);
            }
            objDb.wsCloseConnection();
            return strVal;
        }

        /// <summary>
        /// Counts the tariff rows with A5_ID 1 that cover the date. The date is turned into yyMMdd:
        /// yyyy-MM-dd loses its dashes and its first two year digits. The input must have at least
        /// eight characters after the dashes are removed, or Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string fnIsInclTax(string ArrDt, string RmTyId, string RtTyId, string CurrId, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            string retStr = "";
            string vArrDt = ArrDt.Replace("-", ""); ;
            vArrDt = vArrDt.Substring(2, 6);
            string objQry = "SELECT COUNT(*) FROM FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID ='" + CompID + "' AND ROOM_TY_ID='" + fnSqlStr(RmTyId) + "' AND CURRENCY_ID='" + fnSqlStr(CurrId) + "' AND RATE_TY_ID='" + fnSqlStr(RtTyId) + "' AND A5_ID=1 AND '" + fnSqlStr(vArrDt) + "'  BETWEEN FROM_DT AND TO_DT";

            retStr = objDb.wsGetVal(objQry);
            return retStr;
        }


        /// <summary>
        /// Creation time of the whole reservation, taken from its lowest RESERVE_NO. The time's
        /// dots become colons in SQL, and the date uses style 111. An empty or unparseable value
        /// makes Convert.ToDateTime throw.
        /// </summary>
        private DateTime fnGetCreateDtTime(string strRno, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            DateTime vlaDt;
            vlaDt = new DateTime();
            string objQry = "SELECT CONVERT(VARCHAR,RESERVE_DT,111) + ' ' + REPLACE(CONVERT(VARCHAR,RESERVE_TM),'.',':') AS RESERVE_DT FROM FO_RESERVE WHERE COMPANY_ID='" + CompID + "' AND  R_NO =" + strRno + " AND RESERVE_NO=(SELECT MIN(RESERVE_NO) FROM FO_RESERVE WHERE COMPANY_ID='" + CompID + "' AND R_NO=" + strRno + ")";
            objDb.wsOpenConnection();
            vlaDt = Convert.ToDateTime(objDb.wsGetVal(objQry));

            objDb.wsCloseConnection();

            return vlaDt;
        }

        /// <summary>
        /// Latest UPDATE_DT across all lines of the R_NO. Styles 111 and 108 give yyyy/mm/dd
        /// hh:mi:ss text, which Convert.ToDateTime parses. The method opens and closes the passed
        /// connection.
        /// </summary>
        private DateTime fnGetModifiedDtTime(string strRno, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            DateTime vlaDt;
            vlaDt = new DateTime();
            string objQry = "SELECT CONVERT(VARCHAR,MAX(UPDATE_DT),111) +' ' + CONVERT(VARCHAR,MAX(UPDATE_DT),108) AS UPDATE_DT FROM FO_RESERVE WHERE COMPANY_ID='" + CompID + "' AND R_NO =" + strRno + " ";
            objDb.wsOpenConnection();
            vlaDt = Convert.ToDateTime(objDb.wsGetVal(objQry));

            objDb.wsCloseConnection();

            return vlaDt;
        }

        /// <summary>
        /// Maps a guest status id to its name through FO_GUEST_INFORM type S. The result is the
        /// CustomerType attribute.
        /// </summary>
        private string fnGetGuestType(string GstTyId, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            string retStr = "";
            string objQry = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + CompID + "' AND GUEST_INFORM_TY_ID='S' AND GUEST_INFORM_ID='" + fnSqlStr(GstTyId) + "'";
            retStr = objDb.wsGetVal(objQry);
            return retStr;
        }

        /// <summary>
        /// Maps a title id to its name through FO_GUEST_INFORM type T. The result is the NamePrefix
        /// text.
        /// </summary>
        private string fnGetGuestTitNm(string TitId, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            string retStr = "";
            string objQry = "SELECT GUEST_INFORM_NM FROM FO_GUEST_INFORM WHERE COMPANY_ID='" + CompID + "' AND GUEST_INFORM_TY_ID='T' AND GUEST_INFORM_ID='" + fnSqlStr(TitId) + "'";
            retStr = objDb.wsGetVal(objQry);
            return retStr;
        }



        /// <summary>
        /// Reads the first MST_INST_CONT row. Only when C1_IND and J1_IND are both 1 does it return
        /// the literal WS; otherwise it returns the company id passed in. An empty table makes
        /// Rows[0] throw.
        /// </summary>
        private string fnGetCompanyId(string CompId, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            string retStr = "";
            string strQry = "WS";
            string strChkQry = "SELECT ISNULL(C1_IND,0) AS C1_IND, ISNULL(J1_IND,0) AS J1_IND FROM MST_INST_CONT";

            objDb.wsOpenConnection();
            System.Data.DataTable dtCheckCompId = new System.Data.DataTable();
            dtCheckCompId = objDb.wsGetRows(strChkQry);
            objDb.wsCloseConnection();

            int intChk = Convert.ToInt16(dtCheckCompId.Rows[0]["C1_IND"].ToString().Trim());
            int intChk1 = Convert.ToInt16(dtCheckCompId.Rows[0]["J1_IND"].ToString().Trim());

            if (intChk == 1 && intChk1 == 1)
                retStr = strQry;
            else
                retStr = CompId;

            return retStr;
        }



        /// <summary>
        /// Create LOG
        /// </summary>
        public void fnCreateTextLog_1(string strText, string crCompId, string crGDSCode, string crConString)
        {
            // dirPath picks the destination. With its value DB, the text and ids go to
            // ClsDataBaseLog.fnCreateLogtoDB, with crGDSCode passed in two argument positions. Any
            // exception on either path is swallowed.
            string dirPath = "DB";

            string lstrFileDate = DateTime.Now.ToString("yyyyMMdd");
            string foldername = "IXTENIX";
            // The month part is the year followed by the month number without padding, so month 3
            // adds just "3" to the folder name.
            string lstrFileMonth = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString();

            string lstrDirPath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/" + foldername + "/LogFile_" + lstrFileMonth;
            string lstrFilePath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/" + foldername + "/LogFile_" + lstrFileMonth + "//Log_" + lstrFileDate + ".txt";


            try
            {

                if (dirPath == "DB")
                {
                    CommonFunction.ClsDataBaseLog objCmDB = new CommonFunction.ClsDataBaseLog();
                    objCmDB.fnCreateLogtoDB(strText, crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                else
                {
                    if (!System.IO.Directory.Exists(lstrDirPath))
                        System.IO.Directory.CreateDirectory(lstrDirPath);


                    if (!System.IO.File.Exists(lstrFilePath))
                    {
                        // Create a file to write to.
                        using (StreamWriter sw = System.IO.File.CreateText(lstrFilePath))
                        {
                            // A new file starts with its last-write time and path before the text.
                            // Later calls append a "Date :" line instead.
                            sw.WriteLine(File.GetLastWriteTime(lstrFilePath) + Environment.NewLine + lstrFilePath + Environment.NewLine + strText);
                        }
                    }
                    else
                    {
                        System.IO.File.AppendAllText(lstrFilePath, "Date :" + DateTime.Now + Environment.NewLine + strText);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Looks up a party's short name by its full name. It is used as the Code attribute of
        /// CompanyName.
        /// </summary>
        private string fnGetCompanyShortNm(string CompName, string CompID, ChannelManagerLib.Ixtenix.DBConn objDb)
        {
            string retStr = "";
            string objQry = "SELECT SHRT_NM FROM MST_PARTY WHERE COMPANY_ID='" + CompID + "' AND PARTY_NM='" + fnSqlStr(CompName) + "'";
            retStr = objDb.wsGetVal(objQry);
            return retStr;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example a'b
        /// becomes a''b. A null becomes an empty string.
        /// </summary>
        private static string fnSqlStr(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Posts wParam as a UTF-8 SOAP body with an empty SOAPAction header and KeepAlive turned
        /// off. It returns the response text only for status 200 and an empty string otherwise.
        /// </summary>
        private string wHttpPost(string wURL, string wParam)
        {
            string strStatusCode = "";
            string strStatus = "";

            try
            {
                HttpWebRequest req = (HttpWebRequest)System.Net.WebRequest.Create(wURL);
                req.KeepAlive = false;
                req.Method = "POST";

                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("SOAPAction", "");

                Stream stBuffer = null;
                try
                {
                    byte[] baSend = Encoding.UTF8.GetBytes(wParam);
                    // ContentLength must be the byte count, not the character count, so a
                    // character that UTF-8 encodes in two bytes adds 2.
                    req.ContentLength = baSend.Length;

                    stBuffer = req.GetRequestStream();
                    stBuffer.Write(baSend, 0, baSend.Length);
                    stBuffer.Close();

                    // HttpWebRequest raises WebException for error statuses, so those cases reach
                    // the catch below rather than the else branch.
                    HttpWebResponse res = (HttpWebResponse)req.GetResponse();

                    if (res.StatusCode == HttpStatusCode.OK)
                    {
                        Stream stResponse = res.GetResponseStream();
                        StreamReader srResponse = new StreamReader(stResponse);

                        string sReturn = srResponse.ReadToEnd();
                        srResponse.Close();

                        // For this enum, GetHashCode gives the numeric status value, for example
                        // 200 for OK.
                        strStatusCode = res.StatusCode.GetHashCode().ToString();
                        strStatus = res.StatusCode.ToString();
                        res.Close();

                        return sReturn;
                    }
                    else
                    {
                        strStatusCode = res.StatusCode.GetHashCode().ToString();
                        strStatus = res.StatusCode.ToString();
                        res.Close();
                        return "";
                    }
                }
                catch (WebException ex)
                {
                    // A WebException that carries a response records that response's status. One
                    // without a response, such as a connection failure, records the exception
                    // message. Both cases return an empty string.
                    if (((WebException)ex).GetBaseException().GetType().Name == "WebException")
                    {
                        if (ex.Response != null)
                        {
                            strStatusCode = ((HttpWebResponse)ex.Response).StatusCode.GetHashCode().ToString();
                            strStatus = ((HttpWebResponse)ex.Response).StatusCode.ToString();

                        }
                        else
                        {
                            strStatusCode = "999";
                            strStatus = ex.Message.Replace("'", "").ToString();
                        }
                        return "";
                    }
                    else
                    {
                        strStatusCode = "999";
                        strStatus = ex.Message.ToString();
                        return "";
                    }
                }
            }
            catch (WebException ex)
            {
                // A WebException thrown while the request is being created, before the inner try,
                // also returns an empty string.
                strStatusCode = "999";
                strStatus = ex.Message.ToString();
                return "";
            }
        }
    }
}
