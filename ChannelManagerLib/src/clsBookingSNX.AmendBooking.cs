/*
 * Applies a channel's amendment to an existing reservation and answers with an
 * OTA_HotelResModifyNotifRS SOAP reply, running every query on the caller's SqlCommand cmdTran.
 * crAmendBooking finds the stored reservation by criHResId, accepts it only in status 1, 2 or 3,
 * and copies its old values into class fields. When the requested dates, times or room type differ
 * from the stored ones, it releases the old room block and its room positions, and for a travel
 * agent booking looks up an agent block through GETBLOCKNO. GETPOSITION then checks each night's
 * booked rooms against capacity plus overbooking, and CREATECRRES writes the amended reservation
 * whose number goes into the reply. Failures return 0, most of them with an error reply from
 * crError left in crResult; success returns the new reservation number with the SOAP reply in
 * crResult.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using CommonFunction;
using Newtonsoft.Json;
using System.Net.Http;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {
        /// <summary>
        /// amend bk
        /// </summary>
        public long crAmendBooking(string crTknNo, System.Data.SqlClient.SqlCommand cmdTran, bool updtResr = true, int roomStyCnt = 0, int totRoomStyCnt = 0, bool rmStyCntChkFlag = false, int dVal = 0, DataTable dtMulRtType = null)
        {

            // Passed as the request name to every crError call in this method, so all of its error
            // replies name the modify-notification response.
            string ourRqName = "OTA_HotelResModifyNotifRS";
            clsExceptionSNX objErrTo = new clsExceptionSNX();

            // Create the XmlDocument.
            XmlDocument xDoc = new XmlDocument();
            XmlElement xRoot;
            clsCommonData objCmm = null;
            string sGbTime = "";
            DateTime wDt = DateTime.Now;
            long nRsNo = 0;
            clsGDSInterSNX objGdsInter = new clsGDSInterSNX();
            objGdsInter.crConString = crConString;
            string pRemarks = "";
            // Hours, minutes and seconds are zero-padded, so 9:05:03 comes out as "T09:05:03".
            // This value is used as the timestamp of every reply.
            crTimeSpan = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
            // sOldDt and sOldDDt keep the requested arrival and departure before crArrival and
            // crDeparture are overwritten with the stored dates, so these two hold the new stay.
            DateTime sOldDt = crArrival;
            DateTime sOldDDt = crDeparture;
            // modDur receives the stored Rm_Blk_No below and stays 0 if that column is null or not
            // a number.
            int modDur = 0;
            objCmm = new clsCommonData();
            // The company's global time is fetched and parsed before the try, so a failure here
            // goes to the caller rather than becoming an error reply; the string is later written
            // as UPDATE_DT when an old block is cancelled.
            sGbTime = objCmm.fnGetGlobalTime(cmdTran, crCompanyID);
            wDt = Convert.ToDateTime(sGbTime);

            try
            {
                int blkNo = 0, overInd = 0;
                string crClosure = "";
                // The first letter of the culture's short date pattern sets IsDBool: a pattern
                // like M/d/yyyy gives false, dd/MM/yyyy gives true, and a pattern starting with y
                // leaves IsDBool unchanged.
                string crDtPattern = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (crDtPattern.Substring(0, 1).ToString().ToUpper() == "M")
                    IsDBool = false;
                else if (crDtPattern.Substring(0, 1).ToString().ToUpper() == "D")
                    IsDBool = true;
                long sRtNo = 0;

                try
                {
                    // A blank channel id stops the amendment before any database work and returns
                    // 0. A null id throws inside this try, is swallowed, and then throws again at
                    // the lookup below, ending in the outermost catch.
                    if (criHResId.Trim() == "")
                    {
                        crResult = "Unique Id should not be empty";
                        crResult = objErrTo.crError(ourRqName, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                        crResult = xDoc.InnerXml.ToString();
                        return 0;
                    }
                }
                catch (Exception excep)
                {

                }
                // The stored reservation is matched on company and O_NM against criHResId; only
                // the first returned row is read.
                crSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID=@COMPANY_ID AND O_NM=@O_NM ";
                cmdTran.CommandText = crSql;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                cmdTran.Parameters.AddWithValue("@O_NM", criHResId.Trim());
                SqlDataReader rsRead = cmdTran.ExecuteReader();
                // Parameters are cleared after each command because cmdTran is shared by every
                // query in this file.
                cmdTran.Parameters.Clear();
                DataTable dtReserve = new DataTable();
                dtReserve.Load(rsRead);
                if (dtReserve.Rows.Count != 0)
                {
                    short tmpSts = 0;
                    tmpSts = Convert.ToInt16(dtReserve.Rows[0]["RESERVE_STATUS"].ToString().Trim());
                    int allowAmend = 1;
                    // Statuses 1, 2 and 3 may be amended; 5, 8 and 9 get their own rejection text
                    // in the else branch, and any other value is reported as not found.
                    if (tmpSts == 1 || tmpSts == 2 || tmpSts == 3)
                    {
                        // START-103
                        if (crCurrency == null)
                        {
                            // A null crCurrency falls back to the company's base currency; an
                            // empty string is left as it is.
                            crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@COMPANY_ID";
                            cmdTran.CommandText = crSql;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                            crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                            cmdTran.Parameters.Clear();
                        }
                        // END-103
                        try
                        {
                            long RtNo = Convert.ToInt64(dtReserve.Rows[0]["RESERVE_NO"].ToString());
                            // wsPmrno keeps the stored reservation number; the V-position cleanup
                            // further down deletes by it.
                            wsPmrno = RtNo;
                            if (dtReserve.Rows[0]["R_NO"] != DBNull.Value)
                                wsPmEno = Convert.ToInt64(dtReserve.Rows[0]["R_NO"].ToString());
                            crClosure = dtReserve.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim();
                            // crArrival and crDeparture now hold the stored stay, so the test
                            // below can compare them with the requested dates in sOldDt and
                            // sOldDDt.
                            crArrival = Convert.ToDateTime(dtReserve.Rows[0]["ARRIVAL_DT"]);
                            crDeparture = Convert.ToDateTime(dtReserve.Rows[0]["DEPARTURE_DT"]);
                            OldBlockSno = dtReserve.Rows[0]["BLOCK_SNO"].ToString().Trim();
                            OldArrTime = dtReserve.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                            OldDeptTime = dtReserve.Rows[0]["DEPARTURE_TM"].ToString().Trim();
                            OldGuestPartyName = dtReserve.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                            // OldNoOfRooms is compared with crRooms when the availability check is
                            // chosen.
                            OldNoOfRooms = Convert.ToInt32(dtReserve.Rows[0]["RESERVE_ROOMS"].ToString());
                            OldRmTypeID = dtReserve.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                            if (dtReserve.Rows[0]["R_NO"] != DBNull.Value)
                                wsPmEno = Convert.ToInt32(dtReserve.Rows[0]["R_NO"].ToString());
                            dtOldArrDt = Convert.ToDateTime(dtReserve.Rows[0]["ARRIVAL_DT"]);
                            dtOldDeptDt = Convert.ToDateTime(dtReserve.Rows[0]["DEPARTURE_DT"]);
                            try
                            {
                                modDur = Convert.ToInt16(dtReserve.Rows[0]["Rm_Blk_No"].ToString().Trim());
                            }
                            catch (Exception ex)
                            {

                            }
                            // isRoomReAllocate becomes true only when an old block is released
                            // below.
                            isRoomReAllocate = false;
                            // An unchanged stay, times and room type keep the existing block: an
                            // agent booking (TrvAgentInd 1) uses modDur, any other booking uses 1.
                            // Any difference takes the else branch, which restores the requested
                            // dates and frees the old block.
                            if ((sOldDt == crArrival) && (sOldDDt == crDeparture) && (OldArrTime == ccArrTm) && (OldDeptTime == ccDeptTm) && (OldRmTypeID == crRoomType.Trim()))
                            { blkNo = (TrvAgentInd == 1) ? modDur : 1; }
                            else
                            {
                                string partyTyp = "";
                                // The requested dates go back into crArrival and crDeparture, so
                                // the agent block lookup and GETPOSITION work on the new stay.
                                crArrival = sOldDt;
                                crDeparture = sOldDDt;

                                //Delete
                                if (OldBlockSno != "")
                                {
                                    string canRem = "Block Cancelled by " + crUser + " booking";

                                    // Releasing the old block runs three steps in order: the
                                    // FO_ROOM_BLOCK row is set to status 9 with a narration naming
                                    // crUser, its FO_ROOM_POS rows with TRN_IND 4 are deleted, and
                                    // the reservation's BLOCK_ROOM_NO and BLOCK_SNO are cleared.
                                    crSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@NARRATION, UPDATE_BY=@UPDATE_BY, UPDATE_DT=@UPDATE_DT WHERE COMPANY_ID=@COMPANY_ID AND  BLOCK_SNO=" + dtReserve.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                    cmdTran.CommandText = crSql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@NARRATION", canRem);
                                    cmdTran.Parameters.AddWithValue("@UPDATE_BY", crGdsCode ?? "");
                                    cmdTran.Parameters.AddWithValue("@UPDATE_DT", sGbTime ?? "");
                                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                    crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @COMPANY_ID AND REG_BLOCK_NO = " + OldBlockSno + " AND TRN_IND = 4";
                                    cmdTran.CommandText = crSql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                    //START-56
                                    crSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE COMPANY_ID = @COMPANY_ID AND RESERVE_NO=" + RtNo;
                                    cmdTran.CommandText = crSql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                    //END-56
                                    // START-89
                                    isRoomReAllocate = true;
                                    try
                                    {
                                        // When FO_CONTROL's CONNECT_IND is 1 or 4, positions with
                                        // status V and TRN_IND 1 keyed by the reservation number
                                        // are deleted too; any error in this step is swallowed and
                                        // the amendment goes on.
                                        int iVconInd = 0;
                                        crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID=@COMPANY_ID";
                                        cmdTran.CommandText = crSql;
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                                        iVconInd = Convert.ToInt16(cmdTran.ExecuteScalar());
                                        cmdTran.Parameters.Clear();
                                        if (iVconInd == 4 || iVconInd == 1)
                                        {
                                            crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @COMPANY_ID AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " + wsPmrno;
                                            cmdTran.CommandText = crSql;
                                            cmdTran.Parameters.Clear();
                                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                                            cmdTran.ExecuteNonQuery();
                                            cmdTran.Parameters.Clear();
                                        }
                                    }
                                    catch (Exception iExCon)
                                    {

                                    }
                                    // END-89
                                }


                                //Reserve
                                try
                                {
                                    // Block Room
                                    if ((TrvAgentInd == 1)) // Travel agent block
                                    {
                                        // The agent is found by name, TRV_AGENT_NM equal to SNX
                                        // through the parameter or starting with SNX, with party
                                        // type C. ExecuteScalar takes the first match, and
                                        // Convert.ToString turns no match into an empty string, so
                                        // the Trim below does not throw.
                                        string tmpIdMtch = "SNX";
                                        crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID=@COMPANY_ID AND (TRV_AGENT_NM LIKE @TRV_AGENT_NM OR TRV_AGENT_NM LIKE 'SNX%') AND PARTY_TY_ID='C'";
                                        cmdTran.CommandText = crSql;
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                        cmdTran.Parameters.AddWithValue("@TRV_AGENT_NM", tmpIdMtch);
                                        crTrvAgentCode = Convert.ToString(cmdTran.ExecuteScalar());
                                        cmdTran.Parameters.Clear();
                                        // GETBLOCKNO may change allowAmend and BlockType through
                                        // ref, and both steer the checks after this block. An
                                        // exception anywhere in this lookup is swallowed and
                                        // leaves blkNo at 0, which later ends in an error reply.
                                        blkNo = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), crRooms
                                                    , ref allowAmend, cmdTran, false, ref BlockType, RtNo.ToString());
                                        // No agent block ends the amendment with an error reply
                                        // that is also written to the database log; a logging
                                        // failure is ignored.
                                        if (blkNo == 0)
                                        {
                                            crResult = "Travel Agent Block Not Available";
                                            objDb.wsCloseConnection(false, true);
                                            crResult = objErrTo.crError(ourRqName, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                                            try
                                            {
                                                ClsDataBaseLog ClntSyncLog = new ClsDataBaseLog();
                                                ClntSyncLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                                            }
                                            catch (Exception Mywebex) { }
                                            return 0;
                                        }
                                    }
                                    else
                                        blkNo = 1;
                                }
                                catch (Exception excp)
                                {
                                }
                            }
                        }
                        catch (Exception excp)
                        {
                            // Errors while reading the stored values or releasing the old block
                            // are rethrown to the outermost catch, which turns them into an error
                            // reply and returns 0.
                            throw;
                        }

                        string crTknNo1 = "";
                        try
                        {
                            // Create Reservation
                            if (crRooms > OldNoOfRooms)
                            {
                                // The availability check runs for non-agent bookings and for agent
                                // bookings whose BlockType is 3 or 4; other agent bookings go on
                                // without it. The same check is made whether the room count grows
                                // or not.
                                if (TrvAgentInd != 1 || (TrvAgentInd == 1 && (BlockType == 3 || BlockType == 4)))
                                {
                                    if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", overInd, cmdTran))
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        // A message GETPOSITION already set, such as the inactive
                                        // room type text or its own error reply, is kept; only an
                                        // empty crResult becomes "Rooms Not Available".
                                        if (crResult == null || crResult == "") crResult = "Rooms Not Available";
                                        crResult = objErrTo.crError(ourRqName, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                                        return 0;
                                    }
                                }
                            }
                            else
                            {
                                if (TrvAgentInd != 1 || (TrvAgentInd == 1 && (BlockType == 3 || BlockType == 4)))
                                {
                                    if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", overInd, cmdTran))
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        if (crResult == null || crResult == "") crResult = "Rooms Not Available";
                                        crResult = objErrTo.crError(ourRqName, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                                        return 0;
                                    }
                                }
                            }

                            // allowAmend starts at 1 and only the GETBLOCKNO call can change it; 0
                            // ends the amendment as "Rooms Not Available".
                            if (allowAmend != 0)
                            {
                                // blkNo is 1 when no agent is involved. When the stay and room
                                // type did not change, an agent booking keeps its stored block.
                                if ((blkNo != 0))
                                {
                                    try
                                    {
                                        // CREATECRRES gets dVal + 1 as well as dVal, the chosen
                                        // blkNo and the caller's flags; its return value is the
                                        // PMS number put into the reply and returned by this
                                        // method.
                                        sRtNo = CREATECRRES(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtMulRtType);
                                        nRsNo = sRtNo;

                                        // Return Confirm Response
                                        StringBuilder sbsoap = new StringBuilder();
                                        // The reply is a SOAP envelope with an HTNG header from
                                        // WinHMS to SynxisCrs; the credentials go through
                                        // SecurityElement.Escape so characters such as & or < in
                                        // them cannot break the markup.
                                        sbsoap.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                        sbsoap.Append(" <soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");
                                        sbsoap.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                                        sbsoap.Append(" <soap:Header>");
                                        sbsoap.Append(" <HTNGHeader xmlns=\"http://htng.org/1.1/Header/\">");
                                        sbsoap.Append(" <From><systemId>WinHMS</systemId><Credential>");
                                        sbsoap.Append(" <userName>" + System.Security.SecurityElement.Escape(crSoapUserId) + "</userName><password>" + System.Security.SecurityElement.Escape(crSoapPsw) + "</password>");
                                        // The header timeStamp is the local date as dd/MM/yyyy
                                        // written directly before crTimeSpan, with nothing between
                                        // them.
                                        sbsoap.Append(" </Credential></From><To><systemId>SynxisCrs</systemId></To><timeStamp>" + DateTime.Now.ToString("dd/MM/yyyy") + "" + crTimeSpan + "" + "</timeStamp>");
                                        sbsoap.Append(" <echoToken></echoToken><transactionId></transactionId><action>Response</action></HTNGHeader>");
                                        sbsoap.Append(" </soap:Header><soap:Body>");
                                        // The OTA body is built in xDoc, with its namespaces set
                                        // as attributes, EchoToken echoing crTknNo and Version 4.
                                        xRoot = xDoc.CreateElement("OTA_HotelResModifyNotifRS");
                                        xRoot.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                                        xRoot.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                                        xRoot.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                                        xRoot.SetAttribute("EchoToken", crTknNo);
                                        xRoot.SetAttribute("TimeStamp", crTimeSpan);
                                        xRoot.SetAttribute("Version", "4");
                                        xDoc.AppendChild(xRoot);

                                        XmlElement xSuccess = xDoc.CreateElement("Success");
                                        xRoot.AppendChild(xSuccess);
                                        XmlElement xHotelResModifies = xDoc.CreateElement("HotelResModifies");
                                        xRoot.AppendChild(xHotelResModifies);
                                        XmlElement xHotelResModify = xDoc.CreateElement("HotelResModify");
                                        xHotelResModifies.AppendChild(xHotelResModify);
                                        // UniqueID carries the channel's id as CrsConfirmNumber
                                        // and HotelReservationID the PMS number as
                                        // PmsConfirmNumber, both with type 14; xUniqueID is reused
                                        // to hold the ResGlobalInfo element.
                                        XmlElement xUniqueID = xDoc.CreateElement("UniqueID");
                                        xUniqueID.SetAttribute("Type", "14");
                                        xUniqueID.SetAttribute("ID", criHResId);
                                        xUniqueID.SetAttribute("ID_Context", "CrsConfirmNumber");
                                        xHotelResModify.AppendChild(xUniqueID);
                                        xUniqueID = xDoc.CreateElement("ResGlobalInfo");
                                        xHotelResModify.AppendChild(xUniqueID);
                                        XmlElement xReferral = xDoc.CreateElement("HotelReservationIDs");
                                        xUniqueID.AppendChild(xReferral);
                                        XmlElement xReferralDet = xDoc.CreateElement("HotelReservationID");
                                        xReferralDet.SetAttribute("ResID_Type", "14");
                                        xReferralDet.SetAttribute("ResID_Value", nRsNo.ToString());
                                        xReferralDet.SetAttribute("ResID_Source", "PMS");
                                        xReferralDet.SetAttribute("ResID_SourceContext", "PmsConfirmNumber");
                                        xReferral.AppendChild(xReferralDet);
                                        // xDoc has no XML declaration node, so its InnerXml can
                                        // sit inside the envelope whose declaration opens sbsoap.
                                        crResult = xDoc.InnerXml.ToString();
                                        sbsoap.Append(crResult);
                                        sbsoap.Append(" </soap:Body></soap:Envelope>");
                                        crResult = sbsoap.ToString();
                                    }
                                    catch (Exception ex)
                                    {

                                        // A failure while creating the reservation or building the
                                        // reply returns 0 with the exception message wrapped by
                                        // crError and logged to the database.
                                        objDb.wsCloseConnection(false, true);
                                        crResult = objErrTo.crError(ourRqName, ex.Message.ToString(), crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                                        try
                                        {
                                            ClsDataBaseLog ClntSyncLog = new ClsDataBaseLog();
                                            ClntSyncLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                                        }
                                        catch (Exception mywx) { }
                                        return 0;
                                    }
                                }
                                else
                                {
                                    // Reached when blkNo is 0, for example an unchanged agent
                                    // booking whose Rm_Blk_No is null or 0, or an agent lookup
                                    // that threw.
                                    crResult = "Room Block Not Available";
                                    objDb.wsCloseConnection(false, true);
                                    crResult = objErrTo.crError(ourRqName, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                                    try
                                    {
                                        ClsDataBaseLog ClntSyncLog = new ClsDataBaseLog();
                                        ClntSyncLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                                    }
                                    catch (Exception myx) { }
                                    return 0;
                                }
                            }
                            else
                            {
                                crResult = "Rooms Not Available";
                                objDb.wsCloseConnection(false, true);
                                crResult = objErrTo.crError(ourRqName, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                                try
                                {
                                    ClsDataBaseLog ClntSyncLog = new ClsDataBaseLog();
                                    ClntSyncLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                                }
                                catch (Exception exc1) { }
                                return 0;
                            }
                        }
                        catch (Exception myex)
                        {
                            // Other exceptions from the availability check or the reply code end
                            // here and return 0 with the message wrapped by crError and logged.
                            crResult = myex.Message.ToString();
                            crResult = objErrTo.crError(ourRqName, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                            try
                            {
                                ClsDataBaseLog ClntSyncLog = new ClsDataBaseLog();
                                ClntSyncLog.fnCreateLogtoDB(myex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                            }
                            catch (Exception crEx) { }
                            return 0;
                        }
                    }
                    else
                    {
                        // Each status outside 1 to 3 gets its own rejection text: 5 completed, 8
                        // no-show, 9 cancelled, anything else not found.
                        if (tmpSts == 5)
                            crResult = "Reservation already completed";
                        else if (tmpSts == 8)
                            crResult = "Reservation already noshow";
                        else if (tmpSts == 9)
                            crResult = "Reservation already cancelled";
                        else
                            crResult = "Reservation Not Found";

                        objDb.wsCloseConnection(false, true);
                        crResult = objErrTo.crError(ourRqName, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                        try
                        {
                            ClsDataBaseLog ClntSyncLog = new ClsDataBaseLog();
                            ClntSyncLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                        }
                        catch (Exception myex) { }
                        return 0;
                    }
                }
                else
                {
                    // No FO_RESERVE row exists for this company and channel id.
                    crResult = "Reservation Not Found";
                    objDb.wsCloseConnection(false, true);
                    crResult = objErrTo.crError(ourRqName, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                    try
                    {
                        ClsDataBaseLog ClntSyncLog = new ClsDataBaseLog();
                        ClntSyncLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception myex) { }
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Outermost catch: the reservation lookup, the rethrow above and any step outside
                // the inner handlers end here with 0 and a logged error reply.
                crResult = "";
                crResult = objErrTo.crError(ourRqName, ex.Message.ToString(), crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                try
                {
                    ClsDataBaseLog ClntSyncLog = new ClsDataBaseLog();
                    ClntSyncLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception myex) { }
                return 0;
            }
            // Only the success path reaches this line, since every other branch has already
            // returned 0.
            return nRsNo;
        }

        // To check position availability
        public bool GETPOSITION(DateTime ADT, DateTime DDT, string RTY, int RMS, string LocId, string Mode, int Indx, System.Data.SqlClient.SqlCommand cmdTran)
        {
            XmlDocument xDoc = new XmlDocument();
            DateTime lDate;
            int rNumbers, cTotal;
            TimeSpan noOfDays;
            try
            {
                // crStatus 7 returns true at once, without any query.
                if (crStatus == 7) // "CXL"
                    return true;
                cTotal = 0;
                // Nights are the whole days between the dates: arrival on day 10 and departure on
                // day 13 give 3 nights, so days 10, 11 and 12 are checked. Zero or a negative
                // count runs no night and returns true.
                noOfDays = DDT.Subtract(ADT);
                rNumbers = noOfDays.Days;
                bool crChkFlg = true, isAvail = true;

                // Only an active room type counts: A_IND must be null and C_IND null or not 1. No
                // row sets crResult to "ROOM TYPE IS NOT ACTIVE" and returns false, and
                // crAmendBooking keeps that message.
                crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS, B_IND,ROOM_TY_ID,ISNULL(OVER_BOOK_TYPE, 0) AS OVER_BOOK_TYPE,ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID AND A_IND IS NULL " +
                " AND (C_IND IS NULL OR C_IND <> 1)";

                DataTable dt = new DataTable();
                cmdTran.CommandText = crSql;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", RTY ?? "");
                System.Data.SqlClient.SqlDataReader rsRead = cmdTran.ExecuteReader();
                cmdTran.Parameters.Clear();
                dt.Load(rsRead);
                if (dt.Rows.Count == 0)
                {
                    crResult = "ROOM TYPE IS NOT ACTIVE";
                    return false;
                }
                // Each pass reads capacity and overbooking percentage from the first row of dt and
                // restarts the night scan at the arrival date.
                foreach (DataRow row in dt.Rows)
                {
                    crChkFlg = true;
                    int iOInd = Convert.ToInt16(dt.Rows[0]["OVER_BOOK_TYPE"]);
                    int iOBookTypNo = Convert.ToInt16(dt.Rows[0]["TOT_ROOMS"]);
                    decimal iOInBooPer = Convert.ToDecimal(dt.Rows[0]["OVER_BOOK_PER"]);
                    cTotal = Convert.ToInt16(dt.Rows[0]["TOT_ROOMS"]);


                    lDate = ADT;

                    int crLocPos = 0;
                    // N6_IND decides how reserved positions (status R) count: with "1" only those
                    // whose A_IND is 1, with any other value all of them. A missing FO_CONTROL row
                    // makes ExecuteScalar return null, and ToString then throws into the general
                    // catch, giving false.
                    crSql = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID = @COMPANY_ID";

                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                    string crLocPosName = cmdTran.ExecuteScalar().ToString();
                    cmdTran.Parameters.Clear();


                    crSql = "SELECT ISNULL(O1_IND,0) AS OverBkInd FROM YYINTM0105 WHERE COMPANY_ID=@COMPANY_ID";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                    int OverBkInd = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                    cmdTran.Parameters.Clear();
                    for (int i = 1; i <= rNumbers; i++)
                    {
                        int[] rmOccupied = new int[rNumbers];
                        isAvail = true;

                        // Each night gets its own query, with the same formatted date at both ends
                        // of BETWEEN, so only that night's FO_ROOM_POS rows for the room type are
                        // summed.
                        crSql = "SELECT ISNULL(SUM(ROOMS),0) FROM FO_ROOM_POS WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID AND STATUS_DT BETWEEN '";
                        crSql += wsInit.csDate.wFormatDate(lDate, wsInit.csDate.wDateFormat.wDmy) + "' AND '" + wsInit.csDate.wFormatDate(lDate, wsInit.csDate.wDateFormat.wDmy) + "' AND ";
                        if (crLocPosName == "1")
                            crSql += " (STATUS_IND IN ('A', 'M','B') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                        else
                            crSql += " STATUS_IND IN ('A', 'M','B','R') ";
                        crSql += " AND IN_OUT_IND IN (' ', 'I') ";
                        // crLocPos is set to 0 above, so rows with W_IND 1 are left out and rows
                        // with a null W_IND are counted.
                        if (crLocPos == 1)
                            crSql += " AND (W_IND IS NULL) ";
                        else
                            crSql += " AND (W_IND <> 1 OR W_IND IS NULL) ";
                        crSql += " GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT";
                        cmdTran.CommandText = crSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", RTY ?? "");
                        // When no rows match, the grouped query returns no row, ExecuteScalar
                        // gives null and Convert.ToInt16 turns it into 0 booked rooms.
                        int bkCount = Convert.ToInt16(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                        int bkCountOt = 0;
                        // Overbooking adds floor(TOT_ROOMS * OVER_BOOK_PER / 100) rooms: 20 rooms
                        // at 12.5% allow 2 more, so with 19 booked that night 3 are free and a
                        // request for 4 fails.
                        bkCountOt = Convert.ToInt16(Math.Floor(iOBookTypNo * iOInBooPer / 100));
                        int rmAvail = iOBookTypNo + bkCountOt - bkCount;
                        // The first night that cannot hold RMS rooms stops the night scan with
                        // isAvail false.
                        if (RMS > rmAvail)
                        {
                            isAvail = false;
                            break;
                        }

                        lDate = lDate.AddDays(1);
                    }
                }

                return isAvail;
            }
            catch (System.TimeoutException timeEx)
            {
                // A timeout sets an error reply built with notifRq, passing crTimeSpan as both the
                // third and fourth argument, and returns false without writing to the database
                // log.
                crResult = objErr.crError(notifRq, timeEx.Message.ToString(), crTimeSpan,
                crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                return false;
            }
            catch (System.Exception excep)
            {
                // Any other exception gets the same kind of error reply and is also written to the
                // database log; crAmendBooking then uses that reply text as the message for its
                // own crError call.
                crResult = objErr.crError(notifRq, excep.Message.ToString(), crTimeSpan,
                crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                try
                {
                    ClsDataBaseLog ClntSyncLog = new ClsDataBaseLog();
                    ClntSyncLog.fnCreateLogtoDB(excep.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception) { }
                return false;
            }
        }
    }
}
