/*
 * Cancels the channel reservations whose O_NM matches criHResId, and provides helpers that the
 * booking flow runs on one shared SqlCommand. These helpers map channel codes to property codes,
 * check the accounting date and room availability, insert guest and block-position rows, look up
 * tariffs and delete room positions. For each active reservation row, crCancelBooking copies a
 * history snapshot, releases room positions and blocks, refunds any advance deposit, and marks the
 * row cancelled with a new cancellation number. It then writes an OTA_CancelRS reply, or an error
 * document, into crResult. The helpers read and write class fields such as crCompanyID,
 * crConString, crResult, crUser and LogErr, so part of each result lands in that shared state.
 * Many helpers clear the command's parameters before or after their statements because the same
 * command passes from step to step.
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
    public partial class clsBookingTC
    {
        /// <summary>
        /// Returns true only when every matching active row has been cancelled. On each false
        /// return, crResult holds an error document built by clsException.crError. On success it
        /// holds the OTA_CancelRS XML. The reservation is taken from the field criHResId. crTknNo
        /// is only echoed back as EchoToken.
        /// </summary>
        public bool crCancelBooking(string crTknNo)
        {
            // Root element name passed to crError for every failure reply from this method.
            string crErrMessage = "OTA_CancelRS";
            string crResStatus = "";
            clsException objException = new clsException();
            XmlDocument crXmlDs;
            XmlElement crSuccessElement;
            // The document starts empty. InsertBefore with a null reference node appends, so the
            // XML declaration added on the success path becomes the first child.
            crXmlDs = new XmlDocument();
            CommonFunction.GreenwichMeanTime objTz = new CommonFunction.GreenwichMeanTime();
            clsGDSInterTC objGDSInt = new clsGDSInterTC();
            objGDSInt.crConString = crConString;
            // Holds the next cancellation serial. It stays 0 only if the serial query returns
            // empty text.
            long criNewTrnNo = 0;
            try
            {
                // Sets IsDBool from the culture's short date pattern, which fnGetTariff later uses
                // to order day and month. A pattern starting with M gives false and one starting
                // with D gives true. A pattern starting with anything else, such as y, leaves the
                // earlier value in place.
                string ShortDateFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (ShortDateFormat.Substring(0, 1).ToString().ToUpper() == "M") IsDBool = false;
                else if (ShortDateFormat.Substring(0, 1).ToString().ToUpper() == "D") IsDBool = true;

                // A blank reservation id is rejected before any database work. A null criHResId
                // throws here instead and ends in the catch as "Reservation Error".
                if (criHResId.Trim() == "")
                {
                    // Builds a local timestamp with zero-padded parts. For example, hour 9, minute
                    // 7 and second 2 give "T09:07:02" after the yyyy-MM-dd date.
                    crTimeSpan = DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00");
                    crResult = "Unique Id should not be empty";
                    crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                    crResult = crXmlDs.InnerXml.ToString();
                    return false;
                }

                // Only statuses 1, 2 and 3 are selected. A channel id can match several rows, one
                // per reservation number, and the loop below cancels each in turn.
                crSql = "SELECT * FROM FO_RESERVE WHERE COMPANY_ID=@CompanyID AND O_NM=@UniqueId AND RESERVE_STATUS IN(1,2,3)";
                // This read uses a plain connection that is closed again before any per-row work
                // opens its own.
                objDb.wsOpenConnection(crConString);
                SqlCommand sCmd = objDb.wsCon.CreateCommand();
                sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID.Trim());
                sCmd.Parameters.AddWithValue("@UniqueId", criHResId.Trim());
                sCmd.CommandText = crSql;
                DataTable drRow = new DataTable();
                drRow.Load(sCmd.ExecuteReader());
                objDb.wsCloseConnection();

                long crResNo = 0;
                // With no active rows, the else branch checks for status 9 rows to choose between
                // "already cancelled" and "does not exist".
                if(drRow.Rows.Count !=0)
                {
                for(int iCntR = 0; iCntR < drRow.Rows.Count; iCntR++)
                {
                  bool ibool = false;
                // crCrsNo is overwritten on each pass, so the Type 10 UniqueID in the reply
                // carries the R_NO of the last row.
                crCrsNo = Convert.ToInt32(drRow.Rows[iCntR]["R_NO"]);
                 crResNo = Convert.ToInt32(drRow.Rows[iCntR]["RESERVE_NO"].ToString());
                
                crArrival = Convert.ToDateTime(drRow.Rows[iCntR]["ARRIVAL_DT"]);
                crDeparture = Convert.ToDateTime(drRow.Rows[iCntR]["DEPARTURE_DT"]);
                crResStatus = drRow.Rows[iCntR]["RESERVE_STATUS"].ToString().Trim();
                crCurrency = drRow.Rows[iCntR]["CURRENCY_ID"].ToString().Trim();
                if (crResStatus != "9")
                {
                    // Each row's writes run on the command returned here. The row ends with
                    // wsCloseConnection(true, false), while the outer catch closes with (false,
                    // true).
                    SqlCommand crSqlComm = objDb.wsOpenConnection(crConString, true);
                    clsCommonData objcdata = new clsCommonData();
                    // fnGetGlobalTime must return a date and a time separated by a space. Without
                    // a space, index 1 below throws and the cancellation fails as "Reservation
                    // Error".
                    crTimeSpan = objcdata.fnGetGlobalTime(crSqlComm, crCompanyID);
                    string[] crTimeSts = crTimeSpan.Split(' ');
                    string crDateValue = crTimeSts[0];
                    string crTimeValue = crTimeSts[1];
                    // Slashes in the date become dashes and a T joins date and time. For example,
                    // "a/b/c d" becomes "a-b-cTd".
                    crDateValue = crDateValue.Replace("/", "-");
                    crTimeSpan = crDateValue + "T" + crTimeValue;

                    string crGMTFormat = "";
                    string cGMTTime2 = objTz.fnGetGMTTime(crCompanyID, crConString, "1");
                    // cGMTTime5 is SQL expression text. It is spliced into the SELECT on the
                    // refund path and into the Canc_Dt, Update_Dt and A_Dt assignments below.
                    // crGMTFormat is filled through ref.
                    string cGMTTime5 = objTz.fnGetGMT(GreenwichMeanTime.wGMT.gUpdateDt, cGMTTime2, ref crGMTFormat);
                    crSqlComm.Parameters.Clear();
                    crSqlComm.Parameters.AddWithValue("@CompanyID", crCompanyID);
                    crSqlComm.Parameters.AddWithValue("@ReserveNo", crResNo);
                    // The next cancellation number is the company's highest 'C' serial plus one,
                    // or 1 when none exists. For example, a maximum of 41 gives 42. The same
                    // number is written back to Fo_Trn_Type once the reservation is cancelled.
                    crSql = "SELECT ISNULL(MAX(TRN_SNO)+1,1) TRN_SNO FROM FO_TRN_TYPE WHERE COMPANY_ID=@CompanyID AND TRN_TY_ID='C'";
                    crSqlComm.CommandText = crSql;
                    // An aggregate without GROUP BY always returns one row, so ExecuteScalar
                    // yields a value here.
                    String sTempValue1 = crSqlComm.ExecuteScalar().ToString();
                    if (sTempValue1 != "" && sTempValue1 != String.Empty)
                    {
                        criNewTrnNo = Convert.ToInt64(sTempValue1);
                    }
                    // A_DT is filled from UPDATE_DT when empty because the history check joins on
                    // A_DT. A NULL never matches in that join, so the snapshot test would always
                    // count 0.
                    SQL = " UPDATE FO_RESERVE SET A_DT = UPDATE_DT WHERE COMPANY_ID = @CompanyID AND RESERVE_NO = @ReserveNo AND A_DT IS NULL";
                    crSqlComm.CommandText = SQL;
                    crSqlComm.ExecuteNonQuery();

                    SQL = "";
                    
                     SQL = " SELECT COUNT(*) AS COUNT FROM FO_RESERVE A  INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT  AND A.RESERVE_NO = @ReserveNo WHERE A.COMPANY_ID = @CompanyID";
                    crSqlComm.CommandText = SQL;
                    #region Start Added for Checking Booking History
                    // A count of 0 means FO_RESERVE1 holds no copy of this reservation at its
                    // current A_DT. The whole row is then copied, which requires both tables to
                    // share the same column list and order.
                    cnt = Convert.ToInt16(crSqlComm.ExecuteScalar());
                    if (cnt == 0)
                    {
                        SQL = "INSERT INTO FO_RESERVE1 SELECT * FROM FO_RESERVE WHERE COMPANY_ID = @CompanyID AND RESERVE_NO = @ReserveNo";
                        crSqlComm.CommandText = SQL;
                        crSqlComm.ExecuteNonQuery();
                    }
                    #endregion End Added for Checking Booking History

                    // Removes the reservation's status A room positions, first with transaction
                    // indicator 1 and then 7. Mode C also frees any linked room block. Either
                    // failure aborts the row into the outer catch.
                    ibool = fnRoomPosDelete(crCompanyID, "A", crResNo.ToString(), "1", "C", crSqlComm);
                    if (ibool == false)
                        throw new Exception("fnRoomPosDelete");
                    ibool = fnRoomPosDelete(crCompanyID, "A", crResNo.ToString(), "7", "C", crSqlComm);
                    if (ibool == false)
                        throw new Exception("RoomShift Block:- fnRoomPosDelete");

                    // fnRoomPosDelete leaves its own parameters on the command, so the set is
                    // rebuilt before the next query.
                    crSqlComm.Parameters.Clear();
                    crSqlComm.Parameters.AddWithValue("@CompanyID", crCompanyID);
                    crSqlComm.Parameters.AddWithValue("@ReserveNo", crResNo);
                    SQL = "SELECT ISNULL(RM_BLK_NO,-1) FROM FO_RESERVE WHERE COMPANY_ID = @CompanyID  And RESERVE_NO = @ReserveNo";
                    crSqlComm.CommandText = SQL;
                    // A NULL RM_BLK_NO reads as -1 and skips the block-position delete. A missing
                    // reservation row gives null, which Convert.ToInt32 turns into 0, so the
                    // delete still runs.
                    int iBlockNO = Convert.ToInt32(crSqlComm.ExecuteScalar());
                    if (iBlockNO != -1)
                    {
                        // Removes block-position rows recorded against this reservation number,
                        // such as the negative per-night rows fnRoomBlockPosCreate writes.
                        SQL = "DELETE FROM Fo_Rm_Blk_Pos WHERE COMPANY_ID = @CompanyID  And RES_NO = @ReserveNo";
                        crSqlComm.CommandText = SQL;
                        crSqlComm.ExecuteNonQuery();
                    }

                    try
                    {

                        int iConInd = 0;
                        crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyID";
                        crSqlComm.CommandText = crSql;
                        // CONNECT_IND 1, 4 or 5 deletes status V positions whose REG_BLOCK_NO
                        // equals the reservation number. Any other value does nothing. Errors in
                        // this block are swallowed and the cancellation goes on.
                        iConInd = Convert.ToInt16(crSqlComm.ExecuteScalar());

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
                    // Releases travel-agent block positions with transaction indicator 6. Its
                    // result and any exception are ignored.
                    try
                    {
                        // For deleting the Travel Agent Block
                        ibool = objcdata.fnRoomPosDeleteForTrvAgent(crCompanyID, "A", crResNo.ToString(), "6", "C", crSqlComm);
                    }
                    catch (Exception exp) { }
                    #region "Start Advance Amount Refunding"
                    // Unlike the two blocks above, a failure here is rethrown, so a refund error
                    // aborts the whole cancellation.
                    try
                    {
                        crSqlComm.Parameters.Clear();
                        crSqlComm.Parameters.AddWithValue("@CompanyID", crCompanyID);
                        crSqlComm.Parameters.AddWithValue("@ReserveNo", crResNo);
                        // Null hotel or channel codes become empty strings, which match no
                        // configuration row.
                        crSqlComm.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
                        crSqlComm.Parameters.AddWithValue("@CmID", crGdsCode ?? "");
                        SQL = "SELECT GUEST1_NM,ISNULL(DEPOSIT_AMT,0) AS DEPOSIT_AMT FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyID AND RESERVE_NO=@ReserveNo";
                        crSqlComm.CommandText = SQL;
                        DataTable dtadvdetails = new DataTable();
                        SqlDataReader rdradvdetails = crSqlComm.ExecuteReader();
                        dtadvdetails.Load(rdradvdetails);
                        // Rows[0] assumes the reservation row is still there. If the table is
                        // empty, indexing throws and the catch rethrows.
                        string crGuestname = dtadvdetails.Rows[0]["GUEST1_NM"].ToString().Trim();
                        decimal crGussetadvanceamount = Convert.ToDecimal(dtadvdetails.Rows[0]["DEPOSIT_AMT"].ToString().Trim());
                        int advamtind = 0;
                        crSqlComm.CommandText = "SELECT ISNULL(ADV_AMT_IND,0) AS ADV_AMT_IND FROM YYINTM0105 (NOLOCK) WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_IND=1";

                        // With no active configuration row, ExecuteScalar returns null,
                        // Convert.ToInt16 gives 0 and no refund is made.
                        advamtind = Convert.ToInt16(crSqlComm.ExecuteScalar());
                        // A refund needs both the indicator set to 1 and a positive deposit.
                        if (advamtind == 1 && crGussetadvanceamount > 0)
                        {
                            // The server evaluates the GMT expression. Only the part before the
                            // first space, the date, is passed on. The amount goes as two-decimal
                            // text, so 1500.5 becomes "1500.50".
                            crSqlComm.CommandText = "SELECT " + cGMTTime5;
                            string[] crDtTmParts = Convert.ToString(crSqlComm.ExecuteScalar()).Split(' ');
                            objcdata.fnSaveAdvanceAmount(crCompanyID, crSqlComm, crConString, crGuestname, crDtTmParts[0].ToString(), crResNo.ToString(), crGussetadvanceamount.ToString("0.00"), crCurrency, crUser,true);
                        }
                    }
                    catch (Exception exp) { throw; }
                    #endregion
                    // The parameters are rebuilt for the final update. @CancBy trims crUser
                    // directly, so a null crUser throws here and the cancellation fails, while
                    // @CancReqBy tolerates null.
                    crSqlComm.Parameters.Clear();
                    crSqlComm.Parameters.AddWithValue("@CompanyID", crCompanyID);
                    crSqlComm.Parameters.AddWithValue("@ReserveNo", crResNo);
                    crSqlComm.Parameters.AddWithValue("@CancNo", criNewTrnNo);
                    crSqlComm.Parameters.AddWithValue("@CancReason", crWebSourceCode ?? "");
                    crSqlComm.Parameters.AddWithValue("@CancReqBy", crUser ?? "");
                    crSqlComm.Parameters.AddWithValue("@CancBy", crUser.Trim());
                    // A2_Ind keeps the status held before cancelling, and the block room fields
                    // are cleared. The status filter leaves a row untouched if another process has
                    // already cancelled it.
                    SQL = " Update Fo_Reserve Set A2_Ind = Reserve_Status," +
                          "Canc_No = @CancNo, Canc_Reason = @CancReason, Canc_Req_By = @CancReqBy," +
                          " Canc_Dt =" + cGMTTime5 + ", Canc_By = @CancBy, Update_Dt = " + cGMTTime5 + "," +
                          " Update_By = @CancBy, A_Dt = " + cGMTTime5 + ", Reserve_Status = 9,BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL,A3_1=NULL " +
                          "  Where  Company_ID = @CompanyID" +
                          "  And Reserve_No = @ReserveNo" +
                          " AND RESERVE_STATUS IN (1,2,3)";

                    crSqlComm.CommandText = SQL;
                    crSqlComm.ExecuteNonQuery();
                    // Stores the number just used as the new counter, so the next cancellation
                    // reads it and adds one.
                    SQL = " Update Fo_Trn_Type Set Trn_Sno = @CancNo Where Company_ID = @CompanyID" +
                          "  And Trn_Ty_Id = 'C'";

                    crSqlComm.CommandText = SQL;
                    crSqlComm.ExecuteNonQuery();
                    // The reply is built only after the last row. If a later row throws, the outer
                    // catch replaces crResult with an error, even though earlier rows have already
                    // been closed with their own flags.
                    if (iCntR == drRow.Rows.Count - 1)
                    {
                        crXmlDs.InsertBefore(crXmlDs.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), crXmlDs.ChildNodes[0]);
                        XmlElement crRootElement;
                        crRootElement = crXmlDs.CreateElement("OTA_CancelRS");
                        crRootElement.SetAttribute("Status", "Cancelled");
                        crRootElement.SetAttribute("EchoToken", crTknNo);
                        crRootElement.SetAttribute("TimeStamp", crTimeSpan);
                        // The reply's Version attribute is fixed as "1.000". The TimeStamp comes
                        // from the last row's global time.
                        crRootElement.SetAttribute("Version", "1.000");
                        crXmlDs.AppendChild(crRootElement);
                        XmlElement crElement1;
                        crSuccessElement = crXmlDs.CreateElement("Success");
                        crRootElement.AppendChild(crSuccessElement);
                        crElement1 = crXmlDs.CreateElement("UniqueID");
                        // Type 14 carries the channel's id from criHResId, and Type 10 carries the
                        // last row's R_NO.
                        crElement1.SetAttribute("Type", "14");
                        crElement1.SetAttribute("ID", criHResId);
                        crRootElement.AppendChild(crElement1);
                        crElement1 = crXmlDs.CreateElement("UniqueID");
                        crElement1.SetAttribute("Type", "10");
                        crElement1.SetAttribute("ID", crCrsNo.ToString());
                        crRootElement.AppendChild(crElement1);
                        crResult = crXmlDs.InnerXml.ToString();
                    }
                    objDb.wsCloseConnection(true, false);
                }
                else
                {
                    crResult = "Reservation Already Cancelled";
                    crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                    crResult = crXmlDs.InnerXml.ToString();
                    return false;
                }
                }
                }
                else
                {
                    // Runs only when no active row matched. Status 9 rows mean the reservation
                    // exists but is already cancelled.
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
                    crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                    crResult = crXmlDs.InnerXml.ToString();
                    return false;
                }

                // Reached only after the loop processed every row without an error return.
                return true;
            }
            catch (Exception e)
            {
                // The per-row connection is closed with (false, true) only while it is still open,
                // for example after a failure partway through a row.
                if (objDb.wsCon.State == ConnectionState.Open) objDb.wsCloseConnection(false, true);
                // Matches substrings in the full exception text, including inner exceptions and
                // stack traces, and the first match wins. The first four tests are case-sensitive,
                // and the later ones compare upper-cased text.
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
                crXmlDs = objException.crError(crErrMessage, crResult, crTknNo, crTimeSpan);
                crResult = crXmlDs.InnerXml.ToString();
                // A logging failure is swallowed so the method still returns false with the error
                // reply in crResult.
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
            sCmd.Parameters.Clear();
            // The company filter comes from the field crCompanyID. Null codes are sent as empty
            // strings and match nothing.
            sCmd.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
            sCmd.Parameters.AddWithValue("@HotelCode", crHotelCode ?? "");
            sCmd.Parameters.AddWithValue("@CmID", strGdsCode ?? "");
            sCmd.Parameters.AddWithValue("@RmTy", crGdsRmTy ?? "");
            sCmd.Parameters.AddWithValue("@RtTy", crGdsRtTy ?? "");
            sCmd.CommandText = "SELECT L_UID FROM YYINTM0101 WHERE COMPANY_ID=@CompanyID AND A_IND=1 AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID";
            object userId = sCmd.ExecuteScalar();
            // With no active channel row, crUser keeps its earlier value and that value is
            // returned unchanged.
            if (userId != null && userId != DBNull.Value)
            {
                crUser = userId.ToString().Trim();
                crGdsCode = strGdsCode;
                sCmd.CommandText = "SELECT RM_TY FROM YYINTM0107 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RmTy AND A_IND=1";
                // Convert.ToString of a null scalar gives "", so an unmapped room type leaves
                // crRoomType empty.
                crRoomType = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.CommandText = "SELECT RATE_ID FROM YYINTM0106 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND CM_ID=@CmID AND A_ID=@RtTy AND A_IND=1";
                crRateCode = Convert.ToString(sCmd.ExecuteScalar());
                sCmd.CommandText = "SELECT ISNULL(M1_IND,0) AS M1_IND FROM YYINTM0105 WHERE COMPANY_ID=@CompanyID AND INT_HOTEL_ID=@HotelCode AND A_IND=1";
                // This query does not filter on CM_ID. A missing row converts to 0 and takes the
                // same path as M1_IND 0, while a non-zero value leaves crRateCodeIND untouched.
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
            // Clearing here leaves the caller's shared command ready for its next statement.
            sCmd.Parameters.Clear();
            return crUser;
        }

        /// <summary>
        /// The same look-up on a connection of its own.
        /// </summary>
        public string crGetGDSUserRmRt(string crCompanyName, string crHotelCode, string crGdsRmTy, string crGdsRtTy, string strGdsCode)
        {
            // The connection is disposed on return. The mapped values remain in the class fields
            // set by crGetGDSUserRmRtTrans.
            using (SqlConnection sCon = new SqlConnection(crConString))
            {
                sCon.Open();
                return crGetGDSUserRmRtTrans(crCompanyName, crHotelCode, crGdsRmTy, crGdsRtTy, strGdsCode, sCon.CreateCommand());
            }
        }

        /// <summary>
        /// This is the same check run on the caller's command and transaction.
        /// </summary>
        /// <summary>
        /// crChkAccDtTrans on a connection of its own.
        /// </summary>
        public bool crChkAccDt(DateTime ArrDt, string crCompanyID)
        {
            // The command comes from a fresh connection with no transaction attached.
            using (SqlConnection sCon = new SqlConnection(crConString))
            {
                sCon.Open();
                return crChkAccDtTrans(ArrDt, crCompanyID, sCon.CreateCommand());
            }
        }

        /// <summary>
        /// Returns true when the arrival date is on or after FO_CONTROL's current date for the
        /// company, and false when it is earlier or when the query fails.
        /// </summary>
        public bool crChkAccDtTrans(DateTime ArrDt, string crCompanyID, SqlCommand sCmd)
        {
            try
            {
                // Formatting CUR_DT with style 101 drops its time part, so DATEDIFF counts whole
                // calendar days. For example, current day 10 and arrival day 9 give -1 and a false
                // result, and the same day gives 0 and true.
                string sSql = "SELECT DATEDIFF(DAY,CONVERT(VARCHAR,CUR_DT,101),@ArrDt) FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";
                int ret = 0;
                sCmd.Parameters.Clear();
                sCmd.Parameters.AddWithValue("@CompanyId", crCompanyID.Trim());
                // The parameter is typed as DateTime and holds only the date part of ArrDt.
                sCmd.Parameters.Add("@ArrDt", SqlDbType.DateTime).Value = ArrDt.Date;
                sCmd.CommandText = sSql;
                // With no FO_CONTROL row, the null scalar converts to 0 and the check passes.
                ret = Convert.ToInt32(sCmd.ExecuteScalar());
                sCmd.Parameters.Clear();
                if (ret < 0)
                    return false;
                return true;
            }
            catch (Exception)
            {
                // On failure the parameters are left on the command, because the clear above is
                // skipped.
                return false;
            }
        }

        /// <summary>
        /// True when every night from ADT up to but not including DDT has RMS rooms of type RTY
        /// free: total rooms plus the over-booking allowance (OVER_BOOK_PER of them, rounded down)
        /// less the rooms FO_ROOM_POS holds that night. Status 7 skips the check. A room type that
        /// is not active, or a failed query, leaves its reason in crResult.
        /// </summary>
        public bool GETPOSITION(DateTime ADT, DateTime DDT, string RTY, int RMS, string LocId, string Mode, int Indx, SqlCommand cmdTran)
        {
            // crStatus is a class field. Status 7 returns before any query runs.
            if (crStatus == 7)
                return true;
            try
            {
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyID", RTY ?? "");
                cmdTran.CommandText = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS, ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE WHERE COMPANY_ID=@CompanyID AND ROOM_TY_ID=@RoomTyID AND A_IND IS NULL AND (C_IND IS NULL OR C_IND <> 1)";
                DataTable dtRmType = new DataTable();
                dtRmType.Load(cmdTran.ExecuteReader());
                if (dtRmType.Rows.Count == 0)
                {
                    crResult = "ROOM TYPE IS NOT ACTIVE";
                    return false;
                }
                int totRooms = Convert.ToInt32(dtRmType.Rows[0]["TOT_ROOMS"]);
                // For example, 20 rooms with 10 percent give 2 extra, and 15 rooms with 10 percent
                // give 1.5, rounded down to 1.
                int overBook = (int)Math.Floor(totRooms * Convert.ToDecimal(dtRmType.Rows[0]["OVER_BOOK_PER"]) / 100);
                cmdTran.CommandText = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID=@CompanyID";
                // With N6_IND 1, status R rooms count only when their A_IND is 1.
                string statusCond = Convert.ToString(cmdTran.ExecuteScalar()) == "1" ? "(STATUS_IND IN ('A','M','B','V') OR (STATUS_IND='R' AND A_IND=1))" : "STATUS_IND IN ('A','M','B','R','V')";
                // The parameter is added once and only its value changes for each night. The
                // finally block clears it with the others.
                SqlParameter statusDt = cmdTran.Parameters.Add("@StatusDt", SqlDbType.DateTime);
                // TimeSpan.Days counts whole days only. ADT on day 10 at 14:00 and DDT on day 12
                // at 12:00 differ by 1 day 22 hours, so only one night is checked. A DDT on or
                // before ADT checks nothing and returns true.
                for (int i = 0; i < DDT.Subtract(ADT).Days; i++)
                {
                    statusDt.Value = ADT.Date.AddDays(i);
                    cmdTran.CommandText = "SELECT ISNULL(SUM(ROOMS),0) FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyID AND ROOM_TY_ID=@RoomTyID AND STATUS_DT=@StatusDt AND " + statusCond + " AND IN_OUT_IND IN (' ','I') AND (W_IND <> 1 OR W_IND IS NULL)";
                    // For example, 20 rooms plus 2 allowed over, less 21 already held, leaves 1. A
                    // request for 2 returns false, and crResult is not set on this path.
                    if (RMS > totRooms + overBook - Convert.ToInt32(cmdTran.ExecuteScalar()))
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                crResult = ex.Message;
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the shared command never
                // keeps this method's parameters.
                cmdTran.Parameters.Clear();
            }
        }

        /// <summary>
        /// Inserts one guest row into Fo_Reserve_Det for reservation wsPmrno, using guest number
        /// Sno. It runs on the caller's command, so the insert joins whatever transaction that
        /// command carries. It returns true on success and never returns false; any failure is
        /// thrown.
        /// </summary>
        private bool CreateResDetail(int Sno, SqlCommand cmdTran)
        {
            string wsFieldsSql = string.Empty, wsValuesSql = string.Empty, wsFinalSql = string.Empty;
            string wsName = string.Empty;
            try
            {
                // DefaultNameInd 0 or 1 gives "Last, First" and 2 gives "First Last". Any other
                // value leaves wsName empty, and the C2 name columns below are also skipped.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                    wsName = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    wsName = wsGfnm.Trim() + " " + wsGlnm.Trim();
                // The command is shared with other steps of the booking, so parameters left over
                // from an earlier statement must be removed before this insert adds its own.
                cmdTran.Parameters.Clear();
                // The column list and the value list are built side by side. Every column appended
                // later must get its matching value placeholder and parameter in the same
                // position, or the insert fails or writes to the wrong column.
                wsFieldsSql = "Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM";
                // LEFT trims the name on the server to 40 characters, so an over-long combined
                // name is stored shortened instead of being rejected.
                wsValuesSql = "@Company_Id,@Reserve_No,@Guest_Sno,@Guest_Title_Id,LEFT(@Guest_NM,40)";
                // wsPmrno and the other ws fields are class state set before this call. Only the
                // guest number comes in as an argument.
                fnAddParam(cmdTran, "@Company_Id", crCompanyID);
                fnAddParam(cmdTran, "@Reserve_No", wsPmrno);
                fnAddParam(cmdTran, "@Guest_Sno", Sno);
                fnAddParam(cmdTran, "@Guest_Title_Id", wsGtit.Trim());
                fnAddParam(cmdTran, "@Guest_NM", wsName);
                // First and last name are stored separately, trimmed to 30 and 25 characters, only
                // for the name formats handled above.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    wsFieldsSql += ",C2_N1,C2_N2";
                    wsValuesSql += ",LEFT(@C2_N1,30),LEFT(@C2_N2,25)";
                    fnAddParam(cmdTran, "@C2_N1", wsGfnm);
                    fnAddParam(cmdTran, "@C2_N2", wsGlnm);
                }
                // G_Id is written only when the value is non-blank. Otherwise the column keeps its
                // table default.
                if (wsPGid.ToString().Trim() != "")
                {
                    wsFieldsSql += ",G_Id";
                    wsValuesSql += ",@G_Id";
                    // wsPGid is converted with ToString before the blank test, so a non-string
                    // value is written in its text form.
                    fnAddParam(cmdTran, "@G_Id", wsPGid.ToString().Trim());
                }
                // K2_IND 2 writes only the arrival and departure travel fields. Values 3 and 4
                // write the same fields further down, plus more. The two blocks never both run, so
                // no column is added twice.
                if (K2_IND == 2)
                {
                    // A zero flag or an empty string counts as "not supplied" and leaves that
                    // column out of the insert.
                    if (wsP_IND != 0) { wsFieldsSql += ",F_IND"; wsValuesSql += ",@F_IND"; fnAddParam(cmdTran, "@F_IND", wsP_IND); }
                    if (wsA_FL != "") { wsFieldsSql += ",F_No"; wsValuesSql += ",@F_No"; fnAddParam(cmdTran, "@F_No", wsA_FL); }
                    // Arrival and departure times are converted to the system date format before
                    // binding, so they go in as formatted text.
                    if (wsA_DT != "") { wsFieldsSql += ",F_TM"; wsValuesSql += ",@F_TM"; fnAddParam(cmdTran, "@F_TM", csDate.wFormatDate(wsA_DT, csDate.wDateFormat.System)); }
                    if (wsPT_TY != "") { wsFieldsSql += ",F_TY"; wsValuesSql += ",@F_TY"; fnAddParam(cmdTran, "@F_TY", wsPT_TY); }
                    if (wsP_DR != "") { wsFieldsSql += ",H_ID"; wsValuesSql += ",@H_ID"; fnAddParam(cmdTran, "@H_ID", wsP_DR); }
                    if (wsD_IND != 0) { wsFieldsSql += ",DF_Ind"; wsValuesSql += ",@DF_Ind"; fnAddParam(cmdTran, "@DF_Ind", wsD_IND); }
                    if (wsD_FL != "") { wsFieldsSql += ",DF_No"; wsValuesSql += ",@DF_No"; fnAddParam(cmdTran, "@DF_No", wsD_FL); }
                    if (wsD_DT != "") { wsFieldsSql += ",DF_TM"; wsValuesSql += ",@DF_TM"; fnAddParam(cmdTran, "@DF_TM", csDate.wFormatDate(wsD_DT, csDate.wDateFormat.System)); }
                    if (wsDT_TY != "") { wsFieldsSql += ",DF_TY"; wsValuesSql += ",@DF_TY"; fnAddParam(cmdTran, "@DF_TY", wsDT_TY); }
                    if (wsD_DR != "") { wsFieldsSql += ",AA_IND"; wsValuesSql += ",@AA_IND"; fnAddParam(cmdTran, "@AA_IND", wsD_DR); }
                }
                // Gender is stored only when Gend_Ind is 1 and a value is present.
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
                // The infant indicator is written only when it is 1, never as 0.
                if (wsInf_Ind == 1)
                {
                    wsFieldsSql += ",AB_IND";
                    wsValuesSql += ",@AB_IND";
                    fnAddParam(cmdTran, "@AB_IND", wsInf_Ind);
                }
                // Amounts are bound as the text held in wsA_Amt and wsD_Amt, and the server
                // converts them to the column type.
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
                // Extended travel, security, transfer, currency and discount fields. Each one is
                // added only when it is non-empty, so an empty value leaves its column at the
                // table default.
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
                // Only the column names are concatenated, and they all come from fixed literals
                // above. Every value goes through a parameter.
                wsFinalSql = "Insert into Fo_Reserve_Det(" + wsFieldsSql + ")values(" + wsValuesSql + ")";
                cmdTran.CommandText = wsFinalSql;
                cmdTran.ExecuteNonQuery();
                // On success the parameters are cleared. When the insert throws, they stay on the
                // command until the next user clears them.
                cmdTran.Parameters.Clear();
                return true;
            }
            catch (Exception ex)
            {
                // The full error detail is kept in LogErr, with parts separated by <br>.
                this.LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                // A failure while writing the log is swallowed, so the original error is still the
                // one that gets rethrown.
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception Ex) { }
                // The rethrown exception is a plain Exception built from the message and stack
                // trace. Callers cannot catch the original exception type.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes one FO_RM_BLK_POS row per night of the stay for block cRegBlockNo. Each row holds
        /// cRooms as a negative number, which marks rooms taken from the block.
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
            // vFrmDt walks forward one day per row written, while cFromDt stays fixed for the
            // difference below.
            vFrmDt = cFromDt;
            // The departure day is not a night of stay, so the last date is moved back one day.
            // When both dates are equal, a single night is written.
            if (cToDt > cFromDt) { cToDt = cToDt.AddDays(-1); }
            int loopcount = cRooms;
            try
            {
                TimeSpan diffResult;
                // Example: from the 10th to the 13th gives cToDt of the 12th and a 2-day
                // difference. The loop then runs for lpCount 0, 1 and 2, writing the 10th, 11th
                // and 12th.
                diffResult = cToDt - cFromDt;
                int wMaxDay;
                // The two dates must differ by whole days. A time fraction produces text such as
                // 2.5, which Convert.ToInt32 rejects, so the method throws.
                wMaxDay = Convert.ToInt32(diffResult.TotalDays.ToString().Replace('-', ' '));
                int lpCount = 0;
                // This is a do-while, so at least one row is written even when the difference is
                // zero.
                do
                {
                    cmdTran.Parameters.Clear();
                    vSql = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                    // RES_RM_TY is added to both the column list and the value list only when a
                    // flexi room type is set. Both checks must stay the same.
                    if (wsFlxiRmTy.Trim() != "") vSql = vSql + ",RES_RM_TY"; // For Flexi 
                    // An over-block booking also stores the literal 1 in A_IND. Its value is
                    // written straight into the SQL text, not bound as a parameter.
                    if (wsOvrBlkBk == 1)
                        vSql += ",A_IND";
                    // The leading minus sign stores the room count as negative.
                    vSql += ")values(@COMPANY_ID,@RM_BLK_NO,@STATUS_DT,@ROOM_TY_ID,@TRN_TYPE,@RES_NO,-@ROOM";
                    fnAddParam(cmdTran, "@COMPANY_ID", cCompanyID);
                    fnAddParam(cmdTran, "@RM_BLK_NO", cRegBlockNo);
                    // STATUS_DT is bound as text in the system date format.
                    fnAddParam(cmdTran, "@STATUS_DT", wsInit.csDate.wFormatDate(vFrmDt, csDate.wDateFormat.System, false));
                    fnAddParam(cmdTran, "@ROOM_TY_ID", cRoomType);
                    fnAddParam(cmdTran, "@TRN_TYPE", cTrnInd);
                    fnAddParam(cmdTran, "@RES_NO", cRoomReserveNo);
                    // The count goes in as a short and is negated in SQL. For example, 2 rooms are
                    // stored as -2 for each night.
                    fnAddParam(cmdTran, "@ROOM", cRooms);
                    // The test reads wsFlxiRmTy, but the value bound for RES_RM_TY is wsRmty.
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
                // The method either returns true or throws, so callers cannot see a false result.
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
        /// Returns the property tariff from FO_Room_Type_Tariff for the room type, rate type,
        /// currency and arrival date, in the column of the occupancy fnGetNewTariffCount gives for
        /// Pax. It returns 0 when no tariff is found.
        /// </summary>
        private decimal fnGetTariff(string CmpId, string Room_Ty_Id, int Pax, string Currency_Id, string Rate_Ty_Id, string C_ARR_DT, int C_Adult, int R11_Ind, int D21_IND, SqlCommand cmdTran)
        {
            decimal tariff = 0;
            // The column order matches occupancy. Count 1 reads Tar_Single and count 2 reads
            // Tar_Double, up to 6 for Tar_Hex.
            string[] tarCols = { "Tar_Single", "Tar_Double", "Tar_Triple", "Tar_Quadr", "Tar_Quin", "Tar_Hex" };
            // The occupancy count is computed outside the try, so a failure in fnGetNewTariffCount
            // propagates to the caller instead of giving 0.
            byte trCnt = fnGetNewTariffCount(CmpId, Room_Ty_Id.Trim(), Pax, Currency_Id, Rate_Ty_Id, C_ARR_DT, C_Adult, R11_Ind, D21_IND, cmdTran);
            try
            {
                // The arrival text must have three parts separated by slashes or dashes, with a
                // four-digit year last. A shorter year throws and is swallowed, giving 0.
                string[] strFromDate = C_ARR_DT.Contains("/") ? C_ARR_DT.Split('/') : C_ARR_DT.Split('-');
                // The key is YYMMDD, with day and month read in the culture's order (IsDBool).
                string arrKey = IsDBool ? strFromDate[2].Substring(2, 2) + strFromDate[1].PadLeft(2, '0') + strFromDate[0].PadLeft(2, '0')
                                        : strFromDate[2].Substring(2, 2) + strFromDate[0].PadLeft(2, '0') + strFromDate[1].PadLeft(2, '0');
                // Rows with a blank room type apply to every room type. With several matches and
                // no ORDER BY, the first row returned is used.
                cmdTran.CommandText = "Select Tar_Single, Tar_Double, Tar_Triple, Tar_Quadr, Tar_Quin, Tar_Hex from FO_Room_Type_Tariff Where Company_Id = @CmpId and (Room_Ty_ID = @RoomTyId Or Room_Ty_Id = ' ') And Rate_Ty_Id = @RateTyId And Currency_Id = @CurrencyId And @ArrDt >= FROM_DT And @ArrDt <= TO_DT";
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CmpId", CmpId ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyId", Room_Ty_Id.Trim());
                cmdTran.Parameters.AddWithValue("@RateTyId", Rate_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@CurrencyId", Currency_Id ?? "");
                // The YYMMDD key is bound as an integer and compared with FROM_DT and TO_DT.
                cmdTran.Parameters.AddWithValue("@ArrDt", Convert.ToInt32(arrKey));
                DataTable dtTar = new DataTable();
                dtTar.Load(cmdTran.ExecuteReader());
                // A count outside 1 to 6, a missing row or a NULL column leaves the tariff at 0.
                // For example, a count of 2 reads Tar_Double.
                if (dtTar.Rows.Count > 0 && trCnt >= 1 && trCnt <= 6 && dtTar.Rows[0][tarCols[trCnt - 1]] != DBNull.Value)
                    tariff = Convert.ToDecimal(dtTar.Rows[0][tarCols[trCnt - 1]]);
            }
            catch (Exception)
            {
            }
            // The parameters are cleared whether the lookup succeeded or was swallowed by the
            // catch.
            cmdTran.Parameters.Clear();
            return tariff;
        }

        /// <summary>
        /// Deletes a reservation's FO_ROOM_POS rows for one status and transaction indicator. In
        /// mode C it also deletes the reservation block's G positions and marks its FO_ROOM_BLOCK
        /// row status 9. Returns true or throws.
        /// </summary>
        private bool fnRoomPosDelete(string cCompanyID, string cStatus, string cRoomReserveNo, string cTrnInd, string cMode, SqlCommand cmdTran)
        {
            string strSql = string.Empty;

            try
            {
                // Both sides are upper-cased, so the status and reservation number match
                // regardless of case.
                strSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @CompanyId "
                       + " AND Upper(STATUS_IND) = @StatusInd"
                       + " AND Upper(ROOM_RESERVE_NO) = @RoomReserveNo";
                // An empty transaction indicator falls back to Trn_Ind 1. A non-numeric one makes
                // Convert.ToInt32 throw below.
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
                strSql = "select Block_SNo from FO_RESERVE  "
                   + " WHERE COMPANY_ID = @CompanyId AND Reserve_No=@ReserveNo";
                cmdTran.CommandText = strSql;
                // The delete's parameters are not cleared, so @CompanyId is reused here.
                // @ReserveNo is the untrimmed argument, unlike the upper-cased, trimmed value used
                // above.
                cmdTran.Parameters.AddWithValue("@ReserveNo", cRoomReserveNo);
                // A missing row or NULL Block_SNo becomes "", which skips the block release.
                wsBlockNo = Convert.ToString(cmdTran.ExecuteScalar());
                string wsResult = "Cancelled by WINGUEST";
                if ((wsBlockNo != "") && cMode.Trim() == "C")
                {
                    cmdTran.Parameters.AddWithValue("@BlockNo", Convert.ToInt32(wsBlockNo));
                    strSql = "Delete from FO_ROOM_POS where COMPANY_ID = @CompanyId"
                        + " AND status_Ind='G' AND Reg_Block_NO=@BlockNo";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();

                    strSql = "UPDATE FO_ROOM_BLOCK SET BLOCK_STATUS=9,NARRATION=@Narration "
                        + " WHERE COMPANY_ID=@CrCompanyId"
                           + " AND Reserve_No=@ReserveNo "
                           + " AND BLOCK_SNO=@BlockNo";
                    cmdTran.CommandText = strSql;
                    // The block update filters on the field crCompanyID through @CrCompanyId. The
                    // G-position delete above uses the argument cCompanyID through @CompanyId.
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
                // The rethrown exception carries the original message, so crCancelBooking's
                // substring mapping still sees it.
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally { }
        }

        /// <summary>
        /// Returns MST_COMPANY.COUNTRY_ID for crCompanyID on the caller's command and removes only
        /// the parameter it added, leaving any others in place.
        /// </summary>
        private string fnGetCountryID(SqlCommand sCmd)
        {
            crSql = "SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID=@COMPANY_ID";
            // A null company id is sent as DBNull, which matches no row.
            sCmd.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            sCmd.CommandText = crSql;
            // When the company has no row, ExecuteScalar returns null and ToString throws.
            string vRetVal = sCmd.ExecuteScalar().ToString();
            // This removal is skipped when the query throws, leaving the parameter on the command.
            sCmd.Parameters.RemoveAt("@COMPANY_ID");

            return vRetVal;
        }

        /// <summary>
        /// Every parameter in this class is added through this helper.
        /// </summary>
        private static void fnAddParam(SqlCommand cmdTran, string wsParamName, object wsParamValue)
        {
            // A null value is sent as an empty string, so the parameter always has a value.
            // AddWithValue works out the SQL type from the runtime type of the value.
            cmdTran.Parameters.AddWithValue(wsParamName, wsParamValue ?? "");
        }
    }
}
