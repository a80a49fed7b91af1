/*
 * Copies front-office guest and reservation data into a second set of tables that are keyed by
 * their own company and outlet. fnCreate_SPA turns FO_GUEST rows into MMSP0M0030 guest profiles.
 * fnSPA_ResCreation turns one FO_RESERVE booking, its FO_RESERVE_DET guests and its tariff profile
 * into rows of AAFO0M0121, AAFO0M0279, MMSP0M0111, MMSP0M0001, MMSP0M0002, MMSP0M0003 and
 * MMSP0M0990, then writes the resulting numbers back to FO_Reserve. Both entry methods put a fresh
 * DBConTrn in the shared objTrn field, open it and send every write through it, then finish with
 * CloseConnection(true) on success or CloseConnection(false) on a failed write or an exception.
 * GetMaxGstId, fnGetGender, fnGetPriceList, fnGetRevenue, fnGetMax_DyRt, fnDiplomatGuest and
 * fnReserveNo query through that same objTrn, while GetPriceList, IsDiplomatGuest,
 * fnRetAppBasePath and the four-argument GetReserveNo open their own SqlConnection from a
 * connection string.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using CommonFunction;
using Newtonsoft.Json;
using ChannelManagerLib.DAL;

namespace ChannelManagerLib
{
    /// <summary>
    /// Between calls the class keeps only objTrn and objCon, which each entry method replaces, and
    /// cmd, which the four-argument GetReserveNo reuses. Two calls running at the same time on one
    /// instance would share these fields.
    /// </summary>
    public class clsResBookingSPA
    {
        clsDbUtil objDb = new clsDbUtil();
        private bool result = false;
        SqlConnection con = new SqlConnection();
        SqlDataReader reader;
        DataRow dsRow = null;
        /// <summary>
        /// Reassigned by the four-argument GetReserveNo for each statement it runs.
        /// </summary>
        SqlCommand cmd = null;
        /// <summary>
        /// Replaced by a new DBConTrn built from the connection string at the start of fnCreate_SPA
        /// and fnSPA_ResCreation. Every objTrn-based helper uses whichever instance was set last.
        /// </summary>
        ChannelManagerLib.DAL.DBConTrn objTrn = new ChannelManagerLib.DAL.DBConTrn();
        /// <summary>
        /// Set alongside objTrn in both entry methods. fnSPA_ResCreation reads a few single values
        /// through it with Getstringvalue, outside objTrn.
        /// </summary>
        DBCon objCon;

        #region "NON-TRANSACTIONAL- ROOM BOOKING"
        /// <summary>
        /// Makes sure each id in the comma-separated vRmGstID has a guest profile in MMSP0M0030 for
        /// company vSPA_Cmp_ID, linked through cm_id. An existing 'G' profile is only read. A
        /// missing one is built from the FO_GUEST row with the same id under CompanyId and inserted
        /// with the next free GS_Id. Returns true when every needed insert returned "1" and nothing
        /// threw.
        /// </summary>
        public bool fnCreate_SPA(string sCurrentOperation, long edbReserveNo, string vRmGstID, string vRmGstTy, string vSPA_Cmp_ID, string vSPA_OID,
        string vSPA_Pck, string vSPA_Tre, string vGArrDt, string vGArrTm, int vGPax, string vGDepDt, byte GstNmInd, string vCurrId,
        string vFO_Pck, string vGRmTy, float vDiscPer, float vDiscAmt, string Constr, string CompanyId, string PropertyId, string UserId, string fnDateTime)
        {
            string vGstNo = "", vGstFN = "", vGstLN = "", vGstNm = "", MKTCode = "", mkt_code = "", INS_CODE = "";
            string vSPA_GT_ID = "", vSPA_GTit = "", vSPA_GF_Nm = "", vSPA_GL_Nm = "", vSPA_Gst = "";
            string sql;
            string GenderID = "";
            // Gender code written to K_IND. It is "3" unless the company flag U2_IND is 1 and the
            // guest's gender is M, which gives "1", or F, which gives "2".
            string Def_Gender = "3";
            long vSPA_PID = 0;
            // Only the whole list is trimmed, but Convert.ToInt32 later accepts spaces around each
            // id, so "101, 102" yields 101 and 102. An empty vRmGstID gives one empty entry, whose
            // conversion throws and makes the method return false.
            string[] vGArr = vRmGstID.Trim().Split(new char[] { ',' });
            string vGsType = "";
            // One hashtable serves every inserted guest. Each key is reassigned on every insert,
            // so every new row gets the same column set.
            Hashtable htRes = new Hashtable();

            objCon = new DBCon(Constr);
            objTrn = new DBConTrn(Constr);
            int U2_IND = 0, Y1_IND = 0;
            int k;

            try
            {
                // Everything after this point runs on objTrn. Every exit below closes it, and it
                // is closed with true only after the whole loop has finished.
                objTrn.OpenConnection();

                // Company flags: U2_IND = 1 turns on the M/F gender mapping and Y1_IND = 1 turns
                // on the price-list lookup below. With no row both stay 0. A row with an empty
                // flag makes Convert.ToInt32 throw, and the method returns false.
                sql = "SELECT U2_IND,Y1_IND FROM MMSP0M0400 WHERE Company_ID='" + vSPA_Cmp_ID.Trim() + "'";
                DataTable Rowdt = objTrn.GetDataTable(sql);
                if (Rowdt.Rows.Count > 0)
                {
                    U2_IND = Convert.ToInt32(Rowdt.Rows[0]["U2_IND"].ToString().Trim());
                    Y1_IND = Convert.ToInt32(Rowdt.Rows[0]["Y1_IND"].ToString().Trim());
                }

                // One pass per guest id. Found guests and newly built guests both append to the
                // '#'-joined lists of profile ids, titles, first names, last names and full names.
                // For profiles 12 and 15 the id list becomes "12#15".
                for (k = 0; k < vGArr.Length; k++)
                {
                    vRmGstID = vGArr[k];
                    DataTable HTab;
                    bool bldatafind = false;
                    // cm_id holds the source guest id, and gs_cat 'G' limits the match to guest
                    // profiles of company vSPA_Cmp_ID. A non-numeric id throws here and the method
                    // returns false.
                    sql = "SELECT * FROM MMSP0M0030 WHERE company_id='" + vSPA_Cmp_ID.Trim() + "' AND cm_id=" + Convert.ToInt32(vRmGstID) + " AND gs_cat='G'";
                    HTab = objTrn.GetDataTable(sql);
                    if (HTab.Rows.Count > 0)
                    {
                        bldatafind = true;
                        // Existing profile: its stored values are only collected, and nothing is
                        // written for this id.
                        vSPA_PID = Convert.ToInt64(HTab.Rows[0]["GS_ID"]);
                        vGstNo = Convert.ToString(HTab.Rows[0]["GS_Tl_Id"]);
                        vGstFN = Convert.ToString(HTab.Rows[0]["GS_NM"]);
                        vGstLN = Convert.ToString(HTab.Rows[0]["GS_NM1"]);
                        vGstNm = Convert.ToString(HTab.Rows[0]["GS_N"]);
                        vSPA_GT_ID = vSPA_GT_ID + (vSPA_GT_ID != "" ? "#" : "") + vSPA_PID;
                        vSPA_GTit = vSPA_GTit + (vSPA_GTit != "" ? "#" : "") + vGstNo;
                        vSPA_GF_Nm = vSPA_GF_Nm + (k != 0 ? "#" : "") + vGstFN;
                        vSPA_GL_Nm = vSPA_GL_Nm + (vSPA_GL_Nm != "" ? "#" : "") + vGstLN;
                        vSPA_Gst = vSPA_Gst + (vSPA_Gst != "" ? "#" : "") + vGstNm;
                    }
                    // No profile yet, so one is built from FO_GUEST, which is read under CompanyId
                    // rather than vSPA_Cmp_ID. If FO_GUEST has no such guest either, the id is
                    // skipped without error and the loop moves on.
                    if (bldatafind == false)
                    {
                        // gs_ty for the new row comes from the mmsp0m0103 entry with c_ind=1 for
                        // the company. The null test where it is stored covers a GetStringVal
                        // result of null.
                        sql = "SELECT in_id FROM mmsp0m0103 WHERE company_id='" + vSPA_Cmp_ID.Trim() + "' AND c_ind=1";
                        vGsType = objTrn.GetStringVal(sql);
                        sql = "SELECT guest_nm,Guest_title_Id,P1_Nm,O1_Nm,Add1,Add2,Add3,place,pin_cd,res_tel,email,mobile,dob,anniv_dt,SPOUCE_NM,OCCUPATION,LIKES_NARRATION,DISLIKES_NARRATION,country_id,Gend_ID,d1_id,Guest_Ty_ID,A14_Id,B14_Id,Df_1,Df_2,Df_3 FROM FO_GUEST WHERE Company_ID='" + CompanyId + "' AND Guest_Id=" + Convert.ToInt32(vRmGstID) + "";
                        DataTable dt;
                        dt = objTrn.GetDataTable(sql);
                        if (dt.Rows.Count > 0)
                        {
                            DataRow Rows = dt.Rows[0];
                            // Next GS_Id for the company is MAX(Gs_Id)+1, so 57 becomes 58. It is
                            // 1 when the lookup returns an empty string.
                            long vNewPID = GetMaxGstId(vSPA_Cmp_ID);
                            vGstNo = Rows["Guest_title_Id"].ToString().Trim();
                            vGstFN = Rows["O1_Nm"].ToString().Trim();
                            vGstLN = Rows["P1_Nm"].ToString().Trim();
                            // The full name is "Last, First" cut to 40 characters. A 30-character
                            // last name, the two-character separator and a 15-character first name
                            // make 47 characters, and only the first 40 are kept.
                            vGstNm = ((vGstLN + ", " + vGstFN).Length > 40 ? (vGstLN + ", " + vGstFN).Substring(0, 40) : vGstLN + ", " + vGstFN);
                            // GstNmInd 0 switches to the single guest_nm field. It becomes the
                            // last name, cut to 25 characters, and the full name, uncut.
                            if (GstNmInd == 0)
                            {
                                vGstLN = (Rows["guest_nm"].ToString().Trim().Length > 25 ? Rows["guest_nm"].ToString().Trim().Substring(0, 25) : Rows["guest_nm"].ToString().Trim());
                                vGstNm = Rows["guest_nm"].ToString().Trim();
                            }
                            vSPA_GT_ID = vSPA_GT_ID + (vSPA_GT_ID != "" ? "#" : "") + Convert.ToString(vNewPID);
                            vSPA_GTit = vSPA_GTit + (vSPA_GTit != "" ? "#" : "") + vGstNo;
                            vSPA_GF_Nm = vSPA_GF_Nm + (k != 0 ? "#" : "") + vGstFN;
                            vSPA_GL_Nm = vSPA_GL_Nm + (vSPA_GL_Nm != "" ? "#" : "") + vGstLN;
                            vSPA_Gst = vSPA_Gst + (vSPA_Gst != "" ? "#" : "") + vGstNm;
                            // If Gend_ID is present and U2_IND is 1, it maps to "1" for M or "2"
                            // for F in any case. If Gend_ID is empty, fnGetGender derives it from
                            // the title, giving "M" when the title has no default, and the code
                            // starts again from "3" before mapping.
                            GenderID = (Rows["Gend_ID"].ToString().Trim());
                            if (!string.IsNullOrEmpty(GenderID))
                            {
                                if (U2_IND == 1)
                                {
                                    if (GenderID.ToUpper() == "M") Def_Gender = "1";
                                    else if (GenderID.ToUpper() == "F") Def_Gender = "2";
                                }
                            }
                            else
                            {
                                GenderID = fnGetGender(vGstNo);
                                Def_Gender = "3";
                                if (U2_IND == 1)
                                {
                                    if (GenderID.ToUpper() == "M") Def_Gender = "1";
                                    else if (GenderID.ToUpper() == "F") Def_Gender = "2";
                                }
                            }
                            // With Y1_IND 1 and a d1_ID, the guest's E_id from FO_Guest_Inform
                            // (type '0') is kept as PR_ID only if fnGetPriceList finds a PR_NM for
                            // it under vSPA_Cmp_ID and outlet vSPA_OID. The PR_NM text itself
                            // serves only as that existence test.
                            if (Y1_IND == 1)
                            {
                                if (Rows["d1_ID"].ToString().Trim() != "")
                                {
                                    string strInfo;
                                    string sqlMkt;
                                    DataTable Mkt;
                                    string MktId;

                                    strInfo = Rows["d1_ID"].ToString().Trim();
                                    sqlMkt = "Select E_id from FO_Guest_Inform Where Company_Id = '" + CompanyId.Trim() + "' and Guest_Inform_Ty_Id = '0' and Guest_Inform_Id = '" + strInfo + "'";
                                    Mkt = objTrn.GetDataTable(sqlMkt);
                                    if (Mkt.Rows.Count > 0)
                                    {
                                        MktId = Mkt.Rows[0]["E_id"].ToString().Trim();
                                        if (MktId != "")
                                        {
                                            MKTCode = fnGetPriceList(vSPA_Cmp_ID, vSPA_OID, MktId);
                                            if (MKTCode != "")
                                            {
                                                mkt_code = MktId;
                                            }
                                        }
                                    }
                                }
                            }
                            bool bDiplomat;
                            // Guest_Ty_ID must be numeric, or the conversion throws and the method
                            // returns false. m_ind gets "1" for guests fnDiplomatGuest does not
                            // count. For guests it does count, INS_CODE stays as it was.
                            bDiplomat = fnDiplomatGuest(Convert.ToInt32(Rows["Guest_Ty_ID"].ToString().Trim()), CompanyId);
                            if (bDiplomat == false)
                            {
                                INS_CODE = "1";
                            }
                            // The profile is filed under vSPA_Cmp_ID with the new GS_Id. CM_id
                            // keeps the source guest id, which is what the lookup at the top of
                            // the loop matches on in later calls.
                            htRes["Company_id"] = vSPA_Cmp_ID;
                            htRes["GS_cat"] = "G";
                            htRes["GS_Id"] = vNewPID;
                            htRes["C_By"] = UserId;
                            htRes["C_Dt"] = fnDateTime;
                            htRes["CM_id"] = vRmGstID;
                            htRes["gs_ty"] = ((vGsType != null) ? vGsType.ToString() : "");
                            htRes["GS_Tl_Id"] = vGstNo;
                            htRes["GS_NM"] = vGstFN;
                            htRes["GS_NM1"] = vGstLN;
                            htRes["GS_N"] = vGstNm;
                            htRes["Gend_ID"] = GenderID;
                            htRes["K_IND"] = Def_Gender;
                            htRes["Add1"] = Rows["Add1"];
                            htRes["Add2"] = Rows["Add2"];
                            htRes["Add3"] = Rows["Add3"];
                            htRes["Pl"] = Rows["place"];
                            htRes["Pn"] = Rows["pin_cd"];
                            htRes["Rs_T"] = Rows["res_tel"];
                            htRes["Em"] = Rows["email"];
                            htRes["mb"] = Rows["mobile"];
                            // Contact-person fields are written as empty strings rather than
                            // copied from FO_GUEST.
                            htRes["Cn_Pr"] = "";
                            htRes["Cn_Ds"] = "";
                            htRes["Cn_Tl"] = "";
                            htRes["Ct_ID"] = Rows["country_id"];
                            htRes["U_By"] = UserId;
                            htRes["U_Dt"] = fnDateTime;
                            htRes["DB"] = Rows["dob"];
                            htRes["DOA"] = Rows["anniv_dt"];
                            htRes["SP_NM"] = Rows["SPOUCE_NM"];
                            htRes["J_NR"] = Rows["OCCUPATION"];
                            htRes["LK_NR"] = Rows["LIKES_NARRATION"];
                            htRes["HT_NR"] = Rows["DISLIKES_NARRATION"];
                            htRes["PR_ID"] = mkt_code;
                            htRes["m_ind"] = INS_CODE;
                            // Util.Insert_Data returns the statement text for the table and
                            // hashtable, and objTrn runs it. Any result other than "1" ends the
                            // run with CloseConnection(false) and false, and guests handled in
                            // earlier passes go through the same close.
                            sql = Util.Insert_Data("MMSP0M0030", htRes);
                            string result;
                            result = objTrn.ExecuteQry(sql);
                            if (result != "1")
                            {
                                objTrn.CloseConnection(false);
                                return false;
                            }

                        }
                    }
                }
                // Reached only when every new profile was inserted. The connection is closed with
                // true once for the whole list.
                objTrn.CloseConnection(true);
            }
            catch (Exception e)
            {
                // Any exception, including a FormatException from the Convert calls on ids, flags
                // and types, closes the connection with false and returns false.
                string strError = e.ToString().Trim();
                objTrn.CloseConnection(false);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the trimmed PR_NM of the first MMSP0M0305 row for the company, PR_ID and outlet,
        /// or an empty string when there is none. It runs on the objTrn set by the calling entry
        /// method. GetPriceList does the same lookup on its own connection.
        /// </summary>
        string fnGetPriceList(string Cmp_ID, string O_id, object PID)
        {
            string MKTCode = "";
            string sql = "SELECT PR_NM FROM MMSP0M0305 WHERE Company_id='" + Cmp_ID.Trim() + "' AND PR_ID='" + PID.ToString().Trim() + "' AND O_id='" + O_id.Trim() + "'";
            DataTable dt;
            dt = objTrn.GetDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                DataRow Rows = dt.Rows[0];
                MKTCode = Rows["PR_NM"].ToString().Trim();
            }
            return MKTCode;
        }

        /// <summary>
        /// Hands out the next number from the MMSP0M0024 counter for a company, outlet and type, on
        /// its own connection. With S_N 41 it writes 42 back and returns 42. With no row it inserts
        /// S_N 1 and returns 1. The select and the write are separate statements with no
        /// transaction around them.
        /// </summary>
        public long GetReserveNo(string companyId, string outletId, string type, string connStr)
        {
            long reserveCnt = 1;
            string sql;
            using (var con = new SqlConnection(connStr))
            {
                con.Open();
                sql = "SELECT * FROM MMSP0M0024 WHERE COMPANY_ID=@CompanyId AND O_ID=@OutletId AND R_TY=@Type";
                cmd = new SqlCommand(sql, con);
                AddReserveKeys(cmd, companyId, outletId, type);

                SqlDataAdapter adap = new SqlDataAdapter(cmd);
                DataTable Tab = new DataTable();
                int sqlcho;
                adap.Fill(Tab);

                if (Tab.Rows.Count > 0)
                {
                    reserveCnt = Convert.ToInt64(Tab.Rows[0]["S_N"]) + 1;
                    // Only the new count is concatenated into the text. The keys are passed as
                    // parameters through AddReserveKeys, exactly as in the select, so both
                    // statements match the same row.
                    sql = "UPDATE MMSP0M0024 SET S_N = " + reserveCnt + " WHERE COMPANY_ID=@CompanyId AND O_ID=@OutletId AND R_TY=@Type";
                    cmd = new SqlCommand(sql, con);
                    AddReserveKeys(cmd, companyId, outletId, type);
                    sqlcho = cmd.ExecuteNonQuery();
                }
                else
                {
                    sql = "INSERT INTO MMSP0M0024 (COMPANY_ID, R_TY, O_ID, S_N) VALUES (@CompanyId, @Type, @OutletId, 1)";
                    cmd = new SqlCommand(sql, con);
                    AddReserveKeys(cmd, companyId, outletId, type);
                    sqlcho = cmd.ExecuteNonQuery();
                }

            }
            return reserveCnt;
        }

        /// <summary>
        /// Binds the three counter keys, trimmed, so the select, update and insert in both
        /// GetReserveNo overloads match rows the same way. A null argument throws
        /// NullReferenceException at Trim.
        /// </summary>
        private static void AddReserveKeys(SqlCommand command, string companyId, string outletId, string type)
        {
            command.Parameters.AddWithValue("@CompanyId", companyId.Trim());
            command.Parameters.AddWithValue("@OutletId", outletId.Trim());
            command.Parameters.AddWithValue("@Type", type.Trim());
        }

        /// <summary>
        /// Next guest profile id for one company: the MAX(Gs_Id) text plus one, so "57" gives 58.
        /// An empty-string result gives 1, and any other non-numeric text makes the conversion
        /// throw. Nothing is reserved here, so the id is only taken once the caller inserts the
        /// row.
        /// </summary>
        public long GetMaxGstId(string companyId)
        {
            long maxGstId = 1;
            string sql = "SELECT MAX(Gs_Id) FROM MMSP0M0030 WHERE Company_Id = '" + companyId.Trim() + "'";
            string oReturn;
            oReturn = objTrn.GetStringVal(sql);
            if (oReturn != "")
            {
                maxGstId = Convert.ToInt64(oReturn) + 1;
            }
            return maxGstId;
        }

        /// <summary>
        /// Default gender for a title code, read from FO_GUEST_INFORM rows of type 'T'. No row, a
        /// DBNull or an empty value all give "M", so the result is never empty.
        /// </summary>
        string fnGetGender(string vTit)
        {
            string Def_Gend_ID;
            string sqlStr;
            sqlStr = "SELECT Def_Gend_ID FROM FO_GUEST_INFORM WHERE guest_inform_ty_id='T' AND Guest_Inform_ID='" + vTit.Trim() + "'";
            DataTable tabDesCd = objTrn.GetDataTable(sqlStr);
            Def_Gend_ID = "";

            if (tabDesCd.Rows.Count > 0)
            {
                Def_Gend_ID = tabDesCd.Rows[0]["Def_Gend_ID"] != System.DBNull.Value ? tabDesCd.Rows[0]["Def_Gend_ID"].ToString().Trim() : "";
            }
            if (string.IsNullOrEmpty(Def_Gend_ID))
            {
                Def_Gend_ID = "M";
            }
            return Def_Gend_ID;
        }

        /// <summary>
        /// Same lookup as fnGetPriceList, but on its own connection with parameters. ExecuteScalar
        /// returns null when no row matches and DBNull when PR_NM is null, and both give an empty
        /// string.
        /// </summary>
        public string GetPriceList(string cmpId, string oId, object pId, string connStr)
        {
            string MKTCode = "";
            string query = "SELECT PR_NM FROM MMSP0M0305 WHERE Company_id = @CmpId AND PR_ID = @PrId AND O_id = @OId";

            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.AddWithValue("@CmpId", cmpId.Trim());
                cmd.Parameters.AddWithValue("@PrId", pId.ToString().Trim());
                cmd.Parameters.AddWithValue("@OId", oId.Trim());
                conn.Open();
                object result = cmd.ExecuteScalar();
                if (result != null && result != System.DBNull.Value)
                {
                    MKTCode = result.ToString().Trim();
                }
            }

            return MKTCode;
        }

        /// <summary>
        /// Counts FO_GUEST_INFORM rows of type 'G' for this id where TARIFF_APPL_IND is null and
        /// TAX_APPL_IND, read as 0 when null, equals 1. Any such row makes the result true.
        /// fnDiplomatGuest runs the same test through objTrn.
        /// </summary>
        public bool IsDiplomatGuest(long vGstID, string companyId, string connStr)
        {
            bool isDiplomat = false;
            string query = "SELECT COUNT(*) FROM fo_guest_inform WHERE Company_ID = @CompanyId AND guest_inform_ty_id = 'G' AND TARIFF_APPL_IND IS NULL AND ISNULL(TAX_APPL_IND, 0) = 1 AND Guest_INFORM_ID = @GuestId";

            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.AddWithValue("@CompanyId", companyId.Trim());
                cmd.Parameters.AddWithValue("@GuestId", vGstID.ToString());
                conn.Open();
                object result = cmd.ExecuteScalar();
                int count = 0;
                if (result != null && result != System.DBNull.Value)
                {
                    count = Convert.ToInt32(result);
                }
                isDiplomat = count > 0;
            }

            return isDiplomat;
        }
        #endregion

        #region "TRANSACTIONAL - ROOM BOOKING"
        /// <summary>
        /// Builds the SPA booking for one front-office reservation. It reads the FO_RESERVE header
        /// and its FO_RESERVE_DET guests and copies the matching tariff profile rows. It maps the
        /// package through AAFO0M0086 to a target company, outlet, package and price list, inserts
        /// the booking rows and stores the new numbers on FO_Reserve. sCurrentOperation "O" first
        /// deletes the booking rows recorded for this reservation, and "N" draws fresh numbers from
        /// MMSP0M0024.
        /// </summary>
        public bool fnSPA_ResCreation(string sCurrentOperation, long EDbReservNo, string Constr, string CompanyId, string GlobalTime,
        string iRoomTypeCode, string iRatePlanCode)
        {
            bool result = false;
            string sql = "";
            string Rev_DT = "", Rev_Dt = "";
            // pkgCont holds the A_8 setting of the price list. The value "2" blanks the package
            // amount on MMSP0M0001 and adds a per-day MMSP0M0990 row instead.
            string pkgCont = "0";
            double pRate = 0;
            // Dyno is set only by the "O" branch, to the D_No of the existing booking. For any
            // other operation it is still 0 wherever it is used.
            long Dyno = 0;
            string RevNo = "", MaxResult = "", Dlyno = "";
            string revNo = "";
            string cmpId = "", oid = "", packageId = "", titleId = "", titleStr = "", titleFirstNm = "", titleLastNm = "";
            string vSPA_G_NM_All = "", vSPA_GTit_All = "", vSPA_GF_NM_All = "", vSPA_GL_NM_All = "", vSPA_Gst = "";

            SqlConnection sqlConn = new SqlConnection(Constr);
            SqlCommand sqlCmd = new SqlCommand();
            long p_Id = 0;
            long GSid = 0;

            #region "VAR DECLARATION"
            string roomTypeId = "",
            rateTypeId = "",
            curr = "",
            strAdate = "",
            strAdateFmt = "",
            iCutOff = "",
            rep = "",
            tariffId = "",
            strtariffId = "",
            strDdate = "";
            int pax = 0;
            string profile = "",
            profileKey = "";

            decimal disCPer = 0;
            decimal disCAmt = 0;
            int proTaxApap = 0;
            string s_id = "", spid = "", s_prid = "";

            objTrn = new DBConTrn(Constr);
            objCon = new DBCon(Constr);

            int K_Tax = 0;
            #endregion

            #region "INITALIZE VARIABLES"
            try
            {
                objTrn.OpenConnection();

                #region "GET RESERVE"

                // The header is found by r_no but carries its own RESERVE_NO, which replaces
                // EDbReservNo below. The select adds the tariff discount columns, with nulls read
                // as 0, and the arrival date as six-character yymmdd text (style 12) for the
                // tariff date-range test.
                sql = "SELECT isnull(TARIFF_DISC_PER,0)as TARIFFDISCPER ,isnull(TARIFF_DISC_AMT,0) as TARIFFDISCAMT ,CONVERT(varchar(6), ARRIVAL_DT, 12) as DateFormate ,* FROM FO_RESERVE WHERE COMPANY_ID='" + CompanyId + "' AND r_no='" + EDbReservNo + "'";
                DataTable dtRes = objTrn.GetDataTable(sql);
                // Each numbered step writes its SQL through LogFileErr, so a log line can be
                // matched to the statement here and shows how far a run got.
                LogFileErr("step 1" + sql);
                // With no header row, every value below stays empty and EDbReservNo keeps the
                // caller's value.
                if (dtRes.Rows.Count > 0)
                {
                    revNo = (dtRes.Rows[0]["R_NO"].ToString().Trim());
                    roomTypeId = (dtRes.Rows[0]["ROOM_TY_ID"].ToString().Trim());
                    rateTypeId = (dtRes.Rows[0]["RATE_TY_ID"].ToString().Trim());
                    curr = (dtRes.Rows[0]["CURRENCY_ID"].ToString().Trim());
                    strAdate = (dtRes.Rows[0]["ARRIVAL_DT"].ToString().Trim());
                    // From here on EDbReservNo is the RESERVE_NO column, and the detail query, the
                    // tariff copies and the FO_Reserve update all key on it. An empty value makes
                    // Convert.ToInt32 throw, and the method returns false.
                    EDbReservNo = Convert.ToInt32(dtRes.Rows[0]["RESERVE_NO"].ToString().Trim());
                    strAdateFmt = (dtRes.Rows[0]["DateFormate"].ToString().Trim());
                }
                #endregion

                #region "GET RESERVE DETAIL"
                // Returns one row per reservation with each guest column joined by STRING_AGG.
                // Most lists use "# " as the separator and the last names use "#", so after
                // Split('#') later items start with a space and the guest loop trims them.
                // STRING_AGG leaves out NULL values, so a guest with a null field shortens only
                // that list.
                sql = "SELECT RESERVE_NO, STRING_AGG(GUEST_NM, '# ') AS vSPA_G_NM_All, STRING_AGG(GUEST_TITLE_ID, '# ') AS vSPA_GTit_All, STRING_AGG(C2_N1, '# ') AS vSPA_GF_NM_All, STRING_AGG(C2_N2, '#') AS vSPA_GL_NM_All, STRING_AGG(G_ID, '# ') AS SPA_Guest_ID_All from  FO_RESERVE_DET  WHERE COMPANY_ID='" + CompanyId + "' AND RESERVE_NO='" + EDbReservNo + "' GROUP BY RESERVE_NO ";
                DataTable DR_Rooms = objTrn.GetDataTable(sql);
                LogFileErr("step 2" + sql);
                #endregion

                #region "TARIFF"
                // Finds the tariff package for the header's room type, rate type and currency
                // whose FROM_DT..TO_DT range holds the yymmdd arrival text and whose D_IND is
                // null. Only the first row's PK_Id is used. The same PK_Id also goes into rep and
                // strtariffId, which later fill the C_BY and U_BY columns of the new rows.
                sql = " Select PK_Id from FO_ROOM_TYPE_TARIFF where Company_Id ='" + CompanyId + "' and Room_Ty_Id ='" + roomTypeId + "' and Rate_Ty_Id ='" + rateTypeId + "' and Currency_Id='" + curr + "'  And '" + strAdateFmt + "' >= FROM_DT And '" + strAdateFmt + "' <= TO_DT  AND D_IND IS NULL ";
                DataTable hdtTariff;
                hdtTariff = objTrn.GetDataTable(sql);
                LogFileErr("step 3" + sql);

                if (hdtTariff.Rows.Count > 0)
                {
                    tariffId = (hdtTariff.Rows[0]["PK_Id"].ToString().Trim());
                    strtariffId = (hdtTariff.Rows[0]["PK_Id"].ToString().Trim());
                    rep = (hdtTariff.Rows[0]["PK_Id"].ToString().Trim());
                }
                // Turns the PK_Id text into a quoted IN list: "5,7" becomes "'5','7'" and a single
                // "5" becomes "'5'".
                if (tariffId != "")
                {
                    string[] stringArr = tariffId.Split(',');
                    tariffId = "";
                    if (stringArr.Length > 0)
                    {
                        for (int t = 0; t < stringArr.Length; t++)
                        {
                            if (tariffId == "") tariffId = "'" + stringArr[t] + "'";
                            else tariffId = tariffId + ",'" + stringArr[t] + "'";
                        }
                    }
                }

                // With no tariff id, no profile rows are copied. The run then continues and stops
                // at the package check further down, unless AAFO0M0121 already has rows for this
                // reserve number.
                if (tariffId != "")
                {
                    // Each AAFO0M0120 row of the tariff profile is copied twice, into AAFO0M0121
                    // and into AAFO0M0279, and both copies are tied to EDbReservNo.
                    sql = "Select * from AAFO0M0120 Where Company_Id ='" + CompanyId.Trim() + "' and  P_Id in (" + tariffId + ")";
                    LogFileErr("step 4" + sql);
                    DataTable dtTarrifProfile;
                    dtTarrifProfile = objTrn.GetDataTable(sql);
                    if (dtTarrifProfile.Rows.Count > 0)
                    {
                        for (int row = 0; row < dtTarrifProfile.Rows.Count; row++)
                        {
                            #region "AAFO0M0121"
                            Hashtable htmap = new Hashtable();
                            profile = (dtTarrifProfile.Rows[row]["P_Id"].ToString().Trim());
                            // S_No is added only on the first row of each run of equal P_Id
                            // values, and it is always 2 (dCnt 1 plus 1). Rows with P_Id 5, 5, 7
                            // get S_No 2, none and 2, so the column is left out of the second
                            // insert.
                            if (profileKey != profile)
                            {
                                int dCnt = 1;
                                htmap.Add("S_No", dCnt + 1);
                            }
                            htmap.Add("COMPANY_ID", CompanyId);
                            htmap.Add("R_NO", EDbReservNo);
                            htmap.Add("P_ID", dtTarrifProfile.Rows[row]["P_ID"].ToString().Trim());
                            htmap.Add("SR_NO", dtTarrifProfile.Rows[row]["SR_NO"].ToString().Trim());
                            htmap.Add("S_DT", null);
                            htmap.Add("R_IND", 1);
                            htmap.Add("P_IND", null);
                            htmap.Add("C_UR", dtTarrifProfile.Rows[row]["C_UR"].ToString().Trim());
                            htmap.Add("Q_TY", 1);
                            htmap.Add("IT_ID", null);
                            htmap.Add("IT_NM", dtTarrifProfile.Rows[row]["IT_NM"].ToString().Trim());
                            htmap.Add("RT_A", dtTarrifProfile.Rows[row]["RT_A"].ToString().Trim());
                            htmap.Add("RT_C1", null);
                            htmap.Add("RT_C2", null);
                            htmap.Add("RT_C3", null);
                            htmap.Add("RT_RM", dtTarrifProfile.Rows[row]["RT_RM"].ToString().Trim());
                            htmap.Add("CH_TY", dtTarrifProfile.Rows[row]["CH_TY"].ToString().Trim());
                            // B_IND is 1 only when the source text is exactly "1"; anything else
                            // is stored as null. H_IND is always "P" and the quantity is always 1.
                            htmap.Add("B_IND", dtTarrifProfile.Rows[row]["b_ind"].ToString().Trim() == "1" ? (object)1 : null);
                            htmap.Add("C_IND", null);
                            htmap.Add("H_IND", "P");
                            htmap.Add("C_BY", dtTarrifProfile.Rows[row]["C_BY"].ToString().Trim());
                            htmap.Add("U_By", dtTarrifProfile.Rows[row]["U_By"].ToString().Trim());
                            htmap.Add("CH_D", dtTarrifProfile.Rows[row]["CH_D"].ToString().Trim());
                            string sqlStr = Util.Insert_Data("AAFO0M0121", htmap);
                            string sqlresult = objTrn.ExecuteQry(sqlStr);
                            if (sqlresult != "1")
                            {
                                LogFileErr("step 5" + sqlStr);
                                objTrn.CloseConnection(false);
                                return false;
                            }
                            #endregion

                            #region "AAFO0M0279"
                            // The AAFO0M0279 copy is marked RES_IND "R" with PS_NO 2 and S_NO 1 on
                            // every row. Empty source values become null, P_ID is left out when
                            // empty, and IT_ID appears only when IT_NM is filled.
                            Hashtable htResDT = new Hashtable();
                            htResDT.Add("COMPANY_ID", dtTarrifProfile.Rows[row]["COMPANY_ID"].ToString().Trim());
                            htResDT.Add("RES_IND", "R");
                            htResDT.Add("RESER_NO", EDbReservNo);
                            int sn = 1;
                            htResDT.Add("PS_NO", (sn + 1));
                            htResDT.Add("S_NO", sn);
                            if (dtTarrifProfile.Rows[row]["P_ID"].ToString().Trim() != "") htResDT.Add("P_ID", (dtTarrifProfile.Rows[row]["P_ID"].ToString().Trim()));
                            htResDT.Add("SR_NO", (dtTarrifProfile.Rows[row]["SR_NO"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["SR_NO"].ToString().Trim()));
                            htResDT.Add("S_DT", (dtTarrifProfile.Rows[row]["S_DT"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["S_DT"].ToString().Trim()));
                            htResDT.Add("E_DT", (dtTarrifProfile.Rows[row]["E_DT"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["E_DT"].ToString().Trim()));
                            htResDT.Add("R_IND", 1);
                            htResDT.Add("C_UR", (dtTarrifProfile.Rows[row]["C_UR"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["C_UR"].ToString().Trim()));
                            htResDT.Add("IT_NM", (dtTarrifProfile.Rows[row]["IT_NM"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["IT_NM"].ToString().Trim()));
                            if (dtTarrifProfile.Rows[row]["IT_NM"].ToString().Trim() != "") htResDT.Add("IT_ID", (dtTarrifProfile.Rows[row]["IT_ID"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["IT_ID"].ToString().Trim()));
                            htResDT.Add("RT_A", (dtTarrifProfile.Rows[row]["RT_A"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["RT_A"].ToString().Trim()));
                            htResDT.Add("RT_C1", (dtTarrifProfile.Rows[row]["RT_C1"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["RT_C1"].ToString().Trim()));
                            htResDT.Add("RT_C2", (dtTarrifProfile.Rows[row]["RT_C2"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["RT_C2"].ToString().Trim()));
                            htResDT.Add("RT_C3", (dtTarrifProfile.Rows[row]["RT_C3"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["RT_C3"].ToString().Trim()));
                            htResDT.Add("CH_TY", (dtTarrifProfile.Rows[row]["CH_TY"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["CH_TY"].ToString().Trim()));
                            htResDT.Add("B_IND", (dtTarrifProfile.Rows[row]["B_IND"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["B_IND"].ToString().Trim()));
                            htResDT.Add("C_IND", (dtTarrifProfile.Rows[row]["C_IND"].ToString().Trim() == "" ? null : dtTarrifProfile.Rows[row]["C_IND"].ToString().Trim()));
                            htResDT.Add("D_P", 1);
                            string strResDT = Util.Insert_Data("AAFO0M0279", htResDT);
                            sqlresult = objTrn.ExecuteQry(strResDT);
                            if (sqlresult != "1")
                            {
                                LogFileErr("step 6" + strResDT);
                                objTrn.CloseConnection(false);
                                return false;
                            }
                            // profileKey is updated only after both inserts succeed, and the S_No
                            // test on the next row uses it.
                            profileKey = profile.Trim();
                            #endregion
                        }
                    }
                }

                #endregion

                string sqlPackage;
                sqlPackage = "SELECT TOP 1 P_ID  FROM AAFO0M0121 WHERE COMPANY_ID='" + CompanyId + "' AND R_NO='" + EDbReservNo + "'";
                LogFileErr("step 7" + sqlPackage);
                DataTable DRTarrif;
                DRTarrif = objTrn.GetDataTable(sqlPackage);

                // s_id becomes the first P_ID found in AAFO0M0121 for this reserve number,
                // including rows just inserted. The package mapping, the guest loop and the abort
                // check below all depend on it.
                sqlPackage = "SELECT distinct P_ID  FROM AAFO0M0121 WHERE COMPANY_ID='" + CompanyId + "' AND R_NO='" + EDbReservNo + "'";
                LogFileErr("step 8" + sqlPackage);
                DataTable dtGSName;
                dtGSName = objTrn.GetDataTable(sqlPackage);

                if (dtGSName.Rows.Count > 0)
                {
                    s_id = dtGSName.Rows[0]["P_ID"].ToString();
                }

                // reserv details
                if (dtRes.Rows.Count > 0)
                {
                    // Header values serve as defaults. GUEST_ID and PAX must be numeric or the
                    // conversion throws. The guest loop replaces the id and name values when
                    // detail rows exist.
                    p_Id = Convert.ToInt32(dtRes.Rows[0]["GUEST_ID"].ToString().Trim());
                    titleId = (dtRes.Rows[0]["GUEST1_TITLE_ID"].ToString().Trim());
                    titleFirstNm = (dtRes.Rows[0]["C2_N1"].ToString().Trim());
                    titleLastNm = (dtRes.Rows[0]["C2_N2"].ToString().Trim());
                    titleStr = (dtRes.Rows[0]["GUEST1_NM"].ToString().Trim());
                    cmpId = CompanyId;
                    roomTypeId = dtRes.Rows[0]["ROOM_TY_ID"].ToString().Trim();
                    GSid = Convert.ToInt32(dtRes.Rows[0]["GUEST_ID"].ToString().Trim());
                    strAdate = (dtRes.Rows[0]["ARRIVAL_DT"].ToString().Trim());
                    iCutOff = (dtRes.Rows[0]["ARRIVAL_TM"].ToString().Trim());
                    pax = Convert.ToInt32(dtRes.Rows[0]["PAX"].ToString().Trim());
                    strDdate = dtRes.Rows[0]["DEPARTURE_DT"].ToString().Trim();
                    curr = (dtRes.Rows[0]["CURRENCY_ID"].ToString().Trim());
                    rateTypeId = (dtRes.Rows[0]["RATE_TY_ID"].ToString().Trim());
                    // Discounts come from the isnull-wrapped columns, so a null discount reads as
                    // 0. disCAmt is later subtracted from the package amount.
                    disCPer = Convert.ToDecimal(dtRes.Rows[0]["TARIFFDISCPER"] != null && dtRes.Rows[0]["TARIFFDISCPER"].ToString().Trim() != "" ? Convert.ToDouble(dtRes.Rows[0]["TARIFFDISCPER"].ToString().Trim()) : 0);
                    disCAmt = Convert.ToDecimal(dtRes.Rows[0]["TARIFFDISCAMT"] != null && dtRes.Rows[0]["TARIFFDISCAMT"].ToString().Trim() != "" ? Convert.ToDouble(dtRes.Rows[0]["TARIFFDISCAMT"].ToString().Trim()) : 0);
                }

                // Guest Name
                if (DR_Rooms.Rows.Count > 0)
                {
                    // The aliases cross over here: vSPA_Gst receives the guest names and
                    // vSPA_G_NM_All receives the G_ID list.
                    vSPA_Gst = DR_Rooms.Rows[0]["vSPA_G_NM_All"].ToString().Trim();
                    vSPA_GTit_All = DR_Rooms.Rows[0]["vSPA_GTit_All"].ToString().Trim();
                    vSPA_GF_NM_All = DR_Rooms.Rows[0]["vSPA_GF_NM_All"].ToString().Trim();
                    vSPA_GL_NM_All = DR_Rooms.Rows[0]["vSPA_GL_NM_All"].ToString().Trim();
                    vSPA_G_NM_All = DR_Rooms.Rows[0]["SPA_Guest_ID_All"].ToString().Trim();
                }

                // price levle 
                sqlPackage = "SELECT * FROM AAFO0M0086 WHERE Company_ID='" + CompanyId.Trim() + "' AND FO_P_ID='" + s_id + "' AND R_Ty_ID='" + rateTypeId.Trim() + "'  AND Currency_ID='" + curr + "' AND  '" + FndateFormate(Convert.ToDateTime(strAdate).ToString("dd-MM-yyyy")) + "' BETWEEN WEF AND Valid_Upto ";
                LogFileErr("step9" + sqlPackage);
                DataTable dtPCode;
                dtPCode = objTrn.GetDataTable(sqlPackage);
                if (dtPCode.Rows.Count > 0)
                {
                    oid = Convert.ToString(dtPCode.Rows[0]["S_OUT_ID"]).Trim();
                    spid = Convert.ToString(dtPCode.Rows[0]["S_P_ID"]).Trim();
                }

                // When the company row exists, its D_IND must convert to an integer, or the run
                // fails with false through the catch block.
                sqlPackage = " SELECT IN_GST_IND, k_Tax, OTH_CLB_APPL, COMMON_INTFC_IND, D_IND FROM MST_COMPANY WHERE Company_ID = '" + CompanyId.Trim() + "' ";
                LogFileErr("step10" + sqlPackage);
                DataTable dtPower = objTrn.GetDataTable(sqlPackage);
                if (dtPower.Rows.Count > 0)
                {
                    K_Tax = Convert.ToInt32(dtPower.Rows[0]["D_IND"].ToString().Trim());
                }

                // A reservation with no package ends the run here with CloseConnection(false),
                // before anything is deleted. The tariff copies made above go through the same
                // close.
                if (s_id == "") { objTrn.CloseConnection(false); return false; }
                #endregion

                #region "DELETE RESERVE"
                // Operation "O" removes the booking previously built for this reservation.
                // FO_Reserve.SP_Res_No gives its R_No; empty text throws and 0 ends the run with
                // false. MMSP0M0001 then gives its D_No in Dyno, and the R_No found again by that
                // D_No goes into Dlyno. These lookups use objCon, not objTrn.
                if (sCurrentOperation == "O")
                {
                    if (EDbReservNo != 0)
                    {
                        sqlPackage = "Select SP_Res_No From FO_Reserve Where Company_ID='" + CompanyId.Trim() + "' And Reserve_No=" + EDbReservNo + "";
                        string resDb;
                        resDb = objCon.Getstringvalue(sqlPackage);
                        long reNo = Convert.ToInt64(resDb);
                        if (reNo == 0) { objTrn.CloseConnection(false); return false; }

                        sqlPackage = "Select D_No from MMSP0M0001 Where Company_ID='" + cmpId + "' And O_ID='" + oid.Trim() + "' And R_No=" + reNo + "";
                        string dNo;
                        dNo = objCon.Getstringvalue(sqlPackage);
                        Dyno = Convert.ToInt64(dNo);
                        RevNo = Convert.ToString(reNo);
                        sqlPackage = "Select R_No from MMSP0M0001 Where Company_ID='" + cmpId + "' And O_ID='" + oid.Trim() + "' And D_No=" + Dyno + "";
                        string rNo;
                        rNo = objCon.Getstringvalue(sqlPackage);
                        if (rNo != "")
                        {
                            if (!string.IsNullOrEmpty(Dlyno)) Dlyno += ",";
                            Dlyno += rNo;
                        }
                        // Deletes run in this order on objTrn. MMSP0M0003 is filtered on D_NO
                        // using the R_No list, which matches the insert below that writes RevNo
                        // into its D_NO. MMSP0M0010 is filtered on R_NO using the same list.
                        sqlPackage = "DELETE FROM MMSP0M0001 WHERE COMPANY_ID='" + cmpId.Trim() + "' AND D_NO = '" + Dyno + "' AND O_ID='" + oid.Trim() + "'";
                        objTrn.ExecuteQry(sqlPackage);
                        sqlPackage = "DELETE FROM MMSP0M0002 WHERE COMPANY_ID='" + cmpId.Trim() + "' AND O_ID='" + oid.Trim() + "' AND R_NO IN (" + RevNo + ")";
                        objTrn.ExecuteQry(sqlPackage);
                        sqlPackage = "DELETE FROM MMSP0M0003 WHERE COMPANY_ID='" + cmpId.Trim() + "' AND D_NO IN (" + Dlyno + ") AND O_ID='" + oid.Trim() + "'";
                        objTrn.ExecuteQry(sqlPackage);
                        sqlPackage = "DELETE FROM MMSP0M0010 WHERE COMPANY_ID='" + cmpId.Trim() + "' AND O_ID='" + oid.Trim() + "' AND R_NO IN (" + Dlyno + ")";
                        objTrn.ExecuteQry(sqlPackage);
                        sqlPackage = "DELETE FROM MMSP0M0990 WHERE COMPANY_ID='" + cmpId.Trim() + "' AND D_NO = '" + Dyno + "' AND O_ID='" + oid.Trim() + "'";
                        objTrn.ExecuteQry(sqlPackage);
                    }
                }
                #endregion

                #region "MMSP0M0111"                
                // Looks for a MMSP0M0111 row whose d_no equals the FO_RESERVE R_NO. When none
                // exists, a new D number is taken from the "D" counter and inserted, with creator
                // and updater set to the tariff id text. When one does exist, dNo1 stays empty.
                sqlPackage = " SELECT * FROM MMSP0M0111  WHERE COMPANY_ID='" + cmpId + "' and o_id='" + oid + "' and d_no ='" + revNo + "'";
                LogFileErr("step11" + sqlPackage);
                DataTable dtDestCode;
                dtDestCode = objTrn.GetDataTable(sqlPackage);
                string dNo1 = "";
                if (dtDestCode.Rows.Count == 0)
                {
                    // fnReserveNo advances the counter through objTrn. If its own statement fails,
                    // it returns "Failed" instead of a number.
                    dNo1 = fnReserveNo(cmpId, oid, "D");
                    Hashtable htRes1 = new Hashtable();
                    htRes1["COMPANY_ID"] = cmpId;
                    htRes1["D_NO"] = dNo1;
                    htRes1["O_ID"] = oid;
                    htRes1["C_BY"] = rep;
                    htRes1["C_DT"] = GlobalTime;
                    htRes1["U_BY"] = strtariffId;
                    htRes1["U_DT"] = GlobalTime;
                    sqlPackage = Util.Insert_Data("MMSP0M0111", htRes1);
                    string sqlresult;
                    sqlresult = objTrn.ExecuteQry(sqlPackage);
                    if (sqlresult != "1")
                    {
                        LogFileErr("step13" + sqlPackage);
                        objTrn.CloseConnection(false);
                        return false;
                    }
                }
                #endregion

                // Everything from the guest loop to the FO_Reserve update runs only when the
                // aggregated first-name list is non-empty. Otherwise the method still closes with
                // true after the tariff copies and the MMSP0M0111 insert.
                if (vSPA_GF_NM_All != "")
                {
                    // The five lists are indexed in step with the id list, so if any of them has
                    // fewer entries, indexing throws and the run returns false. SPA_P_ID comes
                    // from the single s_id, so guests beyond its entries reuse its first package.
                    string[] strArrGst_ID = vSPA_G_NM_All.Split('#');
                    string[] strArrGTit = vSPA_GTit_All.Split('#');
                    string[] strArrGF_Nm = vSPA_GF_NM_All.Split('#');
                    string[] strArrGL_Nm = vSPA_GL_NM_All.Split('#');
                    string[] strArrGst = vSPA_Gst.Split('#');
                    string[] SPA_P_ID = s_id.Split(',');

                    int day = 0;
                    int k = 0;
                    for (k = 0; k < strArrGst_ID.Length; k++)
                    {
                        p_Id = Convert.ToInt32(strArrGst_ID[k].Trim());
                        titleId = strArrGTit[k].Trim();
                        titleFirstNm = strArrGF_Nm[k].Trim();
                        // Last names are cut to 25 characters and full names to 40, the same
                        // limits used for the inserted rows.
                        titleLastNm = (strArrGL_Nm[k].Trim().Length > 25 ? strArrGL_Nm[k].Trim().Substring(0, 25) : strArrGL_Nm[k].Trim());
                        titleStr = (strArrGst[k].Length > 40 ? strArrGst[k].Substring(0, 40) : strArrGst[k]);
                        if (SPA_P_ID.Length > k) s_id = SPA_P_ID[k].Trim();
                        else s_id = SPA_P_ID[0].Trim();
                        DateTime timeOne = Convert.ToDateTime(strAdate);
                        DateTime timeTwo = Convert.ToDateTime(strDdate);
                        // Nights run from arrival to the day before departure, or cover just the
                        // arrival day for a same-day stay. Arrival on day 1 and departure on day 4
                        // gives days 1, 2 and 3, which leaves Rev_DT as day 3 in yyyyMMdd form.
                        DateTime checkoutDt = timeOne == timeTwo ? timeTwo : timeTwo.AddDays(-1);
                        DateTime RevDate = timeOne;
                        while (RevDate <= checkoutDt)
                        {
                            Rev_DT = RevDate.ToString("yyyyMMdd");
                            // The mapping is filtered on GlobalTime, not on Rev_DT, so every pass
                            // reads the same row. A match replaces cmpId, oid, spid and s_prid
                            // with the mapped company, outlet, package and price list.
                            sqlPackage = "SELECT S_CMP_ID,S_OUT_ID,S_P_ID,S_PR_ID FROM AAFO0M0086 WHERE Company_ID='" + CompanyId.Trim() + "' AND FO_P_ID='" + s_id + "' AND R_Ty_ID='" + rateTypeId.Trim() + "' AND Currency_ID='" + curr.Trim() + "' AND '" + GlobalTime + "' BETWEEN WEF AND Valid_Upto";
                            LogFileErr("step14" + sqlPackage);
                            DataTable dtPCode1;
                            dtPCode1 = objTrn.GetDataTable(sqlPackage);
                            if (dtPCode1.Rows.Count > 0)
                            {
                                cmpId = dtPCode1.Rows[0]["S_CMP_ID"].ToString().Trim();
                                oid = dtPCode1.Rows[0]["S_OUT_ID"].ToString().Trim();
                                spid = dtPCode1.Rows[0]["S_P_ID"].ToString().Trim();
                                s_prid = dtPCode1.Rows[0]["S_PR_ID"].ToString().Trim();
                            }
                            RevDate = RevDate.AddDays(1);
                        }

                        sqlPackage = "select * from MMSP0M0001 where company_id='" + cmpId + "' and o_id='" + oid + "' and R_no ='" + dNo1 + "'";
                        LogFileErr("step15" + sqlPackage);
                        DataTable dtRevno;
                        dtRevno = objTrn.GetDataTable(sqlPackage);
                        // For "N", an R number is drawn from the "R" counter when no MMSP0M0001
                        // row carries R_no dNo1. This happens once per guest, so the counter
                        // advances for each guest and RevNo keeps the last value. Other operations
                        // keep the RevNo set by the delete branch.
                        if (sCurrentOperation == "N")
                        {
                            sqlPackage = " select r_no from mmsp0m0001 where company_id='" + cmpId + "' and o_id='" + oid + "'  and R_no ='" + dNo1 + "'";
                            string resRno;
                            resRno = objTrn.GetStringVal(sqlPackage);
                            LogFileErr("step16" + sqlPackage);
                            if (resRno == "")
                            {
                                RevNo = fnReserveNo(cmpId, oid, "R");
                            }
                        }
                    }

                    // The inserts from here on run once, after the guest loop. They therefore use
                    // the last guest's id and names, the last night's date and the last mapping
                    // found.
                    Hashtable htRes11 = new Hashtable();

                    htRes11["COMPANY_ID"] = cmpId;
                    htRes11["R_No"] = RevNo;
                    // D_NO is the new D number for "N" and the deleted booking's D_No otherwise.
                    // T_DT is the last night and F_TM is the header's arrival time.
                    htRes11["D_NO"] = sCurrentOperation == "N" ? dNo1 : Convert.ToString(Dyno);
                    htRes11["O_ID"] = oid;
                    htRes11["T_DT"] = Rev_DT;
                    htRes11["F_TM"] = iCutOff;
                    string sqlPackage1 = "";
                    string totalCutOff = "";
                    if (sCurrentOperation == "N")
                    {
                        // For "N" only: T_ID gets the package's first TR_ID from MMSP0M0107, and
                        // the later assignment of s_prid to T_ID then replaces it.
                        sqlPackage = "Select Top 1 TR_ID from MMSP0M0107 where COMPANY_ID='" + cmpId + "'  AND O_ID='" + oid + "' And PK_ID='" + spid + "'";
                        LogFileErr("step17" + sqlPackage);
                        packageId = objTrn.GetStringVal(sqlPackage);
                        if (packageId != "")
                        {
                            htRes11["T_ID"] = packageId;
                        }
                        // That TR_ID also selects the MMSP0M0104 row whose TR_D and TR_P are
                        // combined by PrcCalcTime into an offset. The offset is "00:30" when there
                        // is no row.
                        sqlPackage = "SELECT TR_ID,TR_NM,TR_D,TR_P  FROM MMSP0M0104  WHERE COMPANY_ID='" + cmpId + "'  AND O_ID='" + oid + "'And TR_ID='" + packageId + "'";
                        LogFileErr("step18" + sqlPackage);
                        DataTable DT;
                        DT = objTrn.GetDataTable(sqlPackage);
                        string cutOff = "00:30";
                        if (DT.Rows.Count > 0)
                        {
                            string days = DT.Rows[0]["TR_D"].ToString().Trim();
                            string Time = DT.Rows[0]["TR_P"].ToString().Trim();
                            cutOff = PrcCalcTime(days, Time);
                        }
                        // The offset is added to the arrival time, so "00:30" plus "10:45" gives
                        // "11:15". For operations other than "N", totalCutOff stays empty.
                        totalCutOff = PrcCalcTime(cutOff, iCutOff);
                        htRes11["T_TM"] = totalCutOff;
                    }
                    htRes11["P_X"] = pax.ToString();
                    htRes11["R_FOR"] = "P";
                    // The revenue id for category "P" is the package's B_ID in MMSP0M0106.
                    htRes11["rv_id"] = fnGetRevenue(cmpId, oid, "P", spid);
                    htRes11["P_ID"] = spid;
                    // Sums the non-zero charge-type amounts of package spid in price list s_prid.
                    // A SUM over no rows returns DBNull, which leaves pk_am, PR_C and pRate unset.
                    // With a sum of 1500 and a header discount of 200, pk_am and PR_C are 1300,
                    // while pRate keeps the undiscounted 1500 for the daily rows.
                    sqlPackage = "SELECT Sum(IsNull(Pr_Am,0)) Amt,Max(Ch_Ty) Ch_Ty   FROM MMSP0M0301   WHERE COMPANY_ID='" + cmpId + "' AND PR_LS='" + s_prid + "'  AND  O_ID='" + oid + "' And Ty_ID='P'  and tr_id='" + spid + "'  and isnull(ch_ty,0)<>0 ";
                    LogFileErr("step19" + sqlPackage);
                    DataTable dtChType;
                    dtChType = objTrn.GetDataTable(sqlPackage);
                    if (dtChType.Rows.Count > 0 && dtChType.Rows[0]["Amt"] != System.DBNull.Value)
                    {
                        htRes11["pk_am"] = (Convert.ToDecimal(dtChType.Rows[0]["Amt"].ToString().Trim()) - disCAmt);

                        htRes11["PR_C"] = (Convert.ToDecimal(dtChType.Rows[0]["Amt"].ToString().Trim()) - disCAmt);
                        htRes11["sp_pr"] = null;
                        if (Convert.ToDouble(dtChType.Rows[0]["Ch_Ty"].ToString()) != 0)
                        {
                            htRes11["CH_TY"] = dtChType.Rows[0]["Ch_Ty"].ToString().Trim();
                        }
                        pRate = Convert.ToDouble(dtChType.Rows[0]["Amt"].ToString());
                    }
                    htRes11["pr_id"] = s_prid;
                    // A_8 of the price list becomes DAY_RT_IND and pkgCont when it is neither
                    // empty nor "0". With "2" the package amounts are blanked here and charged per
                    // day in MMSP0M0990 instead. PKG_CNT is always "1".
                    sqlPackage = "SELECT A_8  FROM MMSP0M0305 WHERE COMPANY_ID='" + cmpId + "' AND PR_ID='" + s_prid + "'  AND O_ID='" + oid + "'";
                    LogFileErr("step20" + sqlPackage);
                    string dayRT = objTrn.GetStringVal(sqlPackage);
                    pkgCont = "0";
                    htRes11["DAY_RT_IND"] = null;
                    if (dayRT != "" && dayRT != "0")
                    {
                        htRes11["DAY_RT_IND"] = dayRT;
                        pkgCont = Convert.ToString(dayRT);
                    }
                    htRes11["PKG_CNT"] = "1";
                    if (pkgCont == "2")
                    {
                        htRes11["pk_am"] = null;
                        htRes11["PR_C"] = null;
                    }
                    // B_Ind is read through objCon and stored only when non-empty.
                    sqlPackage = " Select B_Ind from MMSP0M0106 where COMPANY_ID='" + cmpId + "' and pk_id='" + spid + "' And O_ID='" + oid + "' ";
                    LogFileErr("step22" + sqlPackage);
                    string bInd = objCon.Getstringvalue(sqlPackage);
                    if (bInd != "")
                    {
                        htRes11["B_Ind"] = bInd;
                    }
                    if (proTaxApap == 1 || proTaxApap == 2)
                    {
                        htRes11["GS_TL"] = (titleId.Trim());
                        htRes11["GS_FN"] = (titleFirstNm.Trim());
                        htRes11["GS_LN"] = (titleLastNm.Trim().Length > 25 ? titleLastNm.Trim().Substring(0, 25) : titleLastNm.Trim());
                        htRes11["GS_NM"] = (titleStr.Length > 40 ? titleStr.Substring(0, 40) : titleStr);

                    }
                    else htRes11["GS_NM"] = (titleStr.Length > 40 ? titleStr.Substring(0, 40) : titleStr);
                    // GS_ID is the last guest's id, T_ID is overwritten with the price list id
                    // s_prid, and ST_TS is always 8.
                    htRes11["GS_ID"] = p_Id;
                    htRes11["T_ID"] = s_prid;
                    htRes11["ST_TS"] = 8;
                    htRes11["C_BY"] = rep;
                    htRes11["C_DT"] = GlobalTime;
                    htRes11["U_BY"] = strtariffId;
                    htRes11["U_DT"] = GlobalTime;
                    sqlPackage = Util.Insert_Data("MMSP0M0001", htRes11);
                    string sqlRESU;
                    sqlRESU = objTrn.ExecuteQry(sqlPackage);
                    if (sqlRESU != "1")
                    {
                        LogFileErr("step23" + sqlPackage);
                        objTrn.CloseConnection(false);
                        return false;
                    }
                    #region "MMSP0M0002"
                    // MMSP0M0002 shares R_NO with the row above. The 1-suffixed times hold the
                    // cut-off total, which is empty unless the operation is "N".
                    Hashtable htResDT = new Hashtable();

                    htResDT["COMPANY_ID"] = cmpId.Trim();
                    htResDT["R_NO"] = RevNo;
                    htResDT["O_ID"] = oid.Trim();
                    htResDT["THR_ID"] = " ";
                    htResDT["A_IND"] = 0;
                    htResDT["S_TM"] = iCutOff.Trim();
                    htResDT["S1_TM"] = totalCutOff.Trim();
                    htResDT["E_TM"] = iCutOff.Trim();
                    htResDT["E1_TM"] = totalCutOff.Trim();

                    sqlPackage1 = Util.Insert_Data("MMSP0M0002", htResDT);
                    string sqlres;
                    sqlres = objTrn.ExecuteQry(sqlPackage1);
                    if (sqlres != "1")
                    {
                        LogFileErr("step24" + sqlPackage1);
                        objTrn.CloseConnection(false);
                        return false;
                    }
                    #endregion

                    #region "MMSP0M0003"
                    // MMSP0M0003 takes RevNo as its D_NO, the same value the "O" branch deletes
                    // by, with S_NO 1 and the last guest's id and title.
                    Hashtable htResDTs = new Hashtable();

                    htResDTs["COMPANY_ID"] = cmpId.Trim();
                    htResDTs["D_NO"] = RevNo;
                    htResDTs["O_ID"] = oid.Trim();
                    htResDTs["S_NO"] = 1;
                    htResDTs["GS_ID"] = p_Id;
                    htResDTs["GS_TL"] = (titleId.Trim());
                    if (proTaxApap == 1 || proTaxApap == 2)
                    {
                        htResDTs["GS_FN"] = (titleFirstNm.Trim());
                        htResDTs["GS_LN"] = (titleLastNm.Trim().Length > 25 ? titleLastNm.Trim().Substring(0, 25) : titleLastNm.Trim());
                        htResDTs["GS_NM"] = (titleStr.Length > 40 ? titleStr.Substring(0, 40) : titleStr);
                    }
                    else htResDTs["GS_NM"] = (titleStr.Length > 40 ? titleStr.Substring(0, 40) : titleStr);


                    sqlPackage1 = Util.Insert_Data("MMSP0M0003", htResDTs);
                    string sqlResDTS;
                    sqlResDTS = objTrn.ExecuteQry(sqlPackage1);
                    if (sqlResDTS != "1")
                    {
                        LogFileErr("step25" + sqlPackage1);
                        objTrn.CloseConnection(false);
                        return false;
                    }
                    #endregion

                    #region "MMSP0M0990"
                    Hashtable htResDTss = new Hashtable();

                    // Day-rate packages get one MMSP0M0990 row per D_No, date and package. The key
                    // uses Dyno, which is 0 unless the "O" branch set it, and T_Dt is only the
                    // last night.
                    if (pkgCont == "2")
                    {
                        day = day + 1;

                        sqlPackage = "SELECT * FROM MMSP0M0990 WHERE Company_ID='" + cmpId + "' And O_ID='" + oid + "' And D_No='" + Dyno + "' And T_Dt='" + Rev_DT + "' And PK_ID='" + spid + "'";
                        LogFileErr("step26" + sqlPackage);
                        dtDestCode = objTrn.GetDataTable(sqlPackage);
                        // For an existing row, the quantity goes up by one and the amount is
                        // recalculated from pRate. Quantity 1 becomes 2 and the amount is 1500 × 2
                        // = 3000; with DS_AM 150 the net is 2850.
                        if (dtDestCode.Rows.Count > 0)
                        {
                            int pk_qty;
                            pk_qty = dtDestCode.Rows[0]["PK_Qty"] != System.DBNull.Value ? Convert.ToInt32(dtDestCode.Rows[0]["PK_Qty"]) : 0;
                            pk_qty = pk_qty + 1;

                            htResDTss["PK_Qty"] = pk_qty;

                            decimal aMT;
                            aMT = Convert.ToDecimal(pRate) * Convert.ToDecimal(pk_qty);
                            htResDTss["AMT"] = aMT;
                            decimal dsam;
                            dsam = dtDestCode.Rows[0]["DS_AM"] != System.DBNull.Value ? Convert.ToDecimal(dtDestCode.Rows[0]["DS_AM"]) : 0;
                            decimal nEt_AMT;
                            nEt_AMT = Convert.ToDecimal(aMT) - dsam;

                            htResDTss["NET_AMT"] = nEt_AMT;
                            htResDTss["U_By"] = strtariffId;
                            htResDTss["U_Dt"] = GlobalTime;
                            Hashtable htWhere = new Hashtable();
                            htWhere["Company_ID"] = cmpId;
                            htWhere["O_ID"] = oid;
                            htWhere["D_No"] = Dyno;
                            htWhere["T_Dt"] = Rev_DT;
                            htWhere["PK_ID"] = spid;
                            if (objTrn.Update_Data_PQ("MMSP0M0990", htResDTss, htWhere) != "1")
                            {
                                objTrn.CloseConnection(false);
                                return false;
                            }
                        }
                        else
                        {
                            // For a new row, DY_NO is the company-wide MAX(DY_No)+1, SNO is the
                            // day count (1 here, since day is raised once per run), and the amount
                            // is pRate × 1. A non-zero percent sets DS_PR and DS_AM: 1500 at 10
                            // percent gives 150 and a net of 1350. A zero percent leaves both
                            // null.
                            htResDTss["COMPANY_ID"] = cmpId.Trim();
                            htResDTss["D_NO"] = Dyno;
                            htResDTss["O_ID"] = oid.Trim();
                            htResDTss["T_DT"] = Rev_DT.Trim();
                            htResDTss["DY_NO"] = fnGetMax_DyRt(cmpId);
                            htResDTss["SNO"] = day;
                            htResDTss["PK_ID"] = spid;
                            htResDTss["PK_Qty"] = 1;
                            htResDTss["PR_ID"] = s_prid;
                            htResDTss["RT"] = pRate;
                            double aMt = pRate * 1;
                            htResDTss["AMT"] = aMt;
                            if (Convert.ToDecimal(disCPer) == 0)
                            {
                                htResDTss["DS_PR"] = null;
                            }
                            else
                            {
                                htResDTss["DS_PR"] = disCPer;
                            }
                            disCAmt = 0;
                            if (Convert.ToDouble(disCPer) != 0)
                            {
                                disCAmt = Convert.ToDecimal(aMt) * Convert.ToDecimal(disCPer) / 100;
                            }
                            htResDTss["DS_AM"] = disCAmt == 0 ? null as object : disCAmt;

                            htResDTss["NET_AMT"] = Convert.ToDecimal(aMt) - disCAmt;
                            htResDTss["C_BY"] = rep;
                            htResDTss["C_DT"] = GlobalTime;
                            htResDTss["U_BY"] = strtariffId;
                            htResDTss["U_DT"] = GlobalTime;
                            string sqlInsert = Util.Insert_Data("MMSP0M0990", htResDTss);
                            string execResult;
                            execResult = objTrn.ExecuteQry(sqlInsert);
                            if (execResult != "1")
                            {
                                LogFileErr("step27" + sqlInsert);
                                objTrn.CloseConnection(false);
                                return false;
                            }

                        }
                    }
                    #endregion

                    #region "FO_Reserve"
                    Hashtable htmap1 = new Hashtable();

                    // FO_Reserve gets the mapped company and outlet plus the R and D numbers for
                    // the reservation. For "N" the numbers are written as text and Dyn1_ID comes
                    // from Dyno. For other operations RevNo is converted with Convert.ToInt32,
                    // which throws on empty text and sends the run to the catch block.
                    if (sCurrentOperation == "N")
                    {
                        MaxResult = Convert.ToString(Dyno);

                        htmap1.Add("SP_Cmp_ID", cmpId);
                        htmap1.Add("SP_O_ID", oid);
                        htmap1.Add("SP_Res_No", RevNo);
                        htmap1.Add("Dyn1_ID", MaxResult);

                        sqlPackage = Util.Update_Data("FO_Reserve", htmap1, "Company_ID='" + CompanyId + "' AND Reserve_No='" + EDbReservNo + "'");
                    }
                    else
                    {
                        htmap1["SP_Cmp_ID"] = cmpId.Trim();
                        htmap1["SP_O_ID"] = oid.Trim();
                        htmap1["SP_Res_No"] = Convert.ToInt32(RevNo);
                        htmap1["Dyn1_ID"] = Dyno;
                        sqlPackage = Util.Update_Data("FO_Reserve", htmap1, "Company_ID='" + CompanyId + "' AND Reserve_No='" + EDbReservNo + "'");
                    }
                    string sqlList;
                    sqlList = objTrn.ExecuteQry(sqlPackage);
                    if (sqlList.Trim() != "1")
                    {
                        LogFileErr("step28" + sqlPackage);
                        objTrn.CloseConnection(false);
                        return false;
                    }
                    #endregion
                }
                // On success, one CloseConnection(true) covers the tariff copies, deletes and
                // inserts of the whole run.
                objTrn.CloseConnection(true);
            }
            catch (Exception er)
            {
                // The exception is logged as step29 before the connection is closed. LogFileErr
                // rethrows its own failures, so a log failure here leaves the method with that
                // exception instead of returning false.
                LogFileErr("step29" + er.ToString());
                objTrn.CloseConnection(false);
                string strError = er.ToString().Trim();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Adds two "HH:MM" times and returns "HH:MM" without wrapping at 24. Hours are the whole
        /// part of each string read as a number with ':' turned into '.', and minutes are the last
        /// two characters of strings at least five long. "01:50" plus "02:20" gives 1 + 2 hours and
        /// 50 + 20 = 70 minutes, so 3 hours plus 1 carried hour and 10 minutes: "04:10". "23:30"
        /// plus "01:45" gives "25:15".
        /// </summary>
        public string PrcCalcTime(string vFromTime, string vToTime)
        {
            double vFromNum = 0, vToNum = 0,
            vFromMin = 0, vToMin = 0,
            vRemMin = 0, vCarryHrs = 0,
            qty = 0, sum = 0;

            vFromNum = Convert.ToDouble(vFromTime.Replace(":", "."));
            vToNum = Convert.ToDouble(vToTime.Replace(":", "."));
            // A second time that reads as zero adds no hours, but its minutes are still counted.
            if (vToNum != 0) qty = (int)vFromNum + (int)vToNum;
            else qty = (int)vFromNum;
            // Strings shorter than five characters count as zero minutes, so "9:45" adds 9 hours
            // and no minutes.
            string strFromMin = vFromTime.Length >= 5 ? vFromTime.Substring(vFromTime.Length - 2) : "00";
            string strToMin = vToTime.Length >= 5 ? vToTime.Substring(vToTime.Length - 2) : "00";
            vFromMin = Convert.ToDouble(strFromMin);
            vToMin = Convert.ToDouble(strToMin);

            sum = vFromMin + vToMin;
            vRemMin = sum % 60;
            vCarryHrs = (int)(sum / 60);
            qty = qty + vCarryHrs;
            string strHrs = qty.ToString("00");
            string strMin = ((int)vRemMin).ToString("00");

            return strHrs + ":" + strMin;
        }
        /// <summary>
        /// Finds a revenue id through objTrn. For "T", the TR_ID's TR_TY in MMSP0M0104 maps to D_ID
        /// in MMSP0M0103 with IN_TY '10', and a missing row gives an empty string. For "P", it
        /// returns the package's B_ID from MMSP0M0106. Any other category gives an empty string.
        /// </summary>
        public string fnGetRevenue(string cmpId, string oId, string vCatID, string vID)
        {
            string RevID = "";
            string sqlStr = "";
            DataTable dtTRD;
            if (vCatID == "T")
            {
                sqlStr = "SELECT TR_TY FROM MMSP0M0104 WHERE COMPANY_ID='" + cmpId.Trim() + "' AND O_ID='" + oId.Trim() + "' AND TR_ID='" + vID.Trim() + "'";
                dtTRD = objTrn.GetDataTable(sqlStr);
                if (dtTRD.Rows.Count > 0)
                {

                    string trTYId;
                    trTYId = dtTRD.Rows[0]["TR_TY"].ToString().Trim();
                    sqlStr = "SELECT D_ID FROM MMSP0M0103 WHERE COMPANY_ID='" + cmpId.Trim() + "' AND IN_TY='10' AND IN_ID='" + trTYId + "'";
                    string tY;
                    tY = objTrn.GetStringVal(sqlStr);
                    if (tY != "")
                    {
                        RevID = tY;
                    }
                }

            }
            else if (vCatID == "P")
            {
                sqlStr = "SELECT B_ID FROM MMSP0M0106 WHERE COMPANY_ID='" + cmpId.Trim() + "' AND O_ID='" + oId.Trim() + "' AND PK_ID='" + vID.Trim() + "'";
                string bId;
                bId = objTrn.GetStringVal(sqlStr);
                RevID = bId;
            }
            return RevID;
        }
        /// <summary>
        /// Next DY_No for a company across all its outlets. ISNULL turns an empty table into 0,
        /// which yields 1, and a maximum of 41 yields 42.
        /// </summary>
        public long fnGetMax_DyRt(string companyId)
        {
            long dyr_id = 1;
            string sql = "SELECT ISNULL(MAX(DY_No), 0) FROM MMSP0M0990 WHERE Company_ID = '" + companyId.Trim() + "'";
            int result;
            result = objTrn.GetIntVal(sql);
            if (result != 0)
            {
                dyr_id = Convert.ToInt64(result) + 1;
            }
            return dyr_id;
        }
        /// <summary>
        /// Reads Application_Dir of the Mst_Inst_Cont row with id 'W' on its own connection. No
        /// row, a DBNull, or any exception while opening or reading all give an empty string.
        /// </summary>
        public string fnRetAppBasePath(string connStr)
        {
            string appBasePath = "";
            string sqlstr = "Select Application_Dir From Mst_Inst_Cont Where Inst_Cont_Id = 'W'";

            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlCommand cmd = new SqlCommand(sqlstr, conn))
            {
                try
                {
                    conn.Open();
                    using (SqlDataReader dsetFrl = cmd.ExecuteReader())
                    {
                        if (dsetFrl.Read())
                        {
                            appBasePath = dsetFrl["Application_Dir"] != System.DBNull.Value ? dsetFrl["Application_Dir"].ToString().Trim() : "";
                        }
                    }
                }
                catch
                {
                    appBasePath = "";
                }
            }
            return appBasePath;
        }
        /// <summary>
        /// The objTrn form of IsDiplomatGuest, used by fnCreate_SPA. Any exception, including a
        /// count text that does not convert, is caught and yields false.
        /// </summary>
        public bool fnDiplomatGuest(long vGstID, string CompanyId)
        {
            string sqlstr = "";
            bool binD = false;
            try
            {
                sqlstr = "Select Count(*) From fo_guest_inform Where Company_ID='" + CompanyId.Trim() + "' And guest_inform_ty_id = 'G' and TARIFF_APPL_IND is null and ISNULL(TAX_APPL_IND, 0) = 1 And Guest_INFORM_ID='" + vGstID + "'";
                string strCnt;
                strCnt = objTrn.GetStringVal(sqlstr);
                int intCnt = Convert.ToInt32(strCnt.ToString());
                if (intCnt > 0)
                {
                    binD = true;
                }
            }
            catch (Exception ex)
            {
                string strError = ex.ToString().Trim();
            }
            return binD;
        }
        /// <summary>
        /// Takes the next number from the MMSP0M0024 counter through objTrn and returns it as text.
        /// With S_N 7 it writes 8 and returns "8"; with no row it inserts S_N "1" and returns "1".
        /// A failed statement or an exception closes objTrn with false and returns "Failed" instead
        /// of a number. vType is used through its ToString, and this file passes "D" and "R".
        /// </summary>
        public string fnReserveNo(string Cmp_ID, string O_id, object vType)
        {
            string Reserve_No = "1";
            string sqlstr = "SELECT * FROM MMSP0M0024 WHERE COMPANY_ID = '" + Cmp_ID.Trim() + "' AND O_ID = '" + O_id.Trim() + "' AND R_TY = '" + vType.ToString().Trim() + "'";
            try
            {
                DataTable Tab = objTrn.GetDataTable(sqlstr);
                if (Tab.Rows.Count > 0)
                {
                    // S_N is read as an int here, while the four-argument GetReserveNo reads it as
                    // a long.
                    int Snno = Convert.ToInt32(Tab.Rows[0]["S_N"]);
                    Snno++;
                    Reserve_No = Snno.ToString();
                    sqlstr = "UPDATE MMSP0M0024 SET S_N = " + Snno + " WHERE COMPANY_ID = '" + Cmp_ID.Trim() + "' AND O_ID = '" + O_id.Trim() + "' AND R_TY = '" + vType.ToString().Trim() + "'";
                    string sqlresult;
                    sqlresult = objTrn.ExecuteQry(sqlstr);
                    if (sqlresult != "1")
                    {
                        objTrn.CloseConnection(false);
                        return "Failed";
                    }
                }
                else
                {
                    Hashtable htRes = new Hashtable();
                    htRes.Add("COMPANY_ID", Cmp_ID.Trim());
                    htRes.Add("O_ID", O_id.Trim());
                    htRes.Add("R_TY", vType.ToString().Trim());
                    htRes.Add("S_N", Reserve_No);
                    sqlstr = Util.Insert_Data("MMSP0M0024", htRes);
                    string sqlresult;
                    sqlresult = objTrn.ExecuteQry(sqlstr);
                    if (sqlresult != "1")
                    {
                        objTrn.CloseConnection(false);
                        return "Failed";
                    }
                }
            }
            catch (Exception er)
            {
                LogFileErr("step11" + er.ToString());
                er.ToString().Trim();
                objTrn.CloseConnection(false);
                return "Failed";
            }
            return Reserve_No;
        }
        /// <summary>
        /// Same counter logic as the four-argument overload, returning an int. It uses a new
        /// SqlConnection built from objTrn.Constr, so it needs objTrn to be set and runs outside
        /// it.
        /// </summary>
        public int GetReserveNo(string companyId, string outletId, string type)
        {
            int reserveCnt = 1;
            string sql;

            sql = "SELECT * FROM MMSP0M0024 WHERE COMPANY_ID = @CompanyId AND O_ID = @OutletId AND R_TY = @Type";

            using (var sqlConn = new SqlConnection(objTrn.Constr))
            {
                sqlConn.Open();

                SqlDataAdapter adap = new SqlDataAdapter(sql, sqlConn);
                // The adapter's SelectCommand gets the same trimmed keys as the update and the
                // insert.
                AddReserveKeys(adap.SelectCommand, companyId, outletId, type);
                DataTable tab = new DataTable();
                adap.Fill(tab);

                if (tab.Rows.Count > 0)
                {
                    reserveCnt = Convert.ToInt32(tab.Rows[0]["S_N"]) + 1;
                    sql = "UPDATE MMSP0M0024 SET S_N = " + reserveCnt + " WHERE COMPANY_ID = @CompanyId AND O_ID = @OutletId AND R_TY = @Type";
                    using (var updateCmd = new SqlCommand(sql, sqlConn))
                    {
                        AddReserveKeys(updateCmd, companyId, outletId, type);
                        updateCmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    sql = "INSERT INTO MMSP0M0024 (COMPANY_ID, O_ID, R_TY, S_N) VALUES (@CompanyId, @OutletId, @Type, 1)";
                    using (var insertCmd = new SqlCommand(sql, sqlConn))
                    {
                        AddReserveKeys(insertCmd, companyId, outletId, type);
                        insertCmd.ExecuteNonQuery();
                    }
                }
            }

            return reserveCnt;
        }
        /// <summary>
        /// Reorders "dd-MM-yyyy" text into "yyyyMMdd" by splitting on '-' and joining the parts in
        /// reverse. Fewer than three parts throw IndexOutOfRangeException.
        /// </summary>
        public string FndateFormate(string dat)
        {
            string fdat = string.Empty;
            String[] arrdat = dat.Split('-');
            fdat = arrdat[2] + arrdat[1] + arrdat[0];
            return fdat;
        }
        /// <summary>
        /// Appends a message to LogFile/resBookingSpa.txt under the application base directory,
        /// creating the folder and file on first use. The first write puts the new file's write
        /// time and path above the message, and later writes prefix "Date :" and the current time.
        /// Any failure is rethrown as a new Exception carrying the original text.
        /// </summary>
        public void LogFileErr(string Logerrors)
        {

            string LogFolderPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile";
            string OTA_LogFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + "/LogFile/resBookingSpa.txt";

            try
            {
                if (!Directory.Exists(LogFolderPath))
                    Directory.CreateDirectory(LogFolderPath);
                if (!File.Exists(OTA_LogFile))
                {
                    using (StreamWriter sw = File.CreateText(OTA_LogFile))
                    {
                        sw.WriteLine(File.GetLastWriteTime(OTA_LogFile) + Environment.NewLine + OTA_LogFile + Environment.NewLine + Logerrors);
                    }
                }
                else
                {
                    // The entry ends right after the message without a line break, so the next
                    // "Date :" prefix follows on the same line.
                    File.AppendAllText(OTA_LogFile, ("Date :" + DateTime.Now + Environment.NewLine + Logerrors));
                }

            }
            catch (Exception except)
            {
                throw new Exception(except.ToString());
            }
        }
        #endregion
    }
}
