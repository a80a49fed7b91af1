using System.Data;
using System.Linq;
using Tests.Support;
using WinINT100;
using Xunit;

namespace Tests
{
    /// <summary>The telephone exchange (PBX): exchange commands queued in TL_TEMP_DATA and the room-occupancy table AAFC0M0041 (WinINT100).</summary>
    [Collection("sql")]
    public class WinINT100Tests
    {
        readonly SqlServerFixture f;
        public WinINT100Tests(SqlServerFixture f) { this.f = f; }

        // A hotel C1: room 101 (extension 2101) occupied by registration 5001, room 102 vacant, HALL not a room.
        string Hotel(string model)
        {
            string db = f.NewDatabase("pbx");
            // A null model leaves TL_CONTROL empty. A model is pasted into the SQL text as given.
            if (model != null)
                f.Exec(db, "INSERT INTO TL_CONTROL (COMPANY_ID, EPABX_MODEL, DEF_DIAL_SETGS, C_IND, IP_ADDRESS, SOCKET_NO) VALUES ('C1', '" + model + "', '1', 0, '127.0.0.1', '5000')");
            f.Exec(db, "INSERT INTO TL_EXTN (COMPANY_ID, EXTN_ID, EXTN_NO, RATE_TY_ID) VALUES ('C1', '2101', '101', 'R')");
            f.Exec(db, "INSERT INTO FO_ROOM (COMPANY_ID, ROOM_NO, ROOM_CAT_ID, REG_NO, ROOM_STATUS_IND) VALUES ('C1', '101', 'R', 5001, 'O')");
            f.Exec(db, "INSERT INTO FO_ROOM (COMPANY_ID, ROOM_NO, ROOM_CAT_ID, REG_NO, ROOM_STATUS_IND) VALUES ('C1', '102', 'R', NULL, 'V')");
            f.Exec(db, "INSERT INTO FO_ROOM (COMPANY_ID, ROOM_NO, ROOM_CAT_ID, REG_NO, ROOM_STATUS_IND) VALUES ('C1', 'HALL', 'B', NULL, 'V')");
            f.Exec(db, "INSERT INTO FO_CHECKIN (COMPANY_ID, REG_NO, STATUS_IND, C2_N1, C2_N2, GUEST1_TITLE_ID, GUEST1_NM, PAX, PLAN_ID, ARRIVAL_DT, DEPARTURE_DT, ARRIVAL_TM, DEPARTURE_TM, GUEST_ID, GUEST_STATUS_ID, PARTY_NM, COUNTRY_ID, MOBILE, EMAIL, L_IND, LANG_ID, GUEST_TY_ID, UPDATE_BY, C3_ID) " +
                "VALUES ('C1', 5001, 1, 'John', 'Smith', 'T1', 'John Smith', 2, 'CPLAN', '2024-03-15', '2024-03-17', '12:00', '11:00', '77', 'GS', 'ACME', 'IN', '9876', 'j@x.com', 1, 'ENG', 'GT', 'FD1', 'C3')");
            f.Exec(db, "INSERT INTO FO_GUEST_INFORM (COMPANY_ID, GUEST_INFORM_ID, GUEST_INFORM_NM, GUEST_INFORM_TY_ID) VALUES ('C1', 'T1', 'MR', 'T')");
            // Both rooms start with S_T 2; the occupancy tests show how S_T changes from there.
            f.Exec(db, "INSERT INTO AAFC0M0041 (COMPANY_ID, R_N, S_T) VALUES ('C1', '101', 2)");
            f.Exec(db, "INSERT INTO AAFC0M0041 (COMPANY_ID, R_N, S_T) VALUES ('C1', '102', 2)");
            return db;
        }

        clsWinINT Pbx(string db) => new clsWinINT { COMPANY_ID = "C1", CONSTR = f.ConnectionString(db) };

        // The exchange event path: oth1 empty.
        void Event(string db, long reg, string room, string name, string type, string dial = "", string wake = "") =>
            new clsWinINT().Settings("C1", f.ConnectionString(db), 1, "FD1", reg, room, name, type, dial, wake, "", "", "", "", "");

