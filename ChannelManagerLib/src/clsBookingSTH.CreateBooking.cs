/*
 * Looks up the channel's user, agent, room type and rate code for a hotel and then creates a
 * reservation in the caller's transaction, answering with an OTA_HotelResNotifRS XML document. The
 * two lookup methods do the same work: one opens and closes its own connection through objDb, and
 * the other runs on a SqlCommand the caller supplies. Both write their results into class fields
 * (crUser, crGdsCode, crTrvAgentCode, crRoomType, crRateCode, crRateCodeIND), and crCreateBooking
 * reads crRoomType and crTrvAgentCode from those fields. The lookup should therefore run first.
 * crCreateBooking is called once per room-stay, with dVal counting from 0 to totRoomStyCnt - 1.
 * Only the last call builds the success XML; every call leaves its XML or error text in crResult
 * and the reservation number in PMSRNO.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using CommonFunction;
using EncryptDecypt;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        /// <summary>
        /// Returns the channel's login user for the hotel and, as side effects, fills the agent,
        /// room type and rate code fields from the mapping tables. If no mapping row exists, none
        /// of these fields are touched, and the method returns whatever crUser already held.
        /// </summary>
        public String crGetGDSUserRmRt(String crCompanyName, String crHotelCode, String crGdsRmTy, String crGdsRtTy, String strGdsCode)
        {
            var crGdsName = String.Empty;

            // Filters on the crCompanyID field and on active rows (A_IND=1). Only the first
            // matching row's L_UID is used further down.
            crSql = "SELECT L_UID,C_ID FROM YYINTM0101 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND A_IND=1 AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(strGdsCode) + "'";
            // The connection stays open for all the lookups below and is closed after the if
            // block, whether or not a mapping row was found.
            objDb.wsOpenConnection(crConString);
            var dsUser = objDb.wsGetRows(crSql);
            if (dsUser.Rows.Count != 0)
            {
                crUser = dsUser.Rows[0]["L_UID"].ToString().Trim();
                crGdsCode = strGdsCode;
                // The agent name pattern depends on the channel code: "STH" selects one LIKE
                // pattern and every other code selects the other.
                if (strGdsCode == "STH")
                    crGdsName = "DRANOVIA/GDS%";
                else if (crGdsName == "")
                    crGdsName = "STAAHMAX%";
                // The agent is matched by name against the chosen pattern or a second fixed
                // pattern, limited to party type 'C'. When several agents match, the value comes
                // from whichever row the query returns first.
                crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND (TRV_AGENT_NM LIKE '" + crGdsName + "' OR TRV_AGENT_NM LIKE 'DRANOVIA\\GDS%') AND PARTY_TY_ID='C'";
                crTrvAgentCode = objDb.wsGetVal(crSql);
                // Turns the channel's room type id (crGdsRmTy, matched against A_ID) into the
                // hotel's own room type through the active mapping rows.
                crSql = "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(strGdsCode) + "' AND A_ID='" + fnSqlText(crGdsRmTy) + "' AND A_IND=1";
                crRoomType = objDb.wsGetVal(crSql);
                //-> for MAX room type
                if (strGdsCode == "WIN")
                {
                    // For the "WIN" channel the rate code received from the channel is used
                    // unchanged, with no mapping lookup.
                    crRateCode = crGdsRtTy;
                }
                else
                {
                    // For every other channel the channel's rate id is mapped to the hotel's
                    // RATE_ID through the active mapping rows.
                    crSql = "SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(strGdsCode) + "' AND A_ID='" + fnSqlText(crGdsRtTy) + "' AND A_IND=1";
                    crRateCode = objDb.wsGetVal(crSql);
                }
                //-> Suspect Individual Rate Code Indicator
                Int32 intIND = 0;
                // The hotel-level indicator decides whether a default rate code applies; ISNULL
                // turns a null column into 0.
                crSql = " SELECT ISNULL(M1_IND,0) AS M1_IND FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND A_IND=1";
                intIND = objDb.wsGetInt(crSql);
                // With the indicator at 0, an unmapped rate becomes the default: crRateCode ""
                // sets crRateCodeIND to "" and crRateCode to "R", while a mapped rate such as
                // "BAR" is copied into crRateCodeIND. A non-zero indicator leaves crRateCodeIND as
                // it was.
                if (intIND == 0)
                {
                    if (crRateCode == "")
                    {
                        crRateCodeIND = "";
                        crRateCode = "R";
                    }
                    else crRateCodeIND = crRateCode;
                }
            }
            // Closes the connection opened above, on both the found and not-found paths.
            objDb.wsCloseConnection();
            //->
            return crUser;
        }

        /// <summary>
        /// Same lookups as crGetGDSUserRmRt, but every query runs on the caller's sCmd, so it joins
        /// that command's connection and transaction. The caller owns the connection; nothing is
        /// opened or closed here.
        /// </summary>
        public String crGetGDSUserRmRtTrans(String crCompanyName, String crHotelCode, String crGdsRmTy, String crGdsRtTy, String strGdsCode, SqlCommand sCmd)
        {
            var crGdsName = String.Empty;

            crSql = "SELECT L_UID,C_ID FROM YYINTM0101 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND A_IND=1 AND CM_ID='" + fnSqlText(strGdsCode) + "'";
            var dsUser = new DataTable();
            sCmd.CommandText = crSql;
            // DataTable.Load reads all rows from the reader. That frees the command's connection
            // for the ExecuteScalar calls that follow on the same sCmd.
            var objSqlDr1 = sCmd.ExecuteReader();
            dsUser.Load(objSqlDr1); ;
            //-> Load CODE
            if (dsUser.Rows.Count != 0)
            {
                crUser = dsUser.Rows[0]["L_UID"].ToString().Trim();
                crGdsCode = strGdsCode;
                if (strGdsCode == "STH")
                    crGdsName = "DRANOVIA/GDS%";
                else if (crGdsName == "")
                    crGdsName = "STAAHMAX%";
                crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND (TRV_AGENT_NM LIKE '" + crGdsName + "' OR TRV_AGENT_NM LIKE 'DRANOVIA\\GDS%') AND PARTY_TY_ID='C'";
                sCmd.CommandText = crSql;
                // ExecuteScalar returns null when no agent matches, and Convert.ToString turns
                // that into "", so crTrvAgentCode is never null after this line.
                crTrvAgentCode = Convert.ToString(sCmd.ExecuteScalar());
                crSql = "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(strGdsCode) + "' AND A_ID='" + fnSqlText(crGdsRmTy) + "' AND A_IND=1";
                sCmd.CommandText = crSql;
                // An unmapped room type likewise becomes "" rather than null.
                crRoomType = Convert.ToString(sCmd.ExecuteScalar());
                //-> for MAX room type
                if (strGdsCode == "WIN")
                {
                    crRateCode = crGdsRtTy;
                }
                else
                {
                    crSql = "SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND CM_ID='" + fnSqlText(strGdsCode) + "' AND A_ID='" + fnSqlText(crGdsRtTy) + "' AND A_IND=1";
                    sCmd.CommandText = crSql;
                    // An unmapped rate id gives "". If the indicator below is 0, that "" becomes
                    // the default rate "R".
                    crRateCode = Convert.ToString(sCmd.ExecuteScalar());
                }
                //-> Suspect Individual Rate Code Indicator
                Int32 intIND = 0;
                crSql = " SELECT ISNULL(M1_IND,0) AS M1_IND FROM YYINTM0105 WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND INT_HOTEL_ID='" + fnSqlText(crHotelCode) + "' AND A_IND=1";
                sCmd.CommandText = crSql;
                // With no active YYINTM0105 row, ExecuteScalar returns null and Convert.ToInt16
                // gives 0, so the default-rate rule below applies.
                intIND = Convert.ToInt16(sCmd.ExecuteScalar());
                if (intIND == 0)
                {
                    if (crRateCode == "")
                    {
                        crRateCodeIND = "";
                        crRateCode = "R";
                    }
                    else crRateCodeIND = crRateCode;
                }
            }
            //->
            return crUser;
        }

        /// <summary>
        /// Creates one room-stay of a reservation inside cmdTran's transaction and returns true on
        /// success, with the new number in PMSRNO. On failure it returns false, sets PMSRNO to 0
        /// and puts an error XML in crResult. dVal is the zero-based room-stay index; the duplicate
        /// check runs only for index 0, and the success XML is built only for the last index.
        /// </summary>
        public Boolean crCreateBooking(String crTknNo, SqlCommand cmdTran, Boolean updtResr, Int32 roomStyCnt, Int32 totRoomStyCnt, Boolean rmStyCntChkFlag, Int32 dVal, out Int64 PMSRNO, DataTable dtTariffTable)
        {
            var objInter = new clsGDSInterSTH();
            objInter.crConString = crConString;
            // notifRq is the root element name passed to objErr.crError for every error document
            // this method produces.
            notifRq = "OTA_HotelResNotifRS"; // default
            var xd = new XmlDocument();

            var objCommon = new clsCommonData();
            
            Int32 shSerCh = 0;

            try
            {
                var shtrd = System.Threading.Thread.CurrentThread;
                //-> date formatting                        
                var strDateSep = shtrd.CurrentCulture.DateTimeFormat.ShortDatePattern;
                // Records whether the thread culture writes dates month-first or day-first. For
                // example, "M/d/yyyy" gives false and "dd-MM-yyyy" gives true; a pattern starting
                // with "y" leaves IsDBool unchanged.
                if (strDateSep.Substring(0, 1).ToString().ToUpper() == "M")
                    IsDBool = false;
                else if (strDateSep.Substring(0, 1).ToString().ToUpper() == "D")
                    IsDBool = true;
                //->
                crTimeSpan = objCommon.fnGetGlobalTime(cmdTran, crCompanyID);
                // The global time is split at the first space, its date part has "/" replaced by
                // "-", and the two parts are joined with "T". "a/b/c hh:mm:ss" becomes
                // "a-b-cThh:mm:ss". A value without a space makes shtsT[1] throw, and the outer
                // catch then returns "Reservation Error".
                var shtsT = crTimeSpan.Split(' ');
                var shDt = shtsT[0];
                var shTm = shtsT[1];
                shDt = shDt.Replace("/", "-");
                crTimeSpan = shDt + "T" + shTm;
                // Only the first room-stay checks for a duplicate. Later room-stays of the same
                // booking share criHResId and would otherwise be rejected by the rows the first
                // one created.
                if (dVal == 0)
                {
                    //-> added for duplicate check in Restart Case
                    Boolean IsDup;
                    String msgDup = string.Empty;
                    IsDup = wsChkDuplicateRec(crCompanyID.Trim(), criHResId.Trim(), cmdTran);
                    // A false result from wsChkDuplicateRec is treated as "duplicate exists", and
                    // the booking is refused before anything is written.
                    if (!IsDup)
                    {
                        crResult = "Cannot create Duplicate Booking";
                        xd = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = xd.InnerXml.ToString();
                        //->
                        try
                        {
                            // Logging failures are swallowed so that the duplicate error already
                            // in crResult is still returned.
                            var objDblog = new CommonFunction.ClsDataBaseLog();
                            objDblog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                        }
                        catch (Exception ex) { }
                        PMSRNO = 0;
                        return false;
                    }
                    //-<
                }
                // Only a null crCurrency triggers the lookup; an empty string is kept as it is.
                // The company's base currency is read inside the same transaction.
                if (crCurrency == null)
                {
                    crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "'";
                    cmdTran.CommandText = crSql;
                    crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                }
                //->
                Boolean blnGetBlcoking = false;
                Int32 shBlkNo = 0;
                Int32 shRstp = 1;
                DataTable dsRpk = new DataTable();
                if (shRstp != 0)
                {
                    //-> was changed because travel agent block rooms and block not required here.
                    if (TrvAgentInd == 1)
                    {
                        // In travel agent mode, the agent code found in crGetGDSUserRmRt is
                        // replaced by the STADM or DRANOVIA agent, and its block decides
                        // availability.
                        var crAgentName = "STADM";
                        // In agent mode the agent chosen by the lookup method is replaced by one
                        // matched through these name patterns, with party type 'C'. The value is
                        // trimmed in the next call, which would fail if crRoomType had never been
                        // set.
                        crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID='" + fnSqlText(crCompanyID.Trim()) + "' AND (TRV_AGENT_NM LIKE '" + crAgentName + "' OR TRV_AGENT_NM LIKE 'DRANOVIA%') AND PARTY_TY_ID='C'";
                        cmdTran.CommandText = crSql;
                        crTrvAgentCode = Convert.ToString(cmdTran.ExecuteScalar());
                        // GETBLOCKNO returns the agent's block number for the stay, with 0 meaning
                        // no block. It can also update shRstp and BlockType through ref. BlockType
                        // 3 later skips the free-room check.
                        shBlkNo = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), crRooms, ref shRstp, cmdTran, blnGetBlcoking, ref BlockType, "");
                    }
                    else shBlkNo = 1;
                    //-<
                    if (shBlkNo != 0)
                    {
                        try
                        {
                            // Passed to GETPOSITION as a fixed amount of 1 for every check below.
                            Int32 amt = 1;
                            //-> checking rate type mathcing with room styling count
                            if (roomStyCnt > 1 && rmStyCntChkFlag)
                            {
                                if (shSerCh == 0)
                                {
                                    // When a multi-room-stay booking is checked, free rooms are
                                    // verified unless the agent block is type 3. In that case the
                                    // block is taken as enough, and the reservation is created
                                    // without GETPOSITION.
                                    if (BlockType != 3)
                                    {
                                        // GETPOSITION is asked about the stay dates, room type,
                                        // room count and property. False ends the call with "Rooms
                                        // Not Available" before CREATECRRES runs, so nothing is
                                        // written for this room-stay.
                                        if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", amt, cmdTran))
                                        {
                                            objDb.wsCloseConnection(false, true);
                                            xd = objErr.crError(notifRq, "Rooms Not Available ", crTknNo, crTimeSpan);
                                            crResult = xd.InnerXml.ToString();
                                            PMSRNO = 0;
                                            return false;
                                        }
                                    }
                                    // CREATECRRES receives dVal + 1 as a one-based room-stay
                                    // number alongside dVal itself. For example, the second
                                    // room-stay passes 2 and 1. Its return value is the
                                    // reservation number kept in the PMSNO field.
                                    PMSNO = CREATECRRES(crRMode, (dVal + 1), cmdTran, shBlkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                }
                                else if (shSerCh == 1)
                                {
                                    if (crBkLocOffline.Trim() == "1")
                                    {
                                        PMSNO = CREATECRRES(crRMode, (dVal + 1), cmdTran, shBlkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                    }
                                    else if (crBkLocOffline.Trim() != "1")
                                    {
                                        if (BlockType != 3)
                                        {
                                            if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", amt, cmdTran))
                                            {
                                                PMSNO = CREATECRRES(crRMode, (dVal + 1), cmdTran, shBlkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                            }
                                            else
                                            {
                                                DateTime d = DateTime.UtcNow;
                                                DateTime d2 = Convert.ToDateTime(crBkXmlUtc);

                                                //difference in minutes
                                                TimeSpan t = d.Subtract(d2);
                                                if (t.TotalMinutes <= 30)
                                                {
                                                    PMSNO = CREATECRRES(crRMode, (dVal + 1), cmdTran, shBlkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                                }
                                                else
                                                {
                                                    objDb.wsCloseConnection(false, true);
                                                    xd = objErr.crError(notifRq, "Rooms Not Available ", crTknNo, crTimeSpan);
                                                    crResult = xd.InnerXml.ToString();
                                                    PMSRNO = 0;
                                                    return false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            PMSNO = CREATECRRES(crRMode, (dVal + 1), cmdTran, shBlkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Single room-stays, or bookings whose styling check flag is off,
                                // take this path.
                                if (shSerCh == 0)
                                {
                                    // Without agent mode, free rooms must be confirmed by
                                    // GETPOSITION. In agent mode the block found by GETBLOCKNO
                                    // stands in for that check, and the reservation is created
                                    // directly.
                                    if (TrvAgentInd == 0)
                                    {
                                        if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", amt, cmdTran))
                                        {
                                            PMSNO = CREATECRRES(crRMode, (dVal + 1), cmdTran, shBlkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                        }
                                        else
                                        {
                                            objDb.wsCloseConnection(false, true);
                                            xd = objErr.crError(notifRq, "Rooms Not Available ", crTknNo, crTimeSpan);
                                            crResult = xd.InnerXml.ToString();
                                            PMSRNO = 0;
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        // Agent mode: no GETPOSITION call, because the block
                                        // number from GETBLOCKNO has already been found non-zero.
                                        PMSNO = CREATECRRES(crRMode, (dVal + 1), cmdTran, shBlkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                    }                                
                                }
                                else if (shSerCh == 1)
                                {
                                    if (crBkLocOffline.Trim() == "1")
                                    {
                                        PMSNO = CREATECRRES(crRMode, (dVal + 1), cmdTran, shBlkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                    }
                                }
                            }
                            // The out value mirrors the PMSNO field after whichever CREATECRRES
                            // call ran above.
                            PMSRNO = PMSNO;
                            //-<
                            //-> Xml response start
                            if (dVal == (totRoomStyCnt - 1))
                            {
                                // A zero reservation number from CREATECRRES on the last room-stay
                                // ends with false. crResult is not changed on this path.
                                if (PMSNO == 0)
                                {
                                    objDb.wsCloseConnection(false, true);
                                    return false;
                                }
                                //-> let us start with the XML structure
                                xd.InsertBefore(xd.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xd.ChildNodes[0]);
                                // The root carries the caller's token as EchoToken and the
                                // formatted crTimeSpan as TimeStamp, so the response can be
                                // matched to its request.
                                var xeRoot = xd.CreateElement("OTA_HotelResNotifRS");
                                xeRoot.SetAttribute("ResResponseType", "Committed");
                                xeRoot.SetAttribute("EchoToken", crTknNo);
                                xeRoot.SetAttribute("TimeStamp", crTimeSpan);
                                xeRoot.SetAttribute("Target", "Production");
                                xeRoot.SetAttribute("Version", "1.000");
                                xd.AppendChild(xeRoot);
                                //-> Success
                                var xeSuccess = xd.CreateElement("Success");
                                xeRoot.AppendChild(xeSuccess);
                                //-> HotelReservations
                                var xeHotelRes = xd.CreateElement("HotelReservations");
                                xeRoot.AppendChild(xeHotelRes);
                                //-> Hotel reservation
                                var xeHotelResvn = xd.CreateElement("HotelReservation");
                                xeHotelRes.AppendChild(xeHotelResvn);
                                //-> ResGlobalInfo
                                var xeResGInfo = xd.CreateElement("ResGlobalInfo");
                                xeHotelResvn.AppendChild(xeResGInfo);
                                //-> HotelReservationIDs
                                var xeResIDS = xd.CreateElement("HotelReservationIDs");
                                xeResGInfo.AppendChild(xeResIDS);
                                //-> HotelResID
                                var xeResIDSub = xd.CreateElement("HotelReservationID");
                                // Type 8 carries the channel's reservation id criHResId, and type
                                // 3 below carries the reservation number from CREATECRRES. Both
                                // sit under HotelReservationIDs.
                                xeResIDSub.SetAttribute("ResID_Type", "8");
                                xeResIDSub.SetAttribute("ResID_Value", criHResId);
                                xeResIDS.AppendChild(xeResIDSub);
                                xeResIDSub = xd.CreateElement("HotelReservationID");
                                xeResIDSub.SetAttribute("ResID_Type", "3");
                                xeResIDSub.SetAttribute("ResID_Value", PMSNO.ToString());
                                xeResIDS.AppendChild(xeResIDSub);
                                // Only "WIN" responses get a Total element, and it is appended to
                                // ResGlobalInfo rather than to the id list. Its Tariff is wsCTTa2
                                // with two decimals, so 1234.5 becomes "1234.50".
                                if (crGdsCode == "WIN")
                                {
                                    xeResIDSub = xd.CreateElement("Total");
                                    xeResIDSub.SetAttribute("Tariff", wsCTTa2.ToString("0.00"));
                                    xeResGInfo.AppendChild(xeResIDSub);
                                }
                                // The serialised document, including the declaration, is what the
                                // caller reads from crResult on success.
                                crResult = xd.InnerXml.ToString();
                                //-<
                                return true;
                            }
                        }
                        catch (TimeoutException ex)
                        {
                            // A TimeoutException during availability checks or creation gives its
                            // own "Timeout Expired" message instead of the generic retry text.
                            objDb.wsCloseConnection(false, true);
                            xd = objErr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                            crResult = xd.InnerXml.ToString();
                            PMSRNO = 0;
                            return false;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure while creating the room-stay returns a retry
                            // message to the channel, while the real exception message is written
                            // to the database log.
                            objDb.wsCloseConnection(false, true);
                            xd = objErr.crError(notifRq, "The booking will be processed again...", crTknNo, crTimeSpan);
                            crResult = xd.InnerXml.ToString();
                            //->
                            try
                            {
                                var objDblog = new CommonFunction.ClsDataBaseLog();
                                objDblog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                            }
                            catch (Exception ex1) { }
                            PMSRNO = 0;
                            return false;
                        }
                    }
                    else
                    {
                        // Agent mode found no block for the stay (GETBLOCKNO returned 0), so no
                        // reservation is attempted.
                        crResult = "Travel Agent Block Not Available";
                        objDb.wsCloseConnection(false, true);
                        xd = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = xd.InnerXml.ToString();
                        //->
                        try
                        {
                            var objDblog = new CommonFunction.ClsDataBaseLog();
                            objDblog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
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
                    xd = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                    crResult = xd.InnerXml.ToString();
                    //->
                    try
                    {
                        var objDblog = new CommonFunction.ClsDataBaseLog();
                        objDblog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex) { }
                    PMSRNO = 0;
                    return false;
                }
                // Reached by every room-stay except the last one: those calls return true with
                // PMSRNO set and leave building the response to the last call.
                return true;
            }
            catch (TimeoutException ex)
            {
                // Catches timeouts raised before the inner try, for example in the duplicate
                // check, the currency lookup or GETBLOCKNO.
                objDb.wsCloseConnection(false, true);
                xd = objErr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                crResult = xd.InnerXml.ToString();
                PMSRNO = 0;
                return false;
            }
            catch (Exception ex)
            {
                // Failures are matched by text found anywhere in ex.ToString(), which also
                // includes inner exceptions. The first match wins. The first four checks are
                // case-sensitive and the rest compare upper-cased text; for example, an exception
                // containing "ROOMS NOT AVAILABLE" gives "Rooms Not Available". Anything unmatched
                // becomes "Reservation Error".
                if (ex.ToString().Contains("Block Rooms not available")) crResult = "Block Rooms not available in Travel Agent Block";
                else if (ex.ToString().Contains("ROOMS NOT AVAILABLE")) crResult = "Rooms Not Available";
                else if (ex.ToString().Contains("ERROR: PAX CAN NOT")) crResult = "Pax can not be zero";
                else if (ex.ToString().Contains("Tariff is not available for the selected Rate Type")) crResult = "Tariff is not available for the selected Rate Type";
                else if (ex.ToString().Contains("The request was aborted: The operation has timed out")) crResult = "The operation has timed out";
                else if (ex.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED")) crResult = "PMS PROPERTY CONNECTION FAILED";
                else if (ex.ToString().ToUpper().Contains("TIMEOUT EXPIRED")) crResult = "TIMEOUT EXPIRED";
                else if (ex.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES")) crResult = "DEADLOCKED ON LOCK RESOURCES";
                else if (ex.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED")) crResult = "THE UNDERLYING CONNECTION WAS CLOSED";
                else crResult = "Reservation Error";
                // The mapped message is wrapped in the standard error XML, while the raw exception
                // message is what gets logged below.
                xd = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = xd.InnerXml.ToString();
                //->
                try
                {
                    var objDblog = new CommonFunction.ClsDataBaseLog();
                    objDblog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex1) { }
                // Every failure path in this method ends with PMSRNO at 0 and a false result, so
                // the caller can rely on both to detect an error.
                PMSRNO = 0;
                return false;
            }
        }
    }
}
