/*
 * Checks the formatting and cipher helpers with fixed inputs and expected outputs. Only
 * FloatFormat uses a database, reading decimal places from MST_CURRENCY; the other helpers get an
 * empty connection string or none. Each InlineData row is one case, and together the rows set the
 * rules each method must keep.
 */
using CommonFunction;
using Xunit;

namespace Tests
{
    // Encrypt/decrypt and format amounts (Encrypt_Decrypt, CurrencyFormat, clsFormat, Common).
    [Collection("sql")]
    public class CommonFunctionFormatTests
    {
        private readonly SqlServerFixture f;
        public CommonFunctionFormatTests(SqlServerFixture f) { this.f = f; }

        [Fact]
        public void FloatFormat_TakesForeignDecimalsFromMstCurrency()
        {
            string db = f.NewDatabase("cffmt");
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, VAL_DECIM_LIMIT) VALUES ('JPY', 0)");
            var fmt = new clsFormat(f.ConnectionString(db));
            // JPY has VAL_DECIM_LIMIT 0, which overrides the caller's 2: 1234.5678 becomes 1235.
            Assert.Equal("1235", fmt.FloatFormat(1234.5678, "JPY", "INR", 2));
            // The base currency (or an empty one) keeps the caller's decimals without a lookup.
            Assert.Equal("1234.50", fmt.FloatFormat(1234.5, "", "INR", 2));
            // An unknown currency keeps the caller's decimals too.
            Assert.Equal("1234.50", fmt.FloatFormat(1234.5, "XXX", "INR", 2));
        }

        [Fact]
        public void EncryptDecrypt_RoundTrips()
        {
            var ed = new Encrypt_Decrypt();
            // The cipher is lowercase hex, differs from the input, and decrypts with the same key
            // back to the input.
            string cipher = ed.Encrypt("k3y", "4111111111111111");
            Assert.Matches("^[0-9a-f]+$", cipher);
            Assert.NotEqual("4111111111111111", cipher);
            Assert.Equal("4111111111111111", ed.Decrypt("k3y", cipher));
            // Empty plain text gives null rather than an empty cipher.
            Assert.Null(ed.Encrypt("k3y", ""));
            Assert.Equal("Secret9", ed.fnGetDecrypt_StrValue(ed.fnGetEncrypt_StrValue("Secret9")));
        }

        /// <summary>
        /// Arguments are format, value, decimals, suffix, separator and symbol. M groups in
        /// thousands; L groups the last three digits, then pairs (12,34,567.50). The last row puts
        /// the symbol first, appends the suffix and uses the separator in place of the decimal
        /// point.
        /// </summary>
        [Theory]
        [InlineData("M", "1234567.891", 2, "", "", "", "1,234,567.89")]
        [InlineData("L", "1234567.5", 2, "", "", "", "12,34,567.50")]
        [InlineData("M", "-1234.5", 2, "", "", "", "-1,234.50")]
        [InlineData("M", "1234.6", 0, "", "", "", "1,235")]
        [InlineData("M", "0", 2, "", "", "", "0.00")]
        [InlineData("", "0", 2, "", "", "", "0.00")]
        [InlineData("", "1234.5", 2, " /-", ",", "Rs", "Rs1,234,50 /-")]
        public void FormatCurrency_Rules(string fmt, string val, int dec, string suf, string sep, string sym, string expected)
        {
            Assert.Equal(expected, new CurrencyFormat().FormatCurrency(fmt, decimal.Parse(val, System.Globalization.CultureInfo.InvariantCulture), dec, suf, sep, sym));
        }

        /// <summary>
        /// Short decimals are padded with zeros and long ones rounded (2.999 gives 3.00); clsFormat
        /// and Common must agree.
        /// </summary>
        [Theory]
        [InlineData("12.5", 2, "12.50")]
        [InlineData("3.14159", 2, "3.14")]
        [InlineData("2.999", 2, "3.00")]
        [InlineData("7", 2, "7.00")]
        [InlineData("7", 0, "7")]
        public void DecLen_PadsOrRounds(string val, int len, string expected)
        {
            Assert.Equal(expected, new clsFormat("").fnGetDecLen(val, len));
            Assert.Equal(expected, new Common().fnGetDecLen(val, len));
        }

        /// <summary>
        /// WHOLEAMT is the rounded amount as text and DECAMT is rounded minus original; for
        /// example, 12.3 with 26 gives 15 and 2.7. In these rows, 1 rounds to the nearest whole, 2
        /// and 60 round up, 10 and 20 step up to 0.5 and 0.05, 30 and 40 round to 10 and 100,
        /// negatives mirror positives, and 99 leaves the amount as it is.
        /// </summary>
        [Theory]
        [InlineData(12.3, 1, "12", -0.3)]
        [InlineData(12.6, 1, "13", 0.4)]
        [InlineData(12.3, 2, "13", 0.7)]
        [InlineData(12.3, 10, "12.5", 0.2)]
        [InlineData(12.8, 10, "13", 0.2)]
        [InlineData(1.23, 20, "1.25", 0.02)]
        [InlineData(12.3, 25, "10", -2.3)]
        [InlineData(12.3, 26, "15", 2.7)]
        [InlineData(123, 30, "120", -3)]
        [InlineData(1260, 40, "1300", 40)]
        [InlineData(12.3, 60, "13", 0.7)]
        [InlineData(-12.3, 1, "-12", 0.3)]
        [InlineData(-12.3, 25, "-10", 2.3)]
        [InlineData(-12.3, 26, "-15", -2.7)]
        [InlineData(-12.3, 60, "-13", -0.7)]
        [InlineData(12.3, 99, "12.3", 0)]
        public void RoundOff_ByBillRoundInd(double amt, int ind, string whole, double adj)
        {
            var c = new Common();
            c.fnGetRoundOffAmt(amt, ind);
            Assert.Equal(whole, c.WHOLEAMT);
            // Six-place precision absorbs floating-point error in the subtraction.
            Assert.Equal(adj, c.DECAMT, 6);
        }

        [Fact]
        public void GuestName_OrderAndLimits()
        {
            var c = new Common();
            string err = "";
            // Format 1 gives last, comma, first; format 2 gives first then last; a missing first
            // name leaves only the last name; results are cut to 40 characters.
            Assert.Equal("Smith, John", c.fnGetGuestName("Smith", "John", 1, ref err));
            Assert.Equal("John Smith", c.fnGetGuestName("Smith", "John", 2, ref err));
            Assert.Equal("Smith", c.fnGetGuestName("Smith", "", 7, ref err));
            Assert.Equal(40, c.fnGetGuestName(new string('x', 45), "y", 1, ref err).Length);
            Assert.Equal("", err);
            // A blank last name returns an empty string and sets the error, which stays empty on
            // the valid calls above.
            Assert.Equal("", c.fnGetGuestName(" ", "John", 1, ref err));
            Assert.Equal("Last Name is mandatory", err);
        }
    }
}
