/*
 * Reads and writes SQL Server tables for a channel manager. It flags inventory rows with A_IND,
 * looks up the active post URL for a request method, and creates numbered request-log rows in
 * YYINTT0101 that are later stamped with the response. It also stores response payloads in
 * YYINTT0100. Most operations come in pairs: the plain method opens and closes objDb on
 * crConString, while the Trans method runs on a caller-supplied SqlCommand and so joins the
 * caller's connection and any transaction on it. The S_NO returned by CreateGDSLog is the key that
 * UpdateGDSLog later needs to find the same row. LogFileErr_1 appends text messages to a file
 * under the application's base directory.
 */
using CommonFunction;
using ChannelManagerLib;
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml.Serialization;

namespace ChannelManagerLib
{
  public class clsGDSInterRTR
  {
    /// <summary>
    /// Every method that builds a query overwrites this field, so it holds only the statement text
    /// of the most recent call.
    /// </summary>
    public string crSql = string.Empty;
    /// <summary>
    /// The non-Trans methods open this helper on crConString before their statements and close it
    /// afterwards.
    /// </summary>
    clsDbUtil objDb = new clsDbUtil();

    private string _crConString;
    /// <summary>
    /// This must be set before calling any method without a SqlCommand parameter; the Trans methods
    /// never read it.
    /// </summary>
    public string crConString
    {
      get { return _crConString; }
      set { _crConString = value; }
    }

    public clsGDSInterRTR()
    {
    }

    /// <summary>
    /// A_IND becomes 1 only when crInd is 1; any other value, such as 0 or 2, writes NULL. Only
    /// crCompId is trimmed, so the other keys must match the stored values exactly.
    /// </summary>
    public void crUpdateInvLat(string crCompId, string crHotelCode, string crTrnDt, int crInd, string GDSCode)
    {
      crSql = " UPDATE YYINTT0102 SET";
      if (crInd == 1) crSql = crSql + " A_IND=1"; else crSql = crSql + " A_IND=NULL";
      crSql = crSql + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + GDSCode + "' AND TRN_DT= '" + crTrnDt + "'";
      objDb.wsOpenConnection(crConString);
      objDb.wsInsert(crSql);
      objDb.wsCloseConnection();

    }

    /// <summary>
    /// This works like crUpdateInvLat on YYINTT0103, narrowed by S_NO and LOG_DT so that it targets
    /// the detail rows of one log entry.
    /// </summary>
    public void crUpdateInvLatDetails(string crCompId, string crHotelCode, string crTrnDt, int crInd, string GDSCode, int Sno,string LogDate)
    {
      crSql = " UPDATE YYINTT0103 SET";
      if (crInd == 1) crSql = crSql + " A_IND=1"; else crSql = crSql + " A_IND=NULL";
      crSql = crSql + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + GDSCode + "' AND TRN_DT= '" + crTrnDt + "' AND S_NO=" + Sno + " AND LOG_DT='"+LogDate+"'";
      objDb.wsOpenConnection(crConString);
      objDb.wsInsert(crSql);
      objDb.wsCloseConnection();

    }

    /// <summary>
    /// Only rows with A_IND=1 for the given I_METH are considered, and the single I_URL value comes
    /// back through objDb.wsGetVal.
    /// </summary>
    public string crSelectPostURL(string crCompId, string crGDSCode, string crHotelCode, string crResMethod)
    {
      string crPostURL = string.Empty;
      crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crCompId.Trim() + "'";
      crSql += " AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND I_METH='" + crResMethod + "'";
      objDb.wsOpenConnection(crConString);
      string lsPostURL = objDb.wsGetVal(crSql);
      objDb.wsCloseConnection();
      crPostURL = lsPostURL;
      return crPostURL;
    }

    public string crSelectPostURLTrans(string crCompId, string crGDSCode, string crHotelCode, string crResMethod, SqlCommand sCmd)
    {
      string crPostURL = string.Empty;
      crSql = "SELECT I_URL FROM YYINTM0102 WHERE COMPANY_ID='" + crCompId.Trim() + "'";
      crSql += " AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND A_IND=1 AND I_METH='" + crResMethod + "'";

      sCmd.CommandText = crSql;
      // ExecuteScalar gives null when no row matches and DBNull for a NULL I_URL; Convert.ToString
      // turns both into an empty string.
      crPostURL = Convert.ToString(sCmd.ExecuteScalar());
      return crPostURL;
    }

