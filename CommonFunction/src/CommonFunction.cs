/*
 * Formats decimal amounts as grouped currency text, encrypts and decrypts strings, pushes
 * inventory and rates per hotel through channel-manager classes, and builds SQL Server expressions
 * for a company's local time. The inventory and rate classes read hotel/channel-manager pairs for
 * one company from YYINTM0101 and dispatch each row by its CM_ID. Each of those classes keeps its
 * own Conn and Common instance, and sets USERID, COMPANYID and CONSTRING on the Common before the
 * first call that may use it. GreenwichMeanTime works in two steps: fnGetGMTTime looks up a
 * company's UTC offset, and fnGetGMT embeds such an offset text in a SQL time expression.
 */
using System;
using System.Data;
using System.Globalization;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using wsInit;
using System.Web;
using System.Xml.Linq;

namespace CommonFunction
{
    public class CurrencyFormat
    {
        private Common objCmn = new Common();
        /// <summary>
        /// Rounds cVal to nDec places, lets a culture's "C" format supply digit grouping (cFmt "L"
        /// uses hi-IN, "M" or empty uses en-US), strips the currency symbol, then rebuilds the
        /// fraction from the plain cVal.ToString() so it has exactly nDec digits. Example with "M"
        /// and nDec 2: 1234567.5 gives "$1,234,567.50", then "1,234,567.50", cut to "1,234,567";
        /// the raw text "1234567.5" gives ".5", padded to ".50", so the result is "1,234,567.50".
        /// Formatting failures are rethrown with the tmpnds trace in front.
        /// </summary>
        public string FormatCurrency(string cFmt, decimal cVal, int nDec, string cSuf = "", string cDecSep = "", string cSym = "")
        {
            // Trace text built up during formatting; it goes only into the message of the rethrown
            // exception.
            string tmpnds = string.Empty;
            try
            {
                //cFmt:  {L=Lakhs,M=Million}
                // cVal contains value Ex : 120.00
                //cDecSep Decimal Separator. Default is "."
                int dInd;
                int di;
                string cCheckPadding = string.Empty;
                string curVal = string.Empty;
                string cUnformatedVal = string.Empty;
                System.Globalization.CultureInfo cultInfo;
                string[] cResult;
                string cSub;
                char ch;
                int ndifCurPadding;
                int ncSm;
                int np;

                // Zero takes its own path: no rounding, no fraction rebuild, and cSym, cSuf and
                // cDecSep are ignored. For "M", en-US 0 gives "$0.00", and dropping the first
                // character leaves "0.00".
                if (cVal != 0)
                {
                    // Math.Round(decimal, int) rounds midpoints to even, so with nDec 0, 1234.5
                    // becomes 1234 and 1235.5 becomes 1236. Rounding never adds trailing zeros,
                    // which is why the fraction is padded further down.
                    cVal = Math.Round(cVal, nDec);
                    cUnformatedVal = cVal.ToString();
                    if (cFmt == "")
                        cFmt = "M";
                    if (cFmt == "L")
                    {
                        cultInfo = CultureInfo.CreateSpecificCulture("hi-IN");
                        curVal = cVal.ToString("C", cultInfo);
                        // The hi-IN result may have a space between the symbol and the number. If
                        // it does, the part after the space is kept; otherwise a leading non-digit
                        // character is dropped.
                        if (curVal.Contains(" "))
                        {
                            cResult = curVal.Split(' ');
                            curVal = "" + cResult[1] + "";
                            curVal = curVal.ToString().Trim();
                        }
                        else
                        {
                            cSub = curVal.Substring(0, 1);
                            ch = Convert.ToChar(cSub);
                            if (!Char.IsDigit(ch))
                            {
                                curVal = curVal.Remove(0, 1);
                            }
                        }
                    }
                    else if (cFmt == "M")
                    {
                        cultInfo = CultureInfo.CreateSpecificCulture("en-US");
                        curVal = cVal.ToString("C", cultInfo);
                        // The sign is read from the raw text because a negative en-US currency
                        // string starts with two non-digit characters. Both are removed and a
                        // plain "-" is put back in front.
                        if (cUnformatedVal.Substring(0, 1) == "-")
                        {
                            curVal = curVal.Remove(0, 2);
                            curVal = "-" + curVal;
                        }
                        else
                            curVal = curVal.Remove(0, 1);
                    }

                    if (nDec != 0)
                    {
                        // Only the integer part, with its group separators, is kept from the
                        // culture string; anything from the first "." onward is replaced by the
                        // rebuilt fraction.
                        dInd = curVal.IndexOf(".");
                        tmpnds = tmpnds + "dInd=" + dInd + "curVal=" + curVal;

                        if (dInd != -1)
                        {
                            curVal = curVal.Remove(dInd);  // Remove floating point 
                        }

                        // A whole number has no "." in its raw text, so ".0" is used as the start;
                        // with nDec 2 this pads to ".00".
                        di = cUnformatedVal.IndexOf(".");
                        if (di != -1)
                        {
                            cCheckPadding = cUnformatedVal.Substring(di);
                        }
                        else
                        {
                            cCheckPadding = ".0";
                        }
                        // ncSm is the number of fraction digits after the "."; with ".5" it is 1.
                        ncSm = cCheckPadding.Length - 1;
                        if (nDec > ncSm)
                        {
                            ndifCurPadding = nDec - ncSm;
                            for (int i = 0; i < ndifCurPadding; i++)
                            {
                                cCheckPadding = cCheckPadding + "0";
                            }
                        }
                        else
                        {
                            // Shortens the fraction from the right until nDec digits remain.
                            // Remove(i) keeps the first i characters, so ".123" with nDec 2
                            // becomes ".12" at i = 3.
                            for (int i = ncSm; i > nDec; i--)
                            {
                                tmpnds = tmpnds + "dVal1=" + cCheckPadding;
                                cCheckPadding = cCheckPadding.Remove(i);
                            }
                        }
                        curVal += cCheckPadding;
                    }
                    else
                    {
                        // With nDec 0 the fraction is dropped entirely; the value was already
                        // rounded above, so nothing is truncated here.
                        dInd = curVal.IndexOf(".");
                        tmpnds = tmpnds + "2-dVal=" + dInd + "curVal=" + curVal;
                        if (dInd != -1)
                        {
                            curVal = curVal.Remove(dInd);  // Remove floating point 
                        }
                    }

                    // Symbol, then suffix, then the separator swap: because the swap runs last,
                    // any "." inside cSym or cSuf is also replaced. Group separators "," are never
                    // changed.
                    if (cSym != "")
                    {
                        curVal = cSym + curVal;
                    }

                    if (cSuf != "")
                    {
                        curVal = curVal + cSuf;
                    }

                    if (cDecSep != "")
                    {
                        curVal = curVal.Replace(".", cDecSep);
                    }
                    
                }
                else
                {
                    if (cFmt == "")
                        cFmt = "M";
                    if (cFmt == "L")
                    {
                        cultInfo = CultureInfo.CreateSpecificCulture("hi-IN");
                        curVal = cVal.ToString("C", cultInfo);
                    }
                    else if (cFmt == "M")
                    {
                        cultInfo = CultureInfo.CreateSpecificCulture("en-US");
                        curVal = cVal.ToString("C", cultInfo);
                    }

                    curVal = curVal.Remove(0, 1);
                    cResult = curVal.Split(' ');
                    if (cResult.Length > 1)
                    {
                        curVal = cResult[1].ToString().Trim();
                    }

                }


                return curVal.Trim();

            }
            catch (Exception ec)
            {
                throw new Exception(tmpnds + Environment.NewLine + ec.ToString());
            }
        }
    }
    public class Encrypt_Decrypt
    {
        /// <summary>
        /// Returns the AES ciphertext of data as lowercase hex. It returns null when data is null
        /// or empty, or when a CryptographicException occurs. GetHashKeys runs outside the try, so
        /// its exceptions, such as a null key, reach the caller.
        /// </summary>
        public string Encrypt(string key, string data)
        {
            string encrypted = null;
            byte[][] keys = GetHashKeys(key);
            try
            {
                encrypted = EncryptStringToBytes_Aes(data, keys[0], keys[1]);
            }
            catch (CryptographicException)           { }
            catch (ArgumentNullException)            { }
            return encrypted;
        }

