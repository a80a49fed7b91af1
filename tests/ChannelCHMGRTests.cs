/*
 * Integration tests run the channel-manager library against a fresh SQL Server database per test,
 * with a local HTTP endpoint or SMTP server standing in for the outside party. Helper methods seed
 * the hotel, room, rate and channel-mapping rows. Each test then calls a library entry point: an
 * inventory or rate push, a booking import, a setup save or a failure mail. It checks what was
 * posted, mailed or written to the database. The endpoint keeps its posts in order, so each later
 * push's body is read at the next index. Booking messages are OTA XML strings built by Reservation
 * and Cancel and then edited by string replacement into each case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using ChannelManagerLib;
using Tests.Support;
using Xunit;

namespace Tests
{
    // The CHMGR/RTR channel manager (ChannelManagerLib): channel-manager setup, the
    // inventory and rate pushes and the reservation imports of CHMGR and RTR.
    [Collection("sql")]
    public class ChannelCHMGRTests
    {
        /// <summary>
        /// Shared fixture from the "sql" collection; it makes the per-test databases and runs
        /// statements and queries against them.
        /// </summary>
        private readonly SqlServerFixture f;
        public ChannelCHMGRTests(SqlServerFixture f)
        {
            this.f = f;
            // clsDbUtil reads wins.xml beside the program when it is made (as the service does).
            string xml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wins.xml");
            // Written only when absent, so a wins.xml already beside the test binaries is left as
            // it is.
            if (!File.Exists(xml))
                File.WriteAllText(xml, "<NewDataSet><Table><SNM>x</SNM><DNM>x</DNM><USR>x</USR><PWD>x</PWD><POSTURL></POSTURL>"
                    + "<PARTIAL_INV_INTERVAL></PARTIAL_INV_INTERVAL><STOP_INVENTORY></STOP_INVENTORY></Table></NewDataSet>");
        }

        // The channel's answer to a posted body: the OTA request's RS with <Success/>.
        private static string Success(string body)
        {
            var doc = new XmlDocument();
            doc.LoadXml(body);
            // Every "RQ" in the root name becomes "RS", e.g. OTA_HotelAvailNotifRQ gives
            // OTA_HotelAvailNotifRS, and the reply is put in the request's own namespace.
            string rs = doc.DocumentElement.LocalName.Replace("RQ", "RS");
            return "<" + rs + " xmlns=\"" + doc.DocumentElement.NamespaceURI + "\"><Success/></" + rs + ">";
        }

        /// <summary>
        /// Parses a string into an XmlDocument; malformed XML throws and fails the test.
        /// </summary>
        private static XmlDocument Doc(string xml) { var d = new XmlDocument(); d.LoadXml(xml); return d; }
        /// <summary>
        /// Binds the prefix "o" to the OTA namespace on the given document's name table, so XPath
        /// can reach the namespaced elements of posted bodies.
        /// </summary>
        private static XmlNamespaceManager Ota(XmlDocument d) { var n = new XmlNamespaceManager(d.NameTable); n.AddNamespace("o", "http://www.opentravel.org/OTA/2003/05"); return n; }

        // A property with one channel manager CHM mapped to hotel H1 (channel hotel code CMH1), room type DLX
        // (channel code DBL, 10 rooms) and rate RACK (channel code BAR), posting to url for the method meth.
        private string Property(string meth, string url)
        {
            // Each call makes a new database, so tests never share rows; the rows below tie
            // company C1 to channel manager CHM with RES_MAX 3, and the single YYINTM0102 row
            // carries both the method code and the URL that pushes post to.
            string db = f.NewDatabase("chmgr");
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, COMPANY_NM, LOC_SEQ_NO) VALUES ('C1', 'Hotel One', 1)");
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, CUR_DT, N6_IND, CONNECT_IND, J_IND) VALUES ('C1', GETDATE(), 0, 0, 0)");
            // DLX has 10 rooms and an over-booking percentage of 20, worth 2 extra rooms once the
            // hotel link allows it (the last push of the inventory test).
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS, OVER_BOOK_PER) VALUES ('C1', 'DLX', 10, 20)");
            f.Exec(db, "INSERT INTO YYINTM0101 (COMPANY_ID, CM_ID, INT_HOTEL_ID, L_UID, RES_MAX, C_ID, A_IND) VALUES ('C1', 'CHM', 'H1', 'CMUSER', 3, 'INR', 1)");
            f.Exec(db, "INSERT INTO YYINTM0102 (COMPANY_ID, INT_HOTEL_ID, CM_ID, I_METH, I_URL, A_IND) VALUES ('C1', 'H1', 'CHM', '" + meth + "', '" + url + "', 1)");
            // O1_IND starts at 0, so the over-booking share is left out until the inventory test
            // sets it.
            f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, INT_HOTEL_ID, A_ID, CM_ID, A_IND, INV_IND, G_USR, G_PWD, ID_CONTEXT, O1_IND, T1_IND) VALUES ('C1', 'H1', 'CMH1', 'CHM', 1, 1, 'u1', 'secret', 'CTX', 0, 0)");
            f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RM_TY, A_ID, A_IND) VALUES ('C1', 'H1', 'CHM', 'DLX', 'DBL', 1)");
            f.Exec(db, "INSERT INTO YYINTM0106 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RATE_ID, A_ID, A_IND) VALUES ('C1', 'H1', 'CHM', 'RACK', 'BAR', 1)");
            return db;
        }

        /// <summary>
        /// Records rooms already taken on one night for one room type; several calls for the same
        /// night add up, which the partial push relies on.
        /// </summary>
        private void Held(string db, DateTime night, int rooms, string type = "DLX")
        {
            f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, IN_OUT_IND, ROOMS) VALUES ('C1', '"
                + night.ToString("MM/dd/yyyy") + "', '" + type + "', 'A', 'I', " + rooms + ")");
        }

        /// <summary>
        /// Maps each AvailStatusMessage of a posted body to its BookingLimit, keyed by channel room
        /// code, a space and the night in yyyy-MM-dd. The message's first child is taken as its
        /// status control, so that element must come first; a repeated key keeps the last value.
        /// </summary>
        private static Dictionary<string, string> Limits(string post)
        {
            var d = Doc(post);
            var res = new Dictionary<string, string>();
            foreach (XmlElement m in d.SelectNodes("//o:AvailStatusMessage", Ota(d)))
            {
                var c = (XmlElement)m.FirstChild;
                res[c.GetAttribute("InvTypeCode") + " " + c.GetAttribute("Start")] = m.GetAttribute("BookingLimit");
            }
            return res;
        }

        /// <summary>
        /// Full push and then partial pushes against one database; each push adds one post, so the
        /// later bodies are read at indexes 1 and 2.
        /// </summary>
        [Fact]
        public void Inventory_FullPushSendsFreeRoomsAndPartialOnlyWhatChanged()
        {
            using (var ch = new HttpEndpoint(Success))
            {
                string db = Property("RI", ch.Url);
                string cs = f.ConnectionString(db);
                // A second type, STD, mapped to SGL with nothing held, so its free count is all 10
                // rooms in the full push.
                f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS, OVER_BOOK_PER) VALUES ('C1', 'STD', 10, 20)");
                f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RM_TY, A_ID, A_IND) VALUES ('C1', 'H1', 'CHM', 'STD', 'SGL', 1)");
                DateTime today = DateTime.Today;
                // Today 3 of the 10 DLX rooms are taken and tomorrow all 10, which gives free
                // counts of 7 and 0; the third night has nothing held.
                Held(db, today, 3);
                Held(db, today.AddDays(1), 10);

                var inv = new GetInventoryCHMGR { crConString = cs };
                // The empty string is the success result, and "F" selects the full push over
                // RES_MAX nights.
                Assert.Equal("", inv.crInvCHMGR("C1", "CHM", "H1", "F"));
                Assert.Single(ch.Posts);
                var d = Doc(ch.Posts[0]);
                var ns = Ota(d);
                Assert.Equal("OTA_HotelAvailNotifRQ", d.DocumentElement.LocalName);
                Assert.Equal("CMH1", ((XmlElement)d.SelectSingleNode("//o:AvailStatusMessages", ns)).GetAttribute("HotelCode"));
                Assert.Equal("u1", ((XmlElement)d.SelectSingleNode("//o:RequestorID", ns)).GetAttribute("ID"));
                var limits = Limits(ch.Posts[0]);
                // 3 nights for DBL and for SGL make 6 messages; the over-booking share is not
                // added yet, so DBL today is 10 - 3 = 7, not 9.
                Assert.Equal(6, limits.Count);                                  // RES_MAX nights of each type
                Assert.Equal("7", limits["DBL " + today.ToString("yyyy-MM-dd")]);
                Assert.Equal("10", limits["SGL " + today.ToString("yyyy-MM-dd")]);
                Assert.Equal("0", limits["DBL " + today.AddDays(1).ToString("yyyy-MM-dd")]);
                Assert.Equal("10", limits["DBL " + today.AddDays(2).ToString("yyyy-MM-dd")]);
                // The full push leaves one YYINTT0102 row per DLX night sent, 3 here; the partial
                // push's new balances are read from the same table further down.
                Assert.Equal(3L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE CM_ID='CHM' AND ROOM_TY='DLX'")));

                // A booking of each type changed since: only the types and nights whose free count moved go out.
                Held(db, today, 2);
                // DLX today now has 3 + 2 = 5 taken and STD has 3; the day-2 hold leaves DLX with
                // 9 free that night.
                Held(db, today, 3, "STD");
                Held(db, today.AddDays(2), 1);                                  // another guest's, the night the DLX booking leaves
                // Adds a booking of one room type from today for the given nights; UPDATE_DT is an
                // hour ahead, so the row reads as changed after the full push just made.
                Action<int, string, int> booked = (no, type, nights) => f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('C1', "
                    + no + ", 1, '" + type + "', '" + today.ToString("MM/dd/yyyy") + "', '" + today.AddDays(nights).ToString("MM/dd/yyyy") + "', '" + DateTime.Now.AddHours(1).ToString("MM/dd/yyyy HH:mm:ss") + "')");
                // DLX from today for 2 nights, leaving on day 2, and STD for 1 night; the partial
                // push covers the nights these bookings touch, up to and including the departure
                // date.
                booked(1, "DLX", 2);
                booked(2, "STD", 1);
                Assert.Equal("", inv.crInvCHMGRPartial("C1", "CHM", "H1"));
                Assert.Equal(2, ch.Posts.Count);
                limits = Limits(ch.Posts[1]);
                // Only 3 cells moved: DBL today 10 - 5 = 5, SGL today 10 - 3 = 7 and DBL day 2 10
                // - 1 = 9. DBL tomorrow stays 0 and SGL tomorrow stays 10, so neither is sent.
                Assert.Equal(3, limits.Count);
                Assert.Equal("5", limits["DBL " + today.ToString("yyyy-MM-dd")]);
                Assert.Equal("7", limits["SGL " + today.ToString("yyyy-MM-dd")]);
                Assert.Equal("9", limits["DBL " + today.AddDays(2).ToString("yyyy-MM-dd")]);
                // The partial push also stores the new balance, 5 for DLX today.
                Assert.Equal("5", f.Scalar(db, "SELECT BAL_RM FROM YYINTT0102 WHERE ROOM_TY='DLX' AND TRN_DT='" + today.ToString("MM/dd/yyyy") + "'").ToString());
                Assert.Equal("Records Not Available", inv.crInvCHMGRPartial("C1", "CHM", "H1"));   // nothing new

                // The over-booking share counts only when the hotel's channel row allows it.
                f.Exec(db, "UPDATE YYINTM0105 SET O1_IND=1");
                // With the share allowed, DLX today is 5 free plus 20% of 10 = 2, so 7 goes out.
                Assert.Equal("", inv.crInvCHMGR("C1", "CHM", "H1", "F"));
                Assert.Equal("7", Limits(ch.Posts[2])["DBL " + today.ToString("yyyy-MM-dd")]);
            }
        }

        /// <summary>
        /// The property's only URL row is for RT, so there is no RI row; both inventory pushes
        /// return the same refusal and nothing is posted.
        /// </summary>
        [Fact]
        public void Inventory_NotSentWithoutActiveRiUrl()
        {
            using (var ch = new HttpEndpoint(Success))
            {
                string db = Property("RT", ch.Url);
                var inv = new GetInventoryCHMGR { crConString = f.ConnectionString(db) };
                Assert.Equal("Inventory not applicable", inv.crInvCHMGR("C1", "CHM", "H1", "F"));
                Assert.Equal("Inventory not applicable", inv.crInvCHMGRPartial("C1", "CHM", "H1"));
                Assert.Empty(ch.Posts);
            }
        }

        [Fact]
        public void Rates_PushSendsMappedTariffsToTheRtUrl()
        {
            using (var ch = new HttpEndpoint(Success))
            {
                // Here the RT row points at the local endpoint, so the rate push posts there.
                string db = Property("RT", ch.Url);
                // Currency and rate-type rows for the INR tariff and the RACK rate that the
                // mapping refers to.
                f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3) VALUES ('INR', 'INR')");
                f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID) VALUES ('C1', 'RACK')");
                // The tariff runs from today to tomorrow, in yyMMdd form; the weekend prices are
                // the W_ADL columns, 120 and 170.
                string from = DateTime.Today.ToString("yyMMdd"), to = DateTime.Today.AddDays(1).ToString("yyMMdd");
                // Saturday and Sunday sell at the weekend rate.
                f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, TAR_DOUBLE, TAR_TRIPLE, TAR_QUADR, EXTRA_ADULT, EXTRA_CHILD, W_IND, W_6, W_7, W_ADL1, W_ADL2, W_ADL3, W_ADL4) "
                    + "VALUES ('C1', 'DLX', 'RACK', 'INR', '" + from + "', '" + to + "', 100, 150, 0, 0, 0, 0, 1, 1, 1, 120, 170, 0, 0)");

                // The return value is not checked; the push is judged only by what reached the
                // endpoint.
                new GetRateMsgCHMGR { crConString = f.ConnectionString(db) }.crRateMsgCHMGR("C1", "CHM", "H1", "F");

                Assert.Single(ch.Posts);
                var d = Doc(ch.Posts[0]);
                var ns = Ota(d);
                Assert.Equal("OTA_HotelRateAmountNotifRQ", d.DocumentElement.LocalName);
                var ctl = (XmlElement)d.SelectSingleNode("//o:RateAmountMessage/o:StatusApplicationControl", ns);
                Assert.Equal("DBL", ctl.GetAttribute("InvTypeCode"));
                Assert.Equal("BAR", ctl.GetAttribute("RatePlanCode"));
                // Amounts may carry decimals, so only the part before the point is compared: 100
                // is the week single price.
                Assert.Equal("100", ((XmlElement)d.SelectSingleNode("//o:BaseByGuestAmt[@NumberOfGuests='1']", ns)).GetAttribute("AmountBeforeTax").Split('.')[0]);
                var msgs = d.SelectNodes("//o:RateAmountMessage/o:Rates/o:Rate", ns);
                Assert.Equal(2, msgs.Count);                                    // the week rate and the weekend rate
                // The week rate covers Friday but not Saturday or Sunday; the weekend rate below
                // is the reverse.
                Assert.Equal("true false false", ((XmlElement)msgs[0]).GetAttribute("Fri") + " " + ((XmlElement)msgs[0]).GetAttribute("Sat") + " " + ((XmlElement)msgs[0]).GetAttribute("Sun"));
                Assert.Equal("false true true", ((XmlElement)msgs[1]).GetAttribute("Fri") + " " + ((XmlElement)msgs[1]).GetAttribute("Sat") + " " + ((XmlElement)msgs[1]).GetAttribute("Sun"));
                // The weekend single price is 120.
                Assert.Equal("120", ((XmlElement)msgs[1].SelectSingleNode("o:BaseByGuestAmts/o:BaseByGuestAmt[@NumberOfGuests='1']", ns)).GetAttribute("AmountBeforeTax").Split('.')[0]);

                // The table-driven push sends the same rates and leaves out the zero triple and quad prices, week and weekend.
                new GetRateMsgCHMGR { crConString = f.ConnectionString(db) }.crRateMsgCHMGRLinq("C1", "CHM", "H1", "F");
                // The second post is the table-driven push's body.
                d = Doc(ch.Posts[1]);
                Assert.Equal(2, d.SelectNodes("//o:RateAmountMessage/o:Rates/o:Rate", Ota(d)).Count);
                // The triple and quad prices are 0, so guest counts 3 and 4 are absent from both
                // rates.
                Assert.Equal(0, d.SelectNodes("//o:BaseByGuestAmt[@NumberOfGuests='3' or @NumberOfGuests='4']", Ota(d)).Count);
            }
        }

        // A property ready to take channel bookings from channel manager cm (hotel H1, rooms DLX = DBL and STD = SGL, rate RACK = BAR).
        private string BookingProperty(string cm)
        {
            // Seeds the company, currency, control rows, transaction counters F, R and G, two
            // 10-room types and the channel links. Here the hotel's A_ID is H1, the same as the
            // internal id. V1_IND starts at 1, which the RTR test clears to change how amends are
            // applied.
            string db = f.NewDatabase("chmgrbk");
            foreach (string sql in new[]
            {
                "INSERT INTO MST_COMPANY (COMPANY_ID, COMPANY_NM, LOC_SEQ_NO, COUNTRY_ID, BASE_CURRENCY_ID, CURRENCY_FORMAT, CURRENCY_DELIMIT, VAL_DECIM_LIMIT, MULTI_LN_IND, DEF_DT_FORMAT, D_IND) VALUES ('C1', 'Hotel One', 1, 'IN', 'INR', '#,##0.00', ',', 2, 0, 1, 0)",
                "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3, DECIM_NM) VALUES ('INR', 'INR', 'Paise')",
                "INSERT INTO MST_INST_CONT (C1_IND, J1_IND, DEFAULT_LANG_ID) VALUES (0, 0, 'E')",
                "INSERT INTO FO_CONTROL (COMPANY_ID, CUR_DT, N6_IND, CONNECT_IND, J_IND, GEND_IND) VALUES ('C1', GETDATE(), 0, 0, 0, 0)",
                "INSERT INTO FO_CONT (COMPANY_ID, A5_A, A5_B, JJ_IND, K2_IND, J1_IND, J2_IND, W3_IND, Z3_IND) VALUES ('C1', '14:00', '12:00', 0, 0, 0, 0, 1, 0)",
                "INSERT INTO FO_TRN_TYPE (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('C1', 'F', 100)",
                "INSERT INTO FO_TRN_TYPE (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('C1', 'R', 500)",
                "INSERT INTO FO_TRN_TYPE (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('C1', 'G', 900)",
                "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS) VALUES ('C1', 'DLX', 10)",
                "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS) VALUES ('C1', 'STD', 10)",
                "INSERT INTO YYINTM0101 (COMPANY_ID, CM_ID, INT_HOTEL_ID, L_UID, RES_MAX, C_ID, A_IND) VALUES ('C1', '" + cm + "', 'H1', 'CMUSER', 3, 'INR', 1)",
                "INSERT INTO YYINTM0102 (COMPANY_ID, INT_HOTEL_ID, CM_ID, I_METH, I_URL, A_IND) VALUES ('C1', 'H1', '" + cm + "', 'RS', 'http://127.0.0.1:1/rs', 1)",
                "INSERT INTO YYINTM0105 (COMPANY_ID, INT_HOTEL_ID, A_ID, CM_ID, A_IND, INV_IND, RES_IND, G_USR, G_PWD, B_IND, M1_IND, V1_IND) VALUES ('C1', 'H1', 'H1', '" + cm + "', 1, 1, 1, 'u1', 'p1', 1, 1, 1)",
                "INSERT INTO YYINTM0107 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RM_TY, A_ID, A_IND) VALUES ('C1', 'H1', '" + cm + "', 'DLX', 'DBL', 1)",
                "INSERT INTO YYINTM0107 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RM_TY, A_ID, A_IND) VALUES ('C1', 'H1', '" + cm + "', 'STD', 'SGL', 1)",
                "INSERT INTO YYINTM0106 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RATE_ID, A_ID, A_IND) VALUES ('C1', 'H1', '" + cm + "', 'RACK', 'BAR', 1)",
            })
                f.Exec(db, sql);
            return db;
        }

        // The booking channel: CHMGR reads its name as a plain element, RTR as an element with a code.
        private const string Pos = "<POS><Source><RequestorID ID=\"CM\"/><BookingChannel Type=\"7\"><CompanyName>Booking.com</CompanyName></BookingChannel></Source></POS>";
        /// <summary>
        /// Same as Pos, except the company name carries a Code attribute, in the form RTR reads.
        /// </summary>
        private const string PosRtr = "<POS><Source><RequestorID ID=\"CM\"/><BookingChannel Type=\"7\"><CompanyName Code=\"OTA\">Booking.com</CompanyName></BookingChannel></Source></POS>";

        // One reservation (element item, e.g. HotelReservation) for channel id resId, 2 adults in DBL/BAR from arrival to departure
        // (with roomStay2, a second room stay in SGL/BAR).
        private static string Reservation(string item, string status, string resId, DateTime arr, DateTime dep, string roomStay, string pos, string roomStay2 = null)
        {
            // total is 100 per night, e.g. 2 nights gives "200"; the single Base rate of 100 spans
            // the whole stay.
            string a = arr.ToString("yyyy-MM-dd"), d = dep.ToString("yyyy-MM-dd"), total = (100 * (dep - arr).Days).ToString();
            // Builds one room stay from the extra RoomStay attributes and the room code; each stay
            // points at guest RPH 1 and hotel H1.
            Func<string, string, string> stay = (attrs, room) => "<RoomStay" + attrs + "><RoomTypes><RoomType RoomTypeCode=\"" + room + "\" NumberOfUnits=\"1\"/></RoomTypes><RatePlans><RatePlan RatePlanCode=\"BAR\"/></RatePlans>"
                + "<RoomRates><RoomRate RoomTypeCode=\"" + room + "\" RatePlanCode=\"BAR\" NumberOfUnits=\"1\"><Rates><Rate EffectiveDate=\"" + a + "\" ExpireDate=\"" + d + "\" UnitMultiplier=\"1\">"
                + "<Base AmountBeforeTax=\"100\" AmountAfterTax=\"100\" CurrencyCode=\"INR\"/></Rate></Rates></RoomRate></RoomRates>"
                + "<GuestCounts><GuestCount AgeQualifyingCode=\"10\" Count=\"2\"/></GuestCounts><TimeSpan Start=\"" + a + "\" End=\"" + d + "\"/>"
                + "<Total AmountBeforeTax=\"" + total + "\" AmountAfterTax=\"" + total + "\" CurrencyCode=\"INR\"/><BasicPropertyInfo HotelCode=\"H1\"/><ResGuestRPHs><ResGuestRPH RPH=\"1\"/></ResGuestRPHs></RoomStay>";
            // A null roomStay2 gives one stay; any other value, even "", adds a second SGL stay,
            // which is how the tests ask for two rooms. CreateDateTime is the current time in
            // sortable form.
            return "<" + item + " CreateDateTime=\"" + DateTime.Now.ToString("s") + "\" ResStatus=\"" + status + "\">" + pos + "<UniqueID Type=\"14\" ID=\"" + resId + "\"/>"
                + "<RoomStays>" + stay(roomStay, "DBL") + (roomStay2 == null ? "" : stay(roomStay2, "SGL")) + "</RoomStays>"
                + "<ResGuests><ResGuest ResGuestRPH=\"1\"><Profiles><ProfileInfo><Profile ProfileType=\"1\"><Customer><PersonName><GivenName>John</GivenName><Surname>Smith</Surname></PersonName>"
                + "<Telephone PhoneNumber=\"9800000000\"/><Email>john@example.com</Email></Customer></Profile></ProfileInfo></Profiles></ResGuest></ResGuests>"
                + "<ResGlobalInfo><Total AmountBeforeTax=\"" + total + "\" AmountAfterTax=\"" + total + "\" CurrencyCode=\"INR\"/></ResGlobalInfo></" + item + ">";
        }

        /// <summary>
        /// Builds the Verification block a cancel carries: guest name, the stay's dates and hotel
        /// H1.
        /// </summary>
        private static string Cancel(string resId, DateTime arr, DateTime dep) =>
            "<Verification><PersonName><GivenName>John</GivenName><Surname>Smith</Surname></PersonName><ReservationTimeSpan Start=\"" + arr.ToString("yyyy-MM-dd")
            + "\" End=\"" + dep.ToString("yyyy-MM-dd") + "\"/><BasicPropertyInfo HotelCode=\"H1\"/></Verification>";

        /// <summary>
        /// Attributes for the root of each message built here: the OTA namespace, echo token, time
        /// stamp and version.
        /// </summary>
        private const string Ns = " xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"E1\" TimeStamp=\"2025-01-01T10:00:00\" Version=\"1.0\"";

        /// <summary>
        /// A new interface object for company C1, channel manager CHM and hotel H1, with no
        /// language conversion and today's log date; tests make one per message.
        /// </summary>
        private clsInterCHMGR Chmgr(string db) => new clsInterCHMGR { crConString = f.ConnectionString(db), crCompanyID = "C1", strGdsCode = "CHM", crGDSCde = "CHM",
            crHotelCode = "H1", isLangconvert = "0", crLogDt = DateTime.Today.ToString("MM/dd/yyyy") };

        /// <summary>
        /// Reads the first FO_RESERVE row whose O_NM holds the channel booking id; throws if there
        /// is none.
        /// </summary>
        private DataRow Booking(string db, string resId) => f.Query(db, "SELECT RESERVE_NO, R_NO, RESERVE_STATUS, ROOM_TY_ID, RATE_TY_ID, ARRIVAL_DT, DEPARTURE_DT, GUEST_ID FROM FO_RESERVE WHERE O_NM='" + resId + "'").Rows[0];

        [Fact]
        public void ChmgrBooking_NewModifyCancel()
        {
            string db = BookingProperty("CHM");
            // Assertions further down check the stored card number after the new booking.
            f.Exec(db, "UPDATE YYINTM0105 SET E_ID='1'");                   // the hotel keeps the guest's card
            DateTime arr = DateTime.Today.AddDays(7);
            // A 19-digit card with type, code and expiry, placed inside the guest's Customer
            // element below.
            string card = "<PaymentForm><PaymentCard CardType=\"1\" CardCode=\"VI\" CardNumber=\"4111111111111111111\" ExpireDate=\"1229\"><CardHolderName>John Smith</CardHolderName></PaymentCard></PaymentForm>";

            // The channel's own number comes before the booking id, and the room asks for a late arrival.
            var inter = Chmgr(db);
            // Type 10 carries the channel's own number and Type 14 the booking id that O_NM and
            // the later messages use; the late-arrival request goes into the room stay before its
            // guest references.
            Assert.True(inter.crProcessBooking("<OTA_HotelResNotifRQ" + Ns + " ResStatus=\"Commit\">" + Pos + "<HotelReservations>"
                + Reservation("HotelReservation", "Commit", "BK1", arr, arr.AddDays(2), "", "").Replace("</Customer>", card + "</Customer>")
                    .Replace("<UniqueID Type=\"14\"", "<UniqueID Type=\"10\" ID=\"CRS1\"/><UniqueID Type=\"14\"")
                    .Replace("<ResGuestRPHs>", "<SpecialRequests><SpecialRequest RequestCode=\"LA\"><Text>Late arrival</Text></SpecialRequest></SpecialRequests><ResGuestRPHs>")
                + "</HotelReservations></OTA_HotelResNotifRQ>"), inter.crError);
            var rs = Doc(inter.crData);
            Assert.NotNull(rs.SelectSingleNode("//*[local-name()='Success']"));
            DataRow bk = Booking(db, "BK1");
            // The reply's ResID_Type 3 value is the hotel's reservation number, stored in R_NO.
            Assert.Equal(((XmlElement)rs.SelectSingleNode("//*[@ResID_Type='3']")).GetAttribute("ResID_Value"), bk["R_NO"].ToString());
            // Status reads 1 after a commit and 9 after the cancel below.
            Assert.Equal("1", bk["RESERVE_STATUS"].ToString());
            // DBL maps back to DLX; Trim allows for padded columns.
            Assert.Equal("DLX", bk["ROOM_TY_ID"].ToString().Trim());
            Assert.Equal(arr.AddDays(2), Convert.ToDateTime(bk["DEPARTURE_DT"]));
            Assert.Contains("Late arrival", f.Scalar(db, "SELECT SP_INSTRUCT FROM FO_RESERVE WHERE O_NM='BK1'").ToString());
            // The guest name is stored surname first, comma-separated and upper-cased.
            Assert.Equal("SMITH, JOHN", f.Scalar(db, "SELECT GUEST_NM FROM FO_GUEST WHERE GUEST_ID='" + bk["GUEST_ID"] + "'").ToString().Trim());
            // 15 masking characters plus the last 4 digits make up the 19.
            Assert.Equal("***************1111", f.Scalar(db, "SELECT C_NO FROM FO_GUEST WHERE GUEST_ID='" + bk["GUEST_ID"] + "'").ToString().Trim());   // a 19-digit card, masked
            // The booking holds one room-position row on its arrival night, linked by RESERVE_NO.
            Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO='" + bk["RESERVE_NO"] + "' AND STATUS_DT='" + arr.ToString("MM/dd/yyyy") + "'")));

            inter = Chmgr(db);
            // Modify carries the same BK1 id with the departure one night later.
            Assert.True(inter.crProcessBooking("<OTA_HotelResModifyNotifRQ" + Ns + " ResStatus=\"Modify\">" + Pos + "<HotelResModifies>"
                + Reservation("HotelResModify", "Modify", "BK1", arr, arr.AddDays(3), "", "") + "</HotelResModifies></OTA_HotelResModifyNotifRQ>"), inter.crError);
            Assert.Equal(arr.AddDays(3), Convert.ToDateTime(Booking(db, "BK1")["DEPARTURE_DT"]));

            inter = Chmgr(db);
            // The cancel names the booking by its Type 14 id; the reply's root Status reads
            // Cancelled and the row status becomes 9.
            Assert.True(inter.crProcessBooking("<OTA_CancelRQ" + Ns + " CancelType=\"Cancel\">" + Pos + "<UniqueID Type=\"14\" ID=\"BK1\"/>"
                + Cancel("BK1", arr, arr.AddDays(3)) + "</OTA_CancelRQ>"), inter.crError);
            Assert.Equal("Cancelled", Doc(inter.crData).DocumentElement.GetAttribute("Status"));
            Assert.Equal("9", Booking(db, "BK1")["RESERVE_STATUS"].ToString());
        }

        [Fact]
        public void ChmgrBooking_RejectsIncompleteUnmappedAndDuplicateMessages()
        {
            string db = BookingProperty("CHM");
            DateTime arr = DateTime.Today.AddDays(7);
            // A valid one-night message for BK2, edited below into each faulty case.
            string ok = Reservation("HotelReservation", "Commit", "BK2", arr, arr.AddDays(1), "", "");

            // A message without its room stays is answered with the missing element, and nothing is booked.
            var inter = Chmgr(db);
            // Drops the whole RoomStays element; the message has no line breaks, so the dot
            // matches across it.
            string noStays = System.Text.RegularExpressions.Regex.Replace(ok, "<RoomStays>.*</RoomStays>", "");
            // The call still returns true: the message is answered, with the missing element named
            // in crError.
            Assert.True(inter.crProcessBooking("<OTA_HotelResNotifRQ" + Ns + " ResStatus=\"Commit\">" + Pos + "<HotelReservations>" + noStays + "</HotelReservations></OTA_HotelResNotifRQ>"));
            Assert.Contains("Element Missing - RoomStays", inter.crError);

            // A room type the hotel has not mapped for this channel is refused.
            inter = Chmgr(db);
            // STE has no YYINTM0107 mapping, so the call returns false and leaves no FO_RESERVE
            // row.
            Assert.False(inter.crProcessBooking("<OTA_HotelResNotifRQ" + Ns + " ResStatus=\"Commit\">" + Pos + "<HotelReservations>" + ok.Replace("\"DBL\"", "\"STE\"")
                + "</HotelReservations></OTA_HotelResNotifRQ>"));
            Assert.Contains("Invalid Room Type", inter.crError);
            Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE")));

            // A second room without its guest counts refuses the message, and the first room's booking is rolled back.
            inter = Chmgr(db);
            // The trailing "" adds a second SGL room stay.
            string twoRooms = Reservation("HotelReservation", "Commit", "BK3", arr, arr.AddDays(1), "", "", "");
            // The last GuestCounts belongs to the second stay; the removal runs from its start to
            // the end of its closing tag, a length of closing index + tag length - start.
            int gc = twoRooms.LastIndexOf("<GuestCounts>");
            twoRooms = twoRooms.Remove(gc, twoRooms.IndexOf("</GuestCounts>", gc) + "</GuestCounts>".Length - gc);
            Assert.False(inter.crProcessBooking("<OTA_HotelResNotifRQ" + Ns + " ResStatus=\"Commit\">" + Pos + "<HotelReservations>" + twoRooms + "</HotelReservations></OTA_HotelResNotifRQ>"));
            Assert.Contains("Element Missing - GuestCounts", inter.crError);
            // Zero rows shows the first room did not stay booked.
            Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE")));

            // The same channel booking id is taken once.
            string msg = "<OTA_HotelResNotifRQ" + Ns + " ResStatus=\"Commit\">" + Pos + "<HotelReservations>" + ok + "</HotelReservations></OTA_HotelResNotifRQ>";
            // The first send books BK2; the identical second send is refused and the single row
            // remains.
            Assert.True(Chmgr(db).crProcessBooking(msg));
            inter = Chmgr(db);
            Assert.False(inter.crProcessBooking(msg));
            Assert.Contains("Cannot create Duplicate Booking", inter.crError);
            Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE")));
        }

        // Two rooms in one CHMGR message: each room is booked with its own guest counts, its own request and comment, and the guest's
        // address lines are taken once for each.
        [Fact]
        public void ChmgrBooking_TwoRoomsKeepTheirOwnGuestCountsAndAddress()
        {
            string db = BookingProperty("CHM");
            DateTime arr = DateTime.Today.AddDays(7);
            // Two rooms, DBL first and then SGL from the "" argument.
            string msg = Reservation("HotelReservation", "Commit", "BK4", arr, arr.AddDays(1), "", "", "");
            // IndexOf finds the first room's ResGuestRPHs, so the request and comment go into that
            // room only.
            msg = msg.Insert(msg.IndexOf("<ResGuestRPHs>"), "<SpecialRequests><SpecialRequest RequestCode=\"LA\"><Text>Late arrival</Text></SpecialRequest></SpecialRequests>"
                + "<Comments><Comment><Text>Extra cot</Text></Comment></Comments>");                                          // a request and comment in the first room only
            // The first closing GuestCounts tag is the first room's, so only DLX gets the child;
            // the one Email element gets an address of two lines, a city and a postal code in
            // front of it.
            msg = msg.Insert(msg.IndexOf("</GuestCounts>"), "<GuestCount AgeQualifyingCode=\"8\" Count=\"1\"/>")     // and a child
                .Replace("<Email>", "<Address><AddressLine>1 Main Road</AddressLine><AddressLine>Camp</AddressLine><CityName>Pune</CityName><PostalCode>411001</PostalCode></Address><Email>");
            var inter = Chmgr(db);
            Assert.True(inter.crProcessBooking("<OTA_HotelResNotifRQ" + Ns + " ResStatus=\"Commit\">" + Pos + "<HotelReservations>" + msg + "</HotelReservations></OTA_HotelResNotifRQ>"), inter.crError);
            string rooms = "";
            foreach (DataRow r in f.Query(db, "SELECT ROOM_TY_ID, ADULT, CHILD, ADD1 FROM FO_RESERVE WHERE O_NM='BK4' ORDER BY RESERVE_NO").Rows)
                rooms += r[0].ToString().Trim() + " " + r[1] + " " + r[2] + " " + r[3].ToString().Trim() + ";";
            // Each entry is room type, adults, children and ADD1: both rooms carry both address
            // lines joined by a space, and only DLX has the child.
            Assert.Equal("DLX 2 1 1 Main Road Camp;STD 2 0 1 Main Road Camp;", rooms);
            // One entry per room: the first holds the service request and comment, the second is
            // empty.
            Assert.Equal("Service :Late arrival Extra cot;;", Texts(db, "BK4"));

            // Two reservations in one message: each is booked with its own guest, only its own guest's address and only its own comment.
            inter = Chmgr(db);
            // BK5 gets an address and a reservation comment with a portal; BK6 is the same
            // reservation with another given name and has neither.
            Assert.True(inter.crProcessBooking("<OTA_HotelResNotifRQ" + Ns + " ResStatus=\"Commit\">" + Pos + "<HotelReservations>"
                + Reservation("HotelReservation", "Commit", "BK5", arr, arr.AddDays(1), "", "").Replace("<Email>", "<Address><AddressLine>1 Main Road</AddressLine><CityName>Pune</CityName></Address><Email>")
                    .Replace("</ResGlobalInfo>", "<Comments><Comment><Text>Honeymoon</Text><Portal RefName=\"Booking.com\"/></Comment></Comments></ResGlobalInfo>")
                + Reservation("HotelReservation", "Commit", "BK6", arr, arr.AddDays(1), "", "").Replace("John", "Mary") + "</HotelReservations></OTA_HotelResNotifRQ>"), inter.crError);
            string guests = "";
            foreach (DataRow r in f.Query(db, "SELECT O_NM, GUEST1_NM, ADD1 FROM FO_RESERVE WHERE O_NM IN ('BK5', 'BK6') ORDER BY O_NM").Rows)
                guests += r[0].ToString().Trim() + " " + r[1].ToString().Trim() + " " + r[2].ToString().Trim() + ";";
            // GUEST1_NM is "Surname, Given" in the case sent; BK6's empty trimmed address leaves
            // one space before its semicolon.
            Assert.Equal("BK5 Smith, John 1 Main Road;BK6 Smith, Mary ;", guests);
            // The comment is stored with "OTA:" and the portal's RefName after it.
            Assert.Equal("Honeymoon OTA:Booking.com;", Texts(db, "BK5"));
            Assert.Equal(";", Texts(db, "BK6"));
        }

        [Fact]
        public void RtrBooking_RetrievedReservationsAreCommittedModifiedAndCancelled()
        {
            // RESAV is the channel manager code for the RTR booking tests.
            string db = BookingProperty("RESAV");
            f.Exec(db, "UPDATE FO_TRN_TYPE SET TRN_SNO=12345678 WHERE TRN_TY_ID='G'"); // a guest counter past seven digits
            DateTime arr = DateTime.Today.AddDays(7);
            // A new object per message; mode N, A or C sets crResMode for a new, amended or
            // cancelled booking.
            Func<string, clsInterRTR> rtr = mode => new clsInterRTR { crConString = f.ConnectionString(db), crCompanyID = "C1", strGdsCode = "RESAV", crGDSCde = "RESAV",
                crHotelCode = "H1", isLangconvert = "0", crLogDt = DateTime.Today.ToString("MM/dd/yyyy"), crResMode = mode };
            // Wraps reservations in a retrieve reply, the form in which RTR takes them.
            Func<string, string> rs = body => "<OTA_ResRetrieveRS" + Ns + "><Success/><ReservationsList>" + body + "</ReservationsList></OTA_ResRetrieveRS>";

            // Only the first room (L1) asks for a late arrival and has a comment.
            Func<string, int, string> stays = (status, nights) =>
            {
                // Status "New" is sent as ResStatus Commit; the two stays get line ids L1 and L2
                // and the same stay status.
                string res = Reservation("HotelReservation", status == "New" ? "Commit" : status, "RT1", arr, arr.AddDays(nights),
                    " roomreservation_id=\"L1\" roomstaystatus=\"" + status + "\"", PosRtr, " roomreservation_id=\"L2\" roomstaystatus=\"" + status + "\"");
                return rs(res.Insert(res.IndexOf("<ResGuestRPHs>"), "<SpecialRequests><SpecialRequest RequestCode=\"LA\"><Text>Late arrival</Text></SpecialRequest></SpecialRequests>"
                    + "<Comments><Comment><Text>Extra cot</Text></Comment></Comments>"));
            };
            // Each line of RT1 (by channel line id): status, room type and nights.
            Func<string> lines = () =>
            {
                // Rows are ordered by O_NM_LINE, the channel line id, so L1 (DLX) comes before L2
                // (STD); nights are departure minus arrival.
                string res = "";
                foreach (DataRow r in f.Query(db, "SELECT RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT FROM FO_RESERVE WHERE O_NM='RT1' ORDER BY O_NM_LINE").Rows)
                    res += r[0] + " " + r[1].ToString().Trim() + " " + (Convert.ToDateTime(r[3]) - Convert.ToDateTime(r[2])).Days + ";";
                return res;
            };

            var inter = rtr("N");
            Assert.True(inter.crProcessBooking(stays("New", 2)), inter.crError);
            // Both lines are at status 1 for 2 nights.
            Assert.Equal("1 DLX 2;1 STD 2;", lines());
            Assert.Equal("Service :Late arrival Extra cot;;", Texts(db, "RT1"));   // each room's own request and comment
            // Counter G starts at 12345678, so the first guest id is the next number, 12345679,
            // eight digits long.
            Assert.Equal("12345679", f.Scalar(db, "SELECT MIN(GUEST_ID) FROM FO_RESERVE WHERE O_NM='RT1'").ToString().Trim());

            // The booking class's own entry points, as the hotel system calls them: guest O'Brien booked, then amended with a remark.
            foreach (string mode in new[] { "N", "A" })
                using (var cn = new System.Data.SqlClient.SqlConnection(f.ConnectionString(db)))
                {
                    // Mode N creates RT9 and mode A amends it with an instruction containing an
                    // apostrophe; the surname has one too.
                    var bk = new clsBookingRTR { crConString = f.ConnectionString(db), crCompanyID = "C1", crGdsCode = "RESAV", crHotelCode = "H1", criHResId = "RT9", crArrival = arr, crDeparture = arr.AddDays(1),
                        crRooms = 1, crAdults = 2, crRoomType = "DLX", crRateCode = "RACK", crTariffAmt = 100, crRMode = mode, crResInst = mode == "A" ? "Guest's cot" : "", crGstSpReq = "", crVouchNo = "",
                        ccArrTm = "", ccDeptTm = "", crCompanyCode = "", crTrvAgentCode = "", crResGuest = new[] { new crGuestCHMGR { gsFirstName = "John", gsLastName = "O'Brien" } }, crResCompany = new crCompany { cmName = "" } };
                    // Each call runs in its own transaction on the given command, committed only
                    // after the call reports success.
                    cn.Open();
                    var cmd = new System.Data.SqlClient.SqlCommand("", cn, cn.BeginTransaction());
                    long no;
                    // Create returns true on success and the new number through no; amend returns
                    // a count, where success is above 0; crResult carries the failure text.
                    Assert.True(mode == "N" ? bk.crCreateBooking("T", cmd, true, 1, 1, false, 0, out no, new DataTable()) : bk.crAmendBooking("T", cmd, true, 1, 1, false, 0, new DataTable()) > 0, bk.crResult);
                    cmd.Transaction.Commit();
                }
            // The guest name comes out as "Surname, Given" and the amend's instruction is kept,
            // apostrophes intact.
            Assert.Equal("O'Brien, John Guest's cot", f.Scalar(db, "SELECT GUEST1_NM + ' ' + SP_INSTRUCT FROM FO_RESERVE WHERE O_NM='RT9'").ToString());

            // Modified line by line (the hotel's multi-row amend); without it, the amend changes the booking's first line.
            inter = rtr("A");
            // With V1_IND 1, each line takes its own modified stay, so both lines now have 4
            // nights.
            Assert.True(inter.crProcessBooking(stays("Modify", 4)), inter.crError);
            Assert.Equal("1 DLX 4;1 STD 4;", lines());
            // Clears the line-by-line flag, so the next amend goes to the booking's first line.
            f.Exec(db, "UPDATE YYINTM0105 SET V1_IND=0");
            inter = rtr("A");
            // A single L1 stay of 3 nights: DLX becomes 3 nights and STD keeps 4.
            Assert.True(inter.crProcessBooking(rs(Reservation("HotelReservation", "Modify", "RT1", arr, arr.AddDays(3), " roomreservation_id=\"L1\" roomstaystatus=\"Modify\"", PosRtr))), inter.crError);
            Assert.Equal("1 DLX 3;1 STD 4;", lines());

            inter = rtr("C");
            // The cancel names RT1 by id; both lines go to status 9 and keep their nights.
            Assert.True(inter.crProcessBooking(rs("<HotelReservation ResStatus=\"Cancel\">" + PosRtr + "<UniqueID Type=\"14\" ID=\"RT1\"/>" + Cancel("RT1", arr, arr.AddDays(3)) + "</HotelReservation>")), inter.crError);
            Assert.Equal("9 DLX 3;9 STD 4;", lines());

            // A second room without guest counts fails the booking; the first room is rolled back at once, so the next booking goes through.
            string two = rs(Reservation("HotelReservation", "Commit", "RT4", arr, arr.AddDays(1), "", PosRtr, ""));
            // The second stay's GuestCounts sits just before its TimeSpan; the Remove below cuts
            // from it up to the TimeSpan.
            int gc = two.LastIndexOf("<GuestCounts>");
            inter = rtr("N");
            Assert.False(inter.crProcessBooking(two.Remove(gc, two.IndexOf("<TimeSpan", gc) - gc)));
            inter = rtr("N");
            // RT5 then books and RT4 has no rows, so the failed booking's first room was not left
            // behind.
            Assert.True(inter.crProcessBooking(rs(Reservation("HotelReservation", "Commit", "RT5", arr, arr.AddDays(1), "", PosRtr))), inter.crError);
            Assert.Equal("0", f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE WHERE O_NM='RT4'").ToString());

            // Two reservations in one message, the first priced night by night and with a child: each is booked once, with its
            // own guest, only its own guest's address, its own rate and its own guest counts.
            string night2 = arr.AddDays(1).ToString("yyyy-MM-dd");
            // RT6 has two nights, a two-line address, a child, night one at 100 and night two at
            // 120 (the single rate now ends at night two and a second Rate follows), plus a
            // reservation comment. RT7 has another given name and each exact "100" amount turned
            // to "90"; the totals read "200" and are untouched.
            inter = rtr("N");
            Assert.True(inter.crProcessBooking(rs(Reservation("HotelReservation", "Commit", "RT6", arr, arr.AddDays(2), "", PosRtr)
                    .Replace("<Email>", "<Address><AddressLine>1 Main Road</AddressLine><AddressLine>Camp</AddressLine><CityName>Pune</CityName></Address><Email>")
                    .Replace("</GuestCounts>", "<GuestCount AgeQualifyingCode=\"8\" Count=\"1\"/></GuestCounts>")
                    .Replace("ExpireDate=\"" + arr.AddDays(2).ToString("yyyy-MM-dd") + "\"", "ExpireDate=\"" + night2 + "\"").Replace("</Rate></Rates>", "</Rate><Rate EffectiveDate=\"" + night2
                        + "\" ExpireDate=\"" + arr.AddDays(2).ToString("yyyy-MM-dd") + "\" UnitMultiplier=\"1\"><Base AmountBeforeTax=\"120\" AmountAfterTax=\"120\" CurrencyCode=\"INR\"/></Rate></Rates>")
                    .Replace("</ResGlobalInfo>", "<Comments><Comment><Text>Honeymoon</Text><Portal RefName=\"Booking.com\"/></Comment></Comments></ResGlobalInfo>")
                + Reservation("HotelReservation", "Commit", "RT7", arr, arr.AddDays(2), "", PosRtr).Replace("John", "Mary").Replace("\"100\"", "\"90\""))), inter.crError);
            string booked = "";
            foreach (DataRow r in f.Query(db, "SELECT O_NM, GUEST1_NM, ADD1, TARIFF, ADULT, CHILD FROM FO_RESERVE WHERE O_NM IN ('RT6', 'RT7') ORDER BY O_NM").Rows)
                booked += r[0].ToString().Trim() + " " + r[1].ToString().Trim() + " " + r[2].ToString().Trim() + " " + Convert.ToInt32(r[3]) + " " + r[4] + " " + r[5] + ";";
            // RT6 stores 100, the first night's amount, and one child; RT7 stores 90, no address
            // and no child.
            Assert.Equal("RT6 Smith, John 1 Main Road Camp 100 2 1;RT7 Smith, Mary  90 2 0;", booked);
            Assert.Equal("Honeymoon OTA:Booking.com;", Texts(db, "RT6"));   // only the first has a reservation comment
            Assert.Equal(";", Texts(db, "RT7"));
        }

        // Each line of a booking (by channel id): its instructions and its message, spaces and line breaks closed up, in booking order.
        private string Texts(string db, string resId)
        {
            // Joins SP_INSTRUCT and SP_MESSAGE, splits on spaces and line breaks with empty parts
            // dropped, then rejoins with single spaces; a row with neither text gives just ";".
            string res = "";
            foreach (DataRow r in f.Query(db, "SELECT SP_INSTRUCT, SP_MESSAGE FROM FO_RESERVE WHERE O_NM='" + resId + "' ORDER BY RESERVE_NO").Rows)
                res += string.Join(" ", (r[0] + " " + r[1]).Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) + ";";
            return res;
        }

        [Fact]
        public void FailureMail_ReachesTheMailServer()
        {
            // A local SMTP server; WaitFor waits until a received mail holds the given words.
            using (var smtp = new Tests.Support.SmtpServer())
            {
                // The sm fields fill the mail's booking details; server, port, sender and receiver
                // are passed to SendMail.
                var inter = new clsInterCHMGR { smResSts = "", smgstNm = "John Smith", smChnlCRSNo = "BK9", smrmType = "DBL", smrtType = "BAR", smHotelNm = "H1" };
                // Mode N gives the create-failure subject.
                inter.SendMail("Rooms Not Available", "", "127.0.0.1", smtp.Port, false, "", "", "pms@hotel.test", "ops@hotel.test", "", "", 0, "N", "0");
                Assert.Contains("Subject: Channel Manager Reservation failed to create in PMS", smtp.WaitFor("failed to create in PMS"));

                // Mode C gives the cancel-failure subject, here from an RTR object with no fields
                // set.
                new clsInterRTR().SendMail("Reservation Not Found", "", "127.0.0.1", smtp.Port, false, "", "", "pms@hotel.test", "ops@hotel.test", "", "", 0, "C", "0");
                Assert.Contains("Subject: Channel Manager Reservation failed to cancel in PMS", smtp.WaitFor("failed to cancel in PMS"));
            }
        }

        [Fact]
        public void Setup_SavesChannelManagerMappingsAndUrls()
        {
            // A bare database with only an FO_CONTROL row for C1, so each mapping row comes from
            // the setup calls.
            string db = f.NewDatabase("chmgrsetup");
            string cs = f.ConnectionString(db);
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID) VALUES ('C1')");
            var trans = new GetChannelManagerTrans { crConString = cs };
            // The lower-case code "chm" is stored as CHM, and PMSInvAppl "2" ends up in
            // FO_CONTROL.F24_IND.
            trans.objChmgrMaster = new clsChmgrMaster { CompanyId = "C1", chmrgCode = "chm", chmrgName = "Channel", chmrgUser = "CMUSER", HotalCode = "H1",
                Currency = "INR", ReservationNext = "30", Inclusivetax = "1", Active = "1", PMSInvAppl = "2", LinkCode = "CHM" };
            trans.fnSaveChannelManager("New", "U1", cs);
            // RateInd "0" leaves RT_IND null, as the check below requires.
            trans.fnGetSavePropertyLink(new List<clsPropertyLinkData> { new clsPropertyLinkData { CompanyId = "C1", ChmgrId = "CHM", HotelCode = "H1", UserName = "u1",
                UserPassword = "p1", IDContext = "CTX", Active = "1", ResInd = "1", InvInd = "1", RateInd = "0" } }, "U1", cs);
            trans.fnGetSaveRoomType(new List<clsRoomTypeLinkData> { new clsRoomTypeLinkData { CompanyId = "C1", ChmgrId = "CHM", HotelCode = "H1", RTypeID = "DLX", txtRoomTypeCode = "DBL", Active = "1" } }, "U1", cs);
            trans.fnGetSaveRateTypeLink(new List<clsRateTypeLinkData> { new clsRateTypeLinkData { CompanyId = "C1", ChmgrId = "CHM", HotelCode = "H1", RateTypeID = "RACK", chrmgRateType = "BAR", Active = "1" } }, "U1", cs);
            // The fields named for RS carry the RI method and URL that are saved into YYINTM0102.
            trans.fnGetInfo(new List<clsInfoData> { new clsInfoData { CompanyId = "C1", ChmgrId = "CHM", hdnHotelCode_RS = "H1", ddlGdsInf_RS = "RI", txtGdsUrl_RS = "http://cm/ri", chk_RS = "1" } }, "U1", cs);

            DataTable cm = f.Query(db, "SELECT CM_ID, CM_NM, C_ID, B_IND, A_IND, RES_MAX, L_UID FROM YYINTM0101");
            Assert.Single(cm.Rows);
            Assert.Equal("CHM", cm.Rows[0]["CM_ID"].ToString().Trim());          // upper-cased
            Assert.Equal("CMUSER", cm.Rows[0]["L_UID"].ToString().Trim());
            Assert.Equal("2", f.Scalar(db, "SELECT F24_IND FROM FO_CONTROL").ToString());
            Assert.Equal("u1", f.Scalar(db, "SELECT G_USR FROM YYINTM0105 WHERE CM_ID='CHM' AND INT_HOTEL_ID='H1' AND A_IND=1 AND INV_IND=1 AND RT_IND IS NULL").ToString());
            Assert.Equal("DBL", f.Scalar(db, "SELECT A_ID FROM YYINTM0107 WHERE RM_TY='DLX' AND A_IND=1").ToString());
            Assert.Equal("BAR", f.Scalar(db, "SELECT A_ID FROM YYINTM0106 WHERE RATE_ID='RACK' AND A_IND=1").ToString());
            Assert.Equal("http://cm/ri", f.Scalar(db, "SELECT I_URL FROM YYINTM0102 WHERE I_METH='RI' AND A_IND=1").ToString());

            // A second save of the same keys updates the rows in place; "0" clears a flag.
            trans.objChmgrMaster.chmrgName = "Renamed"; trans.objChmgrMaster.Active = "0";
            // Open with Active "0" renames the same row and leaves A_IND null.
            trans.fnSaveChannelManager("Open", "U2", cs);
            // Saving DLX again with code KNG replaces DBL in place, so YYINTM0107 still has one
            // row.
            trans.fnGetSaveRoomType(new List<clsRoomTypeLinkData> { new clsRoomTypeLinkData { CompanyId = "C1", ChmgrId = "CHM", HotelCode = "H1", RTypeID = "DLX", txtRoomTypeCode = "KNG", Active = "1" } }, "U2", cs);
            Assert.Equal("Renamed", f.Scalar(db, "SELECT CM_NM FROM YYINTM0101").ToString());
            Assert.Equal(DBNull.Value, f.Scalar(db, "SELECT A_IND FROM YYINTM0101"));
            Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM YYINTM0107")));
            Assert.Equal("KNG", f.Scalar(db, "SELECT A_ID FROM YYINTM0107").ToString());

            // Settings load for C1 and fail for C2, which has no rows.
            Assert.True(new clsCrsConfig { wsConString = cs, wsCompanyID = "C1" }.ccLoadSettings_1("H1", "U1"));
            Assert.False(new clsCrsConfig { wsConString = cs, wsCompanyID = "C2" }.ccLoadSettings_1("H1", "U1"));
        }

        [Fact]
        public void Setup_PropertyNameAndHotelPairAreUnique()
        {
            string db = f.NewDatabase("chmgrprop");
            string cs = f.ConnectionString(db);
            // Property name, codes and connection details for the page's save.
            var page = new clsControlpagetTrn { objclsData = new clsControlpagetTrn.clsObjCM { PropertyName = "hotel one", ChannelMngCode = "CHM", CompanyID = "C1",
                CMHotelID = "CMH1", InternalHotelID = "H1", ServerName = f.Server, DBName = db, User = "sa", Password = "sa", ChkActive = "1" } };
            // An empty string means saved; the name is stored upper-cased under company WS.
            Assert.Equal("", page.fnSaveChannelManager("New", "U1", cs));
            Assert.Equal("HOTEL ONE", f.Scalar(db, "SELECT COMPANY_NM FROM YYINTM0100 WHERE WIN_PROP_ID='C1' AND COMPANY_ID='WS' AND VACT_HOTEL_ID='0'").ToString());
            // The same name again is refused.
            Assert.Equal("Property Name already exists!...", page.fnSaveChannelManager("New", "U1", cs));
            page.objclsData.PropertyName = "Hotel Two";
            // A new name with the same CM hotel id is refused with this message.
            Assert.Equal("CM Hotel ID Name already exists!...", page.fnSaveChannelManager("New", "U1", cs));
            page.objclsData.PropertyName = "Hotel One"; page.objclsData.DBName = "other";
            // Open with the existing name updates the row, so DB_N becomes "other".
            Assert.Equal("", page.fnSaveChannelManager("Open", "U1", cs));
            Assert.Equal("other", f.Scalar(db, "SELECT DB_N FROM YYINTM0100").ToString());
            // A save that fails (no password set) says so.
            page.objclsData.Password = null;
            // With a null password the save returns a non-empty message.
            Assert.NotEqual("", page.fnSaveChannelManager("Open", "U1", cs));
        }

        [Fact]
        public void MultiRowAmend_MoreRoomsThanAreFreeIsRefused()
        {
            string db = BookingProperty("RESAV");
            DateTime arr = DateTime.Today.AddDays(7);
            // Sends RT2 (one DBL line L1 of the given rooms) as a new or a line-by-line modified booking; gives "" or the error.
            Func<string, int, string> send = (status, rooms) =>
            {
                // Mode N books anew and A modifies line by line; the NumberOfUnits replacement
                // sets the room count on both RoomType and RoomRate.
                var inter = new clsInterRTR { crConString = f.ConnectionString(db), crCompanyID = "C1", strGdsCode = "RESAV", crGDSCde = "RESAV",
                    crHotelCode = "H1", isLangconvert = "0", crLogDt = DateTime.Today.ToString("MM/dd/yyyy"), crResMode = status == "New" ? "N" : "A" };
                return inter.crProcessBooking("<OTA_ResRetrieveRS" + Ns + "><Success/><ReservationsList>" + Reservation("HotelReservation", status == "New" ? "Commit" : status, "RT2", arr, arr.AddDays(2),
                    " roomreservation_id=\"L1\" roomstaystatus=\"" + status + "\"", PosRtr).Replace("NumberOfUnits=\"1\"", "NumberOfUnits=\"" + rooms + "\"")
                    + "</ReservationsList></OTA_ResRetrieveRS>") ? "" : inter.crError;
            };
            // One DLX room is booked for two nights.
            Assert.Equal("", send("New", 1));
            // The other 9 DLX rooms are taken, so the amend to 2 rooms is refused as such and the booking keeps its 1 room.
            Held(db, arr, 9);
            Held(db, arr.AddDays(1), 9);
            // The amend is refused with the availability error, and RESERVE_ROOMS stays at 1.
            Assert.Contains("Rooms Not Available", send("Modify", 2));
            Assert.Equal("1", f.Scalar(db, "SELECT RESERVE_ROOMS FROM FO_RESERVE WHERE O_NM='RT2'").ToString());
        }
    }
}
