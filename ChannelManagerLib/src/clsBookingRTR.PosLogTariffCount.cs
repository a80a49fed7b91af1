/*
 * Two helpers on the booking class, both running on a caller-supplied SqlCommand. They reuse its
 * text and parameters, clearing the parameters before or after each query. fnRoomPosLog reads the
 * control flags and the current business date. When the T17 flag is "1", it walks night by night
 * from the later of the stay start and the business date. For each night it compares the room
 * type's total rooms with the booked rooms summed from FO_ROOM_POS, and writes a log row to
 * AAMST0M888 where bookings exceed the total. fnGetNewTariffCount turns the arrival date into
 * yyMMdd text, finds the matching tariff row, and returns an occupancy tier capped by the guest
 * count.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {

        protected bool IsDBool = false;

        // FO_RESERVE.RESERVE_STATUS: 1 to 3 are live bookings (the IN(1,2,3) look-ups), 5 completed,
        // 8 no-show, 9 cancelled.
        enum Room_Reservation_Status { Confirm = 1, WaitList = 2, Reserve = 3, Complete = 5, NoShow = 8, Cancel = 9 }

        enum opBookingMode //Operation mode

        {
            bmNew,
            bmAmend,
            bmCancel
        }


        /// <summary>
        /// Returns false when FO_CONTROL has no row or no business date, or when log type "010"
        /// meets an over-booked night, and true otherwise. The look-ups filter on the class field
        /// crCompanyID, while the log insert uses the cCompanyID argument.
        /// </summary>
        protected bool fnRoomPosLog(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, int cRegBlockNo, int cResSts, string strLogTy, SqlCommand cmdTran, CommonFunction.GreenwichMeanTime objGlobTime)
        {
            DateTime wsDt, wsCurBussDt;
            SqlDataAdapter da;
            DataSet ds;
            string wsT17RoomPos = "", wsN6Ind = "", wsCurBussDtStr = "", wsLog, wsStat;
            int wsRoomSum = 0, wsBookSum = 0;
            string wsGMTTime, strT = "";
            string wsRet;
            double wsRooms;

            try
            {
                da = new SqlDataAdapter();
                ds = new DataSet();

                wsT17RoomPos = "";
                wsN6Ind = "";
                wsCurBussDtStr = "";
                wsLog = "";
                wsStat = "";
                wsRoomSum = 0;
                wsBookSum = 0;


                // The GMT time is taken once before the loop, so every log row written by one call
                // carries the same LOG_TM.
                wsGMTTime = objGlobTime.fnGetGMTTime(cCompanyID, crConString, "1");
                wsRet = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.BockAfter, wsGMTTime, ref strT);
                var wsLogTm = wsRet;




                // ISNULL makes unset flags read as "0", and style 103 yields dd/mm/yyyy text,
                // which wFormatDate parses back into a DateTime.
                cmdTran.CommandText = @"SELECT ISNULL(T17_IND,0) AS T17_IND,ISNULL(N6_IND,0) AS N6_IND, 
                                  CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL " +
                                  "WHERE COMPANY_ID=@CompanyID";
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                da = new SqlDataAdapter(cmdTran);
                da.Fill(ds);
                cmdTran.Parameters.Clear();

                if (ds.Tables[0].Rows.Count != 0)
                {
                    wsT17RoomPos = ds.Tables[0].Rows[0]["T17_IND"].ToString();
                    wsN6Ind = ds.Tables[0].Rows[0]["N6_IND"].ToString();
                    wsCurBussDtStr = ds.Tables[0].Rows[0]["CUR_DT"].ToString();
                }
                else
                {
                    return false;
                }

                if (wsCurBussDtStr != "")
                {
                    wsCurBussDt = wsInit.csDate.wFormatDate(wsCurBussDtStr);
                }
                else
                {
                    return false;
                }

                //From Date - Current Business date
                var wsDiffStart = cFromDt - wsCurBussDt;


                // Checking starts at the later of cFromDt and the business date. For example, a
                // stay starting two days before the business date gives -2 here, so past nights
                // are skipped.
                if (Convert.ToInt32(wsDiffStart.TotalDays) > 0)
                {
                    wsDt = cFromDt;
                }
                else
                {
                    wsDt = wsCurBussDt;
                }

                //Init Variables
                TimeSpan wsDiff;

                wsDiff = cToDt - cFromDt;
                // Any minus sign is replaced by a space before parsing, so a difference of -3 days
                // becomes " 3" and parses as 3.
                wsRooms = Convert.ToInt32(wsDiff.TotalDays.ToString().Replace('-', ' '));

                var wsMulDay = 0;

                //IF we're using the T17's Room position
                if (wsT17RoomPos == "1")
                {
                    // As a do-while, the body runs at least once even if the start is already on
                    // or after cToDt. Otherwise the loop stops when wsDt reaches cToDt, so the
                    // departure date itself is never checked: a three-night stay checks three
                    // dates.
                    do
                    {
                        cmdTran.CommandText = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE " +
                                              @"COMPANY_ID=@CompanyID AND ROOM_TY_ID=@RoomType";
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@RoomType", cRoomType ?? "");
                        // If the room type has no row, ExecuteScalar returns null and
                        // Convert.ToInt32 turns it into 0.
                        wsRoomSum = Convert.ToInt32(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();

                        // With GROUP BY and no matching rows the query returns no row, so
                        // wsBookSum becomes 0 for that night.
                        cmdTran.CommandText =
                            @"SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS " +
                                              @"WHERE COMPANY_ID=@CompanyID AND ROOM_TY_ID=@RoomType AND STATUS_DT=@StatusDt";
                        // With N6 set to "1", 'R' rows count only when A_IND is 1; otherwise every
                        // 'R' row counts toward the booked total.
                        if (wsN6Ind == "1")
                            cmdTran.CommandText += " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                        else
                            cmdTran.CommandText += " AND STATUS_IND IN ('A','M','B','R')";

                        // Only rows with a blank or 'I' IN_OUT_IND, and with W_IND not equal to 1
                        // or null, are summed.
                        cmdTran.CommandText += @" AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL)
                                           GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                        cmdTran.Parameters.AddWithValue("@CompanyID", crCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@RoomType", cRoomType ?? "");
                        cmdTran.Parameters.AddWithValue("@StatusDt",
                            wsInit.csDate.wFormatDate(wsDt, wsInit.csDate.wDateFormat.datesql) ?? "");
                        wsBookSum = Convert.ToInt32(cmdTran.ExecuteScalar());
                        cmdTran.Parameters.Clear();

                        //Update the Room Status - "Full" log
                        if ((wsRoomSum - wsBookSum) < 0)
                        {
                            wsLog = "";
                            // The narrative is comma-separated: request type, reservation type,
                            // stay from and to, the night being checked, room type, status, block
                            // number, reservation number, room count and reservation status.
                            wsStat = wsReqTy + "," + wsResty.Trim() + "," + wsInit.csDate.wFormatDate(cFromDt, wsInit.csDate.wDateFormat.dateclarion1)
                                    + "," +
                                    wsInit.csDate.wFormatDate(cToDt, wsInit.csDate.wDateFormat.dateclarion1) + "," +
                                    wsInit.csDate.wFormatDate(wsDt, wsInit.csDate.wDateFormat.dateclarion1) + "," +
                                    cRoomType + "," + cStatus + "," + cRegBlockNo + "," + cRoomReserveNo
                                    + "," + cRooms + "," + cResSts;
                            //Start log for room status - "Full"
                            cmdTran.CommandText = "Insert into AAMST0M888(COMPANY_ID,LOG_TY,LOG_TM,LOG_NAR,C_BY) " +
                                                  "VALUES(@LogCompanyID,@LogTy,@LogTm,@LogNar,@CBy)";
                            cmdTran.Parameters.AddWithValue("@LogCompanyID", cCompanyID ?? "");
                            cmdTran.Parameters.AddWithValue("@LogTy", strLogTy ?? "");
                            cmdTran.Parameters.AddWithValue("@LogTm", wsLogTm ?? "");
                            cmdTran.Parameters.AddWithValue("@LogNar", wsStat.Trim());
                            cmdTran.Parameters.AddWithValue("@CBy", CRSUserID.Trim());
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();

                            // Log type "010" stops at the first over-booked night after writing
                            // its row. Other log types keep walking and can write one row per
                            // over-booked night.
                            if (strLogTy == "010") //Full
                            {
                                return false;
                            }
                        }


                        wsDt = wsDt.AddDays(1);
                        wsMulDay = wsMulDay + 1;
                    } while (wsDt < cToDt);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>"
                         + ex.StackTrace + "<br>" + ex.TargetSite;

                // A failure while writing the database log is swallowed, so the original error is
                // still rethrown below.
                try
                {
                    CommonFunction.ClsDataBaseLog _log = new CommonFunction.ClsDataBaseLog();

                    _log.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception)
                {

                }


                // The caller receives a plain Exception whose message is the original message
                // followed by the stack trace text.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the occupancy tier, 1 to 6, as a byte. Convert.ToByte sits outside the try, so a
        /// tier or Pax outside 0 to 255 throws OverflowException to the caller.
        /// </summary>
        protected byte fnGetNewTariffCount(string CmpId, string Room_Ty_Id, int Pax, string Currency_Id, string Rate_Ty_Id,
            string C_ARR_DT, int C_Adult, int R11_Ind, int D21_IND, SqlCommand cmdTran)
        {
            int  rate=0;
            string sS;
            int Type = 0;
            try
            {
                decimal First_Val = new Decimal(0);
                decimal Second_Val = new Decimal(0);
                decimal Third_Val = new Decimal(0);
                decimal Fourth_Val = new Decimal(0);
                decimal Fifth_Val = new Decimal(0);
                decimal Sixth_Val = new Decimal(0);

                string[] C_ARR_DT_spilt = null;
                string strMonth = "";
                string strDay = "";

                // The date is expected as day, month, year separated by '/' or '-'. Any other
                // separator leaves the array null, so the next line throws and the catch returns
                // Pax.
                if (C_ARR_DT.Contains("/"))
                {
                    C_ARR_DT_spilt = C_ARR_DT.Split('/');
                }
                else if (C_ARR_DT.Contains("-"))
                {
                    C_ARR_DT_spilt = C_ARR_DT.Split('-');
                }
                strMonth = C_ARR_DT_spilt[1];

                if (strMonth.Length == 1)
                    strMonth = "0" + strMonth;
                strDay = C_ARR_DT_spilt[0];
                if (strDay.Length == 1)
                    strDay = "0" + strDay;

                // A single-digit day or month is zero-padded and only the last two year digits are
                // kept, giving yyMMdd text that the query compares with FROM_DT and TO_DT. A year
                // shorter than four characters makes Substring throw.
                C_ARR_DT = C_ARR_DT_spilt[2].Substring(2, 2) + strMonth + strDay;

                // Rows whose Room_Ty_Id is a single space match any room type. Only the first
                // returned row is read, and with no ORDER BY the server decides which row that is.
                sS = "Select Tar_Single, Tar_Double, Tar_Triple, Tar_Quadr, Extra_Adult, Extra_Child, Tar_Quin,Tar_Hex "
                     + "from FO_Room_Type_Tariff Where  Company_Id = @CmpId and (Room_Ty_ID = @RoomTyId"
                     + " Or Room_Ty_Id = ' ') And Rate_Ty_Id = @RateTyId And Currency_Id = @CurrencyId"
                     + " And @ArrDt >= FROM_DT And @ArrDt <= TO_DT";

                cmdTran.CommandText = sS;
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CmpId", CmpId ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyId", Room_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@RateTyId", Rate_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@CurrencyId", Currency_Id ?? "");
                cmdTran.Parameters.AddWithValue("@ArrDt", C_ARR_DT);
                DataTable dtTar = new DataTable();
                SqlDataReader npRsTar = cmdTran.ExecuteReader();

                dtTar.Load(npRsTar);
                cmdTran.Parameters.Clear();

                if (dtTar.Rows.Count > 0)
                {
                    #region Rates
                    // The checks run from single to hex, so Type ends as the highest tier with a
                    // non-null tariff. For example, single and double set with triple to hex null
                    // gives Type 2.
                    if (((dtTar.Rows[0]["Tar_Single"] != DBNull.Value)))
                    {
                        First_Val = Convert.ToDecimal(dtTar.Rows[0]["Tar_Single"]);
                        Type = 1;
                    }
                    else
                        First_Val = new Decimal(0);
                    if (((dtTar.Rows[0]["Tar_Double"] != DBNull.Value)))
                    {
                        Second_Val = Convert.ToDecimal(dtTar.Rows[0]["Tar_Double"]);
                        Type = 2;
                    }
                    else
                        Second_Val = new Decimal(0);
                    if (((dtTar.Rows[0]["Tar_Triple"] != DBNull.Value)))
                    {
                        Third_Val = Convert.ToDecimal(dtTar.Rows[0]["Tar_Triple"]);
                        Type = 3;
                    }
                    else
                        Third_Val = new Decimal(0);
                    if (((dtTar.Rows[0]["Tar_Quadr"] != DBNull.Value)))
                    {
                        Fourth_Val = Convert.ToDecimal(dtTar.Rows[0]["Tar_Quadr"]);
                        Type = 4;
                    }
                    else
                        Fourth_Val = new Decimal(0);

                    if (((dtTar.Rows[0]["Tar_Quin"] != DBNull.Value)))
                    {
                        Fifth_Val = Convert.ToDecimal(dtTar.Rows[0]["Tar_Quin"]);
                        Type = 5;
                    }
                    else
                        Fifth_Val = new Decimal(0);

                    if (((dtTar.Rows[0]["Tar_Hex"] != DBNull.Value)))
                    {
                        Sixth_Val = Convert.ToDecimal(dtTar.Rows[0]["Tar_Hex"]);
                        Type = 6;
                    }
                    else
                        Sixth_Val = new Decimal(0);




                    #endregion
                }
                else
                {

                    if (C_Adult != -1 && R11_Ind == 1)
                    {
                        Pax = C_Adult;
                    }
                    rate = Pax;
                    if (rate > 4)
                        rate = 4;
                    if (D21_IND == 1)
                    {
                        if (Pax >= 6)
                            rate = 6;
                        else if (Pax >= 5)
                            rate = 5;
                    }
                   
                }
            
                // A C_Adult of -1 leaves Pax unchanged; otherwise, with R11_Ind set to 1, the
                // adult count replaces Pax.
                if (C_Adult != -1 && R11_Ind == 1)
                {
                    Pax = C_Adult;
                }
                // With no tariff row or all tariffs null, the tier follows Pax capped at 4, so Pax
                // 6 gives 4.
                if (Type == 0)
                {
                    Type = Pax;
                    if (Type > 4)
                        Type = 4;
                }
                else
                {
                    // With tariffs present, Pax lowers the tier but never raises it. Tariffs up to
                    // tier 4 with Pax 2 give 2, while Pax 5 stays at 4.
                    if (Pax <= Type)
                    {
                        Type = Pax;
                    }
                }

                rate = Type;

            }
            catch (Exception ex)
            {
                // Pax may already have been replaced by C_Adult if the error occurred after that
                // point.
                rate = Pax;
            }

            return Convert.ToByte(rate);
        }



    }
}
