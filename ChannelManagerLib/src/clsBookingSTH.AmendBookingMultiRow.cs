/*
 * Amends an existing reservation inside a transaction command supplied by the caller, and leaves
 * an XML response, either success or error, in crResult. crAmendBooking_MultiRow loads the
 * FO_RESERVE row for the unique id and optional line id. If the stay dates, times or room type
 * changed, it releases the old room block and, for travel-agent bookings, asks GETBLOCKNO for a
 * block that has rooms on every night. It then hands the write to CREATECRRES_MultiRow. The
 * smaller helpers format a date, look up a tariff plan, compare an arrival date with FO_CONTROL's
 * CUR_DT, and test for an existing unique id. The methods share class fields such as crSql,
 * IsDBool and the Old* values, so GETBLOCKNO depends on the amend method filling those fields
 * first.
 */
using System;
using System.Linq;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Threading;
using CommonFunction;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        /// <summary>
        /// Returns the reservation id produced by CREATECRRES_MultiRow, or 0 on every failure path.
        /// Success and failure both put an XML string in crResult, so callers must read crResult as
        /// well as the return value. updtResr, roomStyCnt, totRoomStyCnt, dVal and DtTariffLog are
        /// passed through to CREATECRRES_MultiRow, and dVal + 1 goes in as an extra argument. Every
        /// failure path after the lookup calls objDb.wsCloseConnection(false, true) or rethrows
        /// into the outer catch. The one success path calls objDb.wsCloseConnection(true, false).
        /// </summary>
        public Int64 crAmendBooking_MultiRow(string crTknNo, SqlCommand cmdTran, Boolean updtResr, int roomStyCnt, int totRoomStyCnt, Boolean rmStyCntChkFlag, int dVal, DataTable DtTariffLog)
        {
            // Root element name used for error responses built by clsException.crError.
            string rmname = "OTA_HotelResNotifRS";
            clsException oExceptionHandling = new clsException();
            XmlDocument objxmldocument = new XmlDocument();
            clsCommonData oCommonData = new clsCommonData();
            // dm is the database server time as a string. It is parsed for the response timestamp
            // and also written unparsed as UPDATE_DT when a block is cancelled.
            string dm = oCommonData.fnGetGlobalTime(cmdTran, crCompanyID);
            System.DateTime SQLServerDateTime = Convert.ToDateTime(dm);
            clsGDSInterCHMGR objGds;
            Int64 lnRetVal = 0;

            // Builds crTimeSpan as date, "T", then hour:minute:second. Hour, minute and second use
            // ToString without padding, so 9:05:07 produces the parts "9", "5" and "7". crTimeSpan
            // is a class field and is reused as the timestamp of every error response below,
            // except the empty-id case.
            string[] strTimeFormat = new string[7];
            strTimeFormat[0] = SQLServerDateTime.ToString("yyyy-MM-dd");
            strTimeFormat[1] = "T";
            strTimeFormat[2] = SQLServerDateTime.Hour.ToString();
            strTimeFormat[3] = ":";
            strTimeFormat[4] = SQLServerDateTime.Minute.ToString();
            strTimeFormat[5] = ":";
            strTimeFormat[6] = SQLServerDateTime.Second.ToString();
            crTimeSpan = String.Concat(strTimeFormat);
            objGds = new clsGDSInterCHMGR();
            objGds.crConString = crConString;
            lnRetVal = 0;

            try
            {
                int RmAVAIL = 0;

                // IsDBool comes from the first letter of the thread culture's short date pattern:
                // "M" sets false (month first) and "D" sets true (day first). A pattern starting
                // with any other letter, such as a year-first one, leaves IsDBool at whatever
                // value it already had. getPlanTrf relies on this field.
                string IsLocFormatDate = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if ((IsLocFormatDate.Substring(0, 1).ToString().ToUpper()) == "M")
                {
                    IsDBool = false;
                }
                else if ((IsLocFormatDate.Substring(0, 1).ToString().ToUpper()) == "D")
                {
                    IsDBool = true;
                }

                Int64 crID = 0;

                Int64 rsvNo = 0;

                string blkRoomNo = "";

                string blkSNo = "";

                // The requested dates are saved here because crArrival and crDeparture are
                // overwritten with the stored dates. They are compared with the stored dates and
                // copied back only when the booking changed.
                System.DateTime tempArrival = crArrival;

                System.DateTime tempDeparture = crDeparture;

                int resvStCd = 0;

                int BlockRmNo = 0;

                // Starts at 1 so that paths which never call GETBLOCKNO still pass the RmsToCrtBk
                // != 0 test further down. GETBLOCKNO sets it to 0 only when it also returns 0, and
                // leaves it untouched on success.
                int RmsToCrtBk = 1;

                string MSG = "";

                try
                {
                    // An empty unique id ends the call with an error response timestamped from
                    // local machine time instead of server time. If criHResId is null, Trim throws
                    // and the empty catch lets execution continue. The next Trim, when the query
                    // parameters are built, then throws into the outer catch, which answers
                    // "Reservation Error".
                    if (criHResId.Trim() == "")
                    {
                        string[] strTimeFormat2 = new string[7];
                        strTimeFormat2[0] = System.DateTime.Now.ToString("yyyy-MM-dd");
                        strTimeFormat2[1] = "T";
                        strTimeFormat2[2] = System.DateTime.Now.Hour.ToString();
                        strTimeFormat2[3] = ":";
                        strTimeFormat2[4] = System.DateTime.Now.Minute.ToString();
                        strTimeFormat2[5] = ":";
                        strTimeFormat2[6] = System.DateTime.Now.Second.ToString();
                        string strErrTime = String.Concat(strTimeFormat2);
                        crResult = "Unique Id should not be empty";

                        // crError returns an XmlDocument. Its InnerXml replaces the plain message
                        // in crResult, so crResult always ends up holding XML.
                        objxmldocument = oExceptionHandling.crError(rmname, crResult, crTknNo, strErrTime);
                        crResult = objxmldocument.InnerXml.ToString();
                        lnRetVal = 0;
                        return lnRetVal;
                    }
                }
                catch (Exception exp)
                {
                }

                // RM_BLK_NO is selected with nulls turned into 0, ahead of all other columns. When
                // crChmgrResId is given, O_NM_LINE narrows the match to that line. Only Rows[0] is
                // read below, so any further matches are ignored.
                crSql = "SELECT ISNULL(RM_BLK_NO,0) AS RM_BLK_NO,* FROM FO_RESERVE " + "WHERE COMPANY_ID=@CompanyId AND O_NM=@UniqueId ";
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                cmdTran.Parameters.AddWithValue("@UniqueId", criHResId.Trim());
                if (crChmgrResId != null && crChmgrResId != "")
                {
                    crSql = crSql + " AND O_NM_LINE=@LineId";
                    cmdTran.Parameters.AddWithValue("@LineId", crChmgrResId);
                }
                cmdTran.CommandText = crSql;
                // The rows are copied into dtReserve so that the later statements can run on the
                // same transaction command.
                SqlDataReader myReader = cmdTran.ExecuteReader();
                DataTable dtReserve = new DataTable();
                dtReserve.Load(myReader);
                cmdTran.Parameters.Clear();

                if (dtReserve.Rows.Count != 0)
                {
                    // Only statuses 1, 2 and 3 can be amended. Statuses 5, 8 and 9 get their own
                    // messages in the default branch, and any other status reads as "Reservation
                    // Not Found".
                    resvStCd = Convert.ToInt32(dtReserve.Rows[0]["RESERVE_STATUS"]);
                    switch (resvStCd)
                    {
                        case 1:
                        case 2:
                        case 3:
                            // These stored values go into class fields. wsPmEno and wsPmrno carry
                            // the ids forward, and GETBLOCKNO later compares the night being
                            // checked against dtOldArrDt, dtOldDeptDt, OldArrTime, OldDeptTime,
                            // OldRmTypeID and OldNoOfRooms.
                            crCrsNo = Convert.ToInt32(dtReserve.Rows[0]["R_NO"]);
                            rsvNo = Convert.ToInt32(dtReserve.Rows[0]["RESERVE_NO"].ToString());
                            wsPmEno = crCrsNo;
                            wsPmrno = rsvNo;
                            blkRoomNo = dtReserve.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim();
                            crArrival = Convert.ToDateTime(dtReserve.Rows[0]["ARRIVAL_DT"]);
                            crDeparture = Convert.ToDateTime(dtReserve.Rows[0]["DEPARTURE_DT"]);
                            blkSNo = dtReserve.Rows[0]["BLOCK_SNO"].ToString().Trim();
                            OldArrTime = dtReserve.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                            OldDeptTime = dtReserve.Rows[0]["DEPARTURE_TM"].ToString().Trim();
                            OldGuestPartyName = dtReserve.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                            OldNoOfRooms = Convert.ToInt32(dtReserve.Rows[0]["RESERVE_ROOMS"].ToString());
                            OldRmTypeID = dtReserve.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                            dtOldArrDt = Convert.ToDateTime(dtReserve.Rows[0]["ARRIVAL_DT"]);
                            dtOldDeptDt = Convert.ToDateTime(dtReserve.Rows[0]["DEPARTURE_DT"]);
                            try
                            {
                                // If the stored block number does not convert to Int16, the empty
                                // catch leaves BlockRmNo at 0.
                                BlockRmNo = Convert.ToInt16(dtReserve.Rows[0]["Rm_Blk_No"].ToString().Trim());
                            }
                            catch (Exception exp)
                            {
                            }

                            isRoomReAllocate = false;
                            // The booking counts as unchanged when dates, arrival and departure
                            // times, and room type all match the stored row. In that case the
                            // existing block number is reused and no block is released. The room
                            // count is not part of this test. For example, a request that only
                            // changes the guest name takes this branch with RmAVAIL = BlockRmNo.
                            if (tempArrival == crArrival && tempDeparture == crDeparture && OldArrTime == ccArrTm && OldDeptTime == ccDeptTm && OldRmTypeID == crRoomType.Trim())
                            {
                                RmAVAIL = BlockRmNo;
                            }
                            else
                            {
                                MSG = "";
                                // Puts the requested dates back, because the block search and the
                                // write below must use the new stay.
                                crArrival = tempArrival;
                                crDeparture = tempDeparture;

                                // A stored block serial means the reservation holds a block. The
                                // steps run in a fixed order: cancel the block with status 9,
                                // delete its room-position rows with TRN_IND 4, then clear
                                // BLOCK_ROOM_NO and BLOCK_SNO on the reservation. The serial is
                                // read from dtReserve before the column is cleared.
                                // isRoomReAllocate then records that the rooms were released.
                                if (blkSNo != "")
                                {
                                    MSG = "Block Cancelled by " + crUser + " booking";
                                    crSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@Narration, UPDATE_BY=@UpdateBy, UPDATE_DT=@UpdateDt WHERE COMPANY_ID=@CompanyId AND " + " BLOCK_SNO=@BlockSno ";
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@Narration", MSG);
                                    cmdTran.Parameters.AddWithValue("@UpdateBy", crGdsCode ?? "");
                                    cmdTran.Parameters.AddWithValue("@UpdateDt", dm ?? "");
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                    cmdTran.Parameters.AddWithValue("@BlockSno", dtReserve.Rows[0]["BLOCK_SNO"].ToString().Trim());
                                    cmdTran.CommandText = crSql;
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                    crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId AND REG_BLOCK_NO = @BlockSno AND TRN_IND = 4";
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                    cmdTran.Parameters.AddWithValue("@BlockSno", blkSNo);
                                    cmdTran.CommandText = crSql;
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                    crSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE COMPANY_ID = @CompanyId AND RESERVE_NO=" + rsvNo + "";
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                    cmdTran.CommandText = crSql;
                                    cmdTran.ExecuteNonQuery();
                                    cmdTran.Parameters.Clear();
                                    isRoomReAllocate = true;
                                    try
                                    {
                                        Int32 connectInd;
                                        connectInd = 0;
                                        // When CONNECT_IND is 1, 4 or 5, this also deletes the
                                        // reservation's FO_ROOM_POS rows that have STATUS_IND 'V'
                                        // and TRN_IND 1, keyed by wsPmrno. Any exception in this
                                        // part is swallowed, so the amend goes on even if the
                                        // lookup or the delete fails.
                                        crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyId";
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                        cmdTran.CommandText = crSql;
                                        connectInd = Convert.ToInt16(cmdTran.ExecuteScalar());
                                        cmdTran.Parameters.Clear();
                                        switch (connectInd)
                                        {
                                            case 4:
                                            case 1:
                                            case 5:
                                                crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " + wsPmrno.ToString();
                                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID);
                                                cmdTran.CommandText = crSql;
                                                cmdTran.ExecuteNonQuery();
                                                cmdTran.Parameters.Clear();
                                                break;
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                    }
                                }
                                try
                                {
                                    // Travel-agent bookings need a new block from GETBLOCKNO. All
                                    // other bookings simply get RmAVAIL = 1.
                                    if (TrvAgentInd == 1)
                                    {
                                        string crAgentName = "STADM";
                                        crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID=@CompanyId AND (TRV_AGENT_NM LIKE '" + crAgentName + "' OR TRV_AGENT_NM LIKE 'DRANOVIA%') AND PARTY_TY_ID='C'";
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                        cmdTran.CommandText = crSql;
                                        // ExecuteScalar returns the first matching agent id. When
                                        // nothing matches, Convert.ToString gives an empty string,
                                        // and GETBLOCKNO is then searched with an empty agent id.
                                        crTrvAgentCode = Convert.ToString(cmdTran.ExecuteScalar());
                                        cmdTran.Parameters.Clear();
                                        // An empty RTY means only the room type filters the
                                        // blocks. Passing false for blnUsrOvrBlk means no fallback
                                        // block is used. The reservation number lets GETBLOCKNO
                                        // leave this booking's own rows out of the block totals.
                                        // BlockType is filled through ref and tested below.
                                        RmAVAIL = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), crRooms, ref RmsToCrtBk, cmdTran, false, ref BlockType, rsvNo.ToString());
                                        // 0 means some night had no suitable block. This path logs
                                        // the error response and returns at once.
                                        if (RmAVAIL == 0)
                                        {
                                            crResult = "Travel Agent Block Not Available";
                                            objDb.wsCloseConnection(false, true);
                                            objxmldocument = oExceptionHandling.crError(rmname, crResult, crTknNo, crTimeSpan);
                                            crResult = objxmldocument.InnerXml.ToString();

                                            try
                                            {
                                                ClsDataBaseLog oLog = new ClsDataBaseLog();
                                                oLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                                            }
                                            catch (Exception exc)
                                            {
                                            }

                                            lnRetVal = 0;
                                            return lnRetVal;
                                        }
                                    }
                                    else
                                        RmAVAIL = 1;
                                }
                                catch (Exception exp)
                                {
                                    // The connection is closed with (false, true) before the
                                    // rethrow. The outer catch then builds the error response from
                                    // the exception text.
                                    objDb.wsCloseConnection(false, true);
                                    throw;
                                }

                            }

                            // When the request gives no currency, the company's base currency is
                            // used.
                            if (crCurrency == null)
                            {
                                crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyId";
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                                cmdTran.CommandText = crSql;
                                crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                                cmdTran.Parameters.Clear();
                            }

                            if (RmsToCrtBk != 0)
                            {
                                try
                                {
                                    //CHECK FOR ROOM REQUIRED MORE THAN THE BLOCKED ROOM MEANS ADDITIONAL
                                    //CHECK HE ROOM AVAILABILITY
                                    if (crRooms > OldNoOfRooms)
                                    {
                                        // Extra rooms are checked against house availability for
                                        // bookings that are not travel-agent bookings, and for
                                        // agent blocks of type 3 or 4. For other agent block types
                                        // this check is skipped and the block availability already
                                        // checked by GETBLOCKNO stands. A false result from
                                        // GETPOSITION ends with "Rooms Not Available".
                                        if (TrvAgentInd != 1 || BlockType == 3 || BlockType == 4)
                                        {
                                            if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", 1, cmdTran))
                                            {
                                                objDb.wsCloseConnection(false, true);
                                                objxmldocument = oExceptionHandling.crError(rmname, "Rooms Not Available ", crTknNo, crTimeSpan);
                                                crResult = objxmldocument.InnerXml.ToString();
                                                lnRetVal = 0;
                                                return lnRetVal;
                                            }
                                        }
                                    }

                                    // The amended reservation is written with the chosen block
                                    // number RmAVAIL. Its returned id becomes both the method
                                    // result and the type-3 id in the response.
                                    crID = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, RmAVAIL, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog);
                                    lnRetVal = crID;
                                    // The connection is closed with (true, false) before the
                                    // response XML is built. If building the XML throws, the catch
                                    // below calls wsCloseConnection(false, true) again and
                                    // replaces crResult with an error.
                                    objDb.wsCloseConnection(true, false);

                                    // objxmldocument is still the empty document created at the
                                    // start, so ChildNodes[0] is null and InsertBefore adds the
                                    // declaration as the first node. The root then gets Success
                                    // and HotelReservations, then HotelReservation, ResGlobalInfo
                                    // and HotelReservationIDs.
                                    objxmldocument.InsertBefore(objxmldocument.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), objxmldocument.ChildNodes[0]);

                                    XmlElement myElement = objxmldocument.CreateElement("OTA_HotelResNotifRS");//create the node
                                    myElement.SetAttribute("ResResponseType", "Committed"); //Add the attribute
                                    myElement.SetAttribute("EchoToken", crTknNo);
                                    myElement.SetAttribute("TimeStamp", crTimeSpan);
                                    myElement.SetAttribute("Target", "Production");
                                    myElement.SetAttribute("Version", "1.000");
                                    objxmldocument.AppendChild(myElement);
                                    XmlElement SuccessNode = objxmldocument.CreateElement("Success");
                                    myElement.AppendChild(SuccessNode);
                                    XmlElement HotelReservation = objxmldocument.CreateElement("HotelReservations");
                                    myElement.AppendChild(HotelReservation);
                                    XmlElement HotelReservationPMS = objxmldocument.CreateElement("HotelReservation");
                                    HotelReservation.AppendChild(HotelReservationPMS);
                                    XmlElement ResGlobalInfo = objxmldocument.CreateElement("ResGlobalInfo");
                                    HotelReservationPMS.AppendChild(ResGlobalInfo);
                                    XmlElement HotelReservationIDs = objxmldocument.CreateElement("HotelReservationIDs");
                                    ResGlobalInfo.AppendChild(HotelReservationIDs);//append
                                    XmlElement ResID;
                                    ResID = objxmldocument.CreateElement("HotelReservationID");
                                    // Two ids are returned: type "8" carries the incoming unique
                                    // id and type "3" the id from CREATECRRES_MultiRow.
                                    ResID.SetAttribute("ResID_Type", "8");
                                    ResID.SetAttribute("ResID_Value", criHResId);
                                    HotelReservationIDs.AppendChild(ResID);
                                    ResID = objxmldocument.CreateElement("HotelReservationID");
                                    ResID.SetAttribute("ResID_Type", "3");
                                    ResID.SetAttribute("ResID_Value", crID.ToString());
                                    HotelReservationIDs.AppendChild(ResID);
                                    crResult = objxmldocument.InnerXml.ToString();
                                }
                                catch (Exception exp)
                                {
                                    objDb.wsCloseConnection(false, true);

                                    // Known failure texts are matched against exp.ToString(),
                                    // which includes inner exceptions and stack text. The first
                                    // match wins, so the order of tests matters. The upper-cased
                                    // tests ignore case and the others do not. Anything unmatched
                                    // becomes "Reservation Error".
                                    if (exp.ToString().Contains("Block Rooms not available"))
                                        crResult = "Block Rooms not available in Travel Agent Block";
                                    else if (exp.ToString().Contains("ROOMS NOT AVAILABLE"))
                                        crResult = "Rooms Not Available";
                                    else if (exp.ToString().Contains("ERROR: PAX CAN NOT"))
                                        crResult = "Pax can not be zero";
                                    else if (exp.ToString().Contains("Tariff is not available for the selected Rate Type"))
                                        crResult = "Tariff is not available for the selected Rate Type";
                                    else if (exp.ToString().Contains("The request was aborted: The operation has timed out"))
                                        crResult = "The operation has timed out";
                                    else if (exp.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                                        crResult = "PMS PROPERTY CONNECTION FAILED";
                                    else if (exp.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                                        crResult = "TIMEOUT EXPIRED";
                                    else if (exp.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                                        crResult = "DEADLOCKED ON LOCK RESOURCES";
                                    else if (exp.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                                        crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                                    else if (exp.ToString().Contains("The process cannot access the file"))
                                        crResult = "Reservation Error";
                                    else
                                        crResult = "Reservation Error";


                                    // Unlike the outer catch, this one logs the mapped XML
                                    // response and not the raw exception message.
                                    objxmldocument = oExceptionHandling.crError(rmname, crResult, crTknNo, crTimeSpan);
                                    crResult = objxmldocument.InnerXml.ToString();

                                    try
                                    {
                                        ClsDataBaseLog oLog = new ClsDataBaseLog();
                                        oLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                                    }
                                    catch (Exception exc)
                                    {
                                    }

                                    lnRetVal = 0;
                                }
                            }
                            else
                            {
                                // Reached when RmsToCrtBk is 0. Like the other failures it closes
                                // with (false, true), stores an error response and logs it.
                                crResult = "Rooms Not Available";
                                objDb.wsCloseConnection(false, true);
                                objxmldocument = oExceptionHandling.crError(rmname, crResult, crTknNo, crTimeSpan);
                                crResult = objxmldocument.InnerXml.ToString();

                                try
                                {
                                    ClsDataBaseLog oLog = new ClsDataBaseLog();
                                    oLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                                }
                                catch (Exception exc)
                                {
                                }

                                lnRetVal = 0;
                            }
                            break;
                        default:
                            // Statuses other than 1, 2 and 3 are refused. 5, 8 and 9 name the
                            // state, and any other value is reported as not found.
                            if ((resvStCd) == 5)
                            {
                                crResult = "Reservation already completed";
                            }
                            else if ((resvStCd) == 8)
                            {
                                crResult = "Reservation already noshow";
                            }
                            else if ((resvStCd) == 9)
                            {
                                crResult = "Reservation already cancelled";
                            }
                            else
                            {
                                crResult = "Reservation Not Found";
                            }
                            objDb.wsCloseConnection(false, true);
                            objxmldocument = oExceptionHandling.crError(rmname, crResult, crTknNo, crTimeSpan);
                            crResult = objxmldocument.InnerXml.ToString();
                            lnRetVal = 0;

                            try
                            {
                                ClsDataBaseLog oLog = new ClsDataBaseLog();
                                oLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                            catch (Exception exc)
                            {
                            }

                            break;
                    }
                  
                }
                else
                {

                    // No FO_RESERVE row matched the company, unique id and optional line id.
                    crResult = "Reservation Not Found";
                    objDb.wsCloseConnection(false, true);
                    objxmldocument = oExceptionHandling.crError(rmname, crResult, crTknNo, crTimeSpan);
                    crResult = objxmldocument.InnerXml.ToString();
                    lnRetVal = 0;

                    try
                    {
                        ClsDataBaseLog oLog = new ClsDataBaseLog();
                        oLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                    }
                    catch (Exception exc)
                    {
                    }
                }
            }
            catch (Exception exp)
            {
                // This catch gets exceptions from the lookup, from the block release and from the
                // rethrow in the travel-agent step. It maps them with the same text tests as the
                // inner catch and logs exp.Message rather than the mapped response. It does not
                // call wsCloseConnection itself.
                if (((exp).ToString().Contains("Block Rooms not available")))
                {
                    crResult = "Block Rooms not available in Travel Agent Block";
                }
                else if ((((exp).ToString()).Contains("ROOMS NOT AVAILABLE")))
                {
                    crResult = "Rooms Not Available";
                }
                else if ((((exp).ToString()).Contains("ERROR: PAX CAN NOT")))
                {
                    crResult = "Pax can not be zero";
                }
                else if (((exp).ToString().Contains("Tariff is not available for the selected Rate Type")))
                {
                    crResult = "Tariff is not available for the selected Rate Type";
                }
                else if (((exp).ToString().Contains("The request was aborted: The operation has timed out")))
                {
                    crResult = "The operation has timed out";
                }
                else if (((exp).ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED")))
                {
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                }
                else if (((exp).ToString().ToUpper().Contains("TIMEOUT EXPIRED")))
                {
                    crResult = "TIMEOUT EXPIRED";
                }
                else if (((exp).ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES")))
                {
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                }
                else if (((exp).ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED")))
                {
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                }
                else if (((exp).ToString().Contains("The process cannot access the file")))
                {
                    crResult = "Reservation Error";
                }
                else
                {
                    crResult = "Reservation Error";
                }
                objxmldocument = oExceptionHandling.crError(rmname, crResult, crTknNo, crTimeSpan);
                crResult = objxmldocument.InnerXml.ToString();
                try
                {
                    ClsDataBaseLog oLog = new ClsDataBaseLog();
                    oLog.fnCreateLogtoDB(exp.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception exc)
                {
                }

                lnRetVal = 0;
            }

            // This is 0 for every path that did not reach CREATECRRES_MultiRow successfully.
            return lnRetVal;
        }

        /// <summary>
        /// Gives year/month/day with month and day padded to two digits, so the third month and
        /// seventh day give "/03/07" after the year. The year is written as Year.ToString() without
        /// padding.
        /// </summary>
        private string fnCustomDateFormat(System.DateTime dtDate)
        {
            string sMonth = "";
            string sDay = "";

            sMonth = dtDate.Month.ToString();

            sDay = dtDate.Day.ToString();

            if (sMonth.Length == 1)
                sMonth = "0" + sMonth;

            if (sDay.Length == 1)
                sDay = "0" + sDay;


            return dtDate.Year.ToString() + "/" + sMonth + "/" + sDay;

        }

        /// <summary>
        /// Returns the PLAN_ID of the tariff row for the company, room type, rate type and currency
        /// whose FROM_DT to TO_DT range contains the arrival day. Convert.ToString turns a missing
        /// row into an empty string.
        /// </summary>
        private string getPlanTrf(string crCpId, string crRmTyId, string crRtCd, string crCurId, System.DateTime crArrv, SqlCommand cmdTran)
        {
            string vPlanCode = string.Empty;
            try
            {
                // The date is written day or month first as IsDBool says and split on '/';
                // Substring(2, 2) keeps the two-digit year. For example, "07/03/2031" gives the
                // parts "07", "03" and "31".
                string[] crDate = crArrv.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                // Cuts the four-digit year down to its last two digits.
                if (crDate[2].Length > 2)
                    crDate[2] = crDate[2].Substring(2, 2);
                if (crDate[0].Length == 1)
                    crDate[0] = ("0" + crDate[0]);
                if (crDate[1].Length == 1)
                    crDate[1] = ("0" + crDate[1]);

                // Whichever order IsDBool picked, the parts are rearranged so that vPlanCode is
                // always two-digit year, month, day. With IsDBool true, the parts "07", "03" and
                // "31" give "310307".
                if (IsDBool == true)
                {

                    vPlanCode = crDate[2] + crDate[1] + crDate[0];
                }
                else
                {
                    vPlanCode = crDate[2] + crDate[0] + crDate[1];
                }

                crSql = "SELECT PLAN_ID FROM FO_ROOM_TYPE_TARIFF WHERE COMPANY_ID = @CompanyId AND ROOM_TY_ID = @RoomTypeId AND RATE_TY_ID=@RateTypeId  AND CURRENCY_ID=@CurrencyId AND @PlanCode BETWEEN FROM_DT AND TO_DT";
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", crCpId.Trim());
                cmdTran.Parameters.AddWithValue("@RoomTypeId", crRmTyId.Trim());
                cmdTran.Parameters.AddWithValue("@RateTypeId", crRtCd.Trim());
                cmdTran.Parameters.AddWithValue("@CurrencyId", crCurId.Trim());
                cmdTran.Parameters.AddWithValue("@PlanCode", vPlanCode);
                cmdTran.CommandText = crSql;
                string planCode = Convert.ToString(cmdTran.ExecuteScalar());
                cmdTran.Parameters.Clear();
                return planCode;
            }
            catch (Exception ex)
            {
                // Rethrows the exception to the caller. No plan code is returned on failure.
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when the arrival date is on or after FO_CONTROL's CUR_DT for the company,
        /// that is when DATEDIFF is 0 or more. Arriving one day before CUR_DT gives -1 and false.
        /// Any exception also gives false. Unlike crChkAccDtTrans, it opens and closes its own
        /// connection through objDb and does not use a transaction command.
        /// </summary>
        public bool crChkAccDt_(DateTime ArrDt, string crCompanyID)
        {
            try
            {
                string Chkarr = "";
                // The arrival date is formatted as yyyy-mm-dd and placed inside the SQL text as a
                // literal. CUR_DT is converted with style 101 before the day difference is taken.
                Chkarr = wsInit.csDate.wFormatDate(ArrDt, wsInit.csDate.wDateFormat.yyyy_mm_dd, false);
                string sSql = "SELECT DATEDIFF(DAY,CONVERT(VARCHAR,CUR_DT,101),'" + Chkarr + "') FROM FO_CONTROL WHERE COMPANY_ID = '" + crCompanyID.Trim().Replace("'", "''") + "'";
                objDb.wsOpenConnection(crConString);
                int ret = objDb.wsGetInt(sSql);
                objDb.wsCloseConnection();
                if (ret < 0)
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the same arrival-against-CUR_DT test on the caller's transaction command. If no
        /// FO_CONTROL row exists, ExecuteScalar returns null, Convert.ToInt32 gives 0, and the
        /// result is true. Errors give false.
        /// </summary>
        public bool crChkAccDtTrans(DateTime ArrDt, string crCompanyID, SqlCommand sCmd)
        {
            try
            {
                string Chkarr = "";
                Chkarr = wsInit.csDate.wFormatDate(ArrDt, wsInit.csDate.wDateFormat.yyyy_mm_dd, false);
                string sSql = "SELECT DATEDIFF(DAY,CONVERT(VARCHAR,CUR_DT,101),'" + Chkarr + "') FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";
                int ret = 0;
                sCmd.Parameters.Clear();
                sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                sCmd.CommandText = sSql;
                ret = Convert.ToInt32(sCmd.ExecuteScalar());
                sCmd.Parameters.Clear();
                if (ret < 0)
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Returns true only when no FO_RESERVE row with a status other than 9 has this company,
        /// unique id and line id. It returns false when wsGetVal yields a non-empty value, and also
        /// on any exception, so a failed query reads as a duplicate. Null arguments are compared as
        /// empty strings, and single quotes are doubled before they go into the SQL text.
        /// </summary>
        private bool wsChkDuplicateRec_Multi(string strCmpID, string strUniqId, string lineId)
        {
            try
            {
                string Chkrec = "";
                Chkrec = " SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID='" + (strCmpID ?? "").Replace("'", "''") + "' AND O_NM='" + (strUniqId ?? "").Replace("'", "''") + "' AND RESERVE_STATUS != 9 AND O_NM_LINE='" + (lineId ?? "").Replace("'", "''") + "'";
                objDb.wsOpenConnection(crConString);
                string vno = objDb.wsGetVal(Chkrec);
                objDb.wsCloseConnection();
                if (vno != "")
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same duplicate test on the caller's command, but without the line id, so any active line
        /// under the unique id counts. With no row, ExecuteScalar gives null, Convert.ToString
        /// gives "", and the result is true. Exceptions return false.
        /// </summary>
        private bool wsChkDuplicateRec(string strCmpID, string strUniqId, SqlCommand sCmd)
        {
            try
            {
                string Chkrec = "";
                Chkrec = " SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID=@CompanyId AND O_NM=@UniqueId AND RESERVE_STATUS != 9";
                sCmd.Parameters.Clear();
                sCmd.Parameters.AddWithValue("@CompanyId", strCmpID ?? "");
                sCmd.Parameters.AddWithValue("@UniqueId", strUniqId ?? "");
                sCmd.CommandText = Chkrec;
                string vno = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.Parameters.Clear();
                if (vno != "")
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        // THIS FUNCITON CHECKS FOR BOTH TYPE OF BLOCK AND RETURN BLOCK NO ACCODINGLY AND WHETHER ROOMS ARE AVAILABLE IN THE BLOCK
        // IF ALL THE DATES ARE NOT COVERED IN ONE BLOCK 
        private int GETBLOCKNO(DateTime ADT, DateTime DDT, string TID, string RTY, string RMTY, int Rms, ref int RMSAVAIL, SqlCommand cmdTra, bool blnUsrOvrBlk, ref int BlockType, string ReserveNo)
        {
            // SQL DATEDIFF gives the number of nights, and each night gets one entry in
            // nightBlocks. A stay of three nights checks the arrival day and the next two days.
            // The departure day is never checked, because ADT moves forward one day at the end of
            // each pass.
            crSql = "SELECT DATEDIFF(DAY,'" + (wsInit.csDate.wFormatDate(ADT, wsInit.csDate.wDateFormat.yyyy_mm_dd)) + "','" + (wsInit.csDate.wFormatDate(DDT, wsInit.csDate.wDateFormat.yyyy_mm_dd)) + "')";
            cmdTra.Parameters.Clear();
            cmdTra.CommandText = crSql;
            int noDays = Convert.ToInt32(cmdTra.ExecuteScalar());
            string[] nightBlocks = new string[noDays];
            for (int i = 0; i < noDays; i++)
            {
                int blkPosRms = 0;
                int avl = 0;
                String Blk = string.Empty;
                // Finds the agent's blocks that cover the night being checked and have STATUS_IND
                // 1. A non-empty RTY and a non-empty RMTY each add their own ROOM_TY_ID condition,
                // so if both are given they must be equal for any row to match.
                crSql = "SELECT RM_BLK_NO,ROOM,ISNULL(BLK_TYPE,0) AS BLK_TYPE FROM FO_RM_BLK WHERE COMPANY_ID=@CompanyId  " +
                "AND '" + (wsInit.csDate.wFormatDate(ADT, wsInit.csDate.wDateFormat.yyyy_mm_dd)) + "' BETWEEN FR_DT AND TO_DT " +
                "AND  TRV_AGENT_ID =@AgentId AND STATUS_IND IN(1)";
                cmdTra.Parameters.Clear();
                cmdTra.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                cmdTra.Parameters.AddWithValue("@AgentId", TID ?? "");

                if (RTY != "" && RTY != null)
                {
                    crSql += " AND ROOM_TY_ID=@Rty";
                    cmdTra.Parameters.AddWithValue("@Rty", RTY);
                }
                if (RMTY != "")
                {
                    crSql += " AND ROOM_TY_ID=@Rmty";
                    cmdTra.Parameters.AddWithValue("@Rmty", RMTY ?? "");
                }
                DataTable dt = new DataTable();
                cmdTra.CommandText = crSql;
                SqlDataReader myReader = cmdTra.ExecuteReader();
                dt.Load(myReader);
                cmdTra.Parameters.Clear();

                if (dt.Rows.Count != 0)
                {
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        // Sums ROOM in the block's position rows for that night, and this total is
                        // treated as the block's available rooms. With RMTY, rows with TRN_TYPE
                        // '9' are left out. With ReserveNo, this reservation's own rows are
                        // excluded, so an amendment does not compete with itself.
                        crSql = "SELECT ISNULL(SUM(ROOM),0) AS ROOMS FROM FO_RM_BLK_POS  " +
                        "WHERE COMPANY_ID=@CompanyId  AND STATUS_DT ='" + (wsInit.csDate.wFormatDate
                            (ADT, wsInit.csDate.wDateFormat.yyyy_mm_dd)) + "' AND RM_BLK_NO=@BlkNo";
                        cmdTra.Parameters.Clear();
                        cmdTra.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                        cmdTra.Parameters.AddWithValue("@BlkNo", dt.Rows[j]["RM_BLK_NO"].ToString().Trim());
                        if (RMTY != "")
                        {
                            crSql += " AND ROOM_TY_ID=@Rmty AND TRN_TYPE !='9'";
                            cmdTra.Parameters.AddWithValue("@Rmty", RMTY ?? "");
                        }
                        if (ReserveNo != "")
                        {
                            crSql += " AND RES_NO !=@ReserveNo ";
                            cmdTra.Parameters.AddWithValue("@ReserveNo", ReserveNo ?? "");
                        }

                        cmdTra.CommandText = crSql;
                        blkPosRms = Convert.ToInt32(cmdTra.ExecuteScalar());
                        cmdTra.Parameters.Clear();
                        // Blocks of type 3 or 4 are also limited by free rooms in the house. If
                        // the night lies inside the old stay and the times, room type and room
                        // count are unchanged, the requested count is taken as available.
                        // Otherwise avl is the smaller of the block figure and TOT_ROOMS minus
                        // booked rooms. For example, 20 total and 17 booked leave 3 free, so with
                        // a block figure of 5, avl is 3.
                        if (dt.Rows[j]["BLK_TYPE"].ToString().Trim() == "3" || dt.Rows[j]["BLK_TYPE"].ToString().Trim() == "4")
                        {
                            if ((ADT >= dtOldArrDt) && (ADT <= dtOldDeptDt) && (OldArrTime == ccArrTm) && (OldDeptTime == ccDeptTm) && (OldRmTypeID == crRoomType.Trim()) && (Rms == OldNoOfRooms))
                            {
                                avl = Rms;
                            }
                            else
                            {
                                clsCommonData cObj = new clsCommonData();
                                crSql = "SELECT ISNULL(T1_IND,0) AS T1_IND FROM YYINTM0105 WHERE COMPANY_ID = @CompanyId";
                                cmdTra.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                cmdTra.CommandText = crSql;
                                // T1_IND from YYINTM0105 is passed to fnGetBookedRoomsTrans as
                                // sAutCnTrn. Its meaning is not visible here.
                                int sAutCnTrn = Convert.ToInt16(cmdTra.ExecuteScalar());
                                cmdTra.Parameters.Clear();
                                crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND,ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyId";
                                cmdTra.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                cmdTra.CommandText = crSql;
                                SqlDataReader myReader1 = cmdTra.ExecuteReader();
                                DataTable dtTempPS = new DataTable();
                                dtTempPS.Load(myReader1);
                                cmdTra.Parameters.Clear();
                                // Needs an FO_CONTROL row for the company. Without one, Rows[0]
                                // throws and the exception goes to the caller.
                                int roomConnInd1 = Convert.ToInt16(dtTempPS.Rows[0]["CONNECT_IND"].ToString().Trim());
                                int n6Ind1 = Convert.ToInt16(dtTempPS.Rows[0]["N6_IND"].ToString().Trim());
                                string pDate1 = ADT.ToString("yyyy-MM-dd");
                                int bookedRooms = cObj.fnGetBookedRoomsTrans(crCompanyID, RMTY, cmdTra, sAutCnTrn, pDate1, n6Ind1, roomConnInd1, "", 1);
                                crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID=@CompanyId AND ROOM_TY_ID=@Rmty AND A_IND IS NULL";
                                cmdTra.Parameters.Clear();
                                cmdTra.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                cmdTra.Parameters.AddWithValue("@Rmty", RMTY ?? "");
                                cmdTra.CommandText = crSql;
                                int totRooms = Convert.ToInt16(cmdTra.ExecuteScalar());
                                cmdTra.Parameters.Clear();
                                int freeHouseRms = totRooms - bookedRooms;
                                if (freeHouseRms > blkPosRms)
                                    avl = blkPosRms;
                                else
                                    avl = freeHouseRms;
                            }

                        }
                        else
                            avl = blkPosRms;

                        if (avl > 0)
                        {
                            // A block qualifies for the night when it has availability and its
                            // available figure reaches the requested rooms. Qualifying block
                            // numbers are joined with commas.
                            if (avl >= Rms)
                            {
                                if (Blk == "")
                                    Blk = dt.Rows[j]["RM_BLK_NO"].ToString().Trim();
                                else
                                    Blk = Blk + "," + dt.Rows[j]["RM_BLK_NO"].ToString().Trim();
                            }
                        }

                        // BlockType is overwritten for every row, so it ends as the type of the
                        // last row of the last night checked, whether or not that block qualified.
                        // The caller tests it for 3 or 4.
                        BlockType = Convert.ToInt16(dt.Rows[j]["BLK_TYPE"].ToString().Trim());
                    }
                    // With blnUsrOvrBlk set, the first block found for the night is used even when
                    // none had enough rooms.
                    if (blnUsrOvrBlk)
                    {
                        if (Blk == "")
                            Blk = dt.Rows[0]["RM_BLK_NO"].ToString().Trim();
                    }
                }
                else
                {
                    RMSAVAIL = 0;
                    return RMSAVAIL;
                }
                // One night without a qualifying block fails the whole stay. Both the return value
                // and RMSAVAIL become 0, and the caller treats that as no block.
                if (Blk == "")
                {
                    RMSAVAIL = 0;
                    return RMSAVAIL;
                }
                nightBlocks[i] = Blk;
                ADT = ADT.AddDays(1);
            }
            int RoomBlockNo = 0;

            // For more than one night, clsBookingRTR.GetBlkNo chooses a block number from the
            // per-night comma lists. For a single night, the first block listed is used, so
            // "12,15" gives 12.
            if (nightBlocks.Length > 1)
                RoomBlockNo = clsBookingRTR.GetBlkNo(nightBlocks);
            else
            {
                String[] firstNightBlocks = nightBlocks[0].ToString().Trim().Split(',');
                RoomBlockNo = Convert.ToInt32(firstNightBlocks[0].Trim());
            }
            return RoomBlockNo;
        }
    }
}
