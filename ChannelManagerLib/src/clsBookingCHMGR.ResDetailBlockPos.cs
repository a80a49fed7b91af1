/*
 * Writes a reservation's database rows through a SqlCommand supplied by the caller, so the inserts
 * run on whatever connection and transaction that command carries. CreateResDetail inserts one
 * guest-detail row into Fo_Reserve_Det. The two fnRoomBlockPosCreate overloads insert one
 * FO_RM_BLK_POS row per night of a date range. FOTrnSno reads the next serial for a transaction
 * type. Each method builds its SQL text by joining column names with parameter names from
 * fnAddSqlParam, reads its values from the class's fields, and clears the command's Parameters
 * before and after use so the next call can reuse the same command.
 */
using System;

using System.Data;

using wsInit;

using System.Data.SqlClient;


using CommonFunction;

namespace ChannelManagerLib
{
    public partial class clsBookingCHMGR
    {
        private static string fnAddSqlParam(SqlCommand cmdTran, object wsValue)
        {
            string wsName = "@wsP" + cmdTran.Parameters.Count;
            // A null value is stored as an empty string rather than as DBNull, so a null field
            // becomes '' in the inserted row.
            cmdTran.Parameters.AddWithValue(wsName, wsValue ?? string.Empty);
            return wsName;
        }

