/*
 * Reads and writes integration records: inventory-sent flags, partial inventory times, post URLs,
 * request logs with serial numbers, and stored response payloads. Statements are SQL text with
 * EscapeSql around most spliced values, except the non-transactional payload update, which binds
 * every value as a parameter. Plain methods open and close the shared objDb on crConString, or
 * their own SqlConnection for that payload update. Tran and Trans methods run on the caller's
 * SqlCommand and join its connection and transaction. A row created by CreateGDSLog is found again
 * by UpdateGDSLog through the returned S_NO together with the same company, code, hotel, log date
 * and web reference.
 */
using CommonFunction;
using System;
using System.Data;
using Newtonsoft.Json;
using System.Net.Http;
using System.IO;

namespace ChannelManagerLib
{
    public class clsGDSInterSTM
    {
        /// <summary>
        /// Public, so callers can read the text of the latest statement built. Every method
        /// overwrites it.
        /// </summary>
        public string crSql = string.Empty;

        string mConnectionString;
        /// <summary>
        /// Must be set before any method that opens objDb or a SqlConnection. The Tran methods use
        /// only the caller's command.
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
        /// Delete the Inventory Records
        /// </summary>
        public void delInvRec( string crCompId,string crGDSCode,string crLocId)
        {

            // Hands the delete to GetInventorySTM with this instance's connection string.
            new GetInventorySTM()
            { crConString = crConString }.delInvRec(crCompId, crGDSCode, crLocId);
                 
        }

