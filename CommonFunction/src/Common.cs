/*
 * Provides helpers for guest names, bill-amount rounding and date lookups. Each date lookup builds
 * a one-line SQL query and runs it through DBCon on the connection string passed to that call.
 * Rounding keeps state on the instance: fnGetRoundOffAmt writes the rounded amount into WHOLEAMT
 * and the adjustment into DECAMT, and the caller reads both afterwards. fnCreateTextFile takes
 * COMPANYID, USERID and CONSTRING from the instance, so these must be set before logging. Text
 * placed inside quoted SQL literals passes through fnSqlSafe first, and the unquoted DATEADD unit
 * is checked by fnIsDatePart.
 */
using System;
using System.Data;
using ChannelManagerLib.DAL;
using DBCon = ChannelManagerLib.DAL.DBCon;
using EncryptDecypt;

namespace CommonFunction
{
    public class Common
    {
       
        /// <summary>
        /// Only fnGetRoundOffAmt sets this: the rounded amount as text, with the input's sign
        /// already applied.
        /// </summary>
        private string WholeAmt;
        public string WHOLEAMT
        {
            set
            {
                WholeAmt = value;
            }
            get
            {
                return WholeAmt;

            }
        }

        /// <summary>
        /// Rounded amount minus the original amount, in the original units and with the input's
        /// sign. It is 0 when the rounding mode is not one the method handles.
        /// </summary>
        private double DecAmt;
        public double DECAMT
        {
            set
            {
                DecAmt = value;
            }
            get
            {
                return DecAmt;
            }
        }

        /// <summary>
        /// Passed to the database log by fnCreateTextFile together with userId; the query methods
        /// do not use it.
        /// </summary>
        private string companyId;
        public string COMPANYID
        {
            set
            {
                companyId = value;
            }
            get
            {
                return companyId;
            }
        }

        private string userId;
        public string USERID
        {
            set
            {
                userId = value;
            }
            get
            {
                return userId;
            }
        }

