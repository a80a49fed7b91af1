/*
 * Tests the channel manager's shared data routines against real SQL Server databases. Each test
 * gets a fresh database from the fixture and seeds it with raw SQL. It then calls a clsCommonData
 * or SQLInjection method and checks either the returned value or the rows written. OpenUtil and
 * Pos are the two shared helpers: one hands out an open clsDbUtil, the other seeds room-position
 * rows. Being in the "sql" xUnit collection, these tests share the fixture and do not run in
 * parallel with other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using ChannelManagerLib;
using CommonFunction;
using RennoLio;
using Xunit;

namespace Tests
{
    // The shared core the channel jobs rest on (clsCommonData and friends in ChannelManagerLib):
    // inventory counts, room positions, routing, OTA commission and input cleaning.
    [Collection("sql")]
    public class ChannelManagerCoreTests
    {
        /// <summary>
        /// The fixture supplies new databases, their connection strings, and the Exec, Query and
        /// Scalar helpers that every test uses to seed and inspect rows.
        /// </summary>
        private readonly SqlServerFixture f;
        public ChannelManagerCoreTests(SqlServerFixture f) { this.f = f; }

        // clsDbUtil reads wins.xml beside the program when it is made (as the service does).
        private static clsDbUtil OpenUtil(string cs)
        {
            // The file is written only when it is missing, so a wins.xml already beside the test
            // binary is kept as it is.
            string xml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wins.xml");
            if (!File.Exists(xml))
                File.WriteAllText(xml, "<NewDataSet><Table><SNM>x</SNM><DNM>x</DNM><USR>x</USR><PWD>x</PWD><POSTURL></POSTURL>"
                    + "<PARTIAL_INV_INTERVAL></PARTIAL_INV_INTERVAL><STOP_INVENTORY></STOP_INVENTORY></Table></NewDataSet>");
            // The returned clsDbUtil holds an open connection, and each caller closes it with
            // wsCloseConnection once its calls are done.
            var u = new clsDbUtil();
            u.wsOpenConnection(cs);
            return u;
        }

        /// <summary>
        /// Only the company id has its quotes doubled; the date goes in as written, so callers pass
        /// MM/dd/yyyy text. aInd and wInd are spliced in raw, so callers pass "NULL" or a bare
        /// number.
        /// </summary>
        private void Pos(string db, string comp, string date, string rmTy, string sts, string inOut, int rooms, string aInd, string wInd)
        {
            f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, IN_OUT_IND, ROOMS, A_IND, W_IND) VALUES ('"
                + comp.Replace("'", "''") + "', '" + date + "', '" + rmTy + "', '" + sts + "', '" + inOut + "', " + rooms + ", " + aInd + ", " + wInd + ")");
        }

        [Fact]
        public void BookedRooms_FollowStatusWaitlistAndMovementRules()
        {
            string db = f.NewDatabase("cmcore");
            const string comp = "O'H";   // a quote in the key must stay inside the SQL literal
            // The room counts are distinct powers of two, so any total shows exactly which rows
            // were counted.
            Pos(db, comp, "05/10/2024", "DLX", "A", "I", 2, "NULL", "NULL");
            Pos(db, comp, "05/10/2024", "DLX", "R", " ", 1, "NULL", "NULL");   // released: only without N6
            Pos(db, comp, "05/10/2024", "DLX", "R", " ", 4, "1", "NULL");      // released but held (A_IND 1)
            Pos(db, comp, "05/10/2024", "DLX", "A", " ", 16, "NULL", "2");     // waitlisted: only without T1
            Pos(db, comp, "05/10/2024", "DLX", "M", "O", 8, "NULL", "NULL");   // departing: never
            Pos(db, comp, "05/10/2024", "STD", "A", " ", 32, "NULL", "NULL");  // other room type
            Pos(db, comp, "05/11/2024", "DLX", "A", " ", 64, "NULL", "NULL");  // other day
            Pos(db, "OTHER", "05/10/2024", "DLX", "A", " ", 128, "NULL", "NULL");

            var cd = new clsCommonData();
            clsDbUtil u = OpenUtil(f.ConnectionString(db));
            // With both flags 0, the counted rows are 2 + 1 + 4 + 16 = 23. The departing 8, the
            // STD 32, the next day's 64 and the other company's 128 are left out. The date is
            // passed as yyyy/MM/dd although it was stored from MM/dd/yyyy text.
            Assert.Equal(23, cd.fnGetBookedRooms(comp, "DLX", u, 0, "2024/05/10", 0, 0, "0", 1));
            // Setting the sixth argument to 1 drops the released row without A_IND, leaving 23 - 1
            // = 22; the held released row of 4 still counts.
            Assert.Equal(22, cd.fnGetBookedRooms(comp, "DLX", u, 0, "2024/05/10", 1, 0, "0", 1));
            // Setting the fourth argument to 1 drops the waitlisted 16, leaving 2 + 1 + 4 = 7.
            Assert.Equal(7, cd.fnGetBookedRooms(comp, "DLX", u, 1, "2024/05/10", 0, 0, "0", 1));
            // A room type with no position rows yields 0 rather than failing.
            Assert.Equal(0, cd.fnGetBookedRooms(comp, "SUI", u, 0, "2024/05/10", 0, 0, "0", 1));
            u.wsCloseConnection();
        }

        [Fact]
        public void RoomPosCreate_WritesEachNightFromArrivalToDeparture_AndCountsAsBooked()
        {
            string db = f.NewDatabase("cmcore");
            string cs = f.ConnectionString(db);
            // CUR_DT is the business date that clips the second stay below.
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, CUR_DT) VALUES ('H1', '05/01/2024')");
            using (var con = new SqlConnection(cs))
            {
                con.Open();
                var cmd = new SqlCommand { Connection = con, Transaction = con.BeginTransaction() };
                // Both calls write through cmd inside one transaction, so nothing is visible to
                // the fixture's own connection until the commit.
                Assert.True(new clsCommonData().fnRoomPosCreate("H1", "A", new DateTime(2024, 5, 10), new DateTime(2024, 5, 12), 2, "DLX", "5001", 0,
                    "1", "14:00", "12:00", "", "", cmd, cs));
                // A stay that began before the business date is written from the business date to its departure only.
                Assert.True(new clsCommonData().fnRoomPosCreate("H1", "A", new DateTime(2024, 4, 30), new DateTime(2024, 5, 2), 1, "DLX", "5002", 0,
                    "1", "14:00", "12:00", "", "", cmd, cs));
                // Without this commit, disposing the connection would roll the rows back and every
                // query below would find nothing.
                cmd.Transaction.Commit();
            }
            DataTable e = f.Query(db, "SELECT CONVERT(VARCHAR, STATUS_DT, 111) AS D FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '5002' ORDER BY STATUS_DT");
            // Stay 5002 ran 04/30 to 05/02, but the 04/30 night is before the business date, so
            // only 05/01 and the departure day 05/02 are written.
            Assert.Equal(new object[] { "2024/05/01", "2024/05/02" }, e.Rows.Cast<DataRow>().Select(r => r["D"]).ToArray());
            DataTable t = f.Query(db, "SELECT CONVERT(VARCHAR, STATUS_DT, 111) AS D, IN_OUT_IND, ROOMS, STATUS_IND, ROOM_RESERVE_NO FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '5001' ORDER BY STATUS_DT");
            // A two-night stay gives three rows, because the departure day is written as well as
            // the two nights.
            Assert.Equal(new[] { "2024/05/10", "2024/05/11", "2024/05/12" }, new[] { t.Rows[0]["D"], t.Rows[1]["D"], t.Rows[2]["D"] });
            // The arrival day is marked I, the middle night blank and the departure day O.
            Assert.Equal(new[] { "I", " ", "O" }, new[] { t.Rows[0]["IN_OUT_IND"], t.Rows[1]["IN_OUT_IND"], t.Rows[2]["IN_OUT_IND"] });
            Assert.Equal(3, t.Rows.Count);
            foreach (DataRow r in t.Rows) { Assert.Equal(2, Convert.ToInt32(r["ROOMS"])); Assert.Equal("A", r["STATUS_IND"]); Assert.Equal("5001", r["ROOM_RESERVE_NO"].ToString()); }

            clsDbUtil u = OpenUtil(cs);
            // 05/11 is the middle night, with a blank indicator and status A, so its 2 rooms count
            // as booked by the rules traced in the first test.
            Assert.Equal(2, new clsCommonData().fnGetBookedRooms("H1", "DLX", u, 0, "2024/05/11", 0, 0, "0", 1));
            u.wsCloseConnection();
        }

        [Fact]
        public void PlanLookup_WorksUnderADottedDayFirstCulture()
        {
            string db = f.NewDatabase("cmcore");
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, PLAN_APPL_IND, PLAN_COMPUTE_TYPE) VALUES ('H1', 0, 0)");
            // The thread culture is saved and restored in finally, so later tests on this thread
            // are not left in de-DE.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes dates day first with dots; the lookup must still run and, with no plan
            // rows seeded, return an empty table.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (var con = new SqlConnection(f.ConnectionString(db)))
                {
                    con.Open();
                    Assert.Equal(0, new clsCommonData().fnRetPlanId(new SqlCommand { Connection = con }, "H1", "DLX", "BAR", "INR",
                        new DateTime(2024, 5, 10), new DateTime(2024, 5, 12)).Rows.Count);
                }
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        /// <summary>
        /// Builds one guest split and one settlement route assigned to split 1 for the entire stay.
        /// The split's dates are dd-MM-yyyy while the route's are yyyy-MM-dd.
        /// </summary>
        private static Routing GuestRouting() => new Routing
        {
            Split = new List<Splits> { new Splits { Split = "1", Type = "G", Bill_Name = "Doe John", Settlement = "1", Add1 = "", Add2 = "", Add3 = "", Add4 = "",
                GID = "900", Guest_Sno = "1", UserId = "CM", Title = "MR", FirstName = "John", LastName = "Doe", ArrivalDt = "10-05-2024", DepartureDt = "12-05-2024" } },
            Route = new List<Route> { new Route { Type = "S", Assign_To = "1", Entire_Stay = "1", Start_Dt = "2024-05-10", End_Dt = "2024-05-12" } }
        };

        [Fact]
        public void Routing_DefaultGuestRouteWithAudit_OnlyWhenPropertyRoutes()
        {
            string db = f.NewDatabase("cmcore");
            string cs = f.ConnectionString(db);
            // H1 has NN_IND 1 and H2 has 0; the same routing is then sent for both, and only H1
            // gets rows.
            f.Exec(db, "INSERT INTO FO_CONT (COMPANY_ID, NN_IND) VALUES ('H1', 1)");
            f.Exec(db, "INSERT INTO FO_CONT (COMPANY_ID, NN_IND) VALUES ('H2', 0)");
            f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO) VALUES ('H1', 7001)");
            f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO) VALUES ('H2', 7001)");
            using (var con = new SqlConnection(cs))
            {
                con.Open();
                var cmd = new SqlCommand { Connection = con };
                new clsCommonData().fnCreateRouting(GuestRouting(), cmd, "H1", 7001, "1");
                new clsCommonData().fnCreateRouting(GuestRouting(), cmd, "H2", 7001, "1");
            }
            // The query spans both companies, so a single row proves that H2 got no routing row.
            DataTable bs = f.Query(db, "SELECT COMPANY_ID, BS, G_TY, G_SNO, G_NM, G_ID FROM FO_BS_RES WHERE REG_NO = 7001");
            Assert.Single(bs.Rows);
            Assert.Equal("H1", bs.Rows[0]["COMPANY_ID"]);
            Assert.Equal("G", bs.Rows[0]["G_TY"]);
            // The name is built as title, last name, " , ", first name from the split's fields.
            Assert.Equal("MR Doe , John", bs.Rows[0]["G_NM"]);
            Assert.Equal("900", bs.Rows[0]["G_ID"]);
            // Routing also sets the BS flag on H1's reservation row.
            Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT BS FROM FO_RESERVE WHERE COMPANY_ID = 'H1'")));
            // The split's Bill_Name is stored as given, not rebuilt from the name parts.
            Assert.Equal("Doe John", f.Scalar(db, "SELECT BL_NM FROM AAFO0M0764 WHERE COMPANY_ID = 'H1' AND TY = 'R' AND R_NO = 7001 AND SNO = 1"));
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM AAFO0M0764 WHERE COMPANY_ID = 'H2'")));
        }

        [Fact]
        public void OtaCommission_SplitsGstAndIsCancelled_OnlyForChannelsThatTrackIt()
        {
            string db = f.NewDatabase("cmcore");
            // CHMGR has COMMISSION_IND 2 and RTR has 1; the same commission is recorded for both,
            // and only the CHMGR booking gets a row.
            f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, INT_HOTEL_ID, CM_ID, A_IND, COMMISSION_IND) VALUES ('H1', 'HT', 'CHMGR', 1, 2)");
            f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, INT_HOTEL_ID, CM_ID, A_IND, COMMISSION_IND) VALUES ('H1', 'HT', 'RTR', 1, 1)");
            // The 118 commission is stored as 100 commission plus 18 in TAX1, which is 18 percent
            // of 100. Tax5 is stored as given.
            var comm = new clsCommission { CommissionAmount = "118", AmountBeforeTax = "1000", CommissionTaxes = new clsCommissionTaxes { Tax5 = "2.5", Tax6 = "1" } };
            using (var con = new SqlConnection(f.ConnectionString(db)))
            {
                con.Open();
                var cmd = new SqlCommand { Connection = con };
                var cd = new clsCommonData();
                // cmd has no transaction, so each write is visible at once to the fixture's
                // separate connection.
                cd.fnCreateOTACommission("N", comm, "H1", "CHMGR", "BK-1", "8001", "8001", cmd, "HT", "P9");
                cd.fnCreateOTACommission("N", comm, "H1", "RTR", "BK-2", "8002", "8002", cmd, "HT", "P9");
                DataTable t = f.Query(db, "SELECT RESR_NO, COMMIS_AMT, TAX1, TAX5, TAX6, OTA_ID, REF_NO, STATUS FROM FO_RESERVE_OTA");
                Assert.Single(t.Rows);
                Assert.Equal(8001L, Convert.ToInt64(t.Rows[0]["RESR_NO"]));
                Assert.Equal(100m, Math.Round(Convert.ToDecimal(t.Rows[0]["COMMIS_AMT"]), 2));
                Assert.Equal(18m, Math.Round(Convert.ToDecimal(t.Rows[0]["TAX1"]), 2));
                Assert.Equal(2.5m, Convert.ToDecimal(t.Rows[0]["TAX5"]));
                Assert.Equal("P9", t.Rows[0]["OTA_ID"]);
                Assert.Equal("BK-1", t.Rows[0]["REF_NO"]);
                // A new booking ("N") is stored with STATUS 1.
                Assert.Equal(1, Convert.ToInt32(t.Rows[0]["STATUS"]));

                // Sending "C" for the same reservation sets its STATUS to 9.
                cd.fnCreateOTACommission("C", comm, "H1", "CHMGR", "BK-1", "8001", "8001", cmd, "HT", "P9");
                Assert.Equal(9, Convert.ToInt32(f.Scalar(db, "SELECT STATUS FROM FO_RESERVE_OTA WHERE RESR_NO = 8001")));
            }
        }

        [Fact]
        public void ChannelSwitches_InventoryAndRatePostingFollowInterfaceRows()
        {
            string db = f.NewDatabase("cmcore");
            // Interface rows are keyed by company, hotel, channel and method. STH has RI active
            // and RT inactive, while STM has RI inactive.
            f.Exec(db, "INSERT INTO YYINTM0102 (COMPANY_ID, INT_HOTEL_ID, CM_ID, I_METH, A_IND) VALUES ('H1', 'HT', 'STH', 'RI', 1)");
            f.Exec(db, "INSERT INTO YYINTM0102 (COMPANY_ID, INT_HOTEL_ID, CM_ID, I_METH, A_IND) VALUES ('H1', 'HT', 'STH', 'RT', 0)");
            f.Exec(db, "INSERT INTO YYINTM0102 (COMPANY_ID, INT_HOTEL_ID, CM_ID, I_METH, A_IND) VALUES ('H1', 'HT', 'STM', 'RI', 0)");
            var cd = new clsCommonData();
            clsDbUtil u = OpenUtil(f.ConnectionString(db));
            // fnCheckAvailInv gives 1 for STH's active RI row and 0 for STM's inactive one.
            Assert.Equal(1, cd.fnCheckAvailInv("H1", "HT", "STH", u));
            Assert.Equal(0, cd.fnCheckAvailInv("H1", "HT", "STM", u));
            // The rate-message check gives 0 for STH, whose RT row has A_IND 0.
            Assert.Equal(0, cd.fnCheckAvailRateMsg("H1", "HT", "STH", u));
            u.wsCloseConnection();
        }

        [Fact]
        public void InputCleaning_StripsSqlSymbolsOnlyFromSuspectText_AndNonAscii()
        {
            string err = "";
            var inj = new SQLInjection();
            // The quote, the semicolon and the double dash are removed while the spaces are kept:
            // "O'Brien; DROP-- x" becomes "OBrien DROP x".
            Assert.Equal("OBrien DROP x", inj.RemoveSQLInjectionChar("O'Brien; DROP-- x", ref err));
            // Here the single hyphen survives and only the non-ASCII é is dropped.
            Assert.Equal("Caf-Plaza", inj.RemoveSQLInjectionChar("Café-Plaza", ref err));
            // Neither input sets the error text.
            Assert.Equal("", err);
        }

        [Fact]
        public void PartialInventoryData_FreeRoomsOfEachNightTouchedByChangedReservationsAndCheckins()
        {
            string db = f.NewDatabase("cmcore");
            // Dates are built relative to today, since the method is called with today's date and
            // the rows must fall in its range.
            DateTime t = DateTime.Today;
            Func<int, string> d = n => t.AddDays(n).ToString("MM/dd/yyyy");
            // All three control flags are 0 and DLX has 10 rooms, so each night's figure is 10
            // minus that night's counted positions.
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, N6_IND, CONNECT_IND, J_IND) VALUES ('H1', 0, 0, 0)");
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS) VALUES ('H1', 'DLX', 10)");
            f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, INT_HOTEL_ID, CM_ID, A_IND, O1_IND, T1_IND) VALUES ('H1', 'HT', 'STH', 1, 0, 0)");
            f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RM_TY, A_ID, A_IND) VALUES ('H1', 'HT', 'STH', 'DLX', 'DBL', 1)");
            // Changed since the last push: a booking for nights 0 and 1, and a check-in for night 2.
            f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('H1', 501, 1, 'DLX', '" + d(0) + "', '" + d(2) + "', '" + DateTime.Now.AddMinutes(5).ToString("MM/dd/yyyy HH:mm:ss") + "')");
            f.Exec(db, "INSERT INTO FO_CHECKIN (COMPANY_ID, REG_NO, RESERVE_NO, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('H1', 77, NULL, 'DLX', '" + d(2) + "', '" + d(3) + "', '" + DateTime.Now.AddMinutes(5).ToString("MM/dd/yyyy HH:mm:ss") + "')");
            Pos(db, "H1", d(0), "DLX", "A", "I", 2, "NULL", "NULL");
            Pos(db, "H1", d(1), "DLX", "A", " ", 2, "NULL", "NULL");
            Pos(db, "H1", d(2), "DLX", "A", "I", 5, "NULL", "NULL");
            // Unchanged: nothing for night 5.
            Pos(db, "H1", d(5), "DLX", "A", "I", 9, "NULL", "NULL");

            clsDbUtil u = OpenUtil(f.ConnectionString(db));
            DataTable r = new clsCommonData().fnGetPartialInventoryData("H1", u, "HT", "STH", t.ToString("yyyy/MM/dd"));
            u.wsCloseConnection();
            var got = new List<string>();
            foreach (DataRow row in r.Rows) got.Add(row["STATUS_DT"] + " " + row["ROOM_TY_ID"] + " " + row["ROOMS"]);
            // Night 0 is 10 - 2 = 8, night 1 is 10 - 2 = 8, and night 2 is 10 - 5 = 5. Night 3,
            // the check-in's departure, has no positions, so it is 10. Night 5 has 9 positions but
            // no changed booking touches it, so it is absent.
            Assert.Equal(new[] { t.ToString("yyyy/MM/dd") + " DLX 8", t.AddDays(1).ToString("yyyy/MM/dd") + " DLX 8", t.AddDays(2).ToString("yyyy/MM/dd") + " DLX 5", t.AddDays(3).ToString("yyyy/MM/dd") + " DLX 10" }, got);

            // A block released the day after the last push, at an earlier clock time, still has its nights sent.
            f.Exec(db, "UPDATE YYINTM0105 SET LAST_INV_DT_PARTIAL = '" + t.AddDays(30).ToString("MM/dd/yyyy") + " 12:00:00'");
            f.Exec(db, "INSERT INTO FO_ROOM_BLOCK (COMPANY_ID, BLOCK_TY_ID, ROOM_TY_ID, FROM_DT, TO_DT, UPDATE_DT, R_DT, R_TM) VALUES ('H1', 'R', 'DLX', '"
                + d(40) + "', '" + d(41) + "', '" + d(-5) + "', '" + d(31) + "', '09.30')");
            // The earlier clsDbUtil was closed, so a new one is opened for the second call.
            u = OpenUtil(f.ConnectionString(db));
            r = new clsCommonData().fnGetPartialInventoryData("H1", u, "HT", "STH", t.ToString("yyyy/MM/dd"));
            u.wsCloseConnection();
            // ROOMS comes back as text, so it is compared with "10", the free count for night 40
            // with no positions.
            Assert.Contains(r.Rows.Cast<DataRow>(), row => (string)row["STATUS_DT"] == t.AddDays(40).ToString("yyyy/MM/dd") && (string)row["ROOMS"] == "10");
        }

        [Fact]
        public async System.Threading.Tasks.Task PartialInventoryData_ConnectedRoomTypesCountTheirOwnRooms_OnEveryNight_InAllThreeBuilds()
        {
            string db = f.NewDatabase("cmcore");
            DateTime t = DateTime.Today;
            Func<int, string> d = n => t.AddDays(n).ToString("MM/dd/yyyy");
            Func<int, string> y = n => t.AddDays(n).ToString("yyyy/MM/dd");
            // H1 sells from its own rooms, H2 through the channel's block; in both, rooms 101 (DLX) and 102 (STD) share connect id 5.
            foreach (string c in new[] { "H1", "H2" })
            {
                // Both companies set CONNECT_IND 4, and only H2 sets J_IND 1; that is how H2 sells
                // through the channel's block.
                f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, N6_IND, CONNECT_IND, J_IND) VALUES ('" + c + "', 0, 4, " + (c == "H2" ? 1 : 0) + ")");
                f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS) VALUES ('" + c + "', 'DLX', 10), ('" + c + "', 'STD', 4)");
                f.Exec(db, "INSERT INTO FO_ROOM (COMPANY_ID, ROOM_NO, ROOM_TY_ID, CONNECT_ID) VALUES ('" + c + "', '101', 'DLX', '5'), ('" + c + "', '102', 'STD', '5')");
                f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, INT_HOTEL_ID, CM_ID, A_IND, O1_IND, T1_IND) VALUES ('" + c + "', 'HT', 'STH', 1, 0, 0)");
                f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RM_TY, A_ID, A_IND) VALUES ('" + c + "', 'HT', 'STH', 'DLX', 'DBL', 1), ('" + c + "', 'HT', 'STH', 'STD', 'SGL', 1)");
                // A blocked booking (status 9) for nights 0 to 2 on room 101, whose earlier version was for last week.
                f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('" + c + "', 601, 9, 'DLX', '" + d(0) + "', '" + d(2) + "', '" + DateTime.Now.AddMinutes(5).ToString("MM/dd/yyyy HH:mm:ss") + "')");
                // This earlier version covers nights nine to seven days ago, all before the range
                // asked for.
                f.Exec(db, "INSERT INTO FO_RESERVE1 (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT, BLOCK_ROOM_NO) VALUES ('" + c + "', 601, 1, 'DLX', '" + d(-9) + "', '" + d(-7) + "', '" + d(-9) + "', '101')");
            }
            Pos(db, "H1", d(0), "DLX", "A", "I", 2, "NULL", "NULL");
            Pos(db, "H1", d(0), "STD", "A", "I", 1, "NULL", "NULL");
            Pos(db, "H1", d(2), "DLX", "A", " ", 1, "NULL", "NULL");
            // The travel agent and the block are seeded for H2 only, so H1's figures come from its
            // own positions.
            f.Exec(db, "INSERT INTO FO_TRV_AGENT (COMPANY_ID, TRV_AGENT_ID, TRV_AGENT_NM, PARTY_TY_ID) VALUES ('H2', 'TA1', 'STH Channel', 'C')");
            f.Exec(db, "INSERT INTO FO_RM_BLK (COMPANY_ID, RM_BLK_NO, ROOM_TY_ID, RATE_TY_ID, TRV_AGENT_ID, STATUS_IND, BLK_TYPE, FR_DT, TO_DT) VALUES ('H2', 1, 'DLX', 'BAR', 'TA1', 1, 1, '" + d(0) + "', '" + d(2) + "')");
            f.Exec(db, "INSERT INTO FO_RM_BLK_POS (COMPANY_ID, RM_BLK_NO, ROOM_TY_ID, STATUS_DT, ROOM, TRN_TYPE) VALUES ('H2', 1, 'DLX', '" + d(1) + "', 3, 0)");
            // For H1: night 0 is DLX 10 - 2 = 8 and STD 4 - 1 = 3, night 1 has no positions so DLX
            // is 10 and STD 4, and night 2 is DLX 10 - 1 = 9. For H2, DLX on night 1 is the
            // block's 3 rooms, and the other listed nights are 0.
            var want = new Dictionary<string, string[]>
            {
                ["H1"] = new[] { y(0) + " DLX 8", y(0) + " STD 3", y(1) + " DLX 10", y(1) + " STD 4", y(2) + " DLX 9" },
                ["H2"] = new[] { y(0) + " DLX 0", y(0) + " STD 0", y(1) + " DLX 3", y(2) + " DLX 0", y(2) + " STD 0" },
            };
            foreach (string c in want.Keys)
            {
                // Each company gets its own clsDbUtil, which all three builds share before it is
                // closed.
                clsDbUtil u = OpenUtil(f.ConnectionString(db));
                // The same inputs go through the plain build, the _NEW build and the awaited async
                // build; the last two also take an open SqlConnection.
                var builds = new List<DataTable> { new clsCommonData().fnGetPartialInventoryData(c, u, "HT", "STH", y(0)) };
                using (var con = new SqlConnection(f.ConnectionString(db)))
                {
                    con.Open();
                    builds.Add(new clsCommonData().fnGetPartialInventoryDataAsync_NEW(c, u, "HT", "STH", y(0), con));
                    builds.Add(await new clsCommonData().fnGetPartialInventoryDataAsync(c, u, "HT", "STH", y(0), con));
                }
                u.wsCloseConnection();
                foreach (DataTable r in builds)
                    Assert.Equal(want[c], r.Rows.Cast<DataRow>().Select(row => row["STATUS_DT"] + " " + row["ROOM_TY_ID"] + " " + row["ROOMS"]).OrderBy(x => x).ToArray());
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task PostFendavex_ReleasesTheConnection_WhenTheReplyIsNotOk()
        {
            // The endpoint answers every post with "<Ack/>" and has Fail set to 202; per the test
            // name, that reply is not OK.
            using (var ep = new Support.HttpEndpoint(b => "<Ack/>") { Fail = 202 })
            {
                // With one connection to the host, the second post waits until the first reply is closed.
                System.Net.ServicePointManager.FindServicePoint(new Uri(ep.Url)).ConnectionLimit = 1;
                var cd = new clsCommonData();
                // Both posts run on a pool thread. With a limit of one connection, the second post
                // can start only after the first reply has been released.
                var posts = System.Threading.Tasks.Task.Run(() => cd.wHttpPostFENDAVEX(ep.Url, "<A/>") + cd.wHttpPostFENDAVEX(ep.Url, "<B/>"));
                // If the first reply were held, the second post would block, the 20-second delay
                // would finish first, and this assertion would fail.
                Assert.Same(posts, await System.Threading.Tasks.Task.WhenAny(posts, System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(20))));
                // Each reply that is not OK yields an empty string, so the joined result is empty.
                Assert.Equal("", await posts);
                // Two recorded posts show that the second request actually reached the endpoint.
                Assert.Equal(2, ep.Posts.Count);
            }
        }
    }
}
