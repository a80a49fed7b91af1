/*
 * Converts dates between strings and DateTime values, and between day-first, month-first and
 * compact layouts (MMYY, YYMM, YYMMDD, MMDD, YYYYMMDD, YYYY, DDMMM), for the wDateFormat members.
 * Every overload except the two that take a string and a wDateFormat first checks whether the
 * current thread culture's short date pattern starts with d. The hand-written branches take the
 * culture's text of a DateTime, or the caller's string, and cut off the time at the first space.
 * They then split the date on '/' or '-' and rejoin the fields in a new order. Members without a
 * hand-written branch get a fixed layout from wNewFormat, and the two private wFormatNew helpers
 * render it. Nothing is stored between calls, and only some paths catch exceptions and return a
 * default value.
 */
using System;
using System.Linq;
using System.Data.OleDb;
using System.Threading;

namespace wsInit
{
    /// <summary>
    /// Date Class used for formating dates to user  and file and database date format. This class support Indian(DD/MM/YYYY) as well US(MM/DD/YYYY) date format.
    /// </summary>
    public static class csDate
    {
        #region "Enum"
        /// <summary>
        /// wDateFormat - To specify date format must be one of the enum values.
        /// </summary>
        public enum wDateFormat
        {
            /// <summary>
            /// Use wDDMMYYYY in case date format is DD/MM/YYYY
            /// </summary>
            wDDMMYYYY = 1,
            /// <summary>
            /// Use wMMDDYYY in case date format is MM/DD/YYYY
            /// </summary>
            wMMDDYYY = 2,            
            /// <summary>
            /// wMMYY through wYYYY (values 3 to 12, with no member numbered 4, 6 or 8) are served
            /// by hand-written branches in the wFormatDate overloads rather than by wNewFormat.
            /// </summary>
            wMMYY = 3,
            wYYMM = 5,
            wYYMMDD = 7,
            wMMDD = 9,
            /// <summary>
            /// wDDMMM and wYYYY have branches only in wFormatDate(string, wDateFormat). The
            /// DateTime overloads send them to their last branch, which returns the culture's own
            /// field order joined with '/'.
            /// </summary>
            wDDMMM = 10,
            wYYYYMMDD = 11,

            wYYYY = 12,
            /// <summary>
            /// Every member from DDMMYY on has no hand-written branch and is resolved through
            /// wNewFormat. Its lists decide the layout, not the member name: YYMMDD renders as
            /// dd/MM/yyyy and DDMMYY as MM/dd/yyyy.
            /// </summary>
            DDMMYY = 13,
            DDMMYYYY = 14,
            DD_MM_YYYY = 15,
            DD_MM_YYYY_SLASH = 16,
            DF_YMD = 17,
            DMY_H = 18,
            DTYY = 19,
            DT_YMD = 20,
            D_M_Y = 21,
            DateA = 22,
            DateTime = 23,
            DbaseDateFormat = 24,
            EDMY4Slash = 25,
            Fmt20 = 26,
            ISO = 27,
            ISO_ = 28,
            Iso = 29,
            Jump = 30,
            MMDDYY = 31,
            MMDDYYYY = 32,
            MMDDYYYY_HYPHEN = 33,
            MM_DD_YYYY = 34,
            MM_dd_yyyy = 35,
            MMddyyyy = 36,
            NonUSFormat = 37,
            PickDateOnly = 38,
            SQLFormat = 39,
            System = 40,
            UKDATEF = 41,
            USFormat = 42,
            YMD_HMS = 43,
            YYMMDD = 44,
            YYYYMMDD = 45,
            Ymd = 46,
            cMONTH_DATE = 47,
            cYearMMDD = 48,
            dMY = 49,
            dateclarion1 = 50,
            datesql = 51,
            dd_MM_yyyy = 52,
            dd_mm_yyyy = 53,
            ddmmyyyy = 54,
            defFormat = 55,
            dfDateYYYYMMDD = 56,
            dfdDMY = 57,
            dfdMDY = 58,
            dmy = 59,
            dsDate_YMD = 60,
            dtmDD_MMM_YYYY = 61,
            dtmDisplay = 62,
            eDateFormat_mmddyy = 63,
            gYMD = 64,
            mm_dd_yyyy = 65,
            mmddy = 66,
            wDBStandardFormat = 67,
            wDMY = 68,
            wDateFormat_DD_MM_YY = 69,
            wDateFormat_YY_MM_DD = 70,
            wDmy = 71,
            wSQLDateFormat6 = 72,
            wYMD = 73,
            ymd = 74,
            yymmdd = 75,
            yyyyMMdd = 76,
            yyyy_MM_dd = 77,
            yyyy_mm_dd = 78,
            yyyymmdd = 79,
        }
        #endregion
        
