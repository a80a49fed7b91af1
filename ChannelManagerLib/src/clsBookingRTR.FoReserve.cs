/*
 * Writes one channel-manager reservation into the front-office tables. All work runs on the
 * caller's SqlCommand, and every value is read from fields already set on the clsBookingRTR
 * instance. CreateFoReserve first fills defaults and looks up the tariff count, plan and package.
 * It then either snapshots and updates the existing FO_RESERVE row (request type 2 with
 * reservation type "E") or builds one INSERT (request type 1 or reservation type "N"). After that
 * it re-creates block positions, rewrites the child-rate row, appends per-night tariff log rows in
 * batches, rebuilds meal-plan lines, regenerates room positions and clears Fo_Reserve_Det. No
 * commit happens here: most failures throw, and the only false return is for a reservation to
 * modify that does not exist.
 */
namespace ChannelManagerLib
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using System.Net.Http;
    using System.Text;
    using System.Xml;
    using CommonFunction;
    using EncryptDecypt;
    using Newtonsoft.Json;

    public partial class clsBookingRTR
    {
        /// <summary>
        /// Returns true when every step succeeds and false only when a modify request names a
        /// reservation missing from Fo_Reserve; every other failure surfaces as an exception.
        /// _dtTrfLog needs ArriveDt and TarifAmt columns, and one tariff log row is written per
        /// table row. A non-zero intReInst also archives the current row into FO_RESERVE2. cmdTran
        /// is reused for every statement, so its CommandText is overwritten step after step and
        /// must already carry the connection and transaction.
        /// </summary>
        private bool CreateFoReserve(DataTable _dtTrfLog, int intReInst, SqlCommand cmdTran, GreenwichMeanTime objGlobTime, clsCommonData objCmnData)
        {
            XmlDocument document = new XmlDocument();
            int iPax = 0;
            string strSql = string.Empty;
            string strContNm = string.Empty;
            bool isResDate = false;
            string strColumns = string.Empty;
            string strValues = string.Empty;
            string strInsertSql = string.Empty;
            StringBuilder sbUpdateSql = new StringBuilder();
            // Collects the values bound to @p placeholders. ArrayList.Add returns the new item's
            // index, so "@p" + sqlValues.Add(x) writes @p0 for the first value, @p1 for the second
            // and so on. Placeholder numbers therefore always match positions in
            // sqlValues.ToArray(). Values must be added in the same statement text they are
            // referenced in, and never removed.
            ArrayList sqlValues = new ArrayList();
            // These defaults are set before any lookup. The GDS code becomes the user recorded in
            // Reserve_By and UPDATE_BY, the company code becomes Guest_Party_Id, and status 1 and
            // conversion rate 1 feed Reserve_Status, Reserve_Ty, Conv_Rate, the block helpers and
            // the final room-position branch.
            this.CRSUserID = this.crGdsCode;
            this.strComPmsId = this.crCompanyCode;
            this.wsStat = 1;
            this.wsConvr = 1M;
            this.strTravPmsId = this.crTrvAgentCode;
            string sTimeZone = "";
            // The GMT time is fetched once and reused, so every statement of this booking carries
            // the same timestamp. strUpdateTime is spliced into SQL without quotes (UPDATE_DT,
            // A_DT, and even "SELECT " + strUpdateTime further down), so it must already be a
            // valid SQL expression. strRTime, likewise unquoted, supplies Reserve_Dt.
            string strGmtTime = objGlobTime.fnGetGMTTime(this.crCompanyID, this.crConString, "1");
            string strUpdateTime = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.TimeLy, strGmtTime, ref sTimeZone);
            string strRTime = objGlobTime.fnGetGMT(GreenwichMeanTime.wGMT.TimeWw, strGmtTime, ref sTimeZone);
            // The country is read from MST_COMPANY only when the instance has none yet; a value
            // set earlier is kept. If the company row is missing, ExecuteScalar returns null and
            // ToString throws before anything is written.
            if (this.wsGcntr == "")
            {
                this.crSql = " SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID='" + this.crCompanyID + "'";
                cmdTran.CommandText = this.crSql;
                this.wsGcntr = cmdTran.ExecuteScalar().ToString().Trim();
            }
            // Pax is adults plus the three child counts, for example 2 adults, 1 first-band child
            // and no others gives 3. The same sum is recomputed identically in the insert path and
            // stored as #T_PX in every tariff log row.
            iPax = (this.wsAdl + this.wsCh1) + this.wsCh2 + this.wsCh3;
            // The tariff occupancy count is stored later as Tariff_Occup_For in both the update
            // and the insert.
            this.wsTrcnt = this.fnGetNewTariffCount(this.crCompanyID, this.wsRmty.Trim(), iPax, this.wsCurid, this.wsRtty, this.wsAdt, this.wsAdl, 0, 0, cmdTran);
            // This plan id is only a fallback: the date-range lookup just below overwrites it
            // whenever it returns a row.
            this.wsPlnid = objCmnData.getPlanTrf(this.crCompanyID, this.wsRmty.Trim(), this.wsRtty, this.wsCurid, wsInit.csDate.wFormatDate(this.wsAdt), cmdTran, this.IsDBool);
            // The plan lookup covers the arrival-to-departure range and reads only the first
            // returned row. Any exception is logged and swallowed, so the booking still proceeds
            // with the fallback plan id and whatever plan amounts the instance already held.
            try
            {
                DataTable table = objCmnData.fnRetPlanId(cmdTran, this.crCompanyID, this.wsRmty.Trim(), this.wsRtty, this.wsCurid, this.crArrival, this.crDeparture);
                if ((table != null) && (table.Rows.Count > 0))
                {
                    this.wsPlnid = table.Rows[0]["DPlanId"].ToString().Trim();
                    if (table.Rows[0]["DPlanAmt"].ToString().Trim() != "")
                    {
                        this.wsPlnAmt = Convert.ToDouble(table.Rows[0]["DPlanAmt"].ToString().Trim());
                    }
                    if (table.Rows[0]["DPlanCAmt"].ToString().Trim() != "")
                    {
                        this.wsPcam1 = Convert.ToDouble(table.Rows[0]["DPlanCAmt"].ToString().Trim());
                    }
                    if (table.Rows[0]["DPlanCAmt2"].ToString().Trim() != "")
                    {
                        this.wsPcam2 = Convert.ToDouble(table.Rows[0]["DPlanCAmt2"].ToString().Trim());
                    }
                    if (table.Rows[0]["DPlanCAmt3"].ToString().Trim() != "")
                    {
                        this.wsPcam3 = Convert.ToDouble(table.Rows[0]["DPlanCAmt3"].ToString().Trim());
                    }
                }
            }
            catch (Exception exception)
            {
                // Logging is wrapped in its own try so that a failure to write the log row cannot
                // escape and abort the reservation.
                try
                {
                    new ClsDataBaseLog().fnCreateLogtoDB(exception.Message.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // wsDisFood drives two later steps. A non-zero value is stored in DISC_FOOD, and
                // exactly 1 triggers deleting and rebuilding the meal-plan lines in AAFO0M0121. If
                // the check throws, the field keeps its earlier value.
                this.wsDisFood = objCmnData.fnCheckPackageApplicable(this.crCompanyID, cmdTran, this.crArrival, this.IsTrfYrAppl, this.IsDBool, this.crRoomType, this.crRateCode, this.crCurrency);
            }
            catch (Exception exception)
            {
                try
                {
                    new ClsDataBaseLog().fnCreateLogtoDB(exception.Message.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                }
                catch (Exception)
                {
                }
            }
            #region Modify Booking
            // This is the modify path. Its condition and the create condition further down cannot
            // both hold, since wsReqTy cannot be both 1 and 2 and wsResty cannot be both "E" and
            // "N". When neither matches, no Fo_Reserve row is written, but the block, child-rate,
            // tariff-log, meal-plan and room-position steps still run.
            if ((this.wsReqTy == 2) && (this.wsResty.Trim() == "E"))
            {
                // The existence check reads the row by company and Reserve_No, plus R_No when
                // W3_IND is 1. The WHERE clause of the final UPDATE repeats exactly this filter.
                this.SQL = "Select * From Fo_Reserve Where Company_ID = '" + this.crCompanyID + "'";
                if (this.W3_IND == 1)
                {
                    this.SQL = this.SQL + " And R_No = " + this.wsPmEno;
                }
                this.SQL = this.SQL + " And Reserve_No = " + this.wsPmrno;
                cmdTran.CommandText = this.SQL;
                SqlDataAdapter adapter = new SqlDataAdapter(cmdTran);
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                // Returning here happens before this branch writes anything, which makes this the
                // method's only false result.
                if (dataSet.Tables[0].Rows.Count <= 0)
                {
                    return false;
                }
                // Stamps A_Dt from Update_Dt where it is still NULL. The FO_RESERVE1 check below
                // joins on A.A_DT = B.A_DT, and a NULL would never match, so without this step the
                // current version could be snapshotted again on every run.
                cmdTran.CommandText = " Update FO_RESERVE set A_Dt = Update_Dt where  Company_Id = '" + this.crCompanyID.Trim() + "' and  Reserve_No = " + this.wsPmrno + " and A_Dt is null";
                cmdTran.ExecuteNonQuery();
                // For reinstatement the current row is archived into FO_RESERVE2. UPDATE_BY and
                // UPDATE_DT are copied into U_BY and U_DT, and the last three columns RES_TY, B_DT
                // and U_RES take wsRes_Ty, wsReInstB_Dt and wsReInst_Rson.
                if (intReInst != 0)
                {
                    this.SQL = "INSERT INTO FO_RESERVE2(COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,U_BY,U_DT,RES_TY,B_DT,U_RES)  SELECT COMPANY_ID,RESERVE_NO,A_DT,RESERVE_DT,RESERVE_TM,RESERVE_BY,ROOM_TY_ID,ARRIVAL_DT,ARRIVAL_TM,ARRIVAL_FLIGHT,DEPARTURE_DT,DEPARTURE_TM,DEPARTURE_FLIGHT,RESERVE_ROOMS,PAX,ADULT,CHILD,GUEST_ID,GUEST_PARTY_ID,GUEST_PARTY_NM,GUEST1_TITLE_ID,GUEST1_NM,GUEST_DESIG_ID,GUEST_STATUS_ID,CONT_NM,CONT_TEL,CONT_ADD1,CONT_ADD2,CONT_ADD3,CONT_PLACE,CONT_PIN_CD,CONT_EMAIL,ADD1,ADD2,ADD3,PLACE,PIN_CD,COUNTRY_ID,TEL,EMAIL,SP_INSTRUCT,SP_MESSAGE,BUSIN_SOURCE_ID,MARK_SEGMNT_ID,BILL_INST_ID,GUEST_TY_ID,RESV_MODE_ID,RATE_CLASS_TYPE,RATE_TY_ID,TARIFF,TARIFF_OCCUP_FOR,TARIFF_DISC_PER,TARIFF_DISC_AMT,PLAN_ID,PLAN_AMT,PLAN_AMT_FORN,EXTRA_ADL_CHR,EXTRA_CHILD_CHR,WL_SNO,CANC_NO,CANC_REASON,CANC_REQ_BY,CANC_DT,CANC_BY,UPDATE_BY,UPDATE_DT," + this.wsRes_Ty + ",'" + this.wsReInstB_Dt + "','" + this.wsReInst_Rson + "' FROM FO_RESERVE Where Company_Id = '" + this.crCompanyID.Trim() + "' and Reserve_No =' " + this.wsPmrno + "'";
                    cmdTran.CommandText = this.SQL;
                    cmdTran.ExecuteNonQuery();
                }
                this.SQL = "";
                // Counts FO_RESERVE1 rows that already hold this exact version, matched on the
                // same company, reservation and A_DT. Zero means the current version has not been
                // snapshotted yet.
                this.SQL = " SELECT COUNT(*)AS COUNT FROM FO_RESERVE A  INNER JOIN FO_RESERVE1 B ON A.COMPANY_ID = B.COMPANY_ID AND A.RESERVE_NO = B.RESERVE_NO AND A.A_DT = B.A_DT  AND A.Reserve_No = " + this.wsPmrno + " where A.Company_Id = '" + this.crCompanyID.Trim() + "'";
                cmdTran.CommandText = this.SQL;
                this.cnt = Convert.ToInt16(cmdTran.ExecuteScalar().ToString());
                if (this.cnt == 0)
                {
                    // SELECT * with no column list only works while FO_RESERVE1 has the same
                    // number and order of columns as FO_RESERVE. Adding a column to one table
                    // without the other makes this statement fail.
                    cmdTran.CommandText = "Insert Into FO_RESERVE1  Select * from FO_RESERVE Where Company_Id = '" + this.crCompanyID.Trim() + "' and Reserve_No =' " + this.wsPmrno + "'";
                    cmdTran.ExecuteNonQuery();
                }
                // The update is assembled piece by piece. Every fragment up to SH_IND ends with a
                // comma, and every fragment after it starts with one, so a new SET item must
                // follow that pattern or the statement breaks. Columns whose input is blank are
                // handled in two ways: some are set to NULL explicitly, others are left out so the
                // stored value survives.
                sbUpdateSql.Append("Update Fo_Reserve set ");
                sbUpdateSql.Append(" Room_Ty_Id='" + this.wsRmty.Trim() + "',");
                // Every date literal in this method goes through wFormatDate with the Jump format,
                // so dates are written in a single format.
                sbUpdateSql.Append("Arrival_Dt='" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "',");
                sbUpdateSql.Append("Arrival_Tm='" + this.wsAtm.Trim() + "',");
                if (this.wsAfl.Trim() != "")
                {
                    // LEFT caps the text on the server side, here at 30 characters; the other
                    // LEFT(...,n) wrappers use each column's own limit. A blank flight clears the
                    // stored one instead of keeping it.
                    sbUpdateSql.Append("Arrival_Flight=LEFT('" + this.wsAfl + "',30),");
                }
                else
                {
                    sbUpdateSql.Append("Arrival_Flight=NULL,");
                }
                sbUpdateSql.Append("Departure_Dt='" + wsInit.csDate.wFormatDate(this.wsDdt, wsInit.csDate.wDateFormat.Jump) + "',");
                sbUpdateSql.Append("Departure_Tm='" + this.wsDtm.Trim() + "',");
                if (this.wsDfl.Trim() != "")
                {
                    sbUpdateSql.Append("Departure_Flight=LEFT('" + this.wsDfl + "',30),");
                }
                else
                {
                    sbUpdateSql.Append("Departure_Flight=NULL,");
                }
                sbUpdateSql.Append("Reserve_Rooms=" + this.wsRms + ",");
                sbUpdateSql.Append("Pax=" + iPax + ",");
                sbUpdateSql.Append("Adult=" + this.wsAdl + ",");
                sbUpdateSql.Append("Child=" + this.wsCh1 + ",");
                sbUpdateSql.Append("Ch_2=" + this.wsCh2 + ",");
                sbUpdateSql.Append("Ch_3=" + this.wsCh3 + ",");
                // The infant count is written only when J1_IND is 1. Otherwise A4_Ind is cleared.
                if (this.J1_IND == 1)
                {
                    sbUpdateSql.Append("A4_Ind='" + this.wsInf + "',");
                }
                else
                {
                    sbUpdateSql.Append("A4_Ind=NULL,");
                }
                sbUpdateSql.Append("Guest_Id=" + this.wsPGid + ",");
                sbUpdateSql.Append("Gend_Id='" + this.wsGgend.Trim() + "',");
                // strComPmsId was copied from crCompanyCode at the start, so an empty company code
                // clears Guest_Party_Id.
                if (this.strComPmsId.Trim() != "")
                {
                    sbUpdateSql.Append("Guest_Party_Id='" + this.strComPmsId + "',");
                }
                else
                {
                    sbUpdateSql.Append("Guest_Party_Id=NULL,");
                }
                if (this.wsCnm.Trim() != "")
                {
                    // This is the first parameterised value when the party name is present:
                    // sqlValues is still empty, so Add returns 0 and the text becomes
                    // LEFT(@p0,40).
                    sbUpdateSql.Append("GUEST_PARTY_NM=LEFT(@p" + sqlValues.Add(this.wsCnm) + ",40),");
                }
                else
                {
                    sbUpdateSql.Append("GUEST_PARTY_NM=NULL,");
                }
                sbUpdateSql.Append("Guest1_Title_Id='" + this.wsGtit.Trim() + "',");
                // Name format depends on DefaultNameInd. For 0 and 1 it is "Last, First", for
                // example "Smith" and "Ann" give "Smith, Ann"; a last name alone keeps the
                // trailing ", " and a first name alone is used as is. For 2 it is "First Last".
                // Any other value leaves Guest1_NM out of the update, so the stored name stays.
                if (((this.DefaultNameInd == 1) || (this.DefaultNameInd == 0)))
                {
                    if (((this.wsGlnm.Trim() != "") && (this.wsGfnm.Trim() != "")))
                    {
                        strSql = this.wsGlnm.Trim() + ", " + this.wsGfnm.Trim();
                    }
                    else if ((this.wsGlnm.Trim() != ""))
                    {
                        strSql = this.wsGlnm.Trim() + ", ";
                    }
                    else if ((this.wsGfnm.Trim() != ""))
                    {
                        strSql = this.wsGfnm.Trim();
                    }
                    sbUpdateSql.Append("Guest1_NM=LEFT(@p" + sqlValues.Add(strSql) + ",40),");
                }
                else if ((this.DefaultNameInd == 2))
                {
                    sbUpdateSql.Append("Guest1_NM=LEFT(@p" + sqlValues.Add(this.wsGfnm.Trim() + " " + this.wsGlnm.Trim()) + ",40),");
                }
                // The separate first and last names go to C2_N1 and C2_N2 only for modes 1 and 2.
                // Mode 0 leaves both columns unchanged.
                if (((this.DefaultNameInd == 1) || (this.DefaultNameInd == 2)))
                {
                    sbUpdateSql.Append("C2_N1=LEFT(@p" + sqlValues.Add(this.wsGfnm) + ",30),");
                    sbUpdateSql.Append("C2_N2=LEFT(@p" + sqlValues.Add(this.wsGlnm) + ",25),");
                }
                // The booker contact name follows the same modes without the trailing comma: mode
                // 1 gives "Lee, Tom" from last "Lee" and first "Tom", while modes 2 and 0 give
                // "Tom Lee". The Trim check below skips the column when both parts are blank.
                if ((this.DefaultNameInd == 1))
                {
                    if (((this.wsBlnm.Trim() != "") && (this.wsBfnm.Trim() != "")))
                    {
                        strContNm = this.wsBlnm.Trim() + ", " + this.wsBfnm.Trim();
                    }
                    else if ((this.wsBlnm.Trim() != ""))
                    {
                        strContNm = this.wsBlnm.Trim();
                    }
                    else if ((this.wsBfnm.Trim() != ""))
                    {
                        strContNm = this.wsBfnm.Trim();
                    }
                }
                else if ((this.DefaultNameInd == 2))
                {
                    strContNm = this.wsBfnm.Trim() + " " + this.wsBlnm.Trim();
                }
                else if ((this.DefaultNameInd == 0))
                {
                    strContNm = this.wsBfnm.Trim() + " " + this.wsBlnm.Trim();
                }
                if (this.wsGa1.Trim() != "")
                {
                    sbUpdateSql.Append("Add1=LEFT(@p" + sqlValues.Add(this.wsGa1) + ",40),");
                }
                if (this.wsGa2.Trim() != "")
                {
                    sbUpdateSql.Append("Add2=LEFT(@p" + sqlValues.Add(this.wsGa2) + ",40),");
                }
                if (this.wsGa3.Trim() != "")
                {
                    sbUpdateSql.Append("Add3=LEFT(@p" + sqlValues.Add(this.wsGa3) + ",40),");
                }
                if (this.wsGcity.Trim() != "")
                {
                    sbUpdateSql.Append("Place=LEFT(@p" + sqlValues.Add(this.wsGcity) + ",25),");
                }
                if (this.wsGzip.Trim() != "")
                {
                    sbUpdateSql.Append("Pin_Cd=LEFT(@p" + sqlValues.Add(this.wsGzip) + ",10),");
                }
                // Country_Id is always written, either with the value received or with the company
                // country looked up at the start, capped at four characters.
                sbUpdateSql.Append("Country_Id=LEFT('" + this.wsGcntr + "',4),");
                if (this.wsGmob.Trim() != "")
                {
                    sbUpdateSql.Append("Tel=LEFT('" + this.wsGmob + "',40),");
                }
                if (this.wsGeml.Trim() != "")
                {
                    sbUpdateSql.Append("EMail=LEFT(@p" + sqlValues.Add(this.wsGeml) + ",200),");
                }
                if (this.wsGrtel.Trim() != "")
                {
                    sbUpdateSql.Append("Mobile=LEFT(@p" + sqlValues.Add(this.wsGrtel) + ",40),");
                }
                if (strContNm.Trim() != "")
                {
                    sbUpdateSql.Append("Cont_NM=LEFT('" + strContNm + "',40),");
                }
                if (this.wsBa1.Trim() != "")
                {
                    sbUpdateSql.Append("Cont_Add1=LEFT('" + this.wsBa1 + "',40),");
                }
                if (this.wsBa2.Trim() != "")
                {
                    sbUpdateSql.Append("Cont_Add2=LEFT('" + this.wsBa2 + "',40),");
                }
                if (this.wsBa3.Trim() != "")
                {
                    sbUpdateSql.Append("Cont_Add3=LEFT('" + this.wsBa3 + "',40),");
                }
                if (this.wsBcity.Trim() != "")
                {
                    sbUpdateSql.Append("Cont_Place=LEFT('" + this.wsBcity + "',25),");
                }
                if (this.wsBzip.Trim() != "")
                {
                    sbUpdateSql.Append("Cont_Pin_Cd=LEFT('" + this.wsBzip + "',10),");
                }
                if (this.wsBrtel.Trim() != "")
                {
                    sbUpdateSql.Append("Cont_Tel=LEFT('" + this.wsBrtel + "',40),");
                }
                if (this.wsBeml.Trim() != "")
                {
                    sbUpdateSql.Append("Cont_EMail=LEFT('" + this.wsBeml + "',40),");
                }
                if (this.wsRemr1.Trim() != "")
                {
                    // Bare "\n" line breaks in remarks are rewritten as "\r\n" before storage. The
                    // same rewrite is applied to the check-in text, Rem2 and Ps_Nar below.
                    sbUpdateSql.Append("Sp_Instruct=LEFT(@p" + sqlValues.Add(this.wsRemr1.Replace("\n", "\r\n")) + ",800),");
                }
                if (this.wsRemr2.Trim() != "")
                {
                    sbUpdateSql.Append("Sp_Message=LEFT(@p" + sqlValues.Add(this.wsRemr2.Replace("\n", "\r\n")) + ",800),");
                }
                if (this.wsCheckin.Trim() != "")
                {
                    sbUpdateSql.Append("H2_NM=LEFT('" + this.wsCheckin.Replace("\n", "\r\n") + "',300),");
                }
                // Rem2 takes wsRemr3 first and falls back to wsFoIns. When both are blank the
                // column is left unchanged on modify, whereas the insert writes NULL.
                if (this.wsRemr3.Trim() != "")
                {
                    sbUpdateSql.Append("Rem2=LEFT('" + this.wsRemr3.Replace("\n", "\r\n") + "',240),");
                }
                else if (this.wsFoIns.Trim() != "")
                {
                    sbUpdateSql.Append("Rem2=LEFT('" + this.wsFoIns.Replace("\n", "\r\n") + "',240),");
                }
                // Ps_Nar is filled in this order: the visit status text, then wsPsNar, then NULL.
                // Only the first source is checked after Trim.
                if (this.wsVstSts.Trim() != "")
                {
                    sbUpdateSql.Append("Ps_Nar='" + this.wsVstSts.Replace("\n", "\r\n") + "',");
                }
                else if (this.wsPsNar != "")
                {
                    sbUpdateSql.Append("PS_NAR='" + this.wsPsNar + "',");
                }
                else
                {
                    sbUpdateSql.Append("PS_NAR=NULL,");
                }
                sbUpdateSql.Append("Busin_Source_Id='" + this.wsBsrc + "',");
                sbUpdateSql.Append("Mark_Segmnt_Id='" + this.wsMksgt + "',");
                if (this.wsGTy.Trim() != "")
                {
                    sbUpdateSql.Append("Guest_ty_id='" + this.wsGTy + "',");
                }
                // d2_no is written without quotes here, so wsGrp must be a numeric literal. The
                // insert path quotes the same value.
                if (this.wsGrp.Trim() != "")
                {
                    sbUpdateSql.Append("d2_no=" + this.wsGrp + ",");
                }
                else
                {
                    sbUpdateSql.Append("d2_no=NULL,");
                }
                if (this.wsGTax.Trim() != "")
                {
                    sbUpdateSql.Append("DYN1='" + this.wsGTax + "',");
                }
                else
                {
                    sbUpdateSql.Append("DYN1=NULL,");
                }
                if (this.wsPBillNo.Trim() != "")
                {
                    sbUpdateSql.Append("DYN1_ID='" + this.wsPBillNo + "',");
                }
                else
                {
                    sbUpdateSql.Append("DYN1_ID=NULL,");
                }
                if (this.wsUPLN.Trim() != "")
                {
                    sbUpdateSql.Append("UPLN='" + this.wsUPLN + "',");
                }
                else
                {
                    sbUpdateSql.Append("UPLN=NULL,");
                }
                if (this.wsAt1Dt.Trim() != "")
                {
                    sbUpdateSql.Append("AT1_DT='" + wsInit.csDate.wFormatDate(this.wsAt1Dt, wsInit.csDate.wDateFormat.Jump, true) + "',");
                }
                else
                {
                    sbUpdateSql.Append("AT1_DT=NULL,");
                }
                if (this.wsED.Trim() != "")
                {
                    sbUpdateSql.Append("E_D='" + wsInit.csDate.wFormatDate(this.wsED, wsInit.csDate.wDateFormat.Jump, true) + "',");
                }
                else
                {
                    sbUpdateSql.Append("E_D=NULL,");
                }
                if (this.wsRTCLS.Trim() != "")
                {
                    sbUpdateSql.Append("RATE_CLASS_TYPE='" + this.wsRTCLS + "',");
                }
                else
                {
                    sbUpdateSql.Append("RATE_CLASS_TYPE=NULL,");
                }
                if (this.wsSalp.Trim() != "")
                {
                    sbUpdateSql.Append("sale_p_id='" + this.wsSalp + "',");
                }
                if (this.wsBinst.Trim() != "")
                {
                    sbUpdateSql.Append("Bill_Inst_Id='" + this.wsBinst + "',");
                }
                // Numeric fields are concatenated through their default ToString, so the SQL text
                // relies on the current culture printing a "." decimal separator.
                sbUpdateSql.Append("Tariff=" + this.wsTramt + ",");
                sbUpdateSql.Append("Tariff_Occup_For=" + this.wsTrcnt + ",");
                sbUpdateSql.Append("Tariff_Disc_Per=" + this.wsTrdp + ",");
                sbUpdateSql.Append("Tariff_Disc_Amt=" + this.wsTrda + ",");
                if (this.wsTrdn.Trim() != "")
                {
                    sbUpdateSql.Append("Disc_Ty_Id=LEFT('" + this.wsTrdn + "',80),");
                }
                // DISC_LIQR is always written on modify, even when it is 0. The insert stores NULL
                // for 0.
                sbUpdateSql.Append("DISC_LIQR=" + this.wsTrdaF + ",");
                // An empty plan id leaves the stored Plan_Id untouched.
                if (this.wsPlnid != "")
                {
                    sbUpdateSql.Append("Plan_Id='" + this.wsPlnid + "',");
                }
                sbUpdateSql.Append("Extra_Adl_Chr=" + this.wsEaamt + ",");
                sbUpdateSql.Append("Extra_Child_Chr=" + this.wsEcam1 + ",");
                sbUpdateSql.Append("Tariff_Forn=" + this.wsTramt_f + ",");
                sbUpdateSql.Append("Extra_Adult_Forn=" + this.wsEaamt_f + ",");
                sbUpdateSql.Append("Extra_Child_Forn=" + this.wsEcam1_f + ",");
                sbUpdateSql.Append("Rate_Ty_Id='" + this.wsRtty + "',");
                sbUpdateSql.Append("Currency_Id='" + this.wsCurid + "',");
                if (this.wsUpRms.Trim() != "")
                {
                    sbUpdateSql.Append("REGN_ID=LEFT('" + this.wsUpRms + "',8),");
                }
                else
                {
                    sbUpdateSql.Append("REGN_ID=NULL,");
                }
                if (this.wsUpResTy.Trim() != "")
                {
                    sbUpdateSql.Append("A6_IND='" + this.wsUpResTy + "',");
                }
                else
                {
                    sbUpdateSql.Append("A6_IND=NULL,");
                }
                if (this.wsUpRes.Trim() != "")
                {
                    sbUpdateSql.Append("N_NM=LEFT('" + this.wsUpRes + "',20),");
                }
                else
                {
                    sbUpdateSql.Append("N_NM=NULL,");
                }
                // Reserve_Status and Reserve_Ty both receive wsStat, which was set to 1 at the
                // start of the method.
                sbUpdateSql.Append("Conv_Rate='" + this.wsConvr + "',");
                sbUpdateSql.Append("Reserve_Status='" + this.wsStat + "',");
                sbUpdateSql.Append("Reserve_Ty='" + this.wsStat + "',");
                if (this.wsCa1.Trim() != "")
                {
                    sbUpdateSql.Append("CAdd1=LEFT('" + this.wsCa1 + "',40),");
                }
                if (this.wsCa2.Trim() != "")
                {
                    sbUpdateSql.Append("CAdd2=LEFT('" + this.wsCa2 + "',40),");
                }
                if (this.wsCa3.Trim() != "")
                {
                    sbUpdateSql.Append("CAdd3=LEFT('" + this.wsCa3 + "',40),");
                }
                if (this.wsCcity.Trim() != "")
                {
                    sbUpdateSql.Append("CPlace=LEFT('" + this.wsCcity + "',25),");
                }
                if (this.wsCzip.Trim() != "")
                {
                    sbUpdateSql.Append("CPin_Cd=LEFT('" + this.wsCzip + "',10),");
                }
                if (this.wsCtel1.Trim() != "")
                {
                    sbUpdateSql.Append("CTel=LEFT('" + this.wsCtel1 + "',40),");
                }
                if (this.wsPaymd.Trim() != "")
                {
                    sbUpdateSql.Append("Payment_Mode_Id='" + this.wsPaymd + "',");
                }
                if (this.wsCcid.Trim() != "")
                {
                    sbUpdateSql.Append("CCard_Party_Id='" + this.wsCcid + "',");
                }
                if (this.wsCcno.Trim() != "")
                {
                    sbUpdateSql.Append("CCard_No=LEFT('" + this.wsCcno + "',20),");
                }
                if (this.wsCcedt.Trim() != "")
                {
                    sbUpdateSql.Append("CCard_Exp_Dt='" + wsInit.csDate.wFormatDate(this.wsCcedt, wsInit.csDate.wDateFormat.Jump) + "',");
                }
                else
                {
                    sbUpdateSql.Append("CCard_Exp_Dt=NULL,");
                }
                sbUpdateSql.Append("Dob=NULL,");
                sbUpdateSql.Append("Lang_Id='" + this.sLanguage + "',");
                sbUpdateSql.Append("Cntry_Res_Id='" + this.wsGNat + "',");
                // Pickup and drop flags are written only when JJ_IND is 1 or 2 and K2_IND is not
                // 2. wsPkChrg wins over wsPkup (1 versus 2), and likewise wsDpChrg over wsDrop.
                // When neither flag is set, the stored value stays. The insert uses K2_IND == 1
                // instead, so K2_IND 0 writes these flags on modify but not on create.
                if ((this.JJ_IND == 1 || this.JJ_IND == 2) && this.K2_IND != 2)
                {
                    if (this.wsPkChrg)
                    {
                        sbUpdateSql.Append("A5_IND=1,");
                    }
                    else if (this.wsPkup)
                    {
                        sbUpdateSql.Append("A5_IND=2,");
                    }
                    if (this.wsDpChrg)
                    {
                        sbUpdateSql.Append("A1_IND=1,");
                    }
                    else if (this.wsDrop)
                    {
                        sbUpdateSql.Append("A1_IND=2,");
                    }
                }
                if (this.J2_IND == 1)
                {
                    // C8_ID is spliced without quotes, so strBkPmsId must be numeric text. An
                    // empty value becomes NULL.
                    sbUpdateSql.Append("C8_ID=" + (this.strBkPmsId != "" ? this.strBkPmsId : "NULL") + ",");
                }
                if (this.wsTNT_DT != "")
                {
                    sbUpdateSql.Append("Cr_C_Dt='" + wsInit.csDate.wFormatDate(this.wsTNT_DT, wsInit.csDate.wDateFormat.Jump) + "',");
                }
                else
                {
                    sbUpdateSql.Append("Cr_C_Dt=NULL,");
                }
                // UPDATE_DT and A_DT both move to the new update time. On the next modification,
                // the FO_RESERVE1 check above finds no row with that A_DT and snapshots this
                // version again.
                sbUpdateSql.Append("L_No=NULL,");
                sbUpdateSql.Append("UPDATE_BY='" + this.CRSUserID + "',");
                sbUpdateSql.Append("UPDATE_DT=" + strUpdateTime + ",");
                sbUpdateSql.Append("A_DT=" + strUpdateTime + ",");
                if (this.wsGuestSta.Trim() != "")
                {
                    sbUpdateSql.Append("Guest_status_Id='" + this.wsGuestSta + "',");
                }
                if (this.wschannel != "")
                {
                    sbUpdateSql.Append("M_Ind='" + this.wschannel + "',");
                }
                if (this.wsvoucherNo != "")
                {
                    sbUpdateSql.Append("Rem1=LEFT(@p" + sqlValues.Add(this.wsvoucherNo) + ",80),");
                }
                // O_Nm is always bound, so an empty reference number stores an empty string
                // instead of keeping the old value.
                sbUpdateSql.Append("O_Nm=LEFT(@p" + sqlValues.Add(this.wsRefNo) + ",40),");
                if (this.wsProm != "")
                {
                    sbUpdateSql.Append("B1_ID=LEFT('" + this.wsProm + "',100),");
                }
                // F2_ID is inverted from wsRtFix: any non-zero wsRtFix clears it, and zero sets it
                // to 1.
                if (this.wsRtFix != 0)
                {
                    sbUpdateSql.Append("F2_ID=NULL,");
                }
                else
                {
                    sbUpdateSql.Append("F2_ID=1,");
                }
                if (this.wsResMode != "")
                {
                    sbUpdateSql.Append("RESV_MODE_ID='" + this.wsResMode + "',");
                }
                sbUpdateSql.Append("Trv_Agent_Id='" + this.strTravPmsId.Trim() + "',");
                if (this.VBLKNO != 0L)
                {
                    sbUpdateSql.Append("Rm_Blk_No=" + this.VBLKNO + ",");
                }
                else
                {
                    sbUpdateSql.Append("Rm_Blk_No=NULL,");
                }
                if (this.wsSourceID != "")
                {
                    sbUpdateSql.Append("G1_ID= '" + this.wsSourceID.Trim() + "',");
                }
                sbUpdateSql.Append("BS=NULL,");
                if (this.wsTrdty.Trim() != "")
                {
                    sbUpdateSql.Append("B2_ID= '" + this.wsTrdty.Trim() + "', ");
                }
                else
                {
                    sbUpdateSql.Append("B2_ID=NULL, ");
                }
                if (this.wsCrDR_A != 0.0)
                {
                    sbUpdateSql.Append(" DR_A=" + this.wsCrDR_A + ",");
                }
                else
                {
                    sbUpdateSql.Append(" DR_A=NULL,");
                }
                if (this.wsCrDR_D.Trim() != "")
                {
                    sbUpdateSql.Append(" DR_D= '" + wsInit.csDate.wFormatDate(this.wsCrDR_D, wsInit.csDate.wDateFormat.Jump) + "',");
                }
                else
                {
                    sbUpdateSql.Append(" DR_D=NULL,");
                }
                if (this.wsCmpl_Rem.Trim() != "")
                {
                    sbUpdateSql.Append(" A2_RM= LEFT('" + this.wsCmpl_Rem + "',20),");
                }
                else
                {
                    sbUpdateSql.Append(" A2_RM=NULL,");
                }
                if (this.wsDisFood != 0)
                {
                    sbUpdateSql.Append(" DISC_FOOD=" + this.wsDisFood + ", ");
                }
                else
                {
                    sbUpdateSql.Append(" DISC_FOOD=NULL,");
                }
                // This is the one SET item without a trailing comma, which is why every fragment
                // after it starts with " ,". A3_NO is cleared only when there is no sharer.
                if (this.wsSharer != "")
                {
                    sbUpdateSql.Append(" SH_IND=" + this.wsSharer + " ");
                }
                else
                {
                    sbUpdateSql.Append(" SH_IND=NULL, A3_NO=NULL ");
                }
                // Only the first child plan amount and its foreign-currency value are stored on
                // Fo_Reserve. The second and third child amounts go to Fo_Reserve_C after the
                // insert or update.
                sbUpdateSql.Append(" ,PLAN_AMT=" + this.wsPlnAmt);
                sbUpdateSql.Append(" ,PLAN_AMT_FORN=" + this.wsPlnAmt_f);
                sbUpdateSql.Append(" ,PL_C=" + this.wsPcam1);
                sbUpdateSql.Append(" ,PL_C_F=" + this.wsPcam1_f);
                sbUpdateSql.Append(" ,A3_1=NULL");
                // These indicators are normalised to 1 or NULL on modify. The insert instead
                // writes wsK_Ind's raw value and sets C5_ID only when wsC5Id is exactly 1.
                if (this.wsC5Id != 0)
                {
                    sbUpdateSql.Append(" ,C5_ID=1");
                }
                else
                {
                    sbUpdateSql.Append(" ,C5_ID=NULL");
                }
                if (this.wsK_Ind != 0)
                {
                    sbUpdateSql.Append(" ,K_IND=1");
                }
                else
                {
                    sbUpdateSql.Append(" ,K_IND=NULL");
                }
                if (this.wsGr_Ldr != 0)
                {
                    sbUpdateSql.Append(" ,C4_ID=1");
                }
                else
                {
                    sbUpdateSql.Append(" ,C4_ID=NULL");
                }
                if (this.wsVisitPurpose != "")
                {
                    sbUpdateSql.Append(" ,H1_ID='" + this.wsVisitPurpose + "'");
                }
                else
                {
                    sbUpdateSql.Append(" ,H1_ID=NULL");
                }
                sbUpdateSql.Append(" WHERE ");
                sbUpdateSql.Append(" Company_Id='" + this.crCompanyID + "' AND");
                if (this.W3_IND == 1)
                {
                    sbUpdateSql.Append(" R_No= " + this.wsPmEno + " AND");
                }
                sbUpdateSql.Append(" Reserve_No= " + this.wsPmrno);
                // fnTranCommand receives the statement together with the collected values in the
                // order their @p numbers were issued.
                this.fnTranCommand(cmdTran, sbUpdateSql.ToString(), sqlValues.ToArray()).ExecuteNonQuery();
            }
            #endregion
            #region Create Booking
            // The global time text is split on spaces and its second part is taken: colons become
            // dots and the result is cut to five characters. For example "<date> 14:35:20" becomes
            // 14.35, which is inserted unquoted as Reserve_Tm. A value with no space or a time
            // shorter than five characters throws.
            string wsTime = objCmnData.fnGetGlobalTime(cmdTran, this.crCompanyID);
            string[] strTimeParts = wsTime.ToString().Split(new char[] { ' ' });
            wsTime = strTimeParts[1].ToString().Replace(':', '.').Substring(0, 5);
            // This is the create path. strColumns and strValues are built in lockstep, so every
            // column name appended needs exactly one value appended in the same position,
            // including the blocks of names listed ahead of their values.
            if ((this.wsReqTy == 1) || (this.wsResty.Trim() == "N"))
            {
                #region Insert Booking
                strColumns = strColumns + "Company_Id,";
                strValues = strValues + "'" + this.crCompanyID + "',";
                if (this.W3_IND == 1)
                {
                    strColumns = strColumns + "R_No,";
                    strValues = strValues + this.wsPmEno + ",";
                }
                // Reserve_Dt and Reserve_Tm take the GMT and global-time values unquoted, while
                // Reserve_By is the quoted GDS user.
                strColumns = strColumns + "Reserve_No,Reserve_Dt,Reserve_Tm,Reserve_By,";
                strValues = strValues + this.wsPmrno + "," + strRTime + "," + wsTime + ",'" + this.CRSUserID.Trim() + "',";
                strColumns = strColumns + "Room_Ty_Id,Arrival_Dt,Arrival_Tm,Arrival_Flight,Departure_Dt,Departure_Tm,Departure_Flight,Reserve_Rooms,Pax,Adult,Child,Ch_2,Ch_3,";
                iPax = (this.wsAdl + this.wsCh1) + this.wsCh2 + this.wsCh3;
                strValues = strValues + "'" + this.wsRmty.Trim() + "','" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "','" + this.wsAtm.Trim() + "',";
                if (this.wsAfl != "")
                {
                    strValues = strValues + "LEFT('" + this.wsAfl + "',30),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                strValues = strValues + "'" + wsInit.csDate.wFormatDate(this.wsDdt, wsInit.csDate.wDateFormat.Jump) + "','" + this.wsDtm.Trim() + "',";
                if (this.wsDfl != "")
                {
                    strValues = strValues + "LEFT('" + this.wsDfl.Trim() + "',30),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                strValues = strValues + this.wsRms + "," + iPax + ",";
                strValues = string.Concat(new object[]
				{
					strValues, 
					this.wsAdl, 
					",", 
					this.wsCh1, 
					",", 
					this.wsCh2, 
					",", 
					this.wsCh3, 
					","
				});
                // A4_Ind is always part of the column list. Only the value differs: the unquoted
                // infant count when J1_IND is 1, NULL otherwise.
                if (this.J1_IND == 1)
                {
                    strColumns = strColumns + "A4_Ind,";
                    strValues = strValues + this.wsInf + ",";
                }
                else
                {
                    strColumns = strColumns + "A4_Ind,";
                    strValues = strValues + "NULL,";
                }
                // Six columns are named here. The values supply the guest id, gender, party id and
                // party name, then title and full name together in one step.
                strColumns = strColumns + "Guest_Id,Gend_Id,Guest_Party_Id,GUEST_PARTY_NM,Guest1_Title_Id,Guest1_NM,";
                strValues = strValues + this.wsPGid + ",";
                if (this.wsGgend.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsGgend.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.strComPmsId.Trim() != "")
                {
                    strValues = strValues + "'" + this.strComPmsId.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCnm.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsCnm) + ",40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                // The same name rules as on modify apply, but strSql starts empty and is always
                // bound, so a DefaultNameInd outside 0 to 2 inserts an empty name. Trim also
                // shortens a last-name-only "Smith, " to "Smith,".
                if (((this.DefaultNameInd == 1) || (this.DefaultNameInd == 0)))
                {
                    if (((this.wsGlnm.Trim() != "") && (this.wsGfnm.Trim() != "")))
                    {
                        strSql = this.wsGlnm.Trim() + ", " + this.wsGfnm.Trim();
                    }
                    else if ((this.wsGlnm.Trim() != ""))
                    {
                        strSql = this.wsGlnm.Trim() + ", ";
                    }
                    else if ((this.wsGfnm.Trim() != ""))
                    {
                        strSql = this.wsGfnm.Trim();
                    }
                }
                else if ((this.DefaultNameInd == 2))
                {
                    strSql = this.wsGfnm.Trim() + " " + this.wsGlnm.Trim();
                }
                strValues = strValues + "'" + this.wsGtit.Trim() + "',LEFT(@p" + sqlValues.Add(strSql.Trim()) + ",40),";
                // C2_N1 becomes NULL for an empty first name, while C2_N2 is bound even when the
                // last name is empty.
                if (((this.DefaultNameInd == 1) || (this.DefaultNameInd == 2)))
                {
                    strColumns = strColumns + "C2_N1,C2_N2,";
                    if (this.wsGfnm != "")
                    {
                        strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsGfnm) + ",30),";
                    }
                    else
                    {
                        strValues = strValues + "NULL,";
                    }
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsGlnm) + ",25),";
                }
                if ((this.DefaultNameInd == 1))
                {
                    if (((this.wsBlnm.Trim() != "") && (this.wsBfnm.Trim() != "")))
                    {
                        strContNm = this.wsBlnm.Trim() + ", " + this.wsBfnm.Trim();
                    }
                    else if ((this.wsBlnm.Trim() != ""))
                    {
                        strContNm = this.wsBlnm.Trim();
                    }
                    else if ((this.wsBfnm.Trim() != ""))
                    {
                        strContNm = this.wsBfnm.Trim();
                    }
                }
                else if ((this.DefaultNameInd == 2))
                {
                    strContNm = this.wsBfnm.Trim() + " " + this.wsBlnm.Trim();
                }
                else if ((this.DefaultNameInd == 0))
                {
                    strContNm = this.wsBfnm.Trim() + " " + this.wsBlnm.Trim();
                }
                // These names are matched one-to-one, in order, by the values appended from the
                // guest address through Cntry_Res_Id. Reordering either side shifts every later
                // value into the wrong column.
                strColumns = strColumns + "Add1,Add2,Add3,Place,Pin_Cd,Country_Id,Tel,EMail,Mobile,Cont_NM,Cont_Add1,Cont_Add2,Cont_Add3,";
                strColumns = strColumns + "Cont_Place,Cont_Pin_Cd,Cont_Tel,Cont_EMail,Sp_Instruct,Sp_Message,Busin_Source_Id,";
                strColumns = strColumns + "Mark_Segmnt_Id,Guest_ty_id,BILL_INST_ID,d2_no,sale_p_id,";
                strColumns = strColumns + "Tariff,Tariff_Occup_For,Tariff_Disc_Per,Tariff_Disc_Amt,Disc_Ty_Id,DISC_LIQR,Plan_Id,";
                strColumns = strColumns + "Extra_Adl_Chr,Extra_Child_Chr,Rate_Ty_Id,REGN_ID,A6_IND,N_NM, Currency_Id, Conv_Rate,";
                strColumns = strColumns + "Reserve_Status,Reserve_Ty,CAdd1,CAdd2,";
                strColumns = strColumns + "CAdd3,CPlace,CPin_Cd,CTel,Payment_Mode_Id,CCard_Party_Id,CCard_No,CCard_Exp_Dt,Dob,";
                strColumns = strColumns + "Lang_Id,Cntry_Res_Id,";
                if (this.wsGa1.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsGa1.Trim()) + ",40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGa2.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsGa2.Trim()) + ",40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGa3.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsGa3.Trim()) + ",40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGcity.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsGcity.Trim()) + ",25),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGzip.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsGzip.Trim()) + ",10),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGcntr != "")
                {
                    strValues = strValues + "Left('" + this.wsGcntr + "',4),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGmob.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsGmob.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGeml.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsGeml.Trim()) + ",200),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGrtel.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsGrtel.Trim()) + ",40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (strContNm.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + strContNm.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsBa1.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsBa1.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsBa2.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsBa2.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsBa3.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsBa3.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsBcity.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsBcity.Trim() + "',25),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsBzip.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsBzip.Trim() + "',10),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsBrtel.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsBrtel.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsBeml.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsBeml.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsRemr1.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsRemr1.Replace("\n", "\r\n")) + ",800),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsRemr2.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsRemr2.Replace("\n", "\r\n")) + ",800),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsBsrc.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsBsrc.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsMksgt.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsMksgt.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGTy.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsGTy.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsBinst.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsBinst.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsGrp.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsGrp.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsSalp.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsSalp.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                // Tariff and occupancy count are sent as quoted text, so the server converts them
                // to the column types.
                strValues = strValues + "'" + this.wsTramt + "','" + this.wsTrcnt + "',";
                // A zero discount percentage, discount amount or liquor discount is stored as NULL
                // rather than 0.
                if (this.wsTrdp != 0f)
                {
                    strValues = strValues + this.wsTrdp + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsTrda != 0f)
                {
                    strValues = strValues + this.wsTrda + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsTrdn != "")
                {
                    strValues = strValues + "LEFT('" + this.wsTrdn + "',80),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsTrdaF != 0f)
                {
                    strValues = strValues + this.wsTrdaF + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                strValues = strValues + "'" + this.wsPlnid + "',";
                if (this.wsEaamt != 0.0)
                {
                    strValues = strValues + this.wsEaamt + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsEcam1 != 0.0)
                {
                    strValues = strValues + this.wsEcam1 + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                strValues = strValues + "'" + this.wsRtty + "',";
                if (this.wsUpRms.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsUpRms.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsUpResTy.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsUpResTy.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsUpRes.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsUpRes.Trim() + "',20),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                strValues = strValues + "'" + this.wsCurid + "',";
                // Conv_Rate is NULL only for a zero rate. The rate was set to 1 at the start of
                // the method.
                if (this.wsConvr != 0M)
                {
                    strValues = strValues + this.wsConvr + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                // Reserve_Status gets wsStat unquoted and Reserve_Ty gets it quoted, so the same
                // number fills both columns.
                strValues = strValues + this.wsStat + ",'" + this.wsStat + "',";
                if (this.wsCa1.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsCa1.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCa2.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsCa2.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCa3.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsCa3.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCcity.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsCcity + "',25),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCzip.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsCzip.Trim() + "',10),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCtel1.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsCtel1.Trim() + "',40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsPaymd.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsPaymd + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCcid != "")
                {
                    strValues = strValues + "'" + this.wsCcid.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCcno.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsCcno.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCcedt.Trim() != "")
                {
                    strValues = strValues + "'" + wsInit.csDate.wFormatDate(this.wsCcedt, wsInit.csDate.wDateFormat.Jump) + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                // NULL fills Dob, followed by language and nationality, which closes the fixed
                // column list started above.
                strValues = strValues + "NULL,'" + this.sLanguage + "','" + this.wsGNat + "',";
                // Pickup and drop columns are added only for JJ_IND 1 or 2 with K2_IND exactly 1.
                // When a flag pair is unset, both its name and its value are omitted together.
                if ((((this.JJ_IND == 1) || (this.JJ_IND == 2)) && (this.K2_IND == 1)))
                {
                    if (this.wsPkChrg)
                    {
                        strColumns = strColumns + "A5_IND,";
                        strValues = strValues + "'1',";
                    }
                    else if (this.wsPkup)
                    {
                        strColumns = strColumns + "A5_IND,";
                        strValues = strValues + "'2',";
                    }
                    if (this.wsDpChrg)
                    {
                        strColumns = strColumns + "A1_IND,";
                        strValues = strValues + "'1',";
                    }
                    else if (this.wsDrop)
                    {
                        strColumns = strColumns + "A1_IND,";
                        strValues = strValues + "'2',";
                    }
                }
                if (this.J2_IND == 1)
                {
                    strColumns = strColumns + "C8_ID,";
                    if (this.strBkPmsId != "")
                    {
                        strValues = strValues + strBkPmsId + ",";
                    }
                    else
                    {
                        strValues = strValues + "NULL,";
                    }
                }
                // Cr_Reserve_No and L_No always start NULL on insert. UPDATE_DT uses the same
                // unquoted update-time expression as the modify path.
                strColumns = strColumns + "Cr_Loc_ID,Cr_C_Dt,Cr_Reserve_No,L_No,UPDATE_BY,UPDATE_DT,";
                strValues = strValues + "'" + this.wsCrLid.Trim() + "',";
                if (this.wsTNT_DT != "")
                {
                    strValues = strValues + "'" + wsInit.csDate.wFormatDate(this.wsTNT_DT, wsInit.csDate.wDateFormat.Jump) + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                strValues = strValues + "NULL,NULL,";
                strValues = strValues + "'" + this.CRSUserID + "'," + strUpdateTime + ",";
                strColumns = strColumns + "Guest_status_Id,M_Ind,Rem1,O_Nm,B1_ID,F2_ID,RESV_MODE_ID,";
                strColumns = strColumns + "Trv_Agent_Id,Rm_Blk_No,";
                strColumns = strColumns + "Tariff_Forn,Extra_Adult_Forn,Extra_Child_Forn,G1_ID,BS,B2_ID,DISC_FOOD,DR_A,DR_D,A2_RM,SH_IND,A3_NO ";
                if (this.wsGuestSta.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsGuestSta.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wschannel.Trim() != "")
                {
                    strValues = strValues + "'" + this.wschannel.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsvoucherNo.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsvoucherNo) + ",80),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsRefNo.Trim() != "")
                {
                    strValues = strValues + "LEFT(@p" + sqlValues.Add(this.wsRefNo) + ",40),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsProm.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsProm + "',100),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                // F2_ID follows the same inversion as on modify: a non-zero wsRtFix gives NULL and
                // zero gives 1.
                if (this.wsRtFix != 0)
                {
                    strValues = strValues + "NULL,";
                }
                else
                {
                    strValues = strValues + "1,";
                }
                if (this.wsResMode.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsResMode.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.strTravPmsId.Trim() != "")
                {
                    strValues = strValues + "'" + this.strTravPmsId.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.VBLKNO != 0L)
                {
                    strValues = strValues + this.VBLKNO + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                strValues = strValues + this.wsTramt_f + ",";
                strValues = strValues + this.wsEaamt_f + ",";
                strValues = strValues + this.wsEcam1_f + ",";
                if (this.wsSourceID.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsSourceID.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                XmlNodeList list = null;
                if (list != null)
                {
                    strValues = strValues + list.Count + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsTrdty.Trim() != "")
                {
                    strValues = strValues + "'" + this.wsTrdty.Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsDisFood != 0)
                {
                    strValues = strValues + this.wsDisFood + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCrDR_A != 0.0)
                {
                    strValues = strValues + this.wsCrDR_A + ",";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCrDR_D.Trim() != "")
                {
                    strValues = strValues + "'" + wsInit.csDate.wFormatDate(this.wsCrDR_D, wsInit.csDate.wDateFormat.Jump).Trim() + "',";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                if (this.wsCmpl_Rem.Trim() != "")
                {
                    strValues = strValues + "LEFT('" + this.wsCmpl_Rem + "',20),";
                }
                else
                {
                    strValues = strValues + "NULL,";
                }
                // This list ends without a trailing comma, with the sharer value followed by NULL
                // for A3_NO. Every later addition starts with a comma.
                if (this.wsSharer != "")
                {
                    strValues = strValues + this.wsSharer + ",NULL";
                }
                else
                {
                    strValues = strValues + "NULL,NULL";
                }
                strColumns = strColumns + ",PLAN_AMT,PLAN_AMT_FORN,PL_C,PL_C_F";
                strValues = strValues + "," + this.wsPlnAmt + "," + this.wsPlnAmt_f + "," + this.wsPcam1 + "," + this.wsPcam1_f;
                strColumns = strColumns + ",A3_1";
                strValues = strValues + ",NULL";
                strColumns = strColumns + ",C5_ID";
                // C5_ID is set only for the exact value 1. A value such as 2 stores NULL here,
                // whereas the modify path writes 1 for any non-zero value.
                if (this.wsC5Id == 1)
                {
                    strValues = strValues + "," + this.wsC5Id;
                }
                else
                {
                    strValues = strValues + ",NULL";
                }
                strColumns = strColumns + ",K_IND";
                if (this.wsK_Ind != 0)
                {
                    strValues = strValues + "," + this.wsK_Ind;
                }
                else
                {
                    strValues = strValues + ",NULL";
                }
                strColumns = strColumns + ",H2_NM";
                if (this.wsCheckin != "")
                {
                    strValues = strValues + ",LEFT('" + this.wsCheckin.Replace("\n", "\r\n") + "',300)";
                }
                else
                {
                    strValues = strValues + ",NULL";
                }
                // REM2 and PS_NAR use the same fallback order as on modify, except that the insert
                // writes NULL when no source is present.
                strColumns = strColumns + ",REM2,PS_NAR";
                if (this.wsRemr3.Trim() != "")
                {
                    strValues = strValues + ",LEFT('" + this.wsRemr3.Replace("\n", "\r\n") + "',240)";
                }
                else if (this.wsFoIns.Trim() != "")
                {
                    strValues = strValues + ",LEFT('" + this.wsFoIns.Replace("\n", "\r\n") + "',240)";
                }
                else
                {
                    strValues = strValues + ",NULL";
                }
                if (this.wsVstSts.Trim() != "")
                {
                    strValues = strValues + ",'" + this.wsVstSts.Replace("\n", "\r\n") + "'";
                }
                else if (this.wsPsNar != "")
                {
                    strValues = strValues + ",'" + this.wsPsNar + "'";
                }
                else
                {
                    strValues = strValues + ",NULL";
                }
                // Optional columns from here on are added only when a value exists, each name
                // paired with its value so the two lists stay aligned. AT1_DT, E_D and
                // RATE_CLASS_TYPE are always present, set to NULL when blank.
                if (this.wsGr_Ldr == 1)
                {
                    strColumns = strColumns + ",C4_ID";
                    strValues = strValues + ",1";
                }
                if (this.wsVisitPurpose != "")
                {
                    strColumns = strColumns + ",H1_ID";
                    strValues = strValues + ",'" + this.wsVisitPurpose + "'";
                }
                if (this.wsGTax != "")
                {
                    strColumns = strColumns + ",DYN1";
                    strValues = strValues + ",'" + this.wsGTax + "'";
                }
                if (this.wsPBillNo != "")
                {
                    strColumns = strColumns + ",DYN1_ID";
                    strValues = strValues + ",'" + this.wsPBillNo + "'";
                }
                if (this.wsUPLN != "")
                {
                    strColumns = strColumns + ",UPLN";
                    strValues = strValues + ",'" + this.wsUPLN + "'";
                }
                if (this.wsAt1Dt != "")
                {
                    strColumns = strColumns + ",AT1_DT";
                    strValues = strValues + ",'" + wsInit.csDate.wFormatDate(this.wsAt1Dt, wsInit.csDate.wDateFormat.Jump, true) + "'";
                }
                else
                {
                    strColumns = strColumns + ",AT1_DT";
                    strValues = strValues + ",NULL";
                }
                if (this.wsED != "")
                {
                    strColumns = strColumns + ",E_D";
                    strValues = strValues + ",'" + wsInit.csDate.wFormatDate(this.wsED, wsInit.csDate.wDateFormat.Jump, true) + "'";
                }
                else
                {
                    strColumns = strColumns + ",E_D";
                    strValues = strValues + ",NULL";
                }
                if (this.wsRTCLS.Trim() != "")
                {
                    strColumns = strColumns + ",RATE_CLASS_TYPE";
                    strValues = strValues + ",'" + this.wsRTCLS + "'";
                }
                else
                {
                    strColumns = strColumns + ",RATE_CLASS_TYPE";
                    strValues = strValues + ",NULL";
                }
                // The channel manager's own reservation id is bound as a parameter into O_NM_LINE
                // when it is present.
                if ((this.crChmgrResId != null && this.crChmgrResId != ""))
                {
                    strColumns = strColumns + ",O_NM_LINE";
                    strValues = strValues + ",@p" + sqlValues.Add(this.crChmgrResId);
                }
                // On failure, the insert text is logged with the card number replaced by "****"
                // wherever that string appears, and then the error message is logged. wsPmEno is
                // reset to 0 and a generic "Reservation error" is thrown, so the underlying
                // message reaches only the log.
                try
                {
                    strInsertSql = "Insert into Fo_Reserve (" + strColumns + ") values(" + strValues + ")";
                    this.fnTranCommand(cmdTran, strInsertSql, sqlValues.ToArray()).ExecuteNonQuery();
                }
                catch (Exception exception)
                {
                    try
                    {
                        string strLogSql = strInsertSql;
                        if (this.wsCcno.Trim() != "")
                        {
                            strLogSql = strLogSql.Replace(this.wsCcno.Trim(), "****");
                        }
                        new ClsDataBaseLog().fnCreateLogtoDB(strLogSql, this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                        new ClsDataBaseLog().fnCreateLogtoDB(exception.Message.ToString(), this.crCompanyID, this.crGdsCode, this.crConString, this.crGdsCode, "", null, null, null, null, null);
                    }
                    catch (Exception)
                    {
                    }
                    this.wsPmEno = 0L;
                    throw new Exception("Reservation error");
                }
                #endregion
            }
            #endregion
            #region Room Block Creation
            // Block positions are rebuilt only when a room-block number is set and the travel
            // agent id is non-empty.
            if (this.VBLKNO != 0L)
            {
                string strBlkRoomTy = "";
                // The block range runs from arrival to the last night. With departure three days
                // after arrival, dtDptDt moves back one day, so the last night is the day before
                // departure. A same-day stay keeps the departure date.
                DateTime dtDptDt = wsInit.csDate.wFormatDate(this.wsDdt);
                DateTime dtArvlDt = wsInit.csDate.wFormatDate(this.wsAdt);
                TimeSpan spanStay = dtDptDt.Subtract(dtArvlDt);
                int intStayDays = spanStay.Days;
                if (intStayDays != 0)
                {
                    dtDptDt = dtDptDt.AddDays(-1.0);
                }
                string strBlkQry = string.Empty;
                string strBlkType = string.Empty;
                if (this.strTravPmsId != "")
                {
                    // wsBlkAdj 0 means the block is checked directly here. Any other value
                    // delegates the check to fnChkBlkPos and passes its table into the position
                    // helpers.
                    if (this.wsBlkAdj == 0)
                    {
                        // A flexible room type, when set, replaces the booked room type for every
                        // block query and block position that follows.
                        if (this.wsFlxiRmTy != "")
                        {
                            strBlkRoomTy = this.wsFlxiRmTy;
                        }
                        else
                        {
                            strBlkRoomTy = this.wsRmty;
                        }
                        // Only active blocks (Status_Ind 1) of types 1 to 4 qualify. They must
                        // belong to this agent and room type and cover every night from arrival to
                        // the last night.
                        strBlkQry = " Select Rm_Blk_No, Room_Ty_Id, Rate_Ty_Id, Blk_Type From Fo_Rm_Blk  Where  Company_Id   = '" + this.crCompanyID + "' And Room_Ty_Id   = '" + strBlkRoomTy + "' And Trv_Agent_Id = '" + this.strTravPmsId.Trim() + "'  And Status_Ind   = 1  And Rm_Blk_No   = " + this.VBLKNO + " And ('" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "'>= Fr_Dt And '" + wsInit.csDate.wFormatDate(dtDptDt, wsInit.csDate.wDateFormat.Jump) + "' <=To_Dt ) And Blk_Type in(1,2,3,4) Order By Rm_Blk_No";
                        cmdTran.CommandText = strBlkQry;
                        DataSet dsBlk = new DataSet();
                        SqlDataAdapter adapterBlk = new SqlDataAdapter(cmdTran);
                        adapterBlk.Fill(dsBlk);
                        // After the loop, strBlkType holds the last block row's type. With no
                        // matching block it stays empty: the FO_ROOM_POS delete below still runs,
                        // but none of the type branches do.
                        for (int i = 0; i < dsBlk.Tables[0].Rows.Count; i++)
                        {
                            strBlkType = dsBlk.Tables[0].Rows[i]["Blk_Type"].ToString().Trim();
                            // Block positions are summed per date. On a modify, this reservation's
                            // own rows are excluded so the booking is not counted against itself.
                            strBlkQry = " Select Sum(Room) as Rooms, Status_Dt, Room_Ty_Id  From Fo_Rm_Blk_Pos  Where  Company_Id     = '" + this.crCompanyID + "'  And Room_Ty_Id = '" + dsBlk.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "'  And Rm_Blk_No  = " + dsBlk.Tables[0].Rows[i]["Rm_Blk_No"].ToString().Trim() + "   And ( Status_Dt  >= '" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "'  And   Status_Dt  <= '" + wsInit.csDate.wFormatDate(dtDptDt, wsInit.csDate.wDateFormat.Jump) + "') ";
                            if ((this.wsReqTy == 2) && (this.wsResty == "E"))
                            {
                                strBlkQry = strBlkQry + " And Res_No<>" + this.wsPmrno;
                            }
                            strBlkQry = strBlkQry + " Group By Status_Dt, Room_Ty_Id  Order By Room_Ty_Id, Status_Dt ";
                            DataSet dsBlkPos = new DataSet();
                            cmdTran.CommandText = strBlkQry;
                            SqlDataAdapter adapterBlkPos = new SqlDataAdapter(cmdTran);
                            adapterBlkPos.Fill(dsBlkPos);
                            int intBlkRooms = 0;
                            int intFreeRooms = 0;
                            int intTotRooms = 0;
                            int intBookedRooms = 0;
                            string strQry = "";
                            SqlDataAdapter adapter = new SqlDataAdapter();
                            DataSet dsControl = new DataSet();
                            string strN6Ind = "";
                            // The availability check runs only when wsCrcby is "IRS". N6_IND
                            // decides which "R" positions count as booked: all of them, or only
                            // those with A_IND 1.
                            if ((this.wsCrcby == "IRS"))
                            {
                                strQry = "SELECT ISNULL(N6_IND,0) AS N6_IND FROM FO_CONTROL WHERE COMPANY_ID='" + this.crCompanyID.Trim() + "'";
                                cmdTran.CommandText = strQry;
                                adapter = new SqlDataAdapter(cmdTran);
                                adapter.Fill(dsControl);
                                if (dsControl.Tables[0].Rows.Count != 0)
                                {
                                    strN6Ind = dsControl.Tables[0].Rows[0]["N6_IND"].ToString();
                                }
                                strQry = "SELECT ISNULL(TOT_ROOMS,0) AS TOT_ROOMS FROM FO_ROOM_TYPE WHERE COMPANY_ID='" + this.crCompanyID + "' AND ROOM_TY_ID='" + dsBlk.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "'";
                                cmdTran.CommandText = strQry;
                                // A room type with no FO_ROOM_TYPE row makes ExecuteScalar return
                                // null, which Convert.ToInt32 turns into 0 total rooms.
                                intTotRooms = Convert.ToInt32(cmdTran.ExecuteScalar());
                                // Booked rooms are counted for the arrival date only. On a modify,
                                // this reservation's positions are excluded, and rows with W_IND 1
                                // are not counted.
                                strQry = "SELECT SUM(ROOMS) AS ROOMS FROM FO_ROOM_POS WHERE COMPANY_ID='" + this.crCompanyID + "' AND ROOM_TY_ID='" + dsBlk.Tables[0].Rows[i]["Room_Ty_Id"].ToString().Trim() + "' AND STATUS_DT='" + wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump) + "'";
                                if ((strN6Ind == "1"))
                                {
                                    strQry = strQry + " AND (STATUS_IND IN ('A','M','B') OR (STATUS_IND='R' AND A_IND=1))";
                                }
                                else
                                {
                                    strQry = strQry + " AND STATUS_IND IN ('A','M','B','R')";
                                }
                                if ((this.wsReqTy == 2) && (this.wsResty == "E"))
                                {
                                    strQry = strQry + " And Room_Reserve_No<>" + this.wsPmrno;
                                }
                                strQry = strQry + " AND IN_OUT_IND IN (' ','I') AND (W_IND<>1 OR W_IND IS NULL) GROUP BY STATUS_DT, ROOM_TY_ID ORDER BY ROOM_TY_ID,STATUS_DT ";
                                cmdTran.CommandText = strQry;
                                intBookedRooms = Convert.ToInt32(cmdTran.ExecuteScalar());
                                // Free rooms are total minus booked on the arrival date, so the
                                // comparison gives the same result for every dated block row. It
                                // throws only when at least one row has a Rooms value. For
                                // example, 20 total and 20 booked leaves 0 free, which throws
                                // unless vUsrBlkPrv is non-zero.
                                for (int j = 0; j < dsBlkPos.Tables[0].Rows.Count; j++)
                                {
                                    if (dsBlkPos.Tables[0].Rows[j]["Rooms"].ToString() != "")
                                    {
                                        intBlkRooms = Convert.ToInt32(dsBlkPos.Tables[0].Rows[j]["Rooms"].ToString());
                                        intFreeRooms = intTotRooms - intBookedRooms;
                                        if (((intFreeRooms <= 0) && (vUsrBlkPrv == 0)))
                                        {
                                            throw new Exception("Block Rooms not available");
                                        }
                                    }
                                }
                            }
                        }
                        // Previous block-linked room positions for this reservation (Trn_Ind 6)
                        // are removed first, so a repeated run or a modify does not count the
                        // rooms twice.
                        cmdTran.CommandText = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + this.crCompanyID + "'  AND ROOM_RESERVE_NO  = " + this.wsPmrno + " And REG_BLOCK_NO =  " + this.VBLKNO + "  And Trn_Ind         = 6 ";
                        cmdTran.ExecuteNonQuery();
                        // For block type 1, its earlier TRN_TYPE 2 rows are cleared, room
                        // positions are created under "B" with indicator "6", and then block
                        // positions are written with transaction type 2.
                        if (strBlkType == "1")
                        {
                            cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE   = 2  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                            cmdTran.ExecuteNonQuery();
                            // Convert.ToInt16 on the room count throws for values above 32767. Any
                            // false result from the helper is turned into an exception named after
                            // it.
                            if (!this.fnFORoomPosCreateAgnstBlkNew(this.crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, "6", this.wsAtm.ToString().Trim(), this.wsDtm.ToString().Trim(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }
                            int intTrnInd = 2;
                            if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, intTrnInd.ToString(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if (strBlkType == "2")
                        {
                            cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                            cmdTran.ExecuteNonQuery();
                            if (!this.fnFORoomPosCreateAgnstBlkNew(this.crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, "6", this.wsAtm.ToString().Trim(), this.wsDtm.ToString().Trim(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                            }
                            int intTrnInd = 2;
                            if (this.wsFlxiRmTy != "")
                            {
                                intTrnInd = 3;
                            }
                            if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, intTrnInd.ToString(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                        else if ((strBlkType == "3") || (strBlkType == "4"))
                        {
                            cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE IN(2,3,6) AND RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                            cmdTran.ExecuteNonQuery();
                            int intTrnInd = 6;
                            if (this.wsFlxiRmTy != "")
                            {
                                intTrnInd = 3;
                            }
                            if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, intTrnInd.ToString(), Convert.ToString(this.wsStat), cmdTran))
                            {
                                throw new Exception("fnRoomBlockPosCreate");
                            }
                        }
                    }
                    else
                    {
                        DataTable _table = this.fnChkBlkPos(this.crCompanyID, this.wsReqTy, this.strTravPmsId, this.VBLKNO, this.wsRmty, this.wsAdt, this.wsDdt, this.wsFlxiRmTy, this.vUsrBlkPrv, Convert.ToInt32(this.wsRms), this.wsOvrBlkBk, cmdTran);
                        // With a flexible room type the loop runs twice: pass 0 handles the booked
                        // room type as block type 2, and pass 1 handles the flexible type as block
                        // type 3. Without one, only pass 0 runs.
                        for (int k = 0; k < (this.wsFlxiRmTy != "" ? 2 : 1); k++)
                        {
                            if (k == 1)
                            {
                                strBlkType = "3";
                                strBlkRoomTy = this.wsFlxiRmTy;
                            }
                            else
                            {
                                strBlkType = "2";
                                strBlkRoomTy = this.wsRmty;
                            }
                            cmdTran.CommandText = " DELETE FROM FO_ROOM_POS  WHERE  Company_Id      =  '" + this.crCompanyID + "'  AND ROOM_RESERVE_NO  = " + this.wsPmrno + " And REG_BLOCK_NO =  " + this.VBLKNO + "  And Trn_Ind         = 6 ";
                            // FO_ROOM_POS is cleared only on the first pass, so positions created
                            // in pass 0 are not removed when pass 1 runs.
                            if (k == 0) cmdTran.ExecuteNonQuery();
                            if (strBlkType == "1")
                            {
                                cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE   = 2  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                                cmdTran.ExecuteNonQuery();
                                if (!this.fnFORoomPosCreateAgnstBlkNew(this.crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, "6", this.wsAtm.ToString().Trim(), this.wsDtm.ToString().Trim(), Convert.ToString(this.wsStat), cmdTran))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                                int intTrnInd = 2;
                                if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, intTrnInd.ToString(), Convert.ToString(this.wsStat), _table, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if (strBlkType == "2")
                            {
                                cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE IN(2,3,4)  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                                cmdTran.ExecuteNonQuery();
                                if (!this.fnFORoomPosCreateAgnstBlkNew(this.crCompanyID.Trim(), "B", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, "6", this.wsAtm.ToString().Trim(), this.wsDtm.ToString().Trim(), Convert.ToString(this.wsStat), cmdTran))
                                {
                                    throw new Exception("fnFORoomPosCreateAgnstBlkNew");
                                }
                                int intTrnInd = 2;
                                if ((k == 1))
                                {
                                    intTrnInd = 3;
                                }
                                if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, intTrnInd.ToString(), Convert.ToString(this.wsStat), _table, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                            else if ((strBlkType == "3") || (strBlkType == "4"))
                            {
                                // This branch is reached only on the second pass, which exists
                                // only when wsFlxiRmTy is set, so intTrnInd always ends up as 3
                                // here. Only TRN_TYPE 6 rows are cleared beforehand.
                                cmdTran.CommandText = " DELETE FROM FO_RM_BLK_POS  WHERE  COMPANY_ID = '" + this.crCompanyID + "'  AND  TRN_TYPE   = 6  AND  RM_BLK_NO  = " + this.VBLKNO + "  AND  RES_NO     = " + this.wsPmrno;
                                cmdTran.ExecuteNonQuery();
                                int intTrnInd = 6;
                                if (this.wsFlxiRmTy != "")
                                {
                                    intTrnInd = 3;
                                }
                                if (!this.fnRoomBlockPosCreate(this.crCompanyID.Trim(), wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), strBlkRoomTy.Trim(), this.wsPmrno.ToString(), this.VBLKNO, intTrnInd.ToString(), Convert.ToString(this.wsStat), _table, cmdTran))
                                {
                                    throw new Exception("fnRoomBlockPosCreate");
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            // Fo_Reserve_C is keyed by R_No equal to the reservation number and is replaced for
            // both create and modify. It holds second and third child extras and plan amounts, in
            // local and foreign currency.
            cmdTran.CommandText = " Delete From Fo_Reserve_C Where Company_ID  = '" + this.crCompanyID.Trim() + "'And R_No = " + this.wsPmrno;
            cmdTran.ExecuteNonQuery();
            cmdTran.CommandText = "insert into Fo_Reserve_C (Company_Id,R_No,E_C2,E_C3,E_C2_F,E_C3_F,P_C2,P_C3,P_C2_F,P_C3_F) values ('" + this.crCompanyID.ToString() + "','" + this.wsPmrno + "','" + this.wsEcam2 + "','" + this.wsEcam3 + "','" + this.wsEcam2_f + "','" + this.wsEcam3_f + "','" + this.wsPcam2 + "','" + this.wsPcam3 + "','" + this.wsPcam2_f + "','" + this.wsPcam3_f + "')";
            cmdTran.ExecuteNonQuery();
            // basecntr counts rows gathered into strBulkSql since the last flush.
            int basecntr = 0;
            string strBulkSql = "";
            string wUpTime = "";
            #region Tariff Log Update
            // Each row of _dtTrfLog becomes one AAFO0M0018 row, with ArriveDt stored as T_DT in
            // yyyy-MM-dd form. An empty table skips the whole log, including archiving the old
            // rows.
            if (_dtTrfLog.Rows.Count > 0)
            {
                for (int l = 0; l <= _dtTrfLog.Rows.Count - 1; l++)
                {
                    DateTime dtTrfDate = Convert.ToDateTime(_dtTrfLog.Rows[l]["ArriveDt"]);
                    this.wsTDate = dtTrfDate.ToString("yyyy-MM-dd");
                    this.wsTRtty = this.crRateCode;
                    // A blank TarifAmt keeps wsCTTa1 from the previous row or earlier state.
                    // Positive amounts are rounded to two places, for example 123.456 becomes
                    // 123.46.
                    if (_dtTrfLog.Rows[l]["TarifAmt"].ToString().Trim() != "")
                    {
                        this.wsCTTa1 = Convert.ToDouble(_dtTrfLog.Rows[l]["TarifAmt"].ToString().Trim());
                    }
                    if (this.wsCTTa1 > 0.0)
                    {
                        this.wsCTTa1 = Math.Round(this.wsCTTa1, 2);
                    }
                    // All four tariff amounts receive the same nightly figure.
                    this.wsCTTa2 = this.wsCTTa1;
                    this.wsCTTa3 = this.wsCTTa1;
                    this.wsCTTa4 = this.wsCTTa1;
                    // -1 marks an amount as absent: the "> 0" checks below leave such columns out
                    // of the hashtable. wsCTEaAmt is not reset here and is always added.
                    this.wsCTEcAmt1 = -1.0;
                    this.wsCTEcAmt2 = -1.0;
                    this.wsCTEcAmt3 = -1.0;
                    this.wsCTRtTyn = this.crRateCode;
                    this.wsTrfDPER = -1.0;
                    this.wsTrfDAMT = -1.0;
                    this.wsETEaAmt = -1.0;
                    this.wsETEcAmt1 = -1.0;
                    this.wsETEcAmt2 = -1.0;
                    this.wsETEcAmt3 = -1.0;
                    this.wsRS_IND = 0;
                    this.wsTERmTy = this.crRoomType;
                    string cmdStr = string.Empty;
                    // On a modify, the first log row triggers archiving of the reservation's
                    // existing AAFO0M0018 rows into AAFO0M0731, after which they are deleted so
                    // the new set replaces them. The S_N subquery is not tied to the copied rows,
                    // so every row archived in one pass gets the same S_N: for example 4 when the
                    // highest existing S_N is 3, or 1 when there is none.
                    if (this.wsReqTy == 2)
                    {
                        if (l == 0)
                        {
                            cmdStr = "INSERT INTO AAFO0M0731(COMPANY_ID,RS_TY,R_NO,S_N,T_DT,AMN_BY,AMN_DT,R_RS,R_TY,RM_TY,T_PX,C_ID, A_DT,D_DT,U_DT,U_BY,C_BY,C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I, A_P,C1_P,C2_P,C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND) SELECT '" + this.crCompanyID + "' ,'R'," + this.wsPmrno + " ,(SELECT CASE WHEN MAX(CONVERT(NUMERIC,S_N))+1 IS NULL THEN '1'  ELSE MAX(CONVERT(NUMERIC,S_N))+1 END  FROM AAFO0M0731 WHERE COMPANY_ID='" + this.crCompanyID + "' AND  R_NO=" + this.wsPmrno + ") AS S_N,T_DT,'" + this.CRSUserID + "'," + strUpdateTime + ",NULL,R_TY,RM_TY,T_PX,C_ID,A_DT, D_DT,U_DT,U_BY,C_BY, C_DT,A_IND,T_TR,T_TR2,T_TR3,T_TR4,T_C1,T_C2,T_C3,T_EA,B_IND,RT_T,R_T,P_I,A_P,C1_P,C2_P, C3_P,R_N,R_TM,Z_IND,Y_IND,X_IND,D_P,D_A,D_R,D_TY,M_SG,B_SR,F_ID,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND from AAFO0M0018 where  COMPANY_ID='" + this.crCompanyID + "' AND R_NO=" + this.wsPmrno;
                            cmdTran.CommandText = cmdStr;
                            cmdTran.ExecuteNonQuery();
                            cmdStr = "";
                            cmdStr = "Delete from AAFO0M0018 where COMPANY_ID='" + this.crCompanyID + "' and R_NO=" + this.wsPmrno;
                            cmdTran.CommandText = cmdStr;
                            cmdTran.ExecuteNonQuery();
                        }
                    }
                    // The update-time SQL expression is evaluated on the server so that its
                    // resulting text can be stored as a plain value in U_DT and C_DT.
                    cmdTran.CommandText = "SELECT " + strUpdateTime;
                    wUpTime = Convert.ToString(cmdTran.ExecuteScalar());
                    basecntr += 1;
                    Hashtable htTrfLog = new Hashtable();
                    // Keys with a leading "#" are used for every numeric value and plain keys for
                    // text. Optional amounts are added only when positive, so a missing key leaves
                    // that column out of the generated insert.
                    htTrfLog.Add("COMPANY_ID", this.crCompanyID);
                    htTrfLog.Add("#R_NO", this.wsPmrno);
                    htTrfLog.Add("T_DT", this.wsTDate);
                    htTrfLog.Add("R_TY", this.wsTRtty);
                    htTrfLog.Add("RM_TY", this.wsRmty);
                    htTrfLog.Add("#T_PX", iPax);
                    htTrfLog.Add("C_ID", this.wsCurid);
                    htTrfLog.Add("A_DT", wsInit.csDate.wFormatDate(this.wsAdt, wsInit.csDate.wDateFormat.Jump));
                    htTrfLog.Add("D_DT", wsInit.csDate.wFormatDate(this.wsDdt, wsInit.csDate.wDateFormat.Jump));
                    htTrfLog.Add("U_DT", wUpTime);
                    htTrfLog.Add("U_BY", this.CRSUserID);
                    htTrfLog.Add("C_BY", this.CRSUserID);
                    htTrfLog.Add("C_DT", wUpTime);
                    htTrfLog.Add("#T_TR", this.wsCTTa1);
                    htTrfLog.Add("#T_TR2", this.wsCTTa2);
                    htTrfLog.Add("#T_TR3", this.wsCTTa3);
                    htTrfLog.Add("#T_TR4", this.wsCTTa4);
                    if (this.wsCTEcAmt1 > 0.0)
                    {
                        htTrfLog.Add("#T_C1", this.wsCTEcAmt1);
                    }
                    if (this.wsCTEcAmt2 > 0.0)
                    {
                        htTrfLog.Add("#T_C2", this.wsCTEcAmt2);
                    }
                    if (this.wsCTEcAmt3 > 0.0)
                    {
                        htTrfLog.Add("#T_C3", this.wsCTEcAmt3);
                    }
                    htTrfLog.Add("#T_EA", this.wsCTEaAmt);
                    htTrfLog.Add("RT_T", this.wsCTRtTyn);
                    if (this.wsTrfDPER > 0.0)
                    {
                        htTrfLog.Add("#D_P", this.wsTrfDPER);
                    }
                    if (this.wsTrfDAMT > 0.0)
                    {
                        htTrfLog.Add("#D_A", this.wsTrfDAMT);
                    }
                    htTrfLog.Add("D_R", this.wsTrfDRES);
                    htTrfLog.Add("D_TY", this.wsTrfDTY);
                    htTrfLog.Add("CMP_ID", this.wsETECmpId);
                    htTrfLog.Add("TRV_ID", this.wsETETrvId);
                    if (this.wsETEaAmt > 0.0)
                    {
                        htTrfLog.Add("#ADL", this.wsETEaAmt);
                    }
                    if (this.wsETEcAmt1 > 0.0)
                    {
                        htTrfLog.Add("#CHD1", this.wsETEcAmt1);
                    }
                    if (this.wsETEcAmt2 > 0.0)
                    {
                        htTrfLog.Add("#CHD2", this.wsETEcAmt2);
                    }
                    if (this.wsETEcAmt3 > 0.0)
                    {
                        htTrfLog.Add("#CHD3", this.wsETEcAmt3);
                    }
                    if (this.wsRS_IND > 0)
                    {
                        htTrfLog.Add("#RS_IND", this.wsRS_IND);
                    }
                    strBulkSql = clsCommonData.Insert_DataBulk("AAFO0M0018", htTrfLog, strBulkSql);
                    // Rows are flushed every 100 and at the last row. With 250 rows, batches run
                    // after rows 100, 200 and 250, and basecntr and the text reset after each. The
                    // appended ";" means cmdBulk is never empty, so the check always passes.
                    if ((basecntr == 100) || (((_dtTrfLog.Rows.Count - 1) == l)))
                    {
                        string cmdBulk = "";
                        cmdBulk = strBulkSql + ";";
                        if (cmdBulk != "")
                        {
                            cmdTran.CommandText = cmdBulk;
                            cmdTran.ExecuteNonQuery();
                        }
                        basecntr = 0;
                        strBulkSql = "";
                    }
                }
            }
            #endregion
            // A package flag of 1 clears this reservation's meal-plan lines, which the next region
            // then rebuilds. Any other value leaves existing lines untouched.
            if (this.wsDisFood == 1)
            {
                cmdTran.CommandText = "DELETE FROM AAFO0M0121 WHERE COMPANY_ID='" + this.crCompanyID.Trim() + "' and R_NO=" + this.wsPmrno;
                cmdTran.ExecuteNonQuery();
            }
            #region Reservation Meal Plan
            if (this.wsDisFood == 1)
            {
                String sDtParam = "";
                // The arrival is formatted day-first when IsDBool is true and month-first
                // otherwise, and the year is cut to two digits. Both orders are reassembled so the
                // result is year, month, day (yyMMdd) when IsTrfYrAppl is true and month, day
                // (MMdd) otherwise. That text is compared with FROM_DT and TO_DT.
                string _strDateFromat = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string[] dtParams = _strDateFromat.Split('/');
                if (dtParams[2].Length > 2) dtParams[2] = dtParams[2].Substring(2, 2);
                if (dtParams[0].Length == 1) dtParams[0] = "0" + dtParams[0];
                if (dtParams[1].Length == 1) dtParams[1] = "0" + dtParams[1];
                if (IsTrfYrAppl && IsDBool)
                {
                    sDtParam = "" + dtParams[2] + "" + dtParams[1] + "" + dtParams[0] + "";
                }
                else if (IsTrfYrAppl && IsDBool == false)
                {
                    sDtParam = "" + dtParams[2] + "" + dtParams[0] + "" + dtParams[1] + "";
                }
                else if (IsTrfYrAppl == false && IsDBool)
                {
                    sDtParam = "" + dtParams[1] + "" + dtParams[0] + "";
                }
                else
                {
                    sDtParam = "" + dtParams[0] + "" + dtParams[1] + "";
                }
                string strMealPlanVal = "";
                strMealPlanVal = " SELECT PK_ID FROM FO_ROOM_TYPE_TARIFF " +
                    " WHERE COMPANY_ID='" + crCompanyID + "' " +
                    " AND CURRENCY_ID ='" + crCurrency.Trim() + "' " +
                    " AND ROOM_TY_ID ='" + crRoomType.Trim() + "' ";
                // The rate code filter is applied only when crRateCode is not null.
                if (crRateCode != null)
                    strMealPlanVal += " AND RATE_TY_ID ='" + crRateCode.Trim() + "'";
                strMealPlanVal += " AND '" + sDtParam + "' >= FROM_DT " +
                    " AND '" + sDtParam + "' <= TO_DT ";
                cmdTran.CommandText = strMealPlanVal;
                // PK_ID is read from the first matching tariff row as a comma-separated id list.
                // No row gives null, which Convert.ToString turns into an empty string, so no
                // meal-plan lines are written.
                String sPkList = Convert.ToString(cmdTran.ExecuteScalar());
                int iCnt = 1;
                if (sPkList != "")
                {
                    string strSpId = "";
                    string[] strSplitPkId = sPkList.Split(',');

                    DataTable dtGetData = new DataTable();
                    // The query combines plan items (TYPE 1) with outlet revenues (TYPE 2,
                    // excluding outlet "AL"), ordered by type and sequence. Rows are written only
                    // when ID1 equals a listed id, and TYPE 2 rows carry a NULL ID1.
                    crSql = " SELECT '1' AS TYPE, P_ID AS ID1, NULL AS ID2,NULL AS ID3,  " +
                        " C_UR,IT_ID,IT_NM AS NAME,ISNULL(B_IND,0) AS B_IND,RTRIM(CH_TY)AS CH_TY,  " +
                        " CONVERT(DECIMAL(9,2),RT_A) AS RT_A , " +
                        " CONVERT(DECIMAL(9,2),RT_RM) AS RT_RM , " +
                        " CONVERT(DECIMAL(9,2),RT_C1) AS RT_C1 ,  " +
                        " CONVERT(DECIMAL(9,2),RT_C2) AS RT_C2 , " +
                        " CONVERT(DECIMAL(9,2),RT_C3) AS RT_C3, " +
                        " SQ_NO AS SEQ_NO,ISNULL(C_IND,0) AS C_IND " +
                        " FROM AAFO0M0120 " +
                        " WHERE COMPANY_ID='" + crCompanyID + "' " +
                        " UNION ALL " +
                        " SELECT '2' AS TYPE,  NULL AS ID1, A.OUTLET_ID AS ID2,A.REVENUE_ID AS ID3, NULL, NULL, " +
                        " REVENUE_NM  AS NAME, ISNULL(NULL,0)AS B_IND, NULL, NULL,  NULL,NULL, NULL,NULL, A.SEQ_NO,0 AS C_IND  " +
                        " FROM FC_OUTLET_REVENUE A,FC_REVENUE B,FC_OUTLET C  " +
                        "  WHERE A.COMPANY_ID ='" + crCompanyID + "'" +
                        "  AND   A.COMPANY_ID=B.COMPANY_ID " +
                        "  AND  A.REVENUE_ID= B.REVENUE_ID " +
                        "  AND  A.COMPANY_ID=C.COMPANY_ID " +
                        "  AND  A.OUTLET_ID= C.OUTLET_ID " +
                        "  AND   A.OUTLET_ID <> 'AL' " +
                        "  ORDER BY TYPE, SEQ_NO ";
                    dtGetData = new DataTable();
                    cmdTran.CommandText = crSql;
                    SqlDataReader dr = cmdTran.ExecuteReader();
                    dtGetData.Load(dr);

                    int wSeqNo = 1;
                    short wBInd = 0;
                    short wCInd = 0;
                    string wType = "";
                    string wPlnId = "";
                    string wID2 = "";
                    string wID3 = "";
                    string wCRCYcode = "";
                    string wPlnDesc = "";
                    string wItmId = "";

                    double wPln_Amt = 0;
                    double wPln_RM = 0;
                    double wPln_EA = 0;
                    double wPln_C1 = 0;
                    double wPln_C2 = 0;
                    double wPln_C3 = 0;

                    int crCntResult = 0;
                    for (int i = 0; i < strSplitPkId.Length; i++)
                    {
                        foreach (DataRow drGetData in dtGetData.Rows)
                        {
                            if (strSplitPkId[i].Trim() != "")
                            {
                                strSpId = drGetData["TYPE"].ToString().Trim();

                                if (strSplitPkId[i] == drGetData["ID1"].ToString().Trim())
                                {
                                    string strFinalVal = "0";

                                    if (strSpId == "1")
                                    {
                                        wType = "P";
                                        wPlnId = drGetData["ID1"].ToString().Trim();
                                        // A blank item id or currency keeps the value from the
                                        // previously matched row instead of clearing it.
                                        if (drGetData["IT_ID"].ToString().Trim() != "")
                                            wItmId = drGetData["IT_ID"].ToString().Trim();
                                        wID3 = "";
                                        wID2 = "";
                                    }
                                    else
                                    {
                                        wType = "R";
                                        wPlnId = "";
                                        wItmId = "";
                                        wID3 = drGetData["ID3"].ToString().Trim();
                                        wID2 = drGetData["ID2"].ToString().Trim();
                                    }

                                    wPlnDesc = drGetData["NAME"].ToString().Trim();

                                    if (drGetData["C_UR"].ToString().Trim() != "")
                                        wCRCYcode = drGetData["C_UR"].ToString().Trim();

                                    string wCHTY = "";
                                    if (drGetData["CH_TY"] != null)
                                        wCHTY = drGetData["CH_TY"].ToString().Trim();

                                    if (drGetData["RT_RM"] != null)
                                        strFinalVal = drGetData["RT_RM"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_Amt = Convert.ToDouble(strFinalVal);

                                    if (drGetData["RT_A"] != null)
                                        strFinalVal = drGetData["RT_A"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_EA = Convert.ToDouble(strFinalVal);

                                    if (drGetData["RT_C1"] != null)
                                        strFinalVal = drGetData["RT_C1"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_C1 = Convert.ToDouble(strFinalVal);

                                    if (drGetData["RT_C2"] != null)
                                        strFinalVal = drGetData["RT_C2"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_C2 = Convert.ToDouble(strFinalVal);

                                    if (drGetData["RT_C3"] != null)
                                        strFinalVal = drGetData["RT_C3"].ToString().Trim();
                                    if (strFinalVal == "")
                                        strFinalVal = "0";
                                    wPln_C3 = Convert.ToDouble(strFinalVal);

                                    // B_IND and C_IND come out of the query wrapped in
                                    // ISNULL(...,0), so Convert.ToInt16 always receives a number.
                                    if (drGetData["B_IND"] != null)
                                        wBInd = Convert.ToInt16(drGetData["B_IND"].ToString().Trim());
                                    wCInd = Convert.ToInt16(drGetData["C_IND"].ToString().Trim());

                                    // Each line uses the arrival and departure as its start and
                                    // end dates, with R_IND 1, P_IND NULL and quantity 1. The
                                    // description has its quotes doubled, and the line is stamped
                                    // with crUser rather than the GDS user.
                                    crSql = " INSERT INTO AAFO0M0121 (COMPANY_ID,R_NO,S_NO,P_ID,SR_NO,S_DT, " +
                                    " E_DT,R_IND,P_IND,C_UR,Q_TY,IT_ID,IT_NM ,RT_A ,RT_C1 ,RT_C2 ,RT_C3 , " +
                                    " RT_RM,CH_TY,B_IND,C_IND,H_IND,RV_ID,RV_OT,U_BY,U_DT) " +
                                    "VALUES('" + crCompanyID + "'," + wsPmrno + ", " + iCnt + ",";
                                    if (wPlnId != "")
                                        crSql += "'" + wPlnId + "' ,";
                                    else
                                        crSql += "NULL,";
                                    crSql += iCnt + ", '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crArrival), true) +
                                    "',  '" + clsCommonData.GetDbDate(wsInit.csDate.wFormatDate(crDeparture), true) +
                                    "',  1,NULL,'" + wCRCYcode +
                                    "',1,'" + wItmId + "','" + wPlnDesc.Replace("'", "''") +
                                    "'," + wPln_EA + ", " + wPln_C1 + ", " + wPln_C2 + "," + wPln_C3 + "," +
                                    "" + wPln_Amt + ",'" + wCHTY + "', " + wBInd + "," + wCInd + ",'" +
                                    "" + wType + "',";
                                    if (wID3 != "")
                                        crSql += "'" + wID3 + "' ,";
                                    else
                                        crSql += "NULL,";
                                    if (wID2 != "")
                                        crSql += "'" + wID2 + "',";
                                    else
                                        crSql += "NULL,";
                                    crSql += "'" + crUser + "'," + strUpdateTime + ")";
                                    cmdTran.CommandText = crSql;
                                    crCntResult = cmdTran.ExecuteNonQuery();
                                    crSql = "";
                                    iCnt = iCnt + 1;
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Pos Profile Update

            // All room positions of type "A" for this reservation are deleted before being
            // re-created, so a modify does not leave positions for the old dates or room type.
            if (!this.fnRoomPosDelete(this.crCompanyID.Trim(), "A", this.wsPmrno.ToString(), "1", "", cmdTran))
            {
                throw new Exception("fnRoomPosDelete");
            }
            // Status 1, 2 and 3 each create positions, differing only in the second-to-last
            // argument ("", "1", "2"). Any other status leaves the reservation with no room
            // positions after the delete above.
            if (this.wsStat == 1)
            {
                if (!this.fnRoomPosCreate(this.crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), this.wsRmty.Trim(), this.wsPmrno.ToString(), 0, "1", this.wsAtm.Trim(), this.wsDtm.Trim(), "", "", cmdTran))
                {
                    throw new Exception("fnRoomPosCreate");
                }
            }
            else if (this.wsStat == 2)
            {
                if (!this.fnRoomPosCreate(this.crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), this.wsRmty.Trim(), this.wsPmrno.ToString(), 0, "1", this.wsAtm.Trim(), this.wsDtm.Trim(), "", "1", cmdTran))
                {
                    throw new Exception("fnRoomPosCreate");
                }
            }
            else if (this.wsStat == 3 && !this.fnRoomPosCreate(this.crCompanyID.Trim(), "A", wsInit.csDate.wFormatDate(this.wsAdt), wsInit.csDate.wFormatDate(this.wsDdt), Convert.ToInt16(this.wsRms), this.wsRmty.Trim(), this.wsPmrno.ToString(), 0, "1", this.wsAtm.Trim(), this.wsDtm.Trim(), "", "2", cmdTran))
            {
                throw new Exception("fnRoomPosCreate");
            }
            #endregion

            #region Reservation Change Log

            // Fo_Reserve_Det rows for the reservation are removed on every run, for new and
            // modified bookings alike.
            cmdTran.CommandText = " Delete From Fo_Reserve_Det Where Company_ID = '" + this.crCompanyID + "' And Reserve_No = " + this.wsPmrno;
            cmdTran.ExecuteNonQuery();
            #endregion
            // true is reached only after every step above has run without throwing.
            return true;
        }
    }
}
