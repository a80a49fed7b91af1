/*
 * Hands out sequential front-office numbers from the FO_TRN_TYPE counter table, reads the
 * company's country, and works out a room tariff for an arrival date. The number functions read
 * and bump a per-company counter row inside the caller's transaction. Each of them adds
 * @COMPANY_ID to the shared command and removes it afterwards so the command can be reused.
 * fnGetTariff first calls fnGetNewTariffCount to pick an occupancy count, then reads the matching
 * column from FO_Room_Type_Tariff. Every method runs on a command the caller supplies and changes
 * its CommandText and parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security;

namespace ChannelManagerLib
{
    public partial class clsBookingSTH
    {
        #region Forign Functions

        /// <summary>
        /// Returns the next number of the 'F' counter for crCompanyID and stores it back, so the
        /// read and the write must share the caller's transaction.
        /// </summary>
        private long fnGetNewFOEventNo(SqlCommand cmdTran)
        {

            String strSql;

            long vNewNo = 1;

            // UPDLOCK with HOLDLOCK keeps the counter row locked until the transaction ends, so
            // another transaction asking for a number waits instead of reading the same value.
            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE  COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'F' ";

            cmdTran.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            cmdTran.CommandText = strSql;
            String vStart = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
            // A missing row or a NULL counter both convert to an empty string, and then 1 is
            // returned without writing anything to the table.
            if (vStart != "")
            {
                // For example, a stored TRN_SNO of 41 gives 42, which is both written back and
                // returned.
                vNewNo = Convert.ToInt64(vStart) + 1;
                strSql = "UPDATE FO_TRN_TYPE SET TRN_SNO=" + vNewNo + " WHERE COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'F' ";
                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();

            }
            // If an earlier statement throws, this line is skipped and @COMPANY_ID stays on the
            // command.
            cmdTran.Parameters.RemoveAt("@COMPANY_ID");
            return vNewNo;
        }

        /// <summary>
        /// Same 'F' counter, but strUpdRes chooses the mode: "False" takes and stores the next
        /// number, "True" only returns the current value without changing it, and any other text
        /// leaves the result at 1.
        /// </summary>
        private long fnGetNewFOEventNo(string strUpdRes, SqlCommand cmdTran)
        {

            String strSql;

            long vNewNo = 1;

            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE  COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'F' ";

            cmdTran.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            cmdTran.CommandText = strSql;
            String vStart = Convert.ToString(cmdTran.ExecuteScalar()).Trim();
            if (vStart != "")
            {
                // The comparison is case-sensitive after trimming, so "false" matches neither
                // branch.
                if (strUpdRes.Trim() == "False")
                {
                    vNewNo = Convert.ToInt64(vStart) + 1;
                    strSql = "UPDATE FO_TRN_TYPE SET TRN_SNO=" + vNewNo + " WHERE COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'F' ";
                    cmdTran.CommandText = strSql;
                    cmdTran.ExecuteNonQuery();
                }
                else if (strUpdRes.Trim() == "True")
                    vNewNo = Convert.ToInt64(vStart);

            }
            cmdTran.Parameters.RemoveAt("@COMPANY_ID");

            return vNewNo;
        }

        /// <summary>
        /// Same read, increment and write-back as the 'F' counter, applied to the 'R' row of
        /// FO_TRN_TYPE.
        /// </summary>
        private long fnGetNewFOReserveNo(SqlCommand cmdTran)
        {

            String strSql = string.Empty;

            strSql = " SELECT TRN_SNO FROM FO_TRN_TYPE WITH (UPDLOCK, HOLDLOCK) WHERE COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'R' ";

            cmdTran.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            cmdTran.CommandText = strSql;

            String vStart = Convert.ToString(cmdTran.ExecuteScalar());

            long vNewNo = 1;
            if (vStart != "")
            {
                vNewNo = Convert.ToInt64(vStart) + 1;
                strSql = "update FO_TRN_TYPE set TRN_SNO= " + vNewNo + " WHERE COMPANY_ID = @COMPANY_ID AND TRN_TY_ID = 'R' ";
                cmdTran.CommandText = strSql;
                cmdTran.ExecuteNonQuery();
            }
            cmdTran.Parameters.RemoveAt("@COMPANY_ID");

            return vNewNo;
        }

        private string fnGetCountryID(SqlCommand sCmd)
        {
            // This writes the class-level crSql field. ExecuteScalar returns null when the company
            // has no row, and ToString then throws.
            crSql = "SELECT COUNTRY_ID FROM MST_COMPANY WHERE COMPANY_ID=@COMPANY_ID";
            sCmd.Parameters.AddWithValue("@COMPANY_ID", (object)crCompanyID ?? DBNull.Value);
            sCmd.CommandText = crSql;
            string vRetVal = sCmd.ExecuteScalar().ToString();
            sCmd.Parameters.RemoveAt("@COMPANY_ID");

            return vRetVal;
        }

        /// <summary>
        /// Works out an occupancy count from the highest tariff column that is filled in for the
        /// matching tariff row. It lowers that count to the guest count, and falls back to Pax
        /// capped at 4 when no tariff column is found.
        /// </summary>
        private byte fnGetNewTariffCount(string CmpId, string Room_Ty_Id, int Pax, string Currency_Id, string Rate_Ty_Id, string C_ARR_DT, int C_Adult, int R11_Ind, int D21_IND, SqlCommand cmdTran)
        {
            int Rc = 0;
            string strSQL = "";


            int flag = 0;
            try
            {
                decimal single, double1, triple, quad, quin, hex;
                single = 0;
                double1 = 0;
                triple = 0;
                quad = 0;
                quin = 0;
                hex = 0;


                string[] strFromDate = null;
                // If C_ARR_DT has neither separator, strFromDate stays null, the next line throws,
                // and the catch returns Pax.
                if (C_ARR_DT.Contains("/"))
                    strFromDate = C_ARR_DT.Split('/');
                else if (C_ARR_DT.Contains("-"))
                    strFromDate = C_ARR_DT.Split('-');

                string dd1 = strFromDate[1];
                if (dd1.Length == 1)
                    dd1 = '0' + dd1;
                string mm1 = strFromDate[0];
                if (mm1.Length == 1)
                    mm1 = '0' + mm1;
                // For "7/3/2024", dd1 becomes "03" (part 1), mm1 becomes "07" (part 0), and the
                // key is "24" + "03" + "07" = 240307.
                C_ARR_DT = strFromDate[2].Substring(2, 2) + dd1 + mm1;

                // The key is converted to an integer and written into the SQL as a number that is
                // compared with FROM_DT and TO_DT.
                strSQL = "Select Tar_Single, Tar_Double, Tar_Triple, Tar_Quadr, Extra_Adult, Extra_Child, Tar_Quin,Tar_Hex from FO_Room_Type_Tariff Where  Company_Id = @CmpId and (Room_Ty_ID = @RoomTyId Or Room_Ty_Id = ' ') And Rate_Ty_Id = @RateTyId And Currency_Id = @CurrencyId And " + Convert.ToInt32(C_ARR_DT) + " >= FROM_DT And " + Convert.ToInt32(C_ARR_DT) + " <= TO_DT";

                              cmdTran.CommandText = strSQL;
                // Clearing drops any parameters the caller left on the command, and this method
                // does not clear the ones it adds.
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CmpId", CmpId ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyId", Room_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@RateTyId", Rate_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@CurrencyId", Currency_Id ?? "");
                DataTable dt_1 = new DataTable();
                SqlDataReader objrd_mtran = cmdTran.ExecuteReader();
                // DataTable.Load reads every row and closes the reader, so the same command can
                // run again inside the transaction.
                dt_1.Load(objrd_mtran);

                if (dt_1.Rows.Count > 0)
                {
                    // Only the first returned row is used. The columns are checked in order and
                    // each non-null one overwrites flag, so flag ends as the position of the last
                    // filled column; for example, single, double and triple set with the rest NULL
                    // gives 3.
                    if (dt_1.Rows[0]["Tar_Single"] != System.DBNull.Value)
                    {
                        single = Convert.ToDecimal(dt_1.Rows[0]["Tar_Single"]);
                        flag = 1;
                    }
                    else
                        single = 0;
                    if (dt_1.Rows[0]["Tar_Double"] != System.DBNull.Value)
                    {
                        double1 = Convert.ToDecimal(dt_1.Rows[0]["Tar_Double"]);
                        flag = 2;
                    }
                    else
                        double1 = 0;
                    if (dt_1.Rows[0]["Tar_Triple"] != System.DBNull.Value)
                    {
                        triple = Convert.ToDecimal(dt_1.Rows[0]["Tar_Triple"]);
                        flag = 3;
                    }
                    else
                        triple = 0; ;
                    if (dt_1.Rows[0]["Tar_Quadr"] != System.DBNull.Value)
                    {
                        quad = Convert.ToDecimal(dt_1.Rows[0]["Tar_Quadr"]);
                        flag = 4;
                    }
                    else
                        quad = 0;
                    if (dt_1.Rows[0]["Tar_Quin"] != System.DBNull.Value)
                    {
                        quin = Convert.ToDecimal(dt_1.Rows[0]["Tar_Quin"]);
                        flag = 5;
                    }
                    else
                        quin = 0;
                    if (dt_1.Rows[0]["Tar_Hex"] != System.DBNull.Value)
                    {
                        hex = Convert.ToDecimal(dt_1.Rows[0]["Tar_Hex"]);
                        flag = 6;
                    }
                    else
                        hex = 0;
                  



                }
                else
                {
                  
                    // here we need to get adult and child value from R11 record in case of c_adult in'R11' else , R12 = 0
                    if (C_Adult != -1 && R11_Ind == 1)
                    {
                        Pax = C_Adult;
                    }


                    Rc = Pax;
                    if (Rc > 4)
                        Rc = 4;
                    if (D21_IND == 1)
                    {
                        if (Pax >= 6)
                            Rc = 6;
                        else if (Pax >= 5)
                            Rc = 5;





                    }


                }
                            
                // When C_Adult is supplied and R11_Ind is 1, the adult count replaces Pax for the
                // cap below.
                if (C_Adult != -1 && R11_Ind == 1)
                {
                    Pax = C_Adult;
                }

                // Examples: with flag 3 and Pax 5 the result is 3, with flag 3 and Pax 2 it is 2,
                // and with no row and Pax 6 it is 4. Pax 0 with a found row gives 0.
                if (flag == 0)
                {
                    flag = Pax;

                    if (flag > 4)
                        flag = 4;
                }
                else if (Pax <= flag)
                {
                    flag = Pax;
                }
                Rc = flag;


            }
            catch (Exception)
            {
                // Any failure in parsing or querying falls back to the guest count.
                Rc = Pax;

             
            }
            // Convert.ToByte throws for values outside 0 to 255, and because this is outside the
            // try the exception reaches the caller.
            return Convert.ToByte(Rc);
            
        }
        /// <summary>
        /// Returns the property tariff from FO_Room_Type_Tariff for the room type, rate type,
        /// currency and arrival date, in the column of the occupancy fnGetNewTariffCount gives for
        /// Pax. It returns 0 when no tariff is found.
        /// </summary>
        private decimal fnGetTariff(string CmpId, string Room_Ty_Id, int Pax, string Currency_Id, string Rate_Ty_Id, string C_ARR_DT, int C_Adult, int R11_Ind, int D21_IND, SqlCommand cmdTran)
        {
            decimal tariff = 0;
            string[] tarCols = { "Tar_Single", "Tar_Double", "Tar_Triple", "Tar_Quadr", "Tar_Quin", "Tar_Hex" };
            // Room_Ty_Id is trimmed here, before the try, so a null room type throws to the
            // caller.
            byte trCnt = fnGetNewTariffCount(CmpId, Room_Ty_Id.Trim(), Pax, Currency_Id, Rate_Ty_Id, C_ARR_DT, C_Adult, R11_Ind, D21_IND, cmdTran);
            try
            {
                string[] strFromDate = C_ARR_DT.Contains("/") ? C_ARR_DT.Split('/') : C_ARR_DT.Split('-');
                // The key is YYMMDD, with day and month read in the culture's order (IsDBool).
                string arrKey = IsDBool ? strFromDate[2].Substring(2, 2) + strFromDate[1].PadLeft(2, '0') + strFromDate[0].PadLeft(2, '0')
                                        : strFromDate[2].Substring(2, 2) + strFromDate[0].PadLeft(2, '0') + strFromDate[1].PadLeft(2, '0');
                // Unlike the count query, the date key goes in as the @ArrDt parameter, and the
                // Extra_Adult and Extra_Child columns are not read.
                cmdTran.CommandText = "Select Tar_Single, Tar_Double, Tar_Triple, Tar_Quadr, Tar_Quin, Tar_Hex from FO_Room_Type_Tariff Where Company_Id = @CmpId and (Room_Ty_ID = @RoomTyId Or Room_Ty_Id = ' ') And Rate_Ty_Id = @RateTyId And Currency_Id = @CurrencyId And @ArrDt >= FROM_DT And @ArrDt <= TO_DT";
                cmdTran.Parameters.Clear();
                cmdTran.Parameters.AddWithValue("@CmpId", CmpId ?? "");
                cmdTran.Parameters.AddWithValue("@RoomTyId", Room_Ty_Id.Trim());
                cmdTran.Parameters.AddWithValue("@RateTyId", Rate_Ty_Id ?? "");
                cmdTran.Parameters.AddWithValue("@CurrencyId", Currency_Id ?? "");
                cmdTran.Parameters.AddWithValue("@ArrDt", Convert.ToInt32(arrKey));
                DataTable dtTar = new DataTable();
                dtTar.Load(cmdTran.ExecuteReader());
                // trCnt picks the column: 1 gives Tar_Single and 3 gives Tar_Triple. A count of 0,
                // a count above 6 or a NULL cell leaves the tariff at 0.
                if (dtTar.Rows.Count > 0 && trCnt >= 1 && trCnt <= 6 && dtTar.Rows[0][tarCols[trCnt - 1]] != DBNull.Value)
                    tariff = Convert.ToDecimal(dtTar.Rows[0][tarCols[trCnt - 1]]);
            }
            catch (Exception)
            {
            }
            // Clearing here leaves no parameters from either query on the command for the next
            // caller.
            cmdTran.Parameters.Clear();
            return tariff;
        }

        #endregion
    }

}
