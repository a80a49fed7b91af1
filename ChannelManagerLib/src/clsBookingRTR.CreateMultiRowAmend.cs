/*
 * Creates and amends hotel reservations through one caller-supplied SqlCommand, keeping the
 * request and its outcome in class fields such as criHResId, crArrival, crRooms and crResult.
 * crCreateBooking_MultiRow can cancel other live rows for the same external id, checks room
 * availability with GETPOSITION and then creates through CREATECRRES_MultiRow. crAmendBooking
 * loads the stored FO_RESERVE row and releases its room block when dates, times or room type
 * change, then rebuilds through CREATECRRES. Both methods answer by writing XML text into
 * crResult, either a success reply or one from objErr.crError. Every query reuses cmdTran, so
 * parameters are cleared before and after each statement, mostly through fnSetSqlParams.
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using System.Data;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Handles one room stay of a multi-row booking, with dVal as the stay's position: 0 for
        /// the first and totRoomStyCnt - 1 for the last. On success it returns true and sets
        /// PMSRNO. On failure it returns false with PMSRNO 0. In both cases crResult holds the XML
        /// reply text. Only the call with dVal 0 runs the cancel step, and only the call with dVal
        /// equal to totRoomStyCnt - 1 treats a zero reservation number as an error.
        /// </summary>
        public bool crCreateBooking_MultiRow(string crTknNo, SqlCommand cmdTran, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, out long PMSRNO, DataTable DtTariffLog)
        {
            clsGDSInterRTR objRTR = new clsGDSInterRTR();
            objRTR.crConString = crConString;
            // Sets the shared notifRq field, which is the message name handed to objErr.crError on
            // every error path of this method, while the success reply below uses
            // OTA_HotelResModifyNotifRS as its root.
            notifRq = "OTA_HotelResNotifRS";
            XmlDocument resXml = new XmlDocument();
            XmlElement rootNode;
            SqlDataReader dtRedr;

            clsCommonData objCmnDt = new clsCommonData();
            // The time comes from fnGetGlobalTime on the same command rather than from
            // DateTime.Now, and crTimeSpan built from it is the timestamp on every reply this call
            // produces.
            DateTime gblDt = Convert.ToDateTime(objCmnDt.fnGetGlobalTime(cmdTran, crCompanyID));
            // Hour, minute and second are zero-padded, so 09:05:03 on 2024-01-02 gives
            // "2024-01-02T09:05:03".
            crTimeSpan = gblDt.ToString("yyyy-MM-dd") + "T" + gblDt.Hour.ToString("00") + ":" + gblDt.Minute.ToString("00") + ":" + gblDt.Second.ToString("00");
            try
            {
                // IsDBool records whether the current culture's short date pattern starts with the
                // day: "dd/MM/yyyy" sets true, "M/d/yyyy" sets false, and a pattern such as
                // "yyyy-MM-dd" leaves the field as it was.
                String format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (format.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (format.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;

                // Stays 0 unless CREATECRRES_MultiRow runs, and becomes the ResID_Value of the
                // type 3 reservation id in the reply.
                Int64 resNo = 0;

                //1. Cancell the previous booking in crs
                if (dVal == 0)
                {
                    // With a null crLstChmgrIds, both the check-in test and the cancellation of
                    // other rows are skipped.
                    if (crLstChmgrIds != null)
                    {
                        string OthrChmgrIds = "";
                        // Builds one placeholder per listed id for the NOT IN list. Three ids give
                        // "@ChmgrId0,@ChmgrId1,@ChmgrId2", and the binding loop further down adds
                        // the same names in the same order.
                        for (int i = 0; i < crLstChmgrIds.Count; i++)
                        {
                            if (OthrChmgrIds == "")
                            {
                                OthrChmgrIds = ("@ChmgrId" + i.ToString());
                            }
                            else
                            {
                                OthrChmgrIds = OthrChmgrIds + ",@ChmgrId" + i.ToString();
                            }
                        }

                        // If the reservation is already checked in, the call stops here with an
                        // error reply, and no rows are cancelled or created.
                        bool isChkIn = fnCheckInSts(cmdTran, crCompanyID.Trim(), criHResId.Trim());
                        if (isChkIn == true)
                        {
                            // crResult first holds the plain message and is then replaced by the
                            // XML text objErr.crError builds from it, the same two-step pattern
                            // every error path uses.
                            crResult = "Reservation already created, can't modified";
                            resXml = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                            crResult = resXml.InnerXml.ToString();
                            // Every return assigns PMSRNO because it is an out parameter; failures
                            // always set it to 0.
                            PMSRNO = 0;
                            return false;
                        }

                        // Finds reservations still in status 1, 2 or 3 for this external id whose
                        // O_NM_LINE is not one of the listed ids, so rows whose line value is in
                        // the list are not selected for cancellation.
                        crSql = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID=@CompanyID"
                              + " AND O_NM=@HResId  AND RESERVE_STATUS IN(1,2,3) AND O_NM_LINE NOT IN (" + OthrChmgrIds + ")";
                        cmdTran.CommandText = crSql;
                        fnSetSqlParams(cmdTran, "@CompanyID", crCompanyID.Trim(), "@HResId", criHResId.Trim());
                        // These parameters have to be added after fnSetSqlParams, because that
                        // helper clears the collection first and would drop them.
                        for (int i = 0; i < crLstChmgrIds.Count; i++)
                        {
                            cmdTran.Parameters.AddWithValue("@ChmgrId" + i.ToString(), crLstChmgrIds[i].ToString());
                        }
                        dtRedr = cmdTran.ExecuteReader();
                        DataTable dtSno = new DataTable();
                        // Load reads the whole result into dtSno, so the reader is finished before
                        // the loop below reuses cmdTran for each cancel.
                        dtSno.Load(dtRedr);
                        cmdTran.Parameters.Clear();

                        for (int i = 0; i < dtSno.Rows.Count; i++)
                        {
                            // The cancel result is not checked. Creation goes ahead whatever each
                            // cancel returns.
                            bool isTrue = crCancelBooking_MultiRow(criHResId.Trim(), dtSno.Rows[i]["RESERVE_NO"].ToString().Trim(), cmdTran, crHotelCode);
                        }
                    }
                }

                // The base currency is looked up only while crCurrency is null. Convert.ToString
                // turns a missing row or a database null into an empty string, so a later call on
                // the same object skips the query even then.
                if (crCurrency == null)
                {
                    crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyID";
                    cmdTran.CommandText = crSql;
                    fnSetSqlParams(cmdTran, "@CompanyID", crCompanyID.Trim());
                    crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                }

                int roomsCnt = 0;
                int blockStatus = 1;
                if (blockStatus != 0)
                {
                    roomsCnt = 1;
                    if (roomsCnt != 0)
                    {
                        crPlanCode = "";
                        try
                        {
                            int cnt = 1;
                            // Both branches run the same GETPOSITION check with cnt 1. They differ
                            // only in the error text: "Rooms Not Available 1" when roomStyCnt > 1
                            // and rmStyCntChkFlag is set, and "Rooms Not Available" otherwise, so
                            // the reply shows which branch failed.
                            if (roomStyCnt > 1 && rmStyCntChkFlag)
                            {
                                if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", cnt, cmdTran) == false)
                                {
                                    // Failure paths call wsCloseConnection(false, true), while the
                                    // successful amend path further down uses (true, false).
                                    objDb.wsCloseConnection(false, true);
                                    resXml = objErr.crError(notifRq, "Rooms Not Available 1", crTknNo, crTimeSpan);
                                    crResult = resXml.InnerXml.ToString();
                                    PMSRNO = 0;
                                    return false;
                                }
                                else
                                    resNo = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, roomsCnt, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog);
                            }
                            else
                            {
                                if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", cnt, cmdTran) == true)
                                    resNo = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, roomsCnt, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog);
                                else
                                {
                                    objDb.wsCloseConnection(false, true);
                                    resXml = objErr.crError(notifRq, "Rooms Not Available", crTknNo, crTimeSpan);
                                    crResult = resXml.InnerXml.ToString();
                                    PMSRNO = 0;
                                    return false;
                                }
                            }
                            // A zero resNo is an error only on the last stay. With totRoomStyCnt
                            // 3, calls with dVal 0 and 1 still go on to the success reply when
                            // resNo is 0, and only dVal 2 returns "Reservation Error".
                            if (dVal == totRoomStyCnt - 1)
                            {
                                if (resNo == 0)
                                {
                                    objDb.wsCloseConnection(false, true);
                                    resXml = objErr.crError(notifRq, "Reservation Error", crTknNo, crTimeSpan);
                                    crResult = resXml.InnerXml.ToString();
                                    PMSRNO = 0;
                                    return false;
                                }
                            }

                            // On this path resXml is still the empty document from the start of
                            // the method. ChildNodes[0] is therefore null, and InsertBefore
                            // appends the declaration as the first node before the root is added.
                            resXml.InsertBefore(resXml.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), resXml.ChildNodes[0]);
                            rootNode = resXml.CreateElement("OTA_HotelResModifyNotifRS");
                            rootNode.SetAttribute("ResResponseType", "Committed");
                            rootNode.SetAttribute("EchoToken", crTknNo);
                            rootNode.SetAttribute("TimeStamp", crTimeSpan);
                            rootNode.SetAttribute("Target", "Production");
                            rootNode.SetAttribute("Version", "1.000");
                            resXml.AppendChild(rootNode);

                            XmlElement success = resXml.CreateElement("Success");
                            rootNode.AppendChild(success);

                            XmlElement hotelReservations = resXml.CreateElement("HotelReservations");
                            rootNode.AppendChild(hotelReservations);

                            XmlElement hotelReservation = resXml.CreateElement("HotelReservation");
                            hotelReservations.AppendChild(hotelReservation);

                            XmlElement resGlobalInfo = resXml.CreateElement("ResGlobalInfo");
                            hotelReservation.AppendChild(resGlobalInfo);

                            XmlElement hotelReservationIDs = resXml.CreateElement("HotelReservationIDs");
                            resGlobalInfo.AppendChild(hotelReservationIDs);

                            XmlElement hotelReservationID = resXml.CreateElement("HotelReservationID");
                            // Two HotelReservationID elements are written: type 8 carries the
                            // external criHResId, and type 3 carries resNo from this call.
                            hotelReservationID.SetAttribute("ResID_Type", "8");
                            hotelReservationID.SetAttribute("ResID_Value", criHResId);
                            hotelReservationIDs.AppendChild(hotelReservationID);

                            hotelReservationID = resXml.CreateElement("HotelReservationID");
                            hotelReservationID.SetAttribute("ResID_Type", "3");
                            hotelReservationID.SetAttribute("ResID_Value", resNo.ToString());
                            hotelReservationIDs.AppendChild(hotelReservationID);
                            crResult = resXml.InnerXml.ToString();

                            // PMSRNO takes wsPmrno, not resNo. This method does not assign wsPmrno
                            // itself, so PMSRNO is whatever that field holds after
                            // CREATECRRES_MultiRow.
                            PMSRNO = wsPmrno;

                            return true;
                        }
                        catch (TimeoutException tOutEx)
                        {
                            // A TimeoutException from the availability check, creation or reply
                            // building gets the "Timeout Expired" reply. Other exceptions fall to
                            // the next handler, which replies "The booking will be processed
                            // again...".
                            objDb.wsCloseConnection(false, true);
                            resXml = objErr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                            crResult = resXml.InnerXml.ToString();
                            // Logging sits in its own try with an empty catch, so a failure to
                            // write the log cannot replace the error reply already in crResult.
                            try
                            {
                                CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                                objDBLog.fnCreateLogtoDB(tOutEx.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                            }
                            catch (Exception ex) { }
                            PMSRNO = 0;
                            return false;
                        }
                        catch (Exception aEx)
                        {
                            objDb.wsCloseConnection(false, true);
                            resXml = objErr.crError(notifRq, "The booking will be processed again...", crTknNo, crTimeSpan);
                            crResult = resXml.InnerXml.ToString();
                            try
                            {
                                CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                                objDBLog.fnCreateLogtoDB(aEx.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                            }
                            catch (Exception ex) { }

                            PMSRNO = 0;
                            return false;
                        }
                    }
                    else
                    {
                        crResult = "Travel Agent Block Not Available";
                        objDb.wsCloseConnection(false, true);
                        resXml = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = resXml.InnerXml.ToString();
                        try
                        {
                            CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                            objDBLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                        }
                        catch (Exception ex) { }
                        PMSRNO = 0;
                        return false;
                    }
                }
                else
                {
                    crResult = "Travel Agent Block Not Defined";
                    objDb.wsCloseConnection(false, true);
                    resXml = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                    crResult = resXml.InnerXml.ToString();
                    try
                    {
                        CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                        objDBLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex) { }
                    PMSRNO = 0;
                    return false;
                }
            }
            catch (TimeoutException tOutEx)
            {
                // Reached by a TimeoutException thrown outside the inner creation block, for
                // example from the cancel step or the currency lookup. Nothing is logged here.
                objDb.wsCloseConnection(false, true);
                resXml = objErr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                crResult = resXml.InnerXml.ToString();
                PMSRNO = 0;
                return false;
            }
            catch (Exception argEx)
            {
                // Maps the exception to a reply text by substring search over argEx.ToString(),
                // which includes inner exceptions and the stack trace. The first five tests and
                // the file-access test are case sensitive. The rest upper-case the text first, so
                // "Deadlocked on lock resources" still matches. The first match wins, and no match
                // gives "Reservation Error".
                if (argEx.ToString().Contains("Block Rooms not available")) crResult = "Block Rooms not available in Travel Agent Block";
                else if (argEx.ToString().Contains("ROOMS NOT AVAILABLE")) crResult = "Rooms Not Available";
                else if (argEx.ToString().Contains("ERROR: PAX CAN NOT")) crResult = "Pax can not be zero";
                else if (argEx.ToString().Contains("Tariff is not available for the selected Rate Type")) crResult = "Tariff is not available for the selected Rate Type";
                else if (argEx.ToString().Contains("The request was aborted: The operation has timed out")) crResult = "The operation has timed out";
                else if (argEx.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED")) crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (argEx.ToString().ToUpper().Contains("TIMEOUT EXPIRED")) crResult = "TIMEOUT EXPIRED";
                else if (argEx.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES")) crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (argEx.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED")) crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else if (argEx.ToString().Contains("The process cannot access the file")) crResult = "Reservation Error";
                else crResult = "Reservation Error";

                resXml = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = resXml.InnerXml.ToString();
                try
                {
                    CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                    // The log gets the raw exception message, while the reply carries only the
                    // mapped text.
                    objDBLog.fnCreateLogtoDB(argEx.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex) { }

                PMSRNO = 0;
                return false;
            }
        }

        /// <summary>
        /// Amends the reservation stored under criHResId. It returns wsPmrno when the rebuild
        /// succeeds and 0 on every failure, with crResult holding the success or error XML text.
        /// notifRq and objErr are locals here that hide the class members of the same names, so
        /// every reply of this method, error or success, is named OTA_HotelResModifyNotifRS.
        /// </summary>
        public long crAmendBooking(string crTknNo, SqlCommand cmdTran, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, DataTable DtTariffLog)
        {
            String notifRq = "OTA_HotelResModifyNotifRS";
            clsException objErr = new clsException();
            XmlDocument resXml = new XmlDocument();
            string oldAgentBlockNo = "";
            XmlElement rootNode;
            String wkDtMsg = "";
            // The requested dates are saved before crArrival and crDeparture are overwritten from
            // the stored row, so the two can be compared and the requested ones put back.
            DateTime modArrDt = crArrival;
            DateTime modDepDt = crDeparture;
            clsCommonData objCmnDt = new clsCommonData();
            // gblDt1 is kept as the raw string because it is also written as UPDATE_DT when a
            // block is cancelled.
            string gblDt1 = objCmnDt.fnGetGlobalTime(cmdTran, crCompanyID);
            DateTime gblDt = Convert.ToDateTime(gblDt1);
            crTimeSpan = gblDt.ToString("yyyy-MM-dd") + "T" + gblDt.Hour.ToString("00") + ":" + gblDt.Minute.ToString("00") + ":" + gblDt.Second.ToString("00");

            clsGDSInterRTR objRTR = new clsGDSInterRTR();
            objRTR.crConString = crConString;
            Int64 resNo = 0;
            try
            {
                Int32 rmAvail = 0;
                Int32 CrRes = 0;

                String format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (format.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (format.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;

                Int64 NewResNo = 0;
                Int64 resBookingId = 0;

                try
                {
                    // An empty id ends the amend with 0, and its error timestamp comes from
                    // DateTime.Now rather than crTimeSpan. If criHResId is null, Trim throws and
                    // the empty catch swallows it. The same Trim in the query below then throws
                    // again into the outer handler, giving "Reservation Error".
                    if (criHResId.Trim() == "")
                    {
                        resNo = 0;
                        crResult = "Unique Id should not be empty";
                        XmlDocument resXmle = objErr.crError(notifRq, crResult, crTknNo, DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00"));
                        crResult = resXmle.InnerXml.ToString();
                        return resNo;
                    }
                }
                catch (Exception ex)
                {

                }

                // All rows for this company and external id are read, whatever their status. Only
                // the first row is used, and with no ORDER BY, which row comes first is left to
                // the server.
                crSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID=@CompanyID AND O_NM=@HResId ";
                cmdTran.CommandText = crSql;
                fnSetSqlParams(cmdTran, "@CompanyID", crCompanyID.Trim(), "@HResId", criHResId.Trim());
                SqlDataReader dtRedr = cmdTran.ExecuteReader();
                DataTable rdDataTbl = new DataTable();
                rdDataTbl.Load(dtRedr);
                cmdTran.Parameters.Clear();
                if (rdDataTbl.Rows.Count > 0)
                {
                    int resvSts = Convert.ToInt16(rdDataTbl.Rows[0]["RESERVE_STATUS"].ToString());
                    resBookingId = Convert.ToInt64(rdDataTbl.Rows[0]["RESERVE_NO"].ToString());
                    // wsPmrno is set to this row's RESERVE_NO. It is the REG_BLOCK_NO matched in
                    // the position cleanup below and the value returned on success.
                    wsPmEno = Convert.ToInt64(rdDataTbl.Rows[0]["R_NO"].ToString());
                    wsPmrno = resBookingId;

                    // Only statuses 1, 2 and 3 can be amended. The else branch turns 5, 8 and 9
                    // into specific messages and any other status into "Reservation Not Found".
                    if (resvSts == 1 || resvSts == 2 || resvSts == 3)
                    {
                        if (crCurrency == null)
                        {
                            crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyID";
                            cmdTran.CommandText = crSql;
                            fnSetSqlParams(cmdTran, "@CompanyID", crCompanyID.Trim());
                            crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                            cmdTran.Parameters.Clear();
                        }
                        string blockSNo = "";
                        string OldRoomTypeID = "";
                        int blMode = 1;

                        int cnt = 1;
                        if (blMode > 0)
                        {
                            try
                            {
                                // The stored row overwrites crArrival and crDeparture and fills
                                // the Old* fields, which stay set on the object after this call.
                                // OldNoOfRooms later decides whether availability is checked.
                                blockSNo = rdDataTbl.Rows[0]["BLOCK_ROOM_NO"].ToString().Trim();
                                crArrival = Convert.ToDateTime(rdDataTbl.Rows[0]["ARRIVAL_DT"]);
                                crDeparture = Convert.ToDateTime(rdDataTbl.Rows[0]["DEPARTURE_DT"]);
                                OldBlockSno = rdDataTbl.Rows[0]["BLOCK_SNO"].ToString().Trim();
                                OldArrTime = rdDataTbl.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                                OldDeptTime = rdDataTbl.Rows[0]["DEPARTURE_TM"].ToString().Trim();
                                OldGuestPartyName = rdDataTbl.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                                OldNoOfRooms = Convert.ToInt32(rdDataTbl.Rows[0]["RESERVE_ROOMS"].ToString());
                                OldRmTypeID = rdDataTbl.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                                isRoomReAllocate = false;

                                // Only a change of arrival or departure date, arrival or departure
                                // time, or room type releases the old block; a change in room
                                // count alone does not. For example, with the stay stored as the
                                // 10th to the 13th and requested as the 10th to the 12th, the else
                                // branch runs and restores the requested dates. When nothing
                                // changed, the stored dates already equal the requested ones.
                                if (modArrDt == crArrival && modDepDt == crDeparture && OldArrTime == ccArrTm && OldDeptTime == ccDeptTm && (OldRmTypeID == crRoomType.Trim()))
                                {
                                    //do nothing
                                }
                                else
                                {
                                    oldAgentBlockNo = "";
                                    crArrival = modArrDt;
                                    crDeparture = modDepDt;

                                    // With no BLOCK_SNO on the row there is nothing to release,
                                    // and isRoomReAllocate stays false even if the dates changed.
                                    if (OldBlockSno != "")
                                    {
                                        // The release runs in order: mark the FO_ROOM_BLOCK row
                                        // with status 9 and this narration, delete its FO_ROOM_POS
                                        // rows with TRN_IND 4, then clear BLOCK_ROOM_NO and
                                        // BLOCK_SNO on the reservation. All three statements run
                                        // on cmdTran, like the rest of the amend.
                                        wkDtMsg = "Block Cancelled by " + crUser + " booking";

                                        //updt block
                                        crSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@Narration, UPDATE_BY=@UpdateBy"
                                              + ", UPDATE_DT=@UpdateDt WHERE COMPANY_ID=@CompanyID AND  BLOCK_SNO=@BlockSno";
                                        cmdTran.CommandText = crSql;
                                        fnSetSqlParams(cmdTran, "@Narration", wkDtMsg, "@UpdateBy", crGdsCode, "@UpdateDt", gblDt1,
                                            "@CompanyID", crCompanyID.Trim(), "@BlockSno", rdDataTbl.Rows[0]["BLOCK_SNO"].ToString().Trim());
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();

                                        crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyID AND REG_BLOCK_NO = @BlockSno AND TRN_IND = 4";
                                        cmdTran.CommandText = crSql;
                                        fnSetSqlParams(cmdTran, "@CompanyID", crCompanyID, "@BlockSno", OldBlockSno);
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();

                                        crSql = "UPDATE FO_RESERVE SET BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL WHERE COMPANY_ID = @CompanyID AND RESERVE_NO=@ReserveNo";
                                        cmdTran.CommandText = crSql;
                                        fnSetSqlParams(cmdTran, "@CompanyID", crCompanyID, "@ReserveNo", resBookingId);
                                        cmdTran.ExecuteNonQuery();
                                        cmdTran.Parameters.Clear();

                                        // isRoomReAllocate is set true only here, after the old
                                        // block has been released.
                                        isRoomReAllocate = true;

                                        try
                                        {
                                            // ISNULL makes a null CONNECT_IND 0. A missing
                                            // FO_CONTROL row gives a null scalar, which
                                            // Convert.ToInt16 also turns into 0, so only values 1
                                            // and 4 trigger the extra delete. Any error in this
                                            // step is swallowed and the amend continues.
                                            int connType = 0;
                                            crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyID";
                                            cmdTran.CommandText = crSql;
                                            fnSetSqlParams(cmdTran, "@CompanyID", crCompanyID);
                                            connType = Convert.ToInt16(cmdTran.ExecuteScalar());
                                            cmdTran.Parameters.Clear();

                                            if (connType == 4 || connType == 1)
                                            {
                                                crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyID AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = @RegBlockNo";
                                                cmdTran.CommandText = crSql;
                                                // This delete matches REG_BLOCK_NO against wsPmrno,
                                                // the reservation number, whereas the earlier
                                                // FO_ROOM_POS delete matches it against the block
                                                // number.
                                                fnSetSqlParams(cmdTran, "@CompanyID", crCompanyID, "@RegBlockNo", wsPmrno);
                                                cmdTran.ExecuteNonQuery();
                                                cmdTran.Parameters.Clear();
                                            }
                                        }
                                        catch (Exception argEx)
                                        {
                                        }

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while reading the stored row or releasing the block
                                // returns 0 with a "Reservation Error" reply.
                                objDb.wsCloseConnection(false, true);
                                resXml = objErr.crError(notifRq, "Reservation Error", crTknNo, crTimeSpan);
                                crResult = resXml.InnerXml.ToString();
                                resNo = 0;
                                return resNo;
                            }

                            try
                            {
                                //re create 
                                if (crRooms > OldNoOfRooms)
                                {
                                    if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", cnt, cmdTran) == false)
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        resXml = objErr.crError(notifRq, "Rooms Not Available ", crTknNo, crTimeSpan);
                                        crResult = resXml.InnerXml.ToString();
                                        resNo = 0;
                                        return resNo;

                                    }
                                }

                                // Unlike the create path, this calls CREATECRRES rather than the
                                // multi-row variant, with rmAvail still 0 and the same dVal + 1
                                // and dVal pair.
                                resNo = CREATECRRES(crRMode, dVal + 1, cmdTran, rmAvail, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, DtTariffLog);

                                // wsCloseConnection(true, false) is called only here, after
                                // CREATECRRES has returned without throwing and before the reply
                                // is built.
                                objDb.wsCloseConnection(true, false);

                                resXml.InsertBefore(resXml.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), resXml.ChildNodes[0]);
                                rootNode = resXml.CreateElement("OTA_HotelResModifyNotifRS");
                                rootNode.SetAttribute("ResResponseType", "Committed");
                                rootNode.SetAttribute("EchoToken", crTknNo);
                                rootNode.SetAttribute("TimeStamp", crTimeSpan);
                                rootNode.SetAttribute("Target", "Production");
                                rootNode.SetAttribute("Version", "1.000");
                                resXml.AppendChild(rootNode);

                                XmlElement success = resXml.CreateElement("Success");
                                rootNode.AppendChild(success);

                                XmlElement hotelReservations = resXml.CreateElement("HotelReservations");
                                rootNode.AppendChild(hotelReservations);

                                XmlElement hotelReservation = resXml.CreateElement("HotelReservation");
                                hotelReservations.AppendChild(hotelReservation);

                                XmlElement resGlobalInfo = resXml.CreateElement("ResGlobalInfo");
                                hotelReservation.AppendChild(resGlobalInfo);

                                XmlElement hotelReservationIDs = resXml.CreateElement("HotelReservationIDs");
                                resGlobalInfo.AppendChild(hotelReservationIDs);

                                XmlElement hotelReservationID = resXml.CreateElement("HotelReservationID");
                                hotelReservationID.SetAttribute("ResID_Type", "8");
                                hotelReservationID.SetAttribute("ResID_Value", criHResId);
                                hotelReservationIDs.AppendChild(hotelReservationID);

                                hotelReservationID = resXml.CreateElement("HotelReservationID");
                                hotelReservationID.SetAttribute("ResID_Type", "3");
                                hotelReservationID.SetAttribute("ResID_Value", resNo.ToString());
                                hotelReservationIDs.AppendChild(hotelReservationID);

                                crResult = resXml.InnerXml.ToString();
                                // The reply already carries CREATECRRES's number as the type 3 id,
                                // but the method returns wsPmrno instead.
                                resNo = wsPmrno;
                            }
                            catch (Exception argEx)
                            {
                                // Exceptions from the availability check, CREATECRRES or reply
                                // building are mapped with the same text search as the outer
                                // handler, then logged, and resNo is left at 0.
                                objDb.wsCloseConnection(false, true);

                                if (argEx.ToString().Contains("Block Rooms not available")) crResult = "Block Rooms not available in Travel Agent Block";
                                else if (argEx.ToString().Contains("ROOMS NOT AVAILABLE")) crResult = "Rooms Not Available";
                                else if (argEx.ToString().Contains("ERROR: PAX CAN NOT")) crResult = "Pax can not be zero";
                                else if (argEx.ToString().Contains("Tariff is not available for the selected Rate Type")) crResult = "Tariff is not available for the selected Rate Type";
                                else if (argEx.ToString().Contains("The request was aborted: The operation has timed out")) crResult = "The operation has timed out";
                                else if (argEx.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED")) crResult = "PMS PROPERTY CONNECTION FAILED";
                                else if (argEx.ToString().ToUpper().Contains("TIMEOUT EXPIRED")) crResult = "TIMEOUT EXPIRED";
                                else if (argEx.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES")) crResult = "DEADLOCKED ON LOCK RESOURCES";
                                else if (argEx.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED")) crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                                else if (argEx.ToString().Contains("The process cannot access the file")) crResult = "Reservation Error";
                                else crResult = "Reservation Error";

                                resXml = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                                crResult = resXml.InnerXml.ToString();

                                try
                                {
                                    CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                                    objDBLog.fnCreateLogtoDB(argEx.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                                }
                                catch (Exception ex) { }

                                resNo = 0;
                            }
                        }
                        else
                        {
                            crResult = "Rooms Not Available";
                            objDb.wsCloseConnection(false, true);
                            resXml = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                            crResult = resXml.InnerXml.ToString();

                            try
                            {
                                CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                                objDBLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                            }
                            catch (Exception ex) { }
                            resNo = 0;
                        }
                    }
                    else
                    {
                        if (resvSts == 5)
                            crResult = "Reservation already completed";
                        else if (resvSts == 8)
                            crResult = "Reservation already noshow";
                        else if (resvSts == 9)
                            crResult = "Reservation already cancelled";
                        else
                            crResult = "Reservation Not Found";
                        // Here crResult is replaced by the reply XML before logging, so the log
                        // receives the XML text rather than the plain message; the not-found
                        // branch below does the same.
                        objDb.wsCloseConnection(false, true);
                        resXml = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = resXml.InnerXml.ToString();
                        resNo = 0;

                        try
                        {
                            CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                            objDBLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                        }
                        catch (Exception ex) { }
                    }
                }
                else
                {
                    crResult = "Reservation Not Found";
                    objDb.wsCloseConnection(false, true);
                    resXml = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                    crResult = resXml.InnerXml.ToString();
                    resNo = 0;


                    try
                    {
                        CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                        objDBLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex) { }
                }
            }
            catch (Exception argEx)
            {
                // Catches failures outside the inner handlers. These include the FO_RESERVE query,
                // the currency lookup, and a null RESERVE_STATUS, RESERVE_NO or R_NO, whose empty
                // text makes the Convert calls throw.
                if (argEx.ToString().Contains("Block Rooms not available")) crResult = "Block Rooms not available in Travel Agent Block";
                else if (argEx.ToString().Contains("ROOMS NOT AVAILABLE")) crResult = "Rooms Not Available";
                else if (argEx.ToString().Contains("ERROR: PAX CAN NOT")) crResult = "Pax can not be zero";
                else if (argEx.ToString().Contains("Tariff is not available for the selected Rate Type")) crResult = "Tariff is not available for the selected Rate Type";
                else if (argEx.ToString().Contains("The request was aborted: The operation has timed out")) crResult = "The operation has timed out";
                else if (argEx.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED")) crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (argEx.ToString().ToUpper().Contains("TIMEOUT EXPIRED")) crResult = "TIMEOUT EXPIRED";
                else if (argEx.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES")) crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (argEx.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED")) crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else if (argEx.ToString().Contains("The process cannot access the file")) crResult = "Reservation Error";
                else crResult = "Reservation Error";

                resXml = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = resXml.InnerXml.ToString();

                try
                {
                    CommonFunction.ClsDataBaseLog objDBLog = new CommonFunction.ClsDataBaseLog();
                    objDBLog.fnCreateLogtoDB(argEx.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex) { }
                resNo = 0;
            }
            // Every failure path leaves resNo at 0, so a caller can treat 0 as failure and read
            // crResult for the reason.
            return resNo;
        }

        private static void fnSetSqlParams(SqlCommand cmd, params object[] nameValues)
        {
            cmd.Parameters.Clear();
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                cmd.Parameters.AddWithValue(Convert.ToString(nameValues[i]), nameValues[i + 1] ?? "");
            }
        }
    }
}
