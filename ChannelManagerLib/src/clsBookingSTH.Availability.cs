/*
 * Checks whether a room type has enough free inventory for every night of a stay, and writes
 * diagnostic text to a shared log file. GETPOSITION runs all its queries on the caller's
 * SqlCommand. It attaches two named parameters for the company and room type, and removes them in
 * finally so the same command can be reused. It reads the room type's total rooms and overbooking
 * percentage. Then, for each night from arrival up to the night before departure, it compares the
 * requested rooms with capacity plus overbooking minus rooms already booked. Failures are reported
 * as a false return, with crResult holding a message or error XML.
 */
namespace ChannelManagerLib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Data;
    using System.Data.SqlClient;
    using System.Xml;
    using CommonFunction;
    using wsInit;

    public partial class clsBookingSTH
    {     
        /// <summary>
        /// Shared by all instances, so concurrent writers in this process take turns on the same
        /// log file.
        /// </summary>
        private static readonly object logFileLock = new object();
        /// <summary>
        /// Appends text to iHBookingLogFile.txt under the application's base directory, creating
        /// the folder and file on first use. Any exception is swallowed, so logging never
        /// interrupts the caller.
        /// </summary>
        public void LogFileErr_1(string Logerrors)
        {
            string ErrLogFolder = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string filepath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/iHBookingLogFile.txt";

            StreamWriter sw;
            try
            {
                lock (logFileLock)
                {
                    if (!Directory.Exists(ErrLogFolder))
                    {
                        Directory.CreateDirectory(ErrLogFolder);
                    }

                    if (!File.Exists(filepath))
                    {
                        // A new file starts with its own last-write time and its path before the
                        // first message; later entries are prefixed with the current time instead.
                        using (sw = File.CreateText(filepath))
                        {
                            sw.WriteLine(File.GetLastWriteTime(filepath) + Environment.NewLine + filepath + Environment.NewLine + Logerrors);
                        }
                    }
                    else
                    {
                        File.AppendAllText(filepath, "Date :" + DateTime.Now + Environment.NewLine + Logerrors);
                    }
                }
            }
            catch (Exception)
            {
            }

        }
      
        /// <summary>
        /// Returns true when RMS rooms of type RTY are free on every night from ADT up to DDT.
        /// Returns false on the first short night, an inactive room type, or any exception. cmdTran
        /// must already have its connection and any transaction set.
        /// </summary>
        public bool GETPOSITION(DateTime ADT, DateTime DDT, string RTY, int RMS, string LocId_1, string Mode_1, int Indx, SqlCommand cmdTran)
        {
            XmlDocument xmlDoc = new XmlDocument();
            DateTime Adtg = ADT;
            int inven = 0;
            int tot_room;
            TimeSpan ts = DDT.Subtract(ADT);
            int noOfD = ts.Days;
            bool crStatus = true;
            bool Validref = true;
            DataTable orderTable;
            SqlDataReader myReader;
            SqlParameter companyParam = null;
            SqlParameter roomTypeParam = null;
            try
            {
                // A crStatus of 7 skips the check entirely and reports the rooms as available.
                if (this.crStatus == 7)
                {
                    return true;
                }
                DateTime Ddtg = DDT;
                inven = 0;
                TimeSpan Datespan = Ddtg.Subtract(Adtg);
                // Only whole days count, so a departure on the arrival date gives zero nights, the
                // loop below never runs, and the result is true.
                noOfD = Datespan.Days;
                crStatus = true;
                Validref = true;
                // Null ids are sent as empty strings. These two parameters serve every query
                // below, so the later statements only change CommandText.
                companyParam = cmdTran.Parameters.AddWithValue("@posCompanyId", this.crCompanyID ?? "");
                roomTypeParam = cmdTran.Parameters.AddWithValue("@posRoomTypeId", RTY ?? "");
                // Only room types with A_IND null and C_IND not equal to 1 count as active;
                // missing totals and overbooking settings read as zero.
                this.crSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS, B_IND,ROOM_TY_ID,ISNULL(OVER_BOOK_TYPE, 0) AS OVER_BOOK_TYPE,ISNULL(OVER_BOOK_PER,0) AS OVER_BOOK_PER FROM FO_ROOM_TYPE WHERE COMPANY_ID=@posCompanyId AND ROOM_TY_ID=@posRoomTypeId AND A_IND IS NULL  AND (C_IND IS NULL OR C_IND <> 1)";
                orderTable = new DataTable();
                cmdTran.CommandText = this.crSql;                
                myReader = cmdTran.ExecuteReader();
                orderTable.Load(myReader);
                if (orderTable.Rows.Count == 0)
                {
                    this.crResult = "ROOM TYPE IS NOT ACTIVE";
                    return false;
                }
                else
                {
                    foreach (DataRow myrow in orderTable.Rows)
                    {
                        crStatus = true;
                        int overBookType_ = Convert.ToInt16(orderTable.Rows[0]["OVER_BOOK_TYPE"]);
                        Int16 tot_room_ = Convert.ToInt16(orderTable.Rows[0]["TOT_ROOMS"]);
                        decimal overbookPer_ = Convert.ToDecimal(orderTable.Rows[0]["OVER_BOOK_PER"]);

                        tot_room = Convert.ToInt16(orderTable.Rows[0]["TOT_ROOMS"]);
                        Adtg = ADT;
                        int Ind = 0;

                        this.crSql = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID = @posCompanyId";
                        cmdTran.CommandText = this.crSql;                        
                        // A GentInd of "1" narrows which 'R' status rows count as booked in the
                        // nightly query.
                        string GentInd = cmdTran.ExecuteScalar().ToString();

                        this.crSql = "SELECT ISNULL(O1_IND,0) AS OverBkInd FROM YYINTM0105 WHERE COMPANY_ID=@posCompanyId";
                        cmdTran.CommandText = this.crSql;
                        var overBkInd = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());                        

                        // Adtg advances one night per pass starting at ADT, so the departure date
                        // itself is never checked.
                        for (int i = 1; i <= noOfD; i++)
                        {
                            object[] fldVal = new object[noOfD];
                            Validref = true;
                            // The BETWEEN uses the same date twice, so each query sums a single
                            // night.
                            this.crSql = "SELECT ISNULL(SUM(ROOMS),0) FROM FO_ROOM_POS WHERE COMPANY_ID=@posCompanyId AND ROOM_TY_ID=@posRoomTypeId AND " +
                                      "STATUS_DT BETWEEN '" + wsInit.csDate.wFormatDate(Adtg, wsInit.csDate.wDateFormat.MMDDYYYY_HYPHEN) + "' AND '" + wsInit.csDate.wFormatDate(Adtg, wsInit.csDate.wDateFormat.MMDDYYYY_HYPHEN) + "' AND ";

                            if (GentInd == "1")
                                this.crSql += " (STATUS_IND IN ('A', 'M','B','V') OR (STATUS_IND = 'R' AND A_IND = 1 )) ";
                            else
                                this.crSql += " STATUS_IND IN ('A', 'M','B','R','V') ";

                            this.crSql += " AND IN_OUT_IND IN (' ', 'I') ";

                            if (Ind == 1)
                                this.crSql += " AND (W_IND IS NULL) ";
                            else
                                this.crSql += " AND (W_IND <> 1 OR W_IND IS NULL) ";

                            this.crSql += " GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT";

                            cmdTran.CommandText = this.crSql;
                            // When no rows match, the grouped query returns no row, ExecuteScalar
                            // gives null, and Convert.ToInt16 turns that into 0 booked rooms.
                            int totalroomsBooked = Convert.ToInt16(cmdTran.ExecuteScalar());

                            double overBkPerc = 0;
                            // The overbooking allowance rounds down: 20 rooms at 12.5 percent
                            // gives floor(2.5) = 2 extra rooms.
                            overBkPerc = Convert.ToInt16(Math.Floor(tot_room_ * overbookPer_ / 100));
                            // Continuing the example, 15 rooms booked leaves 20 + 2 - 15 = 7
                            // available, so a request for 8 rooms fails on that night.
                            int inven_ = tot_room_ + Convert.ToInt16(overBkPerc) - totalroomsBooked;

                            if (RMS > inven_)
                            {
                                Validref = false;
                                break;
                            }
                            Adtg = Adtg.AddDays(1);
                        }
                    }
                    return Validref;
                }
            }
            catch (TimeoutException ex)
            {
                // A timeout is turned into error XML in crResult without being logged to the
                // database.
                xmlDoc = this.objErr.crError(this.notifRq, ex.Message.ToString(), "", this.crTimeSpan);
                this.crResult = xmlDoc.InnerXml.ToString();
                return false;
            }
            catch (Exception ex)
            {
                this.crResult = ex.ToString();
                xmlDoc = this.objErr.crError(this.notifRq, this.crResult, "", this.crTimeSpan);
                this.crResult = xmlDoc.InnerXml.ToString();
                try
                {
                    // Other exceptions are also logged to the database; a failure there is ignored
                    // so the false result is still returned.
                    var dbLog = new ClsDataBaseLog();
                    dbLog.fnCreateLogtoDB(ex.Message.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode);
                }
                catch (Exception)
                {
                }
                return false;
            }
            finally
            {
                // Removing the parameters keeps cmdTran reusable by later calls that add the same
                // names.
                if (companyParam != null)
                    cmdTran.Parameters.Remove(companyParam);
                if (roomTypeParam != null)
                    cmdTran.Parameters.Remove(roomTypeParam);
            }
        }

    }

}
