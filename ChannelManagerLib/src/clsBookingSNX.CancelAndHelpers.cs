/*
 * Cancels channel reservations and holds the database helpers the booking flow shares: mapping
 * channel codes, checking dates, taking counter numbers, and writing block positions, room
 * positions and guest detail rows. crCancelBooking finds the active reservations for the channel's
 * unique id and handles each on a command from objDb. For each one it numbers the cancellation,
 * keeps a history copy, removes room-position and block rows, may record a deposit refund and
 * marks the row cancelled, then leaves a SOAP reply in crResult. Apart from crGetGDSUserRmRt, the
 * helpers take the caller's SqlCommand instead of opening their own connection, so their
 * statements run on whatever connection and transaction that command carries. Much of the state
 * moves through instance fields such as crCompanyID, crConString, crUser, crGdsCode and crResult.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Xml;
using CommonFunction;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {
        /// <summary>
        /// Returns true when every matched reservation was cancelled, with crResult holding the
        /// SOAP-wrapped cancel reply. Returns false, with crResult holding the crError text, when
        /// the unique id is empty, nothing active matches, or any step throws. Rows are matched by
        /// O_NM against the criHResId field; crTknNo is not used for matching and only goes into
        /// the replies as the echo token.
        /// </summary>
        public bool crCancelBooking(string crTknNo)
        {
            // Root element name handed to crError, so failures are reported under the same reply
            // name that a success uses.
            string crErrMessage = "OTA_CancelRS";
            string crResStatus = "";
            clsExceptionSNX objException = new clsExceptionSNX();
            XmlDocument crXmlDs;
            XmlElement crSuccessElement;
            crXmlDs = new XmlDocument();
            CommonFunction.GreenwichMeanTime objTz = new CommonFunction.GreenwichMeanTime();
            clsGDSInterSNX objGDSInt = new clsGDSInterSNX();
            objGDSInt.crConString = crConString;
            // Stays 0 if the counter query returns empty text; the value is written both as
            // Canc_No and as the new 'C' counter value.
            long criNewTrnNo = 0;
            try
            {
                // IsDBool records whether the current culture puts the day before the month. A
                // short date pattern starting with M sets false, one starting with D sets true,
                // and any other first letter leaves the field as it was.
                string ShortDateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (ShortDateFormat.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (ShortDateFormat.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;

                // An empty id is answered before any database work. crTimeSpan here comes from the
                // local clock because the property's global time has not been read yet.
                if (criHResId.Trim() == "")
                {
                    crTimeSpan = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
                    crResult = "Unique Id should not be empty";
                    crResult = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, "");
                    return false;
                }

                // Only statuses 1, 2 and 3 are read for cancelling. Status 9 is what this method
                // writes, and the fallback branch below looks for it.
                crSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID=@CompanyID AND O_NM=@UniqueId AND RESERVE_STATUS IN(1,2,3)";
                objDb.wsOpenConnection(crConString);
                SqlCommand sCmd = objDb.wsCon.CreateCommand();
                sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID.Trim());
                sCmd.Parameters.AddWithValue("@UniqueId", criHResId.Trim());
                sCmd.CommandText = crSql;
                DataTable drRow = new DataTable();
                // Load reads the reader to the end and the connection is closed next, so the rows
                // below are a detached copy and later changes go through a separate command.
                drRow.Load(sCmd.ExecuteReader());
                objDb.wsCloseConnection();

                long crResNo = 0;
                // One unique id can match several reservations. Each row is cancelled in turn,
                // with its own command and its own close call at the end of the row.
                if(drRow.Rows.Count !=0)
                {
                for(int iCntR = 0; iCntR < drRow.Rows.Count; iCntR++)
                {
                  bool ibool = false;
                // crCrsNo is overwritten on every pass, so the reply built on the last row reports
                // that row's R_NO.
                crCrsNo = Convert.ToInt32(drRow.Rows[iCntR]["R_NO"]);
                 crResNo = Convert.ToInt32(drRow.Rows[iCntR]["RESERVE_NO"].ToString());
                
                // Arrival, departure and currency are kept in instance fields; crCurrency is
                // passed to the refund step further down.
                crArrival = Convert.ToDateTime(drRow.Rows[iCntR]["ARRIVAL_DT"]);
                crDeparture = Convert.ToDateTime(drRow.Rows[iCntR]["DEPARTURE_DT"]);
                crResStatus = drRow.Rows[iCntR]["RESERVE_STATUS"].ToString().Trim();
                crCurrency = drRow.Rows[iCntR]["CURRENCY_ID"].ToString().Trim();
                if (crResStatus != "9")
                {
                    // The command returned here carries every statement for this reservation until
                    // wsCloseConnection(true, false) at the end of the row. The helpers called
                    // below receive it, so their work goes through the same connection.
                    SqlCommand crSqlComm = objDb.wsOpenConnection(crConString, true);
                    clsCommonData objcdata = new clsCommonData();
                    // The global time comes back as a date and a time separated by a space. The
                    // date's slashes become dashes and a T joins the two parts, giving the
                    // timestamp used in the reply.
                    crTimeSpan = objcdata.fnGetGlobalTime(crSqlComm, crCompanyID);
                    string[] crTimeSts = crTimeSpan.Split(' ');
                    string crDateValue = crTimeSts[0];
                    string crTimeValue = crTimeSts[1];
                    crDateValue = crDateValue.Replace("/", "-");
                    crTimeSpan = crDateValue + "T" + crTimeValue;

                    string crGMTFormat = "";
                    // cGMTTime5 is SQL text rather than a value. It is spliced into the cancel
                    // UPDATE for Canc_Dt, Update_Dt and A_Dt, and is selected on its own for the
                    // refund date.
                    string cGMTTime2 = objTz.fnGetGMTTime(crCompanyID, crConString, "1");
                    string cGMTTime5 = objTz.fnGetGMT(GreenwichMeanTime.wGMT.gUpdateDt, cGMTTime2, ref crGMTFormat);
                    crSqlComm.Parameters.Clear();
                    crSqlComm.Parameters.AddWithValue("@CompanyID", crCompanyID);
                    crSqlComm.Parameters.AddWithValue("@ReserveNo", crResNo);
                    // MAX+1 under an update lock takes the next cancellation number. ISNULL makes
                    // it 1 when no 'C' counter row exists, because the aggregate still returns a
                    // row. Example: a stored TRN_SNO of 41 gives 42, which becomes Canc_No and is
                    // written back to the counter near the end of the row.
                    crSql = "SELECT ISNULL(MAX(TRN_SNO)+1,1) TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE COMPANY_ID=@CompanyID AND TRN_TY_ID='C'";
                    crSqlComm.CommandText = crSql;
                    String sTempValue1 = crSqlComm.ExecuteScalar().ToString();
                    if (sTempValue1 != "" && sTempValue1 != String.Empty)
                    {
                        criNewTrnNo = Convert.ToInt64(sTempValue1);
                    }
                    // Gives A_DT a value when it is null so the history check below can join on
                    // it; rows that already have an A_DT keep it.
                    SQL = " UPDATE FO_RESERVE SET A_DT = UPDATE_DT WHERE COMPANY_ID = @CompanyID AND RESERVE_NO = @ReserveNo AND A_DT IS NULL";
                    crSqlComm.CommandText = SQL;
                    crSqlComm.ExecuteNonQuery();

                    SQL = "";
                    
                     // Counts history rows in FO_RESERVE1 with the same reservation number and
                     // A_DT, so at most one snapshot is written per A_DT value.
                     SQL = " SELECT COUNT(*) AS COUNT FROM FO_RESERVE A  INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT  AND A.RESERVE_NO = @ReserveNo WHERE A.COMPANY_ID = @CompanyID";
                    crSqlComm.CommandText = SQL;
                    #region Start Added for Checking Booking History
                    cnt = Convert.ToInt16(crSqlComm.ExecuteScalar());
                    if (cnt == 0)
                    {
                        // The snapshot copies every column with SELECT *, so it needs FO_RESERVE1
                        // to have the same columns, in the same order, as FO_RESERVE.
                        SQL = "INSERT INTO FO_RESERVE1 SELECT * FROM FO_RESERVE WHERE COMPANY_ID = @CompanyID AND RESERVE_NO = @ReserveNo";
                        crSqlComm.CommandText = SQL;
                        crSqlComm.ExecuteNonQuery();
                    }
                    #endregion End Added for Checking Booking History

                    // Removes the reservation's status A room-position rows, first for Trn_Ind 1
                    // and then for 7. In mode C each call also releases the linked room block (see
                    // fnRoomPosDelete), so the second call finds no G rows left and sets the same
                    // block status again.
                    ibool = fnRoomPosDelete(crCompanyID, "A", crResNo.ToString(), "1", "C", crSqlComm);
                    if (ibool == false)
                        throw new Exception("fnRoomPosDelete");
                    ibool = fnRoomPosDelete(crCompanyID, "A", crResNo.ToString(), "7", "C", crSqlComm);
                    if (ibool == false)
                        throw new Exception("RoomShift Block:- fnRoomPosDelete");

                    crSqlComm.Parameters.Clear();
                    crSqlComm.Parameters.AddWithValue("@CompanyID", crCompanyID);
                    crSqlComm.Parameters.AddWithValue("@ReserveNo", crResNo);
                    // A null RM_BLK_NO reads as -1 and leaves the block rows alone. Otherwise all
                    // Fo_Rm_Blk_Pos rows of this reservation are deleted. fnRoomBlockPosCreate
                    // writes those rows with negated room counts, so removing them raises the
                    // block sums that GETBLOCKNO reads.
                    SQL = "SELECT ISNULL(RM_BLK_NO,-1) FROM FO_RESERVE WHERE COMPANY_ID = @CompanyID  And RESERVE_NO = @ReserveNo";
                    crSqlComm.CommandText = SQL;
                    int iBlockNO = Convert.ToInt32(crSqlComm.ExecuteScalar());
                    if (iBlockNO != -1)
                    {
                        SQL = "DELETE FROM Fo_Rm_Blk_Pos WHERE COMPANY_ID = @CompanyID  And RES_NO = @ReserveNo";
                        crSqlComm.CommandText = SQL;
                        crSqlComm.ExecuteNonQuery();
                    }

                    // A failure in this step, or in the travel-agent step after it, is caught and
                    // ignored, so the cancellation goes on without it.
                    try
                    {

                        int iConInd = 0;
                        crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyID";
                        crSqlComm.CommandText = crSql;
                        iConInd = Convert.ToInt16(crSqlComm.ExecuteScalar());

                        // Only CONNECT_IND 1, 4 or 5 also removes the V rows with TRN_IND 1 whose
                        // REG_BLOCK_NO equals this reservation number. Any other value skips the
                        // delete.
                        switch (iConInd)
                        {
                            case 4:
                            case 1:
                            case 5:
                                SQL = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyID AND STATUS_IND='V' AND TRN_IND=1 AND REG_BLOCK_NO = @ReserveNo";
                                crSql = SQL;
                                crSqlComm.CommandText = crSql;
                                crSqlComm.ExecuteNonQuery();
                                break;
                        }

                    }
                    catch (Exception exp) { }
                    try
                    {
                        // For deleting the Travel Agent Block
                        ibool = objcdata.fnRoomPosDeleteForTrvAgent(crCompanyID, "A", crResNo.ToString(), "6", "C", crSqlComm);
                    }
                    catch (Exception exp) { }
                    #region "Start Advance Amount Refunding"
                    // Unlike the two steps above, a failure here is rethrown, so the outer catch
                    // ends the whole cancellation with an error reply.
                    try
                    {
                        // @HotelCode and @CmID are added now for the YYINTM0105 query two
                        // statements later; the first query needs only the company and the
                        // reservation.
                        crSqlComm.Parameters.Clear();
                        crSqlComm.Parameters.AddWithValue("@CompanyID", crCompanyID);
                        crSqlComm.Parameters.AddWithValue("@ReserveNo", crResNo);
                        crSqlComm.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
                        crSqlComm.Parameters.AddWithValue("@CmID", crGdsCode ?? "");
                        SQL = "SELECT GUEST1_NM,ISNULL(DEPOSIT_AMT,0) AS DEPOSIT_AMT FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyID AND RESERVE_NO=@ReserveNo";
                        crSqlComm.CommandText = SQL;
                        DataTable dtadvdetails = new DataTable();
                        SqlDataReader rdradvdetails = crSqlComm.ExecuteReader();
                        dtadvdetails.Load(rdradvdetails);
                        // Rows[0] exists because the same reservation number was read from
                        // FO_RESERVE at the top of the method.
                        string crGuestname = dtadvdetails.Rows[0]["GUEST1_NM"].ToString().Trim();
                        decimal crGussetadvanceamount = Convert.ToDecimal(dtadvdetails.Rows[0]["DEPOSIT_AMT"].ToString().Trim());
                        int advamtind = 0;
                        crSqlComm.CommandText = "SELECT ISNULL(ADV_AMT_IND,0) AS ADV_AMT_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_IND=1";

                        advamtind = Convert.ToInt16(crSqlComm.ExecuteScalar());
                        // A refund is recorded only when the hotel's active channel row has
                        // ADV_AMT_IND 1 and the deposit is positive. A missing row gives null,
                        // which Convert.ToInt16 reads as 0, so the refund is skipped.
                        if (advamtind == 1 && crGussetadvanceamount > 0)
                        {
                            // Running the GMT expression on the server yields date and time text,
                            // and the part before the first space is passed as the refund date.
                            // The amount goes with two decimals, so 1250.5 is sent as "1250.50".
                            crSqlComm.CommandText = "SELECT " + cGMTTime5;
                            string[] crDtTmParts = Convert.ToString(crSqlComm.ExecuteScalar()).Split(' ');
                            objcdata.fnSaveAdvanceAmount(crCompanyID, crSqlComm, crConString, crGuestname, crDtTmParts[0].ToString(), crResNo.ToString(), crGussetadvanceamount.ToString("0.00"), crCurrency, crUser,true);
                        }
                    }
                    catch (Exception exp) { throw; }
                    #endregion
                    // Clearing drops the refund step's extra parameters before the final updates.
                    // @CancReason takes crWebSourceCode, and both Canc_By and Update_By take the
                    // trimmed crUser.
                    crSqlComm.Parameters.Clear();
                    crSqlComm.Parameters.AddWithValue("@CompanyID", crCompanyID);
                    crSqlComm.Parameters.AddWithValue("@ReserveNo", crResNo);
                    crSqlComm.Parameters.AddWithValue("@CancNo", criNewTrnNo);
                    crSqlComm.Parameters.AddWithValue("@CancReason", crWebSourceCode ?? "");
                    crSqlComm.Parameters.AddWithValue("@CancReqBy", crUser ?? "");
                    crSqlComm.Parameters.AddWithValue("@CancBy", crUser.Trim());
                    // A2_Ind keeps the status the row had before it becomes 9, and the block room
                    // fields are cleared. Because of the status filter, a row that is already 9 is
                    // left unchanged.
                    SQL = " Update Fo_Reserve Set A2_Ind = Reserve_Status," +
                          "Canc_No = @CancNo, Canc_Reason = @CancReason, Canc_Req_By = @CancReqBy," +
                          " Canc_Dt =" + cGMTTime5 + ", Canc_By = @CancBy, Update_Dt = " + cGMTTime5 + "," +
                          " Update_By = @CancBy, A_Dt = " + cGMTTime5 + ", Reserve_Status = 9,BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL,A3_1=NULL " +
                          "  Where  Company_ID = @CompanyID" +
                          "  And Reserve_No = @ReserveNo" +
                          " AND RESERVE_STATUS IN (1,2,3)";

                    crSqlComm.CommandText = SQL;
                    crSqlComm.ExecuteNonQuery();
                    // Stores the cancellation number taken above as the 'C' counter, so the next
                    // cancellation's MAX+1 starts from it.
                    SQL = " Update Fo_Trn_Type Set Trn_Sno = @CancNo Where Company_ID = @CompanyID" +
                          "  And Trn_Ty_Id = 'C'";

                    crSqlComm.CommandText = SQL;
                    crSqlComm.ExecuteNonQuery();
                    // The reply is built once, on the last row, so crXmlDs gets a single root. It
                    // names the channel id as UniqueID type 14 and the last row's R_NO as type 10.
                    if (iCntR == drRow.Rows.Count - 1)
                    {
                        XmlElement crRootElement;
                        // The root takes the 2003/05 OpenTravel namespace, and each child is
                        // created with the root's NamespaceURI, so all elements share it.
                        crRootElement = crXmlDs.CreateElement("OTA_CancelRS", "http://www.opentravel.org/OTA/2003/05");
                        crRootElement.SetAttribute("Status", "Cancelled");
                        crRootElement.SetAttribute("EchoToken", crTknNo);
                        crRootElement.SetAttribute("TimeStamp", crTimeSpan);
                        crRootElement.SetAttribute("Version", "1.000");
                        crXmlDs.AppendChild(crRootElement);
                        XmlElement crElement1;
                        crSuccessElement = crXmlDs.CreateElement("Success", crRootElement.NamespaceURI);
                        crRootElement.AppendChild(crSuccessElement);
                        crElement1 = crXmlDs.CreateElement("UniqueID", crRootElement.NamespaceURI);
                        crElement1.SetAttribute("Type", "14");
                        crElement1.SetAttribute("ID", criHResId);
                        crRootElement.AppendChild(crElement1);
                        crElement1 = crXmlDs.CreateElement("UniqueID", crRootElement.NamespaceURI);
                        crElement1.SetAttribute("Type", "10");
                        crElement1.SetAttribute("ID", crCrsNo.ToString());
                        crRootElement.AppendChild(crElement1);
                        // The reply goes in the SOAP envelope and HTNG header of this channel's other replies.
                        crResult = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Header>"
                            + "<HTNGHeader xmlns=\"http://htng.org/1.1/Header/\"><From><systemId>WinHMS</systemId><Credential><userName>" + System.Security.SecurityElement.Escape(crSoapUserId) + "</userName><password>" + System.Security.SecurityElement.Escape(crSoapPsw)
                            + "</password></Credential></From><To><systemId>SynxisCrs</systemId></To><timeStamp>" + crTimeSpan + "</timeStamp><echoToken>" + crTknNo
                            + "</echoToken><transactionId></transactionId><action>Response</action></HTNGHeader></soap:Header><soap:Body>" + crXmlDs.InnerXml + "</soap:Body></soap:Envelope>";
                    }
                    // Ends this row's work with the flags of a completed run; the catch below
                    // closes an open connection with the reverse flags instead.
                    objDb.wsCloseConnection(true, false);
                }
                else
                {
                    crResult = "Reservation Already Cancelled";
                    crResult = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, "");
                    return false;
                }
                }
                }
                else
                {
                    // No active row matched, so a second look for status 9 decides between the
                    // already-cancelled message and the not-found message.
                    crSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID=@CompanyID AND O_NM=@UniqueId AND RESERVE_STATUS =9";
                    objDb.wsOpenConnection(crConString);
                    sCmd = objDb.wsCon.CreateCommand();
                    sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID.Trim());
                    sCmd.Parameters.AddWithValue("@UniqueId", criHResId.Trim());
                    sCmd.CommandText = crSql;
                    drRow = new DataTable();
                    drRow.Load(sCmd.ExecuteReader());
                    objDb.wsCloseConnection();
                    if (drRow.Rows.Count > 0)
                        crResult = "Reservation Already Cancelled";
                    else
                        crResult = "Reservation does not exist";
                    crResult = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, "");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // An open connection is closed with the reverse flags of a normal row end before
                // any message is chosen.
                if (objDb.wsCon.State == ConnectionState.Open) objDb.wsCloseConnection(false, true);
                // The first matching text picks the reply message. The first five checks compare
                // the raw exception text case-sensitively, the rest compare upper-cased text, and
                // anything unmatched is reported as "Reservation Error".
                if (e.ToString().Contains("Block Rooms not available"))
                    crResult = "Block Rooms not available in Travel Agent Block";
                else if (e.ToString().Contains("ROOMS NOT AVAILABLE"))
                    crResult = "Rooms Not Available";
                else if (e.ToString().Contains("ERROR: PAX CAN NOT"))
                    crResult = "Pax can not be zero";
                else if (e.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    crResult = "Tariff is not available for the selected Rate Type";
                else if(e.ToString().Contains("The request was aborted: The operation has timed out"))               
                    crResult = "The operation has timed out";               
                else if(e.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    crResult= "PMS PROPERTY CONNECTION FAILED";               
                else if(e.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))                
                    crResult= "TIMEOUT EXPIRED";
                 else if(e.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    crResult= "DEADLOCKED ON LOCK RESOURCES";
                else if(e.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))                
                    crResult= "THE UNDERLYING CONNECTION WAS CLOSED";
   
                else
                    crResult = "Reservation Error";
                // crError turns the chosen message into the error reply kept in crResult. The full
                // exception text goes to the database log, and a failure while logging is ignored
                // so the false return still happens.
                crResult = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan, crSoapUserId, crSoapPsw, criHResId, "");
                try
                {
                    CommonFunction.ClsDataBaseLog objDbLog = new CommonFunction.ClsDataBaseLog();
                    objDbLog.fnCreateLogtoDB(e.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "");
                }
                catch (Exception exp)
                {
                }

                return false;
            }
        }

        /// <summary>
        /// Maps the channel's hotel, room type and rate code to this property's on the caller's
        /// command: sets crUser (YYINTM0101.L_UID), crGdsCode, crRoomType (YYINTM0107) and
        /// crRateCode (YYINTM0106); when the hotel does not keep individual rate codes (M1_IND 0)
        /// an unmapped rate becomes "R". With no active channel row nothing is set. Returns crUser.
        /// </summary>
        public string crGetGDSUserRmRtTrans(string crCompanyName, string crHotelCode, string crGdsRmTy, string crGdsRtTy, string strGdsCode, SqlCommand sCmd)
        {
            // All parameters are added once and shared by the four queries. Null inputs become
            // empty strings, so the queries still run and simply find no match. The company comes
            // from the crCompanyID field.
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@RmTy", crGdsRmTy ?? "");
            sCmd.Parameters.AddWithValue("@RtTy", crGdsRtTy ?? "");
            sCmd.CommandText = "SELECT L_UID FROM YYINTM0101 WHERE COMPANY_ID=@CompanyID AND A_IND=1 AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID";
            // When no active channel row exists, nothing below runs and the method returns
            // whatever crUser held before the call.
            object userId = sCmd.ExecuteScalar();
            if (userId != null && userId != DBNull.Value)
            {
                crUser = userId.ToString().Trim();
                crGdsCode = strGdsCode;
                sCmd.CommandText = "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RmTy AND A_IND=1";
                // Convert.ToString of a missing result gives an empty string, so an unmapped room
                // type or rate leaves crRoomType or crRateCode as "".
                crRoomType = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.CommandText = "SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RtTy AND A_IND=1";
                crRateCode = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.CommandText = "SELECT ISNULL(M1_IND,0) AS M1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND A_IND=1";
                // Only M1_IND 0, or a missing YYINTM0105 row (read as 0), touches crRateCodeIND.
                // For any other value the mapped rate is kept as it is and crRateCodeIND keeps its
                // previous value.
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
            // Clears the parameters so the caller can reuse the shared command without stale
            // values.
            sCmd.Parameters.Clear();
            return crUser;
        }

        /// <summary>
        /// The same look-up on a connection of its own.
        /// </summary>
        public string crGetGDSUserRmRt(string crCompanyName, string crHotelCode, string crGdsRmTy, string crGdsRtTy, string strGdsCode)
        {
            // The connection is disposed when the using block ends, after the look-up has
            // returned. The command has no transaction attached.
            using (SqlConnection sCon = new SqlConnection(crConString))
            {
                sCon.Open();
                return crGetGDSUserRmRtTrans(crCompanyName, crHotelCode, crGdsRmTy, crGdsRtTy, strGdsCode, sCon.CreateCommand());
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
                // Only the date part of the arrival is sent, so the time of day never changes the
                // day count.
                sCmd.Parameters.Add("@ArrDt", SqlDbType.DateTime).Value = ArrDt.Date;
                // DATEDIFF counts day boundaries from CUR_DT to the arrival. An arrival one day
                // before the account date gives -1 and false; the same day gives 0 and true. With
                // no FO_CONTROL row the scalar is null, Convert.ToInt32 gives 0, and the check
                // passes.
                sCmd.CommandText = "SELECT DATEDIFF(DAY,CUR_DT,@ArrDt) FROM FO_CONTROL WHERE COMPANY_ID=@CompanyID";
                int days = Convert.ToInt32(sCmd.ExecuteScalar());
                sCmd.Parameters.Clear();
                return days >= 0;
            }
            catch (Exception ex)
            {
                // ErrMsg is written only on failure; a successful check leaves it as the caller
                // passed it.
                sCmd.Parameters.Clear();
                ErrMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the count of active YYINTM0104 rows for this OTA (the booking's source), hotel
        /// and channel, as text: "0" when the source is not a mapped OTA. fnGetOTAPerTrans reads the
        /// same row's percentage.
        /// </summary>
        public string fnGetIsOTA(string PartyNM, string HotelCode, string ChmgrType, SqlCommand sCmd)
        {
            // COUNT(*) always yields a row, so the result is a number as text and is never empty.
            // Two matching active rows would give "2".
            sCmd.CommandText = "SELECT COUNT(*) FROM YYINTM0104 where COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode " +
                               "AND CM_ID=@CmID AND OTA_ID=@OtaID AND A_IND=1";
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", ChmgrType ?? "");
            sCmd.Parameters.AddWithValue("@OtaID", PartyNM ?? "");
            string isOTA = Convert.ToString(sCmd.ExecuteScalar());
            sCmd.Parameters.Clear();
            return isOTA;
        }

        /// <summary>
        /// Returns OTA_PER from the active YYINTM0104 row matching the same four keys as
        /// fnGetIsOTA, as text. With no row, or a null OTA_PER, Convert.ToString yields "". With
        /// several rows, the first value the server returns is used.
        /// </summary>
        public string fnGetOTAPerTrans(string PartyNM, string HotelCode, string ChmgrType, SqlCommand sCmd)
        {
            string OTAPer = "";
            string strSql = "SELECT OTA_PER FROM YYINTM0104 where COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode " +
                            "AND CM_ID=@CmID AND OTA_ID=@OtaID AND A_IND=1";
            sCmd.CommandText = strSql;
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", HotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", ChmgrType ?? "");
            sCmd.Parameters.AddWithValue("@OtaID", PartyNM ?? "");
            OTAPer = Convert.ToString(sCmd.ExecuteScalar());
            sCmd.Parameters.Clear();
            return OTAPer;
        }

        /// <summary>
        /// Picks a travel-agent room block that can hold Rms rooms on every night from ADT up to
        /// DDT. Each night's accepted blocks are gathered as a comma list. The first night with no
        /// block, or no accepted block, sets RMSAVAIL to 0 and returns 0. A single night returns
        /// its first accepted block; with several nights the lists go to clsBookingRTR.GetBlkNo.
        /// RMSAVAIL is written only on the 0 paths, and BlockType ends as the type of the last
        /// block read.
        /// </summary>
        int GETBLOCKNO(DateTime ADT, DateTime DDT, String TID, String RTY, String RMTY,
            int Rms, ref int RMSAVAIL, SqlCommand cmdTra, Boolean blnUsrOvrBlk, ref int BlockType, String ReserveNo)
        {
            String[] ROOMAVAIL;

            // DATEDIFF on date-only values gives the night count. An arrival on day 3 and a
            // departure on day 5 give 2, so ROOMAVAIL holds two entries.
            crSql = "SELECT DATEDIFF(DAY,@ADT,@DDT)";

            cmdTra.CommandText = crSql;
            cmdTra.Parameters.Clear();
            cmdTra.Parameters.Add("@ADT", SqlDbType.DateTime).Value = ADT.Date;
            cmdTra.Parameters.Add("@DDT", SqlDbType.DateTime).Value = DDT.Date;
            int DAYS = Convert.ToInt32(cmdTra.ExecuteScalar());
            cmdTra.Parameters.Clear();
            ROOMAVAIL = new String[DAYS];

            for (int i = 0; i < DAYS; i++)
            {
                int RMSS = 0;
                int RMSRES = 0;
                String RMSAVL = string.Empty;

                // Candidates are this travel agent's blocks with STATUS_IND 1 whose date range
                // covers the night. A non-empty RTY and a non-empty RMTY each add a ROOM_TY_ID
                // filter, so when both are given they must be equal for any block to match.
                crSql = "SELECT RM_BLK_NO,ROOM,ISNULL(BLK_TYPE,0) AS BLK_TYPE FROM FO_RM_BLK WHERE COMPANY_ID=@COMPANY_ID";
                crSql = crSql + "  AND @ADT ";
                crSql = crSql + "BETWEEN FR_DT AND TO_DT AND  TRV_AGENT_ID =@TID AND STATUS_IND IN(1)";

                if (RTY != "" && RTY != null)
                {
                    crSql = crSql + " AND ROOM_TY_ID=@RTY";
                }
                if (RMTY != "")
                    crSql = crSql + " AND ROOM_TY_ID=@RMTY";

                DataTable dt = new DataTable();

                cmdTra.CommandText = crSql;
                cmdTra.Parameters.Clear();
                // All parameters are added even when their filter is not in the text; the server
                // ignores the ones the statement does not reference.
                cmdTra.Parameters.AddWithValue("@RTY", RTY ?? "");
                cmdTra.Parameters.AddWithValue("@RMTY", RMTY ?? "");
                cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                cmdTra.Parameters.AddWithValue("@TID", TID ?? "");
                cmdTra.Parameters.Add("@ADT", SqlDbType.DateTime).Value = ADT.Date;
                SqlDataReader dr = cmdTra.ExecuteReader();
                dt.Load(dr);
                cmdTra.Parameters.Clear();

                if (dt.Rows.Count != 0)
                {
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        // Sums the rooms held against this block on the night. Rows written by
                        // fnRoomBlockPosCreate carry negated counts, so each booking lowers the
                        // sum. With a room type, TRN_TYPE 9 rows are left out. With a ReserveNo,
                        // that reservation's own rows are left out, so a change to it is not
                        // counted against itself.
                        crSql = "SELECT ISNULL(SUM(ROOM),0) AS ROOMS FROM FO_RM_BLK_POS  WHERE COMPANY_ID=@COMPANY_ID";
                        crSql = crSql + "  AND STATUS_DT =@ADT ";
                        crSql = crSql + "AND RM_BLK_NO=@RmBlkNo ";
                        if (RMTY != "")
                            crSql = crSql + "AND ROOM_TY_ID=@RMTY AND TRN_TYPE !='9'";
                        if (ReserveNo != "")
                            crSql = crSql + " AND RES_NO !=@ReserveNo ";
                        cmdTra.CommandText = crSql;
                        cmdTra.Parameters.Clear();
                        cmdTra.Parameters.AddWithValue("@RMTY", RMTY ?? "");
                        cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                        cmdTra.Parameters.Add("@ADT", SqlDbType.DateTime).Value = ADT.Date;
                        cmdTra.Parameters.AddWithValue("@RmBlkNo", dt.Rows[j]["RM_BLK_NO"]);
                        if (ReserveNo != "")
                            cmdTra.Parameters.AddWithValue("@ReserveNo", Convert.ToInt64(ReserveNo));
                        RMSS = Convert.ToInt32(cmdTra.ExecuteScalar());
                        cmdTra.Parameters.Clear();

                        // Block types 3 and 4 are also limited by the free rooms of the type in
                        // the house. The exception is a night inside the earlier stay with the
                        // times, room type and room count all unchanged: then the requested count
                        // is taken as available.
                        if (dt.Rows[j]["BLK_TYPE"].ToString().Trim() == "3" || dt.Rows[j]["BLK_TYPE"].ToString().Trim() == "4")
                        {
                            if (ADT >= dtOldArrDt && ADT <= dtOldDeptDt && OldArrTime == ccArrTm &&
                                OldDeptTime == ccDeptTm && OldRmTypeID == crRoomType.Trim() && Rms == OldNoOfRooms)
                            {
                                RMSRES = Rms;
                            }
                            else
                            {
                                clsCommonData wsCommonData = new clsCommonData();
                                crSql = "SELECT ISNULL(T1_IND,0) AS T1_IND FROM YYINTM0105 WHERE COMPANY_ID = @COMPANY_ID";
                                cmdTra.CommandText = crSql;
                                cmdTra.Parameters.Clear();
                                cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                int wsT1Ind = Convert.ToInt16(cmdTra.ExecuteScalar());
                                cmdTra.Parameters.Clear();

                                crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND,ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID=@COMPANY_ID";
                                cmdTra.CommandText = crSql;
                                cmdTra.Parameters.Clear();
                                cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                SqlDataReader drControl = cmdTra.ExecuteReader();
                                DataTable dtControl = new DataTable();
                                dtControl.Load(drControl);
                                cmdTra.Parameters.Clear();
                                int wsConnectInd = Convert.ToInt16(dtControl.Rows[0]["CONNECT_IND"].ToString().Trim());
                                int wsN6Ind = Convert.ToInt16(dtControl.Rows[0]["N6_IND"].ToString().Trim());

                                string wsStatusDt = ADT.ToString("yyyy-MM-dd");
                                // Booked rooms of the type on this date come from
                                // fnGetBookedRoomsTrans on the same command, with the T1, N6 and
                                // CONNECT flags read just above.
                                int wsBookedRooms = wsCommonData.fnGetBookedRoomsTrans(crCompanyID, RMTY, cmdTra, wsT1Ind, wsStatusDt, wsN6Ind, wsConnectInd, "", 1);

                                crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID=@COMPANY_ID";
                                crSql = crSql + " AND ROOM_TY_ID=@RMTY AND A_IND IS NULL";
                                cmdTra.CommandText = crSql;
                                cmdTra.Parameters.Clear();
                                cmdTra.Parameters.AddWithValue("@RMTY", RMTY ?? "");
                                cmdTra.Parameters.AddWithValue("@COMPANY_ID", crCompanyID);
                                int wsTotRooms = Convert.ToInt16(cmdTra.ExecuteScalar());
                                cmdTra.Parameters.Clear();

                                // The usable count is the smaller of the block sum and the free
                                // rooms. With 20 rooms in the type, 18 booked and a block sum of
                                // 5, free is 2 and RMSRES is 2, so a request for 3 rooms rejects
                                // this block.
                                int wsFreeRooms = wsTotRooms - wsBookedRooms;
                                if (wsFreeRooms > RMSS)
                                    RMSRES = RMSS;
                                else
                                    RMSRES = wsFreeRooms;
                            }
                        }
                        else
                            RMSRES = RMSS;

                        // A block is accepted for the night when RMSRES is positive and at least
                        // the requested room count.
                        if (RMSRES > 0 && RMSRES >= Rms)
                        {
                            if (RMSAVL == "")
                                RMSAVL = dt.Rows[j]["RM_BLK_NO"].ToString().Trim();
                            else
                                RMSAVL = RMSAVL + "," + dt.Rows[j]["RM_BLK_NO"].ToString().Trim();
                        }

                        // Overwritten for each block, so the caller sees the type of the last
                        // block in the night's list, whether it was accepted or not.
                        BlockType = Convert.ToInt16(dt.Rows[j]["BLK_TYPE"].ToString().Trim());
                    }

                    // With blnUsrOvrBlk set, a night where no block passed still takes the first
                    // candidate block, so that night does not end the search.
                    if (blnUsrOvrBlk)
                    {
                        if (RMSAVL == "")
                            RMSAVL = dt.Rows[0]["RM_BLK_NO"].ToString().Trim();
                    }
                }
                else
                {
                    // A night with no candidate block at all ends the search at once with 0.
                    RMSAVAIL = 0;
                    return RMSAVAIL;
                }

                if (RMSAVL == "")
                {
                    RMSAVAIL = 0;
                    return RMSAVAIL;
                }

                ROOMAVAIL[i] = RMSAVL;
                // ADT moves on one day per pass, so the next pass reads the next night.
                ADT = ADT.AddDays(1);
            }
            int BlkNo = 0;
            if (ROOMAVAIL.Length > 1)
                BlkNo = clsBookingRTR.GetBlkNo(ROOMAVAIL);
            else
            {
                // A single night returns the first accepted block; a list of "12,15" gives 12.
                string[] str = ROOMAVAIL[0].ToString().Trim().Split(',');

                BlkNo = Convert.ToInt32(str[0].Trim());
            }
            return BlkNo;
        }

        /// <summary>
        /// Inserts one Fo_Reserve_Det row for guest number Sno of the reservation in wsPmrno, using
        /// guest fields held on the instance. Column names and parameter markers are appended in
        /// step, so every optional column sits in the same position in both lists. Returns true on
        /// success; on failure it fills LogErr, writes a database log and throws.
        /// </summary>
        private bool CreateResDetail(int Sno, SqlCommand cmdTran)
        {
            string wsFieldsSql = string.Empty, wsValuesSql = string.Empty, wsFinalSql = string.Empty;
            string wsName = string.Empty;
            try
            {
                // The stored name follows DefaultNameInd: last-first and default give "Last,
                // First", first-last gives "First Last", and any other value leaves the name
                // empty.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                    wsName = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    wsName = wsGfnm.Trim() + " " + wsGlnm.Trim();
                cmdTran.Parameters.Clear();
                wsFieldsSql = "Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM";
                // LEFT cuts the full name to 40 characters, and the first and last name parts
                // below to 30 and 25, so long input is shortened rather than rejected.
                wsValuesSql = "@Company_Id,@Reserve_No,@Guest_Sno,@Guest_Title_Id,LEFT(@Guest_NM,40)";
                fnAddParam(cmdTran, "@Company_Id", crCompanyID);
                fnAddParam(cmdTran, "@Reserve_No", wsPmrno);
                fnAddParam(cmdTran, "@Guest_Sno", Sno);
                fnAddParam(cmdTran, "@Guest_Title_Id", wsGtit.Trim());
                fnAddParam(cmdTran, "@Guest_NM", wsName);
                // The separate first and last name columns are filled only for the same three name
                // forms that build wsName.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    wsFieldsSql += ",C2_N1,C2_N2";
                    wsValuesSql += ",LEFT(@C2_N1,30),LEFT(@C2_N2,25)";
                    fnAddParam(cmdTran, "@C2_N1", wsGfnm);
                    fnAddParam(cmdTran, "@C2_N2", wsGlnm);
                }
                if (wsPGid.ToString().Trim() != "")
                {
                    wsFieldsSql += ",G_Id";
                    wsValuesSql += ",@G_Id";
                    fnAddParam(cmdTran, "@G_Id", wsPGid.ToString().Trim());
                }
                // K2_IND 2 adds the arrival and departure travel columns that are filled; 3 or 4
                // adds the same columns plus further ones. No value matches both blocks, so no
                // column is listed twice. Empty strings and zero indicators are left out, and
                // dates pass through csDate.wFormatDate in the System format.
                if (K2_IND == 2)
                {
                    if (wsP_IND != 0) { wsFieldsSql += ",F_IND"; wsValuesSql += ",@F_IND"; fnAddParam(cmdTran, "@F_IND", wsP_IND); }
                    if (wsA_FL != "") { wsFieldsSql += ",F_No"; wsValuesSql += ",@F_No"; fnAddParam(cmdTran, "@F_No", wsA_FL); }
                    if (wsA_DT != "") { wsFieldsSql += ",F_TM"; wsValuesSql += ",@F_TM"; fnAddParam(cmdTran, "@F_TM", csDate.wFormatDate(wsA_DT, csDate.wDateFormat.System)); }
                    if (wsPT_TY != "") { wsFieldsSql += ",F_TY"; wsValuesSql += ",@F_TY"; fnAddParam(cmdTran, "@F_TY", wsPT_TY); }
                    if (wsP_DR != "") { wsFieldsSql += ",H_ID"; wsValuesSql += ",@H_ID"; fnAddParam(cmdTran, "@H_ID", wsP_DR); }
                    if (wsD_IND != 0) { wsFieldsSql += ",DF_Ind"; wsValuesSql += ",@DF_Ind"; fnAddParam(cmdTran, "@DF_Ind", wsD_IND); }
                    if (wsD_FL != "") { wsFieldsSql += ",DF_No"; wsValuesSql += ",@DF_No"; fnAddParam(cmdTran, "@DF_No", wsD_FL); }
                    if (wsD_DT != "") { wsFieldsSql += ",DF_TM"; wsValuesSql += ",@DF_TM"; fnAddParam(cmdTran, "@DF_TM", csDate.wFormatDate(wsD_DT, csDate.wDateFormat.System)); }
                    if (wsDT_TY != "") { wsFieldsSql += ",DF_TY"; wsValuesSql += ",@DF_TY"; fnAddParam(cmdTran, "@DF_TY", wsDT_TY); }
                    if (wsD_DR != "") { wsFieldsSql += ",AA_IND"; wsValuesSql += ",@AA_IND"; fnAddParam(cmdTran, "@AA_IND", wsD_DR); }
                }
                // Gender is stored only when the Gend_Ind setting is 1 and a gender value is
                // present.
                if (Gend_Ind == 1)
                {
                    if (wsGgend.Trim() != "")
                    {
                        wsFieldsSql += ",Gend_Id";
                        wsValuesSql += ",@Gend_Id";
                        fnAddParam(cmdTran, "@Gend_Id", wsGgend);
                    }
                }
                if (wgRm_Ex != "")
                {
                    wsFieldsSql += ",RM_EX";
                    wsValuesSql += ",@RM_EX";
                    fnAddParam(cmdTran, "@RM_EX", wgRm_Ex);
                }
                // AB_IND is written only as 1; a wsInf_Ind of 0 leaves the column out of the
                // insert.
                if (wsInf_Ind == 1)
                {
                    wsFieldsSql += ",AB_IND";
                    wsValuesSql += ",@AB_IND";
                    fnAddParam(cmdTran, "@AB_IND", wsInf_Ind);
                }
                if (wsA_Amt != "")
                {
                    wsFieldsSql += ",F_AM";
                    wsValuesSql += ",@F_AM";
                    fnAddParam(cmdTran, "@F_AM", wsA_Amt);
                }
                if (wsD_Amt != "")
                {
                    wsFieldsSql += ",DF_AM"; wsValuesSql += ",@DF_AM"; fnAddParam(cmdTran, "@DF_AM", wsD_Amt);
                }
                #region Additional columns
                if (K2_IND == 3 || K2_IND == 4)
                {
                    if (wsP_IND != 0) { wsFieldsSql += ",F_IND"; wsValuesSql += ",@F_IND"; fnAddParam(cmdTran, "@F_IND", wsP_IND); }
                    if (wsA_FL != "") { wsFieldsSql += ",F_No"; wsValuesSql += ",@F_No"; fnAddParam(cmdTran, "@F_No", wsA_FL); }
                    if (wsA_DT != "") { wsFieldsSql += ",F_TM"; wsValuesSql += ",@F_TM"; fnAddParam(cmdTran, "@F_TM", csDate.wFormatDate(wsA_DT, csDate.wDateFormat.System)); }
                    if (wsPT_TY != "") { wsFieldsSql += ",F_TY"; wsValuesSql += ",@F_TY"; fnAddParam(cmdTran, "@F_TY", wsPT_TY); }
                    if (wsP_DR != "") { wsFieldsSql += ",H_ID"; wsValuesSql += ",@H_ID"; fnAddParam(cmdTran, "@H_ID", wsP_DR); }
                    if (wsD_IND != 0) { wsFieldsSql += ",DF_Ind"; wsValuesSql += ",@DF_Ind"; fnAddParam(cmdTran, "@DF_Ind", wsD_IND); }
                    if (wsD_FL != "") { wsFieldsSql += ",DF_No"; wsValuesSql += ",@DF_No"; fnAddParam(cmdTran, "@DF_No", wsD_FL); }
                    if (wsD_DT != "") { wsFieldsSql += ",DF_TM"; wsValuesSql += ",@DF_TM"; fnAddParam(cmdTran, "@DF_TM", csDate.wFormatDate(wsD_DT, csDate.wDateFormat.System)); }
                    if (wsDT_TY != "") { wsFieldsSql += ",DF_TY"; wsValuesSql += ",@DF_TY"; fnAddParam(cmdTran, "@DF_TY", wsDT_TY); }
                    if (wsD_DR != "") { wsFieldsSql += ",AA_IND"; wsValuesSql += ",@AA_IND"; fnAddParam(cmdTran, "@AA_IND", wsD_DR); }
                    if (SECNAR != "") { wsFieldsSql += ",SEC_NAR"; wsValuesSql += ",@SEC_NAR"; fnAddParam(cmdTran, "@SEC_NAR", SECNAR); }
                    if (SECDT != "") { wsFieldsSql += ",SEC_DT"; wsValuesSql += ",@SEC_DT"; fnAddParam(cmdTran, "@SEC_DT", csDate.wFormatDate(SECDT, csDate.wDateFormat.System)); }
                    if (TRNSNAR != "") { wsFieldsSql += ",TRNS_NAR"; wsValuesSql += ",@TRNS_NAR"; fnAddParam(cmdTran, "@TRNS_NAR", TRNSNAR); }
                    if (TRNSDT != "") { wsFieldsSql += ",TRNS_DT"; wsValuesSql += ",@TRNS_DT"; fnAddParam(cmdTran, "@TRNS_DT", csDate.wFormatDate(TRNSDT, csDate.wDateFormat.System)); }
                    if (DSECNAR != "") { wsFieldsSql += ",DSEC_NAR"; wsValuesSql += ",@DSEC_NAR"; fnAddParam(cmdTran, "@DSEC_NAR", DSECNAR); }
                    if (DSECDT != "") { wsFieldsSql += ",DSEC_DT"; wsValuesSql += ",@DSEC_DT"; fnAddParam(cmdTran, "@DSEC_DT", csDate.wFormatDate(DSECDT, csDate.wDateFormat.System)); }
                    if (DTRNSNAR != "") { wsFieldsSql += ",DTRNS_NAR"; wsValuesSql += ",@DTRNS_NAR"; fnAddParam(cmdTran, "@DTRNS_NAR", DTRNSNAR); }
                    if (DTRNSDT != "") { wsFieldsSql += ",DTRNS_DT"; wsValuesSql += ",@DTRNS_DT"; fnAddParam(cmdTran, "@DTRNS_DT", csDate.wFormatDate(DTRNSDT, csDate.wDateFormat.System)); }
                    if (PTC != "") { wsFieldsSql += ",P_T_C"; wsValuesSql += ",@P_T_C"; fnAddParam(cmdTran, "@P_T_C", PTC); }
                    if (DTC != "") { wsFieldsSql += ",D_T_C"; wsValuesSql += ",@D_T_C"; fnAddParam(cmdTran, "@D_T_C", DTC); }
                    if (PCURID != "") { wsFieldsSql += ",P_CUR_ID"; wsValuesSql += ",@P_CUR_ID"; fnAddParam(cmdTran, "@P_CUR_ID", PCURID); }
                    if (PTRANSID != "") { wsFieldsSql += ",P_TRANS_ID"; wsValuesSql += ",@P_TRANS_ID"; fnAddParam(cmdTran, "@P_TRANS_ID", PTRANSID); }
                    if (PADLIND != "") { wsFieldsSql += ",P_ADL_IND"; wsValuesSql += ",@P_ADL_IND"; fnAddParam(cmdTran, "@P_ADL_IND", PADLIND); }
                    if (DCURID != "") { wsFieldsSql += ",D_CUR_ID"; wsValuesSql += ",@D_CUR_ID"; fnAddParam(cmdTran, "@D_CUR_ID", DCURID); }
                    if (DTRANSID != "") { wsFieldsSql += ",D_TRANS_ID"; wsValuesSql += ",@D_TRANS_ID"; fnAddParam(cmdTran, "@D_TRANS_ID", DTRANSID); }
                    if (DADLIND != "") { wsFieldsSql += ",D_ADL_IND"; wsValuesSql += ",@D_ADL_IND"; fnAddParam(cmdTran, "@D_ADL_IND", DADLIND); }
                    if (PTCCHD != "") { wsFieldsSql += ",P_T_C_CHD"; wsValuesSql += ",@P_T_C_CHD"; fnAddParam(cmdTran, "@P_T_C_CHD", PTCCHD); }
                    if (PDISCADL != "") { wsFieldsSql += ",P_DISC_ADL"; wsValuesSql += ",@P_DISC_ADL"; fnAddParam(cmdTran, "@P_DISC_ADL", PDISCADL); }
                    if (PDISCCHD != "") { wsFieldsSql += ",P_DISC_CHD"; wsValuesSql += ",@P_DISC_CHD"; fnAddParam(cmdTran, "@P_DISC_CHD", PDISCCHD); }
                    if (PDISCNAR != "") { wsFieldsSql += ",P_DISC_NAR"; wsValuesSql += ",@P_DISC_NAR"; fnAddParam(cmdTran, "@P_DISC_NAR", PDISCNAR); }
                    if (DTCCHD != "") { wsFieldsSql += ",D_T_C_CHD"; wsValuesSql += ",@D_T_C_CHD"; fnAddParam(cmdTran, "@D_T_C_CHD", DTCCHD); }
                    if (DDISCADL != "") { wsFieldsSql += ",D_DISC_ADL"; wsValuesSql += ",@D_DISC_ADL"; fnAddParam(cmdTran, "@D_DISC_ADL", DDISCADL); }
                    if (DDISCCHD != "") { wsFieldsSql += ",D_DISC_CHD"; wsValuesSql += ",@D_DISC_CHD"; fnAddParam(cmdTran, "@D_DISC_CHD", DDISCCHD); }
                    if (DDISCNAR != "") { wsFieldsSql += ",D_DISC_NAR"; wsValuesSql += ",@D_DISC_NAR"; fnAddParam(cmdTran, "@D_DISC_NAR", DDISCNAR); }
                    if (PTRANSNO != "") { wsFieldsSql += ",P_TRANS_NO"; wsValuesSql += ",@P_TRANS_NO"; fnAddParam(cmdTran, "@P_TRANS_NO", PTRANSNO); }
                    if (DTRANSNO != "") { wsFieldsSql += ",D_TRANS_NO"; wsValuesSql += ",@D_TRANS_NO"; fnAddParam(cmdTran, "@D_TRANS_NO", DTRANSNO); }
                }
                #endregion
                // Example: with a name form outside the three and only G_Id set, the text reads
                // Insert into
                // Fo_Reserve_Det(Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM,G_Id)values(@Company_Id,@Reserve_No,@Guest_Sno,@Guest_Title_Id,LEFT(@Guest_NM,40),@G_Id).
                wsFinalSql = "Insert into Fo_Reserve_Det(" + wsFieldsSql + ")values(" + wsValuesSql + ")";
                cmdTran.CommandText = wsFinalSql;
                cmdTran.ExecuteNonQuery();
                cmdTran.Parameters.Clear();
                return true;
            }
            catch (Exception ex)
            {
                // The exception thrown is a new plain Exception whose message joins the original
                // message and stack trace. A failure of the log write itself is ignored, so this
                // throw still happens.
                this.LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception Ex) { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes one FO_RM_BLK_POS row per night of the stay against block cRegBlockNo, storing
        /// ROOM as -cRooms so the block sums read by GETBLOCKNO drop by the rooms taken. Returns
        /// true, or throws after logging.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, SqlCommand cmdTran)
        {
            bool vRtn = false;
            DateTime vFrmDt, vTDt;
            string vSql = string.Empty, vArrayst = string.Empty;
            string vValSql = string.Empty;
            short vtotalrooms = 0;
            string vstatusdate = string.Empty;
            string vpreviousstatus = string.Empty;
            short vHouseCount = 0;
            string wsGetWaitlist = string.Empty;
            vFrmDt = cFromDt;
            // The departure night is not occupied, so the end moves back a day. Example: day 1 to
            // day 4 gives an end of day 3 and TotalDays 2, and the loop writes days 1, 2 and 3.
            // Equal dates give one row for that day.
            if (cToDt > cFromDt) { cToDt = cToDt.AddDays(-1); }
            int loopcount = cRooms;
            try
            {
                TimeSpan diffResult;
                diffResult = cToDt - cFromDt;
                int wMaxDay;
                wMaxDay = Convert.ToInt32(diffResult.TotalDays.ToString().Replace('-', ' '));
                int lpCount = 0;
                do
                {
                    cmdTran.Parameters.Clear();
                    vSql = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                    // When a flexi room type is set, RES_RM_TY records wsRmty. When wsOvrBlkBk is
                    // 1, A_IND is written as the literal 1.
                    if (wsFlxiRmTy.Trim() != "") vSql = vSql + ",RES_RM_TY"; // For Flexi 
                    if (wsOvrBlkBk == 1)
                        vSql += ",A_IND";
                    vSql += ")values(@COMPANY_ID,@RM_BLK_NO,@STATUS_DT,@ROOM_TY_ID,@TRN_TYPE,@RES_NO,-@ROOM";
                    fnAddParam(cmdTran, "@COMPANY_ID", cCompanyID);
                    fnAddParam(cmdTran, "@RM_BLK_NO", cRegBlockNo);
                    // STATUS_DT is sent as text formatted by csDate.wFormatDate in the System
                    // format; the DataTable overload passes the DateTime itself.
                    fnAddParam(cmdTran, "@STATUS_DT", wsInit.csDate.wFormatDate(vFrmDt, csDate.wDateFormat.System, false));
                    fnAddParam(cmdTran, "@ROOM_TY_ID", cRoomType);
                    fnAddParam(cmdTran, "@TRN_TYPE", cTrnInd);
                    fnAddParam(cmdTran, "@RES_NO", cRoomReserveNo);
                    fnAddParam(cmdTran, "@ROOM", cRooms);
                    if (wsFlxiRmTy.Trim() != "") { vSql = vSql + ",@RES_RM_TY"; fnAddParam(cmdTran, "@RES_RM_TY", wsRmty); }
                    if (wsOvrBlkBk == 1)
                        vSql += ",1";
                    vSql += ")";
                    cmdTran.CommandText = vSql;
                    cmdTran.ExecuteNonQuery();
                    cmdTran.Parameters.Clear();
                    vFrmDt = vFrmDt.AddDays(+1);
                    lpCount++;
                } while (lpCount <= diffResult.TotalDays);
                return true;
            }
            catch (Exception ex)
            {
                this.LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception Ex) { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally
            {

            }
        }

        /// <summary>
        /// Works like the overload above, but takes each night's room count from dtBlkPos. A night
        /// whose row has FLX_RMS (for the flexi room type) or FIX_RMS (otherwise) non-empty and not
        /// 0 gets a row with that count negated; other nights are skipped. The company id comes
        /// from crCompanyID rather than cCompanyID, and RES_RM_TY is written when cTrnInd is 3.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, DataTable dtBlkPos, SqlCommand cmdTran)
        {
            bool vRtn = false;
            DateTime vFrmDt, vTDt;
            string vSql = string.Empty, vArrayst = string.Empty;
            string vValSql = string.Empty;
            short vtotalrooms = 0;
            string vstatusdate = string.Empty;
            string vpreviousstatus = string.Empty;
            short vHouseCount = 0;
            string wsGetWaitlist = string.Empty;
            string vNxtRmBlkNo = "";
            short vCountBlkNo = 0;
            string vcompanyid = "";
            vFrmDt = cFromDt;
            if (cToDt > cFromDt) { cToDt = cToDt.AddDays(-1); }
            int loopcount = cRooms;
            try
            {
                TimeSpan diffResult;
                diffResult = cToDt - cFromDt;
                int wMaxDay;
                wMaxDay = Convert.ToInt32(diffResult.TotalDays.ToString().Replace('-', ' '));
                int lpCount = 0;
                do
                {
                    // DefaultView belongs to the table, so the RowFilter set here replaces any
                    // filter the caller had and remains after return.
                    DataView dvDate = dtBlkPos.DefaultView;
                    string dtDate = wsInit.csDate.wFormatDate(vFrmDt, csDate.wDateFormat.System, false);
                    string[] dtSplit = null;
                    // The formatted date is split on slash or dash, its first two parts are padded
                    // to two digits, and the parts are joined with slashes, so a first part of 5
                    // becomes 05. The filter compares this as text, so STS_DT must use the same
                    // zero-padded order.
                    if (dtDate.Contains("/")) { dtSplit = dtDate.Split('/'); } else if (dtDate.Contains("-")) { dtSplit = dtDate.Split('-'); } if (dtSplit[0].Length == 1) dtSplit[0] = "0" + dtSplit[0]; if (dtSplit[1].Length == 1) dtSplit[1] = "0" + dtSplit[1];
                    dtDate = dtSplit[0] + "/" + dtSplit[1] + "/" + dtSplit[2];
                    if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                        dvDate.RowFilter = "FLX_RMS <> '' AND FLX_RMS <> '0' AND STS_DT='" + dtDate + "'";
                    else
                        dvDate.RowFilter = "FIX_RMS <> '' AND FIX_RMS <> '0' AND STS_DT='" + dtDate + "'";
                    if (dvDate.Count != 0)
                    {
                        // cRooms is replaced by the table's count for the night. A night without a
                        // match writes no row, and cRooms keeps the last matched value.
                        if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                            cRooms = Convert.ToInt16(dvDate[0]["FLX_RMS"]);
                        else
                            cRooms = Convert.ToInt16(dvDate[0]["FIX_RMS"]);
                        cmdTran.Parameters.Clear();
                        vSql = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                        if (cTrnInd.Trim() == "3") vSql = vSql + ",RES_RM_TY"; // For Flexi 
                        if (wsOvrBlkBk == 1)
                            vSql += ",A_IND";
                        vSql += ")values(@COMPANY_ID,@RM_BLK_NO,@STATUS_DT,@ROOM_TY_ID,@TRN_TYPE,@RES_NO,-@ROOM";
                        fnAddParam(cmdTran, "@COMPANY_ID", crCompanyID);
                        fnAddParam(cmdTran, "@RM_BLK_NO", cRegBlockNo);
                        fnAddParam(cmdTran, "@STATUS_DT", vFrmDt);
                        fnAddParam(cmdTran, "@ROOM_TY_ID", cRoomType);
                        fnAddParam(cmdTran, "@TRN_TYPE", cTrnInd);
                        fnAddParam(cmdTran, "@RES_NO", cRoomReserveNo);
                        fnAddParam(cmdTran, "@ROOM", cRooms);
                        if (cTrnInd.Trim() == "3") { vSql = vSql + ",@RES_RM_TY"; fnAddParam(cmdTran, "@RES_RM_TY", wsRmty); }
                        if (wsOvrBlkBk == 1)
                            vSql += ",1";
                        vSql += ")";
                        cmdTran.CommandText = vSql;
                        cmdTran.ExecuteNonQuery();
                        cmdTran.Parameters.Clear();
                    }
                    vFrmDt = vFrmDt.AddDays(1);
                    lpCount++;
                } while (lpCount <= diffResult.TotalDays);
                return true;
            }
            catch (Exception ex)
            {
                this.LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception Ex) { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally
            {

            }
        }

        private long fnGetNewFOReserveNo(SqlCommand cmdTran)
        {
            // Returns the next reservation number and stores it as the new counter value
            string wsSqlText = string.Empty;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
            wsSqlText = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE "
                      + "COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'R' ";
            // The counter row is read with an update lock held to the end of the transaction
            // cmdTran carries, so a second caller waits until this number is written back.
            cmdTran.CommandText = wsSqlText;
            //update TRN_SNO with new sequence number-------
            long wsNewSqNo;
            string strTemp = System.Convert.ToString(cmdTran.ExecuteScalar());
            // With no 'R' counter row, or a null TRN_SNO, the text is empty and 1 is returned
            // without writing anything. Example: a stored 1500 returns 1501 and stores 1501.
            wsNewSqNo = 1;
            if (strTemp != "")
            {
                wsNewSqNo = System.Convert.ToInt64(strTemp) + 1;
                // The new number is added as a parameter beside the company id added above, which
                // is still attached to cmdTran.
                cmdTran.Parameters.AddWithValue("@TRN_SNO", wsNewSqNo);
                wsSqlText = "update FO_TRN_TYPE set "
                          + "TRN_SNO= @TRN_SNO WHERE "
                          + "COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'R' ";
                cmdTran.CommandText = wsSqlText;
                cmdTran.ExecuteNonQuery();
            }
            return wsNewSqNo;
        }

        private long fnGetNewFOEventNo(SqlCommand cmdTran)
        {
            // Returns the next event number and stores it as the new counter value
            long wsNewSqNo = 1;
            // Uses the same scheme on the 'F' counter: a stored 77 gives 78, which is written back
            // and returned, while a missing row gives 1 with no write.
            string wsSqlText;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
            wsSqlText = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) "
                      + " WHERE  COMPANY_ID = @COMPANY_ID "
                      + "AND TRN_TY_ID = 'F' ";
            cmdTran.CommandText = wsSqlText;
            string strTemp = System.Convert.ToString(cmdTran.ExecuteScalar());
            if (strTemp != "")
            {
                wsNewSqNo = System.Convert.ToInt64(strTemp) + 1;
                //-----------------------------------------------
                cmdTran.Parameters.AddWithValue("@TRN_SNO", wsNewSqNo);
                wsSqlText = "UPDATE FO_TRN_TYPE SET TRN_SNO=@TRN_SNO"
                          + " WHERE COMPANY_ID = @COMPANY_ID "
                          + "AND TRN_TY_ID = 'F' ";
                cmdTran.CommandText = wsSqlText;
                cmdTran.ExecuteNonQuery();
            }
            //-------------------------------------------------
            return wsNewSqNo;
        }

        private long fnGetNewFOEventNo(string strUpdRes, SqlCommand cmdTran)
        {
            // strUpdRes "False": take the next event number and store it
            // strUpdRes "True" : reuse the current event number without updating it
            long wsNewSqNo = 1;
            // After trimming, any strUpdRes other than "True" or "False" returns 1 without a
            // write, as does a missing counter row. "True" with a stored 78 returns 78.
            string wsSqlText;
            cmdTran.Parameters.Clear();
            cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
            wsSqlText = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) "
                      + " WHERE  COMPANY_ID = @COMPANY_ID "
                      + "AND TRN_TY_ID = 'F' ";
            cmdTran.CommandText = wsSqlText;
            string strTemp = System.Convert.ToString(cmdTran.ExecuteScalar());
            if (strTemp != "")
            {
                if (strUpdRes.Trim() == "False")
                {
                    wsNewSqNo = System.Convert.ToInt64(strTemp) + 1;
                    //-----------------------------------------------
                    cmdTran.Parameters.AddWithValue("@TRN_SNO", wsNewSqNo);
                    wsSqlText = "UPDATE FO_TRN_TYPE SET TRN_SNO=@TRN_SNO"
                              + " WHERE COMPANY_ID = @COMPANY_ID "
                              + "AND TRN_TY_ID = 'F' ";
                    cmdTran.CommandText = wsSqlText;

                    cmdTran.ExecuteNonQuery();
                }
                else if (strUpdRes.Trim() == "True")
                {
                    wsNewSqNo = System.Convert.ToInt64(strTemp);
                }
            }
            return wsNewSqNo;
        }

        /// <summary>
        /// Checks each day of the stay for more rooms of cRoomType held than the type's total, and
        /// writes a log row to AAMST0M888 on the caller's command for each such day. Returns false
        /// when FO_CONTROL gives no current date, or on the first overbooked day when strLogTy is
        /// "010"; otherwise returns true. The check runs only when T17_IND is 1.
        /// </summary>
        private bool fnRoomPosLog(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, int cRegBlockNo, int cResSts, string strLogTy, SqlCommand cmdTran, CommonFunction.GreenwichMeanTime objGlobTime)
        {
            DateTime wdtAvlFromDt, wdtCurrDt;


            SqlDataAdapter da;
            DataSet ds;

            string strA_Ind, strN6_Ind, strCurDt, strSql, strGMT;
            int intTotRooms = 0, intRooms = 0;
            string rGMTTime = string.Empty;
            string strGMTRef = string.Empty;
            TimeSpan daydiff, dayDiff;
            int noOfDays = 0, totDays = 0;
            string strPosStr, strLogNarr;
            try
            {
                //----------------------------------------------------------------------------------------------------
                // Define the logic here.Log should be generate only if rooms are over booking for the specific period
                //----------------------------------------------------------------------------------------------------
                da = new SqlDataAdapter();
                ds = new DataSet();
                strA_Ind = "";
                strN6_Ind = "";
                strCurDt = "";
                strGMT = "";
                intTotRooms = 0;
                intRooms = 0;
                strGMTRef = "";
                // strGMT is SQL text for the current GMT time and is spliced into the log insert
                // as LOG_TM.
                rGMTTime = objGlobTime.fnGetGMTTime(this.crCompanyID, this.crConString, "1");
                strGMT = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GMTTIME, rGMTTime, ref strGMTRef);
                // CUR_DT comes back as dd/mm/yyyy text (style 103) and is turned back into a date
                // by csDate.wFormatDate.
                strSql = "SELECT ISNULL(T17_IND,0) AS T17_IND,ISNULL(N6_IND,0) AS N6_IND, "
                       + "CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE "
                       + "COMPANY_ID=@COMPANY_ID";
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
                cmdTran.CommandText = strSql;
                da = new SqlDataAdapter(cmdTran);
                da.Fill(ds);
                if (ds.Tables[0].Rows.Count != 0)
                {
                    //Getting for Availability Allow  /overbooking
                    strA_Ind = ds.Tables[0].Rows[0]["T17_IND"].ToString();
                    strN6_Ind = ds.Tables[0].Rows[0]["N6_IND"].ToString();
                    strCurDt = ds.Tables[0].Rows[0]["CUR_DT"].ToString();

                }
                //-------------
                if (strCurDt != "")
                {
                    wdtCurrDt = wsInit.csDate.wFormatDate(strCurDt);
                }
                else
                {
                    return false;
                }
                // Days already past are not checked: the scan starts at the arrival when it is
                // after the account date, and otherwise at the account date. The number of days
                // checked is still the full stay length from arrival to departure.
                daydiff = cFromDt - wdtCurrDt;
                if (Convert.ToInt32(daydiff.TotalDays) > 0)
                {
                    wdtAvlFromDt = cFromDt; //if arrival then we are doing below process from arrival date other wise current date
                }
                else
                {
                    wdtAvlFromDt = wdtCurrDt;
                }
                dayDiff = cToDt - cFromDt;

                //find total no of rooms Reserved for the specific reservation
                //get total no of rooms  for the room type
                totDays = Convert.ToInt32(dayDiff.TotalDays.ToString().Replace('-', ' '));
                // Example: a stay from day 1 to day 4 gives TotalDays 3, and the do-while checks
                // three days from the chosen start; equal dates still check one day.
                noOfDays = 0;   //To add for 1 more day from room Pos From date
                if (strA_Ind == "1")
                {
                    do
                    {
                        strSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID=@COMPANY_ID"
                               + " AND ROOM_TY_ID=@ROOM_TY_ID";
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", this.crCompanyID ?? string.Empty);
                        cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", cRoomType ?? string.Empty);
                        cmdTran.CommandText = strSql;
                        intTotRooms = Convert.ToInt32(cmdTran.ExecuteScalar());
                        strSql = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE "
                               + "COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID"
                               + " AND STATUS_DT=@STATUS_DT";
                        if (strN6_Ind == "1")
                            strSql = strSql + " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                        else
                            strSql = strSql + " AND STATUS_IND IN ('A','M','B','R')";
                        strSql = strSql + " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL)" + " GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                        // The company and room type parameters added above stay on the command for
                        // this query, and the day is sent in DD_MM_YYYY form.
                        cmdTran.Parameters.AddWithValue("@STATUS_DT", wsInit.csDate.wFormatDate(wdtAvlFromDt, wsInit.csDate.wDateFormat.DD_MM_YYYY));
                        cmdTran.CommandText = strSql;
                        intRooms = Convert.ToInt32(cmdTran.ExecuteScalar());
                        // Example: a type with 20 rooms and 22 held on the day gives -2, so a log
                        // row is written.
                        if (intTotRooms - intRooms < 0)
                        {
                            //--Set Over Booking
                            strPosStr = "";
                            // The narrative is a comma list: wsReqTy, wsResty, arrival, departure
                            // and the checked day (month first), then room type, status, block
                            // number, reservation number, rooms and reservation status.
                            strPosStr = wsReqTy + "," + wsResty.Trim() + ","
                                      + wsInit.csDate.wFormatDate(cFromDt, wsInit.csDate.wDateFormat.MM_DD_YYYY) + ""
                                      + ","
                                      + wsInit.csDate.wFormatDate(cToDt, wsInit.csDate.wDateFormat.MM_DD_YYYY) + ""
                                      + ","
                                      + wsInit.csDate.wFormatDate(wdtAvlFromDt, wsInit.csDate.wDateFormat.MM_DD_YYYY) + ""
                                      + ","
                                      + cRoomType + "," + cStatus + "," + cRegBlockNo + "" + "," + cRoomReserveNo + ","
                                      + cRooms + ","
                                      + cResSts + "";
                            strLogNarr = "";
                            strLogNarr = "Insert into AAMST0M888(COMPANY_ID,LOG_TY,LOG_TM,LOG_NAR,C_BY) VALUES(@LOG_COMPANY_ID,"
                                       + "@LOG_TY," + strGMT + ",@LOG_NAR,@C_BY)";
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@LOG_COMPANY_ID", cCompanyID ?? string.Empty);
                            cmdTran.Parameters.AddWithValue("@LOG_TY", strLogTy ?? string.Empty);
                            cmdTran.Parameters.AddWithValue("@LOG_NAR", strPosStr.Trim());
                            cmdTran.Parameters.AddWithValue("@C_BY", this.CRSUserID.Trim());
                            cmdTran.CommandText = strLogNarr;
                            cmdTran.ExecuteNonQuery();
                            if (strLogTy == "010") //Back Date Reservation 
                                return false;
                        }
                        wdtAvlFromDt = wdtAvlFromDt.AddDays(1);
                        noOfDays = noOfDays + 1;
                    }
                    while (noOfDays < dayDiff.TotalDays);

                }
                return true;
            }
            catch (Exception e)
            {
                this.LogErr = e.Message + "<br>" + e.InnerException + "<br>" + e.Source + "<br>" + e.StackTrace + "<br>" + e.TargetSite;
                // No database log is written here. LogErr is filled and a plain Exception carrying
                // the message and stack trace is thrown.
                throw new Exception(e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Deletes the reservation's FO_ROOM_POS rows for status cStatus and one Trn_Ind. In mode C
        /// it then releases the room block linked through FO_RESERVE.Block_SNo. Returns true, or
        /// throws after logging.
        /// </summary>
        private bool fnRoomPosDelete(string cCompanyID, string cStatus, string cRoomReserveNo, string cTrnInd, string cMode, SqlCommand cmdTran)
        {
            string strSql = string.Empty;

            try
            {
                // Upper on both columns, with upper-cased parameters, makes the status and
                // reservation-number match case-insensitive. An empty cTrnInd falls back to
                // Trn_Ind 1.
                strSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId "
                       + " AND Upper(STATUS_IND) = @StatusInd"
                       + " AND Upper(ROOM_RESERVE_NO) = @RoomReserveNo";
                if (cTrnInd.Trim() != "")
                    strSql = strSql + " And Trn_Ind = @TrnInd";
                else
                    strSql = strSql + " And Trn_Ind = 1";

                cmdTran.CommandText = strSql;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyId", cCompanyID.Trim());
                cmdTran.Parameters.AddWithValue("@StatusInd", cStatus.ToUpper().Trim());
                cmdTran.Parameters.AddWithValue("@RoomReserveNo", cRoomReserveNo.ToUpper().Trim());
                if (cTrnInd.Trim() != "")
                    cmdTran.Parameters.AddWithValue("@TrnInd", Convert.ToInt32(cTrnInd));
                cmdTran.ExecuteNonQuery();

                string wsBlockNo = string.Empty;
                // The delete's parameters stay on the command, and @ReserveNo is added beside them
                // with the untrimmed reservation number.
                strSql = "select Block_SNo from FO_RESERVE  "
                   + " WHERE COMPANY_ID = @CompanyId AND Reserve_No=@ReserveNo";
                cmdTran.CommandText = strSql;
                cmdTran.Parameters.AddWithValue("@ReserveNo", cRoomReserveNo);
                // A null Block_SNo becomes an empty string through Convert.ToString, so
                // reservations without a block skip the release.
                wsBlockNo = Convert.ToString(cmdTran.ExecuteScalar());
                string wsResult = "Cancelled by WINGUEST";
                if ((wsBlockNo != "") && cMode.Trim() == "C")
                {
                    cmdTran.Parameters.AddWithValue("@BlockNo", Convert.ToInt32(wsBlockNo));
                    // Removes the block's G rows from FO_ROOM_POS, then sets the FO_ROOM_BLOCK row
                    // to status 9 with the narration held in wsResult.
                    strSql = "Delete from FO_ROOM_POS where COMPANY_ID = @CompanyId"
                        + " AND status_Ind='G' AND Reg_Block_NO=@BlockNo";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();

                    strSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@Narration "
                        + " WHERE COMPANY_ID=@CrCompanyId"
                           + " AND Reserve_No=@ReserveNo "
                           + " AND BLOCK_SNO=@BlockNo";
                    cmdTran.CommandText = strSql;
                    // @CrCompanyId takes the crCompanyID field, while the deletes use the
                    // cCompanyID argument.
                    cmdTran.Parameters.AddWithValue("@CrCompanyId", crCompanyID.Trim());
                    cmdTran.Parameters.AddWithValue("@Narration", wsResult);
                    cmdTran.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog cState = new CommonFunction.ClsDataBaseLog();
                    cState.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception Exp)
                { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally { }
        }

        private string fnGetCountryID(SqlCommand sCmd)
        {
            crSql = "SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID=@COMPANY_ID";
            sCmd.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            sCmd.CommandText = crSql;
            string vRetVal = sCmd.ExecuteScalar().ToString();
            sCmd.Parameters.RemoveAt("@COMPANY_ID");

            return vRetVal;
        }

        /// <summary>
        /// A null value is replaced by an empty string, so the column receives '' rather than NULL;
        /// every optional value in the inserts above goes through this.
        /// </summary>
        private static void fnAddParam(SqlCommand cmdTran, string wsParamName, object wsParamValue)
        {
            cmdTran.Parameters.AddWithValue(wsParamName, wsParamValue ?? "");
        }
    }
}
