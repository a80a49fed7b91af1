/*
 * Builds and runs SQL for a link between a channel manager and a distribution channel. It flags
 * inventory rows as sent, looks up the active post URL for a request method, writes a numbered
 * request log and records the response against it, and stores response data on the matching header
 * row. Inventory fetching and deletion go to clsSyncInventorySNX, and the rate methods create
 * clsSyncRateSNX objects that carry this instance's connection string and child age limits. Every
 * SQL statement built here is assembled in the shared crSql field, with most text values passed
 * through SqlStr. Methods without a Trans suffix open and close a connection on each call, while
 * the Trans variants run every statement on the caller's SqlCommand and never open or close it.
 */
using System;

namespace ChannelManagerLib
{
    /// <summary>
    /// Calls on one instance share crSql and the single objDb helper, and each method overwrites
    /// crSql, so after a call it holds the last statement that method built.
    /// </summary>
    public class clsGDSInterSNX
  {
        #region "Common Variables" 
        //To store the connection strings
        public string crConString { get; set; }
        // For Internatonal GDS child age limit details.
        public string crChAgeLmt1_Intr { get; set; }
        /// <summary>
        /// The three limits are copied unchanged onto each clsSyncRateSNX created by the
        /// crSelectRate overloads, and nothing here parses or checks them.
        /// </summary>
        public string crChAgeLmt2_Intr { get; set; }
        public string crChAgeLmt3_Intr { get; set; }
        //To store the query string 
        public string crSql = string.Empty;
        #endregion

        //objDb is Object of Db Utility Class
        clsDbUtil objDb = new clsDbUtil();

        //Escapes a value placed inside a quoted SQL string literal
        private static string SqlStr(string value)
        {
            // Doubles each apostrophe so the value stays inside its quoted literal, e.g. it's
            // becomes it''s. Null is returned as null, which C# concatenation writes as nothing,
            // so a null argument ends up compared with or stored as ''.
            return value == null ? null : value.Replace("'", "''");
        }

        //To delete the Invetory records sent to the GDS
        public void delInvRec(string crCompId, string crGDSCode, string crLocId)
        {

            // The helper gets this instance's connection string before the call, so the delete
            // runs against the same database as the rest of this class.
            clsSyncInventorySNX syncInv = new clsSyncInventorySNX();
            syncInv.crConString = crConString;
            syncInv.delInvRec(crCompId, crGDSCode, crLocId);
        }

        //To Get inventory to be sent to the GDS
        public System.Xml.XmlDocument crSelectInventory(string crCompId, string crGDSCode, string crLocId, string crTokenNo)
        {

            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

            clsSyncInventorySNX syncInv = new clsSyncInventorySNX();
            syncInv.crConString = crConString;
            // The helper returns inventory as an XML string. Null or "" leaves xDoc as an empty
            // document whose DocumentElement is null, while malformed text makes LoadXml throw
            // XmlException.
            string strXmlInv = syncInv.crInvSNX(crCompId, crGDSCode, crLocId, crTokenNo);
            if (strXmlInv != null && strXmlInv != "") xDoc.LoadXml(strXmlInv);

            return xDoc;
        }

        //To Update the Inventory flag.
        public void crUpdateInvLat(string crCompId, string crHotelCode, string crTrnDt, int crInd, string GDSCode)
        {
            // crInd 1 writes A_IND=1, and any other value (0, 2, -1) clears it to NULL. Only
            // crCompId is trimmed, and a null crCompId throws at Trim. Hotel code, channel code
            // and date must match the stored text exactly.
            crSql = " UPDATE YYINTT0102 SET";

            if (crInd == 1) crSql += " A_IND=1";
            else crSql += " A_IND=NULL";

            crSql += " WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(GDSCode) + "' AND TRN_DT= '" + SqlStr(crTrnDt) + "'";

            objDb.wsOpenConnection(crConString);

            objDb.wsInsert(crSql);

            objDb.wsCloseConnection(); 
        }

