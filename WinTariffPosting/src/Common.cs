/*
 * Rounds a charge amount by one of several rounding modes and keeps the result as two values: the
 * rounded amount as text and the round-off adjustment as a number. fnGetRoundOffAmt works on the
 * absolute value, splitting its text form at '.' into a whole part and a fraction, applies the
 * chosen mode, then restores the sign and stores both results in the WholeAmt and DecAmt fields
 * that WHOLEAMT and DECAMT expose. Callers call fnGetRoundOffAmt first and read the two properties
 * after. fnGetDecLen fixes the adjustment to a set count of decimals before it is stored.
 */
using System;

namespace WinTariffPosting
{
    public class Common
    {
        /// <summary>
        /// Rounded amount as text; every path through fnGetRoundOffAmt sets it, and for modes it
        /// does not handle it is just the input amount as text.
        /// </summary>
        private string WholeAmt;

        public string WHOLEAMT
        {
            get { return WholeAmt; }
            set { WholeAmt = value; }
        }

        /// <summary>
        /// Signed round-off adjustment, rounded amount minus input amount, or 0 when the mode is
        /// not handled; e.g. 12.3 with mode 1 leaves WholeAmt "12" and DecAmt about -0.3.
        /// </summary>
        private double DecAmt;

        public double DECAMT
        {
            get { return DecAmt; }
            set { DecAmt = value; }
        }

