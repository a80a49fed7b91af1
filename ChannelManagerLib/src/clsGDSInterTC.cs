/*
 * Reads channel settings for a hotel link from a SQL Server database, and writes request and
 * response logs, error entries and a text log file. Each database method builds its statement in
 * the public crSql field. All of them except the binary branch of UpdateGDSData run it through the
 * one objDb helper, opening and closing a connection around the work. crConString must be set
 * before any database method runs. CreateGDSLog returns the serial number that UpdateGDSLog later
 * needs, with the same log date and web reference, to find the row it completes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using EncryptDecypt;
using System.IO;

namespace ChannelManagerLib
{
    public class clsGDSInterTC
    {
        /// <summary>
        /// Shared by the query and log methods, which open it with crConString before their
        /// statements and close it afterwards on the normal path.
        /// </summary>
        clsDbUtil objDb = new clsDbUtil();

        /// <summary>
        /// Each crSelectInventory overload copies this object's connection string onto a new
        /// clsSyncInventoryTC and then returns null, whatever the arguments.
        /// </summary>
        public XmlDocument crSelectInventory(string crCompId, string crGDSCode, string crLocId, string crTokenNo)
        {
            clsSyncInventoryTC objCrp = new clsSyncInventoryTC();
            objCrp.crConString = crConString;
            XmlDocument xmldoc = null;

            return xmldoc;
        }


        public XmlDocument crSelectInventory(string crCompId, string crGDSCode, string crLocId, string crRmTy, string crTokenNo)
        {
            clsSyncInventoryTC objCrp = new clsSyncInventoryTC();
            objCrp.crConString = crConString;
            XmlDocument xmldoc = null;

            return xmldoc;
        }


        public XmlDocument crSelectInventory(string crCompId, string crGDSCode, string crLocId, string crFromDt, string crToDt, string crTokenNo)
        {
            clsSyncInventoryTC objCrp = new clsSyncInventoryTC();
            objCrp.crConString = crConString;
            XmlDocument xmldoc = null;

            return xmldoc;
        }

        public XmlDocument crSelectInventory(string crCompId, string crGDSCode, string crLocId, string crFromDt, string crToDt, string crRmType, string crTokenNo)
        {
            clsSyncInventoryTC objCrp = new clsSyncInventoryTC();
            objCrp.crConString = crConString;
            XmlDocument xmldoc = null;

            return xmldoc;
        }


        /// <summary>
        /// Builds a request URL from a base address plus query arguments stored per company, hotel,
        /// channel and method; returns an empty string when no argument rows match.
        /// </summary>
        public string crSelectPostURL_1(string crCompId, string crGDSCode, string HotelCode, string crResMethod)
        {

            string strPostURL = string.Empty;
            // Loads the argument rows; the AR_TY of each row decides below how it joins the URL.
            crSql = "SELECT * FROM YYINTM0109 WHERE COMPANY_ID='" + SqlText(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(HotelCode) + "'  AND CM_ID='" + SqlText(crGDSCode.Trim()) + "' AND I_METH='" + SqlText(crResMethod.Trim()) + "'";
            objDb.wsOpenConnection(crConString);
            DataTable dtbl = objDb.wsGetRows(crSql);

            // The password and API id both come from the YYINTM0105 row with A_IND=1 for this
            // hotel and channel.
            crSql = "SELECT G_PWD FROM YYINTM0105 WHERE COMPANY_ID='" + SqlText(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(HotelCode) + "'  AND CM_ID='" + SqlText(crGDSCode.Trim()) + "' AND A_IND=1";
            string strgpwd = objDb.wsGetVal(crSql);

            crSql = "SELECT A_ID FROM YYINTM0105 WHERE COMPANY_ID='" + SqlText(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(HotelCode) + "'  AND CM_ID='" + SqlText(crGDSCode.Trim()) + "' AND A_IND=1";
            string strApiid = objDb.wsGetVal(crSql);

            crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + SqlText(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(HotelCode) + "' AND CM_ID='" + SqlText(crGDSCode.Trim()) + "' AND A_IND=1 AND I_METH='" + SqlText(crResMethod.Trim()) + "'";
            string strgurl = objDb.wsGetVal(crSql);
            objDb.wsCloseConnection();





            // Rows are joined in the order the table returns them, and only a C row adds the base
            // URL and '?'. For example, with base U, API id 7 and rows C(A_NM=key), M(A_NM=mode,
            // AR_VAL=1), P(A_NM=pw), the result is "U?key=7&mode=1&pw=" followed by the password.
            // If an M row comes first, the text starts with '&' and has no base.
            for (int j = 0; j < dtbl.Rows.Count; j++)
            {
                if (dtbl.Rows[j]["AR_TY"].ToString().Trim() == "C")
                {
                    strPostURL = strPostURL + strgurl;
                    strPostURL = strPostURL + "?" + dtbl.Rows[j]["A_NM"].ToString().Trim() + "=" + strApiid.Trim();
                }
                else if (dtbl.Rows[j]["AR_TY"].ToString().Trim() == "M")
                {
                    strPostURL = strPostURL + "&" + dtbl.Rows[j]["A_NM"].ToString().Trim() + "=" + dtbl.Rows[j]["AR_VAL"].ToString().Trim();
                }
                else if (dtbl.Rows[j]["AR_TY"].ToString().Trim() == "P")
                {
                    strPostURL = strPostURL + "&" + dtbl.Rows[j]["A_NM"].ToString().Trim() + "=" + strgpwd;
                }
            }

            return strPostURL;
        }

        /// <summary>
        /// Inserts one request log row and returns its serial number within the company, hotel,
        /// channel and log date.
        /// </summary>
        public int CreateGDSLog(string crCompId, string crGDSCode, string crHotelCode,
            string crLogDt, string crRqType, string crRqDesc, string crTknNo,
            string strRmType, string strRateType, string strWebRef,
            string GstNm1, string GstNm2, string ArrDt, string DeptDt)
        {
            string token = "";
            // Reads the server clock as mm/dd/yyyy hh:mi:ss (styles 101 and 108), which is stored
            // as RQ_DT.
            crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
            objDb.wsOpenConnection(crConString);

            string strCDt = objDb.wsGetVal(crSql);

            // Cut to the first 30 characters; shorter names pass unchanged. The token is cut to 10
            // characters the same way.
            if (GstNm2.Length > 30)
                GstNm2 = GstNm2.Substring(0, 30);


            if (crTknNo.Length > 10)
                token = crTknNo.Substring(0, 10);
            else
                token = crTknNo;

            // Next serial is the highest existing S_NO plus one, or 1 when the date has no rows
            // yet; with serials 1 to 4 already stored it yields 5.
            crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM YYINTT0101 WHERE COMPANY_ID='" + SqlText(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(crHotelCode) + "' AND CM_ID='" + SqlText(crGDSCode.Trim()) + "' AND LOG_DT='" + SqlText(crLogDt.Trim()) + "'";

            int recordCount = objDb.wsGetInt(crSql);

            // The description has its quotes replaced by spaces, not doubled, and SQL LEFT keeps
            // its first 200 characters.
            crSql = "INSERT INTO YYINTT0101(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,B_ID,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT) VALUES ('" + SqlText(crCompId.Trim()) + "','" + SqlText(crGDSCode.Trim()) + "','" + SqlText(crHotelCode) + "','" + SqlText(crLogDt.Trim()) + "'," + recordCount + ",'" + SqlText(crRqType.Trim()) + "','" + SqlText(strCDt) + "',Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),'" + SqlText(token) + "',GETDATE(),'" + SqlText(strRmType) + "','" + SqlText(strRateType) + "','" + SqlText(strWebRef) + "','" + SqlText(GstNm1) + "','" + SqlText(GstNm2) + "','" + SqlText(ArrDt) + "','" + SqlText(DeptDt) + "')";

            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
            return recordCount;
        }


        /// <summary>
        /// Completes a log row made by CreateGDSLog. The row is matched by serial and web
        /// reference, so both must be the values used at creation.
        /// </summary>
        public void UpdateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crResSts, string crResCode, string crResDesc, int crSNo, string WebRef1)
        {
            // crResSts is written to both R_STS and A_IND, and the response text is cut to 200
            // characters like the request description.
            crSql = "UPDATE YYINTT0101 SET RS_DT=CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),R_STS=" + crResSts + ",A_ID='" + SqlText(crResCode.Trim()) + "',A_IND=" + crResSts + ",DES_2=Left('" + crResDesc.Trim().Replace("'", " ") + "',200) WHERE COMPANY_ID='" + SqlText(crCompId.Trim()) + "' AND  CM_ID='" + SqlText(crGDSCode) + "' AND INT_HOTEL_ID='" + SqlText(crHotelCode.Trim()) + "' AND  LOG_DT='" + SqlText(crLogDt.Trim()) + "' AND S_NO=" + crSNo + "  AND WEBREF_1='" + SqlText(WebRef1) + "'";
            objDb.wsOpenConnection(crConString);
            objDb.wsInsert(crSql);
            objDb.wsCloseConnection();
        }



        /// <summary>
        /// Updates one YYINTT0100 row, matched by company, channel, hotel, log date and serial,
        /// along one of three paths chosen by ResStatus and crResUpd.
        /// </summary>
        public void UpdateGDSData(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData, string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine)
        {
            // Failure path: rewrites the key columns, creator and offline flag, and adds C_IND
            // only when crResUpd is positive.
            if (!ResStatus)
            {
                crSql = "UPDATE YYINTT0100 SET CM_ID='" + SqlText(crGDSCode.Trim()) + "', INT_HOTEL_ID='" + SqlText(crHotelCode.Trim()) + "', LOG_DT='" + SqlText(crLogDt) + "', C_BY='" + SqlText(crUsrId.Trim()) + "',LOC_OFFLINE=" + IsLocOffLine;

                if (crResUpd > 0)
                    crSql += " ,C_IND=" + crResUpd;

                crSql += " WHERE COMPANY_ID='" + SqlText(crCompId.Trim()) + "' AND  LOG_DT='" + SqlText(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(crHotelCode) + "' AND CM_ID='" + SqlText(crGDSCode) + "' AND S_NO=" + crSNo;
                objDb.wsOpenConnection(crConString);
                objDb.wsInsert(crSql);
                objDb.wsCloseConnection();
            }
            else
            {
                // Success with a positive crResUpd only changes C_IND and leaves the stored data
                // alone.
                if (crResUpd > 0)
                {
                    crSql = "UPDATE YYINTT0100 SET C_IND=" + crResUpd + " WHERE COMPANY_ID='" + SqlText(crCompId.Trim()) + "' AND  LOG_DT='" + SqlText(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(crHotelCode) + "' AND CM_ID='" + SqlText(crGDSCode) + "' AND S_NO=" + crSNo;
                    objDb.wsOpenConnection(crConString);
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();
                }
                else
                {

                    // Success with crResUpd of zero or less stores the response as UTF-8 bytes in
                    // DATA2 through parameters. It uses its own SqlConnection, and this branch
                    // also matches on WEBREF_1. A null crResData makes GetBytes throw.
                    byte[] xmlBytes = System.Text.Encoding.UTF8.GetBytes(crResData);

                    SqlConnection myConnection = new SqlConnection(crConString);

                    myConnection.Open();


                    crSql = "UPDATE YYINTT0100 SET ";
                    // A_IND is only written when crAInd is non-zero, so zero keeps the existing
                    // value; the parameter is added under the same test.
                    if (crAInd != 0)
                        crSql += " A_IND=@A_IND,";

                    crSql += " DATA2=@DATA2,C_IND=@C_IND WHERE COMPANY_ID='" + SqlText(crCompId.Trim()) + "' AND CM_ID='" + SqlText(crGDSCode.Trim()) + "' AND INT_HOTEL_ID='" + SqlText(crHotelCode) + "' AND LOG_DT='" + SqlText(crLogDt) + "' AND WEBREF_1='" + SqlText(webRef) + "' AND S_NO=" + crSNo;
                    SqlCommand cmdSql = new SqlCommand(crSql, myConnection);
                    if (crAInd != 0)
                        cmdSql.Parameters.Add("@A_IND", crAInd);
                    cmdSql.Parameters.Add("@DATA2", xmlBytes);
                    cmdSql.Parameters.Add("@C_IND", crResUpd);
                    cmdSql.Parameters.Add("@LOC_OFFLINE", IsLocOffLine);
                    cmdSql.ExecuteNonQuery();
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Writes an error row stamped with the server time.
        /// </summary>
        public void CreateErrLog(string crCompId, string crUId, string crErrDesc)
        {
            try
            {
                crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
                objDb.wsOpenConnection(crConString);
                string strCDt = objDb.wsGetVal(crSql);

                // Quotes in the error text are removed rather than doubled, unlike the other
                // fields.
                crSql = "INSERT INTO CR_LOG(COMPANY_ID,U_ID,L_DT,L_D1) VALUES ('" + SqlText(crCompId.Trim()) + "','" + SqlText(crUId.Trim()) + "','" + SqlText(strCDt) + "','" + crErrDesc.Replace("'", "") + "')";

                objDb.wsInsert(crSql);
                objDb.wsCloseConnection();
            }
            catch (Exception ex)
            {

            }


        }

        /// <summary>
        /// Writes a message to LogFile/iHMasterSyncLogFile.txt under the application base
        /// directory, creating the folder and file as needed.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {

            string myFolder = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string myFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHMasterSyncLogFile.txt";

            try
            {
                if (!Directory.Exists(myFolder))
                    Directory.CreateDirectory(myFolder);
                if (!File.Exists(myFilePath))
                {
                    // A new file begins with its own last-write time and path, followed by the
                    // message.
                    using (StreamWriter sr = File.CreateText(myFilePath))
                    {
                        sr.WriteLine(File.GetLastWriteTime(myFilePath) + Environment.NewLine + myFilePath + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    // Later calls append "Date :" with the local time, a line break and the
                    // message.
                    File.AppendAllText(myFilePath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }

            }
            catch (Exception ex)
            {
                // Rethrows any I/O failure as a plain Exception whose message carries the original
                // message and stack trace.
                throw new Exception(ex.Message + ex.StackTrace);
            }

        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, turning O'Neil
        /// into O''Neil. Null stays null, which concatenates as an empty literal.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public string crSql = string.Empty;
        /// <summary>
        /// Connection string used by every database method. It is copied onto objects made in
        /// crSelectInventory and is never checked before use.
        /// </summary>
        public string crConString { get => con; set => con = value; }

        string con;
    }
}
