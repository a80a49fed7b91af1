/*
 * Saves one channel manager property setup row to table YYINTM0100 and writes failures to text log
 * files. A caller fills a clsObjCM, assigns it to objclsData, then calls fnSaveChannelManager with
 * mode "New" or "Open". That method copies the fields into locals and opens a connection through
 * clsDbUtil. In New mode it checks for duplicates before inserting, and it builds every statement
 * from quoted values passed through SqlEscape. Errors are caught, logged by LogFileErrInv under
 * the application's LogFile folder, and returned as the message string, while an empty return
 * means the save went through.
 */
using System;
using System.Linq;
using CommonFunction;
using System.Data.SqlClient;
using System.IO;

namespace ChannelManagerLib
{
    public class clsControlpagetTrn
    {
        #region Declarative part

        /// <summary>
        /// One helper is shared by every call on this instance; fnSaveChannelManager opens its
        /// connection at the start and closes it on each duplicate return and after each write.
        /// </summary>
        private clsDbUtil objDb = new clsDbUtil();
        /// <summary>
        /// Holds the text of the latest statement, and each step overwrites it before running it.
        /// </summary>
        private string crSql = string.Empty;
        private string crTimeSpan = string.Empty;
        private string PropId = string.Empty;
        private string compId = string.Empty;
        private string UserId = string.Empty;

        private string glbalTm = string.Empty;

        /// <summary>
        /// Must be set before fnSaveChannelManager runs, because that method reads it outside its
        /// try block, so a null here or in PropertyName throws to the caller instead of coming back
        /// as a message.
        /// </summary>
        private clsObjCM _objclsData;
        public clsObjCM objclsData
        {
            get { return _objclsData; }
            set { _objclsData = value; }
        }
        #endregion
        /// <summary>
        /// Plain holder for one property's setup values; fnSaveChannelManager maps each of them to
        /// a YYINTM0100 column.
        /// </summary>
        public class clsObjCM
        {
            #region Private Declaration...


            private string _propertyName; private string _channelMngCode; private string _companyID; private string _cmHotelID; private string _internalHotelID; private string _serverName; private string _dbName;
            private string _user; private string _password; private string _chkActive;
            #endregion

            #region public Declaration...

            public string PropertyName
            {
                get { return _propertyName; }
                set { _propertyName = value; }
            }


            public string ChannelMngCode
            {
                get { return _channelMngCode; }
                set { _channelMngCode = value; }
            }
            public string CompanyID
            {
                get { return _companyID; }
                set { _companyID = value; }
            }
            public string CMHotelID
            {
                get { return _cmHotelID; }
                set { _cmHotelID = value; }
            }
            public string InternalHotelID
            {
                get { return _internalHotelID; }
                set { _internalHotelID = value; }
            }
            public string ServerName
            {
                get { return _serverName; }
                set { _serverName = value; }
            }
            public string DBName
            {
                get { return _dbName; }
                set { _dbName = value; }
            }
            public string User
            {
                get { return _user; }
                set { _user = value; }
            }
            public string Password
            {
                get { return _password; }
                set { _password = value; }
            }
            public string ChkActive
            {
                get { return _chkActive; }
                set { _chkActive = value; }
            }
            /// <summary>
            /// Written to COMPANY_ID on both insert and update, and stays "WS" unless the caller
            /// changes it.
            /// </summary>
            public string crCompId = "WS";
            #endregion
        }

        #region Function
        /// <summary>
        /// Save Channel Manager Setup
        /// </summary>
        /// <param name="CurrMode"></param>
        /// <param name="StrUserId"></param>
        /// <param name="crConString"></param>
        /// <returns></returns>

