/*
 * Writes one channel booking into the front-office reservation tables. All work runs on the
 * caller's transaction command, and nearly every input comes from class fields filled before the
 * call. It first works out pax, tariff occupancy, plan and package values, then either snapshots
 * and updates an existing FO_RESERVE row or inserts a new one. Next it reposts room-block
 * positions when a block number is set. Finally it rewrites child charges, the per-night tariff
 * log, package lines, room positions and detail rows. It returns false only when a modify finds no
 * row; other failures throw.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Security.Cryptography;
using CommonFunction;
using WinTariffPosting;
using System.Collections;
using System.Text.RegularExpressions;
using EncryptDecypt;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// cmdTran must carry an open connection and transaction, because every statement here and
        /// in the helper calls runs on it, and this method issues no commit itself. _dtTrfLog gives
        /// one row per night with ArriveDt and TarifAmt. A nonzero intReInst also copies the old
        /// row to FO_RESERVE2 on modify. objGlobTime supplies the property clock, and objCmnData
        /// the plan, package and time lookups.
        /// </summary>
        private bool CreateFoReserve_multiRow(System.Data.DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, GreenwichMeanTime objGlobTime, clsCommonData objCmnData)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // Find no of pax
            int iPax = 0;
            string lcSql;
            string lcRest = string.Empty;
            string lcGname = String.Empty;
            string lcContNm = String.Empty;

            bool IsSuccess = false;

            string lcField = String.Empty;
            string lcInsertSql = String.Empty;
            string lcStr = String.Empty;

            // Holds the UPDATE statement, which only the modify branch uses; the insert branch
            // builds parallel name and value strings instead.
            StringBuilder sql = new StringBuilder();

            // These fields feed values written later. CRSUserID becomes Reserve_By and the update
            // and tariff-log user columns. strComPmsId becomes Guest_Party_Id. strTravPmsId
            // becomes Trv_Agent_Id and also decides whether room-block positions are reposted.
            CRSUserID = crGdsCode; 
            strComPmsId = crCompanyCode;
            // wsStat is fixed at 1 here and this method never reassigns it. It is written as both
            // Reserve_Status and Reserve_Ty, and it picks the room-position call at the end.
            wsStat = 1;

            // The conversion rate is fixed at 1, so Conv_Rate holds 1 on both update and insert.
            wsConvr = 1;
            strTravPmsId = crTrvAgentCode;

            string lcTEtm = "";
            // wsgmt1 is the company's GMT-adjusted time. B_Dt is its date-only form and A_Dt its
            // date-time form. Both are spliced into SQL with no added quotes, so each must already
            // be a complete SQL value by itself. The tariff-log loop evaluates A_Dt with a SELECT
            // to get a plain value.
            string wsgmt1 = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");
            string B_Dt = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.OnlyDate, wsgmt1, ref lcTEtm);
            string A_Dt = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.DateTime, wsgmt1, ref lcTEtm);

            // wsGcntr is a field, so the company country is queried only while it is empty and is
            // then reused by later calls on the same object. If no MST_COMPANY row exists,
            // ExecuteScalar returns null and the ToString call throws.
            if (wsGcntr == "")
            {
                crSql = " SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID='" + crCompanyID + "'";
                cmdTran.CommandText = crSql;
                wsGcntr = cmdTran.ExecuteScalar().ToString().Trim();
            }

            // Pax is adults plus the three child bands. For example, 2 adults, 1 band-1 child and
            // no others give 3. It is written as Pax on update and insert, and as T_PX in the
            // tariff log.
            iPax = Convert.ToInt32(wsAdl) + Convert.ToInt32(wsCh1) + Convert.ToInt32(wsCh2) + Convert.ToInt32(wsCh3);

            // wsTrcnt is stored as Tariff_Occup_For on both the update and the insert path.
            wsTrcnt = fnGetNewTariffCount(crCompanyID, wsRmty.Trim(), iPax, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);

            // The plan id from the tariff table is only a fallback; fnRetPlanId below replaces it
            // whenever it returns a row.
            wsPlnid = objCmnData.getPlanTrf(crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, csDate.wFormatDate(wsAdt), cmdTran, IsDBool);
            try
            {
                // Only the first returned row is used. The plan id is always taken from it, but
                // each amount field changes only when its column is non-blank. A blank column
                // leaves the field with whatever it held before, possibly from an earlier booking
                // on the same object. Any exception is logged and swallowed, so a plan lookup
                // problem never stops the booking.
                System.Data.DataTable dtRetPlan = objCmnData.fnRetPlanId(cmdTran, crCompanyID, wsRmty.Trim(), wsRtty,wsCurid, crArrival, crDeparture);
                if (dtRetPlan!=null && dtRetPlan.Rows.Count>0)
                {
                    wsPlnid     = dtRetPlan.Rows[0]["DPlanId"].ToString().Trim();
                    if (dtRetPlan.Rows[0]["DPlanAmt"].ToString().Trim() != "")
                        wsPlnAmt    =Convert.ToDouble(dtRetPlan.Rows[0]["DPlanAmt"].ToString().Trim());
                    if (dtRetPlan.Rows[0]["DPlanCAmt"].ToString().Trim() != "")
                        wsPcam1     = Convert.ToDouble(dtRetPlan.Rows[0]["DPlanCAmt"].ToString().Trim());
                    if (dtRetPlan.Rows[0]["DPlanCAmt2"].ToString().Trim() != "")
                        wsPcam2     = Convert.ToDouble(dtRetPlan.Rows[0]["DPlanCAmt2"].ToString().Trim());
                    if (dtRetPlan.Rows[0]["DPlanCAmt3"].ToString().Trim() != "")
                        wsPcam3     = Convert.ToDouble(dtRetPlan.Rows[0]["DPlanCAmt3"].ToString().Trim());
                }
            }
            catch (Exception ex)
            {
                // Logging has its own try so that a failure to write the log is dropped too, and
                // processing continues with the plan values already held.
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB("" + ex.Message.ToString() + "", crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception exp)
                { }
            }

            try
            {
                // wsDisFood decides later whether package lines in AAFO0M0121 are rebuilt (value
                // 1), and it is written to DISC_FOOD when nonzero. After an exception it keeps its
                // prior value.
                wsDisFood = objCmnData.fnCheckPackageApplicable(crCompanyID, cmdTran, crArrival, IsTrfYrAppl, IsDBool, crRoomType, crRateCode, crCurrency);
            }
            catch (Exception ex)
            {
                try
                {
                    ClsDataBaseLog objLog = new ClsDataBaseLog();
                    objLog.fnCreateLogtoDB("" + ex.Message.ToString() + "", crCompanyID, crGdsCode, crConString, crGdsCode);
                }
                catch (Exception exp)
                { }
            }

            // For Modify
            string amt;
            // These locals are declared once and shared by the modify branch, the block-position
            // code and the tariff-log loop further down; amt and wsQry are reused for several
            // statements.
            SqlDataAdapter cmdAdapter;
            DataSet dSet;
            string strF0Time;
            string[] wsTime;
            XmlNodeList xmlNode;
            string strTrsType;
            string strTrsRooms;
            DataSet dsRM_Blk_pos;
            SqlDataAdapter cmdAdapter_pos;
            string wsQry;
            DataSet dSetNew;
            SqlDataAdapter cmdAdapter_rms;
            int intTotMiscRooms;
            int intTotPostingRooms;
            int intTotMiscDay;
            int intPostingDay;
            SqlDataAdapter cmdAdapterTS;
            DataSet dSetTS;
            string strCheckTrialoDef;
            // Modify path: a type-2 request with reservation type E, or a channel mode of MODIFY.
            // The new-booking test further down is a separate if, evaluated after this one.
            if ((wsReqTy == 2 && wsResty.Trim() == "E") || crChmgrMode.ToUpper() == "MODIFY")
            {
                // Looks up the row being changed. R_No is added only when W3_IND is 1. When a
                // channel line id is given, O_NM_LINE narrows the match, so rows sharing a
                // Reserve_No can be told apart by line.
                amt = "Select * From Fo_Reserve Where Company_ID = '" + crCompanyID + "'";
                if (W3_IND == 1)
                    amt = amt + " And R_No = " + wsPmEno;

                amt = amt + " And Reserve_No = " + wsPmrno;

                if (crChmgrResId != null && crChmgrResId != "")
                    amt = amt + " AND O_NM_LINE='" + crChmgrResId + "'";

                cmdTran.CommandText = amt;
                cmdAdapter = new SqlDataAdapter(cmdTran);
                dSet = new DataSet();
                cmdAdapter.Fill(dSet);
                // With no matching row the method returns false before anything has been written.
                // This is the only false return.
                if (dSet.Tables[0].Rows.Count <= 0)
                {
                    return false;
                }
                // Fills a null A_Dt from Update_Dt first. The FO_RESERVE1 check below joins on
                // A_DT equality, and a NULL never equals anything. Without this step the count
                // would stay 0 and the row would be copied again on every modify.
                lcSql = " Update FO_RESERVE set A_Dt = Update_Dt where  Company_Id = '" + crCompanyID.Trim() + "' and  Reserve_No = " + wsPmrno + " and A_Dt is null";

                if (crChmgrResId != null && crChmgrResId != "")
                    lcSql = lcSql + " AND O_NM_LINE='" + crChmgrResId + "'";

                cmdTran.CommandText = lcSql;
                cmdTran.ExecuteNonQuery();

                // On reinstatement the current row is copied to FO_RESERVE2 before it changes.
                // UPDATE_BY and UPDATE_DT map to U_BY and U_DT, and the last three columns take
                // wsRes_Ty, wsReInstB_Dt and wsReInst_Rson. wsRes_Ty is spliced unquoted, so it
                // must be a number or SQL expression.
                if (intReInst != 0)
                {
                    amt = "INSERT INTO FO_RESERVE2(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT," +
                            "ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID," +
                            "GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1," +
                            "CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT, " +
                            "SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF, " +
                            "TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,"+
                            "WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES)  " +

                            "SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT, " +
                            "DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM," +
                            "GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE," +
                            "CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID," +
                            "MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER, " +
                            "TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY," +
                            "CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT," + wsRes_Ty + ",'" + wsReInstB_Dt + "','" + wsReInst_Rson + "' FROM FO_RESERVE "


                        + "Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";

                    if (crChmgrResId != null && crChmgrResId != "")
                        amt = amt + " AND O_NM_LINE='" + crChmgrResId + "'";

                    cmdTran.CommandText = amt;
                    cmdTran.ExecuteNonQuery();
                }

                // Counts FO_RESERVE rows that already have a FO_RESERVE1 copy with the same A_DT.
                // The current row is copied only when no such copy exists, so each version keyed
                // by its A_DT is kept once. The copy uses Select *, so FO_RESERVE1 needs the same
                // columns in the same order as FO_RESERVE.
                SQL = " SELECT COUNT(*)AS COUNT FROM FO_RESERVE A " +
                 " INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT " +
                 " AND A.Reserve_No = " + wsPmrno + " where A.Company_Id = '" + crCompanyID.Trim() + "'";

                cmdTran.CommandText = SQL;
                cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());

                if (cnt == 0)
                {
                    lcSql = "Insert Into FO_RESERVE1  Select * from FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";
                    cmdTran.CommandText = lcSql;
                    cmdTran.ExecuteNonQuery();
                }

                // Update columns fall into two groups. Some are written only when the incoming
                // value is non-blank, so a blank keeps what is stored. Others are set to NULL when
                // blank, so a blank clears them. Every fragment ends with a comma up to SH_IND;
                // every fragment after it begins with one.
                sql.Append("Update Fo_Reserve set ");
                sql.Append(" Room_Ty_Id='" + wsRmty.Trim() + "',");
                sql.Append("Arrival_Dt='" + csDate.wFormatDate(wsAdt, csDate.wDateFormat.MM_DD_YYYY) + "',");
                sql.Append("Arrival_Tm='" + wsAtm.Trim() + "',");
                // Flight numbers are cut to 30 characters by SQL LEFT, and a blank value clears
                // the column.
                if (wsAfl.Trim() != "")
                {
                    sql.Append("Arrival_Flight=LEFT('" + wsAfl + "',30),");
                }
                else { sql.Append("Arrival_Flight=NULL,"); }
                sql.Append("Departure_Dt='" + csDate.wFormatDate(wsDdt, csDate.wDateFormat.MM_DD_YYYY) + "',");
                sql.Append("Departure_Tm='" + wsDtm.Trim() + "',");
                if (wsDfl.Trim() != "")
                {
                    sql.Append("Departure_Flight=LEFT('" + wsDfl + "',30),");
                }
                else { sql.Append("Departure_Flight=NULL,"); }
                // Room and occupant counts are spliced as raw numbers, with no quotes.
                sql.Append("Reserve_Rooms="+ wsRms + ",");
                sql.Append("Pax=" + iPax + ",");
                sql.Append("Adult=" + wsAdl + ",");
                sql.Append("Child=" + wsCh1 + ",");
                sql.Append("Ch_2=" + wsCh2 + ",");
                sql.Append("Ch_3=" + wsCh3 + ",");
                // The infant count goes to A4_Ind only when J1_IND is 1; otherwise the column is
                // cleared.
                if (J1_IND == 1)
                {
                    sql.Append("A4_Ind='" + wsInf + "',");
                }
                else { sql.Append("A4_Ind=NULL,"); }
                sql.Append("Guest_Id=" + wsPGid + ",");
                sql.Append("Gend_Id='" + wsGgend.Trim() + "',");
                
                // strComPmsId was set from crCompanyCode at the start of the method.
                if (strComPmsId.Trim() != "")
                    sql.Append("Guest_Party_Id='" + strComPmsId + "',");
                else
                    sql.Append("Guest_Party_Id=NULL,");

                if (wsCnm.Trim() != "")
                    sql.Append("GUEST_PARTY_NM=LEFT('" + wsCnm.Replace("'", "''") + "',40),");
                else
                    sql.Append("GUEST_PARTY_NM=NULL,");

                sql.Append("Guest1_Title_Id='" + wsGtit.Trim() + "',");
                // Name formats by DefaultNameInd. With 0 or 1 the name is 'Last, First', 'Last, '
                // when only a last name exists, or the first name alone. With 2 it is 'First
                // Last'. Last Grant and first Ella give 'Grant, Ella' or 'Ella Grant'. With any
                // other value Guest1_NM is not touched. Single quotes are doubled so they stay
                // inside the SQL literal.
                if (DefaultNameInd == 1 || DefaultNameInd == 0)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        lcGname = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        lcGname = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        lcGname = wsGfnm.Trim();

                    sql.Append("Guest1_NM=LEFT('" + lcGname.Replace("'", "''") + "',40),");
                }
                else if (DefaultNameInd == 2)
                {
                    sql.Append("Guest1_NM=LEFT('" + wsGfnm.Trim().Replace("'", "''") + " " + wsGlnm.Trim().Replace("'", "''") + "',40),");
                }
                // Separate first and last name columns are kept only for formats 1 and 2, cut to
                // 30 and 25 characters.
                if (DefaultNameInd == 1 || DefaultNameInd == 2)
                {
                    sql.Append("C2_N1=LEFT('" + wsGfnm.Replace("'", "''") + "',30),");
                    sql.Append("C2_N2=LEFT('" + wsGlnm.Replace("'", "''") + "',25),");
                }

                // The contact name follows the same formats, except that a last name alone gets no
                // trailing comma. For formats 0 and 2, two blank parts give a single space. The
                // Trim check below treats that as empty, so Cont_NM keeps its stored value.
                if (DefaultNameInd == 1)
                {
                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                        lcContNm = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "")
                        lcContNm = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "")
                        lcContNm = wsBfnm.Trim();
                }
                else if (DefaultNameInd == 2)
                    lcContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                else if (DefaultNameInd == 0)
                {
                    lcContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }

                // Guest address lines are written only when non-blank, so an empty incoming line
                // keeps the stored one.
                if (wsGa1.Trim() != "")
                    sql.Append("Add1=LEFT('" + wsGa1.Replace("'", "''") + "',40),");

                if (wsGa2.Trim() != "")
                    sql.Append("Add2=LEFT('" + wsGa2.Replace("'", "''") + "',40),");

                if (wsGa3.Trim() != "")
                    sql.Append("Add3=LEFT('" + wsGa3.Replace("'", "''") + "',40),");

                if (wsGcity.Trim() != "")
                    sql.Append("Place=LEFT('" + wsGcity.Replace("'", "''") + "',25),");

                if (wsGzip.Trim() != "")
                    sql.Append("Pin_Cd=LEFT('" + wsGzip.Replace("'", "''") + "',10),");

                // Country_Id always comes from wsGcntr, which the start of the method fills from
                // MST_COMPANY when it is empty; it is cut to 4 characters.
                sql.Append("Country_Id=LEFT('" + wsGcntr + "',4),");

                if (wsGrtel.Trim() != "")
                    sql.Append("Tel=LEFT('" + wsGrtel.Replace("'", "''") + "',40),");

                if (wsGeml.Trim() != "")
                    sql.Append("EMail=LEFT('" + wsGeml.Replace("'", "''") + "',200),");

                if (wsGmob.Trim() != "")
                    sql.Append("Mobile=LEFT('" + wsGmob.Replace("'", "''") + "',40),");

                if (lcContNm.Trim() != "")
                    sql.Append("Cont_NM=LEFT('" + lcContNm.Replace("'", "''") + "',40),");

                if (wsBa1.Trim() != "")
                    sql.Append("Cont_Add1=LEFT('" + wsBa1.Replace("'", "''") + "',40),");

                if (wsBa2.Trim() != "")
                    sql.Append("Cont_Add2=LEFT('" + wsBa2.Replace("'", "''") + "',40),");

                if (wsBa3.Trim() != "")
                    sql.Append("Cont_Add3=LEFT('" + wsBa3.Replace("'", "''") + "',40),");

                if (wsBcity.Trim() != "")
                    sql.Append("Cont_Place=LEFT('" + wsBcity.Replace("'", "''") + "',25),");

                if (wsBzip.Trim() != "")
                    sql.Append("Cont_Pin_Cd=LEFT('" + wsBzip.Replace("'", "''") + "',10),");

                if (wsBrtel.Trim() != "")
                    sql.Append("Cont_Tel=LEFT('" + wsBrtel.Replace("'", "''") + "',40),");

                if (wsBeml.Trim() != "")
                    sql.Append("Cont_EMail=LEFT('" + wsBeml.Replace("'", "''") + "',40),");

                // Remarks have single quotes doubled and each \n turned into \r\n, then are cut to
                // their column lengths (800, 800, 300, 240).
                if (wsRemr1.Trim() != "")
                    sql.Append("Sp_Instruct=LEFT('" + wsRemr1.Replace("'", "''").Replace("\n", "\r\n") + "',800),");

                if (wsRemr2.Trim() != "")
                    sql.Append("Sp_Message=LEFT('" + wsRemr2.Replace("'", "''").Replace("\n", "\r\n") + "',800),");

                if (wsCheckin.Trim() != "")
                    sql.Append("H2_NM=LEFT('" + wsCheckin.Replace("'", "''").Replace("\n", "\r\n") + "',300),");

                // Rem2 takes wsRemr3 when present, otherwise wsFoIns; with neither, it keeps its
                // stored value.
                if (wsRemr3.Trim() != "")
                    sql.Append("Rem2=LEFT('" + wsRemr3.Replace("'", "''").Replace("\n", "\r\n") + "',240),");
                else if (wsFoIns.Trim() != "")
                    sql.Append("Rem2=LEFT('" + wsFoIns.Replace("'", "''").Replace("\n", "\r\n") + "',240),");

                // PS_NAR prefers wsVstSts, then wsPsNar, and is cleared when both are empty.
                // wsVstSts gets quote doubling and newline handling; wsPsNar is written as it is.
                if (wsVstSts.Trim() != "")
                    sql.Append("Ps_Nar='" + wsVstSts.Replace("'", "''").Replace("\n", "\r\n") + "',");
                else if (wsPsNar != "")
                    sql.Append("PS_NAR='" + wsPsNar + "',");
                else
                    sql.Append("PS_NAR=NULL,");

                // Source and segment ids are always written here, even when blank; the insert path
                // stores NULL for blanks.
                sql.Append("Busin_Source_Id='" + wsBsrc + "',");
                sql.Append("Mark_Segmnt_Id='" + wsMksgt + "',");

                if (wsGTy.Trim() != "")
                    sql.Append("Guest_ty_id='" + wsGTy + "',");

                // The group number is spliced as a raw number here, while the insert path quotes
                // it; a blank clears the column.
                if (wsGrp.Trim() != "")
                    sql.Append("d2_no=" + wsGrp + ",");
                else
                    sql.Append("d2_no=NULL,");

                if (wsGTax.Trim() != "")
                    sql.Append("DYN1='" + wsGTax + "',");
                else
                    sql.Append("DYN1=NULL,");

                if (wsPBillNo.Trim() != "")
                    sql.Append("DYN1_ID='" + wsPBillNo + "',");
                else
                    sql.Append("DYN1_ID=NULL,");

                if (wsUPLN.Trim() != "")
                    sql.Append("UPLN='" + wsUPLN + "',");
                else
                    sql.Append("UPLN=NULL,");

                // AT1_DT and E_D go through wFormatDate with its extra true argument, and are
                // cleared when blank.
                if (wsAt1Dt.Trim() != "")
                    sql.Append("AT1_DT='" + csDate.wFormatDate(wsAt1Dt, csDate.wDateFormat.MM_DD_YYYY, true) + "',");
                else
                    sql.Append("AT1_DT=NULL,");

                if (wsED.Trim() != "")
                    sql.Append("E_D='" + csDate.wFormatDate(wsED, csDate.wDateFormat.MM_DD_YYYY, true) + "',");
                else
                    sql.Append("E_D=NULL,");

                if (wsRTCLS.Trim() != "")
                    sql.Append("RATE_CLASS_TYPE='" + wsRTCLS + "',");
                else
                    sql.Append("RATE_CLASS_TYPE=NULL,");

                if (wsSalp.Trim() != "")
                    sql.Append("sale_p_id='" + wsSalp + "',");

                if (wsBinst.Trim() != "")
                    sql.Append("Bill_Inst_Id='" + wsBinst + "',");

                // Tariff, discount and extra-charge amounts are written as raw numbers, zero
                // included. The insert path stores NULL for zero discounts and extra charges.
                sql.Append("Tariff=" + wsTramt + ",");
                sql.Append("Tariff_Occup_For=" + wsTrcnt + ",");
                sql.Append("Tariff_Disc_Per=" + wsTrdp + ",");
                sql.Append("Tariff_Disc_Amt=" + wsTrda + ",");

                // Disc_Ty_Id is written only when non-blank, cut to 80 characters.
                if (wsTrdn.Trim() != "")
                    sql.Append("Disc_Ty_Id=LEFT('" + wsTrdn + "',80),");

                sql.Append("DISC_LIQR=" + wsTrdaF + ",");

                // Plan_Id is written only when a plan id was found, so an empty id keeps the
                // stored plan.
                if (wsPlnid != "")
                    sql.Append("Plan_Id='" + wsPlnid + "',");

                sql.Append("Extra_Adl_Chr=" + wsEaamt + ",");
                sql.Append("Extra_Child_Chr=" + wsEcam1 + ",");

                // Foreign-currency tariff and extra charges are always written, whatever their
                // value.
                sql.Append("Tariff_Forn=" + wsTramt_f + ",");
                sql.Append("Extra_Adult_Forn=" + wsEaamt_f + ",");
                sql.Append("Extra_Child_Forn=" + wsEcam1_f + ",");

                sql.Append("Rate_Ty_Id='" + wsRtty + "',");
                sql.Append("Currency_Id='" + wsCurid + "',");

                // REGN_ID, A6_IND and N_NM take wsUpRms, wsUpResTy and wsUpRes, and each is
                // cleared when blank.
                if (wsUpRms.Trim() != "")
                    sql.Append("REGN_ID=LEFT('" + wsUpRms + "',8),");
                else
                    sql.Append("REGN_ID=NULL,");

                if (wsUpResTy.Trim() != "")
                    sql.Append("A6_IND='" + wsUpResTy + "',");
                else
                    sql.Append("A6_IND=NULL,");

                if (wsUpRes.Trim() != "")
                    sql.Append("N_NM=LEFT('" + wsUpRes + "',20),");
                else
                    sql.Append("N_NM=NULL,");

                // Conversion rate, status and type are written as quoted strings. With wsConvr and
                // wsStat fixed above, each is '1'.
                sql.Append("Conv_Rate='" + wsConvr + "',");

                sql.Append("Reserve_Status='" + wsStat + "',");
                sql.Append("Reserve_Ty='" + wsStat + "',");

                // Company address lines are written only when non-blank, so blanks keep the stored
                // values.
                if (wsCa1.Trim() != "")
                    sql.Append("CAdd1=LEFT('" + wsCa1.Replace("'", "''") + "',40),");
                if (wsCa2.Trim() != "")
                    sql.Append("CAdd2=LEFT('" + wsCa2.Replace("'", "''") + "',40),");
                if (wsCa3.Trim() != "")
                    sql.Append("CAdd3=LEFT('" + wsCa3.Replace("'", "''") + "',40),");
                if (wsCcity.Trim() != "")
                    sql.Append("CPlace=LEFT('" + wsCcity.Replace("'", "''") + "',25),");
                if (wsCzip.Trim() != "")
                    sql.Append("CPin_Cd=LEFT('" + wsCzip.Replace("'", "''") + "',10),");
                if (wsCtel1.Trim() != "")
                    sql.Append("CTel=LEFT('" + wsCtel1.Replace("'", "''") + "',40),");
                // Payment and card fields are written only when present. Card expiry is cleared
                // when blank, and Dob is always cleared.
                if (wsPaymd.Trim() != "")
                    sql.Append("Payment_Mode_Id='" + wsPaymd + "',");
                if (wsCcid.Trim() != "")
                    sql.Append("CCard_Party_Id='" + wsCcid + "',");
                if (wsCcno.Trim() != "")
                    sql.Append("CCard_No=LEFT('" + wsCcno + "',20),");

                if (wsCcedt.Trim() != "")
                    sql.Append("CCard_Exp_Dt='" + csDate.wFormatDate(wsCcedt, csDate.wDateFormat.MM_DD_YYYY) + "',");
                else
                    sql.Append("CCard_Exp_Dt=NULL,");

                sql.Append("Dob=NULL,");

                sql.Append("Lang_Id='" + sLanguage + "',");
                sql.Append("Cntry_Res_Id='" + wsGNat + "',");
                // Transfer flags apply when JJ_IND is 1 or 2 and K2_IND is not 2. wsPkChrg sets
                // A5_IND to 1, otherwise wsPkup sets 2. wsDpChrg and wsDrop do the same for
                // A1_IND. With neither flag set, the column keeps its stored value.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND != 2)
                {
                    if (wsPkChrg)
                    {
                        sql.Append("A5_IND=1,");
                    }
                    else if (wsPkup)
                    {
                        sql.Append("A5_IND=2,");
                    }
                    if (wsDpChrg)
                    {
                        sql.Append("A1_IND=1,");
                    }
                    else if (wsDrop)
                    {
                        sql.Append("A1_IND=2,");
                    }
                }

                // With J2_IND at 1, C8_ID gets strBkPmsId spliced unquoted, or NULL when it is
                // empty.
                if (J2_IND == 1)
                {
                    sql.Append("C8_ID=" + (strBkPmsId != "" ? strBkPmsId : "NULL") + ",");
                }
                // Cr_C_Dt takes wsTNT_DT in MM_DD_YYYY form, or NULL when it is empty.
                if (wsTNT_DT != "")
                    sql.Append("Cr_C_Dt='" + csDate.wFormatDate(wsTNT_DT, csDate.wDateFormat.MM_DD_YYYY) + "',");
                else
                    sql.Append("Cr_C_Dt=NULL,");

                sql.Append("L_No=NULL,");

                // UPDATE_DT and A_DT both take the new timestamp. Moving A_DT forward means the
                // FO_RESERVE1 copy taken above, keyed by the old A_DT, no longer matches. The next
                // modify therefore saves this version as well.
                sql.Append("UPDATE_BY='" + CRSUserID + "',");
                sql.Append("UPDATE_DT=" + A_Dt + ",");
                sql.Append("A_DT=" + A_Dt + ",");

                if (wsGuestSta.Trim() != "")
                    sql.Append("Guest_status_Id='" + wsGuestSta + "',");
                if (wschannel != "")
                    sql.Append("M_Ind='" + wschannel + "',");

                if (wsvoucherNo != "")
                    sql.Append("Rem1=LEFT('" + wsvoucherNo + "',80),");

                // O_Nm is always overwritten with the channel reference, cut to 40 characters.
                sql.Append("O_Nm=LEFT('" + wsRefNo + "',40),");

                if (wsProm != "")
                    sql.Append("B1_ID=LEFT('" + wsProm + "',100),");

                // F2_ID is 1 when wsRtFix is 0 and NULL otherwise; the insert path uses the same
                // rule.
                if (wsRtFix != 0)
                    sql.Append("F2_ID=NULL,");
                else
                    sql.Append("F2_ID=1,");

                if (wsResMode != "")
                    sql.Append("RESV_MODE_ID='" + wsResMode + "',");
                sql.Append("Trv_Agent_Id='" + strTravPmsId.Trim() + "',");
                // Rm_Blk_No mirrors VBLKNO, which also switches on the block-position work after
                // this branch.
                if (VBLKNO != 0)
                    sql.Append("Rm_Blk_No=" + VBLKNO + ",");
                else
                    sql.Append("Rm_Blk_No=NULL,");
                // G1_ID is set only when a source id is given, so a blank keeps the stored value.
                if (wsSourceID != "")
                    sql.Append("G1_ID= '" + wsSourceID.Trim() + "',");

                sql.Append("BS=NULL,");

                if (wsTrdty.Trim() != "")
                {
                    sql.Append("B2_ID= '" + wsTrdty.Trim() + "', ");
                }
                else
                {
                    sql.Append("B2_ID=NULL, ");
                }
                if (wsCrDR_A != 0)
                    sql.Append(" DR_A=" + wsCrDR_A + ",");
                else
                    sql.Append(" DR_A=NULL,");

                if (wsCrDR_D.Trim() != "")
                    sql.Append(" DR_D= '" + csDate.wFormatDate(wsCrDR_D, csDate.wDateFormat.MM_DD_YYYY) + "',");
                else
                    sql.Append(" DR_D=NULL,");

                if (wsCmpl_Rem.Trim() != "")
                    sql.Append(" A2_RM= LEFT('" + wsCmpl_Rem + "',20),");
                else
                    sql.Append(" A2_RM=NULL,");

                if (wsDisFood != 0)
                    sql.Append(" DISC_FOOD=" + wsDisFood + ", ");
                else
                    sql.Append(" DISC_FOOD=NULL,");

                // SH_IND ends without a comma so every fragment after it can start with one. With
                // no sharer, A3_NO is cleared as well.
                if (wsSharer != "")
                {
                    sql.Append(" SH_IND=" + wsSharer + " ");
                }
                else
                {
                    sql.Append(" SH_IND=NULL, A3_NO=NULL ");
                }
                // Plan amounts come from the fields fnRetPlanId may have refreshed above, and are
                // always written.
                sql.Append(" ,PLAN_AMT=" + wsPlnAmt);
                sql.Append(" ,PLAN_AMT_FORN=" + wsPlnAmt_f);
                sql.Append(" ,PL_C=" + wsPcam1);
                sql.Append(" ,PL_C_F=" + wsPcam1_f);


                sql.Append(" ,A3_1=NULL");

                // These flags are stored as 1 or NULL, whatever their nonzero value.
                if (wsC5Id != 0)
                    sql.Append(" ,C5_ID=1");
                else
                    sql.Append(" ,C5_ID=NULL");

                if (wsK_Ind != 0)
                    sql.Append(" ,K_IND=1");
                else
                    sql.Append(" ,K_IND=NULL");

                if (wsGr_Ldr != 0)
                    sql.Append(" ,C4_ID=1");
                else
                    sql.Append(" ,C4_ID=NULL");

                if (wsVisitPurpose != "")
                    sql.Append(" ,H1_ID='" + wsVisitPurpose + "'");
                else
                    sql.Append(" ,H1_ID=NULL");

                // Matches on company, R_No when W3_IND is 1, and Reserve_No.
                sql.Append(" WHERE ");
                sql.Append(" Company_Id='" + crCompanyID + "' AND");
                if (W3_IND == 1)
                    sql.Append(" R_No= " + wsPmEno + " AND");
                sql.Append(" Reserve_No= " + wsPmrno);


                cmdTran.CommandText = sql.ToString();
                cmdTran.ExecuteNonQuery();
            }

            strF0Time = "";

            // The global time string must contain a space followed by a time. The second token,
            // say 14:35:20, becomes 14.35, later inserted unquoted as Reserve_Tm. A string with no
            // space throws when the split result is indexed.
            strF0Time = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            
            wsTime = strF0Time.Split(' ');
            strF0Time = wsTime[1].ToString().Replace(':', '.').Substring(0, 5);

            // xmlNode stays null, so a new row's BS value is always NULL.
            xmlNode = null;

            lcStr = "";
            // New-booking path. lcField collects column names and lcStr the matching values,
            // joined into one INSERT. Every column appended must get exactly one value at the same
            // position. The 55 names appended in one run below, Add1 to Cntry_Res_Id, are matched
            // in order by the 55 values that follow. Changing either list means changing the other
            // at the same point.
            if (wsReqTy == 1 || wsResty.Trim() == "N" || crChmgrMode.ToUpper() == "NEW")
            {
                lcField = "Company_Id,";
                lcStr = lcStr + "'" + crCompanyID + "',";

                // R_No is included only when W3_IND is 1, the same rule the modify lookup uses.
                if (W3_IND == 1)
                {
                    lcField = lcField + "R_No,";
                    lcStr = lcStr + wsPmEno + ",";
                }

                lcField = lcField + "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                // Reserve_Dt takes B_Dt, and Reserve_Tm takes the HH.MM number built from the
                // global time; both are unquoted.
                lcStr = lcStr + wsPmrno + "," + B_Dt + ",";
                lcStr = lcStr + strF0Time + ",'" + CRSUserID.Trim() + "',";
                lcField = lcField + "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                
                // Pax is recomputed with the same formula used at the start.
                iPax = Convert.ToInt32(wsAdl) + Convert.ToInt32(wsCh1) + Convert.ToInt32(wsCh2) + Convert.ToInt32(wsCh3);

                lcStr = lcStr + "'" + wsRmty.Trim() + "','" + csDate.wFormatDate(wsAdt, csDate.wDateFormat.MM_DD_YYYY) + "','" + wsAtm.Trim() + "',";
                if (wsAfl != "")
                    lcStr = lcStr + "LEFT('" + wsAfl + "',30),";
                else
                    lcStr = lcStr + "NULL,";
                lcStr = lcStr + "'" + csDate.wFormatDate(wsDdt, csDate.wDateFormat.MM_DD_YYYY) + "','" + wsDtm.Trim() + "',";
                if (wsDfl != "")
                    lcStr = lcStr + "LEFT('" + wsDfl.Trim() + "',30),";
                else
                    lcStr = lcStr + "NULL,";
                lcStr = lcStr + wsRms + "," + iPax + ",";
                lcStr = lcStr + wsAdl + "," + wsCh1 + "," + wsCh2 + "," + wsCh3 + ",";
                // A4_Ind is always listed; its value is the infant count only when J1_IND is 1,
                // otherwise NULL.
                if (J1_IND == 1)
                {
                    lcField = lcField + "A4_Ind,";
                    lcStr = lcStr + wsInf + ",";
                }
                else
                {
                    lcField = lcField + "A4_Ind,";
                    lcStr = lcStr + "NULL,";
                }
                // Six names are listed here. The first four values follow directly; title and
                // guest name are added once the name is built.
                lcField = lcField + "Guest_Id,Gend_Id,Guest_Party_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                lcStr = lcStr + wsPGid + ",";
                if (wsGgend.Trim() != "")
                    lcStr = lcStr + "'" + wsGgend.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";
                if (strComPmsId.Trim() != "")
                    lcStr = lcStr + "'" + strComPmsId.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";
                if (wsCnm.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsCnm.Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                // Same name formats as on modify, but the result is trimmed before use, so a last
                // name alone gives 'Grant,' rather than 'Grant, '. With any other DefaultNameInd
                // value the name stays empty and '' is stored.
                if (DefaultNameInd == 1 || DefaultNameInd == 0)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "")
                        lcGname = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "")
                        lcGname = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "")
                        lcGname = wsGfnm.Trim();
                }
                else if (DefaultNameInd == 2)
                    lcGname = wsGfnm.Trim() + " " + wsGlnm.Trim();

                lcStr = lcStr + "'" + wsGtit.Trim() + "',LEFT('" + lcGname.Trim().Replace("'", "''") + "',40),";

                // C2_N1 becomes NULL when the first name is empty, but C2_N2 always gets the last
                // name, even an empty one.
                if (DefaultNameInd == 1 || DefaultNameInd == 2)
                {
                    lcField = lcField + "C2_N1,C2_N2,";
                    if (wsGfnm != "")
                        lcStr = lcStr + "LEFT('" + wsGfnm.Replace("'", "''") + "',30),";
                    else
                        lcStr = lcStr + "NULL,";
                    lcStr = lcStr + "LEFT('" + wsGlnm.Replace("'", "''") + "',25),";
                }

                // The contact name uses the same rules as on modify; a result that trims to empty
                // is stored as NULL.
                if (DefaultNameInd == 1)
                {
                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "")
                        lcContNm = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "")
                        lcContNm = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "")
                        lcContNm = wsBfnm.Trim();
                }
                else if (DefaultNameInd == 2)
                {
                    lcContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }
                else if (DefaultNameInd == 0)
                {
                    lcContNm = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }

                lcField = lcField + "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";
                lcField = lcField + "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";
                lcField = lcField + "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";

                lcField = lcField + "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";
                lcField = lcField + "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";
                
                lcField = lcField + "Reserve_Status,Reserve_Ty,CAdd1,CAdd2,";
                lcField = lcField + "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";
                lcField = lcField + "Lang_Id,Cntry_Res_Id,";

                if (wsGa1.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsGa1.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGa2.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsGa2.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGa3.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsGa3.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGcity.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsGcity.Trim().Replace("'", "''") + "',25),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGzip.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsGzip.Trim().Replace("'", "''") + "',10),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGcntr != "")
                    lcStr = lcStr + "Left('" + wsGcntr + "',4),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGrtel.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsGrtel.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGeml.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsGeml.Trim().Replace("'", "''") + "',200),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGmob.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsGmob.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (lcContNm.Trim() != "")
                    lcStr = lcStr + "LEFT('" + lcContNm.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsBa1.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsBa1.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsBa2.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsBa2.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsBa3.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsBa3.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsBcity.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsBcity.Trim().Replace("'", "''") + "',25),";
                else
                    lcStr = lcStr + "NULL,";


                if (wsBzip.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsBzip.Trim().Replace("'", "''") + "',10),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsBrtel.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsBrtel.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsBeml.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsBeml.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsRemr1.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsRemr1.Replace("'", "''").Replace("\n", "\r\n") + "',800),";
                else
                    lcStr = lcStr + "NULL,";
                if (wsRemr2.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsRemr2.Replace("'", "''").Replace("\n", "\r\n") + "',800),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsBsrc.Trim() != "")
                    lcStr = lcStr + "'" + wsBsrc.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsMksgt.Trim() != "")
                    lcStr = lcStr + "'" + wsMksgt.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGTy.Trim() != "")
                    lcStr = lcStr + "'" + wsGTy.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsBinst.Trim() != "")
                    lcStr = lcStr + "'" + wsBinst.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsGrp.Trim() != "")
                    lcStr = lcStr + "'" + wsGrp.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsSalp.Trim() != "")
                    lcStr = lcStr + "'" + wsSalp.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                // Tariff and occupancy count are quoted here, unlike on the update.
                lcStr = lcStr + "'" + wsTramt + "','" + wsTrcnt + "',";

                // Zero discounts and extra charges are stored as NULL on insert.
                if (wsTrdp != 0)
                    lcStr = lcStr + wsTrdp + ",";
                else
                    lcStr = lcStr + "NULL,";

                if (wsTrda != 0)
                    lcStr = lcStr + wsTrda + ",";
                else
                    lcStr = lcStr + "NULL,";

                if (wsTrdn != "")
                    lcStr = lcStr + "LEFT('" + wsTrdn + "',80),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsTrdaF != 0)
                    lcStr = lcStr + wsTrdaF + ",";
                else
                    lcStr = lcStr + "NULL,";

                // Plan_Id is always quoted, so an empty plan id stores '' rather than NULL.
                lcStr = lcStr + "'" + wsPlnid + "',";


                if (wsEaamt != 0)
                    lcStr = lcStr + wsEaamt + ",";
                else
                    lcStr = lcStr + "NULL,";

                if (wsEcam1 != 0)
                    lcStr = lcStr + wsEcam1 + ",";
                else
                    lcStr = lcStr + "NULL,";
                lcStr = lcStr + "'" + wsRtty + "',";

                if (wsUpRms.Trim() != "")
                    lcStr = lcStr + "'" + wsUpRms.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsUpResTy.Trim() != "")
                    lcStr = lcStr + "'" + wsUpResTy.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsUpRes.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsUpRes.Trim() + "',20),";
                else
                    lcStr = lcStr + "NULL,";

                lcStr = lcStr + "'" + wsCurid + "',";


                if (wsConvr != 0)
                    lcStr = lcStr + wsConvr + ",";
                else
                    lcStr = lcStr + "NULL,";

                // Reserve_Status is unquoted and Reserve_Ty quoted, both from wsStat.
                lcStr = lcStr + wsStat + ",";
                lcStr = lcStr + "'" + wsStat + "',";

                if (wsCa1.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsCa1.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCa2.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsCa2.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCa3.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsCa3.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCcity.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsCcity.Replace("'", "''") + "',25),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCzip.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsCzip.Trim().Replace("'", "''") + "',10),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCtel1.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsCtel1.Trim().Replace("'", "''") + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsPaymd.Trim() != "")
                    lcStr = lcStr + "'" + wsPaymd + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCcid != "")
                    lcStr = lcStr + "'" + wsCcid.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCcno.Trim() != "")
                    lcStr = lcStr + "'" + wsCcno.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCcedt.Trim() != "")
                    lcStr = lcStr + "'" + csDate.wFormatDate(wsCcedt, csDate.wDateFormat.MM_DD_YYYY) + "',";
                else
                    lcStr = lcStr + "NULL,";
                // Supplies NULL for Dob, then the language and residence country, closing the run
                // of 55 values.
                lcStr = lcStr + "NULL,'" + sLanguage + "','" + wsGNat + "',";
                // On insert, transfer flags need K2_IND to be exactly 1. Each column is listed
                // only when its flag is set, so names and values stay paired.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND == 1)
                {
                    if (wsPkChrg)
                    {
                        lcField = lcField + "A5_IND,";
                        lcStr = lcStr + "'1',";
                    }
                    else if (wsPkup)
                    {
                        lcField = lcField + "A5_IND,";
                        lcStr = lcStr + "'2',";
                    }
                    if (wsDpChrg)
                    {
                        lcField = lcField + "A1_IND,";
                        lcStr = lcStr + "'1',";
                    }
                    else if (wsDrop)
                    {
                        lcField = lcField + "A1_IND,";
                        lcStr = lcStr + "'2',";
                    }
                }

                // C8_ID is listed together with its value, so the pairing holds whether strBkPmsId
                // is present or not.
                if (J2_IND == 1)
                {
                    lcField = lcField + "C8_ID,";
                    if (strBkPmsId != "")
                        lcStr = lcStr + strBkPmsId + ",";
                    else
                        lcStr = lcStr + "NULL,";
                }

                // Six names here. Their values are wsCrLid, the wsTNT_DT date or NULL, NULL for
                // Cr_Reserve_No and L_No, then the user and the A_Dt timestamp.
                lcField = lcField + "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                lcStr = lcStr + "'" + wsCrLid.Trim() + "',";

                if (wsTNT_DT != "")
                    lcStr = lcStr + "'" + csDate.wFormatDate(wsTNT_DT, csDate.wDateFormat.MM_DD_YYYY) + "',";
                else
                    lcStr = lcStr + "NULL,";

                lcStr = lcStr + "NULL,NULL,";
                lcStr = lcStr + "'" + CRSUserID + "'," + A_Dt + ",";

                // This and the next two appends add 21 names, Guest_status_Id to A3_NO. They are
                // matched in order by the values built below.
                lcField = lcField + "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";


                lcField = lcField + "Trv_Agent_Id,Rm_Blk_No,";

                lcField = lcField + "Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";

                if (wsGuestSta.Trim() != "")
                    lcStr = lcStr + "'" + wsGuestSta.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";
                if (wschannel.Trim() != "")
                    lcStr = lcStr + "'" + wschannel.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";
                if (wsvoucherNo.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsvoucherNo + "',80),";
                else
                    lcStr = lcStr + "NULL,";
                if (wsRefNo.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsRefNo + "',40),";
                else
                    lcStr = lcStr + "NULL,";

                if (wsProm.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsProm + "',100),";
                else
                    lcStr = lcStr + "NULL,";

                // F2_ID follows the same rule as on modify: 1 when wsRtFix is 0, otherwise NULL.
                if (wsRtFix != 0)
                    lcStr = lcStr + "NULL,";
                else
                    lcStr = lcStr + "1,";

                if (wsResMode.Trim() != "")
                    lcStr = lcStr + "'" + wsResMode.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (strTravPmsId.Trim() != "")
                    lcStr = lcStr + "'" + strTravPmsId.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (VBLKNO != 0)
                    lcStr = lcStr + VBLKNO + ",";
                else
                    lcStr = lcStr + "NULL,";

                lcStr = lcStr + wsTramt_f + ",";
                lcStr = lcStr + wsEaamt_f + ",";
                lcStr = lcStr + wsEcam1_f + ",";

                if (wsSourceID.Trim() != "")
                    lcStr = lcStr + "'" + wsSourceID.Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (xmlNode != null)
                {
                    lcStr = lcStr + xmlNode.Count + ",";
                }
                else
                {
                    lcStr = lcStr + "NULL,";
                }

                if (wsTrdty.Trim() != "")
                {
                    lcStr = lcStr + "'" + wsTrdty.Trim() + "',";
                }
                else
                {
                    lcStr = lcStr + "NULL,";
                }


                if (wsDisFood != 0)
                    lcStr = lcStr + wsDisFood + ",";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCrDR_A != 0)
                    lcStr = lcStr + wsCrDR_A + ",";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCrDR_D.Trim() != "")
                    lcStr = lcStr + "'" + csDate.wFormatDate(wsCrDR_D, csDate.wDateFormat.MM_DD_YYYY).Trim() + "',";
                else
                    lcStr = lcStr + "NULL,";

                if (wsCmpl_Rem.Trim() != "")
                    lcStr = lcStr + "LEFT('" + wsCmpl_Rem + "',20),";
                else
                    lcStr = lcStr + "NULL,";
                // SH_IND and A3_NO form the last pair, and A3_NO is always NULL. The value list
                // ends here without a trailing comma, like the field list, so every later addition
                // starts with a comma.
                if (wsSharer != "")
                {
                    lcStr = lcStr + wsSharer + ",";
                    lcStr = lcStr + "NULL";
                }
                else
                {
                    lcStr = lcStr + "NULL,";
                    lcStr = lcStr + "NULL";
                }

                // Plan amounts, local and foreign, are always stored, from the fields filled by
                // the plan lookup.
                lcField = lcField + ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";

                lcStr = lcStr + "," + wsPlnAmt + ",";
                lcStr = lcStr + wsPlnAmt_f + ",";
                lcStr = lcStr + wsPcam1 + ",";
                lcStr = lcStr + wsPcam1_f;

                lcField = lcField + ",A3_1";
                lcStr = lcStr + ",NULL";

                lcField = lcField + ",C5_ID";

                // C5_ID takes its value only when it equals 1; any other value stores NULL.
                if (wsC5Id == 1)
                    lcStr = lcStr + "," + wsC5Id;
                else
                    lcStr = lcStr + ",NULL";

                lcField = lcField + ",K_IND";

                // K_IND stores the raw nonzero value, not a normalized 1.
                if (wsK_Ind != 0)
                    lcStr = lcStr + "," + wsK_Ind;
                else
                    lcStr = lcStr + ",NULL";

                lcField = lcField + ",H2_NM";
                if (wsCheckin != "")
                    lcStr = lcStr + ",LEFT('" + wsCheckin.Replace("'", "''").Replace("\n", "\r\n") + "',300)";
                else
                    lcStr = lcStr + ",NULL";

                lcField = lcField + ",REM2,PS_NAR";
                if (wsRemr3.Trim() != "")
                    lcStr = lcStr + ",LEFT('" + wsRemr3.Replace("'", "''").Replace("\n", "\r\n") + "',240)";
                else if (wsFoIns.Trim() != "")
                    lcStr = lcStr + ",LEFT('" + wsFoIns.Replace("'", "''").Replace("\n", "\r\n") + "',240)";
                else
                    lcStr = lcStr + ",NULL";

                if (wsVstSts.Trim() != "")
                {
                    lcStr = lcStr + ",'" + wsVstSts.Replace("'", "''").Replace("\n", "\r\n") + "'";
                }
                else if (wsPsNar != "")
                {
                    lcStr = lcStr + ",'" + wsPsNar + "'";
                }
                else
                    lcStr = lcStr + ",NULL";

                // Group leader, visit purpose, tax, bill number and UPLN columns are listed only
                // when set, each name added together with its value.
                if (wsGr_Ldr == 1)
                {
                    lcField = lcField + ",C4_ID";
                    lcStr = lcStr + ",1";
                }

                if (wsVisitPurpose != "")
                {
                    lcField = lcField + ",H1_ID";
                    lcStr = lcStr + ",'" + wsVisitPurpose + "'";
                }

                if (wsGTax != "")
                {
                    lcField = lcField + ",DYN1";
                    lcStr = lcStr + ",'" + wsGTax + "'";
                }

                if (wsPBillNo != "")
                {
                    lcField = lcField + ",DYN1_ID";
                    lcStr = lcStr + ",'" + wsPBillNo + "'";
                }

                if (wsUPLN != "")
                {
                    lcField = lcField + ",UPLN";
                    lcStr = lcStr + ",'" + wsUPLN + "'";
                }
                // AT1_DT, E_D and RATE_CLASS_TYPE are always listed, with NULL when blank.
                if (wsAt1Dt != "")
                {
                    lcField = lcField + ",AT1_DT";
                    lcStr = lcStr + ",'" + csDate.wFormatDate(wsAt1Dt, csDate.wDateFormat.MM_DD_YYYY, true) + "'";
                }
                else
                {
                    lcField = lcField + ",AT1_DT";
                    lcStr = lcStr + ",NULL";
                }
                if (wsED != "")
                {
                    lcField = lcField + ",E_D";
                    lcStr = lcStr + ",'" + csDate.wFormatDate(wsED, csDate.wDateFormat.MM_DD_YYYY, true) + "'";
                }
                else
                {
                    lcField = lcField + ",E_D";
                    lcStr = lcStr + ",NULL";
                }
                if (wsRTCLS.Trim() != "")
                {
                    lcField = lcField + ",RATE_CLASS_TYPE";
                    lcStr = lcStr + ",'" + wsRTCLS + "'";
                }
                else
                {
                    lcField = lcField + ",RATE_CLASS_TYPE";
                    lcStr = lcStr + ",NULL";
                }

                // New rows carry the channel line id in O_NM_LINE, which the modify lookup uses to
                // find the row again.
                if (crChmgrResId != null && crChmgrResId != "")
                {
                    lcField = lcField + ",O_NM_LINE";
                    lcStr = lcStr + ",'" + crChmgrResId + "'";
                }
                // On failure, the error text and the full statement are logged, wsPmEno is reset
                // to 0 and a generic exception is thrown. The original message survives only in
                // the log.
                try
                {
                    lcInsertSql = "Insert into Fo_Reserve (" + lcField + ") values(" + lcStr + ")";
                    cmdTran.CommandText = lcInsertSql;
                    cmdTran.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    try
                    {
                        ClsDataBaseLog objLog = new ClsDataBaseLog();
                        objLog.fnCreateLogtoDB("" + ex.Message.ToString() + "", crCompanyID, crGdsCode, crConString, crGdsCode);
                        objLog.fnCreateLogtoDB("" + lcInsertSql + "", crCompanyID, crGdsCode, crConString, crGdsCode);
                    }
                    catch (Exception exp)
                    { }

                    wsPmEno = 0;
                    throw new System.Exception("Reservation error");
                }
            }

            // Block positions are reposted only when a block number is set, and within that only
            // when a travel agent code exists.
            if (VBLKNO != 0)
            {
                strTrsRooms = "";
                wsQry = "";
                strTrsType = "";
                DateTime dtDptDt;
                DateTime dtArvlDt;
                TimeSpan TimeSpnDiff;
                int DaysinRes;
                // Finds the last night of the stay: the departure date less one day, unless
                // arrival and departure fall on the same day. With arrival on day D and departure
                // on D+3, nights D to D+2 are checked against the block.
                dtDptDt = csDate.wFormatDate(wsDdt);
                dtArvlDt = csDate.wFormatDate(wsAdt);
                TimeSpnDiff = dtDptDt.Subtract(dtArvlDt);
                DaysinRes = TimeSpnDiff.Days;
                if (DaysinRes != 0)
                    dtDptDt = dtDptDt.AddDays(-1);
                string v_Qry;
                string strBlkType;

                v_Qry = String.Empty; strBlkType = String.Empty;

                if (strTravPmsId != "")
                {
                    // wsBlkAdj 0 selects the path that reads the block type from Fo_Rm_Blk. Any
                    // other value uses fnChkBlkPos with fixed block types.
                    if (wsBlkAdj == 0)
                    {
                        // Block rows are matched on the flexi room type when one is set, otherwise
                        // on the booked room type.
                        if (wsFlxiRmTy != "")
                            strTrsType = wsFlxiRmTy;
                        else
                            strTrsType = wsRmty;

                        // Finds active blocks (Status_Ind 1) of types 1 to 4 for this agent, room
                        // type and block number. The block's Fr_Dt to To_Dt range must cover
                        // arrival through the last night.
                        wsQry = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk " +
                                " Where  Company_Id   = '" + crCompanyID + "' And Room_Ty_Id   = '" + strTrsType + "' And Trv_Agent_Id = '" + strTravPmsId.Trim() + "' " +
                                " And Status_Ind   = 1  And Rm_Blk_No   = " + VBLKNO + " And ('" + csDate.wFormatDate(wsAdt, csDate.wDateFormat.MM_DD_YYYY) + "'>= Fr_Dt And '" +
                                "" + csDate.wFormatDate(dtDptDt, csDate.wDateFormat.MM_DD_YYYY) + "' <=To_Dt ) And " +
                                " Blk_Type in(1,2,3,4) Order By Rm_Blk_No";

                        cmdTran.CommandText = wsQry;
                        dsRM_Blk_pos = new DataSet();
                        cmdAdapter_pos = new SqlDataAdapter(cmdTran);
                        cmdAdapter_pos.Fill(dsRM_Blk_pos);

                        // strBlkType keeps the type of the last row read and drives the reposting
                        // after the loop. With no matching block it stays empty, so the
                        // FO_ROOM_POS rows below are deleted and nothing is recreated.
                        for (int i = 0; i < dsRM_Blk_pos.Tables[0].Rows.Count; i++)
                        {

                            strBlkType = dsRM_Blk_pos.Tables[0].Rows[i]["Blk_Type"].ToString().Trim();
                            // Sums the rooms already posted against the block for each night of
                            // the stay. On a type-2 E request this reservation's own rows are left
                            // out, so its current rooms do not count against it.
                            wsQry = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id  From Fo_Rm_Blk_Pos " +
                                " Where  Company_Id     = '" + crCompanyID + "'  And Room_Ty_Id = '" + dsRM_Blk_pos.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "'" +
                                " And Rm_Blk_No  = " + dsRM_Blk_pos.Tables[0].Rows[i]["Rm_Blk_No"].ToString().Trim() + "   And ( Status_Dt  >= '" + csDate.wFormatDate(wsAdt, csDate.wDateFormat.MM_DD_YYYY) + "'" +
                                " And   Status_Dt  <= '" + csDate.wFormatDate(dtDptDt, csDate.wDateFormat.MM_DD_YYYY) + "') ";

                            if (wsReqTy == 2 && wsResty == "E")
                                wsQry = wsQry + " And Res_No<>" + wsPmrno;

                            wsQry = wsQry + " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";
                            cmdTran.CommandText = wsQry;
                            dSetNew = new DataSet();
                            cmdAdapter_rms = new SqlDataAdapter(cmdTran);
                            cmdAdapter_rms.Fill(dSetNew);

                            intTotMiscRooms = 0;
                            intTotPostingRooms = 0;
                            intTotMiscDay = 0;
                            intPostingDay = 0;
                            v_Qry = "";
                            cmdAdapterTS = new SqlDataAdapter();
                            dSetTS = new DataSet();
                            strCheckTrialoDef = "";

                            // The availability check runs only when wsCrcby is IRS.
                            if (wsCrcby == "IRS")
                            {
                                // When N6_IND is 1, R-status rooms count only if A_IND is 1;
                                // otherwise all R-status rooms count.
                                v_Qry = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID='" + crCompanyID.Trim() + "'";
                                cmdTran.CommandText = v_Qry;
                                cmdAdapterTS = new SqlDataAdapter(cmdTran);
                                cmdAdapterTS.Fill(dSetTS);

                                if (dSetTS.Tables[0].Rows.Count != 0)
                                {
                                    strCheckTrialoDef = dSetTS.Tables[0].Rows[0]["N6_IND"].ToString();
                                }
                                // Total rooms of the block's room type; no row gives null, which
                                // Convert.ToInt32 turns into 0.
                                v_Qry = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + dsRM_Blk_pos.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "'";
                                cmdTran.CommandText = v_Qry;
                                intTotMiscRooms = Convert.ToInt32(cmdTran.ExecuteScalar());
                                v_Qry = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID='" + crCompanyID + "' AND ROOM_TY_ID='" + dsRM_Blk_pos.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "' AND STATUS_DT='" + csDate.wFormatDate(wsAdt, csDate.wDateFormat.MM_DD_YYYY) + "'";
                                if (strCheckTrialoDef == "1")
                                    v_Qry = v_Qry + " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                                else
                                    v_Qry = v_Qry + " AND STATUS_IND IN ('A','M','B','R')";

                                if (wsReqTy == 2 && wsResty == "E")
                                    v_Qry = v_Qry + " And Room_Reserve_No<>" + wsPmrno;

                                v_Qry = v_Qry + " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                                cmdTran.CommandText = v_Qry;
                                intTotPostingRooms = Convert.ToInt32(cmdTran.ExecuteScalar());

                                // For each night with a block posting, free rooms are total minus
                                // the arrival-date postings, so every night uses the same figure.
                                // With 20 rooms and 20 posted the result is 0, and the booking
                                // fails unless vUsrBlkPrv is nonzero. Nights with no posting skip
                                // the check.
                                for (int k = 0; k < dSetNew.Tables[0].Rows.Count; k++)
                                {
                                    if (dSetNew.Tables[0].Rows[k]["Rooms"].ToString() != "")
                                    {
                                        intTotMiscDay = Convert.ToInt32(dSetNew.Tables[0].Rows[k]["Rooms"].ToString());
                                        intPostingDay = intTotMiscRooms - intTotPostingRooms;
                                        
                                        if (intPostingDay <= 0)
                                        {
                                            if (vUsrBlkPrv == 0)
                                                throw new System.Exception("Block Rooms not available");

                                        }
                                    }
                                }
                            }
                        }

                        // Removes this reservation's earlier Trn_Ind 6 room positions for the
                        // block, so reposting does not double them.
                        wsQry = " DELETE FROM FO_ROOM_POS " +
                                " WHERE " +
                                " Company_Id      =  '" + crCompanyID + "'" +
                                " AND ROOM_RESERVE_NO  = " + wsPmrno +
                                " And REG_BLOCK_NO =  " + VBLKNO +
                                "  And Trn_Ind         = 6 ";

                        cmdTran.CommandText = wsQry;
                        cmdTran.ExecuteNonQuery();

                        // Type 1 clears TRN_TYPE 2 rows, recreates room positions against the
                        // block and posts block rows as type 2. Type 2 clears types 2 to 4 and
                        // posts 2, or 3 with a flexi room type. Types 3 and 4 clear 2, 3 and 6,
                        // recreate no room positions, and post 6, or 3 with a flexi type. A false
                        // helper return throws its name.
                        if (strBlkType == "1")
                        {
                            wsQry = " DELETE FROM FO_RM_BLK_POS " +
                                    " WHERE " +
                                    " COMPANY_ID = '" + crCompanyID + "' " +
                                    " AND " +
                                    " TRN_TYPE   = 2 " +
                                    " AND " +
                                    " RM_BLK_NO  = " + VBLKNO +
                                    " AND " +
                                    " RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = wsQry;
                            cmdTran.ExecuteNonQuery();


                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new System.Exception("fnFORoomPosCreateAgnstBlkNew");
                            }

                            strTrsRooms = "2";
                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, strTrsRooms, Convert.ToString(wsStat), cmdTran))
                            {
                                throw new System.Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (strBlkType == "2")
                        {
                            wsQry = " DELETE FROM FO_RM_BLK_POS " +
                                    " WHERE " +
                                    " COMPANY_ID = '" + crCompanyID + "' " +
                                    " AND " +
                                    " TRN_TYPE IN(2,3,4) " +
                                    " AND " +
                                    " RM_BLK_NO  = " + VBLKNO +
                                    " AND " +
                                    " RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = wsQry;
                            cmdTran.ExecuteNonQuery();


                            if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                            {
                                throw new System.Exception("fnFORoomPosCreateAgnstBlkNew");
                            }

                            strTrsRooms = "2";
                            if (wsFlxiRmTy != "")
                                strTrsRooms = "3";

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, strTrsRooms, Convert.ToString(wsStat), cmdTran))
                            {
                                throw new System.Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (strBlkType == "3" || strBlkType == "4")
                        {
                            wsQry = " DELETE FROM FO_RM_BLK_POS " +
                                    " WHERE " +
                                    " COMPANY_ID = '" + crCompanyID + "' " +
                                    " AND " +
                                    " TRN_TYPE IN(2,3,6) " +
                                    " AND " +
                                    " RM_BLK_NO  = " + VBLKNO +
                                    " AND " +
                                    " RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = wsQry;
                            cmdTran.ExecuteNonQuery();

                            strTrsRooms = "6";
                            if (wsFlxiRmTy != "")
                                strTrsRooms = "3";

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, strTrsRooms, Convert.ToString(wsStat), cmdTran))
                            {
                                throw new System.Exception("fnRoomBlockPosCreate");
                            }
                        }
                    }
                    else
                    {
                        // fnChkBlkPos returns a table that is passed to the fnRoomBlockPosCreate
                        // overload used on this path.
                        DataTable dtblkpos;
                        dtblkpos = fnChkBlkPos(crCompanyID, wsReqTy, strTravPmsId, VBLKNO, wsRmty, wsAdt, wsDdt, wsFlxiRmTy, vUsrBlkPrv, Convert.ToInt32(wsRms), wsOvrBlkBk, cmdTran);

                        // Runs once, or twice when a flexi room type is set. Pass 0 posts the
                        // booked room type as block type 2; pass 1 posts the flexi type as block
                        // type 3.
                        for (int i = 0; i < (wsFlxiRmTy != "" ? 2 : 1); i++)
                        {
                            if (i == 1)
                            {
                                strBlkType = "3";
                                strTrsType = wsFlxiRmTy;
                            }
                            else
                            {
                                strBlkType = "2";
                                strTrsType = wsRmty;
                            }
                            amt = " DELETE FROM FO_ROOM_POS " +
                                    " WHERE " +
                                    " Company_Id      =  '" + crCompanyID + "'" +
                                    " AND ROOM_RESERVE_NO  = " + wsPmrno +
                                    " And REG_BLOCK_NO =  " + VBLKNO +
                                    "  And Trn_Ind         = 6 ";

                            cmdTran.CommandText = amt;
                            // The FO_ROOM_POS delete runs only on pass 0, so the second pass does
                            // not remove the positions the first pass just created.
                            if (i == 0)
                                cmdTran.ExecuteNonQuery();

                            if (strBlkType == "1")
                            {
                                wsQry = " DELETE FROM FO_RM_BLK_POS " +
                                        " WHERE " +
                                        " COMPANY_ID = '" + crCompanyID + "' " +
                                        " AND " +
                                        " TRN_TYPE   = 2 " +
                                        " AND " +
                                        " RM_BLK_NO  = " + VBLKNO +
                                        " AND " +
                                        " RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = wsQry;
                                cmdTran.ExecuteNonQuery();

                                if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new System.Exception("fnFORoomPosCreateAgnstBlkNew");
                                }

                                strTrsRooms = "2";
                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, strTrsRooms, Convert.ToString(wsStat), dtblkpos, cmdTran))
                                {
                                    throw new System.Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (strBlkType == "2")
                            {
                                wsQry = " DELETE FROM FO_RM_BLK_POS " +
                                        " WHERE " +
                                        " COMPANY_ID = '" + crCompanyID + "' " +
                                        " AND " +
                                        " TRN_TYPE IN(2,3,4) " +
                                        " AND " +
                                        " RM_BLK_NO  = " + VBLKNO +
                                        " AND " +
                                        " RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = wsQry;
                                cmdTran.ExecuteNonQuery();

                                if (!fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran))
                                {
                                    throw new System.Exception("fnFORoomPosCreateAgnstBlkNew");
                                }

                                strTrsRooms = "2";
                                if (i == 1)
                                    strTrsRooms = "3";

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, strTrsRooms, Convert.ToString(wsStat), dtblkpos, cmdTran))
                                {
                                    throw new System.Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (strBlkType == "3" || strBlkType == "4")
                            {
                                // On pass 1 this clears TRN_TYPE 6 rows and posts type 3, since a
                                // flexi type is always set on that pass.
                                wsQry = " DELETE FROM FO_RM_BLK_POS " +
                                        " WHERE " +
                                        " COMPANY_ID = '" + crCompanyID + "' " +
                                        " AND " +
                                        " TRN_TYPE   = 6 " +
                                        " AND " +
                                        " RM_BLK_NO  = " + VBLKNO +
                                        " AND " +
                                        " RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = wsQry;
                                cmdTran.ExecuteNonQuery();

                                strTrsRooms = "6";
                                if (wsFlxiRmTy != "")
                                    strTrsRooms = "3";

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strTrsType.Trim(), wsPmrno.ToString(), VBLKNO, strTrsRooms, Convert.ToString(wsStat), dtblkpos, cmdTran))
                                {
                                    throw new System.Exception("fnRoomBlockPosCreate");
                                }
                            }
                        }
                    }
                }
            }

            // The child-charge row is replaced: any row for this reservation is deleted and one
            // new row is written. It holds band-2 and band-3 extra charges and plan child amounts,
            // local and foreign. R_No here holds wsPmrno, and every value is quoted.
            lcSql = " Delete From Fo_Reserve_C Where Company_ID  = '" + crCompanyID.Trim() + "'And R_No = " + wsPmrno;
            cmdTran.CommandText = lcSql;
            cmdTran.ExecuteNonQuery();

            lcSql = " insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F) values (" +
                            "'" + crCompanyID.ToString() + "','" + wsPmrno + "','" + wsEcam2 + "','" + wsEcam3 + "','" + wsEcam2_f + "'," +
                            "'" + wsEcam3_f + "','" + wsPcam2 + "','" + wsPcam3 + "','" + wsPcam2_f + "','" + wsPcam3_f + "')";

            cmdTran.CommandText = lcSql;
            cmdTran.ExecuteNonQuery();

            int k1 = 0;
            string leftToRight;

            
            // Tariff log: one AAFO0M0018 row is written per _dtTrfLog row. An empty table writes
            // nothing and also skips the history copy.
            if (_dtTrfLog.Rows.Count > 0)
            {
                int trfcnt = 0;
                string qry = "";
                Hashtable colList = null;
                string lcDate = "";
                for (k1 = 0; k1 <= _dtTrfLog.Rows.Count - 1; k1++)
                {
                    wsRS_IND = 0;
                    // The night's date comes from ArriveDt, formatted as yyyy-MM-dd for T_DT.
                    DateTime dFromDate = Convert.ToDateTime(_dtTrfLog.Rows[k1]["ArriveDt"]);
                    wsTDate = dFromDate.ToString("yyyy-MM-dd");
                                       
                    wsTRtty = crRateCode;

                    // A blank TarifAmt leaves wsCTTa1 at its previous value, which on the first
                    // row may come from an earlier call. Positive amounts are rounded to 2 places,
                    // so 1234.567 becomes 1234.57. The result is copied to all four tariff
                    // columns.
                    if (_dtTrfLog.Rows[k1]["TarifAmt"].ToString().Trim() != "")
                        wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[k1]["TarifAmt"].ToString().Trim());

                    if(wsCTTa1>0)
                        wsCTTa1 = Math.Round(wsCTTa1,2);
                    
                    wsCTTa2 = wsCTTa1;
                    wsCTTa3 = wsCTTa1;
                    wsCTTa4 = wsCTTa1;

                    // -1 marks a value to leave out, because each of these is added to the row
                    // only when greater than zero.
                    wsCTEcAmt1 = -1;
                    wsCTEcAmt2 = -1;
                    wsCTEcAmt3 = -1;

                    wsCTRtTyn = crRateCode;

                    wsTrfDPER = -1;
                    wsTrfDAMT = -1;

                    wsETEaAmt = -1;
                    wsETEcAmt1 = -1;
                    wsETEcAmt2 = -1;
                    wsETEcAmt3 = -1;
                    wsRS_IND = 0;
                    wsTERmTy = crRoomType;

                    leftToRight = String.Empty;

                    // When wsReqTy is 2, the first pass copies the current tariff log to
                    // AAFO0M0731 under the next S_N (1 when none exists). It then deletes the log
                    // so the new rows replace it.
                    if (wsReqTy == 2)
                    {
                        if (k1 == 0)
                        {
                            wsQry = "INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,R_TY,RM_TY,T_PX,C_ID, A_DT,D_DT,U_DT,U_BY,C_BY,C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I, " +
                                    " A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND) " +
                                    " SELECT '" + crCompanyID + "' ,'R'," + wsPmrno + " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END  FROM AAFO0M0731 WHERE COMPANY_ID='" + crCompanyID + "' AND  R_NO=" + wsPmrno + ") AS S_N,T_DT,'" + CRSUserID + "'," + A_Dt + ",NULL,R_TY,RM_TY,T_PX,C_ID,A_DT,  D_DT,U_DT,U_BY,C_BY,  C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,A_P,C1_P,C2_P,  C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND from AAFO0M0018 where  COMPANY_ID='" + crCompanyID + "' AND R_NO=" + wsPmrno+ "";
                            
                            cmdTran.CommandText = wsQry;
                            cmdTran.ExecuteNonQuery();

                            leftToRight = "";

                            wsQry = "Delete from AAFO0M0018 where COMPANY_ID='" + crCompanyID + "' and R_NO=" + wsPmrno + "";

                            cmdTran.CommandText = wsQry;
                            cmdTran.ExecuteNonQuery();

                        }

                    }
                    // Evaluates the A_Dt expression to a concrete value for U_DT and C_DT; this
                    // runs once per row.
                    cmdTran.CommandText = "SELECT " + A_Dt + "";
                    lcDate = Convert.ToString(cmdTran.ExecuteScalar());

                    trfcnt++;

                    // Keys beginning with # carry numbers and the rest carry strings. Optional
                    // columns are added only when their value is above zero.
                    colList = new Hashtable();
                    colList.Add("COMPANY_ID", crCompanyID);
                    colList.Add("#R_NO", wsPmrno);
                    colList.Add("T_DT", wsTDate);
                    
                    colList.Add("R_TY", wsTRtty);
                    colList.Add("RM_TY", wsRmty);
                    colList.Add("#T_PX", iPax);
                    colList.Add("C_ID", wsCurid);
                    colList.Add("A_DT", csDate.wFormatDate(wsAdt, csDate.wDateFormat.MM_DD_YYYY));
                    colList.Add("D_DT", csDate.wFormatDate(wsDdt, csDate.wDateFormat.MM_DD_YYYY));
                    colList.Add("U_DT", lcDate);
                    colList.Add("U_BY", CRSUserID);
                    colList.Add("C_BY", CRSUserID);
                    colList.Add("C_DT", lcDate);
                    colList.Add("#T_TR", wsCTTa1);
                    colList.Add("#T_TR2", wsCTTa2);
                    
                    colList.Add("#T_TR3", wsCTTa3);
                    colList.Add("#T_TR4", wsCTTa4);

                    if(wsCTEcAmt1>0)
                        colList.Add("#T_C1", wsCTEcAmt1);

                    if (wsCTEcAmt2 > 0)
                        colList.Add("#T_C2", wsCTEcAmt2);

                    if (wsCTEcAmt3 > 0)
                        colList.Add("#T_C3", wsCTEcAmt3);
                    
                    colList.Add("#T_EA", wsCTEaAmt);
                    colList.Add("RT_T", wsCTRtTyn);

                    if(wsTrfDPER>0)
                        colList.Add("#D_P", wsTrfDPER);

                    if(wsTrfDAMT>0)
                        colList.Add("#D_A", wsTrfDAMT);

                    colList.Add("D_R", wsTrfDRES);
                    colList.Add("D_TY", wsTrfDTY);

                    colList.Add("CMP_ID", wsETECmpId);
                    colList.Add("TRV_ID", wsETETrvId);

                    if(wsETEaAmt>0)
                        colList.Add("#ADL", wsETEaAmt);

                    if(wsETEcAmt1>0)
                        colList.Add("#CHD1", wsETEcAmt1);

                    if(wsETEcAmt2>0)
                        colList.Add("#CHD2", wsETEcAmt2);

                    if(wsETEcAmt3>0)
                        colList.Add("#CHD3", wsETEcAmt3);
                    
                    if (wsRS_IND > 0)
                        colList.Add("#RS_IND", wsRS_IND);
                    
                    
                    // Insert_DataBulk appends this row to qry. The batch runs every 100 rows and
                    // at the last row, so 250 nights run at rows 100, 200 and 250.
                    qry = clsCommonData.Insert_DataBulk("AAFO0M0018", colList, qry);
                    
                    
                    if (trfcnt == 100 || _dtTrfLog.Rows.Count - 1 == k1)
                    {
                        string sqltrf1 = "";

                        sqltrf1 = qry + ";";

                        if (sqltrf1 != "")
                        {
                            cmdTran.CommandText = sqltrf1;
                            cmdTran.ExecuteNonQuery();
                        }
                        trfcnt = 0;
                        qry = "";

                    }

                }

                
            }

            // When the package flag is 1, existing package lines are deleted and rebuilt below
            // from the tariff's package list.
            if (wsDisFood == 1)
            {
                wsQry = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + crCompanyID.Trim() + "' and R_NO=" + wsPmrno + "";

                cmdTran.CommandText = wsQry;
                cmdTran.ExecuteNonQuery();

            }


            if (wsDisFood == 1)
            {
                string wsDt;
                wsDt = "";

                string[] ArrDate;
                // Builds the tariff period key from crArrival. The year is cut to two digits, and
                // IsTrfYrAppl picks yyMMdd or MMdd. Day 7 of month 3 gives 0307, or the two-digit
                // year followed by 0307. IsDBool formats day first, and the index order undoes
                // that, so the key is the same.
                ArrDate = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');

                if (ArrDate[2].Length > 2)
                    ArrDate[2] = ArrDate[2].Substring(2, 2);

                if (ArrDate[0].Length == 1)
                    ArrDate[0] = "0" + ArrDate[0];

                if (ArrDate[1].Length == 1)
                    ArrDate[1] = "0" + ArrDate[1];

                if (IsTrfYrAppl == true)
                {
                    if (IsDBool == true)
                    {
                        wsDt = ArrDate[2] + ArrDate[1] + ArrDate[0];
                    }
                    else
                    {
                        wsDt = ArrDate[2] + ArrDate[0] + ArrDate[1];
                    }
                }
                else
                {
                    if (IsDBool == true)
                    {
                        wsDt = ArrDate[1] + ArrDate[0];
                    }
                    else
                    {
                        wsDt = ArrDate[0] + ArrDate[1];
                    }

                }

                string sql2;

                // Finds PK_ID of the tariff whose FROM_DT to TO_DT range holds the key, for this
                // company, currency, room type and rate code when given. ExecuteScalar reads only
                // the first row. No row gives an empty string, and then no package lines are
                // written.
                sql2 = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF " +
                       " WHERE COMPANY_ID='" + crCompanyID + "' AND CURRENCY_ID ='" + crCurrency.Trim() + "' " +
                       " AND ROOM_TY_ID ='" + crRoomType.Trim() + "' ";

                if (crRateCode != null)
                    sql2 = sql2 + " AND RATE_TY_ID ='" + crRateCode.Trim() + "'";

                sql2 = sql2 + " AND '" + wsDt + "' >= FROM_DT AND '" + wsDt + "' <= TO_DT ";



                cmdTran.CommandText = sql2;
                string ws_PkId = Convert.ToString(cmdTran.ExecuteScalar());
                int i2;
                int j2;
                string wsPn_ty;
                i2 = 1;
                if (ws_PkId != "")
                {
                    string[] wsPk_id;

                    // PK_ID holds a comma-separated list of package ids; blank entries are skipped
                    // in the loop.
                    wsPk_id = ws_PkId.Split(',');

                    DataTable dt;

                    // Loads package items (TYPE 1) and outlet revenues (TYPE 2), ordered by type
                    // and sequence. Each listed id is matched against ID1.
                    crSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3,  C_UR,IT_ID,IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY,  CONVERT(DECIMAL(9,2),RT_A) AS RT_A , CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 ,  CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND  FROM AAFO0M0120 WHERE COMPANY_ID='" + crCompanyID + "'  " +
                            " UNION ALL  SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, NULL, NULL, REVENUE_NM  AS NAME, ISNULL(NULL,0)AS B_IND, NULL, NULL,  NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND " +
                            "FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C   WHERE A.COMPANY_ID ='" + crCompanyID + "' AND   A.COMPANY_ID=B.COMPANY_ID AND  A.REVENUE_ID= B.REVENUE_ID " +
                            "AND  A.COMPANY_ID=C.COMPANY_ID AND  A.OUTLET_ID= C.OUTLET_ID AND   A.OUTLET_ID <> 'AL' ORDER BY TYPE, SEQ_NO ";

                    cmdTran.CommandText = crSql;

                    dt = new System.Data.DataTable();
                    SqlDataReader cmdBookDetail = cmdTran.ExecuteReader();
                    dt.Load(cmdBookDetail);

                    i2 = 1;

                    string ws_InIt;
                    string wsTType;
                    string wsCity;
                    string wsCU;
                    string wsItNm;
                    string wsRevId;
                    string wsOutletId;
                    string wsRmTy;
                    int B_IND;
                    int C_IND;
                    double R_A;
                    double R_RM;
                    double R_C1;
                    double R_C2;
                    double R_C3;

                    ws_InIt = "";
                    wsTType = "";
                    wsCity = "";
                    wsCU = "";
                    wsItNm = "";
                    wsRevId = "";
                    wsOutletId = "";
                    B_IND = 0;
                    C_IND = 0;
                    // Every listed package id scans all loaded rows, so a line is written for each
                    // matching row, in id order and then row order.
                    for (j2 = 0; j2 < wsPk_id.Length; j2++)
                    {
                        foreach (DataRow dtr in dt.Rows)
                        {
                            if (wsPk_id[j2].Trim() != "")
                            {
                                wsTType = dtr["TYPE"].ToString().Trim();

                                if (wsPk_id[j2] == dtr["ID1"].ToString().Trim())
                                {
                                    // strI carries each rate as text; a blank rate becomes 0
                                    // before conversion to double.
                                    string strI = "0";

                                    if (wsTType == "1")
                                    {
                                        wsPn_ty = "P";
                                        wsCity = dtr["ID1"].ToString().Trim();
                                        if (dtr["IT_ID"].ToString().Trim() != "")
                                            ws_InIt = dtr["IT_ID"].ToString().Trim();

                                        wsRevId = "";
                                        wsOutletId = "";
                                    }
                                    else
                                    {
                                        wsPn_ty = "R";
                                        wsCity = "";
                                        ws_InIt = "";

                                        wsRevId = dtr["ID3"].ToString().Trim(); //revenue
                                        wsOutletId = dtr["ID2"].ToString().Trim(); //outlet
                                    }

                                    wsItNm = dtr["NAME"].ToString().Trim();

                                    if (dtr["C_UR"].ToString().Trim() != "")
                                        wsCU = dtr["C_UR"].ToString().Trim();

                                    wsRmTy = "";
                                    if (dtr["CH_TY"] != null)
                                        wsRmTy = dtr["CH_TY"].ToString().Trim();

                                    if (dtr["RT_RM"] != null)
                                        strI = dtr["RT_RM"].ToString().Trim();

                                    if (strI == "") strI = "0";
                                    R_RM = Convert.ToDouble(strI);

                                    if (dtr["RT_A"] != null)
                                        strI = dtr["RT_A"].ToString().Trim();

                                    if (strI == "") strI = "0";
                                    R_A = Convert.ToDouble(strI);

                                    if (dtr["RT_C1"] != null)
                                        strI = dtr["RT_C1"].ToString().Trim();

                                    if (strI == "") strI = "0";
                                    R_C1 = Convert.ToDouble(strI);

                                    if (dtr["RT_C2"] != null)
                                        strI = dtr["RT_C2"].ToString().Trim();

                                    if (strI == "") strI = "0";
                                    R_C2 = Convert.ToDouble(strI);

                                    if (dtr["RT_C3"] != null)
                                        strI = dtr["RT_C3"].ToString().Trim();

                                    if (strI == "") strI = "0";
                                    R_C3 = Convert.ToDouble(strI);
                                   
                                    if (dtr["B_IND"] != null)
                                        B_IND = Convert.ToInt16(dtr["B_IND"].ToString().Trim());

                                    C_IND = Convert.ToInt16(dtr["C_IND"].ToString().Trim());

                                    
                                    // S_NO and SR_NO both take i2, a running number from 1 across
                                    // all ids. Each row stores arrival and departure as start and
                                    // end dates, quantity 1, P or R in H_IND, and crUser with the
                                    // A_Dt timestamp.
                                    crSql = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT, E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM " +
                                            ",RT_A ,RT_C1 ,RT_C2 ,RT_C3 , RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) " +
                                            "VALUES('" + crCompanyID + "'," + wsPmrno + ", " + i2 + ",";
                                    if (wsCity != "" ) crSql = crSql + "'" + wsCity + "' ,"; else crSql = crSql + "NULL,";

                                    crSql = crSql + "" + i2 + ", '" + clsCommonData.GetDbDate(csDate.wFormatDate(crArrival), true) + "',  '" + clsCommonData.GetDbDate(csDate.wFormatDate(crDeparture), true) + "',  " +
                                    "1,NULL,'" + wsCU + "',1,'" + ws_InIt + "','" + wsItNm.Replace("'", "''") + "'," + R_A + ", " + R_C1 + ", " + R_C2 + "," + R_C3 + "," + R_RM + ",'" + wsRmTy + "', " +
                                    "" + B_IND + "," + C_IND + ",'" + wsPn_ty + "',"; 
                                    
                                    if (wsRevId != "") crSql = crSql + "'" + wsRevId + "' ,"; else crSql = crSql + "NULL,";
                                    if (wsOutletId != "") crSql = crSql + "'" + wsOutletId + "',"; else crSql = crSql + "NULL,";
                                    crSql = crSql + "'" + crUser + "'," + A_Dt + ")";
                                    
                                    
                                    cmdTran.CommandText = crSql;

                                    int FRSIns;
                                    FRSIns = cmdTran.ExecuteNonQuery();
                                    crSql = "";

                                    i2 = i2 + 1;


                                }



                            }

                        }

                    }


                }

            }

            // Room positions of kind A for this reservation are removed and recreated for the
            // current stay. wsStat picks the last argument: empty, 1 or 2. A false return throws.
            if (!fnRoomPosDelete(crCompanyID.Trim(), "A", wsPmrno.ToString(), "1", "", cmdTran))
                throw new System.Exception("fnRoomPosDelete");


            if (wsStat == 1)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "", cmdTran))
                    throw new System.Exception("fnRoomPosCreate");
            }
            else if (wsStat == 2)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "1", cmdTran))
                    throw new System.Exception("fnRoomPosCreate");
            }
            else if (wsStat == 3)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", csDate.wFormatDate(wsAdt), csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "2", cmdTran))
                    throw new System.Exception("fnRoomPosCreate");
            }


            // Clears this reservation's Fo_Reserve_Det rows; reaching the end means every step
            // succeeded, so the method returns true.
            wsQry = " Delete From Fo_Reserve_Det Where Company_ID = '" + crCompanyID + "' And Reserve_No = " + wsPmrno;

            cmdTran.CommandText = wsQry;
            cmdTran.ExecuteNonQuery();

            return true;
        }

    }
}