        public void fnGetRoundOffAmt(double C_Amt, int Bill_Round_Ind)
        {
            string sAmount = "";
            string sAOAmount = "";
            double Dt_A;
            double A;

            double DE;
            int iAL;
            double db = 0;

            bool Isneg;

            // Only these mode codes are rounded; any other code leaves the amount unchanged with a
            // zero adjustment, as in the final else branch.
            if (Bill_Round_Ind == 1 || Bill_Round_Ind == 2 || Bill_Round_Ind == 10 || Bill_Round_Ind == 20 || Bill_Round_Ind == 3 || Bill_Round_Ind == 30 || Bill_Round_Ind == 40 || Bill_Round_Ind == 25 || Bill_Round_Ind == 26 || Bill_Round_Ind == 60)
            {

                if (C_Amt.ToString().Trim() == "")
                    return;

                // Modes 20 and 3 scale up by 10 so that the whole-number rounding below acts on
                // tenths, and 30 and 40 scale down so it acts on tens or hundreds; cases 3, 20, 30
                // and 40 undo the scaling after rounding. E.g. mode 3 turns 12.34 into 123.4.
                if (Bill_Round_Ind == 20 || Bill_Round_Ind == 3)
                {
                    C_Amt = C_Amt * 10;
                }
                if (Bill_Round_Ind == 30)
                {
                    C_Amt = C_Amt / 10;
                }
                if (Bill_Round_Ind == 40)
                {
                    C_Amt = C_Amt / 100;
                }

                double C_AmtToChk;
                if (double.TryParse(C_Amt.ToString(), out C_AmtToChk) != false)
                {

                    if (C_Amt < 0)
                    {
                        Isneg = true;
                    }
                    else
                    {
                        Isneg = false;
                    }
                    // The text before '.' becomes the whole part and the digits after it the
                    // fraction; e.g. 12.34 gives "12" and "34", while 12 gives one element and an
                    // empty fraction.
                    string[] sArr = C_Amt.ToString().Split('.');
                    iAL = sArr.Length;

                    if (iAL > 0)
                        sAmount = sArr[0].ToString().Trim();
                    else
                    {
                        if (iAL == 0)
                            sAmount = C_Amt.ToString();
                    }
                    if (iAL > 1)
                        sAOAmount = sArr[1].ToString().Trim();
                    else
                    {
                        if (iAL == 0)
                            sAOAmount = "00";
                    }
                    if (sAmount == "" || sAmount == "-")
                        Dt_A = 0;
                    else
                        Dt_A = Convert.ToDouble(sAmount);

                    // Rounding works on magnitudes; the sign saved in Isneg is put back on both
                    // results at the end, so -12.7 with mode 1 ends as -13 with an adjustment of
                    // about -0.3.
                    Dt_A = Math.Abs(Dt_A);


                    // A holds the fraction as a value below 1, e.g. "34" becomes 0.34; each case
                    // turns it into the adjustment that takes the amount to the rounded result.
                    if (sAOAmount != "")
                        A = Convert.ToDouble("." + sAOAmount);
                    else
                        A = 0;

                    // DE is the length of the amount text less the number of parts, and it becomes
                    // the decimal count for the adjustment; e.g. "123.4" gives 5 - 2 = 3, and "12"
                    // gives 2 - 1 = 1.
                    DE = C_Amt.ToString().Length - iAL;

                    switch (Bill_Round_Ind)
                    {
                        // Nearest whole value, with halves going up: 12.3 gives 12 with A = -0.3,
                        // and 12.7 gives 13 with A = 0.3 (approximately, as doubles).
                        case 1:
                            {
                                //If Bill_Round_Ind = "Round to Whole Value" Then
                                if (A < 0.5)
                                {
                                    A = A * -1; //- convert
                                }
                                else
                                {
                                    Dt_A = Dt_A + 1;
                                    A = 1 - A;
                                }
                                break;
                            }
                        // Any non-zero fraction goes up to the next whole value: 12.01 gives 13
                        // with A = 0.99; a whole amount stays as it is with A = 0.
                        case 2:
                            {
                                //        Case "Always Round to whole value upper 0.01"
                                if (A != 0)
                                {
                                    Dt_A = Dt_A + 1;
                                    A = 1 - A;
                                }
                                break;
                            }
                        // Nearest tenth on the amount scaled by 10: 12.34 became 123.4, rounds to
                        // 123 with A = -0.4, then both are divided back to 12.3 and -0.04; DE
                        // gains one digit for the extra decimal.
                        case 3:
                            {
                                if (A < 0.5)
                                {
                                    A = A * -1;
                                }
                                else
                                {
                                    Dt_A = Dt_A + 1;
                                    A = 1 - A;
                                }
                                Dt_A = Dt_A / 10;
                                A = A / 10;
                                DE = DE + 1;
                                break;
                            }
                        // Nearest half: a fraction below 0.25 drops, 0.25 up to 0.75 becomes .5,
                        // and 0.75 and above goes to the next whole value. db holds the adjustment
                        // and A the kept fraction until the two are swapped. E.g. 12.3 gives 12.5
                        // with A = 0.2; a zero fraction leaves db at 0.
                        case 10:
                            {
                                if (A > 0 && A < 0.25)
                                {
                                    db = A * -1;
                                    A = 0;
                                }
                                else
                                    if (A >= 0.25 && A < 0.75)
                                    {
                                        db = 0.5 - A;
                                        A = 0.5;
                                    }
                                    else
                                        if (A >= 0.75 && A < 1)
                                        {
                                            db = 1 - A;
                                            A = 0;
                                            Dt_A = Dt_A + 1;
                                        }

                                Dt_A = Dt_A + A;
                                A = db;
                                break;
                            }
                        // The same half rounding on the amount scaled by 10, which gives the
                        // nearest 0.05: 12.34 became 123.4, rounds to 123.5 with A = 0.1, then
                        // ends as 12.35 with A = 0.01.
                        case 20:
                            {
                                if (A > 0 && A < 0.25)
                                {
                                    db = A * -1;
                                    A = 0;
                                }
                                else
                                    if (A >= 0.25 && A < 0.75)
                                    {
                                        db = 0.5 - A;
                                        A = 0.5;
                                    }
                                    else
                                        if (A >= 0.75 && A < 1)
                                        {
                                            db = 1 - A;
                                            A = 0;
                                            Dt_A = Dt_A + 1;
                                        }

                                Dt_A = Dt_A + A;
                                A = db;

                                Dt_A = Dt_A / 10;
                                A = A / 10;
                                DE = DE + 1;

                                break;
                            }
                        // Nearest ten: 123 was scaled to 12.3, rounds to 12 with A = -0.3, then
                        // goes back to 120 with A = -3.
                        case 30:
                            {
                                if (A < 0.5)
                                {
                                    A = A * -1;
                                }
                                else
                                {
                                    Dt_A = Dt_A + 1;
                                    A = 1 - A;
                                }
                                Dt_A = Dt_A * 10;
                                A = A * 10;
                                break;
                            }
                        // Nearest hundred: 1260 was scaled to 12.6, rounds to 13 with A = 0.4,
                        // then goes back to 1300 with A = 40.
                        case 40:
                            {
                                if (A < 0.5)
                                {
                                    A = A * -1;
                                }
                                else
                                {
                                    Dt_A = Dt_A + 1;
                                    A = 1 - A;
                                }
                                Dt_A = Dt_A * 100;
                                A = A * 100;
                                break;
                            }
                        // Rounds the whole part to the nearest multiple of 5, with a remainder of
                        // 3 or 4 going up and the fraction ignored when choosing: 13.2 gives 15
                        // with A = 1.8, and 12.7 gives 10 with A = -2.7.
                        case 25:
                            {
                                //'Round Nearest Rs 5
                                double DT2 = 0;
                                DT2 = Dt_A % 5;
                                if (DT2 <= 2)
                                {
                                    Dt_A = Dt_A - DT2;
                                }
                                else if (DT2 > 2)
                                {
                                    Dt_A = Dt_A + (5 - DT2);
                                }
                                // The adjustment is taken from the absolute C_Amt, as Dt_A is
                                // absolute at this point.
                                A = Dt_A - Math.Abs(C_Amt);
                                break;
                            }

                        // Rounds up to a multiple of 5: 17 gives 20. A multiple of 5 stays only
                        // when there is no fraction, so 15 stays 15 while 15.2 gives 20 with A =
                        // 4.8.
                        case 26:
                            {
                                //'Round Nearest Rs 5

                                double DT1 = 0;
                                DT1 = Dt_A % 5;
                                if (DT1 == 0)
                                {
                                    if (Dt_A != Math.Abs(C_Amt))
                                    {
                                        Dt_A = Dt_A + 5;
                                    }
                                }
                                else if (DT1 > 0)
                                {
                                    Dt_A = Dt_A + (5 - DT1);
                                }
                                A = Dt_A - Math.Abs(C_Amt);
                                break;
                            }

                        // Rounds any amount with a fraction up to the next whole value.
                        // Convert.ToInt64 rounds to the nearest integer, so a mismatch means there
                        // is a fraction. E.g. 12.3 plus 0.5 rounds to 13 with A = 0.7.
                        case 60:
                            {
                                if (Math.Abs(C_Amt) != Convert.ToInt64(Math.Abs(C_Amt)))
                                {
                                    Dt_A = Math.Round(Math.Abs(C_Amt) + 0.5d);
                                }
                                else
                                {
                                    Dt_A = Math.Abs(C_Amt);
                                }
                                A = Dt_A - Math.Abs(C_Amt);
                                break;
                            }
                    }

                    if (Isneg == true)
                    {
                        Dt_A = Dt_A * -1;
                        A = A * -1;
                    }

                    WholeAmt = Dt_A.ToString();
                    // The adjustment is padded or rounded to DE decimals as text and then parsed
                    // back, so only that rounding changes its value.
                    DecAmt = Convert.ToDouble(fnGetDecLen(A.ToString(), (int)DE));
                }
                else
                {
                    WholeAmt = C_Amt.ToString();
                    DecAmt = 0;
                }
            }
            else
            {
                WholeAmt = C_Amt.ToString();
                DecAmt = 0;
            }
        }

