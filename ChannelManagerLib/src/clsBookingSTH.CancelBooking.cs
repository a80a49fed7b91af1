/*
 * Cancels every FO_RESERVE row that matches the company in crCompanyID and the booking id in
 * criHResId (O_NM) and is still in status 1, 2 or 3, and reports the outcome as XML text in
 * crResult plus a bool. Each matched row goes through the same sequence: stamp A_DT, snapshot the
 * row into FO_RESERVE1, release its room positions and blocks, optionally post its deposit as an
 * advance amount, set status 9 with the next cancellation number, and advance the FO_TRN_TYPE
 * counter. crCancelBooking opens its own connection for each row, while crCancelBooking_MultiRow
 * runs on the caller's SqlCommand and narrows the match to one O_NM_LINE. Inputs come from class
 * fields set before the call, and on failure a short message is wrapped by clsException.crError
 * and logged.
 */
namespace ChannelManagerLib
{
    using System;
    using System.Data.SqlClient;
    using System.Threading;
    using System.Xml;
    using System.Data;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Net.Http;
    using System.Linq;
    using CommonFunction;
    using WinMail;
    using WinTariffPosting;
    using System.Net.Http.Headers;

    public partial class clsBookingSTH
    {
        /// <summary>
        /// Returns true only when every matched row was cancelled, leaving the success reply in
        /// crResult. Any false return leaves an OTA_CancelRS error document in crResult instead.
        /// </summary>
        public bool crCancelBooking(string crTknNo)
        {
            // Root name handed to crError for every error reply this method builds.
            string crErrMessage = "OTA_CancelRS";
            string crResStatus = "";
            clsException objException = new clsException();
            XmlDocument crXmlDs;
            XmlElement crSuccessElement;
            crXmlDs = new XmlDocument();
            CommonFunction.GreenwichMeanTime objTz = new CommonFunction.GreenwichMeanTime();
            clsGDSInterSTH objGDSInt = new clsGDSInterSTH();
            objGDSInt.crConString = crConString;
            // Cancellation number taken from FO_TRN_TYPE for the current row. It is written into
            // the reservation and then back into the counter so that the next cancellation gets
            // the following number.
            long criNewTrnNo = 0;
            try
            {
                // IsDBool records whether the culture's short date starts with the day. "M/d/yyyy"
                // sets false, "dd/MM/yyyy" sets true, and a pattern such as "yyyy-MM-dd" leaves
                // the field as it was.
                string ShortDateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (ShortDateFormat.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (ShortDateFormat.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;

                // Rejected before any database access, so the timestamp comes from the local clock
                // rather than from fnGetGlobalTime.
                if (criHResId.Trim() == "")
                {
                    crTimeSpan = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                    crResult = "Unique Id should not be empty";
                    crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                    crResult = crXmlDs.InnerXml.ToString();
                    return false;
                }

                // Only statuses 1, 2 and 3 are picked up. Several rows can share one O_NM, and
                // each of them is cancelled in turn by the loop below.
                crSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND O_NM='" + fnSqlText(criHResId.Trim()) + "' AND RESERVE_STATUS IN(1,2,3)";
                objDb.wsOpenConnection(crConString);
                // This connection is used only for the lookup and is closed straight away. Each
                // row later opens its own connection for the cancellation steps.
                DataTable drRow = objDb.wsGetRows(crSql);
                objDb.wsCloseConnection();

                long crResNo = 0;
                if(drRow.Rows.Count !=0)
                {
                for(int iCntR = 0; iCntR < drRow.Rows.Count; iCntR++)
                {
                  bool ibool = false;
                crCrsNo = Convert.ToInt32(drRow.Rows[iCntR]["R_NO"]);
                 // RESERVE_NO is parsed as Int32 even though crResNo is a long. A number outside
                 // the Int32 range throws, and the outer catch turns that into "Reservation
                 // Error".
                 crResNo = Convert.ToInt32(drRow.Rows[iCntR]["RESERVE_NO"].ToString());
                
                crArrival = Convert.ToDateTime(drRow.Rows[iCntR]["ARRIVAL_DT"]);
                crDeparture = Convert.ToDateTime(drRow.Rows[iCntR]["DEPARTURE_DT"]);
                crResStatus = drRow.Rows[iCntR]["RESERVE_STATUS"].ToString().Trim();
                crCurrency = drRow.Rows[iCntR]["CURRENCY_ID"].ToString().Trim();
                if (crResStatus != "9")
                {
                    // This command is passed to every helper below, so all of this row's
                    // statements run on one connection. It is closed at the end of the row with
                    // (true, false), or in the catch with (false, true) if it is still open.
                    SqlCommand crSqlComm = objDb.wsOpenConnection(crConString, true);
                    clsCommonData objcdata = new clsCommonData();
                    crTimeSpan = objcdata.fnGetGlobalTime(crSqlComm, crCompanyID);
                    // The global time must contain a space, or crTimeSts[1] throws. A value of the
                    // form "dd/MM/yyyy HH:mm:ss" becomes "dd-MM-yyyyTHH:mm:ss" for the reply's
                    // TimeStamp.
                    string[] crTimeSts = crTimeSpan.Split(' ');
                    string crDateValue = crTimeSts[0];
                    string crTimeValue = crTimeSts[1];
                    crDateValue = crDateValue.Replace("/", "-");
                    crTimeSpan = crDateValue + "T" + crTimeValue;

                    string crGMTFormat = "";
                    string cLocalTime = objTz.fnGetGMTTime(crCompanyID, crConString, "1");
                    // cGmtUpdDt is used later as SQL text, spliced into UPDATE statements and into
                    // a SELECT, so it has to be a valid SQL expression rather than a plain value.
                    string cGmtUpdDt = objTz.fnGetGMT(GreenwichMeanTime.wGMT.gUpdateDt, cLocalTime, ref crGMTFormat);
                    // Next cancellation number: if the current maximum is 41 this yields 42, and
                    // with no 'C' row ISNULL yields 1.
                    crSql = "SELECT ISNULL(MAX(TRN_SNO)+1,1) TRN_SNO FROM FO_TRN_TYPE WHERE COMPANY_ID='" + fnSqlText(crCompanyID) + "' AND TRN_TY_ID='C'";
                    crSqlComm.CommandText = crSql;
                    String sNewTrnSno = crSqlComm.ExecuteScalar().ToString();
                    if (sNewTrnSno != "" && sNewTrnSno != String.Empty)
                    {
                        criNewTrnNo = Convert.ToInt64(sNewTrnSno);
                    }
                    // A_DT must not be NULL before the history check, because NULL never equals
                    // NULL in the join below. Without this step the snapshot would be inserted
                    // again on every call.
                    SQL = " UPDATE FO_RESERVE SET A_DT = UPDATE_DT WHERE COMPANY_ID = '" + fnSqlText(crCompanyID) + "' AND RESERVE_NO = " + crResNo + " AND A_DT IS NULL";
                    crSqlComm.CommandText = SQL;
                    crSqlComm.ExecuteNonQuery();

                    SQL = "";
                    
                     SQL = " SELECT COUNT(*) AS COUNT FROM FO_RESERVE A  INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT  AND A.RESERVE_NO = " + crResNo + " WHERE A.COMPANY_ID = '" + fnSqlText(crCompanyID) + "'";
                    crSqlComm.CommandText = SQL;
                    #region Start Added for Checking Booking History
                    cnt = Convert.ToInt16(crSqlComm.ExecuteScalar());
                    // A zero count means FO_RESERVE1 has no copy with the current A_DT, so the row
                    // as it stands before cancellation is copied there. An existing copy is not
                    // duplicated.
                    if (cnt == 0)
                    {
                        SQL = "INSERT INTO FO_RESERVE1 SELECT * FROM FO_RESERVE WHERE COMPANY_ID = '" + fnSqlText(crCompanyID) + "' AND RESERVE_NO = " + crResNo + "";
                        crSqlComm.CommandText = SQL;
                        crSqlComm.ExecuteNonQuery();
                    }
                    #endregion End Added for Checking Booking History

                    // Two releases run on the same command, with codes "1" and "7". A false result
                    // throws, and since neither message matches a case in the catch, the caller
                    // sees "Reservation Error".
                    ibool = fnRoomPosDelete(crCompanyID, "A", crResNo.ToString(), "1", "C", crSqlComm);
                    if (ibool == false)
                        throw new Exception("fnRoomPosDelete");
                    ibool = fnRoomPosDelete(crCompanyID, "A", crResNo.ToString(), "7", "C", crSqlComm);
                    if (ibool == false)
                        throw new Exception("RoomShift Block:- fnRoomPosDelete");

                    // ISNULL maps a missing block number to -1, so the block-position delete only
                    // runs for reservations that carry RM_BLK_NO.
                    SQL = "SELECT ISNULL(RM_BLK_NO,-1) FROM FO_RESERVE WHERE COMPANY_ID = '" + fnSqlText(crCompanyID) + "'  And RESERVE_NO = " + crResNo + "";
                    crSqlComm.CommandText = SQL;
                    int iBlockNO = Convert.ToInt32(crSqlComm.ExecuteScalar());
                    if (iBlockNO != -1)
                    {
                        SQL = "DELETE FROM Fo_Rm_Blk_Pos WHERE COMPANY_ID = '" + fnSqlText(crCompanyID) + "'  And RES_NO = " + crResNo + "";
                        crSqlComm.CommandText = SQL;
                        crSqlComm.ExecuteNonQuery();
                    }

                    // Deleting the FO_ROOM_POS rows for CONNECT_IND 1, 4 or 5 is best effort. Any
                    // error here is swallowed and the cancellation goes on.
                    try
                    {

                        int iConInd = 0;
                        crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID='" + fnSqlText(crCompanyID) + "'";
                        crSqlComm.CommandText = crSql;
                        iConInd = Convert.ToInt16(crSqlComm.ExecuteScalar());

                        switch (iConInd)
                        {
                            case 4:
                            case 1:
                            case 5:
                                SQL = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = '" + fnSqlText(crCompanyID) + "' AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " + crResNo + "";
                                crSql = SQL;
                                crSqlComm.CommandText = crSql;
                                crSqlComm.ExecuteNonQuery();
                                break;
                        }

                    }
                    catch (Exception exp) { }
                    // Releasing the travel-agent block (code "6") is also best effort. Its result
                    // in ibool is not checked, and exceptions are swallowed.
                    try
                    {
                        // For deleting the Travel Agent Block
                        ibool = objcdata.fnRoomPosDeleteForTrvAgent(crCompanyID, "A", crResNo.ToString(), "6", "C", crSqlComm);
                    }
                    catch (Exception exp) { }
                    #region "Start Advance Amount Refunding"
                    // Unlike the two blocks above, this one rethrows, so a failure while reading
                    // the deposit or posting the advance amount aborts the row through the outer
                    // catch.
                    try
                    {
                        SQL = "SELECT GUEST1_NM,ISNULL(DEPOSIT_AMT,0) AS DEPOSIT_AMT FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(crCompanyID) + "' AND RESERVE_NO=" + crResNo + "";
                        crSqlComm.CommandText = SQL;
                        DataTable dtadvdetails = new DataTable();
                        SqlDataReader rdradvdetails = crSqlComm.ExecuteReader();
                        dtadvdetails.Load(rdradvdetails);
                        // Rows[0] assumes the reservation still exists on this connection. An
                        // empty result throws and is rethrown.
                        string crGuestname = dtadvdetails.Rows[0]["GUEST1_NM"].ToString().Trim();
                        decimal crGussetadvanceamount = Convert.ToDecimal(dtadvdetails.Rows[0]["DEPOSIT_AMT"].ToString().Trim());
                        int advamtind = 0;
                        crSqlComm.CommandText = "SELECT ISNULL(ADV_AMT_IND,0) AS ADV_AMT_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(crCompanyID) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(crGdsCode) + "' AND A_IND=1";

                        advamtind = Convert.ToInt16(crSqlComm.ExecuteScalar());
                        // The deposit is posted only when the YYINTM0105 row for this hotel and
                        // crGdsCode has ADV_AMT_IND 1 and the deposit is above zero. A missing row
                        // yields 0, and no posting is made.
                        if (advamtind == 1 && crGussetadvanceamount > 0)
                        {
                            // Evaluates the cGmtUpdDt expression on the server. Splitting the
                            // result at the first space keeps only its date part for
                            // fnSaveAdvanceAmount.
                            crSqlComm.CommandText = "SELECT " + cGmtUpdDt;
                            string[] crttsy = Convert.ToString(crSqlComm.ExecuteScalar()).Split(' ');
                            // The amount is passed as text with two decimals, so a deposit of
                            // 1500.5 is sent as "1500.50".
                            objcdata.fnSaveAdvanceAmount(crCompanyID, crSqlComm, crConString, crGuestname, crttsy[0].ToString(), crResNo.ToString(), crGussetadvanceamount.ToString("0.00"), crCurrency, crUser,true);
                        }
                    }
                    catch (Exception exp) { throw; }
                    #endregion
                    // In SQL the right-hand sides read the values from before the update, so
                    // A2_Ind keeps the previous status while Reserve_Status becomes 9. The status
                    // guard makes this a no-op if the row has left statuses 1–3 in the meantime.
                    SQL = " Update Fo_Reserve Set A2_Ind = Reserve_Status," +
                          "Canc_No = " + criNewTrnNo + ", Canc_Reason = '" + fnSqlText(crWebSourceCode) + "', Canc_Req_By = '" + fnSqlText(crUser) + "'," +
                          " Canc_Dt =" + cGmtUpdDt + ", Canc_By = '" + fnSqlText(crUser.Trim()) + "', Update_Dt = " + cGmtUpdDt + "," +
                          " Update_By = '" + fnSqlText(crUser.Trim()) + "', A_Dt = " + cGmtUpdDt + ", Reserve_Status = 9,BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL,A3_1=NULL " +
                          "  Where  Company_ID = '" + fnSqlText(crCompanyID) + "'" +
                          "  And Reserve_No = " + crResNo + "" +
                          " AND RESERVE_STATUS IN (1,2,3)";

                    crSqlComm.CommandText = SQL;
                    crSqlComm.ExecuteNonQuery();
                    // Stores the number just used, so the next cancellation reads it back as the
                    // maximum and adds one.
                    SQL = " Update Fo_Trn_Type Set Trn_Sno = " + criNewTrnNo + " Where Company_ID = '" + fnSqlText(crCompanyID) + "'" +
                          "  And Trn_Ty_Id = 'C'";

                    crSqlComm.CommandText = SQL;
                    crSqlComm.ExecuteNonQuery();
                    // The reply is built only after the last row, so its TimeStamp and its second
                    // UniqueID come from the last row processed.
                    if (iCntR == drRow.Rows.Count - 1)
                    {
                        // On the still empty document ChildNodes[0] is null, and InsertBefore then
                        // appends the XML declaration as the first node.
                        crXmlDs.InsertBefore(crXmlDs.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), crXmlDs.ChildNodes[0]);
                        XmlElement crRootElement;
                        crRootElement = crXmlDs.CreateElement("OTA_CancelRS");
                        crRootElement.SetAttribute("Status", "Cancelled");
                        crRootElement.SetAttribute("EchoToken", crTknNo);
                        crRootElement.SetAttribute("TimeStamp", crTimeSpan);
                        crRootElement.SetAttribute("Version", "1.000");
                        crXmlDs.AppendChild(crRootElement);
                        XmlElement crElement1;
                        crSuccessElement = crXmlDs.CreateElement("Success");
                        crRootElement.AppendChild(crSuccessElement);
                        // The reply echoes criHResId as one UniqueID and the last row's crCrsNo as
                        // the other, each with the fixed Type value set here.
                        crElement1 = crXmlDs.CreateElement("UniqueID");
                        crElement1.SetAttribute("Type", "14");
                        crElement1.SetAttribute("ID", criHResId);
                        crRootElement.AppendChild(crElement1);
                        crElement1 = crXmlDs.CreateElement("UniqueID");
                        crElement1.SetAttribute("Type", "10");
                        crElement1.SetAttribute("ID", crCrsNo.ToString());
                        crRootElement.AppendChild(crElement1);
                        crResult = crXmlDs.InnerXml.ToString();
                    }
                    // Ends this row's connection on the success path. The next row opens a fresh
                    // one at the top of the loop.
                    objDb.wsCloseConnection(true, false);
                }
                else
                {
                    crResult = "Reservation Already Cancelled";
                    crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                    crResult = crXmlDs.InnerXml.ToString();
                    return false;
                }
                }
                }
                else
                {
                    // No active row matched, so a second lookup for status 9 separates an already
                    // cancelled booking from an unknown id.
                    crSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND O_NM='" + fnSqlText(criHResId.Trim()) + "' AND RESERVE_STATUS =9";
                    objDb.wsOpenConnection(crConString);
                    drRow = objDb.wsGetRows(crSql);
                    objDb.wsCloseConnection();
                    if (drRow.Rows.Count > 0)
                        crResult = "Reservation Already Cancelled";
                    else
                        crResult = "Reservation does not exist";
                    // This path never assigns crTimeSpan, so the error reply carries whatever
                    // value the field already holds.
                    crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                    crResult = crXmlDs.InnerXml.ToString();
                    return false;
                }

                // Reached only after every matched row went through the full sequence without an
                // exception.
                return true;
            }
            catch (Exception e)
            {
                // The connection is closed only if a row's connection is still open, with the
                // flags reversed from the success path.
                if (objDb.wsCon.State == ConnectionState.Open) objDb.wsCloseConnection(false, true);
                // e.ToString() includes inner exceptions and the stack trace, so a message raised
                // deep inside a helper can still match. The first matching case wins, and the
                // later cases compare in upper case to ignore letter case.
                if (e.ToString().Contains("Block Rooms not available"))
                    crResult = "Block Rooms not available in Travel Agent Block";
                else if (e.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available";
                else if (e.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (e.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if(e.ToString().Contains("The request was aborted: The operation has timed out"))               
                    crResult = "The operation has timed out";               
                else if(e.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    crResult= "PMS PROPERTY CONNECTION FAILED";               
                else if(e.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))                
                    crResult= "TIMEOUT EXPIRED";
                 else if(e.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult= "DEADLOCKED ON LOCK RESOURCES";
                else if(e.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))                
                    crResult= "THE UNDERLYING CONNECTION WAS CLOSED";
   
                else
                    crResult = "Reservation Error";
                // The short message is replaced by the full error document, which is what the
                // caller reads from crResult.
                crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                crResult = crXmlDs.InnerXml.ToString();
                // A failure while logging is swallowed, so the error reply and the false result
                // still reach the caller.
                try
                {
                    CommonFunction.ClsDataBaseLog objDbLog = new CommonFunction.ClsDataBaseLog();
                    objDbLog.fnCreateLogtoDB(e.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception exp)
                {
                }

                return false;
            }
        }

        /// <summary>
        /// Cancels one room line (O_NM_LINE = ResId) of the channel booking criHResId, on the
        /// caller's command and transaction, with the steps of crCancelBooking.
        /// </summary>
        public bool crCancelBooking_MultiRow(string crTknNo, string ResId, SqlCommand sCmd)
        {
            // Opening and closing the connection are left to the caller, who owns sCmd and its
            // transaction. This method only sets CommandText and parameters on it.
            string crErrMessage = "OTA_CancelRS";
            clsException objException = new clsException();
            XmlDocument crXmlDs = new XmlDocument();
            CommonFunction.GreenwichMeanTime objTz = new CommonFunction.GreenwichMeanTime();
            // One clsCommonData instance serves every row, because all calls share the caller's
            // command.
            clsCommonData objcdata = new clsCommonData();
            long criNewTrnNo = 0;
            try
            {
                string ShortDateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (ShortDateFormat.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (ShortDateFormat.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;

                // Same early rejection as crCancelBooking: nothing is executed on sCmd.
                if (criHResId.Trim() == "")
                {
                    crTimeSpan = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                    crResult = "Unique Id should not be empty";
                    crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                    crResult = crXmlDs.InnerXml.ToString();
                    return false;
                }

                // Parameters are cleared before each group of statements and after it, so nothing
                // left over from the caller or a helper reaches a query, and sCmd goes back to the
                // caller without this method's parameters.
                sCmd.Parameters.Clear();
                sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                sCmd.Parameters.AddWithValue("@UniqueId", criHResId.Trim());
                // A null parameter value would leave @LineId unsupplied and make the query fail,
                // so a null ResId is sent as an empty string.
                sCmd.Parameters.AddWithValue("@LineId", ResId ?? "");
                // RM_BLK_NO is read here, before the room positions are released, and is used
                // later to decide on the block-position delete.
                sCmd.CommandText = "SELECT R_NO,RESERVE_NO,RESERVE_STATUS,CURRENCY_ID,ISNULL(RM_BLK_NO,-1) AS RM_BLK_NO FROM FO_RESERVE WHERE COMPANY_ID=@CompanyId AND O_NM=@UniqueId AND O_NM_LINE=@LineId AND RESERVE_STATUS IN(1,2,3)";
                DataTable dtResID = new DataTable();
                // The reader is fully loaded into a DataTable so that it is closed before sCmd
                // runs any other statement.
                dtResID.Load(sCmd.ExecuteReader());
                sCmd.Parameters.Clear();

                // With no matching line the loop does not run: the method returns true and leaves
                // crResult unchanged.
                for (int intRes = 0; intRes < dtResID.Rows.Count; intRes++)
                {
                    crCrsNo = Convert.ToInt32(dtResID.Rows[intRes]["R_NO"]);
                    long crResNo = Convert.ToInt64(dtResID.Rows[intRes]["RESERVE_NO"]);
                    crCurrency = dtResID.Rows[intRes]["CURRENCY_ID"].ToString().Trim();
                    int iBlockNO = Convert.ToInt32(dtResID.Rows[intRes]["RM_BLK_NO"]);

                    // Converts the global time to the reply's "date T time" form in the same way
                    // as crCancelBooking, and also needs a space in the value.
                    crTimeSpan = objcdata.fnGetGlobalTime(sCmd, crCompanyID);
                    string[] crTimeSts = crTimeSpan.Split(' ');
                    crTimeSpan = crTimeSts[0].Replace("/", "-") + "T" + crTimeSts[1];
                    string crGMTFormat = "";
                    string cLocalTime = objTz.fnGetGMTTime(crCompanyID, crConString, "1");
                    string cGmtUpdDt = objTz.fnGetGMT(GreenwichMeanTime.wGMT.gUpdateDt, cLocalTime, ref crGMTFormat);

                    sCmd.Parameters.Clear();
                    sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    sCmd.Parameters.AddWithValue("@ReserveNo", crResNo);
                    sCmd.CommandText = "SELECT ISNULL(MAX(TRN_SNO)+1,1) TRN_SNO FROM FO_TRN_TYPE WHERE COMPANY_ID=@CompanyId AND TRN_TY_ID='C'";
                    // ISNULL guarantees a value, so the counter is parsed directly. An empty 'C'
                    // counter gives 1.
                    criNewTrnNo = Convert.ToInt64(sCmd.ExecuteScalar());
                    // Same A_DT stamping and FO_RESERVE1 snapshot as in crCancelBooking, keyed by
                    // @ReserveNo, so the history copy is made once for each A_DT value.
                    sCmd.CommandText = "UPDATE FO_RESERVE SET A_DT = UPDATE_DT WHERE COMPANY_ID=@CompanyId AND RESERVE_NO=@ReserveNo AND A_DT IS NULL";
                    sCmd.ExecuteNonQuery();
                    sCmd.CommandText = "SELECT COUNT(*) AS COUNT FROM FO_RESERVE A INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT AND A.RESERVE_NO=@ReserveNo WHERE A.COMPANY_ID=@CompanyId";
                    cnt = Convert.ToInt16(sCmd.ExecuteScalar());
                    if (cnt == 0)
                    {
                        sCmd.CommandText = "INSERT INTO FO_RESERVE1 SELECT * FROM FO_RESERVE WHERE COMPANY_ID=@CompanyId AND RESERVE_NO=@ReserveNo";
                        sCmd.ExecuteNonQuery();
                    }
                    // fnRoomPosDelete gets the shared command, so the parameters are cleared
                    // before it runs.
                    sCmd.Parameters.Clear();

                    // A false result throws into the catch below, which reports "Reservation
                    // Error" and leaves ending the caller's transaction to the caller.
                    if (!fnRoomPosDelete(crCompanyID, "A", crResNo.ToString(), "1", "C", sCmd))
                        throw new Exception("fnRoomPosDelete");
                    if (!fnRoomPosDelete(crCompanyID, "A", crResNo.ToString(), "7", "C", sCmd))
                        throw new Exception("RoomShift Block:- fnRoomPosDelete");

                    // Parameters are added again because the helper calls may have changed the
                    // command's parameter list.
                    sCmd.Parameters.Clear();
                    sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    sCmd.Parameters.AddWithValue("@ReserveNo", crResNo);
                    // -1 is the ISNULL value from the first query and means the reservation has no
                    // block number.
                    if (iBlockNO != -1)
                    {
                        sCmd.CommandText = "DELETE FROM FO_RM_BLK_POS WHERE COMPANY_ID=@CompanyId AND RES_NO=@ReserveNo";
                        sCmd.ExecuteNonQuery();
                    }
                    // Best effort as in crCancelBooking: errors while clearing FO_ROOM_POS for
                    // CONNECT_IND 1, 4 or 5 are ignored.
                    try
                    {
                        sCmd.CommandText = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyId";
                        int iConInd = Convert.ToInt16(sCmd.ExecuteScalar());
                        if (iConInd == 4 || iConInd == 1 || iConInd == 5)
                        {
                            sCmd.CommandText = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO=@ReserveNo";
                            sCmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception exp) { }
                    sCmd.Parameters.Clear();
                    try
                    {
                        // The travel-agent block release ignores both its result and its
                        // exceptions.
                        objcdata.fnRoomPosDeleteForTrvAgent(crCompanyID, "A", crResNo.ToString(), "6", "C", sCmd);
                    }
                    catch (Exception exp) { }
                    #region "Start Advance Amount Refunding"
                    // Rethrows, so a deposit or advance-amount failure fails the whole call.
                    try
                    {
                        sCmd.Parameters.Clear();
                        sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID);
                        sCmd.Parameters.AddWithValue("@ReserveNo", crResNo);
                        // Null hotel or channel codes are sent as empty strings to keep the
                        // parameters supplied. No YYINTM0105 row then matches, and advamtind is 0.
                        sCmd.Parameters.AddWithValue("@HotelId", crHotelCode ?? "");
                        sCmd.Parameters.AddWithValue("@CmId", crGdsCode ?? "");
                        sCmd.CommandText = "SELECT GUEST1_NM,ISNULL(DEPOSIT_AMT,0) AS DEPOSIT_AMT FROM FO_RESERVE WHERE COMPANY_ID=@CompanyId AND RESERVE_NO=@ReserveNo";
                        DataTable dtadvdetails = new DataTable();
                        dtadvdetails.Load(sCmd.ExecuteReader());
                        string crGuestname = dtadvdetails.Rows[0]["GUEST1_NM"].ToString().Trim();
                        decimal crGussetadvanceamount = Convert.ToDecimal(dtadvdetails.Rows[0]["DEPOSIT_AMT"].ToString().Trim());
                        sCmd.CommandText = "SELECT ISNULL(ADV_AMT_IND,0) AS ADV_AMT_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyId AND INT_HOTEL_ID=@HotelId AND CM_ID=@CmId AND A_IND=1";
                        int advamtind = Convert.ToInt16(sCmd.ExecuteScalar());
                        // Cleared before fnSaveAdvanceAmount, which runs its own statements on the
                        // shared command.
                        sCmd.Parameters.Clear();
                        if (advamtind == 1 && crGussetadvanceamount > 0)
                        {
                            // cGmtUpdDt is SQL text here and in the UPDATE below, so it is
                            // concatenated rather than parameterised.
                            sCmd.CommandText = "SELECT " + cGmtUpdDt;
                            string[] crttsy = Convert.ToString(sCmd.ExecuteScalar()).Split(' ');
                            objcdata.fnSaveAdvanceAmount(crCompanyID, sCmd, crConString, crGuestname, crttsy[0].ToString(), crResNo.ToString(), crGussetadvanceamount.ToString("0.00"), crCurrency, crUser, true);
                        }
                    }
                    catch (Exception exp) { throw; }
                    #endregion
                    sCmd.Parameters.Clear();
                    sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID);
                    sCmd.Parameters.AddWithValue("@ReserveNo", crResNo);
                    sCmd.Parameters.AddWithValue("@CancNo", criNewTrnNo);
                    sCmd.Parameters.AddWithValue("@CancReason", crWebSourceCode ?? "");
                    sCmd.Parameters.AddWithValue("@CancUser", (crUser ?? "").Trim());
                    // As in crCancelBooking, A2_IND keeps the status from before the update, and
                    // the status guard skips rows that are no longer in statuses 1–3. The same
                    // @CancUser value fills the requesting user, the cancelling user and the
                    // updating user.
                    sCmd.CommandText = "UPDATE FO_RESERVE SET A2_IND = RESERVE_STATUS, CANC_NO=@CancNo, CANC_REASON=@CancReason, CANC_REQ_BY=@CancUser, CANC_DT=" + cGmtUpdDt + ", CANC_BY=@CancUser, UPDATE_DT=" + cGmtUpdDt + "," +
                                       " UPDATE_BY=@CancUser, A_DT=" + cGmtUpdDt + ", RESERVE_STATUS=9, BLOCK_ROOM_NO=NULL, BLOCK_SNO=NULL, A3_1=NULL WHERE COMPANY_ID=@CompanyId AND RESERVE_NO=@ReserveNo AND RESERVE_STATUS IN (1,2,3)";
                    sCmd.ExecuteNonQuery();
                    // Advances the 'C' counter to the number just used, inside the caller's
                    // transaction.
                    sCmd.CommandText = "UPDATE FO_TRN_TYPE SET TRN_SNO=@CancNo WHERE COMPANY_ID=@CompanyId AND TRN_TY_ID='C'";
                    sCmd.ExecuteNonQuery();
                    sCmd.Parameters.Clear();

                    // The reply reflects only the last cancelled line, and its TimeStamp and
                    // second UniqueID come from that row.
                    if (intRes == dtResID.Rows.Count - 1)
                    {
                        crXmlDs.InsertBefore(crXmlDs.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), crXmlDs.ChildNodes[0]);
                        XmlElement crRootElement = crXmlDs.CreateElement("OTA_CancelRS");
                        crRootElement.SetAttribute("Status", "Cancelled");
                        crRootElement.SetAttribute("EchoToken", crTknNo);
                        crRootElement.SetAttribute("TimeStamp", crTimeSpan);
                        crRootElement.SetAttribute("Version", "1.000");
                        crXmlDs.AppendChild(crRootElement);
                        crRootElement.AppendChild(crXmlDs.CreateElement("Success"));
                        XmlElement crElement1 = crXmlDs.CreateElement("UniqueID");
                        crElement1.SetAttribute("Type", "14");
                        crElement1.SetAttribute("ID", criHResId);
                        crRootElement.AppendChild(crElement1);
                        crElement1 = crXmlDs.CreateElement("UniqueID");
                        crElement1.SetAttribute("Type", "10");
                        crElement1.SetAttribute("ID", crCrsNo.ToString());
                        crRootElement.AppendChild(crElement1);
                        crResult = crXmlDs.InnerXml.ToString();
                    }
                }
                // Success here depends on the caller still committing the work done on sCmd.
                return true;
            }
            catch (Exception e)
            {
                // Clears the parameters so the caller can reuse sCmd, for example to end its
                // transaction.
                sCmd.Parameters.Clear();
                // Maps fewer error texts than crCancelBooking. First match wins, and any other
                // error becomes "Reservation Error".
                if (e.ToString().Contains("Block Rooms not available"))
                    crResult = "Block Rooms not available in Travel Agent Block";
                else if (e.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (e.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                    crResult = "TIMEOUT EXPIRED";
                else if (e.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                else
                    crResult = "Reservation Error";
                crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                crResult = crXmlDs.InnerXml.ToString();
                // Logging opens its own connection from crConString, and its failures are ignored.
                try
                {
                    CommonFunction.ClsDataBaseLog objDbLog = new CommonFunction.ClsDataBaseLog();
                    objDbLog.fnCreateLogtoDB(e.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception exp)
                {
                }
                // False leaves the rollback or commit decision with the caller, since this method
                // never touches the transaction.
                return false;
            }
        }

    }
}