        /// <summary>
        /// Expects hex as produced by Encrypt under the same key. It returns null for empty input
        /// or a CryptographicException such as a padding mismatch from a wrong key. Null,
        /// odd-length or non-hex input throws from StringToByteArray, and those exceptions are not
        /// caught here.
        /// </summary>
        public string Decrypt(string key, string data)
        {
            string decrypted = null;
            byte[][] keys = GetHashKeys(key);

            try
            {
                decrypted = DecryptStringFromBytes_Aes(data, keys[0], keys[1]);
            }
            catch (CryptographicException)        { }
            catch (ArgumentNullException)         { }
            return decrypted;
        }

        /// <summary>
        /// The AES key is the 32-byte SHA-256 hash of the UTF-8 passphrase, which selects AES-256.
        /// The IV is that same hash cut to its first 16 bytes by Array.Resize. Since both come only
        /// from the passphrase, the same key and text always produce the same hex.
        /// </summary>
        private byte[][] GetHashKeys(string key)
        {
            byte[][] result = new byte[2][];
            Encoding enc = Encoding.UTF8;
            SHA256 sha2 = new SHA256CryptoServiceProvider();
            byte[] rawKey = enc.GetBytes(key);
            byte[] rawIV = enc.GetBytes(key);
            byte[] hashKey = sha2.ComputeHash(rawKey);
            byte[] hashIV = sha2.ComputeHash(rawIV);
            Array.Resize(ref hashIV, 16);
            result[0] = hashKey;
            result[1] = hashIV;
            return result;
        }

