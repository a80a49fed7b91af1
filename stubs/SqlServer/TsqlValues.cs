// Part of the SQL Server stand-in (see Program.cs): SQL Server's date and conversion functions, made in SQLite.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    // T-SQL's date and conversion rules, as SQLite functions registered on every connection.
    // DATETIME values are stored as 'yyyy-MM-ddTHH:mm:ss' text (the Canonical form), so they sort; the T
    // tells a stored date from the text CONVERT(VARCHAR, d, 120) makes, so results come back typed.
    static class TsqlValues
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] Months = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
        static readonly Regex CanonicalRx = new Regex(@"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}( [+-]\d{2}:\d{2})?$", RegexOptions.Compiled);
        static readonly Regex NumericDate = new Regex(@"^(\d{1,4})([/\-.])(\d{1,2})\2(\d{1,4})(?:(?:\s+|T)(.+))?$", RegexOptions.Compiled);
        static readonly Regex CompactDate = new Regex(@"^(\d{4}|\d{2})(\d{2})(\d{2})(?:\s+(.+))?$", RegexOptions.Compiled);
        static readonly Regex DayMonthName = new Regex(@"^(\d{1,2})[\s\-/]+([A-Za-z]{3,9})[\s\-/,]+(\d{2,4})(?:\s+(.+))?$", RegexOptions.Compiled);
        static readonly Regex MonthNameDay = new Regex(@"^([A-Za-z]{3,9})\s+(\d{1,2}),?\s+(\d{2,4})(?:\s+(.+))?$", RegexOptions.Compiled);
        static readonly Regex TimeRx = new Regex(@"^(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:[.:](\d{1,7}))?)?\s*([AaPp][Mm])?(?:\s*([+-]\d{2}:\d{2}))?$", RegexOptions.Compiled);

        /// <summary>
        /// Dates are kept only to the whole second, so GETDATE and every conversion to a date type
        /// drop the milliseconds that SQL Server keeps.
        /// </summary>
        public static string Canonical(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
        public static bool IsCanonical(string s) => s != null && CanonicalRx.IsMatch(s);

        // Parses a date as SQL Server does with DATEFORMAT mdy; style 103/104/105/106/113 read day first.
        public static bool TryParseDate(string s, int style, out DateTime d)
        {
            d = default;
            if (s == null) return false;
            s = s.Trim();
            if (s.Length == 0) { d = new DateTime(1900, 1, 1); return true; }
            bool dayFirst = style is 3 or 4 or 5 or 103 or 104 or 105 or 106 or 113 or 13;
            int y, m, day;
            string time;
            Match x;
            if ((x = NumericDate.Match(s)).Success)
            {
                int a = int.Parse(x.Groups[1].Value), b = int.Parse(x.Groups[3].Value), c = int.Parse(x.Groups[4].Value);
                time = x.Groups[5].Value;
                if (x.Groups[1].Value.Length == 4) { y = a; m = b; day = c; }
                else if (dayFirst) { day = a; m = b; y = Year(x.Groups[4].Value); }
                else { m = a; day = b; y = Year(x.Groups[4].Value); }
            }
            else if ((x = CompactDate.Match(s)).Success)
            {
                y = Year(x.Groups[1].Value); m = int.Parse(x.Groups[2].Value); day = int.Parse(x.Groups[3].Value);
                time = x.Groups[4].Value;
            }
            else if ((x = DayMonthName.Match(s)).Success && (m = Month(x.Groups[2].Value)) > 0)
            {
                day = int.Parse(x.Groups[1].Value); y = Year(x.Groups[3].Value); time = x.Groups[4].Value;
            }
            else if ((x = MonthNameDay.Match(s)).Success && (m = Month(x.Groups[1].Value)) > 0)
            {
                day = int.Parse(x.Groups[2].Value); y = Year(x.Groups[3].Value); time = x.Groups[4].Value;
            }
            else if (TimeRx.IsMatch(s)) { y = 1900; m = 1; day = 1; time = s; }
            else return false;
            // Any year from 1 to 9999 is accepted, where SQL Server's DATETIME refuses dates
            // before 1753.
            if (m < 1 || m > 12 || day < 1 || y < 1 || y > 9999 || day > DateTime.DaysInMonth(y, m)) return false;
            d = new DateTime(y, m, day);
            if (string.IsNullOrWhiteSpace(time)) return true;
            var tm = TimeRx.Match(time.Trim());
            if (!tm.Success) return false;
            int h = int.Parse(tm.Groups[1].Value), mi = int.Parse(tm.Groups[2].Value);
            int sec = tm.Groups[3].Success ? int.Parse(tm.Groups[3].Value) : 0;
            int ms = tm.Groups[4].Success ? (int)Math.Round(double.Parse("0." + tm.Groups[4].Value, Inv) * 1000) : 0;
            if (tm.Groups[5].Success)
            {
                bool pm = tm.Groups[5].Value.ToUpperInvariant() == "PM";
                if (h == 12) h = 0;
                if (pm) h += 12;
            }
            if (h > 23 || mi > 59 || sec > 59) return false;
            d = d.AddHours(h).AddMinutes(mi).AddSeconds(sec).AddMilliseconds(Math.Min(ms, 999));
            return true;
        }

        static int Year(string s) { int y = int.Parse(s); return s.Length <= 2 ? (y < 50 ? 2000 + y : 1900 + y) : y; }

        static int Month(string s)
        {
            if (s.Length < 3) return 0;
            for (int i = 0; i < 12; i++)
                if (s.StartsWith(Months[i], StringComparison.OrdinalIgnoreCase) &&
                    CultureInfo.InvariantCulture.DateTimeFormat.MonthNames[i].StartsWith(s, StringComparison.OrdinalIgnoreCase)) return i + 1;
            return 0;
        }

        // Any stored value as a date (text in any accepted form, a day number, or yyyymmdd / yymmdd digits: a DATETIME
        // column's numeric affinity turns the text '20300320' or '300320' into a number before its trigger reads it).
        public static DateTime ToDate(object v, int style = 0)
        {
            switch (v)
            {
                case string s:
                    if (TryParseDate(s, style, out var d)) return d;
                    var dto = Regex.Match(s, @"^(.+?)\s*([+-]\d{2}:\d{2})$");
                    if (dto.Success && TryParseDate(dto.Groups[1].Value, style, out d)) return d;
                    throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.");
                case long l:
                    if ((l >= 17530101 && l <= 99991231 || l >= 100101 && l <= 991231) && TryParseDate(l.ToString(Inv), 112, out var c)) return c;
                    return new DateTime(1900, 1, 1).AddDays(l);
                case double f: return new DateTime(1900, 1, 1).AddDays(f);
                case DateTime dt: return dt;
            }
            throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.");
        }

        public static string Format(DateTime d, int style)
        {
            string mon = Months[d.Month - 1];
            string h12 = (d.Hour % 12 == 0 ? 12 : d.Hour % 12).ToString(Inv);
            switch (style)
            {
                case 1: return d.ToString("MM/dd/yy", Inv);
                case 101: return d.ToString("MM/dd/yyyy", Inv);
                case 2: return d.ToString("yy.MM.dd", Inv);
                case 102: return d.ToString("yyyy.MM.dd", Inv);
                case 3: return d.ToString("dd/MM/yy", Inv);
                case 103: return d.ToString("dd/MM/yyyy", Inv);
                case 4: return d.ToString("dd.MM.yy", Inv);
                case 104: return d.ToString("dd.MM.yyyy", Inv);
                case 5: return d.ToString("dd-MM-yy", Inv);
                case 105: return d.ToString("dd-MM-yyyy", Inv);
                case 6: return d.ToString("dd ", Inv) + mon + d.ToString(" yy", Inv);
                case 106: return d.ToString("dd ", Inv) + mon + d.ToString(" yyyy", Inv);
                case 7: return mon + d.ToString(" dd, yy", Inv);
                case 107: return mon + d.ToString(" dd, yyyy", Inv);
                case 8: case 24: case 108: return d.ToString("HH:mm:ss", Inv);
                case 10: return d.ToString("MM-dd-yy", Inv);
                case 110: return d.ToString("MM-dd-yyyy", Inv);
                case 11: return d.ToString("yy/MM/dd", Inv);
                case 111: return d.ToString("yyyy/MM/dd", Inv);
                case 12: return d.ToString("yyMMdd", Inv);
                case 112: return d.ToString("yyyyMMdd", Inv);
                case 13: case 113: return d.ToString("dd ", Inv) + mon + d.ToString(" yyyy HH:mm:ss:fff", Inv);
                case 14: case 114: return d.ToString("HH:mm:ss:fff", Inv);
                case 20: case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                case 21: case 25: case 121: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
                case 23: return d.ToString("yyyy-MM-dd", Inv);
                // Style 126 always shows .fff, even .000, while SQL Server leaves the fraction out
                // when the milliseconds are zero.
                case 126: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv);
                // Any style not listed falls back to this format, including 9 and 109, which SQL
                // Server writes with seconds and milliseconds, and invalid styles, which SQL
                // Server rejects with an error.
                default: // 0 and 100: mon dd yyyy hh:miAM
                    return mon + " " + d.Day.ToString(Inv).PadLeft(2) + " " + d.Year.ToString(Inv) + " " + h12.PadLeft(2) + d.ToString(":mm", Inv) + (d.Hour < 12 ? "AM" : "PM");
            }
        }

        public static string Text(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case long l: return l.ToString(Inv);
                // Floats print as plain decimals with up to 12 fraction digits, whereas SQL
                // Server's default float-to-text conversion keeps six significant digits and may
                // switch to exponent form.
                case double f: return f.ToString("0.############", Inv);
                case byte[] b: return System.Text.Encoding.Latin1.GetString(b);
                default: return Convert.ToString(v, Inv);
            }
        }

        public static decimal ToDecimal(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double f: return (decimal)f;
                case string s:
                    if (decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d)) return d;
                    break;
            }
            throw new TsqlError(8114, "Error converting data type varchar to numeric.");
        }

        public static long ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double f: return (long)Math.Truncate(f);
                case string s:
                    s = s.Trim();
                    if (s.Length == 0) return 0;
                    if (long.TryParse(s, NumberStyles.Integer, Inv, out var l2)) return l2;
                    if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1;
                    if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0;
                    break;
            }
            throw new TsqlError(245, "Conversion failed when converting the varchar value '" + Text(v) + "' to data type int.");
        }

        public static double ToDouble(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double f: return f;
                case string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d): return d;
            }
            throw new TsqlError(8114, "Error converting data type varchar to float.");
        }

        static (int, int) Args(string type, int p, int s)
        {
            var m = Regex.Match(type, @"\((\d+)(?:,(\d+))?\)");
            if (m.Success) { p = int.Parse(m.Groups[1].Value); s = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0; }
            return (p, s);
        }

        // CONVERT(type, value[, style]) and CAST(value AS type).
        public static object ConvertTo(string type, object v, int style)
        {
            if (v == null) return null;
            string b = SchemaInfo.BaseType(type);
            switch (b)
            {
                case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR": case "TEXT": case "NTEXT": case "SYSNAME":
                    {
                        string s = v is string str && IsCanonical(str) ? Format(ToDate(str), style) : Text(v);
                        bool max = type.Contains("MAX");
                        int n = max ? int.MaxValue : Args(type, 30, 0).Item1;
                        if (s.Length > n) s = s.Substring(0, n);
                        if ((b == "CHAR" || b == "NCHAR") && !max) s = s.PadRight(n);
                        return s;
                    }
                case "DATETIME": case "SMALLDATETIME": case "DATETIME2": return Canonical(ToDate(v, style));
                case "DATE": return Canonical(ToDate(v, style).Date);
                case "NUMERIC": case "DECIMAL": case "MONEY": case "SMALLMONEY":
                    {
                        int scale = b.EndsWith("MONEY") ? 4 : Args(type, 18, 0).Item2;
                        decimal d = Math.Round(ToDecimal(v), scale, MidpointRounding.AwayFromZero);
                        return scale == 0 ? (object)(long)d : (double)d;
                    }
                case "INT": case "BIGINT": case "SMALLINT": case "TINYINT":
                    if (v is string si && si.Trim().Contains('.')) throw new TsqlError(245, "Conversion failed when converting the varchar value '" + si + "' to data type int.");
                    return ToLong(v);
                case "BIT": return ToLong(v) != 0 ? 1L : 0L;
                case "FLOAT": case "REAL": return ToDouble(v);
                case "VARBINARY": case "BINARY": case "IMAGE": return v is byte[] ? v : System.Text.Encoding.Latin1.GetBytes(Text(v));
            }
            // A type name not handled above returns the value unchanged, where SQL Server reports
            // an undefined type as an error.
            return v;
        }

        static string Part(string p)
        {
            switch (p.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
            }
            throw new TsqlError(155, "'" + p + "' is not a recognized datepart option.");
        }

        public static DateTime DateAdd(string part, long n, DateTime d)
        {
            switch (Part(part))
            {
                case "year": return d.AddYears((int)n);
                case "quarter": return d.AddMonths((int)n * 3);
                case "month": return d.AddMonths((int)n);
                case "week": return d.AddDays(n * 7);
                case "hour": return d.AddHours(n);
                case "minute": return d.AddMinutes(n);
                case "second": return d.AddSeconds(n);
                case "millisecond": return d.AddMilliseconds(n);
                default: return d.AddDays(n);
            }
        }

        // DATEDIFF counts the boundaries crossed between a and b.
        public static long DateDiff(string part, DateTime a, DateTime b)
        {
            long days = (long)(b.Date - a.Date).TotalDays;
            switch (Part(part))
            {
                case "year": return b.Year - a.Year;
                case "quarter": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
                case "month": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
                case "week": return (days + (int)a.DayOfWeek - (int)b.DayOfWeek) / 7;
                case "hour": return days * 24 + b.Hour - a.Hour;
                case "minute": return (days * 24 + b.Hour - a.Hour) * 60 + b.Minute - a.Minute;
                case "second": return ((days * 24 + b.Hour - a.Hour) * 60 + b.Minute - a.Minute) * 60 + b.Second - a.Second;
                case "millisecond": return (long)(b - a).TotalMilliseconds;
                default: return days;
            }
        }

        public static long DatePart(string part, DateTime d)
        {
            switch (Part(part))
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                // Weeks and weekdays count from Sunday, as under SQL Server's us_english default,
                // and no SET DATEFIRST setting is read here.
                case "week": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                case "millisecond": return d.Millisecond;
                default: return d.Day;
            }
        }

        public static string DateName(string part, DateTime d)
        {
            switch (Part(part))
            {
                case "weekday": return d.DayOfWeek.ToString();
                case "month": return Inv.DateTimeFormat.MonthNames[d.Month - 1];
                default: return DatePart(part, d).ToString(Inv);
            }
        }

        // SYSDATETIMEOFFSET() as text with its offset; SWITCHOFFSET moves it to another offset.
        static string Dto(DateTimeOffset d) => d.ToString("yyyy-MM-ddTHH:mm:ss", Inv) + " " + (d.Offset < TimeSpan.Zero ? "-" : "+") + d.Offset.ToString("hh\\:mm", Inv);

        static string SwitchOffset(object v, string offset)
        {
            var m = Regex.Match(offset.Trim(), @"^([+-])(\d{1,2}):(\d{2})$");
            if (!m.Success) throw new TsqlError(9812, "The timezone provided to builtin function switchoffset is invalid.");
            var off = new TimeSpan(int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), 0);
            if (m.Groups[1].Value == "-") off = -off;
            string s = Text(v);
            var parts = Regex.Match(s, @"^(.+?)\s*([+-]\d{2}:\d{2})$");
            DateTimeOffset src;
            if (parts.Success) src = new DateTimeOffset(ToDate(parts.Groups[1].Value), TimeSpan.Parse(parts.Groups[2].Value.TrimStart('+'), Inv));
            else src = new DateTimeOffset(ToDate(s), TimeSpan.Zero);
            return Dto(src.ToOffset(off));
        }

        // PATINDEX(pattern, s): where the LIKE pattern (%, _, [..]) first matches s, from 1; 0 when it does not.
        // The pattern covers all of s, so a pattern without a leading % matches only at the start.
        static long PatIndex(string pattern, string s)
        {
            string rest = pattern.TrimStart('%');
            var rx = new System.Text.StringBuilder();
            for (int i = 0; i < rest.Length; i++)
            {
                char c = rest[i];
                int close = c == '[' ? rest.IndexOf(']', i + 1) : -1;
                if (c == '%') rx.Append(".*");
                else if (c == '_') rx.Append('.');
                else if (close > i + 1) { rx.Append('[').Append(rest, i + 1, close - i - 1).Append(']'); i = close; }
                else rx.Append(Regex.Escape(c.ToString()));
            }
            var m = Regex.Match(s, (rest.Length < pattern.Length ? "^.*?(" : "^(") + rx + ")$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Index + 1 : 0;
        }

        public static void Register(SqliteConnection c)
        {
            c.CreateFunction("GETDATE", () => Canonical(DateTime.Now), false);
            c.CreateFunction("GETUTCDATE", () => Canonical(DateTime.UtcNow), false);
            c.CreateFunction("SYSDATETIMEOFFSET", () => Dto(DateTimeOffset.Now), false);
            c.CreateFunction("SWITCHOFFSET", (object v, string off) => v == null ? null : SwitchOffset(v, off));
            c.CreateFunction("TSQL_SCALE", (object v, long scale) => v == null ? null : Math.Round(ToDecimal(v), (int)scale, MidpointRounding.AwayFromZero).ToString("F" + scale, Inv));
            c.CreateFunction("TSQL_DT", (object v) => v == null ? null : Canonical(ToDate(v)));
            c.CreateFunction("CONVERT", (string type, object v) => ConvertTo(type, v, 0));
            c.CreateFunction("CONVERT", (string type, object v, long style) => ConvertTo(type, v, (int)style));
            c.CreateFunction("DATEADD", (string part, object n, object d) => n == null || d == null ? null : Canonical(DateAdd(part, ToLong(n is double f ? (long)f : n), ToDate(d))));
            c.CreateFunction("DATEDIFF", (string part, object a, object b) => a == null || b == null ? (long?)null : DateDiff(part, ToDate(a), ToDate(b)));
            c.CreateFunction("DATEPART", (string part, object d) => d == null ? (long?)null : DatePart(part, ToDate(d)));
            c.CreateFunction("DATENAME", (string part, object d) => d == null ? null : DateName(part, ToDate(d)));
            c.CreateFunction("YEAR", (object d) => d == null ? (long?)null : ToDate(d).Year);
            c.CreateFunction("MONTH", (object d) => d == null ? (long?)null : ToDate(d).Month);
            c.CreateFunction("DAY", (object d) => d == null ? (long?)null : ToDate(d).Day);
            // A negative length gives an empty string here, where SQL Server's LEFT and RIGHT
            // raise an invalid-length error.
            c.CreateFunction("TSQL_LEFT", (object s, long n) => s == null ? null : Text(s).Substring(0, (int)Math.Min(Math.Max(n, 0), Text(s).Length)));
            c.CreateFunction("TSQL_RIGHT", (object s, long n) => s == null ? null : Text(s).Substring(Text(s).Length - (int)Math.Min(Math.Max(n, 0), Text(s).Length)));
            c.CreateFunction("LEN", (object s) => s == null ? (long?)null : Text(s).TrimEnd(' ').Length);
            // An empty search string gives 1 here, or the start position in the three-argument
            // form, where SQL Server's CHARINDEX gives 0.
            c.CreateFunction("CHARINDEX", (string find, object s) => s == null || find == null ? (long?)null : Text(s).IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1);
            c.CreateFunction("CHARINDEX", (string find, object s, long start) => s == null || find == null ? (long?)null :
                Text(s).IndexOf(find, (int)Math.Min(Math.Max(start - 1, 0), Text(s).Length), StringComparison.OrdinalIgnoreCase) + 1);
            // A negative count gives an empty string, where SQL Server's SPACE returns NULL.
            c.CreateFunction("SPACE", (long n) => new string(' ', (int)Math.Max(n, 0)));
            c.CreateFunction("PATINDEX", (string pattern, object s) => s == null || pattern == null ? (long?)null : PatIndex(pattern, Text(s)));
        }
    }

    // An error with a SQL Server error number, raised to the client as a SqlException.
    sealed class TsqlError : Exception
    {
        public readonly int Number;
        public TsqlError(int number, string message) : base(message) { Number = number; }
    }
}
