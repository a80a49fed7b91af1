/*
 * Writes channel request logs and response data to SQL Server tables. Each statement is built as
 * text, and EscapeSql doubles the single quotes in most of the values spliced into it. Most
 * operations come in two forms. The plain form opens the shared objDb on crConString and closes it
 * afterwards. The Tran or Trans form runs every statement on a SqlCommand the caller supplies, so
 * it joins whatever connection and transaction that command carries. CreateGDSLog returns the S_NO
 * of the row it inserts, and UpdateGDSLog and UpdateGDSData find that row again through the S_NO
 * plus the same company, code, hotel, log date and web reference. Every method uses the crSql
 * field as scratch space, so an instance only ever holds the text of the latest statement.
 */
using CommonFunction;
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Net.Http;
using System.IO.Compression;

namespace ChannelManagerLib
{
    public class clsGDSInter
    {
        /// <summary>
        /// Scratch text for the statement being built. Each method overwrites it, and UpdateGDSData
        /// relies on it still holding the UPDATE plus SELECT batch when it sends that batch a
        /// second time.
        /// </summary>
        string crSql = string.Empty;

        string mConnectionString;
        /// <summary>
        /// Must be set before calling any method that opens objDb or its own SqlConnection. The
        /// Tran methods ignore it and work only through the caller's command.
        /// </summary>
        public string crConString
        {
            get
            {
                return mConnectionString;
            }
            set
            {
                mConnectionString = value;
            }
        }

        /// <summary>
        /// Creates a clsSyncInventorySNX with this instance's connection string, so the delete runs
        /// against the same database.
        /// </summary>
        public void delInvRec( string crCompId,string crGDSCode,string crLocId)
        {         
            new clsSyncInventorySNX()
            { crConString = crConString }.delInvRec(crCompId, crGDSCode, crLocId);   
        }

        #region "Call Other Protocol"

        /// <summary>
        /// Inserts one CR_GDS_LOG row for a request. For channel code "HB", the three timestamps
        /// come from server expressions, RM_TYP_ID and RATE_TYP_ID are fixed to '1', A_ID repeats
        /// the channel code, A_IND is 2 and webRef goes to WEBREF_2. Every other code stamps RQ_DT
        /// and RS_DT with the time fetched first, leaves A_ID empty and A_IND null, and stores
        /// webRef in WEBREF_1 next to strComments. Every exception is swallowed, including the one
        /// Substring throws for a token shorter than 10 characters, so the caller cannot tell
        /// whether the row was written.
        /// </summary>
        public void CreateGDSLogREST(string strCompID, string strChannelCode, string strHotelCode, string strRequesTType, string strReqDesc, string strTknNo, string strguestName1, string strguestName2, string arrDT, string deptDT, string webRef, string webRefOLD ,string strComments)
        {
            try
            {
                // Server time as text: style 101 plus style 108 gives mm/dd/yyyy hh:mi:ss. The log
                // therefore carries database time, not the application host's time.
                crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
                objDb.wsOpenConnection(crConString);
                string strRequestDT = objDb.wsGetVal(crSql);
                // Names are cut to 30 characters before their quotes are doubled, so a
                // 30-character name with one apostrophe ends up 31 characters long. These names
                // are spliced in directly below, without EscapeSql.
                if (strguestName1 != null) { if (strguestName1.Length > 30) strguestName1 = strguestName1.Substring(0, 30) ; }
                if (strguestName2 != null) { if (strguestName2.Length > 30) strguestName2 = strguestName2.Substring(0, 30); }
                if (strguestName1 != null) { if (strguestName1.Contains("'")) strguestName1 = strguestName1.Replace("'", "''"); }
                if (strguestName2 != null) { if (strguestName2.Contains("'")) strguestName2 = strguestName2.Replace("'", "''"); }

                // The comparison is exact and case-sensitive, so "hb" takes the general branch.
                if (strChannelCode =="HB")
                {
                    crSql = "INSERT INTO CR_GDS_LOG(COMPANY_ID,LOG_DT,G_CODE,LOC_ID,RQ_TY,RQ_DT,RS_DT,C_DT,DES_1,DES_2,B_ID,A_ID,A_IND,G_NM1,G_NM2,RM_TYP_ID,RATE_TYP_ID,AR_DT,D_DT,WEBREF_2)" +
                        " VALUES ('" + EscapeSql(strCompID.Trim()) + "','" + EscapeSql(strTknNo) + "','" + EscapeSql(strChannelCode) + "','" + EscapeSql(strHotelCode) + "','" + EscapeSql(strRequesTType.Trim()) + "',CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),'" + EscapeSql(strReqDesc.Trim()) + "','','" + EscapeSql(strTknNo.Substring(0, 10)) +"','" + EscapeSql(strChannelCode.Trim()) + "',2," + "'" + strguestName1 + "','" + strguestName2 + "','1','1','" + EscapeSql(arrDT) + "','" + EscapeSql(deptDT) + "','" + EscapeSql(webRef) + "')";

                }
                else
                {
                    crSql = "INSERT INTO CR_GDS_LOG(COMPANY_ID,LOG_DT,G_CODE,LOC_ID,RQ_TY,RQ_DT,RS_DT,C_DT,DES_1,DES_2,B_ID,A_ID,A_IND,G_NM1,G_NM2,AR_DT,D_DT,WEBREF_1,COMMENTS) VALUES ('" + EscapeSql(strCompID.Trim()) + "','" + EscapeSql(strTknNo) + "','" + EscapeSql(strChannelCode) + "','" + EscapeSql(strHotelCode) + "','" + EscapeSql(strRequesTType.Trim()) + "','" + strRequestDT + "','" + strRequestDT + "',getdate(), '" + EscapeSql(strReqDesc.Trim()) + "','','" + EscapeSql(strTknNo.Substring(0, 10)) + "','',null," + "'" + strguestName1 + "','" + strguestName2 + "','" + EscapeSql(arrDT) + "','" + EscapeSql(deptDT) + "','" + EscapeSql(webRef) + "','" + EscapeSql(strComments) + "')";
                }
     
                objDb.wsOpenConnection(crConString);
                objDb.wsInsert(crSql);
                objDb.wsCloseConnection();
            }
            catch (Exception)
            {

            }

         
        }

