/*
 * Runs the self-checkout bill-and-settle call against a fresh database for each test and checks
 * the tables afterwards. NewDb seeds one occupied room whose room charge and payment cancel out.
 * Run calls fnCreateBillAndSettle for registration 9001 under a chosen company. One test follows
 * the full success path. One changes a single input at a time to reach each refusal message. The
 * last removes the settlement serial to show that a failure leaves the bill serial, the
 * transactions and the registration as they were.
 */
using System;
using System.Collections;
using CommonFunction;
using Xunit;

namespace Tests
{
    // Self-checkout, create bill and settle (CreateBillAndSettle.fnCreateBillAndSettle).
    [Collection("sql")]
    public class CommonFunctionBillTests
    {
        /// <summary>
        /// Collection fixture that creates databases and runs statements and queries; each test
        /// calls NewDb for its own database.
        /// </summary>
        private readonly SqlServerFixture f;
        public CommonFunctionBillTests(SqlServerFixture f) { this.f = f; }

        // Registration 9001 in room 201 leaving today, two extra guests; room charge 1000 and payment 1000 unbilled.
        private string NewDb()
        {
            string db = f.NewDatabase("cfbill");
            // Dates go into SQL literals as MM/dd/yyyy. The same today is the business date in
            // FO_CONTROL and the departure date, so checkout falls due today.
            string today = DateTime.Now.ToString("MM/dd/yyyy");
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, BASE_CURRENCY_ID) VALUES ('H1', 'INR')");
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, SHRT_NM) VALUES ('INR', 'INR')");
            f.Exec(db, "INSERT INTO MST_INST_CONT (C1_IND, J1_IND, MAIL_APPL_IND) VALUES (0, 0, 0)");
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, CUR_DT) VALUES ('H1', '" + today + "')");
            f.Exec(db, "INSERT INTO FO_CONT (COMPANY_ID) VALUES ('H1')");
            // Bill serial 100, bill number 50 and prefix FB; the success test expects BILL_NO 101
            // and GS_NO "FB51", one past each.
            f.Exec(db, "INSERT INTO FC_TRN_SNO (COMPANY_ID, TRN_TY_ID, TRN_SNO, TRN_BILL_NO, PRF) VALUES ('H1', 'B', 100, 50, 'FB')");
            // Settlement serial 10, so the settlement gets SETL_NO 11; the last test deletes this
            // row to force a failure.
            f.Exec(db, "INSERT INTO FC_TRN_SNO (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('H1', 'S', 10)");
            f.Exec(db, "INSERT INTO FC_REVENUE (COMPANY_ID, REVENUE_ID, REVENUE_NM, BILL_GR_ID) VALUES ('H1', 'RM', 'Room', 'R')");
            f.Exec(db, "INSERT INTO FO_ROOM (COMPANY_ID, ROOM_NO, ROOM_STATUS_IND, ROOM_CAT_ID, REG_NO) VALUES ('H1', '201', 'O', 'R', 9001)");
            // One booked position for today on room 201; checkout is expected to delete it,
            // leaving FO_ROOM_POS empty.
            f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, ROOM_RESERVE_NO, ROOMS, TRN_IND) VALUES ('H1', '" + today + "', 'DLX', 'B', '201', 1, 0)");
            // Arrived two days ago at 14:00 and leaves today at 12:00 with STATUS_IND 1; a
            // later-dated departure is refused.
            f.Exec(db, "INSERT INTO FO_CHECKIN (COMPANY_ID, REG_NO, ROOM_NO, STATUS_IND, GUEST1_NM, ARRIVAL_DT, DEPARTURE_DT, BS) VALUES ('H1', 9001, '201', 1, 'Rao, Anil', '"
                + DateTime.Now.AddDays(-2).ToString("MM/dd/yyyy") + " 14:00:00', '" + today + " 12:00:00', 0)");
            // Guest numbers 2 and 3 are expected in the bill's G2_NM and G3_NM in that order.
            f.Exec(db, "INSERT INTO FO_CHECKIN_DET (COMPANY_ID, REG_NO, GUEST_SNO, GUEST_TITLE_ID, GUEST_NM) VALUES ('H1', 9001, 2, 'MR', 'Rao, Ravi')");
            f.Exec(db, "INSERT INTO FO_CHECKIN_DET (COMPANY_ID, REG_NO, GUEST_SNO, GUEST_TITLE_ID, GUEST_NM) VALUES ('H1', 9001, 3, 'MR', 'Rao, Ajay')");
            // A 1000 charge (DRCR_IND 1) and a 1000 payment (DRCR_IND 2) on split bill 1 net to
            // zero; the refusal test changes only the charge amount to create a balance.
            f.Exec(db, "INSERT INTO FC_ROOM_TRN (COMPANY_ID, REG_NO, SNO, ROOM_NO, REVENUE_ID, REF_TRN_TY_ID, DRCR_IND, SPLIT_BILL_SNO, AMT) VALUES ('H1', 9001, 1, '201', 'RM', 'R', 1, 1, 1000)");
            f.Exec(db, "INSERT INTO FC_ROOM_TRN (COMPANY_ID, REG_NO, SNO, ROOM_NO, REVENUE_ID, REF_TRN_TY_ID, DRCR_IND, SPLIT_BILL_SNO, AMT) VALUES ('H1', 9001, 2, '201', 'CASH', 'Y', 2, 1, 1000)");
            return db;
        }

        /// <summary>
        /// The registration is fixed at "9001"; comp lets one case pass a company that has no rows.
        /// </summary>
        private Hashtable Run(string db, string comp = "H1") { return new CreateBillAndSettle().fnCreateBillAndSettle(comp, "9001", f.ConnectionString(db)); }

        [Fact]
        public void SelfCheckout_BillsSettlesAndChecksOut()
        {
            string db = NewDb();
            Hashtable r = Run(db);
            Assert.Equal("Success", r["StatusMsg"]);
            Assert.Equal("Bill&Settle Successfully created", r["ErrMsg"]);

            var bill = f.Query(db, "SELECT BILL_NO, FO_BILL_NO, GS_NO, BILL_STATUS_IND, TARIFF, A_IND, G2_NM, G3_NM FROM FC_BILL WHERE REG_NO = 9001").Rows[0];
            Assert.Equal(101, Convert.ToInt64(bill["BILL_NO"]));
            Assert.Equal("FB51", bill["GS_NO"].ToString().Trim());
            // Bill status 5; the registration also ends at 5, and the room loses its registration
            // link.
            Assert.Equal(5, Convert.ToInt32(bill["BILL_STATUS_IND"]));
            Assert.Equal(1000m, Convert.ToDecimal(bill["TARIFF"]));
            Assert.Equal(1, Convert.ToInt32(bill["A_IND"]));
            Assert.Equal(new[] { "Rao, Ravi", "Rao, Ajay" }, new[] { bill["G2_NM"].ToString(), bill["G3_NM"].ToString() });
            // Every room transaction of the stay must now carry a bill number, since a null
            // BILL_NO marks an unbilled line.
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FC_ROOM_TRN WHERE BILL_NO IS NULL")));
            Assert.Equal(11, Convert.ToInt64(f.Scalar(db, "SELECT SETL_NO FROM FC_BILL_SETL WHERE BILL_NO = 101")));
            Assert.Equal(5, Convert.ToInt32(f.Scalar(db, "SELECT STATUS_IND FROM FO_CHECKIN WHERE REG_NO = 9001")));
            var room = f.Query(db, "SELECT REG_NO, ROOM_STATUS_IND FROM FO_ROOM WHERE ROOM_NO = '201'").Rows[0];
            Assert.Equal(DBNull.Value, room["REG_NO"]);
            Assert.Equal("D", room["ROOM_STATUS_IND"].ToString().Trim());
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS")));
            Assert.Equal("Checkout", Convert.ToString(f.Scalar(db, "SELECT REASON FROM FO_RM_TAG WHERE ROOM_NO = '201'")));
        }

        [Fact]
        public void SelfCheckout_Refusals()
        {
            string db = NewDb();
            // A row with STATUS 1 for this registration in AAFC0M0903 stops checkout with the
            // approval message; it is deleted before the next case.
            f.Exec(db, "INSERT INTO AAFC0M0903 (COMPANY_ID, RG_NO, STATUS) VALUES ('H1', 9001, 1)");
            Assert.Equal("Your self Checkout request is still not approved by Front Office. Please contact them", Run(db)["ErrMsg"]);

            f.Exec(db, "DELETE FROM AAFC0M0903");
            // A charge of 1500 against 1000 paid leaves 500 due, so a positive balance produces
            // the payment message.
            f.Exec(db, "UPDATE FC_ROOM_TRN SET AMT = 1500 WHERE SNO = 1");
            string msg = (string)Run(db)["ErrMsg"];
            Assert.StartsWith("Payment of INR 500", msg);
            Assert.EndsWith(" to be paid. Please pay this amount and do the checkout", msg);
            // A charge of 700 against 1000 paid gives -300; a negative balance produces the refund
            // message with the sign kept in the text.
            f.Exec(db, "UPDATE FC_ROOM_TRN SET AMT = 700 WHERE SNO = 1");
            msg = (string)Run(db)["ErrMsg"];
            Assert.StartsWith("Refund of INR -300", msg);
            Assert.EndsWith(" to be made. Please Contact 'Front Office'", msg);

            f.Exec(db, "UPDATE FC_ROOM_TRN SET AMT = 1000 WHERE SNO = 1");
            // Balance back to zero, departure moved to tomorrow; it is stored as MM/dd/yyyy but
            // the message shows dd/MM/yyyy.
            f.Exec(db, "UPDATE FO_CHECKIN SET DEPARTURE_DT = '" + DateTime.Now.AddDays(1).ToString("MM/dd/yyyy") + "'");
            Assert.Equal("Checkout is on " + DateTime.Now.AddDays(1).ToString("dd/MM/yyyy") + ". Please contact Front Office for change in Departure.", Run(db)["ErrMsg"]);

            // Company ZZ matches no seeded row; the call reports Failed with the generic message
            // and no bill is written.
            Hashtable r = Run(db, "ZZ");
            Assert.Equal("Failed", r["StatusMsg"]);
            Assert.Equal("Error:- Contact System Administrator", r["ErrMsg"]);
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FC_BILL")));
        }

        [Fact]
        public void SelfCheckout_MissingSettlementSerialKeepsNothing()
        {
            string db = NewDb();
            // Without the settlement serial the call fails. The asserts show no bill, both
            // transactions unbilled, bill serial still 100 and the registration still at status 1,
            // so none of the earlier writes persist.
            f.Exec(db, "DELETE FROM FC_TRN_SNO WHERE TRN_TY_ID = 'S'");
            Hashtable r = Run(db);
            Assert.Equal("Failed", r["StatusMsg"]);
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FC_BILL")));
            Assert.Equal(2, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FC_ROOM_TRN WHERE BILL_NO IS NULL")));
            Assert.Equal(100, Convert.ToInt64(f.Scalar(db, "SELECT TRN_SNO FROM FC_TRN_SNO WHERE TRN_TY_ID = 'B'")));
            Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT STATUS_IND FROM FO_CHECKIN WHERE REG_NO = 9001")));
        }
    }
}
