/*
 * Builds room-availability updates for a channel manager and posts them as OTA_HotelAvailNotifRQ
 * messages inside a SOAP envelope that carries a WS-Security username and password.
 * crInvDEDGEPartial sends only the room-type and date pairs whose count differs from the balance
 * last stored in YYINTT0102, or whose stored row is flagged. crInvDEDGE recomputes every mapped
 * room type for up to 400 days. Both merge consecutive days into ranges, split them into requests
 * of at most 500 ranges, and hand each request to a post method that logs it and flags rows on
 * failure. All methods share the objDb connection and crSql, so crConString must be set first.
 */
#region NameSpaces....
using System;
using System.Text;
using System.Data;
using System.Xml;
using wsInit;
using System.Collections;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using CommonFunction;
using System.Net.Http;
using System.Net.Http.Headers;
#endregion


namespace ChannelManagerLib
{
    /// <summary>
    /// Per-run state lives in instance fields (objDb, crSql, crTimeSpan, IsDBool), so concurrent
    /// calls on one instance share and overwrite the same connection wrapper and SQL text.
    /// </summary>
    public class GetInventoryDEDGE
    {
        #region Declarations......
        /// <summary>
        /// Single database wrapper used by every method here. The entry points open and close it
        /// repeatedly and pass it to the post methods as objDbInr, so a close in one place affects
        /// every later use until it is opened again.
        /// </summary>
        private clsDbUtil objDb = new clsDbUtil();
        private clsCrsConfig objConfig = new clsCrsConfig();
        /// <summary>
        /// Scratch SQL text reused by every query in the class; each step overwrites it just before
        /// running, so it only ever holds the most recent statement.
        /// </summary>
        private string crSql = string.Empty;
        /// <summary>
        /// Set from the current culture's short date pattern: true when the pattern starts with D,
        /// false when it starts with M, unchanged for any other first letter. crInvDEDGE uses it to
        /// format each sent date day-first or month-first.
        /// </summary>
        private bool IsDBool = false;
        /// <summary>
        /// Request timestamp text with milliseconds and UTC offset, taken from the database's
        /// GMT-adjusted current time at the start of each run.
        /// </summary>
        private string crTimeSpan = string.Empty;
        /// <summary>
        /// Chooses where responses are logged: true stores them through fnCreateDBLog as IS
        /// entries, false saves them as XML files under the InventoryXml folder. It starts true and
        /// nothing in this class assigns it.
        /// </summary>
        private bool isEnableDbLog = true;
        /// <summary>
        /// Static, so every instance of the class serialises its writes to the one debug log file
        /// used by LogFileErr_2.
        /// </summary>
        private static readonly object logFileLock = new object();
        #endregion
        #region LocalVariables...
        private string _crConString;
        #endregion
        /// <summary>
        /// Connection string used for every wsOpenConnection call and for the GMT lookups; set it
        /// before calling either entry point, since both open objDb with it first.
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
        #region fnInventoryDEDGE Method
        /// <summary>
        /// Sends only changed availability for one company, channel (crGDSCode) and hotel. Rows
        /// from fnGetPartialInventoryData are compared, per room type and date, with the balance
        /// stored in YYINTT0102, and a pair is sent when the count differs, no stored row exists,
        /// or the stored A_IND is 1, for today onward only. Each sent pair is written back to
        /// YYINTT0102 and, when the table exists, to YYINTT0103 before posting. Returns the empty
        /// string after posting or when L_UID is blank, a status text, or the exception text.
        /// </summary>
        public string crInvDEDGEPartial(string crCompId, string crGDSCode, string crHotelCode)
        {
            #region Variable Declaration

            string GMId = string.Empty, Guser = string.Empty, Gpsw = string.Empty;
            string strMessage = "";
            string strToday = System.DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
            #endregion

            #region Common Variables
            // GdsCode receives L_UID and gates all message building; strTokenNo becomes the
            // internal EchoToken and strCurDt holds the database's current time text used as the
            // run time.
            int ResMax = 0; string GdsCode = ""; string strTokenNo = "";
            string strCurDt = ""; string strlgmt = "";
            // Every detail entry written to YYINTT0103 during this run is collected here and
            // handed to each fnRMInvPost_Batch call, which applies that post's result to all of
            // them.
            List<clsInvDetailsLog> lstInventory = new List<clsInvDetailsLog>();
            clsInvDetailsLog invLog = null;
            // Becomes true once YYINTT0103 is found; fnRMInvPost_Batch only updates detail rows
            // when it is true.
            bool IsInvDetailTblAvail = false;
            #endregion

            #region Logic
            try
            {
                #region Variable initalization
                clsCommonData clsCD = new clsCommonData();
                bool IsAny = false;
                // The connection stays open for the partial run; it is closed after the enabled
                // branch on the normal path or in the catch block.
                objDb.wsOpenConnection(crConString);
                // Only a result of 1 enables the run; any other value ends with the message
                // 'Inventory not applicable'.
                int isGDsEnbled = clsCD.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb);
                GreenwichMeanTime objgmtime = new GreenwichMeanTime();
                // crGMT is the company's GMT setting, which fnGetGMT later turns into an SQL
                // expression for the current local time.
                string crGMT = objgmtime.fnGetGMTTime(crCompId, crConString, "1");
                #endregion

                #region Get General Info
                if (isGDsEnbled == 1)
                {
                    #region Get GDS Information

                    // Sets the shared IsDBool from the first letter of the culture's short date
                    // pattern; a pattern starting with anything else, such as a year, leaves the
                    // previous value in place.
                    string strDtFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                    if (strDtFormat.Substring(0, 1).ToString().ToUpper() == "M")
                        IsDBool = false;
                    else if (strDtFormat.Substring(0, 1).ToString().ToUpper() == "D")
                        IsDBool = true;

                    // Reads the channel settings for this hotel: L_UID decides below whether
                    // anything is built, and RES_MAX (0 when null) goes to ResMax. Only the first
                    // matching row is used; with no row both stay at their defaults and nothing is
                    // sent.
                    crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                    DataTable RQresponse = objDb.wsGetRows(crSql);
                    if (RQresponse.Rows.Count != 0)
                    {
                        GdsCode = RQresponse.Rows[0]["L_UID"].ToString().Trim();
                        ResMax = Convert.ToInt32(RQresponse.Rows[0]["RES_MAX"]);
                    }
                    #endregion

                    #region Get GMT Time

                    strlgmt = "";
                    // fnGetGMT returns SQL text rather than a date: it is selected here to get the
                    // current time, and the same text is pasted unquoted into the INSERT and
                    // UPDATE statements below as the C_DT and U_DT values.
                    string strgmt = objgmtime.fnGetGMT(GreenwichMeanTime.wGMT.GMTLocal, crGMT, ref strlgmt);
                    crSql = "SELECT " + strgmt + " AS CURDT";
                    strCurDt = objDb.wsGetVal(crSql);
                    // Convert.ToDateTime parses with the current culture, so the database must
                    // return the time in a form this culture accepts; otherwise the outer catch
                    // ends the run and returns the exception text.
                    DateTime datInvTimeStamp = Convert.ToDateTime(strCurDt);
                    crTimeSpan = datInvTimeStamp.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    // The internal document's EchoToken is only hour, minute and second, for
                    // example 143005; the posted SOAP body gets its own token from
                    // fnCreateRmInvSoapMsg.
                    strTokenNo = datInvTimeStamp.ToString("HHmmss");
                    #endregion

                    #region Get POS Info
                    //Get POS Info
                    crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT FROM YYINTM0105 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND INV_IND=1";
                    // Only rows with both A_IND=1 and INV_IND=1 count. Without one, the user,
                    // password and hotel id stay empty and the SOAP request is still built and
                    // posted with those empty values.
                    DataTable POSDetails = objDb.wsGetRows(crSql);
                    if (POSDetails.Rows.Count > 0)
                    {
                        Guser = POSDetails.Rows[0]["G_USR"].ToString().Trim();
                        Gpsw = POSDetails.Rows[0]["G_PWD"].ToString().Trim();
                        GMId = POSDetails.Rows[0]["A_ID"].ToString().Trim();
                    }
                    #endregion

                    #region Create XML
                    //Create XML for Inventory.....
                    XmlDocument xmlInvMsg = new XmlDocument();
                    // On a new document ChildNodes[0] is null, so InsertBefore appends the
                    // declaration as the first node. This document is only a working structure:
                    // its entries are read back into DataTables below and re-emitted as text for
                    // the real request.
                    xmlInvMsg.InsertBefore(xmlInvMsg.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), xmlInvMsg.ChildNodes[0]);
                    XmlElement xmlInvRoot = xmlInvMsg.CreateElement("OTA_HotelAvailNotifRQ");
                    xmlInvRoot.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                    xmlInvRoot.SetAttribute("Version", "1.000");
                    xmlInvRoot.SetAttribute("EchoToken", strTokenNo);
                    xmlInvMsg.AppendChild(xmlInvRoot);

                    #endregion
                    // With no L_UID nothing is built or posted, and the method returns an empty
                    // message after closing the connection.
                    if (GdsCode.Trim() != "")
                    {
                        #region Post Value

                        XmlElement xmlInvNtfy = xmlInvMsg.CreateElement("AvailStatusMessages");
                        xmlInvNtfy.SetAttribute("HotelCode", GMId.Trim());
                        xmlInvRoot.AppendChild(xmlInvNtfy);

                        #region
                        string strDate = "";
                        // strCurDt is expected as a date, a space and a time; the date part is
                        // both the argument to the data query and the lower bound for which dates
                        // are sent.
                        string[] strdatay = strCurDt.Split(' ');
                        strDate = strdatay[0];
                        DataTable dtblshow = new DataTable();
                        // Each returned row must carry STATUS_DT, ROOM_TY_ID and ROOMS; which rows
                        // are chosen for the date is decided inside fnGetPartialInventoryData.
                        dtblshow = clsCD.fnGetPartialInventoryData(crCompId, objDb, crHotelCode, crGDSCode, strDate);
                        if (dtblshow != null && dtblshow.Rows.Count > 0)
                        {
                            DataTable datainv = new DataTable();
                            datainv = dtblshow;
                            if (datainv != null && datainv.Rows.Count > 0)
                            {
                                string ratecode = ""; string strtovdt = ""; string strrms = string.Empty;
                                bool flag = false;
                                for (int k = 0; k < datainv.Rows.Count; k++)
                                {
                                    // Despite their names, ratecode holds the status date and
                                    // strtovdt the room type id. The same date text is used as
                                    // TRN_DT in every statement below, so its format decides which
                                    // stored row is matched.
                                    ratecode = datainv.Rows[k]["STATUS_DT"].ToString().Trim();
                                    strtovdt = datainv.Rows[k]["ROOM_TY_ID"].ToString().Trim();
                                    strrms = datainv.Rows[k]["ROOMS"].ToString().Trim();
                                    // Convert.ToInt16 throws on non-numeric ROOMS or on values
                                    // outside -32768..32767, and that exception leaves the loop
                                    // through the outer catch, ending the whole run with the
                                    // exception text as the result.
                                    int availrm = Convert.ToInt16(strrms); int roomcnt = 0;
                                    int invsts = 0;
                                    DataTable dtablinv = new DataTable();
                                    // Looks up the last balance sent for this room type and date;
                                    // BAL_RM and A_IND read as 0 when null.
                                    crSql = "SELECT ISNULL(BAL_RM,0) AS BAL_RM,ISNULL(A_IND,0) AS A_IND  FROM YYINTT0102 WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" +
                                    crHotelCode + "' AND ROOM_TY='" + strtovdt + "' AND CM_ID='" + crGDSCode + "' AND TRN_DT='" + ratecode + "'";
                                    objDb.wsOpenConnection(crConString);
                                    dtablinv = objDb.wsGetRows(crSql);
                                    // flag means no usable stored row: it becomes true when the
                                    // lookup finds nothing or the stored values fail to parse, and
                                    // it forces the pair to be sent.
                                    try
                                    {
                                        if (dtablinv.Rows.Count > 0)
                                        {
                                            flag = false;
                                            invsts = Convert.ToInt16(dtablinv.Rows[0]["A_IND"].ToString());
                                            if (dtablinv.Rows.Count > 0)
                                                roomcnt = Convert.ToInt16(dtablinv.Rows[0]["BAL_RM"].ToString());
                                            else
                                                flag = true;
                                        }
                                        else
                                            flag = true;
                                    }
                                    catch (Exception e)
                                    {
                                        flag = true;
                                    }
                                    DateTime ExpDt = Convert.ToDateTime(ratecode);
                                    DateTime dtFromDate = Convert.ToDateTime(strDate);
                                    // Sends when the count changed, the stored row is missing or
                                    // unreadable, or A_IND is 1, which fnRMInvPost_Batch_Full_Inv
                                    // sets after a failed push. Example: stored BAL_RM 4 with
                                    // A_IND 0 and current 4 is skipped; current 3 is sent; stored
                                    // 4 with A_IND 1 is sent again even at 4.
                                    if (roomcnt != availrm || flag == true || invsts == 1)
                                    {
                                        // Dates before today's database date are never sent and
                                        // never written back.
                                        if (ExpDt >= dtFromDate)
                                        {
                                            // Negative counts are sent and stored as 0; the
                                            // comparison above uses the unclamped value.
                                            if (availrm < 0)
                                                availrm = 0;
                                            XmlElement xmlAvailStatusMessage = xmlInvMsg.CreateElement("AvailStatusMessage");
                                            xmlAvailStatusMessage.SetAttribute("BookingLimit", availrm.ToString());
                                            xmlInvNtfy.AppendChild(xmlAvailStatusMessage);

                                            XmlElement xmlStatusApplicationControl = xmlInvMsg.CreateElement("StatusApplicationControl");

                                            string strRateId = datainv.Rows[k]["ROOM_TY_ID"].ToString().Trim();
                                            string strGdLnRt = strRateId;

                                            // Converts the internal room type to the channel's
                                            // code through fnGetRoomTypeMapCode; the raw id stays
                                            // in strRateId for the database rows.
                                            strGdLnRt = clsCD.fnGetRoomTypeMapCode(crCompId, crHotelCode, crGDSCode, strGdLnRt, objDb);
                                            xmlStatusApplicationControl.SetAttribute("InvTypeCode", strGdLnRt.Trim());
                                            // Each pair covers one day, so Start and End are
                                            // equal. Slashes become dashes and the result is sent
                                            // as it stands, so the data query's date format
                                            // decides the sent format.
                                            xmlStatusApplicationControl.SetAttribute("Start", ratecode.Replace('/', '-'));
                                            xmlStatusApplicationControl.SetAttribute("End", ratecode.Replace('/', '-'));
                                            xmlAvailStatusMessage.AppendChild(xmlStatusApplicationControl);
                                            IsAny = true;
                                            #region Log Insert
                                            //Logging Starts
                                            if (dtablinv.Rows.Count == 0)
                                            {
                                                crSql = " INSERT INTO YYINTT0102 (COMPANY_ID,INT_HOTEL_ID,CM_ID,ROOM_TY,TRN_DT,BAL_RM,C_BY,C_DT,U_BY,U_DT,A_IND)VALUES('" + crCompId.Trim() + "','" + crHotelCode + "','" + crGDSCode + "', '" + strRateId + "','" + ratecode + "', " + availrm + ",'" + crGDSCode + "'," + strgmt + ",'" + crGDSCode + "'," + strgmt + ",NULL)";
                                            }
                                            else
                                            {
                                                crSql = " UPDATE YYINTT0102 SET BAL_RM = " + availrm + ",U_DT=" + strgmt + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() +
                                                "' AND ROOM_TY='" + strRateId + "' AND CM_ID='" + crGDSCode + "' AND TRN_DT= '" + ratecode + "'";
                                            }
                                            objDb.wsInsert(crSql);
                                            // Detail logging in YYINTT0103 is optional: the table
                                            // is looked up by name for each pair, and any failure
                                            // here is swallowed so the room loop continues.
                                            try
                                            {
                                                crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                                                int tabcnt = objDb.wsGetInt(crSql);
                                                string strlog = "";
                                                if (tabcnt > 0)
                                                {
                                                    IsInvDetailTblAvail = true;
                                                    // The current database time text becomes both the
                                                    // LOG_DT of the new detail row and the LogDate that
                                                    // identifies the entry when its post result is
                                                    // applied.
                                                    crSql = "SELECT " + strgmt;
                                                    strlog = objDb.wsGetVal(crSql);

                                                    invLog = new clsInvDetailsLog();

                                                    // The serial number is one past the highest already
                                                    // stored for this company, hotel, channel, room type
                                                    // and date. With none stored ISNULL gives 0 and the
                                                    // first row gets 1; with 1 to 3 stored the new row
                                                    // gets 4.
                                                    crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() + "' AND CM_ID='" + crGDSCode + "'" +
                                                             "  AND ROOM_TY='" + strRateId + "' AND TRN_DT= '" + ratecode + "'";
                                                    int SNo = objDb.wsGetInt(crSql);
                                                    SNo += 1;

                                                    // The INSERT names no columns, so its values must
                                                    // follow the table's column order. It stores the raw
                                                    // ROOMS text in strrms, not the clamped count.
                                                    crSql = " INSERT INTO YYINTT0103 VALUES('" + crCompId.Trim() + "','" + crHotelCode.Trim() + "','" + crGDSCode + "', '" + strRateId + "','" + ratecode + "','" + strlog +
                                                          "'," + SNo + ", " + strrms + ",NULL,'" + crGDSCode + "'," + strgmt + ",'" + crGDSCode + "','" + strlog + "')";

                                                    objDb.wsInsert(crSql);

                                                    // The entry carries the keys that fnRMInvPost_Batch
                                                    // passes to crUpdateInvLatDetails to mark this
                                                    // detail row once the post result is known.
                                                    invLog.ChmgrId = crGDSCode;
                                                    invLog.CompanyId = crCompId;
                                                    invLog.HotelCode = crHotelCode;
                                                    invLog.LogDate = strlog;
                                                    invLog.RoomTyId = strRateId;
                                                    invLog.SNo = SNo;
                                                    invLog.TrnDate = ratecode;
                                                    lstInventory.Add(invLog);
                                                }
                                            }
                                            catch (Exception ex)
                                            {

                                            }
                                            //Logging Ends...
                                            #endregion
                                        }
                                    }
                                }
                            }
                        }
                        else
                            strMessage = "Records not available";
                        // IsAny is still false when no pair qualified, including when the data
                        // query returned nothing; both cases answer 'Records Not Available'.
                        if (!IsAny)
                        {
                            strMessage = "Records Not Available";
                            return strMessage;
                        }
                        #endregion
                        // Reads the built document back through DataSet inference, which yields
                        // one table per element name. AvailStatusMessage and
                        // StatusApplicationControl rows then line up by index, because each
                        // message holds exactly one control element.
                        if (xmlInvMsg != null && xmlInvMsg.InnerXml.ToString() != "")
                        {
                            StringReader strreader = new StringReader(xmlInvMsg.InnerXml.ToString());
                            DataSet dsReader = new DataSet();
                            dsReader.ReadXml(strreader);
                            DataTable dt_StatusApplicationControl = new DataTable();
                            DataTable dt_AvailStatusMessage = new DataTable();
                            string strRateId = "";
                            string strTransStrDate = "";
                            string strTransEndDate = "";
                            string strbkingLimt = "";
                            int iCurrVal;
                            int curvalu = 0;
                            string strvalusd = "";
                            DateTime dtTemp = System.DateTime.Now;
                            DateTime dtNowaNext = System.DateTime.Now;
                            // PushArray holds the merged ranges as text: room code, start date,
                            // end date and booking limit.
                            DataTable PushArray = new DataTable();

                            PushArray.Columns.Add("RmTy");
                            PushArray.Columns.Add("StartDt");
                            PushArray.Columns.Add("EndDt");
                            PushArray.Columns.Add("RmCount");
                            DataRow pushrow = null;
                            dt_StatusApplicationControl = dsReader.Tables["StatusApplicationControl"];
                            dt_AvailStatusMessage = dsReader.Tables["AvailStatusMessage"];
                            // Merges rows into ranges. A row extends the last range only when it
                            // has the same limit and room code and its End equals the day after
                            // the range's end (dtTemp); otherwise it opens a new range. Example:
                            // one room code with limits 5, 5, 5, 3 on four consecutive days gives
                            // days 1 to 3 at 5 and day 4 at 3. Rows are taken in document order,
                            // so days merge only when that order puts them next to each other.
                            for (int i = 0; i < dt_AvailStatusMessage.Rows.Count; i++)
                            {
                                strbkingLimt = dt_AvailStatusMessage.Rows[i]["BookingLimit"].ToString().Trim();
                                strRateId = dt_StatusApplicationControl.Rows[i]["InvTypeCode"].ToString().Trim();
                                strTransStrDate = dt_StatusApplicationControl.Rows[i]["Start"].ToString().Trim();
                                strTransEndDate = dt_StatusApplicationControl.Rows[i]["End"].ToString().Trim();
                                iCurrVal = Convert.ToInt32(strbkingLimt);
                                dtNowaNext = Convert.ToDateTime(strTransEndDate);
                                if (i == 0)
                                {
                                    pushrow = PushArray.NewRow();
                                    pushrow[0] = strRateId;
                                    pushrow[1] = strTransStrDate;
                                    pushrow[2] = strTransEndDate;
                                    pushrow[3] = strbkingLimt;
                                    PushArray.Rows.Add(pushrow);
                                    curvalu = iCurrVal;
                                    strvalusd = strRateId;
                                    // dtTemp is the date that a following row's End must equal to
                                    // continue this range.
                                    dtTemp = Convert.ToDateTime(strTransEndDate).AddDays(1);

                                }
                                else
                                {
                                    if (curvalu == iCurrVal && strvalusd == strRateId)
                                    {
                                        if (dtTemp == dtNowaNext)
                                        {
                                            PushArray.Rows[PushArray.Rows.Count - 1][2] = (strTransEndDate);
                                            dtTemp = Convert.ToDateTime(strTransEndDate).AddDays(1);
                                        }
                                        else
                                        {
                                            pushrow = PushArray.NewRow();
                                            pushrow[0] = strRateId;
                                            pushrow[1] = strTransStrDate;
                                            pushrow[2] = strTransEndDate;
                                            pushrow[3] = strbkingLimt;
                                            PushArray.Rows.Add(pushrow);
                                            curvalu = iCurrVal;
                                            strvalusd = strRateId;
                                            dtTemp = Convert.ToDateTime(strTransEndDate).AddDays(1);

                                        }
                                    }
                                    else
                                    {
                                        pushrow = PushArray.NewRow();
                                        pushrow[0] = strRateId;
                                        pushrow[1] = strTransStrDate;
                                        pushrow[2] = strTransEndDate;
                                        pushrow[3] = strbkingLimt;
                                        PushArray.Rows.Add(pushrow);
                                        curvalu = iCurrVal;
                                        strvalusd = strRateId;
                                        dtTemp = Convert.ToDateTime(strTransEndDate).AddDays(1);
                                    }
                                }
                            }
                            // At most 500 ranges go into one request; larger sets are split into
                            // full batches of 500 plus one batch for the remainder.
                            int MaxCount = 500;
                            int j = 0;
                            StringBuilder query = new StringBuilder();
                            string RQSent = "";
                            XmlDocument xmlInv;
                            string strLogTime103 = "";

                            if (PushArray.Rows.Count <= MaxCount)
                            {
                                RQSent = crTimeSpan;
                                // Token for the log: year, month, day, hour and second of the run
                                // timestamp followed by the current milliseconds, each without
                                // zero padding, so its length varies and minutes are not part of
                                // it.
                                strLogTime103 = datInvTimeStamp.Year.ToString() + datInvTimeStamp.Month.ToString() + datInvTimeStamp.Day.ToString() + datInvTimeStamp.Hour.ToString() + datInvTimeStamp.Second.ToString() + DateTime.Now.Millisecond;
                                // Builds the envelope header and the opening tags. Range elements
                                // are appended as text, and fnCreateRmInvEndSoapMsg closes every
                                // open tag so LoadXml can parse the request.
                                query = fnCreateRmInvSoapMsg(Guser, Gpsw, GMId);
                                for (int l = 0; l < PushArray.Rows.Count; l++)
                                {
                                    // Values are appended without escaping, so they must contain
                                    // no quotes or angle brackets for LoadXml to succeed.
                                    query.Append("<AvailStatusMessage BookingLimit=\"" + PushArray.Rows[l]["RmCount"].ToString().Trim() + "\">");
                                    query.Append("<StatusApplicationControl Start=\"" + PushArray.Rows[l]["StartDt"].ToString().Trim()
                                                + "\" End=\"" + PushArray.Rows[l]["EndDt"].ToString().Trim() + "\" InvTypeCode=\""
                                                + PushArray.Rows[l]["RmTy"].ToString().Trim() + "\"/>");
                                    query.Append("</AvailStatusMessage>");
                                }
                                query.Append(fnCreateRmInvEndSoapMsg().ToString());
                                xmlInv = new XmlDocument();
                                xmlInv.LoadXml(query.ToString());

                                // Mode 'P' makes fnRMInvPost_Batch also record the
                                // partial-inventory time on an HTTP 200. The whole lstInventory
                                // goes with every batch.
                                fnRMInvPost_Batch(xmlInv, strLogTime103, crCompId, crGDSCode, crHotelCode, strCurDt, crConString, lstInventory,
                                    IsInvDetailTblAvail, "P", objDb);


                                query.Clear();
                            }
                            else
                            {
                                // Batch split. Example with 1234 ranges: countplode is 2, so the
                                // batches cover 0 to 499 and 500 to 999. On the last pass the
                                // remainder 234 gives a final batch from 1000 to 1233 inclusive,
                                // which is why that loop uses <=. With exactly 1000 ranges the
                                // remainder is 0 and no extra batch is sent.
                                int nFromIndex = 0;
                                int nEndIndex = 0;
                                int countplode = 0;

                                countplode = PushArray.Rows.Count / MaxCount;

                                for (int l = 1; l <= countplode; l++)
                                {
                                    if (l == 1)
                                        nFromIndex = 0;
                                    else
                                        nFromIndex = ((l * MaxCount) - MaxCount);
                                    nEndIndex = l * MaxCount;

                                    // Both branches build and post the batch the same way; this
                                    // test only tells apart a set that ends exactly at this
                                    // batch's end.
                                    if (PushArray.Rows.Count == nEndIndex)
                                    {
                                        RQSent = crTimeSpan;

                                        strLogTime103 = datInvTimeStamp.Year.ToString() + datInvTimeStamp.Month.ToString() + datInvTimeStamp.Day.ToString() + datInvTimeStamp.Hour.ToString() + datInvTimeStamp.Second.ToString() + DateTime.Now.Millisecond.ToString();

                                        query = fnCreateRmInvSoapMsg(Guser, Gpsw, GMId);


                                        for (int n = nFromIndex; n < nEndIndex; n++)
                                        {
                                            query.Append("<AvailStatusMessage BookingLimit=\"" + PushArray.Rows[n]["RmCount"].ToString().Trim() + "\">");
                                            query.Append("<StatusApplicationControl Start=\"" + PushArray.Rows[n]["StartDt"].ToString().Trim()
                                                + "\" End=\"" + PushArray.Rows[n]["EndDt"].ToString().Trim() + "\" InvTypeCode=\""
                                                + PushArray.Rows[n]["RmTy"].ToString().Trim() + "\"/>");
                                            query.Append("</AvailStatusMessage>");

                                        }

                                        query.Append(fnCreateRmInvEndSoapMsg().ToString());
                                        xmlInv = new XmlDocument();
                                        xmlInv.LoadXml(query.ToString());

                                        fnRMInvPost_Batch(xmlInv, strLogTime103, crCompId, crGDSCode, crHotelCode, strCurDt, crConString, lstInventory,
                                            IsInvDetailTblAvail, "P", objDb);

                                        query.Clear();
                                    }
                                    else
                                    {
                                        RQSent = crTimeSpan;

                                        strLogTime103 = datInvTimeStamp.Year.ToString() + datInvTimeStamp.Month.ToString() + datInvTimeStamp.Day.ToString() + datInvTimeStamp.Hour.ToString() + datInvTimeStamp.Second.ToString() + DateTime.Now.Millisecond.ToString();

                                        query = fnCreateRmInvSoapMsg(Guser, Gpsw, GMId);

                                        for (int n = nFromIndex; n < nEndIndex; n++)
                                        {
                                            query.Append("<AvailStatusMessage BookingLimit=\"" + PushArray.Rows[n]["RmCount"].ToString().Trim() + "\">");
                                            query.Append("<StatusApplicationControl Start=\"" + PushArray.Rows[n]["StartDt"].ToString().Trim()
                                                + "\" End=\"" + PushArray.Rows[n]["EndDt"].ToString().Trim() + "\" InvTypeCode=\""
                                                + PushArray.Rows[n]["RmTy"].ToString().Trim() + "\"/>");
                                            query.Append("</AvailStatusMessage>");
                                        }

                                        query.Append(fnCreateRmInvEndSoapMsg().ToString());
                                        xmlInv = new XmlDocument();
                                        xmlInv.LoadXml(query.ToString());

                                        fnRMInvPost_Batch(xmlInv, strLogTime103, crCompId, crGDSCode, crHotelCode, strCurDt, crConString, lstInventory,
                                            IsInvDetailTblAvail, "P", objDb);

                                        query.Clear();
                                    }
                                    // Runs after the last full batch to send the rows left over by
                                    // the integer division.
                                    if (l == (PushArray.Rows.Count / MaxCount))
                                    {
                                        if ((PushArray.Rows.Count % MaxCount) > 0)
                                        {
                                            nFromIndex = nEndIndex;
                                            nEndIndex = (l * MaxCount) + ((PushArray.Rows.Count % MaxCount) - 1);

                                            RQSent = crTimeSpan;

                                            strLogTime103 = datInvTimeStamp.Year.ToString() + datInvTimeStamp.Month.ToString() + datInvTimeStamp.Day.ToString() + datInvTimeStamp.Hour.ToString() + datInvTimeStamp.Second.ToString() + DateTime.Now.Millisecond.ToString();

                                            query = fnCreateRmInvSoapMsg(Guser, Gpsw, GMId);

                                            for (int n = nFromIndex; n <= nEndIndex; n++)
                                            {
                                                query.Append("<AvailStatusMessage BookingLimit=\"" + PushArray.Rows[n]["RmCount"].ToString().Trim() + "\">");
                                                query.Append("<StatusApplicationControl Start=\"" + PushArray.Rows[n]["StartDt"].ToString().Trim()
                                                    + "\" End=\"" + PushArray.Rows[n]["EndDt"].ToString().Trim() + "\" InvTypeCode=\""
                                                    + PushArray.Rows[n]["RmTy"].ToString().Trim() + "\"/>");
                                                query.Append("</AvailStatusMessage>");
                                            }

                                            query.Append(fnCreateRmInvEndSoapMsg().ToString());
                                            xmlInv = new XmlDocument();
                                            xmlInv.LoadXml(query.ToString());

                                            fnRMInvPost_Batch(xmlInv, strLogTime103, crCompId, crGDSCode, crHotelCode, strCurDt, crConString, lstInventory,
                                           IsInvDetailTblAvail, "P", objDb);


                                            query.Clear();
                                        }
                                    }
                                }
                            }


                        }
                    }
                    #endregion
                    // Closes the connection opened at the start of the run on the normal path.
                    objDb.wsCloseConnection();

                }
                else
                {
                    #region Log Not Applicable
                    // Reached when fnCheckAvailInv does not return 1; nothing is queried, stored
                    // or posted.
                    strMessage = "Inventory not applicable";
                    #endregion
                }
                #endregion
            }
            #endregion
            #region Error Handling
            catch (Exception e)
            {
                // Any failure in the run lands here: the connection is closed, the message is
                // written through ClsDataBaseLog, and the full exception text is returned instead
                // of a status message.
                clsGDSInterDEDGE objGDSInterface = new clsGDSInterDEDGE();
                objGDSInterface.crConString = crConString;
                objDb.wsCloseConnection();

                #region DB log
                try
                {
                    ClsDataBaseLog log = new ClsDataBaseLog();
                    log.fnCreateLogtoDB(e.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception ex)
                {
                }
                #endregion
                return e.ToString();

            }
            #endregion
            // Empty after a post or when L_UID is blank; otherwise one of the status texts set
            // above.
            return strMessage;

        }
        #endregion