        /// <summary>
        /// Inserts the guest-detail row for reservation wsPmrno and guest number Sno. The column
        /// list wsField and the value list wsValues grow in step, one entry each. An optional
        /// column is appended only when its source field is non-empty or non-zero. As a result, the
        /// column count of the INSERT changes from call to call. On success it returns true. On any
        /// failure it throws, so false is never returned.
        /// </summary>
        private bool CreateResDetail(int Sno, SqlCommand cmdTran)
        {
            string wsField = string.Empty;
            string wsValues = string.Empty;
            string wsQry = string.Empty;
            string wsGuestNm = string.Empty;

            try
            {
                // Clears parameters left over from an earlier statement on the shared command, so
                // the numbering in fnAddSqlParam starts at @wsP0.
                cmdTran.Parameters.Clear();

                // Composes the display name from the trimmed parts. LastFirst and Default give
                // "Ab, Cd" for last name "Ab " and first name "Cd". FirstLast gives "Cd Ab". Any
                // other DefaultNameInd leaves the name empty.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                    wsGuestNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    wsGuestNm = wsGfnm.Trim() + " " + wsGlnm.Trim();

                wsField = "Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM";
                // Sno is written inline as a quoted literal. The other values are parameters. SQL
                // LEFT trims the composed name to 40 characters on the server.
                wsValues = fnAddSqlParam(cmdTran, crCompanyID) + "," + fnAddSqlParam(cmdTran, wsPmrno) + ",'" + Sno + "'," + fnAddSqlParam(cmdTran, wsGtit.Trim()) + ",LEFT(" + fnAddSqlParam(cmdTran, wsGuestNm) + ",40)";
                // The separate first-name and last-name columns are written only for the three
                // known name formats. They are cut to 30 and 25 characters, and untrimmed values
                // are passed here.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    wsField = wsField + ",C2_N1,C2_N2";

                    wsValues = wsValues + ",LEFT(" + fnAddSqlParam(cmdTran, wsGfnm) + ",30),LEFT(" + fnAddSqlParam(cmdTran, wsGlnm) + ",25)";
                }


                // wsPGid is converted to a string before the blank test, so any non-blank text
                // form adds the G_Id column.
                if (wsPGid.ToString().Trim() != "")
                {
                    wsField = wsField + ",G_Id";
                    wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsPGid.ToString().Trim());
                }
                // The arrival and departure fields added here are also added in the K2_IND 3/4
                // block below. K2_IND cannot equal both 2 and 3 or 4, so no column is ever listed
                // twice.
                if (K2_IND == 2)
                {
                    // The integer flags wsP_IND and wsD_IND are written as literals, not
                    // parameters. A zero value omits the column.
                    if (wsP_IND != 0)
                    { wsField = wsField + ",F_IND"; wsValues = wsValues + "," + wsP_IND; }
                    if (wsA_FL != "")
                    { wsField = wsField + ",F_No"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsA_FL); }
                    if (wsA_DT != "")
                    { wsField = wsField + ",F_TM"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, csDate.wFormatDate(wsA_DT, csDate.wDateFormat.MMDDYYYY)); }
                    if (wsPT_TY != "")
                    { wsField = wsField + ",F_TY"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsPT_TY); }
                    if (wsP_DR != "")
                    { wsField = wsField + ",H_ID"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsP_DR); }
                    if (wsD_IND != 0)
                    { wsField = wsField + ",DF_Ind"; wsValues = wsValues + "," + wsD_IND; }
                    if (wsD_FL != "")
                    { wsField = wsField + ",DF_No"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsD_FL); }
                    if (wsD_DT != "")
                    { wsField = wsField + ",DF_TM"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, csDate.wFormatDate(wsD_DT, csDate.wDateFormat.MMDDYYYY)); }
                    if (wsDT_TY != "")
                    { wsField = wsField + ",DF_TY"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsDT_TY); }
                    if (wsD_DR != "")
                    { wsField = wsField + ",AA_IND"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsD_DR); }


                }



                // The gender column is written only when Gend_Ind is 1 and a non-blank gender
                // value is present.
                if (Gend_Ind == 1)
                {
                    if (wsGgend.Trim() != "")
                    { wsField = wsField + ",Gend_Id"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsGgend); }
                }

                if (wgRm_Ex != "")
                { wsField = wsField + ",RM_EX"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wgRm_Ex); }

                // AB_IND is written only when it equals 1, so the stored value is always the
                // literal 1.
                if (wsInf_Ind == 1)
                { wsField = wsField + ",AB_IND"; wsValues = wsValues + "," + wsInf_Ind; }

                if (wsA_Amt != "")
                { wsField = wsField + ",F_AM"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsA_Amt); }

                if (wsD_Amt != "")
                { wsField = wsField + ",DF_AM"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsD_Amt); }

                // Modes 3 and 4 write the same arrival and departure set as mode 2. They also
                // write the extra narrative, date, charge, currency, transaction and discount
                // columns that follow. Each of those is skipped when its field is an empty string.
                if (K2_IND == 3 || K2_IND == 4)
                {
                    if (wsP_IND != 0)
                    { wsField = wsField + ",F_IND"; wsValues = wsValues + "," + wsP_IND; }
                    if (wsA_FL != "")
                    { wsField = wsField + ",F_No"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsA_FL); }
                    if (wsA_DT != "")
                    { wsField = wsField + ",F_TM"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, csDate.wFormatDate(wsA_DT, csDate.wDateFormat.MMDDYYYY)); }
                    if (wsPT_TY != "")
                    { wsField = wsField + ",F_TY"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsPT_TY); }
                    if (wsP_DR != "")
                    { wsField = wsField + ",H_ID"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsP_DR); }
                    if (wsD_IND != 0)
                    { wsField = wsField + ",DF_Ind"; wsValues = wsValues + "," + wsD_IND; }
                    if (wsD_FL != "")
                    { wsField = wsField + ",DF_No"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsD_FL); }
                    if (wsD_DT != "")
                    { wsField = wsField + ",DF_TM"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, csDate.wFormatDate(wsD_DT, csDate.wDateFormat.MMDDYYYY)); }
                    if (wsDT_TY != "")
                    { wsField = wsField + ",DF_TY"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsDT_TY); }
                    if (wsD_DR != "")
                    { wsField = wsField + ",AA_IND"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsD_DR); }


                    // The paired narrative/date fields follow the same pattern as above. Each date
                    // is reformatted to MMDDYYYY, and each narrative is bound as it stands.
                    if (SECNAR != "")
                    { wsField = wsField + ",SEC_NAR"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, SECNAR); }

                    if (SECDT != "")
                    { wsField = wsField + ",SEC_DT"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, csDate.wFormatDate(SECDT, csDate.wDateFormat.MMDDYYYY)); }

                    if (TRNSNAR != "")
                    { wsField = wsField + ",TRNS_NAR"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, TRNSNAR); }

                    if (TRNSDT != "")
                    { wsField = wsField + ",TRNS_DT"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, csDate.wFormatDate(TRNSDT, csDate.wDateFormat.MMDDYYYY)); }

                    if (DSECNAR != "")
                    { wsField = wsField + ",DSEC_NAR"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DSECNAR); }

                    if (DSECDT != "")
                    { wsField = wsField + ",DSEC_DT"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, csDate.wFormatDate(DSECDT, csDate.wDateFormat.MMDDYYYY)); }

                    if (DTRNSNAR != "")
                    { wsField = wsField + ",DTRNS_NAR"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DTRNSNAR); }

                    if (DTRNSDT != "")
                    { wsField = wsField + ",DTRNS_DT"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, csDate.wFormatDate(DTRNSDT, csDate.wDateFormat.MMDDYYYY)); }

                    if (PTC != "")
                    { wsField = wsField + ",P_T_C"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, PTC); }

                    if (DTC != "")
                    { wsField = wsField + ",D_T_C"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DTC); }

                    if (PCURID != "")
                    { wsField = wsField + ",P_CUR_ID"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, PCURID); }

                    if (PTRANSID != "")
                    { wsField = wsField + ",P_TRANS_ID"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, PTRANSID); }

                    if (PADLIND != "")
                    { wsField = wsField + ",P_ADL_IND"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, PADLIND); }

                    if (DCURID != "")
                    { wsField = wsField + ",D_CUR_ID"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DCURID); }

                    if (DTRANSID != "")
                    { wsField = wsField + ",D_TRANS_ID"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DTRANSID); }

                    if (DADLIND != "")
                    { wsField = wsField + ",D_ADL_IND"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DADLIND); }

                    if (PTCCHD != "")
                    { wsField = wsField + ",P_T_C_CHD"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, PTCCHD); }

                    if (PDISCADL != "")
                    { wsField = wsField + ",P_DISC_ADL"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, PDISCADL); }

                    if (PDISCCHD != "")
                    { wsField = wsField + ",P_DISC_CHD"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, PDISCCHD); }

                    if (PDISCNAR != "")
                    { wsField = wsField + ",P_DISC_NAR"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, PDISCNAR); }

                    if (DTCCHD != "")
                    { wsField = wsField + ",D_T_C_CHD"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DTCCHD); }

                    if (DDISCADL != "")
                    { wsField = wsField + ",D_DISC_ADL"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DDISCADL); }

                    if (DDISCCHD != "")
                    { wsField = wsField + ",D_DISC_CHD"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DDISCCHD); }

                    if (DDISCNAR != "")
                    { wsField = wsField + ",D_DISC_NAR"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DDISCNAR); }

                    if (PTRANSNO != "")
                    { wsField = wsField + ",P_TRANS_NO"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, PTRANSNO); }

                    if (DTRANSNO != "")
                    { wsField = wsField + ",D_TRANS_NO"; wsValues = wsValues + "," + fnAddSqlParam(cmdTran, DTRANSNO); }



                }

                // Joins the two lists into one statement. Its position-by-position match depends
                // on every branch above appending to both lists together.
                wsQry = "Insert into Fo_Reserve_Det(" + wsField + ")values(" + wsValues + ")";
                cmdTran.CommandText = wsQry;
                cmdTran.ExecuteNonQuery();
                // Clears the parameters after execution so the next statement on this command does
                // not inherit them.
                cmdTran.Parameters.Clear();


                return true;

            }
            catch (Exception ex)
            {
                // Records the full error text in LogErr. The parts are separated with "<br>".
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog cDbLog = new ClsDataBaseLog();

                    // Database logging is attempted with the class's company, code and connection
                    // fields. Any failure in that logging is swallowed, so the original error is
                    // still the one rethrown.
                    cDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                { }
                // Rethrows as a plain Exception whose message includes the stack trace. Callers
                // therefore see Exception, not the original type, such as SqlException.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }



        /// <summary>
        /// Writes one block-position row per night. Every row uses the same room count cRooms,
        /// written as a negative number. The cWLInd argument is not read here. The company column
        /// comes from the cCompanyID argument.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, SqlCommand cmdTran)
        {
            DateTime wsDate1;

            wsDate1 = cFromDt;
            // The end date is treated as the departure day, so the last night is the day before. A
            // range from day D to day D+3 becomes D to D+2 and gives rows for D, D+1 and D+2.
            if (cToDt > cFromDt)
            {
                cToDt = cToDt.AddDays(-1);
            }
            try
            {
                TimeSpan differenceInDays;
                Int32 No_of_Days;
                Int32 loopCounter = 0;

                // The loop below compares against this span, not against No_of_Days. When the end
                // date is on or before the start date, the span is zero or negative. The do-while
                // still writes exactly one row, for cFromDt.
                differenceInDays = cToDt - cFromDt;
                No_of_Days = Convert.ToInt32(differenceInDays.TotalDays.ToString().Replace('-', ' '));

                // Runs for loopCounter 0 through the span inclusive. Each pass inserts one row and
                // moves wsDate1 forward one day.
                do
                {

                    string wsField;
                    string wsValues;

                    cmdTran.Parameters.Clear();

                    wsField = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                    // RES_RM_TY is added when the class field wsFlxiRmTy is non-blank. Its value
                    // is wsRmty, not cRoomType.
                    if (wsFlxiRmTy.Trim() != "")     
                        wsField = wsField + ",RES_RM_TY";
            
                    // When wsOvrBlkBk is 1, A_IND is written as the literal 1.
                    if (wsOvrBlkBk == 1)      
                        wsField = wsField + ",A_IND";
                   
                    // cRegBlockNo is inlined as a quoted literal, and the room count is inlined
                    // with a leading minus. The status date is formatted MMDDYYYY before binding.
                    wsValues = ")values(" + fnAddSqlParam(cmdTran, cCompanyID) + ",'" + cRegBlockNo + "'," + fnAddSqlParam(cmdTran, csDate.wFormatDate(wsDate1, csDate.wDateFormat.MMDDYYYY, false)) + ","
                        + fnAddSqlParam(cmdTran, cRoomType) + "," + fnAddSqlParam(cmdTran, cTrnInd) + "," + fnAddSqlParam(cmdTran, cRoomReserveNo) + ",-" + cRooms;
                      
                    if (wsFlxiRmTy.Trim() != "")      
                        wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsRmty);
                    
                    if (wsOvrBlkBk == 1)
                        wsValues = wsValues + ",1";
             
                    wsValues = wsValues + ")";

                    cmdTran.CommandText = wsField + wsValues;
                    cmdTran.ExecuteNonQuery();
                    cmdTran.Parameters.Clear();

                    wsDate1 = wsDate1.AddDays(1);
                    loopCounter++;
                }
                while (loopCounter <= differenceInDays.TotalDays);
                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog cDbLog = new ClsDataBaseLog();

                    cDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }


        /// <summary>
        /// Works like the overload above, but the room count for each night comes from dtBlkPos.
        /// Nights with no matching row get no insert. Here the company column uses crCompanyID, and
        /// the cCompanyID argument is not read.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, DataTable dtBlkPos, SqlCommand cmdTran)
        {
            DateTime wsDate1;

            wsDate1 = cFromDt;
            if (cToDt > cFromDt)
            {
                cToDt = cToDt.AddDays(-1);
            }
            try
            {
                TimeSpan differenceInDays;
                Int32 No_of_Days;
                Int32 loopCounter = 0;
                string wsStsDate;
                string[] wsStsDate_arr = null;

                differenceInDays = cToDt - cFromDt;
                No_of_Days = Convert.ToInt32(differenceInDays.TotalDays.ToString().Replace('-', ' '));
                // Uses the table's DefaultView. The RowFilter set in the loop stays on
                // dtBlkPos.DefaultView after this method returns.
                DataView dv = dtBlkPos.DefaultView;
                do
                {
                    // Normalises the night's date to a zero-padded MM/DD/yyyy string to match
                    // STS_DT in the filter. For example, 3-5-yyyy becomes 03/05/yyyy. Whichever
                    // separator wsFormatDate produced, the result is rejoined with "/".
                    wsStsDate = csDate.wFormatDate(wsDate1, csDate.wDateFormat.MMDDYYYY, false);
                    wsStsDate_arr = null;
                    if (wsStsDate.Contains("/"))
                        wsStsDate_arr = wsStsDate.Split('/');
                    else if (wsStsDate.Contains("-"))
                        wsStsDate_arr = wsStsDate.Split('-');
                    if (wsStsDate_arr[0].Length == 1)
                        wsStsDate_arr[0] = "0" + wsStsDate_arr[0];
                    if (wsStsDate_arr[1].Length == 1)
                        wsStsDate_arr[1] = "0" + wsStsDate_arr[1];
                    wsStsDate = wsStsDate_arr[0] + "/" + wsStsDate_arr[1] + "/" + wsStsDate_arr[2];

                    // Picks the count column. FLX_RMS is used when the requested room type equals
                    // wsFlxiRmTy, otherwise FIX_RMS. Rows whose count is blank or '0' are
                    // excluded.
                    if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                        dv.RowFilter = "FLX_RMS <> '' AND FLX_RMS <> '0' AND STS_DT='" + wsStsDate + "'";
                    else
                        dv.RowFilter = "FIX_RMS <> '' AND FIX_RMS <> '0' AND STS_DT='" + wsStsDate + "'";
                    if (dv.Count > 0)
                    {
                        // cRooms is overwritten by the first matching row's count, so the
                        // passed-in value is not used when a row exists. A count that does not fit
                        // a short makes Convert.ToInt16 throw.
                        if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                            cRooms = Convert.ToInt16(dv[0]["FLX_RMS"]);
                        else
                            cRooms = Convert.ToInt16(dv[0]["FIX_RMS"]);

                        string wsField;
                        string wsValues;

                        cmdTran.Parameters.Clear();

                        wsField = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                        // Unlike the first overload, RES_RM_TY is added based on cTrnInd equal to
                        // "3", and the value is wsRmty.
                        if (cTrnInd.Trim() == "3")
                            wsField = wsField + ",RES_RM_TY";

                        if (wsOvrBlkBk == 1)
                            wsField = wsField + ",A_IND";

                        wsValues = ")values(" + fnAddSqlParam(cmdTran, crCompanyID) + ",'" + cRegBlockNo + "'," + fnAddSqlParam(cmdTran, csDate.wFormatDate(wsDate1, csDate.wDateFormat.MMDDYYYY, false)) + ","
                            + fnAddSqlParam(cmdTran, cRoomType) + "," + fnAddSqlParam(cmdTran, cTrnInd) + "," + fnAddSqlParam(cmdTran, cRoomReserveNo) + ",-" + cRooms;

                        if (cTrnInd.Trim() == "3")
                            wsValues = wsValues + "," + fnAddSqlParam(cmdTran, wsRmty);

                        if (wsOvrBlkBk == 1)
                            wsValues = wsValues + ",1";

                        wsValues = wsValues + ")";

                        cmdTran.CommandText = wsField + wsValues;
                        cmdTran.ExecuteNonQuery();
                        cmdTran.Parameters.Clear();
                    }
                    // The date advances on every pass, including nights that had no matching row.
                    wsDate1 = wsDate1.AddDays(1);
                    loopCounter++;
                }
                while (loopCounter <= differenceInDays.TotalDays);
                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog cDbLog = new ClsDataBaseLog();

                    cDbLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns one more than the stored Trn_Sno for the given company and transaction type. It
        /// returns 0 when no row exists, or when that sum is 0. It only reads the value. Nothing
        /// here stores the incremented serial back.
        /// </summary>
        private long FOTrnSno(string Trn_Type_Id, SqlCommand cmdTran,string strCommonCmpId)
        {
            long intFOTrnSno = 0;
            cmdTran.Parameters.Clear();
            // The type is matched without regard to case: the column is upper-cased in SQL, and
            // the argument is upper-cased and trimmed in C#. The NOLOCK hint reads without taking
            // shared locks.
            string sFoSno = " Select Trn_Sno  from FO_Trn_Type (NOLOCK) where Company_ID = " + fnAddSqlParam(cmdTran, strCommonCmpId) + " and  Upper(Trn_Ty_Id) = " +
            fnAddSqlParam(cmdTran, Trn_Type_Id.ToUpper().Trim());

            cmdTran.CommandText = sFoSno;
            // The adapter runs the query on the caller's command, so the read goes through that
            // command's connection and transaction.
            SqlDataAdapter da1 = new SqlDataAdapter(cmdTran);
            DataSet ds1 = new DataSet();
            da1.Fill(ds1);
            cmdTran.Parameters.Clear();

            //Get The FO Trn Serail Number
            if (ds1.Tables[0].Rows.Count != 0)
            {
                // Only the first row is used if several match.
                intFOTrnSno = Convert.ToInt64(ds1.Tables[0].Rows[0]["Trn_Sno"]);
                intFOTrnSno = intFOTrnSno + 1;
            }
            if (intFOTrnSno == 0)
            {
                return 0;
            }
            return Convert.ToInt64(intFOTrnSno.ToString());
        }
    }
}
