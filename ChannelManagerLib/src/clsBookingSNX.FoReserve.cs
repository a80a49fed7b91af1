/*
 * Writes one booking into the front-office reservation tables through the single SqlCommand passed
 * in, reading almost every booking value from fields of this partial class. CreateFoReserve first
 * works out the guest total, tariff count, plan and package values. It then either snapshots and
 * updates an existing Fo_Reserve row (edit) or builds a parameterised insert (new), returning
 * false when an edit finds no row. After that it rebuilds room-block positions when a block number
 * and travel agent are set, and rewrites Fo_Reserve_C, the per-night rows in AAFO0M0018 and, for
 * packages, the AAFO0M0121 items. It ends by recreating room positions and clearing
 * Fo_Reserve_Det. Every statement shares cmdTran, so fnSqlPrm appends named parameters to it and
 * fnRemoveSqlPrms trims them back to the count saved before each statement.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using CommonFunction;
using System.Net.Mail;
using System.Data.OleDb;

namespace ChannelManagerLib
{
    public partial class clsBookingSNX
    {

        /// <summary>
        /// Returns false only when an edit request finds no Fo_Reserve row to update, and true once
        /// every later step has run. Failed steps outside the try blocks surface as exceptions.
        /// _dtTrfLog supplies one row per night with ClmnArrDt and TrfAmt, and a nonzero intReInst
        /// adds an FO_RESERVE2 copy on edit. objGlobTime and objCmnData supply times, tariff and
        /// plan lookups. cmdTran's CommandText and Parameters are overwritten step by step, so each
        /// statement must be fully built and run before the next one starts.
        /// </summary>
        private bool CreateFoReserve(DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, GreenwichMeanTime objGlobTime, clsCommonData objCmnData)
        {
            XmlDocument _ochkAvl = new XmlDocument();
            int intResStat = 0;
            string strName = string.Empty;
            string strContName = string.Empty;
            bool bCntrCd = false;
            string strsql = string.Empty;
            string strInsertValues = string.Empty;
            string strInsertFields = string.Empty;
            string strSql = string.Empty;
            System.Text.StringBuilder strUpdate = new System.Text.StringBuilder();

            // These class fields are overwritten on every call. As a result, the status is always
            // eResConfirmed, the conversion rate is 1, and the company and travel agent codes
            // follow the cr* values on both the update and insert paths, whatever earlier code
            // set.
            CRSUserID = crGdsCode;
            strComPmsId = crCompanyCode;
            wsStat = (int)clsCommonData.eResStatus.eResConfirmed;
            wsConvr = 1;
            strTravPmsId = crTrvAgentCode;

            string wsErr = "";
            // wsLcTm is the company's local time from fnGetGMTTime, and it feeds both formats
            // below. strApi is later concatenated unquoted into SQL and even run as SELECT strApi,
            // so it has to be a SQL expression rather than plain text; strWGmtTm is used the same
            // way for Reserve_Dt.
            string wsLcTm = objGlobTime.fnGetGMTTime(crCompanyID, crConString, "1");

            string strApi = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.sqldate, wsLcTm, ref wsErr);
            string strWGmtTm = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.wtm, wsLcTm, ref wsErr);

            // Guest total is adults plus the three child bands, so 2 adults and 1 child in band
            // one gives 3. This sum goes to the tariff count lookup and is later stored as Pax and
            // T_PX.
            intResStat = wsAdl + wsCh1 + wsCh2 + wsCh3;
            // The plan id from getPlanTrf is only a fallback, because the date-ranged fnRetPlanId
            // lookup below replaces it whenever that lookup returns a row.
            wsTrcnt = clsBookingDEDGE.fnGetNewTariffCount(crCompanyID, wsRmty.Trim(), intResStat, wsCurid, wsRtty, wsAdt, wsAdl, 0, 0, cmdTran);
            wsPlnid = objCmnData.getPlanTrf(crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, wsInit.csDate.wFormatDate(wsAdt), cmdTran, IsDBool);
            try
            {
                // Only the first returned row is read. Blank amount columns leave wsPlnAmt,
                // wsPcam1, wsPcam2 and wsPcam3 at their earlier values rather than zeroing them. A
                // non-numeric amount throws, which ends this block with the fields read before it
                // already set.
                DataTable dt = objCmnData.fnRetPlanId(cmdTran, crCompanyID, wsRmty.Trim(), wsRtty, wsCurid, crArrival, crDeparture);
                if (dt != null && dt.Rows.Count > 0)
                {
                    wsPlnid = dt.Rows[0]["DPlanId"].ToString().Trim();
                    if (dt.Rows[0]["DPlanAmt"].ToString().Trim() != "") wsPlnAmt = Convert.ToDouble(dt.Rows[0]["DPlanAmt"].ToString().Trim());
                    if (dt.Rows[0]["DPlanCAmt"].ToString().Trim() != "") wsPcam1 = Convert.ToDouble(dt.Rows[0]["DPlanCAmt"].ToString().Trim());
                    if (dt.Rows[0]["DPlanCAmt2"].ToString().Trim() != "") wsPcam2 = Convert.ToDouble(dt.Rows[0]["DPlanCAmt2"].ToString().Trim());
                    if (dt.Rows[0]["DPlanCAmt3"].ToString().Trim() != "") wsPcam3 = Convert.ToDouble(dt.Rows[0]["DPlanCAmt3"].ToString().Trim());
                }
            }
            catch (Exception ex) { }

            try
            {
                // wsDisFood feeds the DISC_FOOD column. When it equals 1, it also triggers the
                // rebuild of the package items near the end of the method.
                wsDisFood = objCmnData.fnCheckPackageApplicable(crCompanyID, cmdTran, crArrival, IsTrfYrAppl, IsDBool, crRoomType, crRateCode, crCurrency);
            }
            catch (Exception ex) { }

            string strGcntr = "";
            if (wsGcntr != "") strGcntr = "'" + wsGcntr + "'"; else strGcntr = strNullVal;

            string strInfo = "";

            // The edit path runs only when the request type is eResEdit and wsResty is "E". It
            // needs the row to exist already and returns false otherwise; nothing has been written
            // to the database at that point.
            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty.Trim() == "E")
            {
                // With W3_IND equal to 1, the lookup also filters on R_No = wsPmEno. The final
                // UPDATE applies the same filter, so the two must stay in step.
                strInfo = "Select * From Fo_Reserve Where Company_ID = '" + crCompanyID + "'";
                if (W3_IND == 1)
                {
                    strInfo = strInfo + " And R_No = " + wsPmEno + "";
                }
                strInfo = strInfo + " And Reserve_No = " + wsPmrno + "";

                cmdTran.CommandText = strInfo;
                SqlDataAdapter bktwo = new SqlDataAdapter(cmdTran);
                DataSet dsres = new DataSet();
                bktwo.Fill(dsres);

                if (dsres.Tables[0].Rows.Count > 0)
                {
                    // Rows of this reservation whose A_Dt is still null take Update_Dt as A_Dt.
                    // The FO_RESERVE1 check below joins on A_DT, and a null would never match
                    // there. The main UPDATE later moves A_DT on to the current time.
                    strsql = " Update FO_RESERVE" +
                                " set " +
                                "A_Dt = Update_Dt " +
                                "where  Company_Id = '" + crCompanyID.Trim() + "' " +
                                "and  Reserve_No = " + wsPmrno + " and A_Dt is null";

                    cmdTran.CommandText = strsql;
                    cmdTran.ExecuteNonQuery();
                    // When intReInst is nonzero, the current row is copied into FO_RESERVE2 before
                    // it changes. UPDATE_BY and UPDATE_DT land in U_BY and U_DT, and the last
                    // three columns are filled from wsRes_Ty, wsReInstB_Dt and wsReInst_Rson.
                    if (intReInst != 0)
                    {
                        strsql = "INSERT INTO FO_RESERVE2(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES) " +
                                    " SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT," + wsRes_Ty + ",'" + wsReInstB_Dt + "','" + wsReInst_Rson + "' FROM FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";
                        cmdTran.CommandText = strsql;
                        cmdTran.ExecuteNonQuery();
                    }
                    SQL = "";
                    // Counts FO_RESERVE1 rows that share this reservation's Company_Id, Reserve_No
                    // and A_DT. Zero means the state for this A_DT has not been saved yet.
                    SQL = " SELECT COUNT(*)AS COUNT FROM FO_RESERVE A  INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT" +
                          "  AND A.Reserve_No = " + wsPmrno + " where A.Company_Id = '" + crCompanyID.Trim() + "'";
                    cmdTran.CommandText = SQL;

                    cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                    // The copy uses SELECT *, so FO_RESERVE1 must keep the same column list and
                    // order as FO_RESERVE. Because the check keys on A_DT, repeated edits add one
                    // snapshot per distinct A_DT rather than one per call.
                    if (cnt == 0)
                    {
                        strsql = "Insert Into FO_RESERVE1  Select * from FO_RESERVE Where Company_Id = '" + crCompanyID.Trim() + "' and Reserve_No =' " + wsPmrno + "'";
                        cmdTran.CommandText = strsql;
                        cmdTran.ExecuteNonQuery();
                    }

                    // Parameters added from here on belong to this UPDATE. The count saved now
                    // lets fnRemoveSqlPrms drop just them afterwards, leaving any parameters the
                    // caller had already placed on cmdTran.
                    int intUpdPrm = cmdTran.Parameters.Count;
                    // Every SET clause up to SH_IND ends with a comma, and the clauses after it
                    // start with one instead. A new clause must follow the same pattern, or the
                    // statement gets a stray or missing comma. Text values go through fnSqlPrm,
                    // while numbers and formatted dates are written inline.
                    strUpdate.Append("Update Fo_Reserve set ");
                    strUpdate.Append(" Room_Ty_Id=" + fnSqlPrm(cmdTran, wsRmty.Trim()) + ",");
                    // Arrival and departure dates are written as quoted yyyyMMdd literals, while
                    // the room type and times go in as parameters.
                    strUpdate.Append("Arrival_Dt='" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyyMMdd) + "',");
                    strUpdate.Append("Arrival_Tm=" + fnSqlPrm(cmdTran, wsAtm.Trim()) + ",");
                    // A blank flight clears the column. LEFT(...,30) cuts longer flight codes on
                    // the server so the value fits the column.
                    if (wsAfl.Trim() != "")
                    {
                        strUpdate.Append("Arrival_Flight=LEFT(" + fnSqlPrm(cmdTran, wsAfl) + ",30),");
                    }
                    else
                    {
                        strUpdate.Append("Arrival_Flight=NULL,");
                    }
                    strUpdate.Append("Departure_Dt='" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.yyyyMMdd) + "',");
                    strUpdate.Append("Departure_Tm=" + fnSqlPrm(cmdTran, wsDtm.Trim()) + ",");
                    if (wsDfl.Trim() != "")
                    {
                        strUpdate.Append("Departure_Flight=LEFT(" + fnSqlPrm(cmdTran, wsDfl) + ",30),");
                    }
                    else
                    {
                        strUpdate.Append("Departure_Flight=NULL,");
                    }
                    strUpdate.Append("Reserve_Rooms=" + wsRms + ",");
                    strUpdate.Append("Pax=" + intResStat + ",");
                    strUpdate.Append("Adult=" + wsAdl + ",");
                    strUpdate.Append("Child=" + wsCh1 + ",");
                    strUpdate.Append("Ch_2=" + wsCh2 + ",");
                    strUpdate.Append("Ch_3=" + wsCh3 + ",");
                    // A4_Ind holds wsInf only while J1_IND is 1. For any other setting it is reset
                    // to NULL on every edit.
                    if (J1_IND == 1)
                    {
                        strUpdate.Append("A4_Ind='" + wsInf + "',");
                    }
                    else
                    {
                        strUpdate.Append("A4_Ind=NULL,");
                    }
                    strUpdate.Append("Guest_Id=" + wsPGid + ",");
                    strUpdate.Append("Gend_Id=" + fnSqlPrm(cmdTran, wsGgend.Trim()) + ",");
                    // strComPmsId was set from crCompanyCode at the top. Guest_Party_Id therefore
                    // follows the current company code and becomes NULL when that code is blank.
                    if (strComPmsId.Trim() != "") strUpdate.Append("Guest_Party_Id=" + fnSqlPrm(cmdTran, strComPmsId) + ","); else strUpdate.Append("Guest_Party_Id=NULL,");
                    if (wsCnm.Trim() != "") strUpdate.Append("GUEST_PARTY_NM=LEFT(" + fnSqlPrm(cmdTran, wsCnm) + ",40),"); else strUpdate.Append("GUEST_PARTY_NM=NULL,");
                    strUpdate.Append("Guest1_Title_Id=" + fnSqlPrm(cmdTran, wsGtit.Trim()) + ",");

                    // Guest name layout for eLastFirst and eDefault: last name L with first name F
                    // gives "L, F", a lone last name gives "L, " and a lone first name gives "F".
                    // eFirstLast gives "F L". Any other DefaultNameInd leaves Guest1_NM out of the
                    // UPDATE, so the stored name is kept.
                    if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                    {
                        if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "") strName = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                        else if (wsGlnm.Trim() != "") strName = wsGlnm.Trim() + ", ";
                        else if (wsGfnm.Trim() != "") strName = wsGfnm.Trim();

                        strUpdate.Append("Guest1_NM=LEFT(" + fnSqlPrm(cmdTran, strName) + ",40),");
                    }
                    else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    {
                        strUpdate.Append("Guest1_NM=LEFT(" + fnSqlPrm(cmdTran, wsGfnm.Trim() + " " + wsGlnm.Trim()) + ",40),");
                    }

                    // The separate first and last name columns are written only for eLastFirst and
                    // eFirstLast, not for eDefault. The first name is cut to 30 characters and the
                    // last name to 25.
                    if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    {
                        strUpdate.Append("C2_N1=LEFT(" + fnSqlPrm(cmdTran, wsGfnm) + ",30),");
                        strUpdate.Append("C2_N2=LEFT(" + fnSqlPrm(cmdTran, wsGlnm) + ",25),");
                    }

                    // The contact name differs from the guest name: under eLastFirst a lone last
                    // name L stays "L", with no trailing comma. eFirstLast and eDefault both give
                    // "F L", which keeps a leading or trailing space when one part is blank; a
                    // result that is blank after trimming skips Cont_NM below.
                    if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                    {
                        if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "") strContName = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                        else if (wsBlnm.Trim() != "") strContName = wsBlnm.Trim();
                        else if (wsBfnm.Trim() != "") strContName = wsBfnm.Trim();
                    }
                    else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                    {
                        strContName = wsBfnm.Trim() + " " + wsBlnm.Trim();
                    }
                    else if (DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                    {
                        strContName = wsBfnm.Trim() + " " + wsBlnm.Trim();
                    }

                    // Address and contact clauses are added only when their value is non-blank. A
                    // blank field in an edit therefore keeps the stored value instead of clearing
                    // it. Each LEFT length is the number of characters the text is cut to on the
                    // server.
                    if (wsGa1.Trim() != "") strUpdate.Append("Add1=LEFT(" + fnSqlPrm(cmdTran, wsGa1) + ",40),");
                    if (wsGa2.Trim() != "") strUpdate.Append("Add2=LEFT(" + fnSqlPrm(cmdTran, wsGa2) + ",40),");
                    if (wsGa3.Trim() != "") strUpdate.Append("Add3=LEFT(" + fnSqlPrm(cmdTran, wsGa3) + ",40),");
                    if (wsGcity.Trim() != "") strUpdate.Append("Place=LEFT(" + fnSqlPrm(cmdTran, wsGcity) + ",25),");
                    if (wsGzip.Trim() != "") strUpdate.Append("Pin_Cd=LEFT(" + fnSqlPrm(cmdTran, wsGzip) + ",10),");
                    // Country_Id is the one address column that is always set. It takes the
                    // country parameter when wsGcntr is non-empty and strNullVal otherwise.
                    strUpdate.Append("Country_Id=" + (wsGcntr != "" ? fnSqlPrm(cmdTran, wsGcntr) : strNullVal) + ",");
                    if (wsGrtel.Trim() != "") strUpdate.Append("Tel=LEFT(" + fnSqlPrm(cmdTran, wsGrtel) + ",40),");
                    if (wsGeml.Trim() != "") strUpdate.Append("EMail=LEFT(" + fnSqlPrm(cmdTran, wsGeml) + ",200),");
                    if (wsGmob.Trim() != "") strUpdate.Append("Mobile=LEFT(" + fnSqlPrm(cmdTran, wsGmob) + ",40),");
                    if (strContName.Trim() != "") strUpdate.Append("Cont_NM=LEFT(" + fnSqlPrm(cmdTran, strContName) + ",40),");
                    if (wsBa1.Trim() != "") strUpdate.Append("Cont_Add1=LEFT(" + fnSqlPrm(cmdTran, wsBa1) + ",40),");
                    if (wsBa2.Trim() != "") strUpdate.Append("Cont_Add2=LEFT(" + fnSqlPrm(cmdTran, wsBa2) + ",40),");
                    if (wsBa3.Trim() != "") strUpdate.Append("Cont_Add3=LEFT(" + fnSqlPrm(cmdTran, wsBa3) + ",40),");
                    if (wsBcity.Trim() != "") strUpdate.Append("Cont_Place=LEFT(" + fnSqlPrm(cmdTran, wsBcity) + ",25),");
                    if (wsBzip.Trim() != "") strUpdate.Append("Cont_Pin_Cd=LEFT(" + fnSqlPrm(cmdTran, wsBzip) + ",10),");
                    if (wsBrtel.Trim() != "") strUpdate.Append("Cont_Tel=LEFT(" + fnSqlPrm(cmdTran, wsBrtel) + ",40),");
                    if (wsBeml.Trim() != "") strUpdate.Append("Cont_EMail=LEFT(" + fnSqlPrm(cmdTran, wsBeml) + ",40),");
                    // Remarks turn each \n into \r\n before storage and are cut to 1000
                    // characters. The check-in note goes to H2_NM with a 300-character limit.
                    if (wsRemr1.Trim() != "") strUpdate.Append("Sp_Instruct=LEFT(" + fnSqlPrm(cmdTran, wsRemr1.Replace("\n", "\r\n")) + ",1000),");
                    if (wsRemr2.Trim() != "") strUpdate.Append("Sp_Message=LEFT(" + fnSqlPrm(cmdTran, wsRemr2.Replace("\n", "\r\n")) + ",1000),");
                    if (wsCheckin.Trim() != "") strUpdate.Append("H2_NM=LEFT(" + fnSqlPrm(cmdTran, wsCheckin.Replace("\n", "\r\n")) + ",300),");

                    // Rem2 takes wsRemr3 when present and falls back to wsFoIns. If both are
                    // blank, the column keeps its stored value.
                    if (wsRemr3.Trim() != "") strUpdate.Append("Rem2=LEFT(" + fnSqlPrm(cmdTran, wsRemr3.Replace("\n", "\r\n")) + ",240),");
                    else if (wsFoIns.Trim() != "") strUpdate.Append("Rem2=LEFT(" + fnSqlPrm(cmdTran, wsFoIns.Replace("\n", "\r\n")) + ",240),");

                    // PS_NAR has three outcomes: wsVstSts with newlines converted, else wsPsNar as
                    // is, else NULL. Unlike Rem2, an empty pair clears the stored value.
                    if (wsVstSts.Trim() != "") strUpdate.Append("Ps_Nar=" + fnSqlPrm(cmdTran, wsVstSts.Replace("\n", "\r\n")) + ",");
                    else if (wsPsNar != "") strUpdate.Append("PS_NAR=" + fnSqlPrm(cmdTran, wsPsNar) + ",");
                    else strUpdate.Append("PS_NAR=NULL,");

                    strUpdate.Append("Busin_Source_Id=" + fnSqlPrm(cmdTran, wsBsrc) + ",");
                    strUpdate.Append("Mark_Segmnt_Id=" + fnSqlPrm(cmdTran, wsMksgt) + ",");
                    if (wsGTy.Trim() != "") strUpdate.Append("Guest_ty_id=" + fnSqlPrm(cmdTran, wsGTy) + ",");
                    // From here several optional codes use a set-or-NULL rule, so a blank input
                    // clears the stored value. AT1_DT and E_D are formatted yyyyMMdd, with the
                    // extra true flag passed to wFormatDate.
                    if (wsGrp.Trim() != "") strUpdate.Append("d2_no=" + fnSqlPrm(cmdTran, wsGrp) + ","); else strUpdate.Append("d2_no=NULL,");
                    if (wsGTax.Trim() != "") strUpdate.Append("DYN1=" + fnSqlPrm(cmdTran, wsGTax) + ","); else strUpdate.Append("DYN1=NULL,");
                    if (wsPBillNo.Trim() != "") strUpdate.Append("DYN1_ID=" + fnSqlPrm(cmdTran, wsPBillNo) + ","); else strUpdate.Append("DYN1_ID=NULL,");
                    if (wsUPLN.Trim() != "") strUpdate.Append("UPLN=" + fnSqlPrm(cmdTran, wsUPLN) + ","); else strUpdate.Append("UPLN=NULL,");
                    if (wsAt1Dt.Trim() != "") strUpdate.Append("AT1_DT='" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.yyyyMMdd, true) + "',"); else strUpdate.Append("AT1_DT=NULL,");
                    if (wsED.Trim() != "") strUpdate.Append("E_D='" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.yyyyMMdd, true) + "',"); else strUpdate.Append("E_D=NULL,");
                    if (wsRTCLS.Trim() != "") strUpdate.Append("RATE_CLASS_TYPE=" + fnSqlPrm(cmdTran, wsRTCLS) + ","); else strUpdate.Append("RATE_CLASS_TYPE=NULL,");
                    if (wsSalp.Trim() != "") strUpdate.Append("sale_p_id=" + fnSqlPrm(cmdTran, wsSalp) + ",");

                    if (wsBinst.Trim() != "") strUpdate.Append("Bill_Inst_Id=" + fnSqlPrm(cmdTran, wsBinst) + ",");
                    // update tariff code
                    strUpdate.Append("Tariff=" + wsTramt + ",");
                    // Tariff_Occup_For gets the count from fnGetNewTariffCount at the top. The
                    // discount percentage and amount are written inline on every edit, including
                    // when they are zero.
                    strUpdate.Append("Tariff_Occup_For=" + wsTrcnt + ",");
                    strUpdate.Append("Tariff_Disc_Per=" + wsTrdp + ",");
                    strUpdate.Append("Tariff_Disc_Amt=" + wsTrda + ",");
                    if (wsTrdn.Trim() != "")
                        strUpdate.Append("Disc_Ty_Id=LEFT(" + fnSqlPrm(cmdTran, wsTrdn) + ",80),");

                    strUpdate.Append("DISC_LIQR=" + wsTrdaF + ",");
                    // Plan_Id is overwritten only when a plan id was resolved. An empty wsPlnid
                    // keeps the stored plan.
                    if (wsPlnid != "")
                        strUpdate.Append("Plan_Id=" + fnSqlPrm(cmdTran, wsPlnid) + ",");
                    // Extra charges and their foreign amounts are written as inline numbers on
                    // every edit, zero included. Rate type and currency always go in as
                    // parameters.
                    strUpdate.Append("Extra_Adl_Chr=" + wsEaamt + ",");
                    strUpdate.Append("Extra_Child_Chr=" + wsEcam1 + ",");
                    strUpdate.Append("Tariff_Forn=" + wsTramt_f + ",");
                    strUpdate.Append("Extra_Adult_Forn=" + wsEaamt_f + ",");
                    strUpdate.Append("Extra_Child_Forn=" + wsEcam1_f + ",");
                    strUpdate.Append("Rate_Ty_Id=" + fnSqlPrm(cmdTran, wsRtty) + ",");
                    strUpdate.Append("Currency_Id=" + fnSqlPrm(cmdTran, wsCurid) + ",");
                    // REGN_ID, A6_IND and N_NM are each reset to NULL when their value is blank,
                    // so an edit without upgrade data clears them.
                    if (wsUpRms.Trim() != "") strUpdate.Append("REGN_ID=LEFT(" + fnSqlPrm(cmdTran, wsUpRms) + ",8),"); else strUpdate.Append("REGN_ID=NULL,");
                    if (wsUpResTy.Trim() != "") strUpdate.Append("A6_IND=" + fnSqlPrm(cmdTran, wsUpResTy) + ","); else strUpdate.Append("A6_IND=NULL,");
                    if (wsUpRes.Trim() != "") strUpdate.Append("N_NM=LEFT(" + fnSqlPrm(cmdTran, wsUpRes) + ",20),"); else strUpdate.Append("N_NM=NULL,");
                    // Conv_Rate, Reserve_Status and Reserve_Ty are written as quoted strings.
                    // Reserve_Status and Reserve_Ty both take wsStat, which was forced to
                    // eResConfirmed at the top.
                    strUpdate.Append("Conv_Rate='" + wsConvr + "',");
                    strUpdate.Append("Reserve_Status='" + wsStat + "',");
                    strUpdate.Append("Reserve_Ty='" + wsStat + "',");
                    if (wsCa1.Trim() != "") strUpdate.Append("CAdd1=LEFT(" + fnSqlPrm(cmdTran, wsCa1) + ",40),");
                    if (wsCa2.Trim() != "") strUpdate.Append("CAdd2=LEFT(" + fnSqlPrm(cmdTran, wsCa2) + ",40),");
                    if (wsCa3.Trim() != "") strUpdate.Append("CAdd3=LEFT(" + fnSqlPrm(cmdTran, wsCa3) + ",40),");
                    if (wsCcity.Trim() != "") strUpdate.Append("CPlace=LEFT(" + fnSqlPrm(cmdTran, wsCcity) + ",25),");
                    if (wsCzip.Trim() != "") strUpdate.Append("CPin_Cd=LEFT(" + fnSqlPrm(cmdTran, wsCzip) + ",10),");
                    if (wsCtel1.Trim() != "") strUpdate.Append("CTel=LEFT(" + fnSqlPrm(cmdTran, wsCtel1) + ",40),");
                    // Payment and card clauses are added only when a value is present. The
                    // exception is CCard_Exp_Dt, which is cleared when no expiry is given. Dob is
                    // always set to NULL on edit.
                    if (wsPaymd.Trim() != "") strUpdate.Append("Payment_Mode_Id=" + fnSqlPrm(cmdTran, wsPaymd) + ",");
                    if (wsCcid.Trim() != "") strUpdate.Append("CCard_Party_Id=" + fnSqlPrm(cmdTran, wsCcid) + ",");
                    if (wsCcno.Trim() != "") strUpdate.Append("CCard_No=LEFT(" + fnSqlPrm(cmdTran, wsCcno) + ",20),");
                    if (wsCcedt.Trim() != "") strUpdate.Append("CCard_Exp_Dt='" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.yyyyMMdd) + "',");
                    else strUpdate.Append("CCard_Exp_Dt=NULL,");

                    strUpdate.Append("Dob=NULL,");
                    // Lang_Id and Cntry_Res_Id are always overwritten, from sLanguage and wsGNat,
                    // even when those are empty.
                    strUpdate.Append("Lang_Id=" + fnSqlPrm(cmdTran, sLanguage) + ",");
                    strUpdate.Append("Cntry_Res_Id=" + fnSqlPrm(cmdTran, wsGNat) + ",");

                    // Pickup and drop flags are touched only when JJ_IND is 1 or 2 and K2_IND is
                    // not 2. A charged pickup wins over a plain one (1 before 2), and with neither
                    // flag set A5_IND keeps its stored value. A1_IND works the same way for drop.
                    if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND != 2)
                    {
                        if (wsPkChrg)
                        {
                            strUpdate.Append("A5_IND=1,");
                        }
                        else if (wsPkup)
                        {
                            strUpdate.Append("A5_IND=2,");
                        }


                        if (wsDpChrg)
                        {
                            strUpdate.Append("A1_IND=1,");
                        }
                        else if (wsDrop)
                        {
                            strUpdate.Append("A1_IND=2,");
                        }
                    }



                    // With J2_IND at 1, C8_ID takes strBkPmsId, or NULL when it is empty. For
                    // other settings the column is left alone.
                    if (J2_IND == 1)
                    {
                        strUpdate.Append("C8_ID=" + (strBkPmsId != "" ? fnSqlPrm(cmdTran, strBkPmsId) : "NULL") + ",");
                    }


                    // Cr_C_Dt follows wsTNT_DT and L_No is always cleared. UPDATE_DT and A_DT are
                    // both set to the strApi expression, which moves this row's A_DT forward to
                    // the edit time.
                    if (wsTNT_DT != "") strUpdate.Append("Cr_C_Dt='" + wsInit.csDate.wFormatDate(wsTNT_DT, wsInit.csDate.wDateFormat.yyyyMMdd) + "',"); else strUpdate.Append("Cr_C_Dt=NULL,");
                    strUpdate.Append("L_No=NULL,");
                    strUpdate.Append("UPDATE_BY='" + CRSUserID + "',");
                    strUpdate.Append("UPDATE_DT=" + strApi + ",");
                    strUpdate.Append("A_DT=" + strApi + ",");
                    if (wsGuestSta.Trim() != "") strUpdate.Append("Guest_status_Id=" + fnSqlPrm(cmdTran, wsGuestSta) + ",");
                    if (wschannel != "") strUpdate.Append("M_Ind=" + fnSqlPrm(cmdTran, wschannel) + ",");
                    if (wsvoucherNo != "") strUpdate.Append("Rem1=LEFT(" + fnSqlPrm(cmdTran, wsvoucherNo) + ",80),");
                    // O_Nm always takes wsRefNo, even when it is blank. Voucher, channel and
                    // promotion overwrite only when present.
                    strUpdate.Append("O_Nm=LEFT(" + fnSqlPrm(cmdTran, wsRefNo) + ",40),");
                    if (wsProm != "") strUpdate.Append("B1_ID=LEFT(" + fnSqlPrm(cmdTran, wsProm) + ",100),");
                    // F2_ID is the inverse of wsRtFix: any nonzero wsRtFix stores NULL, and zero
                    // stores 1.
                    if (wsRtFix != 0) strUpdate.Append("F2_ID=NULL,"); else strUpdate.Append("F2_ID=1,");
                    if (wsResMode != "") strUpdate.Append("RESV_MODE_ID=" + fnSqlPrm(cmdTran, wsResMode) + ",");
                    strUpdate.Append("Trv_Agent_Id=" + fnSqlPrm(cmdTran, strTravPmsId.Trim()) + ",");
                    // Rm_Blk_No gets the block number, or NULL when VBLKNO is 0. The same VBLKNO
                    // later decides whether block positions are rebuilt.
                    if (VBLKNO != 0) strUpdate.Append("Rm_Blk_No=" + VBLKNO + ","); else strUpdate.Append("Rm_Blk_No=NULL,");

                    if (wsSourceID != "")
                        strUpdate.Append("G1_ID= " + fnSqlPrm(cmdTran, wsSourceID.Trim()) + ",");
                    strUpdate.Append("BS=NULL,");

                    // B2_ID, DR_A, DR_D and A2_RM each clear to NULL when their input is blank or
                    // zero.
                    if (wsTrdty.Trim() != "") strUpdate.Append("B2_ID= " + fnSqlPrm(cmdTran, wsTrdty.Trim()) + ", "); else strUpdate.Append("B2_ID=NULL, ");
                    if (wsCrDR_A != 0) strUpdate.Append(" DR_A=" + wsCrDR_A + ","); else strUpdate.Append(" DR_A=NULL,");
                    if (wsCrDR_D.Trim() != "") strUpdate.Append(" DR_D= '" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.yyyyMMdd) + "',"); else strUpdate.Append(" DR_D=NULL,");
                    if (wsCmpl_Rem.Trim() != "") strUpdate.Append(" A2_RM= LEFT(" + fnSqlPrm(cmdTran, wsCmpl_Rem) + ",20),"); else strUpdate.Append(" A2_RM=NULL,");

                    // DISC_FOOD stores the package flag or NULL. SH_IND is the last clause without
                    // a trailing comma, and when no sharer is given A3_NO is cleared along with
                    // it. The clauses after this one start with " ,".
                    if (wsDisFood != 0) strUpdate.Append(" DISC_FOOD=" + wsDisFood + ", "); else strUpdate.Append(" DISC_FOOD=NULL,");
                    if (wsSharer != "")
                    {
                        strUpdate.Append(" SH_IND=" + fnSqlPrm(cmdTran, wsSharer) + " ");
                    }
                    else
                    {
                        strUpdate.Append(" SH_IND=NULL, A3_NO=NULL ");
                    }

                    // Plan amounts for adults and the first child are written in both local and
                    // foreign form. The second and third child plan amounts go to Fo_Reserve_C
                    // further down.
                    strUpdate.Append(" ,PLAN_AMT=" + wsPlnAmt);
                    strUpdate.Append(" ,PLAN_AMT_FORN=" + wsPlnAmt_f);
                    strUpdate.Append(" ,PL_C=" + wsPcam1);
                    strUpdate.Append(" ,PL_C_F=" + wsPcam1_f);
                    strUpdate.Append(" ,A3_1=NULL");

                    // C5_ID, K_IND and C4_ID store 1 for any nonzero source value and NULL for
                    // zero.
                    if (wsC5Id != 0) strUpdate.Append(" ,C5_ID=1"); else strUpdate.Append(" ,C5_ID=NULL");
                    if (wsK_Ind != 0) strUpdate.Append(" ,K_IND=1"); else strUpdate.Append(" ,K_IND=NULL");


                    if (wsGr_Ldr != 0) strUpdate.Append(" ,C4_ID=1"); else strUpdate.Append(" ,C4_ID=NULL");

                    // VISIT PURPOSE

                    if (wsVisitPurpose != "")
                        strUpdate.Append(" ,H1_ID=" + fnSqlPrm(cmdTran, wsVisitPurpose));
                    else
                        strUpdate.Append(" ,H1_ID=NULL");


                    // The WHERE clause repeats the lookup's filters, adding R_No when W3_IND is 1.
                    // This makes the UPDATE target the same row that was found and snapshotted.
                    strUpdate.Append(" WHERE ");
                    strUpdate.Append(" Company_Id='" + crCompanyID + "' AND");
                    if (W3_IND == 1)
                        strUpdate.Append(" R_No= " + wsPmEno + " AND");
                    strUpdate.Append(" Reserve_No= " + wsPmrno + "");

                    cmdTran.CommandText = strUpdate.ToString();

                    cmdTran.ExecuteNonQuery();
                    // This UPDATE's parameters are removed only after ExecuteNonQuery returns; if
                    // it throws, they are not removed here.
                    fnRemoveSqlPrms(cmdTran, intUpdPrm);
                }
                else
                {
                    return false;
                }
            }

            string strCurTm1 = "";
            // The time of day is the text after the first space in fnGetGlobalTime's result, with
            // ':' turned into '.' and cut to five characters, so a time part of 14:07:33 becomes
            // 14.07. The text needs a space and at least five characters after it, or the split or
            // Substring throws. The value is inserted unquoted, so Reserve_Tm receives it as the
            // number 14.07.
            string wsCurtm1 = objCmnData.fnGetGlobalTime(cmdTran, crCompanyID);
            string[] splitTm1 = wsCurtm1.Split(' ');
            strCurTm1 = splitTm1[1].ToString().Replace(':', '.').Substring(0, 5);

            // The two paths never both run, because the edit path needs wsResty "E". A request
            // that matches neither still goes on to the block, tariff and position steps. Field
            // names and values are built as two parallel strings, so each field must line up with
            // exactly one value in the same position. Several field groups are declared ahead of
            // their values.
            if (wsReqTy == (int)clsCommonData.wResType.eResNew || wsResty.Trim() == "N")
            {

                // The saved count marks where this INSERT's parameters start. The finally block
                // below trims back to it whether or not the insert succeeds.
                int intInsPrm = cmdTran.Parameters.Count;
                strInsertFields = "Company_Id,";
                strInsertValues += "'" + crCompanyID + "',";

                if (W3_IND == 1)
                {
                    strInsertFields += "R_No,";
                    strInsertValues += wsPmEno + ",";
                }
                strInsertFields += "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                // Reserve_Dt and Reserve_Tm take strWGmtTm and strCurTm1 unquoted. Reserve_By is
                // the CRS user set from crGdsCode at the top.
                strInsertValues += wsPmrno + "," + strWGmtTm + "," + strCurTm1 + ",'" + CRSUserID.Trim() + "',";
                strInsertFields += "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                // This recomputes the same sum as at the top, from unchanged inputs, so Pax
                // matches the value used for the tariff count.
                intResStat = wsAdl + wsCh1 + wsCh2 + wsCh3;

                strInsertValues += fnSqlPrm(cmdTran, wsRmty.Trim()) + ",'" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyyMMdd) + "'," + fnSqlPrm(cmdTran, wsAtm.Trim()) + ",";
                if (wsAfl != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsAfl) + ",30),"; else strInsertValues += "NULL,";

                strInsertValues += "'" + wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.yyyyMMdd) + "'," + fnSqlPrm(cmdTran, wsDtm.Trim()) + ",";
                if (wsDfl != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsDfl.Trim()) + ",30),"; else strInsertValues += "NULL,";
                // The room count and guest total are written inline, followed by adults and the
                // three child bands in the order of the field list.
                strInsertValues += wsRms + "," + intResStat + ",";
                strInsertValues += wsAdl + "," +
                    wsCh1 + "," + wsCh2 + "," + wsCh3 + ",";

                // A4_Ind is listed in both branches so the column position stays fixed; only its
                // value switches between wsInf and NULL.
                if (J1_IND == 1)
                {
                    strInsertFields += "A4_Ind,";
                    strInsertValues += wsInf + ",";
                }
                else
                {
                    strInsertFields += "A4_Ind,";
                    strInsertValues += "NULL,";
                }

                // Six fields are named here, but only four values follow before the name layout.
                // The title and guest name values are appended once strName has been built.
                strInsertFields += "Guest_Id,Gend_Id,Guest_Party_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                strInsertValues += wsPGid + ",";
                if (wsGgend.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsGgend.Trim()) + ","; else strInsertValues += "NULL,";
                if (strComPmsId.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, strComPmsId.Trim()) + ","; else strInsertValues += "NULL,";
                if (wsCnm.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsCnm) + ",40),"; else strInsertValues += "NULL,";
                // This uses the same guest name layout as the edit path, but the value is trimmed
                // before insert, so a lone last name L is stored as "L,". A DefaultNameInd outside
                // the three forms stores the empty initial strName.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    if (wsGlnm.Trim() != "" && wsGfnm.Trim() != "") strName = wsGlnm.Trim() + ", " + wsGfnm.Trim();
                    else if (wsGlnm.Trim() != "") strName = wsGlnm.Trim() + ", ";
                    else if (wsGfnm.Trim() != "") strName = wsGfnm.Trim();


                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast) strName = wsGfnm.Trim() + " " + wsGlnm.Trim();

                strInsertValues += fnSqlPrm(cmdTran, wsGtit.Trim()) + ",LEFT(" + fnSqlPrm(cmdTran, strName.Trim()) + ",40),";

                // C2_N1 becomes NULL for a blank first name, but C2_N2 always gets the last name,
                // even when it is empty.
                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst || DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    strInsertFields += "C2_N1,C2_N2,";
                    if (wsGfnm != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGfnm) + ",30),"; else strInsertValues += "NULL,";
                    strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGlnm) + ",25),";

                }


                if (DefaultNameInd == (int)clsCommonData.wNameForm.eLastFirst)
                {

                    if (wsBlnm.Trim() != "" && wsBfnm.Trim() != "") strContName = wsBlnm.Trim() + ", " + wsBfnm.Trim();
                    else if (wsBlnm.Trim() != "") strContName = wsBlnm.Trim();
                    else if (wsBfnm.Trim() != "") strContName = wsBfnm.Trim();


                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eFirstLast)
                {
                    strContName = wsBfnm.Trim() + " " + wsBlnm.Trim();

                }
                else if (DefaultNameInd == (int)clsCommonData.wNameForm.eDefault)
                {
                    strContName = wsBfnm.Trim() + " " + wsBlnm.Trim();
                }

                // These field lines name the columns filled by the long run of set-or-NULL values
                // below, in the same order. The order is guest address, contact, remarks, source,
                // segment, guest type, billing, group, salesperson, tariff, plan and charges. It
                // continues with rate type, upgrade fields, currency, conversion, status, company
                // address, payment, card, Dob, language and residence country.
                strInsertFields += "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";

                strInsertFields += "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";

                strInsertFields += "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";

                strInsertFields += "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";

                strInsertFields += "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";

                strInsertFields += "Reserve_Status,Reserve_Ty,CAdd1,CAdd2,";
                strInsertFields += "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";

                strInsertFields += "Lang_Id,Cntry_Res_Id,";


                if (wsGa1.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGa1.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsGa2.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGa2.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsGa3.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGa3.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsGcity.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGcity.Trim()) + ",25),"; else strInsertValues += "NULL,";
                if (wsGzip.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGzip.Trim()) + ",10),"; else strInsertValues += "NULL,";
                // The country value is cut to 4 characters on insert.
                if (wsGcntr != "") strInsertValues += "Left(" + fnSqlPrm(cmdTran, wsGcntr) + ",4),"; else strInsertValues += "NULL,";
                if (wsGrtel.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGrtel.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsGeml.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGeml.Trim()) + ",200),"; else strInsertValues += "NULL,";
                if (wsGmob.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsGmob.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (strContName.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, strContName.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsBa1.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsBa1.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsBa2.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsBa2.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsBa3.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsBa3.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsBcity.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsBcity.Trim()) + ",25),"; else strInsertValues += "NULL,";
                if (wsBzip.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsBzip.Trim()) + ",10),"; else strInsertValues += "NULL,";
                if (wsBrtel.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsBrtel.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsBeml.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsBeml.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsRemr1.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsRemr1.Replace("\n", "\r\n")) + ",1000),"; else strInsertValues += "NULL,";
                if (wsRemr2.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsRemr2.Replace("\n", "\r\n")) + ",1000),"; else strInsertValues += "NULL,";
                if (wsBsrc.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsBsrc.Trim()) + ","; else strInsertValues += "NULL,";
                // MARKET Segment
                if (wsMksgt.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsMksgt.Trim()) + ","; else strInsertValues += "NULL,";
                if (wsGTy.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsGTy.Trim()) + ","; else strInsertValues += "NULL,";
                if (wsBinst.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsBinst.Trim()) + ","; else strInsertValues += "NULL,";
                if (wsGrp.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsGrp.Trim()) + ","; else strInsertValues += "NULL,";

                if (wsSalp.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsSalp.Trim()) + ","; else strInsertValues += "NULL,";

                // Tariff and occupancy count are written as quoted strings. A zero discount
                // percentage, discount amount, foreign discount or extra charge is stored as NULL.
                strInsertValues += "'" + wsTramt + "','" + wsTrcnt + "',";
                if (wsTrdp != 0) strInsertValues += wsTrdp + ","; else strInsertValues += "NULL,";
                if (wsTrda != 0) strInsertValues += wsTrda + ","; else strInsertValues += "NULL,";
                if (wsTrdn != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsTrdn) + ",80),"; else strInsertValues += "NULL,";
                if (wsTrdaF != 0) strInsertValues += wsTrdaF + ","; else strInsertValues += "NULL,";
                // Plan_Id always gets a parameter, so an empty wsPlnid is stored as an empty
                // string rather than NULL.
                strInsertValues += fnSqlPrm(cmdTran, wsPlnid) + ",";
                if (wsEaamt != 0) strInsertValues += wsEaamt + ","; else strInsertValues += "NULL,";
                if (wsEcam1 != 0) strInsertValues += wsEcam1 + ","; else strInsertValues += "NULL,";


                strInsertValues += fnSqlPrm(cmdTran, wsRtty) + ",";
                if (wsUpRms.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsUpRms.Trim()) + ","; else strInsertValues += "NULL,";
                if (wsUpResTy.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsUpResTy.Trim()) + ","; else strInsertValues += "NULL,";
                if (wsUpRes.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsUpRes.Trim()) + ",20),"; else strInsertValues += "NULL,";
                strInsertValues += fnSqlPrm(cmdTran, wsCurid) + ",";
                // wsConvr was set to 1 at the top, so Conv_Rate is 1. Reserve_Status is written as
                // a bare number and Reserve_Ty as a quoted string, both from wsStat.
                if (wsConvr != 0) strInsertValues += wsConvr + ","; else strInsertValues += "NULL,";

                strInsertValues += wsStat + ",'" + wsStat + "',";

                if (wsCa1.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsCa1.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsCa2.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsCa2.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsCa3.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsCa3.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsCcity.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsCcity) + ",25),"; else strInsertValues += "NULL,";
                if (wsCzip.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsCzip.Trim()) + ",10),"; else strInsertValues += "NULL,";
                if (wsCtel1.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsCtel1.Trim()) + ",40),"; else strInsertValues += "NULL,";
                if (wsPaymd.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsPaymd) + ","; else strInsertValues += "NULL,";
                if (wsCcid != "") strInsertValues += fnSqlPrm(cmdTran, wsCcid.Trim()) + ","; else strInsertValues += "NULL,";
                if (wsCcno.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsCcno.Trim()) + ","; else strInsertValues += "NULL,";
                if (wsCcedt.Trim() != "") strInsertValues += "'" + wsInit.csDate.wFormatDate(wsCcedt, wsInit.csDate.wDateFormat.yyyyMMdd) + "',"; else strInsertValues += "NULL,";
                // NULL fills Dob. The language and residence country parameters then close the
                // group of fields named at the Lang_Id line.
                strInsertValues += "NULL," + fnSqlPrm(cmdTran, sLanguage) + "," + fnSqlPrm(cmdTran, wsGNat) + ",";

                // Insert-time pickup and drop flags need K2_IND to be exactly 1. Each field is
                // added together with its value. With neither flag set, the columns are left out
                // of the INSERT.
                if ((JJ_IND == 1 || JJ_IND == 2) && K2_IND == 1)
                {
                    if (wsPkChrg)
                    {
                        strInsertFields += "A5_IND,";
                        strInsertValues += "'1',";
                    }
                    else if (wsPkup)
                    {
                        strInsertFields += "A5_IND,";
                        strInsertValues += "'2',";
                    }


                    if (wsDpChrg)
                    {
                        strInsertFields += "A1_IND,";
                        strInsertValues += "'1',";
                    }
                    else if (wsDrop)
                    {
                        strInsertFields += "A1_IND,";
                        strInsertValues += "'2',";
                    }
                }



                if (J2_IND == 1)
                {
                    strInsertFields += "C8_ID,";
                    if (strBkPmsId != "") strInsertValues += fnSqlPrm(cmdTran, strBkPmsId) + ","; else strInsertValues += "NULL,";
                }
                // Cr_Loc_ID takes wsCrLid and Cr_C_Dt takes the formatted wsTNT_DT or NULL.
                // Cr_Reserve_No and L_No are NULL, and the CRS user and strApi fill UPDATE_BY and
                // UPDATE_DT.
                strInsertFields += "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                strInsertValues += fnSqlPrm(cmdTran, wsCrLid.Trim()) + ",";
                if (wsTNT_DT != "") strInsertValues += "'" + wsInit.csDate.wFormatDate(wsTNT_DT, wsInit.csDate.wDateFormat.yyyyMMdd) + "',"; else strInsertValues += "NULL,";
                strInsertValues += "NULL,NULL,";
                strInsertValues += "'" + CRSUserID + "'," + strApi + ",";

                strInsertFields += "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";
                strInsertFields += "Trv_Agent_Id,Rm_Blk_No,";
                // This field group ends at A3_NO without a trailing comma, so every later field
                // and value is appended with a leading comma. Its values come from the lines down
                // to the sharer check, in the same order.
                strInsertFields += "Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";

                if (wsGuestSta.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsGuestSta.Trim()) + ","; else strInsertValues += "NULL,";
                if (wschannel.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wschannel.Trim()) + ","; else strInsertValues += "NULL,";
                if (wsvoucherNo.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsvoucherNo) + ",80)" + ","; else strInsertValues += "NULL,";
                if (wsRefNo.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsRefNo) + ",40)" + ","; else strInsertValues += "NULL,";

                if (wsProm.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsProm) + ",100)" + ","; else strInsertValues += "NULL,";
                // F2_ID is inverted in the same way as on the edit path: a nonzero wsRtFix gives
                // NULL, and zero gives 1.
                if (wsRtFix != 0) strInsertValues += "NULL,"; else strInsertValues += "1,";
                if (wsResMode.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsResMode.Trim()) + ","; else strInsertValues += "NULL,";

                if (strTravPmsId.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, strTravPmsId.Trim()) + ","; else strInsertValues += "NULL,";

                // Rm_Blk_No takes VBLKNO, or NULL when it is 0, the same rule as on edit.
                if (VBLKNO != 0) strInsertValues += VBLKNO + ","; else strInsertValues += "NULL,";

                // Foreign tariff, extra adult and extra child amounts are written inline even when
                // zero.
                strInsertValues += wsTramt_f + ",";
                strInsertValues += wsEaamt_f + ",";
                strInsertValues += wsEcam1_f + ",";


                if (wsSourceID.Trim() != "") strInsertValues += fnSqlPrm(cmdTran, wsSourceID.Trim()) + ","; else strInsertValues += "NULL,";
                XmlNodeList nodes = null;



                if (nodes != null)
                {
                    strInsertValues += nodes.Count + ",";
                }
                else
                {
                    strInsertValues += "NULL,";
                }

                if (wsTrdty.Trim() != "")
                {
                    strInsertValues += fnSqlPrm(cmdTran, wsTrdty.Trim()) + ",";
                }
                else
                {
                    strInsertValues += "NULL,";
                }


                // DISC_FOOD stores wsDisFood when nonzero and NULL otherwise. DR_A, DR_D and A2_RM
                // follow the same blank-to-NULL rule as the edit path.
                if (wsDisFood != 0) strInsertValues += wsDisFood + ","; else strInsertValues += "NULL,";

                if (wsCrDR_A != 0) strInsertValues += wsCrDR_A + ","; else strInsertValues += "NULL,";
                if (wsCrDR_D.Trim() != "") strInsertValues += "'" + wsInit.csDate.wFormatDate(wsCrDR_D, wsInit.csDate.wDateFormat.yyyyMMdd).Trim() + "',"; else strInsertValues += "NULL,";
                if (wsCmpl_Rem.Trim() != "") strInsertValues += "LEFT(" + fnSqlPrm(cmdTran, wsCmpl_Rem) + ",20),"; else strInsertValues += "NULL,";

                // A3_NO is always NULL on insert; only SH_IND varies with wsSharer. No comma
                // follows, matching the end of the field list.
                if (wsSharer != "")
                {
                    strInsertValues += fnSqlPrm(cmdTran, wsSharer) + ",NULL";
                }
                else
                {
                    strInsertValues += "NULL,NULL";
                }
                // From here each field is added together with its value, and both carry a leading
                // comma.
                strInsertFields += ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";
                strInsertValues += "," + wsPlnAmt + "," + wsPlnAmt_f + "," + wsPcam1 + "," + wsPcam1_f;

                strInsertFields += ",A3_1";
                strInsertValues += ",NULL";

                strInsertFields += ",C5_ID";
                // C5_ID stores wsC5Id only when it equals 1, and NULL for any other value.
                if (wsC5Id == 1) strInsertValues += "," + wsC5Id + ""; else strInsertValues += ",NULL";

                strInsertFields += ",K_IND";
                if (wsK_Ind != 0) strInsertValues += "," + wsK_Ind + ""; else strInsertValues += ",NULL";

                strInsertFields += ",H2_NM";
                if (wsCheckin != "") strInsertValues += ",LEFT(" + fnSqlPrm(cmdTran, wsCheckin.Replace("\n", "\r\n")) + ",300)"; else strInsertValues += ",NULL";

                // REM2 and PS_NAR use the same preference order as the edit path: wsRemr3, then
                // wsFoIns for REM2, and wsVstSts, then wsPsNar for PS_NAR. Each is NULL when
                // neither applies.
                strInsertFields += ",REM2,PS_NAR";
                if (wsRemr3.Trim() != "") strInsertValues += ",LEFT(" + fnSqlPrm(cmdTran, wsRemr3.Replace("\n", "\r\n")) + ",240)";
                else if (wsFoIns.Trim() != "") strInsertValues += ",LEFT(" + fnSqlPrm(cmdTran, wsFoIns.Replace("\n", "\r\n")) + ",240)";
                else strInsertValues += ",NULL";

                if (wsVstSts.Trim() != "")
                {
                    strInsertValues += "," + fnSqlPrm(cmdTran, wsVstSts.Replace("\n", "\r\n"));
                }
                else if (wsPsNar != "")
                {
                    strInsertValues += "," + fnSqlPrm(cmdTran, wsPsNar);
                }
                else
                {
                    strInsertValues += ",NULL";
                }

                // C4_ID, H1_ID, DYN1, DYN1_ID and UPLN are included only when they have a value. A
                // blank leaves the column out of the INSERT entirely.
                if (wsGr_Ldr == 1)
                {
                    strInsertFields += ",C4_ID";
                    strInsertValues += ",1";
                }

                // VISIT PURPOSE

                if (wsVisitPurpose != "")
                {
                    strInsertFields += ",H1_ID";
                    strInsertValues += "," + fnSqlPrm(cmdTran, wsVisitPurpose);
                }
                if (wsGTax != "")
                {
                    strInsertFields += ",DYN1";
                    strInsertValues += "," + fnSqlPrm(cmdTran, wsGTax);
                }
                if (wsPBillNo != "")
                {
                    strInsertFields += ",DYN1_ID";
                    strInsertValues += "," + fnSqlPrm(cmdTran, wsPBillNo);
                }
                if (wsUPLN != "")
                {
                    strInsertFields += ",UPLN";
                    strInsertValues += "," + fnSqlPrm(cmdTran, wsUPLN);
                }
                // AT1_DT, E_D and RATE_CLASS_TYPE are always listed and take NULL when blank, so
                // both branches add the field name.
                if (wsAt1Dt != "")
                {
                    strInsertFields += ",AT1_DT";
                    strInsertValues += ",'" + wsInit.csDate.wFormatDate(wsAt1Dt, wsInit.csDate.wDateFormat.yyyyMMdd, true) + "'";
                }
                else
                {
                    strInsertFields += ",AT1_DT";
                    strInsertValues += ",NULL";
                }
                if (wsED != "")
                {
                    strInsertFields += ",E_D";
                    strInsertValues += ",'" + wsInit.csDate.wFormatDate(wsED, wsInit.csDate.wDateFormat.yyyyMMdd, true) + "'";
                }
                else
                {
                    strInsertFields += ",E_D";
                    strInsertValues += ",NULL";
                }
                if (wsRTCLS.Trim() != "")
                {
                    strInsertFields += ",RATE_CLASS_TYPE";
                    strInsertValues += "," + fnSqlPrm(cmdTran, wsRTCLS);
                }
                else
                {
                    strInsertFields += ",RATE_CLASS_TYPE";
                    strInsertValues += ",NULL";
                }

                // TAR_FIX_IND is set to 1 only when TARFIXIND equals 2; otherwise the column is
                // omitted.
                if (TARFIXIND == 2)
                {
                    strInsertFields += ",TAR_FIX_IND";
                    strInsertValues += ",1";
                }

                try
                {
                    // strInsertFields is reused to hold the complete statement. A database error
                    // resets wsPmEno to 0 and is replaced by a plain "Reservation error"
                    // exception, so the caller does not see the SQL error text. The finally block
                    // drops this statement's parameters in both cases.
                    strInsertFields = "Insert into Fo_Reserve (" + strInsertFields + ") values(" + strInsertValues + ")";
                    cmdTran.CommandText = strInsertFields;
                    cmdTran.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    wsPmEno = 0;
                    throw new Exception("Reservation error");
                }
                finally
                {
                    fnRemoveSqlPrms(cmdTran, intInsPrm);
                }
            }

            // Block positions are rebuilt only when the booking has a block number and a travel
            // agent. wsChkDtTo becomes the last night: for a 3-night stay it is departure minus
            // one day, while a same-day stay (0 days) keeps departure.
            if (VBLKNO != 0)
            {
                string strBlkInfo = "";
                DateTime wsChkDtTo = wsInit.csDate.wFormatDate(wsDdt);
                DateTime wsChkDtStrt = wsInit.csDate.wFormatDate(wsAdt);
                TimeSpan blkdif = wsChkDtTo.Subtract(wsChkDtStrt);
                int cnt = blkdif.Days;
                if (cnt != 0) wsChkDtTo = wsChkDtTo.AddDays(-1);
                string strsql1 = string.Empty;
                string strTyp = string.Empty;
                if (strTravPmsId != "")
                {
                    // With wsBlkAdj at 0, the block type is read from Fo_Rm_Blk; otherwise
                    // fnChkBlkPos supplies the block data and each pass fixes its own type.
                    // strBlkInfo is the flexible room type when one is set, and the booked room
                    // type otherwise.
                    if (wsBlkAdj == 0)
                    {
                        if (wsFlxiRmTy != "") strBlkInfo = wsFlxiRmTy; else strBlkInfo = wsRmty;
                        int intBlkPrm = cmdTran.Parameters.Count;

                        // Matches active blocks (Status_Ind 1) with this number, room type and
                        // agent whose Fr_Dt to To_Dt range covers arrival through the last night,
                        // for Blk_Type 1 to 4. Its parameters are removed right after Fill, before
                        // the loop reuses cmdTran.
                        strsql1 = " Select Rm_Blk_No," +
                                  " Room_Ty_Id," +
                                  " Rate_Ty_Id," +
                                  " Blk_Type " +
                                  "From Fo_Rm_Blk " +
                                  " Where  Company_Id   = '" + crCompanyID +
                                  "' And Room_Ty_Id   = " + fnSqlPrm(cmdTran, strBlkInfo) +
                                  " And Trv_Agent_Id = " + fnSqlPrm(cmdTran, strTravPmsId.Trim()) +
                                  "  And Status_Ind   = 1" +
                                  "  And Rm_Blk_No   = " + VBLKNO +
                                  " And ('" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyyMMdd) +
                                  "'>= Fr_Dt And '" + wsInit.csDate.wFormatDate(wsChkDtTo, wsInit.csDate.wDateFormat.yyyyMMdd) +
                                  "' <=To_Dt ) " +
                                  "And Blk_Type in(1,2,3,4) " +
                                  "Order By Rm_Blk_No";

                        cmdTran.CommandText = strsql1;
                        DataSet dsBlk = new DataSet();
                        SqlDataAdapter adpBlk = new SqlDataAdapter(cmdTran);
                        adpBlk.Fill(dsBlk);
                        fnRemoveSqlPrms(cmdTran, intBlkPrm);
                        // strTyp keeps the Blk_Type of the last row read, and that value picks the
                        // branch below. With no matching row it stays empty, and only the
                        // FO_ROOM_POS delete runs.
                        for (int j = 0; j < dsBlk.Tables[0].Rows.Count; j++)
                        {
                            strTyp = dsBlk.Tables[0].Rows[j]["Blk_Type"].ToString().Trim();
                            strInfo = " Select Sum(Room) as Rooms," +
                                      "        Status_Dt, " +
                                      "        Room_Ty_Id  " +
                                      "  From Fo_Rm_Blk_Pos  " +
                                      " Where  Company_Id     = '" + crCompanyID +
                                      "'  And Room_Ty_Id = '" + dsBlk.Tables[0].Rows[j]["Room_Ty_Id"].ToString().Trim() +
                                      "'  And Rm_Blk_No  = " + dsBlk.Tables[0].Rows[j]["Rm_Blk_No"].ToString().Trim() +
                                      "   And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyyMMdd) +
                                      "'  And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(wsChkDtTo, wsInit.csDate.wDateFormat.yyyyMMdd) +
                                      "') ";
                            if (wsReqTy == (int)clsCommonData.wResType.eResEdit && wsResty == "E") strInfo += " And Res_No<>" + wsPmrno;

                            strInfo += " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";
                            DataSet dsBlkPos = new DataSet();
                            cmdTran.CommandText = strInfo;
                            SqlDataAdapter adpBlkPos = new SqlDataAdapter(cmdTran);
                            adpBlkPos.Fill(dsBlkPos);
                        }

                        // FIRST REMOVE RES FROM POS TABLE THEN CREATE POS FROM RES
                        strInfo = " DELETE FROM FO_ROOM_POS WHERE Company_Id=  '" + crCompanyID + "'  AND ROOM_RESERVE_NO = " + wsPmrno + " And REG_BLOCK_NO = " + VBLKNO + "  And Trn_Ind= 6 ";
                        cmdTran.CommandText = strInfo;
                        cmdTran.ExecuteNonQuery();

                        // For type 1 blocks, this drops the TRN_TYPE 2 block position rows for
                        // this reservation and recreates them through fnRoomBlockPosCreate with
                        // type 2. It then posts a reverse room position entry for the negated room
                        // count, so 2 rooms gives -2.
                        if (strTyp == "1")
                        {
                            strInfo = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + crCompanyID +
                                      "'  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO;
                            strInfo += "  And Trn_Ind         = 6 ";
                            cmdTran.CommandText = strInfo;
                            cmdTran.ExecuteNonQuery();
                            strInfo = " DELETE FROM FO_RM_BLK_POS " +
                                      " WHERE " +
                                      " COMPANY_ID = '" + crCompanyID + "' " +
                                      " AND " +
                                      " TRN_TYPE   = 2" +
                                      " AND " +
                                      " RM_BLK_NO  = " + VBLKNO +
                                      " AND " +
                                      " RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strInfo;
                            cmdTran.ExecuteNonQuery();

                            int intRmType = 2;
                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, intRmType.ToString(), Convert.ToString(wsStat), cmdTran))
                                throw new Exception("fnRoomBlockPosCreate");
                            try
                            {
                                int intRevRms = Convert.ToInt16(wsRms) * -1;
                                if (!objCmnData.fnFORoomPosCreateAgnstBlkReverseEntry(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(intRevRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran, VBLKNO, crConString))
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }
                            catch (Exception ex) { }
                        }
                        else if (strTyp == "2")
                        {
                            // Type 2 blocks clear TRN_TYPE 2, 3 and 4 rows, then post room
                            // positions against block mode "B". Block positions are then created
                            // with type 2, or with type 3 when a flexible room type is set.
                            strInfo = " DELETE FROM FO_RM_BLK_POS " +
                                      " WHERE " +
                                      " COMPANY_ID = '" + crCompanyID + "' " +
                                      " AND " +
                                      " TRN_TYPE IN(2,3,4)" +
                                      " AND " +
                                      " RM_BLK_NO  = " + VBLKNO +
                                      " AND " +
                                      " RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strInfo;
                            cmdTran.ExecuteNonQuery();

                            if (!objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran, crConString))
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");

                            int intRmType = 2;
                            if (wsFlxiRmTy != "") intRmType = 3;

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, intRmType.ToString(), Convert.ToString(wsStat), cmdTran))
                                throw new Exception("fnRoomBlockPosCreate");
                        }
                        else if (strTyp == "3" || strTyp == "4")
                        {
                            // Types 3 and 4 clear TRN_TYPE 2, 3 and 6 rows and create block
                            // positions with type 6, or type 3 for a flexible room type. No
                            // separate room position call is made for them.
                            strInfo = " DELETE FROM FO_RM_BLK_POS " +
                            " WHERE " +
                            " COMPANY_ID = '" + crCompanyID + "' " +
                            " AND " +
                            " TRN_TYPE IN(2,3,6)" +
                            " AND " +
                            " RM_BLK_NO  = " + VBLKNO +
                            " AND " +
                            " RES_NO     = " + wsPmrno;
                            cmdTran.CommandText = strInfo;
                            cmdTran.ExecuteNonQuery();

                            int intRmType = 6;
                            if (wsFlxiRmTy != "") intRmType = 3;

                            if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, intRmType.ToString(), Convert.ToString(wsStat), cmdTran))
                                throw new Exception("fnRoomBlockPosCreate");

                        }
                    }
                    else
                    {
                        // With wsBlkAdj nonzero, fnChkBlkPos returns the block data passed to
                        // every fnRoomBlockPosCreate call in this loop. The loop runs once as type
                        // 2 for the booked room type, and a second time as type 3 for wsFlxiRmTy
                        // when it is set.
                        DataTable dtRmBlk = clsBookingDEDGE.fnChkBlkPos(crCompanyID, wsReqTy, strTravPmsId, VBLKNO, wsRmty, wsAdt, wsDdt, wsFlxiRmTy, vUsrBlkPrv, Convert.ToInt32(wsRms), wsOvrBlkBk, cmdTran, crCompanyID, wsPmrno, wsResty);
                        for (int k = 0; k < (wsFlxiRmTy != "" ? 2 : 1); k++)  //First Run For fixed Roomtype and then if flexi exist loop Run Again with flexi room type
                        {
                            if (k == 1)
                            {
                                strTyp = "3";
                                strBlkInfo = wsFlxiRmTy;
                            }
                            else
                            {
                                strTyp = "2";
                                strBlkInfo = wsRmty;
                            }

                            strInfo = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + crCompanyID +
                                   "'  AND ROOM_RESERVE_NO  = " + wsPmrno + " And REG_BLOCK_NO =  " + VBLKNO;
                            strInfo += "  And Trn_Ind         = 6 ";
                            cmdTran.CommandText = strInfo;
                            // The FO_ROOM_POS delete runs only on the first pass. The flexible
                            // pass therefore adds to the positions the first pass wrote instead of
                            // removing them.
                            if (k == 0) cmdTran.ExecuteNonQuery();

                            if (strTyp == "1")
                            {
                                strInfo = " DELETE FROM FO_RM_BLK_POS " +
                                          " WHERE " +
                                          " COMPANY_ID = '" + crCompanyID + "' " +
                                          " AND " +
                                          " TRN_TYPE   = 2" +
                                          " AND " +
                                          " RM_BLK_NO  = " + VBLKNO +
                                          " AND " +
                                          " RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strInfo;
                                cmdTran.ExecuteNonQuery();

                                if (!objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran, crConString))
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");


                                int intRmType = 2;
                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, intRmType.ToString(), Convert.ToString(wsStat), dtRmBlk, cmdTran))
                                    throw new Exception("fnRoomBlockPosCreate");

                            }
                            else if (strTyp == "2")
                            {
                                // In the type 2 pass, TRN_TYPE 2, 3 and 4 block rows are cleared
                                // and room positions are posted against block mode "B". Block
                                // positions are then created with type 2.
                                strInfo = " DELETE FROM FO_RM_BLK_POS " +
                                          " WHERE " +
                                          " COMPANY_ID = '" + crCompanyID + "' " +
                                          " AND " +
                                          " TRN_TYPE IN(2,3,4)" +
                                          " AND " +
                                          " RM_BLK_NO  = " + VBLKNO +
                                          " AND " +
                                          " RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strInfo;
                                cmdTran.ExecuteNonQuery();

                                if (!objCmnData.fnFORoomPosCreateAgnstBlkNew(crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, "6", wsAtm.ToString().Trim(), wsDtm.ToString().Trim(), Convert.ToString(wsStat), cmdTran, crConString))
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                int intRmType = 2;
                                //FIRST ONLY FIXED ROOM TYPE GOES THEN IF EXIT FLEXI ROOM TYPE ALSO GOES.
                                if (k == 1) intRmType = 3;

                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, intRmType.ToString(), Convert.ToString(wsStat), dtRmBlk, cmdTran))
                                    throw new Exception("fnRoomBlockPosCreate");
                            }
                            else if (strTyp == "3" || strTyp == "4")
                            {
                                // The type 3 pass is reached only for the flexible room type. It
                                // clears TRN_TYPE 6 block rows and creates block positions with
                                // type 3, since wsFlxiRmTy is non-empty whenever this pass runs.
                                strInfo = " DELETE FROM FO_RM_BLK_POS " +
                               " WHERE " +
                               " COMPANY_ID = '" + crCompanyID + "' " +
                               " AND " +
                               " TRN_TYPE   = 6" +
                               " AND " +
                               " RM_BLK_NO  = " + VBLKNO +
                               " AND " +
                               " RES_NO     = " + wsPmrno;
                                cmdTran.CommandText = strInfo;
                                cmdTran.ExecuteNonQuery();

                                int intRmType = 6;
                                if (wsFlxiRmTy != "") intRmType = 3;
                                if (!fnRoomBlockPosCreate(crCompanyID.Trim(), wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), strBlkInfo.Trim(), wsPmrno.ToString(), VBLKNO, intRmType.ToString(), Convert.ToString(wsStat), dtRmBlk, cmdTran))
                                    throw new Exception("fnRoomBlockPosCreate");

                            }

                        }
                    }
                }
            }

            // Additional Hotel Details

            strInsertFields = " Delete From Fo_Reserve_C Where Company_ID  = '" + crCompanyID.Trim() + "'And R_No = " + wsPmrno + " ";
            // Fo_Reserve_C is rewritten on every call: the reservation's row, keyed by R_No =
            // wsPmrno, is deleted and a fresh one inserted. strInfo is assigned the same text.
            cmdTran.CommandText = strInfo = strInsertFields;
            cmdTran.ExecuteNonQuery();

            // This stores the second and third child extra charges and plan amounts in local and
            // foreign form, all as quoted strings. wsPcam2 and wsPcam3 come from the plan lookup
            // at the top when it returned values.
            strInsertFields = "insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F) values ('" +
                              crCompanyID.ToString() + "','" + wsPmrno + "','" + wsEcam2 + "','" + wsEcam3 + "','" + wsEcam2_f + "','" + wsEcam3_f + "','" + wsPcam2 + "','" + wsPcam3 + "','" + wsPcam2_f + "','" + wsPcam3_f + "')";

            cmdTran.CommandText = strInsertFields;
            cmdTran.ExecuteNonQuery();

            // SAVING CM TRFLOG INFO IN ENQUIRY

            if (_dtTrfLog.Rows.Count > 0)
            {
                // Each _dtTrfLog row becomes one AAFO0M0018 row. Rows are gathered into strBulk
                // and run together every 100 rows and at the last row, so 250 rows run as batches
                // of 100, 100 and 50.
                int cnt;
                string strBulk = "";
                System.Collections.Hashtable htbl1 = null;
                string strCurDt = "";
                cnt = 0;
                for (int i = 0; i <= _dtTrfLog.Rows.Count - 1; i++)
                {
                    // ClmnArrDt must convert to a DateTime. It is stored as yyyy-MM-dd text in
                    // T_DT, and each row's rate type is crRateCode.
                    DateTime dtDt = Convert.ToDateTime(_dtTrfLog.Rows[i]["ClmnArrDt"]);

                    wsTDate = dtDt.ToString("yyyy-MM-dd");
                    wsTRtty = crRateCode;

                    // A blank TrfAmt keeps wsCTTa1 from the previous row. Positive amounts are
                    // rounded to two decimals, so 99.456 becomes 99.46, and the same figure is
                    // copied to all four tariff columns.
                    if (_dtTrfLog.Rows[i]["TrfAmt"].ToString().Trim() != "") wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[i]["TrfAmt"].ToString().Trim());
                    if (wsCTTa1 > 0) wsCTTa1 = Math.Round(wsCTTa1, 2);

                    wsCTTa2 = wsCTTa1;
                    wsCTTa3 = wsCTTa1;
                    wsCTTa4 = wsCTTa1;

                    // The -1 values mark child, discount and extra amounts as absent. The
                    // Hashtable below adds those keys only for values above zero, so the columns
                    // are left out of each row.
                    wsCTEcAmt1 = -1; wsCTEcAmt2 = -1; wsCTEcAmt3 = -1;



                    wsCTRtTyn = crRateCode;

                    wsTrfDPER = -1;
                    wsTrfDAMT = -1;

                    wsETEaAmt = -1;
                    wsETEcAmt1 = -1;
                    wsETEcAmt2 = -1;
                    wsETEcAmt3 = -1;
                    wsRS_IND = 0;
                    wsTERmTy = crRoomType;


                    string strMoveRec = string.Empty;

                    // On an edit, before the first new row is written, the reservation's existing
                    // AAFO0M0018 rows are copied to AAFO0M0731 and then deleted. AAFO0M0018 then
                    // holds only the nights from this call.
                    if (wsReqTy == (int)clsCommonData.wResType.eResEdit)
                    {
                        if (i == 0)
                        {
                            try
                            {
                                // S_N is one more than the highest S_N already stored for this
                                // reservation in AAFO0M0731, or 1 when there is none. AMN_BY and
                                // AMN_DT record the CRS user and the strApi time.
                                strMoveRec = "INSERT INTO AAFO0M0731" +
                                             "(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,R_TY,RM_TY,T_PX,C_ID," +
                                             " A_DT,D_DT,U_DT,U_BY,C_BY,C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I," +
                                             " A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND) " +
                                             "SELECT '" + crCompanyID + "' ,'R'," + wsPmrno + " ," +
                                             "(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END  " +
                                             "FROM AAFO0M0731 WHERE COMPANY_ID='" + crCompanyID + "' AND  R_NO=" + wsPmrno + ") AS S_N," +
                                             "T_DT,'" + CRSUserID + "'," + strApi + ",NULL,R_TY,RM_TY,T_PX,C_ID,A_DT," +
                                             " D_DT,U_DT,U_BY,C_BY," +
                                             " C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,A_P,C1_P,C2_P," +
                                             " C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND " +
                                             "from AAFO0M0018 where  COMPANY_ID='" + crCompanyID + "' AND R_NO=" + wsPmrno + "";
                                cmdTran.CommandText = strMoveRec;
                                cmdTran.ExecuteNonQuery();
                            }
                            catch (Exception ex) { }
                            strMoveRec = "";
                            strMoveRec = "Delete from AAFO0M0018 where COMPANY_ID='" + crCompanyID + "' and R_NO=" + wsPmrno + "";
                            cmdTran.CommandText = strMoveRec;
                            cmdTran.ExecuteNonQuery();
                        }
                    }

                    // Runs SELECT strApi once per row to turn the time expression into a text
                    // value, used for both U_DT and C_DT.
                    cmdTran.CommandText = "SELECT " + strApi;
                    strCurDt = Convert.ToString(cmdTran.ExecuteScalar());

                    cnt++;
                    // A fresh Hashtable is built for each night and passed with strBulk to
                    // Insert_DataBulk, which returns the accumulated statement text. Keys are
                    // column names, some carrying a '#' prefix.
                    htbl1 = new System.Collections.Hashtable();
                    htbl1.Add("COMPANY_ID", crCompanyID);
                    htbl1.Add("#R_NO", wsPmrno);
                    htbl1.Add("T_DT", wsTDate);
                    htbl1.Add("R_TY", wsTRtty);
                    htbl1.Add("RM_TY", wsRmty);
                    htbl1.Add("#T_PX", intResStat);
                    htbl1.Add("C_ID", wsCurid);
                    htbl1.Add("A_DT", wsInit.csDate.wFormatDate(wsAdt, wsInit.csDate.wDateFormat.yyyyMMdd));
                    htbl1.Add("D_DT", wsInit.csDate.wFormatDate(wsDdt, wsInit.csDate.wDateFormat.yyyyMMdd));
                    htbl1.Add("U_DT", strCurDt);
                    htbl1.Add("U_BY", CRSUserID);
                    htbl1.Add("C_BY", CRSUserID);
                    htbl1.Add("C_DT", strCurDt);
                    htbl1.Add("#T_TR", wsCTTa1);
                    htbl1.Add("#T_TR2", wsCTTa2);
                    htbl1.Add("#T_TR3", wsCTTa3);
                    htbl1.Add("#T_TR4", wsCTTa4);
                    if (wsCTEcAmt1 > 0) htbl1.Add("#T_C1", wsCTEcAmt1);
                    if (wsCTEcAmt2 > 0) htbl1.Add("#T_C2", wsCTEcAmt2);
                    if (wsCTEcAmt3 > 0) htbl1.Add("#T_C3", wsCTEcAmt3);
                    htbl1.Add("#T_EA", wsCTEaAmt);
                    htbl1.Add("RT_T", wsCTRtTyn);
                    if (wsTrfDPER > 0) htbl1.Add("#D_P", wsTrfDPER);
                    if (wsTrfDAMT > 0) htbl1.Add("#D_A", wsTrfDAMT);
                    htbl1.Add("D_R", wsTrfDRES);
                    htbl1.Add("D_TY", wsTrfDTY);
                    htbl1.Add("CMP_ID", wsETECmpId);
                    htbl1.Add("TRV_ID", wsETETrvId);
                    if (wsETEaAmt > 0) htbl1.Add("#ADL", wsETEaAmt);
                    if (wsETEcAmt1 > 0) htbl1.Add("#CHD1", wsETEcAmt1);
                    if (wsETEcAmt2 > 0) htbl1.Add("#CHD2", wsETEcAmt2);
                    if (wsETEcAmt3 > 0) htbl1.Add("#CHD3", wsETEcAmt3);
                    if (wsRS_IND > 0) htbl1.Add("#RS_IND", wsRS_IND);
                    strBulk = clsCommonData.Insert_DataBulk("AAFO0M0018", htbl1, strBulk);
                    // cnt counts rows since the last run. The batch runs with a trailing ';' when
                    // cnt reaches 100 or at the final index, after which cnt and strBulk both
                    // reset.
                    if (cnt == 100 || _dtTrfLog.Rows.Count - 1 == i)
                    {
                        string prp1;
                        prp1 = "";
                        prp1 = strBulk + ";";

                        if (prp1 != "")
                        {
                            cmdTran.CommandText = prp1;
                            cmdTran.ExecuteNonQuery();
                        }
                        cnt = 0;
                        strBulk = "";
                    }
                }
            }


            // For package bookings (wsDisFood equal to 1), the reservation's AAFO0M0121 items are
            // deleted first. They are then rebuilt from the tariff's package ids below.
            if (wsDisFood == 1)
            {
                strInsertFields = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + crCompanyID.Trim() + "' and R_NO=" + wsPmrno + "";
                cmdTran.CommandText = strInfo = strInsertFields;
                cmdTran.ExecuteNonQuery();
            }


            if (wsDisFood == 1)
            {
                string strArr = "";
                string strMonth = "";
                string[] wckdt1;

                // strMonth is built from the arrival date. The date is printed as dd/MM/yyyy when
                // IsDBool is set and as MM/dd/yyyy otherwise, then the year is cut to its last two
                // digits and each part is padded to two. With IsTrfYrAppl both orders yield
                // yyMMdd; without it both yield MMdd.
                string strDt = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                wckdt1 = strDt.Split('/');

                if (wckdt1[2].Length > 2) wckdt1[2] = wckdt1[2].Substring(2, 2);
                if (wckdt1[0].Length == 1) wckdt1[0] = "0" + wckdt1[0];
                if (wckdt1[1].Length == 1) wckdt1[1] = "0" + wckdt1[1];

                if (IsTrfYrAppl)
                {
                    if (IsDBool)
                    {
                        strMonth = wckdt1[2] + wckdt1[1] + wckdt1[0];
                    }
                    else
                    {
                        strMonth = wckdt1[2] + wckdt1[0] + wckdt1[1];
                    }
                }
                else
                {
                    if (IsDBool)
                    {
                        strMonth = wckdt1[1] + wckdt1[0];
                    }
                    else
                    {
                        strMonth = wckdt1[0] + wckdt1[1];
                    }
                }

                // Finds the room-type tariff whose FROM_DT to TO_DT range covers strMonth for this
                // currency and room type, adding the rate code only when crRateCode is not null.
                // ExecuteScalar reads only the first row's PK_ID, and no row or a null value gives
                // an empty strArr.
                int intTrfPrm = cmdTran.Parameters.Count;
                cmdTran.CommandText = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF " +
                                      " WHERE " +
                                      " COMPANY_ID='" + crCompanyID + "' " +
                                      " AND CURRENCY_ID =" + fnSqlPrm(cmdTran, crCurrency.Trim()) + " " +
                                      " AND ROOM_TY_ID =" + fnSqlPrm(cmdTran, crRoomType.Trim()) + " " +
                                        "";

                if (crRateCode != null)
                {
                    cmdTran.CommandText = cmdTran.CommandText + " AND RATE_TY_ID =" + fnSqlPrm(cmdTran, crRateCode.Trim());
                }
                cmdTran.CommandText = cmdTran.CommandText +
                                      " AND '" + strMonth + "' >= FROM_DT AND '" + strMonth + "' <= TO_DT ";



                strArr = Convert.ToString(cmdTran.ExecuteScalar());
                fnRemoveSqlPrms(cmdTran, intTrfPrm);
                // cnt2 numbers the inserted items from 1 and is written to both S_NO and SR_NO.
                int cnt2 = 1;

                if (strArr != "")
                {
                    // PK_ID holds a comma-separated list of package item ids. Blank entries are
                    // skipped in the loop below.
                    string[] wckdt = strArr.Split(',');

                    // Loads the package item catalogue (TYPE 1 from AAFO0M0120, with P_ID as ID1)
                    // together with outlet revenues (TYPE 2, outlet not 'AL'), ordered by type and
                    // sequence. Each package id is compared with ID1.
                    crSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3,  C_UR,IT_ID,IT_NM AS NAME," +
                              "ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY," +
                               "CONVERT(DECIMAL(9,2),RT_A) AS RT_A , CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 , " +
                               " CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND " +
                              " FROM AAFO0M0120 WHERE COMPANY_ID='" + crCompanyID + "'" +
                             "  UNION ALL " +
                               " SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, NULL, NULL, REVENUE_NM  AS NAME, ISNULL(NULL,0)AS B_IND, NULL, NULL, " +
                               " NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C  " +
                               " WHERE A.COMPANY_ID ='" + crCompanyID + "' AND  " +
                              " A.COMPANY_ID=B.COMPANY_ID AND " +
                              " A.REVENUE_ID= B.REVENUE_ID AND   " +
                              " A.COMPANY_ID=C.COMPANY_ID AND  " +
                              " A.OUTLET_ID= C.OUTLET_ID AND " +
                              " A.OUTLET_ID <> 'AL' ORDER BY TYPE, SEQ_NO ";

                    DataTable dt1 = new DataTable();


                    cmdTran.CommandText = crSql;
                    // DataTable.Load reads every catalogue row into dt1 before the inserts below
                    // reuse cmdTran.
                    SqlDataReader sqlRd = cmdTran.ExecuteReader();
                    dt1.Load(sqlRd);

                    int bln = 0; // FOR BED RATE
                    int cmply = 0; //FOR COMPLIMENTORY CHECK  

                    string p_id = "";
                    string t_id = "";
                    string stype = "";
                    string sR_id = "";
                    string sc_ur = "";
                    string sit_id = "";
                    string sit_nm = "";
                    string stm = "";
                    // For each id, every catalogue row whose ID1 equals it produces one AAFO0M0121
                    // insert, so an id listed twice yields two items.
                    for (int k = 0; k < wckdt.Length; k++)
                    {
                        foreach (DataRow dtr in dt1.Rows)
                        {
                            if (wckdt[k].Trim() != "")
                            {
                                stype = dtr["TYPE"].ToString().Trim();
                                if (wckdt[k] == dtr["ID1"].ToString().Trim())
                                {
                                    string prp1 = "0";
                                    // for package revenue
                                    if (stype == "1")
                                    {
                                        // TYPE 1 rows record the package id and, when present,
                                        // IT_ID into sit_nm. sit_nm and sc_ur are overwritten only
                                        // when the row has a value, so either can carry over from
                                        // an earlier matching row.
                                        p_id = "P";
                                        t_id = dtr["ID1"].ToString().Trim();
                                        if (dtr["IT_ID"].ToString().Trim() != "")
                                            sit_nm = dtr["IT_ID"].ToString().Trim();
                                        sR_id = "";
                                        stm = "";
                                    }
                                    else
                                    {
                                        // for non package revenue
                                        p_id = "R";
                                        t_id = "";
                                        sit_nm = "";
                                        sR_id = dtr["ID3"].ToString().Trim();
                                        stm = dtr["ID2"].ToString().Trim();
                                    }
                                    sit_id = dtr["NAME"].ToString().Trim();
                                    // for currency
                                    if (dtr["C_UR"].ToString().Trim() != "")
                                        sc_ur = dtr["C_UR"].ToString().Trim();

                                    // for chg type
                                    string sc_n = "";
                                    // Each rate column falls back to "0" when its text is empty,
                                    // so a NULL RT_C2 becomes 0. prp1 is reused across the five
                                    // columns.
                                    if (dtr["CH_TY"] != null) sc_n = dtr["CH_TY"].ToString().Trim();

                                    // for rm type
                                    if (dtr["RT_RM"] != null) prp1 = dtr["RT_RM"].ToString().Trim();
                                    if (prp1 == "") prp1 = "0";
                                    double dsr_rm = Convert.ToDouble(prp1);

                                    //for amt
                                    if (dtr["RT_A"] != null) prp1 = dtr["RT_A"].ToString().Trim();
                                    if (prp1 == "") prp1 = "0";
                                    double dsr_a = Convert.ToDouble(prp1);

                                    // for adult
                                    if (dtr["RT_C1"] != null) prp1 = dtr["RT_C1"].ToString().Trim();
                                    if (prp1 == "") prp1 = "0";
                                    double dsr_c1 = Convert.ToDouble(prp1);

                                    // for child 1
                                    if (dtr["RT_C2"] != null) prp1 = dtr["RT_C2"].ToString().Trim();
                                    if (prp1 == "") prp1 = "0";
                                    double dsr_c2 = Convert.ToDouble(prp1);

                                    //for child 2
                                    if (dtr["RT_C3"] != null) prp1 = dtr["RT_C3"].ToString().Trim();
                                    if (prp1 == "") prp1 = "0";
                                    double dsr_c3 = Convert.ToDouble(prp1);

                                    // B_IND and C_IND come through ISNULL(...,0) in the query, so
                                    // an absent value converts to 0.
                                    if (dtr["B_IND"] != null) bln = Convert.ToInt16(dtr["B_IND"].ToString().Trim());
                                    cmply = Convert.ToInt16(dtr["C_IND"].ToString().Trim());

                                    // The insert sets R_IND and Q_TY to 1 and P_IND to NULL, and
                                    // fills S_DT and E_DT with the stay's arrival and departure
                                    // via GetDbDate. H_IND is "P" or "R", and U_BY is crUser
                                    // rather than the CRS user used elsewhere.
                                    crSql = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT, E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM ," +
                                            "RT_A ,RT_C1 ,RT_C2 ,RT_C3 , RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) VALUES('" + crCompanyID +
                                            "'," + wsPmrno + ", " + cnt2 + ",";

                                    if (t_id != "")
                                        crSql = crSql + "'" + t_id + "' ,";
                                    else
                                        crSql = crSql + "NULL,";

                                    crSql = crSql + cnt2 +
                                             ", '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) + "', " +
                                             " '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) + "', " +
                                             " " + 1 + ",NULL,'" +
                                             sc_ur + "'," + 1 + ",'" + sit_nm + "','" + sit_id.Replace("'", "''") + "'," + dsr_a + ", " +
                                             "" + dsr_c1 + ", " + dsr_c2 + "," + dsr_c3 + "," + dsr_rm + ",'" + sc_n + "', " + bln + "," +
                                             "" + cmply + ",'" + p_id + "',";
                                    if (sR_id != "") crSql = crSql + "'" + sR_id + "' ,"; else crSql = crSql + "NULL,";
                                    if (stm != "") crSql = crSql + "'" + stm + "',"; else crSql = crSql + "NULL,";

                                    crSql = crSql + "'" + crUser + "'," + strApi + ")";
                                    cmdTran.CommandText = crSql;
                                    int result1 = cmdTran.ExecuteNonQuery();
                                    crSql = "";

                                    cnt2++;
                                }
                            }
                        }
                    }
                }



            }
            // Room positions of kind "1" for this reservation are deleted on every call, then
            // recreated below from the stored arrival, departure, rooms and room type.
            if (!fnRoomPosDelete(crCompanyID.Trim(), "A", wsPmrno.ToString(), "1", "", cmdTran)) throw new Exception("fnRoomPosDelete");

            // The last argument to fnRoomPosCreate is "", "1" or "2" for wsStat 1, 2 and 3. wsStat
            // was set to eResConfirmed at the top, so that value's number picks the call, and any
            // other number creates no position.
            if (wsStat == 1)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "", cmdTran))
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == 2)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "1", cmdTran))
                    throw new Exception("fnRoomPosCreate");
            }
            else if (wsStat == 3)
            {
                if (!fnRoomPosCreate(crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(wsAdt), wsInit.csDate.wFormatDate(wsDdt), Convert.ToInt16(wsRms), wsRmty.Trim(), wsPmrno.ToString(), 0, "1", wsAtm.Trim(), wsDtm.Trim(), "", "2", cmdTran))
                    throw new Exception("fnRoomPosCreate");
            }

            // Fo_Reserve_Det rows for the reservation are removed, and this method writes none
            // back.
            strInfo = " Delete From Fo_Reserve_Det Where Company_ID = '" + crCompanyID + "' And Reserve_No = " + wsPmrno + "";
            cmdTran.CommandText = strInfo;
            cmdTran.ExecuteNonQuery();

            return true;
        }

        private string fnSqlPrm(SqlCommand cmd, object value)
        {
            string strPrmName = "@bkPrm" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(strPrmName, Convert.ToString(value));
            return strPrmName;
        }

        /// <summary>
        /// Removes every parameter at index intFrom and beyond, restoring the count saved before a
        /// statement was built. When the count is already at or below intFrom, nothing is removed.
        /// </summary>
        private void fnRemoveSqlPrms(SqlCommand cmd, int intFrom)
        {
            while (cmd.Parameters.Count > intFrom) cmd.Parameters.RemoveAt(intFrom);
        }

    }

}
