/*
 * Shared lookup helpers for the channel manager's reservation code. They read company settings and
 * tariffs through either a caller-supplied SqlCommand or a clsDbUtil, and pass each value through
 * fnSqlText before splicing it into the SQL text. Tariff helpers turn a DateTime into a
 * fixed-width date key that is compared as text against FROM_DT and TO_DT, then pick a plan or
 * package from FO_ROOM_TYPE_TARIFF. Time helpers follow a chain: company location sequence, then
 * UTC offset, then an optional DST offset, which shifts the server clock. Methods that take a
 * SqlCommand overwrite its CommandText for each query in turn and load every reader into a
 * DataTable before the command is reused.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CommonFunction;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Net.Security;
using wsInit;
using WinMail;

namespace ChannelManagerLib
{
    public partial class clsCommonData
    {
        // Codes the reservation writers store (the other channels' copies write the same numbers).
        public enum wResType { eResNew = 1, eResEdit = 2 }
        public enum wNameForm { eDefault = 0, eLastFirst = 1, eFirstLast = 2 }
        public enum eResStatus { eResConfirmed = 1, eResCancelled = 2, eResTentative = 3 }
        public enum eResRoomPosStat { eRoomIn = 1, eRoomHold = 2 }
        // FO_RM_BLK_POS.TRN_TYPE
        public enum wStockTran { eStockTranReservation = 2, eStockTranFlxi = 3, eStockTranResFlxiRoom = 6 }

        private string httpRespCode;
        private string httpRespMessage;
        private static RemoteCertificateValidationCallback certValidationCallback1;
        private static RemoteCertificateValidationCallback certValidationCallback2;
        private static RemoteCertificateValidationCallback certValidationCallback3;
        private static RemoteCertificateValidationCallback certValidationCallback4;
        private static RemoteCertificateValidationCallback certValidationCallback5;
        private static RemoteCertificateValidationCallback certValidationCallback6;

        public string wHttpRespCode
        {
            get => httpRespCode;
            set => httpRespCode = value;
        }

        public string wHttpRespMessage
        {
            get => httpRespMessage;
            set => httpRespMessage = value;
        }

        /// <summary>
        /// Joins the FO_CONT columns A5_A and A5_B with a hyphen. For example, "1400" and "1200"
        /// give "1400-1200". Returns an empty string when the company has no FO_CONT row.
        /// </summary>
        public string fnGetDefaultArrDeptTime(string strCompId, SqlCommand sCmd)
        {
            string result = "";
            try
            {
                string query = "SELECT ISNULL(A5_A,'') AS A5_A,ISNULL(A5_B,'') AS A5_B FROM FO_CONT (NOLOCK) " +
                    "WHERE COMPANY_ID='" + fnSqlText(strCompId) + "'";
                sCmd.CommandText = query; SqlDataReader reader = sCmd.ExecuteReader();
                System.Data.DataTable table = new System.Data.DataTable(); table.Load(reader);
                if (table.Rows.Count > 0)
                {
                    result = table.Rows[0]["A5_A"].ToString().Trim() + "-" +
                            table.Rows[0]["A5_B"].ToString().Trim();
                }
            }
            catch (System.Exception ex) { throw new Exception(ex.ToString()); }
            return result;
        }
        /// <summary>
        /// Function to fetch the rack rate and the associated Plan ID
        /// for a booking for which no plan is given.
        /// Inputs: Company ID, Room Category Type, Rate Code, Currency Code, Arrival Date, Departure Date.
        /// Output: Returns a Datatable with the columns DPlanId, DPlanAmt, DPlanCAmt, DPlanCAmt2 and DPlanCAmt3.
        /// </summary>
        public DataTable fnRetPlanId(SqlCommand cmdTran, string CompId, string RoomTy, string RateTy, string CurrId, DateTime crArrv, DateTime crDept)
        {
            System.Data.DataTable planTable = new DataTable();
            int planApplInd = 0; string baseCurrency = ""; int yearInd = 0; bool isDayFirst = false;
            string arrivalKey = "", departureKey = "", planId, planName = ""; int childInd = 0; decimal childAmt = 0, childAmt2 = 0, childAmt3 = 0; int planComputeType = 0; decimal planAmt = 0;
            DataTable tariffTable = null;
            planTable.Columns.Add("DPlanId"); planTable.Columns.Add("DPlanAmt"); planTable.Columns.Add("DPlanCAmt");
            planTable.Columns.Add("DPlanCAmt2"); planTable.Columns.Add("DPlanCAmt3");
            System.Data.DataRow newRow = null;
            try
            {
                // The first letter of the thread culture's short date pattern picks the part
                // order. A pattern starting with neither M nor D, such as "yyyy-MM-dd", leaves
                // isDayFirst false and is treated as month-first.
                string datePattern = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                if (datePattern.Substring(0, 1).ToString().ToUpper() == "M")
                    isDayFirst = false;
                else if (datePattern.Substring(0, 1).ToString().ToUpper() == "D")
                    isDayFirst = true;
                // Example: 5 March 2024, day-first, formats to "05/03/2024" and splits to
                // ["05","03","2024"]. The year is then cut to "24", so each part is two
                // characters.
                string arrivalText = crArrv.ToString(isDayFirst ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string[] arrivalParts = arrivalText.Split('/');
                if (arrivalParts[2].Length > 2)
                    arrivalParts[2] = arrivalParts[2].Substring(2, 2);
                if (arrivalParts[0].Length == 1)
                    arrivalParts[0] = "0" + arrivalParts[0];
                if (arrivalParts[1].Length == 1)
                    arrivalParts[1] = "0" + arrivalParts[1];
                string departureText = crDept.ToString(isDayFirst ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string[] departureParts = departureText.Split('/');
                if (departureParts[2].Length > 2)
                    departureParts[2] = departureParts[2].Substring(2, 2);
                if (departureParts[0].Length == 1)
                    departureParts[0] = "0" + departureParts[0];
                if (departureParts[1].Length == 1)
                    departureParts[1] = "0" + departureParts[1];
                string query = "SELECT ISNULL(PLAN_APPL_IND,0) AS PLAN_APPL_IND," +
                    "ISNULL(PLAN_COMPUTE_TYPE,0) AS PLAN_COMPUTE_TYPE FROM FO_CONTROL (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(CompId) + "'";
                cmdTran.CommandText = query;
                System.Data.DataTable controlTable = new System.Data.DataTable(); SqlDataReader controlReader = cmdTran.ExecuteReader();
                controlTable.Load(controlReader);
                // Indexing Rows[0] throws when FO_CONTROL has no row for the company, and the
                // catch below rethrows that failure.
                planApplInd = Convert.ToInt16(controlTable.Rows[0]["PLAN_APPL_IND"].ToString());
                planComputeType = Convert.ToInt16(controlTable.Rows[0]["PLAN_COMPUTE_TYPE"].ToString());
                // Returns the table with its five columns but no rows when plans are switched off
                // or the compute type is 3.
                if (planApplInd == 0 || planComputeType == 3) { return planTable; }
                // A blank rate code falls back to "R", and a blank currency falls back to the
                // company's base currency.
                if (RateTy.Trim() == "")
                    RateTy = "R";
                query = "SELECT BASE_CURRENCY_ID FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(CompId.Trim()) + "'";
                cmdTran.CommandText = query;
                baseCurrency = Convert.ToString(cmdTran.ExecuteScalar());
                if (CurrId.Trim() == "")
                    CurrId = baseCurrency;
                query = "SELECT ISNULL(Y3_IND,0) AS Y3_IND, ISNULL(C3_IND,0) AS C3_IND FROM " +
                    "FO_CONT (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(CompId.Trim()) + "'";
                cmdTran.CommandText = query;
                System.Data.DataTable contTable = new System.Data.DataTable();
                SqlDataReader contReader = cmdTran.ExecuteReader();
                contTable.Load(contReader);
                yearInd = Convert.ToInt16(contTable.Rows[0]["Y3_IND"].ToString());
                childInd = Convert.ToInt16(contTable.Rows[0]["C3_IND"].ToString());
                // The branches below reorder the parts so that the key always reads year, month,
                // day. With Y3_IND 1, 5 March 2024 gives "240305"; with Y3_IND 0 it gives "0305".
                // The fixed width matters because the key is compared with the date columns as
                // text. Any other Y3_IND value leaves both keys empty.
                if (yearInd == 1 && isDayFirst == true)
                {
                    arrivalKey = arrivalParts[2] + arrivalParts[1] + arrivalParts[0];
                    departureKey = departureParts[2] + departureParts[1] + departureParts[0];
                }
                else if (yearInd == 1 && isDayFirst == false)
                {
                    arrivalKey = arrivalParts[2] + arrivalParts[0] + arrivalParts[1];
                    departureKey = departureParts[2] + departureParts[0] + departureParts[1];
                }
                if (yearInd == 0 && isDayFirst == true)
                {
                    arrivalKey = arrivalParts[1] + arrivalParts[0];
                    departureKey = departureParts[1] + departureParts[0];
                }
                else if (yearInd == 0 && isDayFirst == false)
                {
                    arrivalKey = arrivalParts[0] + arrivalParts[1];
                    departureKey = departureParts[0] + departureParts[1];
                }
                // The tariff must match the room type exactly or have a blank room type, and must
                // be in force on the arrival key. Only the first returned row is used, and with no
                // ORDER BY the server decides which row comes first when several match.
                query = "Select A.Plan_Id, B.Plan_Nm, isnull(A.Plan_Amt,0) as Plan_Amt, isnull(Tar_Five,0) as Tar_Five," +
                        " A.Pl_1, A.Pl_2, A.Pl_3, A.Pl_4";
                // The two extra child columns are selected only for C3_IND 2 or 3, and the reads
                // below check the same condition, so the column names always exist when they are
                // read.
                if (childInd == 2 || childInd == 3)
                    query += ", isnull(A.P_C2,0) as Child_Amt2, isnull(A.P_C3,0) as Child_Amt3 ";
                query += " FROM FO_ROOM_TYPE_TARIFF A, FO_PLAN B " +
                        " Where A.Company_Id = B.Company_Id And A.Plan_Id = B.Plan_Id And A.Company_Id = '"
                        + fnSqlText(CompId.Trim()) + "' And (A.Room_Ty_Id = '"
                        + fnSqlText(RoomTy) + "' Or A.Room_Ty_Id = '') And A.Rate_Ty_Id = '"
                        + fnSqlText(RateTy) + "' And A.Currency_Id = '" + fnSqlText(CurrId) + "'"
                        + " And '" + arrivalKey + "' >= A.FROM_DT AND '" + arrivalKey + "' <= A.TO_DT  AND A.D_IND IS NULL";
                cmdTran.CommandText = query;
                tariffTable = new DataTable(); SqlDataReader tariffReader = cmdTran.ExecuteReader();
                tariffTable.Load(tariffReader);
                if (tariffTable.Rows.Count > 0)
                {
                    planId = tariffTable.Rows[0]["Plan_Id"].ToString().Trim(); planName = tariffTable.Rows[0]["Plan_Nm"].ToString().Trim();
                    childAmt = Convert.ToDecimal(tariffTable.Rows[0]["Tar_Five"].ToString().Trim());
                    if (childInd == 2 || childInd == 3)
                    {
                        childAmt2 = Convert.ToDecimal(tariffTable.Rows[0]["Child_Amt2"].ToString().Trim());
                        childAmt3 = Convert.ToDecimal(tariffTable.Rows[0]["Child_Amt3"].ToString().Trim());
                    }
                    if (tariffTable.Rows[0]["Plan_Amt"].ToString().Trim() != "")
                    {
                        planAmt = Convert.ToDecimal(tariffTable.Rows[0]["Plan_Amt"].ToString().Trim());
                    }
                    // A zero or negative tariff amount falls back to the plan's SINGLE_PLAN in
                    // FO_PLAN for the same currency. That lookup also replaces the child amounts
                    // taken from the tariff row.
                    if (planAmt <= 0)
                    {
                        //Get Plan amt from Old Plan
                        if (planId != "")
                        {
                            query = "SELECT isnull(SINGLE_PLAN,0) as SINGLE_PLAN, S1_AM, S2_AM, S3_AM, S4_AM, isnull(PL_C,0) as PL_C, " +
                                "isnull(P_C2,0) as P_C2, isnull(P_C3,0) as P_C3 FROM FO_PLAN (NOLOCK) WHERE COMPANY_ID ='"
                                + fnSqlText(CompId.Trim()) + "' AND PLAN_ID = '" + fnSqlText(planId) + "' AND CURRENCY_ID = '" + fnSqlText(CurrId) + "' ";
                            tariffTable = new DataTable(); cmdTran.CommandText = query;
                            SqlDataReader planReader = cmdTran.ExecuteReader();
                            tariffTable.Load(planReader);
                            if (tariffTable.Rows.Count > 0)
                            {
                                // The alias is SINGLE_PLAN, but the DataRow name lookup ignores
                                // case, so "Single_Plan" still finds it.
                                planAmt = Convert.ToDecimal(tariffTable.Rows[0]["Single_Plan"].ToString().Trim());
                                childAmt = Convert.ToDecimal(tariffTable.Rows[0]["PL_C"].ToString().Trim());
                                if (childInd == 2 || childInd == 3)
                                {
                                    childAmt2 = Convert.ToDecimal(tariffTable.Rows[0]["P_C2"].ToString().Trim());
                                    childAmt3 = Convert.ToDecimal(tariffTable.Rows[0]["P_C3"].ToString().Trim());
                                }
                            }
                        }
                    }
                    // A tariff row with a blank Plan_Id adds nothing, so the caller gets an empty
                    // table, as it does when no tariff row is found.
                    if (planId != "")
                    {
                        newRow = planTable.NewRow(); newRow["DPlanId"] = planId; newRow["DPlanAmt"] = planAmt; newRow["DPlanCAmt"] = childAmt;
                        newRow["DPlanCAmt2"] = childAmt2; newRow["DPlanCAmt3"] = childAmt3; planTable.Rows.Add(newRow);
                    }
                }
            }
            catch (System.Exception ex) { throw new Exception(ex.ToString()); }
            return planTable;
        }

        /// <summary>
        /// Returns 1 when FO_CONT.M10_IND is 1 and the first matching tariff row has a non-blank
        /// PK_ID; otherwise returns 0. The date format and year inclusion come from the caller's
        /// flags, not from the culture or Y3_IND.
        /// </summary>
        public int fnCheckPackageApplicable(string crCompanyID, SqlCommand cmdTran, DateTime crArrival, bool IsTrfYrAppl, bool IsDBool, string crRoomType, string crRateCode, string crCurrency)
        {
            int result = 0; string query = "";
            try
            {
                query = "SELECT  ISNULL(M10_IND,0) AS M10_IND" +
                    "  FROM FO_CONT (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(crCompanyID) + "'";
                cmdTran.CommandText = query;
                // With no FO_CONT row, ExecuteScalar returns null and Convert.ToInt16 turns it
                // into 0, so packages count as off.
                int packageInd = Convert.ToInt16(cmdTran.ExecuteScalar());
                if (packageInd == 1)
                {
                    string dateKey = "";
                    // The key is built as in fnRetPlanId. For 5 March 2024, IsTrfYrAppl true gives
                    // "240305" and false gives "0305", whichever way IsDBool orders the parts.
                    string[] dateParts = crArrival.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                    if (dateParts[2].Length > 2)
                        dateParts[2] = dateParts[2].Substring(2, 2);
                    if (dateParts[0].Length == 1)
                        dateParts[0] = "0" + dateParts[0];
                    if (dateParts[1].Length == 1)
                        dateParts[1] = "0" + dateParts[1];
                    if (IsTrfYrAppl)
                    {
                        if (IsDBool)
                        {
                            dateKey = dateParts[2] + dateParts[1] + dateParts[0];
                        }
                        else
                        {
                            dateKey = dateParts[2] + dateParts[0] + dateParts[1];
                        }
                    }
                    else
                    {
                        if (IsDBool)
                        {
                            dateKey = dateParts[1] + dateParts[0];
                        }
                        else
                        {
                            dateKey = dateParts[0] + dateParts[1];
                        }
                    }
                    string packageId;
                    query = " SELECT ISNULL(PK_ID,'') AS PK_ID FROM FO_ROOM_TYPE_TARIFF (NOLOCK) WHERE " +
                        " COMPANY_ID='" + fnSqlText(crCompanyID) + "' AND CURRENCY_ID ='" + fnSqlText(crCurrency.Trim())
                        + "' AND ROOM_TY_ID ='" + fnSqlText(crRoomType.Trim()) + "'";
                    // A null rate code drops the rate filter, so a tariff for any rate code can
                    // match.
                    if (crRateCode != null)
                        query += " AND RATE_TY_ID ='" + fnSqlText(crRateCode.Trim()) + "'";
                    string baseQuery = query;
                    query = baseQuery + " AND '" + dateKey + "' >= FROM_DT AND '" + dateKey + "' <= TO_DT ";
                    // A missing row or a null PK_ID becomes "" through Convert.ToString, which
                    // gives 0. Only the first row is checked, so a first row with a blank PK_ID
                    // gives 0 even if a later row has a package.
                    cmdTran.CommandText = query; packageId = Convert.ToString(cmdTran.ExecuteScalar());
                    if (packageId != "")
                    {
                        //Package plan is applicable
                        result = 1;
                    }
                }
            }
            catch (System.Exception ex) { throw new Exception(ex.ToString()); }
            return result;
        }

        /// <summary>
        /// Returns the PLAN_ID of the first tariff covering the arrival date for the company, room
        /// type, rate code and currency, or "" when none matches.
        /// </summary>
        public string getPlanTrf(string crCpId, string crRmTyId, string crRtCd, string crCurId,
            DateTime crArrv, SqlCommand cmdTran, bool IsDBool)
        {
            string dateKey = string.Empty; string planId = "";
            try
            {
                string[] dateParts = crArrv.ToString(IsDBool ? "dd/MM/yyyy" : "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                if (dateParts[2].Length > 2)
                    dateParts[2] = dateParts[2].Substring(2, 2);
                if (dateParts[0].Length == 1)
                    dateParts[0] = "0" + dateParts[0];
                if (dateParts[1].Length == 1)
                    dateParts[1] = "0" + dateParts[1];
                // The key here always includes the year (yyMMdd, e.g. "240305"), with no check of
                // Y3_IND. BETWEEN makes both FROM_DT and TO_DT inclusive.
                if (IsDBool)
                {
                    dateKey = dateParts[2] + dateParts[1] + dateParts[0];
                }
                else
                {
                    dateKey = dateParts[2] + dateParts[0] + dateParts[1];
                }
                string query = "SELECT PLAN_ID FROM FO_ROOM_TYPE_TARIFF (NOLOCK) WHERE COMPANY_ID = '"
                    + fnSqlText(crCpId.Trim()) + "' AND ROOM_TY_ID = '" + fnSqlText(crRmTyId.Trim()) +
                    "' AND RATE_TY_ID='" + fnSqlText(crRtCd.Trim()) + "'  AND CURRENCY_ID='" + fnSqlText(crCurId.Trim()) +
                    "' AND '" + dateKey + "' BETWEEN FROM_DT AND TO_DT";
                cmdTran.CommandText = query; planId = Convert.ToString(cmdTran.ExecuteScalar());
                return planId;
            }
            catch (System.Exception ex) { throw new Exception(ex.ToString()); }
        }

        /// <summary>
        /// Returns the server's current time as text, for example "2024/03/05 14:30:00". When the
        /// company has a UTC or DST offset, it returns that offset's local time instead.
        /// </summary>
        public string fnGetGlobalTime(SqlCommand cmd, string strCompID)
        {
            string currentTime = "";
            try
            {
                //Fetching UTC based on Company ID
                string query = "SELECT CONVERT(VARCHAR,GETDATE(),111) + ' ' + CONVERT(VARCHAR,GETDATE(),108) AS CURR_DT";
                cmd.CommandText = query; currentTime = Convert.ToString(cmd.ExecuteScalar());
                string offset = fnGetOffSetSetting(strCompID, cmd);
                if (offset != "")
                {
                    // SWITCHOFFSET takes the offset text from the MST tables, such as "+05:30". It
                    // keeps the same date format and cuts the time to eight characters.
                    query = "SELECT (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(), '" + fnSqlText(offset) + "')) ,111))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET (SYSDATETIMEOFFSET(),  '" + fnSqlText(offset) + "')) ,108),8)";
                    cmd.CommandText = query; currentTime = cmd.ExecuteScalar().ToString();
                }
            }
            catch (System.Exception ex) { throw new Exception(ex.ToString()); }
            return currentTime;
        }

        /// <summary>
        /// Returns the DST offset when one applies now, otherwise the base UTC offset, otherwise
        /// "". Failures in the UTC and DST lookups are caught so the chain can fall back; a failure
        /// reading the company row is rethrown.
        /// </summary>
        private string fnGetOffSetSetting(string compId, SqlCommand cmd)
        {
            string dstOffset; string utcOffset; string query; string locSeqNo; System.Exception lastError;
            try
            {
                dstOffset = string.Empty; utcOffset = "";
                query = "SELECT ISNULL(LOC_SEQ_NO,0) FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID='"
                    + fnSqlText(compId.Trim()) + "'";
                // With no MST_COMPANY row, ExecuteScalar returns null and ToString throws, which
                // the outer catch rethrows.
                cmd.CommandText = query; locSeqNo = cmd.ExecuteScalar().ToString();
                query = "SELECT UTC_TM FROM MST_UTC (NOLOCK) WHERE LOC_SEQ_NO='" + fnSqlText(locSeqNo.Trim()) + "'";
                cmd.CommandText = query;
                try
                {
                    // With no MST_UTC row, ToString on the null result throws here. The catch
                    // leaves utcOffset empty, so the DST step is skipped and "" is returned.
                    utcOffset = cmd.ExecuteScalar().ToString();
                }
                catch (System.Exception ex) { lastError = ex; }
                if (utcOffset.Trim() != "")
                {
                    try
                    {
                        // The current time is shifted to the base offset and written with style
                        // 101 (mm/dd/yyyy) plus hh:mi:ss. A row is chosen when that value falls
                        // between FROM_DT and TO_DATE.
                        query = "SELECT UTC_TM FROM MST_DST (NOLOCK) WHERE (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + fnSqlText(utcOffset.Trim()) + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),   '" + fnSqlText(utcOffset.Trim()) + "')) ,108),8) between FROM_DT and TO_DATE ";
                        cmd.CommandText = query;
                        dstOffset = Convert.ToString(cmd.ExecuteScalar());
                    }
                    catch (System.Exception ex) { lastError = ex; }
                }
                if (dstOffset.Trim() != "")
                    return dstOffset.Trim();
                return utcOffset.Trim();
            }
            catch (System.Exception ex) { lastError = ex; throw new Exception(lastError.ToString()); }
        }

        /// <summary>
        /// Looks up the channel's code for a hotel room type in YYINTM0107, keeping only rows with
        /// A_IND 1. Any exception is swallowed and the method returns "", so callers cannot tell a
        /// failed query from a missing mapping.
        /// </summary>
        public string fnGetRoomTypeMapCode(string cmpId, string HotelCode,
            string GDSCode, string rmTypeId, clsDbUtil objUtil)
        {
            string mapCode = "";
            try
            {
                string query = "SELECT ISNULL(A_ID,'') AS A_ID FROM" +
                    " YYINTM0107 (NOLOCK) WHERE COMPANY_ID='" + fnSqlText(cmpId) + "' AND  INT_HOTEL_ID='" + fnSqlText(HotelCode) +
                    "' AND CM_ID='" + fnSqlText(GDSCode) + "' AND RM_TY='" + fnSqlText(rmTypeId) + "' AND A_IND=1";
                mapCode = objUtil.wsGetVal(query);
            }
            catch (Exception) { }
            return mapCode;
        }

        /// <summary>
        /// Follows the same company, UTC and DST chain as fnGetOffSetSetting, but through
        /// clsDbUtil. Any failure outside the inner catches returns "" instead of throwing, so
        /// callers see the same result as when no offset is configured.
        /// </summary>
        public string fnGetOffSetSettingUtil(string compId, clsDbUtil objUtil)
        {
            string dstOffset; string utcOffset; string query; string locSeqNo; System.Exception lastError;
            try
            {
                dstOffset = string.Empty; utcOffset = "";
                query = "SELECT ISNULL(LOC_SEQ_NO,0) FROM MST_COMPANY (NOLOCK) WHERE COMPANY_ID='"
                    + fnSqlText(compId.Trim()) + "'";
                locSeqNo = objUtil.wsGetVal(query);
                query = "SELECT UTC_TM FROM MST_UTC (NOLOCK) WHERE LOC_SEQ_NO='" + fnSqlText(locSeqNo.Trim()) + "'";
                try
                {
                    utcOffset = objUtil.wsGetVal(query);
                }
                catch (System.Exception ex) { lastError = ex; }
                // The DST table is checked only after a base UTC offset is found, because its
                // query shifts the clock by that offset.
                if (utcOffset.Trim() != "")
                {
                    try
                    {
                        query = "SELECT UTC_TM FROM MST_DST (NOLOCK) WHERE (CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),  '" + fnSqlText(utcOffset.Trim()) + "')) ,101))+' '+LEFT(CONVERT(VARCHAR,(SWITCHOFFSET(SYSDATETIMEOFFSET(),   '" + fnSqlText(utcOffset.Trim()) + "')) ,108),8) between FROM_DT and TO_DATE ";
                        dstOffset = Convert.ToString(objUtil.wsGetVal(query));
                    }
                    catch (System.Exception ex) { lastError = ex; }
                }
                // A non-blank DST offset takes priority over the base offset, as in
                // fnGetOffSetSetting.
                if (dstOffset.Trim() != "")
                    return dstOffset.Trim();
                return utcOffset.Trim();
            }
            catch (System.Exception ex) { lastError = ex; return ""; }
        }
    }
}
