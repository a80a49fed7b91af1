/*
 * Cancels channel-manager bookings in the front-office database, with one cancellation per active
 * FO_RESERVE row whose O_NM equals the member criHResId. crCancelBooking opens its own connection
 * and command for each row, and rolls back and closes them when an error occurs. It fills crResult
 * with either an OTA_CancelRS success document or the error XML from clsException.crError.
 * crCancelBooking_MultiRow runs the same database steps on a command supplied by the caller and
 * never opens, closes or rolls back that command. For each row, both methods take the next
 * cancellation number, keep a history copy of the reservation, free room positions, set the status
 * to 9 and record guest charges and OTA commission. Both methods also read and overwrite shared
 * class members such as crSql, SQL, cnt, crCrsNo, crCurrency, crCompanyCode, crTimeSpan and
 * crResult.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

using System.Xml.Serialization;
using System.Xml;
using System.Xml.XPath;

using Newtonsoft.Json.Linq;

using System.Net.Mail;



using CommonFunction;
using ADODB;
using System.Data.Common;





using System.Net.Http;



namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Returns true when every matching row is cancelled. In that case crResult holds the
        /// success XML, which is built after the last row. Otherwise it returns false and crResult
        /// holds error XML. Rows processed before a failure in a later row stay cancelled, because
        /// each row uses its own command and the catch block only rolls back the command in use
        /// when the error occurs.
        /// </summary>
        public bool crCancelBooking(string crTknNo, string iHotelCode)
        {
            String functionName = "OTA_CancelRS";
            String resFlag = "";
            clsException exceptionHndl = new clsException();
            XmlDocument doc = new XmlDocument();
            XmlElement rootElement;
            CommonFunction.GreenwichMeanTime clsCommGMT = new CommonFunction.GreenwichMeanTime();

            clsCommonData objCommonData = new clsCommonData();


            clsGDSInterSTH gdsTransactions = new clsGDSInterSTH();
            gdsTransactions.crConString = crConString;

            long lnReservationID = 0;
            int roomshiftno = 0;
            SqlCommand SqlCmd = null;
            try
            {
                // Sets IsDBool from the first letter of the thread culture's short date pattern.
                // "M/d/yyyy" gives false and "dd/MM/yyyy" gives true. A pattern such as
                // "yyyy/MM/dd" matches neither letter, so IsDBool keeps its previous value.
                string strDateFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (strDateFormat.Substring(0, 1).ToString().ToUpper() == "M")
                    IsDBool = false;
                else if (strDateFormat.Substring(0, 1).ToString().ToUpper() == "D")
                    IsDBool = true;



                // A blank channel reservation id is rejected before any database work. The
                // timestamp built below is a local that hides the member crTimeSpan, so it comes
                // from the local clock as yyyy-MM-ddTHH:mm:ss.
                if (criHResId.Trim() == "")
                {
                    string crTimeSpan = DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00");
                    crResult = "Unique Id should not be empty";
                    string crPaxName = "";
                    crPaxName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                    doc = exceptionHndl.crError(functionName, crResult, crTknNo, crTimeSpan);
                    crResult = doc.InnerXml.ToString();
                    return false;
                }

                // Finds only rows in status 1, 2 or 3 for this company and channel id. Dates come
                // back in SQL style 111, which is yyyy/mm/dd, and a null RM_BLK_NO becomes -1 so
                // the later room-block delete can test for it. Single quotes in the id are doubled
                // before it is placed in the literal.
                crSql = "SELECT R_NO, RESERVE_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT,RESERVE_STATUS,CURRENCY_ID,GUEST_PARTY_ID, ISNULL(RM_BLK_NO,-1) AS RM_BLK_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID='" + crCompanyID.Trim() + "' AND O_NM='" + criHResId.Trim().Replace("'", "''") + "' AND RESERVE_STATUS IN(1,2,3)";
                objDb.wsOpenConnection(crConString);
                DataTable dtResID = objDb.wsGetRows(crSql);
                objDb.wsCloseConnection();
                
                long remarksNo = 0;
               

                // Created early so the catch block always has a non-null command to test. Each row
                // then replaces it with the command returned by wsOpenConnection.
                SqlCmd = new SqlCommand();
               
                // Several rows can share one channel id, and each one is cancelled in turn by the
                // loop below.
                if (dtResID.Rows.Count != 0)
                {
                    bool deleteSuccess = false;
                    for (int intRes = 0; intRes < dtResID.Rows.Count; intRes++)
                    {
                        bool moveToHistory = false;
                        crCrsNo = Convert.ToInt32(dtResID.Rows[intRes]["R_NO"]);
                        lnReservationID = Convert.ToInt32(dtResID.Rows[intRes]["RESERVE_NO"].ToString());                        
                        crArrival = Convert.ToDateTime(dtResID.Rows[intRes]["ARRIVAL_DT"]);
                        crDeparture = Convert.ToDateTime(dtResID.Rows[intRes]["DEPARTURE_DT"]);
                        resFlag = dtResID.Rows[intRes]["RESERVE_STATUS"].ToString().Trim();
                        crCurrency = dtResID.Rows[intRes]["CURRENCY_ID"].ToString().Trim();
                        crCompanyCode = dtResID.Rows[intRes]["GUEST_PARTY_ID"].ToString().Trim();                        
                        roomshiftno = Convert.ToInt32(dtResID.Rows[intRes]["RM_BLK_NO"].ToString().Trim());
                         // The else branch returns straight away, so rows handled earlier in the
                         // loop keep their cancellation.
                         if (resFlag == "1" || resFlag == "2" || resFlag == "3")
                        {
                            // The catch block rolls back SqlCmd.Transaction when it is set. That
                            // makes this command the unit of work for the row, and it is closed
                            // with wsCloseConnection(true, false) at the end of the row.
                            SqlCmd = objDb.wsOpenConnection(crConString, true);

                            
                            String updateDateTime = "", strDateTimeRef = "1", updateDateTimeGmt = "";
                            string updateGMTDateTime = clsCommGMT.fnGetGMTTime(crCompanyID, crConString, strDateTimeRef);
                            // updateDateTimeGmt is placed into the cancellation UPDATE without
                            // added quotes, so the text returned by fnGetGMT must already be a
                            // valid SQL value.
                            updateDateTimeGmt = clsCommGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.DATE, updateGMTDateTime, ref updateDateTime);
                            DateTime dDatetime = Convert.ToDateTime(objCommonData.fnGetGlobalTime(SqlCmd, crCompanyID));

                            // The database's global time, taken through the same command, becomes
                            // the TimeStamp attribute of the success response.
                            crTimeSpan = dDatetime.ToString("yyyy-MM-dd") + "T" + dDatetime.Hour.ToString("00") + ":" + dDatetime.Minute.ToString("00") + ":" + dDatetime.Second.ToString("00");

                            // The next cancellation number is MAX(TRN_SNO)+1, or 1 when the
                            // company has no 'C' row. For example, a stored 41 gives 42. UPDLOCK
                            // and HOLDLOCK keep the read row locked for the rest of the
                            // transaction, so two cancellations running at once cannot take the
                            // same number.
                            crSql = "SELECT ISNULL(MAX(TRN_SNO)+1,1) TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE COMPANY_ID='" + crCompanyID + "' AND TRN_TY_ID='C'";

                            SqlCmd.CommandText = crSql;
                            string trn_sno = SqlCmd.ExecuteScalar().ToString();

                            // ISNULL makes the scalar a number. If the text were ever empty,
                            // remarksNo would keep its previous value, which is 0 or the number
                            // from the row before.
                            if (trn_sno != "" && trn_sno != string.Empty)
                            {
                                remarksNo = Convert.ToInt64(trn_sno);
                            }

                            // A_DT must be non-null before the history check below, because an
                            // equality join on two NULL values never matches in SQL.
                            SQL = " UPDATE FO_RESERVE SET A_DT = UPDATE_DT WHERE COMPANY_ID = '" + crCompanyID + "' AND RESERVE_NO = " + lnReservationID + " AND A_DT IS NULL";
                            SqlCmd.CommandText = SQL;
                            SqlCmd.ExecuteNonQuery();

                            SQL = "";

                            // Counts history rows in FO_RESERVE1 that carry this reservation's
                            // current A_DT. A count of 0 means the current version has not been
                            // archived yet.
                            SQL = " SELECT COUNT(*) AS COUNT FROM FO_RESERVE A (NOLOCK) " +
                                     " INNER JOIN FO_RESERVE1 B (NOLOCK) ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT " +
                                     " AND A.RESERVE_NO = " + lnReservationID + " WHERE A.COMPANY_ID = '" + crCompanyID + "'";

                            SqlCmd.CommandText = SQL;
                            
                            cnt = Convert.ToInt16(SqlCmd.ExecuteScalar());

                            if (cnt == 0)
                            {
                                // SELECT * copies columns by position, so FO_RESERVE1 must have
                                // the same column order and types as FO_RESERVE.
                                SQL = "INSERT INTO FO_RESERVE1 SELECT * FROM FO_RESERVE WHERE COMPANY_ID = '" + crCompanyID + "' AND RESERVE_NO = " + lnReservationID;

                                SqlCmd.CommandText = SQL;
                                SqlCmd.ExecuteNonQuery();
                            }
                                     
                            
                            // Releases room positions in two calls, one with code "1" and one with
                            // "7". A false result from either call throws, and the catch block
                            // then rolls back everything done for this row.
                            deleteSuccess = fnRoomPosDelete(crCompanyID, "A", lnReservationID.ToString(), "1", "C", SqlCmd);
                            if (!deleteSuccess)
                            {
                                throw new Exception("fnRoomPosDelete");
                            }
                            deleteSuccess = fnRoomPosDelete(crCompanyID, "A", lnReservationID.ToString(), "7", "C", SqlCmd);
                            if (!deleteSuccess)
                            {
                                throw new Exception("RoomShift Block:- fnRoomPosDelete");
                            }                                                       
                        


                            if (roomshiftno != -1)
                            {
                                SQL = "DELETE FROM Fo_Rm_Blk_Pos WHERE COMPANY_ID = '" + crCompanyID + "'  And RES_NO = " + lnReservationID;

                                SqlCmd.CommandText = SQL;
                                SqlCmd.ExecuteNonQuery();
                            }


                            // When FO_CONTROL has no row for the company, ExecuteScalar returns
                            // null and Convert.ToInt16 gives 0, so nothing is deleted. Any error
                            // in this block is caught, and the cancellation continues.
                            try
                            {
                                int conctInd = 0;
                                crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "'";

                                SqlCmd.CommandText = crSql;
                                conctInd = Convert.ToInt16(SqlCmd.ExecuteScalar());
                                // When the indicator is 4 or 1, FO_ROOM_POS rows with STATUS_IND
                                // 'V' and TRN_IND 1 that reference this reservation as
                                // REG_BLOCK_NO are removed.
                                if (conctInd == 4 || conctInd == 1)
                                {
                                    crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = '" + crCompanyID + "' AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " + lnReservationID;
                                    SqlCmd.CommandText = crSql;
                                    SqlCmd.ExecuteNonQuery();
                                }
                            }
                            catch (Exception e)
                            {
                                ;
                            }

                            try
                            {
                                // Releases travel-agent positions with code "6". Neither the
                                // return value nor an exception stops the cancellation.
                                deleteSuccess = objCommonData.fnRoomPosDeleteForTrvAgent(crCompanyID, "A", lnReservationID.ToString(), "6", "C", SqlCmd);
                            }
                            catch (Exception e)
                            {
                                ;
                            }

                            // Marks the reservation cancelled. A2_Ind keeps the old status,
                            // Reserve_Status becomes 9, the cancellation number and GMT times are
                            // stored and the block fields are cleared. crWebSourceCode is treated
                            // as "" when null. The status filter means a row that is already
                            // cancelled is left unchanged.
                            SQL = " Update Fo_Reserve Set A2_Ind = Reserve_Status,Canc_No = " + remarksNo + "," +
                            " Canc_Reason = '" + (crWebSourceCode ?? "").Replace("'", "''") + "', Canc_Req_By = '" + crUser.Replace("'", "''") + "', Canc_Dt = " + updateDateTimeGmt + "," +
                            " Canc_By = '" + crUser.Trim().Replace("'", "''") + "', Update_Dt = " + updateDateTimeGmt + ", Update_By = '" + crUser.Trim().Replace("'", "''") + "'," +
                            " A_Dt = " + updateDateTimeGmt + ", Reserve_Status = 9,BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL,A3_1=NULL  Where  Company_ID = '" + crCompanyID + "'" +
                            "  And Reserve_No = " + lnReservationID + " AND RESERVE_STATUS IN (1,2,3)";

                            SqlCmd.CommandText = SQL;
                            SqlCmd.ExecuteNonQuery();

                            // Writes the number used back to every 'C' row for the company, so the
                            // next MAX+1 moves past it.
                            SQL = " Update Fo_Trn_Type Set Trn_Sno = " + remarksNo + " Where Company_ID = '" + crCompanyID + "'" +
                            "  And Trn_Ty_Id = 'C'";

                            SqlCmd.CommandText = SQL;
                            SqlCmd.ExecuteNonQuery();


                           String cancelChargeStatus = "";                           

                            // The commission is posted only when it is above zero. The
                            // cancellation charge is always posted, even at zero, with the flag
                            // set to true and crFairRefund passed. Bank charges and the two tariff
                            // taxes are posted only when positive, each with its own label. An
                            // exception, such as an unparseable amount, skips the remaining
                            // postings in this block but does not undo the cancellation.
                            try
                            {
                                cancelChargeStatus = "";
                                if(Convert.ToDecimal(crCommissionAmtV2)>0)
                                {
                                    cancelChargeStatus = objCommonData.fnSaveGuestCharge("NEW", crCompanyID, SqlCmd, crUser, lnReservationID.ToString(), crCurrency, Convert.ToDecimal(crCommissionAmtV2), Convert.ToDecimal(crCgstAmt), Convert.ToDecimal(crSgstAmt), false, clsCommGMT, iHotelCode, crGdsCode, crConString, false, "", 0);
                                }
                                cancelChargeStatus = objCommonData.fnSaveGuestCharge("NEW", crCompanyID, SqlCmd, crUser, lnReservationID.ToString(), crCurrency, Convert.ToDecimal(crCancelChargeAmt), Convert.ToDecimal(crCancelCharCgst), Convert.ToDecimal(crCancelCharSgst), false, clsCommGMT, iHotelCode, crGdsCode, crConString, true, "", Convert.ToDecimal(crFairRefund));

                                if (Convert.ToDecimal(crCancelBankChrges) > 0)
                                {
                                    cancelChargeStatus = objCommonData.fnSaveGuestCharge("NEW", crCompanyID, SqlCmd, crUser, lnReservationID.ToString(), crCurrency, Convert.ToDecimal(crCancelBankChrges), 0, 0, false, clsCommGMT, iHotelCode, crGdsCode, crConString, false, "BANKCHARGES", 0);
                                }
                                if (Convert.ToDecimal(crCancelTarfCgst) > 0)
                                {
                                    cancelChargeStatus = objCommonData.fnSaveGuestCharge("NEW", crCompanyID, SqlCmd, crUser, lnReservationID.ToString(), crCurrency, Convert.ToDecimal(crCancelTarfCgst), 0, 0, false, clsCommGMT, iHotelCode, crGdsCode, crConString, false, "TARRIFCGST", 0);
                                }
                                if (Convert.ToDecimal(crCancelTarfSgst) > 0)
                                {
                                    cancelChargeStatus = objCommonData.fnSaveGuestCharge("NEW", crCompanyID, SqlCmd, crUser, lnReservationID.ToString(), crCurrency, Convert.ToDecimal(crCancelTarfSgst), 0, 0, false, clsCommGMT, iHotelCode, crGdsCode, crConString, false, "TARRIFSGST", 0);
                                }
                            }
                            catch (Exception cancErr)
                            {
                            }

                            try
                            {
                                // Records the OTA commission with mode "C", linking the channel
                                // id, the R_NO and the reservation number. A failure here is
                                // caught and ignored.
                                objCommonData.fnCreateOTACommission("C", crOTACommission, crCompanyID, crGdsCode, criHResId.Trim(), crCrsNo.ToString(), lnReservationID.ToString(), SqlCmd, iHotelCode, crCompanyCode.Trim());
                            }
                            catch (Exception ex)
                            {
                            }


                            // The response is built only after the last row, so with several rows
                            // its Type 10 id is the last row's R_NO. Earlier branches return
                            // before doc is used, so doc is still empty here. InsertBefore with a
                            // null reference node, which is ChildNodes[0] of an empty document,
                            // appends the declaration.
                            if (intRes == dtResID.Rows.Count - 1)
                            {   
                                doc.InsertBefore(doc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), doc.ChildNodes[0]);
                                rootElement = doc.CreateElement("OTA_CancelRS");
                                rootElement.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                                rootElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                                rootElement.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                                rootElement.SetAttribute("EchoToken", crTknNo);
                                rootElement.SetAttribute("TimeStamp", crTimeSpan);
                                rootElement.SetAttribute("Version", "1.0");
                                rootElement.SetAttribute("Status", "Cancelled");
                                doc.AppendChild(rootElement);

                                XmlElement root = doc.CreateElement("Success");
                                rootElement.AppendChild(root);
                               
                                XmlElement uniqueID = doc.CreateElement("UniqueID");
                                // The UniqueID with Type 14 echoes the channel's reservation id,
                                // and the one with Type 10 carries the front-office R_NO.
                                uniqueID.SetAttribute("Type", "14");
                                uniqueID.SetAttribute("ID", criHResId);
                                rootElement.AppendChild(uniqueID);

                                uniqueID = doc.CreateElement("UniqueID");
                                uniqueID.SetAttribute("Type", "10");
                                uniqueID.SetAttribute("ID", crCrsNo.ToString());
                                rootElement.AppendChild(uniqueID);

                                crResult = doc.InnerXml.ToString();
                            }

                            // Closes this row's command before the next row opens a new one.
                            objDb.wsCloseConnection(true, false);
                        }
                        else
                        {
                            // Returns the error XML under the member crTimeSpan, which at this
                            // point holds the value set for an earlier row or by an earlier call.
                            crResult = "Reservation Already Cancelled";
                            string crPaxName = "";                            
                            doc = exceptionHndl.crError(functionName, crResult, crTknNo,  crTimeSpan);
                            crResult = doc.InnerXml.ToString();   
                            return false;
                        }
                    }
                }
                else
                {
                    // When no row is active, the first row with any status decides the message.
                    // Status 5 gives completed, 8 gives no-show and 9 gives cancelled, and any
                    // other status is reported as not found.
                    crSql = "SELECT ISNULL(RESERVE_STATUS,0) AS RESERVE_STATUS FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID='" + crCompanyID.Trim() + "' AND O_NM='" + criHResId.Trim().Replace("'", "''") + "' ";
                    objDb.wsOpenConnection(crConString);
                    DataTable dtResIDs = objDb.wsGetRows(crSql);
                    objDb.wsCloseConnection();

                    if (dtResIDs.Rows.Count > 0)
                    {
                        int resvStatus = 0;
                        resvStatus = Convert.ToInt16(dtResIDs.Rows[0]["RESERVE_STATUS"].ToString().Trim());
                        if (resvStatus == 5)
                            crResult = "Reservation already completed";
                        else if (resvStatus == 8)
                            crResult = "Reservation already noshow";
                        else if (resvStatus == 9)
                            crResult = "Reservation already cancelled";
                        else
                            crResult = "Reservation Not Found";

                    }
                    else
                    {
                        crResult = "Reservation Not Found";
                    }

                    
                    // This path does not set crTimeSpan, so the error carries whatever value the
                    // member already held.
                    doc = exceptionHndl.crError(functionName, crResult, crTknNo, crTimeSpan);
                    
                    crResult = doc.InnerXml.ToString();
                    
                    return false;
                }

                return true;
            }
            catch (Exception err)
            {
                // Rolls back and closes the command only while its connection is open. A failure
                // during rollback is ignored so that the close still runs.
                if (SqlCmd != null && SqlCmd.Connection != null && SqlCmd.Connection.State != ConnectionState.Closed)
                {
                    try
                    {
                        if (SqlCmd.Transaction != null)
                            SqlCmd.Transaction.Rollback();
                    }
                    catch (Exception)
                    {
                    }
                    SqlCmd.Connection.Close();
                }
                // Matches substrings of err.ToString(), which includes inner exceptions and the
                // stack trace. The first match wins, and the checks from the PMS text onward
                // ignore case through ToUpper. For example, a SqlException containing "Timeout
                // expired" maps to "TIMEOUT EXPIRED".
                if (err.ToString().Contains("Block Rooms not available"))
                    crResult = "Block Rooms not available in Travel Agent Block";
                else if (err.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available";
                else if (err.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (err.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if (err.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (err.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (err.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                    crResult = "TIMEOUT EXPIRED";
                else if (err.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (err.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else
                    crResult = "Reservation Error";


                string crPaxName = "";
                // The guest array is checked for null and length here, so the error path does not
                // throw while it builds the name.
                if (crResGuest != null && crResGuest.Length > 0)
                    crPaxName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                doc = exceptionHndl.crError(functionName, crResult, crTknNo, crTimeSpan);
                                
                crResult = doc.InnerXml.ToString();

                try
                {
                    // Logs only err.Message. An error during logging is ignored, so the method
                    // still returns false with the error XML.
                    ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                    objDbLog.fnCreateLogtoDB(err.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception objErr)
                {
                    ;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs the same per-row database steps as crCancelBooking, but on the caller's sCmd. It
        /// never opens, closes, commits or rolls back that command, so the caller controls the
        /// transaction. It returns true when nothing matches, builds no success XML and sets
        /// crResult only on error. The lookup uses the member criHResId.
        /// </summary>
        public bool crCancelBooking_MultiRow(string crTknNo, string ResId, SqlCommand sCmd, string iHotelCode)
        {
            String functionName = "OTA_CancelRS";
            String resFlag = "";
            clsException exceptionHndl = new clsException();
            XmlDocument doc = new XmlDocument();
            XmlElement rootElement;
            CommonFunction.GreenwichMeanTime clsCommGMT = new CommonFunction.GreenwichMeanTime();

            clsCommonData objCommonData = new clsCommonData();


            clsGDSInterSTH gdsTransactions = new clsGDSInterSTH();
            gdsTransactions.crConString = crConString;

            long lnReservationID = 0;
            int roomshiftno = 0;

            try
            {
                string strDateFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (strDateFormat.Substring(0, 1).ToString().ToUpper() == "M")
                    IsDBool = false;
                else if (strDateFormat.Substring(0, 1).ToString().ToUpper() == "D")
                    IsDBool = true;

                // As in crCancelBooking, the guest name is read from crResGuest[0] without a
                // guard. A null or empty array throws, and the catch block then reads it again.
                if (criHResId.Trim() == "")
                {
                    string crTimeSpan = DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00");
                    crResult = "Unique Id should not be empty";
                    string crPaxName = "";
                    crPaxName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();                    
                    doc = exceptionHndl.crError(functionName, crResult, crTknNo, crTimeSpan);
                    crResult = doc.InnerXml.ToString();
                    return false;
                }

                // The same active-row query, run on the caller's command. The results are copied
                // into a DataTable before sCmd is reused for the statements that follow.
                crSql = "SELECT R_NO, RESERVE_NO,CONVERT(VARCHAR,ARRIVAL_DT,111) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPARTURE_DT,111) AS DEPARTURE_DT,RESERVE_STATUS,CURRENCY_ID,GUEST_PARTY_ID, ISNULL(RM_BLK_NO,-1) AS RM_BLK_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID='" + crCompanyID.Trim() + "' AND O_NM='" + criHResId.Trim().Replace("'", "''") + "' AND RESERVE_STATUS IN(1,2,3)";
                sCmd.CommandText = crSql;
                DataTable dtResID = new DataTable();
                SqlDataReader dReader = sCmd.ExecuteReader();                              
                dtResID.Load(dReader);
                                                                                            
                long remarksNo = 0;
                if (dtResID.Rows.Count != 0)
                {
                    bool deleteSuccess = false;                    
                    for (int intRes = 0; intRes < dtResID.Rows.Count; intRes++)
                    {
                        bool moveToHistory = false;
                        crCrsNo = Convert.ToInt32(dtResID.Rows[intRes]["R_NO"]);
                        lnReservationID = Convert.ToInt32(dtResID.Rows[intRes]["RESERVE_NO"].ToString());                
                        resFlag = dtResID.Rows[intRes]["RESERVE_STATUS"].ToString().Trim();
                        crCurrency = dtResID.Rows[intRes]["CURRENCY_ID"].ToString().Trim();
                        crCompanyCode = dtResID.Rows[intRes]["GUEST_PARTY_ID"].ToString().Trim();
                        // Arrival and departure are not read in this method, so crArrival and
                        // crDeparture keep their earlier values.
                        roomshiftno = Convert.ToInt32(dtResID.Rows[intRes]["RM_BLK_NO"].ToString().Trim());

                        if (resFlag == "1" || resFlag == "2" || resFlag == "3")
                        {
                       
                            String updateDateTime = "", strDateTimeRef = "1", updateDateTimeGmt = "";
                            string updateGMTDateTime = clsCommGMT.fnGetGMTTime(crCompanyID, crConString, strDateTimeRef);
                            updateDateTimeGmt = clsCommGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.DATE, updateGMTDateTime, ref updateDateTime);
                            // Global time comes from the caller's command, so it is read within
                            // the caller's connection and any transaction on it.
                            DateTime dDatetime = Convert.ToDateTime(objCommonData.fnGetGlobalTime(sCmd, crCompanyID));
                            crTimeSpan = dDatetime.ToString("yyyy-MM-dd") + "T" + dDatetime.Hour.ToString("00") + ":" + dDatetime.Minute.ToString("00") + ":" + dDatetime.Second.ToString("00");
                            // The locking hints hold the counter row for as long as the caller's
                            // transaction lasts.
                            crSql = "SELECT ISNULL(MAX(TRN_SNO)+1,1) TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE COMPANY_ID='" + crCompanyID + "' AND TRN_TY_ID='C'";

                            sCmd.CommandText = crSql;
                            string trn_sno = sCmd.ExecuteScalar().ToString();

                            if (trn_sno != "" && trn_sno != string.Empty)
                            {
                                remarksNo = Convert.ToInt64(trn_sno);
                            }

                            // As above, A_DT is filled so the history join can match, and an
                            // unarchived version is copied into FO_RESERVE1.
                            SQL = " UPDATE FO_RESERVE SET A_DT = UPDATE_DT WHERE COMPANY_ID = '" + crCompanyID + "' AND RESERVE_NO = " + lnReservationID + " AND A_DT IS NULL";
                            sCmd.CommandText = SQL;
                            sCmd.ExecuteNonQuery();

                            SQL = "";

                            SQL = " SELECT COUNT(*) AS COUNT FROM FO_RESERVE A (NOLOCK) " +
                                     " INNER JOIN FO_RESERVE1 B (NOLOCK) ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT " +
                                     " AND A.RESERVE_NO = " + lnReservationID + " WHERE A.COMPANY_ID = '" + crCompanyID + "'";

                            sCmd.CommandText = SQL;                            
                            cnt = Convert.ToInt16(sCmd.ExecuteScalar());

                            if (cnt == 0)
                            {
                                SQL = "INSERT INTO FO_RESERVE1 SELECT * FROM FO_RESERVE WHERE COMPANY_ID = '" + crCompanyID + "' AND RESERVE_NO = " + lnReservationID;

                                sCmd.CommandText = SQL;
                                sCmd.ExecuteNonQuery();
                            }
                                     
                            // A false result from either room-position release throws into the
                            // catch block below. No rollback happens here; the caller is left to
                            // decide.
                            deleteSuccess = fnRoomPosDelete(crCompanyID, "A", lnReservationID.ToString(), "1", "C", sCmd);
                            if (!deleteSuccess)
                            {
                                throw new Exception("fnRoomPosDelete");
                            }
                            deleteSuccess = fnRoomPosDelete(crCompanyID, "A", lnReservationID.ToString(), "7", "C", sCmd);
                            if (!deleteSuccess)
                            {
                                throw new Exception("RoomShift Block:- fnRoomPosDelete");
                            }                                                       

                            // Room-block positions are removed only when RM_BLK_NO was not null.
                            if (roomshiftno != -1)
                            {
                                SQL = "DELETE FROM Fo_Rm_Blk_Pos WHERE COMPANY_ID = '" + crCompanyID + "'  And RES_NO = " + lnReservationID;

                                sCmd.CommandText = SQL;
                                sCmd.ExecuteNonQuery();
                            }


                            try
                            {
                                int conctInd = 0;
                                crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "'";

                                sCmd.CommandText = crSql;
                                conctInd = Convert.ToInt16(sCmd.ExecuteScalar());
                                // Same indicator check as crCancelBooking. Failures are ignored.
                                if (conctInd == 4 || conctInd == 1)
                                {
                                    crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = '" + crCompanyID + "' AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " + lnReservationID;
                                    sCmd.CommandText = crSql;
                                    sCmd.ExecuteNonQuery();
                                }
                            }
                            catch (Exception e)
                            {
                                ;
                            }

                            try
                            {
                                // As above, agent-block cleanup cannot stop the cancellation.
                                deleteSuccess = objCommonData.fnRoomPosDeleteForTrvAgent(crCompanyID, "A", lnReservationID.ToString(), "6", "C", sCmd);
                            }
                            catch (Exception e)
                            {
                                ;
                            }


                            try
                            {
                                // Unlike crCancelBooking, the OTA commission is written before the
                                // reservation's status changes to 9.
                                objCommonData.fnCreateOTACommission("C", crOTACommission, crCompanyID, crGdsCode, criHResId.Trim(), crCrsNo.ToString(), lnReservationID.ToString(), sCmd, iHotelCode, crCompanyCode.Trim());
                            }
                            catch (Exception ex)
                            {
                            }


                            // The same cancellation update and counter write-back as in
                            // crCancelBooking, limited to rows still in status 1 to 3.
                            SQL = " Update Fo_Reserve Set A2_Ind = Reserve_Status,Canc_No = " + remarksNo + "," +
                            " Canc_Reason = '" + (crWebSourceCode ?? "").Replace("'", "''") + "', Canc_Req_By = '" + crUser.Replace("'", "''") + "', Canc_Dt = " + updateDateTimeGmt + "," +
                            " Canc_By = '" + crUser.Trim().Replace("'", "''") + "', Update_Dt = " + updateDateTimeGmt + ", Update_By = '" + crUser.Trim().Replace("'", "''") + "'," +
                            " A_Dt = " + updateDateTimeGmt + ", Reserve_Status = 9,BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL,A3_1=NULL  Where  Company_ID = '" + crCompanyID + "'" +
                            "  And Reserve_No = " + lnReservationID + " AND RESERVE_STATUS IN (1,2,3)";

                            sCmd.CommandText = SQL;
                            sCmd.ExecuteNonQuery();

                            SQL = " Update Fo_Trn_Type Set Trn_Sno = " + remarksNo + " Where Company_ID = '" + crCompanyID + "'" +
                            "  And Trn_Ty_Id = 'C'";

                            sCmd.CommandText = SQL;
                            sCmd.ExecuteNonQuery();

                            
                            try
                            {
                                // The only guest charge in this path is a zero-amount posting,
                                // skipped when iHotelCode is "NONE". Failures are ignored.
                                if (iHotelCode != "NONE")
                                {
                                    string cancelChargeStatus = objCommonData.fnSaveGuestCharge("NEW", crCompanyID, sCmd, crUser, lnReservationID.ToString(), crCurrency, 0, 0, 0, false, clsCommGMT, iHotelCode, crGdsCode, crConString, false, "", 0);
                                }
                            }
                            catch (Exception cancErr)
                            {
                            }
                        }
                        else
                        {

                        }
                    }
                }
                else
                {
                    
                }
                
                // Also reached when no active rows exist, because both empty else branches fall
                // through to here.
                return true;
            }
            catch (Exception err)
            {
                // The same message mapping as crCancelBooking, but with no rollback or close; the
                // caller's command is left as it is.
                if (err.ToString().Contains("Block Rooms not available"))
                    crResult = "Block Rooms not available in Travel Agent Block";
                else if (err.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available";
                else if (err.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (err.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if (err.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (err.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (err.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                    crResult = "TIMEOUT EXPIRED";
                else if (err.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (err.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else
                    crResult = "Reservation Error";


                string crPaxName = "";
                // Here crResGuest[0] is read without a null or length check, so an empty array
                // throws out of this catch block instead of returning false.
                crPaxName = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                doc = exceptionHndl.crError(functionName, crResult, crTknNo, crTimeSpan);

                crResult = doc.InnerXml.ToString();

                try
                {
                    ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                    // Logs the original error message. A logging failure is swallowed before false
                    // is returned.
                    objDbLog.fnCreateLogtoDB(err.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception objErr)
                {
                    ;
                }
                return false;
            }

        }

    }
}
