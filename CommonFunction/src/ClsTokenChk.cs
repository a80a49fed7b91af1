/*
 * Checks login tokens and password rules against per-company settings stored in SQL Server tables,
 * returning every verdict as a Hashtable of string flags. fnCheckToken decrypts a user id from an
 * encoded string, resolves the connection string for that user and compares the supplied token
 * with the stored one; the CONNSTR it returns can then feed the password methods. FnPswdStringChk,
 * FnPswdExpChk, FnPswdHistryChk and FnWeakPswdChk each read the mst_company policy flag first and
 * return RetVal "7" when it is 0. Otherwise they return "1" on success, a negative code on
 * failure, or "3" for an expiry warning. FnPswdExpChk relies on fngetGlobaltime filling the GMT
 * fields before its query is built.
 */
using System;
using System.Collections;
using System.Linq;

namespace CommonFunction
{
    /// <summary>
    /// The GMT fields are per-instance state, so the password methods need no set-up call except
    /// through FnPswdExpChk, which fills them itself.
    /// </summary>
    public class ClsTokenChk
    {
        /// <summary>
        /// CHKIND holds "true" or "false" once a token has been judged. It stays "" when
        /// EncryptValue or the user id part is empty, or when no AAMST0M0114 row is found. An
        /// exception instead yields an empty Hashtable.
        /// </summary>
        public Hashtable fnCheckToken(string EncryptValue, string DefconnString, string UserId)
        {
            string CheckInd = "";
            string sqlFormattedDate = string.Empty;
            string connstring = string.Empty;
            Hashtable htdo = new Hashtable();
            ClsDataBaseLog ldl = new ClsDataBaseLog();

            try
            {
                if (EncryptValue != "")
                {
                    EncryptDecypt.ClsEncryptDecrypt lobj = new EncryptDecypt.ClsEncryptDecrypt();
                    Encrypt_Decrypt obj = new Encrypt_Decrypt();
                    string strEncryptKey = "ENCRYPTION_KEY_PLACEHOLDER";
                    string EncodedValue = EncryptValue;
                    // Expects two '~'-separated parts shaped name=value: the first value is the
                    // encrypted user id, the second is the token. For "a=XYZ~b=T1==", strUserId is
                    // "XYZ" and Token is "T1==", because the split limit of 2 keeps later '='
                    // signs in the value.
                    string[] splitWholeText = EncodedValue.Split('~');
                    string[] changePassworNewPassword = splitWholeText[0].Split(new[] { '=' }, 2);
                    string[] LogIdPDB = splitWholeText[1].Split(new[] { '=' }, 2);
                    string strUserId = changePassworNewPassword[1];
                    string Token = LogIdPDB[1];
                    if (strUserId != "")
                    {
                        string UID = obj.Decrypt(strEncryptKey, strUserId);
                        // A connectionStrings entry named after the decrypted id takes priority;
                        // the database lookup below runs only when GetConnectionStringByName
                        // returns "".
                        string conSTR = GetConnectionStringByName(UID);
                        if (conSTR == "")
                        {
                            ChannelManagerLib.DAL.DBCon objDB = new ChannelManagerLib.DAL.DBCon(DefconnString);

                            // MULT_USR_LOGIN is read as MULTUSRLOG with a NULL default of 0, and
                            // the same row supplies the server, database, login and encrypted
                            // password columns used below.
                            sqlFormattedDate = " select ISNULL(MULT_USR_LOGIN,0) AS MULTUSRLOG,* from AAMST0M0114 (NOLOCK) where P_ID='" + SqlEscape(UID) + "'";

                            System.Data.DataTable dsgetConnectionstring = objDB.GetDatatable(sqlFormattedDate);
                            if (dsgetConnectionstring.Rows.Count > 0)
                            {
                                sqlFormattedDate = " Select s4_id from mst_company (NOLOCK) where company_id='WS'";

                                // The decryption key for US_PS is the s4_id of the company row
                                // with id 'WS'. Any "\0" padding left by decryption is stripped
                                // before the password goes into the connection string.
                                string strEncryptKey1 = objDB.Getstringvalue(sqlFormattedDate);
                                string WEBSERVICES_SECURITY_PASSWORD = lobj.fnDecrypt(dsgetConnectionstring.Rows[0]["US_PS"].ToString().Trim(), strEncryptKey1).Replace("\0", "").Trim();
                                connstring = "Server=" + dsgetConnectionstring.Rows[0]["SR_N"].ToString().Trim() + ";Database= " + dsgetConnectionstring.Rows[0]["DB_N"].ToString().Trim() + ";User ID=" + dsgetConnectionstring.Rows[0]["US_ID"].ToString().Trim() + ";Password=" + WEBSERVICES_SECURITY_PASSWORD + ";Max pool size=100;Pooling=yes;Connection Timeout=900;";

                                ChannelManagerLib.DAL.DBCon objDB1 = new ChannelManagerLib.DAL.DBCon(connstring);
                                sqlFormattedDate = " select TOKEN_ID from MST_USER (NOLOCK) where USER_ID='" + SqlEscape(UserId.Trim()) + "'";
                                string gTknStr = objDB1.Getstringvalue(sqlFormattedDate);
                                // Any MULTUSRLOG value other than "1" requires a strict token
                                // match; "1" accepts the user without reading the token at all.
                                if(dsgetConnectionstring.Rows[0]["MULTUSRLOG"].ToString().Trim()!="1")
                                {
                                    // The token must first equal TOKEN_ID exactly. The stored
                                    // value is then decrypted, and its 25 characters starting at
                                    // index 10 must equal the decrypted user id once both are
                                    // trimmed.
                                    if (gTknStr == Token)
                                    {
                                        string gTknstr = obj.Decrypt(strEncryptKey, gTknStr);
                                        string getConnTokenstr = gTknstr.Substring(10, 25);
                                        if (getConnTokenstr.Trim() == UID.Trim())
                                            CheckInd = "true";
                                        else
                                            CheckInd = "false";
                                    }
                                    else
                                        CheckInd = "false";
                                }
                                else
                                {
                                    CheckInd = "true";
                                }
                            }
                        }
                        else
                        {
                            ChannelManagerLib.DAL.DBCon objDB = new ChannelManagerLib.DAL.DBCon(DefconnString);

                            // This branch already has its connection string from configuration, so
                            // it reads only the MULTUSRLOG flag from the default database, not the
                            // whole row.
                            sqlFormattedDate = " select ISNULL(MULT_USR_LOGIN,0) AS MULTUSRLOG from AAMST0M0114 (NOLOCK) where P_ID='" + SqlEscape(UID) + "'";
                            string wCtrl1 = objDB.Getstringvalue(sqlFormattedDate);
                            connstring = conSTR;
                            ChannelManagerLib.DAL.DBCon objDB1 = new ChannelManagerLib.DAL.DBCon(connstring);
                            sqlFormattedDate = " select TOKEN_ID from MST_USER (NOLOCK) where USER_ID='" + SqlEscape(UserId.Trim()) + "'";
                            string gTknStr = objDB1.Getstringvalue(sqlFormattedDate);
                            if (wCtrl1.Trim() != "1")
                            {
                                if (gTknStr == Token)
                                {
                                    string gTknstr = obj.Decrypt(strEncryptKey, gTknStr);
                                    string getConnTokenstr = gTknstr.Substring(10, 25);
                                    if (getConnTokenstr.Trim() == UID.Trim())
                                        CheckInd = "true";
                                    else
                                        CheckInd = "false";
                                }
                                else
                                    CheckInd = "false";
                            }
                            else
                            {
                                CheckInd = "true";
                            }
                        }
                    }
                }
                // Only an explicit "false" is logged; the "" outcomes pass through without a log
                // entry.
                if (CheckInd.Trim() == "false")
                {
                    ldl.fnCreateLogtoDB("#USERID:" + UserId.Trim(), "WS", UserId, connstring, "LOGIN", "fnCheckToken", null, null, null, null, null);

                }
                // CONNSTR is whichever connection string was resolved, or "" if the code never got
                // that far.
                htdo.Add("CHKIND", CheckInd);
                htdo.Add("CONNSTR", connstring);
            }
            catch (Exception exee)
            {
                // The exception is logged against DefconnString because connstring may not have
                // been built yet.
                ldl.fnCreateLogtoDB("#" + exee.ToString(), "WS", UserId, DefconnString, "LOGIN", "fnCheckToken", null, null, null, null, null);
            }
            return htdo;
        }
        /// <summary>
        /// Filled by fngetGlobaltime. Only GMTCurDt is read in this class, by the FnPswdExpChk
        /// query, and each call overwrites the values left by the previous one.
        /// </summary>
        string glbalTm = "";
        string Error = "";
        string GMTCurDt = "";
        string GMTCurDt1 = "";
        string GMTCurTmHHMM = "";
        string GMTCurTmHHMMSS = "";
        string GMTCurDtTm = "";