        /// <summary>
        /// Returns strVal with exactly decLen digits after '.', padding with zeros or rounding when
        /// there are more. E.g. ("0.3", 4) gives "0.3000", ("0.123456", 3) gives "0.123" and ("5",
        /// 2) gives "5.00"; text without '.' and a decLen of 0 comes back unchanged.
        /// </summary>
        public string fnGetDecLen(string strVal, int decLen)
        {
            string[] astrArr = strVal.Split('.');

            if (astrArr.Length > 1)
            {

                if (astrArr[1].Length <= decLen)
                {
                    int iDecDiff = decLen - astrArr[1].Length;
                    for (int iDLoc = 0; iDLoc < iDecDiff; iDLoc++)
                    {
                        strVal = strVal + "0";
                    }
                }
                else
                {
                    // With more digits than decLen, the value is rounded with Math.Round, which
                    // accepts 0 to 15 decimals, and then padded again, because rounding can leave
                    // fewer digits: 0.2999 to 2 decimals gives "0.3" and then "0.30".
                    strVal = Convert.ToString(Math.Round(Convert.ToDouble(strVal), decLen));
                    string[] astrArr1 = strVal.Split('.');

                    if (astrArr1.Length > 1)
                    {
                        int iDecDig = astrArr1[1].Length;
                        for (int iDLoc = iDecDig; iDLoc < decLen; iDLoc++)
                        {
                            strVal = strVal + "0";
                        }
                    }
                    else
                    {
                        // Rounding removed the fraction altogether, e.g. 0.9999 to 2 decimals
                        // gives "1", so the point and all decLen zeros are added to make "1.00".
                        strVal = strVal + ".";
                        for (int iDLoc = 0; iDLoc < decLen; iDLoc++)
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
                    for (int iDLoc = 0; iDLoc < decLen; iDLoc++)
                    {
                        strVal = strVal + "0";
                    }
                }
            }
            return strVal;
        }
    }

}
