/*
 * Copies reservation detail between the live CR_* tables (keyed by company, location, CRS number
 * and reservation number) and per-user working log tables (keyed by user id and a session number),
 * and builds one row per night for room positions, MIS statistics and the room log. Each copy
 * deletes the target rows first and then re-inserts them with INSERT…SELECT, so running a step
 * again replaces its rows instead of adding to them. The amend methods append a new version under
 * the next sequence number and never delete. Methods that take a SqlCommand run their statements
 * on that command, the others go through objDb, and every value is placed in the SQL text through
 * fnSqlStr or fnSqlNum.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using wsInit;
using CommonFunction;

namespace ChannelManagerLib
{
    public partial class clsBookingRTR
    {
        /// <summary>
        /// Rebuilds the nightly room-position rows for one reservation. It first clears all rows
        /// for the reservation, then writes one row per night with the room count negated. The
        /// company comes from the crCompanyID field, not from a parameter.
        /// </summary>
        private void fnCreateRmPos(string LocId, string ArrDt, string DeptDt, string RmtyId, long ResNo, int Rms, SqlCommand cmdTran)
        {
            // Clearing first means that a second call for the same ResNo leaves only the new
            // nights, not two sets of rows.
            crSql = "DELETE FROM CR_ROOM_POS WHERE COMPANY_ID='" + fnSqlStr(crCompanyID) + "' AND LOC_ID='" + fnSqlStr(LocId) + "' AND RES_NO=" + ResNo + "";
            cmdTran.CommandText = crSql;
            cmdTran.ExecuteNonQuery();

            DateTime vArrDt;
            DateTime vDepDt;
            vArrDt = csDate.wFormatDate(ArrDt);
            vDepDt = csDate.wFormatDate(DeptDt);
            // When arrival and departure fall on the same day, the stay is counted as one night,
            // so one row is still written. For example, arrival and departure both on the 10th
            // give a single row for the 10th.
            if (vArrDt == vDepDt) vDepDt = vDepDt.AddDays(1);
            // The departure day is excluded. Arrival on the 10th and departure on the 12th give
            // rows for the 10th and 11th only.
            while (vArrDt < vDepDt)
            {
                // ROOMS is stored as minus Rms, so Rms = 2 writes -2 for each night. RES_SNO,
                // ROOM_STATUS 'B' and POS_TYPE are fixed values, and the date is written in
                // month-day-year order.
                crSql = "INSERT INTO CR_ROOM_POS(COMPANY_ID,LOC_ID,STATUS_DT,ROOM_TY_ID,RES_NO,RES_SNO,ROOM_STATUS,POS_TYPE,ROOMS) VALUES('" + fnSqlStr(crCompanyID) + "','" + fnSqlStr(LocId) + "','" + csDate.wFormatDate(vArrDt, csDate.wDateFormat.MM_dd_yyyy) + "','" + fnSqlStr(RmtyId) + "'," + ResNo + "," + 1 + ",'B'," + 1 + ",-" + Rms + ")";
                cmdTran.CommandText = crSql;
                cmdTran.ExecuteNonQuery();
                vArrDt = vArrDt.AddDays(1);
            }

        }
        public decimal crGetPkTrf(string crCompanyID, string crPropertyID, long crCrsNo, long crCrsLineNo, SqlCommand cmdTran)
        {
            decimal decCommission = 0;
            return decCommission;
        }
        /// <summary>
        /// Mode "C" only removes the reservation's CR_MIS rows. Any other mode rebuilds them: one
        /// row per night, each holding that night's tariff total from CR_RES_TRF and the
        /// descriptive fields copied from CR_RES.
        /// </summary>
        private void fn_CRSMIS(string strCompId, string strLocId, string strUId, int CrsNo, long ResNo, string mode, SqlCommand cmdTrn)
        {
            if (mode == "C")
            {
                // The delete does not filter on CRS number, so it removes CR_MIS rows for this
                // ResNo under every CRS number at the location.
                crSql = "DELETE FROM CR_MIS  WHERE COMPANY_ID ='" + fnSqlStr(strCompId) + "' AND LOC_ID='" + fnSqlStr(strLocId) + "' AND RES_NO =" + ResNo + "";
                cmdTrn.CommandText = crSql;
                cmdTrn.ExecuteNonQuery();
            }
            else
            {
                crSql = "DELETE FROM CR_MIS  WHERE COMPANY_ID ='" + fnSqlStr(strCompId) + "' AND LOC_ID='" + fnSqlStr(strLocId) + "' AND RES_NO =" + ResNo + "";
                cmdTrn.CommandText = crSql;
                cmdTrn.ExecuteNonQuery();
                // Style 103 returns the dates as dd/mm/yyyy text, which csDate.wFormatDate turns
                // back into DateTime values below.
                crSql = "  SELECT CONVERT(VARCHAR,ARRIVAL_DT,103) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPART_DT,103) AS DEPART_DT, MARK_SEGMNT, ROOM_TY_ID, PARTY_ID,COUNTRY_ID, ROOM, BUSINESS_SOURCE,PAY_MODE, CT_ID, CRS_LOC_ID, CURRENCY_ID, CONV_RATE, PAX, BK_ID, TRV_ID FROM CR_RES WHERE COMPANY_ID ='" + fnSqlStr(strCompId) + "' AND LOC_ID='" + fnSqlStr(strLocId) + "' AND CRS_NO=" + CrsNo + " AND RES_NO= " + ResNo;
                DataTable dtTable = new DataTable();
                cmdTrn.CommandText = crSql;
                SqlDataReader SqlDr1 = cmdTrn.ExecuteReader();

                dtTable.Load(SqlDr1);
                // Only the first CR_RES row is used, both for the date range and for every copied
                // field. If no row matches, CR_MIS is left empty after the delete.
                if (dtTable.Rows.Count != 0)
                {
                    int k = 0;
                    DateTime dFromDate;
                    DateTime dToDate;
                    double vAmt;
                    dFromDate = csDate.wFormatDate(dtTable.Rows[k]["ARRIVAL_DT"].ToString().Trim());
                    dToDate = csDate.wFormatDate(dtTable.Rows[k]["DEPART_DT"].ToString().Trim());
                    // Unlike fnCreateRmPos, a same-day stay is not widened, so equal arrival and
                    // departure dates write no MIS rows.
                    while (dFromDate < dToDate)
                    {
                        // Night total = T_AMT + adults×A_AMT + each child count×its amount +
                        // PA_AMT + each child count×its PC amount − D_AMT, with every null read as
                        // 0. Example: T_AMT 100, A_CNT 2, A_AMT 50, D_AMT 20 and no children give
                        // 100 + 100 − 20 = 180.
                        crSql = " SELECT  ISNULL(sum (ISNULL(T_AMT,0)+(ISNULL(A_CNT,0) * ISNULL(A_AMT,0)) +(ISNULL(C1_CNT,0) * ISNULL(C1_AMT,0)) + (ISNULL(C2_CNT,0) * ISNULL(C2_AMT,0)) + (ISNULL(C3_CNT,0) * ISNULL(C3_AMT,0)) +  ISNULL(PA_AMT,0) + (ISNULL(C1_CNT,0) * ISNULL(PC1_AMT,0)) + (ISNULL(C2_CNT,0) * ISNULL(PC2_AMT,0)) + (ISNULL(C3_CNT,0) * ISNULL(PC3_AMT,0))- ISNULL(D_Amt,0)),0) AS TAMT  FROM CR_RES_TRF WHERE COMPANY_ID = '" + fnSqlStr(strCompId) + "' AND LOC_ID ='" + fnSqlStr(strLocId) + "' AND  CRS_NO =" + CrsNo + " AND RES_NO =" + ResNo + " AND T_DT =' " + csDate.wFormatDate(dFromDate, csDate.wDateFormat.MM_dd_yyyy) + "'";
                        cmdTrn.CommandText = crSql;
                        vAmt = Convert.ToDouble(cmdTrn.ExecuteScalar());

                        // SR_NO is k + 1, so nights are numbered from 1 in date order. ROOM_NIGHT
                        // takes the reservation's ROOM count, and TARIFF is the night total
                        // formatted by fnSqlNum.
                        crSql = "insert into CR_MIS( COMPANY_ID, LOC_ID, RES_NO, R_DT, SR_NO, C_BY, MARK_SEGMENT, ROOM_TY_ID,PARTY_ID, COUNTRY_ID, ROOM_NIGHT, TARIFF, PAX, B_ID, P_ID, CR_ID, BK_ID, D_ID,CU_ID )  values('" + fnSqlStr(strCompId) + "','" + fnSqlStr(strLocId) + "'," + ResNo + ",'" + csDate.wFormatDate(dFromDate, csDate.wDateFormat.MM_dd_yyyy) + "'," + (k + 1) + ",'" + fnSqlStr(strUId) + "','" + fnSqlStr(dtTable.Rows[0]["MARK_SEGMNT"].ToString().Trim()) + "','" + fnSqlStr(dtTable.Rows[0]["ROOM_TY_ID"].ToString().Trim()) + "','" + fnSqlStr(dtTable.Rows[0]["PARTY_ID"].ToString().Trim()) + "','" + fnSqlStr(dtTable.Rows[0]["COUNTRY_ID"].ToString().Trim()) + "'," + fnSqlNum(dtTable.Rows[0]["ROOM"]) + "," + fnSqlNum(vAmt) + "," + fnSqlNum(dtTable.Rows[0]["PAX"]) + ",'" + fnSqlStr(dtTable.Rows[0]["BUSINESS_SOURCE"].ToString().Trim()) + "','" + fnSqlStr(dtTable.Rows[0]["PAY_MODE"].ToString().Trim()) + "','" + fnSqlStr(dtTable.Rows[0]["CRS_LOC_ID"].ToString().Trim()) + "','" + fnSqlStr(dtTable.Rows[0]["BK_ID"].ToString().Trim()) + "','" + fnSqlStr(dtTable.Rows[0]["TRV_ID"].ToString().Trim()) + "','" + fnSqlStr(dtTable.Rows[0]["CURRENCY_ID"].ToString().Trim()) + "')\t";
                        cmdTrn.CommandText = crSql;
                        cmdTrn.ExecuteNonQuery();

                        dFromDate = dFromDate.AddDays(1);
                        k = k + 1;

                    }
                }
            }
        }
        /// <summary>
        /// Writes the user's working package rows for session Sno back into CR_PK_RES for the given
        /// CRS and reservation number, replacing what was there.
        /// </summary>
        private void fn_CreatePackage(string strCompId, string strLocId, string strUId, int Sno, int CrsNo, long ResNo,
            SqlCommand cmdTrn)
        { 
           
                crSql = "select  p_id,sr_no from cr_pk_log where company_id='" + fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "' and u_id='" + fnSqlStr(strUId) + "' and s_no=" +
                        Sno + "";
                
                DataTable DtTable = new DataTable();
                cmdTrn.CommandText = crSql;
                SqlDataReader SqlDr1 = cmdTrn.ExecuteReader();

                DtTable.Load(SqlDr1);
                // If the log holds no rows for this session, both the delete and the insert are
                // skipped, so the existing CR_PK_RES rows are kept.
                if (DtTable.Rows.Count != 0)
                {
                        crSql = "delete from CR_PK_res where company_id='" + fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "' and crs_no=" + CrsNo + " and res_no=" + ResNo + "";
                        cmdTrn.CommandText = crSql;
                        cmdTrn.ExecuteNonQuery();

                        // sr_no is selected twice because the target table takes the log's serial
                        // number in two of its columns.
                        crSql = "insert into cr_pk_res select '" + fnSqlStr(strCompId) + "','" + fnSqlStr(strLocId) + "'," + CrsNo + "," + ResNo + ",sr_no,p_id,sr_no,s_dt,e_dt,r_ind,r_cd,p_ind,c_ur,q_ty,it_id,it_nm,rt_a,rt_c1,rt_c2,rt_c3,rt_rm,ch_ty,ch_d,b_ind,c_ind,d_ind,e_ind,f_ind,rv_ot,rv_id,h_ind,u_by,u_dt,c_by,c_dt,g_ind,p_nm from cr_pk_log where company_id='" + fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "' and u_id='" + fnSqlStr(strUId) + "' and s_no=" + Sno + " ";
                        cmdTrn.CommandText = crSql;
                        cmdTrn.ExecuteNonQuery();
                }
            }
        

        /// <summary>
        /// Stores the user's working package rows as a new amendment version in CR_PK_AMEND. The
        /// version number is also left in the intPkgAmd field.
        /// </summary>
        private void fn_CreatePkgAmend(string strCompId, string strLocId, string strUId, int Sno, int CrsNo, long ResNo, SqlCommand cmdTran)
        {
            // The next sequence is the highest existing one plus 1. For example, versions 1 and 2
            // give 3, and a reservation with no amendments starts at 1.
            crSql = "SELECT ISNULL(MAX(SEQ_NO),0) + 1 FROM CR_PK_AMEND where company_id='" + fnSqlStr(strCompId) + "' and loc_id ='" + fnSqlStr(strLocId) + "' and crs_no=" + CrsNo + " and res_no=" + ResNo + "";
            cmdTran.CommandType = CommandType.Text;
            cmdTran.CommandText = crSql;
            intPkgAmd = Convert.ToInt32(cmdTran.ExecuteScalar());

            crSql = "INSERT INTO CR_PK_AMEND SELECT '" + fnSqlStr(strCompId) + "','" + fnSqlStr(strLocId) + "'," + CrsNo + "," + ResNo + ",SR_NO," + intPkgAmd + ",P_ID,SR_NO,S_DT,E_DT,R_IND,R_CD,P_IND,C_UR,Q_TY,IT_ID,IT_NM,RT_A,RT_C1,RT_C2,RT_C3,RT_RM,CH_TY,CH_D,B_IND,C_IND,D_IND,E_IND,F_IND,RV_OT,RV_ID,H_IND,U_BY,U_DT,C_BY,C_DT,G_IND,P_NM FROM CR_PK_LOG WHERE COMPANY_ID='" + fnSqlStr(strCompId) + "' AND LOC_ID='" + fnSqlStr(strLocId) + "' AND U_ID='" + fnSqlStr(strUId) + "' AND S_NO=" + Sno + "";
            // The insert goes through objDb.wsInsert, while the sequence lookup above runs on
            // cmdTran.
            objDb.wsInsert(crSql);
        }
        /// <summary>
        /// Replaces the reservation's auto-charge rows in cr_ach with the user's working rows from
        /// cr_ach_log for session Sno.
        /// </summary>
        private void fn_CreateAutoChr(string strCompId, string strLocId, string strUId, int Sno, int CrsNo, long ResNo, SqlCommand cmdTran)
        {
            crSql = "delete from cr_ach where company_id='" + fnSqlStr(strCompId) + "' and loc_id ='" + fnSqlStr(strLocId) + " '" +
                     " and crs_no=" + CrsNo + " and res_no=" + ResNo + "";

            cmdTran.CommandText = crSql;
            cmdTran.ExecuteNonQuery();


            // The location column is taken from each log row rather than from strLocId. Because
            // the WHERE clause filters on strLocId, the two hold the same value.
            crSql = "insert into cr_ach select '" + fnSqlStr(strCompId) +
                    "',loc_id," + CrsNo + "," + ResNo + ",S_N,R_I, O_I,S_IND,S_DT ,E_DT,C_A,C_NR,C_BY,C_DT,U_BY,U_DT,A_IND,B_IND,C_IND,CUR_I,CHR_R,Q_T,C_ID,C_AM " +
                    " from cr_ach_log where company_id='" +
                    fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "'" +
                    " and user_id='" + fnSqlStr(strUId) + "' and res_sno=" + Sno + "";

            cmdTran.CommandText = crSql;
            cmdTran.ExecuteNonQuery();

        }
        /// <summary>
        /// Follows the same pattern as fn_CreatePkgAmend for auto charges. It finds the next SEQ_NO
        /// per reservation in CR_ACH_AMEND, keeps it in intAChrAmd and appends the session's
        /// cr_ach_log rows under that number.
        /// </summary>
        private void fn_CreateAutoChrAmend(string strCompId, string strLocId, string strUId, int Sno, int CrsNo, long ResNo, SqlCommand cmdTran)
        {
            crSql = "SELECT ISNULL(MAX(SEQ_NO),0) + 1 FROM CR_ACH_AMEND where company_id='" + fnSqlStr(strCompId) + "' and loc_id ='" + fnSqlStr(strLocId) + "' and crs_no=" + CrsNo + " and res_no=" + ResNo + "";
            cmdTran.CommandType = CommandType.Text;
            cmdTran.CommandText = crSql;
            intAChrAmd = Convert.ToInt32(cmdTran.ExecuteScalar());

            crSql = "insert into cr_ach_amend select '" + fnSqlStr(strCompId) +
                     "',loc_id," + CrsNo + "," + ResNo + ",S_N," + intAChrAmd + ",R_I, O_I,S_IND,S_DT ,E_DT,C_A,C_NR,C_BY,C_DT,U_BY,U_DT,A_IND,B_IND,C_IND,CUR_I,CHR_R,Q_T,C_ID,C_AM " +
                    " from cr_ach_log where company_id='" +
                     fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "'" +
                    " and user_id='" + fnSqlStr(strUId) + "' and res_sno=" + Sno + "";

            objDb.wsInsert(crSql);

        }
        /// <summary>
        /// Rebuilds the user's per-night room log for session Sno, or clears it when mode is "C".
        /// It takes no SqlCommand, and every statement goes through objDb.
        /// </summary>
        private void fn_CreateRoomLog(string strCompId, string strLocId, string strUId, int Sno, int CrsNo, long ResNo, string mode, string crDt)
        {
            if (mode == "C")
            {
                crSql = "DELETE FROM CR_R_LOG WHERE COMPANY_ID ='" +
                            fnSqlStr(strCompId) + "' AND LOC_ID ='" + fnSqlStr(strLocId) +
                            "' AND USR_ID='" + fnSqlStr(strUId) + "' AND S_NO = " + Sno + "";

                objDb.wsInsert(crSql);
            }
            else
            {
                crSql = "SELECT  CONVERT(VARCHAR,ARRIVAL_DT,103) AS ARRIVAL_DT,CONVERT(VARCHAR,DEPART_DT,103) AS DEPART_DT, ROOM_TY_ID, ROOM FROM CR_RES WHERE COMPANY_ID ='" +
                            fnSqlStr(strCompId) +
                            "' AND LOC_ID='" + fnSqlStr(strLocId) +
                            "' AND CRS_NO=" + CrsNo +
                      " AND  RES_NO= " + ResNo + "";


                DataTable DtTable = objDb.wsGetRows(crSql);
                // The old log rows are deleted only when the reservation is found. A missing
                // CR_RES row therefore leaves the earlier log in place.
                if (DtTable.Rows.Count != 0)
                {
                    crSql =
                    "DELETE FROM CR_R_LOG where  COMPANY_ID ='" + fnSqlStr(strCompId) + "' AND LOC_ID ='" +
                    fnSqlStr(strLocId) + "' AND USR_ID = '" + fnSqlStr(strUId) + "' AND S_NO =" +
                    Sno + "";
                    objDb.wsInsert(crSql);
                    int k = 0;
                    DateTime dFromDate;
                    DateTime dToDate;
                    dFromDate = csDate.wFormatDate(DtTable.Rows[k]["ARRIVAL_DT"].ToString().Trim());
                    dToDate = csDate.wFormatDate(DtTable.Rows[k]["DEPART_DT"].ToString().Trim());
                    // Nights run from arrival up to but not including departure, using the first
                    // CR_RES row only.
                    while (dFromDate < dToDate)
                    {
                        // Each night gets B_TY 1, the reservation's room type and room count, and
                        // crDt as the update date, passed as text after quote escaping.
                        crSql = "INSERT INTO CR_R_LOG(COMPANY_ID, LOC_ID, USR_ID, S_NO, B_DT, B_TY,RM_TY, RM, U_BY, U_DT) VALUES " +
                          "('" + fnSqlStr(strCompId) +
                          "','" + fnSqlStr(strLocId) +
                          "','" + fnSqlStr(strUId) +
                          "'" + "," + Sno +
                          ",'" + csDate.wFormatDate(dFromDate, csDate.wDateFormat.MM_dd_yyyy) +
                          "', 1,'" + fnSqlStr(DtTable.Rows[0]["ROOM_TY_ID"].ToString().Trim()) +
                          "'," + fnSqlNum(DtTable.Rows[0]["ROOM"]) + ",'" + fnSqlStr(strUId) + "','" + fnSqlStr(crDt) + "')";

                        objDb.wsInsert(crSql);

                        dFromDate = dFromDate.AddDays(1);
                        k = k + 1;
                    }
                }
            }
        }

        #region" Option No"
        /// <summary>
        /// Replaces both route tables for the reservation with the user's working rows for session
        /// Sno. In each pair, the delete runs before its insert on the same command.
        /// </summary>
        private void fn_CreateRoute(string strCompId, string strLocId, string strUId, int CrsNo, long ResNo, int Sno, SqlCommand cmdTrn)
        {
            crSql = "delete from cr_route1 where company_id='" + fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "' and crs_no=" + CrsNo + " and res_no=" + ResNo + "";
            cmdTrn.CommandText = crSql;
            cmdTrn.ExecuteNonQuery();
            // The log tables are matched on r_no, which receives the Sno argument.
            crSql = "insert into cr_route1 select '" + fnSqlStr(strCompId) + "','" + fnSqlStr(strLocId) + "'," + CrsNo + "," + ResNo + ", BS,G_TY,G_SNO,P_ID,G_NM,G_ADD1,G_ADD2,G_ADD3,T_REG_NO,T_ROOM_NO,SETL_ID,C_BY,C_DT,UPDATE_BY,UPDATE_DT,G_ID,H_IND,I_IND,J_IND,K_NM,L_ID,M_ID,N_NO,RM_EX,RM_TY from cr_route1_log where company_id='" + fnSqlStr(strCompId) + "' and Loc_ID = '" + fnSqlStr(strLocId) + "' and user_id='" + fnSqlStr(strUId) + "' and r_no=" + Sno + " ";
            cmdTrn.CommandText = crSql;
            cmdTrn.ExecuteNonQuery();

            crSql = "delete from cr_route2 where company_id='" + fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "' and crs_no=" + CrsNo + " and res_no=" + ResNo + "";
            cmdTrn.CommandText = crSql;
            cmdTrn.ExecuteNonQuery();
            crSql = "insert into cr_route2 select '" + fnSqlStr(strCompId) + "','" + fnSqlStr(strLocId) + "'," + CrsNo + "," + ResNo + ",S_NO,U_DT,E_ST,S_DT,E_DT,R_ID,SP_ID,AS_S,AS_R,AS_E1,AS_E2,AS_T,P_R,C_BY,C_DT,U_BY,A_IND,B_IND,C_NR,D_SN,G_ID,AS_S2,SP_TX from cr_route2_log where company_id='" + fnSqlStr(strCompId) + "' and Loc_ID ='" + fnSqlStr(strLocId) + "' and user_id='" + fnSqlStr(strUId) + "' and r_no=" + Sno + " ";
            cmdTrn.CommandText = crSql;
            cmdTrn.ExecuteNonQuery();
        }
        #endregion
        /// <summary>
        /// Copies in the opposite direction from the Create methods: it loads the reservation's
        /// saved tariff rows from cr_res_trf into the user's cr_Trf_log working copy for session
        /// Sno.
        /// </summary>
        private void fn_CreateTariffLog(string strCompId, string strLocId, string strUId, int Sno, int CrsNo, long ResNo)
        {
            crSql = "delete from cr_Trf_log where company_id='" + fnSqlStr(strCompId) + "' and loc_id ='" + fnSqlStr(strLocId) + "' and user_id='" + fnSqlStr(strUId) + "' and s_no=" + Sno + "";
            objDb.wsInsert(crSql);


            // The saved rows carry no user or session of their own, so strUId and Sno are written
            // as constant columns on every copied row.
            crSql = " insert into cr_Trf_log select '" + fnSqlStr(strCompId) + "',loc_id,'" + fnSqlStr(strUId) + "'," + Sno + ",T_DT,R_NO,RM_TY, RT_TY, CUR,T_CNT, T_AMT,A_CNT, A_AMT,C1_CNT,C1_AMT,C2_CNT,C2_AMT, C3_CNT,C3_AMT,C4_CNT,C4_AMT,PA_AMT,PC1_AMT,PC2_AMT,PC3_AMT,PC4_AMT,D_AMT,D_PER,D_RES,T1_AMT,T2_AMT,T3_AMT,T4_AMT,RT_TY_N,C_RT, T_AMT_F,A_AMT_F,C1_AMT_F,C2_AMT_F, C3_AMT_F,C4_AMT_F,PA_AMT_F, PC1_AMT_F,PC2_AMT_F,PC3_AMT_F,PC4_AMT_F,T1_AMT_F, T2_AMT_F,T3_AMT_F,T4_AMT_F,DR_TYPE,D_AMT_F ,U_BY,U_DT,CMP_ID,TRV_ID,ADL,CHD1,CHD2,CHD3,RS_IND "
                + " from cr_res_trf where company_id='" + fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "' and crs_no=" + CrsNo + " and res_no=" + ResNo + "";
            objDb.wsInsert(crSql);
        }
        /// <summary>
        /// Loads the reservation's saved package rows into the user's CR_PK_LOG working copy, after
        /// clearing that session's old log rows.
        /// </summary>
        private void fn_CreatePackageLog(string strCompId, string strLocId, string strUId, int Sno, int CrsNo, long ResNo)
        {
            crSql = "delete from CR_PK_LOG where company_id='" + fnSqlStr(strCompId) + "' and LOC_id='" + fnSqlStr(strLocId) + "' and u_id='" + fnSqlStr(strUId) + "' and s_no=" + Sno + "";
            objDb.wsInsert(crSql);
            // Before the copy, this turns a null P_ID into an empty string on the saved rows that
            // have an RV_ID. Those rows then reach the log with '' rather than null.
            crSql = "UPDATE CR_PK_RES SET P_ID='' WHERE COMPANY_ID='" + fnSqlStr(strCompId) + "' AND LOC_ID='" + fnSqlStr(strLocId) + "' AND CRS_NO=" + CrsNo + " AND RES_NO=" + ResNo + " AND P_ID IS NULL AND RV_ID IS NOT NULL";
            objDb.wsInsert(crSql);
            crSql = "insert into CR_PK_LOG select '" + fnSqlStr(strCompId) + "','" + fnSqlStr(strLocId) + "','" + fnSqlStr(strUId) + "'," + Sno + ",P_ID,SR_NO,S_DT,E_DT,R_IND,R_CD,P_IND,C_UR,Q_TY,IT_ID,IT_NM,RT_A,RT_C1,RT_C2,RT_C3,RT_RM,CH_TY,CH_D,B_IND,C_IND,D_IND,E_IND,F_IND,RV_OT,RV_ID,H_IND,U_BY,U_DT,C_BY,C_DT,G_IND,P_NM from CR_PK_res where company_id='" + fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "' and crs_no=" + CrsNo + " and res_no=" + ResNo + "";
            objDb.wsInsert(crSql);


        }
        /// <summary>
        /// Loads the reservation's saved auto-charge rows from cr_ach into the user's cr_ach_log
        /// for session Sno. It is the reverse of fn_CreateAutoChr.
        /// </summary>
        private void fn_CreateAutoChrLog(string strCompId, string strLocId, string strUId, int Sno, int CrsNo, long ResNo)
        {
            crSql = "delete from cr_ach_log where company_id='" + fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "' and user_id='" + fnSqlStr(strUId) + "' and res_sno=" + Sno + "";
            objDb.wsInsert(crSql);
            crSql = "insert into cr_ach_log select '" + fnSqlStr(strCompId) +
                    "',loc_id,'" + fnSqlStr(strUId) + "'," + Sno + ",S_N,R_I, O_I,S_IND,S_DT ,E_DT,C_A,C_NR,C_BY,C_DT,U_BY,U_DT,A_IND,B_IND,C_IND,CUR_I,CHR_R,Q_T,C_ID,C_AM " +
                    " from cr_ach where company_id='" +
                    fnSqlStr(strCompId) + "' and loc_id='" + fnSqlStr(strLocId) + "'" +
                    " and crs_no=" + CrsNo + " and res_no=" + ResNo + "";
            objDb.wsInsert(crSql);

        }

        /// <summary>
        /// Doubles each single quote so the value can sit between quotes in SQL text, for example
        /// it's becomes it''s. A null value returns null, and C# concatenation turns that into an
        /// empty literal.
        /// </summary>
        private static string fnSqlStr(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads the value as a decimal using the current culture, then writes it with the
        /// invariant culture so the SQL always uses '.' as the decimal point. For example, the text
        /// "12,5" under a comma-decimal culture becomes 12.5. A null object gives 0, and DBNull
        /// throws an InvalidCastException.
        /// </summary>
        private static string fnSqlNum(object value)
        {
            return Convert.ToDecimal(value, CultureInfo.CurrentCulture).ToString(CultureInfo.InvariantCulture);
        }

    }
}
