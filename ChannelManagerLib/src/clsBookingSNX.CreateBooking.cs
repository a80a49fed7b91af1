/*
 * Turns one room stay of an inbound reservation notification into a PMS reservation and builds the
 * OTA_HotelResNotifRS SOAP reply that carries either the new PMS number or an error.
 * crCreateBooking runs on the shared cmdTran and on class fields set before the call, such as
 * company, dates, room type, room count, credentials and the CRS reservation id. It writes its
 * reply text into crResult. It rejects duplicates on the first stay, picks a block number, checks
 * availability with GETPOSITION and writes the reservation with CREATECRRES. Most failure paths
 * store an error reply from clsExceptionSNX.crError and return false, and success returns true.
 */
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Text;
using System.Threading;
using CommonFunction;


namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {
        /// <summary>
        /// Create Booking
        /// </summary>
        /// <returns></returns>
        public bool crCreateBooking(string crTknNo, SqlCommand cmdTran, bool updtResr,
            int roomStyCnt, int totRoomStyCnt, bool rmStyCntChkFlag, int dVal, DataTable dtMulRtType)
        {
            // objInt is built and given the connection string but is not used again in this
            // method.
            clsGDSInterSNX objInt = new clsGDSInterSNX();
            objInt.crConString = crConString;
            // notifRq names the response message, and it is passed to every crError call so error
            // replies carry the same message name as the success reply.
            notifRq = "OTA_HotelResNotifRS";
            clsExceptionSNX objExcep = new clsExceptionSNX();
            // The time part is zero-padded. At 9:05:07 this gives "2024-03-01T09:05:07", and this
            // value is sent as TimeStamp in both success and error replies.
            crTimeSpan = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
            // The outer try covers the date-format probe, the duplicate check and the lookups. The
            // nested try further down covers only availability, reservation creation and building
            // the reply.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement root;

                // IsDBool records whether the current culture writes the day first. For example,
                // "M/d/yyyy" sets it false and "dd/MM/yyyy" sets it true. A pattern starting with
                // any other letter, such as "yyyy/MM/dd", leaves its earlier value unchanged.
                string sMask = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.ToString();
                if (sMask.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (sMask.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;

                // reservNo stays 0 until CREATECRRES returns. Error replies sent before that point
                // therefore report "0" as the reservation number.
                long reservNo = 0;
                // dVal is the index of the room stay being processed. The duplicate check runs
                // only for the first stay (dVal 0), so later stays of the same reservation are not
                // rejected as duplicates of the first.
                if (dVal == 0)
                {
                    string sourceId = string.Empty;

                    // The check is keyed on company and CRS reservation id and runs inside the
                    // caller's transaction through cmdTran. A false result means the booking must
                    // not be created.
                    bool bCreateWubook = clsBookingTC.wsChkDuplicateRec(crCompanyID.Trim(), criHResId.Trim(), cmdTran);

                    if (!bCreateWubook)
                    {
                        crResult = "Cannot create Duplicate Booking";
                        crResult = objExcep.crError(notifRq, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, reservNo.ToString());
                        return false;
                    }
                }
                // The base currency is loaded only when no currency came with the request. If the
                // company row is missing, Convert.ToString turns the null scalar into an empty
                // string, so crCurrency is no longer null afterwards.
                if (crCurrency == null)
                {
                    crSql = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY WHERE COMPANY_ID=@CompanyId";
                    cmdTran.CommandText = crSql;
                    // cmdTran is shared with the other steps of this transaction, so its
                    // parameters are cleared before and after each query to avoid leaking
                    // @CompanyId into the next command.
                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                    crCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                }


                // blkNo 0 means no usable block. nCode is passed by reference to GETBLOCKNO, which
                // may change it.
                int blkNo = 0;
                int nCode = 1;
                string strTrvAgentId = string.Empty;

                #region Condition
                if (nCode != 0)
                {
                    // When TrvAgentInd is 1 the booking is tied to a travel-agent block. Otherwise
                    // blkNo is set to 1 only so the non-zero check below passes.
                    if (TrvAgentInd == 1)
                    {
                        bool isDirectBooking = false;
                        string gdsName = "SNX";
                        // 'SNX' has no wildcard, so that term matches the name SNX as a whole,
                        // while 'SYNXIS%' matches any name starting with SYNXIS. Only company
                        // parties (PARTY_TY_ID 'C') are considered, and ExecuteScalar takes the
                        // first matching agent id.
                        crSql = "SELECT TRV_AGENT_ID FROM FO_TRV_AGENT WHERE COMPANY_ID=@CompanyId AND (TRV_AGENT_NM LIKE '" + gdsName + "' OR TRV_AGENT_NM LIKE 'SYNXIS%') AND PARTY_TY_ID='C'";
                        cmdTran.CommandText = crSql;
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                        // With no matching agent the result is an empty string rather than null,
                        // so the Trim call in the next step does not fail.
                        crTrvAgentCode = Convert.ToString(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();
                        // GETBLOCKNO also sets BlockType by reference. That value later decides
                        // whether block bookings are checked for availability.
                        blkNo = GETBLOCKNO(crArrival, crDeparture, crTrvAgentCode.Trim(), "", crRoomType.Trim(), crRooms, ref nCode, cmdTran, isDirectBooking, ref BlockType, "");
                    }
                    else
                    {
                        blkNo = 1;
                    }
                    #endregion
                    // A zero block number ends the request with a "Block Not Available 3" error
                    // reply.
                    if (blkNo != 0)
                    {
                        try
                        {
                            // Non-block bookings always pass the availability check before
                            // CREATECRRES is called.
                            if (TrvAgentInd == 0)
                            {
                                int bulkFlag = 1;
                                // Both branches call GETPOSITION and then CREATECRRES. They differ
                                // only in the failure message: this branch always reports "Rooms
                                // Not Available", while the other keeps any message GETPOSITION
                                // may already have left in crResult.
                                if (roomStyCnt > 1 && rmStyCntChkFlag)
                                {
                                    if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", bulkFlag,
                                        cmdTran))
                                    {
                                        objDb.wsCloseConnection(false, true);
                                        crResult = objExcep.crError(notifRq, "Rooms Not Available", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, reservNo.ToString());
                                        return false;
                                    }

                                    // CREATECRRES receives the stay index both as dVal + 1 and as
                                    // dVal. For the first of three stays it gets 1 and 0, together
                                    // with totRoomStyCnt 3 and the rate-type table.
                                    reservNo = CREATECRRES(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr,
                                        roomStyCnt, totRoomStyCnt, dVal, dtMulRtType);
                                }
                                else
                                {
                                    if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", bulkFlag,
                                       cmdTran))
                                    {

                                        reservNo = CREATECRRES(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr,
                                            roomStyCnt, totRoomStyCnt, dVal, dtMulRtType);
                                    }
                                    else
                                    {
                                        // A message already stored in crResult is kept as the
                                        // error text, and only an empty or null one is replaced
                                        // with the default.
                                        if (crResult == null || crResult == "")
                                            crResult = "Rooms Not Available";
                                        objDb.wsCloseConnection(false, true);
                                        crResult = objExcep.crError(notifRq, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, reservNo.ToString());
                                        return false;
                                    }
                                }

                            }
                            //block reservation
                            else
                            {

                                // For block bookings, only BlockType 3 or 4 require a GETPOSITION
                                // availability check. Other block types go straight to
                                // CREATECRRES.
                                int bulkFlag = 1;
                                if (roomStyCnt > 1 && rmStyCntChkFlag)
                                {
                                    // This if has no braces, so it guards only the GETPOSITION
                                    // check. CREATECRRES below still runs for every block type
                                    // once the check passes or is skipped.
                                    if (BlockType == 3 || BlockType == 4)
                                        if (!GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", bulkFlag,
                                            cmdTran))
                                        {
                                            objDb.wsCloseConnection(false, true);
                                            crResult = objExcep.crError(notifRq, "Rooms Not Available", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, reservNo.ToString());
                                            return false;
                                        }
                                    reservNo = CREATECRRES(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr,
                                        roomStyCnt, totRoomStyCnt, dVal, dtMulRtType);
                                }
                                else
                                {

                                    if (BlockType == 3 || BlockType == 4)
                                    {
                                        if (GETPOSITION(crArrival, crDeparture, crRoomType, crRooms, crPropertyID, "N", bulkFlag, cmdTran))
                                        {
                                            reservNo = CREATECRRES(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr,
                                                roomStyCnt, totRoomStyCnt, dVal, dtMulRtType);
                                        }
                                        else
                                        {
                                            if (crResult == null || crResult == "")
                                                crResult = "Rooms Not Available";
                                            objDb.wsCloseConnection(false, true);
                                            crResult = objExcep.crError(notifRq, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, reservNo.ToString());
                                            return false;
                                        }
                                    }
                                    else
                                    {

                                        // Here the block type needs no availability check, so the
                                        // reservation is written directly against the block.
                                        reservNo = CREATECRRES(crRMode, dVal + 1, cmdTran, blkNo, true, "", crTknNo, updtResr,
                                    roomStyCnt, totRoomStyCnt, dVal, dtMulRtType);
                                    }
                                }
                            }
                            // The zero-result check runs only on the last stay. For example, with
                            // totRoomStyCnt 3 it runs when dVal is 2. Earlier stays build a
                            // success reply even when reservNo is 0, and this path returns false
                            // without calling crError, so crResult keeps whatever CREATECRRES left
                            // there.
                            if (dVal == totRoomStyCnt - 1)
                            {

                                if (reservNo == 0)
                                {

                                    objDb.wsCloseConnection(false, true);
                                    return false;
                                }
                            }


                            #region Response xml
                            // The envelope text is assembled by hand, and the OTA body built with
                            // XmlDocument is spliced into it as a string before the closing tags.
                            StringBuilder objSB = new StringBuilder();

                            objSB.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                            objSB.Append(" <soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");
                            objSB.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                            objSB.Append(" <soap:Header>");
                            objSB.Append(" <HTNGHeader xmlns=\"http://htng.org/1.1/Header/\">");
                            objSB.Append(" <From><systemId>WinHMS</systemId><Credential>");
                            // The credentials are XML-escaped before insertion, so characters such
                            // as & or < in a password cannot break the header markup.
                            objSB.Append(" <userName>" + System.Security.SecurityElement.Escape(crSoapUserId) + "</userName><password>" + System.Security.SecurityElement.Escape(crSoapPsw) + "</password>");
                            objSB.Append(" </Credential></From><To><systemId>SynxisCrs</systemId></To><TimeStamp>" + crTimeSpan + "</TimeStamp>");
                            // The echo token is inserted unescaped, and transactionId is sent
                            // empty.
                            objSB.Append(" <echoToken>" + crTknNo + "</echoToken><transactionId></transactionId><action>Response</action></HTNGHeader>");
                            objSB.Append(" </soap:Header><soap:Body>");


                            // The OTA namespaces and the EchoToken, TimeStamp and Version
                            // attributes are set as plain attributes on the root element.
                            root = xmlDoc.CreateElement("OTA_HotelResNotifRS");
                            root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                            root.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                            root.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                            root.SetAttribute("EchoToken", crTknNo);
                            root.SetAttribute("TimeStamp", crTimeSpan);
                            root.SetAttribute("Version", "4");
                            xmlDoc.AppendChild(root);

                            XmlElement Suc = xmlDoc.CreateElement("Success");
                            root.AppendChild(Suc);

                            XmlElement Hotelrsz = xmlDoc.CreateElement("HotelReservations");
                            root.AppendChild(Hotelrsz);

                            XmlElement Hotelrs = xmlDoc.CreateElement("HotelReservation");
                            Hotelrsz.AppendChild(Hotelrs);

                            // Type 14 with ID_Context CrsConfirmNumber carries back the CRS
                            // reservation id from the request.
                            XmlElement UnqID = xmlDoc.CreateElement("UniqueID");
                            UnqID.SetAttribute("Type", "14");
                            UnqID.SetAttribute("ID", criHResId);
                            UnqID.SetAttribute("ID_Context", "CrsConfirmNumber");
                            Hotelrs.AppendChild(UnqID);

                            XmlElement ResGlob = xmlDoc.CreateElement("ResGlobalInfo");
                            Hotelrs.AppendChild(ResGlob);

                            XmlElement hotresIds = xmlDoc.CreateElement("HotelReservationIDs");
                            ResGlob.AppendChild(hotresIds);

                            // The PMS reservation number from CREATECRRES is returned as the
                            // PmsConfirmNumber. On a stay other than the last it may be 0.
                            XmlElement hotresId = xmlDoc.CreateElement("HotelReservationID");
                            hotresId.SetAttribute("ResID_Type", "14");
                            hotresId.SetAttribute("ResID_Value", reservNo.ToString());
                            hotresId.SetAttribute("ResID_Source", "PMS");
                            hotresId.SetAttribute("ResID_SourceContext", "PmsConfirmNumber");
                            hotresIds.AppendChild(hotresId);

                            // crResult first holds only the OTA body. It is then replaced by the
                            // full envelope text, which is what the caller reads after a true
                            // result.
                            crResult = xmlDoc.InnerXml.ToString();
                            objSB.Append(crResult);
                            objSB.Append(" </soap:Body></soap:Envelope>");
                            crResult = objSB.ToString();

                            return true;
                            #endregion
                        }
                        catch (TimeoutException ex)
                        {
                            // A timeout after the block step calls wsCloseConnection, replies
                            // "Timeout Expired" with the current reservNo and logs the exception
                            // text to the database.
                            objDb.wsCloseConnection(false, true);
                            crResult = objExcep.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, reservNo.ToString());
                            // Logging failures are caught and ignored, so a failing log write
                            // cannot replace the error reply already stored in crResult.
                            try
                            {
                                ClsDataBaseLog objDbLog = new ClsDataBaseLog();

                                objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                            catch (Exception ex1)
                            {

                            }
                            return false;
                        }
                        catch (Exception ex)
                        {
                            // Any other error in this stage sends the generic "Please try again
                            // Later." text rather than the exception message, and the message goes
                            // only to the database log.
                            objDb.wsCloseConnection(false, true);
                            crResult = objExcep.crError(notifRq, "Please try again Later.", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, reservNo.ToString());
                            try
                            {
                                ClsDataBaseLog objDbLog = new ClsDataBaseLog();

                                objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                            }
                            catch (Exception ex1)
                            {

                            }
                            return false;
                        }

                    }
                    else
                    {
                        // The specific text is set first and then passed into crError, which
                        // replaces crResult with the full error reply.
                        crResult = "Block Not Available 3";
                        objDb.wsCloseConnection(false, true);
                        crResult = objExcep.crError(notifRq, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, reservNo.ToString());
                        return false;
                    }

                }
                else
                {
                    crResult = "Rooms Not Available";
                    objDb.wsCloseConnection(false, true);
                    crResult = objExcep.crError(notifRq, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, reservNo.ToString());
                    return false;
                }

            }
            catch (TimeoutException ex)
            {
                // Timeouts in the early steps, such as the duplicate check or the lookups, report
                // crPmsNo as the reservation number instead of the local reservNo.
                objDb.wsCloseConnection(false, true);
                crResult = objExcep.crError(notifRq, "Timeout Expired", crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());

                try
                {
                    ClsDataBaseLog objDbLog = new ClsDataBaseLog();

                    objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception ex1)
                {

                }
                return false;
            }
            catch (Exception ex)
            {
                // Unlike the inner handler, this one places the exception message itself in the
                // error reply and does not call wsCloseConnection.
                crResult = objExcep.crError(notifRq, ex.Message.ToString(), crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, crPmsNo.ToString());
                try
                {
                    ClsDataBaseLog objDbLog = new ClsDataBaseLog();

                    objDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception ex1)
                {

                }
                return false;
            }
        }
    }


}
