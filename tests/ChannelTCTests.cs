using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ChannelManagerLib;
using Tests.Support;
using Xunit;

namespace Tests
{
    // The TC channel: inventory (clsSyncInventoryTC), rates (clsSyncRateTC)
    // and reservations (clsInterTC.crProcessBooking).
    [Collection("sql")]
    public class ChannelTCTests
    {
        private readonly SqlServerFixture f;
        public ChannelTCTests(SqlServerFixture f) { this.f = f; ChannelEndpoint.Wins(f); }

        // Hotel C1 linked to channel TC under hotel code TH1, the same at the channel (user tu / tp).
        private string Property(string url) => ChannelEndpoint.Property(f, "tc", "C1", "TC", "TH1", "tu", "tp", url);

        // The full push sends every mapped night's free rooms; the partial one only what changed.
        [Fact]
        public void Inventory_FullPushSendsFreeRoomsAndPartialOnlyWhatChanged()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = Property(ch.Url);
                var inv = new clsSyncInventoryTC { crConString = f.ConnectionString(db) };
                OtaChannel.Inventory(f, ch, db, "C1", () => inv.crInvTCFull("C1", "TC", "TH1", "F"), () => inv.crInvTCPartial("C1", "TC", "TH1"), "", d =>
                {
                    Assert.Equal("OTA_HotelInvCountNotifRQ", d.DocumentElement.Name);
                    Assert.Equal("TH1", ((XmlElement)d.SelectSingleNode("/*/Inventories")).GetAttribute("HotelCode"));
                });
            }
        }

        // Inventory refused: when the channel answers HTTP 200 with an OTA error, the nights pushed, full or partial, stay
        // marked for resend.
        [Fact]
        public void Inventory_RefusedByTheChannelIsMarkedForResend()
        {
            using (var ch = new HttpEndpoint(body => "<OTA_HotelInvCountNotifRS xmlns=\"http://www.opentravel.org/OTA/2003/05\">"
                + "<Errors><Error Type=\"3\" Code=\"392\">Invalid hotel code</Error></Errors></OTA_HotelInvCountNotifRS>"))
            {
                string db = Property(ch.Url);
                var inv = new clsSyncInventoryTC { crConString = f.ConnectionString(db) };
                inv.crInvTCFull("C1", "TC", "TH1", "F");
                Assert.Single(ch.Posts);
                Assert.Equal(3L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE CM_ID='TC' AND A_IND = 1")));

                // A booking saved since: the partial push of its night is refused too.
                f.Exec(db, "UPDATE YYINTT0102 SET A_IND = NULL");
                ChannelEndpoint.Held(f, db, "C1", DateTime.Today, 2);
                f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('C1', 1, 1, 'DLX', '"
                    + DateTime.Today.ToString("MM/dd/yyyy") + "', '" + DateTime.Today.AddDays(1).ToString("MM/dd/yyyy") + "', '" + DateTime.Now.AddHours(1).ToString("MM/dd/yyyy HH:mm:ss") + "')");
                string r = inv.crInvTCPartial("C1", "TC", "TH1");
                Assert.True(ch.Posts.Count == 2, r);
                Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE CM_ID='TC' AND A_IND = 1")));
            }
        }

        // The mapped room type and rate's tariffs go to the RT URL. A delta push the channel refuses leaves
        // the last-sync time (RT_UDT) where it was, so its tariffs are due again.
        [Fact]
        public void Rates_PushSendsMappedTariffsToTheRtUrl()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = Property(ch.Url);
                Func<string, string> push = m => new clsSyncRateTC { crConString = f.ConnectionString(db) }.crRateMsgTC("C1", "TC", "TH1", m);
                OtaChannel.Rates(f, ch, db, "C1", 0, push, "",
                    d => Assert.Equal("TH1", d.DocumentElement.GetAttribute("HotelCode")),
                    "/OTA_HotelRateAmountNotifRQ/RateAmountMessages/RateAmountMessage", "1:100.00", "2:150.00");

                f.Exec(db, "UPDATE YYINTM0101 SET RT_UDT = '2020-01-01'");
                f.Exec(db, "UPDATE FO_ROOM_TYPE_TARIFF SET UPDATE_DT = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                ch.Fail = 500;
                string r = push("");
                Assert.True(ch.Posts.Count == 2, r);
                Assert.Equal(new DateTime(2020, 1, 1), Convert.ToDateTime(f.Scalar(db, "SELECT RT_UDT FROM YYINTM0101 WHERE CM_ID = 'TC'")));
            }
        }

        private clsInterTC Inter(string db) => new clsInterTC { crConString = f.ConnectionString(db), crCompanyID = "C1", strGdsCode = "TC",
            crHotelCode = "TH1", PropertyIdInter = "C1", crGdsDataDt = DateTime.Today.ToString("yyyyMMdd"), crGdsDataSNo = 1 };

        // The channel's cancel of its booking id.
        private static string Cancel(string id, DateTime arrival) =>
            "<OTA_CancelRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"C" + id + "\" TimeStamp=\"" + DateTime.Now.ToString("s") + "\" Version=\"1.0\" CancelType=\"Cancel\">"
            + "<POS><Source><BookingChannel Type=\"7\"><CompanyName>Booking.com</CompanyName></BookingChannel></Source></POS>"
            + "<UniqueID Type=\"14\" ID=\"" + id + "\"/>"
            + "<Verification><PersonName><GivenName>Anil</GivenName><Surname>Rao</Surname></PersonName>"
            + "<ReservationTimeSpan Start=\"" + arrival.ToString("yyyy-MM-dd") + "\" End=\"" + arrival.AddDays(2).ToString("yyyy-MM-dd") + "\"/></Verification></OTA_CancelRQ>";

        // A cancel: the reservation the channel's id names is cancelled, its rooms released, and answered.
        [Fact]
        public void Booking_CancelReleasesTheReservation()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = Property(ch.Url);
                DateTime arrival = DateTime.Today.AddDays(5);
                foreach (string ty in new[] { "C", "F", "G", "R" })
                    f.Exec(db, "INSERT INTO FO_TRN_TYPE (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('C1', '" + ty + "', 100)");
                f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, R_NO, O_NM, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, CURRENCY_ID, GUEST1_NM, DEPOSIT_AMT) VALUES ('C1', 55, 7, 'TC1001', 1, 'DLX', '"
                    + arrival.ToString("MM/dd/yyyy") + "', '" + arrival.AddDays(2).ToString("MM/dd/yyyy") + "', 'INR', 'RAO, ANIL', 500)");
                f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, STATUS_IND, IN_OUT_IND, ROOMS, ROOM_RESERVE_NO, TRN_IND) VALUES ('C1', '"
                    + arrival.ToString("MM/dd/yyyy") + "', 'DLX', 'A', ' ', 1, '55', 1)");

                // Its deposit of 500 is refunded on the day of the cancel.
                f.Exec(db, "UPDATE YYINTM0105 SET ADV_AMT_IND = 1");
                f.Exec(db, "INSERT INTO FO_MISC_SNO (COMPANY_ID, MISC_TY_ID, PRF, SNO, DISP_SNO) VALUES ('C1', 'R', 'RF', 10, 20)");
                var inter = Inter(db);
                bool ok = inter.crProcessBooking(Cancel("TC1001", arrival));
                Assert.True(ok, inter.crData + " / " + inter.crError);
                var d = ChannelEndpoint.Doc(inter.crData);
                Assert.NotNull(d.SelectSingleNode("/OTA_CancelRS[@Status='Cancelled']/Success"));
                Assert.Equal("TC1001", ((XmlElement)d.SelectSingleNode("/OTA_CancelRS/UniqueID[@Type='14']")).GetAttribute("ID"));
                Assert.Equal("9", f.Scalar(db, "SELECT RESERVE_STATUS FROM FO_RESERVE WHERE RESERVE_NO = 55").ToString());
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '55'")));
                Assert.Equal(101L, Convert.ToInt64(f.Scalar(db, "SELECT CANC_NO FROM FO_RESERVE WHERE RESERVE_NO = 55")));
                Assert.Equal(DateTime.UtcNow.Date, Convert.ToDateTime(f.Scalar(db, "SELECT TRN_DT FROM FO_MISC_TRN WHERE MISC_TY_ID = 'R' AND RESERVE_NO = 55")).Date);

                // A second cancel of the same booking, and one of an id the hotel does not hold, are refused and say why.
                Assert.True(inter.crProcessBooking(Cancel("TC1001", arrival)));
                Assert.Contains("Reservation Already Cancelled", inter.crData);
                Assert.True(inter.crProcessBooking(Cancel("TC9999", arrival)));
                Assert.Contains("Reservation does not exist", inter.crData);
            }
        }

        // Rows a booking needs beyond the property (OtaChannel.BookingDb).
        private string BookingDb(string url) => OtaChannel.BookingDb(f, Property(url), "C1");

        // TC reservations, new or (modify) their modifications, one for each of the comma-separated ids: one room of
        // DBL at BAR for two adults at the id's nightly rate (1500 unless told), the first for guest Anil, the others for Ravi.
        private static string Message(string ids, DateTime arrival, int nights, bool modify = false, params int[] rates)
        {
            string root = modify ? "OTA_HotelResModifyNotifRQ" : "OTA_HotelResNotifRQ", list = modify ? "HotelResModifies" : "HotelReservations", res = modify ? "HotelResModify" : "HotelReservation";
            var x = new StringBuilder();
            x.Append("<" + root + " xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"N" + ids + "\" TimeStamp=\"" + DateTime.Now.ToString("s") + "\" Version=\"1.0\" ResStatus=\"" + (modify ? "Modify" : "Commit") + "\">");
            x.Append("<POS><Source><BookingChannel Type=\"7\"><CompanyName>Booking.com</CompanyName></BookingChannel></Source></POS><" + list + ">");
            string[] all = ids.Split(',');
            for (int r = 0; r < all.Length; r++)
            {
                string id = all[r];
                int rate = r < rates.Length ? rates[r] : 1500;
                x.Append("<" + res + " CreateDateTime=\"" + DateTime.Now.ToString("s") + "\" RoomStayReservation=\"true\">");
                x.Append("<UniqueID Type=\"14\" ID=\"" + id + "\"/>");
                x.Append("<RoomStays><RoomStay MarketCode=\"\" SourceOfBusiness=\"\">");
                x.Append("<RoomTypes><RoomType RoomTypeCode=\"DBL\" NumberOfUnits=\"1\"/></RoomTypes>");
                x.Append("<RatePlans><RatePlan RatePlanCode=\"BAR\"/></RatePlans>");
                OtaChannel.Stay(x, arrival, nights, rate, "TH1");
                x.Append("<ResGuestRPHs><ResGuestRPH RPH=\"1\"/></ResGuestRPHs>");
                x.Append("<Comments><Comment><Text>Late arrival</Text></Comment></Comments>");
                x.Append("</RoomStay></RoomStays>");
                x.Append("<ResGuests><ResGuest ResGuestRPH=\"1\" AgeQualifyingCode=\"10\" ArrivalTime=\"14:00\" DepartureTime=\"11:00\"><Profiles><ProfileInfo><Profile ProfileType=\"1\"><Customer Gender=\"Male\">");
                x.Append("<PersonName><NameTitle>Mr</NameTitle><GivenName>" + (r == 0 ? "Anil" : "Ravi") + "</GivenName><Surname>Rao</Surname></PersonName>");
                x.Append("<Telephone PhoneTechType=\"1\" PhoneNumber=\"9800000001\"/><Email>anil@example.com</Email>");
                x.Append("<Address><AddressLine>1 Main Road</AddressLine><CityName>Pune</CityName><PostalCode>411001</PostalCode><CountryName>IN</CountryName></Address>");
                x.Append("</Customer></Profile></ProfileInfo></Profiles>");
                x.Append("<InHouseTimeSpan Start=\"" + arrival.ToString("yyyy-MM-dd") + "\" End=\"" + arrival.AddDays(nights).ToString("yyyy-MM-dd") + "\"/></ResGuest></ResGuests>");
                x.Append("<ResGlobalInfo><Total AmountBeforeTax=\"" + (rate * nights) + ".00\" AmountAfterTax=\"" + (rate * nights) + ".00\" CurrencyCode=\"INR\"/>");
                x.Append("<HotelReservationIDs><HotelReservationID ResID_Type=\"14\" ResID_Value=\"" + id + "\" ResID_Source=\"TC\" ResID_Date=\"" + DateTime.Now.ToString("s") + "\"/></HotelReservationIDs></ResGlobalInfo>");
                x.Append("</" + res + ">");
            }
            x.Append("</" + list + "></" + root + ">");
            return x.ToString();
        }

        // Puts text before the n-th (from 0) occurrence of at.
        private static string Before(string s, string at, int n, string text)
        {
            int i = -1;
            for (int k = 0; k <= n; k++) i = s.IndexOf(at, i + 1);
            return s.Insert(i, text);
        }

        // An add-on service of the reservation: one of the named item at the price.
        private static string Service(string item, int price) =>
            "<Services><Service ServiceInventoryCode=\"" + item.ToUpper() + "\" Quantity=\"1\"><Price><Total AmountBeforeTax=\"" + price + ".00\" AmountAfterTax=\"" + price + ".00\" CurrencyCode=\"INR\"/></Price>"
            + "<ServiceDetails><Comments><Comment><Text>" + item + "</Text></Comment></Comments></ServiceDetails></Service></Services>";

        // A company profile without an address, after the guest's.
        private static string Company(string msg) => msg.Replace("</ProfileInfo></Profiles>",
            "</ProfileInfo><ProfileInfo><Profile ProfileType=\"3\"><Customer><PersonName><GivenName>Acme</GivenName><Surname>Acme Travels</Surname></PersonName></Customer></Profile></ProfileInfo></Profiles>");

        // Two new reservations in one message are saved against the mapped room type and rate, each at
        // its own nightly rates and with the rate's package, its own comment, special request and add-on service,
        // and answered; one message's two modifications move both; a modification to more rooms than are free is refused.
        // Each carries a company profile without an address: the first message has no Address element, the
        // modifications only the guests'.
        [Fact]
        public void Booking_NewIsSavedAndAnswered()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = BookingDb(ch.Url);
                // The rate carries a package whose item name has an apostrophe.
                f.Exec(db, "UPDATE FO_CONT SET M10_IND = 1");
                f.Exec(db, "UPDATE FO_ROOM_TYPE_TARIFF SET PK_ID = 'PK1'");
                f.Exec(db, "INSERT INTO AAFO0M0120 (COMPANY_ID, P_ID, C_UR, IT_NM, RT_A, RT_RM, CH_TY) VALUES ('C1', 'PK1', 'INR', 'Chef''s Dinner', 500, 500, '1')");
                DateTime arrival = DateTime.Today.AddDays(5);
                var inter = Inter(db);
                // The first room stay has a comment and a special request, the second neither.
                const string note = "<Comments><Comment><Text>Late arrival</Text></Comment></Comments>";
                string msg = Message("TC2001,TC2002", arrival, 2, false, 1750, 2100);
                msg = Before(msg.Remove(msg.LastIndexOf(note), note.Length), "</RoomStay>", 0, "<SpecialRequests><SpecialRequest RequestCode=\"1\"><Text>Extra pillow</Text></SpecialRequest></SpecialRequests>");
                msg = Before(Before(msg, "<ResGuests>", 0, Service("Breakfast", 300)), "<ResGuests>", 1, Service("Dinner", 500));
                msg = Company(Regex.Replace(msg, "<Address>.*?</Address>", ""));
                Assert.True(inter.crProcessBooking(msg), inter.crData + " / " + inter.crError);
                Assert.Null(ChannelEndpoint.Doc(inter.crData).SelectSingleNode("//Errors"));
                var res = f.Query(db, "SELECT RESERVE_NO, ROOM_TY_ID, RATE_TY_ID, RESERVE_STATUS, ADULT, TARIFF, ARRIVAL_DT, DEPARTURE_DT, SP_INSTRUCT, SP_MESSAGE FROM FO_RESERVE WHERE O_NM IN ('TC2001', 'TC2002') ORDER BY O_NM").Rows;
                Assert.Equal(2, res.Count);
                Assert.Equal("Comment:Late arrival; Enhancement:Breakfast Price-300.00 / Service :Extra pillow", res[0]["SP_INSTRUCT"] + " / " + res[0]["SP_MESSAGE"]);
                Assert.Equal("Enhancement:Dinner Price-500.00 / ", res[1]["SP_INSTRUCT"].ToString().Trim() + " / " + res[1]["SP_MESSAGE"]);
                Assert.Equal("DLX RACK 1 2 1750.00", res[0]["ROOM_TY_ID"] + " " + res[0]["RATE_TY_ID"] + " " + res[0]["RESERVE_STATUS"] + " " + res[0]["ADULT"] + " " + res[0]["TARIFF"]);
                Assert.Equal("2100.00", res[1]["TARIFF"].ToString());
                Assert.Equal(arrival + " " + arrival.AddDays(2), (DateTime)res[0]["ARRIVAL_DT"] + " " + (DateTime)res[0]["DEPARTURE_DT"]);
                Assert.Equal(3L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS WHERE ROOM_RESERVE_NO = '" + res[0]["RESERVE_NO"] + "'")));
                var nights = new List<string>();
                foreach (DataRow n in f.Query(db, "SELECT R_NO, T_TR FROM AAFO0M0018 ORDER BY R_NO, T_DT").Rows) nights.Add(n["R_NO"] + " " + n["T_TR"]);
                Assert.Equal(new[] { res[0]["RESERVE_NO"] + " 1750.00", res[0]["RESERVE_NO"] + " 1750.00", res[1]["RESERVE_NO"] + " 2100.00", res[1]["RESERVE_NO"] + " 2100.00" }, nights);
                Assert.Equal(2L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM AAFO0M0121 WHERE IT_NM = 'Chef''s Dinner'")));

                // The guest's stored birth date stays when a modification carries none.
                f.Exec(db, "UPDATE FO_GUEST SET DOB = '1980-04-02'");

                // One message modifies both: each moves a day on and becomes three nights.
                Assert.True(inter.crProcessBooking(Company(Message("TC2001,TC2002", arrival.AddDays(1), 3, true, 1750, 2100))), inter.crData + " / " + inter.crError);
                foreach (DataRow r in f.Query(db, "SELECT ARRIVAL_DT, DEPARTURE_DT FROM FO_RESERVE WHERE O_NM IN ('TC2001', 'TC2002')").Rows)
                    Assert.Equal(arrival.AddDays(1) + " " + arrival.AddDays(4), (DateTime)r["ARRIVAL_DT"] + " " + (DateTime)r["DEPARTURE_DT"]);
                Assert.Contains("Ravi", f.Scalar(db, "SELECT GUEST1_NM FROM FO_RESERVE WHERE O_NM = 'TC2002'").ToString());
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_GUEST WHERE DOB IS NULL")));

                // A modification to more rooms than are free is refused and changes nothing.
                Assert.True(inter.crProcessBooking(Message("TC2001", arrival.AddDays(1), 3, true, 1750).Replace("NumberOfUnits=\"1\"", "NumberOfUnits=\"20\"")), inter.crError);
                Assert.Contains("Rooms Not Available", inter.crData);
                Assert.Equal(1L, Convert.ToInt64(f.Scalar(db, "SELECT RESERVE_ROOMS FROM FO_RESERVE WHERE O_NM = 'TC2001'")));
            }
        }

        // Reservations that carry no event number (FO_CONT W3_IND 0): a modification still moves the stay.
        [Fact]
        public void Booking_ModifyWithoutEventNumbers()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = BookingDb(ch.Url);
                f.Exec(db, "UPDATE FO_CONT SET W3_IND = 0");
                DateTime arrival = DateTime.Today.AddDays(5);
                var inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("TC4001", arrival, 2)), inter.crData);
                Assert.True(inter.crProcessBooking(Message("TC4001", arrival.AddDays(1), 3, true)), inter.crData);
                Assert.Null(ChannelEndpoint.Doc(inter.crData).SelectSingleNode("//Errors"));
                var r = f.Query(db, "SELECT ARRIVAL_DT, DEPARTURE_DT FROM FO_RESERVE WHERE O_NM = 'TC4001'").Rows[0];
                Assert.Equal(arrival.AddDays(1) + " " + arrival.AddDays(4), (DateTime)r["ARRIVAL_DT"] + " " + (DateTime)r["DEPARTURE_DT"]);
            }
        }

        // A message that lacks an element the channel must send is answered with the
        // error and saves nothing; one whose stay date cannot be read fails, says why and saves nothing.
        [Fact]
        public void Booking_MessageMissingAnElementIsRejected()
        {
            using (var ch = new ChannelEndpoint())
            {
                string db = BookingDb(ch.Url);
                var inter = Inter(db);
                string msg = Message("TC3001", DateTime.Today.AddDays(5), 2).Replace("<InHouseTimeSpan ", "<StaySpan ");
                Assert.True(inter.crProcessBooking(msg));
                Assert.Equal("Element Missing - InHouseTimeSpan", inter.crError);
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE")));

                DateTime arrival = DateTime.Today.AddDays(5);
                msg = Message("TC3002", arrival, 2).Replace("<TimeSpan Start=\"" + arrival.ToString("yyyy-MM-dd"), "<TimeSpan Start=\"" + arrival.ToString("yyyy-MM") + "-45");
                Assert.False(inter.crProcessBooking(msg), inter.crData);
                Assert.Contains("FormatException", inter.crError);
                Assert.Equal(0L, Convert.ToInt64(f.Scalar(db, "SELECT COUNT(*) FROM FO_RESERVE")));
            }
        }
    }
}
