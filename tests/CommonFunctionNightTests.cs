/*
 * Runs clsTariffPosting.fnSaveTariffAll on a fresh database per test and reads FC_ROOM_TRN and
 * FC_GUEST_CHR to see what was charged. NewDb seeds one company, currency, user, revenue, room and
 * checked-in registration. Post parses the JSON reply so tests can read its RETTRFALL and
 * NOTRFPOSTED flags. Each test changes the seed before posting to drive one case: a repeat post, a
 * complimentary amenity, an already billed charge, or a later arrival.
 */
using System;
using CommonFunction;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Night posting: tariff, plan and tax for the account date (clsTariffPosting.fnSaveTariffAll, through WinTariffPosting).
    [Collection("sql")]
    public class CommonFunctionNightTests
    {
        private readonly SqlServerFixture f;
        /// <summary>
        /// Fixed once for the class, so CUR_DT, the arrival date and the posting date agree within
        /// a test.
        /// </summary>
        private static readonly DateTime Day = DateTime.Now.Date;
        public CommonFunctionNightTests(SqlServerFixture f) { this.f = f; }

        // Registration 9001 in room 201 since today at a tariff of 4000; user U1 may post at any hour.
        private string NewDb()
        {
            string db = f.NewDatabase("cfnight");
            string d = Day.ToString("MM/dd/yyyy");
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, BASE_CURRENCY_ID, VAL_DECIM_LIMIT) VALUES ('H1', 'INR', 2)");
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, VAL_DECIM_LIMIT, SHRT_NM) VALUES ('INR', 2, 'INR')");
            f.Exec(db, "INSERT INTO MST_USER (COMPANY_ID, USER_ID) VALUES ('H1', 'U1')");
            f.Exec(db, "INSERT INTO PRG_MENU_USER (MODULE_ID, PROGRAM_LINK_ID, USER_ID, F1_IND) VALUES ('FO', 'FOMNUCASPTA', 'U1', 1)");
            f.Exec(db, "INSERT INTO FO_CONT (COMPANY_ID) VALUES ('H1')");
            // CUR_DT equals Day, so the posting date is the account date; DEF_TARIFF_CHRG_ID names
            // the RM revenue inserted next.
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, CUR_DT, PLAN_APPL_IND, DEF_TARIFF_CHRG_ID) VALUES ('H1', '" + d + "', 0, 'RM')");
            f.Exec(db, "INSERT INTO FC_REVENUE (COMPANY_ID, REVENUE_ID, REVENUE_NM, BILL_GR_ID) VALUES ('H1', 'RM', 'Room Charge', 'R')");
            f.Exec(db, "INSERT INTO FO_ROOM (COMPANY_ID, ROOM_NO, ROOM_STATUS_IND, ROOM_CAT_ID, REG_NO) VALUES ('H1', '201', 'O', 'R', 9001)");
            // Arrival is today at 14:00 and departure Day+2 at 12:00, at tariff 4000 for 2 adults
            // and no children.
            f.Exec(db, "INSERT INTO FO_CHECKIN (COMPANY_ID, REG_NO, ROOM_NO, STATUS_IND, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, PAX, ADULT, CHILD, TARIFF_OCCUP_FOR, TARIFF, K_IND, ARRIVAL_DT, ARRIVAL_TM, DEPARTURE_DT, DEPARTURE_TM) "
                + "VALUES ('H1', 9001, '201', 1, 'DLX', 'RACK', 'INR', 2, 2, 0, 2, 4000, 0, '" + d + " 14:00:00', '14:00', '" + Day.AddDays(2).ToString("MM/dd/yyyy") + " 12:00:00', '12:00')");
            return db;
        }

        private JObject Post(string db)
        {
            // The date goes as yyyy-MM-dd, then three empty strings, user U1, company H1, the
            // connection string and 1; the reply is JSON text.
            return JObject.Parse(new clsTariffPosting().fnSaveTariffAll(Day.ToString("yyyy-MM-dd"), "", "", "", "U1", "H1", f.ConnectionString(db), 1));
        }

        [Fact]
        public void NightPosting_PostsTheTariffOnce()
        {
            string db = NewDb();
            JObject r = Post(db);
            Assert.Equal("1", (string)r["RETTRFALL"]);
            Assert.Equal("1", (string)r["NOTRFPOSTED"]);
            // REF_TRN_TY_ID 'R' picks out the tariff rows of the registration.
            var trn = f.Query(db, "SELECT AMT, DRCR_IND FROM FC_ROOM_TRN WHERE REG_NO = 9001 AND REF_TRN_TY_ID = 'R'");
            Assert.Equal(1, trn.Rows.Count);
            // The whole tariff of 4000 is posted, with DRCR_IND 1.
            Assert.Equal(4000m, Convert.ToDecimal(trn.Rows[0]["AMT"]));
            Assert.Equal(1, Convert.ToInt32(trn.Rows[0]["DRCR_IND"]));

            // Posting the same night again replaces the unbilled charge instead of adding one.
            Post(db);
            Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FC_ROOM_TRN WHERE REG_NO = 9001 AND REF_TRN_TY_ID = 'R'")));
        }

        // A complimentary single-day amenity issued today (2 x 250.50) is charged after the tariff, on the next ledger line.
        [Fact]
        public void NightPosting_PostsTheDaysComplimentaryAmenity()
        {
            string db = NewDb();
            // ZZ_IND and a conversion rate of 1 are set before the amenity posts, which keeps the
            // expected amount at plain 2 x 250.50.
            f.Exec(db, "UPDATE FO_CONT SET ZZ_IND = 1");
            f.Exec(db, "UPDATE MST_CURRENCY SET SALE_CONV_RATE = 1");
            f.Exec(db, "INSERT INTO FC_REVENUE (COMPANY_ID, REVENUE_ID, REVENUE_NM) VALUES ('H1', 'AM', 'Amenities')");
            f.Exec(db, "INSERT INTO FO_GUEST_ITEM (COMPANY_ID, GUEST_ITEM_ID, CHR_TY, REVENUE_ID) VALUES ('H1', 'WB', 'S', 'AM')");
            // A_IND 'C', CHR_AMT 250.50, I_QTY 2, R_QTY 0, issued on Day.
            f.Exec(db, "INSERT INTO FO_CHECKIN_GUEST_ITEM (COMPANY_ID, REG_NO, SR_NO, GUEST_ITEM_ID, A_IND, CHR_AMT, I_QTY, R_QTY, C_ID, C_NO, I_DT) VALUES ('H1', 9001, 1, 'WB', 'C', 250.50, 2, 0, 'INR', 0, '" + Day.ToString("MM/dd/yyyy") + "')");
            Post(db);
            var am = f.Query(db, "SELECT SNO, TRN_IND, AMT FROM FC_ROOM_TRN WHERE REG_NO = 9001 AND REF_TRN_TY_ID = 'G'");
            Assert.Equal(1, am.Rows.Count);
            // SNO 2 because the tariff row took SNO 1.
            Assert.Equal(2, Convert.ToInt64(am.Rows[0]["SNO"]));
            Assert.Equal("C", am.Rows[0]["TRN_IND"].ToString().Trim());
            // 250.50 x 2 = 501.
            Assert.Equal(501m, Convert.ToDecimal(am.Rows[0]["AMT"]));
            // The matching guest charge carries the account date as its voucher date.
            Assert.Equal(Day, Convert.ToDateTime(f.Scalar(db, "SELECT VOUCHER_DT FROM FC_GUEST_CHR WHERE REG_NO = 9001 AND CHR_TRN_TY_ID = 'G'")).Date);

            // The same amenity issued without a charge amount cannot be posted: the tariff stands, but the night is not reported as all posted.
            db = NewDb();
            f.Exec(db, "UPDATE FO_CONT SET ZZ_IND = 1");
            f.Exec(db, "UPDATE MST_CURRENCY SET SALE_CONV_RATE = 1");
            // This time the item posts to revenue RM, and CHR_AMT is NULL on the next line.
            f.Exec(db, "INSERT INTO FO_GUEST_ITEM (COMPANY_ID, GUEST_ITEM_ID, CHR_TY, REVENUE_ID) VALUES ('H1', 'WB', 'S', 'RM')");
            f.Exec(db, "INSERT INTO FO_CHECKIN_GUEST_ITEM (COMPANY_ID, REG_NO, SR_NO, GUEST_ITEM_ID, A_IND, CHR_AMT, I_QTY, R_QTY, C_ID, C_NO, I_DT) VALUES ('H1', 9001, 1, 'WB', 'C', NULL, 2, 0, 'INR', 0, '" + Day.ToString("MM/dd/yyyy") + "')");
            JObject r = Post(db);
            // RETTRFALL "0" while NOTRFPOSTED stays "1" is how a partial night shows in the reply.
            Assert.Equal("0", (string)r["RETTRFALL"]);
            Assert.Equal("1", (string)r["NOTRFPOSTED"]);
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FC_ROOM_TRN WHERE REG_NO = 9001 AND REF_TRN_TY_ID = 'G'")));
        }

        [Fact]
        public void NightPosting_SkipsBilledRoomsAndLaterArrivals()
        {
            string db = NewDb();
            // A tariff row for today already billed (BILL_NO 77) at 3500.
            f.Exec(db, "INSERT INTO FC_ROOM_TRN (COMPANY_ID, REG_NO, SNO, ROOM_NO, TRN_DT, REVENUE_ID, REF_TRN_TY_ID, DRCR_IND, SPLIT_BILL_SNO, AMT, BILL_NO) VALUES ('H1', 9001, 1, '201', '" + Day.ToString("MM/dd/yyyy") + "', 'RM', 'R', 1, 1, 3500, 77)");
            Post(db);
            // The sum stays 3500, so the billed row was neither replaced nor joined by a new
            // tariff.
            Assert.Equal(3500m, Convert.ToDecimal(f.Scalar(db, "SELECT SUM(AMT) FROM FC_ROOM_TRN WHERE REG_NO = 9001")));

            db = NewDb();
            // Arrival moves to tomorrow, so the guest is not yet in house on the account date.
            f.Exec(db, "UPDATE FO_CHECKIN SET ARRIVAL_DT = '" + Day.AddDays(1).ToString("MM/dd/yyyy") + " 14:00:00'");
            // NOTRFPOSTED "0" and an empty FC_ROOM_TRN show nothing was posted.
            Assert.Equal("0", (string)Post(db)["NOTRFPOSTED"]);
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FC_ROOM_TRN")));
        }
    }
}
