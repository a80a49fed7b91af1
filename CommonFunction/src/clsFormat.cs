/*
 * Turns a double into a string with a fixed number of decimal places. FloatFormat takes the digit
 * count from the caller for the base currency. For any other currency it reads the digit count
 * from MST_CURRENCY through DBCon. fnGetDecLen then rounds or zero-pads the text, and AddDecLen
 * applies it to display text.
 */
using System;
using System.Data;
using ChannelManagerLib.DAL;
using Newtonsoft.Json; 

namespace CommonFunction
{
    public class clsFormat
    {
        /// <summary>
        /// Kept so each FloatFormat call can open its own DBCon.
        /// </summary>
        private string Connstr =  string.Empty;
        
        public clsFormat(string Connstring)
        {
            Connstr = Connstring;
        }
        public string FloatFormat(double Balance_Amt, string strCurId, string BaseCurId, int CurrencyDecLength)
        {
            ChannelManagerLib.DAL.DBCon  dbCon = new ChannelManagerLib.DAL.DBCon(Connstr);
            string strBalanceAmt = "";
            // An empty currency id falls back to the base currency and skips the lookup.
            if (strCurId == "") strCurId = BaseCurId;
            if (strCurId == BaseCurId )
                strBalanceAmt = fnGetDecLen(Balance_Amt.ToString(), CurrencyDecLength);                                   
            else
            {
                // Single quotes are doubled so the id stays inside the SQL string literal.
                string strQry = "SELECT ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_CURRENCY WHERE CURRENCY_ID = '" + (strCurId ?? "").Replace("'", "''") + "'";
                DataTable dtDecLength = dbCon.GetDatatable(strQry);

                if (dtDecLength != null)
                {
                    if (dtDecLength.Rows.Count > 0)
                    {
                        // Only the first row is read, and ISNULL turns a NULL limit into 0. If the
                        // result is null or has no rows, the caller's CurrencyDecLength is kept.
                        CurrencyDecLength = Convert.ToInt32(dtDecLength.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                    }
                }
                strBalanceAmt = fnGetDecLen(Balance_Amt.ToString(), CurrencyDecLength);                                               
            }
            return strBalanceAmt;
        }
        protected string AddDecLen(string txt, int len)
        {
            // Null, empty and the "&nbsp;" placeholder are returned unchanged.
            if (txt != "" && txt != "&nbsp;" && txt != null)
            {
                string[] parts = txt.Split('.');
                // Split always yields at least one element, so any other text goes to fnGetDecLen.
                if (parts.Length > 0)
                {
                    txt = fnGetDecLen(txt, len);
                }
            }
            return txt;
        }
        /// <summary>
        /// Pads or rounds the fractional part to exactly decLen digits, working on the text split
        /// at '.'.
        /// </summary>
        public string fnGetDecLen(string strVal, int decLen)
        {
            string[] strArVal = strVal.Split('.');

            if (strArVal.Length > 1)
            {
                if (strArVal[1].Length > decLen)
                {
                    // Rounding can drop trailing zeros, as in "2.999" with 2 becoming 3, so the
                    // result is padded again below.
                    strVal = Convert.ToString(Math.Round(Convert.ToDouble(strVal), decLen));

                    string[] strPT = strVal.Split('.');

                    if (strPT.Length > 1)
                    {
                        int ilen = strPT[1].Length;
                        // Example: "1.2001" with 3 rounds to 1.2 and is padded to "1.200".
                        for (int j = ilen; j < decLen; j++) strVal += "0";
                    }
                    else if (decLen > 0)
                    {
                        strVal += ".";
                        for (int j = 0; j < decLen; j++)
                        {
                            strVal += "0";
                        }
                    }

                }
                else
                {
                    // A shorter fraction is padded, as in "1.5" with 3 becoming "1.500".
                    int iRem = decLen - strArVal[1].Length;
                    for (int i = 0; i < iRem; i++)
                    {
                        strVal += "0";
                    }
                }
            }
            else
            {
                // Integer text gets a point plus zeros, as in "7" with 2 becoming "7.00". With
                // decLen 0 it stays "7".
                if (decLen > 0)
                {
                    strVal += ".";
                    for (int i = 0; i < decLen; i++)
                    {
                        strVal += "0";
                    }
                }
            }
            return strVal;
        }
    }
}
