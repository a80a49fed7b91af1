/*
 * Fetches a booking's card details from an external JSON-over-HTTP service and stores them,
 * encrypted, against a reservation. CreditCardInformation first sets the GMT date expression and
 * opens the shared database connection. CheckTokenFun then reads the STHCC row of
 * INTERFACE_SETTINGS to fill apiUrl, supplierKey and the token, and asks GenerateAccessToken for a
 * new token when the stored one is older than 30 minutes. With a non-empty token,
 * GetCreditCardInfo posts a viewdata request and FnCardInforStore encrypts and inserts the result;
 * GetCVVInfo then posts viewpostdata. Instance fields carry URL, token, time and query state
 * between these calls, so this order matters.
 */
using CommonFunction;
using ChannelManagerLib.DAL;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Xml.Serialization;
namespace ChannelManagerLib
{
    public class clsBookingSTHCreditCardInfo
    {
        /// <summary>
        /// Created only in CreditCardInformation and used only by fnRetKey, so fnRetKey run before
        /// it hits a null reference, which its catch turns into a null key.
        /// </summary>
        DBCon objCon;
        /// <summary>
        /// apiUrl and supplierKey start empty and are filled from CALL_URL and TKN by
        /// CheckTokenFun; every HTTP call posts to apiUrl.
        /// </summary>
        public string apiUrl = "";
        public string supplierKey = "";
        public string propertyId = "";
 
        private DBConTrn objTrn = new DBConTrn();
        private clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Holds a SQL expression that CheckTokenFun splices into a SELECT, so it must be set
        /// before CheckTokenFun runs.
        /// </summary>
        string GMTCurDtTm = string.Empty;
        string glbalTm = string.Empty;
        string Error = string.Empty;
        string CompanyId = string.Empty;
        string CALL_URL = string.Empty;
        string ReFreshTkn = string.Empty;
        string TokenValDate = string.Empty;
        /// <summary>
        /// Minutes since the token row was last updated. If a later lookup finds no row, the value
        /// from the previous call on this instance stays.
        /// </summary>
        long TokenValidDate = 0;
        string TokenGenerateKey = String.Empty;
        string resVal = string.Empty;
        string Int_Type = String.Empty;
        string Output = "";
        Encrypt_Decrypt clsEnDeypt = new Encrypt_Decrypt();
        GreenwichMeanTime clsGMT = new GreenwichMeanTime();

        /// <summary>
        /// Shared scratch query text; each method overwrites it before executing.
        /// </summary>
        private string SqlQry = "";

        /// <summary>
        /// Returns "CardInfo:" whenever no exception escapes, whether or not a card was found or
        /// stored, and "" after an exception. CompanyId is passed on as GetCreditCardInfo's
        /// propertyId, which that method only logs.
        /// </summary>
        public string CreditCardInformation(string connString, string CompanyId, long ReserNo, string BookingUniqueId, string iHotelCode)
        {          
            objCon = new DBCon(connString);
            glbalTm = clsGMT.fnGetGMTTime(CompanyId.Trim(), connString, "1");
            // The GMT conversion needs the company time value from the line before; errors are
            // reported through Error rather than thrown.
            GMTCurDtTm = clsGMT.fnGetGMT(GreenwichMeanTime.wGMT.GMT_DATE, glbalTm.Trim(), ref Error);
            // This connection serves the objDb queries in CheckTokenFun and FnCardInforStore; it
            // is closed on both the success and exception paths.
            objDb.wsOpenConnection(connString);
            try
            {               
                string tokenGeneratedkey = CheckTokenFun(CompanyId, iHotelCode);
                if (tokenGeneratedkey != "")
                {
                    // _CardInfo is "" only when the request threw before a body was read; on a
                    // Fail status it holds the raw response body, which is also non-empty.
                    string _CardInfo = GetCreditCardInfo(tokenGeneratedkey, CompanyId, BookingUniqueId, iHotelCode);
                    if(_CardInfo != "")
                    {
                        string Output = FnCardInforStore(CompanyId, _CardInfo, ReserNo, BookingUniqueId);
                    }
                   
                }
                if (tokenGeneratedkey != "")
                {                   
                    string _CVVInfo = GetCVVInfo(tokenGeneratedkey, BookingUniqueId, iHotelCode);
                }
                objDb.wsCloseConnection();
                return "CardInfo:";
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                objDb.wsCloseConnection();
            }
            return "";
        }

