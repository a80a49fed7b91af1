/*
 * Sends room availability for one hotel to a channel endpoint as OTA_HotelAvailNotifRQ SOAP
 * requests, and keeps the local balance and log tables in step with what was sent. crInvSTM
 * rebuilds availability for every active, mapped room type, for up to 400 days ahead, from room
 * position data. crInvSTMPartial resends only days whose stored balance differs or was flagged.
 * Both build a scratch OTA document, read it back through a DataSet, merge consecutive equal days
 * into ranges, and hand enveloped batches to a posting helper that logs the traffic and records
 * the outcome. All methods share the objDb connection wrapper and the crSql field, and crConString
 * has to be set first.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Text;
using System.Net.Http;
using wsInit;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Threading;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using CommonFunction;
using System.Collections;
using EncryptDecypt;
using System.Diagnostics;
using System.Linq;
namespace ChannelManagerLib
{
    #region GetInventory
    /// <summary>
    /// Instances carry state from one call to the next: the connection held by objDb, the last SQL
    /// text in crSql, and the date-order flag IsDBool. crConString has to be assigned before
    /// delInvRec, crInvSTMPartial or crInvSTM run, because each of them opens objDb with it.
    /// </summary>
    public class GetInventorySTM
    {
        #region variable

        /// <summary>
        /// One connection wrapper per instance. The sync methods open it with crConString and
        /// reopen it inside their loops. They also pass this same object to the posting helpers as
        /// objDbInr, so the helpers' log writes run on the connection the caller opened.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        clsCrsConfig objConfig = new clsCrsConfig();
        /// <summary>
        /// Scratch SQL text that every method overwrites before each query, the posting helpers
        /// included. Its value only means something between the assignment and the call that runs
        /// it.
        /// </summary>
        private string crSql = string.Empty;
        /// <summary>
        /// Set to true when the current culture's short date pattern starts with D and to false
        /// when it starts with M. A pattern starting with any other letter leaves whatever an
        /// earlier call stored. crInvSTM reads it to pick the format used to split each day's date.
        /// </summary>
        private bool IsDBool = false;
        /// <summary>
        /// Database-side timestamp formatted with milliseconds and UTC offset. Both sync methods
        /// set it after reading the time, and their batching steps copy it into invTimeSpan.
        /// </summary>
        private string crTimeSpan = string.Empty;
        /// <summary>
        /// Chooses how the posting helpers keep a response. True, as initialised, writes it to the
        /// database log under tag IS. False saves it as an XML file in the monthly InventoryXml
        /// folder instead.
        /// </summary>
        private bool isEnableDbLog = true;
        /// <summary>
        /// Static, so LogFileErr_2 is serialized across every instance in the process, not only
        /// within one object.
        /// </summary>
        private static readonly object logFileLock = new object();
        #endregion variable

        /// <summary>
        /// Connection string for every database call in the class. It is also handed to the GMT
        /// offset lookup, the database logger and clsGDSInterSTM, so it has to be set before any
        /// public method runs.
        /// </summary>
        public string crConString { get; set; }

        #region GetInventory

        /// <summary>
        /// THIS METHOD IS USED TO DELETE INVENTORY RECORDS BEFORE GET INVENTORY 
        /// </summary>
        public void delInvRec(string crCompId, string crGDSCode, string crLocId)
        {
            try
            {
                // RES_MAX of the active CR_GDS row for this company and code gives the number of
                // days ahead to clear. ISNULL turns a NULL value into 0.
                crSql = "SELECT ISNULL(RES_MAX,0) AS RES_MAX FROM CR_GDS WHERE COMPANY_ID='" + crCompId.Trim() + "' AND G_CODE='" + crGDSCode.Trim() + "' AND A_IND=1 ";
                objDb.wsOpenConnection(crConString);
                int crNoDays = objDb.wsGetInt(crSql);
                // A day count of zero or less skips the delete entirely, so nothing is removed.
                if (crNoDays > 0)
                {

                    // Deletes CR_B_LAT rows dated from one day before now to crNoDays after now.
                    // Only room types that are active in CR_ROOM_TYPE, have C_IND other than 1 and
                    // are mapped to this code in CR_GDS_RT are affected. For example, RES_MAX 30
                    // clears rows from yesterday through 30 days ahead. GETDATE() keeps its time
                    // of day through the day arithmetic, so neither edge of the window falls at
                    // midnight.
                    crSql = "DELETE FROM CR_B_LAT WHERE COMPANY_ID='" + crCompId.Trim() + "' AND LOC_ID='" + crLocId.Trim() + "' AND TRN_DT BETWEEN GETDATE()-1 AND GETDATE() + " + crNoDays + " AND ROOM_TY IN (SELECT ROOM_TY_ID FROM CR_ROOM_TYPE WHERE COMPANY_ID='" + crCompId.Trim() + "' AND LOC_ID='" + crLocId.Trim() + "' AND A_IND=1 AND C_IND <> 1 AND ROOM_TY_ID IN(SELECT RM_TY FROM CR_GDS_RT WHERE COMPANY_ID='" + crCompId.Trim() + "' AND LOC_ID='" + crLocId.Trim() + "' AND G_CODE='" + crGDSCode.Trim() + "' AND A_IND=1)) AND G_CODE='" + crGDSCode  + "'" ;
                    // wsInsert is the call used here to run this DELETE statement, as it is for
                    // the UPDATE and DELETE statements elsewhere in the class.
                    objDb.wsInsert(crSql);
                }
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception that carries only the original message, so callers
                // lose the original exception type and stack trace.
                throw new Exception(ex.Message.ToString());
            }
        }
        /// <summary>
        /// Sends only the days that changed. Each row from fnGetPartialInventoryData is compared
        /// with the stored YYINTT0102 balance, the new balance is written, and the days that differ
        /// are posted in merged ranges through fnRMInvPost_Batch with Mode P. Returns an empty
        /// string after posting or when the hotel has no L_UID. Returns "Inventory not applicable"
        /// when fnCheckAvailInv is not 1, "Records Not Available" when no day qualifies, and the
        /// full exception text on failure.
        /// </summary>
        public string crInvSTMPartial(string crCompId, string crGDSCode, string crHotelCode)
        {
            string crHotelGDSID = string.Empty;
            string crStrRoomId = string.Empty;
            string crUserName = string.Empty;
            string crPassword = string.Empty;
            int crNodays = 0;
            string HotelCode = "";
            // yyyyMMdd cut to its first six characters leaves year and month. The posting helpers
            // use the same monthly suffix in their log folder names.
            string crCurDBDt = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
            string FileNameSync = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\InventoryXml\\Inv_" + crCurDBDt;
            string crResponse = "";
            string crCurDtTime = "";
            string crResponse_cur;
            // Collects one entry for each YYINTT0103 log row written in this run. The whole list
            // goes to every fnRMInvPost_Batch call, which marks each entry with 0 or 1 according
            // to that post's outcome.
            List<clsInvDetailsLog> lstInventory = new List<clsInvDetailsLog>();

            clsInvDetailsLog objInInvDetLog = null;
            bool IsInvDetailTblAvail = false;
            try
            {
                clsCommonData objValidate = new clsCommonData();
                bool bExistInvAvail = false;

                objDb.wsOpenConnection(crConString);
                // Only a result of exactly 1 lets the sync run. Any other value skips straight to
                // "Inventory not applicable".
                int iInvApply = objValidate.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb);
                CommonFunction.GreenwichMeanTime GMT = new CommonFunction.GreenwichMeanTime();
                // The offset setting from fnGetGMTTime feeds fnGetGMT below, which yields SQL text
                // rather than a computed date.
                string gmt = GMT.fnGetGMTTime(crCompId, crConString, "1");
                if (iInvApply == 1)
                {

                    // Refreshes the shared IsDBool from the thread culture. A pattern starting
                    // with M sets false and one starting with D sets true. Any other start, such
                    // as y, leaves the value from an earlier call.
                    string szDateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                    if (szDateFormat.Substring(0, 1).ToString().ToUpper() == "M")
                    {
                        IsDBool = false;
                    }
                    else if (szDateFormat.Substring(0, 1).ToString().ToUpper() == "D")
                    {
                        IsDBool = true;
                    }

                    // An active YYINTM0101 row supplies L_UID and RES_MAX. Without one,
                    // crHotelGDSID stays empty, nothing is built or sent, and the method closes
                    // the connection and returns an empty string.
                    crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                    DataTable crHotel = objDb.wsGetRows(crSql);
                    if (crHotel.Rows.Count != 0)
                    {
                        crHotelGDSID = crHotel.Rows[0]["L_UID"].ToString().Trim();
                        crNodays = Convert.ToInt32(crHotel.Rows[0]["RES_MAX"]);
                    }
                    //Convert GMT time to UTC time
                    string strGMT = "";
                    // timeReq is SQL text, not a date. It is spliced into SELECT statements,
                    // INSERT value lists and UPDATE assignments throughout, so the database
                    // evaluates it at each use, and C_DT, U_DT and log times can differ by the
                    // time between statements.
                    string timeReq = GMT.fnGetGMT(GreenwichMeanTime.wGMT.wUTCNOW, gmt, ref strGMT);
                    crSql = "SELECT " + timeReq + " AS CURDT";
                    // crCurDtTime keeps the database's text form of that moment. Its date part
                    // before the first space is the cutoff for which days are sent, and the whole
                    // string goes to the posting helper as strCurDt.
                    crCurDtTime = objDb.wsGetVal(crSql);
                    DateTime QueryDt = Convert.ToDateTime(crCurDtTime);
                    // crTimeSpan gets ISO-style text with milliseconds and offset. timeSpanMsgId
                    // holds only hours, minutes and seconds and becomes the EchoToken of the
                    // scratch document, which is read back locally rather than posted.
                    crTimeSpan = QueryDt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    string timeSpanMsgId = QueryDt.ToString("HHmmss");
                    // Only a row with both A_IND=1 and INV_IND=1 supplies credentials. G_USR and
                    // G_PWD become the WS-Security username and password, and A_ID becomes the
                    // HotelCode attribute. With no such row all three stay empty, and the message
                    // is still built with empty values.
                    crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT FROM YYINTM0105 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND INV_IND=1";
                    DataTable crHotelInfo = objDb.wsGetRows(crSql);
                    if (crHotelInfo.Rows.Count > 0)
                    {
                        crStrRoomId = crHotelInfo.Rows[0]["G_USR"].ToString().Trim();
                        crPassword = crHotelInfo.Rows[0]["G_PWD"].ToString().Trim();
                        HotelCode = crHotelInfo.Rows[0]["A_ID"].ToString().Trim();
                    }

                    // Scratch OTA document that gathers one AvailStatusMessage per qualifying day.
                    // It is read back through a DataSet further down to merge days into ranges;
                    // the request actually posted is built separately as text.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.InsertBefore(xmlDoc.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), xmlDoc.ChildNodes[0]);

                    XmlElement RootNode = xmlDoc.CreateElement("OTA_HotelAvailNotifRQ");
                    RootNode.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                    RootNode.SetAttribute("Version", "1.000");
                    RootNode.SetAttribute("EchoToken", timeSpanMsgId);

                    xmlDoc.AppendChild(RootNode); ;

                    if (crHotelGDSID.Trim() != "")
                    {
                        XmlElement RmInvNode = xmlDoc.CreateElement("AvailStatusMessages");
                        RmInvNode.SetAttribute("HotelCode", HotelCode.Trim());
                        RootNode.AppendChild(RmInvNode);
                        string strCurDt = "";
                        string[] strRtNowDt = crCurDtTime.Split(' ');
                        strCurDt = strRtNowDt[0];
                        DataTable crInvRecord = new DataTable();
                        // strCurDt is the date text before the first space of crCurDtTime. Each
                        // row that fnGetPartialInventoryData returns is read for STATUS_DT,
                        // ROOM_TY_ID and ROOMS.
                        crInvRecord = objValidate.fnGetPartialInventoryData(crCompId, objDb, crHotelCode, crGDSCode, strCurDt);
                        if (crInvRecord != null)
                        {
                            if (crInvRecord.Rows.Count > 0)
                            {

                                #region Create Inventory SOAP message
                                DataTable dtInvHotelroomTypes = new DataTable();
                                dtInvHotelroomTypes = crInvRecord;
                                if (dtInvHotelroomTypes != null)
                                {
                                    if (dtInvHotelroomTypes.Rows.Count > 0)
                                    {
                                        string crTrnDT = "";
                                        string crRoomTyId = "";
                                        string crRoomTyCnt = "";
                                        bool isError = false;
                                        // iInvExternal is declared outside the loop, so it keeps
                                        // the previous row's A_IND until a found row overwrites
                                        // it. A missing row sets isError instead, which already
                                        // forces the day to be sent.
                                        int iInvExternal = 0;
                                        for (int i = 0; i < dtInvHotelroomTypes.Rows.Count; i++)
                                        {
                                            crTrnDT = dtInvHotelroomTypes.Rows[i]["STATUS_DT"].ToString().Trim();
                                            crRoomTyId = dtInvHotelroomTypes.Rows[i]["ROOM_TY_ID"].ToString().Trim();
                                            crRoomTyCnt = dtInvHotelroomTypes.Rows[i]["ROOMS"].ToString().Trim();
                                            // Convert.ToInt16 throws for text that is not a whole
                                            // number from -32768 to 32767. That exception is not
                                            // caught in the loop and ends the whole run through
                                            // the outer catch.
                                            int InvRooms = Convert.ToInt16(crRoomTyCnt);
                                            int iRoomBLAT = 0;
                                            DataTable dtInvItem = new DataTable();
                                            // Reads the stored balance and flag for this company,
                                            // hotel, room type, CM_ID and STATUS_DT, matching
                                            // TRN_DT against the text value. The connection is
                                            // reopened for each row before the read.
                                            crSql = "SELECT ISNULL(BAL_RM,0) AS BAL_RM,ISNULL(A_IND,0) AS A_IND  FROM YYINTT0102 WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND ROOM_TY='" + crRoomTyId + "' AND CM_ID='" + crGDSCode + "' AND TRN_DT='" + crTrnDT + "'";
                                            objDb.wsOpenConnection(crConString);
                                            dtInvItem = objDb.wsGetRows(crSql);
                                            // A missing row, or a BAL_RM or A_IND that cannot be
                                            // converted to Int16, sets isError, so the day is
                                            // treated as changed.
                                            try
                                            {
                                                if (dtInvItem.Rows.Count > 0)
                                                {
                                                    isError = false;
                                                    iInvExternal = Convert.ToInt16(dtInvItem.Rows[0]["A_IND"].ToString());
                                                    iRoomBLAT = Convert.ToInt16(dtInvItem.Rows[0]["BAL_RM"].ToString());
                                                }
                                                else
                                                {
                                                    isError = true;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                isError = true;
                                            }

                                            DateTime dToDate = Convert.ToDateTime(crTrnDT);
                                            DateTime ToTrnDate = Convert.ToDateTime(strCurDt);
                                            // A day is sent when the stored BAL_RM differs from
                                            // ROOMS, when no stored value could be read, or when
                                            // A_IND is 1, the flag fnRMInvPost_Batch_Full_Inv
                                            // writes after a post that was not confirmed. Example:
                                            // ROOMS 7 against BAL_RM 7 with A_IND 0 is skipped,
                                            // while BAL_RM 6, or A_IND 1, sends 7.
                                            if (iRoomBLAT != InvRooms || isError || iInvExternal == 1)
                                            {
                                                // Days before the cutoff are neither sent nor
                                                // stored, whatever the comparison found. Both texts
                                                // are parsed with Convert.ToDateTime under the
                                                // current culture.
                                                if (dToDate >= ToTrnDate)
                                                {
                                                    // Negative counts are sent and stored as 0. The
                                                    // YYINTT0103 row below logs the unclamped ROOMS
                                                    // text, so ROOMS -2 gives BookingLimit 0, BAL_RM 0
                                                    // and a logged count of -2.
                                                    if (InvRooms < 0)
                                                        InvRooms = 0;

                                                    //Inventory

                                                    XmlElement InvNode = xmlDoc.CreateElement("AvailStatusMessage");
                                                    InvNode.SetAttribute("BookingLimit", InvRooms.ToString());
                                                    RmInvNode.AppendChild(InvNode);

                                                    XmlElement InvTentNode = xmlDoc.CreateElement("StatusApplicationControl");
                                                    string hotelId = dtInvHotelroomTypes.Rows[i]["ROOM_TY_ID"].ToString().Trim(); ;
                                                    string aplsId = hotelId;
                                                    // The local ROOM_TY_ID is translated to the
                                                    // channel's code by fnGetRoomTypeMapCode, and the
                                                    // message carries only that mapped code.
                                                    aplsId = objValidate.fnGetRoomTypeMapCode(crCompId, crHotelCode, crGDSCode, aplsId, objDb);
                                                    InvTentNode.SetAttribute("InvTypeCode", aplsId.Trim());
                                                    // Start and End hold the same day, with any slashes
                                                    // in STATUS_DT turned into dashes. The merge step
                                                    // below later widens End across consecutive equal
                                                    // days.
                                                    InvTentNode.SetAttribute("Start", crTrnDT.Replace('/', '-'));
                                                    InvTentNode.SetAttribute("End", crTrnDT.Replace('/', '-'));
                                                    InvNode.AppendChild(InvTentNode);
                                                    // Set only here, so bExistInvAvail tells whether at
                                                    // least one day passed both checks above.
                                                    bExistInvAvail = true;
                                                    // No stored row yet: a new YYINTT0102 row is
                                                    // inserted with the clamped count, CM_ID as creator
                                                    // and updater, timeReq for both times and A_IND
                                                    // NULL.
                                                    if (dtInvItem.Rows.Count == 0)
                                                    {
                                                    //Insert Inv Record
                                                    crSql = " INSERT INTO YYINTT0102 (COMPANY_ID,INT_HOTEL_ID,CM_ID,ROOM_TY,TRN_DT,BAL_RM,C_BY,C_DT,U_BY,U_DT,A_IND)"
                                                   + "VALUES('" + crCompId.Trim() + "','" + crHotelCode + "','" + crGDSCode + "', '" + crRoomTyId + "','" + crTrnDT + "', " + InvRooms + ",'" + crGDSCode + "'," + timeReq + ",'" + crGDSCode + "'," + timeReq + ",NULL)";
                                            }

                                                // Existing row: only BAL_RM and U_DT change, so an
                                                // A_IND of 1 stays in place after this update.
                                                if (dtInvItem.Rows.Count > 0)
                                                {
                                                    //Update Inv Record
                                                    crSql = " UPDATE YYINTT0102 SET BAL_RM = " + InvRooms + ",U_DT=" + timeReq + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() + "' AND ROOM_TY='" + crRoomTyId + "' AND CM_ID='" + crGDSCode + "' AND TRN_DT= '" + crTrnDT + "'";
                                                }
                                                // crSql holds exactly one of the two statements
                                                // above, because the stored-row count is either zero
                                                // or positive. The balance is written before any
                                                // post, so it is stored whatever the post's outcome.
                                                objDb.wsInsert(crSql);
                                                try
                                                {
                                                    //Log Inventory Details
                                                    crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                                    // Checks sys.objects for a YYINTT0103 table on every
                                                    // qualifying day. When the table is absent, no
                                                    // detail row is written and IsInvDetailTblAvail
                                                    // stays false, which tells fnRMInvPost_Batch to skip
                                                    // the detail updates.
                                                    int crRecCount = objDb.wsGetInt(crSql);
                                                    string strCurDTInvDet = "";
                                                    if (crRecCount > 0)
                                                    {
                                                        IsInvDetailTblAvail = true;
                                                        crSql = "SELECT " + timeReq;
                                                        strCurDTInvDet = objDb.wsGetVal(crSql);                                   
                                                        objInInvDetLog = new clsInvDetailsLog();
                                                        // S_NO is one more than the largest number already
                                                        // stored for the same company, hotel, CM_ID, room
                                                        // type and date, starting at 1 when none exist.
                                                        // Example: rows 1 and 2 present gives 3.
                                                        crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 " +
                                                                 "WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() + "' AND CM_ID='" + crGDSCode + "'  AND ROOM_TY='" + crRoomTyId + "' AND TRN_DT= '" + crTrnDT + "'";
                                                        int iCRLogNextId = objDb.wsGetInt(crSql);
                                                        iCRLogNextId = iCRLogNextId + 1;
                                                        // The INSERT gives no column list, so its thirteen
                                                        // values rely on YYINTT0103's column order. The
                                                        // sixth and thirteenth values both receive
                                                        // strCurDTInvDet, the database's value of timeReq
                                                        // read just before.
                                                        crSql = " INSERT INTO YYINTT0103 VALUES('" + crCompId.Trim() + "','" + crHotelCode.Trim() +
                                                            "','" + crGDSCode + "', '" + crRoomTyId + "','" + crTrnDT + "','" + strCurDTInvDet + "'," + iCRLogNextId + ", " + crRoomTyCnt + ",NULL," +
                                                            "'" + crGDSCode + "'," + timeReq + ",'" + crGDSCode + "','" + strCurDTInvDet + "')";
                                                        objDb.wsInsert(crSql);
                                                        // The entry keeps the key fields and S_NO of the row
                                                        // just written, which crUpdateInvLatDetails receives
                                                        // after each post.
                                                        objInInvDetLog.ChmgrId = crGDSCode;
                                                        objInInvDetLog.CompanyId = crCompId;
                                                        objInInvDetLog.HotelCode = crHotelCode;
                                                        objInInvDetLog.LogDate = strCurDTInvDet;
                                                        objInInvDetLog.RoomTyId = crRoomTyId;
                                                        objInInvDetLog.SNo = iCRLogNextId;
                                                        objInInvDetLog.TrnDate = crTrnDT;
                                                        lstInventory.Add(objInInvDetLog);
                                                    }
                                                }
                                                catch (Exception ex)
                                                { }
                                                }
                                            }
                                        }
                                    }
                                }
                                #endregion Create Inventory SOAP message
                            }
                        }
                        else
                        {
                            // bExistInvAvail is still false on this path, so the check below
                            // replaces this text with "Records Not Available" before returning.
                            crResponse = "Records not available";
                        }
                        // No day qualified, so the method returns before any request is built or
                        // posted.
                        if (bExistInvAvail == false)
                        {
                            crResponse = "Records Not Available";
                            return crResponse;
                        }

                        // InnerXml cannot be empty here because the root element was appended
                        // above, so this block runs whenever a day has qualified.
                        if (xmlDoc != null && xmlDoc.InnerXml.ToString() != "")
                        {
                            StringReader sreader = new StringReader(xmlDoc.InnerXml.ToString());
                            DataSet InvResObj = new DataSet();
                            // DataSet.ReadXml infers one table per repeated element. The
                            // AvailStatusMessage and StatusApplicationControl rows line up by
                            // index, because each message holds exactly one control element.
                            InvResObj.ReadXml(sreader);

                            DataTable dtInvStManControl = new DataTable();
                            DataTable dtInvMesage = new DataTable();
                            string StartDate = "";
                            string EndDate = "";
                            string InvTypeCode = "";
                            string InvTypexCode = "";
                            string InvBookingLimitBulk = "";
                            int BookingLimitBulk = 0;
                            int BookingLimitBulkPrev = 0;
                            string InvTypexCodePrev = "";
                            string InvBookingLimit = "";
                            string StartDatePrev = "";
                            string EndDatePrev = "";
                            DateTime EndDateRef = DateTime.Now;
                            DateTime EndDatePrevRef = DateTime.Now;
                            DataTable dtInv = new DataTable();
                            dtInv.Columns.Add("RmTy");
                            dtInv.Columns.Add("StartDt");
                            dtInv.Columns.Add("EndDt");
                            dtInv.Columns.Add("RmCount");

                            DataRow dr = null;
                            dtInvStManControl = InvResObj.Tables["StatusApplicationControl"];
                            dtInvMesage = InvResObj.Tables["AvailStatusMessage"];
                            // Folds consecutive days into ranges. A row extends the last range
                            // only when its booking limit and type code equal the last range's and
                            // its End is exactly one day after that range's End. Example for one
                            // type with limits 5, 5, 5 and 3 on days d to d+3: ranges d..d+2 at 5
                            // and d+3..d+3 at 3. Rows keep fnGetPartialInventoryData's order, so
                            // types that alternate are not merged.
                            for (int i = 0; i < dtInvMesage.Rows.Count; i++)
                            {
                                InvBookingLimit = dtInvMesage.Rows[i]["BookingLimit"].ToString().Trim();
                                InvTypeCode = dtInvStManControl.Rows[i]["InvTypeCode"].ToString().Trim();
                                StartDate = dtInvStManControl.Rows[i]["Start"].ToString().Trim();
                                EndDate = dtInvStManControl.Rows[i]["End"].ToString().Trim();
                                BookingLimitBulk = Convert.ToInt32(InvBookingLimit);
                                // Convert.ToDateTime parses the dashed date under the current
                                // culture. Text it cannot read throws and ends the run in the
                                // outer catch.
                                EndDateRef = Convert.ToDateTime(EndDate);

                                if (i == 0)
                                {
                                    dr = dtInv.NewRow();
                                    dr[0] = InvTypeCode;
                                    dr[1] = StartDate;
                                    dr[2] = EndDate;
                                    dr[3] = InvBookingLimit;
                                    dtInv.Rows.Add(dr);
                                    BookingLimitBulkPrev = BookingLimitBulk;
                                    InvTypexCodePrev = InvTypeCode;
                                    EndDatePrevRef = Convert.ToDateTime(EndDate).AddDays(1);
                                }
                                else
                                {
                                    if (BookingLimitBulkPrev == BookingLimitBulk && InvTypexCodePrev == InvTypeCode)
                                    {
                                        if (EndDatePrevRef == EndDateRef)
                                        {
                                            // Extending only rewrites EndDt; the range keeps the
                                            // StartDt and booking limit it had when it was first
                                            // added.
                                            dtInv.Rows[dtInv.Rows.Count - 1][2] = EndDate;
                                            EndDatePrevRef = Convert.ToDateTime(EndDate).AddDays(1);
                                        }
                                        else
                                        {
                                            dr = dtInv.NewRow();
                                            dr[0] = InvTypeCode;
                                            dr[1] = StartDate;
                                            dr[2] = EndDate;
                                            dr[3] = InvBookingLimit;
                                            dtInv.Rows.Add(dr);
                                            BookingLimitBulkPrev = BookingLimitBulk;
                                            InvTypexCodePrev = InvTypeCode;
                                            EndDatePrevRef = Convert.ToDateTime(EndDate).AddDays(1);
                                        }
                                    }
                                    else
                                    {

                                        dr = dtInv.NewRow();
                                        dr[0] = InvTypeCode;
                                        dr[1] = StartDate;
                                        dr[2] = EndDate;
                                        dr[3] = InvBookingLimit;
                                        dtInv.Rows.Add(dr);
                                        BookingLimitBulkPrev = BookingLimitBulk;
                                        InvTypexCodePrev = InvTypeCode;
                                        EndDatePrevRef = Convert.ToDateTime(EndDate).AddDays(1);
                                    }
                                }


                            }
                            // Each SOAP request carries at most 500 merged ranges.
                            int intbatchSize = 500;
                            int intSkipRecCount = 0;
                            StringBuilder procSOAPMsg = new StringBuilder();
                            string invTimeSpan = "";
                            XmlDocument xmlSOAPMsg = new XmlDocument();
                            string logTimeSpanMsgId = "";
                            // 500 or fewer ranges go out in a single request; larger sets are
                            // split by the else branch.
                            if (dtInv.Rows.Count <= intbatchSize)
                            {
                                invTimeSpan = crTimeSpan;
                                // The token joins year, month, day, hour and second of QueryDt
                                // with the current millisecond, none zero-padded and without
                                // minutes. It reaches fnRMInvPost_Batch as TknNo.
                                logTimeSpanMsgId = QueryDt.Year.ToString() + QueryDt.Month.ToString() + QueryDt.Day.ToString() + QueryDt.Hour.ToString() + QueryDt.Second.ToString() + DateTime.Now.Millisecond.ToString();
                                // fnCreateRmInvSoapMsg returns the envelope opened down to
                                // AvailStatusMessages. The ranges are appended inside it, and
                                // fnCreateRmInvEndSoapMsg closes the four open elements.
                                procSOAPMsg = fnCreateRmInvSoapMsg(crStrRoomId, crPassword, HotelCode);

                                for (int iCnt = 0; iCnt < dtInv.Rows.Count; iCnt++)
                                {
                                    // Range values are appended as attribute text. LoadXml below
                                    // parses the finished string and throws XmlException when it
                                    // is not well-formed, which ends the run in the outer catch.
                                    procSOAPMsg.Append("<AvailStatusMessage BookingLimit=\"" + dtInv.Rows[iCnt]["RmCount"].ToString().Trim() + "\">");
                                    procSOAPMsg.Append("<StatusApplicationControl Start=\"" + dtInv.Rows[iCnt]["StartDt"].ToString().Trim() + "\" End=\"" + dtInv.Rows[iCnt]["EndDt"].ToString().Trim() + "\" InvTypeCode=\"" + dtInv.Rows[iCnt]["RmTy"].ToString().Trim() + "\"/>");
                                    procSOAPMsg.Append("</AvailStatusMessage>");


                                }
                                procSOAPMsg.Append(fnCreateRmInvEndSoapMsg().ToString());
                                xmlSOAPMsg.LoadXml(procSOAPMsg.ToString());
                                // Mode P makes fnRMInvPost_Batch also call crUpdatePartialInvTime
                                // on an HTTP 200. The same objDb is passed, so the helper's log
                                // writes use this connection.
                                fnRMInvPost_Batch(xmlSOAPMsg, logTimeSpanMsgId, crCompId, crGDSCode, crHotelCode, crCurDtTime, crConString, lstInventory, IsInvDetailTblAvail, "P", objDb);
                                procSOAPMsg.Clear();
                            }
                            else
                            {
                                int fromCnt = 0;
                                int toCnt = 0;
                                int recBatchCount = 0;
                                // Splits into recBatchCount full batches of 500 and then the
                                // remainder after the last full batch. Example with 1234 ranges:
                                // rows 0-499 and 500-999 are sent, then at i=2 the remainder of
                                // 234 covers rows 1000 to 1233 inclusive, three requests in all.
                                recBatchCount = dtInv.Rows.Count / intbatchSize;
                                for (int i = 1; i <= recBatchCount; i++)
                                {
                                    if (i == 1)
                                        fromCnt = 0;
                                    else
                                        fromCnt = i * intbatchSize - intbatchSize;

                                    toCnt = i * intbatchSize;
                                    // Both branches send rows fromCnt up to toCnt minus one, which
                                    // is 500 rows per full batch.
                                    if (dtInv.Rows.Count == toCnt)
                                    {
                                        invTimeSpan = crTimeSpan;

                                        logTimeSpanMsgId = QueryDt.Year.ToString() + QueryDt.Month.ToString() + QueryDt.Day.ToString() + QueryDt.Hour.ToString() + QueryDt.Second.ToString() + DateTime.Now.Millisecond.ToString();


                                        procSOAPMsg = fnCreateRmInvSoapMsg(crStrRoomId, crPassword, HotelCode);

                                        for (int n = fromCnt; n < toCnt; n++)
                                        {
                                            procSOAPMsg.Append("<AvailStatusMessage BookingLimit=\"" + dtInv.Rows[n]["RmCount"].ToString().Trim() + "\">");
                                            procSOAPMsg.Append("<StatusApplicationControl Start=\"" + dtInv.Rows[n]["StartDt"].ToString().Trim() + "\" End=\"" + dtInv.Rows[n]["EndDt"].ToString().Trim() + "\" InvTypeCode=\"" + dtInv.Rows[n]["RmTy"].ToString().Trim() + "\"/>");
                                            procSOAPMsg.Append("</AvailStatusMessage>");
                                        }
                                        procSOAPMsg.Append(fnCreateRmInvEndSoapMsg().ToString());
                                        xmlSOAPMsg.LoadXml(procSOAPMsg.ToString());
                                        fnRMInvPost_Batch(xmlSOAPMsg, logTimeSpanMsgId, crCompId, crGDSCode, crHotelCode, crCurDtTime, crConString, lstInventory, IsInvDetailTblAvail, "P", objDb);
                                        procSOAPMsg.Clear();
                                    }
                                    else
                                    {
                                        invTimeSpan = crTimeSpan;
                                        logTimeSpanMsgId = QueryDt.Year.ToString() + QueryDt.Month.ToString() + QueryDt.Day.ToString() + QueryDt.Hour.ToString() + QueryDt.Second.ToString() + DateTime.Now.Millisecond.ToString();
                                        procSOAPMsg = fnCreateRmInvSoapMsg(crStrRoomId, crPassword, HotelCode);
                                        for (int n = fromCnt; n < toCnt; n++)
                                        {
                                            procSOAPMsg.Append("<AvailStatusMessage BookingLimit=\"" + dtInv.Rows[n]["RmCount"].ToString().Trim() + "\">");
                                            procSOAPMsg.Append("<StatusApplicationControl Start=\"" + dtInv.Rows[n]["StartDt"].ToString().Trim() + "\" End=\"" + dtInv.Rows[n]["EndDt"].ToString().Trim() + "\" InvTypeCode=\"" + dtInv.Rows[n]["RmTy"].ToString().Trim() + "\"/>");
                                            procSOAPMsg.Append("</AvailStatusMessage>");
                                        }
                                        procSOAPMsg.Append(fnCreateRmInvEndSoapMsg().ToString());
                                        xmlSOAPMsg.LoadXml(procSOAPMsg.ToString());
                                        fnRMInvPost_Batch(xmlSOAPMsg, logTimeSpanMsgId, crCompId, crGDSCode, crHotelCode, crCurDtTime, crConString, lstInventory, IsInvDetailTblAvail, "P", objDb);
                                        procSOAPMsg.Clear();
                                    }

                                    if (i == dtInv.Rows.Count / intbatchSize)
                                    {
                                        if ((dtInv.Rows.Count % intbatchSize) > 0)
                                        {
                                            fromCnt = toCnt;
                                            // toCnt becomes the index of the last remaining row,
                                            // counted inclusively, which is why this loop uses <=
                                            // where the full-batch loops use <.
                                            toCnt = (i * intbatchSize) + ((dtInv.Rows.Count % intbatchSize)) - 1;
                                            invTimeSpan = crTimeSpan;
                                            logTimeSpanMsgId = QueryDt.Year.ToString() + QueryDt.Month.ToString() + QueryDt.Day.ToString() + QueryDt.Hour.ToString() + QueryDt.Second.ToString() + DateTime.Now.Millisecond.ToString();
                                            procSOAPMsg = fnCreateRmInvSoapMsg(crStrRoomId, crPassword, HotelCode);
                                            for (int n = fromCnt; n <= toCnt; n++)
                                            {
                                                procSOAPMsg.Append("<AvailStatusMessage BookingLimit=\"" + dtInv.Rows[n]["RmCount"].ToString().Trim() + "\">");
                                                procSOAPMsg.Append("<StatusApplicationControl Start=\"" + dtInv.Rows[n]["StartDt"].ToString().Trim() + "\" End=\"" + dtInv.Rows[n]["EndDt"].ToString().Trim() + "\" InvTypeCode=\"" + dtInv.Rows[n]["RmTy"].ToString().Trim() + "\"/>");
                                                procSOAPMsg.Append("</AvailStatusMessage>");
                                            }
                                            procSOAPMsg.Append(fnCreateRmInvEndSoapMsg().ToString());
                                            xmlSOAPMsg.LoadXml(procSOAPMsg.ToString());
                                            fnRMInvPost_Batch(xmlSOAPMsg, logTimeSpanMsgId, crCompId, crGDSCode, crHotelCode, crCurDtTime, crConString, lstInventory, IsInvDetailTblAvail, "P", objDb);
                                            procSOAPMsg.Clear();
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // Closes the shared connection on the normal path after all batches are
                    // posted.
                    objDb.wsCloseConnection();
                }
                else
                {
                    crResponse = "Inventory not applicable";
                }
            }
            catch (Exception crExMsg)
            {
                // A failure returns the full exception text, stack trace included, instead of
                // crResponse. Only the message part goes to the database log.
                crResponse_cur = crExMsg.ToString();
                clsGDSInterSTM objGetInv = new clsGDSInterSTM();
                objGetInv.crConString = crConString;
                objDb.wsCloseConnection();
                // A failure while writing the log is swallowed, so the exception text is still
                // returned to the caller.
                try
                {
                    CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                    crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception ex)
                {
                }
                return crResponse_cur;
            }
            return crResponse;
        }



        /// <summary>
        /// THIS METHOD IS USED TO SYNC INVENTORY BETWEEN iHM AND CM/CRS
        /// </summary>
        public string crInvSTM(string crCompId, string crGDSCode, string crHotelCode, string strFullInv)
        {
            // Full resend. For every active, mapped room type it computes availability for each
            // day from today up to RES_MAX days, capped at 400, stores it in YYINTT0102 and
            // YYINTT0103, and posts one room type at a time through fnRMInvPost_Batch_Full_Inv. It
            // then records the sync time in YYINTM0105 and purges old log rows. Returns an empty
            // string on success, "Records Not Available" when nothing was built, and "Inventory
            // not applicable" when fnCheckAvailInv is not 1.
            string crHotelGDSID = string.Empty;
            string crStrRoomId = string.Empty;
            string crUserName = string.Empty;
            string crPassword = string.Empty;
            int crNodays = 0;
            string HotelCode = "";
            string crCurDBDt = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
            string FileNameSync = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\InventoryXml\\" + crHotelCode + "_Inv_" + crCurDBDt;
            
            #region Inv_Log Variable
            bool IsinvDetailTblAvail = false;
            int limitCount = 0;
            string crResponse = "";
            string crCurDtTime = "";
            string crResponse_cur = "";
            #endregion Log Variable
            try
            {
                clsCommonData objValidate = new clsCommonData();
                System.Collections.Hashtable htInvItems1 = null;
                System.Collections.Hashtable htInvItems2 = null;
                // Counts rows waiting in crGDSQuery. It is declared outside the room-type loop,
                // but each flush resets it and a flush always happens on the last day of each
                // type.
                int totBatch = 0;
                string procStatus = "";
                string crGDSQuery = "";
                // After a type's day loop, CSUID holds the detail log time of its last day and
                // cdItmLogTime that of its first. Together they form the LOG_DT range that
                // fnRMInvPost_Batch_Full_Inv flags on failure.
                string CSUID = "";
                string crInvQuery = "";
                // Counts rows waiting in crInvQuery for YYINTT0103, flushed by the same rule as
                // totBatch.
                int crIntPostRecCnt = 0;
                int crRecCount = 0;

                CommonFunction.GreenwichMeanTime GMT = new CommonFunction.GreenwichMeanTime();
                string gmt = GMT.fnGetGMTTime(crCompId, crConString, "1");


                objDb.wsOpenConnection(crConString);
                //validate GDS
                int iInvApply = objValidate.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb);
                bool bExistInvAvail = false;
                bool bExistPartInvAvail = false;
                if (iInvApply == 1)
                {
                    crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                    DataTable crHotel = objDb.wsGetRows(crSql);
                    if (crHotel.Rows.Count != 0)
                    {
                        crHotelGDSID = crHotel.Rows[0]["L_UID"].ToString().Trim();
                        crNodays = Convert.ToInt32(crHotel.Rows[0]["RES_MAX"]);
                    }

                    //Clear Inv Table
                    if (strFullInv != "")
                    {
                        // Any non-empty strFullInv deletes every YYINTT0102 row for this hotel and
                        // CM_ID before the rebuild, and so does null, since null differs from "".
                        // An empty string keeps the old rows, and the day inserts below add to
                        // them.
                        crSql = "DELETE FROM YYINTT0102 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "'";
                        objDb.wsInsert(crSql);
                    }

                    //UTC Time 
                    string strGMT = "";
                    string timeReq = GMT.fnGetGMT(GreenwichMeanTime.wGMT.wUTCNOW, gmt, ref strGMT);
                    crSql = "SELECT " + timeReq + " AS CURDT";
                    crCurDtTime = objDb.wsGetVal(crSql);
                    DateTime QueryDt = Convert.ToDateTime(crCurDtTime);
                    crTimeSpan = QueryDt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    string timeSpanMsgId = QueryDt.ToString("HHmmss");
                    crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT,ISNULL(O1_IND,0) AS OverBkInd  FROM YYINTM0105 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND INV_IND=1";
                    DataTable crHotelInfo = objDb.wsGetRows(crSql);
                    if (crHotelInfo.Rows.Count > 0)
                    {
                        crStrRoomId = crHotelInfo.Rows[0]["G_USR"].ToString().Trim();
                        crPassword = crHotelInfo.Rows[0]["G_PWD"].ToString().Trim();
                        HotelCode = crHotelInfo.Rows[0]["A_ID"].ToString().Trim();
                        // Holds O1_IND, read through the OverBkInd alias; only the value 1 enables
                        // the overbooking allowance below.
                        limitCount = Convert.ToInt16(crHotelInfo.Rows[0]["OverBkInd"].ToString());
                    }


                    #region Ihm Inv & Ctm Inv

                    //IHM INV
                    crSql = "SELECT ISNULL(T1_IND,0) AS T1_IND FROM YYINTM0105 WHERE COMPANY_ID = '" + crCompId + "'";
                    // T1_IND is read for the company alone, without hotel or CM_ID filters. It
                    // decides below whether FO_ROOM_POS rows with W_IND 2 are counted.
                    int T1_IND = Convert.ToInt16(objDb.wsGetVal(crSql));

                    // TOT_ROOMS per room type with A_IND NULL. A type missing from this table
                    // counts as 0 rooms.
                    crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS , ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId.Trim() + "' AND A_IND IS NULL ";
                    DataTable dtRoomTys = objDb.wsGetRows(crSql);

                    crSql = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID = '" + crCompId + "'";
                    string iOOSIncl = objDb.wsGetVal(crSql);
                    // Sums ROOMS per room type and day in FO_ROOM_POS, with the date rendered as
                    // mm/dd/yyyy text (style 101) so it can be matched against formatted dates
                    // later. The sum column has no name and is read by position.
                    crSql = "SELECT ISNULL(SUM(ROOMS),0),ROOM_TY_ID,CONVERT(VARCHAR,STATUS_DT,101) AS STATUS_DT FROM FO_ROOM_POS";
                    crSql += " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND ";
                    // N6_IND of 1 counts status R only where A_IND is 1. Any other value counts
                    // every R row along with A, M, B and V.
                    if (iOOSIncl == "1")
                        crSql += " (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                    else
                        crSql += " STATUS_IND IN ('A', 'M','B','R','V') ";

                    crSql += " AND IN_OUT_IND IN (' ', 'I') ";

                    // T1_IND of 1 counts only rows with W_IND NULL; any other value also counts
                    // rows with W_IND 2.
                    if (T1_IND == 1)
                        crSql += " AND (W_IND IS NULL) ";
                    else
                        crSql += " AND (W_IND IS NULL OR W_IND = 2)";

                    crSql += " GROUP BY STATUS_DT, ROOM_TY_ID";
                    crSql += " ORDER BY ROOM_TY_ID,STATUS_DT";


                    DataTable dtRoomPos = objDb.wsGetRows(crSql);

                    //count of overbook
                    int limitCalc = 0;
                    DataTable dtRoomOverBooking = new DataTable();
                    // Overbooking percentages per room type are loaded only when the hotel's
                    // O1_IND is 1; otherwise the table stays empty.
                    if (limitCount == 1)
                    {
                        crSql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER,ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId.Trim() + "' AND A_IND IS NULL ";
                        dtRoomOverBooking = objDb.wsGetRows(crSql);
                    }


                    //Get CTM Inv
                    crSql = "SELECT ISNULL(A_ID,'') AS A_ID,RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND  INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 ";
                    // Maps local RM_TY to the channel code A_ID; a NULL A_ID becomes an empty
                    // InvTypeCode.
                    DataTable dtInv = objDb.wsGetRows(crSql);

                    try
                    {
                        // Checks once per run whether YYINTT0103 exists. A failure here leaves
                        // crRecCount at 0, which skips all detail logging.
                        crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                        crRecCount = objDb.wsGetInt(crSql);
                    }
                    catch (Exception ex)
                    { }

                    //Get Postr Url
                    crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND I_METH='RI'";
                    // Read once for method RI and passed to every post. An empty URL means nothing
                    // is sent, while the stored rows are still written.
                    string postURL = objDb.wsGetVal(crSql);

                    //Populating Non-Occupied Room Types
                    crSql = "SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId + "' AND A_IND IS NULL AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1)";
                    DataTable getAllRoomTypIds = new DataTable();
                    getAllRoomTypIds = objDb.wsGetRows(crSql);
                    for (int n = 0; n < getAllRoomTypIds.Rows.Count; n++)
                    {
                        // IsDBool is recomputed from the thread culture for each type and picks
                        // the date format used for every day's Start and End below.
                        string szDateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                        if (szDateFormat.Substring(0, 1).ToString().ToUpper() == "M")
                        {
                            IsDBool = false;
                        }
                        else if (szDateFormat.Substring(0, 1).ToString().ToUpper() == "D")
                        {
                            IsDBool = true;
                        }
                        // Reset for each type, so a type that builds no day is skipped by the
                        // continue after the day loop.
                        bExistPartInvAvail = false;
                        string getRmTyIdInv = getAllRoomTypIds.Rows[n]["ROOM_TY_ID"].ToString().Trim();
                        XmlDocument xmlInv = new XmlDocument();
                        xmlInv.InsertBefore(xmlInv.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), xmlInv.ChildNodes[0]);

                        XmlElement RootNode = xmlInv.CreateElement("OTA_HotelAvailNotifRQ");
                        RootNode.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                        RootNode.SetAttribute("Version", "1.000");
                        RootNode.SetAttribute("EchoToken", timeSpanMsgId);

                        xmlInv.AppendChild(RootNode);


                        // Without an L_UID nothing is built for any type, bExistInvAvail stays
                        // false, and the method returns "Records Not Available".
                        if (crHotelGDSID.Trim() != "")
                        {

                            XmlElement RmInvNode = xmlInv.CreateElement("AvailStatusMessages");
                            RmInvNode.SetAttribute("HotelCode", HotelCode.Trim());
                            RootNode.AppendChild(RmInvNode);
                            // startTime comes from the local machine clock, not from the database
                            // time in QueryDt, and moves forward one day per pass. The first day
                            // sent is today by that clock.
                            DateTime startTime = DateTime.Now;
                            string strCrDtTime = "";
                            strCrDtTime = wsInit.csDate.wFormatDate(startTime, wsInit.csDate.wDateFormat.USFormat, false);


                            string getYr = strCrDtTime.Replace("-", @"/");

                            string[] splitCrDt = getYr.Split('/');
                            int iCrdtYear = Convert.ToInt32(splitCrDt[0]);
                            int iCrdtMonth = Convert.ToInt32(splitCrDt[1]);
                            int iCrdtDay = Convert.ToInt32(splitCrDt[2]);
                            int invDaysLimit = crNodays;

                            // The day count is RES_MAX capped at 400. RES_MAX 500 gives 400 days,
                            // while 0 or less gives none, so the type is skipped.
                            if (crNodays > 400)
                                invDaysLimit = 400;
                            DateTime toMonthDt = startTime.AddDays(invDaysLimit);
                            string cdItmLogTime = "";
                            CSUID = "";
                            // One pass per day, with i running from 1 to invDaysLimit. i equal to
                            // 1 records the first log time, and i equal to invDaysLimit forces the
                            // final flushes.
                            for (int i = 1; i <= invDaysLimit; i++)
                            {
                                string startDtTrim = "";
                                string splitCrDtMnth = "";
                                // Day-first cultures format startTime with USFormat and all others
                                // with NonUSFormat. The result is then split and read as month,
                                // day and year.
                                if (IsDBool)
                                {
                                    splitCrDtMnth = wsInit.csDate.wFormatDate(startTime.ToString().Replace("-", @"/"), wsInit.csDate.wDateFormat.USFormat, false);
                                }
                                else
                                {
                                    splitCrDtMnth = wsInit.csDate.wFormatDate(startTime.ToString().Replace("-", @"/"), wsInit.csDate.wDateFormat.NonUSFormat, false);
                                }
                                string[] splitSrtDt = splitCrDtMnth.Split(' ');
                                if (splitSrtDt.Length > 0)
                                    startDtTrim = splitSrtDt[0];
                                else
                                    startDtTrim = splitCrDtMnth;

                                // Dashes become slashes, then part 0 is read as month, part 1 as
                                // day and part 2 as year. Only the first four characters of the
                                // year part are used later, which drops any time text that follows
                                // it.
                                string dateSpltir = splitCrDtMnth.Replace("-", @"/");
                                string[] dateSplit = dateSpltir.Split('/');
                                string est_month = dateSplit[0];
                                string est_day = dateSplit[1];
                                string est_year = dateSplit[2];
                                string strTrnDt = est_year.Substring(2, 2) + est_month + est_day;
                                // Single-digit month and day are padded with a zero, so parts 3
                                // and 7 with a year part give Start and End of the form
                                // yyyy-03-07.
                                if (est_month.Length == 1)
                                    est_month = "0" + est_month;

                                if (est_day.Length == 1)
                                    est_day = "0" + est_day;

                                XmlElement InvNode = null;


                                int i1 = 2;//Bulk Inventory Only
                                //Normal Inventory
                                DataTable crNewInv = new DataTable();
                                int crRoomsCnt = 0;
                                int totalRoomTys = 0;
                                limitCalc = 0;
                                decimal overBookingRm = 0;
                                string GDSRoomTypeId = "";

                                // TOT_ROOMS for this type. DataTable.Select matches the id through
                                // a filter expression, and no match leaves 0.
                                DataRow[] results = dtRoomTys.Select("ROOM_TY_ID='" + getRmTyIdInv + "'");
                                if (results != null)
                                {
                                    if (results.Length > 0)
                                    {
                                        totalRoomTys = Convert.ToInt32(results[0].ItemArray[0].ToString().Trim());
                                    }
                                }

                                //overbooking count caln
                                if (limitCount == 1)
                                {
                                    if (dtRoomOverBooking != null)
                                    {
                                        if (dtRoomOverBooking.Rows.Count > 0)
                                        {
                                            DataRow[] roomTypeOverBking = dtRoomOverBooking.Select("ROOM_TY_ID='" + getRmTyIdInv + "'");
                                            if (roomTypeOverBking != null)
                                            {
                                                if (roomTypeOverBking.Length > 0)
                                                {
                                                    overBookingRm = Convert.ToDecimal(roomTypeOverBking[0].ItemArray[0].ToString().Trim());

                                                    // The allowance is TOT_ROOMS times the percentage,
                                                    // rounded down. For example, 40 rooms at 10 gives 4,
                                                    // and 25 rooms at 10 gives 2, since 2.5 is floored.
                                                    // Convert.ToInt16 throws above 32767.
                                                    limitCalc = Convert.ToInt16(Math.Floor(totalRoomTys * (overBookingRm / 100)));
                                                }
                                            }
                                        }
                                    }
                                }


                                int tempCal = 0;
                                // Rooms counted in FO_ROOM_POS for this type and day, matched by
                                // the two-argument wFormatDate text against the style-101
                                // STATUS_DT. With no match, 0 rooms are counted.
                                DataRow[] resultsGetBook = dtRoomPos.Select("ROOM_TY_ID='" + getRmTyIdInv + "' AND " +
                                                          "STATUS_DT='" + wsInit.csDate.wFormatDate(startTime, wsInit.csDate.wDateFormat.USFormat) + "'");

                                if (resultsGetBook != null && resultsGetBook.Length > 0)
                                    tempCal = Convert.ToInt32(resultsGetBook[0].ItemArray[0].ToString().Trim());

                                // Available rooms = total + allowance - counted, floored at 0.
                                // Example: 40 + 4 - 30 gives 14, and with 50 counted the result -6
                                // becomes 0.
                                int newAvailRm = totalRoomTys + limitCalc - tempCal;
                                if (!(newAvailRm > 0))
                                    newAvailRm = 0;




                                overBookingRm = newAvailRm;
                                if (newAvailRm < 0)
                                    newAvailRm = 0;

                                //Inventory
                                InvNode = xmlInv.CreateElement("AvailStatusMessage");
                                InvNode.SetAttribute("BookingLimit", newAvailRm.ToString());
                                RmInvNode.AppendChild(InvNode);

                                XmlElement InvTentNode = xmlInv.CreateElement("StatusApplicationControl");

                                GDSRoomTypeId = "";
                                // Channel code for this type. It stays empty when no mapping row
                                // is found or when A_ID is empty.
                                DataRow[] drInvGDSArr = dtInv.Select("RM_TY='" + getRmTyIdInv + "'");
                                if (drInvGDSArr != null)
                                {
                                    if (drInvGDSArr.Length > 0)
                                    {
                                        GDSRoomTypeId = drInvGDSArr[0].ItemArray[0].ToString().Trim();
                                    }
                                }
                                InvTentNode.SetAttribute("InvTypeCode", GDSRoomTypeId.Trim());
                                InvTentNode.SetAttribute("Start", est_year.Substring(0, 4) + "-" + est_month + "-" + est_day);
                                InvTentNode.SetAttribute("End", est_year.Substring(0, 4) + "-" + est_month + "-" + est_day);
                                InvNode.AppendChild(InvTentNode);
                                // Every day of every type with a positive day count is sent; there
                                // is no change test as in crInvSTMPartial.
                                bExistInvAvail = true;
                                bExistPartInvAvail = true;
                                //Insert Inv Record

                                if (crNewInv.Rows.Count == 0)
                                {
                                    // crNewInv is a new empty table on each day, so this block
                                    // runs for every day and queues one YYINTT0102 row through
                                    // Insert_DataBulk.
                                    totBatch = totBatch + 1;
                                    htInvItems1 = new System.Collections.Hashtable();
                                    htInvItems1.Add("COMPANY_ID", crCompId.Trim());
                                    htInvItems1.Add("INT_HOTEL_ID", crHotelCode);
                                    htInvItems1.Add("CM_ID", crGDSCode);
                                    htInvItems1.Add("ROOM_TY", getRmTyIdInv);
                                    htInvItems1.Add("TRN_DT", wsInit.csDate.wFormatDate(startTime, wsInit.csDate.wDateFormat.USFormat));
                                    htInvItems1.Add("BAL_RM", newAvailRm.ToString());
                                    htInvItems1.Add("C_BY", crGDSCode);
                                    htInvItems1.Add("#C_DT", timeReq);
                                    htInvItems1.Add("U_BY", crGDSCode);
                                    htInvItems1.Add("#U_DT", timeReq);
                                    htInvItems1.Add("#A_IND", "NULL");
                                    crGDSQuery = clsCommonData.Insert_DataBulk("YYINTT0102", htInvItems1, crGDSQuery);
                                    // Queued rows run when 100 are waiting or on the type's last
                                    // day. Example: 250 days flush at days 100, 200 and 250.
                                    if (totBatch == 100 || i == invDaysLimit)
                                    {
                                        procStatus = "";
                                        procStatus = crGDSQuery + ";";
                                        if (procStatus != "")
                                        {
                                            // Each flush opens and closes objDb around its
                                            // statement, so the shared connection is closed again
                                            // after every flush.
                                            objDb.wsOpenConnection(crConString);
                                            objDb.wsInsert(procStatus);
                                            objDb.wsCloseConnection();
                                        }
                                        totBatch = 0;
                                        crGDSQuery = "";
                                    }
                                }

                                try
                                {
                                    //Log Inventory Details
                                    string strCurDTInvDet = "";
                                    // Detail rows are written only when the YYINTT0103 check above
                                    // found the table.
                                    if (crRecCount > 0)
                                    {
                                        IsinvDetailTblAvail = true;
                                        crSql = "SELECT " + timeReq;
                                        strCurDTInvDet = objDb.wsGetVal(crSql);

                                        crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 " +
                                                 "WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() + "' AND CM_ID='" + crGDSCode + "'  AND ROOM_TY='" + getRmTyIdInv + "' AND TRN_DT= '" + wsInit.csDate.wFormatDate(startTime, wsInit.csDate.wDateFormat.USFormat) + "'";
                                        // Next S_NO for this type and day, as in the partial sync:
                                        // the highest stored value plus 1, or 1 when none exist.
                                        int iCRLogNextId = objDb.wsGetInt(crSql);
                                        iCRLogNextId = iCRLogNextId + 1;
                                        // The first day's log time goes to cdItmLogTime, and every
                                        // later day overwrites CSUID, so after the loop the two
                                        // bracket this type's log times. With a single day, CSUID
                                        // stays empty.
                                        if (i == 1)
                                            cdItmLogTime = strCurDTInvDet;
                                        else
                                            CSUID = strCurDTInvDet;
                                        crIntPostRecCnt = crIntPostRecCnt + 1;

                                        htInvItems2 = new System.Collections.Hashtable();
                                        htInvItems2.Add("COMPANY_ID", crCompId.Trim());
                                        htInvItems2.Add("INT_HOTEL_ID", crHotelCode);
                                        htInvItems2.Add("CM_ID", crGDSCode);
                                        htInvItems2.Add("ROOM_TY", getRmTyIdInv);
                                        htInvItems2.Add("TRN_DT", wsInit.csDate.wFormatDate(startTime, wsInit.csDate.wDateFormat.USFormat));
                                        htInvItems2.Add("LOG_DT", strCurDTInvDet);
                                        htInvItems2.Add("S_NO", iCRLogNextId);
                                        // The detail row gets the clamped count, whereas
                                        // crInvSTMPartial logs the raw ROOMS text.
                                        htInvItems2.Add("BAL_RM", newAvailRm.ToString());
                                        htInvItems2.Add("C_BY", crGDSCode);
                                        htInvItems2.Add("#C_DT", timeReq);
                                        htInvItems2.Add("U_BY", crGDSCode);
                                        htInvItems2.Add("#U_DT", timeReq);
                                        htInvItems2.Add("#A_IND", "NULL");
                                        crInvQuery = clsCommonData.Insert_DataBulk("YYINTT0103", htInvItems2, crInvQuery);
                                        // Same flush rule as crGDSQuery: 100 waiting rows or the
                                        // type's last day.
                                        if (crIntPostRecCnt == 100 || i == invDaysLimit)
                                        {
                                            procStatus = "";
                                            procStatus = crInvQuery + ";";
                                            if (procStatus != "")
                                            {
                                                objDb.wsOpenConnection(crConString);
                                                objDb.wsInsert(procStatus);
                                                objDb.wsCloseConnection();
                                            }
                                            crIntPostRecCnt = 0;
                                            crInvQuery = "";
                                        }
                                    }
                                }
                                catch (Exception ex)
                                { }

                                // Moves to the next calendar day; every formatted date in the next
                                // pass is derived from startTime.
                                startTime = startTime.AddDays(1);
                            }
                            // A type with no days built no message and is skipped without a post.
                            if (!bExistPartInvAvail)
                            {
                                continue;
                            }

                            // Same merge into ranges as in crInvSTMPartial, but each document
                            // holds a single room type, so only a change of booking limit or a gap
                            // in days starts a new range.
                            if (xmlInv != null && xmlInv.InnerXml.ToString() != "")
                            {
                                StringReader sreader = new StringReader(xmlInv.InnerXml.ToString());
                                DataSet InvResObj = new DataSet();
                                InvResObj.ReadXml(sreader);

                                DataTable dtInvStManControl = new DataTable();
                                DataTable dtInvMesage = new DataTable();
                                string StartDate = "";
                                string EndDate = "";
                                string InvTypeCode = "";
                                string InvTypexCode = "";
                                string InvBookingLimitBulk = "";
                                int BookingLimitBulk = 0;
                                int BookingLimitBulkPrev = 0;
                                string InvTypexCodePrev = "";
                                string InvBookingLimit = "";
                                string StartDatePrev = "";
                                string EndDatePrev = "";
                                DateTime EndDateRef = DateTime.Now;
                                DateTime EndDatePrevRef = DateTime.Now;
                                DataTable dtInv1 = new DataTable();
                                dtInv1.Columns.Add("RmTy");
                                dtInv1.Columns.Add("StartDt");
                                dtInv1.Columns.Add("EndDt");
                                dtInv1.Columns.Add("RmCount");

                                DataRow dr = null;
                                dtInvStManControl = InvResObj.Tables["StatusApplicationControl"];
                                dtInvMesage = InvResObj.Tables["AvailStatusMessage"];
                                for (int i = 0; i < dtInvMesage.Rows.Count; i++)
                                {
                                    InvBookingLimit = dtInvMesage.Rows[i]["BookingLimit"].ToString().Trim();
                                    InvTypeCode = dtInvStManControl.Rows[i]["InvTypeCode"].ToString().Trim();
                                    StartDate = dtInvStManControl.Rows[i]["Start"].ToString().Trim();
                                    EndDate = dtInvStManControl.Rows[i]["End"].ToString().Trim();
                                    BookingLimitBulk = Convert.ToInt32(InvBookingLimit);
                                    EndDateRef = Convert.ToDateTime(EndDate);

                                    if (i == 0)
                                    {
                                        dr = dtInv1.NewRow();
                                        dr[0] = InvTypeCode;
                                        dr[1] = StartDate;
                                        dr[2] = EndDate;
                                        dr[3] = InvBookingLimit;
                                        dtInv1.Rows.Add(dr);
                                        BookingLimitBulkPrev = BookingLimitBulk;
                                        InvTypexCodePrev = InvTypeCode;
                                        EndDatePrevRef = Convert.ToDateTime(EndDate).AddDays(1);
                                    }
                                    else
                                    {
                                        if (BookingLimitBulkPrev == BookingLimitBulk && InvTypexCodePrev == InvTypeCode)
                                        {
                                            if (EndDatePrevRef == EndDateRef)
                                            {
                                                dtInv1.Rows[dtInv1.Rows.Count - 1][2] = EndDate;
                                                EndDatePrevRef = Convert.ToDateTime(EndDate).AddDays(1);
                                            }
                                            else
                                            {
                                                dr = dtInv1.NewRow();
                                                dr[0] = InvTypeCode;
                                                dr[1] = StartDate;
                                                dr[2] = EndDate;
                                                dr[3] = InvBookingLimit;
                                                dtInv1.Rows.Add(dr);
                                                BookingLimitBulkPrev = BookingLimitBulk;
                                                InvTypexCodePrev = InvTypeCode;
                                                EndDatePrevRef = Convert.ToDateTime(EndDate).AddDays(1);
                                            }
                                        }
                                        else
                                        {

                                            dr = dtInv1.NewRow();
                                            dr[0] = InvTypeCode;
                                            dr[1] = StartDate;
                                            dr[2] = EndDate;
                                            dr[3] = InvBookingLimit;
                                            dtInv1.Rows.Add(dr);
                                            BookingLimitBulkPrev = BookingLimitBulk;
                                            InvTypexCodePrev = InvTypeCode;
                                            EndDatePrevRef = Convert.ToDateTime(EndDate).AddDays(1);
                                        }
                                    }


                                }
                                int intbatchSize = 500;
                                int intSkipRecCount = 0;
                                StringBuilder procSOAPMsg = new StringBuilder();
                                string invTimeSpan = "";
                                XmlDocument xmlSOAPMsg = new XmlDocument();
                                string logTimeSpanMsgId = "";


                                // Same batching arithmetic as crInvSTMPartial, with every request
                                // going to fnRMInvPost_Batch_Full_Inv in Mode F. The connection is
                                // opened before each post and closed after it.
                                if (dtInv1.Rows.Count <= intbatchSize)
                                {
                                    invTimeSpan = crTimeSpan;
                                    logTimeSpanMsgId = QueryDt.Year.ToString() + QueryDt.Month.ToString() + QueryDt.Day.ToString() + QueryDt.Hour.ToString() + QueryDt.Second.ToString() + DateTime.Now.Millisecond.ToString();
                                    procSOAPMsg = fnCreateRmInvSoapMsg(crStrRoomId, crPassword, HotelCode);

                                    for (int iCnt = 0; iCnt < dtInv1.Rows.Count; iCnt++)
                                    {
                                        procSOAPMsg.Append("<AvailStatusMessage BookingLimit=\"" + dtInv1.Rows[iCnt]["RmCount"].ToString().Trim() + "\">");
                                        procSOAPMsg.Append("<StatusApplicationControl Start=\"" + dtInv1.Rows[iCnt]["StartDt"].ToString().Trim() + "\" End=\"" + dtInv1.Rows[iCnt]["EndDt"].ToString().Trim() + "\" InvTypeCode=\"" + dtInv1.Rows[iCnt]["RmTy"].ToString().Trim() + "\"/>");
                                        procSOAPMsg.Append("</AvailStatusMessage>");


                                    }
                                    procSOAPMsg.Append(fnCreateRmInvEndSoapMsg().ToString());
                                    xmlSOAPMsg.LoadXml(procSOAPMsg.ToString());
                                    objDb.wsOpenConnection(crConString);
                                    // Passes the room type id and the first~last log-time pair, so
                                    // a failed post can flag exactly this type's rows.
                                    fnRMInvPost_Batch_Full_Inv(xmlSOAPMsg, logTimeSpanMsgId, crCompId, crGDSCode, crHotelCode, crCurDtTime, crConString, cdItmLogTime + "~" + CSUID, IsinvDetailTblAvail, "F", objDb, getRmTyIdInv, postURL);
                                    objDb.wsCloseConnection();
                                    procSOAPMsg.Clear();

                                }
                                else
                                {
                                    int fromCnt = 0;
                                    int toCnt = 0;
                                    int recBatchCount = 0;
                                    recBatchCount = dtInv1.Rows.Count / intbatchSize;
                                    for (int i = 1; i <= recBatchCount; i++)
                                    {
                                        if (i == 1)
                                            fromCnt = 0;
                                        else
                                            fromCnt = i * intbatchSize - intbatchSize;

                                        toCnt = i * intbatchSize;
                                        if (dtInv1.Rows.Count == toCnt)
                                        {
                                            invTimeSpan = crTimeSpan;

                                            logTimeSpanMsgId = QueryDt.Year.ToString() + QueryDt.Month.ToString() + QueryDt.Day.ToString() + QueryDt.Hour.ToString() + QueryDt.Second.ToString() + DateTime.Now.Millisecond.ToString();


                                            procSOAPMsg = fnCreateRmInvSoapMsg(crStrRoomId, crPassword, HotelCode);

                                            for (int iRow = fromCnt; iRow < toCnt; iRow++)
                                            {
                                                procSOAPMsg.Append("<AvailStatusMessage BookingLimit=\"" + dtInv1.Rows[iRow]["RmCount"].ToString().Trim() + "\">");
                                                procSOAPMsg.Append("<StatusApplicationControl Start=\"" + dtInv1.Rows[iRow]["StartDt"].ToString().Trim() + "\" End=\"" + dtInv1.Rows[iRow]["EndDt"].ToString().Trim() + "\" InvTypeCode=\"" + dtInv1.Rows[iRow]["RmTy"].ToString().Trim() + "\"/>");
                                                procSOAPMsg.Append("</AvailStatusMessage>");
                                            }
                                            procSOAPMsg.Append(fnCreateRmInvEndSoapMsg().ToString());
                                            xmlSOAPMsg.LoadXml(procSOAPMsg.ToString());
                                            objDb.wsOpenConnection(crConString);
                                            fnRMInvPost_Batch_Full_Inv(xmlSOAPMsg, logTimeSpanMsgId, crCompId, crGDSCode, crHotelCode, crCurDtTime, crConString, cdItmLogTime + "~" + CSUID, IsinvDetailTblAvail, "F", objDb, getRmTyIdInv, postURL);
                                            procSOAPMsg.Clear();
                                            objDb.wsCloseConnection();
                                        }
                                        else
                                        {
                                            invTimeSpan = crTimeSpan;
                                            logTimeSpanMsgId = QueryDt.Year.ToString() + QueryDt.Month.ToString() + QueryDt.Day.ToString() + QueryDt.Hour.ToString() + QueryDt.Second.ToString() + DateTime.Now.Millisecond.ToString();
                                            procSOAPMsg = fnCreateRmInvSoapMsg(crStrRoomId, crPassword, HotelCode);
                                            for (int iRow = fromCnt; iRow < toCnt; iRow++)
                                            {
                                                procSOAPMsg.Append("<AvailStatusMessage BookingLimit=\"" + dtInv1.Rows[iRow]["RmCount"].ToString().Trim() + "\">");
                                                procSOAPMsg.Append("<StatusApplicationControl Start=\"" + dtInv1.Rows[iRow]["StartDt"].ToString().Trim() + "\" End=\"" + dtInv1.Rows[iRow]["EndDt"].ToString().Trim() + "\" InvTypeCode=\"" + dtInv1.Rows[iRow]["RmTy"].ToString().Trim() + "\"/>");
                                                procSOAPMsg.Append("</AvailStatusMessage>");
                                            }
                                            procSOAPMsg.Append(fnCreateRmInvEndSoapMsg().ToString());
                                            xmlSOAPMsg.LoadXml(procSOAPMsg.ToString());
                                            objDb.wsOpenConnection(crConString);
                                            fnRMInvPost_Batch_Full_Inv(xmlSOAPMsg, logTimeSpanMsgId, crCompId, crGDSCode, crHotelCode, crCurDtTime, crConString, cdItmLogTime + "~" + CSUID, IsinvDetailTblAvail, "F", objDb, getRmTyIdInv, postURL);
                                            procSOAPMsg.Clear();
                                            objDb.wsCloseConnection();
                                        }

                                        if (i == dtInv1.Rows.Count / intbatchSize)
                                        {
                                            if ((dtInv1.Rows.Count % intbatchSize) > 0)
                                            {
                                                fromCnt = toCnt;
                                                toCnt = (i * intbatchSize) + ((dtInv1.Rows.Count % intbatchSize)) - 1;
                                                invTimeSpan = crTimeSpan;
                                                logTimeSpanMsgId = QueryDt.Year.ToString() + QueryDt.Month.ToString() + QueryDt.Day.ToString() + QueryDt.Hour.ToString() + QueryDt.Second.ToString() + DateTime.Now.Millisecond.ToString();
                                                procSOAPMsg = fnCreateRmInvSoapMsg(crStrRoomId, crPassword, HotelCode);
                                                for (int iRow = fromCnt; iRow <= toCnt; iRow++)
                                                {
                                                    procSOAPMsg.Append("<AvailStatusMessage BookingLimit=\"" + dtInv1.Rows[iRow]["RmCount"].ToString().Trim() + "\">");
                                                    procSOAPMsg.Append("<StatusApplicationControl Start=\"" + dtInv1.Rows[iRow]["StartDt"].ToString().Trim() + "\" End=\"" + dtInv1.Rows[iRow]["EndDt"].ToString().Trim() + "\" InvTypeCode=\"" + dtInv1.Rows[iRow]["RmTy"].ToString().Trim() + "\"/>");
                                                    procSOAPMsg.Append("</AvailStatusMessage>");
                                                }
                                                procSOAPMsg.Append(fnCreateRmInvEndSoapMsg().ToString());
                                                xmlSOAPMsg.LoadXml(procSOAPMsg.ToString());
                                                objDb.wsOpenConnection(crConString);
                                                fnRMInvPost_Batch_Full_Inv(xmlSOAPMsg, logTimeSpanMsgId, crCompId, crGDSCode, crHotelCode, crCurDtTime, crConString, cdItmLogTime + "~" + CSUID, IsinvDetailTblAvail, "F", objDb, getRmTyIdInv, postURL);
                                                procSOAPMsg.Clear();
                                                objDb.wsCloseConnection();
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // Reached after every type has been handled. If none produced a day, the
                    // method returns here.
                    if (bExistInvAvail == false)
                    {
                        crResponse = "Records Not Available";
                        return crResponse;
                    }
                    #endregion Ihm Inv & Ctm Inv
                }
                else
                {
                    // The bookkeeping below runs in this case too, with crCurDtTime still empty,
                    // so LAST_INV_DT and LAST_INV_DT_PARTIAL are written from empty text.
                    crResponse = "Inventory not applicable";
                }

                string timespan = "";

                objDb.wsOpenConnection(crConString);

                try
                {
                    // The date part of crCurDtTime before the first space goes to LAST_INV_DT, and
                    // the whole timestamp to LAST_INV_DT_PARTIAL.
                    string[] curSyncDTTime = crCurDtTime.Split(' ');

                    crSql = "UPDATE YYINTM0105 SET LAST_INV_DT='" + curSyncDTTime[0] + "', LAST_INV_DT_PARTIAL='" + crCurDtTime + "' WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() + "' AND CM_ID='" + crGDSCode + "'";
                    objDb.wsInsert(crSql);

                    //Clear cr log table data
                    crSql = "SELECT CONVERT(VARCHAR,GETDATE()-60,111) AS PASTDATE";
                    // The cutoff is 60 days before the database's current date, as yyyy/mm/dd text
                    // (style 111). Rows in YYINTT0100 and YYINTT0101 with LOG_DT on or before it
                    // are removed.
                    timespan = objDb.wsGetVal(crSql).ToString().Trim();
                    crSql = "DELETE FROM YYINTT0100 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND LOG_DT <='" + timespan + "'";
                    objDb.wsInsert(crSql);

                    //Clear cr Inv log table data
                    crSql = "DELETE FROM YYINTT0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND LOG_DT <='" + timespan + "'";
                    objDb.wsInsert(crSql);
                }
                catch (Exception ex)
                { }

                try
                {
                    //Clear cr Inv log table data
                    crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                    // The 60-day cutoff held in timespan also applies to YYINTT0103 when that
                    // table exists. If the block above failed before setting timespan, the
                    // comparison is made against an empty string.
                    int crRecCount1 = objDb.wsGetInt(crSql);
                    if (crRecCount1 > 0)
                    {
                        crSql = "DELETE FROM YYINTT0103 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND LOG_DT <='" + timespan + "'";
                        objDb.wsInsert(crSql);
                    }
                }
                catch (Exception ex)
                { }


                try
                {
                    //Clear log file data
                    crSql = "SELECT CONVERT(VARCHAR,GETDATE()-30,111) AS PASTDATE";
                    // DB_TEMP_FILES uses a shorter 30-day cutoff and matches USER_ID against the
                    // CM_ID code.
                    timespan = objDb.wsGetVal(crSql).ToString().Trim();
                    crSql = "DELETE FROM DB_TEMP_FILES WHERE COMPANY_ID='" + crCompId + "' AND USER_ID='" + crGDSCode + "' AND TRN_DT <='" + timespan + "'";
                    objDb.wsInsert(crSql);
                }
                catch (Exception ex)
                { }

                objDb.wsCloseConnection();
            }
            catch (Exception crExMsg)
            {
                // Unlike crInvSTMPartial, this returns crResponse as it stood when the exception
                // was thrown. The exception text stays in crResponse_cur, and only the message is
                // logged.
                crResponse_cur = crExMsg.ToString();
                objDb.wsCloseConnection();
                try
                {
                    CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                    crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception ex)
                { }
            }
            return crResponse;
        }


        /// <summary>
        /// LOG FILE FOR ERROR
        /// </summary>
        /// <param name="Logerrors"></param>
        public void LogFileErr_2(string Logerrors)
        {
            // Appends Logerrors to LogFile/iHMRmSyncLogFile.txt under the application base
            // directory, creating the folder and file when needed. The static lock keeps writers
            // within the process from interleaving.
            string LogDirPass = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string LogFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHMRmSyncLogFile.txt";
            try
            {

                lock (logFileLock)
                {
                    if (!Directory.Exists(LogDirPass))
                        Directory.CreateDirectory(LogDirPass);

                    //LogFile path
                    if (!File.Exists(LogFilePath))
                    {
                        // A new file gets its own last write time, which creation has just set,
                        // then the file path and the message.
                        using (StreamWriter SW = File.CreateText(LogFilePath))
                        {
                            SW.WriteLine(File.GetLastWriteTime(LogFilePath) + Environment.NewLine + "" + LogFilePath + Environment.NewLine + "" + Logerrors);
                        }
                    }
                    else
                    {
                        // Existing file: adds "Date :" with the local time and the message.
                        // AppendAllText adds no line break after Logerrors, so the next entry's
                        // prefix follows directly unless the message ends with one.
                        File.AppendAllText(LogFilePath, "Date :" + DateTime.Now.ToString() + Environment.NewLine + Logerrors);
                    }
                }

            }
            catch (Exception exp)
            {
                // Failures are rethrown as a plain Exception whose text is the message followed by
                // the stack trace.
                throw new Exception(exp.Message + exp.StackTrace);
            }
        }


        /// <summary>
        /// THIS METHOD IS USED TO CREATE INVENTORY SOAP MESSAGE
        /// </summary>
        private StringBuilder fnCreateRmInvSoapMsg(string GUsrNm, string GPSW, string HotelCode)
        {
            // Builds the opening half of a SOAP 1.1 request: a WS-Security UsernameToken header
            // with a plain-text password, then OTA_HotelAvailNotifRQ with a POS source and an open
            // AvailStatusMessages element for HotelCode. The caller appends AvailStatusMessage
            // elements and has to finish with fnCreateRmInvEndSoapMsg.
            StringBuilder sbRmInvProcSOAPMsg = new StringBuilder();
            string timestamp;
            timestamp = timestamp = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
            // EchoToken joins year, month, day, hour, minute, second and millisecond of the local
            // clock without padding. TimeStamp is the same clock in ISO form with offset.
            string timeSpanMsgId = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString();
            sbRmInvProcSOAPMsg.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sbRmInvProcSOAPMsg.Append(" <soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            sbRmInvProcSOAPMsg.Append(" <soap:Header>");
            sbRmInvProcSOAPMsg.Append(" <wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
            // SecurityElement.Escape turns <, >, &, quotes and apostrophes in the username and
            // password into XML entities, so they cannot break the markup.
            sbRmInvProcSOAPMsg.Append(" <wsse:UsernameToken><wsse:Username>" + System.Security.SecurityElement.Escape(GUsrNm) + "</wsse:Username>");
            sbRmInvProcSOAPMsg.Append(" <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + System.Security.SecurityElement.Escape(GPSW) + "</wsse:Password>");
            sbRmInvProcSOAPMsg.Append(" </wsse:UsernameToken></wsse:Security>");
            sbRmInvProcSOAPMsg.Append(" </soap:Header><soap:Body>");
            sbRmInvProcSOAPMsg.Append(" <OTA_HotelAvailNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"" + timeSpanMsgId + "\" TimeStamp=\"" + timestamp + "\" Version=\"1.0\">");
            sbRmInvProcSOAPMsg.Append(" <POS><Source><RequestorID Type=\"22\" ID=\"WINHMS\" /></Source></POS>");
            // Left open on purpose; the caller's AvailStatusMessage elements go inside it.
            sbRmInvProcSOAPMsg.Append("<AvailStatusMessages HotelCode=\"" + HotelCode + "\">");
            return sbRmInvProcSOAPMsg;
        }

        /// <summary>
        /// THIS METHOD IS USED TO CREATE END XML MESSAGE FOR INVENTORY
        /// </summary>
        private StringBuilder fnCreateRmInvEndSoapMsg()
        {
            // Closes AvailStatusMessages, OTA_HotelAvailNotifRQ, soap:Body and soap:Envelope, the
            // reverse of the order fnCreateRmInvSoapMsg opened them.
            StringBuilder sbInvEndSOAPMsg = new StringBuilder();
            sbInvEndSOAPMsg.Append("</AvailStatusMessages>");
            sbInvEndSOAPMsg.Append("</OTA_HotelAvailNotifRQ>");
            sbInvEndSOAPMsg.Append("</soap:Body>");
            sbInvEndSOAPMsg.Append("</soap:Envelope>");
            return sbInvEndSOAPMsg;
        }


        #region fnRMInvPost_Batch
        /// <summary>
        /// Posts one batch for the partial sync. It opens a GDS log entry, logs the request, posts
        /// it, logs the response, and records per-date and per-log-entry outcomes through
        /// clsGDSInterSTM before closing the GDS log. Outcome 0 is written only when the HTTP code
        /// is 200 and the response has an OTA_HotelAvailNotifRS element with a Success child; every
        /// other result writes 1.
        /// </summary>
        private void fnRMInvPost_Batch(XmlDocument xmlInv, string TknNo, string crCompanyID, string crGdsCode, string iHotelCode, string strCurDt, string conStr, List<clsInvDetailsLog> lstInventory, bool IsInvDetailTblAvail, string Mode, clsDbUtil objDbInr)
        {
            int iGDSLogCount = 0;
            clsGDSInterSTM objGetInv = new clsGDSInterSTM();
            objGetInv.crConString = conStr;
            int iSuccessTrans = 0;
            string message = "";
            clsCommonData objValidate = new clsCommonData();
            try
            {
                //Get Post URL
                string postURL = objGetInv.crSelectPostURL(crCompanyID, crGdsCode, iHotelCode.Trim(), "RI");

                // The URL comes from crSelectPostURL for method RI on every batch. CreateGDSLog
                // returns the id that UpdateGDSLog closes at the end, even after an exception.
                iGDSLogCount = objGetInv.CreateGDSLog(crCompanyID.Trim(), crGdsCode, iHotelCode, strCurDt, "RI", postURL, TknNo, "", "", "", "", "", "", "");


                string syncYYMM = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);

                string FileNameSync = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\InventoryXml\\" + iHotelCode + "_Inv_" + syncYYMM;

                CommonFunction.GreenwichMeanTime GMT = new CommonFunction.GreenwichMeanTime();
                string gmt = GMT.fnGetGMTTime(crCompanyID, crConString, "1");

                //Convert GMT time to UTC time
                string strGMT = "";
                string timeReq = GMT.fnGetGMT(GreenwichMeanTime.wGMT.wUTCNOW, gmt, ref strGMT);

                string logSdate = strCurDt;
                // logSdate is strCurDt with slashes removed and spaces and colons turned into
                // dots. Example: 1/2/3 4:5:6 becomes 123.4.5.6.
                logSdate = logSdate.Replace("/", "").Replace(" ", ".").Replace(":", ".");

                string crResponse_cur = string.Empty;
                try
                {
                    //LogCreate log
                    try
                    {
                        byte[] incomingLogMessage;
                        incomingLogMessage = System.Text.Encoding.UTF8.GetBytes(xmlInv.OuterXml);
                        string logIncPath = "\\XmlFiles\\InventoryXml\\" + iHotelCode + "_INV_" + syncYYMM;
                        // The full SOAP request is stored under tag IQ before posting. A failure
                        // while logging is swallowed, and the post still goes out.
                        objValidate.fnCreateDBLog("RI_" + logSdate, incomingLogMessage, crCompanyID, crGdsCode, crConString, 0, logIncPath, "IQ", strCurDt, objDbInr);
                    }
                    catch (Exception exRT)
                    {
                    }
                    // Without a URL there is no post, crResponse_cur stays empty, and no response
                    // is logged or parsed.
                    if (postURL != "")
                        crResponse_cur = objValidate.wHttpPost(postURL, xmlInv.OuterXml.ToString());
                }
                catch (Exception crExMsg)
                {
                    try
                    {
                        CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                        crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                    }
                    catch (Exception exsqlInv)
                    {
                    }
                }
                XmlDocument xmlInv_Res = new XmlDocument();
                // Only a non-empty response is parsed. Text that is not XML makes LoadXml throw,
                // the error is logged and xmlInv_Res stays empty, which leads to the failure
                // outcome below even when the code is 200.
                if (crResponse_cur != "" && crResponse_cur != null)
                {

                    try
                    {
                        xmlInv_Res.LoadXml(crResponse_cur);
                        // With isEnableDbLog true, as initialised, the response goes to the
                        // database log under tag IS. When it is false, the response is saved as a
                        // file named from CM_ID, company, hotel and logSdate.
                        if (!isEnableDbLog)
                        {
                            xmlInv_Res.Save(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\XmlFiles\\InventoryXml\\" + iHotelCode + "_Inv_" + syncYYMM + "\\_RM_RESP_" + crGdsCode + "_" + crCompanyID + " _" + iHotelCode + logSdate + ".xml");
                        }
                        else
                        {
                            try
                            {
                                //Convert GMT time to UTC time
                                timeReq = GMT.fnGetGMT(GreenwichMeanTime.wGMT.wUTCNOW, gmt, ref strGMT);
                                crSql = "SELECT " + timeReq;
                                logSdate = strCurDt;
                                logSdate = logSdate.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                byte[] incomingLogMessage;
                                incomingLogMessage = System.Text.Encoding.UTF8.GetBytes(crResponse_cur);
                                string logPath = "\\XmlFiles\\InventoryXml\\" + iHotelCode + "_INV_" + syncYYMM;
                                objValidate.fnCreateDBLog("RI_" + logSdate, incomingLogMessage, crCompanyID, crGdsCode, crConString, 0, logPath, "IS", strCurDt, objDbInr);
                            }
                            catch (Exception exRT)
                            {
                                CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                                crDbLog.fnCreateLogtoDB(exRT.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                        }
                    }
                    catch (Exception crExMsg)
                    {
                        try
                        {
                            CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                            crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                        }
                        catch (Exception exsqlInv)
                        {
                        }
                    }
                }

                //Check Posting -- End

                StringReader sreader = new StringReader(xmlInv.InnerXml.ToString());
                DataSet InvResObj = new DataSet();
                InvResObj.ReadXml(sreader);
                // Reads back the request that was sent, one StatusApplicationControl row per
                // merged range; their Start values drive the per-date status updates.
                DataTable dtInvStManControl = InvResObj.Tables["StatusApplicationControl"];

                DataSet InvRespObj = new DataSet();
                if (xmlInv_Res != null && xmlInv_Res.InnerXml.ToString() != "")
                {
                    StringReader sreaderResp = new StringReader(xmlInv_Res.InnerXml.ToString());
                    InvRespObj.ReadXml(sreaderResp);
                }

                // wHttpRespCode is read from the same objValidate instance that made the post, and
                // only the text "200" counts as delivered.
                if (objValidate.wHttpRespCode == "200")
                {
                    try
                    {
                        if (Mode == "P")
                        {
                            // Mode P records strCurDt as the partial sync time on any 200
                            // response, whether or not Success is present.
                            objGetInv.crUpdatePartialInvTime(strCurDt, crCompanyID, iHotelCode, crGdsCode);
                        }

                        DataTable dtInvRespStMan = InvRespObj.Tables["OTA_HotelAvailNotifRS"];
                        #region sucess/failure
                        try
                        {
                            // When the DataSet infers its schema, an empty Success child becomes a
                            // column of the OTA_HotelAvailNotifRS table, so the presence of that
                            // column marks acceptance.
                            if (dtInvRespStMan != null && dtInvRespStMan.Rows.Count > 0 && dtInvRespStMan.Columns.Contains("Success"))
                            {
                                message = "SUCCESS:";
                                iSuccessTrans = 1;

                                //Update Inv Latest Status
                                if (dtInvStManControl.Rows.Count != 0 && dtInvStManControl != null)
                                {
                                    for (int j = 0; j < dtInvStManControl.Rows.Count; j++)
                                    {
                                        // Only each range's Start date is passed, with 0 for
                                        // success, so a range covering several days reports just
                                        // its first day.
                                        objGetInv.crUpdateInvLat(crCompanyID, iHotelCode, dtInvStManControl.Rows[j]["Start"].ToString().Trim(), 0, crGdsCode);
                                    }
                                }

                                

                                try
                                {
                                    if (IsInvDetailTblAvail)
                                    {
                                        // lstInventory holds every detail entry of the whole run,
                                        // so each batch's result is applied to all of them, not
                                        // only to the entries in that batch.
                                        foreach (clsInvDetailsLog objInvItmL in lstInventory)
                                        {
                                            objGetInv.crUpdateInvLatDetails(objInvItmL.CompanyId, objInvItmL.HotelCode, objInvItmL.TrnDate, 0, objInvItmL.ChmgrId, objInvItmL.SNo, objInvItmL.LogDate);
                                        }
                                    }
                                }
                                catch (Exception exRT)
                                {
                                }
                            }
                            else
                            {
                                if (dtInvStManControl.Rows.Count != 0 && dtInvStManControl != null)
                                {
                                    for (int j = 0; j < dtInvStManControl.Rows.Count; j++)
                                    {
                                        // Status 1 is written for each Start date when the
                                        // response lacks Success.
                                        objGetInv.crUpdateInvLat(crCompanyID, iHotelCode, dtInvStManControl.Rows[j]["Start"].ToString().Trim(), 1, crGdsCode);
                                    }
                                }
                                try
                                {
                                    if (IsInvDetailTblAvail)
                                    {
                                        foreach (clsInvDetailsLog objInvItmL in lstInventory)
                                        {
                                            objGetInv.crUpdateInvLatDetails(objInvItmL.CompanyId, objInvItmL.HotelCode, objInvItmL.TrnDate, 1, objInvItmL.ChmgrId, objInvItmL.SNo, objInvItmL.LogDate);
                                        }
                                    }
                                }
                                catch (Exception exRT)
                                {
                                }
                            }
                        }
                        catch (Exception crExMsg)
                        {
                            try
                            {
                                CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                                crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                            catch (Exception exsqlInv)
                            {
                            }
                        }
                        #endregion sucess/failure
                    }
                    catch (Exception crExMsg)
                    {
                        try
                        {
                            CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                            crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                        }
                        catch (Exception exsqlInv)
                        {
                        }
                    }



                }
                else
                {
                    // A non-200 code gives every Start date and every detail entry status 1, as a
                    // rejected response does.
                    if (dtInvStManControl.Rows.Count != 0 && dtInvStManControl != null)
                    {
                        for (int j = 0; j < dtInvStManControl.Rows.Count; j++)
                        {
                            objGetInv.crUpdateInvLat(crCompanyID, iHotelCode, dtInvStManControl.Rows[j]["Start"].ToString().Trim(), 1, crGdsCode);
                        }
                    }

                    try
                    {
                        if (IsInvDetailTblAvail)
                        {
                            foreach (clsInvDetailsLog objInvItmL in lstInventory)
                            {
                                objGetInv.crUpdateInvLatDetails(objInvItmL.CompanyId, objInvItmL.HotelCode, objInvItmL.TrnDate, 1, objInvItmL.ChmgrId, objInvItmL.SNo, objInvItmL.LogDate);
                            }
                        }
                    }
                    catch (Exception exRT)
                    {
                    }
                }
                // Closes the GDS log entry with the success flag, HTTP code and message. The catch
                // below makes the same call with whatever values had been reached.
                objGetInv.UpdateGDSLog(crCompanyID, crGdsCode, iHotelCode, strCurDt, iSuccessTrans, objValidate.wHttpRespCode, message, iGDSLogCount, TknNo);
            }
            catch (Exception crExMsg)
            {

                objGetInv.UpdateGDSLog(crCompanyID, crGdsCode, iHotelCode, strCurDt, iSuccessTrans, objValidate.wHttpRespCode, message, iGDSLogCount, TknNo);
                try
                {
                    CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                    crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception exsqlInv)
                {
                }
            }
        }
        #endregion fnRMInvPost_Batch


        #region fnRMInvPost_Batch_Full_Inv
        /// <summary>
        /// Posts one batch for the full sync of a single room type, using the URL the caller read
        /// once. It logs request and response as fnRMInvPost_Batch does, but keeps no GDS log
        /// entry. On failure it sets A_IND to 1 on that type's YYINTT0102 rows, and on its
        /// YYINTT0103 rows within the run's log-time range, which makes crInvSTMPartial resend
        /// them.
        /// </summary>
        private void fnRMInvPost_Batch_Full_Inv(XmlDocument xmlInv, string TknNo, string crCompanyID, string crGdsCode, string iHotelCode, string strCurDt, string conStr, string LogTime103, bool IsInvDetailTblAvail, string Mode, clsDbUtil objDbInr, string RoomTypeId, string postURL)
        {

            clsCommonData objValidate = new clsCommonData();
            int iSuccessTrans = 0;
            string message = "";
            string strGMT = "";
            string crResponse_cur;
            try
            {
                string syncYYMM = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
                string FileNameSync = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\InventoryXml\\" + iHotelCode + "_Inv_" + syncYYMM;
                //LogCreate log - StartTime

                CommonFunction.GreenwichMeanTime GMT = new CommonFunction.GreenwichMeanTime();
                string gmt = GMT.fnGetGMTTime(crCompanyID, crConString, "1");
                string inv_Log_GMT_Time = GMT.fnGetGMT(GreenwichMeanTime.wGMT.wUTCNOW, gmt, ref strGMT);

                string logSdate = strCurDt;
                logSdate = logSdate.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                crResponse_cur = string.Empty;
                string cdItmLogTime = "";
                string CSUID = "";
                try
                {
                    //LogCreate log
                    try
                    {
                        // LogTime103 is the first~last pair built by crInvSTM. The caller always
                        // includes the tilde, so both parts exist, though the last part is empty
                        // when only one day was logged.
                        string[] stringSplit = LogTime103.Split('~');
                        cdItmLogTime = stringSplit[0];
                        CSUID = stringSplit[1];
                        byte[] incomingLogMessage;
                        incomingLogMessage = System.Text.Encoding.UTF8.GetBytes(xmlInv.OuterXml);
                        string logIncPath = "\\XmlFiles\\InventoryXml\\" + iHotelCode + "_INV_" + syncYYMM;
                        crSql = "SELECT " + inv_Log_GMT_Time;
                        // The log time is the database's value of the UTC expression plus the
                        // local clock's milliseconds, not strCurDt as in fnRMInvPost_Batch.
                        string logTimeSpan = objDbInr.wsGetVal(crSql) + "." + DateTime.Now.ToString("fff");
                        objValidate.fnCreateDBLog("RI_" + logSdate, incomingLogMessage, crCompanyID, crGdsCode, crConString, 0, logIncPath, "IQ", logTimeSpan, objDbInr);
                    }
                    catch (Exception exRT)
                    {
                    }
                    if (postURL != "")
                        crResponse_cur = objValidate.wHttpPost(postURL, xmlInv.OuterXml.ToString());
                }
                catch (Exception crExMsg)
                {
                    try
                    {
                        CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                        crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                    }
                    catch (Exception exsqlInv)
                    {
                    }
                }
                XmlDocument xmlInv_Res = new XmlDocument();
                if (crResponse_cur != "" && crResponse_cur != null)
                {

                    try
                    {
                        xmlInv_Res.LoadXml(crResponse_cur);
                        if (!isEnableDbLog)
                        {
                            xmlInv_Res.Save(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\XmlFiles\\InventoryXml\\" + iHotelCode + "_Inv_" + syncYYMM + "\\_RM_RESP_" + crGdsCode + "_" + crCompanyID + " _" + iHotelCode + logSdate + ".xml");
                        }
                        else
                        {
                            try
                            {
                                //LogCreate
                                inv_Log_GMT_Time = GMT.fnGetGMT(GreenwichMeanTime.wGMT.wUTCNOW, gmt, ref strGMT);
                                crSql = "SELECT " + inv_Log_GMT_Time;
                                logSdate = strCurDt;
                                logSdate = logSdate.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                byte[] incomingLogMessage;
                                incomingLogMessage = System.Text.Encoding.UTF8.GetBytes(crResponse_cur);
                                string logIncPath = "\\XmlFiles\\InventoryXml\\" + iHotelCode + "_INV_" + syncYYMM;
                                crSql = "SELECT " + inv_Log_GMT_Time;
                                string logTimeSpan = objDbInr.wsGetVal(crSql) + "." + DateTime.Now.ToString("fff");
                                objValidate.fnCreateDBLog("RI_" + logSdate, incomingLogMessage, crCompanyID, crGdsCode, crConString, 0, logIncPath, "IS", logTimeSpan, objDbInr);
                            }
                            catch (Exception exRT)
                            {
                                CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                                crDbLog.fnCreateLogtoDB(exRT.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                        }
                    }
                    catch (Exception crExMsg)
                    {
                        try
                        {
                            CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                            crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                        }
                        catch (Exception exsqlInv)
                        {
                        }
                    }
                }
                //Check Posting -- End

                StringReader sreader = new StringReader(xmlInv.InnerXml.ToString());
                DataSet InvResObj = new DataSet();
                InvResObj.ReadXml(sreader);
                DataTable dtInvStManControl = InvResObj.Tables["StatusApplicationControl"];

                DataSet InvRespObj = new DataSet();
                if (xmlInv_Res != null && xmlInv_Res.InnerXml.ToString() != "")
                {
                    StringReader sreaderResp = new StringReader(xmlInv_Res.InnerXml.ToString());
                    InvRespObj.ReadXml(sreaderResp);
                }

                if (objValidate.wHttpRespCode == "200")
                {
                    #region sucess/failure
                    try
                    {
                        DataTable dtInvRespStMan = InvRespObj.Tables["OTA_HotelAvailNotifRS"];
                        try
                        {
                            // Success only sets locals and writes nothing, so the rows crInvSTM
                            // inserted keep A_IND NULL.
                            if (dtInvRespStMan != null && dtInvRespStMan.Rows.Count > 0 && dtInvRespStMan.Columns.Contains("Success"))
                            {
                                message = "SUCCESS:";
                                iSuccessTrans = 1;
                            }
                            else
                            {
                                if (dtInvStManControl.Rows.Count != 0 && dtInvStManControl != null)
                                {
                                    // Flags every YYINTT0102 row of this hotel, CM_ID and room
                                    // type across all dates, not only those in this batch. It runs
                                    // through the objDb field, which is the same object the only
                                    // caller passes as objDbInr.
                                    crSql = " UPDATE YYINTT0102 SET A_IND=1 ";
                                    crSql += " WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + iHotelCode + "' AND CM_ID='" + crGdsCode + "' AND ROOM_TY='" + RoomTypeId + "'";
                                    objDb.wsInsert(crSql);
                                }
                                try
                                {
                                    if (IsInvDetailTblAvail)
                                    {
                                        crSql = " UPDATE YYINTT0103 SET A_IND=1 ";
                                        // Flags detail rows of this room type whose LOG_DT lies
                                        // between cdItmLogTime and CSUID, both bounds included.
                                        crSql += " WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + iHotelCode + "' AND CM_ID='" + crGdsCode + "' AND ROOM_TY= '" + RoomTypeId + "' AND LOG_DT >='" + cdItmLogTime + "' AND LOG_DT <='" + CSUID + "'";
                                        objDb.wsInsert(crSql);
                                    }
                                }
                                catch (Exception exRT)
                                {
                                }
                            }
                        }
                        catch (Exception crExMsg)
                        {
                            try
                            {
                                CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                                crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                            catch (Exception exsqlInv)
                            {
                            }
                        }
                    }
                    catch (Exception crExMsg)
                    {
                        try
                        {
                            CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                            crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                        }
                        catch (Exception exsqlInv)
                        {
                        }
                    }

                    #endregion sucess/failure
                }
                else
                {
                    // A non-200 code flags the same rows as a rejected response does.
                    if (dtInvStManControl.Rows.Count != 0 && dtInvStManControl != null)
                    {
                        crSql = " UPDATE YYINTT0102 SET A_IND=1 ";
                        crSql += " WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + iHotelCode + "' AND CM_ID='" + crGdsCode + "' AND ROOM_TY='" + RoomTypeId + "'";
                        objDb.wsInsert(crSql);
                    }

                    try
                    {
                        if (IsInvDetailTblAvail)
                        {
                            crSql = " UPDATE YYINTT0103 SET A_IND=1 ";
                            crSql += " WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + iHotelCode + "' AND CM_ID='" + crGdsCode + "' AND ROOM_TY= '" + RoomTypeId + "' AND LOG_DT >='" + cdItmLogTime + "' AND LOG_DT <='" + CSUID + "'";
                            objDb.wsInsert(crSql);
                        }
                    }
                    catch (Exception exRT)
                    {
                    }
                }
            }
            catch (Exception crExMsg)
            {

                // Any other exception is only logged; no further rows are flagged, so they keep
                // the A_IND they had.
                try
                {
                    CommonFunction.ClsDataBaseLog crDbLog = new CommonFunction.ClsDataBaseLog();
                    crDbLog.fnCreateLogtoDB(crExMsg.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception exsqlInv)
                {
                }
            }
        }
        #endregion fnRMInvPost_Batch_Full_Inv

        #endregion GetInventory
    }

    #endregion GetInventory
}