    /// <summary>
    /// Three statements run on one objDb connection: read the server time as text, compute the next
    /// S_NO, then insert the row. The returned S_NO is what the caller passes to UpdateGDSLog.
    /// </summary>
    public int CreateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo,
      string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt)
    {
      // Guest name 2 is cut to its first 30 characters; a null GstNm2 throws here before any
      // database work.
      if (GstNm2.Length > 30) GstNm2 = GstNm2.Substring(0, 30);
      // Styles 101 and 108 give month/day/year and hours:minutes:seconds, so RQ_DT gets the server
      // time as text while C_DT gets GETDATE() directly.
      crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";
      objDb.wsOpenConnection(crConString);
      string lsReqDt = objDb.wsGetVal(crSql);
      // Numbering restarts per company, hotel, CM_ID and LOG_DT: with no rows, ISNULL yields 0 and
      // the first entry gets 1; with existing numbers 1, 2 and 5, the next is 6.
      crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM YYINTT0101 WHERE COMPANY_ID='" + crCompId.Trim() + "'";
      crSql += " AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode.Trim() + "' AND LOG_DT='" + crLogDt.Trim() + "'";
      int lsSno = objDb.wsGetInt(crSql);
      crSql = "INSERT INTO YYINTT0101(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT)";
      crSql = crSql + " VALUES ('" + crCompId.Trim() + "','" + crGDSCode.Trim() + "','" + crHotelCode + "','" + crLogDt.Trim() + "'," + lsSno + ",'" + crRqType.Trim() + "','" + lsReqDt + "',";
      // Single quotes in the description become spaces so the text stays inside its SQL literal
      // (Ab'c becomes Ab c), and Left keeps the first 200 characters on the server side.
      crSql = crSql + "Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),GETDATE(),'" + strRmType + "','" + strRateType + "','" + strWebRef + "','" + GstNm1 + "','" + GstNm2 + "','" + ArrDt + "','" + DeptDt + "')";
      objDb.wsInsert(crSql);
      objDb.wsCloseConnection();
      return lsSno;
    }

    /// <summary>
    /// This runs the same three statements as CreateGDSLog on sCmd; the caller owns opening,
    /// closing and any transaction around it.
    /// </summary>
    public int CreateGDSLogTrans(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, string crRqType, string crRqDesc, string crTknNo,
   string strRmType, string strRateType, string strWebRef, string GstNm1, string GstNm2, string ArrDt, string DeptDt, SqlCommand sCmd)
    {
      if (GstNm2.Length > 30) GstNm2 = GstNm2.Substring(0, 30);
      crSql = " SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108)";

      string lsReqDt = "";
      sCmd.CommandText = crSql;
      lsReqDt = Convert.ToString(sCmd.ExecuteScalar());
      crSql = "SELECT ISNULL(MAX(S_NO),0) +1 FROM YYINTT0101 WHERE COMPANY_ID='" + crCompId.Trim() + "'";
      crSql += " AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode.Trim() + "' AND LOG_DT='" + crLogDt.Trim() + "'";
      int lsSno = 0;
      sCmd.CommandText = crSql;
      lsSno = Convert.ToInt32(sCmd.ExecuteScalar());
      crSql = "INSERT INTO YYINTT0101(COMPANY_ID,CM_ID,INT_HOTEL_ID,LOG_DT,S_NO,RQ_TY,RQ_DT,DES_1,C_DT,ROOM_TY_ID,RATE_TY_ID,WEBREF_1,G_NM1,G_NM2,A_DT,D_DT)";
      crSql = crSql + " VALUES ('" + crCompId.Trim() + "','" + crGDSCode.Trim() + "','" + crHotelCode + "','" + crLogDt.Trim() + "'," + lsSno + ",'" + crRqType.Trim() + "','" + lsReqDt + "',";
      crSql = crSql + "Left('" + crRqDesc.Trim().Replace("'", " ") + "',200),GETDATE(),'" + strRmType + "','" + strRateType + "','" + strWebRef + "','" + GstNm1 + "','" + GstNm2 + "','" + ArrDt + "','" + DeptDt + "')";
      sCmd.CommandText = crSql;
      sCmd.ExecuteNonQuery();
      return lsSno;
    }

    public void UpdateGDSLog(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crResSts, string crResCode, string crResDesc, int crSNo, string WebRef1)
    {
      try
      {
        // R_STS and A_IND both receive crResSts. The row is found by the S_NO from CreateGDSLog
        // together with WEBREF_1, and the response description is cleaned and capped the same way
        // as the request description.
        crSql = "UPDATE YYINTT0101 SET RS_DT=CONVERT(VARCHAR,GETDATE(),101) + ' ' +  CONVERT(VARCHAR,GETDATE(),108),";
        crSql = crSql + "R_STS=" + crResSts + ",A_ID='" + crResCode.Trim() + "',A_IND=" + crResSts + ",DES_2=Left('" + crResDesc.Trim().Replace("'", " ") + "',200)";
        crSql = crSql + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  CM_ID='" + crGDSCode + "' AND INT_HOTEL_ID='" + crHotelCode.Trim() + "' AND  LOG_DT='" + crLogDt.Trim() + "' AND S_NO=" + crSNo + "  AND WEBREF_1='" + WebRef1 + "'";
        objDb.wsOpenConnection(crConString);
        objDb.wsInsert(crSql);
        objDb.wsCloseConnection();
      }
      catch (Exception)
      {
      }

    }

