/*
 * Counts free rooms for each mapped room type and night, writes them into one OTA availability
 * message, posts it, and records what the channel accepted so that a later partial run can skip
 * nights that have not changed. Both public entry points call fnPushInv. It opens the shared
 * clsDbUtil connection, reads the channel login and the room mapping on a second SqlConnection,
 * and builds a list of (room type row, night, count) entries. fnPostInv then filters that list,
 * serializes it, logs it, posts it and writes YYINTT0102, after which fnPushInv stamps YYINTM0105.
 * The three small helpers at the end reuse one SqlCommand, so every parameter added during a run
 * stays on it for every later statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using CommonFunction;

namespace ChannelManagerLib
{
    /// <summary>
    /// Pushes room availability to a channel manager that has no class of its own (every CM_ID but
    /// STH, STM and SNX), as OTA_HotelAvailNotifRQ in the form GetRateMsgCHMGR gives rates: the
    /// hotel's YYINTM0105 login in POS/RequestorID, AvailStatusMessages under the channel's hotel
    /// code (A_ID), one AvailStatusMessage (BookingLimit = rooms free) a mapped room type and night,
    /// posted to the hotel's YYINTM0102 'RI' URL. What the channel accepted is kept in YYINTT0102, so
    /// the partial push sends only what differs from it. Each call returns "" when the message went
    /// out and was answered with Success, otherwise the reason.
    /// </summary>
    public class GetInventoryCHMGR
    {
        /// <summary>
        /// Connection string used both for the clsDbUtil connection and for the SqlConnection
        /// opened in fnPushInv; it must be set before either public method is called.
        /// </summary>
        public string crConString { get; set; }
        /// <summary>
        /// Shared by the availability check, the hotel clock, the partial look-up and the log
        /// writes. Each call opens it at the start of fnPushInv and closes it in the finally block,
        /// so one instance serves one call at a time.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();

        /// <summary>
        /// Full push: every mapped room type for RES_MAX nights from the hotel's current date, free
        /// rooms being the type's total (plus its over-booking share when YYINTM0105.O1_IND is set)
        /// less the rooms held in FO_ROOM_POS. A non-empty strFullInv ("F") first clears YYINTT0102.
        /// </summary>
        public string crInvCHMGR(string crCompId, string crGDSCode, string crHotelCode, string strFullInv)
        {
            // Only whether strFullInv is empty matters: fnPushInv clears YYINTT0102 for any
            // non-empty value.
            return fnPushInv(crCompId, crGDSCode, crHotelCode, strFullInv, false);
        }

        /// <summary>
        /// Partial push: the room types and nights clsCommonData.fnGetPartialInventoryData finds
        /// changed since YYINTM0105.LAST_INV_DT_PARTIAL, where the free count differs from
        /// YYINTT0102 (or the night was never sent, or its last push failed).
        /// </summary>
        public string crInvCHMGRPartial(string crCompId, string crGDSCode, string crHotelCode)
        {
            // An empty strFullInv keeps YYINTT0102 intact, which fnPostInv needs for comparing on
            // the partial path.
            return fnPushInv(crCompId, crGDSCode, crHotelCode, "", true);
        }

        /// <summary>
        /// Returns "Inventory not applicable" when fnCheckAvailInv is not 1, and "Records Not
        /// Available" when the login or room mapping is missing or nothing is left to send. Returns
        /// "Server Error" on any exception, and otherwise fnPostInv's result. The YYINTM0105 dates
        /// are updated after every fnPostInv return, including a rejection, but not after the early
        /// returns or an exception.
        /// </summary>
        private string fnPushInv(string crCompId, string crGDSCode, string crHotelCode, string strFullInv, bool blPartial)
        {
            string strResult = "";
            clsCommonData objCom = new clsCommonData();
            try
            {
                objDb.wsOpenConnection(crConString);
                // This return happens before the SqlConnection exists; the finally block still
                // closes objDb.
                if (objCom.fnCheckAvailInv(crCompId, crHotelCode, crGDSCode, objDb) != 1)
                    return "Inventory not applicable";

                GreenwichMeanTime objGTime = new GreenwichMeanTime();
                string strGmt = objGTime.fnGetGMTTime(crCompId, crConString, "1");
                string strGmtRef = "";
                // fnGetGMT returns SQL text, which this SELECT evaluates on the server to give the
                // hotel's current date and time as a string.
                string strCurDate = objDb.wsGetVal("SELECT " + objGTime.fnGetGMT(GreenwichMeanTime.wGMT.NORMAL, strGmt, ref strGmtRef) + " AS CURDT");
                // dtCur keeps its time of day: its Date part starts the night range, and the full
                // value stamps LAST_INV_DT_PARTIAL, EchoToken and TimeStamp.
                DateTime dtCur = Convert.ToDateTime(strCurDate);

                // No transaction is opened on this connection, so the delete, each YYINTT0102
                // upsert and the closing update each commit on their own.
                using (SqlConnection sCon = new SqlConnection(crConString))
                {
                    sCon.Open();
                    // One command serves the whole run. The three ids are added once, and later
                    // steps add further named parameters to the same collection, so each name may
                    // be added only once unless it is removed again.
                    SqlCommand sCmd = sCon.CreateCommand();
                    sCmd.Parameters.AddWithValue("@CompId", crCompId);
                    sCmd.Parameters.AddWithValue("@HotelCode", crHotelCode);
                    sCmd.Parameters.AddWithValue("@CmId", crGDSCode);

                    // Clearing the record of what was sent makes every night count as new, so a
                    // later partial run compares against nothing until this run's post succeeds.
                    if (strFullInv != "")
                        fnExec(sCmd, "DELETE FROM YYINTT0102 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId");

                    // Only a row with A_IND and INV_IND both 1 is read. If several match, the
                    // first supplies the login, the channel hotel code and both flags.
                    DataTable dtAuth = fnRows(sCmd, "SELECT A_ID,G_USR,G_PWD,ID_CONTEXT,ISNULL(O1_IND,0) AS O1_IND,ISNULL(T1_IND,0) AS T1_IND FROM YYINTM0105 " +
                                                    "WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND A_IND=1 AND INV_IND=1");
                    // A_ID here is the channel's room code, later sent as InvTypeCode. TOT_ROOMS
                    // and OVER_BOOK_PER are used only on the full path.
                    DataTable dtTypes = fnRows(sCmd, "SELECT A.RM_TY,ISNULL(A.A_ID,'') AS A_ID,ISNULL(B.TOT_ROOMS,0) AS TOT_ROOMS,ISNULL(B.OVER_BOOK_PER,0) AS OVER_BOOK_PER " +
                                                     "FROM YYINTM0107 A INNER JOIN FO_ROOM_TYPE B ON B.COMPANY_ID=A.COMPANY_ID AND B.ROOM_TY_ID=A.RM_TY AND B.A_IND IS NULL " +
                                                     "WHERE A.COMPANY_ID=@CompId AND A.INT_HOTEL_ID=@HotelCode AND A.CM_ID=@CmId AND A.A_IND=1");
                    if (dtAuth.Rows.Count == 0 || dtTypes.Rows.Count == 0)
                        return "Records Not Available";

                    // Free rooms a room type and night, in the order they are sent.
                    List<KeyValuePair<DataRow, KeyValuePair<DateTime, int>>> lstInv = new List<KeyValuePair<DataRow, KeyValuePair<DateTime, int>>>();
                    // On the partial path the ROOMS value from fnGetPartialInventoryData is taken
                    // as the free count; TOT_ROOMS and the over-booking flag are not applied.
                    if (blPartial)
                    {
                        // Passes only the text before the first space of the hotel's current date
                        // string, that is, its date part.
                        DataTable dtChg = objCom.fnGetPartialInventoryData(crCompId, objDb, crHotelCode, crGDSCode, strCurDate.Split(' ')[0]);
                        foreach (DataRow drChg in dtChg.Rows)
                        {
                            // Room ids are compared trimmed, with quotes doubled for the DataTable
                            // filter; a changed room type with no active mapping finds no row and
                            // is skipped.
                            DataRow[] drType = dtTypes.Select("RM_TY='" + drChg["ROOM_TY_ID"].ToString().Trim().Replace("'", "''") + "'");
                            DateTime dtNight = Convert.ToDateTime(drChg["STATUS_DT"]).Date;
                            // Past nights are dropped, and negative counts are sent as 0.
                            if (drType.Length > 0 && dtNight >= dtCur.Date)
                                lstInv.Add(new KeyValuePair<DataRow, KeyValuePair<DateTime, int>>(drType[0], new KeyValuePair<DateTime, int>(dtNight, Math.Max(0, Convert.ToInt32(drChg["ROOMS"])))));
                        }
                    }
                    else
                    {
                        // With no active YYINTM0101 row, ExecuteScalar gives null and
                        // Convert.ToInt32 turns it into 0. No nights are then built, and fnPostInv
                        // returns "Records Not Available".
                        int iDays = Convert.ToInt32(fnScalar(sCmd, "SELECT ISNULL(RES_MAX,0) FROM YYINTM0101 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND A_IND=1"));
                        string strN6 = Convert.ToString(fnScalar(sCmd, "SELECT ISNULL(N6_IND,0) FROM FO_CONTROL WHERE COMPANY_ID=@CompId"));
                        sCmd.Parameters.AddWithValue("@FromDt", dtCur.Date);
                        // @ToDt is exclusive: with iDays 3 and today the 10th, the nights read are
                        // the 10th, 11th and 12th. With T1_IND 1 only rows with W_IND null count
                        // as held; otherwise rows with W_IND 2 count as well.
                        sCmd.Parameters.AddWithValue("@ToDt", dtCur.Date.AddDays(iDays));
                        // Rooms held a type and night, counted as the other channels' inventory counts them.
                        DataTable dtSold = fnRows(sCmd, "SELECT ROOM_TY_ID,STATUS_DT,ISNULL(SUM(ROOMS),0) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID=@CompId AND STATUS_DT>=@FromDt AND STATUS_DT<@ToDt AND " +
                                                        (strN6 == "1" ? "(STATUS_IND IN ('A','M','B','V') OR (STATUS_IND='R' AND A_IND=1))" : "STATUS_IND IN ('A','M','B','R','V')") +
                                                        " AND IN_OUT_IND IN (' ','I') AND " +
                                                        (Convert.ToInt32(dtAuth.Rows[0]["T1_IND"]) == 1 ? "W_IND IS NULL" : "(W_IND IS NULL OR W_IND=2)") +
                                                        " GROUP BY ROOM_TY_ID,STATUS_DT");
                        // O1_IND 1 adds each type's over-booking share to its total.
                        bool blOverBook = Convert.ToInt32(dtAuth.Rows[0]["O1_IND"]) == 1;
                        foreach (DataRow drType in dtTypes.Rows)
                        {
                            int iTot = Convert.ToInt32(drType["TOT_ROOMS"]);
                            // The share rounds down: 20 rooms at 12.5 percent add floor(2.5) = 2,
                            // giving 22.
                            if (blOverBook) iTot += (int)Math.Floor(iTot * Convert.ToDecimal(drType["OVER_BOOK_PER"]) / 100);
                            for (int d = 0; d < iDays; d++)
                            {
                                DateTime dtNight = dtCur.Date.AddDays(d);
                                int iSold = 0;
                                // Sold rows are matched by trimmed type and calendar day and then
                                // summed, so STATUS_DT values with different times on the same day
                                // add up.
                                foreach (DataRow drSold in dtSold.Rows)
                                    if (drSold["ROOM_TY_ID"].ToString().Trim() == drType["RM_TY"].ToString().Trim() && Convert.ToDateTime(drSold["STATUS_DT"]).Date == dtNight)
                                        iSold += Convert.ToInt32(drSold["ROOMS"]);
                                // A total of 22 against 25 held gives max(0, -3) = 0, so
                                // BookingLimit is never negative.
                                lstInv.Add(new KeyValuePair<DataRow, KeyValuePair<DateTime, int>>(drType, new KeyValuePair<DateTime, int>(dtNight, Math.Max(0, iTot - iSold))));
                            }
                        }
                    }

                    // fnPostInv reports rejection by returning text, not by throwing, so the date
                    // update below still runs.
                    strResult = fnPostInv(sCmd, objCom, crCompId, crGDSCode, crHotelCode, dtAuth.Rows[0], lstInv, blPartial, dtCur, strCurDate);

                    // The partial look-up starts from LAST_INV_DT_PARTIAL on the next run; only the full push marks the day in LAST_INV_DT.
                    sCmd.Parameters.AddWithValue("@InvDt", dtCur.Date);
                    // @InvDt carries only the date, while @InvDtPartial carries the full hotel
                    // time, so the next partial look-up starts from this moment.
                    sCmd.Parameters.AddWithValue("@InvDtPartial", dtCur);
                    fnExec(sCmd, "UPDATE YYINTM0105 SET " + (blPartial ? "" : "LAST_INV_DT=@InvDt, ") + "LAST_INV_DT_PARTIAL=@InvDtPartial WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId");
                }
            }
            catch (Exception ex)
            {
                // The caller sees only "Server Error"; the exception message goes to the database
                // log, and a failure to log is swallowed.
                strResult = "Server Error";
                try
                {
                    new ClsDataBaseLog().fnCreateLogtoDB(ex.Message, crCompId, crGDSCode, crConString, crGDSCode, blPartial ? "crInvCHMGRPartial" : "crInvCHMGR", null, null, null, null, null);
                }
                catch (Exception)
                { }
            }
            finally
            {
                // Runs on every path, including the early returns. The SqlConnection is closed by
                // its using block.
                objDb.wsCloseConnection();
            }
            return strResult;
        }

        /// <summary>
        /// Builds the message from the nights to send (on a partial push only those that differ
        /// from YYINTT0102), logs request and answer (IQ/IS rows, password masked), posts it and,
        /// when the channel answers Success, records each night sent in YYINTT0102.
        /// </summary>
        private string fnPostInv(SqlCommand sCmd, clsCommonData objCom, string crCompId, string crGDSCode, string crHotelCode, DataRow drAuth,
            List<KeyValuePair<DataRow, KeyValuePair<DateTime, int>>> lstInv, bool blPartial, DateTime dtCur, string strCurDate)
        {
            XmlDocument xmlInv = new XmlDocument();
            // The declaration is inserted as a processing instruction ahead of the root, so
            // OuterXml starts with it.
            xmlInv.InsertBefore(xmlInv.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xmlInv.ChildNodes[0]);
            const string ota = "http://www.opentravel.org/OTA/2003/05";
            // Every element is created in the same OTA namespace, so the serialized message
            // declares it once on the root.
            XmlElement root = xmlInv.CreateElement("OTA_HotelAvailNotifRQ", ota);
            // Both values come from the hotel clock, not the server's; two runs in the same second
            // share an EchoToken.
            root.SetAttribute("EchoToken", dtCur.ToString("yyyyMMddHHmmss"));
            root.SetAttribute("TimeStamp", dtCur.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
            root.SetAttribute("Target", "Production");
            root.SetAttribute("Version", "1.0");
            xmlInv.AppendChild(root);
            XmlElement pos = xmlInv.CreateElement("POS", ota);
            XmlElement source = xmlInv.CreateElement("Source", ota);
            XmlElement requestorId = xmlInv.CreateElement("RequestorID", ota);
            requestorId.SetAttribute("ID", drAuth["G_USR"].ToString().Trim());
            requestorId.SetAttribute("ID_Context", drAuth["ID_CONTEXT"].ToString().Trim());
            // The posted message carries the real password; only the logged copy masks it.
            requestorId.SetAttribute("MessagePassword", drAuth["G_PWD"].ToString().Trim());
            source.AppendChild(requestorId);
            pos.AppendChild(source);
            root.AppendChild(pos);
            XmlElement msgs = xmlInv.CreateElement("AvailStatusMessages", ota);
            msgs.SetAttribute("HotelCode", drAuth["A_ID"].ToString().Trim());
            root.AppendChild(msgs);

            // lstSent holds exactly the entries written into the message, and after a successful
            // post only these are recorded.
            List<KeyValuePair<DataRow, KeyValuePair<DateTime, int>>> lstSent = new List<KeyValuePair<DataRow, KeyValuePair<DateTime, int>>>();
            foreach (KeyValuePair<DataRow, KeyValuePair<DateTime, int>> inv in lstInv)
            {
                if (blPartial)
                {
                    sCmd.Parameters.AddWithValue("@RoomTy", inv.Key["RM_TY"].ToString().Trim());
                    sCmd.Parameters.AddWithValue("@TrnDt", inv.Value.Key);
                    // Reads what was last recorded for this type and night. The two parameters are
                    // removed right after, so the next entry can add them again.
                    DataTable dtLast = fnRows(sCmd, "SELECT ISNULL(BAL_RM,0) AS BAL_RM,ISNULL(A_IND,0) AS A_IND FROM YYINTT0102 WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND ROOM_TY=@RoomTy AND TRN_DT=@TrnDt");
                    sCmd.Parameters.RemoveAt("@RoomTy");
                    sCmd.Parameters.RemoveAt("@TrnDt");
                    // An entry is skipped only when a record exists, its count equals the new one
                    // and its A_IND is not 1. For example, a stored 5 with A_IND null and a new 5
                    // is skipped, while a stored 5 with a new 4 is sent.
                    if (dtLast.Rows.Count > 0 && Convert.ToInt32(dtLast.Rows[0]["BAL_RM"]) == inv.Value.Value && Convert.ToInt32(dtLast.Rows[0]["A_IND"]) != 1)
                        continue;
                }
                // One message per night, with Start and End on the same day.
                XmlElement msg = xmlInv.CreateElement("AvailStatusMessage", ota);
                msg.SetAttribute("BookingLimit", inv.Value.Value.ToString());
                XmlElement ctl = xmlInv.CreateElement("StatusApplicationControl", ota);
                ctl.SetAttribute("Start", inv.Value.Key.ToString("yyyy-MM-dd"));
                ctl.SetAttribute("End", inv.Value.Key.ToString("yyyy-MM-dd"));
                ctl.SetAttribute("InvTypeCode", inv.Key["A_ID"].ToString().Trim());
                msg.AppendChild(ctl);
                msgs.AppendChild(msg);
                lstSent.Add(inv);
            }
            // An empty selection ends the run before any URL look-up, log or post.
            if (lstSent.Count == 0)
                return "Records Not Available";

            string strPostUrl = new clsGDSInterCHMGR() { crConString = crConString }.crSelectPostURL(crCompId, crGDSCode, crHotelCode, "RI");
            // One log folder per hotel and month, and one file name per second of the hotel clock.
            string strLogPath = "\\XmlFiles\\InventoryXml\\" + crHotelCode + "_INV_" + dtCur.ToString("yyyyMM");
            string strFname = "RI_" + dtCur.ToString("yyyyMMddHHmmss");
            int iLogTg = objCom.fnGetLogTargetInd(objDb, crHotelCode, crGDSCode);
            // The deep copy lets the password be masked without touching xmlInv, which is still to
            // be posted.
            XmlDocument xmlLog = (XmlDocument)xmlInv.CloneNode(true);
            // local-name() finds RequestorID whatever namespace it carries.
            foreach (XmlElement xReqId in xmlLog.SelectNodes("//*[local-name()='RequestorID']"))
                xReqId.SetAttribute("MessagePassword", "****");
            objCom.fnCreateDBLog(strFname, Encoding.UTF8.GetBytes(xmlLog.OuterXml), crCompId, crGDSCode, crConString, iLogTg, strLogPath, "IQ", strCurDate, objDb);

            string strRes = objCom.wHttpPost(strPostUrl, xmlInv.OuterXml);
            // An empty reply is not logged.
            if (strRes != "")
                objCom.fnCreateDBLog(strFname, Encoding.UTF8.GetBytes(strRes), crCompId, crGDSCode, crConString, iLogTg, strLogPath, "IS", strCurDate, objDb);
            // Both HTTP 200 and the substring Success are required. The reason returned is the
            // reply body, or the status code when the body is empty.
            if (objCom.wHttpRespCode != "200" || !strRes.Contains("Success"))
                return "Inventory not accepted: " + (strRes != "" ? strRes : objCom.wHttpRespCode);

            // Added once with placeholder values and overwritten for each entry, because the
            // command keeps its parameters between statements.
            sCmd.Parameters.AddWithValue("@RoomTy", "");
            sCmd.Parameters.AddWithValue("@TrnDt", DateTime.MinValue);
            sCmd.Parameters.AddWithValue("@BalRm", 0);
            sCmd.Parameters.AddWithValue("@Now", dtCur);
            foreach (KeyValuePair<DataRow, KeyValuePair<DateTime, int>> inv in lstSent)
            {
                sCmd.Parameters["@RoomTy"].Value = inv.Key["RM_TY"].ToString().Trim();
                sCmd.Parameters["@TrnDt"].Value = inv.Value.Key;
                sCmd.Parameters["@BalRm"].Value = inv.Value.Value;
                // Update first, and insert when no row matched. Clearing A_IND means the night no
                // longer counts as a failed push on the next partial run.
                if (fnExec(sCmd, "UPDATE YYINTT0102 SET BAL_RM=@BalRm,A_IND=NULL,U_BY=@CmId,U_DT=@Now WHERE COMPANY_ID=@CompId AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND ROOM_TY=@RoomTy AND TRN_DT=@TrnDt") == 0)
                    fnExec(sCmd, "INSERT INTO YYINTT0102(COMPANY_ID,INT_HOTEL_ID,CM_ID,ROOM_TY,TRN_DT,BAL_RM,C_BY,C_DT,U_BY,U_DT) VALUES(@CompId,@HotelCode,@CmId,@RoomTy,@TrnDt,@BalRm,@CmId,@Now,@CmId,@Now)");
            }
            return "";
        }

        /// <summary>
        /// The three helpers only swap CommandText; every parameter gathered so far on sCmd goes
        /// with each statement.
        /// </summary>
        private static DataTable fnRows(SqlCommand sCmd, string strSql)
        {
            sCmd.CommandText = strSql;
            DataTable dt = new DataTable();
            // The reader is disposed before the next statement runs on the same connection.
            using (SqlDataReader dr = sCmd.ExecuteReader())
                dt.Load(dr);
            return dt;
        }

        private static object fnScalar(SqlCommand sCmd, string strSql)
        {
            sCmd.CommandText = strSql;
            return sCmd.ExecuteScalar();
        }

        private static int fnExec(SqlCommand sCmd, string strSql)
        {
            sCmd.CommandText = strSql;
            return sCmd.ExecuteNonQuery();
        }
    }
}
