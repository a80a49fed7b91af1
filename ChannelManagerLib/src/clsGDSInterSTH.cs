/*
 * Reads and writes the channel tables YYINTM0102, YYINTT0100, YYINTT0101, YYINTT0102 and
 * YYINTT0103 by building SQL text and running it, and passes inventory requests on to
 * GetInventorySTH. Most operations come in two forms. The plain form opens and closes a connection
 * through the shared objDb helper using crConString, which must be set first. The "Trans" form
 * runs on a caller-supplied SqlCommand, so the caller owns that command's connection and any
 * transaction. CreateGDSLog or CreateGDSLogTrans returns the S_NO of the log row it inserts, and
 * UpdateGDSLog needs that S_NO to find the same row again. Each method except crSelectInventory
 * leaves its last statement in crSql.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace ChannelManagerLib
{
    public class clsGDSInterSTH
    {
        /// <summary>
        /// Connection string used by every method that does not take an SqlCommand. It is also
        /// copied into GetInventorySTH by crSelectInventory.
        /// </summary>
        public string crConString { get; set; }
        /// <summary>
        /// Holds the SQL text most recently built. Each call overwrites it before running the
        /// statement.
        /// </summary>
        public string crSql = string.Empty;

        /// <summary>
        /// A single helper is shared by all the plain methods, and each of them opens it before its
        /// statements and closes it after.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();

        public clsGDSInterSTH()
        {
        }

        /// <summary>
        /// Returns I_URL from the row with A_IND=1 whose company, hotel, CM_ID and I_METH match.
        /// Only the company id is trimmed, so the other arguments must match the stored text
        /// exactly, trailing spaces included.
        /// </summary>
        public string crSelectPostURL(string crCompId, string crGDSCode, string crHotelCode, string crResMethod)

        {
            string strGDSURL = string.Empty;

            crSql = "SELECT I_URL" +
                " FROM YYINTM0102 " +
                " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND I_METH='" + crResMethod + "'";


            objDb.wsOpenConnection(crConString);
            string strGDSURLRes = objDb.wsGetVal(crSql);
            objDb.wsCloseConnection();

            strGDSURL = strGDSURLRes;
            return strGDSURL;
        }

        /// <summary>
        /// Runs the same lookup on the caller's command by replacing its CommandText.
        /// Convert.ToString turns both "no row" (null) and DBNull into an empty string.
        /// </summary>
        public string crSelectPostURLTrans(string crCompId, string crGDSCode, string crHotelCode, string crResMethod, SqlCommand sCmd)

        {
            string strGDSURL = string.Empty;

            crSql = "SELECT I_URL" +
                " FROM YYINTM0102 " +
                " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND I_METH='" + crResMethod + "'";

            sCmd.CommandText = crSql;
            string strGDSURLRes = Convert.ToString(sCmd.ExecuteScalar());

            strGDSURL = strGDSURLRes;
            return strGDSURL;
        }


        /// <summary>
        /// Inserts one request log row and returns its serial number. Numbers restart per company,
        /// hotel, CM_ID and LOG_DT: if that day already has S_NO 1 to 3, the new row gets 4, and if
        /// it has none, ISNULL gives 0+1=1.
        /// </summary>
        public int CreateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo, string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt)
        {
            // Reads the server clock as text in style 101 plus 108 (mm/dd/yyyy hh:mi:ss), which is
            // stored in RQ_DT. C_DT gets GETDATE() directly in the insert.
            crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
            objDb.wsOpenConnection(crConString);
            string crRsDt = objDb.wsGetVal(crSql);
            // The 30-character cut is made before quotes are doubled, so a name containing quotes
            // can still be longer than 30 characters in the statement.
            if(GstNm2.Length > 30)
                GstNm2 = GstNm2.Substring(0,30);
            // Doubling single quotes keeps each name inside its SQL string literal. A null GstNm1
            // is skipped here and concatenates as empty text.
            if (GstNm1 != null)
                GstNm1 = GstNm1.Replace("'", "''");
            GstNm2 = GstNm2.Replace("'", "''");

            // The next serial number is MAX(S_NO)+1 over the same four key columns the insert
            // writes.
            crSql = "SELECT ISNULL(MAX(S_NO),0) +1" +
                    " FROM YYINTT0101 " +
                    " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode.Trim() + "' AND LOG_DT='" + crLogDt.Trim() + "'";

            int crMaxSNoRes = objDb.wsGetInt(crSql);

            // The description is trimmed, its quotes turned into spaces, and cut to 200 characters
            // by LEFT on the server.
            crSql = "INSERT INTO YYINTT0101" +
                    "(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,B_ID,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT)" +
                    " VALUES ('" + crCompId.Trim() + "','" + crGDSCode.Trim() + "','" + crHotelCode + "','" + crLogDt.Trim() + "'," + crMaxSNoRes + ",'" +
                    crRqType.Trim() + "','" + crRsDt + "',Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),'" + crTknNo + "',GETDATE(),'" + strRmType + "','" + strRateType + "','" + strWebRef + "','" + GstNm1 + "','" + GstNm2 + "','" + ArrDt + "','" + DeptDt + "')";
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();

            return crMaxSNoRes;
        }

        /// <summary>
        /// Does the same three steps (clock read, next S_NO, insert) one after another on sCmd, so
        /// they share whatever connection and transaction the caller attached to it.
        /// </summary>
        public int CreateGDSLogTrans(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo, string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt, SqlCommand sCmd)
        {
            crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
            var crRsDt = "";
            sCmd.CommandText = crSql;
            crRsDt = Convert.ToString(sCmd.ExecuteScalar());
            if (GstNm2.Length > 30)
                GstNm2 = GstNm2.Substring(0, 30);
            if (GstNm1 != null)
                GstNm1 = GstNm1.Replace("'", "''");
            GstNm2 = GstNm2.Replace("'", "''");

            crSql = "SELECT ISNULL(MAX(S_NO),0) +1" +
                    " FROM YYINTT0101 " +
                    " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode.Trim() + "' AND LOG_DT='" + crLogDt.Trim() + "'";

            int crMaxSNoRes = 0;
            sCmd.CommandText = crSql;
            // Convert.ToInt32 unboxes the scalar. ISNULL in the query ensures a number comes back
            // even when no rows exist.
            crMaxSNoRes = Convert.ToInt32(sCmd.ExecuteScalar());

            crSql = "INSERT INTO YYINTT0101" +
                    "(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,B_ID,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT)" +
                    " VALUES ('" + crCompId.Trim() + "','" + crGDSCode.Trim() + "','" + crHotelCode + "','" + crLogDt.Trim() + "'," + crMaxSNoRes + ",'" +
                    crRqType.Trim() + "','" + crRsDt + "',Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),'" + crTknNo + "',GETDATE(),'" + strRmType + "','" + strRateType + "','" + strWebRef + "','" + GstNm1 + "','" + GstNm2 + "','" + ArrDt + "','" + DeptDt + "')";

            sCmd.CommandText = crSql;
            sCmd.ExecuteNonQuery();

            return crMaxSNoRes;
        }

        /// <summary>
        /// Writes the response onto the log row found by its key, the S_NO from CreateGDSLog and
        /// the same WEBREF_1 given at insert. crResSts is stored in both R_STS and A_IND, and the
        /// description is cut to 200 characters like DES_1.
        /// </summary>
        public void UpdateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crResSts, string crResCode, string crResDesc, int crSNo, string WebRef1)
        {
            crSql = "UPDATE YYINTT0101" +
                    " SET RS_DT=CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),R_STS=" + crResSts + ",A_ID='" + crResCode.Trim() + "',A_IND=" + crResSts +
                    ",DES_2=Left('" + crResDesc.Trim().Replace("'", " ") + "',200)" +
                    " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  CM_ID='" + crGDSCode + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() + "' AND  LOG_DT='" + crLogDt.Trim() + "'" +
                    " AND S_NO=" + crSNo + "  AND WEBREF_1='" + WebRef1 + "'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// Sets A_IND to 1 only when crInd is 1. Any other value, such as 0 or 2, sets it to NULL.
        /// Every YYINTT0102 row for that company, hotel, CM_ID and TRN_DT is affected.
        /// </summary>
        public void crUpdateInvLat(string crCompId, string crHotelCode, string crTrnDt, int crInd, string GDSCode)
        {
            crSql = " UPDATE YYINTT0102 SET";
            if (crInd == 1)
                crSql += " A_IND=1";
            else
                crSql += " A_IND=NULL";
            crSql = crSql + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + GDSCode + "' AND TRN_DT= '" + crTrnDt + "'";

            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// Same flag rule as crUpdateInvLat, but on YYINTT0103 and narrowed to one S_NO and LOG_DT.
        /// </summary>
        public void crUpdateInvLatDetails(string crCompId, string crHotelCode, string crTrnDt, int crInd, string GDSCode, int Sno, string LogDate)
        {
            crSql = " UPDATE YYINTT0103 SET";
            if (crInd == 1)
                crSql += " A_IND=1";
            else
                crSql += " A_IND=NULL";
            crSql = crSql + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + GDSCode + "' AND TRN_DT= '" + crTrnDt + "' AND S_NO=" + Sno + " AND LOG_DT='" + LogDate + "'";

            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }

        /// <summary>
        /// Chooses one of three updates on YYINTT0100. With ResStatus false it rewrites the
        /// identifying columns, C_BY and LOC_OFFLINE, and also C_IND when crResUpd &gt; 0. With
        /// ResStatus true and crResUpd &gt; 0 it sets only C_IND. Otherwise it stores crResData in
        /// DATA2 and also requires WEBREF_1 to match.
        /// </summary>
        public void UpdateGDSData(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData, string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine)
        {
            if (ResStatus == false)
            {
                crSql = "UPDATE YYINTT0100 SET CM_ID='" + crGDSCode.Trim() + "', INT_HOTEL_ID='" + crHotelCode.Trim() + "'" +
                    ", LOG_DT='" + crLogDt + "', C_BY='" + crUsrId.Trim() + "',LOC_OFFLINE=" + IsLocOffLine + "";

                // C_IND is only written when crResUpd is positive, so 0 or a negative value leaves
                // the stored value unchanged on this path.
                if (crResUpd > 0)
                    crSql = crSql + " ,C_IND=" + crResUpd;

                crSql = crSql + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  LOG_DT='"
                    + crLogDt.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND S_NO=" + crSNo;


                objDb.wsOpenConnection(crConString);
                objDb.wsInsert(crSql);
                objDb.wsCloseConnection();
            }
            else
            {
                if (crResUpd > 0)
                {
                    crSql = "UPDATE YYINTT0100 SET C_IND=" + crResUpd +
                        " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  LOG_DT='"
                        + crLogDt.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND S_NO=" + crSNo;

                    objDb.wsOpenConnection(crConString);
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();
                }
                else
                {
                    // DATA2 receives the UTF-8 bytes of the response text. Encoding.GetBytes
                    // throws on a null string, so crResData must not be null here.
                    byte[] bytes = Encoding.UTF8.GetBytes(crResData);

                    // This branch uses its own SqlConnection instead of objDb so the statement can
                    // carry parameters, including the byte array.
                    SqlConnection icmConnection = new SqlConnection(crConString);
                    icmConnection.Open();

                    crSql = "UPDATE YYINTT0100 SET ";

                    // A_IND is written only for a nonzero crAInd, so 0 keeps the stored value. The
                    // trailing comma joins it to the DATA2 assignment that follows.
                    if (crAInd != 0)
                        crSql += " A_IND=@A_IND,";

                    crSql += " DATA2=@DATA2,C_IND=@C_IND" +
                        " WHERE COMPANY_ID=@COMPANY_ID AND CM_ID=@CM_ID AND INT_HOTEL_ID=@INT_HOTEL_ID AND LOG_DT=@LOG_DT AND WEBREF_1=@WEBREF_1 AND S_NO=@S_NO";

                    using (SqlCommand objSqlCommand = new SqlCommand(crSql, icmConnection))
                    {
                        if (crAInd != 0)
                            objSqlCommand.Parameters.Add("@A_IND", crAInd);
                        objSqlCommand.Parameters.Add("@DATA2", bytes);
                        // This branch runs only when crResUpd <= 0, so C_IND is set to that zero
                        // or negative value.
                        objSqlCommand.Parameters.Add("@C_IND", crResUpd);
                        objSqlCommand.Parameters.Add("@LOC_OFFLINE", IsLocOffLine);
                        objSqlCommand.Parameters.Add("@COMPANY_ID", crCompId.Trim());
                        objSqlCommand.Parameters.Add("@CM_ID", crGDSCode.Trim());
                        // A null hotel, log date or web reference is sent as an empty string,
                        // which matches only rows holding '' in that column.
                        objSqlCommand.Parameters.Add("@INT_HOTEL_ID", crHotelCode ?? string.Empty);
                        objSqlCommand.Parameters.Add("@LOG_DT", crLogDt ?? string.Empty);
                        objSqlCommand.Parameters.Add("@WEBREF_1", webRef ?? string.Empty);
                        objSqlCommand.Parameters.Add("@S_NO", crSNo);

                        objSqlCommand.ExecuteNonQuery();
                    }

                    // The using block disposes the command, and the connection is closed
                    // explicitly afterwards.
                    icmConnection.Close();
                }
            }
        }

        /// <summary>
        /// Follows the same three paths as UpdateGDSData, but runs each statement on the caller's
        /// sCmd.
        /// </summary>
        public void UpdateGDSDataTrans(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData, string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine, SqlCommand sCmd)
        {
            if (ResStatus == false)
            {
                crSql = "UPDATE YYINTT0100 SET CM_ID='" + crGDSCode.Trim() + "', INT_HOTEL_ID='" + crHotelCode.Trim() + "'" +
                    ", LOG_DT='" + crLogDt + "', C_BY='" + crUsrId.Trim() + "',LOC_OFFLINE=" + IsLocOffLine + "";

                if (crResUpd > 0)
                    crSql = crSql + " ,C_IND=" + crResUpd;

                crSql = crSql + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  LOG_DT='"
                    + crLogDt.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND S_NO=" + crSNo;


                // On the two text-only paths the parameters already on sCmd are not cleared, so
                // any left from earlier use stay attached.
                sCmd.CommandText = crSql;
                sCmd.ExecuteNonQuery();
            }
            else
            {
                if (crResUpd > 0)
                {
                    crSql = "UPDATE YYINTT0100 SET C_IND=" + crResUpd +
                        " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  LOG_DT='"
                        + crLogDt.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND S_NO=" + crSNo;

                    sCmd.CommandText = crSql;
                    sCmd.ExecuteNonQuery();
                }
                else
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(crResData);

                    // Unlike UpdateGDSData, this DATA2 statement puts the key values into the
                    // WHERE clause as literal text. Only A_IND, DATA2 and C_IND are sent as
                    // parameters.
                    crSql = "UPDATE YYINTT0100 SET ";

                    if (crAInd != 0)
                        crSql += " A_IND=@A_IND,";

                    crSql += " DATA2=@DATA2,C_IND=@C_IND" +
                        " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND CM_ID='" + crGDSCode.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND LOG_DT='" + crLogDt + "' AND WEBREF_1='" + webRef + "' AND S_NO=" + crSNo;

                    sCmd.CommandText = crSql;
                    // Clearing first means parameters from an earlier statement on the shared
                    // command cannot collide with the names added next.
                    sCmd.Parameters.Clear();
                    if (crAInd != 0)
                        sCmd.Parameters.Add("@A_IND", crAInd);
                    sCmd.Parameters.Add("@DATA2", bytes);
                    sCmd.Parameters.Add("@C_IND", crResUpd);
                    sCmd.Parameters.Add("@LOC_OFFLINE", IsLocOffLine);
                    sCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates a GetInventorySTH, gives it this instance's connection string and returns
        /// whatever string its crInvSTH produces for the company, CM_ID, hotel and strFullInv.
        /// </summary>
        public string crSelectInventory(string crCompId, string crGDSCode, string crHotelCode, string crTokenNo, string strFullInv)
        {

            GetInventorySTH objInvSTH = new GetInventorySTH();
            objInvSTH.crConString = crConString;
            string crInv = objInvSTH.crInvSTH(crCompId, crGDSCode, crHotelCode, strFullInv);

            return crInv;
        }
    }
}