        public string fnSaveChannelManager(string CurrMode, string StrUserId, string crConString)
        {
            // Stays empty when the save succeeds, so "" is the success signal; a duplicate check
            // or a caught error puts a message here instead.
            string crRetMasg = "";
            string name = "";
            string ChannelMngCode = "";
            string crCompId = "";
            string crCMHotelId = "";
            string crInternalHotelId = "";

            string crSerName = "";
            string crDBName = "";
            string crCMId = "";
            string crPassword = "";
            string ChkActive = "";
            string CMTime = "";

            // Opened before the try, so a failure to connect reaches the caller as an exception
            // rather than as a returned message.
            objDb.wsOpenConnection(crConString);

            // Upper-casing means names are stored in upper case, e.g. "Sea View" is saved as "SEA
            // VIEW", and both the New-mode duplicate check and the Open-mode WHERE compare against
            // this form.
            name = objclsData.PropertyName.ToUpper();

            ChannelMngCode = objclsData.ChannelMngCode;
            crCompId = objclsData.CompanyID;
            crCMHotelId = objclsData.CMHotelID;
            crInternalHotelId = objclsData.InternalHotelID;

            crSerName = objclsData.ServerName;
            crDBName = objclsData.DBName;
            crCMId = objclsData.User;
            crPassword = objclsData.Password;
            ChkActive = objclsData.ChkActive;
            string _cid = objclsData.crCompId;

            try
            {

                if (glbalTm.Trim() == "") CMTime = "select CONVERT(VARCHAR,GETDATE(),101) + ' '+ CONVERT(VARCHAR,GETDATE(),108)";
                else  CMTime = "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + glbalTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + glbalTm.Trim() + "')) ,108),8) ";

                // The two New-mode checks run in order, and the first match found closes the
                // connection and returns its message without inserting anything.
                if (CurrMode == "New")
                {
                    crSql = "Select count(*) as cnt from YYINTM0100 where  COMPANY_NM='" + SqlEscape(name) + "'";
                    // The count comes back as text; Convert.ToInt32 turns it into a number, and
                    // any failure there lands in the catch below and the method returns its
                    // message.
                    string _strCount = objDb.wsGetVal(crSql);
                    if (System.Convert.ToInt32(_strCount) > 0)
                    {
                        objDb.wsCloseConnection();
                        crRetMasg = "Property Name already exists!...";
                        return crRetMasg;
                    }
                }
                // Only the pair of CM hotel ID and internal hotel ID must be new; either one alone
                // may repeat. For example, CM 101 with internal 5 is rejected if that pair already
                // exists, but CM 101 with internal 6 passes.
                if (CurrMode == "New")
                {
                    crSql = "Select count(*) as cnt from YYINTM0100 where  CM_HOTEL_ID='" + SqlEscape(crCMHotelId.Trim()) + "' AND INT_HOTEL_ID='"+ SqlEscape(crInternalHotelId.Trim()) +"'";
                    string _strCount = objDb.wsGetVal(crSql);
                    if (System.Convert.ToInt32(_strCount) > 0)
                    {
                        objDb.wsCloseConnection();
                        crRetMasg = "CM Hotel ID Name already exists!...";
                        return crRetMasg;
                    }
                }
                if (CurrMode == "New")
                {
                    // COMPANY_ID gets objclsData.crCompId, WIN_PROP_ID gets CompanyID, CM_ID gets
                    // ChannelMngCode, C_BY gets the user argument, and VACT_HOTEL_ID starts at
                    // '0'.
                    crSql = "INSERT INTO YYINTM0100" +
                            "(COMPANY_ID,COMPANY_NM,WIN_PROP_ID,CM_HOTEL_ID,INT_HOTEL_ID,CM_ID,SR_N,DB_N,US_ID,US_PS,C_BY,A_IND,VACT_HOTEL_ID) " +
                            " VALUES ('" + SqlEscape(_cid) + "','"
                            + SqlEscape(name.Trim()) + "','"
                            + SqlEscape(crCompId.Trim()) + "','"
                            + SqlEscape(crCMHotelId.Trim()) + "','"
                            + SqlEscape(crInternalHotelId.Trim()) + "','"
                            + SqlEscape(ChannelMngCode.Trim()) + "','"
                            + SqlEscape(crSerName.Trim()) + "','"
                            + SqlEscape(crDBName.Trim()) + "','"
                            + SqlEscape(crCMId.Trim()) + "','"
                            + SqlEscape(crPassword.Trim()) + "','"
                            + SqlEscape(StrUserId) + "','"
                            + SqlEscape(ChkActive.Trim()) + "' ,'0')";
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();

                }
                 // Open mode finds the row by COMPANY_NM and sets the same name again, so it edits
                 // an existing property rather than renaming one. It runs no duplicate checks and
                 // leaves C_BY and VACT_HOTEL_ID untouched. A mode other than New or Open runs no
                 // statement and returns an empty message.
                 if (CurrMode == "Open")
                {
                    crSql = "UPDATE YYINTM0100 SET COMPANY_ID ='" + SqlEscape(_cid.Trim()) + "',COMPANY_NM='" + SqlEscape(name)
                        + "',WIN_PROP_ID='" + SqlEscape(crCompId.Trim())
                        + "',CM_HOTEL_ID='" + SqlEscape(crCMHotelId)
                        + "',INT_HOTEL_ID='" + SqlEscape(crInternalHotelId.Trim())
                        + "',CM_ID='" + SqlEscape(ChannelMngCode.Trim())
                        + "',SR_N='" + SqlEscape(crSerName.Trim())
                        + "',DB_N='" + SqlEscape(crDBName.Trim())
                        + "',US_ID='" + SqlEscape(crCMId.Trim())
                        + "',US_PS='" + SqlEscape(crPassword.Trim())
                        + "', A_IND = '" + SqlEscape(ChkActive.Trim())
                        + "' WHERE COMPANY_NM='" + SqlEscape(name.Trim()) + "'";
                 
                    objDb.wsInsert(crSql);
                    objDb.wsCloseConnection();


                }
            }
            catch (Exception ex)
            {
               
                // Errors are logged, not rethrown, and their message is returned, so the caller
                // does not take a failed save for success. Passing "" for the date sends the
                // entry to the InvalidDate folder, and "" for the path names the file ".txt".
                crRetMasg = ex.Message;
                // If writing the log fails, LogFileErrInv throws, and that exception leaves this
                // method instead of the message being returned.
                LogFileErrInv("fnSaveChannelManager" + ex, "", "");

            }

            return crRetMasg;

        }

