/*
 * Applies a modification sent by a channel manager to a reservation that is already stored,
 * working inside the caller's SqlCommand transaction, and leaves the reply XML in crResult. The
 * method finds the stored rows by company and external reservation id (criHResId), optionally
 * narrowed to one line by crChmgrResId, and stops if fnCheckInSts reports true. When dVal is 0 it
 * first cancels any stored lines whose line id is absent from crLstChmgrIds. For stored statuses 1
 * to 3 it releases the old room block and re-checks allocation if the dates, arrival time or room
 * type changed, then calls CREATECRRES and builds an OTA_HotelResModifyNotifRS success document.
 * Other exits build an error document through clsException.crError and return 0, so instance
 * fields such as crArrival, crDeparture, wsPmrno, crResult and IsDBool carry state between this
 * method and its helpers.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CommonFunction;
using System.Threading;

namespace ChannelManagerLib
{
    public partial class clsBookingCHMGR
    {
        /// <summary>
        /// Returns wsPmrno (the stored RESERVE_NO) on success and 0 on every failure, with crResult
        /// holding the matching XML either way. updtResr, roomStyCnt, totRoomStyCnt, dVal and
        /// DtTariffLog are forwarded to CREATECRRES, and iHotelCode is forwarded to
        /// crCancelBooking_MultiRow.
        /// </summary>
        public long crAmendBookingMultiRow(string crTknNo, SqlCommand cmdTran, Boolean updtResr, int roomStyCnt, int totRoomStyCnt,Boolean rmStyCntChkFlag,int dVal,DataTable DtTariffLog,string iHotelCode,string ResStatus)
        {
            // Each error document and the success root element use this name.
            string functionName = "OTA_HotelResModifyNotifRS";
            clsException ClsException = new clsException();
            XmlDocument xDoc = new XmlDocument();
            XmlElement xRoot;
            clsCommonData objData = new clsCommonData();
            // sDate also goes straight into UPDATE_DT when a room block is released further down.
            string sDate = objData.fnGetGlobalTime(cmdTran, crCompanyID);
            DateTime dt = Convert.ToDateTime(sDate);
            // The timestamp uses zero-padded hour, minute and second, so 09:05:03 is written as
            // "09:05:03". It comes from the global time lookup rather than the local clock, and every
            // later error and success response reuses it.
            crTimeSpan = dt.ToString("yyyy-MM-dd") + "T" + dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00");
            clsGDSInterCHMGR Booking = new clsGDSInterCHMGR();
            Booking.crConString = crConString;
            // This local is the return value; callers treat 0 as failure.
            Int64 crPmrNo = 0;
            string bNoLst = "";
            // sNo receives BLOCK_SNO from the stored row, and an empty value means there is no
            // block to release.
            string sNo = "";
            // These snapshots keep the requested dates, because crArrival and crDeparture are
            // overwritten with the stored dates before the change check compares them.
            DateTime mrArrival = crArrival;
            DateTime mrDeparture = crDeparture;

            try
            {
                int BlkFlg = 0;
                int BlkSts = 0;
                // The first letter of the culture's short date pattern sets IsDBool. For example,
                // "M/d/yyyy" gives false and "dd/MM/yyyy" gives true. A pattern such as
                // "yyyy-MM-dd" matches neither test, so the field keeps its earlier value.
                string sDateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (sDateFormat.Substring(0, 1).ToString().ToUpper() == "M")
                {
                    IsDBool = false;
                }
                else if(sDateFormat.Substring(0, 1).ToString().ToUpper() == "D")
                {
                    IsDBool = true;
                }
                Int64 amtCrCrsNo = 0;
                // amtCrRevNo receives the stored RESERVE_NO. It is used in the block-clearing
                // update and is passed as text to GETBLOCKNO.
                Int64 amtCrRevNo = 0;
                

                /*Unique Id Null OR Empty Check*/
                try
                {
                    // A blank id returns an error stamped with the local clock instead of
                    // crTimeSpan. If criHResId is null, Trim throws, the empty catch below ignores
                    // it, and execution continues to the next step.
                    if (criHResId.Trim()=="")
                    {
                        string crCurTime = DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00");
                        crResult = "Unique Id should not be empty";
                        string P_GUEST_NAME = "";
                        // This expression reads crResGuest[0], so it needs at least one guest in
                        // the incoming message.
                        P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                        xDoc = ClsException.crError(functionName, crResult, crTknNo, crCurTime);
                        crResult = xDoc.InnerXml.ToString();
                        // Returning 0 signals failure; crResult already holds the error XML.
                        return crPmrNo = 0;
                    }
                }
                catch (Exception ex)
                {

                }

                /* Modify Reservation*/
                int iStat = 1;
                Boolean isWaitList = false;

                try
                {
                    // This count only decides whether the not-found error is prepared; the full
                    // row is read again in the next query.
                    crSql = "SELECT COUNT(*) FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND O_NM=@O_NM ";
                    cmdTran.CommandText = crSql;
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                    cmdTran.Parameters.AddWithValue("@O_NM", criHResId.Trim());
                    // The count is converted with ToInt16, so it must fit in a short.
                    int intResCnt = Convert.ToInt16(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                    // This branch has no return, so the method goes on. The next SELECT then finds
                    // no rows and reaches the final "Reservation Not Found" branch, which rebuilds
                    // crResult.
                    if (intResCnt == 0)
                    {
                        crResult = "Reservation Not Found";
                        string P_GUEST_NAME = "";
                        P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                        objDb.wsCloseConnection(false, true);
                        xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                        crResult = xDoc.InnerXml.ToString();
                        CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                        objLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                        crPmrNo = 0;
                    }
                }
                catch (Exception ex)
                { 

                }

                // A true result rejects the change. Unlike most error exits, this one neither
                // closes objDb's connection nor writes a database log.
                Boolean isInCheck = fnCheckInSts(cmdTran, crCompanyID.Trim(), criHResId.Trim());

                if (isInCheck)
                {
                    crResult = "Reservation already created, can't modified";
                    string P_GUEST_NAME = "";
                    P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                    xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                    crResult = xDoc.InnerXml.ToString();
                    crPmrNo = 0;
                    return crPmrNo;
                }

                int resStatus = 0;

                //SELECT DATA FROM FO_RESERVE for PMS Cancel
                cmdTran.Parameters.Clear();
                // Parameters were cleared just before, so this command carries only the company
                // and reservation id, plus the line id when one is given.
                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                cmdTran.Parameters.AddWithValue("@O_NM", criHResId.Trim());
                crSql = "SELECT * FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND O_NM=@O_NM ";
                // The O_NM_LINE filter and its parameter are added only when crChmgrResId is
                // non-empty. Without it, every line of the reservation is returned and row 0 alone
                // drives the rest of the method.
                if (crChmgrResId != null && crChmgrResId != "")
                {
                    crSql = crSql + " AND O_NM_LINE=@O_NM_LINE";
                    cmdTran.Parameters.AddWithValue("@O_NM_LINE", crChmgrResId);
                }
                cmdTran.CommandText = crSql;
                // Loading the reader into a DataTable reads it to the end, so cmdTran can run the
                // next statement.
                SqlDataReader dr1 = cmdTran.ExecuteReader();
                DataTable dtResCancel = new System.Data.DataTable();
                dtResCancel.Load(dr1);
                cmdTran.Parameters.Clear();

                
                /*dVal Check RESIDS and Cancel Additional Rooms*/
                if (dVal == 0)
                {
                    // This cleanup runs only for the call with dVal 0, and only when the incoming
                    // list of line ids is non-null.
                    if (crLstChmgrIds != null)
                    {
                        string crIds = "";
                        cmdTran.Parameters.Clear();
                        // Builds one placeholder per id. For example, ids "A" and "B" give crIds
                        // "@LINE_ID0,@LINE_ID1" with a parameter bound to each name.
                        for (int i = 0; i < crLstChmgrIds.Count; i++)
                        {
                            if (crIds == "")
                            {
                                crIds = "@LINE_ID" + i.ToString();
                            }
                            else
                            {
                                crIds = crIds + ",@LINE_ID" + i.ToString();
                            }
                            cmdTran.Parameters.AddWithValue("@LINE_ID" + i.ToString(), crLstChmgrIds[i].ToString());
                        }

                        // Selects the stored lines of the same reservation that the incoming
                        // message no longer lists.
                        crSql = "SELECT RESERVE_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND O_NM=@O_NM  AND O_NM_LINE NOT IN (" + crIds + ")";
                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                        cmdTran.Parameters.AddWithValue("@O_NM", criHResId.Trim());
                        cmdTran.CommandText = crSql;
                        dr1 = cmdTran.ExecuteReader();
                        DataTable dtResCan = new DataTable();
                        dtResCan.Load(dr1);
                        cmdTran.Parameters.Clear();
                        // These cancellations run before the status switch, so they happen even if
                        // the status check later rejects the change.
                        for (int i = 0; i < dtResCan.Rows.Count; i++)
                        {
                            // Each surplus line is cancelled through crCancelBooking_MultiRow, and
                            // its boolean result is not checked.
                            bool crSuc = crCancelBooking_MultiRow(criHResId.Trim(), dtResCan.Rows[i]["RESERVE_NO"].ToString().Trim(), cmdTran,iHotelCode);
                        }
                    }
                }

                /*-----------------------------------------------*/

                if (dtResCancel.Rows.Count != 0)
                {
                    // The status comes from row 0 only. Statuses 1–3 continue; 5, 8 and 9 are
                    // rejected with their own messages, and any other value is reported as not
                    // found.
                    resStatus = Convert.ToInt32(dtResCancel.Rows[0]["RESERVE_STATUS"]);
                    switch (resStatus)
                    {
                        case 1://Reservation Status
                        case 2://Tentative Status
                        case 3://Waiting Status
                            {
                            /*--------------------BLOCK UPDATE FIRST--------------------*/
                                crCrsNo = Convert.ToInt32(dtResCancel.Rows[0]["R_NO"]);
                                // RESERVE_NO is converted through its string form and must parse
                                // as an Int32.
                                amtCrRevNo = Convert.ToInt32(dtResCancel.Rows[0]["RESERVE_NO"].ToString());
                                wsPmEno = crCrsNo;
                                // wsPmrno becomes the method's return value on success. It is also
                                // the REG_BLOCK_NO used when visitor position rows are deleted.
                                wsPmrno = amtCrRevNo;
                                bNoLst = dtResCancel.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim();
                                // The stored dates replace the requested ones for the comparison
                                // below. mrArrival and mrDeparture still hold the requested
                                // values.
                                crArrival = Convert.ToDateTime(dtResCancel.Rows[0]["ARRIVAL_DT"]);
                                crDeparture = Convert.ToDateTime(dtResCancel.Rows[0]["DEPARTURE_DT"]);
                                sNo = dtResCancel.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                OldArrTime = dtResCancel.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                                OldDeptTime = dtResCancel.Rows[0]["DEPARTURE_TM"].ToString().Trim();
                                OldGuestPartyName=dtResCancel.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                                // OldNoOfRooms is compared with crRooms later to decide whether
                                // availability must be checked.
                                OldNoOfRooms = Convert.ToInt32(dtResCancel.Rows[0]["RESERVE_ROOMS"].ToString());
                                OldRmTypeID = dtResCancel.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                                // The flag is reset here and set to true only after an existing
                                // block has been released.
                                isRoomReAllocate=false;
                                string P_GUEST_NAME = "";
                                // Block release and reallocation run when arrival date, departure
                                // date, arrival time (stored versus ccArrTm) or room type differ.
                                // Departure time and room count are not compared. For example, the
                                // same dates with a stored type "DLX" and a requested "STD" enter
                                // the branch. When nothing differs, BlkFlg stays 0 and iStat stays
                                // 1.
                                if (!(mrArrival == crArrival && mrDeparture == crDeparture && (OldArrTime == ccArrTm) && (OldRmTypeID == crRoomType.Trim())))
                                {
                                    
                                    #region
                                    // Restores the requested dates so GETBLOCKNO, GETPOSITION and
                                    // CREATECRRES work with the new stay.
                                    crArrival = mrArrival;
                                    crDeparture = mrDeparture;

                                    // Runs only when the stored row has a block serial number.
                                    if (sNo != "")
                                    {
                                        string Narr = "Block Cancelled by " + crUser + " booking";
                                        // Marks the old block with status 9 and a narration naming
                                        // crUser, stamped with the global time fetched earlier.
                                        crSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@NARRATION, UPDATE_BY=@UPDATE_BY, UPDATE_DT='" + sDate + "' WHERE COMPANY_ID=@COMPANY_ID AND  BLOCK_SNO=" + dtResCancel.Rows[0]["BLOCK_SNO"].ToString().Trim() + "";
                                        cmdTran.CommandText = crSql;
                                        cmdTran.Parameters.Clear();
                                        cmdTran.Parameters.AddWithValue("@NARRATION", Narr);
                                        cmdTran.Parameters.AddWithValue("@UPDATE_BY", crGdsCode ?? "");
                                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();

                                        // Removes the FO_ROOM_POS rows with TRN_IND 4 that belong
                                        // to the released block.
                                        crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @COMPANY_ID AND REG_BLOCK_NO = " + sNo + " AND TRN_IND = 4";
                                        cmdTran.CommandText = crSql;
                                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();

                                        // Detaches the block from the reservation row so that
                                        // CREATECRRES starts without it.
                                        crSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE COMPANY_ID = @COMPANY_ID AND RESERVE_NO=" + amtCrRevNo + "";
                                        cmdTran.CommandText = crSql;
                                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();

                                        isRoomReAllocate = true;
                                        

                                        // Rate Code Deleted from Visitor Pos
                                        try
                                        {
                                            int ConInd = 0;
                                            // A missing CONNECT_IND is read as 0 because of the
                                            // ISNULL.
                                            crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID";
                                            cmdTran.CommandText = crSql;
                                            cmdTran.Parameters.Clear();
                                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                            ConInd = Convert.ToInt16(cmdTran.ExecuteScalar());
                                            
                                            // For CONNECT_IND 4 or 1, deletes the reservation's
                                            // visitor position rows. @COMPANY_ID is still bound
                                            // from the SELECT above because the parameters were
                                            // not cleared in between. Any failure in this block is
                                            // ignored.
                                            if (ConInd == 4 || ConInd == 1)
                                            {
                                                crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @COMPANY_ID AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " + wsPmrno + "";
                                                cmdTran.CommandText = crSql;
                                                cmdTran.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                        // Clears the parameters whether or not the visitor
                                        // deletion ran or failed.
                                        cmdTran.Parameters.Clear();
                                    }

                                    /*-----------------------Check for Allocation & New Allocation----------------------*/
                                    try
                                    {
                                        // When Travel Agent Only Allocate the Rooms
                                        if (TrvAgentInd == 1)
                                        {
                                            // The travel agent is looked up with crGdsCode as a
                                            // LIKE pattern that has no wildcards added, so it
                                            // matches by exact name unless the code itself
                                            // contains % or _.
                                            string trvId = crGdsCode;
                                            crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID AND TRV_AGENT_NM LIKE @TRV_AGENT_NM  AND PARTY_TY_ID='C'";
                                            cmdTran.CommandText = crSql;
                                            cmdTran.Parameters.Clear();
                                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                            cmdTran.Parameters.AddWithValue("@TRV_AGENT_NM", trvId ?? "");
                                            // ExecuteScalar returns null when no agent matches,
                                            // and Convert.ToString turns that into an empty
                                            // string, so the Trim in the next call does not fail.
                                            crTrvAgentCode = Convert.ToString(cmdTran.ExecuteScalar());
                                            cmdTran.Parameters.Clear();

                                            // GETBLOCKNO may change iStat and BlockType through
                                            // ref. A result of 0 means no usable block and ends
                                            // the request. The stored reservation number is passed
                                            // as text.
                                            BlkFlg = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), crRooms, ref iStat, cmdTran, isWaitList, ref BlockType, amtCrRevNo.ToString());
                                            if (BlkFlg == 0)
                                            {
                                                crResult = "Travel Agent Block Not Available";
                                                P_GUEST_NAME = "";
                                                P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                                objDb.wsCloseConnection(false, true);
                                                xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                                                crResult = xDoc.InnerXml.ToString();

                                                try
                                                {
                                                    CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                                                    objLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                                                }
                                                catch (Exception ex)
                                                {}
                                                // Returns after the error XML is built and the log
                                                // attempt is made; a failed log write is ignored.
                                                return crPmrNo = 0;
                                            }
                                        }
                                        else
                                            BlkFlg = 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure during allocation closes the connection and
                                        // rethrows. The outer catch then turns the message into
                                        // the error reply.
                                        objDb.wsCloseConnection(false, true);
                                        throw;
                                    }
                                        #endregion
                                }

                                // When the message carries no currency, the company's base
                                // currency is used.
                                if (crCurrency == null)
                                {
                                    crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID=@COMPANY_ID";
                                    cmdTran.CommandText = crSql;
                                    cmdTran.Parameters.Clear();
                                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID.Trim());
                                    crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                                    cmdTran.Parameters.Clear();
                                }

                                string PMSResultString = "";
                                // ssw is always 1 here and is passed to GETPOSITION as is.
                                int ssw = 1;
                                // iStat starts at 1 and is changed only by GETBLOCKNO, so only the
                                // travel-agent path can lead to the "Rooms Not Available" branch
                                // below.
                                if (iStat != 0)
                                {
                                    //finally create reservation
                                    try
                                    {
                                        /////*-----------------------Check for Allocation & New Allocation----------------------*/
                                        if (crRooms > OldNoOfRooms)
                                        {
                                            // On the travel-agent path, the position check runs
                                            // only for BlockType 3 or 4.
                                            if (TrvAgentInd != 1 || BlockType == 3 || BlockType == 4)
                                            {

                                                // A false result means the requested rooms are not
                                                // free for the new dates and type.
                                                if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", ssw, cmdTran) == false)
                                                {
                                                    objDb.wsCloseConnection(false, true);
                                                    xDoc = ClsException.crError(functionName, "Rooms Not Available ", crTknNo, crTimeSpan);
                                                    crResult = xDoc.InnerXml.ToString();
                                                    P_GUEST_NAME = "";
                                                    P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                                    return crPmrNo = 0;
                                                }
                                            }
                                        }
                                        /////*---------------------------------------------------------*/
                                        amtCrCrsNo = CREATECRRES(crRMode, dVal + 1, cmdTran, BlkFlg, true, "", crTknNo, updtResr,roomStyCnt,totRoomStyCnt,dVal,DtTariffLog,"");
                                        crPmrNo = amtCrCrsNo;
                                        // The success path closes with (true, false); the error
                                        // paths use (false, true).
                                        objDb.wsCloseConnection(true, false);

                                        #region
                                        //CREATE XML FOR N I
                                        xDoc.InsertBefore(xDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xDoc.ChildNodes[0]);
                                        // Apart from the processing instruction, this root is the
                                        // document's only top-level node; the reply is assembled
                                        // under it.
                                        xRoot = xDoc.CreateElement("OTA_HotelResModifyNotifRS");
                                        xRoot.SetAttribute("ResResponseType", "Committed");
                                        xRoot.SetAttribute("EchoToken", crTknNo);
                                        xRoot.SetAttribute("TimeStamp", crTimeSpan);
                                        xRoot.SetAttribute("Target", "Production");
                                        xRoot.SetAttribute("Version", "1.000");

                                        xDoc.AppendChild(xRoot);//add body node 

                                        //Craete CONTENT NODE FIRST
                                        XmlElement xPayload = xDoc.CreateElement("Success");
                                        // Success and HotelReservations are siblings directly
                                        // under the root.
                                        xRoot.AppendChild(xPayload);

                                        XmlElement xHotelRes = xDoc.CreateElement("HotelReservations");
                                        xRoot.AppendChild(xHotelRes);

                                        XmlElement xHotelRess = xDoc.CreateElement("HotelReservation");
                                        xHotelRes.AppendChild(xHotelRess);

                                        XmlElement xresGlobal = xDoc.CreateElement("ResGlobalInfo");
                                        xHotelRess.AppendChild(xresGlobal);

                                        XmlElement xHotelResIds = xDoc.CreateElement("HotelReservationIDs");
                                        xresGlobal.AppendChild(xHotelResIds);

                                        XmlElement xHotelResId = xDoc.CreateElement("HotelReservationID");
                                        // The first ID echoes the channel manager's reservation id
                                        // with type "8".
                                        xHotelResId.SetAttribute("ResID_Type", "8");
                                        xHotelResId.SetAttribute("ResID_Value", criHResId);
                                        xHotelResIds.AppendChild(xHotelResId);

                                        xHotelResId = xDoc.CreateElement("HotelReservationID");
                                        // The second ID carries the number returned by CREATECRRES
                                        // with type "3". The value returned by the method is
                                        // different.
                                        xHotelResId.SetAttribute("ResID_Type", "3");
                                        xHotelResId.SetAttribute("ResID_Value", crPmrNo.ToString());
                                        xHotelResIds.AppendChild(xHotelResId);

                                        // crResult receives the whole success XML, including the
                                        // processing instruction.
                                        crResult = xDoc.InnerXml.ToString();
                                        // The method returns the stored reservation number, not
                                        // the value returned by CREATECRRES.
                                        crPmrNo = wsPmrno;

                                        #endregion

                                    }
                                   
                                    catch (Exception ex)
                                    {
                                        // The full exception text is matched against known
                                        // phrases, and the first match picks the short message.
                                        // Some tests upper-case the text first and so ignore case.
                                        // For example, "Timeout expired" matches the "TIMEOUT
                                        // EXPIRED" test, while the tests before it look for
                                        // exact-case phrases.
                                        objDb.wsCloseConnection(false, true);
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
                                            // A file-access failure gives the same generic message
                                            // as any unmatched exception.
                                            crResult = "Reservation Error";
                                        }
                                        else
                                        {
                                            crResult = "Reservation Error";
                                        }

                                        // The error XML replaces any partial success XML built
                                        // before the failure.
                                        P_GUEST_NAME = "";
                                        P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                        xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                                        crResult = xDoc.InnerXml.ToString();

                                        try
                                        {
                                            CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                                            // The log records ex.Message, not the XML sent back.
                                            objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                                        }
                                        catch (Exception exp)
                                        {}
                                        // Any failure after allocation, including inside
                                        // CREATECRRES, returns 0 once the connection has been
                                        // closed.
                                        return crPmrNo = 0;
                                    }

                                }
                                else
                                {
                                    #region
                                    // Reached only when GETBLOCKNO set iStat to 0.
                                    crResult = "Rooms Not Available";
                                    P_GUEST_NAME = "";
                                    P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                    objDb.wsCloseConnection(false, true);
                                    xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                                    crResult = xDoc.InnerXml.ToString();
                                    try
                                    {
                                        CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                                        objLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                                    }
                                    catch (Exception ex)
                                    { }
                                    return crPmrNo = 0;
                                    #endregion
                                }
                                // Success leaves the switch here and reaches the final return,
                                // which yields wsPmrno.
                                break;
                            }
                        // Status 5 is rejected, as the message says, as an already completed
                        // reservation.
                        case 5:
                            {
                                crResult = "Reservation already completed";
                                string P_GUEST_NAME = "";
                                P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                objDb.wsCloseConnection(false, true);
                                xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                                crResult = xDoc.InnerXml.ToString();
                                try
                                {
                                    CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                                    objLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                                }
                                catch (Exception ex)
                                { }

                                return crPmrNo = 0;
                            }
                        // Status 8 is rejected, as the message says, as an already no-show
                        // reservation.
                        case 8:
                            {
                                crResult = "Reservation already noshow";
                                string P_GUEST_NAME = "";
                                P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                objDb.wsCloseConnection(false, true);
                                xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                                crResult = xDoc.InnerXml.ToString();

                                try
                                {
                                    CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                                    objLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                                }
                                catch (Exception ex)
                                { }
                                return crPmrNo = 0;
                            }
                        // Status 9 is rejected, as the message says, as an already cancelled
                        // reservation.
                        case 9:
                            {
                                crResult = "Reservation already cancelled";
                                string P_GUEST_NAME = "";
                                P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                objDb.wsCloseConnection(false, true);
                                xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                                crResult = xDoc.InnerXml.ToString();
                                try
                                {
                                    CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                                    objLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                                }
                                catch (Exception ex)
                                { }
                                return crPmrNo = 0;
                            }
                        // Any status not listed above is answered as not found.
                        default:
                            {
                                crResult = "Reservation Not Found";
                                string P_GUEST_NAME = "";
                                P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                                objDb.wsCloseConnection(false, true);
                                xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                                crResult = xDoc.InnerXml.ToString();
                                try
                                {
                                    CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                                    objLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                                }
                                catch (Exception ex)
                                { }
                                return crPmrNo = 0;
                            }
                    }

                }
                else // Reservation Not Found
                {
                    // Reached when the SELECT returns no rows, for example when the id is unknown
                    // or the given line id does not exist.
                    crResult = "Reservation Not Found";
                    string P_GUEST_NAME = "";
                    P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                    objDb.wsCloseConnection(false, true);
                    xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                    crResult = xDoc.InnerXml.ToString();
                    try
                    {
                        CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                        objLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex)
                    { }
                    return crPmrNo = 0;
                }
            }

            catch (Exception ex)
            {
               // Uses the same phrase-to-message mapping as the inner catch. This catch does not
               // close the connection itself; only the allocation failure path closed it before
               // rethrowing.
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

                    // This expression also reads crResGuest[0]; if that throws here, the exception
                    // leaves the method.
                    string P_GUEST_NAME = "";
                    P_GUEST_NAME = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                    xDoc = ClsException.crError(functionName, crResult, crTknNo, crTimeSpan);
                    crResult = xDoc.InnerXml.ToString();

                    try
                    {
                        CommonFunction.ClsDataBaseLog objLog = new CommonFunction.ClsDataBaseLog();
                        // As in the inner catch, the raw exception message is logged, not the XML.
                        objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception exp)
                    { }

                // Every caught exception ends with a return value of 0.
                return crPmrNo = 0;
            }

            // Reached only by the break after a successful CREATECRRES. At that point crPmrNo
            // holds wsPmrno.
            return crPmrNo;
           
            
        }
    }
}