    /// <summary>
    /// There are three paths. A failure response rewrites the key columns, C_BY, LOC_OFFLINE and,
    /// when crResUpd is positive, C_IND. A success with crResUpd above 0 sets only C_IND. Any other
    /// success stores crResData in DATA2. For example, ResStatus true with crResUpd 0 and crAInd 0
    /// writes DATA2 and C_IND=0 and leaves A_IND as it was.
    /// </summary>
    public void UpdateGDSData(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData,
      string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine)
    {

      if (ResStatus == false)//Failure response
      {
        crSql = "UPDATE YYINTT0100 SET CM_ID='" + crGDSCode.Trim() + "', INT_HOTEL_ID='" + crHotelCode.Trim() + "', LOG_DT='" + crLogDt + "', C_BY='" + crUsrId.Trim() + "',LOC_OFFLINE=" + IsLocOffLine;
        if (crResUpd > 0) crSql = crSql + " ,C_IND=" + crResUpd;
        // Unlike the data path, this WHERE has no WEBREF_1 filter, so the row is matched by
        // company, log date, hotel, CM_ID and S_NO alone.
        crSql = crSql + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  LOG_DT='" + crLogDt.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND S_NO=" + crSNo;
        objDb.wsOpenConnection(crConString);
        objDb.wsInsert(crSql);
        objDb.wsCloseConnection();
      }
      else
      {
        if (crResUpd > 0)//Confirm res status update
        {
          crSql = "UPDATE YYINTT0100 SET C_IND=" + crResUpd + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  LOG_DT='" + crLogDt.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND S_NO=" + crSNo;
          objDb.wsOpenConnection(crConString);
          objDb.wsInsert(crSql);
          objDb.wsCloseConnection();
        }
        else
        {
          // The response text is stored as UTF-8 bytes; a null crResData throws here.
          byte[] crData = Encoding.UTF8.GetBytes(crResData);

          // This path uses its own SqlConnection on crConString instead of objDb, and binds values
          // as parameters so the byte array reaches DATA2 as binary.
          SqlConnection conn = new SqlConnection(crConString);
          conn.Open();
          crSql = "UPDATE YYINTT0100 SET ";
          // The A_IND clause and the @A_IND parameter below are both added only when crAInd is
          // non-zero, so the two conditions must stay identical.
          if (crAInd != 0)
            crSql = crSql + " A_IND=@A_IND,";
          crSql = crSql + " DATA2=@DATA2,C_IND=@C_IND WHERE COMPANY_ID=@COMPANY_ID AND CM_ID=@CM_ID AND INT_HOTEL_ID=@INT_HOTEL_ID"
          + " AND LOG_DT=@LOG_DT AND WEBREF_1=@WEBREF_1 AND S_NO=@S_NO";
          SqlCommand updCmd = new SqlCommand(crSql, conn);
          if (crAInd != 0)
            updCmd.Parameters.AddWithValue("@A_IND", crAInd);
          updCmd.Parameters.AddWithValue("@DATA2", crData);
          updCmd.Parameters.AddWithValue("@C_IND", crResUpd);
          updCmd.Parameters.AddWithValue("@LOC_OFFLINE", IsLocOffLine);
          updCmd.Parameters.AddWithValue("@COMPANY_ID", crCompId.Trim());
          updCmd.Parameters.AddWithValue("@CM_ID", crGDSCode.Trim());
          // A null value is bound as DBNull, and a comparison against NULL matches no row under
          // ANSI_NULLS, so the update then changes nothing.
          updCmd.Parameters.AddWithValue("@INT_HOTEL_ID", (object)crHotelCode ?? DBNull.Value);
          updCmd.Parameters.AddWithValue("@LOG_DT", (object)crLogDt ?? DBNull.Value);
          updCmd.Parameters.AddWithValue("@WEBREF_1", (object)webRef ?? DBNull.Value);
          updCmd.Parameters.AddWithValue("@S_NO", crSNo);
          updCmd.ExecuteNonQuery();

          conn.Close();
        }
      }

    }