        // 🌐 Step 1: Token Generation
        public string GenerateAccessToken(string iHotelCode)
        {
            string responseString = "";
            try
            {
                // The token request carries action generatekey, supplier_key and hotel_code;
                // supplierKey must already have been loaded by CheckTokenFun.
                var requestData = new
                {
                    action = "generatekey",
                    supplier_key = supplierKey,
                    hotel_code = iHotelCode
                };
                string jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(requestData);
                LogFileErr("Step 3  +requestData" + requestData.action + " " + requestData.hotel_code);
                using (var client = new HttpClient())
                {
                    LogFileErr("Step 4  +jsonRequest :" + requestData.hotel_code);
                    var content = new StringContent(jsonRequest, System.Text.Encoding.UTF8, "application/json");

                    LogFileErr("Step 5  +jsonRequest :" + apiUrl + content);
                    // Each call blocks on the async result so the method stays synchronous.
                    var response = client.PostAsync(apiUrl, content).GetAwaiter().GetResult();
                    LogFileErr("Step 6  +response :" + response);
                    responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    LogFileErr("Step 7  +responseString received");
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<DranoviaApiResponse>(responseString);
                    LogFileErr("Step 8  +result :" + result.status);
                    // A Fail status is thrown here, then logged by the catch below, which returns
                    // "". Any other status returns access_token as parsed, which can be null if
                    // the field is absent.
                    if (result.status == "Fail") throw new Exception("Token Generation Failed: " + result.error);
                    return result.access_token;
                }
            }
            catch (Exception ex)
            {               
              LogFileErr("GenerateAccessToken Exception: " + ex.Message);
            }
            return "";
        }

        // 🌐 Step 2: Get Credit Card Details
        public string GetCreditCardInfo(string accessToken, string propertyId, string bookingId, string iHotelCode)
        {
            // Starts as "" so a failure before the body is read returns "".
            string responseString = "";
            // Runs outside the try, so an exception thrown by LogFileErr here reaches the caller.
            LogFileErr("Step 9  +GetCreditCardInfo :" + propertyId + " " + bookingId);
            try
            {
                var requestData = new
                {
                    action = "viewdata",               
                    hotel_code = iHotelCode,
                    b_id = bookingId
                };
                string jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(requestData);
                LogFileErr("Step 10  +requestData :" + jsonRequest);
                using (HttpClient client = new HttpClient())                
                {                    
                    // The token travels in this custom header, not in the JSON body.
                    client.DefaultRequestHeaders.Add("X-DRANOVIA-Oauth-Token", accessToken);
                    var content = new StringContent(jsonRequest, System.Text.Encoding.UTF8, "application/json");
                    var response = client.PostAsync(apiUrl, content).GetAwaiter().GetResult();                    
                    LogFileErr("Step 12  +GetCreditCardInfo :requestData :" + response);
                    responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    LogFileErr("Step 13  +GetCreditCardInfo :responseString received");
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<CreditCardResponse>(responseString);
                    LogFileErr("Step 14  +GetCreditCardInfo :result :" + result);
                    // On Fail nothing is returned here, so control falls to the end and returns
                    // the whole response body. On success the data string is returned, and
                    // FnCardInforStore parses it as a JSON object with data, expiry_date and
                    // card_holder_name keys.
                    if (result.status == "Fail") Console.WriteLine("CC Info Failed: " + result.error);
                    else return result.data;
                }
            }
            catch (Exception ex)
            {              
                LogFileErr("GetCreditCardInfo Exception: " + ex.Message);
            }
            return responseString;
        }

