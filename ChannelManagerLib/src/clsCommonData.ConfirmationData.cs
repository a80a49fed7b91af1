/*
 * Builds the data set behind a reservation confirmation e-mail from a shared open SqlCommand. The
 * work runs only when the company's front-office mail flag is 0 and the channel-manager e-mail
 * flag is 1. It then resolves the first reservation number for the booking reference and loads
 * that reservation's details. It also loads company mail settings, guest, tariff, package,
 * room-type count and template tables, and computes due, total and average-tariff columns. The
 * small helpers at the end run every query through the same command with VarChar parameters. Each
 * query runs only after the previous reader is closed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using wsInit;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {

        /// <summary>
        /// Returns fourteen tables in a fixed order that callers read by index: reservation,
        /// control/mail settings, guest card, discounted tariff, guests, default times, packages,
        /// template reference, group reservations, room-type counts, install control, template
        /// header, template fields and 'MR' templates. Every path that does not fill them throws
        /// instead, so a normal return always carries all of them. CurDt is written into the Date
        /// column of the first table. sCmdNew must already have an open connection and is reused
        /// for every query.
        /// </summary>
        private DataSet fnFoResvConfPrintDet(string r_no, string compId, string CurDt, string TemplateType
           , string TemplateId, string ResMode, string GdsCode, string ConString, SqlCommand sCmdNew)
        {
            // Filled only at the very end, after every query has succeeded.
            DataSet myDS = new DataSet();
            StringBuilder strSBqry = new StringBuilder();
            string sqlCmd = "";
            string vReserveNo = "";
            // Stays 0 when the lookup below fails or finds no row, and 0 makes the gate at the
            // indicator check throw.
            int gdsmail = 0;

            try
            {
                // Any error in this lookup is swallowed, so a missing row or column here ends up
                // as the indicator exception rather than a database error.
                try
                {
                    sqlCmd = "SELECT ISNULL(WINCLOUD_EMAIL_APPL,0)AS WINCLOUD_EMAIL_APPL FROM YYINTM0101 (NOLOCK) WHERE COMPANY_ID=@CompId AND CM_ID=@GdsCode";
                    gdsmail = fnGetIntegerValueParam(sCmdNew, sqlCmd, fnVarCharParam("@CompId", compId), fnVarCharParam("@GdsCode", GdsCode));
                }
                catch (Exception Ex)
                { }


                // fnGetIntegerValueParam returns 0 when the company has no FO_CONTROL row, which
                // lets the gate pass on that side.
                sqlCmd = "SELECT ISNULL(Z27_IND,0) AS MAILIND  FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID=@CompId";
                int mailind = fnGetIntegerValueParam(sCmdNew, sqlCmd, fnVarCharParam("@CompId", compId));


                // Both conditions must hold: a company mail flag of 1 or a channel flag other than
                // 1 skips everything and throws with both values in the message.
                if ((mailind == 0) && (gdsmail == 1))
                {
                    // A booking reference can cover several reservation rows. Ascending order
                    // picks the lowest RESERVE_NO as the one the main query describes. With no
                    // match this is "" and the main query later finds nothing.
                    sqlCmd = "SELECT TOP 1 RESERVE_NO FROM FO_RESERVE (NOLOCK) WHERE COMPANY_ID=@CompId AND R_NO=@RNo ORDER BY RESERVE_NO ASC";
                    vReserveNo = fnGetStringValueParam(sCmdNew, sqlCmd, fnVarCharParam("@CompId", compId), fnVarCharParam("@RNo", r_no));


                    // Company id used to join FO_GUEST. It is "WS" only when both install flags
                    // are 1, otherwise the trimmed company id. It stays "" if MST_INST_CONT has no
                    // rows.
                    string id = "";
                    sqlCmd = "SELECT ISNULL(C1_IND,0)AS C1_IND,ISNULL(J1_IND ,0)AS J1_IND  FROM MST_INST_CONT (NOLOCK)";
                    DataTable dt1 = fnGetDataTable(sCmdNew, sqlCmd);
                    if (dt1.Rows.Count > 0)
                    {
                        // A blank value counts as 0. ISNULL already maps NULL to 0, so only a
                        // non-numeric value would make Convert.ToInt32 throw.
                        int counter = dt1.Rows[0]["C1_IND"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt1.Rows[0]["C1_IND"].ToString());
                        int WorldCounter = dt1.Rows[0]["J1_IND"].ToString().Trim() == "" ? 0 : Convert.ToInt32(dt1.Rows[0]["J1_IND"].ToString());
                        if ((counter == 1) && (WorldCounter == 1))
                            id = "WS";
                        else
                            id = compId.Trim();
                    }
                    // Currency formatting inputs for the average tariff. They keep "" and 2
                    // decimals when the company row is missing or VAL_DECIM_LIMIT is blank.
                    string vAlterStr = "", vAlteDt = "";
                    int vDecimalPoints = 2;

                    sqlCmd = "SELECT VAL_DECIM_LIMIT,CURRENCY_DELIMIT,CURRENCY_FORMAT FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID=@CompId";
                    DataTable Dt1 = fnGetDataTableParam(sCmdNew, sqlCmd, fnVarCharParam("@CompId", compId.Trim()));
                    if ((Dt1 != null) && (Dt1.Rows.Count > 0))
                    {
                        // A format of "L" selects wCurComFormat later; any other value selects
                        // wCurEngFormat.
                        vAlterStr = Dt1.Rows[0]["CURRENCY_FORMAT"].ToString().Trim();
                        vAlteDt = Dt1.Rows[0]["CURRENCY_DELIMIT"].ToString().Trim();
                        vDecimalPoints = Dt1.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim() == "" ? 2 : Convert.ToInt32(Dt1.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
                    }

                    // Main reservation query. Style 103 gives dd/mm/yyyy, 106 gives dd mon yyyy
                    // and 101 gives mm/dd/yyyy. SUBSTRING of style 108 from position 0 for 6 keeps
                    // the first five characters, hh:mi. ROOM_NIGHT is the day difference between
                    // arrival and departure.
                    strSBqry.Append(" Select GUEST1_TITLE_ID,GUEST1_NM,A.C2_N2,A.C2_N1,MEMB_ID,R_NO,DATEDIFF(DD,A.ARRIVAL_DT,A.DEPARTURE_DT) AS ROOM_NIGHT,RESERVE_ROOMS, ");
                    strSBqry.Append(" ARRIVAL_DT,DEPARTURE_DT,CONVERT(varchar,A.ARRIVAL_DT,103) AS ARRIVAL_DT1,ARRIVAL_FLIGHT,DEPARTURE_FLIGHT,F_NO,DF_NO, ");
                    strSBqry.Append(" CONVERT(varchar,DEPARTURE_DT,103) AS DEPARTURE_DT1,PAX,A.ROOM_TY_ID,D2_NO,A.PLAN_ID,SP_INSTRUCT,W.MOBILE,A.SP_MESSAGE, ");
                    strSBqry.Append(" O_NM,ADULT,CHILD,CH_2,CH_3,TARIFF,W.ADD1,W.ADD2,W.ADD3,W.PLACE,W.PIN_CD,W.COUNTRY_ID,GUEST_PARTY_NM,CONVERT(varchar,ARRIVAL_DT,103) AS ARRIVAL_DT1, ");
                    strSBqry.Append(" ARRIVAL_TM,CONVERT(varchar,DEPARTURE_DT,103) AS DEPARTURE_DT1,DEPARTURE_TM,Rate_Ty_ID,TARIFF_DISC_PER,A.CURRENCY_ID,A.UPDATE_BY, ");
                    strSBqry.Append(" A.RESERVE_NO,BK_ID,BK_NM1,BK_NM2,A5_IND,TARIFF_DISC_AMT,BILL_INST_ID,CCARD_PARTY_ID,CCARD_NO,CONVERT(VARCHAR,CCARD_EXP_DT,103) AS CCARD_EXP_DT1, ");
                    strSBqry.Append(" CONVERT(VARCHAR,RESERVE_DT,103) AS RESERVE_DT1,A.A1_IND,RESERVE_STATUS,CM_ID,C.E_ID,TL_ID,B.F_ID,A.GUEST_ID ");
                    strSBqry.Append(" ,CR_C_DT,TARIFF_OCCUP_FOR,PAYMENT_MODE_ID,PLAN_AMT,A.GUEST_DESIG_ID,isnull(A.DEPOSIT_AMT,0) as DEPOSIT_AMT ,User_Nm,N_TT,BLOCK_ROOM_NO,H2_NM ");
                    strSBqry.Append(" ,CONVERT(varchar,ARRIVAL_DT,106) AS ARRINM_DT2,CONVERT(varchar,DEPARTURE_DT,106) AS DEPARNM_DT2 ");
                    strSBqry.Append(" ,CONVERT(varchar,A.UPDATE_DT,103) AS UPDATE_DT,substring(( CONVERT(varchar,A.UPDATE_DT,108)),0,6) AS UPDATE_TM ");
                    strSBqry.Append(" , R.ROOM_TY_NM,G.GROUP_NM,P.PLAN_NM, R.RM_SP,RTRIM(COUNTRY_NM) AS COUNTRY_NM, T.GUEST_INFORM_NM as BKR_TITLE_ID, I.GUEST_INFORM_NM as BILL_INST, Y.PARTY_NM, ");
                    strSBqry.Append(" O.GUEST_INFORM_NM as Designation,N.GUEST_INFORM_NM as Pay_mode,  Q.GUEST_INFORM_NM as Guest_Title, W.EMAIL,W.O1_NM as FN, W.P1_NM as LN, U.SHRT_NM as currency_Shrt_Nm, ");
                    strSBqry.Append(" V.GUEST_INFORM_NM as Salutation, x.TEL_NO as CompanyTel,CONVERT(varchar,ARRIVAL_DT,101) AS DEPARTURE_DTC ");
                    strSBqry.Append(" ,isnull(A.A4_IND,0) as infant ,Rem1 as voucher_no,RTRIM(S.NAT_NM) AS NAT_NM");
                    // CR_C_DT1 falls back to the arrival date whenever CR_C_DT compares equal to
                    // an empty string.
                    strSBqry.Append(",Case When A.CR_C_DT!='' Then CONVERT(varchar,A.CR_C_DT,103) Else CONVERT(varchar,ARRIVAL_DT,103) End as CR_C_DT1 ");
                    strSBqry.Append(" from FO_RESERVE A (NOLOCK) ");
                    // GUEST_SNO=1 limits the detail join to one guest, so the reservation still
                    // yields one row.
                    strSBqry.Append(" LEFT OUTER JOIN FO_RESERVE_DET C (NOLOCK) ON A.COMPANY_ID=C.COMPANY_ID AND A.RESERVE_NO=C.RESERVE_NO AND c.GUEST_SNO=1 ");
                    strSBqry.Append(" LEFT OUTER JOIN AAFO0M0033 B (NOLOCK) ON A.COMPANY_ID=B.COMPANY_ID AND A.C8_ID=B.BK_ID ");
                    strSBqry.Append(" LEFT OUTER JOIN MST_USER D (NOLOCK) ON A.COMPANY_ID=D.COMPANY_ID AND A.RESERVE_BY=D.USER_ID ");
                    strSBqry.Append(" left outer join FO_GUEST_INFORM T (NOLOCK) on B.COMPANY_ID =T.COMPANY_ID and B.T_ID= T.GUEST_INFORM_ID AND T.GUEST_INFORM_TY_ID='T' ");
                    strSBqry.Append(" left outer join MST_PARTY Y (NOLOCK) on B.COMPANY_ID =Y.COMPANY_ID and B.CM_ID= Y.PARTY_ID ");
                    strSBqry.Append(" left outer join FO_GUEST_INFORM I (NOLOCK) on A.COMPANY_ID =I.COMPANY_ID and A.BILL_INST_ID= I.GUEST_INFORM_ID AND I.GUEST_INFORM_TY_ID='I' ");
                    strSBqry.Append(" inner join fo_room_type R (NOLOCK) on A.COMPANY_ID=R.COMPANY_ID and A.room_ty_id=R.room_ty_id ");
                    strSBqry.Append(" left outer join  FO_GROUP G (NOLOCK) on A.COMPANY_ID=G.COMPANY_ID and A.D2_NO =G.GROUP_ID ");
                    strSBqry.Append(" left outer join FO_PLAN P (NOLOCK) on A.COMPANY_ID=P.COMPANY_ID and A.PLAN_ID =P.PLAN_ID ");
                    strSBqry.Append(" left outer join FO_GUEST_INFORM N (NOLOCK) on N.COMPANY_ID =A.COMPANY_ID and A.PAYMENT_MODE_ID= N.GUEST_INFORM_ID AND N.GUEST_INFORM_TY_ID='P' ");
                    strSBqry.Append(" left outer join FO_GUEST_INFORM O (NOLOCK) on O.COMPANY_ID =A.COMPANY_ID and A.GUEST_DESIG_ID= O.GUEST_INFORM_ID AND O.GUEST_INFORM_TY_ID='D' ");
                    strSBqry.Append(" left join FO_GUEST_INFORM Q (NOLOCK) on Q.COMPANY_ID =A.COMPANY_ID and A.GUEST1_TITLE_ID= Q.GUEST_INFORM_ID AND Q.GUEST_INFORM_TY_ID='T' ");
                    strSBqry.Append(" left outer join FO_GUEST_INFORM V (NOLOCK) on Q.COMPANY_ID =V.COMPANY_ID and V.GUEST_INFORM_ID= Q.H_ID AND V.GUEST_INFORM_TY_ID='X' ");
                    // The joins to fo_room_type, FO_GUEST (under @Id, not the reservation's
                    // company) and MST_COMPANY are inner joins. If any of them has no matching
                    // row, the reservation disappears and the method throws "Email content not
                    // available".
                    strSBqry.Append(" inner join FO_GUEST W (NOLOCK) on W.COMPANY_ID=@Id and  W.Guest_id=A.guest_Id ");
                    strSBqry.Append(" left outer join MST_COUNTRY M (NOLOCK) on W.COUNTRY_ID=M.COUNTRY_ID ");
                    strSBqry.Append(" left outer join MST_NAT S (NOLOCK) on W.CNTRY_RES_ID=S.NAT_ID ");
                    strSBqry.Append(" inner join MST_COMPANY X (NOLOCK) on a.company_id=X.company_id ");
                    strSBqry.Append(" left outer join MST_CURRENCY U (NOLOCK) on A.Currency_id=U.Currency_id ");
                    strSBqry.Append(" WHERE A.COMPANY_ID=@CompId AND A.RESERVE_NO = @ReserveNo ");

                    // Every later per-reservation query uses vReserveNo, not r_no. The exception
                    // is the group query, which uses this row's R_NO.
                    DataTable dtxxx = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@Id", id), fnVarCharParam("@ReserveNo", vReserveNo));
                    if (dtxxx.Rows.Count > 0)
                    {


                        // Added as untyped (string) columns. They are filled below only for row 0,
                        // so any further rows keep nulls.
                        dtxxx.Columns.Add("DUE_AMT");
                        dtxxx.Columns.Add("SUMTARIFF_AMT");
                        dtxxx.Columns.Add("TOTALTARIFF_AMT");
                        dtxxx.Columns.Add("TOTALTAXES_AMT");
                        dtxxx.Columns.Add("TOTROOMSSUMTARIFF_AMT");
                        dtxxx.Columns.Add("Date");
                        dtxxx.Columns.Add("AVG_TARIFF_AMT");
                        string vGuestId = dtxxx.Rows[0]["GUEST_ID"].ToString().Trim();

                        dtxxx.Rows[0]["Date"] = CurDt;
                        // Empties the shared builder before the next query is appended. Without
                        // this the queries would be concatenated.
                        strSBqry.Clear(); strSBqry.Capacity = 0;

                        // TrnAmt sums every posting for the reservation. TotalTariff sums only
                        // revenue ids 'AMT' and 'PLN'. TotalTaxes sums postings whose revenue id
                        // matches the linked tax's revenue id. With no postings the aggregate
                        // still returns one row, and ISNULL makes TrnAmt '0'.
                        strSBqry.Append("Select ISNULL(Sum(Amt),'0') As TrnAmt,sum(case when A.REVENUE_ID='AMT' OR A.REVENUE_ID='PLN' then AMT else 0 end )as TotalTariff,");
                        strSBqry.Append("sum(case when A.REVENUE_ID=B.REVENUE_ID  then AMT else 0 end) as TotalTaxes From FC_Room_Trn_RS A (NOLOCK) ");
                        strSBqry.Append("left outer join FO_TAX B (NOLOCK) on A.COMPANY_ID=B.COMPANY_ID and A.T_ID=B.TAX_ID Where A.Company_ID = @CompId And A.Reg_No = @ReserveNo");

                        DataTable Dt = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@ReserveNo", vReserveNo));
                        double vTrnAmt = 0, vTrnAmt1 = 0; int NumberNight = 0;



                        if ((Dt != null) && (Dt.Rows.Count > 0))
                        {
                            // Gross is the full posted amount for the single reservation
                            // identified by vReserveNo.
                            double vGross = (Dt.Rows[0]["TrnAmt"].ToString().Trim() != null && Dt.Rows[0]["TrnAmt"].ToString().Trim() != "") ? Convert.ToDouble(Dt.Rows[0]["TrnAmt"].ToString().Trim()) : 0;
                            // No postings or a zero total abort the whole build. The outer catch
                            // turns this into a wrapped exception.
                            if (vGross == 0) { throw new Exception("Tariff posting error"); }
                            // DEPOSIT_AMT is ISNULL'd to 0 in the main query. Example: gross 3000
                            // and deposit 500 give DUE_AMT "2500.00".
                            vTrnAmt = (vGross - Convert.ToDouble(dtxxx.Rows[0]["DEPOSIT_AMT"].ToString().Trim()));
                            dtxxx.Rows[0]["DUE_AMT"] = vTrnAmt.ToString("0.00");
                            dtxxx.Rows[0]["SUMTARIFF_AMT"] = (((Dt.Rows[0]["TrnAmt"].ToString().Trim() != null) && Dt.Rows[0]["TrnAmt"].ToString().Trim() != "") ? Convert.ToDouble(Dt.Rows[0]["TrnAmt"].ToString().Trim()) : 0);
                            dtxxx.Rows[0]["TOTALTARIFF_AMT"] = (((Dt.Rows[0]["TotalTariff"].ToString().Trim() != null) && Dt.Rows[0]["TotalTariff"].ToString().Trim() != "") ? Convert.ToDouble(Dt.Rows[0]["TotalTariff"].ToString().Trim()) : 0);
                            dtxxx.Rows[0]["TOTALTAXES_AMT"] = (((Dt.Rows[0]["TotalTaxes"].ToString().Trim() != null) && Dt.Rows[0]["TotalTaxes"].ToString().Trim() != "") ? Convert.ToDouble(Dt.Rows[0]["TotalTaxes"].ToString().Trim()) : 0);
                            if ((Dt.Rows[0]["TrnAmt"].ToString().Trim() != null && Dt.Rows[0]["TrnAmt"].ToString().Trim() != ""))
                            {
                                // Scales the single-reservation total by the room count. Example:
                                // 3000 × 2 rooms gives TOTROOMSSUMTARIFF_AMT "6000.00" and
                                // vTrnAmt1 6000, which feeds the average below.
                                vTrnAmt1 = vGross * Convert.ToDouble(dtxxx.Rows[0]["RESERVE_ROOMS"].ToString().Trim());
                                dtxxx.Rows[0]["TOTROOMSSUMTARIFF_AMT"] = vTrnAmt1.ToString("0.00");
                            }
                            else
                                dtxxx.Rows[0]["TOTROOMSSUMTARIFF_AMT"] = vTrnAmt1.ToString("0.00");
                        }
                        else
                        {
                            // Amount columns are left blank when the sum query returns no table or
                            // no rows.
                            dtxxx.Rows[0]["DUE_AMT"] = "";
                            dtxxx.Rows[0]["SUMTARIFF_AMT"] = "";
                            dtxxx.Rows[0]["TOTALTARIFF_AMT"] = "";
                            dtxxx.Rows[0]["TOTALTAXES_AMT"] = "";
                            dtxxx.Rows[0]["TOTROOMSSUMTARIFF_AMT"] = "";
                        }



                        // A ROOM_NIGHT of "0" (same-day departure) counts as 1 night so the
                        // average can still be computed. A blank value leaves NumberNight at 0,
                        // and the average is then blank.
                        if ((dtxxx.Rows[0]["ROOM_NIGHT"].ToString().Trim() != null && dtxxx.Rows[0]["ROOM_NIGHT"].ToString().Trim() != ""))
                            NumberNight = dtxxx.Rows[0]["ROOM_NIGHT"].ToString().Trim() != "0" ? Convert.ToInt32(dtxxx.Rows[0]["ROOM_NIGHT"].ToString().Trim()) : 1;

                        // Average per night across all rooms. Example: vTrnAmt1 6000 over 3 nights
                        // passes 2000 to FormatCurrency with the company delimiter, format and
                        // decimal places.
                        if (vTrnAmt1 != 0 && NumberNight != 0)
                            dtxxx.Rows[0]["AVG_TARIFF_AMT"] = wsInit.clsGeneral.FormatCurrency(vAlteDt, "",
                            vAlterStr.Trim() == "L" ? wsInit.clsGeneral.wCurFormat.wCurComFormat
                            : wsInit.clsGeneral.wCurFormat.wCurEngFormat, vDecimalPoints, "", (vTrnAmt1 / NumberNight));

                        else
                            dtxxx.Rows[0]["AVG_TARIFF_AMT"] = "";

                        strSBqry.Clear(); strSBqry.Capacity = 0;
                        // Company mail and control settings: the SMTP server and port, the account
                        // columns aliased E_USR and E_PWD, indicator flags and the company address
                        // block. Several columns are fixed NULLs, so readers of those names always
                        // get DBNull. S16_IND is exposed as TLS_IND, defaulting to 0.
                        strSBqry.Append("SELECT A.SM_ID AS SMTP_IP_ADDR,A.SM_PR AS SMTP_PORT,A.ML_AT AS E_USR,A.ML_PS AS E_PWD,NULL AS A_ID,A.I_IND,A.J_IND,");
                        strSBqry.Append(" NULL AS M_IND,NULL AS N_IND,NULL AS O_IND,NULL AS P_IND,A.H_IND,NULL AS Q_IND,NULL AS R_IND,");
                        strSBqry.Append(" B.J10_IND AS E1_IND,B.F1_IND,B.G1_IND,NULL AS Q1_IND,B.I1_IND,B.J1_IND,NULL AS S1_IND,NULL AS T1_IND,");
                        strSBqry.Append(" C.BASE_CURRENCY_ID,NULL AS Y2_IND,");
                        strSBqry.Append(" B.Z2_IND,B.A3_IND,B.B3_IND,B.Q3_IND,NULL AS X_IND,NULL AS Y_IND,NULL AS Z_IND,B.S2_IND,B.Y3_IND,ISNULL(B.K2_IND,0) AS K2_IND,");
                        strSBqry.Append(" NULL AS O2_IND,B.L2_IND,B.K2_IND,B.G2_IND,G22_IND,nw1_ind,df_bc,A.DF_FR,ISNULL(B.S16_IND,0)AS TLS_IND,");
                        strSBqry.Append(" C.ADDRS_1,C.ADDRS_2,C.ADDRS_3,C.ADDRS_4,C.ZIP_CD,C.TEL_NO,C.FAX_NO,C.E_MAIL,C.DOMAIN_NM,c.COMPANY_NM ");
                        strSBqry.Append(" FROM FO_CONTROL A (NOLOCK) ");
                        strSBqry.Append(" LEFT OUTER JOIN FO_CONT B (NOLOCK) ON A.COMPANY_ID=B.COMPANY_ID");
                        strSBqry.Append(" LEFT OUTER JOIN MST_COMPANY C (NOLOCK) ON A.COMPANY_ID=C.COMPANY_ID");
                        strSBqry.Append(" WHERE A.COMPANY_ID=@CompId");

                        DataTable dt3 = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId));
                        if (dt3.Rows.Count > 0)
                        {
                            // Only when TLS_IND is "1" is a J_NM column added, and E_PWD is
                            // replaced from the earliest FC_LT template row for TemplateType.
                            // Readers must check that J_NM exists. If no template row is found,
                            // J_NM stays null and E_PWD keeps its control value.
                            if (dt3.Rows[0]["TLS_IND"].ToString().Trim() == "1")
                            {
                                dt3.Columns.Add("J_NM");
                                sqlCmd = "SELECT top 1 J_NM,ML_PS FROM FC_LT (NOLOCK) WHERE COMPANY_ID=@CompId AND T_TY =@TemplateType order by U_DT ASC";
                                DataTable dt8 = fnGetDataTableParam(sCmdNew, sqlCmd.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@TemplateType", TemplateType));
                                if (dt8.Rows.Count > 0)
                                {
                                    dt3.Rows[0]["J_NM"] = dt8.Rows[0]["J_NM"];
                                    dt3.Rows[0]["E_PWD"] = dt8.Rows[0]["ML_PS"];
                                }
                            }
                        }

                        strSBqry.Clear(); strSBqry.Capacity = 0;
                        // Guest card and birth-date row for the main reservation's guest. C_E
                        // takes style 106 from position 3 for 10 characters, so "dd mon yyyy"
                        // becomes " mon yyyy", leading space included.
                        strSBqry.Append("SELECT C_TY,N_CC,C_NO,SUBSTRING(CONVERT(VARCHAR,C_E,106),3,10) AS C_E,GUEST_NM,B.PARTY_NM,CONVERT(VARCHAR,DOB,103) AS DOB FROM FO_GUEST  ");
                        strSBqry.Append(" A (NOLOCK) LEFT OUTER JOIN MST_PARTY B (NOLOCK) ON ");
                        strSBqry.Append("A.COMPANY_ID=B.COMPANY_ID AND A.C_TY=B.PARTY_ID AND B.PARTY_TY_ID='C' WHERE A.COMPANY_ID=@CompId AND GUEST_ID=@GuestId");
                        DataTable dt4 = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@GuestId", vGuestId));

                        strSBqry.Clear(); strSBqry.Capacity = 0;
                        // Discounted tariff total. Each row subtracts D_P percent of T_TR when D_P
                        // is positive, otherwise the flat D_A. Example: T_TR 1000 with D_P 10
                        // gives 900; D_P 0 with D_A 50 gives 950.
                        strSBqry.Append("SELECT SUM(T_TR - CASE WHEN ISNULL(D_P,0)>0 THEN (ISNULL(T_TR,0)*D_P/100) ELSE (ISNULL(D_A,0)) END ) AS TRF FROM AAFO0M0018 (NOLOCK) WHERE ");
                        strSBqry.Append("COMPANY_ID=@CompId AND R_NO=@ReserveNo");

                        DataTable dt5 = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@ReserveNo", vReserveNo));

                        strSBqry.Clear(); strSBqry.Capacity = 0;
                        // Every guest on the reservation with a trimmed title name. Titles are
                        // joined only from 'T' rows whose A_IND is null.
                        strSBqry.Append("SELECT RTRIM(GUEST_INFORM_NM) AS TIT_NM,GUEST_TITLE_ID,GUEST_NM,F_NO,DF_NO from FO_RESERVE_DET A (NOLOCK) left outer join FO_GUEST_INFORM  b (NOLOCK) on a.COMPANY_ID=b.COMPANY_ID  AND GUEST_INFORM_TY_ID='T' AND B.A_IND IS NULL AND A.GUEST_TITLE_ID=B.GUEST_INFORM_ID WHERE a.COMPANY_ID=@CompId AND  a.RESERVE_NO = @ReserveNo");
                        DataTable dt6 = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@ReserveNo", vReserveNo));

                        strSBqry.Clear(); strSBqry.Capacity = 0;
                        // Company-wide default arrival and departure times, independent of the
                        // reservation.
                        strSBqry.Append("SELECT A5_A AS ARRIVAL_TIME,A5_B AS DEPARTURE_TIME FROM FO_CONT (NOLOCK) WHERE COMPANY_ID=@CompId ");
                        DataTable dt7 = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId));


                        strSBqry.Clear(); strSBqry.Capacity = 0;
                        // Distinct package names on the main reservation. The group loop below
                        // repeats this query per reservation row.
                        strSBqry.Append(" Select Distinct  B.P_NM from AAFO0M0121 A (NOLOCK) ");
                        strSBqry.Append(" Inner Join AAFO0M0120 B (NOLOCK) on A.COMPANY_ID=B.COMPANY_ID and A.P_ID=B.P_ID ");
                        strSBqry.Append(" Where A.COMPANY_ID=@CompId And A.R_NO=@ReserveNo ");

                        DataTable dt9 = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@ReserveNo", vReserveNo));

                        strSBqry.Clear(); strSBqry.Capacity = 0;
                        strSBqry.Append(" SELECT ISNULL(WIND_CAVE_IND,0) AS WIND_CAVE_IND FROM FO_CONTROL (NOLOCK) where COMPANY_ID=@CompId ");
                        string WindCave = fnGetStringValueParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId));

                        // Added so the first table always has the column, but it is only ever set
                        // to "" here.
                        dtxxx.Columns.Add("HREFLINK");
                        dtxxx.Rows[0]["HREFLINK"] = "";

                        // Earliest-updated FC_LT_TRN row for the template type, or an empty table
                        // when there is none.
                        sqlCmd = " SELECT TOP 1 REF_ID,G_IND,REF_LINE FROM FC_LT_TRN (NOLOCK) WHERE COMPANY_ID  = @CompId AND T_TY=@TemplateType ORDER BY U_DT ASC";
                        DataTable dt10 = fnGetDataTableParam(sCmdNew, sqlCmd.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@TemplateType", TemplateType));

                        strSBqry.Clear(); strSBqry.Capacity = 0;
                        // Every reservation sharing the main row's R_NO. Each row gets its own
                        // package list, sums, due amount and average. The explicit aliases come
                        // before *, so formatted dates and names such as USER_NM sit alongside the
                        // raw FO_RESERVE columns.
                        strSBqry.Append("SELECT A.GUEST1_NM,Q.GUEST_INFORM_NM as Guest_Title,A.C2_N1,A.C2_N2,A.RESERVE_ROOMS,R.ROOM_TY_NM,A.ADULT,A.BLOCK_ROOM_NO,isnull(A.A4_IND,0) as infant,A.RATE_TY_ID,A.tariff,P.PLAN_NM,A.pax,B.BK_ID AS CONT_TIT,B.BK_NM1 AS CONT_NM1,B.BK_NM2 AS CONT_NM2,B.TL_ID AS CONT_TEL,DATEDIFF(DD,A.ARRIVAL_DT,A.DEPARTURE_DT) AS ROOM_NIGHT,");
                        strSBqry.Append("CONVERT(varchar,ARRIVAL_DT,103) AS ARRIVAL_DT1,CONVERT(varchar,DEPARTURE_DT,103) AS DEPARTURE_DT1,CONVERT(varchar,ARRIVAL_DT,101) AS DEPARTURE_DTC,");
                        strSBqry.Append("DATENAME(weekday,ARRIVAL_DT)+', '+CONVERT(varchar,ARRIVAL_DT,106) AS ARRIVAL_DT2,DATENAME(weekday,DEPARTURE_DT)+', '+CONVERT(varchar,DEPARTURE_DT,106) AS DEPARTURE_DT2,");
                        strSBqry.Append("CONVERT(VARCHAR,CCARD_EXP_DT,103) AS CCARD_EXP_DT1,CONVERT(VARCHAR,RESERVE_DT,103) AS RESERVE_DT1,D.USER_NM,ISNULL(DEPOSIT_AMT,'0') AS DEPOSIT_AMT,");
                        strSBqry.Append(" * FROM FO_RESERVE A (NOLOCK) ");
                        strSBqry.Append("LEFT OUTER JOIN AAFO0M0033 B (NOLOCK) ON A.COMPANY_ID=B.COMPANY_ID AND A.C8_ID=B.BK_ID ");
                        strSBqry.Append(" LEFT OUTER JOIN MST_USER D (NOLOCK) ON A.COMPANY_ID=D.COMPANY_ID AND A.RESERVE_BY=D.USER_ID");
                        strSBqry.Append(" left join FO_GUEST_INFORM Q (NOLOCK) on Q.COMPANY_ID =A.COMPANY_ID and A.GUEST1_TITLE_ID= Q.GUEST_INFORM_ID AND Q.GUEST_INFORM_TY_ID='T' ");
                        strSBqry.Append(" inner join fo_room_type R (NOLOCK) on A.COMPANY_ID=R.COMPANY_ID and A.room_ty_id=R.room_ty_id  ");
                        strSBqry.Append(" LEFT OUTER JOIN FO_ROOM_RATE_TYPE G (NOLOCK) ON A.COMPANY_ID = G.COMPANY_ID AND A.RATE_TY_ID = G.RATE_TY_ID ");
                        strSBqry.Append(" left outer join FO_PLAN P (NOLOCK) on A.COMPANY_ID=P.COMPANY_ID and A.PLAN_ID =P.PLAN_ID ");
                        strSBqry.Append(" WHERE A.COMPANY_ID=@CompId AND A.R_NO = @RNo ");

                        DataTable dt11 = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@RNo", dtxxx.Rows[0]["R_NO"].ToString().Trim()));
                        if (dt11 != null && dt11.Rows.Count > 0)
                        {
                            // Same computed columns as the main row plus PACKNM. Unlike the main
                            // row, these are filled for every row.
                            dt11.Columns.Add("DUE_AMT");
                            dt11.Columns.Add("SUMTARIFF_AMT");
                            dt11.Columns.Add("TOTALTARIFF_AMT");
                            dt11.Columns.Add("TOTALTAXES_AMT");
                            dt11.Columns.Add("TOTROOMSSUMTARIFF_AMT");
                            dt11.Columns.Add("Date");
                            dt11.Columns.Add("AVG_TARIFF_AMT");
                            dt11.Columns.Add("PACKNM");
                            // Declared outside the row loop and cleared at the start of each
                            // row, so a row with no packages shows none. Names are joined
                            // with " ," in query order.
                            string vPacknMs = "";
                            for (int n = 0; n < dt11.Rows.Count; n++)
                            {

                                // Each group row's Date comes from fnGetGlobalTime, queried once
                                // per row, rather than from CurDt.
                                string vTimeServer = fnGetGlobalTime(sCmdNew, compId);
                             
                                dt11.Rows[n]["Date"] = vTimeServer.ToString();
                                string vGuestId1 = dt11.Rows[n]["GUEST_ID"].ToString().Trim();
                                vPacknMs = "";
                                strSBqry.Clear(); strSBqry.Capacity = 0;
                                strSBqry.Append(" Select Distinct  B.P_NM from AAFO0M0121 A (NOLOCK)");
                                strSBqry.Append(" Inner Join AAFO0M0120 B (NOLOCK) on A.COMPANY_ID=B.COMPANY_ID and A.P_ID=B.P_ID ");
                                strSBqry.Append(" Where A.COMPANY_ID=@CompId And A.R_NO=@RNo ");

                                //Packages 
                                DataTable dtPackages = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@RNo", dt11.Rows[n]["RESERVE_NO"].ToString().Trim()));
                                if (dtPackages != null && dtPackages.Rows.Count > 0)
                                {
                                    for (int n1 = 0; n1 < dtPackages.Rows.Count; n1++)
                                    {
                                        // Example: packages "Spa" and "Breakfast" become "Spa
                                        // ,Breakfast", in the order the rows come back.
                                        if (n1 == 0) vPacknMs = dtPackages.Rows[n1]["P_NM"].ToString().Trim();
                                        else vPacknMs = vPacknMs + " ," + dtPackages.Rows[n1]["P_NM"].ToString().Trim();
                                    }
                                }
                                dt11.Rows[n]["PACKNM"] = vPacknMs;

                                strSBqry.Clear(); strSBqry.Capacity = 0;
                                strSBqry.Append("Select ISNULL(Sum(Amt),'0') As TrnAmt,sum(case when A.REVENUE_ID='AMT' OR A.REVENUE_ID='PLN' then AMT else 0 end )as TotalTariff,");
                                strSBqry.Append("sum(case when A.REVENUE_ID=B.REVENUE_ID  then AMT else 0 end) as TotalTaxes From FC_Room_Trn_RS A (NOLOCK) ");
                                strSBqry.Append("left outer join FO_TAX B (NOLOCK) on A.COMPANY_ID=B.COMPANY_ID and A.T_ID=B.TAX_ID Where A.Company_ID = @CompId And A.Reg_No = @ReserveNo");

                                DataTable dt31 = fnGetDataTableParam(sCmdNew, strSBqry.ToString(), fnVarCharParam("@CompId", compId), fnVarCharParam("@ReserveNo", dt11.Rows[n]["RESERVE_NO"].ToString().Trim()));
                                // Declared inside the loop so one row's amounts never leak into
                                // the next.
                                double vTrnAmt2 = 0, vTrnAmt3 = 0,vDueAmt = 0; int NumberNight1 = 0;
                                if ((dt31 != null) && (dt31.Rows.Count > 0))
                                {
                                    // Unlike the main row, a zero gross does not throw here.
                                    // DUE_AMT becomes minus the deposit, and the average stays
                                    // blank because vTrnAmt3 is 0.
                                    double vGross1 = (dt31.Rows[0]["TrnAmt"].ToString().Trim() != null && dt31.Rows[0]["TrnAmt"].ToString().Trim() != "") ? Convert.ToDouble(dt31.Rows[0]["TrnAmt"].ToString().Trim()) : 0;
                                    vDueAmt = vGross1 - Convert.ToDouble(dt11.Rows[n]["DEPOSIT_AMT"].ToString().Trim());
                                    dt11.Rows[n]["DUE_AMT"] = vDueAmt.ToString("0.00");
                                    dt11.Rows[n]["SUMTARIFF_AMT"] = (((dt31.Rows[0]["TrnAmt"].ToString().Trim() != null) && dt31.Rows[0]["TrnAmt"].ToString().Trim() != "") ? Convert.ToDouble(dt31.Rows[0]["TrnAmt"].ToString().Trim()) : 0);
                                    dt11.Rows[n]["TOTALTARIFF_AMT"] = (((dt31.Rows[0]["TotalTariff"].ToString().Trim() != null) && dt31.Rows[0]["TotalTariff"].ToString().Trim() != "") ? Convert.ToDouble(dt31.Rows[0]["TotalTariff"].ToString().Trim()) : 0);
                                    dt11.Rows[n]["TOTALTAXES_AMT"] = (((dt31.Rows[0]["TotalTaxes"].ToString().Trim() != null) && dt31.Rows[0]["TotalTaxes"].ToString().Trim() != "") ? Convert.ToDouble(dt31.Rows[0]["TotalTaxes"].ToString().Trim()) : 0);
                                    if ((dt31.Rows[0]["TrnAmt"].ToString().Trim() != null && dt31.Rows[0]["TrnAmt"].ToString().Trim() != ""))
                                    {
                                        // Example: gross 1500 × 1 room gives "1500.00". Over 2
                                        // nights the average passed to FormatCurrency is 750.
                                        vTrnAmt3 = vGross1 * Convert.ToDouble(dt11.Rows[n]["RESERVE_ROOMS"].ToString().Trim());
                                        dt11.Rows[n]["TOTROOMSSUMTARIFF_AMT"] = vTrnAmt3.ToString("0.00");
                                    }
                                    else
                                        dt11.Rows[n]["TOTROOMSSUMTARIFF_AMT"] = vTrnAmt3.ToString("0.00");
                                }
                                else
                                {
                                    dt11.Rows[n]["DUE_AMT"] = "";
                                    dt11.Rows[n]["SUMTARIFF_AMT"] = "";
                                    dt11.Rows[n]["TOTALTARIFF_AMT"] = "";
                                    dt11.Rows[n]["TOTALTAXES_AMT"] = "";
                                    dt11.Rows[n]["TOTROOMSSUMTARIFF_AMT"] = "";
                                }

                                // The same night rule as the main row: "0" counts as 1 night, and
                                // blank leaves the average empty.
                                if ((dt11.Rows[n]["ROOM_NIGHT"].ToString().Trim() != null && dt11.Rows[n]["ROOM_NIGHT"].ToString().Trim() != ""))
                                    NumberNight1 = dt11.Rows[n]["ROOM_NIGHT"].ToString().Trim() != "0" ? Convert.ToInt32(dt11.Rows[n]["ROOM_NIGHT"].ToString().Trim()) : 1;

                                if (vTrnAmt3 != 0 && NumberNight1 != 0)
                                    dt11.Rows[n]["AVG_TARIFF_AMT"] = wsInit.clsGeneral.FormatCurrency(vAlteDt, "",
                                        vAlterStr.Trim() == "L" ? wsInit.clsGeneral.wCurFormat.wCurComFormat : wsInit.clsGeneral.wCurFormat.wCurEngFormat, vDecimalPoints, "", (vTrnAmt3 / NumberNight1));
                                else
                                    dt11.Rows[n]["AVG_TARIFF_AMT"] = "";
                            }
                        }

                        // Per-room-type reservation counts for the booking reference. There is one
                        // row per regular room type, plus at most one row for the first dormitory
                        // type.
                        DataTable dt12 = new DataTable();
                        dt12.Columns.Add("RmTy");
                        dt12.Columns.Add("RmNm");
                        dt12.Columns.Add("RmCount");

                       
                         // Regular types are those with A_IND null and a name that does not start
                         // with 'Marr' and contains neither 'DOR' nor 'HALL'.
                         sqlCmd = " SELECT room_ty_id,room_ty_nm FROM FO_ROOM_TYPE (NOLOCK) where company_id = @CompId and A_IND IS NULL AND ROOM_TY_NM NOT LIKE 'Marr%' and ROOM_TY_NM NOT LIKE '%DOR%' and ROOM_TY_NM NOT LIKE '%HALL%' ";
                        DataTable dt13 = fnGetDataTableParam(sCmdNew, sqlCmd.ToString(), fnVarCharParam("@CompId", compId.Trim()));

                        if (dt13.Rows.Count > 0)
                        {
                            for (int n = 0; n < dt13.Rows.Count; n++)
                            {
                                DataRow AddRow = dt12.NewRow();
                                AddRow["RmTy"] = dt13.Rows[n]["room_ty_id"].ToString().Trim();
                                // Contains and Replace are case-sensitive and the result is not
                                // re-trimmed. "Deluxe Room" becomes "Deluxe " with a trailing
                                // space, while "DELUXE ROOM" is kept as is.
                                if (dt13.Rows[n]["room_ty_nm"].ToString().Trim().Contains("Room"))
                                    AddRow["RmNm"] = dt13.Rows[n]["room_ty_nm"].ToString().Trim().Replace("Room", "");
                                else
                                    AddRow["RmNm"] = dt13.Rows[n]["room_ty_nm"].ToString().Trim();

                                // Counts reservations of this type under r_no, leaving out
                                // RESERVE_STATUS 9. With GROUP BY and no matching rows, the query
                                // returns no row and the helper gives "", which becomes "0".
                                sqlCmd = "select COUNT(*) FROM FO_RESERVE A (NOLOCK) LEFT OUTER JOIN FO_ROOM_TYPE B (NOLOCK) ON A.COMPANY_ID=B.COMPANY_ID AND A.ROOM_TY_ID=B.ROOM_TY_ID  WHERE A.COMPANY_ID=@CompId AND R_NO=@RNo";
                                sqlCmd = sqlCmd + " AND A.ROOM_TY_ID=@RoomTyId";
                                sqlCmd = sqlCmd + " AND A.RESERVE_STATUS<>9";
                                sqlCmd = sqlCmd + " GROUP BY A.ROOM_TY_ID";

                                string vRoomNightCount = fnGetStringValueParam(sCmdNew, sqlCmd, fnVarCharParam("@CompId", compId), fnVarCharParam("@RNo", r_no.Trim()), fnVarCharParam("@RoomTyId", dt13.Rows[n]["ROOM_TY_ID"].ToString().Trim()));

                                if (vRoomNightCount.Trim() != "")
                                    AddRow["RmCount"] = vRoomNightCount.Trim();
                                else
                                    AddRow["RmCount"] = "0";

                                dt12.Rows.Add(AddRow);
                            }
                        }

                        // Only the first dormitory type found is used for the row's id and name.
                        sqlCmd = " SELECT room_ty_id,room_ty_nm FROM FO_ROOM_TYPE (NOLOCK) where company_id = @CompId and A_IND IS NULL and ROOM_TY_NM LIKE '%DOR%' ";
                        DataTable dt14 = fnGetDataTableParam(sCmdNew, sqlCmd.ToString(), fnVarCharParam("@CompId", compId.Trim()));

                        if (dt14.Rows.Count > 0)
                        {
                            DataRow AddRow = dt12.NewRow();
                            AddRow["RmTy"] = dt14.Rows[0]["room_ty_id"].ToString().Trim();
                            if (dt14.Rows[0]["room_ty_nm"].ToString().Trim().Contains("Room"))
                                AddRow["RmNm"] = dt14.Rows[0]["room_ty_nm"].ToString().Trim().Replace("Room", "");
                            else
                                AddRow["RmNm"] = dt14.Rows[0]["room_ty_nm"].ToString().Trim();

                            // Without GROUP BY this count always returns a row, "0" included. It
                            // counts every reservation whose room type id ends in 'DOR', not just
                            // the type named in this row.
                            sqlCmd = "select COUNT(*) FROM FO_RESERVE A  (NOLOCK) LEFT OUTER JOIN FO_ROOM_TYPE B (NOLOCK) ON A.COMPANY_ID=B.COMPANY_ID AND A.ROOM_TY_ID=B.ROOM_TY_ID  WHERE A.COMPANY_ID=@CompId AND R_NO=@RNo";
                            sqlCmd = sqlCmd + " AND A.ROOM_TY_ID like '%DOR' AND A.RESERVE_STATUS<>9";
                            string RoomNightCount = fnGetStringValueParam(sCmdNew, sqlCmd, fnVarCharParam("@CompId", compId), fnVarCharParam("@RNo", r_no.Trim()));


                            if (RoomNightCount.Trim() != "")
                                AddRow["RmCount"] = RoomNightCount.Trim();
                            else
                                AddRow["RmCount"] = "0";

                            dt12.Rows.Add(AddRow);
                        }

                        // All install-control rows, the same source that decided the guest join
                        // id.
                        sqlCmd = " select * from mst_inst_cont ";
                        DataTable dt16 = fnGetDataTable(sCmdNew, sqlCmd.ToString());

                        // Sender, copy and reference-line header from the earliest template row
                        // for TemplateType.
                        sqlCmd = " Select top 1 from_nm,cc_nm,bcc_nm , ref_line,l1_nar  from FC_LT_TRN (NOLOCK) where company_id=@CompId and T_TY=@TemplateType order by U_DT ASC  ";
                        DataTable dt17 = new DataTable();
                        dt17 = fnGetDataTableParam(sCmdNew, sqlCmd.ToString(), fnVarCharParam("@CompId", compId.Trim()), fnVarCharParam("@TemplateType", TemplateType));

                        // When ResMode is "N" and the requested template has no header, the 'R1'
                        // template header is used instead. Any other mode keeps the empty table.
                        if (ResMode == "N" && dt17.Rows.Count == 0)
                        {
                            dt17 = new DataTable();
                            sqlCmd = " Select top 1 from_nm,cc_nm,bcc_nm , ref_line,l1_nar  from FC_LT_TRN (NOLOCK) where company_id=@CompId and T_TY='R1' order by U_DT ASC  ";
                            dt17 = fnGetDataTableParam(sCmdNew, sqlCmd.ToString(), fnVarCharParam("@CompId", compId.Trim()));
                        }


                        // DS_NM2 wraps the right-trimmed ds_nm in double parentheses, so "ABC "
                        // becomes "((ABC))". The row's own columns follow.
                        sqlCmd = " Select '(('+ rtrim(ds_nm) +'))' as DS_NM2, * from fc_lt_d (NOLOCK) where company_id=@CompId and T_TY=@TemplateType ";
                        DataTable dt18 = fnGetDataTableParam(sCmdNew, sqlCmd.ToString(), fnVarCharParam("@CompId", compId.Trim()), fnVarCharParam("@TemplateType", TemplateType));

                        sqlCmd = " select * from FC_LT_TRN (NOLOCK) where COMPANY_ID=@CompId and t_ty='MR' ";
                        DataTable dt19 = fnGetDataTableParam(sCmdNew, sqlCmd.ToString(), fnVarCharParam("@CompId", compId.Trim()));

                        // The order of these Add calls fixes each table's index in the returned
                        // set. Reordering them shifts every consumer that reads by position.
                        myDS.Tables.Add(dtxxx);
                        myDS.Tables.Add(dt3);
                        myDS.Tables.Add(dt4);
                        myDS.Tables.Add(dt5);
                        myDS.Tables.Add(dt6);
                        myDS.Tables.Add(dt7);
                        myDS.Tables.Add(dt9);
                        myDS.Tables.Add(dt10);
                        myDS.Tables.Add(dt11);
                        myDS.Tables.Add(dt12);
                        myDS.Tables.Add(dt16);
                        myDS.Tables.Add(dt17);
                        myDS.Tables.Add(dt18);
                        myDS.Tables.Add(dt19);


                    }
                    else
                        throw new Exception("Email content not available ReserveNo:- " + vReserveNo + "   Query:- " + strSBqry.ToString());

                }
                else
                {
                    // Raised when the mail gate fails; the message carries both indicator values
                    // so the reason can be seen.
                    throw new Exception("Fo Mail Indicator:- " + mailind + "   GDS Mail Indicator:- " + gdsmail);
                }
            }
            catch (Exception Ex)
            {
                // Every failure, including the deliberate throws above, is rethrown as a plain
                // Exception. Its message holds the full text and stack trace of the original, but
                // the original type is not kept.
                throw new Exception(Ex.ToString());
            }
            return myDS;
        }

        /// <summary>
        /// Every parameter is sent as VarChar. A null value becomes "", so queries match on an
        /// empty string rather than on NULL.
        /// </summary>
        private static SqlParameter fnVarCharParam(string name, string value)
        {
            SqlParameter prm = new SqlParameter(name, SqlDbType.VarChar);
            prm.Value = value ?? "";
            return prm;
        }

        /// <summary>
        /// Runs the query on the caller's shared command. The parameter list is replaced so no
        /// earlier parameters carry over, and the result is read fully into a DataTable. The reader
        /// is closed before returning, which the next query on the same connection needs.
        /// Parameters are cleared in finally, even on failure, so the next caller starts with an
        /// empty list.
        /// </summary>
        private DataTable fnGetDataTableParam(SqlCommand sCmd, string sql, params SqlParameter[] prms)
        {
            DataTable dt = new DataTable();
            sCmd.CommandText = sql;
            sCmd.Parameters.Clear();
            sCmd.Parameters.AddRange(prms);
            try
            {
                using (SqlDataReader rdr = sCmd.ExecuteReader())
                    dt.Load(rdr);
            }
            finally
            {
                sCmd.Parameters.Clear();
            }
            return dt;
        }

        /// <summary>
        /// Returns the first column of the first row as text, or "" when there is no row. A NULL
        /// value also comes back as "".
        /// </summary>
        private string fnGetStringValueParam(SqlCommand sCmd, string sql, params SqlParameter[] prms)
        {
            DataTable dt = fnGetDataTableParam(sCmd, sql, prms);
            return (dt.Rows.Count > 0 && dt.Columns.Count > 0) ? dt.Rows[0][0].ToString() : "";
        }

        /// <summary>
        /// Returns 0 for no row or a NULL value. A non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        private int fnGetIntegerValueParam(SqlCommand sCmd, string sql, params SqlParameter[] prms)
        {
            DataTable dt = fnGetDataTableParam(sCmd, sql, prms);
            if (dt.Rows.Count > 0 && dt.Columns.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                return Convert.ToInt32(dt.Rows[0][0]);
            return 0;
        }



    }
}
