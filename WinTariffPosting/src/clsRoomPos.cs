/*
 * Writes and removes the per-day rows of FO_ROOM_POS for a reservation, running every statement
 * through a SqlCommand supplied by the caller, so all of them use whatever connection and
 * transaction the caller set on it. CreateRoomPos first clears earlier rows for status A or G and
 * reads the business date from FO_CONTROL. It then inserts one row per day from the effective
 * start through departure, stamping each with a creation time that may be shifted to the company's
 * UTC offset. fnGetOffSetSetting resolves that offset, and fnGetTime uses it to give a time of
 * day. Every query clears and refills the shared command's parameters, and failures are appended
 * to a text log under the application base directory.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlClient;
using wsInit;

namespace WinTariffPosting
{
    public class clsRoomPos
    {
        /// <summary>
        /// Static, so one lock is shared by all instances and serializes writes to the log file
        /// within this process.
        /// </summary>
        private static readonly object logFileLock = new object();
        #region Log FIle
        /// <summary>
        /// The first write creates the file with a header of its last write time and its path;
        /// later writes append a "Date :" line with the current time. Any failure is rethrown as a
        /// plain Exception whose message joins the original message and stack trace, so the
        /// original exception type is lost.
        /// </summary>
        public void LogFileError(string Logerrors)
        {

            string PathFoResLogfile = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/FoResLogfile";
            //Event Logger
            string Path = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/FoResLogfile/FOReservationRoomPos.txt";
            System.IO.StreamWriter s;
            try
            {
                // This check runs outside the lock, but CreateDirectory does nothing when the
                // folder already exists, so two threads racing here do no harm.
                if (!System.IO.Directory.Exists(PathFoResLogfile)) System.IO.Directory.CreateDirectory(PathFoResLogfile);
                lock (logFileLock)
                {
                    if (!System.IO.File.Exists(Path))
                    {
                        using (s = System.IO.File.CreateText(Path))
                        {
                            s.WriteLine(System.IO.File.GetLastWriteTime(Path) + Environment.NewLine + Path + Environment.NewLine + Logerrors);
                        }
                    }
                    else
                    {
                        // AppendAllText adds no separator itself; the callers in this class start
                        // each entry with a new line.
                        System.IO.File.AppendAllText(Path, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }
        #endregion


        #region "Functions"

        /// <summary>
        /// Returns an empty string on success, or the exception message on failure. Failures are
        /// logged, not thrown, so the caller must check the result. wsAtm is the start time of the
        /// first day and wsDtm the end time of the last day.
        /// </summary>
        public string CreateRoomPos(string Compid, string ArrDt, string DeptDt, string wsAtm, string wsDtm,
           string RmtyId, string ResNo, string Rms, string wsRm_No, Int32 wsStat, string cStatus, Int64 cRegBlockNo,
           string cTrnInd, string cSrNo, SqlCommand cmd)
        {

            string Ret = ""; DateTime stdate;
            string St = string.Empty;
            string End = string.Empty;
            string InOut = "";

            short Trn2 = 0;
            string Tme = string.Empty;
            string TTme = string.Empty;
            short SrNo2 = 0;
            string WInd = "";
            string strupdt = "";
            try
            {

                //In CASE OF ACTIVE - DELETE FOR ROOM POSTED AND NEW BOOKED ROOM IS ASSIGNED ADDED TO ROOM POS 
                if (cStatus == "A")
                {
                    strupdt = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND ROOM_RESERVE_NO=@ReserveNo AND STATUS_IND = @StatusInd";
                    cmd.Parameters.Clear();
                    AddParam(cmd, "@CompanyId", Compid);
                    AddParam(cmd, "@ReserveNo", ResNo);
                    AddParam(cmd, "@StatusInd", cStatus);
                    cmd.CommandText = strupdt;
                    cmd.ExecuteNonQuery();
                }
                //In CASE OF CLOSE SUBBLOCK - DELETE FOR ROOM POS
                else if (cStatus == "G")
                {
                    // With status G and an empty wsRm_No nothing is deleted, but rows are still
                    // inserted below.
                    if (wsRm_No != "")
                    {
                        strupdt = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND ROOM_RESERVE_NO=@ReserveNo  AND STATUS_IND = @StatusInd";
                        cmd.Parameters.Clear();
                        AddParam(cmd, "@CompanyId", Compid);
                        AddParam(cmd, "@ReserveNo", wsRm_No);
                        AddParam(cmd, "@StatusInd", cStatus);
                        cmd.CommandText = strupdt;
                        cmd.ExecuteNonQuery();
                        wsRm_No = "";
                    }
                }



                // Style 103 yields dd/mm/yyyy text, which csDate.wFormatDate turns back into a
                // DateTime.
                strupdt = "SELECT CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID = @CompanyId";
                cmd.Parameters.Clear();
                AddParam(cmd, "@CompanyId", Compid);
                cmd.CommandText = strupdt;
                string orgtime = Convert.ToString(cmd.ExecuteScalar());
                DateTime date1 = csDate.wFormatDate(orgtime);
                if (ArrDt != "") ArrDt = csDate.wFormatDate(ArrDt, csDate.wDateFormat.DD_MM_YYYY);
                if (DeptDt != "") DeptDt = csDate.wFormatDate(DeptDt, csDate.wDateFormat.DD_MM_YYYY);


                DateTime stdate1 = csDate.wFormatDate(ArrDt);
                DateTime enddate1 = csDate.wFormatDate(DeptDt);

                // When the arrival date is on or before the business date in FO_CONTROL, the rows
                // start from the business date instead. Earlier days of the stay are then not
                // written, and the loop count runs from that start to departure.
                TimeSpan ts = stdate1 - date1;
                if (Convert.ToInt32(ts.TotalDays) <= 0)
                {
                    stdate = date1;
                }
                else
                {
                    stdate = stdate1;
                }
                TimeSpan ts1 = enddate1 - stdate;

                Int64 count = Convert.ToInt32(ts1.TotalDays.ToString().Replace('-', ' '));

                int i = 0;

                // Read once before the loop, for the C_DT value of every inserted row.
                string Countryoffset = fnGetOffSetSetting(Compid.Trim(), cmd);
                // The do-while writes at least one row, with i counting up to the day span.
                // Example: business date 9th, arrival 10th, departure 12th gives a span of 2, so i
                // takes 0, 1 and 2 and rows are written for the 10th, 11th and 12th. A departure
                // before the start still gives one row.
                do
                {
                    // Only the arrival day takes wsAtm as its start and only the departure day
                    // takes wsDtm as its end; other days span 00:00 to 23:59. When the start was
                    // moved up to a later business date, no row matches the arrival day, so the
                    // first row written starts at 00:00.
                    if (stdate1.ToString().Trim() != stdate.ToString().Trim()) St = "00:00"; else St = wsAtm;
                    if (enddate1.ToString().Trim() != stdate.ToString().Trim()) End = "23:59"; else End = wsDtm;
                    // A blank cTrnInd gives 1; non-numeric text throws, and the error is logged
                    // and returned.
                    if (cTrnInd.Trim() != "") Trn2 = Convert.ToInt16(cTrnInd); else Trn2 = 1;

                    // For status A, a same-day stay marks every row "B"; otherwise the arrival day
                    // gets "I", the departure day "O" and the days between a blank. Status B marks
                    // only the departure day "O".
                    switch (cStatus.ToUpper().Trim())
                    {
                        case "A":
                            if (stdate1 == enddate1) { InOut = "B"; break; }
                            if (stdate == stdate1) InOut = "I"; else if (stdate == enddate1) InOut = "O"; else InOut = " ";
                            break;
                        case "B":
                            if (stdate == enddate1) { InOut = "O"; break; }
                            InOut = " "; break;
                        default: InOut = " "; break;
                    }

                    // St or End is blank only when wsAtm or wsDtm is blank on that edge day; then
                    // the current time at the company offset is used. Colons become dots, so
                    // "14:05" is stored as "14.05".
                    if (St.Trim() != "") Tme = St.Replace(":", "."); else Tme = fnGetTime(Compid, cmd).ToString().Replace(":", ".");
                    if (End.Trim() != "") TTme = End.Replace(":", "."); else TTme = fnGetTime(Compid, cmd).ToString().Replace(":", ".");

                    // TRN_IND 2 reuses the caller's cSrNo, TRN_IND 4 takes the next number after
                    // the highest one for the same day, room type, status and reservation, and any
                    // other value uses 0.
                    if (cTrnInd.Trim() == "2") strupdt = cSrNo.ToString();
                    else if (cTrnInd.Trim() == "4")
                    {
                        strupdt = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = @CompanyId And Status_Dt = '" + csDate.wFormatDate(stdate, csDate.wDateFormat.MMDDYYYY) + "' And Room_Ty_Id = @RoomTyId And Status_Ind = @StatusInd And Room_Reserve_No = @ReserveNo And Trn_Ind = " + Convert.ToInt16(cTrnInd) + "";
                        cmd.Parameters.Clear();
                        AddParam(cmd, "@CompanyId", Compid);
                        AddParam(cmd, "@RoomTyId", RmtyId.Trim());
                        AddParam(cmd, "@StatusInd", cStatus.Trim());
                        AddParam(cmd, "@ReserveNo", ResNo);
                        cmd.CommandText = strupdt;
                        strupdt = Convert.ToString(cmd.ExecuteScalar());
                        // With no matching rows MAX returns NULL, which converts to an empty
                        // string, becomes "0", and yields a first Sr_No of 1.
                        if (strupdt.Trim() == "") strupdt = "0";
                        // The result is parsed as Int16, so a stored maximum of 32767 or more
                        // makes this throw. The error is then logged and its message returned.
                        strupdt = Convert.ToString(Convert.ToInt16(strupdt) + 1);

                    }
                    else
                    {
                        strupdt = "0";
                    }

                    if (strupdt.Trim() != "") SrNo2 = Convert.ToInt16(strupdt); else SrNo2 = 0;
                    // wsStat 2 maps to 1 and 3 maps to 2; anything else writes SQL NULL. Status G
                    // always forces NULL. The value goes into the SQL text unquoted.
                    WInd = "NULL";
                    if (wsStat == 1) WInd = "NULL";
                    else if (wsStat == 2) WInd = "1";
                    else if (wsStat == 3) WInd = "2";

                    if (cStatus.Trim() == "G") WInd = "NULL";
                    // The VALUES list is left open here; it is closed by the C_DT expression
                    // appended below.
                    strupdt = "Insert into FO_ROOM_POS(COMPANY_ID,STATUS_DT,ROOM_TY_ID,STATUS_IND,ROOM_RESERVE_NO,ROOMS,"
                        + "TRN_IND,IN_OUT_IND,REG_BLOCK_NO,Start_Tm,End_Tm,Sr_No,W_IND,C_DT)"
                        + " values(@CompanyId,'" + csDate.wFormatDate(stdate, csDate.wDateFormat.MMDDYYYY) + "',@RoomTyId,@StatusInd,@ReserveNo,@Rooms"
                        + ",'" + Trn2 + "','" + InOut + "',@RegBlockNo,@StartTm,@EndTm," + SrNo2 + "," + WInd + "";
                    cmd.Parameters.Clear();
                    AddParam(cmd, "@CompanyId", Compid);
                    AddParam(cmd, "@RoomTyId", RmtyId.Trim());
                    AddParam(cmd, "@StatusInd", cStatus.Trim());
                    AddParam(cmd, "@ReserveNo", ResNo);
                    AddParam(cmd, "@Rooms", Rms.ToString().Trim());
                    AddParam(cmd, "@RegBlockNo", cRegBlockNo);
                    AddParam(cmd, "@StartTm", Tme);
                    AddParam(cmd, "@EndTm", TTme);
                    if (Countryoffset.Trim() == "")
                    {
                        strupdt = strupdt + ",GETDATE())";
                    }
                    else
                    {
                        // Gives the current time at the offset as text in dd/mm/yyyy hh:mm:ss form
                        // (styles 103 and 108); without an offset the server's GETDATE() is used.
                        strupdt = strupdt + ",CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @Offset)),103) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @Offset)),108),8))";
                        AddParam(cmd, "@Offset", Countryoffset.Trim());
                    }
                    cmd.CommandText = strupdt;
                    cmd.ExecuteNonQuery();

                    stdate = stdate.AddDays(1);

                    i++;
                }

                while (i <= ts1.TotalDays);

            }
            catch (Exception ex)
            {
                // Any failure ends the loop; rows already inserted for earlier days stay unless
                // the caller undoes them.
                LogFileError(Environment.NewLine + ex.ToString() + ex.InnerException + ex.Message + ex.Source + ex.StackTrace);
                Ret = ex.Message;
            }



            return Ret;
        }

        /// <summary>
        /// Removes every row of the reservation with the given status. Errors are only logged, so
        /// the caller gets no sign of failure.
        /// </summary>
        public void DeleteRoomPos(string Compid, Int64 RESNO, string Status, SqlCommand cmd)
        {
            try
            {
                string strupdt = "DELETE FROM FO_ROOM_POS WHERE COMPANY_ID=@CompanyId AND ROOM_RESERVE_NO='" + RESNO + "' AND STATUS_IND = @StatusInd ";
                cmd.Parameters.Clear();
                AddParam(cmd, "@CompanyId", Compid);
                AddParam(cmd, "@StatusInd", Status);
                cmd.CommandText = strupdt;
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                LogFileError(Environment.NewLine + ex.ToString() + ex.InnerException + ex.Message + ex.Source + ex.StackTrace);
            }

        }


        private static void AddParam(SqlCommand cmd, string name, object value)
        {
            // A null value is bound as an empty string, not DBNull. AddWithValue takes the SQL
            // type from the runtime value, so an Int64 binds as bigint.
            cmd.Parameters.AddWithValue(name, value ?? string.Empty);
        }

        /// <summary>
        /// Returns the current time as hh:mm by dropping the ":ss" of style 108, e.g. "14:05:33"
        /// becomes "14:05". An empty query result makes Remove throw, which CreateRoomPos catches
        /// and reports.
        /// </summary>
        private string fnGetTime(string Compid, SqlCommand cmd)
        {
            clsCreateTariff objclsCreateTariff = new clsCreateTariff();
            string Countryoffset = fnGetOffSetSetting(Compid.Trim(), cmd);
            string strsql = "";
            cmd.Parameters.Clear();
            if (Countryoffset.Trim() == "")
            {
                strsql = "select Convert(varchar,getdate(),108)";
            }
            else
            {
                strsql = "select Convert(varchar,(SWITCHOFFSET(SYSDATETIMEOFFSET(), @Offset)),108)";
                AddParam(cmd, "@Offset", Countryoffset.Trim());
            }
            cmd.CommandText = strsql;
            string C = Convert.ToString(cmd.ExecuteScalar());
            C = C.Remove(C.Length - 3);

            return C;
        }


        /// <summary>
        /// Looks up the company's LOC_SEQ_NO (0 if null), then its base offset in MST_UTC. A
        /// daylight-saving offset from MST_DST wins over the base one when present. Returns "" when
        /// nothing is found or a query fails, and callers then fall back to server time.
        /// </summary>
        public string fnGetOffSetSetting(string Compid, SqlCommand cmd)
        {

            //Source from Server         
            try
            {
                string returnValue = string.Empty;
                string strsql = "SELECT ISNULL(LOC_SEQ_NO,0) FROM MST_COMPANY WHERE COMPANY_ID=@CompanyId";
                cmd.Parameters.Clear();
                AddParam(cmd, "@CompanyId", Compid.Trim());
                cmd.CommandText = strsql;
                string Locsno = Convert.ToString(cmd.ExecuteScalar());
                strsql = "SELECT UTC_TM FROM MST_UTC WHERE LOC_SEQ_NO=@LocSeqNo";
                cmd.Parameters.Clear();
                AddParam(cmd, "@LocSeqNo", Locsno.Trim());
                cmd.CommandText = strsql;
                string UTCVAL = Convert.ToString(cmd.ExecuteScalar());
                if (UTCVAL.Trim() != "")
                {
                    // Matches a MST_DST row whose FROM_DT to TO_DATE range covers the local time
                    // at the base offset, written as mm/dd/yyyy (style 101) plus the first 12
                    // characters of style 114.
                    strsql = "SELECT UTC_TM FROM MST_DST WHERE LOC_SEQ_NO=@LocSeqNo AND " +
                             "(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  @UtcOffset)) ,101))+' '+" +
                             "LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),   @UtcOffset)) ,114),12) " +
                             "between FROM_DT and TO_DATE ";
                    cmd.Parameters.Clear();
                    AddParam(cmd, "@LocSeqNo", Locsno);
                    AddParam(cmd, "@UtcOffset", UTCVAL.Trim());
                    cmd.CommandText = strsql;
                    returnValue = Convert.ToString(cmd.ExecuteScalar());
                }

                if (returnValue.Trim() != "")
                    return returnValue.Trim();
                else
                    return UTCVAL.Trim();

            }
            catch (Exception ex)
            {
                LogFileError(Environment.NewLine + ex.ToString() + ex.InnerException + ex.Message + ex.Source + ex.StackTrace);
                return "";
            }

        }

        #endregion
    }
}