        /// <summary>
        /// wFormatDate - This function returns DateTime in US(MM/DD/YYYY) format
        /// </summary>
        /// <param name="wDate"></param>
        /// <returns></returns>
        public static DateTime wFormatDate(this string wDate)
        {
            // Stays the default DateTime (1 January 0001) when parsing fails, when a field is
            // missing, or when a non-day-first culture gets text with neither '/' nor '-'.
            DateTime wRtDate = new DateTime();

            try
            {
                 
                // isMDY is true only when the culture's short date pattern begins with d or D,
                // meaning day first, as in dd/MM/yyyy. A pattern beginning with M, y or anything
                // else leaves it false. The same test opens every overload except the two that
                // take a string and a wDateFormat.
                string dtFmt = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                bool isMDY = false;
                if (dtFmt.Substring(0, 1).ToString().ToUpper() == "M")
                    isMDY = false;
                else if (dtFmt.Substring(0, 1).ToString().ToUpper() == "D")
                    isMDY = true;

                // In a day-first culture the text already matches the culture. Convert.ToDateTime
                // reads it with the current culture, so "25/12/2023" becomes 25 December 2023,
                // with any time after the year kept.
                if (isMDY)
                {
                    wRtDate = Convert.ToDateTime(wDate.Trim()); 
                }    
                else
                {
                    // In other cultures the input is taken as DD/MM/YYYY or DD-MM-YYYY. The first
                    // two fields are swapped and joined with '/' so that an M-first culture reads
                    // the month correctly. For example, en-US turns "25-12-2023" into
                    // "12/25/2023", which parses as 25 December. The third field keeps anything
                    // after the year, so a trailing time is still parsed.
                    string[] p_strRt = null;
                    if (wDate.Contains("/"))
                    {
                        p_strRt = wDate.Split('/');
                        // This padding only turns an empty field into "0". A one-digit field such
                        // as "5" is left as it is, and Convert.ToDateTime accepts it as written.
                        if (p_strRt[0].Length < 1) p_strRt[0] = "0" + p_strRt[0];
                        if (p_strRt[1].Length < 1) p_strRt[1] = "0" + p_strRt[1];
                        // Text with fewer than three fields throws IndexOutOfRangeException here.
                        // The catch below absorbs it, and the default DateTime is returned.
                        wRtDate = Convert.ToDateTime(p_strRt[1] + "/" + p_strRt[0] + "/" + p_strRt[2]);
                    }
                    else if (wDate.Contains("-"))
                    {
                        p_strRt = wDate.Split('-');
                        if (p_strRt[0].Length < 1) p_strRt[0] = "0" + p_strRt[0];
                        if (p_strRt[1].Length < 1) p_strRt[1] = "0" + p_strRt[1];
                        wRtDate = Convert.ToDateTime(p_strRt[1] + "/" + p_strRt[0] + "/" + p_strRt[2]);
                    }  
                }    
            }
            catch (Exception dtEx)
            {

            }    

            return wRtDate;
        }

