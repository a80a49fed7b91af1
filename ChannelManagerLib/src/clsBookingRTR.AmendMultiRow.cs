/*
 * Amends one stored reservation row, found by company and criHResId, inside the caller's
 * transaction on cmdTran, and leaves either an OTA_HotelResModifyNotifRS reply or error XML in
 * crResult. It checks the id, confirms the reservation exists and that fnCheckInSts does not
 * refuse it, then loads the row. When dVal is 0 it hands each other line of the same reservation,
 * whose O_NM_LINE is not in crLstChmgrIds, to crCancelBooking_MultiRow. If the requested dates,
 * times or room type differ from the stored row, any room block is released before
 * CREATECRRES_MultiRow writes the amended booking. Queries bind values through fnSetAmendParams,
 * and fnClearAmendParams removes only "@amd" parameters, so the shared command can be reused from
 * step to step.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using CommonFunction;
using WinMail;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Returns the RESERVE_NO of the loaded row (through wsPmrno) on success and 0 on every
        /// failure, with crResult holding the matching XML. dVal controls the sibling-line pass and
        /// is passed to CREATECRRES_MultiRow both as dVal + 1 and as itself. roomStyCnt,
        /// totRoomStyCnt, updtResr and DtTariffLog are only passed through to that call.
        /// </summary>
        public long crAmendBookingMultiRow(string crTknNo, SqlCommand cmdTran, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, DataTable DtTariffLog)
        {
            // Root element name given to exc.crError, so error replies share the name of the
            // success reply built later.
            string crRES = "OTA_HotelResModifyNotifRS";
            clsException exc = new clsException();
            XmlDocument xmlDoc = new XmlDocument();
            clsCommonData objCmnData = new clsCommonData();
            // The time is read through the same transaction command. It feeds both the reply
            // TimeStamp and UPDATE_DT when a room block is released.
            String sysDate = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            DateTime dtSysDate = Convert.ToDateTime(sysDate);
            // Hour, minute and second are zero-padded, so 9:05:03 becomes "T09:05:03".
            crTimeSpan = dtSysDate.ToString("yyyy-MM-dd") + "T" + dtSysDate.Hour.ToString("00") + ":" + dtSysDate.Minute.ToString("00") + ":" + dtSysDate.Second.ToString("00");
            clsGDSInterRTR gdsInt = new clsGDSInterRTR();
            gdsInt.crConString = this.crConString;
            long RetAmend = 0;
            string oldRoomNo = "", roomBlockSNo = "";
            // Captures the requested dates before crArrival and crDeparture are overwritten with
            // the stored row's dates. The comparison later uses them, and they are restored when
            // the booking changes.
            DateTime retArrival = this.crArrival, retDeparture = this.crDeparture;
            try
            {
                int crSts;
                string fmtdatetime = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                // IsDBool follows the first letter of the current culture's short date pattern.
                // For example, "dd/MM/yyyy" starts with D and sets true, "M/d/yyyy" sets false,
                // and any other first letter leaves it unchanged.
                if (fmtdatetime.Substring(0, 1).ToString().ToUpper() == "M") //MM/dd/yyyy
                    IsDBool = false;
                else if (fmtdatetime.Substring(0, 1).ToString().ToUpper() == "D") //dd-MM-yyyy
                    IsDBool = true;
                long tmpResMaster, retAmend;
                tmpResMaster = 0; retAmend = 0;
                try
                {
                    // A blank id ends the call at once with error XML and a return of 0. Its
                    // timestamp comes from the local clock rather than sysDate.
                    if (criHResId.Trim() == "")
                    {
                        string crNowSpan = System.DateTime.Now.ToString("yyyy-MM-dd") + "T" + System.DateTime.Now.Hour.ToString("00") + ":" + System.DateTime.Now.Minute.ToString("00") + ":" + System.DateTime.Now.Second.ToString("00");
                        crResult = "Unique Id should not be empty";
                        xmlDoc = exc.crError(crRES, crResult, crTknNo, crNowSpan);
                        crResult = xmlDoc.InnerXml.ToString();
                        return RetAmend = 0;
                    }
                }
                catch (Exception ex)
                { }
                try
                {
                    // Counts the rows for this company and id. Finding none builds "Reservation
                    // Not Found" error XML and writes it to the database log.
                    crSql = "SELECT COUNT(*) FROM FO_RESERVE WHERE COMPANY_ID=@amdCompanyId AND O_NM=@amdResId ";
                    cmdTran.CommandText = crSql;
                    fnSetAmendParams(cmdTran, "@amdCompanyId", crCompanyID.Trim(), "@amdResId", criHResId.Trim());
                    // COUNT(*) comes back as an int and is narrowed to Int16 here.
                    crSts = Convert.ToInt16(cmdTran.ExecuteScalar());
                    fnClearAmendParams(cmdTran);
                    if (crSts == 0)
                    {
                        crResult = "Reservation Not Found";
                        objDb.wsCloseConnection(false, true);
                        xmlDoc = exc.crError(crRES, crResult, crTknNo, crTimeSpan);
                        crResult = xmlDoc.InnerXml.ToString();
                        ClsDataBaseLog LogDB = new ClsDataBaseLog();
                        LogDB.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                        RetAmend = 0;
                    }
                }
                catch (Exception ex)
                { }

                // When fnCheckInSts returns true, the amend is refused with error XML and 0 is
                // returned before any row is read or changed.
                bool blnResSts = fnCheckInSts(cmdTran, crCompanyID.Trim(), criHResId.Trim());
                if (blnResSts == true)
                {
                    crResult = "Reservation already created, can't modified";
                    xmlDoc = exc.crError(crRES, crResult, crTknNo, crTimeSpan);
                    crResult = xmlDoc.InnerXml.ToString();
                    RetAmend = 0;
                    return RetAmend;
                }
                int ReserveSts = 0;
                crSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID=@amdCompanyId AND O_NM=@amdResId ";
                // A non-empty crChmgrResId narrows the lookup to that single O_NM_LINE of the
                // reservation.
                if (crChmgrResId != null && crChmgrResId != "")
                {
                    crSql = crSql + " AND O_NM_LINE=@amdChmgrResId";
                }

                cmdTran.CommandText = crSql;
                // @amdChmgrResId is bound even when the SQL does not use it. A null value becomes
                // DBNull.Value inside fnSetAmendParams.
                fnSetAmendParams(cmdTran, "@amdCompanyId", crCompanyID.Trim(), "@amdResId", criHResId.Trim(), "@amdChmgrResId", crChmgrResId);
                SqlDataReader objRes = cmdTran.ExecuteReader();
                DataTable dtblRes = new DataTable();
                // All rows are copied into a DataTable so that cmdTran can run the next statement.
                // Only Rows[0] is read later.
                dtblRes.Load(objRes);
                fnClearAmendParams(cmdTran);

                if (dVal == 0)
                {
                    if (crLstChmgrIds != null)
                    {
                        String strChmgrIds = "";
                        // Builds one placeholder per id. With three ids the list is
                        // "@amdLine0,@amdLine1,@amdLine2". The "@amd" prefix lets
                        // fnClearAmendParams remove them afterwards.
                        for (int v = 0; v < crLstChmgrIds.Count; v++)
                        {
                            if (strChmgrIds == "")
                            {
                                strChmgrIds = "@amdLine" + v;
                            }
                            else
                            {
                                strChmgrIds = strChmgrIds + ",@amdLine" + v;
                            }
                        }

                        crSql = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID=@amdCompanyId AND O_NM=@amdResId" +
                            "  AND O_NM_LINE NOT IN (" + strChmgrIds + ")";

                        cmdTran.CommandText = crSql;
                        fnSetAmendParams(cmdTran, "@amdCompanyId", crCompanyID.Trim(), "@amdResId", criHResId.Trim());
                        // These values are added after fnSetAmendParams because that method clears
                        // every "@amd" parameter first. Calling it later would drop the line
                        // parameters.
                        for (int v = 0; v < crLstChmgrIds.Count; v++)
                        {
                            cmdTran.Parameters.AddWithValue("@amdLine" + v, crLstChmgrIds[v].ToString());
                        }
                        objRes = cmdTran.ExecuteReader();
                        DataTable dtblResExist = new DataTable();
                        dtblResExist.Load(objRes);
                        fnClearAmendParams(cmdTran);

                        // Each RESERVE_NO of the same O_NM whose line is absent from crLstChmgrIds
                        // is passed to crCancelBooking_MultiRow on the same transaction.
                        for (int i = 0; i < dtblResExist.Rows.Count; i++)
                        {
                            bool crOutCancelBooking = crCancelBooking_MultiRow(criHResId.Trim(), dtblResExist.Rows[i]["RESERVE_NO"].ToString().Trim(), cmdTran, crHotelCode);
                        }
                    }
                }

                if (dtblRes.Rows.Count != 0)
                {
                    ReserveSts = Convert.ToInt32(dtblRes.Rows[0]["RESERVE_STATUS"]);
                    // Only Reserve, Confirm and WaitList rows may be amended. Any other status
                    // goes to the branch that names the status in the error.
                    if (ReserveSts == (int)Room_Reservation_Status.Reserve || ReserveSts == (int)Room_Reservation_Status.Confirm || ReserveSts == (int)Room_Reservation_Status.WaitList)
                    {
                        // wsPmEno and wsPmrno keep R_NO and RESERVE_NO. wsPmrno is both the value
                        // returned on success and the key in the online-mode delete below.
                        crCrsNo = Convert.ToInt32(dtblRes.Rows[0]["R_NO"]);
                        retAmend = Convert.ToInt32(dtblRes.Rows[0]["RESERVE_NO"].ToString());
                        wsPmEno = crCrsNo;
                        wsPmrno = retAmend;

                        // The stored room, dates, times, guest name, room count and room type are
                        // saved before they are compared with the request.
                        oldRoomNo = dtblRes.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim();
                        crArrival = Convert.ToDateTime(dtblRes.Rows[0]["ARRIVAL_DT"]);
                        crDeparture = Convert.ToDateTime(dtblRes.Rows[0]["DEPARTURE_DT"]);
                        roomBlockSNo = dtblRes.Rows[0]["BLOCK_SNO"].ToString().Trim();
                        OldArrTime = dtblRes.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                        OldDeptTime = dtblRes.Rows[0]["DEPARTURE_TM"].ToString().Trim();
                        OldGuestPartyName = dtblRes.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                        OldNoOfRooms = Convert.ToInt32(dtblRes.Rows[0]["RESERVE_ROOMS"].ToString());
                        OldRmTypeID = dtblRes.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                        isRoomReAllocate = false;
                        // The times are compared as exact trimmed strings, so the same time
                        // written in a different format counts as a change and releases the block.
                        if (retArrival == crArrival && retDeparture == crDeparture && OldArrTime == ccArrTm && OldDeptTime == ccDeptTm
                            && OldRmTypeID == crRoomType.Trim())
                        {
                            //do nothing.
                        }
                        else
                        {
                            // Switches back to the requested dates, so the rest of the amend works
                            // on what was asked for rather than what was stored.
                            crArrival = retArrival; crDeparture = retDeparture;
                            // Runs only when the row holds a block. The three statements set the
                            // block to status 9, delete its FO_ROOM_POS rows with TRN_IND 4, and
                            // unlink the block from the reservation.
                            if (roomBlockSNo != "")
                            {
                                string crCanclReason = "Block Cancelled by " + crUser + " booking";
                                crSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@amdNarration, " +
                                    "UPDATE_BY=@amdGdsCode, UPDATE_DT=@amdUpdateDt WHERE COMPANY_ID=@amdCompanyId AND  BLOCK_SNO=" + dtblRes.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                cmdTran.CommandText = crSql;
                                fnSetAmendParams(cmdTran, "@amdNarration", crCanclReason, "@amdGdsCode", crGdsCode ?? "", "@amdUpdateDt", sysDate ?? "", "@amdCompanyId", crCompanyID.Trim());
                                cmdTran.ExecuteNonQuery();
                                fnClearAmendParams(cmdTran);

                                crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @amdCompanyId AND REG_BLOCK_NO = " + roomBlockSNo + " AND TRN_IND = 4";
                                cmdTran.CommandText = crSql;
                                fnSetAmendParams(cmdTran, "@amdCompanyId", crCompanyID ?? "");
                                cmdTran.ExecuteNonQuery();
                                fnClearAmendParams(cmdTran);

                                crSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE COMPANY_ID = @amdCompanyId AND RESERVE_NO=" + retAmend;
                                cmdTran.CommandText = crSql;
                                fnSetAmendParams(cmdTran, "@amdCompanyId", crCompanyID ?? "");
                                cmdTran.ExecuteNonQuery();
                                fnClearAmendParams(cmdTran);
                                // Records that the room block was released for this amend.
                                isRoomReAllocate = true;

                                //====================================================
                                //*
                                //* remove the verify ststus in online mode 
                                //* against this reservation 
                                //====================================================
                                try
                                {
                                    int modeChk = 0;
                                    // A missing CONNECT_IND reads as 0 because of ISNULL.
                                    crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID=@amdCompanyId";
                                    cmdTran.CommandText = crSql;
                                    fnSetAmendParams(cmdTran, "@amdCompanyId", crCompanyID ?? "");
                                    modeChk = Convert.ToInt16(cmdTran.ExecuteScalar());
                                    fnClearAmendParams(cmdTran);
                                    // In SingleSite or Online mode, also deletes the FO_ROOM_POS
                                    // rows with status 'V' and TRN_IND 1 whose REG_BLOCK_NO is
                                    // this reservation's wsPmrno. Any exception in this block is
                                    // caught and the amend goes on.
                                    if (modeChk == (int)clsCommon.ConnectivityMode.SingleSite || modeChk == (int)clsCommon.ConnectivityMode.Online)
                                    {
                                        crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @amdCompanyId AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = " + wsPmrno;
                                        cmdTran.CommandText = crSql;
                                        fnSetAmendParams(cmdTran, "@amdCompanyId", crCompanyID ?? "");
                                        cmdTran.ExecuteNonQuery();
                                        fnClearAmendParams(cmdTran);
                                    }
                                }
                                catch (Exception exp2)
                                { }
                            }
                        }

                        // When no currency came with the request, the company's base currency is
                        // used.
                        if (crCurrency == null)
                        {
                            crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@amdCompanyId";
                            cmdTran.CommandText = crSql;
                            fnSetAmendParams(cmdTran, "@amdCompanyId", crCompanyID.Trim());
                            crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                            fnClearAmendParams(cmdTran);
                        }

                        // RateLogSno goes to CREATECRRES_MultiRow as 0, and rpLoopCounter goes to
                        // GETPOSITION as 1.
                        int RateLogSno = 0, rpLoop = 1;
                        int rpLoopCounter = 1;
                        if (rpLoop != 0)
                        {
                            try
                            {
                                // Availability is checked only when the room count rises. For
                                // example, 2 stored and 3 requested asks GETPOSITION for all 3
                                // rooms, not just the extra one. A false result closes with
                                // (false, true) and returns 0.
                                if (crRooms > OldNoOfRooms)
                                {
                                    if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N"
                                        , rpLoopCounter, cmdTran))
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        xmlDoc = exc.crError(crRES, "Rooms Not Available ", crTknNo, crTimeSpan);
                                        crResult = xmlDoc.InnerXml.ToString();
                                        RetAmend = 0;
                                        return RetAmend;
                                    }
                                }

                                // Writes the amended booking. Its return value is shown in the
                                // reply as ResID_Type "3". The success path then calls
                                // wsCloseConnection with (true, false), while the failure paths
                                // here use (false, true).
                                RetAmend = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, RateLogSno, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog);
                                tmpResMaster = RetAmend;
                                objDb.wsCloseConnection(true, false);

                                // The processing instruction is inserted first, and the OTA root
                                // with EchoToken and TimeStamp is appended after it.
                                xmlDoc.InsertBefore(xmlDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xmlDoc.ChildNodes[0]);
                                XmlElement reRoot = xmlDoc.CreateElement("OTA_HotelResModifyNotifRS");
                                reRoot.SetAttribute("ResResponseType", "Committed");
                                reRoot.SetAttribute("EchoToken", crTknNo);
                                reRoot.SetAttribute("TimeStamp", crTimeSpan);
                                reRoot.SetAttribute("Target", "Production");
                                reRoot.SetAttribute("Version", "1.000");
                                xmlDoc.AppendChild(reRoot);

                                XmlElement SucElement = xmlDoc.CreateElement("Success");
                                reRoot.AppendChild(SucElement);

                                XmlElement HotelRes = xmlDoc.CreateElement("HotelReservations");
                                reRoot.AppendChild(HotelRes);

                                XmlElement HotelResnode = xmlDoc.CreateElement("HotelReservation");
                                HotelRes.AppendChild(HotelResnode);

                                XmlElement ResGlob = xmlDoc.CreateElement("ResGlobalInfo");
                                HotelResnode.AppendChild(ResGlob);

                                XmlElement HotResID = xmlDoc.CreateElement("HotelReservationIDs");
                                ResGlob.AppendChild(HotResID);

                                // The reply carries two ids: criHResId under ResID_Type "8" and
                                // the CREATECRRES_MultiRow result under "3".
                                XmlElement HotelRsvnId = xmlDoc.CreateElement("HotelReservationID");
                                HotelRsvnId.SetAttribute("ResID_Type", "8");
                                HotelRsvnId.SetAttribute("ResID_Value", criHResId);
                                HotResID.AppendChild(HotelRsvnId);

                                HotelRsvnId = xmlDoc.CreateElement("HotelReservationID");
                                HotelRsvnId.SetAttribute("ResID_Type", "3");
                                HotelRsvnId.SetAttribute("ResID_Value", RetAmend.ToString());
                                HotResID.AppendChild(HotelRsvnId);

                                crResult = xmlDoc.InnerXml.ToString();
                                // After the XML is serialised, the return value switches to
                                // wsPmrno. The caller therefore gets the stored RESERVE_NO, and
                                // the CREATECRRES_MultiRow value appears only in the XML.
                                RetAmend = wsPmrno;

                            }
                            catch (Exception ex)
                            {
                                RetAmend = 0;
                                objDb.wsCloseConnection(false, true);
                                // ex.ToString() includes the message, stack and inner exceptions,
                                // so the whole text is searched. The later checks upper-case it
                                // first, so for example "Transaction was deadlocked on lock
                                // resources" maps to "DEADLOCKED ON LOCK RESOURCES". Text that
                                // matches nothing becomes "Reservation Error".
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
                                xmlDoc = exc.crError(crRES, crResult, crTknNo, crTimeSpan);
                                crResult = xmlDoc.InnerXml.ToString();
                                try
                                {
                                    ClsDataBaseLog LogDB = new ClsDataBaseLog();
                                    // The database log receives the raw exception message, not the
                                    // mapped reply text.
                                    LogDB.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                                }
                                catch (Exception ex2)
                                { }
                                RetAmend = 0;
                            }
                        }
                        else
                        {
                            crResult = "Rooms Not Available";
                            objDb.wsCloseConnection(false, true);
                            xmlDoc = exc.crError(crRES, crResult, crTknNo, crTimeSpan);
                            crResult = xmlDoc.InnerXml.ToString();
                            try
                            {
                                ClsDataBaseLog LogDB = new ClsDataBaseLog();
                                LogDB.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                            }
                            catch (Exception ex2)
                            { }
                            RetAmend = 0;
                        }
                    }
                    else
                    {
                        // Maps Complete, NoShow and Cancel to their own messages. Any other status
                        // reads as "Reservation Not Found".
                        if (ReserveSts == (int)Room_Reservation_Status.Complete)
                            crResult = "Reservation already completed";
                        else if (ReserveSts == (int)Room_Reservation_Status.NoShow)
                            crResult = "Reservation already noshow";
                        else if (ReserveSts == (int)Room_Reservation_Status.Cancel)
                            crResult = "Reservation already cancelled";
                        else
                            crResult = "Reservation Not Found";
                        objDb.wsCloseConnection(false, true);
                        xmlDoc = exc.crError(crRES, crResult, crTknNo, crTimeSpan);
                        crResult = xmlDoc.InnerXml.ToString();
                        try
                        {
                            ClsDataBaseLog LogDB = new ClsDataBaseLog();
                            LogDB.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                        }
                        catch (Exception ex2)
                        { }
                        RetAmend = 0;
                    }
                }
                else
                {
                    // No row matched, for example when the crChmgrResId filter excluded every line
                    // of the reservation.
                    crResult = "Reservation Not Found";
                    objDb.wsCloseConnection(false, true);
                    xmlDoc = exc.crError(crRES, crResult, crTknNo, crTimeSpan);
                    crResult = xmlDoc.InnerXml.ToString();
                    try
                    {
                        ClsDataBaseLog LogDB = new ClsDataBaseLog();
                        LogDB.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex2)
                    { }
                    RetAmend = 0;
                }
            }
            catch (Exception ex)
            {
                // Uses the same text-to-message mapping as the inner catch, for exceptions raised
                // outside that block.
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

                xmlDoc = exc.crError(crRES, crResult, crTknNo, crTimeSpan);
                crResult = xmlDoc.InnerXml.ToString();
                try
                {
                    ClsDataBaseLog LogDB = new ClsDataBaseLog();
                    LogDB.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex2)
                { }
                RetAmend = 0;
            }
            finally
            {
                // Runs on every exit, early returns included, so no "@amd" parameter stays on the
                // caller's shared command.
                fnClearAmendParams(cmdTran);
            }
            return RetAmend;
        }

        private void fnSetAmendParams(SqlCommand cmd, params object[] nameValues)
        {
            fnClearAmendParams(cmd);
            for (int p = 0; p + 1 < nameValues.Length; p += 2)
            {
                cmd.Parameters.AddWithValue(nameValues[p].ToString(), nameValues[p + 1] ?? DBNull.Value);
            }
        }

        private void fnClearAmendParams(SqlCommand cmd)
        {
            if (cmd == null)
                return;
            for (int p = cmd.Parameters.Count - 1; p >= 0; p--)
            {
                if (cmd.Parameters[p].ParameterName.StartsWith("@amd"))
                    cmd.Parameters.RemoveAt(p);
            }
        }
    }
}