        // The occupancy path: oth1 = status, oth2 = room, Oth3 = registration, Oth4 = to-room or user, Oth5 = departure.
        void Occupancy(string db, string status, string room, string reg, string oth4 = "", string oth5 = "") =>
            new clsWinINT().Settings("C1", f.ConnectionString(db), 1, "FD1", 0, "", "", "", "", "", status, room, reg, oth4, oth5);

        /// <summary>
        /// ABS keeps negative wake-up numbers in sequence with the rest, e.g. 1 then -2.
        /// </summary>
        string[] Queue(string db) => f.Query(db, "SELECT C_SNO, EPABX_DATA FROM TL_TEMP_DATA ORDER BY ABS(C_SNO)").Rows
            .Cast<DataRow>().Select(r => r["C_SNO"] + "|" + r["EPABX_DATA"]).ToArray();

        // The room's AAFC0M0041 row, the columns named as text (NULL as "").
        string[] Room(string db, string room, params string[] cols)
        {
            // Single fails the test unless exactly one row exists for the room.
            DataRow r = f.Query(db, "SELECT * FROM AAFC0M0041 WHERE R_N = '" + room + "'").Rows.Cast<DataRow>().Single();
            return cols.Select(c => System.Convert.ToString(r[c])).ToArray();
        }

        [Fact]
        public void CheckInQueuesTheAlcatelCommandsForTheRoomsExtension()
        {
            string db = Hotel("ALCATELOHLV");
            Event(db, 5001, "101", "John Smith", "C");
            // An Alcatel check-in gives three commands for extension 2101: A with the upper-cased
            // name padded to 20, then H, then F.
            Assert.Equal(new[] {
                "1|A 2101 " + "JOHN SMITH".PadRight(20) + "1        1 " + new string(' ', 15) + "0",
                "2|H 2101 2101",
                "3|F 2101P1     " }, Queue(db));
            // Each queued row carries the registration number.
            Assert.Equal(5001L, System.Convert.ToInt64(f.Scalar(db, "SELECT MAX(REG_NO) FROM TL_TEMP_DATA")));
        }

        [Fact]
        public void FcsCheckInAndWakeUpShareOneSequenceWithWakeUpsNegative()
        {
            string db = Hotel("FCS");
            Event(db, 5001, "101", "John Smith", "C");
            Event(db, 5001, "101", "John Smith", "W", wake: "0630");
            // FCS check-in and wake-up draw from one counter; the wake-up row gets the negated
            // number, -2.
            Assert.Equal(new[] {
                "1|37 2101   1 0 " + "JOHN SMITH".PadRight(30) + " E 00 00 5001    " + new string(' ', 30),
                "-2|43 101    0630 0" }, Queue(db));
        }

        [Fact]
        public void BplSigmaTakesTheNameFromTheCheckInAndReturnsOne()
        {
            string db = Hotel("BPLSIGMA");
            // Room 101 has a second extension, 2102.
            f.Exec(db, "INSERT INTO TL_EXTN (COMPANY_ID, EXTN_ID, EXTN_NO, RATE_TY_ID) VALUES ('C1', '2102', '101', 'R')");
            Assert.Equal(1, Pbx(db).fnUpdateEPABXGuestInfo(5001, "101", "ignored", "C", "", "", ""));
            // The name comes from FO_CHECKIN: title MR from FO_GUEST_INFORM followed by GUEST1_NM,
            // not the "ignored" argument. One A row is queued per extension of room 101.
            Assert.Equal(new[] { "1|A 2101 " + "MRJOHN SMITH".PadRight(20) + "         03                ",
                "2|A 2102 " + "MRJOHN SMITH".PadRight(20) + "         03                " }, Queue(db));
        }

