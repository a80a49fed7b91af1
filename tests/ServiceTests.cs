/*
 * Drives Service1 end to end. Each test seeds a fresh central database and, where needed, a
 * property database, writes wins.xml and queues channel files through ch. It then calls the
 * service's private timer handlers by reflection rather than waiting for its timers. Results are
 * read back from what ch recorded, as posted bodies and delivered files, and from the event log
 * files written under logDir. NewService backdates the run marks so every gate is open on the
 * first call, and because wins.xml sits in the shared base directory, each test rewrites it before
 * ticking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Timers;
using RennoLio;
using Xunit;

namespace Tests
{
    // The service (RennoLio, Service1): start, STH fetch, STM pull, RTR pull, partial and full
    // inventory, driven through its own timer handlers against the SQL Server and channel-manager stand-ins; and the
    // GDS posting entries of CommonFunction that run the same inventory and rate classes for one property.
    [Collection("sql")]
    public class ServiceTests : IDisposable
    {
        private readonly SqlServerFixture f;
        /// <summary>
        /// A fresh folder per test instance, so the numbered log files that Log reads belong to
        /// this test alone; Dispose deletes it.
        /// </summary>
        private readonly string logDir = Path.Combine(Path.GetTempPath(), "svclog-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        /// <summary>
        /// Kept so Dispose can restore the variable the constructor overrides, including null when
        /// it was unset.
        /// </summary>
        private readonly string oldLogType = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with empty queues and
        /// posts.
        /// </summary>
        private readonly ChannelManagerStandIn ch = new ChannelManagerStandIn();

        public ServiceTests(SqlServerFixture f)
        {
            this.f = f;
            // Mono writes each EventLog entry as a file under <dir>/RennoLioLog/.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + logDir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", oldLogType);
            ch.Dispose();
            // Directory.Delete throws DirectoryNotFoundException, an IOException, when the folder
            // was never created; that case is ignored.
            try { Directory.Delete(logDir, true); } catch (IOException) { }
        }

        // wins.xml beside the program (here the test assembly) names the central database and the hotel system's POSTURL.
        private void Wins(string central, string stop = "0", string server = null, string post = null)
        {
            // The values are concatenated without XML escaping. server defaults to the fixture's
            // server, and an empty string leaves SNM empty. post defaults to ch's PMS/Receive
            // path, the one tests read back with Posts("PMS/Receive"). STOP_INVENTORY takes stop.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wins.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><WINS><SERVER><SNM>" + (server ?? f.Server) + "</SNM><DNM>" + central + "</DNM><USR>sa</USR><PWD>sa</PWD>"
                + "<POSTURL>" + (post ?? ch.Url + "PMS/Receive") + "</POSTURL><PARTIAL_INV_INTERVAL>1</PARTIAL_INV_INTERVAL><STOP_INVENTORY>" + stop + "</STOP_INVENTORY></SERVER></WINS>");
        }

        // A central YYINTM0100 row for property prop (hotel code hotel, channel cm) whose own database is db.
        private void Central(string central, string prop, string hotel, string cm, string db)
        {
            // INT_HOTEL_ID and CM_HOTEL_ID both get hotel, the login is sa/sa and A_IND is 1. DB_N
            // may name a database that does not exist, as the failing-property test does with "no
            // such db".
            f.Exec(central, "INSERT INTO YYINTM0100 (COMPANY_ID, WIN_PROP_ID, INT_HOTEL_ID, CM_HOTEL_ID, CM_ID, SR_N, DB_N, US_ID, US_PS, A_IND) VALUES ('WS', '"
                + prop + "', '" + hotel + "', '" + hotel + "', '" + cm + "', '" + f.Server + "', '" + db + "', 'sa', 'sa', 1)");
        }

        // A property fetching its bookings from channel cm at url: its central row, account and RS endpoint.
        private void Fetching(string central, string db, string prop, string hotel, string cm, string url)
        {
            // The central row goes to central, while the account and the RS endpoint go to db,
            // which may be the central database itself.
            Central(central, prop, hotel, cm, db);
            Account(db, prop, hotel, cm);
            Url(db, prop, hotel, cm, "RS", url);
        }

        // The property's account for channel cm (booking fetch on) and its endpoint for method meth.
        private void Account(string db, string prop, string hotel, string cm)
        {
            // A_ID is set to the hotel code, and RES_IND, A_IND and INV_IND are all 1. The STM
            // test adds a second row by hand with A_ID S201 and queues that account's file under
            // S201.
            f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, INT_HOTEL_ID, CM_ID, A_ID, G_USR, G_PWD, RES_IND, A_IND, INV_IND, O1_IND, T1_IND, ID_CONTEXT) VALUES ('"
                + prop + "', '" + hotel + "', '" + cm + "', '" + hotel + "', 'usr', 'pwd', 1, 1, 1, 0, 0, 'CTX')");
        }

        private void Url(string db, string prop, string hotel, string cm, string meth, string url)
        {
            // meth is RS for the booking fetch address, and RI or RT for the inventory and rate
            // addresses that Property registers.
            f.Exec(db, "INSERT INTO YYINTM0102 (COMPANY_ID, INT_HOTEL_ID, CM_ID, I_METH, I_URL, A_IND) VALUES ('" + prop + "', '" + hotel + "', '" + cm + "', '" + meth + "', '" + url + "', 1)");
        }

        private static Service1 NewService()
        {
            var svc = new Service1();
            // Each gate opens when its interval has passed since the last run; the marks say that was a day ago.
            foreach (string mark in new[] { "Xsystmr", "XsystmrStm", "XsystmrChmgr", "XsystmrInv", "XsystmrInvFull" })
                typeof(Service1).GetField(mark, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(svc, -86400.0);
            return svc;
        }

        private static void Tick(Service1 svc, string handler)
        {
            // Handlers take (sender, args), so two nulls are passed. An exception thrown inside
            // arrives wrapped in TargetInvocationException and fails the test.
            typeof(Service1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(svc, new object[] { null, null });
        }

        /// <summary>
        /// Timer resolves to System.Timers.Timer, the only Timer among the imported namespaces.
        /// </summary>
        private static Timer TimerOf(Service1 svc, string name) => (Timer)typeof(Service1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(svc);

        // The messages the service wrote to its event log, oldest first.
        private List<string> Log()
        {
            string dir = Path.Combine(logDir, "RennoLioLog");
            if (!Directory.Exists(dir)) return new List<string>();
            // Files are named by number, so they are ordered as integers: 2.log comes before
            // 10.log, which string order would reverse. Each message is the text after the
            // ReplacementStrings: line, trimmed.
            return Directory.GetFiles(dir, "*.log").OrderBy(p => int.Parse(Path.GetFileNameWithoutExtension(p)))
                .Select(p => File.ReadAllText(p)).Select(t => t.Substring(t.IndexOf("ReplacementStrings:", StringComparison.Ordinal)).Split(new[] { '\n' }, 2)[1].Trim()).ToList();
        }

        [Fact]
        public void Start_LogsAndChecksTheConfiguration_AndStartsEveryTimer()
        {
            string central = f.NewDatabase("svc");
            Wins(central);
            var svc = new Service1();
            try
            {
                // OnStart takes the service arguments; an empty array stands for none.
                typeof(Service1).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(svc, new object[] { new string[0] });
                Assert.Equal(new[] { "Service Started", "Basic Requirement Process is finished" }, Log());
                foreach (string t in new[] { "timer1", "timer2", "timerInv", "timerInvFull" }) Assert.True(TimerOf(svc, t).Enabled, t);
                // timerInvFull runs every 30000 ms, that is, every 30 seconds.
                Assert.Equal(30000, TimerOf(svc, "timerInvFull").Interval);
            }
            finally
            {
                // The timers are stopped in finally so they cannot fire their handlers after the
                // test, even when an assertion failed.
                foreach (string t in new[] { "timer1", "timer2", "timerInv", "timerInvFull" }) TimerOf(svc, t).Stop();
            }
        }

        [Fact]
        public void StartWithoutServerSettings_IsLogged()
        {
            string central = f.NewDatabase("svc");
            // server: "" writes an empty SNM, the missing setting that getPanel reports.
            Wins(central, server: "");
            var svc = NewService();
            // getPanel is called directly, without OnStart, and its only log message reports the
            // missing server.
            typeof(Service1).GetMethod("getPanel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(svc, null);
            Assert.Equal(new[] { "Server Setting Problem" }, Log());

            // A booking fetch while the settings are missing does nothing; once they are back, the next one runs.
            Fetching(central, central, "P1", "H100", "STH", ch.Url + "STH/fetch");
            ch.Queue("STH", "H100", "001.xml", string.Format(SthBooking, "BK1001"));
            Tick(svc, "OnElapsedTime");
            Assert.Empty(ch.Posts("PMS/Receive"));
            // wins.xml is rewritten with the server in place, and the same service instance then
            // fetches again.
            Wins(central);
            TickAgain(svc);
            Assert.Contains("BK1001", ch.Posts("PMS/Receive").Single());
        }

        /// <summary>
        /// {0} takes the booking ID. The Commit status is acknowledged as booking_status New, as
        /// the first STH test checks.
        /// </summary>
        private const string SthBooking = "<OTA_HotelResNotifRQ ResStatus=\"Commit\"><HotelReservations><HotelReservation><UniqueID ID=\"{0}\" Type=\"14\"/></HotelReservation></HotelReservations></OTA_HotelResNotifRQ>";

        [Fact]
        public void SthFetch_ForwardsTheBookingAndAcknowledgesIt()
        {
            string central = f.NewDatabase("svc");
            Wins(central);
            Fetching(central, central, "P1", "H100", "STH", ch.Url + "STH/fetch");
            ch.Queue("STH", "H100", "001.xml", string.Format(SthBooking, "BK1001"));

            Tick(NewService(), "OnElapsedTime");

            Assert.Single(ch.Posts("PMS/Receive"));
            Assert.Contains("BK1001", ch.Posts("PMS/Receive")[0]);
            // The acknowledgement goes back, exactly once, to the same STH/fetch address the
            // booking was fetched from.
            string ack = ch.Posts("STH/fetch").Single();
            Assert.Contains("<hotel_id>H100</hotel_id><reservation_notif><id>BK1001</id><booking_status>New</booking_status><status>Success</status>", ack);
            // Delivered means the queued file is now found under delivered/ for that channel and
            // hotel.
            Assert.True(ch.Delivered("STH", "H100", "001.xml"));
        }

        // The next booking fetch of the same service, as if its 60 seconds had passed.
        private static void TickAgain(Service1 svc)
        {
            // Backdating the mark again, as NewService does, lets a second call on the same
            // instance fetch before 60 seconds have passed.
            typeof(Service1).GetField("Xsystmr", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(svc, -86400.0);
            Tick(svc, "OnElapsedTime");
        }

        [Fact]
        public void SthFetch_ModifyAndCancelAreAcknowledgedInTheirMode()
        {
            string central = f.NewDatabase("svc");
            Wins(central);
            Fetching(central, central, "P1", "H100", "STH", ch.Url + "STH/fetch");
            var svc = NewService();
            ch.Queue("STH", "H100", "001.xml", "<OTA_HotelResNotifRQ ResStatus=\"Modify\"><UniqueID ID=\"BK1\"/></OTA_HotelResNotifRQ>");
            Tick(svc, "OnElapsedTime");
            ch.Queue("STH", "H100", "002.xml", "<OTA_CancelRQ EchoToken=\"E2\"><UniqueID ID=\"BK2\"/></OTA_CancelRQ>");
            // The second file is queued only after the first tick, so each acknowledgement comes
            // from its own fetch, and Posts lists them in that order.
            TickAgain(svc);
            List<string> acks = ch.Posts("STH/fetch");
            Assert.Contains("<id>BK1</id><booking_status>Modify</booking_status>", acks[0]);
            Assert.Contains("<id>BK2</id><booking_status>Cancel</booking_status>", acks[1]);
        }

        [Fact]
        public void StmPull_ForwardsEachStatusListOfUndeliveredReservations()
        {
            string central = f.NewDatabase("svc");
            Wins(central);
            Fetching(central, central, "P2", "S200", "STM", ch.Url + "STM/pull");
            f.Exec(central, "UPDATE YYINTM0105 SET G_PWD = 'p&w<d'");   // XML characters in the password still give a well-formed pull
            ch.Queue("STM", "S200", "001.xml", "<HotelReservation xmlns=\"http://www.opentravel.org/OTA/2003/05\" ResStatus=\"Book\"><UniqueID ID=\"STM1\"/></HotelReservation>");
            ch.Queue("STM", "S200", "002.xml", "<HotelReservation xmlns=\"http://www.opentravel.org/OTA/2003/05\" ResStatus=\"Cancel\"><UniqueID ID=\"STM2\"/></HotelReservation>");
            // A second account of the property pulls its modified reservations too.
            f.Exec(central, "INSERT INTO YYINTM0105 (COMPANY_ID, INT_HOTEL_ID, CM_ID, A_ID, G_USR, G_PWD, RES_IND, A_IND, INV_IND, O1_IND, T1_IND, ID_CONTEXT) VALUES ('P2', 'S200', 'STM', 'S201', 'usr2', 'pwd', 1, 1, 1, 0, 0, 'CTX')");
            ch.Queue("STM", "S201", "003.xml", "<HotelReservation xmlns=\"http://www.opentravel.org/OTA/2003/05\" ResStatus=\"Modify\"><UniqueID ID=\"STM3\"/></HotelReservation>");

            Tick(NewService(), "OnElapsedTime");

            // All three reservations arrive in one tick: STM1 and STM2 from account S200 in file
            // order, then STM3 from account S201.
            List<string> fwd = ch.Posts("PMS/Receive");
            Assert.Equal(3, fwd.Count);
            Assert.Contains("STM1", fwd[0]);
            Assert.Contains("STM2", fwd[1]);
            Assert.Contains("STM3", fwd[2]);
            Assert.True(ch.Delivered("STM", "S200", "001.xml") && ch.Delivered("STM", "S200", "002.xml"));
        }

        [Fact]
        public void RtrPull_ForwardsTheReservationsList_AlsoAfterAnotherChannelsPass()
        {
            string central = f.NewDatabase("svc");
            Wins(central);
            // An STM property, in a database of its own, is visited first in the same tick.
            string stm = f.NewDatabase("svcprop");
            // P2's account and endpoint go to the stm database while P3's go to central, so the
            // tick moves between the two databases.
            Fetching(central, stm, "P2", "S200", "STM", ch.Url + "STM/pull");
            Fetching(central, central, "P3", "R300", "RTR", ch.Url + "RTR/pull");
            ch.Queue("RTR", "R300", "001.xml", "<HotelReservation ResStatus=\"Commit\"><UniqueID ID=\"RTR1\"/></HotelReservation>");

            Tick(NewService(), "OnElapsedTime");

            // Nothing is queued for S200, so the single forwarded body is RTR1.
            Assert.Contains("RTR1", ch.Posts("PMS/Receive").Single());
            Assert.True(ch.Delivered("RTR", "R300", "001.xml"));
        }

        // Property P1 (hotel code H1) on the channels cms, each posting its inventory (RI) and rates (RT) to <channel url>inv/<cm>;
        // room type DLX (10 rooms, channel code DBL), rate RACK (channel code BAR); a booking of 2 rooms for tonight changed
        // since the last partial push.
        private string Property(params string[] cms)
        {
            string db = f.NewDatabase("svcprop");
            DateTime today = DateTime.Today;
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, COMPANY_NM, LOC_SEQ_NO) VALUES ('P1', 'Hotel One', 7)");
            f.Exec(db, "INSERT INTO MST_UTC (LOC_SEQ_NO, UTC_TM) VALUES (7, '+00:00')");
            // CUR_DT is today, the same date LAST_INV_DT is later set to when the full push must
            // be held back.
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, CUR_DT, N6_IND, CONNECT_IND, J_IND, V18_IND) VALUES ('P1', '" + today.ToString("MM/dd/yyyy") + "', 0, 0, 0, 0)");
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS) VALUES ('P1', 'DLX', 10)");
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3) VALUES ('INR', 'INR')");
            f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID) VALUES ('P1', 'RACK')");
            // The tariff is dated yyMMdd from ten days back to thirty days ahead, so tonight falls
            // inside it, at 1500 single and 1800 double.
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, TAR_DOUBLE, TAR_TRIPLE, TAR_QUADR, EXTRA_ADULT, EXTRA_CHILD) VALUES ('P1', 'DLX', 'RACK', 'INR', '"
                + today.AddDays(-10).ToString("yyMMdd") + "', '" + today.AddDays(30).ToString("yyMMdd") + "', 1500, 1800, 0, 0, 0, 0)");
            foreach (string cm in cms)
            {
                // One YYINTM0101 row per channel, all under hotel code H1, with RES_MAX 3 and
                // currency INR.
                f.Exec(db, "INSERT INTO YYINTM0101 (COMPANY_ID, CM_ID, INT_HOTEL_ID, L_UID, RES_MAX, C_ID, A_IND) VALUES ('P1', '" + cm + "', 'H1', 'USR', 3, 'INR', 1)");
                Account(db, "P1", "H1", cm);
                Url(db, "P1", "H1", cm, "RI", ch.Url + "inv/" + cm);
                Url(db, "P1", "H1", cm, "RT", ch.Url + "rate/" + cm);
                f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, CM_ID, INT_HOTEL_ID, RM_TY, A_ID, A_IND) VALUES ('P1', '" + cm + "', 'H1', 'DLX', 'DBL', 1)");
                f.Exec(db, "INSERT INTO YYINTM0106 (COMPANY_ID, CM_ID, INT_HOTEL_ID, RATE_ID, A_ID, A_IND) VALUES ('P1', '" + cm + "', 'H1', 'RACK', 'BAR', 1)");
                // What the last push sent for tonight: all 10 rooms free.
                f.Exec(db, "INSERT INTO YYINTT0102 (COMPANY_ID, INT_HOTEL_ID, CM_ID, ROOM_TY, TRN_DT, BAL_RM, A_IND) VALUES ('P1', 'H1', '" + cm + "', 'DLX', '" + today.ToString("MM/dd/yyyy") + "', 10, 0)");
            }
            // UPDATE_DT is five minutes ahead of now, so it is later than any push time recorded
            // during the test.
            f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('P1', 501, 1, 'DLX', '"
                + today.ToString("MM/dd/yyyy") + "', '" + today.AddDays(1).ToString("MM/dd/yyyy") + "', '" + DateTime.Now.AddMinutes(5).ToString("MM/dd/yyyy HH:mm:ss") + "')");
            // Two DLX rooms are held tonight for reservation 501, leaving 8 of the 10 recorded as
            // free.
            f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, ROOMS, STATUS_IND, IN_OUT_IND, ROOM_RESERVE_NO, TRN_IND) VALUES ('P1', '"
                + today.ToString("MM/dd/yyyy") + "', 'DLX', 2, 'B', 'I', '501', 1)");
            return db;
        }

        [Fact]
        public void PartialInventory_ReachesEachChannelOfTheProperty()
        {
            string central = f.NewDatabase("svc");
            Wins(central);
            string db = Property("STH", "STM", "SNX", "CHM");
            // The central row names STH only, yet all four channels of P1 are expected to be
            // reached.
            Central(central, "P1", "H1", "STH", db);

            Tick(NewService(), "OnPartialInventory");

            // Each channel should get exactly one inventory post; the counts are joined into one
            // string so a failure shows all four.
            Assert.Equal("STH=1 STM=1 SNX=1 CHM=1", string.Join(" ", new[] { "STH", "STM", "SNX", "CHM" }.Select(cm => cm + "=" + ch.Posts("inv/" + cm).Count)));
        }

        [Fact]
        public void FullInventoryAndRates_ReachEachChannelOnceTheHotelDateMovesOn()
        {
            string central = f.NewDatabase("svc");
            Wins(central);
            string db = Property("STH", "STM", "SNX", "RTR");
            Central(central, "P1", "H1", "RTR", db);
            var svc = NewService();

            // A partial push the same day leaves the day's full push due.
            Tick(svc, "OnPartialInventory");
            Tick(svc, "OnFullInventory");

            // Worked count: one inventory post from the partial tick plus one from the full tick
            // gives 2, and only the full tick sends rates, giving 1.
            Assert.Equal("STH=2/1 STM=2/1 SNX=2/1 RTR=2/1", string.Join(" ", new[] { "STH", "STM", "SNX", "RTR" }.Select(cm => cm + "=" + ch.Posts("inv/" + cm).Count + "/" + ch.Posts("rate/" + cm).Count)));
        }

        [Fact]
        public void InventoryIsHeldBack_ByStopInventory_AndTheFullPushByAHotelDateAlreadySent()
        {
            string central = f.NewDatabase("svc");
            string db = Property("STH", "CHM");
            Central(central, "P1", "H1", "STH", db);
            // wins.xml is written after the rows, with STOP_INVENTORY 1, and both handlers then
            // run on new instances.
            Wins(central, stop: "1");
            Tick(NewService(), "OnPartialInventory");
            Tick(NewService(), "OnFullInventory");
            Assert.Empty(ch.Posts("inv/STH").Concat(ch.Posts("inv/CHM")));

            Wins(central);
            // Only STH gets today's LAST_INV_DT, so only its posts are checked; CHM is left as it
            // is.
            f.Exec(db, "UPDATE YYINTM0105 SET LAST_INV_DT = '" + DateTime.Today.ToString("MM/dd/yyyy") + "' WHERE CM_ID = 'STH'");
            Tick(NewService(), "OnFullInventory");
            Assert.Empty(ch.Posts("inv/STH").Concat(ch.Posts("rate/STH")));
        }

        [Fact]
        public void AFailingProperty_IsLogged_AndTheOthersStillRun()
        {
            // Binding port 0 yields a free port, and stopping the listener leaves nothing on it,
            // so calls to that address fail to connect.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            string closed = "127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string central = f.NewDatabase("svc");
            Wins(central);
            // Booking fetch: the first property's channel address answers nothing.
            Fetching(central, central, "P0", "H000", "STH", "http://" + closed + "/STH/fetch");
            Fetching(central, central, "P1", "H100", "STH", ch.Url + "STH/fetch");
            ch.Queue("STH", "H100", "001.xml", string.Format(SthBooking, "BK1"));
            Tick(NewService(), "OnElapsedTime");
            Assert.Contains(Log(), m => m.StartsWith("Post Error") && m.Contains("/STH/fetch"));
            Assert.Contains("BK1", ch.Posts("PMS/Receive").Single());

            // Forwarding: the hotel system answers nothing, so the booking is not acknowledged to the channel.
            string fwd = f.NewDatabase("svc");
            // A new central database keeps P0 and P1 out of this pass; only its POSTURL points at
            // the closed port.
            Wins(fwd, post: "http://" + closed + "/PMS/Receive");
            Fetching(fwd, fwd, "P2", "H200", "STH", ch.Url + "STH/fetch");
            ch.Queue("STH", "H200", "001.xml", string.Format(SthBooking, "BK2"));
            Tick(NewService(), "OnElapsedTime");
            Assert.Contains(Log(), m => m.StartsWith("Post Error") && m.Contains("/PMS/Receive"));
            // There is no acknowledgement for BK2 and its file stays queued, because the forward
            // failed.
            Assert.DoesNotContain(ch.Posts("STH/fetch"), a => a.Contains("BK2"));
            Assert.False(ch.Delivered("STH", "H200", "001.xml"));

            // Inventory: the server refuses the first property's login.
            string other = f.NewDatabase("svc");
            Wins(other);
            // P9 points at a database that does not exist, so the server refuses its login; the
            // log text is matched on "login failed".
            Central(other, "P9", "H9", "STH", "no such db");
            string db = Property("CHM");
            Central(other, "P1", "H1", "CHM", db);
            Tick(NewService(), "OnPartialInventory");
            Assert.Contains(Log(), m => m.Contains("login failed"));
            // P1 on CHM still gets its one inventory post in the same tick.
            Assert.Single(ch.Posts("inv/CHM"));
        }

        [Fact]
        public void GdsPosting_PushesInventoryAndRatesOfEachChannelOfTheProperty()
        {
            string db = Property("STH", "STM", "SNX", "CHM");
            string cs = f.ConnectionString(db);
            string[] cms = { "STH", "STM", "SNX", "CHM" };
            // The property database also serves as the central one in wins.xml.
            Wins(db);

            // With a third argument of 0, each channel gets one inventory post. A second call with
            // 1 adds a second post, and the rate call with 1 adds one rate post per channel.
            new CommonFunction.GDSInventory().fnInventoryPosting("P1", cs, 0);
            Assert.Equal("STH=1 STM=1 SNX=1 CHM=1", string.Join(" ", cms.Select(cm => cm + "=" + ch.Posts("inv/" + cm).Count)));
            new CommonFunction.GDSInventory().fnInventoryPosting("P1", cs, 1);
            new CommonFunction.GDSRateSync().fnRatePosting("P1", cs, 1);
            Assert.Equal("STH=2/1 STM=2/1 SNX=2/1 CHM=2/1", string.Join(" ", cms.Select(cm => cm + "=" + ch.Posts("inv/" + cm).Count + "/" + ch.Posts("rate/" + cm).Count)));
        }
    }
}