        // 🌐 Step 3: Get CVV Details
        public string GetCVVInfo(string accessToken, string BookingUniqueId, string iHotelCode)
        {            
            // Same request shape as GetCreditCardInfo with action viewpostdata. Returns data on
            // success, and "" on a Fail status or any exception.
            try
            {
                var requestData = new
                {
                    action = "viewpostdata",                   
                    hotel_code = iHotelCode,
                    b_id = BookingUniqueId
                };
                string jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(requestData);
                LogFileErr("GetCVVInfo" + requestData);
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-DRANOVIA-Oauth-Token", accessToken);
                    var content = new StringContent(jsonRequest, System.Text.Encoding.UTF8, "application/json");

                    var response = client.PostAsync(apiUrl, content).GetAwaiter().GetResult();
                    LogFileErr("GetCVVInfo: response :" + response);
                    string responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    LogFileErr("GetCVVInfo: responseString received");
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<CVVResponse>(responseString);
                    LogFileErr("GetCVVInfo: result :" + result);
                    if (result.status == "Fail") Console.WriteLine("CVV Info Failed: " + result.error);
                    else return result.data;
                }
            }
            catch (Exception ex)
            {               
                LogFileErr("GetCVVInfo Exception: " + ex.Message);
            }
            return "";
        }