        /// <summary>
        /// Doubles each single quote so the value stays one SQL string literal, e.g. O'Neil becomes
        /// O''Neil. A null stays null and concatenates as nothing, giving ''.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes a timestamped entry to BaseDirectory\LogFile\Zoho\&lt;today&gt;\&lt;posting date
        /// or InvalidDate&gt;\&lt;StrPath&gt;.txt.
        /// </summary>
        public void LogFileErrInv(string Logerrors, string StrPath, string postingDate)
        {

            string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
            string postingFolder;
            try
            {
                // Any input that does not parse, including "" or null, lands in the catch. A value
                // that does parse is rewritten as yyyy-MM-dd, so differing input formats share one
                // folder.
                DateTime parsedDate = DateTime.Parse(postingDate);
                postingFolder = parsedDate.ToString("yyyy-MM-dd");
            }
            catch
            {
                postingFolder = "InvalidDate";
            }

            string LogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogFile", "Zoho", currentDate, postingFolder);
            // StrPath is trimmed outside any try, so a null path throws NullReferenceException
            // straight to the caller.
            string fullPath = Path.Combine(LogFolder, StrPath.Trim() + ".txt");

            try
            {

                // CreateDirectory builds every missing level of the path, including the date
                // folders.
                if (!Directory.Exists(LogFolder))
                    Directory.CreateDirectory(LogFolder);


                // A new file starts with the timestamp and then the message, while later entries
                // begin with a newline so that entries stay separated.
                if (!File.Exists(fullPath))
                {
                    using (StreamWriter sw = File.CreateText(fullPath))
                    {
                        sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + Logerrors);
                    }
                }
                else
                {

                    File.AppendAllText(fullPath, Environment.NewLine + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + Logerrors);
                }
            }
            catch (Exception ex)
            {
                // Wraps any I/O failure in a plain Exception whose message holds the original
                // message and stack trace as text, so the original exception type is not kept.
                throw new Exception(ex.Message + ex.StackTrace);

            }
        }

        #endregion

    }
}
