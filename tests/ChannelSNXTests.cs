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
    // What the SNX and TC tests share (DEDGE's too: its booking rows): both channels push inventory and rates
    // as OTA messages (SNX's in the OTA namespace inside a SOAP envelope, TC's plain) and take OTA bookings.
    // o is the XPath prefix of an OTA element: "o:" for SNX, "" for TC.
    internal static class OtaChannel
    {
        // I-: nights of DLX with 3 and 10 rooms held; the full push (full) sends every mapped night's free
        // rooms in one post, whose header checks; after a booking saved since, the partial push (partial)
        // sends only the night whose free count moved.
        public static void Inventory(SqlServerFixture f, ChannelEndpoint ch, string db, string company, Func<string> full, Func<string> partial, string o, Action<XmlDocument> header)
        {
            DateTime today = DateTime.Today;
            ChannelEndpoint.Held(f, db, company, today, 3);
            ChannelEndpoint.Held(f, db, company, today.AddDays(1), 10);

            string r = full();
            Assert.True(ch.Posts.Count == 1, r + " / " + ch.Posts.Count);
            header(ChannelEndpoint.Doc(ch.Posts[0]));
            var counts = Counts(ch.Posts[0], o);
            Assert.Equal(3, counts.Count);                                   // RES_MAX nights
            Assert.Equal("7", counts["DBL " + today.ToString("yyyy-MM-dd")]);
            Assert.Equal("0", counts["DBL " + today.AddDays(1).ToString("yyyy-MM-dd")]);
            Assert.Equal("10", counts["DBL " + today.AddDays(2).ToString("yyyy-MM-dd")]);

            // A booking saved since: only the night whose free count moved goes out.
            ChannelEndpoint.Held(f, db, company, today, 2);
            f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('" + company + "', 1, 1, 'DLX', '"
                + today.ToString("MM/dd/yyyy") + "', '" + today.AddDays(2).ToString("MM/dd/yyyy") + "', '" + DateTime.Now.AddHours(1).ToString("MM/dd/yyyy HH:mm:ss") + "')");
            r = partial();
            Assert.True(ch.Posts.Count == 2, r);
            counts = Counts(ch.Posts[1], o);
            Assert.Single(counts);
            Assert.Equal("5", counts["DBL " + today.ToString("yyyy-MM-dd")]);
        }

        // A post's free rooms by "room type night".
        static Dictionary<string, string> Counts(string post, string o)
        {
            var d = ChannelEndpoint.Doc(post);
            var res = new Dictionary<string, string>();
            foreach (XmlElement c in d.SelectNodes("//" + o + "Inventory/" + o + "StatusApplicationControl", ChannelEndpoint.Ota(d)))
                res[c.GetAttribute("InvTypeCode") + " " + c.GetAttribute("Start")] = ((XmlElement)c.NextSibling.FirstChild).GetAttribute("Count");
            return res;
        }

        // R-: DLX at RACK from today to tomorrow, 100 single and 150 double (extraChild a child); the full
        // push (push("F")) sends it in one post, whose header checks, with the rate message at msg naming DBL
        // at BAR for those dates and amounts; a later delta push (push("")) sends only tariffs changed since.
        public static void Rates(SqlServerFixture f, ChannelEndpoint ch, string db, string company, int extraChild, Func<string, string> push, string o, Action<XmlDocument> header, string msg, params string[] amounts)
        {
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3) VALUES ('INR', 'INR')");
            f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID) VALUES ('" + company + "', 'RACK')");
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, TAR_DOUBLE, TAR_TRIPLE, TAR_QUADR, EXTRA_ADULT, EXTRA_CHILD) "
                + "VALUES ('" + company + "', 'DLX', 'RACK', 'INR', '" + DateTime.Today.ToString("yyMMdd") + "', '" + DateTime.Today.AddDays(1).ToString("yyMMdd") + "', 100, 150, 0, 0, 0, " + extraChild + ")");

            string r = push("F");

            Assert.True(ch.Posts.Count == 1, r);
            var d = ChannelEndpoint.Doc(ch.Posts[0]);
            var ns = ChannelEndpoint.Ota(d);
            header(d);
            var m = d.SelectSingleNode(msg, ns);
            var ctl = (XmlElement)m.SelectSingleNode(o + "StatusApplicationControl", ns);
            Assert.Equal("DBL BAR", ctl.GetAttribute("InvTypeCode") + " " + ctl.GetAttribute("RatePlanCode"));
            var rate = (XmlElement)m.SelectSingleNode(o + "Rates/" + o + "Rate", ns);
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + " " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), rate.GetAttribute("Start") + " " + rate.GetAttribute("End"));
            var sent = new List<string>();
            foreach (XmlElement a in rate.SelectNodes(o + "BaseByGuestAmts/" + o + "BaseByGuestAmt", ns)) sent.Add(a.GetAttribute("NumberOfGuests") + ":" + a.GetAttribute("AmountBeforeTax"));
            Assert.Equal(amounts, sent);

            // A later delta push sends only tariffs changed since the last one.
            r = push("");
            Assert.True(ch.Posts.Count == 1, r);
        }

        // Rows a booking needs beyond the property: the rate's tariff, the company and front-office
        // settings, the serial counters and the guest title.
        public static string BookingDb(SqlServerFixture f, string db, string company)
        {
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3) VALUES ('INR', 'INR')");
            f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID) VALUES ('" + company + "', 'RACK')");
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, TAR_DOUBLE, TAR_TRIPLE, TAR_QUADR, EXTRA_ADULT, EXTRA_CHILD) "
                + "VALUES ('" + company + "', 'DLX', 'RACK', 'INR', '" + DateTime.Today.AddDays(-10).ToString("yyMMdd") + "', '" + DateTime.Today.AddDays(60).ToString("yyMMdd") + "', 1500, 1500, 0, 0, 0, 0)");
            f.Exec(db, "UPDATE MST_COMPANY SET VAL_DECIM_LIMIT = 2, D_IND = 1, MULTI_LN_IND = 0, DEF_DT_FORMAT = 1, CURRENCY_FORMAT = '0.00', CURRENCY_DELIMIT = ','");
            f.Exec(db, "INSERT INTO MST_INST_CONT (C1_IND, J1_IND) VALUES (0, 0)");
            f.Exec(db, "INSERT INTO FO_CONT (COMPANY_ID, W3_IND) VALUES ('" + company + "', 1)");
            foreach (string ty in new[] { "C", "F", "G", "R" })
                f.Exec(db, "INSERT INTO FO_TRN_TYPE (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('" + company + "', '" + ty + "', 100)");
            f.Exec(db, "INSERT INTO FO_GUEST_INFORM (COMPANY_ID, GUEST_INFORM_ID, GUEST_INFORM_TY_ID, GUEST_INFORM_NM) VALUES ('" + company + "', 'MR', 'T', 'Mr.')");
            return db;
        }

        // A reservation's room stay from arrival: DBL at BAR at the nightly rate, two adults, the stay and its
        // total, at the hotel.
        public static void Stay(StringBuilder x, DateTime arrival, int nights, int rate, string hotel)
        {
            x.Append("<RoomRates><RoomRate RoomTypeCode=\"DBL\" RatePlanCode=\"BAR\" NumberOfUnits=\"1\" EffectiveDate=\"" + arrival.ToString("yyyy-MM-dd")
                + "\" ExpireDate=\"" + arrival.AddDays(nights).ToString("yyyy-MM-dd") + "\"><Rates>");
            for (int n = 0; n < nights; n++)
                x.Append("<Rate EffectiveDate=\"" + arrival.AddDays(n).ToString("yyyy-MM-dd") + "\" ExpireDate=\"" + arrival.AddDays(n + 1).ToString("yyyy-MM-dd") + "\" RateTimeUnit=\"Day\" UnitMultiplier=\"1\">"
                    + "<Base AmountBeforeTax=\"" + rate + ".00\" AmountAfterTax=\"" + rate + ".00\" CurrencyCode=\"INR\"/></Rate>");
            x.Append("</Rates></RoomRate></RoomRates>");
            x.Append("<GuestCounts><GuestCount AgeQualifyingCode=\"10\" Count=\"2\"/></GuestCounts>");
            x.Append("<TimeSpan Start=\"" + arrival.ToString("yyyy-MM-dd") + "\" End=\"" + arrival.AddDays(nights).ToString("yyyy-MM-dd") + "\"/>");
            x.Append("<Total AmountBeforeTax=\"" + (rate * nights) + ".00\" AmountAfterTax=\"" + (rate * nights) + ".00\" CurrencyCode=\"INR\"/>");
            x.Append("<BasicPropertyInfo HotelCode=\"" + hotel + "\"/>");
        }
    }

    // The SNX channel: inventory (clsSyncInventorySNX, which the service calls), rates (clsSyncRateSNX)
    // and reservations (clsInterSNX.crProcessBooking).
    [Collection("sql")]
    public class ChannelSNXTests
    {
        private readonly SqlServerFixture f;
        public ChannelSNXTests(SqlServerFixture f) { this.f = f; ChannelEndpoint.Wins(f); }

        // Hotel HX (not "WS", the company clsBookingSNX falls back on) linked to channel SNX under
        // hotel code SH1, the same at the channel (user su / sp).
        private string Property(string url) => ChannelEndpoint.Property(f, "snx", "HX", "SNX", "SH1", "su", "sp", url);

        // The full push sends every mapped night's free rooms; the partial one only what changed; the
        // channel password may hold an ampersand. A horizon past a year (RES_MAX 367) ends the second pass there.
        [Fact]
        public void Inventory_FullPushSendsFreeRoomsAndPartialOnlyWhatChanged()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = Property(ch.Url);
                f.Exec(db, "UPDATE YYINTM0105 SET G_PWD = 's&p'");
                var inv = new clsSyncInventorySNX { crConString = f.ConnectionString(db) };
                OtaChannel.Inventory(f, ch, db, "HX", () => inv.crInvSNX("HX", "SNX", "SH1", "F"), () => inv.crInvSNXPartial("HX", "SNX", "SH1"), "o:", d =>
                {
                    Assert.Equal("su", d.GetElementsByTagName("userName", "http://htng.org/1.1/Header/")[0].InnerText);
                    Assert.Equal("s&p", d.GetElementsByTagName("password", "http://htng.org/1.1/Header/")[0].InnerText);
                    Assert.Equal("SH1", ((XmlElement)d.SelectSingleNode("//o:OTA_HotelInvCountNotifRQ/o:Inventories", ChannelEndpoint.Ota(d))).GetAttribute("HotelCode"));
                });

                f.Exec(db, "UPDATE YYINTM0101 SET RES_MAX = 367");
                string r = inv.crInvSNX("HX", "SNX", "SH1", "F");
                Assert.True(ch.Posts.Count == 4, r + " / " + ch.Posts.Count);
                var second = ChannelEndpoint.Doc(ch.Posts[3]);
                var last = second.SelectNodes("//o:StatusApplicationControl", ChannelEndpoint.Ota(second));
                Assert.Equal(DateTime.Today.AddDays(366).ToString("yyyy-MM-dd"), ((XmlElement)last[last.Count - 1]).GetAttribute("End"));
            }
        }

        // Inventory refused: when the channel answers HTTP 200 with an OTA error, the nights pushed stay marked for
        // resend; a later push it accepts clears the mark of the nights it carried.
        [Fact]
        public void Inventory_RefusedByTheChannelIsMarkedForResend()
        {
            string answer = "<Errors><Error Type=\"3\" Code=\"392\">Invalid hotel code</Error></Errors>";
            using (var ch = new HttpEndpoint(body => "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><OTA_HotelInvCountNotifRS xmlns=\"http://www.opentravel.org/OTA/2003/05\">"
                + answer + "</OTA_HotelInvCountNotifRS></soap:Body></soap:Envelope>"))
            {
                string db = Property(ch.Url);
                var inv = new clsSyncInventorySNX { crConString = f.ConnectionString(db) };
                inv.crInvSNX("HX", "SNX", "SH1", "F");
                Assert.Single(ch.Posts);
                Assert.Equal(3L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE CM_ID='SNX' AND A_IND = 1")));

                // A booking saved since: the partial push carries its night and the marked night in its stay, and is
                // accepted; only the third night stays marked.
                answer = "<Success/>";
                ChannelEndpoint.Held(f, db, "HX", DateTime.Today, 2);
                f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('HX', 1, 1, 'DLX', '"
                    + DateTime.Today.ToString("MM/dd/yyyy") + "', '" + DateTime.Today.AddDays(1).ToString("MM/dd/yyyy") + "', '" + DateTime.Now.AddHours(1).ToString("MM/dd/yyyy HH:mm:ss") + "')");
                string r = inv.crInvSNXPartial("HX", "SNX", "SH1");
                Assert.True(ch.Posts.Count == 2, r);
                Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE CM_ID='SNX' AND A_IND = 1")));
            }
        }

        // The mapped room type and rate's tariffs go to the RT URL (the channel password may hold an
        // ampersand); a child charge with no child age band set is left out. A delta push the channel refuses
        // leaves the last-sync time (RT_UDT) where it was, so its tariffs are due again.
        [Fact]
        public void Rates_PushSendsMappedTariffsToTheRtUrl()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = Property(ch.Url);
                f.Exec(db, "UPDATE YYINTM0105 SET G_PWD = 's&p'");
                Func<string, string> push = m => new clsSyncRateSNX { crConString = f.ConnectionString(db) }.crRateMsgSNX("HX", "SNX", "SH1", m);
                OtaChannel.Rates(f, ch, db, "HX", 25, push, "o:", d =>
                    {
                        Assert.Equal("su", d.GetElementsByTagName("userName", "http://htng.org/1.1/Header/")[0].InnerText);
                        Assert.Equal("s&p", d.GetElementsByTagName("password", "http://htng.org/1.1/Header/")[0].InnerText);
                    },
                    "//o:OTA_HotelRateAmountNotifRQ/o:RateAmountMessages[@HotelCode='SH1']/o:RateAmountMessage", "1:100.00", "2:150.00", "3:0.00", "4:0.00");

                f.Exec(db, "UPDATE YYINTM0101 SET RT_UDT = '2020-01-01'");
                f.Exec(db, "UPDATE FO_ROOM_TYPE_TARIFF SET UPDATE_DT = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                ch.Fail = 500;
                string r = push("");
                Assert.True(ch.Posts.Count == 2, r);
                Assert.Equal(new DateTime(2020, 1, 1), Convert.ToDateTime(f.Scalar(db, "SELECT RT_UDT FROM YYINTM0101 WHERE CM_ID = 'SNX'")));
            }
        }

        private clsInterSNX Inter(string db) => new clsInterSNX { crConString = f.ConnectionString(db), crCompanyID = "HX", strGdsCode = "SNX",
            crHotelCode = "SH1", PropertyIdInter = "HX", strGdsUsrId = "su", strGdsPwd = "sp", isLangconvert = "0",
            crGdsDataDt = DateTime.Today.ToString("yyyyMMdd"), crGdsDataSNo = 1 };

        // The channel's cancel of its booking id (the CRS confirmation number).
        private static string Cancel(string id) =>
            "<OTA_CancelRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"C" + id + "\" TimeStamp=\"" + DateTime.Now.ToString("s") + "\" Version=\"1.0\" CancelType=\"Cancel\">"
            + "<POS><Source><RequestorID ID=\"SYNXIS\" Type=\"13\"/></Source></POS>"
            + "<UniqueID ID=\"" + id + "\" ID_Context=\"CrsConfirmNumber\" Type=\"14\"/>"
            + "<Verification><PersonName><GivenName>Anil</GivenName><Surname>Rao</Surname></PersonName>"
            + "<TPA_Extensions><BasicPropertyInfo HotelCode=\"SH1\"/></TPA_Extensions></Verification></OTA_CancelRQ>";

        // Rows a booking needs beyond the property (OtaChannel.BookingDb).
        private string BookingDb(string url) => OtaChannel.BookingDb(f, Property(url), "HX");

        // SNX reservations, new or (modify) their modifications, one for each of the comma-separated ids: a room of
        // DBL at BAR for two adults at each of the nightly rates (one room at 1500 unless told), each further room
        // arriving a day after the one before.
        private static string Message(string ids, DateTime arrival, int nights, bool modify = false, params int[] rates)
        {
            string root = modify ? "OTA_HotelResModifyNotifRQ" : "OTA_HotelResNotifRQ", list = modify ? "HotelResModifies" : "HotelReservations", res = modify ? "HotelResModify" : "HotelReservation";
            if (rates.Length == 0) rates = new[] { 1500 };
            var x = new StringBuilder();
            x.Append("<" + root + " xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"N" + ids + "\" TimeStamp=\"" + DateTime.Now.ToString("s") + "\" Version=\"1.0\" ResStatus=\"" + (modify ? "Modify" : "Commit") + "\">");
            x.Append("<POS><Source><RequestorID ID=\"SYNXIS\" Type=\"13\"/><BookingChannel Type=\"7\"><CompanyName Code=\"WEB\">Web</CompanyName></BookingChannel></Source></POS><" + list + ">");
            foreach (string id in ids.Split(','))
            {
                x.Append("<" + res + " CreateDateTime=\"" + DateTime.Now.ToString("s") + "\" ResStatus=\"Reserved\">");
                x.Append("<UniqueID Type=\"14\" ID=\"" + id + "\" ID_Context=\"CrsConfirmNumber\"/><RoomStays>");
                for (int k = 0; k < rates.Length; k++)
                {
                    int rate = rates[k];
                    DateTime a = arrival.AddDays(k);
                    x.Append("<RoomStay><RoomTypes><RoomType RoomTypeCode=\"DBL\" NumberOfUnits=\"1\"/></RoomTypes>");
                    x.Append("<RatePlans><RatePlan RatePlanCode=\"BAR\"><RatePlanInclusions TaxInclusive=\"false\"/></RatePlan></RatePlans>");
                    OtaChannel.Stay(x, a, nights, rate, "SH1");
                    x.Append("<Comments><Comment><Text>Late arrival</Text></Comment></Comments></RoomStay>");
                }
                x.Append("</RoomStays><ResGuests>");
                foreach (int rate in rates)
                {
                    x.Append("<ResGuest ResGuestRPH=\"1\" PrimaryIndicator=\"1\"><Profiles><ProfileInfo><Profile ProfileType=\"1\"><Customer>");
                    x.Append("<PersonName><NamePrefix>Mr</NamePrefix><GivenName>Anil</GivenName><Surname>Rao</Surname></PersonName>");
                    x.Append("<Telephone PhoneTechType=\"1\" PhoneNumber=\"9800000001\"/><Email>anil@example.com</Email>");
                    x.Append("<Address><AddressLine>1 Main Road</AddressLine><CityName>Pune</CityName><PostalCode>411001</PostalCode><CountryName>IN</CountryName></Address>");
                    x.Append("</Customer></Profile></ProfileInfo></Profiles></ResGuest>");
                }
                x.Append("</ResGuests>");
                x.Append("<ResGlobalInfo><HotelReservationIDs><HotelReservationID ResID_Type=\"14\" ResID_Value=\"" + id + "\"/></HotelReservationIDs></ResGlobalInfo>");
                x.Append("</" + res + ">");
            }
            x.Append("</" + list + "></" + root + ">");
            return x.ToString();
        }

        // New reservations are saved against the mapped room type and rate and answered with the PMS
        // number, each room with its own nightly rates; a message's two modifications move both reservations;
        // a modification that keeps the stay is saved; the channel's cancel cancels one.
        [Fact]
        public void Booking_NewModifyAndCancel()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = BookingDb(ch.Url);
                DateTime arrival = DateTime.Today.AddDays(5);
                var inter = Inter(db);
                // Each reservation carries the PMS number (type 10) ahead of its CRS confirmation number (type 14); only the first has a
                // reservation comment, which is its own alone.
                string first = Message("SX2001,SX2002", arrival, 2).Replace("<UniqueID Type=\"14\"", "<UniqueID Type=\"10\" ID=\"P1\" ID_Context=\"PMS\"/><UniqueID Type=\"14\"");
                Assert.True(inter.crProcessBooking(first.Insert(first.IndexOf("</ResGlobalInfo>"), "<Comments><Comment><Text>Honeymoon</Text></Comment></Comments>")), inter.crData + " / " + inter.crError);
                var d = ChannelEndpoint.Doc(inter.crData);
                var ns = ChannelEndpoint.Ota(d);
                Assert.NotNull(d.SelectSingleNode("/s:Envelope/s:Body/o:OTA_HotelResNotifRS/o:Success", ns));
                var res = f.Query(db, "SELECT RESERVE_NO, R_NO, ROOM_TY_ID, RATE_TY_ID, RESERVE_STATUS, ADULT, TARIFF, GUEST1_NM, ARRIVAL_DT, DEPARTURE_DT FROM FO_RESERVE WHERE O_NM IN ('SX2001', 'SX2002') ORDER BY O_NM").Rows;
                Assert.Equal(2, res.Count);
                string resNo = res[0]["RESERVE_NO"].ToString();
                Assert.Equal(res[1]["RESERVE_NO"].ToString(), ((XmlElement)d.SelectSingleNode("//o:HotelReservationID", ns)).GetAttribute("ResID_Value"));   // the reply names the last one
                Assert.Equal("DLX RACK 1 2 1500.00 Rao, Anil", res[0]["ROOM_TY_ID"] + " " + res[0]["RATE_TY_ID"] + " " + res[0]["RESERVE_STATUS"] + " " + res[0]["ADULT"] + " " + res[0]["TARIFF"] + " " + res[0]["GUEST1_NM"]);
                Assert.Equal(arrival, (DateTime)res[0]["ARRIVAL_DT"]);
                Assert.Equal(3L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '" + resNo + "' AND STATUS_IND = 'A'")));
                Assert.Equal("Rao, Anil", f.Scalar(db, "SELECT GUEST_NM FROM FO_RESERVE_DET WHERE RESERVE_NO = " + resNo).ToString());
                Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_GUEST WHERE EMAIL = 'anil@example.com'")));
                Assert.Equal("SX2001 Honeymoon;SX2002 ;", Texts(db, "SP_INSTRUCT", "SX2001", "SX2002"));

                // Two rooms at different rates, the second a day later, each with a child of 6, and one guest entry for both: each
                // room's nightly tariff rows and its child are its own, and both rooms are the guest's; the first room's special request is its own.
                inter.crGdsCh1AgLmt = "0-12";
                string two = Message("SX2003", arrival, 2, false, 1400, 1800);
                two = two.Insert(two.IndexOf("<Comments>"), "<SpecialRequests><SpecialRequest RequestCode=\"HF\" Name=\"High floor\"/></SpecialRequests>");
                int g = two.LastIndexOf("<ResGuest ");
                two = two.Remove(g, two.IndexOf("</ResGuests>") - g);
                Assert.True(inter.crProcessBooking(two.Replace("Count=\"2\"/>", "Count=\"2\"/><GuestCount AgeQualifyingCode=\"8\" Age=\"6\" Count=\"1\"/>")), inter.crData);
                Assert.Equal(2L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE WHERE O_NM = 'SX2003' AND CHILD = 1 AND GUEST1_NM = 'Rao, Anil'")));
                Assert.Equal("SX2003 Service :High floor;SX2003 ;", Texts(db, "SP_MESSAGE", "SX2003"));
                var nights = new List<string>();
                foreach (DataRow n in f.Query(db, "SELECT B.TARIFF, A.T_DT, A.T_TR FROM AAFO0M0018 A JOIN FO_RESERVE B ON B.RESERVE_NO = A.R_NO WHERE B.O_NM = 'SX2003' ORDER BY B.RESERVE_NO, A.T_DT").Rows)
                    nights.Add(n["TARIFF"] + " " + ((DateTime)n["T_DT"]).ToString("MM/dd") + " " + n["T_TR"]);
                Assert.Equal(new[] { "1400.00 " + arrival.ToString("MM/dd") + " 1400.00", "1400.00 " + arrival.AddDays(1).ToString("MM/dd") + " 1400.00",
                    "1800.00 " + arrival.AddDays(1).ToString("MM/dd") + " 1800.00", "1800.00 " + arrival.AddDays(2).ToString("MM/dd") + " 1800.00" }, nights);

                // The guest's stored birth date stays when a modification carries none.
                f.Exec(db, "UPDATE FO_GUEST SET DOB = '1980-04-02'");

                // One message modifies both reservations: each moves a day on and becomes three nights.
                Assert.True(inter.crProcessBooking(Message("SX2001,SX2002", arrival.AddDays(1), 3, true)), inter.crData);
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_GUEST WHERE DOB IS NULL")));
                Assert.NotNull(ChannelEndpoint.Doc(inter.crData).SelectSingleNode("//o:OTA_HotelResModifyNotifRS/o:Success", ns));
                res = f.Query(db, "SELECT RESERVE_NO, ARRIVAL_DT, DEPARTURE_DT FROM FO_RESERVE WHERE O_NM IN ('SX2001', 'SX2002') ORDER BY O_NM").Rows;
                Assert.Equal(2, res.Count);
                Assert.Equal(resNo, res[0]["RESERVE_NO"].ToString());
                foreach (DataRow r in res)
                    Assert.Equal(arrival.AddDays(1) + " " + arrival.AddDays(4), (DateTime)r["ARRIVAL_DT"] + " " + (DateTime)r["DEPARTURE_DT"]);
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '" + resNo + "' AND STATUS_DT = '" + arrival.ToString("MM/dd/yyyy") + "'")));
                Assert.Equal(4L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '" + resNo + "'")));

                // A modification that keeps the stay and changes only the guest's name is saved.
                Assert.True(inter.crProcessBooking(Message("SX2002", arrival.AddDays(1), 3, true).Replace("<GivenName>Anil</GivenName>", "<GivenName>Sunil</GivenName>")
                    .Replace("Start=\"" + arrival.AddDays(1).ToString("yyyy-MM-dd") + "\"", "Start=\"" + arrival.AddDays(1).ToString("yyyy-MM-dd") + "T12:00\"")
                    .Replace("End=\"" + arrival.AddDays(4).ToString("yyyy-MM-dd") + "\"", "End=\"" + arrival.AddDays(4).ToString("yyyy-MM-dd") + "T12:00\"")), inter.crData);
                Assert.NotNull(ChannelEndpoint.Doc(inter.crData).SelectSingleNode("//o:OTA_HotelResModifyNotifRS/o:Success", ns));
                Assert.Equal("Rao, Sunil", f.Scalar(db, "SELECT GUEST1_NM FROM FO_RESERVE WHERE O_NM = 'SX2002'").ToString());

                // The channel's cancel cancels it, frees its rooms and refunds its deposit of 500 on the day.
                f.Exec(db, "UPDATE YYINTM0105 SET ADV_AMT_IND = 1");
                f.Exec(db, "UPDATE FO_RESERVE SET DEPOSIT_AMT = 500 WHERE RESERVE_NO = " + resNo);
                f.Exec(db, "INSERT INTO FO_MISC_SNO (COMPANY_ID, MISC_TY_ID, PRF, SNO, DISP_SNO) VALUES ('HX', 'R', 'RF', 10, 20)");
                Assert.True(inter.crProcessBooking(Cancel("SX2001")), inter.crData);
                Assert.Equal(DateTime.UtcNow.Date, Convert.ToDateTime(f.Scalar(db, "SELECT TRN_DT FROM FO_MISC_TRN WHERE MISC_TY_ID = 'R' AND RESERVE_NO = " + resNo)).Date);
                Assert.Equal("9", f.Scalar(db, "SELECT RESERVE_STATUS FROM FO_RESERVE WHERE RESERVE_NO = " + resNo).ToString());
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '" + resNo + "'")));
            }
        }

        // Each booking of the channel ids with its text in column, in booking order.
        private string Texts(string db, string column, params string[] ids)
        {
            string res = "";
            foreach (DataRow r in f.Query(db, "SELECT O_NM, " + column + " FROM FO_RESERVE WHERE O_NM IN ('" + string.Join("', '", ids) + "') ORDER BY RESERVE_NO").Rows)
                res += r[0].ToString().Trim() + " " + r[1].ToString().Trim() + ";";
            return res;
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
                string msg = Message("SX3001", DateTime.Today.AddDays(5), 2).Replace("<Comments><Comment><Text>Late arrival</Text></Comment></Comments>", "");
                Assert.True(inter.crProcessBooking(msg));
                Assert.Contains("ShortText=\"Element Missing - Comments\"", inter.crData);
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE")));

                // A second room without guest counts fails the booking; its first room is rolled back at once, so the next booking goes through without saving it.
                string two = Message("SX3002", DateTime.Today.AddDays(5), 2, false, 1500, 1500);
                int gc = two.LastIndexOf("<GuestCounts>");
                Assert.False(inter.crProcessBooking(two.Remove(gc, two.IndexOf("<TimeSpan", gc) - gc)));
                Assert.True(inter.crProcessBooking(Message("SX3003", DateTime.Today.AddDays(5), 2)), inter.crData + " / " + inter.crError);
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE WHERE O_NM = 'SX3002'")));
            }
        }
    }
}
