/*
 * Copies a reservation's guest detail rows into check-in detail records and writes per-day room
 * position rows for a date range, all through the shared command object `scmd`. Each query rebinds
 * `scmd`'s parameters through SetQueryParams before it runs, so every query depends on the binding
 * made just before it. prcRecordDetailsChkIn reads company, check-in, control and reservation
 * data. It builds one column/value Hashtable per reservation detail row and turns each into an
 * insert statement through wInsertQry. fnRoomPosCreate walks day by day from a start date to
 * cToDt, inserting one FO_ROOM_POS row per day with in/out markers, times and a serial number.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using ChannelManagerLib.DAL;

namespace CommonFunction
{
    public partial class ClsCheckin
    {
        void SetQueryParams(params object[] nameValues)
        {
            scmd.Parameters.Clear();
            // Stops while a full pair remains, so an odd-length array never reads past its end.
            for (int p = 0; p + 1 < nameValues.Length; p += 2)
                scmd.Parameters.AddWithValue(nameValues[p].ToString(), nameValues[p + 1] ?? "");
        }

        /// <summary>
        /// Inserts one FO_CHECKIN_DET row per matching FO_RESERVE_DET row of reservation ResNo. It
        /// returns true only when the last insert reports at least one affected row. It returns
        /// false when no detail rows match or when any step throws, because the catch below
        /// swallows the exception. When bPaxChkin is set, rows go under ChkRegNo with RegNo kept as
        /// R1_No. Otherwise RegNo is used for both.
        /// </summary>
        bool prcRecordDetailsChkIn(string ResNo, string RegNo, long ChkRegNo, bool bPaxChkin, string GstId, string USERID, string j1_Ind, string m_CompId, string PaxSno)
        {
            bool functionReturnValue = false;

            try
            {
                SqlDataReader ExeRdr = null;

                string cmd;
                string cmdT;

                string GstId_1 = "";

                long gstsno = 0;
                long gstsno1 = 0;

                int daycal = 0;

                long lastsno = 0;

                string Gender = "";
                string Adate = "";
                string Ddate = "";
                string Atm = "";
                string Dtm = "";

                int k_ind = 0;

                string currency_id = "";
                string comp_currency_id = "";
                string ccdt = "";
                long folNo = 0;
                int vchfunc = 0;

                // Reads the company base currency and a current date in mm/dd/yyyy (style 101).
                // When glbalTm is non-blank, the date is taken from the server clock shifted by
                // that offset through SWITCHOFFSET.
                cmd = "Select Base_Currency_Id, Currency_Format,Currency_Delimit," +
                    "Val_Decim_Limit, Multi_Ln_Ind,Def_Dt_Format, D_Ind,A5_ID,CONVERT(VARCHAR," + (glbalTm.Trim() == "" ? "GETDATE()" : "SWITCHOFFSET(SYSDATETIMEOFFSET(), @GlbalTm)") + ",101) AS CURDT " +
                    "from MST_COMPANY Where Company_Id = @CompId";
                DataTable dtCurDate = new DataTable();
                // @GlbalTm is bound even when the SQL text does not reference it; the extra
                // parameter does no harm.
                SetQueryParams("@CompId", compId, "@GlbalTm", glbalTm.Trim());
                scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); dtCurDate.Load(ExeRdr);
                ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                if ((dtCurDate != null))
                {
                    if ((dtCurDate.Rows.Count > 0))
                    {
                        comp_currency_id = dtCurDate.Rows[0]["Base_Currency_Id"].ToString().Trim();
                        ccdt = dtCurDate.Rows[0]["CURDT"].ToString().Trim();
                    }
                }

                // The check-in header supplies K_Ind, which enables the tariff block below, and
                // the posting currency. The pax-wise path looks up the pax registration instead of
                // the main one.
                cmd = " Select Room_No,Pax,Room_Ty_Id,Arrival_Dt,Currency_Id,Rate_Ty_Id, Reg_No,Reserve_No,Upgrade_Room_Ty_Id,Departure_Dt, Aa_By, Adult, Child, ISNULL(K_Ind,0) AS K_Ind From FO_CHECKIN where Company_Id = @CompId";
                if (bPaxChkin) //PAX WISE CHECK IN..THE REG_NO WILL BE PAX REG NO...
                    cmd = cmd + " and Reg_No = @ChkRegNo";
                else
                    cmd = cmd + " and Reg_No = @RegNo";

                DataTable dtCheckIn = new DataTable();
                SetQueryParams("@CompId", compId, "@ChkRegNo", ChkRegNo, "@RegNo", RegNo);
                scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); dtCheckIn.Load(ExeRdr);
                ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                if ((dtCheckIn != null))
                {
                    if ((dtCheckIn.Rows.Count > 0))
                    {
                        k_ind = Convert.ToInt32(dtCheckIn.Rows[0]["K_Ind"].ToString().Trim());
                        currency_id = dtCheckIn.Rows[0]["Currency_Id"].ToString().Trim();
                    }
                }

                // vchfunc holds K2_Ind; only the value 2 adds the Df_Am, Df_Ind and AA_Ind fields
                // to each record.
                cmd = "select ISNULL(K2_Ind,0) AS K2_Ind from fo_cont where Company_Id=@CompId";
                DataTable dtIND = new DataTable();
                SetQueryParams("@CompId", compId);
                scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); dtIND.Load(ExeRdr);
                ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                if ((dtIND != null))
                {
                    if ((dtIND.Rows.Count > 0))
                    {
                        vchfunc = Convert.ToInt32(dtIND.Rows[0]["K2_Ind"].ToString().Trim());
                    }
                }


                // Finds the highest guest serial already stored for this registration, so the new
                // rows continue the numbering.
                cmd = "SELECT MAX(GUEST_SNO) AS GSTSNO FROM FO_CHECKIN_DET WHERE COMPANY_ID = @CompId";
                if (bPaxChkin) // FOR NON V6 CHECKIN
                    cmd = cmd + " AND REG_NO = @ChkRegNo";
                else
                    cmd = cmd + " AND REG_NO = @RegNo";

                DataTable GsTSno = new DataTable();
                SetQueryParams("@CompId", compId, "@ChkRegNo", ChkRegNo, "@RegNo", RegNo);
                scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); GsTSno.Load(ExeRdr);
                ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                if ((GsTSno != null))
                {
                    if ((GsTSno.Rows.Count > 0))
                    {
                        // MAX over no rows returns NULL, which reads as an empty string here, so
                        // gstsno stays 0 and numbering starts at 1.
                        if (GsTSno.Rows[0]["GSTSNO"].ToString().Trim() != "") gstsno = Convert.ToInt64(GsTSno.Rows[0]["GSTSNO"].ToString().Trim());
                    }
                }

                // Example: if the stored maximum is 3, the first new guest gets 4. gstsno1 is the
                // running counter for the loop.
                gstsno += 1;
                gstsno1 = gstsno;

                // Convert.ToInt64 throws on a non-numeric RegNo; the catch then makes the method
                // return false before any insert.
                if (Convert.ToInt64(RegNo) == 0)
                {
                    cmdT = "Select Err_NM from PRG_Error Where Project_ID = '" + "HMS" + "' and Lang_ID = 'E' and Err_Id = 'FO8'";
                    DataTable dtT = new DataTable();
                    scmd.CommandText = cmdT; ExeRdr = scmd.ExecuteReader(); dtT.Load(ExeRdr);
                    ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                    if ((dtT != null))
                    {
                        if ((dtT.Rows.Count > 0))
                        {
                        }
                    }
                }

                // Takes gender flag, arrival/departure dates (style 101) and times from the
                // reservation header. These values are shared by every detail row inserted below.
                cmd = "SELECT CONVERT(VARCHAR,DOB,101) AS GDOB, CONVERT(VARCHAR,ARRIVAL_DT,101) AS ADT,CONVERT(VARCHAR,DEPARTURE_DT,101) AS DDT,* FROM FO_RESERVE WHERE COMPANY_ID = @CompId"
                    + " AND RESERVE_NO = @ResNo";
                DataTable dtGuest = new DataTable();
                SetQueryParams("@CompId", compId, "@ResNo", ResNo);
                scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); dtGuest.Load(ExeRdr);
                ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                if ((dtGuest != null))
                {
                    if ((dtGuest.Rows.Count > 0))
                    {
                        GstId_1 = dtGuest.Rows[0]["GUEST_ID"].ToString().Trim();
                        Gender = dtGuest.Rows[0]["GEND_ID"].ToString().Trim();
                        Adate = dtGuest.Rows[0]["ADT"].ToString().Trim();
                        Ddate = dtGuest.Rows[0]["DDT"].ToString().Trim();
                        Atm = dtGuest.Rows[0]["ARRIVAL_TM"].ToString().Trim();
                        Dtm = dtGuest.Rows[0]["DEPARTURE_TM"].ToString().Trim();
                    }
                }

                // Detail rows supply per-guest identity and the pickup, drop and discount columns
                // copied later. DF_TM and F_TM are formatted as "mm/dd/yyyy hh:mm:ss".
                cmd = "SELECT CONVERT(VARCHAR,A_DT,101) AS ARRDT, CONVERT(VARCHAR,DF_TM,101) + ' ' + CONVERT(VARCHAR,DF_TM,108) AS DFTM,CONVERT(VARCHAR,F_TM,101) + ' ' + CONVERT(VARCHAR,F_TM,108) AS FTM,CONVERT(VARCHAR,DTRNS_DT,101) AS DTRNS_DT1, * FROM FO_RESERVE_DET WHERE COMPANY_ID = @CompId"
                    + " AND RESERVE_NO = @ResNo ";
                SetQueryParams("@CompId", compId, "@ResNo", ResNo);
                // A non-empty PaxSno is treated as a comma-separated list of guest serials. Each
                // is trimmed of spaces and single quotes and bound as its own @SnoN parameter.
                // Example: "1,'3'" becomes GUEST_SNO IN(@Sno0,@Sno1) with values "1" and "3".
                // These are appended after SetQueryParams so they are not cleared.
                if (PaxSno != "") // FOR NON V6 CHECKIN
                {
                    string[] paxSnos = PaxSno.Split(',');
                    string snoList = "";
                    for (int s = 0; s < paxSnos.Length; s++)
                    {
                        snoList = snoList + (s == 0 ? "" : ",") + "@Sno" + s;
                        scmd.Parameters.AddWithValue("@Sno" + s, paxSnos[s].Trim().Trim('\''));
                    }
                    cmd = cmd + " AND GUEST_SNO IN(" + snoList + ")";
                }
                DataTable dtPax = new DataTable();
                scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); dtPax.Load(ExeRdr);
                ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                // Holds the affected-row count of the most recent insert only, so the final result
                // reflects the last guest row.
                lastsno = 0;
                if ((dtPax != null))
                {
                    if ((dtPax.Rows.Count > 0))
                    {
                        for (int k = 0; k <= dtPax.Rows.Count - 1; k++)  // ( Guest )
                        {
                            // Hashtable.Add throws on a repeated key, which would abort the whole
                            // method through the catch. Every key must be added at most once per
                            // record.
                            Hashtable htRec = new Hashtable();
                            htRec.Add("COMPANY_ID", compId);

                            if (bPaxChkin)
                            {
                                htRec.Add("Reg_No", ChkRegNo);
                                htRec.Add("R1_No", RegNo);
                            }
                            else
                            {
                                htRec.Add("Reg_No", RegNo);
                                htRec.Add("R1_No", RegNo);
                            }
                            // The first row uses gstsno and each later row adds one. Example: with
                            // gstsno 4 and three rows, serials are 4, 5, 6.
                            if (k != 0) gstsno1 += 1;
                            htRec.Add("Guest_Sno", gstsno1);

                            htRec.Add("Guest_Title_Id", dtPax.Rows[k]["GUEST_TITLE_ID"].ToString().Trim());
                            htRec.Add("Guest_Id", dtPax.Rows[k]["G_ID"].ToString().Trim());
                            htRec.Add("Guest_NM", dtPax.Rows[k]["GUEST_NM"].ToString().Trim());
                            htRec.Add("C2_N1", dtPax.Rows[k]["C2_N1"].ToString().Trim());
                            htRec.Add("C2_N2", dtPax.Rows[k]["C2_N2"].ToString().Trim());

                            //'For inserting details of guest
                            GstId_1 = dtPax.Rows[k]["G_ID"].ToString().Trim();
                            // Guest master data is read under m_CompId, which may differ from the
                            // company that owns the check-in.
                            cmd = "Select country_id, Guest_desig_id, Gend_Id, Doc_Ty_Id, Pass_No, Pass_Iss_Place, CONVERT(VARCHAR,Pass_Iss_Dt,101) AS Pass_Iss_Dt, CONVERT(VARCHAR,Pass_Exp_Dt,101) AS Pass_Exp_Dt," +
                                "Pan_No,Pan_Iss_Place,Pan_Nm,Pan_Iss_Dt from FO_GUEST Where Guest_Id = @GuestId and";
                            cmd = cmd + " Company_Id = @MCompId";

                            DataTable dtidGST = new DataTable();
                            // Rebinding here drops @CompId and @ResNo, so any later query in the
                            // loop must bind its own parameters again.
                            SetQueryParams("@GuestId", GstId_1, "@MCompId", m_CompId);
                            scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); dtidGST.Load(ExeRdr);
                            ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                            if ((dtidGST != null))
                            {
                                if ((dtidGST.Rows.Count > 0))
                                {
                                    htRec.Add("Country_Id", dtidGST.Rows[0]["Country_Id"].ToString().Trim());
                                    htRec.Add("Guest_Desig_id", dtidGST.Rows[0]["Guest_Desig_id"].ToString().Trim());
                                    htRec.Add("Doc_Ty_Id", dtidGST.Rows[0]["Doc_Ty_Id"].ToString().Trim());
                                    htRec.Add("Pass_No", dtidGST.Rows[0]["Pass_No"].ToString().Trim());
                                    htRec.Add("Pass_Iss_Place", dtidGST.Rows[0]["Pass_Iss_Place"].ToString().Trim());
                                    if ((dtidGST.Rows[0]["Pass_Iss_Dt"].ToString().Trim() != ""))
                                    {
                                        htRec.Add("Pass_Iss_Dt", dtidGST.Rows[0]["Pass_Iss_Dt"].ToString().Trim());
                                    }
                                    if ((dtidGST.Rows[0]["Pass_Exp_Dt"].ToString().Trim() != ""))
                                    {
                                        htRec.Add("Pass_Exp_Dt", dtidGST.Rows[0]["Pass_Exp_Dt"].ToString().Trim());
                                    }

                                    // Gend_Id is added only when the reservation's GEND_ID is "1".
                                    // "MALE"/"FEMALE" in any case map to M/F, and anything else,
                                    // including blank, stores null.
                                    if (Gender == "1")
                                    {
                                        if ((dtidGST.Rows[0]["Gend_Id"].ToString().Trim() != ""))
                                        {
                                            if ((dtidGST.Rows[0]["Gend_Id"].ToString().Trim().ToUpper() == "MALE"))
                                                htRec.Add("Gend_Id", "M");
                                            else if ((dtidGST.Rows[0]["Gend_Id"].ToString().Trim().ToUpper() == "FEMALE"))
                                                htRec.Add("Gend_Id", "F");
                                            else
                                                htRec.Add("Gend_Id", null);
                                        }
                                        else
                                            htRec.Add("Gend_Id", null);
                                    }
                                    // daycal is set to 0 at the top and not changed, so this block
                                    // runs whenever the guest row was found. The Pan_* columns
                                    // feed the Visa_* fields.
                                    if (daycal == 0)
                                    {
                                        htRec.Add("Visa_No", dtidGST.Rows[0]["Pan_No"].ToString().Trim());
                                        htRec.Add("Visa_Iss_Place", dtidGST.Rows[0]["Pan_Iss_Place"].ToString().Trim());

                                        if ((dtidGST.Rows[0]["Pass_Iss_Dt"].ToString().Trim() != ""))
                                        {
                                            htRec.Add("Visa_Iss_Dt", dtidGST.Rows[0]["Pass_Iss_Dt"].ToString().Trim());
                                        }
                                        // Only a Pan_Nm of exactly 10 characters is copied as
                                        // Visa_Exp_Dt.
                                        if (dtidGST.Rows[0]["Pan_Nm"].ToString().Trim() != "" && dtidGST.Rows[0]["Pan_Nm"].ToString().Trim().Length == 10)
                                        {
                                            htRec.Add("Visa_Exp_Dt", dtidGST.Rows[0]["Pan_Nm"].ToString().Trim());
                                        }
                                    }
                                }
                            }

                            // A folio number is fetched per guest, so each inserted row gets its
                            // own folio.
                            folNo = fnGetMaxFolioNo(USERID);
                            htRec.Add("Folio_No", folNo);
                            htRec.Add("A_Dt", GetCurDt());
                            htRec.Add("A_By", USERID);

                            htRec.Add("Ar_D", Adate);
                            htRec.Add("Ar_T", Atm);
                            htRec.Add("DP_D", Ddate);
                            htRec.Add("DP_T", Dtm);


                            if ((vchfunc == 2))
                            {
                                if ((dtPax.Rows[k]["Df_Am"].ToString().Trim() != ""))
                                    htRec.Add("Df_Am", dtPax.Rows[k]["Df_Am"].ToString().Trim());

                                if ((dtPax.Rows[k]["Df_Ty"].ToString().Trim() != ""))
                                    htRec.Add("Df_Ind", dtPax.Rows[k]["Df_Ty"].ToString().Trim());

                                if ((dtPax.Rows[k]["AA_Ind"].ToString().Trim() != ""))
                                    htRec.Add("AA_Ind", dtPax.Rows[k]["AA_Ind"].ToString().Trim());

                            }


                            // Tariff fields are added only when the check-in header's K_Ind is 1.
                            // They read the reservation header again for each guest, so every row
                            // gets the same tariff source.
                            if ((k_ind == 1))
                            {
                                cmd = "SELECT PAX,TARIFF,RATE_TY_ID,TARIFF_FORN,ROOM_TY_ID FROM FO_RESERVE WHERE COMPANY_ID = @CompId AND RESERVE_NO = @ResNo";
                                DataTable TariffF = new DataTable();
                                SetQueryParams("@CompId", compId, "@ResNo", ResNo);
                                scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); TariffF.Load(ExeRdr);
                                ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                                if ((TariffF != null))
                                {
                                    if ((TariffF.Rows.Count > 0))
                                    {
                                        htRec.Add("R_TY", TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim());

                                        // For a PAX value of "1", TR is always the stored TARIFF.
                                        // FTR is TARIFF_FORN only when the posting currency is set
                                        // and differs from the base currency; otherwise FTR is
                                        // "0".
                                        if ((TariffF.Rows[0]["PAX"].ToString().Trim() == "1"))
                                        {

                                            // POSTING CURRENCY DIFFERENT THAN BASECURRENCY?
                                            if ((currency_id != ""))
                                            {
                                                // T_TR is computed in the posting currency here. In
                                                // the other two cases below it uses the company base
                                                // currency; all three pass the company date from the
                                                // first query.
                                                if ((currency_id != comp_currency_id))
                                                {
                                                    htRec.Add("TR", TariffF.Rows[0]["TARIFF"].ToString().Trim());
                                                    // MAIN TARIFF
                                                    htRec.Add("T_TR", fnSetDecalreTariffForPxWs(TariffF.Rows[0]["ROOM_TY_ID"].ToString().Trim(), TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim(), currency_id, ccdt)); //MAIN TARIFF IN BASECURRENCY

                                                    htRec.Add("FTR", TariffF.Rows[0]["TARIFF_FORN"].ToString().Trim());
                                                    // FOREIGN TARIFF
                                                }
                                                else
                                                {
                                                    htRec.Add("TR", TariffF.Rows[0]["TARIFF"].ToString().Trim());
                                                    htRec.Add("T_TR", fnSetDecalreTariffForPxWs(TariffF.Rows[0]["ROOM_TY_ID"].ToString().Trim(), TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim(), comp_currency_id, ccdt));
                                                    htRec.Add("FTR", "0");
                                                }
                                            }
                                            else
                                            {
                                                htRec.Add("TR", TariffF.Rows[0]["TARIFF"].ToString().Trim());
                                                htRec.Add("T_TR", fnSetDecalreTariffForPxWs(TariffF.Rows[0]["ROOM_TY_ID"].ToString().Trim(), TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim(), comp_currency_id, ccdt));
                                                htRec.Add("FTR", "0");
                                            }

                                        }
                                        else
                                        {
                                            // For PAX values other than "1", fnDeclareTariff is
                                            // called with the posting currency. Its result goes to
                                            // FTR when that currency differs from the base
                                            // currency, and to TR otherwise, including when the
                                            // currency is empty.
                                            if ((currency_id != ""))
                                            {
                                                if ((currency_id != comp_currency_id))
                                                {
                                                    htRec.Add("FTR", fnDeclareTariff(TariffF.Rows[0]["ROOM_TY_ID"].ToString().Trim(), TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim(), currency_id, "", "1", 0, "", ""));

                                                    htRec.Add("TR", TariffF.Rows[0]["TARIFF"].ToString().Trim());
                                                    htRec.Add("T_TR", fnSetDecalreTariffForPxWs(TariffF.Rows[0]["ROOM_TY_ID"].ToString().Trim(), TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim(), currency_id, ccdt));
                                                }

                                                else
                                                {
                                                    htRec.Add("TR", fnDeclareTariff(TariffF.Rows[0]["ROOM_TY_ID"].ToString().Trim(), TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim(), currency_id, "", "1", 0, "", ""));
                                                    htRec.Add("T_TR", fnSetDecalreTariffForPxWs(TariffF.Rows[0]["ROOM_TY_ID"].ToString().Trim(), TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim(), comp_currency_id, ccdt));
                                                    htRec.Add("FTR", "0");
                                                }

                                            }
                                            else
                                            {
                                                htRec.Add("TR", fnDeclareTariff(TariffF.Rows[0]["ROOM_TY_ID"].ToString().Trim(), TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim(), currency_id, "", "1", 0, "", ""));
                                                htRec.Add("T_TR", fnSetDecalreTariffForPxWs(TariffF.Rows[0]["ROOM_TY_ID"].ToString().Trim(), TariffF.Rows[0]["RATE_TY_ID"].ToString().Trim(), comp_currency_id, ccdt));
                                                htRec.Add("FTR", "0");
                                            }
                                        }
                                    }
                                }
                            }

                            // These columns are read unconditionally, so the FO_RESERVE_DET result
                            // must contain every named column or the indexer throws and the method
                            // returns false.
                            htRec.Add("sh_ind", dtPax.Rows[k]["sh_ind"].ToString().Trim());

                            htRec.Add("DTRNS_NAR", dtPax.Rows[k]["DTRNS_NAR"].ToString().Trim());
                            htRec.Add("D_TRANS_NO", dtPax.Rows[k]["P_TRANS_NO"].ToString().Trim());
                            htRec.Add("DTRNS_DT", dtPax.Rows[k]["DTRNS_DT1"].ToString().Trim());

                            htRec.Add("P_T_C", dtPax.Rows[k]["P_T_C"].ToString().Trim());
                            if ((dtPax.Rows[k]["df_no"].ToString().Trim() != ""))
                                htRec.Add("F_No", dtPax.Rows[k]["df_no"].ToString().Trim());

                            if (dtPax.Rows[k]["DFTM"].ToString().Trim() != "")
                                htRec.Add("f_tm", dtPax.Rows[k]["DFTM"].ToString().Trim());

                            htRec.Add("P_T_C_CHD", dtPax.Rows[k]["P_T_C_CHD"].ToString().Trim());
                            htRec.Add("P_DISC_ADL", dtPax.Rows[k]["P_DISC_ADL"].ToString().Trim());
                            htRec.Add("P_DISC_CHD", dtPax.Rows[k]["P_DISC_CHD"].ToString().Trim());

                            htRec.Add("D_T_C", dtPax.Rows[k]["D_T_C"].ToString().Trim());
                            htRec.Add("D_T_C_CHD", dtPax.Rows[k]["D_T_C_CHD"].ToString().Trim());
                            htRec.Add("D_DISC_ADL", dtPax.Rows[k]["D_DISC_ADL"].ToString().Trim());
                            htRec.Add("D_DISC_CHD", dtPax.Rows[k]["D_DISC_CHD"].ToString().Trim());
                            htRec.Add("D_DISC_NAR", dtPax.Rows[k]["D_DISC_NAR"].ToString().Trim());

                            htRec.Add("DSEC_DT", dtPax.Rows[k]["DSEC_DT"].ToString().Trim());
                            htRec.Add("DSEC_NAR", dtPax.Rows[k]["DSEC_NAR"].ToString().Trim());
                            htRec.Add("PK_F_IND", dtPax.Rows[k]["F_IND"].ToString().Trim());

                            htRec.Add("PK_F_NO", dtPax.Rows[k]["F_NO"].ToString().Trim());
                            htRec.Add("PK_F_AM", dtPax.Rows[k]["F_AM"].ToString().Trim());
                            htRec.Add("PK_F_TM", dtPax.Rows[k]["FTM"].ToString().Trim());
                            htRec.Add("PK_TRNS_NAR", dtPax.Rows[k]["TRNS_NAR"].ToString().Trim());
                            htRec.Add("PK_TRNS_DT", dtPax.Rows[k]["TRNS_DT"].ToString().Trim());
                            htRec.Add("PK_P_TRANS_ID", dtPax.Rows[k]["P_TRANS_ID"].ToString().Trim());
                            htRec.Add("PK_P_CUR_ID", dtPax.Rows[k]["P_CUR_ID"].ToString().Trim());
                            htRec.Add("PK_P_ADL_IND", dtPax.Rows[k]["P_ADL_IND"].ToString().Trim());
                            htRec.Add("PK_SEC_NAR", dtPax.Rows[k]["SEC_NAR"].ToString().Trim());
                            htRec.Add("PK_SEC_DT", dtPax.Rows[k]["SEC_DT"].ToString().Trim());
                            htRec.Add("PK_P_TRANS_NO", dtPax.Rows[k]["P_TRANS_NO"].ToString().Trim());
                            htRec.Add("PK_P_DISC_NAR", dtPax.Rows[k]["P_DISC_NAR"].ToString().Trim());

                            // DF_IND is stored under F_IND, and F_IND from the detail row is
                            // stored separately under PK_F_IND.
                            if ((dtPax.Rows[k]["DF_IND"].ToString().Trim() != ""))
                                htRec.Add("F_IND", dtPax.Rows[k]["DF_IND"].ToString().Trim());


                            // wInsertQry turns the table name and column/value pairs into SQL
                            // text. It is executed on sqlconn with whatever parameters the last
                            // SetQueryParams left bound.
                            String jsonString = wsInit.cDbUntility.wInsertQry("FO_CHECKIN_DET", htRec);
                            scmd.Connection = sqlconn; scmd.CommandText = jsonString; lastsno = scmd.ExecuteNonQuery();
                            // Clearing is needed only for reuse; a new Hashtable is created for
                            // each row anyway.
                            htRec.Clear();


                        }


                    }
                }

                // Only the last insert's count decides success; an earlier failed insert would
                // already have thrown into the catch.
                if (lastsno > 0)
                {
                    functionReturnValue = true;
                }


            }
            catch (Exception ex)
            {
                functionReturnValue = false;
            }

            return functionReturnValue;
        }



        /// <summary>
        /// Writes one FO_ROOM_POS row per day from a start date through cToDt and returns true once
        /// the day after cToDt is reached. It returns false on any exception, logging it, or when
        /// the day difference comes back empty. The start date is cFromDt when it lies after the
        /// control date, otherwise the control date itself.
        /// </summary>
        public bool fnRoomPosCreate(string cStatus, string cFromDt, string cToDt, int cRooms, string cRoomType, string cRoomReserveNo,
            long cRegBlockNo, string cTrnInd, string cStartTm, string cEndTm, string cSrNo, string cWLInd, string cOutInd)
        {
            bool functionReturnValue = false;
            ChannelManagerLib.DAL.DBCon dbo = new ChannelManagerLib.DAL.DBCon(cmnConString);
            try
            {

                // Normalises cToDt to mm/dd/yyyy (style 101) so the string comparisons with
                // prevDate below can match. cFromDt is not normalised and must already be in that
                // form for its comparisons to succeed.
                string cmd = "SELECT CONVERT(varchar,dateadd(d,0,@ToDt),101)";
                SetQueryParams("@ToDt", cToDt);
                scmd.CommandText = cmd;
                cToDt = Convert.ToString(scmd.ExecuteScalar());

                cmd = "";
                string cIND = "";
                string chkdt = "";

                string startTm = "";
                string endTm = "";
                DataTable dtc = new DataTable();
                string curDate = "";
                string prevDate = "";
                DataTable dtPrev = new DataTable();
                int cntr = 0;
                int srNo = 0;
                SqlDataReader ExeRdr = null;
                // The business date from FO_CONTROL in mm/dd/yyyy. If no row exists, curDate stays
                // empty.
                cmd = "SELECT CONVERT(VARCHAR(10),CUR_DT,101) AS CUR_DT FROM FO_CONTROL WHERE COMPANY_ID = @CompId";
                DataTable dtCurDate = new DataTable(); SetQueryParams("@CompId", compId); scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); dtCurDate.Load(ExeRdr);
                ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                if ((dtCurDate != null))
                {
                    if ((dtCurDate.Rows.Count > 0))
                        curDate = dtCurDate.Rows[0]["CUR_DT"].ToString().Trim();
                }


                // A positive difference means cFromDt lies after the business date. Example:
                // current 06/01, from 06/03 gives 2, so the walk starts at 06/03; from 05/30 gives
                // -2, so it starts at 06/01.
                string cmt = "SELECT DATEDIFF(\"d\",@CurDt,@FromDt) AS DIFFDATE";
                DataTable dt1Rate = new DataTable();
                SetQueryParams("@CurDt", curDate, "@FromDt", cFromDt);
                scmd.CommandText = cmt;
                ExeRdr = scmd.ExecuteReader(); dt1Rate.Load(ExeRdr);
                ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                bool bVal = true;
                if (((dt1Rate != null)))
                {
                    if (((dt1Rate.Rows.Count > 0)))
                    {
                        double DtDiffVal = Convert.ToDouble(dt1Rate.Rows[0]["DIFFDATE"].ToString());
                        if (Convert.ToInt64(DtDiffVal) > 0)
                        {
                            bVal = false;
                        }
                    }
                }
                if (!bVal) prevDate = cFromDt; else prevDate = curDate;

                // The current day is inserted before any end check. The first day is therefore
                // written even when the start date already lies after cToDt.
                while (true)
                {
                    // Only the cFromDt day keeps cStartTm and only the cToDt day keeps cEndTm;
                    // other days cover 00:00 to 23:59. A past cFromDt that was replaced by the
                    // business date therefore starts at 00:00.
                    if (cFromDt != prevDate) startTm = "00:00"; else startTm = cStartTm;
                    if (cToDt != prevDate) endTm = "23:59"; else endTm = cEndTm;


                    cmd = "INSERT INTO FO_ROOM_POS(COMPANY_ID,STATUS_DT,ROOM_TY_ID,STATUS_IND,ROOM_RESERVE_NO, "
                        + "ROOMS,TRN_IND,IN_OUT_IND,REG_BLOCK_NO,START_TM,END_TM,SR_NO,W_IND,A_IND) VALUES (@CompId,"
                        + "@StatusDt,@RoomTyId,@StatusInd,@RoomReserveNo,@Rooms,";

                    // An empty cTrnInd writes the literal 1; @TrnInd is still bound, with an empty
                    // value, but unused.
                    if (cTrnInd != "") cmd = cmd + "@TrnInd" + ","; else cmd = cmd + "1" + ",";

                    // For status A, a single-day range is marked "B", the first day "I", the last
                    // day "O" and middle days blank. Status B marks only the last day "O". Any
                    // other status is blank on every day.
                    if (cStatus.ToUpper() == "A")
                    {
                        if (cFromDt == cToDt)
                            cIND = "B";
                        else if (prevDate == cFromDt)
                            cIND = "I";
                        else if (prevDate == cToDt)
                            cIND = "O";
                        else
                            cIND = " ";
                    }
                    else if (cStatus.ToUpper() == "B")
                    {
                        if (prevDate == cToDt) cIND = "O"; else cIND = " ";
                    }
                    else
                    {
                        cIND = " ";

                    }

                    cmd = cmd + "@InOutInd" + "," + "@RegBlockNo" + ",";

                    // Empty times fall back to the current time. Colons become dots in both cases,
                    // for example "14:30" is stored as "14.30".
                    if ((startTm != ""))
                    {
                        startTm = startTm.Replace(":", ".");
                        cmd = cmd + "@StartTm" + ",";
                    }

                    else
                    {
                        startTm = GetCurTm();
                        startTm = startTm.Replace(":", ".");
                        cmd = cmd + "@StartTm" + ",";
                    }

                    if ((endTm != ""))
                    {
                        endTm = endTm.Replace(":", ".");
                        cmd = cmd + "@EndTm" + ",";
                    }

                    else
                    {
                        endTm = GetCurTm();
                        endTm = endTm.Replace(":", ".");
                        cmd = cmd + "@EndTm" + ",";
                    }

                    chkdt = "";

                    // SR_NO depends on cTrnInd. "2" reuses cSrNo. "4" takes the next number after
                    // the highest matching row for the same day, room type, status, reservation
                    // and transaction type, for example 2 gives 3 and none gives 1. Anything else
                    // stores 0.
                    if ((cTrnInd == "2"))
                    {//MODIFY
                        chkdt = cSrNo;
                    }
                    else if ((cTrnInd == "4"))
                    {  //check_in
                        string cmdSr = "SELECT MAX(SR_NO) AS SR_NO FROM FO_ROOM_POS WHERE COMPANY_ID = @CompId AND STATUS_DT = @StatusDt"
                             + " AND ROOM_TY_ID = @RoomTyId AND STATUS_IND = @StatusInd"
                             + " AND ROOM_RESERVE_NO = @RoomReserveNo AND TRN_IND = @TrnInd";

                        dtc = new DataTable();
                        SetQueryParams("@CompId", compId, "@StatusDt", prevDate, "@RoomTyId", cRoomType, "@StatusInd", cStatus,
                            "@RoomReserveNo", cRoomReserveNo, "@TrnInd", cTrnInd);
                        scmd.CommandText = cmdSr; ExeRdr = scmd.ExecuteReader(); dtc.Load(ExeRdr);
                        ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                        if ((dtc != null))
                        {
                            if ((dtc.Rows.Count > 0))
                            {
                                if ((dtc.Rows[0]["SR_NO"].ToString().Trim() != null))
                                    if (dtc.Rows[0]["SR_NO"].ToString().Trim() != "") chkdt = dtc.Rows[0]["SR_NO"].ToString().Trim();
                            }
                        }
                        if (chkdt == "") chkdt = "0";
                        srNo = Convert.ToInt32(chkdt) + 1;
                        chkdt = srNo.ToString();

                    }
                    else
                    {
                        chkdt = "0";
                    }

                    // chkdt can be empty only when cTrnInd is "2" and cSrNo is empty; the literal
                    // 0 is then written instead.
                    if ((chkdt != ""))
                        cmd = cmd + "@SrNo" + ",";
                    else
                        cmd = cmd + "0" + ",";

                    // Empty waitlist or A indicators are written as SQL NULL rather than empty
                    // strings.
                    if ((cWLInd != "")) cmd = cmd + "@WInd" + ","; else cmd = cmd + "NULL" + ",";
                    if ((cOutInd != "")) cmd = cmd + "@AInd" + ")"; else cmd = cmd + "NULL" + ")";


                    // All fourteen values are rebound every day because the SR_NO lookup above
                    // replaced the parameter set. Unused parameters such as @TrnInd or @SrNo are
                    // harmless.
                    SetQueryParams("@CompId", compId, "@StatusDt", prevDate, "@RoomTyId", cRoomType, "@StatusInd", cStatus,
                        "@RoomReserveNo", cRoomReserveNo, "@Rooms", cRooms.ToString(), "@TrnInd", cTrnInd, "@InOutInd", cIND,
                        "@RegBlockNo", cRegBlockNo.ToString(), "@StartTm", startTm, "@EndTm", endTm, "@SrNo", chkdt,
                        "@WInd", cWLInd, "@AInd", cOutInd);
                    scmd.Connection = sqlconn;
                    scmd.CommandText = cmd;
                    int res1 = scmd.ExecuteNonQuery();

                    cmd = "";
                    // Advances prevDate by one calendar day in mm/dd/yyyy, so month and year
                    // rollovers are handled by SQL Server.
                    cmd = "SELECT CONVERT(VARCHAR(10), DATEADD(DAY,1,@StatusDt),101) AS TODAY";
                    DataTable dtToday = new DataTable();
                    SetQueryParams("@StatusDt", prevDate);
                    scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); dtToday.Load(ExeRdr);
                    ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                    if ((dtToday != null))
                    {
                        if ((dtToday.Rows.Count > 0))
                            prevDate = dtToday.Rows[0]["TODAY"].ToString().Trim();
                    }

                    cmd = "SELECT DATEDIFF(\"d\"," + "@NextDt" + "," + "@ToDt) AS DIFFDATE";
                    SetQueryParams("@NextDt", prevDate, "@ToDt", cToDt);
                    // dtPrev is never recreated, so each Load appends one row and cntr indexes the
                    // row just added. Example: on the third day, the difference is in
                    // dtPrev.Rows[2].
                    scmd.CommandText = cmd; ExeRdr = scmd.ExecuteReader(); dtPrev.Load(ExeRdr);
                    ExeRdr.Close(); ExeRdr.Dispose(); ExeRdr = null;
                    if ((dtPrev != null) && (dtPrev.Rows.Count > 0))
                    {
                        if ((dtPrev.Rows[cntr]["DIFFDATE"].ToString() != ""))
                        {

                            // A negative difference means the next day is past cToDt, so the loop
                            // ends with success. Example: for 06/01 to 06/03, rows are written for
                            // all three days and the check after 06/03 returns -1.
                            if (Convert.ToInt32(dtPrev.Rows[cntr]["DIFFDATE"].ToString()) < 0)
                                return true;
                            else
                                cntr += 1;
                        }
                        else
                            break;
                    }
                    else
                        break;

                    // Stays false while days remain; only the early return above reports success.
                    functionReturnValue = false;
                }



            }
            catch (Exception ex)
            {
                // Logs the exception and returns false; rows already inserted for earlier days are
                // not removed.
                LogFileErr("exception " + ex.ToString());
                return functionReturnValue;
            }


            return functionReturnValue;
        }


    }
}
