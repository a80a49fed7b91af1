/*
 * Amends an existing channel-manager reservation inside a caller-supplied SQL transaction and
 * returns the new reservation number, or 0 on failure. It reads the stored booking by its external
 * id and keeps the old dates, times, block and room type in class fields. When the stay or room
 * type changed, it cancels the old room block, clears that block's positions and picks a new
 * block. It then checks availability if more rooms are requested and hands off to CREATECRRES to
 * write the reservation. Every path leaves an XML reply in crResult: either an
 * OTA_HotelResModifyNotifRS success document or an error built by clsException.crError.
 */
using CommonFunction;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Threading;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        /// <summary>
        /// The incoming amendment must already be loaded into the class fields, such as criHResId,
        /// crArrival, crDeparture, crRoomType, crRooms, ccArrTm and ccDeptTm, before this is
        /// called. cmdTran carries the open transaction and is reused for every query, with its
        /// parameters cleared each time. updtResr, roomStyCnt, totRoomStyCnt and DtTariffLog are
        /// passed unchanged to CREATECRRES. dVal is passed to it twice, once as dVal + 1 and once
        /// as is. A return of 0 always means failure, and crResult then holds the error XML.
        /// </summary>
        public long crAmendBooking(string crTknNo, SqlCommand cmdTran, bool updtResr,
                                   int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag,
                                   int dVal, DataTable DtTariffLog)
        {
            #region Amend respective reservation
            // This is the root element name used in every error reply, so failures use the same
            // message type as the success document.
            string m = "OTA_HotelResModifyNotifRS";
            clsException objException = new clsException();
            XmlDocument XmlDoc = new XmlDocument();
            XmlElement objRoot;
            string reassignBookingNo = "";
            // The requested new dates are captured here first, because crArrival and crDeparture
            // are overwritten further down with the dates stored on the booking. They are copied
            // back only when the stay actually changes.
            DateTime dtnewArrDt = crArrival;
            DateTime dtnewDeptDt = crDeparture;
            clsCommonData objclsCommonData = new clsCommonData();
            int wsBlockNo = 0;
            // time zone 
            string currTime = objclsCommonData.fnGetGlobalTime(cmdTran, crCompanyID);
            // The company's global time, not the server clock, supplies the TimeStamp for every
            // reply and the UPDATE_DT on the block cancellation.
            DateTime dtGstHWS = Convert.ToDateTime(currTime);
            // Hour, minute and second are zero-padded, so 09:05:03 is written as "T09:05:03".
            crTimeSpan = dtGstHWS.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");

            // Only the connection string is set on this object, and the method makes no other use
            // of it.
            clsGDSInterCHMGR objBooking = new clsGDSInterCHMGR();
            objBooking.crConString = crConString;

            long result = 0;
            try
            {
                int newBlockSno = 0;
                // IsDBool records whether the current culture's short date pattern starts with the
                // day. "M/d/yyyy" gives false and "dd/MM/yyyy" gives true. Any other first letter,
                // such as "y", leaves the field as it was.
                string dFmatMM = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (dFmatMM.Substring(0, 1).ToString().ToUpper() == "M")
                    IsDBool = false;
                else if (dFmatMM.Substring(0, 1).ToString().ToUpper() == "D")
                    IsDBool = true;

                long newBRsv = 0;
                long updatedBRsv = 0;

                int reSvStatus = 0;

                try
                {
                    // A blank external id stops the amendment before any database work. The
                    // connection is not closed on this path, and this error uses the local
                    // DateTime.Now rather than the company time.
                    if (criHResId.Trim() == "")
                    {
                        string currentTime = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");

                        crResult = "Unique Id should not be empty";
                        XmlDoc = objException.crError(m, crResult, crTknNo, currentTime);
                        crResult = XmlDoc.InnerXml.ToString();
                        return result = 0;
                    }
                }
                catch (Exception ex)
                { }

                // The booking is found by company and its external id in O_NM. If several rows
                // match, only the first row is used below.
                crSql = "SELECT ISNULL(RM_BLK_NO,0) AS RM_BLK_NO,* FROM FO_RESERVE WHERE COMPANY_ID=@CompanyId AND O_NM=@HResId ";
                DataTable dtBookingInfo = new DataTable();
                cmdTran.CommandText = crSql;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                cmdTran.Parameters.AddWithValue("@HResId", criHResId.Trim());
                SqlDataReader dr = cmdTran.ExecuteReader();
                dtBookingInfo.Load(dr);
                cmdTran.Parameters.Clear();
                if (dtBookingInfo.Rows.Count != 0)
                {
                    // Only statuses 1, 2 and 3 can be amended. Statuses 5, 8 and 9 get their own
                    // refusal messages, and any other value is reported as not found.
                    reSvStatus = Convert.ToInt32(dtBookingInfo.Rows[0]["RESERVE_STATUS"].ToString());
                    if (reSvStatus == 1 || reSvStatus == 2 || reSvStatus == 3)
                    {
                        // The same reservation number goes into newBRsv for the SQL that clears
                        // block columns and into wsPmrno for the room-position cleanup keyed by
                        // REG_BLOCK_NO.
                        newBRsv = Convert.ToInt32(dtBookingInfo.Rows[0]["RESERVE_NO"].ToString());
                        wsPmrno = newBRsv;
                        bool swap = false;
                        // setZeorX starts at 1, and only GETBLOCKNO can change it, through its ref
                        // parameter. If it comes back as 0, the booking is refused later as "Rooms
                        // Not Available".
                        int setZeorX = 1;
                        #region Allocate Block & Room
                        try
                        {
                            // These fields keep the booking's stored state so that the unchanged
                            // test below, and later code, can compare old against new. Until the
                            // new dates are copied back, crArrival and crDeparture hold the stored
                            // dates.
                            reassignBookingNo = dtBookingInfo.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim();
                            crArrival = Convert.ToDateTime(dtBookingInfo.Rows[0]["ARRIVAL_DT"]);
                            crDeparture = Convert.ToDateTime(dtBookingInfo.Rows[0]["DEPARTURE_DT"]);
                            OldBlockSno = dtBookingInfo.Rows[0]["BLOCK_SNO"].ToString().Trim();
                            OldArrTime = dtBookingInfo.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                            OldDeptTime = dtBookingInfo.Rows[0]["DEPARTURE_TM"].ToString().Trim();
                            OldGuestPartyName = dtBookingInfo.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                            OldNoOfRooms = Convert.ToInt32(dtBookingInfo.Rows[0]["RESERVE_ROOMS"].ToString());
                            OldRmTypeID = dtBookingInfo.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                            wsPmEno = Convert.ToInt32(dtBookingInfo.Rows[0]["R_NO"].ToString());
                            dtOldArrDt = Convert.ToDateTime(dtBookingInfo.Rows[0]["ARRIVAL_DT"]);
                            dtOldDeptDt = Convert.ToDateTime(dtBookingInfo.Rows[0]["DEPARTURE_DT"]);

                            #region Block & Room Changed

                            try
                            {
                                // If RM_BLK_NO cannot be parsed, the empty catch leaves wsBlockNo
                                // at 0. That 0 then becomes the reused block number in the
                                // unchanged case.
                                wsBlockNo = Convert.ToInt16(dtBookingInfo.Rows[0]["Rm_Blk_No"].ToString().Trim());
                            }
                            catch (Exception ex)
                            {
                            }
                            isRoomReAllocate = false;
                            // The booking keeps its current block only when both dates, both times
                            // and the room type all match the stored values. A change in any one
                            // of them, for example only the departure time, sends it through the
                            // block reallocation below.
                            if (dtnewArrDt == crArrival && dtnewDeptDt == crDeparture && OldArrTime == ccArrTm && OldDeptTime == ccDeptTm && OldRmTypeID == crRoomType.Trim())
                            {
                                newBlockSno = wsBlockNo;
                            }
                            else
                            {
                                string Narration = "";
                                // The new dates replace the stored ones, so the block search, the
                                // availability check and CREATECRRES all work on the amended stay.
                                crArrival = dtnewArrDt;
                                crDeparture = dtnewDeptDt;

                                #region Create Reservation
                                // The old block is only torn down when the booking actually had
                                // one. Without a stored BLOCK_SNO, the code goes straight to
                                // choosing a new block.
                                if (OldBlockSno != "")
                                {
                                    Narration = "Block Cancelled by " + crUser + " booking";
                                    // The old block is not deleted. It is kept with BLOCK_STATUS 9
                                    // and a narration naming the user, and the channel code is
                                    // stored in UPDATE_BY.
                                    crSql = @"UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@Narration,
                                            UPDATE_BY=@UpdateBy, UPDATE_DT=@UpdateDt
                                            WHERE COMPANY_ID=@CompanyId AND  BLOCK_SNO=@BlockSno";
                                    cmdTran.CommandText = crSql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@Narration", Narration);
                                    cmdTran.Parameters.AddWithValue("@UpdateBy", crGdsCode ?? "");
                                    cmdTran.Parameters.AddWithValue("@UpdateDt", currTime ?? "");
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                    cmdTran.Parameters.AddWithValue("@BlockSno", dtBookingInfo.Rows[0]["BLOCK_SNO"].ToString().Trim());
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();

                                    // This removes the room-position rows held under the old block
                                    // number. Only rows with TRN_IND 4 are removed.
                                    crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId AND REG_BLOCK_NO = @BlockSno AND TRN_IND = 4";
                                    cmdTran.CommandText = crSql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                    cmdTran.Parameters.AddWithValue("@BlockSno", OldBlockSno);
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();


                                    // This detaches the reservation from the cancelled block, so
                                    // its BLOCK_ROOM_NO and BLOCK_SNO stay NULL until CREATECRRES
                                    // assigns the new block.
                                    crSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE COMPANY_ID = @CompanyId AND RESERVE_NO=" + newBRsv + "";
                                    cmdTran.CommandText = crSql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();

                                    // This flag is set only when an old block was actually
                                    // cancelled. An unchanged booking, or one that had no block,
                                    // leaves it false.
                                    isRoomReAllocate = true;

                                    try
                                    {
                                        int crSRoomPos = 0;
                                        // CONNECT_IND decides whether reservation-level positions
                                        // are also cleared. Values 1, 4 and 5 delete them, and any
                                        // other value, including NULL read as 0, leaves them in
                                        // place.
                                        crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyId";
                                        cmdTran.CommandText = crSql;
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                        crSRoomPos = Convert.ToInt16(cmdTran.ExecuteScalar());
                                        cmdTran.Parameters.Clear();
                                        if (crSRoomPos == 4 || crSRoomPos == 1 || crSRoomPos == 5)
                                        {
                                            // Unlike the block cleanup above, these rows are keyed
                                            // by the reservation number in REG_BLOCK_NO, with
                                            // STATUS_IND 'V' and TRN_IND 1. Any error in this step
                                            // is swallowed, and the amendment goes on.
                                            crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " + wsPmrno.ToString();
                                            cmdTran.CommandText = crSql;
                                            cmdTran.Parameters.Clear();
                                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                            cmdTran.ExecuteNonQuery();
                                            cmdTran.Parameters.Clear();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                #region Travel agent block search
                                try
                                {

                                    // For travel-agent bookings, the block is looked up under the
                                    // agent whose name matches "STADM" or begins with "DRANOVIA".
                                    // Other bookings use block number 1 without a lookup.
                                    if (TrvAgentInd == 1)
                                    {
                                        string sTravelAgent = "STADM";
                                        crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID=@CompanyId AND (TRV_AGENT_NM LIKE '"
                                            + sTravelAgent + "' OR TRV_AGENT_NM LIKE 'DRANOVIA%') AND PARTY_TY_ID='C'";
                                        cmdTran.CommandText = crSql;
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                        crTrvAgentCode = Convert.ToString(cmdTran.ExecuteScalar());
                                        cmdTran.Parameters.Clear();
                                        // GETBLOCKNO looks for a block of the agent that covers
                                        // the new dates, room type and room count. It can also
                                        // reset setZeorX and BlockType through its ref parameters,
                                        // and both are read later.
                                        newBlockSno = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(),
                                                                "", crRoomType.Trim(), crRooms, ref setZeorX, cmdTran, swap, ref BlockType, newBRsv.ToString());
                                        // A block number of 0 means no agent block fits. The
                                        // connection is closed with the same arguments used on
                                        // every failure path, the refusal is logged, and 0 is
                                        // returned.
                                        if (newBlockSno == 0)
                                        {
                                            crResult = "Travel Agent Block Not Available";

                                            objDb.wsCloseConnection(false, true);
                                            XmlDoc = objException.crError(m, crResult, crTknNo, crTimeSpan);
                                            crResult = XmlDoc.InnerXml.ToString();
                                            try
                                            {
                                                ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                                                objDbLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "");
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            return result = 0;
                                        }
                                    }
                                    else
                                        newBlockSno = 1;
                                }
                                catch (Exception ex)
                                {
                                    // Rethrowing sends the failure to the catch below, which
                                    // closes the connection before the outer handler builds the
                                    // error reply.
                                    throw;
                                }
                                #endregion


                                #endregion
                            }

                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // This is the only place in the outer try where the connection is
                            // closed before rethrowing. The outer catch maps the message but does
                            // not close the connection itself.
                            objDb.wsCloseConnection(false, true);
                            throw;
                        }
                        #endregion

                        #region Check request rooms with response
                        // When no currency came with the request, the company's base currency is
                        // used. That value is set before CREATECRRES runs.
                        if (crCurrency == null)
                        {
                            crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyId";
                            cmdTran.CommandText = crSql;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                            crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                            cmdTran.Parameters.Clear();
                        }
                        // posSetZero is always 1 when it reaches GETPOSITION, because nothing
                        // between here and the call changes it.
                        int posSetZero = 1;

                        // setZeorX is still 1 unless GETBLOCKNO cleared it. For a non-agent
                        // booking, or one whose stay did not change, GETBLOCKNO is never called,
                        // so this branch is always taken.
                        if (setZeorX != 0)
                        {
                            try
                            {
                                // Availability is checked only when the room count goes up. For
                                // example, going from 2 to 3 rooms is checked, while staying at 2
                                // or dropping to 1 skips the check.
                                if (crRooms > OldNoOfRooms)
                                {
                                    // The condition reduces to TrvAgentInd != 1 || BlockType == 3
                                    // || BlockType == 4. Agent bookings with any other block type
                                    // skip this check, so that case relies on the block found
                                    // earlier.
                                    if (TrvAgentInd != 1 || (TrvAgentInd == 1 && BlockType == 3) || (TrvAgentInd == 1 && BlockType == 4))
                                    {
                                        if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", posSetZero, cmdTran))
                                        {
                                            objDb.wsCloseConnection(false, true);
                                            XmlDoc = objException.crError(m, "Rooms Not Available ", crTknNo, crTimeSpan);
                                            crResult = XmlDoc.InnerXml.ToString();
                                            return result = 0;
                                        }
                                    }
                                }

                                // CREATECRRES writes the amended reservation under newBlockSno and
                                // returns the number that is reported back. Any exception it
                                // throws lands in the catch below, which maps it to a message and
                                // returns 0.
                                result = CREATECRRES(crRMode, dVal + 1, cmdTran, newBlockSno, true, "", crTknNo,
                                                    updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog);
                                updatedBRsv = result;

                                #region Create Response

                                // On success the connection is closed with the arguments used only
                                // on this path, while every failure path uses (false, true). The
                                // reply is built after the database work is finished.
                                objDb.wsCloseConnection(true, false);
                                // XmlDoc is still the empty document created at the start, because
                                // crError replaces it only on failure paths. ChildNodes[0] is null
                                // here, so the declaration becomes the first node.
                                XmlDoc.InsertBefore(XmlDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), XmlDoc.ChildNodes[0]);
                                objRoot = XmlDoc.CreateElement("OTA_HotelResModifyNotifRS");
                                objRoot.SetAttribute("ResResponseType", "Committed");
                                objRoot.SetAttribute("EchoToken", crTknNo);
                                objRoot.SetAttribute("TimeStamp", crTimeSpan);
                                objRoot.SetAttribute("Target", "Production");
                                objRoot.SetAttribute("Version", "1.000");
                                XmlDoc.AppendChild(objRoot);
                                // details of reservation
                                XmlElement objSuccess = XmlDoc.CreateElement("Success");
                                objRoot.AppendChild(objSuccess);

                                XmlElement objHotelReservations = XmlDoc.CreateElement("HotelReservations");
                                objRoot.AppendChild(objHotelReservations);
                                XmlElement objHotelReservation = XmlDoc.CreateElement("HotelReservation");
                                objHotelReservations.AppendChild(objHotelReservation);

                                //Reservation Ids
                                XmlElement objResGlobalInfo = XmlDoc.CreateElement("ResGlobalInfo");
                                objHotelReservation.AppendChild(objResGlobalInfo);

                                XmlElement objHotelReservationIDs = XmlDoc.CreateElement("HotelReservationIDs");
                                objResGlobalInfo.AppendChild(objHotelReservationIDs);

                                XmlElement objHotelReservationID = XmlDoc.CreateElement("HotelReservationID");
                                // The first id echoes the channel's own reservation id. The next
                                // one carries the reservation number returned by CREATECRRES, and
                                // each has its own ResID_Type code.
                                objHotelReservationID.SetAttribute("ResID_Type", "8");
                                objHotelReservationID.SetAttribute("ResID_Value", criHResId);
                                objHotelReservationIDs.AppendChild(objHotelReservationID);

                                objHotelReservationID = XmlDoc.CreateElement("HotelReservationID");
                                objHotelReservationID.SetAttribute("ResID_Type", "3");
                                objHotelReservationID.SetAttribute("ResID_Value", result.ToString());
                                objHotelReservationIDs.AppendChild(objHotelReservationID);

                                // Only the "WIN" channel code gets a Total element. Its tariff
                                // comes from wsCTTa2 with two decimals, so 1234.5 is written as
                                // "1234.50".
                                if (crGdsCode == "WIN")
                                {
                                    XmlElement objTotal = XmlDoc.CreateElement("Total");
                                    objTotal.SetAttribute("Tariff", wsCTTa2.ToString("0.00"));
                                    objResGlobalInfo.AppendChild(objTotal);
                                }
                                #endregion

                                crResult = XmlDoc.InnerXml.ToString();
                            }
                            #region Catch / Rollback
                            catch (Exception ex)
                            {
                                // The connection is closed before the error reply is built. The
                                // checks below go through ex.ToString(), so text from inner
                                // exceptions and the stack trace can also match.
                                objDb.wsCloseConnection(false, true);
                                // The first match wins, so the order of these checks matters. The
                                // upper-cased checks ignore case, and the others must match
                                // exactly, for example "Rooms not available" does not match "ROOMS
                                // NOT AVAILABLE". A file-access error and any unrecognized error
                                // both become "Reservation Error".
                                if (ex.ToString().Contains("Block Rooms not available"))
                                    crResult = "Block Rooms not available in Travel Agent Block";
                                else if (ex.ToString().Contains("ROOMS NOT AVAILABLE"))
                                    crResult = "Rooms Not Available";
                                else if (ex.ToString().Contains("ERROR: PAX CAN NOT"))
                                    crResult = "Pax can not be zero";
                                else if (ex.ToString().Contains("Tariff is not available for the selected Rate Type"))
                                    crResult = "Tariff is not available for the selected Rate Type";
                                else if (ex.ToString().Contains("The request was aborted: The operation has timed out"))
                                    crResult = "The operation has timed out";
                                else if (ex.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                                    crResult = "PMS PROPERTY CONNECTION FAILED";
                                else if (ex.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                                    crResult = "TIMEOUT EXPIRED";
                                else if (ex.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                                else if (ex.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                                else if (ex.ToString().Contains("The process cannot access the file"))
                                    crResult = "Reservation Error";
                                else
                                    crResult = "Reservation Error";

                                XmlDoc = objException.crError(m, crResult, crTknNo, crTimeSpan);
                                crResult = XmlDoc.InnerXml.ToString();
                                try
                                {
                                    ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                                    // Here the raw exception message is logged, while the refusal
                                    // paths log the error XML that was built. A failure in logging
                                    // is swallowed, so it cannot replace the reply.
                                    objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                                }
                                catch (Exception ex1)
                                {
                                }
                                // The reservation number from CREATECRRES is discarded here, so an
                                // exception thrown while building the reply also yields 0.
                                result = 0;
                            }
                            #endregion
                        }
                        else
                        {
                            // This is reached only when GETBLOCKNO sets setZeorX to 0. The message
                            // is the same as the one GETPOSITION gives, so the reply does not tell
                            // the two causes apart.
                            crResult = "Rooms Not Available";
                            objDb.wsCloseConnection(false, true);
                            XmlDoc = objException.crError(m, crResult, crTknNo, crTimeSpan);
                            crResult = XmlDoc.InnerXml.ToString();
                            try
                            {
                                ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                                objDbLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "");
                            }
                            catch (Exception ex)
                            {
                            }
                            result = 0;
                        }
                        #endregion
                    }
                    else
                    {
                        // Statuses other than 1, 2 and 3 that have no message of their own are
                        // reported the same way as a missing booking.
                        if (reSvStatus == 5)
                            crResult = "Reservation already completed";
                        else if (reSvStatus == 8)
                            crResult = "Reservation already noshow";
                        else if (reSvStatus == 9)
                            crResult = "Reservation already cancelled";
                        else
                            crResult = "Reservation Not Found";
                        objDb.wsCloseConnection(false, true);
                        XmlDoc = objException.crError(m, crResult, crTknNo, crTimeSpan);
                        crResult = XmlDoc.InnerXml.ToString();
                        try
                        {
                            ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                            objDbLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "");
                        }
                        catch (Exception ex)
                        {
                        }
                        result = 0;
                    }
                }
                else
                {
                    // No FO_RESERVE row matches this company and external id.
                    crResult = "Reservation Not Found";
                    objDb.wsCloseConnection(false, true);
                    XmlDoc = objException.crError(m, crResult, crTknNo, crTimeSpan);
                    crResult = XmlDoc.InnerXml.ToString();
                    try
                    {
                        ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                        objDbLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "");
                    }
                    catch (Exception ex)
                    {
                    }
                    result = 0;
                }
            }
            catch (Exception ex)
            {
                // The same message mapping as the inner catch handles exceptions rethrown from
                // block allocation or raised before it. Unlike that catch, it does not close the
                // connection.
                if (ex.ToString().Contains("Block Rooms not available"))
                    crResult = "Block Rooms not available in Travel Agent Block";
                else if (ex.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available";
                else if (ex.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (ex.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if (ex.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (ex.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (ex.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                    crResult = "TIMEOUT EXPIRED";
                else if (ex.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (ex.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else if (ex.ToString().Contains("The process cannot access the file"))
                    crResult = "Reservation Error";
                else
                    crResult = "Reservation Error";
                // The error reply uses the company time captured at the start, so its TimeStamp
                // matches the one the success reply would have used.
                XmlDoc = objException.crError(m, crResult, crTknNo, crTimeSpan);
                crResult = XmlDoc.InnerXml.ToString();
                try
                {
                    ClsDataBaseLog objDbLog = new ClsDataBaseLog();
                    objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception ex1)
                {
                }
                result = 0;
            }
            // The result is 0 on every failure path and the CREATECRRES reservation number on
            // success. crResult holds the matching XML either way.
            return result;
            #endregion
        }
    }
}