    /// <summary>
    /// This mirrors UpdateGDSData on sCmd. Here the data path concatenates the key values into the
    /// statement text and binds only the payload and indicator values.
    /// </summary>
    public void UpdateGDSDataTrans(string crCompId, string crGDSCode, string crHotelCode, string crLogDt, int crSNo, int crAInd, string crResData,
    string crUsrId, bool ResStatus, int crResUpd, int logSno, string webRef, int IsLocOffLine,SqlCommand sCmd)
    {

      if (ResStatus == false)//Failure response
      {
        crSql = "UPDATE YYINTT0100 SET CM_ID='" + crGDSCode.Trim() + "', INT_HOTEL_ID='" + crHotelCode.Trim() + "', LOG_DT='" + crLogDt + "', C_BY='" + crUsrId.Trim() + "',LOC_OFFLINE=" + IsLocOffLine;
        if (crResUpd > 0) crSql = crSql + " ,C_IND=" + crResUpd;
        crSql = crSql + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  LOG_DT='" + crLogDt.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND S_NO=" + crSNo + "";

        sCmd.CommandText = crSql;
        sCmd.ExecuteNonQuery();
      }
      else
      {
        if (crResUpd > 0)//Confirm res status update
        {
          crSql = "UPDATE YYINTT0100 SET C_IND=" + crResUpd + " WHERE COMPANY_ID='" + crCompId.Trim() + "' AND  LOG_DT='" + crLogDt.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode + "' AND CM_ID='" + crGDSCode + "' AND S_NO=" + crSNo + "";

          sCmd.CommandText = crSql;
          sCmd.ExecuteNonQuery();
        }
        else
        {
          byte[] crData = Encoding.UTF8.GetBytes(crResData);

          crSql = "UPDATE YYINTT0100 SET ";
          if (crAInd != 0)
            crSql = crSql + " A_IND=@A_IND,";
          crSql = crSql + " DATA2=@DATA2,C_IND=@C_IND WHERE COMPANY_ID='" + crCompId.Trim() + "' AND CM_ID='" + crGDSCode.Trim() + "' AND INT_HOTEL_ID='" + crHotelCode
          + "' AND LOG_DT='" + crLogDt + "' AND WEBREF_1='" + webRef + "' AND S_NO=" + crSNo + "";

          sCmd.CommandText = crSql;
          // Clearing first leaves only the parameters added next on the shared command; the other
          // two paths set CommandText without touching Parameters.
          sCmd.Parameters.Clear();
          if (crAInd != 0)
            sCmd.Parameters.Add("@A_IND", SqlDbType.Int).Value = crAInd;
          // The type is set to VarBinary explicitly rather than inferred from the value.
          sCmd.Parameters.Add("@DATA2", SqlDbType.VarBinary).Value = crData;
          sCmd.Parameters.Add("@C_IND", SqlDbType.Int).Value = crResUpd;
          sCmd.Parameters.Add("@LOC_OFFLINE", SqlDbType.Int).Value = IsLocOffLine;
          sCmd.ExecuteNonQuery();
        }
      }

    }

    public bool crCheckPMSConnection(string crCompId, string crLocId)
    {
      bool PmsInd = false;
      crSql = "SELECT NAR FROM CR_LOC WHERE COMPANY_ID='" + crCompId.Trim() + "' AND LOC_ID='" + crLocId.Trim() + "'";
      objDb.wsOpenConnection(crConString);
      string lsPMSInd = objDb.wsGetVal(crSql);
      objDb.wsCloseConnection();
      string lsPMSName = "";
      return PmsInd;
    }

    /// <summary>
    /// The file is LogFile/clsInterLogFile.txt under the application base directory, and both the
    /// folder and the file are created on first use.
    /// </summary>
    public void LogFileErr_1(string Logerrors)
    {
      string path = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
      string pathfile = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/clsInterLogFile.txt";
      try
      {

        if (!Directory.Exists(path))
          Directory.CreateDirectory(path);
        if (!File.Exists(pathfile))
        {
          using (StreamWriter streamwriter = File.CreateText(pathfile))
          {
            // The file was just created by CreateText, so the header's first line is its creation
            // time, followed by the path and then the message.
            streamwriter.WriteLine(File.GetLastWriteTime(pathfile) + Environment.NewLine + pathfile + Environment.NewLine + Logerrors);
          }
        }
        else
          File.AppendAllText(pathfile, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
      }
      catch (Exception ex)
      {
        // Any IO failure reaches callers as a plain Exception whose message carries the original
        // message and stack trace.
        throw new Exception(ex.Message + ex.StackTrace);
      }
    }
  }

  // CHMGR and RTR are one channel manager under two names: the CHMGR classes log and look up URLs
  // through the same methods.
  public class clsGDSInterCHMGR : clsGDSInterRTR
  {
  }
}
