/*
 * Exercises the date layouts, the INSERT and UPDATE builders, the AES round trip, the currency
 * grouping and the XML post against a loopback listener, using xUnit. Hashtable enumeration order
 * is not fixed, so the SQL tests parse the statements and compare by column instead of by
 * position. The HTTP test reads the static cHttpPost.wHttpRespCode, so each status assertion must
 * come right after the post it checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using EncryptDecypt;
using wsInit;
using Xunit;

namespace Tests
{
    public class WsInitTests
    {
        // The date texts the SQL and the XML are built from: the channel's date to the DD/MM/YYYY
        // the booking classes keep, and that to the layouts written into the statements.
        [Theory]
        [InlineData("2024-05-13", csDate.wDateFormat.dMY, "13/05/2024")]
        [InlineData("2024-05-13T14:30:00+05:30", csDate.wDateFormat.PickDateOnly, "13/05/2024")]
        [InlineData("13/05/2024", csDate.wDateFormat.yyyy_MM_dd, "2024-05-13")]
        [InlineData("13/05/2024 14:30:00", csDate.wDateFormat.YMD_HMS, "2024-05-13 14:30:00")]
        [InlineData("13/05/2024", csDate.wDateFormat.MMDDYYYY, "05/13/2024")]
        [InlineData("13/05/2024", csDate.wDateFormat.yyyyMMdd, "20240513")]
        [InlineData("13/05/2024", csDate.wDateFormat.dtmDD_MMM_YYYY, "13-May-2024")]
        [InlineData("5/13/2024 10:00:00", csDate.wDateFormat.NonUSFormat, "05/13/2024")]
        [InlineData("13/05/2024 14:30:00", csDate.wDateFormat.wMMYY, "0524")]
        [InlineData("13/05/2024 14:30:00", csDate.wDateFormat.wYYMM, "2405")]
        [InlineData("13/05/2024 14:30:00", csDate.wDateFormat.wYYMMDD, "240513")]
        [InlineData("not a date", csDate.wDateFormat.yyyy_MM_dd, "")]
        public void FormatDate_StringToLayout(string input, csDate.wDateFormat fmt, string expected)
        {
            // Each row is checked as written. For example, "13/05/2024" in yyyyMMdd gives
            // "20240513", and the last row shows that unparseable text comes back as "" without an
            // exception.
            Assert.Equal(expected, csDate.wFormatDate(input, fmt));
        }

        [Fact]
        public void FormatDate_DateTimeAndTimePart()
        {
            // Single-digit month, day, hour, minute and second make the zero padding visible: 3
            // becomes "03" and 9 becomes "09".
            DateTime dt = new DateTime(2024, 5, 3, 9, 5, 7);
            Assert.Equal("2024/05/03", csDate.wFormatDate(dt, csDate.wDateFormat.yyyymmdd));
            // Passing true adds the time "09:05:07" after the date layout, while false on the next
            // line keeps the date only.
            Assert.Equal("2024-05-03 09:05:07", dt.wFormatDate(csDate.wDateFormat.yyyy_MM_dd, true));
            Assert.Equal("05/03/2024", csDate.wFormatDate(dt, csDate.wDateFormat.MMDDYYYY, false));
            Assert.Equal("20240503 09:05:07", "03/05/2024 09:05:07".wFormatDate(csDate.wDateFormat.yyyyMMdd, true));
            // With no time in the input, Trim lets the assertion hold whether or not padding
            // follows the date.
            Assert.Equal("20240503", "03/05/2024".wFormatDate(csDate.wDateFormat.yyyyMMdd, true).Trim());
            var culture = Thread.CurrentThread.CurrentCulture;
            // The culture is fixed to en-US for wYYYYMMDD, and the finally block restores the
            // thread's culture even when the assertion fails.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try { Assert.Equal("20240503", dt.wFormatDate(csDate.wDateFormat.wYYYYMMDD)); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void InsertQry_QuotesValues_HashKeyIsRaw()
        {
            Hashtable ht = new Hashtable();
            ht.Add("GUEST_NM", "O'Brien");
            ht.Add("#AMT", "10.50");
            ht.Add("#C_DT", "GETDATE()");
            ht.Add("REMARK", null);
            // A '#' column holding "" gets NULL, not an empty raw value, because wValue tests the
            // trimmed length.
            ht.Add("#DISC", "");
            string sql = cDbUntility.wInsertQry("FO_GUEST", ht);

            Assert.StartsWith("INSERT INTO FO_GUEST(", sql);
            // c points just past the first '(' and v at ") VALUES (". That marker is 10 characters
            // long, so the values start at v + 10, and the length minus v minus 11 also drops the
            // closing ')'.
            int c = sql.IndexOf('(') + 1, v = sql.IndexOf(") VALUES (");
            string[] cols = sql.Substring(c, v - c).Split(',');
            string[] vals = sql.Substring(v + 10, sql.Length - v - 11).Split(',');
            // Columns and values pair up by position, and splitting on ',' only works because no
            // test value contains a comma.
            Dictionary<string, string> row = cols.Zip(vals, (c, x) => new { c, x }).ToDictionary(p => p.c, p => p.x);
            // Five keys show that every '#' prefix was stripped and that each column appears once.
            Assert.Equal(5, row.Count);
            // The single quote in O'Brien is doubled inside the quotes.
            Assert.Equal("'O''Brien'", row["GUEST_NM"]);
            Assert.Equal("10.50", row["AMT"]);
            Assert.Equal("GETDATE()", row["C_DT"]);
            Assert.Equal("NULL", row["REMARK"]);
            Assert.Equal("NULL", row["DISC"]);
        }

        [Fact]
        public void UpdateQry_SetsColumns_AndWhere()
        {
            Hashtable ht = new Hashtable();
            ht.Add("STATUS", "C");
            // An int under a '#' key goes through ToString, so it is written as the bare 2.
            ht.Add("#ROOMS", 2);
            string sql = cDbUntility.wUpdateQry("FO_RESERVE", ht, "RES_NO=7");

            Assert.StartsWith("UPDATE FO_RESERVE SET ", sql);
            Assert.EndsWith(" WHERE RES_NO=7", sql);
            // 22 is the length of "UPDATE FO_RESERVE SET ". The SET pairs are sorted because the
            // Hashtable order varies.
            string[] sets = sql.Substring(22, sql.IndexOf(" WHERE ") - 22).Split(',');
            Assert.Equal(new[] { "ROOMS=2", "STATUS='C'" }, sets.OrderBy(s => s).ToArray());
            // An empty condition leaves out the WHERE clause entirely.
            Assert.DoesNotContain("WHERE", cDbUntility.wUpdateQry("FO_RESERVE", ht, ""));
        }

        [Fact]
        public void EncryptDecrypt_RoundTrip_KeyedByKey()
        {
            ClsEncryptDecrypt obj = new ClsEncryptDecrypt();
            string enc = obj.fnEncrypt("4111111111111111", "ENGLISH");
            Assert.NotEqual("4111111111111111", enc);
            Assert.Equal("4111111111111111", obj.fnDecrypt(enc, "ENGLISH"));
            // The key and IV both come from the phrase, so another phrase yields different cipher
            // text.
            Assert.NotEqual(enc, obj.fnEncrypt("4111111111111111", "FRENCH"));
            string other = null;
            // A wrong key usually fails the padding check and throws. Either way, other stays null
            // or garbage and never equals the plain text.
            try { other = obj.fnDecrypt(enc, "FRENCH"); } catch (System.Security.Cryptography.CryptographicException) { }
            Assert.NotEqual("4111111111111111", other);
        }

        [Theory]
        [InlineData(clsGeneral.wCurFormat.wCurComFormat, 1234567.5, "12,34,567.50")]
        [InlineData(clsGeneral.wCurFormat.wCurEngFormat, 1234567.5, "1,234,567.50")]
        [InlineData(clsGeneral.wCurFormat.wCurFormat_0_00, 1234567.456, "1234567.46")]
        public void FormatCurrency_Grouping(clsGeneral.wCurFormat fmt, double amount, string expected)
        {
            // Empty separator, symbol and suffix isolate the grouping. For example, group sizes
            // {3,2} turn 1234567.5 into 12 | 34 | 567, and F2 rounds .456 up to .46.
            Assert.Equal(expected, clsGeneral.FormatCurrency("", "", fmt, 2, "", amount));
        }

        [Fact]
        public void HttpPost_ReturnsBodyOn200_RecordsCode()
        {
            // Binding to port 0 lets the OS pick a free port, which is read back and released so
            // the HttpListener can take it.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string received = null;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Thread server = new Thread(() =>
                {
                    // The server answers exactly two requests, /ok and then /fail, so the third
                    // post further down finds no listener.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        received = new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd();
                        // The status is chosen from the path, but the same body is written either
                        // way, so the return values show that cHttpPost ignores the body unless
                        // the status is 200.
                        ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/ok" ? 200 : 500;
                        byte[] b = Encoding.UTF8.GetBytes("<RS>done</RS>");
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                });
                server.Start();

                Assert.Equal("<RS>done</RS>", cHttpPost.wHttpPost("http://127.0.0.1:" + port + "/ok", "<RQ/>"));
                Assert.Equal("200", cHttpPost.wHttpRespCode);
                Assert.Equal("<RQ/>", received);
                // A 500 response still records its code, even though the body is discarded and ""
                // is returned.
                Assert.Equal("", cHttpPost.wHttpPost("http://127.0.0.1:" + port + "/fail", "<RQ/>"));
                Assert.Equal("500", cHttpPost.wHttpRespCode);
                server.Join(5000);
            }
            // The listener has been disposed, so no response arrives and the status falls back to
            // "999".
            Assert.Equal("", cHttpPost.wHttpPost("http://127.0.0.1:" + port + "/ok", "<RQ/>"));
            Assert.Equal("999", cHttpPost.wHttpRespCode);
        }
    }
}
