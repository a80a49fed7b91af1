/*
 * Amends an existing hotel reservation from a channel request and leaves an
 * OTA_HotelResModifyNotifRS XML reply in crResult. crAmendBooking opens one database command and
 * finds the reservation by its external id. It refuses statuses other than 1 to 3, and when dates,
 * times or room type change it releases the old room block; for agent bookings it then calls
 * GETBLOCKNO to find a block that covers every night. It checks capacity for added rooms, writes
 * the booking through CREATECRRES, commits and builds the success reply; each error path it
 * handles closes the connection through the rollback call, logs, and puts an error reply in
 * crResult. GETBLOCKNO reads fields that crAmendBooking sets first (dtOldArrDt, dtOldDeptDt,
 * OldArrTime, OldDeptTime, OldRmTypeID, OldNoOfRooms), so it depends on being called after them.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using wsInit;
using CommonFunction;
using WinMail;

using Newtonsoft.Json;

namespace ChannelManagerLib
{
    public partial class clsBookingTC
    {
        #region "ResBoking"

        /// <summary>
        /// The Boolean result alone does not mean success: false comes back for an empty id, a
        /// missing reservation, a missing agent block or an exception reaching the outer catch, but
        /// true comes back after success and also after several error replies. Callers must read
        /// crResult. crTknNo is echoed as EchoToken; updtResr, roomStyCnt, totRoomStyCnt, dVal and
        /// DtTariffLog are only passed on to CREATECRRES, which also receives dVal + 1.
        /// </summary>
        public Boolean crAmendBooking(string crTknNo, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, DataTable DtTariffLog)
        {
            string wsMethodNm;
            // Every error document and the success reply root use this name.
            wsMethodNm = "OTA_HotelResModifyNotifRS";
            clsException CtRoomRates = new clsException();
            XmlDocument XdRes = new XmlDocument();
            XmlElement Xsuccess;
            string BlkRmNo = "";
            // The requested dates are saved here because the stored reservation's dates overwrite
            // crArrival and crDeparture later; the comparison that decides whether a new block is
            // needed uses both sets.
            DateTime dtArrDt = crArrival;
            DateTime dtDeptDt = crDeparture;
            int Rno = 0;
            clsCommonData CtCommonData = new clsCommonData();
            int flgResStatus = 0;
            clsGDSInterTC wsClsGDSInterTC = new clsGDSInterTC();
            wsClsGDSInterTC.crConString = crConString;

            long wsResNo = 0;
            SqlCommand wsCommand;
            String wsTimeSpan;
            DateTime wsDate;
            int v_ind, v_count;
            String v_cultureStr;
            long wsInvoiceDetNo;
            int affectedRows;

            try
            {
                // Every statement below runs on wsCommand. The error paths close it with
                // wsCloseConnection(false, true), which the comments in this file describe as a
                // rollback, so the writes made so far are undone together.
                wsCommand = objDb.wsOpenConnection(crConString, true);

                // The timestamp comes from the database for the company rather than the local
                // clock; it is used as UPDATE_DT when cancelling a block and, formatted, as the
                // reply TimeStamp.
                wsTimeSpan = CtCommonData.fnGetGlobalTime(wsCommand, crCompanyID);
                wsDate = Convert.ToDateTime(wsTimeSpan);

                #region Round off time
                // The Z is appended as text; this line does no UTC conversion, so the value is
                // whatever time fnGetGlobalTime returned, in yyyy-MM-ddTHH:mm:ss.fff form.
                crTimeSpan = wsDate.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff") + "Z";
                #endregion

                v_ind = 0;
                v_count = 0;

                // IsDBool follows the first letter of the thread culture's short date pattern: a
                // pattern such as dd/MM/yyyy gives true and M/d/yyyy gives false. A pattern that
                // starts with any other letter, such as y, leaves IsDBool unchanged.
                v_cultureStr = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (v_cultureStr.Substring(0, 1).ToString().ToUpper() == "M")
                    IsDBool = false;
                else if (v_cultureStr.Substring(0, 1).ToString().ToUpper() == "D")
                    IsDBool = true;

                wsInvoiceDetNo = 0;
                wsResNo = 0;
                flgResStatus = 0;

                #region "Reservation ID"
                try
                {
                    // An empty id ends the call with false and an error reply. The catch below
                    // swallows any exception from this check, and processing then continues with
                    // the reservation lookup.
                    if (criHResId.Trim() == "")
                    {
                        crResult = "Unique Id should not be empty";
                        CtRoomRates.HotelCodeEr = crHotelCode;
                        XdRes = CtRoomRates.crError(wsMethodNm, crResult, crTknNo, crTimeSpan);
                        crResult = XdRes.InnerXml.ToString();
                        return false;
                    }
                }
                catch (Exception ex)
                {
                }
                #endregion

                // The reservation is found by O_NM, the channel's id, within the company; ISNULL
                // makes a missing block number read as 0. Only the first returned row is used.
                crSql = "SELECT ISNULL(RM_BLK_NO,0) AS RM_BLK_NO,* FROM FO_RESERVE WHERE COMPANY_ID=@COMPANY_ID AND O_NM=@O_NM ";

                DataTable dtResrFlg = new DataTable();
                wsCommand.CommandText = crSql;
                wsCommand.Parameters.Clear();
                wsCommand.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                wsCommand.Parameters.AddWithValue("@O_NM", criHResId.Trim());
                SqlDataReader dRResrFlg = wsCommand.ExecuteReader();
                dtResrFlg.Load(dRResrFlg);
                wsCommand.Parameters.Clear();
                // Zero rows go to the Reservation Not Found branch further down, which returns
                // false.
                if (dtResrFlg.Rows.Count != 0)
                {
                    // Statuses 1, 2 and 3 can be amended. Statuses 5, 8 and 9 get their own
                    // messages, and any other value, for example 4, is reported as Reservation Not
                    // Found.
                    flgResStatus = Convert.ToInt32(dtResrFlg.Rows[0]["RESERVE_STATUS"].ToString());
                    switch (flgResStatus)
                    {
                        case 1:
                        case 2:
                        case 3:
                            // wsPmrno keeps the reservation number for the position cleanup keyed
                            // by REG_BLOCK_NO further down.
                            wsResNo = Convert.ToInt32(dtResrFlg.Rows[0]["RESERVE_NO"].ToString());
                            wsPmrno = wsResNo;
                            bool Xuniqvalid;
                            // Passed to GETBLOCKNO as blnUsrOvrBlk; false turns off its fallback
                            // to the first block when none has room.
                            Xuniqvalid = false;

                            int wsCommonId;
                            // Starts at 1 and is passed by ref to GETBLOCKNO, the only code here
                            // that can set it to 0.
                            wsCommonId = 1;

                            try
                            {
                                #region Collecting Old Reservation details
                                BlkRmNo = dtResrFlg.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim();
                                // For now crArrival and crDeparture hold the stored dates; they
                                // are set back to the requested ones only when something changed.
                                crArrival = Convert.ToDateTime(dtResrFlg.Rows[0]["ARRIVAL_DT"]);
                                crDeparture = Convert.ToDateTime(dtResrFlg.Rows[0]["DEPARTURE_DT"]);

                                // These Old* values are read again inside GETBLOCKNO to recognise
                                // nights that this same booking already holds.
                                OldBlockSno = dtResrFlg.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                OldArrTime = dtResrFlg.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                                OldDeptTime = dtResrFlg.Rows[0]["DEPARTURE_TM"].ToString().Trim();
                                OldGuestPartyName = dtResrFlg.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                                OldNoOfRooms = Convert.ToInt32(dtResrFlg.Rows[0]["RESERVE_ROOMS"].ToString());
                                OldRmTypeID = dtResrFlg.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                                // wsPmEno is set only when R_NO is not null; otherwise it keeps
                                // its earlier value.
                                if (dtResrFlg.Rows[0]["R_NO"] != DBNull.Value)
                                    wsPmEno = Convert.ToInt32(dtResrFlg.Rows[0]["R_NO"].ToString());
                                dtOldArrDt = Convert.ToDateTime(dtResrFlg.Rows[0]["ARRIVAL_DT"]);
                                dtOldDeptDt = Convert.ToDateTime(dtResrFlg.Rows[0]["DEPARTURE_DT"]);
                                try
                                {
                                    // A conversion failure is swallowed and Rno stays 0.
                                    Rno = Convert.ToInt16(dtResrFlg.Rows[0]["Rm_Blk_No"].ToString().Trim());
                                }
                                catch (Exception ex)
                                {
                                }

                                // Set to true only when the old block is released below.
                                isRoomReAllocate = false;

                                #region "Dates and Room type not modified"
                                // Requested dates and times (dtArrDt, dtDeptDt, ccArrTm, ccDeptTm)
                                // are compared with the stored ones. When all of them and the room
                                // type match, the booking keeps its current block number and no
                                // block lookup or release happens.
                                if (dtArrDt == crArrival && dtDeptDt == crDeparture && OldArrTime == ccArrTm && OldDeptTime == ccDeptTm && OldRmTypeID == crRoomType.Trim())
                                {
                                    v_ind = Rno;
                                }
                                else
                                {
                                    string wsBlkNarr;
                                    wsBlkNarr = "";
                                    // Something changed, so the fields go back to the requested
                                    // dates, which GETBLOCKNO and CREATECRRES then use.
                                    crArrival = dtArrDt;
                                    crDeparture = dtDeptDt;
                                    // Release happens only when the reservation was attached to a
                                    // block; without BLOCK_SNO it goes straight to the agent
                                    // check.
                                    if (OldBlockSno != "")
                                    {
                                        wsBlkNarr = "Block Cancelled by " + crUser + " booking";

                                        // Status 9 marks the old block as cancelled; the block
                                        // serial number is spliced into the text, while the other
                                        // values are parameters.
                                        crSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9";
                                        crSql = crSql + ",NARRATION=@NARRATION";
                                        crSql = crSql + ", UPDATE_BY=@UPDATE_BY";
                                        crSql = crSql + ", UPDATE_DT=@UPDATE_DT";
                                        crSql = crSql + " WHERE COMPANY_ID=@COMPANY_ID";
                                        crSql = crSql + " AND  BLOCK_SNO=" + dtResrFlg.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                        wsCommand.CommandText = crSql;
                                        wsCommand.Parameters.Clear();
                                        wsCommand.Parameters.AddWithValue("@NARRATION", wsBlkNarr);
                                        wsCommand.Parameters.AddWithValue("@UPDATE_BY", crGdsCode);
                                        wsCommand.Parameters.AddWithValue("@UPDATE_DT", wsTimeSpan);
                                        wsCommand.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                        wsCommand.ExecuteNonQuery();
                                        wsCommand.Parameters.Clear();

                                        // Only position rows with TRN_IND 4 for the old block are
                                        // removed.
                                        crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @COMPANY_ID";
                                        crSql = crSql + " AND REG_BLOCK_NO = " + OldBlockSno;
                                        crSql = crSql + " AND TRN_IND = 4"; //-- only newly added pos deleted

                                        wsCommand.CommandText = crSql;
                                        wsCommand.Parameters.Clear();
                                        wsCommand.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                        wsCommand.ExecuteNonQuery();
                                        wsCommand.Parameters.Clear();

                                        // The reservation is detached from its block before a new
                                        // block is looked up. If the lookup then fails or throws,
                                        // the connection is closed with a rollback, which undoes
                                        // the detach.
                                        crSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL";
                                        crSql += " WHERE COMPANY_ID = @COMPANY_ID";
                                        crSql += " AND RESERVE_NO=" + wsResNo;
                                        wsCommand.CommandText = crSql;
                                        wsCommand.Parameters.Clear();
                                        wsCommand.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                        wsCommand.ExecuteNonQuery();
                                        wsCommand.Parameters.Clear();
                                        isRoomReAllocate = true;

                                        try
                                        {
                                            affectedRows = 0;
                                            crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID=@COMPANY_ID";
                                            wsCommand.CommandText = crSql;
                                            wsCommand.Parameters.Clear();
                                            wsCommand.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                            // With no FO_CONTROL row, ExecuteScalar returns null,
                                            // Convert gives 0, and the extra delete is skipped.
                                            affectedRows = Convert.ToInt16(wsCommand.ExecuteScalar());
                                            wsCommand.Parameters.Clear();
                                            // For CONNECT_IND 4 or 1, the STATUS_IND V, TRN_IND 1
                                            // position rows keyed by the reservation number are
                                            // also removed. Any exception in this block is
                                            // swallowed, so the amendment goes on without it.
                                            if (affectedRows == 4 || affectedRows == 1)
                                            {
                                                crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @COMPANY_ID";
                                                crSql = crSql + " AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " +
                                                        wsPmrno;
                                                wsCommand.CommandText = crSql;
                                                wsCommand.Parameters.Clear();
                                                wsCommand.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                                wsCommand.ExecuteNonQuery();
                                                wsCommand.Parameters.Clear();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }

                                    try
                                    {
                                        // Non-agent bookings skip the block search and use 1 as
                                        // the block value passed to CREATECRRES.
                                        if (TrvAgentInd == 1)
                                        {
                                            String wsPrinAgent;
                                            wsPrinAgent = "IH";
                                            // LIKE with the value IH and no wildcard matches only
                                            // that exact name; the second condition is a fixed
                                            // prefix pattern. ExecuteScalar takes the first
                                            // matching row, and no match gives an empty agent code
                                            // through Convert.ToString.
                                            crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID=@COMPANY_ID AND (TRV_AGENT_NM LIKE @PRIN_AGENT OR TRV_AGENT_NM LIKE 'DRANOVIA%') AND PARTY_TY_ID='C'";
                                            wsCommand.CommandText = crSql;
                                            wsCommand.Parameters.Clear();
                                            wsCommand.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                            wsCommand.Parameters.AddWithValue("@PRIN_AGENT", wsPrinAgent);
                                            crTrvAgentCode = Convert.ToString(wsCommand.ExecuteScalar());
                                            wsCommand.Parameters.Clear();

                                            // RTY is passed empty, so only the room type filter
                                            // applies inside GETBLOCKNO. Passing wsResNo keeps
                                            // this reservation's own rooms out of the block usage
                                            // sums, and BlockType comes back by ref.
                                            v_ind = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), crRooms, ref wsCommonId, wsCommand, Xuniqvalid, ref BlockType, wsResNo.ToString());
                                            // 0 means that for at least one night no active block
                                            // of this agent could hold the requested rooms.
                                            if (v_ind == 0)
                                            {
                                                crResult = "Travel Agent Block Not Available";
                                                // The connection is rolled back before the error
                                                // reply is built, as the earlier comment describes
                                                // for the block detach.
                                                objDb.wsCloseConnection(false, true);

                                                CtRoomRates.HotelCodeEr = crHotelCode;
                                                XdRes = CtRoomRates.crError(wsMethodNm, crResult, crTknNo, crTimeSpan);
                                                crResult = XdRes.InnerXml.ToString();

                                                try
                                                {
                                                    ClsDataBaseLog objclsDataBaseLog;
                                                    objclsDataBaseLog = new ClsDataBaseLog();
                                                    objclsDataBaseLog.fnCreateLogtoDB(crResult, crCompanyID,
                                                        crGdsCode, crConString, crGdsCode);
                                                }
                                                catch (Exception ex)
                                                {
                                                }

                                                return false;
                                            }
                                        }
                                        else
                                            v_ind = 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Rethrown to the outer catch, which maps the message and
                                        // returns false.
                                        throw;
                                    }

                                }
                                #endregion
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                throw;
                            }

                            // Because crCurrency is cleared just before the check, the base
                            // currency is always read again from MST_COMPANY; a missing company
                            // row gives an empty string.
                            crCurrency = null;
                            if (crCurrency == null)
                            {
                                crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@COMPANY_ID";
                                wsCommand.CommandText = crSql;
                                wsCommand.Parameters.Clear();
                                wsCommand.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                crCurrency = Convert.ToString(wsCommand.ExecuteScalar());
                                wsCommand.Parameters.Clear();
                            }

                            int wsPositionInd;
                            wsPositionInd = 1;
                            // A zero wsCommonId leads to the Rooms Not Available branch below
                            // instead of creating the booking.
                            if (wsCommonId != 0)
                            {
                                try
                                {
                                    // Capacity is checked only when the room count goes up; the
                                    // same or a lower count goes straight to CREATECRRES.
                                    if (crRooms > OldNoOfRooms)
                                    {
                                        // BlockType holds the GETBLOCKNO result only when it ran
                                        // on this call; with unchanged dates it keeps the field's
                                        // earlier value.
                                        if (TrvAgentInd != 1 || (TrvAgentInd == 1 && BlockType == 3) || (TrvAgentInd == 1 && BlockType == 4))
                                        {
                                            // When this check fails, the changes are rolled back and
                                            // the error reply is returned; CREATECRRES does not run.
                                            if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", wsPositionInd, wsCommand) == false)
                                            {
                                                objDb.wsCloseConnection(false, true);
                                                CtRoomRates.HotelCodeEr = crHotelCode;
                                                XdRes = CtRoomRates.crError(wsMethodNm, "Rooms Not Available ", crTknNo, crTimeSpan);
                                                crResult = XdRes.InnerXml.ToString();

                                                wsInvoiceDetNo = 0;
                                                // True is returned although crResult holds an error
                                                // reply.
                                                return true;
                                            }
                                        }
                                    }

                                    #region "Create C/R - New Booking (C/R No generated)"
                                    // v_ind is the block value: the stored Rno when nothing
                                    // changed, the GETBLOCKNO result for agents, or 1. The number
                                    // returned here goes into the reply as the type 3 reservation
                                    // id.
                                    wsInvoiceDetNo = CREATECRRES(crRMode, dVal + 1, wsCommand, v_ind, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog);
                                    #endregion

                                    // The writes are kept before the reply is built; the catch
                                    // below still calls the rollback close if building the reply
                                    // throws.
                                    objDb.wsCloseConnection(true, false);
                                    #region "C/R Response constricted"

                                    // XdRes is still empty on this path, so ChildNodes[0] is null;
                                    // XmlDocument.InsertBefore with a null reference node appends,
                                    // which puts the XML declaration first and the root element
                                    // after it.
                                    XdRes.InsertBefore(XdRes.CreateProcessingInstruction(
                                        "xml", "version='1.0' encoding='UTF-8'"), XdRes.ChildNodes[0]);

                                    // The root carries the hotel code, the echoed token and the
                                    // formatted database time, and marks the result as Committed.
                                    Xsuccess = XdRes.CreateElement("OTA_HotelResModifyNotifRS");
                                    Xsuccess.SetAttribute("Version", "2.001");
                                    Xsuccess.SetAttribute("Target", "Production");
                                    Xsuccess.SetAttribute("HotelCode", crHotelCode);
                                    Xsuccess.SetAttribute("EchoToken", crTknNo);
                                    Xsuccess.SetAttribute("TimeStamp", crTimeSpan);
                                    Xsuccess.SetAttribute("ResResponseType", "Committed");

                                    XdRes.AppendChild(Xsuccess);

                                    XmlElement wsXsuccess2 = XdRes.CreateElement("Success");
                                    Xsuccess.AppendChild(wsXsuccess2);

                                    XmlElement wsXInvData = XdRes.CreateElement("HotelResModifies");
                                    Xsuccess.AppendChild(wsXInvData);

                                    XmlElement wsXInvHdr = XdRes.CreateElement("HotelResModify");
                                    wsXInvData.AppendChild(wsXInvHdr);

                                    // UniqueID type 14 echoes the channel's reservation id.
                                    XmlElement wsXInvNo = XdRes.CreateElement("UniqueID");
                                    wsXInvNo.SetAttribute("Type", "14");
                                    wsXInvNo.SetAttribute("ID", criHResId);
                                    wsXInvHdr.AppendChild(wsXInvNo);


                                    XmlElement wsXGlobalInfo = XdRes.CreateElement("ResGlobalInfo");
                                    wsXInvHdr.AppendChild(wsXGlobalInfo);

                                    XmlElement wsXHotelResIds = XdRes.CreateElement("HotelReservationIDs");
                                    wsXGlobalInfo.AppendChild(wsXHotelResIds);

                                    // Two ids are returned: type 8 is the channel id again, and
                                    // type 3 is the number from CREATECRRES.
                                    XmlElement wsResID = XdRes.CreateElement("HotelReservationID");
                                    wsResID.SetAttribute("ResID_Type", "8");
                                    wsResID.SetAttribute("ResID_Value", criHResId);
                                    wsXHotelResIds.AppendChild(wsResID);

                                    XmlElement wsResID1 = XdRes.CreateElement("HotelReservationID");
                                    wsResID1.SetAttribute("ResID_Type", "3");
                                    wsResID1.SetAttribute("ResID_Value", wsInvoiceDetNo.ToString());
                                    wsXHotelResIds.AppendChild(wsResID1);
                                    #endregion

                                    // crResult gets the whole document text, declaration included.
                                    crResult = XdRes.InnerXml.ToString();
                                }
                                catch (Exception ex)
                                {
                                    // The rollback runs before the message is mapped, so none of
                                    // this amendment's writes are kept.
                                    objDb.wsCloseConnection(false, true);
                                    #region "Reservation error messages"
                                    // The exception text is matched in order and the first hit
                                    // wins. The first five tests and the file-access test are
                                    // case-sensitive; the others compare upper-case text, so an
                                    // exception whose text contains "Timeout expired" becomes
                                    // TIMEOUT EXPIRED.
                                    if (ex.ToString().Contains("Block Rooms not available"))
                                    {
                                        crResult = "Block Rooms not available in Travel Agent Block";
                                    }
                                    else if (ex.ToString().Contains("ROOMS NOT AVAILABLE"))
                                    {
                                        crResult = "Rooms Not Available";
                                    }
                                    else if (ex.ToString().Contains("ERROR: PAX CAN NOT"))
                                    {
                                        crResult = "Pax can not be zero";
                                    }
                                    else if (ex.ToString().Contains("Tariff is not available for the selected Rate Type"))
                                    {
                                        crResult = "Tariff is not available for the selected Rate Type";
                                    }
                                    else if (ex.ToString().Contains("The request was aborted: The operation has timed out"))
                                    {
                                        crResult = "The operation has timed out";
                                    }
                                    else if (ex.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                                    {
                                        crResult = "PMS PROPERTY CONNECTION FAILED";
                                    }
                                    else if (ex.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                                    {
                                        crResult = "TIMEOUT EXPIRED";
                                    }
                                    else if (ex.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                                    {
                                        crResult = "DEADLOCKED ON LOCK RESOURCES";
                                    }
                                    else if (ex.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                                    {
                                        crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                                    }
                                    else if (ex.ToString().Contains("The process cannot access the file"))
                                    {
                                        // This branch and the final else give the same message.
                                        crResult = "Reservation Error";
                                    }
                                    else
                                    {
                                        crResult = "Reservation Error";
                                    }
                                    #endregion

                                    CtRoomRates.HotelCodeEr = crHotelCode;
                                    XdRes = CtRoomRates.crError(wsMethodNm, crResult, crTknNo, crTimeSpan);
                                    crResult = XdRes.InnerXml.ToString();

                                    try
                                    {
                                        ClsDataBaseLog objclsDataBaseLog;
                                        objclsDataBaseLog = new ClsDataBaseLog();
                                        // The log gets the raw exception message, while the other
                                        // error paths log the XML reply text.
                                        objclsDataBaseLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID,
                                            crGdsCode, crConString, crGdsCode);
                                    }
                                    catch (Exception ex1)
                                    {
                                    }

                                    // Control then reaches the break and the final return true, so
                                    // a failed CREATECRRES still returns true with an error reply.
                                    wsInvoiceDetNo = 0;

                                }
                            }
                            else
                            {
                                #region "RMS NOT AVAILABLE"
                                // Reached only when wsCommonId is 0; the rollback, error reply and
                                // log follow.
                                crResult = "Rooms Not Available";
                                objDb.wsCloseConnection(false, true);

                                CtRoomRates.HotelCodeEr = crHotelCode;
                                XdRes = CtRoomRates.crError(wsMethodNm, crResult, crTknNo, crTimeSpan);
                                crResult = XdRes.InnerXml.ToString();
                                try
                                {
                                    ClsDataBaseLog objclsDataBaseLog;
                                    objclsDataBaseLog = new ClsDataBaseLog();
                                    objclsDataBaseLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString,
                                        crGdsCode);
                                }
                                catch (Exception ex)
                                {
                                }

                                wsInvoiceDetNo = 0;
                                #endregion
                            }
                            // Statuses 1 to 3 leave the switch here; the check below then skips
                            // them.
                            break;
                        case 5:
                            crResult = "Reservation already completed";
                            break;
                        case 8:
                            crResult = "Reservation already noshow";
                            break;
                        case 9:
                            crResult = "Reservation already cancelled";
                            break;
                        default:
                            crResult = "Reservation Not Found";
                            break;
                    }
                    // Every status except 1 to 3 is rolled back and answered with the message
                    // chosen in the switch; the method then falls through to return true.
                    if (flgResStatus != 1 && flgResStatus != 2 && flgResStatus != 3)
                    {
                        objDb.wsCloseConnection(false, true);

                        CtRoomRates.HotelCodeEr = crHotelCode;
                        XdRes = CtRoomRates.crError(wsMethodNm, crResult, crTknNo, crTimeSpan);
                        crResult = XdRes.InnerXml.ToString();

                        try
                        {
                            ClsDataBaseLog objclsDataBaseLog;
                            objclsDataBaseLog = new ClsDataBaseLog();
                            objclsDataBaseLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString,
                                crGdsCode);
                        }
                        catch (Exception ex)
                        {
                        }

                        wsInvoiceDetNo = 0;
                    }
                }
                else
                {
                    // No reservation row: rollback, error reply, log, and false.
                    crResult = "Reservation Not Found";
                    objDb.wsCloseConnection(false, true);

                    CtRoomRates.HotelCodeEr = crHotelCode;
                    XdRes = CtRoomRates.crError(wsMethodNm, crResult, crTknNo, crTimeSpan);
                    crResult = XdRes.InnerXml.ToString();

                    try
                    {
                        ClsDataBaseLog objclsDataBaseLog;
                        objclsDataBaseLog = new ClsDataBaseLog();
                        objclsDataBaseLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex)
                    {
                    }

                    return false;
                }

            }

            catch (Exception ex)
            {
                #region "Reservation error messages"
                // Reached by the rethrows from the agent block search and any other exception
                // outside the inner catch, such as a failed reservation query, a bad date or a SQL
                // error inside GETBLOCKNO. The mapping is the same as in the inner catch.
                if (ex.ToString().Contains("Block Rooms not available"))
                {
                    crResult = "Block Rooms not available in Travel Agent Block";
                }
                else if (ex.ToString().Contains("ROOMS NOT AVAILABLE"))
                {
                    crResult = "Rooms Not Available";
                }
                else if (ex.ToString().Contains("ERROR: PAX CAN NOT"))
                {
                    crResult = "Pax can not be zero";
                }
                else if (ex.ToString().Contains("Tariff is not available for the selected Rate Type"))
                {
                    crResult = "Tariff is not available for the selected Rate Type";
                }
                else if (ex.ToString().Contains("The request was aborted: The operation has timed out"))
                {
                    crResult = "The operation has timed out";
                }
                else if (ex.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                {
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                }
                else if (ex.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                {
                    crResult = "TIMEOUT EXPIRED";
                }
                else if (ex.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                {
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                }
                else if (ex.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                {
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                }
                else if (ex.ToString().Contains("The process cannot access the file"))
                {
                    crResult = "Reservation Error";
                }
                else
                {
                    crResult = "Reservation Error";
                }
                #endregion
                CtRoomRates.HotelCodeEr = crHotelCode;
                XdRes = CtRoomRates.crError(wsMethodNm, crResult, crTknNo, crTimeSpan);
                crResult = XdRes.InnerXml.ToString();

                try
                {
                    ClsDataBaseLog objclsDataBaseLog;
                    objclsDataBaseLog = new ClsDataBaseLog();
                    objclsDataBaseLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString,
                        crGdsCode);
                }
                catch (Exception e1)
                {
                }

                // Here the rollback comes after the log call, unlike the inner catch.
                objDb.wsCloseConnection(false, true);
                wsInvoiceDetNo = 0;
                return false;
            }
            // Reached after success, after the inner catch, after Rooms Not Available, and after a
            // status that cannot be amended.
            return true;
        }

        //Agent
        int GETBLOCKNO(DateTime ADT, DateTime DDT, String TID, String RTY, String RMTY,
            int Rms, ref int RMSAVAIL, SqlCommand cmdTra, Boolean blnUsrOvrBlk, ref int BlockType, String ReserveNo)
        {
            // Finds one block number for agent TID that can hold Rms rooms of type RMTY on every
            // night from ADT up to DDT. Each night gets a comma list of suitable block numbers; if
            // any night's list is empty, RMSAVAIL is set to 0 and 0 is returned. After the loop,
            // ROOMAVAIL holds one list per night and a single number is chosen from it.
            String[] ROOMAVAIL;

            // The night count comes from SQL DATEDIFF on the two formatted dates: an arrival on
            // day 10 and a departure on day 13 give 3 nights, checked as days 10, 11 and 12.
            crSql = "SELECT DATEDIFF(DAY,'" + csDate.wFormatDate(ADT, csDate.wDateFormat.dtmDD_MMM_YYYY) + "','";
            crSql = crSql + csDate.wFormatDate(DDT, csDate.wDateFormat.dtmDD_MMM_YYYY) + "')";

            cmdTra.CommandText = crSql;
            int DAYS = Convert.ToInt32(cmdTra.ExecuteScalar());
            // One slot per night. If arrival equals departure, DAYS is 0, the loop does not run,
            // and ROOMAVAIL[0] below throws IndexOutOfRangeException.
            ROOMAVAIL = new String[DAYS];

            // ADT is moved forward one day at the end of each pass, so every date in the loop body
            // refers to the current night.
            for (int i = 0; i < DAYS; i++)
            {
                int RMSS = 0;
                int RMSRES = 0;
                String RMSAVL = string.Empty;

                // Only active blocks (STATUS_IND 1) of this agent whose date range includes the
                // current night are candidates.
                crSql = "SELECT RM_BLK_NO,ROOM,ISNULL(BLK_TYPE,0) AS BLK_TYPE FROM FO_RM_BLK WHERE COMPANY_ID=@COMPANY_ID";
                crSql = crSql + "  AND '" + csDate.wFormatDate(ADT, csDate.wDateFormat.dtmDD_MMM_YYYY) + "' ";
                crSql = crSql + "BETWEEN FR_DT AND TO_DT AND  TRV_AGENT_ID =@TID AND STATUS_IND IN(1)";

                if (RTY != "" && RTY != null)
                {
                    crSql = crSql + " AND ROOM_TY_ID=@RTY";
                }
                // An empty RMTY adds no room type filter; both filters can apply when RTY and RMTY
                // are both given.
                if (RMTY != "")
                    crSql = crSql + " AND ROOM_TY_ID=@RMTY";

                DataTable dt = new DataTable();

                cmdTra.CommandText = crSql;
                cmdTra.Parameters.Clear();
                // All parameters are added whether or not the text uses them; the ?? "" gives a
                // null argument a value.
                cmdTra.Parameters.AddWithValue("@RTY", RTY ?? "");
                cmdTra.Parameters.AddWithValue("@RMTY", RMTY ?? "");
                cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                cmdTra.Parameters.AddWithValue("@TID", TID ?? "");
                SqlDataReader dr = cmdTra.ExecuteReader();
                dt.Load(dr);
                cmdTra.Parameters.Clear();

                // A night with no candidate block ends the search at once with 0; later nights are
                // not checked.
                if (dt.Rows.Count != 0)
                {
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        // RMSS is the rooms already counted on this block for the current night,
                        // from FO_RM_BLK_POS. Rows of this reservation are left out, and when a
                        // room type is given, rows with TRN_TYPE 9 are too.
                        crSql = "SELECT ISNULL(SUM(ROOM),0) AS ROOMS FROM FO_RM_BLK_POS  WHERE COMPANY_ID=@COMPANY_ID";
                        crSql = crSql + "  AND STATUS_DT ='" + csDate.wFormatDate(ADT, csDate.wDateFormat.dtmDD_MMM_YYYY) + "' ";
                        crSql = crSql + "AND RM_BLK_NO=" + dt.Rows[j]["RM_BLK_NO"].ToString().Trim();
                        if (RMTY != "")
                            crSql = crSql + "AND ROOM_TY_ID=@RMTY AND TRN_TYPE !='9'";
                        if (ReserveNo != "")
                            crSql = crSql + " AND RES_NO !=" + ReserveNo + " ";
                        cmdTra.CommandText = crSql;
                        cmdTra.Parameters.Clear();
                        cmdTra.Parameters.AddWithValue("@RMTY", RMTY ?? "");
                        cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                        RMSS = Convert.ToInt32(cmdTra.ExecuteScalar());
                        cmdTra.Parameters.Clear();

                        // Block types 3 and 4 are also limited by the free rooms of the room type;
                        // other types use RMSS directly.
                        if (dt.Rows[j]["BLK_TYPE"].ToString().Trim() == "3" || dt.Rows[j]["BLK_TYPE"].ToString().Trim() == "4")
                        {
                            // A night inside the old stay, with times, room type and room count
                            // all unchanged, counts the booking's own Rms rooms as available, so
                            // an amendment does not have to compete with itself. Both date bounds
                            // are inclusive.
                            if (ADT >= dtOldArrDt && ADT <= dtOldDeptDt && OldArrTime == ccArrTm &&
                                OldDeptTime == ccDeptTm && OldRmTypeID == crRoomType.Trim() && Rms == OldNoOfRooms)
                            {
                                RMSRES = Rms;
                            }
                            else
                            {
                                clsCommonData wsCommonData = new clsCommonData();
                                // The T1_IND, CONNECT_IND and N6_IND flags are read only to pass
                                // them to fnGetBookedRoomsTrans for the current night.
                                crSql = "SELECT ISNULL(T1_IND,0) AS T1_IND FROM YYINTM0105 WHERE COMPANY_ID = @COMPANY_ID";
                                cmdTra.CommandText = crSql;
                                cmdTra.Parameters.Clear();
                                cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                int wsT1Ind = Convert.ToInt16(cmdTra.ExecuteScalar());
                                cmdTra.Parameters.Clear();

                                crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND,ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID=@COMPANY_ID";
                                cmdTra.CommandText = crSql;
                                cmdTra.Parameters.Clear();
                                cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                SqlDataReader drControl = cmdTra.ExecuteReader();
                                DataTable dtControl = new DataTable();
                                dtControl.Load(drControl);
                                cmdTra.Parameters.Clear();
                                // Rows[0] needs a FO_CONTROL row for the company; with none, this
                                // line throws and the caller's outer catch handles it.
                                int wsConnectInd = Convert.ToInt16(dtControl.Rows[0]["CONNECT_IND"].ToString().Trim());
                                int wsN6Ind = Convert.ToInt16(dtControl.Rows[0]["N6_IND"].ToString().Trim());

                                string wsStatusDt = ADT.ToString("yyyy-MM-dd");
                                int wsBookedRooms = wsCommonData.fnGetBookedRoomsTrans(crCompanyID, RMTY, cmdTra, wsT1Ind, wsStatusDt, wsN6Ind, wsConnectInd, "", 1);

                                crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID=@COMPANY_ID";
                                crSql = crSql + " AND ROOM_TY_ID=@RMTY AND A_IND IS NULL";
                                cmdTra.CommandText = crSql;
                                cmdTra.Parameters.Clear();
                                cmdTra.Parameters.AddWithValue("@RMTY", RMTY ?? "");
                                cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                int wsTotRooms = Convert.ToInt16(cmdTra.ExecuteScalar());
                                cmdTra.Parameters.Clear();

                                // RMSRES becomes the smaller of RMSS and the free rooms. For
                                // example, TOT_ROOMS 20 with 17 booked leaves 3 free; with RMSS 5,
                                // RMSRES is 3, which passes a request for 2 rooms but fails a
                                // request for 4.
                                int wsFreeRooms = wsTotRooms - wsBookedRooms;
                                if (wsFreeRooms > RMSS)
                                    RMSRES = RMSS;
                                else
                                    RMSRES = wsFreeRooms;
                            }
                        }
                        else
                            RMSRES = RMSS;

                        // A block is accepted for the night when RMSRES is positive and at least
                        // the requested room count.
                        if (RMSRES > 0 && RMSRES >= Rms)
                        {
                            // Suitable blocks for the night are collected in row order as a list
                            // such as 12,15.
                            if (RMSAVL == "")
                                RMSAVL = dt.Rows[j]["RM_BLK_NO"].ToString().Trim();
                            else
                                RMSAVL = RMSAVL + "," + dt.Rows[j]["RM_BLK_NO"].ToString().Trim();
                        }

                        // BlockType is overwritten for each candidate row, so the caller sees the
                        // type of the last row of the last night checked, accepted or not.
                        BlockType = Convert.ToInt16(dt.Rows[j]["BLK_TYPE"].ToString().Trim());
                    }

                    // When enabled, a night with no suitable block falls back to the first
                    // candidate; the caller in this file passes false.
                    if (blnUsrOvrBlk)
                    {
                        if (RMSAVL == "")
                            RMSAVL = dt.Rows[0]["RM_BLK_NO"].ToString().Trim();
                    }
                }
                else
                {
                    RMSAVAIL = 0;
                    return RMSAVAIL;
                }

                // If no block can hold the rooms on this night, the result is 0 and RMSAVAIL is
                // set to 0.
                if (RMSAVL == "")
                {
                    RMSAVAIL = 0;
                    return RMSAVAIL;
                }

                // Only a night with at least one suitable block is stored before moving to the
                // next day.
                ROOMAVAIL[i] = RMSAVL;
                ADT = ADT.AddDays(1);
            }
            int BlkNo = 0;
            // With more than one night, clsBookingRTR.GetBlkNo chooses from all the nightly lists;
            // with one night, the first listed block is taken, so 12,15 gives 12.
            if (ROOMAVAIL.Length > 1)
                BlkNo = clsBookingRTR.GetBlkNo(ROOMAVAIL);
            else
            {
                string[] str = ROOMAVAIL[0].ToString().Trim().Split(',');

                BlkNo = Convert.ToInt32(str[0].Trim());
            }
            return BlkNo;
        }
        #endregion
    }
    
}