        /// <summary>
        /// Encrypts with AesManaged's default CBC mode and PKCS7 padding; StreamWriter encodes the
        /// text as UTF-8 before it enters the crypto stream.
        /// </summary>
        private string EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("IV");
            // Declare the streams used
            // to encrypt to an in memory
            // array of bytes.
            byte[] encrypted;

            ICryptoTransform encryptor;

            // Create an AesManaged object
            // with the specified key and IV.
            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {

                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {

                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // Read only after the StreamWriter is disposed, because disposing it
                        // flushes and closes the CryptoStream, which writes the final padded
                        // block. Reading earlier would lose that block. ToArray still works on the
                        // MemoryStream after the CryptoStream closes it.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes as a hex string.

            string encPass = ByteArrayToString(encrypted);

            return encPass;

        }



        /// <summary>
        /// Writes two lowercase hex digits per byte, e.g. {0x0A, 0xFF} becomes "0aff".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Reverses ByteArrayToString by reading two characters per byte, e.g. "0aff" becomes {10,
        /// 255}. Either letter case parses. An odd length makes the last Substring throw.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Aes.Create() has the same CBC/PKCS7 defaults as the AesManaged used for encryption, so
        /// both sides match as long as the key and IV do. An empty hex string becomes a zero-length
        /// array and fails the check below.
        /// </summary>
        private string DecryptStringFromBytes_Aes(string cipherTextString, byte[] Key, byte[] IV)
        {
            byte[] cipherText1 = StringToByteArray(cipherTextString);
            byte[] cipherText = cipherText1;


            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (Aes rijAlg = Aes.Create())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                var decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {

                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }


            }

            return plaintext;

        }

        /// <summary>
        /// Reverses the input, takes its ASCII bytes, and adds 127 to each to form a new character.
        /// Example: "AB" reverses to "BA", bytes 66 and 65 give chars 193 and 192. Non-ASCII
        /// characters become '?' (63) under ASCII encoding, so they come back as '?' after
        /// decoding. Any exception, including one from null input, yields "".
        /// </summary>
        public string fnGetEncrypt_StrValue(string InputValue)
        {
            string OutValue = "";
            try
            {
                char[] charArr = InputValue.ToCharArray();
                string allChar = string.Empty;
                for (int sPadding = charArr.Length - 1; sPadding > -1; sPadding--)
                {
                    allChar = allChar + charArr[sPadding];
                }
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(allChar);
                int InputLength = allChar.Length;
                for (int i = 0; InputLength > i; i++)
                {
                    allChar = allChar + (char)(bytes[i] + 127);
                }
                // The shifted characters were appended after the reversed text, so skipping the
                // first charArr.Length characters leaves only them.
                OutValue = allChar.Substring(charArr.Length);

                string decVal = fnGetDecrypt_StrValue(OutValue);
            }
            catch (Exception ex)
            {
            }
            return OutValue;
        }

        /// <summary>
        /// Subtracts 127 from each character, taking the absolute value if the result is negative,
        /// then reverses the text. Example: chars 193 and 192 give "BA", which becomes "AB". This
        /// undoes fnGetEncrypt_StrValue for ASCII input. Null input is caught and returns "".
        /// </summary>
        public string fnGetDecrypt_StrValue(string InputValue)
        {
            string OutValue = "";
            try
            {
                char[] OldCharArr = InputValue.ToCharArray();
                string NewChar = string.Empty;
                for (int i = 0; OldCharArr.Length > i; i++)
                {
                    int oAlofChar = OldCharArr[i] - 127;
                    if (oAlofChar < 0)
                    {
                        oAlofChar = oAlofChar * -1;
                    }
                    NewChar = NewChar + (char)oAlofChar;
                }

                int NewCharLength = NewChar.Length;
                // Reverses the text by appending its characters last to first; the Substring below
                // then drops the original half, e.g. "BA" becomes "BAAB" and then "AB".
                for (int nPad = NewCharLength - 1; nPad > -1; nPad--)
                {
                    NewChar = NewChar + NewChar.Substring(nPad, 1);
                }

                OutValue = NewChar.Substring(OldCharArr.Length);
            }
            catch (Exception ex)
            {
            }
            return OutValue;
        }

    }
    public class GDSInventory
    {
        #region  Initialisation

        private Conn objCon = new Conn();
        private Common objCmn = new Common();
        private ClsDataBaseLog objLog = new ClsDataBaseLog();

        #endregion

