/*
 * Runs the reserved-guest check-in call on a fresh database for each test. NewDb seeds one
 * two-room reservation with two guest lines and two vacant rooms. Request builds a check-in of the
 * first guest into room 201, with expected counts that match a reservation where no one has
 * checked in yet. Each test adjusts fields or rows and then calls fnFoCheckin. REQTY "1" returns
 * JSON, read through JObject, and "0" returns XML, read through XmlField. The cases cover the
 * tables a check-in writes, moving a deposit to the folio, rollback on a failed step, name
 * formatting, room-position checks by request source, sharing, and refusals.
 */
using System;
using System.Xml;
using CommonFunction;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Check a reserved guest in (ClsCheckin.fnFoCheckin).
    [Collection("sql")]
    public class CommonFunctionCheckinTests
    {
        private readonly SqlServerFixture f;
        /// <summary>
        /// Both strings are fixed when the class loads, so every seeded row and request uses the
        /// same arrival (today) and departure (two days on).
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("MM/dd/yyyy");
        private static readonly string Dep = DateTime.Now.AddDays(2).ToString("MM/dd/yyyy");
        public CommonFunctionCheckinTests(SqlServerFixture f) { this.f = f; }

        // Reservation 101 in USD for two DLX rooms of two adults, guests 5001 and 5002; rooms 201 and 202 vacant; next 'W' number 501.
        private string NewDb()
        {
            string db = f.NewDatabase("cfchk");
            // The business date is today, equal to the reservation's arrival date.
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, CUR_DT, U19_IND, F24_IND) VALUES ('H1', '" + Today + "', 0, 0)");
            f.Exec(db, "INSERT INTO FO_CONT (COMPANY_ID) VALUES ('H1')");
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, D_IND, BASE_CURRENCY_ID) VALUES ('H1', 0, 'INR')");
            // Registration numbers come from the 'W' serial: 500 here, so the first check-in gets
            // 501 and the next one 502.
            f.Exec(db, "INSERT INTO FO_TRN_TYPE (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('H1', 'W', 500)");
            f.Exec(db, "INSERT INTO FO_ROOM (COMPANY_ID, ROOM_NO, ROOM_STATUS_IND, ROOM_CAT_ID) VALUES ('H1', '201', 'V', 'R'), ('H1', '202', 'V', 'R')");
            // Ten DLX rooms in total; the refusal case sets this to zero to hit the maximum-rooms
            // alert.
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS) VALUES ('H1', 'DLX', 10)");
            // Title MR maps to "Mr.", which prefixes the guest name returned in GSTNM.
            f.Exec(db, "INSERT INTO FO_GUEST_INFORM (COMPANY_ID, GUEST_INFORM_ID, GUEST_INFORM_TY_ID, GUEST_INFORM_NM) VALUES ('H1', 'MR', 'T', 'Mr.')");
            f.Exec(db, "INSERT INTO FO_GUEST (COMPANY_ID, GUEST_ID, COUNTRY_ID) VALUES ('H1', '5001', 'IN'), ('H1', '5002', 'IN')");
            // Two rooms reserved with no check-ins yet; CHECK_IN_RMS and CHECK_IN_PAX of 0 are
            // what the request's VCHKINROOMS and VCHKINPAX must equal.
            f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, R_NO, RESERVE_STATUS, RESERVE_ROOMS, PAX, ADULT, CHILD, CH_2, CH_3, CHECK_IN_RMS, CHECK_IN_PAX, CHECK_IN_ADULT, "
                + "ARRIVAL_DT, ARRIVAL_TM, DEPARTURE_DT, DEPARTURE_TM, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, GUEST_ID, GUEST1_TITLE_ID, GUEST1_NM, TARIFF, DEPOSIT_AMT) "
                + "VALUES ('H1', 101, 100, 1, 2, 4, 4, 0, 0, 0, 0, 0, 0, '" + Today + "', '14:00', '" + Dep + "', '12:00', 'DLX', 'RACK', 'USD', '5001', 'MR', 'Rao, Anil', 4000, 0)");
            f.Exec(db, "INSERT INTO FO_RESERVE_DET (COMPANY_ID, RESERVE_NO, GUEST_SNO, G_ID, GUEST_TITLE_ID, GUEST_NM) VALUES ('H1', 101, 1, '5001', 'MR', 'Rao, Anil'), ('H1', 101, 2, '5002', 'MR', 'Rao, Ravi')");
            return db;
        }

        /// <summary>
        /// Defaults describe the first check-in of reservation 101: guest 5001, room 201, two
        /// adults, for the whole stay. reqTy chooses the response format.
        /// </summary>
        private ClsCheckin Request(string db, string reqTy = "1")
        {
            return new ClsCheckin
            {
                COMPID = "H1", M_COMPID = "H1", J1_IND = "0", REQID = "WEB", GLBALTM = "", VRESVNO = "101",
                VCHKINROOMS = "0", VCHKINPAX = "0", VADULT = "2", VCHILD = "0", VCHILD2 = "", VCHILD3 = "",
                ROOMNO = "201", ROOM_TY_ID = "DLX", BLOCK_NO = "", FRMDT = Today, TODT = Dep, VARRTM = "14:00", VDEPTM = "12:00",
                GSTID = "5001", USERID = "U1", ROOMS = "1", SHARER = "N", SHRGST = "N", RESSTS = "1", REQFRM = "C",
                SYSNM = "KIOSK1", DYN1 = "", DYN2 = "", PAXSNO = "", REQTY = reqTy, CMNCONSTRING = f.ConnectionString(db)
            };
        }

        /// <summary>
        /// Asserts exactly one row so that a field read cannot silently take one of several
        /// matches.
        /// </summary>
        private System.Data.DataRow Row(string db, string sql)
        {
            var t = f.Query(db, sql);
            Assert.Equal(1, t.Rows.Count);
            return t.Rows[0];
        }

        /// <summary>
        /// Reads a field under /WINHMS/HEAD/RETMSG; if the node is missing, SelectSingleNode
        /// returns null and InnerText throws.
        /// </summary>
        private static string XmlField(string xml, string name)
        {
            var d = new XmlDocument(); d.LoadXml(xml);
            return d.SelectSingleNode("/WINHMS/HEAD/RETMSG/" + name).InnerText;
        }

        [Fact]
        public void Checkin_RecordsRegistrationAndOccupiesRoom()
        {
            string db = NewDb();
            JObject r = JObject.Parse(Request(db).fnFoCheckin());
            Assert.Equal("1", (string)r["RETVAL"]);
            // REGNO is the 'W' serial plus one: 500 + 1 = 501.
            Assert.Equal(501, (long)r["REGNO"]);
            Assert.Equal("Mr. Rao, Anil", (string)r["GSTNM"]);
            Assert.Equal("201", (string)r["ROOMNO"]);
            // CHKINDT comes back as dd/MM/yyyy, unlike the MM/dd/yyyy strings sent in.
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), (string)r["CHKINDT"]);

            var chk = Row(db, "SELECT ROOM_NO, RESERVE_NO, PAX, STATUS_IND FROM FO_CHECKIN WHERE REG_NO = 501");
            Assert.Equal("201", chk["ROOM_NO"].ToString().Trim());
            Assert.Equal(101, Convert.ToInt64(chk["RESERVE_NO"]));
            Assert.Equal(2, Convert.ToInt32(chk["PAX"]));
            Assert.Equal(1, Convert.ToInt32(chk["STATUS_IND"]));
            Assert.Equal("5001", Convert.ToString(f.Scalar(db, "SELECT GUEST_ID FROM FO_CHECKIN_DET WHERE REG_NO = 501 AND GUEST_SNO = 1")));
            var res = Row(db, "SELECT CHECK_IN_RMS, RESERVE_ROOMS, RESERVE_STATUS FROM FO_RESERVE WHERE RESERVE_NO = 101");
            // Values follow the SELECT order: one room checked in, one still reserved, and the
            // status unchanged at 1.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Convert.ToInt32(res[0]), Convert.ToInt32(res[1]), Convert.ToInt32(res[2]) });
            // The reservation guest line gets A_IND 1, the new registration number in A_NO and the
            // room number in E_ID.
            var det = Row(db, "SELECT A_IND, A_NO, E_ID FROM FO_RESERVE_DET WHERE RESERVE_NO = 101 AND GUEST_SNO = 1");
            Assert.Equal(1, Convert.ToInt32(det["A_IND"]));
            Assert.Equal(501, Convert.ToInt64(det["A_NO"]));
            Assert.Equal("201", det["E_ID"].ToString().Trim());
            var room = Row(db, "SELECT ROOM_STATUS_IND, REG_NO FROM FO_ROOM WHERE ROOM_NO = '201'");
            Assert.Equal("O", room["ROOM_STATUS_IND"].ToString().Trim());
            Assert.Equal(501, Convert.ToInt64(room["REG_NO"]));
            // One "B" position a night from arrival to departure; check-out deletes them again.
            Assert.Equal(3, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE STATUS_IND = 'B' AND ROOM_RESERVE_NO = '201' AND TRN_IND = 0")));
            // The serial row is advanced to the number handed out.
            Assert.Equal(501, Convert.ToInt64(f.Scalar(db, "SELECT TRN_SNO FROM FO_TRN_TYPE WHERE TRN_TY_ID = 'W'")));

            // The second room closes the reservation, and its allotment ("A") positions go.
            var req = Request(db);
            // The counts now match the reservation after the first check-in: one room and two
            // guests.
            req.ROOMNO = "202"; req.GSTID = "5002"; req.VCHKINROOMS = "1"; req.VCHKINPAX = "2";
            Assert.Equal(502, (long)JObject.Parse(req.fnFoCheckin())["REGNO"]);
            Assert.Equal("202", Convert.ToString(f.Scalar(db, "SELECT ROOM_NO FROM FO_CHECKIN WHERE REG_NO = 502")).Trim());
            res = Row(db, "SELECT CHECK_IN_RMS, RESERVE_ROOMS, RESERVE_STATUS FROM FO_RESERVE WHERE RESERVE_NO = 101");
            // After the second room, two rooms are checked in, none are left reserved, and the
            // status becomes 5.
            Assert.Equal(new[] { 2, 0, 5 }, new[] { Convert.ToInt32(res[0]), Convert.ToInt32(res[1]), Convert.ToInt32(res[2]) });
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE STATUS_IND = 'A'")));
        }

        [Fact]
        public void Checkin_MovesReservationDepositToFolio()
        {
            string db = NewDb();
            // A 1000 deposit backed by an advance row of type 'A' with DISP_SNO 7, whose revenue
            // ADV exists.
            f.Exec(db, "UPDATE FO_RESERVE SET DEPOSIT_AMT = 1000 WHERE RESERVE_NO = 101");
            f.Exec(db, "INSERT INTO FO_MISC_SNO (COMPANY_ID, MISC_TY_ID, REV_ID) VALUES ('H1', 'A', 'ADV')");
            f.Exec(db, "INSERT INTO FC_REVENUE (COMPANY_ID, REVENUE_ID, REVENUE_NM) VALUES ('H1', 'ADV', 'Advance')");
            f.Exec(db, "INSERT INTO FO_MISC_TRN (COMPANY_ID, RESERVE_NO, TRN_NO, DISP_SNO, TRN_DT, MISC_TY_ID, AMT, SETL_MODE_ID, STATUS_IND) VALUES ('H1', 101, 1, 7, '" + Today + "', 'A', 1000, '1', 1)");
            Assert.Equal("1", (string)JObject.Parse(Request(db).fnFoCheckin())["RETVAL"]);
            // The deposit becomes one credit line (DRCR_IND 2, type "Y") on registration 501, with
            // DISP_SNO 7 carried into REF_BILL_NO.
            var trn = Row(db, "SELECT AMT, DRCR_IND, REF_TRN_TY_ID, REF_BILL_NO FROM FC_ROOM_TRN WHERE REG_NO = 501");
            Assert.Equal(1000m, Convert.ToDecimal(trn["AMT"]));
            Assert.Equal(2, Convert.ToInt32(trn["DRCR_IND"]));
            Assert.Equal("Y", trn["REF_TRN_TY_ID"].ToString().Trim());
            Assert.Equal(7, Convert.ToInt64(trn["REF_BILL_NO"]));
            // The reservation deposit is zeroed, the advance row gets F_ID 1, and an adjustment of
            // 1000 is recorded against reservation 101 as text.
            Assert.Equal(0m, Convert.ToDecimal(f.Scalar(db, "SELECT DEPOSIT_AMT FROM FO_RESERVE WHERE RESERVE_NO = 101")));
            Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT F_ID FROM FO_MISC_TRN WHERE TRN_NO = 1")));
            Assert.Equal(1000m, Convert.ToDecimal(f.Scalar(db, "SELECT ADJ_AMT FROM FO_MISC_ADJ_TRN WHERE REF_NO = '101'")));
        }

        [Fact]
        public void Checkin_FailedStepKeepsNothing()
        {
            string db = NewDb();
            // With no guest lines the guest-detail step fails. The asserts show no registration,
            // CHECK_IN_RMS still 0 and the 'W' serial still 500, so the earlier writes do not
            // persist.
            f.Exec(db, "DELETE FROM FO_RESERVE_DET");
            JObject r = JObject.Parse(Request(db).fnFoCheckin());
            Assert.Equal("0", (string)r["RETVAL"]);
            Assert.Equal("Checkin guest details not saved.", (string)r["ERRMSG"]);
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FO_CHECKIN")));
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT CHECK_IN_RMS FROM FO_RESERVE WHERE RESERVE_NO = 101")));
            Assert.Equal(500, Convert.ToInt64(f.Scalar(db, "SELECT TRN_SNO FROM FO_TRN_TYPE WHERE TRN_TY_ID = 'W'")));
        }

        // With the company's name format 1 the registration carries "Last, First" from the reservation's name parts.
        [Fact]
        public void Checkin_WritesGuestNameInCompanyFormat()
        {
            string db = NewDb();
            f.Exec(db, "UPDATE MST_COMPANY SET D_IND = 1");
            // GUEST1_NM holds the name in another order; with D_IND 1 the stored name is rebuilt
            // as C2_N2, comma, C2_N1 instead of being copied.
            f.Exec(db, "UPDATE FO_RESERVE SET GUEST1_NM = 'ANIL RAO', C2_N1 = 'Anil', C2_N2 = 'Rao'");
            Assert.Equal("1", (string)JObject.Parse(Request(db).fnFoCheckin())["RETVAL"]);
            Assert.Equal("Rao, Anil", Convert.ToString(f.Scalar(db, "SELECT GUEST1_NM FROM FO_CHECKIN WHERE REG_NO = 501")).Trim());
        }

        // Another source's request meets a room position of another stay that ends on the arrival morning.
        [Fact]
        public void Checkin_OtherSourceSkipsPositionEndingBeforeArrival()
        {
            string db = NewDb();
            // A reserved position on room 201 today from 00.00 to 11.00 ends before the 14:00
            // arrival; with REQFRM "CG" the check-in still succeeds.
            f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, ROOM_RESERVE_NO, ROOMS, TRN_IND, START_TM, END_TM, REG_BLOCK_NO) VALUES ('H1', '" + Today + "', 'DLX', 'R', '201', 1, 1, '00.00', '11.00', 90)");
            var req = Request(db);
            req.REQFRM = "CG";
            JObject r = JObject.Parse(req.fnFoCheckin());
            Assert.Equal("1", (string)r["RETVAL"]);
            Assert.Equal(501, (long)r["REGNO"]);
        }

        // A walk-in request gets no block alert. The second guest comes first; the first guest then shares
        // the room, which stays with the first registration, and his guest line takes his own registration.
        [Fact]
        public void Checkin_WalkInSkipsBlockAlertAndShares()
        {
            string db = NewDb();
            // A reserved position on room 201 tomorrow falls inside the stay, yet a "WC" request
            // still checks in.
            f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, ROOM_RESERVE_NO, ROOMS, TRN_IND, START_TM, END_TM, REG_BLOCK_NO) VALUES ('H1', '" + DateTime.Now.AddDays(1).ToString("MM/dd/yyyy") + "', 'DLX', 'R', '201', 1, 1, '00.00', '11.00', 90)");
            var req = Request(db);
            // Guest 5002 takes the room first and gets 501.
            req.REQFRM = "WC"; req.GSTID = "5002";
            JObject r = JObject.Parse(req.fnFoCheckin());
            Assert.Equal("1", (string)r["RETVAL"]);
            Assert.Equal(501, (long)r["REGNO"]);

            req = Request(db);
            // The second call is a sharer for room 201, with the counts left by the first
            // check-in.
            req.REQFRM = "WC"; req.SHARER = "Y"; req.VCHKINROOMS = "1"; req.VCHKINPAX = "2";
            r = JObject.Parse(req.fnFoCheckin());
            Assert.Equal("1", (string)r["RETVAL"]);
            // The room stays linked to the first registration, 501.
            Assert.Equal(501, Convert.ToInt64(f.Scalar(db, "SELECT REG_NO FROM FO_ROOM WHERE ROOM_NO = '201'")));
            // Guest 5001's line points at the sharer's own registration, taken from the second
            // response.
            Assert.Equal((long)r["REGNO"], Convert.ToInt64(f.Scalar(db, "SELECT A_NO FROM FO_RESERVE_DET WHERE G_ID = '5001'")));
        }

        [Fact]
        public void Checkin_Refusals()
        {
            string db = NewDb();
            // REQTY "0" switches the response to XML.
            var req = Request(db, "0");
            // A departure of yesterday against today's arrival is refused with ALERTIND 1.
            req.TODT = DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy");
            string xml = req.fnFoCheckin();
            Assert.Equal("Departure Date cannot be less than Arrival Date.", XmlField(xml, "ERRMSG"));
            Assert.Equal("1", XmlField(xml, "ALERTIND"));
            Assert.Equal("0", XmlField(xml, "RETVAL"));

            req = Request(db);
            // Claiming one checked-in guest when 0 are stored is refused as a stale screen.
            req.VCHKINPAX = "1";
            Assert.Equal("Checkin already made by another user. Please exit screen and reload checkin.", (string)JObject.Parse(req.fnFoCheckin())["ERRMSG"]);

            // Room status D is refused with the dirty-room message; the next step sets V again.
            f.Exec(db, "UPDATE FO_ROOM SET ROOM_STATUS_IND = 'D'");
            Assert.Equal("Blocked Room is Dirty. Select Another Room.", (string)JObject.Parse(Request(db).fnFoCheckin())["ERRMSG"]);

            f.Exec(db, "UPDATE FO_ROOM SET ROOM_STATUS_IND = 'V'");
            // No DLX rooms in total: refused with ALERTIND 2, and no refusal above wrote a
            // registration.
            f.Exec(db, "UPDATE FO_ROOM_TYPE SET TOT_ROOMS = 0");
            JObject r = JObject.Parse(Request(db).fnFoCheckin());
            Assert.Equal("Exceeds maximum rooms", (string)r["ERRMSG"]);
            Assert.Equal("2", (string)r["ALERTIND"]);
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FO_CHECKIN")));
        }
    }
}
