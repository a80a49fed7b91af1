/*
 * Checks a reservation in. It reads company flags from FO_CONT, fo_control and MST_COMPANY, then
 * loads the reservation row from FO_RESERVE. From that row it works out the guest name, tariff and
 * extra adult and child counts, and writes one FO_CHECKIN row built as a column-to-value
 * Hashtable. When c3_ind is 2 or 3 it also replaces the registration's FO_CHECKIN_C rows with
 * copies of the reservation's fo_reserve_c rows. Every statement runs on the shared command scmd
 * over sqlconn, reusing the @CompId, @ResNo and @RegNo parameters bound at the start, and any
 * exception is logged and turns the result into false.
 */
using System;
using System.Web;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Collections;
using Newtonsoft.Json;

namespace CommonFunction
{
    public partial class ClsCheckin
    {


        #region // CheckIn
        /// <summary>
        /// Returns true only when the FO_CHECKIN insert reports at least one affected row. Returns
        /// false when FO_RESERVE has no row for ResNo, and when any step throws. That includes a
        /// non-numeric Child or count column, a null GstId, or a failing statement, because the
        /// catch below logs the exception. Later statements may still run after the main insert, so
        /// a false result does not by itself mean no row was written.
        /// </summary>
        private bool PrcRecordDataChkIn(string ResNo, string RegNo, string vGRoom, string Adult, string Child, string GstId, string ArrTm, int cntGst, int cntAdult, string USERID, string SysNm, string ReqFrm, string DYN1, string DYN2)
        {
            // Stays false unless the FO_CHECKIN insert runs and affects a row, so a missing
            // reservation quietly yields false.
            bool blnRes = false;
            try
            {
                SqlDataReader sdr = null;
                string add1 = "", add2 = "", add3 = "", place = "", pin_cd = "", tel = "", mob = "", email = "", guest_nm = "", guest_para_id = "", guest_nm_cap = "", guest_title_id = "", guest_desg_id = "", guest_id = "", country_id = "", country_res_id = "";
                DataTable dt22 = new DataTable(); DataTable dt = new DataTable();
                double pax_no = 0;
                int gst_no = 0, blk_adult_no = 0, extra_adult_no = 0, extra_child_no = 0;
                int c3_ind = 0, j1_ind = 0, ee_ind = 0, r11_ind = 0, f1_ind = 0, extra_units = 0, decl_tariff_ind = 0, d2_ind = 0, decl_tariff_amt = 0;
                double tariff = 0, bed_tariff = 0, buffet = 0, extra_adult_forn = 0, extra_child_forn = 0;
                int d_ind = 0; string e22_ind = "", na_pos_post_ind = "";

                string strq1 = "";
                // Clears whatever the shared command still holds, then binds the three parameters
                // that every later statement refers to by name; a null compId, ResNo or RegNo is
                // bound as an empty string rather than a null value.
                scmd.Parameters.Clear();
                scmd.Parameters.AddWithValue("@CompId", compId ?? "");
                scmd.Parameters.AddWithValue("@ResNo", ResNo ?? "");
                scmd.Parameters.AddWithValue("@RegNo", RegNo ?? "");
                // FO_CONT supplies the switches that steer the rest of the method; ISNULL turns
                // missing values into 0, and when the company has no row all six stay 0.
                strq1 = "SELECT ISNULL(C3_IND,0) AS C3_IND,ISNULL(J1_IND,0) AS J1_IND,ISNULL(EE_IND,0) AS EE_IND, ISNULL(R11_IND,0) AS R11_IND,ISNULL(F1_IND,0) AS F1_IND,ISNULL(DD_IND,0) AS DD_IND FROM FO_CONT WHERE   COMPANY_ID = @CompId";
                DataTable dt48 = new DataTable();
                scmd.CommandText = strq1;
                sdr = scmd.ExecuteReader();
                dt48.Load(sdr);
                sdr.Close();
                sdr.Dispose();
                sdr = null;

                if (dt48 != null && dt48.Rows.Count > 0)
                {
                    // Only the first returned row is read; Convert.ToInt32 throws on any
                    // non-numeric text, which ends the method through the catch.
                    c3_ind = Convert.ToInt32(dt48.Rows[0]["C3_IND"].ToString().Trim());
                    j1_ind = Convert.ToInt32(dt48.Rows[0]["J1_IND"].ToString().Trim());
                    ee_ind = Convert.ToInt32(dt48.Rows[0]["EE_IND"].ToString().Trim());
                    r11_ind = Convert.ToInt32(dt48.Rows[0]["R11_IND"].ToString().Trim());
                    f1_ind = Convert.ToInt32(dt48.Rows[0]["F1_IND"].ToString().Trim());
                    decl_tariff_ind = Convert.ToInt32(dt48.Rows[0]["DD_IND"].ToString().Trim());
                }

                // D21_ind is not a local, so when fo_control has no row for the company it keeps
                // whatever value it already held. E22_IND and NA_POS_POST_IND are kept as strings
                // and compared with "1" later.
                strq1 = "select isnull( D21_IND,0) as D21_ID,* from fo_control where COMPANY_ID=@CompId";
                DataTable dt34 = new DataTable();
                scmd.CommandText = strq1;
                sdr = scmd.ExecuteReader();
                dt34.Load(sdr);
                sdr.Close();
                sdr.Dispose();
                sdr = null;
                if (dt34 != null && dt34.Rows.Count > 0)
                {
                    D21_ind = Convert.ToInt32(dt34.Rows[0]["D21_ID"].ToString().Trim());
                    e22_ind = dt34.Rows[0]["E22_IND"].ToString().Trim();
                    na_pos_post_ind = dt34.Rows[0]["NA_POS_POST_IND"].ToString().Trim();
                }

                // D_IND decides how the guest name is composed from C2_N1 and C2_N2 further down;
                // 0 or no row keeps GUEST1_NM as stored.
                strq1 = "SELECT ISNULL(D_IND,0) AS D_IND FROM MST_COMPANY WHERE COMPANY_ID = @CompId";
                DataTable dt49 = new DataTable();
                scmd.CommandText = strq1;
                sdr = scmd.ExecuteReader();
                dt49.Load(sdr);
                sdr.Close();
                sdr.Dispose();
                sdr = null;

                if (dt49 != null && dt49.Rows.Count > 0)
                {
                    d_ind = Convert.ToInt32(dt49.Rows[0]["D_IND"].ToString().Trim());
                }
                // Dates come back as style 101 strings (mm/dd/yyyy) and date-times as style 101
                // plus style 108 (hh:mi:ss), so they can be joined with separate time strings when
                // building the insert values.
                strq1 = "SELECT CONVERT(VARCHAR,DOB,101) AS GDOB, CONVERT(VARCHAR,ARRIVAL_DT,101) AS ADT,CONVERT(VARCHAR,DEPARTURE_DT,101) AS DDT,CONVERT(VARCHAR,REV_UPD,101)  + ' ' + CONVERT(VARCHAR,REV_UPD,108) AS REVUDT, CONVERT(varchar,AT1_DT,101) + ' ' + CONVERT(varchar,AT1_DT,108) AS AT1DT,CONVERT(varchar,AT2_DT,101) + ' ' + CONVERT(varchar,AT2_DT,108) AS AT2DT, * FROM FO_RESERVE WHERE COMPANY_ID = @CompId AND RESERVE_NO = @ResNo";
                dt = new DataTable();
                scmd.CommandText = strq1;

                sdr = scmd.ExecuteReader();
                dt.Load(sdr);
                sdr.Close();
                sdr.Dispose();
                sdr = null;
                string regn_ty = "", room_ty = "", block_sno = "", arr = "", dep = "";
                string arr_tm = "", dep_tm = "", rate_typ = "";
                string room_no = "", plan_id = "", tariff_occup_for = "";
                string room_no1 = "", guest_type_id = "", guest_status_id = "", resv_mode_id = "", bill_inst_id = "", busin_source_id = "", market_segment_id = "";
                string forn_currency_id = "", trv_agent_id = "", GdOB = "", conv_rate = "", lang_id = "", disc_ty_id = "", gend_id = "", left_guest = "", party_nm = "";
                string c_add1 = "", c_add2 = "", c_add3 = "", c_place = "", c_pin_cd = "", c_tel = "", d2_no = "", g1_id = "", rem1 = "", checkout_it = "";
                string ps_nar = "", loc_contact = "", p1_nm = "", perm_add3 = "";
                double temp_forn_tariff_amt = 0, tariff_forn = 0, tariff_amt = 0, plan_amt = 0, plan_amt_forn = 0, b_amt = 0, b_amt_forn = 0;
                double tariff_for = 0, tariff_disc_amt = 0, tariff_disc_per = 0, plan_disc_amt = 0, plan_disc_per = 0, payment_mode_id = 0;
                int a4_ind = 0, check_in_pax = 0;
                int ch1_0 = 0, ch_2 = 0, ch_3 = 0; double extra_units_frn = 0;
                a4_ind = 0; check_in_pax = 0; ch1_0 = 0; ch_2 = 0; ch_3 = 0; extra_units_frn = 0;

                // Everything that writes data sits inside this check, so an unknown reservation
                // number skips both inserts and the method returns false.
                if (dt != null && dt.Rows.Count > 0)
                {

                    room_ty = dt.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                    rate_typ = dt.Rows[0]["RATE_TY_ID"].ToString().Trim();
                    room_no1 = dt.Rows[0]["R_NO"].ToString().Trim();
                    block_sno = dt.Rows[0]["BLOCK_SNO"].ToString().Trim();
                    arr = dt.Rows[0]["ADT"].ToString().Trim();
                    dep = dt.Rows[0]["DDT"].ToString().Trim();
                    arr_tm = dt.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                    dep_tm = dt.Rows[0]["DEPARTURE_TM"].ToString().Trim();

                    // DBNull columns turn into empty strings through ToString, so each guard keeps
                    // the default 0 instead of letting Convert throw.
                    if (dt.Rows[0]["A4_IND"].ToString().Trim() != "") a4_ind = Convert.ToInt32(dt.Rows[0]["A4_IND"].ToString().Trim());
                    if (dt.Rows[0]["CHECK_IN_PAX"].ToString().Trim() != "") check_in_pax = Convert.ToInt32(dt.Rows[0]["CHECK_IN_PAX"].ToString().Trim());

                    plan_id = dt.Rows[0]["PLAN_ID"].ToString().Trim();
                    tariff_occup_for = dt.Rows[0]["TARIFF"].ToString().Trim();
                    // The first child count comes from the caller's Child argument, while ch_2 and
                    // ch_3 come from the reservation row; a null Child passes this test and
                    // Convert.ToInt32 turns it into 0.
                    if (Child != "") ch1_0 = Convert.ToInt32(Child);
                    if (dt.Rows[0]["CH_2"].ToString().Trim() != "") ch_2 = Convert.ToInt32(dt.Rows[0]["CH_2"].ToString().Trim());
                    if (dt.Rows[0]["CH_3"].ToString().Trim() != "") ch_3 = Convert.ToInt32(dt.Rows[0]["CH_3"].ToString().Trim());
                  
                    // gst_no is the number of comma-separated entries in GstId; an empty GstId
                    // still gives 1, since Split returns one empty element.
                    string[] getArr = GstId.Split(new char[] { ',' });
                    gst_no = getArr.Length;
                    string str = gst_no.ToString();
                    gst_no = Convert.ToInt32(str);
                    guest_title_id = dt.Rows[0]["GUEST1_TITLE_ID"].ToString().Trim();
                    guest_nm = dt.Rows[0]["GUEST1_NM"].ToString().Trim();
                    guest_nm_cap = guest_nm;
                    guest_para_id = dt.Rows[0]["C2_N1"].ToString().Trim();
                    perm_add3 = dt.Rows[0]["C2_N2"].ToString().Trim();
                    guest_id = dt.Rows[0]["GUEST_ID"].ToString().Trim();
                    guest_desg_id = dt.Rows[0]["GUEST_DESIG_ID"].ToString().Trim();
                    // With D_IND 1 and C2_N2 "B", C2_N1 "A" the name becomes "B, A"; with D_IND 2
                    // it becomes "A B".
                    if (d_ind == 1)
                        guest_nm = perm_add3 + ", " + guest_para_id;
                    else if (d_ind == 2)
                        guest_nm = guest_para_id + " " + perm_add3;
                    // Whatever form the name takes, it is cut to its first 40 characters; guest_nm
                    // and guest_nm_cap end up equal either way.
                    int itp = guest_nm.Length;
                    if (itp > 40)
                    {
                        guest_nm_cap = guest_nm.Substring(0, 40);
                        guest_nm = guest_nm_cap;
                    }
                    else
                    {
                        guest_nm_cap = guest_nm;
                    }
                    left_guest = dt.Rows[0]["GUEST_PARTY_ID"].ToString().Trim();
                    party_nm = dt.Rows[0]["GUEST_PARTY_NM"].ToString().Trim();
                    guest_status_id = dt.Rows[0]["GUEST_STATUS_ID"].ToString().Trim();
                    add1 = dt.Rows[0]["ADD1"].ToString().Trim();
                    add2 = dt.Rows[0]["ADD2"].ToString().Trim();
                    add3 = dt.Rows[0]["ADD3"].ToString().Trim();
                    place = dt.Rows[0]["PLACE"].ToString().Trim();
                    pin_cd = dt.Rows[0]["PIN_CD"].ToString().Trim();
                    country_id = dt.Rows[0]["COUNTRY_ID"].ToString().Trim();
                    country_res_id = dt.Rows[0]["CNTRY_RES_ID"].ToString().Trim();
                    tel = dt.Rows[0]["TEL"].ToString().Trim();
                   
                    email = dt.Rows[0]["EMAIL"].ToString().Trim();
                    mob = dt.Rows[0]["MOBILE"].ToString().Trim();
                    market_segment_id = dt.Rows[0]["MARK_SEGMNT_ID"].ToString().Trim();
                    busin_source_id = dt.Rows[0]["BUSIN_SOURCE_ID"].ToString().Trim();
                    bill_inst_id = dt.Rows[0]["BILL_INST_ID"].ToString().Trim();
                    guest_type_id = dt.Rows[0]["GUEST_TY_ID"].ToString().Trim();
                    resv_mode_id = dt.Rows[0]["RESV_MODE_ID"].ToString().Trim();

                    // D2_IND is read again inside the reservation branch and only feeds the two
                    // tariff lookups below.
                    string strq32 = "select ISNULL(D2_IND,0) AS D2_IND from FO_CONT Where Company_Id = @CompId";
                    DataTable dt32 = new DataTable();
                    scmd.CommandText = strq32;
                    sdr = scmd.ExecuteReader();
                    dt32.Load(sdr);
                    sdr.Close();
                    sdr.Dispose();
                    sdr = null;
                    if (dt32 != null && dt32.Rows.Count > 0)
                    {
                        d2_ind = Convert.ToInt32(dt32.Rows[0]["D2_IND"].ToString().Trim());
                    }

                    // @RateTyId joins the shared parameter set and stays bound for the rest of the
                    // method.
                    scmd.Parameters.AddWithValue("@RateTyId", rate_typ.Trim());
                    strq32 = "Select ISNULL(RATE_CAT,'') AS RATE_CAT From FO_ROOM_RATE_TYPE Where Company_Id = @CompId And Rate_Ty_Id = @RateTyId";
                    scmd.CommandText = strq32;
                    // RATE_CAT becomes an empty string through ISNULL when the column is null, but
                    // the cast yields null when no rate type row matches at all.
                    string rate_category = (string)scmd.ExecuteScalar();

                    // When DD_IND is 1 the declared tariff is computed from REGN_ID if the
                    // reservation has one, otherwise from its room type, using today's date from
                    // GetCurDt.
                    if (decl_tariff_ind == 1)
                    {
                        if (dt.Rows[0]["REGN_ID"].ToString().Trim() != "")
                            temp_forn_tariff_amt = fnSetDecalreTariffFor(dt.Rows[0]["REGN_ID"].ToString().Trim(), rate_typ, dt.Rows[0]["CURRENCY_ID"].ToString().Trim(), GetCurDt(), d2_ind);
                        else
                            temp_forn_tariff_amt = fnSetDecalreTariffFor(room_ty, rate_typ, dt.Rows[0]["CURRENCY_ID"].ToString().Trim(), GetCurDt(), d2_ind);
                    }

                    //GET Default Rate Order Tariff
                    if (dt.Rows[0]["CURRENCY_ID"].ToString().Trim() != "")
                    {
                        // Runs only when the reservation has a currency. temp_forn_tariff_amt,
                        // extra_units and decl_tariff_amt are passed by ref, so this call can
                        // replace the declared tariff from the step above and supplies the
                        // extra_units used to split adults and children.
                        fnGetDefaultRackRateTrf(room_ty, cntGst, ref temp_forn_tariff_amt, ref extra_units, dt.Rows[0]["CURRENCY_ID"].ToString().Trim(), rate_typ, "", ref decl_tariff_amt, dt.Rows[0]["REGN_ID"].ToString().Trim(), d2_ind, rate_category, arr, dep, 0);
                        // Binds @CompId, @ResNo and @RegNo again on the shared command before the
                        // later statements that name them.
                        scmd.Parameters.AddWithValue("@CompId", compId ?? "");
                        scmd.Parameters.AddWithValue("@ResNo", ResNo ?? "");
                        scmd.Parameters.AddWithValue("@RegNo", RegNo ?? "");
                    }

                    // Each numeric reservation column is converted only when non-empty, so null
                    // amounts stay 0 in the insert instead of throwing.
                    if (dt.Rows[0]["TARIFF"].ToString().Trim() != "") tariff = Convert.ToDouble(dt.Rows[0]["TARIFF"].ToString().Trim());
                    if (dt.Rows[0]["TARIFF_OCCUP_FOR"].ToString().Trim() != "") tariff_for = Convert.ToDouble(dt.Rows[0]["TARIFF_OCCUP_FOR"].ToString().Trim());
                    if (dt.Rows[0]["TARIFF_DISC_AMT"].ToString().Trim() != "") tariff_disc_amt = Convert.ToDouble(dt.Rows[0]["TARIFF_DISC_AMT"].ToString().Trim());
                    if (dt.Rows[0]["TARIFF_DISC_PER"].ToString().Trim() != "") tariff_disc_per = Convert.ToDouble(dt.Rows[0]["TARIFF_DISC_PER"].ToString().Trim());
                    plan_id = dt.Rows[0]["PLAN_ID"].ToString().Trim();
                    if (dt.Rows[0]["PLAN_AMT"].ToString().Trim() != "") plan_amt = Convert.ToDouble(dt.Rows[0]["PLAN_AMT"].ToString().Trim());
                    if (dt.Rows[0]["PLAN_AMT_FORN"].ToString().Trim() != "") plan_amt_forn = Convert.ToDouble(dt.Rows[0]["PLAN_AMT_FORN"].ToString().Trim());
                    if (dt.Rows[0]["PLAN_DISC_AMT"].ToString().Trim() != "") plan_disc_amt = Convert.ToDouble(dt.Rows[0]["PLAN_DISC_AMT"].ToString().Trim());
                    if (dt.Rows[0]["PLAN_DISC_PER"].ToString().Trim() != "") plan_disc_per = Convert.ToDouble(dt.Rows[0]["PLAN_DISC_PER"].ToString().Trim());
                    if (dt.Rows[0]["B_AMT"].ToString().Trim() != "") b_amt = Convert.ToDouble(dt.Rows[0]["B_AMT"].ToString().Trim());
                    if (dt.Rows[0]["TARIFF_FORN"].ToString().Trim() != "") tariff_forn = Convert.ToDouble(dt.Rows[0]["TARIFF_FORN"].ToString().Trim());
                    if (dt.Rows[0]["EXTRA_ADULT_FORN"].ToString().Trim() != "") extra_adult_forn = Convert.ToDouble(dt.Rows[0]["EXTRA_ADULT_FORN"].ToString().Trim());
                    if (dt.Rows[0]["EXTRA_CHILD_FORN"].ToString().Trim() != "") extra_child_forn = Convert.ToDouble(dt.Rows[0]["EXTRA_CHILD_FORN"].ToString().Trim());
                    forn_currency_id = dt.Rows[0]["CURRENCY_ID"].ToString().Trim();
                    trv_agent_id = dt.Rows[0]["TRV_AGENT_ID"].ToString().Trim();
                    conv_rate = dt.Rows[0]["CONV_RATE"].ToString().Trim();
                    lang_id = dt.Rows[0]["LANG_ID"].ToString().Trim();
                    disc_ty_id = dt.Rows[0]["DISC_TY_ID"].ToString().Trim();
                    gend_id = dt.Rows[0]["GEND_ID"].ToString().Trim();

                    c_add1 = dt.Rows[0]["CADD1"].ToString().Trim();
                    c_add2 = dt.Rows[0]["CADD2"].ToString().Trim();
                    c_add3 = dt.Rows[0]["CADD3"].ToString().Trim();
                    c_place = dt.Rows[0]["CPLACE"].ToString().Trim();
                    c_pin_cd = dt.Rows[0]["CPIN_CD"].ToString().Trim();
                    c_tel = dt.Rows[0]["CTEL"].ToString().Trim();

                    GdOB = dt.Rows[0]["GDOB"].ToString().Trim();
                    d2_no = dt.Rows[0]["D2_NO"].ToString().Trim();
                    g1_id = dt.Rows[0]["G1_ID"].ToString().Trim();
                    checkout_it = dt.Rows[0]["REM2"].ToString().Trim();
                    ps_nar = dt.Rows[0]["PS_NAR"].ToString().Trim();
                    rem1 = dt.Rows[0]["REM1"].ToString().Trim();
                    p1_nm = dt.Rows[0]["O_NM"].ToString().Trim();

                    // tot_child adds the caller's child count to the reservation's CH_2 and CH_3.
                    int tot_child = 0, adult_bal = 0;
                    tot_child = ch1_0 + ch_2 + ch_3;
                    // When the tariff lookup gave no positive extra_units, the fallback depends on
                    // D21_ind. With any positive cntGst it becomes 6 when D21_ind is 1, and 4
                    // otherwise. A zero or negative cntGst is copied as is.
                    if (extra_units <= 0)
                    {
                        if (D21_ind == 1)
                        {
                            if (cntGst > 0)
                                extra_units = 6;
                            else
                                extra_units = cntGst;
                        }
                        else
                        {
                            if (cntGst > 0)
                                extra_units = 4;
                            else
                                extra_units = cntGst;
                        }
                    }
                    // Adults beyond extra_units are extras, and a shortfall of adults absorbs
                    // children. With cntAdult 5, tot_child 2 and extra_units 4, adult_bal is 1,
                    // giving 1 extra adult and 2 extra children. With cntAdult 2, tot_child 1 and
                    // extra_units 4, adult_bal is -2, giving 0 extra adults and 1 - 2 = -1 extra
                    // children, which is raised to 0 before insert.
                    if (cntAdult != 0 || tot_child != 0)
                    {
                        adult_bal = cntAdult - extra_units;
                        if (adult_bal < 0)
                        {
                            extra_child_no = tot_child - (adult_bal * -1);
                            extra_adult_no = 0;
                        }
                        else
                        {
                            extra_child_no = tot_child;
                            extra_adult_no = adult_bal;
                        }
                    }
                    if (extra_adult_no > 0 || extra_child_no > 0)
                    {
                        if ((cntAdult + tot_child) != (extra_units + extra_adult_no + extra_child_no))
                        {
                            if (extra_units <= 0)
                            {
                                if (D21_ind == 1)
                                {
                                    if (cntGst > 6)
                                        extra_units = 6;
                                    else
                                        extra_units = cntGst;
                                }
                                else
                                {
                                    if (cntGst > 4)
                                        extra_units = 4;
                                    else
                                        extra_units = cntGst;
                                }
                            }
                            adult_bal = cntAdult - extra_units;
                            if (adult_bal < 0)
                            {
                                extra_child_no = tot_child - (adult_bal * -1);
                                extra_adult_no = 0;
                            }
                            else
                            {
                                extra_child_no = tot_child;
                                extra_adult_no = adult_bal;
                            }
                        }
                    }
                    // CH_2 and CH_3 children are taken out of the extra child count, each only
                    // when the count is at least that large. With 3 extra children, ch_2 1 and
                    // ch_3 1 the result is 1; with 1 extra child and ch_2 2 it stays 1.
                    if (ch_2 > 0 && extra_child_no >= ch_2)
                        extra_child_no = extra_child_no - ch_2;
                    if (ch_3 > 0 && extra_child_no >= ch_3)
                        extra_child_no = extra_child_no - ch_3;
                    // Keys are FO_CHECKIN column names handed to wInsertQry; Hashtable.Add throws
                    // on a repeated key, so each column may be added only once.
                    Hashtable htInnhist = new Hashtable();
                    htInnhist.Add("COMPANY_ID", compId);
                    htInnhist.Add("Reg_No", RegNo);
                    htInnhist.Add("Reserve_No", ResNo);
                    htInnhist.Add("R_No", room_no1);
                    htInnhist.Add("status_ind", 1);
                    htInnhist.Add("Room_Ty_Id", room_ty);
                    htInnhist.Add("Rate_Ty_Id", rate_typ);
                    htInnhist.Add("Room_No", vGRoom);
                    // The arrival date comes from the reservation but the time from the caller's
                    // ArrTm, while the departure uses both parts from the reservation.
                    htInnhist.Add("Arrival_Dt", arr + " " + ArrTm);
                    htInnhist.Add("Arrival_Tm", ArrTm);
                    htInnhist.Add("Departure_Dt", dep + " " + dep_tm);
                    htInnhist.Add("Departure_Tm", dep_tm);
                    htInnhist.Add("Pax", cntGst);
                    htInnhist.Add("Adult", cntAdult);
                    // Child is stored without CH_2 and CH_3, which leaves just the caller's Child
                    // value.
                    htInnhist.Add("Child", (tot_child - (ch_2 + ch_3)));

                    // The bar posting runs before the FO_CHECKIN insert and is not undone here if
                    // the insert or a later step fails.
                    if (na_pos_post_ind.Trim() == "1" && e22_ind.Trim() == "1")
                        PrcUpdateBarPost(compId, RegNo, USERID);

                    // c3_ind 2 stores ch_2 only, 3 stores ch_2 and ch_3; other values leave both
                    // columns out of the insert.
                    if (c3_ind == 2 || c3_ind == 3)
                        htInnhist.Add("ch_2", ch_2);
                    if (c3_ind == 3)
                        htInnhist.Add("ch_3", ch_3);
                    // B3_Ind is always present as a key, holding a4_ind only when j1_ind is 1 and
                    // A4_IND is positive, and null otherwise.
                    if (j1_ind == 1 && a4_ind > 0)
                        htInnhist.Add("B3_Ind", a4_ind);
                    else
                        htInnhist.Add("B3_Ind", null);

                    htInnhist.Add("Guest_Id", guest_id);
                    htInnhist.Add("Guest1_Title_Id", guest_title_id);
                    htInnhist.Add("Guest1_NM", guest_nm);
                    // The name parts are stored only when D_IND 1 or 2 used them to compose
                    // Guest1_NM.
                    if (d_ind == 1 || d_ind == 2)
                    {
                        htInnhist.Add("C2_N1", guest_para_id);
                        htInnhist.Add("C2_N2", perm_add3);
                    }
                    htInnhist.Add("Guest1_Desig_Id", guest_desg_id);
                    htInnhist.Add("Party_Id", left_guest);
                    htInnhist.Add("Party_Nm", party_nm);
                    htInnhist.Add("Guest_Status_Id", guest_status_id);

                    htInnhist.Add("Add1", add1);
                    htInnhist.Add("Add2", add2);
                    htInnhist.Add("Add3", add3);
                    htInnhist.Add("Place", place);
                    htInnhist.Add("Pin_Cd", pin_cd);
                    htInnhist.Add("Mobile", mob);
                    htInnhist.Add("Tel", tel);
                    htInnhist.Add("Email", email);
                    // Country_Id and Resv_Mode_Id are left out when empty, so the insert omits
                    // those columns instead of writing empty strings.
                    if (country_id != "")
                        htInnhist.Add("Country_Id", country_id);
                    htInnhist.Add("CNTRY_RES_ID", country_res_id);
                    htInnhist.Add("Busin_Source_Id", busin_source_id);
                    htInnhist.Add("Mark_Segment_Id", market_segment_id);
                    htInnhist.Add("Scanty_Bag_Ind", 0);
                    htInnhist.Add("Bill_Inst_Id", bill_inst_id);
                    htInnhist.Add("Guest_Ty_Id", guest_type_id);
                    if (resv_mode_id != "")
                        htInnhist.Add("Resv_Mode_Id", resv_mode_id);
                    // The earlier split can leave a negative count (see the cntAdult 2 example
                    // above); both are raised to 0 before being stored as counts and as charge
                    // counts.
                    if (extra_child_no < 0)
                        extra_child_no = 0;
                    if (extra_adult_no < 0)
                        extra_adult_no = 0;
                    htInnhist.Add("Extra_Adult_Nos", extra_adult_no);
                    htInnhist.Add("Extra_Child_Nos", extra_child_no);
                    htInnhist.Add("Extra_Adult_Chr_No", extra_adult_no);
                    htInnhist.Add("Extra_Child_Chr_No", extra_child_no);
                    htInnhist.Add("Tariff", tariff);
                    if (dt.Rows[0]["TARIFF_OCCUP_FOR"].ToString().Trim() != "")
                        htInnhist.Add("Tariff_Occup_For", dt.Rows[0]["TARIFF_OCCUP_FOR"].ToString().Trim());
                    htInnhist.Add("Tariff_Disc_Per", tariff_disc_per);
                    htInnhist.Add("Tariff_Disc_Amt", tariff_disc_amt);
                    htInnhist.Add("Plan_Id", plan_id);
                    htInnhist.Add("Plan_Amt", plan_amt);
                    htInnhist.Add("PLAN_AMT_FORN", plan_amt_forn);
                    htInnhist.Add("PLAN_DISC_AMT", plan_disc_amt);
                    htInnhist.Add("PLAN_DISC_PER", plan_disc_per);
                    htInnhist.Add("CURRENCY_ID", forn_currency_id);
                    htInnhist.Add("CONV_RATE", conv_rate);
                    htInnhist.Add("TARIFF_FORN", tariff_forn);
                    htInnhist.Add("EXTRA_ADULT_FORN", extra_adult_forn);
                    htInnhist.Add("EXTRA_CHILD_FORN", extra_child_forn);
                    htInnhist.Add("TRV_AGENT_ID", trv_agent_id);
                    htInnhist.Add("LANG_ID", lang_id);
                    htInnhist.Add("DISC_TY_ID", disc_ty_id);
                    htInnhist.Add("GEND_ID", gend_id);
                    htInnhist.Add("DOB", GdOB);
                    htInnhist.Add("B_AMT", b_amt);
                    // Tariff_Chr_Dt uses the reservation's arrival date and time, and Plan_Chr_Dt
                    // its departure date and time.
                    htInnhist.Add("Tariff_Chr_Dt", arr + " " + arr_tm);
                    htInnhist.Add("Plan_Chr_Dt", dep + " " + dep_tm);
                    htInnhist.Add("Stnd_Plan_Ind", 0);
                    htInnhist.Add("CADD1", c_add1);
                    htInnhist.Add("CADD2", c_add2);
                    htInnhist.Add("CADD3", c_add3);
                    htInnhist.Add("CPLACE", c_place);
                    htInnhist.Add("CPIN_CD", c_pin_cd);
                    htInnhist.Add("CTEL", c_tel);
                    htInnhist.Add("D2_NO", d2_no);
                    htInnhist.Add("G1_ID", g1_id);
                    htInnhist.Add("CHECKOUT_INST", checkout_it);
                    htInnhist.Add("PS_NAR", ps_nar);
                    htInnhist.Add("REM1", rem1);
                    htInnhist.Add("P1_NM", p1_nm);
                    htInnhist.Add("LOC_CONTACT", loc_contact);
                    htInnhist.Add("SALE_P_ID", dt.Rows[0]["SALE_P_ID"].ToString().Trim());
                    htInnhist.Add("BS", dt.Rows[0]["BS"].ToString().Trim());
                    htInnhist.Add("L_NO", dt.Rows[0]["L_NO"].ToString().Trim());
                    htInnhist.Add("PL_C", dt.Rows[0]["PL_C"].ToString().Trim());
                    htInnhist.Add("PL_C_F", dt.Rows[0]["PL_C_F"].ToString().Trim());
                    htInnhist.Add("L_TY", dt.Rows[0]["L_TY"].ToString().Trim());
                    htInnhist.Add("L_N", dt.Rows[0]["L_N"].ToString().Trim());
                    htInnhist.Add("C1_ID", dt.Rows[0]["C1_ID"].ToString().Trim());
                    htInnhist.Add("C2_ID", dt.Rows[0]["C2_ID"].ToString().Trim());
                    htInnhist.Add("C3_ID", dt.Rows[0]["C3_ID"].ToString().Trim());
                    htInnhist.Add("C4_ID", dt.Rows[0]["C4_ID"].ToString().Trim());
                    htInnhist.Add("C5_ID", dt.Rows[0]["C5_ID"].ToString().Trim());
                    htInnhist.Add("C6_ID", dt.Rows[0]["C6_ID"].ToString().Trim());
                    htInnhist.Add("C7_ID", dt.Rows[0]["C7_ID"].ToString().Trim());
                    htInnhist.Add("C8_ID", dt.Rows[0]["C8_ID"].ToString().Trim());
                    htInnhist.Add("C9_N", dt.Rows[0]["C9_N"].ToString().Trim());
                    htInnhist.Add("C10_N1", dt.Rows[0]["C10_N1"].ToString().Trim());
                    htInnhist.Add("C10_N2", dt.Rows[0]["C10_N2"].ToString().Trim());
                    htInnhist.Add("A2_RM", dt.Rows[0]["A2_RM"].ToString().Trim());
                    htInnhist.Add("B2_ID", dt.Rows[0]["B2_ID"].ToString().Trim());
                    htInnhist.Add("E2_NM", dt.Rows[0]["E2_NM"].ToString().Trim());
                    htInnhist.Add("I2_NM", dt.Rows[0]["I2_NM"].ToString().Trim());
                    htInnhist.Add("L_IND", dt.Rows[0]["L_IND"].ToString().Trim());
                    htInnhist.Add("M_IND", dt.Rows[0]["M_IND"].ToString().Trim());
                    htInnhist.Add("N_NM", dt.Rows[0]["N_NM"].ToString().Trim());
                    htInnhist.Add("AT_NO", dt.Rows[0]["AT_NO"].ToString().Trim());
                    htInnhist.Add("AT1_DT", dt.Rows[0]["AT1DT"].ToString().Trim());
                    htInnhist.Add("AT2_DT", dt.Rows[0]["AT2DT"].ToString().Trim());
                    htInnhist.Add("O_NM", dt.Rows[0]["O_NM"].ToString().Trim());
                    htInnhist.Add("SH_IND", dt.Rows[0]["SH_IND"].ToString().Trim());
                    htInnhist.Add("A3_ID", dt.Rows[0]["A3_ID"].ToString().Trim());
                    htInnhist.Add("A3_NO", dt.Rows[0]["A3_NO"].ToString().Trim());
                    htInnhist.Add("A3_1", dt.Rows[0]["A3_1"].ToString().Trim());
                    htInnhist.Add("A3_2", dt.Rows[0]["A3_2"].ToString().Trim());
                    htInnhist.Add("A3_3", dt.Rows[0]["A3_3"].ToString().Trim());
                    htInnhist.Add("A3_4", dt.Rows[0]["A3_4"].ToString().Trim());
                    htInnhist.Add("PAYMENT_MODE_ID", dt.Rows[0]["PAYMENT_MODE_ID"].ToString().Trim());
                    htInnhist.Add("B1_ID", dt.Rows[0]["B1_ID"].ToString().Trim());
                    htInnhist.Add("G11_ID", dt.Rows[0]["G11_ID"].ToString().Trim());
                    htInnhist.Add("VISIT_ID", dt.Rows[0]["H1_ID"].ToString().Trim());
                    htInnhist.Add("I1_ID", dt.Rows[0]["I1_ID"].ToString().Trim());
                    htInnhist.Add("PK_I", dt.Rows[0]["PK_I"].ToString().Trim());
                    htInnhist.Add("ST", dt.Rows[0]["ST"].ToString().Trim());
                    htInnhist.Add("REVENUE", dt.Rows[0]["REVENUE"].ToString().Trim());
                    htInnhist.Add("PKG_REV", dt.Rows[0]["PKG_REV"].ToString().Trim());
                    htInnhist.Add("EXT_REV", dt.Rows[0]["EXT_REV"].ToString().Trim());
                    htInnhist.Add("S1D_ID", dt.Rows[0]["S1D_ID"].ToString().Trim());
                    htInnhist.Add("T_Id", dt.Rows[0]["T_Id"].ToString().Trim());
                    // Extra adult and child charges, the upgrade room type from REGN_ID and
                    // DISC_LIQR are added only when the reservation holds a non-empty value.
                    if (dt.Rows[0]["Extra_adl_Chr"].ToString().Trim() != "")
                        htInnhist.Add("Extra_Adult_Chr", dt.Rows[0]["Extra_adl_Chr"].ToString().Trim());
                    if (dt.Rows[0]["Extra_child_chr"].ToString().Trim() != "")
                        htInnhist.Add("Extra_Child_Chr", dt.Rows[0]["Extra_child_chr"].ToString().Trim());

                    if (dt.Rows[0]["REGN_ID"].ToString().Trim() != "")
                        htInnhist.Add("UPGRADE_ROOM_TY_ID", dt.Rows[0]["REGN_ID"].ToString().Trim());
                    if (dt.Rows[0]["DISC_LIQR"].ToString().Trim() != "")
                        htInnhist.Add("DISC_LIQR", dt.Rows[0]["DISC_LIQR"].ToString().Trim());
                    // DISC_FOOD is copied only when F1_IND is 1 and the reservation holds a value.
                    if (f1_ind == 1)
                    {
                        if (dt.Rows[0]["DISC_FOOD"].ToString().Trim() != "")
                            htInnhist.Add("DISC_FOOD", dt.Rows[0]["DISC_FOOD"].ToString().Trim());
                    }
                    htInnhist.Add("CheckIn_By", USERID);
                    htInnhist.Add("Update_By", USERID);
                    // DATEDIFF in seconds between the arrival date and today, both cut to the day
                    // through style 101 strings; the result is "0" only when arrival is today.
                    strq1 = " SELECT DATEDIFF(S, CONVERT(VARCHAR, ARRIVAL_DT,101), CONVERT(VARCHAR, GETDATE(), 101) ) AS CURRDATE FROM FO_RESERVE WHERE COMPANY_ID = @CompId AND RESERVE_NO = @ResNo ";
                    DataTable dt20 = new DataTable();

                    scmd.CommandText = strq1;
                    sdr = scmd.ExecuteReader();
                    dt20.Load(sdr);
                    sdr.Close();
                    sdr.Dispose();
                    sdr = null;


                    if (dt20.Rows.Count > 0)
                    {
                        // Arriving on the reserved day keeps the reserved date with the caller's
                        // ArrTm as AA_DT; any other day, or no row, uses GetCurDt.
                        if (dt20.Rows[0]["CURRDATE"].ToString().Trim() == "0")
                            htInnhist.Add("AA_DT", arr + " " + ArrTm);
                        else
                            htInnhist.Add("AA_DT", GetCurDt());
                    }
                    else
                    {
                        htInnhist.Add("AA_DT", GetCurDt());
                    }
                    htInnhist.Add("Update_Dt", GetCurDt());


                    // ReqId is a member of the class, not a parameter. "AND" stores WRK_TY 3 with
                    // the name GetDeviceName derives from SysNm, and anything else stores SysNm as
                    // given with WRK_TY 4.
                    if (ReqId == "AND")
                    {
                        htInnhist.Add("WRK_TY", "3");
                        htInnhist.Add("WRK_ST_NM", GetDeviceName(SysNm, "Y"));
                    }
                    else
                    {
                        htInnhist.Add("WRK_ST_NM", SysNm);
                        htInnhist.Add("WRK_TY", "4");
                    }
                    // W_IND is set only for the "WC" and "WCN" request sources; for other sources
                    // the column is left out.
                    if (ReqFrm == "WC" || ReqFrm == "WCN")
                        htInnhist.Add("W_IND", 1);
                    // The tariff from the lookups is stored under this key only when it is
                    // non-zero.
                    if (temp_forn_tariff_amt != 0)
                        htInnhist.Add("#TAX_APPL_TARIFF", temp_forn_tariff_amt);

                    // DYN1 and DYN2 are optional and skipped when null or blank.
                    if (DYN1 != null && DYN1.Trim() != "")
                        htInnhist.Add("DYN1", DYN1);
                    if (DYN2 != null && DYN2.Trim() != "")
                        htInnhist.Add("DYN2", DYN2);
                    //-----------Advance Amount ------------
                    strq32 = "SELECT ISNULL(Z22_AMT,0) AS Z22_AMT FROM FO_CONTROL WHERE COMPANY_ID = @CompId";
                    DataTable dt16 = new DataTable();
                    scmd.CommandText = strq32;
                    sdr = scmd.ExecuteReader();
                    dt16.Load(sdr);
                    sdr.Close();
                    sdr.Dispose();
                    sdr = null;
                    if (dt16.Rows.Count > 0)
                    {
                        if (Convert.ToDouble(dt16.Rows[0]["Z22_AMT"].ToString().Trim()) != 0)
                        {
                            htInnhist.Add("A_AMT", dt16.Rows[0]["Z22_AMT"].ToString().Trim());
                        }
                    }

                    // wInsertQry turns the table name and Hashtable into the insert text; the
                    // shared parameters stay bound on scmd while it runs.
                    str = wsInit.cDbUntility.wInsertQry("FO_CHECKIN", htInnhist);
                    scmd.Connection = sqlconn;
                    scmd.CommandText = str;
                    int x = scmd.ExecuteNonQuery();
                    // A positive affected-row count is the only way the method reports success.
                    if (x > 0)
                    {
                        blnRes = true;
                    }

                    htInnhist.Clear();

                    // When c3_ind is 2 or 3, existing FO_CHECKIN_C rows for this registration are
                    // deleted first. Running the check-in again therefore replaces them rather
                    // than adding duplicates. An exception here is caught below and makes the
                    // method return false, although the FO_CHECKIN row is already written.
                    if (c3_ind == 2 || c3_ind == 3)
                    {
                        string strq = " DELETE FROM FO_CHECKIN_C WHERE COMPANY_ID=@CompId AND R_NO=@RegNo";

                        scmd.Connection = sqlconn;
                        scmd.CommandText = strq;
                        int iCount = scmd.ExecuteNonQuery();
                        // Source rows are matched on fo_reserve_c.R_No against the reservation
                        // number, while the copies are keyed by the registration number.
                        str = "select * from fo_reserve_c where company_id = @CompId and R_No = @ResNo";
                        DataTable dt123 = new DataTable();
                        scmd.CommandText = str;
                        sdr = scmd.ExecuteReader();
                        dt123.Load(sdr);
                        sdr.Close();
                        sdr.Dispose();
                        sdr = null;

                        if (dt123 != null && dt123.Rows.Count > 0)
                        {
                            for (int i = 0; i < dt123.Rows.Count; i++)
                            {
                                // Each copy carries only the non-empty E_C2, E_C3, P_C2 and P_C3
                                // columns and their _F variants; empty ones are left out of the
                                // insert.
                                Hashtable htinnhist1 = new Hashtable();
                                htinnhist1.Add("COMPANY_ID", compId);
                                htinnhist1.Add("R_NO", RegNo);
                                if (dt123.Rows[i]["E_C2"].ToString().Trim() != "")
                                    htinnhist1.Add("E_C2", dt123.Rows[i]["E_C2"].ToString().Trim());
                                if (dt123.Rows[i]["E_C3"].ToString().Trim() != "")
                                    htinnhist1.Add("E_C3", dt123.Rows[i]["E_C3"].ToString().Trim());
                                if (dt123.Rows[i]["P_C2"].ToString().Trim() != "")
                                    htinnhist1.Add("P_C2", dt123.Rows[i]["P_C2"].ToString().Trim());
                                if (dt123.Rows[i]["P_C3"].ToString().Trim() != "")
                                    htinnhist1.Add("P_C3", dt123.Rows[i]["P_C3"].ToString().Trim());
                                if (dt123.Rows[i]["E_C2_F"].ToString().Trim() != "")
                                    htinnhist1.Add("E_C2_F", dt123.Rows[i]["E_C2_F"].ToString().Trim());
                                if (dt123.Rows[i]["E_C3_F"].ToString().Trim() != "")
                                    htinnhist1.Add("E_C3_F", dt123.Rows[i]["E_C3_F"].ToString().Trim());
                                if (dt123.Rows[i]["P_C2_F"].ToString().Trim() != "")
                                    htinnhist1.Add("P_C2_F", dt123.Rows[i]["P_C2_F"].ToString().Trim());
                                if (dt123.Rows[i]["P_C3_F"].ToString().Trim() != "")
                                    htinnhist1.Add("P_C3_F", dt123.Rows[i]["P_C3_F"].ToString().Trim());

                                str = wsInit.cDbUntility.wInsertQry("FO_CHECKIN_C", htinnhist1);
                                scmd.Connection = sqlconn;
                                scmd.CommandText = str;
                                int xcount = scmd.ExecuteNonQuery();

                                htinnhist1.Clear();
                            }
                        }
                    }
                }
                // Reached only when nothing threw, so after an exception the parameters stay bound
                // until the next Clear at the start of a call.
                scmd.Parameters.Clear();
            }
            catch (Exception ex)
            {
                // The full exception text goes to the error log and the result is forced to false.
                LogFileErr("exception " + ex.ToString());
                blnRes = false;
            }
            return blnRes;
        }
        #endregion
    }
}