        [Fact]
        public void NothingIsQueuedWithoutAnExchangeModelOrForANonRoom()
        {
            string db = Hotel(null);
            var pbx = Pbx(db);
            // With no TL_CONTROL row nothing is queued, and ERRMSG says why.
            Assert.Equal(0, pbx.fnUpdateEPABXGuestInfo(5001, "101", "John Smith", "C", "", "", ""));
            Assert.Equal("EPABX Model Is Not Defined in Telephone Module", pbx.ERRMSG);
            f.Exec(db, "INSERT INTO TL_CONTROL (COMPANY_ID, EPABX_MODEL, DEF_DIAL_SETGS, C_IND) VALUES ('C1', 'FCS', '1', 0)");
            // HALL has category 'B' and no extension, so a model alone still queues nothing.
            Assert.Equal(0, pbx.fnUpdateEPABXGuestInfo(0, "HALL", "Meeting", "C", "", "", ""));
            Assert.Empty(Queue(db));
        }

        [Fact]
        public void CheckInFillsTheRoomsOccupancyRow()
        {
            string db = Hotel("FCS");
            Occupancy(db, "1", "101", "5001");
            // Judging by the data, AA_ID "CPL" and L_I "EN" are PLAN_ID and LANG_ID cut to three
            // and two characters, and D_T is DEPARTURE_TM.
            Assert.Equal(new[] { "5001", "John", "Smith", "John Smith", "MR", "1", "1", "2", "FD1", "CPL", "EN", "11:00" },
                Room(db, "101", "R_1", "G_1", "G_2", "G_N", "G_T", "S_T", "A_IND", "P_X", "G_I", "AA_ID", "L_I", "D_T"));
        }

        [Fact]
        public void RoomChangeMovesTheGuestAndClearsTheOldRoom()
        {
            string db = Hotel("FCS");
            // Status 3 moves registration 5001 from room 101 to the to-room in Oth4.
            Occupancy(db, "3", "101", "5001", "102");
            Assert.Equal(new[] { "5001", "John Smith", "1" }, Room(db, "102", "R_1", "G_N", "S_T"));
            // The old room is cleared; A_IND -3 tells that the guest moved into a category 'R' room.
            Assert.Equal(new[] { "", "", "2", "-3" }, Room(db, "101", "R_1", "G_N", "S_T", "A_IND"));
        }

        [Fact]
        public void StatusFourFillsTheRoomAndTheToRoomFromTheirCheckIns()
        {
            string db = Hotel("FCS");
            Occupancy(db, "4", "101", "5001", "102");
            Assert.Equal(new[] { "5001", "John Smith", "1", "4" }, Room(db, "101", "R_1", "G_N", "S_T", "A_IND"));
            Assert.Equal(new[] { "5001", "John Smith", "1", "4" }, Room(db, "102", "R_1", "G_N", "S_T", "A_IND"));
        }

        [Fact]
        public void VacateAndDepartureUpdateTheRoomRowWithTheUser()
        {
            string db = Hotel("FCS");
            // Oth5 "03/18/2024 10:30" splits into the date D_D and the time D_T. The user in Oth4
            // lands in G_T.
            Occupancy(db, "5", "101", "", "NIGHT1", "03/18/2024 10:30");
            Assert.Equal(new[] { "10:30", "NIGHT1", "5" }, Room(db, "101", "D_T", "G_T", "A_IND"));
            Assert.Equal(new System.DateTime(2024, 3, 18), System.Convert.ToDateTime(f.Scalar(db, "SELECT D_D FROM AAFC0M0041 WHERE R_N = '101'")));

            // Status 2 clears the guest and registration and puts the user in G_I.
            Occupancy(db, "2", "101", "", "HK1");
            Assert.Equal(new[] { "", "", "HK1", "2", "2" }, Room(db, "101", "G_N", "R_1", "G_I", "S_T", "A_IND"));
        }

        [Fact]
        public void RebuildKeepsOneRowPerOccupiedRoom()
        {
            string db = Hotel("FCS");
            // Status 9 rebuilds the table. The vacant room 102 loses its row and HALL gets none.
            Occupancy(db, "9", "", "");
            Assert.Equal("101", f.Scalar(db, "SELECT R_N FROM AAFC0M0041"));
            Assert.Equal(1, System.Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM AAFC0M0041")));
            Assert.Equal(new[] { "John Smith", "1", "9" }, Room(db, "101", "G_N", "S_T", "A_IND"));
        }
    }
}