        /// <summary>
        /// Builds the same two row layouts as CreateGDSLogREST, but both the time query and the
        /// insert run on the caller's sCmd, whose CommandText is left holding the insert. Any
        /// failure is rethrown as a new Exception whose message ends with this method's name. The
        /// original exception is not attached as InnerException.
        /// </summary>
        public void CreateGDSLogRESTTran(string strCompID, string strChannelCode, string strHotelCode, string strRequesTType, string strReqDesc, string strTknNo, string strguestName1, string strguestName2, string arrDT, string deptDT, string webRef, string webRefOLD, SqlCommand sCmd, string strComments)
        {
            try
            {
                crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
                string strRequestDT = "";
                sCmd.CommandText = crSql;
                // Convert.ToString turns a null scalar into an empty string instead of throwing.
                strRequestDT = Convert.ToString(sCmd.ExecuteScalar());
                if (strguestName1 != null) { if (strguestName1.Length > 30) strguestName1 = strguestName1.Substring(0, 30); }
                if (strguestName2 != null) { if (strguestName2.Length > 30) strguestName2 = strguestName2.Substring(0, 30); }
                if (strguestName1 != null) { if (strguestName1.Contains("'")) strguestName1 = strguestName1.Replace("'", "''"); }
                if (strguestName2 != null) { if (strguestName2.Contains("'")) strguestName2 = strguestName2.Replace("'", "''"); }

                if (strChannelCode == "HB")
                {
                    crSql = "INSERT INTO CR_GDS_LOG(COMPANY_ID,LOG_DT,G_CODE,LOC_ID,RQ_TY,RQ_DT,RS_DT,C_DT,DES_1,DES_2,B_ID,A_ID,A_IND,G_NM1,G_NM2,RM_TYP_ID,RATE_TYP_ID,AR_DT,D_DT,WEBREF_2)" +
                        " VALUES ('" + EscapeSql(strCompID.Trim()) + "','" + EscapeSql(strTknNo) + "','" + EscapeSql(strChannelCode) + "','" + EscapeSql(strHotelCode) + "','" + EscapeSql(strRequesTType.Trim()) + "',CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),'" + EscapeSql(strReqDesc.Trim()) + "','','" + EscapeSql(strTknNo.Substring(0, 10)) + "','" + EscapeSql(strChannelCode.Trim()) + "',2," + "'" + strguestName1 + "','" + strguestName2 + "','1','1','" + EscapeSql(arrDT) + "','" + EscapeSql(deptDT) + "','" + EscapeSql(webRef) + "')";

                }
                else
                {
                    crSql = "INSERT INTO CR_GDS_LOG(COMPANY_ID,LOG_DT,G_CODE,LOC_ID,RQ_TY,RQ_DT,RS_DT,C_DT,DES_1,DES_2,B_ID,A_ID,A_IND,G_NM1,G_NM2,AR_DT,D_DT,WEBREF_1,COMMENTS) VALUES ('" + EscapeSql(strCompID.Trim()) + "','" + EscapeSql(strTknNo) + "','" + EscapeSql(strChannelCode) + "','" + EscapeSql(strHotelCode) + "','" + EscapeSql(strRequesTType.Trim()) + "','" + strRequestDT + "','" + strRequestDT + "',getdate(), '" + EscapeSql(strReqDesc.Trim()) + "','','" + EscapeSql(strTknNo.Substring(0, 10)) + "','',null," + "'" + strguestName1 + "','" + strguestName2 + "','" + EscapeSql(arrDT) + "','" + EscapeSql(deptDT) + "','" + EscapeSql(webRef) + "','" + EscapeSql(strComments)+"')";

                }
                
                sCmd.CommandText = crSql;
                // The INSERT goes through ExecuteScalar, and its result, null for a statement that
                // returns no rows, is discarded.
                sCmd.ExecuteScalar();
            
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message+", ChannelManagerLib.clsGDSInter.CreateGDSLogRESTTran");
            }


        }
        #endregion