        /// <summary>
        /// wFormatDate - This function returns string date from DateTime in US(MM/DD/YYYY) format
        /// </summary>
        /// <param name="wDate"></param>
        /// <returns></returns>
        public static string wFormatDate(this DateTime wDate)
        {
            // Stays "" when the culture's date text contains neither '/' nor '-', as with a
            // pattern that uses dots.
            string wRtDate = "";
            string p_strRtDate;
            string dtFmt = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
            bool isMDY = false;
            if (dtFmt.Substring(0, 1).ToString().ToUpper() == "M")
                isMDY = false;
            else if (dtFmt.Substring(0, 1).ToString().ToUpper() == "D")
                isMDY = true;
            // Day-first culture: the culture's date text already reads day first, so the fields
            // are rejoined in order with '/'. en-GB gives "25/12/2023".
            if (isMDY)
            {
                // ToString() with no format uses the current culture's general pattern: date, then
                // a space, then the time. Keeping only the text before the first space isolates
                // the date.
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];      
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                }
            }    
            else
            {
                // Other cultures: the first two fields are swapped, so en-US "12/25/2023 3:04:05
                // PM" gives "25/12/2023". For both d-first and M-first patterns the result comes
                // out day first.
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                }
            }
            
            return wRtDate;
        }

        /// <summary>
        /// wFormatDate - This function returns DateTime in US(MM/DD/YYYY) format
        /// </summary>
        /// <param name="wDate"></param>
        /// <returns></returns>
        public static string wFormatDate(this DateTime wDate, bool wIncTime)
        {
            // Behaves like the overload above, but can also append the culture's time text when
            // wIncTime is set.
            string wRtDate = "";
            string p_strRtDate;
            string wTimePart = string.Empty;
            string dtFmt = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
            bool isMDY = false;
            if (dtFmt.Substring(0, 1).ToString().ToUpper() == "M")
                isMDY = false;
            else if (dtFmt.Substring(0, 1).ToString().ToUpper() == "D")
                isMDY = true;

            if (isMDY)
            {
                p_strRtDate = wDate.ToString(); 
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                // The time is every token after the date, joined by single spaces: "15:04:05" in
                // en-GB, or "3:04:05 PM" where the culture adds a designator.
                for (int x = 1; x < wtemp.Length; x++) wTimePart = wTimePart + wtemp[x] + ' ';
                wTimePart = wTimePart.Trim();
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                }
                // With wIncTime, en-GB 25 December 2023 15:04:05 gives "25/12/2023 15:04:05".
                // Without it, only the date is returned.
                if (wIncTime)  wRtDate = wRtDate + ' ' + wTimePart;
            }
            else
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                // This branch takes exactly the second and third tokens, so it requires the
                // culture's text to hold a time plus a designator, such as "3:04:05 PM". With
                // fewer than three tokens the indexing throws IndexOutOfRangeException, and this
                // overload has no catch.
                wTimePart = wtemp[1] + ' ' + wtemp[2];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    // en-US "12/25/2023 3:04:05 PM" with wIncTime gives "25/12/2023 3:04:05 PM".
                    wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                }
                if (wIncTime) wRtDate = wRtDate + ' ' + wTimePart;
            }

            return wRtDate;
        }

        /// <summary>
        /// wFormatDate - This function returns string date from DateTime accordingly to formate mentioned in function.
        /// </summary>
        /// <param name="wDate"></param>
        /// <returns></returns>
        public static string wFormatDate(this DateTime wDate, wDateFormat wDtF)
        {
            // Returns "" when the culture's date text has neither separator and the chosen branch
            // only joins fields inside its separator tests.
            string wRtDate = "";
            string p_strRtDate;
            string dtFmt = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;         
            bool isMDY = false;
            if (dtFmt.Substring(0, 1).ToString().ToUpper() == "M")
                isMDY = false;
            else if (dtFmt.Substring(0, 1).ToString().ToUpper() == "D")
                isMDY = true;

            // Each branch reads the culture's date fields as day, month, year when isMDY is true,
            // and as month, day, year otherwise. It then picks and orders the fields for the
            // requested format. Zero padding in the wDDMMYYYY branches comes only from the
            // culture's own pattern.
            if (isMDY && (wDtF == wDateFormat.wDDMMYYYY))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];             
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    // Day-first culture and wDDMMYYYY: the fields stay in order. en-GB 5 January
                    // 2023 gives "05/01/2023" because its pattern already pads.
                    wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                }
            }
            else if (isMDY && (wDtF == wDateFormat.wMMDDYYY))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                // wtemp is null when the date text has neither '/' nor '-'. This loop then throws
                // NullReferenceException, and this overload has no catch.
                for (int x = 0; x < wtemp.Length; x++)
                {
                    // Pads each single-digit field to two digits. The four-digit year is
                    // untouched, so day-first "5/1/2023" becomes "05", "01", "2023".
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // Day-first "25/12/2023" becomes "12/25/2023".
                wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
            }
            else if (isMDY && (wDtF == wDateFormat.wMMYY))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // Substring(2) keeps the year from its third character: "2023" gives "23".
                // Day-first "25/12/2023" therefore gives "12" + "23" = "1223".
                wRtDate = Convert.ToString(wtemp[1] + wtemp[2].Substring(2));
            }
            else if (isMDY && (wDtF == wDateFormat.wYYMM))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // Day-first "25/12/2023" gives "23" + "12" = "2312".
                wRtDate = Convert.ToString(wtemp[2].Substring(2) + wtemp[1]);
            }
            else if (isMDY && (wDtF == wDateFormat.wYYMMDD))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // Day-first "25/12/2023" gives "23" + "12" + "25" = "231225".
                wRtDate = Convert.ToString(wtemp[2].Substring(2) + wtemp[1] + wtemp[0]);
            }
            else if (isMDY && (wDtF == wDateFormat.wMMDD))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // Day-first "25/12/2023" gives "12" + "25" = "1225".
                wRtDate = Convert.ToString(wtemp[1] + wtemp[0]);
            }
            else if (!isMDY && (wDtF == wDateFormat.wDDMMYYYY))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    // Month-first culture: en-US "1/5/2023" becomes "5/1/2023". Only empty fields
                    // would be padded here, so single digits stay single.
                    wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                }
            }
            else if (!isMDY && (wDtF == wDateFormat.wMMDDYYY))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }

                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // Month-first culture and wMMDDYYY: the order is kept but padded, so en-US
                // "1/5/2023" becomes "01/05/2023".
                wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
            }
            else if (!isMDY && (wDtF == wDateFormat.wMMYY))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // en-US "12/25/2023" gives "12" + "23" = "1223".
                wRtDate = Convert.ToString(wtemp[0] + wtemp[2].Substring(2));
            }
            else if (!isMDY && (wDtF == wDateFormat.wYYMM))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // en-US "12/25/2023" gives "23" + "12" = "2312".
                wRtDate = Convert.ToString(wtemp[2].Substring(2) + wtemp[0]);
            }
            else if (!isMDY && (wDtF == wDateFormat.wYYMMDD))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // en-US "12/25/2023" gives "23" + "12" + "25" = "231225".
                wRtDate = Convert.ToString(wtemp[2].Substring(2) + wtemp[0] + wtemp[1]);
            }
            else if (!isMDY && (wDtF == wDateFormat.wMMDD))
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // en-US "12/25/2023" gives "12" + "25" = "1225".
                wRtDate = Convert.ToString(wtemp[0] + wtemp[1]);
            }
            else if (wDtF == wDateFormat.wYYYYMMDD)
            {
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                }
                for (int x = 0; x < wtemp.Length; x++)
                {
                    if (wtemp[x].Length == 1)
                    {
                        wtemp[x] = "0" + wtemp[x];
                    }
                }
                // Handles both culture orders: the month is field 1 for day-first cultures and
                // field 0 otherwise. en-US "1/5/2023" and en-GB "05/01/2023" both give "20230105".
                // Substring(0, 4) takes the four year digits.
                wRtDate = Convert.ToString(wtemp[2].Substring(0, 4) + (isMDY ? wtemp[1] + wtemp[0] : wtemp[0] + wtemp[1]));
            }
            else if (wNewFormat(wDtF) != "")
            {
                // Every member from DDMMYY on arrives here. wHasTime is passed as true because a
                // DateTime carries a time of day. wIncTime is false, so a layout without hours
                // yields the date alone.
                wRtDate = wFormatNew(wDate, wDtF, false, true);
            }
            else 
            {
                // Reached by wDDMMM, wYYYY and any value with no layout. The culture's own field
                // order is returned, joined with '/'.
                p_strRtDate = wDate.ToString();
                string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                wtemp = null;
                if (p_strRtDate.Contains("/"))
                {
                    wtemp = p_strRtDate.ToString().Split('/');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                }
                else if (p_strRtDate.Contains("-"))
                {
                    wtemp = p_strRtDate.ToString().Split('-');
                    if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                    if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                    wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                }
            }
            return wRtDate;
        }

        /// <summary>
        /// wFormatDate - This function returns string date from DateTime accordingly to formate mentioned in function.
        /// </summary>
        /// <param name="wDate"></param>
        /// <returns></returns>
        public static string wFormatDate(this DateTime wDate, wDateFormat wDtF, bool wIncTime)
        {

            string wRtDate = "";
            string p_strRtDate;
            string wTimePart = string.Empty;
            string dtFmt = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
            // Any exception inside this try is swallowed. Whatever wRtDate held at that point,
            // normally "", is returned.
            try
            {
                bool isMDY = false;
                if (dtFmt.Substring(0, 1).ToString().ToUpper() == "M")
                    isMDY = false;
                else if (dtFmt.Substring(0, 1).ToString().ToUpper() == "D")
                    isMDY = true;
                // Only wDDMMYYYY and wMMDDYYY have hand-written branches here. wMMYY, wYYMM,
                // wYYMMDD, wMMDD, wYYYYMMDD, wDDMMM and wYYYY get no layout from wNewFormat, so
                // they fall to the last branch and come back as a full date in the culture's
                // order, not in compact form.
                if (isMDY && (wDtF == wDateFormat.wDDMMYYYY))
                {
                    p_strRtDate = wDate.ToString();
                    string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                    // The time is every token after the first, re-joined with spaces and trimmed.
                    // It is used only when wIncTime is set.
                    for (int x = 1; x < wtemp.Length; x++) wTimePart = wTimePart + wtemp[x] + ' ';
                    wTimePart = wTimePart.Trim();
                    wtemp = null;
                    if (p_strRtDate.Contains("/"))
                    {
                        wtemp = p_strRtDate.ToString().Split('/');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                    }
                    else if (p_strRtDate.Contains("-"))
                    {
                        wtemp = p_strRtDate.ToString().Split('-');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                    }
                    if (wIncTime) wRtDate = wRtDate + ' ' + wTimePart;
                }
                else if (isMDY && (wDtF == wDateFormat.wMMDDYYY))
                {
                    p_strRtDate = wDate.ToString();
                    string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                    for (int x = 1; x < wtemp.Length; x++) wTimePart = wTimePart + wtemp[x] + ' ';
                    wTimePart = wTimePart.Trim();
                    wtemp = null;
                    if (p_strRtDate.Contains("/"))
                    {
                        wtemp = p_strRtDate.ToString().Split('/');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        // Day-first "25/12/2023 15:04:05" with wIncTime becomes "12/25/2023
                        // 15:04:05".
                        wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                    }
                    else if (p_strRtDate.Contains("-"))
                    {
                        wtemp = p_strRtDate.ToString().Split('-');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                    }
                    if (wIncTime) wRtDate = wRtDate + ' ' + wTimePart;
                }
                else if (!isMDY && (wDtF == wDateFormat.wDDMMYYYY))
                {
                    p_strRtDate = wDate.ToString();
                    string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                    for (int x = 1; x < wtemp.Length; x++) wTimePart = wTimePart + wtemp[x] + ' ';
                    wTimePart = wTimePart.Trim();
                    wtemp = null;
                    if (p_strRtDate.Contains("/"))
                    {
                        wtemp = p_strRtDate.ToString().Split('/');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        // en-US "12/25/2023 3:04:05 PM" with wIncTime becomes "25/12/2023 3:04:05
                        // PM".
                        wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                    }
                    else if (p_strRtDate.Contains("-"))
                    {
                        wtemp = p_strRtDate.ToString().Split('-');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        wRtDate = Convert.ToString(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
                    }
                    if (wIncTime) wRtDate = wRtDate + ' ' + wTimePart;
                }
                else if (!isMDY && (wDtF == wDateFormat.wMMDDYYY))
                {
                    p_strRtDate = wDate.ToString();
                    string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                    for (int x = 1; x < wtemp.Length; x++) wTimePart = wTimePart + wtemp[x] + ' ';
                    wTimePart = wTimePart.Trim();
                    wtemp = null;
                    if (p_strRtDate.Contains("/"))
                    {
                        wtemp = p_strRtDate.ToString().Split('/');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        // en-US text is already month first, so the fields are rejoined in order:
                        // "12/25/2023".
                        wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                    }
                    else if (p_strRtDate.Contains("-"))
                    {
                        wtemp = p_strRtDate.ToString().Split('-');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                    }
                    if (wIncTime) wRtDate = wRtDate + ' ' + wTimePart;
                }
                else if (wNewFormat(wDtF) != "")
                {
                    // wIncTime is passed through, so a layout without hours gets " HH:mm:ss"
                    // appended when it is set.
                    wRtDate = wFormatNew(wDate, wDtF, wIncTime, true);
                }
                else
                {
                    p_strRtDate = wDate.ToString();
                    string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
                    for (int x = 1; x < wtemp.Length; x++) wTimePart = wTimePart + wtemp[x] + ' ';
                    wTimePart = wTimePart.Trim();
                    wtemp = null;
                    if (p_strRtDate.Contains("/"))
                    {
                        wtemp = p_strRtDate.ToString().Split('/');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                    }
                    else if (p_strRtDate.Contains("-"))
                    {
                        wtemp = p_strRtDate.ToString().Split('-');
                        if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                        if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                        wRtDate = Convert.ToString(wtemp[0] + "/" + wtemp[1] + "/" + wtemp[2]);
                    }
                    // en-US without a matching format gives "12/25/2023 3:04:05 PM" when wIncTime
                    // is set.
                    if (wIncTime) wRtDate = wRtDate + ' ' + wTimePart;
                }
            }
            catch (Exception myEx)
            {
            }
            return wRtDate;
        }

        /// <summary>
        /// wFormatDate - This function returns DateTime formate from string date to US(MM/DD/YYYY) date.
        /// </summary>
        /// <param name="wDate"></param>
        /// <param name="wIncTime"></param>
        /// <returns></returns>
        public static DateTime wFormatDate(this string wDate, bool wIncTime)
        {
            // Unlike the first string overload, this one has no catch, so parse and index failures
            // reach the caller.
            DateTime wRtDate = new DateTime();
            string wTimePart = string.Empty;
            string dtFmt = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
            bool isMDY = false;
            if (dtFmt.Substring(0, 1).ToString().ToUpper() == "M")
                isMDY = false;
            else if (dtFmt.Substring(0, 1).ToString().ToUpper() == "D")
                isMDY = true;
            // Day-first culture: the whole trimmed text is parsed, time included if present,
            // whatever wIncTime says.
            if (isMDY)
            {
                wRtDate = Convert.ToDateTime(wDate.Trim()); 
            }    
            else
            {
            // Other cultures: the time is split off first so the date fields can be swapped alone.
            string p_strRtDate = wDate.ToString();
            string[] wtemp = p_strRtDate.Split(' '); p_strRtDate = wtemp[0];
            for (int x = 1; x < wtemp.Length; x++) wTimePart = wTimePart + wtemp[x] + ' ';
            wTimePart = wTimePart.Trim();
            wtemp = null;
            if (p_strRtDate.Contains("/"))
            {
                wtemp = p_strRtDate.ToString().Split('/');
                if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                // The date is parsed without its time, so the value is at midnight. "25/12/2023
                // 10:30" becomes 25 December 2023 00:00 in en-US.
                wRtDate = Convert.ToDateTime(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
            }
            else if (p_strRtDate.Contains("-"))
            {
                wtemp = p_strRtDate.ToString().Split('-');
                if (wtemp[0].Length < 1) wtemp[0] = "0" + wtemp[0];
                if (wtemp[1].Length < 1) wtemp[1] = "0" + wtemp[1];
                wRtDate = Convert.ToDateTime(wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2]);
            }
            // wtemp must have been set by one of the branches above. With neither separator it is
            // null here, and building the string throws NullReferenceException.
            if (wIncTime)
            {
                // The swapped date and the stored time are parsed together: "25/12/2023 10:30"
                // becomes "12/25/2023 10:30", which is 25 December at 10:30 in en-US.
                p_strRtDate = wtemp[1] + "/" + wtemp[0] + "/" + wtemp[2] + ' ' + wTimePart.Trim();
                wRtDate = Convert.ToDateTime(p_strRtDate);
            }
            }
            return wRtDate;
        }

        /// <summary>
        /// wFormatDate - This function accepts string wDate and returns it accordingly wDateFormat.
        /// </summary>
        /// <param name="wDate"></param>
        /// <param name="wDtF"></param>
        /// <returns></returns>
        public static string wFormatDate(this string wDate, wDateFormat wDtF)
        {
            string wRtDate = string.Empty;
            // This overload does not consult the culture. The input is taken as day, month, year
            // separated by '/' or '-', optionally followed by a time after a space.
            if (wDtF == wDateFormat.wDDMMYYYY)
            {
                // Returned trimmed but otherwise untouched, including any time.
                wRtDate = wDate.Trim();
            }
            else if (wDtF == wDateFormat.wMMDDYYY)
            {
                // Only the first two fields move. The third keeps any time after the year, so
                // "25/12/2023 10:30" becomes "12/25/2023 10:30". Text with neither separator
                // leaves the result "".
                string[] wDateArr = null;
                if (wDate.Contains("/"))
                {
                    wDateArr = wDate.Split('/');
                    if (wDateArr[0].Length < 1) wDateArr[0] = "0" + wDateArr[0];
                    if (wDateArr[1].Length < 1) wDateArr[1] = "0" + wDateArr[1];
                    wRtDate = wDateArr[1] + "/" + wDateArr[0] + "/" + wDateArr[2];
                }
                else if (wDate.Contains("-"))
                {
                    wDateArr = wDate.Split('-');
                    if (wDateArr[0].Length < 1) wDateArr[0] = "0" + wDateArr[0];
                    if (wDateArr[1].Length < 1) wDateArr[1] = "0" + wDateArr[1];
                    wRtDate = wDateArr[1] + "/" + wDateArr[0] + "/" + wDateArr[2];
                }
            }
            else if (wDtF == wDateFormat.wMMYY)
            {
                string[] wDateArr = null;

                if (wDate.Contains("/"))
                {
                    wDateArr = wDate.ToString().Split('/');
                }
                else if (wDate.Contains("-"))
                {
                    wDateArr = wDate.ToString().Split('-');
                }
                // wDateArr is null when neither separator is present, and this loop then throws
                // NullReferenceException. Otherwise single-digit fields are padded, so "5/1/2023"
                // gives "05" and "01".
                for (int x = 0; x < wDateArr.Length; x++)
                {
                    if (wDateArr[x].Length == 1)
                    {
                        wDateArr[x] = "0" + wDateArr[x];
                    }
                }
                // The third field is cut at its first space before the year is taken from its
                // third character. "25/12/2023 10:30" gives "12" + "23" = "1223".
                wRtDate = wDateArr[1] + wDateArr[2].Split(' ')[0].Substring(2);
            }
            else if (wDtF == wDateFormat.wYYMM)
            {
                string[] wDateArr = null;

                if (wDate.Contains("/"))
                {
                    wDateArr = wDate.ToString().Split('/');
                }
                else if (wDate.Contains("-"))
                {
                    wDateArr = wDate.ToString().Split('-');
                }
                for (int x = 0; x < wDateArr.Length; x++)
                {
                    if (wDateArr[x].Length == 1)
                    {
                        wDateArr[x] = "0" + wDateArr[x];
                    }
                }
                // "25/12/2023" gives "23" + "12" = "2312".
                wRtDate = wDateArr[2].Split(' ')[0].Substring(2) + wDateArr[1];
            }
            else if (wDtF == wDateFormat.wYYMMDD)
            {
                string[] wDateArr = null;

                if (wDate.Contains("/"))
                {
                    wDateArr = wDate.ToString().Split('/');
                }
                else if (wDate.Contains("-"))
                {
                    wDateArr = wDate.ToString().Split('-');
                }
                for (int x = 0; x < wDateArr.Length; x++)
                {
                    if (wDateArr[x].Length == 1)
                    {
                        wDateArr[x] = "0" + wDateArr[x];
                    }
                }
                // "25/12/2023" gives "23" + "12" + "25" = "231225".
                wRtDate = wDateArr[2].Split(' ')[0].Substring(2) + wDateArr[1] + wDateArr[0];
            }
            else if (wDtF == wDateFormat.wMMDD)
            {
                string[] wDateArr = null;

                if (wDate.Contains("/"))
                {
                    wDateArr = wDate.ToString().Split('/');
                }
                else if (wDate.Contains("-"))
                {
                    wDateArr = wDate.ToString().Split('-');
                }
                for (int x = 0; x < wDateArr.Length; x++)
                {
                    if (wDateArr[x].Length == 1)
                    {
                        wDateArr[x] = "0" + wDateArr[x];
                    }
                }
                // "25/12/2023" gives "12" + "25" = "1225".
                wRtDate = wDateArr[1] + wDateArr[0];
            }
            else if (wDtF == wDateFormat.wDDMMM)
            {
                string wTempDate = string.Empty;
                // The time is dropped, and field 0 of the date is the day. It is not zero-padded
                // when it has one digit, so "5/1/2023" starts with "5".
                string wDt = wDate.ToString(); string[] wDtArr = wDt.Split(' '); wTempDate = wDtArr[0];
                if (wTempDate.Contains("/"))
                {
                    string[] wDateArr = null;
                    wDateArr = wTempDate.ToString().Split('/');
                    if (wDateArr[0].Length < 1) wDateArr[0] = "0" + wDateArr[0];
                    // The month name comes from re-parsing the whole text with the culture-aware
                    // wFormatDate(string) above and formatting it as MMMM in the current culture.
                    // The first three letters, upper-cased, follow the day: "25/12/2023" in an
                    // English culture gives "25DEC". If that parse fails, it returns the default
                    // DateTime, whose month is January.
                    wRtDate = wDateArr[0] + string.Format("{0:MMMM}", wFormatDate(wDate)).Substring(0, 3).ToUpper();
                }
                else if (wTempDate.Contains("-"))
                {
                    string[] wDateArr = null;
                    wDateArr = wTempDate.ToString().Split('-');
                    if (wDateArr[0].Length < 1) wDateArr[0] = "0" + wDateArr[0];
                    wRtDate = wDateArr[0] + string.Format("{0:MMMM}", wFormatDate(wDate)).Substring(0, 3).ToUpper();
                }
            }            
            else if (wDtF == wDateFormat.wYYYYMMDD)
            {
                string[] wDateArr = null;

                if (wDate.Contains("/"))
                {
                    wDateArr = wDate.ToString().Split('/');
                }
                else if (wDate.Contains("-"))
                {
                    wDateArr = wDate.ToString().Split('-');
                }
                for (int x = 0; x < wDateArr.Length; x++)
                {
                    if (wDateArr[x].Length == 1)
                    {
                        wDateArr[x] = "0" + wDateArr[x];
                    }
                }
                // Substring(0, 4) keeps the year digits even when a time follows them. "5/1/2023
                // 10:30" gives "2023" + "01" + "05" = "20230105".
                wRtDate = wDateArr[2].Substring(0,4) + wDateArr[1] + wDateArr[0];
            }
            else if (wDtF == wDateFormat.wYYYY)
            {
                string[] wDateArr = null;

                if (wDate.Contains("/"))
                {
                    wDateArr = wDate.ToString().Split('/');
                }
                else if (wDate.Contains("-"))
                {
                    wDateArr = wDate.ToString().Split('-');
                }
                for (int x = 0; x < wDateArr.Length; x++)
                {
                    if (wDateArr[x].Length == 1)
                    {
                        wDateArr[x] = "0" + wDateArr[x];
                    }
                }
                // "25/12/2023 10:30" gives "2023".
                wRtDate = wDateArr[2].Substring(0, 4);
            }
            else if (wNewFormat(wDtF) != "")
            {
                // Members from DDMMYY on go through wFormatNew, which parses the text itself.
                // wIncTime is false, so only the layout's own fields appear.
                wRtDate = wFormatNew(wDate, wDtF, false);
            }
            // Stays "" for a wMMDDYYY or wDDMMM input without '/' or '-', and for an integer cast
            // to wDateFormat that is not a declared member.
            return wRtDate;
        }

        /// <summary>
        /// wFormatDate - This function accepts string wDate and returns it accordingly wDateFormat.
        /// </summary>
        /// <param name="wDate"></param>
        /// <param name="wDtF"></param>
        /// <returns></returns>
        public static string wFormatDate(this string wDate, wDateFormat wDtF, bool wIncTime)
        {
            string wRtDate = string.Empty;
            string wTimePart = string.Empty;
            // Of the hand-written cases, only wDDMMYYYY and wMMDDYYY exist here.
            if (wDtF == wDateFormat.wDDMMYYYY)
            {
                // Returned trimmed as given, with any time kept, regardless of wIncTime.
                wRtDate = wDate.Trim();
            }
            else if (wDtF == wDateFormat.wMMDDYYY)
            {
                string[] wDateArr = null;
                // The time is split off at the first space so that only the date fields are
                // swapped.
                string wTempDate = wDate.ToString(); wDateArr = wTempDate.Split(' '); wTempDate = wDateArr[0]; 
                for (int x = 1; x < wDateArr.Length; x++) wTimePart = wTimePart + wDateArr[x] + ' '; wTimePart = wTimePart.Trim();
                if (wTempDate.Contains("/"))
                {
                    wDateArr = wTempDate.Split('/');
                    if (wDateArr[0].Length < 1) wDateArr[0] = "0" + wDateArr[0];
                    if (wDateArr[1].Length < 1) wDateArr[1] = "0" + wDateArr[1];
                    // "25/12/2023 10:30" becomes "12/25/2023", then "12/25/2023 10:30" when
                    // wIncTime is set below.
                    wRtDate = wDateArr[1] + "/" + wDateArr[0] + "/" + wDateArr[2];
                }
                else if (wTempDate.Contains("-"))
                {
                    wDateArr = wTempDate.Split('-');
                    if (wDateArr[0].Length < 1) wDateArr[0] = "0" + wDateArr[0];
                    if (wDateArr[1].Length < 1) wDateArr[1] = "0" + wDateArr[1];
                    wRtDate = wDateArr[1] + "/" + wDateArr[0] + "/" + wDateArr[2];
                }
                if (wIncTime)
                {
                    wRtDate = wRtDate + ' ' + wTimePart.ToString();
                }
            }            
            else if (wNewFormat(wDtF) != "")
            {
                // wIncTime is passed through, so wFormatNew appends HH:mm:ss when the text held a
                // time and the layout has no hours.
                wRtDate = wFormatNew(wDate, wDtF, wIncTime);
            }
            // The compact forms wMMYY, wYYMM, wYYMMDD, wMMDD, wDDMMM, wYYYYMMDD and wYYYY have no
            // branch here and no layout, so they come back as "".
            return wRtDate;
        }

        /// <summary>
        /// wNewFormat - The layout (a DateTime format string, "G" for the system's own) of the wDateFormat values
        /// not handled above; "" for those that are.
        /// </summary>
        private static string wNewFormat(wDateFormat wDtF)
        {
            // Only the nine members declared before DDMMYY fail every test and keep "". Every
            // member from DDMMYY to yyyymmdd appears in a list, and the first matching list wins.
            string wFmt = "";
            if (wDtF == wDateFormat.dMY || wDtF == wDateFormat.dmy || wDtF == wDateFormat.ddmmyyyy || wDtF == wDateFormat.dd_mm_yyyy ||
                wDtF == wDateFormat.mmddy || wDtF == wDateFormat.PickDateOnly || wDtF == wDateFormat.UKDATEF || wDtF == wDateFormat.ISO ||
                wDtF == wDateFormat.DT_YMD || wDtF == wDateFormat.ymd || wDtF == wDateFormat.DDMMYYYY || wDtF == wDateFormat.DD_MM_YYYY ||
                wDtF == wDateFormat.DD_MM_YYYY_SLASH || wDtF == wDateFormat.wDmy ||
                wDtF == wDateFormat.dd_MM_yyyy || wDtF == wDateFormat.EDMY4Slash || wDtF == wDateFormat.dfdDMY || wDtF == wDateFormat.dfdMDY ||
                wDtF == wDateFormat.Iso || wDtF == wDateFormat.YYMMDD)
                wFmt = "dd/MM/yyyy";
            else if (wDtF == wDateFormat.DTYY || wDtF == wDateFormat.wDateFormat_DD_MM_YY)
                wFmt = "dd/MM/yy";
            else if (wDtF == wDateFormat.dtmDD_MMM_YYYY || wDtF == wDateFormat.dtmDisplay)
                wFmt = "dd-MMM-yyyy";
            else if (wDtF == wDateFormat.wSQLDateFormat6)
                wFmt = "dd MMM yy";
            else if (wDtF == wDateFormat.DDMMYY || wDtF == wDateFormat.MMDDYY || wDtF == wDateFormat.MMDDYYYY || wDtF == wDateFormat.MM_DD_YYYY ||
                wDtF == wDateFormat.MM_dd_yyyy || wDtF == wDateFormat.MMddyyyy || wDtF == wDateFormat.mm_dd_yyyy || wDtF == wDateFormat.yyyy_mm_dd ||
                wDtF == wDateFormat.cMONTH_DATE || wDtF == wDateFormat.defFormat || wDtF == wDateFormat.USFormat || wDtF == wDateFormat.NonUSFormat ||
                wDtF == wDateFormat.DateTime || wDtF == wDateFormat.DbaseDateFormat || wDtF == wDateFormat.Jump)
                wFmt = "MM/dd/yyyy";
            else if (wDtF == wDateFormat.eDateFormat_mmddyy || wDtF == wDateFormat.dateclarion1)
                wFmt = "MM/dd/yy";
            else if (wDtF == wDateFormat.MMDDYYYY_HYPHEN)
                wFmt = "MM-dd-yyyy";
            else if (wDtF == wDateFormat.yyyy_MM_dd || wDtF == wDateFormat.Ymd || wDtF == wDateFormat.ISO_ || wDtF == wDateFormat.SQLFormat ||
                wDtF == wDateFormat.gYMD || wDtF == wDateFormat.datesql || wDtF == wDateFormat.dsDate_YMD || wDtF == wDateFormat.wYMD ||
                wDtF == wDateFormat.DF_YMD || wDtF == wDateFormat.wDBStandardFormat || wDtF == wDateFormat.dfDateYYYYMMDD || wDtF == wDateFormat.wDateFormat_YY_MM_DD ||
                wDtF == wDateFormat.DMY_H || wDtF == wDateFormat.DateA || wDtF == wDateFormat.D_M_Y || wDtF == wDateFormat.wDMY)
                wFmt = "yyyy-MM-dd";
            else if (wDtF == wDateFormat.yyyymmdd || wDtF == wDateFormat.cYearMMDD)
                wFmt = "yyyy/MM/dd";
            else if (wDtF == wDateFormat.yyyyMMdd || wDtF == wDateFormat.YYYYMMDD)
                wFmt = "yyyyMMdd";
            else if (wDtF == wDateFormat.yymmdd)
                wFmt = "yyMMdd";
            else if (wDtF == wDateFormat.YMD_HMS || wDtF == wDateFormat.Fmt20)
                wFmt = "yyyy-MM-dd HH:mm:ss";
            else if (wDtF == wDateFormat.System)
                wFmt = "G";
            // "G" is a marker: wFormatNew(DateTime...) checks for it and uses the culture's
            // default ToString instead of an invariant layout.
            return wFmt;
        }

        /// <summary>
        /// wFormatNew - DateTime in the layout of wDtF. With wIncTime (and a time in the value) a layout without time
        /// gets the time after it as HH:mm:ss.
        /// </summary>
        private static string wFormatNew(DateTime wDate, wDateFormat wDtF, bool wIncTime, bool wHasTime)
        {
            string wFmt = wNewFormat(wDtF);
            string wRtDate;
            // "G" gives the current culture's full date and time text. Other layouts use the
            // invariant culture, so '/', '-' and ':' stay literal and month names are English:
            // dtmDisplay for 25 December 2023 gives "25-Dec-2023".
            if (wFmt == "G") wRtDate = wDate.ToString();
            else wRtDate = wDate.ToString(wFmt, System.Globalization.CultureInfo.InvariantCulture);
            // Layouts containing H already show the hour, so yyyy-MM-dd HH:mm:ss gets no second
            // time. With wIncTime and a time present, dd/MM/yyyy gives "25/12/2023 10:30:00".
            if (wIncTime && wHasTime && !wFmt.Contains("H")) wRtDate = wRtDate + ' ' + wDate.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            return wRtDate;
        }

        /// <summary>
        /// wFormatNew - string date in the layout of wDtF; "" when it holds no date. A date written year first
        /// (yyyy-MM-dd with or without a time, yyyy/MM/dd, yyyyMMdd) is read as such; any other is DD/MM/YYYY
        /// (MM/DD/YYYY for MMDDYY, NonUSFormat and mm_dd_yyyy), with or without a time after a space, and failing
        /// that in the system's own format.
        /// </summary>
        private static string wFormatNew(string wDate, wDateFormat wDtF, bool wIncTime)
        {
            string wRtDate = string.Empty;
            System.Globalization.CultureInfo wInv = System.Globalization.CultureInfo.InvariantCulture;
            // Any failure in reading the text, including the culture fallback below, ends in the
            // outer catch and returns "".
            try
            {
                string wTempDate = wDate.Trim();
                DateTime wDt;
                bool wHasTime = false;
                // Eight digits are read as yyyyMMdd, so "20231225" is 25 December 2023 with no
                // time.
                if (wTempDate.Length == 8 && wTempDate.All(char.IsDigit))
                {
                    wDt = DateTime.ParseExact(wTempDate, "yyyyMMdd", wInv);
                }
                else if (wTempDate.Length >= 8 && wTempDate.Substring(0, 4).All(char.IsDigit) && (wTempDate[4] == '-' || wTempDate[4] == '/'))
                {
                    // Year-first text such as "2023-12-25", "2023/12/25 10:30" or one with an
                    // offset is parsed with the invariant culture. Taking .DateTime keeps the
                    // clock time as written and drops the offset.
                    wDt = DateTimeOffset.Parse(wTempDate, wInv).DateTime;
                    // More than ten characters means something follows yyyy-MM-dd. "2023-12-25
                    // 10:30" has 16, so wHasTime is set.
                    wHasTime = wTempDate.Trim().Length > 10;
                }
                else
                {
                    // Splits only at the first space, so a time such as "10:30 PM" stays whole.
                    // The date part may use '/', '-' or '.'.
                    string[] wDtArr = wTempDate.Split(new char[] { ' ' }, 2);
                    string[] wDateArr = wDtArr[0].Split('/', '-', '.');
                    // A date part with fewer than two fields throws here, outside the inner try.
                    // The outer catch then returns "" without trying the culture fallback.
                    string wDay = wDateArr[0], wMonth = wDateArr[1];
                    // Only these three members read the first field as the month.
                    if (wDtF == wDateFormat.MMDDYY || wDtF == wDateFormat.NonUSFormat || wDtF == wDateFormat.mm_dd_yyyy)
                    {
                        wDay = wDateArr[1]; wMonth = wDateArr[0];
                    }
                    try
                    {
                        int wMon;
                        // A month written as a name is matched on its first three letters with the
                        // invariant MMM pattern, so "Dec" or "December" gives 12.
                        if (!int.TryParse(wMonth, out wMon)) wMon = DateTime.ParseExact(wMonth.Substring(0, 3), "MMM", wInv).Month;
                        int wYear = Convert.ToInt32(wDateArr[2]);
                        // Two-digit years are expanded by the invariant calendar, so 23 becomes
                        // 2023.
                        if (wYear < 100) wYear = wInv.Calendar.ToFourDigitYear(wYear);
                        // An impossible day or month, or a missing year field, throws. The inner
                        // catch then retries with the current culture.
                        wDt = new DateTime(wYear, wMon, Convert.ToInt32(wDay));
                        wHasTime = wDtArr.Length > 1 && wDtArr[1].Trim() != "";
                        // The rest after the space is parsed as a time and only its time of day is
                        // added: "10:30 PM" adds 22:30.
                        if (wHasTime) wDt = wDt + DateTime.Parse(wDtArr[1].Trim(), wInv).TimeOfDay;
                    }
                    catch (Exception)
                    {
                        // Fallback: the whole text is read with the current culture. Any text
                        // after the first space counts as a time.
                        wDt = Convert.ToDateTime(wTempDate);
                        wHasTime = wDtArr.Length > 1;
                    }
                }
                // dtmDisplay with "25/12/2023 10:30" and wIncTime gives day 25, month 12, year
                // 2023, time 10:30, rendered as "25-Dec-2023 10:30:00".
                wRtDate = wFormatNew(wDt, wDtF, wIncTime, wHasTime);
            }
            catch (Exception)
            {
                wRtDate = string.Empty;
            }
            return wRtDate;
        }
    }
}
