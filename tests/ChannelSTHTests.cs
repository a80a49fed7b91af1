/*
 * These tests drive ClsInterSTH, GetInventorySTH and GetRateMsgSTH against fresh fixture databases
 * and a local HTTP endpoint that records each body posted to it. The inventory and rate tests seed
 * a hotel with NewDb, call a push method, then parse the recorded posts in the OTA namespace and
 * compare days, counts and amounts with the seeded rows. The booking tests add rows through
 * NewBookingDb, build notifications with Message, run each message through a new importer from
 * Inter, and check both the reply left in crData and the rows written. Several tests send messages
 * in sequence against one database, so each step relies on the rows the previous one left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ChannelManagerLib;
using Tests.Support;
using Xunit;

namespace Tests
{
    // STH channel: reservations (ClsInterSTH.crProcessBooking), inventory (GetInventorySTH), rates (GetRateMsgSTH).
    [Collection("sql")]
    public class ChannelSTHTests
    {
        private readonly SqlServerFixture f;
        public ChannelSTHTests(SqlServerFixture f)
        {
            this.f = f;
            ChannelEndpoint.Wins(f);
        }

        // The channel's answer to a posted body: <...RS><Success/></...RS>.
        private static string Success(string body)
        {
            var doc = new XmlDocument();
            doc.LoadXml(body);
            // The reply root is the request root with "RQ" replaced by "RS", for example
            // OTA_InvCountNotifRQ → OTA_InvCountNotifRS. A body that is not XML makes LoadXml
            // throw.
            string rs = doc.DocumentElement.Name.Replace("RQ", "RS");
            return "<" + rs + "><Success/></" + rs + ">";
        }

        // Hotel H1, STH hotel code STH01; room type DLX (10 rooms) sold on the channel as "DLX-OTA".
        private string NewDb(string url)
        {
            // A fresh database per call, prefixed "sth", so no test sees another's rows.
            string db = f.NewDatabase("sth");
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, LOC_SEQ_NO) VALUES ('H1', 7)");
            f.Exec(db, "INSERT INTO MST_UTC (LOC_SEQ_NO, UTC_TM) VALUES (7, '+00:00')");
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, J_IND, N6_IND, CONNECT_IND, V18_IND) VALUES ('H1', 0, 0, 0, 0)");
            f.Exec(db, "INSERT INTO YYINTM0101 (COMPANY_ID, CM_ID, INT_HOTEL_ID, A_IND, L_UID, RES_MAX, C_ID) VALUES ('H1', 'STH', 'STH01', 1, 'STHUSR', 3, 'INR')");
            f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, CM_ID, INT_HOTEL_ID, A_ID, G_USR, G_PWD, A_IND, INV_IND, O1_IND) VALUES ('H1', 'STH', 'STH01', 'STH01', 'user1', 'pass1', 1, 1, 0)");
            // All three method rows (RS, RI and RT) point at the one url, so whichever method a
            // push uses, its body reaches the test's endpoint.
            foreach (string meth in new[] { "RS", "RI", "RT" })
                f.Exec(db, "INSERT INTO YYINTM0102 (COMPANY_ID, CM_ID, INT_HOTEL_ID, I_METH, I_URL, A_IND) VALUES ('H1', 'STH', 'STH01', '" + meth + "', '" + url + "', 1)");
            // Ten rooms is the full count the inventory assertions subtract bookings from.
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS) VALUES ('H1', 'DLX', 10)");
            f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, CM_ID, INT_HOTEL_ID, RM_TY, A_ID, A_IND) VALUES ('H1', 'STH', 'STH01', 'DLX', 'DLX-OTA', 1)");
            return db;
        }

        /// <summary>
        /// Returns one Inventory element per posted day. The path reads the root
        /// OTA_InvCountNotifRQ in no namespace and everything beneath it in the OTA namespace, so a
        /// post of any other shape yields an empty list rather than an error.
        /// </summary>
        private static XmlNodeList Counts(string post)
        {
            var doc = new XmlDocument();
            doc.LoadXml(post);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("o", "http://www.opentravel.org/OTA/2003/05");
            return doc.SelectNodes("/OTA_InvCountNotifRQ/o:OTA_HotelInvCountNotifRQ/o:Inventories/o:Inventory", ns);
        }

        [Fact]
        public void FullInventory_PostsAvailabilityTheDatabaseHolds()
        {
            // Every post is answered with the success reply and its body is kept, in order, in
            // ep.Posts.
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewDb(ep.Url);
                DateTime today = DateTime.UtcNow.Date; // company time: the rows put the hotel at +00:00
                // Three rooms are booked (STATUS_IND 'B') on tomorrow only, dated MM/dd/yyyy.
                f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, ROOMS, STATUS_IND, IN_OUT_IND) VALUES ('H1', '" + today.AddDays(1).ToString("MM/dd/yyyy") + "', 'DLX', 3, 'B', ' ')");
                // The channel's hotel code may hold an apostrophe.
                foreach (string t in new[] { "YYINTM0101", "YYINTM0102", "YYINTM0105", "YYINTM0107" })
                    f.Exec(db, "UPDATE " + t + " SET INT_HOTEL_ID = 'STH''01'");

                var inv = new GetInventorySTH { crConString = f.ConnectionString(db) };
                // An empty return is what the test takes as success for the "F" call, which is
                // passed the unescaped code.
                Assert.Equal("", inv.crInvSTH("H1", "STH", "STH'01", "F"));

                // The whole window goes out in a single post.
                Assert.Single(ep.Posts);
                XmlNodeList days = Counts(ep.Posts[0]);
                // Three days: today, tomorrow and the day after.
                Assert.Equal(3, days.Count);
                var counts = new List<string>();
                foreach (XmlElement d in days)
                {
                    // In each Inventory the first child carries InvTypeCode and Start, and the
                    // last child's first child carries Count.
                    var sac = (XmlElement)d.FirstChild;
                    Assert.Equal("DLX-OTA", sac.GetAttribute("InvTypeCode"));
                    counts.Add(sac.GetAttribute("Start") + "=" + ((XmlElement)d.LastChild.FirstChild).GetAttribute("Count"));
                }
                // Tomorrow shows 10 − 3 = 7; the other two days show all 10 rooms.
                Assert.Equal(new[] { today.ToString("yyyy-MM-dd") + "=10", today.AddDays(1).ToString("yyyy-MM-dd") + "=7", today.AddDays(2).ToString("yyyy-MM-dd") + "=10" }, counts);
                // One YYINTT0102 row is kept per posted day for STH/DLX.
                Assert.Equal(3, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE CM_ID = 'STH' AND ROOM_TY = 'DLX'")));
            }
        }

        [Fact]
        public void PartialInventory_PostsOnlyDaysWhoseAvailabilityChanged()
        {
            // The channel answers the partial push (HTTP 200) with an error.
            bool refuse = false;
            // The lambda reads refuse at each post, so flipping it later changes only the replies
            // to posts made after the flip; both replies come with HTTP 200.
            using (var ep = new HttpEndpoint(b => refuse ? "<OTA_InvCountNotifRS><Errors><Error Code=\"392\" ShortText=\"Invalid\"/></Errors></OTA_InvCountNotifRS>" : Success(b)))
            {
                string db = NewDb(ep.Url);
                DateTime today = DateTime.UtcNow.Date; // company time: the rows put the hotel at +00:00
                var inv = new GetInventorySTH { crConString = f.ConnectionString(db) };
                // The full push runs with refuse still false and before the booking exists; it
                // succeeds and becomes ep.Posts[0].
                inv.crInvSTH("H1", "STH", "STH01", "F");
                // A booking of 4 rooms for the night of day 2, saved after that push.
                f.Exec(db, "INSERT INTO FO_RESERVE (COMPANY_ID, RESERVE_NO, RESERVE_STATUS, ROOM_TY_ID, ARRIVAL_DT, DEPARTURE_DT, UPDATE_DT) VALUES ('H1', 501, 1, 'DLX', '"
                    + today.AddDays(2).ToString("MM/dd/yyyy") + "', '" + today.AddDays(3).ToString("MM/dd/yyyy") + "', '" + DateTime.UtcNow.AddMinutes(5).ToString("MM/dd/yyyy HH:mm:ss") + "')");
                // Four rooms are held for reservation 501 on day 2. The reservation's UPDATE_DT is
                // 5 minutes past UtcNow, so it falls after the full push.
                f.Exec(db, "INSERT INTO FO_ROOM_POS (COMPANY_ID, STATUS_DT, ROOM_TY_ID, ROOMS, STATUS_IND, IN_OUT_IND, ROOM_RESERVE_NO, TRN_IND) VALUES ('H1', '" + today.AddDays(2).ToString("MM/dd/yyyy") + "', 'DLX', 4, 'B', ' ', '501', 1)");

                refuse = true;
                // The partial push is the first post to get the error reply.
                inv.crInvSTHPartial("H1", "STH", "STH01");

                // The full push is at index 0 and the partial push at index 1.
                Assert.Equal(2, ep.Posts.Count);
                XmlNodeList days = Counts(ep.Posts[1]);
                // Only day 2 (the arrival night of reservation 501) and day 3 (its departure day)
                // are sent.
                Assert.Equal(2, days.Count);
                Assert.Equal(today.AddDays(2).ToString("yyyy-MM-dd"), ((XmlElement)days[0].FirstChild).GetAttribute("Start"));
                // 10 − 4 = 6 rooms left on the booked night.
                Assert.Equal("6", ((XmlElement)days[0].LastChild.FirstChild).GetAttribute("Count"));
                Assert.Equal(today.AddDays(3).ToString("yyyy-MM-dd"), ((XmlElement)days[1].FirstChild).GetAttribute("Start"));
                // The departure day is not a night of the stay, so it shows all 10 rooms.
                Assert.Equal("10", ((XmlElement)days[1].LastChild.FirstChild).GetAttribute("Count"));
                // The two refused days are marked to go again.
                Assert.Equal(2, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM YYINTT0102 WHERE A_IND = 1")));
            }
        }

        [Fact]
        public void Rates_PostsTheTariffOfEachMappedRoomAndRate()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewDb(ep.Url);
                DateTime today = DateTime.UtcNow.Date; // company time: the rows put the hotel at +00:00
                f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3) VALUES ('INR', 'INR')");
                f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID) VALUES ('H1', 'BAR')");
                f.Exec(db, "INSERT INTO YYINTM0106 (COMPANY_ID, CM_ID, INT_HOTEL_ID, RATE_ID, A_ID, A_IND) VALUES ('H1', 'STH', 'STH01', 'BAR', 'BAR-OTA', 1)");
                // Single 1500 and double 1800 for DLX/BAR, from 10 days back to 30 days ahead,
                // written as yyMMdd.
                f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, TAR_DOUBLE) VALUES ('H1', 'DLX', 'BAR', 'INR', '"
                    + today.AddDays(-10).ToString("yyMMdd") + "', '" + today.AddDays(30).ToString("yyMMdd") + "', 1500, 1800)");

                // A post the channel refuses (HTTP 500) leaves the sync stamp unset, so the tariffs go again.
                ep.Fail = 500;
                // The first push's return is not checked; only the stamp is.
                new GetRateMsgSTH { crConString = f.ConnectionString(db) }.crRateMsgSTH("H1", "STH", "STH01", "F");
                // RT_UDT on the channel hotel row stays DBNull after the refused post.
                Assert.Equal(DBNull.Value, f.Scalar(db, "SELECT RT_UDT FROM YYINTM0101 WHERE CM_ID = 'STH'"));
                ep.Fail = 0;
                // A new instance is built for the retry after the endpoint is reset to success.
                var rates = new GetRateMsgSTH { crConString = f.ConnectionString(db) };
                Assert.Equal("", rates.crRateMsgSTH("H1", "STH", "STH01", "F"));

                // The refused post is still recorded, so the successful body is ep.Posts[1].
                Assert.Equal(2, ep.Posts.Count);
                var doc = new XmlDocument();
                doc.LoadXml(ep.Posts[1]);
                var ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("o", "http://www.opentravel.org/OTA/2003/05");
                // This picks the first StatusApplicationControl under any RateAmountMessage of the
                // post.
                var sac = (XmlElement)doc.SelectSingleNode("//o:RateAmountMessage/o:StatusApplicationControl", ns);
                Assert.Equal("DLX-OTA", sac.GetAttribute("InvTypeCode"));
                Assert.Equal("BAR-OTA", sac.GetAttribute("RatePlanCode"));
                var rate = (XmlElement)sac.ParentNode.SelectSingleNode("o:Rates/o:Rate", ns);
                // Start is today even though the tariff began ten days back, so past days are not
                // sent; End keeps the tariff's own last day.
                Assert.Equal(today.ToString("yyyy-MM-dd"), rate.GetAttribute("Start"));
                Assert.Equal(today.AddDays(30).ToString("yyyy-MM-dd"), rate.GetAttribute("End"));
                var amounts = new List<string>();
                foreach (XmlElement a in rate.SelectNodes("o:BaseByGuestAmt", ns)) amounts.Add(a.GetAttribute("NumberOfGuests") + ":" + a.GetAttribute("AmountAfterTax"));
                // One guest gets TAR_SINGLE and two guests get TAR_DOUBLE, both with two decimals.
                Assert.Equal(new[] { "1:1500.00", "2:1800.00" }, amounts);
                // A successful push sets the stamp.
                Assert.NotEqual(DBNull.Value, f.Scalar(db, "SELECT RT_UDT FROM YYINTM0101 WHERE CM_ID = 'STH'"));
            }
        }

        // Rows a booking needs: rate BAR sold as "BAR-OTA", the company and front-office settings,
        // the serial counters and the guest title.
        private string NewBookingDb(string url)
        {
            // Builds on NewDb, so the hotel, the room mapping and the endpoint rows are already
            // present.
            string db = NewDb(url);
            f.Exec(db, "INSERT INTO YYINTM0106 (COMPANY_ID, CM_ID, INT_HOTEL_ID, RATE_ID, A_ID, A_IND) VALUES ('H1', 'STH', 'STH01', 'BAR', 'BAR-OTA', 1)");
            f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID) VALUES ('H1', 'BAR')");
            f.Exec(db, "INSERT INTO MST_INST_CONT (C1_IND, J1_IND) VALUES (0, 0)");
            // CUR_DT is today's local date (DateTime.Now), unlike the UtcNow dates of the
            // inventory tests.
            f.Exec(db, "UPDATE FO_CONTROL SET CUR_DT = '" + DateTime.Now.ToString("MM/dd/yyyy") + "'");
            f.Exec(db, "INSERT INTO FO_CONT (COMPANY_ID, W3_IND) VALUES ('H1', 1)");
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3) VALUES ('INR', 'INR')");
            f.Exec(db, "UPDATE MST_COMPANY SET BASE_CURRENCY_ID = 'INR'");
            // Serials for C, F, G and R start at 100; the virtual-card test raises R to 500.
            foreach (string ty in new[] { "C", "F", "G", "R" })
                f.Exec(db, "INSERT INTO FO_TRN_TYPE (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('H1', '" + ty + "', 100)");
            f.Exec(db, "INSERT INTO FO_GUEST_INFORM (COMPANY_ID, GUEST_INFORM_ID, GUEST_INFORM_TY_ID, GUEST_INFORM_NM) VALUES ('H1', 'MR', 'T', 'Mr.')");
            return db;
        }

        // One STH message: status "Commit", "Modify" or "Cancel"; each room stay is (line id, room code, adults),
        // its roomstaystatus "New" for Commit, else the status, or the line's own after a '|' in the line id.
        private static string Message(string status, string id, DateTime arrival, int nights, params (string line, string room, int adults)[] stays)
        {
            var x = new System.Text.StringBuilder();
            x.Append("<OTA_HotelResNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"E-" + id + "\" Version=\"1.0\" ResStatus=\"" + status + "\">");
            x.Append("<HotelReservations><HotelReservation CreateDateTime=\"" + DateTime.Now.ToString("s") + "\" Source=\"Booking.com\">");
            x.Append("<UniqueID Type=\"14\" ID=\"" + id + "\"/><RoomStays>");
            foreach (var st in stays)
            {
                string[] line = st.line.Split('|');
                // A line id such as "BK6001-2|Cancel" becomes roomreservation_id BK6001-2 with
                // status Cancel. A plain "BK1001-1" takes "New" under Commit, or the message
                // status otherwise.
                x.Append("<RoomStay roomreservation_id=\"" + line[0] + "\" roomstaystatus=\"" + (line.Length > 1 ? line[1] : status == "Commit" ? "New" : status) + "\">");
                x.Append("<RoomTypes><RoomType InvBlockCode=\"" + st.room + "\" NumberOfUnits=\"1\"/></RoomTypes>");
                x.Append("<RoomRates><RoomRate RatePlanCode=\"BAR-OTA\"><Rates>");
                // One Rate per night at 1500, starting from the arrival; TimeSpan End is the
                // departure day, arrival plus nights.
                for (int n = 0; n < nights; n++)
                    x.Append("<Rate EffectiveDate=\"" + arrival.AddDays(n).ToString("yyyy-MM-dd") + "\"><Total AmountBeforeTax=\"1500.00\" AmountAfterTax=\"1500.00\" CurrencyCode=\"INR\"/></Rate>");
                x.Append("</Rates></RoomRate></RoomRates>");
                x.Append("<GuestCounts><GuestCount AgeQualifyingCode=\"10\" Count=\"" + st.adults + "\"/></GuestCounts>");
                x.Append("<TimeSpan Start=\"" + arrival.ToString("yyyy-MM-dd") + "\" End=\"" + arrival.AddDays(nights).ToString("yyyy-MM-dd") + "\"/>");
                x.Append("<Package PackageCode=\"BAR-OTA\" PackageName=\"Best available\"/>");
                x.Append("<BasicPropertyInfo HotelCode=\"STH01\"/>");
                x.Append("<Customer><PersonName><GivenName>Anil</GivenName><Surname>Rao</Surname></PersonName></Customer>");
                x.Append("</RoomStay>");
            }
            // Tests patch this profile by replacing the text at the end of the address and the
            // surname just before Telephone, so changing this markup breaks those replacements.
            x.Append("</RoomStays><ResGuests><ResGuest><Profiles><ProfileInfo><Profile><Customer>");
            x.Append("<PersonName><GivenName>Anil</GivenName><Surname>Rao</Surname></PersonName>");
            x.Append("<Telephone PhoneTechType=\"1\" PhoneNumber=\"9800000001\"/><Email>anil@example.com</Email>");
            x.Append("<Address><AddressLine>1 Main Road</AddressLine><CityName>Pune</CityName><PostalCode>411001</PostalCode><CountryName>IN</CountryName></Address>");
            x.Append("</Customer></Profile></ProfileInfo></Profiles></ResGuest></ResGuests>");
            // The global total is 1500 × nights × rooms; for example, 2 nights with 2 rooms gives
            // 6000.
            x.Append("<ResGlobalInfo><Total AmountBeforeTax=\"" + (1500 * nights * stays.Length) + "\" CurrencyCode=\"INR\"/></ResGlobalInfo>");
            x.Append("</HotelReservation></HotelReservations></OTA_HotelResNotifRQ>");
            return x.ToString();
        }

        /// <summary>
        /// Every booking test builds a new importer for each message instead of reusing one.
        /// </summary>
        private ClsInterSTH Inter(string db) =>
            new ClsInterSTH { crConString = f.ConnectionString(db), crCompanyID = "H1", strGdsCode = "STH", crHotelCode = "STH01", crGdsDataDt = DateTime.Now.ToString("MM/dd/yyyy"), crGdsDataSNo = 1 };

        [Fact]
        public void NewBooking_IsSavedAndAnswered()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewBookingDb(ep.Url);
                f.Exec(db, "UPDATE YYINTM0105 SET E_ID = '1'"); // the guest's card is kept, masked
                DateTime arrival = DateTime.Now.Date.AddDays(5);
                var inter = Inter(db);
                // The room stay carries a special request; the guest pays with a 19-digit card.
                const string card = "CardHolderName=\"ANIL RAO\" CardType=\"VI\" CardCode=\"VI\" CardNumber=\"6011000990139424123\"";
                // The special request is spliced in just before BasicPropertyInfo, and the payment
                // form just after the profile's address.
                Assert.True(inter.crProcessBooking(Message("Commit", "BK1001", arrival, 2, ("BK1001-1", "DLX-OTA", 2))
                    .Replace("<BasicPropertyInfo", "<SpecialRequests><SpecialRequest RequestCode=\"1\"><Text>Late arrival</Text></SpecialRequest></SpecialRequests><BasicPropertyInfo")
                    .Replace("</Address></Customer>", "</Address><PaymentForm " + card + "><PaymentCard " + card + " ExpireDate=\"1229\"/></PaymentForm></Customer>")), inter.crData);

                var doc = new XmlDocument();
                doc.LoadXml(inter.crData);
                Assert.Equal("OTA_HotelResNotifRS", doc.DocumentElement.Name);
                // The reply must carry a Success child.
                Assert.NotNull(doc.DocumentElement["Success"]);
                var res = f.Query(db, "SELECT * FROM FO_RESERVE");
                Assert.Equal(1, res.Rows.Count);
                var r = res.Rows[0];
                Assert.Equal("BK1001", r["O_NM"].ToString().Trim());
                Assert.Equal("DLX", r["ROOM_TY_ID"].ToString().Trim());
                Assert.Equal("BAR", r["RATE_TY_ID"].ToString().Trim());
                Assert.Equal(arrival, Convert.ToDateTime(r["ARRIVAL_DT"]).Date);
                Assert.Equal(arrival.AddDays(2), Convert.ToDateTime(r["DEPARTURE_DT"]).Date);
                Assert.Equal(2, Convert.ToInt32(r["ADULT"]));
                Assert.Equal(1500m, Convert.ToDecimal(r["TARIFF"]));
                Assert.Contains("Late arrival", r["SP_INSTRUCT"].ToString());
                // The reply's ResID_Value is R_NO, not RESERVE_NO.
                Assert.Contains("ResID_Value=\"" + r["R_NO"] + "\"", inter.crData);
                Assert.Equal("Anil", Convert.ToString(f.Scalar(db, "SELECT O1_NM FROM FO_GUEST WHERE GUEST_ID = '" + r["GUEST_ID"].ToString().Trim() + "'")).Trim());
                // 19 digits are masked as 15 asterisks followed by the last four digits, 4123.
                Assert.Equal("***************4123", Convert.ToString(f.Scalar(db, "SELECT C_NO FROM FO_GUEST WHERE GUEST_ID = '" + r["GUEST_ID"].ToString().Trim() + "'")).Trim());
                // One room held from the arrival ('I') to the departure day ('O').
                var pos = f.Query(db, "SELECT IN_OUT_IND FROM FO_ROOM_POS WHERE ROOM_TY_ID = 'DLX' AND ROOMS = 1 AND ROOM_RESERVE_NO = '" + r["RESERVE_NO"] + "' ORDER BY STATUS_DT").Rows;
                // Two nights give three rows ordered by date: the arrival 'I', the middle night
                // blank (trimmed to ""), and the departure 'O'.
                Assert.Equal(new[] { "I", "", "O" }, new[] { pos[0][0].ToString().Trim(), pos[1][0].ToString().Trim(), pos[2][0].ToString().Trim() });
            }
        }

        [Fact]
        public void SeveralRooms_EachRoomIsAReservationOfTheBooking()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewBookingDb(ep.Url);
                DateTime arrival = DateTime.Now.Date.AddDays(5);
                var inter = Inter(db);
                // Two stays of one night each, with 2 and 1 adults.
                Assert.True(inter.crProcessBooking(Message("Commit", "BK2001", arrival, 1, ("BK2001-1", "DLX-OTA", 2), ("BK2001-2", "DLX-OTA", 1))), inter.crData);

                var res = f.Query(db, "SELECT RESERVE_NO, R_NO, ADULT FROM FO_RESERVE WHERE O_NM = 'BK2001' ORDER BY RESERVE_NO").Rows;
                Assert.Equal(2, res.Count);
                Assert.Equal(new[] { 2, 1 }, new[] { Convert.ToInt32(res[0]["ADULT"]), Convert.ToInt32(res[1]["ADULT"]) });
                // Both reservations share the booking's R_NO, though each has its own RESERVE_NO.
                Assert.Equal(res[0]["R_NO"].ToString(), res[1]["R_NO"].ToString());
                // Two rooms are held from the arrival.
                Assert.Equal(2, Convert.ToInt32(f.Scalar(db, "SELECT SUM(ROOMS) FROM FO_ROOM_POS WHERE IN_OUT_IND = 'I'")));
            }
        }

        [Fact]
        public void Modification_MovesTheStay()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewBookingDb(ep.Url);
                DateTime arrival = DateTime.Now.Date.AddDays(5);
                var inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("Commit", "BK3001", arrival, 2, ("BK3001-1", "DLX-OTA", 2))), inter.crData);
                inter = Inter(db);
                // Moved one day later and made 3 nights long, so the departure becomes arrival + 1
                // + 3 = arrival + 4.
                Assert.True(inter.crProcessBooking(Message("Modify", "BK3001", arrival.AddDays(1), 3, ("BK3001-1", "DLX-OTA", 2))), inter.crData);

                // A Modify is answered with OTA_HotelResModifyNotifRS, not OTA_HotelResNotifRS.
                Assert.Equal("OTA_HotelResModifyNotifRS", Root(inter.crData));
                var r = f.Query(db, "SELECT RESERVE_NO, ARRIVAL_DT, DEPARTURE_DT FROM FO_RESERVE WHERE O_NM = 'BK3001'").Rows;
                // Still one row for the booking: the change is applied to the existing
                // reservation.
                Assert.Equal(1, r.Count);
                Assert.Equal(arrival.AddDays(1), Convert.ToDateTime(r[0]["ARRIVAL_DT"]).Date);
                Assert.Equal(arrival.AddDays(4), Convert.ToDateTime(r[0]["DEPARTURE_DT"]).Date);
                // The earlier version is kept in the history table; the room is held for the new nights only.
                Assert.Equal(arrival, Convert.ToDateTime(f.Scalar(db, "SELECT ARRIVAL_DT FROM FO_RESERVE1 WHERE RESERVE_NO = " + r[0]["RESERVE_NO"])).Date);
                // The earliest held date is the new arrival, so the night of the old arrival was
                // released.
                Assert.Equal(arrival.AddDays(1).ToString("yyyy-MM-dd"), Convert.ToDateTime(f.Scalar(db, "SELECT MIN(STATUS_DT) FROM FO_ROOM_POS")).ToString("yyyy-MM-dd"));
            }
        }

        [Fact]
        public void Cancellation_CancelsAndReleasesTheRoom()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewBookingDb(ep.Url);
                DateTime arrival = DateTime.Now.Date.AddDays(5);
                var inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("Commit", "BK4001", arrival, 2, ("BK4001-1", "DLX-OTA", 2))), inter.crData);
                // The booking carries a deposit, refunded on the cancel.
                f.Exec(db, "UPDATE YYINTM0105 SET ADV_AMT_IND = 1");
                // The deposit is set after the commit, so only the cancel sees it.
                f.Exec(db, "UPDATE FO_RESERVE SET DEPOSIT_AMT = 500");
                // The refund serial for type 'R' (prefix RF, counters 10 and 20) that the refund
                // row is numbered from.
                f.Exec(db, "INSERT INTO FO_MISC_SNO (COMPANY_ID, MISC_TY_ID, PRF, SNO, DISP_SNO) VALUES ('H1', 'R', 'RF', 10, 20)");
                inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("Cancel", "BK4001", arrival, 2, ("BK4001-1", "DLX-OTA", 2))), inter.crData);
                // The refund equals the 500 deposit.
                Assert.Equal(500m, Convert.ToDecimal(f.Scalar(db, "SELECT AMT FROM FO_MISC_TRN WHERE MISC_TY_ID = 'R'")));
                // Its date is compared with today's UTC date.
                Assert.Equal(DateTime.UtcNow.Date, Convert.ToDateTime(f.Scalar(db, "SELECT TRN_DT FROM FO_MISC_TRN WHERE MISC_TY_ID = 'R'")).Date);

                var doc = new XmlDocument();
                doc.LoadXml(inter.crData);
                Assert.Equal("OTA_CancelRS", doc.DocumentElement.Name);
                Assert.Equal("Cancelled", doc.DocumentElement.GetAttribute("Status"));
                // 9 is the status these tests read as cancelled.
                Assert.Equal(9, Convert.ToInt32(f.Scalar(db, "SELECT RESERVE_STATUS FROM FO_RESERVE WHERE O_NM = 'BK4001'")));
                // Every room position of the booking is removed.
                Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM FO_ROOM_POS")));

                // A second cancellation is refused with the error reply.
                inter = Inter(db);
                // The repeated cancel returns false, and its reply names the reason.
                Assert.False(inter.crProcessBooking(Message("Cancel", "BK4001", arrival, 2, ("BK4001-1", "DLX-OTA", 2))));
                Assert.Contains("Reservation Already Cancelled", inter.crData);
            }
        }

        [Fact]
        public void UnknownRoomHotelOrUnreadableMessage_GivesTheErrorReply()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewBookingDb(ep.Url);
                DateTime arrival = DateTime.Now.Date.AddDays(5);
                var inter = Inter(db);
                // SUITE-OTA has no YYINTM0107 mapping.
                Assert.False(inter.crProcessBooking(Message("Commit", "BK5001", arrival, 1, ("BK5001-1", "SUITE-OTA", 2))));
                Assert.Equal("OTA_HotelResNotifRS", Root(inter.crData));
                Assert.Contains("Room type / Rate type is invalid", inter.crData);

                inter = Inter(db);
                // The hotel code is changed after Inter set it, and no channel rows exist for
                // NOHOTEL.
                inter.crHotelCode = "NOHOTEL";
                Assert.False(inter.crProcessBooking(Message("Commit", "BK5002", arrival, 1, ("BK5002-1", "DLX-OTA", 2))));
                Assert.Equal("OTA_HotelResNotifRS", Root(inter.crData));
                Assert.Contains("<Errors>", inter.crData);

                // A message the code cannot read (a guest count that is no number) gives the error reply too.
                inter = Inter(db);
                // The only GuestCount, Count="2", becomes non-numeric.
                Assert.False(inter.crProcessBooking(Message("Commit", "BK5003", arrival, 1, ("BK5003-1", "DLX-OTA", 2)).Replace("Count=\"2\"", "Count=\"two\"")));
                Assert.Equal("OTA_HotelResNotifRS", Root(inter.crData));
                Assert.Contains("<Errors>", inter.crData);

                // A message without its Package element is refused, and so is one whose second room has none;
                // the next booking still goes through.
                string package = "<Package PackageCode=\"BAR-OTA\" PackageName=\"Best available\"/>";
                inter = Inter(db);
                // Replace removes every Package element; a one-room message has only one.
                Assert.False(inter.crProcessBooking(Message("Commit", "BK5004", arrival, 1, ("BK5004-1", "DLX-OTA", 2)).Replace(package, "")));
                Assert.Contains("Element Missing - Package", inter.crData);
                string twoRooms = Message("Commit", "BK5005", arrival, 1, ("BK5005-1", "DLX-OTA", 2), ("BK5005-2", "DLX-OTA", 1));
                inter = Inter(db);
                // LastIndexOf removes only the second stay's Package; the first stay keeps its
                // own.
                Assert.False(inter.crProcessBooking(twoRooms.Remove(twoRooms.LastIndexOf(package), package.Length)));
                Assert.Contains("Element Missing - Package", inter.crData);
                inter = Inter(db);
                // The refusals do not block the importer: BK5006 still saves, and the row read
                // from FO_RESERVE is expected to be BK5006's.
                Assert.True(inter.crProcessBooking(Message("Commit", "BK5006", arrival, 1, ("BK5006-1", "DLX-OTA", 2))), inter.crData);
                Assert.Equal("BK5006", Convert.ToString(f.Scalar(db, "SELECT O_NM FROM FO_RESERVE")).Trim());
            }
        }

        [Fact]
        public void LineByLineModification_CancelsOneRoomAndKeepsTheOther()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewBookingDb(ep.Url);
                // V1_IND = 1 is set before the first booking; the per-line statuses below are what
                // this test checks under that setting.
                f.Exec(db, "UPDATE YYINTM0105 SET V1_IND = 1");
                DateTime arrival = DateTime.Now.Date.AddDays(5);
                var inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("Commit", "BK6001", arrival, 2, ("BK6001-1", "DLX-OTA", 2), ("BK6001-2", "DLX-OTA", 1))), inter.crData);
                inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("Modify", "BK6001", arrival, 2, ("BK6001-1|Modify", "DLX-OTA", 2), ("BK6001-2|Cancel", "DLX-OTA", 1))), inter.crData);

                // Ordered by O_NM_LINE, so BK6001-1 comes first.
                var lines = f.Query(db, "SELECT O_NM_LINE, RESERVE_STATUS FROM FO_RESERVE WHERE O_NM = 'BK6001' ORDER BY O_NM_LINE").Rows;
                Assert.Equal(2, lines.Count);
                Assert.NotEqual(9, Convert.ToInt32(lines[0]["RESERVE_STATUS"]));
                Assert.Equal(9, Convert.ToInt32(lines[1]["RESERVE_STATUS"]));
                // Only the kept line's room is still held.
                Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT SUM(ROOMS) FROM FO_ROOM_POS WHERE IN_OUT_IND = 'I'")));

                // The kept line carries a deposit: cancelling it saves one refund, dated today.
                f.Exec(db, "UPDATE YYINTM0105 SET ADV_AMT_IND = 1");
                // Only line BK6001-1 carries the deposit.
                f.Exec(db, "UPDATE FO_RESERVE SET DEPOSIT_AMT = 500 WHERE O_NM_LINE = 'BK6001-1'");
                f.Exec(db, "INSERT INTO FO_MISC_SNO (COMPANY_ID, MISC_TY_ID, PRF, SNO, DISP_SNO) VALUES ('H1', 'R', 'RF', 10, 20)");
                inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("Modify", "BK6001", arrival, 2, ("BK6001-1|Cancel", "DLX-OTA", 2))), inter.crData);
                Assert.Equal(9, Convert.ToInt32(f.Scalar(db, "SELECT RESERVE_STATUS FROM FO_RESERVE WHERE O_NM_LINE = 'BK6001-1'")));
                var refund = f.Query(db, "SELECT AMT, TRN_DT FROM FO_MISC_TRN WHERE MISC_TY_ID = 'R'").Rows;
                Assert.Equal(1, refund.Count);
                Assert.Equal(500m, Convert.ToDecimal(refund[0]["AMT"]));
                Assert.Equal(DateTime.UtcNow.Date, Convert.ToDateTime(refund[0]["TRN_DT"]).Date);
            }
        }

        [Fact]
        public void NewBooking_FetchesAndStoresTheVirtualCard()
        {
            // The card service and the name translation of stubs/ChannelManager: the booking's card is queued there.
            using (var cm = new ChannelManagerStandIn())
            using (var ep = new HttpEndpoint(Success))
            {
                Directory.CreateDirectory(Path.Combine(cm.Data, "queue", "STHCC", "STH01"));
                File.WriteAllText(Path.Combine(cm.Data, "queue", "STHCC", "STH01", "BK7001.json"), "{\"data\":\"4111111111111111\",\"expiry_date\":\"12/29\",\"card_holder_name\":\"ANIL RAO\",\"cvv\":\"123\"}");
                // TranslateUrl is static, so it is saved and restored in the finally below to keep
                // other tests on their own value.
                string translateUrl = ClsInterSTH.TranslateUrl;
                ClsInterSTH.TranslateUrl = cm.Url + "translate_a/single";
                string db = NewBookingDb(ep.Url);
                f.Exec(db, "UPDATE YYINTM0101 SET VCC_APPL_IND = 1");
                // S4_ID K1 is the first argument given to Decrypt below to read the stored card
                // number back.
                f.Exec(db, "UPDATE MST_COMPANY SET S4_ID = 'K1'");
                f.Exec(db, "UPDATE FO_TRN_TYPE SET TRN_SNO = 500 WHERE TRN_TY_ID = 'R'"); // reservation numbers apart from the booking's R_NO
                f.Exec(db, "INSERT INTO INTERFACE_SETTINGS (COMPANY_ID, INT_TYPE, CALL_URL, TKN, U_DT) VALUES ('H1', 'STHCC', '" + cm.Url + "STHCC', 'SUPPLIER1', '" + DateTime.UtcNow.AddDays(-1).ToString("MM/dd/yyyy HH:mm:ss") + "')");
                var inter = Inter(db);
                // Only the profile's surname, the one right before Telephone, is replaced; the
                // room stay's Customer keeps its own name. The finally restores TranslateUrl even
                // if the booking throws.
                try
                {
                    // The booker's surname is Arabic.
                    Assert.True(inter.crProcessBooking(Message("Commit", "BK7001", DateTime.Now.Date.AddDays(5), 1, ("BK7001-1", "DLX-OTA", 2))
                        .Replace("<Surname>Rao</Surname></PersonName><Telephone", "<Surname>\u0645\u0646\u0635\u0648\u0631</Surname></PersonName><Telephone")), inter.crData);
                }
                finally { ClsInterSTH.TranslateUrl = translateUrl; }

                var r = f.Query(db, "SELECT RESERVE_NO, R_NO, GUEST_ID FROM FO_RESERVE").Rows[0];
                Assert.Equal("mnswr", Convert.ToString(f.Scalar(db, "SELECT P1_NM FROM FO_GUEST WHERE GUEST_ID = '" + r["GUEST_ID"].ToString().Trim() + "'")).Trim());
                var card = f.Query(db, "SELECT C_ID, C_EX, C_AT_A, RS_NO, DISP_RS_NO FROM AAFO0M0919").Rows;
                Assert.Equal(1, card.Count);
                // RS_NO holds RESERVE_NO and DISP_RS_NO holds R_NO; the raised R serial makes the
                // two differ, so a swap would show.
                Assert.Equal(new[] { r["RESERVE_NO"].ToString(), r["R_NO"].ToString() }, new[] { card[0]["RS_NO"].ToString(), card[0]["DISP_RS_NO"].ToString() });
                Assert.Equal("12/29", card[0]["C_EX"].ToString().Trim());
                Assert.Equal("ANIL RAO", card[0]["C_AT_A"].ToString().Trim());
                // Decrypting C_ID with K1 gives back the queued number.
                Assert.Equal("4111111111111111", new CommonFunction.Encrypt_Decrypt().Decrypt("K1", card[0]["C_ID"].ToString().Trim()));
                // The new token is kept apart from the supplier key it was asked for with.
                Assert.Equal("SUPPLIER1", Convert.ToString(f.Scalar(db, "SELECT TKN FROM INTERFACE_SETTINGS")).Trim());
                // REFRESH_TKN is filled by the first booking's token request.
                Assert.NotEqual("", Convert.ToString(f.Scalar(db, "SELECT REFRESH_TKN FROM INTERFACE_SETTINGS")).Trim());

                // A second booking within the token's 30 minutes fetches its card with the kept token.
                File.WriteAllText(Path.Combine(cm.Data, "queue", "STHCC", "STH01", "BK7002.json"), "{\"data\":\"5500000000000004\",\"expiry_date\":\"11/28\",\"card_holder_name\":\"RAVI RAO\",\"cvv\":\"456\"}");
                // The second booking's card file is queued before a new importer is built.
                inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("Commit", "BK7002", DateTime.Now.Date.AddDays(5), 1, ("BK7002-1", "DLX-OTA", 2))), inter.crData);
                // The card row with expiry 11/28 carries the second file's holder name.
                Assert.Equal("RAVI RAO", Convert.ToString(f.Scalar(db, "SELECT C_AT_A FROM AAFO0M0919 WHERE C_EX = '11/28'")).Trim());
            }
        }

        [Fact]
        public void NewBooking_TakesTheTariffPackageLines()
        {
            using (var ep = new HttpEndpoint(Success))
            {
                // Packages apply; the DLX/BAR tariff carries package PK1, whose item name has an apostrophe.
                string db = NewBookingDb(ep.Url);
                // M10_IND = 1 on FO_CONT.
                f.Exec(db, "UPDATE FO_CONT SET M10_IND = 1");
                // The tariff of PK1 runs from 10 days back to 60 days ahead, which covers the
                // arrival 5 days out.
                f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, TAR_DOUBLE, PK_ID) VALUES ('H1', 'DLX', 'BAR', 'INR', '"
                    + DateTime.Now.AddDays(-10).ToString("yyMMdd") + "', '" + DateTime.Now.AddDays(60).ToString("yyMMdd") + "', 1500, 1500, 'PK1')");
                // The doubled apostrophe in the SQL literal stores a single one.
                f.Exec(db, "INSERT INTO AAFO0M0120 (COMPANY_ID, P_ID, SR_NO, C_UR, IT_NM, RT_A, RT_RM, CH_TY, CH_D, C_BY, U_BY) VALUES ('H1', 'PK1', 1, 'INR', 'Chef''s dinner', 500, 500, '1', 1, 'U1', 'U1')");
                var inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("Commit", "BK9001", DateTime.Now.Date.AddDays(5), 1, ("BK9001-1", "DLX-OTA", 2))), inter.crData);

                string rno = f.Scalar(db, "SELECT RESERVE_NO FROM FO_RESERVE WHERE O_NM = 'BK9001'").ToString();
                // The name is copied with its apostrophe intact.
                Assert.Equal("Chef's dinner", Convert.ToString(f.Scalar(db, "SELECT IT_NM FROM AAFO0M0121 WHERE P_ID = 'PK1' AND R_NO = " + rno)).Trim());
            }
        }

        [Fact]
        public void NewBooking_SendsTheConfirmationMail()
        {
            using (var smtp = new Tests.Support.SmtpServer())
            using (var ep = new HttpEndpoint(Success))
            {
                string db = NewBookingDb(ep.Url);
                f.Exec(db, "UPDATE YYINTM0105 SET NET_TAR_COMP_IND = 1");
                f.Exec(db, "UPDATE YYINTM0101 SET WINCLOUD_EMAIL_APPL = 1");
                f.Exec(db, "UPDATE FO_CONTROL SET Z27_IND = 0, SM_ID = '127.0.0.1', SM_PR = '" + smtp.Port + "', DF_FR = 'pms@hotel.test'");
                // A DLX/BAR tariff covering the arrival, at 1500 for single and double.
                f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, TAR_DOUBLE) VALUES ('H1', 'DLX', 'BAR', 'INR', '"
                    + DateTime.Now.AddDays(-10).ToString("yyMMdd") + "', '" + DateTime.Now.AddDays(60).ToString("yyMMdd") + "', 1500, 1500)");
                // Letter type R2 with the confirmation text, dated today.
                f.Exec(db, "INSERT INTO FC_LT_TRN (COMPANY_ID, T_TY, FROM_NM, L1_NAR, U_DT) VALUES ('H1', 'R2', 'pms@hotel.test', 'Dear guest, your booking is confirmed.', '" + DateTime.Now.ToString("MM/dd/yyyy") + "')");
                var inter = Inter(db);
                Assert.True(inter.crProcessBooking(Message("Commit", "BK8001", DateTime.Now.Date.AddDays(5), 1, ("BK8001-1", "DLX-OTA", 2))), inter.crData);

                // WaitFor returns the received mail that contains the phrase.
                string mail = smtp.WaitFor("your booking is confirmed");
                // The mail goes to the e-mail address in the message's guest profile.
                Assert.Contains("anil@example.com", mail);
                Assert.Contains("your booking is confirmed", mail);
            }
        }

        /// <summary>
        /// Returns the root element's name; a reply that is not XML makes LoadXml throw.
        /// </summary>
        private static string Root(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement.Name;
        }
    }
}