        /// <summary>
        /// Used only for the log write; every query method takes its own Connstring argument
        /// instead.
        /// </summary>
        private string connString;
        public string CONSTRING
        {
            set
            {
                connString = value;
            }
            get
            {
                return connString;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit between single quotes in SQL text without
        /// closing the literal early, e.g. it's becomes it''s. Null is returned as null.
        /// </summary>
        private static string fnSqlSafe(string Value)
        {
            if (Value == null)
                return null;
            return Value.Replace("'", "''");
        }

        /// <summary>
        /// Accepts only a non-empty run of ASCII letters, such as day or month, because fnDateAdd
        /// writes this text into DATEADD without quotes. Digits, spaces or punctuation make it
        /// false.
        /// </summary>
        private static bool fnIsDatePart(string Format)
        {
            if (string.IsNullOrEmpty(Format))
                return false;
            foreach (char ch in Format)
            {
                if (!((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z')))
                    return false;
            }
            return true;
        }

        public void fnCreateTextFile(string Logerrors, string filename)
        {
            try
            {
                // Longer messages are cut to their first 1000 characters before they are stored.
                if (Logerrors.Length > 1000)
                    Logerrors = Logerrors.Substring(0, 1000);
                ClsDataBaseLog oDb = new ClsDataBaseLog();
                // Any exception from the log write is caught here and not passed to the caller.
                oDb.fnCreateLogtoDB(Logerrors, this.companyId, this.userId, this.connString, "FO", filename,null, null,null, null,null);
            }
            catch (Exception e)
            {
            }
        }



        #region "Getting Guest Name by Order//Type 1 for Surname: First name and 2 for: First name Surname "
        /// <summary>
        /// Type 1 gives "Last, First", or just Last when FirstName is empty, and type 2 gives
        /// "First Last". Any other Type falls back to 1. For example, LastName A and FirstName B
        /// give "A, B" with type 1. ErrMsg is set only when the last name is blank.
        /// </summary>
        public string fnGetGuestName(string LastName, string FirstName, UInt16 Type, ref string ErrMsg)
        {
            string retName = "";
            if (LastName.Trim() == "")
            {
                ErrMsg = "Last Name is mandatory";
                return "";
            }
            // Type is unsigned, so only 0 and values above 2 fall back to type 1 here.
            if (Type <= 0 || Type > 2)
            {
                Type = 1;
            }
            if (Type == 1)
            {
                if (FirstName != "")
                {
                    retName = LastName + ", " + FirstName;
                }
                else
                {
                    retName = LastName;
                }
            }
            else if (Type == 2)
            {
                // No check for an empty first name is made here, so an empty FirstName leaves a
                // leading space.
                retName = FirstName + " " + LastName;
            }
            // The result is cut to its first 40 characters.
            if (retName.Length > 40)
            {
                retName = retName.Substring(0, 40);
            }
            return retName;
        }


        #endregion

        #region "Getting Company Currency Format "
        /// <summary>
        /// Returns the CURRENCY_FORMAT and VAL_DECIM_LIMIT row for the company. If the query
        /// throws, the table is returned empty.
        /// </summary>
        public DataTable fnGetMst_Company(string CompId, string Connstring)
        {
            DataTable dtbl = new DataTable();
            DBCon Dt = new DBCon(Connstring);
            try
            {
                string QryStr = "SELECT CURRENCY_FORMAT,VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID='" + fnSqlSafe(CompId) + "' ";
                dtbl = Dt.GetDatatable(QryStr);
                return dtbl;
            }
            catch (Exception e)
            {
                return dtbl;
            }
        }

        #endregion

        #region "GetDate by Format 
        /// <summary>
        /// Adds Day units of type Format to Date on the server and returns the result in CONVERT
        /// style 103 (dd/mm/yyyy). An empty string is returned when Format is rejected or the query
        /// fails.
        /// </summary>
        public string fnDateAdd(int Day, string Format, string Date, string Connstring)
        {
            string RtStr = "";
            DBCon Dt = new DBCon(Connstring);
            try
            {
                if (!fnIsDatePart(Format))
                    return RtStr;
                // Format and Day go into the text unquoted, which is why Format has to pass the
                // letters-only check above; Date is quoted.
                string QryStr = "SELECT CONVERT(VARCHAR,DATEADD(" + Format + ", " + Day + ", '" + fnSqlSafe(Date) + "'), 103) as DATES";
                RtStr = Dt.Getstringvalue(QryStr);
            }
            catch (Exception e)
            {
            }
            return RtStr;
        }

        #endregion

        #region "Getting Round Off Option as Bill Look Up"

        /// <summary>
        /// Splits the amount into its whole and fractional parts, rounds by the mode in
        /// Bill_Round_Ind, and stores the result in WholeAmt and DecAmt. Modes 3, 20, 30 and 40
        /// scale the amount first, so whole-unit rounding works at a tenth or at ten or a hundred
        /// units, and then scale back.
        /// </summary>
        public void fnGetRoundOffAmt(double C_Amt, int Bill_Round_Ind)
        {
            string strWholePart = "";
            string strDecPart = "";
            double dblWholeAmt;
            double dblDecAmt = 0.0;
            int iPartCnt = 0;
            int iDecLen = 0;
            double dblAdj = 0.0;

            double dblRem = 0.0;
            double dblParsed = 0.0;

            // Unknown modes store the amount unchanged with a zero adjustment and return early.
            switch (Bill_Round_Ind)
            {
                case 1:
                case 2:
                case 10:
                case 20:
                case 3:
                case 30:
                case 40:
                case 25:
                case 26:
                case 60:
                    break;
                default:
                    this.WholeAmt = C_Amt.ToString();
                    this.DecAmt = 0.0;
                    return;
            }
            if (C_Amt.ToString().Trim() == "")
                return;
            // Modes 20 and 3 multiply by 10, so the later rounding to whole or half units acts on
            // tenths. Mode 30 divides by 10 and mode 40 by 100, so it acts on tens and hundreds.
            if ((Bill_Round_Ind == 20) || (Bill_Round_Ind == 3))
            {
                C_Amt *= 10.0;
            }
            if (Bill_Round_Ind == 30)
            {
                C_Amt /= 10.0;
            }

            if (Bill_Round_Ind == 40)
            {
                C_Amt /= 100.0;
            }

            if (double.TryParse(C_Amt.ToString(), out dblParsed) == false)
            {
                this.WholeAmt = C_Amt.ToString();
                this.DecAmt = 0.0;
                return;
            }
            bool IsNeg;

            // The sign is recorded here. The work below uses the absolute whole part, and both
            // results are negated again at the end.
            if (C_Amt < 0)
                IsNeg = true;
            else IsNeg = false;


            // Relies on ToString writing '.' as the decimal separator. The fraction digits become
            // a value below 1, e.g. "12.34" gives whole 12 and fraction .34.
            string[] strAmtParts = C_Amt.ToString().Split(new char[] { '.' });
            iPartCnt = strAmtParts.Length;
            if (iPartCnt > 0)
                strWholePart = strAmtParts[0].ToString().Trim();
            else if (iPartCnt == 0)
                strWholePart = C_Amt.ToString();
            if (iPartCnt > 1)
                strDecPart = strAmtParts[1].ToString().Trim();
            else if (iPartCnt == 0)
                strDecPart = "00";
            if ((strWholePart == "") || (strWholePart == "-"))
                dblWholeAmt = 0.0;
            else
                dblWholeAmt = Convert.ToDouble(strWholePart);
            dblWholeAmt = Math.Abs(dblWholeAmt);
            if (strDecPart != "")
                dblDecAmt = Convert.ToDouble("." + strDecPart);
            else
                dblDecAmt = 0.0;
            // This is the string length minus the number of parts, e.g. "12.34" gives 5 - 2 = 3
            // and "-12.6" gives 5 - 2 = 3. It sets how many fraction digits DECAMT is padded or
            // rounded to.
            iDecLen = C_Amt.ToString().Length - iPartCnt;
            switch (Bill_Round_Ind)
            {
                // Rounds to the nearest whole, with .5 going up. For 12.34 this leaves whole 12
                // with adjustment -0.34, and for 12.6 it gives 13 with adjustment 0.4.
                case 1:
                    if (dblDecAmt < 0.5)
                    {
                        dblDecAmt *= -1.0;
                    }
                    else
                    {
                        dblWholeAmt += 1.0;
                        dblDecAmt = 1.0 - dblDecAmt;
                    }
                    break;
                // Any non-zero fraction rounds up, e.g. 12.1 becomes 13 and 12 stays 12 with
                // adjustment 0.
                case 2:
                    if (dblDecAmt != 0.0)
                    {
                        dblWholeAmt += 1.0;
                        dblDecAmt = 1.0 - dblDecAmt;
                    }
                    break;
                // Works on the amount times 10, rounds it to a whole and divides back, so the
                // result has one decimal. For 12.25 the scaled 122.5 becomes 123, giving 12.3 with
                // adjustment 0.05.
                case 3:
                    if (dblDecAmt < 0.5)
                    {
                        dblDecAmt *= -1.0;
                    }
                    else
                    {
                        dblWholeAmt += 1.0;
                        dblDecAmt = 1.0 - dblDecAmt;
                    }
                    dblWholeAmt /= 10.0;
                    dblDecAmt /= 10.0;
                    iDecLen++;
                    break;
                // Rounds to the nearest half: fractions below .25 go down, those from .25 up to
                // .75 go to .5, and the rest go up. For 12.3 this gives 12.5 with adjustment 0.2.
                case 10:
                    if ((dblDecAmt > 0.0) && (dblDecAmt < 0.25))
                    {
                        dblAdj = dblDecAmt * -1.0;
                        dblDecAmt = 0.0;
                    }
                    else if ((dblDecAmt >= 0.25) && (dblDecAmt < 0.75))
                    {
                        dblAdj = 0.5 - dblDecAmt;
                        dblDecAmt = 0.5;
                    }
                    else if ((dblDecAmt >= 0.75) && (dblDecAmt < 1.0))
                    {
                        dblAdj = 1.0 - dblDecAmt;
                        dblDecAmt = 0.0;
                        dblWholeAmt += 1.0;
                    }
                    // dblAdj holds the adjustment. After this step dblDecAmt takes its place, so
                    // dblDecAmt carries the adjustment like the other cases.
                    dblWholeAmt += dblDecAmt;
                    dblDecAmt = dblAdj;
                    break;
                // Same as mode 10, but on the amount times 10 and then divided back, so it rounds
                // to the nearest 0.05.
                case 20:
                    if ((dblDecAmt > 0.0) && (dblDecAmt < 0.25))
                    {
                        dblAdj = dblDecAmt * -1.0;
                        dblDecAmt = 0.0;
                    }
                    else if ((dblDecAmt >= 0.25) && (dblDecAmt < 0.75))
                    {
                        dblAdj = 0.5 - dblDecAmt;
                        dblDecAmt = 0.5;
                    }
                    else if ((dblDecAmt >= 0.75) && (dblDecAmt < 1.0))
                    {
                        dblAdj = 1.0 - dblDecAmt;
                        dblDecAmt = 0.0;
                        dblWholeAmt += 1.0;
                    }
                    dblWholeAmt += dblDecAmt;
                    dblDecAmt = dblAdj;
                    dblWholeAmt /= 10.0;
                    dblDecAmt /= 10.0;
                    iDecLen++;
                    break;
                // Rounds the whole part, with the fraction dropped, to a multiple of 5: a
                // remainder up to 2 goes down, e.g. 12 gives 10 with adjustment -2, and 13 gives
                // 15 with adjustment 2.
                case 25:
                    dblRem = dblWholeAmt % 5.0;
                    if (dblRem <= 2.0)
                    {
                        dblWholeAmt -= dblRem;
                    }
                    else if (dblRem > 2.0)
                    {
                        dblWholeAmt += 5.0 - dblRem;
                    }
                    dblDecAmt = dblWholeAmt - Math.Abs(C_Amt);
                    break;
                // Rounds up to the next multiple of 5, and an exact multiple stays as it is. For
                // example, 12 gives 15 with adjustment 3, 10 stays 10, and 10.5 gives 15 with
                // adjustment 4.5.
                case 26:
                    dblRem = 0.0;
                    dblRem = dblWholeAmt % 5.0;
                    if (dblRem == 0.0)
                    {
                        if (dblWholeAmt != Math.Abs(C_Amt))
                        {
                            dblWholeAmt += 5.0;
                        }
                    }
                    else if (dblRem > 0.0)
                    {
                        dblWholeAmt += 5.0 - dblRem;
                    }
                    dblDecAmt = dblWholeAmt - Math.Abs(C_Amt);
                    break;
                // The amount was divided by 10, so rounding to a whole and multiplying back rounds
                // to the nearest 10, e.g. 45 becomes 4.5, then 5, then 50 with adjustment 5.
                case 30:
                    if (dblDecAmt < 0.5)
                    {
                        dblDecAmt *= -1.0;
                    }
                    else
                    {
                        dblWholeAmt += 1.0;
                        dblDecAmt = 1.0 - dblDecAmt;
                    }
                    dblWholeAmt *= 10.0;
                    dblDecAmt *= 10.0;
                    break;
                // Same as mode 30 with a factor of 100, so it rounds to the nearest 100, e.g. 250
                // becomes 300 with adjustment 50.
                case 40:
                    if (dblDecAmt < 0.5)
                    {
                        dblDecAmt *= -1.0;
                    }
                    else
                    {
                        dblWholeAmt += 1.0;
                        dblDecAmt = 1.0 - dblDecAmt;
                    }
                    dblWholeAmt *= 100.0;
                    dblDecAmt *= 100.0;
                    break;
                // Takes the ceiling of the absolute amount: whole amounts stay, and otherwise
                // adding .5 and rounding goes up, e.g. 12.5 gives 13 with adjustment 0.5.
                case 60:
                    if (Math.Abs(C_Amt) == (Convert.ToInt64(Math.Abs(C_Amt))))
                        dblWholeAmt = Math.Abs(C_Amt);
                    else
                        dblWholeAmt = Math.Round((Math.Abs(C_Amt) + 0.5));

                    dblDecAmt = dblWholeAmt - Math.Abs(C_Amt);
                    break;
            }
            if(IsNeg)
            {
                dblWholeAmt = dblWholeAmt* -1.0;
                dblDecAmt = dblDecAmt * -1.0;
            }
            this.WholeAmt = dblWholeAmt.ToString();
            // The adjustment is passed through fnGetDecLen to set its decimal places and is then
            // read back as a double.
            this.DecAmt = Convert.ToDouble(this.fnGetDecLen(dblDecAmt.ToString(), iDecLen));
        }
        /// <summary>
        /// Fixes the number of fraction digits in strVal to decLen. A shorter fraction is padded
        /// with zeros, a longer one is rounded and then padded, and an integer gets "." and zeros.
        /// For example, "0.05" with 4 gives "0.0500", "5" with 2 gives "5.00", and "1.23456" with 2
        /// gives "1.23".
        /// </summary>
        public string fnGetDecLen(string strVal, int decLen)
        {
            string[] strParts = strVal.Split(new char[] { '.' });
            if (strParts.Length > 1)
            {
                if (strParts[1].Length <= decLen)
                {
                    int iPadCnt = decLen - strParts[1].Length;
                    for (int j = 0; j < iPadCnt; j++)
                    {
                        strVal = strVal + "0";
                    }
                }
                else
                {
                    // Rounding can remove trailing zeros or the whole fraction, so the branches
                    // below pad it back to decLen digits.
                    strVal = Convert.ToString(Math.Round(Convert.ToDouble(strVal), decLen));
                    string[] strRoundParts = strVal.Split(new char[] { '.' });
                    if (strRoundParts.Length > 1)
                    {
                        int length = strRoundParts[1].Length;
                        for (int j = length; j < decLen; j++)
                        {
                            strVal = strVal + "0";
                        }
                    }
                    else if (decLen > 0)
                    {
                        strVal = strVal + ".";
                        int j = 0;
                        while (j < decLen)
                        {
                            strVal = strVal + "0";
                            j++;
                        }
                    }
                }
            }
            else if (decLen > 0)
            {
                strVal = strVal + ".";
                int i = 0;
                while (i < decLen)
                {
                    strVal = strVal + "0";
                    i++;
                }
            }
            return strVal;
        }


        #endregion

        #region "Getting Day Name by Passing Date " 
        /// <summary>
        /// Asks the server for the weekday name of Date. The name follows the server's language
        /// setting, and an empty string is returned if the query fails.
        /// </summary>
        public string fnGetWeekDayName(string Date, string Connstring)
        {
            string RtStr = "";
            DBCon Dt = new DBCon(Connstring);
            try
            {
                string QryStr = "SELECT DATENAME(WEEKDAY,'" + fnSqlSafe(Date) + "') as DATES";
                RtStr = Dt.Getstringvalue(QryStr);
            }
            catch (Exception e)
            {
            }
            return RtStr;
        }
        #endregion

        #region "Getting Month Name by Passing Date " 
        /// <summary>
        /// Same as fnGetWeekDayName, but returns the month name.
        /// </summary>
        public string fnGetMonthName(string Date, string Connstring)
        {
            string RtStr = "";
            DBCon Dt = new DBCon(Connstring);
            try
            {
                string QryStr = "SELECT DATENAME(MONTH,'" + fnSqlSafe(Date) + "') as DATES";
                RtStr = Dt.Getstringvalue(QryStr);
            }
            catch (Exception e)
            {
            }
            return RtStr;
        }

        #endregion

        #region "Date Compare "

        /// <summary>
        /// Returns whether the day difference Date2 minus Date1 satisfies Cmp against zero, so
        /// "&gt;" is true when Date2 falls after Date1. An unknown Cmp, an empty result or any
        /// exception gives false.
        /// </summary>
        public bool DateCompare(string Connstring, string Date1, string Date2, string Cmp)
        {
            try
            {
                DBCon con = new DBCon(Connstring);
                string diffdate = "";
                bool RetYN = false;

                DataTable dt = new DataTable();
                // DATEDIFF counts day boundaries from Date1 to Date2, so the value is positive
                // when Date2 is later.
                string str = "SELECT DATEDIFF(\"d\",'" + fnSqlSafe(Date1) + "','" + fnSqlSafe(Date2) + "') AS DIFFDATE";
                dt = con.GetDatatable(str);
                if (dt != null && dt.Rows.Count > 0)
                {
                    diffdate = dt.Rows[0]["DIFFDATE"].ToString();
                    switch (Cmp)
                    {
                        case ">=":
                            {
                                if (Convert.ToInt32(diffdate) >= 0)
                                {
                                    RetYN = true;
                                }
                                break;
                            }
                        case "<=":
                            {
                                if (Convert.ToInt32(diffdate) <= 0)
                                {
                                    RetYN = true;
                                }
                                break;
                            }
                        case ">":
                            {
                                if (Convert.ToInt32(diffdate) > 0)
                                {
                                    RetYN = true;
                                }
                                break;
                            }
                        case "<":
                            {
                                if (Convert.ToInt32(diffdate) < 0)
                                {
                                    RetYN = true;
                                }
                                break;
                            }
                        case "=":
                            {
                                if (Convert.ToInt32(diffdate) == 0)
                                {
                                    RetYN = true;
                                }
                                break;
                            }
                    }
                }
                return RetYN;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        #endregion
    }
}