        public void crUpdateInvLatDetails(string crCompId, string crHotelCode, string crTrnDt, int crInd, string GDSCode, int Sno, string LogDate)
        {
            // Same flag rule as crUpdateInvLat, applied to YYINTT0103 and narrowed further by
            // serial and log date. Sno is an int, so it is appended without quotes.
            crSql = " UPDATE YYINTT0103 SET";

            if (crInd == 1) crSql += " A_IND=1";
            else crSql += " A_IND=NULL";

            crSql += " WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(GDSCode) + "' AND TRN_DT= '" + SqlStr(crTrnDt) + "' AND S_NO=" + Sno + " AND LOG_DT='" + SqlStr(LogDate) + "'";
              
            objDb.wsOpenConnection(crConString);

            objDb.wsInsert(crSql);

            objDb.wsCloseConnection();

        }

        public System.Xml.XmlDocument crSelectInventory(string crCompId, string crGDSCode, string crLocId, string crTokenNo,bool crDown)
        {
            clsSyncInventorySNX syncInv = new clsSyncInventorySNX();
            syncInv.crConString = crConString;

            System.Xml.XmlDocument xDoc = null;

            return xDoc;
        }
        public System.Xml.XmlDocument crSelectInventory(string crCompId, string crGDSCode, string crLocId, string crRmTy, string crTokenNo)
        {
            clsSyncInventorySNX syncInv = new clsSyncInventorySNX();
            syncInv.crConString = crConString;

            System.Xml.XmlDocument xDoc = null;

            return xDoc;
        }
        public System.Xml.XmlDocument crSelectInventory(string crCompId, string crGDSCode, string crLocId, string crFromDt, string crToDt, string crTokenNo)
        {
            clsSyncInventorySNX syncInv = new clsSyncInventorySNX();
            syncInv.crConString = crConString;

            System.Xml.XmlDocument xDoc = null;

            return xDoc;
        }

        public System.Xml.XmlDocument crSelectInventory(string crCompId, string crGDSCode, string crLocId, string crFromDt, string crToDt, string crRmType, string crTokenNo)
        {
            clsSyncInventorySNX syncInv = new clsSyncInventorySNX();
            syncInv.crConString = crConString;

            System.Xml.XmlDocument xDoc = null;

            return xDoc;
        }

        public System.Xml.XmlDocument crSelectRate(string crCompId, string crGDSCode, string crLocId, string dtRtUDt, string crTokenNo,bool IsFullLd)
        {
            clsSyncRateSNX syncInv = new clsSyncRateSNX();

            System.Xml.XmlDocument xDoc = null;
            string strXmlInv = "";
            syncInv.crConString = crConString;
            syncInv.crChildAgeLmt1 = crChAgeLmt1_Intr;
            syncInv.crChildAgeLmt2 = crChAgeLmt2_Intr;
            syncInv.crChildAgeLmt3 = crChAgeLmt3_Intr;	  
            if (strXmlInv != null && strXmlInv != "")
            {
                xDoc = new System.Xml.XmlDocument();
                xDoc.LoadXml(strXmlInv);
            }

            return xDoc;
        }

        public System.Xml.XmlDocument crSelectRate(string crCompId, string crGDSCode, string crLocId, string crFromDt, string crToDt, string crTokenNo)
        {
            clsSyncRateSNX syncInv = new clsSyncRateSNX();
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

            syncInv.crConString = crConString;
            syncInv.crChildAgeLmt1 = crChAgeLmt1_Intr;
            syncInv.crChildAgeLmt2 = crChAgeLmt2_Intr;
            syncInv.crChildAgeLmt3 = crChAgeLmt3_Intr;	

            return xDoc;
        }

        public System.Xml.XmlDocument crSelectRate(string crCompId, string crGDSCode, string crLocId, string crFromDt, string crToDt, string crRmTy, string crTokenNo)
        {
            clsSyncRateSNX syncInv = new clsSyncRateSNX();
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

            syncInv.crConString = crConString;
            syncInv.crChildAgeLmt1 = crChAgeLmt1_Intr;
            syncInv.crChildAgeLmt2 = crChAgeLmt2_Intr;
            syncInv.crChildAgeLmt3 = crChAgeLmt3_Intr;	

            return xDoc;
        }