        /// <summary>
        /// Update the Inventory sent status on reservation log file
        /// </summary>
        public void crUpdateInvLat(string crCompId, string crHotelCode, string crTrnDt, int crInd,string GDSCode)
        {
            // A crInd of 1 sets A_IND to 1, and any other value, whether 0 or 2, sets it to NULL.
            // The row is found by company, hotel, CM_ID and TRN_DT.
            crSql = " UPDATE YYINTT0102 SET";
            if (crInd == 1) crSql += " A_IND=1"; else crSql += " A_IND=NULL";
            crSql += " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(GDSCode) + "' AND TRN_DT= '" + EscapeSql(crTrnDt) + "'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        public void crUpdatePartialInvTime(string strCurDt, string crCompanyID, string iHotelCode, string crGdsCode)
        {
            try
            {
                // Stores strCurDt exactly as given. Any exception is swallowed, so the caller gets
                // no signal when the update fails.
                crSql = "UPDATE YYINTM0105 SET LAST_INV_DT_PARTIAL='" + EscapeSql(strCurDt) + "' WHERE COMPANY_ID='" + EscapeSql(crCompanyID) + "' AND INT_HOTEL_ID='" + EscapeSql(iHotelCode.Trim()) + "' AND CM_ID='" + EscapeSql(crGdsCode) + "'";
                objDb.wsOpenConnection(crConString);
                objDb.wsInsert(crSql);
                objDb.wsCloseConnection();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// each individual record sent status updating
        /// </summary>
        public void crUpdateInvLatDetails(string crCompId, string crHotelCode, string crTrnDt, int crInd, string GDSCode, int Sno, string LogDate)
        {
            // Same A_IND rule as crUpdateInvLat, narrowed to one YYINTT0103 record by S_NO and
            // LOG_DT.
            crSql = " UPDATE YYINTT0103 SET";
            if (crInd == 1) crSql += " A_IND=1"; else crSql += " A_IND=NULL";
            crSql += " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(GDSCode) + "' AND TRN_DT= '" + EscapeSql(crTrnDt) + "' AND S_NO=" + Sno + " AND LOG_DT='" + EscapeSql(LogDate) + "'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// To select the URL
        /// </summary>
        public string crSelectPostURL(string crCompId, string crGDSCode, string crHotelCode,string crResMethod)
        {
            string returnVal = string.Empty;
            // Only rows with A_IND 1 and the given I_METH qualify, and the value is returned
            // however objDb.wsGetVal reports it.
            crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(crGDSCode) + "' AND A_IND=1 AND I_METH='" + EscapeSql(crResMethod) + "'";
            objDb.wsOpenConnection(crConString);
            string strPostURL = objDb.wsGetVal(crSql);
            objDb.wsCloseConnection();
            returnVal = strPostURL;
            return returnVal;
        }

        public string crSelectPostURLTran(string crCompId, string crGDSCode, string crHotelCode, string crResMethod, System.Data.SqlClient.SqlCommand sCmd)
        {
            string returnVal = string.Empty;
            crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(crGDSCode) + "' AND A_IND=1 AND I_METH='" + EscapeSql(crResMethod) + "'";
            sCmd.CommandText = crSql;
            // Convert.ToString maps both a missing row (null) and a NULL I_URL (DBNull) to an
            // empty string, so callers should test for empty rather than null.
            string strPostURL =  Convert.ToString(sCmd.ExecuteScalar()).ToString(); ;
            returnVal = strPostURL;
            return returnVal;
        }

        #region "GDS Log"

        //Method to Create Log Process
        public int CreateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo, string strRmType, string strRateType, string strWebRef,string GstNm1,string GstNm2,string ArrDt,string DeptDt)
        {
            // Same flow as clsGDSInter.CreateGDSLog, but on YYINTT0101. The S_NO sequence is also
            // scoped by INT_HOTEL_ID, and B_ID keeps at most 10 token characters: "ABC" is stored
            // whole, and a 12-character token is cut to its first 10.
            crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
            objDb.wsOpenConnection(crConString);
            string crRqDt = objDb.wsGetVal(crSql);
            if (GstNm1 != null) { if (GstNm1.Length > 30) GstNm1 = GstNm1.Substring(0, 30); }
            if (GstNm2 != null) { if (GstNm2.Length > 30) GstNm2 = GstNm2.Substring(0, 30); }
            // Example: with the same company, code and date, hotel H1 holding S_NO 1 to 3 gets 4
            // next, while hotel H2 with no rows gets 1.
            crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM YYINTT0101 WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(crGDSCode.Trim()) + "' AND LOG_DT='" + EscapeSql(crLogDt.Trim()) + "'";
            int crSNo = objDb.wsGetInt(crSql);
            crSql = "INSERT INTO YYINTT0101(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,B_ID,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT) VALUES ('" + EscapeSql(crCompId.Trim()) + "','" + EscapeSql(crGDSCode.Trim()) + "','" + EscapeSql(crHotelCode) + "','" + EscapeSql(crLogDt.Trim()) + "'," + crSNo + ",'" + EscapeSql(crRqType.Trim()) + "','" + crRqDt + "',Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),'" + EscapeSql(crTknNo.Substring(0, Math.Min(10, crTknNo.Length))) + "',GETDATE(),'" + EscapeSql(strRmType) + "','" + EscapeSql(strRateType) + "','" + EscapeSql(strWebRef) + "','" + EscapeSql(GstNm1) + "','" + EscapeSql(GstNm2) + "','" + EscapeSql(ArrDt) + "','" + EscapeSql(DeptDt) + "')";
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
            return crSNo;
        }
        /// <summary>
        /// Runs the same three statements on the caller's sCmd inside whatever transaction it
        /// carries, and leaves CommandText holding the insert.
        /// </summary>
        public int CreateGDSLogTran(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo, string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt, System.Data.SqlClient.SqlCommand sCmd)
        {
            crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
            string crRqDt = "";
            sCmd.CommandText = crSql;
            crRqDt = Convert.ToString(sCmd.ExecuteScalar());
            if (GstNm1 != null) { if (GstNm1.Length > 30) GstNm1 = GstNm1.Substring(0, 30); }
            if (GstNm2 != null) { if (GstNm2.Length > 30) GstNm2 = GstNm2.Substring(0, 30); }
            crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM YYINTT0101 WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(crGDSCode.Trim()) + "' AND LOG_DT='" + EscapeSql(crLogDt.Trim()) + "'";
            int crSNo = 0;
            sCmd.CommandText = crSql;
            crSNo = Convert.ToInt32(sCmd.ExecuteScalar());
            crSql = "INSERT INTO YYINTT0101(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,B_ID,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT) VALUES ('" + EscapeSql(crCompId.Trim()) + "','" + EscapeSql(crGDSCode.Trim()) + "','" + EscapeSql(crHotelCode) + "','" + EscapeSql(crLogDt.Trim()) + "'," + crSNo + ",'" + EscapeSql(crRqType.Trim()) + "','" + crRqDt + "',Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),'" + EscapeSql(crTknNo.Substring(0, Math.Min(10, crTknNo.Length))) + "',GETDATE(),'" + EscapeSql(strRmType) + "','" + EscapeSql(strRateType) + "','" + EscapeSql(strWebRef) + "','" + EscapeSql(GstNm1) + "','" + EscapeSql(GstNm2) + "','" + EscapeSql(ArrDt) + "','" + EscapeSql(DeptDt) + "')";
            sCmd.CommandText = crSql;
            sCmd.ExecuteNonQuery();
            return crSNo;
        }

        /// <summary>
        /// Closes a YYINTT0101 entry with the same column rules as clsGDSInter.UpdateGDSLog. The
        /// match needs the LOG_DT, S_NO and WEBREF_1 used when the row was created.
        /// </summary>
        public void UpdateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crResSts, string crResCode, string crResDesc,int crSNo, string WebRef1)
        {
            crSql = "UPDATE YYINTT0101 SET RS_DT=CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),R_STS=" + crResSts + ",A_ID='" + EscapeSql(crResCode.Trim()) + "',A_IND=" + crResSts + ",DES_2=Left('" + crResDesc.Trim().Replace("'", " ") + "',200) WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  CM_ID='" + EscapeSql(crGDSCode) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND S_NO=" + crSNo + "  AND WEBREF_1='"+EscapeSql(WebRef1)+"'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// Has three outcomes on YYINTT0100. ResStatus false rewrites CM_ID, INT_HOTEL_ID, LOG_DT,
        /// C_BY and LOC_OFFLINE, plus C_IND when crResUpd is positive. ResStatus true with a
        /// positive crResUpd sets only C_IND and does not store crResData. ResStatus true with
        /// crResUpd zero or below writes the payload. There is no flag read-back here.
        /// </summary>
        public void UpdateGDSData(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData, string crUsrId, bool ResStatus, int crResUpd,int logSno,string webRef,int IsLocOffLine)
        {
            
            if (!ResStatus)
            {
                crSql = "UPDATE YYINTT0100 SET CM_ID='" + EscapeSql(crGDSCode.Trim()) + "', INT_HOTEL_ID='" + EscapeSql(crHotelCode.Trim()) + "', LOG_DT='" + EscapeSql(crLogDt) + "', C_BY='" + EscapeSql(crUsrId.Trim()) + "',LOC_OFFLINE=" + IsLocOffLine + "";
                if (crResUpd > 0) crSql += " ,C_IND="+crResUpd+"";
                crSql +=" WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + "";
                objDb.wsOpenConnection(crConString);
                objDb.wsInsert(crSql);
                objDb.wsCloseConnection();
            }
            else
            {
                // Example: crResUpd 3 writes C_IND=3 and skips the payload. crResUpd 0 falls
                // through to the DATA2 write, where C_IND is set to that same 0.
                if (crResUpd > 0)
                {
                    crSql = "UPDATE YYINTT0100 SET C_IND=" + crResUpd + " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + "";
                    objDb.wsOpenConnection(crConString);
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();
                }
                else
                {
                    byte[] resDataBytes = System.Text.Encoding.UTF8.GetBytes(crResData);

                    using (System.Data.SqlClient.SqlConnection sqlConn = new System.Data.SqlClient.SqlConnection(crConString))
                    {
                        sqlConn.Open();
                        crSql = "UPDATE YYINTT0100 SET ";
                        if (crAInd != 0)
                            crSql += " A_IND=@A_IND,";
                        // Every value is a parameter, so nothing here passes through EscapeSql.
                        // AddWithValue infers VarBinary for the bytes and NVarChar for the
                        // strings. A null hotel, log date or web reference becomes an empty
                        // string, while a null crCompId or crGDSCode throws at Trim.
                        crSql += " DATA2=@DATA2,C_IND=@C_IND WHERE COMPANY_ID=@COMPANY_ID AND CM_ID=@CM_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND LOG_DT=@LOG_DT AND WEBREF_1=@WEBREF_1 AND S_NO=@S_NO";
                        using (System.Data.SqlClient.SqlCommand Tcmd = new System.Data.SqlClient.SqlCommand(crSql, sqlConn))
                        {
                            if (crAInd != 0)
                                Tcmd.Parameters.AddWithValue("@A_IND", crAInd);
                            Tcmd.Parameters.AddWithValue("@DATA2", resDataBytes);
                            Tcmd.Parameters.AddWithValue("@C_IND", crResUpd);
                            Tcmd.Parameters.AddWithValue("@LOC_OFFLINE", IsLocOffLine);
                            Tcmd.Parameters.AddWithValue("@COMPANY_ID", crCompId.Trim());
                            Tcmd.Parameters.AddWithValue("@CM_ID", crGDSCode.Trim());
                            Tcmd.Parameters.AddWithValue("@INT_HOTEL_ID", crHotelCode ?? "");
                            Tcmd.Parameters.AddWithValue("@LOG_DT", crLogDt ?? "");
                            Tcmd.Parameters.AddWithValue("@WEBREF_1", webRef ?? "");
                            Tcmd.Parameters.AddWithValue("@S_NO", crSNo);
                            Tcmd.ExecuteNonQuery();
                        }
                        sqlConn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Same three outcomes as UpdateGDSData, run on the caller's sCmd. In the payload case, the
        /// keys are spliced in with EscapeSql, and only A_IND, DATA2 and C_IND are parameters.
        /// </summary>
        public void UpdateGDSDataTrans(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData, string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine, System.Data.SqlClient.SqlCommand sCmd)
        {
            if (!ResStatus)
            {
                crSql = "UPDATE YYINTT0100 SET CM_ID='" + EscapeSql(crGDSCode.Trim()) + "', INT_HOTEL_ID='" + EscapeSql(crHotelCode.Trim()) + "', LOG_DT='" + EscapeSql(crLogDt) + "', C_BY='" + EscapeSql(crUsrId.Trim()) + "',LOC_OFFLINE=" + IsLocOffLine + "";
                if (crResUpd > 0) crSql += " ,C_IND=" + crResUpd + "";
                crSql += " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + "";
                sCmd.CommandText = crSql;
                sCmd.ExecuteNonQuery();
            }
            else
            {
                if (crResUpd > 0)
                {
                    crSql = "UPDATE YYINTT0100 SET C_IND=" + crResUpd + " WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND CM_ID='" + EscapeSql(crGDSCode) + "' AND S_NO=" + crSNo + "";
                    sCmd.CommandText = crSql;
                    sCmd.ExecuteNonQuery();
                }
                else
                {
                    byte[] resDataBytes = System.Text.Encoding.UTF8.GetBytes(crResData);

                    crSql = "UPDATE YYINTT0100 SET ";
                    if (crAInd != 0)
                        crSql += " A_IND=@A_IND,";
                    crSql += " DATA2=@DATA2,C_IND=@C_IND WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND CM_ID='" + EscapeSql(crGDSCode.Trim()) + "' AND INT_HOTEL_ID='" + EscapeSql(crHotelCode) + "' AND LOG_DT='" + EscapeSql(crLogDt) + "' AND WEBREF_1='" + EscapeSql(webRef) + "' AND S_NO=" + crSNo;
                    sCmd.CommandText = crSql;
                    // Cleared first, so parameters left on the shared command by earlier
                    // statements are not sent with this one.
                    sCmd.Parameters.Clear();
                    if (crAInd != 0)
                        sCmd.Parameters.AddWithValue("@A_IND", crAInd);
                    sCmd.Parameters.AddWithValue("@DATA2", resDataBytes);
                    sCmd.Parameters.AddWithValue("@C_IND", crResUpd);
                    sCmd.Parameters.AddWithValue("@LOC_OFFLINE", IsLocOffLine);
                    sCmd.ExecuteNonQuery();
                    // Cleared again, so later statements the caller runs on sCmd do not carry
                    // @DATA2 and the others.
                    sCmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Sets A_IND to NULL and stamps LOG_DT on CR_GDS_DATA, matching company, REF_LOC, REF_GDS
        /// and WEBREF_1, as clsGDSInter's overload does.
        /// </summary>
        public void UpdateGDSData(string crCompId, string crLocId, string crGDSUniqueId, string crLogDt, string strGdsData)
        {
            crSql = "UPDATE CR_GDS_DATA SET A_IND=NULL,LOG_DT='" + EscapeSql(crLogDt) + "' WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  REF_LOC='" + EscapeSql(crLocId.Trim()) + "' AND REF_GDS='" + EscapeSql(strGdsData) + "' AND  WEBREF_1='" + EscapeSql(crGDSUniqueId) + "'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// Sets A_IND 2 on CR_GDS_DATA, matching on company, LOG_DT, REF_GDS, WEBREF_1 and S_NO.
        /// clsGDSInter's overload of the same shape writes to LOCALPR_CM_GDS_DATA by REF_CM_CD
        /// instead.
        /// </summary>
        public void UpdateGDSData(string crCompId, string crGDSUniqueId, string crLogDt, int sNo, string strGdsData)
        {
            crSql = "UPDATE CR_GDS_DATA SET A_IND=2  WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOG_DT='" + EscapeSql(crLogDt) + "' AND REF_GDS='" + EscapeSql(strGdsData) + "' AND WEBREF_1='" + EscapeSql(crGDSUniqueId) + "' AND S_NO=" + sNo;
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// Sets A_IND 9 and stores errMsg on every CR_GDS_LOG row for the company, location, code
        /// and web reference, since S_NO is not in the filter.
        /// </summary>
        public void UpdateGDSLogData(string crCompId, string crLocId, string crGDSUniqueId, string crLogDt, string strGdsData,string errMsg)
        {
            crSql = "UPDATE CR_GDS_LOG SET A_IND=9,LOG_DT='" + EscapeSql(crLogDt) + "',DES_2='" + EscapeSql(errMsg) + "' WHERE COMPANY_ID='" + EscapeSql(crCompId.Trim()) + "' AND  LOC_ID='" + EscapeSql(crLocId.Trim()) + "' AND G_CODE='" + EscapeSql(strGdsData) + "' AND  WEBREF_1='" + EscapeSql(crGDSUniqueId) + "'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }
        #endregion

        /// <summary>
        /// Uses the same entry format as clsGDSInter.UpdateForRateReSync, with field 0 skipped and
        /// fields 1 to 5 used, but writes to FO_ROOM_TYPE_TARIFF through ROOM_TY_ID and RATE_TY_ID.
        /// Empty pieces are skipped, and a piece with fewer than six fields throws.
        /// </summary>
        public void UpdateForRateReSync(string crCompId, string rtUpdateData)
        {
            string[] strLocationGDSCode = rtUpdateData.Split(',');
            string[] strLocCode = null;
            string strFromDate = "";
            string strToDate = "";
            string strRTCode = "";
            string strRMTCode = "";
            string strCurrencyID = "";

            for (int a = 0; a < strLocationGDSCode.Length; a++)
            {
                if (strLocationGDSCode[a] != "")
                {
                    strLocCode = strLocationGDSCode[a].Split('~');
                    strRMTCode = strLocCode[1];
                    strRTCode = strLocCode[2];
                    strCurrencyID = strLocCode[3];
                    strFromDate = strLocCode[4];
                    strToDate = strLocCode[5];
                    crSql = "UPDATE FO_ROOM_TYPE_TARIFF SET UPDATE_DT=GETDATE() WHERE COMPANY_ID='" + EscapeSql(crCompId) +
                        "' AND ROOM_TY_ID='" + EscapeSql(strRMTCode) + "'" +
                        "  AND RATE_TY_ID='" + EscapeSql(strRTCode) + "'" +
                        " AND CURRENCY_ID='" + EscapeSql(strCurrencyID) + "'" +
                        " AND FROM_DT='" + EscapeSql(strFromDate) + "' AND TO_DT='" + EscapeSql(strToDate) + "'";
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
        /// Static, so appends to iHMasterSyncLogFile.txt from every clsGDSInterSTM in the process
        /// take turns on this lock.
        /// </summary>
        private static readonly object logFileLock = new object();

        /// <summary>
        /// Doubles single quotes, so it's becomes it''s. Null stays null and, once concatenated,
        /// gives an empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Ignores its arguments and always returns false.
        /// </summary>
        public bool crCheckPMSConnection(string crCompId, string crLocId)
        {
            bool returnVal = false;
            return returnVal;
        }
        /// <summary>
        /// Same file handling as clsGDSInter.LogFileErr_1, but writes to
        /// LogFile/iHMasterSyncLogFile.txt.
        /// </summary>
        public void LogFileErr_1(String Logerrors)
        {
            string logdirectory = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string filepath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHMasterSyncLogFile.txt";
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
