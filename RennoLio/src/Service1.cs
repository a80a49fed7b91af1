/*
 * Polls remote hotel channel endpoints for reservations and posts inventory and rate data, all
 * driven by the timers wired in OnStart. On each timer1 tick, OnElapsedTime runs three fetch
 * passes, and each pass is gated by comparing getTimer's seconds since local midnight with the
 * value saved at that pass's last run. A pass reads active YYINTM0100 rows, builds a connection
 * string per property, reads account rows from YYINTM0105 and a post URL from YYINTM0102, posts a
 * fetch request through wHttpPost and forwards the reply to objDb.PostURL. OnPartialInventory and
 * OnFullInventory instead read a connection from wins.xml, list properties and hand each channel
 * code found in YYINTM0102 to a ChannelManagerLib class. The handlers share instance fields such
 * as crSql, objDb, the timing pairs and dtTimeSpan, and the three working handlers switch their
 * own timer off while a run is in progress.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.IO;
using System.Windows;
using System.Xml;
using System.Net;

using System.Timers;
using System.Threading;

using System.Data.SqlClient;

using System.Net.Mail;

namespace RennoLio
{
    /// <summary>
    /// A single service instance holds all polling state in fields. System.Timers.Timer raises
    /// Elapsed on thread-pool threads, so the handlers below can run at the same time as each
    /// other, and the fields they share (crSql, objDb, strRequest and the like) are read and
    /// written from more than one thread.
    /// </summary>
    public class Service1 : ServiceBase
    {
        /// <summary>
        /// bStart is set on the first timer1 tick and is not reset anywhere in this class.
        /// synStatus is true while a timer1 pass is running and goes back to false when the pass
        /// ends, when FnGetServerName fails, or in the outer catch.
        /// </summary>
        private bool bStart = false, Rstart = false, bStop = false, synStatus = false;
        private EventLog eventLog1;
        private static TimeSpan waitTime = new TimeSpan(0, 0, 20);
        private static int intCon = 1;
        /// <summary>
        /// Static, so every Service1 instance in the process shares it; LogFileErr_2 takes it
        /// around each write to its text file.
        /// </summary>
        private static readonly object logFileLock = new object();
        /// <summary>
        /// Shared SQL text buffer. Each query method overwrites it just before use, including
        /// crSelectPostURL and xmlBuildFetch, so its value only holds until the next query is built
        /// on any thread.
        /// </summary>
        private string crSql = string.Empty;

        /// <summary>
        /// timer1, timerInv and timerInvFull are switched off by their own handlers while a run is
        /// in progress and switched back on afterwards; intervals are set in OnStart.
        /// </summary>
        private System.Timers.Timer timer1 = new System.Timers.Timer();
        private System.Timers.Timer timer2 = new System.Timers.Timer();
        private System.Timers.Timer timerInv = new System.Timers.Timer();
        private System.Timers.Timer timerInvFull = new System.Timers.Timer();

        /// <summary>
        /// One clsDbUtil instance serves every pass. Its wsConString is reassigned for each
        /// property row just before wsOpenConnection, so the last assigned value is the one that
        /// the next open sees.
        /// </summary>
        private clsDbUtil objDb = new clsDbUtil();
        #region mail Setup
        bool mailAuth = false;
        string MailErrMessage = "";
        string SMTPIP = "";
        string strSeparateDomain = "";
        int SMTPPort = 0;
        string AuthUserID = "";
        int SSLInd = 0;
        string AuthPwd = "";
        int authenInd = 0;
        string FromEmailID = "";
        string IsCancelAvl = "";
        string ToEmailID = "";
        string CC1 = "";
        string BCC = "";

        /// <summary>
        /// Each systmr* value holds getTimer's seconds since local midnight taken at the tick, and
        /// each Xsystmr* value holds the reading from that work's last run. A run starts when the
        /// difference exceeds the interval: with Xsystmr = 3600 and systmr = 3661, 61 &gt; 60 and
        /// the first pass runs.
        /// </summary>
        double systmr = 0, Xsystmr = 0, RmRtsystmr = 0, systmrInv = 0, XsystmrInv = 0, systmrInvFull = 0, XsystmrInvFull = 0,
               systmrStm = 0, XsystmrStm = 0, RmRtsystmrStm = 0,
               systmrChmgr = 0, XsystmrChmgr = 0, RmRtsystmrChmgr = 0;

        /// <summary>
        /// Only ResPosting and ResPostingChmgr are set in this class; each is raised before its
        /// pass and cleared after that pass's try/catch, so a second entry while one is running is
        /// skipped.
        /// </summary>
        bool RmTyPosting = false, RtTyPosting = false, ResPosting = false,ResPostingChmgr = false,PenResPosting = false;

        /// <summary>
        /// wHttpPost stores the status of its last call here as the enum's numeric value, such as
        /// "200", or "999" when no HTTP status is available.
        /// </summary>
        string wHttpRespCode { get; set; }
        string wHttpRespMessage { get; set; }

        /// <summary>
        /// Cleared at the start of each fetch pass.
        /// </summary>
        string strRequest = string.Empty, strResponse = string.Empty, strEchoTkn = string.Empty;

        int ResSts = 0;
        string crUser = string.Empty, CRSNo = string.Empty, ResUniqueId = string.Empty;
        ArrayList arrProp = new ArrayList();
        XmlDocument xmlResponse = new XmlDocument();

        XmlNode ndEcho = null;

        int ResponseSts = 0;
        string ResEchoTkn = string.Empty;
        string ResResponse = string.Empty;
        #endregion
        /// <summary>
        /// Set on every timer1 tick from the first letter of the thread culture's short date
        /// pattern: "M" gives false and "D" gives true, so "dd/MM/yyyy" sets true. A pattern
        /// starting with any other letter, such as "yyyy-MM-dd", leaves the previous value.
        /// </summary>
        static bool IsDBool = false;

        /// <summary>
        /// AppDomain.BaseDirectory normally ends with a path separator, so this names an XmlFiles
        /// folder beside the executable; the first fetch pass creates it on demand before saving
        /// request copies.
        /// </summary>
        string DirPth = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles";
        string DirResPth = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"XmlFiles\" + "ReservationXml";

        /// <summary>
        /// Of these, the first fetch pass sets resMode to "N", "A" or "C" for the booking it is
        /// about to acknowledge; GenerateResponseXml turns that letter into the booking_status
        /// text.
        /// </summary>
        string gstNm = "", DranoviaCRSNo = "", bookingNo = "", rmType = "", rtType = "", chkIn = "", chkOut = "", HotelName = "", rtPlanCode = "", lcResSts = "", resMode = "",isTls = "",OTAVocNo="";
        /// <summary>
        /// Set from the database server's clock in the second fetch pass for each account, just
        /// before fnGetXml; xmlBuildFetch_STMDR formats it as the request TimeStamp.
        /// </summary>
        DateTime dtTimeSpan = new DateTime();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// On first run the event source "RennoLio" is registered under the log "RennoLioLog";
        /// eventLog1 is then pointed at that pair, so every entry the handlers write goes there.
        /// </summary>
        public Service1()
        {
            // Must come first: InitializeComponent creates eventLog1, which is still null before
            // this call.
            InitializeComponent();
            if (!System.Diagnostics.EventLog.SourceExists("RennoLio"))
                System.Diagnostics.EventLog.CreateEventSource("RennoLio", "RennoLioLog");
            eventLog1.Source = "RennoLio";
            eventLog1.Log = "RennoLioLog";
        }

        /// <summary>
        /// Handlers are attached before the timers are enabled, so no tick fires unhandled. The
        /// intervals are 10 s for timer1, 30 s for timerInv and timerInvFull, and 60000 × 180 = 10,800,000 ms, or 3
        /// h, for timer2.
        /// </summary>
        protected override void OnStart(string[] args)
        {

            // Clears the whole RennoLioLog log on each service start, so entries from earlier runs
            // do not survive a restart.
            eventLog1.Clear();
            timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.OnElapsedTime);
            timer2.Elapsed += new System.Timers.ElapsedEventHandler(this.timer2_Elapsed);
            timerInv.Elapsed += new System.Timers.ElapsedEventHandler(this.OnPartialInventory);
            timerInvFull.Elapsed += new System.Timers.ElapsedEventHandler(this.OnFullInventory);
            eventLog1.WriteEntry("Service Started");
            timer1.Interval = 10000;
            timer1.Enabled = true;
            timerInv.Interval = 30000;
            timerInv.Enabled = true;
            timerInvFull.Interval = 30000;
            timerInvFull.Enabled = true;
            timer2.Interval = 60000 * 180;
            timer2.Enabled = true;
            // Runs after the timers are already enabled. Its result is only written to the event
            // log, because each timer handler calls FnGetServerName itself.
            getPanel();
        }
        protected override void OnStop()
        {

        }
        /// <summary>
        /// Runs one FnGetServerName check at start-up and logs whether it passed; an exception is
        /// logged by its message only.
        /// </summary>
        private void getPanel()
        {
            try
            {
                if (!objDb.FnGetServerName())
                {
                    eventLog1.WriteEntry("Server Setting Problem");
                    return;
                }
                eventLog1.WriteEntry("Basic Requirement Process is finished");
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry(ex.Message.ToString());

            }
        }
        /// <summary>
        /// Handles each 10 s timer1 tick. Three passes run in fixed order, each with its own gate:
        /// the first runs more than 60 s after its last run for CM_ID STH or STMX, the second more
        /// than 180 s for STM, and the third more than 60 s for RTR. Each pass catches and logs its
        /// own exceptions, so a failure in one still lets the later passes run in the same tick.
        /// </summary>
        private void OnElapsedTime(object sender, ElapsedEventArgs e)
        {
            // strCluster "WS" is the COMPANY_ID filter on YYINTM0100 in all three passes; the
            // other values are refilled for each property row.
            string crConString = "", strCluster = "WS", strHotelCode = "", strPropertyId = "", strGdsCode = "";
            string strPostUrl = "";
            try
            {
                // Reads the culture of the thread-pool thread that raised this tick.
                string strDDate = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (strDDate.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (strDDate.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;


                // After the first tick bStart stays true, so the check below always passes from
                // then on.
                if (!bStart)
                {
                    bStart = true;
                    synStatus = false;
                }
                // Switched off so that no new 10 s tick starts while this one runs, since a pass
                // with several properties and HTTP calls can take longer than the interval. Every
                // path out of the method switches it back on, either at the end of the try or in
                // the catch.
                timer1.Enabled = false;
                if (bStart)
                {
                    // Second guard against re-entry: a tick that arrives while synStatus is true
                    // does nothing except switch timer1 back on.
                    if (!synStatus)
                    {
                        synStatus = true;
                        // If this fails the else branch clears synStatus and no pass runs in this
                        // tick; the next tick tries again.
                        if (objDb.FnGetServerName())
                        {
                            // A process-wide setting; wHttpPost sets the same value again before
                            // each request.
                            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                            int Rintval = 0;

                            Rintval = 60;

                            systmr = getTimer();
                            // getTimer restarts near 0 at midnight. If the stored value is ahead
                            // of the current reading, it is zeroed so the gate still opens.
                            // Example: Xsystmr = 86390 and at 00:00:30 systmr = 30 gives a
                            // negative difference, so Xsystmr becomes 0; the pass then waits until
                            // systmr passes 60, just after 00:01:00.
                            if (systmr - Xsystmr <= 0) Xsystmr = 0;
                            if (systmr - Xsystmr > Rintval)
                            {
                                if (!ResPosting)
                                {
                                    try
                                    {
                                        ResPosting = true;
                                        strRequest = string.Empty; strResponse = string.Empty; strEchoTkn = string.Empty;
                                        // Lists the active central rows for STH and STMX with no
                                        // PUSH_METHOD_IND set. Each row carries SR_N, DB_N, US_ID
                                        // and US_PS for one property database plus the
                                        // INT_HOTEL_ID, WIN_PROP_ID and CM_ID codes used below.
                                        crSql = "SELECT * FROM YYINTM0100 WHERE COMPANY_ID='" + strCluster + "' AND CM_ID IN ('STH','STMX') AND A_IND=1 AND PUSH_METHOD_IND IS NULL";
                                        // Opened and closed around this one read, before
                                        // wsConString is changed to a property's database inside
                                        // the loop.
                                        objDb.wsOpenConnection();
                                        DataTable dtCRSHotelDetails = objDb.wsGetRows(crSql);
                                        objDb.wsCloseConnection();
                                        if (dtCRSHotelDetails.Rows.Count > 0)
                                        {
                                            eventLog1.WriteEntry("Dranovia/DranoviaMax Fetch Service Started");
                                            for (int i = 0; i < dtCRSHotelDetails.Rows.Count; i++)
                                            {
                                                // SR_N, DB_N, US_ID and US_PS fill Server, Database,
                                                // UID and Pwd after trimming. Pool size is capped at
                                                // 100 and the connect timeout is 900 s.
                                                crConString = "Server=" + dtCRSHotelDetails.Rows[i]["SR_N"].ToString().Trim() + ";Database=" + dtCRSHotelDetails.Rows[i]["DB_N"].ToString().Trim() + ";UID =" + dtCRSHotelDetails.Rows[i]["US_ID"].ToString().Trim() + "; Pwd=" + dtCRSHotelDetails.Rows[i]["US_PS"].ToString().Trim() + ";Max pool size=100;Pooling=yes;Connection Timeout=900;";
                                                objDb.wsConString = crConString;
                                                strGdsCode = dtCRSHotelDetails.Rows[i]["CM_ID"].ToString().Trim();

                                                strHotelCode = dtCRSHotelDetails.Rows[i]["INT_HOTEL_ID"].ToString().Trim();
                                                strPropertyId = dtCRSHotelDetails.Rows[i]["WIN_PROP_ID"].ToString().Trim();
                                                objDb.wsOpenConnection();

                                                // YYINTM0105 holds the channel accounts for this
                                                // property, matched on WIN_PROP_ID as COMPANY_ID
                                                // plus the hotel and channel codes; only rows with
                                                // OFF_STATUS null and RES_IND = 1 are fetched for.
                                                crSql = "SELECT COMPANY_ID,INT_HOTEL_ID,G_USR,G_PWD,A_ID,CM_ID FROM YYINTM0105 WHERE COMPANY_ID='" + strPropertyId + "' AND INT_HOTEL_ID='" + strHotelCode + "' AND CM_ID ='" + strGdsCode + "' AND OFF_STATUS IS NULL AND RES_IND = 1";

                                                DataTable dtActiveHotel = objDb.wsGetRows(crSql);

                                                if (dtActiveHotel.Rows.Count > 0)
                                                {
                                                    // One fetch, forward and acknowledgement round is
                                                    // made per account row. The URL query is repeated
                                                    // for each row with the same filters.
                                                    for (int k = 0; k < dtActiveHotel.Rows.Count; k++)
                                                    {
                                                        eventLog1.WriteEntry("Reservation Fetch Start HotelCode:-" + strHotelCode);
                                                        crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + strPropertyId + "' AND INT_HOTEL_ID ='" + strHotelCode + "' AND CM_ID='" + strGdsCode + "' AND A_IND=1 AND I_METH='RS'";
                                                        // I_URL for method 'RS' is the channel address that
                                                        // both the fetch and the acknowledgement are posted
                                                        // to. An empty URL makes WebRequest.Create throw
                                                        // UriFormatException, which wHttpPost does not
                                                        // catch, so the catch just below logs it.
                                                        strPostUrl = objDb.wsGetVal(crSql);

                                                        // objDb is passed in and used for the YYINTT0100
                                                        // lookup, so that query runs on the connection
                                                        // opened for this property.
                                                        XmlDocument xmlSendFetch = xmlBuildFetch(strPropertyId, dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), dtActiveHotel.Rows[k]["A_ID"].ToString().Trim(), strGdsCode.Trim(), objDb, strHotelCode);
                                                        try
                                                        {
                                                            // A copy of the request is saved as fetchbooking_
                                                            // plus the hotel code, overwriting the previous one;
                                                            // a failure to save is ignored and the fetch still
                                                            // goes ahead.
                                                            if (!Directory.Exists(DirPth)) Directory.CreateDirectory(DirPth);
                                                            xmlSendFetch.Save(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"\XmlFiles\" + "fetchbooking_" + strHotelCode.ToString().Trim() + ".xml");
                                                        }
                                                        catch (Exception exec)
                                                        {
                                                        }

                                                        // Style 112 gives the server date as yyyymmdd and
                                                        // style 108 gives hh:mi:ss, so the result is eight
                                                        // digits, a dot, then hour, minute and second
                                                        // separated by dots.
                                                        crSql = "SELECT CONVERT(VARCHAR,GETDATE(),112) +'.'+ REPLACE(CONVERT(VARCHAR,GETDATE(),108),':','.')";
                                                        string CrCurrDate = objDb.wsGetVal(crSql);

                                                        string strFetchRes = "";
                                                        try
                                                        {
                                                            // wHttpPost returns "" for a non-OK status or a
                                                            // WebException; only other exceptions reach the
                                                            // catch below.
                                                            strFetchRes = wHttpPost(strPostUrl, xmlSendFetch.OuterXml.Trim());
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            timer1.Enabled = true;

                                                            eventLog1.WriteEntry("Error New:-" + ex.ToString());
                                                        }
                                                        // An empty reply means nothing was received, so
                                                        // neither the forward nor the acknowledgement
                                                        // happens for this account.
                                                        if (strFetchRes.Trim() != "")
                                                        {
                                                            try
                                                            {
                                                                // The raw channel reply goes unchanged to the hotel
                                                                // system address in objDb.PostURL. An empty answer
                                                                // or a failed post skips the acknowledgement below.
                                                                string strPostRes = wHttpPost(objDb.PostURL, strFetchRes);
                                                                if (strPostRes.Trim() == "") continue;
                                                                eventLog1.WriteEntry("Reservation Fetch End HotelCode:-" + strHotelCode);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // The forward failed, so the account is left without
                                                                // an acknowledgement; timer1 is switched back on
                                                                // early and the loop moves to the next account.
                                                                timer1.Enabled = true;
                                                                continue;
                                                            }

                                                            try
                                                            {
                                                                // The channel reply is parsed into a DataSet with
                                                                // DTD processing prohibited and no resolver, so
                                                                // external entities in the reply are not fetched.
                                                                StringReader rder = new StringReader(strFetchRes);
                                                                System.Data.DataSet dataSet1 = new System.Data.DataSet(); // a new dataset
                                                                dataSet1.ReadXml(XmlReader.Create(rder, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })); // reads your XML into the new dataset
                                                                DataTable tableUNId = new DataTable();
                                                                // The DataTableCollection indexer returns null when
                                                                // the reply has no UniqueID element. The later Rows
                                                                // access then throws, the empty catch swallows it,
                                                                // and no acknowledgement is sent for that reply.
                                                                tableUNId = dataSet1.Tables["UniqueID"];
                                                                // The first inferred table's name selects the mode
                                                                // through crFindMode's request mapping:
                                                                // OTA_HotelResModifyNotifRQ gives "A", OTA_CancelRQ
                                                                // gives "C", and any other name gives "N".
                                                                string CrResMode = crFindMode(dataSet1.Tables[0].TableName.ToString(), false);
                                                                // For "N" the ResStatus column of the
                                                                // OTA_HotelResNotifRQ table refines the mode.
                                                                // "Cancel" must match exactly to give "C", while
                                                                // "modify" in any letter case gives "A"; so "CANCEL"
                                                                // stays "N". A missing table or column throws and is
                                                                // swallowed below.
                                                                if (CrResMode == "N")
                                                                {
                                                                    DataTable tableResStatus = dataSet1.Tables["OTA_HotelResNotifRQ"];
                                                                    if (tableResStatus.Rows[0]["ResStatus"].ToString().Trim() == "Cancel")
                                                                        resMode = "C";
                                                                    else if (tableResStatus.Rows[0]["ResStatus"].ToString().Trim().ToUpper() == "MODIFY")
                                                                        resMode = "A";
                                                                    else
                                                                        resMode = CrResMode;
                                                                }
                                                                else
                                                                    resMode = CrResMode;

                                                                // Only the first UniqueID row's ID is acknowledged,
                                                                // even if the reply holds more than one.
                                                                string bookingId = tableUNId.Rows[0]["ID"].ToString().Trim();
                                                                string strAckXml = GenerateResponseXml(dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), bookingId, strHotelCode, resMode);

                                                                // The acknowledgement goes back to the same channel
                                                                // URL that served the fetch; its reply is not
                                                                // examined.
                                                                string strIFResponse = wHttpPost(strPostUrl, strAckXml);
                                                            }
                                                            catch (Exception exx)
                                                            {
                                                            }
                                                            finally
                                                            {
                                                            }
                                                        }
                                                    }
                                                }
                                                // Closes this property's connection before the next
                                                // row's connection string is assigned.
                                                objDb.wsCloseConnection();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        timer1.Enabled = true;

                                        eventLog1.WriteEntry("Reservation Fetch:" + ex.Message.ToString());
                                    }
                                    // Cleared after the try/catch, so a failed pass does not block
                                    // later ones.
                                    ResPosting = false;
                                }

                                // Recorded whether or not the pass succeeded, so a failing pass is
                                // retried only after another 60 s.
                                Xsystmr = getTimer();
                            }
                            timer1.Enabled = true;

                            // timer1 stays off for the second pass.
                            timer1.Enabled = false;
                            int Rntval = 0;
                            // 180 s between runs of the second pass.
                            Rntval = 180;
                            systmrStm = getTimer();
                            // Same midnight rule as the first pass: a negative difference zeroes
                            // XsystmrStm.
                            if (systmrStm - XsystmrStm <= 0) XsystmrStm = 0;
                            if (systmrStm - XsystmrStm > Rntval)
                            {
                                try
                                {
                                    // Its return value is not checked here, unlike the check at
                                    // the start of the tick.
                                    objDb.FnGetServerName();
                                    strRequest = string.Empty; strResponse = string.Empty; strEchoTkn = string.Empty;
                                    // STM rows only, without the PUSH_METHOD_IND filter used by
                                    // the other two passes.
                                    crSql = "SELECT * FROM YYINTM0100 WHERE COMPANY_ID='" + strCluster + "' AND CM_ID IN ('STM') AND A_IND=1";
                                    objDb.wsOpenConnection();
                                    DataTable dtCRSHotelDetails = objDb.wsGetRows(crSql);
                                    objDb.wsCloseConnection();
                                    string chgMode = "3";
                                    string ResPullMode = "", crEchoToken = "";
                                    if (dtCRSHotelDetails.Rows.Count > 0)
                                    {
                                        eventLog1.WriteEntry("SiteMinder Fetch Service Started");
                                        for (int i = 0; i < dtCRSHotelDetails.Rows.Count; i++)
                                        {
                                            crConString = "Server=" + dtCRSHotelDetails.Rows[i]["SR_N"].ToString().Trim() + ";Database=" + dtCRSHotelDetails.Rows[i]["DB_N"].ToString().Trim() + ";UID =" + dtCRSHotelDetails.Rows[i]["US_ID"].ToString().Trim() + "; Pwd=" + dtCRSHotelDetails.Rows[i]["US_PS"].ToString().Trim() + ";Max pool size=100;Pooling=yes;Connection Timeout=900;";
                                            objDb.wsConString = crConString;
                                            strGdsCode = dtCRSHotelDetails.Rows[i]["CM_ID"].ToString().Trim();

                                            strHotelCode = dtCRSHotelDetails.Rows[i]["INT_HOTEL_ID"].ToString().Trim();
                                            strPropertyId = dtCRSHotelDetails.Rows[i]["WIN_PROP_ID"].ToString().Trim();
                                            objDb.wsOpenConnection();

                                            crSql = "SELECT COMPANY_ID,INT_HOTEL_ID,G_USR,G_PWD,A_ID,CM_ID FROM YYINTM0105 WHERE COMPANY_ID='" + strPropertyId + "' AND INT_HOTEL_ID='" + strHotelCode + "' AND CM_ID ='" + strGdsCode + "' AND OFF_STATUS IS NULL AND RES_IND = 1";

                                            DataTable dtActiveHotel = objDb.wsGetRows(crSql);
                                            // chgMode is reset per property row and again per
                                            // account row, because the three-pass loop below
                                            // leaves it at "1".
                                            chgMode = "3";
                                            if (dtActiveHotel.Rows.Count > 0)
                                            {
                                                for (int k = 0; k < dtActiveHotel.Rows.Count; k++)
                                                {
                                                    chgMode = "3";
                                                    eventLog1.WriteEntry("Reservation Fetch Start HotelCode:-" + strHotelCode);
                                                    crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + strPropertyId + "' AND INT_HOTEL_ID ='" + strHotelCode + "' AND CM_ID='" + strGdsCode + "' AND A_IND=1 AND I_METH='RS'";
                                                    // This I_URL ('RS' method) receives every pull
                                                    // request made by fnGetXml for this account.
                                                    strPostUrl = objDb.wsGetVal(crSql);

                                                    XmlDocument xmlSendFetch = xmlBuildFetch(strPropertyId, dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), dtActiveHotel.Rows[k]["A_ID"].ToString().Trim(), strGdsCode.Trim(), objDb, strHotelCode);

                                                    // The date string feeds the echo token below, which
                                                    // is shared by every pull request for this account.
                                                    crSql = "SELECT CONVERT(VARCHAR,GETDATE(),112) +'.'+ REPLACE(CONVERT(VARCHAR,GETDATE(),108),':','.')";
                                                    string CrCurrDate = objDb.wsGetVal(crSql);

                                                    // The dots are removed, leaving fourteen digits, and
                                                    // the current millisecond (0 to 999, not padded) is
                                                    // appended, so the token is 15 to 17 characters; for
                                                    // example 27 ms appends "27".
                                                    crEchoToken = CrCurrDate.Replace(".", "") + System.DateTime.Now.Millisecond.ToString();
                                                    // Style 111 gives yyyy/mm/dd, joined to hh:mi:ss by
                                                    // a dot. Convert.ToDateTime parses it under the
                                                    // thread culture; if parsing fails the exception
                                                    // ends the pass in the catch below, and remaining
                                                    // properties wait for the next run.
                                                    crSql = "SELECT CONVERT(VARCHAR,GETDATE(),111) +'.'+ CONVERT(VARCHAR,GETDATE(),108)";
                                                    string CrTimeSp = objDb.wsGetVal(crSql);
                                                    dtTimeSpan = Convert.ToDateTime(CrTimeSp);
                                                    // chgMode was set to "3" for this account just
                                                    // above, so the three-request branch is the one
                                                    // taken.
                                                    if (chgMode == "")
                                                    {
                                                        ResPullMode = "Book";
                                                        fnGetXml(dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), strPropertyId.ToString().Trim(), dtActiveHotel.Rows[k]["A_ID"].ToString().Trim(), chgMode, ResPullMode, strPostUrl, crEchoToken, strGdsCode);
                                                    }
                                                    else if (chgMode == "1")
                                                    {
                                                        for (int cnt = 0; cnt < 2; cnt++)
                                                        {
                                                            if (cnt == 0)
                                                            {
                                                                chgMode = "";
                                                                ResPullMode = "Book";
                                                            }
                                                            else if (cnt == 1)
                                                            {
                                                                chgMode = "1";
                                                                ResPullMode = "Cancel";
                                                            }
                                                            fnGetXml(dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), strPropertyId.ToString().Trim(), dtActiveHotel.Rows[k]["A_ID"].ToString().Trim(), chgMode, ResPullMode, strPostUrl, crEchoToken, strGdsCode);
                                                        }
                                                    }
                                                    else if (chgMode == "2")
                                                    {
                                                        for (int cnt = 0; cnt < 2; cnt++)
                                                        {
                                                            if (cnt == 0)
                                                            {
                                                                chgMode = "";
                                                                ResPullMode = "Book";
                                                            }
                                                            else if (cnt == 1)
                                                            {
                                                                chgMode = "2";
                                                                ResPullMode = "Modify";
                                                            }
                                                            fnGetXml(dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), strPropertyId.ToString().Trim(), dtActiveHotel.Rows[k]["A_ID"].ToString().Trim(), chgMode, ResPullMode, strPostUrl, crEchoToken, strGdsCode);
                                                        }
                                                    }
                                                    else if (chgMode == "3")
                                                    {
                                                        // Three separate pulls are posted in order: "" for
                                                        // Book, "2" for Modify and "1" for Cancel. Each goes
                                                        // through fnGetXml with the same echo token and
                                                        // timestamp, and each forwards its own reply.
                                                        for (int cnt = 0; cnt < 3; cnt++)
                                                        {
                                                            if (cnt == 0)
                                                            {
                                                                chgMode = "";
                                                                ResPullMode = "Book";
                                                            }
                                                            else if (cnt == 1)
                                                            {
                                                                chgMode = "2";
                                                                ResPullMode = "Modify";
                                                            }
                                                            else if (cnt == 2)
                                                            {
                                                                chgMode = "1";
                                                                ResPullMode = "Cancel";
                                                            }
                                                            fnGetXml(dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), strPropertyId.ToString().Trim(), dtActiveHotel.Rows[k]["A_ID"].ToString().Trim(), chgMode, ResPullMode, strPostUrl, crEchoToken, strGdsCode);
                                                        }
                                                    }
                                                }
                                            }
                                            // Closes the property connection before the next
                                            // central row.
                                            objDb.wsCloseConnection();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    timer1.Enabled = true;

                                    eventLog1.WriteEntry("Reservation Fetch:" + ex.Message.ToString());
                                }

                                // Updated even when the pass threw, so the next attempt comes 180
                                // s later.
                                XsystmrStm = getTimer();
                            }
                            // Switched on again before the third pass, which does not switch it
                            // off.
                            timer1.Enabled = true;

                            int RchmgrVal = 0;
                            // 60 s between runs of the third pass.
                            RchmgrVal = 60;
                            systmrChmgr = getTimer();
                            // Same midnight rule: a stored value ahead of the clock is zeroed.
                            if (systmrChmgr - XsystmrChmgr <= 0) XsystmrChmgr = 0;
                            if (systmrChmgr - XsystmrChmgr > RchmgrVal)
                            {
                                if (!ResPostingChmgr)
                                {
                                    try
                                    {
                                        eventLog1.WriteEntry("Channel Manager Fetch Service Started");
                                        ResPostingChmgr = true;
                                        strRequest = string.Empty; strResponse = string.Empty; strEchoTkn = string.Empty;
                                        // Local to this pass, so it does not share state with the
                                        // second pass's chgMode.
                                        string chgMode = "3";
                                        string ResPullMode = "";
                                        // As in the STM block, the central database is named again
                                        // before YYINTM0100 is read.
                                        objDb.FnGetServerName();
                                        // RTR rows only, again without a PUSH_METHOD_IND value.
                                        crSql = "SELECT * FROM YYINTM0100 WHERE COMPANY_ID='" + strCluster + "' AND CM_ID IN ('RTR') AND A_IND=1 AND PUSH_METHOD_IND IS NULL";
                                        objDb.wsOpenConnection();
                                        DataTable dtCRSHotelDetails = objDb.wsGetRows(crSql);
                                        objDb.wsCloseConnection();
                                        if (dtCRSHotelDetails.Rows.Count > 0)
                                        {
                                            eventLog1.WriteEntry("Reservation Sync Started - Rate Tiger");
                                            for (int i = 0; i < dtCRSHotelDetails.Rows.Count; i++)
                                            {
                                                crConString = "Server=" + dtCRSHotelDetails.Rows[i]["SR_N"].ToString().Trim() + ";Database=" + dtCRSHotelDetails.Rows[i]["DB_N"].ToString().Trim() + ";UID =" + dtCRSHotelDetails.Rows[i]["US_ID"].ToString().Trim() + "; Pwd=" + dtCRSHotelDetails.Rows[i]["US_PS"].ToString().Trim() + ";Max pool size=100;Pooling=yes;Connection Timeout=900;";
                                                objDb.wsConString = crConString;
                                                strGdsCode = dtCRSHotelDetails.Rows[i]["CM_ID"].ToString().Trim();

                                                strHotelCode = dtCRSHotelDetails.Rows[i]["INT_HOTEL_ID"].ToString().Trim();
                                                strPropertyId = dtCRSHotelDetails.Rows[i]["WIN_PROP_ID"].ToString().Trim();

                                                objDb.wsOpenConnection();

                                                crSql = "SELECT COMPANY_ID,INT_HOTEL_ID,G_USR,G_PWD,A_ID,CM_ID FROM YYINTM0105 WHERE COMPANY_ID='" + strPropertyId + "' AND INT_HOTEL_ID='" + strHotelCode + "' AND CM_ID ='" + strGdsCode + "' AND OFF_STATUS IS NULL AND RES_IND = 1";

                                                DataTable dtActiveHotel = objDb.wsGetRows(crSql);
                                                // This is the same per-property reset as in the STM
                                                // block. The loop below leaves chgMode at "1", so it
                                                // is set again for each account row.
                                                chgMode = "3";
                                                if (dtActiveHotel.Rows.Count > 0)
                                                {
                                                    for (int k = 0; k < dtActiveHotel.Rows.Count; k++)
                                                    {
                                                        chgMode = "3";
                                                        eventLog1.WriteEntry("Reservation Fetch Rate Tiger HotelCode:-" + strHotelCode);
                                                        crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + strPropertyId + "' AND INT_HOTEL_ID ='" + strHotelCode + "' AND CM_ID='" + strGdsCode + "' AND A_IND=1 AND I_METH='RS'";
                                                        // The same 'RS' URL lookup as in the other passes;
                                                        // xmlBuildFetch_Chmgr posts to it and forwards any
                                                        // matching reply itself.
                                                        strPostUrl = objDb.wsGetVal(crSql);

                                                        // chgMode was just set to "3", so the three-request
                                                        // branch below is the one taken.
                                                        if (chgMode == "")
                                                        {
                                                            ResPullMode = "Commit";
                                                            xmlBuildFetch_Chmgr(dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), strHotelCode, strGdsCode, chgMode, "", strPostUrl);
                                                        }
                                                        else if (chgMode == "1")
                                                        {
                                                            for (int cnt = 0; cnt < 2; cnt++)
                                                            {
                                                                if (cnt == 0)
                                                                {
                                                                    chgMode = "";
                                                                    ResPullMode = "Commit";
                                                                }
                                                                else if (cnt == 1)
                                                                {
                                                                    chgMode = "1";
                                                                    ResPullMode = "Cancel";
                                                                }
                                                                xmlBuildFetch_Chmgr(dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), strHotelCode, strGdsCode, chgMode, "", strPostUrl);
                                                            }
                                                        }
                                                        else if (chgMode == "2")
                                                        {
                                                            for (int cnt = 0; cnt < 2; cnt++)
                                                            {
                                                                if (cnt == 0)
                                                                {
                                                                    chgMode = "";
                                                                    ResPullMode = "Commit";
                                                                }
                                                                else if (cnt == 1)
                                                                {
                                                                    chgMode = "2";
                                                                    ResPullMode = "Modify";
                                                                }
                                                                xmlBuildFetch_Chmgr(dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), strHotelCode, strGdsCode, chgMode, "", strPostUrl);
                                                            }

                                                        }
                                                        else if (chgMode == "3")
                                                        {
                                                            // Three pulls are posted in order: "" with ResStatus
                                                            // Commit, "2" with Modify and "1" with Cancel. Each
                                                            // call builds, posts and forwards in one go, with an
                                                            // empty echo token.
                                                            for (int cnt = 0; cnt < 3; cnt++)
                                                            {
                                                                if (cnt == 0)
                                                                {
                                                                    chgMode = "";
                                                                    ResPullMode = "Commit";
                                                                }
                                                                else if (cnt == 1)
                                                                {
                                                                    chgMode = "2";
                                                                    ResPullMode = "Modify";
                                                                }
                                                                else if (cnt == 2)
                                                                {
                                                                    chgMode = "1";
                                                                    ResPullMode = "Cancel";
                                                                }
                                                                xmlBuildFetch_Chmgr(dtActiveHotel.Rows[k]["G_USR"].ToString().Trim(), dtActiveHotel.Rows[k]["G_PWD"].ToString().Trim(), strHotelCode, strGdsCode, chgMode, "", strPostUrl);
                                                            }
                                                        }


                                                    }
                                                }
                                                objDb.wsCloseConnection();
                                            }

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        timer1.Enabled = true;

                                        eventLog1.WriteEntry("Reservation Fetch:" + ex.Message.ToString());
                                    }
                                    // Cleared after the try/catch, as in the first pass.
                                    ResPostingChmgr = false;
                                }

                                // Recorded even after a failure, so the next attempt waits another
                                // 60 s.
                                XsystmrChmgr = getTimer();
                            }
                            timer1.Enabled = true;

                            // Cleared so that the next tick can start a new round.
                            synStatus = false;

                            // A final close after the third pass, which may have left the last
                            // property's connection as the current one.
                            objDb.wsCloseConnection();
                        }
                        else
                            synStatus = false;
                    }
                }
                // Reached on every path through the try that does not throw, including the case
                // where synStatus blocked this tick.
                timer1.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any exception that escapes the passes switches the timer back on and clears
                // synStatus, so the next 10 s tick starts a new round.
                timer1.Enabled = true;
                synStatus = false;

                eventLog1.WriteEntry(ex.Message.ToString());
            }
        }
        private void timer2_Elapsed(object sender, ElapsedEventArgs e)
        {

            try
            {
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Fires every 30 s but does work only when FnGetServerName succeeds,
        /// clsDbUtil.StopInventory is not "1", and the interval from clsDbUtil.InvInterval has
        /// passed. InvInterval is in minutes and defaults to 10: "15" gives 900 s between runs. A
        /// non-numeric value throws in Convert.ToInt32, and the outer catch logs it on every tick.
        /// </summary>
        private void OnPartialInventory(object sender, ElapsedEventArgs e)
        {

            string crConString = "", strCluster = "", strHotelCode = "", strPropertyId = "", strGdsCode = "WS";
            DataTable dtCompanyList = new DataTable();

            int t2Int = 10;
            try
            {
                if (objDb.FnGetServerName())
                {
                    if (clsDbUtil.StopInventory != "1")
                    {
                        if (clsDbUtil.InvInterval != "") t2Int = Convert.ToInt32(clsDbUtil.InvInterval);
                        // Minutes are converted to seconds to match getTimer's scale: the default
                        // 10 gives 600.
                        int Rttime = t2Int * 60;
                        systmrInv = getTimer();
                        // Same midnight rule as the fetch passes: a stored value ahead of the
                        // clock is zeroed.
                        if (systmrInv - XsystmrInv <= 0) XsystmrInv = 0;
                        if (systmrInv - XsystmrInv > Rttime)
                        {
                            // Switched off only after the gate opens, so ticks that find the
                            // interval not yet passed leave the timer running.
                            timerInv.Enabled = false;

                            eventLog1.WriteEntry("Channel Manager Partial Inventory Post Started");
                            try
                            {
                                string Rstate = "";
                                strCluster = "WS";

                                // wins.xml beside the executable supplies SNM, DNM, USR and PWD in
                                // the first row of its first table. A missing or unreadable file
                                // throws into the catch below; the run still counts, because
                                // XsystmrInv is updated after the catch.
                                string crConfigFile = AppDomain.CurrentDomain.BaseDirectory + "\\wins.xml";
                                DataSet clusterConfig = new DataSet();
                                clusterConfig.ReadXml(crConfigFile);
                                DataTable dtClusterRec = new DataTable();
                                dtClusterRec = clusterConfig.Tables[0];
                                if ((dtClusterRec != null) && (dtClusterRec.Rows.Count > 0))
                                {
                                    string serverName = dtClusterRec.Rows[0]["SNM"].ToString();
                                    string dbName = dtClusterRec.Rows[0]["DNM"].ToString();
                                    string userName = dtClusterRec.Rows[0]["USR"].ToString();
                                    string password = dtClusterRec.Rows[0]["PWD"].ToString();
                                    // This central connection string has no pool or timeout
                                    // settings, unlike the property strings.
                                    crConString = "Server=" + serverName + ";Database=" + dbName + ";UID =" + userName + "; Pwd=" + password + ";";

                                    using (SqlConnection objclw = new SqlConnection(crConString))
                                    {
                                        using (SqlCommand cmdClw = new SqlCommand())
                                        {
                                            objclw.Open();
                                            cmdClw.Connection = objclw;
                                            try
                                            {
                                                // Lists every active channel row except E-INV and
                                                // OP. In SQL, CM_HOTEL_ID != '' is not true for
                                                // NULL, so rows with a NULL CM_HOTEL_ID are left out
                                                // as well.
                                                crSql = "SELECT * FROM YYINTM0100 WHERE COMPANY_ID='" + strCluster + "' AND A_IND=1  AND CM_HOTEL_ID !='' AND CM_ID NOT IN('E-INV','OP')";

                                                cmdClw.CommandText = crSql;
                                                SqlDataReader drClw = cmdClw.ExecuteReader();
                                                dtCompanyList.Load(drClw);
                                            }
                                            catch (Exception EX)
                                            {
                                                // A failed query leaves dtCompanyList empty, so no
                                                // properties are processed and the end message below
                                                // is not written.
                                                objclw.Close();
                                                cmdClw.Dispose();
                                            }
                                            objclw.Close();
                                            cmdClw.Dispose();
                                        }
                                    }
                                    if (dtCompanyList.Rows.Count > 0)
                                    {
                                        // Each property has its own try/catch, so one failing
                                        // database is logged and the loop goes on to the next row.
                                        for (int k = 0; k < dtCompanyList.Rows.Count; k++)
                                        {
                                            try
                                            {
                                                // Built from the central row's SR_N, DB_N, US_ID and
                                                // US_PS, with the same pool and timeout settings as
                                                // the fetch passes.
                                                crConString = "Server=" + dtCompanyList.Rows[k]["SR_N"].ToString().Trim() + ";Database=" + dtCompanyList.Rows[k]["DB_N"].ToString().Trim() + ";UID =" + dtCompanyList.Rows[k]["US_ID"].ToString().Trim() + "; Pwd=" + dtCompanyList.Rows[k]["US_PS"].ToString().Trim() + ";Max pool size=100;Pooling=yes;Connection Timeout=900;";
                                                eventLog1.WriteEntry("Property Name(Inventory):- " + dtCompanyList.Rows[k]["DB_N"].ToString().Trim());
                                                #region fulInv
                                                using (SqlConnection objCon = new SqlConnection(crConString))
                                                {
                                                    using (SqlCommand cmdWinDef = new SqlCommand())
                                                    {
                                                        objCon.Open();
                                                        cmdWinDef.Connection = objCon;
                                                        try
                                                        {
                                                            strGdsCode = dtCompanyList.Rows[k]["CM_ID"].ToString().Trim();
                                                            strHotelCode = dtCompanyList.Rows[k]["INT_HOTEL_ID"].ToString().Trim();
                                                            strPropertyId = dtCompanyList.Rows[k]["WIN_PROP_ID"].ToString().Trim();
                                                            // Added once and reused by every later query on this
                                                            // command for this property.
                                                            cmdWinDef.Parameters.AddWithValue("@COMPANY_ID", strPropertyId);
                                                            // Looks up YYINTM0102 in the property database's
                                                            // catalogue; if the table is missing no row comes
                                                            // back and the property is skipped without a log
                                                            // entry.
                                                            crSql = "SELECT OBJECT_ID FROM SYS.TABLES WHERE NAME = 'YYINTM0102'";
                                                            cmdWinDef.CommandText = crSql;

                                                            // DataTable.Load reads this reader to its end and
                                                            // closes it, which lets the same command run its
                                                            // next query on this connection.
                                                            SqlDataReader drCmCount = cmdWinDef.ExecuteReader();

                                                            DataTable dtCmCount = new DataTable();
                                                            dtCmCount.Load(drCmCount);
                                                            if (dtCmCount.Rows.Count > 0)
                                                            {
                                                                // Distinct channel and hotel code pairs configured
                                                                // with method 'RI' for this property; each pair gets
                                                                // one partial inventory call.
                                                                crSql = "SELECT DISTINCT(CM_ID),INT_HOTEL_ID FROM YYINTM0102 WHERE COMPANY_ID=@COMPANY_ID AND I_METH='RI' AND A_IND=1";
                                                                DataTable dtSelCmIndex = new DataTable();
                                                                cmdWinDef.CommandText = crSql;
                                                                drCmCount = cmdWinDef.ExecuteReader();
                                                                dtSelCmIndex.Load(drCmCount);
                                                                if (dtSelCmIndex.Rows.Count > 0)
                                                                {
                                                                    for (int m = 0; m < dtSelCmIndex.Rows.Count; m++)
                                                                    {

                                                                        // STH, STM and SNX each go to their own
                                                                        // ChannelManagerLib class; any other code goes to
                                                                        // GetInventoryCHMGR. Every class is given this
                                                                        // property's connection string, and Rstate keeps
                                                                        // only the return value of the last call.
                                                                        if (dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim() == "STH")
                                                                        {
                                                                            Rstate = new ChannelManagerLib.GetInventorySTH() { crConString = crConString }.crInvSTHPartial(strPropertyId, dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmIndex.Rows[m]["INT_HOTEL_ID"].ToString().Trim());
                                                                        }
                                                                        else if (dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim() == "STM")
                                                                        {
                                                                            Rstate = new ChannelManagerLib.GetInventorySTM() { crConString = crConString }.crInvSTMPartial(strPropertyId, dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmIndex.Rows[m]["INT_HOTEL_ID"].ToString().Trim());
                                                                        }
                                                                        else if (dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim() == "SNX")
                                                                        {
                                                                            Rstate = new ChannelManagerLib.clsSyncInventorySNX() { crConString = crConString }.crInvSNXPartial(strPropertyId, dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmIndex.Rows[m]["INT_HOTEL_ID"].ToString().Trim());
                                                                        }
                                                                        else
                                                                        {
                                                                            Rstate = new ChannelManagerLib.GetInventoryCHMGR() { crConString = crConString }.crInvCHMGRPartial(strPropertyId, dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmIndex.Rows[m]["INT_HOTEL_ID"].ToString().Trim());
                                                                        }

                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch (Exception EX)
                                                        {
                                                            // Swallows errors in this property's queries or
                                                            // library calls without logging them; the using
                                                            // blocks also dispose the connection and command.
                                                            objCon.Close();
                                                            cmdWinDef.Dispose();
                                                        }
                                                        objCon.Close();
                                                        cmdWinDef.Dispose();
                                                    }
                                                }
                                                #endregion
                                            }
                                            catch (Exception ex)
                                            {
                                                // Reached by errors thrown outside the inner try,
                                                // such as a failed Open on the property connection.
                                                eventLog1.WriteEntry(ex.ToString());
                                            }
                                        }
                                        eventLog1.WriteEntry("Partial Inventory Post End");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs a failure in reading wins.xml or in the central query; both
                                // statements after the catch still run.
                                eventLog1.WriteEntry(ex.ToString());
                                timerInv.Enabled = true;
                            }

                            // Switched back on and the run time recorded whether or not the run
                            // succeeded, so the next attempt waits a full interval.
                            timerInv.Enabled = true;
                            XsystmrInv = getTimer();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Error:-" + ex.ToString());
                timerInv.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on the same 30 s ticks and the same FnGetServerName and StopInventory checks as
        /// OnPartialInventory, but with a fixed 1800 s gate. For each property it pushes full
        /// inventory ('RI') and rates ('RT') with the "F" argument, only when the property's
        /// LAST_INV_DT is earlier than FO_CONTROL.CUR_DT. InvInterval is still parsed, so a
        /// non-numeric value stops this handler too.
        /// </summary>
        private void OnFullInventory(object sender, ElapsedEventArgs e)
        {

            string crConString = "", strCluster = "", strHotelCode = "", strPropertyId = "", strGdsCode = "WS";
            DataTable dtCompanyList = new DataTable();

            int t2Int = 10;
            try
            {
                if (objDb.FnGetServerName())
                {
                    if (clsDbUtil.StopInventory != "1")
                    {
                        if (clsDbUtil.InvInterval != "") t2Int = Convert.ToInt32(clsDbUtil.InvInterval);
                        // 30 × 60 = 1800 s. If the last full run was recorded at 10:00:00 (36000),
                        // the next one starts on the first tick after 10:30:00 (37800).
                        int Rttime =30 * 60;
                        systmrInvFull = getTimer();
                        // Same midnight rule: a stored value ahead of the clock is zeroed.
                        if (systmrInvFull - XsystmrInvFull <= 0) XsystmrInvFull = 0;
                        if (systmrInvFull - XsystmrInvFull > Rttime)
                        {
                            // Switched off only once the gate has opened, as in the partial
                            // handler.
                            timerInvFull.Enabled = false;

                            eventLog1.WriteEntry("Channel Manager Full Inventory Post Started");
                            try
                            {
                                string Rstate = "";
                                strCluster = "WS";

                                // Same wins.xml source and first-row layout as the partial
                                // handler.
                                string crConfigFile = AppDomain.CurrentDomain.BaseDirectory + "\\wins.xml";
                                DataSet clusterConfig = new DataSet();
                                clusterConfig.ReadXml(crConfigFile);
                                DataTable dtClusterRec = new DataTable();
                                dtClusterRec = clusterConfig.Tables[0];
                                if ((dtClusterRec != null) && (dtClusterRec.Rows.Count > 0))
                                {
                                    string serverName = dtClusterRec.Rows[0]["SNM"].ToString();
                                    string dbName = dtClusterRec.Rows[0]["DNM"].ToString();
                                    string userName = dtClusterRec.Rows[0]["USR"].ToString();
                                    string password = dtClusterRec.Rows[0]["PWD"].ToString();
                                    crConString = "Server=" + serverName + ";Database=" + dbName + ";UID =" + userName + "; Pwd=" + password + ";";

                                    using (SqlConnection objclw = new SqlConnection(crConString))
                                    {
                                        using (SqlCommand cmdClw = new SqlCommand())
                                        {
                                            objclw.Open();
                                            cmdClw.Connection = objclw;
                                            try
                                            {
                                                // Same property list as the partial handler: active
                                                // rows with a non-NULL, non-empty CM_HOTEL_ID,
                                                // excluding E-INV and OP.
                                                crSql = "SELECT * FROM YYINTM0100 WHERE COMPANY_ID='" + strCluster + "' AND A_IND=1  AND CM_HOTEL_ID !='' AND CM_ID NOT IN('E-INV','OP')";

                                                cmdClw.CommandText = crSql;
                                                SqlDataReader drClw = cmdClw.ExecuteReader();
                                                dtCompanyList.Load(drClw);
                                            }
                                            catch (Exception EX)
                                            {
                                                objclw.Close();
                                                cmdClw.Dispose();
                                            }
                                            objclw.Close();
                                            cmdClw.Dispose();
                                        }
                                    }
                                    if (dtCompanyList.Rows.Count > 0)
                                    {
                                        for (int k = 0; k < dtCompanyList.Rows.Count; k++)
                                        {
                                            try
                                            {
                                                crConString = "Server=" + dtCompanyList.Rows[k]["SR_N"].ToString().Trim() + ";Database=" + dtCompanyList.Rows[k]["DB_N"].ToString().Trim() + ";UID =" + dtCompanyList.Rows[k]["US_ID"].ToString().Trim() + "; Pwd=" + dtCompanyList.Rows[k]["US_PS"].ToString().Trim() + ";Max pool size=100;Pooling=yes;Connection Timeout=900;";
                                                eventLog1.WriteEntry("Property Name(Inventory):- " + dtCompanyList.Rows[k]["DB_N"].ToString().Trim());
                                                #region fulInv
                                                using (SqlConnection objCon = new SqlConnection(crConString))
                                                {
                                                    using (SqlCommand cmdWinDef = new SqlCommand())
                                                    {
                                                        objCon.Open();
                                                        cmdWinDef.Connection = objCon;
                                                        try
                                                        {
                                                            strGdsCode = dtCompanyList.Rows[k]["CM_ID"].ToString().Trim();
                                                            strHotelCode = dtCompanyList.Rows[k]["INT_HOTEL_ID"].ToString().Trim();
                                                            strPropertyId = dtCompanyList.Rows[k]["WIN_PROP_ID"].ToString().Trim();
                                                            // These three parameters serve the YYINTM0105 date
                                                            // query; the later queries use only @COMPANY_ID.
                                                            cmdWinDef.Parameters.AddWithValue("@COMPANY_ID", strPropertyId);
                                                            cmdWinDef.Parameters.AddWithValue("@INT_HOTEL_ID", strHotelCode);
                                                            cmdWinDef.Parameters.AddWithValue("@CM_ID", strGdsCode);
                                                            crSql = "SELECT OBJECT_ID FROM SYS.TABLES WHERE NAME = 'YYINTM0102'";
                                                            cmdWinDef.CommandText = crSql;

                                                            SqlDataReader drCmCount = cmdWinDef.ExecuteReader();

                                                            DataTable dtCmCount = new DataTable();
                                                            dtCmCount.Load(drCmCount);
                                                            if (dtCmCount.Rows.Count > 0)
                                                            {
                                                                string cr_CURR_CM_DT = "", cr_CUR_DT = "";
                                                                // Takes LAST_INV_DT for this property, hotel and
                                                                // channel as yyyy/mm/dd, or yesterday's server date
                                                                // when it is NULL. With no matching row
                                                                // ExecuteScalar returns null, Convert.ToString gives
                                                                // "", and Convert.ToDateTime("") throws, so the
                                                                // inner catch skips the property without logging.
                                                                crSql = "SELECT ISNULL(CONVERT(VARCHAR,LAST_INV_DT,111),CONVERT(VARCHAR,GETDATE()-1,111)) AS CURRDT FROM YYINTM0105 WHERE COMPANY_ID=@COMPANY_ID  AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID";
                                                                cmdWinDef.CommandText = crSql;
                                                                cr_CURR_CM_DT = Convert.ToString(cmdWinDef.ExecuteScalar());
                                                                // The property's current date from FO_CONTROL, in
                                                                // the same yyyy/mm/dd form.
                                                                crSql = "SELECT CONVERT(VARCHAR,CUR_DT,111) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID=@COMPANY_ID ";
                                                                cmdWinDef.CommandText = crSql;
                                                                cr_CUR_DT = Convert.ToString(cmdWinDef.ExecuteScalar());
                                                                // Only dates are compared, since both strings hold
                                                                // no time. If LAST_INV_DT is the day before CUR_DT
                                                                // the full push runs; if they are equal, or the
                                                                // stored date is later, the property is skipped for
                                                                // this run.
                                                                if (Convert.ToDateTime(cr_CURR_CM_DT) < Convert.ToDateTime(cr_CUR_DT))
                                                                {
                                                                    // One full inventory call per distinct 'RI' channel
                                                                    // and hotel code pair, with the same dispatch by
                                                                    // code as the partial handler but through the
                                                                    // full-run methods.
                                                                    crSql = "SELECT DISTINCT(CM_ID),INT_HOTEL_ID FROM YYINTM0102 WHERE COMPANY_ID=@COMPANY_ID AND I_METH='RI' AND A_IND=1";
                                                                    DataTable dtSelCmIndex = new DataTable();
                                                                    cmdWinDef.CommandText = crSql;
                                                                    drCmCount = cmdWinDef.ExecuteReader();
                                                                    dtSelCmIndex.Load(drCmCount);
                                                                    if (dtSelCmIndex.Rows.Count > 0)
                                                                    {
                                                                        for (int m = 0; m < dtSelCmIndex.Rows.Count; m++)
                                                                        {

                                                                            if (dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim() == "STH")
                                                                            {
                                                                                Rstate = new ChannelManagerLib.GetInventorySTH() { crConString = crConString }.crInvSTH(strPropertyId, dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmIndex.Rows[m]["INT_HOTEL_ID"].ToString().Trim(), "F");
                                                                            }
                                                                            else if (dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim() == "STM")
                                                                            {
                                                                                Rstate = new ChannelManagerLib.GetInventorySTM() { crConString = crConString }.crInvSTM(strPropertyId, dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmIndex.Rows[m]["INT_HOTEL_ID"].ToString().Trim(), "F");
                                                                            }
                                                                            else if (dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim() == "SNX")
                                                                            {
                                                                                Rstate = new ChannelManagerLib.clsSyncInventorySNX() { crConString = crConString }.crInvSNX(strPropertyId, dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmIndex.Rows[m]["INT_HOTEL_ID"].ToString().Trim(), "F");
                                                                            }
                                                                            else
                                                                            {
                                                                                Rstate = new ChannelManagerLib.GetInventoryCHMGR() { crConString = crConString }.crInvCHMGR(strPropertyId, dtSelCmIndex.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmIndex.Rows[m]["INT_HOTEL_ID"].ToString().Trim(), "F");
                                                                            }

                                                                        }
                                                                    }
                                                                    // Rate messages go out per distinct 'RT' pair, even
                                                                    // when no 'RI' rows were found. STH, STM and SNX
                                                                    // have their own classes, and any other code goes to
                                                                    // GetRateMsgCHMGR.
                                                                    crSql = "SELECT DISTINCT(CM_ID),INT_HOTEL_ID FROM YYINTM0102 WHERE COMPANY_ID=@COMPANY_ID AND I_METH='RT' AND A_IND=1";
                                                                    DataTable dtSelCmRt = new DataTable();
                                                                    cmdWinDef.CommandText = crSql;
                                                                    drCmCount = cmdWinDef.ExecuteReader();
                                                                    dtSelCmRt.Load(drCmCount);
                                                                    for (int m = 0; m < dtSelCmRt.Rows.Count; m++)
                                                                    {

                                                                        if (dtSelCmRt.Rows[m]["CM_ID"].ToString().Trim() == "STH")
                                                                        {
                                                                            Rstate = new ChannelManagerLib.GetRateMsgSTH() { crConString = crConString }.crRateMsgSTH(strPropertyId, dtSelCmRt.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmRt.Rows[m]["INT_HOTEL_ID"].ToString().Trim(), "F");
                                                                        }
                                                                        else if (dtSelCmRt.Rows[m]["CM_ID"].ToString().Trim() == "STM")
                                                                        {
                                                                            Rstate = new ChannelManagerLib.GetRateMsgSTM() { crConString = crConString }.crRateMsgSTM(strPropertyId, dtSelCmRt.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmRt.Rows[m]["INT_HOTEL_ID"].ToString().Trim(), "F");
                                                                        }
                                                                        else if (dtSelCmRt.Rows[m]["CM_ID"].ToString().Trim() == "SNX")
                                                                        {
                                                                            Rstate = new ChannelManagerLib.clsSyncRateSNX() { crConString = crConString }.crRateMsgSNX(strPropertyId, dtSelCmRt.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmRt.Rows[m]["INT_HOTEL_ID"].ToString().Trim(), "F");
                                                                        }
                                                                        else
                                                                        {
                                                                            Rstate = new ChannelManagerLib.GetRateMsgCHMGR() { crConString = crConString }.crRateMsgCHMGR(strPropertyId, dtSelCmRt.Rows[m]["CM_ID"].ToString().Trim(), dtSelCmRt.Rows[m]["INT_HOTEL_ID"].ToString().Trim(), "F");
                                                                        }

                                                                    }

                                                                }
                                                            }
                                                        }
                                                        catch (Exception EX)
                                                        {
                                                            // Errors here, including an unparseable date, end
                                                            // this property's work silently; the loop continues
                                                            // with the next property.
                                                            objCon.Close();
                                                            cmdWinDef.Dispose();
                                                        }
                                                        objCon.Close();
                                                        cmdWinDef.Dispose();
                                                    }
                                                }
                                                #endregion
                                            }
                                            catch (Exception ex)
                                            {
                                                // Reached by errors outside the inner try, such as a
                                                // failed connection open.
                                                eventLog1.WriteEntry(ex.ToString());
                                            }
                                        }
                                        eventLog1.WriteEntry("Full Inventory Post End");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs a wins.xml or central-query failure; the statements after
                                // the catch still record the run.
                                eventLog1.WriteEntry(ex.ToString());
                                timerInvFull.Enabled = true;
                            }

                            // Switched back on and the time recorded after every gated run, so a
                            // failed run waits another 1800 s.
                            timerInvFull.Enabled = true;
                            XsystmrInvFull = getTimer();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Error:-" + ex.ToString());
                timerInv.Enabled = true;
            }
        }

        /// <summary>
        /// Returns the wall-clock seconds since local midnight, fractional part included:
        /// 14:30:15.5 gives 52215.5. The value drops back near 0 at midnight, which is why each
        /// gate zeroes a stored value that is ahead of it.
        /// </summary>
        private double getTimer()
        {
            DateTime dtnow = new DateTime();
            dtnow = System.DateTime.Now.ToLocalTime();

            DateTime dttoday = new DateTime();
            dttoday = System.DateTime.Today.ToLocalTime();

            System.TimeSpan xa = new System.TimeSpan();
            xa = dtnow - dttoday;
            double sX = 0;
            sX = xa.TotalSeconds;
            return sX;

        }

        private string fnGetConnectionString()
        {
            string crConString = "";

            return crConString;
        }
        private void PartialInventoryPost()
        {

            try
            {

            }
            catch (Exception ex)
            {

            }


        }

        /// <summary>
        /// Returns the I_URL for the given company, hotel, channel code and method from the
        /// database named by crConString. The connection is opened and closed inside the call, and
        /// crSql is overwritten on the way.
        /// </summary>
        public string crSelectPostURL(string crCompId, string crGDSCode, string HotelCode, string crResMethod, string crConString)
        {
            string crRetVal = string.Empty;
            crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID ='" + HotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND I_METH='" + crResMethod + "'";

            objDb.wsOpenConnection(crConString);
            string crInitURL = objDb.wsGetVal(crSql);
            objDb.wsCloseConnection();

            crRetVal = crInitURL;

            return crRetVal;

        }
        /// <summary>
        /// Builds an OTA_FetchBookingsRQ with the account's user and password under Authentication
        /// and fAid as the Location's LocationId. If YYINTT0100 has a non-empty WEBREF_1 for this
        /// company, hotel and channel, the latest one goes in as LastBookingReceived UniqueId;
        /// otherwise FetchLastBooking is added. The query uses objDb's current connection, which
        /// the caller must already have opened.
        /// </summary>
        public XmlDocument xmlBuildFetch(string crCompanyID, string fUsr, string fPwd, string fAid, string strGdsCode, clsDbUtil objDb, string strHotelCode)
        {
            XmlDocument xmlretval = new XmlDocument();
            string lastDt = string.Empty;
            try
            {

                // The subquery finds the latest C_DT among rows with a non-empty WEBREF_1 for this
                // channel; the outer query returns WEBREF_1 from the rows at that C_DT, filtered
                // only by company and hotel, and Rows[0] is used if several match.
                crSql = " SELECT WEBREF_1 FROM YYINTT0100 WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + strHotelCode + "' AND C_DT IN( " +
                " SELECT MAX(C_DT) FROM YYINTT0100 WHERE COMPANY_ID='" + crCompanyID + "' " +
                " AND WEBREF_1 IS NOT NULL AND WEBREF_1 <> '' AND INT_HOTEL_ID='" + strHotelCode + "' AND CM_ID ='" + strGdsCode + "')"; DataTable dtRes = objDb.wsGetRows(crSql);

                // ChildNodes[0] is null on a new document, and InsertBefore with a null reference
                // node appends, so the declaration becomes the first node.
                xmlretval.InsertBefore(xmlretval.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xmlretval.ChildNodes[0]);

                XmlElement ndBaseElemRQ = xmlretval.CreateElement("OTA_FetchBookingsRQ");
                xmlretval.AppendChild(ndBaseElemRQ);

                XmlElement ndSubElem = xmlretval.CreateElement("Authentication");
                ndBaseElemRQ.AppendChild(ndSubElem);

                XmlElement ndSubElemNode = xmlretval.CreateElement("Username");
                ndSubElemNode.InnerText = fUsr.Trim();
                ndSubElem.AppendChild(ndSubElemNode);

                ndSubElemNode = xmlretval.CreateElement("Password");
                ndSubElemNode.InnerText = fPwd.Trim();
                ndSubElem.AppendChild(ndSubElemNode);

                XmlElement ndSecondLev = xmlretval.CreateElement("Location");

                ndSecondLev.SetAttribute("LocationId", fAid.Trim());
                ndBaseElemRQ.AppendChild(ndSecondLev);

                // Rows.Count is zero when no earlier booking reference is stored, and the request
                // then asks for the last booking instead.
                if (dtRes.Rows.Count > 0)
                {
                    lastDt = dtRes.Rows[0]["WEBREF_1"].ToString().Trim();
                    XmlElement ndSubLev = xmlretval.CreateElement("LastBookingReceived");
                    ndSubLev.SetAttribute("UniqueId", lastDt);
                    ndSecondLev.AppendChild(ndSubLev);
                }
                else
                {
                    XmlElement ndSubLev = xmlretval.CreateElement("FetchLastBooking");
                    ndSecondLev.AppendChild(ndSubLev);
                }


            }
            catch (Exception ex)
            { }

            // An exception leaves the document as far as it was built when the error happened.
            return xmlretval;

        }

        /// <summary>
        /// Builds the acknowledgement: a reservations_notif root holding username, password and
        /// hotel_id, and one reservation_notif with the booking id, a booking_status and the status
        /// text "Success".
        /// </summary>
        public string GenerateResponseXml(string fUsr, string fPwd, string BookingId, string strHotelCode, string ResMode)
        {
            XmlDocument xmlretval = new XmlDocument();
            string lastDt = string.Empty;
            try
            {

                xmlretval.InsertBefore(xmlretval.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xmlretval.ChildNodes[0]);

                XmlElement xmlbase = xmlretval.CreateElement("reservations_notif");
                xmlretval.AppendChild(xmlbase);

                XmlElement ndSubElemNode = xmlretval.CreateElement("username");
                ndSubElemNode.InnerText = fUsr.Trim();
                xmlbase.AppendChild(ndSubElemNode);

                ndSubElemNode = xmlretval.CreateElement("password");
                ndSubElemNode.InnerText = fPwd.Trim();
                xmlbase.AppendChild(ndSubElemNode);

                ndSubElemNode = xmlretval.CreateElement("hotel_id");
                ndSubElemNode.InnerText = strHotelCode;
                xmlbase.AppendChild(ndSubElemNode);

                XmlElement xmlrootBritin = xmlretval.CreateElement("reservation_notif");
                xmlbase.AppendChild(xmlrootBritin);


                XmlElement ndBaseElemId = xmlretval.CreateElement("id");
                ndBaseElemId.InnerText = BookingId;
                xmlrootBritin.AppendChild(ndBaseElemId);

                XmlElement ndBaseElemStatus = xmlretval.CreateElement("booking_status");
                // "N" gives New, "A" gives Modify and "C" gives Cancel; any other letter leaves
                // booking_status empty.
                if (ResMode == "N")
                    ndBaseElemStatus.InnerText = "New";
                if (ResMode == "A")
                    ndBaseElemStatus.InnerText = "Modify";
                if (ResMode == "C")
                    ndBaseElemStatus.InnerText = "Cancel";
                xmlrootBritin.AppendChild(ndBaseElemStatus);


                XmlElement ndBaseElemStatus1 = xmlretval.CreateElement("status");
                ndBaseElemStatus1.InnerText = "Success";
                xmlrootBritin.AppendChild(ndBaseElemStatus1);

            }
            catch (Exception ex)
            { }

            // OuterXml includes the processing instruction, so the string starts with the XML
            // declaration.
            return xmlretval.OuterXml.ToString();
        }

        /// <summary>
        /// Appends a message to LogFile/iHGDSSyncLogFile.txt under the base directory, creating the
        /// folder and file when needed. The lock keeps concurrent timer threads from writing at the
        /// same time; any exception is swallowed, so logging never interrupts the caller.
        /// </summary>
        public void LogFileErr_2(string Logerrors)
        {
            string pth = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string filepth = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHGDSSyncLogFile.txt";
            try
            {
                lock (logFileLock)
                {

                    if (!Directory.Exists(pth))
                        Directory.CreateDirectory(pth);

                    if (!File.Exists(filepth))
                    {
                        using (StreamWriter strmWrtr = File.CreateText(filepth))
                        {
                            // On creation the header holds the new file's last write time and its
                            // path, then the message.
                            strmWrtr.WriteLine(File.GetLastWriteTime(filepth) + Environment.NewLine + filepth +
                                Environment.NewLine + Logerrors);
                        }
                    }
                    else
                    {
                        // Later entries are prefixed with "Date :" and the current local time.
                        File.AppendAllText(filepth, "Date :" + DateTime.Now +
                            Environment.NewLine + Logerrors);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Builds the SOAP OTA_ReadRQ pull request with a WS-Security UsernameToken. TimeStamp
        /// comes from the dtTimeSpan field, which the caller must set first. The user and password
        /// are XML-escaped; other values are joined in unescaped, so a code containing &lt; or
        /// &amp; gives XML that fails to load in fnGetXml, and that pull is skipped.
        /// </summary>
        public string xmlBuildFetch_STMDR(string fUsr, string fPwd, string fAid, string strGdsCode, string FetXmlType, string crEchoTkn)
        {
            XmlDocument xmlretval = new XmlDocument();
            StringBuilder strBuilder = new StringBuilder();
            string lastDt = string.Empty;
            // The zzz part is the machine's local offset: a time of 14:03:27 on a machine at
            // UTC+05:30 ends in T14:03:27.000+05:30.
            string Rstate = dtTimeSpan.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
            try
            {
                strBuilder.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                strBuilder.Append("<soap:Header>");
                strBuilder.Append("<wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
                strBuilder.Append("<wsse:UsernameToken>");
                strBuilder.Append("<wsse:Username>" + System.Security.SecurityElement.Escape(fUsr) + "</wsse:Username>");
                strBuilder.Append("<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + System.Security.SecurityElement.Escape(fPwd) + "</wsse:Password>");
                strBuilder.Append("</wsse:UsernameToken>");
                strBuilder.Append("</wsse:Security>");
                strBuilder.Append("</soap:Header>");
                strBuilder.Append("<soap:Body>");
                // crEchoTkn is inserted as given; the second fetch pass supplies its digit-only
                // token here.
                strBuilder.Append("<OTA_ReadRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" Version=\"1.0\" TimeStamp=\"" + Rstate + "\" EchoToken=\"" + crEchoTkn + "\">");
                strBuilder.Append("<POS>");
                strBuilder.Append("<Source>");
                strBuilder.Append("<RequestorID Type=\"22\" ID=\"WINHMS\"/>");
                strBuilder.Append("</Source>");
                strBuilder.Append("</POS>");
                strBuilder.Append("<ReadRequests>");
                // fAid is the A_ID of the YYINTM0105 account row, sent as the HotelCode.
                strBuilder.Append("<HotelReadRequest HotelCode=\"" + fAid + "\">");
                // "" asks for Book, "1" for Cancel and "2" for Modify, while "3" selects
                // undelivered reservations of any status; any other value writes no
                // SelectionCriteria at all.
                if (FetXmlType.ToString() == "")
                    strBuilder.Append("<SelectionCriteria SelectionType=\"Undelivered\" ResStatus=\"Book\" />");
                else if (FetXmlType.ToString() == "1")
                    strBuilder.Append("<SelectionCriteria SelectionType=\"Undelivered\" ResStatus=\"Cancel\" />");
                else if (FetXmlType.ToString() == "2")
                    strBuilder.Append("<SelectionCriteria SelectionType=\"Undelivered\" ResStatus=\"Modify\" />");
                else if (FetXmlType.ToString() == "3")
                    strBuilder.Append("<SelectionCriteria SelectionType=\"Undelivered\"/>");
                strBuilder.Append("</HotelReadRequest>");
                strBuilder.Append("</ReadRequests>");
                strBuilder.Append("</OTA_ReadRQ>");
                strBuilder.Append("</soap:Body>");
                strBuilder.Append("</soap:Envelope>");
            }
            catch (Exception ex)
            { }

            return strBuilder.ToString();
        }
        /// <summary>
        /// Builds an OTA_ReadRQ pull request, posts it to _postUrl and forwards a reply containing
        /// "ReservationsList" to objDb.PostURL, all within one call. The return value is the
        /// request text; the third fetch pass does not read it.
        /// </summary>
        public string xmlBuildFetch_Chmgr(string fUsr, string fPwd, string HotelCode, string strGdsCode, string FetXmlType, string crEchoTkn,string _postUrl)
        {
            XmlDocument xmlretval = new XmlDocument();
            try
            {

                xmlretval.InsertBefore(xmlretval.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xmlretval.ChildNodes[0]);

                XmlElement xmlBase = xmlretval.CreateElement("OTA_ReadRQ");
                // xmlns is set as a plain attribute on an element created without a namespace, so
                // it appears in the output as written.
                xmlBase.SetAttribute("xmlns", "http://service.pull.reservation.rtc.erevmax.com");
                xmlretval.AppendChild(xmlBase);

                XmlElement xmlPos = xmlretval.CreateElement("POS");
                xmlBase.AppendChild(xmlPos);
                XmlElement xmlSource = xmlretval.CreateElement("Source");
                xmlPos.AppendChild(xmlSource);
                XmlElement xmlRequestorID = xmlretval.CreateElement("RequestorID");
                xmlRequestorID.SetAttribute("ID", "DummyPMS");
                xmlSource.AppendChild(xmlRequestorID);
                XmlElement xmlBookingChannel = xmlretval.CreateElement("BookingChannel");
                xmlSource.AppendChild(xmlBookingChannel);
                XmlElement xmlCompanyName = xmlretval.CreateElement("CompanyName");
                xmlCompanyName.InnerText = "DummyChannel";
                xmlBookingChannel.AppendChild(xmlCompanyName);
                // AppendChild on a node that is already in the tree moves it rather than copying
                // it, and these are already the only children, so the structure does not change.
                xmlPos.AppendChild(xmlSource);
                xmlBase.AppendChild(xmlPos);

                XmlElement xmlReadRequests = xmlretval.CreateElement("ReadRequests");
                XmlElement xmlHotelRead = xmlretval.CreateElement("HotelReadRequest");
                xmlHotelRead.SetAttribute("HotelCode", HotelCode);
                xmlReadRequests.AppendChild(xmlHotelRead);
                XmlElement xmlSelCri = xmlretval.CreateElement("SelectionCriteria");
                // "" maps to Commit, "1" to Cancel, "2" to Modify and "3" to All; any other value
                // writes no ResStatus attribute.
                if (FetXmlType.ToString() == "")
                    xmlSelCri.SetAttribute("ResStatus", "Commit");
                else if (FetXmlType.ToString() == "1")
                    xmlSelCri.SetAttribute("ResStatus", "Cancel");
                else if (FetXmlType.ToString() == "2")
                    xmlSelCri.SetAttribute("ResStatus", "Modify");
                else if (FetXmlType.ToString() == "3")
                    xmlSelCri.SetAttribute("ResStatus", "All");
                xmlSelCri.SetAttribute("SelectionType", "Undelivered");
                // Start and Duration are fixed values written into every request.
                xmlSelCri.SetAttribute("Start", "2023-01-01");
                xmlSelCri.SetAttribute("Duration", "1");
                xmlHotelRead.AppendChild(xmlSelCri);
                xmlBase.AppendChild(xmlReadRequests);

                string res = "";
                try
                {
                    // wHttpPost logs and returns "" on HTTP failures; other exceptions are dropped
                    // by the empty catch, so a failed pull does not stop the caller's loop.
                    res = wHttpPost(_postUrl, xmlretval.OuterXml.Trim());
                    if (res != "")
                    {
                        // An ordinal, case-sensitive check: a reply without the exact text
                        // ReservationsList is not forwarded.
                        if(res.Contains("ReservationsList"))
                        {
                            res = wHttpPost(objDb.PostURL, res);
                            eventLog1.WriteEntry("Reservation Fetch End HotelCode:-" + HotelCode);
                        }
                    }
                    
                }
                catch (Exception ex)
                {

                }

            }
            catch (Exception ex)
            { }
            // For an XmlDocument, InnerXml is the whole document including the declaration.
            return xmlretval.InnerXml.ToString();
        }
        /// <summary>
        /// Loads the SOAP text from xmlBuildFetch_STMDR into a document, so malformed text throws
        /// in LoadXml and the pull is skipped. A well-formed request is posted to _postUrl, and a
        /// reply containing "ReservationsList" is forwarded to objDb.PostURL; every error is
        /// swallowed.
        /// </summary>
        private void fnGetXml(string User, string Psw, string CompID, string Aid, string fetXmlType, string _Mode,string _postUrl,string EchoToken,string GDSCode)
        {
            XmlDocument xmlRes = new XmlDocument();
            string strReq = string.Empty;
            string strRes = string.Empty;
            string Posturl = "";
            try
            {
                xmlRes.LoadXml(xmlBuildFetch_STMDR(User, Psw, Aid, GDSCode, fetXmlType,EchoToken));
                string res = "";
                try
                {
                    res = wHttpPost(_postUrl, xmlRes.OuterXml.Trim());
                    if (res != "")
                    {
                        if (res.Contains("ReservationsList"))
                        {
                            res = wHttpPost(objDb.PostURL, res);
                            // Logged under Aid, the account's A_ID, rather than the property's
                            // INT_HOTEL_ID.
                            eventLog1.WriteEntry("Reservation Fetch End HotelCode:-" + Aid);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            { 
                    
            }

        }


        /// <summary>
        /// Maps an OTA message name to "N", "A" or "C". The false branch matches request names
        /// (…RQ) and the true branch matches response names (…RS); anything unmatched gives "N".
        /// For example, "OTA_CancelRQ" gives "C" with false but "N" with true.
        /// </summary>
        private string crFindMode(string crTblName, bool blnMFlag)
        {
            string crRetVal = string.Empty;
            if (!blnMFlag)
                switch (crTblName)
                {
                    case "OTA_HotelResNotifRQ":
                        crRetVal = "N";
                        break;
                    case "OTA_HotelResModifyNotifRQ":
                        crRetVal = "A";
                        break;
                    case "OTA_CancelRQ":
                        crRetVal = "C";
                        break;
                    default:
                        crRetVal = "N";
                        break;
                }
            else
                switch (crTblName)
                {
                    case "OTA_HotelResNotifRS":
                        crRetVal = "N";
                        break;
                    case "OTA_HotelResModifyNotifRS":
                        crRetVal = "A";
                        break;
                    case "OTA_CancelRS":
                        crRetVal = "C";
                        break;
                    default:
                        crRetVal = "N";
                        break;
                }

            return crRetVal;

        }


        /// <summary>
        /// Posts wParam as UTF-8 XML and returns the body on 200 OK, or "" on any other status or
        /// WebException, recording the outcome in wHttpRespCode and wHttpRespMessage. Exceptions of
        /// other types, such as UriFormatException for an empty URL, are not caught here and reach
        /// the caller.
        /// </summary>
        private string wHttpPost(string wURL, string wParam)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var httpRequest = (HttpWebRequest)WebRequest.Create(wURL);
                // KeepAlive off closes the connection after each call, so no connection is reused
                // between posts.
                httpRequest.KeepAlive = false;
                httpRequest.Method = "POST";
                httpRequest.ContentType = "text/xml; charset=utf-8";
                try
                {
                    Byte[] bt = Encoding.UTF8.GetBytes(wParam);
                    Stream st = null;
                    // ContentLength is the UTF-8 byte count, not the character count: "é" counts
                    // as 2.
                    httpRequest.ContentLength = bt.Length;

                    st = httpRequest.GetRequestStream();
                    st.Write(bt, 0, bt.Length);
                    st.Close();

                    HttpWebResponse objHttpWebResponse = null;
                    // HttpWebRequest throws WebException for error statuses, so the non-OK branch
                    // below is reached only for other statuses that come back without throwing,
                    // such as 202 or 204.
                    objHttpWebResponse = (HttpWebResponse)httpRequest.GetResponse();
                    if (objHttpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader sr = new StreamReader(objHttpWebResponse.GetResponseStream());
                        string results = sr.ReadToEnd();
                        sr.Close();

                        // An enum's GetHashCode is its underlying value, so OK becomes "200".
                        wHttpRespCode = objHttpWebResponse.StatusCode.GetHashCode().ToString();
                        wHttpRespMessage = objHttpWebResponse.StatusCode.ToString();
                        objHttpWebResponse.Close();

                        return results;
                    }
                    else
                    {
                        wHttpRespCode = objHttpWebResponse.StatusCode.GetHashCode().ToString();
                        wHttpRespMessage = objHttpWebResponse.StatusCode.ToString();
                        objHttpWebResponse.Close();
                        eventLog1.WriteEntry("Post Error 1:- Status Not Ok wHttpRespCode ="+ wHttpRespCode+ " wHttpRespMessage="+ wHttpRespMessage);
                        return "";
                    }
                }
                catch (WebException ex)
                {
                    eventLog1.WriteEntry("Post Error 2:-"+ex.Message.ToString()+" URL:-"+ wURL);
                    // GetBaseException returns the innermost exception. A WebException that wraps
                    // an inner exception therefore has a different type name here, and the else
                    // branch records "999".
                    if (ex.GetBaseException().GetType().Name == "WebException")
                    {
                        // For a protocol error the response carries the status, e.g. a 500 reply
                        // gives "500". Without a response, "999" and the message are recorded
                        // instead.
                        if (ex.Response != null)
                        {
                            wHttpRespCode = ((HttpWebResponse)ex.Response).StatusCode.GetHashCode().ToString();
                            wHttpRespMessage = ((HttpWebResponse)ex.Response).StatusCode.ToString();
                            eventLog1.WriteEntry("Post Error 3:- wHttpRespCode =" + wHttpRespCode + " wHttpRespMessage=" + wHttpRespMessage);
                        }
                        else
                        {
                            wHttpRespCode = "999";
                            // Single quotes are stripped from the stored message.
                            wHttpRespMessage = ex.Message.Replace("'", "").ToString();
                            eventLog1.WriteEntry("Post Error 4:- wHttpRespCode =" + wHttpRespCode + " wHttpRespMessage=" + wHttpRespMessage);
                        }
                        return "";
                    }
                    else
                    {
                        wHttpRespCode = "999";
                        wHttpRespMessage = ex.Message.ToString();
                        eventLog1.WriteEntry("Post Error 5:- wHttpRespCode =" + wHttpRespCode + " wHttpRespMessage=" + wHttpRespMessage);

                        return "";
                    }
                }
            }
            catch (WebException ex)
            {
                wHttpRespCode = "999";
                wHttpRespMessage = ex.Message.ToString();
                eventLog1.WriteEntry("Post Error 6:- wHttpRespCode =" + wHttpRespCode + " wHttpRespMessage=" + wHttpRespMessage);
                return "";
            }
        }

        /// <summary>
        /// components stays null in this class, so only the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates eventLog1 and sets ServiceName to "Service1", a name separate from the event
        /// source and log that the constructor registers.
        /// </summary>
        private void InitializeComponent()
        {
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();

            this.ServiceName = "Service1";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();

        }
    }
}