        /// <summary>
        /// Sets the shared Common's identity, then walks every hotel row of the company. For each
        /// row it logs a "company-CM_ID-hotel" marker through fnCreateTextFile. Codes "STH", "STM"
        /// and "SNX" use their own ChannelManagerLib classes, "SYN" does nothing, and any other
        /// code goes to GetInventoryCHMGR. fullInvFlag 1 requests a full push with "F"; any other
        /// value calls the partial method. An exception logs its message and skips all remaining
        /// rows, because the catch sits outside the loop.
        /// </summary>
        public void fnInventoryPosting(string compId, string connString, int fullInvFlag)
        {
            objCmn.USERID = "admin";
            objCmn.COMPANYID = compId;
            objCmn.CONSTRING = connString;

            SqlConnection conn = new SqlConnection(connString);
            SqlCommand cmd = new SqlCommand();
            try
            {
                string strSql = "";
                // Single quotes in compId are doubled because the value is placed inside a SQL
                // string literal; a null compId becomes an empty literal.
                strSql = "SELECT INT_HOTEL_ID,CM_ID FROM YYINTM0101 WHERE COMPANY_ID='" + (compId ?? "").Replace("'", "''") + "'";
                // The connection is opened once here and shared by GetDataTable for the whole
                // loop. The finally block closes and disposes it even on failure.
                if (conn != null && cmd != null) if (conn.State == ConnectionState.Closed) conn.Open();
                DataTable dt = objCon.GetDataTable("1", conn, cmd, strSql);
                if (dt.Rows.Count != 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string strCmId = dt.Rows[i]["CM_ID"].ToString().Trim();
                        objCmn.fnCreateTextFile(compId.Trim() + "-" + strCmId.Trim() + "-" + dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "GDSInventory");

                        if (strCmId.Trim() == "STH")
                        {
                            ChannelManagerLib.GetInventorySTH wSth = new ChannelManagerLib.GetInventorySTH();
                            wSth.crConString = connString.Trim();
                            string strRate = "";
                            if (fullInvFlag == 1)
                                strRate = wSth.crInvSTH(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "F");
                            else
                                strRate = wSth.crInvSTHPartial(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim());
                            // Only non-null results are written, tagged with a name that depends
                            // on the channel-manager branch.
                            if (strRate != null)
                                objCmn.fnCreateTextFile(strRate, "GDSInventory");
                        }
                        else if (strCmId.Trim() == "SYN")
                        {
                        }
                        else if (strCmId.Trim() == "STM")
                        {
                            ChannelManagerLib.GetInventorySTM wSTM = new ChannelManagerLib.GetInventorySTM();
                            wSTM.crConString = connString.Trim();
                            string strRate = "";
                            if (fullInvFlag == 1)
                                strRate = wSTM.crInvSTM(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "F");
                            else
                                strRate = wSTM.crInvSTMPartial(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim());
                            if (strRate != null)
                                objCmn.fnCreateTextFile(strRate, "SiteMinder");

                        }
                        else if (strCmId.Trim() == "SNX")
                        {
                            ChannelManagerLib.clsSyncInventorySNX wSNX = new ChannelManagerLib.clsSyncInventorySNX();
                            wSNX.crConString = connString.Trim();
                            string strRate = "";
                            if (fullInvFlag == 1)
                                strRate = wSNX.crInvSNX(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "F");
                            else
                                strRate = wSNX.crInvSNXPartial(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim());
                            if (strRate != null)
                                objCmn.fnCreateTextFile(strRate, "SYNXIS");
                        }
                        else
                        {
                            ChannelManagerLib.GetInventoryCHMGR wCHMGR = new ChannelManagerLib.GetInventoryCHMGR();
                            wCHMGR.crConString = connString.Trim();
                            string strRate = "";
                            if (fullInvFlag == 1)
                                strRate = wCHMGR.crInvCHMGR(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "F");
                            else
                                strRate = wCHMGR.crInvCHMGRPartial(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim());
                            if (strRate != null)
                                objCmn.fnCreateTextFile(strRate, "GDSInventory");

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objCmn.fnCreateTextFile(ex.Message.ToString(), "GDSInventory");
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
        }

    }


    public class GDSRateSync
    {
        #region  Initialisation

        private Conn objCon = new Conn();
        private Common objCmn = new Common();

        #endregion

        /// <summary>
        /// Follows the same row walk and CM_ID dispatch as fnInventoryPosting, but writes no
        /// per-row marker. Full and partial runs call the same crRateMsg method and differ only in
        /// the last argument, "F" when fullRateFlag is 1 and "" otherwise. Any exception ends the
        /// loop silently, and the connection is still closed in finally.
        /// </summary>
        public void fnRatePosting(string compId, string connString, int fullRateFlag)
        {
            objCmn.USERID = "admin";
            objCmn.COMPANYID = compId;
            objCmn.CONSTRING = connString;

            SqlConnection conn = new SqlConnection(connString);
            SqlCommand cmd = new SqlCommand();
            try
            {
                string strSql = "";
                strSql = "SELECT INT_HOTEL_ID,CM_ID FROM YYINTM0101 WHERE COMPANY_ID='" + (compId ?? "").Replace("'", "''") + "'";
                if (conn != null && cmd != null) if (conn.State == ConnectionState.Closed) conn.Open();
                DataTable dt = objCon.GetDataTable("1", conn, cmd, strSql);
                if (dt.Rows.Count != 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string strCmId = dt.Rows[i]["CM_ID"].ToString().Trim();
                        // "SYN" rows do nothing, and codes not listed here fall through to the
                        // generic GetRateMsgCHMGR branch.
                        if (strCmId.Trim() == "STH")
                        {
                            ChannelManagerLib.GetRateMsgSTH wSth = new ChannelManagerLib.GetRateMsgSTH();
                            wSth.crConString = connString.Trim();
                            string strRate = "";
                            if (fullRateFlag == 1)
                                strRate = wSth.crRateMsgSTH(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "F");
                            else
                                strRate = wSth.crRateMsgSTH(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "");
                            if (strRate != null)
                                objCmn.fnCreateTextFile(strRate, "GDSDranoviaRate");
                        }
                        else if (strCmId.Trim() == "SYN")
                        {
                        }
                        else if (strCmId.Trim() == "STM")
                        {
                            ChannelManagerLib.GetRateMsgSTM wSTM = new ChannelManagerLib.GetRateMsgSTM();
                            wSTM.crConString = connString.Trim();
                            string strRate = "";
                            if (fullRateFlag == 1)
                                strRate = wSTM.crRateMsgSTM(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "F");
                            else
                                strRate = wSTM.crRateMsgSTM(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "");
                            if (strRate != null)
                                objCmn.fnCreateTextFile(strRate, "SITEMINDERRATE");
                        }
                        else if (strCmId.Trim() == "SNX")
                        {
                            ChannelManagerLib.clsSyncRateSNX wSNX = new ChannelManagerLib.clsSyncRateSNX();
                            wSNX.crConString = connString.Trim();
                            string strRate = "";
                            if (fullRateFlag == 1)
                                strRate = wSNX.crRateMsgSNX(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "F");
                            else
                                strRate = wSNX.crRateMsgSNX(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "");

                            if (strRate != null)
                                objCmn.fnCreateTextFile(strRate, "SYNXIS");

                        }
                        else
                        {
                            ChannelManagerLib.GetRateMsgCHMGR wCHMGR = new ChannelManagerLib.GetRateMsgCHMGR();
                            wCHMGR.crConString = connString.Trim();
                            string strRate = "";
                            if (fullRateFlag == 1)
                                strRate = wCHMGR.crRateMsgCHMGR(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "F");
                            else
                                strRate = wCHMGR.crRateMsgCHMGR(compId.Trim(), strCmId.Trim(), dt.Rows[i]["INT_HOTEL_ID"].ToString().Trim(), "");
                            if (strRate != null)
                                objCmn.fnCreateTextFile(strRate, "GDSRateCHR");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
        }
    }
    public class GreenwichMeanTime
    {
        #region  Initialisation

        private Conn objCon = new Conn();
        private Common objCmn = new Common();

        #endregion

        /// <summary>
        /// Runs three lookups on one connection: the company's LOC_SEQ_NO (0 when NULL), the UTC_TM
        /// offset for that sequence, and, if an offset was found, an MST_DST offset whose
        /// FROM_DT..TO_DATE range contains the current time at that offset. It returns the DST
        /// offset if present, otherwise the base offset, otherwise "". Exceptions are swallowed, so
        /// a failed DST query still returns the base offset already read.
        /// </summary>
        public string fnGetGMTTime(string compId, string ConnStr, string DBType)
        {
            string GMTStandardTime = string.Empty, strSql = string.Empty, LSN = string.Empty, UTCTime = string.Empty;
            SqlConnection conn = new SqlConnection(ConnStr);
            SqlCommand cmd = new SqlCommand();
            try
            {
                strSql = "SELECT ISNULL(LOC_SEQ_NO,0) FROM MST_COMPANY WHERE COMPANY_ID='" + compId.Trim().Replace("'", "''") + "'";
                if (conn != null && cmd != null)
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    LSN = objCon.GetStr(DBType, conn, cmd, strSql);
                }
                strSql = "SELECT UTC_TM FROM MST_UTC WHERE LOC_SEQ_NO='" + LSN.Trim() + "'";
                if (conn != null && cmd != null)
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    UTCTime = objCon.GetStr(DBType, conn, cmd, strSql);
                }
                if (UTCTime.Trim() != "")
                {
                    // Builds "mm/dd/yyyy hh:mi:ss" text (styles 101 and 108) for the current
                    // server time shifted to the base offset, and compares it against each DST
                    // range.
                    strSql = "SELECT UTC_TM FROM MST_DST WHERE (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + UTCTime.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),   '" + UTCTime.Trim() + "')) ,108),8) between FROM_DT and TO_DATE ";
                    if (conn != null && cmd != null)
                    {
                        if (conn.State == ConnectionState.Closed) conn.Open();
                        GMTStandardTime = objCon.GetStr(DBType, conn, cmd, strSql);
                    }
                }


            }
            catch (Exception e)
            {

            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            if (GMTStandardTime.Trim() != "")
                return GMTStandardTime.Trim();
            else
                return UTCTime.Trim();
        }

        //GMT_MM_DD_YYYY_HH_MM_SS
        //GMT_DD_MM_YYYY_HH_MM_SS
        //GMT_MM_DD_YYYY_HH_MM_SS_MSEC
        //GMT_DD_MM_YYYY_HH_MM_SS_MSEC
        //GMT_MM_DD_YYYY
        //GMT_DD_MM_YYYY
        //GMT_HH
        //GMT_HH_MM
        //GMT_HH_MM_SS
        //GMT_HH_MM_SS_MSEC
        //GMT_YYYY_MM_DD_HH_MM_SS
        //GMT_YYYY_MM_DD
        //GMT_YY_MM_DD
        //GMT_DD_MM_YYYY_HH_MM_SS_MSEC

        public enum wGMT
        {
            /// <summary>
            /// Values 1 to 13 match the commented format list above; later values are alternative
            /// names that fnGetGMT maps onto the same SQL shapes.
            /// </summary>
            wMMDDYYYYHHMMSS = 1,
            wDDMMYYYYHHMMSS = 2,
            wMMDDYYYYHHMMSSMSEC = 3,
            wDDMMYYYYHHMMSSMSEC = 4,
            wMMDDYYYY = 5,
            wDDMMYYYY = 6,
            wHH = 7,
            wHHMM = 8,
            wHHMMSS = 9,
            wHHMMSSMSEC = 10,
            wYYYYMMDDHHMMSS = 11,
            wYYYYMMDD = 12,
            wYYMMDD = 13,
            /// <summary>
            /// Values 14 through 49 all go to the mm/dd/yyyy hh:mi:ss branch of fnGetGMT.
            /// </summary>
            UpdateDT = 14,
            wGMT0 = 15,
            gmtFront = 16,
            GMT_LOCAL = 17,
            DateTime = 18,
            TIMEGMTLONG = 19,
            GMT = 20,
            GMTDate = 21,
            czHost = 22,
            wSystemUnitGmtTime = 23,
            GCMardT = 24,
            SYS_GMT = 25,
            wGMT_TT_1 = 26,
            GMT_DT = 27,
            sqldate = 28,
            gUpdateDt = 29,
            GMTLocal = 30,
            REC_DT_TM = 31,
            TMODE = 32,
            Date = 33,
            SQLDateTime = 34,
            GMTTIME = 35,
            eGMT_Time = 36,
            GMT_DATE = 37,
            DATE = 38,
            wUTCNOW = 39,
            wGMT_DateTime = 40,
            NORMAL = 41,
            Now = 42,
            ISTTIMESTAMP = 43,
            ISt = 44,
            hhmm = 45,
            CRS = 46,
            fromGMT = 47,
            BockAfter = 48,
            TimeLy = 49,
            GmtDdMmYYyyWithT = 50,
            OnlyDate = 51,
            wtm = 52,
            eGMT_TimeSys = 53,
            TimeWw = 54,
            cHH_MM = 55,
            System = 56,
            Time = 57,
            dsTimeIN12Hrs = 58,
            GMTTm = 59,
            wGMT_Time = 60,
            dtTime = 61,
            VarDtFormat = 62,
            UMO = 63,
            SYSDATE = 64,
            Gmt_DT_YMDs1 = 65,
            yyyymmdd = 66
        }

        /// <summary>
        /// Returns T-SQL expression text with a leading space, meant to be placed inside a query,
        /// not a time value. An empty utcTm uses the server clock GETDATE(); otherwise
        /// SWITCHOFFSET(SYSDATETIMEOFFSET(), utcTm) converts server time to that offset. Every
        /// named wGMT member maps to one explicit branch; the final else is reached only by unnamed
        /// integers cast to wGMT.
        /// </summary>
        public string fnGetGMT(wGMT wGMTFormat, string utcTm, ref string ErrMsg)
        {
            try
            {
                // Quotes are doubled because utcTm is placed inside a SQL string literal. A null
                // utcTm throws here and ends in the catch.
                utcTm = utcTm.Replace("'", "''");
                if (wGMTFormat == wGMT.wMMDDYYYYHHMMSS || wGMTFormat == wGMT.UpdateDT || wGMTFormat == wGMT.wGMT0 || wGMTFormat == wGMT.gmtFront || wGMTFormat == wGMT.GMT_LOCAL || wGMTFormat == wGMT.DateTime || wGMTFormat == wGMT.TIMEGMTLONG || wGMTFormat == wGMT.GMT || wGMTFormat == wGMT.GMTDate || wGMTFormat == wGMT.czHost || wGMTFormat == wGMT.wSystemUnitGmtTime || wGMTFormat == wGMT.GCMardT || wGMTFormat == wGMT.SYS_GMT || wGMTFormat == wGMT.wGMT_TT_1 || wGMTFormat == wGMT.GMT_DT || wGMTFormat == wGMT.sqldate || wGMTFormat == wGMT.gUpdateDt || wGMTFormat == wGMT.GMTLocal || wGMTFormat == wGMT.REC_DT_TM || wGMTFormat == wGMT.TMODE || wGMTFormat == wGMT.Date || wGMTFormat == wGMT.SQLDateTime || wGMTFormat == wGMT.GMTTIME || wGMTFormat == wGMT.eGMT_Time || wGMTFormat == wGMT.GMT_DATE || wGMTFormat == wGMT.DATE || wGMTFormat == wGMT.wUTCNOW || wGMTFormat == wGMT.wGMT_DateTime || wGMTFormat == wGMT.NORMAL || wGMTFormat == wGMT.Now || wGMTFormat == wGMT.ISTTIMESTAMP || wGMTFormat == wGMT.ISt || wGMTFormat == wGMT.hhmm || wGMTFormat == wGMT.CRS || wGMTFormat == wGMT.fromGMT || wGMTFormat == wGMT.BockAfter || wGMTFormat == wGMT.TimeLy)
                {
                    // Style 101 gives mm/dd/yyyy and style 108 gives hh:mi:ss; they are joined
                    // with a space.
                    if (utcTm.Trim() == "")
                        return " CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),108)";
                    else
                        return " (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + utcTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,108),8)";
                }
                else if (wGMTFormat == wGMT.wDDMMYYYYHHMMSS || wGMTFormat == wGMT.GmtDdMmYYyyWithT)
                {
                    // Style 103 gives dd/mm/yyyy; GmtDdMmYYyyWithT shares this branch.
                    if (utcTm.Trim() == "")
                        return " CONVERT(VARCHAR,GETDATE(),103)+' '+CONVERT(VARCHAR,GETDATE(),108)";
                    else
                        return " (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + utcTm.Trim() + "')) ,103))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,108),8)";
                }
                else if (wGMTFormat == wGMT.wMMDDYYYYHHMMSSMSEC)
                {
                    // Style 114 gives hh:mi:ss:mmm; LEFT(...,12) keeps those 12 characters in the
                    // offset case.
                    if (utcTm.Trim() == "")
                        return " CONVERT(VARCHAR,GETDATE(),101)+' '+CONVERT(VARCHAR,GETDATE(),114)";
                    else
                        return " (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + utcTm.Trim() + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,114),12)";
                }
                else if (wGMTFormat == wGMT.wDDMMYYYYHHMMSSMSEC)
                {
                    if (utcTm.Trim() == "")
                        return " CONVERT(VARCHAR,GETDATE(),103)+' '+CONVERT(VARCHAR,GETDATE(),114)";
                    else
                        return " (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + utcTm.Trim() + "')) ,103))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,114),12)";
                }
                else if (wGMTFormat == wGMT.wMMDDYYYY || wGMTFormat == wGMT.OnlyDate || wGMTFormat == wGMT.wtm || wGMTFormat == wGMT.eGMT_TimeSys || wGMTFormat == wGMT.TimeWw)
                {
                    if (utcTm.Trim() == "")
                        return " CONVERT(VARCHAR,GETDATE(),101)";
                    else
                        return " (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + utcTm.Trim() + "')) ,101))";
                }
                else if (wGMTFormat == wGMT.wDDMMYYYY)
                {
                    if (utcTm.Trim() == "")
                        return " CONVERT(VARCHAR,GETDATE(),103)";
                    else
                        return " (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + utcTm.Trim() + "')) ,103))";
                }
                else if (wGMTFormat == wGMT.wHH)
                {
                    // LEFT(...,2) of style 108 leaves only the two-digit hour, and LEFT(...,5) in
                    // the next branch leaves "hh:mi".
                    if (utcTm.Trim() == "")
                        return " LEFT(CONVERT(VARCHAR,GETDATE(),108),2)";
                    else
                        return " LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,108),2)";
                }
                else if (wGMTFormat == wGMT.wHHMM)
                {
                    if (utcTm.Trim() == "")
                        return " LEFT(CONVERT(VARCHAR,GETDATE(),108),5)";
                    else
                        return " LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,108),5)";
                }
                else if (wGMTFormat == wGMT.wHHMMSS || wGMTFormat == wGMT.cHH_MM || wGMTFormat == wGMT.System || wGMTFormat == wGMT.Time || wGMTFormat == wGMT.dsTimeIN12Hrs || wGMTFormat == wGMT.GMTTm || wGMTFormat == wGMT.wGMT_Time)
                {
                    if (utcTm.Trim() == "")
                        return " LEFT(CONVERT(VARCHAR,GETDATE(),108),8)";
                    else
                        return " LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,108),8)";
                }
                else if (wGMTFormat == wGMT.wHHMMSSMSEC)
                {
                    if (utcTm.Trim() == "")
                        return " CONVERT(VARCHAR,GETDATE(),114)";
                    else
                        return " LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,114),12)";
                }
                else if (wGMTFormat == wGMT.wYYYYMMDDHHMMSS || wGMTFormat == wGMT.dtTime || wGMTFormat == wGMT.VarDtFormat || wGMTFormat == wGMT.UMO || wGMTFormat == wGMT.SYSDATE || wGMTFormat == wGMT.Gmt_DT_YMDs1)
                {
                    if (utcTm.Trim() == "")
                    {
                        // Style 102 gives yyyy.mm.dd; SUBSTRING positions 1-4, 6-7 and 9-10 take
                        // year, month and day, which are rejoined with "/" and followed by
                        // hh:mi:ss.
                        return " SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),1,4)+'/'+SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),6,2)+'/'+  SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),9,2) + ' ' + LEFT(CONVERT(VARCHAR,GETDATE(),108),8)";
                    }
                    else
                    {
                        return " SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),1,4)+'/'+SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),6,2)+'/'+  SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),9,2) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,108),8)";
                    }
                }
                else if (wGMTFormat == wGMT.wYYYYMMDD)
                {
                    if (utcTm.Trim() == "")
                    {
                        // Same slices as above but joined with nothing, giving eight digits
                        // yyyymmdd.
                        return " SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),1,4)+SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),6,2)+  SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),9,2)";
                    }
                    else
                    {
                        return " SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),1,4)+SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),6,2)+  SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),9,2)";
                    }
                }
                else if (wGMTFormat == wGMT.wYYMMDD)
                {
                    if (utcTm.Trim() == "")
                    {
                        // Position 3 with length 2 takes the two-digit year; the +''+ pieces add
                        // nothing, so the result is six digits yymmdd.
                        return " SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),3,2)+''+SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),6,2)+''+  SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),9,2)";
                    }
                    else
                    {
                        return " SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),3,2)+''+SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),6,2)+''+  SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),9,2)";
                    }
                }
                else if (wGMTFormat == wGMT.yyyymmdd)
                {
                    if (utcTm.Trim() == "")
                    {
                        // Despite the member name yyyymmdd, this branch gives "yyyy/mm/dd" with
                        // slashes; wYYYYMMDD is the one that gives eight plain digits.
                        return " SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),1,4)+'/'+SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),6,2)+'/'+  SUBSTRING(CONVERT(VARCHAR,GETDATE(),102),9,2)";
                    }
                    else
                    {
                        return " SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),1,4)+'/'+SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),6,2)+'/'+  SUBSTRING(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')),102),9,2)";
                    }
                }
                else
                {
                    // Reached only by unnamed enum values; gives dd/mm/yyyy hh:mi:ss:mmm.
                    if (utcTm.Trim() == "")
                        return " CONVERT(VARCHAR,GETDATE(),103)+' '+LEFT(CONVERT(VARCHAR,GETDATE(),114),12)";
                    else
                        return " (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + utcTm.Trim() + "')) ,103))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + utcTm.Trim() + "')) ,114),12)";
                }
            }
            catch (Exception e)
            {
                // On failure the same error text is both stored in ErrMsg and returned as the
                // "expression". Callers must check ErrMsg, which is left untouched on success,
                // before using the result in SQL.
                ErrMsg = "Greenwich Mean Time Error : " + wGMTFormat;
                return "Greenwich Mean Time Error : " + wGMTFormat;
            }
        }

        //GMT_MM_DD_YYYY_HH_MM_SS
        //GMT_DD_MM_YYYY_HH_MM_SS
        //GMT_MM_DD_YYYY_HH_MM_SS_MSEC
        //GMT_DD_MM_YYYY_HH_MM_SS_MSEC
        //GMT_MM_DD_YYYY
        //GMT_DD_MM_YYYY
        //GMT_HH
        //GMT_HH_MM
        //GMT_HH_MM_SS
        //GMT_HH_MM_SS_MSEC
        //GMT_YYYY_MM_DD_HH_MM_SS
        //GMT_YYYY_MM_DD
        //GMT_YY_MM_DD
        //GMT_DD_MM_YYYY_HH_MM_SS_MSEC
    }
}