        public System.Xml.XmlDocument crSelectRate(string crCompId, string crGDSCode, string crLocId, string crFromDt, string crToDt, string crRmTy, string crRtTy, string crTokenNo)
        {
            clsSyncRateSNX syncInv = new clsSyncRateSNX();
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

            syncInv.crConString = crConString;
            syncInv.crChildAgeLmt1 = crChAgeLmt1_Intr;
            syncInv.crChildAgeLmt2 = crChAgeLmt2_Intr;
            syncInv.crChildAgeLmt3 = crChAgeLmt3_Intr; 

            return xDoc;
        }
        public void crUpdateInvLat_NotUsed(string crCompId, string crLocId, string crTrnfRDt, string crTrnEndDt, int crInd, string crXmlRmtyCode, string crGdsCd)
        {
            // Getting the Rm_Ty Based on GDS Room type Code
            crSql = " SELECT RM_TY FROM CR_GDS_RT WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND  " + "G_CODE='" + SqlStr(crGdsCd) + "' AND LOC_ID='" + SqlStr(crLocId) + "' AND A_ID='" + SqlStr(crXmlRmtyCode) + "' AND A_IND='1' ";
            // The room-type lookup and the update run on one connection, which is closed only
            // after both statements have run.
            objDb.wsOpenConnection(crConString);
            // This value becomes the ROOM_TY filter below, so a null or empty result makes the
            // update compare ROOM_TY with an empty string.
            string crRmTy = objDb.wsGetVal(crSql);
            // Updating the CR_B_LAT Flag

            crSql = " UPDATE CR_B_LAT SET";

            if (crInd == 1) crSql += " A_IND=1";
            else crSql += " A_IND=NULL";

            // BETWEEN includes both ends, so rows dated crTrnfRDt and crTrnEndDt are both flagged.
            // The dates go into the statement as the literal text given.
            crSql += " WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND LOC_ID='" + SqlStr(crLocId.Trim()) + "' AND ROOM_TY='" + SqlStr(crRmTy) + "' AND G_CODE='" + SqlStr(crGdsCd) + "' AND TRN_DT BETWEEN '" + SqlStr(crTrnfRDt) + "' AND '" + SqlStr(crTrnEndDt) + "'";

            objDb.wsInsert(crSql);

            objDb.wsCloseConnection();
        }


        //To select the Res POST Url Path 
        public string crSelectPostURL(string crCompId, string crGDSCode, string crHotelCode, string crResMethod)
        {
            string strPostURL = string.Empty;

            //To Read the YYINTM0102 records based on the method i.e. AVBL/RESV/KILL
            crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(crGDSCode) + "' AND A_IND=1 AND I_METH='" + SqlStr(crResMethod) + "'";

            // Only crCompId is trimmed, so hotel, channel and method values must match the stored
            // text exactly.
            objDb.wsOpenConnection(crConString);
            string strPostURLField = objDb.wsGetVal(crSql);
            objDb.wsCloseConnection();
            strPostURL = strPostURLField;
            return strPostURL;
        }

        public string crSelectPostURLTrans(string crCompId, string crGDSCode, string crHotelCode, string crResMethod, System.Data.SqlClient.SqlCommand sCmd)
        {
            string strPostURL = string.Empty;
            crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(crGDSCode) + "' AND A_IND=1 AND I_METH='" + SqlStr(crResMethod) + "'";
            // Replacing CommandText reuses the caller's command, so the query runs on its
            // connection and any transaction attached to it. That connection must already be open.
            sCmd.CommandText = crSql;
            // ExecuteScalar gives null when no active row matches and DBNull when I_URL is NULL,
            // and Convert.ToString turns both into "". When several rows match, only the first
            // row's value comes back.
            strPostURL = Convert.ToString(sCmd.ExecuteScalar());
            return strPostURL;
        }