        #region "GDS Log"

        //Method to Create Log Process
        public int CreateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo, string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt)
        {
            // Keeps one objDb connection across the time query, the S_NO lookup and the insert.
            // The S_NO it returns is what UpdateGDSLog and UpdateGDSData need to find this row
            // again.
            crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
            objDb.wsOpenConnection(crConString);
            string crRqDt = objDb.wsGetVal(crSql);
            if (GstNm1 != null) { if (GstNm1.Length > 30) GstNm1 = GstNm1.Substring(0, 30); }
            if (GstNm2 != null) { if (GstNm2.Length > 30) GstNm2 = GstNm2.Substring(0, 30); }
            // Next serial number per company, GDS code and log date. LOC_ID is not part of this
            // scope, so different hotels under one code share a single sequence. Example: existing
            // S_NO values 1, 2 and 5 give 6, and no rows give ISNULL(NULL,0)+1 = 1.
            crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM CR_GDS_LOG WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND G_CODE='" + EscapeSql(crGDSCode.Trim()) + "' AND LOG_DT='" + EscapeSql(crLogDt.Trim()) + "'";
            int crSNo = objDb.wsGetInt(crSql);
            // The request description has its quotes turned into spaces rather than doubled, and
            // LEFT(...,200) trims it on the server. B_ID takes exactly the first 10 token
            // characters, so a shorter token throws ArgumentOutOfRangeException before the insert
            // runs.
            crSql = "INSERT INTO CR_GDS_LOG(COMPANY_ID,G_CODE,LOC_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,B_ID,C_DT,RM_TYP_ID,RATE_TYP_ID,WEBREF_1,G_NM1,G_NM2,AR_DT,D_DT) VALUES ('" + EscapeSql(crCompId.Trim()) + "','" + EscapeSql(crGDSCode.Trim()) + "','" + EscapeSql(crHotelCode) + "','" + EscapeSql(crLogDt.Trim()) + "'," + crSNo + ",'" + EscapeSql(crRqType.Trim()) + "','" + crRqDt + "',Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),'" + EscapeSql(crTknNo.Substring(0, 10)) + "',GETDATE(),'" + EscapeSql(strRmType) + "','" + EscapeSql(strRateType) + "','" + EscapeSql(strWebRef) + "','" + EscapeSql(GstNm1) + "','" + EscapeSql(GstNm2) + "','" + EscapeSql(ArrDt) + "','" + EscapeSql(DeptDt) + "')";
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
            return crSNo;
        }
        /// <summary>
        /// Twin of CreateGDSLog: the same three statements run in order on sCmd. The S_NO read and
        /// the insert therefore share the caller's connection and transaction, and committing or
        /// rolling back is left to the caller.
        /// </summary>
        public int CreateGDSLogTran(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo, string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt, SqlCommand sCmd)
        {
            crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
            string crRqDt = "";
            sCmd.CommandText = crSql;
            crRqDt = Convert.ToString(sCmd.ExecuteScalar());
            if (GstNm1 != null) { if (GstNm1.Length > 30) GstNm1 = GstNm1.Substring(0, 30); }
            if (GstNm2 != null) { if (GstNm2.Length > 30) GstNm2 = GstNm2.Substring(0, 30); }
            crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM CR_GDS_LOG WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND G_CODE='" + EscapeSql(crGDSCode.Trim()) + "' AND LOG_DT='" + EscapeSql(crLogDt.Trim()) + "'";
            int crSNo = 0;
            sCmd.CommandText = crSql;
            // The aggregate with ISNULL always returns one non-null row, so the conversion gets an
            // int even for an empty table.
            crSNo = Convert.ToInt32(sCmd.ExecuteScalar());
            crSql = "INSERT INTO CR_GDS_LOG(COMPANY_ID,G_CODE,LOC_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,B_ID,C_DT,RM_TYP_ID,RATE_TYP_ID,WEBREF_1,G_NM1,G_NM2,AR_DT,D_DT) VALUES ('" + EscapeSql(crCompId.Trim()) + "','" + EscapeSql(crGDSCode.Trim()) + "','" + EscapeSql(crHotelCode) + "','" + EscapeSql(crLogDt.Trim()) + "'," + crSNo + ",'" + EscapeSql(crRqType.Trim()) + "','" + crRqDt + "',Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),'" + EscapeSql(crTknNo.Substring(0, 10)) + "',GETDATE(),'" + EscapeSql(strRmType) + "','" + EscapeSql(strRateType) + "','" + EscapeSql(strWebRef) + "','" + EscapeSql(GstNm1) + "','" + EscapeSql(GstNm2) + "','" + EscapeSql(ArrDt) + "','" + EscapeSql(DeptDt) + "')";
            sCmd.CommandText = crSql;
            sCmd.ExecuteNonQuery();
            return crSNo;
        }

        /// <summary>
        /// Completes a log row. RS_DT gets the server time, R_STS and A_IND both take crResSts,
        /// A_ID gets the trimmed response code, and DES_2 gets the first 200 characters of the
        /// description with quotes turned into spaces. The row is matched on company, G_CODE,
        /// LOC_ID, LOG_DT, S_NO and WEBREF_1. These must equal the values given to CreateGDSLog,
        /// including the S_NO it returned, otherwise no row matches.
        /// </summary>
        public void UpdateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crResSts, string crResCode, string crResDesc, int crSNo, string WebRef1)
        {
            crSql = " UPDATE CR_GDS_LOG SET RS_DT=CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),R_STS=" + crResSts + ",A_ID='" + EscapeSql(crResCode.Trim()) + "',A_IND=" + crResSts + ",DES_2=Left('" + crResDesc.Trim().Replace("'", " ") + "',200) WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  G_CODE='" + EscapeSql(crGDSCode) + "' AND LOC_ID='" + EscapeSql(crHotelCode.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND S_NO=" + crSNo + "  AND WEBREF_1='" + EscapeSql(WebRef1) + "'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// Writes state to a CM_GDS_DATA row. With ResStatus false, it rewrites the descriptive
        /// columns and B_ID and LOC_OFFLINE, plus WA_IND when crResUpd is positive. With ResStatus
        /// true, it stores crResData as UTF-8 bytes in DATA2, plus A_IND when crAInd is non-zero.
        /// In both branches, crResUpd values 1, 4 and 7 make it read back DA_IND, WIN_IND and
        /// FLAG_IND. If those flags qualify, a second update follows.
        /// </summary>
        public void UpdateGDSData(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData, string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine)
        {
            DataSet ds=null;
            if (!ResStatus)
            {
                // DES_1, LOC_ID and LOG_DT are set to the same values the WHERE clause matches on,
                // differing at most in trimming. The columns that actually change are B_ID,
                // LOC_OFFLINE and, when added, WA_IND.
                crSql = " UPDATE CM_GDS_DATA SET DES_1='" + EscapeSql(crGDSCode.Trim()) + "', LOC_ID='" + EscapeSql(crHotelCode.Trim()) + "', LOG_DT='" + EscapeSql(crLogDt) + "', B_ID='" + EscapeSql(crUsrId.Trim()) + "',LOC_OFFLINE=" + IsLocOffLine + "";
                // A crResUpd of zero or below leaves WA_IND as it is.
                if(crResUpd>0) crSql+=" ,WA_IND=" + crResUpd+"";
                crSql+=" WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND DES_1='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + "";

                //To check Data if Tariff push and Inventory push bidirectional, if Inventory push receives then IND put default as 1.
                if (crResUpd == 1 || crResUpd == 4 || crResUpd == 7)
                {
                    // Appends a SELECT to the UPDATE, separated only by a space, so one batch
                    // carries both statements.
                    crSql += " SELECT DA_IND,WIN_IND,FLAG_IND FROM CM_GDS_DATA WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) +
                     "' AND LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND DES_1='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + "";
                }
                clsDbUtil dbGet = new clsDbUtil();
                
              
                
                objDb.wsOpenConnection(crConString);
                objDb.wsInsert(crSql);
                objDb.wsCloseConnection();


                //To check Data if Tariff push and Inventory push bidirectional, if Inventory push receives then IND put default as 1.
                if (crResUpd == 1 || crResUpd == 4 || crResUpd == 7)
                {
                    dbGet.wsOpenConnection(crConString);
                    // crSql still holds the UPDATE plus SELECT, so this call sends the UPDATE a
                    // second time before the flags are read. Tables[0] is taken as the flags row.
                    ds = dbGet.wsGetDataSet(crSql);
                    DataTable dt = ds.Tables[0];
                    dbGet.wsCloseConnection();


                    // The flags are compared as strings, so a NULL column, which converts to an
                    // empty string, counts as not set. Only the first row is examined. Example:
                    // crResUpd 4 with FLAG_IND 1 and WIN_IND 1 leads to FLAG_IND=1 and WA_IND=4.
                    // WIN_IND 0, or DA_IND and FLAG_IND both 0, skips the second update.
                    if (dt.Rows.Count > 0 && (dt.Rows[0]["DA_IND"].ToString() == "1" || dt.Rows[0]["FLAG_IND"].ToString() == "1") && dt.Rows[0]["WIN_IND"].ToString() == "1")
                    {
                        crSql = " UPDATE CM_GDS_DATA SET  LOG_DT='" + EscapeSql(crLogDt) + "', WA_IND=" + crResUpd;
                        if(crResUpd==4)
                            crSql += ", FLAG_IND =1 ";
                        else
                            crSql += ", DA_IND =1 ";
        
                            // The target LOG_DT is taken from the first row with this S_NO and
                            // WA_IND 9 for the company, hotel and code. If there is no such row,
                            // the subquery yields NULL, LOG_DT = NULL matches nothing, and no row
                            // changes. The outer filter has no S_NO, so every row sharing that
                            // LOG_DT, company, code and hotel is updated.
                            crSql += " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND DES_1='" + EscapeSql(crGDSCode.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND  LOG_DT= (SELECT TOP 1 LOG_DT FROM CM_GDS_DATA WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND DES_1='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + " AND WA_IND=9 ORDER BY S_NO desc)";
                        objDb.wsOpenConnection(crConString);
                        objDb.wsInsert(crSql);
                        objDb.wsCloseConnection();
                    }
                }
            }
            else
            {
                // crResData must not be null: Encoding.GetBytes throws ArgumentNullException
                // before any database work starts.
                byte[] resDataBytes = System.Text.Encoding.UTF8.GetBytes(crResData);

              

                string connString = crConString;
                // A dedicated SqlConnection on crConString carries the parameterised command, and
                // the using block disposes it even if a statement throws.
                using (SqlConnection sqlConn = new SqlConnection(connString))
                {
                    sqlConn.Open();
                    crSql = "UPDATE CM_GDS_DATA SET ";
                    // When crAInd is zero, A_IND is left untouched rather than set to 0.
                    if (crAInd != 0)
                        crSql += " A_IND=@A_IND,";
                    crSql += " DATA2=@DATA2 WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND DES_1='" + EscapeSql(crGDSCode.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND LOG_DT='" + EscapeSql(crLogDt) + "' AND WEBREF_1='" + EscapeSql(webRef) + "' AND S_NO=" + crSNo;

                    //To check Data if Tariff push and Inventory push bidirectional, if Inventory push receives then IND put default as 1.
                    if (crResUpd == 1 || crResUpd == 4 || crResUpd == 7)
                    {
                        // Unlike the update, this SELECT has no LOG_DT filter. It reads rows
                        // matching company, hotel, code, web reference and S_NO on any date.
                        crSql += " SELECT DA_IND,WIN_IND,FLAG_IND FROM CM_GDS_DATA WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) +
                         "' AND LOC_ID='" + EscapeSql(crHotelCode) +
                            "' AND DES_1='" + EscapeSql(crGDSCode) +
                         "' AND WEBREF_1='" + EscapeSql(webRef) +
                         "' AND S_NO=" + crSNo + "";
                    }
                    using (SqlCommand Tcmd = new SqlCommand(crSql, sqlConn))
                    {
                        if (crAInd != 0)
                            Tcmd.Parameters.Add("@A_IND", SqlDbType.Int, 4).Value = crAInd;
                        // The declared size equals the byte length, so the whole UTF-8 payload is
                        // sent as VARBINARY.
                        Tcmd.Parameters.Add("@DATA2", SqlDbType.VarBinary, resDataBytes.Length).Value = resDataBytes;
                        Tcmd.Parameters.Add("@LOC_OFFLINE", SqlDbType.Int, 4).Value = IsLocOffLine;
                        if (crResUpd == 1 || crResUpd == 4 || crResUpd == 7)
                        {
                            SqlDataAdapter adapter = new SqlDataAdapter();
                            adapter.SelectCommand = Tcmd;
                            DataTable ITable = new DataTable();
                            // Fill executes the combined batch, so the DATA2 update happens here
                            // and ITable receives the SELECT's rows. This path has no separate
                            // ExecuteNonQuery for the update.
                            adapter.Fill(ITable);
                            if (ITable.Rows.Count > 0 && (ITable.Rows[0]["DA_IND"].ToString() == "1" || ITable.Rows[0]["FLAG_IND"].ToString() == "1") && ITable.Rows[0]["WIN_IND"].ToString() == "1")
                            {
                                crSql = " UPDATE CM_GDS_DATA SET  LOG_DT='" + EscapeSql(crLogDt) + "', WA_IND=" + crResUpd;
                                if (crResUpd == 4)
                                    crSql += ", FLAG_IND =1 ";
                                else
                                    crSql += ", DA_IND =1 ";

                                         crSql += " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND DES_1='" + EscapeSql(crGDSCode.Trim()) +"' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND  LOG_DT= (SELECT TOP 1 LOG_DT FROM CM_GDS_DATA WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND DES_1='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + " AND WA_IND=9 ORDER BY S_NO desc)";
                                // Tcmd is reused with new text. Its parameters stay attached, but
                                // the follow-up statement does not reference them.
                                Tcmd.CommandText = crSql;
                                Tcmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            Tcmd.ExecuteNonQuery();
                        }
                    }
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Same logic as the 13-argument UpdateGDSData, except that every statement runs on the
        /// caller's sCmd and joins its transaction. In the ResStatus false branch with code 1, 4 or
        /// 7, ExecuteNonQuery and then Fill each run the full UPDATE plus SELECT text.
        /// </summary>
        public void UpdateGDSDataTrans(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData, string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine, SqlCommand sCmd)
        {
            DataSet ds = null;
            if (!ResStatus)
            {
                crSql = " UPDATE CM_GDS_DATA SET DES_1='" + EscapeSql(crGDSCode.Trim()) + "', LOC_ID='" + EscapeSql(crHotelCode.Trim()) + "', LOG_DT='" + EscapeSql(crLogDt) + "', B_ID='" + EscapeSql(crUsrId.Trim()) + "',LOC_OFFLINE=" + IsLocOffLine + "";
                if (crResUpd > 0) crSql += " ,WA_IND=" + crResUpd + "";
                crSql += " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND DES_1='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + "";
                //To check Data if Tariff push and Inventory push bidirectional, if Inventory push receives then IND put default as 1.
                if (crResUpd == 1 || crResUpd == 4 || crResUpd == 7)
                {
                    crSql += " SELECT DA_IND,WIN_IND,FLAG_IND FROM CM_GDS_DATA WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) +
                     "' AND LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND DES_1='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + "";
                }
                clsDbUtil dbGet = new clsDbUtil();

                sCmd.CommandText = crSql;
                sCmd.ExecuteNonQuery();


                //To check Data if Tariff push and Inventory push bidirectional, if Inventory push receives then IND put default as 1.
                if (crResUpd == 1 || crResUpd == 4 || crResUpd == 7)
                {
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    // Fill reuses sCmd's connection and transaction. CommandText still holds the
                    // UPDATE plus SELECT, so the update runs again before the flags are read.
                    adapter.SelectCommand = sCmd;
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);



                    if (dt.Rows.Count > 0 && (dt.Rows[0]["DA_IND"].ToString() == "1" || dt.Rows[0]["FLAG_IND"].ToString() == "1") && dt.Rows[0]["WIN_IND"].ToString() == "1")
                    {
                        crSql = " UPDATE CM_GDS_DATA SET  LOG_DT='" + EscapeSql(crLogDt) + "', WA_IND=" + crResUpd;
                        if (crResUpd == 4)
                            crSql += ", FLAG_IND =1 ";
                        else
                            crSql += ", DA_IND =1 ";
                        crSql += " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND DES_1='" + EscapeSql(crGDSCode.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND  LOG_DT= (SELECT TOP 1 LOG_DT FROM CM_GDS_DATA WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND DES_1='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + " AND WA_IND=9 ORDER BY S_NO desc)";
                        sCmd.CommandText = crSql;
                        sCmd.ExecuteNonQuery();
                    }
                }
            }
            else
            {
                byte[] resDataBytes = System.Text.Encoding.UTF8.GetBytes(crResData);

                crSql = "UPDATE CM_GDS_DATA SET ";
                if (crAInd != 0)
                    crSql += " A_IND=@A_IND,";
                crSql += " DATA2=@DATA2 WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND DES_1='" + EscapeSql(crGDSCode.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND LOG_DT='" + EscapeSql(crLogDt) + "' AND WEBREF_1='" + EscapeSql(webRef) + "' AND S_NO=" + crSNo;

                //To check Data if Tariff push and Inventory push bidirectional, if Inventory push receives then IND put default as 1.
                if (crResUpd == 1 || crResUpd == 4 || crResUpd == 7)
                {
                    crSql += " SELECT DA_IND,WIN_IND,FLAG_IND FROM CM_GDS_DATA WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) +
                     "' AND LOC_ID='" + EscapeSql(crHotelCode) +
                        "' AND DES_1='" + EscapeSql(crGDSCode) +
                     "' AND WEBREF_1='" + EscapeSql(webRef) +
                     "' AND S_NO=" + crSNo + "";
                }
                sCmd.CommandText = crSql;
                // Parameters left on the shared command by earlier calls would otherwise go out
                // with this batch, so the collection is emptied before @A_IND and @DATA2 are
                // added.
                sCmd.Parameters.Clear();
                if (crAInd != 0)
                    sCmd.Parameters.Add("@A_IND", SqlDbType.Int, 4).Value = crAInd;
                sCmd.Parameters.Add("@DATA2", SqlDbType.VarBinary, resDataBytes.Length).Value = resDataBytes;
                sCmd.Parameters.Add("@LOC_OFFLINE", SqlDbType.Int, 4).Value = IsLocOffLine;
                
                if (crResUpd == 1 || crResUpd == 4 || crResUpd == 7)
                {
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.SelectCommand = sCmd;
                    DataTable ITable = new DataTable();
                    adapter.Fill(ITable);
                    if (ITable.Rows.Count > 0 && (ITable.Rows[0]["DA_IND"].ToString() == "1" || ITable.Rows[0]["FLAG_IND"].ToString() == "1") && ITable.Rows[0]["WIN_IND"].ToString() == "1")
                    {
                        crSql = " UPDATE CM_GDS_DATA SET  LOG_DT='" + EscapeSql(crLogDt) + "', WA_IND=" + crResUpd;
                        if (crResUpd == 4)
                            crSql += ", FLAG_IND =1 ";
                        else
                            crSql += ", DA_IND =1 ";

                        crSql += " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND DES_1='" + EscapeSql(crGDSCode.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND  LOG_DT= (SELECT TOP 1 LOG_DT FROM CM_GDS_DATA WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND LOC_ID='" + EscapeSql(crHotelCode) + "' AND DES_1='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + " AND WA_IND=9 ORDER BY S_NO desc)";
                        sCmd.CommandText = crSql;
                        sCmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    
                        sCmd.ExecuteNonQuery();
                  
                }

               
            }
        }

        /// <summary>
        /// Sets A_IND to NULL and stamps LOG_DT on CR_GDS_DATA rows matched by company, REF_LOC,
        /// REF_GDS (strGdsData) and WEBREF_1. This overload differs from the next one only in
        /// having a string rather than an int as its fourth argument.
        /// </summary>
        public void UpdateGDSData(string crCompId, string crLocId, string crGDSUniqueId, string crLogDt, string strGdsData)
        {
            crSql = " UPDATE CR_GDS_DATA SET A_IND=NULL,LOG_DT='" + EscapeSql(crLogDt) + "' WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  REF_LOC='" + EscapeSql(crLocId.Trim()) + "' AND REF_GDS='" + EscapeSql(strGdsData) + "' AND  WEBREF_1='" + EscapeSql(crGDSUniqueId) + "'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// Sets A_IND to 2 on LOCALPR_CM_GDS_DATA, matching on company, LOG_DT, REF_CM_CD, WEBREF_1
        /// and S_NO. Unlike the previous overload, it leaves LOG_DT unchanged.
        /// </summary>
        public void UpdateGDSData(string crCompId, string crGDSUniqueId, string crLogDt, int sNo, string strGdsData)
        {
            crSql = " UPDATE LOCALPR_CM_GDS_DATA SET A_IND=2  WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt) + "' AND REF_CM_CD='" + EscapeSql(strGdsData) + "' AND  WEBREF_1='" + EscapeSql(crGDSUniqueId) + "' AND S_NO=" + sNo;
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// Sets A_IND 9 and stores errMsg in DES_2 without the 200-character cut that UpdateGDSLog
        /// applies. S_NO is not part of the filter, so every row for the company, location, code
        /// and web reference is updated.
        /// </summary>
        public void UpdateGDSLogData(string crCompId, string crLocId, string crGDSUniqueId, string crLogDt, string strGdsData,string errMsg)
        {
            crSql = " UPDATE ROOMREQLOG_GDS_LOG SET A_IND=9,LOG_DT='" + EscapeSql(crLogDt) + "',DES_2='" + EscapeSql(errMsg) + "' WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOC_ID='" + EscapeSql(crLocId.Trim()) + "' AND G_CODE='" + EscapeSql(strGdsData) + "' AND  WEBREF_1='" + EscapeSql(crGDSUniqueId) + "'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }
        #endregion

        /// <summary>
        /// Touches UPDATE_DT on tariff rows listed in rtUpdateData, a comma-separated list of
        /// '~'-separated entries. Field 0 of each entry is skipped, and fields 1 to 5 are room
        /// type, rate type, currency, from date and to date. Example: "L1~R1~P1~C1~F1~T1," updates
        /// the row with RM_TYP_ID R1, RATE_TYP_ID P1, CURRENCY_ID C1, FROM_DT F1 and TO_DT T1, and
        /// the empty piece after the comma is skipped.
        /// </summary>
        public void UpdateForRateReSync(string crCompId,string rtUpdateData)
        {
            string[] strLocationGDSCode = rtUpdateData.Split(',');
            string[] strLocCode=null;
            string strFromDate = "";
            string strToDate = "";
            string strRTCode="";
            string strRMTCode="";
            string strCurrencyID="";
          
            for (int a = 0; a < strLocationGDSCode.Length; a++)
            {
                // Empty pieces, such as one after a trailing comma, are skipped. A non-empty piece
                // with fewer than six fields throws IndexOutOfRangeException, leaving the earlier
                // entries already updated.
                if (strLocationGDSCode[a] != "")
                {
                    strLocCode = strLocationGDSCode[a].Split('~');
                    strRMTCode = strLocCode[1];
                    strRTCode = strLocCode[2];
                    strCurrencyID = strLocCode[3];
                    strFromDate = strLocCode[4];
                    strToDate = strLocCode[5];
                    crSql = "UPDATE CR_RM_TYP_RATE_TARIFF_DY_RT SET UPDATE_DT=GETDATE() WHERE COMPANY_ID='" + EscapeSql(crCompId) +
                        "' AND RM_TYP_ID='" + EscapeSql(strRMTCode) + "'" +
                        "  AND RATE_TYP_ID='" + EscapeSql(strRTCode) + "'" +
                        " AND CURRENCY_ID='" + EscapeSql(strCurrencyID) + "'" +
                        " AND FROM_DT='"+EscapeSql(strFromDate)+"' AND TO_DT='"+EscapeSql(strToDate)+"'";
                    objDb.wsOpenConnection(crConString);
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();
                }


            }
        }
        /// <summary>
        /// Used by every non-transactional method, each of which opens it on crConString and closes
        /// it after its statements.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Static, so appends from every clsGDSInter in the process take turns on this one lock.
        /// </summary>
        private static readonly object logFileLock = new object();

        /// <summary>
        /// Doubles single quotes so a value fits inside a '...' literal: it's becomes it''s. Null
        /// stays null and, once concatenated, gives the empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Ignores both arguments and always returns false.
        /// </summary>
        public bool crCheckPMSConnection(string crCompId, string crLocId)
        {
            bool returnVal = false;
            return returnVal;
        }
        /// <summary>
        /// Appends Logerrors to LogFile/GDSLogFile.txt under the application base directory,
        /// creating the folder and the file when they are missing. A new file starts with the
        /// timestamp File.GetLastWriteTime reports right after creation, then the path, then the
        /// message. Later calls append "Date :" with the local time, a newline and the message.
        /// Failures are rethrown with the original message and stack trace joined into the new
        /// message.
        /// </summary>
        public void LogFileErr_1(String Logerrors)
        {
            string logdirectory = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string filepath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/GDSLogFile.txt";
            StreamWriter objSW;
            try
            {
                lock (logFileLock)
                {
                    if (!Directory.Exists(logdirectory))
                        Directory.CreateDirectory(logdirectory);

                    if (!File.Exists(filepath))
                    {
                        using (objSW = File.CreateText(filepath))
                        {
                            objSW.WriteLine(File.GetLastWriteTime(filepath) + Environment.NewLine + filepath + Environment.NewLine + Logerrors);
                        }
                    }
                    else
                    {

                        File.AppendAllText(filepath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);

                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + ex.StackTrace);
                
            }
        }


    }
}
