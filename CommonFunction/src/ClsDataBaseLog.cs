/*
 * Writes error-log rows to the database, and stores and reads file contents as rows of
 * DB_TEMP_FILES. fnCreateLogtoDB may first swap a token-style connection string for a real one. It
 * then takes the company's current time, cleans and trims the text, and inserts an ERR_LOG row
 * through a DBConTrn connection. The two store methods turn the company time into date values by
 * running them as SELECT statements on the server. They then do a parameterised insert with a MIME
 * type read from the Windows registry. fnDownFileFromDB reads a stored file back by company and
 * reference id.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using ChannelManagerLib.DAL;
using DBCon = ChannelManagerLib.DAL.DBCon;
using Util = ChannelManagerLib.DAL.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Routing;
using Newtonsoft.Json.Converters;


namespace CommonFunction
{
    /// <summary>
    /// Each call overwrites the fields objTrn, objCon, Error and ErrMsg. One instance used by
    /// several threads at once would therefore share and overwrite them.
    /// </summary>
    public class ClsDataBaseLog
    {
        /// <summary>
        /// This is read when the class is created, so a missing "ConnString" entry makes
        /// construction throw.
        /// </summary>
        string defConString = ConfigurationManager.ConnectionStrings["ConnString"].ToString().Trim();
        private DBConTrn objTrn;
        private DBCon objCon;
        GreenwichMeanTime clsGMT = new GreenwichMeanTime();
        SQLInjection objInject = new SQLInjection();
        ClsTokenChk objToken = new ClsTokenChk();
        /// <summary>
        /// Error and ErrMsg receive error text passed by ref from the date and cleaning helpers.
        /// </summary>
        string Error = "";
        string ErrMsg = "";
        /// <summary>
        /// Returns nothing, and failures are only seen through the connection's close flag.
        /// Exceptions before the try, in the token, time or connection-opening steps, reach the
        /// caller. Exceptions inside the try are swallowed.
        /// </summary>
        public void fnCreateLogtoDB(string Errortxt, string CompId, string UserId, string Connstring, string ModuleId, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue("")]string ProgramId, [System.Runtime.InteropServices.Optional]string SqlDesc, [System.Runtime.InteropServices.Optional]string MacId, [System.Runtime.InteropServices.Optional]string SystemNm, [System.Runtime.InteropServices.Optional]string SystemIP, [System.Runtime.InteropServices.Optional]string Param5)
        {
            // A "~" marks a token rather than a connection string. The token is checked against
            // the default connection. If CHKIND is "false", the logged text becomes the fixed code
            // 999555 and Connstring is left as it was.
            if (Connstring.Contains("~"))
            {
                Hashtable htToken = objToken.fnCheckToken(Connstring, defConString, UserId);
                if (htToken["CHKIND"].ToString().Trim() == "false")
                    Errortxt = "999555";
                else
                    Connstring = htToken["CONNSTR"].ToString().Trim();
            }

            objTrn = new DBConTrn(Connstring);
            // Gets the company's time with flag "1" and formats it as month/day/year plus time.
            // Any message goes into Error.
            string strDtTime = clsGMT.fnGetGMTTime(CompId.Trim(), Connstring, "1");
            string strErrDt = clsGMT.fnGetGMT(GreenwichMeanTime.wGMT.wMMDDYYYYHHMMSS, strDtTime.Trim(), ref Error);
            Hashtable htErrLog = new Hashtable();
            objTrn.OpenConnection();
            try
            {
                // The text is cleaned before it is measured, so the length limits below apply to
                // the cleaned string.
                string Errortext = objInject.RemoveSQLInjectionChar(Errortxt, ref ErrMsg);
                htErrLog.Add("COMPANY_ID", CompId);
                htErrLog.Add("#TRN_DT", strErrDt.Trim());
                htErrLog.Add("TRN_BY", UserId);
                // Text under 1000 characters is kept whole. Longer text is cut to 999, so a
                // 1000-character message is stored as 999 characters.
                if (Errortext.Length < 1000)
                    htErrLog.Add("ERR_DESC", Errortext);
                else
                    htErrLog.Add("ERR_DESC", Errortext.Substring(0, 999));
                htErrLog.Add("MOD_ID", ModuleId);
                // An explicit null ProgramId throws at Trim inside the try, which goes to the
                // catch, and no row is written.
                if (ProgramId.Trim() != "")
                {
                    // A length of 199 or more is cut to 199, so 250 characters become 199 and
                    // exactly 199 stays 199.
                    if (ProgramId.Length >= 199)
                        htErrLog.Add("PROG_ID", ProgramId.Substring(0, 199));
                    else
                        htErrLog.Add("PROG_ID", ProgramId);
                }
                else
                    htErrLog.Add("PROG_ID", null);

                // With a null SqlDesc, the SQL_ERR key is left out of the insert.
                if (SqlDesc != null)
                    htErrLog.Add("SQL_ERR", SqlDesc.ToString());
                // These three columns are inserted as null.
                htErrLog.Add("MAC_ID", null);
                htErrLog.Add("MACHINE_NM", null);
                htErrLog.Add("MACHINE_IP", null);
                string strInsLog = Util.Insert_Data("ERR_LOG", htErrLog);
                string strResult = objTrn.ExecuteQry(strInsLog);
                // A result other than "1" closes with false, and the CloseConnection(true) below
                // still runs afterwards.
                if (strResult.Trim() != "1")
                    objTrn.CloseConnection(false);

                objTrn.CloseConnection(true);
            }
            catch (Exception ex)
            {
                objTrn.CloseConnection(false);
            }
        }

        /// <summary>
        /// Returns "1" after a successful insert and "0" on any exception. That includes a failed
        /// file read, date lookup or insert.
        /// </summary>
        public string fnUploadFileToDB(string CompId, string UserId, string Connstring, string SourcePath, string TrnType, string RefId)
        {
            try
            {
                objCon = new DBCon(Connstring);
                string strDtTime = clsGMT.fnGetGMTTime(CompId.Trim(), Connstring, "1");
                string strFileDt = clsGMT.fnGetGMT(GreenwichMeanTime.wGMT.wMMDDYYYYHHMMSS, strDtTime.Trim(), ref Error);
                string StrTrnDt = clsGMT.fnGetGMT(GreenwichMeanTime.wGMT.wMMDDYYYY, strDtTime.Trim(), ref Error);
                // The formatted date is sent to the server as "SELECT <value>", and the returned
                // string replaces it. So fnGetGMT's output must be a valid SQL expression.
                string strDate = "SELECT " + strFileDt;
                strFileDt = objCon.Getstringvalue(strDate);
                string strSqlDt = "SELECT " + StrTrnDt;
                StrTrnDt = objCon.Getstringvalue(strSqlDt);

                byte[] data;
                string FileName;
                string TyMIME;
                FileName = Path.GetFileName(SourcePath);
                // Path.GetFileName of a null path gives null, and then GetFileContentType throws.
                // The outer catch turns that into "0".
                TyMIME = GetFileContentType(FileName);
                using (FileStream stream = File.OpenRead(SourcePath))
                {
                    using (BinaryReader rdr = new BinaryReader(stream))
                    {
                        // The whole file is read into memory. A length above int.MaxValue
                        // overflows the cast, ReadBytes throws, and the method returns "0".
                        data = rdr.ReadBytes((int)stream.Length);
                        using (SqlConnection conn = new SqlConnection(Connstring))
                        {
                            try
                            {
                                // Without a column list, the nine values must match the table's
                                // column order exactly.
                                String sql = "INSERT INTO DB_TEMP_FILES VALUES (@COMPANY_ID,@USER_ID,@CREATE_DT,@TRN_DT,@TRN_TYPE,@REF_ID,@DATA_DET,@FILE_NM,@CONTENT_TYPE)";
                                using (SqlCommand cmd = new SqlCommand(sql))
                                {
                                    cmd.Connection = conn;
                                    cmd.Parameters.AddWithValue("@COMPANY_ID", CompId);
                                    cmd.Parameters.AddWithValue("@USER_ID", UserId);
                                    cmd.Parameters.AddWithValue("@CREATE_DT", strFileDt);
                                    cmd.Parameters.AddWithValue("@TRN_DT", StrTrnDt);
                                    cmd.Parameters.AddWithValue("@TRN_TYPE", TrnType);
                                    cmd.Parameters.AddWithValue("@REF_ID", RefId);
                                    cmd.Parameters.AddWithValue("@DATA_DET", data);
                                    cmd.Parameters.AddWithValue("@FILE_NM", FileName);
                                    cmd.Parameters.AddWithValue("@CONTENT_TYPE", TyMIME);
                                    conn.Open();
                                    cmd.ExecuteNonQuery();
                                    conn.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                if (conn.State == ConnectionState.Open)
                                {
                                    conn.Close();
                                }
                                return "0";
                            }
                        }
                    }
                }
                return "1";
            }
            catch (Exception ex)
            {
                return "0";
            }
        }

        /// <summary>
        /// Works like fnUploadFileToDB, but takes the bytes from the caller. FileName is used both
        /// for the MIME lookup and as the stored name.
        /// </summary>
        public string fnByteFileToDB(string CompId, string UserId, string Connstring, string FileName, byte[] bytes, string TrnType, string RefId)
        {
            try
            {
                objCon = new DBCon(Connstring);
                string strDtTime = clsGMT.fnGetGMTTime(CompId.Trim(), Connstring, "1");
                string strFileDt = clsGMT.fnGetGMT(GreenwichMeanTime.wGMT.wMMDDYYYYHHMMSS, strDtTime.Trim(), ref Error);
                string StrTrnDt = clsGMT.fnGetGMT(GreenwichMeanTime.wGMT.wMMDDYYYY, strDtTime.Trim(), ref Error);
                string strDate = "SELECT " + strFileDt;
                strFileDt = objCon.Getstringvalue(strDate);
                string strSqlDt = "SELECT " + StrTrnDt;
                StrTrnDt = objCon.Getstringvalue(strSqlDt);
                using (SqlConnection conn = new SqlConnection(Connstring))
                {
                    try
                    {
                        string TyMIME;
                        // A null FileName throws ArgumentNullException here, and the catch returns
                        // "0".
                        TyMIME = GetFileContentType(FileName);
                        String sql = "INSERT INTO DB_TEMP_FILES VALUES (@COMPANY_ID,@USER_ID,@CREATE_DT,@TRN_DT,@TRN_TYPE,@REF_ID,@DATA_DET,@FILE_NM,@CONTENT_TYPE)";
                        using (SqlCommand cmd = new SqlCommand(sql))
                        {
                            cmd.Connection = conn;
                            cmd.Parameters.AddWithValue("@COMPANY_ID", CompId);
                            cmd.Parameters.AddWithValue("@USER_ID", UserId);
                            cmd.Parameters.AddWithValue("@CREATE_DT", strFileDt);
                            cmd.Parameters.AddWithValue("@TRN_DT", StrTrnDt);
                            cmd.Parameters.AddWithValue("@TRN_TYPE", TrnType);
                            cmd.Parameters.AddWithValue("@REF_ID", RefId);
                            cmd.Parameters.AddWithValue("@DATA_DET", bytes);
                            cmd.Parameters.AddWithValue("@FILE_NM", FileName);
                            cmd.Parameters.AddWithValue("@CONTENT_TYPE", TyMIME);
                            conn.Open();
                            cmd.ExecuteNonQuery();
                            conn.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                        return "0";
                    }
                }
                return "1";
            }
            catch (Exception ex)
            {
                return "0";
            }
        }

        /// <summary>
        /// Any failure, or no matching row, gives an empty array and empty ContentTy and FileName.
        /// </summary>
        public byte[] fnDownFileFromDB(string CompId, string UserId, string Connstring, string RefId, out string ContentTy, out string FileName)
        {
            var result = new byte[0];
            ContentTy = "";
            FileName = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(Connstring))
                {
                    string selectSQL = "SELECT DATA_DET,CONTENT_TYPE,FILE_NM FROM DB_TEMP_FILES WHERE COMPANY_ID=@COMPANY_ID AND REF_ID=@REF_ID";
                    SqlCommand cmd = new SqlCommand(selectSQL, conn);
                    // A null id is sent as DBNull. Under standard SQL null comparison, "= NULL"
                    // matches no rows.
                    cmd.Parameters.AddWithValue("@COMPANY_ID", (object)CompId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@REF_ID", (object)RefId ?? DBNull.Value);
                    conn.Open();
                    SqlDataReader oDReader = cmd.ExecuteReader();

                    if (oDReader.HasRows)
                    {
                        // Only the first row is read. If several rows share the company and
                        // reference id, the server's row order decides which one is returned.
                        oDReader.Read();
                        // If DATA_DET is DBNull the cast throws, the catch swallows it, and all
                        // three outputs keep their empty defaults.
                        result = (byte[])oDReader["DATA_DET"];
                        ContentTy = oDReader["CONTENT_TYPE"].ToString();
                        FileName = oDReader["FILE_NM"].ToString();
                    }
                }
            }
            catch (Exception ex)
            { }
            return result;
        }
        /// <summary>
        /// Maps the extension to the "Content Type" value under HKEY_CLASSES_ROOT. For example,
        /// "Report.PDF" looks up ".pdf". It returns an empty string when there is no extension, no
        /// registry key, or a value that is not a string.
        /// </summary>
        private string GetFileContentType(string fileName)
        {
            if (fileName == null)
            {
                // This throw happens before the try, so it reaches the caller.
                throw new ArgumentNullException("fileName");
            }
            Microsoft.Win32.RegistryKey registryKey = null;
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                if (string.IsNullOrEmpty(fileInfo.Extension))
                {
                    return string.Empty;
                }

                string extension = fileInfo.Extension.ToLowerInvariant();
                registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension);
                if (registryKey == null)
                {
                    return string.Empty;
                }

                //Get the content type
                object contentTypeValue = registryKey.GetValue("Content Type");
                if (!(contentTypeValue is string))
                {
                    return string.Empty;
                }
                return (string)contentTypeValue;
            }
            catch (Exception ex)
            {
                // An exception returns null rather than the empty string used in the other
                // no-match cases.
                return null;
            }
            finally
            {
                // Runs on every path, so an opened registry key is always closed.
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
        }
    }
}
