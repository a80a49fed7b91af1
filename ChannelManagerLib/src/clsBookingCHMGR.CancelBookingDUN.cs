/*
 * Cancels the active reservation rows that match the hotel reservation id held in criHResId,
 * optionally narrowed to one line by ResId, and reports the outcome as OTA_CancelRS XML in
 * crResult. It first queries FO_RESERVE for rows with status 1, 2 or 3. For each row it opens its
 * own command, takes the next cancellation serial, snapshots the row into FO_RESERVE1, deletes
 * room position rows, sets the status to 9, and posts charges and commission, all on that shared
 * objcmd. When no active row exists, a second query explains why. Every failure path writes error
 * XML from clsException.crError into crResult and returns false. The method reads many class
 * fields (crCompanyID, crConString, crUser, charge amounts), so these must be filled before it is
 * called.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Xml;
using System.Security.Cryptography;
using System.Xml.XPath ;
using System.Net.Security ;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Linq;
using System.Net.Http;
using System.Data.SqlClient;
using ChannelManagerLib;


namespace ChannelManagerLib
{
    public partial class clsBookingCHMGR
    {
        #region CancelBooking
        /// <summary>
        /// Returns true only when every matched row has been cancelled and the success XML built
        /// from the last row is in crResult. Otherwise it returns false and leaves error XML in
        /// crResult.
        /// </summary>
        public bool crCancelBookingDUN(string crTknNo, string iHotelCode, string ResId)
        {
            #region  PMS_RES_IMPORT DECLARATION
            long col_ReserveNo = 0;
            string col_OtaResType_modifytype = "OTA_CancelRS";
            string col_RESERVE_STATUS = "";
            clsException objerr = new clsException();
            XmlDocument xmldoc = new XmlDocument();
            XmlElement xmlelem;
            CommonFunction.GreenwichMeanTime objGMT = new CommonFunction.GreenwichMeanTime();
            clsCommonData objCF = new clsCommonData();
            clsGDSInterSTH objGD = new clsGDSInterSTH();
            objGD.crConString = crConString;
            #endregion   PMS_RES_IMPORT DECLARATION

            #region CANCEL BOOKING DECLARATION
            string col_date_format, col_time_format;

            long canc_num;
            SqlCommand objcmd = new SqlCommand();

            int cntTax;

            int icancount = 0;
            #endregion CANCEL BOOKING DECLARATION

            #region VARIABLEDECLARATION

            string strpath;

            #endregion VARIABLEDECLARATION

            try
            {
                #region  PMS_RES_IMPORT 
                col_date_format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                // Sets IsDBool from the first letter of the culture's short date pattern:
                // "M/d/yyyy" gives false and "dd/MM/yyyy" gives true. A pattern such as
                // "yyyy-MM-dd" leaves the field unchanged.
                if (col_date_format.Substring(0, 1).ToString().ToUpper() == "M") { IsDBool = false; }
                else if (col_date_format.Substring(0, 1).ToString().ToUpper() == "D") { IsDBool = true; }
                if (criHResId.Trim() == "")
                {
                    // Builds a timestamp in the form yyyy-MM-ddTHH:mm:ss using the 24-hour clock,
                    // because Hour runs from 0 to 23.
                    col_time_format = System.DateTime.Now.ToString("yyyy-MM-dd") + "T" + System.DateTime.Now.Hour.ToString("00") + ":" + System.DateTime.Now.Minute.ToString("00") + ":" + System.DateTime.Now.Second.ToString("00");
                    crResult = "Unique Id should not be empty";
                    strpath = "";
                    strpath = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                    xmldoc = objerr.crError(col_OtaResType_modifytype, crResult, crTknNo, col_time_format);
                    crResult = xmldoc.InnerXml.ToString();
                    return false;
                }
                //Check is reservation is done or not
                crSql = "SELECT * FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID='" + crCompanyID.Trim() + "' AND O_NM='" + fnEscapeSqlLiteral(criHResId.Trim()) + "' AND RESERVE_STATUS IN(1,2,3) ";
                // An empty ResId selects every line of the reservation. A null ResId also passes
                // this test, and because the escaped null concatenates as empty text, the filter
                // becomes O_NM_LINE=''.
                if (ResId != "")
                {
                    crSql += " AND O_NM_LINE='" + fnEscapeSqlLiteral(ResId) + "'";
                }
                objDb.wsOpenConnection(crConString);
                DataTable dt = objDb.wsGetRows(crSql);
                objDb.wsCloseConnection();

                // canc_num is reset here only, not inside the loop. A later row therefore starts
                // from the number taken for the previous row.
                canc_num = 0;
                if (dt.Rows.Count != 0)
                {
                    bool booked = false;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        bool crPostBool = false;


                        // crCrsNo is reused later as the Type 10 UniqueID in the response and in
                        // the commission call, so after the loop it holds the last row's R_NO.
                        crCrsNo = Convert.ToInt32(dt.Rows[i]["R_NO"]);
                        col_ReserveNo = Convert.ToInt32(dt.Rows[i]["RESERVE_NO"].ToString());
                        crArrival = Convert.ToDateTime(dt.Rows[i]["ARRIVAL_DT"]);
                        crDeparture = Convert.ToDateTime(dt.Rows[i]["DEPARTURE_DT"]);

                        col_RESERVE_STATUS = dt.Rows[i]["RESERVE_STATUS"].ToString().Trim();
                        crCurrency = dt.Rows[i]["CURRENCY_ID"].ToString().Trim();
                        crCompanyCode = dt.Rows[i]["GUEST_PARTY_ID"].ToString().Trim();
                        // Repeats the status filter of the query. Any other status falls to the
                        // else branch, which stops the loop and returns false.
                        if (col_RESERVE_STATUS == "1" || col_RESERVE_STATUS == "2" || col_RESERVE_STATUS == "3")
                        {

                            // Each row gets its own command from wsOpenConnection, and all later
                            // statements for this row run on it. The catch block rolls back any
                            // transaction attached to it.
                            objcmd = objDb.wsOpenConnection(crConString, true);
                            #region GET THE GMT TIME BEFOR SAVING,MODIFY,CANCEL ETC...
                            DateTime fromdatetime;
                            string gmt_min = "";
                            string franceDate = objGMT.fnGetGMTTime(crCompanyID, crConString, "1");
                            string fromDateTo = objGMT.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GMT, franceDate, ref gmt_min);

                            // crTimeSpan comes from the global time read through objcmd.
                            // fromDateTo comes from fnGetGMT and is later spliced unquoted into
                            // the cancel UPDATE, so it must already be valid SQL date text or a
                            // SQL date expression.
                            fromdatetime = Convert.ToDateTime(objCF.fnGetGlobalTime(objcmd, crCompanyID));

                            crTimeSpan = fromdatetime.ToString("yyyy-MM-dd") + "T" + fromdatetime.Hour.ToString("00") + ":" + fromdatetime.Minute.ToString("00") + ":" + fromdatetime.Second.ToString("00");

                            #endregion GET THE GMT TIME BEFOR SAVING,MODIFY,CANCEL ETC...

                            // UPDLOCK with HOLDLOCK keeps the FO_TRN_TYPE rows locked until the
                            // command's transaction ends, so two cancellations cannot read the
                            // same maximum. For example, a maximum of 41 yields 42, and no 'C'
                            // rows yields 1. The number is written back by the Trn_Sno update
                            // further down.
                            crSql = "SELECT ISNULL(MAX(TRN_SNO)+1,1) TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE COMPANY_ID='" + crCompanyID + "' AND TRN_TY_ID='C'";
                            objcmd.CommandText = crSql;
                            string retval = objcmd.ExecuteScalar().ToString();

                            if (retval != "" && retval != string.Empty)
                            {
                                canc_num = Convert.ToInt64(retval);
                            }


                            // Fills A_DT from UPDATE_DT when it is null. The archive join below
                            // matches on A_DT, and a null value would never match.
                            SQL = " UPDATE FO_RESERVE SET A_DT = UPDATE_DT WHERE COMPANY_ID = '" + crCompanyID + "' AND RESERVE_NO = " + col_ReserveNo + " AND A_DT IS NULL";
                            objcmd.CommandText = SQL;
                            objcmd.ExecuteNonQuery();

                            SQL = "";
                            // Counts the archive rows in FO_RESERVE1 that share this reservation's
                            // current A_DT, to tell whether this version has already been
                            // snapshotted.
                            SQL = " SELECT COUNT(*) AS COUNT FROM FO_RESERVE A (NOLOCK) " +
                            " INNER JOIN FO_RESERVE1 B (NOLOCK) ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT " +
                            " AND A.RESERVE_NO = " + col_ReserveNo +
                            " WHERE A.COMPANY_ID = '" + crCompanyID + "'";

                            objcmd.CommandText = SQL;
                            cnt = Convert.ToInt16(objcmd.ExecuteScalar());

                            // Copies the current row into FO_RESERVE1 once per A_DT version.
                            // SELECT * requires both tables to have the same column layout. The
                            // cancel UPDATE later sets a new A_Dt, so the next change snapshots
                            // again.
                            if (cnt == 0)
                            {
                                SQL = "INSERT INTO FO_RESERVE1 SELECT * FROM FO_RESERVE WHERE COMPANY_ID = '" + crCompanyID + "' AND RESERVE_NO = " + col_ReserveNo.ToString() + "";
                                objcmd.CommandText = SQL;
                                objcmd.ExecuteNonQuery();
                            }




                            // A false result throws, which sends control to the outer catch. That
                            // catch rolls back, and since the message matches none of its phrases,
                            // the caller sees "Reservation Error".
                            crPostBool = fnRoomPosDelete(crCompanyID, "A", col_ReserveNo.ToString(), "1", "C", objcmd); //room block
                            if (!crPostBool)
                            {
                                throw new Exception("fnRoomPosDelete");
                            }
                            crPostBool = fnRoomPosDelete(crCompanyID, "A", col_ReserveNo.ToString(), "7", "C", objcmd); //room shifting
                            if (!crPostBool)
                            {
                                throw new Exception("RoomShift Block:- fnRoomPosDelete");
                            }
                            // A null RM_BLK_NO becomes -1, which means no business block is
                            // attached and no block positions need deleting.
                            SQL = "SELECT ISNULL(RM_BLK_NO,-1) FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID = '" + crCompanyID + "'  And RESERVE_NO = " + col_ReserveNo + "";
                            objcmd.CommandText = SQL;
                            cntTax = Convert.ToInt32(objcmd.ExecuteScalar());

                            if (cntTax != -1)
                            {
                                // Business Block
                                SQL = "DELETE FROM Fo_Rm_Blk_Pos WHERE COMPANY_ID = '" + crCompanyID + "'  And RES_NO = " + col_ReserveNo + "";
                                objcmd.CommandText = SQL;
                                objcmd.ExecuteNonQuery();
                            }

                            try
                            {
                                icancount = 0;
                                // When FO_CONTROL has no row, ExecuteScalar returns null and
                                // Convert.ToInt16 gives 0, so the deletion below is skipped.
                                crSql = "SELECT ISNULL(CONNECT_IND,0) AS CONNECT_IND FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID='" + crCompanyID + "'";
                                objcmd.CommandText = crSql;

                                icancount = Convert.ToInt16(objcmd.ExecuteScalar());

                                // Only CONNECT_IND values 1 and 4 delete the reservation's
                                // FO_ROOM_POS rows with STATUS_IND 'V' and TRN_IND 1. Any
                                // exception in this block is swallowed, so the cancellation goes
                                // on.
                                if (icancount == 4 || icancount == 1)//(connect ind=1(Hotel Leval And Reservation Level),=4(Hotel Level Block And Reservation Level Block))
                                {

                                    crSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = '" + crCompanyID + "' " +
                                          " AND STATUS_IND='V' AND TRN_IND=1 " +
                                          "AND REG_BLOCK_NO = " + col_ReserveNo;

                                    objcmd.CommandText = crSql;
                                    objcmd.ExecuteNonQuery();
                                }

                            }
                            catch (Exception ex) { }
                            try
                            {
                                // The travel agent position delete uses code "6". Its result is
                                // not checked, and its exceptions are swallowed.
                                crPostBool = objCF.fnRoomPosDeleteForTrvAgent(crCompanyID, "A", col_ReserveNo.ToString(), "6", "C", objcmd); //Room Pos Adult

                            }
                            catch (Exception ex1) { }

                            // A2_Ind keeps the previous status (1, 2 or 3) before Reserve_Status
                            // becomes 9. The RESERVE_STATUS IN (1,2,3) guard makes the update
                            // change nothing if the row left those states after it was read.
                            SQL = " Update Fo_Reserve Set A2_Ind = Reserve_Status,Canc_No = " + canc_num + ", " +
                                  " Canc_Reason = @CancReason, " +
                                  " Canc_Req_By = @CancReqBy, " +
                                  " Canc_Dt = " + fromDateTo + ",Canc_By = @CancBy, " +
                                  " Update_Dt = " + fromDateTo + ",Update_By = @UpdateBy, " +
                                  " A_Dt = " + fromDateTo + ", " +
                                  " Reserve_Status = 9,BLOCK_ROOM_NO=NULL,BLOCK_SNO=NULL,A3_1=NULL  " +
                                  " Where  Company_ID = '" + crCompanyID + "'" +
                                  " And Reserve_No = " + col_ReserveNo + " AND RESERVE_STATUS IN (1,2,3)";

            
                            objcmd.CommandText = SQL;
                            objcmd.Parameters.AddWithValue("@CancReason", crWebSourceCode ?? string.Empty);
                            objcmd.Parameters.AddWithValue("@CancReqBy", crUser);
                            objcmd.Parameters.AddWithValue("@CancBy", crUser.Trim());
                            objcmd.Parameters.AddWithValue("@UpdateBy", crUser.Trim());
                            objcmd.ExecuteNonQuery();
                            // Clears the four parameters so that later statements on the shared
                            // objcmd run without them, and the next row can add the same names
                            // again.
                            objcmd.Parameters.Clear();

                            // Stores the serial taken above as the new Trn_Sno for 'C', which
                            // moves the next cancellation's MAX+1 forward.
                            SQL = " Update Fo_Trn_Type Set Trn_Sno = " + canc_num + " " +
                                  " Where Company_ID = '" + crCompanyID + "'" +
                                  " And Trn_Ty_Id = 'C'";
                            objcmd.CommandText = SQL;
                            objcmd.ExecuteNonQuery();

                            // Save Charge for Cancellation
                            try
                            {
                                string crSaveChargeRes = "";
                                // The commission charge is posted only when crCommissionAmtV2 is
                                // positive.
                                if (Convert.ToDecimal(crCommissionAmtV2) > 0)
                                {
                                    crSaveChargeRes = objCF.fnSaveGuestCharge("NEW", crCompanyID, objcmd, crUser, col_ReserveNo.ToString(), crCurrency, Convert.ToDecimal(crCommissionAmtV2), Convert.ToDecimal(crCgstAmt), Convert.ToDecimal(crSgstAmt), false, objGMT, iHotelCode, crGdsCode, crConString, false, "", 0);
                                }
                                // The cancellation charge is always posted, with the true flag and
                                // crFairRefund, even when its amount is zero. An exception in any
                                // charge call skips the remaining charges but does not undo the
                                // cancellation.
                                crSaveChargeRes = objCF.fnSaveGuestCharge("NEW", crCompanyID, objcmd, crUser, col_ReserveNo.ToString(), crCurrency, Convert.ToDecimal(crCancelChargeAmt), Convert.ToDecimal(crCancelCharCgst), Convert.ToDecimal(crCancelCharSgst), false, objGMT, iHotelCode, crGdsCode, crConString, true, "", Convert.ToDecimal(crFairRefund));
                                // Bank charges and the tariff CGST and SGST amounts are each
                                // posted as separate charges, tagged BANKCHARGES, TARRIFCGST and
                                // TARRIFSGST, and only when they are positive.
                                if (Convert.ToDecimal(crCancelBankChrges) > 0)
                                {
                                    crSaveChargeRes = objCF.fnSaveGuestCharge("NEW", crCompanyID, objcmd, crUser, col_ReserveNo.ToString(), crCurrency, Convert.ToDecimal(crCancelBankChrges), 0, 0, false, objGMT, iHotelCode, crGdsCode, crConString, false, "BANKCHARGES", 0);
                                }
                                if (Convert.ToDecimal(crCancelTarfCgst) > 0)
                                {
                                    crSaveChargeRes = objCF.fnSaveGuestCharge("NEW", crCompanyID, objcmd, crUser, col_ReserveNo.ToString(), crCurrency, Convert.ToDecimal(crCancelTarfCgst), 0, 0, false, objGMT, iHotelCode, crGdsCode, crConString, false, "TARRIFCGST", 0);
                                }
                                if (Convert.ToDecimal(crCancelTarfSgst) > 0)
                                {
                                    crSaveChargeRes = objCF.fnSaveGuestCharge("NEW", crCompanyID, objcmd, crUser, col_ReserveNo.ToString(), crCurrency, Convert.ToDecimal(crCancelTarfSgst), 0, 0, false, objGMT, iHotelCode, crGdsCode, crConString, false, "TARRIFSGST", 0);
                                }
                            }
                            catch (Exception exCharge)
                            {
                            }

                            #region SAVING OTA BOOKING COMMISSION Check & Create As per PMS
                            try
                            {
                                // Records the OTA commission in mode "C" against both the hotel
                                // reservation id and the PMS numbers. Its failure is swallowed.
                                objCF.fnCreateOTACommission("C", crOTACommission, crCompanyID, crGdsCode, criHResId.Trim(), crCrsNo.ToString(), col_ReserveNo.ToString(), objcmd, iHotelCode, crCompanyCode.Trim());
                            }
                            catch (Exception ex1) { }
                            #endregion SAVING OTA BOOKING COMMISSION Check & Create As per PMS



                            // The success document is built once, on the last row. With three
                            // rows, for example, only the third row's crCrsNo and crTimeSpan
                            // appear in the response.
                            if (i == dt.Rows.Count - 1)
                            {

                                // The declaration is inserted before the root element, which is
                                // appended after it; the document starts out empty.
                                xmldoc.InsertBefore(xmldoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"), xmldoc.ChildNodes[0]);
                                xmlelem = xmldoc.CreateElement(col_OtaResType_modifytype);
                                xmlelem.SetAttribute("xmlns", "http://www.opentravel.org/OTA/2003/05");
                                xmlelem.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                                xmlelem.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                                xmlelem.SetAttribute("EchoToken", crTknNo);
                                xmlelem.SetAttribute("TimeStamp", crTimeSpan);
                                xmlelem.SetAttribute("Version", "1.0");
                                xmlelem.SetAttribute("Status", "Cancelled");
                                xmldoc.AppendChild(xmlelem);
                                XmlElement xmlchild1 = xmldoc.CreateElement("Success");
                                xmlelem.AppendChild(xmlchild1);
                                xmlchild1 = xmldoc.CreateElement("UniqueID");
                                xmlchild1.SetAttribute("Type", "14");
                                xmlchild1.SetAttribute("ID", criHResId);
                                xmlelem.AppendChild(xmlchild1);
                                xmlchild1 = xmldoc.CreateElement("UniqueID");
                                xmlchild1.SetAttribute("Type", "10");
                                xmlchild1.SetAttribute("ID", crCrsNo.ToString());
                                xmlelem.AppendChild(xmlchild1);
                                crResult = xmldoc.InnerXml.ToString();

                            }
                            // Closes the connection for this row before the next row opens its
                            // own.
                            objDb.wsCloseConnection(true, false);
                        }
                        else
                        {
                            crResult = "Reservation Already Cancelled";
                            strpath = "";
                            // crTimeSpan here still holds the value set for the previous row, or
                            // the field's earlier value if this is the first row.
                            xmldoc = objerr.crError(col_OtaResType_modifytype, crResult, crTknNo, crTimeSpan);
                            crResult = xmldoc.InnerXml.ToString();
                            return false;
                        }
                    }

                }
                else
                {
                    // Runs without the status filter and without ResId, so that it can tell why no
                    // active row was found. Only the first returned row is examined.
                    crSql = "SELECT ISNULL(RESERVE_STATUS,0) AS RESERVE_STATUS FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID='" + crCompanyID.Trim() + "' AND O_NM='" + fnEscapeSqlLiteral(criHResId.Trim()) + "' ";

                    objDb.wsOpenConnection(crConString);
                    dt = objDb.wsGetRows(crSql);
                    objDb.wsCloseConnection();
                    if (dt.Rows.Count > 0)
                    {
                        int rsn = 0;
                        rsn = Convert.ToInt16(dt.Rows[0]["RESERVE_STATUS"].ToString().Trim());
                        // Status 5, 8 and 9 map to specific messages. Any other value, including 0
                        // from ISNULL, is reported as not found.
                        if (rsn == 5)
                            crResult = "Reservation already completed";
                        else if (rsn == 8)
                            crResult = "Reservation already noshow";
                        else if (rsn == 9)
                            crResult = "Reservation already cancelled";
                        else
                            crResult = "Reservation Not Found";
                    }
                    else
                    {
                        crResult = "Reservation Not Found";
                    }


                    // This path never sets crTimeSpan, so the error timestamp is whatever the
                    // field already holds.
                    xmldoc = objerr.crError(col_OtaResType_modifytype, crResult, crTknNo, crTimeSpan);
                    crResult = xmldoc.InnerXml.ToString();
                    return false;
                }

                #endregion  PMS_RES_IMPORT
                return true;
            }
            catch (Exception ex1)
            {

                try
                {
                    // SqlTransaction.Connection becomes null once the transaction has been
                    // committed or rolled back, so only a transaction that is still open is rolled
                    // back. Errors while rolling back or closing are ignored.
                    if (objcmd.Transaction != null && objcmd.Transaction.Connection != null)
                        objcmd.Transaction.Rollback();
                    if (objcmd.Connection != null && objcmd.Connection.State != ConnectionState.Closed)
                        objcmd.Connection.Close();
                }
                catch (Exception)
                {
                }

                string exceptionMessage;

                // ex1.ToString() includes the exception type, message, stack and inner exceptions,
                // so a phrase from an inner exception also matches. The first five checks are
                // case-sensitive, and the rest compare upper-cased text. The first match wins.
                if (ex1.ToString().Contains("Block Rooms not available"))
                    exceptionMessage = "Block Rooms not available in Travel Agent Block";
                else if (ex1.ToString().Contains("ROOMS NOT AVAILABLE"))
                    exceptionMessage = "Rooms Not Available";
                else if (ex1.ToString().Contains("ERROR: PAX CAN NOT"))
                    exceptionMessage = "Pax can not be zero";
                else if (ex1.ToString().Contains("Tariff is not available for the selected Rate Type"))
                    exceptionMessage = "Tariff is not available for the selected Rate Type";
                else if (ex1.ToString().Contains("The request was aborted: The operation has timed out"))
                    exceptionMessage = "The operation has timed out";
                else if (ex1.ToString().ToUpper().Contains("PMS PROPERTY CONNECTION FAILED"))
                    exceptionMessage = "PMS PROPERTY CONNECTION FAILED";
                else if (ex1.ToString().ToUpper().Contains("TIMEOUT EXPIRED"))
                    exceptionMessage = "TIMEOUT EXPIRED";
                else if (ex1.ToString().ToUpper().Contains("DEADLOCKED ON LOCK RESOURCES"))
                    exceptionMessage = "DEADLOCKED ON LOCK RESOURCES";
                else if (ex1.ToString().ToUpper().Contains("THE UNDERLYING CONNECTION WAS CLOSED"))
                    exceptionMessage = "THE UNDERLYING CONNECTION WAS CLOSED";
                else
                    exceptionMessage = "Reservation Error";

                crResult = exceptionMessage;
                strpath = "";
                // Guards against a null or empty guest array before reading the first guest's
                // name.
                if (crResGuest != null && crResGuest.Length > 0)
                    strpath = crResGuest[0].gsFirstName.Trim() + " " + crResGuest[0].gsLastName.Trim();
                xmldoc = objerr.crError(col_OtaResType_modifytype, crResult, crTknNo, crTimeSpan);
                crResult = xmldoc.InnerXml.ToString();

                try
                {
                    //ADD FOR CREATING LOG IN DATABASE -- START
                    CommonFunction.ClsDataBaseLog objLog;
                    objLog = new CommonFunction.ClsDataBaseLog();
                    // Logs only ex1.Message, not the mapped text. A logging failure is swallowed,
                    // so the method still returns false with the error XML.
                    objLog.fnCreateLogtoDB(ex1.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                    ////ADD FOR CREATING LOG IN DATABASE -- END
                }
                catch (Exception)
                {
                }
                return false;
            }

        }

        /// <summary>
        /// Doubles every single quote so that the value can sit inside a '...' SQL literal. For
        /// example, ab'c becomes ab''c. Null is returned as null, and nothing else is changed.
        /// </summary>
        private static string fnEscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

	}
}