        #region fnInventory Method
        /// <summary>
        /// Rebuilds availability for every active room type mapped in YYINTM0107, for ResMax days
        /// from today capped at 400. Each day's limit is total rooms plus the overbooking allowance
        /// minus rooms counted in FO_ROOM_POS for that date, floored at 0. Every day is
        /// bulk-inserted into YYINTT0102 and, if present, YYINTT0103, and each room type is posted
        /// alone through fnRMInvPost_Batch_Full_Inv. A non-empty strFullInv first deletes all
        /// stored balances for the channel. Afterwards the last-inventory dates are stamped and old
        /// log rows are purged.
        /// </summary>
        public string crInvDEDGE(string crCompId, string crGDSCode, string crHotelCode, string strFullInv)
        {

            #region Variable Declaration

            string GMId = string.Empty, Guser = string.Empty, Gpsw = string.Empty;
            string strMessage = "";
            string strToday = System.DateTime.Now.ToString("yyyyMMdd").Substring(0, 6), strLogFileName = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\InventoryXml\\" + crHotelCode + "_Inv_" + strToday;
            #endregion

            #region Common Variables
            int ResMax = 0; string GdsCode = ""; string strTokenNo = "";
            string strCurDt = "";
            int pushcnt = 0; string LogTime103 = "";
            bool IsInvDetailTblAvail = false;
            System.Collections.Hashtable ht103 = null;
            System.Collections.Hashtable ht102 = null;
            // Result of the YYINTT0103 existence check; while it is 0, no detail rows are written.
            int count = 0;
            // ht102 and ht103 hold one row's column values for Insert_DataBulk, which adds them to
            // the pending batch text in strPostBatch102 and strPostBatch103; cnt102 and pushcnt103
            // count the rows waiting in those batches.
            int cnt102 = 0; string strPostBatch102 = ""; string strFinal102Log = "";
            int pushcnt103 = 0; string strPostBatch103 = ""; string strFinal103Log = "";
            #endregion

            #region Variable initalization
            DataTable dtblshow = new DataTable(), dtblshowRate = new DataTable(), dtRoomList = new DataTable(), dtCMRoomList = new DataTable();
            // TrnDate and TrnDate1 hold the log time of a room type's first and latest logged day;
            // together they bound the YYINTT0103 rows that the post flags on failure.
            string TrnDate = "", TrnDate1 = "", LstInv = "", OverBkngPer = "";
            int OverBookInd = 0, AvailRoom = 0, OverBkRooms = 0;
            DataRow[] retdtRoomCnt = null;
            string strTnow2a = ""; string CM_Room_Code = "";

            #endregion

            #region Code for Logic
            try
            {
                clsCommonData clsCD = new clsCommonData();
                GreenwichMeanTime objgmtime = new GreenwichMeanTime();
                string crGMT = objgmtime.fnGetGMTTime(crCompId, crConString, "1");
                objDb.wsOpenConnection(crConString);
                // Only 1 enables the run; otherwise the message is 'Inventory not applicable', but
                // the timestamp update and log purges after this block still run.
                int isGDsEnbled = clsCD.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb);
                bool IsGDSExist = false, IsInvStcChg = false;
                if (isGDsEnbled == 1)
                {
                    #region Get GDS Info
                    // Only L_UID, which gates message building, and RES_MAX, the number of days,
                    // are used. RES_MAX reads as 0 when null, and then no days are computed.
                    crSql = "SELECT L_UID,ISNULL(RES_MAX,0) AS RES_MAX FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                    DataTable RQresponse = objDb.wsGetRows(crSql);
                    if (RQresponse.Rows.Count != 0)
                    {
                        GdsCode = RQresponse.Rows[0]["L_UID"].ToString().Trim();
                        ResMax = Convert.ToInt32(RQresponse.Rows[0]["RES_MAX"]);
                    }

                    // A non-empty strFullInv clears every stored balance for this company, hotel
                    // and channel before the bulk inserts below; with an empty value the existing
                    // rows are kept.
                    if (strFullInv != "")
                    {
                        crSql = "DELETE FROM YYINTT0102 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "'";
                        objDb.wsInsert(crSql);
                    }


                    string strDays = ""; string strDays1 = "";

                    // strDays1 is the SQL expression for the current local time; it is selected
                    // once here and embedded as C_DT and U_DT in the bulk inserts.
                    strDays1 = objgmtime.fnGetGMT(GreenwichMeanTime.wGMT.GMTLocal, crGMT, ref strDays);
                    crSql = "SELECT " + strDays1 + " AS CURDT";
                    strCurDt = objDb.wsGetVal(crSql);
                    DateTime datInvTimeStamp = Convert.ToDateTime(strCurDt);
                    crTimeSpan = datInvTimeStamp.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
                    strTokenNo = datInvTimeStamp.ToString("HHmmss");


                    //Get POS Info
                    crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT,ISNULL(O1_IND,0) AS OverBkInd  FROM YYINTM0105 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND INV_IND=1";
                    DataTable POSDetails = objDb.wsGetRows(crSql);

                    if (POSDetails.Rows.Count > 0)
                    {
                        Guser = POSDetails.Rows[0]["G_USR"].ToString().Trim();
                        Gpsw = POSDetails.Rows[0]["G_PWD"].ToString().Trim();
                        GMId = POSDetails.Rows[0]["A_ID"].ToString().Trim();
                        OverBookInd = Convert.ToInt16(POSDetails.Rows[0]["OverBkInd"].ToString());
                    }

                    // This query filters by company only, not by hotel or channel; T1_IND decides
                    // the W_IND filter on room positions below.
                    crSql = "SELECT ISNULL(T1_IND,0) AS T1_IND FROM YYINTM0105 WHERE COMPANY_ID = '" + crCompId + "'";
                    int iT1IndVal = Convert.ToInt16(objDb.wsGetVal(crSql));
                    // Total rooms per active room type; AvailRoom starts from TOT_ROOMS of the
                    // matching row, or 0 when the type is missing.
                    crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS , ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId.Trim() + "' AND A_IND IS NULL ";
                    dtblshowRate = objDb.wsGetRows(crSql);
                    int iROOfVal = 0;


                    crSql = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID = '" + crCompId + "'";
                    string N6Ind = objDb.wsGetVal(crSql);

                    crSql = "SELECT ISNULL(SUM(ROOMS),0),ROOM_TY_ID,CONVERT(VARCHAR,STATUS_DT,101) AS STATUS_DT FROM FO_ROOM_POS WHERE COMPANY_ID='" + crCompId.Trim() + "' AND ";
                    if (N6Ind == "1")
                        crSql += " (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                    else
                        crSql += " STATUS_IND IN ('A', 'M','B','R','V') ";

                    crSql += " AND IN_OUT_IND IN (' ', 'I') ";

                    if (iT1IndVal == 1)
                        crSql += " AND (W_IND IS NULL) ";
                    else
                        crSql += " AND (W_IND IS NULL OR W_IND = 2)";

                    crSql += " GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT";
                    dtRoomList = objDb.wsGetRows(crSql);

                    #region Get Overbooking percentage

                    // Percentages are loaded only when OverBkInd is 1; otherwise dtblshow stays
                    // empty and OverBkRooms stays 0.
                    if (OverBookInd == 1)
                    {
                        crSql = "SELECT ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER,ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId.Trim() + "' AND A_IND IS NULL ";
                        dtblshow = objDb.wsGetRows(crSql);
                    }
                    #endregion

                    #region Get Cm Room Mapping table content

                    // Maps each internal room type to the channel's code (A_ID, blank when null);
                    // each day takes the code from the first matching row.
                    crSql = "SELECT ISNULL(A_ID,'') AS A_ID,RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND  INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 ";
                    dtCMRoomList = objDb.wsGetRows(crSql);
                    #region Table Availability Check
                    // An error during the check leaves count at 0, which turns off detail logging
                    // for the whole run.
                    try
                    {
                        crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                        count = objDb.wsGetInt(crSql);
                    }
                    catch (Exception e)
                    {
                    }
                    #endregion
                    #endregion
                    // The post URL for method RI is read once here and passed to every post;
                    // fnRMInvPost_Batch_Full_Inv skips the HTTP call when it is empty.
                    crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND I_METH='RI'";
                    string postURL = objDb.wsGetVal(crSql);

                    // Only active room types with an active mapping are processed; each gets its
                    // own document, its own stored rows and its own post.
                    crSql = "SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId + "' AND A_IND IS NULL AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode
                          + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1)";
                    DataTable dtbRoomCnt = new DataTable();
                    dtbRoomCnt = objDb.wsGetRows(crSql);
                    for (int iROTyWise = 0; iROTyWise < dtbRoomCnt.Rows.Count; iROTyWise++)
                    {
                        string strCurrentSystemCulture = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                        if (strCurrentSystemCulture.Substring(0, 1).ToString().ToUpper() == "M")
                            IsDBool = false;
                        else if (strCurrentSystemCulture.Substring(0, 1).ToString().ToUpper() == "D")
                            IsDBool = true;
                        // Reset for every room type; it stays false when no day is computed, and
                        // then the post for that type is skipped.
                        IsInvStcChg = false;

                        string strRTyp = dtbRoomCnt.Rows[iROTyWise]["ROOM_TY_ID"].ToString().Trim();

                        XmlDocument xmlInvMsg = new XmlDocument();
                        xmlInvMsg.InsertBefore(xmlInvMsg.CreateProcessingInstruction("xml", "version='1.0' standalone='yes'"), xmlInvMsg.ChildNodes[0]);
                        XmlElement xmlInvRoot = xmlInvMsg.CreateElement("OTA_HotelAvailNotifRQ");
                        xmlInvRoot.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                        xmlInvRoot.SetAttribute("Version", "1.000");
                        xmlInvRoot.SetAttribute("EchoToken", strTokenNo);
                        xmlInvMsg.AppendChild(xmlInvRoot);
                        if (GdsCode.Trim() != "")
                        {//Begin Post Value


                            XmlElement xmlInvNtfy = xmlInvMsg.CreateElement("AvailStatusMessages");
                            xmlInvNtfy.SetAttribute("HotelCode", GMId.Trim());
                            xmlInvRoot.AppendChild(xmlInvNtfy);

                            // Days start from the machine's current local time, not from the
                            // database time in strCurDt.
                            DateTime strxfrmdate = System.DateTime.Now;
                            strTnow2a = wsInit.csDate.wFormatDate(strxfrmdate, wsInit.csDate.wDateFormat.DDMMYY, false);

                            string[] strdatay = strTnow2a.Replace("-", "/").Split('/');

                            int iCMYear = Convert.ToInt32(strdatay[0]);
                            int iCMMon = Convert.ToInt32(strdatay[1]);
                            int iCMDate = Convert.ToInt32(strdatay[2]);

                            // Number of days sent is ResMax, capped at 400. Example: 365 gives 365
                            // days, 500 gives 400, and 0 gives none.
                            int iVal = ResMax;
                            if (ResMax > 400)
                            {
                                iVal = 400;
                            }
                            DateTime t3 = strxfrmdate.AddDays(iVal);

                            TrnDate = "";
                            TrnDate1 = "";

                            for (int iDay = 1; iDay <= iVal; iDay++)
                            {
                                string strInvDate = string.Empty;
                                // The date text is reformatted day-first or month-first according
                                // to IsDBool and split. The first two parts are padded to two
                                // digits, and the first four characters of the third part are
                                // taken as the year.
                                if (IsDBool)
                                    strInvDate = wsInit.csDate.wFormatDate(strxfrmdate.ToString().Replace("-", "/"), wsInit.csDate.wDateFormat.DDMMYY, false);
                                else
                                    strInvDate = wsInit.csDate.wFormatDate(strxfrmdate.ToString().Replace("-", "/"), wsInit.csDate.wDateFormat.MMDDYY, false);
                                string[] strDtParts = strInvDate.Replace("-", "/").Split('/');
                                string strDtPart1 = strDtParts[0];
                                string strDtPart2 = strDtParts[1];
                                string strDtPart3 = strDtParts[2];
                                if (strDtPart1.Length == 1)
                                    strDtPart1 = "0" + strDtPart1;
                                if (strDtPart2.Length == 1)
                                    strDtPart2 = "0" + strDtPart2;

                                // Per-day values are reset here so nothing carries over from the
                                // previous day.
                                AvailRoom = 0;
                                OverBkRooms = 0;
                                pushcnt = 0;
                                LstInv = "";
                                CM_Room_Code = "";
                                strFinal103Log = "";
                                iROOfVal = 0;
                                DataRow[] retdtRowsInv = null;
                                DataRow[] retdtRowsOverBk = null;

                                retdtRowsInv = dtblshowRate.Select("ROOM_TY_ID='" + strRTyp + "'");

                                if (retdtRowsInv != null && retdtRowsInv.Length > 0)
                                {
                                    AvailRoom = Convert.ToInt32(retdtRowsInv[0].ItemArray[0].ToString().Trim());
                                }

                                // Occupied rooms for this room type and date. The formatted date
                                // must equal the STATUS_DT text from the query, or iROOfVal stays
                                // 0 and the full total is sent.
                                DataRow[] retdtRowsInvChck = dtRoomList.Select("ROOM_TY_ID='" + strRTyp + "' AND STATUS_DT='" + Convert.ToString(wsInit.csDate.wFormatDate(strxfrmdate, wsInit.csDate.wDateFormat.DDMMYY)) + "'");

                                if (retdtRowsInvChck != null && retdtRowsInvChck.Length > 0)
                                    iROOfVal = Convert.ToInt32(retdtRowsInvChck[0].ItemArray[0].ToString().Trim());

                                if (OverBookInd == 1)
                                {
                                    if (dtblshow != null && dtblshow.Rows.Count > 0)
                                    {

                                        retdtRowsOverBk = dtblshow.Select("ROOM_TY_ID='" + strRTyp + "'");

                                        if (retdtRowsOverBk != null && retdtRowsOverBk.Length > 0)
                                        {
                                            OverBkngPer = "";
                                            OverBkngPer = retdtRowsOverBk[0].ItemArray[0].ToString().Trim();

                                            // The allowance is the floor of total rooms times the
                                            // percentage. Example: 30 rooms at 5% gives floor(1.5)
                                            // = 1, and 40 rooms at 5% gives 2. Convert.ToInt16
                                            // throws for results outside its range.
                                            OverBkRooms = Convert.ToInt16(System.Math.Floor(Convert.ToDecimal(AvailRoom) * (Convert.ToDecimal(OverBkngPer) / 100)));
                                        }
                                    }
                                }
                                // Example: 30 total plus 1 overbooking minus 12 occupied gives 19;
                                // with 35 occupied the result -4 is raised to 0.
                                int finavailCnt = AvailRoom + OverBkRooms - iROOfVal;

                                if (!(finavailCnt > 0))
                                    finavailCnt = 0;
                                pushcnt = finavailCnt;

                                if (finavailCnt < 0)
                                    finavailCnt = 0;

                                // One AvailStatusMessage per day is always added, even at 0, so
                                // every day in the window is sent.
                                XmlElement xmlAvailStatusMessage = xmlInvMsg.CreateElement("AvailStatusMessage");
                                xmlAvailStatusMessage.SetAttribute("BookingLimit", finavailCnt.ToString());
                                xmlInvNtfy.AppendChild(xmlAvailStatusMessage);

                                XmlElement xmlStatusApplicationControl = xmlInvMsg.CreateElement("StatusApplicationControl");
                                retdtRoomCnt = null;
                                CM_Room_Code = "";

                                // The room type query only admits types with an active mapping,
                                // and this table uses the same filter, so a match exists for each
                                // processed type.
                                retdtRoomCnt = dtCMRoomList.Select("RM_TY='" + strRTyp + "'");

                                if (retdtRoomCnt != null && retdtRoomCnt.Length > 0)
                                {

                                    CM_Room_Code = retdtRoomCnt[0].ItemArray[0].ToString().Trim();
                                }
                                xmlStatusApplicationControl.SetAttribute("InvTypeCode", CM_Room_Code.Trim());
                                // Start and End are the same day, written as the year followed by
                                // the first and second parts above.
                                xmlStatusApplicationControl.SetAttribute("Start", strDtPart3.Substring(0, 4) + "-" + strDtPart1 + "-" + strDtPart2);
                                xmlStatusApplicationControl.SetAttribute("End", strDtPart3.Substring(0, 4) + "-" + strDtPart1 + "-" + strDtPart2);
                                xmlAvailStatusMessage.AppendChild(xmlStatusApplicationControl);
                                IsGDSExist = true;
                                IsInvStcChg = true;

                                // Queues this day's balance for YYINTT0102. Keys starting with #
                                // carry the SQL time expression or the word NULL instead of
                                // literal data; how they are rendered is decided by
                                // Insert_DataBulk.
                                cnt102++;
                                ht102 = new System.Collections.Hashtable();
                                ht102.Add("COMPANY_ID", crCompId.Trim());
                                ht102.Add("INT_HOTEL_ID", crHotelCode);
                                ht102.Add("CM_ID", crGDSCode);
                                ht102.Add("ROOM_TY", strRTyp);
                                ht102.Add("TRN_DT", wsInit.csDate.wFormatDate(strxfrmdate, wsInit.csDate.wDateFormat.DDMMYY));
                                ht102.Add("BAL_RM", finavailCnt.ToString());
                                ht102.Add("C_BY", crGDSCode);
                                ht102.Add("#C_DT", strDays1);
                                ht102.Add("U_BY", crGDSCode);
                                ht102.Add("#U_DT", strDays1);
                                ht102.Add("#A_IND", "NULL");
                                strPostBatch102 = clsCommonData.Insert_DataBulk("YYINTT0102", ht102, strPostBatch102);
                                // The batch is written when 100 rows are queued or on the room
                                // type's last day, so each room type ends with all its rows
                                // stored. Example: 250 days writes at days 100, 200 and 250. A
                                // semicolon is added and the write gets its own open and close of
                                // objDb.
                                if (cnt102 == 100 || iDay == iVal)
                                {
                                    strFinal102Log = "";
                                    strFinal102Log = strPostBatch102 + ";";
                                    if (strFinal102Log != "")
                                    {
                                        objDb.wsOpenConnection(crConString);
                                        objDb.wsInsert(strFinal102Log);
                                        objDb.wsCloseConnection();
                                    }
                                    cnt102 = 0;
                                    strPostBatch102 = "";
                                }

                                #region Logging 103 Table
                                // Detail logging is skipped while count is 0; any error here is
                                // swallowed so the day loop continues.
                                try
                                {
                                    LstInv = "";
                                    if (count > 0)
                                    {
                                        IsInvDetailTblAvail = true;

                                        crSql = "SELECT " + strDays1;
                                        LstInv = objDb.wsGetVal(crSql);

                                        // The serial number is one past the stored maximum for
                                        // this key. Rows still queued are not seen, but each
                                        // queued row of a room type has a different TRN_DT, so
                                        // they never share the key.
                                        crSql = "SELECT ISNULL(MAX(S_NO),0) AS S_NO FROM YYINTT0103 WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() +
                                        "' AND CM_ID='" + crGDSCode + "'  AND ROOM_TY='" + strRTyp + "' AND TRN_DT= '" + wsInit.csDate.wFormatDate(strxfrmdate, wsInit.csDate.wDateFormat.DDMMYY) + "'";
                                        int SNo = objDb.wsGetInt(crSql);
                                        SNo += 1;
                                        // The first day's log time and the latest one bound the
                                        // YYINTT0103 rows this room type wrote; they are passed to
                                        // the post as 'from~to'.
                                        if (iDay == 1)
                                            TrnDate = LstInv;
                                        else
                                            TrnDate1 = LstInv;


                                        pushcnt103 += 1;

                                        ht103 = new System.Collections.Hashtable();
                                        ht103.Add("COMPANY_ID", crCompId.Trim());
                                        ht103.Add("INT_HOTEL_ID", crHotelCode);
                                        ht103.Add("CM_ID", crGDSCode);
                                        ht103.Add("ROOM_TY", strRTyp);
                                        ht103.Add("TRN_DT", wsInit.csDate.wFormatDate(strxfrmdate, wsInit.csDate.wDateFormat.DDMMYY));
                                        ht103.Add("LOG_DT", LstInv);
                                        ht103.Add("S_NO", SNo);
                                        ht103.Add("BAL_RM", finavailCnt.ToString());
                                        ht103.Add("C_BY", crGDSCode);
                                        ht103.Add("#C_DT", strDays1);
                                        ht103.Add("U_BY", crGDSCode);
                                        ht103.Add("#U_DT", strDays1);
                                        ht103.Add("#A_IND", "NULL");
                                        strPostBatch103 = clsCommonData.Insert_DataBulk("YYINTT0103", ht103, strPostBatch103);
                                        // Same flush rule as the YYINTT0102 batch: every 100
                                        // queued rows or on the last day.
                                        if (pushcnt103 == 100 || iDay == iVal)
                                        {
                                            strFinal103Log = "";
                                            strFinal103Log = strPostBatch103 + ";";
                                            if (strFinal103Log != "")
                                            {
                                                objDb.wsOpenConnection(crConString);
                                                objDb.wsInsert(strFinal103Log);
                                                objDb.wsCloseConnection();
                                            }
                                            pushcnt103 = 0;
                                            strPostBatch103 = "";

                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                }
                                #endregion

                                // Moves to the next calendar day; the loop runs iVal times from
                                // today.
                                strxfrmdate = strxfrmdate.AddDays(1);
                            }
                            #region Old Method
                            // A room type with no computed days is not posted.
                            if (!IsInvStcChg)
                            {
                                continue;
                            }
                            // Same range merge as in crInvDEDGEPartial; here the document holds a
                            // single room type, so ranges break only where the limit changes.
                            if (xmlInvMsg != null && xmlInvMsg.InnerXml.ToString() != "")
                            {
                                StringReader strreader = new StringReader(xmlInvMsg.InnerXml.ToString());
                                DataSet dsReader = new DataSet();
                                dsReader.ReadXml(strreader);
                                DataTable dt_StatusApplicationControl = new DataTable();
                                DataTable dt_AvailStatusMessage = new DataTable();
                                string strRateId = "";
                                string strTransStrDate = "";
                                string strTransEndDate = "";
                                string strbkingLimt = "";
                                int iCurrVal;
                                int curvalu = 0;
                                string strvalusd = "";
                                DateTime dtTemp = System.DateTime.Now;
                                DateTime dtNowaNext = System.DateTime.Now;
                                DataTable PushArray = new DataTable();

                                PushArray.Columns.Add("RmTy");
                                PushArray.Columns.Add("StartDt");
                                PushArray.Columns.Add("EndDt");
                                PushArray.Columns.Add("RmCount");
                                DataRow pushrow = null;
                                dt_StatusApplicationControl = dsReader.Tables["StatusApplicationControl"];
                                dt_AvailStatusMessage = dsReader.Tables["AvailStatusMessage"];
                                for (int i = 0; i < dt_AvailStatusMessage.Rows.Count; i++)
                                {
                                    strbkingLimt = dt_AvailStatusMessage.Rows[i]["BookingLimit"].ToString().Trim();
                                    strRateId = dt_StatusApplicationControl.Rows[i]["InvTypeCode"].ToString().Trim();
                                    strTransStrDate = dt_StatusApplicationControl.Rows[i]["Start"].ToString().Trim();
                                    strTransEndDate = dt_StatusApplicationControl.Rows[i]["End"].ToString().Trim();
                                    iCurrVal = Convert.ToInt32(strbkingLimt);

                                    dtNowaNext = Convert.ToDateTime(strTransEndDate);

                                    if (i == 0)
                                    {
                                        pushrow = PushArray.NewRow();
                                        pushrow[0] = strRateId;
                                        pushrow[1] = strTransStrDate;
                                        pushrow[2] = strTransEndDate;
                                        pushrow[3] = strbkingLimt;
                                        PushArray.Rows.Add(pushrow);
                                        curvalu = iCurrVal;
                                        strvalusd = strRateId;
                                        dtTemp = Convert.ToDateTime(strTransEndDate).AddDays(1);

                                    }
                                    else
                                    {
                                        if (curvalu == iCurrVal && strvalusd == strRateId)
                                        {
                                            if (dtTemp == dtNowaNext)
                                            {
                                                PushArray.Rows[PushArray.Rows.Count - 1][2] = (strTransEndDate);
                                                dtTemp = Convert.ToDateTime(strTransEndDate).AddDays(1);
                                            }
                                            else
                                            {
                                                pushrow = PushArray.NewRow();
                                                pushrow[0] = strRateId;
                                                pushrow[1] = strTransStrDate;
                                                pushrow[2] = strTransEndDate;
                                                pushrow[3] = strbkingLimt;
                                                PushArray.Rows.Add(pushrow);
                                                curvalu = iCurrVal;
                                                strvalusd = strRateId;
                                                dtTemp = Convert.ToDateTime(strTransEndDate).AddDays(1);
                                            }
                                        }
                                        else
                                        {
                                            pushrow = PushArray.NewRow();
                                            pushrow[0] = strRateId;
                                            pushrow[1] = strTransStrDate;
                                            pushrow[2] = strTransEndDate;
                                            pushrow[3] = strbkingLimt;
                                            PushArray.Rows.Add(pushrow);
                                            curvalu = iCurrVal;
                                            strvalusd = strRateId;
                                            dtTemp = Convert.ToDateTime(strTransEndDate).AddDays(1);
                                        }

                                    }
                                }
                                // With at most 400 days per room type there are never more than
                                // 400 ranges, so only the first branch below runs; the split
                                // branch divides larger sets the same way as in crInvDEDGEPartial.
                                int MaxCount = 500;
                                int j = 0;
                                StringBuilder query = new StringBuilder();
                                string RQSent = "";
                                XmlDocument xmlInv;
                                if (PushArray.Rows.Count <= MaxCount)
                                {
                                    RQSent = crTimeSpan;
                                    // Log token built from the run timestamp and the current
                                    // milliseconds, unpadded and without minutes.
                                    LogTime103 = datInvTimeStamp.Year.ToString() + datInvTimeStamp.Month.ToString() + datInvTimeStamp.Day.ToString() + datInvTimeStamp.Hour.ToString() + datInvTimeStamp.Second.ToString() + DateTime.Now.Millisecond;
                                    query = fnCreateRmInvSoapMsg(Guser, Gpsw, GMId);
                                    for (int l = 0; l < PushArray.Rows.Count; l++)
                                    {
                                        query.Append("<AvailStatusMessage BookingLimit=\"" + PushArray.Rows[l]["RmCount"].ToString().Trim() + "\">");
                                        query.Append("<StatusApplicationControl Start=\"" + PushArray.Rows[l]["StartDt"].ToString().Trim()
                                                    + "\" End=\"" + PushArray.Rows[l]["EndDt"].ToString().Trim() + "\" InvTypeCode=\""
                                                    + PushArray.Rows[l]["RmTy"].ToString().Trim() + "\"/>");
                                        query.Append("</AvailStatusMessage>");
                                    }
                                    query.Append(fnCreateRmInvEndSoapMsg().ToString());
                                    xmlInv = new XmlDocument();
                                    xmlInv.LoadXml(query.ToString());

                                    // objDb is opened for the post because
                                    // fnRMInvPost_Batch_Full_Inv writes its logs and failure flags
                                    // through it, and it is closed again right after.
                                    objDb.wsOpenConnection(crConString);
                                    // Mode 'F' together with the room type and the log-time range
                                    // lets the post flag this room type's stored balances and
                                    // detail rows when the push fails.
                                    fnRMInvPost_Batch_Full_Inv(xmlInv, LogTime103, crCompId, crGDSCode, crHotelCode, strCurDt, crConString,
                                        TrnDate + "~" + TrnDate1, IsInvDetailTblAvail, "F", objDb, strRTyp, postURL);
                                    objDb.wsCloseConnection();

                                    query.Clear();
                                }
                                else
                                {
                                    // Batch split with the same arithmetic as in
                                    // crInvDEDGEPartial: full batches of 500, then the remainder
                                    // with an inclusive end index.
                                    int nFromIndex = 0;
                                    int nEndIndex = 0;
                                    int countplode = 0;
                                    countplode = PushArray.Rows.Count / MaxCount;
                                    for (int l = 1; l <= countplode; l++)
                                    {
                                        if (l == 1)
                                            nFromIndex = 0;
                                        else
                                            nFromIndex = ((l * MaxCount) - MaxCount);
                                        nEndIndex = l * MaxCount;
                                        if (PushArray.Rows.Count == nEndIndex)
                                        {
                                            RQSent = crTimeSpan;
                                            LogTime103 = datInvTimeStamp.Year.ToString() + datInvTimeStamp.Month.ToString() + datInvTimeStamp.Day.ToString() + datInvTimeStamp.Hour.ToString() + datInvTimeStamp.Second.ToString() + DateTime.Now.Millisecond.ToString();
                                            query = fnCreateRmInvSoapMsg(Guser, Gpsw, GMId);
                                            for (int n = nFromIndex; n < nEndIndex; n++)
                                            {
                                                query.Append("<AvailStatusMessage BookingLimit=\"" + PushArray.Rows[n]["RmCount"].ToString().Trim() + "\">");
                                                query.Append("<StatusApplicationControl Start=\"" + PushArray.Rows[n]["StartDt"].ToString().Trim()
                                                    + "\" End=\"" + PushArray.Rows[n]["EndDt"].ToString().Trim() + "\" InvTypeCode=\""
                                                    + PushArray.Rows[n]["RmTy"].ToString().Trim() + "\"/>");
                                                query.Append("</AvailStatusMessage>");
                                            }
                                            query.Append(fnCreateRmInvEndSoapMsg().ToString());
                                            xmlInv = new XmlDocument();
                                            xmlInv.LoadXml(query.ToString());

                                            objDb.wsOpenConnection(crConString);
                                            fnRMInvPost_Batch_Full_Inv(xmlInv, LogTime103, crCompId, crGDSCode, crHotelCode, strCurDt, crConString,
                                                TrnDate + "~" + TrnDate1, IsInvDetailTblAvail, "F", objDb, strRTyp, postURL);

                                            query.Clear();
                                            objDb.wsCloseConnection();
                                        }
                                        else
                                        {
                                            RQSent = crTimeSpan;
                                            LogTime103 = datInvTimeStamp.Year.ToString() + datInvTimeStamp.Month.ToString() + datInvTimeStamp.Day.ToString() + datInvTimeStamp.Hour.ToString() + datInvTimeStamp.Second.ToString() + DateTime.Now.Millisecond.ToString();
                                            query = fnCreateRmInvSoapMsg(Guser, Gpsw, GMId);
                                            for (int n = nFromIndex; n < nEndIndex; n++)
                                            {
                                                query.Append("<AvailStatusMessage BookingLimit=\"" + PushArray.Rows[n]["RmCount"].ToString().Trim() + "\">");
                                                query.Append("<StatusApplicationControl Start=\"" + PushArray.Rows[n]["StartDt"].ToString().Trim()
                                                    + "\" End=\"" + PushArray.Rows[n]["EndDt"].ToString().Trim() + "\" InvTypeCode=\""
                                                    + PushArray.Rows[n]["RmTy"].ToString().Trim() + "\"/>");
                                                query.Append("</AvailStatusMessage>");
                                            }
                                            query.Append(fnCreateRmInvEndSoapMsg().ToString());
                                            xmlInv = new XmlDocument();
                                            xmlInv.LoadXml(query.ToString());

                                            objDb.wsOpenConnection(crConString);
                                            fnRMInvPost_Batch_Full_Inv(xmlInv, LogTime103, crCompId, crGDSCode, crHotelCode, strCurDt, crConString,
                                               TrnDate + "~" + TrnDate1, IsInvDetailTblAvail, "F", objDb, strRTyp, postURL);

                                            query.Clear();
                                            objDb.wsCloseConnection();
                                        }
                                        if (l == (PushArray.Rows.Count / MaxCount))
                                        {
                                            if ((PushArray.Rows.Count % MaxCount) > 0)
                                            {
                                                nFromIndex = nEndIndex;
                                                nEndIndex = (l * MaxCount) + ((PushArray.Rows.Count % MaxCount) - 1);
                                                RQSent = crTimeSpan;
                                                LogTime103 = datInvTimeStamp.Year.ToString() + datInvTimeStamp.Month.ToString() + datInvTimeStamp.Day.ToString() + datInvTimeStamp.Hour.ToString() + datInvTimeStamp.Second.ToString() + DateTime.Now.Millisecond.ToString();
                                                query = fnCreateRmInvSoapMsg(Guser, Gpsw, GMId);
                                                for (int n = nFromIndex; n <= nEndIndex; n++)
                                                {
                                                    query.Append("<AvailStatusMessage BookingLimit=\"" + PushArray.Rows[n]["RmCount"].ToString().Trim() + "\">");
                                                    query.Append("<StatusApplicationControl Start=\"" + PushArray.Rows[n]["StartDt"].ToString().Trim()
                                                        + "\" End=\"" + PushArray.Rows[n]["EndDt"].ToString().Trim() + "\" InvTypeCode=\""
                                                        + PushArray.Rows[n]["RmTy"].ToString().Trim() + "\"/>");
                                                    query.Append("</AvailStatusMessage>");
                                                }
                                                query.Append(fnCreateRmInvEndSoapMsg().ToString());
                                                xmlInv = new XmlDocument();
                                                xmlInv.LoadXml(query.ToString());

                                                objDb.wsOpenConnection(crConString);
                                                fnRMInvPost_Batch_Full_Inv(xmlInv, LogTime103, crCompId, crGDSCode, crHotelCode, strCurDt, crConString,
                                                TrnDate + "~" + TrnDate1, IsInvDetailTblAvail, "F", objDb, strRTyp, postURL);

                                                query.Clear();
                                                objDb.wsCloseConnection();
                                            }
                                        }
                                    }

                                }

                            }
                            #endregion
                        }
                    }

                    // When no room type produced a message, the method returns here and skips the
                    // timestamp update and the purges below.
                    if (!IsGDSExist)
                    {
                        strMessage = "Records Not Available";
                        return strMessage;
                    }
                    #endregion
                }
                else
                {
                    strMessage = "Inventory not applicable";
                }

                // Runs for every outcome that reaches this point, including 'Inventory not
                // applicable'.
                string str100D1 = "";
                objDb.wsOpenConnection(crConString);
                try
                {
                    string[] strInvTm = strCurDt.Split(' ');
                    // LAST_INV_DT gets only the date part of strCurDt, and LAST_INV_DT_PARTIAL
                    // gets the full timestamp.
                    crSql = "UPDATE YYINTM0105 SET LAST_INV_DT='" + strInvTm[0] + "', LAST_INV_DT_PARTIAL='" + strCurDt + "' WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() + "' AND CM_ID='" + crGDSCode + "'";
                    objDb.wsInsert(crSql);

                    // The cutoff is 60 days before the database server's GETDATE, as yyyy/mm/dd
                    // text (style 111); log rows on or before it are deleted from YYINTT0100 and
                    // YYINTT0101 for this channel.
                    crSql = "SELECT CONVERT(VARCHAR,GETDATE()-60,111) AS PASTDATE";
                    str100D1 = objDb.wsGetVal(crSql).ToString().Trim();
                    crSql = "DELETE FROM YYINTT0100 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND LOG_DT <='" + str100D1 + "'";
                    objDb.wsInsert(crSql);
                    crSql = "DELETE FROM YYINTT0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND LOG_DT <='" + str100D1 + "'";
                    objDb.wsInsert(crSql);
                }
                catch (Exception e)
                {
                }

                try
                {
                    // The same 60-day cutoff purges YYINTT0103, but only when that table exists.
                    crSql = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME='YYINTT0103'";
                    int tabcnt1 = objDb.wsGetInt(crSql);
                    if (tabcnt1 > 0)
                    {
                        crSql = "DELETE FROM YYINTT0103 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND LOG_DT <='" + str100D1 + "'";
                        objDb.wsInsert(crSql);
                    }
                }
                catch (Exception e)
                {
                }

                try
                {
                    // A separate 30-day cutoff, reusing str100D1, clears DB_TEMP_FILES rows for
                    // this company whose USER_ID is the channel id.
                    crSql = "SELECT CONVERT(VARCHAR,GETDATE()-30,111) AS PASTDATE";
                    str100D1 = objDb.wsGetVal(crSql).ToString().Trim();
                    crSql = "DELETE FROM DB_TEMP_FILES WHERE COMPANY_ID='" + crCompId + "' AND USER_ID='" + crGDSCode + "' AND TRN_DT <='" + str100D1 + "'";
                    objDb.wsInsert(crSql);
                }
                catch (Exception ex)
                {
                }

                objDb.wsCloseConnection();
            }
            catch (Exception e)
            {
                // Failures close the connection and are logged, but the method still returns
                // strMessage, so callers see the last status text set, often empty, rather than
                // the error.
                objDb.wsCloseConnection();
                try
                {
                    ClsDataBaseLog log = new ClsDataBaseLog();
                    log.fnCreateLogtoDB(e.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception ex)
                {
                }
            }
            #endregion
            return strMessage;
        }
        #endregion


        #region Debug Purpose Log File Method
        /// <summary>
        /// Appends text to LogFile/iHMRmSyncLogFile.txt under the application base directory,
        /// creating the folder and the file when missing. A new file starts with its last write
        /// time, its path and the text; later calls add 'Date :', the current time, a newline and
        /// the text. Any I/O failure is rethrown as a plain Exception carrying the original message
        /// and stack trace.
        /// </summary>
        public void LogFileErr_2(string Logerrors)
        {
            string strDirectory = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string strLogFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHMRmSyncLogFile" + ".txt";
            StreamWriter strmWriter;
            try
            {
                lock (logFileLock)
                {
                    if (!Directory.Exists(strDirectory))
                        Directory.CreateDirectory(strDirectory);
                    if (!File.Exists(strLogFile))
                    {
                        using (strmWriter = File.CreateText(strLogFile))
                        {
                            strmWriter.WriteLine(File.GetLastWriteTime(strLogFile) + Environment.NewLine + strLogFile + Environment.NewLine + Logerrors);
                        }
                    }
                    else
                    {
                        File.AppendAllText(strLogFile, "Date :" + DateTime.Now.ToString() + Environment.NewLine + Logerrors);
                    }

                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message + e.StackTrace);
            }
        }
        #endregion
        #region Private Functions


        /// <summary>
        /// Method returns String Builder value to send POST Request
        /// </summary>
        private System.Text.StringBuilder fnCreateRmInvSoapMsg(string GUsrNm, string GPSW, string HotelCode)
        {
            // Returns an open builder: the caller appends AvailStatusMessage elements and then
            // fnCreateRmInvEndSoapMsg, which closes AvailStatusMessages, the OTA request, the body
            // and the envelope.
            StringBuilder query = new StringBuilder();
            string strTimeStamp;
            strTimeStamp = strTimeStamp = System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
            // EchoToken built from the current year, month, day, hour, minute, second and
            // millisecond, unpadded; two calls in the same millisecond get the same token.
            string TokenNo = System.DateTime.Now.Year.ToString() + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Day.ToString() + System.DateTime.Now.Hour.ToString() + System.DateTime.Now.Minute.ToString()
                                + System.DateTime.Now.Second.ToString() + System.DateTime.Now.Millisecond.ToString();

            query.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            query.Append(" <soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            query.Append(" <soap:Header>");
            // WS-Security UsernameToken with the PasswordText type; user and password go through
            // SecurityElement.Escape so XML special characters in them still parse.
            query.Append(" <wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
            query.Append(" <wsse:UsernameToken><wsse:Username>" + System.Security.SecurityElement.Escape(GUsrNm) + "</wsse:Username>");
            query.Append(" <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + System.Security.SecurityElement.Escape(GPSW) + "</wsse:Password>");
            query.Append(" </wsse:UsernameToken></wsse:Security>");
            query.Append(" </soap:Header><soap:Body>");
            query.Append(" <OTA_HotelAvailNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"" + TokenNo
                                           + "\" TimeStamp=\"" + strTimeStamp + "\" Version=\"1.0\">");
            // Fixed requestor identification sent with every request.
            query.Append(" <POS><Source><RequestorID Type=\"22\" ID=\"WINHMS\" /></Source></POS>");

            // HotelCode is the A_ID read from YYINTM0105 and is inserted without escaping; this
            // tag stays open for the caller's messages.
            query.Append("<AvailStatusMessages HotelCode=\"" + HotelCode + "\">");
            return query;
        }


        /// <summary>
        /// Method returns String Builder value of end tag for AVAIL
        /// </summary>
        private System.Text.StringBuilder fnCreateRmInvEndSoapMsg()
        {
            // Closing tags in the reverse order of those opened by fnCreateRmInvSoapMsg.
            StringBuilder query = new StringBuilder();
            query.Append("</AvailStatusMessages>");
            query.Append("</OTA_HotelAvailNotifRQ>");
            query.Append("</soap:Body>");
            query.Append("</soap:Envelope>");
            return query;
        }


        /// <summary>
        /// Returns the request text with the security password hidden, for logging
        /// </summary>
        private string fnMaskPassword(XmlDocument xmlDoc)
        {
            // A deep clone is edited, so the document that will be posted keeps the real password.
            // Every Password element in the WS-Security namespace becomes ****, and the clone's
            // text is returned for the request log.
            XmlDocument xmlLog = (XmlDocument)xmlDoc.CloneNode(true);
            foreach (XmlNode pwdNode in xmlLog.GetElementsByTagName("Password", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"))
            {
                pwdNode.InnerText = "****";
            }
            return xmlLog.OuterXml;
        }



        /// <summary>
        /// Method Called on Inventory to post and process response
        /// </summary>
        private void fnRMInvPost_Batch(XmlDocument xmlInv, string TknNo, string crCompanyID, string crGdsCode, string iHotelCode, string strCurDt, string conStr, List<clsInvDetailsLog> lstInventory, bool IsInvDetailTblAvail, string Mode, clsDbUtil objDbInr)
        {
            // Posts one partial-inventory request and applies the result. It opens a GDS log row,
            // logs the masked request as IQ, posts to the RI URL, logs the response as IS, then
            // reads the sent ranges back. On HTTP 200 with a Success element every sent Start date
            // and lstInventory entry is updated with 0, otherwise with 1; Mode 'P' also records
            // the partial time on any HTTP 200. The log row is closed with the outcome on both
            // normal and failed paths.
            int lastPollTimeHistoryID = 0;
            string CMReqStatmnt = "";
            clsGDSInterDEDGE objGDSInterface = new clsGDSInterDEDGE();
            objGDSInterface.crConString = conStr;
            // ValidResp becomes 1 only on HTTP 200 with a Success element; it and
            // lastPollTimeRemarks are written by UpdateGDSLog.
            int ValidResp = 0;
            string lastPollTimeRemarks = "";
            string strlgmt = "";
            try
            {
                clsCommonData clsCD = new clsCommonData();
                #region Post
                // Looks up the URL for method RI for this company, channel and hotel; an empty
                // result skips the HTTP call.
                string postURL = objGDSInterface.crSelectPostURL(crCompanyID, crGdsCode, iHotelCode.Trim(), "RI");

                string lastPollTimesqlStatement = ": DATE=" + strCurDt + ";GDS CODE=" + crGdsCode + ";TOKEN NO=" + TknNo;

                // The returned id ties this request to the UpdateGDSLog call that closes it.
                lastPollTimeHistoryID = objGDSInterface.CreateGDSLog(crCompanyID.Trim(), crGdsCode, iHotelCode, strCurDt, "RI", postURL, TknNo, "", "", "", "", "", "", "");


                string strToday = System.DateTime.Now.ToString("yyyyMMdd").Substring(0, 6), strLogFileName = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\InventoryXml\\" + iHotelCode + "_Inv_" + strToday;
                GreenwichMeanTime objgmtime = new GreenwichMeanTime();
                string crGMT = objgmtime.fnGetGMTTime(crCompanyID, crConString, "1");
                string strgmt = objgmtime.fnGetGMT(GreenwichMeanTime.wGMT.GMTLocal, crGMT, ref strlgmt);

                string strnTime = strCurDt;
                // Turns the run time into a name part by dropping slashes and replacing spaces and
                // colons with dots; request and response logs are both named RI_ followed by it.
                strnTime = strnTime.Replace("/", "").Replace(" ", ".").Replace(":", ".");

                string responsStr = string.Empty;
                try
                {
                    try
                    {
                        // The request log stores the masked copy; the real document, password
                        // included, is what gets posted.
                        byte[] queryAry = System.Text.Encoding.UTF8.GetBytes(fnMaskPassword(xmlInv));
                        string DBfile = @"\XmlFiles\InventoryXml\" + iHotelCode + "_INV_" + strToday;

                        clsCD.fnCreateDBLog("RI_" + strnTime, queryAry, crCompanyID, crGdsCode, crConString, 0,
                            DBfile, "IQ", strCurDt, objDbInr);
                    }
                    catch (Exception e)
                    {
                    }


                    //Calling API
                    if (postURL != "")
                        responsStr = clsCD.wHttpPost(postURL, xmlInv.OuterXml.ToString());
                }
                catch (Exception e)
                {
                    // Post failures are logged and processing continues with an empty response,
                    // which leads to status 1 unless the recorded HTTP code is 200.
                    try
                    {
                        ClsDataBaseLog log = new ClsDataBaseLog();
                        log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                //Loading the xmlresponse to XmlInvResp - Start
                XmlDocument xmlInvResp = new XmlDocument();

                // Empty or null responses skip parsing, so ds_update_InvNtfyResp stays empty and
                // no Success table is found later.
                if (responsStr != "" && responsStr != null)
                {

                    try
                    {
                        xmlInvResp.LoadXml(responsStr);
                        // With isEnableDbLog false the response is saved as a file in the dated
                        // InventoryXml folder; otherwise it goes to the database log as IS under
                        // the same name as the request.
                        if (!isEnableDbLog)
                        {
                            xmlInvResp.Save(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\XmlFiles\\InventoryXml\\" + iHotelCode + "_Inv_" + strToday + "\\" + "_RM_RESP_" + crGdsCode + "_" + crCompanyID + " _" + iHotelCode + strnTime + ".xml");
                        }
                        else
                        {
                            try
                            {
                                strgmt = objgmtime.fnGetGMT(GreenwichMeanTime.wGMT.GMTLocal, crGMT, ref strlgmt);
                                crSql = "SELECT " + strgmt;

                                strnTime = strCurDt;
                                strnTime = strnTime.Replace("/", "").Replace(" ", ".").Replace(":", ".");


                                byte[] queryAry13 = System.Text.Encoding.UTF8.GetBytes(responsStr);
                                string DBfile = @"\XmlFiles\InventoryXml\" + iHotelCode + "_INV_" + strToday;
                                clsCD.fnCreateDBLog("RI_" + strnTime, queryAry13, crCompanyID, crGdsCode, crConString, 0,
                                    DBfile, "IS", strCurDt, objDbInr);
                            }
                            catch (Exception e)
                            {
                                ClsDataBaseLog log = new ClsDataBaseLog();
                                log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            ClsDataBaseLog log = new ClsDataBaseLog();
                            log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                        }
                        catch (Exception ex)
                        {
                        }


                    }
                }
                //Loading the xmlresponse to XmlInvResp - End



                //Processing xml doc for comparing Sent Inventory with Response and update YYINTT0102 - Start

                StringReader strreader = new StringReader(xmlInv.InnerXml.ToString());
                // The sent request is read back to get its StatusApplicationControl rows, whose
                // Start dates drive crUpdateInvLat.
                DataSet dsReader = new DataSet();
                dsReader.ReadXml(strreader);

                DataTable dt_StatusApplicationControl = new DataTable();
                dt_StatusApplicationControl = dsReader.Tables["StatusApplicationControl"];
                DataSet ds_update_InvNtfyResp = new DataSet();
                if (xmlInvResp != null && xmlInvResp.InnerXml.ToString() != "")
                {
                    StringReader strreader1 = new StringReader(xmlInvResp.InnerXml.ToString());

                    ds_update_InvNtfyResp.ReadXml(strreader1);
                }

                //Processing xml doc for comparing Sent Inventory with Response and update YYINTT0102 - end



                //Check For HTTP Response Code = 200 for valid response - Start

                if (clsCD.wHttpRespCode == "200")
                {
                    // HTTP 200 alone is not success: the response must also parse into an
                    // OTA_HotelAvailNotifRS table that has a Success column.
                    try
                    {
                        if (Mode == "P")
                        {

                            // In partial mode the partial-inventory time is recorded on any HTTP
                            // 200, before the Success check.
                            objGDSInterface.crUpdatePartialInvTime(strCurDt, crCompanyID, iHotelCode, crGdsCode);
                        }
                        DataTable dtSuccess = ds_update_InvNtfyResp.Tables["OTA_HotelAvailNotifRS"];
                        try
                        {
                            // DataSet inference turns an empty Success child of the response root
                            // into a column of the OTA_HotelAvailNotifRS table; a response without
                            // it takes the else branch.
                            if (dtSuccess != null && dtSuccess.Rows.Count > 0 && dtSuccess.Columns.Contains("Success"))
                            {
                                lastPollTimeRemarks = "SUCCESS:";
                                ValidResp = 1;
                                if (dt_StatusApplicationControl.Rows.Count != 0 && dt_StatusApplicationControl != null)
                                {
                                    for (int p = 0; p < dt_StatusApplicationControl.Rows.Count; p++)
                                    {
                                        // Status 0 is passed for each sent Start date; the failure
                                        // branches pass 1 for the same dates.
                                        objGDSInterface.crUpdateInvLat(crCompanyID, iHotelCode, dt_StatusApplicationControl.Rows[p]["Start"].ToString().Trim(), 0, crGdsCode);
                                    }
                                }

                                try
                                {
                                    if (IsInvDetailTblAvail == true)
                                    {
                                        // lstInventory holds every detail row logged in the run,
                                        // so each batch applies its own result to all of them.
                                        foreach (clsInvDetailsLog invLog in lstInventory)
                                        {
                                            clsInvDetailsLog PLog = invLog;
                                            objGDSInterface.crUpdateInvLatDetails(PLog.CompanyId, PLog.HotelCode, PLog.TrnDate, 0, PLog.ChmgrId, PLog.SNo, PLog.LogDate);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {

                                }
                            }
                            else
                            {
                                if (dt_StatusApplicationControl.Rows.Count != 0 && dt_StatusApplicationControl != null)
                                {
                                    for (int p = 0; p < dt_StatusApplicationControl.Rows.Count; p++)
                                    {
                                        objGDSInterface.crUpdateInvLat(crCompanyID, iHotelCode, dt_StatusApplicationControl.Rows[p]["Start"].ToString().Trim(), 1, crGdsCode);
                                    }
                                }
                                try
                                {
                                    if (IsInvDetailTblAvail == true)
                                    {
                                        foreach (clsInvDetailsLog invLog in lstInventory)
                                        {
                                            clsInvDetailsLog PLog = invLog;
                                            objGDSInterface.crUpdateInvLatDetails(PLog.CompanyId, PLog.HotelCode, PLog.TrnDate, 1, PLog.ChmgrId, PLog.SNo, PLog.LogDate);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {

                                }
                            }

                        }
                        catch (Exception e)
                        {
                            try
                            {
                                ClsDataBaseLog log = new ClsDataBaseLog();
                                log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                            }
                            catch (Exception ex)
                            {
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        try
                        {
                            ClsDataBaseLog log = new ClsDataBaseLog();
                            log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                else//if response returns any other values
                {
                    // Any non-200 code takes the same path as a 200 without Success: every sent
                    // date and every logged detail entry is updated with status 1.
                    if (dt_StatusApplicationControl.Rows.Count != 0 && dt_StatusApplicationControl != null)
                    {
                        for (int p = 0; p < dt_StatusApplicationControl.Rows.Count; p++)
                        {
                            objGDSInterface.crUpdateInvLat(crCompanyID, iHotelCode, dt_StatusApplicationControl.Rows[p]["Start"].ToString().Trim(), 1, crGdsCode);
                        }
                    }
                    try
                    {
                        if (IsInvDetailTblAvail == true)
                        {
                            foreach (clsInvDetailsLog invLog in lstInventory)
                            {
                                clsInvDetailsLog PLog = invLog;
                                objGDSInterface.crUpdateInvLatDetails(PLog.CompanyId, PLog.HotelCode, PLog.TrnDate, 1, PLog.ChmgrId, PLog.SNo, PLog.LogDate);
                            }
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
                //Check For HTTP Response Code = 200 for valid response - End

                objGDSInterface.UpdateGDSLog(crCompanyID, crGdsCode, iHotelCode, strCurDt, ValidResp, clsCD.wHttpRespCode, lastPollTimeRemarks, lastPollTimeHistoryID, TknNo);
                #endregion
            }
            #region Error Handling
            catch (Exception e)
            {
                // On an exception the log row is closed with the code from the static
                // wsInit.cHttpPost.wHttpRespCode rather than the instance's, and ValidResp keeps
                // whatever value it had reached.
                objGDSInterface.UpdateGDSLog(crCompanyID, crGdsCode, iHotelCode, strCurDt, ValidResp, wsInit.cHttpPost.wHttpRespCode, lastPollTimeRemarks, lastPollTimeHistoryID, TknNo);

                try
                {
                    ClsDataBaseLog log = new ClsDataBaseLog();
                    log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                }
                catch (Exception ex)
                {
                }

            }

            #endregion

        }


        /// <summary>
        /// Posts one full-inventory request for one room type to postURL. It logs the masked
        /// request as IQ and the response as IS, each stamped with the database time plus the
        /// current milliseconds. A 200 with a Success element only sets ValidResp. Any other result
        /// sets A_IND=1 on every YYINTT0102 row of the room type and on the YYINTT0103 rows logged
        /// within the from~to range, and that flag makes crInvDEDGEPartial resend those dates.
        /// </summary>
        private void fnRMInvPost_Batch_Full_Inv(XmlDocument xmlInv, string TknNo, string crCompanyID, string crGdsCode, string iHotelCode, string strCurDt, string conStr, string LogTime103, bool IsInvDetailTblAvail, string Mode, clsDbUtil objDbInr, string RoomTypeId, string postURL)
        {
            int ValidResp = 0;
            string strlgmt = "";
            string lastPollTimeRemarks = "";
            string CMReqStatmnt = "";
            try
            {
                clsCommonData clsCD = new clsCommonData();
                #region Post
                string strToday = System.DateTime.Now.ToString("yyyyMMdd").Substring(0, 6), strLogFileName = AppDomain.CurrentDomain.BaseDirectory.ToString() + "XmlFiles\\InventoryXml\\" + iHotelCode + "_Inv_" + strToday;
                GreenwichMeanTime objgmtime = new GreenwichMeanTime();
                string crGMT = objgmtime.fnGetGMTTime(crCompanyID, crConString, "1");
                string strgmt = objgmtime.fnGetGMT(GreenwichMeanTime.wGMT.GMTLocal, crGMT, ref strlgmt);

                string strnTime = strCurDt;
                strnTime = strnTime.Replace("/", "").Replace(" ", ".").Replace(":", ".");

                string responsStr = string.Empty;
                string frmtime = "";
                string totime = "";
                try
                {
                    try
                    {
                        // LogTime103 arrives as 'from~to'; the two parts bound the LOG_DT range of
                        // the detail rows flagged on failure, and both are empty when the room
                        // type logged no detail rows.
                        string[] strLogTm = LogTime103.Split('~');
                        frmtime = strLogTm[0];
                        totime = strLogTm[1];
                        byte[] queryAry = System.Text.Encoding.UTF8.GetBytes(fnMaskPassword(xmlInv));
                        string DBfile = @"\XmlFiles\InventoryXml\" + iHotelCode + "_INV_" + strToday;
                        crSql = "SELECT " + strgmt;
                        // The log time is the database's current time text followed by a dot and
                        // the current milliseconds.
                        string strLogTime = objDbInr.wsGetVal(crSql) + "." + System.DateTime.Now.ToString("fff");
                        clsCD.fnCreateDBLog("RI_" + strnTime,
                                queryAry, crCompanyID, crGdsCode, crConString, 0, DBfile, "IQ", strLogTime, objDbInr);
                    }
                    catch (Exception e)
                    {
                    }




                    //Calling API
                    if (postURL != "")
                        responsStr = clsCD.wHttpPost(postURL, xmlInv.OuterXml.ToString());
                }
                catch (Exception e)
                {
                    try
                    {
                        ClsDataBaseLog log = new ClsDataBaseLog();
                        log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                #region Loading the xmlresponse to XmlInvResp - Start
                XmlDocument xmlInvResp = new XmlDocument();

                // Empty or null responses skip parsing, so no Success table exists and a 200 then
                // counts as a rejection.
                if (responsStr != "" && responsStr != null)
                {

                    try
                    {
                        xmlInvResp.LoadXml(responsStr);
                        if (!isEnableDbLog)
                        {
                            xmlInvResp.Save(AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\XmlFiles\\InventoryXml\\" + iHotelCode + "_Inv_" + strToday + "\\" + "_RM_RESP_" + crGdsCode + "_" + crCompanyID + " _" + iHotelCode + strnTime + ".xml");
                        }
                        else
                        {
                            try
                            {
                                strgmt = objgmtime.fnGetGMT(GreenwichMeanTime.wGMT.GMTLocal, crGMT, ref strlgmt);
                                crSql = "SELECT " + strgmt;
                                strnTime = strCurDt;
                                strnTime = strnTime.Replace("/", "").Replace(" ", ".").Replace(":", ".");
                                byte[] queryAry13 = System.Text.Encoding.UTF8.GetBytes(responsStr);
                                string DBfile = @"\XmlFiles\InventoryXml\" + iHotelCode + "_INV_" + strToday;
                                crSql = "SELECT " + strgmt;
                                string strLogTime = objDbInr.wsGetVal(crSql) + "." + System.DateTime.Now.ToString("fff");
                                clsCD.fnCreateDBLog("RI_" + strnTime,
                                        queryAry13, crCompanyID, crGdsCode, crConString, 0, DBfile, "IS", strLogTime, objDbInr);
                            }
                            catch (Exception e)
                            {
                                ClsDataBaseLog log = new ClsDataBaseLog();
                                log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            ClsDataBaseLog log = new ClsDataBaseLog();
                            log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                        }
                        catch (Exception ex)
                        {
                        }


                    }
                }
                #endregion Loading the xmlresponse to XmlInvResp - End



                //Processing xml doc for comparing Sent Inventory with Response and update YYINTT0102 - Start
                StringReader strreader = new StringReader(xmlInv.InnerXml.ToString());
                // The sent request is parsed only to check that it has StatusApplicationControl
                // rows before the stored balances are flagged.
                DataSet dsReader = new DataSet();
                dsReader.ReadXml(strreader);

                DataTable dt_StatusApplicationControl = new DataTable();
                dt_StatusApplicationControl = dsReader.Tables["StatusApplicationControl"];
                DataSet ds_update_InvNtfyResp = new DataSet();
                if (xmlInvResp != null && xmlInvResp.InnerXml.ToString() != "")
                {
                    StringReader strreader1 = new StringReader(xmlInvResp.InnerXml.ToString());
                    ds_update_InvNtfyResp.ReadXml(strreader1);
                }
                //Processing xml doc for comparing Sent Inventory with Response and update YYINTT0102 - end



                //Check For HTTP Response Code = 200 for valid response - Start

                if (clsCD.wHttpRespCode == "200")
                {
                    try
                    {
                        // Same success test as in fnRMInvPost_Batch: HTTP 200 plus a Success
                        // column in the inferred OTA_HotelAvailNotifRS table.
                        DataTable dtSuccess = ds_update_InvNtfyResp.Tables["OTA_HotelAvailNotifRS"];
                        try
                        {
                            if (dtSuccess != null && dtSuccess.Rows.Count > 0 && dtSuccess.Columns.Contains("Success"))
                            {
                                lastPollTimeRemarks = "SUCCESS:";
                                ValidResp = 1;
                            }
                            else
                            {
                                if (dt_StatusApplicationControl.Rows.Count != 0 && dt_StatusApplicationControl != null)
                                {
                                    // Flags every stored balance for this room type regardless of
                                    // date, since the request covered its whole window.
                                    crSql = " UPDATE YYINTT0102 SET A_IND=1 ";
                                    crSql = crSql + " WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + iHotelCode + "' AND CM_ID='" + crGdsCode + "' AND ROOM_TY='" + RoomTypeId + "'";
                                    objDb.wsInsert(crSql);
                                }

                                try
                                {
                                    if (IsInvDetailTblAvail == true)
                                    {
                                        // Flags the detail rows this room type logged in the run,
                                        // chosen by the LOG_DT range; this only happens when
                                        // YYINTT0103 was found.
                                        crSql = " UPDATE YYINTT0103 SET A_IND=1 ";
                                        crSql = crSql + " WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + iHotelCode + "' AND CM_ID='"
                                            + crGdsCode + "' AND ROOM_TY= '" + RoomTypeId + "' AND LOG_DT >='" + frmtime + "' AND LOG_DT <='" + totime + "'";
                                        objDb.wsInsert(crSql);
                                    }
                                }
                                catch (Exception e)
                                {

                                }
                            }

                        }
                        catch (Exception e)
                        {
                            try
                            {
                                ClsDataBaseLog log = new ClsDataBaseLog();
                                log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                            }
                            catch (Exception ex)
                            {
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        try
                        {
                            ClsDataBaseLog log = new ClsDataBaseLog();
                            log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                else//if response returns any other values
                {
                    // Non-200 responses flag the same rows as a rejected 200.
                    if (dt_StatusApplicationControl.Rows.Count != 0 && dt_StatusApplicationControl != null)
                    {
                        crSql = " UPDATE YYINTT0102 SET A_IND=1 ";
                        crSql = crSql + " WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + iHotelCode + "' AND CM_ID='" + crGdsCode + "' AND ROOM_TY='" + RoomTypeId + "'";
                        objDb.wsInsert(crSql);
                    }

                    try
                    {
                        if (IsInvDetailTblAvail == true)
                        {
                            crSql = " UPDATE YYINTT0103 SET A_IND=1 ";
                            crSql = crSql + " WHERE COMPANY_ID='" + crCompanyID + "' AND INT_HOTEL_ID='" + iHotelCode + "' AND CM_ID='"
                                + crGdsCode + "' AND ROOM_TY= '" + RoomTypeId + "' AND LOG_DT >='" + frmtime + "' AND LOG_DT <='" + totime + "'";
                            objDb.wsInsert(crSql);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
                //Check For HTTP Response Code = 200 for valid response - End
                #endregion
            }
            #region Error Handling
            catch (Exception e)
            {
                // Errors reaching here are only logged; no rows are flagged from this path.
                try
                {
                    ClsDataBaseLog log = new ClsDataBaseLog();
                    log.fnCreateLogtoDB(e.Message.ToString(), crCompanyID, crGdsCode, conStr, crGdsCode, CMReqStatmnt, null, null, null, null, null);
                }
                catch (Exception ex)
                {
                }

            }

            #endregion


        }

        #endregion
    }
}
