/*
 * Exercises ClsDataBaseLog and ClsTokenChk against SQL Server databases that SqlServerFixture
 * creates for each test. Each test seeds tables with raw SQL, calls the library, then reads rows
 * or returned Hashtables back. The log tests cover the ERR_LOG row and storing files as bytes
 * under a record id. The token tests build a central database whose AAMST0M0114 row routes to a
 * tenant database. The password tests seed MST_COMPANY policy columns plus history and weak-word
 * tables before each check. Every test creates its own database, so only the fixture is shared
 * between tests.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using CommonFunction;
using EncryptDecypt;
using Xunit;

namespace Tests
{
    // Error row, file up and down (ClsDataBaseLog); web-service token and password policy (ClsTokenChk).
    [Collection("sql")]
    public class CommonFunctionLogTokenTests
    {
        private const string Key = "ENCRYPTION_KEY_PLACEHOLDER"; // the key ClsTokenChk encrypts user ids and tokens with
        /// <summary>
        /// Injected by xUnit through the "sql" collection; tests in one collection run one after
        /// another, not in parallel.
        /// </summary>
        private readonly SqlServerFixture f;
        public CommonFunctionLogTokenTests(SqlServerFixture f) { this.f = f; }

        [Fact]
        public void Log_WritesErrorRow()
        {
            string db = f.NewDatabase("cflog");
            // Arguments are message, company, user, connection string, module and program; the
            // assert below shows them landing in ERR_DESC, COMPANY_ID, TRN_BY, MOD_ID and PROG_ID.
            new ClsDataBaseLog().fnCreateLogtoDB("Disk full", "H1", "U1", f.ConnectionString(db), "FO", "prcSave");
            // Single() fails the test if the call wrote no row or more than one.
            var r = f.Query(db, "SELECT COMPANY_ID, TRN_BY, ERR_DESC, MOD_ID, PROG_ID, TRN_DT FROM ERR_LOG").Rows.Cast<System.Data.DataRow>().Single();
            // Columns 0 to 4 are joined in select-list order, and each is trimmed so that column
            // padding does not break the comparison.
            Assert.Equal("H1|U1|Disk full|FO|prcSave", string.Join("|", new[] { 0, 1, 2, 3, 4 }.Select(i => r[i].ToString().Trim())));
            // TRN_DT must be near the local clock; the two-minute window absorbs run time and
            // small clock differences.
            Assert.InRange((Convert.ToDateTime(r["TRN_DT"]) - DateTime.Now).TotalMinutes, -2, 2);
        }

        [Fact]
        public void Log_CutsLongTextDropsQuotesAndTakesTheShortForm()
        {
            string db = f.NewDatabase("cflog");
            var log = new ClsDataBaseLog();
            // 1500 and 250 characters exceed what is kept; the asserts expect them cut to 999 and
            // 199.
            log.fnCreateLogtoDB(new string('e', 1500), "H1", "U1", f.ConnectionString(db), "FO", new string('p', 250));
            // This is the five-argument form, with no program id; PROG_ID is expected to be NULL
            // and every single quote removed.
            log.fnCreateLogtoDB("can't open 'x'", "H1", "U1", f.ConnectionString(db), "STH");
            // ORDER BY MOD_ID sorts "FO" before "STH", so row 0 is the long call and row 1 the
            // quoted one.
            var t = f.Query(db, "SELECT ERR_DESC, PROG_ID, MOD_ID FROM ERR_LOG ORDER BY MOD_ID");
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal(999, t.Rows[0]["ERR_DESC"].ToString().Length);
            Assert.Equal(199, t.Rows[0]["PROG_ID"].ToString().Length);
            Assert.Equal("cant open x", t.Rows[1]["ERR_DESC"].ToString());
            Assert.Equal(DBNull.Value, t.Rows[1]["PROG_ID"]);
        }

        [Fact]
        public void Files_GoUpAndComeBack()
        {
            string db = f.NewDatabase("cflog");
            string cs = f.ConnectionString(db);
            var log = new ClsDataBaseLog();
            // The byte 250 checks that values above 127 survive the round trip unchanged.
            byte[] bytes = { 1, 2, 3, 250 };
            // "1" is the success reply for in-memory bytes stored under record id R9 with file
            // name card.bin.
            Assert.Equal("1", log.fnByteFileToDB("H1", "U1", cs, "card.bin", bytes, "CC", "R9"));
            // A GUID in the temp file name keeps concurrent runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "cfdoc-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "hello");
            Assert.Equal("1", log.fnUploadFileToDB("H1", "U1", cs, path, "DOC", "R10"));
            File.Delete(path);

            string ct, fn;
            // The download looks up by record id and returns the bytes plus the stored file name;
            // the content type is not checked here.
            Assert.Equal(bytes, log.fnDownFileFromDB("H1", "U1", cs, "R9", out ct, out fn));
            Assert.Equal("card.bin", fn);
            Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(log.fnDownFileFromDB("H1", "U1", cs, "R10", out ct, out fn)));
            // An unknown record id gives an empty array and an empty file name rather than null.
            Assert.Empty(log.fnDownFileFromDB("H1", "U1", cs, "R11", out ct, out fn));
            Assert.Equal("", fn);
            Assert.Equal("0", log.fnUploadFileToDB("H1", "U1", cs, path, "DOC", "R12"));
            // A null file name is refused with "0" even though the bytes are valid.
            Assert.Equal("0", log.fnByteFileToDB("H1", "U1", cs, null, bytes, "CC", "R13"));
        }

        // Central database (AAMST0M0114, key in MST_COMPANY 'WS') pointing at a tenant database with MST_USER.
        private Hashtable CheckToken(string tokenUid, bool multiLogin, out string central, out string tenant)
        {
            // The central database holds the company key and the routing row, and the tenant
            // database holds the user; calling twice in one test creates two fresh pairs.
            central = f.NewDatabase("cftok");
            tenant = f.NewDatabase("cften");
            var ed = new Encrypt_Decrypt();
            // S4_ID must equal the key passed to fnEncrypt on the next line, otherwise the tenant
            // password stored in US_PS would not yield a working connection.
            f.Exec(central, "INSERT INTO MST_COMPANY (COMPANY_ID, S4_ID) VALUES ('WS', 'S4KEY')");
            // MULT_USR_LOGIN becomes 1 or 0 from multiLogin, while SR_N and DB_N name the server
            // and the tenant database.
            f.Exec(central, "INSERT INTO AAMST0M0114 (P_ID, MULT_USR_LOGIN, SR_N, DB_N, US_ID, US_PS) VALUES ('HOTEL7', " + (multiLogin ? 1 : 0) + ", '" + f.Server + "', '" + tenant + "', 'sa', '" + new ClsEncryptDecrypt().fnEncrypt("sa", "S4KEY") + "')");
            // The plaintext is ten digits, then the id padded to 25 characters (for example
            // "HOTEL7" plus 19 spaces), then "X", so the id sits at characters 10 to 34.
            string token = ed.Encrypt(Key, "0123456789" + tokenUid.PadRight(25) + "X");
            // The stored token equals the presented one, so only the id embedded in the token
            // decides the outcome.
            f.Exec(tenant, "INSERT INTO MST_USER (COMPANY_ID, USER_ID, TOKEN_ID) VALUES ('H1', 'U1', '" + token + "')");
            // The request is two "k=" parts joined by "~": first the encrypted hotel id HOTEL7,
            // then the token.
            return new ClsTokenChk().fnCheckToken("k=" + ed.Encrypt(Key, "HOTEL7") + "~k=" + token, f.ConnectionString(central), "U1");
        }

        [Fact]
        public void Token_GivesTenantConnection()
        {
            string central, tenant;
            Hashtable r = CheckToken("HOTEL7", false, out central, out tenant);
            // CHKIND is the string "true", not a bool.
            Assert.Equal("true", r["CHKIND"]);
            // The connection string built from AAMST0M0114 reaches the tenant database.
            Assert.Equal("U1", Convert.ToString(new ChannelManagerLib.DAL.DBCon((string)r["CONNSTR"]).Getstringvalue("SELECT USER_ID FROM MST_USER")));
        }

        [Fact]
        public void Token_OfAnotherUserIsRefusedAndLoggedUnlessMultiLogin()
        {
            string central, tenant;
            // The token embeds HOTEL8 while P_ID is HOTEL7, so the ids differ.
            Hashtable r = CheckToken("HOTEL8", false, out central, out tenant);
            Assert.Equal("false", r["CHKIND"]);
            // The refusal is written to the tenant database's ERR_LOG as "#USERID:" followed by
            // the user.
            Assert.Equal("#USERID:U1", Convert.ToString(f.Scalar(tenant, "SELECT ERR_DESC FROM ERR_LOG")));
            // The same mismatched token is accepted once MULT_USR_LOGIN is 1.
            Assert.Equal("true", CheckToken("HOTEL8", true, out central, out tenant)["CHKIND"]);
        }

        [Fact]
        public void PasswordPolicy_Rules()
        {
            string db = f.NewDatabase("cfpwd");
            string cs = f.ConnectionString(db);
            // Policy for H1 is on, with minimum length 8, one each of upper, lower, digit and
            // symbol, history 2 and expiry 30 days.
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, PX_IND, PX_LN, PX_UC, PX_LC, PX_NU, PX_SY, PX_HIS, PX_EX) VALUES ('H1', 1, 8, 1, 1, 1, 1, 2, 30)");
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, PX_IND) VALUES ('H2', 0)");
            var t = new ClsTokenChk();
            // Reads only RetVal, a string code, from the returned Hashtable.
            Func<string, string> str = p => (string)t.FnPswdStringChk("H1", p, cs)["RetVal"];
            // Each password below breaks exactly one rule, so each code maps to one rule: -2 is
            // too short (4 characters), -3 has no upper case, -4 has no lower case and -5 has no
            // digit.
            Assert.Equal("-2", str("Ab1!"));
            Assert.Equal("-3", str("abcdefg1!"));
            Assert.Equal("-4", str("ABCDEFG1!"));
            Assert.Equal("-5", str("Abcdefgh!"));
            // "<" is its only symbol and gives -6, while a password with no symbol at all gives -7
            // on the next line.
            Assert.Equal("-6", str("Abcdefg1<"));
            Assert.Equal("-7", str("Abcdefg12"));
            Assert.Equal("1", str("Abcdefg1!"));
            // With PX_IND 0 the reply is "7" whatever the password.
            Assert.Equal("7", t.FnPswdStringChk("H2", "x", cs)["RetVal"]);

            // Three history rows; with PX_HIS 2 the expectations show that S_NO 2 is rejected but
            // S_NO 1 is accepted, so only the two latest by S_NO are compared.
            f.Exec(db, "INSERT INTO AAMST0M0191 (U_ID, S_NO, L_P) VALUES ('U1', 1, 'Old1!pass'), ('U1', 2, 'Mid1!pass'), ('U1', 3, 'New1!pass')");
            Assert.Equal("-1", t.FnPswdHistryChk("H1", "Mid1!pass", cs, "U1")["RetVal"]);
            Assert.Equal("1", t.FnPswdHistryChk("H1", "Old1!pass", cs, "U1")["RetVal"]);

            // SUBSTR_CHK 1 rejects "password" anywhere inside, as in "mypassword9"; SUBSTR_CHK 0
            // rejects "qwerty" only as the whole password, and "Qwerty9x" passes.
            f.Exec(db, "INSERT INTO AAMST0M0890 (WEAK_PSW, SUBSTR_CHK) VALUES ('password', 1), ('qwerty', 0)");
            Assert.Equal("-1", t.FnWeakPswdChk("H1", "mypassword9", cs)["RetVal"]);
            Assert.Equal("1", t.FnWeakPswdChk("H1", "Qwerty9x", cs)["RetVal"]);
            Assert.Equal("-1", t.FnWeakPswdChk("H1", "qwerty", cs)["RetVal"]);
        }

        [Fact]
        public void PasswordExpiry_Rules()
        {
            string db = f.NewDatabase("cfpwd");
            string cs = f.ConnectionString(db);
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, PX_IND, PX_EX) VALUES ('H1', 1, 30)");
            Func<int, Hashtable> exp = days =>
            {
                // Clearing first keeps exactly one user row per call.
                f.Exec(db, "DELETE FROM MST_USER");
                // PASS_L_DT is set the given number of days in the past.
                f.Exec(db, "INSERT INTO MST_USER (COMPANY_ID, USER_ID, PASS_L_DT) VALUES ('H1', 'U1', '" + DateTime.Now.AddDays(-days).ToString("MM/dd/yyyy") + "')");
                return new ClsTokenChk().FnPswdExpChk("H1", "U1", cs);
            };
            // With 1 day gone out of 30 the password is fine and the code is "1".
            Assert.Equal("1", exp(1)["RetVal"]);
            Hashtable soon = exp(27);
            // 30 - 27 = 3 days left, and that number becomes both RetVal and the text.
            Assert.Equal("3", soon["RetVal"]);
            Assert.Equal("Password expires in 3 Days", soon["RetTxt"]);
            // At 30 days the password counts as expired.
            Assert.Equal("-1", exp(30)["RetVal"]);
        }
    }
}
