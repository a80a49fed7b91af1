/*
 * Creates one room-stay row of a channel-manager hotel booking inside the caller's SQL transaction
 * and leaves the XML reply in crResult. The method reads most of its inputs from shared class
 * state, such as company, channel reservation id, dates, room type, guest list and travel agent
 * flag, and dVal is the zero-based row index among totRoomStyCnt rows. On row 0 it first cancels
 * older rows of the same channel reservation that are not in crLstChmgrIds. It then checks room
 * availability or a travel agent block, calls CREATECRRES to write the reservation, and builds a
 * success document. Each failure path returns false with PMSRNO set to 0 and crResult holding an
 * error document built by objErr.crError.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Data.Sql;
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;
using System.Threading;

namespace ChannelManagerLib
{
    public partial class clsBookingCHMGR
    {
        /// <summary>
        /// Returns true only after the row is written and the success XML is built, with PMSRNO
        /// taken from wsPmrno. Every other exit sets PMSRNO to 0 so the out parameter is assigned
        /// on all paths. cmdTran is reused for every query, and its parameters are cleared before
        /// and after each one so values from one query never reach the next.
        /// </summary>
        public bool crCreateBooking_MultiRow(string crTknNo, SqlCommand cmdTran, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, out long PMSRNO, DataTable DtTariffLog, string iHotelCode, string TentativeInd)
        {
            clsGDSInterCHMGR objGDSInter = new clsGDSInterCHMGR();
            objGDSInter.crConString = crConString;
            // notifRq is the root name passed to crError for error replies, while the success
            // reply below uses OTA_HotelResModifyNotifRS as its root.
            notifRq = "OTA_HotelResNotifRS";
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlMainRoot;
            bool wsRes = true;
            bool blockFlag = false;

            clsCommonData objCMD = new clsCommonData();
            // The timestamp comes from the company's global time read through the transaction's
            // command, not from the local clock, so crTimeSpan is already set for every error
            // reply below.
            DateTime wsSysDate = Convert.ToDateTime(objCMD.fnGetGlobalTime(cmdTran, crCompanyID));
            // Hour, minute and second are zero-padded, so 9:05:03 gives "T09:05:03" after the
            // date.
            crTimeSpan = wsSysDate.ToString("yyyy-MM-dd") + "T" + wsSysDate.Hour.ToString("00") + ":" + wsSysDate.Minute.ToString("00") + ":" + wsSysDate.Second.ToString("00");

            try
            {
                // IsDBool follows the first letter of the current culture's short date pattern:
                // "dd/MM/yyyy" gives true and "M/d/yyyy" gives false. A pattern starting with any
                // other letter, such as "yyyy-MM-dd", leaves IsDBool at its earlier value.
                String shortDatePattern = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (shortDatePattern.Substring(0, 1).ToString().ToUpper() == "M")
                {
                    IsDBool = false;
                }
                else if (shortDatePattern.Substring(0, 1).ToString().ToUpper() == "D")
                {
                    IsDBool = true;
                }

                long resNo = 0;

                // Cleanup of old rows runs only for row 0, so calls with dVal of 1 or more never
                // cancel existing rows here.
                if (dVal == 0)
                {
                    if (crLstChmgrIds != null)
                    {
                        string listChkson = "";
                        for (int j = 0; j < crLstChmgrIds.Count; j++)
                        {
                            if (listChkson == "")
                                listChkson = "@ChmgrId" + j.ToString();
                            else
                                listChkson = listChkson + ",@ChmgrId" + j.ToString();
                        }
                        // A checked-in reservation stops the call before anything is cancelled,
                        // and this path returns without calling wsCloseConnection.
                        bool blnCheckIn = fnCheckInSts(cmdTran, crCompanyID.Trim(), criHResId.Trim());
                        if (blnCheckIn == true)
                        {
                            crResult = "Reservation already created, can't modified";
                            string guestyname = "";
                            guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                            xmlDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                            crResult = xmlDoc.InnerXml.ToString();
                            PMSRNO = 0;
                            return false;
                        }
                        // Selects rows of the same channel reservation in status 1, 2 or 3 whose
                        // line id is not among the ids in the current message.
                        crSql = "SELECT RESERVE_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyId AND O_NM=@ResId "
                              + " AND RESERVE_STATUS IN(1,2,3) AND O_NM_LINE NOT IN (" + listChkson + ")";
                        cmdTran.CommandText = crSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                        cmdTran.Parameters.AddWithValue("@ResId", criHResId.Trim());
                        for (int j = 0; j < crLstChmgrIds.Count; j++)
                            cmdTran.Parameters.AddWithValue("@ChmgrId" + j.ToString(), crLstChmgrIds[j].ToString());

                        SqlDataReader dr = cmdTran.ExecuteReader();
                        DataTable dt = new DataTable();
                        dt.Load(dr);
                        cmdTran.Parameters.Clear();

                        // The result of each cancellation is ignored, but an exception thrown by
                        // crCancelBooking_MultiRow propagates to the outer catch and ends the
                        // call.
                        for (int p = 0; p < dt.Rows.Count; p++)
                        {
                            bool blnCanelIds = crCancelBooking_MultiRow(criHResId.Trim(), dt.Rows[p]["RESERVE_NO"].ToString().Trim(), cmdTran, iHotelCode);
                        }
                    }
                }
                // Falls back to the company's base currency. Convert.ToString turns a missing row
                // into an empty string, so afterwards crCurrency is non-null and later rows skip
                // this lookup.
                if (crCurrency == null)
                {
                    crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID=@CompanyId";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                }

                int availBlk = 1;

                int ret = 0;
                if (availBlk != 0)
                {
                    ret = 1;
                    // With the travel agent flag set, the agent is found by a LIKE match on
                    // crGdsCode, so any wildcard characters in that code act as patterns. When no
                    // row matches, Convert.ToString yields an empty agent code.
                    if (TrvAgentInd == 1)
                    {
                        string detailName = "";
                        detailName = crGdsCode;

                        crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT (NOLOCK) WHERE COMPANY_ID=@CompanyId"
                              + " AND TRV_AGENT_NM LIKE @AgentName  AND PARTY_TY_ID='C'";
                        cmdTran.CommandText = crSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                        cmdTran.Parameters.AddWithValue("@AgentName", detailName ?? "");
                        crTrvAgentCode = Convert.ToString(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();

                        // GETBLOCKNO may update availBlk and BlockType through ref. A return of 0
                        // sends control to the "Travel Agent Block Not Available" branch, and
                        // BlockType decides below whether availability is checked.
                        ret = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), (int)crRooms, ref availBlk, cmdTran, blockFlag, ref BlockType, "");
                    }
                    else
                        ret = 1;

                    if (ret != 0)
                    {
                        crPlanCode = "";
                        try
                        {
                            // Country id is fixed at 1 for every GETPOSITION call in this method.
                            int oWSCountryID = 1;

                            if (TrvAgentInd == 0)
                            {
                                if (roomStyCnt > 1 && rmStyCntChkFlag)
                                {
                                    if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", oWSCountryID, cmdTran) == false)
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        crResult = "Rooms Not Available";
                                        string guestyname = "";
                                        guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
    
                                        xmlDoc = objErr.crError(notifRq, crResult + " 1", crTknNo, crTimeSpan);
                                        crResult = xmlDoc.InnerXml.ToString();
                                        PMSRNO = 0;
                                        return false;
                                    }
                                    // CREATECRRES receives both dVal + 1 and dVal, so row 0 passes
                                    // 1 and 0. It also receives ret, which is always 1 on the
                                    // non-agent path.
                                    resNo = CREATECRRES(crRMode, dVal + 1, cmdTran, ret, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);
                                }
                                else
                                {
                                    if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", oWSCountryID, cmdTran) == true)
                                    {
                                        resNo = CREATECRRES(crRMode, dVal + 1, cmdTran, ret, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);
                                    }
                                    else
                                    {

                                        objDb.wsCloseConnection(false, true);
                                        crResult = "Rooms Not Available";
                                        string guestyname = "";
                                        guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                                        xmlDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                                        crResult = xmlDoc.InnerXml.ToString();
                                        PMSRNO = 0;
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                // On the agent path availability is checked only for a multi-row
                                // stay with the flag set and BlockType 3 or 4. Every other block
                                // type creates the row without calling GETPOSITION.
                                if (roomStyCnt > 1 && rmStyCntChkFlag)
                                {
                                    if (BlockType == 3 || BlockType == 4)
                                    {
                                        if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", oWSCountryID, cmdTran) == false)
                                        {
                                            objDb.wsCloseConnection(false, true);
                                            crResult = "Rooms Not Available";
                                            string guestyname = "";
                                            guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                                            xmlDoc = objErr.crError(notifRq, "Rooms Not Available 1", crTknNo, crTimeSpan);
                                            crResult = xmlDoc.InnerXml.ToString();
                                            PMSRNO = 0;
                                            return false;
                                        }
                                    }
                                    resNo = CREATECRRES(crRMode, dVal + 1, cmdTran, ret, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);
                                }
                                else
                                {
                                    resNo = CREATECRRES(crRMode, dVal + 1, cmdTran, ret, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);
                                }
                            }

                            // A zero reservation number counts as failure only on the last row,
                            // for example dVal 2 of 3 rows. An earlier row with resNo 0 goes on to
                            // reply with ResID_Value "0" and return true. An error document
                            // already placed in crResult (containing "<Errors>") is kept in place
                            // of the generic "Reservation Error".
                            if (dVal == totRoomStyCnt - 1)
                            {
                                if (resNo == 0)
                                {
                                    objDb.wsCloseConnection(false, true);
                                    if (crResult == null || !crResult.Contains("<Errors>"))
                                    {
                                        xmlDoc = objErr.crError(notifRq, "Reservation Error", crTknNo, crTimeSpan);
                                        crResult = xmlDoc.InnerXml.ToString();
                                    }
                                    PMSRNO = 0;
                                    return false;
                                }
                            }

                            #region Nightly Ind
                            // Reads the Z1_IND flag for this company, hotel and channel. When it
                            // is 1, the reply also carries the BLOCK_ROOM_NO of the reservation
                            // matched by wsRefNo.
                            int ResRmInd = 0;
                            string cancelWithHold = "";
                            try
                            {
                                crSql = "SELECT ISNULL(Z1_IND,0) AS ResRmInd FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@CompanyId  "
                                      + "AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmId AND A_IND=1";
                                cmdTran.CommandText = crSql;
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                cmdTran.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
                                cmdTran.Parameters.AddWithValue("@CmId", crGdsCode ?? "");
                                // When no row matches, ExecuteScalar returns null and ToString
                                // throws. The catch below then leaves ResRmInd at 0 and no RoomNo
                                // element is written, so failures in this region never fail the
                                // booking.
                                ResRmInd = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                                cmdTran.Parameters.Clear();

                                if (ResRmInd == 1)
                                {
                                    string wswithholRef = " SELECT BLOCK_ROOM_NO FROM FO_RESERVE (NOLOCK) WHERE Company_id=@CompanyId "
                                                        + "AND  O_NM=@RefNo";
                                    cmdTran.CommandText = wswithholRef;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                                    cmdTran.Parameters.AddWithValue("@RefNo", wsRefNo.Trim());
                                    // Convert.ToString turns a missing reservation into an empty
                                    // string, which then becomes an empty RoomNo element.
                                    cancelWithHold = Convert.ToString(cmdTran.ExecuteScalar());
                                    cmdTran.Parameters.Clear();
                                }
                            }
                            catch (Exception wsEx)
                            {
                                // Only the parameters are reset. The booking continues, and
                                // ResRmInd keeps whatever value it had before the exception.
                                cmdTran.Parameters.Clear();
                            }
                            #endregion

                            // xmlDoc is still the empty document created at the start, because
                            // every path that replaced it has already returned. ChildNodes[0] is
                            // null, so InsertBefore appends the XML declaration as the first node.
                            xmlDoc.InsertBefore(xmlDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xmlDoc.ChildNodes[0]);
                            xmlMainRoot = xmlDoc.CreateElement("OTA_HotelResModifyNotifRS");
                            xmlMainRoot.SetAttribute("ResResponseType", "Committed");

                            xmlMainRoot.SetAttribute("EchoToken", crTknNo);
                            xmlMainRoot.SetAttribute("TimeStamp", crTimeSpan);
                            xmlMainRoot.SetAttribute("Target", "Production");
                            xmlMainRoot.SetAttribute("Version", "1.000");
                            xmlDoc.AppendChild(xmlMainRoot);

                            // Success and HotelReservations are direct children of the root.
                            // HotelReservation, ResGlobalInfo and HotelReservationIDs then nest
                            // one inside the other.
                            xmlMainRoot = xmlDoc.CreateElement("Success");
                            xmlDoc.DocumentElement.AppendChild(xmlMainRoot);
                            xmlMainRoot = xmlDoc.CreateElement("HotelReservations");

                            xmlDoc.DocumentElement.AppendChild(xmlMainRoot);
                            XmlElement xmlMainRoot1 = xmlDoc.CreateElement("HotelReservation");
                            xmlMainRoot.AppendChild(xmlMainRoot1);
                            XmlElement xmlMainRoot2 = xmlDoc.CreateElement("ResGlobalInfo");
                            xmlMainRoot1.AppendChild(xmlMainRoot2);
                            XmlElement xmlMainRoot3 = xmlDoc.CreateElement("HotelReservationIDs");
                            xmlMainRoot2.AppendChild(xmlMainRoot3);

                            // Two ids are returned: ResID_Type 8 carries the channel reservation
                            // id criHResId, and ResID_Type 3 carries the number returned by
                            // CREATECRRES.
                            XmlElement xmlMainRoot4 = xmlDoc.CreateElement("HotelReservationID");
                            xmlMainRoot4.SetAttribute("ResID_Type", "8");
                            xmlMainRoot4.SetAttribute("ResID_Value", criHResId);
                            xmlMainRoot3.AppendChild(xmlMainRoot4);

                            xmlMainRoot4 = xmlDoc.CreateElement("HotelReservationID");
                            xmlMainRoot4.SetAttribute("ResID_Type", "3");
                            xmlMainRoot4.SetAttribute("ResID_Value", resNo.ToString());
                            xmlMainRoot3.AppendChild(xmlMainRoot4);

                            // The Room element is added under HotelReservation, next to
                            // ResGlobalInfo, only when the flag read above was 1.
                            if (ResRmInd == 1)
                            {
                                XmlElement xmlMainRoot5 = xmlDoc.CreateElement("Room");
                                xmlMainRoot1.AppendChild(xmlMainRoot5);
                                XmlElement xmlMainRoot6 = xmlDoc.CreateElement("RoomNo");
                                xmlMainRoot6.InnerText = cancelWithHold;
                                xmlMainRoot5.AppendChild(xmlMainRoot6);
                            }
                            crResult = xmlDoc.InnerXml.ToString();
                            // PMSRNO is taken from the wsPmrno field, not from resNo.
                            PMSRNO = wsPmrno;
                            return true;
                        }
                        catch (TimeoutException timeoutex)
                        {
                            objDb.wsCloseConnection(false, true);
                            crResult = "Timeout Expired";
                            string guestyname = "";
                            guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                            xmlDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                            crResult = xmlDoc.InnerXml.ToString();

                            try
                            {
                                CommonFunction.ClsDataBaseLog clog = new CommonFunction.ClsDataBaseLog();
                                clog.fnCreateLogtoDB(timeoutex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                            }
                            catch (Exception ex)
                            { }

                            PMSRNO = 0;
                            return false;
                        }
                        catch (Exception ex)
                        {
                            crResult = "The booking will be processed again...";
                            objDb.wsCloseConnection(false, true);
                            string guestyname = "";
                            guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                            xmlDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                            crResult = xmlDoc.InnerXml.ToString();

                            try
                            {
                                CommonFunction.ClsDataBaseLog clog = new CommonFunction.ClsDataBaseLog();
                                clog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                            }
                            catch (Exception ex1)
                            { }

                            PMSRNO = 0;
                            return false;
                        }
                    }
                    else
                    {
                        // Reached when GETBLOCKNO returns 0. The error reply itself, not an
                        // exception message, is what gets written to the database log.
                        crResult = "Travel Agent Block Not Available";
                        objDb.wsCloseConnection(false, true);
                        string guestyname = "";
                        guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                        xmlDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = xmlDoc.InnerXml.ToString();

                        try
                        {
                            CommonFunction.ClsDataBaseLog clog = new CommonFunction.ClsDataBaseLog();
                            clog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "");
                        }
                        catch (Exception ex)
                        { }

                        PMSRNO = 0;
                        return false;
                    }
                }
                else
                {
                    crResult = "Travel Agent Block Not Defined";
                    string guestyname = "";
                    guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                    objDb.wsCloseConnection(false, true);
                    xmlDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                    crResult = xmlDoc.InnerXml.ToString();

                    try
                    {
                        CommonFunction.ClsDataBaseLog clog = new CommonFunction.ClsDataBaseLog();
                        clog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "");
                    }
                    catch (Exception ex)
                    { }

                    PMSRNO = 0;
                    return false;
                }
            }
            catch (TimeoutException tx)
            {
                objDb.wsCloseConnection(false, true);
                crResult = "Timeout Expired";
                string guestyname = "";
                guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                xmlDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = xmlDoc.InnerXml.ToString();
                PMSRNO = 0;
                return false;
            }
            catch (Exception ex)
            {

                // Maps the full exception text, including inner exceptions, to a short reply, and
                // the first match wins. The first five tests are case-sensitive, while the next
                // four compare upper-cased text. For example, a SQL error saying the transaction
                // "was deadlocked on lock resources" matches "DEADLOCKED ON LOCK RESOURCES".
                // Anything unmatched becomes "Reservation Error".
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

                string guestyname = "";
                guestyname = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                xmlDoc = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = xmlDoc.InnerXml.ToString();

                try
                {
                    CommonFunction.ClsDataBaseLog clog = new CommonFunction.ClsDataBaseLog();
                    // The log records the raw ex.Message rather than the mapped reply, and a
                    // failure of the logger is swallowed.
                    clog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception ex1)
                { }

                PMSRNO = 0;
                return false;
            }
        }       
    }
}
