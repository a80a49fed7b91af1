/*
 * Inserts a reservation's guest detail row and walks date ranges to write room-position rows and
 * negative room-block rows, plus a narrative log row for any date where a room type's counted
 * rooms exceed its total. All SQL runs through the one SqlCommand the caller passes in, so every
 * statement shares that command's connection and any transaction attached to it. Inputs come
 * partly from parameters and partly from instance fields such as crCompanyID and the ws-prefixed
 * values. Apart from fnGetTime, each method clears the command's parameters before use and again
 * in finally, and on error fills LogErr, tries a database log, then throws a new Exception.
 */
using ChannelManagerLib;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingDEDGE
    {
        /// <summary>
        /// Builds one INSERT into Fo_Reserve_Det whose column list fStr and value list fVal grow
        /// together: each optional field appends a column name, a matching placeholder and the
        /// bound parameter, so those three must always be added in the same order. Sno is stored as
        /// Guest_Sno in text form. The method returns true once the insert runs; any failure is
        /// thrown, never returned as false.
        /// </summary>
        private bool CreateResDetail(int Sno, SqlCommand cmdTran)
        {
            string fStr = string.Empty;
            string fVal = string.Empty;
            string wSql = string.Empty;
            // Name formatting: last-first and default give "Last, First" and first-last gives
            // "First Last", so wsGlnm " Doe " with wsGfnm "Jan" becomes "Doe, Jan". For any other
            // DefaultNameInd, vGstNm keeps whatever value it already held.
            try
            {
                //vGstNM              
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                    vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    vGstNm = wsGfnm.Trim() + " " + wsGlnm.Trim();

                // The command is shared with the other methods, so parameters left from an earlier
                // statement are removed before this insert's parameters are added.
                cmdTran.Parameters.Clear();
                fStr = "Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM";

                // LEFT runs on the server and cuts the formatted name to its first 40 characters
                // before storing; a null company ID or name is bound as an empty string.
                fVal = "@Company_Id,@Reserve_No,@Guest_Sno,@Guest_Title_Id,LEFT(@Guest_NM,40)";
                cmdTran.Parameters.AddWithValue("@Company_Id", crCompanyID ?? "");
                cmdTran.Parameters.AddWithValue("@Reserve_No", wsPmrno.ToString());
                cmdTran.Parameters.AddWithValue("@Guest_Sno", Sno.ToString());
                cmdTran.Parameters.AddWithValue("@Guest_Title_Id", wsGtit.Trim());
                cmdTran.Parameters.AddWithValue("@Guest_NM", vGstNm ?? "");

                // The separate first and last name columns are added only for the same three name
                // forms that set vGstNm, and they are cut to 30 and 25 characters.
                if ((DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst) || (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast) || (DefaultNameInd == (int)clsCommonData.wNameForm.eDefault))
                {
                    fStr += ",C2_N1,C2_N2";
                    fVal = fVal + ",LEFT(@C2_N1,30),LEFT(@C2_N2,25)";
                    cmdTran.Parameters.AddWithValue("@C2_N1", wsGfnm ?? "");
                    cmdTran.Parameters.AddWithValue("@C2_N2", wsGlnm ?? "");
                }

                // G_Id is added only when wsPGid's text is not blank after trimming.
                if (wsPGid.ToString().Trim() != "")
                {
                    fStr += ",G_Id";
                    fVal = fVal + ",@G_Id";
                    cmdTran.Parameters.AddWithValue("@G_Id", wsPGid.ToString().Trim());
                }

                // When K2_IND is 2, a group of F_, H_ID, DF_ and AA_IND columns is added. Each
                // column is added only when its source is non-zero (numeric indicators) or not
                // exactly "" (strings). The same group is repeated for K2_IND 3 or 4 with more
                // columns after it; the two conditions exclude each other, so no column name is
                // added twice.
                if (K2_IND == 2)
                {
                    if (wsP_IND != 0)
                    {
                        fStr += ",F_IND";
                        fVal = fVal + ",@F_IND";
                        cmdTran.Parameters.AddWithValue("@F_IND", wsP_IND);
                    }

                    // A null field still passes the != "" test and is then bound as "" through the
                    // ?? fallback, so the column is written as an empty string rather than left
                    // out.
                    if (wsA_FL != "")
                    {
                        fStr += ",F_No";
                        fVal = fVal + ",@F_No";
                        cmdTran.Parameters.AddWithValue("@F_No", wsA_FL ?? "");
                    }

                    if (wsA_DT != "")
                    {
                        fStr += ",F_TM";
                        fVal = fVal + ",@F_TM";
                        // Date strings go through csDate.wFormatDate in the YY_MM_DD form before
                        // binding, and a null result is bound as "".
                        cmdTran.Parameters.AddWithValue("@F_TM", csDate.wFormatDate(wsA_DT, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    }


                    if (wsPT_TY != "")
                    {
                        fStr += ",F_TY";
                        fVal = fVal + ",@F_TY";
                        cmdTran.Parameters.AddWithValue("@F_TY", wsPT_TY ?? "");
                    }


                    if (wsP_DR != "")
                    {
                        fStr += ",H_ID";
                        fVal = fVal + ",@H_ID";
                        cmdTran.Parameters.AddWithValue("@H_ID", wsP_DR ?? "");
                    }


                    if (wsD_IND != 0)
                    {
                        fStr += ",DF_Ind";
                        fVal = fVal + ",@DF_Ind";
                        cmdTran.Parameters.AddWithValue("@DF_Ind", wsD_IND);
                    }


                    if (wsD_FL != "")
                    {
                        fStr += ",DF_No";
                        fVal = fVal + ",@DF_No";
                        cmdTran.Parameters.AddWithValue("@DF_No", wsD_FL ?? "");
                    }

                    if (wsD_DT != "")
                    {
                        fStr += ",DF_TM";
                        fVal = fVal + ",@DF_TM";
                        cmdTran.Parameters.AddWithValue("@DF_TM", csDate.wFormatDate(wsD_DT, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    }

                    if (wsDT_TY != "")
                    {
                        fStr += ",DF_TY";
                        fVal = fVal + ",@DF_TY";
                        cmdTran.Parameters.AddWithValue("@DF_TY", wsDT_TY ?? "");
                    }


                    if (wsD_DR != "")
                    {
                        fStr += ",AA_IND";
                        fVal = fVal + ",@AA_IND";
                        cmdTran.Parameters.AddWithValue("@AA_IND", wsD_DR ?? "");
                    }
                }

                // Gender is written only when Gend_Ind is 1 and wsGgend is not blank; the value is
                // bound untrimmed.
                if (Gend_Ind == 1)
                {
                    if (wsGgend.Trim() != "")
                    {
                        fStr += ",Gend_Id";
                        fVal = fVal + ",@Gend_Id";
                        cmdTran.Parameters.AddWithValue("@Gend_Id", wsGgend);
                    }
                }

                // RM_EX, AB_IND, F_AM and DF_AM are checked regardless of K2_IND.
                if ((wgRm_Ex != ""))
                {                   
                    fStr += ",RM_EX";
                    fVal = fVal + ",@RM_EX";
                    cmdTran.Parameters.AddWithValue("@RM_EX", wgRm_Ex ?? "");
                }

                // AB_IND is added only when wsInf_Ind equals 1, so the value it stores is always
                // 1.
                if (wsInf_Ind == 1)
                {
                    fStr += ",AB_IND";
                    fVal = fVal + ",@AB_IND";
                    cmdTran.Parameters.AddWithValue("@AB_IND", wsInf_Ind);
                }

                // The amounts are bound as the strings held in the fields and are not parsed here.
                if (wsA_Amt != "")
                {
                    fStr += ",F_AM";
                    fVal = fVal + ",@F_AM";
                    cmdTran.Parameters.AddWithValue("@F_AM", wsA_Amt ?? "");
                }


                if (wsD_Amt != "")
                {
                    fStr += ",DF_AM";
                    fVal = fVal + ",@DF_AM";
                    cmdTran.Parameters.AddWithValue("@DF_AM", wsD_Amt ?? "");
                }

                // For K2_IND 3 or 4, the same F_/DF_ group as K2_IND 2 comes first, then narration
                // and date pairs (SEC, TRNS, DSEC, DTRNS) and the P_ and D_ prefixed columns. Each
                // column is again included only when its field is not exactly "".
                if ((K2_IND == 3 || K2_IND == 4))
                {
                    if (wsP_IND != 0)
                    {
                        fStr += ",F_IND";
                        fVal = fVal + ",@F_IND";
                        cmdTran.Parameters.AddWithValue("@F_IND", wsP_IND);
                    }

                    if (wsA_FL != "")
                    {
                        fStr += ",F_No";
                        fVal = fVal + ",@F_No";
                        cmdTran.Parameters.AddWithValue("@F_No", wsA_FL ?? "");
                    }

                    if (wsA_DT != "")
                    {
                        fStr += ",F_TM";
                        fVal = fVal + ",@F_TM";
                        cmdTran.Parameters.AddWithValue("@F_TM", csDate.wFormatDate(wsA_DT, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    }


                    if (wsPT_TY != "")
                    {
                        fStr += ",F_TY";
                        fVal = fVal + ",@F_TY";
                        cmdTran.Parameters.AddWithValue("@F_TY", wsPT_TY ?? "");
                    }


                    if (wsP_DR != "")
                    {
                        fStr += ",H_ID";
                        fVal = fVal + ",@H_ID";
                        cmdTran.Parameters.AddWithValue("@H_ID", wsP_DR ?? "");
                    }


                    if (wsD_IND != 0)
                    {
                        fStr += ",DF_Ind";
                        fVal = fVal + ",@DF_Ind";
                        cmdTran.Parameters.AddWithValue("@DF_Ind", wsD_IND);
                    }


                    if (wsD_FL != "")
                    {
                        fStr += ",DF_No";
                        fVal = fVal + ",@DF_No";
                        cmdTran.Parameters.AddWithValue("@DF_No", wsD_FL ?? "");
                    }

                    if (wsD_DT != "")
                    {
                        fStr += ",DF_TM";
                        fVal = fVal + ",@DF_TM";
                        cmdTran.Parameters.AddWithValue("@DF_TM", csDate.wFormatDate(wsD_DT, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    }

                    if (wsDT_TY != "")
                    {
                        fStr += ",DF_TY";
                        fVal = fVal + ",@DF_TY";
                        cmdTran.Parameters.AddWithValue("@DF_TY", wsDT_TY ?? "");
                    }


                    if (wsD_DR != "")
                    {
                        fStr += ",AA_IND";
                        fVal = fVal + ",@AA_IND";
                        cmdTran.Parameters.AddWithValue("@AA_IND", wsD_DR ?? "");
                    }


                    // SEC_DT, TRNS_DT, DSEC_DT and DTRNS_DT are each formatted with YY_MM_DD in
                    // the same way as F_TM.
                    if (SECNAR != "")
                    {
                        fStr += ",SEC_NAR";
                        fVal = fVal + ",@SEC_NAR";
                        cmdTran.Parameters.AddWithValue("@SEC_NAR", SECNAR ?? "");
                    }


                    if (SECDT != "")
                    {
                        fStr += ",SEC_DT";
                        fVal = fVal + ",@SEC_DT";
                        cmdTran.Parameters.AddWithValue("@SEC_DT", csDate.wFormatDate(SECDT, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    }


                    if (TRNSNAR != "")
                    {
                        fStr += ",TRNS_NAR";
                        fVal = fVal + ",@TRNS_NAR";
                        cmdTran.Parameters.AddWithValue("@TRNS_NAR", TRNSNAR ?? "");
                    }


                    if (TRNSDT != "")
                    {
                        fStr += ",TRNS_DT";
                        fVal = fVal + ",@TRNS_DT";
                        cmdTran.Parameters.AddWithValue("@TRNS_DT", csDate.wFormatDate(TRNSDT, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    }


                    if (DSECNAR != "")
                    {
                        fStr += ",DSEC_NAR";
                        fVal = fVal + ",@DSEC_NAR";
                        cmdTran.Parameters.AddWithValue("@DSEC_NAR", DSECNAR ?? "");
                    }


                    if (DSECDT != "")
                    {
                        fStr += ",DSEC_DT";
                        fVal = fVal + ",@DSEC_DT";
                        cmdTran.Parameters.AddWithValue("@DSEC_DT", csDate.wFormatDate(DSECDT, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    }


                    if (DTRNSNAR != "")
                    {
                        fStr += ",DTRNS_NAR";
                        fVal = fVal + ",@DTRNS_NAR";
                        cmdTran.Parameters.AddWithValue("@DTRNS_NAR", DTRNSNAR ?? "");
                    }


                    if (DTRNSDT != "")
                    {
                        fStr += ",DTRNS_DT";
                        fVal = fVal + ",@DTRNS_DT";
                        cmdTran.Parameters.AddWithValue("@DTRNS_DT", csDate.wFormatDate(DTRNSDT, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    }


                    if (PTC != "")
                    {
                        fStr += ",P_T_C";
                        fVal = fVal + ",@P_T_C";
                        cmdTran.Parameters.AddWithValue("@P_T_C", PTC ?? "");
                    }


                    if (DTC != "")
                    {
                        fStr += ",D_T_C";
                        fVal = fVal + ",@D_T_C";
                        cmdTran.Parameters.AddWithValue("@D_T_C", DTC ?? "");
                    }


                    if (PCURID != "")
                    {
                        fStr += ",P_CUR_ID";
                        fVal = fVal + ",@P_CUR_ID";
                        cmdTran.Parameters.AddWithValue("@P_CUR_ID", PCURID ?? "");
                    }


                    if (PTRANSID != "")
                    {
                        fStr += ",P_TRANS_ID";
                        fVal = fVal + ",@P_TRANS_ID";
                        cmdTran.Parameters.AddWithValue("@P_TRANS_ID", PTRANSID ?? "");
                    }


                    if (PADLIND != "")
                    {
                        fStr += ",P_ADL_IND";
                        fVal = fVal + ",@P_ADL_IND";
                        cmdTran.Parameters.AddWithValue("@P_ADL_IND", PADLIND ?? "");
                    }


                    if (DCURID != "")
                    {
                        fStr += ",D_CUR_ID";
                        fVal = fVal + ",@D_CUR_ID";
                        cmdTran.Parameters.AddWithValue("@D_CUR_ID", DCURID ?? "");
                    }


                    if (DTRANSID != "")
                    {
                        fStr += ",D_TRANS_ID";
                        fVal = fVal + ",@D_TRANS_ID";
                        cmdTran.Parameters.AddWithValue("@D_TRANS_ID", DTRANSID ?? "");
                    }


                    if (DADLIND != "")
                    {
                        fStr += ",D_ADL_IND";
                        fVal = fVal + ",@D_ADL_IND";
                        cmdTran.Parameters.AddWithValue("@D_ADL_IND", DADLIND ?? "");
                    }


                    if (PTCCHD != "")
                    {
                        fStr += ",P_T_C_CHD";
                        fVal = fVal + ",@P_T_C_CHD";
                        cmdTran.Parameters.AddWithValue("@P_T_C_CHD", PTCCHD ?? "");
                    }


                    if (PDISCADL != "")
                    {
                        fStr += ",P_DISC_ADL";
                        fVal = fVal + ",@P_DISC_ADL";
                        cmdTran.Parameters.AddWithValue("@P_DISC_ADL", PDISCADL ?? "");
                    }


                    if (PDISCCHD != "")
                    {
                        fStr += ",P_DISC_CHD";
                        fVal = fVal + ",@P_DISC_CHD";
                        cmdTran.Parameters.AddWithValue("@P_DISC_CHD", PDISCCHD ?? "");
                    }


                    if (PDISCNAR != "")
                    {
                        fStr += ",P_DISC_NAR";
                        fVal = fVal + ",@P_DISC_NAR";
                        cmdTran.Parameters.AddWithValue("@P_DISC_NAR", PDISCNAR ?? "");
                    }


                    if (DTCCHD != "")
                    {
                        fStr += ",D_T_C_CHD";
                        fVal = fVal + ",@D_T_C_CHD";
                        cmdTran.Parameters.AddWithValue("@D_T_C_CHD", DTCCHD ?? "");
                    }


                    if (DDISCADL != "")
                    {
                        fStr += ",D_DISC_ADL";
                        fVal = fVal + ",@D_DISC_ADL";
                        cmdTran.Parameters.AddWithValue("@D_DISC_ADL", DDISCADL ?? "");
                    }


                    if (DDISCCHD != "")
                    {
                        fStr += ",D_DISC_CHD";
                        fVal = fVal + ",@D_DISC_CHD";
                        cmdTran.Parameters.AddWithValue("@D_DISC_CHD", DDISCCHD ?? "");
                    }


                    if (DDISCNAR != "")
                    {
                        fStr += ",D_DISC_NAR";
                        fVal = fVal + ",@D_DISC_NAR";
                        cmdTran.Parameters.AddWithValue("@D_DISC_NAR", DDISCNAR ?? "");
                    }


                    if (PTRANSNO != "")
                    {
                        fStr += ",P_TRANS_NO";
                        fVal = fVal + ",@P_TRANS_NO";
                        cmdTran.Parameters.AddWithValue("@P_TRANS_NO", PTRANSNO ?? "");
                    }


                    if (DTRANSNO != "")
                    {
                        fStr += ",D_TRANS_NO";
                        fVal = fVal + ",@D_TRANS_NO";
                        cmdTran.Parameters.AddWithValue("@D_TRANS_NO", DTRANSNO ?? "");
                    }
                }
                // Only fixed column names and placeholders are concatenated into the statement,
                // and every field value travels as a parameter. The result has the form "Insert
                // into
                // Fo_Reserve_Det(Company_Id,...,Guest_NM,C2_N1,C2_N2)values(@Company_Id,...)".
                wSql =
                    "Insert into Fo_Reserve_Det(" + fStr + ")" +
                       "values(" + fVal + ")";

                cmdTran.CommandText = wSql;
                // The affected-row count is ignored. Reaching return true only means the insert
                // raised no exception.
                cmdTran.ExecuteNonQuery();



                return true;
            }

            catch (Exception Ex)
            {
                // LogErr joins the message, inner exception, source, stack trace and target site,
                // separated by "<br>".
                LogErr = Ex.Message + "<br>" + Ex.InnerException + "<br>" + Ex.Source + "<br>" + Ex.StackTrace + "<br>" + Ex.TargetSite;
                // The database log is attempted in its own try, and a failure there is swallowed
                // so that the original error is the one that gets thrown.
                try
                {
                    CommonFunction.ClsDataBaseLog DBClass = new CommonFunction.ClsDataBaseLog();
                    DBClass.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception DBx)
                { }
                // The new Exception carries only the message and stack trace text. The original
                // exception type and InnerException are not attached.
                throw new Exception(Ex.Message + Ex.StackTrace);
            }
            finally
            {
                // Clearing in finally leaves the shared command without parameters, whether the
                // insert succeeded or threw.
                cmdTran.Parameters.Clear();
            }
        }

        /// <summary>
        /// For each date of a stay, this method compares the rooms counted in FO_ROOM_POS for
        /// cRoomType against that type's TOT_ROOMS and writes a narrative row to AAMST0M888 for a
        /// date where the count is higher. The check runs only when FO_CONTROL's T17_IND is 1;
        /// otherwise it returns true right after reading the control row. It returns false when no
        /// current date is found, or when strLogTy is "010" and an over-count date turns up;
        /// failures are thrown.
        /// </summary>
        private bool fnRoomPosLog(string cCompanyID, string cStatus, DateTime cFromDt,
                                      DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo,
                                      int cRegBlockNo, int cResSts, string strLogTy, SqlCommand cmdTran,
                                      CommonFunction.GreenwichMeanTime objGlobTime)
        {
            DateTime StrDt;
            DateTime cTbLD;
            SqlDataAdapter DAGetRm = new SqlDataAdapter();
            DataSet DSGetRm = new DataSet();
            string wSql, wTSell, wTSellD;
            int wRmTy, wRm;
            TimeSpan wDiff;
            int TotRooms, i;
            string strTimeZone, wVal, cTimestamp, tWhere;

            try
            {
                wTSell = "";
                wTSellD = "";
                wVal = "";
                wRmTy = 0;
                wRm = 0;
                tWhere = "";
                // The company's time zone is looked up first. cTimestamp is later concatenated
                // into the log INSERT as the LOG_TM value instead of being bound as a parameter,
                // and tWhere is only filled by reference.
                strTimeZone = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
                cTimestamp = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.wGMT_DateTime, strTimeZone, ref tWhere);

                // ISNULL makes missing flags read as 0. CUR_DT comes back as text in SQL Server
                // style 103 (dd/mm/yyyy) and is parsed by csDate.wFormatDate.
                wSql = "SELECT ISNULL(T17_IND,0) AS T17_IND,ISNULL(N6_IND,0) AS N6_IND, CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID=@COMPANY_ID";
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                cmdTran.CommandText = wSql;
                // The adapter wraps the shared command, so Fill runs this query with the
                // @COMPANY_ID just bound.
                DAGetRm = new System.Data.SqlClient.SqlDataAdapter(cmdTran);
                DAGetRm.Fill(DSGetRm);
                if (DSGetRm.Tables[0].Rows.Count != 0)
                {
                   
                    wTSell = DSGetRm.Tables[0].Rows[0]["T17_IND"].ToString();
                    wTSellD = DSGetRm.Tables[0].Rows[0]["N6_IND"].ToString();
                    wVal = DSGetRm.Tables[0].Rows[0]["CUR_DT"].ToString();
                }
                // wVal stays "" both when FO_CONTROL has no row for the company and when CUR_DT is
                // empty, and either case ends the method with false before any check.
                if (wVal != "")
                {
                    cTbLD = csDate.wFormatDate(wVal);
                }
                else
                { return false; }

                // The first date checked is the later of cFromDt and the control date. With
                // cFromDt on the 10th and CUR_DT on the 8th, the difference of 2 is positive, so
                // checking starts on the 10th; with cFromDt on the 6th the difference is -2 and
                // the 8th is used. Convert.ToInt32 rounds, so a gap of half a day or less counts
                // as zero and picks the control date.
                wDiff = cFromDt.Subtract(cTbLD);
                if (Convert.ToInt32(wDiff.TotalDays) > 0)
                {
                    StrDt = cFromDt;
                }
                else
                {
                    StrDt = cTbLD;
                }
                // wDiff is the stay length from cFromDt to cToDt. The do-while checks that many
                // consecutive dates from StrDt, with at least one pass: from the 10th to the 13th
                // it checks the 10th, 11th and 12th.
                wDiff = cToDt.Subtract(cFromDt);
                TotRooms = Convert.ToInt32(wDiff.TotalDays.ToString().Replace('-', ' '));
                i = 0;
                // The over-count check runs only when T17_IND reads exactly "1".
                if ((wTSell == "1"))
                {
                        do
                        {
                            cmdTran.Parameters.Clear();
                            cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                            cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", cRoomType ?? "");
                            wSql = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID";
                            cmdTran.CommandText = wSql;
                            // If FO_ROOM_TYPE has no row, ExecuteScalar returns null and
                            // Convert.ToInt32 turns it into 0, so the type counts as having no
                            // rooms.
                            wRmTy = Convert.ToInt32(cmdTran.ExecuteScalar());
                            // @STATUS_DT is added next to the @COMPANY_ID and @ROOM_TY_ID still
                            // bound from the first query, and the sum query reuses all three.
                            cmdTran.Parameters.AddWithValue("@STATUS_DT", csDate.wFormatDate(StrDt, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                            wSql = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID=@COMPANY_ID AND ROOM_TY_ID=@ROOM_TY_ID AND STATUS_DT=@STATUS_DT";
                            // When N6_IND is "1", 'R' rows count only if A_IND is 1; otherwise
                            // every 'R' row counts together with 'A', 'M' and 'B'. Rows with W_IND
                            // 1, or with IN_OUT_IND outside ' ' and 'I', are never counted.
                            if ((wTSellD == "1"))
                                wSql = wSql + " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                            else
                                wSql = wSql + " AND STATUS_IND IN ('A','M','B','R')";
                            wSql = wSql + " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                            cmdTran.CommandText = wSql;
                            // With GROUP BY, a date with no matching rows returns no row at all,
                            // and the null scalar converts to 0 rooms used.
                            wRm = Convert.ToInt32(cmdTran.ExecuteScalar());
                            // Example: TOT_ROOMS 20 against a summed 22 gives -2, so a log row is
                            // written. Both at 20 gives 0, and nothing is logged.
                            if ((wRmTy - wRm) < 0)
                            {

                                string Amt = "";
                                // The narrative is a comma-joined list in this order: wsReqTy,
                                // trimmed wsResty, the from, to and checked dates in DD_MM_YY
                                // form, then cRoomType, cStatus, cRegBlockNo, cRoomReserveNo,
                                // cRooms and cResSts.
                                Amt = wsReqTy + "," + wsResty.Trim() + "," + csDate.wFormatDate(cFromDt, csDate.wDateFormat.wDateFormat_DD_MM_YY)
                                    + "," + csDate.wFormatDate(cToDt, csDate.wDateFormat.wDateFormat_DD_MM_YY) + "," + csDate.wFormatDate(StrDt, csDate.wDateFormat.wDateFormat_DD_MM_YY)
                                    + "," + cRoomType + "," + cStatus + "," + cRegBlockNo + "," + cRoomReserveNo + "," + cRooms + "," + cResSts;

                                // The parameters are rebuilt for the log insert. CRSUserID is
                                // trimmed, so it must not be null when a log row is needed.
                                cmdTran.Parameters.Clear();
                                cmdTran.Parameters.AddWithValue("@COMPANY_ID", cCompanyID ?? "");
                                cmdTran.Parameters.AddWithValue("@LOG_TY", strLogTy ?? "");
                                cmdTran.Parameters.AddWithValue("@LOG_NAR", Amt.Trim());
                                cmdTran.Parameters.AddWithValue("@C_BY", CRSUserID.Trim());
                                wSql = "Insert into AAMST0M888(COMPANY_ID,LOG_TY,LOG_TM,LOG_NAR,C_BY) VALUES(@COMPANY_ID,@LOG_TY," + cTimestamp + ",@LOG_NAR,@C_BY)";
                                cmdTran.CommandText = wSql;
                                cmdTran.ExecuteNonQuery();
                                // With log type "010", the first over-count date ends the method
                                // with false. Any other type keeps checking the remaining dates
                                // and the method still returns true.
                                if (strLogTy == "010")
                                { return false; }
                              
                            }

                            StrDt = StrDt.AddDays(1);
                            i = i + 1;
                        }
                        while (i < wDiff.TotalDays);
                    }
                
                return true;
            }
            catch (Exception Ex)
            {
                // This uses the same error path as CreateResDetail: LogErr is filled, a database
                // log is attempted with its own failure swallowed, and a new Exception with
                // message and stack trace is thrown.
                LogErr = Ex.Message + "<br>" + Ex.InnerException + "<br>" + Ex.Source + "<br>" + Ex.StackTrace + "<br>" + Ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog DBClass = new CommonFunction.ClsDataBaseLog();
                    DBClass.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception DBx)
                { }
                throw new Exception(Ex.Message + Ex.StackTrace);
            }
            finally
            {
                cmdTran.Parameters.Clear();
            }
        }

        /// <summary>
        /// Writes one FO_ROOM_POS row per date, starting at the later of cFromDt and FO_CONTROL's
        /// current date and stopping before cToDt, with at least one row. Each row gets the next
        /// SR_NO for that reservation, date and room type. The first date uses cStartTm when it
        /// equals cFromDt; other dates run from 00.00 to 23.59. Returns false only when no current
        /// date is found, and throws on failure.
        /// </summary>
        private bool fnFORoomPosCreateAgnstBlkNew(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cWLInd, SqlCommand cmdTran)
        {
            DateTime StrDt = DateTime.Now;
            DateTime cTbLD = DateTime.Now;
            string StartTime = string.Empty;
            string EndTime = string.Empty;
            string wInOutInd = string.Empty;
            Int16 wTrnInd = 0;
            string wRoomRsvSrNo = string.Empty;
            Int16 wSrNo = 0;
            string wWlInd = string.Empty;
            string wSql;
            TimeSpan wDiff;
            int TotRooms, i;
            string wVal;
            Boolean Res = false;


            string DtQry=string.Empty;
            int IntRecVal;


            string ResultCont;
            try
            {
                // CUR_DT is read as text in style 111 (yyyy/mm/dd) and parsed with
                // Convert.ToDateTime. A missing row or a null CUR_DT becomes "" through
                // Convert.ToString, which leads to the false return.
                wSql = "SELECT CONVERT(VARCHAR, CUR_DT,111) FROM FO_CONTROL WHERE COMPANY_ID = @COMPANY_ID";
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@COMPANY_ID", cCompanyID.Trim());
                cmdTran.CommandText = wSql;
                wVal = Convert.ToString(cmdTran.ExecuteScalar());

                if (wVal != "")
                {
                    cTbLD = Convert.ToDateTime(wVal);
                }
                else
                { return false; }

                // The start date is chosen with the same rounding rule as fnRoomPosLog: a positive
                // whole-day gap keeps cFromDt, and otherwise the control date is used.
                wDiff = cFromDt.Subtract(cTbLD);
                if (Convert.ToInt32(wDiff.TotalDays) > 0)
                {
                    StrDt = cFromDt;
                }
                else
                {
                    StrDt = cTbLD;
                }

                DtQry = "";
                IntRecVal = 0;
                Hashtable HtTab;
                // Here the loop length is measured from StrDt to cToDt: a start on the 10th with
                // cToDt on the 13th writes rows for the 10th, 11th and 12th.
                wDiff = cToDt.Subtract(StrDt);
                TotRooms = Convert.ToInt32(wDiff.TotalDays.ToString().Replace('-', ' '));
                i = 0;
                do
                {
                    // The comparisons use the full date-and-time text of both values. EndTime
                    // takes cEndTm only on a pass where StrDt equals cToDt, which happens only in
                    // the single pass made when the range is empty.
                    if (cFromDt.ToString().Trim() != StrDt.ToString().Trim())
                        StartTime = "00:00";
                    else
                        StartTime = cStartTm.Trim();

                    if (cToDt.ToString().Trim() != StrDt.ToString().Trim())
                        EndTime = "23:59";
                    else
                        EndTime = cEndTm.Trim();


                    // A blank cTrnInd becomes 1. Otherwise Convert.ToInt16 parses it, so
                    // non-numeric text throws and goes through the catch below.
                    if (cTrnInd.Trim() != "")
                        wTrnInd = Convert.ToInt16(cTrnInd);
                    else
                        wTrnInd = 1;


                    // The colon is swapped for a dot, so "14:30" becomes "14.30". A blank start or
                    // end time falls back to fnGetTime's server time with the same swap.
                    if (StartTime.Trim() != "")
                        StartTime = StartTime.Replace(":", ".");
                    else
                        StartTime = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    if (EndTime.Trim() != "")
                        EndTime = EndTime.Replace(":", ".");
                    else
                        EndTime = fnGetTime(cmdTran).ToString().Replace(":", ".");

                    // The next serial is based on the highest Sr_No among status 'A', Trn_Ind 6
                    // rows for this company, date, room type and reservation.
                    wSql = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = @Company_Id "
                            + "And Status_Dt = @Status_Dt "
                            + "And Room_Ty_Id = @Room_Ty_Id And Status_Ind = 'A' And Room_Reserve_No = @Room_Reserve_No And Trn_Ind = 6";

                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@Company_Id", crCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@Status_Dt", csDate.wFormatDate(StrDt, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    cmdTran.Parameters.AddWithValue("@Room_Ty_Id", cRoomType.Trim());
                    cmdTran.Parameters.AddWithValue("@Room_Reserve_No", cRoomReserveNo.Trim());
                    cmdTran.CommandText = wSql;
                    wRoomRsvSrNo = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();
                    // When no earlier row exists, the scalar is null and Convert.ToString gives
                    // "", which is treated as 0, so the first serial is 1; an existing 4 gives 5.
                    // Convert.ToInt16 caps the serial at 32767.
                    if (wRoomRsvSrNo.Trim() == "")
                        wRoomRsvSrNo = "0";

                    wRoomRsvSrNo = Convert.ToString(Convert.ToInt16(wRoomRsvSrNo) + 1);

                    if (wRoomRsvSrNo.Trim() != "")
                        wSrNo = Convert.ToInt16(wRoomRsvSrNo);
                    else
                        wSrNo = 0;

                    // cWLInd codes are remapped: "7" becomes "1", "6" becomes "2" and "5" becomes
                    // blank, while other values pass through. Because cWLInd itself is
                    // overwritten, the mapped value carries into later passes, where "1", "2" and
                    // blank stay unchanged.
                    if (cWLInd == "7") 
                    {
                        cWLInd = "1";
                    }
                    if (cWLInd == "6") 
                    {
                        cWLInd = "2";
                    }
                    if (cWLInd == "5") 
                    {
                        cWLInd = "";
                    }

                    // A blank value becomes the marker "NULL", which is bound as DBNull.Value
                    // below.
                    if (cWLInd.Trim() != "")
                        wWlInd = cWLInd.ToString();
                    else
                        wWlInd = "NULL";

                    // IN_OUT_IND receives wInOutInd, which stays an empty string for the whole
                    // loop.
                    wSql = "INSERT INTO FO_ROOM_POS(COMPANY_ID,STATUS_DT,ROOM_TY_ID,STATUS_IND,ROOM_RESERVE_NO,ROOMS,TRN_IND,IN_OUT_IND,REG_BLOCK_NO,START_TM,END_TM,SR_NO,W_IND) "
                            + "VALUES(@COMPANY_ID,@STATUS_DT,@ROOM_TY_ID,@STATUS_IND,@ROOM_RESERVE_NO,@ROOMS,@TRN_IND,@IN_OUT_IND,@REG_BLOCK_NO,@START_TM,@END_TM,@SR_NO,@W_IND)";

                    cmdTran.Parameters.Clear();
                    cmdTran.Parameters.AddWithValue("@COMPANY_ID", cCompanyID ?? "");
                    cmdTran.Parameters.AddWithValue("@STATUS_DT", csDate.wFormatDate(StrDt, csDate.wDateFormat.wDateFormat_YY_MM_DD) ?? "");
                    cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", cRoomType.Trim());
                    cmdTran.Parameters.AddWithValue("@STATUS_IND", cStatus.Trim());
                    cmdTran.Parameters.AddWithValue("@ROOM_RESERVE_NO", cRoomReserveNo.Trim());
                    // ROOMS stores cRooms as given here, whereas the block-position inserts store
                    // a negated count.
                    cmdTran.Parameters.AddWithValue("@ROOMS", cRooms);
                    cmdTran.Parameters.AddWithValue("@TRN_IND", wTrnInd);
                    cmdTran.Parameters.AddWithValue("@IN_OUT_IND", wInOutInd ?? "");
                    cmdTran.Parameters.AddWithValue("@REG_BLOCK_NO", cRegBlockNo);
                    cmdTran.Parameters.AddWithValue("@START_TM", StartTime);
                    cmdTran.Parameters.AddWithValue("@END_TM", EndTime);
                    cmdTran.Parameters.AddWithValue("@SR_NO", wSrNo);
                    cmdTran.Parameters.AddWithValue("@W_IND", wWlInd == "NULL" ? (object)DBNull.Value : wWlInd);
                    cmdTran.CommandText = wSql;
                    cmdTran.ExecuteNonQuery();
                    cmdTran.Parameters.Clear();

                    // The date, a running row count and the loop counter all advance once per
                    // inserted row.
                    StrDt = StrDt.AddDays(1);
                    IntRecVal = IntRecVal + 1;
                    i = i + 1;


                }

                while (i < wDiff.TotalDays);

                return true;
            }
            catch (Exception Ex)
            {
                // This uses the same error path as CreateResDetail: LogErr, an attempted database
                // log whose own failure is ignored, and a new Exception thrown.
                LogErr = Ex.Message + "<br>" + Ex.InnerException + "<br>" + Ex.Source + "<br>" + Ex.StackTrace + "<br>" + Ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog DBClass = new CommonFunction.ClsDataBaseLog();
                    DBClass.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception DBx)
                { }
                throw new Exception(Ex.Message + Ex.StackTrace);
            }
            finally
            {
                cmdTran.Parameters.Clear();
            }
        }

        /// <summary>
        /// Writes negated room counts into FO_RM_BLK_POS for each date from cFromDt up to the day
        /// before cToDt, or only cFromDt when the two dates are equal. Each date's count comes from
        /// dtBlkPos rather than from cRooms. A date gets a row only when dtBlkPos has a non-empty,
        /// non-"0" FLX_RMS (when cRoomType matches wsFlxiRmTy) or FIX_RMS for it; other dates are
        /// skipped. Returns true or throws.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, DataTable dtBlkPos, SqlCommand cmdTran)
        {
            bool Res = false;
            DateTime StrDt, dtSTSD;
            string wSql = string.Empty;
            string StartTime = string.Empty;
            string EndTime = string.Empty;
            string wInOutInd = string.Empty;
            Int16 wTrnInd = 0;
            string wRoomRsvSrNo = string.Empty;
            string TimeZone = string.Empty;
            Int16 wSrNo = 0;
            string wWlInd = string.Empty;

            StrDt = cFromDt;

            // Moving cToDt back one day makes the inclusive loop below stop before the original
            // end date.
            if (cToDt > cFromDt)
            {
                cToDt = cToDt.AddDays(-1);
            }

            int CurrBlkCnt;
            CurrBlkCnt = cRooms;

            try
            {
                TimeSpan wDiff;
                Int32 TotRooms, i;
                wDiff = cToDt.Subtract(cFromDt);
                TotRooms = Convert.ToInt32(wDiff.TotalDays.ToString().Replace('-', ' '));
                i = 0;

                // DefaultView is the table's own shared view, so setting RowFilter here also
                // changes what other code sees through dtBlkPos.DefaultView.
                DataView DvROOMPOS = dtBlkPos.DefaultView;


                do
                {
                    // The date is formatted as YY_MM_DD with the false flag, split on '/' or '-',
                    // and its first two parts are zero-padded (a part "3" becomes "03") before
                    // being rejoined with '/' to form the text compared with STS_DT.
                    string WD = csDate.wFormatDate(StrDt, csDate.wDateFormat.wDateFormat_YY_MM_DD, false);
                    string[] getWD = null;
                    if (WD.Contains("/"))
                    {
                        getWD = WD.Split('/');
                    }
                    else if (WD.Contains("-"))
                    {
                        getWD = WD.Split('-');
                    }
                    if (getWD[0].Length == 1)
                        getWD[0] = "0" + getWD[0];

                    if (getWD[1].Length == 1)
                        getWD[1] = "0" + getWD[1];
                    WD = getWD[0] + '/' + getWD[1] + '/' + getWD[2];

                    // The filter compares STS_DT as text and rejects FLX_RMS or FIX_RMS values
                    // that are '' or '0'.
                    if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                        DvROOMPOS.RowFilter = "FLX_RMS <> '' AND FLX_RMS <> '0' AND STS_DT='" + WD + "'";


                    else
                        DvROOMPOS.RowFilter = "FIX_RMS <> '' AND FIX_RMS <> '0' AND STS_DT='" + WD + "'";

                    // The first matching row supplies the count and overwrites cRooms, so the
                    // cRooms argument itself never reaches the insert.
                    if (DvROOMPOS.Count != 0)
                    {
                        if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                            cRooms = Convert.ToInt16(DvROOMPOS[0]["FLX_RMS"]);
                        else
                            cRooms = Convert.ToInt16(DvROOMPOS[0]["FIX_RMS"]);

                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", crCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@RM_BLK_NO", cRegBlockNo.ToString());
                        // STATUS_DT is bound as a DateTime here, while the other overload binds
                        // formatted text.
                        cmdTran.Parameters.AddWithValue("@STATUS_DT", StrDt);
                        cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", cRoomType ?? "");
                        cmdTran.Parameters.AddWithValue("@TRN_TYPE", cTrnInd ?? "");
                        cmdTran.Parameters.AddWithValue("@RES_NO", cRoomReserveNo ?? "");

                        // The column list and the VALUES list are extended by the same two
                        // conditions in the same order, and they must stay in step.
                        wSql = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                        // RES_RM_TY, taken from wsRmty, is added only when cTrnInd trims to "3".
                        if (cTrnInd.Trim() == "3")
                        {
                            wSql = wSql + ",RES_RM_TY";
                        }
                        // When wsOvrBlkBk is 1, A_IND is set to the literal 1.
                        if (wsOvrBlkBk == 1)
                        {
                            wSql = wSql + ",A_IND";
                        }

                        // The room count is concatenated as a negative literal, so 3 becomes "-3".
                        // cRooms is an Int16, so only a number enters the SQL text.
                        wSql = wSql + ")values(@COMPANY_ID,@RM_BLK_NO,@STATUS_DT,@ROOM_TY_ID,@TRN_TYPE,@RES_NO,-" + cRooms;

                        if (cTrnInd.Trim() == "3")
                        {
                            wSql = wSql + ",@RES_RM_TY";
                            cmdTran.Parameters.AddWithValue("@RES_RM_TY", wsRmty ?? "");
                        }
                        if (wsOvrBlkBk == 1)
                        {
                            //wResIND added for denote the checkin from the reservation of block;
                            wSql = wSql + ",1";
                        }

                        wSql = wSql + ")";

                        cmdTran.CommandText = wSql;
                        cmdTran.ExecuteNonQuery();
                    }
                    // The loop condition is inclusive: from the 10th with the end moved back to
                    // the 12th, wDiff is 2 and i runs 0, 1 and 2.
                    StrDt = StrDt.AddDays(1);
                    i = i + 1;
                }

                while (i <= wDiff.TotalDays);
                return true;
            }
            catch (Exception Ex)
            {
                // This uses the same error path as CreateResDetail: LogErr, a best-effort database
                // log, and a new Exception thrown.
                LogErr = Ex.Message + "<br>" + Ex.InnerException + "<br>" + Ex.Source + "<br>" + Ex.StackTrace + "<br>" + Ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog DBClass = new CommonFunction.ClsDataBaseLog();
                    DBClass.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception DBx)
                { }
                throw new Exception(Ex.Message + Ex.StackTrace);
            }
            finally
            {
                cmdTran.Parameters.Clear();
            }
        }

        /// <summary>
        /// Gets the current time for the company's time zone. GreenwichMeanTime supplies a SQL
        /// expression, "SELECT &lt;expression&gt;" runs on the shared command, and the last three
        /// characters of the text are dropped, so a result "14:30:15" would become "14:30". It
        /// replaces CommandText but leaves existing parameters in place. A result shorter than
        /// three characters makes Remove throw, and that error reaches the caller's catch.
        /// </summary>
        string fnGetTime(SqlCommand cmdTran)
        {
            CommonFunction.GreenwichMeanTime objGlobTime = new CommonFunction.GreenwichMeanTime();
            string tstTimeZone = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
            string tWhere = "";
            string tstTime = objGlobTime.fnGetGMT((CommonFunction.GreenwichMeanTime.wGMT.wGMT_Time), tstTimeZone, ref tWhere);
            cmdTran.CommandText = "SELECT " + tstTime + "";
            string ResultTime = Convert.ToString(cmdTran.ExecuteScalar());
            ResultTime = ResultTime.Remove(ResultTime.Length - 3);
            return ResultTime;

        }

        /// <summary>
        /// Uses the same date range and insert shape as the overload taking dtBlkPos, but every
        /// date gets a row carrying the same negated cRooms, with no lookup and no skipping.
        /// RES_RM_TY is added whenever wsFlxiRmTy is not blank rather than when cTrnInd is "3", and
        /// STATUS_DT is bound as YY_MM_DD text. Returns true or throws.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, Int16 cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, SqlCommand cmdTran)
        {
            bool Res = false;
            DateTime StrDt, dtSTSD;
            string wSql = string.Empty;
            string StartTime = string.Empty;
            string EndTime = string.Empty;
            string wInOutInd = string.Empty;
            Int16 wTrnInd = 0;
            string wRoomRsvSrNo = string.Empty;
            string TimeZone = string.Empty;
            Int16 wSrNo = 0;
            string wWlInd = string.Empty;

            StrDt = cFromDt;

            // The end date is moved back one day when it is after the start, so from the 10th to
            // the 11th writes only the 10th, and equal dates also write one row.
            if (cToDt > cFromDt)
            {
                cToDt = cToDt.AddDays(-1);
            }

            int CurrBlkCnt;
            CurrBlkCnt = cRooms;

            try
            {
                TimeSpan wDiff;
                Int32 TotRooms, i;

                wDiff = cToDt.Subtract(cFromDt);
                TotRooms = Convert.ToInt32(wDiff.TotalDays.ToString().Replace('-', ' '));
                i = 0;

                do
                {
                        cmdTran.Parameters.Clear();
                        cmdTran.Parameters.AddWithValue("@COMPANY_ID", cCompanyID ?? "");
                        cmdTran.Parameters.AddWithValue("@RM_BLK_NO", cRegBlockNo.ToString());
                        cmdTran.Parameters.AddWithValue("@STATUS_DT", csDate.wFormatDate(StrDt, csDate.wDateFormat.wDateFormat_YY_MM_DD, false) ?? "");
                        cmdTran.Parameters.AddWithValue("@ROOM_TY_ID", cRoomType ?? "");
                        cmdTran.Parameters.AddWithValue("@TRN_TYPE", cTrnInd ?? "");
                        cmdTran.Parameters.AddWithValue("@RES_NO", cRoomReserveNo ?? "");

                        wSql = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                        // The two column conditions here are repeated for the VALUES list below,
                        // in the same order, so column and value positions line up.
                        if (wsFlxiRmTy.Trim() != "")
                        {
                            wSql = wSql + ",RES_RM_TY";
                        }
                        if (wsOvrBlkBk == 1)
                        {
                            wSql = wSql + ",A_IND";
                        }

                        // The count is written as a negative literal, so 2 rooms are stored as -2.
                        wSql = wSql + ")values(@COMPANY_ID,@RM_BLK_NO,@STATUS_DT,@ROOM_TY_ID,@TRN_TYPE,@RES_NO,-" + cRooms;

                        if (wsFlxiRmTy.Trim() != "")
                        {
                            wSql = wSql + ",@RES_RM_TY";
                            cmdTran.Parameters.AddWithValue("@RES_RM_TY", wsRmty ?? "");
                        }
                        if (wsOvrBlkBk == 1)
                        {
                            //wResIND added for denote the checkin from the reservation of block;
                            wSql = wSql + ",1";
                        }

                        wSql = wSql + ")";

                        cmdTran.CommandText = wSql;
                        cmdTran.ExecuteNonQuery();
                    
                    // The loop condition is inclusive, so i runs from 0 up to and including
                    // wDiff's whole days after the end-date adjustment.
                    StrDt = StrDt.AddDays(1);
                    i = i + 1;
                }

                while (i <= wDiff.TotalDays);
                return true;
            }
            catch (Exception Ex)
            {
                // This uses the same error path as CreateResDetail: LogErr, a best-effort database
                // log, and a new Exception thrown.
                LogErr = Ex.Message + "<br>" + Ex.InnerException + "<br>" + Ex.Source + "<br>" + Ex.StackTrace + "<br>" + Ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog DBClass = new CommonFunction.ClsDataBaseLog();
                    DBClass.fnCreateLogtoDB(Ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception DBx)
                { }
                throw new Exception(Ex.Message + Ex.StackTrace);
            }
            finally
            {
                cmdTran.Parameters.Clear();
            }
        }

    }
}
