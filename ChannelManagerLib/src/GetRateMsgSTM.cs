/*
 * Builds and sends channel rate updates for one hotel and channel. crRateMsgSTM reads the hotel's
 * channel settings and refreshes a stored snapshot of tariff amounts in YYINTM0108. It then turns
 * each changed tariff period into a RateAmountMessage, either a single amount or a pair split by
 * weekday. Adjacent messages with the same room, rate and amount are merged, and the result is
 * sent in SOAP envelopes of at most 500 messages through fnRtPost_Batch. fnRtPost_Batch logs
 * request and response, and when a reply is not a 200 carrying Success it calls
 * UpdateForRateReSync to touch UPDATE_DT on every listed tariff. All methods share objDb and
 * crSql, and crConString must be set before any call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CommonFunction;
using System.Xml;
using System.Xml.Linq;
using System.Text;
using wsInit;

namespace ChannelManagerLib
{
    /// <summary>
    /// Holds one database helper and one SQL scratch string per instance, so a single instance
    /// should not run two syncs at the same time. Only the log-file lock is shared across
    /// instances.
    /// </summary>
    public class GetRateMsgSTM
    {
        /// <summary>
        /// Connection string used for every wsOpenConnection call in all methods and passed to the
        /// error logger; it has to be assigned before crRateMsgSTM is called.
        /// </summary>
        public string crConString { get; set; }
        /// <summary>
        /// Shared by crRateMsgSTM, fnRtPost_Batch and UpdateForRateReSync. Most steps open it with
        /// crConString, run one or two statements and close it again, so a step that throws can
        /// leave it open for the next step.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        clsCrsConfig objConfig = new clsCrsConfig();
        /// <summary>
        /// Scratch SQL text reused by every step; each assignment overwrites the previous
        /// statement, so it only ever holds the query of the step currently running.
        /// </summary>
        string crSql = "";
        /// <summary>
        /// TimeStamp attribute value in ISO-like form (date with hyphens, a 'T', then the time). It
        /// is rebuilt before each batch so every envelope carries the time it was built.
        /// </summary>
        string crTimeSpan = string.Empty;
        /// <summary>
        /// Static, so LogFileErr_1 calls from any instance in the process write to the shared log
        /// file one at a time.
        /// </summary>
        private static readonly object logFileLock = new object();
        public GetRateMsgSTM()
        { }

        /// <summary>
        /// Returns an empty string when the run got past the message build, "Records Not Available"
        /// when no mapped tariff matched, "Rate Message not applicable" when the hotel/channel is
        /// not enabled for rates, or the full exception text on an unhandled error. Passing "F" in
        /// strFullRtMsg forces a full resend; any other value sends only tariffs updated since the
        /// last recorded run.
        /// </summary>
        public string crRateMsgSTM(string crCompId, string crGDSCode, string crHotelCode, string strFullRtMsg)
        {
            string wRetVal = string.Empty;
            string LUser = string.Empty;
            string LComp = string.Empty;
            int ResStMax = 0;
            string crMsgTime = "";
            string Dt1 = "";
            string Dt2 = string.Empty;
            string v_mindate = string.Empty;
            string CRLUser = string.Empty;
            string Pwd = string.Empty;
            string CURR = string.Empty;
            // True only on a full run ("F"); it makes the snapshot block wipe every YYINTM0108 row
            // for this hotel and channel before comparing.
            bool DtPart = false;
            string crMsgFrmDt = string.Empty;
            string crMsgToDt = string.Empty;
            string strCM_FD = "";
            string strCM_TD = "";
            string TariffRate_SNGL = "";
            string TariffRate_W_ADL1 = "";
            // Counts snapshot rows re-inserted in the sngl_amt block; compared with the number of
            // changed tariffs to set _Und, then reset to zero.
            int UpInd = 0;
            DataTable TariffRate = new DataTable();
            // _TariffRate_SNGL and _crMsgTar_fst_adl hold the amounts found in the YYINTM0108
            // snapshot, while _crMsgTar_TariffRate_SNGL_1 and _crMsgTar_lst_adl hold the live
            // tariff amounts. A difference between a live amount and its snapshot amount is what
            // triggers a message.
            double _TariffRate_SNGL = 0;
            double _crMsgTar_fst_adl = 0;
            double _crMsgTar_TariffRate_SNGL_1 = 0;
            double _crMsgTar_lst_adl = 0;
            // Normalised tax flag per room/rate pair: "" when T_ID is "01" or blank, otherwise
            // "1". Together with strCM_TF1 it picks AmountBeforeTax or AmountAfterTax.
            string TRF_IND = "";
            string strCM_TF1 = "";
            int rt_up_ind = 0;
            // Set when every changed tariff row was freshly written to the snapshot. While true,
            // every tariff period in the window is sent regardless of the amount comparison.
            bool _Und = false;
            string V_RECORD_DATE = "";
            string BaseDirCurr = "";
            // Accumulates "hotel~room~rate~currency~from~to," entries for every tariff period
            // considered for sending. The list is stored in an RTLIST element and handed to
            // UpdateForRateReSync on failure.
            string strRTList = "";
            try
            {

                clsCommonData objclsCmData = new clsCommonData();
                GreenwichMeanTime objGetGmt = new GreenwichMeanTime();

                // crDate is only fed back into fnGetGMT to obtain the SQL date expression used as
                // the run timestamp.
                string crDate = objGetGmt.fnGetGMTTime(crCompId, crConString, "1");
                string crDate1 = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);

                objDb.wsOpenConnection(crConString);

                // Any value other than 1 skips the whole run and returns "Rate Message not
                // applicable".
                int crAvlRT = objclsCmData.fnCheckAvailRateMsg(crCompId, crHotelCode, crGDSCode, objDb);

                if (crAvlRT == 1)
                {
                    int cr_i_log_ind = objclsCmData.fnGetLogTargetInd(objDb, crHotelCode, crGDSCode);

                    bool isdmyformat = false;
                    // Reads the first letter of the thread culture's short date pattern. 'M' means
                    // month-first and 'D' means day-first; any other letter, such as a year-first
                    // pattern, leaves isdmyformat false. The flag decides how the parts of
                    // DateTime.ToString() are reordered into yymmdd further down.
                    string shortDatePattern = Convert.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern);
                    if (shortDatePattern.Substring(0, 1).ToString().ToUpper() == "M")
                        isdmyformat = false;
                    else if (shortDatePattern.Substring(0, 1).ToString().ToUpper() == "D")
                        isdmyformat = true;

                    // "F" requests a full send: the sentinel time disables the UPDATE_DT filters
                    // and DtPart clears the snapshot.
                    if (strFullRtMsg == "F")
                    {
                        // The literal is matched with Contains at the tariff queries to drop the
                        // "UPDATE_DT >=" condition, so every tariff is selected.
                        crMsgTime = "1801/01/01";
                        DtPart = true;
                    }
                    else
                    {

                        // Last successful send time of this hotel/channel. CONVERT styles 111 and
                        // 108 give "yyyy/mm/dd" and "hh:mi:ss". A null RT_UDT falls back to the
                        // sentinel, so a first incremental run selects every tariff but, unlike
                        // "F", does not wipe the snapshot.
                        crSql = "SELECT ISNULL(CONVERT(VARCHAR,RT_UDT,111),'1801/01/01') + ' ' + ISNULL(CONVERT(VARCHAR,RT_UDT,108),'00:00:00')  FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";


                        crMsgTime = objDb.wsGetVal(crSql).ToString().Trim();
                    }

                    // L_UID must be non-blank for any message to be built, RES_MAX is the window
                    // length in days, and C_ID is the only currency whose tariffs are sent.
                    crSql = "SELECT L_UID,RES_MAX,C_ID FROM YYINTM0101 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                    objDb.wsOpenConnection(crConString);
                    DataTable Applicability = objDb.wsGetRows(crSql);
                    // Without an active row LUser stays blank, ResStMax stays 0 and CURR stays
                    // empty, so the message block below is skipped entirely.
                    if (Applicability.Rows.Count != 0)
                    {
                        LUser = Applicability.Rows[0]["L_UID"].ToString().Trim();
                        ResStMax = Convert.ToInt32(Applicability.Rows[0]["RES_MAX"]);
                        CURR = Applicability.Rows[0]["C_ID"].ToString().Trim();
                    }
                    // CONVERT style 112 gives yyyymmdd, and SUBSTRING from position 3 for 6
                    // characters keeps yymmdd. Dt1 keeps this raw form because v_mindate is later
                    // rewritten to "20yy-mm-dd", while rw still needs the unconverted value.
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6)";
                    v_mindate = objDb.wsGetVal(crSql);
                    Dt1 = v_mindate;
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,GETDATE(),112),3,6)";
                    v_mindate = objDb.wsGetVal(crSql);
                    string crDtFormat = "";
                    // crDtFormat receives SQL expression text, not a date. It is selected below to
                    // get the run timestamp and is written as-is into ROLLOVER_DT.
                    crDtFormat = objGetGmt.fnGetGMT(GreenwichMeanTime.wGMT.VarDtFormat, crDate, ref crDtFormat);



                    crSql = "SELECT " + crDtFormat + " AS CURDT";
                    // Run timestamp as "date time" text separated by a space. It becomes the
                    // window start, the TimeStamp and EchoToken source, and the new RT_UDT at the
                    // end.
                    string strDtVal = objDb.wsGetVal(crSql);
                    // Window end as yymmdd: yesterday plus RES_MAX days. For example, with RES_MAX
                    // 365 the last day is today plus 364, so the window holds 365 days counting
                    // today.
                    crSql = " SELECT SUBSTRING(CONVERT(VARCHAR,DATEADD(DAY," + ResStMax + ",GETDATE()-1),112),3,6)";
                    Dt2 = objDb.wsGetVal(crSql);

                    // G_USR is read into Pwd and ends up in the wsse:Username element. G_PWD is
                    // read into CRLUser and ends up in wsse:Password. A_ID becomes LComp, the
                    // HotelCode attribute of RateAmountMessages.
                    crSql = "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT FROM YYINTM0105 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                    DataTable CRLogin = objDb.wsGetRows(crSql);
                    if (CRLogin.Rows.Count > 0)
                    {
                        Pwd = CRLogin.Rows[0]["G_USR"].ToString().Trim();
                        CRLUser = CRLogin.Rows[0]["G_PWD"].ToString().Trim();
                        LComp = CRLogin.Rows[0]["A_ID"].ToString().Trim();
                    }

                    // Closed before the XML build; each later step reopens the connection itself.
                    objDb.wsCloseConnection();
                    XmlDocument xmlfinalrt = new XmlDocument();

                    // Parsed with the current culture, so strDtVal must be in a form that culture
                    // accepts. enddate is startdate plus RES_MAX days, one day past Dt2.
                    DateTime startdate = Convert.ToDateTime(strDtVal);
                    string strSetFromDt = wsInit.csDate.wFormatDate(startdate, csDate.wDateFormat.yyyy_mm_dd, false);
                    DateTime enddate = startdate.AddDays(ResStMax);
                    string strSetToDt = wsInit.csDate.wFormatDate(enddate, csDate.wDateFormat.yyyy_mm_dd, false);
                    string[] strFD = strSetFromDt.Split('/');
                    string[] strTD = strSetToDt.Split('/');
                    string v_Stdate = strFD[2] + "-" + strFD[1] + "-" + strFD[0];
                    string v_Enddate = strTD[2] + "-" + strTD[1] + "-" + strTD[0];

                    // This first document only collects raw messages. It is replaced by a rebuilt
                    // document after merging.
                    XmlElement rtmsgroot = xmlfinalrt.CreateElement("OTA_HotelRateAmountNotifRQ");

                    // Slashes in the date part become hyphens and the time is joined with 'T'.
                    // strDtVal must contain a space, otherwise index 1 throws and the outer catch
                    // returns the exception text.
                    string[] strarrDt = strDtVal.Split(' ');
                    string strSysDt = strarrDt[0];
                    string strSystime = strarrDt[1];
                    strSysDt = strSysDt.Replace("/", "-");
                    crTimeSpan = strSysDt + "T" + strSystime;

                    xmlfinalrt.AppendChild(rtmsgroot);

                    // When L_UID is blank, no tariff is read and the document keeps only its root.
                    // The post-processing below still runs and still advances RT_UDT.
                    if (LUser.Trim() != "")
                    {

                        // crMsgFrmDt is built from the culture's DateTime.ToString(), which is
                        // split on '/'. This only works for cultures that use '/' as the date
                        // separator.
                        DateTime CMFromdateSTM = startdate;
                        string[] FromdateSTM = CMFromdateSTM.ToString().Split('/');
                        // The third part looks like "yyyy hh:mm:ss" because ToString appends the
                        // time. Substring(2,2) keeps the last two digits of the year and drops the
                        // time. Single-digit day and month parts are then zero-padded.
                        if (FromdateSTM[2].Length > 2)
                            FromdateSTM[2] = FromdateSTM[2].Substring(2, 2);
                        if (FromdateSTM[0].Length == 1)
                            FromdateSTM[0] = "0" + FromdateSTM[0];
                        if (FromdateSTM[1].Length == 1)
                            FromdateSTM[1] = "0" + FromdateSTM[1];

                        // Day-first parts are [day, month, year] and month-first parts are [month,
                        // day, year]. Both branches therefore produce yymmdd, matching the
                        // six-character FROM_DT and TO_DT text compared in the tariff period
                        // query.
                        if (isdmyformat)
                        {
                            crMsgFrmDt = Convert.ToString(FromdateSTM[2] + FromdateSTM[1] + FromdateSTM[0]);
                        }
                        else
                        {
                            crMsgFrmDt = Convert.ToString(FromdateSTM[2] + FromdateSTM[0] + FromdateSTM[1]);
                        }


                        // Same conversion for the window end (startdate + RES_MAX), giving
                        // crMsgToDt as yymmdd.
                        DateTime CMTodateSTM = enddate;
                        string[] TodateSTM = CMTodateSTM.ToString().Split('/');
                        if (TodateSTM[2].Length > 2)
                            TodateSTM[2] = TodateSTM[2].Substring(2, 2);
                        if (TodateSTM[0].Length == 1)
                            TodateSTM[0] = "0" + TodateSTM[0];
                        if (TodateSTM[1].Length == 1)
                            TodateSTM[1] = "0" + TodateSTM[1];

                        if (isdmyformat)
                        {
                            crMsgToDt = Convert.ToString(TodateSTM[2] + TodateSTM[1] + TodateSTM[0]);
                        }
                        else
                        {
                            crMsgToDt = Convert.ToString(TodateSTM[2] + TodateSTM[0] + TodateSTM[1]);
                        }

                        // Single container that every raw RateAmountMessage is appended to, across
                        // all room/rate pairs.
                        XmlElement avlmsgs = xmlfinalrt.CreateElement("RateAmountMessages");
                        rtmsgroot.AppendChild(avlmsgs);
                        // _SensRTMSg marks the current tariff as weekday-split and is cleared
                        // after each tariff. _AnySensRTMSg remembers whether any tariff in the run
                        // was split, which decides the ROLLOVER_DT update.
                        bool _SensRTMSg = false;
                        bool _AnySensRTMSg = false;

                        #region sngl_amt
                        string sngl_amt = "";
                        try
                        {
                            int up_ind = 0;
                            Hashtable hashh = new Hashtable();
                            // Selects live, not-deleted tariffs in currency CURR whose rate type
                            // and room type are both active and mapped for this hotel and channel.
                            // Room type 'PM' is excluded. Only the two amounts TAR_SINGLE and
                            // W_ADL1 are compared against the snapshot.
                            crSql = "SELECT ROOM_TY_ID,RATE_TY_ID,CURRENCY_ID,FROM_DT,TO_DT,TAR_SINGLE,W_ADL1 FROM FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID = '" + crCompId + "' AND (D_IND IS NULL OR D_IND =0) AND RATE_TY_ID IN (SELECT RATE_TY_ID FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + crCompId + "'  AND A_IND IS NULL ) AND RATE_TY_ID IN (SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1) AND ROOM_TY_ID IN  (SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId + "' AND A_IND IS NULL AND ROOM_TY_ID NOT IN ('PM') AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1))" +
                                          " AND CURRENCY_ID = '" + CURR.Trim() + "'";
                            // Incremental runs only see tariffs touched since the last recorded
                            // send; the sentinel disables the filter.
                            if (!crMsgTime.Trim().Contains("1801/01/01"))
                                crSql = crSql + " AND UPDATE_DT>='" + crMsgTime + "'";
                            objDb.wsOpenConnection(crConString);
                            DataTable My_Details = objDb.wsGetRows(crSql);
                            // On a full run the snapshot is emptied, so every tariff fails the
                            // match below and is re-inserted. This pushes UpInd up to the row
                            // count and sets _Und.
                            if (DtPart == true)
                            {
                                crSql = "DELETE FROM YYINTM0108 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "'";
                                objDb.wsInsert(crSql);
                            }

                            // Taken once, before any insert, so later inserts in the loop do not
                            // change the threshold used at the check below.
                            crSql = "SELECT COUNT(*) FROM YYINTM0108 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "'";
                            int up_ind_cnt = objDb.wsGetInt(crSql);
                            if (My_Details.Rows.Count > 0)
                            {

                                for (int i = 0; i < My_Details.Rows.Count; i++)
                                {
                                    // A blank amount becomes "IS NULL" because "= ''" would never
                                    // match a NULL column in SQL. Both conditions are joined with
                                    // AND into one predicate.
                                    if (My_Details.Rows[i]["TAR_SINGLE"].ToString().Trim() == "") { sngl_amt = " TAR_SINGLE IS NULL"; } else { sngl_amt = "TAR_SINGLE ='" + My_Details.Rows[i]["TAR_SINGLE"].ToString().Trim() + "'"; }
                                    if (My_Details.Rows[i]["W_ADL1"].ToString().Trim() == "") { sngl_amt = sngl_amt + " AND " + " W_ADL1 IS NULL"; } else { sngl_amt = sngl_amt + " AND " + "W_ADL1 ='" + My_Details.Rows[i]["W_ADL1"].ToString().Trim() + "'"; }

                                    // Counts snapshot rows with the same room, rate, currency and
                                    // period and with exactly these amounts; zero means the
                                    // amounts changed or the tariff is new.
                                    crSql = "SELECT COUNT(*) FROM YYINTM0108 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND ROOM_TY_ID ='" + My_Details.Rows[i]["ROOM_TY_ID"].ToString().Trim() + "' AND RATE_TY_ID ='" + My_Details.Rows[i]["RATE_TY_ID"].ToString().Trim() + "' AND CURRENCY_ID='" + My_Details.Rows[i]["CURRENCY_ID"].ToString().Trim() + "' AND FROM_DT='" + My_Details.Rows[i]["FROM_DT"].ToString().Trim() + "' AND TO_DT='" + My_Details.Rows[i]["TO_DT"].ToString().Trim() + "' AND " + sngl_amt + "";
                                    up_ind = objDb.wsGetInt(crSql);
                                    // The snapshot is refreshed only when no exact match exists
                                    // and the snapshot row count differs from the number of
                                    // changed tariffs. For example, with 4 snapshot rows and 4
                                    // changed tariffs nothing is rewritten, even for tariffs whose
                                    // amounts moved.
                                    if (up_ind == 0 && up_ind_cnt != My_Details.Rows.Count)
                                    {
                                        // Deletes any row for this key regardless of amounts
                                        // before inserting, which keeps at most one snapshot row
                                        // per room/rate/currency/period.
                                        crSql = "DELETE FROM YYINTM0108 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND ROOM_TY_ID ='" + My_Details.Rows[i]["ROOM_TY_ID"].ToString().Trim() + "' AND RATE_TY_ID ='" + My_Details.Rows[i]["RATE_TY_ID"].ToString().Trim() + "' AND CURRENCY_ID='" + My_Details.Rows[i]["CURRENCY_ID"].ToString().Trim() + "' AND FROM_DT='" + My_Details.Rows[i]["FROM_DT"].ToString().Trim() + "' AND TO_DT='" + My_Details.Rows[i]["TO_DT"].ToString().Trim() + "' ";
                                        objDb.wsInsert(crSql);

                                        hashh.Clear();
                                        hashh.Add("COMPANY_ID", crCompId);
                                        hashh.Add("INT_HOTEL_ID", crHotelCode);
                                        hashh.Add("CM_ID", crGDSCode);
                                        hashh.Add("ROOM_TY_ID", My_Details.Rows[i]["ROOM_TY_ID"].ToString().Trim());
                                        hashh.Add("RATE_TY_ID", My_Details.Rows[i]["RATE_TY_ID"].ToString().Trim());
                                        hashh.Add("CURRENCY_ID", My_Details.Rows[i]["CURRENCY_ID"].ToString().Trim());
                                        hashh.Add("FROM_DT", My_Details.Rows[i]["FROM_DT"].ToString().Trim());
                                        hashh.Add("TO_DT", My_Details.Rows[i]["TO_DT"].ToString().Trim());
                                        hashh.Add("#TAR_SINGLE", My_Details.Rows[i]["TAR_SINGLE"].ToString().Trim());
                                        hashh.Add("#W_ADL1", My_Details.Rows[i]["W_ADL1"].ToString().Trim());
                                        hashh.Add("C_DT", V_RECORD_DATE);
                                        crSql = cDbUntility.wInsertQry("YYINTM0108", hashh);
                                        objDb.wsInsert(crSql);
                                        // Counts re-inserted rows for the _Und decision.
                                        UpInd++;

                                    }
                                }
                            }
                            // _Und becomes true when every changed tariff was re-inserted, and
                            // also when there were no changed tariffs (0 equals 0). For example, a
                            // full run with 3 tariffs wipes the snapshot, inserts all 3 and sets
                            // _Und, so all periods are sent.
                            if (My_Details.Rows.Count == UpInd)
                                _Und = true;
                            else
                                _Und = false;
                            // Cleared for any later use; only the _Und result carries forward.
                            UpInd = 0;
                            objDb.wsCloseConnection();
                        }
                        catch (Exception ex)
                        {
                            // A failure here is written to the database log and the run continues.
                            // _Und keeps whatever value it had, which is false unless the
                            // comparison above was reached.
                            try
                            {
                                CommonFunction.ClsDataBaseLog objErr_Report = new CommonFunction.ClsDataBaseLog();
                                objErr_Report.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                            }
                            catch (Exception eex)
                            {
                            }
                        }
                        #endregion
                        // Distinct room/rate pairs with their currency ISO code, tax flag source
                        // (WK_ID as T_ID) and tax-inclusion flag (A5_ID). The filter is the same
                        // as the snapshot query, including the UPDATE_DT cut-off below.
                        crSql = "SELECT DISTINCT A.CURRENCY_ID AS 'CRID',A.ROOM_TY_ID AS 'RMID',A.RATE_TY_ID AS 'RTID',B.ISO_CD3,WK_ID AS T_ID,A5_ID as TRF_INC_TAX FROM FO_ROOM_TYPE_TARIFF A LEFT OUTER JOIN MST_CURRENCY B ON A.CURRENCY_ID =B.CURRENCY_ID WHERE A.COMPANY_ID = '" + crCompId + "' AND (A.D_IND IS NULL OR A.D_IND =0) AND A.RATE_TY_ID IN (SELECT RATE_TY_ID FROM FO_ROOM_RATE_TYPE WHERE COMPANY_ID = '" + crCompId + "' AND A_IND IS NULL) AND A.RATE_TY_ID IN (SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1) AND A.ROOM_TY_ID IN  (SELECT ROOM_TY_ID FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompId + "' AND A_IND IS NULL AND ROOM_TY_ID NOT IN ('PM') AND ROOM_TY_ID IN(SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1)) AND A.CURRENCY_ID = '" + CURR + "'";

                        if (!crMsgTime.Trim().Contains("1801/01/01"))
                            crSql = crSql + " AND A.UPDATE_DT>='" + crMsgTime + "'";
                        objDb.wsOpenConnection(crConString);
                        DataTable currentRate = objDb.wsGetRows(crSql);




                        // With nothing changed the method returns early; RT_UDT is not advanced
                        // and no request is posted.
                        if (currentRate.Rows.Count == 0)
                        {
                            wRetVal = "Records Not Available";
                            return wRetVal;
                        }
                        // Every row carries CURR because of the query filter, so the first row's
                        // ISO code serves as the CurrencyCode for single-amount messages.
                        crSql = "SELECT ISO_CD3 FROM MST_CURRENCY WHERE CURRENCY_ID='" + currentRate.Rows[0]["CRID"].ToString().Trim() + "'";
                        objDb.wsOpenConnection(crConString);
                        BaseDirCurr = objDb.wsGetVal(crSql);
                        objDb.wsCloseConnection();

                        // The join uses only company, hotel and channel, so every mapped room type
                        // is paired with every mapped rate. CRID is the literal CURR so it
                        // compares equal to currentRate's CRID.
                        crSql = " SELECT '" + CURR + "' AS CRID, A.RM_TY AS RMID, B.RATE_ID AS RTID FROM YYINTM0107 A INNER JOIN YYINTM0106 B ON A.COMPANY_ID=B.COMPANY_ID AND A.INT_HOTEL_ID=B.INT_HOTEL_ID AND A.CM_ID=B.CM_ID WHERE A.COMPANY_ID='" + crCompId + "' AND A.INT_HOTEL_ID='" + crHotelCode + "' AND A.CM_ID='" + crGDSCode + "' AND A.A_IND=1 AND B.A_IND=1";
                        objDb.wsOpenConnection(crConString);
                        DataTable crCurrentAvail = objDb.wsGetRows(crSql);
                        objDb.wsCloseConnection();

                        // Becomes true once any changed pair is found among the mapped pairs;
                        // combined with _AnySensRTMSg after the loops.
                        bool WH_MATCH = false;
                        // Guards the one-time reformatting of v_mindate and Dt2, which are shared
                        // by every tariff period in the loops.
                        bool RousurOccurs = false;

                        if (currentRate != null)
                        {
                            if (currentRate.Rows.Count != 0)
                            {
                                if (crCurrentAvail != null)
                                {
                                    if (crCurrentAvail.Rows.Count != 0)
                                    {

                                        // For every changed pair that is also a mapped pair, all
                                        // of its tariff periods inside the window are turned into
                                        // messages.
                                        for (int k = 0; k < currentRate.Rows.Count; k++)
                                        {
                                            for (int l = 0; l < crCurrentAvail.Rows.Count; l++)
                                            {

                                                if (currentRate.Rows[k]["CRID"].ToString().Trim() == crCurrentAvail.Rows[l]["CRID"].ToString().Trim() && currentRate.Rows[k]["RMID"].ToString().Trim() == crCurrentAvail.Rows[l]["RMID"].ToString().Trim() && currentRate.Rows[k]["RTID"].ToString().Trim() == crCurrentAvail.Rows[l]["RTID"].ToString().Trim())
                                                {
                                                    WH_MATCH = true;

                                                    TRF_IND = currentRate.Rows[k]["T_ID"].ToString().Trim();
                                                    strCM_TF1 = currentRate.Rows[k]["TRF_INC_TAX"].ToString().Trim();
                                                    // Only T_ID "01" or blank counts as the before-tax
                                                    // code; any other value becomes "1".
                                                    if (TRF_IND == "01" || TRF_IND == "") TRF_IND = ""; else TRF_IND = "1";

                                                    // Reads every tariff period of the pair that
                                                    // overlaps the window: it starts inside it, ends
                                                    // inside it, or spans all of it. The comparison is
                                                    // on yymmdd text. The rate type must have A_IND null
                                                    // or 2. This query has no UPDATE_DT or currency
                                                    // filter, so periods not touched since the last run
                                                    // are also read here.
                                                    crSql = " SELECT * FROM FO_ROOM_TYPE_TARIFF A INNER JOIN FO_ROOM_RATE_TYPE B  ON A.COMPANY_ID = B.COMPANY_ID AND A.RATE_TY_ID = B.RATE_TY_ID WHERE  A.COMPANY_ID = '" + crCompId + "'" +
                                                             " AND  A.ROOM_TY_ID = '" + crCurrentAvail.Rows[l]["RMID"].ToString().Trim() + "'" +
                                                             " AND A.RATE_TY_ID = '" + crCurrentAvail.Rows[l]["RTID"].ToString().Trim() + "' AND ((FROM_DT BETWEEN '" + crMsgFrmDt + "' AND '" + crMsgToDt + "' OR TO_DT BETWEEN '" + crMsgFrmDt + "' AND '" + crMsgToDt + "') " +
                                                             " OR (FROM_DT <='" + crMsgFrmDt + "' AND TO_DT>='" + crMsgToDt + "'))" +
                                                             " AND  (B.A_IND IS NULL OR B.A_IND = 2)";


                                                    objDb.wsOpenConnection(crConString);

                                                    DataTable TR = objDb.wsGetRows(crSql);
                                                    objDb.wsCloseConnection();

                                                    if (TR != null || TR.Rows.Count != 0)
                                                    {
                                                        for (int j = 0; j < TR.Rows.Count; j++)
                                                        {
                                                            string fromdate = TR.Rows[j]["FROM_DT"].ToString().Trim();
                                                            string todate = TR.Rows[j]["TO_DT"].ToString().Trim();
                                                            string crMsgCurr = TR.Rows[j]["CURRENCY_ID"].ToString().Trim();
                                                            string crMsgTkn = TR.Rows[j]["A2_ID"].ToString().Trim();
                                                            // Raw FROM_DT and TO_DT kept for the RTLIST entry,
                                                            // since UpdateForRateReSync matches tariffs on the
                                                            // stored text, not on the reformatted dates.
                                                            strCM_FD = TR.Rows[j]["FROM_DT"].ToString().Trim();
                                                            strCM_TD = TR.Rows[j]["TO_DT"].ToString().Trim();
                                                            // rw becomes the Start attribute. It stays raw
                                                            // yymmdd here and is converted in the Date region,
                                                            // after a possible clamp to Dt1.
                                                            string rw = fromdate;

                                                            XmlElement currstatusapp = null;
                                                            XmlElement currratekeyrate = null;
                                                            XmlElement currkeyratefrom = null;
                                                            XmlElement currtarif = null;
                                                            XmlElement currbyguestamt = null;
                                                            XmlElement _RateAmountMessage = null;

                                                            // Live amounts of this period. A blank value leaves
                                                            // the previous period's number in place.
                                                            if (!string.IsNullOrEmpty(TR.Rows[j]["TAR_SINGLE"].ToString())) { _crMsgTar_TariffRate_SNGL_1 = Convert.ToDouble(TR.Rows[j]["TAR_SINGLE"].ToString()); }
                                                            if (!string.IsNullOrEmpty(TR.Rows[j]["W_ADL1"].ToString())) { _crMsgTar_lst_adl = Convert.ToDouble(TR.Rows[j]["W_ADL1"].ToString()); }

                                                            #region single_occ_tar

                                                            // Same null-aware predicates as in the snapshot
                                                            // block, so the lookup below only finds a snapshot
                                                            // row with identical amounts.
                                                            if (TR.Rows[j]["TAR_SINGLE"].ToString().Trim() == "") { TariffRate_SNGL = " TAR_SINGLE IS NULL"; } else { TariffRate_SNGL = "TAR_SINGLE ='" + TR.Rows[j]["TAR_SINGLE"].ToString().Trim() + "'"; }
                                                            if (TR.Rows[j]["W_ADL1"].ToString().Trim() == "") { TariffRate_W_ADL1 = " W_ADL1 IS NULL"; } else { TariffRate_W_ADL1 = "W_ADL1 ='" + TR.Rows[j]["W_ADL1"].ToString().Trim() + "'" + ""; }

                                                            try
                                                            {
                                                                objDb.wsOpenConnection(crConString);

                                                                // When a matching row is found, the snapshot amounts
                                                                // equal the live ones. When none is found,
                                                                // _TariffRate_SNGL keeps 0 (it is reset after each
                                                                // message), so a live TAR_SINGLE of 120 compares 120
                                                                // against 0 and is sent.
                                                                crSql = "SELECT TAR_SINGLE, W_ADL1,ISNULL(UP_IND,0) AS UP_IND FROM YYINTM0108 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND ROOM_TY_ID ='" + TR.Rows[j]["ROOM_TY_ID"].ToString().Trim() + "' AND RATE_TY_ID ='" + TR.Rows[j]["RATE_TY_ID"].ToString().Trim() + "' AND CURRENCY_ID='" + TR.Rows[j]["CURRENCY_ID"].ToString().Trim() + "' AND FROM_DT='" + TR.Rows[j]["FROM_DT"].ToString().Trim() + "' AND " + TariffRate_SNGL + " AND " + TariffRate_W_ADL1 + "";
                                                                TariffRate = objDb.wsGetRows(crSql);
                                                                if (TariffRate.Rows.Count > 0)
                                                                {
                                                                    if (!string.IsNullOrEmpty(TariffRate.Rows[0]["TAR_SINGLE"].ToString())) { _TariffRate_SNGL = Convert.ToDouble(TariffRate.Rows[0]["TAR_SINGLE"].ToString()); }
                                                                    if (!string.IsNullOrEmpty(TariffRate.Rows[0]["W_ADL1"].ToString())) { _crMsgTar_fst_adl = Convert.ToDouble(TariffRate.Rows[0]["W_ADL1"].ToString()); }
                                                                    // UP_IND is 0 for rows that were never sent, because
                                                                    // rows inserted in the snapshot block get no UP_IND.
                                                                    // The sends below set it to 1.
                                                                    rt_up_ind = Convert.ToInt32(TariffRate.Rows[0]["UP_IND"].ToString());
                                                                }
                                                                objDb.wsCloseConnection();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                try
                                                                {
                                                                    CommonFunction.ClsDataBaseLog objErr_Report = new CommonFunction.ClsDataBaseLog();
                                                                    objErr_Report.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                                                }
                                                                catch (Exception eex)
                                                                {
                                                                }
                                                            }
                                                            #endregion

                                                            #region Date_Change
                                                            try
                                                            {
                                                                // Six-character yymmdd text becomes "20yy-mm-dd",
                                                                // which assumes 21st-century years. Shorter text
                                                                // throws inside this try, is logged, and the raw
                                                                // value then reaches Convert.ToDateTime below.
                                                                string strdatesep1 = fromdate.Substring(0, 2) + "-" + fromdate.Substring(2, 2) + "-" + fromdate.Substring(4, 2);
                                                                fromdate = "20" + strdatesep1;



                                                                string strdatesep = todate.Substring(0, 2) + "-" + todate.Substring(2, 2) + "-" + todate.Substring(4, 2);
                                                                todate = "20" + strdatesep;
                                                                // v_mindate and Dt2 are converted only once per run.
                                                                // Running the slicing again on an already converted
                                                                // "20yy-mm-dd" value would produce a wrong string.
                                                                if (RousurOccurs == false)
                                                                {
                                                                    string strd1 = v_mindate.Substring(0, 2) + "-" + v_mindate.Substring(2, 2) + "-" + v_mindate.Substring(4, 2);
                                                                    v_mindate = Convert.ToString("20" + strd1);
                                                                    string strd2 = Dt2.Substring(0, 2) + "-" + Dt2.Substring(2, 2) + "-" + Dt2.Substring(4, 2);
                                                                    Dt2 = Convert.ToString("20" + strd2);
                                                                    RousurOccurs = true;
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                try
                                                                {
                                                                    CommonFunction.ClsDataBaseLog objErr_Report = new CommonFunction.ClsDataBaseLog();
                                                                    objErr_Report.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                                                }
                                                                catch (Exception eex)
                                                                {
                                                                }
                                                            }
                                                            #endregion
                                                            // first and second are the tariff's own bounds;
                                                            // xmlfromdate is today and xmltodate is the window
                                                            // end.
                                                            DateTime first = Convert.ToDateTime(fromdate);
                                                            DateTime second = Convert.ToDateTime(todate);
                                                            DateTime xmlfromdate = Convert.ToDateTime(v_mindate);
                                                            DateTime xmltodate = Convert.ToDateTime(Dt2);
                                                            // A period starting before today is sent from today.
                                                            // rw switches to Dt1, the still-unconverted copy of
                                                            // today, so the Date region can convert it like a
                                                            // raw FROM_DT.
                                                            if (first < xmlfromdate)
                                                            {
                                                                fromdate = v_mindate;
                                                                rw = Dt1;
                                                            }
                                                            // An end past the window is cut to Dt2, already in
                                                            // "20yy-mm-dd" form.
                                                            if (second > xmltodate)
                                                                todate = Dt2;



                                                            // Uses the unclamped bounds, so a period whose own
                                                            // end precedes its start is never sent.
                                                            if (first <= second)
                                                            {

                                                                #region Date
                                                                try
                                                                {
                                                                    string strdatesep2 = rw.Substring(0, 2) + "-" + rw.Substring(2, 2) + "-" + rw.Substring(4, 2);
                                                                    rw = "20" + strdatesep2;
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    try
                                                                    {
                                                                        CommonFunction.ClsDataBaseLog objErr_Report = new CommonFunction.ClsDataBaseLog();
                                                                        objErr_Report.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                                                                    }
                                                                    catch (Exception eex)
                                                                    {
                                                                    }
                                                                }
                                                                #endregion
                                                                DateTime firstnew = Convert.ToDateTime(rw);
                                                                // A period is sent only if its start (after
                                                                // clamping) is at most 400 days from today and its
                                                                // end is not before today. For example, a period
                                                                // that ended yesterday fails the second test and is
                                                                // skipped.
                                                                DateTime xmlfromdatenew = Convert.ToDateTime(xmlfromdate).AddDays(400);

                                                                if (firstnew <= xmlfromdatenew && second >= xmlfromdate)
                                                                {
                                                                    // InvTypeCode and RatePlanCode are the A_ID values
                                                                    // mapped to the internal room type and rate id for
                                                                    // this hotel and channel.
                                                                    crSql = "SELECT A_ID FROM YYINTM0107 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND RM_TY='" + crCurrentAvail.Rows[l]["RMID"].ToString().Trim() + "'";
                                                                    objDb.wsOpenConnection(crConString);
                                                                    string xmlrmid = objDb.wsGetVal(crSql);
                                                                    objDb.wsCloseConnection();

                                                                    crSql = "SELECT A_ID FROM YYINTM0106 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND RATE_ID='" + crCurrentAvail.Rows[l]["RTID"].ToString().Trim() + "'";
                                                                    objDb.wsOpenConnection(crConString);
                                                                    string xmltyname = objDb.wsGetVal(crSql);
                                                                    objDb.wsCloseConnection();

                                                                    string _RateTyp = "";

                                                                    // Any weekday flag W_1 to W_7 equal to "1" switches
                                                                    // this period to the two-message weekday split.
                                                                    if (TR.Rows[j]["W_1"].ToString().Trim() == "1")
                                                                    { _SensRTMSg = true; }
                                                                    if (TR.Rows[j]["W_2"].ToString().Trim() == "1")
                                                                    { _SensRTMSg = true; }
                                                                    if (TR.Rows[j]["W_3"].ToString().Trim() == "1")
                                                                    { _SensRTMSg = true; }
                                                                    if (TR.Rows[j]["W_4"].ToString().Trim() == "1")
                                                                    { _SensRTMSg = true; }
                                                                    if (TR.Rows[j]["W_5"].ToString().Trim() == "1")
                                                                    { _SensRTMSg = true; }
                                                                    if (TR.Rows[j]["W_6"].ToString().Trim() == "1")
                                                                    { _SensRTMSg = true; }
                                                                    if (TR.Rows[j]["W_7"].ToString().Trim() == "1")
                                                                    { _SensRTMSg = true; }

                                                                    // AmountAfterTax is used only when TRF_IND is "1"
                                                                    // and TRF_INC_TAX is "1"; every other combination
                                                                    // uses AmountBeforeTax.
                                                                    if (TRF_IND == "" && (strCM_TF1 == "1" || strCM_TF1 == ""))
                                                                    {
                                                                        _RateTyp = "AmountBeforeTax";
                                                                    }
                                                                    else if (TRF_IND == "1" && strCM_TF1 == "1")
                                                                    {
                                                                        _RateTyp = "AmountAfterTax";
                                                                    }
                                                                    else
                                                                    {
                                                                        _RateTyp = "AmountBeforeTax";
                                                                    }


                                                                    // Recorded even when the comparison below decides
                                                                    // not to emit a message, so a failed post also
                                                                    // re-syncs periods that were unchanged.
                                                                    // UpdateForRateReSync reads fields 1 to 5 and
                                                                    // ignores the hotel code in field 0.
                                                                    strRTList = strRTList + crHotelCode.Trim() + "~" + crCurrentAvail.Rows[l]["RMID"].ToString().Trim() + "~" + crCurrentAvail.Rows[l]["RTID"].ToString().Trim() + "~" + crMsgCurr + "~" + strCM_FD + "~" + strCM_TD + ",";

                                                                    #region new
                                                                    if (_SensRTMSg == false)
                                                                    {

                                                                        // Sends when the live single amount differs from the
                                                                        // snapshot, when the whole snapshot was just
                                                                        // refreshed (_Und), or when this period was never
                                                                        // marked as sent (UP_IND 0).
                                                                        if (_crMsgTar_TariffRate_SNGL_1 != _TariffRate_SNGL || _Und == true || rt_up_ind == 0)
                                                                        {


                                                                            _RateAmountMessage = xmlfinalrt.CreateElement("RateAmountMessage");
                                                                            avlmsgs.AppendChild(_RateAmountMessage);

                                                                            currstatusapp = xmlfinalrt.CreateElement("StatusApplicationControl");
                                                                            currstatusapp.SetAttribute("InvTypeCode", xmlrmid.Trim());
                                                                            currstatusapp.SetAttribute("RatePlanCode", xmltyname.Trim());
                                                                            _RateAmountMessage.AppendChild(currstatusapp);

                                                                            currratekeyrate = xmlfinalrt.CreateElement("Rates");
                                                                            _RateAmountMessage.AppendChild(currratekeyrate);

                                                                            currkeyratefrom = xmlfinalrt.CreateElement("Rate");
                                                                            // Start and End are "20yy-mm-dd" text after
                                                                            // clamping. CurrencyCode is the ISO code read for
                                                                            // CURR.
                                                                            currkeyratefrom.SetAttribute("Start", rw);
                                                                            currkeyratefrom.SetAttribute("End", todate);
                                                                            currkeyratefrom.SetAttribute("CurrencyCode", BaseDirCurr.Trim());

                                                                            currratekeyrate.AppendChild(currkeyratefrom);

                                                                            currbyguestamt = xmlfinalrt.CreateElement("BaseByGuestAmts");
                                                                            currkeyratefrom.AppendChild(currbyguestamt);

                                                                            currtarif = xmlfinalrt.CreateElement("BaseByGuestAmt");
                                                                            double _xmlsngl = 0;
                                                                            // A blank TAR_SINGLE is sent as 0.00; amounts are
                                                                            // written with two decimals.
                                                                            if (TR.Rows[j]["TAR_SINGLE"].ToString().Trim() != "") { _xmlsngl = Convert.ToDouble(TR.Rows[j]["TAR_SINGLE"].ToString().Trim()); }
                                                                            currtarif.SetAttribute(_RateTyp, _xmlsngl.ToString("0.00"));

                                                                            currbyguestamt.AppendChild(currtarif);

                                                                            // Marks the snapshot row as sent and stores the live
                                                                            // single amount, so an unchanged amount is skipped
                                                                            // next time. The row is matched by key and FROM_DT
                                                                            // only.
                                                                            crSql = "UPDATE YYINTM0108 SET TAR_SINGLE=" + _crMsgTar_TariffRate_SNGL_1 + ",UP_IND=1,U_DT=GETDATE() WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND ROOM_TY_ID ='" + TR.Rows[j]["ROOM_TY_ID"].ToString().Trim() + "' AND RATE_TY_ID ='" + TR.Rows[j]["RATE_TY_ID"].ToString().Trim() + "' AND CURRENCY_ID='" + TR.Rows[j]["CURRENCY_ID"].ToString().Trim() + "' AND FROM_DT='" + TR.Rows[j]["FROM_DT"].ToString().Trim() + "' ";
                                                                            objDb.wsOpenConnection(crConString);
                                                                            objDb.wsInsert(crSql);
                                                                            objDb.wsCloseConnection();
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // In the weekday case the trigger compares W_ADL1
                                                                        // instead of TAR_SINGLE; _Und and UP_IND 0 still
                                                                        // force a send.
                                                                        if (_crMsgTar_lst_adl != _crMsgTar_fst_adl || _Und == true || rt_up_ind == 0)
                                                                        {
                                                                            string strCM_WKDAY1 = TR.Rows[j]["W_1"].ToString().Trim();
                                                                            string strCM_WKDAY2 = TR.Rows[j]["W_2"].ToString().Trim();
                                                                            string strCM_WKDAY3 = TR.Rows[j]["W_3"].ToString().Trim();
                                                                            string strCM_WKDAY4 = TR.Rows[j]["W_4"].ToString().Trim();
                                                                            string strCM_WKDAY5 = TR.Rows[j]["W_5"].ToString().Trim();
                                                                            string strCM_WKDAY6 = TR.Rows[j]["W_6"].ToString().Trim();
                                                                            string strCM_WKDAY7 = TR.Rows[j]["W_7"].ToString().Trim();

                                                                            // Pass m=0 describes the days whose flag is not "1"
                                                                            // and carries TAR_SINGLE. Pass m=1 describes the
                                                                            // flagged days and carries W_ADL1. Each pass adds a
                                                                            // full RateAmountMessage.
                                                                            for (int m = 0; m < 2; m++)
                                                                            {
                                                                                _RateAmountMessage = xmlfinalrt.CreateElement("RateAmountMessage");
                                                                                avlmsgs.AppendChild(_RateAmountMessage);

                                                                                currstatusapp = xmlfinalrt.CreateElement("StatusApplicationControl");
                                                                                currstatusapp.SetAttribute("InvTypeCode", xmlrmid.Trim());
                                                                                currstatusapp.SetAttribute("RatePlanCode", xmltyname.Trim());
                                                                                _RateAmountMessage.AppendChild(currstatusapp);

                                                                                currratekeyrate = xmlfinalrt.CreateElement("Rates");
                                                                                _RateAmountMessage.AppendChild(currratekeyrate);

                                                                                currkeyratefrom = xmlfinalrt.CreateElement("Rate");
                                                                                currkeyratefrom.SetAttribute("Start", rw);
                                                                                currkeyratefrom.SetAttribute("End", todate);
                                                                                // This branch sends the tariff's CURRENCY_ID as
                                                                                // CurrencyCode, unlike the single-amount branch,
                                                                                // which sends the ISO code.
                                                                                currkeyratefrom.SetAttribute("CurrencyCode", crMsgCurr);
                                                                                // Example: with W_6 and W_7 "1" and the rest "0",
                                                                                // pass 0 sets Mon–Fri to 1 and Sat/Sun to 0, and
                                                                                // pass 1 is the reverse. A flag value other than
                                                                                // "1", "0" or blank leaves that day's attribute out.
                                                                                if (strCM_WKDAY1 == "1")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Mon", "0");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Mon", "1");
                                                                                }
                                                                                else if (strCM_WKDAY1 == "0" || strCM_WKDAY1 == "")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Mon", "1");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Mon", "0");

                                                                                }
                                                                                if (strCM_WKDAY2 == "1")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Tue", "0");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Tue", "1");
                                                                                }
                                                                                else if (strCM_WKDAY2 == "0" || strCM_WKDAY2 == "")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Tue", "1");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Tue", "0");
                                                                                }
                                                                                if (strCM_WKDAY3 == "1")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Weds", "0");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Weds", "1");
                                                                                }
                                                                                else if (strCM_WKDAY3 == "0" || strCM_WKDAY3 == "")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Weds", "1");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Weds", "0");
                                                                                }
                                                                                if (strCM_WKDAY4 == "1")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Thur", "0");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Thur", "1");
                                                                                }
                                                                                else if (strCM_WKDAY4 == "0" || strCM_WKDAY4 == "")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Thur", "1");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Thur", "0");

                                                                                }

                                                                                if (strCM_WKDAY5 == "1")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Fri", "0");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Fri", "1");
                                                                                }
                                                                                else if (strCM_WKDAY5 == "0" || strCM_WKDAY5 == "")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Fri", "1");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Fri", "0");
                                                                                }
                                                                                if (strCM_WKDAY6 == "1")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Sat", "0");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Sat", "1");
                                                                                }
                                                                                else if (strCM_WKDAY6 == "0" || strCM_WKDAY6 == "")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Sat", "1");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Sat", "0");

                                                                                }
                                                                                if (strCM_WKDAY7 == "1")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Sun", "0");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Sun", "1");
                                                                                }
                                                                                else if (strCM_WKDAY7 == "0" || strCM_WKDAY7 == "")
                                                                                {
                                                                                    if (m == 0)
                                                                                        currkeyratefrom.SetAttribute("Sun", "1");
                                                                                    else
                                                                                        currkeyratefrom.SetAttribute("Sun", "0");
                                                                                }
                                                                                currratekeyrate.AppendChild(currkeyratefrom);

                                                                                currbyguestamt = xmlfinalrt.CreateElement("BaseByGuestAmts");
                                                                                currkeyratefrom.AppendChild(currbyguestamt);

                                                                                currtarif = xmlfinalrt.CreateElement("BaseByGuestAmt");
                                                                                double _xmlsngl = 0;
                                                                                // Pass 0 carries the single amount and pass 1 the
                                                                                // W_ADL1 amount; a blank value is sent as 0.00.
                                                                                if (m == 0)
                                                                                {
                                                                                    if (TR.Rows[j]["TAR_SINGLE"].ToString().Trim() != "") { _xmlsngl = Convert.ToDouble(TR.Rows[j]["TAR_SINGLE"].ToString().Trim()); }
                                                                                }
                                                                                else
                                                                                { if (TR.Rows[j]["W_ADL1"].ToString().Trim() != "") { _xmlsngl = Convert.ToDouble(TR.Rows[j]["W_ADL1"].ToString().Trim()); } }

                                                                                currtarif.SetAttribute(_RateTyp, _xmlsngl.ToString("0.00"));
                                                                                currbyguestamt.AppendChild(currtarif);
                                                                            }

                                                                            // Stores the live W_ADL1 and marks the period sent,
                                                                            // mirroring the single-amount update.
                                                                            crSql = "UPDATE YYINTM0108 SET W_ADL1=" + _crMsgTar_lst_adl + ",UP_IND=1,U_DT=GETDATE()  WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND ROOM_TY_ID ='" + TR.Rows[j]["ROOM_TY_ID"].ToString().Trim() + "' AND RATE_TY_ID ='" + TR.Rows[j]["RATE_TY_ID"].ToString().Trim() + "' AND CURRENCY_ID='" + TR.Rows[j]["CURRENCY_ID"].ToString().Trim() + "' AND FROM_DT='" + TR.Rows[j]["FROM_DT"].ToString().Trim() + "' ";
                                                                            objDb.wsOpenConnection(crConString);
                                                                            objDb.wsInsert(crSql);
                                                                            objDb.wsCloseConnection();
                                                                        }
                                                                    }
                                                                    // Per-period state is cleared so the next period
                                                                    // starts from zero snapshot amounts and no weekday
                                                                    // split.
                                                                    if (_SensRTMSg) _AnySensRTMSg = true;
                                                                    _SensRTMSg = false;
                                                                    _TariffRate_SNGL = 0;
                                                                    _crMsgTar_fst_adl = 0;
                                                                    _crMsgTar_TariffRate_SNGL_1 = 0;
                                                                    #endregion new


                                                                }
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }


                                // When any period was weekday-split, ROLLOVER_DT is set from the
                                // run timestamp expression; with only single-amount periods
                                // nothing is written.
                                if (WH_MATCH == true && _AnySensRTMSg == false)
                                {

                                }
                                else if (WH_MATCH == true && _AnySensRTMSg == true)
                                {
                                    crSql = "UPDATE YYINTM0101 SET ROLLOVER_DT= " + crDtFormat + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND CM_ID='" + crGDSCode + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND A_IND=1";
                                    objDb.wsOpenConnection(crConString);
                                    objDb.wsInsert(crSql);
                                    objDb.wsCloseConnection();
                                }
                            }
                        }
                    }

                    // Set whenever the document has its root, which is appended before the L_UID
                    // check. RT_UDT therefore advances even if no message survives the merge.
                    bool IsRateMsgCreated = false;
                    XmlDocument _xmlRateMsgOutdoc = new XmlDocument();
                    if (xmlfinalrt.ChildNodes.Count > 0)
                    {
                        // RTLIST carries the re-sync list inside the document, and its text is
                        // read straight back for fnRtPost_Batch.
                        XmlElement v_RTLIST = xmlfinalrt.CreateElement("RTLIST");
                        v_RTLIST.InnerText = strRTList;
                        rtmsgroot.AppendChild(v_RTLIST);

                        IsRateMsgCreated = true;
                        string v_RTLIST_STR = "";
                        XmlNode T_noda1 = xmlfinalrt.SelectSingleNode("//RTLIST");
                        if (T_noda1 != null)
                        {
                            v_RTLIST_STR = T_noda1.InnerXml.ToString();
                        }

                        string msg = "";
                        // DataSet.ReadXml infers one table per repeated element name. Every
                        // RateAmountMessage adds one row to each of Rates,
                        // StatusApplicationControl, Rate and BaseByGuestAmt in document order, so
                        // the same index i lines up across the four tables.
                        StringReader theReader = new StringReader(xmlfinalrt.InnerXml.ToString());
                        DataSet theDataSet = new DataSet();
                        theDataSet.ReadXml(theReader);
                        DataTable myTable = theDataSet.Tables["Rates"];
                        DataTable myTable1 = theDataSet.Tables["StatusApplicationControl"];
                        DataTable myTable2 = theDataSet.Tables["Rate"];
                        DataTable myTable3 = theDataSet.Tables["BaseByGuestAmt"];
                        string RmTyID = "";
                        string RtTyId = "";
                        string StartDt = "";
                        string EndDt = "";
                        string Amount = "";
                        string CurrencyCode = "";
                        string Mon = "";
                        string Tue = "";
                        string Wed = "";
                        string Thu = "";
                        string Fri = "";
                        string Sat = "";
                        string Sun = "";
                        string PrevRmTyID = "";
                        string PrevRtTyId = "";
                        string PrevAmount = "";
                        // Placeholders only; the loop overwrites all three before comparing.
                        DateTime startdt = Convert.ToDateTime(strDtVal);
                        DateTime enddt = Convert.ToDateTime(strDtVal);
                        DateTime chkenddt = Convert.ToDateTime(strDtVal);
                        // Holds the merged messages; column index 3 is EndDt, which the merge step
                        // extends in place.
                        DataTable dtR_RmTy = new DataTable();
                        dtR_RmTy.Columns.Add("RmTyID");
                        dtR_RmTy.Columns.Add("RtTyId");
                        dtR_RmTy.Columns.Add("StartDt");
                        dtR_RmTy.Columns.Add("EndDt");
                        dtR_RmTy.Columns.Add("Amount");
                        dtR_RmTy.Columns.Add("CurrencyCode");
                        dtR_RmTy.Columns.Add("Mon");
                        dtR_RmTy.Columns.Add("Tue");
                        dtR_RmTy.Columns.Add("Wed");
                        dtR_RmTy.Columns.Add("Thu");
                        dtR_RmTy.Columns.Add("Fri");
                        dtR_RmTy.Columns.Add("Sat");
                        dtR_RmTy.Columns.Add("Sun");
                        if (myTable != null)
                        {
                            if (myTable.Rows.Count > 0)
                            {
                                for (int i = 0; i < myTable.Rows.Count; i++)
                                {
                                    // Relies on the row alignment described above.
                                    RmTyID = myTable1.Rows[i]["InvTypeCode"].ToString().Trim();
                                    RtTyId = myTable1.Rows[i]["RatePlanCode"].ToString().Trim();
                                    StartDt = myTable2.Rows[i]["Start"].ToString().Trim();
                                    EndDt = myTable2.Rows[i]["End"].ToString().Trim();
                                    // chkenddt is this message's start; it is compared with
                                    // startdt, the previous kept row's end plus one day, to detect
                                    // adjacency.
                                    chkenddt = Convert.ToDateTime(StartDt);
                                    enddt = Convert.ToDateTime(EndDt);

                                    // The inferred BaseByGuestAmt table has one column per
                                    // attribute name seen, so a message using the other tax type
                                    // leaves the first column empty and the second is used. The
                                    // value is stored as "amount~attributeName" so the rebuild can
                                    // restore the right attribute.
                                    msg = myTable3.Columns[0].ColumnName;
                                    Amount = myTable3.Rows[i][msg].ToString().Trim();
                                    if (Amount != "")
                                    {
                                        msg = myTable3.Columns[0].ColumnName;
                                        Amount = myTable3.Rows[i][msg].ToString().Trim() + "~" + msg;
                                    }
                                    else
                                    {

                                        msg = myTable3.Columns[1].ColumnName;
                                        Amount = myTable3.Rows[i][msg].ToString().Trim() + "~" + msg;
                                    }


                                    CurrencyCode = myTable2.Rows[i]["CurrencyCode"].ToString().Trim();
                                    // Weekday columns only exist when some message had them; the
                                    // column-count test is used to detect that they were inferred.
                                    if (myTable2.Columns.Count > 5)
                                    {
                                        if (myTable2.Rows[i]["Mon"] != null) Mon = myTable2.Rows[i]["Mon"].ToString().Trim(); else Mon = "";
                                        if (myTable2.Rows[i]["Tue"] != null) Tue = myTable2.Rows[i]["Tue"].ToString().Trim(); else Tue = "";
                                        if (myTable2.Rows[i]["Weds"] != null) Wed = myTable2.Rows[i]["Weds"].ToString().Trim(); else Wed = "";
                                        if (myTable2.Rows[i]["Thur"] != null) Thu = myTable2.Rows[i]["Thur"].ToString().Trim(); else Thu = "";
                                        if (myTable2.Rows[i]["Fri"] != null) Fri = myTable2.Rows[i]["Fri"].ToString().Trim(); else Fri = "";
                                        if (myTable2.Rows[i]["Sat"].ToString() != null) Sat = myTable2.Rows[i]["Sat"].ToString().Trim(); else Sat = "";
                                        if (myTable2.Rows[i]["Sun"] != null) Sun = myTable2.Rows[i]["Sun"].ToString().Trim(); else Sun = "";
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

                                    // The first message always starts a merged row and seeds the
                                    // comparison state.
                                    if (i == 0)
                                    {
                                        DataRow dr = dtR_RmTy.NewRow();
                                        dr["RmTyID"] = RmTyID;
                                        dr["RtTyId"] = RtTyId;
                                        dr["StartDt"] = StartDt;
                                        dr["EndDt"] = EndDt;
                                        dr["Amount"] = Amount;
                                        dr["CurrencyCode"] = CurrencyCode;
                                        dr["Mon"] = Mon;
                                        dr["Tue"] = Tue;
                                        dr["Wed"] = Wed;
                                        dr["Thu"] = Thu;
                                        dr["Fri"] = Fri;
                                        dr["Sat"] = Sat;
                                        dr["Sun"] = Sun;
                                        dtR_RmTy.Rows.Add(dr);
                                        PrevRmTyID = RmTyID;
                                        PrevRtTyId = RtTyId;
                                        startdt = Convert.ToDateTime(EndDt).AddDays(1);
                                        PrevAmount = Amount;
                                    }
                                    else
                                    {
                                        // A new merged row starts when room, rate or tagged amount
                                        // change, or when this start is not the day after the
                                        // previous end. For example, equal messages for days 1–10
                                        // and 11–20 collapse into one row for days 1–20. Currency
                                        // and weekday flags are not compared.
                                        if (PrevRmTyID != RmTyID || PrevRtTyId != RtTyId || chkenddt != startdt || PrevAmount != Amount)
                                        {
                                            DataRow dr = dtR_RmTy.NewRow();
                                            dr["RmTyID"] = RmTyID;
                                            dr["RtTyId"] = RtTyId;
                                            dr["StartDt"] = StartDt;
                                            dr["EndDt"] = EndDt;
                                            dr["Amount"] = Amount;

                                            // The remaining fields are set after Rows.Add; dr is
                                            // the same object held by the table, so the values
                                            // still land in the stored row.
                                            dtR_RmTy.Rows.Add(dr);
                                            dr["CurrencyCode"] = CurrencyCode;
                                            dr["Mon"] = Mon;
                                            dr["Tue"] = Tue;
                                            dr["Wed"] = Wed;
                                            dr["Thu"] = Thu;
                                            dr["Fri"] = Fri;
                                            dr["Sat"] = Sat;
                                            dr["Sun"] = Sun;
                                            PrevRmTyID = RmTyID;
                                            PrevRtTyId = RtTyId;
                                            startdt = Convert.ToDateTime(EndDt).AddDays(1);
                                            PrevAmount = Amount;
                                        }
                                        else
                                        {
                                            // Extends the last merged row's EndDt (column index 3)
                                            // and moves the adjacency point to the day after this
                                            // message.
                                            dtR_RmTy.Rows[dtR_RmTy.Rows.Count - 1][3] = EndDt;
                                            startdt = Convert.ToDateTime(EndDt).AddDays(1);
                                        }

                                    }

                                }
                            }
                        }
                        if (dtR_RmTy.Rows.Count > 0)
                        {

                            // The raw document is replaced; only merged messages are sent, and the
                            // RTLIST element is not carried over.
                            xmlfinalrt = new XmlDocument();
                            XmlElement _outrtmsgroot = xmlfinalrt.CreateElement("OTA_HotelRateAmountNotifRQ");
                            xmlfinalrt.AppendChild(_outrtmsgroot);
                            XmlElement _avlmsgs = xmlfinalrt.CreateElement("RateAmountMessages");
                            _outrtmsgroot.AppendChild(_avlmsgs);

                            for (int i = 0; i < dtR_RmTy.Rows.Count; i++)
                            {
                                XmlElement _RateAmountMessage = xmlfinalrt.CreateElement("RateAmountMessage");
                                _avlmsgs.AppendChild(_RateAmountMessage);

                                XmlElement currstatusapp = xmlfinalrt.CreateElement("StatusApplicationControl");
                                currstatusapp.SetAttribute("InvTypeCode", dtR_RmTy.Rows[i]["RmTyID"].ToString().Trim());
                                currstatusapp.SetAttribute("RatePlanCode", dtR_RmTy.Rows[i]["RtTyId"].ToString().Trim());
                                _RateAmountMessage.AppendChild(currstatusapp);

                                XmlElement currratekeyrate = xmlfinalrt.CreateElement("Rates");
                                _RateAmountMessage.AppendChild(currratekeyrate);

                                XmlElement currkeyratefrom = xmlfinalrt.CreateElement("Rate");
                                currkeyratefrom.SetAttribute("Start", dtR_RmTy.Rows[i]["StartDt"].ToString().Trim());
                                currkeyratefrom.SetAttribute("End", dtR_RmTy.Rows[i]["EndDt"].ToString().Trim());
                                currkeyratefrom.SetAttribute("CurrencyCode", dtR_RmTy.Rows[i]["CurrencyCode"].ToString().Trim());
                                // Weekday attributes are written only when the merged row has a
                                // value, so single-amount messages keep no day attributes.
                                if (dtR_RmTy.Rows[i]["Mon"].ToString().Trim() != "")
                                    currkeyratefrom.SetAttribute("Mon", dtR_RmTy.Rows[i]["Mon"].ToString().Trim());
                                if (dtR_RmTy.Rows[i]["Tue"].ToString().Trim() != "")
                                    currkeyratefrom.SetAttribute("Tue", dtR_RmTy.Rows[i]["Tue"].ToString().Trim());
                                if (dtR_RmTy.Rows[i]["Wed"].ToString().Trim() != "")
                                    currkeyratefrom.SetAttribute("Weds", dtR_RmTy.Rows[i]["Wed"].ToString().Trim());
                                if (dtR_RmTy.Rows[i]["Thu"].ToString().Trim() != "")
                                    currkeyratefrom.SetAttribute("Thur", dtR_RmTy.Rows[i]["Thu"].ToString().Trim());
                                if (dtR_RmTy.Rows[i]["Fri"].ToString().Trim() != "")
                                    currkeyratefrom.SetAttribute("Fri", dtR_RmTy.Rows[i]["Fri"].ToString().Trim());
                                if (dtR_RmTy.Rows[i]["Sat"].ToString().Trim() != "")
                                    currkeyratefrom.SetAttribute("Sat", dtR_RmTy.Rows[i]["Sat"].ToString().Trim());
                                if (dtR_RmTy.Rows[i]["Sun"].ToString().Trim() != "")
                                    currkeyratefrom.SetAttribute("Sun", dtR_RmTy.Rows[i]["Sun"].ToString().Trim());

                                currratekeyrate.AppendChild(currkeyratefrom);

                                XmlElement currbyguestamt = xmlfinalrt.CreateElement("BaseByGuestAmts");
                                currkeyratefrom.AppendChild(currbyguestamt);

                                XmlElement currtarif = xmlfinalrt.CreateElement("BaseByGuestAmt");

                                // Index 1 is the attribute name (AmountBeforeTax or
                                // AmountAfterTax) and index 0 the amount, as tagged during
                                // merging.
                                string[] AmountType = dtR_RmTy.Rows[i]["Amount"].ToString().Trim().Split('~');
                                currtarif.SetAttribute(AmountType[1], AmountType[0]);
                                currbyguestamt.AppendChild(currtarif);
                            }

                            _xmlRateMsgOutdoc = xmlfinalrt;

                            StringReader _strRateMsgRead = new StringReader(_xmlRateMsgOutdoc.InnerXml.ToString());
                            // Reparsed as an XElement so the messages can be counted and sliced
                            // with LINQ.
                            XElement _xeRateMsgOutdoc = XElement.Load(_strRateMsgRead);
                            StringBuilder _sbRateMsgToOutXML = new StringBuilder();
                            // Upper limit of messages per posted envelope.
                            int _RateNoOfTime = 500;

                            IEnumerable<System.Xml.Linq.XElement> _tmpRateMsgDetail =
                             from rtmsg in _xeRateMsgOutdoc.Descendants("RateAmountMessage")
                             select rtmsg;

                            if (_tmpRateMsgDetail.Count() > 0)
                            {

                                // Number of batches is count / 500, at least 1, plus one more when
                                // the count exceeds 500 with a remainder. For example, 1234 gives
                                // 2 + 1 = 3 batches, 1000 gives 2, and 300 gives 1.
                                int _RateNoOfTimes = _tmpRateMsgDetail.Count() / _RateNoOfTime;
                                int _tmpRateNoOfTimes = _tmpRateMsgDetail.Count() % _RateNoOfTime;
                                if (_RateNoOfTimes < 1)
                                    _RateNoOfTimes = 1;
                                if (_tmpRateMsgDetail.Count() > _RateNoOfTime)
                                {
                                    if (_tmpRateNoOfTimes > 0)
                                        _RateNoOfTimes = _RateNoOfTimes + 1;
                                }

                                string _crMsgDate = "";

                                if (_tmpRateMsgDetail.Count() != 0)
                                {

                                    for (int _rmCnt = 0; _rmCnt < _RateNoOfTimes; _rmCnt++)
                                    {
                                        // A fresh timestamp per batch; the query runs on objDb
                                        // without reopening it first.
                                        crSql = "SELECT " + crDtFormat + " AS CURDT";
                                        string crTokDt = objDb.wsGetVal(crSql);
                                        string[] _crValDateTimeRate = crTokDt.Split(' ');
                                        string _crDateRate = _crValDateTimeRate[0];
                                        string _crTimeRate = _crValDateTimeRate[1];
                                        _crDateRate = _crDateRate.Replace("/", "-");
                                        crTimeSpan = _crDateRate + "T" + _crTimeRate;
                                        // EchoToken is built from the run timestamp, so every
                                        // batch of a run shares it. The parts are not zero-padded,
                                        // so hour 9 and minute 5 contribute "95".
                                        DateTime dtTime = Convert.ToDateTime(strDtVal);
                                        _crMsgDate = dtTime.Year.ToString() + dtTime.Month.ToString() + dtTime.Day.ToString() +
                                            dtTime.Hour.ToString() + dtTime.Minute.ToString() + dtTime.Second.ToString();

                                        // The envelope is assembled as text.
                                        // SecurityElement.Escape replaces XML special characters
                                        // in the credentials so the text stays well-formed.
                                        _sbRateMsgToOutXML.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                        _sbRateMsgToOutXML.Append(" <soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                                        _sbRateMsgToOutXML.Append(" <soap:Header>");
                                        _sbRateMsgToOutXML.Append(" <wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
                                        _sbRateMsgToOutXML.Append(" <wsse:UsernameToken><wsse:Username>" + System.Security.SecurityElement.Escape(Pwd.ToString().Trim()) + "</wsse:Username>");
                                        _sbRateMsgToOutXML.Append(" <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + System.Security.SecurityElement.Escape(CRLUser.ToString().Trim()) + "</wsse:Password>");
                                        _sbRateMsgToOutXML.Append(" </wsse:UsernameToken></wsse:Security>");
                                        _sbRateMsgToOutXML.Append(" </soap:Header><soap:Body>");
                                        // The OTA default namespace is declared here. The appended
                                        // message text carries no xmlns, so when the text is
                                        // reparsed the messages fall into this namespace.
                                        _sbRateMsgToOutXML.Append(" <OTA_HotelRateAmountNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"" + _crMsgDate + "\" TimeStamp=\"" + crTimeSpan + "\" Version=\"1.0\">");
                                        _sbRateMsgToOutXML.Append(" <POS><Source><RequestorID Type=\"22\" ID=\"VALDETO\" /></Source></POS>");
                                        _sbRateMsgToOutXML.Append("<RateAmountMessages HotelCode=\"" + LComp.ToString().Trim() + "\">");

                                        // Slice for this batch. For 1234 messages, batch index 1
                                        // skips 500 and takes messages 501–1000, and batch index 2
                                        // takes the last 234.
                                        var _currentRateMsgDetail =
                                        from rtmsg in _tmpRateMsgDetail.Skip(_rmCnt * _RateNoOfTime).Take(_RateNoOfTime)
                                        select rtmsg;

                                        foreach (System.Xml.Linq.XElement curAvlDetail in _currentRateMsgDetail)
                                        {
                                            _sbRateMsgToOutXML.Append(curAvlDetail);
                                        }

                                        _sbRateMsgToOutXML.Append("</RateAmountMessages>");
                                        _sbRateMsgToOutXML.Append(" </OTA_HotelRateAmountNotifRQ>");
                                        _sbRateMsgToOutXML.Append(" </soap:Body>");
                                        _sbRateMsgToOutXML.Append(" </soap:Envelope>");

                                        XmlDocument _xmlRateMsgOutDoc = new XmlDocument();
                                        // Parsing checks well-formedness; a failure throws to the
                                        // outer catch, and later batches are not sent.
                                        _xmlRateMsgOutDoc.LoadXml(_sbRateMsgToOutXML.ToString().Trim());

                                        // The full RTLIST string goes with every batch, so a
                                        // failed batch re-syncs every listed period, including
                                        // those in other batches.
                                        fnRtPost_Batch(_xmlRateMsgOutDoc, _crMsgDate, v_RTLIST_STR, crCompId, crHotelCode, crGDSCode);
                                        // Emptied so the next batch starts a new envelope.
                                        _sbRateMsgToOutXML.Clear();
                                    }

                                }
                            }

                        }
                    }


                    if (IsRateMsgCreated)
                    {
                        // RT_UDT becomes the run's start timestamp, which is the UPDATE_DT cut-off
                        // for the next incremental run.
                        crSql = "UPDATE YYINTM0101 SET RT_UDT='" + strDtVal + "' WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1";
                        objDb.wsOpenConnection(crConString);
                        objDb.wsInsert(crSql);
                        objDb.wsCloseConnection();

                    }

                }
                else
                {
                    wRetVal = "Rate Message not applicable";
                }
            }
            catch (Exception ex)
            {
                clsGDSInterSTM objGDSInt = new clsGDSInterSTM();
                objGDSInt.crConString = crConString;
                try
                {
                    // Logging failures are swallowed so the exception text can still be returned.
                    CommonFunction.ClsDataBaseLog objErr_Report = new CommonFunction.ClsDataBaseLog();
                    objErr_Report.fnCreateLogtoDB(ex.Message.ToString(), crCompId, crGDSCode, crConString, crGDSCode, "", null, null, null, null, null);
                }
                catch (Exception eex)
                {
                }
                // The whole exception, including the stack trace, is returned to the caller as the
                // result string.
                wRetVal = ex.ToString();
            }
            return wRetVal;
        }

        /// <summary>
        /// Posts one prepared envelope, logs request and response, and decides success from the
        /// reply. On a non-200 code, or a 200 reply without a readable Success, it touches the
        /// listed tariffs through UpdateForRateReSync. Exceptions are logged and not rethrown.
        /// </summary>
        private void fnRtPost_Batch(XmlDocument xmlRt, string TknNo, string SyncRateData, string crCompId, string crHotelCode, string GDSCode)
        {
            string strDtVal = "";
            clsGDSInterSTM objGDSInt = new clsGDSInterSTM();
            string strLogWriteUrl = "";
            string strLogMsg = "";
            int lcStatus = 0;
            string URL = "";
            clsCommonData objclsCmData;

            DateTime CompDt;
            string V_RECORD_DATE = "";

            try
            {


                objclsCmData = new clsCommonData();
                // A log target of 1 writes request files to disk; any other value stores the
                // request through fnCreateDBLog.
                int cr_i_log_ind = objclsCmData.fnGetLogTargetInd(objDb, crHotelCode, GDSCode);

                GreenwichMeanTime objGetGmt = new GreenwichMeanTime();

                string crDate = objGetGmt.fnGetGMTTime(crCompId, crConString, "1");
                string crDate1 = DateTime.Now.ToString("yyyyMMdd").Substring(0, 6);
                // Re-derives the timestamp expression; strDtVal is used for the log date and the
                // DB log record.
                string crDtFormat = objGetGmt.fnGetGMT(GreenwichMeanTime.wGMT.VarDtFormat, crDate, ref V_RECORD_DATE);
                crSql = "SELECT " + crDtFormat;
                strDtVal = objDb.wsGetVal(crSql);
                // curdt is the same timestamp made usable in a file name: slashes removed, and
                // spaces and colons turned into dots.
                string curdt = objDb.wsGetVal(crSql);
                curdt = curdt.Replace("/", "").Replace(" ", ".").Replace(":", ".");

                // The password is masked only in a deep copy, so log output holds "********" while
                // the document actually posted keeps the real credential.
                XmlDocument xmlRtLog = (XmlDocument)xmlRt.CloneNode(true);
                XmlNamespaceManager nsRtLog = new XmlNamespaceManager(xmlRtLog.NameTable);
                nsRtLog.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                XmlNode pwdRtLog = xmlRtLog.SelectSingleNode("//wsse:Password", nsRtLog);
                if (pwdRtLog != null)
                    pwdRtLog.InnerText = "********";

                if (cr_i_log_ind == 1)
                {
                    // One folder per hotel per month (crDate1 is yyyyMM of the local clock);
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\XmlFiles\\RateXml\\" + crHotelCode + "_Rate_" + crDate1);
                    xmlRtLog.Save(System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\XmlFiles\\RateXml\\" + crHotelCode + "_Rate_" + crDate1 + "\\RT_POST_" + GDSCode + "_" + crCompId.Trim() + " _" + crHotelCode + "_" + curdt + ".xml");
                }
                else
                {
                    try
                    {
                        // Failures of the database log are ignored so the post still happens.
                        Byte[] xmlBytes1 = System.Text.Encoding.UTF8.GetBytes(xmlRtLog.OuterXml);
                        String strLogWriteUrl1 = "\\XmlFiles\\RateXml\\" + crHotelCode + "_RT_" + crDate1;
                        objclsCmData.fnCreateDBLog("RT_" + curdt, xmlBytes1, crCompId, GDSCode, crConString, 0, strLogWriteUrl1, "RQ", strDtVal, objDb);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // Endpoint configured for method 'RT' of this hotel and channel.
                crSql = " SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crCompId + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + GDSCode + "' AND A_IND=1 AND I_METH='RT'";
                URL = objDb.wsGetVal(crSql);

                CompDt = Convert.ToDateTime(strDtVal);
                strLogWriteUrl = wsInit.csDate.wFormatDate(CompDt, csDate.wDateFormat.mm_dd_yyyy, false);

                // Context prefix for any error written to the database log after the reply is
                // checked.
                strLogMsg = strLogMsg + ": DATE=" + strLogWriteUrl + ";GDS CODE=" + crCompId.Trim() + ";Hotel Code=" + crHotelCode + ";TOKEN NO=" + TknNo;

                // The unmasked original document is posted.
                String responseAv = objclsCmData.wHttpPost(URL, xmlRt.OuterXml.ToString());

                XmlDocument resbodyXML = new XmlDocument();

                // An empty reply skips parsing; resbodyXML stays empty and only the HTTP code
                // decides the outcome.
                if (responseAv != "")
                {
                    try
                    {
                        // A reply that is not XML sets status 9 and is logged; the response log
                        // step below only runs after a successful parse.
                        resbodyXML.LoadXml(responseAv);
                        try
                        {
                            crDtFormat = objGetGmt.fnGetGMT(GreenwichMeanTime.wGMT.VarDtFormat, crDate, ref V_RECORD_DATE);
                            crSql = "SELECT " + crDtFormat;
                            strDtVal = objDb.wsGetVal(crSql);
                            string curdt1 = objDb.wsGetVal(crSql);
                            curdt1 = curdt1.Replace("/", "").Replace(" ", ".").Replace(":", ".");

                            Byte[] xmlBytes = System.Text.Encoding.UTF8.GetBytes(responseAv);
                            String strLogWriteUrl1 = "\\XmlFiles\\RateXml\\" + crHotelCode + "_RT_" + crDate1;
                            objclsCmData.fnCreateDBLog("RT_" + curdt1, xmlBytes, crCompId, GDSCode, crConString, 0, strLogWriteUrl1, "RS", strDtVal, objDb);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        lcStatus = 9;
                        try
                        {
                            CommonFunction.ClsDataBaseLog objErr_Report = new CommonFunction.ClsDataBaseLog();
                            objErr_Report.fnCreateLogtoDB(ex.Message.ToString(), crCompId, "STM", crConString, "STM", "", null, null, null, null, null);
                        }
                        catch (Exception eex)
                        {
                        }
                    }
                }

                DataSet theDataSet1 = new DataSet();
                DataTable myTable1 = new DataTable();

                // resbodyXML is never null here; its InnerXml is empty when nothing was loaded,
                // which leaves the DataSet without tables.
                if (resbodyXML != null && resbodyXML.InnerXml.ToString() != "")
                {
                    StringReader theReader = new StringReader(resbodyXML.InnerXml.ToString());
                    theDataSet1.ReadXml(theReader);
                }
                string StrErrorMsg = "";
                // Reads the response code kept by the same objclsCmData instance that made the
                // post.
                if (objclsCmData.wHttpRespCode == "200")
                {
                    try
                    {
                        // A missing response table or a missing Success column throws, and the
                        // catch then tries to read the Error table.
                        myTable1 = theDataSet1.Tables["OTA_HotelRateAmountNotifRS"];
                        if (myTable1.Rows[0]["Success"] != null)
                        {
                            StrErrorMsg = "SUCCESS:";
                            lcStatus = 1;
                        }
                        else
                        {
                            lcStatus = 9;
                            // Code is optional, but Type and Error_Text must exist, otherwise the
                            // catch block below takes over.
                            myTable1 = theDataSet1.Tables["Error"];
                            try
                            { StrErrorMsg = StrErrorMsg + " ERROR Code: " + myTable1.Rows[0]["Code"].ToString(); }
                            catch (Exception ex) { }

                            StrErrorMsg = StrErrorMsg + " ERROR Type: " + myTable1.Rows[0]["Type"].ToString();
                            StrErrorMsg = StrErrorMsg + " ERROR Text: " + myTable1.Rows[0]["Error_Text"].ToString();

                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // Retries the Error table read when the first attempt failed; if that
                            // also fails, only the status stays at 9.
                            if (myTable1 != null)
                            {
                                lcStatus = 9;
                                myTable1 = theDataSet1.Tables["Error"];
                                try
                                { StrErrorMsg = StrErrorMsg + " ERROR Code: " + myTable1.Rows[0]["Code"].ToString(); }
                                catch (Exception ex1) { }
                                StrErrorMsg = StrErrorMsg + " ERROR Type: " + myTable1.Rows[0]["Type"].ToString();
                                StrErrorMsg = StrErrorMsg + " ERROR Text: " + myTable1.Rows[0]["Error_Text"].ToString();
                            }
                        }
                        catch (Exception ex1) { }

                    }
                    // Anything short of a confirmed Success is logged with the context prefix and
                    // triggers a re-sync of every listed period.
                    if (lcStatus != 1)
                    {
                        try
                        {
                            CommonFunction.ClsDataBaseLog objErr_Report = new CommonFunction.ClsDataBaseLog();
                            objErr_Report.fnCreateLogtoDB(strLogMsg + StrErrorMsg, crCompId, "STM", crConString, "STM", "", null, null, null, null, null);
                        }
                        catch (Exception eex)
                        {
                        }
                        UpdateForRateReSync(crCompId, SyncRateData);
                    }

                }
                else
                {
                    // A non-200 code triggers the re-sync without a log entry.
                    UpdateForRateReSync(crCompId, SyncRateData);
                }

            }
            catch (Exception ex)
            {
                // Exceptions escaping the steps above are logged only; no re-sync happens for
                // them.
                lcStatus = 9;
                try
                {
                    CommonFunction.ClsDataBaseLog objErr_Report = new CommonFunction.ClsDataBaseLog();
                    objErr_Report.fnCreateLogtoDB(ex.Message.ToString(), crCompId, "STM", crConString, "STM", "", null, null, null, null, null);
                }
                catch (Exception eex)
                {
                }
            }

        }
        /// <summary>
        /// Takes the comma-separated RTLIST text and sets UPDATE_DT to the server's current time on
        /// each listed tariff period. This makes those periods match the "UPDATE_DT &gt;= RT_UDT"
        /// filter of a later incremental run, as long as that run's cut-off is not later than this
        /// moment.
        /// </summary>
        public void UpdateForRateReSync(string crCompId, string rtUpdateData)
        {
            string SyncRateData = rtUpdateData;
            // The list ends with a comma, so the last element is empty and is skipped below.
            string[] Hotels = SyncRateData.Split(',');
            string[] RateAvl = null;
            string Roomtype = "";
            string ratecode = "";
            string rlinec = "";
            string fromdate = "";
            string todate = "";
            for (int i = 0; i < Hotels.Length; i++)
            {
                if (Hotels[i] != "")
                {
                    // Each entry must have at least six '~' parts, otherwise indexing throws out
                    // of this method. Part 0 (hotel code) is not used because the update filters
                    // by company and tariff key.
                    RateAvl = Hotels[i].Split('~');

                    Roomtype = RateAvl[1];
                    ratecode = RateAvl[2];
                    rlinec = RateAvl[3];
                    fromdate = RateAvl[4];
                    todate = RateAvl[5];
                    // Matches the tariff by room, rate, currency and the raw FROM_DT and TO_DT
                    // text recorded when the message was built.
                    crSql = "UPDATE FO_ROOM_TYPE_TARIFF SET UPDATE_DT=GETDATE() WHERE COMPANY_ID='" + crCompId + "' AND ROOM_TY_ID='" + Roomtype + "'  AND RATE_TY_ID='" + ratecode + "' AND CURRENCY_ID='" + rlinec + "' AND FROM_DT='" + fromdate + "' AND TO_DT='" + todate + "'";
                    objDb.wsOpenConnection(crConString);
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();
                }
            }

        }

        #region LogFileErr_1
        /// <summary>
        /// Writes one text to a shared log file under the application base directory. Writes are
        /// serialised by the static lock, and any failure is rethrown as a plain Exception.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {

            string dirPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string filePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHRateMasterSyncLogFile.txt";
            try
            {
                bool lockTaken = false;

                try
                {
                    // The ref flag pattern records whether the lock was really acquired, so the
                    // finally block releases it only in that case.
                    System.Threading.Monitor.Enter(logFileLock, ref lockTaken);
                    if (!Directory.Exists(dirPath)) { Directory.CreateDirectory(dirPath); }
                    // A new file starts with its own last-write time, its path and the message.
                    // Later calls append "Date :" with the local time before the message, without
                    // a trailing newline.
                    if (!File.Exists(filePath))
                    {
                        using (StreamWriter sw = File.CreateText(filePath))
                        {
                            sw.WriteLine(File.GetLastWriteTime(filePath) + Environment.NewLine + filePath + Environment.NewLine + Logerrors);
                        }
                    }
                    else
                    {
                        File.AppendAllText(filePath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(logFileLock);
                    }
                }

            }

            catch (Exception ex)
            {
                // The original exception type is lost; its message and stack trace are packed into
                // the new exception's message.
                throw new Exception(ex.Message + ex.StackTrace);
            }

        }
        #endregion

    }
}
