/*
 * Formats numbers as text with a fixed number of decimals. FloatFormat chooses that number, taking
 * it from the caller for the base currency or from MST_CURRENCY for other currencies, and
 * fnGetDecLen pads or rounds the string to it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace WinTariffPosting
{
    public class clsFormat
    {
        /// <summary>
        /// An empty strCurId counts as the base currency. For any other currency, the caller's
        /// CurrencyDecLength is replaced by VAL_DECIM_LIMIT when MST_CURRENCY has the row, and kept
        /// when it does not.
        /// </summary>
        public string FloatFormat(string DbType, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, double Balance_Amt, string strCurId, string BaseCurId, int CurrencyDecLength)
        {
            clsConn objConn = new clsConn();

            string BalAmt = "";
            if (strCurId == "")
                strCurId = BaseCurId;

            if (strCurId == BaseCurId)
                BalAmt = fnGetDecLen(Balance_Amt.ToString(), CurrencyDecLength);
            else
            {
                // Quotes in the id are doubled so it stays a single literal inside the SQL text.
                string strSql = "SELECT ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_CURRENCY WHERE CURRENCY_ID = '" + (strCurId ?? "").Replace("'", "''") + "'";
                DataTable dtCurrencyPrecision = objConn.GetDT(DbType, strSql, SqlCon, SqlCmd, OrlCon, OrlCmd);
                if (dtCurrencyPrecision != null && dtCurrencyPrecision.Rows.Count > 0)
                {
                    CurrencyDecLength = Convert.ToInt32(dtCurrencyPrecision.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                }
                BalAmt = fnGetDecLen(Balance_Amt.ToString(), CurrencyDecLength);
            }
            return BalAmt;
        }


        protected string AddDecLen(string txt, int len)
        {
            // Null, empty and "&nbsp;" pass through unchanged. The null test comes last, but the
            // earlier comparisons do not dereference txt, so null is returned as is.
            if (txt != "" && txt != "&nbsp;" && txt != null)
            {
                string[] strParts;
                strParts = txt.Split('.');
                if (strParts.Length > 0)
                {
                    txt = fnGetDecLen(txt, len);
                }
            }

            return txt;

        }

        /// <summary>
        /// Works on the text after the first '.'. A shorter fraction is padded with zeros, a longer
        /// one is rounded with Math.Round's default to-even rule and then padded, and a value
        /// without '.' gets '.' plus decLen zeros. Examples: "12.5",3 gives "12.500"; "3.14159",2
        /// gives "3.14"; "1.999",2 rounds to 2 and becomes "2.00"; "7",2 gives "7.00"; "7",0 stays
        /// "7".
        /// </summary>
        public string fnGetDecLen(string strVal, int decLen)
        {
            int i, j;
            string[] strRetVal = strVal.Split('.');
            if (strRetVal.Length > 1)
            {
                if (strRetVal[1].Length <= decLen)
                {
                    i = (decLen - strRetVal[1].Length);
                    for (j = 0; j < i; j++)
                    {
                        strVal = strVal + "0";
                    }
                }
                else
                {
                    // Math.Round accepts only 0 to 15 digits, so a decLen outside that range
                    // throws in this branch.
                    strVal = Convert.ToString(Math.Round(Convert.ToDouble(strVal), decLen));
                    string[] myStrVal = strVal.Split('.');
                    if (myStrVal.Length > 1)
                    {
                        int j1;
                        j1 = myStrVal[1].Length;
                        for (int i1 = j1; i1 < decLen; i1++)
                        {
                            strVal = strVal + "0";
                        }

                    }
                    else
                    {
                        strVal = strVal + ".";
                        for (j = 0; j < decLen; j++)
                        {
                            strVal = strVal + "0";
                        }
                    }

                }
            }
            else
            {
                if (decLen > 0)
                {
                    strVal = strVal + ".";
                    for (j = 0; j < decLen; j++)
                    {
                        strVal = strVal + "0";
                    }
                }
            }

            return strVal;
        }
    }
}
