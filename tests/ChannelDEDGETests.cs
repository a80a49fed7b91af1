/*
 * Tests the DEDGE channel classes of ChannelManagerLib against a SQL Server fixture and an
 * in-process HTTP endpoint that records every body posted to it. Most tests build a database with
 * ChannelEndpoint.Property, which points every channel URL at that endpoint. Each test then runs
 * one fetch, push or booking call and checks both the XML the endpoint received and the rows left
 * in the database. The test class constructor writes wins.xml before any library class is built.
 * Booking tests pass hand-built OTA_HotelResNotifRQ text to clsInterDEDGE.crProcessBooking and
 * read its reply from crData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using ChannelManagerLib;
using Tests.Support;
using Xunit;

namespace Tests
{
    // The channel's HTTP end for the DEDGE, SNX and TC tests: keeps every body posted to it and answers
    // the OTA request with its RS holding <Success/>, inside a SOAP envelope when the request was one.
    internal sealed class ChannelEndpoint : HttpEndpoint
    {
        // A hotel company linked to channel cm under hotel code hotel, the same at the channel (user / pwd);
        // room type DLX (10 rooms) sold as "DBL", rate RACK sold as "BAR"; every URL at url.
        public static string Property(SqlServerFixture f, string name, string company, string cm, string hotel, string user, string pwd, string url)
        {
            // The returned name is the database that later Exec calls and the tests' connection
            // strings use.
            string db = f.NewDatabase(name);
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, COMPANY_NM, LOC_SEQ_NO, BASE_CURRENCY_ID) VALUES ('" + company + "', 'Hotel One', 1, 'INR')");
            f.Exec(db, "INSERT INTO MST_UTC (LOC_SEQ_NO, UTC_TM) VALUES (1, '+00:00')");
            // CUR_DT is today, written MM/dd/yyyy, and the inventory tests key their expected
            // nights from DateTime.Today, so they depend on this row.
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, CUR_DT, N6_IND, CONNECT_IND, J_IND) VALUES ('" + company + "', '" + DateTime.Today.ToString("MM/dd/yyyy") + "', 0, 0, 0)");
            // Ten rooms with a 20 percent over-booking share. With O1_IND on, the inventory test
            // expects 10 + 2 − 5 held = 7 free.
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS, OVER_BOOK_PER) VALUES ('" + company + "', 'DLX', 10, 20)");
            // RES_MAX 3 is the number of nights a full push covers (today, tomorrow, the day
            // after), as the three YYINTT0102 rows counted later show. C_ID is the currency id
            // that the rate test overrides.
            f.Exec(db, "INSERT INTO YYINTM0101 (COMPANY_ID, CM_ID, INT_HOTEL_ID, L_UID, RES_MAX, C_ID, A_IND) VALUES ('" + company + "', '" + cm + "', '" + hotel + "', 'CMUSER', 3, 'INR', 1)");
            // One URL row for each of RS, RI and RT, all set to the same url, so every push lands
            // on the one endpoint whatever method it uses.
            foreach (string meth in new[] { "RS", "RI", "RT" })
                f.Exec(db, "INSERT INTO YYINTM0102 (COMPANY_ID, INT_HOTEL_ID, CM_ID, I_METH, I_URL, A_IND) VALUES ('" + company + "', '" + hotel + "', '" + cm + "', '" + meth + "', '" + url + "', 1)");
            // A_ID starts equal to the hotel code; the inventory test changes it to tell the two
            // apart. O1_IND 0 leaves the over-booking share out until a test sets it.
            f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, INT_HOTEL_ID, A_ID, CM_ID, A_IND, INV_IND, G_USR, G_PWD, ID_CONTEXT, O1_IND, T1_IND) VALUES ('" + company + "', '" + hotel + "', '" + hotel + "', '" + cm + "', 1, 1, '" + user + "', '" + pwd + "', 'CTX', 0, 0)");
            // Maps the PMS room type DLX to the channel code DBL, which the pushes send and which
            // incoming bookings use.
            f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RM_TY, A_ID, A_IND) VALUES ('" + company + "', '" + hotel + "', '" + cm + "', 'DLX', 'DBL', 1)");
            // Maps the PMS rate RACK to the channel rate plan BAR in the same way.
            f.Exec(db, "INSERT INTO YYINTM0106 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RATE_ID, A_ID, A_IND) VALUES ('" + company + "', '" + hotel + "', '" + cm + "', 'RACK', 'BAR', 1)");
            return db;
        }

        // rooms of a room type held on a night.
        public static void Held(SqlServerFixture f, string db, string company, DateTime night, int rooms, string type = "DLX")
        {
            // Each call adds a separate row, so rooms for one night and type add up: calls of 3
            // and then 2 for today leave 5 held and 5 of 10 free.
            f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, IN_OUT_IND, ROOMS) VALUES ('" + company + "', '"
                + night.ToString("MM/dd/yyyy") + "', '" + type + "', 'A', 'I', " + rooms + ")");
        }

        /// <summary>
        /// Passes Success as the reply builder; the base HttpEndpoint provides the Url and Posts
        /// the tests read.
        /// </summary>
        public ChannelEndpoint() : base(Success) { }

        /// <summary>
        /// Builds the reply by renaming the request root from …RQ to …RS, keeping its namespace and
        /// EchoToken, and wrapping the result in a SOAP envelope only when the request was one. A
        /// SOAP OTA_HotelAvailNotifRQ with EchoToken "E1" gets a SOAP OTA_HotelAvailNotifRS with
        /// EchoToken "E1" and &lt;Success/&gt;.
        /// </summary>
        static string Success(string body)
        {
            var doc = new XmlDocument();
            doc.LoadXml(body);
            XmlElement rq = doc.DocumentElement;
            bool soap = rq.LocalName == "Envelope";
            // The request element must be the first child node of Body; otherwise the cast or the
            // later attribute read fails.
            if (soap) rq = (XmlElement)doc.GetElementsByTagName("Body", rq.NamespaceURI)[0].FirstChild;
            // Replace changes every "RQ" in the name, for example OTA_HotelRateAmountNotifRQ
            // becomes OTA_HotelRateAmountNotifRS.
            string rs = rq.LocalName.Replace("RQ", "RS");
            // GetAttribute returns an empty string when the attribute is absent, so a request
            // without EchoToken gets EchoToken="".
            string answer = "<" + rs + " xmlns=\"" + rq.NamespaceURI + "\" EchoToken=\"" + rq.GetAttribute("EchoToken") + "\"><Success/></" + rs + ">";
            if (soap) answer = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + answer + "</soap:Body></soap:Envelope>";
            return answer;
        }

        /// <summary>
        /// LoadXml throws on malformed text, so passing a post through Doc also asserts that it is
        /// well-formed XML.
        /// </summary>
        public static XmlDocument Doc(string xml) { var d = new XmlDocument(); d.LoadXml(xml); return d; }
        /// <summary>
        /// XPath 1.0 has no default namespace, so OTA, SOAP and WS-Security elements can only be
        /// matched through the o, s and w prefixes registered here.
        /// </summary>
        public static XmlNamespaceManager Ota(XmlDocument d)
        {
            var n = new XmlNamespaceManager(d.NameTable);
            n.AddNamespace("o", "http://www.opentravel.org/OTA/2003/05");
            n.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
            n.AddNamespace("w", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            return n;
        }

        // Every ChannelManagerLib class makes a clsDbUtil, which reads wins.xml beside the program.
        public static void Wins(SqlServerFixture f)
        {
            // The file sits beside the test binaries, where the library looks for it.
            string wins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wins.xml");
            // An existing file is left untouched, so the first write wins and later fixtures'
            // server names are never written.
            if (!File.Exists(wins))
                File.WriteAllText(wins, "<wins><conn><SNM>" + f.Server + "</SNM><DNM>master</DNM><USR>sa</USR><PWD>sa</PWD><POSTURL></POSTURL>" +
                    "<PARTIAL_INV_INTERVAL>5</PARTIAL_INV_INTERVAL><STOP_INVENTORY>0</STOP_INVENTORY></conn></wins>");
        }
    }

    // The DEDGE channel: the fetch request (clsInterDEDGE.xmlFetch_DEDGEDR), inventory (GetInventoryDEDGE),
    // rates (GetRateMsgDEDGE) and reservations (clsInterDEDGE.crProcessBooking).
    [Collection("sql")]
    public class ChannelDEDGETests
    {
        /// <summary>
        /// The shared fixture of the "sql" collection; xUnit does not run tests of one collection
        /// in parallel, so they do not overlap on the server.
        /// </summary>
        private readonly SqlServerFixture f;
        /// <summary>
        /// xUnit builds a new instance for each test, so the wins.xml check runs before every test.
        /// </summary>
        public ChannelDEDGETests(SqlServerFixture f) { this.f = f; ChannelEndpoint.Wins(f); }

        // Hotel C1 linked to channel DEDGE under hotel code DH1, the same at the channel (user du / dp): the push
        // classes name the hotel by either.
        private string Property(string url) => ChannelEndpoint.Property(f, "dedge", "C1", "DEDGE", "DH1", "du", "dp", url);

        /// <summary>
        /// Shorthand for ChannelEndpoint.Held with company C1.
        /// </summary>
        private void Held(string db, DateTime night, int rooms, string type = "DLX") => ChannelEndpoint.Held(f, db, "C1", night, rooms, type);

        /// <summary>
        /// Collects BookingLimit from every AvailStatusMessage in the given posts, keyed by the
        /// channel room code, a space and the Start date of the message's first child element. A
        /// range covering several nights is keyed by its first night only, and a later post
        /// overwrites an equal key.
        /// </summary>
        private static Dictionary<string, string> Limits(params string[] posts)
        {
            var res = new Dictionary<string, string>();
            foreach (string post in posts)
            {
                var d = ChannelEndpoint.Doc(post);
                foreach (XmlElement m in d.SelectNodes("//o:AvailStatusMessage", ChannelEndpoint.Ota(d)))
                {
                    var c = (XmlElement)m.FirstChild;
                    res[c.GetAttribute("InvTypeCode") + " " + c.GetAttribute("Start")] = m.GetAttribute("BookingLimit");
                }
            }
            return res;
        }

        // The SOAP OTA_ReadRQ asking for the hotel's undelivered reservations of one status.
        [Fact]
        public void Fetch_AsksForTheHotelsUndeliveredReservations()
        {
            // No database is set up for this test; only the returned XML is checked.
            var inter = new clsInterDEDGE { crConString = "unused", strGdsCode = "DEDGE" };
            // Status "2" yields ResStatus Modify, as asserted below; "tk" is the last argument.
            var d = ChannelEndpoint.Doc(inter.xmlFetch_DEDGEDR("usr", "pw", "LOC1", "DH1", "2", "tk"));
            var ns = ChannelEndpoint.Ota(d);
            Assert.Equal("usr", d.SelectSingleNode("/s:Envelope/s:Header/w:Security/w:UsernameToken/w:Username", ns).InnerText);
            Assert.Equal("pw", d.SelectSingleNode("//w:Password", ns).InnerText);
            // A password holding & and < must come back unchanged after parsing, which needs the
            // builder to escape XML special characters; unescaped text would make Doc throw.
            Assert.Equal("p&w<1", ChannelEndpoint.Doc(inter.xmlFetch_DEDGEDR("usr", "p&w<1", "LOC1", "DH1", "2", "tk")).SelectSingleNode("//w:Password", ns).InnerText);
            Assert.Equal("DH1", ((XmlElement)d.SelectSingleNode("/s:Envelope/s:Body/o:OTA_ReadRQ/o:ReadRequests/o:HotelReadRequest", ns)).GetAttribute("HotelCode"));
            var crit = (XmlElement)d.SelectSingleNode("//o:SelectionCriteria", ns);
            Assert.Equal("Undelivered", crit.GetAttribute("SelectionType"));
            Assert.Equal("Modify", crit.GetAttribute("ResStatus"));
            // "" asks for new bookings, "1" cancellations, "3" every status.
            Assert.Contains("ResStatus=\"Book\"", inter.xmlFetch_DEDGEDR("u", "p", "L", "DH1", "", "t"));
            Assert.Contains("ResStatus=\"Cancel\"", inter.xmlFetch_DEDGEDR("u", "p", "L", "DH1", "1", "t"));
            // Status "3" leaves the ResStatus attribute out entirely rather than sending an empty
            // value.
            Assert.DoesNotContain("ResStatus", inter.xmlFetch_DEDGEDR("u", "p", "L", "DH1", "3", "t"));
        }

        // The full push sends every mapped night's free rooms; the partial one only what changed.
        [Fact]
        public void Inventory_FullPushSendsFreeRoomsAndPartialOnlyWhatChanged()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = Property(ch.Url);
                f.Exec(db, "UPDATE YYINTM0105 SET A_ID = 'DX1'");                    // the channel's own id for the hotel
                // A second mapped room type (STD sold as SGL), so the full push sends two
                // messages.
                f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS, OVER_BOOK_PER) VALUES ('C1', 'STD', 10, 20)");
                f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, INT_HOTEL_ID, CM_ID, RM_TY, A_ID, A_IND) VALUES ('C1', 'DH1', 'DEDGE', 'STD', 'SGL', 1)");
                DateTime today = DateTime.Today;
                // Three DLX rooms held today leave 7 free; all ten held tomorrow leave 0.
                Held(db, today, 3);
                Held(db, today.AddDays(1), 10);

                // "F" asks for the full push; crInvDEDGEPartial below is the partial one.
                var inv = new GetInventoryDEDGE { crConString = f.ConnectionString(db) };
                string r = inv.crInvDEDGE("C1", "DEDGE", "DH1", "F");
                Assert.True(ch.Posts.Count == 2, r + " / " + ch.Posts.Count);   // one message a room type
                var d = ChannelEndpoint.Doc(ch.Posts[0]);
                var ns = ChannelEndpoint.Ota(d);
                Assert.Equal("du", d.SelectSingleNode("//w:Username", ns).InnerText);
                Assert.Equal("dp", d.SelectSingleNode("//w:Password", ns).InnerText);
                // DX1 differs from the PMS hotel code DH1, so this shows the push sends the
                // channel's own id.
                Assert.Equal("DX1", ((XmlElement)d.SelectSingleNode("//o:AvailStatusMessages", ns)).GetAttribute("HotelCode"));
                var limits = Limits(ch.Posts[0], ch.Posts[1]);
                Assert.Equal(4, limits.Count);                                   // RES_MAX nights, a range each free count: DLX 3, STD 1
                // DLX changes count each night (7, 0, 10), giving three keys, while STD stays 10
                // on all three nights and forms one range, giving the fourth key.
                Assert.Equal("7", limits["DBL " + today.ToString("yyyy-MM-dd")]);
                Assert.Equal("10", limits["SGL " + today.ToString("yyyy-MM-dd")]);
                Assert.Equal("0", limits["DBL " + today.AddDays(1).ToString("yyyy-MM-dd")]);
                Assert.Equal("10", limits["DBL " + today.AddDays(2).ToString("yyyy-MM-dd")]);
                // The full push leaves one YYINTT0102 row for each DLX night it sent, three with
                // RES_MAX 3; the later steps here and the refusal test read these rows back.
                Assert.Equal(3L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE CM_ID='DEDGE' AND ROOM_TY='DLX'")));

                // A booking of each type saved since: only the types and nights whose free count moved go out.
                Held(db, today, 2);
                Held(db, today, 3, "STD");
                Held(db, today.AddDays(2), 1);                                  // another guest's, the night the DLX booking leaves
                // UPDATE_DT is an hour ahead, later than the full push just made, and
                // RESERVE_STATUS 1 is the status new bookings are saved with.
                Action<int, string, int> booked = (no, type, nights) => f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('C1', "
                    + no + ", 1, '" + type + "', '" + today.ToString("MM/dd/yyyy") + "', '" + today.AddDays(nights).ToString("MM/dd/yyyy") + "', '" + DateTime.Now.AddHours(1).ToString("MM/dd/yyyy HH:mm:ss") + "')");
                // The DLX stay covers today and tomorrow and the STD stay today. Tomorrow's DLX
                // count is still 0, so it is not sent, which leaves three keys.
                booked(1, "DLX", 2);
                booked(2, "STD", 1);
                r = inv.crInvDEDGEPartial("C1", "DEDGE", "DH1");
                Assert.True(ch.Posts.Count == 3, r);
                Assert.Contains("HotelCode=\"DX1\"", ch.Posts[2]);
                limits = Limits(ch.Posts[2]);
                Assert.Equal(3, limits.Count);
                Assert.Equal("5", limits["DBL " + today.ToString("yyyy-MM-dd")]);
                Assert.Equal("7", limits["SGL " + today.ToString("yyyy-MM-dd")]);
                Assert.Equal("9", limits["DBL " + today.AddDays(2).ToString("yyyy-MM-dd")]);
                // With no booking saved since the last partial push, nothing is posted and this
                // text is returned instead.
                Assert.Equal("Records Not Available", inv.crInvDEDGEPartial("C1", "DEDGE", "DH1"));

                // The over-booking share counts only when the hotel's channel row allows it.
                f.Exec(db, "UPDATE YYINTM0105 SET O1_IND = 1, G_PWD = 'd&p'");
                // Posts 3 and 4 are this full push's two room-type messages.
                inv.crInvDEDGE("C1", "DEDGE", "DH1", "F");
                Assert.Equal("7", Limits(ch.Posts[3], ch.Posts[4])["DBL " + today.ToString("yyyy-MM-dd")]);   // 10 + 20% - 5
                Assert.Equal("d&p", ChannelEndpoint.Doc(ch.Posts[3]).SelectSingleNode("//w:Password", ns).InnerText);
            }
        }

        // The mapped room type and rate's tariffs go to the RT URL in a SOAP OTA_HotelRateAmountNotifRQ.
        [Fact]
        public void Rates_PushSendsMappedTariffsToTheRtUrl()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = Property(ch.Url);
                // The hotel's currency id is RS; the MST_CURRENCY row below maps it to the ISO
                // code INR, which the message must carry.
                f.Exec(db, "UPDATE YYINTM0101 SET C_ID = 'RS'");                     // the hotel's own id for rupees
                f.Exec(db, "UPDATE YYINTM0105 SET G_PWD = 'd&p'");
                f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3) VALUES ('RS', 'INR')");
                f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID) VALUES ('C1', 'RACK')");
                // Saturday and Sunday sell at the weekend rate.
                f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, TAR_DOUBLE, TAR_TRIPLE, TAR_QUADR, EXTRA_ADULT, EXTRA_CHILD, W_IND, W_6, W_7, W_ADL1) "
                    + "VALUES ('C1', 'DLX', 'RACK', 'RS', '" + DateTime.Today.ToString("yyMMdd") + "', '" + DateTime.Today.AddDays(1).ToString("yyMMdd") + "', 100, 150, 0, 0, 0, 0, 1, 1, 1, 120)");

                // "F" pushes every mapped tariff; the empty mode used further down pushes only
                // those changed since RT_UDT.
                string r = new GetRateMsgDEDGE { crConString = f.ConnectionString(db) }.crRateMsgDEDGE("C1", "DEDGE", "DH1", "F");

                Assert.True(ch.Posts.Count == 1, r);
                var d = ChannelEndpoint.Doc(ch.Posts[0]);
                var ns = ChannelEndpoint.Ota(d);
                Assert.Equal("du", d.SelectSingleNode("//w:Username", ns).InnerText);
                Assert.Equal("d&p", d.SelectSingleNode("//w:Password", ns).InnerText);
                var msg = d.SelectSingleNode("/s:Envelope/s:Body/o:OTA_HotelRateAmountNotifRQ/o:RateAmountMessages/o:RateAmountMessage", ns);
                var ctl = (XmlElement)msg.SelectSingleNode("o:StatusApplicationControl", ns);
                Assert.Equal("DBL", ctl.GetAttribute("InvTypeCode"));
                Assert.Equal("BAR", ctl.GetAttribute("RatePlanCode"));
                var rate = (XmlElement)msg.SelectSingleNode("o:Rates/o:Rate", ns);
                Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + " " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), rate.GetAttribute("Start") + " " + rate.GetAttribute("End"));
                Assert.Equal("INR", rate.GetAttribute("CurrencyCode"));
                // The base amount is the single tariff, 100, written with two decimals.
                Assert.Equal("100.00", ((XmlElement)rate.SelectSingleNode("o:BaseByGuestAmts/o:BaseByGuestAmt", ns)).GetAttribute("AmountBeforeTax"));
                // The second Rate in the message is the weekend one.
                var wkEnd = (XmlElement)d.SelectNodes("//o:RateAmountMessage/o:Rates/o:Rate", ns)[1];   // then the weekend rate
                // The weekday rate applies on Friday but not Saturday or Sunday; the weekend rate
                // has the opposite flags.
                Assert.Equal("1 0 0", rate.GetAttribute("Fri") + " " + rate.GetAttribute("Sat") + " " + rate.GetAttribute("Sun"));
                Assert.Equal("0 1 1", wkEnd.GetAttribute("Fri") + " " + wkEnd.GetAttribute("Sat") + " " + wkEnd.GetAttribute("Sun"));
                Assert.Equal("120.00", ((XmlElement)wkEnd.SelectSingleNode("o:BaseByGuestAmts/o:BaseByGuestAmt", ns)).GetAttribute("AmountBeforeTax"));

                // The time of the push is kept; a later delta push sends only tariffs changed since.
                Assert.NotEqual(DBNull.Value, f.Scalar(db, "SELECT RT_UDT FROM YYINTM0101 WHERE CM_ID='DEDGE'"));
                // Nothing has changed since RT_UDT was set, so the delta push posts nothing and
                // returns this text.
                Assert.Equal("Records Not Available", new GetRateMsgDEDGE { crConString = f.ConnectionString(db) }.crRateMsgDEDGE("C1", "DEDGE", "DH1", ""));
                Assert.Single(ch.Posts);
            }
        }

        // Inventory refused: when the channel answers HTTP 200 with an OTA error, the nights pushed stay marked for resend.
        [Fact]
        public void Inventory_RefusedByTheChannelIsMarkedForResend()
        {
            // This endpoint answers every post with an HTTP 200 SOAP body holding an OTA error
            // instead of <Success/>.
            using (var ch = new HttpEndpoint(body => "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><OTA_HotelAvailNotifRS xmlns=\"http://www.opentravel.org/OTA/2003/05\">"
                + "<Errors><Error Type=\"3\" Code=\"392\">Invalid hotel code</Error></Errors></OTA_HotelAvailNotifRS></soap:Body></soap:Envelope>"))
            {
                string db = Property(ch.Url);
                var inv = new GetInventoryDEDGE { crConString = f.ConnectionString(db) };
                inv.crInvDEDGE("C1", "DEDGE", "DH1", "F");
                // Only DLX is mapped in this test, so the full push is a single message.
                Assert.Single(ch.Posts);
                // All three pushed nights are marked A_IND = 1 after the refusal.
                Assert.Equal(3L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE CM_ID='DEDGE' AND A_IND = 1")));

                // A booking saved since: the partial push of its night is refused too.
                f.Exec(db, "UPDATE YYINTT0102 SET A_IND = NULL");
                Held(db, DateTime.Today, 2);
                // A one-night DLX stay today, saved an hour ahead, is the only change the partial
                // push should send.
                f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('C1', 1, 1, 'DLX', '"
                    + DateTime.Today.ToString("MM/dd/yyyy") + "', '" + DateTime.Today.AddDays(1).ToString("MM/dd/yyyy") + "', '" + DateTime.Now.AddHours(1).ToString("MM/dd/yyyy HH:mm:ss") + "')");
                string r = inv.crInvDEDGEPartial("C1", "DEDGE", "DH1");
                Assert.True(ch.Posts.Count == 2, r);
                // Only today's DLX night is marked after the second refusal.
                Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE CM_ID='DEDGE' AND A_IND = 1")));
            }
        }

        // Rows a booking needs beyond the property (OtaChannel.BookingDb).
        private string BookingDb(string url) => OtaChannel.BookingDb(f, Property(url), "C1");

        // One DEDGE reservation (ResStatus Book, Modify or Cancel) of one room of DBL at BAR for two adults.
        private static string Message(string status, string id, DateTime arrival, int nights)
        {
            var x = new StringBuilder();
            x.Append("<OTA_HotelResNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"E" + id + "\" Version=\"1.0\">");
            x.Append("<HotelReservations><HotelReservation CreateDateTime=\"" + DateTime.Now.ToString("s") + "\" ResStatus=\"" + status + "\">");
            x.Append("<UniqueID Type=\"14\" ID=\"" + id + "\"/><UniqueID Type=\"16\" ID=\"M" + id + "\"/>");
            x.Append("<POS><Source><BookingChannel Type=\"7\"><CompanyName Code=\"BKG\">Booking.com</CompanyName></BookingChannel></Source></POS>");
            x.Append("<RoomStays><RoomStay>");
            x.Append("<RoomTypes><RoomType RoomTypeCode=\"DBL\"/></RoomTypes>");
            x.Append("<RatePlans><RatePlan RatePlanCode=\"BAR\"/></RatePlans>");
            x.Append("<RoomRates><RoomRate RoomTypeCode=\"DBL\" RatePlanCode=\"BAR\" NumberOfUnits=\"1\"><Rates>");
            // Each Rate covers exactly one night, from arrival + n to arrival + n + 1.
            for (int n = 0; n < nights; n++)
                x.Append("<Rate EffectiveDate=\"" + arrival.AddDays(n).ToString("yyyy-MM-dd") + "\" ExpireDate=\"" + arrival.AddDays(n + 1).ToString("yyyy-MM-dd") + "\" RateTimeUnit=\"Day\" UnitMultiplier=\"1\">"
                    + "<Total AmountBeforeTax=\"1500.00\" AmountAfterTax=\"1500.00\" CurrencyCode=\"INR\"/></Rate>");
            x.Append("</Rates></RoomRate></RoomRates>");
            x.Append("<GuestCounts><GuestCount AgeQualifyingCode=\"10\" Count=\"2\"/></GuestCounts>");
            x.Append("<TimeSpan Start=\"" + arrival.ToString("yyyy-MM-dd") + "\" End=\"" + arrival.AddDays(nights).ToString("yyyy-MM-dd") + "\"/>");
            x.Append("<Total AmountBeforeTax=\"" + (1500 * nights) + ".00\" AmountAfterTax=\"" + (1500 * nights) + ".00\" CurrencyCode=\"INR\"/>");
            x.Append("<BasicPropertyInfo HotelCode=\"DH1\"/>");
            x.Append("<ResGuestRPHs><ResGuestRPH RPH=\"1\"/></ResGuestRPHs>");
            x.Append("</RoomStay></RoomStays>");
            x.Append("<ResGuests><ResGuest ResGuestRPH=\"1\" PrimaryIndicator=\"true\"><Profiles><ProfileInfo><Profile ProfileType=\"1\"><Customer>");
            x.Append("<PersonName><NamePrefix>Mr</NamePrefix><GivenName>Anil</GivenName><Surname>Rao</Surname></PersonName>");
            x.Append("<Telephone PhoneTechType=\"1\" PhoneNumber=\"9800000001\"/><Email>anil@example.com</Email>");
            x.Append("<Address><AddressLine>1 Main Road</AddressLine><CityName>Pune</CityName><PostalCode>411001</PostalCode><CountryName Code=\"IN\">India</CountryName></Address>");
            x.Append("</Customer></Profile></ProfileInfo></Profiles></ResGuest></ResGuests>");
            x.Append("<ResGlobalInfo><Total AmountBeforeTax=\"" + (1500 * nights) + ".00\" AmountAfterTax=\"" + (1500 * nights) + ".00\" CurrencyCode=\"INR\"/></ResGlobalInfo>");
            x.Append("</HotelReservation></HotelReservations></OTA_HotelResNotifRQ>");
            return x.ToString();
        }

        /// <summary>
        /// Builds the receiving class for company C1 and hotel DH1 with the channel login du / dp;
        /// crGdsDataDt is today in yyyyMMdd.
        /// </summary>
        private clsInterDEDGE Inter(string db) => new clsInterDEDGE { crConString = f.ConnectionString(db), crCompanyID = "C1", strGdsCode = "DEDGE",
            crHotelCode = "DH1", crPropID = "C1", crSoapUserIdInter = "du", crSoapPswInter = "dp", isLangconvert = "0", crEchoTknInter = "20260101120000", crGdsDataDt = DateTime.Today.ToString("yyyyMMdd"), crGdsDataSNo = 1 };

        // A new reservation is saved against the mapped room type and rate and answered with the PMS
        // number; a modification cancels it and books the new stay; the channel's cancel cancels that.
        [Fact]
        public void Booking_NewModifyAndCancel()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = BookingDb(ch.Url);
                DateTime arrival = DateTime.Today.AddDays(5);
                var inter = Inter(db);
                // crProcessBooking reports success through its return value, puts the reply to the
                // channel in crData and puts failure text in crError.
                Assert.True(inter.crProcessBooking(Message("Book", "DB1001", arrival, 2)), inter.crData + " / " + inter.crError);
                var d = ChannelEndpoint.Doc(inter.crData);
                var ns = ChannelEndpoint.Ota(d);
                Assert.NotNull(d.SelectSingleNode("/s:Envelope/s:Body/o:OTA_HotelResNotifRS/o:Success", ns));
                // O_NM holds the channel's reservation id, which is how the tests find the saved
                // rows.
                var res = f.Query(db, "SELECT RESERVE_NO, ROOM_TY_ID, RATE_TY_ID, RESERVE_STATUS, ADULT, TARIFF, GUEST1_NM, ARRIVAL_DT, DEPARTURE_DT FROM FO_RESERVE WHERE O_NM = 'DB1001'").Rows;
                Assert.Equal(1, res.Count);
                string first = res[0]["RESERVE_NO"].ToString();
                Assert.Equal(first, ((XmlElement)d.SelectSingleNode("//o:HotelReservationID[@ResID_Type='14']", ns)).GetAttribute("ResID_Value"));
                // TARIFF is the nightly amount (1500.00), not the 3000.00 total. The guest is
                // stored as "Surname, GivenName".
                Assert.Equal("DLX RACK 1 2 1500.00 Rao, Anil", res[0]["ROOM_TY_ID"] + " " + res[0]["RATE_TY_ID"] + " " + res[0]["RESERVE_STATUS"] + " " + res[0]["ADULT"] + " " + res[0]["TARIFF"] + " " + res[0]["GUEST1_NM"]);
                Assert.Equal(arrival + " " + arrival.AddDays(2), (DateTime)res[0]["ARRIVAL_DT"] + " " + (DateTime)res[0]["DEPARTURE_DT"]);
                // Three FO_ROOM_POS rows for a two-night stay; the modified three-night stay below
                // has four.
                Assert.Equal(3L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '" + first + "'")));
                // AAFO0M0018 gets two rows, the same number as the stay's nights.
                Assert.Equal(2L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM AAFO0M0018 WHERE R_NO = " + first)));
                Assert.Equal("Rao, Anil", f.Scalar(db, "SELECT GUEST_NM FROM FO_RESERVE_DET WHERE RESERVE_NO = " + first).ToString());

                // The modification cancels that reservation and books the new stay under the same channel id.
                Assert.True(inter.crProcessBooking(Message("Modify", "DB1001", arrival.AddDays(1), 3)), inter.crData);
                Assert.NotNull(ChannelEndpoint.Doc(inter.crData).SelectSingleNode("//o:OTA_HotelResModifyNotifRS/o:Success", ns));
                // Status 9 marks the first reservation cancelled, and its FO_ROOM_POS rows are
                // removed.
                Assert.Equal("9", f.Scalar(db, "SELECT RESERVE_STATUS FROM FO_RESERVE WHERE RESERVE_NO = " + first).ToString());
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '" + first + "'")));
                res = f.Query(db, "SELECT RESERVE_NO, ARRIVAL_DT, DEPARTURE_DT FROM FO_RESERVE WHERE O_NM = 'DB1001' AND RESERVE_STATUS = 1").Rows;
                Assert.Equal(1, res.Count);
                string second = res[0]["RESERVE_NO"].ToString();
                // The new stay is the modified one: arrival + 1 to arrival + 4, three nights.
                Assert.Equal(arrival.AddDays(1) + " " + arrival.AddDays(4), (DateTime)res[0]["ARRIVAL_DT"] + " " + (DateTime)res[0]["DEPARTURE_DT"]);
                Assert.Equal(4L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '" + second + "'")));

                // The channel's cancel cancels the new stay, whatever the order of its ids.
                Assert.True(inter.crProcessBooking(Message("Cancel", "DB1001", arrival.AddDays(1), 3)
                    .Replace("<UniqueID Type=\"14\" ID=\"DB1001\"/><UniqueID Type=\"16\" ID=\"MDB1001\"/>", "<UniqueID Type=\"16\" ID=\"MDB1001\"/><UniqueID Type=\"14\" ID=\"DB1001\"/>")), inter.crData);
                Assert.Equal("9", f.Scalar(db, "SELECT RESERVE_STATUS FROM FO_RESERVE WHERE RESERVE_NO = " + second).ToString());

                // A guest who gives only a surname, no phone and no e-mail, on a rate whose package item's name
                // holds an apostrophe, once guest numbers have reached eight digits.
                f.Exec(db, "UPDATE FO_TRN_TYPE SET TRN_SNO = 12345678 WHERE TRN_TY_ID = 'G'");
                f.Exec(db, "UPDATE FO_CONT SET M10_IND = 1");
                f.Exec(db, "UPDATE FO_ROOM_TYPE_TARIFF SET PK_ID = 'BB'");
                // The doubled quote is SQL escaping, so IT_NM holds one apostrophe, which must
                // survive being copied to AAFO0M0121.
                f.Exec(db, "INSERT INTO AAFO0M0120 (COMPANY_ID, P_ID, IT_ID, IT_NM, C_UR, RT_A, SQ_NO, C_IND) VALUES ('C1', 'BB', 'BF', 'Chef''s Breakfast', 'INR', 100, 1, 0)");
                // The given name is emptied and the phone and e-mail are removed from this
                // booking.
                string msg = Message("Book", "DB2001", arrival, 2).Replace("<GivenName>Anil</GivenName>", "<GivenName></GivenName>")
                    .Replace("<Telephone PhoneTechType=\"1\" PhoneNumber=\"9800000001\"/><Email>anil@example.com</Email>", "");
                Assert.True(inter.crProcessBooking(msg), inter.crData + " / " + inter.crError);
                Assert.NotNull(ChannelEndpoint.Doc(inter.crData).SelectSingleNode("//o:Success", ns));
                string third = f.Scalar(db, "SELECT RESERVE_NO FROM FO_RESERVE WHERE O_NM = 'DB2001'").ToString();
                Assert.Equal("Chef's Breakfast", f.Scalar(db, "SELECT IT_NM FROM AAFO0M0121 WHERE R_NO = " + third).ToString());
                // Exactly one guest row has this surname and no other name, which is the guest
                // made for DB2001.
                Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_GUEST WHERE P1_NM = 'Rao' AND ISNULL(O1_NM, '') = ''")));
                Assert.Equal("12345679", f.Scalar(db, "SELECT GUEST_ID FROM FO_GUEST WHERE P1_NM = 'Rao' AND ISNULL(O1_NM, '') = ''").ToString());
            }
        }

        // Two rooms or two reservations in one message: each room is booked with its own guest counts,
        // its own guest (though the first room's guest gives no phone and no e-mail) and its own rate.
        [Fact]
        public void Booking_EachRoomKeepsItsOwnGuestCountsGuestAndRate()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = BookingDb(ch.Url);
                string msg = Message("Book", "DB4001", DateTime.Today.AddDays(5), 2);
                // The slice runs from <RoomStay> up to </RoomStays>, so it is the whole RoomStay
                // with its closing tag.
                string stay = msg.Substring(msg.IndexOf("<RoomStay>"), msg.IndexOf("</RoomStays>") - msg.IndexOf("<RoomStay>"));
                // The trailing space in "<ResGuest " skips the earlier <ResGuestRPHs> and
                // <ResGuestRPH> tags.
                string guest = msg.Substring(msg.IndexOf("<ResGuest "), msg.IndexOf("</ResGuests>") - msg.IndexOf("<ResGuest "));
                // The first room gains one guest of code 8, read back as CHILD 1. A copy of the
                // stay with RPH 2 is appended, and a second guest with RPH 2, not primary, is
                // added with a different name, city and e-mail, while the first guest loses phone
                // and e-mail.
                msg = msg.Replace(stay, stay.Replace("Count=\"2\"/>", "Count=\"2\"/><GuestCount AgeQualifyingCode=\"8\" Count=\"1\"/>") + stay.Replace("RPH=\"1\"", "RPH=\"2\""))
                    .Replace(guest, guest.Replace("<Telephone PhoneTechType=\"1\" PhoneNumber=\"9800000001\"/><Email>anil@example.com</Email>", "")
                        + guest.Replace("ResGuestRPH=\"1\" PrimaryIndicator=\"true\"", "ResGuestRPH=\"2\"").Replace("Anil", "Meera").Replace("Rao", "Iyer").Replace("Pune", "Chennai").Replace("anil@", "meera@"));
                var inter = Inter(db);
                Assert.True(inter.crProcessBooking(msg), inter.crData + " / " + inter.crError);
                string rooms = "";
                // Ordering by RESERVE_NO puts the rooms in message order.
                foreach (DataRow r in f.Query(db, "SELECT ADULT, CHILD, GUEST1_NM, PLACE FROM FO_RESERVE WHERE O_NM = 'DB4001' ORDER BY RESERVE_NO").Rows)
                    rooms += r[0] + " " + r[1] + " " + r[2] + " " + r[3] + ";";
                Assert.Equal("2 1 Rao, Anil Pune;2 0 Iyer, Meera Chennai;", rooms);

                // Two reservations in one message: each is booked at its own rate.
                string one = Message("Book", "DB5001", DateTime.Today.AddDays(5), 2), two = Message("Book", "DB5002", DateTime.Today.AddDays(5), 2).Replace("1500", "2000");
                // The space in "<HotelReservation " skips <HotelReservations>, so the slice is the
                // second message's one HotelReservation, which is spliced into the first.
                int from = two.IndexOf("<HotelReservation "), to = two.IndexOf("</HotelReservations>");
                Assert.True(inter.crProcessBooking(one.Replace("</HotelReservations>", two.Substring(from, to - from) + "</HotelReservations>")), inter.crData + " / " + inter.crError);
                Assert.Equal("1500.00", f.Scalar(db, "SELECT TARIFF FROM FO_RESERVE WHERE O_NM = 'DB5001'").ToString());
                Assert.Equal("2000.00", f.Scalar(db, "SELECT TARIFF FROM FO_RESERVE WHERE O_NM = 'DB5002'").ToString());
            }
        }

        // A message that lacks an element the channel must send is answered with the
        // error and saves nothing.
        [Fact]
        public void Booking_MessageMissingAnElementIsRejected()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = BookingDb(ch.Url);
                var inter = Inter(db);
                // Only the opening tag is renamed, which works because TimeSpan is self-closing.
                string msg = Message("Book", "DB3001", DateTime.Today.AddDays(5), 2).Replace("<TimeSpan ", "<Span ");
                // A rejected message still returns true; the rejection is read from crData, and no
                // FO_RESERVE row is saved.
                Assert.True(inter.crProcessBooking(msg), inter.crError);
                Assert.Equal("Element Missing - TimeSpan", inter.crData);
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE")));
            }
        }
    }
}
