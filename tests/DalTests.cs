/*
 * Exercises DBCon and DBConTrn against a fresh SQL Server database per test, each one built by
 * RoomDb with a single DAL_ROOM table. The DBCon test writes, reads, updates and deletes through
 * plain SQL strings and checks the row counts and typed values that come back. The DBConTrn test
 * adds parameters to the transaction's cmd and runs commands through it. It then checks that
 * CloseConnection(false) leaves no rows and that CloseConnection(true) makes them visible to a new
 * connection.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using WinINT100;
using Xunit;

namespace Tests
{
    // The SqlClient paths the project's data-access classes (DBCon, DBConTrn, Util) take, against SQL Server.
    [Collection("sql")]
    public class DalTests
    {
        private readonly SqlServerFixture f;
        public DalTests(SqlServerFixture f) { this.f = f; }

        private string RoomDb()
        {
            string db = f.NewDatabase("dal");
            // RATE is NUMERIC(18,2), so its values come back as decimals with two places. PHOTO is
            // IMAGE so it can hold the byte array written through a SqlDbType.Image parameter.
            f.Exec(db, "CREATE TABLE DAL_ROOM (R_NO INT, NM VARCHAR(30), RATE NUMERIC(18,2), ARR_DT DATETIME, PHOTO IMAGE)");
            return db;
        }

        [Fact]
        public void DBCon_reads_tables_and_values_and_returns_row_counts()
        {
            var con = new DBCon(f.ConnectionString(RoomDb()));
            // The date literal is read month first, as the ARR_DT assertion expects; each insert
            // returns its row count as the string "1".
            Assert.Equal("1", con.InsertValue("INSERT INTO DAL_ROOM (R_NO, NM, RATE, ARR_DT) VALUES (101, 'Sea', 2500.5, '01/05/2024')"));
            Assert.Equal("1", con.InsertValue("INSERT INTO DAL_ROOM (R_NO, NM, RATE, ARR_DT) VALUES (102, 'Hill', 1800, '01/06/2024')"));

            DataTable t = con.GetDatatable("SELECT R_NO, NM, RATE, ARR_DT FROM DAL_ROOM ORDER BY R_NO");
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal(101, t.Rows[0]["R_NO"]);
            Assert.Equal(2500.50m, t.Rows[0]["RATE"]);
            Assert.Equal(new DateTime(2024, 1, 5), t.Rows[0]["ARR_DT"]);
            Assert.Equal("Hill", con.Getstringvalue("SELECT NM FROM DAL_ROOM WHERE R_NO = 102"));

            // Both rows match R_NO > 100, hence "2"; the "#RATE" key is expected to set RATE,
            // which reads back as 990.00.
            Assert.Equal("2", con.UpdateValue("DAL_ROOM", new Hashtable { { "NM", "Garden" }, { "#RATE", "990" } }, "R_NO > 100"));
            Assert.Equal("1", con.DeleteValue("DELETE FROM DAL_ROOM WHERE R_NO = 102"));
            // After the delete only row 101 is left, so the concatenation yields one value:
            // "Garden" plus RATE converted with its two decimals.
            Assert.Equal("Garden 990.00", con.Getstringvalue("SELECT NM + ' ' + CONVERT(VARCHAR, RATE) FROM DAL_ROOM"));

            // An expression without alias has no name, as from SQL Server: DataTable calls it Column1, and a long
            // one ("SELECT " + GMT expression) still reads. A column in brackets keeps its name.
            string longExpr = "NM" + string.Concat(Enumerable.Repeat(" + ''", 60));
            t = con.GetDatatable("SELECT DISTINCT(NM), " + longExpr + " FROM DAL_ROOM");
            Assert.Equal(new[] { "NM", "Column1" }, t.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("Garden", con.Getstringvalue("SELECT " + longExpr + " FROM DAL_ROOM"));
        }

        [Fact]
        public void DBConTrn_runs_parameterised_commands_and_commits_or_rolls_back()
        {
            string db = RoomDb();
            string cs = f.ConnectionString(db);

            var trn = new DBConTrn(cs);
            trn.OpenConnection();
            trn.cmd.Parameters.AddWithValue("@no", 201);
            trn.cmd.Parameters.AddWithValue("@nm", "Deluxe");
            trn.cmd.Parameters.AddWithValue("@dt", new DateTime(2024, 3, 1, 14, 30, 0));
            trn.cmd.Parameters.Add("@photo", SqlDbType.Image).Value = new byte[] { 1, 2, 3 };
            Assert.Equal("1", trn.ExecuteQry("INSERT INTO DAL_ROOM (R_NO, NM, ARR_DT, PHOTO) VALUES (@no, @nm, @dt, @photo)"));
            // No parameter is added here: @no resolves because the parameters added before the
            // insert are still on trn.cmd.
            DataRow row = trn.GetDataRow("SELECT NM, ARR_DT, PHOTO FROM DAL_ROOM WHERE R_NO = @no");
            Assert.Equal("Deluxe", row["NM"]);
            Assert.Equal(new DateTime(2024, 3, 1, 14, 30, 0), row["ARR_DT"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])row["PHOTO"]);
            trn.CloseConnection(false);
            // This read runs on a separate connection: the rollback left the table empty.
            Assert.Equal(0, Convert.ToInt32(f.Scalar(db, "SELECT COUNT(*) FROM DAL_ROOM")));

            trn = new DBConTrn(cs);
            trn.OpenConnection();
            trn.ExecuteQry("INSERT INTO DAL_ROOM (R_NO, NM) VALUES (202, 'Suite')");
            // A read on another connection goes on while the transaction holds its writes.
            Assert.Equal("1", new DBCon(cs).Getstringvalue("SELECT COUNT(*) FROM SYS.OBJECTS WHERE NAME = 'DAL_ROOM'"));
            // The transaction sees its own uncommitted insert, so the maximum is 202.
            Assert.Equal(202, trn.GetIntVal("SELECT MAX(R_NO) FROM DAL_ROOM"));
            trn.CloseConnection(true);
            Assert.Equal("Suite", new DBCon(cs).Getstringvalue("SELECT NM FROM DAL_ROOM WHERE R_NO = 202"));
        }
    }
}