        //Function to Create a Log in YYINTT0101 once the Res Flow is Received               
        public int CreateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo, string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt)
        {
            //Server Date Time
            if (GstNm2 != null)
            {
                // G_NM2 keeps at most its first 30 characters, e.g. a 45-character name keeps
                // characters 0 to 29. GstNm1 is not shortened.
                if (GstNm2.Length > 30) GstNm2 = GstNm2.Substring(0, 30);
            }
            else
                GstNm2 = "";

            // Null room, rate and date values become empty strings. A null strWebRef or GstNm1
            // also ends up as '' because SqlStr returns null and concatenation writes nothing.
            if (strRmType == null) strRmType = "";
            if (strRateType == null) strRateType = "";
            if (ArrDt == null) ArrDt = "";
            if (DeptDt == null) DeptDt = "";

            // Reads the server clock as text: style 101 gives mm/dd/yyyy and 108 gives hh:mi:ss,
            // joined by a space. This text goes into RQ_DT, while C_DT gets GETDATE() directly.
            crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";

            objDb.wsOpenConnection(crConString);

            string crCurDt = objDb.wsGetVal(crSql);

            //To get the next serial number of the log
            crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM YYINTT0101 WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(crGDSCode.Trim()) + "' AND LOG_DT='" + SqlStr(crLogDt.Trim()) + "'";

            // The serial restarts per company, hotel, channel and log date. With no rows,
            // ISNULL(NULL,0)+1 gives 1, and an existing maximum of 4 gives 5. The returned number
            // is what UpdateGDSLog needs, together with the same log date and WEBREF_1, to find
            // this row again.
            int crSNo = objDb.wsGetInt(crSql);

            //INT_HOTEL_ID
            crSql = "INSERT INTO YYINTT0101(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT) " +

                "VALUES ('" + SqlStr(crCompId.Trim()) + "','" + SqlStr(crGDSCode.Trim()) + "','" + SqlStr(crHotelCode) + "','" + SqlStr(crLogDt.Trim()) + "'," + crSNo + ",'" + SqlStr(crRqType.Trim()) + "','" + SqlStr(crCurDt) + "',Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),GETDATE(),'" + SqlStr(strRmType) + "','" + SqlStr(strRateType) + "','" + SqlStr(strWebRef) + "','" + SqlStr(GstNm1) + "','" + SqlStr(GstNm2) + "','" + SqlStr(ArrDt) + "','" + SqlStr(DeptDt) + "')";

            // In crRqDesc, apostrophes are replaced by spaces rather than doubled, and SQL Left
            // keeps its first 200 characters. A null crRqType or crRqDesc throws at Trim before
            // the INSERT runs.
            objDb.wsInsert(crSql);

            objDb.wsCloseConnection();

            return crSNo;
        }
        public int CreateGDSLogTrans(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo, string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt, System.Data.SqlClient.SqlCommand sCmd)
        {
            //Server Date Time
            if (GstNm2 != null)
            {
                if (GstNm2.Length > 30) GstNm2 = GstNm2.Substring(0, 30);
            }
            else
                GstNm2 = "";

            if (strRmType == null) strRmType = "";
            if (strRateType == null) strRateType = "";
            if (ArrDt == null) ArrDt = "";
            if (DeptDt == null) DeptDt = "";

            crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";

            string crCurDt = "";
            // Same steps as CreateGDSLog, but each statement replaces CommandText on the caller's
            // sCmd, so all three run on whatever connection and transaction the caller attached.
            sCmd.CommandText = crSql;
            crCurDt = Convert.ToString(sCmd.ExecuteScalar());

            //To get the next serial number of the log
            crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM YYINTT0101 WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(crGDSCode.Trim()) + "' AND LOG_DT='" + SqlStr(crLogDt.Trim()) + "'";

            int crSNo = 0;
            sCmd.CommandText = crSql;
            // ISNULL guarantees the scalar is a number, so Convert.ToInt32 receives a value even
            // for the first log of the day.
            crSNo = Convert.ToInt32(sCmd.ExecuteScalar());

            //INT_HOTEL_ID
            crSql = "INSERT INTO YYINTT0101(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT) " +

                "VALUES ('" + SqlStr(crCompId.Trim()) + "','" + SqlStr(crGDSCode.Trim()) + "','" + SqlStr(crHotelCode) + "','" + SqlStr(crLogDt.Trim()) + "'," + crSNo + ",'" + SqlStr(crRqType.Trim()) + "','" + SqlStr(crCurDt) + "',Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),GETDATE(),'" + SqlStr(strRmType) + "','" + SqlStr(strRateType) + "','" + SqlStr(strWebRef) + "','" + SqlStr(GstNm1) + "','" + SqlStr(GstNm2) + "','" + SqlStr(ArrDt) + "','" + SqlStr(DeptDt) + "')";
            sCmd.CommandText = crSql;
            sCmd.ExecuteNonQuery();

            return crSNo;
        }




