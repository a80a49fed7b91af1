/*
 * Checks that clsPostIxtenix and clsRoomPriceGenie read queued reservation markers from
 * ZACRSM0001, build the payload from reservation, guest and rate tables, and POST it to the URL in
 * ZZINTM0102. Property seeds one hotel with one queued reservation for a given interface and
 * status. Tests then call fnPostResData and inspect what rx captured and what is left in the
 * queue. The Ixtenix tests read JSON; the RoomPriceGenie tests read OTA XML with WS-Security
 * credentials, and call the async method through .Result or .Wait().
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using ChannelManagerLib.Ixtenix;
using ChannelManagerLib.RoomPriceGenie;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Ixtenix (clsPostIxtenix.fnPostResData) and RoomPriceGenie (clsRoomPriceGenie.fnPostResData): the reservations queued in
    // ZACRSM0001 go to the interface's POST_RES_URL (here the channel-manager stand-in) and leave the queue.
    [Collection("sql")]
    public class IxtenixRpgTests : IDisposable
    {
        private readonly SqlServerFixture f;
        /// <summary>
        /// rx records the body of each POST it receives; xUnit builds a new class instance per
        /// test, so Dispose releases it after every test.
        /// </summary>
        private readonly ChannelManagerStandIn rx = new ChannelManagerStandIn();
        public IxtenixRpgTests(SqlServerFixture f) { this.f = f; }
        public void Dispose() => rx.Dispose();

        /// <summary>
        /// MM/dd/yyyy is the format used for the date literals in the seed SQL.
        /// </summary>
        private static string D(DateTime d) => d.ToString("MM/dd/yyyy");

        // Hotel H1 (interface hotel code HX1) with guest John Doe and reservation 9001: DLX/BAR, 2 adults, from
        // tomorrow for two nights at 2500, queued as changed (T_TY 06) with the status st.
        private string Property(string iface, int st)
        {
            string db = f.NewDatabase("ixt");
            DateTime t = DateTime.Today;
            // LOC_SEQ_NO 7 links the company to the MST_UTC row with offset +00:00.
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, LOC_SEQ_NO) VALUES ('H1', 7)");
            f.Exec(db, "INSERT INTO MST_UTC (LOC_SEQ_NO, UTC_TM) VALUES (7, '+00:00')");
            f.Exec(db, "INSERT INTO MST_INST_CONT (C1_IND, J1_IND) VALUES (0, 0)");
            // Active settings (A_IND 1) for the interface, with POST_RES_URL pointing at rx under
            // "<iface>/reservations"; the user and password show up in the RoomPriceGenie header.
            f.Exec(db, "INSERT INTO ZZINTM0102 (COMPANY_ID, HOTEL_CODE, INTERFACE_ID, A_IND, POST_RES_URL, API_USR_ID, API_PWD, REQUESTER_ID) VALUES ('H1', 'HX1', '"
                + iface + "', 1, '" + rx.Url + iface + "/reservations', 'apiuser', 'apipwd', 'REQ1')");
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, ROOM_TY_NM) VALUES ('H1', 'DLX', 'Deluxe')");
            f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID, RATE_TY_NM) VALUES ('H1', 'BAR', 'Best rate')");
            // Currency 'RS' carries ISO code INR, which is what the payloads show as currency.
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3) VALUES ('RS', 'INR')");
            // ISO_CD2 'IN' is what appears as the guest's country_code.
            f.Exec(db, "INSERT INTO MST_COUNTRY (COUNTRY_ID, COUNTRY_NM, ISO_CD2) VALUES ('IND', 'India', 'IN')");
            f.Exec(db, "INSERT INTO FO_GUEST (COMPANY_ID, GUEST_ID, O1_NM, P1_NM, GEND_ID, COUNTRY_ID, EMAIL, RES_TEL, AAA_IND, BB_IND, CC_IND) VALUES ('H1', 'G1', 'John', 'Doe', 'M', 'IND', 'john@doe.test', '555', 0, 0, 0)");
            // RESERVE_STATUS is 9 only when st is 9 and otherwise 1, so the no-show test must
            // update the status itself.
            f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, R_NO, RESERVE_NO, RESERVE_STATUS, GUEST_ID, GUEST1_TITLE_ID, C2_N1, C2_N2, ROOM_TY_ID, RATE_TY_ID, TARIFF, CURRENCY_ID, ADULT, CHILD, PAX, RESERVE_ROOMS, "
                + "ARRIVAL_DT, DEPARTURE_DT, RESERVE_DT, RESERVE_TM, UPDATE_DT, RESERVE_BY, UPDATE_BY, SP_MESSAGE, O_NM, GUEST_PARTY_NM, DEPOSIT_AMT) VALUES ('H1', 9001, 9001, " + (st == 9 ? 9 : 1)
                + ", 'G1', 'MR', 'John', 'Doe', 'DLX', 'BAR', 2500, 'RS', 2, 0, 2, 1, '" + D(t.AddDays(1)) + "', '" + D(t.AddDays(3)) + "', '" + D(t) + "', '10.30', '" + D(t) + "', 'ADM', 'ADM', 'Late arrival', '', '', 0)");
            f.Exec(db, "INSERT INTO FO_RESERVE_DET (COMPANY_ID, RESERVE_NO, GUEST_SNO, G_ID, GUEST_TITLE_ID, C2_N1, C2_N2) VALUES ('H1', 9001, 1, 'G1', 'MR', 'John', 'Doe')");
            // The queue marker is T_TY '06' for reservation 9001, with R_S set to st.
            f.Exec(db, "INSERT INTO ZACRSM0001 (COMPANY_ID, T_TY, S_NO, G_N, R_N, R_S, U_BY, U_DT) VALUES ('H1', '06', 1, 9001, 9001, " + st + ", 'ADM', '" + D(t) + "')");
            return db;
        }

        /// <summary>
        /// Rows are ordered by T_TY so that index 0 is stable when several marker types exist.
        /// </summary>
        private DataTable Queue(string db) => f.Query(db, "SELECT T_TY, G_N, R_S FROM ZACRSM0001 ORDER BY T_TY");

        [Fact]
        public void Ixtenix_PostsTheQueuedReservationAsJson_AndTakesItOffTheQueue()
        {
            string db = Property("IXTENIX", 1);
            // A second room of the booking, for guest Jane Roe on another phone.
            f.Exec(db, "INSERT INTO FO_GUEST (COMPANY_ID, GUEST_ID, O1_NM, P1_NM, GEND_ID, COUNTRY_ID, EMAIL, RES_TEL, AAA_IND, BB_IND, CC_IND) VALUES ('H1', 'G2', 'Jane', 'Roe', 'F', 'IND', 'jane@roe.test', '777', 0, 0, 0)");
            // Same R_NO 9001 but RESERVE_NO 9002, so the test expects it as a second rooms_stay
            // entry of one booking.
            f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, R_NO, RESERVE_NO, RESERVE_STATUS, GUEST_ID, ROOM_TY_ID, RATE_TY_ID, TARIFF, CURRENCY_ID, ADULT, CHILD, RESERVE_ROOMS, ARRIVAL_DT, DEPARTURE_DT) VALUES ('H1', 9001, 9002, 1, 'G2', 'DLX', 'BAR', 2500, 'RS', 1, 0, 1, '"
                + D(DateTime.Today.AddDays(1)) + "', '" + D(DateTime.Today.AddDays(3)) + "')");
            // The rate's tariff is tax-inclusive.
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, A5_ID) VALUES ('H1', 'DLX', 'BAR', 'RS', '"
                + DateTime.Today.ToString("yyMMdd") + "', '" + DateTime.Today.AddDays(30).ToString("yyMMdd") + "', '1')");
            // LocConStr must be set before the call, since it is the only place the connection
            // string is given.
            string r = new clsPostIxtenix { LocConStr = f.ConnectionString(db) }.fnPostResData("H1", "IXTENIX", "HX1", false);

            Assert.StartsWith("Success:- ", r);
            // Exactly one POST, whose body is a JSON array holding one booking.
            var res = (JObject)JArray.Parse(rx.Posts().Single()).Single();
            Assert.Equal("book", (string)res["booking_status"]);
            Assert.Equal("9001", (string)res["booking_id"]);
            Assert.Equal("HX1", (string)res["hotel_id"]);
            Assert.Equal("Late arrival", (string)res["booking_comment"]);
            // Rooms come in reservation order, each with its own guest's surname and phone.
            Assert.Equal(new[] { "Doe 555", "Roe 777" }, res["rooms_stay"].Select(s => (string)s["primary_guest"]["last_name"] + " " + (string)s["primary_guest"]["phone"]));
            var stay = (JObject)res["rooms_stay"][0];
            Assert.Equal("DLX", (string)stay["room_code"]);
            Assert.Equal("BAR", (string)stay["rate_code"]);
            Assert.Equal(DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), (string)stay["arrival"]);
            Assert.Equal(2, (int)stay["occupancy"]["adults"]);
            Assert.Equal("Doe", (string)stay["primary_guest"]["last_name"]);
            Assert.Equal("IN", (string)stay["primary_guest"]["address"]["country_code"]);
            // One price per night for the two nights, at the flat 2500 with two decimals, in the
            // ISO currency.
            Assert.Equal(new[] { "2500.00 INR", "2500.00 INR" }, stay["prices"].Select(p => (string)p["sell_rate"] + " " + (string)p["currency"]));

            // After posting, the queue holds a single '05' marker for 9001 in place of the '06'
            // row.
            DataTable q = Queue(db);
            Assert.Single(q.Rows);
            Assert.Equal("05", q.Rows[0]["T_TY"]);
            Assert.Equal(9001L, Convert.ToInt64(q.Rows[0]["G_N"]));
        }

        [Fact]
        public void Ixtenix_StatusFollowsTheMarkerHistoryAndStay()
        {
            // With status 9, the first post is expected to send "cancel".
            string db = Property("IXTENIX", 9);
            string cs = f.ConnectionString(db);
            var ixt = new clsPostIxtenix { LocConStr = cs };
            ixt.fnPostResData("H1", "IXTENIX", "HX1", false);

            // An earlier version of the booking makes it an amendment; a guest in house makes it in-house.
            f.Exec(db, "UPDATE FO_RESERVE SET RESERVE_STATUS = 1");
            // A prior version in FO_RESERVE1 turns the next post into "modify".
            f.Exec(db, "INSERT INTO FO_RESERVE1 (COMPANY_ID, R_NO, RESERVE_NO, RESERVE_STATUS, UPDATE_DT) VALUES ('H1', 9001, 9001, 1, '" + D(DateTime.Today) + "')");
            // Each post consumes the '06' marker, so it is queued again before every call.
            f.Exec(db, "INSERT INTO ZACRSM0001 (COMPANY_ID, T_TY, G_N, R_S) VALUES ('H1', '06', 9001, 1)");
            ixt.fnPostResData("H1", "IXTENIX", "HX1", false);
            // Registration 77 checks the guest into room 101, so the next post reports "In-house"
            // with that room.
            f.Exec(db, "INSERT INTO FO_CHECKIN (COMPANY_ID, REG_NO, R_NO, RESERVE_NO, STATUS_IND, GUEST_ID, ROOM_NO, ROOM_TY_ID, RATE_TY_ID, TARIFF, CURRENCY_ID, ADULT, CHILD, ARRIVAL_DT, DEPARTURE_DT) "
                + "VALUES ('H1', 77, 9001, 9001, 1, 'G1', '101', 'DLX', 'BAR', 2500, 'RS', 2, 0, '" + D(DateTime.Today) + "', '" + D(DateTime.Today.AddDays(2)) + "')");
            f.Exec(db, "INSERT INTO ZACRSM0001 (COMPANY_ID, T_TY, G_N, R_S) VALUES ('H1', '06', 9001, 1)");
            ixt.fnPostResData("H1", "IXTENIX", "HX1", false);
            // The check-out marker carries the registration number.
            f.Exec(db, "INSERT INTO ZACRSM0001 (COMPANY_ID, T_TY, G_N, R_S) VALUES ('H1', '04', 77, 1)");
            // The '04' marker for registration 77 produces "Check-out" with room 101.
            ixt.fnPostResData("H1", "IXTENIX", "HX1", false);

            List<JObject> sent = rx.Posts().Select(p => (JObject)JArray.Parse(p).Single()).ToList();
            // One POST per call, in call order.
            Assert.Equal(new[] { "cancel", "modify", "In-house", "Check-out" }, sent.Select(s => (string)s["booking_status"]));
            Assert.Equal("101", (string)sent[2]["rooms_stay"][0]["room_no"]);
            Assert.Equal("101", (string)sent[3]["rooms_stay"][0]["room_no"]);
        }

        [Fact]
        public void Ixtenix_NightlyTariffRowsPriceTheStay_AndNothingGoesWithoutSettingsOrQueue()
        {
            string db = Property("IXTENIX", 1);
            // Nightly tariff rows for the two nights (2600 and 2700) take the place of the flat
            // 2500 in the prices.
            f.Exec(db, "INSERT INTO AAFO0M0018 (COMPANY_ID, R_NO, T_DT, T_PX, T_TR) VALUES ('H1', 9001, '" + D(DateTime.Today.AddDays(1)) + "', 2, 2600)");
            f.Exec(db, "INSERT INTO AAFO0M0018 (COMPANY_ID, R_NO, T_DT, T_PX, T_TR) VALUES ('H1', 9001, '" + D(DateTime.Today.AddDays(2)) + "', 2, 2700)");
            var ixt = new clsPostIxtenix { LocConStr = f.ConnectionString(db) };

            // Hotel code OTHER matches no settings row, so nothing is sent.
            Assert.Equal("Ixtenix Interface settings not available", ixt.fnPostResData("H1", "IXTENIX", "OTHER", false));
            // With no URL set yet nothing goes, and the booking stays queued until one is.
            f.Exec(db, "UPDATE ZZINTM0102 SET POST_RES_URL = ''");
            // An empty URL returns an error and leaves the '06' marker queued.
            Assert.Equal("Error:- Post Url should not be empty", ixt.fnPostResData("H1", "IXTENIX", "HX1", false));
            f.Exec(db, "UPDATE ZZINTM0102 SET POST_RES_URL = '" + rx.Url + "IXTENIX/reservations'");
            // With the URL back, the queued booking goes out.
            ixt.fnPostResData("H1", "IXTENIX", "HX1", false);
            // The queue is now empty, so a further call reports that no reservation is available.
            Assert.Equal("Reservation not available", ixt.fnPostResData("H1", "IXTENIX", "HX1", false));

            // Single() proves that only the successful call reached rx.
            var stay = JArray.Parse(rx.Posts().Single())[0]["rooms_stay"][0];
            Assert.Equal(new[] { "2600.00", "2700.00" }, stay["prices"].Select(p => (string)p["sell_rate"]));
        }

        [Fact]
        public void RoomPriceGenie_PostsTheQueuedReservationAsOtaResNotif_AndTakesItOffTheQueue()
        {
            string db = Property("RPG", 1);
            // The "&" checks that the password is XML-escaped; InnerText returns it unescaped.
            f.Exec(db, "UPDATE ZZINTM0102 SET API_PWD = 'api&pwd'");
            // fnPostResData returns a Task<string>, and .Result blocks until the post completes.
            string r = new clsRoomPriceGenie { LocConStr = f.ConnectionString(db) }.fnPostResData("H1", "RPG", "HX1", false).Result;

            Assert.Equal("Reservation posted successfully", r);
            var doc = new XmlDocument();
            doc.LoadXml(rx.Posts().Single());
            var ns = new XmlNamespaceManager(doc.NameTable);
            // Prefixes for the OTA 2003/05 namespace and the WS-Security extension used in the
            // header.
            ns.AddNamespace("o", "http://www.opentravel.org/OTA/2003/05");
            ns.AddNamespace("w", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            Assert.Equal("apiuser", doc.SelectSingleNode("//w:Username", ns).InnerText);
            Assert.Equal("api&pwd", doc.SelectSingleNode("//w:Password", ns).InnerText);
            var res = (XmlElement)doc.SelectSingleNode("//o:OTA_HotelResNotifRQ/o:HotelReservations/o:HotelReservation", ns);
            Assert.Equal("Reserved", res.GetAttribute("ResStatus"));
            Assert.Equal("9001", ((XmlElement)res.SelectSingleNode("o:UniqueID", ns)).GetAttribute("ID"));
            var rate = (XmlElement)res.SelectSingleNode("o:RoomStays/o:RoomStay/o:RoomRates/o:RoomRate", ns);
            Assert.Equal("DLX", rate.GetAttribute("RoomTypeCode"));
            Assert.Equal("BAR", rate.GetAttribute("RatePlanCode"));
            // Two Rate elements, one per night.
            Assert.Equal(2, rate.SelectNodes("o:Rates/o:Rate", ns).Count);
            // 2 nights x 2500 = 5000.00 after tax.
            Assert.Equal("5000.00", ((XmlElement)res.SelectSingleNode("o:ResGlobalInfo/o:Total", ns)).GetAttribute("AmountAfterTax"));
            Assert.Equal("HX1", ((XmlElement)res.SelectSingleNode("o:ResGlobalInfo/o:BasicPropertyInfo", ns)).GetAttribute("HotelCode"));
            Assert.Equal("Doe", res.SelectSingleNode("o:ResGuests/o:ResGuest//o:Surname", ns).InnerText);

            DataTable q = Queue(db);
            Assert.Single(q.Rows);
            Assert.Equal("05", q.Rows[0]["T_TY"]);
            // A successful post is expected to stamp FIRST_RSV_SYNC_DT on the company.
            Assert.NotEqual(DBNull.Value, f.Scalar(db, "SELECT FIRST_RSV_SYNC_DT FROM MST_COMPANY WHERE COMPANY_ID = 'H1'"));
        }

        [Fact]
        public void RoomPriceGenie_CancelledBookingIsSentCancelled_AndNoSettingsIsSaid()
        {
            string db = Property("RPG", 9);
            var rpg = new clsRoomPriceGenie { LocConStr = f.ConnectionString(db) };
            rpg.fnPostResData("H1", "RPG", "HX1", false).Wait();
            var doc = new XmlDocument();
            doc.LoadXml(rx.Posts().Single());
            var res = (XmlElement)doc.GetElementsByTagName("HotelReservation", "http://www.opentravel.org/OTA/2003/05")[0];
            Assert.Equal("Cancelled", res.GetAttribute("ResStatus"));
            // The cancelled booking's '06' marker is removed once posted.
            Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM ZACRSM0001 WHERE T_TY = '06'")));

            // With A_IND 0 the settings row no longer counts.
            f.Exec(db, "UPDATE ZZINTM0102 SET A_IND = 0");
            Assert.Equal("Room Price Genie Interface Settings not available", rpg.fnPostResData("H1", "RPG", "HX1", false).Result);
        }

        [Fact]
        public void RoomPriceGenie_NoShowIsSent_AndStaysQueuedWhileThePostFails()
        {
            string db = Property("RPG", 8);
            f.Exec(db, "UPDATE FO_RESERVE SET RESERVE_STATUS = 8");
            // Binding to port 0 obtains a free port, and stopping the listener leaves nothing
            // listening there, so the POST fails.
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            f.Exec(db, "UPDATE ZZINTM0102 SET POST_RES_URL = 'http://" + l.LocalEndpoint + "/RPG/reservations'");
            l.Stop();
            var rpg = new clsRoomPriceGenie { LocConStr = f.ConnectionString(db) };
            rpg.fnPostResData("H1", "RPG", "HX1", false).Wait();
            // A failed post keeps the '06' marker queued for a later try.
            Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM ZACRSM0001 WHERE T_TY = '06'")));

            f.Exec(db, "UPDATE ZZINTM0102 SET POST_RES_URL = '" + rx.Url + "RPG/reservations'");
            // Retrying against rx succeeds and clears the marker.
            rpg.fnPostResData("H1", "RPG", "HX1", false).Wait();
            var doc = new XmlDocument();
            doc.LoadXml(rx.Posts().Single());
            // RESERVE_STATUS 8 is sent as ResStatus "No-show".
            Assert.Equal("No-show", ((XmlElement)doc.GetElementsByTagName("HotelReservation", "http://www.opentravel.org/OTA/2003/05")[0]).GetAttribute("ResStatus"));
            Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM ZACRSM0001 WHERE T_TY = '06'")));
        }
    }
}