        /// <summary>
        /// Doubles every single quote so the value can be placed inside a quoted SQL literal; null
        /// passes through as null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Here the name is the decrypted user id, so each user can have their own entry in the
        /// configuration file.
        /// </summary>
        private string GetConnectionStringByName(string name)
        {
            // Assume failure.
            string returnValue = "";

            // Look for the name in the connectionStrings section.
            System.Configuration.ConnectionStringSettings settings =
                System.Configuration.ConfigurationManager.ConnectionStrings[name];

            // If found, return the connection string.
            if (settings != null)
                returnValue = settings.ConnectionString;

            return returnValue;
        }

        /// <summary>
        /// Reads the mst_company policy flags, each defaulting to 0, and tests Pswd against them in
        /// a fixed order. It returns on the first failure, so the caller sees only one RetVal and
        /// message.
        /// </summary>
        public Hashtable FnPswdStringChk(string Company_id, string Pswd, string connstring )
        {
            ChannelManagerLib.DAL.DBCon objDB = new ChannelManagerLib.DAL.DBCon(connstring);
            Hashtable ht = new Hashtable();


            string sqlFormattedDate = " select isnull(px_ind,0) as px_ind,isnull(px_ln,0) as px_ln,isnull(px_uc,0) as px_uc,isnull(px_lc,0) as px_lc,isnull(px_nu,0) as px_nu ,isnull(px_sy,0) as px_sy  from mst_company where company_id='" + SqlEscape(Company_id.ToString().Trim()) + "'";

            System.Data.DataTable ds = objDB.GetDatatable(sqlFormattedDate);

            if (ds.Rows[0]["px_ind"].ToString().Trim() == "0")
            {
                ht.Add("PolicyInd", "0");
                ht.Add("RetVal", "7");
                ht.Add("RetTxt", "No Policy");
                return ht;
            }
            // A px_ind value other than "0" or "1" skips every rule and falls through to the
            // success result.
            if (ds.Rows[0]["px_ind"].ToString().Trim() == "1")
            {
                string symbolString = "";

                // Scans for five forbidden character codes and keeps only the first one found in
                // this order. The result is not reported until after the length, case and number
                // checks.
                if (Pswd.Contains(Convert.ToChar(39)))
                    symbolString = Convert.ToChar(39).ToString();
                else if (Pswd.Contains(Convert.ToChar(47)))
                    symbolString = Convert.ToChar(47).ToString();
                else if (Pswd.Contains(Convert.ToChar(92)))
                    symbolString = Convert.ToChar(92).ToString();
                else if (Pswd.Contains(Convert.ToChar(60)))
                    symbolString = Convert.ToChar(60).ToString();
                else if (Pswd.Contains(Convert.ToChar(62)))
                    symbolString = Convert.ToChar(62).ToString();

                // Length is measured on the trimmed password, while the character checks below use
                // it untrimmed. With px_ln 8, "abc " trims to length 3 and returns -2.
                if (Pswd.Trim().Length < Convert.ToInt32(ds.Rows[0]["px_ln"]))
                {
                    ht.Add("PolicyInd", "1");
                    ht.Add("RetVal", "-2");
                    ht.Add("RetTxt", "Password length should be  minimum " + ds.Rows[0]["px_ln"].ToString() + "characters");
                    return ht;
                }
                if (ds.Rows[0]["px_uc"].ToString().Trim() == "1")
                {
                    if (Pswd.Any(char.IsUpper) != true)
                    {
                        ht.Add("PolicyInd", "1");
                        ht.Add("RetVal", "-3");
                        ht.Add("RetTxt", "Password should have atleast 1 upper case Letter");
                        return ht;
                    }
                }

                if (ds.Rows[0]["px_lc"].ToString().Trim() == "1")
                {
                    if (Pswd.Any(char.IsLower) != true)
                    {
                        ht.Add("PolicyInd", "1");
                        ht.Add("RetVal", "-4");
                        ht.Add("RetTxt", "Password should have atleast 1 lower case Letter");
                        return ht;
                    }
                }

                if (ds.Rows[0]["px_nu"].ToString().Trim() == "1")
                {
                    // char.IsNumber accepts any Unicode numeric character, not only ASCII digits.
                    if (Pswd.Any(char.IsNumber) != true)
                    {
                        ht.Add("PolicyInd", "1");
                        ht.Add("RetVal", "-5");
                        ht.Add("RetTxt", "Password should have atleast 1 Number");
                        return ht;
                    }
                }

                if (symbolString != "")
                {
                    ht.Add("PolicyInd", "1");
                    ht.Add("RetVal", "-6");
                    ht.Add("RetTxt", symbolString + "not allowed in Password");
                    return ht;

                }

                String[] strSymbol;
                if (ds.Rows[0]["px_sy"].ToString().Trim() == "1")
                {
                    // Character codes that count as allowed symbols; a single one of them anywhere
                    // in the password satisfies the px_sy rule.
                    String strSymbol1 = "33,34,35,36,37,38,40,41,42,43,44,45,46,61,63,64,91,93,94,95,96,123,124,125,126";
                    strSymbol = strSymbol1.Split(',');
                    symbolString = "";

                    for (int f = 0; f < strSymbol.Length; f++)
                    {
                        if (Pswd.Contains(Convert.ToChar(Convert.ToInt32(strSymbol[f]))))
                            symbolString = "1";
                    }
                    if (symbolString == "")
                    {
                        ht.Add("PolicyInd", "1");
                        ht.Add("RetVal", "-7");
                        ht.Add("RetTxt", "Password should have atleast one allowed Symbol");
                        return ht;

                    }
                }
            }

            // Reached when every enabled rule passes, or when px_ind is neither "0" nor "1".
            ht.Add("PolicyInd", "1");
            ht.Add("RetVal", "1");
            ht.Add("RetTxt", "");
            return ht;


        }
        /// <summary>
        /// Works out how many days remain until the password expires. The expiry date is the last
        /// password date, or update_dt if that is null, plus px_ex days (7 when null).
        /// </summary>
        public  Hashtable FnPswdExpChk(string Company_id,string  User_id,string connstring)
        {
            // Must run before the query string is built, since the query embeds GMTCurDt as the
            // current date.
            fngetGlobaltime(Company_id, connstring);
            ChannelManagerLib.DAL.DBCon objDB = new ChannelManagerLib.DAL.DBCon(connstring);
            Hashtable ht = new Hashtable();

            // diffdays and diffdays1 are computed the same way; the first drives the expired test
            // and the second the warning and its message.
            string sqlFormattedDate = " select datediff(d," + GMTCurDt + " , convert (varchar,dateadd(d,isnull(px_ex,7),isnull(a.pass_l_dt,a.update_dt)),101)) as diffdays  ,datediff(d," + GMTCurDt + ",convert (varchar,dateadd(d,isnull(px_ex,7),isnull(a.pass_l_dt,a.update_dt)),101)) as diffdays1  ,isnull(b.px_ind,0) as vpx_ind  from mst_user a  inner join mst_company b on b.company_id=a.company_id where a.company_id='" + SqlEscape(Company_id.Trim()) + "' and a.user_id ='" + SqlEscape(User_id.Trim()) + "'";

            System.Data.DataTable ds = objDB.GetDatatable(sqlFormattedDate);
            if(ds.Rows.Count>0)
            {
                foreach(System.Data.DataRow dr in ds.Rows)
                {

                    if (dr["vpx_ind"].ToString().Trim() == "0")
                    {
                        ht.Add("PswdExpInd", "0");
                        ht.Add("RetVal", "7");
                        ht.Add("RetTxt", "No Policy");
                        return ht;
                    }
                    // With px_ex 30 and a password changed 30 days ago, diffdays is 0 and counts
                    // as expired (-1). Changed 27 days ago gives 3, which falls to the warning
                    // below.
                    if (Convert.ToInt32(dr["diffdays"].ToString().Trim()) <= 0)
                    {
                        ht.Add("PswdExpInd", "1");
                        ht.Add("RetVal", "-1");
                        ht.Add("RetTxt", "Password has expired");
                        return ht;
                    }

                    // A value of 1 to 4 returns RetVal "3" with the day count in the text, so the
                    // caller can warn without refusing the login.
                    if (Convert.ToInt32(dr["diffdays1"].ToString().Trim()) < 5)
                    {
                        ht.Add("PswdExpInd", "1");
                        ht.Add("RetVal", "3");
                        ht.Add("RetTxt", "Password expires in " + dr["diffdays1"].ToString().Trim() + " Days");
                        return ht;
                    }

                }

            }

            // Also returned when the user/company join finds no row.
            ht.Add("PswdExpInd", "1");
            ht.Add("RetVal", "1");
            ht.Add("RetTxt", "");
            return ht;
        }
        /// <summary>
        /// Rejects a new password that matches one of the user's most recent stored passwords; the
        /// number checked comes from px_his.
        /// </summary>
        public Hashtable FnPswdHistryChk(string Company_id, string DecryptPswd, string connstring, string UserId)
        {
            ChannelManagerLib.DAL.DBCon objDB = new ChannelManagerLib.DAL.DBCon(connstring);
            Hashtable ht = new Hashtable();

            string sqlFormattedDate = " select isnull(px_ind,0) as px_ind,isnull(px_his,0) as px_his  from mst_company where company_id='" + SqlEscape(Company_id.Trim()) + "'";

            System.Data.DataTable ds = objDB.GetDatatable(sqlFormattedDate);

            if (ds.Rows[0]["px_ind"].ToString().Trim() == "0")
            {
                ht.Add("HisInd", "0");
                ht.Add("RetVal", "7");
                ht.Add("RetTxt", "No Policy");
                return ht;
            }
            // px_his of 0 disables the history check even when the policy flag is on.
            int oldPwdcheck = Convert.ToInt32(ds.Rows[0]["px_his"].ToString().Trim());
            if (oldPwdcheck > 0)
            {
                // The inner TOP query keeps only the newest N rows by S_NO. With px_his 3, the
                // password is compared with the three highest S_NO entries and older ones are
                // ignored.
                sqlFormattedDate = " select * from (select TOP " + oldPwdcheck + " L_P  from AAMST0M0191 where U_ID='" + SqlEscape(UserId.Trim()) + "' order by S_NO desc ) tq1   where L_P='" + SqlEscape(DecryptPswd.Trim()) + "'";
                System.Data.DataTable ds1 = objDB.GetDatatable(sqlFormattedDate);

                if (ds1.Rows.Count > 0)
                {
                    ht.Add("HisInd", "0");
                    ht.Add("RetVal", "-1");
                    ht.Add("RetTxt", "New Password already used");
                    return ht;
                }
            }

            ht.Add("HisInd", "1");
            ht.Add("RetVal", "1");
            ht.Add("RetTxt", "");
            return ht;
        }
        /// <summary>
        /// Checks the trimmed password against the AAMST0M0890 list. Any matching row gives WeakInd
        /// "0" and RetVal "-1".
        /// </summary>
        public Hashtable FnWeakPswdChk(string Company_id, string DecryptPswd, string connstring)
        {
            ChannelManagerLib.DAL.DBCon objDB = new ChannelManagerLib.DAL.DBCon(connstring);
            Hashtable ht = new Hashtable();
            string sqlFormattedDate = " select isnull(px_ind,0) as px_ind  from mst_company where company_id='" + SqlEscape(Company_id.Trim()) + "'";
      
            System.Data.DataTable ds = objDB.GetDatatable(sqlFormattedDate);

            if (ds.Rows[0]["px_ind"].ToString().Trim() == "0")
            {
                ht.Add("WeakInd", "0");
                ht.Add("RetVal", "7");
                ht.Add("RetTxt", "No Policy");
                return ht;
            }

            string safePswd = SqlEscape(DecryptPswd.Trim());
            // A row matches in three ways: exact equality, a list entry found inside the password
            // when its substr_chk is 1, or the password found inside a list entry. With entry
            // "password" and substr_chk 1, "mypassword1" matches the second way, and "pass"
            // matches the third whatever substr_chk is.
            sqlFormattedDate = " select  weak_psw  from AAMST0M0890 where weak_psw='" + safePswd + "' or (patindex('%'+weak_psw+'%','" + safePswd + "')>0 and substr_chk=1)   or  (patindex('%'+'" + safePswd + "'+'%',WEAK_PSW)>0)";
            System.Data.DataTable ds1 = objDB.GetDatatable(sqlFormattedDate);

            if (ds1.Rows.Count > 0)
            {
                ht.Add("WeakInd", "0");
                ht.Add("RetVal", "-1");
                ht.Add("RetTxt", "Weak Password");
                return ht;
            }

            
            ht.Add("WeakInd", "1");
            ht.Add("RetVal", "1");
            ht.Add("RetTxt", "");
            return ht;
        }
        /// <summary>
        /// Gets the company's GMT time once, then formats it five ways into the instance fields.
        /// Error is passed by ref to every call, so it holds whatever the last call left in it.
        /// </summary>
        private void fngetGlobaltime(string compId, string connString)
        {
            GreenwichMeanTime lobj = new GreenwichMeanTime();
            glbalTm = lobj.fnGetGMTTime(compId.Trim(), connString,"1");
            GMTCurDt = lobj.fnGetGMT(GreenwichMeanTime.wGMT.wMMDDYYYY, glbalTm.Trim(), ref Error);
            GMTCurDt1 = lobj.fnGetGMT(GreenwichMeanTime.wGMT.wDDMMYYYY, glbalTm.Trim(), ref Error);
            GMTCurDtTm = lobj.fnGetGMT(GreenwichMeanTime.wGMT.wMMDDYYYYHHMMSS, glbalTm.Trim(), ref Error);
            GMTCurTmHHMM = lobj.fnGetGMT(GreenwichMeanTime.wGMT.wHHMM, glbalTm.Trim(), ref Error);
            GMTCurTmHHMMSS = lobj.fnGetGMT(GreenwichMeanTime.wGMT.wHHMMSS, glbalTm.Trim(), ref Error);
        }
    }
}
