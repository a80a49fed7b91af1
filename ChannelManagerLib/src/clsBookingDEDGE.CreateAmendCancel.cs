/*
 * Creates, amends and cancels PMS reservations for DEDGE bookings and leaves the OTA reply XML in
 * crResult. Create checks for an existing booking with the same channel id, settles the currency,
 * checks rooms with GETPOSITION and calls CREATECRRES on the caller's command. Amend finds the
 * reservation by channel id (O_NM) and calls CREATECRRES again. Cancel backs up FO_RESERVE into
 * FO_RESERVE1, deletes room positions and sets status 9. All of them read and set fields of the
 * partial class such as crCompanyID, criHResId, crArrival and crResult, so those must be filled
 * before the call.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Net.Mail;
using CommonFunction; //Added for Time Diff
using System.Xml;

namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {

        #region BOOKING 
        /// <summary>
        /// Returns true with PMSRNO set from wsPmrno. Every failure returns false with PMSRNO 0,
        /// and all but one also leave an error reply in crResult. dVal 0 runs the duplicate check.
        /// When dVal equals totRoomStyCnt - 1, a zero CREATECRRES result returns false and leaves
        /// crResult unchanged.
        /// </summary>
        public bool crCreateBooking(string crTknNo, SqlCommand cmdTran, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal , out long PMSRNO , DataTable dtRateTypeCnt)
        {

            #region VARIABLEDEC

            clsGDSInterDEDGE Objcrs = new clsGDSInterDEDGE();
            Objcrs.crConString = crConString;

            notifRq = "OTA_HotelResNotifRS";
            XmlDocument Root = new XmlDocument();
            // fff adds three-digit milliseconds and zzz the local UTC offset, such as +05:30.
            crTimeSpan = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
            #endregion

            try
            {

                // IsDBool records whether the thread culture's short date begins with the day or
                // the month; a pattern starting with any other letter leaves the field as it was.
                string sDateFormatCheck = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (sDateFormatCheck.Substring(0, 1).ToString().ToUpper() == "M") { IsDBool = false; }
                else if (sDateFormatCheck.Substring(0, 1).ToString().ToUpper() == "D") { IsDBool = true; }

                long wsApplRes = 0;

                if (dVal == 0)
                {
                    bool duplicateChecked = true;
                    string RetCsNo = string.Empty;
                    // A booking with this channel id that is not cancelled, or a failed look-up,
                    // stops the create.
                    duplicateChecked = wsChkDuplicateRec(crCompanyID.Trim(), criHResId.Trim(), cmdTran);

                    //Duplicate TBD NO
                    if (duplicateChecked == false)
                    {
                        crResult = "Cannot create Duplicate Booking";
                        // crError wraps the message in the reply envelope, and crResult is then
                        // replaced by that XML.
                        Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                        crResult = Root.InnerXml.ToString();
                        PMSRNO = 0;
                        return false;
                    }

                }

                #region "Currency Defn"

                // cmdTran is shared with the other steps of this booking, so its parameters are
                // cleared before this look-up and again after the currency block.
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyID", crCompanyID.Trim());
                crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyID";
                cmdTran.CommandText = crSql;
                BaseCurId = Convert.ToString(cmdTran.ExecuteScalar());

                // A booking without a currency takes the company's base currency.
                if (crCurrency == null)
                {
                    crCurrency = BaseCurId;
                    wsCurid = BaseCurId;
                }
                else
                {
                    try
                    {
                        cmdTran.Parameters.AddWithValue("@CmID", crGdsCode ?? "");
                        SQL = "SELECT ISNULL(GDS_CURRENCY_IND,0) AS GDS_CURRENCY_IND FROM YYINTM0101 WHERE COMPANY_ID=@CompanyID AND CM_ID=@CmID";
                        cmdTran.CommandText = SQL;

                        // GDS_CURRENCY_IND 1 keeps the channel's currency. Any other value,
                        // including a missing row (null converts to 0), falls back to the base
                        // currency and overwrites crCurrency as well.
                        Int16 curind = Convert.ToInt16(cmdTran.ExecuteScalar());

                        if (curind == 1)
                            wsCurid = crCurrency;
                        else
                        {
                            wsCurid = BaseCurId;
                            crCurrency = wsCurid;
                        }
                    }
                    catch (Exception currency_ex)
                    {
                        // On a failed look-up only wsCurid falls back; crCurrency keeps the
                        // channel's value.
                        wsCurid = BaseCurId;
                    }
                }
                cmdTran.Parameters.Clear();

                #endregion


                #region ALLOTMENT CREATE

                string wrAllBlockNo = "";

                bool wrResult = false;

                #endregion

                #region NORMAL RESERVATION

                int wrrmallFlg = 1;

                try
                {

                    // Both branches run the same check and the same CREATECRRES call. With more
                    // than one stay and the flag set, a failed check replies with the fixed text
                    // "Rooms Not Available in PMS". Otherwise the reply uses any reason
                    // GETPOSITION left in crResult, such as ROOM TYPE IS NOT ACTIVE.
                    if (roomStyCnt > 1 && rmStyCntChkFlag == true)
                    {
                        wrResult = false;
                        int wsRmQuantot = 1;
                        // Checks crRooms rooms of crRoomType for each night from arrival up to,
                        // but not including, departure.
                        wrResult = GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", wsRmQuantot, cmdTran);

                        if (wrResult == false)
                        {
                            objDb.wsCloseConnection(false, true);
                            Root = objErr.crError("Rooms Not Available in PMS ", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                            crResult = Root.InnerXml.ToString();
                            PMSRNO = 0;
                            return false;
                        }

                        wsApplRes = CREATECRRES(crRMode, dVal + 1, cmdTran, wrrmallFlg, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtRateTypeCnt);

                    }
                    else
                    {
                        wrResult = false;
                        int wsRmQuantot = 1;
                        wrResult = GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", wsRmQuantot, cmdTran);

                        

                        if (wrResult)
                        {
                            wsApplRes = CREATECRRES(crRMode, dVal + 1, cmdTran, wrrmallFlg, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtRateTypeCnt);

                        }
                        else
                        {
                            if (crResult == null || crResult == "")
                                crResult = "Rooms Not Available";


                            objDb.wsCloseConnection(false, true);
                            Root = objErr.crError(crResult + " ", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                            crResult = Root.InnerXml.ToString();

                            PMSRNO = 0;
                            return false;
                        }
                    }

                    // A zero result counts as failure only for the last stay; earlier stays go on
                    // to a success reply that carries 0.
                    if (dVal == totRoomStyCnt - 1)
                    {
                        if (wsApplRes == 0)
                        {
                            objDb.wsCloseConnection(false, true);
                            PMSRNO = 0;
                            return false;
                        }
                    }
                    // In mode A the success reply is built for crActualMode, otherwise for
                    // crRMode.
                    if (crActualMode == "A")
                        crResult = fnSuccessResp(crTknNo, crTimeSpan, criHRMsgId, crActualMode, wsApplRes.ToString(), crSoapUserId, crSoapPsw);
                    else
                        crResult = fnSuccessResp(crTknNo, crTimeSpan, criHRMsgId, crRMode, wsApplRes.ToString(), crSoapUserId, crSoapPsw);

                    // The number handed back comes from the field wsPmrno, not from wsApplRes.
                    PMSRNO = wsPmrno;
                    return true;
                }
                catch (System.TimeoutException TimeOutExe)
                {
                    // A timeout replies "Timeout Expired" and writes no log entry.
                    objDb.wsCloseConnection(false, true);
                    Root = objErr.crError("Timeout Expired", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                    crResult = Root.InnerXml.ToString();
                    PMSRNO = 0;
                    return false;
                }
                catch (System.Exception Ex)
                {
                    string errMsg = Ex.ToString();

                    objDb.wsCloseConnection(false, true);
                    // Any other failure in the reservation step gets this fixed text. The detailed
                    // mapping of messages in the outer catch covers only exceptions raised outside
                    // this inner try, such as in the duplicate or currency steps.
                    Root = objErr.crError("The booking will be processed again...", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                    crResult = Root.InnerXml.ToString();

                    try
                    {
                        ClsDataBaseLog clsDB = new ClsDataBaseLog();
                        // A failure to log is swallowed so that it never replaces the reply
                        // already built.
                        clsDB.fnCreateLogtoDB(errMsg.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                    }
                    catch (System.Exception ex)
                    {
                    }

                    PMSRNO = 0;
                    return false;
                }

                #endregion

            }
            catch (System.TimeoutException TimeOutExe)
            {
                objDb.wsCloseConnection(false, true);
                Root = objErr.crError("Timeout Expired", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                crResult = Root.InnerXml.ToString();
                PMSRNO = 0;
                return false;
            }
            catch (System.Exception Ex)
            {

                string errMsg = Ex.ToString();
                

                    // Checks run in order and the first match wins. The first five compare
                    // case-sensitively and the rest compare in upper case. A message containing
                    // both ROOMS NOT AVAILABLE and TIMEOUT EXPIRED therefore yields "Rooms Not
                    // Available in PMS".
                    if (errMsg.Contains("Rooms not available in Allocation Block"))
                        crResult = "Rooms not available in Allocation Block";
                    else if (errMsg.Contains("ROOMS NOT AVAILABLE"))
                        crResult = "Rooms Not Available in PMS";
                    else if (errMsg.Contains("ERROR: PAX CAN NOT"))
                        crResult = "Pax can not be zero";
                    else if (errMsg.Contains("Tariff is not available for the selected Rate Type"))
                        crResult = "Tariff is not available for the selected Rate Type";

                    else if (errMsg.Contains("The request was aborted: The operation has timed out"))
                        crResult = "The operation has timed out";
                    else if (errMsg.ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    {
                        crResult = "PMS PROPERTY CONNECTION FAILED";
                    }
                    else if (errMsg.ToUpper().Contains("TIMEOUT EXPIRED"))
                    {
                        crResult = "TIMEOUT EXPIRED";
                    }
                    else if (errMsg.ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    {
                        crResult = "DEADLOCKED ON LOCK RESOURCES";
                    }
                    else if (errMsg.ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                    {
                        crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                    }
                    else
                        crResult = "Reservation Error";


                    Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                    crResult = Root.InnerXml.ToString();

                    try
                    {
                        ClsDataBaseLog clsDB = new ClsDataBaseLog();
                        // Here the log gets the full exception text, including its stack trace.
                        clsDB.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                    }
                    catch (System.Exception ex) { }

                PMSRNO = 0; return false;
            }
        }

        //AMEND BOOKING
        public long crAmendBooking(string crTknNo, SqlCommand cmdTran, bool updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal , DataTable dtRateTypeCnt)
        {

            #region VARIABLEDEC
            string XmlSoapAction = "OTA_HotelResModifyNotifRS";
            // This local objErr builds the error replies in this method, while fnSuccessResp uses
            // the class-level one.
            clsExceptionDEDGE objErr = new clsExceptionDEDGE();
            XmlDocument Root = new XmlDocument();
            // Hour, minute and second are zero-padded here, so 9 h 5 m 3 s gives "T09:05:03".
            // Create and cancel also add milliseconds and offset.
            crTimeSpan = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
            clsGDSInterDEDGE Objcrs = new clsGDSInterDEDGE();
            Objcrs.crConString = crConString;
            #endregion
            // The result is the matched RESERVE_NO when CREATECRRES succeeds, and 0 on every
            // failure; crResult then holds the success or error reply.
            long returnbookingno = 0;
            try
            {
                Int32 wsRmQuantot = 0;
                Int32 wsGstCnt = 0;
                string sDateFormatCheck = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (sDateFormatCheck.Substring(0, 1).ToString().ToUpper() == "M") { IsDBool = false; }
                else if (sDateFormatCheck.Substring(0, 1).ToString().ToUpper() == "D") { IsDBool = true; }

                long wsRoomBlockNo = 0;
                Int64 wsApplRes = 0;

                #region CHECK

                try
                {
                    if (criHResId.Trim() == "")
                    {
                        crResult = "Unique Id should not be empty";
                        Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                        crResult = Root.InnerXml.ToString();

                        return returnbookingno = 0;
                    }
                }
                catch (System.Exception ex) {

                }

                #endregion

                #region VALIDATE AND UPDATE Reservation

                // The reservation is selected by channel id only, whatever its status; the status
                // is checked in code below.
                string resvValidationSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID=@CompanyID AND O_NM=@UniqueId ";
                crSql = resvValidationSql;
                // This read runs on objDb's own connection, outside the caller's command, and that
                // connection is closed right after.
                objDb.wsOpenConnection(crConString);
                SqlCommand sCmd = objDb.wsCon.CreateCommand();
                sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID.Trim());
                sCmd.Parameters.AddWithValue("@UniqueId", criHResId.Trim());
                sCmd.CommandText = crSql;
                DataTable dr = new DataTable();
                dr.Load(sCmd.ExecuteReader());
                objDb.wsCloseConnection();

                // When several reservations share the channel id, the first row returned decides.
                if (dr.Rows.Count != 0)
                {
                    Int32 ResStatus = Convert.ToInt32(dr.Rows[0]["RESERVE_STATUS"]);

                    // Only statuses 1, 2 and 3 can be amended. Statuses 5, 8 and 9 get their own
                    // messages, and any other status is reported as not found.
                    if (ResStatus == 1 || ResStatus == 2 || ResStatus == 3)
                    {
                        // R_NO goes to crCrsNo and crPMENo, and RESERVE_NO goes to crCrsLineNo,
                        // wsPmrno and the return value.
                        crCrsNo = Convert.ToInt32(dr.Rows[0]["R_NO"]);
                        crPMENo = Convert.ToInt64(dr.Rows[0]["R_NO"]);
                        crCrsLineNo = Convert.ToInt32(dr.Rows[0]["RESERVE_NO"]);

                        wsPmEno = crCrsNo;
                        wsPmrno = crCrsLineNo;
                        wsRoomBlockNo = crCrsLineNo;
                        returnbookingno = wsPmrno;

                        // Unlike create, amend only fills a missing currency with the base
                        // currency and does not read GDS_CURRENCY_IND.
                        if (crCurrency == null)
                        {
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@CompanyID", crCompanyID.Trim());
                            crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyID";
                            cmdTran.CommandText = crSql;
                            crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                            cmdTran.Parameters.Clear();
                        }


                        #region ALLOCATION BLOCK

                        string wrAllBlockNo = "";

                        #endregion

                        #region NORMAL RESERVATION

                        int wrrmallFlg = 1;

                        try
                        {
                            // Amend calls CREATECRRES without a GETPOSITION check.
                            wsApplRes = CREATECRRES(crRMode, dVal + 1, cmdTran, wrrmallFlg, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal , dtRateTypeCnt);

                            objDb.wsCloseConnection(true, false);

                            // The reply carries wsApplRes and is built for crRMode, while the
                            // method returns RESERVE_NO.
                            crResult = fnSuccessResp(crTknNo, crTimeSpan, criHRMsgId, crRMode, wsApplRes.ToString(), crSoapUserId, crSoapPsw);
                        }
                        catch (System.Exception Ex)
                        {
                            string errMsg = Ex.ToString();

                            objDb.wsCloseConnection(false, true);

                            if (errMsg.Contains("Rooms not available in Allocation Block"))
                                crResult = "Rooms not available in Allocation Block";
                            else if (errMsg.Contains("ROOMS NOT AVAILABLE"))
                                crResult = "Rooms Not Available in PMS";
                            else if (errMsg.Contains("ERROR: PAX CAN NOT"))
                                crResult = "Pax can not be zero";
                            else if (errMsg.Contains("Tariff is not available for the selected Rate Type"))
                                crResult = "Tariff is not available for the selected Rate Type";
                            else if (errMsg.Contains("The request was aborted: The operation has timed out"))
                                crResult = "The operation has timed out";
                            else if (errMsg.ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                            {
                                crResult = "PMS PROPERTY CONNECTION FAILED";
                            }
                            else if (errMsg.ToUpper().Contains("TIMEOUT EXPIRED"))
                            {
                                crResult = "TIMEOUT EXPIRED";
                            }
                            else if (errMsg.ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                            {
                                crResult = "DEADLOCKED ON LOCK RESOURCES";
                            }
                            else if (errMsg.ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                            {
                                crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                            }
                            else
                                crResult = "Reservation Error";

                            Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                            crResult = Root.InnerXml.ToString();

                            try
                            {
                                ClsDataBaseLog clsDB = new ClsDataBaseLog();
                                clsDB.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                            }
                            catch (System.Exception ex) { }
                            // A failed update returns 0 even though the found number had already
                            // been stored in returnbookingno.
                            returnbookingno = 0;
                        }

                        #endregion

                    }
                    else
                    {
                        
                            if (ResStatus == 5)
                                crResult = "Reservation already completed";
                            else if (ResStatus == 8)
                                crResult = "Reservation already noshow";
                            else if (ResStatus == 9)
                                crResult = "Reservation already cancelled";
                            else
                                crResult = "Reservation Not Found";

                            objDb.wsCloseConnection(false, true);

                            Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                            crResult = Root.InnerXml.ToString();

                            try
                            {
                                ClsDataBaseLog clsDB = new ClsDataBaseLog();
                                // The log gets the error reply XML, not an exception.
                                clsDB.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "");
                            }
                            catch (System.Exception ex) { }

                            returnbookingno = 0;
                    }

                }
                else
                {
                    crResult = "Reservation Not Found";
                    objDb.wsCloseConnection(false, true);

                    Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                    crResult = Root.InnerXml.ToString();

                    try
                    {
                        ClsDataBaseLog clsDB = new ClsDataBaseLog();
                        clsDB.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "");
                    }
                    catch (System.Exception ex) { }
                    returnbookingno = 0;

                }

                #endregion

            }
            catch (System.Exception Ex)
            {
                // Uses the same mapping of messages as create. The log below receives the reply
                // XML, not the exception text.
                if (Ex.ToString().Contains("Rooms not available in Allocation Block"))
                    crResult = "Rooms not available in Allocation Block";
                else if (Ex.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available in PMS";
                else if (Ex.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (Ex.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if (Ex.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (Ex.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                {
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                }
                else if (Ex.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                {
                    crResult = "TIMEOUT EXPIRED";
                }
                else if (Ex.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                {
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                }
                else if (Ex.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                {
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                }
                else
                    crResult = "Reservation Error";

                Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                crResult = Root.InnerXml.ToString();

                try {

                    ClsDataBaseLog clsDB = new ClsDataBaseLog();
                    clsDB.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (System.Exception ex) { }

                    returnbookingno = 0;
            }

            return returnbookingno;
        }

        //CANCEL BOOKING
        public bool crCancelBooking(string crTknNo)
        {
            string XmlSoapAction = "";

            #region VARIABLEDEC
            clsExceptionDEDGE objErr = new clsExceptionDEDGE();
            XmlDocument Root = new XmlDocument();
            // fff adds three-digit milliseconds and zzz the local UTC offset; each row processed
            // below replaces this value with the hotel's global time.
            crTimeSpan = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz");
            #endregion

            clsGDSInterDEDGE Objcrs = new clsGDSInterDEDGE();
            Objcrs.crConString = crConString;
            // wsPmCncNo2 stays 0 if the serial query returns an empty string.
            Int64 wsReservNo = 0, wsPmCncNo2 = 0;
            Boolean fd_result;
            Boolean wrResult = false;

            try
            {
                string sDateFormatCheck = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (sDateFormatCheck.Substring(0, 1).ToString().ToUpper() == "M") { IsDBool = false; }
                else if (sDateFormatCheck.Substring(0, 1).ToString().ToUpper() == "D") { IsDBool = true; }

                // Only reservations in status 1, 2 or 3 are read, so an already cancelled booking
                // falls into the "Reservation does not exist" branch.
                crSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID=@CompanyID AND O_NM=@UniqueId AND RESERVE_STATUS IN(1,2,3)";
                // The look-up runs on objDb's own connection, which is closed right after.
                objDb.wsOpenConnection(crConString);
                SqlCommand sCmd = objDb.wsCon.CreateCommand();
                sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID.Trim());
                sCmd.Parameters.AddWithValue("@UniqueId", criHResId.Trim());
                sCmd.CommandText = crSql;
                DataTable dtResPendCancel = new DataTable();
                dtResPendCancel.Load(sCmd.ExecuteReader());
                objDb.wsCloseConnection();

                if (dtResPendCancel.Rows.Count != 0)
                {
                    // Each matching row is cancelled in turn on a fresh command from objDb. The
                    // shared fields such as crCrsNo, crArrival and crDeparture hold the row being
                    // handled, and crResult ends with the reply for the last row.
                    for (int wsRow = 0; wsRow < dtResPendCancel.Rows.Count; wsRow++)
                    {
                        crCrsNo = Convert.ToInt32(dtResPendCancel.Rows[wsRow]["R_NO"]);
                        crExPmsRNo = Convert.ToInt32(dtResPendCancel.Rows[wsRow]["R_NO"]);
                        wsReservNo = Convert.ToInt32(dtResPendCancel.Rows[wsRow]["RESERVE_NO"].ToString());
                        crArrival = Convert.ToDateTime(dtResPendCancel.Rows[wsRow]["ARRIVAL_DT"]);
                        crDeparture = Convert.ToDateTime(dtResPendCancel.Rows[wsRow]["DEPARTURE_DT"]);
                        string crCncres = dtResPendCancel.Rows[wsRow]["RESERVE_STATUS"].ToString().Trim();

                        if (crCncres != "9" || crCncres != "-9")
                        {
                            SqlCommand SqlCmd = objDb.wsOpenConnection(crConString, true);

                            clsCommonData clsData = new clsCommonData();
                            // fnGetGlobalTime gives a date and a time separated by a space.
                            // Slashes in the date become dashes and a T joins the two parts, so
                            // "a/b/c hh:mm" becomes "a-b-cThh:mm". A value without a space makes
                            // tme[1] throw into the catch.
                            crTimeSpan = clsData.fnGetGlobalTime(SqlCmd, crCompanyID);

                            string[] tme = crTimeSpan.Split(' ');
                            string t1 = tme[0];
                            string t2 = tme[1];
                            t1 = t1.Replace("/", "-");
                            crTimeSpan = t1 + "T" + t2;

                            #region GMT TIME

                            string wsGMTTM = "", wsGMTTM2 = "";
                            // fnGetGMT returns SQL text, not a value. It is concatenated into the
                            // UPDATE below so that the server computes Canc_Dt, Update_Dt and
                            // A_Dt.
                            GreenwichMeanTime gmTime = new GreenwichMeanTime();

                            //Getting Global Time
                            wsGMTTM = gmTime.fnGetGMTTime(crCompanyID, crConString, "1");

                            //Calculate GMT Time
                            string wsGMTDT = gmTime.fnGetGMT(GreenwichMeanTime.wGMT.wGMT_TT_1, wsGMTTM, ref wsGMTTM2);

                            #endregion

                            #region TRANSACTION NO

                            SqlCmd.Parameters.Clear();
                            SqlCmd.Parameters.AddWithValue("@CompanyID", crCompanyID);
                            SqlCmd.Parameters.AddWithValue("@ReserveNo", wsReservNo);
                            // The next cancel number is MAX+1, or 1 when no row exists, and it is
                            // written back to Fo_Trn_Type further down. UPDLOCK and HOLDLOCK keep
                            // the rows read locked until the enclosing transaction ends.
                            crSql = "SELECT ISNULL(MAX(TRN_SNO)+1,1) TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE COMPANY_ID=@CompanyID AND TRN_TY_ID='C'";

                            SqlCmd.CommandText = crSql;
                            String wsMemBo = SqlCmd.ExecuteScalar().ToString();
                            if (wsMemBo != "" && wsMemBo != string.Empty)
                            {
                                wsPmCncNo2 = Convert.ToInt64(wsMemBo);
                            }

                            #endregion

                            #region "RES TABLE BACKUP"

                            // A_DT takes UPDATE_DT only while it is still null, stamping the
                            // version that is about to be backed up.
                            SQL = " UPDATE FO_RESERVE SET A_DT = UPDATE_DT " +
                                        "WHERE COMPANY_ID = @CompanyID " +
                                        "AND RESERVE_NO = @ReserveNo AND A_DT IS NULL";

                            SqlCmd.CommandText = SQL;
                            SqlCmd.ExecuteNonQuery();
                            SQL = "";

                            #endregion

                            #region "RES1 TABLE BACKUP"

                            // The backup into FO_RESERVE1 is made only when no row with the same
                            // A_DT is already there, so running the cancel again does not
                            // duplicate it.
                            SQL = " SELECT COUNT(*) AS COUNT FROM FO_RESERVE A " +
                                           " INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID " +
                                           "AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT " +
                                           " AND A.RESERVE_NO = @ReserveNo" +
                                           " WHERE A.COMPANY_ID = @CompanyID";
                            SqlCmd.CommandText = SQL;
                            cnt = Convert.ToInt16(SqlCmd.ExecuteScalar());
                            if (cnt == 0)
                            {
                                SQL = "INSERT INTO FO_RESERVE1 SELECT * FROM FO_RESERVE WHERE COMPANY_ID = @CompanyID " +
                                                 "AND RESERVE_NO = @ReserveNo";
                                SqlCmd.CommandText = SQL;
                                SqlCmd.ExecuteNonQuery();
                            }

                            #endregion


                            // A false result throws a message that none of the checks in the catch
                            // matches, so the reply becomes "Reservation Error".
                            fd_result = fnRoomPosDelete(crCompanyID, "A", wsReservNo.ToString(), "1", "C", SqlCmd);
                            if (!fd_result)
                            {
                                throw new Exception("fnRoomPosDelete");
                            }

                            SqlCmd.Parameters.Clear();
                            SqlCmd.Parameters.AddWithValue("@CompanyID", crCompanyID);
                            SqlCmd.Parameters.AddWithValue("@ReserveNo", wsReservNo);
                            // ISNULL turns a reservation without a room block into -1.
                            SQL = "SELECT ISNULL(RM_BLK_NO,-1) FROM FO_RESERVE WHERE COMPANY_ID = @CompanyID " +
                                            " And RESERVE_NO = @ReserveNo";

                            SqlCmd.CommandText = SQL;
                            string wsBlkNo = SqlCmd.ExecuteScalar().ToString().Trim();

                            if (wsBlkNo != "")
                            {
                                int wsDel = Convert.ToInt32(objDb.wsGetVal(SQL));

                                // -1 means no room block, so only reservations with a block have
                                // their Fo_Rm_Blk_Pos rows deleted.
                                if (wsDel != -1)
                                {
                                    SQL = "DELETE FROM Fo_Rm_Blk_Pos WHERE COMPANY_ID = @CompanyID " +
                                            " And RES_NO = @ReserveNo";

                                    SqlCmd.CommandText = SQL;
                                    SqlCmd.ExecuteNonQuery();
                                }
                            }

                            SqlCmd.Parameters.AddWithValue("@CancNo", wsPmCncNo2);
                            SqlCmd.Parameters.AddWithValue("@CancReason", crWebSourceCode ?? "");
                            SqlCmd.Parameters.AddWithValue("@CancReqBy", crGdsCode ?? "");
                            SqlCmd.Parameters.AddWithValue("@CancBy", crGdsCode.Trim());
                            // A2_Ind keeps the old status before Reserve_Status becomes 9, and the
                            // block room fields are cleared. The status filter leaves alone any
                            // reservation already moved out of statuses 1 to 3.
                            SQL = " Update Fo_Reserve Set A2_Ind = Reserve_Status," +
                                          "Canc_No = @CancNo, Canc_Reason = @CancReason" +
                                          ", Canc_Req_By = @CancReqBy, Canc_Dt =" + wsGMTDT + ", " +
                                          "Canc_By = @CancBy, Update_Dt = " + wsGMTDT +
                                          ", Update_By = @CancBy, A_Dt = " + wsGMTDT + ", Reserve_Status = 9" +
                                          ",BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL,A3_1=1 " +
                                          " Where  Company_ID = @CompanyID " +
                                          " And Reserve_No = @ReserveNo AND RESERVE_STATUS IN (1,2,3)";

                            SqlCmd.CommandText = SQL;
                            SqlCmd.ExecuteNonQuery();


                            // Stores the cancel number taken above as the new last serial for type
                            // C.
                            SQL = " Update Fo_Trn_Type Set Trn_Sno = @CancNo" +
                                        " Where Company_ID = @CompanyID " +
                                        " And Trn_Ty_Id = 'C'";
                            SqlCmd.CommandText = SQL;
                            SqlCmd.ExecuteNonQuery();


                            // In mode A no success reply is built, so crResult keeps whatever it
                            // held before.
                            if (crActualMode != "A")
                                crResult = fnSuccessResp(crTknNo, crTimeSpan, criHRMsgId, crRMode, criHResId.ToString(), crSoapUserId, crSoapPsw);

                            objDb.wsCloseConnection(true, false);
                            wrResult = true;
                        }
                        else
                        {
                            crResult = "Reservation Already Cancelled";

                            Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                            crResult = Root.InnerXml.ToString();
                            wrResult = false;
                        }
                    }
                }
                else
                {
                    crResult = "Reservation does not exist";

                    Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                    crResult = Root.InnerXml.ToString();
                    wrResult = false;
                }

            }
            catch (System.Exception Ex)
            {
                // Uses the same mapping of messages as create and amend, and the log gets the full
                // exception text.
                if (Ex.ToString().Contains("Rooms not available in Allocation Block"))
                    crResult = "Rooms not available in Allocation Block";
                else if (Ex.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available in PMS";
                else if (Ex.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (Ex.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if (Ex.ToString().Contains("The request was aborted: The operation has timed out"))
                    crResult = "The operation has timed out";
                else if (Ex.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                {
                    crResult = "PMS PROPERTY CONNECTION FAILED";
                }
                else if (Ex.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                {
                    crResult = "TIMEOUT EXPIRED";
                }
                else if (Ex.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                {
                    crResult = "DEADLOCKED ON LOCK RESOURCES";
                }
                else if (Ex.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                {
                    crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                }
                else
                    crResult = "Reservation Error";

                Root = objErr.crError(crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHRMsgId, crRMode);
                crResult = Root.InnerXml.ToString();

                try
                {
                    ClsDataBaseLog clsDB = new ClsDataBaseLog();
                    clsDB.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }catch(System.Exception ex){}
                
                wrResult = false;
            }

            return wrResult;
        }

        /// <summary>
        /// True when every night from ADT up to but not including DDT has RMS rooms of type RTY
        /// free: total rooms plus the over-booking allowance (OVER_BOOK_PER of them, rounded down)
        /// less the rooms FO_ROOM_POS holds that night. Status 7 skips the check. A room type that
        /// is not active, or a failed query, leaves its reason in crResult.
        /// </summary>
        public bool GETPOSITION(DateTime ADT, DateTime DDT, string RTY, int RMS, string LocId, string Mode, int Indx, SqlCommand cmdTran)
        {
            // crStatus 7 skips every check, including the room type look-up.
            if (crStatus == 7)
                return true;
            try
            {
                // Clears the caller's parameters first; the finally block clears them again, so
                // nothing added here reaches the caller's next statement.
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyID", RTY ?? "");
                // A room type with C_IND 1 counts as not active as well.
                cmdTran.CommandText = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS, ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE WHERE COMPANY_ID=@CompanyID AND ROOM_TY_ID=@RoomTyID AND A_IND IS NULL AND (C_IND IS NULL OR C_IND <> 1)";
                DataTable dtRmType = new DataTable();
                dtRmType.Load(cmdTran.ExecuteReader());
                if (dtRmType.Rows.Count == 0)
                {
                    crResult = "ROOM TYPE IS NOT ACTIVE";
                    return false;
                }
                int totRooms = Convert.ToInt32(dtRmType.Rows[0]["TOT_ROOMS"]);
                // For example, 40 rooms at 5 percent give floor(2.0) = 2, so up to 42 can be held.
                int overBook = (int)Math.Floor(totRooms * Convert.ToDecimal(dtRmType.Rows[0]["OVER_BOOK_PER"]) / 100);
                cmdTran.CommandText = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyID";
                // With N6_IND 1, status R rooms count only when their A_IND is 1.
                string statusCond = Convert.ToString(cmdTran.ExecuteScalar()) == "1" ? "(STATUS_IND IN ('A','M','B','V') OR (STATUS_IND='R' AND A_IND=1))" : "STATUS_IND IN ('A','M','B','R','V')";
                // One typed parameter is reused for each night, and only its value changes.
                SqlParameter statusDt = cmdTran.Parameters.Add("@StatusDt", SqlDbType.DateTime);
                // Whole days between the two DateTimes set the count: arrival on the 10th and
                // departure on the 13th at the same time check the 10th, 11th and 12th, while
                // equal dates check nothing and return true.
                for (int i = 0; i < DDT.Subtract(ADT).Days; i++)
                {
                    statusDt.Value = ADT.Date.AddDays(i);
                    // Unlike the full inventory push, this check counts rows with W_IND null or
                    // any value other than 1 as held.
                    cmdTran.CommandText = "SELECT ISNULL(SUM(ROOMS),0) FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyID AND ROOM_TY_ID=@RoomTyID AND STATUS_DT=@StatusDt AND " + statusCond + " AND IN_OUT_IND IN (' ','I') AND (W_IND <> 1 OR W_IND IS NULL)";
                    // Fails when the request exceeds what is free: with 42 capacity and 41 held,
                    // RMS 2 gives 2 > 1, which is false.
                    if (RMS > totRooms + overBook - Convert.ToInt32(cmdTran.ExecuteScalar()))
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // The exception message left in crResult becomes the reply text on
                // crCreateBooking's single-stay path.
                crResult = ex.Message;
                return false;
            }
            finally
            {
                cmdTran.Parameters.Clear();
            }
        }

        /// <summary>
        /// False when a reservation of the company that is not cancelled (status 9) already
        /// carries this channel id (O_NM), or when the look-up fails.
        /// </summary>
        private bool wsChkDuplicateRec(string strCmpID, string strUniqId, SqlCommand sCmd)
        {
            try
            {
                sCmd.Parameters.Clear();
                sCmd.Parameters.AddWithValue("@CompanyId", strCmpID ?? "");
                sCmd.Parameters.AddWithValue("@UniqueId", strUniqId ?? "");
                sCmd.CommandText = "SELECT RESERVE_NO FROM FO_RESERVE WHERE COMPANY_ID=@CompanyId AND O_NM=@UniqueId AND RESERVE_STATUS != 9";
                // Convert.ToString turns null (no row) into "", so only a missing match counts as
                // no duplicate.
                string vno = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.Parameters.Clear();
                return vno == "";
            }
            catch (Exception)
            {
                // A failed look-up is reported as a duplicate, so the create stops instead of
                // going ahead.
                return false;
            }
        }

        /// <summary>
        /// DEDGE's success reply: the envelope and reply element of clsExceptionDEDGE.crError for the
        /// mode, holding Success and the reservation: the message GUID it answers (UniqueID Type
        /// 16) and the PMS reservation number (HotelReservationID ResID_Type 14).
        /// </summary>
        private string fnSuccessResp(string crTknNo, string crTimeSpan, string criHRMsgId, string crRMode, string crPmsNo, string crSoapUserId, string crSoapPsw)
        {
            string otaNs = clsException.OtaNs;
            // Starts from the error reply with an empty message and an empty message id, so the
            // envelope and reply element match the mode.
            XmlDocument xDoc = objErr.crError("", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, "", crRMode);
            XmlNode xErrors = xDoc.GetElementsByTagName("Errors", otaNs)[0];
            XmlElement xRs = (XmlElement)xErrors.ParentNode;
            // Success takes the place of Errors under the same parent, and the reservation details
            // are then added beside it.
            xRs.ReplaceChild(xDoc.CreateElement("Success", otaNs), xErrors);
            XmlElement xRes = clsException.fnElement(clsException.fnElement(xRs, otaNs, "HotelReservations"), otaNs, "HotelReservation");
            clsException.fnElement(xRes, otaNs, "UniqueID", "Type", "16", "ID", criHRMsgId);
            clsException.fnElement(clsException.fnElement(clsException.fnElement(xRes, otaNs, "ResGlobalInfo"), otaNs, "HotelReservationIDs"), otaNs, "HotelReservationID", "ResID_Type", "14", "ResID_Value", crPmsNo);
            return xDoc.InnerXml;
        }
        #endregion

        /// <summary>
        /// Maps the channel's hotel, room type and rate code to this property's on the caller's
        /// command: sets crUser (YYINTM0101.L_UID), crGdsCode, crRoomType (YYINTM0107) and
        /// crRateCode (YYINTM0106); when the hotel does not keep individual rate codes (M1_IND 0)
        /// an unmapped rate becomes "R". With no active channel row nothing is set. Returns crUser.
        /// </summary>
        public string crGetGDSUserRmRtTran(string crCompanyName, string crHotelCode, string crGdsRmTy, string crGdsRtTy, string strGdsCode, SqlCommand sCmd)
        {
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@RmTy", crGdsRmTy ?? "");
            sCmd.Parameters.AddWithValue("@RtTy", crGdsRtTy ?? "");
            sCmd.CommandText = "SELECT L_UID FROM YYINTM0101 WHERE COMPANY_ID=@CompanyID AND A_IND=1 AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID";
            object userId = sCmd.ExecuteScalar();
            // Without an active channel row, crUser, crRoomType and crRateCode keep their earlier
            // values and the earlier crUser is returned.
            if (userId != null && userId != DBNull.Value)
            {
                crUser = userId.ToString().Trim();
                crGdsCode = strGdsCode;
                sCmd.CommandText = "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RmTy AND A_IND=1";
                // Convert.ToString turns a missing mapping into "".
                crRoomType = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.CommandText = "SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RtTy AND A_IND=1";
                crRateCode = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.CommandText = "SELECT ISNULL(M1_IND,0) AS M1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND A_IND=1";
                // When M1_IND is not 0, crRateCode stays as mapped (possibly "") and crRateCodeIND
                // is left as it was.
                if (Convert.ToInt32(sCmd.ExecuteScalar()) == 0)
                {
                    if (crRateCode == "")
                    {
                        crRateCodeIND = "";
                        crRateCode = "R";
                    }
                    else crRateCodeIND = crRateCode;
                }
            }
            sCmd.Parameters.Clear();
            return crUser;
        }

        /// <summary>
        /// The same look-up on a connection of its own.
        /// </summary>
        public string crGetGDSUserRmRt(string crCompanyName, string crHotelCode, string crGdsRmTy, string crGdsRtTy, string strGdsCode)
        {
            using (SqlConnection sCon = new SqlConnection(crConString))
            {
                sCon.Open();
                // Opens its own connection and closes it when the look-up returns.
                return crGetGDSUserRmRtTran(crCompanyName, crHotelCode, crGdsRmTy, crGdsRtTy, strGdsCode, sCon.CreateCommand());
            }
        }

        /// <summary>
        /// True when the arrival falls on or after the account date (FO_CONTROL.CUR_DT); a failed
        /// look-up returns false with its message in ErrMsg.
        /// </summary>
        public bool crChkAccDtTrans(DateTime ArrDt, ref string ErrMsg, SqlCommand sCmd)
        {
            try
            {
                sCmd.Parameters.Clear();
                sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                // Only the date part of the arrival is compared.
                sCmd.Parameters.Add("@ArrDt", SqlDbType.DateTime).Value = ArrDt.Date;
                sCmd.CommandText = "SELECT DATEDIFF(DAY,CUR_DT,@ArrDt) FROM FO_CONTROL WHERE COMPANY_ID=@CompanyID";
                int days = Convert.ToInt32(sCmd.ExecuteScalar());
                sCmd.Parameters.Clear();
                // DATEDIFF counts day boundaries: an arrival on CUR_DT gives 0 and passes, one day
                // earlier gives -1 and fails. With no FO_CONTROL row, null converts to 0 and the
                // check passes.
                return days >= 0;
            }
            catch (Exception ex)
            {
                sCmd.Parameters.Clear();
                ErrMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The B_IND (rates include tax) flag of the hotel's active YYINTM0105 row for this
        /// channel; "" when there is no such row.
        /// </summary>
        public string crGetTaxInclId(string strGdsCode, string HotelCode, SqlCommand sCmd)
        {
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
            sCmd.CommandText = "SELECT ISNULL(B_IND,0) AS B_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyID AND CM_ID=@CmID AND INT_HOTEL_ID=@HotelCode AND A_IND=1";
            // A missing row gives "", while a row whose B_IND is null gives "0".
            string taxIncl = Convert.ToString(sCmd.ExecuteScalar());
            sCmd.Parameters.Clear();
            return taxIncl;
        }

        /// <summary>
        /// The tax flags (C_IND, D_IND) of the booking's OTA in the hotel's active OTA mapping
        /// (YYINTM0104) for this channel; no rows when the OTA is not mapped.
        /// </summary>
        public DataTable FnGetOTABasedTaxType(string strCompanyID, string HotelCode, string strGdsCode, string OtaID, SqlCommand sCmd)
        {
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", strCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@OtaID", OtaID ?? "");
            sCmd.CommandText = "SELECT ISNULL(C_IND,0) AS C_IND, ISNULL(D_IND,0) AS D_IND FROM YYINTM0104 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND OTA_ID=@OtaID AND A_IND=1";
            DataTable dtTax = new DataTable();
            // The command's parameters are cleared right after the read, so the caller's next
            // statement starts without them.
            dtTax.Load(sCmd.ExecuteReader());
            sCmd.Parameters.Clear();
            return dtTax;
        }

        /// <summary>
        /// The property's room type mapped to the channel's room type (YYINTM0107); "" when none.
        /// </summary>
        public string fnGetRoomTypeID(string strConString, string strCompanyID, string HotelCode, string strGdsCode, string strRmType)
        {
            using (SqlConnection sCon = new SqlConnection(strConString))
            {
                sCon.Open();
                SqlCommand sCmd = sCon.CreateCommand();
                sCmd.Parameters.AddWithValue("@CompanyID", strCompanyID ?? "");
                sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
                sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
                sCmd.Parameters.AddWithValue("@RmTy", strRmType ?? "");
                sCmd.CommandText = "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RmTy AND A_IND=1";
                // The result is trimmed, and a missing mapping gives "".
                return Convert.ToString(sCmd.ExecuteScalar()).Trim();
            }
        }

        /// <summary>
        /// GETPOSITION on a connection of its own: false, with ErrMsg set, when some night lacks
        /// the rooms in the PMS.
        /// </summary>
        public bool fnChkRoomsAvailability(DateTime ADT, DateTime DDT, string RTY, int RMS, string LocId, string strConString, ref string ErrMsg)
        {
            using (SqlConnection sCon = new SqlConnection(strConString))
            {
                sCon.Open();
                // Every false result from GETPOSITION, including an inactive room type or a failed
                // query, is reported here as "Rooms Not Available in PMS"; GETPOSITION's own
                // reason stays in crResult.
                if (GETPOSITION(ADT, DDT, RTY, RMS, LocId, "N", 1, sCon.CreateCommand()))
                    return true;
                ErrMsg = "Rooms Not Available in PMS";
                return false;
            }
        }

    }
}
