/*
 * Writes a reservation's guest detail row and its room inventory rows through a SqlCommand
 * supplied by the caller, and checks room-type occupancy one day at a time. CreateResDetail builds
 * one Fo_Reserve_Det insert from class fields. fnRoomPosLog writes an audit row for each day where
 * the rooms already positioned exceed a room type's total. fnFORoomPosCreateAgnstBlkNew batches
 * one FO_ROOM_POS row per day, and the two fnRoomBlockPosCreate overloads write negative room
 * counts into FO_RM_BLK_POS, one row per night. Most values are bound through fnAddParam, which
 * names parameters by the command's current parameter count, so statements are built only after
 * Parameters.Clear. Each method with a catch block stores error details in LogErr, tries to log
 * them to the database, and throws a new Exception.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using System.Collections.Generic;
namespace ChannelManagerLib
{
    public partial class clsBookingSTM
    {
        /// <summary>
        /// Inserts one Fo_Reserve_Det row. Sno becomes Guest_Sno, and every other value comes from
        /// class fields. The method returns true on success; any failure is rethrown rather than
        /// returned as false.
        /// </summary>
        private bool CreateResDetail(int Sno, SqlCommand cmdTran)
        {
            // vColList and vValList grow together, and every column appended to one needs exactly
            // one value at the same position in the other. Otherwise the INSERT fails with a
            // column or value count mismatch.
            string vColList = string.Empty;
            string vValList = string.Empty;
            string sSql;

            try
            {
                // Builds the display name. DefaultNameInd 0 or 1 gives "Last, First" and 2 gives
                // "First Last", both from trimmed parts. Example: wsGlnm "Smith " and wsGfnm "
                // Ann" give "Smith, Ann" or "Ann Smith". Any other indicator value leaves vGstNm
                // as it already was.
                if (DefaultNameInd == 1 || DefaultNameInd == 0) vGstNm = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                else if (DefaultNameInd == 2) vGstNm = wsGfnm.Trim() + " " + wsGlnm.Trim();

                // fnAddParam names parameters by count, so leftovers from an earlier statement
                // would shift the names and bind stale values.
                cmdTran.Parameters.Clear();
                vColList = "Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM";
                // Values are placeholders like @p0, not literals. LEFT(...,40) cuts the full name
                // to 40 characters on the server, not in C#.
                vValList = fnAddParam(cmdTran, crCompanyID) + "," + fnAddParam(cmdTran, wsPmrno.ToString()) + "," + fnAddParam(cmdTran, Sno.ToString()) + "," + fnAddParam(cmdTran, wsGtit.Trim()) + ",LEFT(" + fnAddParam(cmdTran, vGstNm) + ",40)";

                // The untrimmed first and last names are stored separately, cut to 30 and 25
                // characters, only for indicator values 0 to 2.
                if (DefaultNameInd == 1 || DefaultNameInd == 2 || DefaultNameInd == 0)
                {
                    vColList = vColList + ",C2_N1,C2_N2";
                    vValList = vValList + ",LEFT(" + fnAddParam(cmdTran, wsGfnm) + ",30),LEFT(" + fnAddParam(cmdTran, wsGlnm) + ",25)";
                }

                // G_Id is included only when the text form of wsPGid is not blank.
                if (wsPGid.ToString().Trim() != "")
                {
                    vColList = vColList + ",G_Id";
                    vValList = vValList + "," + fnAddParam(cmdTran, wsPGid.ToString().Trim());
                }

                // Under K2_IND 2 each optional column is added only when its field is non-empty
                // (strings) or non-zero (the indicators). The same group is repeated in the K2_IND
                // 3 or 4 block, and K2_IND cannot match both, so no column is ever listed twice.
                if (K2_IND == 2)
                {
                    if (wsP_IND != 0)
                    {
                        vColList = vColList + ",F_IND";
                        // The indicator is written into the SQL text as a number instead of
                        // through a parameter.
                        vValList = vValList + "," + wsP_IND;
                    }
                    if (wsA_FL != "")
                    {
                        vColList = vColList + ",F_No";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsA_FL);
                    }
                    if (wsA_DT != "")
                    {
                        vColList = vColList + ",F_TM";
                        // Date fields are reformatted with wFormatDate to the DF_YMD form before
                        // binding, so the bound value is text in that layout.
                        vValList = vValList + "," + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(wsA_DT, wsInit.csDate.wDateFormat.DF_YMD));
                    }
                    if (wsPT_TY != "")
                    {
                        vColList = vColList + ",F_TY";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsPT_TY);
                    }
                    if (wsP_DR != "")
                    {
                        vColList = vColList + ",H_ID";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsP_DR);
                    }
                    if (wsD_IND != 0)
                    {
                        vColList = vColList + ",DF_Ind";
                        vValList = vValList + "," + wsD_IND;
                    }
                    if (wsD_FL != "")
                    {
                        vColList = vColList + ",DF_No";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsD_FL);
                    }
                    if (wsD_DT != "")
                    {
                        vColList = vColList + ",DF_TM";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(wsD_DT, wsInit.csDate.wDateFormat.DF_YMD));
                    }
                    if (wsDT_TY != "")
                    {
                        vColList = vColList + ",DF_TY";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsDT_TY);
                    }
                    if (wsD_DR != "")
                    {
                        vColList = vColList + ",AA_IND";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsD_DR);
                    }
                }

                // Gender is written only when Gend_Ind is 1 and wsGgend is not blank.
                if (Gend_Ind == 1)
                {
                    if (wsGgend.Trim() != "")
                    {
                        vColList = vColList + ",Gend_Id";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsGgend);
                    }
                }

                if (wgRm_Ex != "")
                {
                    vColList = vColList + ",RM_EX";
                    vValList = vValList + "," + fnAddParam(cmdTran, wgRm_Ex);
                }

                // Only the value 1 is ever written here, inline as a literal.
                if (wsInf_Ind == 1)
                {
                    vColList = vColList + ",AB_IND";
                    vValList = vValList + "," + wsInf_Ind;
                }


                // The two amount columns are added whatever K2_IND is.
                if (wsA_Amt != "")
                {
                    vColList = vColList + ",F_AM";
                    vValList = vValList + "," + fnAddParam(cmdTran, wsA_Amt);
                }

                if (wsD_Amt != "")
                {
                    vColList = vColList + ",DF_AM";
                    vValList = vValList + "," + fnAddParam(cmdTran, wsD_Amt);
                }

                // K2_IND 3 or 4 adds the same columns as the K2_IND 2 block, plus the pairs of
                // narrative and date columns and the currency, transfer and discount columns that
                // follow.
                if (K2_IND == 3 || K2_IND == 4)
                {
                    if (wsP_IND != 0)
                    {
                        vColList = vColList + ",F_IND";
                        vValList = vValList + "," + wsP_IND;
                    }
                    if (wsA_FL != "")
                    {
                        vColList = vColList + ",F_No";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsA_FL);
                    }
                    if (wsA_DT != "")
                    {
                        vColList = vColList + ",F_TM";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(wsA_DT, wsInit.csDate.wDateFormat.DF_YMD));
                    }
                    if (wsPT_TY != "")
                    {
                        vColList = vColList + ",F_TY";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsPT_TY);
                    }
                    if (wsP_DR != "")
                    {
                        vColList = vColList + ",H_ID";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsP_DR);
                    }
                    if (wsD_IND != 0)
                    {
                        vColList = vColList + ",DF_Ind";
                        vValList = vValList + "," + wsD_IND;
                    }
                    if (wsD_FL != "")
                    {
                        vColList = vColList + ",DF_No";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsD_FL);
                    }
                    if (wsD_DT != "")
                    {
                        vColList = vColList + ",DF_TM";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(wsD_DT, wsInit.csDate.wDateFormat.DF_YMD));
                    }
                    if (wsDT_TY != "")
                    {
                        vColList = vColList + ",DF_TY";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsDT_TY);
                    }
                    if (wsD_DR != "")
                    {
                        vColList = vColList + ",AA_IND";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsD_DR);
                    }
                    // Each narrative text is added on its own; each matching date is reformatted
                    // to DF_YMD, like the other dates.
                    if (SECNAR != "")
                    {
                        vColList = vColList + ",SEC_NAR";
                        vValList = vValList + "," + fnAddParam(cmdTran, SECNAR);
                    }
                    if (SECDT != "")
                    {
                        vColList = vColList + ",SEC_DT";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(SECDT, wsInit.csDate.wDateFormat.DF_YMD));
                    }
                    if (TRNSNAR != "")
                    {
                        vColList = vColList + ",TRNS_NAR";
                        vValList = vValList + "," + fnAddParam(cmdTran, TRNSNAR);
                    }
                    if (TRNSDT != "")
                    {
                        vColList = vColList + ",TRNS_DT";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(TRNSDT, wsInit.csDate.wDateFormat.DF_YMD));
                    }
                    if (DSECNAR != "")
                    {
                        vColList = vColList + ",DSEC_NAR";
                        vValList = vValList + "," + fnAddParam(cmdTran, DSECNAR);
                    }
                    if (DSECDT != "")
                    {
                        vColList = vColList + ",DSEC_DT";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(DSECDT, wsInit.csDate.wDateFormat.DF_YMD));
                    }
                    if (DTRNSNAR != "")
                    {
                        vColList = vColList + ",DTRNS_NAR";
                        vValList = vValList + "," + fnAddParam(cmdTran, DTRNSNAR);
                    }
                    if (DTRNSDT != "")
                    {
                        vColList = vColList + ",DTRNS_DT";
                        vValList = vValList + "," + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(DTRNSDT, wsInit.csDate.wDateFormat.DF_YMD));
                    }
                    if (PTC != "")
                    {
                        vColList = vColList + ",P_T_C";
                        vValList = vValList + "," + fnAddParam(cmdTran, PTC);
                    }
                    if (DTC != "")
                    {
                        vColList = vColList + ",D_T_C";
                        vValList = vValList + "," + fnAddParam(cmdTran, DTC);
                    }
                    if (PCURID != "")
                    {
                        vColList = vColList + ",P_CUR_ID";
                        vValList = vValList + "," + fnAddParam(cmdTran, PCURID);
                    }
                    if (PTRANSID != "")
                    {
                        vColList = vColList + ",P_TRANS_ID";
                        vValList = vValList + "," + fnAddParam(cmdTran, PTRANSID);
                    }
                    if (PADLIND != "")
                    {
                        vColList = vColList + ",P_ADL_IND";
                        vValList = vValList + "," + fnAddParam(cmdTran, PADLIND);
                    }
                    if (DCURID != "")
                    {
                        vColList = vColList + ",D_CUR_ID";
                        vValList = vValList + "," + fnAddParam(cmdTran, DCURID);
                    }
                    if (DTRANSID != "")
                    {
                        vColList = vColList + ",D_TRANS_ID";
                        vValList = vValList + "," + fnAddParam(cmdTran, DTRANSID);
                    }
                    if (DADLIND != "")
                    {
                        vColList = vColList + ",D_ADL_IND";
                        vValList = vValList + "," + fnAddParam(cmdTran, DADLIND);
                    }
                    if (PTCCHD != "")
                    {
                        vColList = vColList + ",P_T_C_CHD";
                        vValList = vValList + "," + fnAddParam(cmdTran, PTCCHD);
                    }
                    if (PDISCADL != "")
                    {
                        vColList = vColList + ",P_DISC_ADL";
                        vValList = vValList + "," + fnAddParam(cmdTran, PDISCADL);
                    }
                    if (PDISCCHD != "")
                    {
                        vColList = vColList + ",P_DISC_CHD";
                        vValList = vValList + "," + fnAddParam(cmdTran, PDISCCHD);
                    }
                    if (PDISCNAR != "")
                    {
                        vColList = vColList + ",P_DISC_NAR";
                        vValList = vValList + "," + fnAddParam(cmdTran, PDISCNAR);
                    }
                    if (DTCCHD != "")
                    {
                        vColList = vColList + ",D_T_C_CHD";
                        vValList = vValList + "," + fnAddParam(cmdTran, DTCCHD);
                    }
                    if (DDISCADL != "")
                    {
                        vColList = vColList + ",D_DISC_ADL";
                        vValList = vValList + "," + fnAddParam(cmdTran, DDISCADL);
                    }
                    if (DDISCCHD != "")
                    {
                        vColList = vColList + ",D_DISC_CHD";
                        vValList = vValList + "," + fnAddParam(cmdTran, DDISCCHD);
                    }
                    if (DDISCNAR != "")
                    {
                        vColList = vColList + ",D_DISC_NAR";
                        vValList = vValList + "," + fnAddParam(cmdTran, DDISCNAR);
                    }
                    if (PTRANSNO != "")
                    {
                        vColList = vColList + ",P_TRANS_NO";
                        vValList = vValList + "," + fnAddParam(cmdTran, PTRANSNO);
                    }
                    if (DTRANSNO != "")
                    {
                        vColList = vColList + ",D_TRANS_NO";
                        vValList = vValList + "," + fnAddParam(cmdTran, DTRANSNO);
                    }
                }

                // Example with only the base fields and DefaultNameInd 2: Insert into
                // Fo_Reserve_Det(Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM,C2_N1,C2_N2)values(@p0,@p1,@p2,@p3,LEFT(@p4,40),LEFT(@p5,30),LEFT(@p6,25)).
                sSql = "Insert into Fo_Reserve_Det(" + vColList + ")values(" + vValList + ")";

                cmdTran.CommandText = sSql;
                // Runs under whatever connection and transaction cmdTran already carries.
                // Parameters are cleared afterwards so the next statement starts again at @p0.
                cmdTran.ExecuteNonQuery();
                cmdTran.Parameters.Clear();
                return true;
            }
            catch (Exception ex)
            {
                // The caller receives a plain Exception whose message joins the original message
                // and stack trace. The original exception type is not passed on. Any failure while
                // logging to the database is swallowed, so the rethrow always happens.
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog objErrLog = new CommonFunction.ClsDataBaseLog();
                    objErrLog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex1) { }
                throw new Exception(ex.Message + ex.StackTrace);
            }

        }

        /// <summary>
        /// Checks each day of a stay against a room type's total rooms and writes an audit row for
        /// every overbooked day. cStatus, cRooms, cRegBlockNo, cRoomReserveNo and cResSts appear
        /// only in the audit text, and cCompanyID is used only for the audit insert; the lookups
        /// use the crCompanyID field. Returns false when FO_CONTROL has no current date, or when
        /// strLogTy is "010" and a day is overbooked; otherwise returns true.
        /// </summary>
        private bool fnRoomPosLog(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, int cRegBlockNo, int cResSts, string strLogTy, SqlCommand cmdTran, CommonFunction.GreenwichMeanTime objGlobTime)
        {
            try
            {

                SqlDataAdapter objAdapt = new SqlDataAdapter();
                DataSet objDataSet = new DataSet();
                string strAA_ChkAcc = "";
                string strN6_IND = "";
                string strCurDt = "";
                string strQuery;

                System.TimeSpan timeDiff;
                string strTm;
                string strHdLog;
                DateTime wsCurDt;
                DateTime stsDt;
                int iTotRooms = 0, iRoomAval = 0;

                // strGMTTime is filled through the ref argument and later placed directly into the
                // audit INSERT as SQL text.
                strTm = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
                string strGMTTime = "";
                string strGMTDate = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GMTTm, strTm, ref strGMTTime);

                cmdTran.Parameters.Clear();
                // T17_IND switches the occupancy check on ("1") and N6_IND changes which reserved
                // rows count. CONVERT style 103 returns CUR_DT as dd/mm/yyyy text, which
                // wFormatDate then parses.
                strQuery = "SELECT ISNULL(T17_IND,0) AS T17_IND,ISNULL(N6_IND,0) AS N6_IND, CONVERT(VARCHAR,CUR_DT,103) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID=" + fnAddParam(cmdTran, crCompanyID);
                cmdTran.CommandText = strQuery;
                objAdapt = new SqlDataAdapter(cmdTran);
                objAdapt.Fill(objDataSet);
                cmdTran.Parameters.Clear();
                // With no control row all three strings stay empty, so the method returns false
                // below.
                if (objDataSet.Tables[0].Rows.Count != 0)
                {
                    strAA_ChkAcc = objDataSet.Tables[0].Rows[0]["T17_IND"].ToString();
                    strN6_IND = objDataSet.Tables[0].Rows[0]["N6_IND"].ToString();
                    strCurDt = objDataSet.Tables[0].Rows[0]["CUR_DT"].ToString();
                }

                if (strCurDt != "")
                    wsCurDt = wsInit.csDate.wFormatDate(strCurDt);
                else
                    return false;

                // Starts from the later of the arrival date and the current business date.
                // Example: arrival two days after the business date starts at arrival, and arrival
                // one day before it starts at the business date. Convert.ToInt32 rounds TotalDays
                // to the nearest whole number (halves to even), so only a gap that rounds to at
                // least one day picks cFromDt.
                timeDiff = cFromDt - wsCurDt;
                if (Convert.ToInt32(timeDiff.TotalDays) > 0)
                    stsDt = cFromDt;
                else
                    stsDt = wsCurDt;

                timeDiff = cToDt - stsDt;
                int days = Convert.ToInt32(timeDiff.TotalDays.ToString().Replace('-', ' '));


                // The loop runs once per started day from stsDt up to cToDt. Example:
                // 10th to 13th gives 3 passes. The dates checked step forward from stsDt, so a
                // stay already in progress is checked only up to cToDt.
                for (int ai = 0; ai < timeDiff.TotalDays; ai++)
                {
                    // Only "1" runs the check. "0" and any other value skip it, but stsDt still
                    // advances.
                    switch (strAA_ChkAcc)
                    {
                        case "0": break;
                        case "1":

                            cmdTran.Parameters.Clear();
                            // ExecuteScalar returns null when the room type has no row, and
                            // Convert.ToInt32(null) gives 0.
                            strQuery = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID=" + fnAddParam(cmdTran, crCompanyID) + " AND ROOM_TY_ID=" + fnAddParam(cmdTran, cRoomType);
                            cmdTran.CommandText = strQuery;
                            iTotRooms = Convert.ToInt32(cmdTran.ExecuteScalar());

                            cmdTran.Parameters.Clear();
                            // Sums the rooms already positioned for this type on stsDt. cRooms is
                            // not added, so the check sees only rows already in FO_ROOM_POS.
                            strQuery = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID=" + fnAddParam(cmdTran, crCompanyID);
                            strQuery += " AND ROOM_TY_ID=" + fnAddParam(cmdTran, cRoomType) + " AND STATUS_DT=" +
                                      fnAddParam(cmdTran, wsInit.csDate.wFormatDate(stsDt, wsInit.csDate.wDateFormat.DF_YMD));

                            // With N6_IND "1", 'R' rows count only when A_IND is 1; otherwise
                            // every 'R' row counts alongside 'A', 'M' and 'B'.
                            if (strN6_IND == "1")
                                strQuery += " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                            else
                                strQuery += " AND STATUS_IND IN ('A','M','B','R')";
                            // Rows must have a blank or 'I' IN_OUT_IND and W_IND not 1. The
                            // grouping yields at most one row because date and type are both
                            // fixed, and no row converts to 0.
                            strQuery += " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";

                            cmdTran.CommandText = strQuery;
                            iRoomAval = Convert.ToInt32(cmdTran.ExecuteScalar());
                            cmdTran.Parameters.Clear();

                            // Overbooked when positioned rooms exceed the total. Example: total 20
                            // and positioned 22 gives -2, so an audit row is written.
                            if (iTotRooms - iRoomAval < 0)
                            {
                                string strAudit_Nar = "";
                                // The audit text is comma-joined: numeric request type,
                                // reservation type, from, to, the day checked, room type, status,
                                // block number, reserve number, rooms and reservation status.
                                strAudit_Nar = (int)wsReqTy + "," + wsResty.Trim() + "," +
                                wsInit.csDate.wFormatDate(cFromDt, wsInit.csDate.wDateFormat.DF_YMD) + "," +
                                wsInit.csDate.wFormatDate(cToDt, wsInit.csDate.wDateFormat.DF_YMD) + "," +
                                wsInit.csDate.wFormatDate(stsDt, wsInit.csDate.wDateFormat.DF_YMD) + "," +
                                cRoomType + "," + cStatus + "," + cRegBlockNo + "," + cRoomReserveNo + "," + cRooms + "," + cResSts;


                                // Company, log type, narrative and user are bound as parameters,
                                // while the GMT time text is spliced straight into the VALUES
                                // list.
                                strQuery = "Insert into AAMST0M888(COMPANY_ID,LOG_TY,LOG_TM,LOG_NAR,C_BY) VALUES(" + fnAddParam(cmdTran, cCompanyID) + "," + fnAddParam(cmdTran, strLogTy) + "," + strGMTTime + "," + fnAddParam(cmdTran, strAudit_Nar.Trim()) + "," + fnAddParam(cmdTran, CRSUserID.Trim()) + ")";

                                cmdTran.CommandText = strQuery;
                                cmdTran.ExecuteNonQuery();
                                cmdTran.Parameters.Clear();

                                // Log type "010" stops at the first overbooked day. Any other type
                                // keeps logging each overbooked day and ends with true.
                                if (strLogTy == "010")
                                    return false;
                            }
                            break;
                    }
                    stsDt = stsDt.AddDays(1);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Same logging and rethrow path as in CreateResDetail.
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog objErrLog = new CommonFunction.ClsDataBaseLog();
                    objErrLog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex1) { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds one FO_ROOM_POS row per day, from the later of cFromDt and the current business
        /// date up to cToDt. The INSERT text from clsCommonData.Insert_DataBulk is gathered into
        /// batches and run through cmdTran. Returns false only when FO_CONTROL yields no current
        /// date.
        /// </summary>
        private bool fnFORoomPosCreateAgnstBlkNew(string cCompanyID, string cStatus, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cWLInd, SqlCommand cmdTran)
        {
            bool blnRefresh = false;

            try
            {

                DateTime stsDt, wsCurDt;
                string strStartTm = string.Empty, strEndTm = string.Empty, strN6_IND = string.Empty, strInOutInd = string.Empty;
                short intTrn_Ind = 0;
                string strHdLog = "", strTm = "";
                string strMinPP = string.Empty;
                short NRRM_INV = 0;
                string cWLInd1 = string.Empty;

                cmdTran.Parameters.Clear();
                // Style 111 returns the current date as yyyy/mm/dd text, and a missing row gives
                // an empty string through Convert.ToString.
                string strQuery = "SELECT CONVERT(VARCHAR, CUR_DT,111) FROM FO_CONTROL WHERE COMPANY_ID = " + fnAddParam(cmdTran, cCompanyID.Trim());
                cmdTran.CommandText = strQuery;
                string strCurDt = Convert.ToString(cmdTran.ExecuteScalar());
                cmdTran.Parameters.Clear();

                if (strCurDt != "")
                    wsCurDt = Convert.ToDateTime(strCurDt);
                else
                    return false;

                // Picks the start date the same way as fnRoomPosLog. Because the loop is a
                // do-while, at least one row is written even when stsDt is not before cToDt.
                System.TimeSpan timeDiff = cFromDt - wsCurDt;
                if (Convert.ToInt32(timeDiff.TotalDays) > 0)
                    stsDt = cFromDt;
                else
                    stsDt = wsCurDt;
                string strQSts = ""; int rwSts = 0;
                Hashtable htbl = null;

                timeDiff = cToDt - stsDt;

                int days = Convert.ToInt32(timeDiff.TotalDays.ToString().Replace('-', ' '));

                int ai = 0;
                do
                {
                    // The dates are compared by their text form. A day matching cFromDt uses the
                    // given start time and other days use 00:00. A day matching cToDt uses the
                    // given end time and other days use 23:59. When the start moved up to the
                    // business date, the first day also gets 00:00.
                    if (cFromDt.ToString().Trim() != stsDt.ToString().Trim())
                        strStartTm = "00:00";
                    else
                        strStartTm = cStartTm.Trim();

                    if (cToDt.ToString().Trim() != stsDt.ToString().Trim())
                        strEndTm = "23:59";
                    else
                        strEndTm = cEndTm.Trim();

                    // A blank transaction indicator defaults to 1; non-numeric text makes
                    // Convert.ToInt16 throw.
                    if (cTrnInd.Trim() != "")
                        intTrn_Ind = Convert.ToInt16(cTrnInd);
                    else
                        intTrn_Ind = 1;

                    // Colons become dots, so 14:30 is stored as 14.30. A blank time falls back to
                    // fnGetTime, which queries the server on this same command.
                    if (strStartTm.Trim() != "")
                        strStartTm = strStartTm.Replace(":", ".");
                    else
                        strStartTm = fnGetTime(cmdTran).ToString().Replace(":", ".");
                    if (strEndTm.Trim() != "")
                        strEndTm = strEndTm.Replace(":", ".");
                    else
                        strEndTm = fnGetTime(cmdTran).ToString().Replace(":", ".");
                    cmdTran.Parameters.Clear();
                    // The lookup is fixed to Status_Ind 'A' and Trn_Ind 6, whatever cStatus and
                    // cTrnInd are, and gets the highest Sr_No for this day, type and reserve
                    // number.
                    strQuery = "Select Max(Sr_No) From FO_ROOM_POS Where Company_Id = " + fnAddParam(cmdTran, crCompanyID) + " And Status_Dt = " + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(stsDt, wsInit.csDate.wDateFormat.DF_YMD)) + " And Room_Ty_Id = " + fnAddParam(cmdTran, cRoomType.Trim()) + " And Status_Ind = 'A' And Room_Reserve_No = " + fnAddParam(cmdTran, cRoomReserveNo.Trim()) + " And Trn_Ind = 6";
                    cmdTran.CommandText = strQuery;

                    string strsrno = Convert.ToString(cmdTran.ExecuteScalar());
                    cmdTran.Parameters.Clear();

                    if (strsrno.Trim() == "")
                        strsrno = "0";

                    // The next serial is the highest plus one, so none gives 1 and 3 gives 4.
                    // Values beyond the Int16 range throw.
                    strsrno = Convert.ToString(Convert.ToInt16(strsrno) + 1);

                    if (strsrno.Trim() != "")
                        NRRM_INV = Convert.ToInt16(strsrno);
                    else
                        NRRM_INV = 0;

                    // Remaps the waitlist code: "7" becomes "1", "6" becomes "2", "5" becomes
                    // blank, and blank is stored as NULL. The checks run 7, 6, 5 and never test
                    // "1" or "2", so a remapped value stays as it is on later days even though
                    // cWLInd itself is overwritten.
                    if (cWLInd == "7") cWLInd = "1";
                    if (cWLInd == "6") cWLInd = "2";
                    if (cWLInd == "5") cWLInd = "";
                    if (cWLInd.Trim() != "")
                        cWLInd1 = cWLInd.ToString();
                    else
                        cWLInd1 = "NULL";

                    // The keys name FO_ROOM_POS columns. How keys with a leading '#' are treated
                    // is up to Insert_DataBulk. IN_OUT_IND is always the empty strInOutInd.
                    htbl = new Hashtable();
                    htbl.Add("COMPANY_ID", cCompanyID);
                    htbl.Add("STATUS_DT", wsInit.csDate.wFormatDate(stsDt, wsInit.csDate.wDateFormat.DF_YMD));
                    htbl.Add("ROOM_TY_ID", cRoomType.Trim());
                    htbl.Add("STATUS_IND", cStatus.Trim());
                    htbl.Add("ROOM_RESERVE_NO", cRoomReserveNo.Trim());
                    htbl.Add("#ROOMS", cRooms.ToString().Trim());
                    htbl.Add("#TRN_IND", intTrn_Ind);
                    htbl.Add("IN_OUT_IND", strInOutInd);
                    htbl.Add("#REG_BLOCK_NO", cRegBlockNo.ToString().Trim());
                    htbl.Add("#START_TM", strStartTm);
                    htbl.Add("#END_TM", strEndTm);
                    htbl.Add("SR_NO", NRRM_INV);
                    htbl.Add("#W_IND", cWLInd1);
                    // strQSts is passed in and handed back, so each day's INSERT text is appended
                    // to the batch not yet run.
                    strQSts = clsCommonData.Insert_DataBulk("FO_ROOM_POS", htbl, strQSts);
                    
                    // The batch runs when rwSts reaches 100 or on the last pass. Example: a 5-day
                    // range never reaches 100, so all five inserts run together when ai is 4,
                    // since 4 >= 5 - 1. Because rwSts is reset before it is incremented, the first
                    // batch of a long range holds 101 rows and later batches hold 100.
                    if (rwSts == 100 || ai >= timeDiff.TotalDays - 1)
                    {
                        string strColValue = "";
                        strColValue = strQSts + ";";
                        if (strColValue != "")
                        {
                            cmdTran.Parameters.Clear();
                            cmdTran.CommandText = strColValue;
                            cmdTran.ExecuteNonQuery();
                        }
                        rwSts = 0;
                        strQSts = "";
                    }

                    // The counters advance after the possible flush, so rwSts restarts at 1 on the
                    // day after a batch runs.
                    stsDt = stsDt.AddDays(1);
                    rwSts = rwSts + 1;
                    ai++;
                }
                while (ai < timeDiff.TotalDays);

                return true;
            }
            catch (Exception ex)
            {
                LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    CommonFunction.ClsDataBaseLog objErrLog = new CommonFunction.ClsDataBaseLog();
                    objErrLog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception ex1) { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes one negative FO_RM_BLK_POS row per night, using that night's allocation from
        /// dtBlkPos. The cRooms argument is replaced by the table value before every insert, so the
        /// value passed in never reaches the database. Nights without a non-zero allocation get no
        /// row.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, DataTable dtBlkPos, SqlCommand cmdTran)
        {
            try
            {
                bool blnRefresh = false;

                DateTime stsDt;
                string strSrNo = string.Empty, strSrNoOrg = string.Empty, strSec_No = string.Empty, strInOutInd = string.Empty;
                short intTrn_Ind;
                string strHdLog;
                stsDt = cFromDt;
                // Moves the end back one day so the range covers nights. Example: from the 10th to
                // the 13th becomes the 10th to the 12th, timeDiff 2, and passes for ai 0, 1 and 2,
                // which is three nights. Equal dates give one pass.
                if (cToDt > cFromDt)
                {
                    cToDt = cToDt.AddDays(-1);
                }

                int iRoomOrg = cRooms;

                try
                {
                    string[] spDtParam;
                    string strRmType;
                    System.TimeSpan timeDiff = cToDt - cFromDt;
                    int days = Convert.ToInt32(timeDiff.TotalDays.ToString().Replace('-', ' '));



                    int ai = 0;
                    do
                    {

                        // RowFilter is set on the caller table's DefaultView and stays set after
                        // the method returns.
                        DataView dv = dtBlkPos.DefaultView;
                        // Rebuilds the date as text so it can match STS_DT. The pieces are split
                        // on '/' or '-', a one-digit first or second piece such as 7 becomes 07,
                        // and they are rejoined with slashes. STS_DT in dtBlkPos must use that
                        // exact text, since the filter compares strings.
                        string dtBlkStsDt = wsInit.csDate.wFormatDate(stsDt, wsInit.csDate.wDateFormat.DF_YMD, false);
                        spDtParam = null;
                        if (dtBlkStsDt.Contains("/"))
                            spDtParam = dtBlkStsDt.Split('/');
                        else if (dtBlkStsDt.Contains("-"))
                            spDtParam = dtBlkStsDt.Split('-');

                        if (spDtParam[0].Length == 1)
                            spDtParam[0] = "0" + spDtParam[0];
                        if (spDtParam[1].Length == 1)
                            spDtParam[1] = "0" + spDtParam[1];
                        dtBlkStsDt = spDtParam[0] + "/" + spDtParam[1] + "/" + spDtParam[2];

                        // The flexible room type wsFlxiRmTy reads FLX_RMS and any other type reads
                        // FIX_RMS; blank and '0' counts are excluded.
                        if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                            dv.RowFilter = "FLX_RMS <> '' AND FLX_RMS <> '0' AND STS_DT='" + dtBlkStsDt + "'";
                        else
                            dv.RowFilter = "FIX_RMS <> '' AND FIX_RMS <> '0' AND STS_DT='" + dtBlkStsDt + "'";

                        // Only the first matching row is used when several rows match the same
                        // date.
                        if (dv.Count != 0)
                        {
                            if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                                cRooms = Convert.ToInt16(dv[0]["FLX_RMS"]);
                            else
                                cRooms = Convert.ToInt16(dv[0]["FIX_RMS"]);

                            cmdTran.Parameters.Clear();
                            string strQry = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                            // Each optional column is added to the column list and to the value
                            // list under the same test and in the same order: RES_RM_TY with
                            // wsRmty when cTrnInd is "3", and A_IND with 1 when wsOvrBlkBk is 1.
                            if (cTrnInd.Trim() == "3")
                                strQry = strQry + ",RES_RM_TY";
                            if (wsOvrBlkBk == 1)
                                strQry = strQry + ",A_IND";
                            // ROOM is written negated, so the allocation is consumed. RM_BLK_NO
                            // is written as a quoted literal, and STATUS_DT is bound as a parameter.
                            strQry = strQry + ")values(" + fnAddParam(cmdTran, crCompanyID) + ",'" + cRegBlockNo + "'," + fnAddParam(cmdTran, stsDt) + "," + fnAddParam(cmdTran, cRoomType) + "," + fnAddParam(cmdTran, cTrnInd) + "," + fnAddParam(cmdTran, cRoomReserveNo) + ",-" + cRooms;
                            if (cTrnInd.Trim() == "3")
                                strQry = strQry + "," + fnAddParam(cmdTran, wsRmty);
                            if (wsOvrBlkBk == 1)
                                strQry = strQry + ",1";
                            strQry = strQry + ")";

                            cmdTran.CommandText = strQry;
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();
                        }
                        // stsDt advances on every pass, including nights that were skipped.
                        stsDt = stsDt.AddDays(1);
                        ai++;
                    }
                    while (ai <= timeDiff.TotalDays);
                    return true;
                }
                catch (Exception ex)
                {
                    LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                    try
                    {
                        CommonFunction.ClsDataBaseLog objErrLog = new CommonFunction.ClsDataBaseLog();
                        objErrLog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex1) { }
                    throw new Exception(ex.Message + ex.StackTrace);
                }
            }
            finally
            {
            }


        }

        /// <summary>
        /// Gets the company's GMT expression from GreenwichMeanTime, runs it as SELECT on cmdTran,
        /// and drops the last three characters of the result. For text ending in :SS, such as
        /// 14:30:45, that leaves 14:30. It overwrites CommandText but adds no parameters, so
        /// callers must not have a half-built statement on cmdTran.
        /// </summary>
        private string fnGetTime(SqlCommand cmdTran)
        {

            CommonFunction.GreenwichMeanTime objGlobTime = new CommonFunction.GreenwichMeanTime();
            string strTm = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
            string strGTime = "";
            string strGMTDate = objGlobTime.fnGetGMT(CommonFunction.GreenwichMeanTime.wGMT.GMTTm, strTm, ref strGTime);

            cmdTran.CommandText = "SELECT " + strGMTDate;
            string strGMTDate1 = Convert.ToString(cmdTran.ExecuteScalar());
            strGMTDate1 = strGMTDate1.Remove(strGMTDate1.Length - 3);
            return strGMTDate1;
        }


        /// <summary>
        /// Writes cRooms as a negative FO_RM_BLK_POS row for every night from cFromDt to the day
        /// before cToDt, with no table lookup and no skipped nights. Unlike the DataTable overload,
        /// it binds cCompanyID rather than crCompanyID. It adds RES_RM_TY whenever wsFlxiRmTy is
        /// not blank, rather than when cTrnInd is "3".
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, SqlCommand cmdTran)
        {
            try
            {
                bool blnRefresh = false;

                DateTime stsDt;
                string strSrNo = string.Empty, strSrNoOrg = string.Empty, strSec_No = string.Empty, strInOutInd = string.Empty;
                short intTrn_Ind;
                string strHdLog;
                stsDt = cFromDt;
                if (cToDt > cFromDt)
                {
                    cToDt = cToDt.AddDays(-1);
                }

                int iRoomOrg = cRooms;

                try
                {
                    System.TimeSpan timeDiff = cToDt - cFromDt;
                    int days = Convert.ToInt32(timeDiff.TotalDays.ToString().Replace('-', ' '));

                    int ai = 0;
                    do
                    {
                            cmdTran.Parameters.Clear();
                            string strQry = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                            if (wsFlxiRmTy.Trim() != "")
                                strQry = strQry + ",RES_RM_TY";
                            if (wsOvrBlkBk == 1)
                                strQry = strQry + ",A_IND";
                            // The status date is bound as a parameter here, as in the other
                            // overload.
                            strQry = strQry + ")values(" + fnAddParam(cmdTran, cCompanyID) + ",'" + cRegBlockNo + "'," + fnAddParam(cmdTran, wsInit.csDate.wFormatDate(stsDt, wsInit.csDate.wDateFormat.DF_YMD, false)) + "," + fnAddParam(cmdTran, cRoomType) + "," + fnAddParam(cmdTran, cTrnInd) + "," + fnAddParam(cmdTran, cRoomReserveNo) + ",-" + cRooms;
                            if (wsFlxiRmTy.Trim() != "")
                                strQry = strQry + "," + fnAddParam(cmdTran, wsRmty);
                            if (wsOvrBlkBk == 1)
                                strQry = strQry + ",1";
                            strQry = strQry + ")";

                            cmdTran.CommandText = strQry;
                            cmdTran.ExecuteNonQuery();
                            cmdTran.Parameters.Clear();

                        stsDt = stsDt.AddDays(1);
                        ai++;
                    }
                    while (ai <= timeDiff.TotalDays);
                    // Reaching here means every night's insert succeeded; a failing insert goes to
                    // the catch and throws instead.
                    return true;
                }
                catch (Exception ex)
                {
                    LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                    try
                    {
                        CommonFunction.ClsDataBaseLog objErrLog = new CommonFunction.ClsDataBaseLog();
                        objErrLog.fnCreateLogtoDB(ex.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception ex1) { }
                    throw new Exception(ex.Message + ex.StackTrace);
                }
            }
            finally
            {
            }
            

        }

        private static string fnAddParam(SqlCommand cmdTran, object value)
        {
            string strName = "@p" + cmdTran.Parameters.Count;
            cmdTran.Parameters.AddWithValue(strName, value ?? string.Empty);
            return strName;
        }

    }
}
