/*
 * Each run seeds a new database with the front-office rows, the channel mappings and the SPA rows
 * a booking needs. It then feeds ClsInterSTH.crProcessBooking a one-room, one-night OTA
 * notification and reads the written rows back through fixture queries. Four bookings run in order
 * against the same database, so later checks depend on earlier ones. The outlet's reservation
 * counter climbs from 40 to 41 and then to 44, and the day-rate total counts only the two bookings
 * made after PL1 is switched. The bookings differ only in the channel id substituted into one
 * message.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ChannelManagerLib;
using Xunit;

namespace Tests
{
    // The STH import's SPA step: a booking of a hotel that makes SPA bookings (YYINTM0101.SPA_BK_IND) whose tariff carries
    // a package mapped to a SPA outlet becomes a SPA reservation too (clsResBookingSPA.fnSPA_ResCreation).
    [Collection("sql")]
    public class ChannelSTHSpaTests
    {
        private readonly SqlServerFixture f;
        public ChannelSTHSpaTests(SqlServerFixture f)
        {
            this.f = f;
            // The settings file is written only when none exists in the base directory, so a file
            // already left there is kept unchanged. A file written here points at the fixture's
            // server and its master database.
            string wins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wins.xml");
            if (!File.Exists(wins))
                File.WriteAllText(wins, "<wins><conn><SNM>" + f.Server + "</SNM><DNM>master</DNM><USR>sa</USR><PWD>sa</PWD><POSTURL></POSTURL>" +
                    "<PARTIAL_INV_INTERVAL>5</PARTIAL_INV_INTERVAL><STOP_INVENTORY>0</STOP_INVENTORY></conn></wins>");
        }

        [Fact]
        public void NewBooking_WithSpaPackage_MakesTheSpaReservation()
        {
            // A fresh database, prefixed "sthspa". All four bookings below share it, so their rows
            // accumulate and the counters carry over from one booking to the next.
            string db = f.NewDatabase("sthspa");
            // Five days ahead keeps the arrival inside the DLX/BAR tariff window (arrival minus 10
            // to plus 30, written as yyMMdd) and inside the PK1 to SPA mapping window (now minus
            // 30 to plus 60).
            DateTime arrival = DateTime.Now.Date.AddDays(5);
            // No HTTP endpoint is started in this test; the address only fills the three
            // YYINTM0102 method rows inserted below.
            string url = "http://127.0.0.1:9/sth/";
            // The STH booking rows of ChannelSTHTests (hotel H1 / STH01, room DLX as "DLX-OTA", rate BAR as "BAR-OTA").
            f.Exec(db, "INSERT INTO MST_COMPANY (COMPANY_ID, LOC_SEQ_NO, BASE_CURRENCY_ID, D_IND) VALUES ('H1', 7, 'INR', 0)");
            f.Exec(db, "INSERT INTO MST_UTC (LOC_SEQ_NO, UTC_TM) VALUES (7, '+00:00')");
            f.Exec(db, "INSERT INTO FO_CONTROL (COMPANY_ID, J_IND, N6_IND, CONNECT_IND, V18_IND, CUR_DT) VALUES ('H1', 0, 0, 0, 0, '" + DateTime.Now.ToString("MM/dd/yyyy") + "')");
            // Unlike the hotel row of ChannelSTHTests, this one sets SPA_BK_IND = 1, and
            // FO_CONTROL above already carries today's CUR_DT.
            f.Exec(db, "INSERT INTO YYINTM0101 (COMPANY_ID, CM_ID, INT_HOTEL_ID, A_IND, L_UID, RES_MAX, C_ID, SPA_BK_IND) VALUES ('H1', 'STH', 'STH01', 1, 'STHUSR', 3, 'INR', 1)");
            f.Exec(db, "INSERT INTO YYINTM0105 (COMPANY_ID, CM_ID, INT_HOTEL_ID, A_ID, G_USR, G_PWD, A_IND, INV_IND, O1_IND) VALUES ('H1', 'STH', 'STH01', 'STH01', 'user1', 'pass1', 1, 1, 0)");
            foreach (string meth in new[] { "RS", "RI", "RT" })
                f.Exec(db, "INSERT INTO YYINTM0102 (COMPANY_ID, CM_ID, INT_HOTEL_ID, I_METH, I_URL, A_IND) VALUES ('H1', 'STH', 'STH01', '" + meth + "', '" + url + "', 1)");
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE (COMPANY_ID, ROOM_TY_ID, TOT_ROOMS) VALUES ('H1', 'DLX', 10)");
            f.Exec(db, "INSERT INTO YYINTM0107 (COMPANY_ID, CM_ID, INT_HOTEL_ID, RM_TY, A_ID, A_IND) VALUES ('H1', 'STH', 'STH01', 'DLX', 'DLX-OTA', 1)");
            f.Exec(db, "INSERT INTO YYINTM0106 (COMPANY_ID, CM_ID, INT_HOTEL_ID, RATE_ID, A_ID, A_IND) VALUES ('H1', 'STH', 'STH01', 'BAR', 'BAR-OTA', 1)");
            f.Exec(db, "INSERT INTO FO_ROOM_RATE_TYPE (COMPANY_ID, RATE_TY_ID) VALUES ('H1', 'BAR')");
            f.Exec(db, "INSERT INTO MST_INST_CONT (C1_IND, J1_IND) VALUES (0, 0)");
            f.Exec(db, "INSERT INTO FO_CONT (COMPANY_ID, W3_IND) VALUES ('H1', 1)");
            f.Exec(db, "INSERT INTO MST_CURRENCY (CURRENCY_ID, ISO_CD3) VALUES ('INR', 'INR')");
            // Each of the transaction types C, F, G and R gets a serial row starting at 100.
            foreach (string ty in new[] { "C", "F", "G", "R" })
                f.Exec(db, "INSERT INTO FO_TRN_TYPE (COMPANY_ID, TRN_TY_ID, TRN_SNO) VALUES ('H1', '" + ty + "', 100)");
            f.Exec(db, "INSERT INTO FO_GUEST_INFORM (COMPANY_ID, GUEST_INFORM_ID, GUEST_INFORM_TY_ID, GUEST_INFORM_NM) VALUES ('H1', 'MR', 'T', 'Mr.')");
            // The DLX/BAR tariff carries package PK1 (a massage, flagged B_IND), which the price level of rate BAR maps to SPA outlet O1
            // of SPA company S1: SPA package SP1 at price list PL1 (2000), treatment T1 of 1 hour 30.
            f.Exec(db, "INSERT INTO FO_ROOM_TYPE_TARIFF (COMPANY_ID, ROOM_TY_ID, RATE_TY_ID, CURRENCY_ID, FROM_DT, TO_DT, TAR_SINGLE, TAR_DOUBLE, PK_ID) VALUES ('H1', 'DLX', 'BAR', 'INR', '"
                + arrival.AddDays(-10).ToString("yyMMdd") + "', '" + arrival.AddDays(30).ToString("yyMMdd") + "', 1500, 1500, 'PK1')");
            f.Exec(db, "INSERT INTO AAFO0M0120 (COMPANY_ID, P_ID, SR_NO, C_UR, IT_NM, RT_A, RT_RM, CH_TY, CH_D, C_BY, U_BY, B_IND) VALUES ('H1', 'PK1', 1, 'INR', 'Massage', 500, 500, '1', 1, 'U1', 'U1', 1)");
            // Maps PK1 under rate BAR to SPA company S1, outlet O1, SPA package SP1 and price list
            // PL1. Its WEF and VALID_UPTO are MM/dd/yyyy dates around now, which cover the
            // arrival.
            f.Exec(db, "INSERT INTO AAFO0M0086 (COMPANY_ID, FO_P_ID, R_TY_ID, CURRENCY_ID, WEF, VALID_UPTO, S_CMP_ID, S_OUT_ID, S_P_ID, S_PR_ID) VALUES ('H1', 'PK1', 'BAR', 'INR', '"
                + DateTime.Now.AddDays(-30).ToString("MM/dd/yyyy") + "', '" + DateTime.Now.AddDays(60).ToString("MM/dd/yyyy") + "', 'S1', 'O1', 'SP1', 'PL1')");
            // SP1's row at outlet O1 carries B_ID REV1; the SPA reservation is expected to hold
            // that value in RV_ID.
            f.Exec(db, "INSERT INTO MMSP0M0106 (COMPANY_ID, O_ID, PK_ID, B_ID) VALUES ('S1', 'O1', 'SP1', 'REV1')");
            f.Exec(db, "INSERT INTO MMSP0M0107 (COMPANY_ID, O_ID, PK_ID, TR_ID) VALUES ('S1', 'O1', 'SP1', 'T1')");
            // Treatment T1, which SP1 lists in the row above, has TR_D '1' and TR_P '00:30'.
            f.Exec(db, "INSERT INTO MMSP0M0104 (COMPANY_ID, O_ID, TR_ID, TR_NM, TR_D, TR_P) VALUES ('S1', 'O1', 'T1', 'Massage', '1', '00:30')");
            // SP1's price on list PL1 is 2000. It is expected as PK_AM of the first SPA
            // reservation, and as the per-booking amount summed once PL1 becomes a day-rate list.
            f.Exec(db, "INSERT INTO MMSP0M0301 (COMPANY_ID, O_ID, PR_LS, TY_ID, TR_ID, PR_AM, CH_TY) VALUES ('S1', 'O1', 'PL1', 'P', 'SP1', 2000, 1)");
            // PL1's header row; the day-rate switch further down is an update of this row.
            f.Exec(db, "INSERT INTO MMSP0M0305 (COMPANY_ID, O_ID, PR_ID, PR_NM) VALUES ('S1', 'O1', 'PL1', 'Rack')");
            // The outlet's SPA reservations are numbered up to 40.
            f.Exec(db, "INSERT INTO MMSP0M0024 (COMPANY_ID, O_ID, R_TY, S_N) VALUES ('S1', 'O1', 'R', 40)");

            // One importer per booking, always with today's crGdsDataDt and crGdsDataSNo 1.
            var inter = new ClsInterSTH { crConString = f.ConnectionString(db), crCompanyID = "H1", strGdsCode = "STH", crHotelCode = "STH01", crGdsDataDt = DateTime.Now.ToString("MM/dd/yyyy"), crGdsDataSNo = 1 };
            // The id SP1001 appears in UniqueID and in roomreservation_id, so replacing it yields
            // a distinct booking; the EchoToken "E-SP1" does not contain it and stays the same.
            string msg = "<OTA_HotelResNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" EchoToken=\"E-SP1\" Version=\"1.0\" ResStatus=\"Commit\">"
                + "<HotelReservations><HotelReservation CreateDateTime=\"" + DateTime.Now.ToString("s") + "\" Source=\"Booking.com\"><UniqueID Type=\"14\" ID=\"SP1001\"/><RoomStays>"
                + "<RoomStay roomreservation_id=\"SP1001-1\" roomstaystatus=\"New\"><RoomTypes><RoomType InvBlockCode=\"DLX-OTA\" NumberOfUnits=\"1\"/></RoomTypes>"
                + "<RoomRates><RoomRate RatePlanCode=\"BAR-OTA\"><Rates><Rate EffectiveDate=\"" + arrival.ToString("yyyy-MM-dd") + "\"><Total AmountBeforeTax=\"1500.00\" AmountAfterTax=\"1500.00\" CurrencyCode=\"INR\"/></Rate></Rates></RoomRate></RoomRates>"
                + "<GuestCounts><GuestCount AgeQualifyingCode=\"10\" Count=\"2\"/></GuestCounts><TimeSpan Start=\"" + arrival.ToString("yyyy-MM-dd") + "\" End=\"" + arrival.AddDays(1).ToString("yyyy-MM-dd") + "\"/>"
                + "<Package PackageCode=\"BAR-OTA\" PackageName=\"Best available\"/><BasicPropertyInfo HotelCode=\"STH01\"/>"
                + "<Customer><PersonName><GivenName>Anil</GivenName><Surname>Rao</Surname></PersonName></Customer></RoomStay></RoomStays>"
                + "<ResGuests><ResGuest><Profiles><ProfileInfo><Profile><Customer><PersonName><GivenName>Anil</GivenName><Surname>Rao</Surname></PersonName>"
                + "<Telephone PhoneTechType=\"1\" PhoneNumber=\"9800000001\"/><Email>anil@example.com</Email></Customer></Profile></ProfileInfo></Profiles></ResGuest></ResGuests>"
                + "<ResGlobalInfo><Total AmountBeforeTax=\"1500\" CurrencyCode=\"INR\"/></ResGlobalInfo></HotelReservation></HotelReservations></OTA_HotelResNotifRQ>";
            // crData is the failure text, so a refused booking shows the importer's reply.
            Assert.True(inter.crProcessBooking(msg), inter.crData);

            // O_NM holds the channel's booking id.
            var res = f.Query(db, "SELECT RESERVE_NO, GUEST_ID, SP_CMP_ID, SP_O_ID, SP_RES_NO FROM FO_RESERVE WHERE O_NM = 'SP1001'").Rows;
            Assert.Equal(1, res.Count);
            // RESERVE_NO is spliced unquoted into the queries below, so it is compared as a
            // number.
            string rno = res[0]["RESERVE_NO"].ToString();
            // The tariff's package line is copied to the reservation, and the reservation points at the SPA booking.
            Assert.Equal("Massage|1", Convert.ToString(f.Scalar(db, "SELECT RTRIM(IT_NM) + '|' + CONVERT(varchar, B_IND) FROM AAFO0M0121 WHERE P_ID = 'PK1' AND R_NO = " + rno)));
            // One AAFO0M0279 row of type 'R' links package PK1 to this reservation.
            Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM AAFO0M0279 WHERE RES_IND = 'R' AND P_ID = 'PK1' AND RESER_NO = " + rno)));
            Assert.Equal("S1/O1", res[0]["SP_CMP_ID"].ToString().Trim() + "/" + res[0]["SP_O_ID"].ToString().Trim());
            // The SPA outlet's day sheet (numbered from its own counter) and SPA reservation 41, of package SP1 for the guest on the arrival day.
            Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM MMSP0M0111 WHERE O_ID = 'O1'")));
            // Its 'D' counter did not exist before, so numbering starts at 1; this matches D_NO 1
            // below.
            Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT S_N FROM MMSP0M0024 WHERE O_ID = 'O1' AND R_TY = 'D'")));
            // Every SPA reservation row of outlet O1. Only this first booking has been made so
            // far, so exactly one is expected.
            var spa = f.Query(db, "SELECT * FROM MMSP0M0001 WHERE COMPANY_ID = 'S1' AND O_ID = 'O1'").Rows;
            Assert.Equal(1, spa.Count);
            // Each column is read with the invariant culture, trimmed and joined with '|'. P_X is
            // 2, the same as the message's GuestCount, and PK_AM 2000.00 is PL1's price for SP1.
            Assert.Equal("SP1|PL1|REV1|2|2000.00", string.Join("|", new[] { "P_ID", "PR_ID", "RV_ID", "P_X", "PK_AM" }.Select(c => Convert.ToString(spa[0][c], CultureInfo.InvariantCulture).Trim())));
            // The SPA reservation is made for the front-office guest the booking created.
            Assert.Equal(res[0]["GUEST_ID"].ToString().Trim(), spa[0]["GS_ID"].ToString());
            Assert.Contains("Rao", spa[0]["GS_NM"].ToString());
            // The 'R' counter was seeded at 40, so this first SPA reservation is 41.
            // FO_RESERVE.SP_RES_NO and MMSP0M0001.R_NO both hold it, D_NO 1 refers to the new day
            // sheet, and T_DT is the arrival day.
            Assert.Equal("41/41/1/" + arrival.ToString("yyyy-MM-dd"), res[0]["SP_RES_NO"] + "/" + spa[0]["R_NO"] + "/" + spa[0]["D_NO"] + "/" + ((DateTime)spa[0]["T_DT"]).ToString("yyyy-MM-dd"));
            // GS_TL holds the title id MR from FO_GUEST_INFORM, not its name "Mr.".
            Assert.Equal("MR", Convert.ToString(f.Scalar(db, "SELECT GS_TL FROM MMSP0M0003 WHERE COMPANY_ID = 'S1' AND O_ID = 'O1'")).Trim());
            Assert.Equal(1, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM MMSP0M0002 WHERE COMPANY_ID = 'S1' AND O_ID = 'O1'")));

            // Once PL1 is a day-rate list, two more bookings of that night share the day's package row, which then counts both.
            f.Exec(db, "UPDATE MMSP0M0305 SET A_8 = 2 WHERE PR_ID = 'PL1'");
            // The same arrival, room and rate under two new channel ids.
            foreach (string id in new[] { "SP1002", "SP1003" })
            {
                inter = new ClsInterSTH { crConString = f.ConnectionString(db), crCompanyID = "H1", strGdsCode = "STH", crHotelCode = "STH01", crGdsDataDt = DateTime.Now.ToString("MM/dd/yyyy"), crGdsDataSNo = 1 };
                Assert.True(inter.crProcessBooking(msg.Replace("SP1001", id)), inter.crData);
            }
            // Only the two bookings after the switch reach the day row: PK_QTY 2, and AMT =
            // NET_AMT = 2 × 2000 = 4000.00. T_DT is matched against the arrival written as a
            // yyyyMMdd literal.
            Assert.Equal("2|4000.00|4000.00", Convert.ToString(f.Scalar(db, "SELECT CONVERT(varchar, PK_QTY) + '|' + CONVERT(varchar, AMT) + '|' + CONVERT(varchar, NET_AMT) FROM MMSP0M0990 WHERE PK_ID = 'SP1' AND T_DT = '" + arrival.ToString("yyyyMMdd") + "'")));
            // A package without price rows still makes its SPA reservation.
            f.Exec(db, "DELETE FROM MMSP0M0301");
            inter = new ClsInterSTH { crConString = f.ConnectionString(db), crCompanyID = "H1", strGdsCode = "STH", crHotelCode = "STH01", crGdsDataDt = DateTime.Now.ToString("MM/dd/yyyy"), crGdsDataSNo = 1 };
            Assert.True(inter.crProcessBooking(msg.Replace("SP1001", "SP1004")), inter.crData);
            // The counter ran 40 → 41 (SP1001), then 42 and 43 (SP1002, SP1003), so 44 shows it
            // still advances for a package with no price row.
            Assert.Equal("44", Convert.ToString(f.Scalar(db, "SELECT SP_RES_NO FROM FO_RESERVE WHERE O_NM = 'SP1004'")));
        }
    }
}
