/*
 * Creates one row of a multi-row channel reservation on the caller's SqlCommand, and answers with
 * an OTA_HotelResNotifRS document left in crResult. It first checks that the channel reservation
 * exists in FO_RESERVE, and on the first row (dVal 0) it rejects duplicates. It then fills in a
 * missing currency, can take a travel-agent block from GETBLOCKNO, checks positions with
 * GETPOSITION and creates the row through CREATECRRES_MultiRow. Only the call whose dVal equals
 * totRoomStyCnt - 1 builds the Committed reply. Each failure sets PMSRNO to 0, puts an
 * objErr.crError document in crResult and returns false. fnExecScalarWithParams binds SQL
 * parameters to the shared command only for the length of one query.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using System.Net.Http;
using System.Data.OleDb;
using System.Data.Odbc;
using CommonFunction;
using wsInit;
using LangTransLib;
using System.Xml.Linq;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        /// <summary>
        /// Booking Create Process for MultiRow with B2C Booking
        /// </summary>
        /// <param name="crTknNo"></param>
        /// <param name="cmdTran"></param>
        /// <param name="updtResr"></param>
        /// <param name="roomStyCnt"></param>
        /// <param name="totRoomStyCnt"></param>
        /// <param name="rmStyCntChkFlag"></param>
        /// <param name="dVal"></param>
        /// <param name="PMSRNO"></param>
        /// <param name="dtTariffTable"></param>
        /// <param name="LineId"></param>
        /// <returns></returns>
        public bool crCreateBooking_MultiRow(string crTknNo, SqlCommand cmdTran, Boolean updtResr, int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, out long PMSRNO, DataTable dtTariffTable, string LineId)
        {
            clsGDSInterSTH objBookSTH = new clsGDSInterSTH();
            objBookSTH.crConString = crConString;
            // notifRq is the response name passed to every objErr.crError call below, so error
            // replies carry the same message name as the success reply built at the end.
            notifRq = "OTA_HotelResNotifRS";
            XmlDocument crds = new XmlDocument();
            XmlElement crele;

            clsCommonData objCommon = new clsCommonData();
            int sPosChk = 0;

            try
            {
                // IsDBool is set from the first letter of the culture's short date pattern: M
                // gives false and D gives true. A pattern that starts with any other letter, such
                // as y, leaves IsDBool at its earlier value.
                string DatePat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (DatePat.Substring(0, 1).ToString().ToUpper() == "M")
                    IsDBool = false;
                else if (DatePat.Substring(0, 1).ToString().ToUpper() == "D")
                    IsDBool = true;
                crTimeSpan = objCommon.fnGetGlobalTime(cmdTran, crCompanyID);
                // The global time is split on spaces. The date part has its slashes turned into
                // dashes and is joined to the time part with a T. Anything after a second space is
                // dropped. A value with no space makes xSplit1[1] throw, and the outer catch
                // reports that as Reservation Error.
                String[] xSplit1 = crTimeSpan.Split(' ');
                String dtTC = xSplit1[0];
                String tmTC = xSplit1[1];
                dtTC = dtTC.Replace("/", "-");
                crTimeSpan = dtTC + "T" + tmTC;
                //Booking Checking
                try
                {
                    // The channel reservation must already exist in FO_RESERVE under this company,
                    // with O_NM equal to criHResId. A count of zero closes the connection, logs
                    // the reply and stops the booking.
                    crSql = "SELECT COUNT(*) FROM FO_RESERVE WHERE COMPANY_ID=@COMPANY_ID AND O_NM=@O_NM ";
                    cmdTran.CommandText = crSql;
                    // Any exception in this check, including an OverflowException from
                    // Convert.ToInt16 when the count is above 32767, is swallowed by the empty
                    // catch below. The booking then goes on as if the reservation had been found.
                    int CntFound = Convert.ToInt16(fnExecScalarWithParams(cmdTran, new SqlParameter("@COMPANY_ID", crCompanyID.Trim()), new SqlParameter("@O_NM", criHResId.Trim())));
                    if (CntFound == 0)
                    {
                        crResult = "Reservation Not Found";
                        objDb.wsCloseConnection(false, true);
                        crds = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = crds.InnerXml.ToString();
                        ClsDataBaseLog DataBaseLog = new ClsDataBaseLog();
                        DataBaseLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                        PMSRNO = 0;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                }
                // Only the first row (dVal 0) is checked for duplicates, keyed by company, channel
                // id and LineId. A false return means a duplicate exists. This rejection builds
                // the error reply but writes no DB log.
                if (dVal == 0)
                {
                    Boolean bDupFlg = true;
                    string BookingIdExists = string.Empty;
                    bDupFlg = wsChkDuplicateRec_Multi(crCompanyID.Trim(), criHResId.Trim(), LineId);
                    if (bDupFlg == false)
                    {
                        crResult = "Cannot create Duplicate Booking";
                        crds = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = crds.InnerXml.ToString();
                        PMSRNO = 0;
                        return false;
                    }
                }
                //crCurrency - XML LEvel CurrencyID
                if (crCurrency == null)
                {
                    // When the request gave no currency, the company's base currency is used.
                    // Convert.ToString turns a missing row into an empty string rather than null,
                    // so later rows on this instance skip the query.
                    crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@COMPANY_ID";
                    cmdTran.CommandText = crSql;
                    crCurrency = Convert.ToString(fnExecScalarWithParams(cmdTran, new SqlParameter("@COMPANY_ID", crCompanyID.Trim())));
                }
                Boolean updtFlg = false;
                int blkNo = 0;
                int rmsAvail = 1;
                DataTable facTable = new DataTable();
                // rmsAvail is fixed at 1 here, so execution always enters this block. GETBLOCKNO may
                // change rmsAvail through ref.
                if (rmsAvail != 0)
                {
                    // When TrvAgentInd is 1, the channel agent is looked up by name and a block is
                    // taken from GETBLOCKNO. A result of 0 means there is no block for the dates,
                    // room type and room count. Without agent mode, blkNo is forced to 1 so the
                    // booking goes ahead without a block.
                    if (TrvAgentInd == 1)
                    {
                        string TrvAgntMts = "STADM"; //STADM=ST-AH Direct Minus & (%)
                        // LIKE 'STADM' has no wildcard, so it matches that name only as the
                        // collation compares it. The second pattern matches any name with that
                        // prefix. Only agents with PARTY_TY_ID 'C' qualify, and only the first row
                        // returned is used.
                        crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID=@COMPANY_ID AND (TRV_AGENT_NM LIKE '" + TrvAgntMts + "' OR TRV_AGENT_NM LIKE 'DRANOVIA%') AND PARTY_TY_ID='C'";
                        cmdTran.CommandText = crSql;
                        // If no agent matches, ExecuteScalar returns null and Convert.ToString
                        // gives an empty string, which is still trimmed and passed to GETBLOCKNO.
                        crTrvAgentCode = Convert.ToString(fnExecScalarWithParams(cmdTran, new SqlParameter("@COMPANY_ID", crCompanyID.Trim())));
                        // GETBLOCKNO gets the stay dates, agent code, room type and room count,
                        // and returns the block number. rmsAvail and BlockType can come back
                        // changed through ref.
                        blkNo = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), crRooms, ref rmsAvail, cmdTran, updtFlg, ref BlockType, "");
                    }
                    else
                        blkNo = 1;
                    if (blkNo != 0)
                    {
                        try
                        {
                            // Cntr stays 1 and is passed as the count argument to each GETPOSITION
                            // call below.
                            int Cntr = 1; //Total Count Room Cant Create Flag
                            // With more than one room stay and the check flag set, the sPosChk 0
                            // path calls GETPOSITION first. A false result ends the booking with
                            // Rooms Not Available, and a true result creates the row.
                            if (roomStyCnt > 1 && rmStyCntChkFlag == true )
                            {
                                if (sPosChk == 0)
                                {
                                    if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", Cntr, cmdTran))
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        crds = objErr.crError(notifRq, "Rooms Not Available ", crTknNo, crTimeSpan);
                                        crResult = crds.InnerXml.ToString();
                                        PMSRNO = 0;
                                        return false;
                                    }
                                    // CREATECRRES_MultiRow returns the PMS number stored in PMSNO.
                                    // It receives both dVal + 1 and dVal, so the first row passes
                                    // 1 and 0.
                                    PMSNO = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                }
                                else
                                {
                                    if (sPosChk == 1 && crBkLocOffline.Trim() == "1")
                                    {
                                        PMSNO = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                    }
                                    else if (sPosChk == 1 && crBkLocOffline.Trim() != "1")
                                    {
                                        if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", Cntr, cmdTran))
                                        {
                                            PMSNO = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                        }
                                        else
                                        {
                                            DateTime chk1, chk2;
                                            chk1 = System.DateTime.UtcNow;
                                            // Convert.ToDateTime parses crBkXmlUtc with the
                                            // current culture. A value that fails to parse throws
                                            // into the inner catch, which answers that the booking
                                            // will be processed again.
                                            chk2 = Convert.ToDateTime(crBkXmlUtc);
                                            TimeSpan timdf = chk1.Subtract(chk2);

                                            // Even when GETPOSITION reports no position, a request
                                            // whose crBkXmlUtc is within 30 minutes of UtcNow
                                            // still creates the row. At 20 minutes TotalMinutes is
                                            // 20 and the row is created. At 45 the booking is
                                            // rejected. A crBkXmlUtc later than now gives a
                                            // negative value, which also passes.
                                            if (timdf.TotalMinutes <= 30)
                                            {
                                                PMSNO = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                            }
                                            else
                                            {
                                                objDb.wsCloseConnection(false, true);
                                                crds = objErr.crError(notifRq, "Rooms Not Available ", crTknNo, crTimeSpan);
                                                crResult = crds.InnerXml.ToString();
                                                PMSRNO = 0;
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (sPosChk == 0)
                                {
                                    if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", Cntr, cmdTran))
                                    {
                                        PMSNO = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                    }
                                    else
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        crds = objErr.crError(notifRq, "Rooms Not Available ", crTknNo, crTimeSpan);
                                        crResult = crds.InnerXml.ToString();
                                        PMSRNO = 0;
                                        return false;
                                    }
                                }
                                else
                                {
                                    if (sPosChk == 1 && crBkLocOffline.Trim() == "1")
                                    {
                                        PMSNO = CREATECRRES_MultiRow(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr, roomStyCnt, totRoomStyCnt, dVal, dtTariffTable);
                                    }
                                    else if (sPosChk == 1 && crBkLocOffline.Trim() != "1")
                                    {

                                    }
                                }
                            }
                            // PMSRNO carries this row's PMS number back to the caller, whether or
                            // not this is the last row.
                            PMSRNO = PMSNO;
                            // Only the last row builds the Committed reply. With totRoomStyCnt 3,
                            // dVal 0 and 1 create their rows and fall through to the final return
                            // true with crResult unchanged, and dVal 2 builds the reply. If the
                            // last row gets PMSNO 0, it returns false without setting crResult
                            // here.
                            if (dVal == totRoomStyCnt - 1)
                            {
                                if (PMSNO == 0)
                                {
                                    objDb.wsCloseConnection(false, true);
                                    return false;
                                }
                                else
                                {
                                    // On this path crds is normally still the empty document
                                    // created at the start, so ChildNodes[0] is null and
                                    // InsertBefore appends the declaration as the document's first
                                    // node.
                                    crds.InsertBefore(crds.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), crds.ChildNodes[0]);
                                    crele = crds.CreateElement("OTA_HotelResNotifRS");
                                    crele.SetAttribute("ResResponseType", "Committed");
                                    crele.SetAttribute("EchoToken", crTknNo);
                                    crele.SetAttribute("TimeStamp", crTimeSpan);
                                    crele.SetAttribute("Target", "Production");
                                    crele.SetAttribute("Version", "1.000");
                                    crds.AppendChild(crele);
                                    XmlElement crSucess = crds.CreateElement("Success");
                                    crele.AppendChild(crSucess);
                                    XmlElement crHResvs = crds.CreateElement("HotelReservations");
                                    crele.AppendChild(crHResvs);
                                    XmlElement crHResv = crds.CreateElement("HotelReservation");
                                    crHResvs.AppendChild(crHResv);
                                    XmlElement crGInfo = crds.CreateElement("ResGlobalInfo");
                                    crHResv.AppendChild(crGInfo);
                                    XmlElement crResvIDs = crds.CreateElement("HotelReservationIDs");
                                    crGInfo.AppendChild(crResvIDs);
                                    // The reply carries two reservation ids: the channel's own id
                                    // criHResId, and the PMS number returned for this last row.
                                    XmlElement crResvID = crds.CreateElement("HotelReservationID");
                                    crResvID.SetAttribute("ResID_Type", "8");
                                    crResvID.SetAttribute("ResID_Value", criHResId);
                                    crResvIDs.AppendChild(crResvID);
                                    crResvID = crds.CreateElement("HotelReservationID");
                                    crResvID.SetAttribute("ResID_Type", "3");
                                    crResvID.SetAttribute("ResID_Value", PMSNO.ToString());
                                    crResvIDs.AppendChild(crResvID);
                                    // Only for the WIN channel, a Total element is added with
                                    // wsCTTa2 formatted to two decimals, so 1234.5 becomes
                                    // 1234.50. The separator follows the current culture.
                                    if (crGdsCode == "WIN")
                                    {
                                        crResvID = crds.CreateElement("Total");
                                        crResvID.SetAttribute("Tariff", wsCTTa2.ToString("0.00"));
                                        crGInfo.AppendChild(crResvID);
                                    }
                                    crResult = crds.InnerXml.ToString();
                                    return true;
                                }
                            }
                        }
                        catch (TimeoutException ex)
                        {
                            // Only exceptions of type TimeoutException land here. SqlClient
                            // command timeouts are raised as SqlException, so they reach the next
                            // handler instead.
                            objDb.wsCloseConnection(false, true);
                            crds = objErr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                            crResult = crds.InnerXml.ToString();
                      
                            PMSRNO = 0;
                            return false;
                        }
                        catch (Exception ex)
                        {
                            objDb.wsCloseConnection(false, true);
                            // Failures inside GETPOSITION or CREATECRRES_MultiRow all get this
                            // generic reply text. The actual exception message goes only to the DB
                            // log, and a failure while logging is ignored so that the error reply
                            // is still returned.
                            crds = objErr.crError(notifRq, "The booking will be processed again...", crTknNo, crTimeSpan);
                            crResult = crds.InnerXml.ToString();
                            //The channel Manager Project Performance for Error Logging to the DB
                            try
                            {
                        
                                ClsDataBaseLog DataBaseLog = new ClsDataBaseLog();

                                DataBaseLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                            catch (Exception ex1)
                            {
                            }
                            PMSRNO = 0;
                            return false;
                        }
                    }
                    else
                    {
                        // blkNo 0 means GETBLOCKNO found no free block for this agent.
                        crResult = "Travel Agent Block Not Available";
                        // The block rejection is logged to the DB with the full XML reply as its
                        // text.
                        objDb.wsCloseConnection(false, true);
                        crds = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                        crResult = crds.InnerXml.ToString();
                        try
                        {
                            ClsDataBaseLog DataBaseLog = new ClsDataBaseLog();

                            DataBaseLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                        }
                        catch (Exception ex1)
                        {
                        }
                        PMSRNO = 0;
                        return false;
                    }
                }
                else
                {
                    crResult = "Travel Agent Block Not Defined";
                    objDb.wsCloseConnection(false, true);
                    crds = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                    crResult = crds.InnerXml.ToString();
                    try
                    {
                        ClsDataBaseLog DataBaseLog = new ClsDataBaseLog();
                        DataBaseLog.fnCreateLogtoDB(crResult, crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                    }
                    catch (Exception ex1)
                    {
                    }
                    PMSRNO = 0;
                    return false;
                }
                // Rows before the last return true here once their row is created. PMSNO is not
                // checked for them, and crResult keeps whatever it held before.
                return true;
            }
            catch (TimeoutException ex)
            {
                objDb.wsCloseConnection(false, true);
                crds = objErr.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan);
                crResult = crds.InnerXml.ToString();
       
                PMSRNO = 0;
                return false;
            }
            catch (Exception ex)
            {
                // This handler only sees exceptions raised outside the inner try, such as from
                // GETBLOCKNO, the duplicate check, the currency query or the time split.
                // ex.ToString() includes the exception type, the inner exceptions and the stack
                // trace, so the texts are searched across all of them. The first match wins. The
                // first four checks are case-sensitive, and the rest compare against upper-case
                // text.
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
                else
                    crResult = "Reservation Error";
                // The reply carries the mapped short message, while the DB log below receives the
                // raw ex.Message.
                crds = objErr.crError(notifRq, crResult, crTknNo, crTimeSpan);
                crResult = crds.InnerXml.ToString();
 
                PMSRNO = 0;
                //The channel Manager Project Performance for Error Logging to the DB
                try
                {
         
                    ClsDataBaseLog DataBaseLog = new ClsDataBaseLog();

                    DataBaseLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception ex1)
                {
                }
                return false;
            }
      
        }

        /// <summary>
        /// Runs one scalar query on the shared command with temporary parameters. It returns the
        /// first column of the first row, or null when the query yields no rows.
        /// </summary>
        private static object fnExecScalarWithParams(SqlCommand cmdTran, params SqlParameter[] prms)
        {
            cmdTran.Parameters.AddRange(prms);
            try
            {
                return cmdTran.ExecuteScalar();
            }
            finally
            {
                // The parameters are removed in finally, even when ExecuteScalar throws, so the
                // next query on the same command can add parameters with the same names without
                // clashing.
                foreach (SqlParameter prm in prms)
                    cmdTran.Parameters.Remove(prm);
            }
        }
    }
}