        // 📂 Log File Error
        public void LogFileErr(string Logerrors)
        {
            // The log lives in a LogFile folder under the application base directory and is
            // created on first use.
            string strPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string strFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/GetCreditCardInfo.txt";
            try
            {
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                if (!File.Exists(strFile))
                {
                    using (StreamWriter sw = File.CreateText(strFile))
                    {
                        // The first write puts the file's timestamp and path before the message.
                        sw.WriteLine("" + File.GetLastWriteTime(strFile) + Environment.NewLine + strFile + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    // Entries end without a newline, so the next "Date :" continues the last line.
                    File.AppendAllText(strFile, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception e)
            {
                // Logging failures are rethrown wrapped, so they reach whichever try block
                // surrounds the log call.
                throw new Exception(e.ToString());
            }
        }
        // Load token from INTERFACE_SETTINGS

        #region Token Generation
        public string CheckTokenFun(string CompanyId, string iHotelCode)
        {
            String TokenValDate;
            try
            {
                // Evaluates the GMT expression in the database to get the current GMT date as
                // text.
                SqlQry = " SELECT " + GMTCurDtTm + " AS DATE  ";
                string gmtDt = objDb.wsGetVal(SqlQry);
                LogFileErr("Step 1 " + gmtDt);
                // DTDIFF is the minute count from U_DT to that GMT date, used below to decide
                // whether the token is stale.
                SqlQry = "SELECT CENTER_ID,INT_REQ_SNO,CALL_URL,APP_ID,APP_SEC_KEY,CNCL_URL,REFRESH_TKN, DATEDIFF(MINUTE,U_dt,'" + SqlEscape(gmtDt) + "') AS DTDIFF" + ",PUB_KEY,CALL_BCK_URL,TKN FROM INTERFACE_SETTINGS  WHERE COMPANY_ID='" + SqlEscape(CompanyId) + "' AND INT_TYPE='STHCC' ";
                LogFileErr("Step 2 " + SqlQry);
                DataTable dtable = new DataTable();
                dtable = objDb.wsGetRows(SqlQry);
                if (dtable.Rows.Count > 0)
                {
                    this.apiUrl = dtable.Rows[0]["CALL_URL"].ToString().Trim();
                    ReFreshTkn = dtable.Rows[0]["REFRESH_TKN"].ToString().Trim();
                    TokenGenerateKey = ReFreshTkn;
                    // DataTable column lookup is case-insensitive, so "dtDiff" finds DTDIFF. An
                    // empty value is turned into 0 on the next line.
                    TokenValDate = dtable.Rows[0]["dtDiff"].ToString();
                    TokenValidDate = Convert.ToInt64(TokenValDate == "" ? "0" : TokenValDate.Trim());
                    this.supplierKey = dtable.Rows[0]["TKN"].ToString().Trim();
                }
                // Worked example: DTDIFF 45 regenerates the token, while 30 or less keeps
                // REFRESH_TKN. A zero from an empty DTDIFF also keeps it.
                if (TokenValidDate > 30)
                {                    
                    TokenGenerateKey = "";
                    SqlQry = "";
                    TokenGenerateKey = GenerateAccessToken(iHotelCode);
                    // Stores whatever GenerateAccessToken returned, including "" after a failure,
                    // and resets U_DT, so that value is reused for the next 30 minutes.
                    SqlQry = " UPDATE INTERFACE_SETTINGS SET REFRESH_TKN='" + SqlEscape(TokenGenerateKey) + "', U_DT = '" + SqlEscape(gmtDt) + "'  WHERE INT_TYPE = 'STHCC' and company_id='" + SqlEscape(CompanyId.Trim()) + "' ";
                    objDb.wsInsert(SqlQry);
                }                
            }
            catch (Exception ex)
            {               
                // Exceptions are swallowed; the method still returns the current TokenGenerateKey.
                ex.ToString();                             
            }        
            // TokenGenerateKey is the stored REFRESH_TKN, or the new token on the regeneration path.
            return TokenGenerateKey;
        }

        /// <summary>
        ///  POST JSON TO THE WEB SERVICES
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <param name="jsonPayload"></param>
        /// <returns></returns>
        public string SendJsonPostRequest(string requestUrl, string jsonPayload)
        {
            try
            {
                // UploadString posts the payload and returns the response body; any failure is
                // logged and "" is returned.
                using (var client = new WebClientEx())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Encoding = System.Text.Encoding.UTF8;
                    client.Timeout = 900000;

                    var apiResponse = client.UploadString(requestUrl, jsonPayload);

                    return apiResponse;
                }
            }
            catch (Exception exException)
            {
                LogFileErr("Error in SendJsonPostRequest: " + exException.Message);
            }

            return "";
        }

        public string FnCardInforStore(string CompanyId, string cardInfo, long ReserNo, string R_NO)
        {
            Hashtable htReturn = new Hashtable();
            try
            {
                // RNO is the reservation's R_NO. It is written as DISP_RS_NO, and as RS_NO when
                // W21 is 1.
                SqlQry = "SELECT R_NO FROM FO_RESERVE WHERE COMPANY_ID='" + SqlEscape(CompanyId) + "' AND RESERVE_NO ='" + ReserNo + "'";
                int RNO = objDb.wsGetInt(SqlQry);
                // ISNULL makes a missing flag read as 0, which selects the else branch below.
                SqlQry = "SELECT ISNULL(W21_IND,0) AS W21_IND  FROM FO_CONTROL WHERE COMPANY_ID='" + SqlEscape(CompanyId) + "' ";
                int W21 = objDb.wsGetInt(SqlQry);
                SqlQry = "";

                // Parse errors or a missing key lead to an exception here or on the following
                // lines, which the catch logs.
                JObject cardJson = JObject.Parse(cardInfo);

                var ChiferId = fnRetKey(CompanyId);
                // Only the data value is encrypted. Expiry date and holder name are stored as
                // received, and the key may be "" or null if fnRetKey found no row or failed.
                string EncVal = clsEnDeypt.Encrypt(ChiferId, cardJson["data"].ToString().Trim());

                // With W21 = 1 the row gets CC_FOR '1' and RS_NO = RNO. Otherwise it gets CC_FOR
                // '2' and RS_NO = ReserNo, e.g. ReserNo 1050 with R_NO 7 gives RS_NO 1050 and
                // DISP_RS_NO 7.
                if (W21 == 1)
                {
                    // C_DT uses local DateTime.Now text, not the GMT time used for the token.
                    SqlQry = "INSERT INTO AAFO0M0919 (COMPANY_ID,CC_FOR,RS_NO,S_NO,C_ID,C_EX,C_TY,DISP_RS_NO,C_AT_A,C_BY,C_DT) VALUES('" + SqlEscape(CompanyId) + "','1','" + RNO + "','1','"
                                    + SqlEscape(EncVal) + "','" + SqlEscape(cardJson["expiry_date"].ToString().Trim()) + "',NULL" + ",'" + RNO + "','" + SqlEscape(cardJson["card_holder_name"].ToString().Trim()) + "','admin','" + System.DateTime.Now + "'" + ")";
                }
                else
                {
                    SqlQry = "INSERT INTO AAFO0M0919 (COMPANY_ID,CC_FOR,RS_NO,S_NO,C_ID,C_EX,C_TY,DISP_RS_NO,C_AT_A,C_BY,C_DT) VALUES('" + SqlEscape(CompanyId) + "','2','" + ReserNo + "','1','"
                                    + SqlEscape(EncVal) + "','" + SqlEscape(cardJson["expiry_date"].ToString().Trim()) + "',NULL" + ",'" + RNO + "','" + SqlEscape(cardJson["card_holder_name"].ToString().Trim()) + "','admin','" + System.DateTime.Now + "'" + ")";
                }
                objDb.wsInsert(SqlQry);
            }
            catch (Exception ex)
            {
                LogFileErr("Step 14  +FnCardInforStore :result :" + ex);
                // Closing here means CreditCardInformation goes on to the CVV call and closes the
                // connection again.
                objDb.wsCloseConnection();
            }
            // The same string is returned whether or not the insert succeeded.
            return "CareInfoSucessfully";
        }

        /// <summary>
        /// Reads one mst_company row through objCon and returns only its s4_id column. Returns ""
        /// when there is no row and null on any exception.
        /// </summary>
        private string fnRetKey(string CompanyId)
        {
            string strval, keyval;
            System.Data.DataTable tbl = new System.Data.DataTable();
            try
            {
                strval = " select a4_id,b4_id,c4_id,d4_id,e4_id,f4_id,g4_id,h4_id,i4_id,j4_id,k4_id,l4_id,  m4_id,n4_id,o4_id,p4_id,q4_id,r4_id,s4_id,t4_id,u4_id,v4_id,w4_id,x4_id,y4_id,z4_id  from mst_company where company_id='" + SqlEscape(CompanyId) + "'";
                tbl = objCon.GetDatatable(strval);
                if (tbl.Rows.Count > 0)
                {
                    keyval = tbl.Rows[0]["s4_id"].ToString().Trim();
                }
                else
                {
                    keyval = "";
                }

                return keyval;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string SqlEscape(string value)
        {
            // Doubles single quotes so values stay inside SQL string literals, e.g. O'Neil becomes
            // O''Neil; null passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }

    #region Class CreditCard Models

    /// <summary>
    /// Deserialized by GenerateAccessToken, which reads only status, error and access_token.
    /// </summary>
    public class DranoviaApiResponse
    {
        public string prop_id { get; set; }
        public string access_token { get; set; }
        public long expires_at { get; set; }

        public string status { get; set; }
        public string error { get; set; }
    }

    /// <summary>
    /// Deserialized by GetCreditCardInfo, which reads only status, error and data. The holder name
    /// and expiry are taken from inside data by FnCardInforStore.
    /// </summary>
    public class CreditCardResponse
    {
        public string card_holder_name { get; set; }
        public string data { get; set; }
        public string expiry_date { get; set; }
        public string status { get; set; }
        public string error { get; set; }
    }

    /// <summary>
    /// Deserialized by GetCVVInfo; data is returned on any status other than Fail.
    /// </summary>
    public class CVVResponse
    {       
        public string data { get; set; }
        public string status { get; set; }
        public string error { get; set; }
    }

    #endregion
}
