/*
 * Computes hotel tariff taxes from tax master tables: percentage taxes on room and extra charges
 * configured in FO_ROOM_TAX, and chained taxes defined by a tax structure. Each calculation first
 * reads the company's VAL_DECIM_LIMIT from MST_COMPANY to use for rounding. It then walks the tax
 * rows in display or serial order, picking the Indian or foreign percentage and, for slab taxes,
 * replacing it with the value from fnGetApplTaxPercent. Results go into class-level tables that
 * each calculating method recreates: dtTExtra for extra-charge taxes, dtTRoom for room taxes and
 * dtTaxArray for structure taxes. Later rows can tax earlier ones by looking them up in those
 * tables, so row order in the masters decides what a dependent tax can see.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Security;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace WinTariffPosting
{
    public partial class clsTaxCalc
    {
        /// <summary>
        /// Returns a tax amount on the room rate when the first non-empty target among the room
        /// ('R') and both ('B') tax rows is RRT; otherwise it returns dTaxIncAmt exactly as passed.
        /// As a side effect it recreates dtTExtra empty, so any extra-tax rows left by an earlier
        /// call are discarded.
        /// </summary>
        public double fnCalExtraTaxRRT(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string Tax_Appl_Ind, double Temp_Amt, double Temp_RRT, string Forn_Ind, double Temp_Extra, double Temp_Disc_Amt, bool bFlag, double dTaxIncAmt)
        {
            // Target_Tax_Id holds the first non-empty Target_Tax_ID met in the loop, and that
            // value alone decides at the end whether a room-rate amount is computed.
            string SQLCommand = "", Tax_Id = "", SKey = "", Target_Tax_Id = "";

            double Tax_Per = 0;
            double Calc_Amt = 0;
            double Calc_Amt1 = 0;
            double dTaxPer = 0;
            double TEAmt = 0;
            double Tax_Per_I = 0;
            double Tax_Per_F = 0;
            double xTemp_Extra = 0;
            // iValDecLim stays 0, which rounds to whole units, when the company row is missing.
            int iValDecLim = 0;
            double dTaxRRT = 0;

            xTemp_Extra = Temp_Extra;

            // Only VAL_DECIM_LIMIT is used from this row. Math.Round accepts 0 to 15 decimals and
            // throws outside that range, and Convert.ToInt32 throws if the column text is not an
            // integer.
            SQLCommand = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim().Replace("'", "''") + "'";
            DataTable dtTemp = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);

            dtTExtra = new DataTable();
            dtTExtra.Rows.Clear();
            dtTExtra.Columns.Clear();

            dtTExtra.Columns.Add("Key");
            dtTExtra.Columns.Add("Tax_Id");
            dtTExtra.Columns.Add("Tax_Amt");
            dtTExtra.Columns.Add("Dummy");
            dtTExtra.Columns.Add("Tax_Per");
            dtTExtra.Columns.Add("Tax_On_Amt");
            dtTExtra.Columns.Add("sKey");
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                iValDecLim = Convert.ToInt32(dtTemp.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            // Only rows for room charges ('R') or both ('B') are read, in Display_SNo order. The
            // order matters because Target_Tax_Id takes its value from the first row with a
            // non-empty target.
            SQLCommand = "Select Tax_Id,Room_Extra_Ind,Tax_Per_Indian,Tax_Per_Fornr,Target_Tax_Id ,Tax_Slab_Ind, Tax_Disc_Ind From FO_ROOM_TAX Where Company_Id = '" + Company_Id.Trim().Replace("'", "''") + "' And (Room_Extra_Ind = 'R' Or Room_Extra_Ind = 'B') Order By Display_SNo";
            DataTable dt = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                for (int iTR = 0; iTR < dt.Rows.Count; iTR++)
                {
                    if ((dt.Rows[iTR]["Tax_Per_Indian"].ToString().Trim() != ""))
                        Tax_Per_I = Convert.ToDouble(dt.Rows[iTR]["Tax_Per_Indian"].ToString().Trim());
                    else
                        Tax_Per_I = 0;

                    if ((dt.Rows[iTR]["Tax_Per_Fornr"].ToString().Trim() != ""))
                        Tax_Per_F = Convert.ToDouble(dt.Rows[iTR]["Tax_Per_Fornr"].ToString().Trim());
                    else
                        Tax_Per_F = 0;

                    // Once a row has set Target_Tax_Id, later rows cannot change it.
                    if (Target_Tax_Id.Trim() == "")
                    {
                        if ((dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() != ""))
                            Target_Tax_Id = dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim();
                        else
                            Target_Tax_Id = "";
                    }

                    // For RRT rows TEAmt becomes the room rate. For AMT or any other target it
                    // keeps its value from an earlier row, or 0 at the start, and TEAmt is used
                    // here only as the base of a slab lookup.
                    if (dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "AMT")
                    {
                    }
                    else if (dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "RRT")
                    {
                        TEAmt = Temp_RRT;
                    }

                    // For slab taxes the percentage depends on the amount. If FO_ROOM_TAX_SLAB has
                    // any row for this tax, fnGetApplTaxPercent is asked for the percentage at
                    // TEAmt, with Temp_Extra added when the tax covers both room and extra ('B').
                    if (dt.Rows[iTR]["Tax_Slab_Ind"].ToString().Trim() == "1")
                    {
                        SQLCommand = "Select Distinct Tax_Id From FO_ROOM_TAX_SLAB Where Company_Id = '" + Company_Id.Trim().Replace("'", "''") + "' and tax_id = '" + dt.Rows[iTR]["Tax_Id"].ToString().Trim().Replace("'", "''") + "'";

                        DataTable dtTempSlab = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if ((dtTempSlab != null) && (dtTempSlab.Rows.Count > 0))
                        {
                            if (dt.Rows[iTR]["Room_Extra_Ind"].ToString().Trim() == "B")
                            {
                                dTaxPer = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, dt.Rows[iTR]["Tax_Id"].ToString().Trim(), TEAmt + Temp_Extra, Forn_Ind);
                            }
                            else
                            {
                                dTaxPer = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, dt.Rows[iTR]["Tax_Id"].ToString().Trim(), TEAmt, Forn_Ind);
                            }


                            // A negative percentage from fnGetApplTaxPercent leaves the master
                            // percentage in place. Otherwise only the percentage for the guest's
                            // side is replaced: foreign when Forn_Ind is "1", Indian otherwise.
                            if (dTaxPer >= 0)
                            {
                                if (Forn_Ind == "1")
                                    Tax_Per_F = dTaxPer;
                                else
                                    Tax_Per_I = dTaxPer;
                            }
                        }
                    }


                    // Tax_Appl_Ind "1" makes every tax zero for this call. Otherwise Forn_Ind "1"
                    // selects the foreign percentage and any other value the Indian one.
                    if (Tax_Appl_Ind == "1")
                        Tax_Per = 0;
                    else if (Forn_Ind == "1")
                        Tax_Per = Tax_Per_F;
                    else
                        Tax_Per = Tax_Per_I;


                    if (dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim().ToUpper() != "AMT" && dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim().ToUpper() != "RRT")
                    {
                    }
                    else
                    {
                        dTaxRRT = Tax_Per;
                    }

                    // This comparison is exact, so a lowercase "rrt" target is zeroed here even
                    // though the check above ignores case.
                    if (dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() != "RRT")
                        Tax_Per = 0;

                    Calc_Amt1 = Calc_Amt1 + Tax_Per;

                    if ((Calc_Amt > 0) && (bFlag == false))
                    {
                        Tax_Id = dt.Rows[iTR]["Tax_Id"].ToString().Trim();
                        SKey = Tax_Id;
                        DataRow drExtra = dtTExtra.NewRow();

                        drExtra["Key"] = SKey;
                        drExtra["Tax_id"] = Tax_Id;
                        drExtra["Tax_Amt"] = Calc_Amt;
                        drExtra["Dummy"] = "";
                        drExtra["Tax_Per"] = Tax_Per;
                        drExtra["Tax_on_Amt"] = xTemp_Extra;
                        drExtra["sKey"] = SKey;

                        dtTExtra.Rows.Add(drExtra);
                    }
                }
            }

            // Target_Tax_Id is the first non-empty target, not necessarily RRT. If that first
            // target is AMT or a tax id, dTaxIncAmt comes back unchanged even when later rows
            // target RRT.
            if (Target_Tax_Id == "RRT")
            {
                // Calc_Amt1 is the sum of the applicable percentages of rows whose own target is RRT;
                // rows with other targets added 0. Example: Temp_RRT 2000 and percentages 12 + 6
                // give 2000 * 18 / 100 = 360, rounded to the company decimal limit.
                Temp_RRT = Math.Round((Temp_RRT * Calc_Amt1) / 100, iValDecLim);
                dTaxIncAmt = Temp_RRT;
            }
            return dTaxIncAmt;
        }
        /// <summary>
        /// Computes extra-charge taxes from the extra ('E') and both ('B') rows of FO_ROOM_TAX.
        /// Unless bFlag is set, it rebuilds dtTExtra with one row for each tax that yields a
        /// positive amount. When bFlag is true it treats Temp_Extra as tax-inclusive and returns
        /// the tax part backed out of it; otherwise it returns dTaxIncAmt as passed.
        /// </summary>
        public double fnCalExtraTax(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string Tax_Appl_Ind, double Temp_Amt, double Temp_RRT, string Forn_Ind, double Temp_Extra, double Temp_Disc_Amt, bool bFlag, double dTaxIncAmt, bool bSkipRRT, bool bConsiderRRTasChrgAmt, bool L1_Ind, double Orginal_Amt) {
            string SQLCommand = "", Tax_Id = "", SKey = "", Target_Tax_Id = "";

            double Tax_Per = 0;
            double Calc_Amt = 0;
            double Temp_Calc_Amt = 0;
            double dTaxPer = 0;
            double TEAmt = 0;
            double Tax_Per_I = 0;
            double Tax_Per_F = 0;
            double Tot_Tax_Per = 0;
            // xTemp_Extra starts as Temp_Extra but is overwritten by every row that targets
            // another tax, and it is never reset. Later rows in the same loop therefore use the
            // last looked-up tax amount as their base and their recorded Tax_On_Amt.
            double xTemp_Extra = 0;
            int iValDecLim = 0;

            xTemp_Extra = Temp_Extra;

            SQLCommand = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim().Replace("'", "''") + "'";
            DataTable dtTemp = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);

            // dtTExtra must be recreated before the loop, because the loop reads it back through
            // fnGetTEAmt and stale rows from a previous call would feed the wrong bases.
            dtTExtra = new DataTable();
            dtTExtra.Rows.Clear();
            dtTExtra.Columns.Clear();

            dtTExtra.Columns.Add("Key");
            dtTExtra.Columns.Add("Tax_Id");
            dtTExtra.Columns.Add("Tax_Amt");
            dtTExtra.Columns.Add("Dummy");
            dtTExtra.Columns.Add("Tax_Per");
            dtTExtra.Columns.Add("Tax_On_Amt");
            dtTExtra.Columns.Add("sKey");
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                iValDecLim = Convert.ToInt32(dtTemp.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            // Display_SNo order decides which earlier taxes a dependent tax can find in dtTExtra.
            SQLCommand = "Select Tax_Id,Room_Extra_Ind,Tax_Per_Indian,Tax_Per_Fornr,Target_Tax_Id ,Tax_Slab_Ind, Tax_Disc_Ind From FO_ROOM_TAX Where Company_Id = '" + Company_Id.Trim().Replace("'", "''") + "' And (Room_Extra_Ind = 'E' Or Room_Extra_Ind = 'B') Order By Display_SNo";
            DataTable dt = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                for (int iTR = 0; iTR < dt.Rows.Count; iTR++)
                {
                    if ((dt.Rows[iTR]["Tax_Per_Indian"].ToString().Trim() != "")) {
                        Tax_Per_I = Convert.ToDouble(dt.Rows[iTR]["Tax_Per_Indian"].ToString().Trim());
                    } else {
                        Tax_Per_I = 0;
                    }

                    if ((dt.Rows[iTR]["Tax_Per_Fornr"].ToString().Trim() != "")) {
                        Tax_Per_F = Convert.ToDouble(dt.Rows[iTR]["Tax_Per_Fornr"].ToString().Trim());
                    } else {
                        Tax_Per_F = 0;
                    }

                    if (Target_Tax_Id.Trim() == "") {
                        if ((dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() != "")) {
                            Target_Tax_Id = dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim();
                        } else {
                            Target_Tax_Id = "";
                        }
                    }

                    if ((bSkipRRT == true || bConsiderRRTasChrgAmt == true)) {
                        Target_Tax_Id = dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim();
                    }

                    // TEAmt is the taxable base. AMT uses Temp_Amt, plus Temp_Disc_Amt when
                    // Tax_Disc_Ind is "1"; RRT uses Temp_Extra; any other value is treated as a
                    // tax id, and fnGetTEAmt returns that tax's amount already placed in dtTExtra.
                    if ((dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "AMT")) {
                        if ((dt.Rows[iTR]["Tax_Disc_Ind"].ToString().Trim() == "1")) {
                            TEAmt = Temp_Amt + Temp_Disc_Amt;
                        }
                        else {
                            TEAmt = Temp_Amt;
                        }
                    }
                    else if ((dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "RRT")) {
                        TEAmt = Temp_Extra;
                    }
                    else {
                        // The target tax must come earlier in Display_SNo order and must have
                        // produced a dtTExtra row, otherwise the base is 0. With bFlag true no
                        // rows are added, so every such dependent base is 0.
                        TEAmt = fnGetTEAmt(dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim(), true, false);
                    }

                    if (dt.Rows[iTR]["Tax_Slab_Ind"].ToString().Trim() == "1") {
                        SQLCommand = "Select Distinct Tax_Id From FO_ROOM_TAX_SLAB Where Company_Id = '" + Company_Id.Trim().Replace("'", "''") + "' and tax_id = '" + dt.Rows[iTR]["Tax_Id"].ToString().Trim().Replace("'", "''") + "'";
                        DataTable dtTempSlab = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if ((dtTempSlab != null) && (dtTempSlab.Rows.Count > 0))
                        {
                            if ((dt.Rows[iTR]["Room_Extra_Ind"].ToString().Trim() == "B"))
                            {
                                // For taxes covering both room and extra, the slab is chosen on
                                // Orginal_Amt plus the current xTemp_Extra rather than on TEAmt.
                                dTaxPer = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, dt.Rows[iTR]["Tax_Id"].ToString().Trim(), Orginal_Amt + xTemp_Extra, Forn_Ind);
                            }
                            else
                            {
                                dTaxPer = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, dt.Rows[iTR]["Tax_Id"].ToString().Trim(), TEAmt, Forn_Ind);
                            }
                            if ((dTaxPer >= 0))
                            {
                                if ((Forn_Ind == "1"))
                                    Tax_Per_F = dTaxPer;
                                else
                                    Tax_Per_I = dTaxPer;
                            }
                        }
                    }
                    if ((Tax_Appl_Ind == "1"))
                        Tax_Per = 0;
                    else if (Forn_Ind == "1")
                        Tax_Per = Tax_Per_F;
                    else
                        Tax_Per = Tax_Per_I;

                    // Handles a tax on another tax. For example, if the target tax has amount 100
                    // and percentage 10, and this tax is 5%, Calc_Amt is 100 * 5 / 100 = 5 and
                    // Tax_Per becomes 10 * 5 / 100 = 0.5. That 0.5 is the effective percentage on
                    // the target's base, and it is what goes into Tot_Tax_Per.
                    if ((dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim().ToUpper() != "AMT" && dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim().ToUpper() != "RRT"))
                    {
                        xTemp_Extra = fnGetTEAmt(dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim(), true, false);
                        Calc_Amt = (xTemp_Extra * Tax_Per) / 100;

                        Temp_Calc_Amt = fnGetTEAmt(dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim(), false, true);

                        Tax_Per = (Temp_Calc_Amt * Tax_Per) / 100;
                    }
                    else
                    {
                        Temp_Calc_Amt = Tax_Per;
                        // L1_Ind true uses the row's own TEAmt as the base; false uses
                        // xTemp_Extra, even for AMT rows. For example, with TEAmt 1000,
                        // xTemp_Extra 200 and 12%, the tax is 120 with L1_Ind and 24 without.
                        if (L1_Ind == true) {
                            Calc_Amt = (TEAmt * Temp_Calc_Amt) / 100;
                        }
                        else {
                            Calc_Amt = (xTemp_Extra * Temp_Calc_Amt) / 100;
                        }
                    }

                    // bSkipRRT keeps RRT-targeted taxes out of the inclusive total. Their Calc_Amt
                    // is still computed, and a row is still written with Tax_Per 0.
                    if ((bSkipRRT == true && dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "RRT"))
                        Tax_Per = 0;

                    Tot_Tax_Per = Tot_Tax_Per + Tax_Per;

                    // Rows are added only for positive amounts and only when bFlag is false, and
                    // dependent taxes later in the loop can find only these rows.
                    if ((Calc_Amt > 0) && (bFlag == false))
                    {
                        Tax_Id = dt.Rows[iTR]["Tax_Id"].ToString().Trim();
                        SKey = Tax_Id;
                        DataRow drExtra = dtTExtra.NewRow();

                        drExtra["Key"] = SKey;
                        drExtra["Tax_id"] = Tax_Id;
                        drExtra["Tax_Amt"] = Calc_Amt;
                        drExtra["Dummy"] = "";
                        drExtra["Tax_Per"] = Tax_Per;
                        drExtra["Tax_on_Amt"] = xTemp_Extra;
                        drExtra["sKey"] = SKey;

                        dtTExtra.Rows.Add(drExtra);
                    }
                }
            }

            // Backs the tax out of a tax-inclusive Temp_Extra. With 1180 and a total percentage of
            // 18, the net is round(1180 * 100 / 118) = 1000 and the returned tax is 180. Only the
            // net is rounded; the difference is taken from it.
            if (bFlag == true)
            {
                TEAmt = Math.Round((Temp_Extra * 100) / (100 + Tot_Tax_Per), iValDecLim);
                TEAmt = Temp_Extra - TEAmt;
                dTaxIncAmt = TEAmt;
            }

            return dTaxIncAmt;
        }
        
        /// <summary>
        /// Finds the first dtTExtra row whose Tax_Id equals Target_Tax_ID: bAmt returns its
        /// Tax_Amt, otherwise bTaxp returns its Tax_Per. bAmt wins when both flags are true. It
        /// returns 0 when the table is null or empty, no row matches, the value is blank, or both
        /// flags are false.
        /// </summary>
        private double fnGetTEAmt(string Target_Tax_ID, bool bAmt, bool bTaxp) {
            double returnValue = 0;
            DataRow[] rTE;

            if (bAmt == true)
            {
                if (dtTExtra != null)
                {
                    if (dtTExtra.Rows.Count > 0)
                    {
                        // Single quotes are doubled so the id stays a valid string literal in the
                        // DataTable.Select filter; ids are stored trimmed, so the trimmed id is
                        // compared.
                        rTE = dtTExtra.Select("Tax_Id='" + Target_Tax_ID.Trim().Replace("'", "''") + "'");
                        if (rTE.Length > 0)
                        {
                            if ((rTE[0]["Tax_Amt"].ToString().Trim() != ""))
                                returnValue = Convert.ToDouble(rTE[0]["Tax_Amt"].ToString().Trim());
                        }
                    }
                }
            }
            else
            {
                if (bTaxp == true)
                {
                    if (dtTExtra != null)
                    {
                        if (dtTExtra.Rows.Count > 0)
                        {
                            rTE = dtTExtra.Select("Tax_Id='" + Target_Tax_ID.Trim().Replace("'", "''") + "'");
                            if (rTE.Length > 0)
                            {
                                if ((rTE[0]["Tax_Per"].ToString().Trim() != ""))
                                    returnValue = Convert.ToDouble(rTE[0]["Tax_Per"].ToString().Trim());
                            }
                        }
                    }
                }
            }
            return returnValue;
        }


        /// <summary>
        /// Computes room taxes from the room ('R') and both ('B') rows of FO_ROOM_TAX. It recreates
        /// dtTRoom with Tax_Id, the rounded Tax_Amt, Tax_Per and the base (Tax_On_Amt) for each tax
        /// whose amount is positive. Temp_Amt_New and PckgAmt widen the amount used for slab
        /// lookups, and Temp_Amt_New also widens the charge for AMT taxes flagged with A_Ind.
        /// </summary>
        public bool fnCalRoomTax(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string Tax_Appl_Ind, double Temp_Amt, double Temp_RRT, string Forn_Ind, double Temp_Extra, double Temp_Disc_Amt,double Temp_Amt_New, double PckgAmt)
        {
            string SQLCommand = "", SKey = "", sTaxId = "";

            bool BlnFlag = false;

            double Tax_Per = 0;
            double Calc_Amt = 0;
            double Temp_Calc_Amt = 0;
            double dTaxPer = 0;
            double TEAmt = 0;
            double Tax_Per_I = 0;
            double Tax_Per_F = 0;
            int iValDecLim = 0;
            // OffSet_Indicator is read from FO_CONTROL.N12_IND, and a missing row leaves it at 0.
            // When it is 1, slab lookups for AMT taxes whose base leaves out the discount add
            // Temp_Disc_Amt back.
            int OffSet_Indicator = 0;

            bool returnValue = false;

            dtTRoom = new DataTable();
            // dtTRoom is replaced on every call, so it holds only the taxes of the latest call.
            dtTRoom.Rows.Clear();
            dtTRoom.Columns.Clear();

            dtTRoom.Columns.Add("Key");
            dtTRoom.Columns.Add("Tax_Id");
            dtTRoom.Columns.Add("Tax_Amt");
            dtTRoom.Columns.Add("Dummy");
            dtTRoom.Columns.Add("Tax_Per");
            dtTRoom.Columns.Add("Tax_On_Amt");
            dtTRoom.Columns.Add("sKey");



            SQLCommand = "SELECT ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim().Replace("'", "''") + "'";
            DataTable dtTemp = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                iValDecLim = Convert.ToInt32(dtTemp.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            SQLCommand = "SELECT ISNULL(N12_IND,0) AS N12_IND from FO_CONTROL Where Company_Id = '"+ Company_Id.Trim().Replace("'", "''")+"'";
            DataTable dtTempF = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtTempF != null && dtTempF.Rows.Count > 0)
            {
                OffSet_Indicator = Convert.ToInt32(dtTempF.Rows[0]["N12_IND"].ToString().Trim());
            }

            SQLCommand = "Select Tax_Id,Room_Extra_Ind,Tax_Per_Indian,Tax_Per_Fornr,Target_Tax_Id ,Tax_Slab_Ind, Tax_Disc_Ind From FO_ROOM_TAX Where Company_Id = '" + Company_Id.Trim().Replace("'", "''") + "' And (Room_Extra_Ind = 'R' Or Room_Extra_Ind = 'B') Order By Display_SNo";

            DataTable dt = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                for (int iTR = 0; iTR < dt.Rows.Count; iTR++)
                {
                    if ((dt.Rows[iTR]["Tax_Per_Indian"].ToString().Trim() != "")) {
                        Tax_Per_I = Convert.ToDouble(dt.Rows[iTR]["Tax_Per_Indian"].ToString().Trim());
                    } else {
                        Tax_Per_I = 0;
                    }

                    if ((dt.Rows[iTR]["Tax_Per_Fornr"].ToString().Trim() != "")) {
                        Tax_Per_F = Convert.ToDouble(dt.Rows[iTR]["Tax_Per_Fornr"].ToString().Trim());
                    } else {
                        Tax_Per_F = 0;
                    }
                    // TEAmt is the taxable base. AMT uses Temp_Amt, plus Temp_Disc_Amt when
                    // Tax_Disc_Ind is "1"; RRT uses Temp_RRT; any other value is passed to
                    // fnGetTRAmt as a tax id.
                    if ((dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "AMT")) {
                        if ((dt.Rows[iTR]["Tax_Disc_Ind"].ToString().Trim() == "1")) {
                            TEAmt = Temp_Amt + Temp_Disc_Amt;
                        } else {
                            TEAmt = Temp_Amt;
                        }
                    }
                    else if ((dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "RRT")) {
                        TEAmt = Temp_RRT;
                    }
                    else {
                        TEAmt = fnGetTRAmt(dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim());
                    }

                    // For AMT rows, BlnFlag records whether this tax has A_Ind = 1 in FO_ROOM_TAX.
                    // If not, PckgAmt is set to 0. Because PckgAmt is a by-value parameter, the 0
                    // lasts for the rest of this call, so every later slab lookup also leaves the
                    // package amount out.
                    if ((dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "AMT")) {
                        SQLCommand = "Select A_Ind From FO_ROOM_TAX Where Company_Id = '" + Company_Id.Trim().Replace("'", "''") + "' And Room_Extra_Ind = '" + dt.Rows[iTR]["Room_Extra_Ind"].ToString().Trim().Replace("'", "''") + "' And Tax_Id ='" + dt.Rows[iTR]["Tax_Id"].ToString().Trim().Replace("'", "''") + "' and A_Ind = 1 ";
                        DataTable dtTemp1 = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if ((dtTemp1 != null) && (dtTemp1.Rows.Count > 0))
                        {
                            if ((dtTemp1.Rows[0]["A_Ind"].ToString().Trim() == "1"))
                            {
                                BlnFlag = true;
                            } else {
                                BlnFlag = false;
                                PckgAmt = 0;
                            }
                        } else {
                            BlnFlag = false;
                            PckgAmt = 0;
                        }
                    }

                    if (dt.Rows[iTR]["Tax_Slab_Ind"].ToString().Trim() == "1") {
                        SQLCommand = "Select Distinct Tax_Id From FO_ROOM_TAX_SLAB Where Company_Id = '" + Company_Id.Trim().Replace("'", "''") + "' and tax_id = '" + dt.Rows[iTR]["Tax_Id"].ToString().Trim().Replace("'", "''") + "'";
                        DataTable dtTemp2 = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
                        if ((dtTemp2 != null) && (dtTemp2.Rows.Count > 0))
                        {
                            // Worked slab base: TEAmt 2000, Temp_Disc_Amt 200, N12_IND 1 and
                            // Tax_Disc_Ind not "1" give Temp_Calc_Amt 2200. With Temp_Amt_New 300
                            // and PckgAmt 500 the slab is looked up at 3000, plus Temp_Extra for
                            // 'B' taxes.
                            if (dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "AMT" && OffSet_Indicator == 1 && dt.Rows[iTR]["Tax_Disc_Ind"].ToString().Trim() != "1")
                            {
                                Temp_Calc_Amt = TEAmt + Temp_Disc_Amt;
                            }
                            else
                            {
                                Temp_Calc_Amt = TEAmt;
                            }

                            if ((dt.Rows[iTR]["Room_Extra_Ind"].ToString().Trim() == "B"))
                            {
                                dTaxPer = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, dt.Rows[iTR]["Tax_Id"].ToString().Trim(), Temp_Calc_Amt + Temp_Extra + Temp_Amt_New + PckgAmt, Forn_Ind);
                            }
                            else
                            {
                                dTaxPer = fnGetApplTaxPercent(Db_Type, SqlCon, SqlCmd, OrlCon, OrlCmd, dt.Rows[iTR]["Tax_Id"].ToString().Trim(), Temp_Calc_Amt + Temp_Amt_New + PckgAmt, Forn_Ind);
                            }
                            if ((dTaxPer >= 0))
                            {
                                if ((Forn_Ind == "1"))
                                    Tax_Per_F = dTaxPer;
                                else
                                    Tax_Per_I = dTaxPer;
                            }
                        }
                    }
                    if ((Tax_Appl_Ind == "1"))
                        Tax_Per = 0;
                    else if (Forn_Ind == "1")
                        Tax_Per = Tax_Per_F;
                    else
                        Tax_Per = Tax_Per_I;


                    // With A_Ind set on an AMT tax, the charge is on Temp_Calc_Amt (the value set
                    // in the slab branch above) plus Temp_Amt_New, and plus Temp_Extra for 'B'
                    // taxes. PckgAmt is left out of the charge even though it counted for the
                    // slab.
                    if (BlnFlag == true && dt.Rows[iTR]["Target_Tax_ID"].ToString().Trim() == "AMT")
                    {
                        if (dt.Rows[iTR]["Room_Extra_Ind"].ToString().Trim() == "B")
                        {
                            Calc_Amt = System.Math.Round(((Temp_Calc_Amt + Temp_Extra + Temp_Amt_New) * Tax_Per) / 100, iValDecLim);
                        }
                        else
                        {
                            Calc_Amt = System.Math.Round(((Temp_Calc_Amt + Temp_Amt_New) * Tax_Per) / 100, iValDecLim);
                        }
                    }
                    else
                    {
                        // Other taxes are charged on TEAmt alone: for example, 2000 at 12% with
                        // two decimals gives 240.00.
                        Calc_Amt = System.Math.Round((TEAmt * Tax_Per) / 100, iValDecLim);
                    }
                   

                    // Zero or negative amounts produce no row, so a 0% tax, or any tax when
                    // Tax_Appl_Ind is "1", is missing from dtTRoom rather than listed as zero.
                    if ((Calc_Amt > 0))
                    {
                        sTaxId = dt.Rows[iTR]["Tax_Id"].ToString().Trim();
                        SKey = sTaxId;
                        DataRow drRoom = dtTRoom.NewRow();


                        drRoom["Key"] = SKey;
                        drRoom["Tax_Id"] = sTaxId;
                        drRoom["Tax_Amt"] = Calc_Amt;
                        drRoom["Dummy"] = "";
                        drRoom["Tax_Per"] = Tax_Per;
                        drRoom["Tax_On_Amt"] = TEAmt;
                        drRoom["sKey"] = SKey;


                        dtTRoom.Rows.Add(drRoom);
                    }

                }
            }
            

            return returnValue;
        }


        /// <summary>
        /// Returns the total tax on C_Amt under tax structure C_Tax_Structure_Id, where each tax
        /// can be charged on the base amount and on taxes computed before it. dtTaxArray is rebuilt
        /// as a running list of TaxId and TaxAmount, seeded with "VAL" holding C_Amt, so a target
        /// refers either to "VAL" or to an earlier tax id.
        /// </summary>
        public double fnNewTaxCalculation(string Db_Type, SqlConnection SqlCon, SqlCommand SqlCmd, OracleConnection OrlCon, OracleCommand OrlCmd, string C_Chr_Trn_Ty_Id, string C_IND, string C_Tax_Structure_Id, double C_Amt, string C_Revenue_Id, string C_Account_Dt, string C_OUTLET_ID, long C_Ref_Bill_No, string C_ROOM_NO, long C_REG_NO)
        {
            string SQLCommand = "", sTax_Id = "", sTarget_Tax_Id = "";
            long Temp_Int = 0;
            double Tax_Per = 0;
            double Tax_Amt = 0;
            double Temp_Tax_Amt = 0;
            double Tot_Tax_Amt = 0;
            double Loop_Tax_Amt = 0;
            int iTaxStructSrno = 0;
            int Row = 0, Col = 0;


            // Temp_Int tracks the number of rows in dtTaxArray: 1 for the VAL seed, plus one for
            // each detail row processed. It bounds the inner search so that search covers every
            // row added so far.
            Temp_Int = 1;

            DataTable rsTaxStructure = new DataTable();
            DataTable rsTStructTarget = new DataTable();

            dtTaxArray = new DataTable();
            dtTaxArray.Rows.Clear();
            dtTaxArray.Columns.Clear();

            dtTaxArray.Columns.Add("TaxId");
            dtTaxArray.Columns.Add("TaxAmount");


            DataRow drAdd = null;
            drAdd = dtTaxArray.NewRow();
            drAdd["TaxId"] = "VAL";
            drAdd["TaxAmount"] = C_Amt;
            dtTaxArray.Rows.Add(drAdd);

            DataTable TempTaxDT = new DataTable();
            TempTaxDT.Columns.Add("Tax_Id");
            TempTaxDT.Columns.Add("Tax_Amt");
            int Tax_Val_Dec_Limit = 0;
            string Time_Off_Set = string.Empty;
            clsCreateTariff objCreateTariff = new clsCreateTariff();
            objCreateTariff.DB_TYPE = Db_Type;

            // The offset setting only changes how CURDTTM is built in the company query;
            // VAL_DECIM_LIMIT is the only column read from the result.
            Time_Off_Set = objCreateTariff.fnGetOffSetSetting(SqlCon, SqlCmd, OrlCon, OrlCmd, Company_Id.Trim());

            if (Time_Off_Set.Trim()=="")
            {
                SQLCommand = "SELECT CONVERT(VARCHAR,GETDATE(),101) + ' ' + CONVERT(VARCHAR,GETDATE(),114) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim().Replace("'", "''") + "'";
            }
            else
            {
                SQLCommand = "SELECT CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + Time_Off_Set.Trim().Replace("'", "''") + "')),101) + ' ' + LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + Time_Off_Set.Trim().Replace("'", "''") + "')),114),12) AS CURDTTM, ISNULL(BASE_CURRENCY_ID,'') AS BASE_CURRENCY_ID,ISNULL(VAL_DECIM_LIMIT,0) AS VAL_DECIM_LIMIT FROM MST_COMPANY WHERE COMPANY_ID = '" + Company_Id.Trim().Replace("'", "''") + "'";
            }

            DataTable dtTemp = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);
            if (dtTemp != null && dtTemp.Rows.Count > 0)
            {
                Tax_Val_Dec_Limit = Convert.ToInt32(dtTemp.Rows[0]["VAL_DECIM_LIMIT"].ToString().Trim());
            }

            // Detail rows are processed in TAX_STRUCT_SRNO order, which is what lets a later tax
            // target an earlier one. A target that comes later in the order, or is absent,
            // contributes 0.
            SQLCommand = "SELECT ISNULL(TAX_ID,'') AS TAX_ID,ISNULL(TAX_PER,0) AS TAX_PER, ISNULL(TAX_STRUCT_SRNO,0) AS TAX_STRUCT_SRNO,ISNULL(EE_IND,0) AS EE_IND FROM FO_TAX_STRUCTURE_DETAIL WHERE COMPANY_ID = '" + Company_Id.Trim().Replace("'", "''") + "' AND TAX_STRUCT_ID = '" + (C_Tax_Structure_Id ?? "").Replace("'", "''") + "' ORDER BY TAX_STRUCT_SRNO";
            rsTaxStructure = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);


            if ((rsTaxStructure != null) && (rsTaxStructure.Rows.Count > 0))
            {
                for (Row = 0; Row <= rsTaxStructure.Rows.Count - 1; Row++)
                {

                    sTax_Id = rsTaxStructure.Rows[Row]["TAX_ID"].ToString().Trim();
                    Tax_Per = Convert.ToDouble(rsTaxStructure.Rows[Row]["TAX_PER"].ToString().Trim());
                    iTaxStructSrno = Convert.ToInt32(rsTaxStructure.Rows[Row]["TAX_STRUCT_SRNO"].ToString().Trim());
                    Tax_Amt = 0;

                    // Only target rows with APPL_IND = 1 for this serial number count. A detail
                    // row with none gets a tax of 0 but still takes its place in dtTaxArray.
                    SQLCommand = "SELECT TARGET_TAX_ID, ISNULL(TR_PR,0) AS TR_PR, ISNULL(A_IND,0) AS A_IND, ISNULL(B_IND,0) AS B_IND "
                        + " FROM FO_TAX_STRUCTURE_TARGET WHERE COMPANY_ID = '" + Company_Id.Trim().Replace("'", "''") + "' AND TAX_STRUCT_SRNO = " + iTaxStructSrno + " AND TAX_STRUCT_ID = '" + (C_Tax_Structure_Id ?? "").Replace("'", "''") + "' AND APPL_IND = 1";

                    rsTStructTarget = objConn.GetDT(Db_Type, SQLCommand, SqlCon, SqlCmd, OrlCon, OrlCmd);


                    if ((rsTStructTarget != null) && (rsTStructTarget.Rows.Count > 0))
                    {
                        for (Col = 0; Col <= rsTStructTarget.Rows.Count - 1; Col++)
                        {

                            sTarget_Tax_Id = rsTStructTarget.Rows[Col]["Target_Tax_Id"].ToString().Trim();
                            // Every dtTaxArray row whose TaxId matches is added, so a target
                            // listed twice, or a tax id that appears twice in the array, is
                            // counted twice.
                            for (int l = 0; l <= Temp_Int - 1; l++)
                            {
                                if (sTarget_Tax_Id == dtTaxArray.Rows[l]["TaxId"].ToString().Trim()) 
                                {
                                    Loop_Tax_Amt = 0;
                                    if ((dtTaxArray.Rows[l]["TaxAmount"].ToString().Trim() != ""))
                                    {
                                        Loop_Tax_Amt = Convert.ToDouble(dtTaxArray.Rows[l]["TaxAmount"].ToString().Trim());
                                    }
                                    Tax_Amt = Tax_Amt + Loop_Tax_Amt;
                                }
                            }
                        }
                    }

                    // Worked example: C_Amt 1000 and tax A at 10% on VAL give 100. Tax B at 5% on
                    // VAL and A then gives 5% of 1100, which is 55, so the method returns 155.
                    Temp_Tax_Amt = Tax_Amt * Tax_Per / 100;

                    if ((C_IND != "F"))
                    {
                        DataRow drIns = TempTaxDT.NewRow();
                        
                        drIns["Tax_Id"] = sTax_Id;
                        drIns["Tax_Amt"] = Math.Round(Temp_Tax_Amt, Tax_Val_Dec_Limit);

                        TempTaxDT.Rows.Add(drIns);

                    }
                    Temp_Int = Temp_Int + 1;

                    // The unrounded amount is stored, so dependent taxes and the total build on
                    // unrounded figures; rounding to Tax_Val_Dec_Limit happens once, at the end.
                    DataRow drAdd1 = null; drAdd1 = dtTaxArray.NewRow();
                    drAdd1["TaxId"] = sTax_Id.Trim();
                    drAdd1["TaxAmount"] = Temp_Tax_Amt;
                    dtTaxArray.Rows.Add(drAdd1);


                    Tot_Tax_Amt = Tot_Tax_Amt + Temp_Tax_Amt;

                }
            }
            Tot_Tax_Amt = Math.Round(Tot_Tax_Amt , Tax_Val_Dec_Limit);

            return Tot_Tax_Amt;
        }
    }
}
