/*
 * Amends an existing channel-manager reservation inside a caller-supplied SQL command and answers
 * with an OTA modify-notification XML string. The reservation is looked up by company and incoming
 * unique id, and only statuses 1, 2 or 3 go on to be amended; other statuses, a missing row or an
 * empty id produce an error document instead. When the stay dates, arrival time or room type
 * differ from the stored row, the old room block is cancelled and its forecast rows deleted, and
 * travel-agent bookings then get a new block from GETBLOCKNO. Added rooms are checked with
 * GETPOSITION before CREATECRRES writes the amendment, wsCloseConnection(true, false) is called,
 * and the success XML is built. Outcomes travel through shared fields: crResult ends up holding
 * the XML (success or error), and the method returns the reservation number or 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using CommonFunction;

namespace ChannelManagerLib
{
    public partial class clsBookingCHMGR
    {
        #region "Booking"
        /// <summary>
        /// Returns the stored RESERVE_NO on success and 0 on every failure, with crResult holding
        /// the response XML either way. crTknNo is echoed as EchoToken, and cmdTran is reused for
        /// every statement, with its parameters cleared between them. updtResr, roomStyCnt,
        /// totRoomStyCnt, DtTariffLog and TentativeInd are only forwarded to CREATECRRES. dVal is
        /// passed to it twice, once as dVal + 1 and once unchanged.
        /// </summary>
        public long crAmendBooking(string crTknNo, SqlCommand cmdTran, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, DataTable DtTariffLog, string TentativeInd)
        {
            // Used as the root element name of every error document built by crError.
            String functionName = "OTA_HotelResModifyNotifRS";
            clsException objExcept = new clsException();

            // Stays empty on the success path until the declaration and root are added. Error
            // paths replace it with the document that crError returns.
            XmlDocument doc = new XmlDocument();

            XmlElement createRoot;

            // The requested dates are copied here because crArrival and crDeparture are later
            // overwritten with the stored dates for the change check. These copies are what get
            // restored afterwards.
            DateTime dtArrival = crArrival;
            DateTime dtDeparture = crDeparture;

            clsCommonData objCmnDt = new clsCommonData();
            // The company's global time is read through the same command. It is used as UPDATE_DT
            // when a block is cancelled and, reformatted, as the response TimeStamp.
            String dtNow = objCmnDt.fnGetGlobalTime(cmdTran, crCompanyID);
            DateTime ascDt = Convert.ToDateTime(dtNow);

            // The time parts are zero-padded. For example, 9:05:07 becomes "T09:05:07".
            crTimeSpan = ascDt.ToString("yyyy-MM-dd") + "T" + ascDt.Hour.ToString("00") + ":" + ascDt.Minute.ToString("00") + ":" + ascDt.Second.ToString("00");

            clsGDSInterCHMGR objGDSCH;
            objGDSCH = new clsGDSInterCHMGR();
            objGDSCH.crConString = crConString;
            // Stays 0 on every failure path. It is set to RESERVE_NO once the reservation row is
            // found.
            long pmrno = 0;

            try
            {

                int pmblock = 0;
                int pmblockTA = 0;
                // The first letter of the current culture's short date pattern sets IsDBool. A
                // pattern such as "M/d/yyyy" gives false, and "dd/MM/yyyy" (upper-cased to "D")
                // gives true. A pattern such as "yyyy-MM-dd" matches neither case and leaves
                // IsDBool unchanged.
                string locCulture = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;

                switch (locCulture.Substring(0, 1).ToString().ToUpper())
                {
                    case "M":
                        IsDBool = false;
                        break;
                    case "D":
                        IsDBool = true;
                        break;
                }

                Int64 rno = 0;

                try
                {
                    // An empty or blank unique id ends the call with 0. The error document here is
                    // stamped with the local DateTime.Now rather than crTimeSpan.
                    if (criHResId.Trim() == "")
                    {
                        string timeSpanNow = DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00");
                        crResult = "Unique Id should not be empty";
                        string paxnm = "";
                        paxnm = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                        doc = objExcept.crError(functionName, crResult, crTknNo, timeSpanNow);
                        crResult = doc.InnerXml.ToString();
                        return pmrno = 0;
                    }
                }
                catch (Exception err)
                {
                }

                // Finds the reservation whose O_NM equals the incoming unique id, reading with
                // NOLOCK. Only the first returned row is used below.
                crSql = "SELECT * FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND O_NM=@O_NM ";
                cmdTran.CommandText = crSql;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                cmdTran.Parameters.AddWithValue("@O_NM", criHResId.Trim());
                SqlDataReader rd = cmdTran.ExecuteReader();
                // The whole result is loaded into a table before the command is reused for the
                // following statements.
                DataTable dttable = new DataTable();
                dttable.Load(rd);
                cmdTran.Parameters.Clear();

                if (dttable.Rows.Count != 0)
                {
                    // RESERVE_STATUS picks the branch, and RESERVE_NO becomes both pmrno and
                    // wsPmrno. wsPmrno keeps this number so it can be restored after CREATECRRES
                    // overwrites pmrno.
                    int Sts = Convert.ToInt16(dttable.Rows[0]["RESERVE_STATUS"].ToString());
                    rno = Convert.ToInt64(dttable.Rows[0]["RESERVE_NO"].ToString());

                    wsPmEno = Convert.ToInt64(dttable.Rows[0]["R_NO"].ToString());

                    pmrno = rno;
                    wsPmrno = pmrno;

                    // Only these three statuses are amended. Status 5, 8 and 9 get specific
                    // messages in the else branch, and any other value is reported as not found.
                    if (Sts == 1 || Sts == 2 || Sts == 3)
                    {
                        // The company base currency is loaded only when crCurrency is null. An
                        // empty string is kept as it is.
                        if (crCurrency == null)
                        {
                            crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID";
                            cmdTran.CommandText = crSql;
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                            crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                            cmdTran.Parameters.Clear();
                        }
                        // Passed to CREATECRRES unchanged as an empty string.
                        string Wsdt = "";
                        
                         {
                            // position is handed to GETPOSITION. roomblock and BookforBlock go to
                            // GETBLOCKNO, which may change roomblock through its ref parameter.
                            int position = 1;

                            int roomblock = 1;
                            bool BookforBlock = false;
                            if (roomblock != 0)
                            {
                                try
                                {
                                    // The stored stay details go into the Old* fields. crArrival
                                    // and crDeparture hold the stored dates only until the
                                    // comparison below.
                                    crArrival = Convert.ToDateTime(dttable.Rows[0]["ARRIVAL_DT"]);
                                    crDeparture = Convert.ToDateTime(dttable.Rows[0]["DEPARTURE_DT"]);
                                    OldBlockSno = dttable.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                    OldArrTime = dttable.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                                    OldDeptTime = dttable.Rows[0]["DEPARTURE_TM"].ToString().Trim();
                                    OldGuestPartyName = dttable.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                                    OldNoOfRooms = Convert.ToInt32(dttable.Rows[0]["RESERVE_ROOMS"].ToString());
                                    OldRmTypeID = dttable.Rows[0]["ROOM_TY_ID"].ToString().Trim();

                                    //Checking Block Date Change
                                    isRoomReAllocate = false;
                                    // The block is kept only when arrival date, departure date,
                                    // arrival time (ccArrTm) and room type all match the stored
                                    // row. For example, the same dates with a different room type
                                    // take the else branch. Departure time and guest name are not
                                    // compared. When nothing changed, isRoomReAllocate stays false
                                    // and no block work is done.
                                    if (dtArrival == crArrival && dtDeparture == crDeparture && OldArrTime == ccArrTm && OldRmTypeID == crRoomType.Trim())
                                    {

                                    }
                                    else
                                    {
                                        // Puts the requested dates back so that the block search
                                        // and CREATECRRES use the new stay.
                                        crArrival = dtArrival;
                                        crDeparture = dtDeparture;

                                        // Cancellation runs only when the reservation was attached
                                        // to a block.
                                        if (OldBlockSno != "")
                                        {
                                            String cancel = "Block Cancelled by " + crUser + " booking";

                                            // Marks the old block with status 9 and a narration
                                            // naming crUser. The UPDATE_BY column gets the GDS
                                            // code, not the user.
                                            crSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@NARRATION, UPDATE_BY=@UPDATE_BY, UPDATE_DT=@UPDATE_DT WHERE COMPANY_ID=@COMPANY_ID AND  BLOCK_SNO=@BLOCK_SNO";

                                            cmdTran.CommandText = crSql;
                                            cmdTran.Parameters.Clear();
                                            cmdTran.Parameters.AddWithValue("@NARRATION", cancel);
                                            cmdTran.Parameters.AddWithValue("@UPDATE_BY", crGdsCode ?? "");
                                            cmdTran.Parameters.AddWithValue("@UPDATE_DT", dtNow ?? "");
                                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                            cmdTran.Parameters.AddWithValue("@BLOCK_SNO", dttable.Rows[0]["BLOCK_SNO"].ToString().Trim());
                                            cmdTran.ExecuteNonQuery();
                                            cmdTran.Parameters.Clear();

                                            //Delete forecast info & release rooms
                                            crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @COMPANY_ID AND REG_BLOCK_NO = @REG_BLOCK_NO AND TRN_IND = 4";
                                            cmdTran.CommandText = crSql;
                                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                            cmdTran.Parameters.AddWithValue("@REG_BLOCK_NO", OldBlockSno);
                                            cmdTran.ExecuteNonQuery();
                                            cmdTran.Parameters.Clear();

                                           // Removes the reservation's link to the cancelled
                                           // block. isRoomReAllocate then records that the block
                                           // was released.
                                           crSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE COMPANY_ID = @COMPANY_ID AND RESERVE_NO=@RESERVE_NO";
                                            cmdTran.CommandText = crSql;
                                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                            cmdTran.Parameters.AddWithValue("@RESERVE_NO", rno);
                                            cmdTran.ExecuteNonQuery();
                                            cmdTran.Parameters.Clear();

                                            isRoomReAllocate = true;

                                            try
                                            {
                                                // CONNECT_IND defaults to 0 when null. Values 1 and
                                                // 4 trigger an extra delete of 'V' rows with TRN_IND
                                                // 1. That delete is keyed by the reservation number
                                                // (wsPmrno), not the block number. Any exception in
                                                // this lookup or delete is caught here, and the
                                                // amendment carries on.
                                                int PmsConType = 0;
                                                //Check Pms Connection
                                                crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID";
                                                cmdTran.CommandText = crSql;
                                                cmdTran.Parameters.Clear();
                                                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                                PmsConType = Convert.ToInt16(cmdTran.ExecuteScalar());
                                                cmdTran.Parameters.Clear();



                                                if (PmsConType == 4 || PmsConType == 1)
                                                {
                                                    crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @COMPANY_ID AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = @REG_BLOCK_NO";
                                                    cmdTran.CommandText = crSql;
                                                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                                    cmdTran.Parameters.AddWithValue("@REG_BLOCK_NO", wsPmrno);
                                                    cmdTran.ExecuteNonQuery();
                                                    cmdTran.Parameters.Clear();
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }

                                        try
                                        {
                                            // For travel-agent bookings, the agent is the party of
                                            // type 'C' whose name matches the GDS code through
                                            // LIKE. When no row matches, ExecuteScalar gives null
                                            // and Convert.ToString turns it into an empty string.
                                            if (TrvAgentInd == 1)
                                            {
                                                String WsAgName = crGdsCode;

                                                crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND TRV_AGENT_NM LIKE @TRV_AGENT_NM  AND PARTY_TY_ID='C'";
                                                cmdTran.CommandText = crSql;
                                                cmdTran.Parameters.Clear();
                                                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                                cmdTran.Parameters.AddWithValue("@TRV_AGENT_NM", WsAgName ?? "");
                                                crTrvAgentCode = Convert.ToString(cmdTran.ExecuteScalar());
                                                cmdTran.Parameters.Clear();

                                                // Looks for a block for the new dates and room
                                                // count. A result of 0 means no block is available.
                                                // BlockType is set by reference and is checked again
                                                // before the availability test.
                                                pmblock = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), crRooms, ref roomblock, cmdTran, BookforBlock, ref BlockType, rno.ToString());
                                                if (pmblock == 0)
                                                {
                                                    crResult = "Travel Agent Block Not Available";

                                                    string paxnm = "";
                                                    paxnm = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                                                    // Every failure path inside the outer try calls
                                                    // wsCloseConnection(false, true). The (true, false)
                                                    // form is used only after CREATECRRES succeeds.
                                                    objDb.wsCloseConnection(false, true);
                                                    doc = objExcept.crError(functionName, crResult, crTknNo, crTimeSpan);
                                                    crResult = doc.InnerXml.ToString();

                                                    try
                                                    {
                                                        // The error XML is written to the database log, and
                                                        // any failure while logging is ignored so that the
                                                        // error response is still returned.
                                                        ClsDataBaseLog objDBLog = new ClsDataBaseLog();
                                                        objDBLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                    }

                                                    return pmrno = 0;
                                                }
                                            }
                                            else
                                            {
                                                // Bookings that are not from a travel agent skip the
                                                // block search and carry pmblock 1 into CREATECRRES.
                                                pmblock = 1;
                                            }

                                        }
                                        catch (Exception err)
                                        {
                                            throw;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    throw;
                                }


                                try
                                {
                                    // Availability is checked only when the room count grows. For
                                    // example, stored 2 and requested 3 is checked, while
                                    // requested 2 or 1 is not. BlockType keeps its earlier value
                                    // when no block search ran in this call.
                                    if (crRooms > OldNoOfRooms)
                                    {
                                        if (TrvAgentInd != 1 || BlockType == 3 || BlockType == 4)
                                        {
                                            // Agent bookings are checked only for BlockType 3 or
                                            // 4, and non-agent bookings always are. A false result
                                            // ends the call with "Rooms Not Available ".
                                            if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", position, cmdTran) == false)
                                            {
                                                objDb.wsCloseConnection(false, true);

                                                string paxnm = "";
                                                paxnm = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                                                doc = objExcept.crError(functionName, "Rooms Not Available ", crTknNo, crTimeSpan);
                                                crResult = doc.InnerXml.ToString();

                                                pmrno = 0;
                                                return pmrno;
                                            }
                                        }
                                    }
                                

                                    // Writes the amendment. Its return value temporarily replaces
                                    // pmrno so that it appears as the second reservation id in the
                                    // response.
                                    pmrno = CREATECRRES(crRMode, (dVal + 1), cmdTran, pmblock, true, Wsdt, crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog, TentativeInd);

                                    //Setting Response values
                                    objDb.wsCloseConnection(true, false);


                                    // doc is still empty here, so ChildNodes[0] is null and
                                    // InsertBefore appends the declaration as the first node.
                                    doc.InsertBefore(doc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), doc.ChildNodes[0]);

                                    // Root attributes of the success response. TimeStamp reuses
                                    // crTimeSpan, which was built from the company's global time.
                                    createRoot = doc.CreateElement(@"OTA_HotelResModifyNotifRS");
                                    createRoot.SetAttribute("ResResponseType", "Committed");
                                    createRoot.SetAttribute("EchoToken", crTknNo);
                                    createRoot.SetAttribute("TimeStamp", crTimeSpan);
                                    createRoot.SetAttribute("Target", "Production");
                                    createRoot.SetAttribute("Version", "1.000");

                                    doc.AppendChild(createRoot);

                                    XmlElement created;
                                    // An empty Success element is followed by the nesting
                                    // HotelReservations, HotelReservation, ResGlobalInfo and
                                    // HotelReservationIDs.
                                    created = doc.CreateElement(@"Success");
                                    createRoot.AppendChild(created);

                                    XmlElement roomavails;
                                    roomavails = doc.CreateElement(@"HotelReservations");
                                    createRoot.AppendChild(roomavails);

                                    XmlElement roomavail;
                                    roomavail = doc.CreateElement(@"HotelReservation");
                                    roomavails.AppendChild(roomavail);

                                    XmlElement propertyElm;

                                    propertyElm = doc.CreateElement(@"ResGlobalInfo");

                                    roomavail.AppendChild(propertyElm);

                                    XmlElement timespanElm;

                                    timespanElm = doc.CreateElement(@"HotelReservationIDs");
                                    propertyElm.AppendChild(timespanElm);

                                    XmlElement rateElm;

                                    // Two ids are returned. The first carries the incoming unique
                                    // id with type "8", and the second carries the CREATECRRES
                                    // result with type "3".
                                    rateElm = doc.CreateElement(@"HotelReservationID");

                                        rateElm.SetAttribute("ResID_Type", "8");
                                        rateElm.SetAttribute("ResID_Value", criHResId);
                                    timespanElm.AppendChild(rateElm);

                                    rateElm = doc.CreateElement(@"HotelReservationID");

                                        rateElm.SetAttribute("ResID_Type", "3");
                                        rateElm.SetAttribute("ResID_Value", pmrno.ToString());
                                    timespanElm.AppendChild(rateElm);

                                    // InnerXml includes the declaration added above.
                                    crResult = doc.InnerXml.ToString();

                                    // The caller receives the RESERVE_NO found in the lookup, even
                                    // if CREATECRRES returned a different number.
                                    pmrno = wsPmrno;
                                }

                                catch (Exception err)
                                {
                                    objDb.wsCloseConnection(false, true);
                                    // Matching runs against err.ToString(), which includes the
                                    // type, the stack trace and inner exception text, so a phrase
                                    // inside an inner exception also matches. The first match
                                    // wins. The first five checks are case-sensitive, and the
                                    // later ones upper-case the text first. For example, "Timeout
                                    // expired." maps to "TIMEOUT EXPIRED". The last two branches
                                    // both give "Reservation Error".
                                    if (err.ToString().Contains("Block Rooms not available"))
                                    {
                                        crResult = "Block Rooms not available in Travel Agent Block";
                                    }
                                    else if (err.ToString().Contains("ROOMS NOT AVAILABLE"))
                                    {
                                        crResult = "Rooms Not Available";
                                    }
                                    else if (err.ToString().Contains("ERROR: PAX CAN NOT"))
                                    {
                                        crResult = "Pax can not be zero";
                                    }
                                    else if (err.ToString().Contains("Tariff is not available for the selected Rate Type"))
                                    {
                                        crResult = "Tariff is not available for the selected Rate Type";
                                    }
                                    else if (err.ToString().Contains("The request was aborted: The operation has timed out"))
                                    {
                                        crResult = "The operation has timed out";
                                    }
                                    else if (err.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                                    {
                                        crResult = "PMS PROPERTY CONNECTION FAILED";
                                    }
                                    else if (err.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                                    {
                                        crResult = "TIMEOUT EXPIRED";
                                    }
                                    else if (err.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                                    {
                                        crResult = "DEADLOCKED ON LOCK RESOURCES";
                                    }
                                    else if (err.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                                    {
                                        crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                                    }
                                    else if (err.ToString().Contains("The process cannot access the file"))
                                    {
                                        crResult = "Reservation Error";
                                    }
                                    else
                                    {
                                        crResult = "Reservation Error";
                                    }

                                    string paxnm = "";
                                    paxnm = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                                    // The mapped text is wrapped in the error XML for the
                                    // response. The log records err.Message instead.
                                    doc = objExcept.crError(functionName, crResult, crTknNo, crTimeSpan);
                                    crResult = doc.InnerXml.ToString();

                                    try
                                    {
                                        ClsDataBaseLog objDBLog = new ClsDataBaseLog();
                                        objDBLog.fnCreateLogtoDB(err.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    // A failed amendment returns 0 even though the reservation was
                                    // found.
                                    pmrno = 0;
                                }
                            }
                            else
                            {
                                // Sends "Rooms Not Available" as an error response, logs it and
                                // returns 0.
                                crResult = "Rooms Not Available";
                                string paxnm = "";
                                paxnm = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                                objDb.wsCloseConnection(false, true);

                                doc = objExcept.crError(functionName, crResult, crTknNo, crTimeSpan);
                                crResult = doc.InnerXml.ToString();

                                try
                                {
                                    ClsDataBaseLog objDBLog = new ClsDataBaseLog();
                                    objDBLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                                }
                                catch (Exception ex)
                                {
                                }

                                pmrno = 0;
                            }
                        }
                        
                    }
                    else
                    {
                        // Status 5, 8 and 9 give their own messages. Any other status outside 1 to
                        // 3 reports "Reservation Not Found".
                        if (Sts == 5) { crResult = "Reservation already completed"; }
                        else if (Sts == 8) { crResult = "Reservation already noshow"; }
                        else if (Sts == 9) { crResult = "Reservation already cancelled"; }
                        else { crResult = "Reservation Not Found"; }
                        string paxnm = "";
                        paxnm = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                        objDb.wsCloseConnection(false, true);

                        doc = objExcept.crError(functionName, crResult, crTknNo, crTimeSpan);
                        crResult = doc.InnerXml.ToString();
                        pmrno = 0;
                        try
                        {
                            ClsDataBaseLog objDBLog = new ClsDataBaseLog();
                            objDBLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                else
                {
                    // No row for this company and unique id gives "Reservation Not Found", logged
                    // like the other errors.
                    crResult = "Reservation Not Found";
                    string paxnm = "";
                    paxnm = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                    objDb.wsCloseConnection(false, true);

                    doc = objExcept.crError(functionName, crResult, crTknNo, crTimeSpan);
                    crResult = doc.InnerXml.ToString();
                    pmrno = 0;
                    try
                    {
                        ClsDataBaseLog objDBLog = new ClsDataBaseLog();
                        objDBLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception err)
            {
                // Catches exceptions raised outside the inner try, such as failed queries, status
                // parsing and the rethrown errors from the block reallocation steps. The messages
                // are mapped in the same order as the inner catch. This path does not call
                // wsCloseConnection.
                if (err.ToString().Contains("Block Rooms not available"))
                {
                    crResult = "Block Rooms not available in Travel Agent Block";
                }
                else if (err.ToString().Contains("ROOMS NOT AVAILABLE"))
                {
                    crResult = "Rooms Not Available";
                }
                else if (err.ToString().Contains("ERROR: PAX CAN NOT"))
                {
                    crResult = "Pax can not be zero";
                }
                else if (err.ToString().Contains("Tariff is not available for the selected Rate Type"))
                {
                    crResult = "Tariff is not available for the selected Rate Type";
                }
                else if (err.ToString().Contains("The request was aborted: The operation has timed out"))
                {
                    crResult = "The operation has timed out";
                }
                else if (err.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                {
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                }
                else if (err.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                {
                    crResult = "TIMEOUT EXPIRED";
                }
                else if (err.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                {
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                }
                else if (err.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                {
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                }
                else if (err.ToString().Contains("The process cannot access the file"))
                {
                    crResult = "Reservation Error";
                }
                else
                {
                    crResult = "Reservation Error";
                }

                string paxnm = "";
                paxnm = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();

                doc = objExcept.crError(functionName, crResult, crTknNo, crTimeSpan);
                crResult = doc.InnerXml.ToString();

                try
                {
                    ClsDataBaseLog objDBLog = new ClsDataBaseLog();
                    // The raw exception message is logged rather than the mapped text, and logging
                    // failures are ignored.
                    objDBLog.fnCreateLogtoDB(err.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception ex)
                {
                }

                pmrno = 0;
            }
            // The single normal exit. pmrno is the stored reservation number after a success and 0
            // after any failure.
            return pmrno;

        }
        #endregion "Reservation"
    }
}
