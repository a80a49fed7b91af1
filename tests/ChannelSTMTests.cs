/*
 * Runs the STM channel code against a fresh SQL Server database for each test, and catches its
 * HTTP posts at a local endpoint. NewDb seeds one property, its room and rate mappings, and the
 * URLs that inventory and rate pushes post to. A test that checks posts must therefore start its
 * HttpEndpoint first and pass its Url in. Booking tests build OTA reservation messages with
 * Message, hand them to a new clsInterSTM from Inter, read the answer through Reply, and read back
 * the FO_RESERVE and FO_ROOM_POS rows. Inventory and rate tests drive GetInventorySTM and
 * GetRateMsgSTM, parse the captured posts with Availability and Rates, and check the marks and
 * stamps the code leaves for its next push.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using ChannelManagerLib;
using Tests.Support;
using Xunit;

namespace Tests
{
    // STM channel: reservations (clsInterSTM.crProcessBooking), inventory (GetInventorySTM), rates (GetRateMsgSTM),
    // the fetch request (clsInterSTM.xmlFetch_STMDR).
    [Collection("sql")]
    public class ChannelSTMTests
    {
        /// <summary>
        /// Messages built here declare this as their default namespace, and every XPath below binds
        /// it to the prefix "o", because unprefixed names in an XPath never match namespaced
        /// elements.
        /// </summary>
        private const string Ota = "http://www.opentravel.org/OTA/2003/05";
        /// <summary>
        /// Shared through the "sql" xUnit collection, so tests in that collection don't run in
        /// parallel against it; each test asks it for a database of its own.
        /// </summary>
        private readonly SqlServerFixture f;

        public ChannelSTMTests(SqlServerFixture f)
        {
            this.f = f;
            // xUnit builds a new instance for each test, so this call runs before every test in
            // the class.
            ChannelEndpoint.Wins(f);
        }

        // STM's SOAP answer to a posted body: the OTA ..RS with <Success/> in a SOAP envelope.
        private static string Success(string body)
        {
            var doc = new XmlDocument();
            doc.LoadXml(body);
            // Names the answer after the request: the local name of the first element inside the
            // SOAP Body, with "RQ" turned into "RS". A posted OTA_HotelAvailNotifRQ is answered
            // with OTA_HotelAvailNotifRS. A body that is not a SOAP envelope makes this line
            // throw.
            string rs = doc.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild.LocalName.Replace("RQ", "RS");
            // The RS element carries the OTA namespace, so code reading the answer finds
            // <Success/> in the same namespace as its own request.
            return "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                + rs + " xmlns=\"" + Ota + "\"><Success/></" + rs + "></soap:Body></soap:Envelope>";
        }

        // STM's answer, HTTP 200, to a post it refuses: the OTA ..RS with <Errors> instead of <Success/>.
        private static string Errors(string body) => Success(body).Replace("<Success/>", "<Errors><Error Type=\"3\" Code=\"392\">Invalid hotel code</Error></Errors>");

        // Property C1, hotel H100 known to STM as SM100 (its account's password holds an '&'): room type DBL
        // (10 rooms) sold as CDBL, rate BAR sold as CBAR, reservations, inventory and rates posted to url.
        private string NewDb(string url)
        {
            // Every later statement, and every caller of NewDb, works on the database name
            // returned here.
            string db = f.NewDatabase("stm");
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, BASE_CURRENCY_ID, CURRENCY_FORMAT, CURRENCY_DELIMIT, VAL_DECIM_LIMIT, MULTI_LN_IND, DEF_DT_FORMAT, D_IND, LOC_SEQ_NO) VALUES ('C1', 'INR', '1', ',', 2, 0, '1', 0, 0)");
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3, DECIM_NM) VALUES ('INR', 'INR', 'Paise')");
            f.Exec(db, "INSERT INTO MST_INST_CONT (C1_IND, J1_IND, MAIL_APPL_IND) VALUES (0, 0, 0)");
            // CUR_DT lies after the arrival that the reject test refuses for coming before the
            // account date. It lies before the stays that the other booking tests accept.
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, CUR_DT, GEND_IND, N6_IND) VALUES ('C1', '2030-06-01', 0, 0)");
            f.Exec(db, "INSERT INTO FO_CONT (COMPANY_ID, JJ_IND, K2_IND, J1_IND, J2_IND, W3_IND, Z3_IND, A5_A, A5_B) VALUES ('C1', 0, 0, 0, 0, 1, 0, '14:00', '12:00')");
            // Serial counters: reservations (R) from 101, booking events (F) from 701.
            foreach (string ty in new[] { "R 100", "G 300", "F 700", "C 900" })
                f.Exec(db, "INSERT INTO FO_TRN_TYPE (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('C1', '" + ty.Split(' ')[0] + "', " + ty.Split(' ')[1] + ")");
            // Ten DBL rooms in all. A push reports 10 for a free day, and otherwise 10 minus the
            // rooms held in FO_ROOM_POS; for example, 3 held gives 7.
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS) VALUES ('C1', 'DBL', 10)");
            f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID) VALUES ('C1', 'BAR')");
            // Links company C1 and channel STM to hotel H100. The currency test later sets
            // GDS_CURRENCY_IND on this row, and the rate test reads RT_UDT from it.
            f.Exec(db, "INSERT INTO YYINTM0101 (COMPANY_ID, CM_ID, INT_HOTEL_ID, A_IND, L_UID, RES_MAX, C_ID) VALUES ('C1', 'STM', 'H100', 1, 'STMUSR', 3, 'INR')");
            // A_ID SM100 is the HotelCode that Availability looks for in inventory posts. G_USR is
            // the user name the inventory test expects in the post's security header.
            f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, CM_ID, INT_HOTEL_ID, A_ID, G_USR, G_PWD, A_IND, INV_IND, B_IND, M1_IND, N1_IND, O1_IND, T1_IND) VALUES ('C1', 'STM', 'H100', 'SM100', 'stmuser', 'stm&pwd', 1, 1, 0, 1, 0, 0, 0)");
            // BAR is mapped to CBAR, the RatePlanCode that Message writes and that the rate posts
            // carry.
            f.Exec(db, "INSERT INTO YYINTM0106 (COMPANY_ID, CM_ID, INT_HOTEL_ID, RATE_ID, A_ID, A_IND) VALUES ('C1', 'STM', 'H100', 'BAR', 'CBAR', 1)");
            // DBL is mapped to CDBL, Message's default room code. CSUITE has no row here, and the
            // reject test's "Invalid Room Type" case relies on that.
            f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, CM_ID, INT_HOTEL_ID, RM_TY, A_ID, A_IND) VALUES ('C1', 'STM', 'H100', 'DBL', 'CDBL', 1)");
            // The same URL is stored for all three methods; booking tests pass "" and start no
            // endpoint.
            foreach (string meth in new[] { "RS", "RI", "RT" })
                f.Exec(db, "INSERT INTO YYINTM0102 (COMPANY_ID, CM_ID, INT_HOTEL_ID, I_METH, I_URL, A_IND) VALUES ('C1', 'STM', 'H100', '" + meth + "', '" + url + "', 1)");
            return db;
        }

        // One STM reservation message (status Book, Modify or Cancel) for a stay in room code room.
        private static string Message(string status, string id, string msgId, string start, string end, int adults, string room = "CDBL")
        {
            // A cancellation carries no RoomStays at all, only the IDs and the guest. Other
            // statuses book one unit of the room on plan CBAR, with one Rate covering the whole
            // stay at 100.00 before tax, a stay total of 200.00, the adults under age code 10, and
            // a link to guest RPH 1.
            string stay = status == "Cancel" ? "" : "<RoomStays><RoomStay><RoomTypes><RoomType RoomTypeCode=\"" + room + "\"/></RoomTypes>"
                + "<RatePlans><RatePlan RatePlanCode=\"CBAR\"/></RatePlans><RoomRates><RoomRate RoomTypeCode=\"" + room + "\" RatePlanCode=\"CBAR\" NumberOfUnits=\"1\">"
                + "<Rates><Rate EffectiveDate=\"" + start + "\" ExpireDate=\"" + end + "\"><Total AmountBeforeTax=\"100.00\" AmountAfterTax=\"112.00\" CurrencyCode=\"INR\"/></Rate></Rates></RoomRate></RoomRates>"
                + "<GuestCounts><GuestCount AgeQualifyingCode=\"10\" Count=\"" + adults + "\"/></GuestCounts><TimeSpan Start=\"" + start + "\" End=\"" + end + "\"/>"
                + "<Total AmountBeforeTax=\"200.00\" AmountAfterTax=\"224.00\" CurrencyCode=\"INR\"/><BasicPropertyInfo HotelCode=\"H100\"/>"
                + "<ResGuestRPHs><ResGuestRPH RPH=\"1\"/></ResGuestRPHs></RoomStay></RoomStays>";
            // id goes into UniqueID Type 14 and into HotelReservationID; msgId goes into UniqueID
            // Type 16 and the EchoToken. Reservations finds bookings by id in FO_RESERVE.O_NM, so
            // a repeated id with a new msgId counts as the same booking.
            return "<OTA_HotelResNotifRQ xmlns=\"" + Ota + "\" EchoToken=\"E-" + msgId + "\" Version=\"1.0\">"
                + "<POS><Source><BookingChannel Type=\"7\"><CompanyName Code=\"BKG\">Booking.com</CompanyName></BookingChannel></Source></POS>"
                + "<HotelReservations><HotelReservation CreateDateTime=\"2030-05-01T10:00:00\" ResStatus=\"" + status + "\">"
                + "<UniqueID Type=\"14\" ID=\"" + id + "\"/><UniqueID Type=\"16\" ID=\"" + msgId + "\"/>" + stay
                + "<ResGuests><ResGuest ResGuestRPH=\"1\" PrimaryIndicator=\"true\"><Profiles><ProfileInfo><Profile ProfileType=\"1\"><Customer>"
                + "<PersonName><GivenName>Asha</GivenName><Surname>Rao</Surname></PersonName><Telephone PhoneNumber=\"9876543210\" PhoneTechType=\"1\"/>"
                + "<Email>asha@example.com</Email></Customer></Profile></ProfileInfo></Profiles></ResGuest></ResGuests>"
                + "<ResGlobalInfo><HotelReservationIDs><HotelReservationID ResID_Type=\"14\" ResID_Value=\"" + id + "\"/></HotelReservationIDs></ResGlobalInfo>"
                + "</HotelReservation></HotelReservations></OTA_HotelResNotifRQ>";
        }

        // clsInterSTM as the hotel system hands it one message.
        private clsInterSTM Inter(string db) => new clsInterSTM
        {
            crConString = f.ConnectionString(db), crCompanyID = "C1", crHotelCode = "H100", strGdsCode = "STM", PropertyIdInter = "C1",
            isLangconvert = "0", crSoapUserIdInter = "su", crSoapPswInter = "sp", crEchoTknInter = "2030050110000001", crGdsDataDt = "20300501", crGdsDataSNo = 1
        };

        // The reply's <Success/> with the booking's event number (FO_RESERVE.R_NO, kept across modifications),
        // or its error ShortText.
        private static string Reply(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("o", Ota);
            // An Error takes precedence over Success: its ShortText is returned trimmed, and
            // refusals are compared by that text.
            var err = (XmlElement)doc.SelectSingleNode("//o:Error", ns);
            if (err != null) return err.GetAttribute("ShortText").Trim();
            // Success is reported with the ResID_Value of the first HotelReservationID in the
            // answer, e.g. "Success 701"; an answer with neither gives "?".
            return doc.SelectSingleNode("//o:Success", ns) != null
                ? "Success " + ((XmlElement)doc.SelectSingleNode("//o:HotelReservationID", ns)).GetAttribute("ResID_Value") : "?";
        }

        /// <summary>
        /// Lists the STM1001 bookings one token per row as
        /// RESERVE_NO/R_NO:RESERVE_STATUS:arrival-departure (MMdd):ADULT, e.g.
        /// "101/701:1:&lt;arrival&gt;-&lt;departure&gt;:2". The booking tests compare the whole
        /// string.
        /// </summary>
        private string Reservations(string db)
        {
            var rows = new List<string>();
            // Ordered by RESERVE_NO, so a modification's new row comes after the row it replaced.
            foreach (System.Data.DataRow r in f.Query(db, "SELECT RESERVE_NO, R_NO, RESERVE_STATUS, ARRIVAL_DT, DEPARTURE_DT, ADULT FROM FO_RESERVE WHERE O_NM = 'STM1001' ORDER BY RESERVE_NO").Rows)
                rows.Add(r[0] + "/" + r[1] + ":" + r[2] + ":" + ((DateTime)r[3]).ToString("MMdd") + "-" + ((DateTime)r[4]).ToString("MMdd") + ":" + r[5]);
            return string.Join(" ", rows);
        }

        // The nights (MMdd) a reservation holds in the room position (its departure day is kept as 'O').
        private string Nights(string db, string resNo)
        {
            var days = new List<string>();
            // Only rows with STATUS_IND 'A' and IN_OUT_IND blank or 'I' count. A two-night stay
            // therefore lists two days, and a cancelled reservation lists none.
            foreach (System.Data.DataRow r in f.Query(db, "SELECT STATUS_DT FROM FO_ROOM_POS WHERE COMPANY_ID = 'C1' AND ROOM_RESERVE_NO = '" + resNo + "' AND STATUS_IND = 'A' AND IN_OUT_IND IN (' ', 'I') ORDER BY STATUS_DT").Rows)
                days.Add(((DateTime)r[0]).ToString("MMdd"));
            return string.Join(" ", days);
        }

        /// <summary>
        /// Follows one channel booking through first Book, repeated Book, Modify and Cancel,
        /// checking counters, room nights and the guest row after each step.
        /// </summary>
        [Fact]
        public void Booking_NewModifyCancelAndTheRepeatItRejects()
        {
            // No endpoint is started, so the stored method URLs are empty.
            string db = NewDb("");

            var book = Inter(db);
            // The first booking takes the next R serial, 100 to 101, as RESERVE_NO, and the next F
            // serial, 700 to 701, as R_NO.
            Assert.True(book.crProcessBooking(Message("Book", "STM1001", "m1", "2030-06-10", "2030-06-12", 2)));
            Assert.Equal("Success 701", Reply(book.crData));
            Assert.Equal("101/701:1:0610-0612:2", Reservations(db));
            // Two nights for this stay, the arrival night and the one after it; the departure day
            // is not listed.
            Assert.Equal("0610 0611", Nights(db, "101"));
            // The guest name is stored surname first, upper-cased, with a comma between the parts.
            Assert.Equal("RAO, ASHA", f.Scalar(db, "SELECT GUEST_NM FROM FO_GUEST WHERE COMPANY_ID = 'C1'"));
            // The guest's date of birth, known to the hotel; the channel sends none.
            f.Exec(db, "UPDATE FO_GUEST SET DOB = '1990-04-02' WHERE COMPANY_ID = 'C1'");

            // The same booking again is refused and nothing is added.
            var again = Inter(db);
            // The refusal rests on the reservation id, since the message id here differs from the
            // first one.
            Assert.False(again.crProcessBooking(Message("Book", "STM1001", "m2", "2030-06-10", "2030-06-12", 2)));
            Assert.Equal("Cannot create Duplicate Booking", Reply(again.crData));
            // The refusal wrote nothing: the single row is unchanged.
            Assert.Equal("101/701:1:0610-0612:2", Reservations(db));

            // A modification cancels the booking and books the new stay.
            var modify = Inter(db);
            // Asks for three nights and three adults instead of two and two.
            Assert.True(modify.crProcessBooking(Message("Modify", "STM1001", "m3", "2030-06-10", "2030-06-13", 3)));
            Assert.Equal("Success 701", Reply(modify.crData));
            // Row 101 turns to status 9, and a new row 102 holds the new stay with status 1. Both
            // keep R_NO 701, so the F serial is not taken again.
            Assert.Equal("101/701:9:0610-0612:2 102/701:1:0610-0613:3", Reservations(db));
            // The replaced reservation's nights are released.
            Assert.Equal("", Nights(db, "101"));
            // Three nights for the longer stay, with the departure day again left out.
            Assert.Equal("0610 0611 0612", Nights(db, "102"));
            // The modification finds the same guest and keeps the date of birth the message did not carry.
            Assert.Equal(new DateTime(1990, 4, 2), Convert.ToDateTime(f.Scalar(db, "SELECT DOB FROM FO_GUEST WHERE COMPANY_ID = 'C1'")));

            var cancel = Inter(db);
            // Cancel messages carry no stay, so the empty dates and zero adults go unused.
            Assert.True(cancel.crProcessBooking(Message("Cancel", "STM1001", "m4", "", "", 0)));
            // Only the Success part is checked, not the number after it.
            Assert.StartsWith("Success", Reply(cancel.crData));
            // The cancellation hits the current row 102; row 101 stays at 9 from the modification.
            Assert.Equal("101/701:9:0610-0612:2 102/701:9:0610-0613:3", Reservations(db));
            // Row 102's nights are released too.
            Assert.Equal("", Nights(db, "102"));
        }

        // Refused before anything is written: an arrival before the account date, a room code the hotel does
        // not map, a stay with no room left for a night; a message missing an element is refused and answered
        // with its name.
        [Fact]
        public void Booking_RejectsWhatThePropertyCannotTake()
        {
            string db = NewDb("");
            // Fills all ten DBL rooms on one night inside the third case's stay, so that stay has
            // no room left for that night. Its ROOM_RESERVE_NO matches no booking the tests read
            // back.
            f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, IN_OUT_IND, ROOMS, ROOM_RESERVE_NO, TRN_IND) VALUES ('C1', '2030-06-21', 'DBL', 'A', ' ', 10, '90', 1)");
            // Each case pairs a message with the ShortText expected back. The first arrives before
            // CUR_DT, the second asks for the unmapped CSUITE, and the third crosses the full
            // night.
            var cases = new[]
            {
                Tuple.Create(Message("Book", "STM1001", "m1", "2030-05-20", "2030-05-22", 2), "Arrival Date should be greater than or equal to Account Date"),
                Tuple.Create(Message("Book", "STM1001", "m2", "2030-06-10", "2030-06-12", 2, "CSUITE"), "Invalid Room Type"),
                Tuple.Create(Message("Book", "STM1001", "m3", "2030-06-20", "2030-06-22", 2), "Rooms Not Available"),
            };
            foreach (var c in cases)
            {
                // A new instance for each case, so no answer or error text carries over from the
                // previous case.
                var inter = Inter(db);
                Assert.False(inter.crProcessBooking(c.Item1));
                // A refusal's XML may be left in crError or in crData. Whichever is set is parsed,
                // so both must hold OTA answers with an Error element.
                Assert.Equal(c.Item2, Reply(inter.crError != "" ? inter.crError : inter.crData));
            }
            // None of the three refusals wrote a reservation.
            Assert.Equal("", Reservations(db));

            var partial = Inter(db);
            // The message has BasicPropertyInfo taken out of its RoomStay.
            Assert.False(partial.crProcessBooking(Message("Book", "STM1001", "m4", "2030-06-10", "2030-06-12", 2).Replace("<BasicPropertyInfo HotelCode=\"H100\"/>", "")));
            // Here crData holds plain text naming the missing element, not XML, so it is compared
            // directly rather than through Reply.
            Assert.Equal("Element Missing - BasicPropertyInfo", partial.crData);
            Assert.Equal("", Reservations(db));
        }

        // One message may carry several rooms (RoomStay) and several reservations: each room is booked with its
        // own guest counts, each reservation with its own nightly rates.
        [Fact]
        public void Booking_SeveralRoomsAndReservationsInOneMessage()
        {
            string db = NewDb("");
            // STM1001 with two rooms: 2 adults and a child, then 1 adult for a second guest (RPH 2).
            string one = Message("Book", "STM1001", "m1", "2030-06-10", "2030-06-12", 2);
            // Offsets into the single-room message: a at the RoomStay start, b at the RoomStays
            // end tag, g at the ResGuest start and ge at the ResGuests end tag, with a < b < g <
            // ge.
            int a = one.IndexOf("<RoomStay>"), b = one.IndexOf("</RoomStays>"), g = one.IndexOf("<ResGuest "), ge = one.IndexOf("</ResGuests>");
            // The whole RoomStay element, to be copied as the second room.
            string stay = one.Substring(a, b - a);
            // Inserts go from the highest offset down, so each one still points into unshifted
            // text. First a second ResGuest with RPH 2 goes at ge. Then a copied room with one
            // adult, its ResGuestRPH turned to 2, goes at b. Last, a child with age code 8 goes
            // inside the first room's GuestCounts. Any other order would place the later inserts
            // wrongly.
            string rooms = one.Insert(ge, one.Substring(g, ge - g).Replace("ResGuestRPH=\"1\"", "ResGuestRPH=\"2\"").Replace("Asha", "Ravi"))
                .Insert(b, stay.Replace("Count=\"2\"", "Count=\"1\"").Replace("RPH=\"1\"", "RPH=\"2\""))
                .Insert(a + stay.IndexOf("</GuestCounts>"), "<GuestCount AgeQualifyingCode=\"8\" Count=\"1\"/>");
            // One call books both rooms of the message.
            Assert.True(Inter(db).crProcessBooking(rooms));
            var rows = new List<string>();
            foreach (System.Data.DataRow r in f.Query(db, "SELECT RESERVE_NO, ADULT, CHILD FROM FO_RESERVE ORDER BY RESERVE_NO").Rows)
                rows.Add(r[0] + ":" + r[1] + "+" + r[2]);
            // The first room gets the 2 adults and the child; the second gets 1 adult and no
            // child.
            Assert.Equal("101:2+1 102:1+0", string.Join(" ", rows));

            // STM2001 and STM2002 in one message, the second at another rate, both in USD: each tariff is kept in USD
            // and in INR at the latest USD rate in force on the arrival (83).
            f.Exec(db, "UPDATE YYINTM0101 SET GDS_CURRENCY_IND = 1");
            // Set along with GDS_CURRENCY_IND for the foreign-currency case below.
            f.Exec(db, "UPDATE YYINTM0105 SET FORN_CURR_IND = 1");
            // Three USD rates. The 80 row is superseded by 83 before the arrivals, and the 90 row
            // takes effect after them, so only 83 applies.
            f.Exec(db, "INSERT INTO MST_CURRENCY1 (CURRENCY_ID, E_DT, SALE_CONV_RATE) VALUES ('USD', '2030-01-01', 80), ('USD', '2030-05-01', 83), ('USD', '2030-07-01', 90)");
            // Every INR in the first message, all of them CurrencyCode attributes, becomes USD.
            string r1 = Message("Book", "STM2001", "m5", "2030-06-14", "2030-06-15", 2).Replace("INR", "USD");
            // The second message differs in its stay and its nightly amount, 150.00 instead of
            // 100.00.
            string r2 = Message("Book", "STM2002", "m6", "2030-06-16", "2030-06-17", 1).Replace("100.00", "150.00");
            // h and he bound the second message's HotelReservation element.
            int h = r2.IndexOf("<HotelReservation "), he = r2.IndexOf("</HotelReservations>");
            // That element goes just before the first message's closing HotelReservations tag, so
            // one message carries two reservations.
            Assert.True(Inter(db).crProcessBooking(r1.Insert(r1.IndexOf("</HotelReservations>"), r2.Substring(h, he - h))));
            rows.Clear();
            // R_NO above 102 keeps only this message's two reservations, which come out as 103 and
            // 104.
            foreach (System.Data.DataRow r in f.Query(db, "SELECT R_NO, T_DT, T_TR FROM AAFO0M0018 WHERE R_NO > 102 ORDER BY R_NO, T_DT").Rows)
                rows.Add(r[0] + ":" + ((DateTime)r[1]).ToString("MMdd") + "=" + Convert.ToDecimal(r[2]));
            // Each stay is one night, so each reservation has a single nightly row with its own
            // rate, 100.00 and 150.00.
            Assert.Equal("103:0614=100.00 104:0616=150.00", string.Join(" ", rows));
            rows.Clear();
            foreach (System.Data.DataRow r in f.Query(db, "SELECT RESERVE_NO, CURRENCY_ID, TARIFF_FORN, TARIFF FROM FO_RESERVE WHERE RESERVE_NO > 102 ORDER BY RESERVE_NO").Rows)
                rows.Add(r[0] + ":" + r[1].ToString().Trim() + " " + Convert.ToDecimal(r[2]) + "=" + Convert.ToDecimal(r[3]));
            // TARIFF is TARIFF_FORN times 83: 100 × 83 = 8300 and 150 × 83 = 12450.
            Assert.Equal("103:USD 100.00=8300.00 104:USD 150.00=12450.00", string.Join(" ", rows));
        }

        /// <summary>
        /// Reduces an inventory post to one "InvTypeCode Start..End=BookingLimit" per
        /// AvailStatusMessage. Only messages under the AvailStatusMessages for hotel code SM100 are
        /// read, and their attributes come from each message's first child element.
        /// </summary>
        private static List<string> Availability(string post)
        {
            var doc = new XmlDocument();
            doc.LoadXml(post);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("o", Ota);
            var days = new List<string>();
            foreach (XmlElement m in doc.SelectNodes("//o:OTA_HotelAvailNotifRQ/o:AvailStatusMessages[@HotelCode='SM100']/o:AvailStatusMessage", ns))
            {
                var sac = (XmlElement)m.FirstChild;
                days.Add(sac.GetAttribute("InvTypeCode") + " " + sac.GetAttribute("Start") + ".." + sac.GetAttribute("End") + "=" + m.GetAttribute("BookingLimit"));
            }
            return days;
        }

        /// <summary>
        /// Pushes start at today's date, so test data and expected days are placed relative to it,
        /// in the yyyy-MM-dd form the posts use.
        /// </summary>
        private static string Day(int d) => DateTime.Today.AddDays(d).ToString("yyyy-MM-dd");

        /// <summary>
        /// A full push of every day, then a partial push that sends only the days a newer booking
        /// touched.
        /// </summary>
        [Fact]
        public void Inventory_FullThenChangedDays()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewDb(ep.Url);
                // Three rooms held tomorrow by reservation 101, so tomorrow's BookingLimit is 10 -
                // 3 = 7.
                f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, IN_OUT_IND, ROOMS, ROOM_RESERVE_NO, TRN_IND) VALUES ('C1', '" + Day(1) + "', 'DBL', 'A', 'I', 3, '101', 1)");
                // The old CRS inventory of the next days is cleared first; an older day stays.
                f.Exec(db, "INSERT INTO CR_GDS (COMPANY_ID, G_CODE, RES_MAX, A_IND) VALUES ('C1', 'STM', 3, 1)");
                // CR_ROOM_TYPE and CR_GDS_RT tie DBL to STM at location C1, the location that
                // delInvRec is given below.
                f.Exec(db, "INSERT INTO CR_ROOM_TYPE (COMPANY_ID, LOC_ID, ROOM_TY_ID, A_IND, C_IND) VALUES ('C1', 'C1', 'DBL', 1, 0)");
                f.Exec(db, "INSERT INTO CR_GDS_RT (COMPANY_ID, LOC_ID, G_CODE, RM_TY, A_IND) VALUES ('C1', 'C1', 'STM', 'DBL', 1)");
                // One CR_B_LAT row for tomorrow and one for a past day.
                foreach (string d in new[] { Day(1), "2020-01-01" })
                    f.Exec(db, "INSERT INTO CR_B_LAT (COMPANY_ID, LOC_ID, G_CODE, ROOM_TY, TRN_DT) VALUES ('C1', 'C1', 'STM', 'DBL', '" + d + "')");

                var inv = new GetInventorySTM { crConString = f.ConnectionString(db) };
                // Called with company, channel and location, the location matching the CR_ rows
                // above.
                inv.delInvRec("C1", "STM", "C1");
                Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM CR_B_LAT")));

                // "F" asks for the full push, and "" comes back when it went through. The single
                // post covers today and the next two days, one AvailStatusMessage per day.
                Assert.Equal("", inv.crInvSTM("C1", "STM", "H100", "F"));
                Assert.Single(ep.Posts);
                // The header carries G_USR from YYINTM0105.
                Assert.Contains("<wsse:Username>stmuser</wsse:Username>", ep.Posts[0]);
                Assert.Equal(new[] { "CDBL " + Day(0) + ".." + Day(0) + "=10", "CDBL " + Day(1) + ".." + Day(1) + "=7", "CDBL " + Day(2) + ".." + Day(2) + "=10" }, Availability(ep.Posts[0]));

                // A booking of 2 rooms for day 2, saved after that push: only its days go out (day 2 and its departure day 3).
                Thread.Sleep(1100);
                // UPDATE_DT is stamped now, after the pause, so it is later than the full push.
                // The stamp keeps whole seconds only, so without the pause it could fall in the
                // same second as that push.
                f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('C1', 102, 1, 'DBL', '"
                    + Day(2) + "', '" + Day(3) + "', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')");
                // Two rooms held on day 2, with IN_OUT_IND blank.
                f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, IN_OUT_IND, ROOMS, ROOM_RESERVE_NO, TRN_IND) VALUES ('C1', '" + Day(2) + "', 'DBL', 'A', ' ', 2, '102', 1)");
                // The partial push takes no fetch type and returns "" when it went through.
                Assert.Equal("", inv.crInvSTMPartial("C1", "STM", "H100"));
                Assert.Equal(2, ep.Posts.Count);
                // Day 2 goes out as 10 - 2 = 8, and its departure day 3 as 10.
                Assert.Equal(new[] { "CDBL " + Day(2) + ".." + Day(2) + "=8", "CDBL " + Day(3) + ".." + Day(3) + "=10" }, Availability(ep.Posts[1]));
                // YYINTT0102 keeps the balance last sent for each day, here 8 for day 2.
                Assert.Equal(8, Convert.ToInt32(f.Scalar(db, "SELECT BAL_RM FROM YYINTT0102 WHERE CM_ID = 'STM' AND ROOM_TY = 'DBL' AND TRN_DT = '" + Day(2) + "'")));
            }
        }

        // The push is judged by the HTTP status of its own post: a refused post marks the days it carried
        // (YYINTT0102.A_IND 1) so the next partial push sends them again; an accepted one clears the mark.
        [Fact]
        public void Inventory_DaysOfARefusedPostAreSentAgain()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewDb(ep.Url);
                var inv = new GetInventorySTM { crConString = f.ConnectionString(db) };
                // The full push runs first, so the booking below is newer than the last push; its
                // result is not checked.
                inv.crInvSTM("C1", "STM", "H100", "F");
                // Makes the booking's whole-second stamp fall after the full push.
                Thread.Sleep(1100);
                f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('C1', 102, 1, 'DBL', '"
                    + Day(1) + "', '" + Day(2) + "', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')");
                // Four rooms held tomorrow.
                f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, IN_OUT_IND, ROOMS, ROOM_RESERVE_NO, TRN_IND) VALUES ('C1', '" + Day(1) + "', 'DBL', 'A', 'I', 4, '102', 1)");
                // Reads tomorrow's mark in YYINTT0102.
                string mark = "SELECT A_IND FROM YYINTT0102 WHERE CM_ID = 'STM' AND TRN_DT = '" + Day(1) + "'";

                // Fail 500 makes the answer a refusal by HTTP status, so the partial push marks
                // tomorrow with A_IND 1.
                ep.Fail = 500;
                inv.crInvSTMPartial("C1", "STM", "H100");
                Assert.Equal(1, Convert.ToInt32(f.Scalar(db, mark)));

                // Accepting again: the next partial push picks up the marked day even with no new
                // booking.
                ep.Fail = 0;
                inv.crInvSTMPartial("C1", "STM", "H100");
                // Posts so far: the full push, the refused partial push and this one.
                Assert.Equal(3, ep.Posts.Count);
                // Only tomorrow goes out, at 10 - 4 = 6.
                Assert.Equal(new[] { "CDBL " + Day(1) + ".." + Day(1) + "=6" }, Availability(ep.Posts[2]));
                // The accepted post leaves A_IND NULL.
                Assert.Equal(DBNull.Value, f.Scalar(db, mark));
            }
        }

        // An answer 200 that carries Errors instead of Success is a refusal too: the partial and the full push
        // mark the days they carried.
        [Fact]
        public void Inventory_AnAnswerWithErrorsMarksItsDays()
        {
            // Every post is answered 200 with an Errors element.
            using (var ep = new HttpEndpoint(Errors))
            {
                string db = NewDb(ep.Url);
                var inv = new GetInventorySTM { crConString = f.ConnectionString(db) };
                // No push has run yet, so no pause is needed before this booking.
                f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('C1', 102, 1, 'DBL', '"
                    + Day(1) + "', '" + Day(2) + "', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')");
                f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, IN_OUT_IND, ROOMS, ROOM_RESERVE_NO, TRN_IND) VALUES ('C1', '" + Day(1) + "', 'DBL', 'A', 'I', 4, '102', 1)");
                string mark = "SELECT A_IND FROM YYINTT0102 WHERE CM_ID = 'STM' AND TRN_DT = '";

                // One partial post; although it is answered 200, the Errors in it mark tomorrow.
                inv.crInvSTMPartial("C1", "STM", "H100");
                Assert.Single(ep.Posts);
                Assert.Equal(1, Convert.ToInt32(f.Scalar(db, mark + Day(1) + "'")));

                // The full push marks its days as well, today among them.
                inv.crInvSTM("C1", "STM", "H100", "F");
                Assert.Equal(2, ep.Posts.Count);
                Assert.Equal(1, Convert.ToInt32(f.Scalar(db, mark + Day(0) + "'")));
            }
        }

        /// <summary>
        /// Reduces a rate post to one "InvTypeCode/RatePlanCode Start..End CurrencyCode
        /// AmountBeforeTax" per RateAmountMessage. The amount comes from the first BaseByGuestAmt
        /// of its first Rate.
        /// </summary>
        private static List<string> Rates(string post)
        {
            var doc = new XmlDocument();
            doc.LoadXml(post);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("o", Ota);
            var rates = new List<string>();
            foreach (XmlElement m in doc.SelectNodes("//o:OTA_HotelRateAmountNotifRQ/o:RateAmountMessages/o:RateAmountMessage", ns))
            {
                var sac = (XmlElement)m.SelectSingleNode("o:StatusApplicationControl", ns);
                var rate = (XmlElement)m.SelectSingleNode("o:Rates/o:Rate", ns);
                rates.Add(sac.GetAttribute("InvTypeCode") + "/" + sac.GetAttribute("RatePlanCode") + " " + rate.GetAttribute("Start") + ".." + rate.GetAttribute("End")
                    + " " + rate.GetAttribute("CurrencyCode") + " " + ((XmlElement)rate.SelectSingleNode("o:BaseByGuestAmts/o:BaseByGuestAmt", ns)).GetAttribute("AmountBeforeTax"));
            }
            return rates;
        }

        /// <summary>
        /// Writes one BAR tariff for DBL at 1500 INR, running from five days back to two days
        /// ahead, with dates in yyMMdd. Its UPDATE_DT is old, so a change-only push ignores it
        /// until it is stamped again.
        /// </summary>
        private void Tariff(string db)
        {
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, UPDATE_DT) VALUES ('C1', 'DBL', 'BAR', 'INR', '"
                + DateTime.Today.AddDays(-5).ToString("yyMMdd") + "', '" + DateTime.Today.AddDays(2).ToString("yyMMdd") + "', 1500, '2020-01-01')");
        }

        [Fact]
        public void Rates_FullThenChangedTariff()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewDb(ep.Url);
                Tariff(db);
                // The tariff excludes tax (A5_ID 0): its amount goes out before tax.
                f.Exec(db, "UPDATE FO_ROOM_TYPE_TARIFF SET A5_ID = '0'");
                var rates = new GetRateMsgSTM { crConString = f.ConnectionString(db) };
                // "F" sends every tariff whatever its stamp, and "" comes back when the post went
                // through.
                Assert.Equal("", rates.crRateMsgSTM("C1", "STM", "H100", "F"));
                Assert.Single(ep.Posts);
                // The range starts today, not at the tariff's earlier FROM_DT, and ends at its
                // TO_DT.
                Assert.Equal(new[] { "CDBL/CBAR " + Day(0) + ".." + Day(2) + " INR 1500.00" }, Rates(ep.Posts[0]));
                // The queue keeps the amount last sent.
                Assert.Equal(1500m, Convert.ToDecimal(f.Scalar(db, "SELECT TAR_SINGLE FROM YYINTM0108 WHERE CM_ID = 'STM' AND ROOM_TY_ID = 'DBL' AND RATE_TY_ID = 'BAR' AND UP_IND = 1")));

                // Without "F", only tariffs changed since the last push go out. None have, so
                // nothing is posted and this text comes back.
                Assert.Equal("Records Not Available", rates.crRateMsgSTM("C1", "STM", "H100", ""));
                Thread.Sleep(1100);
                // A new amount stamped after the pause makes the tariff due again.
                f.Exec(db, "UPDATE FO_ROOM_TYPE_TARIFF SET TAR_SINGLE = 1600, UPDATE_DT = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                Assert.Equal("", rates.crRateMsgSTM("C1", "STM", "H100", ""));
                Assert.Equal(2, ep.Posts.Count);
                // The second post carries the new amount, 1600.00, over the same days.
                Assert.Equal(new[] { "CDBL/CBAR " + Day(0) + ".." + Day(2) + " INR 1600.00" }, Rates(ep.Posts[1]));
                // The queue row now holds the new amount; this query has no UP_IND filter.
                Assert.Equal(1600m, Convert.ToDecimal(f.Scalar(db, "SELECT TAR_SINGLE FROM YYINTM0108 WHERE CM_ID = 'STM' AND ROOM_TY_ID = 'DBL'")));
            }
        }

        // The push is judged by the HTTP status of its own post: a refused post stamps its tariffs again
        // (UpdateForRateReSync), so they are due at the next push, past the time it records (RT_UDT).
        // An answer 200 that carries Errors instead of Success is a refusal too.
        [Fact]
        public void Rates_ARefusedPostStampsItsTariffsAgain()
        {
            // Read by the endpoint's answer function on every post, so setting it mid-test changes
            // the later answers.
            bool refuse = false;
            using (var ep = new HttpEndpoint(b => refuse ? Errors(b) : Success(b)))
            {
                string db = NewDb(ep.Url);
                Tariff(db);
                var rates = new GetRateMsgSTM { crConString = f.ConnectionString(db) };
                // The first full push is refused with status 503.
                ep.Fail = 503;
                rates.crRateMsgSTM("C1", "STM", "H100", "F");
                Assert.Single(ep.Posts);
                DateTime stamped = Convert.ToDateTime(f.Scalar(db, "SELECT UPDATE_DT FROM FO_ROOM_TYPE_TARIFF"));
                // The refusal restamped UPDATE_DT at or after the RT_UDT recorded for the push, so
                // a later change-only push sees the tariff as changed.
                Assert.True(stamped >= Convert.ToDateTime(f.Scalar(db, "SELECT RT_UDT FROM YYINTM0101 WHERE CM_ID = 'STM'")));

                // Puts the old stamp back, so a changed stamp below can only come from the second
                // refusal.
                f.Exec(db, "UPDATE FO_ROOM_TYPE_TARIFF SET UPDATE_DT = '2020-01-01'");
                ep.Fail = 0;
                // From now on the endpoint answers 200 with Errors.
                refuse = true;
                rates.crRateMsgSTM("C1", "STM", "H100", "F");
                Assert.Equal(2, ep.Posts.Count);
                // The Errors answer restamped the tariff too.
                Assert.NotEqual(new DateTime(2020, 1, 1), Convert.ToDateTime(f.Scalar(db, "SELECT UPDATE_DT FROM FO_ROOM_TYPE_TARIFF")));
            }
        }

        // The SOAP OTA_ReadRQ asking STM for the hotel's undelivered reservations; the fetch type picks
        // the status ("" new bookings, "1" cancellations, "2" modifications, "3" all of them).
        [Fact]
        public void FetchRequest_AsksForTheHotelsUndeliveredReservations()
        {
            var inter = new clsInterSTM { crConString = "unused", strGdsCode = "STM" };
            var doc = new XmlDocument();
            // The '&' in the password must be escaped for LoadXml to accept the request, and
            // InnerText gives it back unescaped.
            doc.LoadXml(inter.xmlFetch_STMDR("usr", "p&w", "LOC1", "H100", "1", "tk"));
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
            ns.AddNamespace("w", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            ns.AddNamespace("o", Ota);
            Assert.Equal("usr", doc.SelectSingleNode("/s:Envelope/s:Header/w:Security/w:UsernameToken/w:Username", ns).InnerText);
            Assert.Equal("p&w", doc.SelectSingleNode("//w:Password", ns).InnerText);
            // HotelCode comes from the fourth argument, H100, not from LOC1.
            var crit = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/o:OTA_ReadRQ/o:ReadRequests/o:HotelReadRequest[@HotelCode='H100']/o:SelectionCriteria", ns);
            Assert.Equal("Undelivered", crit.GetAttribute("SelectionType"));
            // Fetch type "1" asks for cancellations.
            Assert.Equal("Cancel", crit.GetAttribute("ResStatus"));

            // The remaining fetch types: "" gives Book, "2" gives Modify, and "3" gives an empty
            // or absent ResStatus, since GetAttribute returns "" either way.
            foreach (var c in new[] { Tuple.Create("", "Book"), Tuple.Create("2", "Modify"), Tuple.Create("3", "") })
            {
                // LoadXml replaces the document's content, so one XmlDocument serves every case.
                doc.LoadXml(inter.xmlFetch_STMDR("u", "p", "L", "H", c.Item1, "t"));
                Assert.Equal(c.Item2, ((XmlElement)doc.GetElementsByTagName("SelectionCriteria")[0]).GetAttribute("ResStatus"));
            }
        }
    }
}
