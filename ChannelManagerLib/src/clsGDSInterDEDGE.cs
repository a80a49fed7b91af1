/*
 * Reads and writes channel-manager tables in SQL Server: inventory and availability flags, active
 * post URLs by method, request/response log rows, stored response data, and tariff timestamps for
 * rate resync. Most methods build a parameterised statement, keep its text in crSql, and run it
 * through ExecuteSql or ExecuteScalarSql, which each open a fresh connection from crConString.
 * crConString must therefore be set before any of these calls. The methods whose names end in Tran
 * or Trans instead reuse a SqlCommand supplied by the caller, so they run on that command's
 * connection and transaction. LogFileErr_1 appends error text to a file under the application's
 * base directory.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Text;
using CommonFunction;
using System.Data;
using System.Resources;

namespace ChannelManagerLib
{
   public class clsGDSInterDEDGE
    {
       /// <summary>
       /// Used only by CreateGDSLog, to read the database server's current time through the
       /// CommonFunction helper.
       /// </summary>
       clsDbUtil objDb = new clsDbUtil();
       /// <summary>
       /// Each method overwrites this with the statement it is about to run, so after a call it
       /// holds the last SQL text used by this instance.
       /// </summary>
       public String crSql = String.Empty;
       private string _crConString;
       /// <summary>
       /// Static, so every instance in the process takes turns writing the shared log file.
       /// </summary>
       private static readonly object logFileLock = new object();

       public string crConString
       {
           get { return _crConString; }
           set { _crConString = value; }
       }

       /// <summary>
       /// Builds a parameter whose null value becomes an empty string, so a null guest name is
       /// stored as "" rather than as SQL NULL.
       /// </summary>
       private static SqlParameter P(string name, object value)
       {
           return new SqlParameter(name, value ?? "");
       }

       /// <summary>
       /// Clears the parameters before adding new ones because the same caller-owned command is
       /// reused for several statements in a row. Anything added to the command after this call is
       /// kept until the next SetCommand.
       /// </summary>
       private static void SetCommand(SqlCommand cmd, string sql, params SqlParameter[] ps)
       {
           cmd.CommandText = sql;
           cmd.Parameters.Clear();
           cmd.Parameters.AddRange(ps);
       }

       /// <summary>
       /// Runs a non-query on its own connection, which is opened here and disposed when the
       /// statement finishes, so nothing is shared with any transaction the caller holds.
       /// </summary>
       private void ExecuteSql(string sql, params SqlParameter[] ps)
       {
           using (SqlConnection con = new SqlConnection(crConString))
           using (SqlCommand cmd = new SqlCommand(sql, con))
           {
               cmd.Parameters.AddRange(ps);
               con.Open();
               cmd.ExecuteNonQuery();
           }
       }

       /// <summary>
       /// Returns the first column of the first row, or null when the query returns no rows; the
       /// connection is disposed before the caller sees the value.
       /// </summary>
       private object ExecuteScalarSql(string sql, params SqlParameter[] ps)
       {
           using (SqlConnection con = new SqlConnection(crConString))
           using (SqlCommand cmd = new SqlCommand(sql, con))
           {
               cmd.Parameters.AddRange(ps);
               con.Open();
               return cmd.ExecuteScalar();
           }
       }

       /// <summary>
       /// Sets A_IND on the inventory row for one transaction date. A crInd of 1 sets the flag, and
       /// any other value (0, 2, -1) sets it to NULL.
       /// </summary>
       public void crUpdateInvLat(String crCompId, String crHotelCode, String crTrnDt, int crInd, string GDSCode)
       {
           crSql = " UPDATE YYINTT0102 SET";
           if (crInd == 1)
               crSql += " A_IND=1";
           else
               crSql += " A_IND=NULL";
           crSql += " WHERE COMPANY_ID=@COMPANY_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND TRN_DT=@TRN_DT";
           ExecuteSql(crSql, P("@COMPANY_ID", crCompId.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", GDSCode), P("@TRN_DT", crTrnDt));
       }

       /// <summary>
       /// Stores strCurDt as the last partial inventory time for the hotel and channel. Any
       /// exception from the update is caught here and not rethrown, so the caller is not told
       /// whether it worked.
       /// </summary>
       public void crUpdatePartialInvTime(string strCurDt, string crCompanyID, string iHotelCode, string crGdsCode)
       {
           try
           {
               crSql = "UPDATE YYINTM0105 SET LAST_INV_DT_PARTIAL=@LAST_INV_DT_PARTIAL WHERE COMPANY_ID=@COMPANY_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID";
               ExecuteSql(crSql, P("@LAST_INV_DT_PARTIAL", strCurDt), P("@COMPANY_ID", crCompanyID), P("@INT_HOTEL_ID", iHotelCode.Trim()), P("@CM_ID", crGdsCode));
           }
           catch (Exception exp)
           {

           }
       }

       /// <summary>
       /// updating Ailab flag for inventory detail logging
       /// </summary>
       public void crUpdateInvLatDetails(String crCompId, String crHotelCode, String crTrnDt, int crInd, string GDSCode,int Sno,string LogDate)
       {
           // Does the same as crUpdateInvLat on the detail table, but also matches S_NO and
           // LOG_DT, so only one logged detail row is changed.
           crSql = " UPDATE YYINTT0103 SET";
           if (crInd == 1)
               crSql += " A_IND=1";
           else
               crSql += " A_IND=NULL";
           crSql += " WHERE COMPANY_ID=@COMPANY_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND TRN_DT=@TRN_DT AND S_NO=@S_NO AND LOG_DT=@LOG_DT";
           ExecuteSql(crSql, P("@COMPANY_ID", crCompId.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", GDSCode), P("@TRN_DT", crTrnDt), P("@S_NO", Sno), P("@LOG_DT", LogDate));
       }

       /// <summary>
       /// Returns the I_URL of the active row (A_IND=1) for the given method. When no row matches,
       /// the null from ExecuteScalar goes through Convert.ToString and comes back as an empty
       /// string, not null.
       /// </summary>
       public String crSelectPostURL(String crCompId,string crGDSCode,string crHotelCode,string crResMethod)
       {
           String crValue = String.Empty;
           crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID=@COMPANY_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND A_IND=1 AND I_METH=@I_METH";
           String strInitConStr = Convert.ToString(ExecuteScalarSql(crSql, P("@COMPANY_ID", crCompId.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", crGDSCode), P("@I_METH", crResMethod)));
           crValue = strInitConStr;
           return crValue;
       }

       /// <summary>
       /// Runs the same lookup as crSelectPostURL on the caller's command, so the command must
       /// already have an open connection.
       /// </summary>
       public String crSelectPostURLTran(String crCompId, string crGDSCode, string crHotelCode, string crResMethod,SqlCommand sCmd)
       {
           String crValue = String.Empty;
           crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID=@COMPANY_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND A_IND=1 AND I_METH=@I_METH";
           SetCommand(sCmd, crSql, P("@COMPANY_ID", crCompId.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", crGDSCode), P("@I_METH", crResMethod));
           String strInitConStr =  Convert.ToString(sCmd.ExecuteScalar()).ToString();
          
           crValue = strInitConStr;
           return crValue;
       }

       /// <summary>
       /// Adds one request row to the GDS log and returns its serial number, which later goes to
       /// UpdateGDSLog as crSNo.
       /// </summary>
       public int CreateGDSLog(String crCompId, string crGDSCode, string crHotelCode, string crLogDt, String crRqType, String crRqDesc,String crTknNo,string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2,string ArrDt,string DeptDt)
       {
           // Styles 101 and 108 give the server's clock as mm/dd/yyyy and hh:mi:ss joined by a
           // space; this text becomes RQ_DT.
           crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
           objDb.wsOpenConnection(crConString);
           String strTrnsDt = objDb.wsGetVal(crSql);
           objDb.wsCloseConnection();

           // Guest names are cut to 30 characters, so a 35-character name keeps its first 30; a
           // null name is left as it is and later stored as "" by P.
           if (GstNm1 != null)
           {
               if (GstNm1.Length > 30)
                   GstNm1 = GstNm1.Substring(0, 30);
           }

           if (GstNm2 != null)
           {
               if (GstNm2.Length > 30)
                   GstNm2 = GstNm2.Substring(0, 30);
           }

           // The next serial number is counted within company, hotel, channel and log date. If
           // rows 1, 2 and 3 exist it returns 4, and with no rows ISNULL turns the empty MAX into
           // 0, giving 1.
           crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM YYINTT0101 WHERE COMPANY_ID=@COMPANY_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND LOG_DT=@LOG_DT";
           int SNo = Convert.ToInt32(ExecuteScalarSql(crSql, P("@COMPANY_ID", crCompId.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", crGDSCode.Trim()), P("@LOG_DT", crLogDt.Trim())));
           crSql = "INSERT INTO YYINTT0101(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,B_ID,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT) VALUES (@COMPANY_ID,@CM_ID,@INT_HOTEL_ID,@LOG_DT,@S_NO,@RQ_TY,@RQ_DT,Left(@DES_1,200),@B_ID,GETDATE(),@ROOM_TY_ID,@RATE_TY_ID,@WEBREF_1,@G_NM1,@G_NM2,@A_DT,@D_DT)";
           // B_ID takes the first 10 characters of the token, or the whole of a shorter one.
           // Single quotes in the description become spaces, and SQL Left caps it at 200 characters.
           ExecuteSql(crSql, P("@COMPANY_ID", crCompId.Trim()), P("@CM_ID", crGDSCode.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@LOG_DT", crLogDt.Trim()), P("@S_NO", SNo), P("@RQ_TY", crRqType.Trim()), P("@RQ_DT", strTrnsDt), P("@DES_1", crRqDesc.Trim().Replace("'", " ")), P("@B_ID", crTknNo.Substring(0, Math.Min(10, crTknNo.Length))), P("@ROOM_TY_ID", strRmType), P("@RATE_TY_ID", strRateType), P("@WEBREF_1", strWebRef), P("@G_NM1", GstNm1), P("@G_NM2", GstNm2), P("@A_DT", ArrDt), P("@D_DT", DeptDt));
           return SNo;
       }

       /// <summary>
       /// Does the same work as CreateGDSLog, but all three statements run on the caller's command
       /// and so share its connection and any transaction on it.
       /// </summary>
       public int CreateGDSLogTran(String crCompId, string crGDSCode, string crHotelCode, string crLogDt, String crRqType, String crRqDesc, String crTknNo, string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt,SqlCommand sCmd)
       {
           crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
           String strTrnsDt ="";
           // Only the command text changes here, not the parameters; SetCommand clears them before
           // the serial-number query.
           sCmd.CommandText = crSql;
           strTrnsDt =  Convert.ToString(sCmd.ExecuteScalar());
           if (GstNm1 != null)
           {
               if (GstNm1.Length > 30)
                   GstNm1 = GstNm1.Substring(0, 30);
           }

           if (GstNm2 != null)
           {
               if (GstNm2.Length > 30)
                   GstNm2 = GstNm2.Substring(0, 30);
           }

           crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM YYINTT0101 WHERE COMPANY_ID=@COMPANY_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND LOG_DT=@LOG_DT";
           int SNo = 0;
           SetCommand(sCmd, crSql, P("@COMPANY_ID", crCompId.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", crGDSCode.Trim()), P("@LOG_DT", crLogDt.Trim()));
           SNo = Convert.ToInt32(sCmd.ExecuteScalar());
           crSql = "INSERT INTO YYINTT0101(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,B_ID,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT) VALUES (@COMPANY_ID,@CM_ID,@INT_HOTEL_ID,@LOG_DT,@S_NO,@RQ_TY,@RQ_DT,Left(@DES_1,200),@B_ID,GETDATE(),@ROOM_TY_ID,@RATE_TY_ID,@WEBREF_1,@G_NM1,@G_NM2,@A_DT,@D_DT)";
           // Unlike CreateGDSLog, this takes exactly the first 10 characters of the token for
           // B_ID.
           SetCommand(sCmd, crSql, P("@COMPANY_ID", crCompId.Trim()), P("@CM_ID", crGDSCode.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@LOG_DT", crLogDt.Trim()), P("@S_NO", SNo), P("@RQ_TY", crRqType.Trim()), P("@RQ_DT", strTrnsDt), P("@DES_1", crRqDesc.Trim().Replace("'", " ")), P("@B_ID", crTknNo.Substring(0, 10)), P("@ROOM_TY_ID", strRmType), P("@RATE_TY_ID", strRateType), P("@WEBREF_1", strWebRef), P("@G_NM1", GstNm1), P("@G_NM2", GstNm2), P("@A_DT", ArrDt), P("@D_DT", DeptDt));
           sCmd.ExecuteNonQuery(); ;
         
           return SNo;
       }

       /// <summary>
       /// Records the response against the log row made by CreateGDSLog. The row is matched on its
       /// serial number and on WEBREF_1 as well.
       /// </summary>
       public void UpdateGDSLog(String crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crResSts,String crResCode, String crResDesc, int crSNo,string WebRef1)
       {
           // A_IND is given the same value as R_STS. RS_DT uses the same server-time format as
           // RQ_DT, and DES_2 is capped at 200 characters after single quotes become spaces.
           crSql = "UPDATE YYINTT0101 SET RS_DT=CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),R_STS=@R_STS,A_ID=@A_ID" +
                   ",A_IND=@R_STS,DES_2=Left(@DES_2" +
                   ",200) WHERE COMPANY_ID=@COMPANY_ID AND  CM_ID=@CM_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND  LOG_DT=@LOG_DT AND S_NO=@S_NO  AND WEBREF_1=@WEBREF_1";
           ExecuteSql(crSql, P("@R_STS", crResSts), P("@A_ID", crResCode.Trim()), P("@DES_2", crResDesc.Trim().Replace("'", " ")), P("@COMPANY_ID", crCompId.Trim()), P("@CM_ID", crGDSCode), P("@INT_HOTEL_ID", crHotelCode.Trim()), P("@LOG_DT", crLogDt.Trim()), P("@S_NO", crSNo), P("@WEBREF_1", WebRef1));
       }

       /// <summary>
       /// Updates the stored booking row in one of three ways. With ResStatus false it rewrites the
       /// identifying columns and the user. With ResStatus true and crResUpd above 0 it sets only
       /// C_IND. Otherwise it saves the response text.
       /// </summary>
       public void UpdateGDSData(String crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, String crResData, String crUsrId, bool ResStatus,int crResUpd,int logSno, string webRef, int IsLocOffLine)
       {
           if (!ResStatus)
           {
               // The new CM_ID and INT_HOTEL_ID are the trimmed forms of the same values the WHERE
               // clause matches, so this step can strip padding from those stored columns.
               crSql = "UPDATE YYINTT0100 SET CM_ID=@NEW_CM_ID, INT_HOTEL_ID=@NEW_INT_HOTEL_ID, LOG_DT=@NEW_LOG_DT, C_BY=@C_BY,LOC_OFFLINE=@LOC_OFFLINE";

               // C_IND is always passed as a parameter, but it appears in the SQL only when
               // crResUpd is positive.
               if(crResUpd > 0) //To set C_IND based on Success response
                   crSql+=" ,C_IND=@C_IND";

               crSql += " WHERE COMPANY_ID=@COMPANY_ID AND  LOG_DT=@LOG_DT AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND S_NO=@S_NO";
               ExecuteSql(crSql, P("@NEW_CM_ID", crGDSCode.Trim()), P("@NEW_INT_HOTEL_ID", crHotelCode.Trim()), P("@NEW_LOG_DT", crLogDt), P("@C_BY", crUsrId.Trim()), P("@LOC_OFFLINE", IsLocOffLine), P("@C_IND", crResUpd), P("@COMPANY_ID", crCompId.Trim()), P("@LOG_DT", crLogDt.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", crGDSCode), P("@S_NO", crSNo));
           }
           else
           {
               if (crResUpd > 0) 
               {
                   crSql = "UPDATE YYINTT0100 SET C_IND=@C_IND WHERE COMPANY_ID=@COMPANY_ID AND  LOG_DT=@LOG_DT AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND S_NO=@S_NO";
                   ExecuteSql(crSql, P("@C_IND", crResUpd), P("@COMPANY_ID", crCompId.Trim()), P("@LOG_DT", crLogDt.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", crGDSCode), P("@S_NO", crSNo));
               }
               else
               {
                   // The response text is stored in DATA2 as UTF-8 bytes. This branch also
                   // requires WEBREF_1 to match.
                   byte[] btResData = System.Text.Encoding.UTF8.GetBytes(crResData);
                   SqlConnection crConInng = new SqlConnection(crConString);
                   crConInng.Open();
                   crSql = "UPDATE YYINTT0100 SET ";
                   // A crAInd of 0 leaves A_IND unchanged, while any other value overwrites it.
                   if (crAInd != 0)
                       crSql += " A_IND=@A_IND,";
                   crSql += " DATA2=@DATA2,C_IND=@C_IND WHERE COMPANY_ID=@COMPANY_ID AND CM_ID=@CM_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND LOG_DT=@LOG_DT AND WEBREF_1=@WEBREF_1 AND S_NO=@S_NO";
                   SqlCommand crResComm = new SqlCommand(crSql, crConInng);
                   if (crAInd != 0)
                       crResComm.Parameters.Add("@A_IND", crAInd);
                   crResComm.Parameters.Add("@DATA2", btResData);
                   crResComm.Parameters.Add("@C_IND", crResUpd);
                   crResComm.Parameters.Add("@LOC_OFFLINE", IsLocOffLine);
                   crResComm.Parameters.AddWithValue("@COMPANY_ID", crCompId.Trim());
                   crResComm.Parameters.AddWithValue("@CM_ID", crGDSCode.Trim());
                   crResComm.Parameters.AddWithValue("@INT_HOTEL_ID", crHotelCode ?? "");
                   crResComm.Parameters.AddWithValue("@LOG_DT", crLogDt ?? "");
                   crResComm.Parameters.AddWithValue("@WEBREF_1", webRef ?? "");
                   crResComm.Parameters.AddWithValue("@S_NO", crSNo);
                   crResComm.ExecuteNonQuery();
                   crConInng.Close();
               }
           }
       }

       /// <summary>
       /// Follows the same three branches as UpdateGDSData, but every statement runs on the
       /// caller's command.
       /// </summary>
       public void UpdateGDSDataTrans(String crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, String crResData, String crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine,SqlCommand sCmd)
       {
           if (!ResStatus)
           {
               crSql = "UPDATE YYINTT0100 SET CM_ID=@NEW_CM_ID, INT_HOTEL_ID=@NEW_INT_HOTEL_ID, LOG_DT=@NEW_LOG_DT, C_BY=@C_BY,LOC_OFFLINE=@LOC_OFFLINE";

               if (crResUpd > 0) //To set C_IND based on Success response
                   crSql += " ,C_IND=@C_IND";

               crSql += " WHERE COMPANY_ID=@COMPANY_ID AND  LOG_DT=@LOG_DT AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND S_NO=@S_NO";
               SetCommand(sCmd, crSql, P("@NEW_CM_ID", crGDSCode.Trim()), P("@NEW_INT_HOTEL_ID", crHotelCode.Trim()), P("@NEW_LOG_DT", crLogDt), P("@C_BY", crUsrId.Trim()), P("@LOC_OFFLINE", IsLocOffLine), P("@C_IND", crResUpd), P("@COMPANY_ID", crCompId.Trim()), P("@LOG_DT", crLogDt.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", crGDSCode), P("@S_NO", crSNo));
               sCmd.ExecuteNonQuery();
             
           }
           else
           {
               if (crResUpd > 0)
               {
                   crSql = "UPDATE YYINTT0100 SET C_IND=@C_IND WHERE COMPANY_ID=@COMPANY_ID AND  LOG_DT=@LOG_DT AND INT_HOTEL_ID=@INT_HOTEL_ID AND CM_ID=@CM_ID AND S_NO=@S_NO";
                   SetCommand(sCmd, crSql, P("@C_IND", crResUpd), P("@COMPANY_ID", crCompId.Trim()), P("@LOG_DT", crLogDt.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@CM_ID", crGDSCode), P("@S_NO", crSNo));
                   sCmd.ExecuteNonQuery();
                 
               }
               else
               {
                   byte[] btResData = System.Text.Encoding.UTF8.GetBytes(crResData);
                   crSql = "UPDATE YYINTT0100 SET ";
                   if (crAInd != 0) 
                       crSql += " A_IND=@A_IND,";

                   crSql += " DATA2=@DATA2,C_IND=@C_IND WHERE COMPANY_ID=@COMPANY_ID AND CM_ID=@CM_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND LOG_DT=@LOG_DT AND WEBREF_1=@WEBREF_1 AND S_NO=@S_NO";
                   // SetCommand clears the command's parameters, so A_IND, DATA2 and the others
                   // must be added after it, as they are here.
                   SetCommand(sCmd, crSql, P("@COMPANY_ID", crCompId.Trim()), P("@CM_ID", crGDSCode.Trim()), P("@INT_HOTEL_ID", crHotelCode), P("@LOG_DT", crLogDt), P("@WEBREF_1", webRef), P("@S_NO", crSNo));
                   if (crAInd != 0)
                       sCmd.Parameters.Add("@A_IND", crAInd);
                   sCmd.Parameters.Add("@DATA2", btResData);
                   sCmd.Parameters.Add("@C_IND", crResUpd);
                   sCmd.Parameters.Add("@LOC_OFFLINE", IsLocOffLine);
                   sCmd.ExecuteNonQuery();
                  
               }
           }
       }

       /// <summary>
       /// Clears A_IND and sets LOG_DT on the CR_GDS_DATA row found by company, location, GDS code
       /// and unique reference.
       /// </summary>
       public void UpdateGDSData(String crCompId,String crLocId,String crGDSUniqueId,String crLogDt,String strGdsData)
       {
           crSql = "UPDATE CR_GDS_DATA SET A_IND=NULL,LOG_DT=@LOG_DT WHERE COMPANY_ID=@COMPANY_ID AND  REF_LOC=@REF_LOC AND REF_GDS=@REF_GDS AND  WEBREF_1=@WEBREF_1";
           ExecuteSql(crSql, P("@LOG_DT", crLogDt), P("@COMPANY_ID", crCompId.Trim()), P("@REF_LOC", crLocId.Trim()), P("@REF_GDS", strGdsData), P("@WEBREF_1", crGDSUniqueId));
       }

       /// <summary>
       /// Sets A_IND to 2 on the CR_GDS_DATA row found by log date, GDS code, reference and serial
       /// number.
       /// </summary>
       public void UpdateGDSData(String crCompId, string crGDSUniqueId, string crLogDt, int sNo, string strGdsData)
       {
           crSql = "UPDATE CR_GDS_DATA SET A_IND=2  WHERE COMPANY_ID=@COMPANY_ID AND  LOG_DT=@LOG_DT AND REF_GDS=@REF_GDS AND WEBREF_1=@WEBREF_1 AND S_NO=@S_NO";
           ExecuteSql(crSql, P("@COMPANY_ID", crCompId.Trim()), P("@LOG_DT", crLogDt), P("@REF_GDS", strGdsData), P("@WEBREF_1", crGDSUniqueId), P("@S_NO", sNo));
       }

       /// <summary>
       /// Sets A_IND to 9 on the matching CR_GDS_LOG row and stores errMsg in DES_2, with no
       /// trimming and no length cap here.
       /// </summary>
       public void UpdateGDSLogData(String crCompId, String crLocId, String crGDSUniqueId, String crLogDt, String strGdsData,string errMsg)
       {
           crSql = "UPDATE CR_GDS_LOG SET A_IND=9,LOG_DT=@LOG_DT,DES_2=@DES_2 WHERE COMPANY_ID=@COMPANY_ID AND  LOC_ID=@LOC_ID AND G_CODE=@G_CODE AND  WEBREF_1=@WEBREF_1";
           ExecuteSql(crSql, P("@LOG_DT", crLogDt), P("@DES_2", errMsg), P("@COMPANY_ID", crCompId.Trim()), P("@LOC_ID", crLocId.Trim()), P("@G_CODE", strGdsData), P("@WEBREF_1", crGDSUniqueId));
       }

       /// <summary>
       /// Stamps UPDATE_DT on tariff rows named in a comma-separated list. Each batch's fields are
       /// split on '~'.
       /// </summary>
       public void UpdateForRateReSync(String crCompId, String rtUpdateData)
       {
           string[] data_Batches = rtUpdateData.Split(',');
           string[] data;
           string crRoomTyId = "", crRateTyId = "", crCurrCode = "", dtFromDt = "", crToDt = "";
           for (int iDataCount = 0; iDataCount < data_Batches.Length; iDataCount++)
           {
               // Empty batches, such as the one after a trailing comma, are skipped.
               if (data_Batches[iDataCount] != "")
               {
                   // Field 0 is not used, and fields 1 to 5 give room type, rate type, currency,
                   // from date and to date. Each non-empty batch must therefore have at least six
                   // fields, or the indexing throws. For example, "x~DLX~BAR~USD~d1~d2" updates
                   // the DLX/BAR/USD row for that date range.
                   data = data_Batches[iDataCount].Split('~');
                   crRoomTyId = data[1];
                   crRateTyId = data[2];
                   crCurrCode = data[3];
                   dtFromDt = data[4];
                   crToDt = data[5];
                   crSql = "UPDATE FO_ROOM_TYPE_TARIFF SET UPDATE_DT=GETDATE() WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID  AND RATE_TY_ID=@RATE_TY_ID AND CURRENCY_ID=@CURRENCY_ID" +
                       " AND FROM_DT=@FROM_DT AND TO_DT=@TO_DT";
                   // Each batch is a separate statement on its own connection, so a failure
                   // part-way leaves the earlier batches already updated.
                   ExecuteSql(crSql, P("@COMPANY_ID", crCompId), P("@ROOM_TY_ID", crRoomTyId), P("@RATE_TY_ID", crRateTyId), P("@CURRENCY_ID", crCurrCode), P("@FROM_DT", dtFromDt), P("@TO_DT", crToDt));
               }
           }
       }

       #region CommonLogFile for exceptions
       /// <summary>
       /// Writes error text to a single log file in a LogFile folder under the base directory,
       /// creating the folder and the file if they are missing.
       /// </summary>
       public void LogFileErr_1(String Logerrors)
       {
           string dirName = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
           String FilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHMasterSyncLogFile.txt";
           try
           {
               // The check-then-create steps run inside the lock so two threads cannot both find
               // the file missing and create it at once.
               lock (logFileLock)
               {
                   if (!Directory.Exists(dirName))
                   {
                       Directory.CreateDirectory(dirName);
                   }
                   if (!File.Exists(FilePath))
                   {
                       using (StreamWriter Log = File.CreateText(FilePath))
                       {
                           // A new file begins with its own last-write time and its path, followed
                           // by the text. Later entries begin with "Date :" and the current local
                           // time.
                           Log.WriteLine(File.GetLastWriteTime(FilePath) + Environment.NewLine + FilePath + Environment.NewLine + Logerrors);
                       }
                   }
                   else
                       File.AppendAllText(FilePath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
               }
           }
           catch (Exception ex)
           {
               // Any failure is rethrown as a new Exception whose message joins the original
               // message and stack trace.
               throw new Exception(ex.Message + ex.StackTrace);
           }
       }
       #endregion
    }
}