        public void UpdateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crResSts, string crResCode, string crResDesc, int crSNo, string WebRef1)
        {
            //Server Time
            try
            {
                // Finds the log row by company, channel, hotel, log date, the serial from
                // CreateGDSLog and WEBREF_1. It stamps RS_DT in the same text format as RQ_DT and
                // writes crResSts to both R_STS and A_IND. crResDesc is handled like crRqDesc. Any
                // exception, including a null argument at Trim, is caught and not rethrown, so the
                // caller gets no signal about the outcome.
                crSql = "UPDATE YYINTT0101 SET RS_DT=CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),R_STS=" + crResSts + ",A_ID='" + SqlStr(crResCode.Trim()) + "',A_IND=" + crResSts + ",DES_2=Left('" + crResDesc.Trim().Replace("'", " ") + "',200) " + "WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND  CM_ID='" + SqlStr(crGDSCode) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode.Trim()) + "' AND  LOG_DT='" + SqlStr(crLogDt.Trim()) + "' AND S_NO=" + crSNo + "" + "  AND WEBREF_1='" + SqlStr(WebRef1) + "'";
                objDb.wsOpenConnection(crConString);
                objDb.wsInsert(crSql);
                objDb.wsCloseConnection();
            }
            catch (Exception Ex)
            {
            }
        }


        //Update the GDS Data once the Local Process is over
        public void UpdateGDSData(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData, string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine)
        {

            // Three paths. ResStatus false rewrites channel, hotel, log date, user and
            // LOC_OFFLINE, and sets C_IND only when crResUpd is above 0. ResStatus true with
            // crResUpd above 0 sets C_IND alone. Otherwise the response text is stored in DATA2.
            // For example, ResStatus true with crResUpd 0 takes the third path.
            if (ResStatus == false)
            {
                // crUsrId and crGDSCode are trimmed here, so a null value throws before any
                // connection is opened. IsLocOffLine and crResUpd are ints and go in unquoted.
                crSql = "UPDATE YYINTT0100 SET CM_ID='" + SqlStr(crGDSCode.Trim()) + "', INT_HOTEL_ID='" + SqlStr(crHotelCode.Trim()) + "', LOG_DT='" + SqlStr(crLogDt) + "', C_BY='" + SqlStr(crUsrId.Trim()) + "',LOC_OFFLINE=" + IsLocOffLine;

                if (crResUpd > 0) crSql += " ,C_IND=" + crResUpd;
                crSql += " WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND  LOG_DT='" + SqlStr(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(crGDSCode) + "' AND S_NO=" + crSNo;

                objDb.wsOpenConnection(crConString);
                objDb.wsInsert(crSql);
                objDb.wsCloseConnection();

            }
            else
            {
                if (crResUpd > 0)
                {
                    crSql = "UPDATE YYINTT0100 SET C_IND=" + crResUpd + " WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND  LOG_DT='" + SqlStr(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(crGDSCode) + "' AND S_NO=" + crSNo;
                    objDb.wsOpenConnection(crConString);
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();
                }
                else
                {
                    // The response is stored as UTF-8 bytes. A null crResData makes GetBytes throw
                    // ArgumentNullException before the connection below is opened.
                    byte[] bResData = System.Text.Encoding.UTF8.GetBytes(crResData);
                    // This path opens its own SqlConnection instead of using objDb and sends the
                    // byte array as a parameter. Only the identifying values are still
                    // concatenated.
                    System.Data.SqlClient.SqlConnection sCon = new System.Data.SqlClient.SqlConnection(crConString);
                    sCon.Open();
                    crSql = "UPDATE YYINTT0100 SET ";
                    // When crAInd is 0, both the A_IND assignment and its parameter are left out,
                    // so A_IND keeps its stored value. The comma before DATA2 is only written
                    // alongside A_IND.
                    if (crAInd != 0) crSql += " A_IND=@A_IND,";

                    // Unlike the other two paths, this WHERE also requires WEBREF_1 to equal
                    // webRef, and it uses crLogDt untrimmed.
                    crSql = crSql + " DATA2=@DATA2,C_IND=@C_IND WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND CM_ID='" + SqlStr(crGDSCode.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND LOG_DT='" + SqlStr(crLogDt) + "' AND WEBREF_1='" + SqlStr(webRef) + "' AND S_NO=" + crSNo;


                    System.Data.SqlClient.SqlCommand sCmd = new System.Data.SqlClient.SqlCommand(crSql, sCon);
                    if (crAInd != 0) sCmd.Parameters.Add("@A_IND", crAInd);

                    sCmd.Parameters.Add("@DATA2", bResData);
                    sCmd.Parameters.Add("@C_IND", crResUpd);
                    sCmd.Parameters.Add("@LOC_OFFLINE", IsLocOffLine);
                    // C_IND receives crResUpd, which on this path is 0 or negative. For example,
                    // crResUpd 0 writes C_IND=0.
                    sCmd.ExecuteNonQuery();
                    sCon.Close();


                }
            }

        }

        //Update the GDS Data once the Local Process is over
        public void UpdateGDSDataTrans(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData, string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine, System.Data.SqlClient.SqlCommand sCmd)
        {

            // Same three paths and column rules as UpdateGDSData, but every statement runs on the
            // caller's sCmd, and none of the paths opens or closes a connection.
            if (ResStatus == false)
            {
                crSql = "UPDATE YYINTT0100 SET CM_ID='" + SqlStr(crGDSCode.Trim()) + "', INT_HOTEL_ID='" + SqlStr(crHotelCode.Trim()) + "', LOG_DT='" + SqlStr(crLogDt) + "', C_BY='" + SqlStr(crUsrId.Trim()) + "',LOC_OFFLINE=" + IsLocOffLine;

                if (crResUpd > 0) crSql += " ,C_IND=" + crResUpd;
                crSql += " WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND  LOG_DT='" + SqlStr(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(crGDSCode) + "' AND S_NO=" + crSNo;

                sCmd.CommandText = crSql;
                sCmd.ExecuteNonQuery();

            }
            else
            {
                if (crResUpd > 0)
                {
                    crSql = "UPDATE YYINTT0100 SET C_IND=" + crResUpd + " WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND  LOG_DT='" + SqlStr(crLogDt.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND CM_ID='" + SqlStr(crGDSCode) + "' AND S_NO=" + crSNo;
                    sCmd.CommandText = crSql;
                    sCmd.ExecuteNonQuery();
                }
                else
                {
                    // As in UpdateGDSData, a null crResData throws here, before sCmd is changed on
                    // this path.
                    byte[] bResData = System.Text.Encoding.UTF8.GetBytes(crResData);

                    crSql = "UPDATE YYINTT0100 SET ";
                    if (crAInd != 0) crSql += " A_IND=@A_IND,";

                    crSql = crSql + " DATA2=@DATA2,C_IND=@C_IND WHERE COMPANY_ID='" + SqlStr(crCompId.Trim()) + "' AND CM_ID='" + SqlStr(crGDSCode.Trim()) + "' AND INT_HOTEL_ID='" + SqlStr(crHotelCode) + "' AND LOG_DT='" + SqlStr(crLogDt) + "' AND WEBREF_1='" + SqlStr(webRef) + "' AND S_NO=" + crSNo;
                    sCmd.CommandText = crSql;

                    // Parameters are added to the caller's sCmd and stay on it after this method
                    // returns. Its Parameters collection then holds @DATA2, @C_IND and
                    // @LOC_OFFLINE, plus @A_IND when crAInd is nonzero, for any later statement
                    // run with that command.
                    if (crAInd != 0) sCmd.Parameters.Add("@A_IND", crAInd);

                    sCmd.Parameters.Add("@DATA2", bResData);
                    sCmd.Parameters.Add("@C_IND", crResUpd);
                    sCmd.Parameters.Add("@LOC_OFFLINE", IsLocOffLine);
                    sCmd.ExecuteNonQuery();



                }
            }

        }
      
    }
}
