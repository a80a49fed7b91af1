/*
 * Writes a reservation's guest detail row and its per-night room-block rows, all through one
 * caller-supplied SqlCommand. CreateResDetail builds an INSERT into Fo_Reserve_Det by growing a
 * column list and a value list side by side, adding a column only when its class field is
 * non-empty or non-zero. Both fnRoomBlockPosCreate overloads add one negative room count per night
 * to FO_RM_BLK_POS; the second overload reads each night's count from a DataTable and skips nights
 * with no count. FOTrnSno and fnGetTime read a next serial number and a database time on the same
 * command. Because the command is shared, parameters are cleared before and after each statement,
 * and each method with a try block logs the error and rethrows it.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Security;
using System.Security.AccessControl; 
using System.Security.Cryptography;
using System.Data.SqlClient;
using wsInit;
using WinTariffPosting;
using WinMail;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.CSharp;
using System.CodeDom;
using EncryptDecypt;
using CommonFunction;
using Newtonsoft.Json.Linq;
using System.Net.Mail;


namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Returns true once the insert runs. Any failure is rethrown, so callers never get false.
        /// Sno becomes Guest_Sno, and the other values come from fields on the class.
        /// </summary>
        private bool CreateResDetail(int Sno, SqlCommand cmdTran)
        {
            string wsFieldsSql = string.Empty, wsValuesSql = string.Empty, wsFinalSql = string.Empty;
            string wsName = string.Empty;
            try
            {
                // For a first name Ann and last name Lee, values 0 and 1 give "Lee, Ann" and 2
                // gives "Ann Lee". Any other value leaves the name empty.
                if (DefaultNameInd == 1 || DefaultNameInd == 0)
                    wsName = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                else if (DefaultNameInd == 2)
                    wsName = wsGfnm.Trim() + " " + wsGlnm.Trim();
                // The command is reused across statements, so parameters from an earlier statement
                // must not stay on it.
                cmdTran.Parameters.Clear();
                wsFieldsSql = "Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM";
                // LEFT trims the bound name to 40 characters inside SQL Server, so the parameter
                // can hold the full string.
                wsValuesSql = "@Company_Id,@Reserve_No,@Guest_Sno,@Guest_Title_Id,LEFT(@Guest_NM,40)";
                fnAddParam(cmdTran, "@Company_Id", crCompanyID);
                fnAddParam(cmdTran, "@Reserve_No", wsPmrno);
                fnAddParam(cmdTran, "@Guest_Sno", Sno);
                fnAddParam(cmdTran, "@Guest_Title_Id", wsGtit.Trim());
                fnAddParam(cmdTran, "@Guest_NM", wsName);
                // Uses the same set of DefaultNameInd values as the name choice above, so first
                // and last names are stored separately only when a combined name was built.
                if (DefaultNameInd == 1 || DefaultNameInd == 2 || DefaultNameInd == 0)
                {
                    // Every block appends to the field list and the value list in the same order;
                    // the nth column must line up with the nth value.
                    wsFieldsSql += ",C2_N1,C2_N2";
                    wsValuesSql += ",LEFT(@C2_N1,30),LEFT(@C2_N2,25)";
                    fnAddParam(cmdTran, "@C2_N1", wsGfnm);
                    fnAddParam(cmdTran, "@C2_N2", wsGlnm);
                }
                // G_Id is sent only when its trimmed text is not blank, so a blank value leaves
                // the column to the table default.
                if (wsPGid.ToString().Trim() != "")
                {
                    wsFieldsSql += ",G_Id";
                    wsValuesSql += ",@G_Id";
                    fnAddParam(cmdTran, "@G_Id", wsPGid.ToString().Trim());
                }
                // K2_IND 2 adds only this set of columns. Values 3 and 4 add the same set plus
                // more in the region below. The tests exclude each other, so no column is named
                // twice.
                if (K2_IND == 2)
                {
                    if (wsP_IND != 0) { wsFieldsSql += ",F_IND"; wsValuesSql += ",@F_IND"; fnAddParam(cmdTran, "@F_IND", wsP_IND); }
                    if (wsA_FL != "") { wsFieldsSql += ",F_No"; wsValuesSql += ",@F_No"; fnAddParam(cmdTran, "@F_No", wsA_FL); }
                    // Date strings go through csDate.wFormatDate into the system format before
                    // binding, so the bound value is the formatted text, not a DateTime.
                    if (wsA_DT != "") { wsFieldsSql += ",F_TM"; wsValuesSql += ",@F_TM"; fnAddParam(cmdTran, "@F_TM", csDate.wFormatDate(wsA_DT, csDate.wDateFormat.System)); }
                    if (wsPT_TY != "") { wsFieldsSql += ",F_TY"; wsValuesSql += ",@F_TY"; fnAddParam(cmdTran, "@F_TY", wsPT_TY); }
                    if (wsP_DR != "") { wsFieldsSql += ",H_ID"; wsValuesSql += ",@H_ID"; fnAddParam(cmdTran, "@H_ID", wsP_DR); }
                    if (wsD_IND != 0) { wsFieldsSql += ",DF_Ind"; wsValuesSql += ",@DF_Ind"; fnAddParam(cmdTran, "@DF_Ind", wsD_IND); }
                    if (wsD_FL != "") { wsFieldsSql += ",DF_No"; wsValuesSql += ",@DF_No"; fnAddParam(cmdTran, "@DF_No", wsD_FL); }
                    if (wsD_DT != "") { wsFieldsSql += ",DF_TM"; wsValuesSql += ",@DF_TM"; fnAddParam(cmdTran, "@DF_TM", csDate.wFormatDate(wsD_DT, csDate.wDateFormat.System)); }
                    if (wsDT_TY != "") { wsFieldsSql += ",DF_TY"; wsValuesSql += ",@DF_TY"; fnAddParam(cmdTran, "@DF_TY", wsDT_TY); }
                    if (wsD_DR != "") { wsFieldsSql += ",AA_IND"; wsValuesSql += ",@AA_IND"; fnAddParam(cmdTran, "@AA_IND", wsD_DR); }
                }
                // Gender is written only when the Gend_Ind switch is 1 and a non-blank gender
                // value is present.
                if (Gend_Ind == 1)
                {
                    if (wsGgend.Trim() != "")
                    {
                        wsFieldsSql += ",Gend_Id";
                        wsValuesSql += ",@Gend_Id";
                        fnAddParam(cmdTran, "@Gend_Id", wsGgend);
                    }
                }
                if (wgRm_Ex != "")
                {
                    wsFieldsSql += ",RM_EX";
                    wsValuesSql += ",@RM_EX";
                    fnAddParam(cmdTran, "@RM_EX", wgRm_Ex);
                }
                // AB_IND is added only when wsInf_Ind is 1, so the stored value is always 1.
                if (wsInf_Ind == 1)
                {
                    wsFieldsSql += ",AB_IND";
                    wsValuesSql += ",@AB_IND";
                    fnAddParam(cmdTran, "@AB_IND", wsInf_Ind);
                }
                if (wsA_Amt != "")
                {
                    wsFieldsSql += ",F_AM";
                    wsValuesSql += ",@F_AM";
                    fnAddParam(cmdTran, "@F_AM", wsA_Amt);
                }
                if (wsD_Amt != "")
                {
                    wsFieldsSql += ",DF_AM"; wsValuesSql += ",@DF_AM"; fnAddParam(cmdTran, "@DF_AM", wsD_Amt);
                }
                #region Additional columns
                // Unlike K2_IND 2, this branch also carries the sector, transfer, currency,
                // discount and transfer-number fields for both the P and D sides.
                if (K2_IND == 3 || K2_IND == 4)
                {
                    if (wsP_IND != 0) { wsFieldsSql += ",F_IND"; wsValuesSql += ",@F_IND"; fnAddParam(cmdTran, "@F_IND", wsP_IND); }
                    if (wsA_FL != "") { wsFieldsSql += ",F_No"; wsValuesSql += ",@F_No"; fnAddParam(cmdTran, "@F_No", wsA_FL); }
                    if (wsA_DT != "") { wsFieldsSql += ",F_TM"; wsValuesSql += ",@F_TM"; fnAddParam(cmdTran, "@F_TM", csDate.wFormatDate(wsA_DT, csDate.wDateFormat.System)); }
                    if (wsPT_TY != "") { wsFieldsSql += ",F_TY"; wsValuesSql += ",@F_TY"; fnAddParam(cmdTran, "@F_TY", wsPT_TY); }
                    if (wsP_DR != "") { wsFieldsSql += ",H_ID"; wsValuesSql += ",@H_ID"; fnAddParam(cmdTran, "@H_ID", wsP_DR); }
                    if (wsD_IND != 0) { wsFieldsSql += ",DF_Ind"; wsValuesSql += ",@DF_Ind"; fnAddParam(cmdTran, "@DF_Ind", wsD_IND); }
                    if (wsD_FL != "") { wsFieldsSql += ",DF_No"; wsValuesSql += ",@DF_No"; fnAddParam(cmdTran, "@DF_No", wsD_FL); }
                    if (wsD_DT != "") { wsFieldsSql += ",DF_TM"; wsValuesSql += ",@DF_TM"; fnAddParam(cmdTran, "@DF_TM", csDate.wFormatDate(wsD_DT, csDate.wDateFormat.System)); }
                    if (wsDT_TY != "") { wsFieldsSql += ",DF_TY"; wsValuesSql += ",@DF_TY"; fnAddParam(cmdTran, "@DF_TY", wsDT_TY); }
                    if (wsD_DR != "") { wsFieldsSql += ",AA_IND"; wsValuesSql += ",@AA_IND"; fnAddParam(cmdTran, "@AA_IND", wsD_DR); }
                    if (SECNAR != "") { wsFieldsSql += ",SEC_NAR"; wsValuesSql += ",@SEC_NAR"; fnAddParam(cmdTran, "@SEC_NAR", SECNAR); }
                    if (SECDT != "") { wsFieldsSql += ",SEC_DT"; wsValuesSql += ",@SEC_DT"; fnAddParam(cmdTran, "@SEC_DT", csDate.wFormatDate(SECDT, csDate.wDateFormat.System)); }
                    if (TRNSNAR != "") { wsFieldsSql += ",TRNS_NAR"; wsValuesSql += ",@TRNS_NAR"; fnAddParam(cmdTran, "@TRNS_NAR", TRNSNAR); }
                    if (TRNSDT != "") { wsFieldsSql += ",TRNS_DT"; wsValuesSql += ",@TRNS_DT"; fnAddParam(cmdTran, "@TRNS_DT", csDate.wFormatDate(TRNSDT, csDate.wDateFormat.System)); }
                    if (DSECNAR != "") { wsFieldsSql += ",DSEC_NAR"; wsValuesSql += ",@DSEC_NAR"; fnAddParam(cmdTran, "@DSEC_NAR", DSECNAR); }
                    if (DSECDT != "") { wsFieldsSql += ",DSEC_DT"; wsValuesSql += ",@DSEC_DT"; fnAddParam(cmdTran, "@DSEC_DT", csDate.wFormatDate(DSECDT, csDate.wDateFormat.System)); }
                    if (DTRNSNAR != "") { wsFieldsSql += ",DTRNS_NAR"; wsValuesSql += ",@DTRNS_NAR"; fnAddParam(cmdTran, "@DTRNS_NAR", DTRNSNAR); }
                    if (DTRNSDT != "") { wsFieldsSql += ",DTRNS_DT"; wsValuesSql += ",@DTRNS_DT"; fnAddParam(cmdTran, "@DTRNS_DT", csDate.wFormatDate(DTRNSDT, csDate.wDateFormat.System)); }
                    if (PTC != "") { wsFieldsSql += ",P_T_C"; wsValuesSql += ",@P_T_C"; fnAddParam(cmdTran, "@P_T_C", PTC); }
                    if (DTC != "") { wsFieldsSql += ",D_T_C"; wsValuesSql += ",@D_T_C"; fnAddParam(cmdTran, "@D_T_C", DTC); }
                    if (PCURID != "") { wsFieldsSql += ",P_CUR_ID"; wsValuesSql += ",@P_CUR_ID"; fnAddParam(cmdTran, "@P_CUR_ID", PCURID); }
                    if (PTRANSID != "") { wsFieldsSql += ",P_TRANS_ID"; wsValuesSql += ",@P_TRANS_ID"; fnAddParam(cmdTran, "@P_TRANS_ID", PTRANSID); }
                    if (PADLIND != "") { wsFieldsSql += ",P_ADL_IND"; wsValuesSql += ",@P_ADL_IND"; fnAddParam(cmdTran, "@P_ADL_IND", PADLIND); }
                    if (DCURID != "") { wsFieldsSql += ",D_CUR_ID"; wsValuesSql += ",@D_CUR_ID"; fnAddParam(cmdTran, "@D_CUR_ID", DCURID); }
                    if (DTRANSID != "") { wsFieldsSql += ",D_TRANS_ID"; wsValuesSql += ",@D_TRANS_ID"; fnAddParam(cmdTran, "@D_TRANS_ID", DTRANSID); }
                    if (DADLIND != "") { wsFieldsSql += ",D_ADL_IND"; wsValuesSql += ",@D_ADL_IND"; fnAddParam(cmdTran, "@D_ADL_IND", DADLIND); }
                    if (PTCCHD != "") { wsFieldsSql += ",P_T_C_CHD"; wsValuesSql += ",@P_T_C_CHD"; fnAddParam(cmdTran, "@P_T_C_CHD", PTCCHD); }
                    if (PDISCADL != "") { wsFieldsSql += ",P_DISC_ADL"; wsValuesSql += ",@P_DISC_ADL"; fnAddParam(cmdTran, "@P_DISC_ADL", PDISCADL); }
                    if (PDISCCHD != "") { wsFieldsSql += ",P_DISC_CHD"; wsValuesSql += ",@P_DISC_CHD"; fnAddParam(cmdTran, "@P_DISC_CHD", PDISCCHD); }
                    if (PDISCNAR != "") { wsFieldsSql += ",P_DISC_NAR"; wsValuesSql += ",@P_DISC_NAR"; fnAddParam(cmdTran, "@P_DISC_NAR", PDISCNAR); }
                    if (DTCCHD != "") { wsFieldsSql += ",D_T_C_CHD"; wsValuesSql += ",@D_T_C_CHD"; fnAddParam(cmdTran, "@D_T_C_CHD", DTCCHD); }
                    if (DDISCADL != "") { wsFieldsSql += ",D_DISC_ADL"; wsValuesSql += ",@D_DISC_ADL"; fnAddParam(cmdTran, "@D_DISC_ADL", DDISCADL); }
                    if (DDISCCHD != "") { wsFieldsSql += ",D_DISC_CHD"; wsValuesSql += ",@D_DISC_CHD"; fnAddParam(cmdTran, "@D_DISC_CHD", DDISCCHD); }
                    if (DDISCNAR != "") { wsFieldsSql += ",D_DISC_NAR"; wsValuesSql += ",@D_DISC_NAR"; fnAddParam(cmdTran, "@D_DISC_NAR", DDISCNAR); }
                    if (PTRANSNO != "") { wsFieldsSql += ",P_TRANS_NO"; wsValuesSql += ",@P_TRANS_NO"; fnAddParam(cmdTran, "@P_TRANS_NO", PTRANSNO); }
                    if (DTRANSNO != "") { wsFieldsSql += ",D_TRANS_NO"; wsValuesSql += ",@D_TRANS_NO"; fnAddParam(cmdTran, "@D_TRANS_NO", DTRANSNO); }
                }
                #endregion
                // With only the base and name fields, the text becomes "Insert into
                // Fo_Reserve_Det(Company_Id,Reserve_No,Guest_Sno,Guest_Title_Id,Guest_NM,C2_N1,C2_N2)values(@Company_Id,...,LEFT(@C2_N2,25))".
                wsFinalSql = "Insert into Fo_Reserve_Det(" + wsFieldsSql + ")values(" + wsValuesSql + ")";
                cmdTran.CommandText = wsFinalSql;
                cmdTran.ExecuteNonQuery();
                // Clears the parameters again so the next statement on this command starts with
                // none.
                cmdTran.Parameters.Clear();
                return true;
            }
            catch (Exception ex)
            {
                // Joins message, inner exception, source, stack trace and target site with "<br>"
                // separators for display in HTML.
                this.LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                // A failure while logging is swallowed, so the original error is still the one
                // rethrown.
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception Ex) { }
                // The new exception carries only the message and stack trace as text. The original
                // exception type and inner exception are not passed on.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes one FO_RM_BLK_POS row per night from cFromDt. Each row holds the negated cRooms
        /// for the given block, room type, transaction type and reservation number.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, SqlCommand cmdTran)
        {
            bool vRtn = false;
            DateTime vFrmDt, vTDt;
            string vSql = string.Empty, vArrayst = string.Empty;
            string vValSql = string.Empty;
            short vtotalrooms = 0;
            string vstatusdate = string.Empty;
            string vpreviousstatus = string.Empty;
            short vHouseCount = 0;
            string wsGetWaitlist = string.Empty;
            vFrmDt = cFromDt;
            // The departure day is not a night stayed, so it is dropped. From the 10th to the
            // 13th, the nights are the 10th, 11th and 12th. Equal dates are left as they are.
            if (cToDt > cFromDt) { cToDt = cToDt.AddDays(-1); }
            int loopcount = cRooms;
            try
            {
                TimeSpan diffResult;
                // The loop below runs while lpCount <= TotalDays, which is the day count plus one.
                // For the 10th to the 12th, TotalDays is 2, so three rows are written. Equal from
                // and to dates give 0, so one row is written.
                diffResult = cToDt - cFromDt;
                int wMaxDay;
                wMaxDay = Convert.ToInt32(diffResult.TotalDays.ToString().Replace('-', ' '));
                int lpCount = 0;
                do
                {
                    cmdTran.Parameters.Clear();
                    vSql = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                    // The flexi column is named here and bound further down by the same wsFlxiRmTy
                    // test, so column and value stay paired. The value bound is wsRmty.
                    if (wsFlxiRmTy.Trim() != "") vSql = vSql + ",RES_RM_TY"; // For Flexi 
                    // When wsOvrBlkBk is 1, A_IND is written as the literal 1 rather than as a
                    // parameter.
                    if (wsOvrBlkBk == 1)
                        vSql += ",A_IND";
                    // The leading minus stores the room count as negative, e.g. cRooms 2 is stored
                    // as -2.
                    vSql += ")values(@COMPANY_ID,@RM_BLK_NO,@STATUS_DT,@ROOM_TY_ID,@TRN_TYPE,@RES_NO,-@ROOM";
                    fnAddParam(cmdTran, "@COMPANY_ID", cCompanyID);
                    fnAddParam(cmdTran, "@RM_BLK_NO", cRegBlockNo);
                    // STATUS_DT is bound as the formatted date string here, while the DataTable
                    // overload binds the DateTime itself.
                    fnAddParam(cmdTran, "@STATUS_DT", wsInit.csDate.wFormatDate(vFrmDt, csDate.wDateFormat.System, false));
                    fnAddParam(cmdTran, "@ROOM_TY_ID", cRoomType);
                    fnAddParam(cmdTran, "@TRN_TYPE", cTrnInd);
                    fnAddParam(cmdTran, "@RES_NO", cRoomReserveNo);
                    fnAddParam(cmdTran, "@ROOM", cRooms);
                    if (wsFlxiRmTy.Trim() != "") { vSql = vSql + ",@RES_RM_TY"; fnAddParam(cmdTran, "@RES_RM_TY", wsRmty); }
                    if (wsOvrBlkBk == 1)
                        vSql += ",1";
                    vSql += ")";
                    cmdTran.CommandText = vSql;
                    cmdTran.ExecuteNonQuery();
                    cmdTran.Parameters.Clear();
                    // Each pass moves one calendar day forward. The do-while always runs at least
                    // once, even if the to date is before the from date.
                    vFrmDt = vFrmDt.AddDays(+1);
                    lpCount++;
                } while (lpCount <= diffResult.TotalDays);
                return true;
            }
            catch (Exception ex)
            {
                this.LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception Ex) { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally
            {

            }
        }
        /// <summary>
        /// Covers the same nights as the overload above, but takes each night's room count from
        /// dtBlkPos and overwrites cRooms with it. A night with no matching row, or a count of ''
        /// or '0', gets no row.
        /// </summary>
        private bool fnRoomBlockPosCreate(string cCompanyID, DateTime cFromDt, DateTime cToDt, short cRooms, string cRoomType, string cRoomReserveNo, long cRegBlockNo, string cTrnInd, string cWLInd, DataTable dtBlkPos, SqlCommand cmdTran)
        {
            bool vRtn = false;
            DateTime vFrmDt, vTDt;
            string vSql = string.Empty, vArrayst = string.Empty;
            string vValSql = string.Empty;
            short vtotalrooms = 0;
            string vstatusdate = string.Empty;
            string vpreviousstatus = string.Empty;
            short vHouseCount = 0;
            string wsGetWaitlist = string.Empty;
            string vNxtRmBlkNo = "";
            short vCountBlkNo = 0;
            string vcompanyid = "";
            vFrmDt = cFromDt;
            if (cToDt > cFromDt) { cToDt = cToDt.AddDays(-1); }
            int loopcount = cRooms;
            try
            {
                TimeSpan diffResult;
                diffResult = cToDt - cFromDt;
                int wMaxDay;
                wMaxDay = Convert.ToInt32(diffResult.TotalDays.ToString().Replace('-', ' '));
                int lpCount = 0;
                do
                {
                    // Filtering goes through the table's DefaultView, so the filter stays on the
                    // table after the method returns. It is replaced on each pass.
                    DataView dvDate = dtBlkPos.DefaultView;
                    string dtDate = wsInit.csDate.wFormatDate(vFrmDt, csDate.wDateFormat.System, false);
                    string[] dtSplit = null;
                    // Pads the first two date parts to two digits and rejoins them with "/". For
                    // example, 3-7-year becomes 03/07/year, so it matches the STS_DT strings in
                    // the filter text.
                    if (dtDate.Contains("/")) { dtSplit = dtDate.Split('/'); } else if (dtDate.Contains("-")) { dtSplit = dtDate.Split('-'); } if (dtSplit[0].Length == 1) dtSplit[0] = "0" + dtSplit[0]; if (dtSplit[1].Length == 1) dtSplit[1] = "0" + dtSplit[1];
                    dtDate = dtSplit[0] + "/" + dtSplit[1] + "/" + dtSplit[2];
                    // The flexi room type reads its count from the FLX_RMS column; any other room
                    // type reads from FIX_RMS.
                    if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                        dvDate.RowFilter = "FLX_RMS <> '' AND FLX_RMS <> '0' AND STS_DT='" + dtDate + "'";
                    else
                        dvDate.RowFilter = "FIX_RMS <> '' AND FIX_RMS <> '0' AND STS_DT='" + dtDate + "'";
                    if (dvDate.Count != 0)
                    {
                        // Only the first matching row is used if several rows share a date.
                        if (cRoomType.Trim() == wsFlxiRmTy.Trim())
                            cRooms = Convert.ToInt16(dvDate[0]["FLX_RMS"]);
                        else
                            cRooms = Convert.ToInt16(dvDate[0]["FIX_RMS"]);
                        cmdTran.Parameters.Clear();
                        vSql = "Insert into FO_RM_BLK_POS(COMPANY_ID,RM_BLK_NO, STATUS_DT,ROOM_TY_ID,TRN_TYPE,RES_NO,ROOM";
                        // Here the flexi column depends on a transaction type of "3", not on a
                        // room-type comparison as in the overload above.
                        if (cTrnInd.Trim() == "3") vSql = vSql + ",RES_RM_TY"; // For Flexi 
                        if (wsOvrBlkBk == 1)
                            vSql += ",A_IND";
                        // The room count is negated here as in the other overload, so a FIX_RMS of
                        // 4 is stored as -4.
                        vSql += ")values(@COMPANY_ID,@RM_BLK_NO,@STATUS_DT,@ROOM_TY_ID,@TRN_TYPE,@RES_NO,-@ROOM";
                        fnAddParam(cmdTran, "@COMPANY_ID", crCompanyID);
                        fnAddParam(cmdTran, "@RM_BLK_NO", cRegBlockNo);
                        // STATUS_DT is bound as a DateTime, and the SQL type is inferred from it.
                        fnAddParam(cmdTran, "@STATUS_DT", vFrmDt);
                        fnAddParam(cmdTran, "@ROOM_TY_ID", cRoomType);
                        fnAddParam(cmdTran, "@TRN_TYPE", cTrnInd);
                        fnAddParam(cmdTran, "@RES_NO", cRoomReserveNo);
                        fnAddParam(cmdTran, "@ROOM", cRooms);
                        if (cTrnInd.Trim() == "3") { vSql = vSql + ",@RES_RM_TY"; fnAddParam(cmdTran, "@RES_RM_TY", wsRmty); }
                        if (wsOvrBlkBk == 1)
                            vSql += ",1";
                        vSql += ")";
                        cmdTran.CommandText = vSql;
                        cmdTran.ExecuteNonQuery();
                        cmdTran.Parameters.Clear();
                    }
                    vFrmDt = vFrmDt.AddDays(1);
                    lpCount++;
                } while (lpCount <= diffResult.TotalDays);
                return true;
            }
            catch (Exception ex)
            {
                this.LogErr = ex.Message + "<br>" + ex.InnerException + "<br>" + ex.Source + "<br>" + ex.StackTrace + "<br>" + ex.TargetSite;
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB(ex.Message.ToString(), crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception Ex) { }
                throw new Exception(ex.Message + ex.StackTrace);
            }
            finally
            {

            }
        }
        /// <summary>
        /// Looks up the FO_Trn_Type row for the company and an upper-cased type id, and returns its
        /// Trn_Sno plus one. For example, a stored 41 returns 42. If no row is found, it returns 0.
        /// It does not write the new number back.
        /// </summary>
        private long FOTrnSno(string Trn_Type_Id, SqlCommand cmdTran, string strCommonCmpId)
        {
            long wbTrn_Sno = 0;
            // Upper() on the column and ToUpper on the argument make the match ignore case.
            string wbSql = " Select *  from FO_Trn_Type where Company_ID = @Company_ID and  Upper(Trn_Ty_Id) = @Trn_Ty_Id";

            cmdTran.CommandText = wbSql;
            cmdTran.Parameters.Clear();
            fnAddParam(cmdTran, "@Company_ID", strCommonCmpId);
            fnAddParam(cmdTran, "@Trn_Ty_Id", Trn_Type_Id.ToUpper().Trim());

            // The adapter runs the shared command's current text, so any later caller must set its
            // own CommandText.
            SqlDataAdapter wbAdapter = new SqlDataAdapter(cmdTran);
            DataSet wbDs = new DataSet();
            wbAdapter.Fill(wbDs);
            cmdTran.Parameters.Clear();

            // Only the first row of the result is read, even though the query selects every
            // column.
            if (wbDs.Tables[0].Rows.Count != 0)
            {
                wbTrn_Sno = Convert.ToInt64(wbDs.Tables[0].Rows[0]["Trn_Sno"]);
                wbTrn_Sno = wbTrn_Sno + 1;
            }

            if (wbTrn_Sno == 0)
                return 0;
            else
                return Convert.ToInt64(wbTrn_Sno.ToString());
        }
        /// <summary>
        /// Asks GreenwichMeanTime for a SQL time expression for the company, runs "SELECT" with
        /// that expression on the shared command, and cuts the last three characters off the text
        /// result. If the result were 10:15:30, the caller would get 10:15.
        /// </summary>
        private string fnGetTime(SqlCommand cmdTran)
        {
            GreenwichMeanTime wsBase = new GreenwichMeanTime();
            string wsGMTTime = wsBase.fnGetGMTTime(crCompanyID, crConString, "1");
            string sqlFormat = "";
            string wsGMT = wsBase.fnGetGMT(GreenwichMeanTime.wGMT.System, wsGMTTime, ref sqlFormat);
            cmdTran.CommandText = "SELECT " + wsGMT;
            // A result shorter than three characters makes Remove throw, and this method has no
            // catch block.
            string wsGBTime = Convert.ToString(cmdTran.ExecuteScalar());
            wsGBTime = wsGBTime.Remove(wsGBTime.Length - 3);
            return wsGBTime;
        }
        /// <summary>
        /// Binds a null value as an empty string rather than DBNull. AddWithValue infers the SQL
        /// type from the .NET type of the value.
        /// </summary>
        private static void fnAddParam(SqlCommand cmdTran, string wsParamName, object wsParamValue)
        {
            cmdTran.Parameters.AddWithValue(wsParamName, wsParamValue ?? "");
        }

    }
}
