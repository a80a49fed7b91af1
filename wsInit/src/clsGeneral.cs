using System;
using System.Globalization;

namespace wsInit
{
    public static class clsGeneral
    {
        /// <summary>
        /// wCurFormat - grouping of an amount: wCurComFormat in lakhs (12,34,567.00),
        /// wCurEngFormat in millions (1,234,567.00), wCurFormat_0_00 without grouping (1234567.00).
        /// </summary>
        public enum wCurFormat
        {
            wCurComFormat = 1,
            wCurEngFormat = 2,
            wCurFormat_0_00 = 3,
        }

        /// <summary>
        /// FormatCurrency - the amount rounded to nDec decimals in the grouping of cFmt, cDecSep as the
        /// decimal separator when given ("." otherwise), with cSym before and cSuf after it.
        /// </summary>
        public static string FormatCurrency(string cDecSep, string cSym, wCurFormat cFmt, int nDec, string cSuf, double dVal)
        {
            NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            string curVal;
            if (cFmt == wCurFormat.wCurComFormat)
            {
                nfi.NumberGroupSizes = new int[] { 3, 2 };
                curVal = dVal.ToString("N" + nDec, nfi);
            }
            else if (cFmt == wCurFormat.wCurEngFormat)
            {
                nfi.NumberGroupSizes = new int[] { 3 };
                curVal = dVal.ToString("N" + nDec, nfi);
            }
            else
            {
                curVal = dVal.ToString("F" + nDec, nfi);
            }
            if (cDecSep != null && cDecSep != "")
                curVal = curVal.Replace(".", cDecSep);
            if (cSym != null && cSym != "")
                curVal = cSym + curVal;
            if (cSuf != null && cSuf != "")
                curVal = curVal + cSuf;
            return curVal.Trim();
        }
    }
}
