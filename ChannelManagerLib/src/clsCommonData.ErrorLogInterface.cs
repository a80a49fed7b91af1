/*
 * Supplies clsCommonData with helpers for normalising date text, logging errors and mails, running
 * single-value and table queries, deleting room positions, building failure-mail HTML and calling
 * an external availability interface. Most helpers work on a caller-owned SqlCommand by
 * overwriting its CommandText. Those that add SqlParameters to that command remove them again in
 * finally blocks, so the caller can reuse the command under the same parameter names.
 * fnCreateLogtoDBNew and fnCallInterfaceCommon instead open their own connection from a connection
 * string. Both interface methods read a GMT timestamp, check the company's COMMON_INTFC_IND flag,
 * read a base URL from FO_LK_ST, call it over HTTP and record the call in INTERFACE_TRN_LOG.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data ;
using System.Net;
using wsInit;
namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        /// <summary>
        /// Reorders nothing: it treats the first part as the day and the second as the month, and
        /// rebuilds them as a zero-padded day/month/year string with "/" separators. For example
        /// "5-3-2024" splits into 5, 3 and 2024 and returns "05/03/2024". The year part is copied
        /// through as it stands, and parts after the third are ignored.
        /// </summary>
        protected string DtFormat(string ConDt)
        {
            string strDt = string.Empty;
            try
            {
                string[] spConDt = null;
                int intMonth, intDay;
                string strYear;
                // With neither "/" nor "-" in the input, spConDt stays null, so the indexing below
                // throws and the swallowed exception makes the method return the empty string.
                if (ConDt.Contains("/"))
                    spConDt = ConDt.Split('/');
                else if (ConDt.Contains("-"))
                    spConDt = ConDt.Split('-');

                // An empty part becomes 0, so "/3/2024" yields day "00". A non-numeric part or
                // fewer than three parts throws here, and the result stays empty.
                intMonth = Convert.ToInt32(spConDt[1].ToString() == "" ? "0" : spConDt[1].ToString());
                intDay = Convert.ToInt32(spConDt[0].ToString() == "" ? "0" : spConDt[0].ToString());
                strYear = spConDt[2].ToString();
                strDt = (intDay < 10 ? "0" + intDay : intDay.ToString()) + "/" + (intMonth < 10 ? "0" + intMonth : intMonth.ToString()) + "/" + strYear;
            }
            catch (Exception)
            {
            }
            return strDt;
        }

        /// <summary>
        /// Writes one ERR_LOG row through the caller's command, so it runs on whatever connection
        /// and transaction that command already carries. Every exception, including one from the
        /// insert itself, is swallowed, so logging never interrupts the caller. The command's
        /// CommandText is left set to the insert afterwards.
        /// </summary>
        public void fnCreateLogtoDB(string ErrorMsg,string CompId,string UserId,string ModuleId,string ProgramId,string GMTCurDtTm,SqlCommand sCmd)
        {
            try
            {
                
                // Concatenated literally into the VALUES list as ALERT_IND. fnCreateLogtoDBNew
                // writes 3 in the same column.
                int AlertIn=301;              
            
                // Messages of 1000 characters or more are cut to their first 999, so a
                // 1200-character message is stored as 999 characters. Shorter ones pass unchanged.
                if(ErrorMsg.Length>=1000) 
                ErrorMsg = ErrorMsg.Substring(0,999);
                
                string QryString;
                QryString = "INSERT INTO ERR_LOG(COMPANY_ID,TRN_DT,TRN_BY,ERR_DESC,MOD_ID,PROG_ID,ALERT_IND)" +
                                " VALUES(@ErrLogCompId,@ErrLogTrnDt,@ErrLogTrnBy,@ErrLogDesc,@ErrLogModId,@ErrLogProgId," + AlertIn + ")";
                SqlParameter[] logParams = {
                    new SqlParameter("@ErrLogCompId", CompId ?? ""),
                    new SqlParameter("@ErrLogTrnDt", GMTCurDtTm.Trim()),
                    new SqlParameter("@ErrLogTrnBy", UserId ?? ""),
                    new SqlParameter("@ErrLogDesc", ErrorMsg),
                    new SqlParameter("@ErrLogModId", ModuleId ?? ""),
                    new SqlParameter("@ErrLogProgId", ProgramId ?? "") };
                sCmd.CommandText = QryString;
                // These names carry an ErrLog prefix so they cannot collide with parameters the
                // caller already put on the shared command.
                sCmd.Parameters.AddRange(logParams);
                try
                {
                    sCmd.ExecuteNonQuery();
                }
                finally
                {
                    // Removing exactly these parameters in finally, even when the insert fails,
                    // leaves the caller's command with only its own parameters for the next
                    // statement.
                    foreach (SqlParameter prm in logParams) sCmd.Parameters.Remove(prm);
                }
              
            }
            catch (Exception )
            {
            }            
        }


        /// <summary>
        /// Same ERR_LOG insert as fnCreateLogtoDB, but on a fresh connection opened from ConStr.
        /// The row is therefore written outside any transaction the caller holds. Failures to
        /// connect or insert are swallowed silently.
        /// </summary>
        public void fnCreateLogtoDBNew(string ErrorMsg, string CompId, string UserId, string ModuleId, string ProgramId, string GMTCurDtTm, string ConStr)
        {
            try
            {
                // The using blocks dispose both the command and the connection even when Open or
                // the insert throws.
                using (var Con = new SqlConnection())
                {
                    Con.ConnectionString = ConStr;
                    using (var sCmd = new SqlCommand())
                    {
                        Con.Open();
                        sCmd.Connection = Con;
                        sCmd.CommandText = "";

                        int AlertIn = 3;

                        if (ErrorMsg.Length >= 1000)
                            ErrorMsg = ErrorMsg.Substring(0, 999);

                        string QryString;
                        QryString = "INSERT INTO ERR_LOG(COMPANY_ID,TRN_DT,TRN_BY,ERR_DESC,MOD_ID,PROG_ID,ALERT_IND)" +
                                        " VALUES(@ErrLogCompId,@ErrLogTrnDt,@ErrLogTrnBy,@ErrLogDesc,@ErrLogModId,@ErrLogProgId," + AlertIn + ")";
                        sCmd.Parameters.AddWithValue("@ErrLogCompId", CompId ?? "");
                        sCmd.Parameters.AddWithValue("@ErrLogTrnDt", GMTCurDtTm.Trim());
                        sCmd.Parameters.AddWithValue("@ErrLogTrnBy", UserId ?? "");
                        sCmd.Parameters.AddWithValue("@ErrLogDesc", ErrorMsg);
                        sCmd.Parameters.AddWithValue("@ErrLogModId", ModuleId ?? "");
                        sCmd.Parameters.AddWithValue("@ErrLogProgId", ProgramId ?? "");
                        sCmd.CommandText = QryString;
                        sCmd.ExecuteNonQuery();
                        Con.Close();
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets sQry on the caller's command and loads the first result set into a new DataTable.
        /// Exceptions propagate to the caller.
        /// </summary>
        internal DataTable fnGetDataTable(SqlCommand sCmd, string sQry)
        {
            DataTable dt = new DataTable();
            sCmd.CommandText = sQry;
            SqlDataReader rsTemp = sCmd.ExecuteReader();
            dt.Load(rsTemp);
            return dt;
        }

        /// <summary>
        /// Convert.ToString turns a missing row (null) or a NULL column (DBNull) into "", so
        /// callers get an empty string rather than null.
        /// </summary>
        internal string fnGetStringValue(SqlCommand sCmd, string  sQry)        
        {
            string strTemp = "";
            sCmd.CommandText = sQry;                
            strTemp =  Convert.ToString(sCmd.ExecuteScalar());
            return strTemp;
        }

        /// <summary>
        /// A missing row or NULL yields "", which Convert.ToInt32 rejects with a FormatException.
        /// Non-integer text also throws. All exceptions propagate.
        /// </summary>
        internal Int32 fnGetIntegerValue(SqlCommand sCmd, string  sQry)        
        {
            sCmd.CommandText = sQry;    
            string strTemp = Convert.ToString(sCmd.ExecuteScalar());
          return Convert.ToInt32 (strTemp);
        }

        /// <summary>
        /// Copies the 14 known mail-log keys from ht into a new Hashtable and inserts it through
        /// the query text built by wsInit.cDbUntility.wInsertQry. It returns "SUCCESS" only when
        /// the insert runs.
        /// </summary>
        private string fnMailLog(System.Collections.Hashtable ht, SqlCommand sCmd)
        {
            string strFunctionResult = "";
            string QryString = "";            
            // A key absent from ht, or holding null, becomes ""; present values are trimmed. Keys
            // in ht other than these 14 are not carried over.
            string COMPANY_ID = ht["COMPANY_ID"] != null ? ht["COMPANY_ID"].ToString().Trim() : "";
            string LOG_TY = ht["LOG_TY"] != null ? ht["LOG_TY"].ToString().Trim() : "";
            string RESR_IND = ht["RESR_IND"] != null ? ht["RESR_IND"].ToString().Trim() : "";
            string TRN_NO = ht["TRN_NO"] != null ? ht["TRN_NO"].ToString().Trim() : "";
            string TRN_DT = ht["TRN_DT"] != null ? ht["TRN_DT"].ToString().Trim() : "";
            string TRN_TY = ht["TRN_TY"] != null ? ht["TRN_TY"].ToString().Trim() : "";
            string E_TY = ht["E_TY"] != null ? ht["E_TY"].ToString().Trim() : "";
            string E_TO = ht["E_TO"] != null ? ht["E_TO"].ToString().Trim() : "";
            string E_MSG = ht["E_MSG"] != null ? ht["E_MSG"].ToString().Trim() : "";
            string TRN_BY = ht["TRN_BY"] != null ? ht["TRN_BY"].ToString().Trim() : "";
            string TRN_DISP_NO = ht["TRN_DISP_NO"] != null ? ht["TRN_DISP_NO"].ToString().Trim() : "";
            string E_SUB = ht["E_SUB"] != null ? ht["E_SUB"].ToString().Trim() : "";
            string MAIL_STATUS = ht["MAIL_STATUS"] != null ? ht["MAIL_STATUS"].ToString().Trim() : "";
            string MAIL_STATUS_MSG = ht["MAIL_STATUS_MSG"] != null ? ht["MAIL_STATUS_MSG"].ToString().Trim() : "";
            try
            {
                System.Collections.Hashtable objHashTable = new System.Collections.Hashtable();
                objHashTable.Add("COMPANY_ID", COMPANY_ID);
                objHashTable.Add("LOG_TY", LOG_TY);
                objHashTable.Add("RESR_IND", RESR_IND);
                objHashTable.Add("TRN_NO", TRN_NO);
                objHashTable.Add("TRN_DT", TRN_DT);
                objHashTable.Add("TRN_TY", TRN_TY);
                objHashTable.Add("E_TY", E_TY);
                objHashTable.Add("E_TO", E_TO);
                objHashTable.Add("E_MSG", E_MSG);                
                objHashTable.Add("TRN_BY", TRN_BY);
                objHashTable.Add("E_SUB", E_SUB);
                objHashTable.Add("TRN_DISP_NO", TRN_DISP_NO);
                objHashTable.Add("MAIL_STATUS", MAIL_STATUS);
                objHashTable.Add("MAIL_STATUS_MSG", MAIL_STATUS_MSG);
               
                // The generated text replaces the caller command's CommandText, and any parameters
                // already on that command stay attached.
                QryString = wsInit.cDbUntility.wInsertQry("AAFO0M7123", objHashTable);
                sCmd.CommandText = QryString;
                sCmd.ExecuteNonQuery();
                strFunctionResult = "SUCCESS";
            }
            catch (Exception ex)
            {
                // Wraps the failure in a new Exception whose message is the full ex.ToString(), so
                // the original type and stack text travel in the message.
                throw new Exception(ex.ToString());
            }
            return strFunctionResult;
         }

        /// <summary>
        /// Opens its own connection and finds the reservations to push. With crResMode "C" it
        /// matches FO_RESERVE.O_NM to PMSRNO, otherwise R_NO. For each matched row it calls the
        /// interface URL and writes an INTERFACE_TRN_LOG row. Nothing is called when the company
        /// flag is not 1 or no URL is configured.
        /// </summary>
        internal void fnCallInterfaceCommon(string crCompanyID, string crConString, string crResMode, string PMSRNO, string crGDSCde, string PropertyId)
        {
            // URL CONSTRUCTION FOR THE COMMON PMS INTERFACE

            string strTemp = ""; string strUrl="";string strPara="0";
            string strMode="";string strPMSRNO="0";string strReserveNo="0";string strWebSite="0";string dayFrom="0";string dayTo="0";
                            
            CommonFunction.GreenwichMeanTime objGetDt=new CommonFunction.GreenwichMeanTime();
            string strServerDt = objGetDt.fnGetGMTTime(crCompanyID, crConString, "1");
            string strGMT = objGetDt.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.wGMT0, strServerDt, ref strTemp);

            using( var Con = new SqlConnection(crConString) )
            {
                using(var cmdLocal = new SqlCommand())
                {
                    Con.Open();
                    cmdLocal.Connection = Con;
                    // strGMT is spliced into the SELECT as an SQL expression, and its scalar
                    // result becomes the C_DT value for every log row this call writes.
                    string strQry = "SELECT " +  strGMT + " ";
                    cmdLocal.CommandText = strQry;
                    string rsGMT=Convert.ToString(cmdLocal.ExecuteScalar());      

                    // Parameters are added once after the GMT query. The per-row values are then
                    // changed through the kept SqlParameter references, not re-added, so the names
                    // never duplicate inside the loop.
                    cmdLocal.Parameters.AddWithValue("@CompanyId", crCompanyID ?? "");
                    cmdLocal.Parameters.AddWithValue("@PmsRNo", PMSRNO ?? "");
                    cmdLocal.Parameters.AddWithValue("@GDSCode", crGDSCde ?? "");
                    SqlParameter prmReserveNo = cmdLocal.Parameters.AddWithValue("@ReserveNo", "");
                    SqlParameter prmRNo = cmdLocal.Parameters.AddWithValue("@RNo", "");
                    SqlParameter prmMode = cmdLocal.Parameters.AddWithValue("@Mode", "");
                    cmdLocal.Parameters.AddWithValue("@CDt", rsGMT ?? "");

                    // CHECK COMMON PMS INTERFACE IND IN MST_COMPANY 
                    cmdLocal.CommandText = "SELECT ISNULL(COMMON_INTFC_IND,0) AS COMMON_INTFC_IND FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID=@CompanyId";
                    // When the company has no MST_COMPANY row, ExecuteScalar returns null,
                    // Convert.ToInt16 gives 0 and nothing further runs.
                    int cmpInd = Convert.ToInt16(cmdLocal.ExecuteScalar());
                    if (cmpInd == 1)
                    {
                        cmdLocal.CommandText = "SELECT ISNULL(ID_DET,'') as ID_DET FROM FO_LK_ST (NOLOCK) WHERE COMPANY_ID=@CompanyId" +
                            " AND TY_ID='INT' AND SRNO=1";
                        // Only the FO_LK_ST row with TY_ID 'INT' and SRNO 1 supplies the base URL.
                        // A missing row or empty ID_DET gives "" and skips the interface.
                        strUrl = Convert.ToString(cmdLocal.ExecuteScalar());
                        if (strUrl != "")
                        {                                   
                               // COMMON AVAILABILITY SERVICE PROCESSING FOR UPDATION

                            if (crResMode != "C")
                                cmdLocal.CommandText = "SELECT R_NO,RESERVE_NO,RESERVE_STATUS FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyId" +
                                  " AND R_NO=@PmsRNo ORDER BY UPDATE_DT ASC";
                            else
                                cmdLocal.CommandText = "SELECT R_NO,RESERVE_NO,RESERVE_STATUS FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompanyId" +
                                   " AND O_NM=@PmsRNo ORDER BY UPDATE_DT ASC";

                            // Rows are processed in UPDATE_DT order, oldest first, so each
                            // reservation's calls follow the order of its updates.
                            var dtAvail = new DataTable();
                            SqlDataReader rsAvailTemp = cmdLocal.ExecuteReader();
                            dtAvail.Load(rsAvailTemp);
                            if (dtAvail.Rows.Count > 0)
                            {
                                for (int intAvailCtr = 0; intAvailCtr < dtAvail.Rows.Count; intAvailCtr++)
                                {
                                    dayFrom="0";dayTo="0";strMode = "";
                                    PMSRNO = dtAvail.Rows[intAvailCtr]["R_NO"].ToString().Trim();
                                    strReserveNo = dtAvail.Rows[intAvailCtr]["RESERVE_NO"].ToString().Trim();
                                    // These two values feed the FO_RESERVE1 count below and the
                                    // log insert after the HTTP call.
                                    prmReserveNo.Value = strReserveNo;
                                    prmRNo.Value = PMSRNO;
                                    // RESERVE_STATUS 9 gives mode GRC. Status 1 gives GRS or GRA
                                    // depending on blocks. Any other status leaves strMode "", and
                                    // the URL then carries an empty mode segment.
                                    if (dtAvail.Rows[intAvailCtr]["RESERVE_STATUS"].ToString().Trim() == "9")
                                        strMode = "GRC";
                                    else if (dtAvail.Rows[intAvailCtr]["RESERVE_STATUS"].ToString().Trim() == "1")
                                    {
                                        // CHECK BLOCK EXIST IN FO_RESERVE1
                                        cmdLocal.CommandText = "SELECT COUNT(*) FROM FO_RESERVE1 (NOLOCK) WHERE COMPANY_ID=@CompanyId" +
                                            " AND RESERVE_NO=@ReserveNo";
                                        // A reservation with no FO_RESERVE1 rows is sent as GRS;
                                        // one or more rows make it GRA.
                                        int blkCnt = Convert.ToInt16(cmdLocal.ExecuteScalar());
                                        if (blkCnt == 0)
                                            strMode = "GRS";
                                        else
                                            strMode = "GRA";
                                    }

                                    // CALL THE COMMON PMS AVAILABILITY INTERFACE SERVICE 

                                    string strCallUrl = strUrl + "/" + crCompanyID + "/" + PropertyId + "/" + strMode +
                                        "/" + PMSRNO + "/" + strReserveNo + "/" + strWebSite + "/" + strPara + "/" + dayFrom + "/6002";
                                    
                                    // With base URL B, company C1, property P1, mode GRA, R_NO 55
                                    // and RESERVE_NO 1001, the call goes to
                                    // B/C1/P1/GRA/55/1001/0/0/0/6002. The website, para and
                                    // dayFrom segments stay "0" here.
                                    var client = new WebClientEx();
                                    client.Timeout = 900000;
                                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                                    client.Encoding = Encoding.UTF8;
                                    // The response body is not inspected. A failed request throws,
                                    // which ends the loop without writing a log row for that
                                    // reservation.
                                    string gsSentData=client.DownloadString(strCallUrl);
                                    // The log row stores the mode actually sent and puts the GDS
                                    // code in C_BY.
                                    prmMode.Value = strMode;
                                    strQry = "INSERT INTO INTERFACE_TRN_LOG (COMPANY_ID,MODE,R_NO,RESERVE_NO,C_BY,C_DT) VALUES(@CompanyId,"
                                        + "@Mode,@RNo,@ReserveNo,@GDSCode,@CDt)";
                                    cmdLocal.CommandText = strQry;
                                    int rtn1 = cmdLocal.ExecuteNonQuery();
                                     
                                }
                            }
                        }                        
                    }
                    Con.Close();
                }
            }

            
        }

        /// <summary>
        /// Pushes a single reservation through the caller's command instead of a new connection.
        /// Here PMSRNO is a RESERVE_NO, and the mode comes from crResMode rather than from the
        /// reservation status.
        /// </summary>
        internal void fnCallInterfaceCommonNew(string crCompanyID, string crConString, string crResMode, string PMSRNO, string crGDSCde, string PropertyId, SqlCommand sCmdNew)
        {
            // URL CONSTRUCTION FOR THE COMMON PMS INTERFACE

            string strTemp = ""; string strUrl = ""; string strPara = "0";

            // strPMSRNO keeps the incoming reservation number as both the @IntfcReserveNo value
            // and the sixth URL segment.
            string strMode = ""; string strPMSRNO = PMSRNO; string strReserveNo = "0"; string strWebSite = "0"; string dayFrom = "0"; string dayTo = "0";
                        
            CommonFunction.GreenwichMeanTime objGetDt = new CommonFunction.GreenwichMeanTime();
            string strServerDt = objGetDt.fnGetGMTTime(crCompanyID, crConString, "1");
            string strGMT = objGetDt.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.wGMT0, strServerDt, ref strTemp);

            string strQry = "SELECT " + strGMT + " ";
            sCmdNew.CommandText = strQry;
            string rsGMT = Convert.ToString(sCmdNew.ExecuteScalar());

            // N maps to GRS, A or E to GRA, and C to GRC; any other value leaves the mode empty.
            if (crResMode == "N") strMode = "GRS"; else if (crResMode == "A" || crResMode == "E")
                strMode = "GRA"; else if (crResMode == "C") strMode = "GRC";

            // Kept as a separate reference because its value, the R_NO, is only known after the
            // FO_RESERVE lookup.
            SqlParameter intfcRNoParam = new SqlParameter("@IntfcRNo", "");
            SqlParameter[] intfcParams = {
                new SqlParameter("@IntfcCompanyId", crCompanyID ?? ""),
                new SqlParameter("@IntfcReserveNo", strPMSRNO ?? ""),
                new SqlParameter("@IntfcGDSCode", crGDSCde ?? ""),
                new SqlParameter("@IntfcMode", strMode ?? ""),
                new SqlParameter("@IntfcCDt", rsGMT ?? ""),
                intfcRNoParam };
            // The GMT SELECT runs before these parameters are attached, and every later statement
            // uses the Intfc-prefixed names.
            sCmdNew.Parameters.AddRange(intfcParams);
            try
            {
                // CHECK COMMON PMS INTERFACE IND IN MST_COMPANY 
                sCmdNew.CommandText = "SELECT ISNULL(COMMON_INTFC_IND,0) AS COMMON_INTFC_IND FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID=@IntfcCompanyId";
                int cmpInd = Convert.ToInt16(sCmdNew.ExecuteScalar());
                if (cmpInd == 1)
                {
                    sCmdNew.CommandText = "SELECT ISNULL(ID_DET,'') as ID_DET FROM FO_LK_ST (NOLOCK) WHERE COMPANY_ID=@IntfcCompanyId AND TY_ID='INT' AND SRNO=1";
                    strUrl = Convert.ToString(sCmdNew.ExecuteScalar());
                    if (strUrl != "")
                    {
                            // When no FO_RESERVE row matches, PMSRNoExt is "" and the fifth URL
                            // segment comes out empty.
                            sCmdNew.CommandText = "SELECT R_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@IntfcCompanyId AND RESERVE_NO=@IntfcReserveNo ";
                            string PMSRNoExt = Convert.ToString(sCmdNew.ExecuteScalar());
                            // For reservation 1001 with R_NO 55, mode GRA, company C1 and property
                            // P1, this gives base/C1/P1/GRA/55/1001/0/0/0/6002.
                            strUrl = strUrl + "/" + crCompanyID + "/" + PropertyId + "/" + strMode + "/" + PMSRNoExt + "/" + strPMSRNO + "/" + strWebSite + "/" + strPara + "/" + dayFrom + "/6002";

                            var client = new WebClientEx();
                            client.Timeout = 900000;
                            client.Headers[HttpRequestHeader.ContentType] = "application/json";
                            client.Encoding = Encoding.UTF8;
                            string gsSentData = client.DownloadString(strUrl);

                            // The log row records the looked-up R_NO alongside the reservation
                            // number that was sent.
                            intfcRNoParam.Value = PMSRNoExt;
                            sCmdNew.CommandText = "INSERT INTO INTERFACE_TRN_LOG (COMPANY_ID,MODE,R_NO,RESERVE_NO,C_BY,C_DT) VALUES(@IntfcCompanyId,"
                                + "@IntfcMode,@IntfcRNo,@IntfcReserveNo,@IntfcGDSCode,@IntfcCDt)";                        
                            int rtn1 = sCmdNew.ExecuteNonQuery();
                                                    
                    }
                }
            }
            finally
            {
                // Runs even if the HTTP call or an insert throws, so the caller's command loses
                // only these six parameters. Its CommandText is still left on the last statement.
                foreach (SqlParameter prm in intfcParams) sCmdNew.Parameters.Remove(prm);
            }

        }
        /// <summary>
        /// Deletes FO_ROOM_POS rows for one block or reservation on the caller's transaction
        /// command and returns true when the delete runs. Any failure, including null arguments, is
        /// rethrown as a new Exception.
        /// </summary>
        internal bool fnRoomPosDeleteForTrvAgent(string cCompanyID, string cStatus, string cRoomReserveNo,
       string cTrnInd, string cMode, SqlCommand cmdTran)
        {
            string strSql = String.Empty;

            try
            {
                // The status and block number are upper-cased both in SQL and in the parameter
                // values, so "r" and "R" match the same rows whatever the column collation.
                strSql = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID = @PosCompanyId AND Upper(STATUS_IND) = @PosStatus AND Upper(REG_BLOCK_NO) = @PosRegBlockNo";
                SqlParameter[] posParams = {
                    new SqlParameter("@PosCompanyId", cCompanyID.Trim()),
                    new SqlParameter("@PosStatus", cStatus.ToUpper().Trim()),
                    new SqlParameter("@PosRegBlockNo", cRoomReserveNo.ToUpper().Trim()) };

                // A non-blank cTrnInd must parse as an integer or Convert.ToInt32 throws. Only the
                // parsed number is appended, so " 2 " adds "And Trn_Ind = 2", while a blank value
                // adds Trn_Ind = 1.
                if (cTrnInd.Trim() != "") strSql = strSql + " And Trn_Ind = " + Convert.ToInt32(cTrnInd);
                else strSql = strSql + " And Trn_Ind = 1";

                cmdTran.CommandText = strSql; cmdTran.Parameters.AddRange(posParams);
                try
                {
                    cmdTran.ExecuteNonQuery();
                }
                finally
                {
                    foreach (SqlParameter prm in posParams) cmdTran.Parameters.Remove(prm);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The new exception's message is the original message followed directly by its
                // stack trace text.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the HTML body of a booking-failure mail: a message and reason block, then a
        /// two-column table of reservation details.
        /// </summary>
        internal string fnBuildFailureMail(string failedRsn, string AdditionalInfo, string GuestName, string RefNo, string RoomType, string CheckinDate, string HotelNm, 
            string RateType, string CheckOutDate, string GDSName, string OTACompanyName, string Message)
        {
            StringBuilder sbMailMsg = new StringBuilder();
            try
            {	
                sbMailMsg.Append("<table style='width:750px;font-size:13px;'><tr><td colspan='5' style='padding-bottom:20px'><table style='width:100%;font-size:13px;text-align:left;'><tr><td style='font-weight:bold'>Message: </td><td>");
                // Every caller-supplied value is HTML-encoded before it is appended, so markup
                // characters in names or messages show as text.
                sbMailMsg.Append(WebUtility.HtmlEncode(Message));
                sbMailMsg.Append("</td></tr><tr><td style='font-weight:bold'>Failure reason: </td><td>");
                sbMailMsg.Append(WebUtility.HtmlEncode(failedRsn));
                sbMailMsg.Append(".</td></tr>");
                // Only an AdditionalInfo of exactly "" adds the fixed retry note row; null or any
                // other text leaves the row out.
                if (AdditionalInfo == "") sbMailMsg.Append("<tr><td style='font-weight:bold'>Additional Info: </td><td>The sytem will try to create the booking in PMS when the issue is resolved</td></tr>");
                sbMailMsg.Append("</table></td></tr><tr><td colspan='5' style='font-weight:bold;padding-bottom:20px;text-align:center;'><u>Reservation Details</u></td></tr><tr><td style='font-weight:bold;width:15%'>Guest Name:</td><td style='width:35%'>");
                sbMailMsg.Append(WebUtility.HtmlEncode(GuestName));
                sbMailMsg.Append("</td><td style='width:50px;'></td><td></td><td></td></tr>");
                sbMailMsg.Append("<tr><td style='font-weight:bold;width:15%'>Ref No.:</td><td style='width:35%'>");
                sbMailMsg.Append(WebUtility.HtmlEncode(RefNo));
                sbMailMsg.Append("</td><td style='width:50px;'></td><td style='font-weight:bold;padding-left:10px;width:20%'>OTA/Channel Name.:</td><td style='width:30%'>");
                sbMailMsg.Append(WebUtility.HtmlEncode(OTACompanyName));
                sbMailMsg.Append(" </td></tr><tr><td style='font-weight:bold;width:15%'>Room Type:</td><td style='width:35%'>");
                sbMailMsg.Append(WebUtility.HtmlEncode(RoomType));
                sbMailMsg.Append("</td><td style='width:50px;'></td><td style='font-weight:bold;padding-left:10px;width:20%'>Rate Type: </td><td style='width:30%'>");
                sbMailMsg.Append(WebUtility.HtmlEncode(RateType));
                sbMailMsg.Append("</td></tr><tr><td style='font-weight:bold;width:15%'>Check-in: </td><td style='width:35%'>");
                sbMailMsg.Append(WebUtility.HtmlEncode(CheckinDate));
                sbMailMsg.Append("</td><td style='width:50px;'></td><td style='font-weight:bold;padding-left:10px;width:20%'>Check-Out:</td><td style='width:30%'>");
                sbMailMsg.Append(WebUtility.HtmlEncode(CheckOutDate));
                sbMailMsg.Append("</td></tr><tr><td style='font-weight:bold;width:15%'>Hotel Name:</td><td style='width:35%'>");
                sbMailMsg.Append(WebUtility.HtmlEncode(HotelNm));
                sbMailMsg.Append("</td><td style='width:50px;'></td><td style='font-weight:bold;padding-left:10px;width:20%'>Booking Received On:</td><td style='width:30%'>");
                // Uses the server's local clock in dd/MM/yyyy with a 12-hour hh hour.
                sbMailMsg.Append(System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
                sbMailMsg.Append("</td></tr><tr><td colspan='5' style='padding-top:40px'>Note: This is a system generated email </td></tr> </table>");  
            }
            catch (Exception)
            {
            }
            // An exception during building is swallowed, and whatever HTML was appended up to that
            // point is returned.
            return sbMailMsg.ToString();
        }
        
    }
}
