/*
 * Checks company-local time in two steps. fnGetGMTTime finds the company's UTC offset text through
 * MST_COMPANY.LOC_SEQ_NO and MST_UTC, or from an MST_DST row that covers now. fnGetGMT turns an
 * output format and that offset into a SQL expression, which Eval runs with SELECT so that the
 * clock read is the server's. Each result is compared with the host clock within two minutes.
 */
using System;
using System.Globalization;
using CommonFunction;
using Xunit;
using G = CommonFunction.GreenwichMeanTime.wGMT;

namespace Tests
{
    // Company-local time (GreenwichMeanTime.fnGetGMTTime / fnGetGMT).
    [Collection("sql")]
    public class CommonFunctionGmtTests
    {
        private readonly SqlServerFixture f;
        public CommonFunctionGmtTests(SqlServerFixture f) { this.f = f; }

        private string NewDb(string utc)
        {
            string db = f.NewDatabase("cfgmt");
            // Location 7 links the company to its offset row in MST_UTC.
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, LOC_SEQ_NO) VALUES ('H1', 7)");
            f.Exec(db, "INSERT INTO MST_UTC (LOC_SEQ_NO, UTC_TM) VALUES (7, '" + utc + "')");
            return db;
        }

        /// <summary>
        /// Fails if fnGetGMT reports an error; the returned expression is spliced into a SELECT and
        /// read back as text.
        /// </summary>
        private string Eval(string db, G fmt, string offset)
        {
            string err = "";
            string expr = new GreenwichMeanTime().fnGetGMT(fmt, offset, ref err);
            Assert.Equal("", err);
            return Convert.ToString(f.Scalar(db, "SELECT " + expr + " AS CURDT"));
        }

        [Fact]
        public void CompanyOffset_GivesCompanyLocalNow()
        {
            string db = NewDb("+05:30");
            var gmt = new GreenwichMeanTime();
            string offset = gmt.fnGetGMTTime("H1", f.ConnectionString(db), "1");
            Assert.Equal("+05:30", offset);
            DateTime local = DateTime.ParseExact(Eval(db, G.wMMDDYYYYHHMMSS, offset), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            // +05:30 is 330 minutes ahead of UTC.
            Assert.InRange((local - DateTime.UtcNow.AddMinutes(330)).TotalMinutes, -2, 2);
        }

        [Fact]
        public void Offset_DstRowWins_UnknownCompanyOrOtherDbTypeGivesEmpty()
        {
            string db = NewDb("+05:30");
            // A DST row whose dates cover now replaces the MST_UTC offset: +06:30 instead of
            // +05:30.
            f.Exec(db, "INSERT INTO MST_DST (UTC_TM, FROM_DT, TO_DATE) VALUES ('+06:30', '01/01/2000 00:00:00', '12/31/2099 23:59:59')");
            var gmt = new GreenwichMeanTime();
            Assert.Equal("+06:30", gmt.fnGetGMTTime("H1", f.ConnectionString(db), "1"));
            // An unknown company, or database type "2" on the next line, gives an empty offset.
            Assert.Equal("", gmt.fnGetGMTTime("ZZ", f.ConnectionString(NewDb("+05:30")), "1"));
            Assert.Equal("", gmt.fnGetGMTTime("H1", f.ConnectionString(db), "2"));
        }

        [Fact]
        public void NoOffset_UsesServerClock()
        {
            string db = NewDb("+05:30");
            DateTime local = DateTime.ParseExact(Eval(db, G.wDDMMYYYYHHMMSS, ""), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            // With no offset the expression reads the server clock unchanged, which is compared
            // with the host's local time.
            Assert.InRange((local - DateTime.Now).TotalMinutes, -2, 2);
        }

        // The formats the callers parse: full date-times go into DATETIME columns or
        // Convert.ToDateTime, "yyyy/mm/dd hh:mi:ss" is split into an ISO timestamp, and the
        // time formats lose their seconds with Remove(Length - 3).
        [Theory]
        [InlineData(G.NORMAL, "MM/dd/yyyy HH:mm:ss")]
        [InlineData(G.GmtDdMmYYyyWithT, "dd/MM/yyyy HH:mm:ss")]
        [InlineData(G.dtTime, "yyyy/MM/dd HH:mm:ss")]
        [InlineData(G.yyyymmdd, "yyyy/MM/dd")]
        [InlineData(G.wtm, "MM/dd/yyyy")]
        [InlineData(G.cHH_MM, "HH:mm:ss")]
        public void CallerFormats_ParseAsTheCallersExpect(G fmt, string pattern)
        {
            string db = NewDb("+05:30");
            string s = Eval(db, fmt, "+05:30");
            DateTime v = DateTime.ParseExact(s, pattern, CultureInfo.InvariantCulture);
            DateTime now = DateTime.UtcNow.AddMinutes(330);
            // Time-only results compare time of day, and the absolute difference modulo 1438 lets
            // a midnight wrap pass: 23:59:30 against 00:00:10 differs by about 1439.3 minutes,
            // leaving 1.3. Date-only results must fall within a day.
            if (pattern.StartsWith("HH")) Assert.InRange(Math.Abs((v.TimeOfDay - now.TimeOfDay).TotalMinutes) % 1438, 0, 2);
            else if (pattern.Contains("HH")) Assert.InRange((v - now).TotalMinutes, -2, 2);
            else Assert.InRange((v - now.Date).TotalDays, -1, 1);
        }
    }
}
